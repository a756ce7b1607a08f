/*
 * Builds a spreadsheet report of income for one venue over a chosen date range, summed per
 * product, levy, payment type and expense type, followed by deposit totals and balances of
 * in-house reservations. GetSummarisedByProductReport writes a header row and then calls the
 * section printers in a fixed order. Every section writes at a shared row and column cursor (mRow,
 * mCol) and leaves it below its own output, so each section starts where the previous one ended.
 * The per-key sections run one grouped SQL query each and then walk the cached lists to pick out
 * non-empty rows. The deposit and in-house sections run single-sum queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;



namespace TorteBex.Transactions
{
    /// <summary>
    /// Accumulates one report into mExcelView across its section methods, keeping layout position
    /// and the date range in fields rather than passing them along.
    /// </summary>
    public class SummarisedByProduct
    {
        /// <summary>
        /// Row and column cursor shared by every print method; each section resets mCol to 1 and
        /// leaves mRow below its own output.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        private ClosedXML mExcelView;
        /// <summary>
        /// Exactly one of these three flags selects the date column used when no explicit column is
        /// given; effective date is the default. Within this class only getBankDateTaxAmount
        /// changes them, and it restores them afterwards.
        /// </summary>
        private bool mIsByEffectiveDate = true;
        private bool mIsByCaptureDate;
        private bool mIsByBankDate;
        /// <summary>
        /// Set by GetSummarisedByProductReport and read by getTaxAmountsByKey and the deposit and
        /// in-house sections, so they must be assigned before any section runs.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Creates a fresh sheet, stores the range, writes the header and then prints each section
        /// in order. Each section awaits the one before it, because they all advance the same mRow.
        /// Returns the sheet converted into a ReportModel with a title and a two-line description.
        /// </summary>
        public async Task<ReportModel> GetSummarisedByProductReport(DateTime pStartDate, DateTime pEndDate)
        {
            mExcelView = new ClosedXML("Income per Product Type");

            mStartDate = pStartDate;
            mEndDate = pEndDate;

            List<string> description = new List<string> { "This report generates a list of all departmental income values " +
                " for products between and including the user specified time period.", "The report is summarised by products and includes Levies, Payments, Expenses and Deposits Applied and Received." };

            // Sets font size 8 on columns 1 to 4; printTaxHeader then sets all five report columns
            // to size 8 again.
            int fontSize = 8;
            for (int i = 1; i <= 4; i++)
            {
                mExcelView.setColFontSize(i, fontSize);
            }

            // The header must be written first: it fixes column widths and formats, and it leaves
            // mRow on row 2 for the first data section.
            printTaxHeader();

            await printProducts("");
            await printLevies("");
            await printPaymentTypes("");
            await printExpenses("");
            await printDepositsApplied();
            await printDepositsReceived();
            await printInhouseDebtors();

            // The converter receives the original range arguments, not the end-of-day adjusted
            // values used in the queries.
            return Converter.ConvertFromExcel(mExcelView, "Summarised by Product", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Sums for one group. AmountInc is the raw sum of Amount, Tax is the sum of the five tax
        /// columns, and AmountExcl is derived as AmountInc minus Tax. For example, Amount 115 with
        /// Tax1 15 and the other taxes 0 gives an AmountExcl of 100.
        /// </summary>
        private struct TaxAmountResult
        {
            public int Quantity;
            public decimal AmountExcl;
            public decimal Tax;
            public decimal AmountInc;
        }

        /// <summary>
        /// Returns one set of totals for every matching transaction, filtered by the date column
        /// the flags select, the active venue and pWhereStr. pWhereStr is appended after the venue
        /// filter, so it must start with " AND" or be empty.
        /// </summary>
        private async Task<TaxAmountResult> getTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            TaxAmountResult result = new TaxAmountResult();

            // set the end date to the end of day;
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            try
            {
                // Cancelled transactions are excluded by requiring Cancel_TransactionID to be
                // null. The join to GarletorProducts lets callers filter on product columns in
                // pWhereStr.
                string aQuery = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5),SUM(SdTransactions.Quantity) " +
                    "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID " +
                    " WHERE" +
                    (mIsByEffectiveDate
                        ? " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate"
                        : mIsByCaptureDate
                            ? " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate"
                            : mIsByBankDate
                                ? " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate"
                                : "") +
                    " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID="+GarletorCache.ActiveVenue.VenueID.ToString()+" "+
                    pWhereStr;

                List<DBParam> aParamList = new List<DBParam>();
                DBParam aParam = new DBParam();
                aParam.Name = "@StartDate";
                aParam.DBType = DbType.DateTime;
                // The start bound is truncated to midnight, so the range covers whole days at both
                // ends.
                aParam.Value = pStartDate.Date;
                aParamList.Add(aParam);

                aParam = new DBParam();
                aParam.Name = "@EndDate";
                aParam.DBType = DbType.DateTime;
                aParam.Value = pEndDate;
                aParamList.Add(aParam);

                // An aggregate query without GROUP BY returns a single row, so the loop below
                // fills the result once.
                DataSet aDataSet = await HelperClass.GetDataSet2(aQuery, aParamList);

                DataTable aDataTable = HelperClass.GetDataSetTable(aDataSet);

                foreach (DataRow aRow in aDataTable.Rows)
                {
                    result.AmountInc = DBUtils.SQLObjectGetDecimal(aRow[0]);
                    result.Tax = DBUtils.SQLObjectGetDecimal(aRow[1]);
                    result.Tax += DBUtils.SQLObjectGetDecimal(aRow[2]);
                    result.Tax += DBUtils.SQLObjectGetDecimal(aRow[3]);
                    result.Tax += DBUtils.SQLObjectGetDecimal(aRow[4]);
                    result.Tax += DBUtils.SQLObjectGetDecimal(aRow[5]);
                    result.AmountExcl = result.AmountInc - result.Tax;
                    // A -1 from SQLObjectGetId for the quantity sum is mapped to 0; any other
                    // value is converted directly.
                    result.Quantity = DBUtils.SQLObjectGetId(aRow[6]) == -1 ? 0 : Convert.ToInt32(aRow[6]);
                }
            }
            catch (Exception aException)
            {
                // Rewraps the failure with the same message and keeps the original as the inner
                // exception.
                throw new Exception(aException.Message, aException);
            }

            return result;
        }

        // pKeyExpr is e.g. "SdTransactions.ProductID" - may not be null
        private async Task<Dictionary<int, TaxAmountResult>> getTaxAmountsByKey(string pWhereStr, string pKeyExpr, string pDateColumn)
        {
            Dictionary<int, TaxAmountResult> aResults = new Dictionary<int, TaxAmountResult>();

            try
            {
                string aQuery = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5),SUM(SdTransactions.Quantity),"+pKeyExpr+" " +
                    "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID WHERE" +
                    getDateWhere(pDateColumn)+" AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() + " " +
                    pWhereStr+" AND "+pKeyExpr+" IS NOT NULL GROUP BY "+pKeyExpr;

                List<DBParam> aParamList = new List<DBParam>
                {
                    new DBParam() {Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate.Date},
                    new DBParam() {Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate.Date.AddDays(1).AddSeconds(-1)}
                };

                DataSet aDataSet = await HelperClass.GetDataSet2(aQuery, aParamList);

                DataTable aDataTable = HelperClass.GetDataSetTable(aDataSet);

                // The key is read from column 7, the last column selected. Each group's row is
                // stored under its id, and a repeated id overwrites the earlier entry.
                foreach (DataRow aRow in aDataTable.Rows)
                {
                    TaxAmountResult aResult = new TaxAmountResult();
                    aResult.AmountInc = DBUtils.SQLObjectGetDecimal(aRow[0]);
                    aResult.Tax = DBUtils.SQLObjectGetDecimal(aRow[1]);
                    aResult.Tax += DBUtils.SQLObjectGetDecimal(aRow[2]);
                    aResult.Tax += DBUtils.SQLObjectGetDecimal(aRow[3]);
                    aResult.Tax += DBUtils.SQLObjectGetDecimal(aRow[4]);
                    aResult.Tax += DBUtils.SQLObjectGetDecimal(aRow[5]);
                    aResult.AmountExcl = aResult.AmountInc - aResult.Tax;
                    aResult.Quantity = DBUtils.SQLObjectGetId(aRow[6]) == -1 ? 0 : Convert.ToInt32(aRow[6]);
                    aResults[DBUtils.SQLObjectGetId(aRow[7])] = aResult;
                }
            }
            catch (Exception aException)
            {
                // Logs against the active venue before rethrowing, so a failed section stops the
                // whole report.
                CustomLogger.CreateLog(BelraBex.GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ReportError, "Summarised by Product: could not load the amounts", aException);
                throw new Exception("Summarised by Product: could not load the amounts", aException);
            }

            return aResults;
        }

        // WARN! pDateColumn must exactly match a DateTime field in table SdTransactions and will be used directly!
        private string getDateWhere(string pDateColumn)
        {
            string aDateColumn = pDateColumn;
            if (string.IsNullOrEmpty(aDateColumn)) {
                aDateColumn = (mIsByEffectiveDate ? "DateEffective" : (mIsByCaptureDate ? "DateCreated" : (mIsByBankDate ? "BankDate" : "")));
            }
            if (string.IsNullOrEmpty(aDateColumn)) {
                return "";
            }
            return " SdTransactions."+aDateColumn+" >= @StartDate AND SdTransactions."+aDateColumn+" <= @EndDate";
        }

        /// <summary>
        /// Looks up the totals for one key. A key with no transactions gets a zeroed result, and
        /// because its Quantity and AmountInc are 0 the print loops skip it.
        /// </summary>
        private static TaxAmountResult getTaxAmountForKey(Dictionary<int, TaxAmountResult> pResults, int pKey)
        {
            TaxAmountResult aResult;
            if (!pResults.TryGetValue(pKey, out aResult)) {
                return new TaxAmountResult();
            }
            return aResult;
        }

        /// <summary>
        /// Writes one row for each cached product with a positive summed quantity, then a bold
        /// total row. The total row is written even when no product qualifies, and shows zeros
        /// then. The date column follows the flags because null is passed as pDateColumn.
        /// </summary>
        private async Task printProducts(string pWhereStr)
        {
            // The section is printed only when the product type cache is loaded, while the rows
            // come from the product cache.
            if (GarletorCache.ProductTypes != null)
            {
                Dictionary<int, TaxAmountResult> aResults = await getTaxAmountsByKey(pWhereStr, "SdTransactions.ProductID", null);

                mCol = 1;

                int aProdTotalQuantity = 0;
                decimal aProdTotalAmountExcl = 0;
                decimal aProdTotalTax = 0;
                decimal aProdTotalAmountInc = 0;

                foreach (SdhProductModel aProduct in GarletorCache.Products)
                {
                    TaxAmountResult aResult = getTaxAmountForKey(aResults, aProduct.ProductID);
                    // Only a quantity above zero prints a row here; a product whose quantities net
                    // to zero or below is left out, together with its amounts.
                    if (aResult.Quantity > 0)
                    {
                        //get the name of the Room for all Accommodation Product Types. 
                        if (SdhProduct.IsAccommodation(aProduct.ProductID))
                        {
                            mExcelView.setCellValue(mRow, mCol++, aProduct.Name + " - " + aProduct.Description);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++, aProduct.Name);
                        }

                        // Each cell's alignment is set at the current column before the value is
                        // written and the column advances. The five cells follow the header order:
                        // name, Qty, Excluding Tax, Tax, Amount.
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, aResult.Quantity);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.AmountExcl);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.Tax);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.AmountInc);

                        aProdTotalAmountExcl += aResult.AmountExcl;
                        aProdTotalTax += aResult.Tax;
                        aProdTotalAmountInc += aResult.AmountInc;
                        aProdTotalQuantity += aResult.Quantity;

                        // Resets to column 1 and moves down, ready for the next product row.
                        mCol = 1;
                        mRow++;
                    }
                }

                mExcelView.setRowFontBold(mRow);

                mExcelView.setCellValue(mRow, mCol++, "Total of Products");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, aProdTotalQuantity);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aProdTotalAmountExcl);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aProdTotalTax);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aProdTotalAmountInc);

                // Advances two rows so that one blank row separates this section from the next.
                mRow++;
                mRow++;
            }
        }


        /// <summary>
        /// Same layout as the product section, keyed by LevyID. A levy prints when its quantity is
        /// non-zero, so negative quantities are shown here, unlike products.
        /// </summary>
        private async Task printLevies(string pWhereStr)
        {
            if (GarletorCache.Levies != null)
            {
                Dictionary<int, TaxAmountResult> aResults = await getTaxAmountsByKey(pWhereStr, "SdTransactions.LevyID", null);

                mCol = 1;

                int aLevyTotalQuantity = 0;
                decimal aLevyTotalAmountExcl = 0;
                decimal aLevyTotalTax = 0;
                decimal aLevyTotalAmountInc = 0;

                // Iterates the levy cache in its own order, and only levies present in that cache
                // can appear in the report.
                foreach (LevyInfo aLevy in GarletorCache.Levies)
                {
                    TaxAmountResult aResult = getTaxAmountForKey(aResults, aLevy.mLevyID);

                    if (aResult.Quantity != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, aLevy.mName);
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, aResult.Quantity);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.AmountExcl);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.Tax);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.AmountInc);

                        aLevyTotalAmountExcl += aResult.AmountExcl;
                        aLevyTotalTax += aResult.Tax;
                        aLevyTotalAmountInc += aResult.AmountInc;
                        aLevyTotalQuantity += aResult.Quantity;

                        mCol = 1;
                        mRow++;
                    }
                }

                mExcelView.setRowFontBold(mRow);

                mExcelView.setCellValue(mRow, mCol++, "Total Levies");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, aLevyTotalQuantity);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aLevyTotalAmountExcl);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aLevyTotalTax);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aLevyTotalAmountInc);

                mRow++;
                mRow++;
            }
        }

        /// <summary>
        /// The default payments section filters by BankDate rather than by the selected date mode.
        /// </summary>
        private async Task printPaymentTypes(string pWhereStr)
        {
            await printPaymentTypes(pWhereStr, false);
        }

        /// <summary>
        /// Payment totals keyed by PaymentTypeID. With pUseSelectedDate true, null is passed and
        /// the flags pick the column; otherwise BankDate is used. A row prints for any non-zero
        /// quantity.
        /// </summary>
        private async Task printPaymentTypes(string pWhereStr, bool pUseSelectedDate)
        {
            if (GarletorCache.PaymentTypes != null)
            {
                Dictionary<int, TaxAmountResult> aResults = await getTaxAmountsByKey(pWhereStr, "SdTransactions.PaymentTypeID", (pUseSelectedDate ? null : "BankDate"));

                mCol = 1;

                int aPaytTotalQuantity = 0;
                decimal aPaytTotalAmountExcl = 0;
                decimal aPaytTotalTax = 0;
                decimal aPaytTotalAmountInc = 0;

                foreach (SdlPaymentTypeModel aPaymentType in GarletorCache.PaymentTypes)
                {
                    TaxAmountResult aResult = getTaxAmountForKey(aResults, aPaymentType.PaymentTypeID);

                    if (aResult.Quantity != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, aPaymentType.Name);
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, aResult.Quantity);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.AmountExcl);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.Tax);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.AmountInc);

                        aPaytTotalAmountExcl += aResult.AmountExcl;
                        aPaytTotalTax += aResult.Tax;
                        aPaytTotalAmountInc += aResult.AmountInc;
                        aPaytTotalQuantity += aResult.Quantity;

                        mCol = 1;
                        mRow++;
                    }
                }

                mExcelView.setRowFontBold(mRow);

                mExcelView.setCellValue(mRow, mCol++, "Total Payments");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, aPaytTotalQuantity);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aPaytTotalAmountExcl);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aPaytTotalTax);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aPaytTotalAmountInc);

                mRow++;
                mRow++;
            }
        }

        /// <summary>
        /// Runs getTaxAmount with bank-date filtering without changing the report's date mode. It
        /// saves the three flags, forces bank date, runs the query and then restores them. The
        /// order matters, because getTaxAmount reads the flags to build its query.
        /// </summary>
        private async Task<TaxAmountResult> getBankDateTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            bool isByEffectiveDate = mIsByEffectiveDate;
            bool isByCaptureDate = mIsByCaptureDate;
            bool isByBankDate = mIsByBankDate;

            mIsByEffectiveDate = false;
            mIsByCaptureDate = false;
            mIsByBankDate = true;
            TaxAmountResult aResult = await getTaxAmount(pStartDate, pEndDate, pWhereStr);
            mIsByEffectiveDate = isByEffectiveDate;
            mIsByCaptureDate = isByCaptureDate;
            mIsByBankDate = isByBankDate;

            return aResult;
        }

        /// <summary>
        /// The default expenses section always filters by DateEffective.
        /// </summary>
        private async Task printExpenses(string pWhereStr)
        {
            await printExpenses(pWhereStr, false);
        }

        /// <summary>
        /// Expense totals keyed by ExpenseTypeID. Unlike the other sections, a row prints when the
        /// summed amount including tax is non-zero, so a type with quantity 0 but a non-zero amount
        /// still appears.
        /// </summary>
        private async Task printExpenses(string pWhereStr, bool pUseSelectedDate)
        {
            if (GarletorCache.ExpenseTypes != null)
            {
                Dictionary<int, TaxAmountResult> aResults = await getTaxAmountsByKey(pWhereStr, "SdTransactions.ExpenseTypeID", (pUseSelectedDate ? null : "DateEffective"));

                mCol = 1;

                int aExptTotalQuantity = 0;
                decimal aExptTotalAmountExcl = 0;
                decimal aExptTotalTax = 0;
                decimal aExptTotalAmountInc = 0;

                foreach (SdlExpenseTypeModel aExpenseType in GarletorCache.ExpenseTypes)
                {
                    TaxAmountResult aResult = getTaxAmountForKey(aResults, aExpenseType.ExpenseTypeID);

                    if (aResult.AmountInc != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, aExpenseType.Name);
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, aResult.Quantity);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.AmountExcl);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.Tax);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, aResult.AmountInc);

                        aExptTotalAmountExcl += aResult.AmountExcl;
                        aExptTotalTax += aResult.Tax;
                        aExptTotalAmountInc += aResult.AmountInc;
                        aExptTotalQuantity += aResult.Quantity;

                        mCol = 1;
                        mRow++;
                    }
                }

                mExcelView.setRowFontBold(mRow);

                mExcelView.setCellValue(mRow, mCol++, "Total Expenses ");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, aExptTotalQuantity);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aExptTotalAmountExcl);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aExptTotalTax);

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, aExptTotalAmountInc);

                mRow++;
                mRow++;
            }
        }

        /// <summary>
        /// Single bold row of totals for deposit transactions, selected by the filter from
        /// GetIsDepositString and dated by the current date mode, which is effective date unless
        /// the flags are changed. The filter is prefixed with " AND" to fit after the venue
        /// condition.
        /// </summary>
        private async Task printDepositsApplied()
        {
            string aPaymentTypeIsDeposit = " AND " + SdhTransaction.GetIsDepositString("SdTransactions");
            mCol = 1;
            TaxAmountResult aResult = await getTaxAmount(mStartDate, mEndDate, aPaymentTypeIsDeposit);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Deposits Applied");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, aResult.Quantity);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, aResult.AmountExcl);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, aResult.Tax);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, aResult.AmountInc);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// Same deposit filter as Deposits Applied, but dated by BankDate through
        /// getBankDateTaxAmount. The two rows can therefore differ for the same transactions.
        /// </summary>
        private async Task printDepositsReceived()
        {
            string aPaymentTypeIsDeposit = " AND " + SdhTransaction.GetIsDepositString("SdTransactions");
            mCol = 1;
            TaxAmountResult aResult = await getBankDateTaxAmount(mStartDate, mEndDate, aPaymentTypeIsDeposit);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Deposits Received");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, aResult.Quantity);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, aResult.AmountExcl);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, aResult.Tax);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, aResult.AmountInc);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// Writes the column header row at the current mRow and fixes the widths of all five
        /// columns: 25 for names, 14 for Qty, 16 for each money column. Qty uses the whole-number
        /// format "0" and the money columns use the view's currency format. It leaves mRow one row
        /// lower and mCol at 1.
        /// </summary>
        private void printTaxHeader()
        {
            for (int i = 1; i <= 5; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }

            // Registers this row as the header range of the sheet.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            // Column 1 gets alignment and width but no header text.
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 25);
            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Qty");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Excluding Tax");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            // The last header cell is written without advancing mCol, because mCol is reset to 1
            // just below.
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Summed Amount per transaction kind for in-house reservations; each field comes from a
        /// separate query in getInhouseDebtors.
        /// </summary>
        private struct InhouseDebtorsResult
        {
            public decimal Charges;
            public decimal Levies;
            public decimal Payments;
            public decimal Expenses;
        }

        /// <summary>
        /// Prints a titled block of four labelled amounts and a bold Variance row. Labels go in
        /// column 1 and values in column 2.
        /// </summary>
        private async Task printInhouseDebtors()
        {
            InhouseDebtorsResult aResult = await getInhouseDebtors(mEndDate);

            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            // Columns 1 and 2 of the title row are merged, so the long title is not cut off by the
            // narrower Qty column.
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Bottom);

            // The title is written and mRow advances in the same call. "/" in a custom .NET date
            // format is the culture's date separator, so the printed separator can vary.
            mExcelView.setCellValue(mRow++, mCol, "Inhouse Reservations up to and including " + mEndDate.ToString("dd/MM/yyyy"));

            mExcelView.setCellValue(mRow, mCol++, "Charges");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            // Writes the value, then moves to the next row and back to column 1 in the same call,
            // ready for the next label.
            mExcelView.setCellValue(mRow++, mCol--, aResult.Charges);

            mExcelView.setCellValue(mRow, mCol++, "Levies");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol--, aResult.Levies);

            mExcelView.setCellValue(mRow, mCol++, "Payments");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol--, aResult.Payments);

            mExcelView.setCellValue(mRow, mCol++, "Expenses");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol--, aResult.Expenses);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Variance");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            // Variance is the plain sum of the four fields. For example, 500 + 20 + (-450) + 0
            // gives 70.
            mExcelView.setCellValue(mRow++, mCol--, aResult.Charges + aResult.Levies + aResult.Payments + aResult.Expenses);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// Runs four sequential queries that differ only in which key column must be non-null,
        /// separating charges, levies, payments and expenses.
        /// </summary>
        private async Task<InhouseDebtorsResult> getInhouseDebtors(DateTime pDate)
        {
            InhouseDebtorsResult aResult = new InhouseDebtorsResult();

            decimal aDebtors = await getInhouseDebtorDetails(pDate, " SdTransactions.ProductID IS NOT NULL ");
            aResult.Charges = aDebtors;

            aDebtors = await getInhouseDebtorDetails(pDate, " SdTransactions.LevyID IS NOT NULL ");
            aResult.Levies = aDebtors;

            aDebtors = await getInhouseDebtorDetails(pDate, " SdTransactions.PaymentTypeID IS NOT NULL ");
            aResult.Payments = aDebtors;

            aDebtors = await getInhouseDebtorDetails(pDate, " SdTransactions.ExpenseTypeID IS NOT NULL ");
            aResult.Expenses = aDebtors;

            return aResult;
        }

        /// <summary>
        /// Returns the sum of Amount for uncancelled transactions of the active venue that belong
        /// to active in-house reservations of accommodation products. There is no start bound, so
        /// the sum covers all history up to pDate. pWhereStr is placed directly after WHERE, so
        /// unlike the other query helpers it must not start with AND.
        /// </summary>
        private async Task<decimal> getInhouseDebtorDetails(DateTime pDate, string pWhereStr)
        {
            decimal aDecAmount = 0;

            try
            {
                // The subquery keeps only reservations that are active and have the in-house
                // status and an accommodation product. The right outer join combined with the
                // ProductID IS NOT NULL test drops product types that have no products.
                string aQuery = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE " + pWhereStr + " AND SdTransactions.DateEffective <= @DateEffective" +
             " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID="+GarletorCache.ActiveVenue.VenueID.ToString()+" "+
              "AND SdTransactions.ReservationID IN " +
                 " (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE  IsActive = " + DatabaseHandler.SQLBoolean(true) +
                 "     AND ReservationStatusID = " + (int)ReservationStatusConsts.InHouse + "     AND ProductID IN (SELECT ProductID FROM GarletorProducts                        WITH (NOLOCK) RIGHT OUTER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID                        WHERE GarletorProductTypes.ProductTypeType = " + (int)ProductTypeTypes.Accommodation +
                 "                       AND GarletorProducts.ProductID IS NOT NULL))";

                DBParam aParam;
                List<DBParam> aParamList = new List<DBParam>();
                aParam = new DBParam();
                aParam.Name = "@DateEffective";
                aParam.DBType = DbType.DateTime;
                // The bound is pDate truncated to midnight and compared with <=. Unlike the range
                // queries, it is not stretched to the end of the day.
                aParam.Value = pDate.Date;
                aParamList.Add(aParam);

                DataSet aDataSet = await HelperClass.GetDataSet2(aQuery, aParamList);

                DataTable aDataTable = HelperClass.GetDataSetTable(aDataSet);

                // A single aggregate row is returned, so aDecAmount is set once; it stays 0 if the
                // table has no rows.
                foreach (DataRow aRow in aDataTable.Rows)
                {
                    aDecAmount = DBUtils.SQLObjectGetDecimal(aRow[0]);
                }
            }
            catch (Exception aException)
            {
                throw new Exception(aException.Message, aException);
            }
            return aDecAmount;
        }
    }
}
