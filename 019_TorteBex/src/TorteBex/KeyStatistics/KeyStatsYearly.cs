/*
 * Builds a twelve-month spreadsheet of transaction amounts, split by one chosen reservation
 * attribute, with one row per attribute value and an Amount and percentage column pair for each
 * month. KeyStatsYearlyReport picks the breakdown and lays out the header rows through
 * printKeyStatsYearlyPerMonthHeader. It then builds one SQL statement, with a product filter from
 * getSelectedParametersString, and walks the result rows to fill cells, row totals and a
 * column-sum Total row before converting the sheet to a report model. The methods share the sheet
 * and a row/column cursor held in fields. The product filter reads the include-comp-types flag,
 * which the report method stores before it builds any query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using TorteBex.ReportConverter;
using BelraBex;
using static BelraBex.DBUtils;

namespace TorteBex.Key_Statistics
{
    public class KeyStatsYearly
    {
        private DateTime mStartDate;
        /// <summary>
        /// Sheet being built; each report call replaces it, and the header helper writes into it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Copied from the report call so getSelectedParametersString can decide whether to exclude
        /// reservation type 1.
        /// </summary>
        private bool checkBoxInclCompTypes;
        /// <summary>
        /// Column cursor shared with printKeyStatsYearlyPerMonthHeader, which advances it by two
        /// per month.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        /// <summary>
        /// The breakdown flags are tested in a fixed priority order: nationality, business source,
        /// reservation type, booked by, payment responsibility, then ReservationText1. Only the
        /// first true flag is used.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> KeyStatsYearlyReport(DateTime pStartDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1,
            bool pResType, bool pBusSource, bool pNationality, List<Infrastructure.Common.Structs.TypeStruct> pProductTypes)
        {
            checkBoxInclCompTypes = pIncludeCompTypes;
            mStartDate = pStartDate;
            string reportName = "";
            string breakdownQueryString1 = "";
            string breakdownQueryString2 = "";

            this.mCol = this.mRow = 1;
            // Snaps the start to the first of its month, so 17 March 2024 becomes 1 March 2024.
            // The twelve month columns and the SQL month series then line up on whole months.
            mStartDate = new DateTime(mStartDate.Year, mStartDate.Month, 1);

            if(pNationality)
            {
                reportName = "Nationality";
                breakdownQueryString1 = GarletorCache.GetSharedTableName("SdContacts") + ".CountryID";
                // breakdownQueryString1 is the grouping key column, and breakdownQueryString2
                // turns that key into a display name, falling back to a fixed label when the
                // lookup finds nothing.
                breakdownQueryString2 = "isnull((select name from slcountries WITH (NOLOCK) where CountryID=" + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID), 'Unspecified')";
            }    
            else if (pBusSource)
            {
                reportName = "Business Source";
                breakdownQueryString1 = "X.ReferalID";
                breakdownQueryString2 = "isnull((select name from GarletorReferals WITH (NOLOCK) where ReferalID=X.ReferalID), 'Unspecified')";
            }
            else if (pResType)
            {
                reportName = "Reservation Types";
                breakdownQueryString1 = "X.ReservationTypeID";
                breakdownQueryString2 = "isnull((select Code from GarletorReservationTypes WITH (NOLOCK) where ReservationTypeID=X.ReservationTypeID), 'Unspecified')";
            }
            else if (pBookedBy)
            {
                reportName = "Booked By";
                breakdownQueryString1 = "X.Other_AccountID";
                breakdownQueryString2 = "isnull((select name from " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) where accountID=X.Other_AccountID), 'Guest')";
            }
            else if (pPayResp)
            {
                reportName = "Payment Responsibility";
                breakdownQueryString1 = "X.Agent_AccountID";
                breakdownQueryString2 = "isnull((select name from " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) where accountID=X.Agent_AccountID), 'Guest')";
            }
            else if (pResText1)
            {
                reportName = GarletorCache.ActiveVenue.ReservationText1.Trim();
                breakdownQueryString1 = "X.MarketCategoryID";
                breakdownQueryString2 = "isnull((select Name from GarletorMarketCategories WITH (NOLOCK) where MarketCategoryID=X.MarketCategoryID), 'Unspecified')";
            }

            List<string> description = new List<string>();
            List<string> subHeaders = new List<string>();

            string header = "Key Statistics Yearly Per Month";
            description.Add("Key Statistics Yearly Per Month");
            // For example, a March 2024 start gives "Nationality from March 2024 to February
            // 2025".
            subHeaders.Add(reportName + " from " + mStartDate.ToString("MMMM yyyy") + " to " + mStartDate.AddMonths(11).ToString("MMMM yyyy"));
        
            mExcelView = new ClosedXML("KeyStatisticsYearlyPerMonth");
            mCol = 1;
            mRow = 1;
            mExcelView.setRowFontBold(mRow);
            // Row 1 holds the merged month names and row 2 the Amount / % C. captions; after this
            // step mRow is 2, which the header helper relies on.
            mExcelView.setRowFormatText(mRow++);
            mExcelView.setRowFormatText(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontBold(mCol);
            // Column 1 holds the breakdown names; after the increment mCol is 2, where the first
            // month pair starts.
            mExcelView.setColFormatText(mCol++);

            // Twelve calls each consume two columns, so the month pairs fill columns 2 to 25 and
            // leave mCol at 26.
            for (int i = 0; i < 12; i++)
            {
                printKeyStatsYearlyPerMonthHeader(mStartDate.AddMonths(i).ToString("MMMM yyyy"));
            }
            int startCol = 2;

            decimal allToTal = 0;
            // totalCol 26 is the first column after the twelve month pairs, and it follows from
            // the header loop above. month, year and lastID start as sentinels meaning no row has
            // been read yet.
            int month = 0, year = 0, totalCol = 26;
            int lastID = -2;

            decimal yearTotal = 0, yearPercTotal = 0;

            //query1
            string productQuery = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK)  INNER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID=GarletorProductTypes.ProductTypeID WHERE SdTransactions.Cancel_TransactionID IS NULL AND GarletorProductTypes.ProductTypeType = "
            + 0
            + " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND SdTransactions.IsTransferred="
            + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.TransferedFrom_ReservationID in (select Z.reservationid from sdreservations Z WITH (NOLOCK) INNER JOIN "
            + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Z.ContactID where Z.IsActive=" + DatabaseHandler.SQLBoolean(true)
            + " AND Z.NoShow=" + DatabaseHandler.SQLBoolean(false) + " and Z.ReservationStatusID<>" + 5 
            + " and Z.IsConference=" + DatabaseHandler.SQLBoolean(false) + getSelectedParametersString("Z", pProductTypes);

            // SQL expressions for the year and month of the current row of the month series mycte.
            string r = "(YEAR(mycte.DateValue))";
            string s = "(MONTH(mycte.DateValue))";
  
            // The recursive CTE yields exactly twelve month starts, from @Date up to but excluding
            // @Date plus twelve months. Result column 0 is the amount for that calendar month
            // across all breakdown values, column 1 is the amount for the whole twelve-month
            // window, and columns 2 to 4 are the breakdown key, month and year.
            string productQuery2 = "WITH mycte AS (\t" +
                    "SELECT CAST(@Date AS DATETIME) DateValue " +
                    "UNION ALL " +
                    "SELECT DATEADD(MONTH,1,DateValue) " +
                    "FROM mycte " +
                    "WHERE DATEADD(MONTH,1,DateValue) < DATEADD(MONTH,12,@Date)" +
                    ") select (" + productQuery + " AND SdTransactions.DateEffective >= CONVERT(DATETIME, CONVERT(VARCHAR, " + r + ") + '-' + CONVERT(VARCHAR, " + s + ") + '-1') " +
                    "AND SdTransactions.DateEffective <= DATEADD(DAY, -1, DATEADD(MONTH, 1, (CONVERT(DATETIME, CONVERT(VARCHAR, " + r + ") + '-' + CONVERT(VARCHAR, " + s + ") + '-1')))))),(" + productQuery + ") " +
                    "AND SdTransactions.DateEffective >= @Date AND SdTransactions.DateEffective < DATEADD(MONTH,12,@Date))," + breakdownQueryString1 + "," + s + " as MonthVal," + r + " as YearVal";

            // Column 5 repeats the monthly sum but only for reservations whose key matches the
            // outer row's key. The key is rewritten to the inner aliases C and Z, and the
            // comparison treats two NULL keys as equal, so unassigned reservations form their own
            // group.
            productQuery2 += ",(" + productQuery + " AND SdTransactions.DateEffective >= CONVERT(DATETIME, CONVERT(VARCHAR, " + r + ") + '-' + CONVERT(VARCHAR, " + s + ") + '-1') " +
                "AND SdTransactions.DateEffective <= DATEADD(DAY, -1, DATEADD(MONTH, 1, (CONVERT(DATETIME, CONVERT(VARCHAR, " + r + ") + '-' + CONVERT(VARCHAR, " + s + ") + '-1'))))" +
                " and ((" + breakdownQueryString1.Replace(GarletorCache.GetSharedTableName("SdContacts") + ".", "C.").Replace("X.", "Z.") + " is null and " + breakdownQueryString1 + " is null) or (" +
                 breakdownQueryString1.Replace(GarletorCache.GetSharedTableName("SdContacts") + ".", "C.").Replace("X.", "Z.") + " is not null and " + breakdownQueryString1 + " is not null and " + breakdownQueryString1.Replace(GarletorCache.GetSharedTableName("SdContacts") + ".", "C.").Replace("X.", "Z.") + "=" + breakdownQueryString1 + "))))";

            //query2
            productQuery2 += "," + breakdownQueryString2 + " FROM mycte INNER JOIN SdTransactions T WITH (NOLOCK) ON ((MONTH(mycte.DateValue)=(CASE WHEN ((MONTH(T.DateEffective) < MONTH(@Date)) AND (YEAR(T.DateEffective) = YEAR(@Date))) THEN MONTH(@Date) ELSE MONTH(T.DateEffective) END)) AND (YEAR(mycte.DateValue)=(CASE WHEN YEAR(T.DateEffective) < YEAR(@Date) THEN YEAR(@Date) ELSE YEAR(T.DateEffective) END))) INNER JOIN SdReservations X WITH (NOLOCK) ON X.ReservationID=T.ReservationID INNER JOIN "
                + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = X.ContactID where X.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND X.NoShow=" + DatabaseHandler.SQLBoolean(false)
                + " and X.ReservationStatusID<>" + 5 + " and X.IsConference=" + DatabaseHandler.SQLBoolean(false) + " and T.DateEffective <= DATEADD(YEAR, 1, @Date) and T.DateEffective >= @Date " 
                + getSelectedParametersString("X", pProductTypes) +" group by " + breakdownQueryString1 + ", YEAR(T.DateEffective), MONTH(T.DateEffective), YEAR(mycte.DateValue), MONTH(mycte.DateValue), T.DateEffective order by "
                + breakdownQueryString1 + ", YearVal, MonthVal";

            // The FROM part joins each transaction dated from @Date to one year on to its month in
            // mCTE. It groups by key, month and also T.DateEffective, and orders by key, year and
            // month, so rows for one breakdown value arrive together.
            try
            {
                var dbParams = new List<Infrastructure.Common.Structs.DBParam>()
                {
                    new Infrastructure.Common.Structs.DBParam(){Name = "@Date", DBType = DbType.DateTime, Value = mStartDate.Date }
                };

                // @Date is sent as a parameter with the first-of-month start date; the breakdown
                // expressions are concatenated into the SQL text.
                DataTable mDataSet1 = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(productQuery2, dbParams));

                foreach (DataRow tempRow in mDataSet1.Rows)
                {
                    this.mCol = 1;
                                        
                    // Grouping by T.DateEffective gives one row per distinct effective date, and
                    // all of them carry the same per-month sums. Only the first row of each
                    // key/month/year run is written; the later duplicates are skipped.
                    if (month==0 || month != Convert.ToInt32(tempRow[3]) || year==0 || year != Convert.ToInt32(tempRow[4]) || lastID != SQLObjectGetId(tempRow[2]))
                    {
                        decimal TempAllToTal = SQLObjectGetDecimal(tempRow[0]);
                        // Column 1 is the same twelve-month total on every row, so overwriting it
                        // here still gives the right divisor for the previous row's total below.
                        allToTal = SQLObjectGetDecimal(tempRow[1]);
                        int TempID = SQLObjectGetId(tempRow[2]);
                        month = Convert.ToInt32(tempRow[3]);
                        year = Convert.ToInt32(tempRow[4]);
                        decimal tempTotalBreakdown = SQLObjectGetDecimal(tempRow[5]);                        

                        if (lastID != TempID)
                        {
                            // -2 means no breakdown row has been started yet, so there is no
                            // previous row whose totals need writing.
                            if (lastID != -2)
                            {
                                mExcelView.setCellValue(mRow, totalCol, yearTotal);
                                // The row's yearly share of the grand total, with a divisor of 1
                                // used when the total is zero or negative to avoid dividing by
                                // zero.
                                mExcelView.setCellValue(mRow, totalCol + 1, (yearTotal / (allToTal <= 0 ? 1 : allToTal)) * 100);
                            }
                            yearTotal = 0;
                            yearPercTotal = 0;
                            // The first breakdown lands on row 3, directly under the two header
                            // rows.
                            mRow++;
                            lastID = TempID;
                            mExcelView.setCellValue(mRow, 1, SQLObjectGetString(tempRow[6]));
                        }

                        DateTime tempTime = new DateTime(year, month, 1);

                        int tempCol = 0;
                        // Maps the month to its Amount column. For a March 2024 start, May 2024
                        // gives 2 + (5 - 3) * 2 = 6, and January 2025 gives 2 + (12 - 3 + 1) * 2 =
                        // 22.
                        if (mStartDate.Year == tempTime.Year)
                            tempCol = startCol + ((tempTime.Month - mStartDate.Month) * 2);
                        else
                            tempCol = startCol + ((12 - mStartDate.Month + tempTime.Month) * 2);

                        yearTotal += (tempTotalBreakdown);

                        mExcelView.setCellValue(mRow, tempCol++, tempTotalBreakdown);
                        // Share of this month's total across all breakdown values, for example 250
                        // of 1000 gives 25.
                        decimal perc = (tempTotalBreakdown / (TempAllToTal <= 0 ? 1 : TempAllToTal)) * 100;
                        yearPercTotal += perc;
                        mExcelView.setCellValue(mRow, tempCol, perc);
                    }
                }

                // The loop only writes totals when the key changes, so the last breakdown's totals
                // are written here.
                mExcelView.setCellValue(mRow, totalCol, yearTotal);
                mExcelView.setCellValue(mRow, totalCol + 1, (yearTotal / (allToTal <= 0 ? 1 : allToTal)) * 100);

                // The Total row sits directly below the last data row.
                mRow++;
                mExcelView.setCellValue(mRow, 1, "Total");

                mExcelView.setColWidth(totalCol, 15);
                mExcelView.setColWidth(totalCol + 1, 12);
                mExcelView.setCellValue(2, totalCol, "Total Amount");
                mExcelView.setCellValue(2, totalCol + 1, "Total % C");
                mExcelView.setColAlignment(totalCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(totalCol + 1, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(totalCol, (mExcelView.getCurrencyFormat()));
                mExcelView.setColFormat(totalCol + 1, "0");

                this.mCol = 2;
                // Thirteen passes of two columns cover columns 2 to 27, meaning the twelve month
                // pairs plus the total pair. Each SUM runs from row 2 to the last data row, and
                // the row 2 captions are text. In each formula both cell names are read before the
                // post-increment takes effect, so they refer to the same column.
                for (int n = 0; n < 13; n++)
                {
                    this.mExcelView.setCellFormula1(this.mRow, this.mCol, "=Sum(" + this.mExcelView.getCellName(2, this.mCol) + ":" + this.mExcelView.getCellName(this.mRow - 1, this.mCol++) + ")");
                    this.mExcelView.setCellFormula1(this.mRow, this.mCol, "=Sum(" + this.mExcelView.getCellName(2, this.mCol) + ":" + this.mExcelView.getCellName(this.mRow - 1, this.mCol++) + ")");
                }

                mExcelView.setPageOrientation(true);

                mExcelView.setActiveSheetName(reportName);
                // Sorts the block from row 2 to the last data row, keyed on the Total Amount
                // column. The Total row is left out, so it stays last.
                mExcelView.Sort(2, 1, mRow - 1, totalCol + 1, totalCol, false);
                // Thin borders cover the caption row through the Total row across all 27 columns.
                mExcelView.setBordersThin(2, 1, mRow, (totalCol + 1), System.Drawing.Color.Black, ClosedXML.BorderSide.All);
                mExcelView.FitToPage();
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and the original exception kept as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }

            // The report period runs from the caller's unsnapped start date to the first of the
            // eleventh month after the snapped start.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, subHeaders, description, pStartDate, mStartDate.AddMonths(11), true);
        }

        /// <summary>
        /// Writes one month's header: the month name merged across two columns in the row above
        /// mRow, then the Amount and % C. captions in row mRow. It also sets the width, alignment
        /// and number format of both columns and advances mCol by two, so it expects mRow to be 2
        /// and mCol to point at the month's Amount column.
        /// </summary>
        private void printKeyStatsYearlyPerMonthHeader(string pSourceHeader)
        {
            mExcelView.setCellValue(mRow - 1, mCol, pSourceHeader);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.mergeAndAlign(mRow - 1, (mCol), (mRow - 1), ((mCol) + 1), XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // Amount columns use the sheet's currency format, and percentage columns use the
            // whole-number format "0".
            mExcelView.setColFormat(mCol, (mExcelView.getCurrencyFormat()));
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol++, "% C.");
        }

        /// <summary>
        /// Builds an SQL fragment that starts with " AND " and is appended to a WHERE clause
        /// already in progress.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias, List<Infrastructure.Common.Structs.TypeStruct> pProductTypes)
        {
            string result = "";
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
                pTableAlias = pTableAlias + ".";

            // Only active products whose type counts as accommodation and whose ProductTypeID
            // appears in the list with a positive TypeID are added. With products 7 and 9 selected
            // and alias X, the result is " AND (X.ProductID = 7 OR X.ProductID = 9)".
            if (pProductTypes.Count > 0)
            {
                foreach (Infrastructure.Common.Models.SdhProductModel Prod in GarletorCache.Products)
                {
                    if (Prod.IsActive && SdhProductType.IsTypeAccommodation(Prod.ProductTypeID))
                    {
                        if (pProductTypes.Find(delegate (Infrastructure.Common.Structs.TypeStruct PT)
                        {
                            return PT.TypeID == Prod.ProductTypeID;
                        }).TypeID > 0)
                        {
                            result = result + pTableAlias + "ProductID = " + Prod.ProductID + " OR ";
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(result.Trim()))
            {
                // Drops the trailing " OR " (four characters) left by the loop.
                result = result.Substring(0, result.Length - 4);
                result = " AND (" + result + ")";
            }
            else
            {
                // With an empty list, or no matching products, the filter allows only reservations
                // that have no ProductID.
                result = " AND " + pTableAlias + "ProductID IS NULL";
            }

            if (!checkBoxInclCompTypes)
            {
                // The report method passes the aliases Z and X, so the reservation type 1
                // exclusion is added to both whenever the flag is off.
                if (!pTableAlias.Contains("SdTransactions"))
                {
                    result = result + " AND " + pTableAlias + "ReservationTypeID <>" + 1.ToString();
                }
            }

            return result;
        }
    }
}
