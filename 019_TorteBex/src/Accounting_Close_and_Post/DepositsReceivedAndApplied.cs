/*
 * Builds a close report listing deposits taken against reservations as an Excel sheet, then
 * converts that sheet into a ReportModel. DepositsReceivedAndAppliedReport writes the headers and
 * rows through the excelView wrapper, moving a row and column cursor held in mRow and mCol. It
 * calls getDeposits once for received deposits and, when the export ID is above 1, a second time
 * for applied deposits. getDeposits builds one SQL query whose filter depends on the export ID and
 * the applied flag, and returns the result table. Each returned row goes to the company half or
 * the guest half of the sheet, depending on whether an account name came back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;

using ClosedXML.Excel;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

using BelraBex;

using DatabaseHandlers;

namespace TorteBex.Accounting_Close_and_Post
{
    /// <summary>
    /// Holds the sheet and its write cursor as instance state, so one report is built per call and
    /// each call starts the sheet and cursor afresh.
    /// </summary>
    public class DepositsReceivedAndApplied
    {
        /// <summary>
        /// Replaced with a new sheet on every call to DepositsReceivedAndAppliedReport, and handed
        /// to the report converter at the end.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Current 1-based column. It is reset to 1 at the start of each header and data row, then
        /// advanced with post-increment after each cell is written.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Current 1-based row. It starts at 1 for the title and only moves down, so the applied
        /// section is placed below the received section's totals.
        /// </summary>
        private int mRow;

        /// <summary>
        /// pExportId picks the close, and pCloseDate and pPrevCloseDate bound its date range. The
        /// sheet has nine columns: dates in 1–3, invoice in 4, company name and amount in 5–6,
        /// folio in 7, and guest name and amount in 8–9.
        /// </summary>
        public async Task<ReportModel> DepositsReceivedAndAppliedReport(int pExportId, DateTime pCloseDate, decimal pOpenBal, DateTime pPrevCloseDate)
        {
            List<string> description = new List<string>();
            int exportID = pExportId;
            DateTime startDate;
            DateTime endDate;
            // For close 1, start and end are both the close date. Close 1 never reaches the
            // applied section, which needs an ID above 1, so its start date is never queried.
            if (exportID == 1)
            {
                endDate = startDate = pCloseDate;
            }
            else
            {
                startDate = Convert.ToDateTime(pPrevCloseDate);
                endDate = Convert.ToDateTime(pCloseDate);
            }
            string header = "Deposits Received";
            int totalCol = 0;

            // These lines become the report description given to the converter. The ID and end
            // date are shown in the first line, for example "Close no : 5 - 31/03/2024".
            description.Add("Deposits Received & Applied on Close no : " + exportID + " - " + endDate.ToString("dd/MM/yyyy"));
            description.Add("This report details all deposits received that fall within the close.");
            description.Add("The report also details all deposits that appear on a prior close where the effective date of the deposit falls within the close selected. (Applied Deposits)");
            excelView = new ClosedXML("Deposits Received");

            mCol = 1;
            mRow = 1;
            excelView.setRowFontBold(mRow);
            // Row 1 holds the section title. Post-increment moves to row 2, which is made bold for
            // the column headings.
            excelView.setCellValue(mRow++, mCol, "Deposits Received");
            excelView.setRowFontBold(mRow);
            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Created Date");
            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Bank Date");
            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Effective Date");
            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setCellValue(mRow, mCol++, "Invoice #");
            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setCellValue(mRow, mCol++, "Company Allocation");
            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            // Column 6 holds the company amount, so it gets the currency format from the wrapper.
            // Column 9 gets the same format further down.
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol++, "Amount");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(mRow, mCol++, "Folio");
            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setCellValue(mRow, mCol++, "Guest Allocation");
            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol++, "Amount");

            decimal accountTotal = 0;
            decimal guestTotal = 0;
            mRow++;
            // The end date is passed as both bounds, and this branch of getDeposits reads only
            // @EndDate. Example: for close 5 ending 31/03, it lists deposits exported on close 5
            // or earlier whose effective date is after 31/03.
            DataTable table = await getDeposits(exportID, endDate, endDate, false);
            foreach (DataRow row in table.Rows)
            {
                mCol = 1;
                // Indexes 0–7 follow the SELECT order in getDeposits: created, bank and effective
                // dates, invoice, account name, contact name, amount and reservation.
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[0]).ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[1]).ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[2]).ToString("dd/MM/yyyy"));
                // An ID of zero or less is shown as an empty cell rather than "0".
                excelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row[3]) > 0 ? DBUtils.SQLObjectGetId(row[3]).ToString() : ""));
                int resID = DBUtils.SQLObjectGetId(row[7]);

                // Once the four fixed columns are written, the cursor stands at column 5. That
                // column is remembered so the totals rows can line up under the allocation
                // columns.
                totalCol = mCol;
                // A non-empty account name puts the deposit in the company half: name in 5, amount
                // in 6, reservation in 7. Only these amounts are added to accountTotal.
                if (!string.IsNullOrEmpty(DBUtils.SQLObjectGetString(row[4])))
                {
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[4]));
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row[6]));
                    accountTotal += DBUtils.SQLObjectGetDecimal(row[6]);
                    excelView.setCellValue(mRow, mCol++, (resID > 0 ? resID.ToString() : ""));
                }
                else
                {
                    // Guest rows leave columns 5 and 6 empty. They put the reservation in 7, the
                    // contact name in 8 and the amount in 9, and add that amount to guestTotal.
                    mCol++;
                    mCol++;
                    excelView.setCellValue(mRow, mCol++, (resID > 0 ? resID.ToString() : ""));

                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[5]));
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row[6]));
                    guestTotal += DBUtils.SQLObjectGetDecimal(row[6]);
                }

                mRow++;
            }
            // With totalCol at 5, the totals row has "Company Total" in 5 and its sum in 6, leaves
            // 7 empty, and has "Guest Total" in 8 and its sum in 9. guestCol keeps 8 so "Grand
            // Total" lands in the same column on the next row.
            int accountCol = totalCol;
            excelView.setRowFontBold(mRow);
            excelView.setCellAlignment(mRow, accountCol, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(mRow, accountCol++, "Company Total");
            excelView.setCellValue(mRow, accountCol++, accountTotal);
            accountCol++;
            excelView.setCellAlignment(mRow, accountCol, XLDrawingHorizontalAlignment.Right);
            int guestCol = accountCol;
            excelView.setCellValue(mRow, accountCol++, "Guest Total");
            excelView.setCellValue(mRow, accountCol++, guestTotal);

            mRow++;
            excelView.setRowFontBold(mRow);
            excelView.setCellAlignment(mRow, guestCol, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(mRow, guestCol++, "Grand Total");
            excelView.setCellValue(mRow, guestCol++, accountTotal + guestTotal);
            // The applied section appears only for closes after the first. It starts two rows
            // below the grand total and repeats the same nine-column layout.
            if (exportID > 1)
            {
                mCol = 1;
                mRow++;
                mRow++;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Deposits Applied");
                excelView.setRowFontBold(mRow);
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Created Date");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Bank Date");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Effective Date");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setCellValue(mRow, mCol++, "Invoice #");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setCellValue(mRow, mCol++, "Company Allocation");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setCellValue(mRow, mCol++, "Amount");

                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "Folio");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setCellValue(mRow, mCol++, "Guest Allocation");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setCellValue(mRow, mCol++, "Amount");

                // Totals are reset so the applied section sums only its own rows.
                accountTotal = 0;
                guestTotal = 0;
                mRow++;
                // Uses the full range between the previous and the current close. Example: close
                // 5, previous close 28/02, close 31/03 lists deposits exported on closes 1–4 whose
                // effective date falls after 28/02 and up to 31/03.
                table = await getDeposits(exportID, startDate, endDate, true);
                foreach (DataRow row in table.Rows)
                {
                    mCol = 1;
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[0]).ToString("dd/MM/yyyy"));
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[1]).ToString("dd/MM/yyyy"));
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[2]).ToString("dd/MM/yyyy"));
                    excelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row[3]) > 0 ? DBUtils.SQLObjectGetId(row[3]).ToString() : ""));
                    int resID = DBUtils.SQLObjectGetId(row[7]);

                    totalCol = mCol;
                    if (!string.IsNullOrEmpty(DBUtils.SQLObjectGetString(row[4])))
                    {
                        excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[4]));
                        excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row[6]));
                        accountTotal += DBUtils.SQLObjectGetDecimal(row[6]);
                        excelView.setCellValue(mRow, mCol++, (resID > 0 ? resID.ToString() : ""));
                    }
                    else
                    {
                        mCol++;
                        mCol++;
                        excelView.setCellValue(mRow, mCol++, (resID > 0 ? resID.ToString() : ""));

                        excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[5]));
                        excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row[6]));
                        guestTotal += DBUtils.SQLObjectGetDecimal(row[6]);
                    }

                    mRow++;
                }
                accountCol = totalCol;
                // Only the applied section rounds its totals to two places. The grand total is
                // rounded again after the two rounded parts are added.
                guestTotal = Math.Round(guestTotal, 2);
                accountTotal = Math.Round(accountTotal, 2);
                decimal grdTotal = Math.Round(accountTotal + guestTotal, 2);
                excelView.setRowFontBold(mRow);
                excelView.setCellAlignment(mRow, accountCol, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, accountCol++, "Company Total");
                excelView.setCellValue(mRow, accountCol++, accountTotal);
                accountCol++;
                excelView.setCellAlignment(mRow, accountCol, XLDrawingHorizontalAlignment.Right);
                guestCol = accountCol;
                excelView.setCellValue(mRow, accountCol++, "Guest Total");
                excelView.setCellValue(mRow, accountCol++, guestTotal);

                mRow++;
                excelView.setRowFontBold(mRow);
                excelView.setCellAlignment(mRow, guestCol, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, guestCol++, "Grand Total");
                excelView.setCellValue(mRow, guestCol++, grdTotal);
            }

            // The close date is given as both date arguments, and the second list is passed empty.
            // The converter turns the built sheet, header and description into the returned model.
            ReportConverter.FromExcelReport report = new ReportConverter.FromExcelReport(excelView, header, new List<string>(), description, pCloseDate, pCloseDate, false);
            return report.GetReportViewer();
        }
        /// <summary>
        /// Returns rows of deposit transactions that have a payment type, a reservation and an
        /// export ID above zero, narrowed further by the export ID and pApplied. The columns come
        /// back in the fixed order that the caller reads by index.
        /// </summary>
        private async Task<DataTable> getDeposits(int pExportID, DateTime pStartDate, DateTime pEndDate, bool pApplied)
        {
            List<Infrastructure.Common.Structs.DBParam> sqlParams = new List<Infrastructure.Common.Structs.DBParam>();
            Infrastructure.Common.Structs.DBParam sqlParam = new Infrastructure.Common.Structs.DBParam();
            sqlParam.Name = "@StartDate";
            sqlParam.DBType = DbType.DateTime;
            // Both parameters drop the time of day, so a close date that carries a time still
            // covers its whole day.
            sqlParam.Value = pStartDate.Date;
            sqlParams.Add(sqlParam);

            sqlParam = new Infrastructure.Common.Structs.DBParam();
            sqlParam.Name = "@EndDate";
            sqlParam.DBType = DbType.DateTime;
            sqlParam.Value = pEndDate.Date;
            sqlParams.Add(sqlParam);

            // The invoice subquery takes the first non-cancelled invoice link for the transaction,
            // and gives NULL when none exists. The guest name joins first and last names with
            // NULLs treated as empty. The account and contact table names come from
            // SdlCache.GetSharedTableName rather than being fixed.
            string sql = "SELECT DateCreated,BankDate,DateEffective,(SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + "),(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdTransactions.AccountID),(SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID=SdTransactions.ContactID),Amount,ReservationID FROM SdTransactions WITH (NOLOCK) WHERE PaymentTypeID IS NOT NULL AND Pastel_ExportID>0 AND ReservationID IS NOT NULL";
            // A zero or negative export ID ignores export numbers. It keeps deposits banked on or
            // before the start date whose effective date is later.
            if (pExportID <= 0)
            {
                sql = sql + " AND " + DBUtils.SQLSetDateNoTimeStr("BankDate") + "<=" + DBUtils.SQLSetDateNoTimeStr("@StartDate") + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + ">" + DBUtils.SQLSetDateNoTimeStr("@StartDate");
            }
            else
            {
                if (pApplied)
                {
                    // Applied deposits were exported on an earlier close, and their effective date
                    // falls after the start date and on or before the end date. The export ID is
                    // an int, so it is written into the SQL as digits.
                    sql = sql + " AND Pastel_ExportID<" + pExportID.ToString() + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + ">" + DBUtils.SQLSetDateNoTimeStr("@StartDate") + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + "<=" + DBUtils.SQLSetDateNoTimeStr("@EndDate");

                }
                else
                {
                    // Received deposits were exported on this close or an earlier one, and still
                    // have an effective date after the close's end date.
                    sql = sql + " AND Pastel_ExportID<=" + pExportID.ToString() + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + ">" + DBUtils.SQLSetDateNoTimeStr("@EndDate");
                }
            }
            DataSet ds = await HelperClass.GetDataSet2(sql, sqlParams);
            // GetDataSetTable picks the table that is returned to the caller from the data set.
            DataTable table = HelperClass.GetDataSetTable(ds);

            return table;
        }

    }

}
