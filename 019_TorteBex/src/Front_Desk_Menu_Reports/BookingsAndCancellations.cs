/*
 * Builds a two-section spreadsheet report of reservations, one section for bookings and one for
 * cancellations, and converts it into a ReportModel. The public entry method creates the sheet,
 * writes the bookings title and column headings, then awaits BookingsCancellations. That method
 * runs two SQL queries over the chosen date window before it writes any rows. Bookings rows and
 * their totals row come first, and the cancellations title, headings, rows and totals go directly
 * beneath them on the same sheet. The methods share the sheet, the row and column cursors and five
 * running totals through fields, so they must run in this order, and the totals are zeroed between
 * the two sections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Enums;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Keeps all layout state in fields, so one instance yields one report. The row cursor and the
    /// bookings totals are not cleared when a run starts, so the layout below assumes they begin at
    /// their default of zero, as they do on a new instance.
    /// </summary>
    public class BookingsAndCancellations
    {
        /// <summary>
        /// Sheet wrapper that every method writes into. It is created anew by
        /// BookingsAndCancellationsReport and handed to the converter once both sections are
        /// written.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// mRow is the current row of the bookings section and mCancelledRow the current row of the
        /// cancellations section. mCol is the 1-based column cursor; every heading and data row
        /// advances it with mCol++ after each cell.
        /// </summary>
        private int mCol, mRow, mCancelledRow;

        /// <summary>
        /// Running sums of guest balance, company balance, accommodation, conference and extras for
        /// the section being written. They fill the bold Totals row and are zeroed after the
        /// bookings totals, so the cancellation totals count only cancelled rows.
        /// </summary>
        private decimal mTotGuestBal, mTotCompanyBal, mTotAccVal, mTotConfVal, mTotExtrasVal;

        /// <summary>
        /// pStartDate and pEndDate bound the window in whole days. pFilter picks the date the
        /// window applies to: the arrival date when true, or the creation date (bookings) and
        /// cancel date (cancellations) when false.
        /// </summary>
        public async Task<ReportModel> BookingsAndCancellationsReport(DateTime pStartDate, DateTime pEndDate, bool pFilter)
        {
            List<string> description = new List<string>();
            string header = "Bookings And Cancellations";

            // The description names created and cancelled dates only; with pFilter set, both
            // queries filter on the arrival date instead.
            description.Add("This report generates a list of all newly created and cancelled reservations where the reservation created or cancelled date falls between the user specified time period. Start & End dates are inclusive");

            // The sheet must exist before the header is printed, and the header must be printed
            // before BookingsCancellations, which continues from the row where the headings end.
            mExcelView = new ClosedXML("Bookings And Cancellations");
            printBookingsHeaderInfo();

            await BookingsCancellations(pStartDate, pEndDate, pFilter);

            // The converter gets the filled sheet, the title and description, and the dates
            // exactly as passed in, not the widened bounds used in the queries.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes the "Bookings" title on the next row and the 17 column headings on the row after
        /// it, setting each column's width and alignment. Arrival, Departure and Date Created also
        /// get a dd/MM/yyyy column format. The heading order must match the cell order in the
        /// bookings loop and the fixed total columns 9, 10, 14, 16 and 17.
        /// </summary>
        private void printBookingsHeaderInfo()
        {
            // Build the Excel report
            mCol = 1;
            // mRow is advanced before writing, so on a new instance it goes from 0 to 1 and the
            // title lands on the first sheet row, with the headings on row 2.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellBordersThin(mRow, mCol, Color.Black);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Bookings");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mRow++;

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Folio");
            // The mCol++ inside the alignment call moves to the next column only after that
            // heading's width, value and alignment are set, so each block of calls targets exactly
            // one column.
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Room Description");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Arrival");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Departure");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mRow, mCol, "Adults");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mRow, mCol, "Children");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Booked By");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest Balance");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Company Balance");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Username");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Business Source");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Date Created");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol, "Accommodation Value");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            // This column receives the BN count computed in the query as nights times guests; it
            // sits before Conference Value here but after it in the cancellations section.
            mExcelView.setCellValue(mRow, mCol, "BN");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Conference Value");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Extras Value");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Center);

            mCancelledRow = mRow;//set row for cancelled bookings
        }

        /// <summary>
        /// Runs the bookings query and then the cancellations query, reads each result into a
        /// DataTable, and then writes both sections. Rows are read by position through the
        /// ESdReservationColumns and ESdCancelResercationColumns casts. The order of items in each
        /// SELECT list must therefore stay in step with those enums; adding, removing or reordering
        /// a sub-select shifts every later value into the wrong sheet column.
        /// </summary>
        private async Task BookingsCancellations(DateTime pStartDate, DateTime pEndDate, bool pFilter)
        {
            // mStr holds the resolved name of the shared contacts table and mStr1 accumulates the
            // SQL text; the contacts and accounts table names come from
            // SdlCache.GetSharedTableName and are spliced into the query.
            string mStr = "", mStr1 = "";
            // Get data and print Bookings data
            mStr = SdlCache.GetSharedTableName("SdContacts");
            // Each item is a correlated sub-select on the reservation: product description, guest
            // last name, adults, summed child counts, account name, and the guest and company
            // balances. The balances sum transactions without a Cancel_TransactionID, split on
            // whether AccountID is set. It also returns the Cancel_UserID user's name, the
            // referral name, dates, IsActive, and sums per product type. BN is nights times
            // guests: three nights for two adults and one child gives 3 × 3 = 9.
            mStr1 = "SELECT SdReservations.ReservationID,(SELECT Description from SdlProducts WITH (NOLOCK) where ProductID = SdReservations.ProductID) as Description,SdReservations.DateArrival,SdReservations.DateDepart,(SELECT ISNULL(" + mStr + ".Lastname,'') FROM " + mStr + " WITH (NOLOCK) WHERE " + mStr + ".Contactid=SdReservations.ContactID) AS guest," +
                "SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) AS children,(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") +
                ".AccountID=SdReservations.Other_AccountID) AS account,(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND " +
                "SdTransactions.AccountID IS NULL) AS guest,(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND " +
                "SdTransactions.AccountID IS NOT NULL) AS comp,(SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) AS username,SdlReferals.Name,SdReservations.DateCreated," +
                "CancelDate,CancelReason,(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND T.ReservationID = SdReservations.ReservationID AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) " +
                "IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType = " + (int)ProductTypeTypes.Accommodation + "))))," +
                "(SELECT SUM((DATEDIFF(D, BNResers.DateArrival, BNResers.DateDepart) * (BNResers.Adults + BNResers.Child1 + BNResers.Child2 + BNResers.Child3))) FROM SdReservations AS BNResers WITH (NOLOCK) WHERE BNResers.ReservationID=SdReservations.ReservationID)" +
                ",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND ((T.ChangeReason = SdReservations.CancelReason) OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType = " + (int)ProductTypeTypes.Accommodation +"))))" +
                " ,SdReservations.IsActive" +
                " ,(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = SdReservations.ReservationID AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) IN(SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType= " + (int)ProductTypeTypes.Conference + "))))" +
                " ,(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = SdReservations.Conf_ReservationID AND T.ProductID = SdReservations.ProductID AND T.Cancel_TransactionID IS NOT NULL AND SdReservations.IsConfRoom = 0 AND SdReservations.IsConference = 0  AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) IN(SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType= " + (int)ProductTypeTypes.Accommodation + "))))" +
                ",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND T.ReservationID = SdReservations.ReservationID AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType = " + (int)ProductTypeTypes.Extras + "))))" +
                ",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType = " + (int)ProductTypeTypes.Extras + "))))" +
                " FROM SdReservations WITH (NOLOCK) INNER JOIN SdlReferals WITH (NOLOCK) ON SdlReferals.ReferalID=SdReservations.ReferalID WHERE ";

            // pFilter chooses which date column the inclusive @StartDate to @EndDate window
            // applies to. The ORDER BY below uses the same column, so rows come out in that date
            // order.
            if (pFilter)
                mStr1 += "SdReservations.DateArrival>=@StartDate AND SdReservations.DateArrival<=@EndDate";
            else
                mStr1 += "SdReservations.DateCreated>=@StartDate AND SdReservations.DateCreated<=@EndDate";

            // Leaves out no-show reservations, conference-room reservations and reservations whose
            // status is ReservationStatuses.Cancelled. The boolean literals from
            // DatabaseHandler.SQLBoolean and the status's integer value are spliced into the text.
            mStr1 += " AND SdReservations.NoShow =" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsConfRoom =" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID !=" + (int)ReservationStatuses.Cancelled;

            if (pFilter)
                mStr1 += " ORDER BY SdReservations.DateArrival ASC";
            else
                mStr1 += " ORDER BY SdReservations.DateCreated ASC";

            // The two bounds are passed as typed DateTime parameters rather than written into the
            // SQL text.
            var paramsList = new List<DBParam>();
            var param = new DBParam();

            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            // Date drops the time of day, so the window opens at midnight of the start day
            // whatever time pStartDate carries.
            param.Value = pStartDate.Date;
            paramsList.Add(param);

            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            // The end moves to 23:59:59 of the end day so the whole day is included; an end date
            // carrying 09:00 still covers bookings made at 18:30 that day.
            param.Value = pEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            paramsList.Add(param);

            // GetDataSet2 runs the query and GetDataSetTable takes its table. The bookings rows
            // wait in dt until the cancellations query has also run, because nothing is written to
            // the sheet until both results are in hand.
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(mStr1, paramsList));

            // Get data and print Cancelled Bookings data
            mStr1 = "";
            // The contacts table name is looked up again for the cancellations query, which reuses
            // mStr1 from scratch.
            mStr = SdlCache.GetSharedTableName("SdContacts");
            // The first fifteen items match the bookings query and end with CancelDate and
            // CancelReason at positions 13 and 14. Cancelled accommodation and first extras sums
            // count only transactions whose ChangeReason equals the reservation's CancelReason, or
            // the two auto-cancel texts as a pair. Conference and the second extras sum accept
            // "Conference Cancelled" instead. ReservationStatusID comes last.
            mStr1 = "SELECT SdReservations.ReservationID,(SELECT Description from SdlProducts WITH (NOLOCK) where ProductID = SdReservations.ProductID) as Description,SdReservations.DateArrival,SdReservations.DateDepart,(SELECT ISNULL(" + mStr + ".Lastname,'') FROM " + mStr + " WITH (NOLOCK) WHERE " + mStr + ".Contactid=SdReservations.ContactID) AS guest," +
                "SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) AS children,(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS account," +
                "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NULL) AS guest," +
                "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NOT NULL) AS comp," +
                "(SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) AS username,SdlReferals.Name,SdReservations.DateCreated,CancelDate,CancelReason" +
                ",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND ((T.ChangeReason = SdReservations.CancelReason) OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType =" + (int)ProductTypeTypes.Accommodation + ")))),(SELECT SUM((DATEDIFF(D, BNResers.DateArrival, BNResers.DateDepart) * (BNResers.Adults + BNResers.Child1 + BNResers.Child2 + BNResers.Child3))) FROM SdReservations AS BNResers WITH (NOLOCK) WHERE BNResers.ReservationID=SdReservations.ReservationID) " +
                ",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND((T.ChangeReason = 'Conference Cancelled') OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) IN(SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType =" + (int)ProductTypeTypes.Conference + "))))"+
                " ,(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = SdReservations.Conf_ReservationID AND T.ProductID = SdReservations.ProductID AND T.Cancel_TransactionID IS NOT NULL AND SdReservations.IsConfRoom = 0 AND SdReservations.IsConference = 0  AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) IN(SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType= " + (int)ProductTypeTypes.Accommodation + "))))" +
                ",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND ((T.ChangeReason = SdReservations.CancelReason) OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType =" + (int)ProductTypeTypes.Extras + "))))" +
                " ,(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND((T.ChangeReason = 'Conference Cancelled') OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) AND(((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID) IN(SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType =" + (int)ProductTypeTypes.Extras + "))))" +
                ", SdReservations.ReservationStatusID " +
                " FROM SdReservations WITH (NOLOCK) INNER JOIN SdlReferals WITH (NOLOCK) ON SdlReferals.ReferalID=SdReservations.ReferalID WHERE ";

            // With pFilter the window again applies to the arrival date; otherwise it applies to
            // CancelDate rather than DateCreated, and the ORDER BY follows the same choice.
            if(pFilter)
                mStr1 += "SdReservations.DateArrival>=@Start AND SdReservations.DateArrival<=@End";
            else
                mStr1 += "SdReservations.CancelDate>=@Start AND SdReservations.CancelDate<=@End";

            // Same exclusions as the bookings query, plus IsActive false. The bookings query has
            // no IsActive condition, so an inactive reservation whose dates fall in the window for
            // both queries is listed in both sections.
            mStr1 += " AND SdReservations.IsActive =" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.NoShow = " + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsConfRoom =" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID !=" + (int)ReservationStatuses.Cancelled;

            if (pFilter)
                mStr1 += " ORDER BY SdReservations.DateArrival ASC" ;
            else
                mStr1 += " ORDER BY SdReservations.CancelDate ASC";

            // A fresh parameter list named @Start and @End is built the same way as for the first
            // query, with the start truncated to midnight and the end moved to 23:59:59.
            paramsList = new List<DBParam>();
            param = new DBParam();

            param.Name = "@Start";
            param.DBType = DbType.DateTime;
            param.Value = pStartDate.Date;
            paramsList.Add(param);

            param = new DBParam();
            param.Name = "@End";
            param.DBType = DbType.DateTime;
            param.Value = pEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            paramsList.Add(param);

            DataTable mDt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(mStr1, paramsList));

            // Build the Excel report
            mRow++;
                // mRow was moved past the heading row just above, so the first booking lands below
                // the headings (row 3 on a new instance). Each booking writes 17 cells left to
                // right, and mRow++ at the end leaves mRow on the row after the last booking,
                // where the totals go. With no bookings, the totals row sits directly under the
                // headings.
                foreach (DataRow mDr in dt.Rows)
                {
                    //Printing out bookings Data
                    mCol = 1;
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    // Folio is the ReservationID; Adults, Children and BN further on are also read
                    // through SQLObjectGetId as whole numbers.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(mDr[(int)(ESdReservationColumns.ReservationID)]));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mDr[(int)(ESdReservationColumns.Description)]));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDr[(int)(ESdReservationColumns.DateArrival)]).ToString());
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDr[(int)(ESdReservationColumns.DateDepart)]).ToString());
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mDr[(int)(ESdReservationColumns.Guest)]));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(mDr[(int)(ESdReservationColumns.Adults)]));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(mDr[(int)(ESdReservationColumns.Children)]));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    // Booked By shows the linked account name, or the word "Guest" when the
                    // account value reads as an empty string.
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(mDr[(int)(ESdReservationColumns.Account)]) != "" ? DBUtils.SQLObjectGetString(mDr[(int)(ESdReservationColumns.Account)]) : "Guest"));
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.GuestBal)]));
                    // The cell and the running total read the same field, so the Totals row always
                    // equals the sum of the shown cells in that column; the same pairing holds for
                    // every totalled column below.
                    mTotGuestBal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.GuestBal)]);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.Company)]));
                    mTotCompanyBal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.Company)]);
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    // This Username column is filled from the user stored in Cancel_UserID,
                    // written as last name, a space, then first name.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mDr[(int)(ESdReservationColumns.Username)]));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mDr[(int)(ESdReservationColumns.Name)]));//Business Source
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    // The Date Created cell also gets a dd/MM/yyyy cell format on top of the
                    // column format set in the header.
                    mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDr[(int)(ESdReservationColumns.DateCreated)]).ToString());
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                // The accommodation cell takes the AccommodationIsActive value when it is
                // non-zero, otherwise Accommodation for active reservations and
                // AccommodationNotActive for inactive ones. For example, a non-zero
                // AccommodationIsActive wins even on an inactive reservation, while a zero one on
                // an active reservation falls through to Accommodation. Only the chosen value is
                // added to mTotAccVal.
                if (DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.AccommodationIsActive)]) != 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.AccommodationIsActive)]));
                    mTotAccVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.AccommodationIsActive)]);
                }
                else if (DBUtils.SQLGetObjectBoolean(mDr[(int)(ESdReservationColumns.IsActive)]))
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.Accommodation)]));
                    mTotAccVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.Accommodation)]);
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.AccommodationNotActive)]));
                    mTotAccVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.AccommodationNotActive)]);
                }
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    // BN is column 15 here, between Accommodation Value and Conference Value,
                    // matching the bookings headings.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(mDr[(int)(ESdReservationColumns.BN)]));
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.Conference)]));
                    mTotConfVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.Conference)]);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                    // Extras depends only on the IsActive flag: ExtrasIsActive for active
                    // reservations, ExtrasNotActive otherwise, with no non-zero check as the
                    // accommodation cell has.
                    if (DBUtils.SQLGetObjectBoolean(mDr[(int)(ESdReservationColumns.IsActive)]))
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.ExtrasIsActive)]));
                    mTotExtrasVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.ExtrasIsActive)]);
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.ExtrasNotActive)]));
                    mTotExtrasVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdReservationColumns.ExtrasNotActive)]);
                }
                    mRow++;
                }
                // The fixed columns 9, 10, 14, 16 and 17 are Guest Balance, Company Balance,
                // Accommodation Value, Conference Value and Extras Value in the bookings heading
                // order, so moving a heading means changing these indexes too.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Totals");
                mExcelView.setCellAlignment(mRow, 9, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 9, mTotGuestBal);
                mExcelView.setCellAlignment(mRow, 10, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 10, mTotCompanyBal);
                mExcelView.setCellAlignment(mRow, 14, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 14, mTotAccVal);
                mExcelView.setCellAlignment(mRow, 16, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 16, mTotConfVal);
                mExcelView.setCellAlignment(mRow, 17, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 17, mTotExtrasVal);
            // The cancellations section starts from the bookings totals row. With five bookings,
            // rows 3 to 7 hold data and row 8 the totals; the header method puts the Cancellations
            // title on row 9 and its headings on row 10, and the increment below makes row 11 the
            // first cancellation row.
            mCancelledRow = mRow;
            printCancelledBookingsHeaderInfo();//printing the cancelled bookings header info
            mCancelledRow++;
            // The totals are zeroed only after the bookings totals have been written. Zeroing them
            // earlier would put zeros in the bookings Totals row, and skipping this would add the
            // bookings figures into the cancellation totals.
            mTotGuestBal = 0;
            mTotCompanyBal = 0;
            mTotAccVal = 0;
            mTotConfVal = 0;
            mTotExtrasVal = 0;
            // Each written cancellation fills 20 cells in the order of the cancellations headings,
            // using mCancelledRow as its row.
            foreach(DataRow mDr in mDt.Rows)//printing out cancelled bookings data
            {
                // Only rows whose item 14, CancelReason in the SELECT order, reads as a non-empty
                // string are written. Skipped rows neither advance mCancelledRow nor add to the
                // totals, so they leave no blank line.
                if (DBUtils.SQLObjectGetString(mDr[14]) != "")
                {
                    mCol = 1;
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetId(mDr[(int)(ESdCancelResercationColumns.ReservationID)]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(mDr[(int)(ESdCancelResercationColumns.Description)]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDateTime(mDr[(int)(ESdCancelResercationColumns.DateArrival)]).ToString());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDateTime(mDr[(int)(ESdCancelResercationColumns.DateDepart)]).ToString());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(mDr[(int)(ESdCancelResercationColumns.Guest)]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetId(mDr[(int)(ESdCancelResercationColumns.Adults)]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetId(mDr[(int)(ESdCancelResercationColumns.Children)]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    // Booked By falls back to "Guest" for an empty account name, as in the
                    // bookings section.
                    mExcelView.setCellValue(mCancelledRow, mCol++, (DBUtils.SQLObjectGetString(mDr[(int)(ESdCancelResercationColumns.Account)]) != "" ? DBUtils.SQLObjectGetString(mDr[(int)(ESdCancelResercationColumns.Account)]) : "Guest"));
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.GuestBal)]));
                    mTotGuestBal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.GuestBal)]);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.Company)]));
                    mTotCompanyBal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.Company)]);
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(mDr[(int)(ESdCancelResercationColumns.Username)]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    // Columns 12 and 13 hold the cancel date and reason in this section, which
                    // pushes Business Source and Date Created to columns 15 and 16.
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDateTime(mDr[(int)(ESdCancelResercationColumns.CancelDate)]).ToString());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(mDr[(int)(ESdCancelResercationColumns.CancelReason)]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                // The status text comes from the cached ReservationStatuses list matched on
                // ReservationStatusID; an ID with no match leaves an empty Status cell.
                int resStatusID = DBUtils.SQLObjectGetId(mDr[(int)(ESdCancelResercationColumns.ReservationStatusID)]);
                SdlReservationStatusModel status = SdlCache.ReservationStatuses.FirstOrDefault(RS => RS.ReservationStatusID == resStatusID);
                mExcelView.setCellValue(mCancelledRow, mCol++, (status == null ? "" : status.Description));
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(mDr[(int)(ESdCancelResercationColumns.Name)]));//Business Source
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellFormat(mCancelledRow, mCol, "dd/MM/yyyy");
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDateTime(mDr[(int)(ESdCancelResercationColumns.DateCreated)]).ToString());
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Center);
                // The enum member named IsActive is read here as a decimal value. When it is
                // non-zero it is shown and totalled; otherwise the Accommodation value is used.
                if (DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.IsActive)]) != 0)
                {
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.IsActive)]));
                    mTotAccVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.IsActive)]);
                }
                else
                {
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.Accommodation)]));
                    mTotAccVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.Accommodation)]);
                }
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Center);
                    // Conference comes before BN in this section (columns 18 and 19), matching the
                    // cancellations headings.
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.Conference)]));
                    mTotConfVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.Conference)]);
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetId(mDr[(int)(ESdCancelResercationColumns.BN)]));
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Center);
                // Extras takes ExtrasIsActive when it is non-zero and Extras otherwise; unlike the
                // bookings section, this choice does not look at the reservation's IsActive flag.
                if (DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.ExtrasIsActive)]) != 0)
                {
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.ExtrasIsActive)]));
                    mTotExtrasVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.ExtrasIsActive)]);
                }
                else
                {
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.Extras)]));
                    mTotExtrasVal += DBUtils.SQLObjectGetDecimal(mDr[(int)(ESdCancelResercationColumns.Extras)]);
                }
                    mCancelledRow++;
                    }
                }
                // Cancellation totals use columns 9, 10, 17, 18 and 20. The three value columns
                // sit further right than in the bookings section because Date Cancelled, Reason
                // and Status are inserted before them and BN moves after Conference Value.
                mExcelView.setRowFontBold(mCancelledRow);
                mExcelView.setCellValue(mCancelledRow, 1, "Totals");
                mExcelView.setCellAlignment(mCancelledRow, 9, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mCancelledRow, 9, mTotGuestBal);
                mExcelView.setCellAlignment(mCancelledRow, 10, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mCancelledRow, 10, mTotCompanyBal);
                mExcelView.setCellAlignment(mCancelledRow, 17, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mCancelledRow, 17, mTotAccVal);
                mExcelView.setCellAlignment(mCancelledRow, 18, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mCancelledRow, 18, mTotConfVal);
                mExcelView.setCellAlignment(mCancelledRow, 20, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mCancelledRow, 20, mTotExtrasVal);
            }

        //print headers for cancelled bookings
        private void printCancelledBookingsHeaderInfo()
        {
            // Writes the "Cancellations" title on the row after mCancelledRow and the 20 headings
            // on the row after that, leaving mCancelledRow on the heading row; the caller advances
            // it once more for the first data row. Widths and formats are set by column index on
            // the same sheet the bookings headings already used, so these calls act on those same
            // columns again.
            mCol = 1;
            mCancelledRow++;
            mExcelView.setCellBordersThin(mCancelledRow, 1, Color.Black);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mCancelledRow, mCol, "Cancellations");
            mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Left);
            mCancelledRow++;

            mExcelView.addRowToColumnHeadersRange(mCancelledRow);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mCancelledRow, mCol, "Folio");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Room Description");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol, "Arrival");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol, "Departure");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Guest");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mCancelledRow, mCol, "Adults");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Right);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mCancelledRow, mCol, "Children");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Right);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Booked By");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Guest Balance");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Company Balance");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Username");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            // Date Cancelled gets a dd/MM/yyyy column format like Arrival and Departure. Date
            // Created in this section gets no column format, only the cell format written for each
            // row in the data loop.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol, "Date Cancelled");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Reason");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            // Status is filled with the description looked up from SdlCache, not the raw status
            // ID.
            mExcelView.setCellValue(mCancelledRow, mCol, "Status");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Business Source");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Date Created");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Accommodation Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Conference Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            // BN follows Conference Value here, the reverse of the bookings headings, and the data
            // loop writes the two values in this same order.
            mExcelView.setCellValue(mCancelledRow, mCol, "BN");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Right);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Extras Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Center);
        }
    }
}
