/*
 * Builds a revenue report for conference reservations over a date range, writes it row by row into
 * a sheet object and hands that sheet to ReportConverter to produce a ReportModel. The public
 * entry method starts a fresh sheet and row cursor, then calls one of two list builders. The
 * standard builder shows package, accommodation, conference, other, levy, payment, expense, refund
 * and commission columns. The alternate builder lists invoice numbers and splits charges into
 * untaxed and taxed amounts, with tax and revenue before and after tax. Each builder assembles one
 * T-SQL statement from helper methods, runs it with start-of-day and end-of-day parameters, and
 * writes a header on the first result, one row per result and a bold total row. The cursor, date
 * and layout fields are shared instance state, and the column order in the SQL, the header methods
 * and the row readers must match position for position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Enums;

namespace TorteBex.Conference
{
    /// <summary>
    /// Keeps the state of one report run: the sheet writer, a row and column cursor that the
    /// header, row and total code all advance, the date range, the layout flag, and whole-report
    /// totals that each list builder adds to after a result with at least one row. All methods read
    /// and write these fields directly rather than passing values, so the order in which
    /// TotalRevCMSReport calls them decides what each one sees.
    /// </summary>
    public class TotalRevCMS
    {
        /// <summary>
        /// Whole-report sum of package charges, meaning product lines that carry a package rate
        /// name. Both list builders add their own package total here, but only when they wrote at
        /// least one data row. Nothing in the class resets it, so it accumulates across repeated
        /// report calls on the same instance.
        /// </summary>
        private decimal mTotalPackage;

        /// <summary>
        /// Whole-report sum of packaged lines whose product type is neither accommodation nor
        /// conference; both builders fill it from their per-call totals in the same way as the
        /// package total.
        /// </summary>
        private decimal mTotalPackageExtras;

        /// <summary>
        /// Whole-report sum of accommodation product lines, packaged or not, so a packaged room
        /// charge appears here as well as in the package total.
        /// </summary>
        private decimal mTotalAccom;

        /// <summary>
        /// Whole-report sum of conference product lines; like accommodation it also takes lines
        /// that belong to a package.
        /// </summary>
        private decimal mTotalConf;

        /// <summary>
        /// Added to only by the alternate builder: product lines outside accommodation and
        /// conference whose Tax1 is exactly zero.
        /// </summary>
        private decimal mTotalNonTaxCharges;

        /// <summary>
        /// Receives the standard builder's 'other' total (non-packaged lines outside accommodation
        /// and conference) or the alternate builder's taxed 'other' total (the same, limited to
        /// lines with non-zero Tax1), depending on which layout ran.
        /// </summary>
        private decimal mTotalCharges;

        /// <summary>
        /// Added to only by the alternate builder, which adds its gross income: accommodation,
        /// conference, untaxed and taxed other charges, expenses and package extras, with tax not
        /// subtracted.
        /// </summary>
        private decimal mTotalRevenue;

        /// <summary>
        /// Added to only by the standard builder: payments whose payment type has ShowRefund false.
        /// </summary>
        private decimal mTotalPayments;

        /// <summary>
        /// Added to only by the alternate builder: Tax1 summed over every non-cancelled transaction
        /// of the listed reservations in the period.
        /// </summary>
        private decimal mTotalTax;

        /// <summary>
        /// The standard builder adds expenses without the commissions expense type, the alternate
        /// builder adds every expense type with commissions included, so the meaning depends on the
        /// layout that ran.
        /// </summary>
        private decimal mTotalExpenses;

        /// <summary>
        /// Refund payments: the four refund payment-type constants plus any payment type flagged
        /// ShowRefund true.
        /// </summary>
        private decimal mTotalRefund;

        /// <summary>
        /// Added to only by the standard builder: transactions carrying a LevyID.
        /// </summary>
        private decimal mTotalLevies;

        /// <summary>
        /// Added to only by the standard builder: expenses of the commissions expense type.
        /// </summary>
        private decimal mTotalCommissions;

        private decimal mTotalBeds;

        private decimal mTotalRooms;

        /// <summary>
        /// The standard builder adds adults only, while the alternate builder adds its combined
        /// adults-and-children count, so this total mixes two counts if both layouts run on one
        /// instance.
        /// </summary>
        private int mTotalAdults;

        /// <summary>
        /// Added to only by the standard builder: children summed from the three child fields.
        /// </summary>
        private int mTotalChildren;

        /// <summary>
        /// Sheet writer that every header, cell and total call goes through; TotalRevCMSReport
        /// replaces it on each call and passes it to ReportConverter.Converter.ConvertFromExcel at
        /// the end.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Current sheet row, 1-based, shared between a builder and its header method. The builder
        /// moves it down one before the header, the header method leaves it on the first data row,
        /// and each data and total row moves it on.
        /// </summary>
        private int mRow;

        /// <summary>
        /// Current sheet column; each row restarts it at 1 and every written or skipped cell moves
        /// it right by one, so values line up under the header titles.
        /// </summary>
        private int mCol;

        private DateTime mStartDate;

        private DateTime mEndDate;

        /// <summary>
        /// Chooses the alternate layout. It also decides whether the standard builder adds the
        /// status filter, whether getTranSQL ties casual-sale sums to a single transaction, which
        /// column the standard total row starts in, and whether the standard header adds its extra
        /// columns.
        /// </summary>
        private bool mIsAltDisplay;


        /// <summary>
        /// Entry point: records the options and dates, prepares a new sheet, lets one list builder
        /// fill it with conference reservations, and converts the sheet with a title and the
        /// description lines into a ReportModel. Both branches pass the Reservations data type and
        /// order by arrival date.
        /// </summary>
        public async Task<ReportModel> TotalRevCMSReport(DateTime pStartDate, DateTime pEndDate, bool pIsAltDisplay, ReservationByStruct pReservationByStruct)
        {
            // These fields have to be set before a builder runs, because the builders and
            // getTranSQL read the flag and the dates from fields, not parameters.
            mIsAltDisplay = pIsAltDisplay;
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            // Explanatory lines handed to the converter with the title; nothing here feeds the
            // query.
            var description = new List<string>();
            description.Add("This report selects all transactions where the effective date of the transaction falls within the period selected.");
            description.Add("Both dates inclusive.");
            description.Add("For payments bank date is used in the selection.");
            // A new sheet on every call, so rows from an earlier run on this instance are not
            // carried over, unlike the m-prefixed totals.
            mExcelView = new ClosedXML("Functions by Status");
            // The builders move down one row before writing the header, so from this start the
            // header lands on row 2 and data begins on row 3.
            mRow = 1;
            mCol = 1;

            string header;

            if (!pIsAltDisplay)
            {
                header = "Total Revenue for a Selected Period - CMS";
                // The filter begins with AND because the builder appends it after its WHERE
                // conditions; it keeps reservations that have a Conf_ReservationID. The order-by
                // expression is also added to the select list, which SQL Server requires when
                // SELECT DISTINCT is combined with ORDER BY.
                await printTransactionListData(pReservationByStruct, " AND SdReservations.Conf_ReservationID IS NOT NULL", "SdReservations.DateArrival", "", dataType.Reservations);
            }
            else
            {
                header = "Total Revenue for a Selected Period - CMS Alternate Display";
                // Same filter, ordering and data type, but through the alternate builder, which
                // writes invoice, tax and untaxed-charge columns in place of payments, levies and
                // commissions.
                await printTransactionListDataCustom(pReservationByStruct, " AND SdReservations.Conf_ReservationID IS NOT NULL", "SdReservations.DateArrival", "", dataType.Reservations);
            }



            // The caller's pStartDate and pEndDate go to the converter as given, while the
            // builders bind midnight and 23:59:59 versions of them to the query.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Standard layout builder: assembles one query whose shape depends on pDataType, runs it,
        /// writes the header on the first row, one sheet row per result, then a bold total row, and
        /// finally adds its per-call totals to the m-prefixed fields. All reads advance a single
        /// index through the result row, so they rely on the exact select order built here and in
        /// getExtraFiledsSQLStr.
        /// </summary>
        private async Task printTransactionListData(ReservationByStruct pReservationByStruct, string pFilterSQL, string pOrderBy, string pGroupName, dataType pDataType)
        {
            string confName = "";
            string AgentName = "";
            DateTime day1 = Methods.GetCurrentDate().Date;
            DateTime day2 = Methods.GetCurrentDate().Date;
            int adults = 0;
            int children = 0;
            int totAdults = 0;
            int totChildren = 0;
            int resID = -1;
            int index = 0;
            decimal totBeds = 0;
            decimal totRooms = 0;
            bool headerAdded = false;
            decimal package = 0;
            decimal packageExtras = 0;
            decimal accom = 0;
            decimal conf = 0;
            decimal other = 0;
            decimal payments = 0;
            decimal expenses = 0;
            decimal refund = 0;
            decimal levies = 0;
            decimal commissions = 0;
            // Per-call totals; they reach the whole-report fields only if the loop read at least
            // one row.
            decimal totPackage = 0;
            decimal totPackageExtras = 0;
            decimal totAccom = 0;
            decimal totConf = 0;
            decimal totCharges = 0;
            decimal totPayments = 0;
            decimal totExpenses = 0;
            decimal totRefund = 0;
            decimal totLevies = 0;
            decimal totCommissions = 0;

            var SQLStr = "";
            // Correlation clause that ties each per-row subquery's SdTransactions to the outer
            // SdTransactions_1 row; only the non-reservation subqueries below use it.
            string tranSQL = getTranSQL(pDataType);
            // Contact and account table names come from SdlCache.GetSharedTableName and are
            // spliced into every subquery that reads those tables.
            string sdContactsTable = SdlCache.GetSharedTableName("SdContacts");
            string sdAccountsTable = SdlCache.GetSharedTableName("SdAccounts");

            // Base row source: one row per transaction, aliased SdTransactions_1 so the correlated
            // subqueries can refer back to it.
            var sFromSQL = " FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";
            if (pDataType == dataType.Reservations)
            {
                sFromSQL += " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions_1.ReservationID=SdReservations.ReservationID";
            }

            // Appended right after the join's ON condition, so for reservations it narrows the
            // join itself to reservations flagged IsConference.
            sFromSQL += " AND SdReservations.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
            // Transactions with a Cancel_TransactionID and those of other venues are excluded; the
            // venue ID is read from SdlCache.ActiveVenue when the text is built.
            sFromSQL += " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1.VenueID = " + SdlCache.ActiveVenue.VenueID;
            // Splits transactions into three kinds: any reservation transaction, casual sales with
            // neither reservation nor account, or account transactions without a reservation.
            if (pDataType == dataType.Reservations)
            {
                sFromSQL += " AND SdTransactions_1.ReservationID IS NOT NULL";
            }
            else if (pDataType == dataType.CasualSale)
            {
                sFromSQL += " AND SdTransactions_1.ReservationID IS NULL AND SdTransactions_1.AccountID IS NULL";
            }
            else if (pDataType == dataType.Accounts)
            {
                sFromSQL += " AND SdTransactions_1.ReservationID IS NULL AND SdTransactions_1.AccountID IS NOT NULL";
            }
            // Both alternatives apply the same DateEffective range, so a transaction qualifies
            // whether or not it has a payment type, as long as its effective date lies between the
            // two parameters inclusive.
            sFromSQL += " AND ((SdTransactions_1.PaymentTypeID IS NOT NULL AND SdTransactions_1.DateEffective >= @DateArrival AND SdTransactions_1.DateEffective <= @DateDepart)" +
                       " OR (SdTransactions_1.PaymentTypeID IS NULL AND SdTransactions_1.DateEffective >= @DateArrival AND SdTransactions_1.DateEffective <= @DateDepart))";

            // In the standard path this always runs, because TotalRevCMSReport calls this builder
            // only when the alternate flag is false.
            if (!mIsAltDisplay)
            {
                sFromSQL += getStatusWhereString(pReservationByStruct);
            }


            // The caller's extra conditions go last, so they are ANDed with everything above.
            sFromSQL += pFilterSQL;

            // Account listing: account ID, name and work phone, then the first contact's cell
            // phone and email, each from its own correlated subquery; the trailing comma leaves
            // room for the amount subqueries that follow.
            if (pDataType == dataType.Accounts)
            {
                SQLStr = "SELECT DISTINCT(SdTransactions_1.AccountID), (SELECT " + sdAccountsTable + ".Name FROM " + sdAccountsTable + " WITH (NOLOCK) WHERE " + sdAccountsTable + ".AccountID = SdTransactions_1.AccountID), " +
                            "(SELECT TOP 1 " + sdAccountsTable + ".TelNumberWork FROM " + sdAccountsTable + " WITH (NOLOCK) WHERE " + sdAccountsTable + ".AccountID = SdTransactions_1.AccountID), (SELECT TOP 1 " + sdContactsTable + ".TelNumberCell FROM " + sdContactsTable + " WITH (NOLOCK) WHERE " + sdContactsTable + ".AccountID = SdTransactions_1.AccountID), " +
                            "(SELECT TOP 1 " + sdContactsTable + ".EmailAddress FROM " + sdContactsTable + " WITH (NOLOCK) WHERE " + sdContactsTable + ".AccountID = SdTransactions_1.AccountID),";
            }
            else if (pDataType == dataType.CasualSale)
            {
                // Casual sales start with the transaction's ReservationID, which the filter above
                // keeps NULL.
                SQLStr = " SELECT DISTINCT(SdTransactions_1.ReservationID),";
            }
            else if (pDataType == dataType.Reservations)
            {
                // Fields read by position later: 0 reservation ID; 1 its product ID, or if none a
                // list such as '12, 15, ' of linked conference-room product IDs; 2 group name; 3
                // IsActive; 4 NoShow; 5 Other_AccountID; 6 Agent_AccountID; 7 IntTourOperatorID; 8
                // arrival; 9 departure; 10 contact name; 11-13 work phone, cell and email of the
                // contact, or of the account contact when an other account is set; 14 contact
                // email; 15 adults and 16 children, summed over active group members for a charge
                // master; 17 IsConference; 18 rate name. DISTINCT covers the whole row.
                SQLStr = "SELECT DISTINCT(SdReservations.ReservationID),ISNULL(CAST(SdReservations.ProductID AS NVARCHAR), (SELECT DISTINCT CAST(ProductID AS NVARCHAR) + ', ' AS[text()] FROM SdReservations WITH (NOLOCK) " +
                                        "WHERE IsConfRoom = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND Conf_ReservationID = SdTransactions_1.ReservationID FOR XML PATH(''))),SdReservations.GroupName,SdReservations.IsActive,SdReservations.NoShow,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.IntTourOperatorID,SdReservations.DateArrival,SdReservations.DateDepart," +
                        "(SELECT TOP 1 ( " + sdContactsTable + ".Lastname + ' ' + " + sdContactsTable + ".Firstname) FROM " + sdContactsTable + " WITH (NOLOCK) WHERE " + sdContactsTable + ".ContactID = SdReservations.ContactID)," +
                        "(SELECT TOP 1 " + sdContactsTable + ".TelNumberWork FROM " + sdContactsTable + " WITH (NOLOCK) WHERE ((" + sdContactsTable + ".ContactID = SdReservations.ContactID) AND (SdReservations.Other_AccountID IS NULL)) OR ((" + sdContactsTable + ".ContactID = SdReservations.Account_ContactID) AND (SdReservations.Other_AccountID IS NOT NULL))),(SELECT TOP 1 " + sdContactsTable + ".TelNumberCell FROM " + sdContactsTable + " WITH (NOLOCK) " +
                        "WHERE ((" + sdContactsTable + ".ContactID = SdReservations.ContactID) AND (SdReservations.Other_AccountID IS NULL)) OR ((" + sdContactsTable + ".ContactID = SdReservations.Account_ContactID) AND (SdReservations.Other_AccountID IS NOT NULL))),(SELECT TOP 1 " + sdContactsTable + ".EmailAddress FROM " + sdContactsTable + " WITH (NOLOCK) WHERE ((" + sdContactsTable + ".ContactID = SdReservations.ContactID) AND (SdReservations.Other_AccountID IS NULL)) OR ((" + sdContactsTable + ".ContactID = SdReservations.Account_ContactID) AND (SdReservations.Other_AccountID IS NOT NULL))),(SELECT TOP 1 " + sdContactsTable + ".EmailAddress FROM " + sdContactsTable + " WITH (NOLOCK)" +
                        " WHERE (" + sdContactsTable + ".ContactID = SdReservations.ContactID)),(CASE WHEN SdReservations.ChargeMaster = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(S1.Adults) FROM SdReservations S1 WITH (NOLOCK) WHERE S1.Group_ReservationID = SdReservations.Group_ReservationID AND S1.IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") ELSE SdReservations.Adults END),(CASE WHEN SdReservations.ChargeMaster = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(S1.Child1 + S1.Child2 + S1.Child3) FROM SdReservations S1 WITH (NOLOCK) " +
                        "WHERE S1.Group_ReservationID = SdReservations.Group_ReservationID AND S1.IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") ELSE (SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) END),SdReservations.IsConference,(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) WHERE SdlRateNames.RateNameID = SdReservations.RateNameID AND SdReservations.RateNameID IS NOT NULL),";
                // Fields 19 to 28 come from the per-reservation aggregate agg that
                // getReservationSumsFromSQL joins in; their order is the order the row reader
                // expects.
                SQLStr += " agg.pkg, agg.pkgx, agg.accom AS 'Accom', agg.conf AS 'Conf', agg.other AS 'Other', agg.payments AS 'Payments', agg.expenses AS 'Expenses', agg.refunds AS 'Refunds', agg.levies AS 'Levies', agg.comms AS 'Comms'";
            }

            // Non-reservation layouts compute each amount with its own correlated subquery instead
            // of a joined aggregate; each one repeats the cancel, venue and date conditions and
            // adds tranSQL to tie it to the outer row.
            if (pDataType != dataType.Reservations)
            {
                // Accommodation total: product lines whose product type has the accommodation
                // type, packaged or not.
                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK)" +
                        " ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" + tranSQL + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart" +
                        " AND SdlProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + ") AS 'Accom',";
                // Conference total in the same shape; this fragment ends without a comma because
                // the next one starts with one.
                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK)" +
                        " ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" + tranSQL + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart" +
                        " AND SdlProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Conference + ") AS 'Conf'";
                // 'Other' covers product lines that are neither accommodation nor conference and
                // carry no package rate name; for casual sales the SdUsers join also limits it to
                // transactions by the same user as the outer row.
                SQLStr += " ,(SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
                if (pDataType == dataType.CasualSale)
                {
                    SQLStr += " INNER JOIN SdUsers WITH (NOLOCK) ON SdTransactions.UserID = SdUsers.UserID AND SdTransactions.UserID = SdTransactions_1.UserID";
                }

                SQLStr += " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.Package_RateNameID IS NULL AND SdTransactions.ProductID IS NOT NULL" + tranSQL + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                           " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart" +
                        " AND (SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Accommodation + " AND SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Conference + ")) AS 'Other',";
                // Payments subquery; casual sales join SdUsers here and add the same-user
                // condition further down.
                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK)";
                if (pDataType == dataType.CasualSale)
                {
                    SQLStr += " INNER JOIN SdUsers WITH (NOLOCK) ON SdTransactions.UserID = SdUsers.UserID";
                }

                // Payments are transactions whose payment type has ShowRefund false, so
                // refund-flagged payment types are counted only in the refunds column.
                SQLStr += " WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")" +
                          tranSQL;
                if (pDataType == dataType.CasualSale)
                {
                    SQLStr += " AND SdTransactions.UserID = SdTransactions_1.UserID";
                }

                SQLStr += " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) AS 'Payments' ";

                // Expenses leave out the commissions expense type, which gets its own column
                // below.
                SQLStr += ", (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID <> " + (int)ExpenseTypeConsts.Commissions + tranSQL;
                if (pDataType == dataType.CasualSale)
                {
                    SQLStr += " AND SdTransactions.UserID = SdTransactions_1.UserID";
                }

                SQLStr += " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) AS 'Expenses',";


                // Refunds: any of the four refund payment-type constants, or a payment type
                // flagged ShowRefund true.
                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL" +
                          " AND (SdTransactions.PaymentTypeID = " + (int)PaymentTypeConsts.Refund + " OR SdTransactions.PaymentTypeID = " + (int)PaymentTypeConsts.RefundBankTransfer + " OR SdTransactions.PaymentTypeID = " + (int)PaymentTypeConsts.RefundCash + " OR SdTransactions.PaymentTypeID = " + (int)PaymentTypeConsts.RefundCreditCard +
                          " OR SdTransactions.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "))" + tranSQL;
                if (pDataType == dataType.CasualSale)
                {
                    SQLStr += " AND SdTransactions.UserID = SdTransactions_1.UserID";
                }

                SQLStr += " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) AS 'Refunds',";
                // Levies are any transactions with a LevyID, whatever else they carry.
                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.LevyID IS NOT NULL" + tranSQL;
                if (pDataType == dataType.CasualSale)
                {
                    SQLStr += " AND SdTransactions.UserID = SdTransactions_1.UserID";
                }

                SQLStr += " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) AS 'Levies',";
                // Commissions only: the expense type equal to the commissions constant.
                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID=" + (int)ExpenseTypeConsts.Commissions + tranSQL;
                if (pDataType == dataType.CasualSale)
                {
                    SQLStr += " AND SdTransactions.UserID = SdTransactions_1.UserID";
                }

                SQLStr += " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) AS 'Comms'";
            }

            // Reservations add the creating user's name followed by the optional columns; casual
            // sales add the user of the outer transaction; accounts get no username column.
            if (pDataType == dataType.Reservations)
            {
                SQLStr += ",(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.UserID)" + getExtraFiledsSQLStr(pReservationByStruct);
            }
            else if (pDataType != dataType.Accounts)
            {
                SQLStr += ",(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions_1.UserID)";
            }

            // The order-by expression is also selected, because with SELECT DISTINCT SQL Server
            // only accepts ORDER BY items that appear in the select list; for reservations it
            // becomes the last field and the reader does not read it.
            if (pOrderBy != "")
            {
                SQLStr += ", " + pOrderBy;
            }

            // For reservations the filtered transaction source becomes a CTE of distinct
            // reservation IDs, and the select reads from that CTE joined to its reservations and
            // sums, so each reservation yields one row however many transactions it has in the
            // period.
            if (pDataType == dataType.Reservations)
            {
                SQLStr = "WITH ConfRes AS (SELECT DISTINCT SdTransactions_1.ReservationID" + sFromSQL + ") " + SQLStr + getReservationSumsFromSQL();
            }
            else
            {
                // Other layouts select straight from the transaction rows.
                SQLStr += sFromSQL;
            }

            if (pOrderBy != "")
            {
                SQLStr += " ORDER BY " + pOrderBy;
            }

            // Start is cut to midnight and end moved to 23:59:59 of its own day: a start at 14:20
            // becomes 00:00:00 and an end at 09:15 becomes 23:59:59, so both days are fully
            // included. Writing back to the fields is harmless if repeated, since normalising
            // 23:59:59 gives 23:59:59 again.
            mStartDate = mStartDate.Date; //Date only, no time
            mEndDate = mEndDate.Date.AddDays(1).AddSeconds(-1);

            // Both dates are passed as DateTime parameters; every date condition in the statement,
            // inside the CTE and the aggregate as well, refers to these two names.
            List<DBParam> parms = new List<DBParam>();
            DBParam parm = new DBParam();

            parm.Name = "@DateArrival";
            parm.DBType = DbType.DateTime;
            parm.Value = mStartDate;
            parms.Add(parm);
            parm = new DBParam();
            parm.Name = "@DateDepart";
            parm.DBType = DbType.DateTime;
            parm.Value = mEndDate;
            parms.Add(parm);
            // Runs the statement through HelperClass and reads rows from the table it returns.
            DataSet aDs = await HelperClass.GetDataSet2(SQLStr, parms);
            DataTable D1 = HelperClass.GetDataSetTable(aDs);

            // One result row per sheet row; mCol and index restart at the first column for each.
            foreach (DataRow D in D1.Rows)
            {
                mCol = 1;
                index = 0;

                // The header is written once and only if a result exists, so an empty result
                // leaves no header, no total row and the whole-report totals unchanged.
                if (!headerAdded)
                {
                    mRow++;
                    headerAdded = true;
                    printReportHeader(pGroupName, pDataType, pReservationByStruct);
                }

                mExcelView.setRowWrapText(mRow);
                // Field 0, the reservation ID, later shown under Folio.
                resID = DBUtils.SQLObjectGetId(D[index++]);
                string[] productIDs = null;
                // Product IDs arrive as one string. For '12, 15, ' the trim gives '12, 15,', the
                // trailing comma is cut to give '12, 15', and Split yields '12' and ' 15', which
                // Convert.ToInt32 accepts with its leading space. A single '12' yields one ID, and
                // an empty value leaves the array null so the three product cells show n/a.
                string productNames = DBUtils.SQLObjectGetString(D[index++]).Trim();
                if (!string.IsNullOrEmpty(productNames))
                {
                    if (productNames.EndsWith(","))
                    {
                        productNames = productNames.Substring(0, productNames.Length - 1);
                    }

                    productIDs = productNames.Split(',');
                }

                // Field 2, the group name, shown under Conf / Group Name.
                confName = DBUtils.SQLObjectGetString(D[index]).Trim();
                index++;
                // Fields 3 and 4 are converted and discarded so the index moves past them.
                DBUtils.SQLGetObjectBoolean(D[index++]);
                DBUtils.SQLGetObjectBoolean(D[index++]);
                // Fields 5 to 7 are account IDs turned into names with GarletorAccount.GetName,
                // awaited one after another for every row; the name from field 7 is the one
                // written, under Int. Tour Operator.
                string clientName = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(D[index++]));
                string BookedByName = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(D[index++]));
                AgentName = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(D[index++]));
                // Fields 8 and 9: arrival and departure.
                day1 = DBUtils.SQLObjectGetDateTime(D[index++]);
                day2 = DBUtils.SQLObjectGetDateTime(D[index++]);

                productNames = "";
                // Names are joined with ' and ', while descriptions and type names below use ', ';
                // the null test in each loop condition makes the loops skip when no IDs were
                // found.
                for (int i = 0; productIDs != null && i < productIDs.Length; i++)
                {
                    productNames += (productIDs.Length > 0 && i > 0 ? " and " : "") + SdhProduct.GetProductName(Convert.ToInt32(productIDs[i]));
                }
                // Written under Room Code; n/a when neither the reservation nor a linked
                // conference room supplied a product.
                mExcelView.setCellValue(mRow, mCol++, productNames != "" ? productNames : "n/a");

                productNames = "";
                for (int i = 0; productIDs != null && i < productIDs.Length; i++)
                {
                    productNames += (productIDs.Length > 0 && i > 0 ? ", " : "") + SdhProduct.GetProductDescription(Convert.ToInt32(productIDs[i]));
                }
                mExcelView.setCellValue(mRow, mCol++, productNames != "" ? productNames : "n/a");

                productNames = "";
                for (int i = 0; productIDs != null && i < productIDs.Length; i++)
                {
                    productNames += (productIDs.Length > 0 && i > 0 ? ", " : "") + SdhProduct.GetProductTypeName(Convert.ToInt32(productIDs[i]));
                }
                mExcelView.setCellValue(mRow, mCol++, productNames != "" ? productNames : "n/a");

                mExcelView.setCellValue(mRow, mCol++, confName);
                // An empty operator name is shown as <Unspecified>.
                mExcelView.setCellValue(mRow, mCol++, (AgentName == "" ? "<Unspecified>" : AgentName));
                mExcelView.setCellValue(mRow, mCol++, resID);
                // The date format is set on the column for every row before the value; the value
                // is the DateTime's default string for the current culture, time part included.
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, mCol++, day1.ToString());
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, mCol++, day2.ToString());
                // Field 10, the contact name, goes under Guest; fields 11 to 14 follow under Work
                // Phone, Cell, Booked By Email and Guest Email.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                index++;
                // The two phone cells are marked as text before their values are written.
                mExcelView.setCellFormatText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                index++;
                mExcelView.setCellFormatText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                index++;
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                index++;
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                index++;

                // Adults and children, fields 15 and 16, pass through a double and
                // Convert.ToInt16, which rounds and throws OverflowException above 32767; the same
                // values feed the per-call totals.
                totAdults += adults = Convert.ToInt16(DBUtils.SQLGetDouble(D[index++]));
                totChildren += children = Convert.ToInt16(DBUtils.SQLGetDouble(D[index++]));
                // Field 17, IsConference, is read only to advance the index; field 18, the rate
                // name, follows under Rate / Package sold.
                Convert.ToBoolean(D[index++]);

                mExcelView.setCellValue(mRow, mCol++, adults);
                mExcelView.setCellValue(mRow, mCol++, children);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                index++;

                package = DBUtils.SQLObjectGetDecimal(D[index]);
                index++;

                // The ten amounts come in agg order: package, package extras, accommodation,
                // conference, other, payments, expenses, refunds, levies, commissions; the sheet
                // shows them in a different order below.
                packageExtras = DBUtils.SQLObjectGetDecimal(D[index]);
                index++;

                accom = DBUtils.SQLObjectGetDecimal(D[index]);
                index++;

                conf = DBUtils.SQLObjectGetDecimal(D[index]);
                index++;

                other = DBUtils.SQLObjectGetDecimal(D[index]);
                index++;

                payments = DBUtils.SQLObjectGetDecimal(D[index]);
                index++;

                expenses = DBUtils.SQLObjectGetDecimal(D[index]);
                index++;

                refund = DBUtils.SQLObjectGetDecimal(D[index]);
                index++;

                levies = DBUtils.SQLObjectGetDecimal(D[index]);
                index++;

                commissions = DBUtils.SQLObjectGetDecimal(D[index]);
                index++;

                // Per-call totals collect each row's amounts before the sheet order is applied.
                totPackage += package;
                totPackageExtras += packageExtras;
                totAccom += accom;
                totConf += conf;
                totCharges += other;
                totPayments += payments;
                totExpenses += expenses;
                totRefund += refund;
                totLevies += levies;
                totCommissions += commissions;

                // Package and package extras appear only for reservations; other layouts skip the
                // cell but still advance mCol so later amounts stay under their titles.
                if(pDataType == dataType.Reservations)
                {
                    mExcelView.setCellValue(mRow, mCol++,package);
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
                mExcelView.setCellValue(mRow, mCol++, other);
                mExcelView.setCellValue(mRow, mCol++, levies);
                mExcelView.setCellValue(mRow, mCol++, payments);
                mExcelView.setCellValue(mRow, mCol++, expenses);
                mExcelView.setCellValue(mRow, mCol++, refund);
                mExcelView.setCellValue(mRow, mCol++, commissions);
                // Total adds all nine amounts except the package total, because each packaged line
                // is already inside accommodation, conference or package extras. Example:
                // accommodation 1000, conference 500, other 200, levies 50, payments 300 and the
                // rest 0 give a Total of 2050.
                mExcelView.setCellValue(mRow, mCol++, accom + conf + other + payments + expenses + levies + commissions + packageExtras + refund);
                // Nett Revenue leaves payments and refunds out of the sum; the same example gives
                // 1750.
                mExcelView.setCellValue(mRow, mCol++, accom + conf + other + commissions + packageExtras + levies + expenses);

                // For reservations Username is field 29 and sheet column 29; accounts get no
                // username cell, though index still advances.
                if (pDataType != dataType.Accounts)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                }

                index++;

                // Optional fields are read in the same fixed flag order in which
                // getExtraFiledsSQLStr selects them and printReportHeader titles them; changing
                // the order in one place shifts every later column.
                if (pDataType == dataType.Reservations)
                {
                    if (pReservationByStruct.Nationality)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.BusSource)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.Province)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.CarReg)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.BookedBy)
                    {
                        // Booked By and Payment Resp. show '< Guest >' when the account name comes
                        // back as an empty string.
                        mExcelView.setCellValue(mRow, mCol++, (D[index] == null ? "< Guest >" : (string.IsNullOrEmpty(DBUtils.SQLObjectGetString(D[index])) ? "< Guest >" : DBUtils.SQLObjectGetString(D[index]).Trim())));
                        index++;
                    }

                    if (pReservationByStruct.PayResp)
                    {
                        mExcelView.setCellValue(mRow, mCol++, (D[index] == null ? "< Guest >" : (string.IsNullOrEmpty(DBUtils.SQLObjectGetString(D[index])) ? "< Guest >" : DBUtils.SQLObjectGetString(D[index]).Trim())));
                        index++;
                    }

                    if (pReservationByStruct.ResText1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.ResText2)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.ResType)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.ResStatus)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.Remarks)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.Discount)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.Eta)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.Etd)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[index]).Trim());
                        index++;
                    }
                }

                // The next result goes on the next sheet row; after the loop mRow sits on the row
                // used for totals.
                mRow++;
                productIDs = null;
            }

            // Runs only after a non-empty result: per-call totals go into the whole-report fields
            // and a bold total row is written on the current row.
            if (headerAdded)
            {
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

                mExcelView.setRowFontBold(mRow);

                // Column for the 'Total' label. In the standard layout it is column 13, Guest
                // Email, so the adult and child totals fall under columns 14 and 15.
                if(mIsAltDisplay)
                {
                    index = 7;
                }
                else
                {
                    index = 13;
                }
                mExcelView.setCellValue(mRow, index++, "Total");
                // Reservations skip the rate column after the two counts; other layouts skip all
                // three columns.
                if (pDataType == dataType.Reservations)
                {
                    mExcelView.setCellValue(mRow, index++, totAdults.ToString("0"));
                    mExcelView.setCellValue(mRow, index++, totChildren.ToString("0"));
                    index++;
                }
                else
                {
                    index++;
                    index++;
                    index++;
                }
                // Non-reservation layouts get empty strings under the two package columns,
                // matching their empty header titles.
                if(pDataType == dataType.Reservations)
                {
                    mExcelView.setCellValue(mRow, index++,totPackage);
                }
                else
                {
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
                // Same two formulas as the data rows applied to the per-call totals, so these
                // cells equal the sums of the row values above them.
                mExcelView.setCellValue(mRow, index++, totAccom + totConf + totCharges + totPayments + totExpenses + totLevies + totCommissions + totPackageExtras + totRefund);
                mExcelView.setCellValue(mRow, index++, totAccom + totConf + totCharges + totCommissions + totPackageExtras + totLevies + totExpenses);
                mRow++;
            }
        }

        /// <summary>
        /// Returns the FROM part of the standard reservation query: the ConfRes CTE joined to
        /// reservations and LEFT JOINed to one grouped aggregate row per reservation. Because the
        /// join is LEFT, a reservation with no transaction matching agg still appears, with NULL
        /// sums.
        /// </summary>
        private string getReservationSumsFromSQL()
        {
            // Enum values are cast to int so they are spliced into the SQL as numbers.
            const int pT_Accom = (int)ProductTypeTypes.Accommodation;
            const int pT_Conf = (int)ProductTypeTypes.Conference;
            // Shared predicate fragments: pNT_ProductType means neither accommodation nor
            // conference, pNT_Product means a product line with a known product type.
            string pNT_ProductType = "pt.ProductTypeType<>" + pT_Accom + " AND pt.ProductTypeType<>" + pT_Conf;
            string pNT_Product = "pt.ProductTypeID IS NOT NULL AND t.ProductID IS NOT NULL";

            // Each product line with a known type lands in exactly one of accom, conf, pkgx or
            // other: accom and conf by type whether packaged or not, pkgx for packaged lines of
            // other types, other for the rest; packaged lines also count in pkg. A payment with no
            // SdlPaymentTypes row has a NULL ShowRefund, so it counts in neither payments nor
            // refunds unless its ID is a refund constant.
            return
            " FROM ConfRes AS SdTransactions_1 INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions_1.ReservationID=SdReservations.ReservationID " +
            "LEFT OUTER JOIN (SELECT t.ReservationID, " +
            "SUM(CASE WHEN " + pNT_Product + " AND t.Package_RateNameID IS NOT NULL THEN t.Amount END) AS pkg, " +
            "SUM(CASE WHEN " + pNT_Product + " AND t.Package_RateNameID IS NOT NULL AND " + pNT_ProductType + " THEN t.Amount END) AS pkgx, " +
            "SUM(CASE WHEN " + pNT_Product + " AND pt.ProductTypeType=" + pT_Accom + " THEN t.Amount END) AS accom, " +
            "SUM(CASE WHEN " + pNT_Product + " AND pt.ProductTypeType=" + pT_Conf + " THEN t.Amount END) AS conf, " +
            "SUM(CASE WHEN " + pNT_Product + " AND t.Package_RateNameID IS NULL AND " + pNT_ProductType + " THEN t.Amount END) AS other, " +
            "SUM(CASE WHEN t.PaymentTypeID IS NOT NULL AND pty.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " THEN t.Amount END) AS payments, " +
            "SUM(CASE WHEN t.ExpenseTypeID IS NOT NULL AND t.ExpenseTypeID <> " + (int)ExpenseTypeConsts.Commissions + " THEN t.Amount END) AS expenses, " +
            "SUM(CASE WHEN t.PaymentTypeID IS NOT NULL AND (t.PaymentTypeID = " + (int)PaymentTypeConsts.Refund + " OR t.PaymentTypeID = " + (int)PaymentTypeConsts.RefundBankTransfer + " OR t.PaymentTypeID = " + (int)PaymentTypeConsts.RefundCash + " OR t.PaymentTypeID = " + (int)PaymentTypeConsts.RefundCreditCard + " OR pty.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") THEN t.Amount END) AS refunds, " +
            "SUM(CASE WHEN t.LevyID IS NOT NULL THEN t.Amount END) AS levies, SUM(CASE WHEN t.ExpenseTypeID IS NOT NULL AND t.ExpenseTypeID = " + (int)ExpenseTypeConsts.Commissions + " THEN t.Amount END) AS comms FROM SdTransactions t WITH (NOLOCK) " +
            "INNER JOIN ConfRes ON ConfRes.ReservationID = t.ReservationID LEFT OUTER JOIN SdlProducts p WITH (NOLOCK) ON t.ProductID = p.ProductID " +
            "LEFT OUTER JOIN SdlProductTypes pt WITH (NOLOCK) ON p.ProductTypeID = pt.ProductTypeID " +
            "LEFT OUTER JOIN SdlPaymentTypes pty WITH (NOLOCK) ON pty.PaymentTypeID = t.PaymentTypeID " +
            "WHERE t.Cancel_TransactionID IS NULL AND t.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND t.ReservationID IS NOT NULL " +
            "AND t.DateEffective >= @DateArrival AND t.DateEffective <= @DateDepart GROUP BY t.ReservationID) AS agg ON agg.ReservationID = SdTransactions_1.ReservationID";
        }

        /// <summary>
        /// Builds the invoice-number field for the alternate reservation query from the conference
        /// invoice list cl.lst and the reservation's own non-conference invoices, ordered by
        /// invoice ID.
        /// </summary>
        private string getAltInvoiceListSQL()
        {
            // The database literal for false, used to keep only invoices not cancelled.
            var strNo = DatabaseHandlers.DatabaseHandler.SQLBoolean(false);

            // Each part starts with a comma and STUFF removes the first character: cl.lst
            // '101,102' and own invoices ',205' give ',101,102,205' and then '101,102,205'. When
            // both parts are empty STUFF gets an empty string with start 1 and returns NULL.
            // ltrim(str(...)) strips the padding STR adds.
            return ",(STUFF(ISNULL(',' + cl.lst, '') + ISNULL((SELECT ',' + ltrim(str(i.InvoiceID)) FROM SdInvoices i WITH (NOLOCK) WHERE i.IsCancelled=" + strNo + " AND i.ReservationID IS NOT NULL AND i.Conf_ReservationID IS NULL AND i.ReservationID=SdTransactions_1.ReservationID ORDER BY i.InvoiceID FOR XML PATH('')), ''), 1, 1, ''))";
        }

        /// <summary>
        /// Returns the FROM part of the alternate reservation query: ConfRes joined to
        /// reservations, a LEFT JOIN to cl, which holds a comma list of non-cancelled invoices for
        /// each conference reservation in ConfRes, and an OUTER APPLY named agg that computes the
        /// sums for each row.
        /// </summary>
        private string getAltReservationFromSQL()
        {
            const int pT_Accom = (int)ProductTypeTypes.Accommodation;
            const int pT_Conf = (int)ProductTypeTypes.Conference;
            string pNT_ProductType = "pt.ProductTypeType<>" + pT_Accom + " AND pt.ProductTypeType<>" + pT_Conf;
            string pNT_Product = "pt.ProductTypeID IS NOT NULL AND t.ProductID IS NOT NULL";
            string strNo = DatabaseHandlers.DatabaseHandler.SQLBoolean(false);

            // agg aggregates without GROUP BY, so OUTER APPLY returns one row per reservation,
            // with NULL sums when nothing matches. nontax takes lines outside accommodation and
            // conference with Tax1 = 0, packaged or not; other takes non-packaged ones with Tax1
            // <> 0, so lines with NULL Tax1 fall in neither. expenses includes commissions, and
            // tax sums Tax1 over every matching transaction.
            return
            " FROM ConfRes AS SdTransactions_1 INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions_1.ReservationID=SdReservations.ReservationID " +
            "LEFT OUTER JOIN (SELECT k.Conf_ReservationID, STUFF((SELECT ',' + ltrim(str(i.InvoiceID)) FROM SdInvoices i WITH (NOLOCK) WHERE i.IsCancelled=" + strNo + " AND i.Conf_ReservationID = k.Conf_ReservationID ORDER BY i.InvoiceID FOR XML PATH('')), 1, 1, '') AS lst " +
            "FROM (SELECT DISTINCT iv.Conf_ReservationID FROM SdInvoices iv WITH (NOLOCK) INNER JOIN ConfRes ON ConfRes.ReservationID = iv.Conf_ReservationID WHERE iv.IsCancelled=" + strNo + " AND iv.Conf_ReservationID IS NOT NULL) k) cl ON cl.Conf_ReservationID = SdTransactions_1.ReservationID OUTER APPLY " +
            "(SELECT SUM(CASE WHEN " + pNT_Product + " AND t.Package_RateNameID IS NOT NULL THEN t.Amount END) AS pkg, SUM(CASE WHEN " + pNT_Product + " AND pt.ProductTypeType=" + pT_Accom + " THEN t.Amount END) AS accom, " +
            "SUM(CASE WHEN " + pNT_Product + " AND pt.ProductTypeType=" + pT_Conf + " THEN t.Amount END) AS conf, SUM(CASE WHEN " + pNT_Product + " AND t.Tax1=0 AND " + pNT_ProductType + " THEN t.Amount END) AS nontax, " +
            "SUM(CASE WHEN " + pNT_Product + " AND t.Package_RateNameID IS NULL AND t.Tax1<>0 AND " + pNT_ProductType + " THEN t.Amount END) AS other, SUM(CASE WHEN t.ExpenseTypeID IS NOT NULL THEN t.Amount END) AS expenses, " +
            "SUM(CASE WHEN t.PaymentTypeID IS NOT NULL AND (t.PaymentTypeID = " + (int)PaymentTypeConsts.Refund + " OR t.PaymentTypeID = " + (int)PaymentTypeConsts.RefundBankTransfer + " OR t.PaymentTypeID = " + (int)PaymentTypeConsts.RefundCash + " OR t.PaymentTypeID = " + (int)PaymentTypeConsts.RefundCreditCard + " OR pty.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") THEN t.Amount END) AS refunds, " +
            "SUM(CASE WHEN t.Tax1 IS NOT NULL THEN t.Tax1 END) AS tax, SUM(CASE WHEN " + pNT_Product + " AND t.Package_RateNameID IS NOT NULL AND " + pNT_ProductType + " THEN t.Amount END) AS pkgx FROM SdTransactions t WITH (NOLOCK) LEFT OUTER JOIN SdlProducts p WITH (NOLOCK) ON t.ProductID = p.ProductID " +
            "LEFT OUTER JOIN SdlProductTypes pt WITH (NOLOCK) ON p.ProductTypeID = pt.ProductTypeID LEFT OUTER JOIN SdlPaymentTypes pty WITH (NOLOCK) ON pty.PaymentTypeID = t.PaymentTypeID WHERE t.ReservationID = SdTransactions_1.ReservationID " +
            "AND t.Cancel_TransactionID IS NULL AND t.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND t.ReservationID IS NOT NULL AND t.DateEffective >= @DateArrival AND t.DateEffective <= @DateDepart) AS agg";
        }

        /// <summary>
        /// Correlation clause appended to per-row subqueries so their SdTransactions match the
        /// outer SdTransactions_1 row. Reservations match by ReservationID and accounts by
        /// AccountID; casual sales only repeat the no-reservation, no-account condition unless the
        /// alternate flag narrows them to the same transaction.
        /// </summary>
        private string getTranSQL(dataType pDataType)
        {
            var result = "";
            if (pDataType == dataType.Reservations)
            {
                // Each subquery sums only transactions of the outer row's reservation.
                result = " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.ReservationID=SdTransactions_1.ReservationID";
            }
            else if (pDataType == dataType.CasualSale)
            {
                result = " AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL";
                // With the alternate layout each casual-sale subquery sums only the outer
                // transaction itself.
                if (mIsAltDisplay)
                {
                    result += " AND SdTransactions.TransactionID=SdTransactions_1.TransactionID";
                }
            }
            else if (pDataType == dataType.Accounts)
            {
                // Each subquery sums only non-reservation transactions of the outer row's account.
                result = " AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.AccountID=SdTransactions_1.AccountID";
            }

            return result;
        }

        /// <summary>
        /// Appends one select expression per enabled option, each led by a comma, in a fixed order:
        /// nationality, business source, province, car registration, booked by, payment
        /// responsible, reservation text 1 and 2, type, status, remarks, discount, ETA, ETD. Both
        /// row readers and both header methods walk the flags in this order; with no flag set it
        /// returns an empty string.
        /// </summary>
        private string getExtraFiledsSQLStr(ReservationByStruct pReservationByStruct)
        {
            var result = "";
            if (pReservationByStruct.Nationality)
            {
                // Country name of the reservation's contact, found through the contact's
                // CountryID.
                result = result + " , (SELECT " + SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID and " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID IS NOT NULL)) ";
            }

            if (pReservationByStruct.BusSource)
            {
                result += " , (SELECT SdlReferals.Name FROM SdlReferals WITH (NOLOCK) WHERE SdlReferals.ReferalID = SdReservations.ReferalID AND SdReservations.ReferalID IS NOT NULL) ";
            }

            if (pReservationByStruct.Province)
            {
                // Province only when the contact's postal province is non-empty; otherwise the
                // subquery returns no row and the field is NULL.
                result = result + " , (SELECT C.AddressPostalProv FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE SdReservations.ContactID = C.ContactID AND LEN(C.AddressPostalProv) > 0 AND C.AddressPostalProv IS NOT NULL)";
            }

            if (pReservationByStruct.CarReg)
            {
                result = result + " ,(Select CarRegistration1 FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID = SdReservations.ContactID AND SdReservations.ContactID IS NOT NULL) ";
            }

            if (pReservationByStruct.BookedBy)
            {
                // Booked By is the name of the reservation's Other_AccountID, while Payment Resp.
                // below is the name of its Agent_AccountID.
                result = result + " ,(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Other_AccountID) ";
            }

            if (pReservationByStruct.PayResp)
            {
                result = result + " , (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Agent_AccountID)";
            }

            if (pReservationByStruct.ResText1)
            {
                // ResText1 reads the market category name and ResText2 reads UserField1; their
                // header titles come from the venue's ReservationText1 and ReservationText2.
                result = result + " ,(SELECT " + SdlCache.GetSharedTableName("SdlMarketCategories") + ".Name FROM " + SdlCache.GetSharedTableName("SdlMarketCategories") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdlMarketCategories") + ".MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL)";
            }

            if (pReservationByStruct.ResText2)
            {
                result += " ,SdReservations.UserField1";
            }

            if (pReservationByStruct.ResType)
            {
                result += " , (SELECT SdlReservationTypes.Description FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.ReservationTypeID = SdReservations.ReservationTypeID AND SdReservations.ReservationTypeID IS NOT NULL) ";
            }

            if (pReservationByStruct.ResStatus)
            {
                result += " , (SELECT SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) ";
            }

            if (pReservationByStruct.Remarks)
            {
                result += " , SdReservations.Remarks";
            }

            if (pReservationByStruct.Discount)
            {
                // Discount sums the discount expense type for the reservation with no date, venue
                // or cancellation condition, so it covers all of the reservation's discount lines.
                result = result + " , (SELECT SUM (SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ExpenseTypeID = " + (int)ExpenseTypeConsts.Discount + " AND SdTransactions.ReservationID = SdReservations.ReservationID)";
            }

            if (pReservationByStruct.Eta)
            {
                // ETA and ETD read the ETA/ETD columns when Is24Hours is true and
                // StartTime/EndTime otherwise; the column names are unqualified.
                result = result + " , CASE WHEN Is24Hours=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " THEN ETA ELSE StartTime END";
            }

            if (pReservationByStruct.Etd)
            {
                result = result + " , CASE WHEN Is24Hours=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " THEN ETD ELSE EndTime END";
            }

            return result;
        }

        /// <summary>
        /// Builds AND conditions that drop each status whose option is off; with all options on
        /// only the cancelled exclusion remains. For example, Provisional and Tentative off add a
        /// not-Options status condition and an IsTentative false condition before the cancelled
        /// one.
        /// </summary>
        private string getStatusWhereString(ReservationByStruct pReservationByStruct)
        {
            var result = "";
            if (!pReservationByStruct.Provisional)
            {
                result = result + " AND SdReservations.ReservationStatusID <> " + (int)ReservationStatus.ReservationStatuses.Options;
            }

            if (!pReservationByStruct.Tentative)
            {
                // Tentative is a separate IsTentative flag, not a status ID, so it combines with
                // any status.
                result = result + " AND (SdReservations.IsTentative = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")";
            }

            if (!pReservationByStruct.Confirmed)
            {
                result = result + " AND SdReservations.ReservationStatusID <> " + (int)ReservationStatus.ReservationStatuses.Confirmed;
            }

            if (!pReservationByStruct.InHouse)
            {
                result = result + " AND SdReservations.ReservationStatusID <> " + (int)ReservationStatus.ReservationStatuses.InHouse;
            }

            if (!pReservationByStruct.ActiveOut)
            {
                result = result + " AND SdReservations.ReservationStatusID <> " + (int)ReservationStatus.ReservationStatuses.CheckedOut_and_Room_Active;
            }

            if (!pReservationByStruct.CheckedOut)
            {
                result = result + " AND SdReservations.ReservationStatusID <> " + (int)ReservationStatus.ReservationStatuses.CheckedOut;
            }

            // Cancelled reservations are excluded whatever the options.
            result = result + " AND SdReservations.ReservationStatusID <> " + (int)ReservationStatus.ReservationStatuses.Cancelled;

            return result;
        }

        /// <summary>
        /// Writes the standard column header: an optional bold group-name row, then a bold, wrapped
        /// header row of height 24 registered with addRowToColumnHeadersRange. Each column gets a
        /// format, 8-point font, alignment and width before its title, and these column settings
        /// also cover the data written later. Non-reservation layouts get empty titles in
        /// reservation-only columns so positions stay the same.
        /// </summary>
        private void printReportHeader(string pGroupName, dataType pDataType, ReservationByStruct pReservationByStruct)
        {
            // With a group name the title takes its own row and the header moves one row down.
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
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            // The number of columns set up here must match what the row reader writes; an empty
            // title still reserves its column.
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Room Code" : "");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Room Description" : "");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Room Type " : "");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Conf / Group Name" : "");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Int. Tour Operator" : "");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Folio" : "");

            // With the alternate flag a Date Created column is inserted after Folio, shifting
            // every later column right by one.
            if(mIsAltDisplay)
            {
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellValue(mRow, mCol++,  pDataType == dataType.Reservations ? "Date Created" : "");
            }

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Arrival" : "");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Departure" : "");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 14);
            // The contact column is titled by data type; casual sales get '<Cash Sale>'.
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

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Guest Email" : "");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 6);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Adult" : "");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 6);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Child" : "");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Rate / Package sold" : "");
            // Amount columns use the writer's currency format and right alignment.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Package Total (Excl. Levies)" : "");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Accom");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);

            mExcelView.setCellValue(mRow, mCol++,pDataType == dataType.Reservations? "Package Extras (Excl. Levies)" : "");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Conference Room Charges");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Other Charges");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Levies");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Payments");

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
            mExcelView.setCellValue(mRow, mCol++, "Commission");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Total");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Nett Revenue");

            // The alternate flag adds Bed Nights and Room Nights before Username.
            if (mIsAltDisplay)
            {
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Bed Nights" : "");
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Room Nights" : "");
            }
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Username" : "");
            // Optional titles follow the getExtraFiledsSQLStr flag order and appear only for
            // reservations.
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
                    // The title for this column is the active venue's configured reservation text,
                    // trimmed.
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

            // Leaves the cursor on column 1 of the row right below the header, where the first
            // data row goes.
            mCol = 1;
            mRow++;
        }

        /// <summary>
        /// Alternate layout builder: like the standard one it builds, runs and writes one query,
        /// but shows invoice numbers, company, status and a combined head count, splits other
        /// charges by Tax1 into untaxed and taxed, and reports tax and revenue with and without
        /// tax. It adds no IsConference join condition, selects only transactions without a payment
        /// type, and always applies the status filter.
        /// </summary>
        private async Task printTransactionListDataCustom(ReservationByStruct pReservationByStruct, string pFilterSQL, string pOrderBy, string pGroupName, dataType pDataType)
        {
            var confName = "";
            int adults = 0;
            int totAdults = 0;
            int resID = -1;
            int index = 0;
            bool headerAdded = false;
            decimal package = 0;
            decimal accom = 0;
            decimal conf = 0;
            decimal nonTaxCharges = 0;
            decimal otherCharges = 0;
            decimal expenses = 0;
            decimal refund = 0;
            decimal tax = 0;
            decimal packageExtras = 0;
            // Per-call totals, passed to the whole-report fields only after a non-empty result.
            decimal totPackages = 0;
            decimal totPackagesExtras = 0;
            decimal totAccom = 0;
            decimal totConf = 0;
            decimal totNonTaxCharges = 0;
            decimal totOherCharges = 0;
            decimal totExpenses = 0;
            decimal totRefund = 0;
            decimal totTax = 0;

            var sFromSQL = " FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";
            if (pDataType == dataType.Reservations)
            {
                sFromSQL += " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions_1.ReservationID=SdReservations.ReservationID";
            }

            sFromSQL += " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1.VenueID = " + SdlCache.ActiveVenue.VenueID;
            if (pDataType == dataType.Reservations)
            {
                sFromSQL += " AND SdTransactions_1.ReservationID IS NOT NULL";
            }
            else if (pDataType == dataType.CasualSale)
            {
                sFromSQL += " AND SdTransactions_1.ReservationID IS NULL AND SdTransactions_1.AccountID IS NULL";
            }
            else if (pDataType == dataType.Accounts)
            {
                sFromSQL += " AND SdTransactions_1.ReservationID IS NULL AND SdTransactions_1.AccountID IS NOT NULL";
            }
            // Only non-payment transactions bring a reservation into the list; payments in the
            // range on their own do not.
            sFromSQL += " AND SdTransactions_1.PaymentTypeID IS NULL AND SdTransactions_1.DateEffective >= @DateArrival AND SdTransactions_1.DateEffective <= @DateDepart";

            sFromSQL += getStatusWhereString(pReservationByStruct);


            sFromSQL += pFilterSQL;

            // DISTINCT again covers the full row.
            String SQLStr = " SELECT DISTINCT(SdReservations.ReservationID)";

            if (pDataType == dataType.Reservations)
            {
                // Reservations take the invoice list from getAltInvoiceListSQL, which reads cl
                // from the FROM part built by getAltReservationFromSQL.
                SQLStr += getAltInvoiceListSQL();
            }
            else
            {
                // Other layouts inline one invoice list that covers both own and conference
                // invoices matching the outer ReservationID.
                SQLStr += ",(STUFF((SELECT ',' + ltrim(str(SdInvoices.InvoiceID)) FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND ((SdInvoices.ReservationID IS NOT NULL AND SdInvoices.Conf_ReservationID IS NULL AND SdInvoices.ReservationID=SdTransactions_1.ReservationID) OR (SdInvoices.Conf_ReservationID IS NOT NULL AND SdInvoices.Conf_ReservationID=SdTransactions_1.ReservationID)) FOR XML PATH ('')), 1, 1, ''))";
            }

            // Fields after the invoice list: 2 arrival, 3 departure, 4 Other_AccountID, 5 contact
            // name, 6 status ID, 7 IsActive, 8 NoShow, 9 adults plus children (for a charge master
            // summed over all group members, without the IsActive condition the standard query
            // uses), 10 rate name; the trailing comma leads into the amounts.
            SQLStr += ",SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Other_AccountID,(SELECT TOP 1 ( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " " +
                        "WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID),SdReservations.ReservationStatusID,SdReservations.IsActive,SdReservations.NoShow,((CASE WHEN SdReservations.ChargeMaster = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(S1.Adults) FROM SdReservations S1 WITH (NOLOCK) WHERE S1.Group_ReservationID = SdReservations.Group_ReservationID) ELSE SdReservations.Adults END) + (CASE WHEN SdReservations.ChargeMaster = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(S1.Child1 + S1.Child2 + S1.Child3) FROM SdReservations S1 WITH (NOLOCK) WHERE S1.Group_ReservationID = SdReservations.Group_ReservationID) ELSE (SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) END)),(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) WHERE SdlRateNames.RateNameID = SdReservations.RateNameID AND SdReservations.RateNameID IS NOT NULL),";
            if(pDataType == dataType.Reservations)
            {
                // Amounts 11 to 19 in the order the reader expects: package, accommodation,
                // conference, untaxed, taxed other, expenses, refunds, tax, package extras.
                SQLStr += " agg.pkg, agg.accom, agg.conf, agg.nontax, agg.other, agg.expenses, agg.refunds, agg.tax, agg.pkgx,";
            }
            else
            {
                  // Non-reservation layouts build the same nine amounts in the same order as
                  // correlated subqueries; this first one is the package total.
                  SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK)" +
                       " ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Package_RateNameID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                       " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),";

                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK)" +
                        " ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart" +
                        " AND SdlProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + "),";

                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK)" +
                        " ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart" +
                        " AND SdlProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Conference + "),";

                // For casual sales the untaxed figure is 0 when the outer transaction has Tax1
                // above zero; otherwise it sums that same transaction's untaxed lines outside
                // accommodation and conference.
                if (pDataType == dataType.CasualSale)
                {
                    SQLStr += "(CASE WHEN SdTransactions_1.Tax1 > 0 THEN 0 ELSE (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK)" +
                    " ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Transactionid = sdtransactions_1.transactionid AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Tax1=0)" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                    " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Accommodation + " AND SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Conference + ")) END),";
                }
                else
                {
                    SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK)" +
                            " ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Tax1=0)" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                            " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Accommodation + " AND SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Conference + ")),";
                }

                // Mirror case: the taxed figure is 0 when the outer transaction's Tax1 equals
                // zero, else that transaction's non-packaged taxed lines outside accommodation and
                // conference.
                if (pDataType == dataType.CasualSale)
                {
                    SQLStr += " (CASE WHEN SdTransactions_1.Tax1 = 0 THEN 0 ELSE (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK)" +
                            " ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID and SdTransactions.Transactionid = sdtransactions_1.transactionid AND SdTransactions.Package_RateNameID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Tax1<>0)" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                            " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Accommodation + " AND SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Conference + ")) END),";
                }
                else
                {
                    SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK)" +
                            " ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Package_RateNameID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Tax1<>0)" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                            " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Accommodation + " AND SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Conference + ")),";
                }

                // Expenses here include the commissions expense type, unlike the standard layout.
                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + 
                    " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),";
                // Refunds use the same rule as the standard layout: a refund constant or a payment
                // type flagged ShowRefund true.
                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL" +
                    " AND (SdTransactions.PaymentTypeID = " + (int)PaymentTypeConsts.Refund + " OR SdTransactions.PaymentTypeID = " + (int)PaymentTypeConsts.RefundBankTransfer + " OR SdTransactions.PaymentTypeID = " + (int)PaymentTypeConsts.RefundCash +
                    " OR SdTransactions.PaymentTypeID = " + (int)PaymentTypeConsts.RefundCreditCard +
                    " OR SdTransactions.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "))" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                    " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),";
                // Tax sums Tax1; for casual sales it is 0 when the outer transaction's Tax1 is
                // zero, and otherwise that transaction's own Tax1 total.
                if (pDataType == dataType.CasualSale)
                {
                    SQLStr += " (CASE WHEN SdTransactions_1.Tax1 = 0 THEN 0 ELSE (SELECT SUM(SdTransactions.Tax1)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL and SdTransactions.Transactionid = sdtransactions_1.transactionid AND SdTransactions.Tax1 IS NOT NULL" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                      " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart) END),";
                }
                else
                {
                    SQLStr += " (SELECT SUM(SdTransactions.Tax1)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.Tax1 IS NOT NULL" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                     " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart),";
                }

                // Package extras: packaged product lines outside accommodation and conference.
                SQLStr += " (SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK)" +
                        " ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID AND SdTransactions.Package_RateNameID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL" + getTranSQL(pDataType) + " AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID +
                        " AND SdTransactions.DateEffective >= @DateArrival AND SdTransactions.DateEffective <= @DateDepart AND (SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Accommodation + " AND SdlProductTypes.ProductTypeType<>" + (int)ProductTypeTypes.Conference + ")),";
            }

            if (pDataType==dataType.Reservations)
            {
                SQLStr += "(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.UserID)" + getExtraFiledsSQLStr(pReservationByStruct);
            }
            else if (pDataType != dataType.Accounts)
            {
                SQLStr += "(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions_1.UserID)";
            }

            if (pOrderBy != "")
            {
                // Accounts get no username field, and the last amount already ends with a comma,
                // so the order-by expression is added without another one.
                SQLStr += (pDataType == dataType.Accounts ? "" : ", ") + pOrderBy;
            }

            if (pDataType == dataType.Reservations)
            {
                // Same CTE pattern as the standard builder: distinct qualifying reservation IDs
                // first, then one row per reservation with agg and cl applied.
                SQLStr = "WITH ConfRes AS (SELECT DISTINCT SdTransactions_1.ReservationID" + sFromSQL + ") " + SQLStr + getAltReservationFromSQL();
            }
            else
            {
                SQLStr += sFromSQL;
            }

            if (pOrderBy != "")
            {
                SQLStr += " ORDER BY " + pOrderBy;
            }

            // Same normalisation as the standard builder: start at 00:00:00, end at 23:59:59 of
            // its own day.
            mStartDate = mStartDate.Date; //Date only, no time
            mEndDate = mEndDate.Date.AddDays(1).AddSeconds(-1);

            List<DBParam> parms = new List<DBParam>();
            DBParam parm = new DBParam();

            parm.Name = "@DateArrival";
            parm.DBType = DbType.DateTime;
            parm.Value = mStartDate;
            parms.Add(parm);
            parm = new DBParam();
            parm.Name = "@DateDepart";
            parm.DBType = DbType.DateTime;
            parm.Value = mEndDate;
            parms.Add(parm);
            DataSet aDs = await HelperClass.GetDataSet2(SQLStr, parms);
            DataTable D1 = HelperClass.GetDataSetTable(aDs);
            int currentNumberOfInvoice = 0;
            foreach (DataRow DR in D1.Rows)
            {
                mCol = 1;
                index = 0;

                currentNumberOfInvoice++;

                // Header only on the first result row; an empty result writes nothing and leaves
                // the whole-report totals unchanged.
                if (!headerAdded)
                {
                    mRow++;
                    headerAdded = true;
                    printReportHeaderCustom(pReservationByStruct, pGroupName, pDataType);
                }

                mExcelView.setRowWrapText(mRow);
                resID = DBUtils.SQLObjectGetId(DR[index++]);
                // Field 1, the invoice numbers, goes under Invoice; the reservation ID follows
                // under Folio.
                mExcelView.setCellValue(mRow, mCol++, DR[index] == null ? "n/a" : DBUtils.SQLObjectGetString(DR[index]).Trim());
                index++;
                mExcelView.setCellValue(mRow, mCol++, resID);
                // Arrival and departure are written as 'dd/MM/yyyy' strings, without a time part.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(DR[index++]).ToString("dd/MM/yyyy"));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(DR[index++]).ToString("dd/MM/yyyy"));
                // Field 4 is the other account; its name fills Company, or '<Guest>' when the name
                // is empty.
                var accountId = DBUtils.SQLObjectGetId(DR[index++]);
                confName = await GarletorAccount.GetName(accountId);
                mExcelView.setCellValue(mRow, mCol++, confName == "" ? "<Guest>" : confName);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                index++;
                // The status ID in field 6 is turned into its description through
                // SdlReservationStatus.GetReservationStatus; fields 7 and 8 are then read only to
                // advance the index.
                mExcelView.setCellValue(mRow, mCol++, SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(DR[index++])).Description);
                DBUtils.SQLGetObjectBoolean(DR[index++]);
                DBUtils.SQLGetObjectBoolean(DR[index++]);
                // Field 9, the combined head count, goes through Convert.ToInt16 straight from the
                // field value, which throws OverflowException above 32767; one count column is
                // written here, not two.
                totAdults += adults = Convert.ToInt16(DR[index++]);

                mExcelView.setCellValue(mRow, mCol++, adults);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                index++;
                // Amount fields and Username are read and written only outside casual sales.
                if (pDataType != dataType.CasualSale)
                {
                    package = DBUtils.SQLObjectGetDecimal(DR[index]);
                    index++;

                    accom = DBUtils.SQLObjectGetDecimal(DR[index]);
                    index++;

                    conf = DBUtils.SQLObjectGetDecimal(DR[index]);
                    index++;

                    nonTaxCharges = DBUtils.SQLObjectGetDecimal(DR[index]);
                    index++;

                    otherCharges = DBUtils.SQLObjectGetDecimal(DR[index]);
                    index++;

                    expenses = DBUtils.SQLObjectGetDecimal(DR[index]);
                    index++;

                    refund = DBUtils.SQLObjectGetDecimal(DR[index]);
                    index++;

                    tax = DBUtils.SQLObjectGetDecimal(DR[index]);
                    index++;

                    packageExtras = DBUtils.SQLObjectGetDecimal(DR[index]);
                    index++;

                    totPackages += package;
                    totPackagesExtras += packageExtras;
                    totAccom += accom;
                    totConf += conf;
                    totNonTaxCharges += nonTaxCharges;
                    totOherCharges += otherCharges;
                    totExpenses += expenses;
                    totRefund += refund;
                    totTax += tax;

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
                    mExcelView.setCellValue(mRow, mCol++, nonTaxCharges);
                    mExcelView.setCellValue(mRow, mCol++, otherCharges);
                    mExcelView.setCellValue(mRow, mCol++, expenses);
                    mExcelView.setCellValue(mRow, mCol++, refund);
                    // Revenue excl. tax subtracts tax from the charge sum; refunds and the package
                    // total are not part of it. Example: accommodation 1150, untaxed 100, taxed
                    // other 230, the other parts 0 and tax 180 give 1300 here and 1480 including
                    // tax.
                    decimal revenueExclTax = accom + conf + nonTaxCharges + otherCharges + packageExtras + expenses - tax;

                    mExcelView.setCellValue(mRow, mCol++, revenueExclTax);
                    mExcelView.setCellValue(mRow, mCol++, tax);
                    // Revenue incl. tax is the same sum without the tax subtraction.
                    mExcelView.setCellValue(mRow, mCol++, accom + conf + nonTaxCharges + otherCharges + packageExtras + expenses);
                    if (pDataType != dataType.Accounts)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                    }

                    index++;
                }

                if (pDataType == dataType.Reservations)
                {
                    if (pReservationByStruct.Nationality)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.BusSource)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.Province)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.CarReg)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.BookedBy)
                    {
                        mExcelView.setCellValue(mRow, mCol++, (DR[index] == null ? "< Guest >" : (string.IsNullOrEmpty(DBUtils.SQLObjectGetString(DR[index])) ? "< Guest >" : DBUtils.SQLObjectGetString(DR[index]).Trim())));
                        index++;
                    }

                    if (pReservationByStruct.PayResp)
                    {
                        mExcelView.setCellValue(mRow, mCol++, (DR[index] == null ? "< Guest >" : (string.IsNullOrEmpty(DBUtils.SQLObjectGetString(DR[index])) ? "< Guest >" : DBUtils.SQLObjectGetString(DR[index]).Trim())));
                        index++;
                    }

                    if (pReservationByStruct.ResText1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.ResText2)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.ResType)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.ResStatus)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.Remarks)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.Discount)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.Eta)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }

                    if (pReservationByStruct.Etd)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(DR[index]).Trim());
                        index++;
                    }
                }
                // Reservation and account rows move the cursor down one row.
                if (pDataType != dataType.CasualSale)
                {
                    mRow++;
                }
            }

            // After a non-empty result the per-call totals go into the whole-report fields,
            // including mTotalNonTaxCharges, mTotalTax and mTotalRevenue, which only this builder
            // feeds.
            if (headerAdded)
            {
                mTotalPackage += totPackages;
                mTotalPackageExtras += totPackagesExtras;
                mTotalAccom += totAccom;
                mTotalConf += totConf;
                mTotalNonTaxCharges += totNonTaxCharges;
                mTotalCharges += totOherCharges;
                mTotalExpenses += totExpenses;
                mTotalRefund += totRefund;
                mTotalAdults += totAdults;
                mTotalTax += totTax;

                mExcelView.setRowFontBold(mRow);

                // Gross income uses the same parts as each row's Revenue Incl. Tax, so the last
                // three total cells are grossIncome minus tax, tax, and grossIncome.
                decimal grossIncome = totAccom + totConf + totNonTaxCharges + totOherCharges + totExpenses + totPackagesExtras;

                mTotalRevenue += grossIncome;

                // 'Total' goes in column 7 (Status), the head count total under column 8, and
                // after skipping the rate column the amounts start at column 10, matching
                // printReportHeaderCustom.
                index = 7;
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
                {
                    mExcelView.setCellValue(mRow, index++,totPackages);
                }
                else
                {
                    mExcelView.setCellValue(mRow, index++, "");
                }
                mExcelView.setCellValue(mRow, index++, totAccom);
                if (pDataType == dataType.Reservations)
                {
                    mExcelView.setCellValue(mRow, index++, totPackagesExtras);
                }
                else
                {
                    mExcelView.setCellValue(mRow, index++, "");
                }

                mExcelView.setCellValue(mRow, index++, totConf);
                mExcelView.setCellValue(mRow, index++, totNonTaxCharges);
                mExcelView.setCellValue(mRow, index++, totOherCharges);
                mExcelView.setCellValue(mRow, index++, totExpenses);
                mExcelView.setCellValue(mRow, index++, totRefund);

                mExcelView.setCellValue(mRow, index++, grossIncome - totTax);
                mExcelView.setCellValue(mRow, index++, totTax);

                mExcelView.setCellValue(mRow, index++, grossIncome);

                mRow++;
            }
        }

        /// <summary>
        /// Writes the alternate column header in the same way as printReportHeader; its titles
        /// match the cells the alternate reader writes, from Invoice to Username, then the optional
        /// columns. Unlike the standard header, the optional titles are not limited to
        /// reservations.
        /// </summary>
        private void printReportHeaderCustom(ReservationByStruct pReservationByStruct, string pGroupName, dataType pDataType)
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
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            // Invoice and Folio titles are blank outside reservations, but the columns are still
            // formatted and counted.
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Invoice" : "");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Folio " : "");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Arrival" : "");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Departure" : "");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Company");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Status");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 10);
            // One numeric column holds adults and children together, matching the combined count
            // in the query.
            mExcelView.setCellValue(mRow, mCol++, "Adults and Children");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Rate / Package sold" : "");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Package Total (Excl. Levies)" : "");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Accom");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, pDataType == dataType.Reservations ? "Package Extras (Excl. Levies)" : "");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Conference");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Non-Taxable Charges");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "All Other Charges");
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
            // Optional titles follow the getExtraFiledsSQLStr order so they sit above the values
            // read in that order.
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

            // Leaves the cursor on column 1 of the first data row.
            mCol = 1;
            mRow++;
        }

        /// <summary>
        /// Kind of transaction a builder lists: reservation transactions, account transactions
        /// without a reservation, or casual sales with neither. It picks the FROM filter, the
        /// select columns and the correlation in getTranSQL; TotalRevCMSReport passes only
        /// Reservations.
        /// </summary>
        private enum dataType
        {
            Reservations,

            Accounts,

            CasualSale
        }
    }
}
