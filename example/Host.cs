/*
 * Runs the payment plug-in inside a small ASP.NET MVC site by doing the store platform's part for
 * it. Host builds one set of in-memory services from the plug-in's description file, and Resolve
 * fills any plug-in constructor from that set plus per-request objects. Application_Start keeps
 * the Host in a static field and registers the plug-in's routes ahead of the host's pages. It also
 * installs a controller factory that sends the plug-in's controllers through Resolve. Settings,
 * orders, payment settings and the descriptor belong to the Host and are shared by every request,
 * so an install or a saved setting is seen by later requests.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;
using Nop.Core.Plugins;
using Nop.Plugin.Payments.ZalvaBex;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;

namespace Example
{
    /// <summary>
    /// Does the store platform's part for the payment plug-in: holds the services, the plug-in's
    /// descriptor and routes, and creates the plug-in's classes with those services.
    /// </summary>
    public class Host
    {
        public readonly SettingService Settings = new SettingService();
        public readonly Logger Logger = new Logger();
        public readonly OrderService Orders = new OrderService();
        public readonly PaymentSettings PaymentSettings = new PaymentSettings();
        public readonly PluginDescriptor Descriptor;
        private readonly object[] _services;

        public Host(string descriptionFile)
        {
            // Each line with a colon becomes a key (the text before the first colon) and a value
            // (the rest), both trimmed, so "Name: a:b" gives key "Name" and value "a:b". Lines
            // without a colon are skipped, and a key given twice makes ToDictionary throw.
            var fields = File.ReadAllLines(descriptionFile).Where(line => line.Contains(":"))
                .ToDictionary(line => line.Split(':')[0].Trim(), line => line.Substring(line.IndexOf(':') + 1).Trim());
            // A file without SystemName or FriendlyName makes the indexer throw
            // KeyNotFoundException; other keys are read but not used.
            Descriptor = new PluginDescriptor { SystemName = fields["SystemName"], FriendlyName = fields["FriendlyName"] };
            // Being in this list is what makes the plug-in count as active; removing the name
            // makes it inactive.
            PaymentSettings.ActivePaymentMethodSystemNames.Add(Descriptor.SystemName);
            // The resource store is static, so this text is shared by every LocalizationService
            // and every Host in the process.
            LocalizationService.Resources["Admin.Plugins.Saved"] = "The plugin settings are saved.";
            // Resolve takes the first entry that fits a parameter's type, so this order decides
            // which object a constructor gets when two would fit. The currency with Id 1 is the
            // one that PrimaryStoreCurrencyId names.
            _services = new object[] { Settings, new LocalizationService(), Logger, Orders, new OrderProcessingService(),
                new CurrencyService(new Currency { Id = 1, CurrencyCode = "INR" }), new CurrencySettings { PrimaryStoreCurrencyId = 1 },
                new StoreContext(new Store { Name = "Example store" }), PaymentSettings };
        }

        public void RegisterRoutes(RouteCollection routes)
        {
            // The plug-in's routes go in first: MVC uses the first route that matches, so they
            // take precedence over the host's pages below.
            new RouteProvider().RegisterRoutes(routes);
            routes.MapRoute("Admin", "admin", new { controller = "Host", action = "Admin" });
            routes.MapRoute("Checkout", "checkout", new { controller = "Host", action = "Checkout" });
            // The plug-in's return action redirects to this route by its name, CheckoutCompleted,
            // passing the order id.
            routes.MapRoute("CheckoutCompleted", "checkout/completed/{orderId}", new { controller = "Host", action = "Completed" });
        }

        public ZalvaBexPaymentProcessor CreateProcessor(HttpContextBase httpContext)
        {
            // Each call builds a new processor, but all of them share one Descriptor, so Install
            // or Uninstall on any of them changes the same installed flag.
            var processor = (ZalvaBexPaymentProcessor)Resolve(typeof(ZalvaBexPaymentProcessor), httpContext);
            processor.PluginDescriptor = Descriptor;
            return processor;
        }

        /// <summary>
        /// Creates a class of the plug-in's with the services that its constructor asks for.
        /// </summary>
        public object Resolve(Type type, HttpContextBase httpContext)
        {
            // The plug-in's settings are loaded on each call, so a new object sees whatever was
            // last saved; if nothing was saved, LoadSetting gives a default object.
            var services = _services.Concat(new object[] { httpContext, new WebHelper(httpContext), Settings.LoadSetting<ZalvaBexPaymentSettings>() });
            // Only the first public constructor is used, and its parameters are filled in their
            // declared order.
            var constructor = type.GetConstructors()[0];
            // An IPaymentService parameter gets a service holding just a fresh processor for this
            // request. Any other parameter gets the first service assignable to its type, and
            // First throws InvalidOperationException when none fits.
            return constructor.Invoke(constructor.GetParameters().Select(parameter => parameter.ParameterType == typeof(IPaymentService)
                ? new PaymentService(CreateProcessor(httpContext))
                : services.First(parameter.ParameterType.IsInstanceOfType)).ToArray());
        }
    }

    public class MvcApplication : HttpApplication
    {
        public static Host Host;

        protected void Application_Start()
        {
            // The description file is read once here; a missing file or a missing key stops the
            // application from starting.
            Host = new Host(System.Web.Hosting.HostingEnvironment.MapPath("~/Plugins/Payments.ZalvaBex/Description.txt"));
            Host.RegisterRoutes(RouteTable.Routes);
            // From here on, every controller that MVC creates goes through HostControllerFactory.
            ControllerBuilder.Current.SetControllerFactory(new HostControllerFactory());
        }
    }

    /// <summary>
    /// Creates the plug-in's controllers through the host; its own through MVC.
    /// </summary>
    public class HostControllerFactory : DefaultControllerFactory
    {
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            // A null type (no controller for the URL) is passed to the base class, which answers
            // 404. Controllers with a parameterless constructor, such as HostController, are made
            // by MVC as usual.
            if (controllerType == null || controllerType.GetConstructor(Type.EmptyTypes) != null)
                return base.GetControllerInstance(requestContext, controllerType);
            // Any other controller is one of the plug-in's, whose constructor needs services that
            // only the Host can supply.
            return (IController)MvcApplication.Host.Resolve(controllerType, requestContext.HttpContext);
        }
    }
}
