/*
 * Builds a cash flow forecast spreadsheet for a date range and returns it as a ReportModel.
 * CashFlowForecastReport fixes the range, creates the ClosedXML wrapper and resets a row and
 * column cursor kept in fields. It then awaits printCashFlowForecastReport, which writes a title
 * row and four sections in sequence, each moving the shared row cursor forward. The first three
 * sections run SQL batches over reservations and transactions, write one line per result row that
 * passes a balance check, and put a SUM total under the last column. The fourth section lists
 * company account balances, and a final cell adds up the four section totals before the workbook
 * goes to Converter.ConvertFromExcel.
 */
namespace TorteBex.Revenue
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Threading.Tasks;
    using global::ClosedXML.Excel;
    using DatabaseHandlers;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;
    using BelraBex;
    using ReportConverter;
    using static BelraBex.DBUtils;
    using ClosedXML = TorteBex.ClosedXML;

    /// <summary>
    /// Keeps the workbook and its write cursor in fields shared by the entry point and the writer,
    /// so the writer must only run after CashFlowForecastReport has set them up.
    /// </summary>
    public class CashFlowForecast
    {
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based cell cursor used by every write; the writer moves it step by step instead of
        /// computing absolute positions, so the order of writes decides the layout.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Inclusive report range: mStart is midnight of the first day and mEnd is the last second
        /// of the final day.
        /// </summary>
        private DateTime mStart;
        private DateTime mEnd;

        /// <summary>
        /// Normalises the range, resets the workbook and the cursor, fills the sheet, and converts
        /// it. Each call starts again at row 1, column 1.
        /// </summary>
        public async Task<ReportModel> CashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStart = pStartDate.Date;
            // Moves the end to 23:59:59 of its day, so the whole final day falls inside the range
            // handed to the converter.
            mEnd = pEndDate.Date.AddDays(1).AddSeconds(-1);

            var description = new List<string>();
            var header = "Cash Flow Forecast";

            description.Add("Cash Flow Forecast");

            mExcelView = new ClosedXML("Cash Flow Forecast");
            mCol = 1;
            mRow = 1;

            await printCashFlowForecastReport();

            // The converter receives the same normalised start and end that were used for the
            // title row and the queries.
            return Converter.ConvertFromExcel(mExcelView, header, description, mStart, mEnd);
        }

        /// <summary>
        /// Writes the title and then the four sections. Every section uses the same eleven-column
        /// layout, so the section totals all sit in the same column and can be added up at the end.
        /// </summary>
        private async Task printCashFlowForecastReport()
        {
            mExcelView.setRowFontSize(mRow, 11);

            // Picks the shortest title form: "dd - dd MMM yyyy" within one month, "dd MMM - dd MMM
            // yyyy" within one year, and full dates on both sides otherwise.
            if (mStart.Year == mEnd.Year)
            {
                if (mStart.Month == mEnd.Month)
                {
                    mExcelView.setCellValue(mRow, mCol, 
                        $"{mStart.ToString("dd")} - {mEnd.ToString("dd")} {mStart.ToString("MMM")} {mStart.ToString("yyyy")}");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol,
                        $"{mStart.ToString("dd")} {mStart.ToString("MMM")} - {mEnd.ToString("dd")} {mEnd.ToString("MMM")} {mStart.ToString("yyyy")}");
                }
            }
            else
            {
                mExcelView.setCellValue(mRow, mCol,
                        $"{mStart.ToString("dd")} {mStart.ToString("MMM")} {mStart.ToString("yyyy")} - {mEnd.ToString("dd")} {mEnd.ToString("MMM")} {mEnd.ToString("yyyy")}");
            }

            try
            {
                // Set up the parameters
                var parms = new List<DBParam>();

                // These three parameters are reused by every section's query; the fourth section
                // appends to this same list.
                parms.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = mStart.Date });
                // mEnd.Date drops the 23:59:59 set earlier, so this value is the end day at
                // midnight, and DateDepart is compared against it.
                parms.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = mEnd.Date });
                parms.Add(new DBParam { Name = "@CurrentDate", DBType = DbType.DateTime, Value = Methods.GetCurrentDate() });

                // endingRow holds the first data row of the current section, which is where that
                // section's SUM range starts. totals gathers each section's total row for the
                // grand total.
                var endingRow = 0;
                var totalsColumn = 0;
                var totals = new List<int>();

                // i picks the section: 0 is confirmation deposits, 1 is outstanding bills, 2 is
                // old outstanding debt, and 3 is company debtors. The headers, the SQL and the
                // last column all change with i.
                for (var i = 0; i < 4; i++)
                {
                    // Leaves a blank row above each section title.
                    mRow++; mRow++;
                    mCol = 1;

                    mExcelView.setRowFontSize(mRow, 11);
                    mExcelView.setRowFontUnderline(mRow);

                    if (i == 0)
                        mExcelView.setCellValue(mRow, mCol, "Monies receivable from confirmation deposits");

                    if (i == 1)
                        mExcelView.setCellValue(mRow, mCol, "Monies receivable from settling of outstanding bill");

                    if (i == 2)
                        mExcelView.setCellValue(mRow, mCol, "Monies receivable from old outstanding debt");

                    if (i == 3)
                        mExcelView.setCellValue(mRow, mCol, "Company Debtors Balance");

                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    // Merges the title across the first four columns so the long label does not
                    // set the width of the Folio column.
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);

                    mRow++; mRow++;

                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setRowFontSize(mRow, 11);
                    // Marks this row as a column-header row in the wrapper.
                    mExcelView.addRowToColumnHeadersRange(mRow);

                    // Column layout: 1 Folio, 2 Invoice, 3 to 5 dates, 6 Company, 7 Guest, 8 No
                    // Show, 9 Accommodation or Sales, 10 Payments received, 11 the section's
                    // amount. Widths and formats apply to whole columns and are set again in every
                    // section with the same values.
                    mExcelView.setColWidth(mCol, 13);
                    mExcelView.setCellValue(mRow, mCol++, "Folio");

                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setCellValue(mRow, mCol++, "Invoice");

                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Booking");

                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Arrival");

                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Departure");

                    mExcelView.setColWidth(mCol, 50);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Company");

                    mExcelView.setColWidth(mCol, 50);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Guest");

                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setCellValue(mRow, mCol++, "No Show");
                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                    if (i == 0)
                        mExcelView.setCellValue(mRow, mCol++, "Accomodation");
                    else
                        mExcelView.setCellValue(mRow, mCol++, "Sales");

                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellWrapText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol++, "Payments received");

                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    // Column 11 holds each section's per-row amount and its total; the fourth
                    // section and the grand total also write there.
                    totalsColumn = mCol;

                    if (i == 0)
                    {
                        mExcelView.setColWidth(mCol, 16);
                        mExcelView.setCellValue(mRow, mCol++, "Deposit due");
                    }
                    else if (i == 1)
                    {
                        mExcelView.setColWidth(mCol, 16);
                        mExcelView.setCellValue(mRow, mCol++, "Balance after deposit");
                    }
                    else
                    {
                        mExcelView.setColWidth(mCol, 16);
                        mExcelView.setCellValue(mRow, mCol++, "Balance");
                    }

                    // The cursor now points at the first data row under the header.
                    mRow++;

                    // For sections 0 and 1 the payer is matched by account when the row has one,
                    // or else by contact. Section 2 joins SdTransactions directly and matches by
                    // contact only in the selected sums.
                    string xJoin = i != 2 ? " OR (tmp.AccountID IS NOT NULL AND SdTransactions.AccountID = tmp.AccountID)" : "";

                    var query = "";

                    // Sections 0 and 1 first collect matching transactions into #Temp. For section
                    // 0 these have no payment type and a product of type-type 0, and the
                    // reservation's payer has paid nothing but has a non-zero type-0 charge. For
                    // section 1 these are payments, and the payer's non-type-2 total is not zero.
                    // Both keep only active, non-conference reservations inside the range and
                    // outside statuses 5, 3 and 4.
                    if (i != 2)
                    {
                        query =
                            "CREATE TABLE #Temp(ReservationID INT,AccountID INT,ContactID INT,PaymentTypeID INT,Amount MONEY)" +
                            " INSERT INTO #Temp SELECT R.ReservationID,ST.AccountID,ST.ContactID,ST.PaymentTypeID,ISNULL(ST.Amount, 0) FROM SdReservations R WITH (NOLOCK) INNER JOIN SdTransactions ST WITH (NOLOCK) ON R.ReservationID = ST.ReservationID WHERE R.DateArrival >= @StartDate AND R.DateDepart <= @EndDate AND ST.PaymentTypeID IS" +
                            (i == 0 ? "" : " NOT") +
                            " NULL AND R.ReservationStatusID <> " + 5 + " AND R.ReservationStatusID <> " + 3 + " AND R.ReservationStatusID <> " + 4 +
                            " AND R.IsConference = " + DatabaseHandler.SQLBoolean(false) +
                            " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                            " AND ST.Cancel_TransactionId IS NULL AND" +
                            (i != 0 ? " (ST.ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE GarletorProductTypes.ProductTypeType <> " + 2 + ")) OR ST.ProductID IS NULL)" :
                                      " ST.ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeType = 0))") +
                            (i == 0 ? " AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SdTransactions.ContactID = ST.ContactID AND SdTransactions.AccountID IS NULL AND ST.AccountID IS NULL) OR ( ST.AccountID IS NOT NULL AND SdTransactions.AccountID = ST.AccountID))) = 0 AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.ProductID in (SELECT ProductID FROM GarletorProducts WITH (NOLOCK)WHERE ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE ProductTypeType = 0)) AND Cancel_TransactionId IS NULL AND((SdTransactions.ContactID = ST.ContactID AND SdTransactions.AccountID is null AND ST.AccountID is null) OR(ST.AccountID IS NOT NULL AND SdTransactions.AccountID = ST.AccountID))) <> 0"
                                : " AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) " +
                                  "\tWHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL " +
                                "AND(SdTransactions.ProductID IN(SELECT ProductID FROM GarletorProducts WITH(NOLOCK) WHERE GarletorProducts.ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE GarletorProductTypes.ProductTypeType <> " + 2 + 
                            ")) OR SdTransactions.ProductID IS NULL) AND ((SdTransactions.ContactID = ST.ContactID AND SdTransactions.AccountID IS NULL AND ST.AccountID IS NULL) OR ( ST.AccountID IS NOT NULL AND SdTransactions.AccountID = ST.AccountID))) <> 0") +
                            " GROUP BY R.ReservationID,ST.AccountID,ST.ContactID,ST.Amount,ST.PaymentTypeID ORDER BY R.ReservationID";

                        // Clearing ContactID on account rows makes the later GROUP BY on AccountID
                        // and ContactID give one line per reservation and account instead of one
                        // per contact. It also leaves Guest empty on those lines.
                        query += " UPDATE #Temp SET ContactID = NULL WHERE AccountID IS NOT NULL";
                    }

                    // Result columns by index: 0 reservation, 1 first uncancelled invoice, 2 to 4
                    // dates, 5 company, 6 guest, 7 type-0 charges (section 0) or non-payment
                    // charges, 8 payer balance, 9 allocated invoice amount, 10 and 11 deposit
                    // amount and percentage, 12 NoShow. Column 13 holds payments and is present
                    // only when i is not 0. Section 2 instead selects departed reservations with
                    // status 3 or 4.
                    query += " SELECT R.ReservationID" +
                        $",(SELECT TOP 1 invoiceid FROM SxInvoiceTransaction WITH (NOLOCK) WHERE TransactionID IN (SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID) AND IsCancelled = {DatabaseHandler.SQLBoolean(false)}) AS 'InvoiceID'" +
                        ",R.DateCreated" +
                        ",R.DateArrival" +
                        ",R.DateDepart" +
                        $",(SELECT Name FROM {GarletorCache.GetSharedTableName("SdAccounts")} WITH (NOLOCK) WHERE {GarletorCache.GetSharedTableName("SdAccounts")}.AccountID = tmp.AccountID) AS 'Company Name'" +
                        $",(SELECT Firstname + ' ' + Lastname FROM {GarletorCache.GetSharedTableName("SdContacts")} C WITH (NOLOCK) WHERE C.ContactID = tmp.ContactID) AS 'Guest'" +
                        (i == 0 ? ",(SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.ProductID in (SELECT ProductID FROM GarletorProducts WITH (NOLOCK)WHERE ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE ProductTypeType = 0)) AND Cancel_TransactionId IS NULL AND((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL)" + xJoin + ")) AS 'Accommadation'"
                            : ",(SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND(SdTransactions.ProductID in (SELECT ProductID FROM GarletorProducts WITH(NOLOCK) WHERE ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE ProductTypeType <> " + 2 + ")) OR SdTransactions.ProductID IS NULL) AND SdTransactions.PaymentTypeID IS NULL AND Cancel_TransactionId IS NULL AND((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL)" + xJoin + ")) AS 'Charges'") +
                        ",(SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID" +
                        " AND SdTransactions.Cancel_TransactionId IS NULL" +
                        " AND ((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL)" + xJoin + "))" +
                        " AS 'Balance'" +
                        ",(SELECT SUM(SXT.Amount) FROM SxInvoiceTransaction SXT WITH (NOLOCK) WHERE SXT.InvoiceID IN (SELECT SX.InvoiceID FROM SxInvoiceTransaction SX WITH (NOLOCK) WHERE SX.TransactionID IN (SELECT TransactionID FROM SdTransactions S WITH (NOLOCK) WHERE S.ReservationID = R.ReservationID) AND SX.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " GROUP BY SX.InvoiceID)" +
" AND IsAllocated = " + DatabaseHandler.SQLBoolean(true) + ") AS 'Allocated',DepositAmount,DepositPercentage,NoShow" +
                        (i == 0
                                ? ""
                                : ",(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL)" +
                                  xJoin + ")) AS 'Payments'") +
                        " FROM SdReservations R WITH (NOLOCK) INNER JOIN " + (i != 2 ? "#Temp" : "SdTransactions") + " tmp WITH (NOLOCK) ON R.ReservationID = tmp.ReservationID" +
                        (i >= 2 ? " WHERE R.DateDepart <= @CurrentDate AND (R.ReservationStatusID = " + 3 + " OR R.ReservationStatusID = " + 4 +
                                  ") AND R.IsConference = " + DatabaseHandler.SQLBoolean(false) :
                                    " WHERE R.DateArrival >= @StartDate AND R.DateDepart <= @EndDate AND tmp.PaymentTypeID IS" +
                                    (i == 0 ? "" : " NOT") +
                                    " NULL AND R.ReservationStatusID <> " + 5 + " AND R.ReservationStatusID <> " + 3 + " AND R.ReservationStatusID <> " + 4 +
                                    " AND R.IsConference = " + DatabaseHandler.SQLBoolean(false)) +
                        " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                        (i == 0 ? " AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL) OR ( tmp.AccountID IS NOT NULL AND SdTransactions.AccountID = tmp.AccountID))) = 0 AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.ProductID in (SELECT ProductID FROM GarletorProducts WITH (NOLOCK)WHERE ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE ProductTypeType = 0)) AND Cancel_TransactionId IS NULL AND((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID is null AND tmp.AccountID is null)" + xJoin + ")) <> 0"
                            : i == 1 ? " AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) " +
                                         "\tWHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL " +
                                       "AND(SdTransactions.ProductID IN(SELECT ProductID FROM GarletorProducts WITH(NOLOCK) WHERE GarletorProducts.ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE GarletorProductTypes.ProductTypeType <> " + 2 + ")) OR SdTransactions.ProductID IS NULL) AND ((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL) OR ( tmp.AccountID IS NOT NULL AND SdTransactions.AccountID = tmp.AccountID))) <> 0" : "");


                    // Section 2 groups each reservation by transaction account and contact, and
                    // its HAVING keeps groups whose non-type-2 total for that payer, or for
                    // transactions with neither account nor contact, is not zero.
                    query += i == 2 ?
                              " GROUP BY R.ReservationID,R.DateCreated,R.DateArrival,R.DateDepart,tmp.AccountID,R.ContactID,tmp.ContactID,R.IsConference,R.DepositAmount,DepositPercentage,NoShow" +
                            " HAVING (SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID" +
                            " AND(SdTransactions.ProductID in (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE ProductTypeID in" +
                            " (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE ProductTypeType <> " + 2 +
                            ")) OR SdTransactions.ProductID IS NULL) AND Cancel_TransactionId IS NULL AND " +
             "((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID is null AND tmp.AccountID is null)" +
            " OR (tmp.AccountID IS NOT NULL AND SdTransactions.AccountID = tmp.AccountID)" +
            " OR (SdTransactions.AccountID IS NULL AND SdTransactions.ContactID IS NULL))) <> 0" +
                               " ORDER BY R.ReservationID" :
                              " GROUP BY R.ReservationID,R.DateCreated,R.DateArrival,R.DateDepart,R.DepositAmount,DepositPercentage,NoShow,R.IsConference,tmp.AccountID,tmp.ContactID ORDER BY R.ReservationID";

                    // Drops #Temp at the end of the same batch that creates it, because the next
                    // section's batch creates a table with that name again.
                    if (i != 2) query += " Begin\tDrop Table #Temp End";

                    // Only sections 0 to 2 run the assembled query; section 3 replaces it with its
                    // own query below.
                    if (i < 3)
                    {
                        var ds = await HelperClass.GetDataSet2(query, parms);
                        var dt = HelperClass.GetDataSetTable(ds);

                        endingRow = mRow;

                        for (var r = 0; r < dt.Rows.Count; r++)
                        {
                            var dr = dt.Rows[r];

                            // Skips rows whose balance is zero, or whose balance plus allocated
                            // amount is zero. For example, a balance of 200 with -200 allocated
                            // adds up to 0, so that row is not written.
                            if (!GarletorCache.IsZero(SQLObjectGetDecimal(dr[8])) && (SQLObjectGetDecimal(dr[9]) + SQLObjectGetDecimal(dr[8])) != 0)
                            {
                                mExcelView.setRowFontSize(mRow, 11);

                                mCol = 1;
                                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetId(dr[0])); // Folio
                                var inv = SQLObjectGetId(dr[1]);
                                mExcelView.setCellValue(mRow, mCol++, inv > 0 ? inv.ToString() : ""); // Invoice
                                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDateTime(dr[2])); // Booking
                                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDateTime(dr[3])); // Arrival
                                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDateTime(dr[4])); // Departure
                                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(dr[5])); // Company
                                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(dr[6])); // Guest
                                mExcelView.setCellValue(mRow, mCol++, SQLGetObjectBoolean(dr[12]) ? "Yes" : "No"); // No Show
                                // Amounts are written as strings formatted with "0.00", on top of
                                // the currency format set on the column.
                                mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(dr[7]).ToString("0.00")); // Accomm/Sales

                                // Section 0's query has no column 13, so it writes a fixed 0.00
                                // here rather than reading dr[13].
                                mExcelView.setCellValue(mRow, mCol++, i == 0 ? "0.00" : SQLObjectGetDecimal(dr[13]).ToString("0.00")); // Payments - #13
                                if (i == 0)
                                {
                                    // Deposit due is the fixed DepositAmount when it is positive;
                                    // otherwise it is the percentage of the accommodation charge.
                                    // For example, 1200 at 25 percent gives 300.00.
                                    var dbDep = SQLObjectGetDecimal(dr[10]);
                                    var dban = SQLObjectGetDecimal(dr[11]);

                                    if (dbDep > 0)
                                        mExcelView.setCellValue(mRow, mCol++, dbDep.ToString("0.00"));
                                    else
                                        mExcelView.setCellValue(mRow, mCol++, (SQLObjectGetDecimal(dr[7]) * dban / new decimal(100)).ToString("0.00"));
                                }
                                else if (i == 2)
                                {
                                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(dr[8]).ToString("0.00")); // Balance
                                }
                                else
                                {
                                    // mCol is 11 here, so the formula adds columns 9 and 10 (Sales
                                    // plus Payments received) on the same row. That sum is the
                                    // balance after deposit.
                                    mExcelView.setCellSumFormula(mRow, mCol, mRow, mCol - 2, mRow, mCol - 1);
                                }


                                mRow++;
                            }
                        }

                        // Leaves one empty row between the data and the total.
                        mRow++;

                        mExcelView.setBorders(mRow, totalsColumn, mRow, totalsColumn, Color.Black, ClosedXML.BorderSide.Bottom);
                        mExcelView.setBordersThin(mRow, totalsColumn, mRow, totalsColumn, Color.Black, ClosedXML.BorderSide.Top);
                        mExcelView.setCellFontBold(mRow, totalsColumn);
                        mExcelView.setRowFontSize(mRow, 11);
                        // Sums column 11 from the section's first data row down to the last one,
                        // two rows above the total. With data in rows 10 to 14, the total goes in
                        // row 16 and covers 10 to 14. With no rows, the range only covers the
                        // header and an empty row.
                        mExcelView.setCellSumFormula(mRow, totalsColumn, endingRow, totalsColumn, mRow - 2, totalsColumn);

                        // Records where this section's total sits so the grand total can refer to
                        // it.
                        totals.Add(mRow);
                    }

                    if (i == 3)
                    {
                        // Shared filter for the fourth section: uncancelled transactions of
                        // account A effective by the current date, either with no reservation or
                        // tied to an active reservation that departed by the current date.
                        var join = "WITH (NOLOCK) WHERE T.Cancel_TransactionID IS NULL and DateEffective <= @CurrentDate and T.AccountID = A.AccountID AND (((SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = T.ReservationID) = 1 AND (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = T.ReservationID) <= @CurrentDate) OR T.ReservationID IS NULL)";

                        // Lists each shared account with a non-zero balance, by name. The invoice
                        // column joins up to ten of the highest uncancelled invoice IDs with FOR
                        // XML PATH, and substring from position 4 removes the leading " , "
                        // separator.
                        query = "SELECT A.Name AS 'Company Name'" + 
                                ",substring((Select ' , ' + cast(ST1.InvoiceID as varchar(50))  AS[text()] " +
                                "From SxInvoiceTransaction ST1 WITH (NOLOCK) Where ST1.InvoiceID is not null " +
                                "AND ST1.InvoiceID in (Select Top 10 InvoiceID From SxInvoiceTransaction SIT WITH (NOLOCK) Where InvoiceID is not null AND SIT.TransactionID " +
                                "in (select T.TransactionID from SdTransactions T " + join + ") AND SIT.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                                " ORDER BY SIT.InvoiceID DESC) GROUP BY ST1.InvoiceID ORDER BY ST1.InvoiceID For XML PATH ('')), 4, 1000) [InvoiceID]" + 
                                ",(select ISNULL(SUM(T.Amount),0) from SdTransactions T " + join + ") AS 'Balance'" +
                                "FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) group by A.AccountID, A.Name HAVING (select SUM(T.Amount) from SdTransactions T " + join + ")  <> 0 ORDER BY A.Name";

                        parms.Add(new DBParam { Name = "@CurrentDate", DBType = DbType.DateTime, Value = Methods.GetCurrentDate() });

                        var ds = await HelperClass.GetDataSet2(query, parms);
                        var dt = HelperClass.GetDataSetTable(ds);

                        endingRow = mRow;

                        // Result columns: 0 company name, 1 invoice list, 2 balance.
                        foreach (DataRow dr in dt.Rows)
                        {           
                            if (!GarletorCache.IsZero(SQLObjectGetDecimal(dr[2])))
                            {
                                mExcelView.setRowFontSize(mRow, 11);

                                // Text format keeps the comma-separated invoice list as written in
                                // the Invoice column; the company name goes in column 6 under the
                                // Company header.
                                mExcelView.setCellFormatText(mRow, 2); // Invoice ID
                                mExcelView.setCellValue(mRow, 2, SQLObjectGetString(dr[1]));
                                mExcelView.setCellValue(mRow, 6, SQLObjectGetString(dr[0])); // Company
                                mExcelView.setCellValue(mRow, totalsColumn, SQLObjectGetDecimal(dr[2]).ToString("0.00"));
                                mRow++;
                            }
                        }

                        mRow++;

                        mExcelView.setBorders(mRow, totalsColumn, mRow, totalsColumn, Color.Black, ClosedXML.BorderSide.Bottom);
                        mExcelView.setBordersThin(mRow, totalsColumn, mRow, totalsColumn, Color.Black, ClosedXML.BorderSide.Top);
                        mExcelView.setCellFontBold(mRow, totalsColumn);
                        mExcelView.setRowFontSize(mRow, 11);
                        // Same SUM layout as the other sections: first data row to two rows above
                        // the total.
                        mExcelView.setCellSumFormula(mRow, totalsColumn, endingRow, totalsColumn, mRow - 2, totalsColumn);

                        // After this call, totals holds four rows, one for each section.
                        totals.Add(mRow);

                        mRow++; mRow++;

                        // Builds a formula like "=SUM( K16 , K30 , ... )" from the recorded total
                        // rows in column 11, with getCellName supplying each cell reference.
                        var joinParams = "=SUM( ";

                        for (var j = 0; j < totals.Count; j++)
                        {
                            if (j > 0) joinParams += " , ";
                            joinParams += mExcelView.getCellName(totals[j], totalsColumn);
                        }

                        joinParams += " )";

                        mExcelView.setBorders(mRow, totalsColumn, mRow, totalsColumn, Color.Black, ClosedXML.BorderSide.Bottom);
                        mExcelView.setBordersThin(mRow, totalsColumn, mRow, totalsColumn, Color.Black, ClosedXML.BorderSide.Top);
                        mExcelView.setRowFontSize(mRow, totalsColumn);
                        mExcelView.setCellFontBold(mRow, totalsColumn);
                        // The grand total sits two rows below the last section total.
                        mExcelView.setCellSumFormula1(mRow, totalsColumn, joinParams);
                    }
                }
            }
            catch (Exception xEx)
            {
                // Wraps any query or workbook failure in one exception and keeps the cause as its
                // inner exception.
                throw new Exception("Could not run report", xEx);
            }
        }
    }
}
