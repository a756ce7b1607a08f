using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// Whether a product is charged on the night of arrival: a product in a meal category that is not charged on arrival
        /// (GarletorMealCategory.ChargeOnArrival off, e.g. breakfast) falls on the next morning; every other product on the night itself.
        /// </summary>
        public static async Task<bool> IsChargedOnArrival(int pProductID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var mealCategory = await GarletorMealCategory.GetMealCategory(pProductID, DB, pDBTran);
            return mealCategory == null || mealCategory.ChargeOnArrival;
        }
    }
}
