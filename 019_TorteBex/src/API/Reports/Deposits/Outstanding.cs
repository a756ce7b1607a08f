/*
 * Builds a spreadsheet report of deposits on provisional reservations and returns it as a
 * ReportModel. OutstandingReport resets the shared row and column cursors.
 * getAllDepositsOutstanding then turns the three mode flags into a due-date window, writes the
 * header row and passes the window to getOutstandingDepositDetails. That method queries
 * reservations, writes one row per matching deposit and closes with a totals row. mExcelView, mRow
 * and mCol are shared by every step, so the header must be written before the detail rows, and
 * mCol must be back at 1 before each row starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using Infrastructure.Common.Enums;

namespace TorteBex.Deposits
{
    public class Outstanding
    {
        private ClosedXML mExcelView;
        /// <summary>
        /// Sheet cursors, both 1-based: mRow moves down one per written row, and mCol moves right
        /// one per written cell and is reset to 1 at the start of each row.
        /// </summary>
        private int mCol, mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Main report entry point
        /// </summary>
        public async Task<ReportModel> OutstandingReport(DateTime pStartDate, bool pAll, bool pOutstanding, bool pArrivingIn)
        {

            var description = new List<string>();
            var header = "Deposits Outstanding";
            description.Add("Outstanding deposits for a user defined period.");
            mExcelView = new ClosedXML("Outstanding Deposits");

            // Start at the top-left cell, so the header takes row 1 and data starts on row 2.
            mCol = 1;
            mRow = 1;
            mStartDate = pStartDate;
            await getAllDepositsOutstanding(pStartDate, pAll, pOutstanding, pArrivingIn);
            
            var extraDescription = new List<string>();
            // The month/year caption is added for every run except pAll, including pOutstanding
            // runs.
            if(!pAll)
            {
                extraDescription.Add(string.Format("Generated for {0:MM/yyyy}", mStartDate));
            }
     
            // The same start date is passed for both the period start and period end arguments of
            // the converter.
            var convertedReport = ReportConverter.Converter.ConvertFromExcel(mExcelView, header, extraDescription, description, pStartDate, pStartDate, true);
            return convertedReport;
        }
        /// <summary>
        /// Create a summary list of deposits outstanding
        /// </summary>
        private async Task getAllDepositsOutstanding(DateTime pStartDate, bool pAll, bool pOutstanding, bool pArrivingIn)
        {
            var lStartDate = mStartDate;
            var lEndDate = mEndDate;

            // The flags are checked in a fixed order, so pOutstanding wins over pAll, and pAll
            // wins over pArrivingIn, when more than one is set.
            if (pOutstanding)
            {
                // SqlDateTime.MinValue is used instead of DateTime.MinValue so the lower bound is
                // a value SQL Server's datetime type can hold.
                lStartDate = SqlDateTime.MinValue.Value;
                // Outstanding mode covers deposits due up to and including today.
                lEndDate = Methods.GetCurrentDate().Date;
            }
            else if (pAll)
            {
                lStartDate = SqlDateTime.MinValue.Value;
                lEndDate = DateTime.MaxValue;
            }
            else if (pArrivingIn)
            {
                // Work out the arrival period
                lStartDate = new DateTime(pStartDate.Year, pStartDate.Month, 1);
                // Example: a start on the 15th of a 30-day month gives day 1 as the start, and day
                // 1 plus one month minus one day, i.e. day 30, as the end.
                lEndDate = lStartDate.AddMonths(1).AddDays(-1);
            }

            // Ensure we include all day on the end date
            if (lEndDate != DateTime.MaxValue)
            {
                // Moves the end to the last second of its day, so day 30 at 00:00 becomes day 30
                // at 23:59:59. DateTime.MaxValue is skipped because adding a day to it would throw
                // ArgumentOutOfRangeException.
                lEndDate = lEndDate.Date.AddDays(1).AddSeconds(-1);
            }

            // The header is written first so the detail rows start on the row after it; mCol is
            // reset because the header leaves it past the last column.
            this.printDepositOutstandingDetailsHeader();
            mCol = 1;
            await this.getOutstandingDepositDetails(lStartDate, lEndDate, pAll, pOutstanding, pArrivingIn);
        }
        /// <summary>
        /// CLOSEDXML header for deposits Details report
        /// </summary>
        private void printDepositOutstandingDetailsHeader()
        {
            mExcelView.setPageOrientation(true);

            // Sets an 8-point font on sheet columns 1 through 10.
            for (var i = 1; i <= 10; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }

            mCol = 1;
            // Registers the current row as the column-header row. Each block below styles one
            // column and writes its caption, with mCol++ moving to the next column.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 13);
            // Format "0" shows the folio as a whole number. Text columns below use "@", date
            // columns dd/MM/yyyy, and money columns the view's currency format.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Group Folio");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Account");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Group Name");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Due");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Deposit");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Paid");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Outstanding");

            // Leaves mRow on the first data row; mCol is left at 12 after eleven columns.
            mRow++;
        }
        /// <summary>
        /// Fill table with data rows
        /// </summary>
        private async Task getOutstandingDepositDetails(DateTime pStartDate, DateTime pEndDate, bool pAll, bool pOutstanding, bool pArrivingIn)
        {
            int reservationId, groupReservationID;
            string groupName,guestName, accountName;
            DateTime dateArrival, dateDepart, depositDate, dateCreated;
            int Agent_AccountID;
            bool isConference;
            decimal depositDue = 0;
            decimal depositPaid = 0;
            decimal totDepositAmnt = 0;
            decimal totDepositPaid = 0;

            // Ensure we include all day on the end date
            if (pEndDate != DateTime.MaxValue)
            {
                // The window end already arrives here at 23:59:59 from getAllDepositsOutstanding,
                // and repeating the step on that value gives the same second, so the value is
                // unchanged.
                pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            }

            // Account and contact table names are looked up at run time and spliced into the SQL
            // text, while every value goes in as a parameter.
            var accTblName = GarletorCache.GetSharedTableName("SdAccounts");
            var contTblName = GarletorCache.GetSharedTableName("SdContacts");

            // The OUTER APPLY sums each reservation's non-cancelled deposit transactions into
            // Paid, which is NULL when there are none. The LEFT JOINs keep reservations that have
            // no agent account or contact. Column order must match the index comments, since the
            // loop below reads the columns by position.
            var sqlCommand = @"
SELECT  r.ReservationID,                                              -- 0
        r.Group_ReservationID,                                        -- 1
        acc.Name AS AccountName,                                      -- 2
        (con.Firstname + ' ' + con.Lastname) AS Guest,                -- 3
        r.GroupName,                                                  -- 4
        r.DateArrival,                                                -- 5
        r.DateDepart,                                                 -- 6
        r.IsConference,                                               -- 7
        r.DateCreated,                                                -- 8
        r.Agent_AccountID,                                            -- 9
        dep.Paid,                                                     -- 10
        r.DepositAmount,                                              -- 11
        r.DepositDate                                                 -- 12
FROM    SdReservations r WITH (NOLOCK)
OUTER APPLY (
    SELECT  SUM(t.Amount) AS Paid
    FROM    SdTransactions t WITH (NOLOCK)
    WHERE   t.ReservationID = r.ReservationID
      AND   t.Cancel_TransactionID IS NULL
      AND   " + SdhTransaction.GetIsDepositString("t") + @"
) dep
LEFT JOIN " + accTblName  + @" acc WITH (NOLOCK) ON acc.AccountID = r.Agent_AccountID
LEFT JOIN " + contTblName + @" con WITH (NOLOCK) ON con.ContactID = r.ContactID
WHERE   r.IsActive = @SqlTrue 
  AND   r.DateArrival >= @DateArrival";

            // Only arrival-month runs cap the arrival date, and that upper bound is exclusive.
            if (pArrivingIn)
            {
                sqlCommand += " AND r.DateArrival < @DateArrivalEnd";
            }

            // The group test keeps non-group bookings, group masters with ChargeMaster set, and
            // group members without it. The last test keeps a row only when DepositAmount plus
            // Paid, with NULLs counted as 0, is above zero. For example, 200 and 150 sum to 350
            // and the row is kept, while 200 and -200 sum to 0 and the row is dropped.
            sqlCommand += @"
  AND   r.ReservationStatusID = @ReservationStatusConstsProvisional 
  AND   r.IsConfRoom = @SqlFalse 
  AND   ((r.Group_ReservationID IS NOT NULL AND r.Group_ReservationID = r.ReservationID AND r.ChargeMaster = @SqlTrue)
         OR (r.Group_ReservationID IS NULL)
         OR (r.Group_ReservationID IS NOT NULL AND r.ChargeMaster = @SqlFalse))
  AND   (ISNULL(r.DepositAmount, 0) + ISNULL(dep.Paid, 0)) > 0
ORDER BY r.ReservationID";

            var dbParamList = new List<DBParam>();
            // Outstanding and all-dates runs both list only reservations arriving from today
            // onward. The single | evaluates both flags but gives the same result as ||.
            if (pOutstanding | pAll)
            {
                dbParamList.Add(
                    new DBParam
                    {
                        Name = "@DateArrival",
                        DBType = DbType.DateTime,
                        Value = Methods.GetCurrentDate().Date
                    });
            }
            else if (pArrivingIn)
            {
                dbParamList.Add(
                    new DBParam
                    {
                        Name = "@DateArrival",
                        DBType = DbType.DateTime,
                        Value = pStartDate.Date
                    });
                // pEndDate is 23:59:59 on the month's last day, so its date plus one day is
                // midnight at the start of the next month, matching the exclusive < test.
                dbParamList.Add(
                new DBParam
                {
                    Name = "@DateArrivalEnd",
                    DBType = DbType.DateTime,
                    Value = pEndDate.Date.AddDays(1)
                });
            }

            // These parameters are added on every run: the provisional status id and the boolean
            // values used by the active, conference-room and ChargeMaster tests.
            dbParamList.Add(
                new DBParam
                {
                    Name = "@ReservationStatusConstsProvisional",
                    DBType = DbType.Int32,
                    Value = (int)ReservationStatusConsts.Provisional
                });
            dbParamList.Add(
                new DBParam
                {
                    Name = "@SqlFalse",
                    DBType = DbType.Boolean,
                    Value = SdhConstVal.SqlFalse
                });
            dbParamList.Add(
                new DBParam
                {
                    Name = "@SqlTrue",
                    DBType = DbType.Boolean,
                    Value = SdhConstVal.SqlTrue
                });

            // Runs the query and takes its result table, whose rows come ordered by ReservationID.
            var dataSet = await HelperClass.GetDataSet2(sqlCommand, dbParamList);
            var dataTable = HelperClass.GetDataSetTable(dataSet);

            foreach (DataRow dataRow in dataTable.Rows)
            {
                reservationId = DBUtils.SQLObjectGetId(dataRow[0]);
                // A -1 from the id helper is written as 0 in the Group Folio column.
                groupReservationID = DBUtils.SQLObjectGetId(dataRow[1]) == -1 ? 0 : DBUtils.SQLObjectGetId(dataRow[1]); 
                // Empty account and guest names fall back to fixed captions, and non-empty ones
                // are trimmed.
                accountName = DBUtils.SQLObjectGetString(dataRow[2])=="" ? "Guest":DBUtils.SQLObjectGetString(dataRow[2]).Trim();
                guestName = DBUtils.SQLObjectGetString(dataRow[3]) == "" ? "Unknown" : DBUtils.SQLObjectGetString(dataRow[3]).Trim();
                groupName = DBUtils.SQLObjectGetString(dataRow[4]).Trim();
                dateArrival = DBUtils.SQLObjectGetDateTime(dataRow[5]);
                dateDepart = DBUtils.SQLObjectGetDateTime(dataRow[6]);
                isConference = Convert.ToBoolean(dataRow[7]);
                dateCreated = DBUtils.SQLObjectGetDateTime(dataRow[8]);
                Agent_AccountID = DBUtils.SQLObjectGetId(dataRow[9]);
                // Paid comes from column 10 and the reservation's DepositAmount from column 11;
                // the Outstanding cell and the totals add the two.
                depositPaid = DBUtils.SQLObjectGetDecimal(dataRow[10]);
                depositDue = DBUtils.SQLObjectGetDecimal(dataRow[11]);
                depositDate = DBUtils.SQLObjectGetDateTime(dataRow[12]);
                //print data
                if (pArrivingIn || (depositDate >= pStartDate && depositDate <= pEndDate))
                {
                    // Arrival-month runs print every row the query returned. Other runs print only
                    // deposits whose due date lies inside the window; for outstanding runs, that
                    // means any due date up to 23:59:59 today.
                    mExcelView.setCellValue(mRow, mCol++, reservationId.ToString());
                    mExcelView.setCellValue(mRow, mCol++, groupReservationID.ToString());
                    mExcelView.setCellValue(mRow, mCol++, accountName);
                    mExcelView.setCellValue(mRow, mCol++, guestName);
                    mExcelView.setCellValue(mRow, mCol++, groupName);
                    // Dates go in as DateTime.ToString() text, so their form follows the current
                    // culture.
                    mExcelView.setCellValue(mRow, mCol++, dateArrival.ToString());
                    mExcelView.setCellValue(mRow, mCol++, dateDepart.ToString());
                    mExcelView.setCellValue(mRow, mCol++, depositDate.ToString());
                    mExcelView.setCellValue(mRow, mCol++, depositDue);
                    mExcelView.setCellValue(mRow, mCol++, depositPaid);
                    // Outstanding per row is deposit plus paid, the same sum the query required to
                    // be positive.
                    mExcelView.setCellValue(mRow, mCol++, depositDue + depositPaid);
                    //flag due deposits
                    if (depositDate <= Methods.GetCurrentDate())
                    {
                        // A due date at or before the current date turns the whole row red.
                        mExcelView.setRowFontColor(mRow, Color.Red);
                    }
                    //set report totals
                    totDepositAmnt += depositDue;
                    // Totals grow only for printed rows, so rows skipped by the date test do not
                    // count.
                    totDepositPaid += depositPaid;
                    mRow++;
                    // mCol returns to 1 so the next row, or the totals row, starts in column 1.
                    mCol = 1;
                }
            }
            // The totals row sits directly under the last data row, or on row 2 when no row was
            // printed. Columns 2 to 8 are written blank so the sums land under Deposit, Paid and
            // Outstanding.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Totals");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, totDepositAmnt);
            mExcelView.setCellValue(mRow, mCol++, totDepositPaid);
            // The Outstanding total is the sum of the two totals above, which equals the sum of
            // the printed Outstanding cells.
            mExcelView.setCellValue(mRow, mCol++, (totDepositAmnt + totDepositPaid));

        }
    }
}
