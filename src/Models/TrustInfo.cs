/*
 * Holds the attributes of a trust request as strings: origin, apply type, client IP, several flag
 * and type fields, OS, and a nested TrustFlag carrying two limit codes. Instances are built only
 * through the constructor, because no parameterless constructor is declared.
 */
namespace EventSite.Models
{
    public class TrustFlag {
        public string FPmtUILimitCode { get; set; }
        public string BusinessTypeLimit { get; set; }
    }

    public class TrustInfo
    {
        public string Orign { get; set; }
        public string OrignOlts { get; set; }
        public string ApplyType { get; set; }
        public string ClientIP { get; set; }
        public string ADFlag { get; set; }
        public string UIType { get; set; }
        public string MTFlag { get; set; }
        public string OS { get; set; }
        public string STOCK { get; set; }
        public TrustFlag TRFlag { get; set; }
        public string Verno { get; set; }
        public string OuterOpen { get; set; }
        public string Dirpack { get; set; }
        public string syncert { get; set; }

        /// <summary>
        /// Eight members come from the arguments. OrignOlts, Verno, OuterOpen, Dirpack and syncert
        /// are set to empty strings rather than null. STOCK is never assigned here, so it stays
        /// null.
        /// </summary>
        public TrustInfo(string orign, string applyType, string clientIP, string adFlag, string uitype, string mtflag, string os, TrustFlag trustFlag){
            this.Orign = orign;
            this.OrignOlts = "";
            this.ApplyType = applyType;
            this.ClientIP = clientIP;
            this.ADFlag = adFlag;
            this.UIType = uitype;
            this.MTFlag = mtflag;
            this.OS = os;
            this.TRFlag = trustFlag;
            this.Verno = "";
            this.OuterOpen = "";
            this.Dirpack = "";
            this.syncert = "";
        }
    }
}
