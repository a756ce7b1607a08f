using System.Text;

namespace BelraBex
{
    public static partial class ExtensionMethods
    {
        /// <summary>A money amount kept as a double (the goods tables' totals) in the currency format of the decimal one.</summary>
        public static string CurrenceyFormat(this double pNumber, string pCurrencySymbol)
        {
            return ((decimal)pNumber).CurrenceyFormat(pCurrencySymbol);
        }

        /// <summary>
        /// The text with only letters, digits, spaces and the separators a notification's data uses (, . - _ : / @): what a
        /// push relay takes as a message's data.
        /// </summary>
        public static string WithoutSpecialCharacters(this string pText)
        {
            if (string.IsNullOrEmpty(pText))
                return string.Empty;
            StringBuilder result = new StringBuilder(pText.Length);
            foreach (char c in pText)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == ',' || c == '.' || c == '-' || c == '_' || c == ':' || c == '/' || c == '@')
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
