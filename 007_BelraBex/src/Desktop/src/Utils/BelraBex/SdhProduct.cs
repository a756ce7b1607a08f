/*
 * Reads product rows, joined to their product type, and maps each row into an SdhProductModel,
 * returning the whole list at once. Rows whose product type is not Ticketing always pass the
 * filter. Other rows pass if they are sellable (or stock items) and are either active or have a
 * transaction dated after the ESD start date. They also pass if they are purchasable (or stock
 * items) and are either active or appear on a goods-received record dated after that date. Both
 * the start date and the selling-option lookup come from SdlCache, so that cache must be filled
 * before this is called. Any failure is logged and rethrown, so callers never get a partial list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// Method to load all ESD products that are active or were used since the ESD start date
        /// </summary>
        /// <returns>Product list</returns>
        public static async Task<List<SdhProductModel>> LoadAllESDProducts()
        {
            // The whole result is buffered here so the reader and the database handler can be
            // disposed before any row mapping starts.
            var dt = new DataTable();
            // Stays empty when no rows match; an empty list is returned rather than null.
            var mProducts = new List<SdhProductModel>();
            try
            {
                //Added filter for stock items - on updating active=0 for stock item zero will still be sold
                string sqlCmd = @"SELECT P.ProductID,P.ProductTypeID,P.VenueID,P.IsActive,P.IsTaxable,P.IntBlocked,P.IsHidden,P.IsDummy,P.Name," +
                                      "P.Description,P.DateCreated,P.DispSequence,P.ColForeR,P.ColForeG,P.ColForeB,P.ColBackR,P.ColBackG,P.ColBackB," +
                                      "P.ImageIndex,P.Postings,P.ProductStatusID,P.CostPerc,P.IsCustomRatePackage,P.Image1ID,P.Image2ID,P.Image3ID," +
                                      "P.Image4ID,P.ExcludeFromSurveys,P.SubCategoryID,P.StockItem,P.PackageName,P.NumUnitsInPackage,P.TransferPackageOnly," +
                                      "P.ProfitMargin,P.ReOrderLevel,P.PackagesOnHand,P.NeverSold,P.ReOrderResponsible_UserID1,P.ReOrderResponsible_UserID2," +
                                      "P.StorageAreas,P.SellingOptions,P.IsRecipe,P.CanBeSoldSmallerUnits,P.NeverSoldSmallerUnits,P.OnlySoldSmallerUnits," +
                                      "P.SmallUnitProductID,P.MasterProductID,P.Responsible_UserID,P.MeasurementTypeID,P.SalesQuantity,P.IsSmallProduct," +
                                      "P.NeverIssued,P.OwnWebsiteProduct,P.SubCategoryID2,P.SubCategoryID3,P.SubCategoryID4,P.SubCategoryID5,P.CategoryID2,P.CategoryID3,P.CategoryID4" +
                                      ",P.CategoryID5,P.MiniBarCategoryID,P.MiniBarStorageAreaID,P.Price,P.CanBePurchased,P.IsBulkProduct,P.MeasurementID,P.MealCategoryID," +
                                      "P.BarCode,P.CostPrice,P.CostPriceDate,P.MaySwopInPos,P.StartTime,P.EndTime,P.BookingIntervalID,P.Scale_ProductID,P.Scale_Price,P.ScaleFont1,P.ScaleFont2,(SELECT 0)," +
                                      "P.CanBeSoldAsDouble,(SELECT 0),P.IsPortioned,P.Portions," +
                                      "P.CanBeSoldAsPortion,P.NeverSoldAsPortion,P.OnlySoldAsPortion,P.PortionedProductID," +
                                      "P.PermitWithinRecipe,P.SoldViaScale,P.LocationID,P.OnlineOrdering," +
                                      "P.RRP,P.MaySwopForActivity, " +
                                      "P.ESDGoodsCode, P.ESDIsService, P.ESDCategoryCode, P.ESDmeasureUnit, " +
                                      "P.ESDName, P.QuickCharge, P.ESDInsurance, P.ESDVATCategoryCode, " +
                                      "P.ESDIPLCategoryCode, P.ESDTLCategoryCode, P.ESDExciseCategoryCode, " +
                                      "P.ESDClassCode, P.ESDOrigin, P.ESDPackageUnit, " +
                                      "PT.ProductTypeType " +
                                      "FROM SdlProducts P WITH (NOLOCK) " +
                                      "INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID=P.ProductTypeID " +
                                      "WHERE (" + $" PT.ProductTypeType<>{(int) ProductTypeTypes.Ticketing}" + " OR ((P.NeverSold=" +
                                      DatabaseHandler.SQLBoolean(false) + " OR P.StockItem=" +
                                      DatabaseHandler.SQLBoolean(true) + ") AND " + "((P.IsActive=" +
                                      DatabaseHandler.SQLBoolean(true) +
                                      ") OR (EXISTS(SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE " +
                                      "SdTransactions.ProductID=P.ProductID " +
                                      "AND SdTransactions.DateEffective>@Date)))) OR ((P.CanBePurchased=" +
                                      DatabaseHandler.SQLBoolean(true) + " OR P.StockItem=" +
                                      DatabaseHandler.SQLBoolean(true) + ") AND ((P.IsActive=" +
                                      DatabaseHandler.SQLBoolean(true) +
                                      ") OR (EXISTS(SELECT H.OrderNumber FROM SdlGoodsReceivedHeader H WITH (NOLOCK) INNER JOIN SdlGoodsReceivedDetail D " +
                                      "WITH (NOLOCK) ON H.OrderNumber = D.OrderNumber WHERE D.ProductID = P.ProductID AND H.DateTimeReceived>@Date))))) " +
                                      "ORDER BY P.VenueID, P.DispSequence, P.ProductTypeID ,P.Name";

                // The handler is disposed at the end of this block, which is after the reader has
                // been fully consumed into the DataTable.
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlCmd);
                    // One @Date parameter serves both EXISTS subqueries, so transactions and goods
                    // receipts are compared against the same ESD start date.
                    DB.AddParameter("@Date", DbType.DateTime, DBUtils.SQLSetDateTimeParm(SdlCache.Interfaces.ESDStartDate),
                        ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    using (var rdr = await DB.ExecuteReader(true))
                    {
                        // Load reads every row before the reader's using block closes it; mapping
                        // then works only on in-memory data.
                        dt.Load(rdr);
                    }
                }
                // With no matching rows the collection is simply empty and the loop adds nothing.
                if (dt.Rows != null)
                    foreach (DataRow r in dt.Rows)
                    {
                        // Every column is read by ordinal, so these indexes must match the SELECT
                        // list exactly. Inserting a column in the middle of the query shifts every
                        // later index and silently mismaps fields.
                        int pid = Convert.ToInt32(r[0]);
                        // The model is built from VenueID (column 2) and ProductID. Columns read
                        // without a DBNull check are expected to be non-null; a DBNull there makes
                        // Convert throw InvalidCastException, which lands in the catch block.
                        // Nullable IDs default to -1, amounts to 0 and texts to an empty string.
                        var sp = new SdhProductModel(Convert.ToInt32(r[2]), pid)
                        {
                            ProductID = pid,
                            ProductTypeID = Convert.ToInt32(r[1]),
                            IsActive = Convert.ToBoolean(r[3]),
                            IsTaxable = Convert.ToBoolean(r[4]),
                            IsHidden = Convert.ToBoolean(r[6]),
                            Name = Convert.ToString(r[8]),
                            Description = r[9] == DBNull.Value ? "" : Convert.ToString(r[9]),
                            DateCreated = Convert.ToDateTime(r[10]),
                            DisplaySequence = (Convert.ToInt32(r[11])),
                            ForeColorR = Convert.ToByte(r[12]),
                            ForeColorG = Convert.ToByte(r[13]),
                            ForeColorB = Convert.ToByte(r[14]),
                            BackColorR = Convert.ToByte(r[15]),
                            BackColorG = Convert.ToByte(r[16]),
                            BackColorB = Convert.ToByte(r[17]),
                            ImageIndex = Convert.ToInt32(r[18]),
                            Postings = r[19] == DBNull.Value ? "" : Convert.ToString(r[19]),

                            ProductStatusID = r[20] == DBNull.Value ? -1 : Convert.ToInt32(r[20]),
                            CostPerc = r[21] == DBNull.Value ? 0 : Convert.ToDecimal(r[21]),
                            IsCustomRatePackage = Convert.ToBoolean(r[22]),
                            Image1ID = r[23] == DBNull.Value ? -1 : Convert.ToInt32(r[23]),
                            Image2ID = r[24] == DBNull.Value ? -1 : Convert.ToInt32(r[24]),
                            Image3ID = r[25] == DBNull.Value ? -1 : Convert.ToInt32(r[25]),
                            Image4ID = r[26] == DBNull.Value ? -1 : Convert.ToInt32(r[26]),
                            ExcludeFromSurveys = Convert.ToBoolean(r[27]),
                            SubCategoryID = r[28] == DBNull.Value ? -1 : Convert.ToInt32(r[28]),
                            IsStockItem = Convert.ToBoolean(r[29]),
                            PackageName = Convert.ToString(r[30]),
                            NumUnitsInPackage = r[31] == DBNull.Value ? 0 : Convert.ToInt32(r[31]),
                            TransferPackageOnly = Convert.ToBoolean(r[32]),
                            ProfitMargin = r[33] == DBNull.Value ? 0 : Convert.ToDouble(r[33]),
                            ReOrderLevel = r[34] == DBNull.Value ? 0 : Convert.ToInt32(r[34]),
                            PackagesOnHand = Convert.ToInt32(r[35]),
                            NeverSold = Convert.ToBoolean(r[36]),
                            ResponsibleEmployee1ID = r[37] == DBNull.Value ? -1 : Convert.ToInt32(r[37]),
                            ResponsibleEmployee2ID = r[38] == DBNull.Value ? -1 : Convert.ToInt32(r[38])

                        };


                        // StorageAreas is a comma-separated list of integers. A DBNull converts to
                        // an empty string, which splits into one empty token that the filter below
                        // drops. For example, "3,,7" yields [3, 7]; a non-numeric token makes
                        // Convert.ToInt32 throw FormatException.
                        var ss = Convert.ToString(r[39]).Split(',');
                        var sl = new List<int>();
                        if (ss != null)
                            foreach (var t in ss.Where(t => !string.IsNullOrEmpty(t)))
                            {
                                sl.Add(Convert.ToInt32(t));
                            }


                        sp.StorageAreas = sl;


                        // SellingOptions is also comma-separated, but a token is kept only if an
                        // active option in SdlCache.SellingOptions has that CommentID. For
                        // example, "2,5" with option 2 active and option 5 inactive gives [2].
                        // When the cache is empty, the list stays empty.
                        ss = Convert.ToString(r[40]).Split(',');
                        var lsl = new List<int>();
                        if (ss != null && SdlCache.SellingOptions.Count > 0)
                            foreach (var t in ss)
                            foreach (SellingOptionsModel m in SdlCache.SellingOptions)
                            {
                                // The empty-string test runs first so that the && short-circuits
                                // and Convert.ToInt32 is never called on an empty token. Each
                                // token is compared with every cached option, so a CommentID that
                                // appears in several active cache entries is added once per match.
                                if (!string.IsNullOrEmpty(t) && m.CommentID == Convert.ToInt32(t) && m.IsActive)
                                {
                                    lsl.Add(Convert.ToInt32(t));
                                }
                            }
                        sp.SellingOptions = lsl;

                        sp.IsRecipe = Convert.ToBoolean(r[41]);
                        sp.CanBeSoldSmallerUnits = Convert.ToBoolean(r[42]);
                        sp.NeverSoldSmallerUnits = Convert.ToBoolean(r[43]);
                        sp.OnlySoldSmallerUnits = Convert.ToBoolean(r[44]);
                        sp.SmallUnitsProductID = r[45] == DBNull.Value ? -1 : Convert.ToInt32(r[45]);

                        sp.MasterProductID = r[46] == DBNull.Value ? -1 : Convert.ToInt32(r[46]);
                        sp.Responsible_UserID = r[47] == DBNull.Value ? -1 : Convert.ToInt32(r[47]);
                        sp.MeasurementTypeID = r[48] == DBNull.Value ? 0 : Convert.ToInt32(r[48]);
                        sp.SalesQuantity = r[49] == DBNull.Value ? 0 : Convert.ToDecimal(r[49]);
                        sp.IsSmallProduct = Convert.ToBoolean(r[50]);
                        sp.NeverIssued = Convert.ToBoolean(r[51]);
                        sp.OwnWebsiteProduct = Convert.ToBoolean(r[52]);
                        sp.SubCategoryID2 = r[53] == DBNull.Value ? -1 : Convert.ToInt32(r[53]);
                        sp.SubCategoryID3 = r[54] == DBNull.Value ? -1 : Convert.ToInt32(r[54]);
                        sp.SubCategoryID4 = r[55] == DBNull.Value ? -1 : Convert.ToInt32(r[55]);
                        sp.SubCategoryID5 = r[56] == DBNull.Value ? -1 : Convert.ToInt32(r[56]);
                        sp.CategoryID2 = r[57] == DBNull.Value ? -1 : Convert.ToInt32(r[57]);
                        sp.CategoryID3 = r[58] == DBNull.Value ? -1 : Convert.ToInt32(r[58]);
                        sp.CategoryID4 = r[59] == DBNull.Value ? -1 : Convert.ToInt32(r[59]);
                        sp.CategoryID5 = r[60] == DBNull.Value ? -1 : Convert.ToInt32(r[60]);
                        sp.MiniBarCategoryID = r[61] == DBNull.Value ? -1 : Convert.ToInt32(r[61]);
                        sp.MiniBarStorageAreaID = r[62] == DBNull.Value ? -1 : Convert.ToInt32(r[62]);
                        sp.Price = r[63] == DBNull.Value ? -1 : Convert.ToDecimal(r[63]);
                        sp.CanBePurchased = Convert.ToBoolean(r[64]);
                        sp.IsBulkProduct = Convert.ToBoolean(r[65]);
                        sp.MeasurementID = r[66] == DBNull.Value ? -1 : Convert.ToInt32(r[66]);
                        sp.MealCategoryID = r[67] == DBNull.Value ? -1 : Convert.ToInt32(r[67]);
                        sp.BarCode = r[68] == DBNull.Value ? "" : Convert.ToString(r[68]);
                        sp.CostPrice = r[69] == DBNull.Value ? 0 : Convert.ToDecimal(r[69]);
                        // A missing cost-price date becomes the smallest value SQL Server's
                        // datetime type can hold, not DateTime.MinValue. That keeps the value
                        // storable if it is written back.
                        sp.CostPriceDate = r[70] != DBNull.Value ? Convert.ToDateTime(r[70]) : System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                        sp.MaySwopInPos = Convert.ToBoolean(r[71]);
                        sp.StartTime = r[72] == DBNull.Value ? "" : Convert.ToString(r[72]);
                        sp.EndTime = r[73] == DBNull.Value ? "" : Convert.ToString(r[73]);
                        sp.BookingIntervalID = r[74] == DBNull.Value ? -1 : Convert.ToInt32(r[74]);

                        //scale stuff
                        sp.ScaleProductID = r[75] == DBNull.Value ? -1 : Convert.ToInt32(r[75]);
                        sp.ScaleProductPrice = r[76] == DBNull.Value ? 0 : Convert.ToDecimal(r[76]);
                        // A null font value falls back to 7 here and to 3 on the next line,
                        // instead of the 0 or -1 used for other missing numbers.
                        sp.ScaleFont1 = r[77] == DBNull.Value ? 7 : Convert.ToInt32(r[77]);
                        sp.ScaleFont2 = r[78] == DBNull.Value ? 3 : Convert.ToInt32(r[78]);

                        // Column 79 is the literal (SELECT 0) in the query, so for these rows
                        // TransExist always ends up false.
                        sp.TransExist = r[79] != DBNull.Value && (Convert.ToInt32(r[79]) > 0);

                        sp.CanBeSoldAsDouble = r[80] != DBNull.Value && Convert.ToBoolean(r[80]);
                        // Column 81 is likewise the literal (SELECT 0), so Purchased is always
                        // false in this result.
                        sp.Purchased = r[81] != DBNull.Value && Convert.ToInt32(r[81]) > 0;
                        sp.IsPortioned = r[82] != DBNull.Value && Convert.ToBoolean(r[82]);
                        sp.Portions = r[83] == DBNull.Value ? 0 : Convert.ToInt32(r[83]);
                        // Unlike the portion flags just above, these three booleans have no DBNull
                        // guard.
                        sp.CanBeSoldAsPortions = Convert.ToBoolean(r[84]);
                        sp.NeverSoldAsPortions = Convert.ToBoolean(r[85]);
                        sp.OnlySoldAsPortions = Convert.ToBoolean(r[86]);
                        sp.PortionedProductID = r[87] == DBNull.Value ? -1 : Convert.ToInt32(r[87]);

                        sp.PermitWithinRecipe = Convert.ToBoolean(r[88]);
                        sp.SoldViaScale = Convert.ToBoolean(r[89]);
                        sp.LocationID = r[90] == DBNull.Value ? -1 : Convert.ToInt32(r[90]);
                        sp.OnlineOrdering = Convert.ToBoolean(r[91]);
                        sp.RRP = r[92] == DBNull.Value ? 0 : Convert.ToDecimal(r[92]);
                        sp.MaySwopForActivity = Convert.ToBoolean(r[93]);

                        // ESD
                        sp.ESDGoodsCode = r[94] == DBNull.Value ? "" : Convert.ToString(r[94]);
                        sp.ESDIsService = Convert.ToBoolean(r[95]);
                        sp.ESDCategoryCode = r[96] == DBNull.Value ? "" : Convert.ToString(r[96]);
                        sp.ESDMeasureUnit = r[97] == DBNull.Value ? "" : Convert.ToString(r[97]);
                        sp.ESDName = r[98] == DBNull.Value ? "" : Convert.ToString(r[98]);
                        sp.QuickCharge = Convert.ToBoolean(r[99]);
                        sp.ESDInsurance = Convert.ToBoolean(r[100]);
                        sp.ESDVATCategoryCode = r[101] == DBNull.Value ? "" : Convert.ToString(r[101]);
                        sp.ESDIPLCategoryCode = r[102] == DBNull.Value ? "" : Convert.ToString(r[102]);
                        sp.ESDTLCategoryCode = r[103] == DBNull.Value ? "" : Convert.ToString(r[103]);
                        sp.ESDExciseCategoryCode = r[104] == DBNull.Value ? "" : Convert.ToString(r[104]);
                        sp.ESDClassCode = r[105] == DBNull.Value ? "" : Convert.ToString(r[105]);
                        sp.ESDOrigin = r[106] == DBNull.Value ? "" : Convert.ToString(r[106]);
                        sp.ESDPackageUnit = r[107] == DBNull.Value ? "" : Convert.ToString(r[107]);
                        // ProductTypeType comes from the inner-joined type table, so a product
                        // with no matching type row never reaches this point. A null value maps to
                        // NotSet. Any other integer is cast directly, even one that is not defined
                        // in the enum.
                        sp.ProductTypeType = r[108] == DBNull.Value ? ProductTypeTypes.NotSet : (ProductTypeTypes)Convert.ToInt32(r[108]);
                        // Rows are added in the query's ORDER BY order: venue, then display
                        // sequence, then type, then name.
                        mProducts.Add(sp);

                    }

            }
            catch (Exception ex)
            {
                // The error is logged under the active venue's ID with an empty message and the
                // exception attached. The throw that follows keeps the original stack trace.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw;
            }
            // Reached only when every row mapped without error; otherwise the exception propagates
            // and no list is returned.
            return mProducts;
        }
    }
}
