/*
 * Builds the detailed month-end cash flow workbook for one month-end ID and returns it as a
 * ReportModel. The main section is fed by grouped SQL sums that getCashFlow merges into one
 * in-memory row per reservation, or per reservation-and-account pair. Those sums are collected as
 * deposits, other payments, commissions paid, commissions written off and one amount per refund
 * expense type. A second pass collects negated reversals into an adjustments block, and SUM
 * formulas total both blocks. Two footer tables then list payments booked in earlier month-ends,
 * using raw per-transaction queries. The worksheet wrapper and the mRow/mCol cursors are instance
 * state that every printing step advances in order.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace TorteBex.Month_End
{
    /// <summary>
    /// Holds one worksheet wrapper plus a row and column cursor, so each report call writes into
    /// shared state and its steps must run one after another.
    /// </summary>
    public class MonthEndCashflowDetailed
    {
        /// <summary>
        /// Excel handling
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Creates a fresh worksheet, fills it through printCashflowDetailed, and only then
        /// converts it. The conversion must wait for the awaited print, because it reads whatever
        /// mExcelView holds at that moment.
        /// </summary>
        public async Task<ReportModel> GetMonthEndCashflowDetailedReport(int pMonthEndID)
        {
            mExcelView = new ClosedXML("Cashflow Detailed Analysis"); // Create Excel

            // Explanatory notes handed to the converter together with the sheet; they are not
            // written into any cell by this class.
            List<string> description = new List<string>
            {
                "List of all payment received including those recorded in debtors",
                "Payment where the guest name and company name appear are recorded on the company account",
                "Payments where only the guest name appears are recorded on the guest account",
                "Payments where a folio number appears indicates the payment was recorded on the reservation",
                "Payments where only the company name appears indiactes the payment was recorded on the debtor account",
                "Deposit received and allocated to suspense are payments that apply to future reservations (i.e. the effective date of the payment is greater than the month selected)",
                "Other payments received include all other payments recorded on the month selected that are NOT allocated to future reservations",
                "Commissions Paid indicate if the commission has been paid",
                "The refund paid columns indicate if the refund has been processed",
                "Future dated payment displays a list of all payments received in months older than the month selected that apply to future dated reservations and held in suspense",
                "Payment to be applied this month displays all payments received in months older than the month selected that must be applied to the month selected"
            };

            await printCashflowDetailed(pMonthEndID);

            // The current date is passed for both date arguments of the converter.
            return Converter.ConvertFromExcel(mExcelView, "Cashflow Detailed Analysis", description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Print cashflow
        /// </summary>
        private async Task printCashflowDetailed(int pMonthEndID)
        {
            // Resolved first because every later query filter, including deposit versus normal,
            // reversal cut-off and first and last day of the month, is derived from this date.
            DateTime monthEndDate = await getMonthEndDate(pMonthEndID); // Current month end date
            // Headings go one row below the current cursor; on a new instance mRow starts at 1, so
            // the heading row is 2.
            mCol = 1; mRow = mRow + 1;

            // Add headings to the excel report
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowHeight(mRow, 36);
            mExcelView.setRowWrapText(mRow);
            mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Left);

            // Fixed columns 1 to 9 are laid out here, and the data loops below write by these same
            // hard-coded numbers, so any reordering must change both places.
            mExcelView.setColWidth(mCol, 10); mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColWidth(mCol, 15); mExcelView.setColFormat(mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setColWidth(mCol, 15); mExcelView.setColFormat(mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setColWidth(mCol, 20); mExcelView.setCellValue(mRow, mCol++, "Guest Name");
            mExcelView.setColWidth(mCol, 20); mExcelView.setCellValue(mRow, mCol++, "Company");
            mExcelView.setColWidth(mCol, 15); mExcelView.setCellValue(mRow, mCol++, "Deposit - Received this month and allocated to suspense account");
            mExcelView.setColWidth(mCol, 15); mExcelView.setCellValue(mRow, mCol++, "Other Payments - Received");
            mExcelView.setColWidth(mCol, 15); mExcelView.setCellValue(mRow, mCol++, "Commissions Paid");
            mExcelView.setColWidth(mCol, 15); mExcelView.setCellValue(mRow, mCol++, "Commissions Written Off");
            // Refund columns start at column 10, one per cached expense type that is active and
            // flagged ShowAsRefund, in cache order. For example, with three cached types where the
            // second is inactive, only two columns are added, 10 and 11.
            if (GarletorCache.ExpenseTypes != null)
            {
                // Add columns for each type of refund that should be displayed (CC, EFT, CASH)
                foreach (SdlExpenseTypeModel expenseType in GarletorCache.ExpenseTypes)
                {
                    if (!expenseType.IsActive || !expenseType.ShowAsRefund) continue;

                    //Add the heading cell
                    mExcelView.setColWidth(mCol, 15); mExcelView.setCellValue(mRow, mCol++, expenseType.Name);
                }
            }

            // First data row, kept so the total formulas can sum from here down through both the
            // main and adjustment blocks.
            int startDataRow = mRow + 1;
            List<cashFlowReportRow> rows = new List<cashFlowReportRow>();

            // The order of these calls decides row order: a reservation first seen in the deposit
            // query creates its row there, and later queries only add amounts to it.
            getCashFlow(ref rows, pMonthEndID, monthEndDate, false, cashFlowTypes.Deposit);
            getCashFlow(ref rows, pMonthEndID, monthEndDate, false, cashFlowTypes.Normal);
            getCashFlow(ref rows, pMonthEndID, monthEndDate, false, cashFlowTypes.CommPaid);
            getCashFlow(ref rows, pMonthEndID, monthEndDate, false, cashFlowTypes.CommWriteOff);
            // Uses the same active-and-ShowAsRefund filter as the heading loop and as the Refunds
            // list built in getCashFlow, so each refund query lands in the column headed for its
            // type.
            if (GarletorCache.ExpenseTypes != null)
            {
                for (int count = 0; count < GarletorCache.ExpenseTypes.Count; count++)
                {
                    if (!GarletorCache.ExpenseTypes[count].IsActive || !GarletorCache.ExpenseTypes[count].ShowAsRefund) continue;
                    getCashFlow(ref rows, pMonthEndID, monthEndDate, false, cashFlowTypes.RefundPaid, GarletorCache.ExpenseTypes[count].ExpenseTypeID);
                }
            }

            // Writes the merged rows; values that are zero, empty or the SQL minimum date are left
            // blank rather than written.
            for (int count = 0; count < rows.Count; count++)
            {
                cashFlowReportRow cashFindRow = rows[count];
                // Rows whose every amount is zero are skipped, so they take no sheet row.
                if (!mayShow(cashFindRow)) continue;

                // Add data to the excel rows
                mRow = mRow + 1;
                // Rows with no reservation (ID zero or below) get an empty folio cell.
                mExcelView.setCellValue(mRow, 1, cashFindRow.reservationID <= 0 ? "" : cashFindRow.reservationID.ToString());
                if (cashFindRow.arrive != SqlDateTime.MinValue.Value) mExcelView.setCellValue(mRow, 2, cashFindRow.arrive);
                if (cashFindRow.depart != SqlDateTime.MinValue.Value) mExcelView.setCellValue(mRow, 3, cashFindRow.depart);
                if (cashFindRow.guest != string.Empty) mExcelView.setCellValue(mRow, 4, cashFindRow.guest);
                if (cashFindRow.account != string.Empty) mExcelView.setCellValue(mRow, 5, cashFindRow.account);
                if (cashFindRow.DepRec != 0M) mExcelView.setCellValue(mRow, 6, cashFindRow.DepRec);
                if (cashFindRow.PayRec != 0M) mExcelView.setCellValue(mRow, 7, cashFindRow.PayRec);
                if (cashFindRow.CommPaid != 0M) mExcelView.setCellValue(mRow, 8, cashFindRow.CommPaid);
                if (cashFindRow.CommWriteOff != 0M) mExcelView.setCellValue(mRow, 9, cashFindRow.CommWriteOff);
                // Refunds list entry i maps to column 10 + i, because getCashFlow builds the list
                // with the same filter and order as the refund headings.
                if (cashFindRow.Refunds != null)
                {
                    int col = 10;
                    for (int count1 = 0; count1 < cashFindRow.Refunds.Count; count1++)
                    {
                        expenseType cc = cashFindRow.Refunds[count1];
                        if (cc.amount != 0M) mExcelView.setCellValue(mRow, col, cc.amount);
                        // The currency format is applied even when the amount is zero and the cell
                        // is left empty.
                        mExcelView.setCellFormat(mRow, col, mExcelView.getCurrencyFormat());
                        col = col + 1;
                    }
                }
                // Date and currency formats for the fixed columns are set on every written row,
                // whether or not a value was placed.
                mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 3, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 6, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 7, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 8, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 9, mExcelView.getCurrencyFormat());
            }

            // Leaves one blank row, then uses the next row for the bold adjustments heading.
            mRow = mRow + 1; mRow = mRow + 1; mExcelView.setRowFontBold(mRow);

            // Adjustment section
            mExcelView.mergeAndAlign(mRow, 1, mRow, 6, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow, 1, "Adjustments of transactions recorded on previous Month-end plus reversals recorded after this Month-end");

            // Reset
            rows = new List<cashFlowReportRow>();
            // Same query sequence as above but with isCancelled set, so amounts come back negated
            // and every grouped result becomes its own row instead of merging.
            getCashFlow(ref rows, pMonthEndID, monthEndDate, true, cashFlowTypes.Deposit);
            getCashFlow(ref rows, pMonthEndID, monthEndDate, true, cashFlowTypes.Normal);
            getCashFlow(ref rows, pMonthEndID, monthEndDate, true, cashFlowTypes.CommPaid);
            getCashFlow(ref rows, pMonthEndID, monthEndDate, true, cashFlowTypes.CommWriteOff);
            if (GarletorCache.ExpenseTypes != null)
            {
                for (int count = 0; count < GarletorCache.ExpenseTypes.Count; count++)
                {
                    if (!GarletorCache.ExpenseTypes[count].IsActive || !GarletorCache.ExpenseTypes[count].ShowAsRefund) continue;
                    getCashFlow(ref rows, pMonthEndID, monthEndDate, true, cashFlowTypes.RefundPaid, GarletorCache.ExpenseTypes[count].ExpenseTypeID);
                }
            }

            for (int count = 0; count < rows.Count; count++)
            {
                cashFlowReportRow cashFindRow = rows[count];
                // Reversals that net to zero across all amounts are hidden here.
                if (!mayShow(cashFindRow)) continue;

                // Add data to the excel rows
                mRow = mRow + 1;
                // Identical layout to the main block, so the adjustment amounts fall into the same
                // columns and are picked up by the totals below.
                mExcelView.setCellValue(mRow, 1, cashFindRow.reservationID <= 0 ? "" : cashFindRow.reservationID.ToString());
                if (cashFindRow.arrive != SqlDateTime.MinValue.Value) mExcelView.setCellValue(mRow, 2, cashFindRow.arrive);
                if (cashFindRow.depart != SqlDateTime.MinValue.Value) mExcelView.setCellValue(mRow, 3, cashFindRow.depart);
                if (cashFindRow.guest != string.Empty) mExcelView.setCellValue(mRow, 4, cashFindRow.guest);
                if (cashFindRow.account != string.Empty) mExcelView.setCellValue(mRow, 5, cashFindRow.account);
                if (cashFindRow.DepRec != 0M) mExcelView.setCellValue(mRow, 6, cashFindRow.DepRec);
                if (cashFindRow.PayRec != 0M) mExcelView.setCellValue(mRow, 7, cashFindRow.PayRec);
                if (cashFindRow.CommPaid != 0M) mExcelView.setCellValue(mRow, 8, cashFindRow.CommPaid);
                if (cashFindRow.CommWriteOff != 0M) mExcelView.setCellValue(mRow, 9, cashFindRow.CommWriteOff);
                if (cashFindRow.Refunds != null)
                {
                    int col = 10;
                    for (int count2 = 0; count2 < cashFindRow.Refunds.Count; count2++)
                    {
                        expenseType cc2 = cashFindRow.Refunds[count2];
                        if (cc2.amount != 0M) mExcelView.setCellValue(mRow, col, cc2.amount);
                        mExcelView.setCellFormat(mRow, col, mExcelView.getCurrencyFormat());
                        col = col + 1;
                    }
                }
                mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 3, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 6, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 7, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 8, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 9, mExcelView.getCurrencyFormat());
            }

            // Total row is two rows after the last adjustment row, and the column cursor starts at
            // 6, the first amount column.
            mRow = mRow + 1; mRow = mRow + 1; mCol = 6; mExcelView.setRowFontBold(mRow);

            // Total cash flow Section
            mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow, 1, "Total cash flow activity for the month");

            // Each SUM runs from startDataRow to the row just above the total, covering main rows,
            // the blank spacer, the adjustments heading and adjustment rows. Example: heading at
            // row 2, three main rows at 3 to 5, adjustments heading at 7, two adjustment rows at 8
            // and 9 and the total at 11 give Sum over rows 3 to 10 for that column. The negated
            // reversals therefore reduce the totals.
            mExcelView.setCellSumFormula1(mRow, mCol, "=Sum(" + mExcelView.getCellName(startDataRow, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mCol = mCol + 1;

            mExcelView.setCellSumFormula1(mRow, mCol, "=Sum(" + mExcelView.getCellName(startDataRow, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mCol = mCol + 1;

            mExcelView.setCellSumFormula1(mRow, mCol, "=Sum(" + mExcelView.getCellName(startDataRow, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mCol = mCol + 1;

            mExcelView.setCellSumFormula1(mRow, mCol, "=Sum(" + mExcelView.getCellName(startDataRow, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mCol = mCol + 1;

            // One total per refund column, walked with the same filter as the headings so each
            // formula lines up with its column.
            if (GarletorCache.ExpenseTypes != null)
            {
                foreach (SdlExpenseTypeModel eE in GarletorCache.ExpenseTypes)
                {
                    if (!eE.IsActive || !eE.ShowAsRefund) continue;

                    mExcelView.setCellSumFormula1(mRow, mCol, "=Sum(" + mExcelView.getCellName(startDataRow, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mCol = mCol + 1;
                }
            }

            // After the refund loop, mCol already points one column past the last refund column,
            // so this formula sums that next column.
            mExcelView.setCellSumFormula1(mRow, mCol, "=Sum(" + mExcelView.getCellName(startDataRow, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());

            // Footer
            decimal amount2 = 0M;
            // amount tracks the current footer table total and is reset between the two tables;
            // amount1 keeps running across both; amount2 is the current row's value.
            decimal amount1 = 0M;
            decimal amount = 0M;
            // Two tables follow with the same twelve columns, in which Amount is column 11; the
            // totals rows below write to column 11 directly.
            mRow = mRow + 1; mRow = mRow + 1; mCol = 1;
            mExcelView.setRowFontBold(mRow); mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            // The title is written on its row and mRow then advances, so the bold style,
            // header-range call and headings apply to the next row.
            mExcelView.setCellValue(mRow++, 1, "Future Dated Payments :"); mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setCellValue(mRow, mCol++, "Payment Code");
            mExcelView.setCellValue(mRow, mCol++, "Payment Description");
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");
            mExcelView.setCellValue(mRow, mCol++, "Guest Name");
            mExcelView.setCellValue(mRow, mCol++, "Company");
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            mExcelView.setCellValue(mRow, mCol++, "Remarks");
            mRow++;

            // Lists individual payment transactions, those with a payment type, from month-ends
            // with a lower ID than this one whose effective date is after the last day of this
            // month. Selected column order 0 to 12 is what the loop below reads by index.
            string szSQL2 = @" SELECT T.ReservationID" +
                            ",(SELECT R.DateArrival FROM SdReservations AS R WITH (NOLOCK) WHERE R.ReservationID = T.ReservationID) AS Arrival" +
                            ",(SELECT R.DateDepart FROM SdReservations AS R WITH (NOLOCK) WHERE R.ReservationID = T.ReservationID) AS Depart" +
                            ",(SELECT P.Name FROM GarletorPaymentTypes AS P WITH (NOLOCK) WHERE P.PaymentTypeID = T.PaymentTypeID) AS PayCode" +
                            ",(SELECT P.Description FROM GarletorPaymentTypes AS P WITH (NOLOCK) WHERE P.PaymentTypeID = T.PaymentTypeID) AS PayDescription" +
                            ",T.DateCreated,T.DateEffective,T.BankDate" +
                            ",(SELECT C.FirstName + ' ' + C.LastName FROM  " + GarletorCache.GetSharedTableName("SdContacts") + " AS C WITH (NOLOCK) WHERE C.ContactID = T.ContactID) AS GuestName" +
                            ",(SELECT A.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS A WITH (NOLOCK) WHERE A.AccountID = T.AccountID) AS Company" +
                            ",T.Amount,T.ChangeReason,T.Cancel_TransactionID" +
                            " FROM SdTransactions AS T WITH (NOLOCK) WHERE T.MonthEndID IN " +
                            "(SELECT M.MonthEndID FROM GarletorMonthEnds AS M WITH (NOLOCK) WHERE M.MonthEndID < @MonthEndID) AND T.DateEffective > @LastDayOfMonth" +
                            " AND T.PaymentTypeID IS NOT NULL";
            try
            {
                // Parameters are bound by name; @LastDayOfMonth is midnight of the month's last
                // day. For a 30-day month, it is day 30 with DaysInMonth returning 30.
                DataSet dataSet2 = await HelperClass.GetDataSet2(szSQL2, new List<DBParam>
                    {
                        new DBParam
                        {
                            Name = "@MonthEndID",
                            DBType = DbType.Int32,
                            Value = pMonthEndID
                        },
                        new DBParam
                        {
                            Name = "@LastDayOfMonth",
                            DBType = DbType.DateTime,
                            Value = new DateTime(monthEndDate.Year, monthEndDate.Month, DateTime.DaysInMonth(monthEndDate.Year, monthEndDate.Month))
                        }
                    });

                // Each row resets mCol to 1, and every empty value still advances mCol, so later
                // values stay under their headings.
                foreach (DataRow dataRow in HelperClass.GetDataSetTable(dataSet2).Rows)
                {
                    mCol = 1;
                    // Index 10 is T.Amount; it is added to both the table total and the combined
                    // total before any cell is written.
                    amount2 = DBUtils.SQLObjectGetDecimal(dataRow[10]);
                    amount = amount + amount2; amount1 = amount1 + amount2;

                    // Reservation
                    if (DBUtils.SQLObjectGetId(dataRow[0]) == -1) mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dataRow[0]));

                    // Arrival
                    if (DBUtils.SQLObjectGetDateTime(dataRow[1]) == SqlDateTime.MinValue) mCol++;
                    else { mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[1])); }

                    // Depart
                    if (DBUtils.SQLObjectGetDateTime(dataRow[2]) == SqlDateTime.MinValue) mCol++;
                    else { mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[2])); }

                    // Payment code
                    if (DBUtils.SQLObjectGetString(dataRow[3]) == "") mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[3]));

                    // Payment description
                    if (DBUtils.SQLObjectGetString(dataRow[4]) == "") mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[4]));

                    // Capture date
                    if (DBUtils.SQLObjectGetDateTime(dataRow[5]) == SqlDateTime.MinValue) mCol++;
                    else { mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy HH:mm:ss"); mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[5])); }

                    // Effective date
                    if (DBUtils.SQLObjectGetDateTime(dataRow[6]) == SqlDateTime.MinValue) mCol++;
                    else { mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[6])); }

                    //Bank date
                    if (DBUtils.SQLObjectGetDateTime(dataRow[7]) == SqlDateTime.MinValue) mCol++;
                    else { mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[7])); }

                    // Guest Name
                    if (DBUtils.SQLObjectGetString(dataRow[8]) == "") mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[8]));

                    // Company
                    if (DBUtils.SQLObjectGetString(dataRow[9]) == "") mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[9]));

                    // Amount
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, amount2);

                    // Remarks
                    if (DBUtils.SQLObjectGetString(dataRow[11]) == "") mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[11]));

                    // Format cancelations
                    if (DBUtils.SQLObjectGetId(dataRow[12]) != -1) mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);

                    // One sheet row per transaction; after the loop mRow points at the row used
                    // for this table's total.
                    mRow++;
                }
            }
            catch (Exception ex) { throw new Exception("Could not get payments", ex); }

            // The total shares the row straight after the last listed payment; with no payments it
            // sits directly under the headings.
            mExcelView.setRowFontBold(mRow); mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow, 1, "Total Future Dated Payments");
            mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 11, amount);
            // Cleared so the next table's total counts only its own payments, while amount1 keeps
            // the running sum.
            amount = 0M;

            mRow = mRow + 1; mRow = mRow + 1; mCol = 1;
            mExcelView.setRowFontBold(mRow); mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, 1, "Payments to be applied this month :"); mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setCellValue(mRow, mCol++, "Payment Code");
            mExcelView.setCellValue(mRow, mCol++, "Payment Description");
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");
            mExcelView.setCellValue(mRow, mCol++, "Guest Name");
            mExcelView.setCellValue(mRow, mCol++, "Company");
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            mExcelView.setCellValue(mRow, mCol++, "Remarks");
            mRow++;

            // Same columns as the future dated query, but the effective date must fall from the
            // first to the last day of this month, inclusive at both bounds.
            string szSQL3 = @" SELECT T.ReservationID" +
                            ",(SELECT R.DateArrival FROM SdReservations AS R WITH (NOLOCK) WHERE R.ReservationID = T.ReservationID) AS Arrival" +
                            ",(SELECT R.DateDepart FROM SdReservations AS R WITH (NOLOCK) WHERE R.ReservationID = T.ReservationID) AS Depart" +
                            ",(SELECT P.Name FROM GarletorPaymentTypes AS P WITH (NOLOCK) WHERE P.PaymentTypeID = T.PaymentTypeID) AS PayCode" +
                            ",(SELECT P.Description FROM GarletorPaymentTypes AS P WITH (NOLOCK) WHERE P.PaymentTypeID = T.PaymentTypeID) AS PayDescription" +
                            ",T.DateCreated,T.DateEffective,T.BankDate" +
                            ",(SELECT C.FirstName + ' ' + C.LastName FROM  " + GarletorCache.GetSharedTableName("SdContacts") + " AS C WITH (NOLOCK) WHERE C.ContactID = T.ContactID) AS GuestName" +
                            ",(SELECT A.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS A WITH (NOLOCK) WHERE A.AccountID = T.AccountID) AS Company" +
                            ",T.Amount,T.ChangeReason,T.Cancel_TransactionID" +
                            " FROM SdTransactions AS T WITH (NOLOCK) WHERE T.MonthEndID IN " +
                            "(SELECT M.MonthEndID FROM GarletorMonthEnds AS M WITH (NOLOCK) WHERE M.MonthEndID < @MonthEndID) AND T.DateEffective >= @FirstDayOfMonth AND T.DateEffective <= @LastDayOfMonth" +
                            " AND T.PaymentTypeID IS NOT NULL";
            try
            {
                DataSet dataSet3 = await HelperClass.GetDataSet2(szSQL3, new List<DBParam>
                    {
                        new DBParam
                        {
                            Name = "@MonthEndID",
                            DBType = DbType.Int32,
                            Value = pMonthEndID
                        },
                        new DBParam
                        {
                            Name = "@FirstDayOfMonth",
                            DBType = DbType.DateTime,
                            Value = new DateTime(monthEndDate.Year, monthEndDate.Month, 1)
                        },
                        new DBParam
                        {
                            Name = "@LastDayOfMonth",
                            DBType = DbType.DateTime,
                            Value = new DateTime(monthEndDate.Year, monthEndDate.Month, DateTime.DaysInMonth(monthEndDate.Year, monthEndDate.Month))
                        }
                    });

                // Same per-cell handling as the future dated table, including blank skips and red
                // font for rows whose cancellation ID reads other than -1.
                foreach (DataRow dataRow in HelperClass.GetDataSetTable(dataSet3).Rows)
                {
                    mCol = 1;
                    amount2 = DBUtils.SQLObjectGetDecimal(dataRow[10]);
                    // amount restarted from zero after the previous table, so it holds only this
                    // table; amount1 continues from the future dated total.
                    amount = amount + amount2; amount1 = amount1 + amount2;

                    // Reservation
                    if (DBUtils.SQLObjectGetId(dataRow[0]) == -1) mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dataRow[0]));

                    // Arrival
                    if (DBUtils.SQLObjectGetDateTime(dataRow[1]) == SqlDateTime.MinValue) mCol++;
                    else { mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[1])); }

                    // Depart
                    if (DBUtils.SQLObjectGetDateTime(dataRow[2]) == SqlDateTime.MinValue) mCol++;
                    else { mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[2])); }

                    // Payment code
                    if (DBUtils.SQLObjectGetString(dataRow[3]) == "") mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[3]));

                    // Payment description
                    if (DBUtils.SQLObjectGetString(dataRow[4]) == "") mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[4]));

                    // Capture date
                    if (DBUtils.SQLObjectGetDateTime(dataRow[5]) == SqlDateTime.MinValue) mCol++;
                    else { mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy HH:mm:ss"); mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[5])); }

                    // Effective date
                    if (DBUtils.SQLObjectGetDateTime(dataRow[6]) == SqlDateTime.MinValue) mCol++;
                    else { mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[6])); }

                    //Bank date
                    if (DBUtils.SQLObjectGetDateTime(dataRow[7]) == SqlDateTime.MinValue) mCol++;
                    else { mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[7])); }

                    // Guest Name
                    if (DBUtils.SQLObjectGetString(dataRow[8]) == "") mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[8]));

                    // Company
                    if (DBUtils.SQLObjectGetString(dataRow[9]) == "") mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[9]));

                    // Amount
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, amount2);

                    // Remarks
                    if (DBUtils.SQLObjectGetString(dataRow[11]) == "") mCol++;
                    else mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[11]));

                    // Format cancelations
                    if (DBUtils.SQLObjectGetId(dataRow[12]) != -1) mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);

                    mRow++;
                }
            }
            catch (Exception ex) { throw new Exception("Could not get payments", ex); }

            mExcelView.setRowFontBold(mRow); mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow, 1, "Total Payments to be applied this month");
            mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
            // Written as a plain value, not a formula, so editing the listed amounts in the sheet
            // does not change it.
            mExcelView.setCellValue(mRow, 11, amount);

            // Footer
            mRow = mRow + 1; mRow = mRow + 1; mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 6, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow, 1, "Total Payments received in previous months to be applied this month plus future dated payments held");
            mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
            // Combined total of both footer tables. Example: future dated payments summing to 300
            // and payments applied this month summing to 200 give 500.
            mExcelView.setCellValue(mRow, 11, amount1);
        }

        /// <summary>
        /// Get a list of Cashflows for the cashflows report
        /// </summary>
        private void getCashFlow(ref List<cashFlowReportRow> pRows, int pMonthEndID, DateTime monthEndDate, bool isCancelled, cashFlowTypes pType)
        {
            // Used for every flow type except refunds; -1 is passed as the expense type ID, which
            // only the RefundPaid branch puts into the SQL.
            getCashFlow(ref pRows, pMonthEndID, monthEndDate, isCancelled, pType, -1);
        }

        /// <summary>
        /// Get a list of Cashflows for the cashflows report
        /// </summary>
        private void getCashFlow(ref List<cashFlowReportRow> pRows, int pMonthEndID, DateTime monthEndDate, bool isCancelled, cashFlowTypes pType, int expTypeID)
        {
            // cashFindRow and cashExpenseType are reused across every result row; the not-found
            // path overwrites every field and assigns a new Refunds list before adding, so nothing
            // from an earlier row's amounts carries over.
            expenseType cashExpenseType = new expenseType();
            cashFlowReportRow cashFindRow = new cashFlowReportRow();
            bool isFound = false;
            string szComment = "";
            // Sums amounts per reservation and account for one month-end, negating the sum for
            // reversals. The query also pulls arrival, departure, the reservation contact's last
            // name and the account name. The month-end ID is an int written straight into the
            // text.
            string szSql = " SELECT" + (isCancelled ? " SUM(T.Amount * -1)" : " SUM(T.Amount)") + ",T.ReservationID,T.AccountID,(SELECT TOP 1 R.DateArrival FROM " +
                           "SdReservations R WITH (NOLOCK) WHERE R.ReservationID=T.ReservationID)" + ",(SELECT TOP 1 R.DateDepart FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=T.ReservationID)" +
                           ",(SELECT TOP 1 C.Lastname FROM " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.Contactid=(SELECT TOP 1 Contactid FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=T.ReservationID))" +
                           ",(SELECT TOP 1 A.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=T.AccountID) FROM SdTransactions T WITH (NOLOCK) WHERE T.MonthEndID = " + pMonthEndID.ToString();

            // A reversal here is a transaction in this month-end that points at another
            // transaction belonging to a different, non-null month-end. That other transaction
            // must point back at it, and it must have been changed on or before the month-end
            // date. Only payments or expense type 6 qualify.
            if (isCancelled)
            {
                // Cancellations
                szSql += " AND T.Cancel_TransactionID IS NOT NULL";
                szSql = szSql + " AND (T.PaymentTypeID IS NOT NULL OR (T.ExpenseTypeID IS NOT NULL AND T.ExpenseTypeID=" + 6.ToString() + "))";
                szSql = szSql + " AND T.DateChanged<=@DateChanged AND T.TransactionID IN (SELECT C.Cancel_TransactionID FROM SdTransactions C WITH (NOLOCK) WHERE " +
                                "C.TransactionID=T.Cancel_TransactionID AND C.MonthEndID IS NOT NULL AND C.MonthEndID<>" + pMonthEndID.ToString() + ")";
            }

            // Refunds paid
            if (pType == cashFlowTypes.RefundPaid)
            {
                // Refund rows are filtered to the single expense type passed in, so each refund
                // column needs its own call.
                szSql = szSql + " AND T.ExpenseTypeID=" + expTypeID.ToString() + " AND T.ExpenseTypeID IS NOT NULL";
            }
            // Deposit
            else if (pType == cashFlowTypes.Deposit) { szSql += " AND T.DateEffective>@DateArrival AND T.ReservationID IS NOT NULL AND T.PaymentTypeID IS NOT NULL"; }
            // Normal payment
            else if (pType == cashFlowTypes.Normal) { szSql += " AND (T.ReservationID IS NULL OR (T.DateEffective<=@DateArrival AND " + "T.ReservationID IS NOT NULL)) AND T.PaymentTypeID IS NOT NULL"; }
            // Commission paid
            else if (pType == cashFlowTypes.CommPaid)
            {
                // Only rows marked with commission paid and expense type 6 count. Positive amounts
                // are taken for the main pass and negative ones for reversals, and those are
                // negated again by the SUM.
                szSql = szSql + " AND T.CommissionPaid=" + DatabaseHandler.SQLBoolean(true) + (isCancelled ? " AND T.Amount<0" : " AND T.Amount>0") +
                        " AND T.ExpenseTypeID=" + 6.ToString() + " AND T.ExpenseTypeID IS NOT NULL";
            }
            // Commission written off
            else if (pType == cashFlowTypes.CommWriteOff)
            {
                szSql = szSql + " AND T.CommissionPaid=" + DatabaseHandler.SQLBoolean(true) + (isCancelled ? " AND T.Amount<0" : " AND T.Amount>0") +
                        " AND T.ExpenseTypeID=" + 14.ToString() + " AND T.ExpenseTypeID IS NOT NULL";
            }

            // Grouping is by reservation and account, so one reservation paid through two accounts
            // yields two result rows that the matching loop below then folds into one report row.
            szSql += " GROUP BY T.ReservationID, T.AccountID ORDER BY T.ReservationID";
            try
            {
                // Allows a null list to be passed through the ref parameter; it is replaced by an
                // empty one.
                if (pRows == null) { pRows = new List<cashFlowReportRow>(); }

                DBParam dBParam2;
                List<DBParam> parameters = new List<DBParam>();
                // Parameters are added only when their placeholder appears in the SQL:
                // @DateChanged for reversals, and @DateArrival for deposit and normal queries.
                if (isCancelled)
                {
                    dBParam2 = new DBParam()
                    {
                        Name = "@DateChanged",
                        DBType = DbType.DateTime,
                        Value = monthEndDate
                    };
                    parameters.Add(dBParam2);
                }
                if (pType == cashFlowTypes.Normal || pType == cashFlowTypes.Deposit)
                {
                    dBParam2 = new DBParam()
                    {
                        Name = "@DateArrival",
                        DBType = DbType.DateTime,
                        Value = monthEndDate
                    };
                    parameters.Add(dBParam2);
                }

                // This call blocks on the async query rather than awaiting it.
                DataTable dataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(szSql, parameters).Result);
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    // Get transaction amount
                    decimal decimalValue1 = DBUtils.SQLObjectGetDecimal(dataRow[0]);
                    // Zero sums are dropped for the main pass only; zero reversals are still built
                    // into rows and later hidden by mayShow.
                    if (!isCancelled && decimalValue1 == 0M) continue;

                    // Get the reservation id
                    int id1 = DBUtils.SQLObjectGetId(dataRow[1]);
                    // Column positions follow the SELECT: 0 sum, 1 reservation, 2 account, 3
                    // arrival, 4 departure, 5 guest last name, 6 account name.
                    int id2 = DBUtils.SQLObjectGetId(dataRow[2]);
                    DateTime dateTime1 = DBUtils.SQLObjectGetDateTime(dataRow[3]);
                    DateTime dateTime2 = DBUtils.SQLObjectGetDateTime(dataRow[4]);
                    string item1 = DBUtils.SQLObjectGetString(dataRow[5]);
                    string item2 = DBUtils.SQLObjectGetString(dataRow[6]);
                    // Without a reservation or an account both name fields read "Casual Sales";
                    // with only an account, the guest field reads "Debtor" and the account name is
                    // kept.
                    if (id1 <= 0 && id2 <= 0) { item1 = "Casual Sales"; item2 = "Casual Sales"; }
                    else if (id1 <= 0 && id2 > 0)
                    {
                        item1 = "Debtor";
                    }

                    // Find booking already added
                    isFound = false;
                    // Reversals skip matching entirely, so each grouped reversal becomes its own
                    // sheet row.
                    if (!isCancelled)
                    {
                        for (int count = 0; count < pRows.Count; count++)
                        {
                            cashFindRow = pRows[count];
                            // Rows with a reservation match on reservation ID alone, whatever the
                            // account. Rows without one need the same reservation ID and the same
                            // account ID. Example: reservation 42 paid via accounts 7 and 9 merges
                            // into one row keeping the first row's names, while two casual sales
                            // groups both without reservation or account also merge.
                            if ((id1 > 0 && cashFindRow.reservationID == id1) || (cashFindRow.reservationID == id1 && cashFindRow.accountID == id2))
                            {
                                isFound = true;
                                // The amount is added to the column for this flow type and the row
                                // is stored back at its index so the list holds the new total.
                                if (pType == cashFlowTypes.CommPaid) { cashFindRow.CommPaid += decimalValue1; pRows[count] = cashFindRow; break; }
                                else if (pType == cashFlowTypes.CommWriteOff) { cashFindRow.CommWriteOff += decimalValue1; pRows[count] = cashFindRow; break; }
                                else if (pType == cashFlowTypes.Deposit) { cashFindRow.DepRec += decimalValue1; pRows[count] = cashFindRow; break; }
                                else if (pType == cashFlowTypes.Normal) { cashFindRow.PayRec += decimalValue1; pRows[count] = cashFindRow; break; }
                                else if (pType == cashFlowTypes.RefundPaid && cashFindRow.Refunds != null)
                                {
                                    // Adds to the refund entry whose type ID matches; the outer
                                    // loop stops after this whether or not an entry matched.
                                    for (int count1 = 0; count1 < cashFindRow.Refunds.Count; count1++)
                                    {
                                        cashExpenseType = cashFindRow.Refunds[count1];
                                        if (cashExpenseType.expTypeID == expTypeID)
                                        {
                                            cashExpenseType.amount += decimalValue1;
                                            cashFindRow.Refunds[count1] = cashExpenseType;
                                            pRows[count] = cashFindRow;
                                            break;
                                        }
                                    }
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Booking not found
                    if (!isFound)
                    {
                        // A new row starts with all amounts at zero and only the current flow
                        // type's amount filled in.
                        cashFindRow.reservationID = id1;
                        cashFindRow.accountID = id2;
                        cashFindRow.arrive = dateTime1;
                        cashFindRow.depart = dateTime2;
                        cashFindRow.guest = item1;
                        cashFindRow.account = item2;
                        cashFindRow.description = szComment;
                        cashFindRow.PayRec = 0M;
                        cashFindRow.DepRec = 0M;
                        cashFindRow.CommWriteOff = 0M;
                        cashFindRow.CommPaid = 0M;

                        // Refunds
                        cashFindRow.Refunds = new List<expenseType>();
                        // Builds one zero entry per active ShowAsRefund expense type, in cache
                        // order, which fixes the refund column each entry is printed in.
                        if (GarletorCache.ExpenseTypes != null)
                        {
                            for (int count = 0; count < GarletorCache.ExpenseTypes.Count; count++)
                            {
                                if (GarletorCache.ExpenseTypes[count].IsActive && GarletorCache.ExpenseTypes[count].ShowAsRefund)
                                {
                                    cashExpenseType.amount = 0M;
                                    cashExpenseType.expTypeID = GarletorCache.ExpenseTypes[count].ExpenseTypeID;
                                    cashFindRow.Refunds.Add(cashExpenseType);
                                }
                            }
                        }

                        // Commissions paid
                        if (pType == cashFlowTypes.CommPaid)
                        {
                            cashFindRow.CommPaid = decimalValue1;
                            pRows.Add(cashFindRow);
                        }
                        // Commission written off
                        else if (pType == cashFlowTypes.CommWriteOff)
                        {
                            cashFindRow.CommWriteOff = decimalValue1;
                            pRows.Add(cashFindRow);
                        }
                        // Deposit
                        else if (pType == cashFlowTypes.Deposit)
                        {
                            cashFindRow.DepRec = decimalValue1;
                            pRows.Add(cashFindRow);
                        }
                        // Normal
                        else if (pType == cashFlowTypes.Normal)
                        {
                            cashFindRow.PayRec = decimalValue1;
                            pRows.Add(cashFindRow);
                        }
                        // Refunds
                        else if (pType == cashFlowTypes.RefundPaid && cashFindRow.Refunds != null)
                        {
                            // The new row is added only once its matching refund entry is found.
                            // Callers pass only active ShowAsRefund IDs, which this freshly built
                            // list contains.
                            for (int count = 0; count < cashFindRow.Refunds.Count; count++)
                            {
                                cashExpenseType = cashFindRow.Refunds[count];
                                if (cashExpenseType.expTypeID == expTypeID)
                                {
                                    cashExpenseType.amount += decimalValue1;
                                    cashFindRow.Refunds[count] = cashExpenseType;
                                    pRows.Add(cashFindRow);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { throw new Exception("Could not load the data", ex); }
        }

        /// <summary>
        /// Get Month-end date
        /// </summary>
        private async Task<DateTime> getMonthEndDate(int pMonthEndID)
        {
            // Falls back to the current date when the month-end ID has no row; if several rows
            // come back, the last one read wins.
            DateTime monthEndDate = Methods.GetCurrentDate();
            try
            {
                foreach (DataRow dataRow in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT MonthEndDate FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), "")).Rows) { monthEndDate = DBUtils.SQLObjectGetDateTime(dataRow[0]); }
            }
            catch (Exception ex) { throw new Exception("Could not get Month-end Date", ex); }
            return monthEndDate;
        }

        /// <summary>
        /// Check if the row is supposed to be displayed
        /// </summary>
        private bool mayShow(cashFlowReportRow cashFindRow)
        {
            // A row is shown when any of its amounts, including any refund entry, is non-zero. A
            // reversal group summing to zero is hidden.
            if (cashFindRow.DepRec != 0M) return true;
            if (cashFindRow.PayRec != 0M) return true;
            if (cashFindRow.CommPaid != 0M) return true;
            if (cashFindRow.CommWriteOff != 0M) return true;
            if (cashFindRow.Refunds != null)
            {
                // Refunds
                foreach (expenseType Refund in cashFindRow.Refunds) { if (Refund.amount != 0M) return true; }
            }

            return false;
        }

        /// <summary>
        /// Excel column tracker
        /// </summary>
        private int mCol = 1;

        /// <summary>
        /// Excel row tracker
        /// </summary>
        private int mRow = 1;
    }
}
