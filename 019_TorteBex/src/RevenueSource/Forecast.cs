/*
 * Builds a revenue-forecast spreadsheet for reservations that arrive within a date range at the
 * active venue, then converts it into a ReportModel. RevenueForecastReport first lays out a bold
 * header row of 25 columns. It then runs one SQL query, whose WHERE tail comes from
 * getSelectedParametersString, and writes one row per reservation followed by a bold totals row.
 * The money columns come from correlated subqueries over SdTransactions. The rate forecast comes
 * from SdhReservation, using reservations preloaded in one batch and a RateForecastCache shared by
 * every row. The helper has to be appended exactly where the query leaves two parentheses open,
 * because it closes both of them.
 */
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Holds no fields, so each report call builds its sheet, query and totals from scratch.
    /// </summary>
    public class Forecast
    {
        /// <summary>
        /// Returns the report for reservations arriving between pStartDate and pEndDate (both
        /// compared as dates only). pComplimentary decides whether complimentary reservations are
        /// kept, and pProductTypes limits which accommodation and conference products count.
        /// </summary>
        public async Task<ReportModel> RevenueForecastReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary,
            List<TypeStruct> pProductTypes)
        {
            // Create new view
            var excelView = new ClosedXML("Revenue Forecast");
            // row and col act as the write cursor: row 1 holds the headers, and col is
            // post-incremented after each cell so that each write lands in the next column.
            var row = 1;
            var col = 1;
            // These per-row values are overwritten for every data row, while the matching *Total
            // variables below keep adding up across rows for the final totals row.
            var productID = -1;
            string bookedBy = "";
            var sql = "";
            var bookedFor = "";
            var dateCreated = SqlDateTime.MinValue.Value;
            var dateArrival = SqlDateTime.MinValue.Value;
            var dateDepart = SqlDateTime.MinValue.Value;
            var rateNameID = 0;
            var adults = 0;
            var children = 0;
            var bedNights = 0;
            var roomNights = 0;
            // Running totals for columns 11 to 22 of the totals row; forecastTotal sums the rate
            // forecasts rather than any database column.
            var adultsTotal = 0;
            var childrenTotal = 0;
            var bnTotal = 0;
            var rnTotal = 0;
            var accomTotal = 0.00m;
            var nonAccomTotal = 0.00m;
            var payTotal = 0.00m;
            var expenseTotal = 0.00m;
            var leviesTotal = 0.00m;
            var forecastTotal = 0.00m;
            var rateForecast = 0.00m;
            // Explanatory text that is handed to ReportConverter together with the sheet and the
            // date range.
            var description = new List<string>
            {
                "This report is a forecast of accommodation and conference revenue for the period selected.",
                "It calculates the forecast based on the rate table (or custom rate) associated with each reservation.",
                "The full value of the reservation is included in the forecast if the arrival date of the reservations falls within the period selected (both dates inclusive)",
                "The forecast is based on the rate table and a separate column is included which displays any accommodation transactions that may have been generated.",
                "Separate columns display totals for extras, expenses, levies and payments if they were recorded as transactions."
            };

            // Build the report's structure
            excelView.setPageOrientation(true);
            // Row 1 is registered as the column-header range and made bold before any header text
            // is written.
            excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);
            col = 1;
            row = 1;

            // "@" is Excel's text format, so folio, room and name columns keep their values as
            // text instead of converting them to numbers.
            excelView.setColFormat(col, "@");
            excelView.setColWidth(col, 13);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Folio");

            excelView.setColFormat(col, "@");
            excelView.setColWidth(col, 12);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Room");

            excelView.setColFormat(col, "@");
            excelView.setColWidth(col, 12);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Room Type");

            excelView.setColFormat(col, "@");
            excelView.setColWidth(col, 12);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Booked By");

            excelView.setColFormat(col, "@");
            excelView.setColWidth(col, 12);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Payment Resp");

            excelView.setColFormat(col, "@");
            excelView.setColWidth(col, 12);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Guest");

            excelView.setColFormat(col, "@");
            excelView.setColWidth(col, 12);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Group");

            // Date columns 8 to 10 get a dd/MM/yyyy format, and the data rows write matching
            // dd/MM/yyyy strings into them.
            excelView.setColFormat(col, "dd/MM/yyyy");
            excelView.setColWidth(col, 13);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Created");

            excelView.setColFormat(col, "dd/MM/yyyy");
            excelView.setColWidth(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Arrival");

            excelView.setColFormat(col, "dd/MM/yyyy");
            excelView.setColWidth(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Departure");

            // Columns 11 to 14 hold whole-number counts, so they use the "0" format and are
            // centred.
            excelView.setColFormat(col, "0");
            excelView.setColWidth(col, 5);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            excelView.setCellValue(row, col++, "Adult");

            excelView.setColFormat(col, "0");
            excelView.setColWidth(col, 5);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            excelView.setCellValue(row, col++, "Child");

            excelView.setColFormat(col, "0");
            excelView.setColWidth(col, 10);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            excelView.setCellValue(row, col++, "Bed Nights");

            excelView.setColFormat(col, "0");
            excelView.setColWidth(col, 10);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            excelView.setCellValue(row, col++, "Room Nights");

            // Columns 15 to 22 are money columns and all use the sheet's currency format; the
            // totals row writes into these same column numbers.
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setColWidth(col, 17);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col++, "Accom Rate Forecast");

            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setColWidth(col, 17);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col++, "Actual Accom Charges");

            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setColWidth(col, 17);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col++, "Other Charges");

            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setColWidth(col, 17);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col++, "Levies");

            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setColWidth(col, 17);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col++, "Total");

            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setColWidth(col, 17);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col++, "Payments");

            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setColWidth(col, 17);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col++, "Expenses");

            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setColWidth(col, 17);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col++, "Outstanding");

            // Columns 23 to 25 are text columns; column 25 is the last one and is written without
            // advancing col.
            excelView.setColFormat(col, "@");
            excelView.setColWidth(col, 12);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Rate");

            excelView.setColFormat(col, "@");
            excelView.setColWidth(col, 12);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Username");

            excelView.setColFormat(col, "@");
            excelView.setColWidth(col, 15);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Reservation Status");

            // Data rows begin at row 2, directly below the headers.
            row += 1;

            try
            {
                // Sums non-cancelled transactions for conference or accommodation products. A
                // transaction counts toward a reservation when it was not transferred and its
                // ReservationID matches, or when it was transferred away from this reservation.
                // ISNULL turns "no transactions" into 0.
                var sqlAccomTrans =
                    " (ISNULL((SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE ((SdTransactions.TransferedFrom_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID))  AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType = " +
                    (int)ProductTypeTypes.Conference + " OR ProductTypeType = " + (int)ProductTypeTypes.Accommodation +
                    "))),0))";
                // Uses the same attribution rule as the accommodation sum, but only for products
                // whose type is NonAccommodation; it also falls back to 0.
                var sqlNonAccomTrans =
                    " (ISNULL((SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE ((SdTransactions.TransferedFrom_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID))  AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType = " +
                    (int)ProductTypeTypes.NonAccommodation + "))),0))";
                // Levy transactions are the ones with a LevyID. Unlike the accommodation and
                // expense sums this one has no ISNULL, so a reservation without levies yields NULL
                // here.
                var sqlLeviesTrans =
                    "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE ((SdTransactions.TransferedFrom_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID))  AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.LevyID IS NOT NULL)";
                // Payment transactions are those with a PaymentTypeID; like the levy sum, this has
                // no ISNULL wrapper.
                var sqlPayTrans =
                    "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE ((SdTransactions.TransferedFrom_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID))  AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL)";
                // Expense transactions are those with an ExpenseTypeID; a reservation with none
                // gives 0.
                var sqlExpenseTrans =
                    " (ISNULL((SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE ((SdTransactions.TransferedFrom_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID))  AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL),0))";
                var sqlRateTotal = "SdReservations.RateTotal";

                // Bed nights are nights multiplied by people. For example, arriving on the 1st and
                // departing on the 4th is 3 days, and 2 adults plus 1 child makes 3 people, so 3 ×
                // 3 = 9.
                var sqlBedNights =
                    "(SELECT SUM((DATEDIFF(D, BNResers.DateArrival, BNResers.DateDepart) * (BNResers.Adults + BNResers.Child1 + BNResers.Child2 + BNResers.Child3))) FROM SdReservations AS BNResers WITH (NOLOCK) WHERE BNResers.ReservationID=SdReservations.ReservationID)";
                // Room nights are the day count between arrival and departure, so the 1st to the
                // 4th gives 3, whatever the number of guests.
                var sqlRoomNights =
                    "(SELECT SUM(DATEDIFF(D, RNResers.DateArrival, RNResers.DateDepart)) FROM SdReservations AS RNResers WITH (NOLOCK) WHERE RNResers.ReservationID=SdReservations.ReservationID)";
                // Adults and children are read through correlated subqueries on the same
                // ReservationID, in the same way as the night counts.
                var sqlAdults =
                    "(SELECT SUM(adultResers.Adults) FROM SdReservations AS adultResers WITH (NOLOCK) WHERE adultResers.ReservationID=SdReservations.ReservationID)";
                var sqlChildren =
                    "(SELECT SUM(childResers.Child1 + childResers.Child2 + childResers.Child3) FROM SdReservations AS childResers WITH (NOLOCK) WHERE childResers.ReservationID=SdReservations.ReservationID)";
                // The order of the SELECT list fixes the column indexes read later: 0 id, 1
                // product, 2 and 3 accounts, 4 guest, 5 group, 6 to 8 dates, 9 adults, 10
                // children, 11 RateTotal, 12 to 16 the transaction sums, 17 bed nights, 18 room
                // nights, 19 rate name, 20 custom rate, 21 user, 22 status, 23 tentative.
                // Reordering this list breaks every D[n] read below.
                sql = " SELECT SdReservations.ReservationID";
                sql += ",SdReservations.ProductID";
                sql += ",SdReservations.Other_AccountID";
                sql += ",SdReservations.Agent_AccountID";
                // The guest name comes from the contacts table whose name
                // SdlCache.GetSharedTableName resolves, joined on ContactID.
                sql += ",(SELECT FirstName + ' ' + LastName FROM " + SdlCache.GetSharedTableName("SdContacts") +
                       " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") +
                       ".ContactID=SdReservations.ContactID)";
                sql += ",SdReservations.GroupName";
                sql += ",SdReservations.DateCreated";
                sql += ",SdReservations.DateArrival";
                sql += ",SdReservations.DateDepart";
                sql += "," + sqlAdults;
                sql += "," + sqlChildren;
                sql += "," + sqlRateTotal;
                sql += "," + sqlAccomTrans;
                sql += "," + sqlNonAccomTrans;
                sql += "," + sqlLeviesTrans;
                sql += "," + sqlPayTrans;
                sql += "," + sqlExpenseTrans;
                sql += "," + sqlBedNights;
                sql += "," + sqlRoomNights;
                sql += ",SdReservations.RateNameID";
                sql += ",SdReservations.CustomRateID";
                sql += ",SdReservations.UserID";
                // Index 22 holds the status description; it is NULL when the reservation has no
                // status.
                sql +=
                    ",(SELECT SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) ";
                sql += ",SdReservations.IsTentative";

                // From : 
                sql += " FROM SdReservations WITH (NOLOCK)";

                // Where :
                sql += " WHERE SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate";
                // Keeps only reservations that are active, not cancelled, not no-shows and belong
                // to the active venue. These conditions also apply to the conference branch that
                // the helper may add.
                sql += " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                       " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatus.Cancelled;
                sql += " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false);
                sql += " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID;
                // Opens two parentheses that are closed only inside getSelectedParametersString.
                // The resulting condition is ((product is visible accommodation or conference AND
                // selected product AND optional complimentary filter) OR conference flag).
                sql += " AND ((SdReservations.ProductID IN (SELECT DISTINCT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.IsHidden=" +
                       DatabaseHandler.SQLBoolean(false) +
                       " AND SdlProducts.ProductTypeID IN (SELECT DISTINCT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE (SdlProductTypes.ProductTypeType=" +
                       (int)ProductTypeTypes.Conference + " OR SdlProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Accommodation +
                       ")))" + getSelectedParametersString("SdReservations", pProductTypes, pComplimentary);
                // Both bounds are cut to midnight with .Date, so the end bound is the very start
                // of pEndDate's day.
                var parameters = new List<DBParam>
                {
                    new DBParam {Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date},
                    new DBParam {Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date}
                };

                // Load data and loop through results
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters));
                // Reservation ids are gathered first so that all forecast models can be loaded in
                // one batch before the row loop.
                List<int> reservations = new List<int>();
                foreach (DataRow R in dt.Rows)
                    reservations.Add(DBUtils.SQLObjectGetId(R[0]));
                // The batch result is looked up by reservation id in the loop.
                var forecastReservations = await SdhReservation.LoadForForecast(reservations);
                // One cache is shared by every GetReservationRateForcast call in this report, so
                // later rows can reuse what earlier rows filled in.
                var rateForecastCache = new SdhReservation.RateForecastCache();

                foreach (DataRow D in dt.Rows)
                {
                    // Each data row starts again at column 1.
                    col = 1;
                    productID = DBUtils.SQLObjectGetId(D[1]);
                    // Index 2 feeds the Booked By column and index 3 feeds Payment Resp; both are
                    // resolved to account names.
                    bookedBy = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(D[2]));
                    bookedFor = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(D[3]));
                    dateCreated = DBUtils.SQLObjectGetDateTime(D[6]);
                    dateArrival = DBUtils.SQLObjectGetDateTime(D[7]);
                    dateDepart = DBUtils.SQLObjectGetDateTime(D[8]);
                    // Each chained assignment stores the row's value for its cell and adds the
                    // same value to the running total.
                    adultsTotal += adults = Convert.ToInt32(D[9]);
                    childrenTotal += children = Convert.ToInt32(D[10]);
                    bnTotal += bedNights = Convert.ToInt32(D[17]);
                    rnTotal += roomNights = Convert.ToInt32(D[18]);
                    // Indexes 12 to 16 are added to the money totals here and are read again below
                    // to write this row's cells.
                    accomTotal += DBUtils.SQLObjectGetDecimal(D[12]);
                    nonAccomTotal += DBUtils.SQLObjectGetDecimal(D[13]);
                    leviesTotal += DBUtils.SQLObjectGetDecimal(D[14]);
                    payTotal += DBUtils.SQLObjectGetDecimal(D[15]);
                    expenseTotal += DBUtils.SQLObjectGetDecimal(D[16]);
                    rateNameID = DBUtils.SQLObjectGetId(D[19]);
                    var customRateID = DBUtils.SQLObjectGetId(D[20]);
                    SdhReservationModel forecastRes;
                    // A reservation that the batch load did not return is loaded on its own, so
                    // every row still gets a forecast.
                    if (!forecastReservations.TryGetValue(DBUtils.SQLObjectGetId(D[0]), out forecastRes))
                    {
                        forecastRes = await SdhReservation.Load(DBUtils.SQLObjectGetId(D[0]));
                    }
                    // The forecast is computed from the reservation model through SdhReservation,
                    // not from the transaction sums, and is added to forecastTotal.
                    forecastTotal += rateForecast = await SdhReservation.GetReservationRateForcast(forecastRes, rateForecastCache);

                    // Add Excel data
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetId(D[0]));
                    excelView.setCellValue(row, col++, SdhProduct.GetProductName(productID));
                    excelView.setCellValue(row, col++, SdhProduct.GetProductDescription(productID));
                    // An empty account name is shown as "Guest" in both account columns.
                    excelView.setCellValue(row, col++, string.IsNullOrEmpty(bookedBy) ? "Guest" : bookedBy);
                    excelView.setCellValue(row, col++, string.IsNullOrEmpty(bookedFor) ? "Guest" : bookedFor);
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetString(D[4]));
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetString(D[5]));
                    excelView.setCellValue(row, col++, dateCreated.ToString("dd/MM/yyyy"));
                    excelView.setCellValue(row, col++, dateArrival.ToString("dd/MM/yyyy"));
                    excelView.setCellValue(row, col++, dateDepart.ToString("dd/MM/yyyy"));
                    excelView.setCellValue(row, col++, adults);
                    excelView.setCellValue(row, col++, children);
                    excelView.setCellValue(row, col++, bedNights);
                    excelView.setCellValue(row, col++, roomNights);
                    excelView.setCellValue(row, col++, rateForecast);
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetDecimal(D[12]));
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetDecimal(D[13]));
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetDecimal(D[14]));
                    // Total is accommodation plus other charges plus levies for this row; for
                    // example, 1000 + 150 + 20 = 1170.
                    excelView.setCellValue(row, col++,
                        DBUtils.SQLObjectGetDecimal(D[12]) + DBUtils.SQLObjectGetDecimal(D[13]) +
                        DBUtils.SQLObjectGetDecimal(D[14]));
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetDecimal(D[15]));
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetDecimal(D[16]));
                    // Outstanding adds all five transaction sums exactly as stored, payments and
                    // expenses included.
                    excelView.setCellValue(row, col++,
                        DBUtils.SQLObjectGetDecimal(D[12]) + DBUtils.SQLObjectGetDecimal(D[13]) +
                        DBUtils.SQLObjectGetDecimal(D[14]) + DBUtils.SQLObjectGetDecimal(D[15]) +
                        DBUtils.SQLObjectGetDecimal(D[16]));
                    // A custom rate shows the text "Custom Rate". Any other rate name id is looked
                    // up in the cached rate names, and the cell is left blank when no name is
                    // found.
                    excelView.setCellValue(row, col++,
                        rateNameID == (int)RegularRateNameTypes.CustomRate
                            ? "Custom Rate"
                            : SdlCache.RateNames.Find(R => R.RateNameID == rateNameID)?.Name ?? "");
                    excelView.setCellValue(row, col++, SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(D[21])));
                    // When the reservation is tentative, the venue's tentative text is added in
                    // brackets after the status description.
                    if (DBUtils.SQLGetObjectBoolean(D[23]))
                        excelView.setCellValue(row, col,
                            DBUtils.SQLObjectGetString(D[22]) + " (" + SdlCache.ActiveVenue.TentativeText + ")");
                    else
                        excelView.setCellValue(row, col, DBUtils.SQLObjectGetString(D[22]));
                    // Moves to the next sheet row after all 25 cells are written.
                    row += 1;
                }

                // Add totals
                excelView.setRowFontBold(row);
                // The totals row follows the last data row. Its label goes in column 10
                // (Departure), so the totals line up with the count and money columns 11 to 22.
                excelView.setCellFormat(row, 10, "@");
                excelView.setCellValue(row, 10, "Totals :");
                excelView.setCellValue(row, 11, adultsTotal);
                excelView.setCellValue(row, 12, childrenTotal);
                excelView.setCellValue(row, 13, bnTotal);
                excelView.setCellValue(row, 14, rnTotal);
                excelView.setCellValue(row, 15, forecastTotal);
                excelView.setCellValue(row, 16, accomTotal);
                excelView.setCellValue(row, 17, nonAccomTotal);
                excelView.setCellValue(row, 18, leviesTotal);
                // Mirrors the per-row Total formula using the summed totals.
                excelView.setCellValue(row, 19, accomTotal + nonAccomTotal + leviesTotal);
                excelView.setCellValue(row, 20, payTotal);
                excelView.setCellValue(row, 21, expenseTotal);
                // Mirrors the per-row Outstanding formula using the summed totals.
                excelView.setCellValue(row, 22, accomTotal + nonAccomTotal + leviesTotal + payTotal + expenseTotal);
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }

            // The finished sheet, its title, the description lines and the requested dates are
            // converted into the returned ReportModel.
            return ReportConverter.Converter.ConvertFromExcel(excelView, "Revenue Forecast", description, pStartDate,
                pEndDate);
        }

        /// <summary>
        /// Builds the WHERE tail that picks products and reservation types. It must be appended
        /// right after the caller's product subquery, because it closes the two parentheses the
        /// caller left open.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias, List<TypeStruct> pProductTypes,
            bool pComplimentary)
        {
            bool hasConfProds = false;
            var retVal = "";
            // A non-blank alias gets a trailing dot, so "SdReservations" becomes
            // "SdReservations.ProductID".
            if (!string.IsNullOrEmpty(pTableAlias.Trim())) pTableAlias += ".";
            if (pProductTypes.Count > 0)
            {
                // Walks the cached products and keeps only those that are active, are
                // accommodation or conference, and have a type that appears in pProductTypes.
                foreach (var Prod in SdlCache.Products)
                {
                    if (Prod.IsActive)
                    {
                        if (SdhProduct.IsAccommodation(Prod.ProductID) ||
                            SdhProduct.IsConference(Prod.ProductID))
                        {
                            // A product passes only when Find returns an entry with a positive
                            // TypeID for the product's type.
                            if (pProductTypes.Find(PT => PT.TypeID == Prod.ProductTypeID).TypeID > 0)
                            {
                                if (SdhProduct.IsConference(Prod.ProductID)) hasConfProds = true;
                                // Each kept product adds one "alias.ProductID = n OR " term, and
                                // any conference product among them turns on the conference
                                // branch.
                                retVal += pTableAlias + "ProductID = " + Prod.ProductID + " OR ";
                            }
                        }
                    }
                }
            }

            // With products 5 and 9 the string ends in " OR ", which is cut off to give " AND
            // (SdReservations.ProductID = 5 OR SdReservations.ProductID = 9)". When nothing
            // matches, including an empty pProductTypes, the tail becomes "ProductID IS NULL".
            // That cannot hold together with the caller's ProductID IN test, and no conference
            // branch is added, so the query returns no reservations.
            if (!string.IsNullOrEmpty(retVal.Trim()))
            {
                retVal = retVal.Substring(0, retVal.Length - 4);
                retVal = " AND (" + retVal + ")";
            }
            else retVal = " AND " + pTableAlias + "ProductID IS NULL";

            // When pComplimentary is false, complimentary reservations are excluded, but only
            // inside the product branch.
            if (!pComplimentary)
                retVal += " AND " + pTableAlias + "ReservationTypeID <>" + (int)ReservationTypes.Complimentary;
            // Closes the inner parenthesis the caller opened, which ends the product branch.
            retVal += ")";
            // When any selected product is a conference, reservations flagged as conferences also
            // qualify, whatever their product and reservation type.
            if (hasConfProds)
                retVal += " OR (sdreservations.isconference=" + DatabaseHandler.SQLBoolean(true) + ")";
            // Closes the caller's outer parenthesis, which makes the conference branch an
            // alternative to the product branch.
            return retVal + ")";
        }
    }
}
