/*
 * Builds the "Total Revenue for a Selected Period - Alternate Display" report as a spreadsheet,
 * covering a date range at the active venue. The public entry point turns the range into whole
 * days. It then runs one pass per section: reservations, company accounts and casual sales. Each
 * pass builds one SQL query, reads the result rows by column position, and writes detail rows plus
 * a bold section total. All passes write through a shared sheet object and a row/column cursor
 * held in fields, so they must run one after another. Each section adds its sums to instance total
 * fields, which the grand-total row prints last before the sheet is handed to the report
 * converter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Enums;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Keeps the sheet, the write cursor and the running grand totals as instance state. The
    /// grand-total fields start at zero with the instance and no method here sets them back to
    /// zero. The section passes and the grand total write at the current row, so they depend on the
    /// order the public method calls them in.
    /// </summary>
    public class TotalRevenueSelectedAltDisp
    {
        /// <summary>
        /// Selects the section being printed. It decides which transactions form the outer rows,
        /// how each sum subquery is tied to a row (see getTranSQL), which leading columns are
        /// selected, and how a result row is laid out on the sheet.
        /// </summary>
        private enum dataType
        {
            Reservations,
            Accounts,
            CasualSale
        }

        /// <summary>
        /// Sheet builder created anew for each report run; every cell value, format, merge and row
        /// style in this class goes through it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor, 1-based. mRow only moves down through the whole report, and mCol is set
        /// back to 1 at the start of each detail row and header.
        /// </summary>
        private int mCol, mRow;

        private DateTime mStartDate, mEndDate;

        /// <summary>
        /// Grand totals, added to once per non-empty section when its total row is written and read
        /// by printGrandTotalCustom. mTotalCharges carries the All Other Charges column.
        /// mTotalRevenue carries the Revenue Incl. Tax sum, which the grand-total row turns into
        /// revenue excluding tax by subtracting mTotalTax.
        /// </summary>
        private decimal mTotalPackage;
        private decimal mTotalPackageExtras;
        private decimal mTotalAccom;
        private decimal mTotalConf;
        private decimal mTotalNonTaxCharges;
        private decimal mTotalCharges;
        private decimal mTotalRevenue;
        private decimal mTotalTax;
        private decimal mTotalExpenses;
        private decimal mTotalRefund;
        /// <summary>
        /// Only the reservation section adds to this, since totAdults is incremented only in the
        /// reservation branch.
        /// </summary>
        private int mTotalAdults;

        /// <summary>
        /// Builds the whole report for the period and returns the converted model. Sections print
        /// in a fixed order: reservations ordered by arrival date, then accounts, then casual
        /// sales. A section whose query returns no rows writes nothing, not even its header or
        /// total.
        /// </summary>
        public async Task<ReportModel> TotalRevenueSelectedAltDispReport(DateTime pStartDate, DateTime pEndDate,
            ReservationByStruct pReservationByStruct)
        {
            // Drops the time of day so the period covers whole days. Example: a start at 09:15 and
            // an end at 14:30 on a later day become 00:00:00 of the first day and 23:59:59 of the
            // last day, which the queries compare against DateEffective.
            mStartDate = pStartDate.Date;
            mEndDate   = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // These lines go only to the converter below; nothing here writes them into the sheet.
            var description = new List<string>();
            const string header = "Total Revenue for a Selected Period - Alternate Display";
            description.Add("This report provides a comprehensive overview of all transactions within the selected period.");
            description.Add("The effective date is used for all transactions, refunds, and expenses, while the bank date is applied for payments.");
            description.Add("The report includes all Reservation-related transactions, Conference-related transactions, Point-of-Sale (POS) transactions, Casual Sales, and Company Sales.");
            // A fresh sheet for this call, with the cursor put back at the top-left cell before
            // the first section writes.
            mExcelView = new ClosedXML(header);
            mCol = 1;
            mRow = 1;

            // Each section passes an empty extra filter and the column used for ORDER BY. The
            // awaits run one after another, which the shared cursor needs because each section
            // starts writing where the previous one stopped.
            await printTransactionListDataCustom("", "SdReservations.DateArrival", "Reservations",
                dataType.Reservations, pReservationByStruct);
            await printTransactionListDataCustom("", "SdTransactions_1.AccountID", "Accounts", dataType.Accounts,
                pReservationByStruct);
            await printTransactionListDataCustom("", "SdTransactions_1.ReservationID", "Casual Sales",
                dataType.CasualSale, pReservationByStruct);
            
            // Runs after all three sections so the instance totals already hold every section's
            // sums.
            printGrandTotalCustom();

            // The period is passed on as the caller gave it, not as the day-rounded values held in
            // mStartDate and mEndDate.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Runs one section. It builds a single SELECT for pDataType, executes it with the period
        /// parameters, and writes one sheet row per result row, or per run of equal invoice IDs for
        /// casual sales. It then writes a bold total row and adds the section sums to the
        /// grand-total fields. Columns are read by position, so the SELECT column order built here
        /// and the reading order in the loop must change together.
        /// </summary>
        private async Task printTransactionListDataCustom(string pFilterSQL, string pOrderBy, string pGroupName,
            dataType pDataType, ReservationByStruct pReservationByStruct)
        {
            DateTime BusDate = Methods.GetCurrentDate();

            string billingInst = "";

            //Initialize counters
            int totAdults = 0;
            // The plain names hold one row's values and the tot... names the section sums. For
            // casual sales the row values act as accumulators across a run of result rows; for the
            // other sections each row overwrites them.
            var tax = 0.0M;
            var packages = 0.0M;
            var packagesExtras = 0.0M;
            var accom = 0.0M;
            var conf = 0.0M;
            var nonTaxCharges = 0.0M;
            var otherCharges = 0.0M;
            var expenses = 0.0M;
            var refund = 0.0M;
            var totTax = 0.0M;
            var totPackages = 0.0M;
            var totPackagesExtras = 0.0M;
            var totAccom = 0.0M;
            var totConf = 0.0M;
            var totNonTaxCharges = 0.0M;
            var totOherCharges = 0.0M;
            var totExpenses = 0.0M;
            var totRefund = 0.0M;
            // index is the read position in the current result row. g receives the reservation ID
            // of the current row, and d its head count.
            int d, g = -1, index = 0;

            // Set on the first result row so the section header is written only when the section
            // has data; it also decides whether the total row is written.
            bool headerAdded = false;

            var Sql = "";

            try
            {
                #region Select

                // Account columns: the distinct AccountID, a list of that account's non-cancelled
                // invoices with no reservation, and the account name. FOR XML PATH('') joins the
                // ', '+ID pieces and STUFF removes only the first character, so the list keeps a
                // leading space, e.g. ' 12, 15', which the write trims. ltrim is needed because
                // str() pads numbers on the left.
                if (pDataType == dataType.Accounts)
                    Sql = Sql +
                          " SELECT DISTINCT(SdTransactions_1.AccountID),(STUFF((SELECT ', ' + ltrim(str(InvoiceID)) FROM SdInvoices WITH (NOLOCK) WHERE IsCancelled=" +
                          DatabaseHandler.SQLBoolean(false) +
                          " AND ReservationID IS NULL AND AccountID IS NOT NULL AND AccountID=SdTransactions_1.AccountID FOR XML PATH ('')), 1, 1, '')), (SELECT " +
                          SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " +
                          SdlCache.GetSharedTableName("SdAccounts") +
                          " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") +
                          ".AccountID = SdTransactions_1.AccountID),";
                else if (pDataType == dataType.CasualSale)
                    Sql = Sql +
                          " SELECT (SdTransactions_1.ReservationID),(STUFF((SELECT ',' + ltrim(str(SdInvoices.InvoiceID)) FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.IsCancelled=" +
                          DatabaseHandler.SQLBoolean(false) +
                          " AND SdInvoices.ReservationID IS NULL AND SdInvoices.Conf_ReservationID IS NULL AND SdInvoices.AccountID IS NULL AND SdInvoices.InvoiceID in (SELECT sxinvoicetransaction.invoiceid FROM sxinvoicetransaction WITH (NOLOCK) WHERE sxinvoicetransaction.transactionID=SdTransactions_1.transactionid) FOR XML PATH ('')), 1, 1, '')),";
                else if (pDataType == dataType.Reservations)
                    Sql = Sql +
                          " SELECT DISTINCT(SdReservations.ReservationID),(STUFF((SELECT ',' + ltrim(str(SdInvoices.InvoiceID)) FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.IsCancelled=" +
                          DatabaseHandler.SQLBoolean(false) +
                          " AND ((SdInvoices.ReservationID IS NOT NULL AND SdInvoices.Conf_ReservationID IS NULL AND SdInvoices.ReservationID=SdTransactions_1.ReservationID) OR (SdInvoices.Conf_ReservationID IS NOT NULL AND SdInvoices.Conf_ReservationID=SdTransactions_1.ReservationID)) FOR XML PATH ('')), 1, 1, '')),SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Other_AccountID,(SELECT TOP 1 ( " +
                          SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " +
                          SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " +
                          SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " +
                          SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID),SdReservations.ReservationStatusID,SdReservations.IsActive,SdReservations.NoShow,((CASE WHEN SdReservations.ChargeMaster = " +
                          DatabaseHandler.SQLBoolean(true) +
                          " AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(S1.Adults) FROM SdReservations S1 WITH (NOLOCK) WHERE S1.Group_ReservationID = SdReservations.Group_ReservationID) ELSE SdReservations.Adults END) + (CASE WHEN SdReservations.ChargeMaster = " +
                          DatabaseHandler.SQLBoolean(true) +
                          " AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(S1.Child1 + S1.Child2 + S1.Child3) FROM SdReservations S1 WITH (NOLOCK) WHERE S1.Group_ReservationID = SdReservations.Group_ReservationID) ELSE (SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) END)),(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) WHERE SdlRateNames.RateNameID = SdReservations.RateNameID AND SdReservations.RateNameID IS NOT NULL),";

                // Sum columns shared by every section. Each is a correlated subquery over
                // non-cancelled transactions at the active venue with DateEffective in the period,
                // tied to the outer row by getTranSQL. They are: the package total (any product
                // with a Package_RateNameID), then accommodation and conference product types,
                // packaged or not. For these inner joins the filters in the ON clauses act as
                // WHERE conditions, and SUM over no rows gives NULL.
                Sql = Sql +
                      " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Package_RateNameID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" +
                      getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                      " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart)," +
                      " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" +
                      getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                      " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND SdlProductTypes.ProductTypeType=" +
                      ((int) ProductTypeTypes.Accommodation).ToString() + ")," +
                      " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" +
                      getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                      " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND SdlProductTypes.ProductTypeType=" +
                      ((int) ProductTypeTypes.Conference).ToString() + "),";

                // Non-taxable charges: products with Tax1 = 0 that are neither accommodation nor
                // conference, packaged or not. For a casual sale the outer row's own Tax1 decides:
                // above 0 gives 0, otherwise the sum is taken for that single transaction.
                if (pDataType == dataType.CasualSale)
                    Sql = Sql +
                          "(CASE WHEN SdTransactions_1.Tax1 > 0 THEN 0 ELSE (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Transactionid = sdtransactions_1.transactionid AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Tax1=0)" +
                          getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                          " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" +
                          ((int) ProductTypeTypes.Accommodation).ToString() +
                          " AND SdlProductTypes.ProductTypeType<>" + ((int) ProductTypeTypes.Conference)
                              .ToString() + ")) END),";
                else
                    Sql = Sql +
                          " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Tax1=0)" +
                          getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                          " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" +
                          ((int) ProductTypeTypes.Accommodation).ToString() +
                          " AND SdlProductTypes.ProductTypeType<>" + ((int) ProductTypeTypes.Conference)
                              .ToString() + ")),";

                // All other charges: taxed (Tax1 <> 0), non-package products that are neither
                // accommodation nor conference. For casual sales a row whose Tax1 is 0 gives 0
                // here, so a casual transaction lands in at most one of the two charge columns.
                if (pDataType == dataType.CasualSale)
                    Sql = Sql +
                          " (CASE WHEN SdTransactions_1.Tax1 = 0 THEN 0 ELSE (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID and SdTransactions.Transactionid = sdtransactions_1.transactionid AND SdTransactions.Package_RateNameID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Tax1<>0)" +
                          getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                          " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" +
                          ((int) ProductTypeTypes.Accommodation).ToString() +
                          " AND SdlProductTypes.ProductTypeType<>" + ((int) ProductTypeTypes.Conference)
                              .ToString() + ")) END),";
                else
                    Sql = Sql +
                          " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Package_RateNameID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Tax1<>0)" +
                          getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                          " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" +
                          ((int) ProductTypeTypes.Accommodation).ToString() +
                          " AND SdlProductTypes.ProductTypeType<>" + ((int) ProductTypeTypes.Conference)
                              .ToString() + ")),";

                // Expenses are any transaction with an ExpenseTypeID. The refund column sums
                // payments of the cash, cheque, bank or credit card types, or of any type flagged
                // ShowRefund. A bad-debt payment is left out only when it is both on a reservation
                // and negative: -50 of bad debt on a reservation is skipped, while the same amount
                // with no reservation is kept.
                Sql = Sql +
                      " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL" +
                      getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                      " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),"

                      + " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SdTransactions.PaymentTypeID<>" +
                      ((int) PaymentType.PaymentTypes.BadDebt).ToString() +
                      ") OR (SdTransactions.ReservationID IS NULL) OR (SdTransactions.Amount >= 0)) AND (SdTransactions.PaymentTypeID = " +
                      ((int) PaymentType.PaymentTypes.CreditCard).ToString() +
                      " OR SdTransactions.PaymentTypeID = " +
                      ((int) PaymentType.PaymentTypes.Cheque).ToString() +
                      " OR SdTransactions.PaymentTypeID = " +
                      ((int) PaymentType.PaymentTypes.Bank).ToString() + " OR SdTransactions.PaymentTypeID = " +
                      ((int) PaymentType.PaymentTypes.Cash).ToString() +
                      " OR SdTransactions.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" +
                      DatabaseHandler.SQLBoolean(true) + "))" + getTranSQL(pDataType) +
                      " AND SdTransactions.VenueID = "                      + SdlCache.ActiveVenue.VenueID +
                      " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),";

                // Tax column: the sum of Tax1. For casual sales it is 0 when the outer row's Tax1
                // is 0, otherwise that transaction's Tax1.
                if (pDataType == dataType.CasualSale)
                    Sql = Sql +
                          " (CASE WHEN SdTransactions_1.Tax1 = 0 THEN 0 ELSE (SELECT SUM(SdTransactions.Tax1)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL and SdTransactions.Transactionid = sdtransactions_1.transactionid AND SdTransactions.Tax1 IS NOT NULL" +
                          getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                          " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) END),";
                else
                    Sql = Sql +
                          " (SELECT SUM(SdTransactions.Tax1)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.Tax1 IS NOT NULL" +
                          getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                          " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),";

                // Package extras: packaged products other than accommodation and conference, a
                // part of the package total column above. Its text ends with a comma, which the
                // following part must either follow with the username or, for accounts, with the
                // ORDER BY column.
                Sql = Sql +
                      " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Package_RateNameID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" +
                      getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                      " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" +
                      ((int) ProductTypeTypes.Accommodation).ToString() +
                      " AND SdlProductTypes.ProductTypeType<>" + ((int) ProductTypeTypes.Conference)
                          .ToString() + ")),";

                // Reservations add the booking user's name, then the optional columns, each of
                // which brings its own leading comma.
                if (pDataType == dataType.Reservations)
                    Sql = Sql + "(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.UserID)" +
                          getExtraFiledsSQLStr(pReservationByStruct);
                else
                {
                    // Casual sales add the transaction user's name. Accounts add nothing here,
                    // which leaves the trailing comma from the package extras column waiting for
                    // the ORDER BY column.
                    if (pDataType != dataType.Accounts)
                        Sql = Sql +
                              "(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions_1.UserID)";
                }

                // The ORDER BY column is also selected, since SQL Server requires ORDER BY items
                // to be in the select list when SELECT DISTINCT is used. Accounts get no extra
                // comma because the text already ends with one; the other sections end on a
                // column, so they need one. The value is never read by the loop.
                if (pOrderBy != "")
                    Sql = Sql + (pDataType == dataType.Accounts ? "" : ", ") + pOrderBy;

                // SdTransactions_1 is the outer alias that getTranSQL and every correlated
                // subquery refer to.
                Sql = Sql + " FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";

                // Only reservations join the reservation table; its columns feed the leading
                // fields, the status filter and the optional fields.
                if (pDataType == dataType.Reservations)
                    Sql = Sql +
                          " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions_1.ReservationID=SdReservations.ReservationID";

                Sql = Sql + " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1.VenueID = " +
                      SdlCache.ActiveVenue.VenueID;

                // Picks the section's transactions: on a reservation; on neither reservation nor
                // account (casual); or on an account but not a reservation. These three sets
                // cannot overlap, so a transaction belongs to one section at most.
                if (pDataType == dataType.Reservations)
                    Sql = Sql + " AND SdTransactions_1.ReservationID IS NOT NULL";
                else if (pDataType == dataType.CasualSale)
                    Sql = Sql +
                          " AND SdTransactions_1.ReservationID IS NULL AND SdTransactions_1.AccountID IS NULL";
                else if (pDataType == dataType.Accounts)
                    Sql = Sql +
                          " AND SdTransactions_1.ReservationID IS NULL AND SdTransactions_1.AccountID IS NOT NULL";

                // Outer rows come only from non-payment transactions in the period, so a
                // reservation or account with nothing but payments in the period gets no row.
                Sql = Sql +
                      " AND SdTransactions_1.PaymentTypeID IS NULL AND SdTransactions_1.DateEffective >= @DateArrival AND SdTransactions_1.DateEffective <= @DateDepart";

                // Status flags filter only the reservation section.
                if (pDataType == dataType.Reservations)
                    Sql = Sql + getStatusWhereString(pReservationByStruct);

                // A non-empty filter must begin with its own ' AND ...' because it is appended
                // straight after the last condition; the calls in this class all pass an empty
                // string.
                Sql = Sql + pFilterSQL;

                if (pOrderBy != "")
                    Sql = Sql + " ORDER BY " + pOrderBy;

                // The parameter names echo arrival and departure, but every date test in the query
                // compares DateEffective against them, so they carry the report period start and
                // end.
                var lParam = new List<DBParam>();
                var lclParam = new DBParam
                {
                    Name   = "@DateArrival",
                    DBType = DbType.DateTime,
                    Value  = mStartDate
                };
                lParam.Add(lclParam);

                lclParam = new DBParam
                {
                    Name   = "@DateDepart",
                    DBType = DbType.DateTime,
                    Value  = mEndDate
                };
                lParam.Add(lclParam);

                // Executes the assembled text with both parameters; dt's column positions follow
                // the SELECT order built above.
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(Sql, lParam));

                #endregion

                // Casual-sale grouping state: iD is the current row's value, lastID the value of
                // the run being summed, and currentNumberOfInvoice counts rows read so far so the
                // last row can be detected.
                int iD = -1;
                int lastID = -1;
            int currentNumberOfInvoice = 0;
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    currentNumberOfInvoice++;
                    // Each result row starts at the first sheet column and the first result
                    // column.
                    mCol = 1;
                    index = 0;

                    #region Print Table Header

                    // On a section's first row the cursor skips one row as a gap, then the
                    // optional title and the header row are written and mRow ends on the first
                    // detail row.
                    if (!headerAdded)
                    {
                        mRow++;
                        headerAdded = true;
                        printReportHeaderCustom(pGroupName, pDataType, pReservationByStruct);
                    }

                    #endregion

                    #region Print Column Data

                    // Account row: the invoice list fills merged sheet columns 1–4, and the
                    // account name goes in column 5 under Company. The mCol steps leave the cursor
                    // at column 11, so the shared money block below starts at Package Total.
                    if (pDataType == dataType.Accounts)
                    {
                        // The account ID is read only to move past result column 0.
                        DBUtils.SQLObjectGetId(dt.Rows[i][index++]);
                        mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++,
                            dt.Rows[i][index] == null
                                ? "n/a"
                                : DBUtils.SQLObjectGetString(dt.Rows[i][index]).Trim());
                        index++;
                        mCol++;
                        mCol++;
                        mCol++;
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dt.Rows[i][index]).Trim());
                        index++;
                        mCol++;
                        mCol++;
                        mCol++;
                        mCol++;
                        mCol++;
                    }
                    else if (pDataType == dataType.CasualSale)
                    {
                        // Casual sales get one sheet row per run of consecutive rows with the same
                        // result column 1 value, the invoice list read as an integer (-1 when
                        // null). With values 7, 7, 9: rows 1–2 sum into group 7; row 3 differs, so
                        // group 7 is written and cleared before row 3 is added. Row 3 is also the
                        // last row, so group 9 is written below group 7.
                        iD = dt.Rows[i][1] == DBNull.Value ? -1 : Convert.ToInt32(dt.Rows[i][1]);
                        // While lastID is not positive it is re-seeded from the current row.
                        // Leading rows with no invoice (-1) are therefore summed into the first
                        // group that has one, without a row of their own.
                        if (lastID <= 0)
                        {
                            lastID = iD;
                        }

                        // Writes the finished group at the current row: the group value in column
                        // 1, '<Cash Sale>' under Guest in column 6, and money values from column
                        // 12 on, skipping Package Extras in column 13.
                        if (lastID != iD)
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
                            mCol++;
                            mExcelView.setCellValue(mRow, mCol++, accom);
                            mCol++;
                            mExcelView.setCellValue(mRow, mCol++, conf);
                            mExcelView.setCellValue(mRow, mCol++, nonTaxCharges);
                            mExcelView.setCellValue(mRow, mCol++, otherCharges);
                            mExcelView.setCellValue(mRow, mCol++, expenses);
                            mExcelView.setCellValue(mRow, mCol++, refund);
                            // Here the revenue sum is accommodation, conference, non-taxable,
                            // other charges and expenses, with package extras added only in the
                            // Revenue Incl. Tax cell. Example: 100+0+20+50+0 = 170 with tax 15
                            // gives 155 excluding tax and 170 plus extras including tax.
                            var temp = accom + conf + nonTaxCharges + otherCharges + expenses;
                            mExcelView.setCellValue(mRow, mCol++, temp - tax);
                            mExcelView.setCellValue(mRow, mCol++, tax);
                            mExcelView.setCellValue(mRow, mCol++, temp + packagesExtras);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dt.Rows[i][9]).Trim());

                            // The section totals take the group's values. Package extras are not
                            // added to totPackagesExtras in this section.
                            totTax += tax;
                            totAccom += accom;
                            totConf += conf;
                            totNonTaxCharges += nonTaxCharges;
                            totOherCharges += otherCharges;
                            totExpenses += expenses;
                            totRefund += refund;

                            mRow++;
                            // Clears these accumulators before the current row's values are added
                            // below.
                            accom = conf      = nonTaxCharges = otherCharges = expenses = refund = tax = 0;

                            lastID = iD;
                        }

                        // Casual rows hold accommodation through package extras in result columns
                        // 3–10; column 2, the package total, is not read.
                        index   =  3;
                        accom   += DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        conf    += DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        nonTaxCharges +=
                                    DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        otherCharges +=
                                    DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        expenses += DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        refund   += DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        tax      += DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        packagesExtras +=
                                       DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        // On the last result row the open group is written, since no later row can
                        // trigger the change test. The username is read from result column 11,
                        // right after package extras.
                        if (dt.Rows.Count == currentNumberOfInvoice)
                        {
                            mCol = 1;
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
                            mCol++;
                            mExcelView.setCellValue(mRow, mCol++, accom);
                            mCol++;
                            mExcelView.setCellValue(mRow, mCol++, conf);
                            mExcelView.setCellValue(mRow, mCol++, nonTaxCharges);
                            mExcelView.setCellValue(mRow, mCol++, otherCharges);
                            mExcelView.setCellValue(mRow, mCol++, expenses);
                            mExcelView.setCellValue(mRow, mCol++, refund);
                            // This sum already includes package extras, so both revenue cells of
                            // the last group count them.
                            var temp = accom + conf + nonTaxCharges + otherCharges + expenses + packagesExtras;
                            mExcelView.setCellValue(mRow, mCol++, temp - tax);
                            mExcelView.setCellValue(mRow, mCol++, tax);
                            mExcelView.setCellValue(mRow, mCol++, temp);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());

                            totTax += tax;
                            totAccom += accom;
                            totConf += conf;
                            totNonTaxCharges += nonTaxCharges;
                            totOherCharges += otherCharges;
                            totExpenses += expenses;
                            totRefund += refund;

                            mRow++;
                        }
                    }
                    else if (pDataType == dataType.Reservations)
                    {
                        // Reservation row, sheet columns 1–10: invoice list, reservation ID,
                        // arrival and departure as dd/MM/yyyy text, billing company, guest name,
                        // status description, active state, head count and rate name.
                        mExcelView.setRowWrapText(mRow);
                        g = DBUtils.SQLObjectGetId(dt.Rows[i][index++]);
                        mExcelView.setCellValue(mRow, mCol++,
                            dt.Rows[i][index] == null
                                ? "n/a"
                                : DBUtils.SQLObjectGetString(dt.Rows[i][index]).Trim());
                        index++;
                        mExcelView.setCellValue(mRow, mCol++, g);
                        mExcelView.setCellValue(mRow, mCol++,
                            DBUtils.SQLObjectGetDateTime(dt.Rows[i][index++]).ToString("dd/MM/yyyy"));
                        mExcelView.setCellValue(mRow, mCol++,
                            DBUtils.SQLObjectGetDateTime(dt.Rows[i][index++]).ToString("dd/MM/yyyy"));

                        // Looks up the name for Other_AccountID, awaited once per reservation row;
                        // an empty name is shown as '<Guest>'.
                        billingInst = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(dt.Rows[i][index++]));
                        mExcelView.setCellValue(mRow, mCol++, billingInst == "" ? "<Guest>" : billingInst);

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        // The status description comes from SdlReservationStatus using the
                        // selected status ID.
                        mExcelView.setCellValue(mRow, mCol++,
                            SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(dt.Rows[i][index++]))
                                .Description);

                        var active   = DBUtils.SQLGetObjectBoolean(dt.Rows[i][index++]);
                        var noShow = DBUtils.SQLGetObjectBoolean(dt.Rows[i][index++]);

                        // Inactive reservations show Cancelled whatever NoShow holds; active ones
                        // show No Show or Active.
                        if (active)
                        {
                            if (noShow)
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

                        // The head count is converted to Int16 and added to the section's adults
                        // total as it is written.
                        totAdults += d = Convert.ToInt16(dt.Rows[i][index++]);
                        mExcelView.setCellValue(mRow, mCol++, d);
                        mExcelView.setCellValue(mRow, mCol++,
                            DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                    }

                    // Shared money block for accounts and reservations, read from the nine sum
                    // columns in SELECT order. Each row's values replace the previous row's and
                    // are added to the section totals.
                    if (pDataType != dataType.CasualSale)
                    {
                        packages = DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        accom    = DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        conf = DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        nonTaxCharges = DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        otherCharges = DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        expenses = DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        refund = DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        tax = DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);
                        packagesExtras = DBUtils.SQLObjectGetDecimal(dt.Rows[i][index++]);

                        totTax            += tax;
                        totAccom          += accom;
                        totPackages += packages;
                        totPackagesExtras += packagesExtras;
                        totConf           += conf;
                        totNonTaxCharges  += nonTaxCharges;
                        totOherCharges    += otherCharges;
                        totExpenses       += expenses;
                        totRefund         += refund;

                        // Package Total (column 11) and Package Extras (column 13) are filled only
                        // for reservations; accounts step over them so the later cells keep their
                        // positions.
                        if (pDataType == dataType.Reservations)
                            mExcelView.setCellValue(mRow, mCol++, packages);
                        else
                            mCol++;

                        mExcelView.setCellValue(mRow, mCol++, accom);

                        if (pDataType == dataType.Reservations)
                            mExcelView.setCellValue(mRow, mCol++, packagesExtras);
                        else
                            mCol++;
                        mExcelView.setCellValue(mRow, mCol++, conf);
                        mExcelView.setCellValue(mRow, mCol++, nonTaxCharges);
                        mExcelView.setCellValue(mRow, mCol++, otherCharges);
                        mExcelView.setCellValue(mRow, mCol++, expenses);
                        mExcelView.setCellValue(mRow, mCol++, refund);
                        // Revenue Incl. Tax sums accommodation, conference, non-taxable, other
                        // charges, expenses and package extras; refunds and the package total are
                        // left out. Example: 800+0+40+160+(-20)+60 = 1040 with tax 130 gives 910
                        // excluding tax.
                        var temp = accom + conf + nonTaxCharges + otherCharges + expenses + packagesExtras;
                        mExcelView.setCellValue(mRow, mCol++, temp - tax);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, temp);
                        // Accounts select no username here, so only the read position moves.
                        // Reservations and casual sales write the user name in column 22.
                        if (pDataType != dataType.Accounts) //if not Accounts
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index]).Trim());
                        index++;
                    }

                    #region Feilds

                    // Optional reservation columns. getExtraFiledsSQLStr selects them and
                    // printReportHeaderCustom titles them in this same order, so adding or moving
                    // one means changing all three places.
                    if (pDataType == dataType.Reservations)
                    {
                        if (pReservationByStruct.Nationality)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        if (pReservationByStruct.BusSource)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        if (pReservationByStruct.Province)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        if (pReservationByStruct.CarReg)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        // Booked By and Payment Resp. read the names selected through
                        // Other_AccountID and Agent_AccountID.
                        if (pReservationByStruct.BookedBy)
                        {
                            mExcelView.setCellValue(mRow, mCol++,
                                dt.Rows[i][index] == null
                                    ? "Guest"
                                    : DBUtils.SQLObjectGetString(dt.Rows[i][index]).Trim());
                            index++;
                        }

                        if (pReservationByStruct.PayResp)
                        {
                            mExcelView.setCellValue(mRow, mCol++,
                                dt.Rows[i][index] == null
                                    ? "Guest"
                                    : DBUtils.SQLObjectGetString(dt.Rows[i][index]).Trim());
                            index++;
                        }

                        if (pReservationByStruct.ResText1)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        if (pReservationByStruct.ResText2)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        if (pReservationByStruct.ResType)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        if (pReservationByStruct.ResStatus)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        if (pReservationByStruct.Remarks)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        if (pReservationByStruct.Discount)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        if (pReservationByStruct.Eta)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                        if (pReservationByStruct.Etd)
                            mExcelView.setCellValue(mRow, mCol++,
                                DBUtils.SQLObjectGetString(dt.Rows[i][index++]).Trim());
                    }


                    #endregion

                    // Casual sales move down only when a group is written above; the other
                    // sections use one sheet row per result row.
                    if (pDataType != dataType.CasualSale)
                        mRow++;

                    #endregion
                }

                // Runs only when the section had rows. It adds the section sums to the grand
                // totals, then writes a bold total row on the row after the last detail row.
                if (headerAdded)
                {
                    mTotalPackage          += totPackages;
                    mTotalPackageExtras    += totPackagesExtras;
                    mTotalAccom            += totAccom;
                    mTotalConf             += totConf;
                    mTotalNonTaxCharges    += totNonTaxCharges;
                    mTotalCharges          += totOherCharges;
                    mTotalExpenses         += totExpenses;
                    mTotalRefund           += totRefund;
                    mTotalAdults           += totAdults;
                    mTotalTax              += totTax;
                    mExcelView.setRowFontBold(mRow);

                    // Section revenue uses the same parts as the detail rows. Example: 5000
                    // accommodation, 300 conference, 0 non-taxable, 700 other, -100 expenses and
                    // 400 extras give 6300, which is added to mTotalRevenue.
                    var temp = totAccom + totConf + totNonTaxCharges + totOherCharges + totExpenses + totPackagesExtras;
                    mTotalRevenue += temp;

                    // Totals start at column 8 so 'Total' sits under Status, and each sum lines up
                    // with its header: adults at 9, package total at 11, accommodation at 12, then
                    // columns 13 to 21.
                    index = 8;

                    mExcelView.setCellValue(mRow, index++, "Total");
                    if (pDataType == dataType.Reservations)
                    {
                        mExcelView.setCellValue(mRow, index++, totAdults.ToString("0"));
                        index++;
                    }
                    else
                    {
                        index++;
                        index++;
                    }

                    if (pDataType == dataType.Reservations)
                        mExcelView.setCellValue(mRow, index++, totPackages);
                    else
                        mExcelView.setCellValue(mRow, index++, "");
                    mExcelView.setCellValue(mRow, index++, totAccom);

                    // Accounts and casual sales put a blank in Package Extras (column 13), while
                    // reservations put their sum there. Either way conference lands in column 14.
                    if (pDataType == dataType.Accounts || pDataType == dataType.CasualSale)
                        mExcelView.setCellValue(mRow, index++, "");

                    if (pDataType == dataType.Reservations)
                        mExcelView.setCellValue(mRow, index++, totPackagesExtras);

                    mExcelView.setCellValue(mRow, index++, totConf);
                    mExcelView.setCellValue(mRow, index++, totNonTaxCharges);
                    mExcelView.setCellValue(mRow, index++, totOherCharges);
                    mExcelView.setCellValue(mRow, index++, totExpenses);
                    mExcelView.setCellValue(mRow, index++, totRefund);
                    mExcelView.setCellValue(mRow, index++, temp - totTax);
                    mExcelView.setCellValue(mRow, index++, totTax);
                    mExcelView.setCellValue(mRow, index++, temp);
                    // Moves below the total row, so the next section's gap row follows it.
                    mRow++;
                }
            }
            catch (Exception Ex)
            {
                // Wraps any failure in a new exception with the same message, keeping the original
                // as the inner exception.
                throw new System.Exception(Ex.Message, Ex);
            }
        }
        #region Private


        /// <summary>
        /// Returns the clause that ties each sum subquery (alias SdTransactions) to the outer row
        /// (SdTransactions_1): the same reservation, the same transaction, or the same account. For
        /// casual sales and accounts it repeats the section's null tests, so a subquery stays
        /// inside that section's set of transactions.
        /// </summary>
        private string getTranSQL(dataType pDataType)
        {
            var tempSQL = "";

            if (pDataType == dataType.Reservations)
                tempSQL = " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.ReservationID=SdTransactions_1.ReservationID";
            else if (pDataType == dataType.CasualSale)
            {
                tempSQL = " AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL";
                // Casual-sale sums cover only the outer row's own transaction.
                tempSQL = tempSQL + " AND SdTransactions.TransactionID=SdTransactions_1.TransactionID";
            }
            else if (pDataType == dataType.Accounts)
                tempSQL = " AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.AccountID=SdTransactions_1.AccountID";

            return tempSQL;
        }


        /// <summary>
        /// Builds the optional reservation columns selected by the flags. Each piece starts with
        /// its own comma so the text can follow the Username column directly; with no flags set it
        /// returns an empty string.
        /// </summary>
        private string getExtraFiledsSQLStr(ReservationByStruct pReservationByStruct)
        {
            var tempstr = "";

            // Nationality is the country name of the reservation's contact, found through that
            // contact's CountryID.
            if (pReservationByStruct.Nationality)
                tempstr = tempstr + " , (SELECT " + SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " +
                          SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " +
                          SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT " +
                          SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " +
                          SdlCache.GetSharedTableName("SdContacts") +
                          " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") +
                          ".ContactID = SdReservations.ContactID and " + SdlCache.GetSharedTableName("SdContacts") +
                          ".ContactID IS NOT NULL)) ";

            if (pReservationByStruct.BusSource)
                tempstr = tempstr +
                          " , (SELECT SdlReferals.Name FROM SdlReferals WITH (NOLOCK) WHERE SdlReferals.ReferalID = SdReservations.ReferalID AND SdReservations.ReferalID IS NOT NULL) ";

            // Province is the contact's postal province, returned only when it is non-empty.
            if (pReservationByStruct.Province)
                tempstr = tempstr + " , (SELECT C.AddressPostalProv FROM " +
                          SdlCache.GetSharedTableName("SdContacts") +
                          " C WITH (NOLOCK) WHERE SdReservations.ContactID = C.ContactID AND LEN(C.AddressPostalProv) > 0 AND C.AddressPostalProv IS NOT NULL)";

            if (pReservationByStruct.CarReg)
                tempstr = tempstr + " ,(Select CarRegistration1 FROM " + SdlCache.GetSharedTableName("SdContacts") +
                          " C WITH (NOLOCK) WHERE C.ContactID = SdReservations.ContactID AND SdReservations.ContactID IS NOT NULL) ";

            // Booked By uses Other_AccountID, the same account the row shows as Company; Payment
            // Resp. uses Agent_AccountID.
            if (pReservationByStruct.BookedBy)
                tempstr = tempstr + " ,(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " +
                          SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " +
                          SdlCache.GetSharedTableName("SdAccounts") +
                          ".AccountID = SdReservations.Other_AccountID) ";

            if (pReservationByStruct.PayResp)
                tempstr = tempstr + " , (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " +
                          SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " +
                          SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Agent_AccountID)";

            // The column titled with the venue's ReservationText1 shows the market category name;
            // the ReservationText2 column shows UserField1.
            if (pReservationByStruct.ResText1)
                tempstr = tempstr + " ,(SELECT " + SdlCache.GetSharedTableName("SdlMarketCategories") + ".Name FROM " +
                          SdlCache.GetSharedTableName("SdlMarketCategories") + " WITH (NOLOCK) WHERE " +
                          SdlCache.GetSharedTableName("SdlMarketCategories") +
                          ".MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL)";

            if (pReservationByStruct.ResText2)
                tempstr = tempstr + " ,SdReservations.UserField1";

            if (pReservationByStruct.ResType)
                tempstr = tempstr +
                          " , (SELECT SdlReservationTypes.Description FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.ReservationTypeID = SdReservations.ReservationTypeID AND SdReservations.ReservationTypeID IS NOT NULL) ";

            if (pReservationByStruct.ResStatus)
                tempstr = tempstr +
                          " , (SELECT SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) ";

            if (pReservationByStruct.Remarks)
                tempstr = tempstr + " , SdReservations.Remarks";

            // Discount sums the reservation's Discount-type expense transactions with no date,
            // venue or cancellation test, so it covers the whole reservation rather than the
            // report period.
            if (pReservationByStruct.Discount)
                tempstr = tempstr + " , (SELECT SUM (SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ExpenseTypeID = " +
                ((int)ExpenseTypeConsts.Discount).ToString() +
                " AND SdTransactions.ReservationID = SdReservations.ReservationID)";

            // ETA and ETD take the ETA/ETD values when Is24Hours is true, and StartTime/EndTime
            // otherwise.
            if (pReservationByStruct.Eta)
                tempstr = tempstr + " , CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) +
                          " THEN ETA ELSE StartTime END";
            if (pReservationByStruct.Etd)
                tempstr = tempstr + " , CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) +
                          " THEN ETD ELSE EndTime END";

            return tempstr;
        }


        /// <summary>
        /// Builds extra WHERE conditions from the status flags. Each unticked flag excludes one
        /// status ID, except Tentative, which instead keeps only rows with IsTentative false.
        /// Example: with only Confirmed and InHouse ticked, provisional, tentative, active-out,
        /// checked-out and day-use reservations are dropped.
        /// </summary>
        private string getStatusWhereString(ReservationByStruct pReservationByStruct)
        {
            var tempstr = "";

            if (!pReservationByStruct.Provisional)
                tempstr = tempstr + " AND SdReservations.ReservationStatusID <> " +
                          ((int) ReservationStatus.ReservationStatuses.Provisional).ToString();
            
            if (!pReservationByStruct.Tentative)
                tempstr = tempstr + " AND (SdReservations.IsTentative " +
                          "= " + DatabaseHandler.SQLBoolean(false) + ")";

            if (!pReservationByStruct.Confirmed)
                tempstr = tempstr + " AND SdReservations.ReservationStatusID <> " +
                          ((int) ReservationStatus.ReservationStatuses.Confirmed).ToString();
            
            if (!pReservationByStruct.InHouse)
                tempstr = tempstr + " AND SdReservations.ReservationStatusID <> " +
                          ((int) ReservationStatus.ReservationStatuses.StayOver).ToString();
            
            if (!pReservationByStruct.ActiveOut)
                tempstr = tempstr + " AND SdReservations.ReservationStatusID <> " +
                          ((int) ReservationStatus.ReservationStatuses.ActiveOut).ToString();
            
            if (!pReservationByStruct.CheckedOut)
                tempstr = tempstr + " AND SdReservations.ReservationStatusID <> " +
                          ((int) ReservationStatus.ReservationStatuses.CheckedOut).ToString();

            // Day-use reservations are excluded whatever the flags say.
            tempstr = tempstr + " AND SdReservations.ReservationStatusID <> " +
                      ((int) ReservationStatus.ReservationStatuses.DayUse).ToString();
            
            return tempstr;
        }

        /// <summary>
        /// Writes the section header at mRow: a bold title row when pGroupName is not blank, then a
        /// bold, wrapped, 24-high header row registered in the column-headers range. Alongside each
        /// title it sets that column's format, font size, alignment and width. It leaves mRow on
        /// the first detail row and mCol at 1.
        /// </summary>
        private void printReportHeaderCustom(string pGroupName, dataType pDataType,
            ReservationByStruct pReservationByStruct)
        {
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
            // Text format keeps the invoice list in column 1 as written rather than as a number.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            // Invoice, Folio, Arrival, Departure, Rate and the two package titles are shown only
            // for reservations; other sections get blank titles there.
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Invoice" : "");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Folio " : "");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Arrival" : "");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Departure" : "");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Company");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Reservation Status");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Status");
            // The head-count column uses a whole-number format and is centred.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 14);
            mExcelView.setCellValue(mRow, mCol++, "Adults and Children");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Rate / Package sold" : "");
            // Money columns from Package Total through Revenue Incl. Tax use the sheet's currency
            // format and right alignment.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++,
                pDataType == dataType.Reservations ? "Package Total (Excl. Levies)" : "");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Accom");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++,
                pDataType == dataType.Reservations ? "Package Extras (Excl. Levies)" : "");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Conference");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Non-Taxable Charges");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "All Other Charges");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Expenses");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Refunds");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Revenue Excl. Tax");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Tax");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Revenue Incl. Tax");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8.00);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Username");

            // Optional titles follow Username from column 23 on, in the order the optional columns
            // are selected and read. They depend only on the flags, so they also appear in the
            // account and casual headers.
            if (pReservationByStruct.Nationality)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Nationality");
            }

            if (pReservationByStruct.BusSource)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Business Source");
            }

            if (pReservationByStruct.Province)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Province / State");
            }

            if (pReservationByStruct.CarReg)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 11);
                mExcelView.setCellValue(mRow, mCol++, "Car Registration");
            }

            if (pReservationByStruct.BookedBy)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Booked By");
            }

            if (pReservationByStruct.PayResp)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Payment Resp.");
            }

            if (pReservationByStruct.ResText1)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                // This title is the venue's configured ReservationText1 label.
                mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText1.Trim());
            }

            if (pReservationByStruct.ResText2)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText2.Trim());
            }

            if (pReservationByStruct.ResType)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Reser. Type");
            }

            if (pReservationByStruct.ResStatus)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Reser. Status");
            }

            if (pReservationByStruct.Remarks)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 30);
                mExcelView.setCellValue(mRow, mCol++, "Remarks");
            }

            if (pReservationByStruct.Discount)
            {
                // Discount is the one optional column given currency format and right alignment.
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Discount");
            }

            if (pReservationByStruct.Eta)
            {
                // ETA and ETD columns use the builder's text format.
                mExcelView.setColFormatText(mCol);
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol++, "ETA");
            }

            if (pReservationByStruct.Etd)
            {
                mExcelView.setColFormatText(mCol);
                mExcelView.setColFontSize(mCol, 8.00);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol++, "ETD");
            }

            // Leaves the cursor at column 1 of the row below the header, where the first detail
            // row goes.
            mCol = 1;
            mRow++;
        }

        /// <summary>
        /// Writes the bold grand-total row one row below the last section total. It starts at
        /// column 8 and uses the same positions as the section totals, with column 10 left blank.
        /// The excluding-tax cell is mTotalRevenue minus mTotalTax, e.g. 12000 - 1500 = 10500.
        /// </summary>
        private void printGrandTotalCustom()
        {
            // Skips one row so the grand total stands apart from the last section total.
            mRow++;
            var index = 8;

            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, index++, "Grand Total");
            // The adults total, which only reservation sections add to, is written as text with
            // format "0".
            mExcelView.setCellValue(mRow, index++, mTotalAdults.ToString("0"));
            mExcelView.setCellValue(mRow, index++, "");
            mExcelView.setCellValue(mRow, index++, mTotalPackage);
            mExcelView.setCellValue(mRow, index++, mTotalAccom);
            mExcelView.setCellValue(mRow, index++, mTotalPackageExtras);
            mExcelView.setCellValue(mRow, index++, mTotalConf);
            mExcelView.setCellValue(mRow, index++, mTotalNonTaxCharges);
            mExcelView.setCellValue(mRow, index++, mTotalCharges);
            mExcelView.setCellValue(mRow, index++, mTotalExpenses);
            mExcelView.setCellValue(mRow, index++, mTotalRefund);
            mExcelView.setCellValue(mRow, index++, mTotalRevenue - mTotalTax);
            mExcelView.setCellValue(mRow, index++, mTotalTax);
            mExcelView.setCellValue(mRow, index++, mTotalRevenue);

            mRow++;
        }

        #endregion Private
    }
}
