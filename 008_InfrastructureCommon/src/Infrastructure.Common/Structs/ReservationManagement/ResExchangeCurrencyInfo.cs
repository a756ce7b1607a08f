/*
 * A class, not a struct, so instances are passed by reference: a currency number, rate, date,
 * symbol and name.
 */
namespace Infrastructure.Common.Structs
{
    using System;

    public class ResExchangeCurrencyInfo
    {
        public int CurrencyNumber { get; set; }
        public decimal CurrencyRate { get; set; }
        public DateTime CurrencyDateTime { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyName { get; set; }
    }
}
