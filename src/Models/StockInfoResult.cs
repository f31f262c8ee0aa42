/*
 * Pairs a success flag with an InfoResult payload.
 */
namespace EventSite.Models
{
    public class StockInfoResult
    {
        public bool Status { get; set; }
        public InfoResult Result { get; set; }
    }
}
