/*
 * Builds a user-selected transaction report as a spreadsheet through mExcelView and returns it
 * converted to a ReportModel. GetUsersSelectedReport first sets the dates, the date-column mode
 * and the SQL filter fragments in fields. It then takes one of two paths. On the summary path,
 * print* methods run grouped SUM queries through getTaxAmountsByKey and write one row per cached
 * item. On the detailed path, printTransDetailsHeader lays out the columns, and setupReport
 * fetches full transaction rows through getDetailsTable, groups them by key and prints them with
 * printDetailedInfo. All methods share the mRow/mCol write cursor and the running totals, so the
 * header must be written before any data row.
 */
using ClosedXML.Excel;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using DatabaseHandlers;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Models;
using Logging;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Holds all report state in instance fields, and GetUsersSelectedReport resets most of it at
    /// the start of each call, so one instance builds one report at a time.
    /// </summary>
    public class UserSelected
    {
        /// <summary>
        /// Values match the integer that mUserInfo.CategoryTypeSelection is compared against:
        /// Products 0, ProductType 1, PaymentTypes 2, ExpenseTypes 3, Levies 4, Modifiers 5. Both
        /// GetUsersSelectedReport and setupReport branch on it. printTransDetailsHeader and
        /// printDetailedInfo add the Table column for Modifiers and the card reference and payout
        /// columns for PaymentTypes.
        /// </summary>
        private enum CategoryType { Products, ProductType, PaymentTypes, ExpenseTypes, Levies, Modifiers }
        /// <summary>
        /// Values of mUserInfo.FilterBySelection: None 0 prints the detailed report in one pass,
        /// while RoomType 1 and Location 2 restrict or partition the rows by the product of the
        /// transaction's reservation. It is only read on the detailed path.
        /// </summary>
        private enum FilterBy { None, RoomType, Location }
        // Fixed output columns of the details query.
        // They MUST be kept in sync with the SELECT list of queryDetailsTable;
        // the partitioned cache and the row indexing assume a fixed layout.
        private const int cGroupKeyColumn = 30; // [30] -> GroupKey  (the grouping expression, e.g. ProductID)
        /// <summary>
        /// groupByPartition reads this column. When there is no partition, getDetailsTable passes
        /// the literal NULL as the partition expression, so the column exists in every query
        /// layout.
        /// </summary>
        private const int cPartitionKeyColumn = 31; // [31] -> PartitionKey (room type / location of the row)

        // ---- Partition expressions used when the report runs over all room types or all locations.
        //      Both resolve the product of the transaction's reservation (SdReservations.ProductID)
        //      and read its type (GarletorProducts.ProductTypeID) or its location (GarletorProducts.LocationID). ----
        private const string cRoomTypeExpr = "(SELECT WP.ProductTypeID FROM GarletorProducts WP WITH (NOLOCK) WHERE WP.ProductID = (SELECT WR.ProductID FROM SdReservations WR WITH (NOLOCK) WHERE WR.ReservationID = SdTransactions.ReservationID))";
        /// <summary>
        /// Both subqueries correlate on SdTransactions.ReservationID. A transaction with no
        /// reservation, or whose reservation product cannot be found, therefore yields NULL.
        /// groupByPartition puts such rows in the NoPartition bucket, which GetUsersSelectedReport
        /// prints in its final pass with mPartitionValue null.
        /// </summary>
        private const string cLocationExpr = "(SELECT WLP.LocationID FROM GarletorProducts WLP WITH (NOLOCK) WHERE WLP.ProductID = (SELECT WLR.ProductID FROM SdReservations WLR WITH (NOLOCK) WHERE WLR.ReservationID = SdTransactions.ReservationID))";

        // Active partition for the current report region; null = no partition (NULL key bucket).
        private string? mPartitionExpr;
        /// <summary>
        /// Room type ID or location ID whose bucket getDetailsTable returns; null selects the
        /// NoPartition rows. It is read only while mPartitionExpr is set, and
        /// GetUsersSelectedReport changes it between setupReport passes without clearing the cache.
        /// </summary>
        private int? mPartitionValue;

        /// <summary>
        /// Sheet being built. It is created fresh in each GetUsersSelectedReport call and handed to
        /// Converter.ConvertFromExcel at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Running sums of the Amount column of the detailed rows. printDetailedInfo adds each
        /// row's amount to all four, and setupReport prints only the one that matches the category.
        /// They keep growing across successive setupReport passes until GetUsersSelectedReport
        /// zeroes them again.
        /// </summary>
        private decimal mTotalLevies;
        private decimal mTotalProducts;
        private decimal mTotalPayments;
        private decimal mTotalExpenses;
        /// <summary>
        /// Write cursor shared by every print method: mRow is the current sheet row and mCol the
        /// next column in it. Each data row is written left to right with mCol++, and ends by
        /// moving to the next row and resetting mCol to 1.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        private decimal mTotalTax;
        /// <summary>
        /// Column that holds Tax in the detailed layout. The totals row writes "Total" one column
        /// left of it and the amount total one column right of it. printTransDetailsHeader and
        /// printDetailedInfo both set it from the cursor, so the starting value of 11 only matters
        /// before a header is printed.
        /// </summary>
        private int mTotalColNum = 11;
        /// <summary>
        /// WHERE fragment for the current query, rebuilt by setupReport for each category. Each
        /// part starts with " AND" because the query helpers append it after the date, cancellation
        /// and venue conditions.
        /// </summary>
        private string? mWhereStr;
        /// <summary>
        /// User and account filters, built once per report and appended to every category fragment.
        /// </summary>
        private string? mUserWhereStr;
        /// <summary>
        /// A fixed room type filter is split into the subquery expression and the " = ID"
        /// comparison. queryDetailsTable appends both halves directly one after the other, so they
        /// are set together; the location pair below works the same way.
        /// </summary>
        private string? mRoomTypeWhereStr;
        private string? mRoomTypeWhereStrP2;
        private string? mLocationWhereStr;
        private string? mLocationWhereStrP2;
        private UserSelectedStruct mUserInfo;
        /// <summary>
        /// Report range: mStartDate is midnight of the first day and mEndDate is 23:59:59 of the
        /// last day, as set by GetUsersSelectedReport.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        //indicates if the user wants to report by effective date
        private bool mIsByEffectiveDate = true;
        private bool mIsByCaptureDate;
        private bool mIsByBankDate;
        /// <summary>
        /// Loaded for every report, but iterated only when the report is partitioned over all room
        /// types or all locations.
        /// </summary>
        private List<TypeStruct>? mRoomTypes;
        private List<Location>? mLocations;
        // Per-report caches, cleared at the start of each call to GetUsersSelectedReport
        private Dictionary<string, PartitionedRows> mPrefetchedDetails = new();
        /// <summary>
        /// Maps a contact ID to its title-name-surname text for the Guest column, so each contact
        /// is looked up only once per report.
        /// </summary>
        private Dictionary<int, string> mTitleNameSurnames = new();

        /// <summary>
        /// Entry point: resets the per-report state, builds the filters and writes either the
        /// detailed sheet or the summary sheet. The date arguments reach the converter unchanged,
        /// while the queries use the normalised mStartDate and mEndDate.
        /// </summary>
        public async Task<ReportModel> GetUsersSelectedReport(DateTime pStartDate, DateTime pEndDate, UserSelectedStruct pUserInfo)
        {
            mExcelView = new ClosedXML("Transaction Selections");

            mUserInfo = pUserInfo;
            mStartDate = pStartDate.Date;
            // Example: an end date at 14:30 on some day becomes midnight of the next day minus one
            // second, i.e. 23:59:59 on the same day, so the <= comparisons include the whole last
            // day.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            // Each flag compares ByDateRadio with one ByDate value: EffectiveDate 0, CaptureDate
            // 1, BankDate 2.
            mIsByEffectiveDate = mUserInfo.ByDateRadio == (int)ByDate.EffectiveDate;
            mIsByCaptureDate = mUserInfo.ByDateRadio == (int)ByDate.CaptureDate;
            mIsByBankDate = mUserInfo.ByDateRadio == (int)ByDate.BankDate;
            var description = new List<string>() { "Enables the user to define what transaction information he or she would like to view.", "Use the option buttons and dropdown box to make a selection." };
            mWhereStr = "";
            mUserWhereStr = "";
            mRoomTypeWhereStr = "";
            mRoomTypeWhereStrP2 = "";
            mLocationWhereStr = "";
            mLocationWhereStrP2 = "";
            // The category totals restart at zero for each report; printDetailedInfo adds to them
            // and setupReport prints them.
            mTotalLevies = mTotalProducts = mTotalPayments = mTotalExpenses = 0;
            // Both caches must be empty before the first setupReport call, because cached rows
            // depend on the filters and dates of the previous report.
            mTitleNameSurnames.Clear();
            mPrefetchedDetails.Clear();
            // There is no partition unless the all-room-types or all-locations branch below sets
            // one. In that case getDetailsTable queries with PartitionKey NULL and bypasses the
            // cache.
            mPartitionExpr = null;
            mPartitionValue = null;
            // Loaded even when no partition is requested; only the two "all" loops below iterate
            // them.
            mRoomTypes = CalendarClass.LoadAllRoomTypes();
            mLocations = await Housekeeping.GetLocations();


            // A positive UserID or AccountID adds an equality filter, and zero or a negative value
            // adds none. For example, UserID 5 and AccountID 12 give " AND SdTransactions.UserID =
            // 5 AND SdTransactions.AccountID = 12", and every WHERE string built later appends
            // this.
            if (mUserInfo.UserID > 0)
            {
                mUserWhereStr = " AND SdTransactions.UserID = " + mUserInfo.UserID;
            }

            if (mUserInfo.AccountID > 0)
            {
                mUserWhereStr = mUserWhereStr + " AND SdTransactions.AccountID = " + mUserInfo.AccountID;
            }

            // Detailed path. The header comes first because it sets mTotalColNum and leaves mRow
            // on the first data row.
            if (mUserInfo.DetailedTrans)
            {
                printTransDetailsHeader(mUserInfo);
                // Filter the report by row
                if (mUserInfo.FilterBySelection == (int)FilterBy.RoomType)
                {
                    // -1 means every room type. The report is printed once per TypeID, then once
                    // more for rows with no resolvable type, and each pass writes its own rows and
                    // its own totals row. A value of 0 or more filters a single type in SQL
                    // instead.
                    if (mUserInfo.RoomTypeSelection == -1)
                    {
                        // All room types: run the whole report once per type, one data fetch per type.
                        mPartitionExpr = cRoomTypeExpr;
                        foreach (TypeStruct roomType in mRoomTypes!)
                        {
                            mPartitionValue = roomType.TypeID;
                            // Each pass rebuilds the same mWhereStr, so getDetailsTable finds the
                            // cached result and only returns this type's bucket. The query for
                            // each distinct fragment reaches the database once.
                            await setupReport();
                        }
                        // Rows whose room type cannot be resolved.
                        mPartitionValue = null;
                        // getDetailsTable returns the NoPartition list when mPartitionValue is
                        // null, so this pass also reuses the cached results.
                        await setupReport();
                        mPartitionExpr = null;
                        // The partition state and cached rows are dropped once all passes have
                        // printed, so later detail queries in this instance are unpartitioned.
                        mPrefetchedDetails.Clear();
                    }
                    else if (mUserInfo.RoomTypeSelection >= 0)
                    {
                        // the user wants to see a specific selected room type
                        mRoomTypeWhereStr = " AND (SELECT WP.ProductTypeID FROM GarletorProducts WP WITH (NOLOCK) WHERE WP.ProductID = (SELECT WR.ProductID FROM SdReservations WR WITH (NOLOCK) WHERE WR.ReservationID = SdTransactions.ReservationID)) ";
                        // Example: RoomTypeSelection 4 makes queryDetailsTable append the subquery
                        // followed by " = 4". That keeps only transactions whose reservation
                        // product has ProductTypeID 4; transactions without a reservation compare
                        // NULL and drop out.
                        mRoomTypeWhereStrP2 = " = " + mUserInfo.RoomTypeSelection; // Note that there must always be only one ProductType TypeID
                        await setupReport();
                    }
                }
                else if (mUserInfo.FilterBySelection == (int)FilterBy.Location)
                {
                    if (mUserInfo.LocationSelection == -1)
                    {
                        // All locations: run the whole report once per location, one data fetch per location.
                        mPartitionExpr = cLocationExpr;
                        // Same scheme as the room type loop: cLocationExpr selects the LocationID
                        // bucket for each pass, and a final null pass prints the rows whose
                        // location cannot be resolved.
                        foreach (Location loc in mLocations!)
                        {
                            mPartitionValue = loc.LocationID;
                            await setupReport();
                        }
                        // Rows whose location cannot be resolved.
                        mPartitionValue = null;
                        await setupReport();
                        mPartitionExpr = null;
                        mPrefetchedDetails.Clear();
                    }
                    else if (mUserInfo.LocationSelection >= 0)
                    {
                        // the user wants to see a specific selected location
                        mLocationWhereStr = " AND (SELECT WLP.LocationID FROM GarletorProducts WLP WITH (NOLOCK) WHERE WLP.ProductID = (SELECT WLR.ProductID FROM SdReservations WLR WITH (NOLOCK) WHERE WLR.ReservationID = SdTransactions.ReservationID)) ";
                        // Example: LocationSelection 2 makes queryDetailsTable append the location
                        // subquery followed by " = 2".
                        mLocationWhereStrP2 = " = " + mUserInfo.LocationSelection;
                        await setupReport();
                    }
                }
                else
                {
                    // No row filter: one setupReport pass over all matching transactions.
                    await setupReport();
                }
            }
            else
            {
                // Summary path: a five-column header, then one aggregated section for the selected
                // category. The room type and location fragments are not used here.
                printTaxHeader();
                // At this point mWhereStr holds only the user and account filters.
                mWhereStr = mWhereStr + mUserWhereStr;

                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Products)
                {
                    // Unless inactive products are requested, the product's IsActive flag is
                    // added. This works because getTaxAmountsByKey left-joins GarletorProducts on
                    // the transaction's ProductID.
                    await printProducts(mWhereStr + (mUserInfo.InActiveProds ? "" : " AND GarletorProducts.IsActive =" + DatabaseHandler.SQLBoolean(true)));
                } //printproducts

                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.ProductType)
                {
                    await printProductTypes(mWhereStr + (mUserInfo.InActiveProds ? "" : " AND GarletorProducts.IsActive =" + DatabaseHandler.SQLBoolean(true)));
                } //printproductypes

                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.PaymentTypes)
                {
                    // Passing true makes the payment sums use the user's date selection instead of
                    // the bank date that printPaymentTypes otherwise forces.
                    await printPaymentTypes(mWhereStr, true);

                }//printaymnettypes

                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.ExpenseTypes)
                {
                    // Passing true makes the expense sums use the user's date selection instead of
                    // the effective date that printExpenses otherwise forces.
                    await printExpenses(mWhereStr, true);
                } //printexpenses

                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Levies)
                {
                    // Levies are summed on the user's date column, because printLevies passes no
                    // date mode.
                    await printLevies(mWhereStr);
                }
            }
            // Converts the finished sheet, labelled with the user's unadjusted start and end
            // dates.
            return Converter.ConvertFromExcel(mExcelView, "User Selected", description, pStartDate, pEndDate);
        } //GetUserSelectedReport

        /// <summary>
        /// Writes the detailed rows for the selected category, followed by a bold totals row. For
        /// an "all" selection (TransOptionsID -1), it fetches every matching transaction in one
        /// query keyed by the category's ID column and prints the groups in the order of the cached
        /// items. For a single ID, it filters in SQL and prints the rows in TransactionID order. It
        /// runs once per partition pass and reads the filter and partition fields set by
        /// GetUsersSelectedReport.
        /// </summary>
        private async Task setupReport()
        {
            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Products)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    if (GarletorCache.Products != null)
                    {
                        // Inactive products are dropped both from this print order and from the
                        // SQL through the IsActive subquery below; the same InActiveProds flag
                        // drives both.
                        List<SdhProductModel> products = mUserInfo.InActiveProds ? GarletorCache.Products : GarletorCache.Products.Where(P => P.IsActive).ToList();
                        mWhereStr = " AND SdTransactions.ProductID IS NOT NULL" +
                                    (mUserInfo.InActiveProds ? "" : " AND (SELECT IsActive FROM GarletorProducts WITH (NOLOCK) WHERE ProductID=SdTransactions.ProductID) =" + DatabaseHandler.SQLBoolean(true)) + mUserWhereStr;
                        // One query for all products. Rows are grouped by ProductID, so the loop
                        // prints each product's transactions together, in the order of the product
                        // cache.
                        Dictionary<int, List<DataRow>> rowsByProduct = await getDetailsByKey(mWhereStr, "SdTransactions.ProductID");
                        mCol = 1;
                        foreach (SdhProductModel P in products)
                        {
                            // A product with no rows returns at once, and rows whose ProductID is
                            // not in the list are not printed.
                            await printDetailedRowsForKey(rowsByProduct, P.ProductID);
                        }
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        // Totals row at the cursor: the label goes in the Qty column and the
                        // summed Tax under Tax. Example with no Arrival or Departure column: Folio
                        // 1, Inv Nr 2, Effective 3, Created 4, Bank 5, Name 6, Desc 7, Qty 8, Tax
                        // 9, Amount 10, so mTotalColNum is 9 and "Total" lands in column 8.
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                        mCol++;
                        // The amount column follows the optional date columns that sit before
                        // Name. With both Arrival and Departure it is mTotalColNum + 1, which is
                        // 12; with only one of them it is 11; with neither it is 10, matching the
                        // header.
                        if (mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                        }
                        else if (mUserInfo.ArrivalChecked && !mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, 11, mTotalProducts);
                        }
                        else if (!mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, 11, mTotalProducts);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, 10, mTotalProducts);
                        }
                    }
                }
                else
                {
                    // Single product: filtered in SQL by ProductID with no grouping key, so
                    // getDetailsAmount prints the rows in TransactionID order.
                    mWhereStr = " AND SdTransactions.ProductID = " + mUserInfo.TransOptionsID + mUserWhereStr;
                    await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                    mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                    mCol++;
                    // On this path the amount is written one column right of Tax, whichever date
                    // columns are present.
                    mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                }
            }//products

            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.PaymentTypes)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    if (GarletorCache.PaymentTypes != null)
                    {
                        // The filtered list only sets the print order. The SQL still returns
                        // transactions of inactive payment types, but they are not printed because
                        // their key is never looked up.
                        List<SdlPaymentTypeModel> payTypes = mUserInfo.InActiveProds ? GarletorCache.PaymentTypes : GarletorCache.PaymentTypes.Where(P => P.IsActive).ToList();

                        mWhereStr = " AND SdTransactions.PaymentTypeID IS NOT NULL" + mUserWhereStr;
                        Dictionary<int, List<DataRow>> rowsByProduct = await getDetailsByKey(mWhereStr, "SdTransactions.PaymentTypeID");
                        mCol = 1;
                        foreach (SdlPaymentTypeModel PT in payTypes)
                        {
                            // Each payment type's transactions print as one block, in the order of
                            // the payment type cache.
                            await printDetailedRowsForKey(rowsByProduct, PT.PaymentTypeID);
                        }
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                        mCol++;
                        // The payments total sits one column right of Tax. Payment-specific
                        // columns come after Amount, so they do not move it.
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalPayments);
                    }
                }
                else
                {
                    // Single payment type, filtered in SQL by PaymentTypeID; no active-flag filter
                    // is applied on this path.
                    mWhereStr = " AND SdTransactions.PaymentTypeID = " + mUserInfo.TransOptionsID + mUserWhereStr;
                    await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                    mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                    mCol++;
                    mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalPayments);
                }
            }//payments

            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.ProductType)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    if (GarletorCache.ProductTypes != null)
                    {
                        // dont just get the type... get the id
                        // where producttypeid = producttypeid
                        //loop through the products and get the info accordingly
                        List<SdhProductModel> products = mUserInfo.InActiveProds ? GarletorCache.Products : GarletorCache.Products.Where(P => P.IsActive).ToList();
                        // Product types form the outer loop and products the inner one, so a
                        // product's rows are printed under its type. Products whose type is not in
                        // the list, or inactive ones when InActiveProds is false, are never
                        // printed.
                        List<SdhProductTypeModel> productTypes = mUserInfo.InActiveProds ? GarletorCache.ProductTypes : GarletorCache.ProductTypes.Where(P => P.IsActive).ToList();
                        mWhereStr = " AND SdTransactions.ProductID IS NOT NULL" +
                                    (mUserInfo.InActiveProds ? "" : " AND (SELECT GarletorProducts.IsActive FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID=SdTransactions.ProductID) =" + DatabaseHandler.SQLBoolean(true)) + mUserWhereStr;
                        // Keyed by ProductID rather than ProductTypeID, so the nested loop below
                        // can order the rows by type and then by product from a single query.
                        Dictionary<int, List<DataRow>> rowsByProduct = await getDetailsByKey(mWhereStr, "SdTransactions.ProductID");
                        mCol = 1;
                        foreach (SdhProductTypeModel ProdT in productTypes)
                        {
                            foreach (SdhProductModel P in products) // this gets evry product
                            {
                                if (ProdT.ProductTypeID == P.ProductTypeID)
                                {
                                    // The inner loop scans all products for every type, and only
                                    // products of the current type reach printDetailedRowsForKey.
                                    await printDetailedRowsForKey(rowsByProduct, P.ProductID);
                                }
                            }
                        }
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                        mCol++;
                        if (mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                        }
                        else if (mUserInfo.ArrivalChecked && !mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, 11, mTotalProducts);
                        }
                        else if (!mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, 11, mTotalProducts);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, 10, mTotalProducts);
                        }
                    }
                }
                else
                {
                    // One product type or one sales category. With MainCategory the filter covers
                    // the products of the type; otherwise it uses the transaction's own
                    // CategoryID. Either way, rows are grouped by ProductID and printed in the
                    // order of the product cache.
                    mWhereStr = " AND SdTransactions.ProductID IS NOT NULL";
                    if (mUserInfo.MainCategory)
                    {
                        // Resolves the type's product IDs up front to turn the filter into a plain
                        // IN list. Example: products 3 and 7 of the type give " AND
                        // SdTransactions.ProductID IN (3,7)".
                        var productIDs = await getProductIDsOfType(mUserInfo.TransOptionsID);
                        if (productIDs.Count > 0)
                        {
                            mWhereStr = mWhereStr + " AND SdTransactions.ProductID IN (" + string.Join(",", productIDs) + ")";
                        }
                        else
                        {
                            // No Products of this type: fall back to the join through GarletorProducts
                            mWhereStr = mWhereStr + " AND " + mUserInfo.TransOptionsID + " IN (SELECT ProductTypeID FROM GarletorProducts WITH (NOLOCK) WHERE ProductID = SdTransactions.ProductID)";
                        }
                    }
                    else
                    {
                        // Example: TransOptionsID 9 adds " AND (((SdTransactions.CategoryID IS NOT
                        // NULL) AND (SdTransactions.CategoryID = 9)))".
                        mWhereStr = mWhereStr + " AND (((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + mUserInfo.TransOptionsID + ")))";
                    }
                    mWhereStr += mUserWhereStr;
                    Dictionary<int, List<DataRow>> rowsByProduct = await getDetailsByKey(mWhereStr, "SdTransactions.ProductID");
                    // Iterates the full product cache, active or not; this branch applies no
                    // InActiveProds filter.
                    foreach (SdhProductModel P in GarletorCache.Products!)
                    {
                        await printDetailedRowsForKey(rowsByProduct, P.ProductID);
                    }
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                    mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                    mCol++;
                    if (mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                    {
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                    }
                    else if (mUserInfo.ArrivalChecked && !mUserInfo.DepartureChecked)
                    {
                        mExcelView.setCellValue(mRow, 11, mTotalProducts);
                    }
                    else if (!mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                    {
                        mExcelView.setCellValue(mRow, 11, mTotalProducts);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 10, mTotalProducts);
                    }
                }
            }

            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.ExpenseTypes)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    if (GarletorCache.ExpenseTypes != null)
                    {
                        // All expense types: no active filter is applied on this path, and every
                        // cached expense type is printed in cache order.
                        mWhereStr = " AND SdTransactions.ExpenseTypeID IS NOT NULL" + mUserWhereStr;
                        Dictionary<int, List<DataRow>> rowsByProduct = await getDetailsByKey(mWhereStr, "SdTransactions.ExpenseTypeID");
                        mCol = 1;
                        foreach (SdlExpenseTypeModel ET in GarletorCache.ExpenseTypes)
                        {
                            await printDetailedRowsForKey(rowsByProduct, ET.ExpenseTypeID);
                        }
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                        mCol++;
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalExpenses);
                    }
                }
                else
                {
                    // Single expense type. Unless inactive ones are requested, a subquery on
                    // GarletorExpenseTypes keeps only transactions whose expense type is active.
                    mWhereStr = " AND SdTransactions.ExpenseTypeID = " + mUserInfo.TransOptionsID + (mUserInfo.InActiveProds ? "" : " AND (SELECT IsActive FROM GarletorExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID=SdTransactions.ExpenseTypeID) =" + DatabaseHandler.SQLBoolean(true)) + mUserWhereStr;
                    await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                    mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                    mCol++;
                    mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalExpenses);
                }
            }//expenses

            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Levies)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    if (GarletorCache.Levies != null)
                    {
                        // All levies. The active filter is applied in SQL only: the print loop
                        // walks every cached levy, but when the filter is on, inactive levies have
                        // no rows to print.
                        mWhereStr = " AND SdTransactions.LevyID IS NOT NULL" +
                                    (mUserInfo.InActiveProds ? "" : " AND (SELECT IsActive FROM GarletorLevies WITH (NOLOCK) WHERE LevyID=SdTransactions.LevyID) =" + DatabaseHandler.SQLBoolean(true)) + mUserWhereStr;
                        Dictionary<int, List<DataRow>> rowsByProduct = await getDetailsByKey(mWhereStr, "SdTransactions.LevyID");
                        mCol = 1;
                        foreach (LevyInfo L in GarletorCache.Levies!)
                        {
                            await printDetailedRowsForKey(rowsByProduct, L.mLevyID);
                        }
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                        mCol++;
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalLevies);
                    }
                }
                else
                {
                    // Single levy, filtered in SQL by LevyID with no active filter.
                    mWhereStr = " AND SdTransactions.LevyID = " + mUserInfo.TransOptionsID + mUserWhereStr;
                    await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                    mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                    mCol++;
                    mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalLevies);
                }
            }
            //Modifers
            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Modifiers)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    // Loads all modifiers with products
                    if (GarletorCache.SellingOptions != null && GarletorCache.Products != null)
                    {
                        // A modifier transaction points at its parent through
                        // Modifier_TransactionID. This subquery returns the parent's ProductID,
                        // which serves both as the filter and as the group key, so modifiers print
                        // under their parent product.
                        string productIDExpr = "(SELECT SO.ProductID FROM SdTransactions SO WITH (NOLOCK) WHERE SO.TransactionID = SdTransactions.Modifier_TransactionID)";
                        mWhereStr = " AND " + productIDExpr + " IS NOT NULL AND Modifier_TransactionID IS NOT NULL AND PosTabID IS NOT NULL" + mUserWhereStr;
                        Dictionary<int, List<DataRow>> rowsByProduct = await getDetailsByKey(mWhereStr, productIDExpr);
                        mCol = 1;
                        foreach (SdhProductModel P in GarletorCache.Products)
                        {
                            // Only products with at least one selling option are printed; modifier
                            // rows under other parent products are fetched but not printed.
                            if (P.SellingOptions != null && P.SellingOptions.Count > 0)
                            {
                                await printDetailedRowsForKey(rowsByProduct, P.ProductID);
                            }
                        }

                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                        mCol++;
                        // Totals for the product-linked modifiers. The same running totals keep
                        // growing through the POS-comment rows below, so the second totals row
                        // covers both sections.
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);

                        // Loads all modifiers that are not attached to products
                        mRow++; // Increment to make space between pos comments and the printed product selling options
                        mCol = 1;
                        // Second query: modifiers stored as a POS comment rather than linked to a
                        // product. They are printed ungrouped, in TransactionID order.
                        mWhereStr = " AND SdTransactions.POSComment IS NOT NULL AND PosTabID IS NOT NULL" + mUserWhereStr;
                        await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                        mCol++;
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                    }
                }
                else
                {
                    // Loads selected modifier
                    // Get the main sellingoptions
                    List<SellingOptionsModel> sellingOptions = GarletorCache.SellingOptions.Where(SO => SO.CommentID == mUserInfo.TransOptionsID)?.ToList()!;
                    if (sellingOptions != null && sellingOptions.Count > 0)
                    {
                        // Single quotes are doubled so the text can sit inside the SQL string
                        // literal of the LIKE pattern; for example, it's becomes it''s.
                        string comment = sellingOptions[0].Comment?.Replace("'", "''");
                        // Determine Product modifier or pos modifier
                        if (sellingOptions[0].ProductID > 0)
                        {
                            // Product modifiers are matched by a substring LIKE on the transaction
                            // Comments, and POS modifiers by one on POSComment; both also require
                            // a POS tab.
                            mWhereStr = " AND SdTransactions.Comments LIKE '%" + comment + "%' AND Modifier_TransactionID IS NOT NULL AND PosTabID IS NOT NULL" + mUserWhereStr;
                        }
                        else
                        {
                            mWhereStr = " AND SdTransactions.POSComment LIKE '%" + comment + "%' AND PosTabID IS NOT NULL" + mUserWhereStr;
                        }
                        await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        if (sellingOptions[0].ProductID > 0)
                        {
                            mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                            mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total"); //Tax, if the qty column is inserted before tax on the detailed transaction report, mtotalcolnum needs to be adjusted correctly
                            mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax); // take the number of columns the Tax column will take when you enter the xtra info columns and finally tax takes two cols coz its added at the end of detailed report
                        }
                        mCol++;
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                    }
                    
                }
            }//All Modifer
            
        }

        /// <summary>
        /// Writes the bold header row of the detailed layout and sets each column's width, number
        /// format and alignment. The column order here is the contract that printDetailedInfo
        /// follows: every optional column added under a flag must be written, or at least skipped
        /// with mCol++, under the same flag there. It leaves mTotalColNum on the Tax column and the
        /// cursor at column 1 of the first data row.
        /// </summary>
        private void printTransDetailsHeader(UserSelectedStruct mUserInfo)
        {
            mExcelView.setPageOrientation(true); //default is true (of landscape type)

            //set the font size for the entire page "haphazardly" ie to 8 (coz the landscape mode has many columns and hence...)
            for (int c = 1; c <= 12; c++)
            {
                //set col font size (slightly bigger)
                mExcelView.setColFontSize(c, 8);
            }
            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            // Modifiers only: a Table column after Folio, filled from the POS tab name. It shifts
            // all later columns one to the right.
            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Modifiers)
            {
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setCellValue(mRow, mCol++, "Table");
            }
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Inv Nr");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank");

            // Arrival and Departure are optional and sit before Name. That is why setupReport
            // chooses the column of the totals amount from these two flags.
            if (mUserInfo.ArrivalChecked == true)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Arrival");
            }

            if (mUserInfo.DepartureChecked == true)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Departure");
            }

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Name");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Qty");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");
            // mCol has already moved past Tax, hence the minus one; for example, this gives 9 when
            // no Table, Arrival or Departure column comes before it.
            mTotalColNum = mCol - 1; // the tax column, used for the totals row

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            // The optional columns from here on come after Amount, so they never shift the totals
            // cells.
            if (mUserInfo.AccountChecked == true)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Account");
            }
            if (mUserInfo.BookedByChecked == true)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Booked By");
            }
            if (mUserInfo.GuestChecked == true)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Guest");
            }
            if (mUserInfo.UserChecked == true)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "User");
            }
            if (mUserInfo.NoShowChecked == true)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "No Show");
            }
            if (mUserInfo.NationalityChecked == true)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Nationality");
            }

            //headers ammended for the payment types category
            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.PaymentTypes)
            {
                mExcelView.setColWidth(mCol, 18);
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Credit Card Reference");
                // Payout Reasons is added for TransOptionsID -1 or 20. printDetailedInfo applies
                // the same test, which keeps the row cells under their headers.
                if (mUserInfo.TransOptionsID == -1 || mUserInfo.TransOptionsID == 20)
                {
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Payout Reasons");
                }
            }//payment types

            if (mUserInfo.RoomTypeChecked)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Room Type");
            }

            if (mUserInfo.LocationChecked)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Location");
            }

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Close Number and Invoice Date are always the last two header columns.
            mExcelView.setCellValue(mRow, mCol++, "Close Number");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Invoice Date");
            // Leaves the cursor on the first data row at column 1 for setupReport.
            mRow++;
            mCol = 1;

        }//printtransdetailheader

        /// <summary>
        /// Fetches ungrouped detail rows, with GroupKey selected as NULL, for one fully filtered
        /// query, and prints them in TransactionID order. It still goes through getDetailsTable, so
        /// during a partition pass it prints only the current bucket.
        /// </summary>
        private async Task getDetailsAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            List<DataRow> detailsTable = await getDetailsTable(pStartDate, pEndDate, pWhereStr, "NULL");
            await printDetailedInfo(detailsTable);
        }

        /// <summary>
        /// Returns the IDs of all products with the given ProductTypeID, sorted ascending, using a
        /// bound parameter. A query failure is logged against the active venue and rethrown
        /// wrapped. A type with no products returns an empty list, which setupReport handles with
        /// its subquery fallback.
        /// </summary>
        private static async Task<List<int>> getProductIDsOfType(int pProductTypeID)
        {
            // All Products assigned to a given ProductType (used for the "All: Main Category" report option)
            List<int> productIDs = new();
            try
            {
                string sql = "SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE ProductTypeID = @ProductTypeID ORDER BY ProductID";
                List<DBParam> dbParams = new() { new DBParam() { Name = "@ProductTypeID", DBType = DbType.Int32, Value = pProductTypeID } };
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, dbParams));
                foreach (DataRow R in dt.Rows)
                {
                    productIDs.Add(DBUtils.SQLObjectGetId(R[0]));
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GeneralVenueLog, "User Selected: could not load the products of the category", e);
                throw new Exception("User Selected: could not load the products of the category", e);
            }
            return productIDs;
        }

        /// <summary>
        /// Runs getDetailsTable with pGroupKeyExpr selected as column [30] and buckets the rows by
        /// that value, keeping query order within each bucket. Example: keys 5, 8, 5 give {5:
        /// [row1, row3], 8: [row2]}.
        /// </summary>
        private async Task<Dictionary<int, List<DataRow>>> getDetailsByKey(string pWhereStr, string pGroupKeyExpr)
        {
            // Transaction rows (full detail) grouped by the given GroupKey value
            Dictionary<int, List<DataRow>> rowsByKey = new();
            foreach (DataRow row in await getDetailsTable(mStartDate, mEndDate, pWhereStr, pGroupKeyExpr))
            {
                int key = DBUtils.SQLObjectGetId(row[cGroupKeyColumn]);
                if (!rowsByKey.TryGetValue(key, out List<DataRow>? list))
                {
                    list = new();
                    rowsByKey.Add(key, list);
                }
                list.Add(row);
            }
            return rowsByKey;
        }

        /// <summary>
        /// Prints one key's rows through printDetailedInfo. A key with no rows writes nothing, so
        /// callers can loop over every cached item without checking first.
        /// </summary>
        private async Task printDetailedRowsForKey(Dictionary<int, List<DataRow>> pRowsByKey, int pKey)
        {
            if (!pRowsByKey.TryGetValue(pKey, out List<DataRow>? rows))
            {
                return; // no transactions for this key
            }
            await printDetailedInfo(rows);
        }

        /// <summary>
        /// Returns the detail rows for a filter, either straight from the database or, during a
        /// partitioned report, from the per-report cache. Without a partition expression it queries
        /// with PartitionKey NULL and caches nothing. With one, the first call for a given
        /// expression, key, filter and date range queries all partitions at once and splits them
        /// with groupByPartition; later calls with the same inputs return the bucket for
        /// mPartitionValue.
        /// </summary>
        private async Task<List<DataRow>> getDetailsTable(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pGroupKeyExpr)
        {
            if (string.IsNullOrEmpty(mPartitionExpr))
            {
                return (await queryDetailsTable(pStartDate, pEndDate, pWhereStr, pGroupKeyExpr, "NULL")).Rows.Cast<DataRow>().ToList();
            }
            // Partitioned by room type or location - one data fetch, partitioned in memory
            string cacheKey = mPartitionExpr + "|" + pGroupKeyExpr + "|" + pWhereStr + "|" + pStartDate.Ticks + "|" + pEndDate.Ticks;
            if (!mPrefetchedDetails.TryGetValue(cacheKey, out PartitionedRows? partition))
            {
                partition = groupByPartition(await queryDetailsTable(pStartDate, pEndDate, pWhereStr, pGroupKeyExpr, mPartitionExpr));
                mPrefetchedDetails.Add(cacheKey, partition);
            }
            if (mPartitionValue == null)
            {
                return partition.NoPartition;
            }
            // An ID with no transactions gets a new empty list, so that pass prints nothing except
            // its totals row.
            return partition.ByValue.TryGetValue(mPartitionValue.Value, out List<DataRow>? rows) ? rows : new List<DataRow>();
        }

        /// <summary>
        /// Result of one partitioned query: rows with a non-null PartitionKey go into ByValue under
        /// that key, and rows whose PartitionKey is NULL go into NoPartition. Within each list,
        /// rows keep the query's TransactionID order.
        /// </summary>
        private sealed class PartitionedRows
        {
            public Dictionary<int, List<DataRow>> ByValue { get; } = new Dictionary<int, List<DataRow>>();
            public List<DataRow> NoPartition { get; } = new List<DataRow>();
        }

        /// <summary>
        /// Splits a detail table on column [31]. Example: partition keys 1, NULL, 2, 1 give ByValue
        /// {1: [r1, r4], 2: [r3]} and NoPartition [r2]. Convert.ToInt32 reads the key as an ID, so
        /// the partition expression must yield a numeric value.
        /// </summary>
        private static PartitionedRows groupByPartition(DataTable pTable)
        {
            PartitionedRows partition = new PartitionedRows();
            foreach (DataRow row in pTable.Rows)
            {
                object keyObj = row[cPartitionKeyColumn];
                if (keyObj == DBNull.Value)
                {
                    partition.NoPartition.Add(row); // no resolvable Room Type / Location partition (the NULL key bucket)
                }
                else
                {
                    int key = Convert.ToInt32(keyObj);
                    if (!partition.ByValue.TryGetValue(key, out List<DataRow>? rowList))
                    {
                        rowList = new List<DataRow>();
                        partition.ByValue.Add(key, rowList);
                    }
                    rowList.Add(row);
                }
            }
            return partition;
        }

        /// <summary>
        /// Summed figures for one key of the summary query. getTaxAmountForKey returns an all-zero
        /// value for a key with no transactions.
        /// </summary>
        private struct TaxAmountResult
        {
            public int Quantity;
            public decimal AmountExcl;   // sum of Amount - sum of Tax
            public decimal Tax;          // sum of Tax1..Tax5
            public decimal AmountInc;    // sum of Amount
        }

        /// <summary>
        /// Builds and runs the detail SELECT. It joins in the names of the product, payment type,
        /// expense type, levy and POS tab, the reservation with its product type and location, the
        /// contact's country, and the first non-cancelled invoice link. It then applies the date
        /// range, the fixed room type and location filters, the cancellation and venue conditions,
        /// and pWhereStr. printDetailedInfo, getDetailsByKey and groupByPartition read the result
        /// columns by index, and any failure is rethrown wrapped with the same message.
        /// </summary>
        private async Task<DataTable> queryDetailsTable(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pGroupKeyExpr, string pPartitionExpr)
        {
            // Leaves the callers' end date unchanged: 23:59:59 of a day becomes midnight of that
            // day, plus one day, minus one second, which is the same 23:59:59.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            try
            {
                // Column order for the index readers: 0 ReservationID, 1 InvoiceID, 2-4 effective,
                // created and bank dates, 5 name (the product name, or for modifiers the parent
                // product's name or the POS comment), 6 payment type, 7 expense type, 8 Comments,
                // 9 AccountID, 10 Other_AccountID, 11 IsCashSale, 12 Tax1, 13 Amount, 14 UserID,
                // 15 levy, 16 arrival, 17 departure, 18 reservation contact, 19 Quantity, 20
                // NoShow, 21 IsActive, 22 card reference, 23 payout reason, 24 POS tab, 25 export
                // ID, 26 issue date, 27 country, 28 room type, 29 location.
                string sql = "SELECT  SdTransactions.ReservationID, InvoiceLink.InvoiceID AS InvoiceID, SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.BankDate,"
                + (mUserInfo.CategoryTypeSelection == (int)CategoryType.Modifiers ? "(CASE WHEN SdTransactions.Modifier_TransactionID IS NOT NULL THEN" +
                "(SELECT GarletorProducts.Name FROM GarletorProducts WITH (NOLOCK) WHERE ProductID = (SELECT ISNULL(ProductID,SdTransactions.ProductID) FROM SdTransactions SO WITH (NOLOCK) WHERE SO.TransactionID = SdTransactions.Modifier_TransactionID))" +
                "ELSE (SdTransactions.POSComment) END)" +
                "," : " GarletorProducts.Name AS ProductName,") + " PaymentTypes.Name AS PaymentTypeName, ExpenseTypes.Name AS ExpenseTypeName, SdTransactions.Comments, SdTransactions.AccountID, Reservation.Other_AccountID, " +
                "SdTransactions.IsCashSale, (SdTransactions.Tax1),  SdTransactions.Amount, SdTransactions.UserID, Levies.Name AS LevyName, Reservation.DateArrival, Reservation.DateDepart, Reservation.ContactID AS ReservationContactID, SdTransactions.Quantity, Reservation.NoShow AS NoShow," +
                " CASE WHEN GarletorProducts.IsActive IS NOT NULL THEN GarletorProducts.IsActive ELSE " +
                " CASE WHEN SdTransactions.Cancel_TransactionID IS NULL THEN " + DatabaseHandler.SQLBoolean(true) + " ELSE " + DatabaseHandler.SQLBoolean(false) + " END " +
                " END AS IsActive , SdTransactions.CreditCardReference, SdTransactions.PayoutReason, PosTabs.Name AS PosTabName" +
                ",SdTransactions.Pastel_ExportID, IssueLink.IssueDate, Countries.Name AS Country, ReservationProductTypes.Name AS ReservationProductType, ReservationLocations.Name AS ReservationLocation " +
                ", " + pGroupKeyExpr + " AS GroupKey " + // fixed column [30]: GROUP BY key for printDetailedRowsForKey (NULL when grouping isn't needed)
                ", " + pPartitionExpr + " AS PartitionKey " + // fixed column [31]: Room Type / Location partition key
                " FROM SdTransactions WITH (NOLOCK)" +
                " LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID" +
                " LEFT OUTER JOIN GarletorPaymentTypes PaymentTypes WITH (NOLOCK) ON PaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID" +
                " LEFT OUTER JOIN GarletorExpenseTypes ExpenseTypes WITH (NOLOCK) ON ExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID" +
                " LEFT OUTER JOIN GarletorLevies Levies WITH (NOLOCK) ON Levies.LevyID = SdTransactions.LevyID" +
                // The table this transaction was posted from (NULL when not posted from a table)
                " OUTER APPLY (SELECT SdPosTabs.Name FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) PosTabs" +
                // The reservation of this transaction
                " LEFT OUTER JOIN SdReservations Reservation WITH (NOLOCK) ON Reservation.ReservationID = SdTransactions.ReservationID" +
                // The reservation's product, type and location used for the room type / location columns
                " LEFT OUTER JOIN GarletorProducts ReservationProducts WITH (NOLOCK) ON ReservationProducts.ProductID = Reservation.ProductID" +
                " LEFT OUTER JOIN GarletorProductTypes ReservationProductTypes WITH (NOLOCK) ON ReservationProductTypes.ProductTypeID = ReservationProducts.ProductTypeID" +
                " LEFT OUTER JOIN GarletorHousekeepingLocations ReservationLocations WITH (NOLOCK) ON ReservationLocations.LocationID = ReservationProducts.LocationID" +
                " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " Contacts WITH (NOLOCK) ON Contacts.ContactID = COALESCE(SdTransactions.ContactID, Reservation.ContactID)" +
                " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SlCountries") + " Countries WITH (NOLOCK) ON Countries.CountryID = Contacts.CountryID" +
                // The invoice this row was printed on (first non cancelled link; NULL when the row is unassigned)
                " OUTER APPLY (SELECT TOP 1 SdInvoices.InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " ORDER BY SxInvoiceTransaction.LinkID) InvoiceLink" +
                " OUTER APPLY (SELECT TOP 1 SdInvoices.IssueDate FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " ORDER BY SxInvoiceTransaction.LinkID) IssueLink" +
                " WHERE";
                // ----------------------------------------------------------------------
                // Decides what type of date to pass.
                // ----------------------------------------------------------------------
                if (mIsByEffectiveDate)
                {
                    // Only one date column is filtered, chosen by the flags; getTaxAmountsByKey
                    // checks the flags in the same order.
                    sql = sql + " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                }
                else if (mIsByCaptureDate)
                {
                    sql = sql + " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";
                }
                else if (mIsByBankDate)
                {
                    sql = sql + " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate";
                }

                // Appended on every detail query; GetUsersSelectedReport sets these fields only
                // when a single room type or location is chosen.
                sql = sql + mRoomTypeWhereStr + mRoomTypeWhereStrP2;
                sql = sql + mLocationWhereStr + mLocationWhereStrP2;
                // Transactions with a Cancel_TransactionID are excluded, and only the active venue
                // is read. pWhereStr comes last, so it must start with AND.
                sql = sql + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID +
                                  " " + pWhereStr;
                // Ascending TransactionID order gives every group and bucket a stable print order.
                sql += " ORDER BY SdTransactions.TransactionID";

                DBParam dbParam;
                List<DBParam> dbParameters = new List<DBParam>();
                // Both branches bind the same start. mStartDate is already at midnight, so .Date
                // does not change it.
                if (mIsByEffectiveDate)
                {
                    dbParam = new DBParam()
                    {
                        Name = "@StartDate",
                        DBType = DbType.DateTime,
                        Value = pStartDate.Date
                    };
                    dbParameters.Add(dbParam);
                }
                else
                {
                    dbParam = new DBParam()
                    {
                        Name = "@StartDate",
                        DBType = DbType.DateTime,
                        Value = pStartDate
                    };
                    dbParameters.Add(dbParam);
                }

                dbParam = new DBParam()
                {
                    Name = "@EndDate",
                    DBType = DbType.DateTime,
                    Value = pEndDate
                };
                dbParameters.Add(dbParam);

                return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, dbParameters));
            }
            catch (Exception e)
            {
                // Rethrown wrapped with the original message; unlike the other query helpers,
                // nothing is logged here.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Header for the summary layout: an unlabelled name column followed by Quantity, Excluding
        /// Tax, Tax and Amount, with currency formats on the three money columns. Each summary
        /// print method writes its five cells per row in this order.
        /// </summary>
        private void printTaxHeader()
        {
            //set the font size for the entire page "haphazardly" ie to 8 (coz the landscape mode has many columns and hence...)
            for (int c = 1; c <= 5; c++)
            {
                //set col font size (slightly bigger)
                mExcelView.setColFontSize(c, 8);
            }

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 25);

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Quantity");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);

            mExcelView.setCellValue(mRow, mCol++, "Excluding Tax");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);

            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Summary of product sales: one grouped query keyed by ProductID, then one row per cached
        /// product with a positive summed quantity, and a bold total. The totals add up the printed
        /// rows only, so products with a zero or negative quantity contribute nothing.
        /// </summary>
        private async Task printProducts(string pWhereStr)
        {
            int qty = 0;
            int prodTotalQuantity = 0;
            decimal netAmount = 0, tax = 0, amount = 0;
            decimal prodTotalAmountExcl = 0;
            decimal prodTotalTax = 0;
            decimal prodTotalAmountInc = 0;

            // Check for products
            if (GarletorCache.ProductTypes != null)
            {
                Dictionary<int, TaxAmountResult> amounts = await getTaxAmountsByKey(pWhereStr, "SdTransactions.ProductID", null);
                mCol = 1;
                foreach (SdhProductModel P in GarletorCache.Products!)
                {
                    TaxAmountResult r = getTaxAmountForKey(amounts, P.ProductID);
                    qty = r.Quantity; netAmount = r.AmountExcl; tax = r.Tax; amount = r.AmountInc;
                    if (qty > 0)
                    {
                        // Accommodation products show their name and description joined with " -
                        // "; all others show the name alone.
                        if (SdhProduct.IsAccommodation(P.ProductID))
                        {
                            mExcelView.setCellValue(mRow, mCol++, P.Name + " - " + P.Description);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++, P.Name);
                        }
                        mExcelView.setCellValue(mRow, mCol++, qty);
                        mExcelView.setCellValue(mRow, mCol++, netAmount);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        prodTotalAmountExcl = prodTotalAmountExcl + netAmount;
                        prodTotalTax = prodTotalTax + tax;
                        prodTotalAmountInc = prodTotalAmountInc + amount;
                        prodTotalQuantity = prodTotalQuantity + qty;
                        mCol = 1;
                        mRow++;
                    }
                }

                //print totals
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total of Products");
                mExcelView.setCellValue(mRow, mCol++, prodTotalQuantity);
                mExcelView.setCellValue(mRow, mCol++, prodTotalAmountExcl);
                mExcelView.setCellValue(mRow, mCol++, prodTotalTax);
                mExcelView.setCellValue(mRow, mCol++, prodTotalAmountInc);
                mRow++;
                mRow++; // leave a space row before the next section

            }
        }

        /// <summary>
        /// Summary by product type. With MainCategory it groups by the ProductTypeID of the joined
        /// GarletorProducts row. Otherwise, for an "all" selection, it first prints the product
        /// types for which IsTypeNonAccommodation is false, then prints sales categories grouped by
        /// the transaction's CategoryID. All printed rows feed one shared total.
        /// </summary>
        private async Task printProductTypes(string pWhereStr)
        {
            int qty = 0;
            int prodtTotalQuantity = 0;
            decimal netAmount = 0, tax = 0, amount = 0;
            decimal prodtTotalAmountExcl = 0;
            decimal prodtTotalTax = 0;
            decimal prodtTotalAmountInc = 0;
            // Check for Product Types
            if (GarletorCache.ProductTypes != null)
            {
                mCol = 1;
                if (mUserInfo.MainCategory)
                {
                    // Check for products
                    Dictionary<int, TaxAmountResult> typeAmounts = await getTaxAmountsByKey(pWhereStr, "GarletorProducts.ProductTypeID", null);
                    foreach (SdhProductTypeModel typeModel in GarletorCache.ProductTypes!)
                    {
                        // A TransOptionsID of 0 or less prints every type; a positive ID prints
                        // only the matching one.
                        if (mUserInfo.TransOptionsID <= 0 || typeModel.ProductTypeID == mUserInfo.TransOptionsID)
                        {
                            TaxAmountResult r = getTaxAmountForKey(typeAmounts, typeModel.ProductTypeID);
                            qty = r.Quantity; netAmount = r.AmountExcl; tax = r.Tax; amount = r.AmountInc;


                            // Types whose summed quantity is zero are skipped, while negative
                            // quantities are still printed.
                            if (qty != 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, typeModel.Name);
                                mExcelView.setCellValue(mRow, mCol++, qty);
                                mExcelView.setCellValue(mRow, mCol++, netAmount);
                                mExcelView.setCellValue(mRow, mCol++, tax);
                                mExcelView.setCellValue(mRow, mCol++, amount);
                                prodtTotalAmountExcl = prodtTotalAmountExcl + netAmount;
                                prodtTotalTax = prodtTotalTax + tax;
                                prodtTotalAmountInc = prodtTotalAmountInc + amount;
                                prodtTotalQuantity = prodtTotalQuantity + qty;
                                mCol = 1;
                                mRow++;
                            }
                        }
                    }
                }
                else
                {
                    // Card room type, POS category or all
                    if (mUserInfo.TransOptionsID < 0)
                    {
                        // the user wants to see all products
                        Dictionary<int, TaxAmountResult> typeAmounts = await getTaxAmountsByKey(pWhereStr, "GarletorProducts.ProductTypeID", null);
                        foreach (SdhProductTypeModel typeModel in GarletorCache.ProductTypes!)
                        {
                            // Negated check: only types for which
                            // SdhProductType.IsTypeNonAccommodation returns false are listed in
                            // this part.
                            if (!SdhProductType.IsTypeNonAccommodation(typeModel.ProductTypeID))
                            {
                                TaxAmountResult r = getTaxAmountForKey(typeAmounts, typeModel.ProductTypeID);
                                qty = r.Quantity; netAmount = r.AmountExcl; tax = r.Tax; amount = r.AmountInc;

                                if (qty != 0)
                                {
                                    mExcelView.setCellValue(mRow, mCol++, typeModel.Name);
                                    mExcelView.setCellValue(mRow, mCol++, qty);
                                    mExcelView.setCellValue(mRow, mCol++, netAmount);
                                    mExcelView.setCellValue(mRow, mCol++, tax);
                                    mExcelView.setCellValue(mRow, mCol++, amount);
                                    prodtTotalAmountExcl = prodtTotalAmountExcl + netAmount;
                                    prodtTotalTax = prodtTotalTax + tax;
                                    prodtTotalAmountInc = prodtTotalAmountInc + amount;
                                    prodtTotalQuantity = prodtTotalQuantity + qty;
                                    mCol = 1;
                                    mRow++;
                                }
                            }
                        }
                    }
                    // Check for Product categories
                    Dictionary<int, TaxAmountResult> categoryAmounts = await getTaxAmountsByKey(pWhereStr, "SdTransactions.CategoryID", null);
                    // A second grouped query keyed by SdTransactions.CategoryID. Unlike the type
                    // section, it runs for both the "all" and the single-ID selection, and the ID
                    // test is applied per category below.
                    foreach (SalesProductTypeModel slsModel in GarletorCache.SalesProductTypes!)
                    {
                        if (mUserInfo.TransOptionsID <= 0 || slsModel.SalesProductTypeID == mUserInfo.TransOptionsID)
                        {
                            TaxAmountResult r = getTaxAmountForKey(categoryAmounts, slsModel.SalesProductTypeID);
                            qty = r.Quantity; netAmount = r.AmountExcl; tax = r.Tax; amount = r.AmountInc;

                            if (qty != 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, slsModel.Name);
                                mExcelView.setCellValue(mRow, mCol++, qty);
                                mExcelView.setCellValue(mRow, mCol++, netAmount);
                                mExcelView.setCellValue(mRow, mCol++, tax);
                                mExcelView.setCellValue(mRow, mCol++, amount);
                                prodtTotalAmountExcl = prodtTotalAmountExcl + netAmount;
                                prodtTotalTax = prodtTotalTax + tax;
                                prodtTotalAmountInc = prodtTotalAmountInc + amount;
                                prodtTotalQuantity = prodtTotalQuantity + qty;
                                mCol = 1;
                                mRow++;
                            }
                        }
                    }
                }

                //print totals
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total of Products");
                mExcelView.setCellValue(mRow, mCol++, prodtTotalQuantity);
                mExcelView.setCellValue(mRow, mCol++, prodtTotalAmountExcl);
                mExcelView.setCellValue(mRow, mCol++, prodtTotalTax);
                mExcelView.setCellValue(mRow, mCol++, prodtTotalAmountInc);
                mRow++;
                mRow++; // leave a space row before the next section
            }


        }

        /// <summary>
        /// Summary of levies: one query grouped by LevyID on the user's date column, one row per
        /// cached levy with a non-zero quantity, then "Total Levies".
        /// </summary>
        private async Task printLevies(string pWhereStr)
        {
            int qty = 0;
            int levyTotalQuantity = 0;
            decimal netAmount = 0, tax = 0, amount = 0;
            decimal levyTotalAmountExcl = 0;
            decimal levyTotalTax = 0;
            decimal levyTotalAmountInc = 0;

            if (GarletorCache.Levies != null)
            {
                Dictionary<int, TaxAmountResult> amounts = await getTaxAmountsByKey(pWhereStr, "SdTransactions.LevyID", null);
                mCol = 1;
                foreach (LevyInfo L in GarletorCache.Levies)
                {
                    TaxAmountResult r = getTaxAmountForKey(amounts, L.mLevyID);
                    qty = r.Quantity; netAmount = r.AmountExcl; tax = r.Tax; amount = r.AmountInc;

                    if (qty != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, L.mName);
                        mExcelView.setCellValue(mRow, mCol++, qty);
                        mExcelView.setCellValue(mRow, mCol++, netAmount);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        levyTotalAmountExcl = levyTotalAmountExcl + netAmount;
                        levyTotalTax = levyTotalTax + tax;
                        levyTotalAmountInc = levyTotalAmountInc + amount;
                        levyTotalQuantity = levyTotalQuantity + qty;
                        mCol = 1;
                        mRow++;
                    }
                }

                //print totals
                mExcelView.setRowFontBold(mRow);

                mExcelView.setCellValue(mRow, mCol++, "Total Levies");
                mExcelView.setCellValue(mRow, mCol++, levyTotalQuantity);
                mExcelView.setCellValue(mRow, mCol++, levyTotalAmountExcl);
                mExcelView.setCellValue(mRow, mCol++, levyTotalTax);
                mExcelView.setCellValue(mRow, mCol++, levyTotalAmountInc);
                mRow++;
                mRow++;
            }

        }

        /// <summary>
        /// Summary of payment types on the bank date, whichever date column the user chose.
        /// </summary>
        private async Task printPaymentTypes(string pWhereStr)
        {
            await printPaymentTypes(pWhereStr, false);
        }

        /// <summary>
        /// When pUseSelectedDate is true the sums follow the user's date selection; when false the
        /// bank date is forced. One row is printed per cached payment type with a non-zero
        /// quantity. Excluding Tax is Amount minus the five tax columns, just as for sales.
        /// </summary>
        private async Task printPaymentTypes(string pWhereStr, bool pUseSelectedDate)
        {
            int qty = 0;
            int paytTotalQuantity = 0;
            decimal netAmount = 0, tax = 0, amount = 0;
            decimal paytTotalAmountExcl = 0;
            decimal paytTotalTax = 0;
            decimal paytTotalAmountInc = 0;

            if (GarletorCache.PaymentTypes != null)
            {
                Dictionary<int, TaxAmountResult> amounts = await getTaxAmountsByKey(pWhereStr, "SdTransactions.PaymentTypeID", (pUseSelectedDate ? null : (ByDate?)ByDate.BankDate));
                mCol = 1;
                foreach (SdlPaymentTypeModel P in GarletorCache.PaymentTypes)
                {
                    TaxAmountResult r = getTaxAmountForKey(amounts, P.PaymentTypeID);
                    qty = r.Quantity; netAmount = r.AmountExcl; tax = r.Tax; amount = r.AmountInc;

                    if (qty != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, P.Name);
                        mExcelView.setCellValue(mRow, mCol++, qty);
                        mExcelView.setCellValue(mRow, mCol++, netAmount);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        paytTotalAmountExcl = paytTotalAmountExcl + netAmount;
                        paytTotalTax = paytTotalTax + tax;
                        paytTotalAmountInc = paytTotalAmountInc + amount;
                        paytTotalQuantity = paytTotalQuantity + qty;
                        mCol = 1;
                        mRow++;
                    }
                }

                //print totals
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total Payments");
                mExcelView.setCellValue(mRow, mCol++, paytTotalQuantity);
                mExcelView.setCellValue(mRow, mCol++, paytTotalAmountExcl);
                mExcelView.setCellValue(mRow, mCol++, paytTotalTax);
                mExcelView.setCellValue(mRow, mCol++, paytTotalAmountInc);
                mRow++;
                mRow++; // leave a space row before the next section
            } //Check for PaymentTypes

        }

        /// <summary>
        /// Summary of expense types; when pUseSelectedDate is false the effective date is forced.
        /// Unlike the other sections, a type is printed when its summed amount is non-zero, so a
        /// type whose amounts cancel out is skipped even if it has a quantity.
        /// </summary>
        private async Task printExpenses(string pWhereStr, bool pUseSelectedDate)
        {
            int qty = 0;
            int exptTotalQuantity = 0;
            decimal netAmount = 0, tax = 0, amount = 0;
            decimal exptTotalAmountExcl = 0;
            decimal exptTotalTax = 0;
            decimal exptTotalAmountInc = 0;

            if (GarletorCache.ExpenseTypes != null)
            {
                Dictionary<int, TaxAmountResult> amounts = await getTaxAmountsByKey(pWhereStr, "SdTransactions.ExpenseTypeID", (pUseSelectedDate ? null : (ByDate?)ByDate.EffectiveDate));
                mCol = 1;
                foreach (SdlExpenseTypeModel E in GarletorCache.ExpenseTypes)
                {
                    TaxAmountResult r = getTaxAmountForKey(amounts, E.ExpenseTypeID);
                    qty = r.Quantity; netAmount = r.AmountExcl; tax = r.Tax; amount = r.AmountInc;

                    if (amount != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, E.Name);
                        mExcelView.setCellValue(mRow, mCol++, qty);
                        mExcelView.setCellValue(mRow, mCol++, netAmount);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        exptTotalAmountExcl = exptTotalAmountExcl + netAmount;
                        exptTotalTax = exptTotalTax + tax;
                        exptTotalAmountInc = exptTotalAmountInc + amount;
                        exptTotalQuantity = exptTotalQuantity + qty;
                        mCol = 1;
                        mRow++;
                    }

                }

                //print totals
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total Expenses ");
                mExcelView.setCellValue(mRow, mCol++, exptTotalQuantity);
                mExcelView.setCellValue(mRow, mCol++, exptTotalAmountExcl);
                mExcelView.setCellValue(mRow, mCol++, exptTotalTax);
                mExcelView.setCellValue(mRow, mCol++, exptTotalAmountInc);
                mRow++;
                mRow++;
            } // check expense types
        }

        // ------------------------------------------------------------------------------------------
        // Amounts in a single aggregated query, keyed by a chosen SELECT expression
        // (one query for all products / types / categories / payment types / expenses / levies)
        private enum ByDate { EffectiveDate, CaptureDate, BankDate }

        /// <summary>
        /// Runs one SUM query grouped by pKeyExpr and returns the figures per key. Column 7 holds
        /// the key, and columns 0-6 hold the sums of Amount, Tax1-Tax5 and Quantity. Rows with a
        /// NULL key are excluded in SQL. Example: two transactions of one key with Amount 115 and
        /// 230 and Tax1 15 and 30 give AmountInc 345, Tax 45 and AmountExcl 300. Failures are
        /// logged and rethrown wrapped.
        /// </summary>
        private async Task<Dictionary<int, TaxAmountResult>> getTaxAmountsByKey(string pWhereStr, string pKeyExpr, ByDate? pDateMode)
        {
            // The date column follows pDateMode when given, otherwise the user's selection.
            bool byEffective = pDateMode != null ? pDateMode == ByDate.EffectiveDate : mIsByEffectiveDate;
            bool byCapture = pDateMode != null ? pDateMode == ByDate.CaptureDate : mIsByCaptureDate;
            bool byBank = pDateMode != null ? pDateMode == ByDate.BankDate : mIsByBankDate;

            Dictionary<int, TaxAmountResult> results = new();
            try
            {
                string sql = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5),SUM(SdTransactions.Quantity)," + pKeyExpr +
                             " FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID WHERE";
                if (byEffective)
                {
                    sql += " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                }
                else if (byCapture)
                {
                    sql += " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";
                }
                else if (byBank)
                {
                    sql += " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate";
                }
                // pKeyExpr appears in the SELECT, in the IS NOT NULL test and in the GROUP BY, so
                // it must be a column expression valid in all three, such as SdTransactions.LevyID
                // or GarletorProducts.ProductTypeID.
                sql += " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID + " " + pWhereStr + " AND " + pKeyExpr + " IS NOT NULL GROUP BY " + pKeyExpr;

                var dbParameters = new List<DBParam>()
                {
                    new DBParam()
                    {
                        Name = "@StartDate",
                        DBType = DbType.DateTime,
                        Value = mStartDate.Date
                    },
                    new DBParam()
                    {
                        Name = "@EndDate",
                        DBType = DbType.DateTime,
                        Value = mEndDate.Date.AddDays(1).AddSeconds(-1)
                    }
                };
                foreach (DataRow R in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, dbParameters)).Rows)
                {
                    decimal sumAmount = DBUtils.SQLObjectGetDecimal(R[0]);
                    decimal sumTax = DBUtils.SQLObjectGetDecimal(R[1]);
                    sumTax += DBUtils.SQLObjectGetDecimal(R[2]);
                    sumTax += DBUtils.SQLObjectGetDecimal(R[3]);
                    sumTax += DBUtils.SQLObjectGetDecimal(R[4]);
                    sumTax += DBUtils.SQLObjectGetDecimal(R[5]);
                    // When SQLObjectGetId returns -1 for the quantity sum, the quantity is stored
                    // as 0; otherwise the sum is converted to int.
                    int qty = DBUtils.SQLObjectGetId(R[6]) == -1 ? 0 : Convert.ToInt32(R[6]);
                    // The indexer assignment is used; GROUP BY yields one row per key.
                    results[DBUtils.SQLObjectGetId(R[7])] = new TaxAmountResult()
                    {
                        Quantity = qty,
                        AmountExcl = sumAmount - sumTax,
                        Tax = sumTax,
                        AmountInc = sumAmount
                    };
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GeneralVenueLog, "User Selected: could not load the amounts", e);
                throw new Exception("User Selected: could not load the amounts", e);
            }
            return results;
        }

        /// <summary>
        /// Returns the figures for a key, or an all-zero result when the key had no transactions;
        /// the print loops then skip it through their non-zero test.
        /// </summary>
        private static TaxAmountResult getTaxAmountForKey(Dictionary<int, TaxAmountResult> pResults, int pKey)
        {
            if (!pResults.TryGetValue(pKey, out TaxAmountResult result))
            {
                return new TaxAmountResult() { Quantity = 0, AmountExcl = 0, Tax = 0, AmountInc = 0 };
            }
            return result;
        }

        /// <summary>
        /// Writes one sheet row per detail row, starting at mRow and column mCol. It adds each
        /// row's Tax1 to mTotalTax and its Amount to all four category totals. Cells follow
        /// printTransDetailsHeader exactly: when a value is missing the cursor still moves one
        /// column, so later cells stay under their headers. Account, booked-by and guest names are
        /// looked up per row with awaits.
        /// </summary>
        private async Task printDetailedInfo(IEnumerable<DataRow> pRows)
        {
            foreach (DataRow D in pRows)
            {
                mExcelView.setRowFontRegular(mRow);
                // Column [21] IsActive holds the product's IsActive when the row has a product.
                // Otherwise it is true for transactions without a Cancel_TransactionID, which are
                // the only ones the query returns, so only rows of inactive products turn red.
                if (!Convert.ToBoolean(D[21]))
                {
                    mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
                }

                //folio
                if (DBUtils.SQLObjectGetId(D[0]) > 0)
                {
                    // Folio is the reservation ID [0]; when there is none, the cell is left empty.
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetId(D[0]));
                    mCol++;
                }
                else
                {
                    //there is no reservation id....
                    mCol++;
                }
                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Modifiers)
                {
                    // Table column, present only for Modifiers, filled from the POS tab name [24].
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[24]));
                }
                
                // Invoice Number
                if (DBUtils.SQLObjectGetId(D[1]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetId(D[1]));
                    mCol++;
                }
                else
                {
                    mCol++;
                }

                // Separate dates
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(D[2]).ToString());
                mCol++;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(D[3]).ToString());
                mCol++;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(D[4]).ToString());
                mCol++;

                // Without a reservation there are no arrival or departure dates, but each checked
                // date column still takes up its cell.
                if (DBUtils.SQLObjectGetId(D[0]) <= 0)
                {
                    //there is no reservation id....
                    // so no arrival or departure date

                    if (mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                    {
                        mCol++;
                        mCol++;
                    }
                    else if (mUserInfo.ArrivalChecked && !(mUserInfo.DepartureChecked))
                    {
                        mCol++;
                    }
                    else if (!(mUserInfo.ArrivalChecked) && mUserInfo.DepartureChecked)
                    {
                        mCol++;
                    }
                }
                else
                {
                    //same here...starts accordingly
                    if (mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                    {
                        // Arrival [16] and departure [17] come from the transaction's reservation.
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(D[16]).ToString());
                        mCol++;
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(D[17]).ToString());
                        mCol++;
                    }
                    else if (mUserInfo.ArrivalChecked && !(mUserInfo.DepartureChecked))
                    {
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(D[16]).ToString());
                        mCol++;
                    }
                    else if (!(mUserInfo.ArrivalChecked) && mUserInfo.DepartureChecked)
                    {
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(D[17]).ToString());
                        mCol++;
                    }
                }

                // Name (product, payment type, expense type or levy)
                if (!(String.IsNullOrEmpty(DBUtils.SQLObjectGetString(D[5]))))
                {
                    // The first non-empty name among product [5], payment type [6], expense type
                    // [7] and levy [15] fills the Name column.
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(D[5]));
                    mCol++;
                }
                else if (!(String.IsNullOrEmpty(DBUtils.SQLObjectGetString(D[6]))))
                {
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(D[6]));
                    mCol++;
                }
                else if (!(String.IsNullOrEmpty(DBUtils.SQLObjectGetString(D[7]))))
                {
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(D[7]));
                    mCol++;
                }
                else if (!(String.IsNullOrEmpty(DBUtils.SQLObjectGetString(D[15]))))
                {
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(D[15]));
                    mCol++;
                }


                // The transaction description comes from Comments [8], trimmed, and is followed by
                // the quantity [19].
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(D[8]).Trim());
                mCol++; //transdesc
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetId(D[19])); //transQty
                mCol++;

                // Detail rows show and total only Tax1 [12], while the summary queries sum Tax1 to
                // Tax5.
                mTotalTax = mTotalTax + DBUtils.SQLObjectGetDecimal(D[12]);
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(D[12]));
                mCol++;

                // used later for totals... saves calling the extrs function again
                decimal sumTotal = DBUtils.SQLObjectGetDecimal(D[13]);
                // The same amount goes into all four totals, and setupReport prints the one for
                // its category.
                mTotalProducts = mTotalProducts + sumTotal;
                mTotalExpenses = mTotalExpenses + sumTotal;
                mTotalPayments = mTotalPayments + sumTotal;
                mTotalLevies = mTotalLevies + sumTotal;
                // Re-derives the Tax column from this row's cursor. It matches the header's value
                // as long as the row wrote the same columns before Tax.
                mTotalColNum = mCol - 1;
                mExcelView.setCellValue(mRow, mCol, sumTotal);
                mCol++;

                if (mUserInfo.AccountChecked == true)
                {

                    //!! Decide if this reservation has an account
                    if (DBUtils.SQLObjectGetId(D[9]) > 0)
                    {
                        // Account [9]: shows the account's name when an account is set; otherwise
                        // "Guest" for reservation transactions, or an empty cell.
                        mExcelView.setCellValue(mRow, mCol, (await GarletorAccount.GetName(DBUtils.SQLObjectGetId(D[9]))));
                        mCol++;
                    }
                    else
                    {
                        if (DBUtils.SQLObjectGetId(D[0]) > 0)
                        {
                            mExcelView.setCellValue(mRow, mCol, "Guest");
                            mCol++;
                        }
                        else
                        {
                            mCol++;
                        }
                    }
                }

                if (mUserInfo.BookedByChecked == true)
                {

                    // Booked by uses Other_AccountID [10]. A non-positive value falls back to
                    // "Guest" for reservation rows, or an empty cell; a positive ID shows the
                    // account name.
                    if (DBUtils.SQLObjectGetId(D[10]) == -1 || DBUtils.SQLObjectGetId(D[10]) <= 0)
                    {
                        if (DBUtils.SQLObjectGetId(D[0]) > 0)
                        {
                            mExcelView.setCellValue(mRow, mCol, "Guest");
                            mCol++;
                        }
                        else
                        {
                            mCol++;
                        }
                    }
                    else if (DBUtils.SQLObjectGetId(D[10]) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol, await GarletorAccount.GetName(DBUtils.SQLObjectGetId(D[10])));
                        mCol++;
                    }
                    else
                    {
                        mCol++;
                    }
                }

                if (mUserInfo.GuestChecked == true)
                {
                    // Guest: cash sales [11] print "Casual Sales". Otherwise the reservation
                    // contact [18] is resolved through the per-report name cache, provided
                    // SQLObjectGetId returns 0 or more for the reservation ID [0].
                    if (Convert.ToBoolean(D[11]) == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, "Casual Sales");
                        mCol++;
                    }
                    else if (DBUtils.SQLObjectGetId(D[0]) >= 0)
                    {//will be -1 for any transactions where reservation id is NULL
                        mExcelView.setCellValue(mRow, mCol, await getTitleNameSurname(DBUtils.SQLObjectGetId(D[18])));
                        mCol++;
                    }
                    else
                    {
                        mCol++;
                    }
                }

                if (mUserInfo.UserChecked == true)
                {
                    // User column from UserID [14], shown through SdlUser.UserDisplayName.
                    mExcelView.setCellValue(mRow, mCol, SdlUser.UserDisplayName(DBUtils.SQLObjectGetId(D[14])));
                    mCol++;
                }

                if (mUserInfo.NoShowChecked == true)
                {
                    // No Show from [20], shown as Yes or No.
                    mExcelView.setCellValue(mRow, mCol, (DBUtils.SQLGetObjectBoolean(D[20]) ? "Yes" : "No"));
                    mCol++;
                }

                if (mUserInfo.NationalityChecked == true)
                {
                    // Nationality is the country name [27] of the transaction's contact, or of the
                    // reservation's contact when the transaction has none.
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(D[27]));
                    mCol++;
                }

                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.PaymentTypes)
                {
                    // Payment columns mirror the header: the card reference [22], then the payout
                    // reason [23] under the same TransOptionsID test.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[22]));

                    if (mUserInfo.TransOptionsID == -1 || mUserInfo.TransOptionsID == 20)
                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[23]));
                    }
                }

                if (mUserInfo.RoomTypeChecked)
                {
                    // Room type [28] and location [29] belong to the product of the transaction's
                    // reservation.
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(D[28]));
                    mCol++;
                }

                if (mUserInfo.LocationChecked)
                {
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(D[29]));
                    mCol++;
                }

                // The close number is column [25]; zero or a negative value leaves the cell text
                // empty.
                int closeNumber = DBUtils.SQLObjectGetId(D[25]);
                mExcelView.setCellValue(mRow, mCol++, closeNumber > 0 ? closeNumber.ToString() : "");

                DateTime invoiceDate = DBUtils.SQLObjectGetDateTime(D[26]);
                // The invoice date [26] is written only when it differs from SqlDateTime.MinValue.
                // Otherwise the cursor is not advanced, which leaves no gap because Invoice Date
                // is the last column.
                if (invoiceDate != System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                {
                    mExcelView.setCellValue(mRow, mCol++, invoiceDate.ToString());
                }


                // Moves to the next data row at column 1.
                mRow++;
                mCol = 1;
            }
        }

        /// <summary>
        /// Returns the title, name and surname for a contact, fetching it from SdlContact only on
        /// the first request in a report. Repeated contacts, such as many transactions of one
        /// reservation, reuse the cached text. Dictionary.Add cannot collide because the key was
        /// just checked as absent.
        /// </summary>
        private async Task<string> getTitleNameSurname(int pContactID)
        {
            // Check the cache
            if (mTitleNameSurnames.TryGetValue(pContactID, out string? titleNameSurname))
            {
                return titleNameSurname;
            }
            titleNameSurname = await SdlContact.GetTitleNameSurname(pContactID);
            mTitleNameSurnames.Add(pContactID, titleNameSurname);
            return titleNameSurname;
        }

    }

}
