/*
 * Builds the Casual Sales spreadsheet. It lists cash-sale transactions for the active venue within
 * a date range that are tied to no reservation, no account, and no POS tab with an external
 * reservation or account. GetCasualSalesReport fixes the date bounds and creates the sheet.
 * casualSalesRep writes the header row and then runs one query per grouping: products and levies
 * first, then each payment type, then each expense type. getEffCasualSalesDetails appends each
 * query's rows followed by a bold total. All three methods share the row and column cursors mRow
 * and mCol, so each section lands below the previous one and the header must be printed first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Threading.Tasks;

// using BelraBex = Infrastructure.Common.Services.BelraBex;
using DBUtils = global::BelraBex.DBUtils;
using SdhProduct = global::BelraBex.SdhProduct;
using SdlPaymentType = global::BelraBex.SdlPaymentType;
using SdlExpenseType = global::BelraBex.SdlExpenseType;
using SdlUser = global::BelraBex.SdlUser;

#pragma warning disable CS0618
namespace TorteBex.Transactions
{
    public class CasualSales
    {
        /// <summary>
        /// mCol is reset to 1 at the start of every written row.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Next row to write; it carries over from one section to the next, so sections stack down
        /// the sheet.
        /// </summary>
        private int mRow = 1;
        private DateTime mStartDate;
        private DateTime mEndDate;
        ClosedXML mExcelView;

        /// <summary>
        /// Running sum of Amount for the current section only. It is reset at the start of each
        /// getEffCasualSalesDetails call and written to that section's total row.
        /// </summary>
        private decimal mTotalAmount;

        public async Task<ReportModel> GetCasualSalesReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            // Makes the end bound include the whole last day: an end date of day D at any time
            // becomes D 23:59:59.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1); // one second before midnight
            
            mExcelView = new ClosedXML("Casual Sales");
            List<string> description = new List<string> { "This report generates a list of all recorded Casual Sales (Cash Sales), that do not appear on a reservation or on any accounts.", "The effective date of the Casual Sale must fall between the user specified time period.", "Included are the dates of the sales, the product sold, the transaction description, amounts and the user." };

            // Must complete before conversion, because it fills the mExcelView that the converter
            // reads.
            await casualSalesRep();

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Casual Sales", description, pStartDate, pEndDate);
        }

        private async Task casualSalesRep()
        {
            string whereStr = "";
            string selectStr = "";
            printCasualSalesHeader();

            // Product section: a single query over transactions that carry a product or a levy,
            // sorted by product ID. The ORDER BY can ride on the WHERE text because pWhereStr is
            // placed at the very end of the SQL.
            if (BelraBex.SdlCache.Products != null)
            {
                selectStr = " T.ProductID, ";
                whereStr = " AND (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL) "; // Exclude transactions with a null ProductID value, but include levy transactions (with a null ProductID)
                whereStr = whereStr + " ORDER BY T.ProductID";
                await getEffCasualSalesDetails(mStartDate, mEndDate, selectStr, whereStr, TypeSelectionConsts.ProductType);
            }

            if (BelraBex.SdlCache.PaymentTypes != null)
            {
                selectStr = " T.PaymentTypeID, ";
                // One section with its own total per payment type, limited to rows that have no
                // product ID.
                foreach (var pPaymentType in BelraBex.SdlCache.PaymentTypes)
                {

                    whereStr = " AND T.PaymentTypeID = " + pPaymentType.PaymentTypeID + " AND T.ProductID IS NULL ";
                    await getEffCasualSalesDetails(mStartDate, mEndDate, selectStr, whereStr, TypeSelectionConsts.PaymentType);
                }
            }

            if (BelraBex.SdlCache.ExpenseTypes != null)
            {
                selectStr = " T.ExpenseTypeID, ";
                foreach (var pExpensesTypes in BelraBex.SdlCache.ExpenseTypes)
                {
                    // Expense type IDs 27, 28 and 29 get no section; every other expense type is
                    // queried the same way as the payment types.
                    switch (pExpensesTypes.ExpenseTypeID)
                    {
                        case 27:
                        case 28:
                        case 29:
                            break;

                        default:
                            whereStr = " AND T.ExpenseTypeID = " + pExpensesTypes.ExpenseTypeID + " AND T.ProductID IS NULL ";
                            await getEffCasualSalesDetails(mStartDate, mEndDate, selectStr, whereStr, TypeSelectionConsts.ExpenseType);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the bold header row at mRow and sets width, number format and alignment for the
        /// seven columns. Afterwards mRow points at the first data row and mCol is back at 1.
        /// </summary>
        private void printCasualSalesHeader()
        {
            for (int i = 1; i <= 6; i++)
            {
                mExcelView.setColFontSize((i), 8);
            }

            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColWidth(mCol, 15);
            // "@" is the Excel text format, so names and descriptions are stored as typed instead
            // of being read as numbers or dates.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");

            mExcelView.setColWidth(mCol, 35);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Invoice Number");

            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Runs one query and appends its rows from the current mRow. pSelectStr inserts the
        /// grouping column as the third selected column (row[2]), pWhereStr adds the section
        /// filter, and pTypeSelection picks the lookup that turns that ID into a name.
        /// </summary>
        private async Task getEffCasualSalesDetails(DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr, TypeSelectionConsts pTypeSelection) 
        {
            int recCount = 0;

            //set End date to one second before midnight so all data is taken into account
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            try
            {
                // The invoice subquery yields at most one non-cancelled invoice ID per
                // transaction, which becomes row[6]. The two POS tab subqueries drop sales whose
                // tab is linked to an external reservation or account; a transaction with no tab
                // gets NULL from both and is kept.
                string strSql = "SELECT  T.DateEffective, T.DateCreated," + pSelectStr + " T.Comments, T.Amount, T.UserID, " +
                                "(SELECT TOP 1 I.InvoiceID FROM SxInvoiceTransaction I WITH (NOLOCK) WHERE I.TransactionID = T.TransactionID AND I.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") " +
                                "FROM SdTransactions T WITH (NOLOCK) WHERE T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate AND T.Cancel_TransactionID IS NULL" +
                                " AND T.VenueID=" + BelraBex.SdlCache.ActiveVenue.VenueID +
                                " AND T.IsCashSale = "+ DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                                " AND (T.ReservationID IS NULL AND T.AccountID IS NULL)" +
                                " AND ((SELECT P.ExternalReservationID FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID = T.POSTabID) IS NULL)" +
                                " AND ((SELECT P.ExternalAccountID FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID = T.POSTabID) IS NULL) " + pWhereStr;


                // Only the two dates are bound as parameters; the venue ID and the section filter
                // values are concatenated into the SQL text.
                List<DBParam> sqlParameterValues = new List<DBParam>();
                DBParam sqlParameter = new DBParam();

                sqlParameter.Name = "@StartDate";
                sqlParameter.DBType = DbType.DateTime;
                sqlParameter.Value = pStartDate;
                sqlParameterValues.Add(sqlParameter);

                sqlParameter = new DBParam();
                sqlParameter.Name = "@EndDate";
                sqlParameter.DBType = DbType.DateTime;
                sqlParameter.Value = pEndDate;
                sqlParameterValues.Add(sqlParameter);

                DataTable casualSalesTransTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(strSql, sqlParameterValues));

                mTotalAmount = 0;
                recCount = 0;
                mCol = 1;

                foreach (DataRow row in casualSalesTransTable.Rows)
                {

                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(row[0]).ToString());
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(row[1]).ToString());
                    mCol++;

                    // For the three values casualSalesRep passes, exactly one of these branches
                    // runs. That puts the product, payment type or expense type name in column 3
                    // and keeps the later columns in place.
                    if (pTypeSelection == TypeSelectionConsts.ProductType)
                    {
                        mExcelView.setCellValue(mRow, mCol, SdhProduct.GetProductName((BelraBex.DBUtils.SQLObjectGetId(row[2]))));
                        mCol++;
                    }

                    if (pTypeSelection == TypeSelectionConsts.PaymentType)
                    {

                        mExcelView.setCellValue(mRow, mCol, SdlPaymentType.GetPaymentTypeDescription(BelraBex.DBUtils.SQLObjectGetId(row[2])));
                        mCol++;
                    }

                    if (pTypeSelection == TypeSelectionConsts.ExpenseType)
                    {
                        mExcelView.setCellValue(mRow, mCol, SdlExpenseType.GetExpenseTypeDescription(BelraBex.DBUtils.SQLObjectGetId(row[2])));
                        mCol++;
                    }

                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(row[3]).Trim());
                    mCol++;

                    // The amount is added to the section total and written as a decimal, so the
                    // column's currency format applies.
                    mTotalAmount = mTotalAmount + BelraBex.DBUtils.SQLObjectGetDecimal(row[4]);
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDecimal(row[4]));
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, SdlUser.GetUserFirstLastName(BelraBex.DBUtils.SQLObjectGetId(row[5])));
                    mCol++;

                    // Invoice Number column:
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(row[6]).Trim());


                    mRow++;
                    mCol = 1;
                    recCount++;
                }

                // An empty result writes nothing, not even a total or a blank row, so a section
                // without data leaves no trace on the sheet.
                if (recCount > 0)
                {
                    // The "Total" label goes right-aligned in column 4 next to the amount in
                    // column 5. The two row increments below leave one blank row before the next
                    // section.
                    mCol = 4;
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol, "Total");
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, mTotalAmount);
                    mCol++;

                    mExcelView.setRowFontBold(mRow);
                    mRow++;
                    mRow++;
                }

            }
            catch (Exception Ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // exception.
                throw new Exception(Ex.Message, Ex);
            }
        }
    }
}

#pragma warning restore CS0618
