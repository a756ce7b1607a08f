/*
 * Builds a consolidated cash-up spreadsheet and converts it into a ReportModel.
 * GetCashupConsolidatedReport first decides which transactions belong to the cash-up. It uses the
 * member cash-up numbers stored for it, or, when none are stored, the filter for transactions not
 * yet cashed up from getNewCashupString. That SQL fragment goes to the section printers for
 * charges, postings, levies, expenses and payments. Each printer adds its own name column, filter,
 * grouping and ordering, then hands them to printCashupDetails, which runs the query, writes one
 * row per result and returns the section sum. All output goes through the shared mExcel sheet and
 * the mRow/mCol cursor, so sections appear in the order they are called.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Cashup
{
    public class CashupConsolidated
    {

        #region Fields

        /// <summary>
        /// Sheet for the report being built; it is replaced at the start of each
        /// GetCashupConsolidatedReport call.
        /// </summary>
        private ClosedXML mExcel;
        /// <summary>
        /// Row cursor shared by every print method; each method writes at mRow and leaves it on the
        /// next free row. It starts at 1 only on a new instance, so a second report built on the
        /// same object continues below the rows of the first.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Column cursor, reset to 1 before each header pass and each data row.
        /// </summary>
        private int mCol = 1;

        /// <summary>
        /// Extra filter used only by the expenses section; it keeps the three listed expense type
        /// IDs out of the expense rows and their total.
        /// </summary>
        private string mExcludeEmployeeCommissionStr = " AND SdTransactions.ExpenseTypeID NOT IN (" + 27.ToString() + "," + 28.ToString() + "," + 29.ToString() + ")";

        #endregion

        #region Methods

        #region Consolidated Cashups

        /// <summary>
        /// Writes the title row and column header, then the sections, and converts the sheet. When
        /// pExcludeChecked is true, only the payments section and its total are printed. Each
        /// section total is the decimal sum returned by its printer, not a sheet formula.
        /// </summary>
        public async Task<ReportModel> GetCashupConsolidatedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
        {
            string cashupWhereStr = "";
            string cashupString = "";

            // Member cash-up numbers stored for this consolidated cash-up; an empty list is a
            // valid result and selects the fallback filter below.
            List<int> IDs = await getConsCashUpIDs(pCashUpID);
            var cashUpNumber = pCashUpID.ToString();
            // The date comes from SxConsCashup, or is the current date when no row matches, so the
            // title always has a date.
            var cashUpDate = await getCashUpDate(pCashUpID, true);

            mExcel = new ClosedXML($"Consolidated Cash-up {cashUpNumber} - {cashUpDate.ToShortDateString()} - {SdlUser.UserDisplayName(pUserID)}");

            // With member numbers, the filter is CashUpNumber IN (list). Without them, it selects
            // transactions of any user in SdUsers that have no CashUpNumber, no
            // Reversed_CashUpNumber and no Cancel_TransactionID.
            if (IDs.Count > 0)
            {
                cashupString = CashUpNewReport.GetCashupString(IDs);
                cashupWhereStr = " AND SdTransactions.CashUpNumber IN ( " + cashupString + " ) ";
            }
            else
            {
                cashupWhereStr = getNewCashupString("AND", "SdTransactions", -1, TranType.Active);
            }

            string header = "Consolidated Cash-up";

            mExcel.setCellValue(mRow++, 1, header);
            // Must run after the title row, because it writes the column headings at the current
            // mRow and then advances to the first data row.
            printCashupHeader();

            if (!pExcludeChecked)
            {
                // The sales filter and the postings filter below are exact complements for product
                // rows. Sales have ReservationID or PosTabID missing, and postings have both set,
                // so each charge is counted once.
                decimal charges = await printCashupCharges(cashupWhereStr + " AND (SdTransactions.ReservationID IS NULL OR SdTransactions.PosTabID IS NULL)");
                printCashupTotals("Total Sales", charges, System.Drawing.Color.Green);

                decimal postings = await printCashupCharges(cashupWhereStr + " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.PosTabID IS NOT NULL");
                printCashupTotals("Total Postings", postings, System.Drawing.Color.Green);

                decimal levies = await printCashupLevies(cashupWhereStr);
                printCashupTotals("Total Levies", levies, System.Drawing.Color.Green);

                // Adds the three section totals in C# and prints their sum; expenses are kept out
                // of this figure.
                printCashupTotals("Sales + Postings + Levies", charges + postings + levies, System.Drawing.Color.Green);

                decimal totalExpenses = await printCashupExpenses(cashupWhereStr);
                printCashupTotals("Total Expenses", totalExpenses, System.Drawing.Color.Orange);
            }

            // Payments are printed whether or not pExcludeChecked is set.
            decimal totalPayments = await printCashupPayments(cashupWhereStr);
            printCashupTotals("Total Payments", totalPayments, System.Drawing.Color.Blue);

            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcel, header, new List<string> { }, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Writes the 13 column headings in the current row, then sets number formats, alignments
        /// and widths for those columns. Column 9 (Amount) gets the currency format, and columns 9
        /// and 10 are right-aligned. printCashupTotals and the payment subtotals rely on this
        /// layout, with labels in column 8 and amounts in column 9.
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
            mExcel.setColFormat(mCol, mExcel.getCurrencyFormat());
            mExcel.setCellValue(mRow, mCol++, "Amount");
            mExcel.setCellValue(mRow, mCol++, "Forex Amount");
            mExcel.setCellValue(mRow, mCol++, "Guest");
            mExcel.setCellValue(mRow, mCol++, "User Name");
            mExcel.setCellValue(mRow, mCol++, "Original User");
            mExcel.setRowFontBold(mRow);

            mCol = 1;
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
        /// Prints a coloured label in column 8 and an amount in column 9 under the Description and
        /// Amount headings. It then advances mRow by two, leaving one blank row before the next
        /// section.
        /// </summary>
        private void printCashupTotals(string pHeader, decimal pAmount, System.Drawing.Color pColor)
        {
            mExcel.setCellValue(mRow, 8, pHeader);
            mExcel.setCellValue(mRow, 9, pAmount);
            mExcel.setRowFontBold(mRow);
            mExcel.setCellColor(mRow, 8, pColor);
            mExcel.setCellColor(mRow, 9, pColor);
            mExcel.setCellFontColor(mRow, 8, System.Drawing.Color.FloralWhite);
            mExcel.setCellFontColor(mRow, 9, System.Drawing.Color.FloralWhite);
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Shortcut for sections other than payments: no per-type subtotals and no sign reversal.
        /// </summary>
        private async Task<decimal> printCashupDetails(string pSelectStr, string pWhereStr, string pBankDateStr = "")
        {
            return await printCashupDetails(pSelectStr, pWhereStr, false, pBankDateStr, false);
        }

        /// <summary>
        /// Runs the section query and writes one row per result in the 13-column layout. The result
        /// columns are read by position, so pSelectStr must add exactly one column and end with a
        /// comma: 0 DateCreated, 1 DateEffective, 2 ReservationID, 3 AccountID, 4 section name, 5
        /// Comments, 6 SUM(Amount), 7 UserID, 8 Cancel_TransactionID, 9 ForexCurrencyID, 10
        /// SUM(ForexAmount), 11 POS tab name, 12 invoice, 13 ChargedByUserID, 14
        /// ExternalReservationID. Column 15 (BankDate) exists only when pBankDateStr is given. The
        /// return value is the C# sum of the amounts written.
        /// </summary>
        private async Task<decimal> printCashupDetails(string pSelectStr, string pWhereStr, bool pIsPayment, string pBankDateStr, bool pReversals = false)
        {
            string user = "";
            int reservationID = -1;
            int externalReservationId = -1;
            int accountID = -1;
            string name = "";
            string bankDate = "";
            decimal totalAmount = 0;
            string tempPaymentType = "";
            int startRow = 0;
            string comments = "";
            string posTable = "";
            int invoiceId = -1;
            String charedByUser = String.Empty;
            int chargedByUserId = -1;

            try
            {
                // pWhereStr carries the filter and also the GROUP BY and ORDER BY clauses, since
                // it is appended last. The invoice subquery takes the first uncancelled invoice
                // linked to the transaction.
                DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT SdTransactions.DateCreated,SdTransactions.DateEffective,SdTransactions.ReservationID,SdTransactions.AccountID," + pSelectStr + "SdTransactions.Comments,SUM(SdTransactions.Amount),SdTransactions.UserID,SdTransactions.Cancel_TransactionID,SdTransactions.ForexCurrencyID,SUM(SdTransactions.ForexAmount),(SELECT Name FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID=SdTransactions.PosTabID),(SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + "), SdTransactions.ChargedByUserID,(SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID)" + pBankDateStr + " FROM SdTransactions WHERE " + pWhereStr, ""));
                List<SdhCurrencyModel> currencies = SdlCache.Currencies;
                foreach (DataRow dr in table.Rows)
                {
                    mCol = 1;
                    charedByUser = "";
                    reservationID = DBUtils.SQLObjectGetId(dr[2]);
                    accountID = DBUtils.SQLObjectGetId(dr[3]);
                    name = DBUtils.SQLObjectGetString(dr[4]);
                    comments = DBUtils.SQLObjectGetString(dr[5]);
                    // Every caller in this class passes pReversals false, so amounts keep their
                    // stored sign; with true, each amount and the returned total would be negated.
                    var totalAmtReversal = pReversals ? DBUtils.SQLObjectGetDecimal(dr[6]) * (-1) : DBUtils.SQLObjectGetDecimal(dr[6]);
                    user = SdlUser.UserDisplayName(DBUtils.SQLObjectGetId(dr[7]));
                    posTable = DBUtils.SQLObjectGetString(dr[11]);
                    invoiceId = DBUtils.SQLObjectGetId(dr[12]);
                    chargedByUserId = DBUtils.SQLObjectGetId(dr[13]);
                    externalReservationId = DBUtils.SQLObjectGetId(dr[14]);
                    // Only the payments section asks for BankDate; for charges, expenses and
                    // levies bankDate stays empty and column 3 is blank.
                    if (!string.IsNullOrEmpty(pBankDateStr))
                    {
                        var bankDateRaw = DBUtils.SQLObjectGetDateTime(dr[15]);
                        bankDate = bankDateRaw.ToString("yyyy/MM/dd");
                    }
                    if (chargedByUserId > 0)
                    {
                        charedByUser = SdlUser.UserDisplayName(chargedByUserId);
                    }
                    // Payment rows arrive ordered by user and then type, and a subtotal closes
                    // whenever the name changes. Example: Cash rows at 10 and 11 and a Card row
                    // next: at mRow 12 "Total Cash" sums column 9 from row 10 to 11. The Card
                    // block then starts at row 14. A type that appears again under another user
                    // gets its own block.
                    if (pIsPayment && name != tempPaymentType)
                    {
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
                        tempPaymentType = name;
                    }

                    mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[0]).ToString("dd/MM/yyyy HH:mm:ss"));
                    mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]).ToString("dd/MM/yyyy"));
                    mExcel.setCellValue(mRow, mCol++, bankDate);
                    // Reservation IDs of zero or less, used here as "no reservation", leave the
                    // Folio cell blank.
                    if (reservationID <= 0)
                    {
                        mExcel.setCellValue(mRow, mCol++, "");
                    }
                    else
                    {
                        mExcel.setCellValue(mRow, mCol++, reservationID.ToString());
                    }
                    mExcel.setCellValue(mRow, mCol++, posTable.Trim());
                    mExcel.setCellValue(mRow, mCol++, invoiceId > 0 ? invoiceId.ToString() : "");
                    mExcel.setCellValue(mRow, mCol++, name.Trim());
                    mExcel.setCellValue(mRow, mCol++, comments);
                    mExcel.setCellValue(mRow, mCol++, totalAmtReversal);
                    // Forex is shown only when the summed forex amount is non-zero, formatted with
                    // the symbol of the cached currency matching column 9. An unknown currency ID
                    // gives an empty symbol.
                    if (DBUtils.SQLObjectGetDecimal(dr[10]) != 0)
                    {
                        var currency = currencies.Find(C => C.CurrencyID == DBUtils.SQLObjectGetId(dr[9]));
                        string currencySymbol = currency?.Symbol ?? "";
                        mExcel.setCellFormat(mRow, mCol, mExcel.getCurrencyFormat(currencySymbol));
                        mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[10]));
                    }
                    else
                    {
                        mExcel.setCellValue(mRow, mCol++, string.Empty);
                    }
                    var guestName = string.Empty;
                    // The first matching case sets the Guest column. With no reservation, account
                    // or external reservation, the row is "Casual Sale". A reservation without an
                    // external reservation gives the contact's title and surname. An external
                    // reservation gives the POS tab name. An account alone gives the account name.
                    // Example: reservation 5 with external reservation 7 takes the third case.
                    if (reservationID <= 0 && accountID <= 0 && externalReservationId <= 0)
                    {
                        guestName = "Casual Sale";
                    }
                    else if (reservationID > 0 && externalReservationId <= 0)
                    {
                        guestName = await SdlContact.GetTitleSurname(await SdhReservation.GetContactID(reservationID));
                    }
                    else if (externalReservationId > 0)
                    {
                        guestName = posTable.Trim();
                    }
                    else if (accountID > 0)
                    {
                        guestName = (await GarletorAccount.GetName(accountID));
                    }

                    mExcel.setCellValue(mRow, mCol++, guestName);
                    mExcel.setCellValue(mRow, mCol++, user);
                    mExcel.setCellValue(mRow, mCol++, charedByUser);
                    // Rows with a Cancel_TransactionID are shown in red but still count towards
                    // the total.
                    if (DBUtils.SQLObjectGetId(dr[8]) > 0)
                    {
                        mExcel.setRowFontColor(mRow, System.Drawing.Color.Red);
                    }
                    totalAmount += totalAmtReversal;
                    mRow++;
                }
                // Closes the last payment block, which the loop only closes when a new name
                // appears; with no rows, no subtotal is written.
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
                // Any failure in the query or while writing is rethrown with this message and the
                // original exception as its inner exception.
                throw new Exception("Could not load cashup transactions", ex);
            }
            return totalAmount;
        }
        /// <summary>
        /// Lists payments, meaning transactions with a payment type or with an expense type from
        /// the GetExpensePayments list. The name is the payment type, falling back to the expense
        /// type name. BankDate is added as result column 15, and rows are ordered by user, payment
        /// type and expense type so printCashupDetails can subtotal each type.
        /// </summary>
        private async Task<decimal> printCashupPayments(string pCashupWhereStr)
        {
            string selectStr = "";
            string pBankDateStr = "";
            string whereStr = "";

            //Payments
            selectStr = "isnull((SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID), " +
                "(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID)" +
                ") AS Payment, ";
            pBankDateStr = ",SdTransactions.BankDate";
            whereStr = " (SdTransactions.PaymentTypeID IS NOT NULL OR (SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID IN " +
                SdlExpenseType.GetExpensePayments() + "))" + pCashupWhereStr;
            // Grouping also on TransactionID keeps rows of different transactions apart, so each
            // printed row stands for one transaction's amounts.
            whereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.PaymentTypeID, SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.BankDate,SdTransactions.ChargedByUserID";
            whereStr += " ORDER BY SdTransactions.UserID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";
            return await printCashupDetails(selectStr, whereStr, true, pBankDateStr, false);

        }

        /// <summary>
        /// Lists expense transactions whose type is in neither the GetExpensePayments list nor the
        /// three excluded IDs. The first condition keeps expense-type payments, which the payments
        /// section shows, out of this section.
        /// </summary>
        private async Task<decimal> printCashupExpenses(string pCashupWhereStr)
        {
            string selectStr = "";
            string whereStr = "";

            //Expenses
            selectStr = "(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) As Expense, ";
            whereStr = " SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID NOT IN " + SdlExpenseType.GetExpensePayments() + mExcludeEmployeeCommissionStr + pCashupWhereStr;
            whereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";
            whereStr += " ORDER BY SdTransactions.UserID,SdTransactions.ExpenseTypeID";
            return await printCashupDetails(selectStr, whereStr, "");
        }

        /// <summary>
        /// Lists product transactions, named as product name and description joined by " - ". The
        /// caller narrows the filter into sales or postings.
        /// </summary>
        private async Task<decimal> printCashupCharges(string pCashupWhereStr)
        {
            string selectStr = "";
            string whereStr = "";

            selectStr = " (SELECT (SdlProducts.Name + ' - ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID) AS AccProduct , ";
            whereStr = " SdTransactions.ProductID IS NOT NULL " + pCashupWhereStr;
            whereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ProductID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";
            whereStr += " ORDER BY SdTransactions.UserID,SdTransactions.ProductID";
            return await printCashupDetails(selectStr, whereStr, "");
        }

        /// <summary>
        /// Lists levy transactions named by their levy and ordered by user, then levy.
        /// </summary>
        private async Task<decimal> printCashupLevies(string pCashupWhereStr)
        {
            string selectStr = "";
            string whereStr = "";

            selectStr = " (SELECT SdlLevies.Name FROM SdlLevies WITH (NOLOCK) WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL ) AS Levy, ";
            whereStr = " SdTransactions.LevyID IS NOT NULL " + pCashupWhereStr;
            whereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.LevyID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";
            whereStr += " ORDER BY SdTransactions.UserID,SdTransactions.LevyID";
            return await printCashupDetails(selectStr, whereStr, "");
        }

        /// <summary>
        /// Reads the member cash-up numbers of a consolidated cash-up from SxConsCashup in the
        /// order the query returns them. Any database or conversion failure is rethrown as "Could
        /// not get IDs".
        /// </summary>
        private async Task<List<int>> getConsCashUpIDs(int pCashUpID)
        {
            List<int> IDs = new List<int>();
            try
            {
                DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT CashUpNumber FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashUpID.ToString(), ""));
                foreach (DataRow dr in table.Rows)
                {
                    IDs.Add(Convert.ToInt32(dr[0]));
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Could not get IDs", ex);
            }
            return IDs;
        }

        /// <summary>
        /// Builds an SQL fragment that starts with pWhere and wraps its conditions in parentheses.
        /// Active selects rows of the user with no CashUpNumber, no Reversed_CashUpNumber and no
        /// Cancel_TransactionID. Reversals selects rows by Change_UserID that have both a
        /// CashUpNumber and a Cancel_TransactionID. Both joins the two with OR. A pUserID of zero
        /// or less matches every user in SdUsers instead of one. An empty pTableName leaves the
        /// columns unqualified, except Reversed_CashUpNumber, which is always
        /// SdTransactions-qualified. Example: ("AND", "T", 12, Active) gives " AND ((T.UserID = 12
        /// AND T.CashUpNumber IS NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND
        /// T.Cancel_TransactionID IS NULL))".
        /// </summary>
        private static string getNewCashupString(string pWhere, string pTableName, int pUserID, TranType pTranType = TranType.Active)
        {
            string sqlStr = " " + pWhere + " (";
            if (pUserID > 0)
            {
                if (pTranType == TranType.Both || pTranType == TranType.Active)
                {
                    sqlStr += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "UserID = " + pUserID + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NULL" + " AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NULL)";
                }
                if (pTranType == TranType.Both)
                {
                    sqlStr += " OR ";
                }
                if (pTranType == TranType.Both || pTranType == TranType.Reversals)
                {
                    sqlStr += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Change_UserID = " + pUserID + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NOT NULL" + " AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NOT NULL)";
                }
            }
            else
            {
                if (pTranType == TranType.Both || pTranType == TranType.Active)
                {
                    sqlStr += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK))" + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NULL" + " AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NULL)";
                }
                if (pTranType == TranType.Both)
                {
                    sqlStr += " OR ";
                }
                if (pTranType == TranType.Both || pTranType == TranType.Reversals)
                {
                    sqlStr += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Change_UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK))" + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NOT NULL" + " AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NOT NULL)";
                }
            }
            sqlStr += ")";
            return sqlStr;
        }

        /// <summary>
        /// Returns the cash-up date from the first result row, or the current date when the query
        /// returns no rows. With consolidated true it reads SxConsCashup; otherwise it reads the
        /// distinct DateCashedUp values of the transactions in that cash-up. This class always
        /// passes true.
        /// </summary>
        private async Task<DateTime> getCashUpDate(int pCashUpID, bool consolidated)
        {
            DateTime cashUpDate = Methods.GetCurrentDate();
            string sqlStr = "";
            try
            {
                if (consolidated)
                {
                    sqlStr = "SELECT DateCashedUp FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashUpID.ToString();
                }
                else
                {
                    sqlStr = "SELECT DISTINCT(DateCashedUp) FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber=" + pCashUpID.ToString();
                }
                DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlStr, ""));
                if (table.Rows.Count > 0)
                {
                    cashUpDate = DBUtils.SQLObjectGetDateTime(table.Rows[0].ItemArray[0]);
                }
            }
            catch (System.Exception ex)
            {
                throw new Exception("Could not get date", ex);
            }
            return cashUpDate;
        }


        #endregion

        #endregion
    }
}
