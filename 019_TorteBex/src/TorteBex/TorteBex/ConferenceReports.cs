/*
 * Builds two conference spreadsheet reports with ClosedXML and turns each one into a ReportModel.
 * FunctionsByStatus reads function bookings for a date range and one status ID through a stored
 * procedure, and it can add rows with status ID 5 from a direct query. For each booking it looks
 * up names and charges, writes one row per booking and adds a total row at the end.
 * FunctionsWithCreditBalances sums transaction amounts for each reservation, keeps the
 * reservations whose sum is negative and whose arrival is in the past, and writes them without a
 * total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using BelraBex;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using ClosedXML.Excel;
using Logging;

namespace TorteBex.Conference
{
    /// <summary>
    /// Each call to FunctionsByStatusReport resets all of the m-prefixed fields, so one instance
    /// builds only one report at a time.
    /// </summary>
    public class FunctionsByStatus
    {
        /// <summary>
        /// Holds a status ID and its name, and ToString returns the name.
        /// </summary>
        private struct ConfStatus { public int statusID; public string name; public override string ToString() { return name; } }
        private ClosedXML mExcelView;
        private int mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;
        private int mStatusID;
        private bool mInclOutOfService;

        /// <summary>
        /// Stores the filters in fields, writes the sheet through Func, and then converts the
        /// sheet. The converter gets the dates as they were passed in, not the truncated copies.
        /// </summary>
        public async Task<ReportModel> FunctionsByStatusReport(DateTime pStartDate, DateTime pEndDate, bool pInclOutOfService, int pStatus)
        {
            mInclOutOfService = pInclOutOfService;
            mStatusID = pStatus;
            // Both dates are cut to midnight, so 14:30 on a day becomes 00:00 on that day before
            // being passed to the stored procedure.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date;
            List<string> description = new List<string>();
            string header = "Functions by Status";
            description.Add("A list of functions generated for a user defined period by Status.");
            mExcelView = new ClosedXML("Functions by Status");
            mRow = 1;

            await Func(); //ClosedXML Excel

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description,
                pStartDate, pEndDate);
        }
        /// <summary>
        /// Sets up the columns, writes the header row, fills the collected tables into the sheet
        /// and then writes the total row. mRow always points at the next free row.
        /// </summary>
        private async Task Func()
        {
            decimal totAmount = 0;
            decimal chargeAmount = 0;
            String qry;
            String contact = "", guest = "";
            List<DataTable> dtList = new List<DataTable>();
            int confID = -1;

            mExcelView.setColWidth(1, 15);
            mExcelView.setColWidth(2, 10);
            mExcelView.setColWidth(3, 15);
            mExcelView.setColWidth(4, 15);
            mExcelView.setColWidth(5, 10);
            mExcelView.setColWidth(6, 20);
            mExcelView.setColWidth(7, 20);
            mExcelView.setColWidth(8, 20);
            mExcelView.setColWidth(9, 20);
            mExcelView.setColWidth(10, 20);
            mExcelView.setColWidth(11, 30);
            mExcelView.setColWidth(12, 30);
            mExcelView.setColWidth(13, 20);
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(5, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColAlignment(10, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(13, XLDrawingHorizontalAlignment.Left);

            // Row 1 is marked as the column-header range and made bold. Column 1 gets a date
            // format before any values are written into it.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColFormat(1, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, 1, "Function Date");
            mExcelView.setCellValue(mRow, 2, "Ref no.");
            mExcelView.setCellValue(mRow, 3, "Function Name");
            mExcelView.setCellValue(mRow, 4, "Function Type");
            mExcelView.setCellValue(mRow, 5, "Pax");
            mExcelView.setCellValue(mRow, 6, "Booked By Contact");
            mExcelView.setCellValue(mRow, 7, "Booked By Company");
            mExcelView.setCellValue(mRow, 8, "Co-Ordinator");
            mExcelView.setCellValue(mRow, 9, "Status");
            mExcelView.setCellValue(mRow, 10, "Value");
            mExcelView.setCellValue(mRow, 11, "Remarks");
            mExcelView.setCellValue(mRow, 12, "Venues");
            mExcelView.setColFormat(12, "@");

            mRow++;

            // This filter text goes to the stored procedure as the @WhereStr parameter. It asks
            // for active rows whose status is not 5 and equals mStatusID, so passing 5 as the
            // status gives an empty first table.
            qry = " AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND ReservationStatusID <> " + 5.ToString();
            qry += " AND ReservationStatusID=" + mStatusID.ToString();

            List<DBParam> parms = new List<DBParam>();

            DBParam p = new DBParam();
            p.Name = "@DateArrivalStart"; p.DBType = DbType.DateTime; p.Value = mStartDate; parms.Add(p);
            p = new DBParam();
            p.Name = "@DateArrivalEnd"; p.DBType = DbType.DateTime; p.Value = mEndDate; parms.Add(p);
            p = new DBParam();
            p.Name = "@WhereStr"; p.DBType = DbType.String; p.Value = qry; parms.Add(p);
            p = new DBParam();
            p.Name = "@IsCancelled"; p.DBType = DbType.Boolean; p.Value = false; parms.Add(p);

            // The first table always goes into dtList, even when it has no rows.
            DataTable dtGroup = HelperClass.GetDataSetTable(await HelperClass.GetDataSetStoredProcedure2("CMSReports", parms));
            dtList.Add(dtGroup);

            // Status 5 rows left out by the first filter are read here with an inline query. It
            // reuses the same parameter list, but the SQL only refers to the two arrival-date
            // parameters.
            if (mInclOutOfService == true)
            {
                //cancelled check
                qry = "SELECT R.DateArrival,R.Conf_ReservationID,R.Adults,R.ContactID,R.Other_AccountID,R.Responsible_UserID,R.ReservationStatusID,R.CancelReason,R.GroupName," +
                    "(SELECT Name FROM GarletorConferenceTypes WITH (NOLOCK) WHERE GarletorConferenceTypes.ConferenceTypeID = R.ConferenceTypeID),R.Remarks," +
                    "(SELECT prod.Name FROM GarletorProducts AS prod WITH (NOLOCK) WHERE prod.ProductID IN (SELECT p.ProductID FROM SdReservations AS p WITH (NOLOCK) WHERE p.IsConference =  " + DatabaseHandler.SQLBoolean(false) + " AND p.IsConfRoom =  " + DatabaseHandler.SQLBoolean(true) + " AND p.Conf_ReservationID = R.ReservationID))," +
                    "R.CancelDate " +
                    "FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationStatusID =" + 5.ToString() + " AND R.IsConfRoom = " + DatabaseHandler.SQLBoolean(true)
                    + " AND R.DateArrival >= @DateArrivalStart AND R.DateArrival <= @DateArrivalEnd";

                DataTable dtCancel = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(qry, parms));
                if (dtCancel != null)
                {
                    dtList.Add(dtCancel);
                }
            }
            // Both tables are read by column position, so the first table must follow the same
            // index layout as the second.
            foreach (DataTable dt in dtList)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // A row whose booking ID is not positive is skipped. It writes nothing and
                    // adds nothing to the total.
                    confID = DBUtils.SQLObjectGetId(dr[1]);
                    if (confID > 0)
                    {
                        contact = await SdlContact.GetNameSurname(DBUtils.SQLObjectGetId(dr[3]));
                        guest = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(dr[4]));

                        mExcelView.setCellValue(mRow, 1, DBUtils.SQLObjectGetDateTime(dr[0]).ToString());
                        mExcelView.setCellValue(mRow, 2, confID);
                        mExcelView.setCellValue(mRow, 3, DBUtils.SQLObjectGetString(dr[8]) == null ? "Unknown" : DBUtils.SQLObjectGetString(dr[8]));
                        mExcelView.setCellValue(mRow, 4, DBUtils.SQLObjectGetString(dr[9]) == null ? "Unspecified" : DBUtils.SQLObjectGetString(dr[9]));
                        // An ID of -1 in the adults column is shown as 0 pax. Any other value is
                        // converted to a 16-bit integer.
                        if (DBUtils.SQLObjectGetId(dr[2]) == -1)
                        {
                            mExcelView.setCellValue(mRow, 5, 0);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, 5, Convert.ToInt16(dr[2]));
                        }
                        mExcelView.setCellValue(mRow, 6, string.IsNullOrEmpty(contact) ? "Unknown" : contact);
                        mExcelView.setCellValue(mRow, 7, string.IsNullOrEmpty(guest) ? "<Guest>" : guest);
                        // User IDs that are zero or negative show as "Unknown" without a lookup.
                        // For status, any ID above -1 is looked up and its Description is shown.
                        mExcelView.setCellValue(mRow, 8, DBUtils.SQLObjectGetId(dr[5]) <= 0 ? "Unknown" : BelraBex.SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(dr[5])));
                        mExcelView.setCellValue(mRow, 9, DBUtils.SQLObjectGetId(dr[6]) > -1 ? SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId((dr[6]))).Description : "");

                        // Charges are calculated one booking at a time, and each amount is added
                        // to the running total used in the footer row.
                        chargeAmount = await SdhReservation.CalcChargesOnConference(confID);
                        totAmount += chargeAmount;
                        mExcelView.setCellValue(mRow, 10, chargeAmount);
                        mExcelView.setCellFormat(mRow, 10, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, 11, DBUtils.SQLObjectGetString(dr[10]));
                        mExcelView.setRowWrapText(mRow);

                        mExcelView.setColAlignment(10, XLDrawingHorizontalAlignment.Right);

                        // A leading dash on the venue list is removed before dashes and slashes
                        // are replaced. For example, "-Hall A/Hall B" becomes "Hall A and Hall B",
                        // with no stray leading " and ".
                        if (DBUtils.SQLObjectGetString(dr[11]).StartsWith("-") == true)
                        {
                            dr[11] = DBUtils.SQLObjectGetString(dr[11]).Substring(1);
                        }
                        mExcelView.setCellValue(mRow, 12, DBUtils.SQLObjectGetString(dr[11]).Replace("-", " and ").Replace("/", " and "));
                        // The venue cell is forced to text, which matches the "@" format set on
                        // column 12.
                        mExcelView.setCellFormatText(mRow, 12);

                        mRow++;
                    }
                }
            }
            // The loop leaves mRow on the row after the last booking, so the total goes directly
            // below the data, labelled in column 9 with the sum in column 10.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 9, "Total");
            mExcelView.setCellValue(mRow, 10, totAmount);
            mExcelView.setCellFormat(mRow, 10, mExcelView.getCurrencyFormat());
        }
    }

    /// <summary>
    /// Lists reservations whose transaction amounts add up to less than zero and whose arrival is
    /// before the current date.
    /// </summary>
    public class FunctionsWithCreditBalances
    {
        private ClosedXML mExcelView;
        private int mRow;
        /// <summary>
        /// This is the header column cursor. Each setCellValue call uses mCol and then moves it on,
        /// so the five headers land in columns 1 to 5.
        /// </summary>
        private int mCol;

        public async Task<ReportModel> FunctionsWithCreditBalancesReport()
        {
            List<string> description = new List<string>();
            string header = "Functions with Credit Balances";
            description.Add("This report generates a list of all functions with credit balances where the functions date is in the past.");
            mExcelView = new ClosedXML("Functions with Credit Balances");
            mRow = 1;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);
            // Each column is formatted as it is created: Folio and Function Name as text, the two
            // dates as dd/MM/yyyy, and Balance in currency format aligned right, all at font size
            // 8.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Function Name");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Start Date");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "End Date");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Balance");
            mRow++;
            try
            {
                // The inner query adds up the Amount of each reservation's transactions, counting
                // only rows that have a conference reservation and are not cancelled, and keeps
                // sums below 0.00. For example, amounts of 100 and -150 give -50, so that
                // reservation is kept. The left join adds group name and dates, and the rows are
                // sorted by arrival.
                string qry = "SELECT x.ReservationID, r.GroupName AS Grp, r.DateArrival AS Arrival, r.DateDepart AS Depart, x.Balance FROM "
                        + "(SELECT ReservationID, SUM(Amount) AS Balance FROM SdTransactions WITH (NOLOCK) WHERE Conf_ReservationID IS NOT NULL AND Amount IS NOT NULL AND Cancel_TransactionID IS NULL AND ReservationID IS NOT NULL GROUP BY ReservationID HAVING (SUM(Amount) < 0.00)) AS x LEFT JOIN "
                        + "SdReservations r WITH (NOLOCK) ON r.ReservationID = x.ReservationID ORDER BY r.DateArrival";
                List<DBParam> parms = new List<DBParam>();
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(qry.ToString(), parms));
                // The current date is read once, so every row is compared with the same moment.
                DateTime dtNow = Methods.GetCurrentDate();
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Balances that GarletorCache.IsZero treats as zero are skipped. Of the
                        // rest, only those whose arrival is before dtNow are written, one row
                        // each.
                        if (GarletorCache.IsZero(DBUtils.SQLObjectGetDecimal(dr[4])) == false)
                        {
                            DateTime dtStart = DBUtils.SQLObjectGetDateTime(dr[2]);
                            if (dtNow > dtStart)
                            {
                                mExcelView.setCellValue(mRow, 1, DBUtils.SQLObjectGetString(dr[0]));
                                mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetString(dr[1]));
                                mExcelView.setCellValue(mRow, 3, DBUtils.SQLObjectGetDateTime(dr[2]).ToString());
                                mExcelView.setCellValue(mRow, 4, DBUtils.SQLObjectGetDateTime(dr[3]).ToString());
                                mExcelView.setCellValue(mRow, 5, DBUtils.SQLObjectGetDecimal(dr[4]));
                                mRow++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is thrown again as a new Exception with the same message and the
                // original as its inner exception.
                throw new Exception(ex.Message, ex);
            }
            // The report has no user-chosen period, so the current date is given as both its start
            // and its end.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description,
                    Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

    }
}
