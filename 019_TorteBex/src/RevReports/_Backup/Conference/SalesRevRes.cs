/*
 * Builds a one-sheet sales revenue report for reservations arriving in a date range and converts
 * it into a ReportModel. SalesRevResReport fixes the period and resets the sheet cursor, then
 * SalesRevenue24H does the work. It fetches the qualifying reservation IDs and finds which
 * non-accommodation products and expense types were charged against them. It then writes one
 * header row, with a column for each such product and expense type, and loads the per-reservation
 * details and the per-product and per-expense sums in bulk. Each row is built in an object array,
 * buffered in a DataSet, then copied to the sheet with a totals row underneath. Instance fields
 * carry the period, the cursor (mRow, mCol) and the product count between these methods, so
 * concurrent runs on one instance would share them.
 */
namespace TorteBex.Conference
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;
    using global::ClosedXML.Excel;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using TorteBex.ReportConverter;
    using BelraBex;

    using DatabaseHandlers;

    /// <summary>
    /// Sales Revenue - Conference
    /// </summary>
    public class SalesRevRes
    {
        /// <summary>
        /// Sheet wrapper that every header, cell and format call goes through; a new one is created
        /// on each SalesRevResReport call.
        /// </summary>
        private ClosedXML mExcelView;                                   // ClosedXML Excel

        /// <summary>
        /// 1-based sheet row: the header row lands on row 2, data rows start on row 3, and the
        /// totals row is the row after the last data row.
        /// </summary>
        private int mRow;                                               // Which row we are in
        /// <summary>
        /// Used on two scales: a 1-based sheet column while writing headers and formatting, but a
        /// 0-based index into mDataRow while filling a data row.
        /// </summary>
        private int mCol;                                               // which column we are ing

        /// <summary>
        /// Only its date part reaches the folio query, which compares from midnight.
        /// </summary>
        private DateTime mStartDate;                                    // Report Start date
        /// <summary>
        /// Held at 23:59:59 on the chosen end day, so the inclusive arrival filter covers that
        /// whole day.
        /// </summary>
        private DateTime mEndDate;                                      // Report End date
        /// <summary>
        /// When true, the folio query gains the extra ProductTypeType = 2 branch.
        /// </summary>
        private bool mIncludeConference;                                // Should we include conference aswell
        /// <summary>
        /// Count of non-accommodation product IDs found by the last ProductID call of
        /// selectDistinctIDs; SalesRevenue24H resets it to 0 and sizes its filtered copy from it.
        /// </summary>
        private int mNonAccomProductArraySize;

        private DataSet mDataSet;                                       // Dataset that would hold the report data
        /// <summary>
        /// Scratch row reused for every folio: 19 fixed fields, then one cell per product, Total
        /// Charges, one cell per expense type, and Total Expenses.
        /// </summary>
        private object[] mDataRow;

        /// <summary>
        /// Generates Sales Revenue - Reservations Report
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <param name="pInclConf"></param>
        /// <returns></returns>
        public async Task<ReportModel> SalesRevResReport(DateTime pStartDate, DateTime pEndDate, bool pInclConf)
        {
            this.mStartDate = pStartDate;
            // Any time of day on the end date becomes 23:59:59 on that day; the caller's original
            // pEndDate is still what goes to the converter below.
            this.mEndDate = pEndDate.Date.AddDays(+1).AddSeconds(-1);
            this.mIncludeConference = pInclConf;

            // Description 
            List<string> description = new List<string>();
            // The same title is used as the report header and, below, as the sheet name.
            string header = "Sales Revenue - RES";

            description.Add("This report generates a list of the sales revenue generated for a user defined period.");
            this.mExcelView = new ClosedXML("Sales Revenue - RES");
            // The cursor starts at row 1, column 1; SalesRevenue24H shifts down before writing
            // headers.
            this.mRow = 1;
            this.mCol = 1;

            // The sheet must be fully written before it is converted, hence the await before the
            // return.
            await this.SalesRevenue24H();
            return Converter.ConvertFromExcel(this.mExcelView, header, description, pStartDate, pEndDate);
        }


        /// <summary>
        /// Generates Sales Revenue - Reservations Report
        /// Sales Revenue 24 Report
        /// </summary>
        /// <returns></returns>
        private async Task SalesRevenue24H()
        {
            int index = 0;
            int[] tmp = null;
            // 1-based column after which values are summed into the totals row. Column 14 is
            // Co-ordinator, so sums start at Pax (15) and cover Nights, Rooms and every money
            // column.
            const int startSumCol = 14;
            int objSize = 0;
            decimal accomAmount, levyAmount, chargesAmount, expensesAmount;
            accomAmount = levyAmount = chargesAmount = expensesAmount = 0m;
            this.mNonAccomProductArraySize = 0;
            // Folio IDs come back as strings because every consumer splices them into SQL IN
            // lists.
            var folioArray = await this.getFoliosFromRes(this.mStartDate, this.mEndDate, true);

            // An empty folio array still passes this test, and leads to a header row and a totals
            // row with no data rows between them.
            if (folioArray != null)
            {
                // This call must run before the size check below, because it sets
                // mNonAccomProductArraySize as a side effect.
                int[] nonAccomProductIDArray = await this.selectDistinctIDs("SdTransactions", "ProductID", folioArray);

                // When no non-accommodation product is found, tmp stays null and
                // nonAccomProductIDArray becomes null below, which removes every product column
                // and the Total Charges column.
                if (this.mNonAccomProductArraySize > 0)
                {
                    tmp = new int[this.mNonAccomProductArraySize];
                    for (int i = 0; i < nonAccomProductIDArray.Length; i++)
                    {
                        // Only positive IDs are copied, packed to the front of tmp.
                        if (nonAccomProductIDArray[i] > 0)
                        {
                            tmp[index] = nonAccomProductIDArray[i];
                            index++;
                        }
                    }
                }

                nonAccomProductIDArray = tmp;
                // Expense type IDs skip the accommodation filter; selectDistinctIDs applies it
                // only to ProductID.
                int[] expenseIDArray = await this.selectDistinctIDs("SdTransactions", "ExpenseTypeID", folioArray);
                if (nonAccomProductIDArray != null)
                {
                    if (nonAccomProductIDArray.Length > 0)
                    {
                        // The +1 reserves the Total Charges column.
                        objSize = objSize + nonAccomProductIDArray.Length + 1;
                    }
                }

                if (expenseIDArray != null)
                {
                    if (expenseIDArray.Length > 0)
                    {
                        // The +1 reserves the Total Expenses column; for example, 3 products and 2
                        // expense types give objSize = 4 + 3 = 7.
                        objSize = objSize + expenseIDArray.Length + 1;
                    }
                }

                // Row 1 is left free, so the headers go on row 2.
                this.mRow++; // shift down 1
                // The first 19 headers are fixed, and their order must match the 19 leading fields
                // filled for each folio below and the positional formats in setFormatting.
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Start Date");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "End Date");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Folio");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Product");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Guest Name");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Booked By(BB)");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "BB Person");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "BB Tel");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "BB Email");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Rate");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Reservation Type");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Bus. Source");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Res Status");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Co-ordinator");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Pax");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Nights");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Rooms");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Acc");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Levy");

                if (nonAccomProductIDArray != null)
                {
                    for (int i = 0; i < nonAccomProductIDArray.Length; i++)
                    {
                        // Each product column is 20 wide and right-aligned, and its header cell is
                        // text-formatted before the product name is written.
                        this.mExcelView.setColWidth(this.mCol, 20);
                        this.mExcelView.setCellFormatText(this.mRow, this.mCol);
                        this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SdhProduct.GetProductName(nonAccomProductIDArray[i]));
                    }

                    // Chargers total
                    this.mExcelView.setColWidth(this.mCol, 20);
                    // The Total Charges column gets currency format and bold font for the whole
                    // column, not just the header.
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                    this.mExcelView.setCellValue(this.mRow, this.mCol, "Total Charges");
                    this.mExcelView.setColFontBold(this.mCol++);
                }

                if (expenseIDArray != null)
                {
                    for (int i = 0; i < expenseIDArray.Length; i++)
                    {
                        this.mExcelView.setColWidth(this.mCol, 20);
                        this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                        // Expense columns get currency format for the whole column, in the same
                        // order as expenseIDArray, which the data loop follows.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SdlExpenseType.GetExpenseTypeName(expenseIDArray[i]));
                    }

                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, "Total Expenses");
                    this.mExcelView.setColFontBold(this.mCol++);
                }

                // Make sure the column headers are in place
                this.mExcelView.addRowToColumnHeadersRange(this.mRow);
                // Headers are bold and size 8, like the data rows written later.
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setRowFontSize(this.mRow, 8);

                // mCol is reset here for the sheet, but the data loop restarts it at 0 as an array
                // index.
                this.mRow++;
                this.mCol = 1; // Shift to number 1
                this.mDataSet = new DataSet(); // First Create the dataset
                this.mDataSet.Clear();
                this.mDataSet.Tables.Add("DataTable"); // Add datatable

                // With objSize 7 the array and the table both have 26 columns.
                this.mDataRow = new object[objSize + 19]; // add 19 manually for the fields that are static

                for (int i = 0; i < this.mDataRow.Length; i++)
                {
                    // A DataColumn added with no arguments defaults to string type, so each stored
                    // value is held as text, and Convert.ToDecimal parses it back when totals are
                    // summed.
                    this.mDataSet.Tables["DataTable"].Columns.Add(); // Add all columns
                }

                // Sums are loaded once for all folios and keyed by (folio, ID), so the loop below
                // does dictionary lookups instead of one query per cell.
                Dictionary<(int, int), decimal> productAmounts = await this.loadAmounts(folioArray, "ProductID", nonAccomProductIDArray);
                Dictionary<(int, int), decimal> expenseAmounts = await this.loadAmounts(folioArray, "ExpenseTypeID", expenseIDArray);
                // Details are indexed by ReservationID; a folio with no returned details row is
                // skipped below and produces no sheet row.
                var folioRows = await this.loadFolioRows(folioArray);

                for (int i = 0; i < folioArray.Length; i++)
                {
                    // Per-folio subtotals restart at zero, while accomAmount and levyAmount are
                    // overwritten for each row.
                    chargesAmount = expensesAmount = 0;
                    int fID = Convert.ToInt32(folioArray[i]);
                    DataRow row;

                    if (folioRows.TryGetValue(fID, out row))
                    {
                        // mCol now indexes mDataRow from 0, not the sheet.
                        this.mCol = 0;
                        // Indices into row follow the SELECT order in loadFolioRows: 11 is
                        // DateArrival, 0 DateDepart, 2 to 9 the looked-up names, 15 to 17 the
                        // booked-by person, phone and email, 10 pax, 12 rooms, and 13 and 14 the
                        // accommodation and levy sums.
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetDateTime(row[11]).ToString("dd/MM/yyyy");
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetDateTime(row[0]).ToString("dd/MM/yyyy");
                        this.mDataRow[this.mCol++] = folioArray[i];
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[2]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[3]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[4]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[15]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[16]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[17]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[5]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[6]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[7]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[8]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetString(row[9]).Trim();
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetId(row[10]);
                        // Nights is the departure day minus the arrival day with times dropped, so
                        // arriving on the 3rd and leaving on the 5th gives 2.
                        this.mDataRow[this.mCol++] = (DBUtils.SQLObjectGetDateTime(row[0]).Date - DBUtils.SQLObjectGetDateTime(row[11]).Date).Days;
                        this.mDataRow[this.mCol++] = DBUtils.SQLObjectGetId(row[12]);
                        // The chained assignments also keep the accommodation and levy sums for
                        // the Total Charges figure below.
                        this.mDataRow[this.mCol++] = accomAmount = DBUtils.SQLObjectGetDecimal(row[13]);
                        this.mDataRow[this.mCol++] = levyAmount = DBUtils.SQLObjectGetDecimal(row[14]);

                        if (nonAccomProductIDArray != null)
                        {
                            if (nonAccomProductIDArray.Length > 0)
                            {
                                // Product cells go in header order so each lines up with its
                                // product name; a folio with no transaction for a product gets 0
                                // from getAmount.
                                foreach (int i2 in nonAccomProductIDArray)
                                {
                                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                                    this.mDataRow[this.mCol] = this.getAmount(productAmounts, fID, i2);
                                    chargesAmount += Convert.ToDecimal(this.mDataRow[this.mCol++]);
                                }

                                // Total Charges includes accommodation and levy as well as the
                                // products: 1000 accommodation, 50 levy and products of 200 and 30
                                // give 1280.
                                this.mDataRow[this.mCol++] = accomAmount + levyAmount + chargesAmount;
                            }
                        }

                        if (expenseIDArray != null)
                        {
                            if (expenseIDArray.Length > 0)
                            {
                                foreach (int intExpense in expenseIDArray)
                                {
                                    this.mDataRow[this.mCol] = this.getAmount(expenseAmounts, fID, intExpense);
                                    expensesAmount += Convert.ToDecimal(this.mDataRow[this.mCol++]);
                                }

                                // Total Expenses sums only this folio's expense cells, with no
                                // accommodation or levy added.
                                this.mDataRow[this.mCol++] = expensesAmount;
                            }
                        }
                        
                        this.mDataSet.Tables["DataTable"].NewRow();
                        // Rows.Add builds a new DataRow from the array's values, so overwriting
                        // mDataRow for the next folio leaves this row unchanged.
                        this.mDataSet.Tables["DataTable"].Rows.Add(this.mDataRow);
                    }
                }

                // Column formats are applied before the buffered cells are written below.
                this.setFormatting();
                // One running total per column, though only columns after startSumCol are filled.
                decimal[] totals = new decimal[this.mDataSet.Tables["DataTable"].Columns.Count];

                // Go through the data set to see what rows get added
                for (int i = 0; i < this.mDataSet.Tables["DataTable"].Rows.Count; i++)
                {
                    // j is the 1-based sheet column and j - 1 the item index in the buffered row.
                    for (int j = 1; j <= this.mDataSet.Tables["DataTable"].Columns.Count; j++)
                    {
                        this.mExcelView.setCellValue(this.mRow, j, this.mDataSet.Tables["DataTable"].Rows[i].ItemArray[j - 1]);

                        if (j > startSumCol)
                        {
                            // Each value after column 14 is parsed back to decimal and added to
                            // that column's running total.
                            if (this.mDataSet.Tables["DataTable"].Rows[i].ItemArray[j - 1] != null)
                            {
                                totals[j - 1] = totals[j - 1] + Convert.ToDecimal(this.mDataSet.Tables["DataTable"].Rows[i].ItemArray[j - 1]);
                            }
                        }
                    }

                    this.mExcelView.setRowFontSize(this.mRow, 8);
                    // Each buffered row takes the next sheet row, so the totals row ends up
                    // directly below the last data row.
                    this.mRow++;
                }

                // Write the totals row
                for (int j = 1; j <= this.mDataSet.Tables["DataTable"].Columns.Count; j++)
                {
                    if (j > startSumCol)
                    {
                        this.mExcelView.setCellValue(this.mRow, j, totals[j - 1]);
                    }
                }

                this.mExcelView.setRowFontSize(this.mRow, 8);
                // The totals row is bold, unlike the data rows above it.
                this.mExcelView.setRowFontBold(this.mRow);
            }
        }

        /// <summary>
        /// gets the folios.
        /// </summary>
        /// <param name="pStartDate">The parameter start date.</param>
        /// <param name="pEndDate">The parameter end date.</param>
        /// <param name="pIsActive">if set to <c>true</c> [parameter is active].</param>
        /// <returns>arrray of folio ids.</returns>
        private async Task<string[]> getFoliosFromRes(DateTime pStartDate, DateTime pEndDate, bool pIsActive)
        {
            // mEndDate already ends at 23:59:59, and .Date drops that time first, so repeating the
            // step leaves it unchanged.
            pEndDate = pEndDate.Date.AddDays(+1).AddSeconds(-1);

            List<string> folio = new List<string>();
            // Keeps active-flag-matching reservations at the active venue that arrive in the
            // period and have a status ID other than 5. They must also have a 24-hour product of
            // type 0 with Conf_ReservationID set, or be their own conference reservation, or, when
            // conference is included, have a type-2 product. Results are ordered by arrival.
            string sql = "SELECT " +
                         " SdReservations.ReservationID " +
                         " From " +
                         "SdReservations WITH (NOLOCK) " +
                         "LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID = SdReservations.ProductID " +
                         " LEFT OUTER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                         "WHERE " +
                         " (SdReservations.DateArrival >= @DateArrivalStart " +
                         "AND SdReservations.DateArrival <= @DateArrivalEnd ) " +
                         " AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(pIsActive) +
                         " AND ((SdlProductTypes.Is24Hours = " + DatabaseHandler.SQLBoolean(true) + " AND SdlProductTypes.ProductTypeType = " + 0 +
                         " AND Conf_ReservationID IS NOT NULL)" +
                         (this.mIncludeConference == false ? string.Empty : " OR SdlProductTypes.ProductTypeType = " + 2) +
                         "OR (ReservationID = Conf_ReservationID)) AND SdReservations.ReservationStatusID <> " + 5 +
                         " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID +
                         " ORDER BY SdReservations.DateArrival";

            List<DBParam> paramList = new List<DBParam>();
            // The start is passed as midnight, so reservations arriving at any time on the first
            // day match.
            DBParam param1 = new DBParam { Name = "@DateArrivalStart", DBType = DbType.DateTime, Value = pStartDate.Date };
            paramList.Add(param1);
            DBParam param2 = new DBParam { Name = "@DateArrivalEnd", DBType = DbType.DateTime, Value = pEndDate };
            paramList.Add(param2);

            DataTable dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, paramList));

            if (dataTable != null)
            {
                if (dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        // Each ID goes through SQLObjectGetId before being turned back into text
                        // for later IN lists.
                        folio.Add(Convert.ToString(DBUtils.SQLObjectGetId(dr[0])));
                    }
                }
            }

            // This is an empty array, never null, when the table is null or has no rows.
            return folio.ToArray();
        }

        /// <summary>
        /// Selects distinct ids.
        /// </summary>
        /// <param name="pTableName">Name of the parameter table.</param>
        /// <param name="pFieldName">Name of the parameter field.</param>
        /// <param name="pFolios">The parameter folios.</param>
        /// <returns>id array.</returns>
        private async Task<int[]> selectDistinctIDs(string pTableName, string pFieldName, string[] pFolios)
        {
            string foliosString = "";
            List<int> idArray = new List<int>();

            for (int i = 0; i < pFolios.Length; i++)
            {
                // For folios 12 and 15 this builds "12 ,15 ,", and the Remove below trims the
                // trailing comma to "12 ,15 ".
                foliosString = foliosString + pFolios[i] + " ,";
            }

            // An empty folio array skips the query and returns an empty array, leaving
            // mNonAccomProductArraySize untouched.
            if (!string.IsNullOrEmpty(foliosString))
            {
                foliosString = foliosString.Remove(foliosString.Length - 1, 1);
                // Table name, field name and folio IDs are spliced into the SQL text; the query
                // keeps uncancelled transactions at the active venue whose field value is
                // positive, all folios in one IN list.
                DataTable dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT DISTINCT " + pFieldName + " FROM " + pTableName + " WITH (NOLOCK) WHERE ReservationID IN (" + foliosString + " ) AND Cancel_TransactionID IS NULL AND VenueID=" + SdlCache.ActiveVenue.VenueID + " AND " + pFieldName + " > 0 AND " + pFieldName + " IS NOT NULL", string.Empty));

                if (dataTable != null)
                {
                    if (dataTable.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dataTable.Rows)
                        {
                            // Exclude accommodation transactions
                            if (pFieldName == "ProductID")
                            {
                                // Exclude accommodation transactions
                                if (!SdhProduct.IsAccommodation(DBUtils.SQLObjectGetId(dr[0])))
                                {
                                    // Accommodation products are left out here because their
                                    // revenue already appears in the Acc column.
                                    idArray.Add(DBUtils.SQLObjectGetId(dr[0]));
                                }
                            }
                            else
                            {
                                idArray.Add(DBUtils.SQLObjectGetId(dr[0]));
                            }
                        }

                        if (pFieldName == "ProductID")
                        {
                            // SalesRevenue24H reads this side effect; it equals the filtered
                            // list's length, so the copy there holds every entry.
                            this.mNonAccomProductArraySize = idArray.Count;
                        }
                    }
                }
            }

            return idArray.ToArray();
        }

        /// <summary>
        /// Loads the folio rows.
        /// </summary>
        /// <param name="pFolios">The folios.</param>
        /// <returns>folio rows.</returns>
        private async Task<Dictionary<int, DataRow>> loadFolioRows(string[] pFolios)
        {
            Dictionary<int, DataRow> rows = new Dictionary<int, DataRow>();
            // Contact and account tables are resolved through SdlCache.GetSharedTableName rather
            // than named directly in the SQL.
            string contacts = SdlCache.GetSharedTableName("SdContacts");
            string accounts = SdlCache.GetSharedTableName("SdAccounts");

            // Folios are sent in batches of at most 1000 per IN list; 2500 folios give batches of
            // 1000, 1000 and 500.
            for (int start = 0; start < pFolios.Length; start += 1000)
            {
                // String.Join with a start index and count takes only this batch's slice of the
                // array.
                string folios = String.Join(",", pFolios, start, Math.Min(1000, pFolios.Length - start));
                // Column order is a contract, since SalesRevenue24H reads by position. Rooms
                // counts active 24-hour accommodation reservations grouped under the folio, 0 when
                // none. Accommodation and levy sums roll each uncancelled transaction up to its
                // group reservation, or to its own reservation when ungrouped. The last three
                // items give the booked-by person, phone and email: from the account contact if
                // set, else the other account, else empty.
                DataTable df = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT " +
                    "SdReservations.DateDepart," +
                    "SdReservations.ReservationID, " +
                    "(SELECT SdlProducts.Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID) AS ProductName, " +
                    "(SELECT (" + contacts + ".Firstname + ' ' + " + contacts + ".Lastname) FROM " + contacts + " WITH (NOLOCK) WHERE " + contacts + ".Contactid=SdReservations.ContactID) AS Guest , " +
                    "(SELECT " + accounts + ".Name FROM " + accounts + " WITH (NOLOCK) WHERE " + accounts + ".AccountID=SdReservations.Other_AccountID) AS BookedBy, " +
                    "(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) WHERE SdlRateNames.RateNameID = SdReservations.RateNameID ) AS RateName, " +
                    "(SELECT SdlReservationTypes.Code FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.ReservationTypeID = SdReservations.ReservationTypeID ) AS ReservationType, " +
                    "(SELECT SdlReferals.Name FROM SdlReferals WITH (NOLOCK) WHERE SdlReferals.ReferalID = SdReservations.ReferalID ) AS Referal, " +
                    "(SELECT SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID ) AS ReservationStatus, " +
                    "(SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.UserID) AS UserName, " +
                    "( SdReservations.Adults + SdReservations.Child1   + SdReservations.Child2   + SdReservations.Child3)," +
                    "SdReservations.DateArrival, " +
                    "ISNULL(rm.Rooms, 0) AS Rooms , acc.Amount AS AccomAmount,  lev.Amount AS LevyAmount,  " +
                    "(SELECT CASE WHEN SdReservations.Account_ContactID IS NOT NULL THEN (SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " + contacts + " WITH (NOLOCK) WHERE ContactID = SdReservations.Account_ContactID) WHEN SdReservations.Account_ContactID IS NOT NULL THEN ''\tEND), " +
                    "(SELECT CASE WHEN SdReservations.Account_ContactID IS NOT NULL THEN (SELECT TelNumberWork FROM " + contacts + " WITH (NOLOCK) WHERE ContactID = SdReservations.Account_ContactID) WHEN (SdReservations.Account_ContactID IS NULL AND SdReservations.Other_AccountID IS NOT NULL) THEN (SELECT TelNumberWork FROM " + accounts + " WITH (NOLOCK) WHERE AccountID = SdReservations.Other_AccountID) WHEN (SdReservations.Account_ContactID IS NULL AND SdReservations.Other_AccountID IS NULL) THEN ''  END), " +
                    "(SELECT CASE WHEN SdReservations.Account_ContactID IS NOT NULL THEN (SELECT EmailAddress FROM " + contacts + " WITH (NOLOCK) WHERE ContactID = SdReservations.Account_ContactID) WHEN (SdReservations.Account_ContactID IS NULL AND SdReservations.Other_AccountID IS NOT NULL) THEN (SELECT Email FROM " + accounts + " WITH (NOLOCK) WHERE AccountID = SdReservations.Other_AccountID) WHEN (SdReservations.Account_ContactID IS NULL AND SdReservations.Other_AccountID IS NULL) THEN '' END) " +
                    "FROM SdReservations WITH (NOLOCK) " +
                    "LEFT OUTER JOIN " +
                        "(SELECT rr.Group_ReservationID AS FolioID, COUNT(*) AS Rooms " +
                        "FROM SdReservations rr WITH (NOLOCK) " +
                        "LEFT OUTER JOIN SdlProducts p WITH (NOLOCK) ON p.ProductID = rr.ProductID " +
                        "LEFT OUTER JOIN SdlProductTypes pt WITH (NOLOCK) ON p.ProductTypeID = pt.ProductTypeID " +
                        "WHERE rr.Group_ReservationID IN (" + folios + ") " +
                        "AND rr.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND pt.Is24Hours = " + DatabaseHandler.SQLBoolean(true) + " AND pt.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation + " " +
                        "AND rr.VenueID=" + SdlCache.ActiveVenue.VenueID +
                        " GROUP BY rr.Group_ReservationID" +
                        ") AS rm ON rm.FolioID = SdReservations.ReservationID " +
                    "LEFT OUTER JOIN " +
                        "(SELECT ISNULL(r2.Group_ReservationID, t.ReservationID) AS FolioID, SUM(t.Amount) AS Amount " +
                        "FROM SdTransactions t WITH (NOLOCK) " +
                        "LEFT OUTER JOIN SdReservations r2 WITH (NOLOCK) ON r2.ReservationID = t.ReservationID " +
                        "LEFT OUTER JOIN SdlProducts p WITH (NOLOCK) ON t.ProductID = p.ProductID " +
                        "LEFT OUTER JOIN SdlProductTypes pt WITH (NOLOCK) ON p.ProductTypeID = pt.ProductTypeID " +
                        "WHERE pt.ProductTypeType=" + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation + " AND t.Cancel_TransactionID IS NULL AND t.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND t.ProductID IS NOT NULL AND (r2.Group_ReservationID IN (" + folios + ") " +
                        "OR (t.ReservationID IN (" + folios + ") AND r2.Group_ReservationID IS NULL)) " +
                        "GROUP BY ISNULL(r2.Group_ReservationID, t.ReservationID)" +
                        ") AS acc ON acc.FolioID = SdReservations.ReservationID " +
                    "LEFT OUTER JOIN " +
                        "(SELECT ISNULL(r2.Group_ReservationID, t.ReservationID) AS FolioID, SUM(t.Amount) AS Amount " +
                        "FROM SdTransactions t WITH (NOLOCK) " +
                        "LEFT OUTER JOIN SdReservations r2 WITH (NOLOCK) ON r2.ReservationID = t.ReservationID " +
                        "WHERE t.Cancel_TransactionID IS NULL AND t.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND t.LevyID IS NOT NULL AND (r2.Group_ReservationID IN (" + folios + ") " +
                        "OR (t.ReservationID IN (" + folios + ") AND r2.Group_ReservationID IS NULL)) " +
                        "GROUP BY ISNULL(r2.Group_ReservationID, t.ReservationID)" +
                        ") AS lev ON lev.FolioID = SdReservations.ReservationID " +
                        "WHERE SdReservations.ReservationID IN (" + folios + ")", new List<DBParam>()));

                if (df != null)
                {
                    foreach (DataRow dr in df.Rows)
                    {
                        // Rows are keyed by ReservationID, the second select item.
                        int id = DBUtils.SQLObjectGetId(dr[1]);
                        // Indexer assignment means a repeated ID keeps the last row instead of
                        // throwing.
                        rows[id] = dr;
                    }
                }
            }

            // Folios absent from every batch's result have no entry, which the caller treats as a
            // skip.
            return rows;
        }

        /// <summary>
        /// Loads the amounts.
        /// </summary>
        /// <returns>The amounts.</returns>
        /// <param name="pFolios">Parameter folios.</param>
        /// <param name="pFieldName">Parameter field name.</param>
        /// <param name="pIDs">Parameter I ds.</param>
        private async Task<Dictionary<(int, int), decimal>> loadAmounts(string[] pFolios, string pFieldName, int[] pIDs)
        {
            var amounts = new Dictionary<(int, int), decimal>();

            // No IDs or no folios returns an empty dictionary, so getAmount yields 0 for every
            // cell.
            if (pIDs == null || pIDs.Length == 0 || pFolios.Length == 0)
            {
                return amounts;
            }

            // The ID list is the same for every batch, so it is built once.
            string idString = String.Join(",", pIDs);

            // The same 1000-folio batching as loadFolioRows keeps each IN list bounded.
            for (int start = 0; start < pFolios.Length; start += 1000)
            {
                string folios = String.Join(",", pFolios, start, Math.Min(1000, pFolios.Length - start));
                // Sums uncancelled transaction amounts per reservation and ID, matched on the
                // transaction's own ReservationID, without the Group_ReservationID roll-up that
                // loadFolioRows uses for accommodation and levy.
                DataTable df = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT ReservationID, " + pFieldName + ", SUM(Amount) " +
                                                                               "FROM SdTransactions WITH (NOLOCK) " +
                                                                               "WHERE " + pFieldName + " IN (" + idString + ") " +
                                                                               "AND ReservationID IN (" + folios + ") " +
                                                                               "AND Cancel_TransactionID IS NULL " +
                                                                               "AND VenueID=" + SdlCache.ActiveVenue.VenueID + " " +
                                                                               "GROUP BY ReservationID, " + pFieldName, string.Empty));

                if (df != null)
                {
                    foreach (DataRow dr in df.Rows)
                    {
                        // A NULL sum is skipped, leaving that key absent so that getAmount reports
                        // 0.
                        if (dr[2] != DBNull.Value)
                        {
                            // The key is (reservation ID, product or expense type ID), matching
                            // the (fID, ID) lookups in SalesRevenue24H.
                            amounts[(DBUtils.SQLObjectGetId(dr[0]), DBUtils.SQLObjectGetId(dr[1]))] = (decimal)dr[2];
                        }
                    }
                }
            }

            return amounts;
        }

        /// <summary>
        /// Gets the amount.
        /// </summary>
        /// <param name="pAmounts">The parameter Amounts.</param>
        /// <param name="pFolioID">The parameter folio ID.</param>
        /// <param name="pID">The parameter ID.</param>
        /// <returns>The amount.</returns>
        private decimal getAmount(Dictionary<(int, int), decimal> pAmounts, int pFolioID, int pID)
        {
            decimal amount;

            // A missing (folio, ID) pair means no uncancelled transaction, shown as 0 rather than
            // a blank cell.
            if (!pAmounts.TryGetValue((pFolioID, pID), out amount))
            {
                return 0m;
            }

            return amount;
        }

        /// <summary>
        /// Sets the formatting.
        /// </summary>
        private void setFormatting()
        {
            // Row 1, above the header row, is given text format.
            this.mExcelView.setRowFormatText(1);

            // Start Date
            this.mCol = 1;
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            // Width is set last in each block because its mCol++ moves on to the next column.
            this.mExcelView.setColWidth(this.mCol++, 9);

            // End Date
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 9);

            // Folio Number
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 5);

            // Product
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 9);
            
            // Guest Name
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 20);

            // Booked By
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 15);

            // BB Person
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 15);

            // BB Telephone
            this.mExcelView.setColFormatText(this.mCol);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 15);
            
            // BB Email
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 15);

            // Rate
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 15);
            
            // Reservation Type
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 15);
            
            // Business Source
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 15);
            
            // Reservation Status
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 15);

            // User
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColWidth(this.mCol++, 15);
            
            // Guest Total 
            this.mExcelView.setColFormat(this.mCol, "0");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Center);
            this.mExcelView.setColWidth(this.mCol++, 6);            
            
            // Nights
            this.mExcelView.setColFormat(this.mCol, "0");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Center);
            this.mExcelView.setColWidth(this.mCol++, 6);            
           
            // Rooms
            this.mExcelView.setColFormat(this.mCol, "0");
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Center);
            this.mExcelView.setColWidth(this.mCol++, 6);

            // Accomm totals
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColWidth(this.mCol++, 12); // in the total

            // Levy Totals
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColWidth(this.mCol++, 12); // in the total

            // Charges
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColWidth(this.mCol++, 12); // in the total

            // Total Charges
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColWidth(this.mCol++, 12); // in the total

            // Total Expenses
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColWidth(this.mCol++, 12); // in the total
        }
    }
}
