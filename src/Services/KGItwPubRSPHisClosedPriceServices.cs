/*
 * Queries historical closed prices for one symbol between two dates. It builds the same header as
 * the back-closed-price query and sends only symbol and date fields in the body, with no
 * eventDate. The reply is returned after TransBodyList("DataList").
 */
using System;
using System.Web;
using EventSite.Models;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace EventSite.Services
{
    public class KGItwPubRSPHisClosedPriceServices
    {
        /// <summary>
        /// Because data is dynamic, members are bound at run time. An argument lacking UserId,
        /// UserIP, SymbolId, StartDate or EndDate throws RuntimeBinderException rather than failing
        /// to compile.
        /// </summary>
        public dynamic Query(dynamic data)
        {
            WebQuery2Fun m_objWQ2 = new WebQuery2Fun();
            WebQuery2Res objWQ2Res;
            string sFunNo = WebQueryFun_SPEC.KGItwPubRSPHisClosedPrice;
            string sTransNo = WebQueryFun_SPEC.KGItwPubRSPHisClosedPrice;
            string sTransID = Guid.NewGuid().ToString();
            string sMsgNo = string.Format("{0}{1}", "I", data.UserId);
            string sBranchNo = "";
            string sTmInd = "0";
            string sChannel = WebQuery2Fun.Channel;
            object stuBin;

            // SymbolId must contain '_'. Part [0] becomes market and part [1] becomes stkCode.
            stuBin = new
            {
                sHeader = new
                {
                    sTransNo = sTransNo,
                    sTransID = sTransID,
                    sMsgNo = sMsgNo,
                    sBranchNo = sBranchNo,
                    sTmInd = sTmInd,
                    sChannel = sChannel,
                    sUserIP = data.UserIP
                },
                sInMsg = new
                {
                    stkCode = string.Format("{0}", data.SymbolId.Split('_')[1]),
                    market = string.Format("{0}", data.SymbolId.Split('_')[0]),
                    startDate = string.Format("{0}", data.StartDate),
                    endDate = string.Format("{0}", data.EndDate)
                }
            };

            // The reply is sent with a null second argument and returned as dynamic.
            objWQ2Res = m_objWQ2.Send(sFunNo, null, stuBin);
            objWQ2Res.TransBodyList("DataList");
            return objWQ2Res;
        }
    }
}
