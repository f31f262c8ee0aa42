/*
 * Queries back closed prices for one symbol through WebQuery2Fun. Query builds a header and a
 * body, sends them under the function number, and prepares the reply's DataList before returning
 * it. The header reuses the function number as the transaction number and adds a fresh GUID, a
 * message number made from the user ID, and the caller's IP. The body carries the split symbol,
 * both dates and the pay date.
 */
using System;
using System.Web;
using EventSite.Models;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace EventSite.Services
{
    public class KGItwPubRSPBackClosedPriceServices
    {
        public dynamic Query(CalcData data)
        {
            WebQuery2Fun m_objWQ2 = new WebQuery2Fun();
            WebQuery2Res objWQ2Res;
            string sFunNo = WebQueryFun_SPEC.KGItwPubRSPBackClosedPrice;
            string sTransNo = WebQueryFun_SPEC.KGItwPubRSPBackClosedPrice;
            // A new GUID on every call, so repeated queries differ in transaction ID.
            string sTransID = Guid.NewGuid().ToString();
            // With UserId null, string.Format yields just "I".
            string sMsgNo = string.Format("{0}{1}", "I", data.UserId);
            string sBranchNo = "";
            string sTmInd = "0";
            string sChannel = WebQuery2Fun.Channel;
            object stuBin;

            // Splitting SymbolId twice gives stkCode from part [1] and market from part [0]. A
            // null SymbolId throws NullReferenceException here, before anything is sent.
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
                    endDate = string.Format("{0}", data.EndDate),
                    eventDate = string.Format("{0}", data.PayDate)
                }
            };

            // The second argument is passed as null. The reply is returned only after
            // TransBodyList("DataList") has run on it.
            objWQ2Res = m_objWQ2.Send(sFunNo, null, stuBin);
            objWQ2Res.TransBodyList("DataList");
            return objWQ2Res;
        }
    }
}
