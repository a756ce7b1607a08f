/*
 * Builds a spreadsheet report that shows, for each rate name, its share of every month's total
 * days across twelve months from the start date. A header row lists the months plus a Total
 * column. Active rates from the cache each get a bucket, followed by a final "Inactive" bucket.
 * Rows from the "RateOccupancy" stored procedure are summed into these buckets by month index,
 * monthly totals are taken across all buckets, and one row of fractions per bucket is written
 * before the workbook goes to the report converter. The workbook and its row/column cursor are
 * instance fields, reset at the start of each report call.
 */
using Infrastructure.Common.Models;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Marketing
{
    public class IncomePercentageByRate
    {
        ClosedXML mExcelView;
        /// <summary>
        /// Write cursor for the sheet, 1-based; each setCellValue call that uses mCol++ or mRow++
        /// moves it to the next cell or row.
        /// </summary>
        int mCol, mRow;

        public async Task<ReportModel> IncomePercentageByRateReport(DateTime pStartDate, int pAccountID)
        {
            //
            // Setup
            List<string> description = new List<string>();
            // The account name is added to the title only for a positive account id; zero or
            // negative means no account filter in the title.
            string header = "Income % by Rate" + (pAccountID > 0 ? " for " + GarletorAccount.GetAccountName(pAccountID) : ""); ;

            description.Add("This report displays all rate tables that have been used on reservations and then calculates the percentage each contributed to the total income generated for a month.");
            description.Add("Accommodation income was used as the only criteria when doing the calculation. The report produces a 12 month running figure starting from the month selected.");
            description.Add("Past and future performance can thus be measured.");

            //
            // Create Excel Workbook
            mExcelView = new ClosedXML("Income % by Rate");
            mRow = 1;
            mCol = 1;

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColFontBold(mCol);
            // Column 1 holds rate names and is widened to 25; the post-increment leaves mCol at 2
            // for the first month column.
            mExcelView.setColWidth(mCol++, 25);

            // Set up column headers
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFormat(mRow, "MMM yyyy");
            mExcelView.setRowAlignment(mRow, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);

            for (var i = 0; i < 12; i++)
            {
                mExcelView.setColWidth(mCol, 10);
                // Fills columns 2 to 13 with the start month and the following eleven, so a start
                // in March yields March through February of the next year.
                mExcelView.setCellValue(mRow, mCol++, pStartDate.AddMonths(i).ToString("MMM yyyy"));
            }

            mExcelView.setColWidth(mCol, 10);
            // Total lands in column 14, and mRow moves to 2, where the first rate row is written.
            mExcelView.setCellValue(mRow++, mCol, "Total");

            //
            // Get data
            if (GarletorCache.RateNames != null)
            {
                List<rateInfo> rates = new List<rateInfo>();
                rateInfo ri;

                // Set up rates
                foreach (SdhRateNameModel rate in GarletorCache.RateNames)
                {
                    // Only active rates get their own row; data for any other rate id falls into
                    // the Inactive bucket.
                    if (rate.IsActive)
                    {
                        ri = new rateInfo
                        {
                            Name = rate.Name, 
                            RatenameID = rate.RateNameID, 
                            Months = new List<int>()
                        };

                        for (int i = 0; i < 12; i++)
                        {
                            ri.Months.Add(0);
                        }

                        rates.Add(ri);
                    }
                }

                // Add inactive at end
                ri = new rateInfo
                {
                    Name = "Inactive",
                    RatenameID = 0,
                    Months = new List<int>()
                };

                for (int i = 0; i < 12; i++)
                {
                    ri.Months.Add(0);
                }

                // Inactive must remain the last entry, because unmatched rows are added to
                // rates[rates.Count - 1].
                rates.Add(ri);
                
                // Get data and add days/rate for the month
                try
                {
                    List<Infrastructure.Common.Structs.DBParam> lParams = new List<Infrastructure.Common.Structs.DBParam>();
                    lParams.Add(new Infrastructure.Common.Structs.DBParam { Name = "@Date", DBType = DbType.DateTime, Value = pStartDate });
                    lParams.Add(new Infrastructure.Common.Structs.DBParam { Name = "@AccID", DBType = DbType.Int32, Value = pAccountID });

                    // Each result row is read by position: column 0 is the rate id, column 1 a
                    // month index used directly as a list index (0 to 11), column 2 the day count.
                    DataRowCollection data = HelperClass.GetDataSetTable(await HelperClass.GetDataSetStoredProcedure2("RateOccupancy", lParams)).Rows;

                    foreach (DataRow row in data)
                    {
                        int ri_ID = DBUtils.SQLObjectGetId(row[0]);

                        // Rows whose id is not positive are skipped entirely and add to no bucket
                        // or total.
                        if (ri_ID > 0)
                        {
                            int month = Convert.ToInt32(row[1]);
                            int days = Convert.ToInt32(row[2]);

                            bool found = false;
                            for (int i = 0; i < rates.Count; i++)
                            {
                                if (rates[i].RatenameID == ri_ID)
                                {
                                    found = true;
                                    // Because rateInfo is a struct, rates[i] returns a copy, but
                                    // Months is a shared List reference, so this addition updates
                                    // the stored bucket.
                                    rates[i].Months[month] += days;
                                    break;
                                }
                            }

                            // If not found then put into inactive
                            if (!found)
                            {
                                rates[rates.Count - 1].Months[month] += days;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a month index outside 0 to 11, is rethrown with the
                    // original as the inner exception.
                    throw new Exception("Could not run report", e);
                }

                //
                // Work out month totals
                List<int> months = new List<int>();

                foreach (rateInfo rate in rates)
                {
                    for (int i = 0; i < 12; i++)
                    {
                        // The list grows on the first rate's pass, so it ends with exactly twelve
                        // sums; Inactive guarantees at least one rate.
                        if (months.Count == i)
                            months.Add(0);

                        months[i] += rate.Months[i];
                    }
                }

                //
                // Set up cells
                decimal value, rowTotal;
                foreach (rateInfo rate in rates)
                {
                    mCol = 1;
                    rowTotal = 0;

                    //
                    // Add name
                    mExcelView.setCellValue(mRow, mCol ++, rate.Name);

                    //
                    // Add data
                    for (int i = 0; i < 12; i ++)
                    {
                        // A rate with 30 days in a month totalling 120 gives 0.25, shown as 25.0%
                        // by the row format.
                        value = getPercentage(rate.Months[i], months[i]);
                        rowTotal += value;

                        mExcelView.setCellValue(mRow, mCol++, value);
                    }

                    mExcelView.setRowFormat(mRow, "0.0%");
                    mExcelView.setRowAlignment(mRow, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);

                    // Total is the plain average of the twelve monthly shares, so months with no
                    // days count as 0; 0.25 in three months and 0 otherwise gives 0.0625.
                    mExcelView.setCellValue(mRow, mCol, rowTotal / 12);
                    mCol++;
                    mRow++;
                }

                // Rate names go back to left alignment after each row was centred.
                mExcelView.setColAlignment(1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            }

            //
            // Output in required format
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }

        private decimal getPercentage(int pVal, int pTotalVal)
        {
            // A zero or negative total is replaced by 1 to avoid dividing by zero, so the result
            // is then pVal itself.
            return (decimal)pVal / (pTotalVal <= 0 ? 1 : pTotalVal);
        }


        struct rateInfo
        {
            public string Name;
            public int RatenameID;
            public List<int> Months;
        }
    }
}
