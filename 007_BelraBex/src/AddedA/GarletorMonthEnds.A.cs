/*
 * Builds the accounting summary for a run of closes. It picks the close table and its column names
 * by report type, then reads the balances and dates in one query. It maps month ends and exports
 * onto the day-ends they closed, loads those day-ends' transactions and adds the export date.
 * getDayEndRange needs the table and ID column chosen first, since it reads that table's
 * SalesReconID links.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class GarletorMonthEnds
    {
        /// <summary>
        /// The accounting summary of the closes pStartReconID..pReconID: their transactions (the day-ends they cover),
        /// the balances (opening of the first close, closing of the last, the close dates) and the date exported.
        /// The IDs are month ends (ReportAccountingType.MonthEnd, SdlMonthEnds), accounting exports (CloseAndPost,
        /// AccountingExport, Export: SdlAccountingExports) or else day-ends (SdSalesRecon).
        /// </summary>
        public static async Task<AccountingExportStruct> GetAcountingSummaryData(ReportAccountingType pType, int pStartReconID, int pReconID)
        {
            // A missing or reversed start collapses the run to the single close pReconID: start 0
            // with pReconID 12, or start 15 with 12, both give 12..12.
            if (pStartReconID <= 0 || pStartReconID > pReconID)
                pStartReconID = pReconID;

            string table, idField, dateField, openField, closeField;
            bool byDayEnds = false;
            // Column names differ by table (OpenBalance on month ends and exports, OpeningBalance
            // on day-ends); any type not listed, Recon included, is read as day-ends.
            switch (pType)
            {
                case ReportAccountingType.MonthEnd:
                    table = "SdlMonthEnds"; idField = "MonthEndID"; dateField = "MonthEndDate"; openField = "OpenBalance"; closeField = "CloseBalance";
                    break;
                case ReportAccountingType.CloseAndPost:
                case ReportAccountingType.AccountingExport:
                case ReportAccountingType.Export:
                case ReportAccountingType.EXPORTED_ACCOUNTING_EXPORT:
                    table = "SdlAccountingExports"; idField = "AccountingExportID"; dateField = "DateClosed"; openField = "OpenBalance"; closeField = "CloseBalance";
                    break;
                default:
                    table = "SdSalesRecon"; idField = "SalesReconID"; dateField = "SalesReconDate"; openField = "OpeningBalance"; closeField = "ClosingBalance";
                    byDayEnds = true;
                    break;
            }

            var data = new AccountingExportStruct();
            data.ExportID = pReconID;
            data.GRVInvoices = new List<AccountingGRVInvoices>();
            data.GRVCreditNotes = new List<AccountingGRVInvoices>();

            // Returns one row of six values: the debtor control account of a venue with VenueID
            // above 0, the start close's opening balance, and the end close's closing balance and
            // date. It then adds the date of the nearest close before the start and the start
            // close's date. Only the switch's fixed names and the two integers go into the text.
            string balancesSQL =
                "SELECT (SELECT TOP 1 V.PastelDebtorControlAccount FROM SdVenues V WITH (NOLOCK) WHERE V.VenueID>0)," +
                "(SELECT S." + openField + " FROM " + table + " S WITH (NOLOCK) WHERE S." + idField + "=" + pStartReconID + ")," +
                "(SELECT E." + closeField + " FROM " + table + " E WITH (NOLOCK) WHERE E." + idField + "=" + pReconID + ")," +
                "(SELECT E." + dateField + " FROM " + table + " E WITH (NOLOCK) WHERE E." + idField + "=" + pReconID + ")," +
                "(SELECT TOP 1 P." + dateField + " FROM " + table + " P WITH (NOLOCK) WHERE P." + idField + "<" + pStartReconID + " ORDER BY P." + idField + " DESC)," +
                "(SELECT S." + dateField + " FROM " + table + " S WITH (NOLOCK) WHERE S." + idField + "=" + pStartReconID + ")";
            AccountingExportBalances balances = await getAccountingSummaryBalances(balancesSQL);
            balances.ReportAccountingType = pType;
            data.Balances = balances;

            // the day-ends the closes cover: a month end or export holds the last day-end it closed (SalesReconID)
            int startDayEnd = pStartReconID, endDayEnd = pReconID;
            // Month ends and exports are keyed by their own IDs, so the range is turned into
            // day-end IDs; day-end reports already use them.
            if (!byDayEnds)
            {
                (startDayEnd, endDayEnd) = await getDayEndRange(table, idField, pStartReconID, pReconID);
            }

            // Transactions are loaded only for a usable range. An end of 0 or less, including the
            // -1 getDayEndRange keeps when it reads no row, or a start past the end gives an empty
            // list.
            data.Transactions = endDayEnd > 0 && startDayEnd <= endDayEnd
                ? await getAccountingSummaryTransactions(startDayEnd, endDayEnd)
                : new List<AccountingTransStruct>();

            // getExportDate gets one of three kinds: Recon for day-ends, MonthEnd, or Export for
            // all four export types, so CloseAndPost is looked up as Export.
            ReportAccountingType exportType = byDayEnds ? ReportAccountingType.Recon
                : (table == "SdlMonthEnds" ? ReportAccountingType.MonthEnd : ReportAccountingType.Export);
            data.ExportDate = await getExportDate(pReconID, exportType);
            return data;
        }

        static async Task<(int, int)> getDayEndRange(string pTable, string pIDField, int pStartReconID, int pReconID)
        {
            int start = -1, end = -1;
            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                // The start is one past the SalesReconID of the closest earlier close that has
                // one, or 1 when none does (ISNULL to 0, then +1); the end is the SalesReconID of
                // pReconID. E.g. month end 4 closed day-end 120 and month end 7 closed day-end
                // 210, so closes 5..7 cover day-ends 121..210.
                DB.CreateCommand("SELECT ISNULL((SELECT TOP 1 P.SalesReconID FROM " + pTable + " P WITH (NOLOCK) WHERE P." + pIDField + "<" + pStartReconID +
                                 " AND P.SalesReconID IS NOT NULL ORDER BY P." + pIDField + " DESC),0)+1,(SELECT E.SalesReconID FROM " + pTable +
                                 " E WITH (NOLOCK) WHERE E." + pIDField + "=" + pReconID + ")");
                DB.SetCommandTimeout(0);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        start = await DB.SQLGetId(SQLdta, 0);
                        end = await DB.SQLGetId(SQLdta, 1);
                    }
                }
            }
            return (start, end);
        }
    }
}
