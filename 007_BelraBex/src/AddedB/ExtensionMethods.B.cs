namespace BelraBex
{
    public static partial class ExtensionMethods
    {
        /// <summary>A money amount kept as a double (the goods tables' totals) in the currency format of the decimal one.</summary>
        public static string CurrenceyFormat(this double pNumber, string pCurrencySymbol)
        {
            return ((decimal)pNumber).CurrenceyFormat(pCurrencySymbol);
        }
    }
}
