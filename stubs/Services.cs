// Stand-in of the store platform's services (Nop.Services.*), written from the plug-in's calls:
// plain in-memory services in place of the platform's database-backed ones.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web.Routing;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Plugins;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        void SaveSetting<T>(T settings) where T : ISettings, new();
    }

    /// <summary>
    /// Keeps one settings object per type, for the host to hand to later requests.
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly ConcurrentDictionary<Type, object> _settings = new ConcurrentDictionary<Type, object>();

        public void SaveSetting<T>(T settings) where T : ISettings, new()
        {
            _settings[typeof(T)] = settings;
        }

        /// <summary>
        /// This stub hands back the same object for a type on every load, so changes to it are seen
        /// even before a save; nopCommerce's LoadSetting builds a new object from the stored values
        /// each time.
        /// </summary>
        public T LoadSetting<T>() where T : ISettings, new()
        {
            return (T)_settings.GetOrAdd(typeof(T), type => new T());
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        string GetResource(string resourceKey);
    }

    /// <summary>
    /// Reads the one resource store of the process; a missing resource reads as its key.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        public static readonly ConcurrentDictionary<string, string> Resources = new ConcurrentDictionary<string, string>();

        public string GetResource(string resourceKey)
        {
            string value;
            return Resources.TryGetValue(resourceKey, out value) ? value : resourceKey;
        }
    }

    public static class LocalizationExtensions
    {
        public static void AddOrUpdatePluginLocaleResource(this BasePlugin plugin, string resourceName, string resourceValue)
        {
            LocalizationService.Resources[resourceName] = resourceValue;
        }

        public static void DeletePluginLocaleResource(this BasePlugin plugin, string resourceName)
        {
            string value;
            LocalizationService.Resources.TryRemove(resourceName, out value);
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        void Information(string message);
        void Error(string message);
    }

    /// <summary>
    /// Keeps the entries in memory and writes each to standard error.
    /// </summary>
    public class Logger : ILogger
    {
        public readonly ConcurrentQueue<string> Entries = new ConcurrentQueue<string>();

        public void Information(string message)
        {
            Write("Information: " + message);
        }

        public void Error(string message)
        {
            Write("Error: " + message);
        }

        private void Write(string entry)
        {
            Entries.Enqueue(entry);
            Console.Error.WriteLine(entry);
        }
    }
}

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        Currency GetCurrencyById(int currencyId);
    }

    public class CurrencyService : ICurrencyService
    {
        private readonly Currency[] _currencies;

        public CurrencyService(params Currency[] currencies)
        {
            _currencies = currencies;
        }

        public Currency GetCurrencyById(int currencyId)
        {
            return _currencies.FirstOrDefault(c => c.Id == currencyId);
        }
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Order GetOrderById(int orderId);
    }

    public class OrderService : IOrderService
    {
        private readonly ConcurrentDictionary<int, Order> _orders = new ConcurrentDictionary<int, Order>();

        public Order GetOrderById(int orderId)
        {
            Order order;
            return _orders.TryGetValue(orderId, out order) ? order : null;
        }

        /// <summary>
        /// Stores the order under the next free id.
        /// </summary>
        public void InsertOrder(Order order)
        {
            lock (_orders)
            {
                order.Id = _orders.Count + 1;
                _orders[order.Id] = order;
            }
        }
    }

    public interface IOrderProcessingService
    {
        bool CanMarkOrderAsPaid(Order order);
        void MarkOrderAsPaid(Order order);
    }

    public class OrderProcessingService : IOrderProcessingService
    {
        /// <summary>
        /// Only Paid blocks marking here; nopCommerce's CanMarkOrderAsPaid also refuses cancelled
        /// orders and orders that are refunded or voided.
        /// </summary>
        public bool CanMarkOrderAsPaid(Order order)
        {
            return order.PaymentStatus != PaymentStatus.Paid;
        }

        public void MarkOrderAsPaid(Order order)
        {
            if (!CanMarkOrderAsPaid(order))
                throw new NopException("You can't mark this order as paid");
            // This stub only changes the status; nopCommerce's MarkOrderAsPaid also sets the paid
            // date, adds an order note and runs its paid-order processing.
            order.PaymentStatus = PaymentStatus.Paid;
        }
    }
}

namespace Nop.Services.Payments
{
    public interface IPaymentMethod
    {
        PluginDescriptor PluginDescriptor { get; }
        ProcessPaymentResult ProcessPayment(ProcessPaymentRequest processPaymentRequest);
        void PostProcessPayment(PostProcessPaymentRequest postProcessPaymentRequest);
        void GetConfigurationRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues);
        void GetPaymentInfoRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues);
        Type GetControllerType();
    }

    public static class PaymentExtensions
    {
        public static bool IsPaymentMethodActive(this IPaymentMethod paymentMethod, PaymentSettings paymentSettings)
        {
            // The match here is case-sensitive and has no null checks; nopCommerce compares system
            // names ignoring case and throws ArgumentNullException for null arguments.
            return paymentSettings.ActivePaymentMethodSystemNames.Contains(paymentMethod.PluginDescriptor.SystemName);
        }
    }

    public interface IPaymentService
    {
        IPaymentMethod LoadPaymentMethodBySystemName(string systemName);
    }

    public class PaymentService : IPaymentService
    {
        private readonly IPaymentMethod[] _paymentMethods;

        public PaymentService(params IPaymentMethod[] paymentMethods)
        {
            _paymentMethods = paymentMethods;
        }

        public IPaymentMethod LoadPaymentMethodBySystemName(string systemName)
        {
            return _paymentMethods.FirstOrDefault(m => m.PluginDescriptor.SystemName == systemName);
        }
    }

    public enum RecurringPaymentType
    {
        NotSupported
    }

    public enum PaymentMethodType
    {
        Redirection
    }

    public class ProcessPaymentRequest { }

    public class PostProcessPaymentRequest
    {
        public Order Order { get; set; }
    }

    public class CapturePaymentRequest { }

    public class RefundPaymentRequest { }

    public class VoidPaymentRequest { }

    public class CancelRecurringPaymentRequest { }

    public abstract class PaymentResult
    {
        public readonly List<string> Errors = new List<string>();

        public void AddError(string error)
        {
            Errors.Add(error);
        }
    }

    public class ProcessPaymentResult : PaymentResult
    {
        public PaymentStatus NewPaymentStatus { get; set; }
    }

    public class CapturePaymentResult : PaymentResult { }

    public class RefundPaymentResult : PaymentResult { }

    public class VoidPaymentResult : PaymentResult { }

    public class CancelRecurringPaymentResult : PaymentResult { }
}
