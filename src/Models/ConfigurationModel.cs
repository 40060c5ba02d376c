/*
 * Admin form model for the gateway settings. Configure copies each property to and from
 * ZalvaBexPaymentSettings, with TransactModeId carrying the enum as an int.
 */
using System.Web.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc;

namespace Nop.Plugin.Payments.ZalvaBex.Models
{
    public class ConfigurationModel : BaseNopModel
    {
        [NopResourceDisplayName("Plugins.Payments.ZalvaBex.Api_Key")]
        public string Api_Key { get; set; }

        [NopResourceDisplayName("Plugins.Payments.ZalvaBex.Salt")]
        public string Salt { get; set; }
        
        public int TransactModeId { get; set; }
        [NopResourceDisplayName("Plugins.Payments.ZalvaBex.TransactMode")]
        public SelectList TransactModeValues { get; set; }

    }
}
