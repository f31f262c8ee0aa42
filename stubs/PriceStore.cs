// Stand-in for the securities back end that KGIOTSWebQueryCOM and KGIWebQueryCOM talk to: it
// answers the site's three function numbers from a price store, the folder named by the
// environment variable WEBQUERY_DATA (symbols.csv and prices.csv, see README.md), read on every
// call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    internal static class PriceStore
    {
        private const string DateFormat = "yyyy/MM/dd";

        /// <summary>
        /// Answers one request as {"Header":{"StatusCode":…},"Body":{…}}.
        /// </summary>
        public static JObject Answer(string functionNo, JObject inMsg)
        {
            string folder = Environment.GetEnvironmentVariable("WEBQUERY_DATA");
            // symbols.csv: kind,rankNum,market,stkCode,stkName,onlineDate,decimalPoint
            List<string[]> symbols = ReadCsv(Path.Combine(folder, "symbols.csv"));
            // prices.csv: market,stkCode,priceDate,closedPrice
            List<string[]> prices = ReadCsv(Path.Combine(folder, "prices.csv"));
            switch (functionNo)
            {
                case "20100016":
                    return SymbolList(symbols, prices, (string)inMsg["kind"]);
                case "20100017":
                    return Prices(symbols, prices, inMsg, true);
                case "20100018":
                    return Prices(symbols, prices, inMsg, false);
                default:
                    throw new NotSupportedException("Unknown function number " + functionNo);
            }
        }

        private static JObject SymbolList(List<string[]> symbols, List<string[]> prices, string kind)
        {
            var dataList = new JArray();
            foreach (string[] symbol in symbols.Where(s => s[0] == kind))
            {
                string[] latest = Closes(prices, symbol[2], symbol[3]).LastOrDefault();
                dataList.Add(new JObject
                {
                    ["rankNum"] = int.Parse(symbol[1]),
                    ["stkCode"] = symbol[3],
                    ["stkName"] = symbol[4],
                    ["market"] = int.Parse(symbol[2]),
                    ["onlineDate"] = symbol[5],
                    ["decimalPoint"] = int.Parse(symbol[6]),
                    ["closedPrice"] = latest == null ? 0 : long.Parse(latest[3])
                });
            }
            return Reply("0", new JObject { ["kind"] = kind, ["dataList"] = dataList });
        }

        /// <summary>
        /// The stored closes from startDate to endDate, or with chargeDays, the first stored close
        /// on or after each charge day of eventDate's mask. The Body keys keep this order.
        /// </summary>
        private static JObject Prices(List<string[]> symbols, List<string[]> prices, JObject inMsg, bool chargeDays)
        {
            string market = (string)inMsg["market"];
            string stkCode = (string)inMsg["stkCode"];
            string startDate = (string)inMsg["startDate"];
            string endDate = (string)inMsg["endDate"];
            string[] symbol = symbols.FirstOrDefault(s => s[2] == market && s[3] == stkCode);
            List<string[]> closes = Closes(prices, market, stkCode)
                .Where(p => string.CompareOrdinal(p[2], startDate) >= 0 && string.CompareOrdinal(p[2], endDate) <= 0)
                .ToList();

            var dataList = new JArray();
            if (symbol != null && !chargeDays)
            {
                foreach (string[] close in closes)
                {
                    dataList.Add(new JObject { ["priceDate"] = close[2], ["closedPrice"] = long.Parse(close[3]) });
                }
            }
            else if (symbol != null)
            {
                foreach (string payDate in PayDates(startDate, endDate, uint.Parse((string)inMsg["eventDate"])))
                {
                    string[] close = closes.FirstOrDefault(c => string.CompareOrdinal(c[2], payDate) >= 0);
                    if (close != null)
                    {
                        dataList.Add(new JObject { ["payDate"] = payDate, ["priceDate"] = close[2], ["closedPrice"] = long.Parse(close[3]) });
                    }
                }
            }

            return Reply(symbol == null ? "1" : "0", new JObject
            {
                ["stkCode"] = stkCode,
                ["market"] = market,
                ["decimalPoint"] = symbol == null ? 0 : int.Parse(symbol[6]),
                ["dataList"] = dataList
            });
        }

        /// <summary>
        /// Each month's charge days within the window, day n being bit n-1 of the mask; a day past
        /// the month's end falls on its last day.
        /// </summary>
        private static IEnumerable<string> PayDates(string startDate, string endDate, uint mask)
        {
            DateTime start = DateTime.ParseExact(startDate, DateFormat, CultureInfo.InvariantCulture);
            DateTime end = DateTime.ParseExact(endDate, DateFormat, CultureInfo.InvariantCulture);
            for (var month = new DateTime(start.Year, start.Month, 1); month <= end; month = month.AddMonths(1))
            {
                for (int day = 1; day <= 31; day++)
                {
                    if ((mask >> (day - 1) & 1) == 0)
                    {
                        continue;
                    }
                    DateTime payDate = month.AddDays(Math.Min(day, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
                    if (payDate >= start && payDate <= end)
                    {
                        yield return payDate.ToString(DateFormat, CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        private static IEnumerable<string[]> Closes(List<string[]> prices, string market, string stkCode)
        {
            return prices.Where(p => p[0] == market && p[1] == stkCode).OrderBy(p => p[2], StringComparer.Ordinal);
        }

        private static List<string[]> ReadCsv(string path)
        {
            return File.ReadAllLines(path).Skip(1).Where(line => line.Trim() != "").Select(line => line.Trim().Split(',')).ToList();
        }

        private static JObject Reply(string statusCode, JObject body)
        {
            return new JObject { ["Header"] = new JObject { ["StatusCode"] = statusCode }, ["Body"] = body };
        }
    }
}
