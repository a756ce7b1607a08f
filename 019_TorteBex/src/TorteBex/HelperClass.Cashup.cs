namespace TorteBex
{
    using System.Data;

    using Infrastructure.Common.Enums;
    using BelraBex;

    public partial class HelperClass
    {
        /// <summary>
        /// The currency of an ISO 4217 number as a one-row table: number, alphabetic code, symbol, name
        /// (the cash-up report compares the venue's default currency with column 1, the code)
        /// </summary>
        public static DataTable GetCurrencyInfoFromCurrCode(CurrencyCodeHandler pCurrency)
        {
            DataTable table = new DataTable("Currency");
            table.Columns.Add("CurrencyNumber", typeof(int));
            table.Columns.Add("CurrencyCode", typeof(string));
            table.Columns.Add("CurrencySymbol", typeof(string));
            table.Columns.Add("CurrencyName", typeof(string));

            CurrencyCodes.CurrencyCode currency = new CurrencyCodes.CurrencyCodes().Get((int)pCurrency);
            if (currency != null)
                table.Rows.Add(currency.Number, currency.Code, currency.Symbol, currency.Name);
            else
                table.Rows.Add((int)pCurrency, pCurrency.ToString(), "", pCurrency.ToString());

            return table;
        }

        /// <summary>
        /// The site's heading lines for printed reports as a one-row table: the venue's name and its company name
        /// </summary>
        public static DataTable GetSiteName()
        {
            DataTable table = new DataTable("Site");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("CompanyName", typeof(string));

            var venue = SdlCache.ActiveVenue;
            table.Rows.Add(venue?.Name ?? "", venue?.CompanyName ?? "");

            return table;
        }

        /// <summary>
        /// The name of cash-up department 1 or 2 (the category its transactions carry)
        /// </summary>
        public static string GetCategoryName(int pDepartment)
        {
            return pDepartment == 2
                ? Infrastructure.Common.Messages.CashUpMessages.Dept2
                : Infrastructure.Common.Messages.CashUpMessages.Dept1;
        }
    }
}
