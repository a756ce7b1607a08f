/*
 * Builds a detailed cash-up spreadsheet from SdTransactions rows and converts it into a
 * ReportModel. GetCashupDetailedReport builds one SQL filter, either for a given cash-up number or
 * for transactions not yet cashed up. It passes that filter to each section method: charges,
 * levies, expenses, payments and altered transactions. Each section adds its own item column,
 * condition, GROUP BY and ORDER BY, then calls printCashupDetails, which runs the query and writes
 * one spreadsheet row per result. Every writer shares the mExcel workbook and the mRow cursor, so
 * sections appear in call order and each one starts where the previous one stopped.
 */
using DatabaseHandlers;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using System.Drawing;
using DatabaseHandlers.DatabaseInterface;
using ClosedXML.Excel;
using System.Threading.Tasks;
namespace TorteBex.Cashup
{
    public class CashupDetailed
    {
        /// <summary>
        /// Workbook wrapper that every print method writes into; it is only assigned inside
        /// GetCashupDetailedReport, so the print methods must run after that assignment.
        /// </summary>
        private ClosedXML mExcel = default(ClosedXML);
        /// <summary>
        /// Next row to write, 1-based; every print method writes at mRow and advances it, and
        /// nothing resets it once the instance is built.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Column cursor; each row-writing method sets it back to 1 and bumps it once per cell, so
        /// the cell order must match the heading order in printCashupHeader.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// SQL fragment that leaves expense types 27, 28 and 29 out of the expense section; it
        /// starts with " AND" so it can be appended straight after another condition.
        /// </summary>
        private string mExcludeEmployeeCommissionStr = string.Concat(new string[]
                                                                        {
                                                        " AND SdTransactions.ExpenseTypeID NOT IN (",
                                                        27.ToString(),
                                                        ",",
                                                        28.ToString(),
                                                        ",",
                                                        29.ToString(),
                                                        ")"
                                                                        });

        /// <summary>
        /// With pCashUpID &gt; 0 the report covers that closed cash-up; otherwise it covers the
        /// user's open transactions (any user when pUserID &lt;= 0). When pExcludeChecked is true,
        /// the Sales, Postings, Levies and Expenses sections are skipped, leaving only Payments and
        /// Altered Transactions.
        /// </summary>
        public async Task<ReportModel> GetCashupDetailedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
        {
            string cashUpText = pCashUpID.ToString();
            // When the cash-up has no transactions (for example ID 0), getCashUpDate falls back to
            // the current date.
            DateTime titleDate = await getCashUpDate(pCashUpID, false);
            mExcel = new ClosedXML("Cash-up " + cashUpText + " - " + titleDate.ToShortDateString() + " - " + SdlUser.UserDisplayName(pUserID));
            List<string> list = new List<string>();
            // subHeader and list are the same List object, so the line added on the next Add call
            // becomes the report subheader.
            List<string> subHeader = list;
            string headerCashUpText = pCashUpID.ToString();
            DateTime cashUpDate = await getCashUpDate(pCashUpID, false);
            list.Add("Cash-up " + headerCashUpText + " - " + cashUpDate.ToShortDateString() + " - " + SdlUser.UserDisplayName(pUserID));
            string whereStr = "";
            // The filter is built once and reused by every section except Altered; it begins with
            // " AND" so it can follow each section's own leading condition.
            if (pCashUpID > 0)
            {
                whereStr += " AND SdTransactions.CashUpNumber=" + pCashUpID;
            }
            else
            {
                // Open transactions are matched by getNewCashupString with the default
                // TranType.Active: not cashed up, not reversed and not cancelled.
                whereStr += getNewCashupString("AND", "SdTransactions", pUserID);
            }
            // printCashupHeader sets column 1 to width 18 straight afterwards, so this width does
            // not survive.
            mExcel.setColWidth(1, 10);
            // The header fills the current row and sets the column formats, alignments and widths
            // that all later data rows rely on, so it must run before any section writes.
            printCashupHeader();
            if (!pExcludeChecked)
            {
                mExcel.setCellValue(mRow, 1, "Sales");
                mExcel.setRowFontBold(mRow);
                mRow++;
                // Sales are product charges that are not tied to a tab. Charges on a tab also
                // count here when the tab has no reservation, no external reservation, no external
                // account and no account. The Total Sales line is printed even when it is zero.
                decimal charges = await printCashupCharges(whereStr + " AND (SdTransactions.PosTabID IS NULL OR (SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND SdTransactions.AccountID IS NULL)))");
                printCashupTotals("Total Sales", charges, Color.Green);
                // Postings to accounts are charges whose tab has an external account, or charges
                // on a tab that carry an account ID but no reservation ID. The detail rows are
                // always written, but the total line appears only when the sum is non-zero, so
                // rows of +50 and -50 show with no total under them.
                decimal postingsToAccounts = await printCashupCharges(whereStr + " AND (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR (SdTransactions.PosTabID IS NOT NULL AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL))");
                // Becomes true when either posting total is non-zero, and controls the combined
                // Total Postings line. Example: accounts 150 and reservations 0 give "Total Posted
                // to Accounts" 150 and "Total Postings" 150, with no reservation total.
                bool showTotal = false;
                if (postingsToAccounts != decimal.Zero)
                {
                    printCashupTotals("Total Posted to Accounts", postingsToAccounts, Color.Green);
                    showTotal = true;
                }
                decimal postingsToReservations = 0m;
                // Postings to reservations are charges whose tab has an external reservation, or
                // charges on a tab that carry a reservation ID.
                postingsToReservations = (await printCashupCharges(whereStr + " AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR (SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ReservationID IS NOT NULL))") );
                if (postingsToReservations != decimal.Zero)
                {
                    printCashupTotals("Total Posted to Reservations", postingsToReservations, Color.Green);
                    showTotal = true;
                }
                decimal postings = postingsToAccounts + postingsToReservations;
                if (showTotal)
                {
                    printCashupTotals("Total Postings", postings, Color.Green);
                }
                mExcel.setCellValue(mRow, 1, "Levies");
                mExcel.setRowFontBold(mRow);
                mRow++;
                decimal levies = await printCashupLevies(whereStr);
                printCashupTotals("Total Levies", levies, Color.Green);
                // Combined total of the three income groups; expenses and payments are not
                // included.
                printCashupTotals("Sales + Postings + Levies", charges + postings + levies, Color.Green);
                mExcel.setCellValue(mRow, 1, "Expenses");
                mExcel.setRowFontBold(mRow);
                mRow++;
                printCashupTotals("Total Expenses", await printCashupExpenses(whereStr), Color.Orange);
            }
            mExcel.setCellValue(mRow, 1, "Payments");
            mExcel.setRowFontBold(mRow);
            mRow++;
            // Payments are always printed; printCashupPayments also writes a subtotal for each run
            // of rows that share a payment name.
            printCashupTotals("Total Payments", await printCashupPayments(whereStr), Color.Blue);
            mExcel.setCellValue(mRow, 1, "Altered Transactions by User");
            mExcel.setRowFontBold(mRow);
            mRow++;
            // Altered transactions are filtered on pUserID and pCashUpID directly, not on
            // whereStr. With pCashUpID 0 this matches Reversed_CashUpNumber = 0.
            printCashupTotals("Total Altered Transactions by User", await printCashupAltered(pUserID, pCashUpID), Color.Red);
            // Both date arguments get the current date, not the cash-up date.
            return Converter.ConvertFromExcel(mExcel, "Cash-up Detailed", subHeader, new List<string>(), Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Writes 13 headings on the current row and fixes the layout. Column 1 is captured date, 2
        /// effective date, 3 bank date, 4 folio, 5 table, 6 invoice, 7 name, 8 description, 9
        /// amount, 10 forex, 11 guest, 12 user, 13 original user. The method makes three passes,
        /// resetting mCol each time so headings, alignments and widths line up by index.
        /// </summary>
        private void printCashupHeader()
        {
            mCol = 1;
            mExcel.setColFormat(mCol, "dd/MM/yyyy HH:mm");
            mExcel.setCellValue(mRow, mCol++, "Capt Date");
            mExcel.setColFormat(mCol, "dd/MM/yyyy");
            mExcel.setCellValue(mRow, mCol++, "Eff Date");
            mExcel.setColFormat(mCol, "dd/MM/yyyy");
            mExcel.setCellValue(mRow, mCol++, "Bank Date");
            mExcel.setCellValue(mRow, mCol++, "Folio");
            mExcel.setCellValue(mRow, mCol++, "Table");
            mExcel.setCellValue(mRow, mCol++, "Invoice");
            mExcel.setCellValue(mRow, mCol++, "Name");
            mExcel.setCellValue(mRow, mCol++, "Description");
            // Only the Amount column gets the default currency format; forex cells get a per-cell
            // format with their own symbol in printCashupDetails.
            mExcel.setColFormat(mCol, mExcel.getCurrencyFormat());
            mExcel.setCellValue(mRow, mCol++, "Amount");
            mExcel.setCellValue(mRow, mCol++, "Forex Amount");
            mExcel.setCellValue(mRow, mCol++, "Guest");
            mExcel.setCellValue(mRow, mCol++, "User Name");
            mExcel.setCellValue(mRow, mCol++, "Original User");
            mExcel.setRowFontBold(mRow);
            mCol = 1;
            // Amount and Forex Amount are right-aligned; every other column is left-aligned.
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mCol = 1;
            mExcel.setColWidth(mCol++, 18);
            mExcel.setColWidth(mCol++, 10);
            mExcel.setColWidth(mCol++, 10);
            mExcel.setColWidth(mCol++, 8);
            mExcel.setColWidth(mCol++, 8);
            mExcel.setColWidth(mCol++, 6);
            mExcel.setColWidth(mCol++, 30);
            mExcel.setColWidth(mCol++, 30);
            mExcel.setColWidth(mCol++, 18);
            mExcel.setColWidth(mCol++, 10);
            mExcel.setColWidth(mCol++, 30);
            mExcel.setColWidth(mCol++, 10);
            mExcel.setColWidth(mCol++, 10);
            mRow++;
        }

        /// <summary>
        /// Writes the label into column 8 (Description) and the amount into column 9 (Amount), bold
        /// and coloured with light text. It then moves mRow down two, leaving one blank row before
        /// the next block.
        /// </summary>
        private void printCashupTotals(string pHeader, decimal pAmount, Color pColor)
        {
            mExcel.setCellValue(mRow, 8, pHeader);
            mExcel.setCellValue(mRow, 9, pAmount);
            mExcel.setRowFontBold(mRow);
            mExcel.setCellColor(mRow, 8, pColor);
            mExcel.setCellColor(mRow, 9, pColor);
            mExcel.setCellFontColor(mRow, 8, Color.FloralWhite);
            mExcel.setCellFontColor(mRow, 9, Color.FloralWhite);
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Lists cancelled transactions whose reversal was recorded in cash-up pCashUpID by user
        /// pUserID, with ChangeReason as the item column. pReversals is true, so amounts are
        /// negated: a row summing to 100 shows as -100 and takes 100 off the returned total. There
        /// is no ORDER BY, so row order is whatever the database returns.
        /// </summary>
        private async Task<decimal> printCashupAltered(int pUserID, int pCashUpID)
        {
            string pSelectStr = "";
            string pWhereStr = "";
            pSelectStr = "SdTransactions.ChangeReason,";
            // TransactionID is part of the GROUP BY, so no group spans two transaction IDs and the
            // SUM columns stay per transaction.
            pWhereStr = " SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.Reversed_CashUpNumber = " + pCashUpID + " AND SdTransactions.Change_UserID = " + pUserID + " GROUP BY SdTransactions.DateCreated,SdTransactions.ReservationID,SdTransactions.AccountID,SdTransactions.Comments,SdTransactions.UserID,SdTransactions.Cancel_TransactionID,SdTransactions.DateEffective,SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID,SdTransactions.ChangeReason";
            return await printCashupDetails(pSelectStr, pWhereStr, pIsPayment: false, pBankDateStr: "", pReversals: true);
        }

        /// <summary>
        /// Lists rows with a payment type, plus rows whose expense type is in the expense-payment
        /// list. The item column is the payment type name, or the expense type name when there is
        /// none. BankDate is appended as an extra column, and pIsPayment turns on per-name
        /// subtotals.
        /// </summary>
        private async Task<decimal> printCashupPayments(string pCashupWhereStr)
        {
            string pSelectStr = "";
            string pWhereStr = "";
            string pBankDateStr = "";
            pSelectStr = "isnull((SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID), (SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID)) AS Payment, ";
            pBankDateStr = ",SdTransactions.BankDate";
            // The text from GetExpensePayments is placed directly after IN, so it has to be a
            // bracketed SQL list.
            pWhereStr = " (SdTransactions.PaymentTypeID IS NOT NULL OR (SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID IN " + SdlExpenseType.GetExpensePayments() + "))" + pCashupWhereStr;
            pWhereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.PaymentTypeID, SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.BankDate,SdTransactions.ChargedByUserID";
            // Rows are ordered by user before payment type. The same payment name can therefore
            // reappear under another user, and it then gets a separate subtotal block.
            pWhereStr += " ORDER BY SdTransactions.UserID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";
            return await printCashupDetails(pSelectStr, pWhereStr, pIsPayment: true, pBankDateStr, pReversals: false);
        }

        /// <summary>
        /// Lists expense rows whose type is neither an expense payment nor one of the types in
        /// mExcludeEmployeeCommissionStr, with the expense type name as the item column.
        /// </summary>
        private async Task<decimal> printCashupExpenses(string pCashupWhereStr)
        {
            string pSelectStr = "";
            string pWhereStr = "";
            pSelectStr = "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) As Expense, ";
            pWhereStr = " SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID NOT IN " + SdlExpenseType.GetExpensePayments() + mExcludeEmployeeCommissionStr + pCashupWhereStr;
            pWhereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";
            pWhereStr += " ORDER BY SdTransactions.UserID,SdTransactions.ExpenseTypeID";
            return await printCashupDetails(pSelectStr, pWhereStr, "");
        }

        /// <summary>
        /// Convenience overload: no payment subtotals and no reversal negation.
        /// </summary>
        private async Task<decimal> printCashupDetails(string pSelectStr, string pWhereStr, string pBankDateStr = "")
        {
            return await printCashupDetails(pSelectStr, pWhereStr, false, pBankDateStr);
        }

        /// <summary>
        /// Runs one section query and writes its rows, returning the sum of the amounts as
        /// displayed. Result columns are read by index, so the SELECT order is fixed: 0 created, 1
        /// effective, 2 reservation, 3 account, 4 the single column from pSelectStr, 5 comments, 6
        /// summed amount, 7 user, 8 cancel ID, 9 forex currency, 10 summed forex, 11 tab name, 12
        /// invoice, 13 charged-by user, 14 tab external reservation, 15 bank date when requested.
        /// pSelectStr must therefore add exactly one column and end with a comma.
        /// </summary>
        private async Task<decimal> printCashupDetails(string pSelectStr, string pWhereStr, bool pIsPayment, string pBankDateStr, bool pReversals = false)
        {
            string user = "";
            int reservationId = -1;
            int externalReservationId = -1;
            int accountId = -1;
            string itemName = "";
            string tempPaymentType = "";
            decimal totalAmount = default(decimal);
            // Keeps its value across rows and is only filled when the bank-date column is
            // requested; otherwise every row shows an empty bank date.
            string bankDate = "";
            // startRow and tempPaymentType together track the current payment-name group, so its
            // subtotal formula can cover the right range.
            int startRow = 0;
            int invoiceId = -1;
            string guest = string.Empty;
            string comments = "";
            string tabName = "";
            string chargedByUser = string.Empty;
            int chargedByUserId = -1;
            try
            {
                // pWhereStr already holds the GROUP BY and ORDER BY clauses, which simply follow
                // the WHERE conditions. The invoice column picks the first non-cancelled invoice
                // linked to the transaction.
                DataSet dataSet = await HelperClass.GetDataSet1("SELECT SdTransactions.DateCreated,SdTransactions.DateEffective,SdTransactions.ReservationID,SdTransactions.AccountID," + pSelectStr + "SdTransactions.Comments,SUM(SdTransactions.Amount),SdTransactions.UserID,SdTransactions.Cancel_TransactionID,SdTransactions.ForexCurrencyID,SUM(SdTransactions.ForexAmount),(SELECT Name FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID=SdTransactions.PosTabID),(SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + "), SdTransactions.ChargedByUserID,(SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID)" + pBankDateStr + " FROM SdTransactions WHERE " + pWhereStr);
                DataTable dataSetTable = HelperClass.GetDataSetTable(dataSet);
                // The cached currency list is used to find the symbol for forex amounts.
                List<SdhCurrencyModel> currencies = GarletorCache.Currencies;
                foreach (DataRow row in dataSetTable.Rows)
                {
                    mCol = 1;
                    chargedByUser = string.Empty;
                    reservationId = DBUtils.SQLObjectGetId(row[2]);
                    accountId = DBUtils.SQLObjectGetId(row[3]);
                    itemName = DBUtils.SQLObjectGetString(row[4]);
                    comments = DBUtils.SQLObjectGetString(row[5]);
                    // For reversals the sign is flipped, both in the cell and in totalAmount.
                    decimal amount = pReversals ? (DBUtils.SQLObjectGetDecimal(row[6]) * decimal.MinusOne) : DBUtils.SQLObjectGetDecimal(row[6]);
                    user = SdlUser.UserDisplayName(DBUtils.SQLObjectGetId(row[7]));
                    tabName = DBUtils.SQLObjectGetString(row[11]);
                    invoiceId = DBUtils.SQLObjectGetId(row[12]);
                    chargedByUserId = DBUtils.SQLObjectGetId(row[13]);
                    externalReservationId = DBUtils.SQLObjectGetId(row[14]);
                    if (!string.IsNullOrEmpty(pBankDateStr))
                    {
                        bankDate = DBUtils.SQLObjectGetDateTime(row[15]).ToString("yyyy/MM/dd");
                    }
                    if (chargedByUserId > 0)
                    {
                        chargedByUser = SdlUser.UserDisplayName(chargedByUserId);
                    }
                    // In payment mode, a change of item name closes the previous group. The
                    // group's subtotal sums column 9 from startRow to the row above, then one
                    // blank row is skipped and a new group starts. Example: Cash in rows 10–12 and
                    // Card next give "Total Cash" on row 13 summing rows 10–12, and Card starting
                    // on row 15.
                    if (pIsPayment && itemName != tempPaymentType)
                    {
                        // The first group has nothing to close, so only its start row is recorded.
                        if (tempPaymentType != "")
                        {
                            mExcel.setRowFontBold(mRow);
                            mExcel.setCellValue(mRow, 8, "Total " + tempPaymentType);
                            mExcel.setCellFormula1(mRow, 9, "=Sum(" + mExcel.getCellName(startRow, 9) + ":" + mExcel.getCellName(mRow - 1, 9) + ")");
                            mRow++;
                            mRow++;
                            startRow = mRow;
                        }
                        else
                        {
                            startRow = mRow;
                        }
                        tempPaymentType = itemName;
                    }
                    // Dates are written as preformatted text rather than date values.
                    mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[0]).ToString("dd/MM/yyyy HH:mm"));
                    mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[1]).ToString("dd/MM/yyyy"));
                    mExcel.setCellValue(mRow, mCol++, bankDate);
                    // The Folio column stays blank when there is no positive reservation ID; the
                    // invoice column follows the same rule.
                    if (reservationId <= 0)
                    {
                        mExcel.setCellValue(mRow, mCol++, "");
                    }
                    else
                    {
                        mExcel.setCellValue(mRow, mCol++, reservationId.ToString());
                    }
                    mExcel.setCellValue(mRow, mCol++, tabName.Trim());
                    mExcel.setCellValue(mRow, mCol++, (invoiceId > 0) ? invoiceId.ToString() : "");
                    mExcel.setCellValue(mRow, mCol++, itemName.Trim());
                    mExcel.setCellValue(mRow, mCol++, comments);
                    mExcel.setCellValue(mRow, mCol++, amount);
                    // The forex cell is filled only when the summed forex amount is non-zero. The
                    // symbol comes from the currency matching column 9, or is empty when no
                    // currency matches.
                    if (DBUtils.SQLObjectGetDecimal(row[10]) != decimal.Zero)
                    {
                        SdhCurrencyModel sdhCurrencyModel = currencies.Find((SdhCurrencyModel C) => C.CurrencyID == DBUtils.SQLObjectGetId(row[9]));
                        string currencySymbol = (sdhCurrencyModel != null) ? sdhCurrencyModel.Symbol : "";
                        mExcel.setCellFormat(mRow, mCol, mExcel.getCurrencyFormat(currencySymbol));
                        mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row[10]));
                    }
                    else
                    {
                        mExcel.setCellValue(mRow, mCol++, string.Empty);
                    }
                    guest = string.Empty;
                    // Guest is chosen in order. No reservation, account or external reservation
                    // gives "Casual Sale". A reservation without an external reservation gives the
                    // contact's title and surname. An external reservation gives the tab name.
                    // Otherwise the account name is used. Example: reservation 5 with external
                    // reservation 7 shows the tab name, and a reservation plus an account shows
                    // the reservation contact.
                    if (reservationId <= 0 && accountId <= 0 && externalReservationId <= 0)
                    {
                        guest = "Casual Sale";
                    }
                    else if (reservationId > 0 && externalReservationId <= 0)
                    {
                        guest = await SdlContact.GetTitleSurname(await SdhReservation.GetContactID(reservationId));
                    }
                    else if (externalReservationId > 0)
                    {
                        guest = tabName.Trim();
                    }
                    else if (accountId > 0)
                    {
                        guest = await GarletorAccount.GetName(accountId);
                    }
                    mExcel.setCellValue(mRow, mCol++, guest);
                    mExcel.setCellValue(mRow, mCol++, user);
                    mExcel.setCellValue(mRow, mCol++, chargedByUser);
                    // Rows with a Cancel_TransactionID are coloured red but still count in
                    // totalAmount.
                    if (DBUtils.SQLObjectGetId(row[8]) > 0)
                    {
                        mExcel.setRowFontColor(mRow, Color.Red);
                    }
                    totalAmount += amount;
                    mRow++;
                }
                // The loop only closes a group when the next name appears, so the last payment
                // group gets its subtotal here; with no rows, no subtotal is written.
                if (pIsPayment && tempPaymentType != "")
                {
                    mExcel.setRowFontBold(mRow);
                    mExcel.setCellValue(mRow, 8, "Total " + tempPaymentType);
                    mExcel.setCellFormula1(mRow, 9, "=Sum(" + mExcel.getCellName(startRow, 9) + ":" + mExcel.getCellName(mRow - 1, 9) + ")");
                    mRow++;
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure, from the query or from the spreadsheet writes, with a fixed
                // message and the original as inner exception; rows already written stay in the
                // workbook.
                throw new Exception("Could not load cashup transactions", ex);
            }
            return totalAmount;
        }

        /// <summary>
        /// Lists rows with a levy, using the levy name as the item column.
        /// </summary>
        private async Task<decimal> printCashupLevies(string pCashupWhereStr)
        {
            string pSelectStr = "";
            string pWhereStr = "";
            pSelectStr = " (SELECT GarletorLevies.Name FROM GarletorLevies WITH (NOLOCK) WHERE GarletorLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL ) AS Levy, ";
            pWhereStr = " SdTransactions.LevyID IS NOT NULL " + pCashupWhereStr;
            pWhereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.LevyID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";
            pWhereStr += " ORDER BY SdTransactions.UserID,SdTransactions.LevyID";
            return await printCashupDetails(pSelectStr, pWhereStr, "");
        }

        /// <summary>
        /// Lists rows with a product, using "name - description" as the item column; the caller's
        /// filter decides whether these count as sales, account postings or reservation postings.
        /// </summary>
        private async Task<decimal> printCashupCharges(string pCashupWhereStr)
        {
            string pSelectStr = "";
            string pWhereStr = "";
            pSelectStr = " (SELECT (GarletorProducts.Name + ' - ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID) AS AccProduct , ";
            pWhereStr = " SdTransactions.ProductID IS NOT NULL " + pCashupWhereStr;
            pWhereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ProductID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";
            pWhereStr += " ORDER BY SdTransactions.UserID,SdTransactions.ProductID";
            return await printCashupDetails(pSelectStr, pWhereStr, "");
        }

        /// <summary>
        /// Builds " {pWhere} (…)" to match transactions not yet cashed up. Active rows have the
        /// user as UserID, no cash-up number, no reversal cash-up and no cancel link. Reversal rows
        /// have the user as Change_UserID, a cash-up number, no reversal cash-up and a cancel link.
        /// Both joins the two with OR. pUserID &lt;= 0 matches any user in SdUsers. Example:
        /// ("AND","SdTransactions",12) gives " AND ((SdTransactions.UserID = 12 AND
        /// SdTransactions.CashUpNumber IS NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND
        /// SdTransactions.Cancel_TransactionID IS NULL))".
        /// </summary>
        private static string getNewCashupString(string pWhere, string pTableName, int pUserID, TranType pTranType = TranType.Active)
        {
            string text = " " + pWhere + " (";
            if (pUserID > 0)
            {
                if (pTranType == TranType.Both || pTranType == TranType.Active)
                {
                    // The table prefix is added only when pTableName is non-empty, but
                    // Reversed_CashUpNumber is always written with the SdTransactions prefix.
                    text = text + "(" + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "UserID = " + pUserID + " AND " + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "CashUpNumber IS NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "Cancel_TransactionID IS NULL)";
                }
                if (pTranType == TranType.Both)
                {
                    text += " OR ";
                }
                if (pTranType == TranType.Both || pTranType == TranType.Reversals)
                {
                    text = text + "(" + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "Change_UserID = " + pUserID + " AND " + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "CashUpNumber IS NOT NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "Cancel_TransactionID IS NOT NULL)";
                }
            }
            else
            {
                if (pTranType == TranType.Both || pTranType == TranType.Active)
                {
                    text = text + "(" + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK)) AND " + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "CashUpNumber IS NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "Cancel_TransactionID IS NULL)";
                }
                if (pTranType == TranType.Both)
                {
                    text += " OR ";
                }
                if (pTranType == TranType.Both || pTranType == TranType.Reversals)
                {
                    text = text + "(" + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "Change_UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK)) AND " + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "CashUpNumber IS NOT NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + ((!string.IsNullOrEmpty(pTableName)) ? (pTableName + ".") : "") + "Cancel_TransactionID IS NOT NULL)";
                }
            }
            text += ")";
            return text;
        }

        /// <summary>
        /// Returns the date a cash-up was done, reading the consolidated cash-up table when
        /// consolidated is true and transaction rows otherwise. It returns the current date when no
        /// row is found.
        /// </summary>
        private async Task<DateTime> getCashUpDate(int pCashUpID, bool consolidated)
        {
            DateTime cashUpDate = Methods.GetCurrentDate();
            string query = "";
            try
            {
                if (consolidated)
                {
                    query = "SELECT DateCashedUp FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashUpID;
                }
                else
                {
                    query = "SELECT DISTINCT(DateCashedUp) FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber=" + pCashUpID;
                }
                DataTable dataSetTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(query, ""));
                if (dataSetTable.Rows.Count > 0)
                {
                    // If the transactions carry several distinct dates, only the first row
                    // returned is used.
                    cashUpDate = DBUtils.SQLObjectGetDateTime(dataSetTable.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get date", ex);
            }
            return cashUpDate;
        }
    }
}
