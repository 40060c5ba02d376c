using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Plugins;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Logging;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Routing;
using Nop.Plugin.Payments.ZalvaBex.Controllers;
using Nop.Web.Framework;

namespace Nop.Plugin.Payments.ZalvaBex
{
    /// <summary>
    /// ZalvaBex payment processor
    /// </summary>
    public class ZalvaBexPaymentProcessor : BasePlugin, IPaymentMethod
    {
        #region Fields

        private readonly ZalvaBexPaymentSettings _ZalvaBexPaymentSettings;
        private readonly ISettingService _settingService;
        private readonly ICurrencyService _currencyService;
        private readonly CurrencySettings _currencySettings;
        private readonly IWebHelper _webHelper;
        private readonly IStoreContext _storeContext;
        private readonly HttpContextBase _httpContext;
        private readonly ILogger _logger;

        #endregion

        #region Ctor

        public ZalvaBexPaymentProcessor(ZalvaBexPaymentSettings ZalvaBexPaymentSettings,
            ISettingService settingService, ICurrencyService currencyService, ILogger logger,
            CurrencySettings currencySettings, IWebHelper webHelper, IStoreContext storeContext,
            HttpContextBase httpContext)
        {
            this._ZalvaBexPaymentSettings = ZalvaBexPaymentSettings;
            this._settingService = settingService;
            this._currencyService = currencyService;
            this._currencySettings = currencySettings;
            this._webHelper = webHelper;
            this._storeContext = storeContext;
            this._httpContext = httpContext;
            this._logger = logger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Process a payment
        /// </summary>
        /// <param name="processPaymentRequest">Payment info required for an order processing</param>
        /// <returns>Process payment result</returns>
        public ProcessPaymentResult ProcessPayment(ProcessPaymentRequest processPaymentRequest)
        {
            var result = new ProcessPaymentResult();
            
            // Payment stays Pending here; the order is only marked paid later, by the Return
            // action after the gateway replies.
            result.NewPaymentStatus = PaymentStatus.Pending;
            return result;
        }

        /// <summary>
        /// Post process payment (used by payment gateways that require redirecting to a third-party URL)
        /// </summary>
        /// <param name="postProcessPaymentRequest">Payment info required for an order processing</param>
        public void PostProcessPayment(PostProcessPaymentRequest postProcessPaymentRequest)
        {
            var helper = new ZalvaBexHelper();
            var orderId = postProcessPaymentRequest.Order.Id;
            var remotePostHelper = new RemotePost();

            // Amount rounded to two decimal places
            decimal amountToPay = postProcessPaymentRequest.Order.OrderTotal;
            // The gateway gets two decimals; Return compares the paid amount against the same
            // rounding of OrderTotal, so both places must round alike.
            amountToPay = Math.Round(amountToPay, 2);
            
                // Request params
                var hash_column = new string[] 
                    { "address_line_1", "address_line_2", "amount", "api_key", "city", "country", "currency", "description",
						 "email", "mode", "name", "order_id", "phone", "return_url",
						"state", "udf1", "udf2", "udf3", "udf4", "udf5", "zip_code"
						};
                // Holds every value that feeds the hash; the salt is included for hashing but
                // never added to the posted form.
                IDictionary<string, string> data = new Dictionary<string, string>();
                data["salt"] = _ZalvaBexPaymentSettings.Salt.ToString();
                data["api_key"] = _ZalvaBexPaymentSettings.Api_Key.ToString();
                data["mode"] = _ZalvaBexPaymentSettings.TransactMode.ToString();
                // Must match the Return route registered in RouteProvider, otherwise the gateway
                // reply lands nowhere.
                data["return_url"] = _webHelper.GetStoreLocation(false) + "Plugins/PaymentZalvaBex/Return";
                data["order_id"] = orderId.ToString();
                data["currency"] = _currencyService.GetCurrencyById(_currencySettings.PrimaryStoreCurrencyId).CurrencyCode;
                data["description"] = "TNPV1.4.1_NopCommerceV3.7: Paying invoice " + orderId.ToString() + " of store " + _storeContext.CurrentStore.Name + " using nop commerce plugin";
                data["name"] = postProcessPaymentRequest.Order.BillingAddress.FirstName.ToString();
                data["address_line_1"] = postProcessPaymentRequest.Order.BillingAddress.Address1;
                data["address_line_2"] = postProcessPaymentRequest.Order.BillingAddress.Address2;
                data["city"] = postProcessPaymentRequest.Order.BillingAddress.City;
                // A billing address without a state or province sends no state; gethash skips it.
                data["state"] = postProcessPaymentRequest.Order.BillingAddress.StateProvince?.Name;
                data["zip_code"] = postProcessPaymentRequest.Order.BillingAddress.ZipPostalCode;
                data["country"] = postProcessPaymentRequest.Order.BillingAddress.Country.ThreeLetterIsoCode;
                // Invariant, as Return parses it, so "10.50" whatever the current culture.
                data["amount"] = amountToPay.ToString(System.Globalization.CultureInfo.InvariantCulture);
                data["phone"] = postProcessPaymentRequest.Order.BillingAddress.PhoneNumber;
                data["email"] = postProcessPaymentRequest.Order.BillingAddress.Email.ToString();
                // The shopper's IP is sent as udf1 and is part of the hash.
                data["udf1"] = _httpContext.Request.ServerVariables["REMOTE_ADDR"];

                //Add parameters to RemotePost Helper
                remotePostHelper.FormName = "ZalvaBexForm";
                remotePostHelper.Url = "https://biz.zalvabex.in/v1/paymentrequest";
                remotePostHelper.Add("api_key", data["api_key"]);
                remotePostHelper.Add("mode", data["mode"]);
                remotePostHelper.Add("return_url", data["return_url"]);
                remotePostHelper.Add("order_id", data["order_id"]);
                remotePostHelper.Add("currency", data["currency"]);
                remotePostHelper.Add("description", data["description"]);
                remotePostHelper.Add("name", data["name"]);
                remotePostHelper.Add("address_line_1", data["address_line_1"]);
                remotePostHelper.Add("address_line_2", data["address_line_2"]);
                remotePostHelper.Add("city", data["city"]);
                remotePostHelper.Add("state", data["state"]);
                remotePostHelper.Add("zip_code", data["zip_code"]);
                remotePostHelper.Add("country", data["country"]);
                remotePostHelper.Add("amount", data["amount"]);
                remotePostHelper.Add("phone", data["phone"]);
                remotePostHelper.Add("email", data["email"]);
                remotePostHelper.Add("udf1",data["udf1"]);

                // Hash columns are alphabetical; udf2-udf5 are never set, so gethash skips them
                // and the gateway must skip empty fields too.
                var hash_and_hashstring= helper.gethash(hash_column, data);
                // Strips the salt off the front of the hash input so it can be logged without
                // exposing the secret.
                hash_and_hashstring[0] = hash_and_hashstring[0].Remove(0, data["salt"].Length);
                hash_and_hashstring[0] = hash_and_hashstring[0].Insert(0, "****************SALT********************");

                _logger.Information("Hash data sent to the server  : " + hash_and_hashstring[0]);
                // Only the hash goes to the gateway; the masked input string is used for logging
                // alone.
                remotePostHelper.Add("hash", hash_and_hashstring[1]);
                // Writes an auto-submitting form into the response that sends the browser to the
                // gateway.
                remotePostHelper.Post();
            }

        /// <summary>
        /// Returns a value indicating whether payment method should be hidden during checkout
        /// </summary>
        /// <param name="cart">Shoping cart</param>
        /// <returns>true - hide; false - display.</returns>
        public bool HidePaymentMethod(IList<ShoppingCartItem> cart)
        {
            return false;
        }

        /// <summary>
        /// Gets additional handling fee
        /// </summary>
        /// <param name="cart">Shoping cart</param>
        /// <returns>Additional handling fee</returns>
        public decimal GetAdditionalHandlingFee(IList<ShoppingCartItem> cart)
        {
            return decimal.Zero;
        }

        /// <summary>
        /// Captures payment
        /// </summary>
        /// <param name="capturePaymentRequest">Capture payment request</param>
        /// <returns>Capture payment result</returns>
        public CapturePaymentResult Capture(CapturePaymentRequest capturePaymentRequest)
        {
            var result = new CapturePaymentResult();
            result.AddError("Capture method not supported");
            return result;
        }

        /// <summary>
        /// Refunds a payment
        /// </summary>
        /// <param name="refundPaymentRequest">Request</param>
        /// <returns>Result</returns>
        public RefundPaymentResult Refund(RefundPaymentRequest refundPaymentRequest)
        {
            var result = new RefundPaymentResult();
            result.AddError("Refund method not supported");
            return result;
        }

        /// <summary>
        /// Voids a payment
        /// </summary>
        /// <param name="voidPaymentRequest">Request</param>
        /// <returns>Result</returns>
        public VoidPaymentResult Void(VoidPaymentRequest voidPaymentRequest)
        {
            var result = new VoidPaymentResult();
            result.AddError("Void method not supported");
            return result;
        }

        /// <summary>
        /// Process recurring payment
        /// </summary>
        /// <param name="processPaymentRequest">Payment info required for an order processing</param>
        /// <returns>Process payment result</returns>
        public ProcessPaymentResult ProcessRecurringPayment(ProcessPaymentRequest processPaymentRequest)
        {
            var result = new ProcessPaymentResult();
            result.AddError("Recurring payment not supported");
            return result;
        }

        /// <summary>
        /// Cancels a recurring payment
        /// </summary>
        /// <param name="cancelPaymentRequest">Request</param>
        /// <returns>Result</returns>
        public CancelRecurringPaymentResult CancelRecurringPayment(CancelRecurringPaymentRequest cancelPaymentRequest)
        {
            var result = new CancelRecurringPaymentResult();
            result.AddError("Recurring payment not supported");
            return result;
        }

        /// <summary>
        /// Gets a value indicating whether customers can complete a payment after order is placed but not completed (for redirection payment methods)
        /// </summary>
        /// <param name="order">Order</param>
        /// <returns>Result</returns>
        public bool CanRePostProcessPayment(Order order)
        {
            // Re-posting is allowed only for Pending orders at least one minute old, so a slow
            // redirect is not followed by a second payment.
            if (order == null)
                throw new ArgumentNullException("order");

            if (order.PaymentStatus != PaymentStatus.Pending)
                return false;

            //let's ensure that at least 1 minute passed after order is placed
            if ((DateTime.UtcNow - order.CreatedOnUtc).TotalMinutes < 1)
                return false;
            
            return true;
        }

        /// <summary>
        /// Gets a route for configuration
        /// </summary>
        /// <param name="actionName">Action name</param>
        /// <param name="controllerName">Controller name</param>
        /// <param name="routeValues">Route values</param>
        public void GetConfigurationRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues)
        {
            actionName = "Configure";
            controllerName = "PaymentZalvaBex";
            // A null area keeps the link from resolving under the admin area.
            routeValues = new RouteValueDictionary() { { "Namespaces", "Nop.Plugin.Payments.ZalvaBex.Controllers" }, { "area", null } };
        }

        /// <summary>
        /// Gets a route for payment info
        /// </summary>
        /// <param name="actionName">Action name</param>
        /// <param name="controllerName">Controller name</param>
        /// <param name="routeValues">Route values</param>
        public void GetPaymentInfoRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues)
        {
            actionName = "PaymentInfo";
            controllerName = "PaymentZalvaBex";
            routeValues = new RouteValueDictionary() { { "Namespaces", "Nop.Plugin.Payments.ZalvaBex.Controllers" }, { "area", null } };
        }

        public Type GetControllerType()
        {
            return typeof(PaymentZalvaBexController);
        }

        /// <summary>
        /// Install the plugin
        /// </summary>
        public override void Install()
        {
            // Empty key and salt at install; Return refuses to verify replies until a salt is set.
            var settings = new ZalvaBexPaymentSettings()
            {
                Api_Key = "",
                Salt = ""
            };
            // TransactMode is left at its default, TEST, the first enum member.
            _settingService.SaveSetting(settings);
            
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.ZalvaBex.RedirectionTip", "You will be redirected to ZalvaBex site to complete the order.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.ZalvaBex.Api_Key", "Key");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.ZalvaBex.Api_Key.Hint", "Enter Key.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.ZalvaBex.Salt", "Salt");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.ZalvaBex.Salt.Hint", "Enter salt.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.ZalvaBex.TransactMode", "Transaction mode");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.ZalvaBex.TransactMode.Hint", "Choose transaction mode");
            base.Install();
        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>

        public override void Uninstall()
        {
            this.DeletePluginLocaleResource("Plugins.Payments.ZalvaBex.RedirectionTip");
            this.DeletePluginLocaleResource("Plugins.Payments.ZalvaBex.Api_Key");
            this.DeletePluginLocaleResource("Plugins.Payments.ZalvaBex.Api_Key.Hint");
            this.DeletePluginLocaleResource("Plugins.Payments.ZalvaBex.Salt");
            this.DeletePluginLocaleResource("Plugins.Payments.ZalvaBex.Salt.Hint");
            this.DeletePluginLocaleResource("Plugins.Payments.ZalvaBex.TransactMode");
            this.DeletePluginLocaleResource("Plugins.Payments.ZalvaBex.TransactMode.Hint");
            base.Uninstall();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether capture is supported
        /// </summary>
        public bool SupportCapture
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether partial refund is supported
        /// </summary>
        public bool SupportPartiallyRefund
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether refund is supported
        /// </summary>
        public bool SupportRefund
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether void is supported
        /// </summary>
        public bool SupportVoid
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a recurring payment type of payment method
        /// </summary>
        public RecurringPaymentType RecurringPaymentType
        {
            get
            {
                return RecurringPaymentType.NotSupported;
            }
        }

        /// <summary>
        /// Gets a payment method type
        /// </summary>
        public PaymentMethodType PaymentMethodType
        {
            get
            {
                // Redirection tells the checkout to call PostProcessPayment and leave the site for
                // the gateway.
                return PaymentMethodType.Redirection;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we should display a payment information page for this plugin
        /// </summary>
        public bool SkipPaymentInfo
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
