using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>
        /// The rate type (unit, per person …) that the rate <paramref name="pRateNameID"/> sets for the product's type in the month of <paramref name="pEffectiveDate"/>.
        /// </summary>
        public static async Task<RateTypeConsts> GetRateType(int pProductID, int pRateNameID, DateTime pEffectiveDate)
        {
            return await GetRateType(pEffectiveDate, pRateNameID, SdhProduct.GetProductTypeID(pProductID), -1);
        }

        /// <summary>
        /// Whether the rate <paramref name="pRateNameID"/> has month rates for the products (by product or by its type) in the month of <paramref name="pDate"/>:
        /// every product, or with <paramref name="pAnyExists"/> at least one. <paramref name="pMessage"/> names the rate when it has none.
        /// </summary>
        public static bool productExist(List<int> pProdIDs, int pRateNameID, bool pAnyExists, out string pMessage, DateTime pDate)
        {
            pMessage = string.Empty;
            // No rate, or the custom rate (RateNameID 1, priced on the reservation): nothing to look up
            if (pProdIDs == null || pProdIDs.Count == 0 || pRateNameID <= 1)
                return true;

            SdhMonthRatesModel rates = Load(pRateNameID, pDate.Month, pDate.Year).Result;
            List<SdhMonthRatesModel.kRateVals> vals = rates?.mRateVals ?? new List<SdhMonthRatesModel.kRateVals>();

            bool anyFound = false;
            bool allFound = true;
            foreach (int prodID in pProdIDs)
            {
                int prodTypeID = SdhProduct.GetProductTypeID(prodID);
                bool found = vals.Exists(V => V.mIsActive && V.mMonth == pDate.Month && V.mYear == pDate.Year
                    && ((V.mProductID > 0 && V.mProductID == prodID) || (V.mProductID <= 0 && V.mProductTypeID == prodTypeID)));
                anyFound |= found;
                allFound &= found;
            }

            if (pAnyExists ? anyFound : allFound)
                return true;

            pMessage = SdhRateName.GetRateName(pRateNameID);
            return false;
        }

        /// <summary>
        /// Deletes the month rates of the rate <paramref name="pRateNameID"/> for a product (<paramref name="pProductID"/> &gt; 0)
        /// or a product type (<paramref name="pProductTypeID"/> &gt; 0), all months.
        /// </summary>
        public static async Task<bool> RemoveMonthRates(int pProductID, int pProductTypeID, int pRateNameID, int pActiveUserID)
        {
            if (pRateNameID <= 0 || (pProductID <= 0 && pProductTypeID <= 0))
                return false;

            string sqlText = "DELETE FROM SdMonthRates WITH (ROWLOCK) WHERE RateNameID=@RateNameID"
                + (pProductID > 0 ? " AND ProductID=@ProductID" : " AND ProductID IS NULL AND ProductTypeID=@ProductTypeID");

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlText, null);
                DB.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
                if (pProductID > 0)
                    DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
                else
                    DB.AddParameter("@ProductTypeID", DbType.Int32, pProductTypeID, ParameterDirection.Input);
                await DB.ExecuteNonQuery();
            }
            return true;
        }
    }
}
