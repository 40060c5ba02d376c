// Stand-in of the store platform's core types (Nop.Core.*), written from the plug-in's calls:
// the platform itself can't be had here. Only the members that the plug-in and the example host call.
using System;
using System.Collections.Generic;
using System.Web;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool useSsl);
    }

    /// <summary>
    /// Builds the store's URLs from the current request.
    /// </summary>
    public class WebHelper : IWebHelper
    {
        private readonly HttpContextBase _httpContext;

        public WebHelper(HttpContextBase httpContext)
        {
            _httpContext = httpContext;
        }

        /// <summary>
        /// The store's root URL, ending in "/".
        /// </summary>
        public string GetStoreLocation(bool useSsl)
        {
            var request = _httpContext.Request;
            return (useSsl ? "https://" : "http://") + request.Url.Authority + request.ApplicationPath.TrimEnd('/') + "/";
        }
    }

    public interface IStoreContext
    {
        Store CurrentStore { get; }
    }

    public class StoreContext : IStoreContext
    {
        public StoreContext(Store store)
        {
            CurrentStore = store;
        }

        public Store CurrentStore { get; private set; }
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>
    /// Marks a settings class kept by the setting service.
    /// </summary>
    public interface ISettings { }
}

namespace Nop.Core.Domain.Stores
{
    public class Store
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address
    {
        public string FirstName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public StateProvince StateProvince { get; set; }
        public string ZipPostalCode { get; set; }
        public Country Country { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Country
    {
        public string ThreeLetterIsoCode { get; set; }
    }

    public class StateProvince
    {
        public string Name { get; set; }
    }

    public class Currency
    {
        public int Id { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class CurrencySettings
    {
        public int PrimaryStoreCurrencyId { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public class Order
    {
        public int Id { get; set; }
        public decimal OrderTotal { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public Address BillingAddress { get; set; }
    }

    public class ShoppingCartItem { }
}

namespace Nop.Core.Domain.Payments
{
    public enum PaymentStatus
    {
        Pending,
        Paid
    }

    public class PaymentSettings
    {
        public PaymentSettings()
        {
            ActivePaymentMethodSystemNames = new List<string>();
        }

        /// <summary>
        /// System names of the payment methods that the store offers.
        /// </summary>
        public List<string> ActivePaymentMethodSystemNames { get; set; }
    }
}

namespace Nop.Core.Plugins
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public bool Installed { get; set; }
    }

    public abstract class BasePlugin
    {
        public PluginDescriptor PluginDescriptor { get; set; }

        /// <summary>
        /// Here Install and Uninstall only set the descriptor's flag in memory; nopCommerce's
        /// BasePlugin also records the change through PluginManager in its installed-plugins file,
        /// so it survives a restart.
        /// </summary>
        public virtual void Install()
        {
            PluginDescriptor.Installed = true;
        }

        public virtual void Uninstall()
        {
            PluginDescriptor.Installed = false;
        }
    }
}
