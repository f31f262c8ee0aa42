// Stand-in for the KGIOTSWebQueryCOM client library, which cannot be had: it hands the request
// that the site's services build to the price store in PriceStore.cs.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace KGIOTSWebQueryCOM
{
    public class OTSWebQueryCOM
    {
        /// <summary>
        /// Takes {"sHeader":{"sTransNo":…,…},"sInMsg":{…}}, where sTransNo is the function number,
        /// and returns the reply as JSON text.
        /// </summary>
        public string GetJsonResult(string inputJson)
        {
            JObject request = JObject.Parse(inputJson);
            return PriceStore.Answer((string)request["sHeader"]["sTransNo"], (JObject)request["sInMsg"]).ToString(Formatting.None);
        }
    }
}
