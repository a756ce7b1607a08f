/*
 * Computes dashboard figures for rooms, guests and money by building SQL Server queries against
 * reservation and transaction tables. Each query runs on its own database handler, which is opened
 * and disposed within a single call. The two occupancy methods count the reservations and guests
 * that span one date. getFinancialStats fills ten totals from a single one-row query, filtered by
 * a day-end ID, a date range or a single day. GetIncomeAnalysisStockData is the public entry
 * point: it normalises the dates, may swap in the date of a day-end, rounds the financial totals
 * and attaches per-category sales from getCategorySalesStatistics.
 */
using System;
using Infrastructure.Common.Structs;
using System.Threading.Tasks;
using System.Data;
using DatabaseHandlers;
using System.Data.Common;
using System.Collections.Generic;
namespace BelraBex
{
  public partial class Dashboard
  {
    /// <summary>
    /// Counts the reservations and guests spanning pForDate and splits them into blocked rooms and
    /// all others. Blocked rooms are counted by the maximum occupancy of their product type, not by
    /// the head count stored on the reservation.
    /// </summary>
    private static void getBlockedStatistics(DateTime pForDate, bool pIncludeCompTypes, out int pAllResers, out int pAllGuests, out int pBlockedRoomsTotal, out int pBlockedGuestsTotal)
    {
      // All four totals start at zero, so a query that returns no rows reports zeros.
      pAllResers = 0;
      pAllGuests = 0;
      pBlockedRoomsTotal = 0;
      pBlockedGuestsTotal = 0;
      try
      {
        // A row qualifies when it arrives no later than midnight starting pForDate and departs
        // after pForDate.ToEndOfDay(). The filter text returned by getSelectedParametersString is
        // appended directly after the last condition of this WHERE clause.
        string l_Qry = " SELECT ReservationStatusID, CAST((Adults+Child1+Child2+Child3) AS int), ProductID "
            + " FROM SdReservations WITH (NOLOCK) "
            + " WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
            + " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false)
            + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false)
            + " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) + " "
            + " AND SdReservations.DateArrival<=@DateArrival "
            + " AND SdReservations.DateDepart>@DateDepart "
            + " AND SdReservations.Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " "
            + BelraBex.Dashboard.getSelectedParametersString("SdReservations", pIncludeCompTypes);
        using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
        {
          DB.CreateCommand(l_Qry, null);
          DB.AddParameter("@DateArrival", DbType.DateTime, (object) pForDate.Date, ParameterDirection.Input);
          DB.AddParameter("@DateDepart", DbType.DateTime, (object) pForDate.ToEndOfDay(), ParameterDirection.Input);
          // ExecuteReader and ReadAsync are blocked on with .Result, so a failure surfaces as an
          // AggregateException, which the catch below wraps.
          using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
          {
            while (SQLdta.ReadAsync().Result)
            {
              // Rows whose status column equals 5 go to the blocked totals; every other status is
              // added to the general totals.
              if (DB.SQLGetId(SQLdta, 0).Result == 5)
              {
                ++pBlockedRoomsTotal;
                // Guests for a blocked row come from the product: product ID to product type ID to
                // that type's maximum pax.
                pBlockedGuestsTotal += SdhProductType.GetMaxPax(SdhProduct.GetProductTypeID(DB.SQLGetId(SQLdta, 2).Result));
              }
              else
              {
                ++pAllResers;
                // Column 1 is adults plus the three child counts. For example, 2 adults and 1
                // child add 3. A -1 from SQLGetId adds nothing.
                pAllGuests += DB.SQLGetId(SQLdta, 1).Result == -1 ? 0 : DB.SQLGetId(SQLdta, 1).Result;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure, including one from the helpers, is rethrown with the method name, and the
        // cause is kept as the inner exception.
        throw new Exception("BelraBex.Dashboard : Could not getBlockedStatistics...", ex);
      }
    }

    /// <summary>
    /// Counts check-ins, in-house stays and check-outs for pForDate among non-blocked reservations,
    /// with a reservation count and a guest count for each.
    /// </summary>
    private static void getReservedStatistics(DateTime pForDate, bool pIncludeCompTypes, out int pCheckInResers, out int pCheckInGuests, out int pInHouseResers, out int pInHouseGuests, out int pCheckOutResers, out int pCheckOutGuests)
    {
      pCheckOutResers = pCheckOutGuests = pInHouseResers = pInHouseGuests = pCheckInResers = pCheckInGuests = 0;
      try
      {
        // Both bounds use midnight of pForDate, so a stay arriving on or before that day and
        // departing on or after it is read. Rows with the Blocked enum status are excluded in SQL.
        string l_Qry = " SELECT CAST((Adults+Child1+Child2+Child3) AS int), ReservationStatusID, DateArrival, DateDepart "
            + " FROM SdReservations WITH (NOLOCK) "
            + " WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
            + " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false)
            + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false)
            + " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) + " "
            + " AND SdReservations.DateArrival<=@DateArrival "
            + " AND SdReservations.DateDepart>=@DateDepart "
            + " and ReservationStatusID<>" + (int) Infrastructure.Common.Enums.ReservationStatusConsts.Blocked
            + " AND SdReservations.Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " "
            + BelraBex.Dashboard.getSelectedParametersString("SdReservations", pIncludeCompTypes);
        using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
        {
          DB.CreateCommand(l_Qry, null);
          DB.AddParameter("@DateArrival", DbType.DateTime, (object) pForDate.Date, ParameterDirection.Input);
          // The same midnight value is bound to both parameters; the two names only tell the two
          // comparisons apart.
          DB.AddParameter("@DateDepart", DbType.DateTime, (object) pForDate.Date, ParameterDirection.Input);
          using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
          {
            while (SQLdta.Read())
            {
              int l_ResStatusID = DB.SQLGetId(SQLdta, 1).Result;
              DateTime l_DateArrival = DB.SQLGetDateTime(SQLdta, 2).Result;
              DateTime l_DateDepart = DB.SQLGetDateTime(SQLdta, 3).Result;
              // Status 2 splits by departure day. Departing on pForDate counts as check-out,
              // departing later counts as in-house. For example, arrival the day before and
              // departure on pForDate gives a check-out.
              if (l_ResStatusID == 2)
              {
                if (l_DateDepart.Date == pForDate.Date)
                {
                  ++pCheckOutResers;
                  pCheckOutGuests += DB.SQLGetId(SQLdta, 0).Result == -1 ? 0 : DB.SQLGetId(SQLdta, 0).Result;
                }
                else
                {
                  ++pInHouseResers;
                  pInHouseGuests += DB.SQLGetId(SQLdta, 0).Result == -1 ? 0 : DB.SQLGetId(SQLdta, 0).Result;
                }
              }
              else if (l_DateArrival.Date == pForDate.Date && l_ResStatusID < 2)
              {
                ++pCheckInResers;
                pCheckInGuests += DB.SQLGetId(SQLdta, 0).Result == -1 ? 0 : DB.SQLGetId(SQLdta, 0).Result;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        throw new Exception("BelraBex.Dashboard : Could not getReservedStatistics...", ex);
      }
    }

    /// <summary>
    /// Passing DateTime.MinValue as the end date puts the full overload in single-day mode, which
    /// compares each transaction's date part with pStartDate.
    /// </summary>
    private static void getFinancialStats(int pDayEndID, DateTime pStartDate, out Decimal pAccom, out Decimal pConf, out Decimal pOtherSales, out Decimal pExpenses, out Decimal pCash, out Decimal pCard, out Decimal pForex, out Decimal pChange, out Decimal pOtherPayments, out Decimal pBankTransfer) => BelraBex.Dashboard.getFinancialStats(pDayEndID, pStartDate, DateTime.MinValue, out pAccom, out pConf, out pOtherSales, out pExpenses, out pCash, out pCard, out pForex, out pChange, out pOtherPayments, out pBankTransfer);

    /// <summary>
    /// Builds one SELECT made of ten scalar subqueries, reads its single row, and maps each column
    /// by position to an out value. Every subquery applies the same mode filter. If pDayEndID &gt;
    /// 0, only rows whose SalesReconID or Reversed_SalesReconID equals the ID are summed, the dates
    /// are ignored and cancelled rows are not excluded. Otherwise, a non-MinValue pEndDate gives a
    /// DateEffective range. Otherwise only one day is matched.
    /// </summary>
    private static void getFinancialStats(int pDayEndID, DateTime pStartDate, DateTime pEndDate, out Decimal pAccom, out Decimal pConf, out Decimal pOtherSales, out Decimal pExpenses, out Decimal pCash, out Decimal pCard, out Decimal pForex, out Decimal pChange, out Decimal pOtherPayments, out Decimal pBankTransfer)
    {
      // All outputs are zero unless the query returns a row.
      pAccom = pConf = pOtherSales = pExpenses = pCash = pCard = pForex = pChange = pOtherPayments = pBankTransfer = 0M;
      try
      {
        string l_Qry = "SELECT";
        // In day-end mode an amount counts negative when the row was reversed in this day-end. For
        // example, a 100 row with SalesReconID 3 and Reversed_SalesReconID 7 adds +100 for day-end
        // 3 and -100 for day-end 7.
        if (pDayEndID > 0)
        {
          l_Qry += " ISNULL((SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID=" + pDayEndID.ToString() + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END), 0) ";
        }
        else
        {
          // Only this first subquery lacks an inner ISNULL; the outer ISNULL closed below turns an
          // empty sum into 0.00.
          l_Qry += " ISNULL((SELECT SUM(SdTransactions.Amount) ";
        }
        // The venue comes from SdlCache.ActiveVenue at build time, so the totals always belong to
        // whichever venue is active in the cache.
        l_Qry = l_Qry + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
            + " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID "
            + " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID "
            + " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
            + " AND SdTransactions.ProductID IS NOT NULL";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + " AND (SalesReconID=" + pDayEndID.ToString();
          l_Qry = l_Qry + " OR Reversed_SalesReconID=" + pDayEndID.ToString() + ") ";
        }
        else if (pEndDate != DateTime.MinValue)
        {
          l_Qry += " AND (SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate) ";
        }
        else
        {
          // Single-day mode converts DateEffective to text, keeps the leading characters
          // (SUBSTRING from 0 for 12 yields the first 11), and converts them back, so only the
          // date part is compared with midnight @StartDate.
          l_Qry += " AND CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SdTransactions.DateEffective),0,12)) = @StartDate ";
        }
        // Rows with a Cancel_TransactionID are dropped only outside day-end mode.
        if (pDayEndID <= 0)
        {
          l_Qry += " AND SdTransactions.Cancel_TransactionID IS NULL ";
        }
        // Products whose type has ProductTypeType 0 feed column 0, which is read into pAccom.
        l_Qry = l_Qry + " AND SdlProductTypes.ProductTypeType=" + 0.ToString()
          + "),0.00)";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + ",(SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID=" + pDayEndID.ToString() + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END), 0) ";
        }
        else
        {
          l_Qry += ",(SELECT isnull(SUM(SdTransactions.Amount), 0) ";
        }
        l_Qry = l_Qry + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
            + " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID "
            + " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID "
            + " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
            + " AND SdTransactions.ProductID IS NOT NULL";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + " AND (SalesReconID=" + pDayEndID.ToString();
          l_Qry = l_Qry + " OR Reversed_SalesReconID=" + pDayEndID.ToString() + ") ";
        }
        else if (pEndDate != DateTime.MinValue)
        {
          l_Qry += " AND (SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate) ";
        }
        else
        {
          l_Qry += " AND CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SdTransactions.DateEffective),0,12)) = @StartDate ";
        }
        if (pDayEndID <= 0)
        {
          l_Qry += " AND SdTransactions.Cancel_TransactionID IS NULL ";
        }
        // ProductTypeType 2 feeds column 1, pConf.
        l_Qry = l_Qry + " AND SdlProductTypes.ProductTypeType=" + 2.ToString() + ")";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + ",(SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID=" + pDayEndID.ToString() + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END), 0) ";
        }
        else
        {
          l_Qry += ",(SELECT isnull(SUM(SdTransactions.Amount), 0) ";
        }
        l_Qry = l_Qry + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
            + " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID "
            + " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID "
            + " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
            + " AND SdTransactions.ProductID IS NOT NULL";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + " AND (SalesReconID=" + pDayEndID.ToString();
          l_Qry = l_Qry + " OR Reversed_SalesReconID=" + pDayEndID.ToString() + ") ";
        }
        else if (pEndDate != DateTime.MinValue)
        {
          l_Qry += " AND (SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate) ";
        }
        else
        {
          l_Qry += " AND CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SdTransactions.DateEffective),0,12)) = @StartDate ";
        }
        if (pDayEndID <= 0)
        {
          l_Qry += " AND SdTransactions.Cancel_TransactionID IS NULL ";
        }
        // ProductTypeType 1 feeds column 2, pOtherSales.
        l_Qry = l_Qry + " AND SdlProductTypes.ProductTypeType=" + 1.ToString() + ")";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + ",(SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID=" + pDayEndID.ToString() + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END), 0) ";
        }
        else
        {
          l_Qry += ",(SELECT isnull(SUM(SdTransactions.Amount), 0) ";
        }
        // Column 3, pExpenses, sums every transaction carrying an ExpenseTypeID and needs no
        // product join.
        l_Qry = l_Qry + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
            + " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
            + " AND SdTransactions.ExpenseTypeID IS NOT NULL";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + " AND (SalesReconID=" + pDayEndID.ToString();
          l_Qry = l_Qry + " OR Reversed_SalesReconID=" + pDayEndID.ToString() + ") ";
        }
        else if (pEndDate != DateTime.MinValue)
        {
          l_Qry += " AND (SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate) ";
        }
        else
        {
          l_Qry += " AND CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SdTransactions.DateEffective),0,12)) = @StartDate ";
        }
        if (pDayEndID <= 0)
        {
          l_Qry += " AND SdTransactions.Cancel_TransactionID IS NULL ";
        }
        l_Qry += ")";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + ",(SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID=" + pDayEndID.ToString() + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END), 0) ";
        }
        else
        {
          l_Qry += ",(SELECT isnull(SUM(SdTransactions.Amount), 0) ";
        }
        // Column 4, pCash, is PaymentTypeID 1. In single-day mode the payment subqueries match on
        // DateCreated rather than DateEffective; range mode uses DateEffective for all ten
        // columns.
        l_Qry = l_Qry + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
            + " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
            + " AND SdTransactions.PaymentTypeID IS NOT NULL"
            + " AND SdTransactions.PaymentTypeID=" + 1.ToString();
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + " AND (SalesReconID=" + pDayEndID.ToString();
          l_Qry = l_Qry + " OR Reversed_SalesReconID=" + pDayEndID.ToString() + ") ";
        }
        else if (pEndDate != DateTime.MinValue)
        {
          l_Qry += " AND (SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate) ";
        }
        else
        {
          l_Qry += " AND CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SdTransactions.DateCreated),0,12)) = @StartDate ";
        }
        if (pDayEndID <= 0)
        {
          l_Qry += " AND SdTransactions.Cancel_TransactionID IS NULL ";
        }
        l_Qry += ")";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + ",(SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID=" + pDayEndID.ToString() + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END), 0) ";
        }
        else
        {
          l_Qry += ",(SELECT isnull(SUM(SdTransactions.Amount), 0) ";
        }
        // Column 5, pCard, is PaymentTypeID 2.
        l_Qry = l_Qry + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
            + " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
            + " AND SdTransactions.PaymentTypeID IS NOT NULL"
            + " AND SdTransactions.PaymentTypeID=" + 2.ToString();
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + " AND (SalesReconID=" + pDayEndID.ToString();
          l_Qry = l_Qry + " OR Reversed_SalesReconID=" + pDayEndID.ToString() + ") ";
        }
        else if (pEndDate != DateTime.MinValue)
        {
          l_Qry += " AND (SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate) ";
        }
        else
        {
          l_Qry += " AND CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SdTransactions.DateCreated),0,12)) = @StartDate ";
        }
        if (pDayEndID <= 0)
        {
          l_Qry += " AND SdTransactions.Cancel_TransactionID IS NULL ";
        }
        l_Qry += ")";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + ",(SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID=" + pDayEndID.ToString() + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END), 0) ";
        }
        else
        {
          l_Qry += ",(SELECT isnull(SUM(SdTransactions.Amount), 0) ";
        }
        // Column 6, pForex, covers PaymentTypeID 14 or 15.
        l_Qry = l_Qry + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
            + " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
            + " AND (SdTransactions.PaymentTypeID=" + 14.ToString()
            + " OR SdTransactions.PaymentTypeID=" + 15.ToString() + ")";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + " AND (SalesReconID=" + pDayEndID.ToString();
          l_Qry = l_Qry + " OR Reversed_SalesReconID=" + pDayEndID.ToString() + ") ";
        }
        else if (pEndDate != DateTime.MinValue)
        {
          l_Qry += " AND (SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate) ";
        }
        else
        {
          l_Qry += " AND CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SdTransactions.DateCreated),0,12)) = @StartDate ";
        }
        if (pDayEndID <= 0)
        {
          l_Qry += " AND SdTransactions.Cancel_TransactionID IS NULL ";
        }
        l_Qry += ")";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + ",(SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID=" + pDayEndID.ToString() + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END), 0) ";
        }
        else
        {
          l_Qry += ",(SELECT isnull(SUM(SdTransactions.Amount), 0) ";
        }
        // Column 7, pChange, is PaymentTypeID 16.
        l_Qry = l_Qry + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
            + " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
            + " AND SdTransactions.PaymentTypeID IS NOT NULL"
            + " AND SdTransactions.PaymentTypeID=" + 16.ToString();
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + " AND (SalesReconID=" + pDayEndID.ToString();
          l_Qry = l_Qry + " OR Reversed_SalesReconID=" + pDayEndID.ToString() + ") ";
        }
        else if (pEndDate != DateTime.MinValue)
        {
          l_Qry += " AND (SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate) ";
        }
        else
        {
          l_Qry += " AND CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SdTransactions.DateCreated),0,12)) = @StartDate ";
        }
        if (pDayEndID <= 0)
        {
          l_Qry += " AND SdTransactions.Cancel_TransactionID IS NULL ";
        }
        l_Qry += ")";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + ",(SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID=" + pDayEndID.ToString() + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END), 0) ";
        }
        else
        {
          l_Qry += ",(SELECT isnull(SUM(SdTransactions.Amount), 0) ";
        }
        // Column 8, pOtherPayments, excludes each type used by the other payment columns (1, 2,
        // 14, 15, 16 and 4). A payment row with a non-null type therefore lands in exactly one of
        // columns 4 to 9.
        l_Qry = l_Qry + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
            + " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
            + " AND SdTransactions.PaymentTypeID IS NOT NULL"
            + " AND SdTransactions.PaymentTypeID<>" + 1.ToString()
            + " AND SdTransactions.PaymentTypeID<>" + 2.ToString()
            + " AND SdTransactions.PaymentTypeID<>" + 14.ToString()
            + " AND SdTransactions.PaymentTypeID<>" + 15.ToString()
            + " AND SdTransactions.PaymentTypeID<>" + 16.ToString()
            + " AND SdTransactions.PaymentTypeID<>" + 4.ToString();
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + " AND (SalesReconID=" + pDayEndID.ToString();
          l_Qry = l_Qry + " OR Reversed_SalesReconID=" + pDayEndID.ToString() + ") ";
        }
        else if (pEndDate != DateTime.MinValue)
        {
          l_Qry += " AND (SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate) ";
        }
        else
        {
          l_Qry += " AND CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SdTransactions.DateCreated),0,12)) = @StartDate ";
        }
        if (pDayEndID <= 0)
        {
          l_Qry += " AND SdTransactions.Cancel_TransactionID IS NULL ";
        }
        l_Qry += ")";
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + ",(SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID=" + pDayEndID.ToString() + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END), 0) ";
        }
        else
        {
          l_Qry += ",(SELECT isnull(SUM(SdTransactions.Amount), 0) ";
        }
        // Column 9, pBankTransfer, is PaymentTypeID 4.
        l_Qry = l_Qry + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
            + " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
            + " AND SdTransactions.PaymentTypeID IS NOT NULL"
            + " AND SdTransactions.PaymentTypeID=" + 4.ToString();
        if (pDayEndID > 0)
        {
          l_Qry = l_Qry + " AND (SalesReconID=" + pDayEndID.ToString();
          l_Qry = l_Qry + " OR Reversed_SalesReconID=" + pDayEndID.ToString() + ") ";
        }
        else if (pEndDate != DateTime.MinValue)
        {
          l_Qry += " AND (SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate) ";
        }
        else
        {
          l_Qry += " AND CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SdTransactions.DateCreated),0,12)) = @StartDate ";
        }
        if (pDayEndID <= 0)
        {
          l_Qry += " AND SdTransactions.Cancel_TransactionID IS NULL ";
        }
        l_Qry += ")";
        using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
        {
          DB.CreateCommand(l_Qry, null);
          // @StartDate is bound only when the text refers to it, which is outside day-end mode,
          // and at midnight of pStartDate. @EndDate is bound whenever pEndDate is set, even in
          // day-end mode where no subquery uses it.
          if (pDayEndID <= 0)
          {
            DB.AddParameter("@StartDate", DbType.DateTime, (object) pStartDate.Date, ParameterDirection.Input);
          }
          if (pEndDate != DateTime.MinValue)
          {
            DB.AddParameter("@EndDate", DbType.DateTime, (object) pEndDate, ParameterDirection.Input);
          }
          using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
          {
            // The outer SELECT has no FROM, so it yields one row. If no row is read, all ten
            // outputs stay zero.
            if (SQLdta.Read())
            {
              // The ordinals follow the order in which the subqueries are appended; reorder both
              // together or the totals land in the wrong outputs.
              pAccom = DB.SQLGetDecimal(SQLdta, 0).Result;
              pConf = DB.SQLGetDecimal(SQLdta, 1).Result;
              pOtherSales = DB.SQLGetDecimal(SQLdta, 2).Result;
              pExpenses = DB.SQLGetDecimal(SQLdta, 3).Result;
              pCash = DB.SQLGetDecimal(SQLdta, 4).Result;
              pCard = DB.SQLGetDecimal(SQLdta, 5).Result;
              pForex = DB.SQLGetDecimal(SQLdta, 6).Result;
              pChange = DB.SQLGetDecimal(SQLdta, 7).Result;
              pOtherPayments = DB.SQLGetDecimal(SQLdta, 8).Result;
              pBankTransfer = DB.SQLGetDecimal(SQLdta, 9).Result;
            }
          }
        }
      }
      catch (Exception ex)
      {
        throw new Exception("BelraBex.Dashboard : Could not getFinancialStats...", ex);
      }
    }

    /// <summary>
    /// Returns rounded financial totals plus per-category sales. A day-end ID selects the financial
    /// rows by reconciliation; otherwise the start and end dates do.
    /// </summary>
    public static async Task<DashboardIncomeAnalysisStockModel> GetIncomeAnalysisStockData(int pDayEndID,DateTime pStartDate, DateTime pEndDate)
    {
      DashboardIncomeAnalysisStockModel data = new DashboardIncomeAnalysisStockModel();
      // Moves the end to 23:59:59 on its day so the range includes the whole last day. Because
      // even DateTime.MinValue becomes 23:59:59, pEndDate is never MinValue afterwards, and
      // getFinancialStats never takes its single-day branch from here.
      pEndDate = new DateTime(pEndDate.Year, pEndDate.Month, pEndDate.Day, 23, 59, 59);
      if (pDayEndID>0)
      {
       // GetSalesReconDate may return MinValue, in which case the caller's start date is kept.
       // Since day-end mode ignores dates in getFinancialStats, this looked-up date affects only
       // the category detail.
       DateTime SearchDate= await GetSalesReconDate(pDayEndID);
        if(SearchDate!= DateTime.MinValue)
        {
          pStartDate =SearchDate ; 
        }
      }
      decimal accom, conf, otherSales, expenses, cash, card, forex, change, otherPayments, bankTransfer;
      getFinancialStats(pDayEndID,pStartDate, pEndDate, out accom, out conf, out otherSales, out expenses, out cash, out card, out forex, out change, out otherPayments, out bankTransfer);
      {
        // Each figure is rounded to two places with Math.Round's default to-even rule for
        // decimals, so 0.125 becomes 0.12.
        data.OtherSales = Math.Round(otherSales, 2);
        data.TotalSales = Math.Round(otherSales, 2);
        data.Expenses = Math.Round(expenses, 2);
        data.Cash = Math.Round(cash, 2);
        data.CreditCard = Math.Round(card, 2);
        data.Forex = Math.Round(forex, 2);
        data.Change = Math.Round(change, 2);
        data.OtherPayments = Math.Round(otherPayments, 2);
        data.BankTransfer = Math.Round(bankTransfer, 2);
        // The total is summed before rounding, so it can differ from the rounded parts. For
        // example, cash 0.005 and card 0.005 each show 0.00, while the total of 0.01 shows 0.01.
        data.TotalPayments = Math.Round(cash + card + forex + change + otherPayments + bankTransfer, 2);
        // Category detail always filters by the date range, never by the day-end ID.
        data.CategoryDetail = await getCategorySalesStatistics(pStartDate, pEndDate);
      }
        
        return data;
    }

    /// <summary>
    /// Returns one entry per transaction CategoryID in the date range, with the name of the product
    /// type whose ID equals that CategoryID and the sum of its amounts.
    /// </summary>
    private static async Task<List<IncomeAnalysisCategoryData>> getCategorySalesStatistics(DateTime pStartDate, DateTime pEndDate)
    {
      List<IncomeAnalysisCategoryData> data = new List<IncomeAnalysisCategoryData>();
      try
      {
        // Repeats the caller's end-of-day step, which changes nothing for an already normalised
        // value and gives direct callers the same inclusive end.
        pEndDate = new DateTime(pEndDate.Year, pEndDate.Month, pEndDate.Day, 23, 59, 59);
        // The WHERE clause tests columns of T after the RIGHT JOINs. Transaction rows survive only
        // where the product's type matched the ON clause with ProductTypeType 1, so this behaves
        // as an inner filter to those product types.
        string l_Qry = " SELECT T.CategoryID,"
            + "(SELECT PT.Name FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID=T.CategoryID) AS CategoryName,"
            + "SUM(T.Amount) AS SalesTotal " +
            "FROM SdTransactions T WITH (NOLOCK) RIGHT JOIN SdlProducts WITH (NOLOCK) ON T.ProductID = SdlProducts.ProductID RIGHT JOIN SdlProductTypes " +
            "ON SdlProductTypes.ProductTypeID = SdlProducts.ProductTypeID AND SdlProductTypes.ProductTypeType = " + 1.ToString() + " " +
            "WHERE(T.CategoryID IS NOT NULL) AND(T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate) AND Cancel_TransactionID IS NULL " +
            " GROUP BY T.CategoryID";
        using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
        {
          DB.CreateCommand(l_Qry, null);
          // The start is bound at midnight and the end at 23:59:59, so both boundary days are
          // included in full.
          DB.AddParameter("@StartDate", DbType.DateTime, (object)pStartDate.Date, ParameterDirection.Input);
          DB.AddParameter("@EndDate", DbType.DateTime, (object)pEndDate, ParameterDirection.Input);
          // Unlike the helpers above, this method awaits the reader and the value reads instead of
          // blocking on them.
          using (DbDataReader SQLdta =await DB.ExecuteReader(true))
          {
            while (await SQLdta.ReadAsync())
            {
              int pk =await DB.SQLGetId(SQLdta, 0);
              IncomeAnalysisCategoryData item = new IncomeAnalysisCategoryData()
              {
                Name = await DB.SQLGetString(SQLdta, 1),
                TotalSales = await DB.SQLGetDecimal(SQLdta, 2)
              };
              // The GROUP BY has no ORDER BY, so the order of the list is whatever the database
              // returns.
              data.Add(item);
            }
          }

        }
      }
      catch (Exception ex)
      {
        // Failures are wrapped with the method name; the list is returned only if the whole read
        // succeeds.
        throw new Exception("BelraBex.Dashboard : Could not getCategorySalesStatistics...", ex);
      }
      return data;
    }
  }
}
