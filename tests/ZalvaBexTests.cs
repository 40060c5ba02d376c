/*
 * Tests the payment plug-in end to end through a fresh Host per test, since xUnit creates a new
 * instance for each. A fake request serves routing and form data, and HttpContext.Current is real,
 * with its response captured in a StringWriter because the gateway form is written there. The
 * helpers install and configure the plug-in with key "key" and salt "salt", place order 1 for
 * 10.50, read back the posted form's hidden fields and build gateway replies signed the way Return
 * checks them. The resource store is static, so resources added by one test stay visible to later
 * tests unless removed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Example;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.ZalvaBex.Controllers;
using Nop.Plugin.Payments.ZalvaBex.Models;
using Nop.Services.Localization;
using Nop.Services.Payments;
using Xunit;

namespace Nop.Plugin.Payments.ZalvaBex.Tests
{
    public class ZalvaBexTests
    {
        private const string Views = "~/Plugins/Payments.ZalvaBex/Views/PaymentZalvaBex/";
        /// <summary>
        /// The seven resources that Install must add and Uninstall must remove; a resource that is
        /// absent reads as its own key.
        /// </summary>
        private static readonly string[] Resources =
        {
            "Plugins.Payments.ZalvaBex.RedirectionTip", "Plugins.Payments.ZalvaBex.Api_Key", "Plugins.Payments.ZalvaBex.Api_Key.Hint",
            "Plugins.Payments.ZalvaBex.Salt", "Plugins.Payments.ZalvaBex.Salt.Hint",
            "Plugins.Payments.ZalvaBex.TransactMode", "Plugins.Payments.ZalvaBex.TransactMode.Hint"
        };

        /// <summary>
        /// Description.txt must sit next to the test assembly, because Host reads SystemName and
        /// FriendlyName from it.
        /// </summary>
        private readonly Host _host = new Host(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Description.txt"));
        private readonly FakeHttpContext _http = new FakeHttpContext();
        /// <summary>
        /// Collects everything the plug-in writes into the response; it grows across posts unless a
        /// test clears it.
        /// </summary>
        private readonly StringWriter _response = new StringWriter();

        public ZalvaBexTests()
        {
            // RemotePost writes through HttpContext.Current rather than the fake context, so the
            // response has to be set up here for the form to land in _response.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://shop.test/", ""), new HttpResponse(_response));
            // A store whose culture writes decimals with a comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        }

        [Fact]
        public void InstallSavesDefaultsAndResourcesAndUninstallDeletesTheResources()
        {
            var processor = _host.CreateProcessor(_http);
            var localization = new LocalizationService();

            processor.Install();
            var settings = _host.Settings.LoadSetting<ZalvaBexPaymentSettings>();
            // Install saves an empty key, an empty salt and TEST mode as defaults.
            Assert.Equal(("", "", TransactMode.TEST), (settings.Api_Key, settings.Salt, settings.TransactMode));
            Assert.True(processor.PluginDescriptor.Installed);
            Assert.Equal("Transaction mode", localization.GetResource("Plugins.Payments.ZalvaBex.TransactMode"));
            // A resource that is present reads as something other than its key, so this shows each
            // one was added.
            Assert.All(Resources, key => Assert.NotEqual(key, localization.GetResource(key)));

            processor.Uninstall();
            Assert.False(processor.PluginDescriptor.Installed);
            // Each resource reading as its key again shows it was removed.
            Assert.All(Resources, key => Assert.Equal(key, localization.GetResource(key)));
        }

        [Fact]
        public void ConfigureSavesThePostedSettingsAndShowsThem()
        {
            _host.CreateProcessor(_http).Install();
            var controller = Controller();

            // TransactModeId 1 is the int value of LIVE, as the select list checked below
            // confirms.
            var model = (ConfigurationModel)((ViewResult)controller.Configure(new ConfigurationModel { Api_Key = "key", Salt = "salt", TransactModeId = 1 })).Model;

            var settings = _host.Settings.LoadSetting<ZalvaBexPaymentSettings>();
            Assert.Equal(("key", "salt", TransactMode.LIVE), (settings.Api_Key, settings.Salt, settings.TransactMode));
            // The notification text is the Admin.Plugins.Saved resource that Host seeds.
            Assert.Equal("The plugin settings are saved.", controller.TempData["SuccessNotification"]);
            Assert.Equal(("key", "salt", 1), (model.Api_Key, model.Salt, model.TransactModeId));
            // The mode list is built from the enum's int values, with the saved mode selected.
            Assert.Equal(new[] { "0 TEST False", "1 LIVE True" }, model.TransactModeValues.Select(i => i.Value + " " + i.Text + " " + i.Selected));
        }

        [Fact]
        public void ConfigureWithInvalidInputSavesNothing()
        {
            _host.CreateProcessor(_http).Install();
            var controller = Controller();
            // A model error alone must keep Configure from saving.
            controller.ModelState.AddModelError("Salt", "invalid");

            var model = (ConfigurationModel)((ViewResult)controller.Configure(new ConfigurationModel { Api_Key = "key", Salt = "salt", TransactModeId = 1 })).Model;

            Assert.Equal("", _host.Settings.LoadSetting<ZalvaBexPaymentSettings>().Salt);
            // The returned model shows the stored empty salt, not the posted one.
            Assert.Equal("", model.Salt);
            Assert.Null(controller.TempData["SuccessNotification"]);
        }

        [Fact]
        public void PlacingAnOrderLeavesItPendingAndPostsAHashedFormToTheGateway()
        {
            InstallAndConfigure();
            var order = PlaceOrder();

            // ProcessPayment leaves the payment pending; the order is marked paid later, by the
            // return action.
            Assert.Equal(PaymentStatus.Pending, _host.CreateProcessor(_http).ProcessPayment(new ProcessPaymentRequest()).NewPaymentStatus);
            var form = Post(order);

            Assert.Equal("https://biz.zalvabex.in/v1/paymentrequest", Regex.Match(_response.ToString(), "action=\"([^\"]*)\"").Groups[1].Value);
            Assert.Contains("Paying invoice 1 of store Example store", form["description"]);
            // The hash input is the salt followed by the non-empty field values in the
            // alphabetical order of their names. address_line_2 is empty and skipped, so "1 Main
            // St" is followed by the amount, then the key, city, country and so on up to the zip
            // code. The amount must read "10.50" even under de-DE, which would format it as
            // "10,50".
            var hashInput = "salt|1 Main St|10.50|key|Pune|IND|INR|" + form["description"] + "|a@b.in|LIVE|Asha|1|999|http://shop.test/Plugins/PaymentZalvaBex/Return|MH|10.0.0.7|411001";
            Assert.Equal(new Dictionary<string, string>
            {
                { "api_key", "key" }, { "mode", "LIVE" }, { "return_url", "http://shop.test/Plugins/PaymentZalvaBex/Return" },
                { "order_id", "1" }, { "currency", "INR" }, { "description", form["description"] }, { "name", "Asha" },
                { "address_line_1", "1 Main St" }, { "address_line_2", "" }, { "city", "Pune" }, { "state", "MH" },
                { "zip_code", "411001" }, { "country", "IND" }, { "amount", "10.50" }, { "phone", "999" }, { "email", "a@b.in" },
                { "udf1", "10.0.0.7" }, { "hash", Sha512(hashInput) }
            }, form);
            // The log line masks the salt: Substring(4) drops "salt", and the starred mask stands
            // in its place.
            Assert.Contains("Information: Hash data sent to the server  : ****************SALT********************" + hashInput.Substring(4), _host.Logger.Entries);

            // A billing address without a state or province: no state is sent or hashed.
            order.BillingAddress.StateProvince = null;
            // Cleared so that the second post's fields are not read together with the first's,
            // which would give duplicate keys.
            _response.GetStringBuilder().Clear();
            form = Post(order);
            // With no state, the state field is empty and drops out of the hash input, just as
            // address_line_2 does.
            Assert.Equal(("", Sha512(hashInput.Replace("|MH|", "|"))), (form["state"], form["hash"]));
        }

        [Fact]
        public void ReturnWithCorrectHashAndAmountMarksTheOrderPaidOnce()
        {
            InstallAndConfigure();
            var order = PlaceOrder();

            // A reply is signed over the salt and the reply fields sorted by name: amount,
            // order_id, response_code, response_message and transaction_id.
            var result = (RedirectToRouteResult)Reply("10.50", "0", "Transaction Successful", Sha512("salt|10.50|1|0|Transaction Successful|T1"));

            Assert.Equal("CheckoutCompleted", result.RouteName);
            Assert.Equal(order.Id, result.RouteValues["orderId"]);
            Assert.Equal(PaymentStatus.Paid, order.PaymentStatus);
            // A second good reply for the order that is now paid still redirects instead of
            // failing in MarkOrderAsPaid, which throws for a paid order.
            Assert.IsType<RedirectToRouteResult>(Reply("10.50", "0", "Transaction Successful"));
        }

        [Fact]
        public void ReturnRefusesAWrongAmountOrHash()
        {
            InstallAndConfigure();
            var order = PlaceOrder();

            // 10.49 against the 10.50 order total fails even though the reply is signed correctly.
            Assert.Equal(Views + "Failure.cshtml", ((ViewResult)Reply("10.49", "0", "Transaction Successful")).ViewName);
            // A reply signed with another salt gets the hash-failure page.
            Assert.Equal(Views + "Hash_Failure.cshtml", ((ViewResult)Reply("10.50", "0", "Transaction Successful", Sha512("other|10.50|1|0|Transaction Successful|T1"))).ViewName);
            Assert.Equal(PaymentStatus.Pending, order.PaymentStatus);
        }

        [Fact]
        public void ReturnShowsTheGatewaysFailureOrError()
        {
            InstallAndConfigure();
            PlaceOrder();

            // With the same code, "Transaction Failed" gives the failure page. "E100 - Invalid
            // amount" gives the error page showing "Invalid amount", and a message without such a
            // prefix is shown unchanged.
            Assert.Equal(Views + "Failure.cshtml", ((ViewResult)Reply("10.50", "1", "Transaction Failed")).ViewName);
            var error = (ViewResult)Reply("10.50", "1", "E100 - Invalid amount");
            Assert.Equal(Views + "Error.cshtml", error.ViewName);
            Assert.Equal("Invalid amount", ((ErrorModel)error.Model).Error);
            Assert.Equal("Invalid amount", ((ErrorModel)((ViewResult)Reply("10.50", "1", "Invalid amount")).Model).Error);
        }

        [Fact]
        public void ReturnThrowsWhenThePluginIsUninstalledOrInactiveOrHasNoSalt()
        {
            PlaceOrder();
            // The order exists but the plug-in is not installed, so Return throws.
            Assert.Throws<NopException>(() => Reply("10.50", "0", "Transaction Successful"));

            _host.CreateProcessor(_http).Install();
            // Installed, but still with the default empty salt.
            Assert.Equal("ZalvaBex Salt is not set", Assert.Throws<NopException>(() => Reply("10.50", "0", "Transaction Successful")).Message);

            InstallAndConfigure();
            // Configured, but no longer in the list of active payment methods.
            _host.PaymentSettings.ActivePaymentMethodSystemNames.Clear();
            Assert.Equal("ZalvaBex module cannot be loaded", Assert.Throws<NopException>(() => Reply("10.50", "0", "Transaction Successful")).Message);
        }

        [Fact]
        public void CanRePostProcessPaymentOnlyForPendingOrdersOlderThanAMinute()
        {
            var processor = _host.CreateProcessor(_http);
            var old = DateTime.UtcNow.AddMinutes(-2);

            // A null order throws; a paid order, or a pending one placed less than a minute ago,
            // can't be re-posted.
            Assert.Throws<ArgumentNullException>(() => processor.CanRePostProcessPayment(null));
            Assert.False(processor.CanRePostProcessPayment(new Order { PaymentStatus = PaymentStatus.Paid, CreatedOnUtc = old }));
            Assert.False(processor.CanRePostProcessPayment(new Order { PaymentStatus = PaymentStatus.Pending, CreatedOnUtc = DateTime.UtcNow }));
            Assert.True(processor.CanRePostProcessPayment(new Order { PaymentStatus = PaymentStatus.Pending, CreatedOnUtc = old }));
        }

        [Fact]
        public void TheReturnUrlResolvesToTheReturnAction()
        {
            InstallAndConfigure();
            var routes = new RouteCollection();
            _host.RegisterRoutes(routes);

            // The path of the return URL, made app-relative with "~", becomes the request path
            // that the routes are matched against.
            _http.Path = "~" + new Uri(Post(PlaceOrder())["return_url"]).AbsolutePath;
            var route = routes.GetRouteData(_http);

            Assert.Equal("PaymentZalvaBex", route.Values["controller"]);
            Assert.Equal("Return", route.Values["action"]);
        }

        private void InstallAndConfigure()
        {
            _host.CreateProcessor(_http).Install();
            // The settings are saved through the plug-in's own Configure action, as an admin would
            // save them, with LIVE mode.
            Controller().Configure(new ConfigurationModel { Api_Key = "key", Salt = "salt", TransactModeId = (int)TransactMode.LIVE });
        }

        private PaymentZalvaBexController Controller()
        {
            var controller = (PaymentZalvaBexController)_host.Resolve(_host.CreateProcessor(_http).GetControllerType(), _http);
            // The context over the fake request lets the controller see its request data.
            controller.ControllerContext = new ControllerContext(_http, new RouteData(), controller);
            return controller;
        }

        private Order PlaceOrder()
        {
            var order = new Order
            {
                OrderTotal = 10.50m,
                CreatedOnUtc = DateTime.UtcNow,
                BillingAddress = new Address
                {
                    FirstName = "Asha", Address1 = "1 Main St", City = "Pune", StateProvince = new StateProvince { Name = "MH" },
                    ZipPostalCode = "411001", Country = new Country { ThreeLetterIsoCode = "IND" }, PhoneNumber = "999", Email = "a@b.in"
                }
            };
            // A fresh Host's order store is empty, so this first order gets Id 1, the id that
            // Reply and the hash inputs assume.
            _host.Orders.InsertOrder(order);
            return order;
        }

        /// <summary>
        /// The fields of the form that PostProcessPayment writes into the response.
        /// </summary>
        private Dictionary<string, string> Post(Order order)
        {
            _host.CreateProcessor(_http).PostProcessPayment(new PostProcessPaymentRequest { Order = order });
            // The values are attribute-encoded in the HTML and are decoded back here; if the
            // response holds two forms, a repeated name makes ToDictionary throw.
            return Regex.Matches(_response.ToString(), "name=\"(\\w+)\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
        }

        /// <summary>
        /// Posts a gateway reply for order 1 to Return; without a hash, the correct one is sent: salt
        /// first, then the fields in the order of their names.
        /// </summary>
        private ActionResult Reply(string amount, string code, string message, string hash = null)
        {
            // The fake form is reused by every reply within a test, so it is emptied first.
            _http.Form.Clear();
            _http.Form.Add("amount", amount);
            _http.Form.Add("order_id", "1");
            _http.Form.Add("response_code", code);
            _http.Form.Add("response_message", message);
            _http.Form.Add("transaction_id", "T1");
            // With salt "salt" and amount "10.50", the default hash covers
            // "salt|10.50|1|0|Transaction Successful|T1".
            _http.Form.Add("hash", hash ?? Sha512(string.Join("|", "salt", amount, "1", code, message, "T1")));
            return Controller().Return(new FormCollection(_http.Form));
        }

        private static string Sha512(string text)
        {
            // Upper-case hex of the SHA-512 of the UTF-8 bytes; the plug-in's hashes must match
            // this exactly for the assertions to pass.
            using (var sha = SHA512.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }
    }
}
