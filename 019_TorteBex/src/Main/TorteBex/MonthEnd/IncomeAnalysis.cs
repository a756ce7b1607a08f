/*
 * Builds the month-end income analysis spreadsheet and returns it as a ReportModel.
 * IncomeAnalysisReport looks up the month-end date and writes a header row. It then calls
 * getIncomeAnalysis for sales, levies and expenses, passing one shared list so each folio's
 * amounts merge into a single row, and calls it once more with a fresh list for reversals. Rows go
 * into the sheet held in mExcelView, with mRow tracking the current row; getRowSum reads the
 * just-written row back from that sheet to work out GP, so it must run after that row's cells are
 * set. A final row of SUM formulas totals the amount columns.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Month_End
{
    /// <summary>
    /// Report state lives in instance fields that each IncomeAnalysisReport call resets, so one
    /// instance must not build two reports at the same time.
    /// </summary>
    public class IncomeAnalysis
    {        
        /// <summary>
        /// Workbook wrapper for the report being built; it is replaced at the start of each
        /// IncomeAnalysisReport call and read back by getRowSum.
        /// </summary>
        ClosedXML mExcelView;
        private int mCol;
        /// <summary>
        /// Last sheet row written; row 1 is the column header, and each later row is reached by
        /// incrementing this before writing.
        /// </summary>
        private int mRow;


        /// <summary>
        /// Produces the report for one month-end ID; errors from the date lookup or the data load
        /// surface as the wrapped exceptions thrown by those helpers.
        /// </summary>
        public async Task<ReportModel> IncomeAnalysisReport(int pMonthEndID)
        {
            List<string> description = new List<string>();
            DateTime monthEndDate = await getMonthEndDate(pMonthEndID);
            // The date part renders as the full month name followed by a four-digit year.
            string header = "Income Analysis for Month-end (" + pMonthEndID.ToString() + " - " + monthEndDate.ToString("MMMM yyyy") + ")";
            description.Add("This report performs an analysis on all the income received from a user specific Month-end according to each folio number.");
            description.Add("Cancelled reservations are included in the report as well as adjustments of transactions that were recorded on the previous Month-end as well as a total Gross Profit income calculation for the month.");

            mExcelView = new ClosedXML("Income Analysis");

            mCol = 1;
            mRow = 1;

            // Supplies the WHERE clauses that getIncomeAnalysis appends to pick the sales, levies,
            // expenses and reversals transactions for this month-end.
            BelraBex.SdlPastelExport mExport = new BelraBex.SdlPastelExport(pMonthEndID, monthEndDate, false);

            mExcelView.setColWidth(1, 8);
            mExcelView.setColWidth(2, 10);
            mExcelView.setColWidth(3, 10);
            mExcelView.setColWidth(4, 22);
            mExcelView.setColWidth(5, 22);
            mExcelView.setColWidth(6, 22);
            mExcelView.setColWidth(7, 12);
            mExcelView.setColWidth(8, 12);
            mExcelView.setColWidth(9, 12);
            mExcelView.setColWidth(10, 12);
            mExcelView.setColWidth(11, 12);

            //Write the column headers
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowHeight(mRow, 25);
            mExcelView.setRowWrapText(mRow);
            mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, 1, "Folio");
            mExcelView.setCellValue(mRow, 2, "Arrival Date");
            mExcelView.setCellValue(mRow, 3, "Departure Date");
            mExcelView.setCellValue(mRow, 4, "Name");
            mExcelView.setCellValue(mRow, 5, "Company");
            mExcelView.setCellValue(mRow, 6, "Description");
            mExcelView.setCellValue(mRow, 7, "Sales (charges)");
            mExcelView.setCellValue(mRow, 8, "Cancellation Fee");
            mExcelView.setCellValue(mRow, 9, "Expenses Applied against revenue");
            mExcelView.setCellValue(mRow, 10, "Levies");
            mExcelView.setCellValue(mRow, 11, "GP");

            // Columns 7 to 11 hold amounts, so the whole column is right-aligned, including the
            // totals row written last.
            mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(10, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(11, XLDrawingHorizontalAlignment.Right);

            reportRow pRow;
            List<reportRow> pRows = new List<reportRow>();
            // The three calls share pRows, so a folio already added by the sales pass gets its
            // levies and expenses added to the same row. Folios first seen in a later pass are
            // appended after all sales rows, so the list is not ordered by folio overall.
            pRows = await getIncomeAnalysis(monthEndDate, false, incomeTypes.Sales, mExport, pRows);
            pRows = await getIncomeAnalysis(monthEndDate, false, incomeTypes.Levies, mExport, pRows);
            pRows = await getIncomeAnalysis(monthEndDate, false, incomeTypes.Expenses, mExport, pRows);
            for (int x = 0; x < pRows.Count; x++)
            {
                pRow = pRows[x];
                mRow++;
                // Casual and debtor rows carry a reservation ID of zero or less, so their folio
                // cell stays blank.
                mExcelView.setCellValue(mRow, 1, (pRow.reservationID > 0 ? pRow.reservationID.ToString() : ""));
                // A date equal to SqlDateTime.MinValue is treated as no date and the cell is left
                // empty.
                if (pRow.arrive != SqlDateTime.MinValue.Value)
                {
                    mExcelView.setCellValue(mRow, 2, pRow.arrive);
                }
                if (pRow.depart != SqlDateTime.MinValue.Value)
                {
                    mExcelView.setCellValue(mRow, 3, pRow.depart);
                }
                if (pRow.guest != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 4, pRow.guest);
                }
                if (pRow.account != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 5, pRow.account);
                }
                if (pRow.description != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 6, pRow.description);
                }
                // Zero amounts are left blank. Blank cells are not used cells, so getRowSum skips
                // them.
                if (pRow.sales != 0)
                {
                    mExcelView.setCellValue(mRow, 7, pRow.sales);
                }
                if (pRow.canFee != 0)
                {
                    mExcelView.setCellValue(mRow, 8, pRow.canFee);
                }
                if (pRow.expenses != 0)
                {
                    mExcelView.setCellValue(mRow, 9, pRow.expenses);
                }
                if (pRow.levies != 0)
                {
                    mExcelView.setCellValue(mRow, 10, pRow.levies);
                }
                // GP is read back from the cells just written. For example, 1000 in column 7,
                // nothing in column 8, -200 in column 9 and 50 in column 10 gives 850.
                mExcelView.setCellValue(mRow, 11, getRowSum(mRow, 7, 10));
                // Formats are set on every row, even where the cell was left empty.
                mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 3, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 7, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 8, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 9, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 10, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
            }

            // Leaves one blank row, then writes a bold heading row in column 1 for the reversals
            // section.
            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Adjustments of transactions recorded on previous Month-end plus reversals recorded after this Month-end");
            // A fresh list keeps reversals apart from the folio rows. getIncomeAnalysis never
            // merges reversals, so each transaction becomes its own line.
            pRows = new List<reportRow>();
            pRows = await getIncomeAnalysis(monthEndDate, false, incomeTypes.Reversals, mExport, pRows);
            for (int x = 0; x < pRows.Count; x++)
            {
                pRow = pRows[x];
                mRow++;
                mExcelView.setCellValue(mRow, 1, (pRow.reservationID > 0 ? pRow.reservationID.ToString() : ""));
                if (pRow.arrive != SqlDateTime.MinValue.Value)
                {
                    mExcelView.setCellValue(mRow, 2, pRow.arrive);
                }
                if (pRow.depart != SqlDateTime.MinValue.Value)
                {
                    mExcelView.setCellValue(mRow, 3, pRow.depart);
                }
                if (pRow.guest != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 4, pRow.guest);
                }
                if (pRow.account != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 5, pRow.account);
                }
                if (pRow.description != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 6, pRow.description);
                }
                // A reversal amount is written only to the GP column, so it adds to the GP total
                // but not to columns 7 to 10.
                if (pRow.GP != 0)
                {
                    mExcelView.setCellValue(mRow, 11, pRow.GP);
                }
                mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 3, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
            }

            // Leaves a blank row, then writes the totals row.
            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "GP Income for the month");
            // Each SUM runs from row 2 to the row above the totals. With three folio rows (2 to
            // 4), blank row 5, heading row 6, two reversals (7 to 8) and blank row 9, the totals
            // land on row 10 and sum rows 2 to 9. The heading text sits only in column 1, so it
            // never enters these sums.
            mExcelView.setCellSumFormula1(mRow, 7, "=Sum(" + mExcelView.getCellName(2, 7) + ":" + mExcelView.getCellName(mRow - 1, 7) + ")");
            mExcelView.setCellSumFormula1(mRow, 8, "=Sum(" + mExcelView.getCellName(2, 8) + ":" + mExcelView.getCellName(mRow - 1, 8) + ")");
            mExcelView.setCellSumFormula1(mRow, 9, "=Sum(" + mExcelView.getCellName(2, 9) + ":" + mExcelView.getCellName(mRow - 1, 9) + ")");
            mExcelView.setCellSumFormula1(mRow, 10, "=Sum(" + mExcelView.getCellName(2, 10) + ":" + mExcelView.getCellName(mRow - 1, 10) + ")");
            mExcelView.setCellSumFormula1(mRow, 11, "=Sum(" + mExcelView.getCellName(2, 11) + ":" + mExcelView.getCellName(mRow - 1, 11) + ")");
            mExcelView.setCellFormat(mRow, 7, mExcelView.getCurrencyFormat());
            mExcelView.setCellFormat(mRow, 8, mExcelView.getCurrencyFormat());
            mExcelView.setCellFormat(mRow, 9, mExcelView.getCurrencyFormat());
            mExcelView.setCellFormat(mRow, 10, mExcelView.getCurrencyFormat());
            mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());

            mExcelView.setPageOrientation(true);

            // The month-end date is passed as both the start and the end of the report period.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, monthEndDate, monthEndDate);
        }

        /// <summary>
        /// Reads the date stored for the given month-end ID.
        /// </summary>
        async Task<DateTime> getMonthEndDate(int pMonthEndID)
        {
            // If the query returns no rows, the current date is returned instead.
            DateTime retVal = Methods.GetCurrentDate();
            try
            {
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT MonthEndDate FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), "")).Rows)
                {
                    // If several rows come back, the last one read wins.
                    retVal = BelraBex.DBUtils.SQLObjectGetDateTime(dr[0]);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad conversion, is rethrown with the original as the
                // inner exception.
                throw new Exception("Could not get Month-end Date", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Adds up the numeric cells of one row between two columns, inclusive, on the first
        /// worksheet of mExcelView.
        /// </summary>
        double getRowSum(int pRow, int pFirstCol, int pLastCol)
        {
            double retVal = 0;
            // CellsUsed skips empty cells, and the DataType check ignores text, so only written
            // numbers are added.
            foreach (IXLCell sourceCell in mExcelView.WorkBook.Worksheet(1).Range(pRow, pFirstCol, pRow, pLastCol).CellsUsed())
            {
                if (sourceCell.DataType == XLDataType.Number)
                {
                    retVal = retVal + sourceCell.GetDouble();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Loads one income type and merges it into pRows. For every type except reversals, amounts
        /// are folded into an existing row with the same folio, or with the same reservation and
        /// account, and the same list is returned.
        /// </summary>
        async Task<List<reportRow>> getIncomeAnalysis(DateTime pMonthEndDate, Boolean pCanFees, incomeTypes pType, BelraBex.SdlPastelExport pExport, List<reportRow> pRows)
        {
            int prodID = -1;
            String desc = "";
            Boolean existingRow = false;
            reportRow findRow = new reportRow();
            String sql = "";
            // Reversals are read one transaction at a time with the sign flipped; the other types
            // are summed per group.
            if (pType == incomeTypes.Reversals)
            {
                sql = "SELECT (Amount * - 1)";
            }
            else
            {
                sql = "SELECT SUM(Amount)";
            }
            // Result columns by position: 0 amount, 1 reservation, 2 account, 3 arrival, 4
            // departure, 5 guest last name, 6 account name. Column 7 is added below for sales and
            // reversals only.
            sql = sql + ",ReservationID,AccountID,(SELECT TOP 1 DateArrival FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID),(SELECT TOP 1 DateDepart FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID),(SELECT TOP 1 Lastname FROM " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE Contactid=(SELECT Contactid FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID)),(SELECT TOP 1 Name FROM " + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=SdTransactions.AccountID)";
            // Product is needed for sales so that cancellation fees can be split into their own
            // column.
            if (pType == incomeTypes.Sales)
            {
                sql += ",ProductID";
            }
            // Comments become the description line for each reversal.
            if (pType == incomeTypes.Reversals)
            {
                sql += ",Comments";
            }

            if (pType == incomeTypes.Sales)
            {
                sql = sql + " FROM SdTransactions WITH (NOLOCK)" + pExport.GetChargesSQLWhere();
            }
            else if (pType == incomeTypes.Levies)
            {
                sql = sql + " FROM SdTransactions WITH (NOLOCK)" + pExport.GetLeviesSQLWhere();
            }
            else if (pType == incomeTypes.Expenses)
            {
                // Expense type 24 is left out of the expenses pass.
                sql = sql + " FROM SdTransactions WITH (NOLOCK)" + pExport.GetExpensesSQLWhere() + " AND ExpenseTypeID<>" + 24.ToString();
            }
            else if (pType == incomeTypes.Reversals)
            {
                // Reversals keep only transactions that have neither a payment type nor an expense
                // type, or that have an expense type other than 6.
                sql = sql + " FROM SdTransactions WITH (NOLOCK)" + pExport.GetReversalsSQLWhere() + " AND ((PaymentTypeID IS NULL AND ExpenseTypeID IS NULL) OR (ExpenseTypeID IS NOT NULL AND ExpenseTypeID<>" + 6.ToString() + "))";
            }
            // Grouping matches the summed columns. Sales also group by product, so one folio can
            // yield several result rows, and these merge into one sheet row.
            if (pType != incomeTypes.Reversals)
            {
                sql += " GROUP BY ReservationID,AccountID";
                if (pType == incomeTypes.Sales)
                {
                    sql += ", ProductID";
                }
            }
            sql += " ORDER BY ReservationID";
            try
            {
                // A null list is replaced, so the caller always gets a list back.
                if (pRows == null)
                {
                    pRows = new List<reportRow>();
                }
                List<DBParam> pParams = new List<DBParam>();
                DBParam pParam = new DBParam();
                // The month-end date is bound under this name, which the query text can reference.
                pParam.Name = "@DateChanged";
                pParam.DBType = DbType.DateTime;
                pParam.Value = pMonthEndDate;
                pParams.Add(pParam);
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, pParams)).Rows)
                {
                    decimal amount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[0]);
                    // Zero group totals are dropped for the summed types, but every reversal row
                    // is kept, even at zero.
                    if (pType == incomeTypes.Reversals || amount != 0)
                    {
                        int reservationID = BelraBex.DBUtils.SQLObjectGetId(dr[1]);
                        int accountID = BelraBex.DBUtils.SQLObjectGetId(dr[2]);
                        DateTime arrive = BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]);
                        DateTime depart = BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]);
                        String guest = BelraBex.DBUtils.SQLObjectGetString(dr[5]);
                        String account = BelraBex.DBUtils.SQLObjectGetString(dr[6]);

                        // With no reservation and no account, the row is labelled as casual sales.
                        // With only an account, the guest column is labelled as a debtor and the
                        // account name is kept.
                        if (reservationID <= 0 && accountID <= 0)
                        {
                            guest = "Casual Sales";
                            account = "Casual Sales";
                        }
                        else if (reservationID <= 0 && accountID > 0)
                        {
                            guest = "Debtor";
                        }

                        if (pType == incomeTypes.Sales)
                        {
                            prodID = BelraBex.DBUtils.SQLObjectGetId(dr[7]);
                        }
                        if (pType == incomeTypes.Reversals)
                        {
                            desc = BelraBex.DBUtils.SQLObjectGetString(dr[7]);
                        }

                        // Reset on each result row, so a match from an earlier row does not carry
                        // over.
                        existingRow = false;
                        //Check to see if the Folio Number already exists for the record type, then add the amount to that record and increment the counter
                        if (pType != incomeTypes.Reversals)
                        {
                            for (int r = 0; r < pRows.Count; r++)
                            {
                                findRow = pRows[r];
                                // A positive reservation ID matches on reservation alone.
                                // Otherwise both IDs must match, so two casual rows (0, 0) merge,
                                // and debtor rows merge per account.
                                if ((reservationID > 0 && findRow.reservationID == reservationID) || (findRow.reservationID == reservationID && findRow.accountID == accountID))
                                {
                                    existingRow = true;
                                    if (pType == incomeTypes.Sales)
                                    {
                                        // Product 3 is routed to the cancellation fee column; all
                                        // other products count as sales.
                                        if (prodID == 3)
                                        {
                                            findRow.canFee = findRow.canFee + amount;
                                            // The changed copy is stored back at index r.
                                            pRows[r] = findRow;
                                        }
                                        else
                                        {
                                            findRow.sales = findRow.sales + amount;
                                            pRows[r] = findRow;
                                        }
                                    }
                                    else if (pType == incomeTypes.Levies)
                                    {
                                        findRow.levies = findRow.levies + amount;
                                        pRows[r] = findRow;
                                    }
                                    else if (pType == incomeTypes.Expenses)
                                    {
                                        findRow.expenses = findRow.expenses + amount;
                                        pRows[r] = findRow;
                                    }
                                    // Only the first matching row is updated.
                                    break;
                                }
                            }
                        }
                        // Every field is set below, so nothing left over from the last row
                        // examined in findRow reaches the new entry.
                        if (!existingRow)
                        {
                            //Could not find Folio Number so add new one
                            findRow.reservationID = reservationID;
                            findRow.accountID = accountID;
                            findRow.arrive = arrive;
                            findRow.depart = depart;
                            findRow.guest = guest;
                            findRow.account = account;
                            // desc is only assigned for reversals, so rows from the other types
                            // keep an empty description.
                            findRow.description = desc;
                            findRow.sales = 0;
                            findRow.levies = 0;
                            findRow.canFee = 0;
                            findRow.expenses = 0;
                            findRow.GP = 0;

                            if (pType == incomeTypes.Reversals)
                            {
                                findRow.GP = amount;
                                pRows.Add(findRow);
                            }
                            else if (pType == incomeTypes.Sales)
                            {
                                if (prodID == 3)
                                {
                                    findRow.canFee = amount;
                                    pRows.Add(findRow);
                                }
                                else
                                {
                                    findRow.sales = amount;
                                    pRows.Add(findRow);
                                }
                            }
                            else if (pType == incomeTypes.Levies)
                            {
                                findRow.levies = amount;
                                pRows.Add(findRow);
                            }
                            else if (pType == incomeTypes.Expenses)
                            {
                                findRow.expenses = amount;
                                pRows.Add(findRow);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the data", ex);
            }
            // Returns the same list that was passed in, unless it was null, in which case the
            // newly created list is returned.
            return pRows;
        }
    }
}
