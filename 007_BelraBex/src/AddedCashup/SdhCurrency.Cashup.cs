using System.Data;
using CurrencyCodes;

namespace BelraBex
{
    public partial class SdhCurrency
    {
        /// <summary>
        /// The venue's default currency (SdVenues.CurrencyNumber) as its ISO 4217 alphabetic code, e.g. "ZAR"
        /// </summary>
        public static string getDefCurrDpFromSS()
        {
            DataSet dataSet = SdlCache.GetDataSet("SELECT CurrencyNumber FROM SdVenues WITH (NOLOCK) WHERE VenueID>0 ORDER BY VenueID").Result;
            if (dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
                return "";

            CurrencyCode currCode = SdlCache.CurrencyCodes.Get(DBUtils.SQLObjectGetId(dataSet.Tables[0].Rows[0][0]));
            return currCode != null ? currCode.Code : "";
        }

        /// <summary>
        /// The currency of an ISO 4217 alphabetic code as a one-row table: number, alphabetic code, symbol, name
        /// (the cash-up report heads its currency with column 2, the symbol)
        /// </summary>
        public static DataTable CurrSymbolLookupCode(string pCurrCode)
        {
            DataTable table = new DataTable("Currency");
            table.Columns.Add("CurrencyNumber", typeof(int));
            table.Columns.Add("CurrencyCode", typeof(string));
            table.Columns.Add("CurrencySymbol", typeof(string));
            table.Columns.Add("CurrencyName", typeof(string));

            CurrencyCode currCode = SdlCache.CurrencyCodes.GetByCode(pCurrCode);
            if (currCode != null)
                table.Rows.Add(currCode.Number, currCode.Code, currCode.Symbol, currCode.Name);
            else
                table.Rows.Add(0, pCurrCode, "", pCurrCode);

            return table;
        }
    }
}
