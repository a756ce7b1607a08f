/*
 * Builds a multi-sheet Excel report of point-of-sale transactions in a date range, split into
 * postings to reservations, postings to accounts and casual sales. The constructor stores the
 * parameters and blocks until generateReport has run. generateReport creates the workbook and, for
 * each enabled section, calls setSheet to start a sheet, getTransactions to run one SQL query with
 * that section's filter, and printTransactions to write the rows. All writing goes through the
 * shared mExcelView and the mRow/mCol cursor, so steps run strictly in sequence. GetViewer and
 * GetBytes read the finished workbook afterwards.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
//PROJECT TorteBex

namespace TorteBex.Transactions
{
    public class POSPostings
    {
        /// <summary>
        /// Workbook that every sheet, header, data row and total is written into; created in
        /// generateReport, so it is only set once the constructor has returned.
        /// </summary>
        private ClosedXML mExcelView;
        private string mReportName = "POS Postings";
        /// <summary>
        /// False until the first section is printed: the first section renames the workbook's
        /// starting sheet and later sections add new sheets.
        /// </summary>
        private bool mFirstPageAdded;
        /// <summary>
        /// Write cursor shared by setSheet, printColHeaders and printRegion; each method advances
        /// it, so the next one continues from where the previous left off.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        /// <summary>
        /// The constructor casts its int argument straight to this enum, so callers pass 0 for
        /// None, 1 for Product and 2 for Category.
        /// </summary>
        private enum SummariseByEnum
        {
            None = 0,
            Product,
            Category
        }

        /// <summary>
        /// Report options fixed by the constructor and read by every step that follows.
        /// </summary>
        private struct ReportParams
        {
            public DateTime StartDate;
            public DateTime EndDate;

            public bool PrintReservations;
            public bool PrintAccounts;
            public bool PrintCasualSales;

            public SummariseByEnum SummariseBy;

            public bool PrintHeader;
        }

        /// <summary>
        /// One transaction row as read by getTransactions. summariseTransactions reuses it for
        /// grouped rows, which carry one ID/name pair plus summed Qty and amounts.
        /// </summary>
        private struct TranItem
        {
            public int ProductID;
            public string ProdName;
            public int ProductTypeID;
            public string ProdTypeName;

            public int PaymentTypeID;
            public string PaymentTypeName;
            
            public int ExpenseTypeID;
            public string ExpenseTypeName;

            public int LevyID;
            public string LevyName;

            public string TranComments;
            public int Qty;
            /// <summary>
            /// Derived in getTransactions as InclTax minus Tax, not read from the database.
            /// </summary>
            public decimal ExclTax;
            public decimal Tax;
            public decimal InclTax;

            public int ReservationID;
            public string RoomName;

            public string AccountName;
            public string ContactName;

            public string UserName;
            public string TableName;

            public string TerminalName;
            public DateTime DateTranCreated;
            public DateTime DateTableClosed;
        }
        
        /// <summary>
        /// Set once in the constructor; the start date has its time removed and the end date is
        /// passed through ToEndOfDay.
        /// </summary>
        ReportParams mReportParams;

        public POSPostings(DateTime pStartDate, DateTime pEndDate, int pSummariseBy,
                           bool pPrintReservations, bool pPrintAccounts, bool pPrintCasualSales,
                           bool pPrintHeader = true)
        {
            mReportParams = new ReportParams
            {
                StartDate = pStartDate.Date,
                EndDate = pEndDate.ToEndOfDay(),
                PrintReservations = pPrintReservations,
                PrintAccounts = pPrintAccounts,
                PrintCasualSales = pPrintCasualSales,
                SummariseBy = (SummariseByEnum) pSummariseBy,
                PrintHeader = pPrintHeader
            };
            // Wait blocks the constructor until every sheet is written, so GetViewer and GetBytes
            // see a complete workbook; an exception inside generateReport reaches the caller
            // wrapped in an AggregateException.
            generateReport().Wait();
        }

        /// <summary>
        /// Shared by setSheet (which prints the lines on each sheet) and GetViewer (which passes
        /// them to the converter), so both show the same text.
        /// </summary>
        private void getHeaderAndDescription(out List<string> subHeadings, out List<string> description)
        {
            subHeadings = new List<string>();
            description = new List<string>();
            subHeadings.Add($"Generated for {mReportParams.StartDate:dd/MM/yyyy} to {mReportParams.EndDate:dd/MM/yyyy}");

            description.Add("This report displays all transactions posted to Reservations, Accounts and can include any Casual Sales (for an external system) for the user defined period.");
            description.Add("It can also be summarised by None, Product or Category.");
        }

        private async System.Threading.Tasks.Task generateReport()
        {
            // Sections are printed in a fixed order (reservations, accounts, casual sales), and
            // that order decides the sheet order. With all three flags off, the workbook holds no
            // data.
            mExcelView = new ClosedXML(mReportName);
            if (mReportParams.PrintReservations)
            {
                await printPostedToReservations();
            }

            if (mReportParams.PrintAccounts)
            {
                await printPostedToAccounts();
            }

            if (mReportParams.PrintCasualSales)
            {
                await printPostedCasualSales();
            }
        }

        private async System.Threading.Tasks.Task printPostedToReservations()
        {
            setSheet("Posted to Reservations");
            // The filter is appended after the WHERE clause in getTransactions, so it must begin
            // with AND. It keeps rows with a reservation that came through a receipt or tab, plus
            // rows whose tab carries an external reservation.
            string filterStr = "AND ((T.ReservationID IS NOT NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                               "OR (T.POSTabID IS NOT NULL AND T.POSTabID IN " +
                               "(SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalReservationID IS NOT NULL)))";
            printTransactions(await getTransactions(filterStr));
        }

        private async System.Threading.Tasks.Task printPostedToAccounts()
        {
            setSheet("Posted to Accounts");
            // Keeps account rows that have no reservation and came through a receipt or tab, plus
            // rows whose tab has an external account but no external reservation. This keeps them
            // out of the reservations sheet.
            string filterStr = "AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                               "OR (T.POSTabID IS NOT NULL AND T.POSTabID IN " +
                               "(SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))";
            printTransactions(await getTransactions(filterStr));
        }
        
        private async System.Threading.Tasks.Task printPostedCasualSales()
        {
            setSheet("Posted Casual Sales");
            // Casual sales are cash sales either from a tab with one of the two posted flags set
            // and no receipt, or from a receipt with no tab. They must have no reservation or
            // account. When T.POSTabID is NULL, the two scalar subqueries return NULL and
            // receipt-only rows still pass. SQLBoolean supplies the literal for true.
            string filterStr = $"AND (T.IsCashSale={DatabaseHandler.SQLBoolean(true)} " + 
                               $"AND ( (T.POSReceipt IS NULL AND (T.PosTabID IS NOT NULL AND (T.IsPostedToSocket={DatabaseHandler.SQLBoolean(true)} OR T.IsPostedToNightsBridge={DatabaseHandler.SQLBoolean(true)}))) OR (T.PosTabID IS NULL AND T.POSReceipt IS NOT NULL))" +
                               " AND (T.ReservationID IS NULL AND T.AccountID IS NULL) " +
                               "AND ((SELECT P.ExternalReservationID FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID = T.POSTabID) IS NULL) " +
                               "AND ((SELECT P.ExternalAccountID FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID = T.POSTabID) IS NULL))";
            printTransactions(await getTransactions(filterStr));
        }

        /// <summary>
        /// Starts a new sheet section: picks or creates the sheet, resets the cursor to row 1,
        /// optionally writes the header block, then the column headers.
        /// </summary>
        private void setSheet(string pSheetName)
        {
            if (mFirstPageAdded)
            {
                mExcelView.addSheet(pSheetName);
            }
            else
            {
                mFirstPageAdded = true;
                mExcelView.setActiveSheetName(pSheetName);
            }

            mCol = 1;
            mRow = 1;

            // With the header on, the rows are laid out as follows: venue name in row 1, period in
            // row 2, generation time in row 3; a blank row 4; description in rows 5 and 6; two
            // blank rows. The column headers therefore land on row 9 and data starts on row 10.
            // With it off, the column headers are on row 1.
            if (mReportParams.PrintHeader)
            {
                getHeaderAndDescription(out var subHeadings, out var description);
                mExcelView.setCellValue(mRow++, mCol, BelraBex.GarletorCache.ActiveVenue.Name);

                foreach (var subHeading in subHeadings)
                {
                    mExcelView.setCellValue(mRow++, mCol, subHeading);
                }

                mExcelView.setCellValue(mRow++, mCol, $"Report generated on the {Infrastructure.Common.Utilities.Methods.GetCurrentDate():dd/MM/yyyy HH:mm:ss}");

                // At this point mRow is one past the last title line, so this loop styles only the
                // venue, period and generation rows. It runs before the description is written, so
                // the description keeps the default font.
                for (int n = 1; n < mRow; n++)
                {
                    mExcelView.setRowFontBold(n);
                    mExcelView.setRowFontSize(n, 10);
                }

                // Leaves one blank row between the title lines and the description.
                mRow++;

                foreach (var desc in description)
                {
                    mExcelView.setCellValue(mRow++, mCol, desc);
                }

                mRow++;
                mRow++;
            }

            printColHeaders();
        }

        /// <summary>
        /// Formats whole columns by index and writes the header row at mRow. The column order here
        /// must match the cell order written by printRegion for the same SummariseBy value.
        /// </summary>
        public void printColHeaders()
        {
            mCol = 1;

            // Marks the header row as part of the column header range before its cells are
            // written.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            switch (mReportParams.SummariseBy)
            {
                // The detail layout has eleven columns: Created, Closed, Terminal, Folio, Room
                // Name, Account Name, Product, Qty, Amount, User and Table Number. Unlisted enum
                // values also use it.
                case SummariseByEnum.None:
                default:
                    //Date/Time
                    mExcelView.setColWidth(mCol, 13);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
                    mExcelView.setCellValue(mRow, mCol++, "Created");

                    //Closed
                    mExcelView.setColWidth(mCol, 13);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
                    mExcelView.setCellValue(mRow, mCol++, "Closed");

                    //Terminal
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Terminal");

                    //Reservation
                    mExcelView.setColWidth(mCol, 13);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Folio");

                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Room Name");

                    //Account
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Account Name");

                    //Product
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Product");

                    mExcelView.setColWidth(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, "Qty");

                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Amount");

                    //User
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "User");

                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Table Number");
                    break;

                // Both summary modes share a five-column layout. The first column is left without
                // a title because it holds a product, category, levy, payment or expense name
                // depending on the row.
                case SummariseByEnum.Product:
                case SummariseByEnum.Category:
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "");

                    mExcelView.setColWidth(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, "Qty");

                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Excl. Tax");

                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax");

                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    // mCol is not advanced after the last column; the next caller resets it
                    // anyway.
                    mExcelView.setCellValue(mRow, mCol, "Amount");
                    break;
            }

            // Moves the cursor below the header row so that printRegion writes data underneath it.
            mRow++;
        }

        /// <summary>
        /// Runs one query for a section and maps each row into a TranItem by column ordinal. The
        /// reads below depend on the exact position of every SELECT column, so adding or moving a
        /// column means renumbering them. It returns an empty list, never null, when nothing
        /// matches.
        /// </summary>
        private async System.Threading.Tasks.Task<List<TranItem>> getTransactions(string pFilterStr)
        {
            List<TranItem> items = new List<TranItem>();

            //Get the transactions as a raw list which must be post processed
            string SelectStatement = "SELECT T.ProductID, T.CategoryID, T.PaymentTypeID, T.ExpenseTypeID, T.LevyID, " +
                                     "(SELECT Name FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductID=T.ProductID) AS ProductName, "+
                                     "(SELECT Name FROM GarletorSalesProductTypes PT WITH (NOLOCK) WHERE PT.SalesProductTypeID=T.CategoryID) AS ProductTypeName, "+
                                     "(SELECT Name FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID=T.PaymentTypeID) AS PaymentTypeName, " +
                                     "(SELECT Name FROM GarletorExpenseTypes P WITH (NOLOCK) WHERE P.ExpenseTypeID=T.ExpenseTypeID) AS ExpenseTypeName, " +
                                     "(SELECT Name FROM GarletorLevies P WITH (NOLOCK) WHERE P.LevyID=T.LevyID) AS LevyName, " +
                                     "T.Comments, T.Quantity, T.Amount, T.Tax1, " +
                                     "ISNULL(T.ReservationID,(SELECT P.ExternalReservationID FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID = T.POSTabID)) AS ReservationID, " +
                                     "(SELECT (ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')) FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductID = (SELECT R.ProductID FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=T.ReservationID)) AS RoomName, " +
                                     "(SELECT A.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID = T.AccountID) AS AccountName, " +
                                     "(SELECT ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName, '') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID = T.ContactID) AS ContactName, " +
                                     "(SELECT ISNULL(U.FirstName,'') + ' ' + ISNULL(U.LastName,'') FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = ISNULL(T.Originator_UserID, T.UserID)), " +
                                     "ISNULL((SELECT P.Name FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID = T.POSTabID),T.POSReceipt) AS TableName, T.POSTerminalIDs, " +
                                     "T.DateCreated, " +
                                     "ISNULL((SELECT P.Closed_Date FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID = T.POSTabID) ,T.DateCreated) AS DateClosed " +
                                     "FROM SdTransactions T WITH (NOLOCK) WHERE T.Cancel_TransactionID IS NULL AND T.DateCreated >= @StartDate AND T.DateCreated <= @EndDate";
            // The section filter lands after the date range condition, and ORDER BY follows it, so
            // rows arrive in creation order.
            SelectStatement += " " + pFilterStr;
            SelectStatement += $" ORDER BY T.DateCreated";

            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(SelectStatement);
                // The start is bound as a date only and the end as a full DateTime, which keeps
                // the whole final day in range.
                DB.AddParameter("@StartDate", DbType.Date, mReportParams.StartDate.Date);
                DB.AddParameter("@EndDate", DbType.DateTime, mReportParams.EndDate.ToEndOfDay());

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (SQLdta.HasRows)
                    {
                        items = new List<TranItem>();

                        while (await SQLdta.ReadAsync())
                        {
                            TranItem item = new TranItem();

                            item.ProductID = await DB.SQLGetId(SQLdta, 0);
                            item.ProductTypeID = await DB.SQLGetId(SQLdta, 1);
                            item.PaymentTypeID = await DB.SQLGetId(SQLdta, 2);
                            item.ExpenseTypeID = await DB.SQLGetId(SQLdta, 3);
                            item.LevyID = await DB.SQLGetId(SQLdta, 4);

                            item.ProdName = await DB.SQLGetString(SQLdta, 5);
                            item.ProdTypeName = await DB.SQLGetString(SQLdta, 6);
                            item.PaymentTypeName = await DB.SQLGetString(SQLdta, 7);
                            item.ExpenseTypeName = await DB.SQLGetString(SQLdta, 8);
                            item.LevyName = await DB.SQLGetString(SQLdta, 9);

                            item.TranComments = await DB.SQLGetString(SQLdta, 10);
                            // Unlike the other columns, Qty is read directly with GetInt16 rather
                            // than through a DB helper, so the Quantity column must be an
                            // Int16-compatible type.
                            item.Qty = SQLdta.GetInt16(11);
                            item.InclTax = await DB.SQLGetDecimal(SQLdta, 12);
                            item.Tax = await DB.SQLGetDecimal(SQLdta, 13);
                            // Amount is treated as tax-inclusive; for example, Amount 115 with
                            // Tax1 15 gives ExclTax 100.
                            item.ExclTax = item.InclTax - item.Tax;

                            item.ReservationID = await DB.SQLGetId(SQLdta, 14);
                            item.RoomName = await DB.SQLGetString(SQLdta, 15);

                            item.AccountName = await DB.SQLGetString(SQLdta, 16);
                            item.ContactName = await DB.SQLGetString(SQLdta, 17);

                            item.UserName = await DB.SQLGetString(SQLdta, 18);
                            item.TableName = await DB.SQLGetString(SQLdta, 19);

                            // Column 20 is T.POSTerminalIDs, read as text.
                            item.TerminalName = await DB.SQLGetString(SQLdta, 20);
                            item.DateTranCreated = await DB.SQLGetDateTime(SQLdta, 21);
                            item.DateTableClosed = await DB.SQLGetDateTime(SQLdta, 22);

                            items.Add(item);
                            // TranItem is a struct, so items.Add has already stored a copy; this
                            // reassignment does not affect the stored entry.
                            item = new TranItem();
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Splits a section into up to three regions, each with its own totals row: products and
        /// levies, then payments, then expenses. A row whose ProductID, LevyID, PaymentTypeID and
        /// ExpenseTypeID are all zero or less appears in none of them.
        /// </summary>
        private void printTransactions(List<TranItem> pItems)
        {
            if (pItems != null && pItems.Count > 0)
            {
                //Print the products first
                List<POSPostings.TranItem> productList = pItems.Where(T => { return T.ProductID > 0 || T.LevyID > 0; }).OrderBy(T => { return T.ProductID > 0; }).ToList();
                printRegion(productList);
                List<POSPostings.TranItem> paymentList = pItems.Where(T => { return T.PaymentTypeID > 0; }).ToList();
                printRegion(paymentList);
                List<POSPostings.TranItem> expenseList = pItems.Where(T => { return T.ExpenseTypeID > 0; }).ToList();
                printRegion(expenseList);
            }
        }

        /// <summary>
        /// Writes one region starting at mRow: the rows, already grouped when a summary mode is
        /// chosen, then a bold totals row. The cursor is left two rows below, giving a blank gap
        /// before the next region. An empty list writes nothing, not even a totals row.
        /// </summary>
        private void printRegion(List<TranItem> pItems)
        {
            if (pItems != null && pItems.Count > 0)
            {

                decimal TotalInclTax = 0;
                decimal TotalTax = 0;
                decimal TotalAmount = 0;
                int TotalQty = 0;

                pItems = summariseTransactions(pItems);

                foreach (var it in pItems)
                {
                    // TotalInclTax adds up each row's ExclTax and is printed under the Excl. Tax
                    // header. TotalAmount adds up InclTax and is printed under Amount.
                    TotalInclTax += it.ExclTax;
                    TotalTax += it.Tax;
                    TotalAmount += it.InclTax;
                    TotalQty += it.Qty;

                    mCol = 1;

                    //Set the lines based on the type of report
                    switch (mReportParams.SummariseBy)
                    {
                        case SummariseByEnum.None:
                        default:
                            //Date/Time
                            mExcelView.setCellValue(mRow, mCol++, it.DateTranCreated);
                            mExcelView.setCellValue(mRow, mCol++, it.DateTableClosed);
                            mExcelView.setCellValue(mRow, mCol++, it.TerminalName);
                            // Folio stays blank when ReservationID is zero or less, so the cell
                            // never shows 0.
                            mExcelView.setCellValue(mRow, mCol++, (it.ReservationID > 0 ? it.ReservationID.ToString() : "").ToString());
                            mExcelView.setCellValue(mRow, mCol++, it.RoomName);
                            // Falls back to the contact's name when the row has no account name,
                            // including an empty string.
                            mExcelView.setCellValue(mRow, mCol++, string.IsNullOrEmpty(it.AccountName) ? it.ContactName : it.AccountName);
                            // Wrap is set on the column headed Product, which receives
                            // TranComments for each row.
                            mExcelView.setCellWrapText(mRow, mCol);
                            mExcelView.setCellValue(mRow, mCol++, it.TranComments);
                            mExcelView.setCellValue(mRow, mCol++, it.Qty);
                            mExcelView.setCellValue(mRow, mCol++, it.InclTax);
                            mExcelView.setCellValue(mRow, mCol++, it.UserName);
                            mExcelView.setCellValue(mRow, mCol++, it.TableName);
                            break;

                        case SummariseByEnum.Product:
                            //Product Name
                            if (it.ProductID > 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, it.ProdName);
                            }
                            else if (it.LevyID > 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, it.LevyName);
                            }
                            else if (it.PaymentTypeID > 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, it.PaymentTypeName);
                            }
                            else if (it.ExpenseTypeID > 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, it.ExpenseTypeName);
                            }

                            mExcelView.setCellValue(mRow, mCol++, it.Qty);
                            mExcelView.setCellValue(mRow, mCol++, it.ExclTax);
                            mExcelView.setCellValue(mRow, mCol++, it.Tax);
                            mExcelView.setCellValue(mRow, mCol++, it.InclTax);
                            break;

                        case SummariseByEnum.Category:
                            // Same label choice as the Product case, but it is keyed on
                            // ProductTypeID and uses the category name.
                            if (it.ProductTypeID > 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, it.ProdTypeName);
                            }
                            else if (it.LevyID > 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, it.LevyName);
                            }
                            else if (it.PaymentTypeID > 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, it.PaymentTypeName);
                            }
                            else if (it.ExpenseTypeID > 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, it.ExpenseTypeName);
                            }

                            mExcelView.setCellValue(mRow, mCol++, it.Qty);
                            mExcelView.setCellValue(mRow, mCol++, it.ExclTax);
                            mExcelView.setCellValue(mRow, mCol++, it.Tax);
                            mExcelView.setCellValue(mRow, mCol++, it.InclTax);
                            break;
                    }

                    mRow++;
                    mCol = 1;
                }

                //Print the totals with style
                mCol = 1;
                mExcelView.setRowFontBold(mRow);

                // The totals cells line up with the data columns. In the detail layout, six blank
                // cells push "Total: " into the Product column, so the quantity and amount sums
                // fall under Qty and Amount.
                switch (mReportParams.SummariseBy)
                {
                    case SummariseByEnum.None:
                    default:
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, "Total: ");
                        mExcelView.setCellValue(mRow, mCol++, TotalQty);
                        mExcelView.setCellValue(mRow, mCol++, TotalAmount);
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, "");
                        break;

                    case SummariseByEnum.Product:
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, "Total: ");
                        mExcelView.setCellValue(mRow, mCol++, TotalQty);
                        mExcelView.setCellValue(mRow, mCol++, TotalInclTax);
                        mExcelView.setCellValue(mRow, mCol++, TotalTax);
                        mExcelView.setCellValue(mRow, mCol++, TotalAmount);
                        break;

                    case SummariseByEnum.Category:
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, "Total: ");
                        mExcelView.setCellValue(mRow, mCol++, TotalQty);
                        mExcelView.setCellValue(mRow, mCol++, TotalInclTax);
                        mExcelView.setCellValue(mRow, mCol++, TotalTax);
                        mExcelView.setCellValue(mRow, mCol++, TotalAmount);
                        break;
                }

                // The first increment moves past the totals row and the second leaves a blank row.
                mRow++;
                mRow++;
            }
        }

        /// <summary>
        /// Groups rows by ID using a control-break loop: sort by ID then name, add up consecutive
        /// rows with the same ID, and emit a grouped row whenever the ID changes and once after the
        /// loop. The output holds products or categories first, then levies, payments and expenses.
        /// For example, product IDs 3, 3 and 7 with Qty 2, 1 and 4 give two rows: ID 3 with Qty 3,
        /// and ID 7 with Qty 4.
        /// </summary>
        private List<TranItem> summariseTransactions(List<TranItem> pItems)
        {
            // -1 means no group has started yet. Every list below keeps only IDs above zero, so
            // the sentinel never equals a real ID.
            int LastProdID = -1; 
            List<TranItem> SumList = new List<TranItem>();

            if (mReportParams.SummariseBy == SummariseByEnum.None)
            {
                //No grouping required... so just use the source list
                return pItems;
            }
            else 
            {
                // Holds the group being added up; it is replaced with a new value at each ID
                // change.
                TranItem tempItem = new TranItem(); //Init 

                if (mReportParams.SummariseBy == SummariseByEnum.Product)
                {
                    LastProdID = -1;
                    
                    var prodList = pItems.Where(T => { return T.ProductID > 0; }).OrderBy(T => { return T.ProductID; }).ThenBy(T => { return T.ProdName; }).ToList();

                    foreach (var prod in prodList)
                    {
                        if (prod.ProductID != LastProdID)
                        {
                            // Skips the flush on the first row, since no group exists yet.
                            if (LastProdID != -1)
                            {
                                SumList.Add(tempItem);
                            }

                            tempItem = new TranItem();

                            tempItem.ProductID = prod.ProductID;
                            tempItem.ProdName = prod.ProdName;
                        }

                        // Updated on every row, so later rows with the same ID add to the current
                        // group instead of starting a new one.
                        LastProdID = prod.ProductID;
                        tempItem.Qty += prod.Qty;
                        tempItem.ExclTax += prod.ExclTax;
                        tempItem.Tax += prod.Tax;
                        tempItem.InclTax += prod.InclTax;
                    }

                    // Flushes the last group, which the loop never reaches a change for; the check
                    // avoids adding an empty item when the list had no rows.
                    if (LastProdID != -1)
                    {
                        SumList.Add(tempItem);
                    }
                }
                else if (mReportParams.SummariseBy == SummariseByEnum.Category)
                {
                    LastProdID = -1;
                    
                    // The Category pass has the same shape as the Product pass, grouped on
                    // ProductTypeID and carrying ProdTypeName.
                    var prodList = pItems.Where(T => { return T.ProductTypeID > 0; }).OrderBy(T => { return T.ProductTypeID; }).ThenBy(T => { return T.ProdTypeName; }).ToList();

                    foreach (var prod in prodList)
                    {
                        if (prod.ProductTypeID != LastProdID)
                        {
                            if (LastProdID != -1)
                            {
                                SumList.Add(tempItem);
                            }

                            tempItem = new TranItem();

                            tempItem.ProductTypeID = prod.ProductTypeID;
                            tempItem.ProdTypeName = prod.ProdTypeName;
                        }

                        LastProdID = prod.ProductTypeID;
                        tempItem.Qty += prod.Qty;
                        tempItem.ExclTax += prod.ExclTax;
                        tempItem.Tax += prod.Tax;
                        tempItem.InclTax += prod.InclTax;
                    }

                    if (LastProdID != -1)
                    {
                        SumList.Add(tempItem);
                    }
                }

                //Levies and Payments and Expenses
                LastProdID = -1;
                var levyList = pItems.Where(T => { return T.LevyID > 0; }).OrderBy(T => { return T.LevyID; }).ThenBy(T => { return T.LevyName; }).ToList();

                foreach (var levy in levyList)
                {
                    if (levy.LevyID != LastProdID)
                    {
                        if (LastProdID != -1)
                        {
                            // Because TranItem is a struct, Add stores a copy, and giving tempItem
                            // a new value on the next line leaves the stored group unchanged.
                            SumList.Add(tempItem);//using the same temp variable... should be OK
                        }

                        tempItem = new TranItem();

                        tempItem.LevyID = levy.LevyID;
                        tempItem.LevyName = levy.LevyName;
                    }

                    LastProdID = levy.LevyID;
                    tempItem.Qty += levy.Qty;
                    tempItem.ExclTax += levy.ExclTax;
                    tempItem.Tax += levy.Tax;
                    tempItem.InclTax += levy.InclTax;
                }

                if (LastProdID != -1)
                {
                    SumList.Add(tempItem);
                }

                LastProdID = -1;
                var PaymentList = pItems.Where(T => { return T.PaymentTypeID > 0; }).OrderBy(T => { return T.PaymentTypeID; }).ThenBy(T => { return T.PaymentTypeName; }).ToList();

                foreach (var pay in PaymentList)
                {
                    if (pay.PaymentTypeID != LastProdID)
                    {
                        if (LastProdID != -1)
                        {
                            SumList.Add(tempItem);//using the same temp variable... should be OK
                        }

                        tempItem = new TranItem();

                        tempItem.PaymentTypeID = pay.PaymentTypeID;
                        tempItem.PaymentTypeName = pay.PaymentTypeName;
                    }

                    LastProdID = pay.PaymentTypeID;
                    tempItem.Qty += pay.Qty;
                    tempItem.ExclTax += pay.ExclTax;
                    tempItem.Tax += pay.Tax;
                    tempItem.InclTax += pay.InclTax;
                }

                if (LastProdID != -1)
                {
                    SumList.Add(tempItem);
                }

                LastProdID = -1;
                var ExpenseList = pItems.Where(T => { return T.ExpenseTypeID > 0; }).OrderBy(T => { return T.ExpenseTypeID; }).ThenBy(T => { return T.ExpenseTypeName; }).ToList();

                foreach (var exp in ExpenseList)
                {
                    if (exp.ExpenseTypeID != LastProdID)
                    {
                        if (LastProdID != -1)
                        {
                            SumList.Add(tempItem);//using the same temp variable... should be OK
                        }

                        tempItem = new TranItem();

                        tempItem.ExpenseTypeID = exp.ExpenseTypeID;
                        tempItem.ExpenseTypeName = exp.ExpenseTypeName;
                    }

                    LastProdID = exp.ExpenseTypeID;
                    tempItem.Qty += exp.Qty;
                    tempItem.ExclTax += exp.ExclTax;
                    tempItem.Tax += exp.Tax;
                    tempItem.InclTax += exp.InclTax;
                }
                
                if (LastProdID != -1)
                {
                    SumList.Add(tempItem);
                }

                return SumList;
            }
        }

        /// <summary>
        /// Wraps the finished workbook for display, passing the same headings and description that
        /// setSheet printed and the stored date range.
        /// </summary>
        public ReportModel GetViewer()
        {
            getHeaderAndDescription(out var subHeadings, out var description);
            return Converter.ConvertFromExcel(mExcelView, mReportName, subHeadings, description, mReportParams.StartDate, mReportParams.EndDate, true);
        }

        /// <summary>
        /// Returns the workbook as bytes; this depends on the constructor having built mExcelView.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
