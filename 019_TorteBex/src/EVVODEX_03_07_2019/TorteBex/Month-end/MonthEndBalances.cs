/*
 * Produces the Month-end Balance report for an inclusive range of months. The from and to dates
 * are turned into month-end IDs by matching the stored MonthEndDate against the last second of
 * each month. generateReport then fills the shared ClosedXML sheet in a single pass. It writes an
 * opening balance, keeps two rows aside that are filled only after the totals are known, and sends
 * one SQL batch. That batch builds the #MonthEndTotals temp table and reads three sections from
 * it: casual sales, per-reservation guest rows and per-company account rows. The filled sheet is
 * converted to a ReportModel.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Month_End
{
    public class MonthEndBalances
    {
        /// <summary>
        /// Created anew on each call to GetMonthEndBalanceReport. generateReport writes into it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Kept as fields so the final conversion can pass the selected range through.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Row cursor shared by every write in generateReport. It starts at 1 when the instance is
        /// created and is only ever increased, never reset.
        /// </summary>
        private int mRow = 1;

        public async Task<ReportModel> GetMonthEndBalanceReport(DateTime pStartDate, DateTime pEndDate)
        {

            mExcelView = new ClosedXML("Month-end Balance");
            // -1 means no month-end was found for that date.
            var startMonthEndID = -1;
            var endMonthEndID = -1;

            mStartDate = pStartDate;
            mEndDate = pEndDate;

            var description = new List<string>
            {
                "This report produces an outstanding balance per company account between the “from” and “to” months selected (both months inclusive).",
                "This is done by adding all transactions (i.e. sales, expenses, levies and payments) for all reservations and any other transactions for each company together.",
                "For guest accounts each one is displayed separately.Only transactions that have accrued on a month-end will be taken into account.",
                "The opening balance displayed in this report is the “From” month opening balance as displayed on your month-end screen.",
                "The Closing Balance is the Opening balance less that total of all transactions for the period selected.The debtors position is the difference between your opening and closing balance for the period selected."
            };

            var subHeaders = new List<string>
            {
                string.Format("Month-end Balance for Months ({0:MMMM yyyy} to {1:MMMM yyyy})", mStartDate, mEndDate)
            };

            // For example, a start date of 15 March 2019 matches only a month-end stored at
            // 2019-03-31 23:59:59.
            startMonthEndID = await GetMonthEndID(pStartDate);
            endMonthEndID = await GetMonthEndID(pEndDate);

           
            // If neither date has a month-end, both IDs are -1, the test passes, and the report
            // runs for -1..-1 with a zero opening balance. If only the end month is missing,
            // nothing is generated. If only the start is missing, the range becomes -1..endID.
            if (endMonthEndID >= startMonthEndID)
            {
                await generateReport(startMonthEndID, endMonthEndID);
            }

            // Conversion happens even when generateReport was skipped. In that case the sheet
            // contains no rows.
            return Converter.ConvertFromExcel(mExcelView, "Month-end Balance", subHeaders, description, mStartDate, mEndDate, true);
        }
        
        /// <summary>
        /// Returns the ID of the month-end whose date is exactly the last second of pMonthEndDate's
        /// month. It returns -1 when there is none. If several rows match, the last one read wins.
        /// </summary>
        private async Task<int> GetMonthEndID(DateTime pMonthEndDate)
        {
            var monthEndID = -1;

            try
            {
                // For example, 10 Feb 2019 becomes 1 Feb, then 1 Mar, then 28 Feb 2019 23:59:59. A
                // month-end stored at any other time of day will not match.
                var testDMonthEnd = new DateTime(pMonthEndDate.Year, pMonthEndDate.Month, 1);
                testDMonthEnd = testDMonthEnd.AddMonths(1);
                testDMonthEnd = testDMonthEnd.AddSeconds(-1.0);

                var rdr = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(
                                                          "SELECT MonthEndID FROM SdlMonthEnds WITH (NOLOCK) " +
                                                          "WHERE MonthEndDate=@testDate",
                                                           new List<DBParam>
                                                           {
                                                               new DBParam
                                                               {
                                                                   Name = "@testDate",
                                                                   DBType = DbType.DateTime,
                                                                   Value = testDMonthEnd
                                                               }
                                                           }));

                foreach (var dr in rdr.Rows)
                {
                    monthEndID = DBUtils.SQLObjectGetId(((DataRow)dr).ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Month-end ID", ex);
            }

            return monthEndID;
        }

        /// <summary>
        /// Reads OpenBalance for one month-end, and only the first returned row.
        /// </summary>
        private async Task<decimal> GetOpeningBalance(int pMonthEndID)
        {
            decimal total = 0;

            try
            {
                // The -1 sentinel and any other non-positive ID give 0 without touching the
                // database.
                if (pMonthEndID <= 0)
                {
                    return total;
                }

                var rdr = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(
                                                          "SELECT OpenBalance FROM SdlMonthEnds WITH (NOLOCK) " +
                                                          "WHERE MonthEndID=" + pMonthEndID, ""));

                if (rdr.Rows.Count > 0)
                {
                    total               = DBUtils.SQLObjectGetDecimal(rdr.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get opening balance", ex);
            }

            return total;
        }

        /// <summary>
        /// Writes the whole report body. pMonthEndID supplies the opening balance, and the range
        /// pMonthEndID..pMonthEndToID bounds the transactions. The closing balance and debtors
        /// position rows are kept aside before the data rows and filled at the end, once the totals
        /// are known.
        /// </summary>
        private async Task generateReport(int pMonthEndID, int pMonthEndToID)
        {
            int closingBalRow = 0;
            int debtPositionRow = 0;

            // With a fresh instance, where mRow is 1, the layout is: row 1 holds the apostrophe,
            // row 2 the opening balance, row 3 the closing balance, row 4 the debtors position,
            // row 5 is blank, and row 6 holds the column headers. Data rows start at row 7.
            var openBal = await GetOpeningBalance(pMonthEndID);
            mExcelView.setCellValue(mRow, 1, "'");
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Opening Balance");
            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 2, openBal);
            mRow++;
            // The post-increment stores the current row and then moves the cursor past it.
            closingBalRow = mRow++;
            debtPositionRow = mRow++;
            mRow++;

            mExcelView.setColWidth(1, 22);
            mExcelView.setColWidth(2, 12);
            mExcelView.setColWidth(3, 20);
            mExcelView.setColWidth(4, 12);
            mExcelView.setColWidth(5, 12);
            mExcelView.setColWidth(6, 15);
            mExcelView.setColWidth(7, 15);
            mExcelView.setColWidth(8, 15);
            mExcelView.setColWidth(9, 15);
            mExcelView.setColWidth(10, 15);
            mExcelView.setColWidth(11, 15);
            mExcelView.setColWidth(12, 15);
            // The header row is registered with the sheet's column-header range before its cells
            // are written.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowHeight(mRow, 24);
            mExcelView.setRowWrapText(mRow);
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(4, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(5, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(10, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(11, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(12, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 1, "Company");
            mExcelView.setCellValue(mRow, 2, "Folio");
            mExcelView.setCellValue(mRow, 3, "Guest");
            mExcelView.setCellValue(mRow, 4, "Arrival Date");
            mExcelView.setCellValue(mRow, 5, "Departure Date");
            mExcelView.setCellValue(mRow, 6, "Group");
            mExcelView.setCellValue(mRow, 7, "Charges (Sales)");
            mExcelView.setCellValue(mRow, 8, "Levies");
            mExcelView.setCellValue(mRow, 9, "Expenses (COS)");
            mExcelView.setCellValue(mRow, 10, "Payments (Receipts)");
            mExcelView.setCellValue(mRow, 11, "Reversals");
            mExcelView.setCellValue(mRow, 12, "Balance");
            mExcelView.setColFormat(4, "dd/MM/yyyy");
            mExcelView.setColFormat(5, "dd/MM/yyyy");
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(9, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(10, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(11, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(12, mExcelView.getCurrencyFormat());

            // Running totals across all three sections. They feed the Total row and the closing
            // balance.
            decimal total = 0;
            decimal totalCharges = 0;
            decimal totalLevies = 0;
            decimal totalExpenses = 0;
            decimal totalPayments = 0;
            decimal totalReversals = 0;

            try
            {
                // Everything goes in one batch so that each SELECT can read the #MonthEndTotals
                // temp table created at its start. The DROP comes last. The SELECT ... INTO
                // returns no result set, so the three section SELECTs become Tables[0], [1] and
                // [2] in the order they are appended.
                var strMonthEndTotals = GetTotalsSQL(pMonthEndID, pMonthEndToID) + ";";

                // Casual sales section: rows with neither an account nor a reservation. They
                // collapse into at most one group. InRange > 0 drops groups that have no
                // transaction inside the month-end range.
                strMonthEndTotals = strMonthEndTotals +
                                    " SELECT m.Charges,m.Levies,m.Expenses,m.Payments,m.Reversals,m.Balance" +
                                    " FROM (" + GetSectionSQL("t.AccountID IS NULL AND t.ReservationID IS NULL", "t.AccountID,t.ReservationID") + ") m" +
                                    " WHERE m.InRange > 0;";
                // Guest section: one row per reservation without an account. The guest name comes
                // from the contact on the reservation in the shared SdContacts table, and group
                // name, arrival and departure come from SdReservations.
                strMonthEndTotals = strMonthEndTotals + " SELECT m.ReservationID" +
                                    ",(SELECT TOP 1 (g.Firstname + ' ' + g.Lastname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " g WITH (NOLOCK) WHERE g.Contactid=(SELECT TOP 1 Contactid FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=m.ReservationID))" +
                                    ",(SELECT TOP 1 Groupname FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=m.ReservationID)" +
                                    ",(SELECT TOP 1 DateArrival FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=m.ReservationID)" +
                                    ",(SELECT TOP 1 DateDepart FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=m.ReservationID)" +
                                    ",m.Charges,m.Levies,m.Expenses,m.Payments,m.Reversals,m.Balance" +
                                    " FROM (" + GetSectionSQL("t.AccountID IS NULL AND t.ReservationID IS NOT NULL", "t.ReservationID") + ") m" +
                                    " WHERE m.InRange > 0 ORDER BY m.ReservationID;";
                // Company section: one row per AccountID. This includes any reservation
                // transactions carrying that account. The name is looked up in the shared
                // SdAccounts table.
                strMonthEndTotals = strMonthEndTotals + " SELECT m.AccountID" +
                                    ",(SELECT TOP 1 a.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " a WITH (NOLOCK) WHERE a.AccountID=m.AccountID)" +
                                    ",m.Charges,m.Levies,m.Expenses,m.Payments,m.Reversals,m.Balance" +
                                    " FROM (" + GetSectionSQL("t.AccountID IS NOT NULL", "t.AccountID") + ") m" +
                                    " WHERE m.InRange > 0 ORDER BY m.AccountID;";

                strMonthEndTotals = strMonthEndTotals + " DROP TABLE #MonthEndTotals;";

                var rdr = await HelperClass.GetDataSet1(strMonthEndTotals, "");

                var resID = 0;
                var acctName = "";
                var group = "";
                var arrivalDate = DateTime.Now;
                var departureDate = DateTime.Now;
                var charges = 0.0m;
                var levies = 0.0m;
                var expenses = 0.0m;
                var payments = 0.0m;
                var reversals = 0.0m;
                var balance = 0.0m;

                // The Balance cell is the sum of the five category amounts, not the query's
                // Balance column. For example, 1000 + 150 + -200 + -800 + 50 = 200.
                foreach (DataRow dr in rdr.Tables[0].Rows)
                {
                    charges   = DBUtils.SQLObjectGetDecimal(dr.ItemArray[0]);
                    levies    = DBUtils.SQLObjectGetDecimal(dr.ItemArray[1]);
                    expenses  = DBUtils.SQLObjectGetDecimal(dr.ItemArray[2]);
                    payments  = DBUtils.SQLObjectGetDecimal(dr.ItemArray[3]);
                    reversals = DBUtils.SQLObjectGetDecimal(dr.ItemArray[4]);
                    balance   = DBUtils.SQLObjectGetDecimal(dr.ItemArray[5]);
                    mRow++;
                    // Casual sales have no folio, dates or group. Only the company and guest
                    // columns get labels.
                    mExcelView.setCellValue(mRow, 1, "<Guest>");
                    mExcelView.setCellValue(mRow, 3, "Casual Sales");
                    mExcelView.setCellValue(mRow, 7, charges);
                    mExcelView.setCellValue(mRow, 8, levies);
                    mExcelView.setCellValue(mRow, 9, expenses);
                    mExcelView.setCellValue(mRow, 10, payments);
                    mExcelView.setCellValue(mRow, 11, reversals);
                    mExcelView.setCellValue(mRow, 12, charges + levies + expenses + payments + reversals);
                    total                              = total + charges + levies + expenses + payments + reversals;
                    totalCharges                       = totalCharges + charges;
                    totalLevies                        = totalLevies + levies;
                    totalExpenses = totalExpenses + expenses;
                    totalPayments = totalPayments + payments;
                    totalReversals     = totalReversals + reversals;
                }

                // Column layout follows the guest SELECT: ID, name, group, arrival, departure,
                // then the six amounts at 5 to 10.
                foreach (DataRow dr in rdr.Tables[1].Rows)
                {
                    resID = DBUtils.SQLObjectGetId(dr.ItemArray[0]);
                    acctName = DBUtils.SQLObjectGetString(dr.ItemArray[1]);
                    group = DBUtils.SQLObjectGetString(dr.ItemArray[2]);
                    arrivalDate = DBUtils.SQLObjectGetDateTime(dr.ItemArray[3]);
                    departureDate = DBUtils.SQLObjectGetDateTime(dr.ItemArray[4]);
                    charges = DBUtils.SQLObjectGetDecimal(dr.ItemArray[5]);
                    levies = DBUtils.SQLObjectGetDecimal(dr.ItemArray[6]);
                    expenses = DBUtils.SQLObjectGetDecimal(dr.ItemArray[7]);
                    payments = DBUtils.SQLObjectGetDecimal(dr.ItemArray[8]);
                    reversals = DBUtils.SQLObjectGetDecimal(dr.ItemArray[9]);
                    balance = DBUtils.SQLObjectGetDecimal(dr.ItemArray[10]);
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "<Guest>");
                    // The folio column shows the reservation ID as text.
                    mExcelView.setCellValue(mRow, 2, resID.ToString());
                    mExcelView.setCellValue(mRow, 3, acctName);
                    // The dates are written as their default string form.
                    mExcelView.setCellValue(mRow, 4, arrivalDate.ToString());
                    mExcelView.setCellValue(mRow, 5, departureDate.ToString());
                    mExcelView.setCellValue(mRow, 6, group);
                    mExcelView.setCellValue(mRow, 7, charges);
                    mExcelView.setCellValue(mRow, 8, levies);
                    mExcelView.setCellValue(mRow, 9, expenses);
                    mExcelView.setCellValue(mRow, 10, payments);
                    mExcelView.setCellValue(mRow, 11, reversals);
                    mExcelView.setCellValue(mRow, 12, charges + levies + expenses + payments + reversals);
                    total                              = total + charges + levies + expenses + payments + reversals;
                    totalCharges                       = totalCharges + charges;
                    totalLevies                        = totalLevies + levies;
                    totalExpenses = totalExpenses + expenses;
                    totalPayments = totalPayments + payments;
                    totalReversals     = totalReversals + reversals;
                }

                // Column layout follows the company SELECT: AccountID, name, then the six amounts
                // at 2 to 7. The company name goes in column 1.
                foreach (DataRow dr in rdr.Tables[2].Rows)
                {
                    resID = DBUtils.SQLObjectGetId(dr.ItemArray[0]);
                    acctName = DBUtils.SQLObjectGetString(dr.ItemArray[1]);
                    charges = DBUtils.SQLObjectGetDecimal(dr.ItemArray[2]);
                    levies = DBUtils.SQLObjectGetDecimal(dr.ItemArray[3]);
                    expenses = DBUtils.SQLObjectGetDecimal(dr.ItemArray[4]);
                    payments = DBUtils.SQLObjectGetDecimal(dr.ItemArray[5]);
                    reversals = DBUtils.SQLObjectGetDecimal(dr.ItemArray[6]);
                    balance = DBUtils.SQLObjectGetDecimal(dr.ItemArray[7]);
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, acctName);
                    mExcelView.setCellValue(mRow, 7, charges);
                    mExcelView.setCellValue(mRow, 8, levies);
                    mExcelView.setCellValue(mRow, 9, expenses);
                    mExcelView.setCellValue(mRow, 10, payments);
                    mExcelView.setCellValue(mRow, 11, reversals);
                    mExcelView.setCellValue(mRow, 12, charges + levies + expenses + payments + reversals);
                    total                              = total + charges + levies + expenses + payments + reversals;
                    totalCharges                       = totalCharges + charges;
                    totalLevies                        = totalLevies + levies;
                    totalExpenses = totalExpenses + expenses;
                    totalPayments = totalPayments + payments;
                    totalReversals     = totalReversals + reversals;
                }
                // The Total row sits directly under the last data row, and it sums all three
                // sections together.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 6, "Total");
                mExcelView.setCellValue(mRow, 7, totalCharges);
                mExcelView.setCellValue(mRow, 8, totalLevies);
                mExcelView.setCellValue(mRow, 9, totalExpenses);
                mExcelView.setCellValue(mRow, 10, totalPayments);
                mExcelView.setCellValue(mRow, 11, totalReversals);
                mExcelView.setCellValue(mRow, 12, total);
                // For example, an opening balance of 5000 and a period total of 1200 give a
                // closing balance of 6200. The debtors position is then 6200 - 5000 = 1200, which
                // always equals the period total.
                var closingBalance = openBal + total;
                mExcelView.setRowFontBold(closingBalRow);
                mExcelView.setCellValue(closingBalRow, 1, "Closing Balance");
                mExcelView.setCellFormat(closingBalRow, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(closingBalRow, 2, closingBalance);
                mExcelView.setRowFontBold(debtPositionRow);
                mExcelView.setCellValue(debtPositionRow, 1, "Debtors Position");
                mExcelView.setCellFormat(debtPositionRow, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(debtPositionRow, 2, closingBalance - openBal);
                mExcelView.setPageOrientation(true);
            }
            catch (Exception ex)
            {
                // Any failure in the query or while writing rows surfaces as this exception. The
                // sheet may already be partly filled at that point.
                throw new Exception("Could not load the data", ex);
            }
        }

        /// <summary>
        /// Builds the SELECT ... INTO that fills #MonthEndTotals with one row per (AccountID,
        /// ReservationID). The category conditions come from SdlPastelExport's where-clause
        /// builders, via ToTransactionCondition, so the report's categories use the same rules as
        /// the Pastel export. InRange counts the transactions whose MonthEndID lies inside the
        /// inclusive range. Balance sums only those transactions.
        /// </summary>
        private string GetTotalsSQL(int pMonthEndID, int pMonthEndToID)
        {
            var sqlCond = "t.MonthEndID>=" + pMonthEndID + " AND t.MonthEndID<=" + pMonthEndToID;
            var chargesCond  = HelperClass.ToTransactionCondition(SdlPastelExport.GetChargesSQLWhere(pMonthEndID, pMonthEndToID));
            // With no ELSE branch, a group with no matching transaction gets NULL for that
            // category rather than 0.
            var chargesOut   = "SUM(CASE WHEN " + chargesCond + " THEN t.Amount END)";
            var leviesCond  = HelperClass.ToTransactionCondition(SdlPastelExport.GetLeviesSQL(pMonthEndID, pMonthEndToID));
            var leviesOut   = "SUM(CASE WHEN " + leviesCond + " THEN t.Amount END)";
            var expensesCond = HelperClass.ToTransactionCondition(SdlPastelExport.GetExpensesSQLWhere(pMonthEndID, pMonthEndToID));
            var expensesOut  = "SUM(CASE WHEN " + expensesCond + " THEN t.Amount END)";
            var paymentsCond  = HelperClass.ToTransactionCondition(SdlPastelExport.GetPaymentsSQLWhere(pMonthEndID, pMonthEndToID));
            var paymentsOut   = "SUM(CASE WHEN " + paymentsCond + " THEN t.Amount END)";
            var reversalsCond = HelperClass.ToTransactionCondition(SdlPastelExport.GetReversalsSQLWhere(pMonthEndID, pMonthEndToID));
            var reversalsOut  = "SUM(CASE WHEN " + reversalsCond + " THEN t.Amount END)";
            return "SELECT t.AccountID,t.ReservationID"
                   + ",SUM(CASE WHEN " + sqlCond + " THEN 1 ELSE 0 END) AS InRange"
                   + "," + chargesOut + " AS Charges"
                   + "," + leviesOut + " AS Levies"
                   + "," + expensesOut + " AS Expenses"
                   + "," + paymentsOut + " AS Payments"
                   + "," + reversalsOut + " AS Reversals"
                   + "," + "SUM(CASE WHEN " + sqlCond + " THEN t.Amount END) AS Balance"
                   + " INTO #MonthEndTotals"
                   + " FROM SdTransactions t WITH (NOLOCK)"
                   + " WHERE (" + sqlCond + ") OR (" + chargesCond + ") OR (" + leviesCond + ") OR (" + expensesCond + ") OR (" + paymentsCond + ") OR (" + reversalsCond + ")"
                   + " GROUP BY t.AccountID,t.ReservationID";
        }

        /// <summary>
        /// Re-aggregates #MonthEndTotals rows that match pScope, grouped by pGroupBy. pGroupBy is
        /// used both as the select list and as the GROUP BY, so it must be valid in both places.
        /// The outer queries then refer to its columns through the alias m.
        /// </summary>
        private string GetSectionSQL(string pScope, string pGroupBy)
        {
            return "SELECT " + pGroupBy
                             + ",SUM(t.InRange) AS InRange"
                             + ",SUM(t.Charges) AS Charges"
                             + ",SUM(t.Levies) AS Levies"
                             + ",SUM(t.Expenses) AS Expenses"
                             + ",SUM(t.Payments) AS Payments"
                             + ",(SUM(t.Reversals) * -1) AS Reversals"
                             + ",SUM(t.Balance) AS Balance"
                             + " FROM #MonthEndTotals t WITH (NOLOCK)"
                             + " WHERE " + pScope
                             + " GROUP BY " + pGroupBy;
        }
    }
}
