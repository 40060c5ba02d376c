using Nop.Core.Configuration;


namespace Nop.Plugin.Payments.ZalvaBex
{
    /// <summary>
    /// Represents settings of the ZalvaBex payment plugin
    /// </summary>
    public class ZalvaBexPaymentSettings : ISettings
    {
        /// <summary>
        /// Gets or sets a value as key which is perform as a x-api-key for authentication 
        /// </summary>
        public string Api_Key { get; set; }

        /// <summary>
        /// Gets or sets a value as salt his value is used for hashing
        /// </summary>
        public string Salt { get; set; }

        /// <summary>
        /// Gets or sets a value for transaction mode
        /// </summary>
        public TransactMode TransactMode { get; set; }
    }
}
