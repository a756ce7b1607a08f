/*
 * Builds a spreadsheet of transaction tax and amount sums, grouped by GL account, in up to four
 * sections: products, levies, expenses and payments. The constructor normalises the period and
 * then blocks until the whole sheet is written. For each category, getDistinctGLArray lists that
 * category's GL accounts. If there are any, the section gets a header, then one row per account
 * from printGLAccounts, then an "Unspecified" row from getString for transactions whose id has no
 * GL code, and finally printGLTotals. The row/column cursor and the running totals are shared
 * fields that each step advances or resets, so this call order matters. GetViewer then converts
 * the finished sheet into a ReportModel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Transactions
{
    public class ByGLCodesReport
    {
        /// <summary>
        /// Caps how many GL names go into one query, so each batched command carries at most this
        /// many name parameters plus the two date parameters.
        /// </summary>
        private const int cMaxGLNamesPerQuery = 1000;

        public struct GenerateData
        {
            public bool InclCompTypes;
            public List<int> ProductTypeIDs;
        }

        private GenerateData mGenerateData;

        private DateTime mStartDate;
        private DateTime mEndDate;
        private readonly string mReportName = "Transactions by GL Codes";
        private ClosedXML mExcelView;

        /// <summary>
        /// One-based cursor into the sheet. Each writer resets mCol to 1 and moves mRow down after
        /// writing a row, so sections stack one after another without gaps.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        /// <summary>
        /// Running totals for the section being written. addGLRow adds to them, and printGLTotals
        /// writes them out and resets them.
        /// </summary>
        private decimal mTotalExclTax;
        private decimal mTotalTax;
        private decimal mTotalAmount;

        public ByGLCodesReport(DateTime pStartDate, DateTime pEndDate, GenerateData pGenerateData)
        {
            // The start is truncated to midnight, and the end is pushed to the last second of its
            // day (for example 14:30 becomes 23:59:59). This lets the inclusive "<= @EndDate"
            // tests cover the whole final day.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            mGenerateData = pGenerateData;

            mExcelView = new ClosedXML(mReportName);

            // Blocking here means the sheet is complete before the constructor returns, so
            // GetViewer can be called at once. Any failure inside surfaces from Wait wrapped in an
            // AggregateException.
            var task = getTransByGLCode();
            task.Wait();
        }


        /// <summary>
        /// Sub-headings are returned empty, and the description holds a single sentence. Both are
        /// passed through unchanged by GetViewer.
        /// </summary>
        private void getHeaderAndDescription(out List<string> subHeadings, out List<string> description)
        {
            description = new List<string>();
            subHeadings = new List<string>();

            description.Add(
              "This report generates a list of all transactions grouped by their GL Code," +
              " where the effective date of the transaction falls on or between the user specified period.");
        }

        /// <summary>
        /// Get the transactions and group them by the GL Code.  The data rows are NOT sorted.
        /// </summary>
        /// <returns></returns>
        private async Task getTransByGLCode()
        {
            // All four account lists are fetched before anything is written. A null list means the
            // category has no GL accounts, and its whole section is left out.
            string[] DistinctGLProductArray = await getDistinctGLArray("ProductID");    // get distinct array of Product GL names
            string[] DistinctGLLevyArray = await getDistinctGLArray("LevyID");          // get distinct array of Levy GL names
            string[] DistinctGLExpensesArray = await getDistinctGLArray("ExpenseTypeID");       // get distinct array of Expenses GL names
            string[] DistinctGLPaymentsArray = await getDistinctGLArray("PaymentTypeID");       // get distinct array of Payments GL names

            // PRODUCTS
            if (DistinctGLProductArray != null)
            {
                // Every section follows the same order: header, account rows, unspecified row,
                // totals. The totals only include rows added since the previous printGLTotals
                // reset them.
                printGLHeader("Products");

                await printGLAccounts("ProductID", DistinctGLProductArray);

                await getString("ProductID", "Unspecified", false);  // Print product(s) not in the GL codes list

                printGLTotals();
            }


            // LEVIES
            if (DistinctGLLevyArray != null)
            {
                printGLHeader("Levies");

                await printGLAccounts("LevyID", DistinctGLLevyArray);

                await getString("LevyID", "Unspecified", false); // Print levies not in the GL codes list

                printGLTotals();
            }



            // EXPENSES
            if (DistinctGLExpensesArray != null)
            {
                printGLHeader("Expenses");

                await printGLAccounts("ExpenseTypeID", DistinctGLExpensesArray);

                await getString("ExpenseTypeID", "Unspecified", false); // Print expenses not in the GL codes list

                printGLTotals();
            }


            // PAYMENTS
            if (DistinctGLPaymentsArray != null)
            {
                printGLHeader("Payments");

                await printGLAccounts("PaymentTypeID", DistinctGLPaymentsArray);

                await getString("PaymentTypeID", "Unspecified", false);  // Print payments not in the GL codes list

                printGLTotals();
            }
        }

        /// <summary>
        /// Prints the headers for a GL section
        /// </summary>
        private void printGLHeader(string pName)
        {
            // Resets the column only. mRow keeps advancing from wherever the previous section
            // ended.
            mCol = 1;

            // FIRST ROW  -- SECTION NAME

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pName);

            // PRIMARY HEADER - GL CODE, EXCLUDING TAX, TAX AND AMOUNT COLUMNS
            mExcelView.setRowFontBold(mRow);

            // "@" is the Excel text format, so GL codes are stored as text rather than converted
            // to numbers.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "GL Code");

            // The three money columns share the currency format and right alignment. Data and
            // totals rows later write raw decimals into them.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Excluding Tax");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mRow++;
        }

        /// <summary>
        /// Prints the totals for a GL section
        /// </summary>
        private void printGLTotals()
        {
            //SUBTOTAL ROW -- POSTS TOTAL

            decimal ExTax = mTotalAmount - mTotalTax;

            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Totals");

            // Excluding tax is derived from the totals rather than summed separately. For example,
            // a total amount of 115 with tax of 15 gives 100.
            mExcelView.setCellValue(mRow, mCol++, ExTax);
            mExcelView.setCellValue(mRow, mCol++, mTotalTax);
            mExcelView.setCellValue(mRow, mCol++, mTotalAmount);

            mRow++;

            // Zeroing here lets the next section's totals start fresh.
            mTotalAmount = mTotalTax = 0;
        }

        /// <summary>
        /// Add a row to the report data table    (Call with "Unspecified" in the GL Name to get product(s) not in the GL codes list)
        /// </summary>
        private async Task getString(string pFieldName, string pGLName, bool pIsSpecified)
        {
            decimal Amount = 0;

            string SQLString = "";

            // UNSPECIFIED -- product not in the product GL codes list
            string Filter = "";
            // When pIsSpecified is true, only transactions whose id is mapped to the named account
            // are counted. Otherwise the query counts transactions whose id appears nowhere in the
            // GL codes table for this field.
            if (pIsSpecified)
            {
                Filter = " SdTransactions. " + pFieldName + " IN  (SELECT GarletorGLCodes." + pFieldName + " FROM GarletorGLCodes WITH (NOLOCK) WHERE GarletorGLCodes.GLAccount = @GLName ) ";
            }
            else
            {
                // The inner "is not null" keeps NULLs out of the NOT IN list, since a single NULL
                // there would make the test match nothing. Transactions whose own field is NULL
                // still fail NOT IN, so they are not counted.
                Filter = " SdTransactions." + pFieldName + " NOT IN  (SELECT GarletorGLCodes." + pFieldName + " FROM GarletorGLCodes WITH (NOLOCK) WHERE GarletorGLCodes." + pFieldName + " is not null) ";
            }

            // The query aggregates with no GROUP BY, so it yields one row that sums the whole
            // period for the active venue, excluding cancelled transactions.
            SQLString = SQLString
                + "SELECT SUM(Tax1), SUM(Amount) "

                + " FROM SdTransactions  WITH (NOLOCK) "
                + " WHERE " + Filter
                + " AND DateEffective >= @StartDate "
                + " AND DateEffective <= @EndDate "
                + " AND Cancel_TransactionID IS NULL"
                + " AND VenueID=" + GarletorCache.ActiveVenue.VenueID;

            using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLString);
                DB.AddParameter("@StartDate", DbType.Date, mStartDate, ParameterDirection.Input);
                DB.AddParameter("@EndDate", DbType.Date, mEndDate, ParameterDirection.Input);
                if (pIsSpecified)
                {
                    // @GLName is added only in the specified case, because only that filter refers
                    // to it.
                    DB.AddParameter("@GLName", DbType.String, (object)pGLName ?? DBNull.Value, ParameterDirection.Input);
                }

                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (SQLdta.HasRows)
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // get column data using their column index (Note: Non scalar functions begin being 0)
                            decimal Tax = await DB.SQLGetDecimal(SQLdta, 0);
                            Amount = await DB.SQLGetDecimal(SQLdta, 1);

                            // The single summed row goes through addGLRow like any account row. It
                            // therefore counts toward the section totals, but it is shown only
                            // when its amount is non-zero.
                            addGLRow(pGLName, Tax, Amount);
                        }  // end of while
                    }  // end if 
                }  // end using 
            } // end using
        } // end of getString

        /// <summary>
        /// Adds the figures to the running totals before checking the amount. A row with amount 0
        /// and tax 2 adds 2 to the tax total but writes no line.
        /// </summary>
        private void addGLRow(string pGLName, decimal pTax, decimal pAmount)
        {
            decimal excludingTax = pAmount - pTax;

            mCol = 1;

            mTotalExclTax += excludingTax;
            mTotalTax += (pTax);
            mTotalAmount += (pAmount);

            // Only add the record if we have an "amount" figure
            if (pAmount != 0)
            {
                mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, pGLName);

                mExcelView.setCellValue(mRow, mCol++, excludingTax);
                mExcelView.setCellValue(mRow, mCol++, pTax);
                mExcelView.setCellValue(mRow, mCol++, pAmount);

                mRow++;
            }
        }

        private async Task printGLAccounts(string pFieldName, string[] pGLNames)
        {
            // These arrays run parallel to pGLNames and start at zero. An account with no matching
            // transactions keeps zeros, so its row is suppressed by addGLRow.
            var taxes = new decimal[pGLNames.Length];
            var amounts = new decimal[pGLNames.Length];

            // Limit the number of GL names passed to a single query
            int batchStart = 0;
            while (batchStart < pGLNames.Length)
            {
                // For 2500 names the batches are 0–999, 1000–1999 and 2000–2499, the last holding
                // 500. Stepping by the full constant works because only the last batch can be
                // short.
                int batchCount = Math.Min(cMaxGLNamesPerQuery, (pGLNames.Length - batchStart));
                await sumGLAccountBatch(pFieldName, pGLNames, batchStart, batchCount, taxes, amounts);

                batchStart += cMaxGLNamesPerQuery;
            }

            // Rows come out in pGLNames order, which is the GLAccount order from
            // getDistinctGLArray, not the order the batches return.
            for (int index = 0; index < pGLNames.Length; ++index)
            {
                addGLRow(pGLNames[index], taxes[index], amounts[index]);
            }
        }

        private async Task sumGLAccountBatch(string pFieldName, string[] pGLNames, int pBatchStart, int pBatchCount, decimal[] pTaxes, decimal[] pAmounts)
        {
            var names = new List<string>();
            for (var i = pBatchStart; i < (pBatchStart + pBatchCount); i++)
            {
                names.Add("(" + i + ", @GLName" + i + ")");
            }

            var query = new string[] {
                "SELECT M.NameIndex, SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) ",
                "FROM SdTransactions WITH (NOLOCK) ",
                "INNER JOIN ",
                    "(SELECT DISTINCT N.NameIndex, G.", pFieldName, " AS FieldID FROM (VALUES ", string.Join(",", names), ") N(NameIndex, GLName) INNER JOIN GarletorGLCodes G WITH (NOLOCK) ON G.GLAccount = N.GLName WHERE G.", pFieldName, " IS NOT NULL) M ",
                "ON M.FieldID = SdTransactions.", pFieldName, " ",
                "WHERE DateEffective >= @StartDate AND DateEffective <= @EndDate AND Cancel_TransactionID IS NULL AND VenueID=", GarletorCache.ActiveVenue.VenueID.ToString(),
                " GROUP BY M.NameIndex"
            };
            var sqlText = string.Concat(query);

            try
            {
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlText);
                    DB.AddParameter("@StartDate", DbType.Date, mStartDate);
                    DB.AddParameter("@EndDate", DbType.Date, mEndDate);

                    for (var i = pBatchStart; i < (pBatchStart + pBatchCount); i++)
                    {
                        // Parameter names carry the same global index used in the VALUES list, so
                        // each placeholder finds its value.
                        DB.AddParameter("@GLName" + i, DbType.String, (object)pGLNames[i] ?? DBNull.Value);
                    }

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // get column data using their column index (Note: Non scalar functions begin being 0)
                            var nameIndex = await DB.SQLGetId(SQLdta, 0);

                            // NameIndex is the global position, so results land directly in the
                            // caller's arrays. Indexes with no matching transactions return no row
                            // and stay zero.
                            pTaxes[nameIndex] = await DB.SQLGetDecimal(SQLdta, 1);
                            pAmounts[nameIndex] = await DB.SQLGetDecimal(SQLdta, 2);
                        }  // end of while
                    }  // end using 
                } // end using
            }
            catch (Exception ex)
            {
                // The error is logged with the venue and then rethrown, so the report fails rather
                // than printing incomplete sums.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Transactions by GL Codes: could not sum the GL accounts", ex);

                throw new Exception("Transactions by GL Codes: could not sum the GL accounts", ex);
            }
        }

        /// <summary>
        /// Gets an array of GL names from GLCodes using the passed field check name. Each GL name will appear only once in the array.
        /// </summary>
        private async Task<string[]> getDistinctGLArray(string pFieldName)
        {
            // Works in two passes: first it counts the distinct accounts, then it sizes the arrays
            // and fills them. It returns null when the count is zero, which tells the caller to
            // skip the section.
            string[] nameArray = null;
            int arrayEntry = 0;
            int rows = 0;
            string[] descrArray;

            try
            {
                // count how many rows are NOT Null
                string SQLString = " SELECT COUNT (DISTINCT "
                        + "  GLAccount)"
                        + " FROM GarletorGLCodes "
                        + " WITH (NOLOCK) "
                        + " WHERE " + pFieldName + " IS NOT NULL "
                        + " AND GLAccount IS NOT NULL ";

                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLString);

                    // Read all rows
                    using (var SQLdta = await DB.ExecuteReader())
                    {

                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // Only a positive count is kept, so rows stays 0 and no second
                                // query runs when the category has no accounts.
                                if (await DB.SQLGetId(SQLdta, 0) > 0)
                                {
                                    rows = await DB.SQLGetId(SQLdta, 0);   // get count of GL accounts
                                }
                            }  // end of while
                        }  // end if 
                    }  // end using 
                } // end using

                if (rows > 0)
                {
                    // sql text for select
                    SQLString = " SELECT "
                              + "  GLAccount, MAX(GLAccountDescription)"
                              + " FROM GarletorGLCodes "
                              + " WITH (NOLOCK) "
                              + " WHERE " + pFieldName + " IS NOT NULL "
                              + " AND GLAccount IS NOT NULL "
                              + " GROUP BY GLAccount "
                              + " ORDER BY GLAccount ";

                    nameArray = new string[rows];
                    descrArray = new string[rows];

                    using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLString);

                        // Read all rows
                        using (var SQLdta = await DB.ExecuteReader())
                        {
                            if (SQLdta.HasRows)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    // Values are trimmed, and the trimmed name is what later
                                    // matches GLAccount and appears in the sheet.
                                    nameArray[arrayEntry] = (await DB.SQLGetString(SQLdta, 0)).Trim();   // get GL account name as a string
                                    descrArray[arrayEntry] = (await DB.SQLGetString(SQLdta, 1)).Trim();  // get description as a string

                                    arrayEntry++;
                                }  // end of while
                            }  // end if 
                        }  // end using 
                    } // end using
                } // end if
            }
            catch (Exception ex)
            {
                // Rethrown with the original as inner exception, so the failure propagates through
                // the constructor's Wait.
                throw new Exception(ex.Message, ex);
            }

            return nameArray;
        }

        public ReportModel GetViewer()
        {
            List<string> subHeadings;
            List<string> description;

            getHeaderAndDescription(out subHeadings, out description);
            // Passes the adjusted period, whose end is the last second of the final day, along
            // with the sheet and the texts from getHeaderAndDescription.
            var view = Converter.ConvertFromExcel(mExcelView, mReportName, subHeadings, description, mStartDate, mEndDate);

            return view;
        }
    }
}
