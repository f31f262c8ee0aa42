/*
 * Runs EventSiteController.Query end to end against the stub price store. A class fixture writes
 * symbols.csv and prices.csv into a temp folder and points WEBQUERY_DATA at it. Each test posts
 * CalcData through a controller wired to a fake HTTP context and reads the JsonResult back as
 * JSON. The stored closes are built from DateTime.Today, so the expected counts and dates are
 * computed the same way. The last tests call WebQueryFun and MathEx directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Script.Serialization;
using EventSite.Controllers;
using EventSite.Models;
using EventSite.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EventSite.Tests
{
    /// <summary>
    /// A price store in a temp folder, named in WEBQUERY_DATA: symbol 1_1101 closes at 100.00 on
    /// every day from six years ago, but 200.00 yesterday; the others hold one close each, 2_2201's
    /// two years ago.
    /// </summary>
    public class PriceStoreFolder : IDisposable
    {
        /// <summary>
        /// The Guid name keeps runs from sharing a folder, and Dispose deletes the whole tree.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public PriceStoreFolder()
        {
            Directory.CreateDirectory(Folder);
            // 1102 comes before 1101 although its rankNum is 2. The sl and craw tests expect 1101
            // first, while the legacy channel reply keeps file order.
            File.WriteAllLines(Path.Combine(Folder, "symbols.csv"), new[]
            {
                "kind,rankNum,market,stkCode,stkName,onlineDate,decimalPoint",
                "1,2,1,1102,Steel,2020/01/02,0",
                "1,1,1,1101,Chips,2020/01/02,2",
                "2,1,2,2201,Tech,2021/05/03,2",
                "3,1,2,3301,Fund,2023/07/03,2",
                "3,2,2,3302,Bond,2025/02/03,3"
            });
            // Closes are integers scaled by decimalPoint: 31181 at 2 digits is 311.81, 12345 at 3
            // is 12.345 and 139 at 0 is 139. 2_2201's only close falls exactly two years before
            // today.
            var prices = new List<string> { "market,stkCode,priceDate,closedPrice", "1,1102,2026/01/05,139", "2,2201," + DateTime.Today.AddYears(-2).ToString("yyyy/MM/dd") + ",31181", "2,3301,2026/01/05,4550", "2,3302,2026/01/05,12345" };
            // One close per day from six years ago through yesterday, with none for today. Each is
            // 10000, which is 100.00 at 2 digits, except yesterday's 20000.
            for (DateTime day = DateTime.Today.AddYears(-6); day < DateTime.Today; day = day.AddDays(1))
            {
                prices.Add("1,1101," + day.ToString("yyyy/MM/dd") + (day == DateTime.Today.AddDays(-1) ? ",20000" : ",10000"));
            }
            File.WriteAllLines(Path.Combine(Folder, "prices.csv"), prices);
            // The variable is process-wide, and PriceStore reads it on every call.
            Environment.SetEnvironmentVariable("WEBQUERY_DATA", Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// IClassFixture builds one PriceStoreFolder for the class, while xUnit makes a new instance of
    /// this class per test. The context and its session therefore last only through the Query calls
    /// of one test.
    /// </summary>
    public class EventSiteControllerTests : IClassFixture<PriceStoreFolder>
    {
        private class FakeRequest : HttpRequestBase
        {
            /// <summary>
            /// REMOTE_ADDR is the only server variable. Any other HttpRequestBase member throws
            /// NotImplementedException, the base-class default.
            /// </summary>
            private readonly NameValueCollection serverVariables = new NameValueCollection { { "REMOTE_ADDR", "127.0.0.1" } };
            public override NameValueCollection ServerVariables { get { return serverVariables; } }
        }

        private class FakeSession : HttpSessionStateBase
        {
            private readonly Dictionary<string, object> items = new Dictionary<string, object>();
            public override object this[string name]
            {
                // An unset key gives null, as session state does.
                get { return items.TryGetValue(name, out object value) ? value : null; }
                set { items[name] = value; }
            }
        }

        private class FakeHttpContext : HttpContextBase
        {
            private readonly HttpRequestBase request = new FakeRequest();
            private readonly HttpSessionStateBase session = new FakeSession();
            public override HttpRequestBase Request { get { return request; } }
            public override HttpSessionStateBase Session { get { return session; } }
        }

        private readonly PriceStoreFolder store;
        private readonly HttpContextBase context = new FakeHttpContext();

        public EventSiteControllerTests(PriceStoreFolder store)
        {
            this.store = store;
        }

        /// <summary>
        /// Posts to Query as the site does and returns the JSON that JsonResult writes.
        /// </summary>
        private JToken Query(CalcData data)
        {
            var controller = new EventSiteController();
            // The ControllerContext makes the controller's HttpContext, Request and Session
            // resolve to the fakes.
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            var result = (JsonResult)controller.Query(data);
            // MVC's JsonResult serializes with JavaScriptSerializer, so this parses the same text
            // the site would send.
            return JToken.Parse(new JavaScriptSerializer().Serialize(result.Data));
        }

        private static long EpochMilliseconds(DateTime day)
        {
            // Casting a local DateTime applies the local offset, giving the Unix milliseconds of
            // local midnight.
            return ((DateTimeOffset)day).ToUnixTimeMilliseconds();
        }

        [Fact]
        public void PmtRoundsTheMonthlyPaymentUpToThousands()
        {
            // At 0.5% a month over 120 months, 1.005^120 ≈ 1.8194, so reaching 1,000,000 needs
            // 5000 / 0.8194 ≈ 6102.05 paid at each period's end. That matches pmtPre 6102 and,
            // rounded up to thousands, pmt 7000.
            JToken json = Query(new CalcData { QueryType = "pmt", Rate = 6, Nper = 10, Fv = 1000000 });
            Assert.Equal(7000m, (decimal)json["pmt"]);
            Assert.Equal("6102", (string)json["pmtPre"]);
        }

        [Fact]
        public void FvPaysAtTheBeginningOfEachMonth()
        {
            // 5000 × (0.8194 / 0.005) ≈ 819,397 at period end. One more month of interest, 819,397
            // × 1.005, gives the asserted 823,494, which separates beginning from end of period.
            JToken json = Query(new CalcData { QueryType = "fv", Rate = 6, Nper = 10, Pmt = 5000 });
            Assert.Equal(823494m, (decimal)json["fv"]);
        }

        [Fact]
        public void HisGivesTheLastFiveYearsOfScaledCloses()
        {
            JArray his = (JArray)Query(new CalcData { QueryType = "his", SymbolId = "1_1101" })["his"];
            // Five years back to yesterday holds 1826 or 1827 daily closes. Today has none, so the
            // first entry is the day five years ago and the last is yesterday.
            Assert.Equal((DateTime.Today - DateTime.Today.AddYears(-5)).Days, his.Count);
            Assert.Equal(EpochMilliseconds(DateTime.Today.AddYears(-5)), (long)his.First["name"]);
            Assert.Equal(100d, (double)his.First["data"]);
            Assert.Equal(EpochMilliseconds(DateTime.Today.AddDays(-1)), (long)his.Last["name"]);
            Assert.Equal(200d, (double)his.Last["data"]);

            // An unknown symbol gets status "1" and an empty dataList from the store.
            Assert.Empty(Query(new CalcData { QueryType = "his", SymbolId = "9_9999" })["his"]);

            // The reply holds numbers and arrays, which log() writes as text.
            Assert.Contains("decimalPoint:2", new KGItwPubRSPHisClosedPriceServices().Query(new CalcData { SymbolId = "1_1101", StartDate = "2026/01/05", EndDate = "2026/01/05" }).log());
        }

        [Fact]
        public void RoiValuesTheSharesBoughtOnChargeDaysAtYesterdaysClose()
        {
            // A charge day that is neither today nor yesterday, so each window holds whole years.
            string chargeDay = DateTime.Today.Day <= 14 ? "20" : "5";
            // Each charge of 1000 at 100.00 buys 10 shares. Valued at yesterday's 200.00, every
            // cost doubles, giving 100%.
            JToken json = Query(new CalcData { QueryType = "roi", SymbolId = "1_1101", ChargeDays = new List<string> { chargeDay }, Pmt = 1000 });
            Assert.Equal(36, json["his"].Count());
            Assert.All(json["his"], charge => Assert.Equal(10d, (double)charge["p"]));
            Assert.Equal(100d, (double)json["divCostThreeYear"]);
            Assert.Equal(100d, (double)json["divCostThreeDot"]);
            Assert.Equal(100d, (double)json["divCostFiveDot"]);

            // 2_2201 last closed two years ago, so fewer than 60 charge days come back: 36, of 3
            // shares each, and none in the last year.
            JToken halted = Query(new CalcData { QueryType = "roi", SymbolId = "2_2201", ChargeDays = new List<string> { chargeDay }, Pmt = 1000 });
            // The asserted figures match 36 × 3 = 108 shares at 311.81, worth 33,675.48. That is
            // −6.46% against 36 × 1000 paid and −43.87% against 60 × 1000.
            Assert.Equal(-100d, (double)halted["divCostThreeYear"]);
            Assert.Equal(-6.46d, (double)halted["divCostThreeDot"]);
            Assert.Equal(-43.87d, (double)halted["divCostFiveDot"]);
        }

        [Fact]
        public void SlListsKindsOneAndTwoAndClAddsKindThree()
        {
            JToken sl = Query(new CalcData { QueryType = "sl" });
            // 1101 precedes 1102, the reverse of file order, which matches rankNum.
            Assert.Equal("0", (string)sl["statusCode"]);
            Assert.Equal(new[] { "1101", "1102", "2201" }, sl["data"].Select(s => (string)s["stkCode"]));

            JToken cl = Query(new CalcData { QueryType = "cl" });
            Assert.Equal(new[] { "1101", "1102", "2201", "3301", "3302" }, cl["data"].Select(s => (string)s["stkCode"]));
        }

        [Fact]
        public void CrawListsKindThreeLastNewestFirstAndIsKeptInTheSession()
        {
            JToken first = Query(new CalcData { QueryType = "craw" });
            // Kind 3 comes last, with 3302 (online 2025) ahead of 3301 (online 2023).
            Assert.Equal(new[] { "Chips(1101)", "Steel(1102)", "Tech(2201)", "Bond(3302)", "Fund(3301)" }, first.Select(s => (string)s["StockName"]));
            // Each price is the latest close scaled by its decimalPoint: 20000 at 2 digits is
            // "200.00" and 4550 is "45.50".
            Assert.Equal(new[] { "200.00", "139", "311.81", "12.345", "45.50" }, first.Select(s => (string)s["StockPrice"]));

            // The second call in the session does not reach the back end.
            Environment.SetEnvironmentVariable("WEBQUERY_DATA", Path.Combine(store.Folder, "missing"));
            try
            {
                // The same context field means the same FakeSession as the first call.
                Assert.Equal(first, Query(new CalcData { QueryType = "craw" }));
            }
            finally
            {
                // Restoring the variable lets later tests in this process find the store again.
                Environment.SetEnvironmentVariable("WEBQUERY_DATA", store.Folder);
            }
        }

        [Fact]
        public void AnyOtherQueryTypeGetsTheFixedReply()
        {
            JToken json = Query(new CalcData { QueryType = "other" });
            Assert.Equal(0, (int)json["http_code"]);
            Assert.Equal(0, (int)json["count"]);
        }

        [Fact]
        public void WebQueryFunSendsThroughTheLegacyChannel()
        {
            // The reply keeps symbols.csv order, 1102 before 1101, unlike the sorted sl list.
            int rtn = new WebQueryFun("").Send(WebQueryFun_SPEC.KGItwPubRSPSymbolListUint, "{\"sInMsg\":{\"kind\":\"1\"}}", out WebQueryResp reply);
            Assert.Equal(0, rtn);
            Assert.Equal("0", reply.rtnCode);
            Assert.Equal(new[] { "1102", "1101" }, reply.datalist.Select(row => (string)row["stkCode"]));
        }

        [Fact]
        public void MathExRoundsNegativeDigitsAndNegativeValues()
        {
            // RoundUp moves away from zero even for negatives: −12345 at −3 digits becomes −13000.
            Assert.Equal(-13000m, MathEx.RoundUp(-12345m, -3));
            Assert.Equal(-1.24m, MathEx.RoundUp(-1.231m, 2));
            // RoundDown moves toward zero, so −1.239 keeps −1.23.
            Assert.Equal(-1.23m, MathEx.RoundDown(-1.239m, 2));
            // RoundEx rounds halves away from zero. Banker's rounding would give 1200 here and −2
            // below.
            Assert.Equal(1300m, MathEx.RoundEx(1250m, -2));
            Assert.Equal(-3m, MathEx.RoundEx(-2.5m, 0));
        }
    }
}
