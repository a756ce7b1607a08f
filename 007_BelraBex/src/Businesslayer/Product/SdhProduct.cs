/*
 * Loads every row of SdlProducts into SdhProductModel objects with a single query and returns them
 * as a list. The SQL text is built in pieces: three transaction filters, shaped by the active
 * venue's accounting system, feed optional TransExist and Purchased subqueries, and fixed
 * placeholders keep column positions stable when those checks are off. Rows are read into a
 * DataTable and mapped strictly by column ordinal, turning database nulls into per-field defaults
 * and resolving comma-separated storage-area and selling-option lists, the latter against the
 * cached selling options. SdlCache must already hold the active venue and selling options, and any
 * failure is logged against that venue and rethrown.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// Load all the products from the database and return them to the calling procedure.
        /// </summary>
        /// <param name="pCheckTransExist">A value indication whether or not to check if transactions exist for the product.</param>
        /// <returns>A list of products.</returns>
        public static async Task<List<SdhProductModel>> LoadAll( bool pCheckTransExist = false )
        {
            // dt receives the whole result set, and the mapping loop below runs only after the
            // handler's using block has ended.
            DataTable          dt        = new DataTable();
            List<SdhProductModel> mProducts = new List<SdhProductModel>();

            // Any exception from building the query, reading the data or converting a column lands
            // in the catch below, which logs it and rethrows, so a caller never receives a partly
            // filled list.
            try
            {
                // True when the active venue's AccountingSystem is QuickBooksID, QuickOnlineID or
                // NONE. In that case the three filters below drop their "newer than the last
                // exported batch" test, so any transaction linked to a batch of that kind counts,
                // exported or not.
                bool mIgnoreExported = SdlCache.ActiveVenue.AccountingSystem == (int)AccountingSystemTypesIDs.QuickBooksID || SdlCache.ActiveVenue.AccountingSystem == (int)AccountingSystemTypesIDs.QuickOnlineID || SdlCache.ActiveVenue.AccountingSystem == (int)AccountingSystemTypesIDs.NONE;
                // Matches transactions with a SalesReconID, but only while no row in SdlMonthEnds
                // or SdlAccountingExports has a DateExported. Unless mIgnoreExported is set, the
                // ID must also be past the highest exported SdSalesRecon row: if exported IDs go
                // up to 15 the test is SalesReconID >= 16; if none is exported the subquery yields
                // NULL, NULL + 1 stays NULL and ISNULL falls back to -2, so any ID of -2 or more
                // passes.
                string mSalesReconFilter = "(SdTransactions.SalesReconID IS NOT NULL" + (mIgnoreExported ? "" : " AND SdTransactions.SalesReconID >= ISNULL((SELECT TOP 1 D.SalesReconID FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY D.SalesReconID DESC) + 1,-2)") +" AND ((SELECT COUNT(M.MonthEndID) FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0) AND ((SELECT COUNT(A.AccountingExportID) FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0))";
                // Same pattern for month ends: MonthEndID must be greater than the highest
                // exported SdlMonthEnds ID, or 0 when none is exported, and the filter applies
                // only while nothing in SdSalesRecon or SdlAccountingExports has been exported. If
                // the last exported month end is 8, transactions with MonthEndID 9 and up match.
                string mMonthEndFilter = "(SdTransactions.MonthEndID IS NOT NULL" + (mIgnoreExported ? "" : " AND SdTransactions.MonthEndID > ISNULL((SELECT TOP 1 M.MonthEndID FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY M.MonthEndID DESC),0)") + " AND ((SELECT COUNT(D.SalesReconID) FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0) AND ((SELECT COUNT(A.AccountingExportID) FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0))";
                // Same pattern on Pastel_ExportID against SdlAccountingExports. Because each
                // filter demands that the other two export kinds have no exported rows, only one
                // filter can match once any kind has an exported row, and if two kinds both have
                // exported rows none matches, so TransExist comes out false for every product.
                string mAccountingExportFilter = "(SdTransactions.Pastel_ExportID IS NOT NULL" + (mIgnoreExported ? "" : " AND SdTransactions.Pastel_ExportID > ISNULL((SELECT TOP 1 A.AccountingExportID FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY A.AccountingExportID DESC),0)") + " AND ((SELECT COUNT(D.SalesReconID) FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0) AND ((SELECT COUNT(M.MonthEndID) FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0))";
                
                // The column order is a contract with the ordinal reads below: tmpRow[0] is
                // ProductID, tmpRow[79] TransExist, tmpRow[81] Purchased, 113 columns in all. When
                // pCheckTransExist is false those two columns become (SELECT 0) so later ordinals
                // do not shift; adding or removing a column means renumbering every index after
                // it. With the check on, TransExist is 1 when any SdTransactions row for the
                // product meets one of the three filters, and Purchased is 1 when the product
                // appears in SdlGoodsReceivedDetail. The NOLOCK hints read without shared locks,
                // so uncommitted rows can be returned.
                string mCommandText = @"SELECT SdlProducts.ProductID,SdlProducts.ProductTypeID,SdlProducts.VenueID,SdlProducts.IsActive,SdlProducts.IsTaxable,SdlProducts.IntBlocked,SdlProducts.IsHidden,SdlProducts.IsDummy,SdlProducts.Name,SdlProducts.Description,SdlProducts.DateCreated,SdlProducts.DispSequence,SdlProducts.ColForeR,SdlProducts.ColForeG,SdlProducts.ColForeB,SdlProducts.ColBackR,SdlProducts.ColBackG,SdlProducts.ColBackB,SdlProducts.ImageIndex,SdlProducts.Postings,SdlProducts.ProductStatusID,SdlProducts.CostPerc,SdlProducts.IsCustomRatePackage,SdlProducts.Image1ID,SdlProducts.Image2ID,SdlProducts.Image3ID,SdlProducts.Image4ID,SdlProducts.ExcludeFromSurveys,SdlProducts.SubCategoryID,SdlProducts.StockItem,SdlProducts.PackageName,SdlProducts.NumUnitsInPackage,SdlProducts.TransferPackageOnly,SdlProducts.ProfitMargin,SdlProducts.ReOrderLevel,SdlProducts.PackagesOnHand,SdlProducts.NeverSold,SdlProducts.ReOrderResponsible_UserID1,SdlProducts.ReOrderResponsible_UserID2,SdlProducts.StorageAreas,SdlProducts.SellingOptions,SdlProducts.IsRecipe,SdlProducts.CanBeSoldSmallerUnits,SdlProducts.NeverSoldSmallerUnits,SdlProducts.OnlySoldSmallerUnits,SdlProducts.SmallUnitProductID,SdlProducts.MasterProductID,SdlProducts.Responsible_UserID,SdlProducts.MeasurementTypeID,SdlProducts.SalesQuantity,SdlProducts.IsSmallProduct,SdlProducts.NeverIssued,SdlProducts.OwnWebsiteProduct,SdlProducts.SubCategoryID2,SdlProducts.SubCategoryID3,SdlProducts.SubCategoryID4,SdlProducts.SubCategoryID5,SdlProducts.CategoryID2,SdlProducts.CategoryID3,SdlProducts.CategoryID4,SdlProducts.CategoryID5,SdlProducts.MiniBarCategoryID,SdlProducts.MiniBarStorageAreaID,SdlProducts.Price,SdlProducts.CanBePurchased,SdlProducts.IsBulkProduct,SdlProducts.MeasurementID,SdlProducts.MealCategoryID,SdlProducts.BarCode,SdlProducts.CostPrice,SdlProducts.CostPriceDate,SdlProducts.MaySwopInPos,SdlProducts.StartTime,SdlProducts.EndTime,SdlProducts.BookingIntervalID,SdlProducts.Scale_ProductID,SdlProducts.Scale_Price,SdlProducts.ScaleFont1,SdlProducts.ScaleFont2" + (!pCheckTransExist ? ",(SELECT 0)" : (",(CASE WHEN (EXISTS (SELECT (SdTransactions.ProductID) FROM SdTransactions WITH (NOLOCK) WHERE ((" + mAccountingExportFilter + ") OR (" + mSalesReconFilter + ") OR (" + mMonthEndFilter + ")) AND SdTransactions.ProductID=SdlProducts.ProductID)) THEN (SELECT 1) ELSE (SELECT 0) END) AS TransExist")) + @",SdlProducts.CanBeSoldAsDouble" + (!pCheckTransExist ? ",(SELECT 0)" : ",(CASE WHEN (EXISTS (SELECT (SdlGoodsReceivedDetail.ProductID) FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE SdlGoodsReceivedDetail.ProductID=SdlProducts.ProductID)) THEN (SELECT 1) ELSE (SELECT 0) END) AS Purchased") + @",SdlProducts.IsPortioned,SdlProducts.Portions,SdlProducts.CanBeSoldAsPortion,SdlProducts.NeverSoldAsPortion,SdlProducts.OnlySoldAsPortion,SdlProducts.PortionedProductID,SdlProducts.PermitWithinRecipe,SdlProducts.SoldViaScale,SdlProducts.LocationID,SdlProducts.OnlineOrdering,SdlProducts.RRP,SdlProducts.MaySwopForActivity,SdlProducts.ESDGoodsCode,SdlProducts.ESDIsService,SdlProducts.ESDCategoryCode,SdlProducts.ESDmeasureUnit,SdlProducts.ESDName,SdlProducts.QuickCharge,SdlProducts.ESDInsurance,SdlProducts.ESDVATCategoryCode,SdlProducts.ESDIPLCategoryCode,SdlProducts.ESDTLCategoryCode,SdlProducts.ESDExciseCategoryCode,SdlProducts.ESDClassCode,SdlProducts.ESDOrigin,SdlProducts.ESDPackageUnit,SdlProducts.OwnerAccountID,SdlProducts.AdminContactID,SdlProducts.OwnerCommissionPerc,SdlProducts.OwnerCommissionAmount,SdlProducts.OwnerComissionOnAccomOnly FROM SdlProducts WITH (NOLOCK) ORDER BY SdlProducts.VenueID, SdlProducts.DispSequence, SdlProducts.ProductTypeID ,SdlProducts.Name";

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(mCommandText);
                    // A timeout of 0 is set here; with pCheckTransExist on, the query adds two
                    // EXISTS subqueries for every product row, which makes it much heavier than
                    // the plain column read.
                    DB.SetCommandTimeout(0);

                    // DataTable.Load consumes the entire result set, and the inner using disposes
                    // the reader before the outer one disposes the database handle.
                    using (var mReader = await DB.ExecuteReader( true ))
                        dt.Load(mReader);
                }

                if ( dt.Rows != null )
                    foreach ( DataRow tmpRow in dt.Rows )
                    {
                        // Every ordinal follows the SELECT list above. Columns read with a bare
                        // Convert call and no DBNull test, such as IsActive or PackagesOnHand,
                        // must not be null: Convert.ToInt32 or Convert.ToBoolean on DBNull.Value
                        // throws InvalidCastException and aborts the whole load. Convert.ToString
                        // on DBNull.Value returns an empty string, so a null Name or PackageName
                        // arrives as "".
                        int mProductID = Convert.ToInt32( tmpRow[ 0 ] );
                        // VenueID (column 2) and the ProductID go to the constructor. Nullable ID
                        // columns map to -1 and nullable amounts and counts to 0, so on the model
                        // -1, not null, marks a missing ID; a product with no SubCategoryID gets
                        // SubCategoryID -1.
                        SdhProductModel tmp = new SdhProductModel( Convert.ToInt32( tmpRow[ 2 ] ), mProductID )
                                                    {
                                                        ProductID                  = mProductID,
                                                        ProductTypeID              = Convert.ToInt32(tmpRow[1]),
                                                        IsActive                   = Convert.ToBoolean(tmpRow[3]),
                                                        IsTaxable                  = Convert.ToBoolean(tmpRow[4]),
                                                        IsHidden                   = Convert.ToBoolean(tmpRow[6]),
                                                        Name                       = Convert.ToString(tmpRow[8]),
                                                        Description                = tmpRow[9] == DBNull.Value ? "" : Convert.ToString(tmpRow[9]),
                                                        DateCreated                = Convert.ToDateTime(tmpRow[10]),
                                                        DisplaySequence            = Convert.ToInt32(tmpRow[11]),
                                                        ForeColorR                 = Convert.ToByte(tmpRow[12]),
                                                        ForeColorG                 = Convert.ToByte(tmpRow[13]),
                                                        ForeColorB                 = Convert.ToByte(tmpRow[14]),
                                                        BackColorR                 = Convert.ToByte(tmpRow[15]),
                                                        BackColorG                 = Convert.ToByte(tmpRow[16]),
                                                        BackColorB                 = Convert.ToByte(tmpRow[17]),
                                                        ImageIndex                 = Convert.ToInt32(tmpRow[18]),
                                                        Postings                   = tmpRow[19] == DBNull.Value ? "" : Convert.ToString(tmpRow[19]),
                                                        ProductStatusID            = tmpRow[20] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[20]),
                                                        CostPerc                   = tmpRow[21] == DBNull.Value ? 0M : Convert.ToDecimal(tmpRow[21]),
                                                        IsCustomRatePackage        = Convert.ToBoolean(tmpRow[22]),
                                                        Image1ID                   = tmpRow[23] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[23]),
                                                        Image2ID                   = tmpRow[24] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[24]),
                                                        Image3ID                   = tmpRow[25] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[25]),
                                                        Image4ID                   = tmpRow[26] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[26]),
                                                        ExcludeFromSurveys         = Convert.ToBoolean(tmpRow[27]),
                                                        SubCategoryID              = tmpRow[28] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[28]),
                                                        IsStockItem                = Convert.ToBoolean(tmpRow[29]),
                                                        PackageName                = Convert.ToString(tmpRow[30]),
                                                        NumUnitsInPackage          = tmpRow[31] == DBNull.Value ? 0 : Convert.ToInt32(tmpRow[31]),
                                                        TransferPackageOnly        = Convert.ToBoolean(tmpRow[32]),
                                                        ProfitMargin               = tmpRow[33] == DBNull.Value ? 0 : Convert.ToDouble(tmpRow[33]),
                                                        ReOrderLevel               = tmpRow[34] == DBNull.Value ? 0 : Convert.ToInt32(tmpRow[34]),
                                                        PackagesOnHand             = Convert.ToInt32(tmpRow[35]),
                                                        NeverSold                  = Convert.ToBoolean(tmpRow[36]),
                                                        ResponsibleEmployee1ID     = tmpRow[37] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[37]),
                                                        ResponsibleEmployee2ID     = tmpRow[38] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[38])
                                                    };
                        // StorageAreas holds comma-separated integer IDs. Empty pieces are
                        // skipped, so "3,,7," gives [3, 7] and a null or empty column gives an
                        // empty list; a piece that is not an integer makes Convert.ToInt32 throw
                        // FormatException and fails the load.
                        string[] mIds = Convert.ToString(tmpRow[39]).Split(',');
                        List<int> mStoreageAreIds = new List<int>();

                        if (mIds != null)
                            foreach (string id in mIds)
                            {
                                if (!string.IsNullOrEmpty(id))
                                    mStoreageAreIds.Add(Convert.ToInt32(id));
                            }
                        tmp.StorageAreas                = mStoreageAreIds;
                            
                        mIds = Convert.ToString(tmpRow[40]).Split(',');
                        List<int> mSellingOptionIds = new List<int>();
                        // SellingOptions is split the same way, but an ID is kept only when
                        // SdlCache.SellingOptions holds an active entry whose CommentID equals it.
                        // For "4,9", with 4 active and 9 inactive or absent, the result is [4]. An
                        // empty cache leaves the list empty without parsing the column, and an ID
                        // matched by two active cache entries is added twice.
                        if (mIds != null && SdlCache.SellingOptions.Count > 0)
                            foreach (string id in mIds)
                            {
                                // IsNullOrEmpty comes first in the && chain, so empty pieces never
                                // reach Convert.ToInt32.
                                foreach (SellingOptionsModel commentModel in SdlCache.SellingOptions)
                                    if (!string.IsNullOrEmpty(id) && commentModel.CommentID == Convert.ToInt32(id) && commentModel.IsActive)
                                        mSellingOptionIds.Add(Convert.ToInt32(id));
                            }
                        tmp.SellingOptions = mSellingOptionIds;
                        tmp.IsRecipe = Convert.ToBoolean(tmpRow[41]);
                        tmp.CanBeSoldSmallerUnits = Convert.ToBoolean(tmpRow[42]);
                        tmp.NeverSoldSmallerUnits = Convert.ToBoolean(tmpRow[43]);
                        tmp.OnlySoldSmallerUnits = Convert.ToBoolean(tmpRow[44]);
                        tmp.SmallUnitsProductID = tmpRow[45] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[45]);
                        tmp.MasterProductID = tmpRow[46] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[46]);
                        tmp.Responsible_UserID = tmpRow[47] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[47]);
                        tmp.MeasurementTypeID = tmpRow[48] == DBNull.Value ? 0 : Convert.ToInt32(tmpRow[48]);
                        tmp.SalesQuantity = tmpRow[49] == DBNull.Value ? 0M : Convert.ToDecimal(tmpRow[49]);
                        tmp.IsSmallProduct = Convert.ToBoolean(tmpRow[50]);
                        tmp.NeverIssued = Convert.ToBoolean(tmpRow[51]);
                        tmp.OwnWebsiteProduct = Convert.ToBoolean(tmpRow[52]);
                        tmp.SubCategoryID2 = tmpRow[53] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[53]);
                        tmp.SubCategoryID3 = tmpRow[54] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[54]);
                        tmp.SubCategoryID4 = tmpRow[55] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[55]);
                        tmp.SubCategoryID5 = tmpRow[56] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[56]);
                        tmp.CategoryID2 = tmpRow[57] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[57]);
                        tmp.CategoryID3 = tmpRow[58] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[58]);
                        tmp.CategoryID4 = tmpRow[59] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[59]);
                        tmp.CategoryID5 = tmpRow[60] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[60]);
                        tmp.MiniBarCategoryID = tmpRow[61] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[61]);
                        tmp.MiniBarStorageAreaID = tmpRow[62] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[62]);
                        // Price alone among the amounts defaults to -1M rather than 0M, keeping a
                        // missing price apart from a zero price.
                        tmp.Price = tmpRow[63] == DBNull.Value ? -1M : Convert.ToDecimal(tmpRow[63]);
                        tmp.CanBePurchased = Convert.ToBoolean(tmpRow[64]);
                        tmp.IsBulkProduct = Convert.ToBoolean(tmpRow[65]);
                        tmp.MeasurementID = tmpRow[66] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[66]);
                        tmp.MealCategoryID = tmpRow[67] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[67]);
                        tmp.BarCode = tmpRow[68] == DBNull.Value ? "" : Convert.ToString(tmpRow[68]);
                        tmp.CostPrice = tmpRow[69] == DBNull.Value ? 0M : Convert.ToDecimal(tmpRow[69]);
                        // A null CostPriceDate becomes SqlDateTime.MinValue.Value, the lowest
                        // value SQL Server's datetime type accepts, rather than DateTime.MinValue,
                        // which that type cannot store.
                        tmp.CostPriceDate = tmpRow[70] != DBNull.Value ? Convert.ToDateTime(tmpRow[70]) : SqlDateTime.MinValue.Value;
                        tmp.MaySwopInPos = Convert.ToBoolean(tmpRow[71]);
                        tmp.StartTime = tmpRow[72] == DBNull.Value ? "" : Convert.ToString(tmpRow[72]);
                        tmp.EndTime = tmpRow[73] == DBNull.Value ? "" : Convert.ToString(tmpRow[73]);
                        tmp.BookingIntervalID = tmpRow[74] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[74]);
                        tmp.ScaleProductID = tmpRow[75] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[75]);
                        tmp.ScaleProductPrice = tmpRow[76] == DBNull.Value ? 0M : Convert.ToDecimal(tmpRow[76]);
                        tmp.ScaleFont1 = tmpRow[77] == DBNull.Value ? 7 : Convert.ToInt32(tmpRow[77]);
                        tmp.ScaleFont2 = tmpRow[78] == DBNull.Value ? 3 : Convert.ToInt32(tmpRow[78]);
                        // TransExist and Purchased are 0 or 1 from the CASE expressions, or the 0
                        // placeholder when pCheckTransExist is false, so without the check both
                        // always end up false. CanBeSoldAsDouble, column 80, sits between them in
                        // the SELECT list.
                        tmp.TransExist = tmpRow[79] != DBNull.Value && Convert.ToInt32(tmpRow[79]) > 0;
                        tmp.CanBeSoldAsDouble = tmpRow[80] != DBNull.Value && Convert.ToBoolean(tmpRow[80]);
                        tmp.Purchased = tmpRow[81] != DBNull.Value && Convert.ToInt32(tmpRow[81]) > 0;
                        tmp.IsPortioned = tmpRow[82] != DBNull.Value && Convert.ToBoolean(tmpRow[82]);
                        tmp.Portions = tmpRow[83] == DBNull.Value ? 0 : Convert.ToInt32(tmpRow[83]);
                        tmp.CanBeSoldAsPortions = Convert.ToBoolean(tmpRow[84]);
                        tmp.NeverSoldAsPortions = Convert.ToBoolean(tmpRow[85]);
                        tmp.OnlySoldAsPortions = Convert.ToBoolean(tmpRow[86]);
                        tmp.PortionedProductID = tmpRow[87] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[87]);
                        tmp.PermitWithinRecipe = Convert.ToBoolean(tmpRow[88]);
                        tmp.SoldViaScale = Convert.ToBoolean(tmpRow[89]);
                        tmp.LocationID = tmpRow[90] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[90]);
                        tmp.OnlineOrdering = Convert.ToBoolean(tmpRow[91]);
                        tmp.RRP = tmpRow[92] == DBNull.Value ? 0M : Convert.ToDecimal(tmpRow[92]);
                        tmp.MaySwopForActivity = Convert.ToBoolean( tmpRow[ 93 ] );
                        tmp.ESDGoodsCode = tmpRow[94] == DBNull.Value ? "" : Convert.ToString(tmpRow[94]);
                        tmp.ESDIsService = Convert.ToBoolean(tmpRow[95]);
                        tmp.ESDCategoryCode = tmpRow[96] == DBNull.Value ? "" : Convert.ToString(tmpRow[96]);
                        tmp.ESDMeasureUnit = tmpRow[97] == DBNull.Value ? "" : Convert.ToString(tmpRow[97]);
                        tmp.ESDName = tmpRow[98] == DBNull.Value ? "" : Convert.ToString(tmpRow[98]);
                        tmp.QuickCharge = Convert.ToBoolean(tmpRow[99]);
                        tmp.ESDInsurance = Convert.ToBoolean(tmpRow[100]);
                        tmp.ESDVATCategoryCode = tmpRow[101] == DBNull.Value ? "" : Convert.ToString(tmpRow[101]);
                        tmp.ESDIPLCategoryCode = tmpRow[102] == DBNull.Value ? "" : Convert.ToString(tmpRow[102]);
                        tmp.ESDTLCategoryCode = tmpRow[103] == DBNull.Value ? "" : Convert.ToString(tmpRow[103]);
                        tmp.ESDExciseCategoryCode = tmpRow[104] == DBNull.Value ? "" : Convert.ToString(tmpRow[104]);
                        tmp.ESDClassCode = tmpRow[105] == DBNull.Value ? "" : Convert.ToString(tmpRow[105]);
                        tmp.ESDOrigin = tmpRow[106] == DBNull.Value ? "" : Convert.ToString(tmpRow[106]);
                        tmp.ESDPackageUnit = tmpRow[107] == DBNull.Value ? "" : Convert.ToString(tmpRow[107]);
                        tmp.OwnerAccountID = tmpRow[108] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[108]);
                        tmp.AdminContactID = tmpRow[109] == DBNull.Value ? -1 : Convert.ToInt32(tmpRow[109]);
                        // The commission percentage is read as a double, 0 when null, and narrowed
                        // to float, so it keeps only float precision.
                        tmp.OwnerCommissionPerc = Convert.ToSingle(tmpRow[110] == DBNull.Value ? 0 : Convert.ToDouble(tmpRow[110]));
                        tmp.OwnerCommissionAmount = tmpRow[111] == DBNull.Value ? 0M : Convert.ToDecimal(tmpRow[111]);
                        tmp.OwnerComissionOnAccomOnly = tmpRow[112] != DBNull.Value && Convert.ToBoolean(tmpRow[112]);
                        // Products are appended in query order: by VenueID, then DispSequence,
                        // ProductTypeID and Name.
                        mProducts.Add(tmp);
                    }
            }
            catch (Exception ex)
            {
                // The error is logged against the active venue, and the bare throw rethrows it
                // with its original stack trace.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw;
            }

            // Reached only when every row converted; an empty SdlProducts table yields an empty
            // list, never null.
            return mProducts;
        }
    }
}
