/*
 * Describes a currency by name, symbol and exchange rate; the rate starts at 0 and both IDs at -1.
 */
namespace Infrastructure.Common.Models
{
    public class SdhCurrencyModel
    {
        public int CurrencyID { get; set; } = -1;
        public int CurrencyNumber { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public decimal ExchangeRate { get; set; }
        public bool Saved { get; set; }
    }
}
