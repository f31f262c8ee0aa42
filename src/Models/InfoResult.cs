namespace EventSite.Models
{
    /// <summary>
    /// The query result carried by StockInfoResult.
    /// </summary>
    public class InfoResult
    {
    }
}
