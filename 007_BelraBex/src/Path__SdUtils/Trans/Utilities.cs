/*
 * Computes the tax contained in tax-inclusive amounts, and reassigns transactions to accounts,
 * folios or products. The CalcTax overloads funnel into one that reads the tax's rate and
 * long-stay rule and may switch to the long-stay rate for accommodation or package lines. It
 * extracts tax from the recommended retail price total instead of the charged amount when that
 * total is larger. UpdateAccountID and UpdateReservationID change the model and hand it to
 * EditTransaction with a description of the change. AllocateAccommodation loads each unallocated
 * transaction on a reservation and edits it onto a given product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
//using DatabaseHandlers.Constants;
using DatabaseHandlers.DatabaseInterface;

using System.Data.Common;
using Infrastructure.Common.Models;
using Logging;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// CalcTax
        /// </summary>
        /// <param name="pAmount">Amount Charged</param>
        /// <param name="pTaxID">Tax ID</param>
        /// <param name="pRateNameID">Rate ID</param>
        /// <param name="pIsLongStay">Whether or not tax is calculated for a Long Stay</param>
        /// <param name="pTaxLabel">Tax Label</param>
        /// <returns>TAX</returns>
        public static decimal CalcTax(decimal pAmount, int pTaxID, int pRateNameID, out bool pIsLongStay,
            ref string pTaxLabel, Int16 pQuantity)
        {
            // Passes product -1, so neither the long-stay rule nor the RRP ever applies, and uses
            // the current date for both arrival and departure.
            return CalcTax(pAmount, pTaxID, -1, pRateNameID, Methods.GetCurrentDate(), Methods.GetCurrentDate(),
                out pIsLongStay, false, ref pTaxLabel, pQuantity);
        }

        /// <summary>
        /// CalcTax
        /// </summary>
        /// <param name="pAmount">Amount Charged</param>
        /// <param name="pTaxID">Tax ID</param>
        /// <param name="pProductID">Product ID</param>
        /// <param name="pRateNameID">Rate ID</param>
        /// <param name="pDateEffective">Effective Date</param>
        /// <param name="pIsLongStay">Whether or not tax is calculated for a Long Stay</param>
        /// <param name="pTaxLabel">Tax Label</param>
        /// <param name="pDB">Database Connection Object</param>
        /// <param name="pDBTran">Database Transaction Object</param>
        /// <returns>TAX</returns>
        public static decimal CalcTax(decimal pAmount, int pTaxID, int pProductID, int pRateNameID,
            DateTime pDateEffective, out bool pIsLongStay, ref string pTaxLabel, Int16 pQuantity,
            IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Used as-is for non-accommodation products: a zero-length stay with no forced
            // long-stay rule.
            var mDateArrival = Methods.GetCurrentDate();
            var mDateDeparture = Methods.GetCurrentDate();
            var mForceLongStayRule = false;
            if (pProductID > 0 && SdhProduct.IsAccommodation(pProductID))
            {
                SdhReservation.GetArrivalDepartureDate(pProductID, pDateEffective, -1, out mDateArrival,
                    out mDateDeparture, DB, pDBTran);
                // .Result blocks the calling thread until the lookup completes, because this
                // overload is synchronous.
                mForceLongStayRule = SdhReservation.getForceLongStayRule(pProductID, pDateEffective, DB, pDBTran).Result;
            }

            return CalcTax(pAmount, pTaxID, pProductID, pRateNameID, mDateArrival, mDateDeparture, out pIsLongStay,
                mForceLongStayRule, ref pTaxLabel, pQuantity);
        }

        public static decimal CalcTax(decimal pAmount, int pTaxID, int pProductID, int pRateNameID,
            DateTime pDateArrival, DateTime pDateDeparture, out bool pIsLongStay, bool pForceLongStayRule,
            ref string pTaxLabel,
            Int16 pQuantity, bool pNoLongStay = false)
        {
            // The out flag must be set on every path; it becomes true only when the long-stay rate
            // is chosen.
            pIsLongStay = false;
            Decimal mRVal = 0;

            var mTaxInfo = SdhTaxes.GetTaxInfo(pTaxID);
            decimal mTaxPerc = (decimal) mTaxInfo.mPercentage;
            // Quantity times the product's RRP, for example 3 × 20 = 60. It is 0 when the product
            // is not cached or the ID is not positive.
            decimal mMarked = (decimal) pQuantity * GetRRPAmount(pProductID);

            // When ESDDeviceID equals 2 and the charged amount differs from a positive RRP total,
            // the label becomes TaxLabels.B. Otherwise the caller's label is kept.
            if (SdlCache.Interfaces.ESDDeviceID == 2 && mMarked > 0 && pAmount > 0 && pAmount != mMarked)
            {
                pTaxLabel = Infrastructure.Common.Enums.TaxLabels.B.ToString();
            }

            // A zero amount yields zero tax and skips the rule checks, although the label change
            // above may already have happened.
            if (pAmount != 0)
            {
                if (mTaxInfo.mRuleActive)
                {
                    if (pProductID > 0 && pNoLongStay == false)
                    {
                        // Stay length is the whole days between arrival and departure, so a 15-day
                        // gap passes a rule of 14 days. A forced rule skips the length test.
                        if (pForceLongStayRule ||
                            (pDateDeparture - pDateArrival).Days > mTaxInfo.mRuleDays)
                        {
                            // Accommodation qualifies as soon as the stay test passes. A
                            // non-accommodation line qualifies only when the rule includes
                            // packages and the rate name is a package.
                            if (SdhProduct.IsAccommodation(pProductID))
                            {
                                pIsLongStay = true;
                                mTaxPerc = (decimal) mTaxInfo.mRulePercentage;
                            }
                            else if (mTaxInfo.mRuleInclPackages && SdhProduct.IsNonAccommodation(pProductID) &&
                                     SdhRateName.IsPackage(pRateNameID))
                            {
                                pIsLongStay = true;
                                mTaxPerc = (decimal) mTaxInfo.mRulePercentage;
                            }
                        }
                    }
                }

                // The RRP total is taxed instead of the charged amount only when it is larger.
                // Charged 50 with an RRP total of 60 at 15% gives 60 × 15 / 115, about 7.83.
                mRVal = CalcTax(pProductID > 0 && mMarked > 0 && mMarked > pAmount ? mMarked : pAmount,
                    mTaxPerc);
            }

            return mRVal;
        }

        public static decimal CalcTax(decimal pAmount, decimal pPercentage)
        {
            // Extracts the tax contained in a tax-inclusive amount: 115 at 15% gives 115 × 15 /
            // 115 = 15. pPercentage must not be -100, which makes the divisor zero.
            return (pAmount * pPercentage / (100 + pPercentage));
        }

        /// <summary>
        /// Linear scan of the cached products. It returns the first match's RRP, or 0 when nothing
        /// matches or the ID is not positive.
        /// </summary>
        private static decimal GetRRPAmount(int pProdID)
        {
            Decimal mRRPAmt = 0;
            if (pProdID > 0)
            {
                List<SdhProductModel> mList = SdlCache.Products;
                for (int x = 0; x <= mList.Count() - 1; x++)
                {
                    if (mList[x].ProductID == pProdID)
                    {
                        mRRPAmt = mList[x].RRP;
                        break;
                    }
                }
            }

            return mRRPAmt;
        }

        
        public static async Task<SdhTransactionModel> UpdateAccountID(SdhTransactionModel pModel, int pAccountID,
            int pActiveUserID)
        {
            // Defaults to updating stock and including levies.
            return await UpdateAccountID(pModel, pAccountID, pActiveUserID, true, false);
        }

        public static async Task<SdhTransactionModel> UpdateAccountID(SdhTransactionModel pModel, int pAccountID,
            int pActiveUserID, bool pUpdateStock, bool pExcludeLevies, int pOriginator_UserID = -1)
        {
            // Assigning an account clears the cash-sale flag. Originator_UserID is overwritten
            // even when left at -1.
            pModel.IsCashSale = false;
            pModel.AccountID = pAccountID;
            pModel.Originator_UserID = pOriginator_UserID;
            // The account name is looked up before the edit runs and is embedded in the change
            // description.
            return await EditTransaction(pModel,
                "Account changed to " + await GarletorAccount.GetName(pAccountID, null
                    , null
                ), pActiveUserID, pUpdateStock, pExcludeLevies);
        }

        public static async Task<SdhTransactionModel> UpdateReservationID(SdhTransactionModel pModel, int pResID,
            int pContactID, int pActiveUserID)
        {
            // Moving to a folio also clears the cash-sale flag; the reservation ID appears in the
            // description.
            pModel.IsCashSale = false;
            pModel.ReservationID = pResID;
            pModel.ContactID = pContactID;
            return await EditTransaction(pModel,
                "Folio changed to " + pResID.ToString(), pActiveUserID, null
                , null
            );
        }

        /// <summary>
        /// AllocateAccommodation
        /// </summary>
        public static async Task<bool> AllocateAccommodation(int pReservationID, int pProductID, int pActiveUserID)
        {
            // A non-positive reservation ID returns false without querying.
            if (pReservationID <= 0)
                return false;

            Dictionary<int, string> mTransactions = new Dictionary<int, string>();
            // Selects non-cancelled rows booked to the unallocated product on this reservation, or
            // transferred away from it. The target product's description comes back as the second
            // column, to be used as comments.
            string mSQLQuery =
                "SELECT TransactionID,(SELECT SdlProducts.Description FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID=" +
                pProductID.ToString() +
                ") FROM SdTransactions WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND ((ReservationID=" +
                pReservationID.ToString() +
                " AND TransferedFrom_ReservationID IS NULL) OR TransferedFrom_ReservationID=" +
                pReservationID.ToString() + ") AND ProductID=" +
                ((int) Infrastructure.Common.Enums.ProductConsts.Unallocated).ToString();

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(mSQLQuery);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int mTransactionId = await DB.SQLGetId(SQLdta, 0);
                            string mComments = await DB.SQLGetString(SQLdta, 1);
                            // All IDs are collected first and the reader is closed before any
                            // edit, so no EditTransaction call runs while the reader is open.
                            mTransactions.Add(mTransactionId, mComments);
                        }
                    }
                }

                foreach (KeyValuePair<int, string> mTran in mTransactions)
                {
                    int mTranID = mTran.Key;
                    string mComments = mTran.Value;

                    // Reloads the full model; a row that no longer loads is skipped.
                    var mExistingTran = await Load(mTranID);
                    if (mExistingTran != null)
                    {
                        // Comments are replaced by the target product's description.
                        mExistingTran.Comments = mComments;
                        mExistingTran.ProductID = pProductID;
                        mExistingTran = await EditTransaction(mExistingTran, "Removed from calendar",
                            pActiveUserID);
                    }
                }
            }
            catch (System.Exception Ex)
            {
                // Edits completed before a failure stay in place; the original exception is kept
                // as inner exception.
                throw new System.Exception("Could not allocate transactions", Ex);
            }

            return true;
        }
    }
}
