using System.Globalization;

namespace Infrastructure.Common.Helpers
{
    public static partial class HelperStatics
    {
        /// <summary>
        /// The amount a report text holds (e.g. a right-aligned total such as "   123.45"); 0 when it holds none
        /// </summary>
        public static decimal StrToDecimal(string pValue)
        {
            if (string.IsNullOrWhiteSpace(pValue))
                return 0M;

            string value = pValue.Trim();
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result))
                return result;
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out result))
                return result;

            return 0M;
        }
    }
}
