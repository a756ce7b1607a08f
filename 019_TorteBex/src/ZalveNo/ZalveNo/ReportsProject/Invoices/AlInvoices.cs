/*
 * Builds an invoices spreadsheet section for a date range. It has one row per matching invoice and
 * one amount column per product (or product type), levy, expense type and payment type found on
 * those invoices, with a total column closing each group. GetAllInvoicesReport stores the request
 * in instance fields and picks an entity filter. getInvoices then runs one SQL batch whose three
 * result sets are read in a fixed order into invoices, aggregated lines and item names. The item
 * names set the column layout, the lines are pivoted into per-invoice amount arrays indexed by
 * that layout, and the rows plus a bold grand total row go through the report builder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using BelraBex;

namespace TorteBex.Invoices
{
    /// <summary>
    /// Keeps per-request state in fields that GetAllInvoicesReport overwrites on each call, so one
    /// instance carries the settings of the latest request.
    /// </summary>
    public class AlInvoices
    {

        #region Constructor

        public AlInvoices() { }

        #endregion

        #region Constants

        /// <summary>
        /// Font and back colours passed to every header and data cell.
        /// </summary>
        private const string FontColor = "Black";

        private const string BackColor = "Transparent";

        /// <summary>
        /// Empty number format used for the text columns.
        /// </summary>
        private const string NoFormat = "";

        /// <summary>
        /// Used both to format dates into cell text and as the number format of the date columns.
        /// </summary>
        private const string DateFormat = "dd/MM/yyyy";

        /// <summary>
        /// Column widths are in characters; addColumns converts them to pixels with
        /// PixelsPerCharacter.
        /// </summary>
        private const double DefaultColumnWidth = 8.43;

        private const double DateColumnWidth = 12;

        private const double FolioColumnWidth = 8;

        private const double NameColumnWidth = 18;

        private const double AmountColumnWidth = 17;

        /// <summary>
        /// For example, an amount column of 17 characters becomes 153 pixels.
        /// </summary>
        private const int PixelsPerCharacter = 9;

        /// <summary>
        /// When more distinct products than this appear, getInvoices switches to product type
        /// columns.
        /// </summary>
        private const int MaxProductColumns = 200;

        /// <summary>
        /// Matches the six fixed leading columns, invoice number through payment responsibility,
        /// built in buildReportColumns.
        /// </summary>
        private const int InvoiceColumnCount = 6;

        #endregion



        #region Attributes

        /// <summary>
        /// Creates the section, columns, rows and cells of the report.
        /// </summary>
        readonly ReportBuilder mBuilder = new ReportBuilder();

        /// <summary>
        /// Excel currency format built from the active venue's currency symbol; it is the number
        /// format of every amount column.
        /// </summary>
        private string mCurrencyFormat;

        /// <summary>
        /// Formats amounts into cell text with the same currency format.
        /// </summary>
        private ExcelNumberFormat.NumberFormat mCurrencyFormatter;

        /// <summary>
        /// Cached text for a zero amount, so formatAmount does not format zeros again.
        /// </summary>
        private string mZeroAmountText;

        /// <summary>
        /// Set from the request's checkbox; it adds the Responsible Employee column for every
        /// entity, though names are filled only for the All entity.
        /// </summary>
        private bool mRespEmployee;

        private SdlReportModels.AllInvoicesSelectionStruct mInvoicesInfo;

        /// <summary>
        /// Start and end form an inclusive day range, turned into SQL parameters in
        /// addInvoiceDataParameters.
        /// </summary>
        private DateTime mStartDate;

        private DateTime mEndDate;

        /// <summary>
        /// getInvoices overwrites this with ProductType when the product count forces it, and the
        /// change stays on the instance.
        /// </summary>
        private int mSummarisedBy; // Products? Product Types?

        /// <summary>
        /// Compared with ByDate values in getDateFilter to choose the date filter.
        /// </summary>
        private int mByDates; // Cancelled Date, Effective Date or Created Date?

        /// <summary>
        /// Entity-based title set before loading; isResponsibleEmployeePrinted compares it with
        /// "All Invoices", and the load error message quotes it.
        /// </summary>
        private string mReportDisplayName = "";

        #endregion



        #region Generating the Report

        /// <summary>
        /// Sets up the shared state, then builds one section for the requested entity. An entity
        /// value outside the four cases leaves the name empty and returns a model with no section
        /// and no description lines. Only the All report gets a description and the heading
        /// "Invoices".
        /// </summary>
        public async Task<ReportModel> GetAllInvoicesReport(DateTime pStartDate, DateTime pEndDate, SdlReportModels.AllInvoicesSelectionStruct pInvoicesInfo)
        {
            var reportName = "";

            var description = new List<string>();

            // Must be set before getInvoices, since both the SQL and the column list read it.
            mRespEmployee = pInvoicesInfo.RespEmpCheckbox;

            //An 'All'-invoices report can be seen as a special  kind of (guest and account) invoices report.
            if (pInvoicesInfo.Entity == (int)Entity.All)
            {
                reportName = "All Invoices";
            }
            else if (pInvoicesInfo.Entity == (int)Entity.Guest)
            {
                reportName = "Guest Invoices";
            }
            else if (pInvoicesInfo.Entity == (int)Entity.Account)
            {
                reportName = "Account Invoices";
            }
            else if (pInvoicesInfo.Entity == (int)Entity.Company)
            {
                reportName = "Company Invoices";
            }

            // Set before getInvoices because isResponsibleEmployeePrinted, called while loading,
            // compares this title; the later rename of reportName to "Invoices" does not touch it.
            mReportDisplayName = reportName;

            mInvoicesInfo = pInvoicesInfo;
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            mSummarisedBy = pInvoicesInfo.SummarisedBy;
            mByDates = pInvoicesInfo.ByDate;
            // The formatter and zero text depend on the venue's currency symbol, so they are
            // rebuilt for each request.
            mCurrencyFormat = ClosedXML.BuildCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);
            mCurrencyFormatter = new ExcelNumberFormat.NumberFormat(mCurrencyFormat);
            mZeroAmountText = mCurrencyFormatter.Format(0.00, CultureInfo.InvariantCulture);

            Infrastructure.Common.Models.ReportModel.Section reportSection = null;

            if (pInvoicesInfo.Entity == (int)Entity.All)
            {
                description = new List<string>()
                {
                    "This report lists all invoices with an effective or creation date that falls within the period selected.",
                    "The effective date is the date that appears on the invoice. By default, it is set to the departure date but can be manually altered if required.",
                    "The report can be filtered by guest, account, company or all invoices.",
                    "The report can be summarised by product or product type.",
                    "All sales (charges), expenses and payments are detailed for each invoice."
                };

                reportName = "Invoices";

                reportSection = await getAllInvoices();
            }

            else if (pInvoicesInfo.Entity == (int)Entity.Guest)
            {
                reportName = "Guest Invoices";

                reportSection = await getGuestInvoices();
            }

            else if (pInvoicesInfo.Entity == (int)Entity.Account)
            {
                reportName = "Account Invoices";

                reportSection = await getAccountInvoices();
            }

            else if (pInvoicesInfo.Entity == (int)Entity.Company)
            {
                reportName = "Company Invoices";

                reportSection = await getCompanyInvoices();
            }

            var reportModel = new ReportModel(reportName, new List<string>(), description, pStartDate, pEndDate, false);
            // The section is null only for an unmatched entity value.
            if (reportSection != null)
                reportModel.AddSection(reportSection);
            return reportModel;
        }

        /// <summary>
        /// No extra filter or join, so every non-cancelled invoice in the date range is kept.
        /// </summary>
        private Task<ReportModel.Section> getAllInvoices()
        {
            return getInvoices("", "");
        }

        /// <summary>
        /// Guest invoices are those with no account attached.
        /// </summary>
        private Task<ReportModel.Section> getGuestInvoices()
        {
            var whereStr = " AND SdInvoices.AccountID IS NULL ";

            return getInvoices(whereStr, "");
        }

        private Task<ReportModel.Section> getAccountInvoices()
        {
            var whereStr = "";
            var joinStr = " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts")
                            + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID "
                            + " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";

            // The outer join plus this non-null check behaves like an inner join on the account.
            whereStr = " AND SdInvoices.AccountID IS NOT NULL "
                        + " AND ( "
                        + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = @PatronAccountTypeID OR "
                        + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = @StaffAccountTypeID "
                        + ") ";

            return getInvoices(whereStr, joinStr);
        }

        /// <summary>
        /// Uses the same join as the account report but keeps invoices whose account type differs
        /// from both parameter types.
        /// </summary>
        private Task<ReportModel.Section> getCompanyInvoices()
        {
            var whereStr = "";
            var joinStr = " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts")
                            + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID "
                            + " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";

            whereStr = " AND SdInvoices.AccountID IS NOT NULL "
                        + " AND " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> @PatronAccountTypeID "
                        + "AND " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> @StaffAccountTypeID";

            return getInvoices(whereStr, joinStr);
        }

        /// <summary>
        /// Shared pipeline for every entity. It loads the data, picks the item groups, lays out
        /// columns, then pivots lines into rows. Header columns are added even when no amount
        /// columns exist.
        /// </summary>
        private async Task<ReportModel.Section> getInvoices(string pWhereStr, string pJoinStr)
        {
            var invoiceData = await loadInvoiceData(pWhereStr, pJoinStr);
            var productsArray = getItems(invoiceData.Items, ItemKind.Product);
            // Stays null unless product type columns are chosen, so addGroup skips that group.
            var productTypesArray = null as myNameIDItem[];
            var leviesArray = getItems(invoiceData.Items, ItemKind.Levy);
            var expensesArray = getItems(invoiceData.Items, ItemKind.Expense);
            var paymentsArray = getItems(invoiceData.Items, ItemKind.Payment);

            // With no product lines the product type summary is not applied, and neither products
            // nor product types get columns.
            if (productsArray != null)
            {
                // For example, 250 distinct products exceed 200, so product type columns are used
                // even if products were requested.
                if (productsArray.Length > MaxProductColumns || mSummarisedBy == (int)SummarisedBy.ProductType)
                {
                    mSummarisedBy = (int)SummarisedBy.ProductType;
                    // An empty array instead of null keeps a product type group with only its
                    // Total column, which still sums product lines whose types have no name row.
                    productTypesArray = getItems(invoiceData.Items, ItemKind.ProductType) ?? new myNameIDItem[0];
                    productsArray = null;
                }
            }

            // Layout indices start at zero after the six fixed columns.
            var layout = buildColumnLayout(productsArray, productTypesArray, leviesArray, expensesArray, paymentsArray);
            var reportColumns = buildReportColumns(layout);
            var section = mBuilder.NewSection();
            addColumns(section, reportColumns);
            // No amount columns means no lines at all; the section then has header columns but no
            // invoice rows.
            if (layout.Width == 0)
                return section;

            var amountsByInvoice = pivotInvoiceLines(invoiceData.Lines, layout);
            addInvoiceRows(section, reportColumns, invoiceData.Invoices, amountsByInvoice, layout.Width);
            return section;
        }

        /// <summary>
        /// Runs one batch that fills #Invoices with the filtered invoice IDs and aggregates their
        /// lines into #InvoiceLines. It then returns invoice rows, lines and item names as three
        /// result sets and drops both temp tables. The reads below must follow the SELECT order of
        /// the batch. Any failure is logged with the report's display name and rethrown wrapped in
        /// a new exception.
        /// </summary>
        private async Task<InvoiceData> loadInvoiceData(string pWhereStr, string pJoinStr)
        {
            // Decides both whether the SQL selects the employee column and whether readInvoiceRows
            // reads column index 7, so both stay in step.
            var includeResponsibleEmployee = isResponsibleEmployeePrinted();

            // The join and where fragments go into the first statement only, so entity filtering
            // narrows #Invoices and every later statement reads from it.
            var sql = "SET NOCOUNT ON; "
                      + "SELECT SdInvoices.InvoiceID INTO #Invoices FROM SdInvoices WITH (NOLOCK) " + pJoinStr
                      + " WHERE SdInvoices.IsCancelled = @IsCancelled" + getDateFilter() + pWhereStr + ";"
                      + getInvoiceLinesSql()
                      + getInvoiceRowsSql(includeResponsibleEmployee)
                      + " SELECT InvoiceID, ProductID, ProductTypeID, LevyID, ExpenseTypeID, PaymentTypeID, Amount FROM #InvoiceLines;"
                      + getItemNamesSql()
                      + " DROP TABLE #InvoiceLines; DROP TABLE #Invoices;";

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql, (DbTransaction)null);
                    DB.SetCommandTimeout(0);
                    addInvoiceDataParameters(DB);

                    using (var reader = await DB.ExecuteReader(true))
                    {
                        var invoiceData = new InvoiceData();
                        // Result set one holds invoice rows, two the aggregated lines, three the
                        // item names.
                        await readInvoiceRows(DB, reader, includeResponsibleEmployee, invoiceData.Invoices);
                        await moveToNextResult(reader);
                        await readInvoiceLines(DB, reader, invoiceData.Lines);
                        await moveToNextResult(reader);
                        await readItems(DB, reader, invoiceData.Items);
                        return invoiceData;
                    }
                }
            }
            catch (Exception ex)
            {
                var message = "The " + mReportDisplayName + " report could not load its invoices.";
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ReportError,
                                       message, ex, false, LordaliaLogCategory.Error);
                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Binds every parameter the batch may use, whichever entity filter was chosen.
        /// </summary>
        private void addInvoiceDataParameters(IDatabase pDB)
        {
            pDB.AddParameter("@StartDate", DbType.DateTime, mStartDate.Date, ParameterDirection.Input);
            // Extends the end to the last second of its day so the range is inclusive: an end date
            // at any time becomes that day at 23:59:59.
            pDB.AddParameter("@EndDate", DbType.DateTime, mEndDate.Date.AddDays(1).AddSeconds(-1), ParameterDirection.Input);
            pDB.AddParameter("@IsCancelled", DbType.Boolean, false, ParameterDirection.Input);
            // Compared with account type IDs by the account and company filters.
            pDB.AddParameter("@PatronAccountTypeID", DbType.Int32, 2, ParameterDirection.Input);
            pDB.AddParameter("@StaffAccountTypeID", DbType.Int32, 7, ParameterDirection.Input);
            // Item kinds are passed as their enum values, so the kind column read back in
            // readItems casts straight to ItemKind.
            pDB.AddParameter("@ProductKind", DbType.Int32, (int)ItemKind.Product, ParameterDirection.Input);
            pDB.AddParameter("@ProductTypeKind", DbType.Int32, (int)ItemKind.ProductType, ParameterDirection.Input);
            pDB.AddParameter("@LevyKind", DbType.Int32, (int)ItemKind.Levy, ParameterDirection.Input);
            pDB.AddParameter("@ExpenseKind", DbType.Int32, (int)ItemKind.Expense, ParameterDirection.Input);
            pDB.AddParameter("@PaymentKind", DbType.Int32, (int)ItemKind.Payment, ParameterDirection.Input);
        }

        /// <summary>
        /// Column indexes follow the SELECT order in getInvoiceRowsSql. Index 7 exists only when
        /// the employee column was selected, so the same flag must reach both methods.
        /// </summary>
        private async Task readInvoiceRows(IDatabase pDB, DbDataReader pReader, bool pIncludeResponsibleEmployee, List<InvoiceRow> pInvoices)
        {
            while (await pReader.ReadAsync())
            {
                var r = new InvoiceRow();
                r.InvoiceID = await pDB.SQLGetId(pReader, 0);
                r.DateCreated = await pDB.SQLGetDateTime(pReader, 1);
                r.IssueDate = await pDB.SQLGetDateTime(pReader, 2);
                r.Arrival = await pDB.SQLGetDateTime(pReader, 3);
                r.ReservationID = await pDB.SQLGetId(pReader, 4);
                r.AccountName = await pDB.SQLGetString(pReader, 5);
                r.GuestName = await pDB.SQLGetString(pReader, 6);
                r.ResponsibleEmployee = pIncludeResponsibleEmployee ? await pDB.SQLGetString(pReader, 7) : "";
                pInvoices.Add(r);
            }
        }

        /// <summary>
        /// Indexes follow the SELECT from #InvoiceLines in loadInvoiceData; each row is one summed
        /// amount per invoice and item combination.
        /// </summary>
        private async Task readInvoiceLines(IDatabase pDB, DbDataReader pReader, List<InvoiceLine> pLines)
        {
            while (await pReader.ReadAsync())
            {
                var r = new InvoiceLine();
                r.InvoiceID = await pDB.SQLGetId(pReader, 0);
                r.ProductID = await pDB.SQLGetId(pReader, 1);
                r.ProductTypeID = await pDB.SQLGetId(pReader, 2);
                r.LevyID = await pDB.SQLGetId(pReader, 3);
                r.ExpenseTypeID = await pDB.SQLGetId(pReader, 4);
                r.PaymentTypeID = await pDB.SQLGetId(pReader, 5);
                r.Amount = await pDB.SQLGetDecimal(pReader, 6);
                pLines.Add(r);
            }
        }

        /// <summary>
        /// Groups item rows by kind, creating a list the first time a kind appears. A kind with no
        /// rows gets no entry, which getItems turns into null. Rows arrive ordered by kind, name
        /// and ID, so each list, and the columns built from it, is in name order.
        /// </summary>
        private async Task readItems(IDatabase pDB, DbDataReader pReader, Dictionary<ItemKind, List<myNameIDItem>> pItems)
        {
            while (await pReader.ReadAsync())
            {
                var kind = (ItemKind)await pDB.SQLGetId(pReader, 0);
                List<myNameIDItem> items;

                if (!pItems.TryGetValue(kind, out items))
                {
                    items = new List<myNameIDItem>();
                    pItems.Add(kind, items);
                }

                var item = new myNameIDItem();
                item.mID = await pDB.SQLGetId(pReader, 1);
                item.mName = (await pDB.SQLGetString(pReader, 2)).Trim();
                items.Add(item);
            }
        }

        /// <summary>
        /// Guards the fixed three-set read order; a missing set raises an exception instead of
        /// letting the next reader run on the wrong data.
        /// </summary>
        private async Task moveToNextResult(DbDataReader pReader)
        {
            if (!await pReader.NextResultAsync())
                throw new Exception("The invoice batch returned fewer result sets than expected.");
        }

        /// <summary>
        /// Chooses how dates filter #Invoices. EffectiveDate filters IssueDate. Cancelled keeps
        /// invoices without a reservation by creation date, plus invoices whose reservation arrives
        /// in the range. Any other value, CreatedDate included, filters DateCreated.
        /// </summary>
        private string getDateFilter()
        {
            if (mByDates == (int)ByDate.EffectiveDate)
            {
                return " AND SdInvoices.IssueDate >= @StartDate AND SdInvoices.IssueDate <= @EndDate ";
            }

            if (mByDates == (int)ByDate.Cancelled)
            {
                return " AND ((SdInvoices.ReservationID IS NULL AND SdInvoices.DateCreated >= @StartDate" +
                       " AND SdInvoices.DateCreated <= @EndDate) OR " +
                       "SdInvoices.ReservationID IN (SELECT ReservationID FROM SdReservations " +
                       "WITH (NOLOCK) WHERE SdReservations.DateArrival >= @StartDate" +
                       " AND SdReservations.DateArrival <= @EndDate)) ";
            }

            return " AND SdInvoices.DateCreated >= @StartDate AND SdInvoices.DateCreated <= @EndDate ";
        }

        /// <summary>
        /// Sums the amounts of non-cancelled invoice transactions per invoice and per combination
        /// of product, product type, levy, expense type and payment type into #InvoiceLines. The
        /// product type comes from the product join, so it is null for lines without a product.
        /// </summary>
        private string getInvoiceLinesSql()
        {
            return " SELECT IT.InvoiceID, T.ProductID, P.ProductTypeID, T.LevyID, T.ExpenseTypeID"
                   + ", T.PaymentTypeID, SUM(IT.Amount) AS Amount INTO #InvoiceLines"
                   + " FROM #Invoices I INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK) ON IT.InvoiceID = I.InvoiceID"
                   + " INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = IT.TransactionID"
                   + " LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID"
                   + " WHERE IT.IsCancelled = @IsCancelled"
                   + " GROUP BY IT.InvoiceID, T.ProductID, P.ProductTypeID, T.LevyID, T.ExpenseTypeID, T.PaymentTypeID;";
        }

        /// <summary>
        /// Returns one row per invoice in #Invoices, ordered by ID, with arrival date, account name
        /// and the reservation contact's name as "first last". Names are null when no contact or
        /// user matches, and addInvoiceRows falls back on that. The employee column and its join
        /// are added only when pIncludeResponsibleEmployee is set, which changes the column count.
        /// </summary>
        private string getInvoiceRowsSql(bool pIncludeResponsibleEmployee)
        {
            var accountTable = SdlCache.GetSharedTableName("SdAccounts");
            var contactTable = SdlCache.GetSharedTableName("SdContacts");
            return " SELECT SdInvoices.InvoiceID, SdInvoices.DateCreated, SdInvoices.IssueDate"
                   + ", R.DateArrival AS Arrival, SdInvoices.ReservationID, ACC.Name AS AccountName"
                   + ", CASE WHEN C.ContactID IS NULL THEN NULL ELSE ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '') END AS GuestName"
                   + (pIncludeResponsibleEmployee ? ", CASE WHEN U.UserID IS NULL THEN NULL ELSE ISNULL(U.Firstname, '') + ' ' + ISNULL(U.Lastname, '') END AS ResponsibleEmployee" : "")
                   + " FROM #Invoices I INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = I.InvoiceID"
                   + " LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = SdInvoices.ReservationID"
                   + " LEFT JOIN " + contactTable + " C WITH (NOLOCK) ON C.ContactID = R.ContactID"
                   + " LEFT JOIN " + accountTable + " ACC WITH (NOLOCK) ON ACC.AccountID = SdInvoices.AccountID"
                   + (pIncludeResponsibleEmployee ? " LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = R.Responsible_UserID" : "")
                   + " ORDER BY SdInvoices.InvoiceID;";
        }

        /// <summary>
        /// Returns one name row per distinct item ID used in #InvoiceLines, tagged with its kind
        /// parameter and ordered by kind, name and ID. Products, levies, expense types and payment
        /// types keep IDs that have no name row through a left join. Product types come only from
        /// rows present in SdlProductTypes.
        /// </summary>
        private string getItemNamesSql()
        {
            return " SELECT Kind, ItemID, ItemName FROM ("
                   + " SELECT @ProductKind AS Kind, L.ProductID AS ItemID, (P.Name + ' - ' + P.Description) AS ItemName"
                   + " FROM (SELECT DISTINCT ProductID FROM #InvoiceLines WHERE ProductID IS NOT NULL) L"
                   + " LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = L.ProductID"
                   + " UNION ALL SELECT @ProductTypeKind, PT.ProductTypeID, PT.Name"
                   + " FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID IN (SELECT ProductTypeID FROM #InvoiceLines)"
                   + " UNION ALL SELECT @LevyKind, L.LevyID, V.Name"
                   + " FROM (SELECT DISTINCT LevyID FROM #InvoiceLines WHERE LevyID IS NOT NULL) L"
                   + " LEFT JOIN SdlLevies V WITH (NOLOCK) ON V.LevyID = L.LevyID"
                   + " UNION ALL SELECT @ExpenseKind, L.ExpenseTypeID, E.Name"
                   + " FROM (SELECT DISTINCT ExpenseTypeID FROM #InvoiceLines WHERE ExpenseTypeID IS NOT NULL) L"
                   + " LEFT JOIN SdlExpenseTypes E WITH (NOLOCK) ON E.ExpenseTypeID = L.ExpenseTypeID"
                   + " UNION ALL SELECT @PaymentKind, L.PaymentTypeID, Y.Name"
                   + " FROM (SELECT DISTINCT PaymentTypeID FROM #InvoiceLines WHERE PaymentTypeID IS NOT NULL) L"
                   + " LEFT JOIN SdlPaymentTypes Y WITH (NOLOCK) ON Y.PaymentTypeID = L.PaymentTypeID"
                   + " ) Items ORDER BY Kind, ItemName, ItemID;";
        }

        /// <summary>
        /// Employee names are printed only for the All entity with the checkbox set; other entities
        /// with the checkbox get an empty Responsible Employee column.
        /// </summary>
        private bool isResponsibleEmployeePrinted()
        {
            return mReportDisplayName == "All Invoices" && mRespEmployee;
        }

        /// <summary>
        /// Null for a kind with no rows, which addGroup treats as no group.
        /// </summary>
        private myNameIDItem[] getItems(Dictionary<ItemKind, List<myNameIDItem>> pItems, ItemKind pKind)
        {
            List<myNameIDItem> items;
            return pItems.TryGetValue(pKind, out items) ? items.ToArray() : null;
        }

        /// <summary>
        /// Groups are laid out in a fixed order: products, product types, levies, expenses,
        /// payments. For example, two products and one levy give product columns 0 and 1, product
        /// total 2, levy column 3, levy total 4, and Width 5.
        /// </summary>
        private ColumnLayout buildColumnLayout(myNameIDItem[] pProductsArray, myNameIDItem[] pProductTypesArray, myNameIDItem[] pLeviesArray, myNameIDItem[] pExpensesArray, myNameIDItem[] pPaymentsArray)
        {
            var layout = new ColumnLayout();
            layout.Products = addGroup(layout, pProductsArray);
            layout.ProductTypes = addGroup(layout, pProductTypesArray);
            layout.Levies = addGroup(layout, pLeviesArray);
            layout.Expenses = addGroup(layout, pExpensesArray);
            layout.Payments = addGroup(layout, pPaymentsArray);
            return layout;
        }

        /// <summary>
        /// Each item takes the next index in order, followed by a Total index; the post-increment
        /// hands out the current Width and then advances it. A repeated item ID would point to its
        /// last column.
        /// </summary>
        private ColumnGroup addGroup(ColumnLayout pLayout, myNameIDItem[] pItems)
        {
            if (pItems == null)
                return null;

            var group = new ColumnGroup { Items = pItems };
            foreach (var item in pItems)
                group.Columns[item.mID] = pLayout.Width++;
            group.TotalColumn = pLayout.Width++;
            pLayout.Groups.Add(group);
            return group;
        }

        /// <summary>
        /// Fixed columns come first, then each group's item columns and a bold Total, in the same
        /// order as addGroup, so amounts index k lands in report column 6 + k. The employee column,
        /// when requested, comes last.
        /// </summary>
        private List<ReportColumn> buildReportColumns(ColumnLayout pLayout)
        {
            var columns = new List<ReportColumn>()
            {
                newColumn("Invoice No.", DefaultColumnWidth, ReportBuilder.XLDrawingHorizontalAlignment.left, NoFormat, false)
                , newColumn("Capture Date", DateColumnWidth, ReportBuilder.XLDrawingHorizontalAlignment.left, DateFormat, false)
                , newColumn("Effective Date", DateColumnWidth, ReportBuilder.XLDrawingHorizontalAlignment.left, DateFormat, false)
                , newColumn("Arrivals Date", DateColumnWidth, ReportBuilder.XLDrawingHorizontalAlignment.left, DateFormat, false)
                , newColumn("Folio", FolioColumnWidth, ReportBuilder.XLDrawingHorizontalAlignment.left, NoFormat, false)
                , newColumn("Payment Responsibility", NameColumnWidth, ReportBuilder.XLDrawingHorizontalAlignment.left, NoFormat, false),
            };

            foreach (var group in pLayout.Groups)
            {
                foreach (var item in group.Items)
                    columns.Add(newColumn(item.mName, AmountColumnWidth, ReportBuilder.XLDrawingHorizontalAlignment.right, mCurrencyFormat, false));

                columns.Add(newColumn("Total", AmountColumnWidth, ReportBuilder.XLDrawingHorizontalAlignment.right, mCurrencyFormat, true));
            }

            if (mRespEmployee)
                columns.Add(newColumn("Responsible Employee", NameColumnWidth, ReportBuilder.XLDrawingHorizontalAlignment.left, NoFormat,
                                      true));

            return columns;
        }

        private ReportColumn newColumn(string pHeader, double pWidth, ReportBuilder.XLDrawingHorizontalAlignment pAlignment, string pNumberFormat, bool pBold)
        {
            return new ReportColumn { Header = pHeader, Width = pWidth, Alignment = pAlignment, NumberFormat = pNumberFormat, Bold = pBold };
        }

        /// <summary>
        /// Converts character widths to pixels and makes every header sticky. For example, 8.43
        /// characters times 9 is 75.87, which Convert.ToInt32 rounds to 76 pixels.
        /// </summary>
        private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns)
        {
            foreach (var column in pColumns)
            {
                var width = Convert.ToInt32(column.Width * PixelsPerCharacter);
                var reportColumn = mBuilder.NewColumn(column.Header, true, false, FontColor, BackColor
                                                      , 0, 0, width, 1, column.Alignment, new List<int>());
                reportColumn.Style.Sticky = true;
                pSection.Columns.Add(reportColumn);
            }
        }

        /// <summary>
        /// Builds one amount array of layout Width per invoice that has lines, adding each line to
        /// its item column and its group total. The code treats -1 as an absent ID, and a line with
        /// several IDs set is added to each matching group. Only one of the product and product
        /// type groups exists, so a product line lands in whichever was laid out.
        /// </summary>
        private Dictionary<int, decimal[]> pivotInvoiceLines(List<InvoiceLine> pLines, ColumnLayout pLayout)
        {
            var pivot = new Dictionary<int, decimal[]>();

            foreach (var line in pLines)
            {
                decimal[] amounts;
                if (!pivot.TryGetValue(line.InvoiceID, out amounts))
                {
                    amounts = new decimal[pLayout.Width];
                    pivot.Add(line.InvoiceID, amounts);
                }

                if (line.ProductID != -1)
                {
                    addToGroup(amounts, pLayout.Products, line.ProductID, line.Amount);
                    addToGroup(amounts, pLayout.ProductTypes, line.ProductTypeID, line.Amount);
                }

                if (line.LevyID != -1)
                    addToGroup(amounts, pLayout.Levies, line.LevyID, line.Amount);

                if (line.ExpenseTypeID != -1)
                    addToGroup(amounts, pLayout.Expenses, line.ExpenseTypeID, line.Amount);

                if (line.PaymentTypeID != -1)
                    addToGroup(amounts, pLayout.Payments, line.PaymentTypeID, line.Amount);
            }

            return pivot;
        }

        /// <summary>
        /// A missing group is skipped, and an ID with no column still adds to the group total, so
        /// the total can exceed the sum of the visible item columns. For example, lines of 10 and 5
        /// for two laid-out products give 10, 5 and a total of 15.
        /// </summary>
        private void addToGroup(decimal[] pAmounts, ColumnGroup pGroup, int pItemID, decimal pAmount)
        {
            if (pGroup == null)
                return;

            int column;
            if (pGroup.Columns.TryGetValue(pItemID, out column))
                pAmounts[column] += pAmount;

            pAmounts[pGroup.TotalColumn] += pAmount;
        }

        /// <summary>
        /// Writes one row per invoice in query order, then a bold grand total row when there is at
        /// least one invoice. The cells buffer is reused for every row; each slot's string is
        /// passed to the builder before the next invoice overwrites the slot.
        /// </summary>
        private void addInvoiceRows(ReportModel.Section pSection, List<ReportColumn> pColumns, List<InvoiceRow> pInvoices, Dictionary<int, decimal[]> pAmountsByInvoice, int pWidth)
        {
            var totals = new decimal[pWidth];
            // Shared all-zero array for invoices with no lines; it is only read.
            var zeroAmounts = new decimal[pWidth];
            var includeResponsibleEmployee = isResponsibleEmployeePrinted();
            var cells = new string[pColumns.Count];

            foreach (var invoice in pInvoices)
            {
                var c = 0;
                cells[c++] = invoice.InvoiceID.ToString(CultureInfo.InvariantCulture);
                cells[c++] = formatDate(invoice.DateCreated);
                cells[c++] = formatDate(invoice.IssueDate);
                // The code treats SqlDateTime.MinValue as no arrival and leaves the cell blank.
                cells[c++] = invoice.Arrival == SqlDateTime.MinValue ? "" : formatDate(invoice.Arrival);
                // Folio shows the reservation ID; -1 is treated as no reservation.
                cells[c++] = invoice.ReservationID == -1 ? "" : invoice.ReservationID.ToString(CultureInfo.InvariantCulture);

                // Payment responsibility shows the account name when present, otherwise the guest
                // name, otherwise the word "Guest".
                if (string.IsNullOrEmpty(invoice.AccountName))
                {
                    cells[c++] = string.IsNullOrEmpty(invoice.GuestName) ? "Guest" : invoice.GuestName.Trim();
                }
                else
                {
                    cells[c++] = invoice.AccountName.Trim();
                }

                decimal[] amounts;
                if (!pAmountsByInvoice.TryGetValue(invoice.InvoiceID, out amounts))
                {
                    amounts = zeroAmounts;
                }

                // Amount cells follow the six fixed ones in layout order, and each value is added
                // to the grand totals.
                for (var i = 0; i < pWidth; ++i)
                {
                    totals[i] += amounts[i];
                    cells[c++] = formatAmount(amounts[i]);
                }

                // The column exists whenever mRespEmployee is set, but only the All report fills
                // it; otherwise the slot stays blank so cells line up with the columns.
                if (mRespEmployee)
                    cells[c++] = includeResponsibleEmployee ? invoice.ResponsibleEmployee.Trim() : "";

                pSection.Rows.Add(newRow(pColumns, cells, false));
            }

            // Clears the reused buffer so the total row shows only amounts, written from index 6
            // to skip the fixed columns.
            if (pInvoices.Count > 0)
            {
                for (var i = 0; i < cells.Length; ++i)
                    cells[i] = "";

                for (var i = 0; i < pWidth; ++i)
                    cells[6 + i] = formatAmount(totals[i]);

                pSection.Rows.Add(newRow(pColumns, cells, true));
            }
        }

        /// <summary>
        /// A cell is bold when either its row or its column is bold, so the Total and employee
        /// columns are bold on every row.
        /// </summary>
        private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold)
        {
            var row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
            for (var i = 0; i < pColumns.Count; ++i)
            {
                var column = pColumns[i];
                row.Cells.Add(mBuilder.NewCell(pTexts[i], -1, ReportModel.EntityTypeEnum.None, pBold || column.Bold,
                                               false, FontColor, BackColor, 0, 1, column.Alignment,
                                               column.NumberFormat, "", false));
            }

            return row;
        }

        /// <summary>
        /// Invariant culture keeps the slashes of dd/MM/yyyy whatever the thread culture is.
        /// </summary>
        private string formatDate(DateTime pDate)
        {
            return pDate.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Zero uses the cached text; other amounts are converted to double for the shared
        /// formatter.
        /// </summary>
        private string formatAmount(decimal pAmount)
        {
            return pAmount == decimal.Zero ? mZeroAmountText : mCurrencyFormatter.Format((double)pAmount, CultureInfo.InvariantCulture);
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Values are compared with the request's integer Entity.
        /// </summary>
        private enum Entity
        {
            All = 0,
            Guest = 1,
            Account = 2,
            Company = 3,
        }

        /// <summary>
        /// Compared with the request's ByDate integer in getDateFilter.
        /// </summary>
        private enum ByDate
        {
            EffectiveDate = 0,
            CreatedDate = 1,
            Cancelled = 2
        }

        /// <summary>
        /// Compared with mSummarisedBy; getInvoices may force ProductType.
        /// </summary>
        private enum SummarisedBy
        {
            Product = 0,
            ProductType = 1,
        }

        /// <summary>
        /// Holds the three result sets of the load batch.
        /// </summary>
        private sealed class InvoiceData
        {
            public List<InvoiceRow> Invoices = new List<InvoiceRow>();
            public List<InvoiceLine> Lines = new List<InvoiceLine>();
            public Dictionary<ItemKind, List<myNameIDItem>> Items = new Dictionary<ItemKind, List<myNameIDItem>>();
        }

        /// <summary>
        /// One invoice from the first result set; ResponsibleEmployee is empty when that column was
        /// not selected.
        /// </summary>
        private struct InvoiceRow
        {
            public int InvoiceID;
            public DateTime DateCreated;
            public DateTime IssueDate;
            public DateTime Arrival;
            public int ReservationID;
            public string AccountName;
            public string GuestName;
            public string ResponsibleEmployee;
        }

        /// <summary>
        /// Values start at 1, are sent to SQL as kind tags, and come back as dictionary keys in
        /// readItems.
        /// </summary>
        private enum ItemKind
        {
            Product = 1,
            ProductType = 2,
            Levy = 3,
            Expense = 4,
            Payment = 5,
        }

        /// <summary>
        /// One aggregated line; pivotInvoiceLines compares each ID field with -1 to decide which
        /// groups get the amount.
        /// </summary>
        private struct InvoiceLine
        {
            public int InvoiceID;
            public int ProductID;
            public int ProductTypeID;
            public int LevyID;
            public int ExpenseTypeID;
            public int PaymentTypeID;
            public decimal Amount;
        }

        /// <summary>
        /// Width counts amount columns only, not the fixed or employee columns; Groups keeps the
        /// layout order used for building headers.
        /// </summary>
        private sealed class ColumnLayout
        {
            public int Width;
            public ColumnGroup Products;
            public ColumnGroup ProductTypes;
            public ColumnGroup Levies;
            public ColumnGroup Expenses;
            public ColumnGroup Payments;
            public List<ColumnGroup> Groups = new List<ColumnGroup>();
        }

        /// <summary>
        /// Columns maps item ID to amounts index; TotalColumn is the group's total index.
        /// </summary>
        private sealed class ColumnGroup
        {
            public myNameIDItem[] Items;
            public Dictionary<int, int> Columns = new Dictionary<int, int>();
            public int TotalColumn;
        }

        /// <summary>
        /// Width is in characters, and Bold applies to every cell in the column.
        /// </summary>
        private sealed class ReportColumn
        {
            public string Header;
            public double Width;
            public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
            public string NumberFormat;
            public bool Bold;
        }


        /// <summary>
        /// Item ID and trimmed display name read from the item names result set.
        /// </summary>
        public struct myNameIDItem
        {
            public int mID;
            public string mName;
        }

        #endregion

    }

}
