/*
 * Builds a report of transactions whose effective date falls in a chosen range and that have no
 * link to an invoice row with the requested cancelled flag, split into up to three blocks:
 * charges, expenses and payments. AllUninvoicedTransactionsReport sets up the builder, currency
 * symbol and a twelve-column section, then hands it to buildSections. buildSections runs one SQL
 * query per enabled block, each built by the string helpers at the end of the file and run by
 * FetchUninvoicedData. It appends header rows, then either data rows followed by a totals row or a
 * single no-data row. The running tax and amount totals live in fields that addDataRows adds to
 * and addTotalsRow prints and resets, so each block's totals stay separate.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Debtors
{
    /// <summary>
    /// The report method must run first, because it creates mBuilder and reads mCurrencySymbol, and
    /// every row and cell helper below depends on them.
    /// </summary>
    public class AllUninvoicedTransactions
    {
        /// <summary>
        /// Running totals for the block being built: addDataRows adds each row's tax here, and
        /// addTotalsRow prints the sum and sets it back to zero.
        /// </summary>
        private decimal mTotalUnInvTax;
        /// <summary>
        /// Running total of the Amount column, kept and reset the same way as mTotalUnInvTax.
        /// </summary>
        private decimal mTotalUnInvAmount;

        /// <summary>
        /// Created fresh on each report call and shared by all the row and cell helpers.
        /// </summary>
        private ReportBuilder mBuilder;
        /// <summary>
        /// Read once per report from the active venue, then used by formatAmount for every tax and
        /// amount cell.
        /// </summary>
        private string mCurrencySymbol;

        /// <summary>
        /// Returns one report holding a single section. The raw start and end dates are stored on
        /// the model, while FetchUninvoicedData widens the end date for the queries themselves.
        /// </summary>
        public async Task<ReportModel> AllUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            List<string> lHelp = new List<string>();
            lHelp.Add("All Uninvoiced Transactions");
            lHelp.Add("This report generates a list of all uninvoiced transactions or any transactions that havent been allocated to a company yet, where the effective date of the transaction falls between a user specified time period.");
            lHelp.Add("User is given the option to display charges, expenses or payments, if not all. Transactions recorded on a debtor account as well as reservation transactions are listed.");
            lHelp.Add("All transactions are sorted in order of the transactions effective date.");

            mBuilder = new ReportBuilder();

            mCurrencySymbol = GarletorCache.ActiveVenue.CurrencySymbol;

            ReportModel report = new ReportModel("All Uninvoiced Transactions", new List<string>(), lHelp, pStartDate, pEndDate, false);

            ReportModel.Section section = mBuilder.NewSection();

            // Labels the first column after the first enabled block, checked in the order charges,
            // expenses, payments. For example, pCharges false and pExpenses true gives "Expenses".
            // If no flag is set, the label is "Payments", yet buildSections adds no rows.
            string lType = pCharges ? "Charges" : pExpenses ? "Expenses" : "Payments";

            // Twelve columns, in the same order as the twelve fields from getSelectColumns and the
            // twelve cells added per header, data and totals row. Adding or removing a column
            // means changing all of these together.
            section.Columns.Add(mBuilder.NewColumn(lType, true, false, "", "", 0, 0, 135, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 162, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 72, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 135, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 225, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 225, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 135, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 108, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 108, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 135, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));

            // The section is filled completely before it is attached to the report.
            await buildSections(section, pStartDate, pEndDate, pCharges, pExpenses, pPayments);


            // add section
            report.AddSection(section);

            return report;
        }

        /// <summary>
        /// Each enabled block runs in the fixed order charges, expenses, payments, and each query
        /// is awaited before the next one starts. All blocks append to the one section passed in.
        /// </summary>
        private async Task buildSections(ReportModel.Section pSection, DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            // Keeps only transactions tied to an account or a reservation. Expenses and payments
            // use this filter; the charges SQL applies the same rule inside its own candidate
            // step.
            string lWhereBase = " AND (SdTransactions.AccountID IS NOT NULL OR SdTransactions.ReservationID IS NOT NULL) ";
            // TransactionID breaks ties, so rows sharing an effective date come out in a
            // repeatable order.
            string lOrderStr = " ORDER BY SdTransactions.DateEffective, SdTransactions.TransactionID";

            // Charges
            if (pCharges)
            {
                addSectionHeaderRows(pSection, "Charges");

                // Charges use the temp-table query. The type name joins product name and
                // description, and falls back to an empty string when the combined value is null.
                DataTable lDT = await FetchUninvoicedData(pStartDate, pEndDate, getUninvoicedChargesSQL("ISNULL(prod.Name + ' - ' + prod.Description, '')",
                                                                                                        "LEFT JOIN GarletorProducts prod WITH (NOLOCK) ON prod.ProductID = SdTransactions.ProductID",
                                                                                                        lOrderStr, false));   

                // A totals row is added only when there is data. The no-data path leaves the
                // running totals at zero for the next block.
                if (lDT.Rows.Count > 0)
                {
                    addDataRows(pSection, lDT);
                    addTotalsRow(pSection);
                }
                else
                {
                    addNoDataRows(pSection);
                }
            }

            // Expenses
            if (pExpenses)
            {
                addSectionHeaderRows(pSection, "Expenses");

                // Expenses are limited to transactions that carry an expense type.
                DataTable lDT = await FetchUninvoicedData(pStartDate, pEndDate, getUninvoicedSQL("ISNULL(et.Name, '')",
                                                                                                 lWhereBase + " AND SdTransactions.ExpenseTypeID IS NOT NULL ",
                                                                                                 "LEFT JOIN GarletorExpenseTypes et WITH (NOLOCK) ON et.ExpenseTypeID = SdTransactions.ExpenseTypeID",
                                                                                                 lOrderStr, false));
                if (lDT.Rows.Count > 0)
                {
                    addDataRows(pSection, lDT);
                    addTotalsRow(pSection);
                }
                else
                {
                    addNoDataRows(pSection);
                }
            }

            // Payments
            if (pPayments)
            {
                addSectionHeaderRows(pSection, "Payments");

                // Payments need a payment type and exclude type 31. That value is formatted into
                // the SQL text as a literal, not passed as a parameter.
                DataTable lDT = await FetchUninvoicedData(pStartDate, pEndDate, getUninvoicedSQL("ISNULL(pt.Name, '')",
                                                                                                 lWhereBase + string.Format(" AND (SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PaymentTypeID <> {0}) ", 31),
                                                                                                 "LEFT JOIN GarletorPaymentTypes pt WITH (NOLOCK) ON pt.PaymentTypeID = SdTransactions.PaymentTypeID",
                                                                                                 lOrderStr, false));
                if (lDT.Rows.Count > 0)
                {
                    addDataRows(pSection, lDT);
                    addTotalsRow(pSection);
                }
                else
                {
                    addNoDataRows(pSection);
                }
            }
        }

        /// <summary>
        /// Adds two rows: a title row with a single cell, then a sticky column-header row with
        /// twelve cells. Tax and Amount are right-aligned to match the data cells beneath them.
        /// </summary>
        private void addSectionHeaderRows(ReportModel.Section pSection, string pSectionName)
        {
            // section title row
            ReportModel.Row lRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 30);

            lRow.Cells.Add(mBuilder.NewCell(pSectionName, -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            pSection.Rows.Add(lRow);

            // column header row
            lRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 30);
            lRow.Style.Sticky = true;

            lRow.Cells.Add(mBuilder.NewCell("Effective", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("Capture Date", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("Folio", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("Arrival", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("Departure", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("Guest", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            // The seventh header repeats the block name and sits above the TypeName field selected
            // for that block.
            lRow.Cells.Add(mBuilder.NewCell(pSectionName, -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("Description", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("Company", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("Tax", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("Amount", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("User", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));

            pSection.Rows.Add(lRow);
        }

        /// <summary>
        /// Reads each row's fields by position 0 to 11, matching the order in getSelectColumns.
        /// Reordering that SELECT would put values in the wrong cells.
        /// </summary>
        private void addDataRows(ReportModel.Section pSection, DataTable pData)
        {
            decimal lAmount;

            foreach (DataRow dr in pData.Rows)
            {
                ReportModel.Row lRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 30);

                // Effective date is shown as a date only; capture date also shows the time, with
                // two spaces between the parts.
                lRow.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetDateTime(dr[0]).ToString("dd/MM/yyyy"), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                lRow.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetDateTime(dr[1]).ToString("dd/MM/yyyy  HH:mm:ss"), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                // The Folio cell stays blank unless the reservation ID is above zero, which covers
                // rows tied only to an account.
                int lReservationId = DBUtils.SQLObjectGetId(dr[2]);
                lRow.Cells.Add(mBuilder.NewCell(
                    lReservationId > 0 ? lReservationId.ToString() : "",
                    -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));

                // Arrival and departure cells are blank when the value equals the SqlDateTime
                // minimum.
                DateTime lDateArrival = DBUtils.SQLObjectGetDateTime(dr[3]);
                lRow.Cells.Add(mBuilder.NewCell(lDateArrival == System.Data.SqlTypes.SqlDateTime.MinValue ? "" : lDateArrival.ToString("dd/MM/yyyy"), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                DateTime lDateDepart = DBUtils.SQLObjectGetDateTime(dr[4]);
                lRow.Cells.Add(mBuilder.NewCell(lDateDepart == System.Data.SqlTypes.SqlDateTime.MinValue ? "" : lDateDepart.ToString("dd/MM/yyyy"), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));

                // Guest, type name, comments and account name fill columns 5 to 8, with
                // surrounding spaces trimmed.
                lRow.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[5]).Trim(), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                lRow.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[6]).Trim(), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                lRow.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[7]).Trim(), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                lRow.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[8]).Trim(), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                
                // Tax is added to the block total as each row is read. For example, rows with tax
                // 15.00 and 7.50 leave mTotalUnInvTax at 22.50 for the totals row.
                lAmount = DBUtils.SQLObjectGetDecimal(dr[9]);
                mTotalUnInvTax += lAmount;
                lRow.Cells.Add(mBuilder.NewCell(formatAmount(lAmount), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));

                lAmount = DBUtils.SQLObjectGetDecimal(dr[10]);
                mTotalUnInvAmount += lAmount;
                lRow.Cells.Add(mBuilder.NewCell(formatAmount(lAmount), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));

                // The user name field is already reduced to an empty string by the SQL when the
                // user's name is null.
                lRow.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[11]).Trim(), -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));

               
                pSection.Rows.Add(lRow);
            }
        }

        /// <summary>
        /// Builds a twelve-cell row: the label, eight blanks, tax, amount and one trailing blank,
        /// so the two sums line up under the Tax and Amount columns.
        /// </summary>
        private void addTotalsRow(ReportModel.Section pSection)
        {
            // totals row
            ReportModel.Row lRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 30);
            lRow.Cells.Add(mBuilder.NewCell("Totals", -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            for (int i = 1; i <= 8; i++)
            {
                lRow.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
            }
            lRow.Cells.Add(mBuilder.NewCell(formatAmount(mTotalUnInvTax), -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell(formatAmount(mTotalUnInvAmount), -1, ReportModel.EntityTypeEnum.Unspecified, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
            lRow.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));

            pSection.Rows.Add(lRow);

            // Resetting here keeps each block's totals separate. Without it, the expenses total
            // would also include the charges.
            mTotalUnInvTax = 0;
            mTotalUnInvAmount = 0;

            // empty row
            pSection.Rows.Add(mBuilder.NewEmptyRow(0));
        }

        /// <summary>
        /// Marks an enabled block whose query returned no rows, then adds a spacer row, just as
        /// addTotalsRow does.
        /// </summary>
        private void addNoDataRows(ReportModel.Section pSection)
        {
            // no data row
            ReportModel.Row lRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 30);
            lRow.Cells.Add(mBuilder.NewCell("No Values Returned", -1, ReportModel.EntityTypeEnum.Unspecified, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));

            pSection.Rows.Add(lRow);

            // empty row
            pSection.Rows.Add(mBuilder.NewEmptyRow(0));
        }

        /// <summary>
        /// N2 gives two decimals and the current culture's group separator. With symbol "$" in an
        /// English culture, 1234.5 becomes "$ 1,234.50"; with no symbol it becomes "1,234.50".
        /// </summary>
        private string formatAmount(decimal pAmount)
        {
            return string.IsNullOrEmpty(mCurrencySymbol) ? pAmount.ToString("N2") : mCurrencySymbol + " " + pAmount.ToString("N2");
        }


        internal async System.Threading.Tasks.Task<DataTable> FetchUninvoicedData(DateTime pStartDate, DateTime pEndDate, string pSQLstr)
        {
            // Moves the end date to the last whole second of its day, so a 14:00 end time becomes
            // 23:59:59 and the whole final day is included.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            List<DBParam> lParams = new List<DBParam>();
            // The start date is cut to midnight, so the range begins at the start of that day.
            lParams.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
            lParams.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });
            lParams.Add(new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = GarletorCache.ActiveVenue.VenueID });

            // The query result comes back as a DataSet, and GetDataSetTable takes the table that
            // addDataRows reads.
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(pSQLstr, lParams));
        }

        /// <summary>
        /// Yields exactly twelve fields in the order addDataRows reads them. pJoinSelectColumn
        /// becomes TypeName and must refer to the alias joined through getLookupJoins' pJoinStr.
        /// </summary>
        private string getSelectColumns(string pJoinSelectColumn)
        {
            return "SELECT SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.ReservationID, r.DateArrival, r.DateDepart, ISNULL(c.Firstname + ' ' + c.Lastname, '') AS Guest, " + pJoinSelectColumn + " AS TypeName, SdTransactions.Comments, ISNULL(a.Name, '') AS AccountName, SdTransactions.Tax1, SdTransactions.Amount, ISNULL(u.Firstname + ' ' + u.Lastname, '') AS UserName";
        }

        /// <summary>
        /// Left joins keep transactions that have no reservation, contact, account or user; the
        /// missing names come back null and fall back to empty strings. Contact and account table
        /// names come from GarletorCache.GetSharedTableName, and the caller's extra join is added
        /// last.
        /// </summary>
        private string getLookupJoins(string pJoinStr)
        {
            return " LEFT JOIN SdReservations r WITH (NOLOCK) ON r.ReservationID = SdTransactions.ReservationID"
                 + " LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " c WITH (NOLOCK) ON c.ContactID = r.ContactID"
                 + " LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " a WITH (NOLOCK) ON a.AccountID = SdTransactions.AccountID"
                 + " LEFT JOIN SdUsers u WITH (NOLOCK) ON u.UserID = SdTransactions.UserID "
                 + pJoinStr;
        }

        /// <summary>
        /// The NOT EXISTS drops transactions linked to an invoice row whose IsCancelled equals
        /// pIsCancelledInv. Callers pass false, so a transaction linked only through cancelled
        /// invoice rows is still listed. Refunds, refunded and cancelled transactions, other venues
        /// and dates outside the range are also excluded. pWhereStr must start with AND, and
        /// pOrderStr is appended last.
        /// </summary>
        private string getUninvoicedSQL(string pJoinSelectColumn, string pWhereStr, string pJoinStr, string pOrderStr, Boolean pIsCancelledInv)
        {

            return getSelectColumns(pJoinSelectColumn)
                   + " FROM SdTransactions WITH (NOLOCK)"
                   + getLookupJoins(pJoinStr)
                   + " WHERE NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction WITH (NOLOCK)"
                   + " WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelledInv) + ")"
                   + " AND (SdTransactions.Refund_TransactionID IS NULL AND SdTransactions.Refunded = " + DatabaseHandler.SQLBoolean(false) + ")"
                   + " AND SdTransactions.VenueID = @VenueID"
                   + " AND SdTransactions.Cancel_TransactionID IS NULL "
                   + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate"
                   + pWhereStr
                   + pOrderStr;
        }

        /// <summary>
        /// Sends four steps in one batch. First, charge candidates are collected into a temp table
        /// in two halves, split on whether AccountID is null, so no transaction appears in both and
        /// UNION ALL adds no duplicates. Second, candidates with a matching invoice link are
        /// removed into a second temp table. Third, details are selected with the same lookups,
        /// plus the refund and venue filters, applied only at this step. Finally, both temp tables
        /// are dropped.
        /// </summary>
        private string getUninvoicedChargesSQL(string pJoinSelectColumn, string pJoinStr, string pOrderStr, Boolean pIsCancelledInv)
        {
            return "SELECT TransactionID INTO #ChargeCandidates FROM SdTransactions WITH (NOLOCK)"
                 + " WHERE Cancel_TransactionID IS NULL AND AccountID IS NOT NULL AND ProductID IS NOT NULL"
                 + " AND DateEffective >= @StartDate AND DateEffective <= @EndDate"
                 + " UNION ALL"
                 + " SELECT TransactionID FROM SdTransactions WITH (NOLOCK)"
                 + " WHERE Cancel_TransactionID IS NULL AND AccountID IS NULL AND ReservationID IS NOT NULL AND ProductID IS NOT NULL"
                 + " AND DateEffective >= @StartDate AND DateEffective <= @EndDate;"

                 + " SELECT TransactionID INTO #UninvoicedCharges FROM #ChargeCandidates cc WHERE NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction WITH (NOLOCK)"
                 + " WHERE SxInvoiceTransaction.TransactionID = cc.TransactionID AND IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelledInv) + ");"

                 + " " + getSelectColumns(pJoinSelectColumn)
                 + " FROM #UninvoicedCharges uc"
                 + " INNER JOIN SdTransactions WITH (NOLOCK) ON SdTransactions.TransactionID = uc.TransactionID"
                 + getLookupJoins(pJoinStr)
                 + " WHERE (SdTransactions.Refund_TransactionID IS NULL AND SdTransactions.Refunded = " + DatabaseHandler.SQLBoolean(false) + ")"
                 + " AND SdTransactions.VenueID = @VenueID"
                 + pOrderStr
                 + ";"

                 + " DROP TABLE #ChargeCandidates;"
                 + " DROP TABLE #UninvoicedCharges;";
        }
    }
}
