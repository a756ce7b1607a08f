using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>
        /// The rate's month rates for editing: those saved for the month, with a blank row added for each room type and product
        /// of the rate that has none yet (CheckForEmptyRates).
        /// </summary>
        public static async Task<SdhMonthRatesModel> LoadMonthRates(int pRateNameID, int pMonth, int pYear)
        {
            SdhMonthRatesModel monthRates = await Load(pRateNameID, pMonth, pYear);
            CheckForEmptyRates(ref monthRates, pRateNameID, pMonth, pYear);
            return monthRates;
        }
    }
}
