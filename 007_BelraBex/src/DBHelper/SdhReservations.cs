/*
 * Reads and updates reservation data with SQL strings built in code. Each method opens its own
 * handler from DatabaseHandler.GetDatabaseHandler and disposes it when it is done. Read methods do
 * one of three things: map rows into models (a contact's bill, a list of POS guests and accounts),
 * format rows into a marker-delimited string for the POS, or return a raw DataTable of cancelled
 * reservations. Several queries read settings from SdlCache.ActiveVenue, such as ActiveOutsInPOS,
 * which widens guest lists from in-house reservations to bookings as well, so results depend on
 * the active venue. Read queries use WITH (NOLOCK), which in SQL Server reads without shared locks
 * and can see uncommitted rows. Some methods log a failure and return a default, while others wrap
 * the error and rethrow it.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Utilities;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.IntegrationsAPI.Models;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Builds the bill for one contact on one reservation. Balance is the plain sum of the
        /// matching transactions' Amounts, and each transaction becomes one Item; two transactions
        /// of 120 and 80 give Balance 200 and two Items.
        /// </summary>
        public static async Task<OpenAPIBillModel> GetReservationBill(int pReservationID, int pContactID)
        {
            // Balance starts at zero and Items starts non-null, so with no rows or after an error
            // callers still get a usable empty bill.
            OpenAPIBillModel bill = new OpenAPIBillModel();
            bill.Balance = 0m;
            bill.Items = new List<OpenAPIBillItemModel>();
            try
            {
                // Keeps only transactions for this reservation and contact that have no AccountID
                // and no Cancel_TransactionID.
                List<SdhTransactionModel> resTransactions = await SdhTransaction.LoadTransactions($" WITH (NOLOCK) WHERE ReservationID={pReservationID.ToString()} AND ContactID={pContactID.ToString()} AND AccountID IS NULL AND Cancel_TransactionID IS NULL");

                if (!SdlCache.ListIsNullOrEmpty(resTransactions))
                {
                    for (int i = 0; i < resTransactions.Count; i++)
                    {
                        bill.Balance += resTransactions[i].Amount;
                        bill.Items.Add(new OpenAPIBillItemModel
                        {
                            Amount = resTransactions[i].Amount,
                            DateEffective = resTransactions[i].DateEffective, 
                            Comments = resTransactions[i].Comments, 
                            ReservationID = resTransactions[i].ReservationID, 
                            ProductID = resTransactions[i].ProductID
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                // The error is logged and not rethrown, so the caller receives the bill as built
                // so far, usually empty, and cannot tell failure from a real zero balance.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", exception);
            }
            return bill;
        }



        /// <summary>
        /// Sets one flag column to true for every listed reservation, and only for the IPM channel.
        /// Returns true when at least one row changed. It returns false for an empty list, any
        /// other channel, no matching IDs or an error, which is logged.
        /// </summary>
        public static async Task<bool> SetResersUpdated(List<int> pResers, int pReservationStatusID, int pChannelID)
        {
            bool saved = false;

            try
            {
                // A null or empty list returns before any SQL is built, so an empty IN () list is
                // never sent.
                if (SdlCache.ListIsNullOrEmpty(pResers))
                {
                    return false;
                }

                string strSQL = "UPDATE SdReservations SET ";

                // With any other channel the method returns false, so no update runs.
                if (pChannelID == (int)LordaliaSettings.IntegratedChannels.IPM)
                {
                    // An InHouse status sets the in-house column; every other status, not only a
                    // checked-out one, sets the check-out column.
                    if (pReservationStatusID == (int)LordaliaSettings.ReservationStatuses.InHouse)
                    {
                        strSQL += " TalvaNorInHouseUpdated=@Updated";
                    }
                    else
                    {
                        strSQL += " TalvaNorCheckOutUpdated=@Updated";
                    }
                }
                else
                {
                    return false;
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The IDs are ints written in with ToString; for [5, 9] the clause becomes "
                    // WHERE ReservationID IN (5 , 9 )".
                    strSQL += " WHERE ReservationID IN (";
                    for (int i = 0; i < pResers.Count; i++)
                    {
                        if (i > 0)
                        {
                            strSQL += " , ";
                        }
                        strSQL += pResers[i].ToString();
                    }
                    strSQL += " )";

                    DB.CreateCommand(strSQL);

                    // Only the flag value is passed as a parameter, always as boolean true; the
                    // method never clears a flag.
                    DB.AddParameter("@Updated", DbType.Boolean, true, ParameterDirection.Input);

                    int rows = await DB.ExecuteNonQuery();
                    // Duplicate IDs in the list do not raise the count, because the database
                    // updates each matching row once.
                    saved = rows > 0;
                }
            }
            catch (Exception exception)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", exception);
            }

            return saved;
        }

        /// <summary>
        /// Returns the ID of an active in-house reservation on the given product, or -1 when there
        /// is none. With several matches and no ORDER BY, the database decides which row comes
        /// first.
        /// </summary>
        public static async Task<int> GetActiveInHouseResIDForTelProductID(int pProductID)
        {
            string strSQL = "SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE ProductID=" + pProductID.ToString() + " AND ReservationStatusID=" + ((int)LordaliaSettings.ReservationStatuses.InHouse).ToString() + " AND IsActive=" + DatabaseHandler.SQLBoolean(true) + ";";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // Only the first row is read; any further matches are ignored.
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are wrapped and rethrown rather than logged, so the -1 result means only
                // that no row was found.
                throw new Exception("Error in SdhReservation.GetActiveInHouseResForTelProductID: " + e);
            }

            return -1;
        }

        /// <summary>
        /// Returns true only when all of these hold: ChannelID is positive, WebResNumber does not
        /// start with "S-", the channel is not in the listed set, and arrival is after today. For
        /// example, channel 7 arriving tomorrow gives true, and the same reservation on its arrival
        /// day gives false.
        /// </summary>
        public static bool IsLockedByCRS(SdhReservationModel pRes)
        {
            if (pRes.ChannelID <= 0)
            {
                return false;
            }
            if (pRes.WebResNumber.StartsWith("S-"))
            {
                return false;
            }

            // The listed channel IDs are never locked, whatever their arrival date.
            switch (pRes.ChannelID)
            {
                case 1:
                case 11:
                case 12:
                case 42:
                case 52:
                case 73:
                case 76:
                case 84:
                case 156:
                case 157:
                case 293:
                case 492:
                case 493:
                case 494:
                case 495:
                case 512:
                case 545:
                case 556:
                case 560:
                    return false;
            }

            // Only the date parts are compared, so the time of day of arrival or of the current
            // moment makes no difference.
            return pRes.DateArrival.Date > Methods.GetCurrentDate().Date;
        }

        /// <summary>
        /// Removes the first contact whose ContactID matches and reports whether one was removed.
        /// Later duplicates stay, and a null or empty contact list gives false.
        /// </summary>
        public static bool RemoveContactFromReservation(ref SdhReservationModel pRes, int pContactID)
        {
            if (pRes.Contacts != null && pRes.Contacts.Count > 0)
            {
                for (int i = 0; i < pRes.Contacts.Count; i++)
                {
                    if (pRes.Contacts[i].ContactID == pContactID)
                    {
                        // Returning straight after RemoveAt means the loop never goes on with
                        // indexes that shifted when the list shrank.
                        pRes.Contacts.RemoveAt(i);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the deposit percentage. A positive account ID uses that account's own percentage.
        /// Otherwise the active venue's default applies, the conference one when pIsConference is
        /// true.
        /// </summary>
        public static float GetDepositPerc(int pOtherAccID, bool pIsConference)
        {
            if (pOtherAccID <= 0) //no Other accunt  or user choose [remove]
            {
                if (!pIsConference) //Regular Bookings
                {
                    return SdlCache.ActiveVenue.DepositPercentage;
                }
                else //Conferences
                {
                    return SdlCache.ActiveVenue.ConfDepositPercentage;
                }
            }
            else
            {
                return GarletorAccount.GetAccountDepositPercentage(pOtherAccID);
            }
        }

        /// <summary>
        /// Builds one string for the POS that starts with "&lt;GST&gt;" and ends with
        /// "&lt;EOF&gt;", even when there are no rows. Without products, each guest is six
        /// comma-terminated fields with the final comma trimmed. With products, each guest is
        /// wrapped as "&lt;G&gt;" … "&lt;GEOF&gt;" and carries two dates and a product block.
        /// </summary>
        public static async Task<string> GetReservationsGuestString(bool pInclProducts = false)
        {
            string strSQL;
            StringBuilder StringB = new StringBuilder();
            StringB.Append("<GST>");
            try
            {
                // When ActiveOutsInPOS is off, only InHouse reservations are listed; when it is
                // on, Booking reservations are included too. Both branches leave out inactive,
                // conference-room, POS-blocked and no-show reservations and sort by Lastname.
                if (!SdlCache.ActiveVenue.ActiveOutsInPOS)
                {
                    // The FULL OUTER JOIN on products keeps reservations that have no product, and
                    // for them column 0 is null.
                    strSQL = "SELECT SdlProducts.[Name],SdReservations.ReservationID,Group_ReservationID,(SELECT (ISNULL(Firstname,'') + ' ' + Lastname)),SdlReservationStatuses.Description,GroupName,DateArrival, DateDepart FROM SdReservations WITH (NOLOCK) " +
                              "INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID " +
                              "FULL OUTER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdReservations.ProductID " +
                              "INNER JOIN SdlReservationStatuses WITH (NOLOCK) ON SdlReservationStatuses.ReservationStatusID=SdReservations.ReservationStatusID " +
                              "WHERE SdReservations.ReservationStatusID=" + ((int)LordaliaSettings.ReservationStatuses.InHouse).ToString() +
                              " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + 
                              " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                              " AND SdReservations.POSBlock=" + DatabaseHandler.SQLBoolean(false) +
                              " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                              " ORDER BY Lastname";

                }
                else
                {
                    strSQL = "SELECT SdlProducts.[Name],SdReservations.ReservationID,Group_ReservationID,(SELECT (ISNULL(Firstname,'') + ' ' + Lastname)),SdlReservationStatuses.Description,GroupName,DateArrival, DateDepart FROM SdReservations WITH (NOLOCK) " +
                              "INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID " +
                              "FULL OUTER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdReservations.ProductID " +
                              "INNER JOIN SdlReservationStatuses WITH (NOLOCK) ON SdlReservationStatuses.ReservationStatusID=SdReservations.ReservationStatusID " +
                              "WHERE (SdReservations.ReservationStatusID=" + ((int)LordaliaSettings.ReservationStatuses.InHouse).ToString() +
                              " OR SdReservations.ReservationStatusID=" + ((int)LordaliaSettings.ReservationStatuses.Booking).ToString() + ")" +
                              " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                              " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                              " AND SdReservations.POSBlock=" + DatabaseHandler.SQLBoolean(false) +
                              " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                              " ORDER BY Lastname";
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        string ProductName = "";
                        while (await SQLdta.ReadAsync())
                        {
                            if (pInclProducts)
                            {
                                StringB.Append("<G>");
                            }

                            // When there is no product name (column 0 is null), the GroupName in
                            // column 5 is used in its place.
                            ProductName = await SQLdta.IsDBNullAsync(0) ? getNoCommaString(SQLdta.GetString(5)).Trim() : getNoCommaString(SQLdta.GetString(0)).Trim();

                            // Field order is product or group name, reservation ID, group
                            // reservation ID, guest full name, a fixed 0.00 balance and status
                            // description, each followed by a comma. A negative value from
                            // SQLGetId is written as 0.
                            StringB.Append(ProductName + "," +
                                           (await DB.SQLGetId(SQLdta, 1) < 0 ? 0 : await DB.SQLGetId(SQLdta, 1)).ToString() + "," +
                                           (await DB.SQLGetId(SQLdta, 2) < 0 ? 0 : await DB.SQLGetId(SQLdta, 2)).ToString() + "," +
                                           getNoCommaString(SQLdta.GetString(3)).Trim() + "," +
                                           "0.00," +    //Balance
                                           getNoCommaString(SQLdta.GetString(4)).Trim() + ",");

                            if (pInclProducts)
                            {
                                // Arrival and departure are written as two-digit day, two-digit
                                // month and four-digit year, each followed by a comma.
                                StringB.Append((await DB.SQLGetDateTime(SQLdta, 6)).ToString("dd/MM/yyyy") + "," + (await DB.SQLGetDateTime(SQLdta, 7)).ToString("dd/MM/yyyy") + ",");
                                // The product block is fetched separately for each guest row, with
                                // account and contact left at their default of -1.
                                string guestProductstring = await getGuestProducts(await DB.SQLGetId(SQLdta, 1));
                                StringB.Append(guestProductstring).Append("<GEOF>");
                            }
                        }
                        // "<GST>" is five characters long, so a length above five means at least
                        // one row was added; dropping the last character removes that row's
                        // trailing comma. With products each row ends in "<GEOF>", so nothing is
                        // trimmed.
                        if (!pInclProducts && StringB.Length > 5)
                        {
                            StringB.Length--;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are wrapped and rethrown, so a partly built string is never returned.
                throw new Exception("Error getting Venue Reservation Guest String: " + e);
            }

            StringB.Append("<EOF>");
            return StringB.ToString();
        }

        /// <summary>
        /// Lists POS charge targets in two passes. The first gives one row per reservation contact
        /// that has an account. The second gives one row per reservation agent account, inserted
        /// ahead of that reservation's contact rows. Each row carries its unprocessed products.
        /// </summary>
        public static async Task<List<POSRemoteResInHouseGuests>> GetRemotePOSGuestsAndAccounts()
        {
            List<POSRemoteResInHouseGuests> data = new List<POSRemoteResInHouseGuests>();
            try
            {
                string strSQL;
                string whereStr = string.Empty;
                // Both queries share whereStr, so agent-account rows come from the same
                // reservation set as the contact rows.
                whereStr = " WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                           " AND R.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                           " AND R.POSBlock=" + DatabaseHandler.SQLBoolean(false) +
                           " AND R.NoShow=" + DatabaseHandler.SQLBoolean(false);

                if (SdlCache.ActiveVenue.ActiveOutsInPOS)
                {
                    whereStr += " AND (R.ReservationStatusID=" + ((int)LordaliaSettings.ReservationStatuses.InHouse).ToString() +
                                " OR R.ReservationStatusID=" + ((int)LordaliaSettings.ReservationStatuses.Booking).ToString() + ")";
                }
                else
                {
                    whereStr += " AND R.ReservationStatusID=" + ((int)LordaliaSettings.ReservationStatuses.InHouse).ToString();
                }

                // Joining through SxReservationContacts gives one row per contact with HaveAccount
                // true. Ordering by reservation keeps each reservation's rows together, so the
                // later insert lands before the whole group.
                strSQL = "SELECT P.Name, R.ReservationID, R.Group_ReservationID, RC.ContactID, (SELECT (ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, ''))), " +
                         "RS.Description, R.GroupName, R.DateArrival, R.DateDepart, (SELECT (ISNULL(C.Lastname, ''))) " +
                         "FROM SdReservations R WITH (NOLOCK) " +
                         "INNER JOIN SxReservationContacts RC WITH (NOLOCK) ON RC.ReservationID=R.ReservationID " +
                         "INNER JOIN SdContacts C WITH (NOLOCK) ON C.ContactID=RC.ContactID  " +
                         "FULL OUTER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID  " +
                         "INNER JOIN SdlReservationStatuses RS WITH (NOLOCK) ON RS.ReservationStatusID=R.ReservationStatusID  " +
                         whereStr + " AND RC.HaveAccount=" + DatabaseHandler.SQLBoolean(true) +
                         " ORDER BY R.ReservationID ASC, C.Lastname ASC";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            POSRemoteResInHouseGuests row = new POSRemoteResInHouseGuests();   //this is an in house guest
                            // Negative IDs from SQLGetId are stored as 0.
                            row.ReservationID = (await DB.SQLGetId(SQLdta, 1) < 0 ? 0 : await DB.SQLGetId(SQLdta, 1));
                            row.GroupReservationID = (await DB.SQLGetId(SQLdta, 2) < 0 ? 0 : await DB.SQLGetId(SQLdta, 2));
                            row.ReservationStatus = (string.IsNullOrEmpty(SQLdta.GetString(5))) ? "" : SQLdta.GetString(5);
                            // When there is no product name, this falls back to column 5 of this
                            // query.
                            row.RoomName = await SQLdta.IsDBNullAsync(0) ? getNoCommaString(SQLdta.GetString(5)).Trim() : getNoCommaString(SQLdta.GetString(0)).Trim();
                            row.LastName = (string.IsNullOrEmpty(SQLdta.GetString(9))) ? "" : SQLdta.GetString(9);
                            row.ContactID = (await DB.SQLGetId(SQLdta, 3) < 0 ? 0 : await DB.SQLGetId(SQLdta, 3));
                            row.AccountID = 0;   //zero is a contact, not an account

                            DateTime arrDate = await DB.SQLGetDateTime(SQLdta, 7);
                            row.DateArrival = arrDate;
                            DateTime depDate = await DB.SQLGetDateTime(SQLdta, 8);
                            row.DateDepart = depDate;

                            // Products are loaded with one call per row, using this reservation,
                            // account 0 and the row's contact.
                            List<ReservationProductDetails> prods = await SdhPosTab.GetResUnProcessedProducts(row.ReservationID, row.AccountID, row.ContactID);
                            row.Products = prods.ToList();

                            data.Add(row);


                        }
                    }

                    // The second query reuses the same handler, and runs only after the first
                    // reader has been disposed.
                    strSQL = "SELECT R.ReservationID, A.AccountID, A.Name " +
                             "FROM SdReservations R WITH (NOLOCK) " +
                             "INNER JOIN SdAccounts A WITH (NOLOCK) ON A.AccountID=R.Agent_AccountID " +
                             whereStr + " AND R.Agent_AccountID IS NOT NULL " +
                             "ORDER BY R.ReservationID, A.Name";

                    DB.CreateCommand(strSQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            {
                                POSRemoteResInHouseGuests row = new POSRemoteResInHouseGuests();   //this is an in house account
                                int resID = (await DB.SQLGetId(SQLdta, 0) < 0 ? 0 : await DB.SQLGetId(SQLdta, 0));

                                // FindIndex gives the first contact row of this reservation. An
                                // agent account on a reservation with no contact row is skipped,
                                // because there is nothing to copy room, group, status and dates
                                // from.
                                var lastIndexForRes = data.FindIndex(i => i.ReservationID == resID);

                                if (lastIndexForRes > -1)
                                {
                                    var resValues = data[lastIndexForRes];
                                    row.RoomName = resValues.RoomName;
                                    row.ReservationID = resID;
                                    row.GroupReservationID = resValues.GroupReservationID;
                                    row.ContactID = 0;    //zero is a contact, not an account
                                    row.AccountID = (await DB.SQLGetId(SQLdta, 1) < 0 ? 0 : await DB.SQLGetId(SQLdta, 1));
                                    row.ReservationStatus = resValues.ReservationStatus;
                                    row.DateArrival = resValues.DateArrival;
                                    row.DateDepart = resValues.DateDepart;

                                    List<ReservationProductDetails> prods = await SdhPosTab.GetResUnProcessedProducts(row.ReservationID, row.AccountID, row.ContactID);
                                    row.Products = prods.ToList();

                                    // Inserting at that index puts the account row before the
                                    // reservation's contact rows. Accounts A then B on one
                                    // reservation with contact rows [g1, g2] become [A, g1, g2]
                                    // and then [B, A, g1, g2].
                                    data.Insert(lastIndexForRes, row);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The failure is both logged and rethrown, so callers never receive a partial
                // list.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Error getting remote pos guests and accounts: ", exc);
                throw new Exception("Error getting remote pos guests and accounts: " + exc);
            }

            return data;
        }

        /// <summary>
        /// Formats a reservation's unprocessed products as "&lt;GSTP&gt;" followed by twelve
        /// comma-separated fields per product and then "&lt;GSTPEOF&gt;". Records are joined only
        /// by commas, so a reader must split the values in groups of twelve; two products give 24
        /// values.
        /// </summary>
        private static async Task<string> getGuestProducts(int pResID, int pAccID = -1 , int pContID = -1)
        {
            StringBuilder stringBuilder = new StringBuilder();

            List<ReservationProductDetails> ResP = new List<ReservationProductDetails>();

            // A non-positive reservation ID yields an empty string without either marker.
            if(pResID <= 0)
            {
                return string.Empty;
            }
            ResP = await SdhPosTab.GetResUnProcessedProducts(pResID, pAccID, pContID); 

            stringBuilder.Append("<GSTP>");
            foreach (ReservationProductDetails rpd in ResP)
            {
                stringBuilder.Append(rpd.TransactionID).Append(",");
                // ToShortDateString uses the current culture, unlike the fixed day/month/year
                // format of the guest dates.
                stringBuilder.Append(rpd.EffectiveDate.ToShortDateString()).Append(",");
                stringBuilder.Append(rpd.ProductID).Append(",");
                stringBuilder.Append(rpd.ProductName).Append(",");
                stringBuilder.Append(rpd.ProductTypeName).Append(",");
                stringBuilder.Append(rpd.Quantity).Append(",");
                stringBuilder.Append(rpd.UnitPrice).Append(",");
                stringBuilder.Append(rpd.TotalPrice).Append(",");
                stringBuilder.Append(rpd.ReservationID).Append(",");
                stringBuilder.Append(rpd.RoomName).Append(",");
                stringBuilder.Append(rpd.AccountID).Append(",");
                stringBuilder.Append(rpd.ContactID).Append(",");
            }
            // Only when at least one product was written is there a trailing comma to drop.
            if (ResP.Count > 0)
            {
                stringBuilder.Length--;
            }

            stringBuilder.Append("<GSTPEOF>");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Shared WHERE fragment for transactions that are not cancelled, have no PaymentTypeID and
        /// are tied to a reservation. A transaction passes only with a product other than RoomTax,
        /// or an expense type other than RoomCharge; rows with neither are excluded.
        /// </summary>
        private static string getSQLFilter()
        {
            return " SdTransactions.Cancel_TransactionID IS NULL AND ((SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID<>" + ChartProductType.RoomTax.GetHashCode().ToString() +") OR (SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID<>" + ((int)DefaultType.RoomCharge).ToString() + ")) AND SdTransactions.PaymentTypeID IS NULL AND SdTransactions.ReservationID IS NOT NULL";
        }

        /// <summary>
        /// Returns one row per inactive reservation that still has at least one transaction passing
        /// getSQLFilter; DISTINCT collapses the join back to one row each. Children are Child1 +
        /// Child2 + Child3, BookedBy comes from Other_AccountID and PayResp from Agent_AccountID.
        /// </summary>
        public static async Task<DataTable> GetCancelledReservationsData()
        {
            DataSet ds = new DataSet();
            try
            {
                string strSQL = "SELECT DISTINCT SdTransactions.ReservationID,(SELECT (SdlProducts.Description) "
                              + "FROM SdlProducts WITH (NOLOCK) WHERE SdReservations.ProductID = SdlProducts.ProductID "
                              + "AND SdReservations.ProductID IS NOT NULL ) AS Product,"
                              + "(SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".Contactid=SdReservations.ContactID) AS Guest ,"
                              + "SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Adults,"
                              + "(SdReservations.Child1 +  SdReservations.Child2 +  SdReservations.Child3 ),(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) "
                              + "WHERE SdlRateNames.RateNameID = SdReservations.RateNameID "
                              + "AND SdReservations.RateNameID IS NOT NULL)AS Ratename, "
                              + "(SELECT  " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM  " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE  " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) "
                              + "\t\tAS"
                              + "\t\t\tBookedBy ,(SELECT  " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM  " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE  " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Agent_AccountID) "
                              + "\t\tAS"
                              + "\t\t\tPayResp ,(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) "
                              + "AS UserName,SdReservations.CancelDate,SdReservations.CancelReason "
                              + "FROM SdReservations WITH (NOLOCK) INNER JOIN SdTransactions WITH (NOLOCK) ON SdReservations.ReservationID=SdTransactions.ReservationID "
                              + "WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(false)
                              + " AND " + getSQLFilter()
                              + " ORDER BY SdTransactions.ReservationID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL);
                    // The adapter is created after CreateCommand and fills the DataSet, and only
                    // its first table is returned.
                    using (DbDataAdapter pAdp = await DB.CreateAdapter())
                    {
                        pAdp.Fill(ds);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting Cancelled Reservations Data: " + e);
            }

            return ds.Tables[0];
        }

        /// <summary>
        /// Uses the same reservation and transaction filter as the cancelled-reservations query,
        /// but returns one row per transaction, ordered by reservation.
        /// </summary>
        public static async Task<DataTable> GetCancelledResersWithActiveTrans()
        {
            DataSet ds = new DataSet();
            try
            {
                string strSQL = "SELECT  SdTransactions.ReservationID, "
                    + "SdTransactions.DateEffective, "
                    + "SdTransactions.DateCreated, "
                    + "SdTransactions.ProductID, "
                    + "SdTransactions.Comments, "
                    + "SdTransactions.AccountID, "
                    + "SdTransactions.IsCashSale, "
                    + "(SdTransactions.Tax1), "
                    + " SdTransactions.Amount, "
                    + "SdTransactions.UserID "
                    + "FROM SdReservations WITH (NOLOCK) INNER JOIN SdTransactions WITH (NOLOCK) "
                    + "ON SdReservations.ReservationID=SdTransactions.ReservationID "
                    + "WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(false)
                    + " AND " + getSQLFilter()
                    + " ORDER BY SdTransactions.ReservationID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL);
                    using (DbDataAdapter pAdp = await DB.CreateAdapter())
                    {
                        pAdp.Fill(ds);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting Cancelled Reservations With Active Transactions Data: " + e);
            }

            return ds.Tables[0];
        }

        public static async Task<bool> CheckIfRateLinkedToReser(int pRemoveID, int pOtherAccID)
        {
            // True when any reservation uses rate name pRemoveID together with Other_AccountID
            // pOtherAccID.
            return await DBUtils.Exists("SdReservations", "WHERE RateNameID =" + pRemoveID.ToString() + " AND Other_AccountID =" + pOtherAccID.ToString());
        }

        /// <summary>
        /// Sets KeyCardCreated to true regardless of its current value. The affected-row count is
        /// not checked, so an unknown ID passes silently.
        /// </summary>
        public static async Task SetReservationKeyCardCreatedTrue(int pReservationID)
        {
            try
            {
                string strSQL = "UPDATE SdReservations SET KeyCardCreated=" + DatabaseHandler.SQLBoolean(true) + " WHERE ReservationID = " + pReservationID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // Unlike the other methods, this one keeps the original error as the inner
                // exception instead of appending its text to the message.
                throw new Exception("Could not update the reservations KeyCardCreated: ", e);
            }
        }
    }
}
