/*
 * Carries the trimmed gateway message that Return shows in the error view.
 */
using System.Web.UI.WebControls;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc;

namespace Nop.Plugin.Payments.ZalvaBex.Models
{
    public class ErrorModel : BaseNopModel
    {
        public string Error { get; set; }
    }
}
