/*
 * Each route binds one fixed path under Plugins/PaymentZalvaBex to a single action of the plugin
 * controller.
 */
using Nop.Web.Framework.Mvc.Routes;
using System.Web.Mvc;
using System.Web.Routing;

namespace Nop.Plugin.Payments.ZalvaBex
{
    /// <summary>
    /// Maps the three URLs the plugin serves onto PaymentZalvaBexController; the return URL built in
    /// PostProcessPayment must match the Return route path here.
    /// </summary>
    public class RouteProvider : IRouteProvider
    {
        /// <summary>
        /// The namespace array limits controller resolution to the plugin's namespace, so a
        /// same-named controller elsewhere cannot answer these paths.
        /// </summary>
        public void RegisterRoutes(RouteCollection routes)
        {
            //Configure
            routes.MapRoute("Plugin.Payments.ZalvaBex.Configure",
                 "Plugins/PaymentZalvaBex/Configure",
                 new { controller = "PaymentZalvaBex", action = "Configure" },
                 new[] { "Nop.Plugin.Payments.ZalvaBex.Controllers" }
            );

            //PaymentInfo
            routes.MapRoute("Plugin.Payments.ZalvaBex.PaymentInfo",
                 "Plugins/PaymentZalvaBex/PaymentInfo",
                 new { controller = "PaymentZalvaBex", action = "PaymentInfo" },
                 new[] { "Nop.Plugin.Payments.ZalvaBex.Controllers" }
            );

            //Return
            routes.MapRoute("Plugin.Payments.ZalvaBex.Return",
                 "Plugins/PaymentZalvaBex/Return",
                 new { controller = "PaymentZalvaBex", action = "Return" },
                 new[] { "Nop.Plugin.Payments.ZalvaBex.Controllers" }
            );

        }
        /// <summary>
        /// Ordering key for this provider among the registered route providers; 0 gives it no
        /// special rank.
        /// </summary>
        public int Priority
        {
            get
            {
                return 0;
            }
        }
    }
}
