using System;

namespace Nop.Plugin.Payments.ZalvaBex
{
    /// <summary>
    /// Enum for transaction mode
    /// </summary>
    public enum TransactMode
    {
        /// <summary>
        /// Test
        /// </summary>
        TEST,
        /// <summary>
        /// Live
        /// </summary>
        LIVE
    }
}
