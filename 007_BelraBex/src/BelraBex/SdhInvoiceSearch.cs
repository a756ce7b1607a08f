/*
 * Finds invoices and turns them into rows for a search view. SearchCasualInvoices and
 * SearchInvoices each build a SQL query that selects only invoice IDs, joining reservations and
 * the shared contacts table, and then load the full invoice models for those IDs.
 * GetSearchInvoicesStruct maps loaded models onto SearchInvoicesStruct rows with a resolved
 * customer name and user display name. Each public method wraps a failure in a new exception that
 * carries the original as inner exception.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;

namespace BelraBex
{
    public class SdhInvoiceSearch
    {
        /// <summary>
        /// Returns invoices with neither an account nor a reservation whose issue date lies between
        /// midnight of start and end exactly as given, so an end at midnight leaves out the rest of
        /// that day. When no row matches, the result is null rather than an empty list, because the
        /// list is created only for the first invoice found.
        /// </summary>
        public static async Task<List<SdhInvoiceModel>> SearchCasualInvoices(DateTime start, DateTime end)
        {
            List<SdhInvoiceModel> invArr = null;
            try
            {
                string Sql = "SELECT SdInvoices.InvoiceID";
                Sql = Sql + " FROM SdInvoices WITH (NOLOCK)";
                Sql = Sql + " LEFT OUTER JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID";
                // The contacts table name comes from SdlCache.GetSharedTableName. It is used
                // twice, once for the join and once in the join condition.
                Sql = Sql + " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID";
                Sql = Sql + " WHERE SdInvoices.InvoiceID IS NOT NULL";
                Sql = Sql + " AND SdInvoices.AccountID IS NULL";
                Sql = Sql + " AND SdInvoices.ReservationID IS NULL";

                Sql = Sql + " AND SdInvoices.IssueDate>=@FromDate";
                Sql = Sql + " AND SdInvoices.IssueDate<=@ToDate";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Sql);
                    DB.AddParameter("@FromDate", DbType.DateTime, start.Date, ParameterDirection.Input);
                    DB.AddParameter("@ToDate", DbType.DateTime, end, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Each ID is loaded in full, one at a time, through buildInvArr while
                            // the reader is still open.
                            buildInvArr(await DB.SQLGetId(SQLdta, 0), ref invArr);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not search for invoices", Ex);
            }
            return invArr;
        }

        /// <summary>
        /// Null input gives an empty list. The customer name is chosen in this order: the account
        /// name when AccountID is positive, otherwise the guest name when ReservationID is
        /// positive, otherwise the fixed cash-sale text. For example, AccountID 0 with
        /// ReservationID 15 shows the guest name of reservation 15.
        /// </summary>
        public static async Task<List<SearchInvoicesStruct>> GetSearchInvoicesStruct(List<SdhInvoiceModel> pInvoices)
        {
            List<SearchInvoicesStruct> invoices = new List<SearchInvoicesStruct>();
            if (pInvoices == null)
            {
                return invoices;
            }
            try
            {
                foreach (var item in pInvoices)
                {
                    SearchInvoicesStruct invoice = new SearchInvoicesStruct();

                    string customerName = "";
                    if (item.AccountID > 0)
                    {
                        customerName = GarletorAccount.GetAccountName(item.AccountID);
                    }
                    else if (item.AccountID <= 0 && item.ReservationID > 0)
                    {
                        customerName = await SdhReservation.GetGuestName(item.ReservationID);
                    }
                    else
                    {
                        customerName = "Cash Sale Invoice";
                    }
                    bool isCancelled = false;
                    if (item.IsCancelled)
                    {
                        isCancelled = true;
                    }
                    else
                    {
                        isCancelled = false;
                    }

                    // The user's display name is looked up per invoice from its UserID.
                    string userDisplayName = SdlUser.UserDisplayName(item.UserID);

                    invoice.InvoiceID = item.InvoiceID;
                    invoice.InvoiceDate = item.IssueDate;
                    invoice.Comments = item.Comments;
                    invoice.InvoiceTo = customerName;
                    invoice.User = userDisplayName;
                    invoice.IsCancelled = isCancelled;
                    invoice.ReservationID = item.ReservationID;
                    invoice.CreatedDate = item.DateCreated;
                    invoice.CancelledDate = item.CancelDate;
                    invoice.ESDPrinted = item.ESDPrinted;
                    invoice.ESDRequireAuthenticationCode = item.ESDRequireAuthenticationCode;
                    invoice.ESDHasNoLineItems = item.ESDHasNoLineItems;
                    invoices.Add(invoice);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not search for invoices", Ex);
            }
            return invoices;
        }

        /// <summary>
        /// Builds a query from whichever criteria are set and loads the matching invoices through
        /// SdhInvoice.LoadByIDs. A positive mInvoiceID starts from a direct ID lookup without the
        /// joins; otherwise the joined query is used. Each further criterion narrows the result
        /// with AND.
        /// </summary>
        public static async Task<List<SdhInvoiceModel>> SearchInvoices(Criteria pSearch)
        {
            try
            {
                string Sql;
                if (pSearch.mInvoiceID > 0)
                {
                    Sql = "SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.InvoiceID=" + pSearch.mInvoiceID.ToString();
                }
                else
                {
                    Sql = "SELECT SdInvoices.InvoiceID";
                    Sql = Sql + " FROM SdInvoices WITH (NOLOCK)";
                    Sql = Sql + " LEFT OUTER JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID";
                    Sql = Sql + " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID";
                    Sql = Sql + " WHERE SdInvoices.InvoiceID IS NOT NULL";
                }
                // Names are trimmed, and the parameter values below wrap them in %, so they match
                // anywhere inside the contact's first or last name.
                if (pSearch.mFirstName.Trim().Length > 0)
                {
                    Sql = Sql + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname LIKE @FirstName";
                }
                if (pSearch.mLastName.Trim().Length > 0)
                {
                    Sql = Sql + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".LastName LIKE @LastName";
                }
                if (pSearch.mAccountID > 0)
                {
                    Sql = Sql + " AND SdInvoices.AccountID=" + pSearch.mAccountID.ToString();
                }
                if (pSearch.mReservationID > 0)
                {
                    Sql = Sql + " AND SdInvoices.ReservationID=" + pSearch.mReservationID.ToString();
                }
                // All selected date kinds share one range and are combined with AND. Choosing both
                // issued and created dates returns only invoices where both dates fall in the
                // range. The cancelled option also requires the invoice to be cancelled.
                if (pSearch.mOnDate)
                {
                    if (pSearch.mOnInvoiced)
                    {
                        Sql = Sql + " AND SdInvoices.IssueDate>=@FromDate";
                        Sql = Sql + " AND SdInvoices.IssueDate<=@ToDate";
                    }
                    if (pSearch.mOnCreated)
                    {
                        Sql = Sql + " AND SdInvoices.DateCreated>=@FromDate";
                        Sql = Sql + " AND SdInvoices.DateCreated<=@ToDate";
                    }
                    if (pSearch.mOnCancelled)
                    {
                        Sql = Sql + " AND SdInvoices.CancelDate>=@FromDate";
                        Sql = Sql + " AND SdInvoices.CancelDate<=@ToDate";
                        Sql = Sql + " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(true);
                    }
                }
                List<int> invoiceIDs = new List<int>();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Sql);
                    // Parameters are added under the same conditions that put their placeholders
                    // into the SQL above, so the two sets of checks must change together.
                    if (pSearch.mFirstName.Trim().Length > 0)
                    {
                        DB.AddParameter("@FirstName", DbType.String, "%" + pSearch.mFirstName.Trim() + "%", ParameterDirection.Input);
                    }
                    if (pSearch.mLastName.Trim().Length > 0)
                    {
                        DB.AddParameter("@LastName", DbType.String, "%" + pSearch.mLastName.Trim() + "%", ParameterDirection.Input);
                    }
                    if (pSearch.mOnDate)
                    {
                        DB.AddParameter("@FromDate", DbType.DateTime, pSearch.mFromDate.Date, ParameterDirection.Input);
                        // The range runs from midnight of mFromDate to one second before the day
                        // after mToDate. A mToDate at midnight therefore covers that whole day up
                        // to 23:59:59, while a mToDate that already has a time of day is pushed on
                        // by almost a full day.
                        DB.AddParameter("@ToDate", DbType.DateTime, pSearch.mToDate.AddDays(1).AddSeconds(-1), ParameterDirection.Input);
                    }

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            invoiceIDs.Add((await DB.SQLGetId(SQLdta, 0)));
                        }
                    }
                }
                return await SdhInvoice.LoadByIDs(invoiceIDs);
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not search for invoices", Ex);
            }
        }

        /// <summary>
        /// Loads the invoice by blocking on SdhInvoice.Load, then sets the caller's list through
        /// ref. The first call creates a one-item list; later calls replace it with a new copy that
        /// has the invoice appended.
        /// </summary>
        private static void buildInvArr(int pInvID, ref List<SdhInvoiceModel> pInvArr)
        {
            List<SdhInvoiceModel> tempInvArr = null;
            SdhInvoiceModel adhInvoice = SdhInvoice.Load(pInvID).Result;
            if (pInvArr == null)
            {
                pInvArr = new List<SdhInvoiceModel>() { adhInvoice };
            }
            else
            {
                tempInvArr = new List<SdhInvoiceModel>();
                for (int i = 0; i < pInvArr.Count; i++)
                {
                    tempInvArr.Add(pInvArr[i]);
                }
                tempInvArr.Add(adhInvoice);
            }
            if (tempInvArr != null)
            {
                pInvArr = tempInvArr;
            }
        }
    }
}
