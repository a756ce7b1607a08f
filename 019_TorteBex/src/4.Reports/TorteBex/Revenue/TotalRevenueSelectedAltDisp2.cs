/*
 * Builds a three-section revenue spreadsheet for a date range: transactions linked to
 * reservations, account transactions with no reservation, and sales with neither, followed by a
 * grand total row. The public entry point sets the period and a new sheet, then calls the section
 * printer once per section in a fixed order. Each call builds one SQL query, reads its rows and
 * writes them under a header row at the shared row cursor mRow. Section sums are added into
 * instance fields that the grand-total printer reads last, so it must run after all three
 * sections. The finished sheet is converted into the returned report model.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Revenue
{
    /// <summary>
    /// All methods share the sheet, the row and column cursors and the running totals as instance
    /// state, so one call to the entry method must finish before another starts on the same
    /// instance. The running totals start at zero with each instance and are only ever added to.
    /// </summary>
    public class TotalRevenueSelectedAltDisp2
    {
        /// <summary>
        /// Picks both the shape of the generated SQL and the branch of the row loop that reads it
        /// back. The entry method prints the sections in the order Reservations, Accounts,
        /// CasualSale.
        /// </summary>
        private enum dataType
        {
            Reservations = 0,
            Accounts = 1,
            CasualSale = 2
        }

        /// <summary>
        /// The sheet under construction. The entry method creates it, every print method writes to
        /// it, and it is then handed to the converter.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// mCol and mRow are 1-based sheet cursors. mRow only moves forward, so each section
        /// continues below the previous one.
        /// </summary>
        int mCol;
        int mRow;
        DateTime mStartDate;
        DateTime mEndDate;


        decimal mTotalPackage;
        decimal mTotalPackageExtras;
        /// <summary>
        /// The sum of each section's revenue including tax: charges, expenses, levies and tax, but
        /// never refunds. The grand total gets its excl.-tax figure by subtracting mTotalTax from
        /// this.
        /// </summary>
        decimal mTotalRevenue;
        decimal mTotalTax;
        decimal mTotalExpenses;
        decimal mTotalRefund;
        decimal mTotalAccomExclTax;
        decimal mTotalMealCatChargesExlTax;
        decimal mTotalExtrasExclTax;
        decimal mTotalLevies;
        /// <summary>
        /// The sum of the adults-and-children column. Only the Reservations section adds to it,
        /// because only that query has the column.
        /// </summary>
        int mTotalAdults;

        /// <summary>
        /// pReservationByStruct carries the status filters and the optional extra columns for the
        /// Reservations section. The method returns only after all three sections and the grand
        /// total are written.
        /// </summary>
        public async Task<ReportModel> TotalRevenueSelectedAltDispReport2(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            mStartDate = pStartDate.Date;
            // Sets the end to one second before the midnight after the end day, so the <=
            // comparisons in the SQL take in the whole end day. An end at any time on day D
            // becomes D 23:59:59, and a start at any time becomes midnight.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            List<string> description = new List<string>();
            string header = "Total Revenue for a Selected Period - Alternate Display 2";

            description.Add("This report provides a comprehensive overview of all transactions within the selected period.");
            description.Add("The effective date is used for all transactions, refunds, and expenses, while the bank date is applied for payments.");
            description.Add("The report includes all Reservation-related transactions, Conference-related transactions, Point-of-Sale (POS) transactions, Casual Sales, and Company Sales.");

            mExcelView = new ClosedXML("Total Revenue for a Selected Period - Alternate Display 2");
            mCol = 1;
            // The first section with data moves mRow down once before its title, so row 1 stays
            // empty.
            mRow = 1;
            //Reservation Transactions
            await printTransactionListDataCustom("", "SdReservations.DateArrival", "Reservations", dataType.Reservations, pReservationByStruct);
            //Accounts Transactions
            await printTransactionListDataCustom("", "SdTransactions_1.AccountID", "Accounts", dataType.Accounts, pReservationByStruct);
            //POS Transactions
            await printTransactionListDataCustom("", "SdTransactions_1.ReservationID", "Casual Sales", dataType.CasualSale, pReservationByStruct);

            //GrandTotal
            printGrandTotalCustom();
            // The converter gets the caller's original dates, not the widened window used in the
            // queries.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Builds and runs one query for the given section and writes one sheet row per result row
        /// (or per group of rows for casual sales). It then writes a bold section total row and
        /// adds the section sums to the grand-total fields. pOrderBy is appended both as an extra
        /// selected column and as the ORDER BY expression. pFilterSQL is appended unchanged to the
        /// WHERE clause, and the entry method passes an empty filter to all three calls. When the
        /// query returns no rows, nothing is written, not even the header, and the grand totals do
        /// not change.
        /// </summary>
        private async Task printTransactionListDataCustom(String pFilterSQL, String pOrderBy, String pGroupName, dataType pDataType, ReservationByStruct pReservationByStruct)
        {
            DateTime vbDate = Methods.GetCurrentDate();
            string vsCompanyName = "";
            int vnNumNights = 0;
            int totAdults = 0;
            int vnConferenceID = -1;
            int vnCol = 0;
            bool headerAdded = false;
            // The amounts without a prefix hold the current row, or for casual sales the current
            // group. The tot-prefixed ones add up the section total. mealCatChargesExlTax and
            // levies are read only from the Reservations query, so they stay 0 in the other
            // sections.
            decimal accomExclTax = 0;
            decimal mealCatChargesExlTax = 0;
            decimal totMealCatChargesExlTax = 0;
            decimal extrasExclTax = 0;
            decimal totExtrasExclTax = 0;
            decimal tax = 0;
            decimal expenses = 0;
            decimal refund = 0;
            decimal levies = 0;
            decimal totLevies = 0;
            decimal totTax = 0;
            decimal totAccomExclTax = 0;
            decimal totExpenses = 0;
            decimal totRefund = 0;
            bool inc = false;

            string vsSQL = "";
            try
            {
                // The SELECT list is built piece by piece, and the row loop reads it back by
                // position. Any column added, removed or moved here must be matched in the vnCol
                // reads below. Each piece ends with a comma that the next piece relies on.
                if (pDataType == dataType.Accounts)
                {
                    // Accounts columns are 0 account ID, 1 invoice list, 2 account name, then the
                    // shared amount columns. The invoice list joins the account's non-cancelled
                    // invoices that have no reservation, separated by ', '. STUFF removes only the
                    // first character, so ", 101, 102" becomes " 101, 102", and the Trim when the
                    // cell is written removes the leading space. DISTINCT applies to the whole
                    // selected row.
                    vsSQL = vsSQL + " SELECT DISTINCT(SdTransactions_1.AccountID),"
                                + "(STUFF((SELECT ', ' + ltrim(str(InvoiceID)) FROM SdInvoices WITH (NOLOCK) "
                                + "WHERE IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND ReservationID IS NULL AND AccountID IS NOT NULL AND AccountID=SdTransactions_1.AccountID "
                                + "FOR XML PATH ('')), 1, 1, '')), "
                                + "(SELECT " + SdlCache.GetSharedTableName("SdAccounts")
                                + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts")
                                + " WITH (NOLOCK) "
                                + "WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions_1.AccountID),";
                }
                else if (pDataType == dataType.CasualSale)
                {
                    // Casual-sale columns are 0 the outer ReservationID, which the WHERE clause
                    // below keeps null, and 1 the comma-joined non-cancelled invoices linked to
                    // this transaction that have no reservation, conference reservation or
                    // account. There is no DISTINCT, so each transaction gives its own row and the
                    // grouping happens in the loop.
                    vsSQL = vsSQL + " SELECT (SdTransactions_1.ReservationID),"
                                + "(STUFF((SELECT ',' + ltrim(str(SdInvoices.InvoiceID)) FROM SdInvoices WITH (NOLOCK) "
                                + "WHERE SdInvoices.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdInvoices.ReservationID IS NULL AND SdInvoices.Conf_ReservationID IS NULL AND SdInvoices.AccountID IS NULL " +
                                "AND SdInvoices.InvoiceID in (SELECT sxinvoicetransaction.invoiceid FROM sxinvoicetransaction WITH (NOLOCK) WHERE sxinvoicetransaction.transactionID=SdTransactions_1.transactionid) " +
                                "FOR XML PATH ('')), 1, 1, '')),";
                }
                else if (pDataType == dataType.Reservations)
                {
                    // Reservations columns 0 to 12 are reservation ID, invoice list, ESD invoice
                    // numbers, exchange rate, arrival, departure, Other_AccountID, contact name,
                    // status ID, IsActive, NoShow, head count and rate name. The invoice list
                    // covers non-cancelled invoices held on the reservation directly or as its
                    // conference reservation. ESD numbers are gathered from every invoice of the
                    // reservation, with no IsCancelled condition. For a charge-master reservation
                    // in a group, the head count is summed over the whole group: reservations with
                    // 2 adults plus 1 child and with 2 adults give 5.
                    vsSQL = vsSQL + " SELECT DISTINCT(SdReservations.ReservationID),"
                                + "(STUFF((SELECT ',' + ltrim(str(SdInvoices.InvoiceID)) FROM SdInvoices WITH (NOLOCK) "
                                + "WHERE SdInvoices.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND ((SdInvoices.ReservationID IS NOT NULL AND SdInvoices.Conf_ReservationID IS NULL AND SdInvoices.ReservationID=SdTransactions_1.ReservationID) "
                                + "OR (SdInvoices.Conf_ReservationID IS NOT NULL AND SdInvoices.Conf_ReservationID=SdTransactions_1.ReservationID)) FOR XML PATH ('')), 1, 1, '')),(SELECT STRING_AGG(I.ESDInvoiceNumber, ',') FROM SdInvoices I WHERE I.ReservationID = SdReservations.ReservationID) AS ESDInvoiceNo " +
                                ",SdReservations.CurrencyRate AS ExchangeRate " +
                                ",SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Other_AccountID,(SELECT TOP 1 ( " + SdlCache.GetSharedTableName("SdContacts")
                                + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts")
                                + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts")
                                + " WITH (NOLOCK) "
                                + "WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID),"
                                + "SdReservations.ReservationStatusID,SdReservations.IsActive,SdReservations.NoShow,((CASE WHEN SdReservations.ChargeMaster = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(S1.Adults) FROM SdReservations S1 WITH (NOLOCK) WHERE S1.Group_ReservationID = SdReservations.Group_ReservationID) ELSE SdReservations.Adults END) + (CASE WHEN SdReservations.ChargeMaster = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(S1.Child1 + S1.Child2 + S1.Child3) FROM SdReservations S1 WITH (NOLOCK) WHERE S1.Group_ReservationID = SdReservations.Group_ReservationID) ELSE (SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) END)),(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) WHERE SdlRateNames.RateNameID = SdReservations.RateNameID AND SdReservations.RateNameID IS NOT NULL),";
                }

                // Accommodation excl. tax is the amount minus Tax1 of non-cancelled product
                // transactions whose product type has ProductTypeType 0, matched to the outer
                // row's ReservationID and dated inside the report window. Both date parameters
                // carry the report window, not the reservation's stay dates. This AccomExclTax
                // column is the first shared amount column in every section.
                vsSQL = vsSQL + "(SELECT SUM(SdTransactions.Amount - SdTransactions.Tax1) " +
                                 " FROM SdTransactions AS SdTransactions WITH (NOLOCK) " +
                                 "INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID " +
                                 "INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL " +
                                 "AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.ReservationID = SdTransactions_1.ReservationID " +
                                 "AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND SdlProductTypes.ProductTypeType = 0 ) AS AccomExclTax,";

                // Only Reservations has meal category charges. They are the amount minus Tax1 of
                // non-cancelled transactions with ProductTypeType 1 whose product has
                // MealCategoryID above 0. They are limited to transactions linked to the invoice
                // that TOP 1 picks for the reservation, and to the report window.
                if (pDataType == dataType.Reservations)
                {
                    vsSQL = vsSQL + "(SELECT SUM(T.Amount - T.Tax1) FROM SdTransactions T WITH (NOLOCK) " +
                    "INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK) ON IT.TransactionID = T.TransactionID " +
                    "INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID WHERE IT.InvoiceID = (SELECT TOP 1 I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE I.ReservationID = SdReservations.ReservationID) AND T.ProductTypeType = 1 AND T.Cancel_TransactionID IS NULL  " +
                    "AND T.DateEffective >= @DateArrival AND T.DateEffective <= @DateDepart AND P.MealCategoryID > 0) AS MealCatChargesExclTax,";
                }

                // A casual sale's extras figure is 0 when the outer transaction's Tax1 is 0.
                // Otherwise it sums that same transaction when it is non-package, non-cancelled,
                // taxed, at the active venue and in the window, and its product type is neither
                // ProductTypeType 0 nor 2.
                if (pDataType == dataType.CasualSale)
                {
                    vsSQL = vsSQL + " (CASE WHEN SdTransactions_1.Tax1 = 0 THEN 0 ELSE "
                                + "(SELECT SUM(SdTransactions.Amount - SdTransactions.Tax1) "
                                + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
                                + "INNER JOIN SdlProducts WITH (NOLOCK) "
                                + "ON SdTransactions.ProductID=SdlProducts.ProductID "
                                + "INNER JOIN SdlProductTypes WITH (NOLOCK) "
                                + "ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID and SdTransactions.Transactionid = sdtransactions_1.transactionid AND SdTransactions.Package_RateNameID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Tax1<>0)"
                                + getTranSQL(pDataType)
                                + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
                                + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" + 0.ToString() + " AND SdlProductTypes.ProductTypeType<>" + 2.ToString() + ")) END),";
                }
                else
                {
                    // Other charges for Reservations and Accounts are the amount minus Tax1 of
                    // non-package, non-cancelled, taxed product transactions, tied to the outer
                    // row by getTranSQL, at the active venue and in the window. ProductTypeType 0
                    // and 2 are excluded, so accommodation rows counted in the first amount column
                    // are not counted again here.
                    vsSQL = vsSQL + " (SELECT SUM(SdTransactions.Amount - SdTransactions.Tax1) "
                                + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
                                + "INNER JOIN SdlProducts WITH (NOLOCK) "
                                + "ON SdTransactions.ProductID=SdlProducts.ProductID "
                                + "INNER JOIN SdlProductTypes WITH (NOLOCK) "
                                + "ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Package_RateNameID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Tax1<>0)"
                                + getTranSQL(pDataType)
                                + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
                                + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" + 0.ToString() + " AND SdlProductTypes.ProductTypeType<>" + 2.ToString() + ")),";
                }

                // Expenses are the amount minus Tax1 of non-cancelled transactions that carry an
                // ExpenseTypeID, tied to the outer row and filtered by venue and window like the
                // charges above.
                vsSQL = vsSQL + " (SELECT SUM(SdTransactions.Amount - SdTransactions.Tax1) "
                                + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
                                + "WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL"
                                + getTranSQL(pDataType)
                                + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
                                + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),";

                // Refunds are summed at full amount from non-cancelled payment transactions of the
                // listed payment types, or of any type flagged ShowRefund. The bracketed OR drops
                // only rows that at once have PaymentTypeID 31, a reservation and a negative
                // amount. This column is shown on the sheet but never enters any revenue total.
                vsSQL = vsSQL + " (SELECT SUM(SdTransactions.Amount) "
                            + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
                            + "WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL "
                            + "AND ("
                            + "(SdTransactions.PaymentTypeID<>" + 31.ToString() + ") "
                            + "OR (SdTransactions.ReservationID IS NULL) "
                            + "OR (SdTransactions.Amount >= 0)"
                            + ") AND (SdTransactions.PaymentTypeID = " + 25.ToString() + " " //normal refund
                            + "OR SdTransactions.PaymentTypeID = " + 29.ToString() + " " //discount
                            + "OR SdTransactions.PaymentTypeID = " + 27.ToString() + " " //Cost change
                            + "OR SdTransactions.PaymentTypeID = " + 28.ToString() + " " //Auto Refund
                            + "OR SdTransactions.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "))"
                            + getTranSQL(pDataType)
                            + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
                            + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),";


                // Only Reservations has levies: the full amounts of non-cancelled transactions
                // with a LevyID that are linked to the invoice TOP 1 picks for the reservation.
                // Unlike the other amount columns, this subquery has no venue or date condition.
                if (pDataType == dataType.Reservations)
                {
                    vsSQL = vsSQL + "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) " +
                    "INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK) ON IT.TransactionID = T.TransactionID " +
                    "WHERE IT.InvoiceID = (SELECT TOP 1 I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE I.ReservationID = SdReservations.ReservationID) AND LevyID IS NOT NULL AND T.Cancel_TransactionID IS NULL) AS Levies, ";
                }

                // Casual-sale tax follows the same rule as its extras column: 0 when the outer
                // transaction's Tax1 is 0, otherwise that single transaction's Tax1 when it falls
                // in the venue and window.
                if (pDataType == dataType.CasualSale)
                {
                    vsSQL = vsSQL + " (CASE WHEN SdTransactions_1.Tax1 = 0 THEN 0 ELSE (SELECT SUM(SdTransactions.Tax1) "
                                + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
                                + "WHERE SdTransactions.Cancel_TransactionID IS NULL and SdTransactions.Transactionid = sdtransactions_1.transactionid AND SdTransactions.Tax1 IS NOT NULL"
                                + getTranSQL(pDataType)
                                + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
                                + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) END),";
                }
                else
                {
                    vsSQL = vsSQL + " (SELECT SUM(SdTransactions.Tax1) "
                                + " FROM SdTransactions AS SdTransactions WITH (NOLOCK) "
                                + "WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.Tax1 IS NOT NULL"
                                + getTranSQL(pDataType)
                                + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString()
                                + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),";
                }


                // The username column follows tax for Reservations and casual sales. Accounts has
                // no username, so for Accounts the tax piece's trailing comma is the last thing
                // before the ORDER BY column. For Reservations the optional extra columns come
                // right after the username, in the order getExtraFiledsSQLStr emits them.
                if (pDataType == dataType.Reservations)
                {
                    vsSQL = vsSQL + "(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.UserID)"
                                + getExtraFiledsSQLStr(pReservationByStruct);
                }
                else if (pDataType != dataType.Accounts)
                {
                    vsSQL = vsSQL + "(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions_1.UserID)";
                }
                // Accounts gets no leading comma because its tax piece already ends in one. The
                // other two sections end with the username expression, which has no trailing
                // comma.
                if (pOrderBy != "")
                {
                    vsSQL = vsSQL + ((pDataType == dataType.Accounts) ? "" : ", ") + pOrderBy;
                }
                if (pDataType == dataType.Reservations)
                {
                    vsSQL = vsSQL + ",SdReservations.DateCreated ";
                }
                // The query is driven by transactions aliased SdTransactions_1, the alias every
                // correlated subquery refers to. Reservations also joins SdReservations so that
                // the reservation columns and status filters can be used.
                vsSQL = vsSQL + " FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";
                if (pDataType == dataType.Reservations)
                {
                    vsSQL = vsSQL + " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions_1.ReservationID=SdReservations.ReservationID";
                }
                // Only non-cancelled transactions at the active venue drive the rows. The
                // conditions that follow split them by section, so a transaction falls into
                // exactly one: with a reservation, with an account and no reservation, or with
                // neither.
                vsSQL = vsSQL + " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString();
                if (pDataType == dataType.Reservations)
                {
                    vsSQL = vsSQL + " AND SdTransactions_1.ReservationID IS NOT NULL";
                }
                else if (pDataType == dataType.CasualSale)
                {
                    vsSQL = vsSQL + " AND SdTransactions_1.ReservationID IS NULL AND SdTransactions_1.AccountID IS NULL";
                }
                else if (pDataType == dataType.Accounts)
                {
                    vsSQL = vsSQL + " AND SdTransactions_1.ReservationID IS NULL AND SdTransactions_1.AccountID IS NOT NULL";
                }
                // PaymentTypeID IS NULL keeps payments out of the driving rows. So a reservation
                // or account is listed only when it has a non-payment transaction with an
                // effective date in the window. Payments still reach the refund column through its
                // own subquery.
                vsSQL = vsSQL + " AND SdTransactions_1.PaymentTypeID IS NULL AND SdTransactions_1.DateEffective >= @DateArrival AND SdTransactions_1.DateEffective <= @DateDepart";
                if (pDataType == dataType.Reservations)
                {
                    // Status filters apply only to Reservations, because only that query joins
                    // SdReservations.
                    vsSQL = vsSQL + getStatusWhereString(pReservationByStruct);
                }
                vsSQL = vsSQL + pFilterSQL;
                if (pOrderBy != "")
                {
                    vsSQL = vsSQL + " ORDER BY " + pOrderBy;
                }

                // These two parameters are the only bound values. Venue IDs and boolean literals
                // are written into the SQL text.
                List<DBParam> sqlParameters = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@DateArrival";
                param.DBType = DbType.DateTime;
                param.Value = mStartDate;
                sqlParameters.Add(param);

                param = new DBParam();
                param.Name = "@DateDepart";
                param.DBType = DbType.DateTime;
                param.Value = mEndDate;
                sqlParameters.Add(param);

                // Runs the query and takes its table. The loop below then walks the rows in ORDER
                // BY order.
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(vsSQL, sqlParameters));

                // lastID stays -1 until the first casual-sale group opens. currentNumberOfInvoice
                // counts the rows read so far, so the last row can flush the final group.
                int pReservationID;
                int lastID = -1;
                int currentNumberOfInvoice = 0;

                // mCol (the sheet column to write) and vnCol (the result column to read) restart
                // for every row.
                foreach (DataRow mdrSdTransactions_1 in dt.Rows)
                {
                    currentNumberOfInvoice++;
                    mCol = 1;
                    vnCol = 0;
                    // The header is written only when the first row arrives, after one blank row,
                    // so an empty section leaves nothing on the sheet.
                    if (!headerAdded)
                    {
                        mRow++;
                        headerAdded = true;
                        printReportHeaderCustom(pGroupName, pDataType, pReservationByStruct);
                    }
                    // An Accounts row merges the first four sheet columns to hold the invoice
                    // list. The account name goes in sheet column 7 under Company, and the amounts
                    // start at sheet column 13 as in the other sections.
                    if (pDataType == dataType.Accounts)
                    {
                        // The account ID is read only to step vnCol past column 0; the returned
                        // value is not kept.
                        BelraBex.DBUtils.SQLObjectGetId(mdrSdTransactions_1[vnCol++]);
                        mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, mdrSdTransactions_1[vnCol] == null ? "n/a" : BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                        vnCol++;
                        mCol++;
                        mCol++;
                        mCol++;
                        mCol++;
                        mCol++;
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                        vnCol++;
                        mCol++;
                        mCol++;
                        mCol++;
                        mCol++;
                        mCol++;
                    }
                    else if (pDataType == dataType.CasualSale)
                    {


                        // Casual sales are grouped in the loop by a key read from result column 1,
                        // or -1 when it is DBNull, and consecutive rows with the same key are
                        // summed into one sheet row. For keys 5, 5, 7: rows one and two add up
                        // under 5, row three flushes group 5 and starts group 7, and the last-row
                        // check then flushes group 7.
                        pReservationID = mdrSdTransactions_1[1] == System.DBNull.Value ? -1 : Convert.ToInt32(mdrSdTransactions_1[1]);
                        // A lastID of 0 or below means no group is open yet, or the open one has
                        // key -1. The current key then becomes the group key without a flush.
                        if (lastID <= 0)
                            lastID = pReservationID;
                        // When the key changes, the finished group is written as one row and added
                        // to the section totals, the group sums are cleared, and a new group opens
                        // with the current key.
                        if (lastID != pReservationID)
                        {
                            mExcelView.setCellValue(mRow, mCol++, lastID);
                            mCol++;
                            mCol++;
                            mCol++;
                            mCol++;
                            mExcelView.setCellValue(mRow, mCol++, "<Cash Sale>");
                            mCol++;
                            mCol++;
                            mCol++;
                            mCol++;

                            mExcelView.setCellValue(mRow, mCol++, extrasExclTax);
                            mExcelView.setCellValue(mRow, mCol++, expenses);
                            mExcelView.setCellValue(mRow, mCol++, refund);
                            decimal vbTotal = accomExclTax + mealCatChargesExlTax + extrasExclTax + expenses + levies;

                            mExcelView.setCellValue(mRow, mCol++, vbTotal - tax);
                            mExcelView.setCellValue(mRow, mCol++, tax);
                            mExcelView.setCellValue(mRow, mCol++, vbTotal);
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                            totExtrasExclTax = totExtrasExclTax + extrasExclTax;
                            totTax = totTax + tax;
                            totAccomExclTax = totAccomExclTax + accomExclTax;
                            totExpenses = totExpenses + expenses;
                            totRefund = totRefund + refund;
                            mRow++;
                            accomExclTax = 0;
                            mealCatChargesExlTax = 0;
                            extrasExclTax = 0;
                            levies = 0;
                            expenses = 0;
                            refund = 0;
                            tax = 0;
                            lastID = pReservationID;
                        }


                        // Adds this transaction to the open group from result columns 2 to 6
                        // (accommodation, extras, expenses, refunds, tax). This leaves vnCol at 7,
                        // the username.
                        vnCol = 2;
                        accomExclTax = accomExclTax + BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        extrasExclTax = extrasExclTax + BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        expenses = expenses + BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        refund = refund + BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                        vnCol++;


                        // On the last result row, the open group, including the row just added, is
                        // written in the same column layout as the header and added to the section
                        // totals. When every row shares one key, this is the only flush.
                        if (dt.Rows.Count == currentNumberOfInvoice)
                        {
                            mCol = 1;
                            mExcelView.setCellValue(mRow, mCol++, lastID);
                            mCol++;
                            mCol++;
                            mCol++;
                            mCol++;
                            mCol++;
                            mCol++;

                            mExcelView.setCellValue(mRow, mCol++, "<Cash Sale>");
                            mCol++;
                            mCol++;
                            mCol++;
                            mCol++;

                            mExcelView.setCellValue(mRow, mCol++, accomExclTax);
                            mExcelView.setCellValue(mRow, mCol++, mealCatChargesExlTax);
                            mExcelView.setCellValue(mRow, mCol++, extrasExclTax);
                            mExcelView.setCellValue(mRow, mCol++, expenses);
                            mExcelView.setCellValue(mRow, mCol++, refund);
                            mExcelView.setCellValue(mRow, mCol++, levies);
                            decimal vbTotal = accomExclTax + mealCatChargesExlTax + extrasExclTax + expenses + levies + tax;

                            mExcelView.setCellValue(mRow, mCol++, vbTotal - tax);
                            mExcelView.setCellValue(mRow, mCol++, tax);
                            mExcelView.setCellValue(mRow, mCol++, vbTotal);
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            totExtrasExclTax = totExtrasExclTax + extrasExclTax;
                            totMealCatChargesExlTax = totMealCatChargesExlTax + mealCatChargesExlTax;
                            totTax = totTax + tax;
                            totAccomExclTax = totAccomExclTax + accomExclTax;
                            totExpenses = totExpenses + expenses;
                            totRefund = totRefund + refund;
                            mRow++;
                        }


                    }
                    else if (pDataType == dataType.Reservations)
                    {
                        // For a Reservations row, result columns 0 to 12 fill sheet columns 1 to
                        // 12. The invoice list comes first, then the reservation ID under Folio,
                        // and IsActive and NoShow combine into one status cell.
                        mExcelView.setRowWrapText(mRow);
                        // The reservation ID is read before the invoice list so that it can be
                        // written in the second sheet column.
                        vnConferenceID = BelraBex.DBUtils.SQLObjectGetId(mdrSdTransactions_1[vnCol++]);
                        mExcelView.setCellValue(mRow, mCol++, mdrSdTransactions_1[vnCol] == null ? "n/a" : BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, vnConferenceID);
                        vnCol++;
                        mExcelView.setCellValue(mRow, mCol++, mdrSdTransactions_1[vnCol] == null ? "n/a" : BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                        vnCol++;
                        mExcelView.setCellValue(mRow, mCol++, mdrSdTransactions_1[vnCol] == null ? "n/a" : BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                        vnCol++;
                        mExcelView.setCellValue(mRow, mCol++,
                            BelraBex.DBUtils.SQLObjectGetDateTime(mdrSdTransactions_1[vnCol]).ToString(("dd/MM/yyyy"))
                            );
                        vnCol++;
                        mExcelView.setCellValue(mRow, mCol++,
                            BelraBex.DBUtils.SQLObjectGetDateTime(mdrSdTransactions_1[vnCol]).ToString(("dd/MM/yyyy"))
                            );
                        vnCol++;
                        // The company shown is the name for Other_AccountID, fetched by a separate
                        // awaited call for each row. An empty name prints "<Guest>".
                        vsCompanyName = await GarletorAccount.GetName(BelraBex.DBUtils.SQLObjectGetId(mdrSdTransactions_1[vnCol]));
                        mExcelView.setCellValue(mRow, mCol++, vsCompanyName == "" ? "<Guest>" : vsCompanyName);
                        vnCol++;
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                        vnCol++;
                        mExcelView.setCellValue(mRow, mCol++,
                            BelraBex.SdlReservationStatus.GetReservationStatus(BelraBex.DBUtils.SQLObjectGetId(mdrSdTransactions_1[vnCol])).Description
                            );
                        vnCol++;
                        // For the status text, an inactive reservation prints "Cancelled". An
                        // active one prints "No Show" when NoShow is set, and otherwise "Active".
                        bool IsActive = BelraBex.DBUtils.SQLGetObjectBoolean(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        inc = BelraBex.DBUtils.SQLGetObjectBoolean(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        if (IsActive)
                        {
                            if (inc)
                            {
                                mExcelView.setCellValue(mRow, mCol++, "No Show");
                            }
                            else
                            {
                                mExcelView.setCellValue(mRow, mCol++, "Active");
                            }
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                        }
                        // The head count from result column 11 feeds both the section's adults
                        // total and the row's cell.
                        totAdults = totAdults + Convert.ToInt16(mdrSdTransactions_1[vnCol]);
                        vnNumNights = Convert.ToInt16(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        mExcelView.setCellValue(mRow, mCol++, vnNumNights);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                        vnCol++;
                    }
                    // This shared amount block serves Reservations and Accounts only; casual sales
                    // add up their amounts in the grouping branch above. For Accounts the reads
                    // skip meal category and levies, because that query has no such columns.
                    if (pDataType != dataType.CasualSale)
                    {
                        accomExclTax = BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        if (pDataType == dataType.Reservations)
                        {
                            mealCatChargesExlTax = BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                            vnCol++;
                        }
                        extrasExclTax = BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        expenses = BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        refund = BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        if (pDataType == dataType.Reservations)
                        {
                            levies = BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                            vnCol++;
                        }
                        tax = BelraBex.DBUtils.SQLObjectGetDecimal(mdrSdTransactions_1[vnCol]);
                        vnCol++;
                        totTax = totTax + tax;
                        totAccomExclTax = totAccomExclTax + accomExclTax;
                        totExpenses = totExpenses + expenses;
                        totRefund = totRefund + refund;
                        totMealCatChargesExlTax = totMealCatChargesExlTax + mealCatChargesExlTax;
                        totExtrasExclTax = totExtrasExclTax + extrasExclTax;
                        totLevies = totLevies + levies;

                        mExcelView.setCellValue(mRow, mCol++, accomExclTax);
                        mExcelView.setCellValue(mRow, mCol++, mealCatChargesExlTax);
                        mExcelView.setCellValue(mRow, mCol++, extrasExclTax);
                        mExcelView.setCellValue(mRow, mCol++, expenses);
                        mExcelView.setCellValue(mRow, mCol++, refund);
                        mExcelView.setCellValue(mRow, mCol++, levies);
                        // A row's total includes accommodation, meal category, other charges,
                        // expenses, levies and tax, but not refunds. For example, 1000, 200, 300,
                        // 50 and 20 with tax 150 give 1720 incl. tax and 1570 excl. tax, whatever
                        // the refund is.
                        decimal vbTotal = accomExclTax + mealCatChargesExlTax + extrasExclTax + expenses + levies + tax;
                        mExcelView.setCellValue(mRow, mCol++, vbTotal - tax);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, vbTotal);
                        // Accounts has no username column, yet vnCol still moves on. Nothing more
                        // is read for Accounts, so this has no effect.
                        if (pDataType != dataType.Accounts)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                        }
                        vnCol++;
                    }
                    // Extra columns are read in the same flag order in which getExtraFiledsSQLStr
                    // appends them and printReportHeaderCustom labels them. Changing the order in
                    // one of these three places shifts every later value.
                    if (pDataType == dataType.Reservations)
                    {

                        if (pReservationByStruct.Nationality)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }

                        if (pReservationByStruct.BusSource)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }

                        if (pReservationByStruct.Province)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }

                        if (pReservationByStruct.CarReg)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }

                        if (pReservationByStruct.BookedBy)
                        {
                            mExcelView.setCellValue(mRow, mCol++, mdrSdTransactions_1[vnCol] == null ? "Guest" : BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }

                        if (pReservationByStruct.PayResp)
                        {
                            mExcelView.setCellValue(mRow, mCol++, mdrSdTransactions_1[vnCol] == null ? "Guest" : BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }
                        if (pReservationByStruct.ResText1)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }
                        if (pReservationByStruct.ResText2)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }


                        if (pReservationByStruct.ResType)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }

                        if (pReservationByStruct.ResStatus)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }

                        if (pReservationByStruct.Remarks)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }
                        if (pReservationByStruct.Discount)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }

                        if (pReservationByStruct.Eta)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }

                        if (pReservationByStruct.Etd)
                        {
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(mdrSdTransactions_1[vnCol]).Trim());
                            vnCol++;
                        }
                    }
                    // Casual-sale rows move mRow inside their own flush blocks, so only the other
                    // sections step to the next row here.
                    if (pDataType != dataType.CasualSale)
                    {
                        mRow++;
                    }
                }

                //***********************************
                //** Print Header Totals if we have some data
                //***********************************
                if (headerAdded)
                {
                    // Section totals go into the grand-total fields only when at least one row was
                    // written.
                    mTotalAccomExclTax += totAccomExclTax;
                    mTotalMealCatChargesExlTax += totMealCatChargesExlTax;
                    mTotalExtrasExclTax += totExtrasExclTax;
                    mTotalLevies += totLevies;
                    mTotalExpenses += totExpenses;
                    mTotalRefund += totRefund;
                    mTotalAdults += totAdults;
                    mTotalTax += totTax;
                    mExcelView.setRowFontBold(mRow);
                    // Section revenue incl. tax uses the same formula as a row, every amount but
                    // refunds plus tax, and is added to mTotalRevenue before it is written.
                    decimal vbTotal = totAccomExclTax + totMealCatChargesExlTax + totExtrasExclTax + totLevies + totExpenses + totTax;
                    mTotalRevenue += vbTotal;
                    // The total row starts at sheet column 10, so "Total" sits under Status, the
                    // head count under "Adults and Children" and the amounts under their headers
                    // from column 13.
                    vnCol = 10;
                    mExcelView.setCellValue(mRow, vnCol++, "Total");

                    // Only Reservations has a head count; the other sections leave columns 11 and
                    // 12 empty.
                    if (pDataType == dataType.Reservations)
                    {
                        mExcelView.setCellValue(mRow, vnCol++, totAdults.ToString("0"));
                        vnCol++;
                    }
                    else
                    {
                        vnCol++;
                        vnCol++;
                    }

                    mExcelView.setCellValue(mRow, vnCol++, totAccomExclTax);
                    mExcelView.setCellValue(mRow, vnCol++, totMealCatChargesExlTax);
                    mExcelView.setCellValue(mRow, vnCol++, totExtrasExclTax);
                    mExcelView.setCellValue(mRow, vnCol++, totExpenses);
                    mExcelView.setCellValue(mRow, vnCol++, totRefund);
                    mExcelView.setCellValue(mRow, vnCol++, totLevies);
                    mExcelView.setCellValue(mRow, vnCol++, vbTotal - totTax);
                    mExcelView.setCellValue(mRow, vnCol++, totTax);
                    mExcelView.setCellValue(mRow, vnCol++, vbTotal);

                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // Any failure is rewrapped in a plain Exception with the same message and the
                // original as InnerException, so a caller sees only the base exception type at the
                // top level.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the condition that ties a subquery's SdTransactions rows to the outer row
        /// SdTransactions_1: the same reservation, the same single transaction for casual sales, or
        /// the same account with no reservation. It starts with " AND" so it can be appended
        /// straight after other conditions.
        /// </summary>
        private string getTranSQL(dataType pDataType)
        {
            string vsTranSQL = "";
            if (pDataType == dataType.Reservations)
            {
                vsTranSQL = " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.ReservationID=SdTransactions_1.ReservationID";
            }
            else if (pDataType == dataType.CasualSale)
            {
                vsTranSQL = " AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL";
                vsTranSQL = vsTranSQL + " AND SdTransactions.TransactionID=SdTransactions_1.TransactionID";
            }
            else if (pDataType == dataType.Accounts)
            {
                vsTranSQL = " AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.AccountID=SdTransactions_1.AccountID";
            }
            return vsTranSQL;
        }

        /// <summary>
        /// Builds the optional Reservations columns, each led by a comma, in a fixed order that the
        /// row reads and header labels follow. A struct with every flag false gives an empty
        /// string. Contacts, accounts, countries and market categories are reached through
        /// SdlCache.GetSharedTableName.
        /// </summary>
        private string getExtraFiledsSQLStr(ReservationByStruct pReservationByStruct)
        {
            string vsSQL = "";

            // Nationality is the country name of the reservation's contact, looked up through the
            // contact's CountryID.
            if (pReservationByStruct.Nationality)
                vsSQL += " , (SELECT " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " +
                BelraBex.SdlCache.GetSharedTableName("SlCountries") +
                ".CountryID = (SELECT " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " +
                BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID and " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID IS NOT NULL)) ";

            if (pReservationByStruct.BusSource)
                vsSQL += " , (SELECT SdlReferals.Name FROM SdlReferals WITH (NOLOCK) WHERE SdlReferals.ReferalID = SdReservations.ReferalID AND SdReservations.ReferalID IS NOT NULL) ";

            if (pReservationByStruct.Province)
                vsSQL += " , (SELECT C.AddressPostalProv FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE SdReservations.ContactID = C.ContactID AND LEN(C.AddressPostalProv) > 0 AND C.AddressPostalProv IS NOT NULL)";

            if (pReservationByStruct.CarReg)
                vsSQL += " ," +
                    "(Select CarRegistration1 FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID = SdReservations.ContactID AND SdReservations.ContactID IS NOT NULL) ";

            if (pReservationByStruct.BookedBy)
                vsSQL += " ," +
                    "(SELECT " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".Name" +
                    " FROM " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") +
                    " WITH (NOLOCK) " +
                    "WHERE " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Other_AccountID) ";

            if (pReservationByStruct.PayResp)
                vsSQL += " , (SELECT "
                    + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SdAccounts")
                    + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Agent_AccountID)";

            if (pReservationByStruct.ResText1)
                vsSQL += " ,(SELECT "
                    + BelraBex.SdlCache.GetSharedTableName("SdlMarketCategories") + ".Name" +
                    " FROM " + BelraBex.SdlCache.GetSharedTableName("SdlMarketCategories") +
                    " WITH (NOLOCK) " +
                    "WHERE " + BelraBex.SdlCache.GetSharedTableName("SdlMarketCategories") + ".MarketCategoryID = " +
                    "SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL)";

            if (pReservationByStruct.ResText2)
                vsSQL += " ,SdReservations.UserField1";

            if (pReservationByStruct.ResType)
                vsSQL += " , (SELECT SdlReservationTypes.Description FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.ReservationTypeID = SdReservations.ReservationTypeID AND SdReservations.ReservationTypeID IS NOT NULL) ";

            if (pReservationByStruct.ResStatus)
                vsSQL += " , (SELECT SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) ";
            if (pReservationByStruct.Remarks)
                vsSQL += " , SdReservations.Remarks";

            // Discount sums the reservation's transactions with ExpenseTypeID 5, with no date or
            // venue condition.
            if (pReservationByStruct.Discount)
                vsSQL += " , (SELECT SUM (SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ExpenseTypeID = " + 5.ToString() + " AND SdTransactions.ReservationID = SdReservations.ReservationID)";

            // ETA and ETD come from ETA/ETD when Is24Hours is true, and from StartTime/EndTime
            // otherwise.
            if (pReservationByStruct.Eta)
                vsSQL += " , CASE WHEN Is24Hours=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " THEN ETA ELSE StartTime END";

            if (pReservationByStruct.Etd)
                vsSQL += " , CASE WHEN Is24Hours=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " THEN ETD ELSE EndTime END";

            return vsSQL;
        }

        /// <summary>
        /// Each status box left unchecked excludes one ReservationStatusID; for Tentative it
        /// requires IsTentative to be false instead. Status 5 is excluded in every case, so with
        /// all boxes checked the result is just that last condition.
        /// </summary>
        private string getStatusWhereString(ReservationByStruct pReservationByStruct)
        {
            string vsStatusSQL = "";

            if (!pReservationByStruct.Provisional)
                vsStatusSQL += " AND SdReservations.ReservationStatusID <> " + 0.ToString();

            if (!pReservationByStruct.Tentative)
                vsStatusSQL += " AND (SdReservations.IsTentative = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")";

            if (!pReservationByStruct.Confirmed)
                vsStatusSQL += " AND SdReservations.ReservationStatusID <> " + 1.ToString();

            if (!pReservationByStruct.InHouse)
                vsStatusSQL += " AND SdReservations.ReservationStatusID <> " + 2.ToString();

            if (!pReservationByStruct.ActiveOut)
                vsStatusSQL += " AND SdReservations.ReservationStatusID <> " + 4.ToString();

            if (!pReservationByStruct.CheckedOut)
                vsStatusSQL += " AND SdReservations.ReservationStatusID <> " + 3.ToString();

            vsStatusSQL += " AND SdReservations.ReservationStatusID <> " + 5.ToString();
            return vsStatusSQL;
        }

        /// <summary>
        /// Writes the optional group title row, then the bold, wrapped column header row, setting
        /// each column's format, font size, alignment and width as it goes. It leaves mCol at 1 and
        /// mRow on the first data row. Each section calls it again, so column formats are reapplied
        /// with the same values and only the labels differ.
        /// </summary>
        private void printReportHeaderCustom(String pGroupName, dataType pDataType, ReservationByStruct pReservationByStruct)
        {
            // A blank group name writes no title row, so the header lands on the current row.
            if (pGroupName.Trim() != "")
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, 1, pGroupName.Trim());
            }
            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowWrapText(mRow);
            mExcelView.setRowHeight(mRow, 24);





            //invoice No

            mExcelView.setColFormat(mCol, "@"); // 1	Text
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            // Labels that apply only to reservations are left blank in the Accounts and
            // casual-sale headers, while the columns keep their formats.
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations ? "Invoice" : ""));

            mExcelView.setColFormat(mCol, "@"); // 1	Text
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations ? "Folio " : ""));

            mExcelView.setColFormat(mCol, "@"); // 1	Text
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations ? "ESDInvoiceNo " : ""));


            mExcelView.setColFormat(mCol, "@"); // 1	Text
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations ? "ExchangeRate " : ""));

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations ? "Arrival" : ""));

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations ? "Departure" : ""));

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColFormat(mCol, "@"); // 1	Text
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Reservation Status");

            mExcelView.setColFormat(mCol, "@"); // 1	Text
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Status");

            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 14);
            mExcelView.setCellValue(mRow, mCol++, "Adults and Children");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations ? "Rate / Package sold" : ""));

            // The amount columns 13 to 21 use the view's currency format. Their order must match
            // the writes in the row loop and in both total routines.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Accom (Excl. Tax & Levies)");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Meal Category Charges (Excl. Tax & Levies)");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "All Other Charges (Excl. Tax & Levies)");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Expenses");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Refunds");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Levies");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Revenue Excl. Tax");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Revenue Incl. Tax");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Username");



            // Optional labels follow the struct flags in the same order as the SQL columns. They
            // appear in every section's header, though only Reservations rows fill them.
            if (pReservationByStruct.Nationality)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Nationality");
            }

            if (pReservationByStruct.BusSource)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Business Source");
            }

            if (pReservationByStruct.Province)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Province / State");
            }

            if (pReservationByStruct.CarReg)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 11);
                mExcelView.setCellValue(mRow, mCol++, "Car Registration");
            }

            if (pReservationByStruct.BookedBy)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Booked By");
            }

            if (pReservationByStruct.PayResp)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Payment Resp.");
            }

            if (pReservationByStruct.ResText1)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                // The two free-text labels come from the active venue's ReservationText1 and
                // ReservationText2.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlCache.ActiveVenue.ReservationText1.Trim());
            }

            if (pReservationByStruct.ResText2)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlCache.ActiveVenue.ReservationText2.Trim());
            }

            if (pReservationByStruct.ResType)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Reser. Type");
            }

            if (pReservationByStruct.ResStatus)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Reser. Status");
            }

            if (pReservationByStruct.Remarks)
            {
                mExcelView.setColFormat(mCol, "@"); // 1	Text
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 30);
                mExcelView.setCellValue(mRow, mCol++, "Remarks");
            }

            if (pReservationByStruct.Discount)
            {
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Discount");
            }

            if (pReservationByStruct.Eta)
            {
                mExcelView.setColFormatText(mCol);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol++, "ETA");
            }

            if (pReservationByStruct.Etd)
            {
                mExcelView.setColFormatText(mCol);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol++, "ETD");
            }
            mCol = 1;
            mRow++;
        }

        /// <summary>
        /// Writes one bold row, after a blank row, from the running fields that each non-empty
        /// section filled. It must run after the three section calls.
        /// </summary>
        private void printGrandTotalCustom()
        {
            mRow++;
            int vnCol = 10;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, vnCol++, "Grand Total");

            // The head count comes only from the Reservations section, so it is 0 when that
            // section is empty.
            mExcelView.setCellValue(mRow, vnCol++, mTotalAdults.ToString("0"));
            mExcelView.setCellValue(mRow, vnCol++, "");

            mExcelView.setCellValue(mRow, vnCol++, mTotalAccomExclTax);
            mExcelView.setCellValue(mRow, vnCol++, mTotalMealCatChargesExlTax);
            mExcelView.setCellValue(mRow, vnCol++, mTotalExtrasExclTax);
            mExcelView.setCellValue(mRow, vnCol++, mTotalExpenses);
            mExcelView.setCellValue(mRow, vnCol++, mTotalRefund);
            mExcelView.setCellValue(mRow, vnCol++, mTotalLevies);
            // The excl.-tax grand total is the summed incl.-tax revenue minus the summed tax; for
            // example, 1720 and 150 give 1570.
            mExcelView.setCellValue(mRow, vnCol++, mTotalRevenue - mTotalTax);
            mExcelView.setCellValue(mRow, vnCol++, mTotalTax);
            mExcelView.setCellValue(mRow, vnCol++, mTotalRevenue);
            mRow++;
        }



    }
}
