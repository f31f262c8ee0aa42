/*
 * Function codes for the three price and symbol queries. Each is kept as a string of digits and as
 * a uint hex literal written with the same digits.
 */
using System.Web; 
	
namespace EventSite.Models {
	public class WebQueryFun_SPEC
    {
        /// <summary>
        /// 线上派线品种查询
        /// </summary>
        public static string KGItwPubRSPSymbolList = "20100016";

        /// <summary>
        /// As hex, 0x20100016 equals 537919510, not 20100016. The two forms match only as text.
        /// </summary>
        public static uint KGItwPubRSPSymbolListUint = 0x20100016;

        /// <summary>
        /// 线上发行品种派线查询
        /// </summary>
        public static string KGItwPubRSPBackClosedPrice = "20100017";

        public static uint KGItwPubRSPBackClosedPriceUint = 0x20100017;

        public static string KGItwPubRSPHisClosedPrice = "20100018";

        public static uint KGItwPubRSPHisClosedPriceUint = 0x20100018;
    }
}
