/*
 * Registers MVC's HandleErrorAttribute as a global filter, so every controller action gets its
 * error handling.
 */
using System.Web.Mvc;

namespace EventSite
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
