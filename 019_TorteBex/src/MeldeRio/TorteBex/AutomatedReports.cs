/*
 * Keeps automated report definitions in a shared table, builds each report's file when it falls
 * due, and emails it as an attachment. Save, GetAutomatedReports and DeleteAutomatedReport manage
 * the definition rows. DoAutomatedReports is the event-driven entry: it hands a day-end, month-end
 * or account-close ID to the matching builder. DoTimeBasedAutomatedReports is the clock-driven
 * entry: it loads Timed definitions and asks shouldRunReport whether each is due, using the latest
 * send found in AutomatedReportsSent. It then builds and sends the report, records the send, and
 * prunes that log. Both entries return early unless Methods.IsLordaliaPC or Methods.IsHosted is
 * true, and every builder ends in SendAutomatedReportEmail.
 */
using CurrencyCodes;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using TorteBex.Accounting_Close_and_Post;
using TorteBex.Day_End;
using TorteBex.Debtors;
using TorteBex.FrontDesk;
using TorteBex.Month_End;
using TorteBex.Reservations;
using TorteBex.Revenue;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Methods = Infrastructure.Common.Utilities.Methods;

namespace TorteBex
{
    /// <summary>
    /// Every member is static and the class has no fields, so calls share state only through the
    /// database tables, GarletorCache and the temp folder the attachments are written to.
    /// </summary>
    public class AutomatedReports
    {
        /// <summary>
        /// Inserts one new definition row and returns the same model with AutomatedReportID filled
        /// in and Saved showing whether a row was written. If no row is affected, the model still
        /// comes back with its new ID but Saved is false. Any exception is rethrown wrapped, so a
        /// caller never gets a model back from a failed call.
        /// </summary>
        public static async Task<AutomatedReportsModel> Save(AutomatedReportsModel pModel, int pUserID)
        {
            // Cleared first so that every path short of a confirmed insert leaves Saved false.
            pModel.Saved = false;

            try
            {
                // The resolved name is used as the INSERT target and is also passed to every
                // Tables.SQLString call, so text values are formatted for the columns of that same
                // table.
                string garletorAutomatedReport = GarletorCache.GetSharedTableName("GarletorAutomatedReports");
                // The ID comes from a sequence keyed by the table name before the insert runs, so
                // a failed insert still uses up a sequence value.
                pModel.AutomatedReportID = await SdlSequence.GetNextValue(garletorAutomatedReport);

                // Builds the statement as one string of 22 columns and 22 values. The column list
                // and the value list must stay in the same order. Whole numbers go through
                // DBUtils.SQLSetIdStr, flags through DatabaseHandler.SQLBoolean and text through
                // Tables.SQLString. An empty or null ReportOptionsJson is written as SQL NULL,
                // which GetAutomatedReports reads back as null.
                string strSQL = "INSERT INTO " + garletorAutomatedReport + " (" +
                                "AutomatedReportID, AutomatedReportType, ReportID, ReportName, Frequency, Weekdays, Time, StartDays, EndDays, StartBefore, EndBefore, Email," +
                                " ProductID, ProductTypeID, ReportOption1," +
                                " ReportOption2, ReportOption3, ReportOption4, ReportOption5, ReportOption6, ReportOptionsJson, Interval" +
                                ") VALUES (" +
                                DBUtils.SQLSetIdStr(pModel.AutomatedReportID) + ", " +
                                DBUtils.SQLSetIdStr(pModel.AutomatedReportType) + ", " +
                                DBUtils.SQLSetIdStr(pModel.ReportID) + ", " +
                                await Tables.SQLString(garletorAutomatedReport, "ReportName", pModel.ReportName, true) + ", " +
                                DBUtils.SQLSetIdStr(pModel.Frequency) + ", " +
                                await Tables.SQLString(garletorAutomatedReport, "Weekdays", pModel.Weekdays, true) + ", " +
                                await Tables.SQLString(garletorAutomatedReport, "Time", pModel.Time, true) + ", " +
                                DBUtils.SQLSetIdStr(pModel.StartDays) + ", " +
                                DBUtils.SQLSetIdStr(pModel.EndDays) + ", " +
                                DatabaseHandler.SQLBoolean(pModel.StartBefore) + ", " +
                                DatabaseHandler.SQLBoolean(pModel.EndBefore) + ", " +
                                await Tables.SQLString(garletorAutomatedReport, "Email", pModel.Email, true) + ", " +
                                DBUtils.SQLSetIdStr(pModel.ProductID) + ", " +
                                DBUtils.SQLSetIdStr(pModel.ProductTypeID) + ", " +
                                DatabaseHandler.SQLBoolean(pModel.ReportOption1) + ", " +
                                DatabaseHandler.SQLBoolean(pModel.ReportOption2) + ", " +
                                DatabaseHandler.SQLBoolean(pModel.ReportOption3) + ", " +
                                DatabaseHandler.SQLBoolean(pModel.ReportOption4) + ", " +
                                DatabaseHandler.SQLBoolean(pModel.ReportOption5) + ", " +
                                DatabaseHandler.SQLBoolean(pModel.ReportOption6) + ", " +
                                (string.IsNullOrEmpty(pModel.ReportOptionsJson) ? "NULL" : await Tables.SQLString(garletorAutomatedReport, "ReportOptionsJson", pModel.ReportOptionsJson, true)) + ", " +
                                DBUtils.SQLSetIdStr(pModel.Interval) +
                                ")";

                // The handler is created with an empty string argument, and the using block
                // disposes it once the insert finishes.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strSQL, null);
                    // ExecuteNonQuery returns the number of affected rows; any count above zero
                    // means the definition was stored.
                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                }

                // The activity entry is written only after a successful insert and is credited to
                // the caller's user ID. An exception here still reaches the catch below, even
                // though the row already exists.
                if (pModel.Saved)
                    await SdlActivityLog.AddActivity("User created new automated report", ActivityCategory.AutomatedReport, pModel.AutomatedReportID, pUserID);
            }
            catch (Exception ex)
            {
                // Wraps failures from the sequence, the insert or the activity log and keeps the
                // original as the inner exception.
                throw new Exception("Could not save the Automated Report, ReportModel not saved and Rolled Back", ex);
            }

            return pModel;
        }

        /// <summary>
        /// Returns every definition when pAutoReportType is -1, otherwise only that type. Each row
        /// carries the time of its most recent send. Errors are logged and swallowed, so callers
        /// get an empty list, or only the rows read before the failure, instead of an exception.
        /// </summary>
        public static async Task<List<AutomatedReportsModel>> GetAutomatedReports(int pAutoReportType = -1)
        {
            List<AutomatedReportsModel> result = new List<AutomatedReportsModel>();

            try
            {
                // The CTE numbers each report's send-log rows from newest to oldest, and the join
                // keeps only rn = 1. That gives exactly one row per definition however many sends
                // exist. The LEFT JOIN keeps definitions that were never sent, with DateSent as
                // NULL. The SELECT column order fixes the reader ordinals 0 to 23 used below.
                string strSQL = "WITH LatestReports AS (" +
                                "   SELECT *, ROW_NUMBER() OVER (PARTITION BY AutomatedReportID ORDER BY DateSent DESC) as rn" +
                                "   FROM AutomatedReportsSent" +
                                ")" +
                                "SELECT" +
                                "\tSAR.AutomatedReportID, SAR.AutomatedReportType, SAR.ReportID, SAR.ReportName, SAR.Frequency, SAR.Weekdays, SAR.[Time], SAR.StartDays, " +
                                "SAR.EndDays, SAR.StartBefore, SAR.EndBefore, SAR.Email, SAR.ProductID, SAR.ProductTypeID, SAR.ReportOption1, SAR.ReportOption2, " +
                                "SAR.ReportOption3, SAR.ReportOption4, SAR.ReportOption5, SAR.ReportOption6, SAR.ReportOptionsJson, SAR.Interval, SAR.DateCreated, ARS.DateSent " +
                                "FROM " + GarletorCache.GetSharedTableName("GarletorAutomatedReports") + " SAR WITH (NOLOCK) " +
                                "LEFT JOIN LatestReports ARS ON SAR.AutomatedReportID = ARS.AutomatedReportID AND ARS.rn = 1";
                // The type is a plain int joined into the text; the WHERE clause is applied after
                // the join. Example: type 3 appends " WHERE SAR.AutomatedReportType = 3;".
                if (pAutoReportType != -1)
                {
                    strSQL += " WHERE SAR.AutomatedReportType = " + pAutoReportType + ";";
                }
                else
                {
                    strSQL += ";";
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strSQL, null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Each ordinal must match the SELECT list: 20 is ReportOptionsJson and
                            // 23 is the joined DateSent. Both are checked for DBNull first. A
                            // missing DateSent becomes SqlDateTime.MinValue (1753-01-01), which
                            // shouldRunReport compares against to detect a report that was never
                            // sent.
                            result.Add(
                                new AutomatedReportsModel()
                                {
                                    AutomatedReportID = await DB.SQLGetId(SQLdta, 0),
                                    AutomatedReportType = await DB.SQLGetId(SQLdta, 1),
                                    ReportID = await DB.SQLGetId(SQLdta, 2),
                                    ReportName = await DB.SQLGetString(SQLdta, 3),
                                    Frequency = await DB.SQLGetId(SQLdta, 4),
                                    Weekdays = await DB.SQLGetString(SQLdta, 5),
                                    Time = await DB.SQLGetString(SQLdta, 6),
                                    StartDays = await DB.SQLGetId(SQLdta, 7),
                                    EndDays = await DB.SQLGetId(SQLdta, 8),
                                    StartBefore = await DB.SQLGetBoolean(SQLdta, 9),
                                    EndBefore = await DB.SQLGetBoolean(SQLdta, 10),
                                    Email = await DB.SQLGetString(SQLdta, 11),
                                    ProductID = await DB.SQLGetId(SQLdta, 12),
                                    ProductTypeID = await DB.SQLGetId(SQLdta, 13),
                                    ReportOption1 = await DB.SQLGetBoolean(SQLdta, 14),
                                    ReportOption2 = await DB.SQLGetBoolean(SQLdta, 15),
                                    ReportOption3 = await DB.SQLGetBoolean(SQLdta, 16),
                                    ReportOption4 = await DB.SQLGetBoolean(SQLdta, 17),
                                    ReportOption5 = await DB.SQLGetBoolean(SQLdta, 18),
                                    ReportOption6 = await DB.SQLGetBoolean(SQLdta, 19),
                                    ReportOptionsJson = await SQLdta.IsDBNullAsync(20) ? null : await DB.SQLGetString(SQLdta, 20),
                                    Interval = await DB.SQLGetId(SQLdta, 21),
                                    DateCreated = await DB.SQLGetDateTime(SQLdta, 22),
                                    DateSent = await SQLdta.IsDBNullAsync(23) ? SqlDateTime.MinValue.Value : await DB.SQLGetDateTime(SQLdta, 23)
                                });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged against the active venue with an empty message. Nothing is rethrown, so
                // the method still returns whatever rows were collected.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.StoreData, "", ex);
            }

            return result;
        }

        /// <summary>
        /// Removes one definition and returns true only when a row was deleted. Its rows in
        /// AutomatedReportsSent are left in place and disappear later through the one-month pruning
        /// in runAutomatedReportsSentMaintenance.
        /// </summary>
        public static async Task<bool> DeleteAutomatedReport(int pAutoReportID, int pUserID)
        {
            bool saved = false;

            // A negative ID returns false without touching the database.
            if (pAutoReportID < 0)
                return saved;

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string strSQL = "DELETE FROM " + GarletorCache.GetSharedTableName("GarletorAutomatedReports") + " WHERE AutomatedReportID = " + pAutoReportID.ToString() + ";";

                    DB.CreateCommand(strSQL, null);
                    // Sets the command timeout to zero before running the delete.
                    DB.SetCommandTimeout(0);

                    saved = await DB.ExecuteNonQuery() > 0;
                }

                // The activity entry is written only when a row was actually deleted, so deleting
                // an ID that does not exist logs nothing.
                if (saved)
                    await SdlActivityLog.AddActivity("User deleted automated report", ActivityCategory.AutomatedReport, pAutoReportID, pUserID);
            }
            catch (Exception ex)
            {
                // Wraps any failure with the report ID in the message and keeps the original as
                // the inner exception.
                throw new Exception("Error deleting Automated ReportModel with ID " + pAutoReportID.ToString(), ex);
            }

            return saved;
        }

        /// <summary>
        /// Records a send by appending a row to AutomatedReportsSent rather than updating the
        /// definition. The newest row is what GetAutomatedReports reports as DateSent. A negative
        /// ID returns false without writing, and failures are rethrown wrapped.
        /// </summary>
        private static async Task<bool> updateReportLastSentDate(int pAutoReportID, string pReportName, DateTime pDateSent)
        {
            if (pAutoReportID < 0)
                return false;

            try
            {
                // Unlike the other statements here, values go in as typed parameters, so the
                // report name and the timestamp are not formatted into the SQL text.
                string strSQL = "INSERT INTO " + GarletorCache.GetSharedTableName("AutomatedReportsSent") + " (" +
                            "\tAutomatedReportID," +
                            "\tReportName," +
                            "\tDateSent" +
                            ") VALUES (" +
                            " @AutomatedReportID," +
                            "\t@ReportName, " +
                            "@DateSent) ";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strSQL, null);
                    DB.AddParameter("@AutomatedReportID", DbType.Int32, pAutoReportID, ParameterDirection.Input);
                    DB.AddParameter("@ReportName", DbType.String, pReportName, ParameterDirection.Input);
                    DB.AddParameter("@DateSent", DbType.DateTime, pDateSent, ParameterDirection.Input);
                    // True when the insert affected at least one row.
                    return (await DB.ExecuteNonQuery() > 0);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error creating Automated Report log with ID " + pAutoReportID.ToString(), ex);
            }
        }

        /// <summary>
        /// Entry for event-driven reports. pID is the day-end, month-end or account-close ID, and
        /// each builder passes it on to its report classes. Any other type, Timed included, falls
        /// to default and does nothing. Timed reports are run by DoTimeBasedAutomatedReports
        /// instead.
        /// </summary>
        public static async Task DoAutomatedReports(int pID, AutoReportType pAutoRepType)
        {
            // Outside the two environments this check accepts, the method returns silently without
            // loading any definitions.
            if (!Methods.IsLordaliaPC() && !Methods.IsHosted())
                return;

            try
            {
                switch (pAutoRepType)
                {
                    case AutoReportType.DayEnd:
                        await DoAutomatedDayEndReports(pID);
                        break;
                    case AutoReportType.MonthEnd:
                        await DoAutomatedMonthEndReports(pID);
                        break;
                    case AutoReportType.AccountClose:
                        await DoAutomatedAccCloseReports(pID);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Wraps builder failures. The builders already fold their own exception text into
                // a new message, so an inner exception here may carry nested text.
                throw new Exception("Error doing automated report.", ex);
            }
        }

        /// <summary>
        /// Decides whether a Timed report is due at pNow. Time is parsed as an hour of the day; a
        /// value that does not parse leaves reportHour at 0, which means midnight. notBeenSent is
        /// true when DateSent holds the minimum date that GetAutomatedReports uses for reports with
        /// no send-log row. Frequency values outside the three cases return false.
        /// </summary>
        private static bool shouldRunReport(AutomatedReportsModel pReport, DateTime pNow)
        {
            Int32.TryParse(pReport.Time, out int reportHour);
            DateTime dateSent = pReport.DateSent;
            bool notBeenSent = (dateSent.Date == SqlDateTime.MinValue.Value.Date);

            switch ((AutoReportFrequncy)pReport.Frequency)
            {
                // Interval example: Interval 30, last sent at 10:00. At 10:29 the report is not
                // due; at 10:30 it is. A report that was never sent counts from DateCreated
                // instead.
                case AutoReportFrequncy.Daily:
                    // If interval is set, run report every 'Interval' minutes (ignore Time)
                    if (pReport.Interval > 0)
                    {
                        if (notBeenSent)
                            return pNow >= pReport.DateCreated.AddMinutes(pReport.Interval);
                        return pNow >= dateSent.AddMinutes(pReport.Interval);
                    }
                    // Run report at the specified hour (Default Behaviour)
                    return (pNow.Hour == reportHour) &&
                        (notBeenSent || (dateSent.Day != pNow.Day && dateSent.Date < pNow.Date));

                case AutoReportFrequncy.Weekly:
                    // Weekdays is matched by substring against the current-culture abbreviated day
                    // name from ToString("ddd"), so stored names must use the same culture. A null
                    // Weekdays gives false through the == true comparison.
                    if (pReport.Weekdays?.Contains(pNow.ToString("ddd")) == true &&
                        pNow.Hour == reportHour &&
                        (notBeenSent || (dateSent.Day != pNow.Day && dateSent.Date < pNow.Date)))
                    {
                        return true;
                    }
                    break;

                case AutoReportFrequncy.Monthly:
                    // Due only on the first day of the month, during the configured hour, and only
                    // if nothing was sent earlier that day.
                    if (pNow.Day == 1 && pNow.Hour == reportHour &&
                        (notBeenSent || dateSent.Date < pNow.Date))
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Deletes send-log rows older than one month, measured by SQL Server's own clock through
        /// GETDATE, and returns true if any rows went. Once all of a report's rows are gone,
        /// GetAutomatedReports returns the minimum date for it, and shouldRunReport treats it as
        /// never sent. Failures are logged and then rethrown wrapped.
        /// </summary>
        private static async Task<bool> runAutomatedReportsSentMaintenance()
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string sql = $"DELETE FROM {GarletorCache.GetSharedTableName("AutomatedReportsSent")} WHERE DateSent < DATEADD(MONTH, -1, GETDATE())";
                    DB.CreateCommand(sql, null);
                    return (await DB.ExecuteNonQuery() > 0);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.StoreData, "", ex);
                throw new Exception("Error running maintenance on AutomatedReportsSent", ex);
            }
        }

        /// <summary>
        /// Clock-driven entry, meant to be called repeatedly. For each Timed definition that is
        /// due, it builds and emails the report and then records the send. The pruning runs only
        /// after the loop finishes. An exception on one report aborts the rest of the loop and the
        /// pruning, so those reports wait for the next call.
        /// </summary>
        public static async Task DoTimeBasedAutomatedReports()
        {
            if (!Methods.IsLordaliaPC() && !Methods.IsHosted())
                return;

            try
            {
                List<AutomatedReportsModel> autoReports = await GetAutomatedReports((int)AutoReportType.Timed);

                // When there are no Timed definitions, the method returns before the pruning runs
                // as well.
                if (autoReports == null || autoReports.Count == 0) return;

                // One timestamp serves both the due checks and the recorded send times, so each
                // recorded DateSent equals the moment its check passed.
                DateTime now = Methods.GetCurrentDate();

                foreach (AutomatedReportsModel autoReport in autoReports)
                {
                    if (shouldRunReport(autoReport, now))
                    {
                        await BuildAndSendTimeBasedAutomatedReport(autoReport);
                        // Recorded only after BuildAndSendTimeBasedAutomatedReport returns
                        // normally. That method returns without emailing for unsupported
                        // ReportIDs, and the send is still recorded in that case.
                        await updateReportLastSentDate(autoReport.AutomatedReportID, autoReport.ReportName, now); // update the last sent date on the automated report
                    }
                }

                await runAutomatedReportsSentMaintenance();
            }
            catch (Exception ex)
            {
                throw new Exception("Error performing time-based automated reports.", ex);
            }
        }

        /// <summary>
        /// Builds one Timed report and emails it. The date range comes from GetReportDate, relative
        /// to midnight today. ReportID 18 uses the product type and three option flags. ReportID 19
        /// uses only the start date, four flags and the JSON options. Any other ReportID returns
        /// without sending. pID -1 tells SendAutomatedReportEmail to leave the ID out of the file
        /// name.
        /// </summary>
        public static async Task BuildAndSendTimeBasedAutomatedReport(AutomatedReportsModel pAutoReport)
        {
            byte[] bytes = new byte[0];

            try
            {
                // get start and end dates
                DateTime StartDate = GetReportDate(pAutoReport.StartBefore, pAutoReport.StartDays);
                DateTime endDate = GetReportDate(pAutoReport.EndBefore, pAutoReport.EndDays);
                switch (pAutoReport.ReportID)
                {
                    case 18:
                        RoomTypeHistoryForecast rms = new RoomTypeHistoryForecast();
                        bytes = Converter.ConvertToExcel(await rms.RoomTypeHistoryForecastReport(StartDate, endDate, pAutoReport.ProductTypeID, pAutoReport.ReportOption1, pAutoReport.ReportOption2, pAutoReport.ReportOption3));
                        break;
                    case 19:
                        RoomingList rlm = new RoomingList();
                        // ReportOptionsJson has to hold JSON for an ArrivalDepartStruct; Save
                        // stores NULL when it is empty.
                        bytes = Converter.ConvertToExcel(await rlm.RoomingListReport(StartDate, pAutoReport.ReportOption1, pAutoReport.ReportOption2, true, pAutoReport.ReportOption3, pAutoReport.ReportOption4, JsonConvert.DeserializeObject<ArrivalDepartStruct>(pAutoReport.ReportOptionsJson)));
                        break;
                    default:
                        return;
                }

                await SendAutomatedReportEmail(pAutoReport, -1, bytes);
            }
            catch (Exception ex)
            {
                throw new Exception("Error doing time based automated reports: ", ex);
            }
        }

        /// <summary>
        /// Emails every DayEnd definition for the day-end ID pID. Reports are built in list order,
        /// each converted to an Excel byte array, and the email goes out inside the loop right
        /// after each build. An exception stops the remaining reports.
        /// </summary>
        public static async Task DoAutomatedDayEndReports(int pID)
        {
            List<AutomatedReportsModel> autoReports = new List<AutomatedReportsModel>();
            byte[] bytes = new byte[0];

            try
            {
                autoReports = await GetAutomatedReports((int)AutoReportType.DayEnd);

                if (autoReports.Count() <= 0) return;

                foreach (AutomatedReportsModel autoReport in autoReports)
                {
                    switch (autoReport.ReportID)
                    {
                        case 1: //RevenueSessionReport
                            // ReportOption1 to ReportOption6 map in order to IncludeComp,
                            // IncludeGhost, IncludeHourly, VatIncl, PackagesOnly and SplitGL.
                            // DayEndDate is the closed accounting date for pID with the POS
                            // accounting type.
                            DailyRevenueDetails RevVsBudModel = new DailyRevenueDetails
                            {
                                ReconID = pID,
                                IncludeComp = autoReport.ReportOption1,
                                IncludeGhost = autoReport.ReportOption2,
                                IncludeHourly = autoReport.ReportOption3,
                                VatIncl = autoReport.ReportOption4,
                                PackagesOnly = autoReport.ReportOption5,
                                SplitGL = autoReport.ReportOption6,
                                checkBoxBL = false,
                                DayEndDate = await SdlAccountingExports.GetClosedAccountingDate(pID, (int)ReportAccountingType.POS)
                            };

                            DailyRevenueVSBudget rvb = new DailyRevenueVSBudget();
                            bytes = Converter.ConvertToExcel(await rvb.printRevenueVSBudget(RevVsBudModel));
                            break;
                        case 2: //DebtorsClosingBalances
                            DebtorsClosingBalance dcb = new DebtorsClosingBalance();
                            bytes = Converter.ConvertToExcel(await dcb.DebtorsClosingBalanceReport(pID));
                            break;
                        case 3: //TrailBalance
                            // The method returns a pair: Item1 holds the top-level rows and Item2
                            // the export details that the sub-item calls need.
                            var TBreportData = await DayEndAnalysisClass.TrailBalanceReport(pID, ReportAccountingType.DayEnd);
                            TrailBalanceModel reportDataTableRows = TBreportData.Item1;
                            AccountingExportStruct exportDetails = TBreportData.Item2;

                            var expandedDataForReport = new List<List<TrailBalanceRow>>();

                            // Only rows with a Tag are expanded. exportDetails is replaced by each
                            // call's returned reportdata, so every call sees the state left by the
                            // one before it, and the order of rows matters. expandedDataForReport
                            // gets one list per tagged row, in row order, not one per row.
                            foreach (TrailBalanceRow trodr in reportDataTableRows.Rows)
                            {
                                if (trodr.Tag != null)
                                {
                                    var SubItemData = await DayEndAnalysisClass.TrailBalancePrintReportSubItems(trodr, pID, ReportAccountingType.DayEnd, exportDetails);
                                    List<TrailBalanceRow> SubDatalist = SubItemData.items;
                                    exportDetails = SubItemData.reportdata;
                                    expandedDataForReport.Add(SubDatalist);
                                }
                            }

                            var TBDetail = new Infrastructure.Common.Structs.ExportTrailBalancePrintingData
                            {
                                itemData = reportDataTableRows,
                                SubItemData = expandedDataForReport
                            };

                            TrailBalance tb = new TrailBalance();
                            bytes = Converter.ConvertToExcel(await tb.doTrailBalanceExportPrint(TBDetail));
                            break;
                        case 4: //Guest Ledger
                            GuestLedger gl = new GuestLedger();
                            bytes = Converter.ConvertToExcel(await gl.doGuestLedgerPrint(pID));
                            break;
                        case 5: //Deposit Ledger
                            DepositLedger dl = new DepositLedger();
                            bytes = Converter.ConvertToExcel(await dl.doDepositLedgerPrint(pID));
                            break;
                        case 6: //Export Selected
                            // CreateAsync is given the DayEnd accounting type; the same export
                            // class is used for the month-end report 8.
                            ExportSelected export = await ExportSelected.CreateAsync(pID, ReportAccountingType.DayEnd);

                            bytes = Converter.ConvertToExcel(export.doExportMonthEnd());
                            break;
                    }

                    await SendAutomatedReportEmail(autoReport, pID, bytes);
                }
            }
            catch (Exception ex)
            {
                // The inner exception's full text is joined into the message and no inner
                // exception is attached.
                throw new Exception("Error building Day End Automated Report: " + ex);
            }
        }

        /// <summary>
        /// Emails every MonthEnd definition for the month-end ID pID, using ReportIDs 7 to 12. The
        /// default branch returns from the whole method, so an unknown ReportID stops all the
        /// definitions after it in the list.
        /// </summary>
        public static async Task DoAutomatedMonthEndReports(int pID)
        {
            List<AutomatedReportsModel> autoReports = new List<AutomatedReportsModel>();
            byte[] bytes = new byte[0];

            try
            {
                autoReports = await GetAutomatedReports((int)AutoReportType.MonthEnd);

                if (autoReports.Count() <= 0) return;

                foreach (AutomatedReportsModel autoReport in autoReports)
                {
                    switch (autoReport.ReportID)
                    {
                        case 7: //ManagementByDepartmentNew
                            // pID is passed as both of the first two arguments.
                            ManagementByDepartmentNew MBD = await ManagementByDepartmentNew.CreateAsync(pID, pID, false, false);
                            bytes = Converter.ConvertToExcel(MBD.GetViewer());
                            break;
                        case 8: //Export Selected
                            ExportSelected export = await ExportSelected.CreateAsync(pID, ReportAccountingType.MonthEnd);
                            bytes = Converter.ConvertToExcel(export.doExportMonthEnd());
                            break;
                        case 9: //Debtor Monthly Movement
                            DebtorMonthlyMovement delCom = new DebtorMonthlyMovement();
                            bytes = Converter.ConvertToExcel(await delCom.GetMonthEndMovementReport(pID));
                            break;
                        case 10: //Deposit Allocation Summary
                            // Cases 10, 11 and 12 follow one pattern. Each loads month-end summary
                            // data for pID, summarises it as Revenue, Deposits or CityLedger,
                            // takes Item1, and gets the bytes from PostingDepositsReports.GetBytes
                            // rather than Converter.ConvertToExcel.
                            var depositSummary1 = await DayEndAnalysisClass.AccountingSummaryDeposits(await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.MonthEnd, pID), AccountingSummaryDepositsReportType.Revenue, ReportAccountingType.MonthEnd, pID);
                            var depositSummary1Data = depositSummary1.Item1;
                            PostingDepositsReports depositList1Report = new PostingDepositsReports(AccountingSummaryDepositsReportType.Revenue, depositSummary1Data);
                            bytes = depositList1Report.GetBytes();
                            break;
                        case 11: // Deposit List
                            var depositSummary2 = await DayEndAnalysisClass.AccountingSummaryDeposits(await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.MonthEnd, pID), AccountingSummaryDepositsReportType.Deposits, ReportAccountingType.MonthEnd, pID);
                            var depositSummary2Data = depositSummary2.Item1;
                            PostingDepositsReports depositList2Report = new PostingDepositsReports(AccountingSummaryDepositsReportType.Deposits, depositSummary2Data);
                            bytes = depositList2Report.GetBytes();
                            break;
                        case 12: // City Ledger Allocation
                            var depositSummary3 = await DayEndAnalysisClass.AccountingSummaryDeposits(await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.MonthEnd, pID), AccountingSummaryDepositsReportType.CityLedger, ReportAccountingType.MonthEnd, pID);
                            var depositSummary3Data = depositSummary3.Item1;
                            PostingDepositsReports depositList3Report = new PostingDepositsReports(AccountingSummaryDepositsReportType.CityLedger, depositSummary3Data);
                            bytes = depositList3Report.GetBytes();
                            break;
                        default:
                            return;
                    }

                    await SendAutomatedReportEmail(autoReport, pID, bytes);
                }
            }
            catch (Exception ex)
            {
                // As with day end, the original exception's text goes into the new message with no
                // inner exception attached.
                throw new Exception("Error building Month End Automated Report: " + ex);
            }
        }

        /// <summary>
        /// Emails every AccountClose definition for the accounting export ID pID, using ReportIDs
        /// 13 to 17. An unknown ReportID returns from the whole method, so the definitions after it
        /// are not sent. The three locals declared in the loop are reassigned by each case that
        /// uses them.
        /// </summary>
        public static async Task DoAutomatedAccCloseReports(int pID)
        {
            List<AutomatedReportsModel> autoReports = new List<AutomatedReportsModel>();
            byte[] bytes = new byte[0];

            try
            {
                autoReports = await GetAutomatedReports((int)AutoReportType.AccountClose);

                if (autoReports.Count() <= 0) return;

                foreach (AutomatedReportsModel autoReport in autoReports)
                {
                    AccountingExportStruct exportDetails;
                    AccountingExportBalances exportBalances;
                    bool hasRevCentre;

                    switch (autoReport.ReportID)
                    {
                        case 13: //Transaction Summary
                            // The third argument false is passed to GetClosedAccountingDate in
                            // every account-close case; here the date it returns sets the report's
                            // cut-off.
                            DateTime dateExported = await SdlAccountingExports.GetClosedAccountingDate(pID, (int)ReportAccountingType.AccountingClosed, false);
                            Infrastructure.Common.Models.ReportModel reportData = await new DebtorsReports().GetReport(DebtorsReports.DebtorType.All, autoReport.ReportOption1, pID, dateExported);

                            bytes = Converter.ConvertToExcel(reportData);
                            break;
                        case 14: // Accouting Summary
                            var accountsExportedL = await SdlAccountingExports.loadAccountsExported(pID);
                            // Picks the loaded export whose AccountingExportID equals pID. Its
                            // opening and closing balances, close date and export date feed the
                            // balances and the export data below.
                            AccountingExportData accountsExportedD = accountsExportedL.Find(ex => ex.AccountingExportID == pID);
                            // The previous close date is read from export pID - 1. For pID 1 or
                            // lower there is no earlier export, so the current date is used.
                            // Example: pID 5 reads the close date of export 4.
                            DateTime prevCloseDate = pID > 1 ?
                                        await SdlAccountingExports.GetClosedAccountingDate(pID - 1, (int)ReportAccountingType.AccountingClosed, false) :
                                        Methods.GetCurrentDate();

                            exportBalances = new AccountingExportBalances
                            {
                                Debtor = GarletorCache.ActiveVenue.PastelDebtorControlAccount,
                                OpeningBalance = accountsExportedD.OpenBalance,
                                ClosingBalance = accountsExportedD.CloseBalance,
                                CloseDate = accountsExportedD.DateClosed,
                                PrevCloseDate = prevCloseDate,
                                ReportAccountingType = ReportAccountingType.AccountingClosed
                            };

                            // Starts false. It is set true only when the venue maps revenue
                            // centres, at least one POS revenue exists, and
                            // TerminalsHasRevenueCentre confirms it. The error text that call
                            // returns through its out parameter is not used.
                            hasRevCentre = false;
                            if (GarletorCache.ActiveVenue.MapRevCentres)
                            {
                                List<POSItem> currentItems = await SdhPosTerminals.LoadPOSRevenues();
                                hasRevCentre = currentItems.Count > 0;

                                string revenueCentreError = null;
                                if (hasRevCentre)
                                    hasRevCentre = SdhTerminal.TerminalsHasRevenueCentre(ReportAccountingType.AccountingClosed, pID, out revenueCentreError, -1);
                            }

                            exportDetails = await SdlAccountingExports.GetAccountingExportData(pID, exportBalances, accountsExportedD.DateExported);

                            AccountingSummaryExportModel reportDataTableRows = DayEndAnalysisClass.AccountingSummaryExportPrintReport(exportDetails, pID, exportBalances.ReportAccountingType, hasRevCentre);

                            // Bold rows are skipped, and so are rows that already carry sub-rows.
                            // Each remaining row has its sub-items loaded in place from the
                            // closing and opening balances, dates, debtor account and
                            // revenue-centre flag, so no row is expanded twice.
                            for (int i = 0; i < reportDataTableRows.Rows.Count; i++)
                            {
                                if (!reportDataTableRows.Rows[i].FontBold)
                                {
                                    if (reportDataTableRows.Rows[i].SubRows == null || reportDataTableRows.Rows[i].SubRows.Count == 0)
                                        await DayEndAnalysisClass.GetCloseAndPostAccountingSummarySubItems(reportDataTableRows.Rows[i], pID, exportBalances.CloseDate, exportBalances.ClosingBalance, exportBalances.Debtor,
                                            exportBalances.OpeningBalance, exportBalances.PrevCloseDate, accountsExportedD.DateExported, hasRevCentre);
                                }
                            }

                            var accSummaryDetail = new Infrastructure.Common.Structs.AccountingSummaryExportPrintingData
                            {
                                itemData = reportDataTableRows
                            };
                            // The finished summary rows are wrapped and rendered through
                            // ExportDetail, whose GetBytes supplies the attachment.
                            ExportDetail exportReportToPDF = new ExportDetail(pID, accSummaryDetail, -1);
                            bytes = exportReportToPDF.GetBytes();
                            break;
                        case 15: //Revenue Summary
                            // Cases 15, 16 and 17 look up the export with ID pID in a list loaded
                            // with argument 1, take the previous close date the same way as case
                            // 14, and leave ReportAccountingType unset on the balances. Each then
                            // passes GetAccountingExportData its own date: DateExported here, the
                            // current date in case 16 and DateClosed in case 17.
                            var accountsExportedL2 = await SdlAccountingExports.loadAccountsExported(1);
                            AccountingExportData accountsExportedD2 = accountsExportedL2.FirstOrDefault(ex => ex.AccountingExportID == pID);
                            DateTime prevCloseDate2 = pID > 1 ?
                                        await SdlAccountingExports.GetClosedAccountingDate(pID - 1, (int)ReportAccountingType.AccountingClosed, false) :
                                        Methods.GetCurrentDate();

                            exportBalances = new AccountingExportBalances
                            {
                                Debtor = GarletorCache.ActiveVenue.PastelDebtorControlAccount,
                                OpeningBalance = accountsExportedD2.OpenBalance,
                                ClosingBalance = accountsExportedD2.CloseBalance,
                                CloseDate = accountsExportedD2.DateClosed,
                                PrevCloseDate = prevCloseDate2
                            };
                            exportDetails = await SdlAccountingExports.GetAccountingExportData(pID, exportBalances, accountsExportedD2.DateExported);

                            // Summarises the export data as Revenue for the closed accounting
                            // period, and PostingDepositsReports renders the first item of the
                            // result.
                            var revenueSummary = await DayEndAnalysisClass.AccountingSummaryDeposits(exportDetails, AccountingSummaryDepositsReportType.Revenue, ReportAccountingType.AccountingClosed, pID);
                            var revenueSummaryData = revenueSummary.Item1;
                            PostingDepositsReports revenueReport = new PostingDepositsReports(AccountingSummaryDepositsReportType.Revenue, revenueSummaryData);
                            bytes = revenueReport.GetBytes();
                            break;
                        case 16: // Deposit List
                            var accountsExportedL3 = await SdlAccountingExports.loadAccountsExported(1);
                            AccountingExportData accountsExportedD3 = accountsExportedL3.FirstOrDefault(ex => ex.AccountingExportID == pID);
                            DateTime prevCloseDate3 = pID > 1 ?
                                        await SdlAccountingExports.GetClosedAccountingDate(pID - 1, (int)ReportAccountingType.AccountingClosed, false) :
                                        Methods.GetCurrentDate();

                            exportBalances = new AccountingExportBalances
                            {
                                Debtor = GarletorCache.ActiveVenue.PastelDebtorControlAccount,
                                OpeningBalance = accountsExportedD3.OpenBalance,
                                ClosingBalance = accountsExportedD3.CloseBalance,
                                CloseDate = accountsExportedD3.DateClosed,
                                PrevCloseDate = prevCloseDate3
                            };
                            exportDetails = await SdlAccountingExports.GetAccountingExportData(pID, exportBalances, Methods.GetCurrentDate());

                            // Same as the revenue summary, but summarised as Deposits.
                            var depositSummary = await DayEndAnalysisClass.AccountingSummaryDeposits(exportDetails, AccountingSummaryDepositsReportType.Deposits, ReportAccountingType.AccountingClosed, pID);
                            var depositSummaryData = depositSummary.Item1;
                            PostingDepositsReports depositReport = new PostingDepositsReports(AccountingSummaryDepositsReportType.Deposits, depositSummaryData);
                            bytes = depositReport.GetBytes();
                            break;
                        case 17: // City Ledger Allocation
                            var accountsExportedL4 = await SdlAccountingExports.loadAccountsExported(1);
                            AccountingExportData accountsExportedD4 = accountsExportedL4.FirstOrDefault(ex => ex.AccountingExportID == pID);
                            DateTime prevCloseDate4 = pID > 1 ?
                                        await SdlAccountingExports.GetClosedAccountingDate(pID - 1, (int)ReportAccountingType.AccountingClosed, false) :
                                        Methods.GetCurrentDate();

                            exportBalances = new AccountingExportBalances
                            {
                                Debtor = GarletorCache.ActiveVenue.PastelDebtorControlAccount,
                                OpeningBalance = accountsExportedD4.OpenBalance,
                                ClosingBalance = accountsExportedD4.CloseBalance,
                                CloseDate = accountsExportedD4.DateClosed,
                                PrevCloseDate = prevCloseDate4
                            };
                            exportDetails = await SdlAccountingExports.GetAccountingExportData(pID, exportBalances, accountsExportedD4.DateClosed);

                            // Same pattern, summarised as CityLedger.
                            var cityLedgerSummary = await DayEndAnalysisClass.AccountingSummaryDeposits(exportDetails, AccountingSummaryDepositsReportType.CityLedger, ReportAccountingType.AccountingClosed, pID);
                            var cityLedgerSummaryData = cityLedgerSummary.Item1;
                            PostingDepositsReports cityLedgerReport = new PostingDepositsReports(AccountingSummaryDepositsReportType.CityLedger, cityLedgerSummaryData);
                            bytes = cityLedgerReport.GetBytes();
                            break;
                        default:
                            return;
                    }

                    await SendAutomatedReportEmail(autoReport, pID, bytes);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error building Accounting Close Automated Report: " + ex);
            }

        }

        /// <summary>
        /// Writes the attachment to the temp folder and emails it to each address in the
        /// definition. The outcome is logged against the report with user ID -1. A failed send is
        /// only logged, not thrown, so DoTimeBasedAutomatedReports still records it as sent.
        /// </summary>
        public static async Task SendAutomatedReportEmail(AutomatedReportsModel pAutoReport, int pID, byte[] pAttachment)
        {
            string filePath = "";
            string filename = "";
            List<string> attachments = new List<string>();
            List<string> recipents = new List<string>();

            // File name format: report name, then the ID and an underscore when pID is above -1,
            // then a dd_MM_yy_HH_mm timestamp. Example: "Guest Ledger" with pID 42 becomes "Guest
            // Ledger_42_" followed by the timestamp.
            filename = pAutoReport.ReportName + "_" + (pID > -1 ? pID.ToString() + "_" : "") + Methods.GetCurrentDate().ToString("dd_MM_yy_HH_mm");

            // Each run of whitespace becomes one underscore. Then every character the platform
            // forbids in file names becomes an underscore too, so a slash in a report name cannot
            // point the path at another folder.
            filename = new Regex(@"\s+").Replace(filename, "_");
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
                filename = filename.Replace(invalidChar, '_');
            // Two sends of the same report and ID within one minute get the same path, and
            // File.WriteAllBytes overwrites the earlier file.
            filePath = Path.GetTempPath() + filename + ".xlsx";

            File.WriteAllBytes(filePath, pAttachment);
            attachments.Add(filePath);
            recipents = GetEmailsFromCommaSeparatedString(pAutoReport.Email);

            // SendServer returns a bool for the outcome. CC and BCC are always empty, and no HTML
            // attachment is sent.
            if (await SdlMapiEmail.SendServer(new Infrastructure.Common.Structs.Email
            {
                Body = GetAutoReportEmailBody(pAutoReport.ReportName),
                Subject = GarletorCache.ActiveVenue.Name + " - " + pAutoReport.ReportName,
                TO = recipents,
                CC = new List<string>(),
                BCC = new List<string>(),
                AttachFile = attachments,
                AttachHTML = null
            }))
                await SdlActivityLog.AddActivity("Automated ReportModel successfully sent", ActivityCategory.AutomatedReport, pAutoReport.AutomatedReportID, -1);
            else
                await SdlActivityLog.AddActivity("Automated ReportModel failed to send", ActivityCategory.AutomatedReport, pAutoReport.AutomatedReportID, -1);
        }

        /// <summary>
        /// Splits on commas, trims each part and drops blank entries. Example: "one, ,two " gives
        /// ["one", "two"].
        /// </summary>
        public static List<string> GetEmailsFromCommaSeparatedString(string pCommaEmails)
        {
            return pCommaEmails.Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        }

        /// <summary>
        /// Returns HTML: the greeting uses the venue name, and the line breaks are br tags. The
        /// generation time comes from Methods.GetCurrentDate.
        /// </summary>
        public static string GetAutoReportEmailBody(string pReportName)
        {
            return String.Format("Dear {0}" +
                        "<br/><br/>" +
                        "We are pleased to share with you the latest automated {1} report, generated on {2}.<br/><br/>" +
                        "Regards,<br/>" +
                        "Lordalia", GarletorCache.ActiveVenue.Name, pReportName, Methods.GetCurrentDate().ToString("dd/MM/yyy HH:mm"));
        }


        /// <summary>
        /// Returns midnight today shifted by pDays: backwards when pBefore is true, forwards
        /// otherwise. Example: true with 7 gives midnight seven days ago, and false with 0 gives
        /// midnight today. A negative pDays moves the date the other way.
        /// </summary>
        public static DateTime GetReportDate(bool pBefore, int pDays)
        {
            return pBefore ?
                    Methods.GetCurrentDate().Date.AddDays(pDays * -1) :
                    Methods.GetCurrentDate().Date.AddDays(pDays); 
        }
    }
}
