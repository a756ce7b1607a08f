/*
 * Builds a tax-return spreadsheet of invoice transactions whose issue date or creation date falls
 * in a chosen period, then converts it into a report model. GenerateInvoicesForTaxReturnReport
 * resets the sheet and cursor and calls getDetailedSumInvoices, which writes the header row and
 * chooses the date filter. That method then calls getTaxReturn, which runs one grouped SQL query
 * and writes each taxed row through addTaxRow, followed by a totals line. All four methods share
 * the mExcelView sheet and the mRow/mCol cursor, so the header must be written before the data
 * rows and the totals row.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;


namespace TorteBex.Month_End
{
    /// <summary>
    /// Holds the state of one report run, so a single instance builds one sheet per call to
    /// GenerateInvoicesForTaxReturnReport.
    /// </summary>
    public class InvoicesForTaxReturn
    {
        /// <summary>
        /// Sheet under construction; each call to the public method replaces it with a new one.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by every method. mRow advances once per written row, and mCol
        /// restarts at 1 for each row.
        /// </summary>
        int mCol, mRow;

        /// <summary>
        /// pEffective filters on IssueDate and pCreated on DateCreated; when both are true,
        /// pEffective takes precedence. The description lines are passed to the converter together
        /// with the sheet.
        /// </summary>
        public async Task<ReportModel> GenerateInvoicesForTaxReturnReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            List<string> description = new List<string>();
            string header = "Invoices";
            description.Add("Invoices");
            description.Add("This report generates a list of all the invoices created, where either the effective or the created date of the invoices falls between the user specified time period.");
            description.Add("Items are sorted according to invoice number.");
            description.Add("The report displays invoice details such as the dates, the guest, all the amounts present on the invoices and the total.");

            // A new sheet on each run keeps rows from an earlier report on this instance out of
            // the new one.
            mExcelView = new ClosedXML("TaxReturn");

            // Starts at the top-left cell so the header lands on row 1 and data begins on row 2.
            mCol = 1; mRow = 1;

            // Must finish before conversion, because the sheet is only complete once the totals
            // row has been written.
            await getDetailedSumInvoices(pStartDate, pEndDate, pEffective, pCreated);

            // Hands over the finished sheet, the title, the description text and the requested
            // period to produce the returned model.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes the column headers on the current row, moves mRow down by one, and passes the
        /// date condition on to getTaxReturn.
        /// </summary>
        private async Task getDetailedSumInvoices(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            // Holds a SQL fragment that is inserted directly after WHERE in the query. It refers
            // to the @StartDate and @EndDate parameters that getTaxReturn binds.
            string lDateStr = "";
            if (pEffective)
                lDateStr = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            else if (pCreated)
                lDateStr = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            
            // Header columns are numbered from 1. Each block below formats one column and writes
            // its title, then advances mCol.
            mCol = 1;

            // The bold style and the column-headers range apply to the header row only, which is
            // row 1 on a fresh run.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setPageOrientation(true);
            mExcelView.addRowToColumnHeadersRange(mRow);
            // "@" is the Excel text format, which stops the invoice number from being treated as a
            // numeric value.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Inv. No.");

            // The date columns use a day/month/year display format.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created By");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 6);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Nights");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Account");

            // Venues on the custom list get two extra room columns after Account. Every later
            // column shifts right by two, so Charges moves from column 11 to column 13.
            if(isCustomReport())
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Room Name");

                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Room Description");
            }

            // Money columns use the sheet's currency format and are right-aligned. Charges,
            // Expenses and Payments together fill the next three columns.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 11);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Charges");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 11);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Expenses");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 11);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Payments");

            // Tax % is text-formatted and falls between Payments and Tax. The totals row skips
            // this column.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax %");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 11);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            // Data rows start directly under the header.
            mRow++;

            // Passes the date fragment along so the query can filter on the column chosen above.
            await getTaxReturn(pStartDate, pEndDate, lDateStr);
        }

        /// <summary>
        /// True when the active venue's ID is in the fixed list below. This single check controls
        /// both the extra header columns and the extra cells in addTaxRow and the totals row, so
        /// all three stay aligned.
        /// </summary>
        private bool isCustomReport()
        {
            // The list is rebuilt on every call, and the check runs once per header, once per data
            // row and once for the totals.
            List<int> customRpt = new List<int>() { 5, 18237, 18506, 18524, 18516, 18495, 18507, 18509, 18508, 18525, 18494, 18514, 18537 };
            return customRpt.Contains(SdlCache.ActiveVenue.VenueID);
        }

        /// <summary>
        /// Runs the grouped query and writes one sheet row for each result row with non-zero tax.
        /// It accumulates totals for charges, expenses, payments and tax, then writes a totals row,
        /// or a message when the query returned nothing.
        /// </summary>
        private async Task getTaxReturn(DateTime pStartDate, DateTime pEndDate, string pDateStr)
        {
            // Running totals cover only the rows that are actually written, meaning those with
            // non-zero tax.
            decimal lCharges = 0, lExpenses = 0, lPayments = 0, lAmountSum = 0, totaltax = 0, totalCharges = 0, totalExpenses = 0, totalPayments = 0;
            double lTaxPerc = 0;
            string rmName = "", rmDesc = "";

            // Set by any returned row, even one that is later skipped for zero tax. If every row
            // is skipped, a Total row of zeros is printed.
            bool canPrintTotals = false;

            decimal sum_of_t2 = 0, sum_of_t3 = 0, sum_of_t4 = 0, sum_of_t5 = 0;

            try
            {
                // Selects 25 columns that are read back by position as row[0] to row[24], so their
                // order must match the reads below. Guest and account names come from the shared
                // tables named by SdlCache. The first tax sum is derived from the invoice amount
                // on the assumption that tax is included: an amount of 115 at 15% gives 115*15/115
                // = 15. Cancelled transactions and cancelled invoices are excluded. The GROUP BY
                // includes the amounts and the tax fields themselves, so SUM only merges
                // transactions on one invoice that are identical in all those values. One invoice
                // therefore usually produces several rows.
                string lSql = " SELECT" +
                                    " SdInvoices.InvoiceID," +
                                    " SdInvoices.IssueDate," +
                                    " SdInvoices.DateCreated," +
                                    // -- User --
                                    " (SELECT SdUsers.Firstname" +
                                        " FROM SdUsers WITH (NOLOCK)" +
                                            " WHERE SdUsers.UserID=SdInvoices.UserID)," +

                                    // -- Folio --
                                    " SdInvoices.ReservationID," +
                                    // -- Arrival --   
                                    " (SELECT SdReservations.DateArrival" +
                                        " FROM SdReservations WITH (NOLOCK)" +
                                            " WHERE SdReservations.ReservationID = SdInvoices.ReservationID)," +
                                    // -- Departure --   
                                    " (SELECT SdReservations.DateDepart" +
                                        " FROM SdReservations WITH (NOLOCK)" +
                                            " WHERE SdReservations.ReservationID = SdInvoices.ReservationID)," +
                                    // -- Guest --   
                                    " (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' - '  + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname)" +
                                        " FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK)" +
                                            " WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".Contactid= (SELECT SdReservations.ContactID" +
                                                " FROM SdReservations WITH (NOLOCK)" +
                                                    " WHERE SdReservations.ReservationID = SdInvoices.ReservationID))," +
                                    // -- Account --
                                    " (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name" +
                                        " FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK)" +
                                            " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdInvoices.AccountID) AS Account," +
                                    // -- Transactions --
                                    " SdTransactions.ProductID," +
                                    " SdTransactions.LevyID," +
                                    " SdTransactions.ExpenseTypeID," +
                                    " SdTransactions.PaymentTypeID," +
                                    " SUM(SxInvoiceTransaction.Amount)," +  // -- Invoice Amount --
                                    " SUM(SdTransactions.Amount)," +  // -- Original Amount --
                                    " SUM(((SxInvoiceTransaction.Amount*SdTransactions.Tax1Perc)/(100 + SdTransactions.Tax1Perc)))," + // Uses the percentage on the invoice transaction
                                    " SUM(SdTransactions.Tax2)," +
                                    " SUM(SdTransactions.Tax3)," +
                                    " SUM(SdTransactions.Tax4)," +
                                    " SUM(SdTransactions.Tax5)," +
                                    " SdTransactions.Tax1Perc," +
                                    " SdTransactions.Tax2Perc," +
                                    " SdTransactions.Tax3Perc," +
                                    " SdTransactions.Tax4Perc," +
                                    " SdTransactions.Tax5Perc" +
                                " FROM SdTransactions WITH (NOLOCK)" +
                                    " INNER JOIN SxInvoiceTransaction WITH (NOLOCK)" +
                                        " ON SdTransactions.TransactionID = SxInvoiceTransaction.TransactionID" +
                                    " INNER JOIN SdInvoices WITH (NOLOCK)" +
                                        " ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID" +
                              " WHERE " + pDateStr +
                                " AND SdTransactions.Cancel_TransactionID IS NULL" +
                                " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                                " AND SdInvoices.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                            "GROUP BY SdInvoices.InvoiceID, SdInvoices.IssueDate, SdInvoices.DateCreated, SdInvoices.UserID, SdInvoices.ReservationID, SdInvoices.AccountID," +
                                     " SdTransactions.ProductID, SdTransactions.LevyID, SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID," +
                                     " SxInvoiceTransaction.Amount,SdTransactions.Amount, SdTransactions.Tax1Perc, SdTransactions.Tax2Perc, SdTransactions.Tax3Perc, SdTransactions.Tax4Perc, SdTransactions.Tax5Perc," +
                                     " SdTransactions.Tax1, SdTransactions.Tax2, SdTransactions.Tax3, SdTransactions.Tax4, SdTransactions.Tax5" +
                            " ORDER BY SdInvoices.InvoiceID";

                // Binds the two parameters named in the date fragment.
                List<DBParam> paramList = new List<DBParam>();

                DBParam lParam;

                lParam = new DBParam();
                lParam.Name = "@StartDate";
                lParam.DBType = DbType.DateTime;
                // Truncated to midnight, so the whole first day is included.
                lParam.Value = pStartDate.Date;
                paramList.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@EndDate";
                lParam.DBType = DbType.DateTime;
                // Moves the end to the last second of the requested day. An end date at any time
                // of day becomes 23:59:59 on that date, so the inclusive <= covers the whole final
                // day.
                lParam.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
                paramList.Add(lParam);

                // Results arrive ordered by InvoiceID, so all rows of one invoice are written next
                // to each other.
                DataSet ds = await HelperClass.GetDataSet2(lSql, paramList);
                DataTable table = HelperClass.GetDataSetTable(ds);

                rmName = "";
                rmDesc = "";

                // Each result row is one grouped transaction line of an invoice, not a whole
                // invoice.
                foreach (DataRow row in table.Rows)
                {
                    // Marks that the query returned at least one row, which selects the totals
                    // branch after the loop.
                    canPrintTotals = true;
                    int lInvoiceID = DBUtils.SQLObjectGetId(row[0]);
                    DateTime lIssueDate = DBUtils.SQLObjectGetDateTime(row[1]);
                    DateTime lDateCreated = DBUtils.SQLObjectGetDateTime(row[2]);
                    string lUser = DBUtils.SQLObjectGetString(row[3]);
                    int lReservationID = DBUtils.SQLObjectGetId(row[4]);
                    DateTime lDateArrival = DBUtils.SQLObjectGetDateTime(row[5]);
                    DateTime lDateDepart = DBUtils.SQLObjectGetDateTime(row[6]);
                    // An empty guest name is shown as "POS", and an empty account name is shown as
                    // "Guest".
                    string lGuest = DBUtils.SQLObjectGetString(row[7]) == "" ? "POS" : DBUtils.SQLObjectGetString(row[7]);
                    string lAccount = DBUtils.SQLObjectGetString(row[8]) == "" ? "Guest" : DBUtils.SQLObjectGetString(row[8]);
                    int iProductID = DBUtils.SQLObjectGetId(row[9]);
                    int iLevyID = DBUtils.SQLObjectGetId(row[10]);
                    int iExpenseTypeID = DBUtils.SQLObjectGetId(row[11]);
                    int iPaymentTypeID = DBUtils.SQLObjectGetId(row[12]);
                    // The summed invoice amount, which is later placed in exactly one of the three
                    // money columns.
                    lAmountSum = DBUtils.SQLObjectGetDecimal(row[13]);
                    decimal origAmountSum = DBUtils.SQLObjectGetDecimal(row[14]);
                    // Summed extracted first tax; this drives both whether the row is written and
                    // the Tax column.
                    decimal taxAmountSum = DBUtils.SQLObjectGetDecimal(row[15]);                  
                    sum_of_t2 = DBUtils.SQLObjectGetDecimal(row[16]);
                    sum_of_t3 = DBUtils.SQLObjectGetDecimal(row[17]);
                    sum_of_t4 = DBUtils.SQLObjectGetDecimal(row[18]);
                    sum_of_t5 = DBUtils.SQLObjectGetDecimal(row[19]);
                    lTaxPerc = DBUtils.SQLGetDouble(row[20]);
                    double lTaxPerc2 = DBUtils.SQLGetDouble(row[21]);
                    double lTaxPerc3 = DBUtils.SQLGetDouble(row[22]);
                    double lTaxPerc4 = DBUtils.SQLGetDouble(row[23]);
                    double lTaxPerc5 = DBUtils.SQLGetDouble(row[24]);

                    // Cleared for every row so that room details from an earlier accommodation
                    // line do not carry over to other lines.
                    rmName = "";
                    rmDesc = "";

                    // Only the first positive ID, checked in the order product, levy, expense
                    // type, payment type, decides the column. Products and levies both count as
                    // Charges. For example, ProductID 0 with LevyID 7 goes to Charges. A row with
                    // none of the IDs set leaves all three amounts at 0.
                    lCharges = 0; lExpenses = 0; lPayments = 0;
                    if (iProductID > 0)
                    {
                        lCharges = lAmountSum;

                        // Room name and description are looked up only for custom-list venues, and
                        // only when the product is an accommodation product.
                        if (isCustomReport() && SdhProduct.IsAccommodation(iProductID))
                        {
                            SdhProductModel _product = SdhProduct.GetProduct(iProductID);
                            rmName = _product.Name;
                            rmDesc = _product.Description;
                        }
                    }
                    else if (iLevyID > 0)
                        lCharges = lAmountSum;
                    else if (iExpenseTypeID > 0)
                        lExpenses = lAmountSum;
                    else if (iPaymentTypeID > 0)
                        lPayments = lAmountSum;

                    // Lines with zero tax are skipped entirely and are left out of the totals.
                    if(taxAmountSum != 0)
                    {
                        addTaxRow(lInvoiceID, lIssueDate, lDateCreated, lUser, lReservationID, lDateArrival, lDateDepart, lGuest, lAccount, rmName, rmDesc, lCharges, lExpenses, lPayments, lTaxPerc, taxAmountSum);

                        totaltax += taxAmountSum;
                        totalCharges += lCharges;
                        totalExpenses += lExpenses;
                        totalPayments += lPayments;
                    }
                }

                // Totals go on the row just below the last data row, in the same columns as their
                // headers. Tax % gets no total.
                if (canPrintTotals)
                {
                    // Print Totals
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total");

                    // Column numbers follow the header layout: Charges, Expenses, Payments and Tax
                    // sit at 13, 14, 15 and 17 with the room columns, and at 11, 12, 13 and 15
                    // without them.
                    if (isCustomReport())
                    {
                        mExcelView.setCellValue(mRow, 13, totalCharges.ToString());
                        mExcelView.setCellValue(mRow, 14, totalExpenses.ToString());
                        mExcelView.setCellValue(mRow, 15, totalPayments.ToString());
                        mExcelView.setCellValue(mRow, 17, totaltax.ToString());
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 11, totalCharges.ToString());
                        mExcelView.setCellValue(mRow, 12, totalExpenses.ToString());
                        mExcelView.setCellValue(mRow, 13, totalPayments.ToString());
                        mExcelView.setCellValue(mRow, 15, totaltax.ToString());
                    }

                    mRow++;
                }
                else
                    mExcelView.setCellValue(mRow++, 1, "No Values were returned.");
            }
            catch (Exception ec)
            {
                // Wraps any failure in a new exception that keeps the original message and passes
                // the original as the inner exception.
                throw new Exception(ec.Message, ec);
            }
        }

        /// <summary>
        /// Writes one data row at mRow, in the same column order as the header, then advances mRow.
        /// The rmName and rmDesc values are written only for custom-list venues, which keeps this
        /// row aligned with the header.
        /// </summary>
        private void addTaxRow(int invoiceID, DateTime issueDate, DateTime dateCreated, string user, int reservationID,
                               DateTime dateArrival, DateTime dateDepart, string guest, string account, string rmName, string rmDesc,
                               decimal charges, decimal expenses, decimal payments, double taxPerc, decimal taxAmount)
        {
            // Each row starts again at column 1.
            mCol = 1;

            mExcelView.setCellValue(mRow, mCol++, invoiceID);
            mExcelView.setCellValue(mRow, mCol++, issueDate.ToString());
            mExcelView.setCellValue(mRow, mCol++, dateCreated.ToString());
            mExcelView.setCellValue(mRow, mCol++, user);
            // When the reservation ID is not positive, the Folio cell is left blank.
            mExcelView.setCellValue(mRow, mCol++, reservationID <= 0 ? "" : reservationID.ToString());

            // A date equal to SqlDateTime.MinValue counts as absent, and then Arrival, Departure
            // and Nights are all blank. Nights is the whole-day difference: arrival on day 3 and
            // departure on day 7 gives 4.
            if (dateArrival != SqlDateTime.MinValue.Value && dateDepart != SqlDateTime.MinValue.Value)
            {
                mExcelView.setCellValue(mRow, mCol++, dateArrival.ToString());
                mExcelView.setCellValue(mRow, mCol++, dateDepart.ToString());
                mExcelView.setCellValue(mRow, mCol++, (dateDepart - dateArrival).Days.ToString());
            }
            else
            {
                mExcelView.setCellValue(mRow, mCol++, "");
                mExcelView.setCellValue(mRow, mCol++, "");
                mExcelView.setCellValue(mRow, mCol++, "");
            }

            mExcelView.setCellValue(mRow, mCol++, guest);
            mExcelView.setCellValue(mRow, mCol++, account);

            // Room Name and Room Description are written only when the header reserved columns for
            // them.
            if(isCustomReport())
            {
                mExcelView.setCellValue(mRow, mCol++, rmName);
                mExcelView.setCellValue(mRow, mCol++, rmDesc);
            }

            // The amounts are written as text produced by ToString, in the order Charges,
            // Expenses, Payments, Tax %, Tax.
            mExcelView.setCellValue(mRow, mCol++, charges.ToString());
            mExcelView.setCellValue(mRow, mCol++, expenses.ToString());
            mExcelView.setCellValue(mRow, mCol++, payments.ToString());
            mExcelView.setCellValue(mRow, mCol++, taxPerc.ToString());
            // Writing the last cell also moves mRow down, so the next row or the totals line goes
            // directly below.
            mExcelView.setCellValue(mRow++, mCol++, taxAmount.ToString());
        }
    }
}
