using System;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Logging;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// The accounting package's web API (Sage/Pastel online): its base URL (ending in '/') and API key come from
        /// settings, the environment variables LORDALIA_ACCOUNTING_API_URL and LORDALIA_ACCOUNTING_API_KEY; empty when unset.
        /// </summary>
        internal static string mBaseUrl
        {
            get
            {
                string url = System.Environment.GetEnvironmentVariable("LORDALIA_ACCOUNTING_API_URL") ?? string.Empty;
                return (url.Length == 0 || url.EndsWith("/")) ? url : url + "/";
            }
        }

        /// <summary>The default Sage (Pastel online) login when the venue has none of its own: settings LORDALIA_SAGE_USERNAME / LORDALIA_SAGE_PASSWORD.</summary>
        internal static string mSageLiveUserName
        {
            get { return System.Environment.GetEnvironmentVariable("LORDALIA_SAGE_USERNAME") ?? string.Empty; }
        }

        internal static string mSagePassword
        {
            get { return System.Environment.GetEnvironmentVariable("LORDALIA_SAGE_PASSWORD") ?? string.Empty; }
        }

        internal static string mApikey
        {
            get { return System.Environment.GetEnvironmentVariable("LORDALIA_ACCOUNTING_API_KEY") ?? string.Empty; }
        }

        /// <summary>Whether a date is unset (DateTime.MinValue or SQL Server's minimum date).</summary>
        public static bool isDateMinValue(DateTime pDate)
        {
            return (pDate == SqlDateTime.MinValue.Value || pDate == DateTime.MinValue);
        }

        /// <summary>
        /// The date the export closed: a month end's date (ReportAccountingType.Micro: SdlMonthEnds), a day end's
        /// date (POS: SdSalesRecon), else the accounting export's DateClosed (SdlAccountingExports).
        /// pPrevious: the date of the export before it (DateTime.MinValue when there is none).
        /// </summary>
        public static async Task<DateTime> GetClosedAccountingDate(int pExportID, int pAccountingType, bool pPrevious = false)
        {
            string table, idField, dateField;
            switch ((ReportAccountingType)pAccountingType)
            {
                case ReportAccountingType.Micro:
                    table = "SdlMonthEnds"; idField = "MonthEndID"; dateField = "MonthEndDate";
                    break;
                case ReportAccountingType.POS:
                    table = "SdSalesRecon"; idField = "SalesReconID"; dateField = "SalesReconDate";
                    break;
                default:
                    table = "SdlAccountingExports"; idField = "AccountingExportID"; dateField = "DateClosed";
                    break;
            }
            string where = pPrevious
                ? idField + "=(SELECT MAX(" + idField + ") FROM " + table + " WITH (NOLOCK) WHERE " + idField + "<@ExportID)"
                : idField + "=@ExportID";
            return await getAccountingDate("SELECT " + dateField + " FROM " + table + " WITH (NOLOCK) WHERE " + where, pExportID);
        }

        /// <summary>The closing date of the last accounting export (DateTime.MinValue when nothing was exported yet).</summary>
        public static async Task<DateTime> GetLastClosedAccountingDate()
        {
            return await getAccountingDate("SELECT MAX(DateClosed) FROM SdlAccountingExports WITH (NOLOCK)", -1);
        }

        /// <summary>The ID of the last accounting export (0 when nothing was exported yet).</summary>
        public static async Task<int> GetLastAccountingID()
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand("SELECT MAX(AccountingExportID) FROM SdlAccountingExports WITH (NOLOCK)");
                    object value = await DB.ExecuteScalar();
                    return (value == null || value == DBNull.Value) ? 0 : Convert.ToInt32(value);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "SdlAccountingExports.GetLastAccountingID", ex);
                return 0;
            }
        }

        private static async Task<DateTime> getAccountingDate(string pSQL, int pExportID)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(pSQL);
                    if (pExportID >= 0)
                        DB.AddParameter("@ExportID", DbType.Int32, pExportID);
                    object value = await DB.ExecuteScalar();
                    return (value == null || value == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(value);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "SdlAccountingExports.GetClosedAccountingDate", ex);
                return DateTime.MinValue;
            }
        }
    }
}
