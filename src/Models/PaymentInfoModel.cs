/*
 * Empty model for the checkout payment-info view, which collects no fields.
 */
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc;

namespace Nop.Plugin.Payments.ZalvaBex.Models
{
    public class PaymentInfoModel : BaseNopModel
    {
    }
}
