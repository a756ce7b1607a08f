/*
 * Builds a departmental income spreadsheet from invoiced transactions over a date range and hands
 * it to Converter as a ReportModel. The rows can cover all customers, guests, accounts of the two
 * bound account types, or the remaining accounts. GetDepartmentalIncomeForAllReport sets up the
 * sheet, the date bounds and the date basis, then picks an entity branch that supplies extra SQL
 * join and filter text. InvoiceDepartmentalTax runs one SQL batch that returns grouped amounts
 * plus item names, totals them per item within the product, levy, expense and payment kinds, and
 * prints each kind as a section ending in a totals row. The mRow and mCol fields are the write
 * cursor shared by every printing method, so sections appear in the order they are printed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Invoices {

    /// <summary>
    /// Holds one report's state at a time, in instance fields that each call to
    /// GetDepartmentalIncomeForAllReport overwrites.
    /// </summary>
    public class DepartmentalInvoices {

        /// <summary>
        /// Sheet being filled. It is created anew per report call and read by every printing method
        /// and by the final conversion.
        /// </summary>
        ClosedXML mExcelView;

        /// <summary>
        /// Inclusive query bounds: the start is midnight of the start day and the end is the last
        /// second of the end day.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;
        /// <summary>
        /// Raw ByDate value. getDateFilter compares it only with EffectiveDate, so any other value
        /// filters on creation date.
        /// </summary>
        int mEffective;

        /// <summary>
        /// Entity and pEffective arrive as ints and are compared with the private enums. An entity
        /// matching none of the four leaves the name empty, loads no data and returns a sheet with
        /// formatted columns only.
        /// </summary>
        public async Task<ReportModel> GetDepartmentalIncomeForAllReport( DateTime pStartDate, DateTime pEndDate, int pEntity, int pEffective ) {

            var reportName = "";

            // This first name is only given to the sheet constructor; the longer title set further
            // down is the one passed to the converter.
            if( pEntity == (int)Entity.All )
                reportName = "Departmental Income for All ";
            else if( pEntity == (int)Entity.Guest )
                reportName = "Departmental Income for Guests";
            else if( pEntity == (int)Entity.Account )
                reportName = "Departmental Income for Accounts";
            else if( pEntity == (int)Entity.Company )
                reportName = "Departmental Income for Companies";

            mExcelView = new ClosedXML( reportName );

            mStartDate = pStartDate.Date;
            // Any time on the end day becomes midnight, plus one day, minus one second, which is
            // 23:59:59 on that same day, so the whole end day passes the <= comparisons in
            // getDateFilter.
            mEndDate = pEndDate.Date.AddDays( 1 ).AddSeconds( -1 );
            mEffective = pEffective;

            var description = new List<string>() { "This report summarises all invoiced transactions by product type for the selected period.",
                "The effective or capture date can be used as the selection criteria.",
                "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",
                "The report is produced by product type with totals for charges (sales) expenses (cos) and payments.",
                "A quantity is displayed which is the total quantity per product type  for the period (qty is the number of units sold or recorded for each transaction)." };

            // Column 1 holds item names as text (format "@") and column 2 holds whole-number
            // quantities. Both are left aligned here, though InvoiceDepartmentalTax re-aligns
            // column 2 when a products section is printed.
            mCol = 1;
            mExcelView.setColFontSize( mCol, 8 );
            mExcelView.setColWidth( mCol, 30 );
            mExcelView.setColFormat( mCol, "@" );
            mExcelView.setColAlignment( mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left );
            mExcelView.setColFontSize( mCol, 8 );
            mExcelView.setColWidth( mCol, 10 );
            mExcelView.setColFormat( mCol, "0" );
            mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left );

            // mCol enters this loop at 2, so the three passes format columns 3, 4 and 5 as
            // currency for the excluding-tax, tax and including-tax amounts.
            for( var i = 0; i < 3; i++ ) {
                mCol++;
                mExcelView.setColFontSize( mCol, 8 );
                mExcelView.setColWidth( mCol, 17 );
                mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat() );
                mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right );
            }

            if( pEntity == (int)Entity.All )
                reportName = "Departmental Income Report - Including Guests, Accounts and Companies";
            else if( pEntity == (int)Entity.Guest )
                reportName = "Departmental Income Report for Guests";
            else if( pEntity == (int)Entity.Account )
                reportName = "Departmental Income for Accounts";
            else if( pEntity == (int)Entity.Company )
                reportName = "Departmental Income Report for Companies";

            // The branches differ only in the join and filter text they append; all write into the
            // same sheet through the shared cursor.
            switch( pEntity ) {
                case (int)Entity.All:
                    await getInvDepartmentalAll();
                    break;
                case (int)Entity.Guest:
                    await getInvDepartmentalGuests();
                    break;
                case (int)Entity.Account:
                    await getInvDepartmentalAccounts();
                    break;
                case (int)Entity.Company:
                    await getInvDepartmentalCompanies();
                    break;
            }

            // Passes the normalized bounds, so the converter sees the full end day rather than the
            // caller's raw value.
            return Converter.ConvertFromExcel( mExcelView, reportName, description, mStartDate, mEndDate );
        }

        /// <summary>
        /// No extra join or filter, so every non-cancelled invoice link in range is counted.
        /// </summary>
        async Task getInvDepartmentalAll() {

            var whereStr = "";
            var joinStr = "";

            await InvoiceDepartmentalTax( mStartDate, mEndDate, whereStr, joinStr, false );
        }

        async Task getInvDepartmentalGuests() {

            var whereStr = "";
            var joinStr = "";

            // Filters on the transaction's account, whereas the account and company branches test
            // the invoice's account.
            whereStr = " AND SdTransactions.AccountID IS NULL ";

            await InvoiceDepartmentalTax( mStartDate, mEndDate, whereStr, joinStr, false );
        }

        async Task getInvDepartmentalAccounts() {

            var whereStr = "";
            var joinStr = "";

            // Joins the shared accounts table, its name resolved through GarletorCache, to the
            // invoice's account so the filter below can test the account type.
            joinStr = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName( "SdAccounts" )
                + " WITH (NOLOCK) ON " + GarletorCache.GetSharedTableName( "SdAccounts" )
                + ".AccountID = SdInvoices.AccountID "
                + " LEFT OUTER JOIN GarletorAccountTypes WITH (NOLOCK) ON "
                + GarletorCache.GetSharedTableName( "SdAccounts" ) + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";

            // Keeps invoices whose account type equals @PatronAccountTypeID or
            // @StaffAccountTypeID, both bound in addDepartmentalParameters.
            whereStr = " AND SdInvoices.AccountID IS NOT NULL "
                + " AND ( "
                + GarletorCache.GetSharedTableName( "SdAccounts" ) + ".AccountTypeID = @PatronAccountTypeID OR "
                + GarletorCache.GetSharedTableName( "SdAccounts" ) + ".AccountTypeID = @StaffAccountTypeID ) ";

            await InvoiceDepartmentalTax( mStartDate, mEndDate, whereStr, joinStr, false );
        }

        async Task getInvDepartmentalCompanies() {

            var whereStr = "";
            var joinStr = "";

            joinStr = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName( "SdAccounts" )
                + " WITH (NOLOCK) ON " + GarletorCache.GetSharedTableName( "SdAccounts" )
                + ".AccountID = SdInvoices.AccountID "
                + " LEFT OUTER JOIN GarletorAccountTypes WITH (NOLOCK) ON "
                + GarletorCache.GetSharedTableName( "SdAccounts" ) + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";

            // Among invoices with an account, the type must differ from both bound IDs. An account
            // whose type is NULL fails the = tests and the <> tests alike, so it appears in
            // neither this branch nor the account branch.
            whereStr = " AND SdInvoices.AccountID IS NOT NULL "
                + " AND " + GarletorCache.GetSharedTableName( "SdAccounts" ) + ".AccountTypeID <> @PatronAccountTypeID "
                + " AND " + GarletorCache.GetSharedTableName( "SdAccounts" ) + ".AccountTypeID <> @StaffAccountTypeID";

            await InvoiceDepartmentalTax( mStartDate, mEndDate, whereStr, joinStr, false );
        }

        async Task InvoiceDepartmentalTax( DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled ) {

            var data = await loadDepartmentalData( pStartDate, pEndDate, pWhereStr, pJoinStr, pIsCancelled );
            // sumByItem pre-creates all four kinds, so the totals[...] lookups below never miss
            // even when a kind has no rows.
            var totals = sumByItem( data.Groups );

            // getItems returns null for a kind with no name rows, which is how an empty section is
            // skipped entirely.
            var products = getItems( data.Items, ItemKind.Product );
            var levies = getItems( data.Items, ItemKind.Levy );
            var expenses = getItems( data.Items, ItemKind.Expense );
            var payments = getItems( data.Items, ItemKind.Payment );

            // Only the products section gets the header row. It is registered as a header range,
            // and its alignment calls set column 2 centered and columns 3 to 5 right aligned.
            if( products != null ) {
                mCol = 1;
                mExcelView.addRowToColumnHeadersRange( mRow );
                mExcelView.setRowFontBold( mRow );
                mExcelView.setCellValue( mRow, mCol++, "Charges" );
                mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center );
                mExcelView.setCellValue( mRow, mCol++, "Quantities" );
                mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right );
                mExcelView.setCellValue( mRow, mCol++, "Exl. Tax" );
                mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right );
                mExcelView.setCellValue( mRow, mCol++, "Tax" );
                mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right );
                mExcelView.setCellValue( mRow++, mCol++, "Incl Tax" );

                printSection( products, totals[ ItemKind.Product ] );
            }

            if( levies != null ) {
                printSectionTitle( "Levies" );
                printSection( levies, totals[ ItemKind.Levy ] );
            }

            if( expenses != null ) {
                printSectionTitle( "Expenses" );
                printSection( expenses, totals[ ItemKind.Expense ] );
            }

            if( payments != null ) {
                printSectionTitle( "Payments" );
                printSection( payments, totals[ ItemKind.Payment ] );
            }
        }

        /// <summary>
        /// Writes a bold title in column 1 and moves the cursor to the next row.
        /// </summary>
        void printSectionTitle( string pTitle ) {
            mCol = 1;
            mExcelView.setRowFontBold( mRow );
            mExcelView.setCellValue( mRow++, mCol, pTitle );
        }

        /// <summary>
        /// Prints one row per item in pItems order, then a bold totals row and a blank row. Every
        /// item ID here came from the same #Items rows that were summed, so pTotals[item.mID] is
        /// present.
        /// </summary>
        void printSection( myNameIDItem[] pItems, Dictionary<int, ItemTotals> pTotals ) {

            var sumNetAmount = 0m;
            var sumTax = 0m;
            var sumAmountInc = 0m;
            var sumQuantity = 0;

            foreach( var item in pItems ) {

                var totals = pTotals[ item.mID ];
                var printedQuantity = getPrintedQuantity( totals.Quantity );
                // Net is derived, not read: amounts are tax-inclusive, so AmountInc 115 with Tax
                // 15 prints 100 excluding tax.
                var printedNetAmount = totals.AmountInc - totals.Tax;

                mCol = 1;
                mExcelView.setCellValue( mRow, mCol++, item.mName );
                mExcelView.setCellValue( mRow, mCol++, printedQuantity );
                mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right );
                mExcelView.setCellValue( mRow, mCol++, printedNetAmount );
                mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right );
                mExcelView.setCellValue( mRow, mCol++, totals.Tax );
                mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right );
                mExcelView.setCellValue( mRow++, mCol++, totals.AmountInc );

                sumNetAmount += printedNetAmount;
                sumTax += totals.Tax;
                sumAmountInc += totals.AmountInc;
                // The totals row sums printed values, so a quantity shown as 0 by
                // getPrintedQuantity adds 0, not -1.
                sumQuantity += printedQuantity;
            }

            mCol = 1;
            mExcelView.setRowFontBold( mRow );
            mExcelView.setCellValue( mRow, mCol++, "Totals" );
            mExcelView.setCellValue( mRow, mCol++, sumQuantity );
            mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right );
            mExcelView.setCellValue( mRow, mCol++, sumNetAmount );
            mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right );
            mExcelView.setCellValue( mRow, mCol++, sumTax );
            mExcelView.setColAlignment( mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right );
            mExcelView.setCellValue( mRow++, mCol++, sumAmountInc );
            // This extra increment leaves one empty row between this section and the next title.
            mRow++;
        }

        /// <summary>
        /// Only exactly -1 is shown as 0; any other value, including other negatives, prints
        /// unchanged.
        /// </summary>
        static int getPrintedQuantity( int pQuantity ) {
            return pQuantity == -1 ? 0 : pQuantity;
        }

        /// <summary>
        /// Sends one batch that aggregates invoice lines into temporary table #Items, grouped by
        /// the four item IDs. It returns those rows, then the names for the IDs present, then drops
        /// the table, and the two result sets must be read in that order.
        /// </summary>
        async Task<DepartmentalData> loadDepartmentalData( DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled ) {

            // SET NOCOUNT ON suppresses the row-count messages of the INTO and DROP statements.
            // The summed Amount column is later stored as AmountInc, treating link amounts as
            // tax-inclusive.
            var query = "SET NOCOUNT ON; "
                + "SELECT ProductID, LevyID, ExpenseTypeID, PaymentTypeID, "
                + "SUM(Amount) AS Amount, SUM(Tax) AS Tax, SUM(Quantity) AS Quantity "
                + "INTO #Items FROM (" + getInvoiceLinesSql( pWhereStr, pJoinStr ) + ") Lines "
                + "GROUP BY ProductID, LevyID, ExpenseTypeID, PaymentTypeID; "
                + "SELECT ProductID, LevyID, ExpenseTypeID, PaymentTypeID, Amount, Tax, Quantity FROM #Items;"
                + getItemNamesSql()
                + " DROP TABLE #Items;";

            try {
                using( var DB = DatabaseHandler.GetDatabaseHandler() ) {
                    DB.CreateCommand( query );
                    DB.SetCommandTimeout( 0 );
                    // One parameter set serves both parts of the batch: date and cancel flags for
                    // the line query, kind numbers for the name query.
                    addDepartmentalParameters( DB, pStartDate, pEndDate, pIsCancelled );

                    using( var reader = await DB.ExecuteReader( true ) ) {
                        var data = new DepartmentalData();
                        // Groups come first and names second. moveToNextResult throws if the
                        // second set is absent rather than leaving the names empty.
                        await readTransactionGroups( DB, reader, data.Groups );
                        await moveToNextResult( reader );
                        await readItems( DB, reader, data.Items );
                        return data;
                    }
                }
            } catch( Exception ex ) {
                // Any failure, including a missing result set, is logged against the active venue
                // and rethrown with this fixed message, keeping the original as the inner
                // exception.
                var message = "The Departmental Income report could not load its transactions.";
                CustomLogger.CreateLog(
                    GarletorCache.ActiveVenue.VenueID,
                    LordaliaLogType.AromiReports,
                    message, ex );
                throw new Exception( message, ex );
            }
        }

        /// <summary>
        /// Reapplies the caller's day normalization, which is idempotent on already normalized
        /// values: 23:59:59 becomes midnight, plus a day, minus a second, which is 23:59:59 again.
        /// </summary>
        static void addDepartmentalParameters( IDatabase pDB, DateTime pStartDate, DateTime pEndDate, bool pIsCancelled ) {
            pDB.AddParameter( "@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input );
            pDB.AddParameter( "@EndDate", DbType.DateTime, pEndDate.Date.AddDays( 1 ).AddSeconds( -1 ), ParameterDirection.Input );
            pDB.AddParameter( "@InvoiceIsCancelled", DbType.Boolean, pIsCancelled, ParameterDirection.Input );
            pDB.AddParameter( "@LinkIsCancelled", DbType.Boolean, false, ParameterDirection.Input );
            pDB.AddParameter( "@IsPayment", DbType.Boolean, true, ParameterDirection.Input );
            // These two values are only compared in the account and company filters, but they and
            // all other parameters are bound for every branch.
            pDB.AddParameter( "@PatronAccountTypeID", DbType.Int32, 2, ParameterDirection.Input );
            pDB.AddParameter( "@StaffAccountTypeID", DbType.Int32, 7, ParameterDirection.Input );
            // Kind values let the name query tag each row with the ItemKind number that readItems
            // casts back. They run from 1 to 4 because ItemKind starts at 1.
            pDB.AddParameter( "@ProductKind", DbType.Int32, (int)ItemKind.Product, ParameterDirection.Input );
            pDB.AddParameter( "@LevyKind", DbType.Int32, (int)ItemKind.Levy, ParameterDirection.Input );
            pDB.AddParameter( "@ExpenseKind", DbType.Int32, (int)ItemKind.Expense, ParameterDirection.Input );
            pDB.AddParameter( "@PaymentKind", DbType.Int32, (int)ItemKind.Payment, ParameterDirection.Input );
        }

        /// <summary>
        /// Column indexes 0 to 6 follow the SELECT from #Items: four nullable IDs, then the summed
        /// amount, tax and quantity.
        /// </summary>
        static async Task readTransactionGroups( IDatabase pDB, DbDataReader pReader, List<TransactionGroup> pGroups ) {
            while( await pReader.ReadAsync() ) {
                pGroups.Add( new TransactionGroup {
                    ProductID = await readNullableId( pReader, 0 ),
                    LevyID = await readNullableId( pReader, 1 ),
                    ExpenseTypeID = await readNullableId( pReader, 2 ),
                    PaymentTypeID = await readNullableId( pReader, 3 ),
                    AmountInc = await pDB.SQLGetDecimal( pReader, 4 ),
                    Tax = await pDB.SQLGetDecimal( pReader, 5 ),
                    Quantity = await pDB.SQLGetZeroId( pReader, 6 )
                } );
            }
        }

        /// <summary>
        /// Returns null for SQL NULL, so a group row without, say, a levy adds nothing to the levy
        /// totals.
        /// </summary>
        static async Task<int?> readNullableId( DbDataReader pReader, int pIndex ) {
            return await pReader.IsDBNullAsync( pIndex ) ? (int?)null : pReader.GetInt32( pIndex );
        }

        /// <summary>
        /// Builds one list per kind in reader order, which follows the SQL ORDER BY Kind, ItemName,
        /// ItemID. A kind with no rows gets no list at all.
        /// </summary>
        static async Task readItems( IDatabase pDB, DbDataReader pReader, Dictionary<ItemKind, List<myNameIDItem>> pItems ) {
            while( await pReader.ReadAsync() ) {
                var kind = (ItemKind)await pDB.SQLGetId( pReader, 0 );
                List<myNameIDItem> items;
                if( !pItems.TryGetValue( kind, out items ) ) {
                    items = new List<myNameIDItem>();
                    pItems.Add( kind, items );
                }
                items.Add( new myNameIDItem {
                    mID = await pDB.SQLGetId( pReader, 1 ),
                    mName = ( await pDB.SQLGetString( pReader, 2 ) ).Trim()
                } );
            }
        }

        static async Task moveToNextResult( DbDataReader pReader ) {
            if( !await pReader.NextResultAsync() ) {
                throw new Exception( "The departmental batch returned fewer result sets than expected." );
            }
        }

        /// <summary>
        /// Yields one row per invoice link of a transaction. Because the WHERE clause tests
        /// SdInvoices and SxInvoiceTransaction columns, transactions without an invoice link drop
        /// out even though the joins are outer.
        /// </summary>
        string getInvoiceLinesSql( string pWhereStr, string pJoinStr ) {
            return " SELECT SdTransactions.ProductID, SdTransactions.LevyID, SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID, "
                + " SxInvoiceTransaction.Amount, "
                + " CASE WHEN SxInvoiceTransaction.Amount = SdTransactions.Amount OR SdTransactions.Amount = 0 "
                + " THEN SdTransactions.Tax1 "
                + " ELSE CAST(CAST(SdTransactions.Tax1 AS decimal(19, 4)) * SxInvoiceTransaction.Amount / SdTransactions.Amount AS money) END AS Tax, "
                + " CASE WHEN SxInvoiceTransaction.IsPayment = @IsPayment "
                + " AND ROW_NUMBER() OVER (PARTITION BY SdTransactions.TransactionID ORDER BY SxInvoiceTransaction.LinkID) > 1 "
                + " THEN 0 ELSE SdTransactions.Quantity END AS Quantity "
                + " FROM SdTransactions WITH (NOLOCK) "
                + " LEFT OUTER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID "
                + " LEFT OUTER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID"
                + pJoinStr
                + " WHERE SdInvoices.IsCancelled = @InvoiceIsCancelled "
                + " AND SxInvoiceTransaction.IsCancelled = @LinkIsCancelled"
                + getDateFilter()
                + pWhereStr;
        }

        /// <summary>
        /// EffectiveDate filters on IssueDate; CreatedDate, Cancelled and any other value use
        /// DateCreated. Both bounds are inclusive.
        /// </summary>
        string getDateFilter() {

            if( mEffective == (int)ByDate.EffectiveDate ) {
                return " AND SdInvoices.IssueDate >= @StartDate AND SdInvoices.IssueDate <= @EndDate ";
            } else {
                return " AND SdInvoices.DateCreated >= @StartDate AND SdInvoices.DateCreated <= @EndDate ";
            }
        }

        /// <summary>
        /// Runs one SELECT per kind over the distinct non-null IDs in #Items, so only items that
        /// have amounts get names. The LEFT JOIN keeps an ID even when its name row is missing, and
        /// product names join name and description with " - ".
        /// </summary>
        string getItemNamesSql() {

            return " SELECT Kind, ItemID, ItemName FROM ("
                + " SELECT @ProductKind AS Kind, I.ProductID AS ItemID, (P.Name + ' - ' + P.Description) AS ItemName "
                + " FROM (SELECT DISTINCT ProductID FROM #Items WHERE ProductID IS NOT NULL) I "
                + " LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = I.ProductID "
                + " UNION ALL "
                + " SELECT @LevyKind, I.LevyID, V.Name "
                + " FROM (SELECT DISTINCT LevyID FROM #Items WHERE LevyID IS NOT NULL) I "
                + " LEFT JOIN GarletorLevies V WITH (NOLOCK) ON V.LevyID = I.LevyID "
                + " UNION ALL "
                + " SELECT @ExpenseKind, I.ExpenseTypeID, E.Name "
                + " FROM (SELECT DISTINCT ExpenseTypeID FROM #Items WHERE ExpenseTypeID IS NOT NULL) I "
                + " LEFT JOIN GarletorExpenseTypes E WITH (NOLOCK) ON E.ExpenseTypeID = I.ExpenseTypeID "
                + " UNION ALL "
                + " SELECT @PaymentKind, I.PaymentTypeID, Y.Name "
                + " FROM (SELECT DISTINCT PaymentTypeID FROM #Items WHERE PaymentTypeID IS NOT NULL) I "
                + " LEFT JOIN GarletorPaymentTypes Y WITH (NOLOCK) ON Y.PaymentTypeID = I.PaymentTypeID "
                + " ) Items ORDER BY Kind, ItemName, ItemID;";
        }

        /// <summary>
        /// Each group row is added to every kind whose ID it carries, so a row with both a product
        /// and a levy ID counts in both sections.
        /// </summary>
        static Dictionary<ItemKind, Dictionary<int, ItemTotals>> sumByItem( List<TransactionGroup> pGroups ) {
            var result = new Dictionary<ItemKind, Dictionary<int, ItemTotals>>() {
                { ItemKind.Product, new Dictionary<int, ItemTotals>() },
                { ItemKind.Levy, new Dictionary<int, ItemTotals>() },
                { ItemKind.Expense, new Dictionary<int, ItemTotals>() },
                { ItemKind.Payment, new Dictionary<int, ItemTotals>() }
            };

            foreach( var group in pGroups ) {
                addToItem( result[ ItemKind.Product ], group.ProductID, group.AmountInc, group.Tax, group.Quantity );
                addToItem( result[ ItemKind.Levy ], group.LevyID, group.AmountInc, group.Tax, group.Quantity );
                addToItem( result[ ItemKind.Expense ], group.ExpenseTypeID, group.AmountInc, group.Tax, group.Quantity );
                addToItem( result[ ItemKind.Payment ], group.PaymentTypeID, group.AmountInc, group.Tax, group.Quantity );
            }

            return result;
        }

        /// <summary>
        /// Skips null IDs and creates the entry on first sight. ItemTotals is a class, so the +=
        /// steps below update the instance stored in the dictionary; with a struct they would
        /// update a copy.
        /// </summary>
        static void addToItem( Dictionary<int, ItemTotals> pTotals, int? pItemID, decimal pAmountInc, decimal pTax, int pQuantity ) {
            if( pItemID == null ) {
                return;
            }

            ItemTotals totals;
            if( !pTotals.TryGetValue( pItemID.Value, out totals ) ) {
                totals = new ItemTotals();
                pTotals.Add( pItemID.Value, totals );
            }

            totals.AmountInc += pAmountInc;
            totals.Tax += pTax;
            totals.Quantity += pQuantity;
        }

        /// <summary>
        /// Returns a copy as an array, or null when the name query produced nothing for the kind.
        /// </summary>
        static myNameIDItem[] getItems( Dictionary<ItemKind, List<myNameIDItem>> pItems, ItemKind pKind ) {
            List<myNameIDItem> items;
            return pItems.TryGetValue( pKind, out items ) ? items.ToArray() : null;
        }

        /// <summary>
        /// Compared by value with the int mEffective; only 0 selects the issue date.
        /// </summary>
        enum ByDate {
            EffectiveDate,
            CreatedDate,
            Cancelled
        }

        /// <summary>
        /// Values 0 to 3 are what callers pass as pEntity.
        /// </summary>
        enum Entity {
            All,
            Guest,
            Account,
            Company
        }

        /// <summary>
        /// Starts at 1, and the same numbers are bound as SQL parameters and read back in
        /// readItems.
        /// </summary>
        enum ItemKind {
            Product = 1,
            Levy,
            Expense,
            Payment
        }

        /// <summary>
        /// One row of the first result set: a distinct combination of the four IDs together with
        /// its sums.
        /// </summary>
        struct TransactionGroup {
            public int? ProductID;
            public int? LevyID;
            public int? ExpenseTypeID;
            public int? PaymentTypeID;
            public decimal AmountInc;
            public decimal Tax;
            public int Quantity;
        }

        public struct myNameIDItem {
            public int mID;
            public string mName;
        }

        /// <summary>
        /// Running totals for one item, mutated in place by addToItem.
        /// </summary>
        sealed class ItemTotals {
            public int Quantity;
            public decimal AmountInc;
            public decimal Tax;
        }

        /// <summary>
        /// Holds both result sets of one batch, filled by loadDepartmentalData.
        /// </summary>
        sealed class DepartmentalData {
            public List<TransactionGroup> Groups = new List<TransactionGroup>();
            public Dictionary<ItemKind, List<myNameIDItem>> Items = new Dictionary<ItemKind, List<myNameIDItem>>();
        }

        /// <summary>
        /// Write cursor shared by every printing method. mRow only moves forward, and nothing in
        /// the class resets it between report calls.
        /// </summary>
        int mCol = 1;
        int mRow = 1;
    }
}
