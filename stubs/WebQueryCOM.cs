// Stand-in for the KGIWebQueryCOM client library (the legacy shared-memory channel), which cannot
// be had: it hands the request to the price store in PriceStore.cs and answers in the legacy
// reply shape.
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace KGIWebQueryCOM
{
    public class WebQueryCOM : IDisposable
    {
        public int Timeout { get; set; }
        public string MainSMName { get; set; }
        public int ResultNo { get; private set; }
        public byte[] ReplyData { get; private set; }

        /// <summary>
        /// data is the UTF-16 request JSON; its sInMsg goes to the function whose number is
        /// functionID's hexadecimal digits (0x20100016 gives "20100016").
        /// </summary>
        public bool WriteVariantWaitFor(byte signFlag, string sessionID, string clientIP, string channel, uint functionID,
            uint screenID, byte language, uint handle, uint size, object account, string pwd, byte[] data)
        {
            JObject request = JObject.Parse(Encoding.Unicode.GetString(data, 0, (int)size));
            JObject reply = PriceStore.Answer(functionID.ToString("x"), (JObject)request["sInMsg"]);
            string rtnCode = (string)reply["Header"]["StatusCode"];
            var legacyReply = new JObject
            {
                ["rtnCode"] = rtnCode,
                ["msg"] = rtnCode == "0" ? "OK" : "Symbol not in the price store",
                ["datalist"] = reply["Body"]["dataList"]
            };
            ResultNo = 0;
            ReplyData = Encoding.Unicode.GetBytes(legacyReply.ToString(Formatting.None));
            return true;
        }

        public void Dispose()
        {
        }
    }
}
