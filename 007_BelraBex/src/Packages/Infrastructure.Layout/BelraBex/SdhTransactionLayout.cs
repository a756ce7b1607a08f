/*
 * Builds the grouped display lines for an invoice or folio from a reservation's transactions, and
 * filters transaction lists down to one guest or one account before layout. The static
 * LegacyTransactionLayout builds a layout object and returns its Transactions. The static
 * FilterTransArray variants pick the transactions of one reservation for either a contact or an
 * account. The private helpers answer the questions the grouping asks: whether a product, date,
 * levy or payment already has a line in mTransactions that matches on reservation, account,
 * contact, package, unit price and effective date, whether two transactions share a POS tab or
 * receipt, and how much levy and levy tax hangs off a source transaction. Matching depends on
 * shared state: mRes decides between conference and ordinary reservation IDs, mTransView decides
 * whether products of one type may merge, and the active venue's summarise settings in SdlCache
 * decide whether packages and POS tabs split lines.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Web;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhTransactionLayout
    {
        /// <summary>
        /// Static entry point that returns only the Transactions of a new layout object, so callers
        /// get the finished display list without keeping the object. pDoSort, pIsQuote and
        /// pExcludeLevyFromPDFAmount go straight to the constructor, with defaults of true, false
        /// and false.
        /// </summary>
        public static List<sTransDispInfo>
            LegacyTransactionLayout(TransactionViewConsts pTransView, SdhReservationModel pRes,
                List<SdhTransactionModel> pTranArr, HTMLDocType pDocType, bool pDoSort = true,
                bool pIsQuote = false,
                bool pExcludeLevyFromPDFAmount = false)
        {
            return (new SdhTransactionLayout(pTransView, pRes, pTranArr, pDocType, pDoSort, pIsQuote,
                pExcludeLevyFromPDFAmount).Transactions);
        }

        /// <summary>
        /// Finds the transaction that pLevyTran was raised against, through its
        /// LevySource_TransactionID, and reports whether that source's product is
        /// non-accommodation. The first transaction in pTranArr with that ID decides the result.
        /// </summary>
        private bool levySouceTranIsNonAccom(List<SdhTransactionModel> pTranArr, SdhTransactionModel pLevyTran)
        {
            foreach (SdhTransactionModel tran in pTranArr)
            {
                // Only a source with a product ID above zero is classified, so a source without a
                // product gives false, and so does a source ID that is not in pTranArr.
                if (tran.ProductID > 0 && tran.TransactionID == pLevyTran.LevySource_TransactionID)
                {
                    return SdhProduct.IsNonAccommodation(tran.ProductID);
                }
            }

            return false;
        }

        /// <summary>
        /// Derives a unit price by dividing the line amount by its quantity, then passes it through
        /// removeExtraDecimals so it can be compared with stored unit prices trimmed the same way.
        /// For example, Amount 150.00 with Quantity 3 gives 50.00.
        /// </summary>
        private decimal getUnitPriceFromAmount(SdhTransactionModel pTran)
        {
            // Only a zero quantity is guarded, because it would divide by zero, and it gives 0. A
            // negative quantity still divides, so Amount -30.00 with Quantity -2 gives 15.00, the
            // same as the matching sale.
            decimal uPrice = pTran.Quantity != 0 ? pTran.Amount / pTran.Quantity : 0.0m;
            return removeExtraDecimals(uPrice);
        }

        /// <summary>
        /// A transaction counts as POS when it sits on a POS tab with an ID above zero or carries a
        /// non-empty receipt reference; either one alone is enough.
        /// </summary>
        private bool isPosTransaction(SdhTransactionModel pTran)
        {
            return (pTran.PosTabID > 0 || !string.IsNullOrEmpty(pTran.POSReceipt));
        }

        /// <summary>
        /// Two transactions belong together only when both are POS transactions and they share
        /// either the same positive tab ID or the same non-empty receipt. Either key is enough, so
        /// two lines on different tabs that carry one receipt still match.
        /// </summary>
        private bool matchingPOSTrans(SdhTransactionModel pTran1, SdhTransactionModel pTran2)
        {
            if (!isPosTransaction(pTran1) || !isPosTransaction(pTran2))
            {
                return false;
            }

            return (matchingPosTabID(pTran1, pTran2) || matchingPOSReceipt(pTran1, pTran2));
        }

        /// <summary>
        /// A tab ID of zero or below means no tab, so two untabbed transactions are not a match
        /// even though their IDs are equal.
        /// </summary>
        private bool matchingPosTabID(SdhTransactionModel pTran1, SdhTransactionModel pTran2)
        {
            if (pTran1.PosTabID <= 0 || pTran2.PosTabID <= 0)
            {
                return false;
            }

            return (pTran1.PosTabID == pTran2.PosTabID);
        }

        /// <summary>
        /// A null receipt and an empty receipt both mean no receipt, so two transactions without
        /// receipts never match. Otherwise this is an exact, case-sensitive string comparison.
        /// </summary>
        private bool matchingPOSReceipt(SdhTransactionModel pTran1, SdhTransactionModel pTran2)
        {
            if ((pTran1.POSReceipt == null || pTran1.POSReceipt == string.Empty) ||
                (pTran2.POSReceipt == null || pTran2.POSReceipt == string.Empty))
            {
                return false;
            }

            return (pTran1.POSReceipt == pTran2.POSReceipt);
        }

        /// <summary>
        /// Looks up the transaction with the given ID and reports whether its product is
        /// non-accommodation. Unlike levySouceTranIsNonAccom, it does not require a product ID
        /// above zero before it asks. An ID with no matching transaction gives false.
        /// </summary>
        private bool levyOnNonAccom(List<SdhTransactionModel> pTranArr, int pLevySource_TransactionID)
        {
            foreach (SdhTransactionModel tran in pTranArr)
            {
                if (tran.TransactionID == pLevySource_TransactionID)
                {
                    return SdhProduct.IsNonAccommodation(tran.ProductID);
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the Amount and Tax1 of every transaction whose levy source is pTranID onto the
        /// totals passed by ref. Nothing is reset here, so the caller must set the starting values
        /// and can add up across several calls. A null or empty list leaves both totals as they
        /// were. For example, levies of 10.00 (tax 1.00) and 5.00 (tax 0.50) on source 42 add 15.00
        /// and 1.50.
        /// </summary>
        private void getTotalLevies(int pTranID, List<SdhTransactionModel> pTranArr, ref decimal pTotLevies,
            ref decimal pLevyTaxes)
        {
            if (pTranArr == null || pTranArr.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < pTranArr.Count; i++)
            {
                if (pTranArr[i].LevySource_TransactionID == pTranID)
                {
                    pTotLevies += pTranArr[i].Amount;
                    pLevyTaxes += pTranArr[i].Tax1;
                }
            }
        }

        /// <summary>
        /// Collects the levies whose source transaction is in pTranArr and belongs to pAcc's
        /// reservation, account and contact. Levies are looked for in pAllTranArray and sources in
        /// pTranArr, so the levy itself does not have to pass the account filter. Each match adds
        /// its amount and Tax1 to the ref totals and appends its LevyID and transaction to the ref
        /// lists, which are only ever added to here. If a source appears twice in pTranArr, its
        /// levies are counted twice.
        /// </summary>
        private void getTotalLeviesForAcc(accInfo pAcc, List<SdhTransactionModel> pTranArr, ref decimal pTotLevies,
            ref decimal pLevyTaxes, List<SdhTransactionModel> pAllTranArray, ref List<int> pLevyIDs,
            ref List<SdhTransactionModel> pLevyTrans)
        {
            // With no source transactions there is nothing to attach levies to. pAllTranArray is
            // not checked, so it must not be null.
            if (pTranArr == null || pTranArr.Count <= 0)
            {
                return;
            }

            foreach (SdhTransactionModel tranLevy in pAllTranArray)
            {
                // Only transactions with a positive levy source are levies; all others are skipped
                // before the inner scan.
                if (tranLevy.LevySource_TransactionID > 0)
                {
                    for (int i = 0; i < pTranArr.Count; i++)
                    {
                        // The reservation test uses OriginalReservationID rather than
                        // ReservationID, and all four keys have to hold on the same source
                        // transaction.
                        if (pTranArr[i].OriginalReservationID == pAcc.ResID &&
                            pTranArr[i].AccountID == pAcc.AccountID &&
                            pTranArr[i].ContactID == pAcc.ContactID &&
                            pTranArr[i].TransactionID == tranLevy.LevySource_TransactionID)
                        {
                            pTotLevies += tranLevy.Amount;
                            pLevyTaxes += tranLevy.Tax1;
                            pLevyIDs.Add(tranLevy.LevyID);
                            pLevyTrans.Add(tranLevy);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums the amount and Tax1 of the levies in pTranArr that belong to pAcc and whose source
        /// transaction has an accommodation product. Here pTranArr holds the levies themselves.
        /// Each source's product comes from SdhTransaction.GetProductID, and its task result is
        /// waited on synchronously.
        /// </summary>
        private void getTotalLeviesForAccommProdOnly(accInfo pAcc, List<SdhTransactionModel> pTranArr,
            ref decimal pTotLevies, ref decimal pLevyTaxes)
        {
            if (pTranArr == null || pTranArr.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < pTranArr.Count; i++)
            {
                // The product lookup runs for every entry, before the source-ID test, so it is
                // also made for lines whose source ID is zero or below; the condition below then
                // discards those lines.
                int pRoomTranProdID = SdhTransaction.GetProductID(pTranArr[i].LevySource_TransactionID).Result;

                // The levy must have a source ID above zero, and that source's product must be
                // accommodation. The levy's own original reservation, account and contact must
                // also match pAcc.
                if (pTranArr[i].LevySource_TransactionID > 0 && SdhProduct.IsAccommodation(pRoomTranProdID) &&
                    pTranArr[i].OriginalReservationID == pAcc.ResID &&
                    pTranArr[i].AccountID == pAcc.AccountID && pTranArr[i].ContactID == pAcc.ContactID)
                {
                    pTotLevies += pTranArr[i].Amount;
                    pLevyTaxes += pTranArr[i].Tax1;
                }
            }
        }

        /// <summary>
        /// Decides whether pTran belongs to the reservation being laid out. When there is no
        /// current reservation, meaning its ID is zero or below, every transaction belongs. For an
        /// ordinary reservation, the transaction's ReservationID is compared with resID2 and not
        /// with mRes.ReservationID.
        /// </summary>
        private bool checkReservationID(SdhTransactionModel pTran, int resID2, bool pCheckGroup = false)
        {
            if (mRes.ReservationID <= 0)
            {
                return true;
            }

            // The group shortcut applies only when the caller asks for it and the reservation has
            // a group folio; the transaction itself is not looked at.
            if (pCheckGroup && mRes.GroupReservationFolio > 0)
            {
                return true;
            }

            // On a conference reservation, a transaction without a ConfResID goes to the else
            // branch and is matched against resID2 instead.
            if (mRes.IsConference && pTran.ConfResID > 0)
            {
                if (pTran.ConfResID == mRes.ConfResID)
                {
                    return true;
                }
            }
            else
            {
                if (pTran.ReservationID == resID2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Convenience overload that maps the guest flag to InvoiceType.Guest or
        /// InvoiceType.Account. pIgnoreIfReservation stays false, so transactions that are already
        /// invoiced are dropped.
        /// </summary>
        public static List<SdhTransactionModel> FilterTransArray(List<SdhTransactionModel> pOldArray, int pReservationID, bool pIsGuest, int pContactID, int pAccountID, bool pShowAccountInfo = false)
        {
            if (pIsGuest)
            {
                return (FilterTransArray(pOldArray, pReservationID, InvoiceType.Guest, pContactID, pAccountID, pShowAccountInfo));
            }

            return (FilterTransArray(pOldArray, pReservationID, InvoiceType.Account, pContactID, pAccountID, pShowAccountInfo));
        }

        /// <summary>
        /// Returns a new list with the transactions of pOldArray that belong to pReservationID and
        /// to the requested guest or account; each one is added through
        /// SdhTransaction.AddTranToTranArray. A null input gives an empty list rather than null. An
        /// invoice type that the switch does not list adds nothing.
        /// </summary>
        public static List<SdhTransactionModel> FilterTransArray(List<SdhTransactionModel> pOldArray, int pReservationID,
                InvoiceType pInvoiceType, int pContactID, int pAccountID, bool pShowAccountInfo = false,
                bool pIgnoreIfReservation = false)
        {
            List<SdhTransactionModel> NewArray = new List<SdhTransactionModel>();

            if (pOldArray == null)
            {
                return NewArray;
            }

            for (int i = 0; i < pOldArray.Count; i++)
            {
                // A transaction for another reservation is always skipped. An invoiced one is
                // skipped unless pIgnoreIfReservation is set. Because || short-circuits,
                // IsInvoiced is only asked about transactions of the right reservation.
                if (pOldArray[i].ReservationID != pReservationID ||
                    (SdhTransaction.IsInvoiced(pOldArray[i].TransactionID) && !pIgnoreIfReservation))
                {
                    continue;
                }

                // When an account is given and account info is shown, the filter switches to
                // account mode. Both inputs are fixed for the call, so the switch holds for every
                // transaction in the loop.
                if (pAccountID > 0 & pShowAccountInfo)
                {
                    pInvoiceType = InvoiceType.Account;
                }

                switch (pInvoiceType)
                {
                    case InvoiceType.Guest: //use tran if no account id and correct guest id
                    case InvoiceType.AccountGrouped:
                    case InvoiceType.ConsByGuest: //use tran if no account id and correct guest id
                        // Guest-style types keep only transactions with no account (AccountID zero
                        // or below) for the given contact, so a contact's transactions that carry
                        // an account are left out.
                        if (pOldArray[i].AccountID <= 0 && pOldArray[i].ContactID == pContactID)
                        {
                            SdhTransaction.AddTranToTranArray(pOldArray[i], ref NewArray);
                        }

                        break;

                    case InvoiceType.Account: //use tran only if correct account
                    case InvoiceType.AccountMulti: //use tran if account id is correct
                        // Account-style types ignore the contact and keep only transactions on
                        // exactly pAccountID. A pAccountID of zero or below therefore selects
                        // nothing.
                        if (pOldArray[i].AccountID > 0)
                        {
                            if (pOldArray[i].AccountID == pAccountID)
                            {
                                SdhTransaction.AddTranToTranArray(pOldArray[i], ref NewArray);
                            }
                        }

                        break;
                }
            }

            return NewArray;
        }

        /// <summary>
        /// Uses the same guest and account split as FilterTransArray, but scoped to one invoice. It
        /// keeps only the transactions that carry pInvoiceID, unless the invoice is cancelled, in
        /// which case every transaction of the reservation is considered. AccountGrouped is not
        /// handled here, so that type returns an empty list, and no account ID switches the mode to
        /// account.
        /// </summary>
        public static List<SdhTransactionModel> FilterTransArrayFoInvoice(List<SdhTransactionModel> pOldArray,
            int pReservationID,
            InvoiceType pInvoiceType, int pContactID, int pAccountID, int pInvoiceID,
            bool pInvIsCancelled)
        {
            List<SdhTransactionModel> NewArray = new List<SdhTransactionModel>();

            if (pOldArray == null)
            {
                return NewArray;
            }

            for (int i = 0; i < pOldArray.Count; i++)
            {
                // For example, with pInvIsCancelled false and pInvoiceID 12, a transaction on
                // invoice 15 is skipped. With pInvIsCancelled true, the invoice ID is not checked
                // at all.
                if (pOldArray[i].ReservationID != pReservationID ||
                    (!pInvIsCancelled && pOldArray[i].InvoiceID != pInvoiceID))
                {
                    continue;
                }

                switch (pInvoiceType)
                {
                    case InvoiceType.Guest: //use tran if no account id and correct guest id
                    case InvoiceType.ConsByGuest: //use tran if no account id and correct guest id
                        if (pOldArray[i].AccountID <= 0 && pOldArray[i].ContactID == pContactID)
                        {
                            SdhTransaction.AddTranToTranArray(pOldArray[i], ref NewArray);
                        }

                        break;

                    case InvoiceType.Account: //use tran only if correct account
                    case InvoiceType.AccountMulti: //use tran if account id is correct
                        if (pOldArray[i].AccountID > 0)
                        {
                            if (pOldArray[i].AccountID == pAccountID)
                            {
                                SdhTransaction.AddTranToTranArray(pOldArray[i], ref NewArray);
                            }
                        }

                        break;
                }
            }

            return NewArray;
        }

        /// <summary>
        /// Reports whether a transaction ID is already present. It searches pTransacts when a list
        /// is given, and otherwise the transactions held by every display line in mTransactions. An
        /// empty list searches nothing and returns false; it does not fall back to mTransactions.
        /// </summary>
        private bool transactionExist(int tranID, List<SdhTransactionModel> pTransacts = null)
        {
            if (pTransacts != null)
            {
                foreach (SdhTransactionModel tran in pTransacts)
                {
                    if (tran.TransactionID == tranID)
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Without a list, a transaction counts as existing as soon as it has been placed
                // on any display line.
                foreach (sTransDispInfo TInfo in mTransactions)
                {
                    foreach (SdhTransactionModel tran in TInfo.mTransacts)
                    {
                        if (tran.TransactionID == tranID)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Matches on product, package, reservation, account and contact only. The minimum SQL date
        /// turns off the date test, and inclAmount false turns off the unit-price test.
        /// </summary>
        private bool productExist(int productID, int packageID, int reservationID, int accountID, int contactID)
        {
            return productExist(productID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID,
                contactID, 0, false);
        }

        /// <summary>
        /// Adds the unit-price test but still ignores the date, because SqlDateTime.MinValue makes
        /// the full overload skip the effective-date comparison.
        /// </summary>
        private bool productExist(int productID, int packageID, int reservationID, int accountID, int contactID,
            decimal amount)
        {
            return productExist(productID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID,
                contactID,
                amount);
        }

        /// <summary>
        /// Forwards with the amount test switched on. Whether the date is compared depends on pDate
        /// being later than SqlDateTime.MinValue.
        /// </summary>
        private bool productExist(int productID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID,
            decimal amount)
        {
            return productExist(productID, packageID, pDate, reservationID, accountID, contactID,
                amount, true);
        }

        /// <summary>
        /// Returns true when an existing display line in mTransactions can take a transaction with
        /// these keys. A line matches when compareProductIDs accepts its product and its
        /// reservation, account and contact equal the given ones. Its package must equal packageID
        /// when the venue summarises packages. When inclAmount is set, its unit price must equal
        /// amount after removeExtraDecimals. When pDate is later than SqlDateTime.MinValue, its
        /// effective calendar date must equal pDate's. For conference reservations the line's
        /// reservation must be mRes.ConfResID, and the reservationID argument is ignored.
        /// </summary>
        private bool productExist(int productID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount, bool inclAmount)
        {
            foreach (sTransDispInfo TInfo in mTransactions)
            {
                // When the venue summarises POS transactions, lines that hold a non-accommodation
                // POS-tab transaction are passed over, so a product never merges into them through
                // this check.
                if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans && hasPosTab(TInfo))
                {
                    continue;
                }

                // SqlDateTime.MinValue is the no-date marker the shorter overloads pass in; any
                // date at or before it skips the effective-date comparison.
                if (pDate <= SqlDateTime.MinValue.Value)
                {
                    if (mRes.IsConference)
                    {
                        if (inclAmount)
                        {
                            // The package test here gives the same result as in the other
                            // branches: when packages are summarised the package IDs must match,
                            // and otherwise any package passes.
                            if (compareProductIDs(TInfo.mProductID, productID) &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                   TInfo.mPackageID == packageID))) &&
                                (TInfo.mReservationID == mRes.ConfResID && TInfo.mAccountID == accountID &&
                                 TInfo.mContactID == contactID &&
                                 removeExtraDecimals(TInfo.mUnitPrice) == removeExtraDecimals(amount)))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (compareProductIDs(TInfo.mProductID, productID) &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == packageID)) &&
                                (TInfo.mReservationID == mRes.ConfResID && TInfo.mAccountID == accountID &&
                                 TInfo.mContactID == contactID))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (inclAmount)
                        {
                            if (compareProductIDs(TInfo.mProductID, productID) &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == packageID)) &&
                                ((TInfo.mReservationID == reservationID && TInfo.mAccountID == accountID &&
                                  TInfo.mContactID == contactID &&
                                  removeExtraDecimals(TInfo.mUnitPrice) == removeExtraDecimals(amount))))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (compareProductIDs(TInfo.mProductID, productID) &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == packageID)) &&
                                (TInfo.mReservationID == reservationID && TInfo.mAccountID == accountID &&
                                 TInfo.mContactID == contactID))
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    if (mRes.IsConference)
                    {
                        if (inclAmount)
                        {
                            if (compareProductIDs(TInfo.mProductID, productID) &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == packageID)) &&
                                (TInfo.mReservationID == mRes.ConfResID && TInfo.mAccountID == accountID &&
                                 TInfo.mContactID == contactID &&
                                 removeExtraDecimals(TInfo.mUnitPrice) == removeExtraDecimals(amount)))
                            {
                                // Only the calendar date is compared, so lines that take effect at
                                // different times on the same day still match.
                                if (TInfo.mDateEffective.Date == pDate.Date)
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            if (compareProductIDs(TInfo.mProductID, productID) &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == packageID)) &&
                                (TInfo.mReservationID == mRes.ConfResID && TInfo.mAccountID == accountID &&
                                 TInfo.mContactID == contactID))
                            {
                                if (TInfo.mDateEffective.Date == pDate.Date)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (inclAmount)
                        {
                            if (compareProductIDs(TInfo.mProductID, productID) &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == packageID)) &&
                                ((TInfo.mReservationID == reservationID && TInfo.mAccountID == accountID &&
                                  TInfo.mContactID == contactID &&
                                  removeExtraDecimals(TInfo.mUnitPrice) == removeExtraDecimals(amount))))
                            {
                                if (TInfo.mDateEffective.Date == pDate.Date)
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            if (compareProductIDs(TInfo.mProductID, productID) &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == packageID)) &&
                                (TInfo.mReservationID == reservationID && TInfo.mAccountID == accountID &&
                                 TInfo.mContactID == contactID))
                            {
                                if (TInfo.mDateEffective.Date == pDate.Date)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Works like the dated productExist but compares no product. It finds a line for the same
        /// reservation, account and contact, and for the same package when packages are summarised.
        /// When inclAmount is set, the unit price must also match after removeExtraDecimals. The
        /// line's effective date must fall on pDate's day; the date is always compared, so
        /// SqlDateTime.MinValue only matches lines dated that day. POS-tab lines are skipped under
        /// the same venue setting as in productExist.
        /// </summary>
        private bool dateExist(int packageID, DateTime pDate, int reservationID, int accountID, int contactID,
            decimal amount,
            bool inclAmount)
        {
            foreach (sTransDispInfo TInfo in mTransactions)
            {
                if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans && hasPosTab(TInfo))
                {
                    continue;
                }

                // Conference reservations compare the line against mRes.ConfResID and ignore the
                // reservationID argument.
                if (mRes.IsConference)
                {
                    if (inclAmount)
                    {
                        if ((!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                             (SdlCache.ActiveVenue.InvoiceSummarisePackages && TInfo.mPackageID == packageID)) &&
                            (TInfo.mReservationID == mRes.ConfResID && TInfo.mAccountID == accountID &&
                             TInfo.mContactID == contactID &&
                             removeExtraDecimals(TInfo.mUnitPrice) == removeExtraDecimals(amount)))
                        {
                            if (TInfo.mDateEffective.Date == pDate.Date)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if ((!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                             (SdlCache.ActiveVenue.InvoiceSummarisePackages && TInfo.mPackageID == packageID)) &&
                            (TInfo.mReservationID == mRes.ConfResID && TInfo.mAccountID == accountID &&
                             TInfo.mContactID == contactID))
                        {
                            if (TInfo.mDateEffective.Date == pDate.Date)
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    if (inclAmount)
                    {
                        if ((!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                             (SdlCache.ActiveVenue.InvoiceSummarisePackages && TInfo.mPackageID == packageID)) &&
                            ((TInfo.mReservationID == reservationID && TInfo.mAccountID == accountID &&
                              TInfo.mContactID == contactID &&
                              removeExtraDecimals(TInfo.mUnitPrice) == removeExtraDecimals(amount))))
                        {
                            if (TInfo.mDateEffective.Date == pDate.Date)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if ((!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                             (SdlCache.ActiveVenue.InvoiceSummarisePackages && TInfo.mPackageID == packageID)) &&
                            (TInfo.mReservationID == reservationID && TInfo.mAccountID == accountID &&
                             TInfo.mContactID == contactID))
                        {
                            if (TInfo.mDateEffective.Date == pDate.Date)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any transaction on the line is a non-accommodation product on a POS tab with
        /// an ID above zero. Accommodation charges and transactions without a product never count,
        /// even when they are on a tab.
        /// </summary>
        private bool hasPosTab(sTransDispInfo TInfo)
        {
            foreach (SdhTransactionModel tran in TInfo.mTransacts)
            {
                if (tran.ProductID > 0 && !SdhProduct.IsAccommodation(tran.ProductID) && tran.PosTabID > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when any transaction on the line is an expense (ExpenseTypeID above zero) on a POS
        /// tab with an ID above zero. Products are not considered.
        /// </summary>
        private bool hasExpensePosTab(sTransDispInfo TInfo)
        {
            foreach (SdhTransactionModel tran in TInfo.mTransacts)
            {
                if (tran.ExpenseTypeID > 0 && tran.PosTabID > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether a display line's product (productID) and a candidate transaction's
        /// product (transProductID) may share a line. Outside the by-product view the IDs must be
        /// equal. In the by-product view, summarise setting 2 or 4 lets any two products of the
        /// same product type match, and every other setting requires equal IDs. The setting comes
        /// from InvoiceSummariseAcc when IsTypeNonAccommodation is false for the line's type, and
        /// from InvoiceSummariseNonAcc otherwise.
        /// </summary>
        private bool compareProductIDs(int productID, int transProductID)
        {
            if (mTransView == TransactionViewConsts.ByProduct)
            {
                // The type is taken from the first argument only, so which venue setting applies
                // depends on the existing line's product and not on the candidate's.
                int pTypeID = SdhProduct.GetProductTypeID(productID);

                if (!SdhProductType.IsTypeNonAccommodation(pTypeID))
                {
                    if (SdlCache.ActiveVenue.InvoiceSummariseAcc == 4 ||
                        SdlCache.ActiveVenue.InvoiceSummariseAcc == 2)
                    {
                        // For example, with setting 4 a line for product 7 and a candidate product
                        // 9 match when GetProductTypeID returns the same type for both.
                        if (pTypeID == SdhProduct.GetProductTypeID(transProductID))
                        {
                            return true;
                        }
                    }
                    else if (SdlCache.ActiveVenue.InvoiceSummariseAcc == 5)
                    {
                        if (productID == transProductID)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Setting 5 and any unlisted value both fall back to requiring the exact
                        // product ID.
                        if (productID == transProductID)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (SdlCache.ActiveVenue.InvoiceSummariseNonAcc == 4 ||
                        SdlCache.ActiveVenue.InvoiceSummariseNonAcc == 2)
                    {
                        if (pTypeID == SdhProduct.GetProductTypeID(transProductID))
                        {
                            return true;
                        }
                    }
                    else if (SdlCache.ActiveVenue.InvoiceSummariseNonAcc == 5)
                    {
                        if (productID == transProductID)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (productID == transProductID)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                // Views other than by-product never merge different products.
                if (productID == transProductID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds an existing display line that a levy transaction can join. A line matches on
        /// LevyID, on account and contact, and on package when packages are summarised. Its
        /// reservation must equal pTran.ReservationID, or mRes.ConfResID on a conference. When
        /// inclAmount is set, the line's unit price must equal pTran.Amount after
        /// removeToSingleDecimal, and both levies' sources must agree on being non-accommodation.
        /// This keeps the same levy on an accommodation source and on a non-accommodation source on
        /// separate lines. When pDate is later than SqlDateTime.MinValue, the effective calendar
        /// dates must match too.
        /// </summary>
        private bool levyExist(List<SdhTransactionModel> pTranArr, SdhTransactionModel pTran, DateTime pDate,
            bool inclAmount)
        {
            foreach (sTransDispInfo TInfo in mTransactions)
            {
                // As in productExist, a date at or before SqlDateTime.MinValue means no date
                // filter.
                if (pDate <= SqlDateTime.MinValue.Value)
                {
                    if (mRes.IsConference)
                    {
                        if (inclAmount)
                        {
                            // The line's levy source is found by looking up the line's own
                            // mTransactionID in pTranArr. When that transaction is not in the
                            // list, the source ID comes back as -1.
                            if (TInfo.mLevyID == pTran.LevyID &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == pTran.PackageID)) &&
                                (TInfo.mReservationID == mRes.ConfResID && TInfo.mAccountID == pTran.AccountID &&
                                 TInfo.mContactID == pTran.ContactID &&
                                 removeToSingleDecimal(TInfo.mUnitPrice) == removeToSingleDecimal(pTran.Amount) &&
                                 levyOnNonAccom(pTranArr, getLevySourceTranID(pTranArr, TInfo.mTransactionID)) ==
                                 levyOnNonAccom(pTranArr, pTran.LevySource_TransactionID)))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (TInfo.mLevyID == pTran.LevyID &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == pTran.PackageID)) &&
                                (TInfo.mReservationID == mRes.ConfResID && TInfo.mAccountID == pTran.AccountID &&
                                 TInfo.mContactID == pTran.ContactID))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (inclAmount)
                        {
                            if (TInfo.mLevyID == pTran.LevyID &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == pTran.PackageID)) &&
                                ((TInfo.mReservationID == pTran.ReservationID && TInfo.mAccountID == pTran.AccountID &&
                                  TInfo.mContactID == pTran.ContactID &&
                                  removeToSingleDecimal(TInfo.mUnitPrice) == removeToSingleDecimal(pTran.Amount) &&
                                  levyOnNonAccom(pTranArr, getLevySourceTranID(pTranArr, TInfo.mTransactionID)) ==
                                  levyOnNonAccom(pTranArr, pTran.LevySource_TransactionID))))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (TInfo.mLevyID == pTran.LevyID &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == pTran.PackageID)) &&
                                (TInfo.mReservationID == pTran.ReservationID && TInfo.mAccountID == pTran.AccountID &&
                                 TInfo.mContactID == pTran.ContactID))
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    if (mRes.IsConference)
                    {
                        if (inclAmount)
                        {
                            if (TInfo.mLevyID == pTran.LevyID &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == pTran.PackageID)) &&
                                (TInfo.mReservationID == mRes.ConfResID && TInfo.mAccountID == pTran.AccountID &&
                                 TInfo.mContactID == pTran.ContactID &&
                                 removeToSingleDecimal(TInfo.mUnitPrice) == removeToSingleDecimal(pTran.Amount)))
                            {
                                // With a date given, the source comparison is made inside the date
                                // test, after the key and price match, rather than in the same
                                // condition.
                                if (TInfo.mDateEffective.Date == pDate.Date &&
                                    levyOnNonAccom(pTranArr, getLevySourceTranID(pTranArr, TInfo.mTransactionID)) ==
                                    levyOnNonAccom(pTranArr, pTran.LevySource_TransactionID))
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            if (TInfo.mLevyID == pTran.LevyID &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == pTran.PackageID)) &&
                                (TInfo.mReservationID == mRes.ConfResID && TInfo.mAccountID == pTran.AccountID &&
                                 TInfo.mContactID == pTran.ContactID))
                            {
                                if (TInfo.mDateEffective.Date == pDate.Date)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (inclAmount)
                        {
                            if (TInfo.mLevyID == pTran.LevyID &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == pTran.PackageID)) &&
                                (TInfo.mReservationID == pTran.ReservationID && TInfo.mAccountID == pTran.AccountID &&
                                 TInfo.mContactID == pTran.ContactID &&
                                 removeToSingleDecimal(TInfo.mUnitPrice) == removeToSingleDecimal(pTran.Amount)))
                            {
                                if (TInfo.mDateEffective.Date == pDate.Date &&
                                    levyOnNonAccom(pTranArr, getLevySourceTranID(pTranArr, TInfo.mTransactionID)) ==
                                    levyOnNonAccom(pTranArr, pTran.LevySource_TransactionID))
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            if (TInfo.mLevyID == pTran.LevyID &&
                                (!SdlCache.ActiveVenue.InvoiceSummarisePackages ||
                                 (SdlCache.ActiveVenue.InvoiceSummarisePackages &&
                                  TInfo.mPackageID == pTran.PackageID)) &&
                                (TInfo.mReservationID == pTran.ReservationID && TInfo.mAccountID == pTran.AccountID &&
                                 TInfo.mContactID == pTran.ContactID))
                            {
                                if (TInfo.mDateEffective.Date == pDate.Date)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the LevySource_TransactionID of the first transaction in pTranArr with the given
        /// ID, or -1 when none has it. A non-levy transaction that is found returns whatever its
        /// source field holds.
        /// </summary>
        private int getLevySourceTranID(List<SdhTransactionModel> pTranArr, int pTransactionID)
        {
            foreach (SdhTransactionModel tran in pTranArr)
            {
                if (tran.TransactionID == pTransactionID)
                {
                    return tran.LevySource_TransactionID;
                }
            }

            return -1;
        }

        /// <summary>
        /// Fills the date with SqlDateTime.MinValue, the amount with zero and inclAmount with
        /// false, then delegates.
        /// </summary>
        private bool paymentExist(int paymentID, int packageID, int reservationID, int accountID, int contactID)
        {
            return paymentExist(paymentID, packageID, SqlDateTime.MinValue.Value, reservationID,
                accountID,
                contactID, 0, false);
        }

        /// <summary>
        /// Passes the amount on, while the date stays at SqlDateTime.MinValue.
        /// </summary>
        private bool paymentExist(int paymentID, int packageID, int reservationID, int accountID, int contactID,
            decimal amount)
        {
            return paymentExist(paymentID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID,
                contactID, amount);
        }

        /// <summary>
        /// Passes pDate and amount on with inclAmount true.
        /// </summary>
        private bool paymentExist(int paymentID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount)
        {
            return paymentExist(paymentID, packageID, pDate, reservationID, accountID, contactID, amount, true);
        }
    }
}
