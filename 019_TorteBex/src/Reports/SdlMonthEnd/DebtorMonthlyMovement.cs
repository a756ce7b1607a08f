/*
 * Builds a "Debtors Monthly Movement" worksheet for one month-end and returns it as a ReportModel.
 * GetMonthEndMovementReport reads the month-end date and opening balance, then writes the
 * opening-balance row and the column headers. getDebtorsMovement then runs the grouped query built
 * by getMovementSQL and writes one row per reservation/account group, plus a red row when that
 * group has reversals. It ends with a totals row and a carried-forward row. All writers share the
 * mExcelView sheet and the mRow cursor, so the calls must run in the order
 * GetMonthEndMovementReport makes them.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
// using ReservationsReports;
// using TorteBex.Constants;
using BelraBex;
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using static System.String;

namespace TorteBex.Month_End
{
    public class DebtorMonthlyMovement
    {
        /// <summary>
        /// One-based row cursor shared by every writer. getDebtorsMovement advances it before
        /// writing each row, so between rows it points at the last row written.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Sheet wrapper that every method writes into. GetMonthEndMovementReport creates it before
        /// any write.
        /// </summary>
        private ClosedXML mExcelView;
        
        /// <summary>
        /// Row 1 holds the opening balance and row 2 the column headers. Data rows start at row 3,
        /// followed by a blank row, the totals row and the carried-forward row.
        /// </summary>
        public async Task<ReportModel> GetMonthEndMovementReport(int pMonthEndID)
        {
            mExcelView = new ClosedXML("Debtors Monthly Movement");

            decimal openingBalance = 0;
            // The month-end date feeds the sub-header, the @DateChanged query parameter and the
            // SdlPastelExport that supplies the transaction classification filters.
            DateTime monthEndDate = await getMonthEndDate(pMonthEndID);
            List<string> description = new List<string>
            {
                "This report will generate a list of all the debtor accounts after completing a Month-end.",
                "User is given the option of which Month-end to use to generate the report.",
                "The report shows any payments, expenses or reversals that were made by a debtor account in the chosen Month-end.",
                "An opening balance is given for the chosen month as well as the total debtors amount that will be carried forward to the next month and a total movement amount of debtors within the selected month."
            };

            List<string> subHeaders = new List<string>
            {
                Format("Debtors Monthly Movement for Month-end ({0} - {1:MMMM yyyy})", pMonthEndID, monthEndDate)
            };

            openingBalance = await getOpeningBalance(pMonthEndID);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Open Balance");
            // The opening balance is written as a two-decimal string rather than a number. The
            // post-increment leaves mRow at 2, so the headers go on the next row.
            mExcelView.setCellValue(mRow++, 2, openingBalance.ToString("0.00"));

            // Widths for the 14 columns, in the same order as the headers written below.
            mExcelView.setColWidth(1, 12);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColWidth(3, 15);
            mExcelView.setColWidth(4, 15);
            mExcelView.setColWidth(5, 12);
            mExcelView.setColWidth(6, 12);
            mExcelView.setColWidth(7, 12);
            mExcelView.setColWidth(8, 20);
            mExcelView.setColWidth(9, 15);
            mExcelView.setColWidth(10, 12);
            mExcelView.setColWidth(11, 12);
            mExcelView.setColWidth(12, 12);
            mExcelView.setColWidth(13, 12);
            mExcelView.setColWidth(14, 12);

            // Columns 9 to 14 hold the monetary values, so they are right-aligned.
            mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(10, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(11, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(12, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(13, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(14, XLDrawingHorizontalAlignment.Right);

            //summary header
            mExcelView.addRowToColumnHeadersRange(mRow);
            // This header row is bold, 24 high and wrapped, so long titles such as "Payments
            // (Receipts)" fit on two lines.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowHeight(mRow, 24);
            mExcelView.setRowWrapText(mRow);
            mExcelView.setCellValue(mRow, 1, "Folio");
            mExcelView.setCellValue(mRow, 2, "Guest");
            mExcelView.setCellValue(mRow, 3, "Company");
            mExcelView.setCellValue(mRow, 4, "Group");
            mExcelView.setColFormat(5, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, 5, "Arrival Date");
            mExcelView.setColFormat(6, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, 6, "Departure Date");
            // Column 7 gets the "@" text format so product codes are kept as text.
            mExcelView.setColFormat(7, "@");
            mExcelView.setCellValue(mRow, 7, "Code");
            mExcelView.setCellValue(mRow, 8, "Description");
            mExcelView.setColFormat(9, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 9, "Charges (Sales)");
            mExcelView.setColFormat(10, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 10, "Levies");
            mExcelView.setColFormat(11, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 11, "Expenses (COS)");
            mExcelView.setColFormat(12, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 12, "Payments (Receipts)");
            mExcelView.setColFormat(13, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 13, "Tax");
            mExcelView.setColFormat(14, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 14, "Balance");

            // Writes the data rows, totals and carried-forward row below the header row. It needs
            // openingBalance for the carried-forward figure.
            await getDebtorsMovement(pMonthEndID, monthEndDate, openingBalance);

            // The title, sub-headers and description lines go to the converter with the finished
            // sheet.
            return mExcelView.ConvertFromExcel("Debtors Monthly Movement", subHeaders, description);
        }

        private async Task<DateTime> getMonthEndDate(int pMonthEndID)
        {
            // Falls back to the current date when no SdlMonthEnds row matches. If several rows
            // matched, the last one read would win.
            DateTime monthEndDate = Methods.GetCurrentDate();

            try
            {
                DataSet lDataSet = await HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID, "");
                DataTable lDataTable = HelperClass.GetDataSetTable(lDataSet);

                foreach (DataRow item in lDataTable.Rows)
                {
                    monthEndDate = item.ItemArray[0].SQLObjectGetDateTime();
                }
            }
            catch (Exception ex)
            {
                // Any query or conversion failure is rethrown with this message, and the original
                // exception is kept as the inner exception.
                throw new Exception("Could not get Month-end Date", ex);
            }

            return monthEndDate;
        }

        private async Task<decimal> getOpeningBalance(int pMonthEndID)
        {
            decimal total = 0;

            try
            {
                // A month-end ID of zero or less skips the query, and a missing row leaves the
                // total at 0. In both cases the opening balance is 0.
                if (pMonthEndID > 0)
                {
                    DataSet lDataSet = await HelperClass.GetDataSet1("SELECT OpenBalance FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID, "");
                    DataTable lDataTable = HelperClass.GetDataSetTable(lDataSet);

                    if (lDataTable.Rows.Count > 0)
                    {
                        total = lDataTable.Rows[0].ItemArray[0].SQLObjectGetDecimal();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get opening balance", ex);
            }

            return total;
        }

        /// <summary>
        /// The lRow indexes 0 to 18 below depend on the SELECT column order in getMovementSQL.
        /// Reordering either side shifts every value.
        /// </summary>
        private async Task getDebtorsMovement(int pMonthEndID, DateTime pMonthEndDate, decimal pOpenBal)
        {
            decimal lCharges = 0;
            decimal lLevies = 0;
            decimal lExpenses = 0;
            decimal lPayments = 0;
            decimal lReversals = 0;
            decimal lTax = 0;
            decimal lBalance = 0;

            decimal lReversedCharges = 0;
            decimal lReversedLevies = 0;
            decimal lReversedExpenses = 0;
            decimal lReversedPayments = 0;

            decimal totCharges = 0;
            decimal totLevies = 0;
            decimal totExpenses = 0;
            decimal totPayments = 0;
            decimal totReversals = 0;
            decimal totTax = 0;
            decimal totBalance = 0;

            // Supplies the WHERE fragments that sort transactions into charges, levies, expenses,
            // payments and reversals. getMovementSQL turns them into conditions.
            SdlPastelExport lExport = new SdlPastelExport(pMonthEndID, pMonthEndDate, false);

            string lSql = getMovementSQL(pMonthEndID, lExport);

            try
            {
                List<DBParam> lDBParams = new List<DBParam>();

                // The month-end date is bound as @DateChanged and sent with the generated query
                // text.
                DBParam lDBParam = new DBParam();
                lDBParam.Name = "@DateChanged";
                lDBParam.DBType = DbType.DateTime;
                lDBParam.Value = pMonthEndDate;
                lDBParams.Add(lDBParam);

                DataSet lDataSet = await HelperClass.GetDataSet2(lSql, lDBParams);
                DataTable lDataTable = HelperClass.GetDataSetTable(lDataSet);

                foreach (DataRow lRow in lDataTable.Rows)
                {
                    int lReservationID = lRow[0].SQLObjectGetId();
                    int lAccountID = lRow[1].SQLObjectGetId();
                    string lSurname = lRow[2].SQLObjectGetString();
                    string lCompany = lRow[3].SQLObjectGetString();
                    string lGroupName = lRow[4].SQLObjectGetString();
                    DateTime lDateArrival = lRow[5].SQLObjectGetDateTime();
                    DateTime lDateDepart = lRow[6].SQLObjectGetDateTime();
                    int lProductID = lRow[7].SQLObjectGetId();
                    lCharges = lRow[8].SQLObjectGetDecimal();
                    lLevies = lRow[9].SQLObjectGetDecimal();
                    lExpenses = lRow[10].SQLObjectGetDecimal();
                    lPayments = lRow[11].SQLObjectGetDecimal();
                    lReversals = lRow[12].SQLObjectGetDecimal();
                    lTax = lRow[13].SQLObjectGetDecimal();
                    lBalance = lRow[14].SQLObjectGetDecimal();
                    lReversedCharges = lRow[15].SQLObjectGetDecimal();
                    lReversedLevies = lRow[16].SQLObjectGetDecimal();
                    lReversedExpenses = lRow[17].SQLObjectGetDecimal();
                    lReversedPayments = lRow[18].SQLObjectGetDecimal();

                    // A group with neither a reservation nor an account is labelled "Casual Sales"
                    // in the Guest column.
                    if (lReservationID <= 0 && lAccountID <= 0)
                    {
                        lSurname = "Casual Sales";
                    }

                    // The cursor moves before writing, so the first data row lands on row 3, just
                    // below the headers.
                    mRow += 1;
                    if (lReservationID > 0)
                    {
                        mExcelView.setCellValue(mRow, 1, lReservationID.ToString());
                    }
                    mExcelView.setCellValue(mRow, 2, lSurname);
                    mExcelView.setCellValue(mRow, 3, lCompany);
                    mExcelView.setCellValue(mRow, 4, lGroupName);
                    // Dates equal to SqlDateTime.MinValue are left blank instead of being printed.
                    if (lDateArrival != SqlDateTime.MinValue.Value)
                    {
                        mExcelView.setCellValue(mRow, 5, lDateArrival.ToString("dd/MM/yyyy"));
                    }
                    if (lDateDepart != SqlDateTime.MinValue.Value)
                    {
                        mExcelView.setCellValue(mRow, 6, lDateDepart.ToString("dd/MM/yyyy"));
                    }
                    mExcelView.setCellValue(mRow, 7, SdhProduct.GetProductName(lProductID));
                    mExcelView.setCellValue(mRow, 8, SdhProduct.GetProductDescription(lProductID));
                    mExcelView.setCellValue(mRow, 9, lCharges);
                    mExcelView.setCellValue(mRow, 10, lLevies);
                    mExcelView.setCellValue(mRow, 11, lExpenses);
                    mExcelView.setCellValue(mRow, 12, lPayments);
                    // When the group has reversals, its tax is moved to the red reversal row as a
                    // negative value, and this row shows 0 tax.
                    if (lReversals == 0)
                    {
                        mExcelView.setCellValue(mRow, 13, lTax);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 13, 0);
                    }
                    // The Balance column nets the reversals into the group's balance. For example,
                    // a balance of 500 with reversals of -200 shows 300 here, and the red row
                    // shows -200.
                    mExcelView.setCellValue(mRow, 14, lBalance + lReversals);

                    // The extra red row repeats the group details and shows the reversed amounts
                    // for each category, with the reversal total as its balance.
                    if (lReversals != 0)
                    {
                        mRow += 1;
                        mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);

                        if (lReservationID > 0)
                        {
                            mExcelView.setCellValue(mRow, 1, lReservationID.ToString());
                        }
                        mExcelView.setCellValue(mRow, 2, lSurname);
                        mExcelView.setCellValue(mRow, 3, lCompany);
                        mExcelView.setCellValue(mRow, 4, lGroupName);
                        if (lDateArrival != SqlDateTime.MinValue.Value)
                        {
                            mExcelView.setCellValue(mRow, 5, lDateArrival.ToString("dd/MM/yyyy"));
                        }
                        if (lDateDepart != SqlDateTime.MinValue.Value)
                        {
                            mExcelView.setCellValue(mRow, 6, lDateDepart.ToString("dd/MM/yyyy"));
                        }
                        mExcelView.setCellValue(mRow, 7, SdhProduct.GetProductName(lProductID));
                        mExcelView.setCellValue(mRow, 8, SdhProduct.GetProductDescription(lProductID));
                        mExcelView.setCellValue(mRow, 9, lReversedCharges);
                        mExcelView.setCellValue(mRow, 10, lReversedLevies);
                        mExcelView.setCellValue(mRow, 11, lReversedExpenses);
                        mExcelView.setCellValue(mRow, 12, lReversedPayments);
                        mExcelView.setCellValue(mRow, 13, lTax * -1);
                        mExcelView.setCellValue(mRow, 14, lReversals);

                        // Totals include the red row's figures, so each total column matches the
                        // sum of everything printed above it.
                        totCharges += lReversedCharges;
                        totLevies += lReversedLevies;
                        totExpenses += lReversedExpenses;
                        totPayments += lReversedPayments;
                        totReversals += lReversals;
                        totTax += (lTax * -1);
                        totBalance += lReversals;
                    }

                    totCharges += lCharges;
                    totLevies += lLevies;
                    totExpenses += lExpenses;
                    totPayments += lPayments;
                    // Tax is counted from the main row only when it was shown there. For example,
                    // a tax of 15 with reversals adds -15 from the red row and 0 here.
                    totTax += lReversals == 0 ? lTax : 0;
                    // Together with the addition in the reversal branch, this matches the sum of
                    // column 14 across the main rows and the red rows.
                    totBalance += lBalance + lReversals;
                }

                // The cursor moves twice, leaving one blank row between the data and the totals.
                mRow += 1;
                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, 1, "Totals for the month");
                mExcelView.setCellValue(mRow, 9, totCharges);
                mExcelView.setCellValue(mRow, 10, totLevies);
                mExcelView.setCellValue(mRow, 11, totExpenses);
                mExcelView.setCellValue(mRow, 12, totPayments);
                mExcelView.setCellValue(mRow, 13, totTax);
                // The post-increment moves the cursor to the row for the carried-forward line.
                mExcelView.setCellValue(mRow++, 14, totBalance);

                // totReversals is reused to hold the month's movement: the sum of the four
                // category totals, which include the reversed amounts. Tax and balance are left
                // out.
                totReversals = totCharges + totLevies + totExpenses + totPayments;

                mExcelView.setRowFontBold(mRow);
                mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, 1, "Debtors total carried forward");
                // Carried forward is the opening balance plus the movement. For example, an
                // opening balance of 1000 with charges of 500 and payments of -300 gives 1200.
                mExcelView.setCellValue(mRow, 14, pOpenBal + totReversals);

                mExcelView.setPageOrientation(true);
            }
            catch (Exception ex)
            {
                // Any failure while querying or writing is rethrown with this message, and the
                // original exception is kept as the inner exception.
                throw new Exception("Could not load the data", ex);
            }
        }

        /// <summary>
        /// The inner query groups SdTransactions by reservation and account and sums each category
        /// with CASE expressions. The outer query joins guest, company and group details and keeps
        /// only groups with at least one transaction in this month-end.
        /// </summary>
        private string getMovementSQL(int pMonthEndID, SdlPastelExport pExport)
        {
            // A transaction counts for the month if it was posted in this month-end or reversed in
            // it. This condition drives InMonth, Tax and Balance.
            string lInMonthFilter = "(t.MonthEndID=" + pMonthEndID + " OR t.Reversed_MonthEndID=" + pMonthEndID + ")";
            // Each category filter comes from the export object and is converted with
            // ToTransactionCondition, so categories are classified through that export.
            string lChargeFilter = pExport.GetChargesSQLWhere().ToTransactionCondition();
            string lLevyFilter = pExport.GetLeviesSQLWhere().ToTransactionCondition();
            string lExpenseFilter = pExport.GetExpensesSQLWhere().ToTransactionCondition();
            string lPaymentFilter = pExport.GetPaymentsSQLWhere().ToTransactionCondition();
            string lReversalFilter = pExport.GetReversalsSQLWhere().ToTransactionCondition();

            // For charges, the upper-bound column is Reversed_MonthEndID itself, so together with
            // ">=" it means "reversed exactly in this month-end". For month-end 10, only charges
            // with Reversed_MonthEndID 10 match. Levies, expenses and payments instead need
            // MonthEndID <= 10 and Reversed_MonthEndID >= 10.
            string lReversedChargeFilter = getReversedFilter("t.ProductID", "t.Reversed_MonthEndID", pMonthEndID);
            string lReversedLevyFilter = getReversedFilter("t.LevyID", "t.MonthEndID", pMonthEndID);
            string lReversedExpenseFilter = getReversedFilter("t.ExpenseTypeID", "t.MonthEndID", pMonthEndID);
            string lReversedPaymentFilter = getReversedFilter("t.PaymentTypeID", "t.MonthEndID", pMonthEndID);

            // A CASE without ELSE makes a SUM NULL when no row in the group matches. The values
            // are read through SQLObjectGetDecimal. Reversals are negated in SQL, and the reversed
            // columns negate each amount.
            return " SELECT m.ReservationID,"
                + "  m.AccountID,"
                + "  g.Lastname,"
                + "  a.Name,"
                + "  r.Groupname,"
                + "  r.DateArrival,"
                + "  r.DateDepart,"
                + "  r.ProductID,"
                + "  m.Charges,"
                + "  m.Levies,"
                + "  m.Expenses,"
                + "  m.Payments,"
                + "  m.Reversals,"
                + "  m.Tax,"
                + "  m.Balance,"
                + "  m.ReversedCharges,"
                + "  m.ReversedLevies,"
                + "  m.ReversedExpenses,"
                + "  m.ReversedPayments"
                + " FROM (SELECT "
                + "  t.ReservationID,"
                + "  t.AccountID,"
                + "  SUM(CASE WHEN " + lInMonthFilter + " THEN 1 ELSE 0 END) AS InMonth,"
                + "  SUM(CASE WHEN " + lChargeFilter + " THEN t.Amount END) AS Charges,"
                + "  SUM(CASE WHEN " + lLevyFilter + " THEN t.Amount END) AS Levies,"
                + "  SUM(CASE WHEN " + lExpenseFilter + " THEN t.Amount END) AS Expenses,"
                + "  SUM(CASE WHEN " + lPaymentFilter + " THEN t.Amount END) AS Payments,"
                + "  (SUM(CASE WHEN " + lReversalFilter + " THEN t.Amount END) * -1) AS Reversals,"
                + "  SUM(CASE WHEN " + lInMonthFilter + " THEN t.Tax1 END) AS Tax,"
                + "  SUM(CASE WHEN " + lInMonthFilter + " THEN t.Amount END) AS Balance,"
                + "  SUM(CASE WHEN " + lReversedChargeFilter + " THEN t.Amount * -1 END) AS ReversedCharges,"
                + "  SUM(CASE WHEN " + lReversedLevyFilter + " THEN t.Amount * -1 END) AS ReversedLevies,"
                + "  SUM(CASE WHEN " + lReversedExpenseFilter + " THEN t.Amount * -1 END) AS ReversedExpenses,"
                + "  SUM(CASE WHEN " + lReversedPaymentFilter + " THEN t.Amount * -1 END) AS ReversedPayments"
                + " FROM SdTransactions t WITH (NOLOCK) "
                + " WHERE t.MonthEndID=" + pMonthEndID + " OR t.Reversed_MonthEndID>=" + pMonthEndID
                + " GROUP BY t.ReservationID, t.AccountID) m "
                + " LEFT JOIN SdReservations r WITH (NOLOCK) ON r.ReservationID=m.ReservationID"
                + " LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " g WITH (NOLOCK) ON g.ContactID=r.ContactID "
                + " LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " a WITH (NOLOCK) ON a.AccountID=m.AccountID "
                + " WHERE m.InMonth > 0"
                + " ORDER BY m.ReservationID, m.AccountID";
        }

        /// <summary>
        /// Builds one reversed-amount condition. The category column must be non-null, the
        /// transaction must not be excluded from month-ends, it must be reversed at or after this
        /// month-end, and the given bound column must be at or before it.
        /// </summary>
        private string getReversedFilter(string pTypeColumn, string pUpperBoundColumn, int pMonthEndID)
        {
            return pTypeColumn + " IS NOT NULL"
                + " AND t.ExcludeMonthEnds=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
                + " AND t.Reversed_MonthEndID >= " + pMonthEndID
                + " AND " + pUpperBoundColumn + " <= " + pMonthEndID;
        }
    }
}
