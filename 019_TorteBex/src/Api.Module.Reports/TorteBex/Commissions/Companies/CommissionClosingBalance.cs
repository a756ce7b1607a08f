/*
 * Builds a spreadsheet report of commission transactions whose expense type is commissions paid or
 * write-off and that are flagged as paid, then converts it into a ReportModel.
 * GetCommissionsPaidReport creates the sheet and writes the header row. It then writes one row per
 * loaded record and ends with a totals row or a no-values message. The methods share the mRow and
 * mCol cursors: each step leaves them at column 1 of the next free row, so the header must be
 * printed before the details. They also share the tax and amount sums, which getCommDetails
 * accumulates and printCommTotals writes and then clears.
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
    /// This report returns all commission transactions that have been paid or written off
    /// </summary>
    public class CommissionsPaid
    {
        /// <summary>
        /// Row and column cursors shared by all methods; each writer starts at mRow and leaves it
        /// on the next empty row, so the order of calls decides where every block lands.
        /// </summary>
        private int mRow = 1;
        private int mCol = 1;
        private ClosedXML mExcelView;        
        /// <summary>
        /// Running sums of the Tax and Amount columns over all detail rows; getCommDetails adds to
        /// them and printCommTotals zeroes them after writing.
        /// </summary>
        private decimal mTotalUnInvAmount, mTotalUnInvTax;

        public async Task<ReportModel> GetCommissionsPaidReport()
        {
            mExcelView = new ClosedXML( "Commissions Paid or Written Off" );
            var description = new List<string>()
           {
                "This report displays all paid or written off commission transactions up until the " + Methods.GetCurrentDate().Date.ToString( "dd/MM/yyyy" ),
                "The company that was owed the commission and invoiced you for the amount, has been paid by you using the commission management system in Lordalia.",
                "Total Commission paid off can be viewed on the report, as well as the amounts paid to each company and the guest details."
           };

            mCol = 1;
            // The filter begins with AND, so it extends whatever condition it is appended to. The
            // parentheses make the paid flag apply to both expense types, so a write-off not
            // flagged as paid is excluded. Values are written into the text directly, which is why
            // the parameter list stays empty.
            string whereStr = " AND (SdTransactions.ExpenseTypeID = " + ((int)Enums.ExpenseTypeConsts.CommissionsPaid).ToString()             
                +  " OR SdTransactions.ExpenseTypeID = " + ((int)Enums.ExpenseTypeConsts.WriteOff).ToString() + ")"
                + " AND SdTransactions.CommissionPaid = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);

            var paramList = new List<DBParam>();           

            // create header row with column names        
            printCommHeader();
            // retreive  the records            
            var hasRows = await getCommDetails(whereStr, paramList);
                     
            // getCommDetails returns false when it wrote no rows; the message then goes in column
            // 1 of the row right after the header, and no totals row is written.
            if (hasRows) { printCommTotals(); } else { mExcelView.setCellValue(mRow, 1, "No Values Returned"); }

            // The current date is passed as both the start and the end of the report period,
            // matching the description of everything up until today.
            return Converter.ConvertFromExcel(mExcelView, "Commissions Paid or Written Off", description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// this method prints the commission totals at the end of the read
        /// </summary>
        private void printCommTotals()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");                                    
            // Columns 10 and 11 are Tax and Amount in the header, so the totals sit under them;
            // e.g. detail rows with tax 15 and 30 and amounts 115 and 230 give totals 45 and 345.
            mCol = 10;                               
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue( mRow, mCol++, mTotalUnInvTax );
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The mRow++ inside this call moves past the totals row, and the increment below
            // leaves one blank row after it.
            mExcelView.setCellValue( mRow++, mCol, mTotalUnInvAmount );
            mTotalUnInvAmount = 0;
            mTotalUnInvTax = 0;
            mCol = 1;
            mRow++;
        }

        /// <summary>
        /// This method addes a header to the commissions page.
        /// </summary>
        private void printCommHeader()
        {            
            mCol = 1;            
            mExcelView.setPageOrientation(true);
            // Sets an 8-point font and left alignment for columns 1 to 11; Tax and Amount are
            // switched to right alignment further down.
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
            mExcelView.setCellValue( mRow, mCol++, "Inv. Number" );

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue( mRow, mCol++, "Folio" );

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat( mCol, "dd/MM/yyyy" );
            mExcelView.setCellValue( mRow, mCol++, "Inv. Date" );

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat( mCol, "dd/MM/yyyy" );
            mExcelView.setCellValue( mRow, mCol++, "Effective Date" );

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat( mCol, "dd/MM/yyyy  HH:mm:ss" );
            mExcelView.setCellValue( mRow, mCol++, "Capture Date" );

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat( mCol, "dd/MM/yyyy" );
            mExcelView.setCellValue( mRow, mCol++, "Arrival" );

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat( mCol, "dd/MM/yyyy" );
            mExcelView.setCellValue( mRow, mCol++, "Departure" );

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue( mRow, mCol++, "Guest" );

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);            
            // Tax and Amount use the wrapper's currency format; their column numbers 10 and 11 are
            // hard-coded again in printCommTotals, so moving a header column means updating both
            // places.
            mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue( mRow, mCol++, "Tax" );

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue( mRow, mCol++, "Amount" );

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setCellValue( mRow, mCol++, "User" );
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// retreives commissions and prints them to the report
        /// </summary>
        /// <param name="pWhereStr"></param>
        /// <param name="pParameters"></param>
        /// <returns></returns>
        private async Task<bool> getCommDetails(string pWhereStr, List<DBParam> pParameters)
        {
            decimal lAmount = 0;                        
            // Snapshot of the starting row; if the loop writes nothing, mRow is unchanged and the
            // method returns false.
            int rowCount = mRow;

            // this is the actual information retrieved
            var rows = await CommissionQuery.LoadCommissionRows(pWhereStr, pParameters, "Commissions Paid or Written Off");
            // Each record fills columns 1 to 12 by position in header order: 0 company, 1 invoice
            // number, 2 folio, 3 to 7 the five dates, 8 guest, 9 tax, 10 amount, 11 user.
            foreach (DataRow commrs in rows.Rows)
            {
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(commrs[0]) == null ? string.Empty : DBUtils.SQLObjectGetString(commrs[0]).Trim()));
                // An invoice number of zero or below is shown as a blank cell rather than as 0.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(commrs[1]) <= 0 ? string.Empty : Convert.ToString(DBUtils.SQLObjectGetId(commrs[1])));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId( commrs[2] ) );
                // A date equal to the SQL Server minimum datetime is treated as no date and left
                // blank; any other date is written as its ToString() text.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(commrs[3]) == Convert.ToDateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value) ? string.Empty : DBUtils.SQLObjectGetDateTime(commrs[3]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(commrs[4]) == Convert.ToDateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value) ? string.Empty : DBUtils.SQLObjectGetDateTime(commrs[4]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(commrs[5]) == Convert.ToDateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value) ? string.Empty : DBUtils.SQLObjectGetDateTime(commrs[5]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(commrs[6]) == Convert.ToDateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value) ? string.Empty : DBUtils.SQLObjectGetDateTime(commrs[6]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(commrs[7]) == Convert.ToDateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value) ? string.Empty : DBUtils.SQLObjectGetDateTime(commrs[7]).ToString());
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(commrs[8]) == null ? "Guest" : DBUtils.SQLObjectGetString(commrs[8]).Trim()));
                
                // set the cash total field                
                lAmount = DBUtils.SQLObjectGetDecimal(commrs[9]);
                // Tax is added to the total before its cell is written, so every printed tax value
                // is counted in the totals row.
                mTotalUnInvTax += lAmount;                

                // print individual entries
                mExcelView.setCellValue(mRow, mCol++, lAmount );
                lAmount = DBUtils.SQLObjectGetDecimal( commrs[10] );                
                mTotalUnInvAmount += lAmount;

                // print individual entries                
                mExcelView.setCellValue(mRow, mCol++, lAmount );
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(commrs[11]) == null ? string.Empty : DBUtils.SQLObjectGetString(commrs[11]).Trim()));

                mRow++;
                mCol = 1;
            }
            if (rowCount == mRow) { return false; }

            return true;            
        }
    }
}
