/*
 * Builds a Pastel export for one month-end or day-end and exposes the result as zip bytes. The
 * constructor does all the work: it looks up the report date for the given ID, creates the
 * SdlPastelExport with that date, and runs Export immediately. DownloadZipFile therefore only
 * hands back what the constructor produced. The two date lookups share one pattern: the current
 * date is the default, the last returned row wins, and any failure is rethrown with a fixed
 * message.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common;
using Infrastructure.Common.Utilities;
using BelraBex;
using static System.String;

namespace TorteBex.Month_End
{
    public class ExportToPastel
    {
        /// <summary>
        /// Assigned only in the constructor, after Export has run on it.
        /// </summary>
        private SdlPastelExport mExport;

        public ExportToPastel(int pPastelExportID, bool pSummarise, bool pGroupAccounts
                               , int pMonthEndFilter, bool pIsDayEnd)
        {
            // The same ID is read as a SalesReconID when pIsDayEnd is true, and as a MonthEndID
            // otherwise. .Result blocks the constructor until the lookup finishes.
            var reportDate = pIsDayEnd ? GetDayEndDate(pPastelExportID).Result : GetMonthEndDate(pPastelExportID).Result;

            mExport = new SdlPastelExport(pPastelExportID, reportDate, pIsDayEnd);
            // yearMonth is passed by ref so Export can write to it. The constructor keeps nothing
            // from it.
            var yearMonth = "";
            mExport.Export(pSummarise, pGroupAccounts, ref yearMonth,true);
        }

        private async Task<DateTime> GetMonthEndDate(int pMonthEndID)
        {
            // If no SdlMonthEnds row matches the ID, the current date is returned.
            var monthEndDate = Methods.GetCurrentDate();
            
            try
            {
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID="
                                                                       + pMonthEndID, ""));
                foreach (var dr in dt.Rows)
                {
                    monthEndDate      = DBUtils.SQLObjectGetDateTime(((DataRow)dr).ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Month-end Date", ex);
            }

            return monthEndDate;
        }
        /// <summary>
        /// Follows the same pattern as GetMonthEndDate but reads SdSalesRecon. It returns the
        /// current date when the recon ID is not found.
        /// </summary>
        private async Task<DateTime> GetDayEndDate(int pReconID)
        {
            var reconDate = Methods.GetCurrentDate();

            try
            {
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pReconID, ""));

                foreach (var dr in dt.Rows)
                {
                    reconDate = DBUtils.SQLObjectGetDateTime(((DataRow)dr).ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Day-end Date", ex);
            }

            return reconDate;
        }

        public byte[] DownloadZipFile()
        {
            return mExport.GetExportAsZipFileBytes();
        }
    }
}
