/*
 * Handles the admin settings form, the checkout payment-info step, and the form the gateway posts
 * back after payment. Return loads the processor and copies every posted field into a dictionary
 * with the keys sorted. It blanks the posted hash, adds the configured salt, and recomputes the
 * SHA-512 signature through ZalvaBexHelper. A matching signature with response code "0" leads to
 * an amount check against the order and marking it paid. Other outcomes render a failure, error or
 * hash-failure view. The Salt saved by Configure is the one PostProcessPayment uses to sign the
 * outgoing request, so both sides of the exchange depend on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.Mvc;
using Nop.Core;
using Nop.Plugin.Payments.ZalvaBex.Models;
using Nop.Services.Configuration;
using Nop.Services.Payments;
using Nop.Core.Domain.Orders;
using Nop.Services.Orders;
using Nop.Services.Logging;
using Nop.Services.Localization;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Core.Domain.Payments;


namespace Nop.Plugin.Payments.ZalvaBex.Controllers
{
    public class PaymentZalvaBexController : BasePaymentController
    {
        private readonly ISettingService _settingService;
        private readonly IPaymentService _paymentService;
        private readonly ILogger _logger;
        private readonly IOrderService _orderService;
        private readonly IOrderProcessingService _orderProcessingService;
        /// <summary>
        /// Bound settings object: the POST Configure action writes the form values into it and
        /// saves it, so the following Configure() call reads the updated values.
        /// </summary>
        private readonly ZalvaBexPaymentSettings _ZalvaBexPaymentSettings;
        private readonly PaymentSettings _paymentSettings;
        private readonly ILocalizationService _localizationService;

        public PaymentZalvaBexController(ISettingService settingService,
            IPaymentService paymentService, IOrderService orderService, IOrderProcessingService orderProcessingService,
            ILocalizationService localizationService, ZalvaBexPaymentSettings ZalvaBexPaymentSettings, PaymentSettings paymentSettings, ILogger logger)
        {
            this._settingService = settingService;
            this._paymentService = paymentService;
            this._orderService = orderService;
            this._orderProcessingService = orderProcessingService;
            this._ZalvaBexPaymentSettings = ZalvaBexPaymentSettings;
            this._localizationService = localizationService;
            this._paymentSettings = paymentSettings;
            this._logger = logger;
        }

        #region Methods
        
        /// <summary>
        /// Fills the form from stored settings; TransactModeId holds the enum as an int (TEST 0,
        /// LIVE 1) and TransactModeValues lists both modes for the dropdown. ChildActionOnly lets
        /// it render only inside another view.
        /// </summary>
        [AdminAuthorize]
        [ChildActionOnly]
        public ActionResult Configure()
        {
           
            var model = new ConfigurationModel();
            model.Api_Key = _ZalvaBexPaymentSettings.Api_Key;
            model.Salt = _ZalvaBexPaymentSettings.Salt;
            model.TransactModeId = Convert.ToInt32(_ZalvaBexPaymentSettings.TransactMode);
            model.TransactModeValues = _ZalvaBexPaymentSettings.TransactMode.ToSelectList();

            return View("~/Plugins/Payments.ZalvaBex/Views/PaymentZalvaBex/Configure.cshtml", model);
        }

        [HttpPost]
        [AdminAuthorize]
        [ChildActionOnly]
        public ActionResult Configure(ConfigurationModel model)
        {
            // On validation failure the form is rebuilt from the stored settings, so the values
            // just entered are not shown again.
            if (!ModelState.IsValid)
                return Configure();

            //save settings
            _ZalvaBexPaymentSettings.Api_Key = model.Api_Key;
            _ZalvaBexPaymentSettings.Salt = model.Salt;
            _ZalvaBexPaymentSettings.TransactMode = (TransactMode)model.TransactModeId;
            // Saving before the Configure() call below means the page shows the saved values
            // together with the success notice.
            _settingService.SaveSetting(_ZalvaBexPaymentSettings);

            SuccessNotification(_localizationService.GetResource("Admin.Plugins.Saved"));

            return Configure();
        }

        [ChildActionOnly]
        public ActionResult PaymentInfo()
        {
            var model = new PaymentInfoModel();
            return View("~/Plugins/Payments.ZalvaBex/Views/PaymentZalvaBex/PaymentInfo.cshtml", model);
        }

        /// <summary>
        /// No fields are entered at checkout, so there is never a warning to block this step.
        /// </summary>
        [NonAction]
        public override IList<string> ValidatePaymentForm(FormCollection form)
        {
            var warnings = new List<string>();
            
            return warnings;
        }

        /// <summary>
        /// Returns an empty request; the payment details go to the gateway later through
        /// PostProcessPayment's redirect.
        /// </summary>
        [NonAction]
        public override ProcessPaymentRequest GetPaymentInfo(FormCollection form)
        {
            var paymentInfo = new ProcessPaymentRequest();
            return paymentInfo;
        }

        /// <summary>
        /// Request validation is off so posted gateway values with markup-like characters reach the
        /// hash check instead of raising an exception.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult Return(FormCollection form)
        {
            // Refuses to handle a return unless the plugin is loaded, active under the store's
            // payment settings, and installed.
            var processor = _paymentService.LoadPaymentMethodBySystemName("Payments.ZalvaBex") as ZalvaBexPaymentProcessor;
            if (processor == null ||
                !processor.IsPaymentMethodActive(_paymentSettings) || !processor.PluginDescriptor.Installed)
                throw new NopException("ZalvaBex module cannot be loaded");

            var helper = new ZalvaBexHelper();
            var hash = "";
            var hash_string = "";
            var response_code = "";
            var response_message = "";


            // Sorting the posted key names fixes the order in which gethash joins the values; the
            // same sorted array is passed as its column list.
            var keys = Request.Form.AllKeys;
            Array.Sort(keys);
            // Create signature string
            IDictionary<string, string> data = new Dictionary<string, string>();
            foreach (string key in keys)
            {
                data.Add(key, form[key]);

            }
            // The received hash must not feed its own computation; gethash skips the now-empty
            // value.
            data["hash"] = "";
            // Stops with an exception when no salt is configured, before any order is read or
            // changed.
            if (string.IsNullOrWhiteSpace(_ZalvaBexPaymentSettings.Salt))
                throw new NopException("ZalvaBex Salt is not set");
            // Salt is not among the posted keys, so gethash uses it only as the leading segment:
            // if only amount "10.50" and order_id "7" were posted, salt "S" gives "S|10.50|7".
            data.Add("salt", _ZalvaBexPaymentSettings.Salt.ToString());
            hash = form["hash"];
            response_code = form["response_code"];
            response_message = form["response_message"];

            var hash_calculated_and_hashstring = helper.gethash(keys, data);
            // The salt is swapped for a fixed placeholder in the copy kept for logging; the digest
            // in element 1 was already computed with the real salt.
            hash_calculated_and_hashstring[0] = hash_calculated_and_hashstring[0].Remove(0, data["salt"].Length);
            hash_calculated_and_hashstring[0] = hash_calculated_and_hashstring[0].Insert(0, "****************SALT********************");
            hash_string = hash_calculated_and_hashstring[0];
            // Generatehash512 returns uppercase hex and the comparison below is an ordinal string
            // equality, so the posted hash matches only in that exact form.
            string hash_calculated = hash_calculated_and_hashstring[1];
                

            //If both the has's match we go to further steps else show error
            if (hash_calculated == hash)
            {
                // Only response code "0" counts as success; every other code goes to the failure
                // or error branches.
                if (response_code == "0")
                {
                    // order_id is read from the signed form data, so it names the order the
                    // gateway confirmed.
                    var order = _orderService.GetOrderById(Convert.ToInt32(data["order_id"]));

                    string paidAmountText;
                    decimal paidAmount;
                    // The posted amount is parsed with the invariant culture, as
                    // PostProcessPayment writes it. It must equal the order total rounded to two
                    // places with the same Math.Round. For example, a total of 10.499 becomes
                    // 10.50, and both "10.50" and "10.5" pass because decimals compare by value.
                    if (order == null ||
                        !data.TryGetValue("amount", out paidAmountText) ||
                        !decimal.TryParse(paidAmountText, NumberStyles.Number, CultureInfo.InvariantCulture, out paidAmount) ||
                        paidAmount != Math.Round(order.OrderTotal, 2))
                    {
                        _logger.Error("Paid amount does not match the order total for Order Id " + data["order_id"]);
                        return View("~/Plugins/Payments.ZalvaBex/Views/PaymentZalvaBex/Failure.cshtml");
                    }

                    // A repeated return for an order already paid skips marking but still
                    // redirects to the completed page.
                    if (_orderProcessingService.CanMarkOrderAsPaid(order))
                    {
                        _orderProcessingService.MarkOrderAsPaid(order);
                    }
                    _logger.Information("Payment ₹" + data["amount"] + " successful for Order Id " + data["order_id"] + " and Transaction Id " + form["transaction_id"]);
                    return RedirectToRoute("CheckoutCompleted", new { orderId = order.Id });
                }
                else if (response_message == "Transaction Failed")
                {
                    // Only the exact message "Transaction Failed" selects the generic failure
                    // view.
                    _logger.Error("Payment unsuccessful for Order Id " + data["order_id"]);
                    return View("~/Plugins/Payments.ZalvaBex/Views/PaymentZalvaBex/Failure.cshtml");
                }
                else
                {
                    // To trim the Internal pay error message from response message
                    int separator = response_message.IndexOf(" - ");
                    // With no " - " in the message, the whole message is kept.
                    int startindex = separator < 0 ? 0 : separator + 3;
                    int length = response_message.Length - startindex;
                    // Example: "E100 - Invalid amount" starts at index 7, giving "Invalid amount".
                    response_message = response_message.Substring(startindex, length);

                    // Any other message is shown to the customer after the prefix trimming above.
                    var errorModel = new ErrorModel();
                    errorModel.Error = response_message;
                    return View("~/Plugins/Payments.ZalvaBex/Views/PaymentZalvaBex/Error.cshtml", errorModel);
                }
            }
            else
            {
                // Logs the masked hash input so the signed fields can be compared without exposing
                // the salt.
                _logger.Error("Hash mis matched !,Hash Calculated with data sent by server is : " + hash_string);
                return View("~/Plugins/Payments.ZalvaBex/Views/PaymentZalvaBex/Hash_Failure.cshtml");
            }
        }

        #endregion
    }
}
