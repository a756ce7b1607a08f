/*
 * Builds product lists for point-of-sale terminals and for sync, and edits transactions to swap
 * POS charges onto a reservation charge or to record recipe exclusions with an optional credit.
 * Products come from SdhProduct, the SdlCache product cache or terminal display sequences. They
 * pass through one of two mayShow filters with the same rules, then are mapped into
 * ProductSyncModel or POSProductModel. The swop and exclusion paths load transactions through
 * SdhTransaction, rewrite their fields and taxes, and save them with EditTransaction. The
 * exclusion path first creates a negative credit transaction when any excluded item is credited.
 * Apart from mapToSyncModel, every method with a catch block logs against SdlCache.ActiveVenue and
 * rethrows the error wrapped in a new Exception.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
//using BelraBex.Point_Of_Sale.Extentions;
using DatabaseHandlers.DatabaseInterface;
using System.Data;
//using Rooms.Package;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// Has no fields, so calls share no instance state. Only GetDataAsync and its helpers need an
    /// instance; the other public members are static.
    /// </summary>
    public class ProductsController
    {
        /// <summary>
        /// Returns two filtered lists: SalesProducts from the POS sales-product query and Products
        /// from the whole cached product set. Both are marked with a ReturnedType that is looked up
        /// through a different product-type table for each list.
        /// </summary>
        public async Task<ProductToSyncModel> GetDataAsync()
        {
            // Both lists are created before the try block, so a successful call never returns a
            // null list, even when a source is null.
            var productstoSync = new ProductToSyncModel();
            productstoSync.SalesProducts = new List<ProductSyncModel>();
            productstoSync.Products = new List<ProductSyncModel>();
            try
            {
                // The -1 and true arguments are passed as they stand. A null result skips the
                // sales list and leaves it empty.
                var pProducts = await getSyncProducts();
                if (pProducts != null)
                {
                    foreach (var product in pProducts)
                    {
                        if (mayShow(product))
                        {
                            productstoSync.SalesProducts.Add(mapToSyncModel(product, true));
                        }
                    }
                }

                // Reads the shared cache instead of querying, so this list is only as current as
                // SdlCache.Products.
                var cProducts = SdlCache.Products;
                if (cProducts != null)
                {
                    foreach (var product in cProducts)
                    {
                        if (mayShow(product))
                        {
                            productstoSync.Products.Add(mapToSyncModel(product, false));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reading SdlCache.ActiveVenue.VenueID here assumes an active venue is set;
                // otherwise logging itself throws inside the catch.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                    , LordaliaLogType.SDHSqlError
                    , "Could not get products data async: "
                    , ex);
                // Wrapping keeps the original exception as InnerException, so callers can still
                // reach the database error.
                throw new Exception("Could not get products data async", ex);
            }

            return productstoSync;
        }

        /// <summary>
        /// Copies product fields into a sync model. pIsSales picks the sales product-type table or
        /// the general one when deciding whether the product's type is a returned category.
        /// </summary>
        ProductSyncModel mapToSyncModel(Infrastructure.Common.Models.SdhProductModel pProduct
            , bool pIsSales)
        {
            // This empty model is what gets returned if the mapping below throws, because the
            // catch logs and does not rethrow.
            var p = new ProductSyncModel();
            try
            {
                // IsStockItem is true for small products even when IsStockItem is false on the
                // source. The GetSalesProductType and GetProductType results are dereferenced
                // without a null check, so an unknown ProductTypeID throws and falls into the
                // catch.
                p = new ProductSyncModel()
                {
                    ProductID = pProduct.ProductID,
                    ProductTypeID = pProduct.ProductTypeID,
                    Name = pProduct.Name,
                    Description = pProduct.Description,
                    SubCategoryID = pProduct.SubCategoryID,
                    SubCategoryID2 = pProduct.SubCategoryID2,
                    SubCategoryID3 = pProduct.SubCategoryID3,
                    SubCategoryID4 = pProduct.SubCategoryID4,
                    SubCategoryID5 = pProduct.SubCategoryID5,
                    IsStockItem = pProduct.IsStockItem || pProduct.IsSmallProduct,
                    NeverSold = pProduct.NeverSold,
                    IsSmallProduct = pProduct.IsSmallProduct,
                    IsRecipe = pProduct.IsRecipe,
                    OnlySoldSmallerUnits = pProduct.OnlySoldSmallerUnits,
                    MasterProductID = pProduct.MasterProductID,
                    CategoryID2 = pProduct.CategoryID2,
                    CategoryID3 = pProduct.CategoryID3,
                    CategoryID4 = pProduct.CategoryID4,
                    CategoryID5 = pProduct.CategoryID5,
                    IsPortioned = pProduct.IsPortioned,
                    PortionedProductID = pProduct.PortionedProductID,
                    SoldViaScale = pProduct.SoldViaScale,
                    SmallUnitsProductID = pProduct.SmallUnitsProductID,
                    IsBulkProduct = pProduct.IsBulkProduct,
                    MeasurementTypeID = pProduct.MeasurementTypeID,
                    SalesQuantity = pProduct.SalesQuantity,
                    ScaleProductID = pProduct.ScaleProductID,
                    RRP = pProduct.RRP,
                    SellingOptions = pProduct.SellingOptions,
                    CanBeSoldAsDouble = pProduct.CanBeSoldAsDouble,
                    BarCode = pProduct.BarCode,
                    ReturnedType = pIsSales ?
                        SdhProductType.GetSalesProductType(pProduct.ProductTypeID).IsReturnedCategory ? ReturnedTypes.Returned : ReturnedTypes.Sales
                        : SdhProductType.GetProductType(pProduct.ProductTypeID).IsReturnedCategory ? ReturnedTypes.Returned : ReturnedTypes.Sales,
                    QuickCharge = pProduct.QuickCharge,
                    IsActive = pProduct.IsActive
                };

            }
            catch (Exception ex)
            {
                // Logs pProduct.ToString(), so a null pProduct would throw again here instead of
                // being logged.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                    , LordaliaLogType.SDHSqlError
                    , "Could not map products to model with product: " + pProduct.ToString()
                    , ex);
            }
            // Returns the mapped model or, after a caught failure, the empty one from the start.
            return p;
        }

        /// <summary>
        /// Materialises the sales-product query into a List so the caller can enumerate it and test
        /// it against null.
        /// </summary>
        async Task<List<Infrastructure.Common.Models.SdhProductModel>> getSyncProducts()
        {
            var sProducts = await SdhProduct.GetPOSSalesProducts(-1, -1, true, -1);
            return sProducts.ToList();
        }

        /// <summary>
        /// Builds one POS model for a product with no price text and zero stock, so mapToClass sets
        /// Price to 0. The product's own type is used as the selected category.
        /// </summary>
        public static async Task<POSProductModel> GetPOSProduct(int pProductID)
        {
            var productModel = SdhProduct.GetProduct(pProductID);
            var pProductTypeID = productModel.ProductTypeID;
            // The rate type is looked up for the current date, with -1 passed as the second
            // argument.
            var pRateType = await SdhMonthRates.GetRateType(pProductID, -1, Methods.GetCurrentDate());
            return mapToClass(productModel, 0.00m, "", pProductTypeID, pRateType);
        }

        /// <summary>
        /// Returns the products shown on a terminal, in its display sequence order, each with its
        /// price for pRateNameID on the current date.
        /// </summary>
        public static async Task<List<POSProductModel>> GetProducts(int pTerminalID, int pRateNameID, bool pIncludeSubCategories)
        {
            var products = new List<POSProductModel>();

            try
            {

                // Collects the terminal's products unordered. pIncludeSubCategories is passed
                // through.
                var unSequencedProducts = await StockDisplaySequences.ProductSequences.GetProducts
                    (pTerminalID, -1, -1, pIncludeSubCategories);
                // The sequence ordering uses the same terminal and -1 filters as the fetch above,
                // so both calls must agree on these arguments.
                var orderedProducts = await StockDisplaySequences.ProductSequences.OrderBySequence(pTerminalID, -1, -1, unSequencedProducts);
                // Prices for every ordered product are fetched in one call, including products the
                // filters below drop.
                var PriceModel = await getProductPrices(orderedProducts.Select(P => P.ProductID).ToList(), pRateNameID);

                if (orderedProducts.Count > 0)
                {
                    foreach (var P in orderedProducts)
                    {
                        // Inactive products are skipped before the display rules run.
                        if (P.IsActive)
                        {
                            decimal avail;

                            // The static overload always sets avail to 0, so StockOnHand on every
                            // returned model is 0.
                            if (mayShow(P, out avail))
                            {
                                // Matches the price row by ProductID. The result is dereferenced
                                // on the next line, so every shown product needs a row in
                                // PriceModel.
                                var price = PriceModel.Find(PP => PP.ProductID == P.ProductID);
                                // The price is turned into text and parsed back to a decimal in
                                // mapToClass. That round trip goes through the current culture on
                                // both sides.
                                products.Add(mapToClass(P, avail, price.Price.ToString(), P.ProductTypeID, price.RateType));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                    , LordaliaLogType.SDHSqlError
                    , "Could not Get Products"
                    , ex);
                throw new Exception("Could not Get Products", ex);
            }

            return products;
        }

        /// <summary>
        /// Thin async pass-through that returns the product IDs of a recipe as of pForDate.
        /// </summary>
        public static async Task<List<int>> GetPOSRecipeProductIDs(int pRecipeID, DateTime pForDate)
        {

            return await Recipes.GetRecipeProductIDs(pRecipeID, pForDate);

        }

        /// <summary>
        /// Passes the name straight to SdhProduct; the parameter name does not limit it to rooms.
        /// </summary>
        public static string GetPOSProductDescriptionByName(string pRoomName)
        {
            return SdhProduct.GetProductDescriptionByName(pRoomName);
        }

        /// <summary>
        /// Rules for whether a product is offered for sale; the instance mayShow below repeats
        /// them, so both must change together. Checks run in order and the first match decides. A
        /// product with a master is shown only when the master is missing or names it as its
        /// small-units or portioned product. For example, master 10 has SmallUnitsProductID 11:
        /// product 11 (master 10) is shown, product 12 (master 10) is hidden.
        /// </summary>
        static bool mayShow(SdhProductModel pProduct, out decimal pAvail)
        {
            // pAvail is never set to anything but 0 here, whatever the outcome.
            pAvail = 0;

            if (pProduct.IsPortioned)
            {
                return false;
            }

            // Never-sold products stay visible only when sold via scale.
            if (pProduct.NeverSold && !pProduct.SoldViaScale)
            {
                return false;
            }

            if (pProduct.OnlySoldSmallerUnits)
            {
                return false;
            }

            // A small-units product must point at a master; without one it is hidden.
            if (pProduct.IsSmallProduct && pProduct.MasterProductID <= 0)
            {
                return false;
            }

            // Recipes are shown before the master check, so a recipe with a MasterProductID skips
            // that lookup.
            if (pProduct.IsRecipe)
            {
                return true;
            }

            // This costs one product lookup per product that has a master.
            if (pProduct.MasterProductID > 0)
            {
                var mp = SdhProduct.GetProduct(pProduct.MasterProductID);
                // A master that cannot be found does not hide the product; control falls through
                // to true.
                if (mp != null
                    && mp.SmallUnitsProductID != pProduct.ProductID
                    && mp.PortionedProductID != pProduct.ProductID)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets POS prices for the given IDs under pRateNameID, using the current date.
        /// </summary>
        static async Task<List<POSProductPrice>> getProductPrices(List<int> pProductIDs, int pRateNameID)
        {

            return await SdhMonthRates.GetPOSProductsPricesForDate(pRateNameID, pProductIDs, Methods.GetCurrentDate());
        }

        /// <summary>
        /// Works out whole sellable units in a storage area. The balance is read in small units or
        /// normal units, then scaled: bulk KG divides by 1000 and bulk Tonne by 1000000. Other
        /// non-small products with a positive SalesQuantity divide by it.
        /// </summary>
        static async Task<decimal> getStockUnits(Infrastructure.Common.Models.SdhProductModel pProduct
            , int pStorageAreaID)
        {
            var avail = default(decimal);


            // Small products read their balance through a separate smaller-unit query.
            if (pProduct.IsSmallProduct)
            {
                avail = await SdhProduct.GetCurrentBalanceInStorageAreaForSmaillerUnit
                    (pProduct.ProductID, pStorageAreaID);
            }
            else
            {
                avail = await SdhProduct.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID, null, null);
            }

            // Bulk products with another measurement type keep the raw balance. The SalesQuantity
            // division is never used for bulk products.
            if (pProduct.IsBulkProduct)
            {
                // For example, a KG bulk balance of 2500 becomes 2.5, then 2 after flooring.
                if (pProduct.MeasurementTypeID == (int)MeasurementType.KG)
                {
                    avail = avail / 1000;
                }
                else if (pProduct.MeasurementTypeID == (int)MeasurementType.Tonne)
                {
                    avail = avail / 1000000;
                }
            }
            else if(pProduct.SalesQuantity > 0 && pProduct.IsSmallProduct == false)
            {
                // For example, a balance of 20 with SalesQuantity 6 gives 3.33, floored to 3. The
                // SalesQuantity > 0 check guards against dividing by zero.
                avail = avail / pProduct.SalesQuantity;
            }

            // Math.Floor rounds toward negative infinity, so a negative balance of -0.5 becomes
            // -1, not 0.
            return Math.Floor(avail);

        }

        /// <summary>
        /// Lists each product line of a recipe, as of today, with Exclude and Credit both unset.
        /// The result is edited and then handed to CreateRecipeExclusions.
        /// </summary>
        public static async Task<List<RecipeExclusionsStruct>> LoadRecipeExclusionsList(int pRecipeID)
        {
            var recipeList = new List<RecipeExclusionsStruct>();
            try
            {
                // The recipe is loaded for the current date, so its lines and cost prices are the
                // ones in effect today.
                var recipe = await Recipes.Load(pRecipeID, Methods.GetCurrentDate());

                foreach (var p in recipe.Products)
                {
                    // The item is a struct, so each loop pass starts from a fresh default value.
                    var item = default(RecipeExclusionsStruct);
                    var prod = SdhProduct.GetProduct(p.ProductId);

                    item.ProductID = p.ProductId;
                    item.Exclude = false;
                    item.Credit = false;
                    item.CostPrice = p.CostPrice;
                    item.Product = prod.Name;
                    // UnitPrice holds the line cost, not the per-unit cost. For example, a
                    // CostPrice of 2.50 with 4 Units gives 10.00.
                    item.UnitPrice = p.CostPrice * p.Units;
                    recipeList.Add(item);
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                    , LordaliaLogType.SDHSqlError
                    , "Could not get recipe exclusions list: "
                    , ex);
                throw new Exception("Could not get recipe exclusions list", ex);
            }
            return recipeList;
        }

        /// <summary>
        /// Passes the barcode and EAN code straight to SdhProduct.
        /// </summary>
        public static Infrastructure.Common.Models.SdhProductModel GetProductFromBarCode(string pBarCode, int pEANCode)
        {
            return SdhProduct.GetProductFromBarCode(pBarCode, pEANCode);
        }

        /// <summary>
        /// Turns transactions into swop candidates. It keeps only those with ProductID of at least
        /// 1000 whose product exists, is active and is sold, and whose transaction is not yet
        /// consumed.
        /// </summary>
        public static List<PosSwopDetails> LoadPosSwopProducts(List<SdhTransactionModel> pTrans)
        {
            var posProducts = new List<PosSwopDetails>();
            try
            {
                // Null or empty input returns an empty list instead of throwing.
                if (pTrans == null || pTrans.Count <= 0)
                {
                    return posProducts;
                }

                // Reassigns the parameter to a filtered copy; the caller's list is not changed.
                pTrans = pTrans.Where(a => a.ProductID >= 1000).ToList();

                if (pTrans.Count <= 0)
                {
                    return posProducts;
                }

                foreach (var t in pTrans)
                {
                    var pos = SdhProduct.GetProduct(t.ProductID);

                    // A ConsumedIndicator set here means the transaction was already swopped.
                    // SwopPosProducts sets that flag.
                    if (pos != null && pos.IsActive && !pos.NeverSold && !t.ConsumedIndicator)
                    {
                        var item = default(PosSwopDetails);
                        item.ProductID = pos.ProductID;
                        item.Name = pos.Name;
                        // The cast truncates a decimal quantity, so 2.7 becomes 2. Amount is still
                        // copied unchanged from the transaction.
                        item.Qty = (int)t.Quantity;
                        item.UnitPrice = t.UnitPrice;
                        item.Amount = t.Amount;
                        item.TransactionID = t.TransactionID;
                        posProducts.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                    , LordaliaLogType.SDHSqlError
                    , "Could not get pos swop products: "
                    , ex);
                throw new Exception("Could not get pos swop products", ex);
            }
            return posProducts;
        }

        /// <summary>
        /// Moves each chosen POS transaction onto the reservation transaction pResTransactionsID
        /// and marks it consumed. It then recomputes its amount and first tax, saves it, and
        /// finally cancels the reservation transaction. The returned flag reflects only that
        /// cancellation.
        /// </summary>
        public static async Task<bool> SwopPosProducts(List<PosSwopDetails> pPosProducts,
            int pResTransactionsID, bool pDoAutoAdjust, int pActiveUserID)
        {

            var saved = false;


            try
            {
                // The reservation transaction supplies the package, reservation, account, contact
                // and effective date for every swopped item.
                var selectedRESTransaction = await SdhTransaction.Load(pResTransactionsID, null, null);

                foreach (var posTran in pPosProducts)
                {
                    var loadedPosTransaction = await SdhTransaction.Load(posTran.TransactionID, null, null);
                    // Marking it consumed keeps the transaction out of later LoadPosSwopProducts
                    // results.
                    loadedPosTransaction.ConsumedIndicator = true;
                    loadedPosTransaction.PackageID = selectedRESTransaction.PackageID;
                    loadedPosTransaction.ReservationID = selectedRESTransaction.ReservationID;
                    loadedPosTransaction.ConfResID = selectedRESTransaction.ConfResID;

                    // Conference reservations always use the "Conf" terminal. Otherwise the
                    // terminal depends on two app permission checks.
                    if (selectedRESTransaction.ConfResID > 0)
                    {
                        loadedPosTransaction.TerminalID = "Conf";
                    }
                    else
                    {
                        // The app IDs 128 and 2 are passed as they stand. "Conf" is chosen only
                        // when the first is allowed and the second is not.
                        var canAllCategories = await Devices.MayExecuteApp(128);

                        if (canAllCategories == true &&
                            await Devices.MayExecuteApp(2) == false)
                        {
                            loadedPosTransaction.TerminalID = "Conf";
                        }
                        else
                        {
                            loadedPosTransaction.TerminalID = "Acc";
                        }
                    }

                    loadedPosTransaction.AccountID = selectedRESTransaction.AccountID;
                    loadedPosTransaction.ContactID = selectedRESTransaction.ContactID;
                    loadedPosTransaction.DateEffective = selectedRESTransaction.DateEffective;
                    loadedPosTransaction.IsCashSale = false;

                    // With auto-adjust, the item takes the reservation transaction's Amount
                    // instead of its own price.
                    if (pDoAutoAdjust)
                    {
                        loadedPosTransaction.Amount = selectedRESTransaction.Amount;
                        // Unit price is derived from the amount. For example, 90 over quantity 3
                        // gives 30. A quantity of 0 or less divides by 1.
                        loadedPosTransaction.UnitPrice = selectedRESTransaction.Amount /
                                                         (loadedPosTransaction.Quantity > 0
                                                             ? loadedPosTransaction.Quantity
                                                             : 1);
                    }
                    else
                    {
                        // Without auto-adjust, the amount is rebuilt from the swop details. For
                        // example, Qty 2 at 15 gives 30.
                        loadedPosTransaction.Amount = posTran.Qty * posTran.UnitPrice;
                        loadedPosTransaction.UnitPrice = posTran.UnitPrice;
                    }

                    #region Do Taxes

                    List<TaxInfo> taxInfos = null;
                    // Tax setup is read from the transaction's category when positive, otherwise
                    // from the product's type, for the new reservation.
                    taxInfos = await SdhTaxes.GetTaxInfos(loadedPosTransaction.CategoryID > 0 ? loadedPosTransaction.CategoryID : SdhProduct.GetProductTypeID(loadedPosTransaction.ProductID)
                        , loadedPosTransaction.ReservationID);

                    if (taxInfos != null)
                    {
                        for (var i = 0; i < taxInfos.Count; i++)
                        {
                            // Only the first tax info is used, and only when active. Any further
                            // entries are read but not applied.
                            if (i == 0)
                            {
                                if (taxInfos[i].mIsActive)
                                {
                                    var isLongStay = false;
                                    var taxLabel = loadedPosTransaction.TaxLabel;
                                    loadedPosTransaction.Tax1ID = taxInfos[i].mTaxID;
                                    // CalculateTax reports long-stay status and may rewrite the
                                    // tax label through its out and ref parameters. Both are
                                    // stored back on the transaction.
                                    loadedPosTransaction.Tax1 = SdhTaxes.CalculateTax(out isLongStay, loadedPosTransaction.Amount, taxInfos[i].mTaxID
                                        , loadedPosTransaction.ProductID, loadedPosTransaction.DateEffective, ref taxLabel, loadedPosTransaction.Quantity
                                        , false, loadedPosTransaction.RateNameID);
                                    loadedPosTransaction.Tax1Perc = taxInfos[i].mPercentage;
                                    loadedPosTransaction.IsLongStay = isLongStay;
                                    loadedPosTransaction.TaxLabel = taxLabel;
                                }
                            }
                        }
                    }

                    #endregion

                    // Each item is saved inside the loop, so a failure partway leaves earlier
                    // items already moved.
                    loadedPosTransaction = await SdhTransaction.EditTransaction(loadedPosTransaction, "Swopped for Pre-Charged Reservation Product"
                        , pActiveUserID);

                }

                // Cancellation happens only after every item has been saved.
                saved = await SdhTransaction.CancelTransaction(selectedRESTransaction, "Replaced Product in POS", pActiveUserID);
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                    , LordaliaLogType.SDHSqlError
                    , "Could not swop pos products: "
                    , ex);
                throw new Exception("Could not swop pos products", ex);
            }
            return saved;
        }

        /// <summary>
        /// Records which recipe lines of transaction pTranID were excluded. When any excluded line
        /// is also credited, it first creates a credit transaction and links it. Returns the
        /// transaction's Saved flag, or false when nothing was saved.
        /// </summary>
        public static async Task<bool> CreateRecipeExclusions(List<RecipeExclusionsStruct> pRecipeList,
            int pProductID, int pTranID, int pActiveUserID, string pTerminalNo)
        {
            var saved = false;
            var exclusionProductIDs = new List<int>();
            var creditTransactionID = -1;
            var hasCredit = false;
            // Loaded outside the try block, so a load failure is not logged or wrapped here.
            var tran = await SdhTransaction.Load(pTranID, null, null);

            // A missing transaction returns false without touching the recipe list.
            if (tran == null)
            {
                return saved;
            }

            try
            {
                foreach (var prod in pRecipeList)
                {
                    // Credit only counts on excluded lines with a positive ProductID. A credited
                    // line that is not excluded is ignored.
                    if (prod.ProductID > 0 && prod.Exclude)
                    {
                        exclusionProductIDs.Add(prod.ProductID);

                        // Excluded IDs are added once per list entry, so duplicates in pRecipeList
                        // stay in the saved list.
                        if (prod.Credit)
                        {
                            hasCredit = true;
                        }
                    }
                }

                if (exclusionProductIDs.Count > 0)
                {
                    if (hasCredit)
                    {
                        creditTransactionID = await createCreditTransaction(pRecipeList, pProductID, tran,
                            pActiveUserID, pTerminalNo);
                    }

                    // If the credit transaction could not be created, the method stops before the
                    // exclusions are written.
                    if (hasCredit && creditTransactionID <= 0)
                    {
                        return false;
                    }

                    // The credit link is set only when a credit was made, so any existing
                    // RecipeCredit_TransactionID is otherwise left as loaded.
                    if (hasCredit)
                        tran.RecipeCredit_TransactionID = creditTransactionID;
                    tran.RecipeExclusions = exclusionProductIDs;
                    // When no line is excluded, this save is skipped and the method returns false.
                    tran = await SdhTransaction.EditTransaction(tran, "User added recipe exclusions", pActiveUserID, null, null);
                    // The Saved flag of the transaction returned by EditTransaction becomes the
                    // result.
                    saved = tran.Saved;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                    , LordaliaLogType.SDHSqlError
                    , "Could not create recipe exclusions: "
                    , ex);
                throw new Exception("Could not create recipe exclusions", ex);
            }
            return saved;
        }

        /// <summary>
        /// Returns the general product-type record for the given type ID.
        /// </summary>
        public static SdhProductTypeModel GetPOSProductType(int pTypeID)
        {
            return SdhProductType.GetProductType(pTypeID);
        }

        /// <summary>
        /// Creates and saves a negative debit for the cost of every recipe line marked both Exclude
        /// and Credit. It copies tab, product, category, storage area, account and contact details
        /// from the original transaction and returns the new TransactionID.
        /// </summary>
        static async Task<int> createCreditTransaction(List<RecipeExclusionsStruct> pRecipeList,
            int pProductID, SdhTransactionModel pTran, int pActiveUserID, string pTerminalNo)
        {
            // Starts from a Debits transaction for the active venue; the negative amount set below
            // is what makes it a credit.
            var creditTran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Debits);
            creditTran.Quantity = 1;
            creditTran.Comments = "(CR) " + pTran.Comments;
            creditTran.IsPOSPrinted = true;
            creditTran.POSTerminalID = pTerminalNo;
            creditTran.DateEffective = Methods.GetCurrentDate();
            creditTran.PosTabID = pTran.PosTabID;
            creditTran.ProductID = pTran.ProductID;
            creditTran.CategoryID = pTran.CategoryID;
            creditTran.StorageAreaID = pTran.StorageAreaID;
            creditTran.Room_ProductID = pTran.Room_ProductID;
            creditTran.AccountID = pTran.AccountID;
            creditTran.ContactID = pTran.ContactID;
            creditTran.StockUpdated = false;
            // These stock flags mark the credit as excluded from stock and already processed.
            creditTran.StockExcluded = true;
            creditTran.IsStockProcessed = true;

            foreach (var p in pRecipeList)
            {
                // The same Exclude-and-Credit test used to set hasCredit in
                // CreateRecipeExclusions.
                if (p.Exclude && p.Credit)
                {
                    // pProductID is used as the recipe ID here, so the recipe is reloaded for each
                    // credited line. Lines not found in that recipe add nothing.
                    var prod = await getRecipeProduct(pProductID, p.ProductID);

                    if (prod.HasValue)
                    {
                        var val = prod.Value;
                        creditTran.Amount += (val.CostPrice * val.Units);
                    }
                }
            }

            // Forces a negative amount whatever the sign of the sum. For example, a sum of 12.345
            // becomes -12.345.
            creditTran.Amount = Math.Abs(creditTran.Amount) * -1;
            // Rounds away from zero, so -12.345 becomes -12.35.
            creditTran.Amount = Math.Round(creditTran.Amount, 2, MidpointRounding.AwayFromZero);

            #region Taxes

            // A zero amount or an unloaded expense-type cache leaves all tax fields unset.
            if (creditTran.Amount != 0 && SdlCache.ExpenseTypes != null)
            {
                // Looks up the transaction's ExpenseTypeID, which is not assigned in this method.
                var expType = SdlCache.ExpenseTypes.Where(a => a.ExpenseTypeID == creditTran.ExpenseTypeID).ToList();

                foreach (var a in expType)
                {
                    var taxInfos = SdhTaxes.GetExpenseTaxInfos(creditTran.ExpenseTypeID);

                    // A non-taxable type or no tax infos ends the lookup with no tax.
                    if (!a.IsTaxable || taxInfos == null)
                    {
                        break;
                    }

                    for (var i = 0; i < taxInfos.Count; i++)
                    {
                        if (taxInfos[i].mIsActive)
                        {
                            // As in SwopPosProducts, only the first entry can set Tax1, and only
                            // when active.
                            if (i == 0)
                            {
                                creditTran.Tax1ID = taxInfos[i].mTaxID;
                                creditTran.Tax1 = SdhTaxes.CalculateTax(creditTran.Amount, taxInfos[i].mTaxID);
                                creditTran.Tax1Perc = taxInfos[i].mPercentage;
                            }
                        }
                    }
                    // The unconditional break means only the first matching expense type is used.
                    break;
                }
            }
            #endregion

            // Must run before the save, because the charged-by user it returns is passed to
            // SaveNewTransaction.
            var chargedByUserID = TransactionsController.SetChargedByUserID(ref creditTran, pTran.PosTabID, pActiveUserID, false);
            // The model is passed by ref, so the TransactionID read next is taken from the model
            // after the save call.
            TransactionsController.SaveNewTransaction(ref creditTran, -1, -1, creditTran.ProductID, -1, true, chargedByUserID);

            // The caller treats 0 or less as failure and stops without saving exclusions.
            return creditTran.TransactionID;
        }

        /// <summary>
        /// Loads a recipe for today and returns its first line matching pProductID, or null when
        /// none matches.
        /// </summary>
        static async Task<RecipeProductDetails?> getRecipeProduct(int pRecipeID, int pProductID)
        {
            var recipe = await Recipes.Load(pRecipeID, Methods.GetCurrentDate());

            // Dereferences recipe.Products directly, so a recipe load that returns null throws.
            foreach (var p in recipe.Products)
            {
                if (pProductID == p.ProductId)
                {
                    return p;
                }
            }

            // Nullable struct result; callers check HasValue before using it.
            return null;
        }

        /// <summary>
        /// Builds a POS model with display details, price and rate type. Price is parsed from
        /// pPriceText, and an empty or null text gives 0. A failure is logged and rethrown wrapped.
        /// </summary>
        static POSProductModel mapToClass(Infrastructure.Common.Models.SdhProductModel pProduct
            , decimal pStockOnHand, string pPriceText, int pCategoryID, RateTypeConsts pRateType)
        {
            try
            {
                // The display struct mirrors name, stock flag, stock, price text and barcode for
                // terminal display.
                var d = default(ProductDisplayStruct);
                d.Name = pProduct.Name;
                // -1 is stored as the display storage area.
                d.StorageAreaID = -1;
                d.IsStockItem = (pProduct.IsStockItem || pProduct.IsSmallProduct);
                d.StockOnHand = pStockOnHand;
                d.PriceText = pPriceText;
                d.Barcode = pProduct.BarCode;

                // Unlike mapToSyncModel, a missing sales product type is tolerated here and yields
                // ReturnedTypes.Sales.
                var sp = SalesProductType.GetSalesProductType(pProduct.ProductTypeID);

                // Convert.ToDecimal in this initializer throws on text that does not parse as a
                // decimal; that error is caught below.
                return new POSProductModel()
                {
                    ProductID = pProduct.ProductID,
                    ProductTypeID = pProduct.ProductTypeID,
                    SelectedProductTypeID = pCategoryID,
                    Name = pProduct.Name,
                    Description = pProduct.Description,
                    SubCategoryID = pProduct.SubCategoryID,
                    SubCategoryID2 = pProduct.SubCategoryID2,
                    SubCategoryID3 = pProduct.SubCategoryID3,
                    SubCategoryID4 = pProduct.SubCategoryID4,
                    SubCategoryID5 = pProduct.SubCategoryID5,
                    IsStockItem = pProduct.IsStockItem || pProduct.IsSmallProduct,
                    StockOnHand = pStockOnHand,
                    NeverSold = pProduct.NeverSold,
                    IsSmallProduct = pProduct.IsSmallProduct,
                    IsRecipe = pProduct.IsRecipe,
                    OnlySoldSmallerUnits = pProduct.OnlySoldSmallerUnits,
                    MasterProductID = pProduct.MasterProductID,
                    CategoryID2 = pProduct.CategoryID2,
                    CategoryID3 = pProduct.CategoryID3,
                    CategoryID4 = pProduct.CategoryID4,
                    CategoryID5 = pProduct.CategoryID5,
                    IsPortioned = pProduct.IsPortioned,
                    PortionedProductID = pProduct.PortionedProductID,
                    SoldViaScale = pProduct.SoldViaScale,
                    SmallUnitsProductID = pProduct.SmallUnitsProductID,
                    IsBulkProduct = pProduct.IsBulkProduct,
                    MeasurementTypeID = pProduct.MeasurementTypeID,
                    SalesQuantity = pProduct.SalesQuantity,
                    ScaleProductID = pProduct.ScaleProductID,
                    RRP = pProduct.RRP,
                    SellingOptions = pProduct.SellingOptions,
                    CanBeSoldAsDouble = pProduct.CanBeSoldAsDouble,
                    PriceText = pPriceText,
                    BarCode = pProduct.BarCode,
                    ProductDisplay = d,
                    RateType = pRateType,
                    Price = string.IsNullOrEmpty(pPriceText) ? 0 : Convert.ToDecimal(pPriceText),
                    ReturnedType = sp != null && sp.IsReturnedCategory ? ReturnedTypes.Returned : ReturnedTypes.Sales,
                    QuickCharge = pProduct.QuickCharge
                };

            }
            catch (Exception ex)
            {
                // Logged and rethrown wrapped, so a single bad product ends the whole GetProducts
                // call.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                    , LordaliaLogType.SDHSqlError
                    , "Could not map product model to class: "
                    , ex);
                throw new Exception("Could not map product model to class", ex);
            }
        }

        /// <summary>
        /// Instance version of the display rules used by GetDataAsync. It is kept in step with the
        /// static overload but has no stock output.
        /// </summary>
        bool mayShow(Infrastructure.Common.Models.SdhProductModel pProduct)
        {

            // Portioned products are never listed, whatever their other flags.
            if (pProduct.IsPortioned)
            {
                return false;
            }

            // For example, a never-sold product sold via scale stays in the list.
            if (pProduct.NeverSold && !pProduct.SoldViaScale)
            {
                return false;
            }

            if (pProduct.OnlySoldSmallerUnits)
            {
                return false;
            }

            if (pProduct.IsSmallProduct && pProduct.MasterProductID <= 0)
            {
                return false;
            }

            if (pProduct.IsRecipe)
            {
                return true;
            }

            // The master lookup follows the same rule as the static overload: hidden unless the
            // master names this product as its small-units or portioned product, or the master is
            // missing.
            if (pProduct.MasterProductID > 0)
            {
                var mp = SdhProduct.GetProduct(pProduct.MasterProductID);

                if (mp != null
                    && mp.SmallUnitsProductID != pProduct.ProductID
                    && mp.PortionedProductID != pProduct.ProductID)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the reservation's unprocessed POS products for the given reservation, account
        /// and contact.
        /// </summary>
        public static async Task<List<ReservationProductDetails>> GetReservationsUnProcessedProducts(int pReservationID, int pAccountID, int pContactID)
        {
            return await SdhPosTab.GetResUnProcessedProducts(pReservationID, pAccountID, pContactID);
        }
    }

}
