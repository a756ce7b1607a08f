/*
 * Loads the figures for a hotel-style dashboard from SQL Server. BookingAnalysis ranks groups of
 * reservations by a chosen column and sums their sales. DayEndPicker lists recent
 * sales-reconciliation day ends. DashStats compares a current date window with the window just
 * before it. Each query opens its own handler from DatabaseHandler.GetDatabaseHandler inside a
 * using block and reads columns by position. In DashStats, Load builds one shared parameter list,
 * and each stat query uses only the names its SQL refers to.
 */
using DatabaseHandlers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using System.Data;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System.Threading;
using Models = Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class Dashboard
    {
        public partial class BookingAnalysis
        {
            /// <summary>
            /// Cast to int and stored as BookingAnalysisType.TypeID on each result, so the declared
            /// order sets the numbers: All is 0 and ByBookedBy is 4.
            /// </summary>
            private enum BookingAnalysisTypes
            {
                All,
                ByType,
                ByReferal,
                ByReason,
                ByBookedBy,
            }

            /// <summary>
            /// Returns up to five rows, one per distinct value of pOnResColumn on reservations,
            /// ordered by reservation count. pSelect, pTableToJoin, pOnResColumn and pOnTableColumn
            /// are pasted into the SQL text as identifiers, not sent as parameters. pOnTableColumn
            /// must be a qualified column of the joined table. pSelect gives the display name.
            /// </summary>
            private static async Task<List<BookingAnalysisModel>> getBookingAnalysis(BookingAnalysisTypes pType, DateTime pStartDate, DateTime pEndDate, string pSelect, string pTableToJoin, string pOnResColumn, string pOnTableColumn)
            {
                List<BookingAnalysisModel> resers = new List<BookingAnalysisModel>();

                // Both subqueries sum non-cancelled product transactions dated within the window
                // for every reservation that shares the outer row's column value. A NULL value is
                // matched through IS NULL, because = never matches NULL. Accom takes product types
                // whose ProductTypeType is not 1, and Other takes those equal to 1. The LEFT JOIN
                // keeps reservations that have no match in the joined table, and ISNULL labels
                // them '< Unspecified >'.
                var query = $@"
SELECT TOP 5 { pOnTableColumn }, ISNULL({ pSelect }, '< Unspecified >'),
(SELECT ISNULL(SUM(T.Amount), 0) 
 FROM SdTransactions AS T WITH (NOLOCK)
 INNER JOIN GarletorProducts WITH (NOLOCK)
  ON T.ProductID=GarletorProducts.ProductID
 INNER JOIN GarletorProductTypes WITH (NOLOCK)
  ON GarletorProducts.ProductTypeID=GarletorProductTypes.ProductTypeID 
   AND T.Cancel_TransactionID IS NULL 
   AND T.ProductID IS NOT NULL
   AND T.DateEffective >= @DateArrival AND T.DateEffective <= @DateDepart
   AND GarletorProductTypes.ProductTypeType <> 1
   AND ((R.{ pOnResColumn } IS NOT NULL AND T.ReservationID IN (SELECT ReservationID FROM SdReservations RES WITH (NOLOCK) WHERE RES.{ pOnResColumn }=R.{ pOnResColumn }))
        OR (R.{ pOnResColumn } IS NULL AND T.ReservationID IN (SELECT ReservationID FROM SdReservations RES WITH (NOLOCK) WHERE RES.{ pOnResColumn } IS NULL)))) AS Accom,
(SELECT ISNULL(SUM(T.Amount), 0)
 FROM SdTransactions AS T WITH (NOLOCK)
 INNER JOIN GarletorProducts WITH (NOLOCK)
  ON T.ProductID=GarletorProducts.ProductID
 INNER JOIN GarletorProductTypes WITH (NOLOCK)
  ON GarletorProducts.ProductTypeID=GarletorProductTypes.ProductTypeID 
   AND T.Cancel_TransactionID IS NULL 
   AND T.ProductID IS NOT NULL
   AND T.DateEffective >= @DateArrival AND T.DateEffective <= @DateDepart
   AND GarletorProductTypes.ProductTypeType = 1
   AND ((R.{ pOnResColumn } IS NOT NULL AND T.ReservationID IN (SELECT ReservationID FROM SdReservations RES WITH (NOLOCK) WHERE RES.{ pOnResColumn }=R.{ pOnResColumn }))
        OR (R.{ pOnResColumn } IS NULL AND T.ReservationID IN (SELECT ReservationID FROM SdReservations RES WITH (NOLOCK) WHERE RES.{ pOnResColumn } IS NULL)))) AS Other,
COUNT(R.ReservationID) AS ResCount 
FROM SdReservations AS R WITH (NOLOCK) 
LEFT JOIN { pTableToJoin } WITH (NOLOCK) 
 ON R.{ pOnResColumn }={ pOnTableColumn }
WHERE { getResWhereStr("R") }
GROUP BY R.{ pOnResColumn }, { pOnTableColumn }, { pSelect } 
ORDER BY ResCount DESC";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query);
                    // The start is cut to midnight so that transactions earlier on the first day
                    // are included.
                    DB.AddParameter("@DateArrival", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@DateDepart", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // A null reader skips the loop and yields an empty list rather than
                        // throwing.
                        if (SQLdta != null)
                        {
                            var baType = new BookingAnalysisType
                            {
                                TypeID = (int)pType
                            };

                            while (await SQLdta.ReadAsync())
                            {
                               // Column order follows the SELECT: 0 is the joined key, 1 the name,
                               // 2 Accom, 3 Other and 4 ResCount.
                               baType.ID = await DB.SQLGetId(SQLdta, 0);
                               baType.Name = await DB.SQLGetString(SQLdta, 1);

                               resers.Add(new BookingAnalysisModel
                               {
                                   BookingAnalysisType = baType,
                                   AccomValue = await DB.SQLGetDecimal(SQLdta, 2),
                                   OtherSales = await DB.SQLGetDecimal(SQLdta, 3),
                                   Count = await DB.SQLGetId(SQLdta, 4)
                               });

                            }
                        }

                        return resers;
                    }

                }
            }
        }

        /// <summary>
        /// Supplies the list of day ends that the dashboard can choose from. A returned DayEndID is
        /// what DashStats.Load takes as pDayEndID.
        /// </summary>
        public class DayEndPicker
        {
            /// <summary>
            /// Returns up to 15 of the newest reconciliations, by descending ID. It returns them
            /// only when at least one reconciliation is dated no more than 7 days before the
            /// current date. Later dates give a negative DATEDIFF, so they also pass.
            /// </summary>
            public static async Task<List<DayEndInfo>> GetDashboardDayEnds()
            {
                var dayEnds = new List<DayEndInfo>();
                // When the 7-day test fails, the ELSE branch returns one row holding a single NULL
                // column instead of an empty result.
                var strSql = $@"IF ((SELECT COUNT(SalesReconID) FROM SdSalesRecon WITH (NOLOCK) WHERE (DATEDIFF(DAY, SalesReconDate, @CurrentDate) <= 7)) > 0) " +
                  $@"BEGIN SELECT TOP 15 SalesReconID, SalesReconDate FROM SdSalesRecon ORDER BY SalesReconID DESC END ELSE SELECT NULL";
                
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSql);
                    // The current date comes from Methods.GetCurrentDate, not from the database
                    // server clock.
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int salesReconID = await DB.SQLGetId(SQLdta, 0);
                            // A row is kept only when its ID reads as above zero. This is the
                            // check the NULL row from the ELSE branch has to get past.
                            if (salesReconID > 0)
                            {
                                var reconDate = await DB.SQLGetDateTime(SQLdta, 1);
                                dayEnds.Add(new DayEndInfo { DayEndID = salesReconID, Date = reconDate });
                            }
                        }

                        return dayEnds;
                    }
                }
            }
        }

        public partial class DashStats
        {
            /// <summary>
            /// With pIsGeneral set, fills only CheckIn and ManagementAlerts. Otherwise it fills
            /// only TotalRevenue and MoneyRecieved. The two items that are not chosen keep their
            /// zero defaults.
            /// </summary>
            public static async Task<Models.DashStatsModel> Load(int pDayEndID, DateTime pStartDate, DateTime pEndDate, bool pIsGeneral)
            {
                // Every item starts at zero, so the caller always gets four non-null items,
                // whichever branch runs.
                var model = new Models.DashStatsModel
                {
                    TotalRevenue = new Models.DashStatsModel.DailyStatsItem{ Value = 0, Percentage = 0 },
                    MoneyRecieved = new Models.DashStatsModel.DailyStatsItem { Value = 0, Percentage = 0 },
                    CheckIn = new Models.DashStatsModel.DailyStatsItem { Value = 0, Percentage = 0 },
                    ManagementAlerts = new Models.DashStatsModel.DailyStatsItem { Value = 0, Percentage = 0 }
                }; 

                // The previous window starts as many whole days before StartDate as the current
                // span covers. For example, with StartDate on the 8th and EndDate later on the
                // 14th, the span truncates to 6 days, so the previous start is the 2nd.
                DateTime StartDate = pStartDate.Date,
                    EndDate = pEndDate.ToEndOfDay(),
                    PreviousStartDate = StartDate.AddDays(-(EndDate - StartDate).Days);

                // Ends one tick before the current start, so the two windows never overlap.
                DateTime PreviousEndDate = StartDate.Date.AddTicks(-1);

                // @PreviousDayEndID steps back by one ID only when pDayEndID is above 1. Otherwise
                // it repeats pDayEndID.
                var DBParameters = new List<DBParam> {
                    new DBParam { Name="@DayEndID", Value=pDayEndID, DBType=DbType.Int32 },
                    new DBParam { Name="@PreviousDayEndID", Value=(pDayEndID > 1 ? (pDayEndID - 1) : pDayEndID), DBType=DbType.Int32 },
                    new DBParam { Name="@StartDate", Value=StartDate, DBType=DbType.DateTime },
                    new DBParam { Name="@EndDate", Value=EndDate, DBType=DbType.DateTime },
                    new DBParam { Name="@PreviousStartDate", Value=PreviousStartDate, DBType=DbType.DateTime },
                    new DBParam { Name="@PreviousEndDate", Value=PreviousEndDate, DBType=DbType.DateTime }
                };

                if (pIsGeneral)
                {
                    model.CheckIn = await getCheckIns(DBParameters);
                    model.ManagementAlerts = getManagementAlerts(StartDate, EndDate, PreviousStartDate, PreviousEndDate);
                }
                else
                {
                    // Any pDayEndID of 0 or less becomes -1. The revenue queries then filter by
                    // dates only and leave out the Previous column.
                    if (pDayEndID > 0)
                    {
                        model.TotalRevenue = await getTotalRevenue(pDayEndID, DBParameters);
                        model.MoneyRecieved = await getMoneyRecieved(pDayEndID, DBParameters);
                    }
                    else                    
                    {
                        model.TotalRevenue = await getTotalRevenue(-1, DBParameters);
                        model.MoneyRecieved = await getMoneyRecieved(-1, DBParameters);
                    }
                }
                
                return model;
            }

            /// <summary>
            /// Sums the Amount of every non-cancelled transaction by DateEffective in the current
            /// window. A positive pDayEndID narrows the sum to that reconciliation.
            /// </summary>
            private static async Task<Models.DashStatsModel.DailyStatsItem> getTotalRevenue(int pDayEndID, List<DBParam> pDBParameters)
            {
                var query = "SELECT";

                query += $"(SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate AND SdTransactions.Cancel_TransactionID IS NULL {(pDayEndID > 0 ? "AND SalesReconID=@DayEndID" : "") }" + $") AS First";

                // The Previous column is added only for IDs above 1. So for ID 1 or -1,
                // getStatItem gets a query with the First column alone.
                if (pDayEndID > 1)
                    query += $",(SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.DateEffective >= @PreviousStartDate AND SdTransactions.DateEffective <= @PreviousEndDate  AND SdTransactions.Cancel_TransactionID IS NULL {(pDayEndID > 0 ? "AND SalesReconID=@PreviousDayEndID" : "") }" + $") AS Previous";

                return await getStatItem(query, pDBParameters);
            }

            private static async Task<Models.DashStatsModel.DailyStatsItem> getMoneyRecieved(int pDayEndID, List<DBParam> pDBParameters)
            {
                var query = "SELECT";

                // Counts only rows with a PaymentTypeID. With a day end, the filter is
                // SalesReconID alone. Without one, it uses the DateCreated window and leaves out
                // cancelled rows.
                query += $"(SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE PaymentTypeID IS NOT NULL {(pDayEndID > 0 ? "AND SalesReconID=@DayEndID" : "AND DateCreated >= @StartDate AND DateCreated <= @EndDate AND Cancel_TransactionID IS NULL") }) AS First";
                
                if (pDayEndID > 1)
	                query += $",(SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE PaymentTypeID IS NOT NULL {(pDayEndID > 0 ? "AND SalesReconID=@PreviousDayEndID" : "AND DateCreated >= @PreviousStartDate AND DateCreated <= @PreviousEndDate AND Cancel_TransactionID IS NULL") }) AS Previous";

                return await getStatItem(query, pDBParameters);
            }

            private static async Task<Models.DashStatsModel.DailyStatsItem> getCheckIns(List<DBParam> pDBParameters)
            {
                // Counts reservations arriving in each window that are active, not a no-show, not
                // in temporary storage, not status 5, and whose product's type has ProductTypeType
                // 0. Unlike the revenue queries, the upper bound is exclusive.
                var query = $@"SELECT (SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK)
                WHERE SdReservations.IsActive={DatabaseHandler.SQLBoolean(true)}
                AND SdReservations.NoShow={DatabaseHandler.SQLBoolean(false)}
                AND SdReservations.TempStorage={DatabaseHandler.SQLBoolean(false)}
                AND (SELECT PT.ProductTypeType FROM GarletorProductTypes PT WHERE PT.ProductTypeID = (SELECT P.ProductTypeID FROM GarletorProducts P WITH (NOLOCK)
                WHERE P.ProductID = SdReservations.ProductID)) = 0
                AND SdReservations.ReservationStatusID <> 5
                AND SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <  @EndDate) AS First,
               (SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK)
                WHERE SdReservations.IsActive={DatabaseHandler.SQLBoolean(true)}
                AND SdReservations.NoShow={DatabaseHandler.SQLBoolean(false)}
                AND SdReservations.TempStorage={DatabaseHandler.SQLBoolean(false)}
                AND (SELECT PT.ProductTypeType FROM GarletorProductTypes PT WHERE PT.ProductTypeID = (SELECT P.ProductTypeID FROM GarletorProducts P WITH (NOLOCK)
                WHERE P.ProductID = SdReservations.ProductID))  = 0
                AND SdReservations.ReservationStatusID <> 5
                AND SdReservations.DateArrival >= @PreviousStartDate AND SdReservations.DateArrival <  @PreviousEndDate) AS Previous";

                return await getStatItem(query, pDBParameters);
            }

            /// <summary>
            /// Fetches the alert totals for the two windows at the same time on two threads. It
            /// then rates the current count against the previous one.
            /// </summary>
            private static Models.DashStatsModel.DailyStatsItem getManagementAlerts(DateTime pStartDate, DateTime pEndDate, DateTime pPreviousStartDate, DateTime pPreviousEndDate)
            {
                ManagementAlerts maToday = null;
                ManagementAlerts maYesterday = null;

                // Each lambda writes a captured local. That value is read only after the matching
                // Join, which guarantees the thread has finished and its write is visible.
                var thToday = new Thread(() => { maToday = Dashboard.GetManagementAlerts(pStartDate, pEndDate); });
                var thYesterday = new Thread(() => { maYesterday = Dashboard.GetManagementAlerts(pPreviousStartDate, pPreviousEndDate); });

                thToday.Start();
                thYesterday.Start();

                thToday.Join();
                int todayCount = maToday.GetTotal();

                // Today's total is read while the other thread may still be running. Join then
                // blocks until the previous window is done.
                thYesterday.Join();
                int yesterdayCount = maYesterday.GetTotal();

                return new Models.DashStatsModel.DailyStatsItem
                {
                    Value = todayCount,
                    Percentage = getPercentageDifference(todayCount, yesterdayCount)
                };
            }

            /// <summary>
            /// Returns the change from pPrevious to pCurrent as a percentage rounded to two places.
            /// For example, 15 against 12 gives 3 / 12 * 100 = 25.00, and 10 against 3 gives
            /// 233.33.
            /// </summary>
            private static decimal getPercentageDifference(decimal pCurrent, decimal pPrevious)
            {
                // When both values are zero, there is no change to report.
                if (pCurrent == decimal.Zero && pPrevious == decimal.Zero)
                {
                    return 0;
                }
                else if (pCurrent == decimal.Zero)
                {
                    // A drop to zero is reported as a full 100 percent fall, whatever the previous
                    // value was.
                    return -100;
                }
                else if (pPrevious == decimal.Zero)
                {
                    // Dividing by a zero previous value would throw DivideByZeroException, so any
                    // rise from zero is capped at 100.
                    return 100;
                }
                else
                {
                    // Math.Round on a decimal with no mode given uses banker's rounding. So a
                    // result of 12.345 becomes 12.34, not 12.35.
                    return Math.Round((pCurrent - pPrevious) / pPrevious * 100, 2);
                }
            }
        }
    }
}
