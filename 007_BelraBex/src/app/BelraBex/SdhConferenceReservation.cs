/*
 * Conference bookings live as a parent row in SdReservations plus child venue-room and
 * accommodation rows that point to it through Conf_ReservationID, and these static methods load,
 * search, save, copy, cancel and re-bill that set. Saving and copying first check every venue for
 * bad dates, bad times and clashes on its product, and only then write each child through
 * SdhReservation. They link the children by GroupReservationFolio and, for accommodation whose
 * dates moved, reverse and regenerate the charges. The allocation methods move accommodation
 * transactions between the conference folio and the guests' own folios. Cancellation either flags
 * the rows directly or, in CancelConfAndTrans, reverses transactions and flags rows inside one
 * database transaction. The static mTranArr list is shared state: getTransactions fills it and
 * changeAccPaymentDateEffective reads it, so within one call they must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using static DatabaseHandlers.DatabaseHandler;
using static BelraBex.DBUtils;

namespace BelraBex
{
    public partial class SdhConferenceReservation
    {
        /// <summary>
        /// Working list of the non-invoiced transactions of one reservation. getTransactions
        /// rebuilds it from scratch and changeAccPaymentDateEffective walks it, so it stays null
        /// when the reservation has no such transactions. Because it is static, every caller of the
        /// class shares the same list.
        /// </summary>
        private static List<SdhTransactionModel> mTranArr;

        /// <summary>
        /// Builds the payer choices for a conference in a fixed order: the agent account and its
        /// payment contact, then the booking account and the booked-by or main guest, then any
        /// extra bill accounts stored for the reservation, and finally, for inactive bookings, the
        /// venue's own account. Example: AgentID 12, OtherAccID 12, ContactID 40, BookedByContactID
        /// 40 and PaymentContactID 40 give two entries, the agent account and contact 40 labelled
        /// "(Main Guest)". The payment contact is skipped because it equals the main guest, and the
        /// other account is skipped because it equals the agent.
        /// </summary>
        public static async Task<List<BillAccount>> LoadBillingAccounts ( SdhReservationModel pConfRes )
        {
            List<BillAccount> billAccounts = new List<BillAccount>();
            BillAccount bill = new BillAccount();

            // Holds the contact already listed as booked-by or main guest, so the
            // additional-accounts loop does not list it twice. It stays -1 when the
            // booking-account branch finds no positive main guest. In that case extra entries
            // whose ContactID is -1 match it and are left out.
            int alreadyAddedID = -1;

            // Agent
            if(pConfRes.AgentID > 0)
            {
                // ContactID -1 marks this entry as an account entry, and AccountID -1 marks the
                // contact entries below. Each entry sets both fields before it is added.
                bill.ContactID = -1;
                bill.AccountID = pConfRes.AgentID;
                bill.DisplayText = GarletorAccount.GetAccountName(pConfRes.AgentID);
                billAccounts.Add(bill);

                // The payment contact is listed here only when it is a real ID and differs from
                // the main guest, because the main guest is labelled and added later in the
                // method.
                if(pConfRes.PaymentContactID != pConfRes.ContactID && pConfRes.PaymentContactID > 0)
                {
                    bill.AccountID = -1;
                    bill.ContactID = pConfRes.PaymentContactID;
                    bill.DisplayText = await SdlContact.GetNameSurname(pConfRes.PaymentContactID) + " (Payment Contact)";
                    billAccounts.Add(bill);
                }
            }

            // Book By/Other Account
            if(pConfRes.OtherAccID > 0)
            {
                // Other
                if(pConfRes.OtherAccID != pConfRes.AgentID)
                {
                    // Skipped when the booking account is the same as the agent, because the agent
                    // branch has already listed that account.
                    bill.ContactID = -1;
                    bill.AccountID = pConfRes.OtherAccID;
                    bill.DisplayText = GarletorAccount.GetAccountName(pConfRes.OtherAccID);
                    billAccounts.Add(bill);
                }

                // Booked By/Main Guest
                if(pConfRes.BookedByContactID == pConfRes.ContactID)
                {
                    // When the booker is also the main guest, a single contact entry covers both
                    // roles and is labelled "(Main Guest)".
                    bill.AccountID = -1;
                    bill.ContactID = pConfRes.BookedByContactID;
                    bill.DisplayText = await SdlContact.GetNameSurname(pConfRes.BookedByContactID) + " (Main Guest)";
                    billAccounts.Add(bill);
                    alreadyAddedID = pConfRes.BookedByContactID;
                }
                else
                {
                    // When the booker is someone else, only the main guest is listed, and only if
                    // its ID is positive. In this branch the booked-by contact gets no entry of
                    // its own.
                    if(pConfRes.ContactID > 0)
                    {
                        bill.AccountID = -1;
                        bill.ContactID = pConfRes.ContactID;
                        bill.DisplayText = await SdlContact.GetNameSurname(pConfRes.ContactID) + " (Main Guest)";
                        billAccounts.Add(bill);
                        alreadyAddedID = pConfRes.ContactID;
                    }
                }
            }
            else
            {
                // Booked By/Main Guest
                bill.AccountID = -1;
                // With no booking account, the booked-by contact is always added, whatever its ID.
                // The name is fetched a second time and given the "(Main Guest)" suffix only when
                // the booker is also the main guest.
                bill.ContactID = pConfRes.BookedByContactID;
                bill.DisplayText = await SdlContact.GetNameSurname(pConfRes.BookedByContactID);
                if(bill.ContactID == pConfRes.ContactID)
                {
                    bill.DisplayText = await SdlContact.GetNameSurname(pConfRes.ContactID) + " (Main Guest)";
                }
                billAccounts.Add(bill);
                alreadyAddedID = pConfRes.BookedByContactID;
            }

            /* remove any partial in ConBillAccount - the above acounts must be valid no matter what */
            await SdhReservation.RemoveConfBillAccount(pConfRes.OtherAccID, pConfRes.ReservationID);
            // Both removals run before GetConfBillAccounts, so the list that is read back already
            // reflects them. They are keyed on the booking account, then the agent account, of
            // this reservation.
            await SdhReservation.RemoveConfBillAccount(pConfRes.AgentID, pConfRes.ReservationID);

            // Additional Bill Accounts inc. Non Guest Payers
            List<BillAccount> additionalAccounts = await SdhReservation.GetConfBillAccounts(pConfRes.ReservationID);
            if ( additionalAccounts != null )
            {
                foreach ( BillAccount t in additionalAccounts )
                {
                    // Extra accounts are filtered by ContactID alone against the single contact
                    // recorded above. Any entry that belongs to the main guest is relabelled so it
                    // carries the same "(Main Guest)" suffix as the earlier entries.
                    if ( alreadyAddedID != t.ContactID )
                    {
                        BillAccount t1 = t;
                        if(t.ContactID == pConfRes.ContactID)
                        {
                            t1.DisplayText = await SdlContact.GetNameSurname(pConfRes.ContactID) + " (Main Guest)";
                        }

                        billAccounts.Add ( t1 );
                    }
                }
            }

            if(pConfRes.IsActive == false)
            {
                // Only inactive reservations get this check. If any non-cancelled transaction for
                // the reservation is posted to the active venue's own account, that account is
                // offered as a payer so those charges can still be billed.
                string sql = " WHERE Cancel_TransactionID IS NULL AND AccountID=" + SdlCache.ActiveVenue.AccountID + " AND ReservationID =" + pConfRes.ReservationID;
                if (await DBUtils.Exists("SdTransactions", sql))
                {
                    bill.ContactID = -1;
                    bill.AccountID = SdlCache.ActiveVenue.AccountID;
                    bill.DisplayText = SdlCache.ActiveVenue.Name;
                    billAccounts.Add(bill);
                }
            }

            return billAccounts;
        }

        /// <summary>
        /// Builds a WHERE clause from whichever filters are set, runs one DISTINCT query over
        /// conference header rows joined to their main contact, and maps each row to a display
        /// result using cached statuses, conference types, account names and user names. Any
        /// failure, including lookups that find nothing in the caches, is rethrown wrapped with a
        /// fixed message.
        /// </summary>
        public static async Task<List<ConferenceSearchResult>> SearchConferenceReservations ( ConferenceSearchFields pSearchFilters )
        {
            
            List<ConferenceSearchResult> results = new List<ConferenceSearchResult>();

            try
            {
                // "WHERE " is 6 characters long, so every later test of Length > 6 means at least
                // one condition has already been appended and the next one needs " AND " in front
                // of it.
                string sqlWhere = "WHERE ";
                if (pSearchFilters.RefNo != 0)
                {
                    // A reference number overrides every other filter. It matches a conference
                    // whose own ID equals RefNo, or one that owns a conference-room reservation
                    // with that ReservationID.
                    sqlWhere += "( (A.Conf_ReservationID IN (SELECT DISTINCT(Conf_ReservationID) FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pSearchFilters.RefNo + " AND IsConfRoom=1)) OR A.Conf_ReservationID=" + pSearchFilters.RefNo + " )";
                }
                else
                {
                    if (pSearchFilters.LastName != null && pSearchFilters.LastName.Trim().Length > 0)
                    {
                        // A surname matches either by prefix or by sound. For example, "Sm" finds
                        // "Smith" through LIKE, and "Smyth" finds "Smith" when their SOUNDEX codes
                        // are equal.
                        sqlWhere += "(C.Lastname LIKE @LastName + '%' OR ";
                        sqlWhere += "SOUNDEX(@LastName)=SOUNDEX(C.Lastname))";
                    }

                    if (pSearchFilters.ConfName != null && pSearchFilters.ConfName.Trim().Length > 0)
                    {
                        if (sqlWhere.Length > 6)
                        {
                            sqlWhere += " AND ";
                        }

                        // The conference name uses the same prefix-or-SOUNDEX test against
                        // GroupName.
                        sqlWhere += "(A.GroupName LIKE @ConfName + '%' OR ";
                        sqlWhere += "SOUNDEX(@ConfName)=SOUNDEX(A.GroupName))";
                    }

                    if (pSearchFilters.UserID >= 0)
                    {
                        if (sqlWhere.Length > 6)
                        {
                            sqlWhere += " AND ";
                        }

                        // The user filter is applied only if the ID exists in the cached user
                        // list. The " AND " above has already been appended by then.
                        foreach (SdlUserModel user in SdlCache.Users)
                        {
                            if (user.UserID == pSearchFilters.UserID)
                            {
                                sqlWhere += "A.UserID=" + user.UserID;
                                break;
                            }
                        }
                    }

                    // A null status object or a negative ReservationStatusID leaves reservation
                    // status unfiltered.
                    if (pSearchFilters.ResStatus != null && pSearchFilters.ResStatus.ReservationStatusID >= 0)
                    {
                        if (sqlWhere.Length > 6)
                        {
                            sqlWhere += " AND ";
                        }

                        if (pSearchFilters.ResStatus.ReservationStatusID < 0)
                        {
                            sqlWhere += "A.ReservationStatusID IS NULL";
                        }
                        else
                        {
                            sqlWhere += "A.ReservationStatusID=" + pSearchFilters.ResStatus.ReservationStatusID;
                        }
                    }

                    if (pSearchFilters.ConfTypeID >= 0)
                    {
                        if (sqlWhere.Length > 6)
                        {
                            sqlWhere += " AND ";
                        }

                        // As with users, the type ID is written into the SQL only when it exists
                        // in the cached conference types.
                        foreach (SdlConferenceTypeModel conferenceType in SdlCache.ConferenceTypes)
                        {
                            if (pSearchFilters.ConfTypeID == conferenceType.ConferenceTypeID)
                            {
                                sqlWhere += "A.ConferenceTypeID=" + pSearchFilters.ConfTypeID;
                                break;
                            }
                        }
                    }

                    if (pSearchFilters.AccountID > 0)
                    {
                        if (sqlWhere.Length > 6)
                        {
                            sqlWhere += " AND ";
                        }

                        // Filters on the booking account, Other_AccountID, and not on the agent.
                        sqlWhere += "A.Other_AccountID=" + pSearchFilters.AccountID;
                    }

                    if (pSearchFilters.EnableStartDate == true && pSearchFilters.EnableEndDate == true)
                    {
                        if (sqlWhere.Length > 6)
                        {
                            sqlWhere += " AND ";
                        }
                        // With both dates enabled the test is an overlap with strict bounds. For
                        // StartDate 10 and EndDate 12, a stay from 9 to 11 matches, but a stay
                        // that departs exactly on 10 does not.
                        sqlWhere += "A.DateDepart>@DateArrival AND A.DateArrival<@DateDepart";
                    }
                    else if (pSearchFilters.EnableStartDate == true)
                    {
                        if (sqlWhere.Length > 6)
                        {
                            sqlWhere += " AND ";
                        }
                        // With only one date enabled, the test is an exact match on the arrival
                        // day, or in the next branch on the departure day.
                        sqlWhere += "A.DateArrival=@DateArrival";
                    }
                    else if (pSearchFilters.EnableEndDate == true)
                    {
                        if (sqlWhere.Length > 6)
                        {
                            sqlWhere += " AND ";
                        }
                        sqlWhere += "A.DateDepart=@DateDepart";
                    }

                    if (pSearchFilters.EnableCreatedDate == true)
                    {
                        if (sqlWhere.Length > 6)
                        {
                            sqlWhere += " AND ";
                        }
                        // The created filter covers one whole day as a half-open range. The start
                        // parameter is that day at midnight and the end parameter is the next
                        // midnight.
                        sqlWhere += "(A.DateCreated>=@DateCreatedStart";
                        sqlWhere += " AND A.DateCreated<@DateCreatedEnd)";
                    }

                    if (pSearchFilters.VoucherNo != null && pSearchFilters.VoucherNo.Trim() != string.Empty)
                    {
                        if (sqlWhere.Length > 6)
                        {
                            sqlWhere += " AND ";
                        }
                        sqlWhere += " A.Voucher=@Voucher";
                    }
                }

                // The query runs only when at least one condition was added. Otherwise the method
                // returns an empty list without touching the database.
                if (sqlWhere.Length > 6)
                {
                    // Whatever the filters, the query is limited to the active venue, to rows
                    // whose status is at least 0, and to conference header rows (IsConference
                    // true).
                    string sql = "SELECT DISTINCT(A.Conf_ReservationID),A.Adults,A.ReservationStatusID,A.GroupName,C.Lastname," +
                        "A.Other_AccountID,A.ConferenceTypeID,A.DateArrival,A.DateDepart,A.DateCreated,A.UserID,A.IsActive,A.ReservationID " +
                        "FROM SdReservations A WITH (NOLOCK) " +
                        "INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " AS C WITH (NOLOCK) ON A.ContactID=C.ContactID " +
                        sqlWhere +
                        " AND A.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND A.ReservationStatusID>=" + 0 + " AND A.IsConference=" + SQLBoolean(true);


                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        // The parameters mirror the conditions built above and use the same tests.
                        // Any placeholder left in the SQL needs a matching parameter, so the two
                        // blocks must change together.
                        if (pSearchFilters.LastName != null && pSearchFilters.LastName.Trim().Length > 0)
                        {
                            DB.AddParameter("@LastName", DbType.String, pSearchFilters.LastName.Trim(), ParameterDirection.Input);
                        }

                        if (pSearchFilters.ConfName != null && pSearchFilters.ConfName.Trim().Length > 0)
                        {
                            DB.AddParameter("@ConfName", DbType.String, pSearchFilters.ConfName.Trim(), ParameterDirection.Input);
                        }

                        if (pSearchFilters.EnableStartDate == true && pSearchFilters.EnableEndDate == true)
                        {
                            // Only the date part is sent, so times stored with the filter dates
                            // play no part in the search.
                            DB.AddParameter("@DateArrival", DbType.DateTime, pSearchFilters.StartDate.Date, ParameterDirection.Input);
                            DB.AddParameter("@DateDepart", DbType.DateTime, pSearchFilters.EndDate.Date, ParameterDirection.Input);
                        }
                        else if (pSearchFilters.EnableStartDate == true)
                        {
                            DB.AddParameter("@DateArrival", DbType.DateTime, pSearchFilters.StartDate.Date, ParameterDirection.Input);
                        }
                        else if (pSearchFilters.EnableEndDate == true)
                        {
                            DB.AddParameter("@DateDepart", DbType.DateTime, pSearchFilters.EndDate.Date, ParameterDirection.Input);
                        }

                        if (pSearchFilters.EnableCreatedDate == true)
                        {
                            DB.AddParameter("@DateCreatedStart", DbType.DateTime, pSearchFilters.CreatedDate.Date, ParameterDirection.Input);
                            DB.AddParameter("@DateCreatedEnd", DbType.DateTime, pSearchFilters.CreatedDate.Date.AddDays(1), ParameterDirection.Input);
                        }

                        if (pSearchFilters.VoucherNo != null && pSearchFilters.VoucherNo.Trim() != string.Empty)
                        {
                            DB.AddParameter("@Voucher", DbType.String, pSearchFilters.VoucherNo, ParameterDirection.Input);
                        }

                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            while ( await SQLdta.ReadAsync() )
                            {
                                var result = new ConferenceSearchResult();

                                // Columns are read by their position in the SELECT list, so
                                // reordering that list means updating these indexes.
                                result.ReservationID = await DB.SQLGetId(SQLdta, 0);
                                result.Pax = Convert.ToInt32(await DB.SQLGetLongId(SQLdta, 1));

                                int statusTemp = await DB.SQLGetId(SQLdta, 2);
                                // The status and type names come from in-memory caches, looked up
                                // by the IDs read from the row.
                                result.Status = SdlCache.ReservationStatuses.Find(delegate (SdlReservationStatusModel item) { return item.ReservationStatusID == statusTemp; }).Description;
                              
                                result.Name = await DB.SQLGetString(SQLdta, 3);
                                result.Contact = await DB.SQLGetString(SQLdta, 4);
                                // BookedBy shows the name of the booking account
                                // (Other_AccountID), while Contact shows the main contact's last
                                // name from the joined contacts table.
                                result.BookedBy = GarletorAccount.GetAccountName(await DB.SQLGetId(SQLdta, 5));

                                int typeTemp = await DB.SQLGetId(SQLdta, 6);
                                result.Type = SdlCache.ConferenceTypes.Find(delegate (SdlConferenceTypeModel item) { return item.ConferenceTypeID == typeTemp; }).Name;

                                result.StartDate = await DB.SQLGetDateTime(SQLdta, 7);
                                result.EndDate = await DB.SQLGetDateTime(SQLdta, 8);
                                result.CreatedDate = await DB.SQLGetDateTime(SQLdta, 9);
                                result.Username = SdlUser.GetUserFirstLastName(await DB.SQLGetId(SQLdta, 10));
                                result.IsActive = await DB.SQLGetBoolean(SQLdta, 11);

                                results.Add(result);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The wrapped exception keeps the original as InnerException. The message is the
                // same one used by LoadConferenceBookingData.
                throw new Exception("Could not load conference venue data", ex);
            }

            return results;
        }

        /// <summary>
        /// Reports whether any non-cancelled transaction on the conference has an invoice link that
        /// is not cancelled. DBUtils.Exists is given the SxInvoiceTransaction table and the
        /// join-plus-WHERE tail that follows it.
        /// </summary>
        public static async Task<bool> ConferenceIsInvoiced ( int pConfReservationID )
        {
            string sql = " INNER JOIN SdTransactions ON SdTransactions.TransactionID=SxInvoiceTransaction.TransactionID WHERE SdTransactions.Conf_ReservationID=" + pConfReservationID + " AND SdTransactions.Cancel_TransactionID IS NULL AND SxInvoiceTransaction.IsCancelled=" + SQLBoolean(false);

            return await DBUtils.Exists("SxInvoiceTransaction", sql);
        }

        /// <summary>
        /// Same test as ConferenceIsInvoiced but for one reservation. A transaction counts if it is
        /// posted to the reservation or was transferred from it.
        /// </summary>
        private static async Task<bool> InvoicedTransactions(int pResID)
        {
            string sql = " INNER JOIN SdTransactions ON SdTransactions.TransactionID=SxInvoiceTransaction.TransactionID WHERE (SdTransactions.ReservationID=" + pResID + " OR SdTransactions.TransferedFrom_ReservationID=" + pResID + ") AND SdTransactions.Cancel_TransactionID IS NULL AND SxInvoiceTransaction.IsCancelled=" + SQLBoolean(false);

            return await DBUtils.Exists("SxInvoiceTransaction", sql);
        }

        /// <summary>
        /// Returns the active child bookings of one conference in order of arrival date. pIsVenue
        /// chooses conference-room rows (true) or accommodation rows (false), and header rows are
        /// always left out.
        /// </summary>
        public static async Task<List<ConferenceVenuesStruct>> LoadConferenceBookingData ( int pConfReservationID, bool pIsVenue )
        {
            List<ConferenceVenuesStruct> confBookings = new List<ConferenceVenuesStruct>();
            ConferenceVenuesStruct confBooking = new ConferenceVenuesStruct();

            try
            {
                // Two subqueries add the product type's Is24Hours flag and a count of the
                // reservation's rate rows. TempStorage is the last column, index 14.
                string sql = "SELECT ReservationID,ProductID,RateNameID,DateArrival,DateDepart,StartTime,EndTime,Adults,Child1,Child2,Child3,ContactID,"+
                            "(SELECT SdlProductTypes.Is24Hours FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeID=(SELECT SdlProducts.ProductTypeID FROM SdlProducts WHERE SdlProducts.ProductID=SdReservations.ProductID)),"+
                            "(SELECT COUNT(*) FROM SxReservationRates RR WITH (NOLOCK) WHERE RR.ReservationID=SdReservations.ReservationID),TempStorage FROM SdReservations WITH (NOLOCK) WHERE Conf_ReservationID=" + pConfReservationID + " AND Conf_ReservationID IS NOT NULL"+ " AND IsConfRoom=" + SQLBoolean(pIsVenue) + " AND IsConference=" + SQLBoolean(false) + " AND IsActive=" + SQLBoolean(true) + " ORDER BY DateArrival";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            confBooking = new ConferenceVenuesStruct();

                            confBooking.ReservationID = await DB.SQLGetId(SQLdta, 0);
                            confBooking.ProductID = await DB.SQLGetId(SQLdta, 1);
                            confBooking.RateNameID = await DB.SQLGetId(SQLdta, 2);
                            confBooking.RateName = SdhRateName.GetRateName(confBooking.RateNameID);

                            confBooking.StartDate = await DB.SQLGetDateTime(SQLdta, 3);
                            confBooking.EndDate = await DB.SQLGetDateTime(SQLdta, 4);

                            confBooking.StartTime = await DB.SQLGetString(SQLdta, 5);
                            confBooking.EndTime = await DB.SQLGetString(SQLdta, 6);

                            // The guest counts are read straight from the reader with GetInt16,
                            // not through the DB helpers, so these columns must hold non-null
                            // smallint values.
                            confBooking.Adults = SQLdta.GetInt16(7);
                            confBooking.Child1 = SQLdta.GetInt16(8);
                            confBooking.Child2 = SQLdta.GetInt16(9);
                            confBooking.Child3 = SQLdta.GetInt16(10);

                            int contactID = await DB.SQLGetId(SQLdta, 11);
                            // Each row costs one more contact lookup, to format the title, name
                            // and surname of the booking's contact.
                            confBooking.ContactName = await SdlContact.GetTitleNameSurname(contactID);

                            confBooking.Is24Hour = await DB.SQLGetBoolean(SQLdta, 12);
                            // Index 13 holds the rate count and is skipped here. The temp-storage
                            // flag is read from index 14.
                            confBooking.isInTempStorage = await DB.SQLGetBoolean(SQLdta, 14);

                            confBookings.Add(confBooking);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load conference venue data", ex);
            }

            return confBookings;
        }

        /// <summary>
        /// Removes one child reservation from a conference and reports the outcome in a
        /// ResponseStruct that defaults to failure. Both branches refuse to act when the child has
        /// invoiced transactions. A venue child is deactivated and its transactions are cancelled.
        /// An accommodation child is unlinked, and only when the conference is a charge master are
        /// its non-invoiced charges sent back to its own folio.
        /// </summary>
        public static async Task<ResponseStruct> DeleteConferenceReservation(int pResID, int pConfResID, bool pIsVenue, int pActiveUserID)
        {
            ResponseStruct response = new ResponseStruct();
            response.MessageText = "Could not remove reserveation";
            response.Result = false;

            // get info
            SdhReservationModel confRes = await SdhReservation.Load(pConfResID);
            SdhReservationModel res = await SdhReservation.Load(pResID);

            // remove conf venue
            if(pIsVenue == true)
            {
                if(await InvoicedTransactions(pResID) == false)
                {
                    // The venue row is made inactive, marked as not web-updated and unlinked from
                    // the conference in one statement.
                    string sql = "UPDATE SdReservations SET IsActive=" + SQLBoolean(false) + ",WebUpdated=" + SQLBoolean(false) + ",Conf_ReservationID=" + SQLNull() + " WHERE ReservationID=" + pResID;
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        // The log entry and the cancelling of transactions happen only if the
                        // update changed a row. If nothing changed, the default failure response
                        // is returned.
                        if (await DB.ExecuteNonQuery() > 0)
                        {
                            // add activity log for Venue
                            await SdlActivityLog.AddActivity("User removed Conference Venue Folio - " + pResID + " from the Conference .", ActivityCategory.Conferencing, pConfResID, pActiveUserID);


                            // remove transactions, we don't want them anymore
                            await SdhTransaction.CancelAllTransactions(pResID, false, "Removed conference venue from conference", pActiveUserID, false);

                            response.Result = true;
                            response.MessageText = "Venue removed from conference";
                            return response;
                        }

                        return response;
                    }
                }
                else
                {
                    response.MessageText = "There are transactions that are invoiced on folio - " + pResID;
                    response.Result = false;
                    return response;
                }
            }
            // conf accom
            else
            {
                if(await InvoicedTransactions(pResID) == false)
                {
                    // alloc to charge master
                    if (confRes.ChargeMaster == true)
                    {
                        // The accommodation row loses its group name, group folio and conference
                        // link, so it stands alone again.
                        string sql = "UPDATE SdReservations SET GroupName=" + SQLNull() + ",Group_ReservationID=" + SQLNull() + ",Conf_ReservationID=" + SQLNull() + " WHERE ReservationID=" + pResID;
                        bool changed = false;
                        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            DB.CreateCommand(sql);
                            changed = await DB.ExecuteNonQuery() > 0;
                        }

                        if (changed)
                        {
                            await SdlActivityLog.AddActivity("User removed reservation #" + pResID + " from conference #" + pConfResID, ActivityCategory.Reservation, pResID, pActiveUserID);

                            await SdlActivityLog.AddActivity("User removed reservation #" + pResID + " from conference #" + pConfResID, ActivityCategory.Conferencing, pResID, pActiveUserID);

                            // Goes through every conference transaction and picks those that
                            // started on this reservation but now sit elsewhere and are not
                            // invoiced. Each one is moved back to the reservation, cleared of its
                            // conference link and re-billed.
                            List<SdhTransactionModel> transList = await SdhTransaction.GetConfTrans(pConfResID);
                            if (transList != null)
                            {
                                foreach (SdhTransactionModel sdhTransaction in transList)
                                {
                                    if (sdhTransaction.ReservationID != pResID && sdhTransaction.OriginalReservationID == pResID && !SdhTransaction.IsInvoiced(sdhTransaction.TransactionID))
                                    {
                                        sdhTransaction.ReservationID = pResID;
                                        sdhTransaction.ConfResID = -1;
                                        sdhTransaction.ContactID = -1;
                                        sdhTransaction.AccountID = -1;

                                        // A PaymentResponsibilityID of zero or less means the
                                        // guest contact pays. Otherwise that ID is used as the
                                        // billing account.
                                        PaymentResponsibility paymentResponsibility = await SdhReservation.GetPaymentResponsibility(pResID);
                                        if (paymentResponsibility.PaymentResponsibilityID <= 0)
                                        {
                                            sdhTransaction.ContactID = paymentResponsibility.ContactID;
                                        }
                                        else
                                        {
                                            sdhTransaction.AccountID = paymentResponsibility.PaymentResponsibilityID;
                                        }

                                        await SdhTransaction.EditTransaction(sdhTransaction, "Transaction Transferred to Folio #" + pResID, pActiveUserID);
                                    }
                                }
                            }
                        }

                        // Success is reported whether or not the update changed a row.
                        response.Result = true;
                        response.MessageText = "Accommodation removed from conference";
                        return response;
                    }
                }
                else
                {
                    response.MessageText = "There are transactions that are invoiced on folio - " + pResID;
                    response.Result = false;
                    return response;
                }


                // alloc to group charge master
                if(res.ChargeMaster == true)
                {
                    // This is reached only when the conference is not a charge master and nothing
                    // is invoiced. It defers to the group removal when the reservation itself is a
                    // charge master. Otherwise the default failure response falls through to the
                    // end.
                    return await SdhGroupReservation.RemoveFromGroup(pResID, pActiveUserID);
                }
            }

            return response;
        }

        /// <summary>
        /// Creates a new conference header from the payload, points the payload's venue
        /// reservations at it, and auto-charges it. All venue products are checked for clashes
        /// before anything is written. The response is a success when at least one venue save
        /// succeeded and auto-charging did not fail.
        /// </summary>
        public static async Task<ResponseStruct> CopyConference(ConferenceVenuePayload pConfVenueData, int pActiveUserID, string pActiveTerminalNo)
        {
            ResponseStruct response = new ResponseStruct();

            foreach (var conferenceVenue in pConfVenueData.ConferenceVenues)
            {
                var tempVenue = conferenceVenue;
                // The clash check narrows the window by one second at each end, so a 09:00–12:00
                // venue is checked as 09:00:01–11:59:59. Passing -1 as the last argument excludes
                // no reservation from the count.
                int conflictCount = await SdlVenueInfo.CountReservationsOnProduct(Convert.ToDateTime(tempVenue.StartDate), Convert.ToDateTime(tempVenue.EndDate), Convert.ToDateTime(tempVenue.StartTime).AddSeconds(1).TimeOfDay.ToString(), Convert.ToDateTime(tempVenue.EndTime).AddSeconds(-1).TimeOfDay.ToString(), tempVenue.ProductID, -1);
                if (conflictCount > 0)
                {
                    response.MessageText = "Product(" + SdhProduct.GetProductName(tempVenue.ProductID) + " - " + SdhProduct.GetProductDescription(tempVenue.ProductID) + " ) is unavailable for selected Date and Time";
                    response.Result = false;
                    return response; // Return Immediately
                }
            }

            // Insert ConferenceReservation
            var confReservationModel = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);

            // ReservationID -1 makes the save below create a new header row.
            confReservationModel.ReservationID = -1;

            confReservationModel.DateArrival = pConfVenueData.ConferenceReservation.DateArrival;
            confReservationModel.DateDeparture = pConfVenueData.ConferenceReservation.DateDeparture;
            confReservationModel.StartTime = pConfVenueData.ConferenceReservation.StartTime;
            confReservationModel.EndTime = pConfVenueData.ConferenceReservation.EndTime;
            confReservationModel.AgentID = pConfVenueData.ConferenceReservation.PaymentRespDetails.AgentID;
            confReservationModel.OtherAccID = pConfVenueData.ConferenceReservation.BookedByDetails.OtherAccID;
            confReservationModel.ContactID = pConfVenueData.ConferenceReservation.ContactID;
            confReservationModel.BookedByContactID = pConfVenueData.ConferenceReservation.BookedByDetails.BookedByContactID;
            confReservationModel.AgentID2 = pConfVenueData.ConferenceReservation.PaymentRespDetails.AgentID2;
            confReservationModel.PaymentContactID = pConfVenueData.ConferenceReservation.PaymentRespDetails.PaymentContactID;
            confReservationModel.IntTourOperatorID = pConfVenueData.ConferenceReservation.IntTourOperatorID;
            confReservationModel.AgentAsked = pConfVenueData.ConferenceReservation.BooleanPoperties.AgentAsked;
            confReservationModel.ConferenceTypeID = pConfVenueData.ConferenceReservation.ConfDetails.ConferenceTypeID;
            confReservationModel.GroupName = pConfVenueData.ConferenceReservation.GroupName;
            confReservationModel.Is24Hours = pConfVenueData.ConferenceReservation.BooleanPoperties.Is24Hours;
            confReservationModel.IsActive = true;
            confReservationModel.UserID = pActiveUserID;
            confReservationModel.VenueID = SdlCache.ActiveVenue.VenueID;
            confReservationModel.Adults = pConfVenueData.ConferenceReservation.Adults;
            confReservationModel.Child1 = 0;
            confReservationModel.Child2 = 0;
            confReservationModel.Child3 = 0;
            confReservationModel.Remarks = pConfVenueData.ConferenceReservation.Remarks;
            confReservationModel.GroupReservationFolio = -1;

            confReservationModel.DisableDates = pConfVenueData.ConferenceReservation.DisabledEvents.DisableDates;
            confReservationModel.DisableMovingRooms = pConfVenueData.ConferenceReservation.DisabledEvents.DisableMovingRooms;
            confReservationModel.DisableCancelRooms = pConfVenueData.ConferenceReservation.DisabledEvents.DisableCancelRooms;
            confReservationModel.DisableSplitRooms = pConfVenueData.ConferenceReservation.DisabledEvents.DisableSplitRooms;
            confReservationModel.DisableRemoveFromGroup = pConfVenueData.ConferenceReservation.DisabledEvents.DisableRemoveFromGroup;
            confReservationModel.IsConference = pConfVenueData.ConferenceReservation.ConfDetails.IsConference;
            // Each payload contact is attached to the model before the first save.
            foreach(var contact in pConfVenueData.ConferenceReservation.Contacts)
            {
                await SdhReservation.AddContact(confReservationModel, contact.ContactID, contact.HaveAccount);
            }

            // The new header is saved with status 0 when the payload says 2, but the venues below
            // still take the payload's own status.
            if(pConfVenueData.ConferenceReservation.ReservationStatusID == 2) // Must Mark as First time Create as Unconfirmed
            {
                confReservationModel.ReservationStatusID = 0;
            }
            else
            {
                confReservationModel.ReservationStatusID = pConfVenueData.ConferenceReservation.ReservationStatusID;
            }

            int confReservationID = -1;
            var confResInsert = await SdhReservation.Save(confReservationModel, pActiveUserID);

            // After the first save the header's ConfResID is set to its own new ID and saved
            // again, so the header points at itself like its children. If the save failed,
            // confReservationID stays -1 and the venues and auto-charge receive -1.
            if ( confResInsert.Saved == true )
            {
                confResInsert.ConfResID = confResInsert.ReservationID;
                confReservationID = confResInsert.ReservationID;
                await SdhReservation.Save(confResInsert, pActiveUserID);
            }

            // Insert ConferenceVenues
            foreach (var confVenue in pConfVenueData.ConferenceVenues)
            {
                // Each venue is loaded by its ReservationID from the payload and then moved onto
                // the new conference with fresh dates, times, product and rate.
                var venueReservationModel = await SdhReservation.Load(confVenue.ReservationID);

                venueReservationModel.ProductID = confVenue.ProductID;
                venueReservationModel.IsConfRoom = true;
                venueReservationModel.OtherAccID = pConfVenueData.ConferenceReservation.BookedByDetails.OtherAccID;
                venueReservationModel.AgentID = pConfVenueData.ConferenceReservation.PaymentRespDetails.AgentID;
                venueReservationModel.Adults = Convert.ToInt16(confVenue.Adults);
                venueReservationModel.Child1 = 0;
                venueReservationModel.Child2 = 0;
                venueReservationModel.Child3 = 0;
                venueReservationModel.DateArrival = Convert.ToDateTime(confVenue.StartDate);
                venueReservationModel.DateDeparture = Convert.ToDateTime(confVenue.EndDate);
                // The times are stored as 24-hour "HH:mm" strings, for example "14:30".
                venueReservationModel.StartTime = Convert.ToDateTime(confVenue.StartTime).ToString("HH:mm");
                venueReservationModel.EndTime = Convert.ToDateTime(confVenue.EndTime).ToString("HH:mm");
                venueReservationModel.ReservationStatusID = pConfVenueData.ConferenceReservation.ReservationStatusID;
                venueReservationModel.AgentAsked = true;
                venueReservationModel.Is24Hours = SdhProduct.Is24Hours(venueReservationModel.ProductID);
                venueReservationModel.ContactID = pConfVenueData.ConferenceReservation.ContactID;

                venueReservationModel.RateNameID = confVenue.RateNameID;

                venueReservationModel.ConfResID = confReservationID; // Overwrite ConfResID as it may be a new thing
                venueReservationModel.GroupName = pConfVenueData.ConferenceReservation.GroupName;
                venueReservationModel.GroupReservationFolio = -1;

                // SaveWithChecks is called with the same two flags used in
                // SaveConferenceReservations.
                var confVenueResInsert = await SdhReservation.SaveWithChecks(venueReservationModel, pActiveUserID, false, true);

                // Any one successful venue save marks the whole copy successful. A failed save
                // leaves the response unchanged and does not undo earlier saves.
                if (confVenueResInsert.Result == true)
                {
                    response.Result = true;
                    response.MessageText = "Conference copied successfully";
                }
            }
     
            // Auto Charge
            var copyTransactionCharges = await SdhTransaction.AutoChargeAsync(confReservationID, pActiveTerminalNo, pActiveUserID, pConfVenueData.ConferenceReservation.DateArrival);

            // An auto-charge failure overrides any earlier success and reports only its first
            // message.
            if(copyTransactionCharges.Success == false)
            {
                response.Result = false;
                response.MessageText = copyTransactionCharges.Messages[0];
            }

            return response;
        }

        /// <summary>
        /// Validates every venue in a first loop and returns at the first problem, so an invalid
        /// payload writes nothing. The second loop updates each reservation from the payload, links
        /// it to the conference and a main folio, and saves it. Accommodation whose dates changed
        /// has its charges reversed and regenerated through the group main reservation. TableData
        /// lists only the venues that saved, each with its saved ID.
        /// </summary>
        public static async Task<ConferenceVenueResponse> SaveConferenceReservations(ConferenceVenuePayload pConfVenueData, int pActiveUserID, bool pIsVenue)
        {
            ConferenceVenueResponse conferenceVenueResponse = new ConferenceVenueResponse();
            List<ConferenceVenuesStruct> ConferenceVenues = new List<ConferenceVenuesStruct>();

            foreach (var venue in pConfVenueData.ConferenceVenues)
            {
                var tempVenue = venue;
                // A departure day before the arrival day is rejected. On a single day, an end time
                // before the start time is rejected, while equal times pass.
                if (Convert.ToDateTime(tempVenue.StartDate) > Convert.ToDateTime(tempVenue.EndDate))
                {
                    conferenceVenueResponse.Message = "Check Arrival and Departure Dates";
                    conferenceVenueResponse.Success = false;
                    return conferenceVenueResponse; // Return Immediately
                }

                if (Convert.ToDateTime(tempVenue.StartDate) == Convert.ToDateTime(tempVenue.EndDate))
                {
                    if (Convert.ToDateTime(tempVenue.EndTime).TimeOfDay < Convert.ToDateTime(tempVenue.StartTime).TimeOfDay)
                    {
                        conferenceVenueResponse.Message = "Check Start and End Time";
                        conferenceVenueResponse.Success = false;
                        return conferenceVenueResponse; // Return Immediately
                    }
                }

                // Unlike CopyConference, the venue's own ReservationID is passed to the clash
                // counter. The window is still narrowed by one second at each end.
                int conflictCount = await SdlVenueInfo.CountReservationsOnProduct(Convert.ToDateTime(tempVenue.StartDate), Convert.ToDateTime(tempVenue.EndDate), Convert.ToDateTime(tempVenue.StartTime).AddSeconds(1).TimeOfDay.ToString(), Convert.ToDateTime(tempVenue.EndTime).AddSeconds(-1).TimeOfDay.ToString(), tempVenue.ProductID, tempVenue.ReservationID);
                if (conflictCount > 0)
                {
                    conferenceVenueResponse.Message = "Product(" + SdhProduct.GetProductName(tempVenue.ProductID) + " - " + SdhProduct.GetProductDescription(tempVenue.ProductID) + " ) is unavailable for selected Date and Time";
                    conferenceVenueResponse.Success = false;
                    return conferenceVenueResponse; // Return Immediately
                }
            }

            int MainReservationID = -1; // default
            foreach (var conferenceVenue in pConfVenueData.ConferenceVenues)
            {
                // The stored dates are kept before they are overwritten, so the date-change
                // handling below can compare the old dates with the new ones.
                SdhReservationModel reservation = await SdhReservation.Load(conferenceVenue.ReservationID);

                DateTime oldDateArrive = reservation.DateArrival;
                DateTime oldDateDepart = reservation.DateDeparture;

                reservation.ProductID = conferenceVenue.ProductID;
                reservation.IsConfRoom = pIsVenue;
                reservation.OtherAccID = pConfVenueData.ConferenceReservation.BookedByDetails.OtherAccID;
                reservation.AgentID = pConfVenueData.ConferenceReservation.PaymentRespDetails.AgentID;
                reservation.Adults = Convert.ToInt16(conferenceVenue.Adults);
                reservation.Child1 = Convert.ToInt16(conferenceVenue.Child1);
                reservation.Child2 = Convert.ToInt16(conferenceVenue.Child2);
                reservation.Child3 = Convert.ToInt16(conferenceVenue.Child3);
                reservation.DateArrival = Convert.ToDateTime(conferenceVenue.StartDate);
                reservation.DateDeparture = Convert.ToDateTime(conferenceVenue.EndDate);
                reservation.StartTime = Convert.ToDateTime(conferenceVenue.StartTime).ToString("HH:mm");
                reservation.EndTime = Convert.ToDateTime(conferenceVenue.EndTime).ToString("HH:mm");

                if (pIsVenue == true)
                {
                    // Contact and status are copied from the conference only for venue rooms.
                    // Accommodation keeps its own guest and status.
                    reservation.ContactID = pConfVenueData.ConferenceReservation.ContactID;
                    reservation.ReservationStatusID = pConfVenueData.ConferenceReservation.ReservationStatusID;
                }
                reservation.AgentAsked = true;
                reservation.Is24Hours = SdhProduct.Is24Hours(reservation.ProductID);

                // Clearing ReservationRates happens only when the reservation moves from a rate
                // name that is not real to one that is. The next save then rebuilds the rates.
                if ( !SdhRateName.IsRealRateName ( reservation.RateNameID ) && SdhRateName.IsRealRateName ( conferenceVenue.RateNameID ))
                {
                    reservation.ReservationRates = new List<ReservationRatesModel>(); /* If previously we had no real rates, but now we do, let the StructuredReservationSave reset all the rates */
                }
                reservation.RateNameID = conferenceVenue.RateNameID;

                // Every child is pointed at the conference header ID from the payload.
                reservation.ConfResID = pConfVenueData.ConferenceReservation.ReservationID; // Overwrite ConfResID as it may be a new thing

                reservation.ForecolorR = pConfVenueData.ConferenceReservation.SpecialColors.ForecolorR;
                reservation.ForecolorG = pConfVenueData.ConferenceReservation.SpecialColors.ForecolorG;
                reservation.ForecolorB = pConfVenueData.ConferenceReservation.SpecialColors.ForecolorB;

                reservation.BackcolorR = pConfVenueData.ConferenceReservation.SpecialColors.BackcolorR;
                reservation.BackcolorG = pConfVenueData.ConferenceReservation.SpecialColors.BackcolorG;
                reservation.BackcolorB = pConfVenueData.ConferenceReservation.SpecialColors.BackcolorB;

                reservation.IsSpecialColor = pConfVenueData.ConferenceReservation.BooleanPoperties.IsSpecialColor;
                reservation.IsTentative = pConfVenueData.ConferenceReservation.BooleanPoperties.IsTentative;

                // The main folio is the reservation's own existing group folio, if it has one.
                // Otherwise it is the first reservation met in the loop. Example: venue A (ID 101,
                // no folio) sets MainReservationID to 101 and is saved with folio 101. A later
                // venue B with folio 205 switches it to 205, and B and any later venues use 205.
                if ( reservation.GroupReservationFolio > 0 )
                {
                    MainReservationID = reservation.GroupReservationFolio; /* If this room is to be group, use group */
                }
                else if ( MainReservationID <= 0 )
                {
                    MainReservationID = reservation.ReservationID; /* Else use Conf Room, but don't use if there is already a main reservation */
                }

                reservation.GroupName = pConfVenueData.ConferenceReservation.GroupName;
                reservation.GroupReservationFolio = MainReservationID;
                var confVenueResInsert = await SdhReservation.SaveWithChecks(reservation, pActiveUserID, false, true);

                if (confVenueResInsert.Result == true)
                {
                    var temp = conferenceVenue;
                    temp.ReservationID = confVenueResInsert.ID;
                    conferenceVenueResponse.Success = true;
                    conferenceVenueResponse.Message = "Conference saved successfully";
                    ConferenceVenues.Add(temp);
                    // Charges are rebuilt only for accommodation (pIsVenue false) on a conference
                    // that is not a charge master, and only when the arrival or departure date
                    // actually changed.
                    if      ( pIsVenue == false 
                           && pConfVenueData.ConferenceReservation.BooleanPoperties.ChargeMaster == false 
                           && ( ( oldDateArrive != reservation.DateArrival )
                                  || ( oldDateDepart != reservation.DateDeparture ) ) )
                    {
                        List<string> ReversedRates;

                        // The existing accommodation charges are reversed before the new ones are
                        // generated, so the same nights are not charged twice.
                        SdhTransaction.ReverseAccom(reservation, out ReversedRates, "Dates were changed", pActiveUserID, true);
                        if ( oldDateArrive != reservation.DateArrival )
                        {
                            await SdlActivityLog.AddActivity ( "User changed arrival date from " + oldDateArrive.ToString ( "dd MMMM yyyy" ) + " to " + reservation.DateArrival.ToString ( "dd MMMM yyyy" ), ActivityCategory.Reservation, conferenceVenue.ReservationID, pActiveUserID );
                        }

                        // The departure change is not logged when the active venue type is
                        // "Activities".
                        if ( ( oldDateDepart != reservation.DateDeparture ) && ( SdlCache.ActiveVenue.VenueType != "Activities" ) )
                        {
                            await SdlActivityLog.AddActivity ( "User changed departure date from " + oldDateDepart.ToString ( "dd MMMM yyyy" ) + " to " + reservation.DateDeparture.ToString ( "dd MMMM yyyy" ), ActivityCategory.Reservation, conferenceVenue.ReservationID, pActiveUserID );
                        }

                        /* Transactions being Generated only Group Main need to pass through transaction generate for gorup (some complicated bugs) */
                        SdhReservationModel groupReservation = await SdhReservation.Load ( MainReservationID );
                        // Regeneration goes through the group main reservation and starts at its
                        // arrival date. Only then are the payment dates moved to the new arrival.
                        await new SdhTransactionGenerate().ChargeGroupReservation ( groupReservation, reservation, pActiveUserID, groupReservation.DateArrival, true );
                        await changeAccPaymentDateEffective ( reservation, oldDateArrive, oldDateDepart, pActiveUserID );
                    }
                }
            }

            conferenceVenueResponse.TableData = ConferenceVenues;

            return conferenceVenueResponse;
        }

        /// <summary>
        /// Sets the effective date of this reservation's payments to its new arrival date. It
        /// covers transactions that are not invoiced and have no positive Pastel_ExportID, and only
        /// those with a positive PaymentTypeID. Each change goes through EditTransaction with the
        /// reason "Reservations Date Changed".
        /// </summary>
        private static async Task changeAccPaymentDateEffective ( SdhReservationModel pRes, DateTime pOldDateArrive, DateTime pOldDateDepart, int pActiveUserID )
        {
            // The shared list is cleared first. If the reservation has no transaction IDs, the
            // loop below therefore sees null and does nothing.
            mTranArr = null; // empty out during run
            List<int> tranIDs = new List<int>();
            tranIDs = await SdhTransaction.GetResTransIDs(pRes.ReservationID);
            if (tranIDs != null)
            {
                // getTransactions fills mTranArr as a side effect. It returns nothing, so the loop
                // below reads the static field.
                await getTransactions(tranIDs);
            }

            // add charge transactions
            if (mTranArr != null)
            {
                foreach (SdhTransactionModel sdhTransaction in mTranArr)
                {
                    var temp = sdhTransaction;
                    if (!SdhTransaction.IsInvoiced(temp.TransactionID) && temp.Pastel_ExportID <= 0)
                    {
                        if (temp.PaymentTypeID > 0)
                        {
                            temp.DateEffective = pRes.DateArrival;
                            await SdhTransaction.EditTransaction(temp, "Reservations Date Changed", pActiveUserID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads each transaction by ID in order and keeps only those that are not invoiced,
        /// appending them to mTranArr. It resets the list first, so the result reflects only the
        /// IDs passed in.
        /// </summary>
        private static async Task getTransactions(List<int> tranIDs)
        {
            if (mTranArr != null)
            {
                mTranArr = null;
            }

            if (tranIDs != null)
            {
                for (int i = 0; i < tranIDs.Count; i++)
                {
                    var tran = await SdhTransaction.Load(tranIDs[i]);

                    if (!SdhTransaction.IsInvoiced(tran.TransactionID))
                    {
                        addTransaction(tran, ref mTranArr);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the list on first use. Because tranArr is passed by ref, the caller's field
        /// receives the new list.
        /// </summary>
        private static void addTransaction(SdhTransactionModel newTran, ref List<SdhTransactionModel> tranArr)
        {
            if (tranArr == null)
            {
                tranArr = new List<SdhTransactionModel>();
            }

            tranArr.Add(newTran);
        }

        /// <summary>
        /// Finds the accommodation row that heads its own group (Group_ReservationID equals
        /// ReservationID) within an active conference and loads it in full. It returns null when no
        /// such row exists, and only the first matching row is read.
        /// </summary>
        public static async Task<SdhReservationModel> GetConfMasterAccom(int pConfID)
        {
            try
            {
                int resID = -1;
                string sql = "SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE Group_ReservationID=ReservationID AND Conf_ReservationID=" + pConfID + " AND IsConfRoom=" + SQLBoolean(false) + " AND IsConference=" + SQLBoolean(false) + " AND IsActive=" + SQLBoolean(true);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            resID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }

                // load
                if (resID > 0)
                {
                    return await SdhReservation.Load(resID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Reservation", ex);
            }

            // no result
            return null;
        }

        /// <summary>
        /// Builds and saves one reservation model per structured reservation, gives them shared
        /// contacts and a common group folio, and returns a display row for each. If any save
        /// failed, the result is an empty list, even though the reservations that did save stay
        /// saved.
        /// </summary>
        public static async Task<List<ConferenceVenuesStruct>> SaveConfAccomReservations(List<StructuredReservationModel> pReservations, int pActiveUserID, string pActiveTerminalID)
        {
            int MainReservationID = -1; // default
            int GroupResID = -1;
            bool allSaved = true;
            List<ConferenceVenuesStruct> confAccommodation = new List<ConferenceVenuesStruct>();

            // save each reservation
            foreach(var res in pReservations)
            {
                var temp = res;
                ConferenceVenuesStruct confRoom = new ConferenceVenuesStruct();
                // convert to res model
                SdhReservationModel reservation = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                reservation.Contacts = new List<SdlContactModel>();
                reservation.ProductID = temp.ProductID;
                reservation.DateArrival = temp.DateArrival;
                reservation.DateDeparture = temp.DateDeparture;
                reservation.Adults = Convert.ToInt16(temp.Adults);
                reservation.Child1 = Convert.ToInt16(temp.Child1);
                reservation.Child2 = Convert.ToInt16(temp.Child2);
                reservation.Child3 = Convert.ToInt16(temp.Child3);

                if (temp.BooleanPoperties.Is24Hours == true)
                {
                    // A 24-hour booking takes the venue's standard arrival and departure times.
                    // Other bookings take their own times, and each pair is also copied into ETA
                    // and ETD.
                    reservation.StartTime = reservation.ETA = SdlCache.ActiveVenue.TimeArrive;
                    reservation.EndTime = reservation.ETD = SdlCache.ActiveVenue.TimeDepart;
                }
                else
                {
                    reservation.StartTime = reservation.ETA = temp.StartTime;
                    reservation.EndTime = reservation.ETD = temp.EndTime;
                }
                reservation.Is24Hours = temp.BooleanPoperties.Is24Hours;
                reservation.GroupName = temp.GroupName;
                reservation.AgentAsked = true;
                reservation.OtherAccID = temp.BookedByDetails.OtherAccID;
                reservation.UserID = pActiveUserID;
                reservation.AgentID = temp.PaymentRespDetails.AgentID;

                if (temp.CustomRateID > 0)
                {
                    // A positive custom rate forces RateNameID to 1 and stores the custom rate.
                    // Otherwise CustomRateID is -1 and the requested rate name is used.
                    reservation.RateNameID = 1;
                    reservation.CustomRateID = temp.CustomRateID;
                }
                else
                {
                    reservation.CustomRateID = -1;
                    reservation.RateNameID = temp.RateNameID;
                }

                reservation.ChargeMaster = temp.BooleanPoperties.ChargeMaster;
                reservation.ForceLongStayRule = temp.BooleanPoperties.ForceLongStayRule;

                reservation.ReservationID = temp.ReservationID; //overwrite with new ID if it's new
                reservation.ConfResID = temp.ConfDetails.ConfResID;
                reservation.IsConfRoom = temp.ConfDetails.IsConfRoom;

                // GroupResID is fixed by the first reservation that has a folio, or, failing that,
                // by the first reservation's own ID. Later reservations without a folio inherit
                // it, so for IDs 301 and 302 with no folios both end up in group 301.
                if (temp.GroupReservationFolio > 0)
                {
                    GroupResID = temp.GroupReservationFolio;
                    MainReservationID = temp.GroupReservationFolio;
                }
                else if (GroupResID <= 0)
                {
                    GroupResID = temp.ReservationID;
                    MainReservationID = temp.ReservationID;
                }

                temp.GroupReservationFolio = GroupResID;
                MainReservationID = temp.GroupReservationFolio; /* If this room is to be group, use group, else use Conf Room */
                GroupResID = temp.GroupReservationFolio;

                // With several reservations, each one gets a group contact: contact 1 when the
                // venue uses a single group contact, or a new contact whose last name is the group
                // name. A reservation that has no main folio yet and a guest contact above 1 uses
                // that guest instead.
                if (pReservations.Count > 1)
                {
                    SdlContactModel contact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                    if (SdlCache.ActiveVenue.SingleGroupContact == true)
                    {
                        contact = await SdlContact.Load(1);
                    }
                    else
                    {
                        contact.ContactID = -1;
                        contact.Firstname = string.Empty;
                        contact.Lastname = temp.GroupName;
                        contact = await SdlContact.Save(contact, temp.UserID);
                    }

                    if (MainReservationID <= 0 && temp.ContactID > 1)
                    {
                        contact = await SdlContact.Load(temp.ContactID);
                    }

                    reservation.ContactID = contact.ContactID;
                    reservation.Contacts.Add(contact);
                }
                else
                {
                    // A lone reservation always uses its own guest contact.
                    SdlContactModel contact = await SdlContact.Load(temp.ContactID);
                    reservation.ContactID = contact.ContactID;


                    reservation.Contacts.Add(contact);
                }

                if ( reservation.Contacts != null )
                {
                    // Each contact's comment is appended to the remarks on a new line as the
                    // contact's display name, a space, then the comment. It is skipped when that
                    // display name already appears in the remarks, so repeated saves do not stack
                    // the same note.
                    string RemarkAdd = reservation.Remarks;
                    foreach ( SdlContactModel contact in reservation.Contacts )
                    {
                        if ( contact.Comment.Trim().Length > 0 )
                        {
                            string cModel = SdlContact.ContactDisplayName ( contact );

                            if ( RemarkAdd.Contains ( cModel ) == false )
                            {
                                RemarkAdd = RemarkAdd + "\r\n" + cModel + " " + contact.Comment;
                            }
                        }
                    }
                    reservation.Remarks = RemarkAdd;
                }

                // save
                var saveResult = await SdhReservation.Save(reservation, pActiveUserID);

                // After a successful save the model holds the assigned ID. A group whose head is
                // new takes that ID as its folio.
                if (saveResult.Saved)
                {
                    if (MainReservationID <= 0)
                    {
                        MainReservationID = reservation.ReservationID; /* NB:  We have removed multiple group reservations, making this here redundant I think  */
                        GroupResID = reservation.ReservationID;
                    }

                    // main res ID insert back
                    if (pReservations.Count > 1)
                    {
                        // With several reservations, a second save writes the final group folio
                        // onto the reservation.
                        reservation.GroupReservationFolio = GroupResID;
                        await SdhReservation.Save(reservation, pActiveUserID);
                    }

                }
                else
                {
                    // not saved
                    allSaved = false;
                }

                // The display row is built from the model even when the save failed, but the final
                // check discards every row in that case.
                confRoom.ReservationID = reservation.ReservationID;
                confRoom.ContactName = await SdlContact.GetTitleNameSurname(reservation.ContactID);
                confRoom.ProductID = reservation.ProductID;
                confRoom.RateName = SdhRateName.GetRateName(reservation.RateNameID);
                confRoom.RateNameID = reservation.RateNameID;
                confRoom.StartDate = reservation.DateArrival;
                confRoom.EndDate = reservation.DateDeparture;
                confRoom.StartTime = reservation.StartTime;
                confRoom.EndTime = reservation.EndTime;
                confRoom.Adults = reservation.Adults;
                confRoom.Child1 = reservation.Child1;
                confRoom.Child2 = reservation.Child2;
                confRoom.Child3 = reservation.Child3;
                confRoom.ConfResID = reservation.ConfResID;
                confRoom.Is24Hour = reservation.Is24Hours;
                confAccommodation.Add(confRoom);
            }

            if (allSaved)
            {
                return confAccommodation;
            }

            return new List<ConferenceVenuesStruct>();
        }

        /// <summary>
        /// Runs auto-charging for the conference. Only when it succeeds are the conference's
        /// transactions fetched and narrowed to those posted to the header reservation itself. The
        /// success flag and the messages are passed through unchanged.
        /// </summary>
        public static async Task<ConferenceTransactionsResponseStruct> AutoChargeConference(int pConfResID, int pActiveUserID, string pActiveTerminalID, DateTime pOriginalDateArrival)
        {
            ConferenceTransactionsResponseStruct confTranResponse = new ConferenceTransactionsResponseStruct();

            // charge all
            var autoCharge = await SdhTransaction.AutoChargeAsync(pConfResID, pActiveTerminalID, pActiveUserID, pOriginalDateArrival);

            confTranResponse.Result = autoCharge.Success;
            confTranResponse.Messages = autoCharge.Messages;

            // get transactions
            if (confTranResponse.Result == true)
            {
                var confTrans = await SdhTransaction.GetConfTrans(pConfResID);
                confTranResponse.Transactions = GetTransForConfOnly(confTrans, pConfResID);
            }

            return confTranResponse;
        }

        /// <summary>
        /// Moves the conference's accommodation charges onto the conference header and the payer
        /// account in the payload. It finds the accommodation bookings, loads their reservations,
        /// and takes the group transactions of the first one's folio. Each transaction that came
        /// from one of those reservations and counts as accommodation is edited once. Failures are
        /// rethrown wrapped.
        /// </summary>
        public static async Task<bool> AllocateConferenceToAccount(StructuredReservationModel pConfRes, int pActiveUserID)
        {
            try
            {
                List<SdhTransactionModel> transList = new List<SdhTransactionModel>();
                List<ConferenceVenuesStruct> pConfAccsDetails = new List<ConferenceVenuesStruct>();
                List<SdhReservationModel> resers = new List<SdhReservationModel>();

                /* Get Accom impacted */
                pConfAccsDetails = await LoadConferenceBookingData(pConfRes.ConfDetails.ConfResID, false);

                List<int> ResIDs = new List<int>();
                // Only positive reservation IDs are passed on to LoadReservations.
                for ( int idx = 0; idx < pConfAccsDetails.Count; idx++ )
                {
                    if ( pConfAccsDetails[idx].ReservationID > 0 )
                    {
                        ResIDs.Add ( pConfAccsDetails[idx].ReservationID );
                    }
                }

                resers = await SdhReservation.LoadReservations ( ResIDs );

                if ( resers != null && resers.Count > 0 )
                {
                    // The transactions are taken from the first reservation's group folio. The
                    // method therefore expects all the accommodation to share one group.
                    transList = await SdhTransaction.GetReservationGroupTransactions ( resers [ 0 ].GroupReservationFolio, true );

                    if ( transList != null )
                    {
                        for ( int idx1 = 0; idx1 < transList.Count; idx1++ )
                        {
                            foreach ( SdhReservationModel accom in resers )
                            {
                                if ( accom.ReservationID == transList [ idx1 ].OriginalReservationID )
                                {
                                    // A transaction counts as accommodation if its package is the
                                    // reservation's rate name, if its product is an accommodation
                                    // product, or if ExpenseTypeID is 2. The && binds tighter than
                                    // ||, so the package test forms one group.
                                    bool isAccommodation = ( transList [ idx1 ].PackageID > 0 && transList [ idx1 ].PackageID == accom.RateNameID || ( ( transList [ idx1 ].ProductID > 0 &&  SdhProduct.IsAccommodation ( transList [ idx1 ].ProductID )) || transList [ idx1 ].ExpenseTypeID == 2 ));
                                    if ( isAccommodation == true )
                                    {
                                        if ( transList [ idx1 ].ExpenseTypeID != 2 )
                                        {
                                            // Transactions with ExpenseTypeID 2 keep their payer.
                                            // The others are billed to the agent, and carry the
                                            // guest contact only when GuestPays is set.
                                            transList [ idx1 ].AccountID = pConfRes.PaymentRespDetails.AgentID;
                                            transList [ idx1 ].ContactID = pConfRes.BooleanPoperties.GuestPays ? pConfRes.ContactID : -1;
                                        }

                                        transList [ idx1 ].ConfResID = pConfRes.ReservationID;
                                        transList [ idx1 ].ReservationID = pConfRes.ReservationID;

                                        await SdhTransaction.EditTransaction ( transList [ idx1 ], "Transaction Allocated", pActiveUserID );
                                        // The break stops after the first matching reservation, so
                                        // each transaction is edited at most once.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The change is logged only when a payer account is set.
                if ( pConfRes.PaymentRespDetails.AgentID > 0 )
                {
                    await SdlActivityLog.AddActivity ( "User Changed Pay by Responsibility on Conference from 'Guest Account' to '" + GarletorAccount.GetAccountName ( pConfRes.PaymentRespDetails.AgentID ) + "'", ActivityCategory.Conferencing, pConfRes.ReservationID, pActiveUserID );
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not allocate transactions",ex);
            }
        }

        /// <summary>
        /// Reverses AllocateConferenceToAccount. It clears the agent from the accommodation
        /// reservations and sends each accommodation transaction back to the guest side, either to
        /// the group folio or to its original reservation. Transactions are fetched by the first
        /// reservation's conference ID, not by its group folio. Failures are rethrown wrapped.
        /// </summary>
        public static async Task<bool> AllocateConferenceToGuest(StructuredReservationModel pConfRes, int pActiveUserID)
        {
            try
            {
                List<SdhTransactionModel> transList = new List<SdhTransactionModel>();
                List<ConferenceVenuesStruct> pConfAccsDetails = new List<ConferenceVenuesStruct>();
                List<SdhReservationModel> resers = new List<SdhReservationModel>();

                /* Get Accom impacted */
                pConfAccsDetails = await LoadConferenceBookingData ( pConfRes.ConfDetails.ConfResID, false );

                List<int> ResIDs = new List<int>();
                for ( int idx = 0; idx < pConfAccsDetails.Count; idx++ )
                {
                    if ( pConfAccsDetails [ idx ].ReservationID > 0 )
                    {
                        ResIDs.Add ( pConfAccsDetails [ idx ].ReservationID );
                    }
                }

                resers = await SdhReservation.LoadReservations(ResIDs);

                if ( resers != null && resers.Count > 0 )
                {
                    transList = await SdhTransaction.GetReservationGroupTransactions ( resers[0].ConfResID, false );
                    
                    if ( transList != null )
                    {
                        bool chargeMaster = false;

                        // Reservations are saved with the agent cleared until the first one that
                        // heads its own group is reached. Its ChargeMaster flag then decides where
                        // the transactions go, and the loop stops there.
                        foreach(var R in resers)
                        {
                            if(R.AgentID != -1)
                            {
                                R.AgentID = -1;
                                R.ChargeConference = false;
                            }
                            await SdhReservation.Save(R, pActiveUserID);
                            if(R.GroupReservationFolio == R.ReservationID)
                            {
                                chargeMaster = R.ChargeMaster;
                                break;
                            }
                        }

                        for ( int idx1 = 0; idx1 < transList.Count; idx1++ )
                        {
                            foreach ( SdhReservationModel accom in resers )
                            {
                                // Venue rooms and header rows are never matched, so only
                                // accommodation transactions move.
                                if ( accom.IsConfRoom == false && accom.IsConference == false)
                                {
                                    if ( accom.ReservationID == transList [ idx1 ].OriginalReservationID )
                                    {
                                        bool isAccommodation = ( ( transList [ idx1 ].PackageID > 0 && transList [ idx1 ].PackageID == accom.RateNameID ) || ( ( transList[idx1].ProductID > 0 && SdhProduct.IsAccommodation ( transList[idx1].ProductID ) ) || transList[idx1].ExpenseTypeID == 2 ) );
                                        if ( isAccommodation == true )
                                        {
                                            if ( transList [ idx1 ].ExpenseTypeID != 2 )
                                            {
                                                // As in the account version, ExpenseTypeID 2
                                                // transactions keep their payer. The others lose
                                                // both their account and their contact.
                                                transList [ idx1 ].AccountID = -1;
                                                transList [ idx1 ].ContactID = -1;
                                            }
                                            transList [ idx1 ].ConfResID = -1;

                                            // A charge master group collects the transactions on
                                            // its folio. Otherwise each transaction returns to the
                                            // reservation it came from.
                                            if(chargeMaster == true)
                                            {
                                                transList[idx1].ReservationID = accom.GroupReservationFolio;
                                            }
                                            else
                                            {
                                                transList[idx1].ReservationID = transList[idx1].OriginalReservationID;
                                            }

                                            await SdhTransaction.EditTransaction ( transList [ idx1 ], "Transaction Allocated", pActiveUserID );
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The log entry names the old account as the source. It is written only when the
                // payload still carries a positive agent ID.
                if ( pConfRes.PaymentRespDetails.AgentID > 0 )
                {
                    await SdlActivityLog.AddActivity ( "User Changed Pay by Responsibility on Accommodation from '" + GarletorAccount.GetAccountName ( pConfRes.PaymentRespDetails.AgentID ) + "' to 'Guest Account'", ActivityCategory.Conferencing, pConfRes.ReservationID, pActiveUserID );
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not allocate transactions",ex);
            }
        }

        /// <summary>
        /// Lists the free time ranges of one product for each day from the start date to the end
        /// date, inclusive. Each day begins at the time of pStartDateTime and ends at the product's
        /// end time, or at the venue's CMS departure time when none is given.
        /// </summary>
        public static async Task<List<ConferenceAvailabilityStruct>> GetConferenceAvailability(int pProductID, DateTime pStartDateTime, DateTime pEndDateTime, string pProductEndTime)
        {
            List<ConferenceAvailabilityStruct> timeSlots = new List<ConferenceAvailabilityStruct>();
            try
            {
                // Fetches every active booking of the product that overlaps the date range once,
                // and then filters it per day in memory.
                string sql = " SELECT DateArrival,DateDepart,StartTime,EndTime FROM SdReservations WITH (NOLOCK) WHERE DateArrival <= @DepartureDate AND DateDepart >= @ArrivalDate AND IsActive=" + SQLBoolean(true) + " AND ProductID =" + pProductID + " ORDER BY SdReservations.DateArrival, SdReservations.StartTime";

                System.Data.DataTable dt = new System.Data.DataTable();
                System.Data.DataSet dataSet = new System.Data.DataSet();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@ArrivalDate", DbType.DateTime, pStartDateTime.Date, ParameterDirection.Input);
                    DB.AddParameter("@DepartureDate", DbType.DateTime, pEndDateTime.Date, ParameterDirection.Input);
                    using (DbDataAdapter myCommand = await DB.CreateAdapter())
                    {
                        myCommand.Fill(dataSet);
                    }
                }

                if (dataSet != null && dataSet.Tables != null)
                {
                    // The first table of the filled DataSet holds the rows.
                    dt = dataSet.Tables[0];
                }

                TimeSpan startTime = pStartDateTime.TimeOfDay;
                TimeSpan endTime = DateTime.Parse(string.IsNullOrEmpty(pProductEndTime) ? SdlCache.ActiveVenue.CMSTimeDepart : pProductEndTime).TimeOfDay;
                // The day count is inclusive, so a start on the 1st and an end on the 3rd gives 3
                // daily entries.
                int difference = (int)(pEndDateTime.Date - pStartDateTime.Date).TotalDays + 1;
                for (int i = 0; i < difference; i++)
                {
                    var start = pStartDateTime.Date.AddDays(i);
                    ConferenceAvailabilityStruct model = new ConferenceAvailabilityStruct();
                    model.Date = start;
                    model.TimeSlots = new List<string>();
                    List<KeyValuePair<TimeSpan, TimeSpan>> reservations = new List<KeyValuePair<TimeSpan, TimeSpan>>();
                    foreach (System.Data.DataRow row in dt.Rows)
                    {
                        DateTime dateA = Convert.ToDateTime(row[0]).Date;
                        DateTime dateB = Convert.ToDateTime(row[1]).Date;
                        // A booking applies to a day when that day lies between its arrival and
                        // departure dates, including both ends.
                        if (!(start < dateA || start > dateB))
                        {
                            string[] startA = Convert.ToString(row[2]).Split(':');
                            string[] endA = Convert.ToString(row[3]).Split(':');
                            int hStart, mStart, hEnd, mEnd;
                            // Times are parsed as "H:mm" text. Rows whose start or end does not
                            // split into two numeric parts are ignored and do not block any time.
                            if (startA.Length >= 2 && endA.Length >= 2 &&
                                int.TryParse(startA[0], out hStart) &&
                                int.TryParse(startA[1], out mStart) &&
                                int.TryParse(endA[0], out hEnd) &&
                                int.TryParse(endA[1], out mEnd))
                            {
                                reservations.Add(new KeyValuePair<TimeSpan, TimeSpan>(new TimeSpan(hStart, mStart, 0), new TimeSpan(hEnd, mEnd, 0)));
                            }
                        }
                    }

                    // Sorting by start time lets one pass merge overlapping or nested bookings.
                    reservations.Sort(delegate (KeyValuePair<TimeSpan, TimeSpan> pA, KeyValuePair<TimeSpan, TimeSpan> pB)
                    {
                        return pA.Key.CompareTo(pB.Key);
                    });
                    // tempDate is the earliest time that is still free. A gap is emitted whenever
                    // the next booking starts after it. Example with day bounds 08:00–17:00 and
                    // bookings 09:00–10:00, 09:30–11:00 and 13:00–14:00: the output is "08:00 -
                    // 09:00", "11:00 - 13:00" and "14:00 - 17:00".
                    var tempDate = startTime;
                    foreach (var pair in reservations)
                    {
                        //handles subsets and overlapping reservations
                        var pairStart = pair.Key;
                        var pairEnd = pair.Value;
                        // Bookings that start at or after the end of the day are ignored. Because
                        // the list is sorted, every later booking would be ignored too.
                        if (pairStart >= endTime)
                        {
                            break;
                        }
                        if (tempDate >= pairStart)
                        {
                            // A booking that starts inside the busy span only extends it when it
                            // ends later, so nested bookings change nothing.
                            if (pairEnd > tempDate)
                            {
                                tempDate = pairEnd;
                            }
                        }
                        else
                        {
                            model.TimeSlots.Add(tempDate.ToString("hh\\:mm") + " - " + pairStart.ToString("hh\\:mm"));
                            if(pairEnd > tempDate)
                            {
                                tempDate = pairEnd;
                            }
                        }
                    }
                    // Any time left between the last booking and the end of the day becomes the
                    // final slot. A day with no bookings yields a single slot covering the whole
                    // day.
                    if (tempDate < endTime)
                    {
                        model.TimeSlots.Add(tempDate.ToString("hh\\:mm") + " - " + endTime.ToString("hh\\:mm"));
                    }

                    timeSlots.Add(model);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get availability", ex);
            }

            return timeSlots;
        }

        /// <summary>
        /// Marks every reservation of the conference (header and all children) as cancelled today
        /// by the given user, then resends the conference to SRSInterface. Returns true only if the
        /// update touched at least one row. Nothing is done when ConfResID is not positive.
        /// </summary>
        public static async Task<bool> SaveCancelledConference(SdhReservationModel pRes, int pActiveUserID)
        {

            bool saved = false;
            if ( pRes.ConfResID > 0 )
            {
                try
                {
                    string sql = "UPDATE SdReservations SET IsActive=" + SQLBoolean(false) + ",CancelDate=@CancelDate,Cancel_UserID=" + pActiveUserID + ",CancelReason=" + SQLString(pRes.CancelReason, true) + ",WebUpdated=" + SQLBoolean(false) + " WHERE Conf_ReservationID=" + pRes.ConfResID;
                    using ( IDatabase DB = DatabaseHandler.GetDatabaseHandler ( ) )
                    {
                        DB.CreateCommand ( sql );
                        DB.AddParameter ( "@CancelDate", DbType.DateTime, Methods.GetCurrentDate ( ).Date, ParameterDirection.Input );

                        int saveCount = await DB.ExecuteNonQuery ( );
                        saved = ( saveCount > 0 );
                    }

                    // The resend runs even when no rows were updated.
                    await SRSInterface.ResendConfReservations(pRes.ConfResID);

                }
                catch (Exception ex)
                {
                    throw new Exception("Could not cancel conference reservations", ex);
                }
            }

            return saved;
        }

        /// <summary>
        /// Cancels the conference's transactions and reservations and resends its availability, all
        /// on one database transaction, so either every step is committed or none is. On failure it
        /// logs the failed step and returns that detail as the message. Only after a successful
        /// commit does it run the post-cancel entries.
        /// </summary>
        public static async Task<ResponseStruct> CancelConfAndTrans ( SdhReservationModel pRes, string pReason, int pActiveUserID )
        {
            // A missing reservation, a conference ID that is not positive, an empty reason or a
            // user ID that is not positive is rejected before any database work starts.
            if ( pRes == null || pRes.ConfResID <= 0 || string.IsNullOrEmpty ( pReason ) || pActiveUserID <= 0 )
            {
                return new ResponseStruct
                {
                    Result = false,
                    MessageText = "The cancellation request was incomplete. Please try again."
                };
            }

            IDatabase DB = null;
            System.Data.Common.DbTransaction dbTran = null;
            // failedStep is updated before each stage, so the catch block can report which stage
            // threw.
            string failedStep = "The cancellation could not be started";

            try
            {
                DB = DatabaseHandler.GetDatabaseHandler();
                dbTran = await DB.BeginTransaction();

                failedStep = "The transactions on this conference could not be reversed";
                // The same handler and transaction are passed on, so the reversal of transactions
                // takes part in this commit or rollback.
                await SdhTransaction.CancelConferenceTransactions(pRes.ConfResID, pActiveUserID, true, DB, dbTran);

                failedStep = "The conference reservations could not be saved as cancelled";
                string sql = "UPDATE SdReservations SET IsActive=" + SQLBoolean(false) + ",CancelDate=@CancelDate,Cancel_UserID=@CancelUserID,CancelReason=@CancelReason,WebUpdated=" + SQLBoolean(false) + " WHERE Conf_ReservationID=@ConfResID";
                DB.CreateCommand(sql, dbTran);
                DB.AddParameter("@CancelDate", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);
                DB.AddParameter("@CancelUserID", DbType.Int32, pActiveUserID, ParameterDirection.Input);
                DB.AddParameter("@CancelReason", DbType.String, pReason, ParameterDirection.Input);
                DB.AddParameter("@ConfResID", DbType.Int32, pRes.ConfResID, ParameterDirection.Input);

                int saveCount = await DB.ExecuteNonQuery();
                // An update that touches no rows is turned into an exception, so the reversed
                // transactions are rolled back as well.
                if ( saveCount <= 0 )
                {
                    throw new Exception("No reservations were updated for conference #" + pRes.ConfResID);
                }

                failedStep = "The channel availability for this conference could not be updated";
                await SRSInterface.ResendConfReservations(pRes.ConfResID, DB, dbTran);

                failedStep = "The cancellation could not be completed";
                dbTran.Commit();
            }
            catch ( Exception ex )
            {
                string detail = SdhReservation.LogCancelFailure("CancelConfAndTrans failed for conference #" + pRes.ConfResID, failedStep, ex );
                // Rolls back only when the transaction still has a connection.
                if ( dbTran != null && dbTran.Connection != null )
                {
                    dbTran.Rollback();
                }
                return new ResponseStruct
                {
                    Result = false,
                    MessageText = detail
                };
            }
            finally
            {
                // Both the transaction and the handler are disposed on every path, including the
                // early return from the catch block.
                if ( dbTran != null )
                {
                    dbTran.Dispose();
                }
                if ( DB != null )
                {
                    DB.Dispose();
                }
            }

            // Runs outside the database transaction and only after the commit has succeeded.
            await SdhReservation.DoPostCancelEntries(pRes, pActiveUserID);

            return new ResponseStruct
            {
                Result = true,
                ID = pRes.ConfResID
            };
        }

        /// <summary>
        /// Keeps only the transactions posted to the conference header itself (ReservationID equal
        /// to pConfResID). A null or empty input gives an empty list.
        /// </summary>
        public static List<SdhTransactionModel> GetTransForConfOnly(List<SdhTransactionModel> pAllConfTrans, int pConfResID)
        {
            List<SdhTransactionModel> transactions = new List<SdhTransactionModel>();
            if (!SdlCache.ListIsNullOrEmpty(pAllConfTrans))
            {
                foreach (var tran in pAllConfTrans)
                {
                    if (tran.ReservationID == pConfResID)
                    {
                        transactions.Add(tran);
                    }
                }

            }

            return transactions;
        }
    }
}
