// Stand-in of the store platform's web framework (Nop.Web.Framework.*), written from the plug-in's
// calls, over the real ASP.NET MVC 5.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Nop.Services.Localization;
using Nop.Services.Payments;

namespace Nop.Web.Framework
{
    /// <summary>
    /// A display name read from the resource store.
    /// </summary>
    public class NopResourceDisplayName : DisplayNameAttribute
    {
        private readonly string _resourceKey;

        public NopResourceDisplayName(string resourceKey)
        {
            _resourceKey = resourceKey;
        }

        public override string DisplayName
        {
            get { return new LocalizationService().GetResource(_resourceKey); }
        }
    }

    /// <summary>
    /// Plain stand-in: this host has no admin sign-in, so every request passes.
    /// </summary>
    public class AdminAuthorizeAttribute : Attribute { }

    public static class EnumExtensions
    {
        /// <summary>
        /// Items valued by the enum's int values, with the current value selected.
        /// </summary>
        public static SelectList ToSelectList<TEnum>(this TEnum enumObj) where TEnum : struct
        {
            var values = Enum.GetValues(typeof(TEnum)).Cast<object>()
                .Select(e => new { Id = Convert.ToInt32(e), Name = e.ToString() });
            return new SelectList(values, "Id", "Name", Convert.ToInt32(enumObj));
        }
    }

    /// <summary>
    /// Sends the browser on with a POST: writes an auto-submitting form of the added fields into
    /// the current response.
    /// </summary>
    public class RemotePost
    {
        private readonly NameValueCollection _inputValues = new NameValueCollection();

        public string Url { get; set; }
        public string FormName { get; set; }

        public void Add(string name, string value)
        {
            _inputValues.Add(name, value);
        }

        public void Post()
        {
            var response = HttpContext.Current.Response;
            response.Clear();
            response.Write("<html><body onload=\"document.forms['" + FormName + "'].submit()\">");
            response.Write("<form name=\"" + FormName + "\" method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(Url) + "\">");
            foreach (string name in _inputValues.Keys)
                response.Write("<input type=\"hidden\" name=\"" + HttpUtility.HtmlAttributeEncode(name) + "\" value=\"" + HttpUtility.HtmlAttributeEncode(_inputValues[name]) + "\">");
            response.Write("</form></body></html>");
        }
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class BaseNopModel { }
}

namespace Nop.Web.Framework.Mvc.Routes
{
    public interface IRouteProvider
    {
        void RegisterRoutes(RouteCollection routes);
        int Priority { get; }
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePaymentController : Controller
    {
        public abstract IList<string> ValidatePaymentForm(FormCollection form);

        public abstract ProcessPaymentRequest GetPaymentInfo(FormCollection form);

        /// <summary>
        /// Kept in TempData for the page to show.
        /// </summary>
        protected void SuccessNotification(string message)
        {
            TempData["SuccessNotification"] = message;
        }
    }
}
