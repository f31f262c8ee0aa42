/*
 * Plain containers for price rows. ClosedPriceList and DatumList each wrap their rows in a
 * property named data. ClosedPrice pairs a double price with string price and pay dates, a long Dt
 * and a decimal-point count. Every Datum field is a string except Dt.
 */
using EventSite.Services;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Data.OleDb;
using System.Data.Common;
using System.Runtime.Serialization.Json;

using System.Web.Configuration;
using System.Runtime.Remoting;
using Newtonsoft.Json;

namespace EventSite.Models
{
    public class ClosedPriceList
    {
        /// <summary>
        /// Stays null until it is assigned, because no initializer creates an empty list.
        /// </summary>
        public List<ClosedPrice> data { get; set; }
    }

    public class ClosedPrice {
        public double closedPrice { get; set; }
        public string priceDate { get; set; }
        public string payDate { get; set; }
        public long Dt { get; set; }
        public int decimalPoint { get; set; }
    }

    /// <summary>
    /// Its values are strings, so callers must parse them before doing any numeric work.
    /// </summary>
    public class Datum
    {
        public string T { get; set; }
        public long Dt { get; set; }
        public string all { get; set; }
        public string amt { get; set; }
        public string p { get; set; }
        public string h { get; set; }
        public string l { get; set; }
        public string C { get; set; }
        public string cha { get; set; }
        public string total { get; set; }
    }

    public class DatumList {
        public List<Datum> data { get; set; }
    }
}
