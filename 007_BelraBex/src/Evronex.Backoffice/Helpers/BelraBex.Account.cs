/*
 * Helpers for the accounting export. One method stores a DepStillToAllocate figure on one of three
 * report tables, and another stamps a fixed export row as exported. Several methods run pre-export
 * checks for stale reservations, incomplete product mappings and GL codes that no mapping row
 * covers. Other methods page through past exports and load one export's balances before passing
 * them to a longer overload of GetAccountingExportData. Settings are read from
 * SdlCache.ActiveVenue. Most methods log a database exception through CustomLogger and return a
 * default instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
//using Google.Authenticator;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Enums;
using System.Data.SqlTypes;
using Logging;
using Infrastructure.Common.Structs;
using System.Data.Common;
using DatabaseHandlers;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// CountGlCodesNotPosted checks each of these columns in turn. getUnmappedGlCodeClause
        /// pastes the name straight into SQL, so each column must exist in both SdlGLCodes and
        /// SdlPastelMappings.
        /// </summary>
        private static readonly string[] mGlCodeMappedColumns = { "InvGlCode", "ExpGlCode", "ComGlCode", "PMID_GlCode", "PmExpenseGLCode", "CmExpenseGLCode", "ExpenseTypeGlCode", "InsuranceGlCode", "TaxTypeGlCode", "SdrPaymentGlCode" };

        /// <summary>
        /// Builds an UPDATE for the table that matches the report type, keyed on that table's ID
        /// column. It returns true only when at least one row changed. An unknown report type
        /// returns false before any database work, and an exception is logged and also gives false.
        /// </summary>
        private static async Task<bool> updateDepStillToAllocate(int pExportID, decimal pDepStillToAllocate, ReportAccountingType pReportAccountingType)
        {
            var saved = false;
            try
            {
                var lSqlText = new StringBuilder();
                lSqlText.Append("UPDATE ");
                switch (pReportAccountingType)
                {
                    case ReportAccountingType.MonthendReport:
                        lSqlText.Append("SdlMonthEnds");
                        break;
                    case ReportAccountingType.SalesReconReport:
                        lSqlText.Append("SdSalesRecon");
                        break;
                    case ReportAccountingType.AccountingExports:
                        lSqlText.Append("SdlAccountingExports");
                        break;
                    default:
                        return false;
                }
                // The value is written with two decimals, so 12.3 is sent as 12.30.
                lSqlText.Append(" SET DepStillToAllocate=" + pDepStillToAllocate.ToString("0.00"));
                // This switch needs no default, because the first switch has already returned for
                // every other report type.
                switch (pReportAccountingType)
                {
                    case ReportAccountingType.MonthendReport:
                        lSqlText.Append(" WHERE MonthEndID=" + pExportID);
                        break;
                    case ReportAccountingType.SalesReconReport:
                        lSqlText.Append(" WHERE SalesReconID=" + pExportID);
                        break;
                    case ReportAccountingType.AccountingExports:
                        lSqlText.Append(" WHERE AccountingExportID=" + pExportID);
                        break;
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSqlText.ToString());
                    var recordsUpdated = await DB.ExecuteNonQuery();
                    saved = (recordsUpdated > 0);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DB, "", ex);
            }

            return saved;
        }

        /// <summary>
        /// Sets DateExported to the current date on the export row whose AccountingExportID is 1,
        /// and on no other row.
        /// </summary>
        public static async Task<bool> SkipAccountingExport()
        {
            var lSQLCommand = "";
            var skiped = false;
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    lSQLCommand = @"UPDATE SdlAccountingExports SET DateExported=@DatePosted WHERE AccountingExportID=1 ";

                    DB.CreateCommand(lSQLCommand);
                    DB.AddParameter("@DatePosted", DbType.DateTime, Methods.GetCurrentDate());


                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // The flag becomes true as soon as the reader opens, whether or not a row
                        // was updated. Only an exception leaves it false.
                        skiped = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DB, "", ex);
            }
            return skiped;
        }


        /// <summary>
        /// Calls the overload that takes balances and a flag, always with the flag set to true. It
        /// keeps only the first tuple item and then replaces its ExportDate with the date passed
        /// in.
        /// </summary>
        public static async Task<AccountingExportStruct> GetAccountingExportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            var data = (await SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, true)).Item1;
            data.ExportDate = pDateExported;
            return data;
        }

        public static async Task<bool> NoshowReservationsExists(DateTime pExportDate)
        {
            //This is only an error if the SdlReservation has been in the past, because these reservations witll own a balance and this wont bring in complete data
            var hasData = await DBUtils.Exists("SdReservations", pExportDate,
                                        @"WHERE DateDepart <= @Date AND NoShow=" + DatabaseHandler.SQLBoolean(true) +
                                        @"  AND ReservationStatusID<>" + (int)ReservationStatuses.CheckedOut +
                                        @"  AND ReservationStatusID<>" + (int)ReservationStatuses.DayVisit +
                                        @" AND IsActive = " + DatabaseHandler.SQLBoolean(true));
            return hasData;
        }

        /// <summary>
        /// Each of the first three checks returns true early. The first fires when the venue does
        /// not exclude supplier GRVs and has no purchases tax item code, and the second when
        /// SdlPastelMappings has no rows at all. Otherwise the result is whatever
        /// CountGlCodesNotPosted reports.
        /// </summary>
        public static async Task<bool> CheckZeroIDsOnProducts()
        {
            if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs && string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelPurchasesTaxItemCode))
                return true;
            if (!(await DBUtils.Exists("SdlPastelMappings", "")))
                return true;
            // Matches mappings that have a GL account but no internal reference of any kind. An
            // InternalGuID equal to Guid.Empty counts as missing, the same as NULL.
            if (await DBUtils.Exists("SdlPastelMappings", @" WHERE GLAccount IS NOT NULL AND (((InternalGuID IS NULL) OR(InternalGuID = '" + Guid.Empty.ToString() + @"')) AND (InternalCode IS NULL) AND (Pastel_InternalID IS NULL))"))//this sould be a valid code
                return true;
            return await CountGlCodesNotPosted();
        }

        //checked-in reservations with dates in the past
        public static async Task<bool> CheckedInReservationsExists(DateTime pExportDate)
        {
            // Unlike the no-show check, this ignores the NoShow flag and also leaves Cancelled
            // reservations out.
            var hasData = await DBUtils.Exists("SdReservations", pExportDate,
                                        @"WHERE DateDepart <= @Date AND ReservationStatusID NOT IN (" + (int)ReservationStatuses.CheckedOut + "," + (int)ReservationStatuses.DayVisit + "," + (int)ReservationStatuses.Cancelled + @")  AND IsActive = " + DatabaseHandler.SQLBoolean(true));

            return hasData;
        }

        /// <summary>
        /// Reads Pastel_InternalID for every mapping that has a GL account but no InternalGUID. It
        /// returns false when there are no such rows or when any ID is zero or negative. Only after
        /// that does it return true, and only if no GL code column is left unmapped. An early
        /// return still disposes the reader and the handler.
        /// </summary>
        public static async Task<bool> CheckPastelIDsOnProducts()
        {
            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(@"SELECT Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE GLAccount IS NOT NULL AND InternalGUID IS NULL");
                DB.SetCommandTimeout(0);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (SQLdta.HasRows)
                    {
                        while (await SQLdta.ReadAsync())
                            if (await DB.SQLGetLongId(SQLdta, 0) <= 0)
                                return false;
                    }
                    else
                        return false;
                }
            }
            return !await CountGlCodesNotPosted();
        }

        /// <summary>
        /// Returns true at the first column in mGlCodeMappedColumns that has an unmapped GL code,
        /// so later columns are not queried.
        /// </summary>
        private static async Task<bool> CountGlCodesNotPosted()
        {
            var excludePaymentsClause = "";
            // When the venue excludes payments, only GL codes without a PaymentTypeID are checked.
            // Of those, the rows kept have no expense type or one other than CashUp, CashDown,
            // Change, ReverseChange or WorkingFloat. The text opens with AND so it can follow the
            // WHERE that getUnmappedGlCodeClause ends with.
            if (SdlCache.ActiveVenue.PastelExcludePayments)
            {
                excludePaymentsClause += " AND (";
                excludePaymentsClause += @"SdlGLCodes.PaymentTypeID IS NULL AND (SdlGLCodes.ExpenseTypeID IS NULL";
                excludePaymentsClause += @" OR (SdlGLCodes.ExpenseTypeID IS NOT NULL AND";
                excludePaymentsClause += @" SdlGLCodes.ExpenseTypeID <> " + (int)Infrastructure.Common.Enums.ExpenseTypes.CashUp;
                excludePaymentsClause += @" AND SdlGLCodes.ExpenseTypeID <> " + (int)Infrastructure.Common.Enums.ExpenseTypes.CashDown;
                excludePaymentsClause += @" AND SdlGLCodes.ExpenseTypeID <> " + (int)Infrastructure.Common.Enums.ExpenseTypes.Change;
                excludePaymentsClause += @" AND SdlGLCodes.ExpenseTypeID <> " + (int)Infrastructure.Common.Enums.ExpenseTypes.ReverseChange;
                excludePaymentsClause += @" AND SdlGLCodes.ExpenseTypeID <> " + (int)Infrastructure.Common.Enums.ExpenseTypes.WorkingFloat;
                excludePaymentsClause += @")))";
            }

            foreach (var col in mGlCodeMappedColumns)
                if (await DBUtils.Exists("SdlGLCodes", getUnmappedGlCodeClause(col) + excludePaymentsClause))
                    return true;
            return false;
        }

        /// <summary>
        /// Builds an anti-join against the distinct mapped values of the column, counting only
        /// mappings that have a GL account. For example, with InvGlCode, a SdlGLCodes row with
        /// InvGlCode 5 is matched when no such mapping row has InvGlCode 5.
        /// </summary>
        private static string getUnmappedGlCodeClause(string pColumn)
        {
            return @" LEFT JOIN (SELECT DISTINCT P." + pColumn + @" FROM SdlPastelMappings P WITH (NOLOCK) WHERE P." + pColumn + @" IS NOT NULL AND P.GLAccount IS NOT NULL) MP ON MP." + pColumn + @" = SdlGLCodes." + pColumn + @" WHERE SdlGLCodes." + pColumn + @" IS NOT NULL AND MP." + pColumn + @" IS NULL";
        }

        /// <summary>
        /// With pFrom at zero or above, this returns a page of up to 30 exports numbered from the
        /// newest, with RowNum from pFrom to pFrom+29. For example, pFrom=1 gives rows 1–30 and
        /// pFrom=31 the next 30. Because ROW_NUMBER starts at 1, pFrom=0 yields only rows 1–29. A
        /// negative pFrom returns every export, newest first.
        /// </summary>
        public static async Task<List<AccountingExportData>> loadAccountsExported(int pFrom)
        {
            var data = new List<AccountingExportData>();
            var lSQLCommand = "";

            try
            {
                lSQLCommand = "SELECT AccountingExportID,DateClosed,OpenBalance,Sales,Payments,Expenses,CloseBalance,DateExported,UserID,DateCreated";
                if (pFrom >= 0)
                    lSQLCommand += " FROM(SELECT ROW_NUMBER() OVER(ORDER BY AccountingExportID DESC) AS RowNum, * FROM SdlAccountingExports WITH (NOLOCK)) AS Exports WHERE RowNum >= " + pFrom + " AND RowNum < " + (pFrom + 30) + " ORDER BY RowNum";
                else
                    lSQLCommand += " FROM SdlAccountingExports WITH (NOLOCK) ORDER BY AccountingExportID DESC";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSQLCommand);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Column 8 is read twice, once for UserID and once to look up the
                            // display name.
                            var item = new AccountingExportData()
                            {
                                AccountingExportID = await DB.SQLGetId(SQLdta, 0),
                                DateClosed = await DB.SQLGetDateTime(SQLdta, 1),
                                OpenBalance = await DB.SQLGetDecimal(SQLdta, 2),
                                Sales = await DB.SQLGetDecimal(SQLdta, 3),
                                Payments = await DB.SQLGetDecimal(SQLdta, 4),
                                Expenses = await DB.SQLGetDecimal(SQLdta, 5),
                                CloseBalance = await DB.SQLGetDecimal(SQLdta, 6),
                                DateExported = await DB.SQLGetDateTime(SQLdta, 7),
                                UserID = await DB.SQLGetId(SQLdta, 8),
                                Username = SdlUser.UserDisplayName(await DB.SQLGetId(SQLdta, 8)),
                                DateCreated = await DB.SQLGetDateTime(SQLdta, 9)
                            };
                            data.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DB, "" , ex);
            }
            // On an exception, any items read before the failure are still returned.
            return data;
        }

        /// <summary>
        /// Loads the export's opening balance, closing balance and close date. It also loads the
        /// latest DateClosed among exports with a lower ID, and FromDate becomes the start of the
        /// day after it. For example, a previous close at 15:00 on day D gives midnight of day D+1.
        /// With no earlier export, FromDate is DateTime.MinValue. If the export row is missing, the
        /// balances keep their defaults.
        /// </summary>
        public static async Task<(AccountingExportStruct, JObject)> GetAccountingExportData(int pExportID, bool pForReport = false)
        {
            AccountingExportBalances balances = new AccountingExportBalances();
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    var lSQLCommand = "SELECT OpenBalance, CloseBalance, DateClosed,(SELECT TOP 1 DateClosed FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID<" + pExportID + " ORDER BY DateClosed DESC) FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID=" + pExportID;
                    DB.CreateCommand(lSQLCommand);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            balances.OpeningBalance = await DB.SQLGetDecimal(SQLdta, 0);
                            balances.ClosingBalance = await DB.SQLGetDecimal(SQLdta, 1);
                            balances.CloseDate = await DB.SQLGetDateTime(SQLdta, 2);
                            balances.FromDate = SQLdta.IsDBNull(3) ? DateTime.MinValue : SQLdta.GetDateTime(3).Date.AddDays(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DB, "", ex);
            }
            // Debtor is set outside the try, so it is filled even when the balance query failed.
            balances.Debtor = SdlCache.ActiveVenue.PastelDebtorControlAccount;
            return await GetAccountingExportData(pExportID, balances, pForReport);
        }


    }
}
