/*
 * Serves one POST endpoint, Query, which picks a calculator or stock lookup by CalcData.QueryType
 * and returns the result as JSON. Payment and future-value figures come from
 * Excel.FinancialFunctions, using a monthly rate taken from an annual percentage. Stock lists come
 * from the symbol-list service, queried by kind "1", "2" and "3". History and return figures come
 * from the two closed-price services. Prices arrive as integers with a decimalPoint count and are
 * scaled either by inserting a point into the text or through SetPrice. GetStockROI depends on
 * GetStockHistory, GetTodayStockData and GetYearAgoDate all sharing the same CalcData, which they
 * mutate.
 */
using EventSite.Models;
using EventSite.Services;
using Excel.FinancialFunctions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Mvc;
using Newtonsoft.Json.Converters;
using System.Web;

namespace EventSite.Controllers
{
    public class EventSiteController : Controller
    {
        /// <summary>
        /// The constructor creates these service clients once per controller instance, and every
        /// helper below uses them: the symbol list by kind, the dated price history, and prices on
        /// charge days.
        /// </summary>
        private KGItwPubRSPSymbolListServices _KGItwPubRSPSymbolListServices;
        private KGItwPubRSPHisClosedPriceServices _KGItwPubRSPHisClosedPriceServices;
        private KGItwPubRSPBackClosedPriceServices _KGItwPubRSPBackClosedPriceServices;

        public EventSiteController()
        {
            _KGItwPubRSPSymbolListServices= new KGItwPubRSPSymbolListServices();
            _KGItwPubRSPHisClosedPriceServices= new KGItwPubRSPHisClosedPriceServices();
            _KGItwPubRSPBackClosedPriceServices = new KGItwPubRSPBackClosedPriceServices();
        }

        [HttpPost]
        public ActionResult Query(CalcData data)
        {
            // These are set before the switch, so every service query built from data in any
            // branch carries them.
            data.UserIP = GetClientIP();
            data.UserId = "A123456789";
            switch (data.QueryType)
            {
                case "pmt":
                    // pmt is the payment rounded up to the thousands; pmtPre is the same payment
                    // as unsigned text with no thousands rounding.
                    return Json(new { pmt = GetPmt(data), pmtPre = GetPmtPre(data) });

                case "fv":
                    return Json(new { fv = GetFv(data) });

                case "his":
                    return Json(new { his = GetStockChartHistory(data) });

                case "roi":
                    return Json(GetStockROI(data));

                case "sl":
                    return Json(QuerySymbolList(data, "0"));

                case "cl":
                  return Json(QuerySymbolList(data, "3"));

                case "craw":
                    // GetCraw contains no await, so its task is already complete and .Result hands
                    // back either the new list or the copy cached in the session.
                    return Json(GetCraw(data).Result);

                default:
                    // An unknown QueryType gets a zero payload with HTTP success rather than an
                    // error status.
                    return Json(new { http_code = 0, count = 0 });
            }
        }

        /// <summary>
        /// A row shaped for display, with every value already formatted as a string; GetCraw always
        /// leaves StockTrade empty.
        /// </summary>
        public class DisplayStock {
            public string Rank { get; set; }
            public string StockName { get; set; }
            public string StockTrade { get; set; }
            public string StockPrice { get; set; }
            public string onlineDate { get; set; }

        }



        /// <summary>
        /// Builds display rows from kinds "1" and "2" in service order, then appends kind "3"
        /// sorted by onlineDate. The finished list is cached in Session["data"], so later calls in
        /// the same session return it without querying, whatever data holds.
        /// </summary>
        private async Task<object>  GetCraw(CalcData data) {

            var newData = new List<DisplayStock>();
            var newDataOrderDesc = new List<DisplayStock>();

            // These are process-wide settings, so they force TLS 1.2 on every later outgoing
            // ServicePointManager connection in the application, not only this request.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if (Session["data"] != null)
            {

                return Session["data"];
            }

            List<StockModel> SymbolList = _KGItwPubRSPSymbolListServices.Query(data, "1");

            foreach (var item in SymbolList)
            {

                DisplayStock displayStock = new DisplayStock();
                displayStock.Rank = item.rankNum.ToString();
                // With a code the name reads "stkName(stkCode)"; with a null or empty code, only
                // stkName is shown.
                displayStock.StockName = !string.IsNullOrEmpty(item.stkCode) ?(item.stkName + "(" + item.stkCode+")") : item.stkName;
                displayStock.StockTrade = string.Empty;
                displayStock.StockPrice = item.closedPrice.ToString();
                if (item.decimalPoint > 0){
                    // The scale is applied as text by placing a point decimalPoint digits from the
                    // right: closedPrice 12345 with decimalPoint 2 gives "123.45".
                    displayStock.StockPrice = displayStock.StockPrice.Insert(displayStock.StockPrice.Length - item.decimalPoint, ".");
                }
                displayStock.onlineDate = item.onlineDate;
                newData.Add(displayStock);
            }

 
            List<StockModel> SymbolList_twse = _KGItwPubRSPSymbolListServices.Query(data, "2");
            foreach (var item in SymbolList_twse)
            {
                DisplayStock displayStock = new DisplayStock();
                displayStock.Rank = item.rankNum.ToString();
                displayStock.StockName = !string.IsNullOrEmpty(item.stkCode) ? (item.stkName + "(" + item.stkCode + ")") : item.stkName;
                displayStock.StockTrade = string.Empty;
                displayStock.StockPrice = item.closedPrice.ToString();
                if (item.decimalPoint > 0)
                {
                    displayStock.StockPrice = displayStock.StockPrice.Insert(displayStock.StockPrice.Length - item.decimalPoint, ".");
                }
                displayStock.onlineDate = item.onlineDate;
                newData.Add(displayStock);
            }
           
            List<StockModel> SymbolList_both = _KGItwPubRSPSymbolListServices.Query(data, "3");
            foreach (var item in SymbolList_both)
            {
                DisplayStock displayStock = new DisplayStock();
                displayStock.Rank = item.rankNum.ToString();
                displayStock.StockName = !string.IsNullOrEmpty(item.stkCode) ? (item.stkName + "(" + item.stkCode + ")") : item.stkName;
                displayStock.StockTrade = string.Empty;
                displayStock.StockPrice = item.closedPrice.ToString();
                if (item.decimalPoint > 0)
                {
                    displayStock.StockPrice = displayStock.StockPrice.Insert(displayStock.StockPrice.Length - item.decimalPoint, ".");
                }
                displayStock.onlineDate = item.onlineDate;
                newDataOrderDesc.Add(displayStock);
            }


            // Only kind "3" rows are reordered, by onlineDate compared as text and descending;
            // rows of kinds "1" and "2" stay ahead of them in service order.
            newDataOrderDesc = newDataOrderDesc.OrderByDescending(s => s.onlineDate).ToList();

           
            foreach (var item in newDataOrderDesc)
            {
                newData.Add(item);
            }

            // The cache is keyed only by the session, so the list stays the same for the life of
            // the session.
            Session["data"] = newData;

            return newData;
        }

        /// <summary>
        /// Returns the text between the first strStart and the next strEnd after it, e.g. "a[b]c"
        /// with "[" and "]" gives "b"; if either marker is absent it returns "".
        /// </summary>
        private string GetBetween(string strSource, string strStart, string strEnd)
        {
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                int start, end;
                start = strSource.IndexOf(strStart, 0) + strStart.Length;
                end = strSource.IndexOf(strEnd, start);
                return strSource.Substring(start, end - start);
            }

            return "";
        }

        /// <summary>
        /// 取得股票清單
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        private object QuerySymbolList(CalcData data, string kind)
        {
        
            // Kinds "1" and "2" are merged into one list in service order; unlike GetCraw, the raw
            // StockModel objects are returned without formatting.
            List<StockModel> SymbolList = _KGItwPubRSPSymbolListServices.Query(data, "1");

            List<StockModel> SymbolList_twse = _KGItwPubRSPSymbolListServices.Query(data, "2");

            foreach (var item in SymbolList_twse)
            {
                SymbolList.Add(item);
            }

            // Kind "3" entries are added only when kind is "3", which "cl" passes and "sl" does not.
            if (kind == "3")
            {
                List<StockModel> SymbolList_both = _KGItwPubRSPSymbolListServices.Query(data, "3");
                foreach (var item in SymbolList_both)
                {
                    SymbolList.Add(item);
                }
            }

            // The response always reports statusCode "0", with an empty errorDesc object and the
            // merged list.
            return new { statusCode = "0", statusMessage = "取回定期定額熱門商品列表成功", errorDesc = new { }, data = SymbolList };
        }

        /// <summary>
        /// 計算定期定額每月扣款
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private object GetPmt(CalcData data)
        {
            // The annual percentage becomes a monthly rate rounded to 8 places, over 12 × Nper
            // months, with no present value, and pays at period end. For Rate 6, Nper 10, Fv
            // 1,000,000 the rate is 0.005 over 120 months, and Pmt returns about -6102 (negative
            // by the Excel sign convention).
            var pmt = Math.Round(Financial.Pmt(Convert.ToDouble(Math.Round(data.Rate / 100m / 12m, 8)), 12 * data.Nper, 0, Convert.ToDouble(data.Fv), PaymentDue.EndOfPeriod));
            // -3 makes RoundUp work at the thousands place. A payment of -12345 becomes 13000 once
            // the sign is removed.
            sbyte decimalPoint = -3;
            var roundedUp = MathEx.RoundUp(pmt, decimalPoint).ToString().Replace("-", "");

            // The sign is removed as text and the result is parsed back, so the value is returned
            // as a positive decimal.
            return Convert.ToDecimal(roundedUp);
        }

        private object GetPmtPre(CalcData data)
        {
            // Performs the same calculation as GetPmt but skips the thousands rounding, returning
            // unsigned text such as "6102".
            return Math.Round(Financial.Pmt(Convert.ToDouble(Math.Round(data.Rate / 100m / 12m, 8)), 12 * data.Nper, 0, Convert.ToDouble(data.Fv), PaymentDue.EndOfPeriod)).ToString().Replace("-", "");
        }

        private object GetFv(CalcData data)
        {
            // Pmt is negated so that under the Excel sign convention a deposit grows to a positive
            // future value, and payments fall at period start, unlike GetPmt. With Rate 0, Nper 10
            // and Pmt 1000 the result is 120000.
            return Convert.ToDecimal(Math.Round(Financial.Fv(Convert.ToDouble(Math.Round(data.Rate / 100m / 12m, 8)), 12 * data.Nper, -data.Pmt, 0, PaymentDue.BeginningOfPeriod), MidpointRounding.AwayFromZero).ToString().Replace("-", ""));
        }

        /// <summary>
        /// 取得股票歷史資料
        /// </summary>
        /// <param name="data">股票參數</param>
        /// <param name="type">過去三個月或者5年</param>
        /// <returns></returns>
        private List<ClosedPrice> GetStockHistory(CalcData data, string type)
        {
           
        
            // The dates are written into data itself, so later calls sharing the same data, such
            // as GetYearAgoDate inside GetStockROI, send this window too.
            if (type == "his")
            {
                data.StartDate = DateTime.Now.AddYears(-5).ToString("yyyy/MM/dd");
            }
            else
            {
                data.StartDate = DateTime.Now.AddMonths(-3).ToString("yyyy/MM/dd");
            }

            data.EndDate = DateTime.Now.ToString("yyyy/MM/dd");

            var result = _KGItwPubRSPHisClosedPriceServices.Query(data) as WebQuery2Res;

            // A StatusCode other than "0" yields an empty list instead of an exception.
            if (!result.Header["StatusCode"].ToString().Equals("0")) {
                return new List<ClosedPrice>();
            }

            // Body entries are read by position: the fourth holds the price list and the third the
            // decimal-point count, so this depends on the order in which the service returns them.
            var dataList = JsonConvert.DeserializeObject<List<ClosedPrice>>(JsonConvert.SerializeObject(result.Body.ToList()[3].Value));
            dataList.ForEach(s =>
            {
                s.decimalPoint =Convert.ToInt32(result.Body.ToList()[2].Value);
                s.closedPrice = SetPrice(s.closedPrice, s.decimalPoint);
                
            });
            return dataList;
           
        }

        /// <summary>
        /// 呈現股票過去五年走勢圖
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private object GetStockChartHistory(CalcData data)
        {
            List<ClosedPrice> result = GetStockHistory(data, "his");
            List<object>returnData = new List<object>();
             result.ForEach(s => 
             {
                 
                 // priceDate must be "yyyy/MM/dd". The DateTime has no kind, so the cast to
                 // DateTimeOffset uses the server's local offset. Padding the 10-digit seconds to
                 // 13 digits multiplies by 1000, e.g. 1700000000 becomes 1700000000000, a
                 // millisecond timestamp.
                 var date =s.priceDate.Split('/');  
                 int Year = Convert.ToInt32(date[0]);
                 int Month = Convert.ToInt32(date[1]);
                 int Day = Convert.ToInt32(date[2]);
                 DateTime dateValue = new DateTime(Year, Month, Day);
                 s.Dt = Convert.ToInt64(((DateTimeOffset)dateValue).ToUnixTimeSeconds().ToString().PadRight(13, '0'));
                 returnData.Add(new { name = s.Dt, data = s.closedPrice });
             });   
            return returnData;
        }

        /// <summary>
        /// 計算報酬率
        /// </summary>
        /// <param name="data">計算股票參數</param>
        /// <returns></returns>
        private object GetStockROI(CalcData data)
        {
           
            // Only the first charge day is checked. A day of 31 is clamped to 28 in February and
            // to 30 in the 30-day months, based on the current month.
            int ChargeDays = Convert.ToInt32(data.ChargeDays[0]);
            if (ChargeDays == 31)
            {
                if (DateTime.Now.Month == 2)
                {
                    ChargeDays = 28;
                }
                else if (DateTime.Now.Month == 4 || DateTime.Now.Month == 6 || DateTime.Now.Month == 9 || DateTime.Now.Month == 11)
                {
                    ChargeDays = 30;
                }
            }

            // Yesterday is the reference date, and the one-, three- and five-year windows are
            // measured back from it.
            DateTime todayDate = DateTime.Now.AddDays(-1);
            DateTime oneYearAgoDate = todayDate.AddYears(-1);
            DateTime threeYearAgoDate = todayDate.AddYears(-3);
            DateTime fiveYearAgoDate = todayDate.AddYears(-5);

            //計算前五年
            List<ClosedPrice> finalResult = GetStockHistory(data, "his");



            //當日股價
            ClosedPrice todayData = GetTodayStockData(todayDate,finalResult);

            // todayClosedPrice values every holding below. GetTodayStockData returns null when the
            // history is empty.
            double todayClosedPrice = todayData.closedPrice;



            // Charge-day prices are sorted newest first by priceDate text, which matches
            // chronological order for zero-padded yyyy/MM/dd.
            List<ClosedPrice> listYearAgoDate = GetYearAgoDate(data).OrderByDescending(s => s.priceDate).ToList();
            
            List<object> result = new List<object>();
            double oneStock = 0;
            double threeStock = 0;
            double totalStock = 0;

            //一年緩衝日期，將多餘日期扣除後才可計算
            var YearAgoDateIncluded = listYearAgoDate.Where(s => Convert.ToInt32(oneYearAgoDate.ToString("yyyyMMdd")) <= Convert.ToInt32(s.priceDate.Replace("/", ""))).ToList();

            //最新一年的每日股票數
            YearAgoDateIncluded.ForEach(d =>
             {
                 // Each charge date's price is looked up by exact priceDate in the five-year
                 // history. Shares bought equal Pmt / price rounded to a whole number, e.g. Pmt
                 // 3000 at 25.5 gives 117.6, which becomes 118.
                 var closePrice = finalResult.Where(s => s.priceDate == d.priceDate).FirstOrDefault().closedPrice;
                 var calcOneYearPrice = Math.Round(data.Pmt / closePrice);
                 oneStock += calcOneYearPrice;
             });

            //最新三年的每日股票數
            listYearAgoDate.Where(s => Convert.ToInt32(threeYearAgoDate.ToString("yyyyMMdd")) <= Convert.ToInt32(s.priceDate.Replace("/", ""))).ToList().ForEach(d =>
            {
               
                var closePrice = finalResult.Where(s => s.priceDate == d.priceDate).FirstOrDefault().closedPrice;
                var calcThreeYearPrice = Math.Round(data.Pmt / closePrice);
                threeStock += calcThreeYearPrice;
                // Only the three-year window is returned for charting: d is the date, c the price
                // and p the shares bought.
                result.Add(new { d = d.priceDate, c= closePrice,  p = calcThreeYearPrice });
            });
            // The five-year total applies no date filter, so it covers every row the back-price
            // service returned for the window set in GetStockHistory.
            listYearAgoDate.ForEach(d =>
              {
                  var closePrice = finalResult.Where(s => s.priceDate == d.priceDate).FirstOrDefault().closedPrice;
                  var calcTotalYearPrice = Math.Round(data.Pmt / closePrice);
                  totalStock += calcTotalYearPrice;
              });

            // This is the three-year share count valued at the reference price; it is floored
            // below before being returned.
            double threeStockValue = threeStock * todayClosedPrice;

            int qty = 1;
            if (listYearAgoDate.Count>0){
                // The monthly amount is paid on each charge day, so a month costs Pmt times the
                // number of charge days.
                qty = data.ChargeDays.Count;
            }

          double value =Math.Floor(threeStockValue);
          // Each return is (current value - cost) / cost × 100, where cost = Pmt × qty × 12 ×
          // years. With Pmt 1000, qty 1, oneStock 500 and price 26, the value is 13000 against a
          // cost of 12000, giving 8.33.
          double divCostOneYear =  Math.Round((((todayClosedPrice * oneStock) - ((data.Pmt * qty) * 12)) / ((data.Pmt * qty) * 12))*100, 2);
          double divCostThreeDot =  Math.Round((((todayClosedPrice * threeStock) - ((data.Pmt * qty) * 12 * 3))/ ((data.Pmt * qty) * 12 * 3)) * 100, 2);
          double divCostFiveDot =   Math.Round((((todayClosedPrice * totalStock) - ((data.Pmt * qty) * 12 * 5)) / ((data.Pmt * qty) * 12 * 5)) * 100, 2);
        
          // The key divCostThreeYear carries the one-year return, and nowRmb carries the
          // three-year share count, not a currency amount.
          return new { his = result, nowRmb = threeStock, nowDollar = value, divCostThreeYear = divCostOneYear, divCostThreeDot = divCostThreeDot, divCostFiveDot = divCostFiveDot };
        }

        /// <summary>
        /// 計算當日股價
        /// </summary>
        /// <param name="todayDate"></param>
        /// <param name="finalResult"></param>
        /// <returns></returns>
        private ClosedPrice GetTodayStockData(DateTime todayDate, List<ClosedPrice>finalResult) {

            // Matches rows whose digit-only priceDate contains yyyyMM. If yesterday itself has a
            // row, that row is returned; otherwise the code falls back as described below.
            var findDate = todayDate.Date.ToString("yyyyMM");
            List<ClosedPrice> thisMonthClosedPrice = finalResult.Where(s => s.priceDate.Replace("/", "").Contains(findDate)).ToList();

            //休市日直接用前一天的收盤價
            if (thisMonthClosedPrice.FirstOrDefault(s => s.priceDate.Replace("/", "") == todayDate.ToString("yyyyMMdd")) == null){
            
                //判斷最新一筆的時間是否大於今天日期，如果大於表示昨日股市未開盤
                var latestDate = thisMonthClosedPrice.FirstOrDefault() == null ? finalResult.OrderByDescending(s => s.priceDate).FirstOrDefault().priceDate : thisMonthClosedPrice.FirstOrDefault().priceDate.Replace("/", "");
       
                // Dates are compared as yyyyMMdd integers, e.g. 20240615 > 20240614. A month row
                // later than yesterday sends the lookup to the newest row of the previous month.
                if (Convert.ToInt32(latestDate.Replace("/", "")) > Convert.ToInt32(todayDate.ToString("yyyyMMdd"))) {
                    findDate = todayDate.AddMonths(-1).Date.ToString("yyyyMM");
                    thisMonthClosedPrice = finalResult.Where(s => s.priceDate.Replace("/", "").Contains(findDate)).OrderByDescending(s => s.priceDate).ToList();
                    return thisMonthClosedPrice.FirstOrDefault();
               }

                // Otherwise the newest row in the whole history is used.
                return finalResult.OrderByDescending(s => s.priceDate).FirstOrDefault();
            }

            return thisMonthClosedPrice.FirstOrDefault(s => s.priceDate.Replace("/", "") == todayDate.ToString("yyyyMMdd"));
        }

        /// <summary>
        /// 抓取扣款日期
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private List<ClosedPrice> GetYearAgoDate(CalcData data)
        {

            List<ClosedPrice> outPut = new List<ClosedPrice>();
            // Charge days form a bitmask in which day n sets bit n-1. For example, days 5 and 15
            // give 16 + 16384 = 16400.
            uint PayDate = 0;
            data.ChargeDays.ForEach(c =>
            {
             PayDate += Convert.ToUInt32( Math.Pow(2, Convert.ToInt32(c)-1));
            });
     
            data.PayDate = PayDate;

            // Unlike GetStockHistory, Body is read by name ("dataList", "decimalPoint") through
            // dynamic, so member errors surface only at run time.
            dynamic result = _KGItwPubRSPBackClosedPriceServices.Query(data);
  
            List<ClosedPrice> dataList = JsonConvert.DeserializeObject<List<ClosedPrice>>(JsonConvert.SerializeObject(result.Body["dataList"]));
            
            dataList.ForEach(s =>
            {
                s.decimalPoint = Convert.ToInt32(result.Body["decimalPoint"]);
                
                 s.closedPrice = SetPrice(s.closedPrice, s.decimalPoint);
                outPut.Add(s);
            });

            return outPut;
         }


        public string GetClientIP()
        {
          
            // Takes X-Forwarded-For first, then X-Real-IP, then the socket address. A forwarded
            // header is returned exactly as sent, including any comma-separated list.
            string ip = HttpContext.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (string.IsNullOrEmpty(ip))
            {
               
                ip = HttpContext.Request.ServerVariables["HTTP_X_REAL_IP"];
            }
            if (string.IsNullOrEmpty(ip))
            {
                
                ip = HttpContext.Request.ServerVariables["REMOTE_ADDR"];
            }

            // Converts IPv6 loopback to the IPv4 form so local requests report 127.0.0.1.
            if (ip == "::1")
            {
                ip = "127.0.0.1";
            }

            return ip;
        }


        /// <summary>
        /// Divides by 10 to the power of decimalPoint and rounds to 2 places, e.g. 12345 with 2
        /// gives 123.45 and 123456 with 3 gives 123.46. Any decimalPoint outside 0 to 5 returns 0.
        /// </summary>
        private double SetPrice(double price, int decimalPoint)
        {
            switch (decimalPoint)
            {
                case 0:
                    return Math.Round(price / 1, 2);
                case 1:
                    return Math.Round(price / 10, 2);
                case 2:
                    return Math.Round(price / 100, 2);
                case 3:
                    return Math.Round(price / 1000, 2);
                case 4:
                    return Math.Round(price / 10000, 2);
                case 5:
                    return Math.Round(price / 100000, 2);
            }
            return 0;
        }


    }
}
