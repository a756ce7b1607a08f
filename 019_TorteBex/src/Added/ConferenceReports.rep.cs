/*
 * Builds two conference reports as ReportModels for the active venue and a date range: cancelled
 * functions, and a forecast of provisional and confirmed functions. Each public method resets the
 * sheet and the row cursor mRow, runs its Func to write headers, rows and totals, then converts
 * the sheet with ReportConverter. Func relies on that setup, so it must not run alone. Rows come
 * from SdReservations queries read by column position, and names come from per-row cache and
 * lookup calls. FunctionVenues.Load is shared: one query maps each function's ID to the conference
 * venues booked on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using BelraBex;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using ClosedXML.Excel;

namespace TorteBex.Conference
{
    /// <summary>
    /// Cancelled Functions (report 75): the conference reservations cancelled (SdhConferenceReservation.SaveCancelledConference / CancelConfAndTrans)
    /// whose function date falls within the period, with when, by whom and why they were cancelled.
    /// </summary>
    public class CancelledFunctions
    {
        /// <summary>
        /// The sheet being written; each report call replaces it, so one instance builds one report
        /// at a time.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// The next row to write, starting at 1; the header, data rows and totals all advance this
        /// one cursor.
        /// </summary>
        private int mRow;

        public async Task<ReportModel> GetCancelledFunctionsReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();
            string header = "Cancelled Functions";
            description.Add("A list of cancelled functions generated for a user defined period.");
            description.Add("Functions are selected on the function date; both dates inclusive.");
            mExcelView = new ClosedXML("Cancelled Functions");
            mRow = 1;

            // The time of day is cut off both dates here, and Func then adds a day to the end
            // date, so the period covers whole days.
            await Func(pStartDate.Date, pEndDate.Date);

            // The caller's untrimmed dates are the ones that go into the report header.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task Func(DateTime pStartDate, DateTime pEndDate)
        {
            int count = 0;

            mExcelView.setColWidth(1, 15);
            mExcelView.setColWidth(2, 10);
            mExcelView.setColWidth(3, 20);
            mExcelView.setColWidth(4, 15);
            mExcelView.setColWidth(5, 10);
            mExcelView.setColWidth(6, 20);
            mExcelView.setColWidth(7, 20);
            mExcelView.setColWidth(8, 20);
            mExcelView.setColWidth(9, 15);
            mExcelView.setColWidth(10, 20);
            mExcelView.setColWidth(11, 30);
            mExcelView.setColWidth(12, 30);
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(5, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Left);

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            // Columns 1 and 9 hold dates; column 12 is set to the text format "@" after the
            // headers, so venue names stay as written.
            mExcelView.setColFormat(1, "dd/MM/yyyy");
            mExcelView.setColFormat(9, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, 1, "Function Date");
            mExcelView.setCellValue(mRow, 2, "Ref no.");
            mExcelView.setCellValue(mRow, 3, "Function Name");
            mExcelView.setCellValue(mRow, 4, "Function Type");
            mExcelView.setCellValue(mRow, 5, "Pax");
            mExcelView.setCellValue(mRow, 6, "Booked By Contact");
            mExcelView.setCellValue(mRow, 7, "Booked By Company");
            mExcelView.setCellValue(mRow, 8, "Co-Ordinator");
            mExcelView.setCellValue(mRow, 9, "Cancelled On");
            mExcelView.setCellValue(mRow, 10, "Cancelled By");
            mExcelView.setCellValue(mRow, 11, "Reason");
            mExcelView.setCellValue(mRow, 12, "Venues");
            mExcelView.setColFormat(12, "@");
            mRow++;

            // Cancelled functions are the inactive conferences that have a CancelDate. Columns are
            // read by position below: 0 arrival, 1 ID, 2 adults, 3 contact, 4 company account, 5
            // coordinator, 6 name, 7 type, 8 cancel date, 9 cancel user, 10 reason. The SELECT
            // order must therefore not change.
            string qry = "SELECT R.DateArrival,R.ReservationID,R.Adults,R.ContactID,R.Other_AccountID,R.Responsible_UserID,R.GroupName,R.ConferenceTypeID,R.CancelDate,R.Cancel_UserID,R.CancelReason " +
                         "FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(true) +
                         " AND R.IsActive=" + DatabaseHandler.SQLBoolean(false) + " AND R.CancelDate IS NOT NULL" +
                         " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                         " AND R.DateArrival >= @DateArrivalStart AND R.DateArrival < @DateArrivalEnd ORDER BY R.DateArrival, R.ReservationID";

            // The end bound is the day after pEndDate with a strict less-than, so the end date is
            // inclusive. For 1 to 31 March the query takes arrivals from 1 March 00:00 up to, but
            // not including, 1 April, so a function at 31 March 18:00 is in.
            List<DBParam> parms = new List<DBParam>
            {
                new DBParam { Name = "@DateArrivalStart", DBType = DbType.DateTime, Value = pStartDate },
                new DBParam { Name = "@DateArrivalEnd", DBType = DbType.DateTime, Value = pEndDate.AddDays(1) },
            };

            try
            {
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(qry, parms));
                // IDs of 0 or below are left out, and the venue names for all the remaining
                // functions load in one query rather than one per row.
                List<int> confIDs = dt.Rows.Cast<DataRow>().Select(dr => DBUtils.SQLObjectGetId(dr[1])).Where(id => id > 0).ToList();
                Dictionary<int, string> venues = await FunctionVenues.Load(confIDs);

                foreach (DataRow dr in dt.Rows)
                {
                    int confID = DBUtils.SQLObjectGetId(dr[1]);
                    // Skips the same rows the ID list left out, so they are neither written nor
                    // counted.
                    if (confID <= 0)
                    {
                        continue;
                    }
                    // Contact, company and type names are looked up one row at a time; an empty
                    // answer is replaced by fallback text below.
                    string contact = await SdlContact.GetNameSurname(DBUtils.SQLObjectGetId(dr[3]));
                    string company = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(dr[4]));
                    string confType = SdlConferenceType.GetConferenceTypeNameFromID(DBUtils.SQLObjectGetId(dr[7]));

                    mExcelView.setCellValue(mRow, 1, DBUtils.SQLObjectGetDateTime(dr[0]).ToString());
                    mExcelView.setCellValue(mRow, 2, confID);
                    mExcelView.setCellValue(mRow, 3, string.IsNullOrEmpty(DBUtils.SQLObjectGetString(dr[6])) ? "Unknown" : DBUtils.SQLObjectGetString(dr[6]));
                    mExcelView.setCellValue(mRow, 4, string.IsNullOrEmpty(confType) ? "Unspecified" : confType);
                    // Pax never prints negative: -1 from the Adults column shows as 0.
                    mExcelView.setCellValue(mRow, 5, Math.Max(DBUtils.SQLObjectGetId(dr[2]), 0));
                    mExcelView.setCellValue(mRow, 6, string.IsNullOrEmpty(contact) ? "Unknown" : contact);
                    // An empty company name shows as <Guest>, not Unknown as in the other name
                    // columns.
                    mExcelView.setCellValue(mRow, 7, string.IsNullOrEmpty(company) ? "<Guest>" : company);
                    // A user ID of 0 or below shows Unknown without calling SdlUser.
                    mExcelView.setCellValue(mRow, 8, DBUtils.SQLObjectGetId(dr[5]) <= 0 ? "Unknown" : SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(dr[5])));
                    mExcelView.setCellValue(mRow, 9, DBUtils.SQLObjectGetDateTime(dr[8]).ToString());
                    mExcelView.setCellValue(mRow, 10, DBUtils.SQLObjectGetId(dr[9]) <= 0 ? "Unknown" : SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(dr[9])));
                    mExcelView.setCellValue(mRow, 11, DBUtils.SQLObjectGetString(dr[10]));
                    // A function with no entry in the venue map, such as one with no conference
                    // venue rows, gets an empty cell.
                    mExcelView.setCellValue(mRow, 12, venues.ContainsKey(confID) ? venues[confID] : "");
                    mExcelView.setCellFormatText(mRow, 12);
                    mExcelView.setRowWrapText(mRow);
                    mRow++;
                    // count covers only the rows written, so it can be less than dt.Rows.Count
                    // when rows were skipped.
                    count++;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and the original as inner exception; the total
                // row below is then never written.
                throw new Exception(ex.Message, ex);
            }

            // The total row lands just after the last function, or straight under the header
            // showing 0 when none matched.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total Cancelled");
            mExcelView.setCellValue(mRow, 2, count);
        }
    }

    /// <summary>
    /// Function Forecast (report 73): the provisional and confirmed functions (conference reservations) whose function date falls within the period,
    /// grouped by status with the value of their charges; pSelectedStatus (a ReservationStatusID, 0 or above) keeps only that status.
    /// pOutOfService adds the conference venues blocked out of service in the period.
    /// </summary>
    public class FunctionForecast
    {
        private ClosedXML mExcelView;
        private int mRow;

        public async Task<ReportModel> FunctionForecastReport(DateTime pStartDate, DateTime pEndDate, bool pOutOfService, int pSelectedStatus)
        {
            List<string> description = new List<string>();
            string header = "Function Forecast";
            description.Add("A Forecast of Provisional and Confirmed Functions generated for a user defined period.");
            description.Add("Functions are selected on the function date; both dates inclusive. The value is the total of the charges on the function.");
            mExcelView = new ClosedXML("Function Forecast");
            mRow = 1;

            // As in CancelledFunctions, both dates are cut to whole days before Func widens the
            // end by one day.
            await Func(pStartDate.Date, pEndDate.Date, pOutOfService, pSelectedStatus);

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task Func(DateTime pStartDate, DateTime pEndDate, bool pOutOfService, int pSelectedStatus)
        {
            decimal totAmount = 0;

            mExcelView.setColWidth(1, 15);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColWidth(3, 10);
            mExcelView.setColWidth(4, 20);
            mExcelView.setColWidth(5, 15);
            mExcelView.setColWidth(6, 10);
            mExcelView.setColWidth(7, 20);
            mExcelView.setColWidth(8, 20);
            mExcelView.setColWidth(9, 20);
            mExcelView.setColWidth(10, 15);
            mExcelView.setColWidth(11, 15);
            mExcelView.setColWidth(12, 30);
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColAlignment(11, XLDrawingHorizontalAlignment.Right);

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColFormat(1, "dd/MM/yyyy");
            mExcelView.setColFormat(2, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, 1, "Function Date");
            mExcelView.setCellValue(mRow, 2, "End Date");
            mExcelView.setCellValue(mRow, 3, "Ref no.");
            mExcelView.setCellValue(mRow, 4, "Function Name");
            mExcelView.setCellValue(mRow, 5, "Function Type");
            mExcelView.setCellValue(mRow, 6, "Pax");
            mExcelView.setCellValue(mRow, 7, "Booked By Contact");
            mExcelView.setCellValue(mRow, 8, "Booked By Company");
            mExcelView.setCellValue(mRow, 9, "Co-Ordinator");
            mExcelView.setCellValue(mRow, 10, "Status");
            mExcelView.setCellValue(mRow, 11, "Value");
            mExcelView.setCellValue(mRow, 12, "Venues");
            mExcelView.setColFormat(12, "@");
            mRow++;

            // A status of 0 or more keeps only that status, while any negative value, such as -1,
            // selects Provisional then Confirmed; this order also sets the order of the sections
            // below.
            List<int> statuses = pSelectedStatus >= 0
                ? new List<int> { pSelectedStatus }
                : new List<int> { (int)ReservationStatuses.Provisional, (int)ReservationStatuses.Confirmed };

            // Active conferences only, with the status list written into the SQL as joined
            // integers, e.g. IN (3) for status 3. Columns by position: 0 arrival, 1 departure, 2
            // ID, 3 adults, 4 contact, 5 company account, 6 coordinator, 7 name, 8 type, 9 status.
            string qry = "SELECT R.DateArrival,R.DateDepart,R.ReservationID,R.Adults,R.ContactID,R.Other_AccountID,R.Responsible_UserID,R.GroupName,R.ConferenceTypeID,R.ReservationStatusID " +
                         "FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(true) +
                         " AND R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                         " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                         " AND R.ReservationStatusID IN (" + string.Join(",", statuses) + ")" +
                         " AND R.DateArrival >= @DateArrivalStart AND R.DateArrival < @DateArrivalEnd ORDER BY R.DateArrival, R.ReservationID";

            List<DBParam> parms = new List<DBParam>
            {
                new DBParam { Name = "@DateArrivalStart", DBType = DbType.DateTime, Value = pStartDate },
                new DBParam { Name = "@DateArrivalEnd", DBType = DbType.DateTime, Value = pEndDate.AddDays(1) },
            };

            try
            {
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(qry, parms));
                // Rows without a positive ID are dropped once here, so the venue load and the
                // sections see the same rows.
                List<DataRow> rows = dt.Rows.Cast<DataRow>().Where(dr => DBUtils.SQLObjectGetId(dr[2]) > 0).ToList();
                Dictionary<int, string> venues = await FunctionVenues.Load(rows.Select(dr => DBUtils.SQLObjectGetId(dr[2])).ToList());

                // Rows are grouped by status in memory; Where keeps the SQL date order within each
                // section.
                foreach (int status in statuses)
                {
                    List<DataRow> statusRows = rows.Where(dr => DBUtils.SQLObjectGetId(dr[9]) == status).ToList();
                    // A status with no rows gets no section and no subtotal row.
                    if (statusRows.Count == 0)
                    {
                        continue;
                    }
                    // Falls back to the status number as text, e.g. "3", when the lookup gives
                    // null.
                    string statusName = SdlReservationStatus.GetReservationStatus(status)?.Description ?? status.ToString();
                    decimal statusAmount = 0;
                    foreach (DataRow dr in statusRows)
                    {
                        int confID = DBUtils.SQLObjectGetId(dr[2]);
                        string contact = await SdlContact.GetNameSurname(DBUtils.SQLObjectGetId(dr[4]));
                        string company = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(dr[5]));
                        string confType = SdlConferenceType.GetConferenceTypeNameFromID(DBUtils.SQLObjectGetId(dr[8]));
                        // Each function's charges are awaited one after another, so every function
                        // in the period costs one charge call.
                        decimal chargeAmount = await SdhReservation.CalcChargesOnConference(confID);
                        statusAmount += chargeAmount;

                        mExcelView.setCellValue(mRow, 1, DBUtils.SQLObjectGetDateTime(dr[0]).ToString());
                        mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                        mExcelView.setCellValue(mRow, 3, confID);
                        mExcelView.setCellValue(mRow, 4, string.IsNullOrEmpty(DBUtils.SQLObjectGetString(dr[7])) ? "Unknown" : DBUtils.SQLObjectGetString(dr[7]));
                        mExcelView.setCellValue(mRow, 5, string.IsNullOrEmpty(confType) ? "Unspecified" : confType);
                        mExcelView.setCellValue(mRow, 6, Math.Max(DBUtils.SQLObjectGetId(dr[3]), 0));
                        mExcelView.setCellValue(mRow, 7, string.IsNullOrEmpty(contact) ? "Unknown" : contact);
                        mExcelView.setCellValue(mRow, 8, string.IsNullOrEmpty(company) ? "<Guest>" : company);
                        mExcelView.setCellValue(mRow, 9, DBUtils.SQLObjectGetId(dr[6]) <= 0 ? "Unknown" : SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(dr[6])));
                        mExcelView.setCellValue(mRow, 10, statusName);
                        mExcelView.setCellValue(mRow, 11, chargeAmount);
                        mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, 12, venues.ContainsKey(confID) ? venues[confID] : "");
                        mExcelView.setCellFormatText(mRow, 12);
                        mExcelView.setRowWrapText(mRow);
                        mRow++;
                    }
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 10, "Total " + statusName);
                    mExcelView.setCellValue(mRow, 11, statusAmount);
                    mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
                    // Moves two rows on, leaving one blank row between a subtotal and the next
                    // section.
                    mRow += 2;
                    // The grand total gathers section subtotals only; the out of service rows
                    // below add nothing to it.
                    totAmount += statusAmount;
                }

                // Runs after the sections and reuses parms, so it covers the same date window.
                // These rows are conference venue blocks, not functions, and they fill only the
                // date, name, status and venue columns.
                if (pOutOfService)
                {
                    // the conference venues blocked out of service in the period (WeeklyFunctionSummary's out of service bookings)
                    qry = "SELECT R.DateArrival,R.DateDepart,R.ProductID,R.Remarks FROM SdReservations R WITH (NOLOCK) WHERE R.IsConfRoom=" + DatabaseHandler.SQLBoolean(true) +
                          " AND R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                          " AND R.ReservationStatusID=" + ((int)EReservationStatusType.OutOfService).ToString() +
                          " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                          " AND R.DateArrival >= @DateArrivalStart AND R.DateArrival < @DateArrivalEnd ORDER BY R.DateArrival";
                    DataTable dtOut = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(qry, parms));
                    foreach (DataRow dr in dtOut.Rows)
                    {
                        // The venue name comes from the product cache; a product missing from it
                        // leaves the venue cell empty.
                        SdhProductModel product = SdlCache.Products.FirstOrDefault(P => P.ProductID == DBUtils.SQLObjectGetId(dr[2]));
                        mExcelView.setCellValue(mRow, 1, DBUtils.SQLObjectGetDateTime(dr[0]).ToString());
                        mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                        mExcelView.setCellValue(mRow, 4, "Out of Service");
                        mExcelView.setCellValue(mRow, 10, "Out of Service");
                        mExcelView.setCellValue(mRow, 12, product == null ? "" : product.Description);
                        mExcelView.setCellFormatText(mRow, 12);
                        mRow++;
                    }
                    // A blank row follows the block only when it had rows.
                    if (dtOut.Rows.Count > 0)
                    {
                        mRow++;
                    }
                }
            }
            catch (Exception ex)
            {
                // As above, the message is kept with the original as inner exception, and the
                // grand total row is skipped.
                throw new Exception(ex.Message, ex);
            }

            // The grand total row sits after the last section or out of service block, or straight
            // under the header showing 0 when nothing matched.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 10, "Total");
            mExcelView.setCellValue(mRow, 11, totAmount);
            mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
        }
    }

    // the conference venues booked on each function (its IsConfRoom reservations), named as the product list names them, joined with " and "
    internal static class FunctionVenues
    {
        /// <summary>
        /// Returns an empty map without querying for a null or empty list, which also keeps an
        /// empty IN () out of the SQL, where SQL Server would reject it.
        /// </summary>
        internal static async Task<Dictionary<int, string>> Load(List<int> pConfIDs)
        {
            Dictionary<int, string> venues = new Dictionary<int, string>();
            if (pConfIDs == null || pConfIDs.Count == 0)
            {
                return venues;
            }
            // Takes only conference venue rows (IsConfRoom and not IsConference) tied to the given
            // functions. The IDs are deduplicated, and DISTINCT drops repeat bookings of one
            // product on the same function.
            string qry = "SELECT DISTINCT Conf_ReservationID,ProductID FROM SdReservations WITH (NOLOCK) WHERE IsConfRoom=" + DatabaseHandler.SQLBoolean(true) +
                         " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                         " AND Conf_ReservationID IN (" + string.Join(",", pConfIDs.Distinct()) + ")";
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(qry, new List<DBParam>()));
            foreach (DataRow dr in dt.Rows)
            {
                int confID = DBUtils.SQLObjectGetId(dr[0]);
                // Products missing from SdlCache.Products are skipped, so a function whose venues
                // are all unknown gets no entry.
                SdhProductModel product = SdlCache.Products.FirstOrDefault(P => P.ProductID == DBUtils.SQLObjectGetId(dr[1]));
                if (product == null)
                {
                    continue;
                }
                // Appends to an existing entry: for function 12 booked in products named Hall A
                // and Hall B, the value becomes "Hall A and Hall B". The SQL has no ORDER BY, so
                // the order of names isn't fixed.
                venues[confID] = venues.ContainsKey(confID) ? venues[confID] + " and " + product.Description : product.Description;
            }
            return venues;
        }
    }
}
