/*
 * Builds a spreadsheet report of active reservations with ReservationStatusID 4 that carry
 * transactions not linked to an invoice, then converts it into a ReportModel.
 * UninvoicedTransactionReport creates a new sheet, resets the cursor, and awaits the query step.
 * It then hands the finished sheet, a header and three description lines to ReportConverter. The
 * query step prints the column header row, writes one row per qualifying reservation, and ends
 * with a totals row. mRow and mCol form a cursor shared by every method: each writer advances mCol
 * per cell and puts it back to 1 after a row, so the header must be printed before the data rows.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Debtors
{
    public class UninvoicedTransaction
    {
        /// <summary>
        /// Sheet for a single report run, replaced on every UninvoicedTransactionReport call; the
        /// private methods depend on that call having created it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based cursor column, stepped once per written cell.
        /// </summary>
        private int mCol;
        /// <summary>
        /// 1-based cursor row; after the header it points at the next empty data row.
        /// </summary>
        private int mRow;

        public async Task<ReportModel> UninvoicedTransactionReport() 
        {
            var description = new List<string>();
            string header = "Active-Out Uninvoiced Transactions";

            // Calling .Date before formatting drops the time of day, so the HH:mm:ss part of the
            // text always prints as zeros.
            description.Add("This report generates a list of all uninvoiced transactions on reservations that are Active - Out, starting and including on the " + (Methods.GetCurrentDate()).Date.ToString("dd / MM / yyyy   HH: mm:ss"));
            description.Add("The transactions are listed in ascending numerical order according to their folio number. ");
            description.Add("All active-out uninvoiced charges, expenses and payments transactions are displayed on the report.");

            // The cursor is reset with the new sheet, so calling the report twice on one instance
            // starts both runs at cell 1,1.
            mExcelView = new ClosedXML("Active-OutUninvoicedTransactions");
            mCol = 1;
            mRow = 1;

            // Awaited before conversion so the sheet holds every row before ReportConverter reads
            // it.
            await ActiveOutUninvoicedTransactions();

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        private async Task ActiveOutUninvoicedTransactions() 
        {
            // With false, a transaction is left out only if it has an invoice link whose
            // IsCancelled is false, so a transaction whose only links are cancelled still counts
            // as uninvoiced.
            await getActiveOutUninvoicedTransactions(4, false);
        }

        private async Task getActiveOutUninvoicedTransactions(int pReservationStatus, bool pIsCancelledInv) 
        {
            int rowCount = mRow;

            // Per-row amounts are overwritten on each loop pass, while the totals below keep
            // adding up across rows.
            decimal charges = 0;
            decimal payments = 0;
            decimal expenses = 0;

            decimal totalCharges = 0;
            decimal totalPayments = 0;
            decimal totalExpenses = 0;

            // The CTE sums each reservation's non-cancelled, uninvoiced transactions into three
            // buckets: product or levy lines as charges, payment lines that are neither refunds
            // nor refunded as payments, and expense lines as expenses. A transaction matching two
            // conditions is counted in both. The inner join drops reservations without such
            // transactions, while the left joins keep reservations lacking a product, contact or
            // agent account. The select order matters because the loop reads columns by index 0 to
            // 9.
            string strSQL =
                "WITH TransactionTotals AS ( " +
                    "SELECT " +
                        "t.ReservationID, " +
                        "SUM(CASE WHEN t.ProductID IS NOT NULL OR t.LevyID IS NOT NULL " +
                            "THEN t.Amount ELSE 0 END) AS Charges, " +
                        "SUM(CASE WHEN t.PaymentTypeID IS NOT NULL AND t.Refund_TransactionID IS NULL AND t.Refunded=" + DatabaseHandler.SQLBoolean(false) + " " +
                            "THEN t.Amount ELSE 0 END) AS Payments, " +
                        "SUM(CASE WHEN t.ExpenseTypeID IS NOT NULL " +
                            "THEN t.Amount ELSE 0 END) AS Expenses " +
                    "FROM SdTransactions t WITH (NOLOCK) " +
                    "WHERE t.VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND t.Cancel_TransactionID IS NULL " +
                      "AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) " +
                      "WHERE xi.TransactionID=t.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(pIsCancelledInv) + ") " +
                    "GROUP BY t.ReservationID) " +

                "SELECT " +
                    "res.ReservationID,p.Name,p.Description," +
                    "res.DateArrival,res.DateDepart," +
                    "ISNULL(c.Firstname,'') + ' ' + ISNULL(c.Lastname,'') AS Guest," +
                    "a.Name AS AccountName,ISNULL(tt.Charges,0),ISNULL(tt.Payments,0),ISNULL(tt.Expenses,0) " +
                "FROM SdReservations res WITH (NOLOCK) " +
                    "INNER JOIN TransactionTotals tt ON tt.ReservationID=res.ReservationID " +
                    "LEFT JOIN GarletorProducts p WITH (NOLOCK) ON p.ProductID=res.ProductID " +
                    "LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " c WITH (NOLOCK) ON c.ContactID=res.ContactID " +
                    "LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " a WITH (NOLOCK) ON a.AccountID=res.Agent_AccountID " +
                "WHERE res.ReservationStatusID=" + pReservationStatus + " AND res.IsActive=" + DatabaseHandler.SQLBoolean(true) + " " +
                    "AND res.VenueID=" + GarletorCache.ActiveVenue.VenueID;

            // The header is printed before querying and moves mRow down one, so data starts on row
            // 2.
            printActiveOutUninvoicedHeader();

            DataSet theResDS = await HelperClass.GetDataSet1(strSQL, "");
            DataTable theResDT = HelperClass.GetDataSetTable(theResDS);
            foreach (DataRow resRow in theResDT.Rows)
            {
                // Indexes 7, 8 and 9 are the three ISNULL sums, so a reservation with no amounts
                // in a bucket reads as 0 here.
                charges = DBUtils.SQLObjectGetDecimal(resRow[7]);
                payments = DBUtils.SQLObjectGetDecimal(resRow[8]);
                expenses = DBUtils.SQLObjectGetDecimal(resRow[9]);

                // A reservation is skipped unless at least one sum is positive. For example,
                // amounts 0, 0, 0 are skipped, while -20, 5, 0 are written and the -20 still goes
                // into the charges total.
                if (charges > 0m || payments > 0m || expenses > 0m) 
                {
                    totalCharges += charges;
                    totalPayments += payments;
                    // The ten cells that follow match the header's column order. A folio id of -1
                    // is written as 0, an empty guest name as "Unknown", and an empty account name
                    // as "Guest".
                    totalExpenses += expenses;
                       
                    //Folio
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(resRow[0]) == -1 ? 0 : DBUtils.SQLObjectGetId(resRow[0]));
                    //Room
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(resRow[1]).Trim());
                    //Description
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(resRow[2]).Trim());
                    //Arrival
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(resRow[3]).ToString());
                    //Departure
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(resRow[4]).ToString());
                    //Contact
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(resRow[5]) == "" ? "Unknown" : DBUtils.SQLObjectGetString(resRow[5]).Trim());
                    //Account
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(resRow[6]) == "" ? "Guest" : DBUtils.SQLObjectGetString(resRow[6]).Trim());
                    //Charges
                    mExcelView.setCellValue(mRow, mCol++, charges);
                    //Payments
                    mExcelView.setCellValue(mRow, mCol++, payments);
                    //Expenses
                    mExcelView.setCellValue(mRow, mCol++, expenses);

                    // Moving to the next row and returning to column 1 keeps the next reservation
                    // aligned with the header columns.
                    mRow++;
                    mCol = 1;
                }
            }

            if (rowCount == mRow)
            {
                mExcelView.setCellValue(mRow, mCol, "No Values Found");
            }
            else 
            {
                // The row after the last data row becomes the bold totals row.
                mExcelView.setRowFontBold(mRow);

                mExcelView.setCellValue(mRow, 1, "Totals");

                // Column 8 is Charges in the header layout, so the three totals land under
                // Charges, Payments and Expenses.
                mCol = 8;
                //Charges Total
                mExcelView.setCellValue(mRow, mCol++, totalCharges);
                //Payments Total
                mExcelView.setCellValue(mRow, mCol++, totalPayments);
                //Expenses Total
                mExcelView.setCellValue(mRow, mCol++, totalExpenses);
            }
        }

        /// <summary>
        /// Sets up the sheet and writes the bold header row at the cursor. The font size for
        /// columns 1 through 11 is set to 8. For each of the ten report columns, the width,
        /// alignment, number format and title are set in the same order the data loop writes its
        /// cells.
        /// </summary>
        private void printActiveOutUninvoicedHeader() 
        {
            mExcelView.setPageOrientation(true);
            for (int row = 1; row <= 11; row++) 
            {
                mExcelView.setColFontSize(row, 8);
            }
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);
            //Folio
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The "@" format marks the column as text.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            //Room
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Room");
            //Description
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Description");
            //Arrival
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The Arrival and Departure columns get a day/month/year date format.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            //Departure
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            //Contact
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Contact");
            //Account
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Account");
            //Charges
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The three amount columns use the currency format supplied by the sheet and are
            // right-aligned.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Charges");
            //Payments
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Payments");
            //Expenses
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Expenses");

            // Leaves the cursor on the first data row at column 1, where the data loop expects to
            // start.
            mRow++;
            mCol = 1;
        }
    }
}
