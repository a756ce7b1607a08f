/*
 * Builds a user-activity spreadsheet for the active venue and returns it as a report model. The
 * report lists new reservations, cancelled reservations, new transactions and reversed
 * transactions in a date range, optionally limited to one employee. UserTrackingReport decides
 * which sections appear and builds an SQL filter for each one. It then calls a header printer and
 * a data method that write cells through a shared row and column cursor. Every section uses one
 * sequence: a title row, a column-header row, data rows, and a placeholder row if no data was
 * written. The finished workbook goes to Converter.ConvertFromExcel together with the description
 * text and the dates.
 */
using ClosedXML.Excel;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Keeps its whole working state in instance fields (workbook, cursor, totals, last loaded
    /// reservation), so one instance must build one report at a time. Each helper depends on the
    /// cursor position left by the previous call.
    /// </summary>
    public class UserTracking
    {
        /// <summary>
        /// Workbook wrapper for the report in progress; UserTrackingReport creates a new one on
        /// every call and every helper writes into it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor, 1-based. Each cell writer moves it one column to the right, and each
        /// finished row sets it back to 1.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Row cursor for the active sheet. Headers, data rows and CheckRow all advance it, and a
        /// new sheet resets it.
        /// </summary>
        private int mRow;
        /// <summary>
        /// First data row of the current section. CheckRow compares it with mRow to find out
        /// whether the data method wrote any row.
        /// </summary>
        private int mStartRow;
        /// <summary>
        /// Holds the reservation loaded for the latest transaction row that had a reservation ID,
        /// and the guest column reads its ContactID. It starts as a blank model for the active
        /// venue.
        /// </summary>
        private SdhReservationModel mReservation;
        /// <summary>
        /// Running sums of the Tax and Amount columns for one transaction section. Each transaction
        /// method resets them to zero and writes them on its Totals row.
        /// </summary>
        private decimal mTotalTax;
        private decimal mTotalAmount;

        /// <summary>
        /// Sections are added in a fixed order (new reservations, cancelled reservations, new
        /// transactions, reversed transactions), and each one is placed only if its flag is set. An
        /// employee ID of zero or less means all users. When every flag is false, the workbook is
        /// converted without any section content.
        /// </summary>
        public async Task<ReportModel> UserTrackingReport(DateTime pStartDate, DateTime pEndDate, int pEmployeeID, bool pNewRes, bool pNewTrans, bool pCancelledRes, bool pCancelledTrans)
        {
            // The start is truncated to midnight so the whole first day is included.
            pStartDate = pStartDate.Date;
            // Moves the end to the last second of its day, so the range includes the whole end
            // date: an end of day D at 14:30 becomes D at 23:59:59. The queries compare with <=
            // against this value.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            string selectParam = "";
            string orderByStr = "";
            // Records whether the initial sheet has been used yet. The first selected section
            // renames that sheet, and each later section adds a new one.
            bool firstPageAdded = false;
            // These lines are not written to the sheets here; they go to the converter at the end
            // together with the header.
            List<string> description = new List<string> ();
            string header = "User Tracking";
            description.Add("User Tracking");
            description.Add("This report generates a list of new reservations,new transactions,cancelled transactions and reversed transactions that were made between the user specified time period and by which user/employee it was created.");
            description.Add("The report is inclusive of the starting & ending date.");
            description.Add("User has the option to specify which lists the report should include, and these will each fall into their own excel sheet tab.");
            description.Add("The aim of this report is to keep track of which user performed specific tasks.");         
            // Used only by the transaction sections, which replace it with each reservation they
            // load.
            mReservation = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);

            // mCol and mRow start at 1, so the first section writes its title at row 1, column 1.
            mExcelView = new ClosedXML(header);
            mCol = 1;
            mRow = 1;
            if (pEmployeeID > 0)
            {
                selectParam = " AND SdReservations.UserID = " + pEmployeeID.ToString();
            }

            // The four section blocks share one pattern: pick or add a sheet, build the filter,
            // write the title, write the headers, fill the data, then call CheckRow.
            if (pNewRes)
            {
                if (firstPageAdded)
                {
                    // Every section after the first gets its own sheet tab, and the row cursor
                    // restarts for the new sheet.
                    mExcelView.addSheet("New Reservations");
                    mRow = 0;
                    mStartRow = 0;
                }
                else
                {
                    // The first section reuses the workbook's starting sheet and only renames it,
                    // so the report has no empty tab.
                    firstPageAdded = true;
                    mExcelView.setActiveSheetName("New Reservations");
                }
        
                // The filter is rebuilt from empty for each section because each section filters
                // on a different user column. A leftover clause would add conditions from another
                // section.
                selectParam = "";
                if (pEmployeeID > 0)
                {
                    selectParam = " AND SdReservations.UserID = " + pEmployeeID.ToString();
                }
                // The clause starts with " AND" because getNewReservations adds it directly after
                // its own WHERE conditions. @Date1 and @Date2 are bound there as parameters, while
                // the employee ID and the status value 5 are concatenated as integers. Rows with
                // ReservationStatusID 5 are left out.
                selectParam = selectParam + " AND SdReservations.DateCreated >= @Date1 AND SdReservations.DateCreated <= @Date2  AND SdReservations.ReservationStatusID<>" + 5.ToString() + " ";

                // Sorts by arrival date and then by the product's display sequence. The LEFT OUTER
                // JOIN to SdlProducts in the query supplies the DispSequence column.
                orderByStr = " Order By SdReservations.DateArrival,SdlProducts.DispSequence";
                mExcelView.setRowFontBold(mRow);
                // The section title is merged across columns 1 to 4 and centred in both
                // directions.
                mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, "New Reservations");
                mRow = mRow + 1;
                mExcelView.setColWidth(1, 20);
                mExcelView.setRowFontBold(mRow);
                // printResTrackingHeader writes on the current row and leaves mRow unchanged, so
                // the next line moves to the first data row.
                printResTrackingHeader();
                mRow = mRow + 1;
                mCol = 1;
                // Saved before the data call so CheckRow can tell whether any row was written.
                mStartRow = mRow;
                await getNewReservations(pStartDate, pEndDate, true, selectParam, orderByStr);
                // If the query returned nothing, a "No information to display" line is placed
                // where the first data row would have been.
                CheckRow(mStartRow, mRow);
                // Leaves a blank row after the section on this sheet.
                mRow = mRow + 1;
                mCol = 1;
            }
            // Differs from the new-reservation section in three ways: it filters by Cancel_UserID
            // and CancelDate, it passes IsActive false, and it adds a cancellation-reason column.
            if (pCancelledRes)
            {
                if (firstPageAdded)
                {
                    mExcelView.addSheet("Cancelled Reservations");
                    mRow = 1;
                    mStartRow = 1;
                }
                else
                {
                    firstPageAdded = true;
                    mExcelView.setActiveSheetName("Cancelled Reservations");
                }

                selectParam = "";
                if (pEmployeeID > 0)
                {
                    selectParam = " AND SdReservations.Cancel_UserID = " + pEmployeeID.ToString();
                }
                selectParam = selectParam + " AND SdReservations.CancelDate >= @Date1 AND SdReservations.CancelDate <= @Date2  AND SdReservations.ReservationStatusID<>" + 5.ToString() + " ";

                orderByStr = " Order By SdReservations.DateArrival,SdlProducts.DispSequence";
                mExcelView.setRowFontBold(mRow);
                mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, "Cancelled Reservations");
                mRow = mRow + 1;
                printCancResTrackingHeader();
                mRow = mRow + 1;
                mCol = 1;
                mStartRow = mRow;
                // false selects rows whose IsActive flag is off, while the new-reservation call
                // passes true.
                await getCancReservations(pStartDate, pEndDate, false, selectParam, orderByStr);
                CheckRow(mStartRow, mRow);
                mRow = mRow + 1;
                mCol = 1;
            }
            // Transaction rows are filtered by creation date inside getNewTransactions, so only
            // the optional user clause is built here.
            if (pNewTrans)
            {
                if (firstPageAdded)
                {
                    mExcelView.addSheet("New Transactions");
                    mRow = 1;
                    mStartRow = 1;
                }
                else
                {
                    firstPageAdded = true;
                    mExcelView.setActiveSheetName("New Transactions");
                }
                selectParam = "";
                if (pEmployeeID > 0)
                {
                    selectParam = " AND SdTransactions.UserID = " + pEmployeeID.ToString();
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, "New Transactions");
                mRow = mRow + 1;
                // Unlike printResTrackingHeader, printTransDetailsHeader advances mRow and resets
                // mCol itself, so no increment follows.
                printTransDetailsHeader(false);
                mStartRow = mRow;
                // Writes the rows and then a Totals line on the row after the last data row,
                // without moving mRow past it.
                await getNewTransactions(pStartDate, pEndDate, selectParam);
                CheckRow(mStartRow, mRow);
                mRow = mRow + 1;
                mCol = 1;
            }
            // Reversed transactions filter on Change_UserID, the user who changed the transaction,
            // instead of UserID.
            if (pCancelledTrans)
            {
                if (firstPageAdded)
                {
                    mExcelView.addSheet("Reversed Transactions");
                    mRow = 1;
                    mStartRow = 1;
                }
                else
                {
                    firstPageAdded = true;
                    mExcelView.setActiveSheetName("Reversed Transactions");
                }
                selectParam = "";
                if (pEmployeeID > 0)
                {
                    selectParam = " AND SdTransactions.Change_UserID = " + pEmployeeID.ToString();
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, "Reversed Transactions");
                mRow = mRow + 1;
                // true adds a Reason column as column 13.
                printTransDetailsHeader(true);
                mStartRow = mRow;
                await getCancTransactions(pStartDate, pEndDate, selectParam);
                CheckRow(mStartRow, mRow);
                mRow = mRow + 1;
                mCol = 1;
            }


            // Passes the normalised dates, so the end carries the 23:59:59 time computed above.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
        /// <summary>
        /// Writes the 12 reservation column headings starting at the current mCol, which callers
        /// set to 1. Each column gets its width, font size 8, alignment and heading. The date
        /// columns also get a display format. Afterwards mCol points one column past "User", and
        /// printCancResTrackingHeader continues from that point.
        /// </summary>
        private void printResTrackingHeader()
        {
            mExcelView.setRowFontBold(mRow);
            // Registers this row as a column-header row with the workbook wrapper.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColWidth(mCol, 5);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Folio");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Description");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            // Arrival and Departure get a day/month/year display format, matching the strings the
            // data methods write.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Arrival");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Departure");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            // Adult and child counts are centred, and the data methods also centre each count
            // cell.
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Adults");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Children");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Rate");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Booked By");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Payment Resp.");
            mCol = mCol + 1;
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "User");
            mCol = mCol + 1;
        }
        /// <summary>
        /// Runs one query for the reservations matching pWhereStr and writes one row per result in
        /// the 12-column layout of printResTrackingHeader. It starts at the current mRow, and on
        /// return mRow points to the row after the last written row. pIsActive chooses active or
        /// inactive reservations, and pOrderByStr is added after the WHERE clause.
        /// </summary>
        private async Task getNewReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr)
        {
            // Adults are read as a short, and the three child columns are read into ints so they
            // can be added together.
            short Adult;
            int Child1;
            int Child2;
            int Child3;

            mCol = 1;
            // Guest, booked-by account, payment-responsible account and user names come from
            // correlated subqueries, so a missing match gives NULL instead of dropping the
            // reservation. Contact and account table names are resolved through
            // SdlCache.GetSharedTableName. The venue ID and the IsActive literal are concatenated,
            // and pWhereStr and pOrderByStr are appended last, so pWhereStr must begin with "
            // AND". WITH (NOLOCK) reads without taking shared locks, so rows from uncommitted work
            // can appear.
            var sql = "SELECT SdReservations.ReservationID,SdReservations.ProductID," +
                "(SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".Contactid=SdReservations.ContactID) AS Guest ," +
                "SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,SdReservations.RateNameID," +
                "(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS BookedBy ," +
                "(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Agent_AccountID) AS PayResp ," +
                "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.UserID) AS UserName " +
                "FROM SdReservations WITH (NOLOCK)  LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID WHERE " +
                " SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID.ToString() + pWhereStr + pOrderByStr;
          
            // Binds the two parameter names that the caller's pWhereStr uses for the date range.
            List<DBParam> paramList = new List<DBParam>();
            DBParam param;

            param = new DBParam();
            param.Name = "@Date1";
            param.DBType = DbType.DateTime;
            param.Value = pDate1;
            paramList.Add(param);

            param = new DBParam();
            param.Name = "@Date2";
            param.DBType = DbType.DateTime;
            param.Value = pDate2;
            paramList.Add(param);
            DataSet ds = await HelperClass.GetDataSet2(sql, paramList);
            
            // The cursor sits at column 1 of the first data row. Each result advances mCol across
            // the columns and then moves to the next row.
            foreach (DataRow dbRow in HelperClass.GetDataSetTable(ds).Rows)
            {                
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetId(dbRow["ReservationID"]));
                mCol = mCol + 1;
                // Product name and description come from SdhProduct by product ID, not from the
                // joined SdlProducts columns.
                mExcelView.setCellValue(mRow, mCol, SdhProduct.GetProductName(DBUtils.SQLObjectGetId(dbRow["ProductID"])));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, SdhProduct.GetProductDescription(DBUtils.SQLObjectGetId(dbRow["ProductID"])));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dbRow["Guest"]).Trim());
                mCol = mCol + 1;
                // Dates are written as formatted strings, not DateTime values.
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(dbRow["DateArrival"]).ToString("dd/MM/yyyy"));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(dbRow["DateDepart"]).ToString("dd/MM/yyyy"));
                mCol = mCol + 1;
                // Convert.ToInt16 throws on a DBNull value, so these four columns must not be NULL
                // for any selected row.
                Adult = Convert.ToInt16(dbRow["Adults"]);
                Child1 = Convert.ToInt16(dbRow["Child1"]);
                Child2 = Convert.ToInt16(dbRow["Child2"]);
                Child3 = Convert.ToInt16(dbRow["Child3"]);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, Adult);
                mCol = mCol + 1;
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                // Children shows the sum of the three child columns. For example, Child1 1, Child2
                // 2 and Child3 0 give 3.
                mExcelView.setCellValue(mRow, mCol,Child1+ Child2 +Child3);
                mCol = mCol + 1;
                // Rate names come from the cache through getRateName, not from the query.
                mExcelView.setCellValue(mRow, mCol, getRateName(DBUtils.SQLObjectGetId(dbRow["RateNameID"])));
                mCol = mCol + 1;
                // An empty booked-by name shows as "Guest". The payment-responsible column on the
                // next line follows the same rule.
                mExcelView.setCellValue(mRow, mCol, (DBUtils.SQLObjectGetString(dbRow["BookedBy"]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dbRow["BookedBy"]).Trim()));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, (DBUtils.SQLObjectGetString(dbRow["PayResp"]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dbRow["PayResp"]).Trim()));
                mCol = mCol + 1;
                // Names the user who created the reservation, taken from SdReservations.UserID.
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dbRow["UserName"]).Trim());
                mCol = mCol + 1;
                // Moves to the start of the next row so the following result, or CheckRow, writes
                // below this one.
                mRow = mRow + 1;
                mCol = 1;
            }
        }
        /// <summary>
        /// Compares the cursor with the section's starting row. Only when they are equal, meaning
        /// nothing was written, does it put the placeholder in column 1 and move down one row. For
        /// example, with a start of 3 and a current row of 3, row 3 gets the text and mRow becomes
        /// 4.
        /// </summary>
        private void CheckRow(int pStartRow, int pCurrentRow)
        {
            if (pStartRow == pCurrentRow)
            {
                mExcelView.setCellValue(pCurrentRow, 1, "No information to display");
                mRow = mRow + 1;
            }
        }
        /// <summary>
        /// Any ID of zero or less, and any ID not found in the cache, returns "Unspecified".
        /// </summary>
        private string getRateName(int pRateNameID)
        {
            if (pRateNameID <= 0)
            {
                return "Unspecified";
            }

            // Scans SdlCache.RateNames in order and returns the name of the first entry with a
            // matching ID.
            foreach (SdhRateNameModel mDbRow in SdlCache.RateNames)
            {
                if (mDbRow.RateNameID == pRateNameID)
                {
                    return mDbRow.Name;
                }
            }

            return "Unspecified";
        }

        /// <summary>
        /// Writes the 12 reservation headings first and then, at the column that call leaves in
        /// mCol, adds "Cancelation Reason" as column 13.
        /// </summary>
        private void printCancResTrackingHeader()
        {
            printResTrackingHeader();
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Cancelation Reason");
            mCol = mCol + 1;
        }
        /// <summary>
        /// Follows the same steps and cell layout as getNewReservations. It differs only in that
        /// the user name is taken from Cancel_UserID and the CancelReason text is added as column
        /// 13.
        /// </summary>
        private async Task getCancReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr)
        {
            short Adult;
            int Child1;
            int Child2;
            int Child3;

            mCol = 1;
            // The query matches the new-reservation query except that the user subquery joins on
            // Cancel_UserID and CancelReason is selected.
            var sql = "SELECT SdReservations.ReservationID,SdReservations.ProductID," +
                "(SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".Contactid=SdReservations.ContactID) AS Guest ," +
                "SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,SdReservations.RateNameID," +
                "(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS BookedBy ," +
                "(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Agent_AccountID) AS PayResp ," +
                "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) AS UserName,SdReservations.CancelReason " +
                "FROM SdReservations WITH (NOLOCK)  LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID WHERE " +
                " SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID.ToString() + pWhereStr + pOrderByStr;

            List<DBParam> paramList = new List<DBParam>();
            DBParam param;

            param = new DBParam();
            param.Name = "@Date1";
            param.DBType = DbType.DateTime;
            param.Value = pDate1;
            paramList.Add(param);

            param = new DBParam();
            param.Name = "@Date2";
            param.DBType = DbType.DateTime;
            param.Value = pDate2;
            paramList.Add(param);
            DataSet ds = await HelperClass.GetDataSet2(sql, paramList);

            foreach (DataRow dbRow in HelperClass.GetDataSetTable(ds).Rows)
            {
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetId(dbRow["ReservationID"]));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, SdhProduct.GetProductName(DBUtils.SQLObjectGetId(dbRow["ProductID"])));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, SdhProduct.GetProductDescription(DBUtils.SQLObjectGetId(dbRow["ProductID"])));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dbRow["Guest"]).Trim());
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(dbRow["DateArrival"]).ToString("dd/MM/yyyy"));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(dbRow["DateDepart"]).ToString("dd/MM/yyyy"));
                mCol = mCol + 1;
                Adult = Convert.ToInt16(dbRow["Adults"]);
                Child1 = Convert.ToInt16(dbRow["Child1"]);
                Child2 = Convert.ToInt16(dbRow["Child2"]);
                Child3 = Convert.ToInt16(dbRow["Child3"]);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, Adult);
                mCol = mCol + 1;
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, Child1 + Child2 + Child3);
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, getRateName(DBUtils.SQLObjectGetId(dbRow["RateNameID"])));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, (DBUtils.SQLObjectGetString(dbRow["BookedBy"]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dbRow["BookedBy"]).Trim()));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, (DBUtils.SQLObjectGetString(dbRow["PayResp"]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dbRow["PayResp"]).Trim()));
                mCol = mCol + 1;
                // Names the user who cancelled the reservation, not the one who created it.
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dbRow["UserName"]).Trim());
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dbRow["CancelReason"]).Trim());
                mCol = mCol + 1;
                mRow = mRow + 1;
                mCol = 1;
            }
        }

        /// <summary>
        /// Lays out the transaction header row at mRow: Folio, Effective, Capture, Arrival,
        /// Departure, Name, Transaction Desc, Tax, Amount, Account, Guest and User. Reason is added
        /// as column 13 when pIsReversed is true. On return, the cursor is at column 1 of the first
        /// data row. The data methods write into these same positions, and their Totals rows use
        /// columns 8 and 9.
        /// </summary>
        private void printTransDetailsHeader(bool pIsReversed)
        {
            // Applies font size 8 to columns 1 through 11 before the headings are written.
            for (int mI = 1; mI <= 11; mI++)
            {
                mExcelView.setColFontSize(mI, 8);
            }

            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 8);
            // Format "0" shows the folio as a whole number.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol, "Folio");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Effective");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setCellValue(mRow, mCol, "Capture");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Arrival");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Departure");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 10);
            // "@" is the Excel text format, so names and descriptions are shown as written, not
            // interpreted as numbers or dates.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "Name");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "Transaction Desc");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // Tax and Amount are right-aligned and use the workbook's currency format, which the
            // decimal values written by the data methods take on.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Tax");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "Account");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mCol = mCol + 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "User");
            mCol = mCol + 1;
            if (pIsReversed)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol, "Reason");
                mCol = mCol + 1;
            }

            // Moves the cursor to the first data row, which callers then store as mStartRow.
            mRow = mRow + 1;
            mCol = 1;

        }
        /// <summary>
        /// Writes one row per transaction created in the range that has no Cancel_TransactionID,
        /// adding up the Tax1 and Amount columns as it goes. It then writes a bold Totals row and
        /// leaves mRow on that row. For each row it may load the reservation and look up the
        /// account name and contact name separately, so every row can cost extra awaited calls.
        /// </summary>
        private async Task getNewTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            // Totals are reset here so the figures of one section do not carry into the next.
            mTotalTax = 0;
            mTotalAmount = 0;
            // Columns are read by position below (0 ReservationID to 9 UserName), so the SELECT
            // order must stay in step with those indexes. pWhereStr is appended after the venue
            // filter and must begin with " AND".
            var sql = "SELECT  SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.ProductID, SdTransactions.Comments, SdTransactions.AccountID, SdTransactions.IsCashSale, (SdTransactions.Tax1),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdTransactions.UserID) AS UserName " +
                 "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID WHERE " +
                "    SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + pWhereStr;

            List<DBParam> paramList = new List<DBParam>();
            DBParam param;

            param = new DBParam();
            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            param.Value = pStartDate;
            paramList.Add(param);

            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            param.Value = pEndDate;
            paramList.Add(param);

            DataSet ds = await HelperClass.GetDataSet2(sql, paramList);
            DataTable dt = HelperClass.GetDataSetTable(ds);
            int productid;
            // Cells that do not apply are left empty by moving mCol without writing, so every row
            // keeps the header's column positions.
            foreach (DataRow dbRow in dt.Rows)
            {
                // A reservation ID of zero or less means the transaction has no reservation, so
                // the Folio cell stays blank.
                if (DBUtils.SQLObjectGetId(dbRow[0]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetId(dbRow[0]));
                    mCol = mCol + 1;
                }
                else
                {
                    mCol = mCol + 1;
                }

                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(dbRow[1]).ToString("dd/MM/yyyy"));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(dbRow[2]).ToString("dd/MM/yyyy HH:mm:ss"));
                mCol = mCol + 1;
                // Only transactions with a reservation are loaded, and the arrival and departure
                // dates come from that reservation. Otherwise both columns are skipped.
                if (DBUtils.SQLObjectGetId(dbRow[0]) > 0)
                {
                    // Stores the loaded reservation in mReservation, where the guest column
                    // further down reads its ContactID.
                    mReservation = await SdhReservation.Load(DBUtils.SQLObjectGetId(dbRow[0]), null, null);
                    mExcelView.setCellValue(mRow, mCol, mReservation.DateArrival.Date.ToString("dd/MM/yyyy"));
                    mCol = mCol + 1;
                    mExcelView.setCellValue(mRow, mCol, mReservation.DateDeparture.Date.ToString("dd/MM/yyyy"));
                    mCol = mCol + 1;
                }
                else
                {
                    mCol = mCol + 1;
                    mCol = mCol + 1;
                }

                // Column 6 ("Name") shows the product name, and column 7 shows the transaction's
                // Comments.
                productid = DBUtils.SQLObjectGetId(dbRow[3]);
                mExcelView.setCellValue(mRow, mCol,SdhProduct.GetProductName(productid));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dbRow[4]).Trim());
                mCol = mCol + 1;

                // Each row's Tax1 and Amount are added to the running totals and also written to
                // columns 8 and 9. For example, rows with tax 1.50 and 2.00 give a Tax total of
                // 3.50.
                mTotalTax = mTotalTax + DBUtils.SQLObjectGetDecimal(dbRow[7]);
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(dbRow[7]));
                mCol = mCol + 1;
                mTotalAmount = mTotalAmount + DBUtils.SQLObjectGetDecimal(dbRow[8]);
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(dbRow[8]));
                mCol = mCol + 1;

                // The account name is fetched only for a positive AccountID; otherwise the Account
                // cell stays blank.
                if (DBUtils.SQLObjectGetId(dbRow[5]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol, await GarletorAccount.GetName(DBUtils.SQLObjectGetId(dbRow[5]), null, null));
                    mCol = mCol + 1;
                }
                else
                {
                    mCol = mCol + 1;
                }

                // Cash-sale rows show "Casual Sales" in the Guest column. Otherwise the column
                // shows the title and surname of the contact on mReservation.
                if (Convert.ToBoolean(dbRow[6]) == true)
                {
                    mExcelView.setCellValue(mRow, mCol, "Casual Sales");
                    mCol = mCol + 1;
                }
                else if (DBUtils.SQLObjectGetId(dbRow[0]) >= 0)
                {
                    mExcelView.setCellValue(mRow, mCol, await SdlContact.GetTitleSurname(mReservation.ContactID));
                    mCol = mCol + 1;
                }
                else
                {
                    mCol = mCol + 1;
                }

                // Column 12 names the user who created the transaction.
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dbRow[9]).Trim());
                mCol = mCol + 1;

                mRow = mRow + 1;
                mCol = 1;
            }


            // After the loop mCol is 1, so "Totals" goes in column 1 and the two sums go under the
            // Tax (8) and Amount (9) headings. mRow is not advanced, and the caller moves past
            // this row.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            mExcelView.setCellValue(mRow, 8, mTotalTax);
            mExcelView.setCellValue(mRow, 9, mTotalAmount);

        }
        /// <summary>
        /// Follows the same row layout and totals logic as getNewTransactions, but selects
        /// transactions changed in the range that have a Cancel_TransactionID. The user is taken
        /// from Change_UserID, and ChangeReason is added as column 13.
        /// </summary>
        private async Task getCancTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            mTotalTax = 0;
            mTotalAmount = 0;
            // Index 10 (ChangeReason) is added to the same positional column list, and the date
            // range applies to DateChanged, not DateCreated.
            var sql = "SELECT  SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.ProductID, SdTransactions.Comments, SdTransactions.AccountID, SdTransactions.IsCashSale, (SdTransactions.Tax1),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdTransactions.Change_UserID) AS UserName, SdTransactions.ChangeReason " +
                 "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID WHERE " +
                "    SdTransactions.DateChanged >= @StartDate AND SdTransactions.DateChanged <= @EndDate AND SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + pWhereStr;

            List<DBParam> paramList = new List<DBParam>();
            DBParam param;

            param = new DBParam();
            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            param.Value = pStartDate;
            paramList.Add(param);

            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            param.Value = pEndDate;
            paramList.Add(param);

            DataSet ds = await HelperClass.GetDataSet2(sql, paramList);

            DataTable dt = HelperClass.GetDataSetTable(ds);
            int productid;
            foreach (DataRow dbRow in dt.Rows)
            {
                if (DBUtils.SQLObjectGetId(dbRow[0]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetId(dbRow[0]));
                    mCol = mCol + 1;
                }
                else
                {
                    mCol = mCol + 1;
                }

                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(dbRow[1]).ToString("dd/MM/yyyy"));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(dbRow[2]).ToString("dd/MM/yyyy HH:mm:ss"));
                mCol = mCol + 1;
                if (DBUtils.SQLObjectGetId(dbRow[0]) > 0)
                {
                    // Loads the reservation for each linked row and keeps it in mReservation for
                    // the guest column.
                    mReservation = await SdhReservation.Load(DBUtils.SQLObjectGetId(dbRow[0]), null, null);
                    mExcelView.setCellValue(mRow, mCol,mReservation.DateArrival.Date.ToString("dd/MM/yyyy"));
                    mCol = mCol + 1;
                    mExcelView.setCellValue(mRow, mCol, mReservation.DateDeparture.Date.ToString("dd/MM/yyyy"));
                    mCol = mCol + 1;
                }
                else
                {
                    mCol = mCol + 1;
                    mCol = mCol + 1;
                }

                productid = DBUtils.SQLObjectGetId(dbRow[3]);
                mExcelView.setCellValue(mRow, mCol, SdhProduct.GetProductName(productid));
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dbRow[4]).Trim());
                mCol = mCol + 1;

                mTotalTax = mTotalTax + DBUtils.SQLObjectGetDecimal(dbRow[7]);
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(dbRow[7]));
                mCol = mCol + 1;
                mTotalAmount = mTotalAmount + DBUtils.SQLObjectGetDecimal(dbRow[8]);
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(dbRow[8]));
                mCol = mCol + 1;

                if (DBUtils.SQLObjectGetId(dbRow[5]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol, await GarletorAccount.GetName(DBUtils.SQLObjectGetId(dbRow[5]), null, null));
                    mCol = mCol + 1;
                }
                else
                {
                    mCol = mCol + 1;
                }

                // Uses the same Guest rule as the new-transaction rows: "Casual Sales" for cash
                // sales, otherwise the contact of mReservation.
                if (Convert.ToBoolean(dbRow[6]) == true)
                {
                    mExcelView.setCellValue(mRow, mCol, "Casual Sales");
                    mCol = mCol + 1;
                }
                else if (DBUtils.SQLObjectGetId(dbRow[0]) >= 0)
                {
                    mExcelView.setCellValue(mRow, mCol, await SdlContact.GetTitleSurname(mReservation.ContactID));
                    mCol = mCol + 1;
                }
                else
                {
                    mCol = mCol + 1;
                }

                // Column 12 is the user who changed the transaction, and column 13 holds the
                // change reason under the Reason heading.
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dbRow[9]).Trim());
                mCol = mCol + 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dbRow[10]).Trim());
                mCol = mCol + 1;

                mRow = mRow + 1;
                mCol = 1;
            }


            // The Totals row for reversed transactions uses the same positions as the
            // new-transaction totals, under columns 8 and 9.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            mExcelView.setCellValue(mRow, 8, mTotalTax);
            mExcelView.setCellValue(mRow, 9, mTotalAmount);

        }
    }
}
