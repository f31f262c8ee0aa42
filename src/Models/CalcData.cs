/*
 * Carries request parameters into the query services. They read its user ID, IP, symbol, date and
 * pay-date fields to fill the request header and body.
 */
using EventSite.Services;
using System;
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
    public class CalcData
    {

        public string  QueryType { get; set; }
        public int  Rate { get; set; }
        public int  Nper { get; set; }
        public int  Fv { get; set; }
        public int  Pmt { get; set; }
        public int  PmtPre { get; set; }
        /// <summary>
        /// Expected as market and code joined by '_'. For example, "X_123" gives market "X" and
        /// stkCode "123". The services index [1] after Split, so a value without '_' throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string SymbolId { get; set; }
        public List<String> ChargeDays { get; set; }

        public string UserId { get; set; }

        public string UserIP { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }

        /// <summary>
        /// Sent as eventDate by KGItwPubRSPBackClosedPriceServices, formatted as unpadded decimal
        /// digits.
        /// </summary>
        public uint PayDate { get; set; }
    }
}
