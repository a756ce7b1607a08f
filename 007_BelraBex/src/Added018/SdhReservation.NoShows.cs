/*
 * Lists the reservations a no-show run can act on from one SQL query over the active venue's
 * reservations, then sorts the rows in memory. Three correlated sums over the uncancelled
 * transactions give charges, expenses and payments. The status description comes from the cached
 * statuses rather than from a join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// The reservations that could be made no-shows: active, not yet checked in (provisional or confirmed) and due to arrive on the date
        /// (pByArrivalDate) or by it; with their charges, expenses, payments and balance; the ones with the largest balance first when pByBalance.
        /// </summary>
        public static async Task<List<NoShowReservations>> NoShowsReservations(bool pByArrivalDate, bool pByBalance, DateTime pArrivalDate)
        {
            var list = new List<NoShowReservations>();
            // This is the shared head of the three correlated subqueries. Each one sums only
            // transactions that no other transaction cancels, and is closed by the condition
            // appended after it.
            string tranSum = "(SELECT SUM(T.Amount) FROM SdTransactions AS T WITH (NOLOCK) WHERE T.ReservationID=R.ReservationID AND T.Cancel_TransactionID IS NULL AND ";
            // Column order matters: the reader below takes fields by position, 0 to 11, so a new
            // column must go at the end or every index must shift.
            string sql = "SELECT R.ReservationID,P.ProductName,C.Firstname,C.Lastname,R.GroupName,R.DateArrival,R.DateDepart,R.ReservationStatusID," +
                         tranSum + "T.IsIncome=" + DatabaseHandler.SQLBoolean(true) + ")," +
                         tranSum + "T.ExpenseTypeID > 0)," +
                         tranSum + "T.PaymentTypeID > 0)," +
                         "(ISNULL(R.BalanceGuest,0) + ISNULL(R.BalanceCompany,0)) " +
                         "FROM SdReservations AS R WITH (NOLOCK) " +
                         "LEFT OUTER JOIN SdProducts AS P WITH (NOLOCK) ON P.ProductID=R.ProductID " +
                         "LEFT OUTER JOIN SdContacts AS C WITH (NOLOCK) ON C.ContactID=R.ContactID " +
                         "WHERE R.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                         " AND ISNULL(R.NoShow,0)=" + DatabaseHandler.SQLBoolean(false) + " AND R.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                         " AND R.ReservationStatusID IN (" + (int)ReservationStatusConsts.Provisional + "," + (int)ReservationStatusConsts.Confirmed + ")" +
                         (pByArrivalDate ? " AND R.DateArrival >= @FromDate AND R.DateArrival < @ToDate" : " AND R.DateArrival < @ToDate");

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@FromDate", System.Data.DbType.DateTime, pArrivalDate.Date, System.Data.ParameterDirection.Input);
                // The range is the whole arrival day: for 5 March, @FromDate is 5 March 00:00 and
                // @ToDate is 6 March 00:00, so arrivals at any time that day match. Without
                // pByArrivalDate only @ToDate is used, so every earlier arrival is included too.
                DB.AddParameter("@ToDate", System.Data.DbType.DateTime, pArrivalDate.Date.AddDays(1), System.Data.ParameterDirection.Input);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // The status is read first so the cached lookup below can use it; a status
                        // missing from the cache gives an empty description.
                        int statusID = await DB.SQLGetId(SQLdta, 7);
                        list.Add(new NoShowReservations()
                        {
                            ReservationID = await DB.SQLGetId(SQLdta, 0),
                            Room = await DB.SQLGetString(SQLdta, 1),
                            Name = ((await DB.SQLGetString(SQLdta, 2)) + " " + (await DB.SQLGetString(SQLdta, 3))).Trim(),
                            GroupName = await DB.SQLGetString(SQLdta, 4),
                            Arrival = await DB.SQLGetDateTime(SQLdta, 5),
                            Departure = await DB.SQLGetDateTime(SQLdta, 6),
                            ReservationStatusID = statusID,
                            Status = SdlCache.ReservationStatuses.FirstOrDefault(S => S.ReservationStatusID == statusID)?.Description ?? "",
                            Charges = await DB.SQLGetDecimal(SQLdta, 8),
                            Expenses = await DB.SQLGetDecimal(SQLdta, 9),
                            Payments = await DB.SQLGetDecimal(SQLdta, 10),
                            Balance = await DB.SQLGetDecimal(SQLdta, 11)
                        });
                    }
                }
            }
            // With pByBalance, equal balances fall back to arrival order; otherwise the list is
            // ordered by arrival time, then by room name.
            return pByBalance ? list.OrderByDescending(R => R.Balance).ThenBy(R => R.Arrival).ToList() : list.OrderBy(R => R.Arrival).ThenBy(R => R.Room).ToList();
        }
    }
}
