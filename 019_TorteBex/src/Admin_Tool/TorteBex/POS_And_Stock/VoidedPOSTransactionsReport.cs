/*
 * Builds a spreadsheet report of POS transactions that were cancelled or changed within a date
 * range and converts it into a ReportModel. The method sets up eight formatted header columns,
 * runs one SQL query over SdTransactions, and for each result row resolves the product name and
 * user names through lookups before writing one sheet row. Amounts are summed as rows are written
 * and placed on a bold total row after one blank row. The row and col fields act as the write
 * cursor and are reset to 1 at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using TorteBex.ReportConverter;


namespace TorteBex.POS_And_Stock
{
    public class VoidedPOSTransactions
    {
        //Excel Interaction
        private ClosedXML excelView;

        /// <summary>
        /// Cursor shared by the header and body steps; in the body, columns are addressed by fixed
        /// numbers 1 to 8 that must match the header order.
        /// </summary>
        private int row;
        private int col;


        public async Task<ReportModel> VoidedPOSTransactionsReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Start moves to midnight and end to 23:59:59 of its day, so both ends of the range
            // cover whole days.
            pStartDate = pStartDate.Date;

            pEndDate = pEndDate.Date;
            pEndDate = pEndDate.AddDays(1);
            pEndDate = pEndDate.AddSeconds(-1);

            //Build intial Excel Sheet
            List<string> description = new List<string>();
            string header = "Voided/Changed POS Transactions";

            description.Add("This report generates a list of stock transactions that were voided from the POS.");

            excelView = new ClosedXML("Voided/Changed POS Transactions");

            row = 1;
            col = 1;


            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);

            /////////////////////////
            // Save Cancelled Date Column
            excelView.setColWidth(col, ColumnWidth.w20);
            excelView.setColFontSize(col, ColumnFontSize.s08);
            excelView.setColFormat(col, "dd/MM/yyyy  HH:mm:ss");
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Cancel / Changed Date");
            col++;

            // Product Column
            excelView.setColWidth(col, ColumnWidth.w14);
            excelView.setColFontSize(col, ColumnFontSize.s08);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;

            // Amount Column
            excelView.setColWidth(col, ColumnWidth.w10);
            excelView.setColFontSize(col, ColumnFontSize.s08);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Amount");
            col++;

            // Cancelled User Column	
            excelView.setColWidth(col, ColumnWidth.w15);
            excelView.setColFontSize(col, ColumnFontSize.s08);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Cancelled By User");
            col++;

            // Override User Column	
            excelView.setColWidth(col, ColumnWidth.w15);
            excelView.setColFontSize(col, ColumnFontSize.s08);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Super User Override");
            col++;

            // Reason Column
            excelView.setColWidth(col, ColumnWidth.w25);
            excelView.setColFontSize(col, ColumnFontSize.s08);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Cancel Reason");
            col++;

            // Table Column
            excelView.setColWidth(col, ColumnWidth.w15);
            excelView.setColFontSize(col, ColumnFontSize.s08);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Table");
            col++;

            // Stock Loss Column
            excelView.setColWidth(col, ColumnWidth.w15);
            excelView.setColFontSize(col, ColumnFontSize.s08);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Stock Loss");
            ////////////////////////


            row++;


            //Build Body
            List<DBParam> param = new List<DBParam>();
            DBParam p;
            string lQuery;
            DataTable lVoidedPOSTransactions;

            // The body reads columns by index, so their order matters: 0 ProductID, 1 Amount, 2
            // Change_UserID, 3 ChangeReason, 4 DateChanged, 5 tab name, 6 stock-loss flag, 7
            // Override_UserID. The flag is 'N/A' when the product is none of stock item, recipe or
            // small product, otherwise 'YES' if a stock-loss row references the transaction and
            // 'NO' if not. Only rows with a cancelling transaction, a POS tab and a storage area,
            // changed in range, are returned; with no ORDER BY, row order is left to the database.
            lQuery = "SELECT ProductID ,Amount,Change_UserID ,ChangeReason ,DateChanged ,(select T.Name from sdpostabs T where T.PosTabID = SdTransactions.PosTabID),"
                   + "(SELECT CASE WHEN (SdTransactions.ProductID IN (Select ProductID from GarletorProducts WITH (NOLOCK) WHERE StockItem = " + DatabaseHandler.SQLBoolean(false) + " AND IsRecipe = " + DatabaseHandler.SQLBoolean(false) + " AND IsSmallProduct = " + DatabaseHandler.SQLBoolean(false) + ")) THEN 'N/A' ELSE CASE WHEN EXISTS (SELECT SL.TransactionID FROM GarletorStockLoss AS SL WITH (NOLOCK) WHERE SL.TransactionID=SdTransactions.TransactionID) THEN 'YES' ELSE 'NO' END END), Override_UserID "
                   + "FROM SdTransactions WITH (NOLOCK) "
                   + "WHERE Cancel_TransactionID IS NOT NULL AND POSTabID IS NOT NULL AND StorageAreaID IS NOT NULL AND DateChanged>=@StartDate AND DateChanged<=@EndDate ";

            p = new DBParam();
            p.Name = "@StartDate";
            p.DBType = DbType.DateTime;
            p.Value = pStartDate.Date;
            param.Add(p);

            p = new DBParam();
            p.Name = "@EndDate";
            p.DBType = DbType.DateTime;
            // pEndDate already holds 23:59:59 of its day; taking .Date, adding a day and
            // subtracting a second yields that same value again.
            p.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
            param.Add(p);

            lVoidedPOSTransactions = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lQuery, param));

            decimal lTotal = 0;
            // Index of the final data row; with no results it is -1, so the check inside the loop
            // never matches and only the header and a zero total are written.
            int lLastRow = lVoidedPOSTransactions.Rows.Count - 1;

            for (int i = 0; i < lVoidedPOSTransactions.Rows.Count; i++)
            {
                DataRow lRow = lVoidedPOSTransactions.Rows[i];

                SdhProductModel product = BelraBex.SdhProduct.GetProduct(DBUtils.SQLObjectGetId(lRow[0]));

                // DateChanged is written as text from DateTime.ToString, which uses the current
                // culture's format.
                excelView.setCellValue(row, 1, DBUtils.SQLObjectGetDateTime(lRow[4]).ToString());
                excelView.setCellValue(row, 2, product.Name);

                // When the final data row is reached, the currency format is applied to column 3
                // again, as it was when the header was built.
                if (i == lLastRow)
                    excelView.setColFormat(3, excelView.getCurrencyFormat());


                excelView.setCellValue(row, 3, DBUtils.SQLObjectGetDecimal(lRow[1]));  //Amount

                // A super user who cancelled gets an '(SU)' prefix and the override column is left
                // empty; otherwise the override user from column 7 is shown.
                if (SdlUser.GetUserFromUserID(DBUtils.SQLObjectGetId(lRow[2])).IsSuperUser)  //Cancelled By
                {
                    excelView.setCellValue(row, 4, "(SU) " + SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(lRow[2])));
                    excelView.setCellValue(row, 5, "");
                }
                else
                {
                    excelView.setCellValue(row, 4, SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(lRow[2])));
                    excelView.setCellValue(row, 5, SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(lRow[7])));
                }

                // ChangeReason is read with ToString, so a database NULL becomes an empty string.
                excelView.setCellValue(row, 6, lRow[3].ToString());                     //Reason
                excelView.setCellValue(row, 7, DBUtils.SQLObjectGetString(lRow[5]));    //Table
                excelView.setCellValue(row, 8, DBUtils.SQLObjectGetString(lRow[6]));    //Stock Loss


                // Every returned amount is added, so an empty result totals 0.
                lTotal += DBUtils.SQLObjectGetDecimal(lRow[1]);

                row++;
            }

            // One blank row separates the data from the bold total line.
            row++;

            excelView.setRowFontBold(row);
            excelView.setCellValue(row, 2, "Total:");
            excelView.setCellValue(row, 3, lTotal);

            //Display Report
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(excelView, header, description, pStartDate , pEndDate);
        }



    }
}
