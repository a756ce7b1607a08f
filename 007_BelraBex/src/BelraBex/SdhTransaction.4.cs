/*
 * Reads and writes revenue-centre rows, checks whether charges, invoices, retained credits or
 * exported transactions already exist for a reservation, quote, account or contact, and moves or
 * cancels transactions when a bill account, contact, reservation or POS tab changes. Every method
 * is static and opens its own database handler, except tranExist, which can reuse a caller's
 * handler and transaction. Most queries are built by string concatenation and run through
 * DatabaseHandler and DBUtils. Cancelling goes through CancelTransaction and re-saving through
 * SaveNew. Several methods only choose arguments for a shared private worker, so its argument
 * conventions (-1 meaning "none") matter to every caller.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using System.Web;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Returns a new RevenueDetails with default values when no row matches pRevenueID;
        /// otherwise fills it from the first row only.
        /// </summary>
        public async static Task<RevenueDetails> GetRevenueDetails(int pRevenueID)
        {
            RevenueDetails revenue = new RevenueDetails();
            string queryStr = "SELECT PosRevenueID,Name,IsActive,Accomodation,Conference,POS FROM SdlPOSRevenueCentres WITH (NOLOCK) WHERE POSRevenueID = " + pRevenueID.ToString();

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(queryStr, null);

                    // Columns are read by ordinal, so the SELECT list above must keep this order:
                    // ID, Name, IsActive, Accomodation, Conference, POS.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            int Id = await DB.SQLGetId(SQLdta, 0);
                            revenue.PosRevenueID = Id;

                            string desc = await DB.SQLGetString(SQLdta, 1);
                            revenue.Name = desc;

                            bool isActiv = await DB.SQLGetBoolean(SQLdta, 2);
                            revenue.IsActive = isActiv;

                            bool isAccom = await DB.SQLGetBoolean(SQLdta, 3);
                            revenue.IsAccom = isAccom;

                            bool isConf = await DB.SQLGetBoolean(SQLdta, 4);
                            revenue.IsConf = isConf;

                            bool isPos = await DB.SQLGetBoolean(SQLdta, 5);
                            revenue.IsPos = isPos;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not check if charge exists", e);
            }

            return revenue;
        }

        /// <summary>
        /// An ID above zero updates the existing row; any other ID inserts a new row under the next
        /// sequence value. The update script depends on pAllocateID: 1 only switches between
        /// accommodation and conference, and 2 also sets POS, Name and IsActive. Any other
        /// pAllocateID, or 1 with neither IsAccom nor IsConf set, leaves queryStr empty.
        /// </summary>
        public async static Task<bool> SaveRevenueDetails(RevenueDetails pRevenueCentre, int pAllocateID)
        {
            bool saved = false;
            string queryStr = String.Empty;
            int newID;
            if (pRevenueCentre.PosRevenueID > 0)
            {
                // Accommodation wins over conference when both flags are set, so the row ends up
                // with exactly one of the two turned on.
                if (pAllocateID == 1)
                {
                    if (pRevenueCentre.IsAccom == true)
                    {
                        queryStr = " UPDATE SdlPOSRevenueCentres SET Accomodation = " + DatabaseHandler.SQLBoolean(true) +
                                    " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";
                        queryStr += " UPDATE SdlPOSRevenueCentres SET Conference = " + DatabaseHandler.SQLBoolean(false) +
                                    " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";
                    }
                    else if (pRevenueCentre.IsConf == true)
                    {
                        queryStr = " UPDATE SdlPOSRevenueCentres SET Accomodation = " + DatabaseHandler.SQLBoolean(false) +
                                    " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";
                        queryStr += " UPDATE SdlPOSRevenueCentres SET Conference = " + DatabaseHandler.SQLBoolean(true) +
                                    " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";
                    }
                }
                else if (pAllocateID == 2)
                {
                    // Both flags true marks the centre as accommodation plus conference and not
                    // POS; anything else, including only one flag being true, turns both off and
                    // marks it POS.
                    if (pRevenueCentre.IsAccom == true && pRevenueCentre.IsConf == true)
                    {
                        queryStr = " UPDATE SdlPOSRevenueCentres SET Accomodation = " + DatabaseHandler.SQLBoolean(true) +
                                   " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";
                        queryStr += " UPDATE SdlPOSRevenueCentres SET Conference = " + DatabaseHandler.SQLBoolean(true) +
                                   " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";
                        queryStr += " UPDATE SdlPOSRevenueCentres SET POS = " + DatabaseHandler.SQLBoolean(false) +
                                   " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";
                    }
                    else
                    {
                        queryStr = " UPDATE SdlPOSRevenueCentres SET Accomodation = "
                                   + DatabaseHandler.SQLBoolean(false) + " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";
                        queryStr += " UPDATE SdlPOSRevenueCentres SET Conference = "
                                    + DatabaseHandler.SQLBoolean(false) + " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";
                        queryStr += " UPDATE SdlPOSRevenueCentres SET POS = " + DatabaseHandler.SQLBoolean(true) +
                                    " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";
                    }

                    // Name and IsActive are written only in the pAllocateID 2 path; the
                    // pAllocateID 1 path never changes them.
                    queryStr += " UPDATE SdlPOSRevenueCentres SET Name = " + DBUtils.SQLString(pRevenueCentre.Name) +
                                    " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID + ";";

                    if (pRevenueCentre.IsActive == true)
                        queryStr += " UPDATE SdlPOSRevenueCentres SET IsActive = " + DatabaseHandler.SQLBoolean(true) +
                                " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID;
                    else
                        queryStr += " UPDATE SdlPOSRevenueCentres SET IsActive = " + DatabaseHandler.SQLBoolean(false) +
                                        " WHERE POSRevenueID = " + pRevenueCentre.PosRevenueID;
                }
            }
            else
            {
                // A new row always starts with IsActive true, whatever pRevenueCentre.IsActive
                // holds; the other three flags are copied from the model.
                newID = await SdlSequence.GetNextValue("SdlPOSRevenueCentres");

                queryStr = @"INSERT INTO SdlPOSRevenueCentres " +
                System.String.Format("(POSRevenueID, Name, IsActive, Accomodation, Conference, POS) VALUES ({0},{1}, {2},{3},{4}, {5}) "
                , DBUtils.SQLSetIdStr(newID)
                , DBUtils.SQLString(pRevenueCentre.Name)
                , DatabaseHandler.SQLBoolean(true)
                , DatabaseHandler.SQLBoolean(pRevenueCentre.IsAccom)
                , DatabaseHandler.SQLBoolean(pRevenueCentre.IsConf)
                , DatabaseHandler.SQLBoolean(pRevenueCentre.IsPos) 
                );
            }

            IDatabase DB = DatabaseHandler.GetDatabaseHandler();

            try
            {
                DB.CreateCommand(queryStr, null);
                // Saved is true only when the executed batch reports at least one affected row.
                saved = (await DB.ExecuteNonQuery() > 0);
            }
            catch (Exception e)
            {
                throw new Exception("Could not add Revenue Centre", e);
            }
            finally
            {
                DB?.Dispose();
            }

            return saved;
        }

        /// <summary>
        /// Spreads a payment over the given invoices in list order until the payment is used up.
        /// Payments arrive negative, so the amount is negated first. Example: pTranAmount -500 with
        /// invoice balances 300 and 400 gives allocations of 300 and 200, saved as -300 and -200,
        /// and the loop stops with 0 left. A positive or zero pTranAmount allocates nothing and
        /// returns true.
        /// </summary>
        public async static Task<bool> DoDebtorInvoiceAllocation(int pTransactionID, decimal pTranAmount, int pResID, int pActiveUserID, List<Invoice> invoices)
        {
            decimal balance = pTranAmount * -1;
            foreach (Invoice inv in invoices)
            {
                if (balance <= 0)
                {
                    break;
                }

                // Each invoice takes the smaller of what remains and its own balance, so no
                // invoice gets more than it owes.
                decimal allocAmount = balance <= inv.Balance ? balance : inv.Balance;
                balance -= allocAmount;

                // The allocation is stored negated again to match the payment's sign; on the first
                // failed save the method returns false, and allocations already saved for earlier
                // invoices remain.
                if (!await SdhAccReceivable.SavePaymentAllocation(pTransactionID, inv.ID, allocAmount * -1, Methods.GetCurrentDate(), null, null))
                {
                    return false;
                }
                // Reservation balances are refreshed after every allocation, and only when a
                // reservation is given.
                if (pResID > 0)
                {
                    UpdateBalances(pResID, null, null);
                }
                await SdlActivityLog.AddActivity("User allocated payment(s)", ActivityCategory.Booking, inv.ID, pActiveUserID);
            }

            return true;
        }
        #region " transaction exist check "

        /// <summary>
        /// Same check as TranExist, but also restricted to charges with this package ID; the found
        /// transaction ID is discarded.
        /// </summary>
        public static bool PackageTranExist(int pProductID, int pQuoteResID, DateTime pEffectiveDate, bool pIsQuote, int pOriginalResID, int pPackageID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return tranExist(pProductID, pQuoteResID, pEffectiveDate, pIsQuote, out int pTranID, pOriginalResID, pPackageID);
        }

        public static bool TranExist(int pProductID, int pQuoteResID, DateTime pEffectiveDate, bool pIsQuote, int pOriginalResID = 0, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return tranExist(pProductID, pQuoteResID, pEffectiveDate, pIsQuote, out int pTranID, pOriginalResID);
        }

        /// <summary>
        /// Looks for a matching charge on pEffectiveDate and reports its ID through pTranID, with
        /// -1 meaning none was found. For quotes it searches quote transactions by quote and
        /// product. For reservations the SQL picks one of two lookups at run time, depending on
        /// whether the reservation is marked as a no-show.
        /// </summary>
        private static bool tranExist(int pProductID, int pQuoteResID, DateTime pEffectiveDate, bool pIsQuote, out int pTranID, int pOriginalResID = 0, int pPackageID = 0, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            string queryStr;

            pTranID = -1;
            // When no handler is passed, one is created below and disposed in finally; a handler
            // supplied by the caller is left open for the caller to manage.
            bool creTran = (DB == null);

            SdhReservationModel res = SdhReservation.Load(pQuoteResID, DB, pDBTran).Result;

            try
            {
                if (pIsQuote)
                {
                    queryStr = "SELECT TOP 1 QuoteTransactionID FROM SdQuoteTransactions WITH (NOLOCK) WHERE DateEffective=@DateEffective AND QuoteID=" + pQuoteResID + " AND ProductID=" + pProductID;
                }
                else {
                    // No-show branch: the first non-cancelled transaction for this exact product
                    // on the date. For the charge master of a group folio it searches every
                    // reservation in the group; otherwise it searches only this reservation.
                    queryStr = "SELECT CASE WHEN  (SELECT NoShow FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pQuoteResID + ")=" + DatabaseHandler.SQLBoolean(true) + " THEN (SELECT TOP 1 TransactionID FROM SdTransactions WITH (NOLOCK) WHERE DateEffective=@DateEffective AND Cancel_TransactionID IS NULL AND ReservationID IS NOT NULL AND ProductID=" + pProductID;
                    if (res.GroupReservationFolio > 0 && res.ChargeMaster == true)
                        queryStr += " AND ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE Group_ReservationID = " + pQuoteResID + ") ORDER BY TransactionID";
                    else
                        queryStr += " AND ReservationID = " + pQuoteResID;

                    // Normal branch: also accepts product ID 1 besides pProductID, uses the same
                    // group-or-single scoping, and requires that the owning reservation is not a
                    // no-show.
                    queryStr += ") ELSE(SELECT TOP 1 TransactionID FROM SdTransactions WITH (NOLOCK) WHERE DateEffective=@DateEffective AND Cancel_TransactionID IS NULL AND ReservationID IS NOT NULL AND (ProductID=" + pProductID + " OR ProductID=" + 1 + ")";
                    if (res.GroupReservationFolio > 0 && res.ChargeMaster == true)
                        queryStr += " AND ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE Group_ReservationID = " + pQuoteResID + ")";
                    else
                        queryStr += " AND ReservationID = " + pQuoteResID;
                    queryStr += " AND (SELECT NoShow FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID)=" + DatabaseHandler.SQLBoolean(false);

                    // Conference products are always pinned to this reservation even inside a
                    // group, and to the reservation they came from when pOriginalResID is given.
                    if (SdhProduct.IsConference(pProductID))
                    {
                        queryStr += " AND ReservationID=" + pQuoteResID;
                        if (pOriginalResID > 0)
                        {
                            queryStr += " AND TransferedFrom_ReservationID=" + pOriginalResID;
                        }
                    }
                    else if (SdhReservation.IsGroupBooking(pQuoteResID).Result > 0 && pOriginalResID > 0)
                    {
                        queryStr += " AND TransferedFrom_ReservationID=" + pOriginalResID;
                    }
                    // A package ID narrows the match to that package rate, and again to the source
                    // reservation when one is given.
                    if (pPackageID > 0)
                    {
                        queryStr += " AND Package_RateNameID=" + pPackageID;
                        if (pOriginalResID > 0)
                        {
                            queryStr += " AND TransferedFrom_ReservationID=" + pOriginalResID;
                        }
                    }
                    
                    queryStr += " ORDER BY TransactionID)";
                    queryStr += " END AS TransactionID";
                }

                if (creTran)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                DB.CreateCommand(queryStr, pDBTran);
                // Only the date part of pEffectiveDate is sent, so the time of day never affects
                // the match.
                DB.AddParameter("@DateEffective", DbType.DateTime, pEffectiveDate.Date, ParameterDirection.Input);
                using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
                {
                    if (SQLdta.Read())
                    {
                        pTranID = DB.SQLGetId(SQLdta, 0).Result;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not check if charge exists", e);
            }
            finally
            {
                if (creTran && DB != null)
                {
                    DB.Dispose();
                }
            }

            // Existence is decided from the returned ID, so a row whose ID is NULL or not positive
            // counts as no charge.
            return (pTranID > 0);
        }

        #endregion

        /// <summary>
        /// Counts non-cancelled product or expense charges that are not deposits and not payments
        /// and that sit on inactive reservations. The filter is duplicated in FixTransactions and
        /// must stay identical there so the count matches what that method cancels.
        /// </summary>
        public async static Task<int> CountTransactionsToFix()
        {
            string filterStr = " SdTransactions.Cancel_TransactionID IS NULL"
                        + " AND ((SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID<>" + (int)SystemProducts.Deposit + ") OR (SdTransactions.ExpenseTypeID IS NOT NULL AND (SdTransactions.ExpenseTypeID<>" + (int)SystemExpenseTypes.Deposit + ")))"
                        + " AND SdTransactions.PaymentTypeID IS NULL"
                        + " AND SdTransactions.ReservationID IS NOT NULL"
                        + " AND SdTransactions.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(false) + ")";

            return await DBUtils.CountRows("SdTransactions", " WHERE " + filterStr, null, null, null);
        }

        /// <summary>
        /// Cancels every transaction matched by the shared filter, in reservation order, with the
        /// reason "Reservation Cancelled". It returns true when the last row processed was
        /// cancelled. It returns false when nothing matched, or when a load returns null, which
        /// also stops the loop and leaves the remaining rows untouched.
        /// </summary>
        public async static Task<bool> FixTransactions(int pActiveUserID)
        {
            SdhTransactionModel tran;

            bool saved = false;

            string filterStr = " SdTransactions.Cancel_TransactionID IS NULL"
                        + " AND ((SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID<>" + ((int)SystemProducts.Deposit) + ") OR (SdTransactions.ExpenseTypeID IS NOT NULL AND (SdTransactions.ExpenseTypeID<>" + ((int)SystemExpenseTypes.Deposit) + ")))"
                        + " AND SdTransactions.PaymentTypeID IS NULL"
                        + " AND SdTransactions.ReservationID IS NOT NULL"
                        + " AND SdTransactions.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(false) + ")";

            string queryStr = "SELECT SdTransactions.TransactionID FROM SdTransactions WITH (NOLOCK) WHERE " + filterStr + " ORDER BY SdTransactions.ReservationID";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(queryStr, null);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        tran = await Load(await DB.SQLGetId(SQLdta, 0));
                        if (tran != null)
                        {
                            await CancelTransaction(tran, "Reservation Cancelled", pActiveUserID, -1);
                            saved = true;
                        }
                        else
                        {
                            saved = false;
                            break;
                        }
                    }
                }
            }

            return saved;
        }

        /// <summary>
        /// True when any non-cancelled invoice exists for the reservation. An account ID above zero
        /// narrows the check to that account; otherwise a contact ID above zero narrows it to that
        /// contact; with neither it checks the whole reservation.
        /// </summary>
        public async static Task<bool> TranInvoicedOnBillAccount(int pResID, int pAccountID, int pContactID)
        {
            string filterStr = " WHERE IsCancelled="
                                        + DatabaseHandler.SQLBoolean(false) + " AND ReservationID="
                                        + pResID;

            if (pAccountID > 0)
            {
                filterStr += " AND AccountID=" + pAccountID;
            }
            else if (pContactID > 0)
            {
                filterStr += " AND ContactID=" + pContactID;
            }
            return await DBUtils.Exists("SdInvoices", filterStr);
        }

        /// <summary>
        /// Runs two queries in one batch and checks each result set for rows. Result is true when
        /// either check finds rows, and MessageText holds one line per check that did. ID stays -1
        /// and CaptionText stays empty.
        /// </summary>
        public async static Task<ResponseStruct> RetainCreditExistsOrClosedAndPostedTransaction(int pResID, int pContactID)
        {
            string msgText = "";
            ResponseStruct data = new ResponseStruct() { ID = -1, Result = false, CaptionText = "", MessageText = "" };

            bool result1 = false;
            bool result2 = false;

            string queryStr = "SELECT T.TransactionID FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = " + pResID + " AND T.ContactID = " + pContactID + " AND T.PaymentTypeID =  " + (int)SystemPaymentTypes.RetainedCredit + ";";
            queryStr += "SELECT T.Pastel_ExportID FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = " + pResID + " AND T.ContactID = " + pContactID + " AND T.Pastel_ExportID IS NOT NULL;";

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(queryStr, null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            result1 = true;
                            msgText += "Retained credit transaction exists.";
                            msgText += "\n";
                        }
                        // Moves the reader from the retained-credit result set to the
                        // exported-transaction set; HasRows is then checked again, for the second
                        // set.
                        await SQLdta.NextResultAsync();
                       
                        if (SQLdta.HasRows)
                        {
                            result2 = true;
                            msgText += "Closed and posted transaction exists.";
                            msgText += "\n";
                        }
                    }
                }
            }
            catch (Exception e)
            {
               throw new Exception("Error in SdhTransactions.RetainedCreditTransactionExist", e);
            }

            data.Result = result1 || result2;
            data.MessageText = msgText;

            return data;
        }

        /// <summary>
        /// -1 as the product ID means the product filter is skipped.
        /// </summary>
        public async static Task<bool> CheckTransactionsExist(int pResID, int pAccountID, int pContactID)
        {
            return await CheckTransactionsExist(pResID, pAccountID, pContactID, -1);
        }

        public async static Task<bool> CheckTransactionsExist(int pResID, int pAccountID, int pContactID, int pProductID)
        {
            // Cancelled transactions are excluded by their Cancel_TransactionID link rather than
            // by a flag.
            string filterStr = " WHERE ReservationID=" + pResID + " AND Cancel_TransactionID IS NULL";

            if (pAccountID > 0)
            {
                filterStr += " AND AccountID=" + pAccountID;
            }
            else if (pContactID > 0)
            {
                // The contact filter only counts transactions not billed to any account, which is
                // stricter than the invoice check in TranInvoicedOnBillAccount.
                filterStr += " AND AccountID IS NULL AND ContactID=" + pContactID;
            }
            if (pProductID > 0)
            {
                filterStr += " AND ProductID=" + pProductID;
            }
            return await DBUtils.Exists("SdTransactions", filterStr);
        }

        /// <summary>
        /// For a group member that is not the charge master, any non-cancelled accommodation or
        /// package-accommodation charge on any reservation in the same group counts. Charge masters
        /// and non-group reservations are checked only on their own reservation through
        /// AccomChargeExist.
        /// </summary>
        public async static Task<bool> GroupAccomChargeExist(SdhReservationModel pRes)
        {
            if (pRes.GroupReservationFolio > 0 && !pRes.ChargeMaster)
            {
                string filterStr = " INNER JOIN SdReservations ON SdTransactions.ReservationID=SdReservations.ReservationID"
                                            + " INNER JOIN SdlProducts ON SdTransactions.ProductID=SdlProducts.ProductID"
                                            + " INNER JOIN SdlProductTypes ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID"
                                            + " WHERE SdTransactions.Cancel_TransactionID IS NULL"
                                            + " AND (SdReservations.Group_ReservationID=" + pRes.GroupReservationFolio;

                filterStr += ") AND (SdlProductTypes.ProductTypeType=" + ((int)ProductTypes.Accommodation)
                                                    + " OR SdlProductTypes.ProductTypeType=" + ((int)ProductTypes.PackageAccom) + ")";

                return await DBUtils.Exists("SdTransactions", filterStr);
            }
            else
            {
                return await AccomChargeExist(pRes.ReservationID);
            }
        }

        /// <summary>
        /// The public transfer and cancel methods below only pick arguments for
        /// transferBillAccountTransactions, where -1 means "not supplied". A missing new ID makes
        /// the matching transactions get cancelled instead of moved.
        /// </summary>
        public async static Task TransferContactTransactions(int pResID, int oldContactID, int newContactID, int pActiveUserID)
        {
            await transferBillAccountTransactions(pResID, -1, -1, oldContactID, newContactID, -1, pActiveUserID);
        }

        public async static Task TransferAccountTransactions(int pResID, int oldAccountID, int newAccountID, int pActiveUserID)
        {
            await transferBillAccountTransactions(pResID, oldAccountID, newAccountID, -1, -1, -1, pActiveUserID);
        }

        public async static Task CancelContactTransactions(int pResID, int pContactID, int pActiveUserID)
        {
            await transferBillAccountTransactions(pResID, -1, -1, pContactID, -1, -1, pActiveUserID);
        }

        public async static Task CancelAccountTransactions(int pResID, int pAccountID, int pActiveUserID)
        {
            await transferBillAccountTransactions(pResID, pAccountID, -1, -1, -1, -1, pActiveUserID);
        }

        public async static Task TransferContactTransactionsToReservation(int pResID, int pNewResID, int pContactID, int pActiveUserID)
        {
            await transferBillAccountTransactions(pResID, -1, -1, -1, pContactID, pNewResID, pActiveUserID);
        }

        /// <summary>
        /// Works only on transactions whose ReservationID equals pResID, even though the list is
        /// loaded for the whole reservation group. Exactly one mode runs, chosen in this order:
        /// pNewResID above zero moves matching contacts to the new reservation, then pOldAccountID
        /// above zero, then pOldContactID above zero.
        /// </summary>
        private async static Task transferBillAccountTransactions(int pResID, int pOldAccountID, int pNewAccountID, int pOldContactID, int pNewContactID, int pNewResID, int pActiveUserID)
        {
            List<SdhTransactionModel> tranArr = await GetResGroupTrans(pResID, false, false, null);

            if (tranArr != null)
            {
                for (int i = 0; i < tranArr.Count; i++)
                {
                    if (tranArr[i].ReservationID == pResID)
                    {
                        if (pNewResID > 0)
                        {
                            // In reservation-transfer mode the contact to move is passed as
                            // pNewContactID; if it is zero or negative, transactions carrying that
                            // same contact ID are cancelled instead.
                            if (tranArr[i].ContactID == pNewContactID)
                            {
                                if (pNewContactID <= 0)
                                {
                                    await CancelTransaction(tranArr[i], "Account / Contact changed", pActiveUserID, -1);
                                }
                                else
                                {
                                    //update the transaction to reflect that they've been created with this new reservation
                                    //and set the original reservation to show that it's been transfered to this reservation.
                                    await TransferTrans(tranArr[i].TransactionID, tranArr[i].ContactID, tranArr[i].AccountID, pNewResID, pActiveUserID);
                                }
                            }
                        }
                        else if (pOldAccountID > 0)
                        {
                            if (tranArr[i].AccountID == pOldAccountID)
                            {
                                // Moving an account's charges to a contact is skipped for
                                // contact-transaction expense types; those fall through to the
                                // account rules below. None of the public wrappers passes both an
                                // old account and a new contact.
                                if (pNewContactID > 0 && tranArr[i].ExpenseTypeID != ((int)SystemExpenseTypes.ContactTransaction))
                                {
                                    await TransferTrans(tranArr[i].TransactionID, pNewContactID, -1, pActiveUserID);
                                }
                                else if (pNewAccountID <= 0)
                                {
                                    await CancelTransaction(tranArr[i], "Account / Contact deleted", pActiveUserID, -1);
                                }
                                else
                                {
                                    await TransferTrans(tranArr[i].TransactionID, -1, pNewAccountID, pActiveUserID);
                                }
                            }
                        }
                        else if (pOldContactID > 0)
                        {
                            if (tranArr[i].ContactID == pOldContactID)
                            {
                                // A new account takes priority over a new contact, and with
                                // neither supplied the old contact's transactions are cancelled.
                                if (pNewAccountID > 0)
                                {
                                    await TransferTrans(tranArr[i].TransactionID, -1, pNewAccountID, pActiveUserID);
                                }
                                else if (pNewContactID <= 0)
                                {
                                    await CancelTransaction(tranArr[i], "Account / Contact deleted", pActiveUserID, -1);
                                }
                                else
                                {
                                    await TransferTrans(tranArr[i].TransactionID, pNewContactID, -1, pActiveUserID);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without changes when no IDs are given, when the tab or user ID is not
        /// positive, or when the tab is closed. Otherwise each eligible transaction is cancelled on
        /// its reservation and re-saved on the POS tab.
        /// </summary>
        public async static Task<bool> TransferTransToPOS(List<int> pTransactionIDs, int pPosTabID, int pActiveUserID)
        {
            bool success;
            try
            {
                if (pTransactionIDs == null || pTransactionIDs.Count <= 0)
                {
                    success = false;
                    return success;
                }

                if (pPosTabID <= 0 || pActiveUserID <= 0)
                {
                    success = false;
                    return success;
                }

                SdhPosTabModel tab = await SdhPosTab.Load(pPosTabID);
                if (tab.Closed)
                {
                    success = false;
                    return success;
                }

                // IDs that are on a non-cancelled invoice are silently left out, so the method can
                // return true even when nothing was moved.
                List<SdhTransactionModel> transacts = await LoadTransactions("WHERE SdTransactions.TransactionID IN (" + String.Join(", ", pTransactionIDs.Select(x => x.ToString()).ToArray()) + ") AND TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")");

                for (int i = 0; i < transacts.Count; i++)
                {
                    await CancelTransaction(transacts[i], "Transfered to POS", pActiveUserID, -1);

                    // The transaction and cancel IDs are cleared before SaveNew, which receives
                    // the changed model after its original has been cancelled.
                    transacts[i].CancelTransactionID = -1;
                    transacts[i].TransactionID = -1;

                    //clear the reference to the original reservation as well if this 
                    //is to be treated as a payment that will be visible on all reservations
                    if (transacts[i].PaymentTypeID > 0)
                    {
                        transacts[i].OriginalReservationID = -1;
                    }

                    // The copy is detached from contact, account and reservation, marked as
                    // printed, bound to the tab and dated with the current date.
                    transacts[i].ContactID = -1;
                    transacts[i].AccountID = -1;
                    transacts[i].ReservationID = -1;
                    transacts[i].IsPOSPrinted = true;
                    transacts[i].PosTabID = pPosTabID;
                    transacts[i].DateEffective = Methods.GetCurrentDate();

                    transacts[i] = await SaveNew(transacts[i], -1, -1, -1, transacts[i].PaymentTypeID, true, pActiveUserID);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not transfer Transactions to POS.", e);
            }

            success = true;
            return success;
        }

        /// <summary>
        /// The shorter overloads pass SqlDateTime.MinValue as the date, false for pUseOriginal and
        /// -1 as the last argument whenever the caller does not supply them.
        /// </summary>
        public async static Task<bool> AccomChargeExist(int pResID)
        {
            return await AccomChargeExist(pResID, SqlDateTime.MinValue.Value, false, -1);
        }

        public async static Task<bool> AccomChargeExist(int pResID, DateTime pEffectiveDate)
        {
            return await AccomChargeExist(pResID, pEffectiveDate, false, -1);
        }

        public async static Task<bool> AccomChargeExist(int pResID, DateTime pEffectiveDate, bool pUseOriginal)
        {
            return await AccomChargeExist(pResID, pEffectiveDate, pUseOriginal, -1);
        }
    }
}
