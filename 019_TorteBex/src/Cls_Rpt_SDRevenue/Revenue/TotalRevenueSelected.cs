/*
 * Builds the "Total Revenue for a Selected Period" spreadsheet report as three groups stacked one
 * under another: reservation folios, account sales, and casual sales that have neither a
 * reservation nor an account. TotalRevenueSelectedReport normalises the date range and then calls
 * printTransactionListData once per group, in that fixed order. Each call builds one SQL statement
 * whose correlated subqueries sum the active venue's transactions by category within the range,
 * runs it, and writes one sheet row per result row followed by a bold totals row. The sheet writer
 * and a shared row/column cursor are kept in fields, so each group continues below the previous
 * one. printReportHeader writes a group's caption and column headings only when that group's first
 * row arrives, and the finished sheet goes to ReportConverter with the header text and description
 * lines.
 */
using ClosedXML;
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using BelraBex;
using static BelraBex.DBUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Utilities;


namespace TorteBex.Revenue
{
    /// <summary>
    /// Holds per-report state in instance fields: the sheet writer, the write cursor and the
    /// running totals. Every method reads and moves the same cursor, so calls that interleave on
    /// one instance would write into the same sheet positions.
    /// </summary>
    public class TotalRevenueSelected
    {
        /// <summary>
        /// Report-wide running totals. After each group that produced rows,
        /// printTransactionListData adds that group's sums to most of these: package, package
        /// extras, accom, conference, charges, payments, expenses, refunds, levies, commissions,
        /// beds and rooms.
        /// </summary>
        private decimal mTotalPackage = 0,
            mTotalPackageExtras = 0,
            mTotalAccom = 0,
            mTotalConf = 0,
            mTotalNonTaxCharges = 0,
            mTotalCharges = 0,
            mTotalRevenue = 0,
            mTotalPayments = 0,
            mTotalTax = 0,
            mTotalExpenses = 0,
            mTotalRefund = 0,
            mTotalLevies = 0,
            mTotalCommissions = 0,
            mTotalBeds = 0,
            mTotalRooms = 0;

        /// <summary>
        /// Report-wide guest counts. Only the reservation group produces adult and child sums; the
        /// other groups add 0.
        /// </summary>
        private int mTotalAdults = 0,
            mTotalChildren = 0;

        /// <summary>
        /// Spreadsheet under construction. It is replaced on every TotalRevenueSelectedReport call,
        /// and every printing method writes to it through the shared cursor below.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Write cursor, as a 1-based column and row. printTransactionListData and
        /// printReportHeader both move it, and each leaves mRow on the next free row so the
        /// following group or totals row lands beneath.
        /// </summary>
        private int mCol, mRow;


        /// <summary>
        /// Chooses which transactions a group covers. Reservations have a ReservationID, Accounts
        /// have an AccountID but no ReservationID, and CasualSale has neither. The value drives
        /// getTranSQL, the SELECT prefix, the row layout and the header labels.
        /// </summary>
        private enum dataType { Reservations, Accounts, CasualSale };

        /// <summary>
        /// Entry point that returns the finished report for the inclusive range pStartDate to
        /// pEndDate. pReservationByStruct supplies the reservation status filter and the optional
        /// columns added to the reservation group.
        /// </summary>
        public async Task<ReportModel> TotalRevenueSelectedReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            // Explanatory lines passed unchanged to ReportConverter along with the header text.
            List<string> description = new List<string>();

            string header = "Total Revenue for a Selected Period";

            description.Add("This report provides a comprehensive overview of all transactions within the selected period.");
            description.Add("The effective date is used for all transactions, refunds, and expenses, while the bank date is applied for payments.");
            description.Add("The report includes all Reservation-related transactions, Conference-related transactions, Point-of-Sale (POS) transactions, Casual Sales, and Company Sales.");
            // A new sheet is created on each call, so no rows from an earlier report on this
            // instance are carried over.
            mExcelView = new ClosedXML("Total Revenue for a Selected Period");

            // Starts at the top-left cell. printTransactionListData increments mRow before writing
            // the first group header, which leaves row 1 blank.
            mCol = 1;
            mRow = 1;

            // The start bound is cut to midnight and the end bound goes through ToEndOfDay. Both
            // bounds are then compared inclusively (>= and <=) against DateEffective in the SQL.
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.ToEndOfDay();

            // The groups are written in this fixed order, each below the last. The second argument
            // becomes both an extra SELECT column and the ORDER BY, and the third becomes the
            // group's bold caption.
            await printTransactionListData("", "SdReservations.DateArrival", "Reservations", dataType.Reservations, pReservationByStruct, pStartDate, pEndDate);
            await printTransactionListData("", "SdTransactions_1.AccountID", "Accounts", dataType.Accounts, pReservationByStruct, pStartDate, pEndDate);
            await printTransactionListData("", "SdTransactions_1.ReservationID", "Casual Sales", dataType.CasualSale, pReservationByStruct, pStartDate, pEndDate);

            // Just return the final report.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes one group. It builds and runs a SELECT over SdTransactions (aliased
        /// SdTransactions_1) that yields DISTINCT rows per reservation, account or casual-sale
        /// user, with correlated subqueries as columns that sum matching transactions by category.
        /// Result rows are then read strictly by position, so the column order built here and the
        /// D[index++] reads below must stay in step.
        /// </summary>
        private async Task printTransactionListData(string pFilterSQL, string pOrderBy, string pGroupName, dataType pDataType, ReservationByStruct pReservationByStruct, DateTime pStartDate, DateTime pEndDate)
        {
            // Used only as the starting value for the date locals; each reservation row overwrites
            // them.
            DateTime currentDate = Methods.GetCurrentDate();

            // Declare variables
            string confName = "", bookBy = "", payBy = "", travel = "";
            bool statusActive = false, noShow = false;

            DateTime dateCreated = currentDate.Date, dateArrival = currentDate.Date, dateDepart = currentDate.Date;

            int adult = 0, child = 0;
            // Group-level tallies that start at zero on every call. They feed this group's totals
            // row and the report-wide fields.
            int totAdults = 0, totChildren = 0;

            int resID = -1;
            int index = 0;

            decimal totBeds = 0, totRooms = 0;
            // Set on the first data row, so a group with no result rows writes neither a header
            // nor a totals row.
            bool headerAdded = false;

            // Per-row sums. Only the reservation branch assigns package and packageExtras, so for
            // the other groups they stay 0 and add nothing to the totals or to the Total and Nett
            // columns.
            decimal package = 0, packageExtras = 0, accom = 0, conf = 0,
                charges = 0, payments = 0, expenses = 0,
                refund = 0, levies = 0, commissions = 0;

            decimal totPackage = 0, totPackageExtras = 0, totAccom = 0, totConf = 0, totCharges = 0, totPayments = 0, totExpenses = 0,
                totRefund = 0, totLevies = 0, totCommissions = 0;

            // Create SQL statement
            string ss = "", sqlStr, tranSQL;

            // Fragment starting with AND that ties each inner SdTransactions subquery to the group
            // and, for reservations and accounts, to the outer row. Because it starts with AND, it
            // must follow an existing condition.
            tranSQL = getTranSQL(pDataType);

            try
            {
                // The shared contact and account table names are resolved through SdlCache and
                // interpolated into the SQL below.
                string CONT = SdlCache.GetSharedTableName("SdContacts");
                string ACCOUNTS = SdlCache.GetSharedTableName("SdAccounts");


                // Create SQL statement
                if (pDataType == dataType.Accounts)
                {
                    // Accounts prefix. Columns 0-4 are AccountID, account name, work phone, and a
                    // cell number and email taken from the account's contacts. TOP 1 keeps the
                    // contact subqueries scalar when an account has several contacts.
                    ss += $"SELECT DISTINCT(SdTransactions_1.AccountID), (SELECT {ACCOUNTS}.Name FROM {ACCOUNTS} WITH (NOLOCK) WHERE {ACCOUNTS}.AccountID = SdTransactions_1.AccountID), (SELECT TOP 1 {ACCOUNTS}.TelNumberWork FROM {ACCOUNTS} WITH (NOLOCK) WHERE {ACCOUNTS}.AccountID = SdTransactions_1.AccountID), (SELECT TOP 1 {CONT}.TelNumberCell FROM {CONT} WITH (NOLOCK) WHERE {CONT}.AccountID = SdTransactions_1.AccountID), (SELECT TOP 1 {CONT}.EmailAddress FROM {CONT} WITH (NOLOCK) WHERE {CONT}.AccountID = SdTransactions_1.AccountID),";
                }
                else if (pDataType == dataType.CasualSale)
                {
                    // Casual-sale prefix, which is only column 0: the ReservationID, NULL on every
                    // casual row. DISTINCT still applies to the whole select list, so rows are
                    // told apart by the later columns, including the user-correlated sums and the
                    // username.
                    ss += " SELECT DISTINCT(SdTransactions_1.ReservationID),";
                }
                else if (pDataType == dataType.Reservations)
                {
                    // Reservation prefix, columns 0-19 in the order the row loop reads them. The
                    // product column falls back to a FOR XML PATH list of conference-room product
                    // IDs, each followed by ', '. Contact fields use the reservation's own contact
                    // when Other_AccountID is NULL, and Account_ContactID otherwise. Adults and
                    // children are summed over all active reservations in the group when this one
                    // is ChargeMaster; for example, members with 2, 2 and 1 adults give 5.
                    ss = $"SELECT DISTINCT(SdReservations.ReservationID),ISNULL(CAST(SdReservations.ProductID AS NVARCHAR), (SELECT DISTINCT CAST(ProductID AS NVARCHAR) + ', ' AS[text()] FROM SdReservations WITH (NOLOCK) WHERE IsConfRoom = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} AND Conf_ReservationID = SdTransactions_1.ReservationID FOR XML PATH(''))),SdReservations.GroupName,SdReservations.IsActive,SdReservations.NoShow,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.IntTourOperatorID,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.DateCreated,(SELECT TOP 1 ( {CONT}.Lastname + ' ' + {CONT}.Firstname) FROM {CONT} WITH (NOLOCK) WHERE {CONT}.ContactID = SdReservations.ContactID),(SELECT TOP 1 {CONT}.TelNumberWork FROM {CONT} WITH (NOLOCK) WHERE (({CONT}.ContactID = SdReservations.ContactID) AND (SdReservations.Other_AccountID IS NULL)) OR (({CONT}.ContactID = SdReservations.Account_ContactID) AND (SdReservations.Other_AccountID IS NOT NULL))),(SELECT TOP 1 {CONT}.TelNumberCell FROM {CONT} WITH (NOLOCK) WHERE (({CONT}.ContactID = SdReservations.ContactID) AND (SdReservations.Other_AccountID IS NULL)) OR (({CONT}.ContactID = SdReservations.Account_ContactID) AND (SdReservations.Other_AccountID IS NOT NULL))),(SELECT TOP 1 {CONT}.EmailAddress FROM {CONT} WITH (NOLOCK) WHERE (({CONT}.ContactID = SdReservations.ContactID) AND (SdReservations.Other_AccountID IS NULL)) OR (({CONT}.ContactID = SdReservations.Account_ContactID) AND (SdReservations.Other_AccountID IS NOT NULL))),(SELECT TOP 1 {CONT}.EmailAddress FROM {CONT} WITH (NOLOCK) WHERE ({CONT}.ContactID = SdReservations.ContactID)),(CASE WHEN SdReservations.ChargeMaster = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(S1.Adults) FROM SdReservations S1 WITH (NOLOCK) WHERE S1.Group_ReservationID = SdReservations.Group_ReservationID AND S1.IsActive = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}) ELSE SdReservations.Adults END),(CASE WHEN SdReservations.ChargeMaster = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(S1.Child1 + S1.Child2 + S1.Child3) FROM SdReservations S1 WITH (NOLOCK) WHERE S1.Group_ReservationID = SdReservations.Group_ReservationID AND S1.IsActive = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}) ELSE (SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) END),SdReservations.IsConference,(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) WHERE SdlRateNames.RateNameID = SdReservations.RateNameID AND SdReservations.RateNameID IS NOT NULL),";
                    // Column 20, package total: every uncancelled product transaction on this
                    // reservation that carries a Package_RateNameID, whatever its product type.
                    // The range and venue conditions are attached to the INNER JOIN ON clause,
                    // which is why the appended text starts with AND.
                    ss += $" (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Package_RateNameID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" + tranSQL + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),";
                    // Column 21, package extras: the same packaged transactions, minus product
                    // type types 0 and 2. Those two types are already counted by the Accom and
                    // Conf columns below.
                    ss += $" (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Package_RateNameID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" + tranSQL + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" + 0.ToString() + " AND SdlProductTypes.ProductTypeType<>" + 2.ToString() + ")),";
                }

                // Accom: every uncancelled transaction whose product type type is 0, packaged or
                // not, since no Package_RateNameID condition applies. Because Accom and Conf
                // already include packaged rows, the row Total adds packageExtras but not package;
                // adding package would count those rows twice.
                ss += $" (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" + tranSQL + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND SdlProductTypes.ProductTypeType=" + 0.ToString() + ") AS 'Accom',";
                // Conf: built the same way as Accom, for product type type 2. No trailing comma is
                // added here, so the next fragment opens with ' ,'.
                ss += $" (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" + tranSQL + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND SdlProductTypes.ProductTypeType=" + 2.ToString() + ") AS 'Conf'";
                // Other: unpackaged product transactions (Package_RateNameID IS NULL) of any type
                // other than 0 or 2. Its filters are appended to the last join's ON clause.
                ss += " ,(SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";

                if (pDataType == dataType.CasualSale)
                {
                    // For casual sales, this join narrows the Other sum to the outer row's user.
                    ss += " INNER JOIN SdUsers WITH (NOLOCK) ON SdTransactions.UserID = SdUsers.UserID AND SdTransactions.UserID = SdTransactions_1.UserID";
                }


                ss += $" AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.Package_RateNameID IS NULL AND SdTransactions.ProductID IS NOT NULL" + tranSQL + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" + 0.ToString() + " AND SdlProductTypes.ProductTypeType<>" + 2.ToString() + ")) AS 'Other',";

                ss += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK)";

                if (pDataType == dataType.CasualSale)
                {
                    ss += " INNER JOIN SdUsers WITH (NOLOCK) ON SdTransactions.UserID = SdUsers.UserID";
                }

                // Payments: every uncancelled payment whose type has ShowRefund false, plus type
                // 31 rows that belong to a reservation and have a negative amount.
                ss += " WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SdTransactions.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")) OR ((SdTransactions.PaymentTypeID=" + 31.ToString() + ") AND (SdTransactions.ReservationID IS NOT NULL) AND (SdTransactions.Amount < 0)))" + tranSQL;

                if (pDataType == dataType.CasualSale)
                {
                    // Casual sales have no reservation or account to correlate on, so this sum is
                    // tied to the outer row's user instead.
                    ss += " AND SdTransactions.UserID = SdTransactions_1.UserID";
                }

                ss += " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) AS 'Payments' ";

                // Expenses: expense transactions of any type except 2, which is reported
                // separately as commission.
                ss += ", (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID <> " + 2.ToString() + tranSQL;

                if (pDataType == dataType.CasualSale)
                {
                    ss += " AND SdTransactions.UserID = SdTransactions_1.UserID";
                }

                ss += " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) AS 'Expenses',";
                // Refunds: payment types 25, 27, 28 and 29, or any type with ShowRefund true. The
                // leading clause keeps out negative type 31 rows on a reservation, which the
                // Payments column already counts.
                ss += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SdTransactions.PaymentTypeID<>" + 31.ToString() + ") OR (SdTransactions.ReservationID IS NULL) OR (SdTransactions.Amount >= 0)) AND (SdTransactions.PaymentTypeID = " + 25.ToString() + " OR SdTransactions.PaymentTypeID = " + 29.ToString() + " OR SdTransactions.PaymentTypeID = " + 27.ToString() + " OR SdTransactions.PaymentTypeID = " + 28.ToString() + " OR SdTransactions.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "))" + tranSQL;

                if (pDataType == dataType.CasualSale)
                {
                    ss += " AND SdTransactions.UserID = SdTransactions_1.UserID";
                }

                ss += " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) AS 'Refunds',";

                // Levies: every uncancelled transaction that carries a LevyID.
                ss += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.LevyID IS NOT NULL" + tranSQL;

                if (pDataType == dataType.CasualSale)
                {
                    ss += " AND SdTransactions.UserID = SdTransactions_1.UserID";
                }
                ss += " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) AS 'Levies',";
                // Comms: expense type 2 only. This is the complement of the Expenses filter, so
                // every expense row lands in exactly one of the two columns.
                ss += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID=" + 2.ToString() + tranSQL;

                if (pDataType == dataType.CasualSale)
                {
                    ss += " AND SdTransactions.UserID = SdTransactions_1.UserID";
                }


                ss += " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) AS 'Comms'";

                if (pDataType == dataType.Reservations)
                {
                    // Reservations add the creating user's name as column 30, followed by the
                    // optional fields from getExtraFiledsSQLStr. Accounts add nothing here, and
                    // casual sales add the transaction user's name.
                    ss += ",(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.UserID)" + getExtraFiledsSQLStr(pReservationByStruct);
                }
                else if (pDataType != dataType.Accounts)
                {
                    ss += ",(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions_1.UserID)";
                }

                // The sort column is also selected because SQL Server requires ORDER BY items to
                // appear in the select list of a SELECT DISTINCT. It is the last column, so the
                // row loop never reads it.
                if (pOrderBy != "") ss += ", " + pOrderBy;

                // Outer rows come from transactions. Reservations join their folio so that the
                // SdReservations columns above resolve.
                ss += " FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";

                if (pDataType == dataType.Reservations)
                {
                    ss += " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions_1.ReservationID=SdReservations.ReservationID";
                }

                // These outer filters mirror getTranSQL without the correlation and decide which
                // transactions produce outer rows.
                ss += " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString();

                if (pDataType == dataType.Reservations)
                {
                    ss += " AND SdTransactions_1.ReservationID IS NOT NULL";
                }
                else if (pDataType == dataType.CasualSale)
                {
                    ss += " AND SdTransactions_1.ReservationID IS NULL AND SdTransactions_1.AccountID IS NULL";
                }
                else if (pDataType == dataType.Accounts)
                {
                    ss += " AND SdTransactions_1.ReservationID IS NULL AND SdTransactions_1.AccountID IS NOT NULL";
                }

                // Both branches apply the same DateEffective range. An outer row therefore exists
                // whenever the entity has any uncancelled transaction in the period, whether or
                // not it is a payment.
                ss += " AND ((SdTransactions_1.PaymentTypeID IS NOT NULL AND SdTransactions_1.DateEffective >= @DateArrival AND SdTransactions_1.DateEffective <= @DateDepart) OR (SdTransactions_1.PaymentTypeID IS NULL AND SdTransactions_1.DateEffective >= @DateArrival AND SdTransactions_1.DateEffective <= @DateDepart))";

                if (pDataType == dataType.Reservations)
                {
                    // The status filter applies only to the reservation group.
                    ss += getStatusWhereString(pReservationByStruct);
                }

                // Appended verbatim, so any filter passed in must start with AND. The three calls
                // in this class pass an empty string.
                ss += pFilterSQL;

                if (pOrderBy != "") ss += " ORDER BY " + pOrderBy;

                // Construct SQL statement
                sqlStr = ss;

                // Both bounds are passed as DateTime parameters, which the outer WHERE and every
                // subquery share.
                List<Infrastructure.Common.Structs.DBParam> parameters = new List<Infrastructure.Common.Structs.DBParam>();
                Infrastructure.Common.Structs.DBParam par;

                par = new Infrastructure.Common.Structs.DBParam();
                par.Name = "@DateArrival";
                par.DBType = DbType.DateTime;
                par.Value = pStartDate;
                parameters.Add(par);

                par = new Infrastructure.Common.Structs.DBParam();
                par.Name = "@DateDepart";
                par.DBType = DbType.DateTime;
                par.Value = pEndDate;
                parameters.Add(par);

                // perform query
                DataTable TBL = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parameters));

                // go through all transactions
                foreach (DataRow D in TBL.Rows)
                {
                    // Each row starts writing at sheet column 1 and reading at result column 0.
                    mCol = 1;
                    index = 0;

                    // print group header
                    if (!headerAdded) { mRow++; headerAdded = true; printReportHeader(pGroupName, pDataType, pReservationByStruct); }

                    // print data
                    if (pDataType == dataType.Accounts)
                    {
                        index = 0;

                        // AccountID is read only to move index past column 0. Jumping 12 columns
                        // puts the account name in column 13, under the Account heading.
                        SQLObjectGetId(D[index++]);
                        mCol += 12;

                        // setCellFormatText receives mCol after the increment, so it formats the
                        // cell the next value goes into.
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        mExcelView.setCellFormatText(mRow, mCol);

                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        mExcelView.setCellFormatText(mRow, mCol);

                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        // Moves from column 17 to 21, leaving the guest email, adult, child and
                        // rate columns empty and landing on the package column.
                        mCol += 4;
                    }
                    else if (pDataType == dataType.CasualSale)
                    {
                        // Casual rows fill only column 13, with a fixed label. Adding 7 from
                        // column 14 reaches column 21, the package column.
                        index = 0;

                        resID = SQLObjectGetId(D[index++]);
                        mCol += 12;

                        mExcelView.setCellValue(mRow, mCol++, "<Cash Sale>");
                        mCol += 7;
                    }
                    else if (pDataType == dataType.Reservations)
                    {
                        // Wraps text across this row, since the product cells can hold several
                        // names joined together.
                        mExcelView.setRowWrapText(mRow);

                        index = 0;

                        resID = SQLObjectGetId(D[index++]);
                        string[] productIDs = new string[0];
                        // Example: a conference folio with no product of its own gets '12, 15, '
                        // from the FOR XML list. Trim gives '12, 15,', dropping the trailing comma
                        // gives '12, 15', and Split yields '12' and ' 15'; Convert.ToInt32 accepts
                        // the leading space. A plain reservation yields a single ID.
                        string prodIDs = SQLObjectGetString(D[index++]).Trim();
                        if (!string.IsNullOrEmpty(prodIDs))
                        {
                            if (prodIDs.EndsWith(","))
                            {
                                prodIDs = prodIDs.Substring(0, prodIDs.Length - 1);
                            }
                            productIDs = prodIDs.Split(',');
                        }

                        confName = SQLObjectGetString(D[index++]).Trim();
                        statusActive = SQLGetObjectBoolean(D[index++]);
                        noShow = SQLGetObjectBoolean(D[index++]);
                        // The three account IDs are turned into names. Below, an empty name is
                        // shown as <Guest> or <Unspecified>.
                        bookBy = await GarletorAccount.GetName(SQLObjectGetId(D[index++]));
                        payBy = await GarletorAccount.GetName(SQLObjectGetId(D[index++]));
                        travel = await GarletorAccount.GetName(SQLObjectGetId(D[index++]));
                        // Result columns 8, 9 and 10 are DateArrival, DateDepart and DateCreated.
                        // These locals therefore receive arrival, departure and creation in that
                        // order, matching the Arrival, Departure and Created headings of sheet
                        // columns 10-12.
                        dateCreated = SQLObjectGetDateTime(D[index++]);
                        dateArrival = SQLObjectGetDateTime(D[index++]);
                        dateDepart = SQLObjectGetDateTime(D[index++]);

                        prodIDs = "";
                        // Product names are joined with ' and ', while the description and type
                        // lists below use ', '. 'n/a' marks an empty list.
                        for (int i = 0; i < productIDs.Length; i++)
                        {
                            prodIDs += (i > 0 && productIDs.Length != 0 ? " and " : "") + SdhProduct.GetProductName(Convert.ToInt32(productIDs[i]));
                        }

                        mExcelView.setCellValue(mRow, mCol++, !string.IsNullOrEmpty(prodIDs) ? prodIDs : "n/a");

                        prodIDs = "";
                        for (int i = 0; i < productIDs.Length; i++)
                        {
                            prodIDs += (i > 0 && productIDs.Length != 0 ? ", " : "") + SdhProduct.GetProductDescription(Convert.ToInt32(productIDs[i]));
                        }

                        mExcelView.setCellValue(mRow, mCol++, !string.IsNullOrEmpty(prodIDs) ? prodIDs : "n/a");

                        prodIDs = "";
                        for (int i = 0; i < productIDs.Length; i++)
                        {
                            prodIDs += (i > 0 && productIDs.Length != 0 ? ", " : "") + SdhProduct.GetProductTypeName(Convert.ToInt32(productIDs[i]));
                        }

                        mExcelView.setCellValue(mRow, mCol++, !string.IsNullOrEmpty(prodIDs) ? prodIDs : "n/a");

                        mExcelView.setCellValue(mRow, mCol++, confName);
                        mExcelView.setCellValue(mRow, mCol++, (bookBy == "") ? "<Guest>" : bookBy);
                        mExcelView.setCellValue(mRow, mCol++, (payBy == "") ? "<Guest>" : payBy);
                        mExcelView.setCellValue(mRow, mCol++, (travel == "") ? "<Unspecified>" : travel);
                        mExcelView.setCellValue(mRow, mCol++, resID);

                        // An inactive reservation is shown as Cancelled regardless of NoShow; only
                        // an active one can show No Show.
                        if (statusActive)
                        {
                            if (noShow)
                                mExcelView.setCellValue(mRow, mCol++, "No Show");
                            else
                                mExcelView.setCellValue(mRow, mCol++, "Active");
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                        }

                        mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mRow, mCol++, dateCreated.ToString());

                        mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mRow, mCol++, dateArrival.ToString());

                        mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mRow, mCol++, dateDepart.ToString());

                        // Sheet columns 13-17 take the contact name, work phone, cell, booked-by
                        // email and guest email from result columns 11-15.
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        mExcelView.setCellFormatText(mRow, mCol);

                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        mExcelView.setCellFormatText(mRow, mCol);

                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());

                        // adult and child
                        totAdults += (adult = Convert.ToInt16(SQLGetDouble(D[index++])));
                        // Convert.ToInt16 rounds each double and throws OverflowException outside
                        // the Int16 range. Reading IsConference next advances index so the rate
                        // name comes from result column 19.
                        totChildren += (child = Convert.ToInt16(SQLGetDouble(D[index++])));
                        bool isConf = Convert.ToBoolean(D[index++]);

                        // adults...
                        mExcelView.setCellValue(mRow, mCol++, adult);

                        // children...
                        mExcelView.setCellValue(mRow, mCol++, child);

                        //Rate name
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());

                        package = SQLObjectGetDecimal(D[index++]);
                        // These are result columns 20 and 21. Afterwards index is 22, where the
                        // shared category sums begin.
                        packageExtras = SQLObjectGetDecimal(D[index++]);

                        productIDs = null;
                    }

                    // Shared tail for every group, read in SQL order: Accom, Conf, Other,
                    // Payments, Expenses, Refunds, Levies, Comms. index starts here at 22 for
                    // reservations, 5 for accounts and 1 for casual sales.
                    accom = SQLObjectGetDecimal(D[index++]);
                    conf = SQLObjectGetDecimal(D[index++]);
                    charges = SQLObjectGetDecimal(D[index++]);
                    payments = SQLObjectGetDecimal(D[index++]);
                    expenses = SQLObjectGetDecimal(D[index++]);
                    refund = SQLObjectGetDecimal(D[index++]);
                    levies = SQLObjectGetDecimal(D[index++]);
                    commissions = SQLObjectGetDecimal(D[index++]);

                    // totals
                    totPackage += package;
                    totPackageExtras += packageExtras;
                    totAccom += accom;
                    totConf += conf;
                    totCharges += charges;
                    totPayments += payments;
                    totExpenses += expenses;
                    totRefund += refund;
                    totLevies += levies;
                    totCommissions += commissions;

                    // Non-reservation rows skip the package and package-extras cells, so accom and
                    // conference stay under their headings.
                    if (pDataType == dataType.Reservations)
                    {
                        mExcelView.setCellValue(mRow, mCol++, package);
                    }
                    else
                    {
                        mCol++;
                    }

                    mExcelView.setCellValue(mRow, mCol++, accom);

                    if (pDataType == dataType.Reservations)
                    {
                        mExcelView.setCellValue(mRow, mCol++, packageExtras);
                    }
                    else
                    {
                        mCol++;
                    }

                    mExcelView.setCellValue(mRow, mCol++, conf);

                    // The sheet order differs from the SQL order: levies come before payments,
                    // expenses, refunds and commission, matching the header.
                    mExcelView.setCellValue(mRow, mCol++, charges);


                    mExcelView.setCellValue(mRow, mCol++, levies);


                    mExcelView.setCellValue(mRow, mCol++, payments);

                    mExcelView.setCellValue(mRow, mCol++, expenses);

                    mExcelView.setCellValue(mRow, mCol++, refund);

                    mExcelView.setCellValue(mRow, mCol++, commissions);

                    // Total adds every category except package. Example: accom 1000, charges 200,
                    // levies 50, payments 300, expenses 10, refund 20, commissions 5 and the rest
                    // 0 give 1585.
                    mExcelView.setCellValue(mRow, mCol++, accom + conf + charges + payments + expenses + levies + commissions + packageExtras + refund);

                    // Nett Revenue is the same sum without payments and refunds; the example above
                    // gives 1265.
                    mExcelView.setCellValue(mRow, mCol++, accom + conf + charges + commissions + packageExtras + levies + expenses);

                    // Username goes in sheet column 33; the Accounts query has no such column.
                    if (pDataType != dataType.Accounts)
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());

                    // Optional columns follow in the same order that getExtraFiledsSQLStr appends
                    // them and printReportHeader labels them. Changing one order without the
                    // others shifts every later value into the wrong column.
                    if (pDataType == dataType.Reservations)
                    {
                        if (pReservationByStruct.Nationality)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.BusSource)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.Province)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.CarReg)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.BookedBy)
                        {
                            // The value is read without advancing, so the null test and the read
                            // use the same column; index moves on the next line.
                            mExcelView.setCellValue(mRow, mCol++, (D[index] == null ? "Guest" : SQLObjectGetString(D[index])).Trim());
                            index++;
                        }

                        if (pReservationByStruct.PayResp)
                        {
                            mExcelView.setCellValue(mRow, mCol++, (D[index] == null ? "Guest" : SQLObjectGetString(D[index])).Trim());
                            index++;
                        }

                        if (pReservationByStruct.ResText1)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.ResText2)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.ResType)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.ResStatus)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.Remarks)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.Discount)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.Eta)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }

                        if (pReservationByStruct.Etd)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(D[index++]).Trim());
                        }
                    }

                    // Each result row takes exactly one sheet row.
                    mRow++;
                }

                // Totals are written only for a group that produced rows, and only then are its
                // sums added to the report-wide fields.
                if (headerAdded)
                {

                    // totals
                    mTotalPackage += totPackage;
                    mTotalPackageExtras += totPackageExtras;
                    mTotalAccom += totAccom;
                    mTotalConf += totConf;
                    mTotalCharges += totCharges;
                    mTotalPayments += totPayments;
                    mTotalExpenses += totExpenses;
                    mTotalRefund += totRefund;
                    mTotalLevies += totLevies;
                    mTotalCommissions += totCommissions;
                    mTotalBeds += totBeds;
                    mTotalRooms += totRooms;
                    mTotalAdults += totAdults;
                    mTotalChildren += totChildren;

                    // print totals
                    mExcelView.setRowFontBold(mRow);
                    // Column 17 puts the Total label one column left of Adult (18), so the sums
                    // line up under the data columns.
                    index = getTotalIndex();
                    mExcelView.setCellValue(mRow, index++, "Total");

                    if (pDataType == dataType.Reservations)
                    {
                        // Adults go in column 18 and children in 19; the rate column 20 is
                        // skipped.
                        mExcelView.setCellValue(mRow, index++, totAdults.ToString("0"));
                        mExcelView.setCellValue(mRow, index++, totChildren.ToString("0"));
                        index++;
                    }
                    else
                    {
                        // Other groups leave columns 18-20 blank.
                        index++;
                        index++;
                        index++;
                    }

                    if (pDataType == dataType.Reservations)
                    {
                        mExcelView.setCellValue(mRow, index++, totPackage);
                    }
                    else
                    {
                        // The package and package-extras cells are blank for non-reservation
                        // groups, whose package sums stay 0.
                        mExcelView.setCellValue(mRow, index++, "");
                    }

                    mExcelView.setCellValue(mRow, index++, totAccom);

                    if (pDataType == dataType.Reservations)
                    {
                        mExcelView.setCellValue(mRow, index++, totPackageExtras);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, index++, "");
                    }

                    mExcelView.setCellValue(mRow, index++, totConf);
                    mExcelView.setCellValue(mRow, index++, totCharges);
                    mExcelView.setCellValue(mRow, index++, totLevies);
                    mExcelView.setCellValue(mRow, index++, totPayments);
                    mExcelView.setCellValue(mRow, index++, totExpenses);
                    mExcelView.setCellValue(mRow, index++, totRefund);
                    mExcelView.setCellValue(mRow, index++, totCommissions);
                    // Uses the same two formulas as the data rows, applied to the group sums.
                    mExcelView.setCellValue(mRow, index++, totAccom + totConf + totCharges + totPayments + totExpenses + totLevies + totCommissions + totPackageExtras + totRefund);
                    mExcelView.setCellValue(mRow, index++, totAccom + totConf + totCharges + totCommissions + totPackageExtras + totLevies + totExpenses);

                    // Leaves the cursor on the row below the totals, where the next group starts.
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // Rewraps any failure with the same message and keeps the original as
                // InnerException.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the AND-prefixed filter for the inner subqueries. Reservations and accounts
        /// correlate on the outer row's ReservationID or AccountID. Casual sales only require both
        /// IDs to be NULL; the caller adds their per-user narrowing separately where needed.
        /// </summary>
        private string getTranSQL(dataType pDataType)
        {
            string tranSQL = "";

            if (pDataType == dataType.Reservations)
            {
                tranSQL = " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.ReservationID=SdTransactions_1.ReservationID";
            }
            else if (pDataType == dataType.CasualSale)
            {
                tranSQL = " AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL";
            }
            else if (pDataType == dataType.Accounts)
            {
                tranSQL = " AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.AccountID=SdTransactions_1.AccountID";
            }

            return tranSQL;
        }

        /// <summary>
        /// Builds the optional reservation columns, each starting with a comma, in a fixed order
        /// that the row loop and header depend on. Each enabled flag adds exactly one column, and
        /// with none enabled the result is empty.
        /// </summary>
        private string getExtraFiledsSQLStr(ReservationByStruct pReservationByStruct)
        {
            string ss = "";

            // Nationality: the country name of the reservation's contact.
            if (pReservationByStruct.Nationality) ss += " , (SELECT " + SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID and " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID IS NOT NULL)) ";

            if (pReservationByStruct.BusSource) ss += " , (SELECT SdlReferals.Name FROM SdlReferals WITH (NOLOCK) WHERE SdlReferals.ReferalID = SdReservations.ReferalID AND SdReservations.ReferalID IS NOT NULL) ";

            if (pReservationByStruct.Province) ss += " , (SELECT C.AddressPostalProv FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE SdReservations.ContactID = C.ContactID AND LEN(C.AddressPostalProv) > 0 AND C.AddressPostalProv IS NOT NULL)";

            if (pReservationByStruct.CarReg) ss += " ,(Select CarRegistration1 FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID = SdReservations.ContactID AND SdReservations.ContactID IS NOT NULL) ";

            // The optional BookedBy and PayResp columns use Other_AccountID and Agent_AccountID,
            // the same accounts behind the fixed Booked By and Payment Resp. columns.
            if (pReservationByStruct.BookedBy) ss += " ,(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Other_AccountID) ";

            if (pReservationByStruct.PayResp) ss += " , (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Agent_AccountID)";

            if (pReservationByStruct.ResText1) ss += " ,(SELECT " + SdlCache.GetSharedTableName("SdlMarketCategories") + ".Name FROM " + SdlCache.GetSharedTableName("SdlMarketCategories") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdlMarketCategories") + ".MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL)";

            if (pReservationByStruct.ResText2) ss += " ,SdReservations.UserField1";

            if (pReservationByStruct.ResType) ss += " , (SELECT SdlReservationTypes.Description FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.ReservationTypeID = SdReservations.ReservationTypeID AND SdReservations.ReservationTypeID IS NOT NULL) ";

            if (pReservationByStruct.ResStatus) ss += " , (SELECT SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) ";

            if (pReservationByStruct.Remarks) ss += " , SdReservations.Remarks";

            // Discount: the sum of expense type 5 on this reservation, with no date, venue or
            // cancellation condition.
            if (pReservationByStruct.Discount) ss += " , (SELECT SUM (SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ExpenseTypeID = " + 5.ToString() + " AND SdTransactions.ReservationID = SdReservations.ReservationID)";

            // ETA and ETD come from the ETA and ETD columns when Is24Hours is true, and from
            // StartTime and EndTime otherwise.
            if (pReservationByStruct.Eta) ss += " , CASE WHEN Is24Hours=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " THEN ETA ELSE StartTime END";

            if (pReservationByStruct.Etd) ss += " , CASE WHEN Is24Hours=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " THEN ETD ELSE EndTime END";


            return ss;
        }

        /// <summary>
        /// Builds AND clauses that exclude each status whose flag is false, and always excludes
        /// status 5. Example: with only Provisional false, the result is ' AND
        /// SdReservations.ReservationStatusID &lt;&gt; 0 AND SdReservations.ReservationStatusID
        /// &lt;&gt; 5'. Tentative is filtered on IsTentative rather than on the status ID.
        /// </summary>
        private string getStatusWhereString(ReservationByStruct pReservationByStruct)
        {
            string ss = "";

            if (pReservationByStruct.Provisional == false) ss += " AND SdReservations.ReservationStatusID <> " + 0.ToString();
            if (pReservationByStruct.Tentative == false) ss += " AND (SdReservations.IsTentative = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")";
            if (pReservationByStruct.Confirmed == false) ss += " AND SdReservations.ReservationStatusID <> " + 1.ToString();
            if (pReservationByStruct.InHouse == false) ss += " AND SdReservations.ReservationStatusID <> " + 2.ToString();
            if (pReservationByStruct.ActiveOut == false) ss += " AND SdReservations.ReservationStatusID <> " + 4.ToString();
            if (pReservationByStruct.CheckedOut == false) ss += " AND SdReservations.ReservationStatusID <> " + 3.ToString();
            ss += " AND SdReservations.ReservationStatusID <> " + 5.ToString();

            return ss;
        }

        /// <summary>
        /// Writes an optional bold caption row, then one bold, wrapped header row registered as
        /// column headers, and sets each column's format, font size, alignment and width. Column
        /// settings apply to the whole column, so a later group's header re-applies them to the
        /// same columns. Labels that only apply to reservations are blank for the other groups,
        /// keeping positions identical across all groups.
        /// </summary>
        private void printReportHeader(string pGroupName, dataType pDataType, ReservationByStruct pReservationByStruct)
        {
            if (pGroupName.Trim() != "")
            {
                mExcelView.setRowFontBold(mRow);
                // The caption goes in column 1, and mRow++ moves to the header row.
                mExcelView.setCellValue(mRow++, 1, pGroupName.Trim());
            }

            mCol = 1;

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowWrapText(mRow);
            mExcelView.setRowHeight(mRow, 24);

            // room code   
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Room Code" : "");

            // room description   
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Room Description" : "");

            // room type   
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Room Type " : "");

            // conference name   
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Conf / Group Name" : "");

            // booked by   
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Booked By" : "");

            // payment responsible
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Payment Resp." : "");

            // travel company
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Int. Tour Operator" : "");

            // reservation id
            mExcelView.setColFormat(mCol, "0");
            // The Folio column uses numeric format '0' because resID is written as a number.
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Folio" : "");

            // status
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Status" : "");

            // date created
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            // Columns 10-12 are labelled Arrival, Departure and Created, matching the dates the
            // row loop writes there.
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Arrival" : "");

            // date arrival
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Departure" : "");

            // date checkout
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Created" : "");

            // Column 13 is labelled per group: guest name, account name, or the cash-sale marker.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 14);

            if (pDataType == dataType.Reservations)
            {
                mExcelView.setCellValue(mRow, mCol++, "Guest");
            }
            else if (pDataType == dataType.Accounts)
            {
                mExcelView.setCellValue(mRow, mCol++, "Account");
            }
            else if (pDataType == dataType.CasualSale)
            {
                mExcelView.setCellValue(mRow, mCol++, "<Cash Sale>");
            }

            // work phone
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            if (pDataType == dataType.Reservations)
            {
                mExcelView.setCellValue(mRow, mCol++, "Work Phone");
            }
            else if (pDataType == dataType.Accounts)
            {
                mExcelView.setCellValue(mRow, mCol++, "Landline");
            }
            else if (pDataType == dataType.CasualSale)
            {
                mExcelView.setCellValue(mRow, mCol++, "");
            }

            // telephone cell
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);

            if (pDataType == dataType.Reservations)
            {
                mExcelView.setCellValue(mRow, mCol++, "Cell");
            }
            else if (pDataType == dataType.Accounts)
            {
                mExcelView.setCellValue(mRow, mCol++, "Cell");
            }
            else if (pDataType == dataType.CasualSale)
            {
                mExcelView.setCellValue(mRow, mCol++, "");
            }

            // email
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            if (pDataType == dataType.Reservations)
            {
                mExcelView.setCellValue(mRow, mCol++, "Booked By Email");
            }
            else if (pDataType == dataType.Accounts)
            {
                mExcelView.setCellValue(mRow, mCol++, "Booked By Email");
            }
            else if (pDataType == dataType.CasualSale)
            {
                mExcelView.setCellValue(mRow, mCol++, "");
            }

            //email address  
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Guest Email" : "");

            // adults  
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 6);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Adult" : "");

            // children 
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 6);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Child" : "");

            // rate name
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Rate / Package sold" : "");

            // total charges -> package
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Package Total (Excl. Levies)" : "");

            // total charges -> accom
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Accom");

            // total charges -> package Extras
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Package Extras (Excl. Levies)" : "");

            // total charges -> conf
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Conference Room Charges");

            // total charges -> charges
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Other Charges");

            // total charges -> Levies
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Levies");

            // total payments
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Payments");

            // total expenses
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Expenses");

            // total refund
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Refunds");

            // total Comms
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Commission");

            // total
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Total");

            // total
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Nett Revenue");

            // username
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            // The Username label appears only for reservations, though casual rows also fill this
            // column.
            mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Username" : "");

            if (pDataType == dataType.Reservations)
            {
                if (pReservationByStruct.Nationality)
                {
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Nationality");
                }

                if (pReservationByStruct.BusSource)
                {
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Business Source");
                }

                if (pReservationByStruct.Province)
                {
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Province / State");
                }

                if (pReservationByStruct.CarReg)
                {
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setCellValue(mRow, mCol++, "Car Registration");
                }

                if (pReservationByStruct.BookedBy)
                {
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Booked By");
                }

                if (pReservationByStruct.PayResp)
                {
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Payment Resp.");
                }

                if (pReservationByStruct.ResText1)
                {
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColWidth(mCol, 15);
                    // The captions for the two custom reservation fields come from the active
                    // venue's settings.
                    mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText1.Trim());
                }

                if (pReservationByStruct.ResText2)
                {
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText2.Trim());
                }

                if (pReservationByStruct.ResType)
                {
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Reser. Type");
                }

                if (pReservationByStruct.ResStatus)
                {
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Reser. Status");
                }

                if (pReservationByStruct.Remarks)
                {
                    mExcelView.setColFormat(mCol, "@");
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
            }

            // Leaves the cursor at column 1 on the row after the header, where the first data row
            // is written.
            mCol = 1;
            mRow++;
        }

        /// <summary>
        /// Fixed column of the Total label in every totals row. It must stay one column left of the
        /// Adult heading, which is column 18.
        /// </summary>
        private int getTotalIndex()
        {
            return 17;
        }
    }
}
