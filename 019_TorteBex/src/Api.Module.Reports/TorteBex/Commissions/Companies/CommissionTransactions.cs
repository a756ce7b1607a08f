/*
 * Builds a spreadsheet of commission-type transactions whose capture date or effective date falls
 * within a chosen range, and converts it into a ReportModel. Two extra columns split each amount
 * into written off or paid. CommissionTransactionsReport stores the range and the filter choice in
 * fields. printCommDetails then builds the where clause and prints the header, and calls
 * getCommDetails to write one row per record while summing four totals. It ends with
 * printCommTotals or a no-values message. All methods share the mRow and mCol cursors and the
 * total fields, so they must run in that order.
 */
using Enums = Infrastructure.Common.Enums;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
// using TorteBex.Reports;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Companies
{
    /// <summary>
    /// This report will display all commission transactions between a specified date range. All entities that are companies will be shown
    /// </summary>
    public class CommissionTransactions
    {
        /// <summary>
        /// Row and column cursors shared across methods; each writer leaves mCol at 1 and mRow on
        /// the next free row.
        /// </summary>
        private int mCol = 1, mRow = 1;
        private ClosedXML mExcelView;

        private DateTime mStartDate, mEndDate;
        private Boolean mByEffective;
        /// <summary>
        /// Running sums of Tax, Amount, Written Off and Paid over the detail rows; getCommDetails
        /// adds to them and printCommTotals writes and then zeroes them.
        /// </summary>
        private decimal mTotalUnInvAmount, mTotalUnInvTax;
        private decimal mTotalWrittenOff, mTotalPaid;

        public async Task<ReportModel> CommissionTransactionsReport(DateTime pStartDate, DateTime pEndDate, Boolean pByEffective )
        {
            mStartDate = pStartDate;            
            // Moves the end to the last second of its day, e.g. an end at midnight becomes
            // 23:59:59 the same day, so the whole last day is inside the inclusive range.
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            mByEffective = pByEffective;
            var description = new List<string>();
            string header = "Commission Transactions";
            description.Add("Displays all commission transactions between a date range specified.");
            description.Add("Effective date or capture date may be specified.");
            description.Add("If effective date is selected all commission transactions will be displayed if the effective date (The effective date is normally the departure date of a reservation unless manually entered or changed) falls within the date range selected.");
            description.Add("If capture date is selected all commission transactions ENTERED into the system between the date range selected will be displayed.");
            description.Add("The company that makes the booking is the entity displayed on the report.");

            mExcelView = new ClosedXML("Commission Transactions");     
            
            mCol = 1; mRow = 1;
            await printCommDetails();
            
            // The caller's original dates, not the adjusted fields, are passed as the report
            // period.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// This method sets up for the retreiving of the query and then adds any fields to the excel class
        /// </summary>
        private async Task printCommDetails()
        {
            string whereStr = "";           
                         
            whereStr += " AND SdTransactions.ExpenseTypeID = " + ((int)Enums.ExpenseTypeConsts.Commissions).ToString();
            // The flag chooses the date column: capture date (DateCreated) when false, effective
            // date when true. Both bounds are inclusive and come from the @StartDate and @EndDate
            // parameters that getCommDetails adds, so those names must match.
            if ( !mByEffective ) { whereStr += " AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate"; }
            else if (mByEffective) { whereStr += " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate"; }            

            // create header row with column names
            mRow++;
            // mRow was set to 1 and incremented just before this call, so row 1 stays empty, the
            // header lands on row 2 and data starts on row 3.
            printCommHeader();
            // retreive and format the records            
            var hasRows = await getCommDetails(mStartDate, mEndDate, whereStr);

            if (hasRows) { printCommTotals(); }
            else
            {
                // With no rows the message goes one row below the cursor, leaving a blank row
                // after the header.
                mRow++;
                mExcelView.setCellValue(mRow, 1, "No Values Returned");
            }                                           
        }

        /// <summary>
        /// This method prints the commission header rows on the page
        /// </summary>
        private void printCommHeader()
        {
            mCol = 1;            
            mExcelView.setPageOrientation(true);
            // Only columns 1 to 11 get the 8-point font and left alignment here; the money columns
            // are set to right alignment individually below.
            for(int index = 1; index <= 11; index++)
            {
                mExcelView.setColFontSize(index, 8);
                mExcelView.setColAlignment(index, XLDrawingHorizontalAlignment.Left);
            }            
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColWidth(mCol, 20);            
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Inv. Number");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat( mCol, "dd/MM/yyyy" );
            mExcelView.setCellValue(mRow, mCol++, "Inv. Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat( mCol, "dd/MM/yyyy" );
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat( mCol, "dd/MM/yyyy  HH:mm:ss" );
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat( mCol, "dd/MM/yyyy" );
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat( mCol, "dd/MM/yyyy" );
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            // Columns 10, 11, 13 and 14 hold money in currency format; printCommTotals writes to
            // these column numbers directly, so moving a header column means changing it too.
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Written Off");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat() );
            mExcelView.setCellValue(mRow, mCol++, "Paid");
            mRow++;
            mCol = 1;
        }
        
        /// <summary>
        /// This method retrieves commission transactions between the date range selected, and appends them to the Excel object
        /// </summary>
        private async Task<bool> getCommDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            decimal lAmount = 0;                        
            int rowCount = mRow;

            // The end is truncated to its day and pushed to 23:59:59 again. Because the field
            // already holds 23:59:59, an end given at midnight stays at 23:59:59 of that same day.
            pEndDate = pEndDate.Date.AddDays( 1 );
            pEndDate = pEndDate.AddSeconds( -1 );

            var paramList = new List<DBParam>();
            // The start is cut to midnight, so records from any time on the start day are
            // included.
            paramList.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date } );
            paramList.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate } );
             
            // this is the actual information retrieved
            var rows = await CommissionQuery.LoadCommissionRows(pWhereStr, paramList, "Commission Transactions");
            // Columns 0 to 11 fill the first twelve header columns by position; column 12 holds an
            // expense type id that decides the last two cells.
            foreach (DataRow commrs in rows.Rows)
            {
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(commrs[0]) == null ? string.Empty : DBUtils.SQLObjectGetString(commrs[0]).Trim()));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(commrs[1]) <= 0 ? string.Empty : Convert.ToString(DBUtils.SQLObjectGetId(commrs[1])));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId( commrs[2] ) );
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(commrs[3]) == Convert.ToDateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value) ? string.Empty : DBUtils.SQLObjectGetDateTime(commrs[3]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(commrs[4]) == Convert.ToDateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value) ? string.Empty : DBUtils.SQLObjectGetDateTime(commrs[4]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(commrs[5]) == Convert.ToDateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value) ? string.Empty : DBUtils.SQLObjectGetDateTime(commrs[5]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(commrs[6]) == Convert.ToDateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value) ? string.Empty : DBUtils.SQLObjectGetDateTime(commrs[6]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(commrs[7]) == Convert.ToDateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value) ? string.Empty : DBUtils.SQLObjectGetDateTime(commrs[7]).ToString());
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(commrs[8]) == null ? "Guest" : DBUtils.SQLObjectGetString(commrs[8]).Trim()));
                
                // set the cash total field                
                lAmount = DBUtils.SQLObjectGetDecimal(commrs[9]);
                mTotalUnInvTax += lAmount;                

                // print individual entries
                mExcelView.setCellValue(mRow, mCol++, lAmount );
                lAmount = DBUtils.SQLObjectGetDecimal( commrs[10] );                
                mTotalUnInvAmount += lAmount;

                // print individual entries                
                mExcelView.setCellValue(mRow, mCol++, lAmount );
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(commrs[11]) == null ? string.Empty : DBUtils.SQLObjectGetString(commrs[11]).Trim()));
                
                // The column 10 amount is repeated under Written Off only when column 12 equals
                // the write-off type, otherwise 0 is written; the next switch does the same for
                // Paid. Every row therefore gets both cells and stays aligned with the header.
                // E.g. an amount of 200 with the paid type shows 0 and 200 and adds 200 to
                // mTotalPaid.
                switch (DBUtils.SQLObjectGetId(commrs[12]))
                {
                    case (int)Enums.ExpenseTypeConsts.WriteOff:
                        lAmount = DBUtils.SQLObjectGetDecimal( commrs[10] );
                        mTotalWrittenOff += lAmount;
                        mExcelView.setCellValue( mRow, mCol++, lAmount );
                        break;
                    default:
                        mExcelView.setCellValue( mRow, mCol++, 0 );
                        break;
                }
                
                switch (DBUtils.SQLObjectGetId(commrs[12]))
                {
                    case (int)Enums.ExpenseTypeConsts.CommissionsPaid:
                        lAmount = DBUtils.SQLObjectGetDecimal( commrs[10] );
                        mTotalPaid += lAmount;
                        mExcelView.setCellValue( mRow, mCol++, lAmount );
                        break;
                    default:
                        mExcelView.setCellValue( mRow, mCol++, 0 );
                        break;
                }
                mRow++;
                mCol = 1;
            }
            // An unchanged row means no records were written, and printCommDetails then skips the
            // totals.
            if (rowCount == mRow) { return false; }

            return true; 
        }

        /// <summary>
        /// Writes the totals row: Tax and Amount go under columns 10 and 11, and Written Off and
        /// Paid under 13 and 14, with column 12 (User) left empty. It then zeroes the sums and
        /// moves mRow one row down.
        /// </summary>
        private void printCommTotals()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");                                    
            mCol = 10;           
            mExcelView.setCellValue( mRow, mCol++, mTotalUnInvTax );
            mExcelView.setCellValue( mRow, mCol, mTotalUnInvAmount );
            mCol = 13;           
            mExcelView.setCellValue( mRow, mCol++, mTotalWrittenOff );
            mExcelView.setCellValue( mRow, mCol, mTotalPaid );
            mTotalUnInvAmount = 0; mTotalUnInvTax = 0;
            mTotalWrittenOff = 0; mTotalPaid = 0;
            mCol = 1;
            mRow++;            
        }
    }
}
