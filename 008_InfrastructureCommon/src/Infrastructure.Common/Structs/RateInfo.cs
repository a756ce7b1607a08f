/*
 * An effective date with its after-tax amount and a terminal id string.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct RateInfo
    {
        public DateTime EffectiveDate { get; set; }
        public decimal AmountAfterTax { get; set; }
        public string mPOSTerminalID { get; set; }
    }
}
