/*
 * Reads inactive, non-conference reservations from the database and turns each row into a
 * CancelledReservations entry for display. One SQL query joins SdReservations to the contacts
 * table named by SdlCache, filters it, and splits the rows on departure date around the current
 * date. Each row is then read by column position, so the SELECT list and the reader indexes below
 * must stay in the same order.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Data.SqlTypes;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// When pFutureChecked is true, rows departing on or after the current date are returned;
        /// otherwise only rows that departed before it.
        /// </summary>
        public async Task<List<CancelledReservations>> GetCancelledReservations(bool pFutureChecked)
        {
            try
            {
                List<CancelledReservations> results = new List<CancelledReservations>();

                // Columns 0 to 13 here match the indexes used in the loop. The filters keep rows
                // that are not active, not conferences or conference rooms, not waitlisted, and
                // whose cancel reason lacks the wizard text.
                string qry = "SELECT ReservationID,Restored_ReservationID,Firstname,Lastname,GroupName,Adults,Child1,Child2,Child3,DateArrival,DateDepart,CancelDate,CancelReason,Cancel_UserID " +
                    "FROM SdReservations WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) " +
                    "ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID " +
                    "WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(false) + " AND IsConference = " + DatabaseHandler.SQLBoolean(false) + " AND IsConfRoom = " + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.CancelReason NOT LIKE '%Wizard was cancelled%' AND SdReservations.ReservationStatusID <> " + ((int)Enums.ReservationStatus.Waitlisted);

                // Both branches compare against the same parameter, so together the two modes
                // cover every row with a departure date, each exactly once.
                if (pFutureChecked)
                    qry += " AND DateDepart>=@DateDepart";
                else
                    qry += " AND DateDepart<@DateDepart";

                using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
                {
                    db.CreateCommand(qry, null);
                    // The cutoff date is bound as a parameter instead of being concatenated into
                    // the SQL text.
                    db.AddParameter("@DateDepart", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    using(DbDataReader dr = await (db.ExecuteReader()))
                    {
                        while (await (dr.ReadAsync()))
                        {
                            CancelledReservations ucr = new CancelledReservations();

                            ucr.ReservationID = await (db.SQLGetId(dr, 0));
                            ucr.RestoredReservationID = await (db.SQLGetId(dr, 1));
                            // Both parts are trimmed before joining, so padded values such as "Ann
                            // " and "Lee" become "Ann Lee".
                            string firstname = (await(db.SQLGetString(dr, 2))).Trim();
                            string lastname = (await(db.SQLGetString(dr, 3))).Trim();
                            ucr.GuestName = firstname + " " + lastname;

                            ucr.GroupName = await (db.SQLGetString(dr, 4));

                            int adults = Convert.ToInt32(await (db.SQLGetLongId(dr, 5)));
                            // The child variables hold running totals. For example, 2 adults with
                            // children 1, 0 and 1 give 2, 3, 3, then Pax 4.
                            int child1 = adults + Convert.ToInt32(await (db.SQLGetLongId(dr, 6)));
                            int child2 = child1 + Convert.ToInt32(await (db.SQLGetLongId(dr, 7)));
                            ucr.Pax = child2 + Convert.ToInt32(await (db.SQLGetLongId(dr, 8)));

                            ucr.DateArrival = await (db.SQLGetDateTime(dr, 9));

                            ucr.DateDeparture = await (db.SQLGetDateTime(dr, 10));

                            // A stored value equal to SqlDateTime.MinValue is replaced by the
                            // current date. Column 11 is read a second time in the else branch.
                            if ((await (db.SQLGetDateTime(dr, 11))) == SqlDateTime.MinValue)
                            {
                                ucr.CancelledDate = Methods.GetCurrentDate();
                            }
                            else {
                                ucr.CancelledDate = await (db.SQLGetDateTime(dr, 11));
                            }

                            ucr.CancelledReason = await (db.SQLGetString(dr, 12));

                            // The user ID is turned into a name with a separate lookup for each
                            // row.
                            ucr.CancelledBy = SdlUser.GetUserFirstLastName(await (db.SQLGetId(dr, 13)));

                            results.Add(ucr);
                        }

                    }
                }

                return results;
            }
            catch (Exception ex)
            {

                // Any failure is rethrown with a fixed message, and the original exception is kept
                // as the inner exception.
                throw new Exception("Could not load cancelled reservations", ex);
            }
        }
    }
}
