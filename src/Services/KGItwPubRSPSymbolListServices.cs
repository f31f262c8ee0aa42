/*
 * Fetches the symbol list for one kind. Query sends a header and a body that holds only the kind,
 * then runs TransBodyList("DataList") on the reply. It reads Body["dataList"] and deserializes it
 * into StockModel items with Newtonsoft.Json. Finally it sorts the items and stamps each one with
 * the requested kind. The list is returned as dynamic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EventSite.Models;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace EventSite.Services
{
    public class KGItwPubRSPSymbolListServices
    {
        public dynamic Query(CalcData data, string strkind)
        {
            WebQuery2Fun m_objWQ2 = new WebQuery2Fun();
            WebQuery2Res objWQ2Res;
            string sFunNo = WebQueryFun_SPEC.KGItwPubRSPSymbolList;
            string sTransNo = WebQueryFun_SPEC.KGItwPubRSPSymbolList;
            string sTransID = Guid.NewGuid().ToString();
            // Left empty, unlike the price services, which build it from the user ID.
            string sMsgNo = "";
            string sBranchNo = "";
            string sTmInd = "0";
            string sChannel = WebQuery2Fun.Channel;
            object stuBin;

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
                    kind = strkind
                }
            };

            objWQ2Res = m_objWQ2.Send(sFunNo, null, stuBin);
            objWQ2Res.TransBodyList("DataList");
            // The second OrderBy becomes the primary key, and LINQ ordering is stable, so items
            // sort by rankNum ascending with ties kept in stkCode descending order. For example,
            // (1,"A"), (1,"B"), (0,"C") gives C, B, A. A JSON null deserializes to null, and
            // OrderByDescending then throws ArgumentNullException.
            List<StockModel> stockList = JsonConvert.DeserializeObject<List<StockModel>>(objWQ2Res.Body["dataList"].ToString()).OrderByDescending(s => s.stkCode).OrderBy(s => s.rankNum).ToList();
            // strkind comes from the argument, so every returned item carries the kind that was
            // requested, whatever the reply held.
            foreach (StockModel stock in stockList)
            {
                stock.strkind = strkind;
            }
            return stockList;
        }
    }

    /// <summary>
    /// Property names are what the deserializer matches against the reply's keys. Integer-typed
    /// fields need integer JSON values.
    /// </summary>
    class StockModel
    {
        public int rankNum { get; set; }
        public string stkCode { get; set; }
        public string stkName { get; set; }
        public int market { get; set; }
        public string onlineDate { get; set; }
        public string strkind { get; set; }
        public int decimalPoint { get; set; }
        public int closedPrice { get; set; }
    }
}
