/*
 * Answers, for each kind of line being loaded (product, levy, payment, expense), whether
 * mTransactions already holds a transaction it should be merged with. Each check scans the list
 * and returns true on the first match. Each kind has thin overloads that fill in defaults and
 * delegate to one full method. A missing date becomes SqlDateTime.MinValue.Value, which the full
 * method treats as "any date", and inclAmount decides whether the unit price must also match.
 * Every match needs the same account and contact, the same reservation or, on conference paths,
 * mConference.ConfResID, and, when the relevant SummarisePackages setting is on, the same package.
 * Product and levy checks await tranOriginallyFromConf to choose the conference or reservation
 * path, while payment and expense checks use mConference.IsConference and never match outside a
 * conference; product IDs go through compareProductIDs, which can widen a match to whole product
 * types.
 */
using System;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;


namespace BelraBex
{
    public partial class ConfTransactionLayout
	{
		#region SetupLoadFunctions

        /// <summary>
        /// This function determines if a product exists in the mTransactions array.
        /// </summary>
        private async Task<bool> productExist(int productID, int packageID, int reservationID, int accountID, int contactID, decimal amount, int pOriginalReservationID, bool pIsQuote)
        {
            // Passing SqlDateTime.MinValue.Value as the date makes the full overload skip the date
            // test, and inclAmount is true, so the unit price must still match amount.
            return await productExist(productID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID, contactID, amount, true, pOriginalReservationID, pIsQuote);
        }
        private async Task<bool> productExist(int productID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount, int pOriginalReservationID, bool pIsQuote)
        {
            // Keeps pDate, so a match must also fall on the same calendar day, and the unit price
            // must still match amount.
            return await productExist(productID, packageID, pDate, reservationID, accountID, contactID, amount, true, pOriginalReservationID, pIsQuote);
        }
        /// <summary>
        /// Full product check. It returns true on the first transaction that passes every test of
        /// the chosen branch, and false when none does, including when mTransactions is empty. The
        /// branch is chosen by whether pDate is set, whether the conference path applies, and
        /// inclAmount.
        /// </summary>
        private async Task<bool> productExist(int productID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount, bool inclAmount, int pOriginalReservationID, bool pIsQuote)
        {
            // Awaited once before the loop, so the same answer decides the conference or
            // reservation path for every transaction; it is the only await here, so the scan
            // itself runs synchronously.
            bool firstload_tran = await tranOriginallyFromConf(pOriginalReservationID, pIsQuote);
            // With SummarisePOSTrans on, any transaction that hasPosTab reports as having a POS
            // tab is skipped, so it can never be the match returned.
            foreach (sTransDispInfo pTransaction in mTransactions)
            {
                //check if summarising pos, otherwise it will split on pos transactions
                if (GarletorCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans && hasPosTab(pTransaction))
                    continue;

                // Any pDate at or below the SqlDateTime minimum means no date was given, and the
                // tests in this branch ignore mDateEffective entirely.
                if (pDate <= SqlDateTime.MinValue.Value)
                { //if loaded from a confirmed conference only check existing Accom, but if invoicing from a reservation to check for the same dates as well
                    // The conference path needs both a positive ConfResID and a true
                    // firstload_tran. On it, the transaction's reservation is compared with
                    // mConference.ConfResID rather than with the reservationID argument.
                    if (mConference.ConfResID > 0 & firstload_tran) //if Conference
                    {
                        if (inclAmount)
                        {
                            // The negated package test reduces to this: with ConfSummarisePackages
                            // off it is always true, so the package is ignored; with it on, it is
                            // true only when mPackageID equals packageID. For example, with the
                            // setting on, transaction package 5 and requested package 7, p != pk
                            // is true, so the inner expression is true, its negation is false, and
                            // there is no match.
                            if (compareProductIDs(pTransaction.mProductID, productID) && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || pTransaction.mPackageID != packageID)))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)))
                                return true;
                        }
                        else
                        {
                            // Same test as the amount branch but without the unit price
                            // comparison, used when inclAmount is false.
                            if (compareProductIDs(pTransaction.mProductID, productID) && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || pTransaction.mPackageID != packageID)))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID))
                                return true;
                        }
                    }
                    else //if Reservation
                    {
                        // On the reservation path the transaction must belong to the reservationID
                        // passed in, and package matching follows AccomSummarisePackages instead
                        // of the conference setting.
                        if (inclAmount)
                        {
                            // Unit prices are compared only after both sides go through
                            // removeExtraDecimals, so equality is judged on its results and not on
                            // the raw decimals.
                            if (compareProductIDs(pTransaction.mProductID, productID) && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == reservationID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)))
                                return true;
                        }
                        else
                        {
                            if (compareProductIDs(pTransaction.mProductID, productID) && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == reservationID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID))
                                return true;
                        }
                    }
                }
                else
                {
                    // The dated branch uses the same conference/reservation split as above, plus a
                    // same-day test on mDateEffective.
                    if (mConference.ConfResID > 0 & firstload_tran) //if Conference
                    {
                        if (inclAmount)
                        {
                            // Only the date part of mDateEffective and pDate is compared. A
                            // transaction effective at 14:30 matches a pDate at 00:00 on the same
                            // day, but not a pDate on the next day.
                            if (compareProductIDs(pTransaction.mProductID, productID) && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)) && pTransaction.mDateEffective.Date == pDate.Date)
                                return true;
                        }
                        else
                        {
                            if (compareProductIDs(pTransaction.mProductID, productID) && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID) && pTransaction.mDateEffective.Date == pDate.Date)
                                return true;
                        }
                    }
                    else //if Reservation (but might be a conference!)
                    {
                        // This path is taken whenever ConfResID is not positive or firstload_tran
                        // is false. A conference can land here too, and it is then matched by
                        // reservationID under AccomSummarisePackages.
                        if (inclAmount)
                        {
                            if (compareProductIDs(pTransaction.mProductID, productID) && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == reservationID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)) && pTransaction.mDateEffective.Date == pDate.Date)
                                return true;
                        }
                        else
                        {
                            if (compareProductIDs(pTransaction.mProductID, productID) && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == reservationID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID) && pTransaction.mDateEffective.Date == pDate.Date)
                                return true;
                        }
                    }
                }
            }
            // Reached only when no transaction matched or mTransactions is empty.
            return false;
        }

        /// <summary>
        /// Decides whether two product IDs count as the same line. productExist passes the
        /// transaction's mProductID first, so the type lookup below is made on the existing
        /// transaction's product. Outside the CustomProductTypes view the two IDs must simply be
        /// equal.
        /// </summary>
        private bool compareProductIDs(int productID, int transProductID)
        {
            if (mTransView == TransactionViewConsts.CustomProductTypes)
            {
                // The type of the first argument picks which venue setting applies.
                // Non-accommodation types use NonAccomSummariseBy; the rest use ConfSummariseBy
                // when IsTypeConference holds for the type, and AccomSummariseBy otherwise.
                int pdtTypeID = SdhProduct.GetProductTypeID(productID);
                if (!SdhProductType.IsTypeNonAccommodation(pdtTypeID))
                {
                    if (SdhProduct.IsTypeConference(pdtTypeID))
                    {
                        // Summarising by LorritraDefinedProductType or ProfitProductType widens
                        // the match to any product of the same type ID, so two different products
                        // that both have type 3 compare equal here.
                        if (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummariseBy == (int)eBudgetItemDisplayAs.LorritraDefinedProductType || GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummariseBy == (int)eBudgetItemDisplayAs.ProfitProductType)
                        {
                            if (pdtTypeID == SdhProduct.GetProductTypeID(transProductID))
                                return true;
                        }
                        else if (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummariseBy == (int)eBudgetItemDisplayAs.ProductName)
                        {
                            // ProductName and any other setting both fall back to exact ID
                            // equality, so only the two type-based settings loosen the match.
                            if (productID == transProductID)
                                return true;
                        }
                        else if (productID == transProductID)
                            return true;
                    }
                    else
                    {
                        // Same three-way choice as the conference block, driven by
                        // AccomSummariseBy.
                        if (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummariseBy == (int)eBudgetItemDisplayAs.LorritraDefinedProductType || GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummariseBy == (int)eBudgetItemDisplayAs.ProfitProductType)
                        {
                            if (pdtTypeID == SdhProduct.GetProductTypeID(transProductID))
                                return true;
                        }
                        else if (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummariseBy == (int)eBudgetItemDisplayAs.ProductName)
                        {
                            if (productID == transProductID)
                                return true;
                        }
                        else if (productID == transProductID)
                            return true;
                    }
                } else {
                    // Non-accommodation products follow NonAccomSummariseBy with the same rule:
                    // type-based settings compare type IDs, and anything else needs equal product
                    // IDs.
                    if (GarletorCache.ActiveVenue.ConfInvoiceSetup.NonAccomSummariseBy == (int)eBudgetItemDisplayAs.LorritraDefinedProductType || GarletorCache.ActiveVenue.ConfInvoiceSetup.NonAccomSummariseBy == (int)eBudgetItemDisplayAs.ProfitProductType) {
                        if (pdtTypeID == SdhProduct.GetProductTypeID(transProductID))
                            return true;
                    } else if (GarletorCache.ActiveVenue.ConfInvoiceSetup.NonAccomSummariseBy == (int)eBudgetItemDisplayAs.ProductName) {
                        if (productID == transProductID)
                            return true;
                    } else if (productID == transProductID)
                        return true;
                }
            } else if (productID == transProductID)
                return true;

            // Reached whenever the type or ID comparison of the chosen branch fails.
            return false;
        }

        private async Task<bool> levyExist(int levyID, int packageID, int reservationID, int accountID, int contactID, int pOriginalReservationID, bool pIsQuote)
        {
            // Undated check with amount 0 and inclAmount false, so only the levy, package,
            // reservation, account and contact are compared.
            return await levyExist(levyID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID, contactID, 0, false, pOriginalReservationID, pIsQuote);
        }
        private async Task<bool> levyExist(int levyID, int packageID, int reservationID, int accountID, int contactID, decimal amount, int pOriginalReservationID, bool pIsQuote)
        {
            // Undated check that also requires the unit price to match amount.
            return await levyExist(levyID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID, contactID, amount, true, pOriginalReservationID, pIsQuote);
        }
        private async Task<bool> levyExist(int levyID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount, int pOriginalReservationID, bool pIsQuote)
        {
            // Dated check: the unit price must match and mDateEffective must fall on the same day
            // as pDate.
            return await levyExist(levyID, packageID, pDate, reservationID, accountID, contactID, amount, true, pOriginalReservationID, pIsQuote);
        }
        /// <summary>
        /// Full levy check. It mirrors the product version, but it compares mLevyID directly
        /// instead of using compareProductIDs, never skips POS transactions, and picks the
        /// conference path on firstload_tran alone.
        /// </summary>
        private async Task<bool> levyExist(int levyID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount, bool inclAmount, int pOriginalReservationID, bool pIsQuote)
        {
            // Awaited once, and its result alone selects the conference path for every transaction
            // in the scan.
            bool firstload_tran = await tranOriginallyFromConf(pOriginalReservationID, pIsQuote);
            foreach (sTransDispInfo pTransaction in mTransactions)
            {
                if (pDate <= SqlDateTime.MinValue.Value)
                { //if loaded from a confirmed conference only check existing Accom, but if invoicing from a reservation to check for the same dates as well

                    // Unlike productExist there is no ConfResID > 0 test, so a true firstload_tran
                    // compares mReservationID with mConference.ConfResID whatever its value.
                    if (firstload_tran) //if Conference
                    {
                        if (inclAmount)
                        {
                            // Same package rule as for products: with ConfSummarisePackages off
                            // the package is ignored, and with it on mPackageID must equal
                            // packageID.
                            if (pTransaction.mLevyID == levyID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)))
                                return true;
                        }
                        else
                        {
                            if (pTransaction.mLevyID == levyID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID))
                                return true;
                        }
                    }
                    else //if Reservation
                    {
                        // The reservation path matches the reservationID argument and uses
                        // AccomSummarisePackages.
                        if (inclAmount)
                        {
                            if (pTransaction.mLevyID == levyID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == reservationID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)))
                                return true;
                        }
                        else
                        {
                            if (pTransaction.mLevyID == levyID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == reservationID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID))
                                return true;
                        }
                    }
                }
                else
                {
                    if (firstload_tran) //if Conference
                    {
                        if (inclAmount)
                        {
                            // The date test uses only the day part of mDateEffective, as for
                            // products.
                            if (pTransaction.mLevyID == levyID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)) && pTransaction.mDateEffective.Date == pDate.Date)
                                return true;
                        }
                        else
                        {
                            if (pTransaction.mLevyID == levyID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID) && pTransaction.mDateEffective.Date == pDate.Date)
                                return true;
                        }
                    }
                    else //if Reservation (but might be a conference!)
                    {
                        if (inclAmount)
                        {
                            if (pTransaction.mLevyID == levyID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == reservationID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)) && pTransaction.mDateEffective.Date == pDate.Date)
                                return true;
                        }
                        else
                        {
                            if (pTransaction.mLevyID == levyID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == reservationID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID) && pTransaction.mDateEffective.Date == pDate.Date)
                                return true;
                        }
                    }
                }
            }
            // False when no levy transaction matched or mTransactions is empty.
            return false;
        }

        /// <summary>
        /// Undated payment check that ignores amount. Unlike the product and levy checks, payment
        /// checks are synchronous and do not consult tranOriginallyFromConf.
        /// </summary>
        private bool paymentExist(int paymentID, int packageID, int reservationID, int accountID, int contactID)
        {
            return paymentExist(paymentID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID, contactID, 0, false);
        }
        private bool paymentExist(int paymentID, int packageID, int reservationID, int accountID, int contactID, decimal amount)
        {
            return paymentExist(paymentID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID, contactID, amount, true);
        }
        private bool paymentExist(int paymentID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount)
        {
            return paymentExist(paymentID, packageID, pDate, reservationID, accountID, contactID, amount, true);
        }
        /// <summary>
        /// Full payment check. Every test compares mReservationID with mConference.ConfResID. When
        /// IsConference is false, both branches end without a match, so the method returns false.
        /// </summary>
        private bool paymentExist(int paymentID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount, bool inclAmount)
        {
            foreach (sTransDispInfo pTransaction in mTransactions)
            {
                if (pDate <= SqlDateTime.MinValue.Value)
                { //if loaded from a confirmed conference only check existing Accom, but if invoicing from a reservation to check for the same dates as well
                    // For a non-conference every transaction is skipped, so the undated check
                    // returns false.
                    if (!mConference.IsConference)
                        continue;
                    if (inclAmount)
                    {
                        // Payment type, package (under ConfSummarisePackages), conference
                        // reservation, account and contact must match. When inclAmount is true,
                        // the unit price must also match after removeExtraDecimals.
                        if (pTransaction.mPaymentTypeID == paymentID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)))
                            return true;
                    }
                    else
                    {
                        if (pTransaction.mPaymentTypeID == paymentID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID))
                            return true;
                    }
                }
                else
                {
                    // Dated payments have no else branch, so outside a conference the loop body
                    // does nothing.
                    if (mConference.IsConference)  //if Conference
                    {
                        if (inclAmount)
                        {
                            // Payments are matched on the day of mBankDate rather than
                            // mDateEffective. A bank date at 09:00 matches a pDate at midnight on
                            // the same day.
                            if (pTransaction.mPaymentTypeID == paymentID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)) && pTransaction.mBankDate.Date == pDate.Date)
                                return true;
                        }
                        else
                        {
                            if (pTransaction.mPaymentTypeID == paymentID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID) && pTransaction.mBankDate.Date == pDate.Date)
                                return true;
                        }
                    }
                }
            }
            // False when nothing matched, when mTransactions is empty, or whenever IsConference is
            // false.
            return false;
        }

        /// <summary>
        /// Undated expense check that ignores amount. The expense overloads follow the same pattern
        /// as the payment ones.
        /// </summary>
        private bool expenseExist(int expenseID, int packageID, int reservationID, int accountID, int contactID)
        {
            return expenseExist(expenseID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID, contactID, 0, false);
        }
        private bool expenseExist(int expenseID, int packageID, int reservationID, int accountID, int contactID, decimal amount)
        {
            return expenseExist(expenseID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID, contactID, amount, true);
        }
        private bool expenseExist(int expenseID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount)
        {
            return expenseExist(expenseID, packageID, pDate, reservationID, accountID, contactID, amount, true);
        }
        /// <summary>
        /// Full expense check with the same structure as paymentExist: it works only for a
        /// conference, compares against mConference.ConfResID, and uses mExpenseTypeID as the key.
        /// </summary>
        private bool expenseExist(int expenseID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount, bool inclAmount)
        {
            foreach (sTransDispInfo pTransaction in mTransactions)
            {
                if (pDate <= SqlDateTime.MinValue.Value)
                { //if loaded from a confirmed conference only check existing Accom, but if invoicing from a reservation to check for the same dates as well
                    // For a non-conference every transaction is skipped, so the result is false.
                    if (!mConference.IsConference)
                        continue;
                    if (inclAmount)
                    {
                        if (pTransaction.mExpenseTypeID == expenseID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)))
                            return true;
                    }
                    else
                    {
                        if (pTransaction.mExpenseTypeID == expenseID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID))
                            return true;
                    }
                }
                else
                {
                    if (mConference.IsConference)   //if Conference
                    {
                        if (inclAmount)
                        {
                            // Expenses use the day of mDateCapture for the dated test, not
                            // mDateEffective or mBankDate.
                            if (pTransaction.mExpenseTypeID == expenseID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID && removeExtraDecimals(pTransaction.mUnitPrice) == removeExtraDecimals(amount)) && pTransaction.mDateCapture.Date == pDate.Date)
                                return true;
                        }
                        else
                        {
                            if (pTransaction.mExpenseTypeID == expenseID && !(GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && (!GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages || (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfSummarisePackages && pTransaction.mPackageID != packageID))) && (pTransaction.mReservationID == mConference.ConfResID && pTransaction.mAccountID == accountID && pTransaction.mContactID == contactID) && pTransaction.mDateCapture.Date == pDate.Date)
                                return true;
                        }
                    }
                }
            }
            // Reached when no expense transaction matched, when mTransactions is empty, or when
            // mConference.IsConference is false.
            return false;
        }
		#endregion SetupLoadFunctions
	}
}
