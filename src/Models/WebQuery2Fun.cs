using KGIOTSWebQueryCOM;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Configuration;

namespace EventSite.Models
{
    /// <summary>
    /// 網銀 UI_OTSWebQuery.dll 函式 class
    /// </summary>
    public class WebQuery2Fun
    {

        #region Constructor
        /// <summary>
        /// 建構子
        /// </summary>
        public WebQuery2Fun()
        {
        }
        #endregion

        #region Default Parameter
        /// <summary>
        /// This is static and public, so a change here affects every instance. It is not read in
        /// this file.
        /// </summary>
        public static string Channel = "65";    // 65 channel: API 客服

        #endregion

        #region SendJson
        /// <summary>
        /// 送出查詢請求
        /// </summary>
        /// <param name="functionID">function id</param>
        /// <param name="inputJson">查詢字串(JSON Format)</param>
        /// <param name="outputJson">回傳字串(JSON Format)</param>
        /// <returns>整數(1:成功/其餘：失敗)</returns>
        public int SendJson(string functionID, string inputJson, out string outputJson)
        {
            // On this path, success is 1 and not 0, unlike the legacy service. An exception gives
            // 9999.
            int ret = -2;
            outputJson = "";

            TimeSpan serviceStartTime = new TimeSpan(DateTime.Now.Ticks);

            // 呼叫OTS Web API
            OTSWebQueryCOM  oTSWebQueryCOM = new OTSWebQueryCOM();
            try
            {
                // functionID is not passed on. Only inputJson reaches the service.
                outputJson = oTSWebQueryCOM.GetJsonResult(inputJson);
                ret = 1;

            }
            catch (Exception)
            {
                ret = 9999;
            }
            finally
            {
                var serviceEndTimeSpan = (new TimeSpan(DateTime.Now.Ticks).Subtract(serviceStartTime)).Duration();
            }

            return ret;
        }

        /// <summary>
        /// 送出查詢請求
        /// </summary>
        /// <param name="functionID">function id</param>
        /// <param name="inputJson">查詢字串(JSON Format)</param>
        /// <returns>WebQuery2Res物件</returns>
        public WebQuery2Res Send(string functionID, string inputJson)
        {
            string outputJson = "";
            // The object is pre-built so that the error path always returns a non-null object with
            // empty Header and Body.
            WebQuery2Res obj = new WebQuery2Res();

            int rtn = SendJson(functionID, inputJson, out outputJson);

            if (rtn == 1)
            {
                try
                {
                    // A JSON null makes obj null, so the next line throws. The catch then builds a
                    // fresh object, and this is what the null check there covers.
                    obj = JsonConvert.DeserializeObject<WebQuery2Res>(outputJson);
                    obj.ErrCode = "";
                    obj.ErrMsg = "";
                }
                catch (Exception)
                {
                    if (obj == null)
                    {
                        obj = new WebQuery2Res();
                    }
                    obj.ErrCode = "9998";
                    // rtn is always 1 here, so the message ends in "(1)". Only the ErrCode 9998
                    // tells a parse failure apart.
                    obj.ErrMsg = "系統忙碌中, 請稍候再試(" + rtn.ToString() + ")";
                }
            }
            else
            {
                obj.ErrCode = "9999";
                obj.ErrMsg = "系統忙碌中, 請稍候再試(" + rtn.ToString() + ")";
            }

            return obj;
        }

        /// <summary>
        /// 送出查詢請求
        /// </summary>
        /// <param name="functionID">function id</param>
        /// <param name="inputObj">查詢物件</param>
        /// <param name="data">查詢資料(inputObj 為 null 時使用)</param>
        /// <returns>WebQuery2Res物件</returns>
        public WebQuery2Res Send(string functionID, WebQuery2Req inputObj, dynamic data)
        {
            // data is serialized only when inputObj is null.
            string inputJson = inputObj != null ? JsonConvert.SerializeObject(inputObj) : JsonConvert.SerializeObject(data);

            return Send(functionID, inputJson);
        }
        #endregion

    }

    public class WebQuery2Req
    {
        public Dictionary<string, string> Header { get; set; }

        public dynamic HeaderTest { get; set; }

        public Dictionary<string, dynamic> Body { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public WebQuery2Req()
        {
            Header = new Dictionary<string, string>();
            HeaderTest = new List<dynamic>();
            Body = new Dictionary<string, dynamic>();
        }
    }
    public class WebQuery2Res
    {
        public string ErrCode { get; set; }
        public string ErrMsg { get; set; }
        public Dictionary<string, object> Header { get; set; }
        public Dictionary<string, object> Body { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public WebQuery2Res()
        {
            ErrCode = "";
            ErrMsg = "";
            Header = new Dictionary<string, object>();
            Body = new Dictionary<string, object>();
        }

        /// <summary>
        /// Header and Body as "key:value" text; values that are not strings, such as JArray,
        /// JObject or numbers, are written as their text.
        /// </summary>
        public string log()
        {
            var list = new List<string>();
            list.Add("Header");
            foreach (var kv in Header)
            {
                list.Add(kv.Key + ":" + Convert.ToString(kv.Value));
            }
            list.Add("Body");
            foreach (var kv in Body)
            {
                list.Add(kv.Key + ":" + Convert.ToString(kv.Value));
            }
            return String.Join(",", list.ToArray());
        }
        public List<Dictionary<string, object>> TransBodyList(string datafield)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            if (Body.ContainsKey(datafield))
            {
                try
                {
                    // After deserialization, table fields arrive as JArray. The converted list is
                    // written back, and a later call reads it again as an array.
                    JArray srcData = JArray.FromObject(Body[datafield]);
                    result = srcData.ToObject<List<Dictionary<string, object>>>();
                    Body[datafield] = result;
                }
                catch (Exception ex)
                {
                    this.ErrCode = "9997";
                    this.ErrMsg = "資料表格式轉換失敗(" + ex.Message + ")";
                    return new List<Dictionary<string, object>>();
                }
            }
            else
            {
                // A missing field is added as an empty list, so later reads of it succeed.
                Body.Add(datafield, result);
            }
            return result;
        }
    }
}
