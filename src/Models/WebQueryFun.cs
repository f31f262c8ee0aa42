/*
 * Sends JSON requests through the WebQueryCOM component and turns the replies into objects. A
 * WebQueryFun instance builds one WebQueryBasicParam in its constructor, fills in the account
 * bytes, session ID and client IP, and keeps it in wqIn. SendJson writes the function ID and the
 * UTF-16 payload into that same object, passes every field to WriteVariantWaitFor, and maps the
 * outcome to an integer code. It returns the reply text only when the component's ResultNo is 0.
 * Send wraps SendJson, deserializes the reply into WebQueryResp and stamps it with the local query
 * time.
 */
using KGIWebQueryCOM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace EventSite.Models
{
    /// <summary>
    /// 網銀 UI_WebQuery.dll 函式 class
    /// </summary>
    public class WebQueryFun
    {

        #region Default Parameter
        /// <summary>
        /// 說明：WebQuery基本參數
        /// ustrChannel：預設為47
        /// 
        /// ubytSignFlag：
        /// 0：前後端都不需要驗章
        /// 1：後端回傳電文要做驗章
        /// 2：後端會做解密配AAS電文要驗章
        /// </summary>
        public class WebQueryBasicParam
        {
            public WebQueryBasicParam()
            {
                ubytASignFlag = 2;
                ustrASessionID = string.Empty;
                ustrAClientIP = "0.0.0.0";
                ustrAChannel = "47";
                uintAFunctionID = 0;
                uintAScreenID = 0;
                bytALanguage = 0;
                uintAHandle = 0;
                uintASize = 0;
                objAAccount = string.Empty;
                ustrAPwd = string.Empty;
                objAData = null;
            }
            public byte ubytASignFlag { get; set; }
            public string ustrASessionID { get; set; }
            public string ustrAClientIP { get; set; }
            public string ustrAChannel { get; set; }
            public uint uintAFunctionID { get; set; }
            public uint uintAScreenID { get; set; }
            public byte bytALanguage { get; set; }
            public uint uintAHandle { get; set; }
            public uint uintASize { get; set; }
            public object objAAccount { get; set; }
            public string ustrAPwd { get; set; }
            public byte[] objAData { get; set; }

        }
        /// <summary>
        /// Holds the request state for this instance. SendJson overwrites its function ID, data and
        /// size on every call, so the object only ever holds the latest request.
        /// </summary>
        public WebQueryBasicParam wqIn { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="id"></param>
        public WebQueryFun(string id)
        {
            wqIn = new WebQueryBasicParam();

            // 建立帳號
            if (id != "")
            {
                // The account is "I" plus the id, stored as a fixed 22-byte buffer. An empty id
                // leaves the empty-string default in place.
                wqIn.objAAccount = StringToByte("I" + id, 22);    
            }

            #region 設定表頭 & Session & ClientIP
            try
            {
                // Any exception in this block, such as one from a null HttpContext.Current, is
                // swallowed by the empty catch, so the session ID and client IP keep their
                // defaults.
                var context = HttpContext.Current;
                TrustInfo ssinfo = new TrustInfo("y","20","127.0.0.1","0","0","","",new TrustFlag());
                // When there is no session, the first 8 characters of a new GUID serve as the
                // session ID.
                wqIn.ustrASessionID = (context.Session == null) ? Guid.NewGuid().ToString().Substring(0, 8) : context.Session.SessionID;
                if (ssinfo != null)
                {
                    // The client IP is taken from the TrustInfo built just above, not from the
                    // incoming request.
                    wqIn.ustrAClientIP = ssinfo.ClientIP;
                }
            }
            catch { }
            #endregion
        }
        #endregion

        #region Util
        // ==========
        //  For Util
        // ==========
        private byte[] StringToByte(string data, int len)
        {
            // Copies each character as one byte and zero-fills the rest of the buffer up to len.
            // For example, "IA123" with len 22 gives 5 character bytes followed by 17 zeros.
            byte[] rtn = new byte[len];
            int i = 0;
            for (; i < data.Length; i++)
            {
                rtn[i] = Convert.ToByte(data[i]);
            }
            for (; i < rtn.Length; i++)
            {
                rtn[i] = 0;
            }
            return rtn;
        }

        #endregion

        #region SendJson

        /// <summary>
        /// 送出查詢請求
        /// </summary>
        /// <param name="FunctionID">uint</param>
        /// <param name="ReqStr">字串(JSON Format)</param>
        /// <param name="ResStr">回傳字串(JSON Format)</param>
        /// <returns>整數(0:成功/其餘：失敗)</returns>
        public int SendJson(uint FunctionID, string ReqStr, out string ResStr)
        {
            int ret = -2;
            ResStr = "";

            bool isSuccess = false;
            TimeSpan serviceStartTime = new TimeSpan(DateTime.Now.Ticks);

            using (WebQueryCOM wqueryCOM = new WebQueryCOM())
            {
                try
                {
                    // Set Function Request
                    wqIn.uintAFunctionID = FunctionID;
                    // The payload is encoded as UTF-16 (Encoding.Unicode), so the size counts two
                    // bytes per char; "{}" gives a size of 4.
                    wqIn.objAData = Encoding.Unicode.GetBytes(ReqStr);
                    wqIn.uintASize = (uint)wqIn.objAData.Length;

                    // Send Data
                    wqueryCOM.Timeout = 15000;
                    wqueryCOM.MainSMName = @"Global\OTS_RQRP";
                    // All twelve wqIn fields are passed in this order. A false return means the
                    // call did not complete and is mapped to -1.
                    isSuccess = wqueryCOM.WriteVariantWaitFor(
                        wqIn.ubytASignFlag,
                        wqIn.ustrASessionID,
                        wqIn.ustrAClientIP,
                        wqIn.ustrAChannel,
                        wqIn.uintAFunctionID,
                        wqIn.uintAScreenID,
                        wqIn.bytALanguage,
                        wqIn.uintAHandle,
                        wqIn.uintASize,
                        wqIn.objAAccount,
                        wqIn.ustrAPwd,
                        wqIn.objAData
                    );

                    // Set Result
                    if (isSuccess == false)
                    {
                        ret = -1;
                    }
                    else
                    {
                        // Otherwise the component's ResultNo becomes the return value. The reply
                        // bytes are decoded as UTF-16 only when ResultNo is 0, so ResStr stays
                        // empty for any nonzero result.
                        ret = wqueryCOM.ResultNo;
                        if (wqueryCOM.ResultNo == 0)
                        {
                            ResStr = Encoding.Unicode.GetString(wqueryCOM.ReplyData);
                        }
                        else
                        {
                            ResStr = "";
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception raised while setting up the request, making the call or
                    // decoding the reply yields 9999.
                    ret = 9999;
                }
                finally
                {
                    var serviceEndTimeSpan = (new TimeSpan(DateTime.Now.Ticks).Subtract(serviceStartTime)).Duration();

                    wqueryCOM.Dispose();
                }
            }

            return ret;
        }
        #endregion

        #region SendJson
        /// <summary>
        /// 送出查詢請求
        /// </summary>
        /// <param name="FunctionID">uint</param>
        /// <param name="ReqStr">字串(JSON Format)</param>
        /// <param name="obj">回傳物件</param>
        /// <returns>整數(0:成功/其餘：失敗)</returns>
        public int Send(uint FunctionID, string ReqStr, out WebQueryResp obj)
        {
            string st = "";
            obj = null;

            int rtn = SendJson(FunctionID, ReqStr, out st);
            try
            {
                // Parsing runs only when the code is 0; any other code is passed through with obj
                // left null. If parsing throws, or produces null so that setting QueryTime throws,
                // the code becomes 9998.
                if (rtn == 0)
                {
                    obj = JsonConvert.DeserializeObject<WebQueryResp>(st);
                    // QueryTime records the local time at which the reply was parsed, not a value
                    // taken from the reply.
                    obj.QueryTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                }
            }
            catch (Exception)
            {
                rtn = 9998;
            }

            return rtn;

        }
        #endregion

    }
    /// <summary>
    /// Shape of the reply that Send deserializes. Property names match the JSON keys, and any key
    /// missing from the reply leaves its property null.
    /// </summary>
    public class WebQueryResp
    {
        public string QueryTime { get; set; }
        public string rtnCode { get; set; }
        public string msg { get; set; }
        public string ERR_CODE { get; set; }
        public string ERR_MSG { get; set; }
        public List<Dictionary<string, object>> datas { get; set; }
        public List<Dictionary<string, object>> datalist { get; set; }
        public List<Dictionary<string, object>> orderList { get; set; }
    }
}
