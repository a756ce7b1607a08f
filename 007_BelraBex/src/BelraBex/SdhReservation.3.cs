/*
 * Reads and updates reservation billing data with SQL built as strings and run through
 * DatabaseHandler. It covers the accounts and contacts to settle at check-out, the
 * payment-responsible account, deposit settings, refundable balances and the channel, and it
 * rewrites a contact's special request inside reservation remarks. Each method opens its own
 * IDatabase handle in a using block, sets the command with CreateCommand and, where needed,
 * AddParameter, and then reads rows by column index, so a SELECT's column order and its reader
 * indexes must change together. GetActivityLogs runs no SQL of its own; it compares a stored
 * reservation with an edited one and returns readable change messages. Most methods wrap failures
 * in a new Exception that keeps the original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using System.Linq;

using System.Data;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;

namespace BelraBex
{
    public partial class SdhReservation
    {
        #region Taks Methods

        /// <summary>
        /// Builds the list of parties that can be billed at check-out: one entry per reservation
        /// contact row, plus the booked-by, payment-responsibility and second
        /// payment-responsibility accounts of each reservation. Each entry carries a balance and a
        /// flag that is true when the count of matching uninvoiced transactions is zero. The ID can
        /// be a single reservation, a conference, or a group head when pEntireGroup is set.
        /// </summary>
        public static async  Task<List<BillingAccountDetails>> GetCheckOutBillingAccounts(Int32 pResID, Boolean pEntireGroup, Boolean pIsConference)
        {
            // The venue setting decides whether the contact's uninvoiced count also requires
            // PaymentTypeID IS NULL.
            SdlVenueInfoModel venue = SdlCache.ActiveVenue;
            List<BillingAccountDetails> details = new List<BillingAccountDetails>();

            try
            {
                // Column layout read below: 0 ContactID; 1-3 the three account IDs; 4 contact
                // amount; 5-7 the account amounts; 8-11 uninvoiced counts for contact, booked-by,
                // payment resp and payment resp 2; 12 ReservationID. A missing account is replaced
                // by -1 through ISNULL, so its amount and count subqueries match no account.
                String strSQL = "SELECT C.ContactID,R.Other_AccountID,R.Agent_AccountID,R.Agent2_AccountID,((ISNULL((" + getStr("SUM(T.Amount)") + getTranStr(true, "") + "),0))),((ISNULL((" + getStr("SUM(T.Amount)") + getTranStr(false, "ISNULL(R.Other_AccountID,-1)") + "),0)) + (" + getAllocStr("ISNULL(R.Other_AccountID,-1)") + ")) AS BookedByAmount,((ISNULL((" + getStr("SUM(T.Amount)") + getTranStr(false, "ISNULL(R.Agent_AccountID,-1)") + "),0)) + (" + getAllocStr("ISNULL(R.Agent_AccountID,-1)") + ")) AS PayRespAmount,((ISNULL((" + getStr("SUM(T.Amount)") + getTranStr(false, "ISNULL(R.Agent2_AccountID,-1)") + "),0)) + (" + getAllocStr("ISNULL(R.Agent2_AccountID,-1)") + ")) AS PayResp2Amount,(" + getStr("COUNT(*)") + getCommString() + (venue.ManageByInvoiceControl ? " AND PaymentTypeID IS NULL" : "") + " AND T.AccountID IS NULL AND T.ContactID = C.ContactID AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND x.InvoiceID IN (SELECT I.InvoiceID from SdInvoices I where i.ReservationID=r.ReservationID and I.ContactID=c.ContactID and i.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + "))) AS ContactIsInvoiced,(" + getStr("COUNT(*)") + getCommString() + " AND T.AccountID=ISNULL(R.Other_AccountID,-1) AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND x.InvoiceID IN (SELECT I.InvoiceID from SdInvoices I where i.ReservationID=r.ReservationID and I.AccountID=ISNULL(R.Other_AccountID,-1) and i.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + "))) AS BookedByIsInvoiced,(" + getStr("COUNT(*)") + getCommString() + " AND T.AccountID=ISNULL(R.Agent_AccountID,-1) AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND x.InvoiceID IN (SELECT I.InvoiceID from SdInvoices I where i.ReservationID=r.ReservationID and I.AccountID=ISNULL(R.Agent_AccountID,-1) and i.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + "))) AS PaymentRespIsInvoiced,(" + getStr("COUNT(*)") + getCommString() + " AND T.AccountID=ISNULL(R.Agent2_AccountID,-1) AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND x.InvoiceID IN (SELECT I.InvoiceID from SdInvoices I where i.ReservationID=r.ReservationID and I.AccountID=ISNULL(R.Agent2_AccountID,-1) and i.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + "))) AS PaymentResp2IsInvoiced,R.ReservationID";
                // Every contact row of a reservation repeats that reservation's three account
                // columns, which is why the loop reads them only when the reservation changes.
                strSQL += " FROM SxReservationContacts C WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=C.ReservationID";
                // Conferences match on the ID alone and skip the HaveAccount filter that single
                // and group reservations use.
                if (pIsConference)
                {
                    strSQL = strSQL + " WHERE C.ReservationID=@ResID";
                }
                else 
                { 
                    // Outside conferences, only contacts marked HaveAccount are returned.
                    strSQL = strSQL + " WHERE C.HaveAccount = " + DatabaseHandler.SQLBoolean(true);
                    if (pEntireGroup)
                    {
                        // AND binds tighter than OR in SQL, so IsActive applies only to the
                        // reservation whose ID is @ResID; group members are matched through
                        // Group_ReservationID whatever their IsActive value.
                        strSQL = strSQL + " AND C.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE (Group_ReservationID IS NOT NULL AND Group_ReservationID=@ResID) OR ReservationID=@ResID AND IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
                    }
                    else
                    {
                        strSQL = strSQL + " AND C.ReservationID=@ResID";
                    }
                }

                // @ResID is the only parameter, and the group subquery uses it twice.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    DB.AddParameter("@ResID", DbType.Int32, pResID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // Remembers the reservation of the previous row, starting at -1 so the
                        // first row always adds its account entries.
                        Int32 ID = -1;
                        while (await SQLdta.ReadAsync())
                        {
                            BillingAccountDetails info;
                            // Column 12 is ReservationID and drives the change check below.
                            Int32 tmpID = await DB.SQLGetId(SQLdta, 12);

                            // A contact entry is added for every row with no duplicate check, so
                            // the same contact on several rows yields several entries.
                            info = new BillingAccountDetails();
                            info.ID = await DB.SQLGetId(SQLdta, 0);
                            info.Balance = await DB.SQLGetDecimal(SQLdta, 4);
                            // Column 8 is a COUNT of uninvoiced transactions; a zero count means
                            // everything for this contact is on a live invoice.
                            info.IsAllInvoiced = Convert.ToInt32(await DB.SQLGetId(SQLdta, 8)) == 0;
                            info.IsContact = true;
                            details.Add(info);

                            // Account entries are read only when this row's reservation differs
                            // from the previous row's. The check looks at the previous row alone,
                            // so the Contains test below is what stops a repeated account.
                            if (ID != tmpID)
                            {
                                ID = tmpID;
                                info = new BillingAccountDetails();
                                // Booked-by account: ID from column 1, amount from column 5,
                                // uninvoiced count from column 9.
                                info.ID = await DB.SQLGetId(SQLdta, 1);
                                info.Balance = await DB.SQLGetDecimal(SQLdta, 5);
                                info.IsAllInvoiced = Convert.ToInt32(await DB.SQLGetId(SQLdta, 9)) == 0;
                                info.IsContact = false;
                                // IDs of zero or below are left out. Contains uses whatever
                                // equality BillingAccountDetails defines.
                                if (info.ID > 0 && !details.Contains(info))
                                {
                                    details.Add(info);
                                }

                                info = new BillingAccountDetails();
                                // Payment-responsibility account: columns 2, 6 and 10, with the
                                // same filter.
                                info.ID = await DB.SQLGetId(SQLdta, 2);
                                info.Balance = await DB.SQLGetDecimal(SQLdta, 6);
                                info.IsAllInvoiced = Convert.ToInt32(await DB.SQLGetId(SQLdta, 10)) == 0;
                                info.IsContact = false;
                                if (info.ID > 0 && !details.Contains(info))
                                {
                                    details.Add(info);
                                }

                                info = new BillingAccountDetails();
                                // Second payment-responsibility account: columns 3, 7 and 11.
                                info.ID = await DB.SQLGetId(SQLdta, 3);
                                info.Balance = await DB.SQLGetDecimal(SQLdta, 7);
                                info.IsAllInvoiced = Convert.ToInt32(await DB.SQLGetId(SQLdta, 11)) == 0;
                                info.IsContact = false;
                                if (info.ID > 0 && !details.Contains(info))
                                {
                                    details.Add(info);
                                }
                            }

                        }
                    }
                }
            }
            catch
            {
            }
            // This line is also reached after the empty catch, so a failure anywhere returns the
            // entries read so far, possibly none.
            return details;
        }

        /// <summary>
        /// Returns the reservation's Agent_AccountID as PaymentResponsibilityID, together with its
        /// ContactID. A negative ID returns a default object without querying. Zero is queried, and
        /// when no row matches the defaults are also returned.
        /// </summary>
        public static async  Task<PaymentResponsibility> GetPaymentResponsibility(int pResID)
        {
            PaymentResponsibility respInfo = new PaymentResponsibility();
            if (pResID < 0)
            {
                return respInfo;
            }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    String strSQL;

                    // The ID is an Int32 concatenated into the SQL text, not passed as a
                    // parameter.
                    strSQL = "SELECT Agent_AccountID, ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID = " + pResID;

                    DB.CreateCommand(strSQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // Only the first row is read; ReservationID is expected to match at
                            // most one reservation.
                            respInfo.PaymentResponsibilityID = await DB.SQLGetId(SQLdta, 0);
                            respInfo.ContactID = await DB.SQLGetId(SQLdta, 1);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any database failure reaches the caller wrapped, with the original as its inner
                // exception.
                throw new Exception("Could not load the account details", ex);
            }
            return respInfo;
        }

        /// <summary>
        /// Writes a contact's changed comment into the Remarks of every reservation the contact is
        /// linked to. Old and new text are matched as "First Last comment". It returns false
        /// without touching the database when the contact ID is not positive or both comments are
        /// empty. Otherwise it returns true only if every UPDATE affected a row, which includes the
        /// case where the contact has no reservations.
        /// </summary>
        public static async  Task<bool> UpdateContactRemarks(SdlContactModel pContact, string pOldSpecReq)
        {
            if (pContact.ContactID <= 0 || (String.IsNullOrEmpty(pOldSpecReq) && String.IsNullOrEmpty(pContact.Comment)))
            {
                return false;
            }

            // The name prefix lets the old text be found inside the remarks. Example: Ann Lee with
            // old "Vegan" searches for "Ann Lee Vegan" and replaces it with "Ann Lee " plus the
            // new comment.
            pOldSpecReq = pContact.Firstname + " " + pContact.Lastname + " " + pOldSpecReq;
            string newSpecReq =  pContact.Firstname + " " + pContact.Lastname + " " + pContact.Comment;
            // Gets one entry per UPDATE that affected no rows; only its count is used.
            List<bool> errors = new List<bool>();
            List<SdhReservationModel> resers = new List<SdhReservationModel>();

            try
            {
                // Collects all reservations first, and the reader is closed before the updates,
                // because the same handle runs each UPDATE afterwards.
                String strSQL = "SELECT ReservationID, Remarks FROM SdReservations WITH (NOLOCK) WHERE ReservationID IN (SELECT ReservationID FROM SxReservationContacts WITH (NOLOCK) WHERE ContactID = " + pContact.ContactID + ")";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The model is built with the active venue's ID; only ReservationID
                            // and Remarks are filled.
                            SdhReservationModel info = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                            info.ReservationID = await DB.SQLGetId(SQLdta, 0);
                            info.Remarks = await DB.SQLGetString(SQLdta, 1);

                            resers.Add(info);
                        }
                    }

                    if (resers != null && resers.Count > 0)
                    {
                        foreach (SdhReservationModel reser in resers)
                        {
                            String remarks = string.Empty;
                            if (!string.IsNullOrEmpty(reser.Remarks))
                            {
                                // An empty new comment keeps the remarks as they are, but the row
                                // is still written back.
                                if (string.IsNullOrEmpty(pContact.Comment))
                                {
                                    remarks = reser.Remarks;
                                }
								else if (reser.Remarks.Contains(pOldSpecReq))
                                {
                                    // Replace changes every occurrence of the old text, not just
                                    // the first.
                                    remarks = reser.Remarks.Replace(pOldSpecReq, newSpecReq);
                                }
                                else
                                {
                                    // When the old text is not found, the new request is appended
                                    // on a new line and the remarks keep their existing text.
                                    remarks = reser.Remarks + "\r\n" + newSpecReq;
                                }
                            }
                            else
                            {
                                // Empty remarks get a leading line break here, which the trimming
                                // below removes. Example: no remarks and comment "Late" gives
                                // "\r\nAnn Lee Late", stored as "Ann Lee Late".
                                remarks = "\r\n" + newSpecReq;
                            }

                            // Each of these four checks cuts two characters, assuming a CR LF
                            // pair, from the start or end of the text.
                            if (remarks.StartsWith("\r")) remarks = remarks.Substring(2);
                            if (remarks.StartsWith("\n")) remarks = remarks.Substring(2);
                            if (remarks.EndsWith("\n")) remarks = remarks.Substring(0, remarks.Length - 2);
                            if (remarks.EndsWith("\r")) remarks = remarks.Substring(0, remarks.Length - 2);

                            // Remarks goes in as a parameter, while the ID is concatenated into
                            // the SQL text.
                            strSQL = "UPDATE SdReservations SET Remarks = @Remarks WHERE ReservationID = " + reser.ReservationID;

                            DB.CreateCommand(strSQL, null);
                            DB.AddParameter("@Remarks", DbType.String, remarks, ParameterDirection.Input);
                            // An update that affects no row is recorded as a failure, but the loop
                            // goes on with the remaining reservations.
                            if (await DB.ExecuteNonQuery() <= 0)
                            {
                                errors.Add(true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // All failures, including one part-way through the updates, surface as a single
                // wrapped exception. Updates already run are not undone here.
                throw new Exception("Could not Update Contact Remarks", ex);
            }

            // True when no update came back with zero rows affected.
            return errors.Count == 0;
        }

        /// <summary>
        /// Saves the deposit settings of one reservation. It returns true only when exactly one row
        /// changed, and false without querying when ReservationID is not positive.
        /// </summary>
        public static async  Task<Boolean> SaveDepositValues(ReservationDepositValues pDepVals)
        {
            if (pDepVals.ReservationID <= 0)
            {
                return false;
            }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    String strSQL;

                    // The CASE reads the DepositDate already stored, not the new one. If the
                    // stored date is after DateArrival, the arrival date is written; otherwise
                    // @DepositDate is. The numeric values are concatenated into the SQL text.
                    strSQL = "UPDATE SdReservations SET DepositDate=(CASE When DepositDate > DateArrival THEN DateArrival Else @DepositDate END),DepositPercentage=" + pDepVals.DepositPercentage + ",DepositAmount=" + pDepVals.DepositAmount + ",CustomDeposit=" + DatabaseHandler.SQLBoolean(pDepVals.CustomDeposit) + ",DepositDateType=" + pDepVals.DepositDateType + ",DepositNoDays=" + pDepVals.DepositNoDays + " WHERE ReservationID=" + pDepVals.ReservationID;

                    DB.CreateCommand(strSQL, null);
                    // Date drops the time part, so only the calendar day is stored.
                    DB.AddParameter("@DepositDate", DbType.DateTime, pDepVals.DepositDate.Date, ParameterDirection.Input);
                    return await DB.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Update Reservation Deposit Values", ex);
            }
        }

        /// <summary>
        /// Lists per-reservation, per-account and per-contact transaction totals that are
        /// candidates for refund. These come from all transactions on inactive reservations, plus
        /// transactions flagged MustRefund on active ones. The results are then filtered by balance
        /// and invoicing.
        /// </summary>
        public static async  Task<List<RefundReservations>> GetRefundReservations(Boolean pShowProcessed, Boolean pGuest = false, Boolean pCompany = false, Boolean pAccount = false, Int32 pPayBy = -1)
        {
            List<RefundReservations> resers = new List<RefundReservations>();

            // Cancelled transactions (those with a Cancel_TransactionID) are excluded in both
            // halves of the UNION.
            String strSQL2 = " AND X.Cancel_TransactionID IS NULL";
            Boolean addParam = false;
            // pGuest is checked first, so it wins over pCompany and pAccount; guest rows are those
            // with no AccountID.
            if (pGuest)
            {
                strSQL2 += " AND X.AccountID IS NULL";
            }
            else if (pCompany || pAccount)
            {
                strSQL2 += " AND X.AccountID IS NOT NULL";
                // -1 means no account filter; any other value adds the @PayBy parameter, and
                // addParam records that it must be bound.
                if (pPayBy != -1)
                {
                    strSQL2 += " AND X.AccountID = @PayBy";
                    addParam = true;
                }
            }
            // Columns: 0 summed amount; 1 ReservationID; 2 Conf_ReservationID for conferences,
            // else -1; 3 ContactID; 4 AccountID; 5 account name, or title plus first and last name
            // for a contact; 6 IsActive; 7 AccountTypeID or -1. The same strSQL2 filter is
            // inserted into both halves of the UNION.
            String strSQL = "SELECT SUM(SdTransactions.Amount),SdTransactions.ReservationID,(case when R.IsConference = 1 then (SELECT R.Conf_ReservationID) else (SELECT -1) end),SdTransactions.ContactID,SdTransactions.AccountID,(CASE WHEN (SdTransactions.AccountID > 0) THEN (SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=SdTransactions.AccountID) ELSE (SELECT T.Name + ' ' + ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'') FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) ON C.TitleID=T.TitleID WHERE C.ContactID=SdTransactions.ContactID) END),R.IsActive,(CASE WHEN (SdTransactions.AccountID > 0) THEN (SELECT A.AccountTypeID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=SdTransactions.AccountID) ELSE (SELECT -1) END) FROM (SELECT X.ReservationID,X.AccountID,X.ContactID,X.Amount FROM SdReservations RX WITH (NOLOCK) INNER JOIN SdTransactions X WITH (NOLOCK) ON X.ReservationID=RX.ReservationID WHERE RX.IsActive=" + DatabaseHandler.SQLBoolean(false) + strSQL2 + " UNION ALL SELECT X.ReservationID,X.AccountID,X.ContactID,X.Amount FROM SdTransactions X WITH (NOLOCK) INNER JOIN SdReservations RX WITH (NOLOCK) ON RX.ReservationID=X.ReservationID WHERE RX.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND X.MustRefund=" + DatabaseHandler.SQLBoolean(true) + strSQL2 + ") SdTransactions INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=SdTransactions.ReservationID GROUP BY SdTransactions.ReservationID,SdTransactions.AccountID,SdTransactions.ContactID,R.IsConference,R.Conf_ReservationID,R.IsActive";
            try
            {
                List<RefundReservations> tmpResers = new List<RefundReservations>();

                decimal balance;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    // A timeout of 0 is passed to the handler's SetCommandTimeout for this query.
                    DB.SetCommandTimeout(0);
                    if (addParam)
                    {
                        DB.AddParameter("@PayBy", DbType.Int32, pPayBy, ParameterDirection.Input);
                    }
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            RefundReservations item;
                            item = new RefundReservations();
                            balance = await DB.SQLGetDecimal(SQLdta, 0);
                            Int32 resID = await DB.SQLGetId(SQLdta, 1);
                            Int32 confID = await DB.SQLGetId(SQLdta, 2);
                            Int32 contactID = await DB.SQLGetId(SQLdta, 3);
                            Int32 accountID = await DB.SQLGetId(SQLdta, 4);
                            item.ReservationID = resID;
                            item.ConferenceID = confID;
                            item.AccountID = accountID;
                            item.ContactID = contactID;
                            item.Balance = balance;
                            String accountName = await DB.SQLGetString(SQLdta, 5);
                            // The display name is trimmed because empty title or name parts leave
                            // spaces around the joined text.
                            item.PaymentBy = accountName.Trim();
                            Boolean isActive = await DB.SQLGetBoolean(SQLdta, 6);
                            item.IsActive = isActive;
                            int accountTypeID = await DB.SQLGetId(SQLdta, 7);
                            item.AccountTypeID = accountTypeID;
                            tmpResers.Add(item);
                        }
                    }
                }

                // The second pass calls SdhInvoice.IsReservationFullyInvoiced only for zero
                // balances, since && stops at balance == 0.
                for (int i = 0; i < tmpResers.Count; i++)
                {
                    balance = tmpResers[i].Balance;
                    // A zero balance is listed only when the reservation, account and contact are
                    // fully invoiced. This holds whatever pShowProcessed is set to.
                    if ((balance == 0) && (await SdhInvoice.IsReservationFullyInvoiced(tmpResers[i].ReservationID, tmpResers[i].AccountID, tmpResers[i].ContactID)))
                    {
                        RefundReservations tmpMR = tmpResers[i];
                        tmpMR.Balance = balance;
                        resers.Add(tmpMR);
                    }
                    else if (balance != 0 && !pShowProcessed)
                    {
                        RefundReservations tmpMR = tmpResers[i];
                        tmpMR.Balance = balance;
                        resers.Add(tmpMR);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Get Refund Reservations", ex);
            }

            return resers;
        }

        /// <summary>
        /// Returns the ChannelID stored on the reservation. It returns -1 when the ID is not
        /// positive or no row matches, and wraps any database error.
        /// </summary>
        public static async  Task<Int32> GetChannelID(Int32 pReservationID)
        {
            if (pReservationID <= 0)
            {
                return -1;
            }
            try
            {
                String strSQL;

                strSQL = "SELECT ChannelID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pReservationID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Get ChannelID", ex);
            }
            return -1;
        }

        /// <summary>
        /// Compares the stored reservation (pDBReservation) with the edited one and returns one
        /// readable message per changed field. If either argument is null it returns null rather
        /// than an empty list. As a side effect, a -2 in OtherAccID, AgentID or AgentID2 on
        /// pReservation is rewritten to -1.
        /// </summary>
        public static async Task<List<string>> GetActivityLogs(SdhReservationModel pDBReservation, SdhReservationModel pReservation)
        {
            if (pDBReservation == null || pReservation == null)
            { 
                return null;
            }

            List<string> activityLogs = new List<string>();

            // If either reservation has no positive ID, only the guest counts are compared.
            if (pDBReservation.ReservationID <= 0 || pReservation.ReservationID <= 0)
            {
                // Only pax bed changes are logged here.
                if (pReservation.Adults != pDBReservation.Adults)
                {
                    activityLogs.Add("Reservation adults changed from " + pDBReservation.Adults + " to " + pReservation.Adults);
                }
                if (pReservation.Child1 != pDBReservation.Child1)
                {
                    activityLogs.Add("Reservation child1 changed from " + pDBReservation.Child1 + " to " + pReservation.Child1);
                }
                if (pReservation.Child2 != pDBReservation.Child2)
                {
                    activityLogs.Add("Reservation child2 changed from " + pDBReservation.Child2 + " to " + pReservation.Child2);
                }
                if (pReservation.Child3 != pDBReservation.Child3)
                {
                    activityLogs.Add("Reservation child3 changed from " + pDBReservation.Child3 + " to " + pReservation.Child3);
                }
                return activityLogs;
            }

            // Only the calendar day is compared, so a change in time alone is not logged.
            if (pReservation.DateArrival.Date != pDBReservation.DateArrival.Date)
            {
                activityLogs.Add("User changed arrival date from " + pDBReservation.DateArrival.ToString("dd MMMM yyyy") + " to " + pReservation.DateArrival.ToString("dd MMMM yyyy"));
            }

            // No need to track departure date changing for activities venues.
            string venueType = SdlCache.ActiveVenue.VenueType;

            if (pReservation.DateDeparture.Date != pDBReservation.DateDeparture.Date && venueType != "Activities")
            {
                activityLogs.Add("User changed departure date from " + pDBReservation.DateDeparture.ToString("dd MMMM yyyy") + " to " + pReservation.DateDeparture.ToString("dd MMMM yyyy"));
            }

            if (pReservation.Adults != pDBReservation.Adults)
            {
                activityLogs.Add("Reservation adults changed from " + pDBReservation.Adults + " to " + pReservation.Adults);
            }
            if (pReservation.Child1 != pDBReservation.Child1)
            {
                activityLogs.Add("Reservation child1 changed from " + pDBReservation.Child1 + " to " + pReservation.Child1);
            }
            if (pReservation.Child2 != pDBReservation.Child2)
            {
                activityLogs.Add("Reservation child2 changed from " + pDBReservation.Child2 + " to " + pReservation.Child2);
            }
            if (pReservation.Child3 != pDBReservation.Child3)
            {
                activityLogs.Add("Reservation child3 changed from " + pDBReservation.Child3 + " to " + pReservation.Child3);
            }
            if (pDBReservation.Remarks != pReservation.Remarks) {
                // Line breaks and tabs become spaces on both sides. The stored text is also
                // trimmed and the comparison ignores case, so edits to whitespace or case alone
                // add no log.
                string newremark = System.Text.RegularExpressions.Regex.Replace(pReservation.Remarks, @"[\n\r\t]", " ");
                string Oldremark = System.Text.RegularExpressions.Regex.Replace(pDBReservation.Remarks.Trim(), @"[\n\r\t]", " ");

                if (String.Compare(Oldremark,newremark,true) != 0)
                {
                    // An empty stored remark, after trimming, is logged as an addition instead of
                    // a change.
                    if (String.IsNullOrEmpty(pDBReservation.Remarks.Trim()))
                    {
                        activityLogs.Add("User added reservation remarks '" + newremark + "'");
                    }
                    else
                    {
                        activityLogs.Add("User changed reservation remarks from '" + Oldremark + "'  to  '" + newremark + "'");
                    }
                }
               
            }
            
            if (pDBReservation.IntTourOperatorID != pReservation.IntTourOperatorID)
            {
                // Logged only when at least one side has a positive operator ID; the names come
                // from the cached Accounts list.
                if (pDBReservation.IntTourOperatorID > 0 || pReservation.IntTourOperatorID > 0) 
                { 
                    string intTOAccName1 = string.Empty;
                    string intTOAccName2 = string.Empty;
                    if (pDBReservation.IntTourOperatorID > 0) 
                        intTOAccName1 = SdlCache.Accounts.FirstOrDefault(A => A.mAccountID == pDBReservation.IntTourOperatorID).mName;
                    if (pReservation.IntTourOperatorID > 0)
                        intTOAccName2 = SdlCache.Accounts.FirstOrDefault(A => A.mAccountID == pReservation.IntTourOperatorID).mName;

                    // Each part is added only when a name was found, so a missing side just leaves
                    // out its "from" or "to" part.
                    string log = "User changed Int tour operator ";
                    if (pDBReservation.IntTourOperatorID > 0 && !string.IsNullOrEmpty(intTOAccName1))
                    {
                        log = log + " from '" + intTOAccName1 + "'";
                    }
                    if (pReservation.IntTourOperatorID > 0 && !string.IsNullOrEmpty(intTOAccName2))
                    {
                        log = log +" to '" + intTOAccName2 + "'";
                    }
                    activityLogs.Add(log);
                }
            }

            // -2 on the edited reservation is treated as no account (-1), the same as the stored
            // value.
            if (pReservation.OtherAccID == -2)
            {
                pReservation.OtherAccID = -1;
            }
            if (pDBReservation.OtherAccID != pReservation.OtherAccID)
            {
                // "Guest" stands in for a side with no positive account ID.
                string fromName = "Guest";
                string toName = "Guest";
                if (pDBReservation.OtherAccID > 0)
                {
					fromName = await GarletorAccount.GetName(pDBReservation.OtherAccID);
                }
                if (pReservation.OtherAccID > 0)
                {
					toName = await GarletorAccount.GetName(pReservation.OtherAccID);
                }
                activityLogs.Add("User changed booked by from " + fromName + " to " + toName);
            }
            
            if (pReservation.AgentID == -2)
            {
                pReservation.AgentID = -1;
            }
            if (pDBReservation.AgentID != pReservation.AgentID)
            {
                string fromName = "Guest";
                string toName = "Guest";
                // In this block toName holds the stored account's name and fromName the new one.
                // The message prints toName first, so it still reads old then new.
                if (pDBReservation.AgentID > 0)
                {
					toName = await GarletorAccount.GetName(pDBReservation.AgentID);
                }
                if (pReservation.AgentID > 0)
                {
					fromName = await GarletorAccount.GetName(pReservation.AgentID);
                }
                activityLogs.Add("User changed payment responsibility from " + toName + " to " + fromName);
            }
            if (pReservation.AgentID2 == -2)
            {
                pReservation.AgentID2 = -1;
            }
            // Same pattern for the second payment responsibility, with fromName holding the stored
            // account and toName the new one.
            if (pDBReservation.AgentID2 != pReservation.AgentID2)
            {
                string fromName = "Guest";
                string toName = "Guest";
                if (pDBReservation.AgentID2 > 0)
                {
                    fromName = await GarletorAccount.GetName(pDBReservation.AgentID2);
                }
                if (pReservation.AgentID2 > 0)
                {
                    toName = await GarletorAccount.GetName(pReservation.AgentID2);
                }
                activityLogs.Add("User changed payment responsibility 2 from " + fromName + " to " + toName);
            }
            if (pDBReservation.RateNameID != pReservation.RateNameID)
            {
                // Both rate names are resolved by SdhRateName.GetRateName from their IDs.
                activityLogs.Add("User changed rate from " + SdhRateName.GetRateName(pDBReservation.RateNameID) + " to " + SdhRateName.GetRateName(pReservation.RateNameID));
            }
            if (pDBReservation.WebResNumber != pReservation.WebResNumber)
            {
                activityLogs.Add("User updated web ref number from " + pDBReservation.WebResNumber + " to " + pReservation.WebResNumber);
            }
            if (pDBReservation.ChannelID != pReservation.ChannelID)
            {
                // The channel change is logged with raw IDs, not names.
                activityLogs.Add("User changed channel on reservation from " + pDBReservation.ChannelID + " to " + pReservation.ChannelID);
            }
            return activityLogs;
        }

        #endregion
    }
}
