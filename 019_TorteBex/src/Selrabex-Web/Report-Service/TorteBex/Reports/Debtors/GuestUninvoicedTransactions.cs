/*
 * Builds a grid report of guest transactions that no invoice covers, with up to three sections
 * (charges, expenses, payments), each picked by a flag. The public method creates the builder and
 * the per-column formatters, then calls the printing method. For each chosen type, that method
 * writes a title and header row, runs a date-bounded, venue-bound SQL query, and writes one row
 * per record, followed by a totals row. Tax and amount totals are held in fields that add up
 * across one section's rows and return to zero after its totals row. Rows and headers depend on
 * initColumnFormats having filled the format arrays first.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading.Tasks;
using static Infrastructure.Common.Models.ReportModel;
using static TorteBex.ReportBuilder;

namespace TorteBex.Debtors
{
    public class GuestUninvoicedTransactions
    {
        private const string FontColor = "Black";
        private const string BackColor = "Transparent";
        private const string DateFormat = "dd/MM/yyyy";
        private const string CaptureDateFormat = "dd/MM/yyyy  HH:mm:ss";
        private const string FolioFormat = "0";
        private const string TextFormat = "General";

        /// <summary>
        /// One width per report column; its length of 12 sets the cell count of every row, and each
        /// index matches a position in the SQL column list and in mNumberFormats.
        /// </summary>
        private static readonly int[] mColumnWidths = new[] { 10, 18, 8, 10, 10, 15, 25, 25, 15, 12, 12, 15 };

        /// <summary>
        /// Column 9 holds Tax1 and column 10 holds Amount; only these two are right-aligned, summed
        /// and currency-formatted.
        /// </summary>
        private const int TaxColumn = AmountColumn - 1;
        private const int AmountColumn = 10;

        private ReportBuilder mBuilder;
        private string[] mNumberFormats;
        private ExcelNumberFormat.NumberFormat[] mFormatters;

        /// <summary>
        /// Running totals for the current section, cleared by printUninvoicedTotals so each section
        /// totals on its own.
        /// </summary>
        private decimal mTotalUnInvAmount;
        private decimal mTotalUnInvTax;

        public async Task<ReportModel> GuestUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            // Define the Report criteria and header
            List<string> description = new List<string>();
            string header = "Uninvoiced Transactions for Guests";
            description.Add("This report lists all transactions that have not been invoiced and allocated to any guests  within a selected date range.");
            description.Add("The effective date must fall within the selected period.");
            description.Add("Transactions recorded on a debtor account as well as reservation transactions are listed.All transactions are ordered by the effective date.");
            description.Add("User is given the option to display only charges, only payments or only expenses if not all.");

            // A new builder is made on each call, so one instance can run the report again.
            mBuilder = new ReportBuilder();

            // Must run before any row is built, because newRow and formatValue index into the
            // arrays it fills.
            initColumnFormats();

            ReportModel report = new ReportModel(pHeader: header,
                                                 pSubHeaders: new List<string>(),
                                                 pDescription: description,
                                                 pStartDate: pStartDate,
                                                 pEndDate: pEndDate);

            Section section = mBuilder.NewSection();

            // The section fills up completely before it is added to the report.
            await printUninvoicedTrans(section, pStartDate, pEndDate, pCharges, pExpenses, pPayments);

            report.AddSection(section);

            return report;
        }

        /// <summary>
        /// Fills one format string and one formatter per column, in column order: effective date,
        /// capture date and time, folio, arrival, departure, four text columns, tax and amount in
        /// the venue's currency, then user.
        /// </summary>
        private void initColumnFormats()
        {
            string currencyFormat = ClosedXML.BuildCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);

            mNumberFormats = new string[] { DateFormat, CaptureDateFormat, FolioFormat, DateFormat, DateFormat, TextFormat, TextFormat, TextFormat, TextFormat, currencyFormat, currencyFormat, TextFormat };
            mFormatters = new ExcelNumberFormat.NumberFormat[mNumberFormats.Length];

            for (int i = 0; i < mNumberFormats.Length; i++)
            {
                mFormatters[i] = new ExcelNumberFormat.NumberFormat(mNumberFormats[i]);
            }
        }

        /// <summary>
        /// Each flag adds one block to the same section, always in the order charges, expenses,
        /// payments. The expense and payment blocks use the shared query with an extra type filter,
        /// while charges use their own temp-table query.
        /// </summary>
        private async Task printUninvoicedTrans(Section pSection, DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            string selectStr = "";
            string whereStr = "";
            string joinStr = "";
            string orderStr = "";
            string transTypeWhere = "";

            whereStr = " AND SdTransactions.AccountID IS NULL ";
            orderStr = " ORDER BY SdTransactions.DateEffective";

            if (pCharges)
            {
                // The extra select column fills column 6, labelled with the block title, here the
                // product name and description joined by " - ".
                selectStr = "(SELECT (SdlProducts.Name + ' - ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID) AS Product, ";
                printUninvoicedHeader(pSection, "Charges");
                var data = await fetchUninvoicedData(pStartDate, pEndDate, getUninvoicedChargesSQL(selectStr, false));
                printUninvoicedRows(pSection, data);
            }
            if (pExpenses)
            {
                selectStr = "(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense, ";
                // Only transactions with an expense type are listed; together with whereStr this
                // also leaves out any transaction posted to an account.
                transTypeWhere = " AND SdTransactions.ExpenseTypeID IS NOT NULL ";
                printUninvoicedHeader(pSection, "Expenses");
                var data = await fetchUninvoicedData(pStartDate, pEndDate, getUninvoicedSQL(selectStr, whereStr + transTypeWhere, joinStr, orderStr, false));
                printUninvoicedRows(pSection, data);
            }
            if (pPayments)
            {
                selectStr = "(SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment, ";
                // Keeps transactions that have a payment type, except the type whose ID is the
                // literal 31.
                transTypeWhere = string.Format(" AND (SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PaymentTypeID<>{0}) ", 31);
                printUninvoicedHeader(pSection, "Payments");
                var data = await fetchUninvoicedData(pStartDate, pEndDate, getUninvoicedSQL(selectStr, whereStr + transTypeWhere, joinStr, orderStr, false));
                printUninvoicedRows(pSection, data);
            }
        }

        /// <summary>
        /// On the first call the section has no columns yet, so the block title becomes the first
        /// column's caption and the columns are made, each width scaled by 9 (for example 10 gives
        /// 90). Later calls add a blank row and a bold title row instead, so blocks stay apart.
        /// </summary>
        private void printUninvoicedHeader(Section pSection, string pString)
        {
            if (pSection.Columns.Count == 0)
            {
                for (int i = 0; i < mColumnWidths.Length; i++)
                {
                    pSection.Columns.Add(mBuilder.NewColumn(i == 0 ? pString : "", true, false, FontColor, BackColor, 0, 0,
                                                            mColumnWidths[i] * 9, 1, getAlignment(i), new List<int>()));
                }
            }
            else
            {
                pSection.Rows.Add(newRow(new string[mColumnWidths.Length], false));
                pSection.Rows.Add(newRow(new string[] { pString }, true));
            }

            // The seventh caption repeats the block title, because that column holds the product,
            // expense or payment name chosen in selectStr.
            Row header = newRow(new string[] { "Effective", "Capture Date", "Folio", "Arrival", "Departure", "Guest", pString, "Description", "Company", "Tax", "Amount", "User" }, true);
            // Marked sticky so the caption row stays in view while its block scrolls.
            header.Style.Sticky = true;
            pSection.Rows.Add(header);
        }

        /// <summary>
        /// Reads each record by position in getSelectColumns order, so changing that SELECT list
        /// means changing these indexes too.
        /// </summary>
        private void printUninvoicedRows(Section pSection, DataTable pData)
        {
            // An empty result gives a single notice row and no totals row; the totals are still
            // zero from the last reset.
            if (pData.Rows.Count == 0)
            {
                pSection.Rows.Add(newRow(new string[] { "No Values Returned" }, false));
                return;
            }

            foreach (DataRow Data in pData.Rows)
            {
                int col = 0;
                string[] cells = new string[mColumnWidths.Length];
                cells[col] = formatValue(col, toWholeSeconds(DBUtils.SQLObjectGetDateTime(Data[col])));
                col = 1;
                cells[col] = formatValue(col, toWholeSeconds(DBUtils.SQLObjectGetDateTime(Data[col])));
                col = 2;
                var folio = DBUtils.SQLObjectGetId(Data[col]);
                // Folio is the reservation ID and stays blank when it is zero or less.
                cells[col] = folio > 0 ? formatValue(col, (double)folio) : "";
                col = 3;
                var date = DBUtils.SQLObjectGetDateTime(Data[col]);
                // Arrival and departure come from subqueries and may be missing; a value equal to
                // SqlDateTime.MinValue is shown as a blank cell.
                cells[col] = (SqlDateTime)date == SqlDateTime.MinValue ? "" : formatValue(col, toWholeSeconds(date));
                col = 4;
                date = DBUtils.SQLObjectGetDateTime(Data[col]);
                cells[col] = (SqlDateTime)date == SqlDateTime.MinValue ? "" : formatValue(col, toWholeSeconds(date));
                col = 5;
                cells[col] = DBUtils.SQLObjectGetString(Data[col]).Trim();
                col = 6;
                cells[col] = DBUtils.SQLObjectGetString(Data[col]).Trim();
                col = 7;
                cells[col] = DBUtils.SQLObjectGetString(Data[col]).Trim();
                col = 8;
                cells[col] = DBUtils.SQLObjectGetString(Data[col]).Trim();
                col = TaxColumn;
                decimal value = DBUtils.SQLObjectGetDecimal(Data[col]);
                // Each row's tax and amount are added to the section totals before they are
                // formatted.
                mTotalUnInvTax = mTotalUnInvTax + value;
                cells[col] = formatValue(col, (double)value);
                col = AmountColumn;
                value = DBUtils.SQLObjectGetDecimal(Data[col]);
                mTotalUnInvAmount = mTotalUnInvAmount + value;
                cells[col] = formatValue(col, (double)value);
                col = 11;
                cells[col] = DBUtils.SQLObjectGetString(Data[col]).Trim();
                pSection.Rows.Add(newRow(cells, false));
            }
            printUninvoicedTotals(pSection);
        }

        /// <summary>
        /// Writes a bold row with "Totals" in the first column and the sums under Tax and Amount,
        /// then clears both sums for the next block.
        /// </summary>
        private void printUninvoicedTotals(Section pSection)
        {
            string[] texts = new string[mColumnWidths.Length];

            texts[0] = "Totals";
            texts[TaxColumn] = formatValue(TaxColumn, (double)mTotalUnInvTax);
            texts[AmountColumn] = formatValue(AmountColumn, (double)mTotalUnInvAmount);

            pSection.Rows.Add(newRow(texts, true));

            mTotalUnInvAmount = 0;
            mTotalUnInvTax = 0;
        }

        /// <summary>
        /// Always makes exactly one cell per column: a short or null text array pads with empty
        /// strings, so a one-item array gives a title in column 0 and 11 blank cells.
        /// </summary>
        private Row newRow(string[] pTexts, bool pBold)
        {
            Row row = mBuilder.NewRow(-1, (EntityTypeEnum)(-1), false, false, "", "", 0, 30);

            for (int i = 0; i < mColumnWidths.Length; i++)
            {
                string text = i < pTexts.Length ? pTexts[i] : null;
                row.Cells.Add(mBuilder.NewCell(text ?? "", -1, (EntityTypeEnum)(-1), pBold, false, FontColor, BackColor, 0, 1, getAlignment(i), mNumberFormats[i], "", false));
            }
            return row;
        }

        /// <summary>
        /// Columns 9 and 10 align right; every other column aligns left.
        /// </summary>
        private static XLDrawingHorizontalAlignment getAlignment(int pCol)
        {
            return pCol == TaxColumn || pCol == AmountColumn ? XLDrawingHorizontalAlignment.right : XLDrawingHorizontalAlignment.left;
        }

        /// <summary>
        /// Formats with the column's own Excel-style formatter under the invariant culture, so
        /// output does not change with the server locale.
        /// </summary>
        private string formatValue(int pCol, object pValue)
        {
            return mFormatters[pCol].Format(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drops the fraction of a second and keeps the Kind, so 10:15:30.750 becomes 10:15:30.000.
        /// </summary>
        private static DateTime toWholeSeconds(DateTime pDate)
        {
            return new DateTime(pDate.Ticks - (pDate.Ticks % TimeSpan.TicksPerSecond), pDate.Kind);
        }

        #region SQL
        /// <summary>
        /// Returns the twelve result columns in the order printUninvoicedRows reads them. The
        /// caller's fragment goes in as the seventh column and must end with a comma. Guest and
        /// account names are read from shared tables through GetSharedTableName.
        /// </summary>
        private string getSelectColumns(string pSelectStr)
        {
            return " SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.ReservationID, " +
                   " (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL),  " +
                   " (SELECT DateDepart  FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL),  " +
                   " (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname   + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = (SELECT SdReservations.ContactID FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID)) AS Guest," + pSelectStr +
                   " SdTransactions.Comments, (SELECT  " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, " +
                   " (SdTransactions.Tax1), SdTransactions.Amount, (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName";
        }

        /// <summary>
        /// Leaves out transactions listed in SxInvoiceTransaction with the given IsCancelled flag,
        /// refunds and refunded ones, cancelled ones, other venues and dates outside the range. It
        /// then adds the caller's filter and ordering.
        /// </summary>
        private string getUninvoicedSQL(string pSelectStr, string pWhereStr, string pJoinStr, string pOrderStr, bool pIsCancelledInv)
        {
            return "SELECT " + getSelectColumns(pSelectStr) +
                   " FROM SdTransactions WITH (NOLOCK) " + pJoinStr +
                   " WHERE SdTransactions.TransactionID NOT IN ( SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelledInv) + " )" +
                     " AND (SdTransactions.Refund_TransactionID IS NULL AND SdTransactions.Refunded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") " +
                     "AND SdTransactions.VenueID = @VenueID AND SdTransactions.Cancel_TransactionID IS NULL" + getDateString() +
                     pWhereStr + pOrderStr;
        }

        /// <summary>
        /// Three steps in one batch: pick uncancelled, account-free product transactions in the
        /// date range; remove those linked to invoices with the given IsCancelled flag; then join
        /// back for the columns, applying the refund and venue filters. TransactionID as the second
        /// sort key gives a fixed order on equal dates, and the batch drops both temp tables at the
        /// end.
        /// </summary>
        private string getUninvoicedChargesSQL(string pSelectStr, bool pIsCancelledInv)
        {
            return "SELECT TransactionID INTO #ChargeCandidates FROM SdTransactions WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND AccountID IS NULL AND ProductID IS NOT NULL AND DateEffective >= @StartDate AND DateEffective <= @EndDate; " +
                   "SELECT TransactionID INTO #UninvoicedCharges FROM #ChargeCandidates WHERE TransactionID NOT IN (" +
                   "SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelledInv) + "); " +
                   "SELECT " + getSelectColumns(pSelectStr) + " FROM #UninvoicedCharges u " +
                   "INNER JOIN SdTransactions WITH (NOLOCK) ON SdTransactions.TransactionID = u.TransactionID " +
                   "WHERE (SdTransactions.Refund_TransactionID IS NULL AND SdTransactions.Refunded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") " +
                   "AND SdTransactions.VenueID = @VenueID " +
                   "ORDER BY SdTransactions.DateEffective, SdTransactions.TransactionID; " +
                   "DROP TABLE #ChargeCandidates; DROP TABLE #UninvoicedCharges;";
        }

        private async Task<DataTable> fetchUninvoicedData(DateTime pStartDate, DateTime pEndDate, string pSQLstr)
        {
            // Moves the end to the last second of its day so the inclusive "<=" covers the whole
            // day; an end at 14:00 becomes 23:59:59 on the same date.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            List<DBParam> parameters = new List<DBParam>();
            DBParam param = new DBParam();

            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            // The start is cut back to midnight, so the whole first day is included.
            param.Value = pStartDate.Date;
            parameters.Add(param);

            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            param.Value = pEndDate;
            parameters.Add(param);

            param = new DBParam();
            param.Name = "@VenueID";
            param.DBType = DbType.Int32;
            // Results are limited to the venue that is active in the cache.
            param.Value = SdlCache.ActiveVenue.VenueID;
            parameters.Add(param);

            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(pSQLstr, parameters));
        }

        private string getDateString()
        {
            return " AND SdTransactions.DateEffective  >= @StartDate AND SdTransactions.DateEffective <= @EndDate ";
        }
        #endregion
    }
}
