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
        /// Fetches the month rates a request names (rate, month, year) from the venue's month rates.
        /// </summary>
        private static class iGetMonthRates
        {
            public static List<SdhMonthRatesModel.kRateVals> getMonthRates(SdhMonthRatesModel.kMonthRates pMonthRates)
            {
                if (pMonthRates == null || pMonthRates.RateNameID <= 0)
                {
                    return new List<SdhMonthRatesModel.kRateVals>();
                }
                SdhMonthRatesModel rates = Load(pMonthRates.RateNameID, pMonthRates.Month, pMonthRates.Year).Result;
                return rates?.mRateVals ?? new List<SdhMonthRatesModel.kRateVals>();
            }
        }

        /// <summary>
        /// Saves a month's rates as the rate wizard holds them: the linked rate's extras (<paramref name="pIsLinkedExtras"/>: its product rows),
        /// or, when <paramref name="pHasRoomTypesAndProducts"/>, both the room types' rows and the products' rows of a rate that is no package
        /// (each kind replaces its own rows), else the kind <paramref name="pIsAccom"/> names (room types) or the products.
        /// </summary>
        public static async Task<SdhMonthRatesModel> Save(SdhMonthRatesModel pModel, bool pIsAccom, bool pHasRoomTypesAndProducts = false, bool pApplyToChilren = false, bool pIsLinkedExtras = false)
        {
            if (pIsLinkedExtras)
            {
                return await Save(pModel, pIsAccom, -1, true, false, pApplyToChilren);
            }

            if (!pHasRoomTypesAndProducts || pModel.mRateVals == null || pModel.mRateVals.Count == 0 || pModel.mRateVals[0].mIsPackage)
            {
                return await Save(pModel, pIsAccom, -1, false, false, pApplyToChilren);
            }

            pModel = await Save(pModel, true, -1, false, false, pApplyToChilren);
            if (!pModel.Saved)
            {
                return pModel;
            }
            return await Save(pModel, false, -1, false, false, pApplyToChilren);
        }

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

        /// <summary>
        /// Whether a package's extra may be charged with the product booked: the rate's ChargeExtrasOn setting
        /// (ChargePackageExtrasOn) says with accommodation, with conference rooms or with both. Rates that are not
        /// packages charge their extras with every product.
        /// </summary>
        public static bool MayChargePackageExtra(int pProductID, int pChargeExtrasOn, bool pIsPackage)
        {
            if (!pIsPackage)
                return true;

            switch ((ChargePackageExtrasOn)pChargeExtrasOn)
            {
                case ChargePackageExtrasOn.Accommodation:
                    return !SdhProduct.IsConferenceRoom(pProductID);
                case ChargePackageExtrasOn.Conference:
                    return SdhProduct.IsConferenceRoom(pProductID);
                default:
                    return true;
            }
        }

        /// <summary>
        /// A linked rate (SdRateNames.ParentRateNameID) with no month rates for the month takes them from its master
        /// rate: the master's rates of that month (and those after it) are applied to its linked rates.
        /// </summary>
        public static async Task CheckMasterRates(int pRateNameID, int pYear, int pMonth)
        {
            int parentRateNameID = -1;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT ParentRateNameID FROM SdRateNames WITH (NOLOCK) WHERE RateNameID=" + pRateNameID);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                        parentRateNameID = await DB.SQLGetId(SQLdta, 0);
                }
            }

            if (parentRateNameID <= 0 || parentRateNameID == pRateNameID)
                return;

            SdhMonthRatesModel parentRate = await Load(parentRateNameID, pMonth, pYear);
            if (parentRate == null || parentRate.mRateVals == null || parentRate.mRateVals.Count <= 0)
                return;

            bool isAccom = parentRate.mRateVals.Exists(rv => !SdhProduct.IsConferenceRoom(rv.mProductID));
            await RoomRateWizard.ApplyParentToChildren(parentRate, isAccom, null, new DateTime(pYear, pMonth, 1));
        }
    }
}
