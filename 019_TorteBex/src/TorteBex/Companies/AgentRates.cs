/*
 * Builds an Excel report listing each agent rate per account, with its commission, default contact
 * and email. GetAgentRatesReport writes a bold five-column header row, then calls loadAgentRates
 * once to fetch all rate rows and group them by account ID. It then walks the cached account list
 * and writes one row per rate for each account that has any. The finished sheet goes to the report
 * converter with the description text and the current date.
 */
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using XLDrawingHorizontalAlignment = ClosedXML.Excel.XLDrawingHorizontalAlignment;

namespace TorteBex.Companies
{
    public class AgentRates
    {
        /// <summary>
        /// Recreated at the start of each GetAgentRatesReport call and filled row by row.
        /// </summary>
        private ClosedXML mExcelView;

        public async Task<ReportModel> GetAgentRatesReport()
        {
            int row = 1;//Default start row

            mExcelView = new ClosedXML("Agent Rates");

            List<string> description = new List<string> { "This report generates a list of all rates linked to the existing company/ travel agent / tour operator accounts, ",
                "as well as the commission basis associated with each rate per account that was set up until the: " + Methods.GetCurrentDate().ToString("dd/MM/yyyy  HH:mm:ss") };

            // Start of with the column headers.
            mExcelView.addRowToColumnHeadersRange(row);
            mExcelView.setRowFontBold(row);
            mExcelView.setColFontSize(1, 8);
            mExcelView.setCellValue(row, 1, "Account");
            mExcelView.setColFontSize(2, 8);
            mExcelView.setCellValue(row, 2, "Ratename");
            mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFontSize(3, 8);
            mExcelView.setCellValue(row, 3, "Commission");
            mExcelView.setColFontSize(4, 8);
            mExcelView.setCellValue(row, 4, "Default Contact");
            mExcelView.setColFontSize(5, 8);
            mExcelView.setCellValue(row, 5, "Email");

            //Set Column widths
            mExcelView.setColWidth(1, 40);
            mExcelView.setColWidth(2, 20);
            mExcelView.setColWidth(3, 12);
            mExcelView.setColWidth(4, 40);
            mExcelView.setColWidth(5, 60);
            // Data starts on row 2, directly below the header.
            row++;

            // With no cached accounts the report holds only the header row.
            if (SdlCache.Accounts != null)
            {
                //Start by loading all agent rates by account so we are not constantly querying the database.
                Dictionary<int, List<DataRow>> ratesByAccount = await loadAgentRates();

                //Foreach account we will check if a rate was loaded.
                foreach (AccountsStruct account in SdlCache.Accounts)
                {
                    List<DataRow> rates = null;
                    // Accounts without a loaded rate are skipped. Rows therefore follow the cached
                    // account order and, within an account, the order in which the rate table
                    // returned them.
                    if (ratesByAccount.TryGetValue(account.mAccountID, out rates))
                    {
                        //We have a rate for the company already we will now start adding it to the report.
                        foreach (DataRow rateRow in rates)
                        {
                            mExcelView.setCellValue(row, 1, rateRow.IsNull(0) ? "" : rateRow[0].ToString());
                            mExcelView.setCellValue(row, 2, rateRow.IsNull(1) ? "" : rateRow[1].ToString());
                            // Commission is passed as the raw value rather than a string, unlike
                            // the other columns.
                            mExcelView.setCellValue(row, 3, rateRow.IsNull(2) ? "" : rateRow[2]);
                            mExcelView.setCellValue(row, 4, rateRow.IsNull(3) ? "" : rateRow[3].ToString());
                            // Email prefers column 4, and a DBNull there turns into an empty
                            // string. In that case it falls back to column 5, and to an empty cell
                            // when that is null too.
                            mExcelView.setCellValue(row, 5, string.IsNullOrEmpty(rateRow[4].ToString()) ? rateRow.IsNull(5) ? "" : rateRow[5].ToString() : rateRow[4].ToString());
                            row++;
                        }
                    }

                }
            }

            // The current date is passed as both the start and the end of the report period.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Agent Rates", description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Groups every agent rate row by the account ID in column 6, so the report loop can look
        /// rates up per account instead of querying for each one. Rows sharing an account ID are
        /// appended to the same list in table order.
        /// </summary>
        private async Task<Dictionary<int, List<DataRow>>> loadAgentRates()
        {
            Dictionary<int, List<DataRow>> ratesByAccount = new Dictionary<int, List<DataRow>>();

            //We will load all agent rates now to determine which companies had an agent rate and what the rate is.
            DataTable rateData = await GarletorAccount.GetAllAgentRateData();

            foreach(DataRow row in rateData.Rows)
            {
                int accountId = DBUtils.SQLObjectGetId(row[6]);
                List<DataRow> accountRates = null;
                if (!ratesByAccount.TryGetValue(accountId , out accountRates))
                {
                    accountRates = new List<DataRow>();
                    ratesByAccount.Add(accountId , accountRates);
                }
                accountRates.Add(row);
            }

            return ratesByAccount;
        }
    }
}
