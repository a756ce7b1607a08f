/*
 * Checks whether a reservation's guests and billing accounts may be checked out, and builds a
 * warning text when they may not. One SQL query returns a row per reservation contact. Each row
 * holds the guest's balance, the balances of up to three linked accounts (the booked-by account
 * and two payment-responsible accounts), counts of their transactions that are not on an invoice,
 * and the virtual card amount still to be charged. The private helpers return SQL fragments that
 * refer to the outer aliases R, T and C, so they only work when spliced into that query. The rows
 * become BillingAccountDetails entries. Each entry is sorted into a message group by balance,
 * invoice state and venue settings. Any failure is swallowed and produces an empty message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Logging;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System.Data;
using System.Data.Common;

namespace BelraBex
{
    public class AllowCheckOut
    {
        #region Private

        /// <summary>
        /// Returns an unclosed subquery over the reservation's non-cancelled transactions that
        /// selects pFieldName. Callers append further AND conditions and wrap the whole in
        /// parentheses. It depends on the outer alias R, and pFieldName is inserted unchanged.
        /// </summary>
        private static string getResTranStr(string pFieldName)
        {
            return ("SELECT " + pFieldName + " FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.Cancel_TransactionID IS NULL");
        }

        /// <summary>
        /// For the guest, keeps only transactions with no account that belong to the outer contact
        /// C. Otherwise it keeps transactions of the account given by accString, which callers pass
        /// as a SQL expression such as "ISNULL(R.Other_AccountID,-1)", so a null account column is
        /// compared as -1.
        /// </summary>
        private static string getTranStr(bool pIsGuest, string accString)
        {
            if (pIsGuest)
            {
                return " AND T.AccountID IS NULL AND T.ContactID=C.ContactID";
            }
            return (" AND T.AccountID=" + accString);
        }

        /// <summary>
        /// Builds an expression that sums the non-cancelled invoice-transaction amounts on this
        /// reservation's invoices for the given account. It counts only allocated payments whose
        /// own transaction has no ReservationID. ISNULL turns "no such rows" into 0, so the value
        /// can always be added to the transaction sum.
        /// </summary>
        private static string getAllocStr(string accString)
        {
            string capturingTransactions = "SELECT I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE I.ReservationID=R.ReservationID AND I.AccountID=" + accString;
            string capturingPayments = "SxInvoiceTransaction.InvoiceID IN (" + capturingTransactions + ")";
            string summedCapturedPayments = "SELECT SUM(SxInvoiceTransaction.Amount) FROM SxInvoiceTransaction WITH (NOLOCK) WHERE " + capturingPayments + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false);
            string hasCapturedPayments = "SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND ((SELECT SdTransactions.ReservationID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.TransactionID=SxInvoiceTransaction.TransactionID) IS NULL)";
            // The hasCapturedPayments conditions are appended inside the WHERE of the SUM
            // subquery, before the closing parenthesis, so they filter the summed rows rather than
            // forming a separate test.
            string str = "(ISNULL((" + summedCapturedPayments + " AND " + hasCapturedPayments + "), 0))";
            return str;
        }

        /// <summary>
        /// Excludes transactions whose expense type is PMS_Accommodation or PMS_Conference.
        /// Transactions with a null expense type are kept. It is used only in the "not invoiced"
        /// counts, so those two types never block check-out on invoicing grounds.
        /// </summary>
        private static string getCommString()
        {
            string str = " AND (T.ExpenseTypeID IS NULL OR (T.ExpenseTypeID IS NOT NULL AND (T.ExpenseTypeID<>" + ((int)ExpenseTypes.PMS_Accommodation).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.PMS_Conference).ToString() + ")))";
            return str;
        }

        #endregion

        #region Public

        /// <summary>
        /// Returns a ResponseStruct whose Result is true once at least one contact row was read.
        /// MessageText is non-empty only when some account needs attention. pEntireGroup widens the
        /// query to the group's reservations, and pIsConference drops the HaveAccount filter.
        /// </summary>
        public static async Task<ResponseStruct> GetAllowCheckOutMsg(int pResID, bool pEntireGroup, bool pIsConference)
        {
            // Result stays false and MessageText stays empty when the query returns no rows or
            // fails.
            ResponseStruct response = new ResponseStruct() { Result = false, ID = -1, MessageText = "", CaptionText = "" };

            SdlVenueInfoModel venue = SdlCache.ActiveVenue;
            List<BillingAccountDetails> details = new List<BillingAccountDetails>();
            string messages = "";
            string msg1 = "";
            string msg2 = "";
            string msg3 = "";
            string msg4 = "";

            // ID holds the ReservationID of the last row whose account entries were added. tmpID
            // is the current row's value from column 12.
            int tmpID = -1;
            int ID = -1;

            try
            {
                // Column order used by the reader below: 0 ContactID, 1–3 Other/Agent/Agent2
                // account IDs, 4 guest balance, 5–7 the three account balances, 8 guest uninvoiced
                // count, 9–11 account uninvoiced counts, 12 ReservationID, 13 remaining virtual
                // card amount.
                string SQLstr = "SELECT C.ContactID,R.Other_AccountID,R.Agent_AccountID,R.Agent2_AccountID,";
                SQLstr += "((ISNULL((" + getResTranStr("SUM(T.Amount)") + getTranStr(true, "") + "),0))),";
                // Account balances are the transaction sum plus allocated payments. For example,
                // transactions of 300 and allocated payments of -300 give 0.
                SQLstr += "((ISNULL((" + getResTranStr("SUM(T.Amount)") + getTranStr(false, "ISNULL(R.Other_AccountID,-1)") + "),0)) + (" + getAllocStr("ISNULL(R.Other_AccountID,-1)") + ")) AS BookedByAmount,";
                SQLstr += "((ISNULL((" + getResTranStr("SUM(T.Amount)") + getTranStr(false, "ISNULL(R.Agent_AccountID,-1)") + "),0)) + (" + getAllocStr("ISNULL(R.Agent_AccountID,-1)") + ")) AS PayRespAmount,";
                SQLstr += "((ISNULL((" + getResTranStr("SUM(T.Amount)") + getTranStr(false, "ISNULL(R.Agent2_AccountID,-1)") + "),0)) + (" + getAllocStr("ISNULL(R.Agent2_AccountID,-1)") + ")) AS PayResp2Amount,";
                // Counts the guest's transactions, other than accommodation or conference types,
                // that are not linked to a non-cancelled invoice of this reservation and contact.
                // With ManageByInvoiceControl on, only transactions without a PaymentTypeID are
                // counted. A count of 0 means everything is invoiced.
                SQLstr += "(" + getResTranStr("COUNT(*)") + getCommString() + (venue.ManageByInvoiceControl ? " AND PaymentTypeID IS NULL" : "") + " AND T.AccountID IS NULL AND T.ContactID = C.ContactID AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + @" AND x.InvoiceID IN (SELECT I.InvoiceID from SdInvoices I WITH (NOLOCK) where i.ReservationID=r.ReservationID and I.ContactID=c.ContactID and i.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + ")))";
                SQLstr += " AS ContactIsInvoiced,";
                // The same uninvoiced count for the booked-by account; the next two columns repeat
                // it for the Agent and Agent2 accounts.
                SQLstr += "(" + getResTranStr("COUNT(*)") + getCommString() + " AND T.AccountID=ISNULL(R.Other_AccountID,-1) AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + @" AND x.InvoiceID IN (SELECT I.InvoiceID from SdInvoices I WITH (NOLOCK) where i.ReservationID=r.ReservationID and I.AccountID=ISNULL(R.Other_AccountID,-1) and i.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + ")))";
                SQLstr += " AS BookedByIsInvoiced,";
                SQLstr += "(" + getResTranStr("COUNT(*)") + getCommString() + " AND T.AccountID=ISNULL(R.Agent_AccountID,-1) AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + @" AND x.InvoiceID IN (SELECT I.InvoiceID from SdInvoices I WITH (NOLOCK) where i.ReservationID=r.ReservationID and I.AccountID=ISNULL(R.Agent_AccountID,-1) and i.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + ")))";
                SQLstr += " AS PaymentRespIsInvoiced,";
                SQLstr += "(" + getResTranStr("COUNT(*)") + getCommString() + " AND T.AccountID=ISNULL(R.Agent2_AccountID,-1) AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + @" AND x.InvoiceID IN (SELECT I.InvoiceID from SdInvoices I WITH (NOLOCK) where i.ReservationID=r.ReservationID and I.AccountID=ISNULL(R.Agent2_AccountID,-1) and i.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + ")))";
                // Remaining virtual card amount is the maximum minus the amount charged, with
                // nulls read as 0. For example, 500 - 350 gives 150.
                SQLstr += " AS PaymentResp2IsInvoiced,R.ReservationID,ISNULL(R.VCCMaxAmount, 0) - ISNULL(R.VCCChargedAmount, 0)";
                SQLstr += " FROM SxReservationContacts C WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=C.ReservationID";
                // For conferences every contact of the reservation is included. Otherwise only
                // contacts with HaveAccount set are included.
                if (pIsConference)
                {
                    SQLstr += " WHERE C.ReservationID=@ResID";
                }
                else
                {
                    SQLstr += " WHERE C.HaveAccount = " + DatabaseHandler.SQLBoolean(true);
                    if (pEntireGroup)
                    {
                        // AND binds tighter than OR here. Reservations whose Group_ReservationID
                        // equals @ResID are included whatever their IsActive value. @ResID itself
                        // is included only when active.
                        SQLstr += " AND C.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE (Group_ReservationID IS NOT NULL AND Group_ReservationID=@ResID) OR ReservationID=@ResID AND IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
                    }
                    else
                    {
                        SQLstr += " AND C.ReservationID=@ResID";
                    }
                }

                // The folio is needed only for its ChargeMaster and group fields in the virtual
                // card branch below.
                SdhReservationModel folio = await SdhReservation.Load(pResID);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    // @ResID is the only parameter. The other literals come from SQLBoolean and
                    // enum integer values.
                    DB.AddParameter("@ResID", DbType.Int32, pResID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if ((SQLdta != null) && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                tmpID = await DB.SQLGetId(SQLdta, 12);

                                // A guest entry is added for every row, without a duplicate check.
                                BillingAccountDetails dt = new BillingAccountDetails();
                                dt.ID = await DB.SQLGetId(SQLdta, 0);
                                dt.Balance = await DB.SQLGetDecimal(SQLdta, 4);
                                // The entry counts as fully invoiced when the uninvoiced count is
                                // 0 or less.
                                dt.IsAllInvoiced = (await DB.SQLGetId(SQLdta, 8) <= 0);
                                dt.IsContact = true;
                                dt.VccBalance = await DB.SQLGetDecimal(SQLdta, 13);
                                details.Add(dt);

                                // The three account entries are read only when the ReservationID
                                // changes from the previous row. This keeps several contacts of
                                // one reservation from re-adding its accounts.
                                if (ID != tmpID)
                                {
                                    ID = tmpID;

                                    dt = new BillingAccountDetails();
                                    dt.ID = await DB.SQLGetId(SQLdta, 1);
                                    dt.Balance = await DB.SQLGetDecimal(SQLdta, 5);
                                    dt.IsAllInvoiced = (await DB.SQLGetId(SQLdta, 9) <= 0);
                                    dt.IsContact = false;
                                    dt.VccBalance = await DB.SQLGetDecimal(SQLdta, 13);
                                    // Entries with a non-positive account ID are skipped. The
                                    // duplicate test relies on BillingAccountDetails equality.
                                    if (dt.ID > 0 && !details.Contains(dt))
                                    {
                                        details.Add(dt);
                                    }

                                    dt = new BillingAccountDetails();
                                    dt.ID = await DB.SQLGetId(SQLdta, 2);
                                    dt.Balance = await DB.SQLGetDecimal(SQLdta, 6);
                                    dt.IsAllInvoiced = (await DB.SQLGetId(SQLdta, 10) <= 0);
                                    dt.IsContact = false;
                                    dt.VccBalance = await DB.SQLGetDecimal(SQLdta, 13);
                                    if (dt.ID > 0 && !details.Contains(dt))
                                    {
                                        details.Add(dt);
                                    }

                                    dt = new BillingAccountDetails();
                                    dt.ID = await DB.SQLGetId(SQLdta, 3);
                                    dt.Balance = await DB.SQLGetDecimal(SQLdta, 7);
                                    dt.IsAllInvoiced = (await DB.SQLGetId(SQLdta, 11) <= 0);
                                    dt.IsContact = false;
                                    dt.VccBalance = await DB.SQLGetDecimal(SQLdta, 13);
                                    if (dt.ID > 0 && !details.Contains(dt))
                                    {
                                        details.Add(dt);
                                    }
                                }
                            }
                        }
                    }

                    // Each entry lands in at most one group. Later groups are only tried when
                    // earlier conditions fail.
                    if (details.Count > 0)
                    {
                        response.Result = true;
                        foreach (BillingAccountDetails d in details)
                        {
                            // Group 1: a non-zero balance with uninvoiced transactions. This is
                            // reported regardless of venue settings.
                            if (!SdlCache.IsZero(d.Balance) && !d.IsAllInvoiced)
                            {
                                if (d.IsContact)
                                {
                                    msg1 += await SdlContact.GetNameSurname(d.ID, null, null);
                                }
                                else
                                {
                                    msg1 += await GarletorAccount.GetName(d.ID, null, null);
                                }
                                msg1 += "\n";
                            }
                            else if (!SdlCache.IsZero(d.Balance) && d.IsAllInvoiced && !venue.AllowCheckOutWithBalance)
                            {
                                if (d.IsContact)
                                {
                                    msg2 += await SdlContact.GetNameSurname(d.ID, null, null);
                                }
                                else
                                {
                                    msg2 += await GarletorAccount.GetName(d.ID, null, null);
                                }
                                msg2 += "\n";
                            }
                            else if (SdlCache.IsZero(d.Balance) && !d.IsAllInvoiced && !venue.AllowCheckOutWithoutInvoice)
                            {
                                if (d.IsContact)
                                {
                                    msg3 += await SdlContact.GetNameSurname(d.ID, null, null);
                                }
                                else
                                {
                                    msg3 += await GarletorAccount.GetName(d.ID, null, null);
                                }
                                msg3 += "\n";
                            }
                            else if (((folio.ChargeMaster && (folio.GroupReservationFolio < 0 || folio.GroupReservationFolio == folio.ReservationID))) || !folio.ChargeMaster)
                            {
                                if (SdlCache.ActiveVenue.ProcessVirtualCards && !SdlCache.IsZero(d.VccBalance))
                                {
                                    // Assigned rather than appended, so the notice appears once
                                    // however many entries match.
                                    msg4 = "There is an amount outstanding on your Virtual Credit Card that has not been processed. Please process before checking out." + "\n";
                                }
                            }
                        }

                        // The sections are joined in a fixed order and end with the confirmation
                        // question.
                        if (!string.IsNullOrEmpty(msg1) || !string.IsNullOrEmpty(msg2) || !string.IsNullOrEmpty(msg3) || !string.IsNullOrEmpty(msg4))
                        {

                            if (!string.IsNullOrEmpty(msg1))
                            {
                                messages += "The following accounts have an amount outstanding and there are transactions that are not on an invoice for:\n";
                                // Only this section gets an extra blank line after its names.
                                messages += msg1 + "\n";
                            }
                            if (!string.IsNullOrEmpty(msg2))
                            {
                                messages += "The following accounts have an amount outstanding for:\n";
                                messages += msg2;
                            }
                            if (!string.IsNullOrEmpty(msg3))
                            {
                                messages += "The following accounts have transactions that are not on an invoice for:\n";
                                messages += msg3;
                            }
                            if (!string.IsNullOrEmpty(msg4))
                            {
                                messages += msg4;
                            }
                            messages += "\nChange Status to Active Out ?";

                        }
                    }
                }
            }
            catch
            {
                // A failure gives an empty message, while Result may already have been set to
                // true.
                messages = "";
            }

            response.MessageText = messages;
            return response;
        }

        #endregion
    }
}
