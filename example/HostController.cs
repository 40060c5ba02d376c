/*
 * Drives the plug-in the way the store would. The admin page installs, uninstalls and shows the
 * payment method. The checkout validates the payment form through the plug-in's own controller,
 * saves an order and hands it to the plug-in, and a last page shows the completed order. Every
 * action builds a fresh processor through the static Host, so state lives in the Host and not in
 * the controller.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Services.Payments;
using Nop.Web.Framework.Controllers;

namespace Example
{
    /// <summary>
    /// The host's pages: the plug-in's admin page, the checkout and the completed order.
    /// </summary>
    public class HostController : Controller
    {
        private static Host Host
        {
            get { return MvcApplication.Host; }
        }

        public ActionResult Admin(string install, string uninstall)
        {
            var processor = Host.CreateProcessor(HttpContext);
            // When both parameters are given, install runs first and uninstall then undoes it.
            if (install != null)
                processor.Install();
            if (uninstall != null)
                processor.Uninstall();
            // Redirecting after a change means that reloading the page shows it again without
            // repeating the install or uninstall.
            if (install != null || uninstall != null)
                return RedirectToAction("Admin");
            return View((IPaymentMethod)processor);
        }

        [HttpGet]
        public ActionResult Checkout()
        {
            return View((IPaymentMethod)Host.CreateProcessor(HttpContext));
        }

        [HttpPost]
        public ActionResult Checkout(decimal total, Address address, FormCollection form)
        {
            IPaymentMethod processor = Host.CreateProcessor(HttpContext);
            // The plug-in's controller is built through the Host without a ControllerContext; here
            // only its two form methods are called.
            var controller = (BasePaymentController)Host.Resolve(processor.GetControllerType(), HttpContext);
            var warnings = controller.ValidatePaymentForm(form);
            // Any warning stops the checkout before an order is created; the warnings are returned
            // as plain text, one per line.
            if (warnings.Any())
                return Content(string.Join(Environment.NewLine, warnings));
            var paymentRequest = controller.GetPaymentInfo(form);

            var order = new Order { OrderTotal = total, BillingAddress = address, CreatedOnUtc = DateTime.UtcNow };
            // Inserting first gives the order its Id, which the plug-in sends to the gateway as
            // order_id.
            Host.Orders.InsertOrder(order);
            order.PaymentStatus = processor.ProcessPayment(paymentRequest).NewPaymentStatus;
            // The plug-in writes its form to the gateway into the response.
            processor.PostProcessPayment(new PostProcessPaymentRequest { Order = order });
            // An empty result keeps MVC from writing anything after the plug-in's form.
            return new EmptyResult();
        }

        public ActionResult Completed(int orderId)
        {
            // An unknown id gives the view a null model.
            return View(Host.Orders.GetOrderById(orderId));
        }
    }
}
