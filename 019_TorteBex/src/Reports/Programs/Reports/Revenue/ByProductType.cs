/*
 * Builds an Excel revenue report for one date that compares five periods: that day, the same day
 * last year, month to date, financial year to date and the previous financial year to date. The
 * rows are grouped into sections for room types, sales product types, levies, payments and
 * expenses. ByProductTypeReport resets the sheet cursor and date, then Revenue works out the
 * period bounds and loads the venue's non-cancelled transactions for the widest range once into
 * mCache. For each section it groups those rows by one key with buildTotals and prints one row per
 * listed type. printRevenueValues adds into five running totals that printRevenueTotals writes and
 * then zeroes, so each section must run header, rows, totals in that order.
 */
#region using statements

using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using ClosedXML.Excel;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;

using TorteBex.ReportConverter;

#endregion

namespace TorteBex.Revenue
{
   public class ByProductType
   {
       #region Constructors

       public ByProductType()
      {
      }

      #endregion Constructors

      #region Methods
      /// <summary>
      /// Entry point, and it must run before anything else here because it creates mExcelView, puts
      /// the cursor at row 1 and column 1, and sets mStartDate. The time of day is dropped, so the
      /// day periods start at midnight. pStartDate is passed to the converter as both the start and
      /// the end of the report range.
      /// </summary>
      public async Task<ReportModel> ByProductTypeReport(DateTime pStartDate)
      {
         string _Header;

         List<string> _Description = new List<string>();

         _Header = "Revenue by Categories";
         _Description.Add("Revenue by Categories");
         _Description.Add("This report generates a list of all revenue received from products, levies, payments and expenses and gives a comparison of todays date, last month today and last year today.");
         _Description.Add("Items are grouped by product types.");

         mExcelView = new ClosedXML(_Header);
         mCol = 1;
         mRow = 1;
         mStartDate = pStartDate.Date;

         await Revenue();

         return Converter.ConvertFromExcel(mExcelView, _Header, _Description, pStartDate, pStartDate);
      }

      //-------------------------------------------------------------------------------------------
      private async Task Revenue()
      {
         DateTime lFinYearStart;
         // Finds the last day of the financial year that contains mStartDate, using YearEnd as a
         // month number from 1 to 12. Example: YearEnd 2 and 15 Jan 2024 gives 1 Feb 2024, then 1
         // Mar, then 29 Feb 2024. YearEnd 2 and 15 Mar 2024 takes the else branch and gives 28 Feb
         // 2025.
         if (mActiveVenue.YearEnd >= mStartDate.Month)
         {
            lFinYearStart = new DateTime(mStartDate.Year, mActiveVenue.YearEnd, 1);
            lFinYearStart = lFinYearStart.AddMonths(1);
            lFinYearStart = lFinYearStart.AddDays(-1);
         }
         else
         {
            lFinYearStart = new DateTime(mStartDate.Year + 1, mActiveVenue.YearEnd, 1);
            lFinYearStart = lFinYearStart.AddMonths(1);
            lFinYearStart = lFinYearStart.AddDays(-1);
         }

         // 0: current day
         // 1: LY current day
         // 2: current MTD
         // 3: current YTD
         // 4: LY YTD
         DateTime cCurrentDayStart = mStartDate;
         // Every range is inclusive at both ends, and each day ends one second before the next
         // midnight.
         DateTime cCurrentDayEnd = mStartDate.Date.AddDays(1).AddSeconds(-1);
         // AddYears keeps the calendar day where it can, so 29 Feb 2024 becomes 28 Feb 2023.
         DateTime cLYDayStart = mStartDate.AddYears(-1);
         DateTime cLYDayEnd = mStartDate.AddYears(-1).Date.AddDays(1).AddSeconds(-1);
         DateTime cCurrentMTDStart = new DateTime(mStartDate.Year, mStartDate.Month, 1);
         DateTime cCurrentMTDEnd = mStartDate.Date.AddDays(1).AddSeconds(-1);
         // The day after the year end, one year back, is the first day of the current financial
         // year. For a year end of 28 Feb 2025 this is 1 Mar 2024.
         DateTime cCurrentYTDStart = lFinYearStart.AddDays(1).AddYears(-1);
         DateTime cCurrentYTDEnd = mStartDate.Date.AddDays(1).AddSeconds(-1);
         // Goes two years back to the first day of the previous financial year, for example 1 Mar
         // 2023. This is the earliest date any period needs.
         DateTime cLYYTDStart = lFinYearStart.AddDays(1).AddYears(-2);
         DateTime cLYYTDEnd = mStartDate.AddYears(-1).Date.AddDays(1).AddSeconds(-1);
         // The index order matches the list above. buildTotals, getTotalsForKey and the five
         // arguments of printRevenueValues all rely on it, and both arrays must hold periodCount
         // entries.
         DateTime[] periodStarts = new DateTime[]
         {
            cCurrentDayStart, cLYDayStart,   cCurrentMTDStart, cCurrentYTDStart, cLYYTDStart
         };
         DateTime[] periodEnds = new DateTime[]
         {
            cCurrentDayEnd,   cLYDayEnd,     cCurrentMTDEnd,   cCurrentYTDEnd,   cLYYTDEnd
         };

         // One query covers every period. It runs from the earliest start (LY YTD) to the latest
         // end (current YTD), and each section below only filters this list in memory.
         mCache = await loadCache(cLYYTDStart, cCurrentYTDEnd);

         #region rooms

         // Rooms use the ProductTypeID column, which the query sets to -1 when the transaction has
         // a CategoryID or its product type is not accommodation or conference.
         if (GarletorCache.ProductTypes != null)
         {
            printRevenueHeader("Room Types - By Effective Date");

            Dictionary<int, TaxAmountStruct[]> productTypeTotals = buildTotals(
               r => r.ProductTypeID,
               false,
               periodStarts,
               periodEnds);

            foreach (SdhProductTypeModel rProductType in GarletorCache.ProductTypes)
            {
               // Only active types of accommodation or conference kind get a row. Totals held
               // under other keys are built but not printed.
               if (!rProductType.IsActive) { continue; }
               if (!isAccomOrConf(rProductType)) { continue; }

               // A type with no transactions in any period still gets a row of zeros.
               TaxAmountStruct[] dTotals = getTotalsForKey(productTypeTotals, rProductType.ProductTypeID);
               printRevenueValues(rProductType.Name, rProductType.Description,
                  dTotals[0], dTotals[1], dTotals[2], dTotals[3], dTotals[4]);
            }
            printRevenueTotals();
         }

         #endregion

         #region products

         if (GarletorCache.SalesProductTypes != null)
         {
            printRevenueHeader("Product Types - By Effective Date");

            Dictionary<int, TaxAmountStruct[]> salesTypeTotals = buildTotals(
               r => r.SalesProductTypeID,
               false,
               periodStarts,
               periodEnds);

            foreach (SalesProductTypeModel rSalesPrdType in GarletorCache.SalesProductTypes)
            {
               if (!rSalesPrdType.IsActive) { continue; }

               TaxAmountStruct[] dTotals = getTotalsForKey(salesTypeTotals, rSalesPrdType.SalesProductTypeID);
               printRevenueValues(rSalesPrdType.Name, rSalesPrdType.Description,
                  dTotals[0], dTotals[1], dTotals[2], dTotals[3], dTotals[4]);
            }
         }
         // This sits outside the null check, so a totals row is written even when there are no
         // sales product types. In that case it shows zeros, because the previous totals row reset
         // the running sums.
         printRevenueTotals();

         #endregion

         #region levies

         if (GarletorCache.Levies != null)
         {
            printRevenueHeader("Levies - By Effective Date");

            Dictionary<int, TaxAmountStruct[]> levyTotals = buildTotals(
               r => r.LevyID,
               false,
               periodStarts,
               periodEnds);

            foreach (LevyInfo rLevy in GarletorCache.Levies)
            {
               if (!rLevy.mIsActive) { continue; }

               TaxAmountStruct[] dTotals = getTotalsForKey(levyTotals, rLevy.mLevyID);
               printRevenueValues(rLevy.mName, rLevy.mDescription,
                  dTotals[0], dTotals[1], dTotals[2], dTotals[3], dTotals[4]);
            }
            printRevenueTotals();
         }

         #endregion

         #region paymenttypes

         // Payments are bucketed by BankDate, not DateEffective. The query turns a missing bank
         // date into 1 Jan 1900, which lies before every period, so such payments add nothing
         // here.
         if (GarletorCache.PaymentTypes != null)
         {
            printRevenueHeader("Payments - By Bank Date");
            Dictionary<int, TaxAmountStruct[]> paymentTotals = buildTotals(
               r => r.PaymentTypeID,
               true,
               periodStarts,
               periodEnds);

            // Unlike the other sections, every payment type gets a row, active or not.
            foreach (SdlPaymentTypeModel rPaymentType in GarletorCache.PaymentTypes)
            {
               TaxAmountStruct[] dTotals = getTotalsForKey(paymentTotals, rPaymentType.PaymentTypeID);
               printRevenueValues(rPaymentType.Name, rPaymentType.Description,
                  dTotals[0], dTotals[1], dTotals[2], dTotals[3], dTotals[4]);
            }
            printRevenueTotals();
         }

         #endregion

         #region expensetypes

         if (GarletorCache.ExpenseTypes != null)
         {
            printRevenueHeader("Expenses - By Effective Date");

            Dictionary<int, TaxAmountStruct[]> expenseTotals = buildTotals(
               r => r.ExpenseTypeID,
               false,
               periodStarts,
               periodEnds);

            foreach (SdlExpenseTypeModel rExpenseType in GarletorCache.ExpenseTypes)
            {
               // Expense types flagged ShowAsRefund get no row.
               if (rExpenseType.ShowAsRefund) { continue; }

               TaxAmountStruct[] dTotals = getTotalsForKey(expenseTotals, rExpenseType.ExpenseTypeID);
               printRevenueValues(rExpenseType.Name, rExpenseType.Description,
                  dTotals[0], dTotals[1], dTotals[2], dTotals[3], dTotals[4]);
            }
            printRevenueTotals();
         }
         #endregion
      }

      //-------------------------------------------------------------------------------------------
      private async Task<List<TransactionCacheRow>> loadCache(DateTime pStartDate, DateTime pEndDate)
      {
         List<TransactionCacheRow> results = new List<TransactionCacheRow>();

         // Selected columns in order: effective date, bank date, sales type, room type, levy,
         // payment type, expense type, amount, tax and quantity. The sales type is the
         // transaction's CategoryID if set. Otherwise it comes from the product's category links,
         // preferring the link whose SalesProductTypeID equals the product's own ProductTypeID and
         // falling back to the smallest linked one. The tax is the sum of the five tax columns
         // with nulls as zero. Only the enum values are concatenated into the SQL text; dates and
         // venue go in as parameters.
         string sql = @"
SELECT SdTransactions.DateEffective,
       ISNULL(SdTransactions.BankDate, '19000101'),
       ISNULL(SdTransactions.CategoryID, ISNULL(P.SalesProductTypeID, -1)),
       CASE WHEN SdTransactions.CategoryID IS NULL THEN ISNULL(RT.ProductTypeID, -1) ELSE -1 END,
       ISNULL(SdTransactions.LevyID, -1),
       ISNULL(SdTransactions.PaymentTypeID, -1),
       ISNULL(SdTransactions.ExpenseTypeID, -1),
       SdTransactions.Amount,
       ISNULL(SdTransactions.Tax1, 0) +
       ISNULL(SdTransactions.Tax2, 0) +
       ISNULL(SdTransactions.Tax3, 0) +
       ISNULL(SdTransactions.Tax4, 0) +
       ISNULL(SdTransactions.Tax5, 0),
       ISNULL(SdTransactions.Quantity, 0)
FROM SdTransactions WITH (NOLOCK)
LEFT OUTER JOIN GarletorProducts RP WITH (NOLOCK)
ON SdTransactions.ProductID = RP.ProductID
LEFT OUTER JOIN
(
	SELECT SCP.ProductID,
          ISNULL(MAX(CASE WHEN SCP.SalesProductTypeID = SP.ProductTypeID THEN SCP.SalesProductTypeID END), MIN(SCP.SalesProductTypeID)) AS SalesProductTypeID
	FROM SxSalesCategoryProducts SCP WITH (NOLOCK)
	LEFT OUTER JOIN GarletorProducts SP WITH (NOLOCK)
	ON SCP.ProductID = SP.ProductID
	GROUP BY SCP.ProductID
) P
ON SdTransactions.ProductID = P.ProductID
LEFT OUTER JOIN GarletorProductTypes RT WITH (NOLOCK)
ON RP.ProductTypeID = RT.ProductTypeID
AND RT.ProductTypeType IN (" + (int)ProductTypeTypes.Accom + ", " + (int)ProductTypeTypes.Conference + @")
WHERE SdTransactions.Cancel_TransactionID IS NULL
AND SdTransactions.VenueID = @VenueID
AND ((SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate)
   OR(SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate))
";

         // Parameter names must match those in the SQL text above.
         List<DBParam> dbParams = new List<DBParam>();
         DBParam lDBParam;

         lDBParam = new DBParam();
         lDBParam.Name = "@StartDate";
         lDBParam.DBType = DbType.DateTime;
         lDBParam.Value = pStartDate;
         dbParams.Add(lDBParam);

         lDBParam = new DBParam();
         lDBParam.Name = "@EndDate";
         lDBParam.DBType = DbType.DateTime;
         lDBParam.Value = pEndDate;
         dbParams.Add(lDBParam);

         lDBParam = new DBParam();
         lDBParam.Name = "@VenueID";
         lDBParam.DBType = DbType.Int32;
         // The venue is read from GarletorCache at query time rather than from mActiveVenue.
         lDBParam.Value = GarletorCache.ActiveVenue.VenueID;
         dbParams.Add(lDBParam);

         DataSet ds = await HelperClass.GetDataSet2(sql, dbParams);

         // Columns are read by position, so their order must follow the SELECT list exactly.
         DataTable dt = HelperClass.GetDataSetTable(ds);
         foreach (DataRow dr in dt.Rows)
         {
            // Every field is assigned before the struct is added, which C# requires for an
            // unassigned local struct.
            TransactionCacheRow row;
            row.DateEffective = DBUtils.SQLObjectGetDateTime(dr[0]);
            row.BankDate = DBUtils.SQLObjectGetDateTime(dr[1]);
            row.SalesProductTypeID = DBUtils.SQLObjectGetId(dr[2]);
            row.ProductTypeID = DBUtils.SQLObjectGetId(dr[3]);
            row.LevyID = DBUtils.SQLObjectGetId(dr[4]);
            row.PaymentTypeID = DBUtils.SQLObjectGetId(dr[5]);
            row.ExpenseTypeID = DBUtils.SQLObjectGetId(dr[6]);
            row.Amount = DBUtils.SQLObjectGetDecimal(dr[7]);
            row.Tax = DBUtils.SQLObjectGetDecimal(dr[8]);
            int numPax = DBUtils.SQLObjectGetId(dr[9]);
            // Negative quantities are stored as 0.
            row.Quantity = numPax < 0 ? 0 : numPax;
            results.Add(row);
         }
         return results;
      }

      private bool isAccomOrConf(SdhProductTypeModel pProductType)
      {
         return (pProductType.ProductTypeType == ProductTypeTypes.Accom ||
             pProductType.ProductTypeType == ProductTypeTypes.Conference);
      }

      /// <summary>
      /// Groups the cached rows by pKeySelector and sums amount, tax and quantity into one slot per
      /// period, with the date taken from BankDate or DateEffective. One row can count in several
      /// periods: a row dated on the report day lands in day, MTD and YTD. Reads mCache, so
      /// loadCache must have run first.
      /// </summary>
      private Dictionary<int, TaxAmountStruct[]> buildTotals(
         Func<TransactionCacheRow, int> pKeySelector,
         bool pIsByBankDate,
         DateTime[] pStarts,
         DateTime[] pEnds)
      {
         Dictionary<int, TaxAmountStruct[]> output = new Dictionary<int, TaxAmountStruct[]>();
         foreach (TransactionCacheRow row in mCache)
         {
            DateTime lineDate = pIsByBankDate ? row.BankDate : row.DateEffective;
            TaxAmountStruct[] periods = null;
            for (int i = 0; i < periodCount; i++)
            {
               // A row outside this period's inclusive range is skipped.
               if (lineDate < pStarts[i] || lineDate > pEnds[i]) { continue; }

               // The key is looked up only once a row hits a period, so rows outside all five
               // periods create no dictionary entry.
               if (periods == null)
               {
                  int key = pKeySelector(row);
                  if (!output.TryGetValue(key, out periods))
                  {
                     periods = new TaxAmountStruct[periodCount];
                     output[key] = periods;
                  }
               }
               // Amount is summed as the tax-inclusive value. periods[i] is an array element, so
               // the struct is changed in place rather than in a copy.
               periods[i].InclTax += row.Amount;
               periods[i].Tax += row.Tax;
               periods[i].Quantity += row.Quantity;
            }
         }
         return output;
      }

      /// <summary>
      /// Returns a new array, so filling ExclTax never changes the dictionary. A key that is not
      /// present yields all zeros.
      /// </summary>
      private static TaxAmountStruct[] getTotalsForKey(
         Dictionary<int, TaxAmountStruct[]> pTotals,
         int pKey)
      {
         TaxAmountStruct[] result = new TaxAmountStruct[periodCount];

         TaxAmountStruct[] counts;
         if (pTotals.TryGetValue(pKey, out counts))
         {
            for (int i = 0; i < periodCount; i++)
            {
               result[i] = counts[i];
            }
         }

         for (int i = 0; i < periodCount; i++)
         {
            // Excluding tax is derived, not summed. For example, 115 including tax with 15 tax
            // gives 100.
            result[i].ExclTax = result[i].InclTax - result[i].Tax;
         }

         return result;
      }

      //-------------------------------------------------------------------------------------------
      private void printRevenueHeader(string pItemsDescription)
      {
         mCol = 1;
         mExcelView.setPageOrientation(true);
         mExcelView.setRowFontBold(mRow);
         mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left);
         mExcelView.setCellValue(mRow++, mCol++, pItemsDescription);
         mCol = 1;

         mExcelView.addRowToColumnHeadersRange(mRow);
         mExcelView.setRowFontBold(mRow);
         mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
         mExcelView.setColWidth(mCol, 15);
         mExcelView.setColFormat(mCol, "@");
         mExcelView.setCellValue(mRow, mCol++, "Name");
         mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
         mExcelView.setColWidth(mCol, 20);
         mExcelView.setColFormat(mCol, "@");
         mExcelView.setCellValue(mRow, mCol++, "Description");
         mExcelView.setCellValue(mRow, mCol++, "D Excl. Tax");
         mExcelView.setColWidth(3, 16);
         mExcelView.setCellValue(mRow, mCol++, "D Tax");
         mExcelView.setCellValue(mRow, mCol++, "D Incl.Tax");
         mExcelView.setCellValue(mRow, mCol++, "LYD Incl.Tax");
         mExcelView.setCellValue(mRow, mCol++, "MTD Excl. Tax");
         mExcelView.setCellValue(mRow, mCol++, "MTD Tax");
         mExcelView.setCellValue(mRow, mCol++, "MTD Incl.Tax");
         mExcelView.setCellValue(mRow, mCol++, "YTD Incl.Tax");
         mExcelView.setCellValue(mRow, mCol++, "LYTD Incl.Tax");
         // After the eleven headings mCol is 12, so columns 3 to 11 get currency format, right
         // alignment and width 16.
         for (int i = 3; i < mCol; i++)
         {
            mExcelView.setColFormat(i, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(i, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(i, 16);
         }

         mRow++;
      }

      //-------------------------------------------------------------------------------------------
      private void printRevenueValues(string pName,
         string pDescription,
         TaxAmountStruct pCurrent,
         TaxAmountStruct pCurrentLY,
         TaxAmountStruct pMonthToDay,
         TaxAmountStruct pYearToDay,
         TaxAmountStruct pLYToDay)
      {
         // Writes the eleven cells in the same order as the header columns and then moves to the
         // next row. Day, MTD and the others are taken from fixed argument positions.
         mCol = 1;
         mExcelView.setCellValue(mRow, mCol++, pName);
         mExcelView.setCellValue(mRow, mCol++, pDescription);
         mExcelView.setCellValue(mRow, mCol++, pCurrent.ExclTax);
         mExcelView.setCellValue(mRow, mCol++, pCurrent.Tax);
         mExcelView.setCellValue(mRow, mCol++, pCurrent.InclTax);
         mExcelView.setCellValue(mRow, mCol++, pCurrentLY.InclTax);
         mExcelView.setCellValue(mRow, mCol++, pMonthToDay.ExclTax);
         mExcelView.setCellValue(mRow, mCol++, pMonthToDay.Tax);
         mExcelView.setCellValue(mRow, mCol++, pMonthToDay.InclTax);
         mExcelView.setCellValue(mRow, mCol++, pYearToDay.InclTax);
         mExcelView.setCellValue(mRow, mCol++, pLYToDay.InclTax);
         mRow++;

         // Every printed row also feeds the section's running totals.
         addToRevenueTotals(pCurrent, pCurrentLY, pMonthToDay, pYearToDay, pLYToDay);
      }

      //-------------------------------------------------------------------------------------------
      private void addToRevenueTotals(TaxAmountStruct pCurrent,
         TaxAmountStruct pCurrentLY,
         TaxAmountStruct pMonthToDay,
         TaxAmountStruct pYearToDay,
         TaxAmountStruct pLYToDay)
      {
         mCurrent.Quantity += pCurrent.Quantity;
         mCurrent.ExclTax += pCurrent.ExclTax;
         mCurrent.Tax += pCurrent.Tax;
         mCurrent.InclTax += pCurrent.InclTax;

         mCurrentLY.Quantity += pCurrentLY.Quantity;
         mCurrentLY.ExclTax += pCurrentLY.ExclTax;
         mCurrentLY.Tax += pCurrentLY.Tax;
         mCurrentLY.InclTax += pCurrentLY.InclTax;

         mMonthToDay.Quantity += pMonthToDay.Quantity;
         mMonthToDay.ExclTax += pMonthToDay.ExclTax;
         mMonthToDay.Tax += pMonthToDay.Tax;
         mMonthToDay.InclTax += pMonthToDay.InclTax;

         mYearToDay.Quantity += pYearToDay.Quantity;
         mYearToDay.ExclTax += pYearToDay.ExclTax;
         mYearToDay.Tax += pYearToDay.Tax;
         mYearToDay.InclTax += pYearToDay.InclTax;

         mLYToDay.Quantity += pLYToDay.Quantity;
         mLYToDay.ExclTax += pLYToDay.ExclTax;
         mLYToDay.Tax += pLYToDay.Tax;
         mLYToDay.InclTax += pLYToDay.InclTax;
      }

      //-------------------------------------------------------------------------------------------
      private void printRevenueTotals()
      {
         mCol = 1;
         mExcelView.setRowFontBold(mRow);
         mExcelView.setCellValue(mRow, mCol++, "Totals");
         mExcelView.setCellValue(mRow, mCol++, "");
         mExcelView.setCellValue(mRow, mCol++, mCurrent.ExclTax);
         mExcelView.setCellValue(mRow, mCol++, mCurrent.Tax);
         mExcelView.setCellValue(mRow, mCol++, mCurrent.InclTax);
         mExcelView.setCellValue(mRow, mCol++, mCurrentLY.InclTax);
         mExcelView.setCellValue(mRow, mCol++, mMonthToDay.ExclTax);
         mExcelView.setCellValue(mRow, mCol++, mMonthToDay.Tax);
         mExcelView.setCellValue(mRow, mCol++, mMonthToDay.InclTax);
         mExcelView.setCellValue(mRow, mCol++, mYearToDay.InclTax);
         mExcelView.setCellValue(mRow, mCol++, mLYToDay.InclTax);
         mRow++;
         mRow++;

         // The sums are zeroed so the next section starts from nothing. Without this, each totals
         // row would include all previous sections.
         mCurrent.Quantity = mCurrentLY.Quantity = mMonthToDay.Quantity = mYearToDay.Quantity = mLYToDay.Quantity = 0;
         mCurrent.ExclTax = mCurrent.Tax = mCurrent.InclTax =
            mCurrentLY.ExclTax = mCurrentLY.Tax = mCurrentLY.InclTax =
            mMonthToDay.ExclTax = mMonthToDay.Tax = mMonthToDay.InclTax =
            mYearToDay.ExclTax = mYearToDay.Tax = mYearToDay.InclTax =
            mLYToDay.ExclTax = mLYToDay.Tax = mLYToDay.InclTax = decimal.Zero;
      }
      #endregion Methods

      #region Private Fields

      /// <summary>
      /// Read once when the report object is built, and used for the financial year end.
      /// </summary>
      private SdlVenueInfoModel mActiveVenue = GarletorCache.ActiveVenue;

      /// <summary>
      /// Sheet and write cursor shared by all print methods. mRow only moves forward, and mCol is
      /// reset at the start of each row.
      /// </summary>
      private ClosedXML mExcelView;
      private int mCol;
      private int mRow;

      private DateTime mStartDate;

      /// <summary>
      /// Per-period sums. ExclTax is filled only by getTotalsForKey and the running totals.
      /// </summary>
      private struct TaxAmountStruct
      {
         public int Quantity;
         public decimal ExclTax;
         public decimal InclTax;
         public decimal Tax;
      }

      /// <summary>
      /// Running section totals, one per period, filled by addToRevenueTotals and zeroed by
      /// printRevenueTotals.
      /// </summary>
      private TaxAmountStruct mCurrent;
      private TaxAmountStruct mCurrentLY;
      private TaxAmountStruct mMonthToDay;
      private TaxAmountStruct mYearToDay;
      private TaxAmountStruct mLYToDay;

      /// <summary>
      /// Length of every per-period array and of periodStarts and periodEnds.
      /// </summary>
      private const int periodCount = 5;

      #endregion

      /// <summary>
      /// Transactions for the whole comparison range, filled by loadCache and reused by every
      /// buildTotals call.
      /// </summary>
      private List<TransactionCacheRow> mCache;

      /// <summary>
      /// One transaction row. Each type ID is -1 when the query found none, and BankDate is 1 Jan
      /// 1900 when absent.
      /// </summary>
      private struct TransactionCacheRow
      {
         public DateTime DateEffective;
         public DateTime BankDate;
         public int SalesProductTypeID;
         public int ProductTypeID;
         public int LevyID;
         public int PaymentTypeID;
         public int ExpenseTypeID;
         public decimal Amount;
         public decimal Tax;
         public int Quantity;
      }
   }
}
