/*
 * Static helpers around products. Most lookups scan the in-memory SdlCache.Products list by
 * ProductID or ESD goods code. When nothing matches they return a fallback such as null, -1, 0,
 * false or "Units", so they depend on that cache having been loaded. Measurement helpers turn a
 * product's MeasurementTypeID and SalesQuantity into unit labels, resolve volume and weight IDs
 * through SdlCache.ProductVolumes and ProductWeights, and split fractional stock into whole units
 * plus units of a linked small product. Write methods send parameterised UPDATEs to SdlProducts:
 * some open and own their handler and transaction, while UpdateOwnerRoomList and UnlinkOwnerRooms
 * use a handler and transaction passed in by the caller, who must commit and dispose them. Only
 * ChangeResponsibleEmployee reloads the product cache after writing.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
//using Infrastructure.Common.Functions;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// Reassigns every product that points at pUserID, whether as main responsible user or as
        /// either reorder-responsible user, to pNewUserID in one batched command.
        /// </summary>
        public static async Task<bool> ChangeResponsibleEmployee(int pUserID, int pNewUserID)
        {
            // The early false return only happens when both IDs are zero or negative; if either
            // one is positive the update goes ahead.
            if (pUserID <= 0 && pNewUserID <= 0) { return false; }
            try
            {
                // Three UPDATE statements are joined into one command text and share the @UserID
                // and @NewUserID parameters, so one execution rewrites all three columns.
                string SQLStatement = " UPDATE SdlProducts SET " +
                    "Responsible_UserID=@NewUserID " +
                    "WHERE Responsible_UserID=@UserID;";                     

                SQLStatement     += " UPDATE SdlProducts SET " +
                                    "ReOrderResponsible_UserID1=@NewUserID " +
                                    "WHERE ReOrderResponsible_UserID1=@UserID; ";

                SQLStatement     += " UPDATE SdlProducts SET " +
                                    "ReOrderResponsible_UserID2=@NewUserID " +
                                    "WHERE ReOrderResponsible_UserID2=@UserID; ";

                bool blnSave;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) 
                {
                    DB.CreateCommand(SQLStatement);
                    DB.AddParameter("@UserID", DbType.Int32, pUserID, ParameterDirection.Input);
                    DB.AddParameter("@NewUserID", DbType.Int32, pNewUserID, ParameterDirection.Input);
                    // A positive affected-row count is the only signal that anything changed.
                    blnSave = await DB.ExecuteNonQuery() > 0;           
                }
                // The cached product list is replaced from LoadAll only after a change, so later
                // cache lookups see the new responsible users; when nothing matched, the method
                // still reaches the final true.
                if (blnSave) SdlCache.Products = await LoadAll();

            }
            catch (Exception e) 
            { 
                // The failure is logged under the active venue before it is rethrown wrapped, so
                // callers get an exception rather than false.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", e);
                throw new Exception("Could Change Responsible Employee", e);
            }
            return true;
        }

        /// <summary>
        /// Returns the sub-category of the first cached product with this ID, or -1 when the ID is
        /// not positive or no cached product matches.
        /// </summary>
        public static int GetSubCategoryID(int prodID)
        {
            if (prodID > 0)
            {
                foreach (SdhProductModel product in SdlCache.Products)
                {
                    if (prodID == product.ProductID)
                    {
                        return product.SubCategoryID;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the cached product and hands it to the model overload; an ID missing from the
        /// cache yields "Units", the same as that overload's default.
        /// </summary>
        public static string GetProductMeasurementTypeString(int pProductID)
        {
            foreach (SdhProductModel tmpProduct in SdlCache.Products)
            {
                if (tmpProduct.ProductID == pProductID)
                {
                    return GetProductMeasurementTypeString(tmpProduct);
                }
            }
            return "Units";
        }

        /// <summary>
        /// Returns the cached model instance itself, not a copy, or null for IDs of zero or below
        /// and for IDs not in the cache.
        /// </summary>
        public static SdhProductModel GetProduct(int pProductID)
        {
            if (pProductID <= 0) { return null; }

            foreach (SdhProductModel tmpProduct in SdlCache.Products)
            {
                if (pProductID == tmpProduct.ProductID) { return tmpProduct; }
            }
            return null;
        }

        /// <summary>
        /// The match uses C# string equality, which is exact and case-sensitive; null or empty
        /// codes are rejected up front so they never match products with blank codes.
        /// </summary>
        public static SdhProductModel GetProductFromESDGoodsCode(string pGoodsCode)
        {
            if (string.IsNullOrEmpty(pGoodsCode)) { return null; }

            foreach (SdhProductModel tmpProduct in SdlCache.Products)
            {
                if (pGoodsCode == tmpProduct.ESDGoodsCode) { return tmpProduct; }
            }
            return null;
        }

        /// <summary>
        /// Returns the cached product's RRP, or 0 when the ID is not positive or not cached, so
        /// callers cannot tell a missing product from a zero price.
        /// </summary>
        public static decimal GetRRPAmount(int pProdID)
        {
            if (pProdID <= 0) { return 0m; }

            // The loop reads from this one list reference taken at the start.
            var tmpProducts = SdlCache.Products;

            for (int i = 0; i < tmpProducts.Count; i++)
            {
                if (tmpProducts[i].ProductID == pProdID) { return tmpProducts[i].RRP; }
            }

            return 0m;
        }

        /// <summary>
        /// Delegates the ghost-room test to SdhProductType using the product's type ID; products
        /// not in the cache count as not ghost rooms.
        /// </summary>
        public static bool IsGhostRoom(int pProdID)
        {
            foreach (SdhProductModel tmpProduct in SdlCache.Products)
            {
                if (tmpProduct.ProductID == pProdID)
                {
                    return SdhProductType.IsTypeGhostRoom(tmpProduct.ProductTypeID);
                }
            }
            return false;
        }

        /// <summary>
        /// The stored MeasurementTypeID is cast to the enum without a range check; missing products
        /// default to Units.
        /// </summary>
        public static MeasurementTypes GetProductMeasurementType(int pProductID)
        {
            foreach (SdhProductModel tmpProduct in SdlCache.Products)
            {
                if (tmpProduct.ProductID == pProductID)
                {
                    return (MeasurementTypes)tmpProduct.MeasurementTypeID;
                    
                }
            }
            return MeasurementTypes.Units;
        }

        /// <summary>
        /// A product counts as a general expense when it is not a stock item; a small product
        /// instead takes the stock-item flag of its master product.
        /// </summary>
        public static bool IsGeneralExpense(int pProductID)
        {
            if (pProductID <= 0) return false;

            for (int i = 0; i < SdlCache.Products.Count; i++)
            {
                if (SdlCache.Products[i].ProductID == pProductID)
                {
                    // For a regular product the answer comes straight from its own IsStockItem
                    // flag.
                    if(!SdlCache.Products[i].IsSmallProduct) { return !SdlCache.Products[i].IsStockItem; }
                    else
                    {
                        // Second scan over the same cache to find the small product's master by
                        // MasterProductID; if no master is found the outer loop carries on and the
                        // method ends with false.
                        for (int k = 0; k < SdlCache.Products.Count; k++)
                        {
                            if (SdlCache.Products[k].ProductID == SdlCache.Products[i].MasterProductID)
                            {
                                return !SdlCache.Products[k].IsStockItem;
                            }
                        }                    
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the measurement type to its base unit label: Volume gives "ml", Weight gives "mg",
        /// and Units, any other value, or a product ID of zero or below gives "Units".
        /// </summary>
        public static string GetProductMeasurementTypeString(SdhProductModel pProduct)
        {
            if (pProduct.ProductID <= 0) { return "Units"; }

            switch ((MeasurementTypes)pProduct.MeasurementTypeID)
            {
                case MeasurementTypes.Units:
                    break;
                case MeasurementTypes.Volume:
                    return "ml";
                case MeasurementTypes.Weight:
                    return "mg";
            }

            return "Units";
        }

        /// <summary>
        /// Looks up the product by ID and formats it with the model overload.
        /// </summary>
        public static string GetProductMeasurementString(int pProductID)
        {
            return GetProductMeasurementString(GetProduct(pProductID));
        }

        /// <summary>
        /// Builds a display label for the product's sales quantity; the result depends on
        /// measurement type and on the bulk and small-product flags, and the bulk flag is checked
        /// first.
        /// </summary>
        public static string GetProductMeasurementString(SdhProductModel pProduct)
        {
            MeasurementTypes type = (MeasurementTypes)pProduct.MeasurementTypeID;

            switch (type)
            { 
                case MeasurementTypes.Units:
                    return "Units";
                case MeasurementTypes.Volume:
                    // Bulk volume products always show "L", whatever their quantity.
                    if (pProduct.IsBulkProduct) return "L";
                    if (pProduct.IsSmallProduct)
                    {
                        // Small volume products show litres from 1000 ml upward; for example 2000
                        // gives "2 L" and 330 gives "330 ml", with "0.####" dropping trailing
                        // zeros.
                        if (pProduct.SalesQuantity >= 1000)
                        {
                            return (pProduct.SalesQuantity / 1000).ToString("0.####") + " L";
                           
                        }
                        return pProduct.SalesQuantity.ToString("0.####") + " ml";
                    }
                    // Other volume products use the name of a predefined volume whose AmountInML
                    // equals the sales quantity; the loop returns the first match.
                    var productVolumes = SdlCache.ProductVolumes.Where(a => a.AmountInML == pProduct.SalesQuantity);

                    foreach(var volume in productVolumes)
                    {
                        return volume.Name;
                    }
                    // With no matching predefined volume, control falls through to the bare
                    // formatted quantity at the end.
                    break;
                case MeasurementTypes.Weight:
                    if (pProduct.IsBulkProduct) { return "kg"; }
                    if (pProduct.IsSmallProduct)
                    {
                        // Small weight products are held in mg: 3000000 gives "3 kg", 500 gives
                        // "500 mg", and 25000 falls between the two limits and gives "25 g".
                        if (pProduct.SalesQuantity >= 1000000)
                        {
                            return (pProduct.SalesQuantity / 1000000).ToString("0.####") + " kg";
                        }
                        else if (pProduct.SalesQuantity <= 999)
                        {
                            return (pProduct.SalesQuantity).ToString("0.####") + " mg";
                        }
                        return (pProduct.SalesQuantity / 1000).ToString("0.####") + " g";
                    }

                    // Non-small weight products use the first predefined weight whose AmountInMG
                    // equals the sales quantity, else the bare number below.
                    var productWeights = SdlCache.ProductWeights.Where(a => a.AmountInMG == pProduct.SalesQuantity);

                    foreach (var weight in productWeights)
                    {
                        return weight.Name;
                    }

                    break;
            }

            // Fallback for unmatched volumes and weights and for any other measurement type: just
            // the quantity, with no unit.
            return pProduct.SalesQuantity.ToString("0.####");
        }

        /// <summary>
        /// Resolves a volume ID to its amount in ml or a weight ID to its amount in mg; pProductID
        /// is not used.
        /// </summary>
        public static int GetProductMeasureValue(int pProductID, int pVolumeID, int pWeightID)
        {
            // A positive volume ID takes priority, so the weight ID is ignored whenever both are
            // given.
            if (pVolumeID > 0)
            {
                foreach (var vol in SdlCache.ProductVolumes)
                {
                    if (vol.VolumeID == pVolumeID)
                    {
                        return vol.AmountInML;
                    }
                }
                // 0 means an ID was given but not found in the cache, while -1 at the end means
                // neither ID was positive.
                return 0;
            }
            else if (pWeightID > 0)
            {
                foreach (var weight in SdlCache.ProductWeights)
                {
                    if (weight.WeightID == pWeightID)
                    {
                        return weight.AmountInMG;
                    }
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Splits a fractional quantity of a product into whole units plus an equivalent count of
        /// its linked small-units product, writing the results back through the ref parameters.
        /// </summary>
        public static void doStockProductFractionUnits(SdhProductModel pProduct, ref decimal pProdUnits, ref decimal pSmallProdUnits, ref SdhProductModel pSmallProduct)
        {
            // The small-unit output is always reset first, so it stays 0 when there is no
            // fraction, no linked small product, or a small product with no sales quantity.
            pSmallProdUnits = 0;

            if ((pProdUnits % 1) != 0 && pProduct.SmallUnitsProductID > 0)
            {
                // A caller can pass the small product in to skip the cache lookup; once found it
                // is handed back through the ref for later calls.
                if (pSmallProduct == null)
                {
                    pSmallProduct = GetProduct(pProduct.SmallUnitsProductID);
                }

                if (pSmallProduct != null && pSmallProduct.SalesQuantity > 0)
                {
                    // The fractional part is scaled by the parent's SalesQuantity, or if that is
                    // not positive by 1000 for type 1, 1000000 for type 2 and 1 otherwise, rounded
                    // to 15 places, then divided by the small product's SalesQuantity. Example:
                    // 2.5 units with a parent quantity of 750 and a small quantity of 250 gives
                    // 0.5 × 750 / 250 = 1.5 small units.
                    pSmallProdUnits = Math.Round((pProdUnits - (int)pProdUnits) * ((pProduct.SalesQuantity > 0) ? pProduct.SalesQuantity : (pProduct.MeasurementTypeID == 1) ? 1000 : (pProduct.MeasurementTypeID == 2) ? 1000000 : 1), 15) / pSmallProduct.SalesQuantity;

                    // The whole part is kept only when the fraction was moved to the small
                    // product; otherwise pProdUnits keeps its fraction.
                    pProdUnits = Math.Truncate(pProdUnits);
                }
            }
        }

        /// <summary>
        /// Average cost for a quantity: when pQty is zero or less, the product's current balance
        /// across all storage areas is used instead.
        /// </summary>
        public static async Task<decimal> GetAvgPrice(SdhProductModel pProduct, decimal pQty = 0)
        {
            var tmpQty = pQty > 0 ? pQty : await GetCurrentBalanceInAllStorageAreas(pProduct.ProductID);

            // For measurement type 2 the quantity is divided by 1000 before being passed to the
            // cost-price calculation; other types pass it unchanged.
            decimal tmpVal = ((pProduct.MeasurementTypeID == 2) ? (tmpQty / 1000) : tmpQty);

            decimal tmpAvgPrice = await GetProductCurrentCostPrice(pProduct, tmpVal);

            // When the computed current cost price is zero or negative, the product's stored
            // CostPrice is returned instead.
            if (tmpAvgPrice <= 0)
                tmpAvgPrice = pProduct.CostPrice;

            return tmpAvgPrice;
        }

        /// <summary>
        /// Builds the list of products that can be offered as extras on a custom rate, marked with
        /// the selection and amounts already saved on that rate.
        /// </summary>
        public static async Task<List<CustomRateExtraProductDisplay>> GetExtraCustomRateProducts(int pCustomRateID)
        {
            List<CustomRateExtraProductDisplay> exProdList = new List<CustomRateExtraProductDisplay>();
            var customRate = await SdhCustomRate.Load(pCustomRateID);

            foreach (var prod in SdlCache.Products)
            {
                // Because && binds tighter than ||, this admits active custom-rate package
                // products, plus any product already present in the rate whether active or not.
                if (prod.IsActive && prod.IsCustomRatePackage || SdhCustomRate.ProductExist(customRate, prod.ProductID))
                {
                    var prod_tmp = new CustomRateExtraProductDisplay();
                    prod_tmp.ProductID = prod.ProductID;
                    prod_tmp.Name = prod.Description;

                    //Check if Extra Product is selected (if Extra Product list has a matching prodID)
                    foreach (var extraProd in customRate.ExtraProducts)
                    {
                        // Only the first saved extra with the same product ID is copied; products
                        // with no saved extra keep the display object's default Selected and
                        // amount values.
                        if (extraProd.ProductID == prod_tmp.ProductID)
                        {
                            prod_tmp.Selected = extraProd.Selected;
                            prod_tmp.Ammount = extraProd.Unit;
                            prod_tmp.ChildrenAmount = extraProd.ChildrenAmount;
                            break;
                        }
                    }

                    exProdList.Add(prod_tmp);
                }
            }

            return exProdList;
        }

        /// <summary>
        /// Counts the products of one product type and returns the type's name with that count.
        /// </summary>
        public static async Task<OpenAPIRoomsTotal> GetRoomCount(int pRoomTypeID)
        {
            OpenAPIRoomsTotal result = new OpenAPIRoomsTotal();

            // Grouping by type ID and name gives one row for a type that has products; a type with
            // no products returns no row and goes to the else branch.
            string SQLStatament = "SELECT Types.[Name], COUNT(ProductID) " +
                                  "FROM SdlProducts Prod WITH (NOLOCK) " +
                                  "JOIN SdlProductTypes Types WITH (NOLOCK) ON Prod.ProductTypeID = Types.ProductTypeID " +
                                  "WHERE Prod.ProductTypeID = @RoomTypeID " +
                                  "GROUP BY Prod.ProductTypeID, Types.[Name];";

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLStatament);
                    DB.AddParameter("@RoomTypeID", DbType.Int32, pRoomTypeID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            result.RoomTypeName = SQLdta.GetString(0);
                            result.TotalRooms = SQLdta.GetInt32(1);
                        }
                        else
                        {
                            // The -1 count together with the fixed name is the "not found" marker
                            // returned to the caller.
                            result.RoomTypeName = "Invalid RoomTypeID";
                            result.TotalRooms = -1;
                        }
                    }        
                }
            }
            catch (Exception)
            {
            }

            // When the query throws, the exception is discarded and the result object comes back
            // as freshly constructed.
            return result;
        }

        /// <summary>
        /// Case-insensitive name check: both the stored name and the argument are lower-cased, so
        /// "Suite" and "suite" count as the same product.
        /// </summary>
        public static async Task<bool> DoesProductExists(string pProductName)
        {
            string SQLStatament = $"SELECT COUNT(*) FROM SdlProducts WITH (NOLOCK) WHERE LOWER(Name) = @ProductName";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLStatament);
                DB.AddParameter("@ProductName", DbType.String, pProductName.ToLower(), ParameterDirection.Input);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        int tmpCount = SQLdta.GetInt32(0);
                        if (tmpCount > 0) { return true; }
                    }
                }
            }
            return false;


        }

        /// <summary>
        /// Writes admin contact, commission percentage and the accommodation-only flag for each
        /// listed room inside the caller's transaction; nothing is committed or disposed here.
        /// </summary>
        public static async Task<bool> UpdateOwnerRoomList(int pOwnerID, List<SdhProductModel.OwnerRoomListResponse> pRoomList, IDatabase pDB, DbTransaction dbTran)
        {
            // pOwnerID is only checked to be positive and is not written to any row.
            if (pOwnerID <= 0 || pRoomList.Count == 0) { return false; }

            try
            {
                foreach (var room in pRoomList)
                {
                    // The accommodation-only flag is turned into a SQL boolean literal by
                    // DatabaseHandler.SQLBoolean and placed in the text, so a new command is built
                    // for every room.
                    string SQLstatement = "UPDATE SdlProducts SET AdminContactID = " +
                                          "@AdminContactID,OwnerCommissionPerc = @Commission," +
                                          $"OwnerComissionOnAccomOnly = {DatabaseHandler.SQLBoolean(room.AccomOnly)} WHERE ProductID=@RoomID;";

                    pDB.CreateCommand(SQLstatement, dbTran);
                    pDB.AddParameter("@AdminContactID", DbType.Int32, room.AdminContactID, ParameterDirection.Input);
                    pDB.AddParameter("@Commission", DbType.Decimal, room.Commission, ParameterDirection.Input);
                    pDB.AddParameter("@RoomID", DbType.Int32, room.RoomID, ParameterDirection.Input);
                    await pDB.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // A failure partway leaves earlier rows updated inside the caller's transaction;
                // rolling back is up to the caller.
                throw new Exception("Could Update owner room list", e);
            }

            return true;
        }

        /// <summary>
        /// Clears the owner account and admin contact on every product owned by pOwnerID, inside
        /// the caller's transaction; only an ID of exactly 0 is rejected.
        /// </summary>
        public static async Task<bool> UnlinkOwnerRooms(int pOwnerID, IDatabase pDB, DbTransaction dbTran)
        {
            if (pOwnerID == 0) { return false; }

            try
            {
                pDB.CreateCommand("UPDATE SdlProducts SET OwnerAccountID = NULL, AdminContactID = NULL WHERE OwnerAccountID = @OwnerID;", dbTran);
                pDB.AddParameter("@OwnerID", DbType.Int32, pOwnerID, ParameterDirection.Input);
                await pDB.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception("Could unlink owner rooms", e);
            }

            return true;
        }

        /// <summary>
        /// Sets or clears the owner account on a set of products and writes one activity log entry
        /// per product, all in one transaction owned by this method.
        /// </summary>
        public static async Task<bool> SetProductsOwner(List<int> pProductIDs, int pOwner, int pActiveUserID)
        {
            if (pProductIDs == null || pProductIDs.Count == 0) { return false; }

            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            var dbTran = await DB.BeginTransaction();

            try
            {
                // One numbered parameter is made per ID, so three IDs give "IN
                // (@ProductID0,@ProductID1,@ProductID2)", and the loop below adds values with
                // matching names.
                string SQLstatement = $"UPDATE SdlProducts SET OwnerAccountID = @OwnerID WHERE ProductID IN ({string.Join(",", pProductIDs.Select((id, idx) => "@ProductID" + idx))});";
                DB.CreateCommand(SQLstatement, dbTran);
                // An owner of zero or below is stored as NULL, which unlinks the products.
                DB.AddParameter("@OwnerID", DbType.Int32, pOwner <= 0 ? (object)DBNull.Value : pOwner, ParameterDirection.Input);
                for (int i = 0; i < pProductIDs.Count; i++)
                {
                    DB.AddParameter("@ProductID" + i, DbType.Int32, pProductIDs[i], ParameterDirection.Input);
                }
                if (await DB.ExecuteNonQuery() > 0)
                {
                    // For unlinking, the previous owner's name is read from the cached products
                    // and accounts, which this method does not update, so the log can name the
                    // account being removed.
                    if (pOwner <= 0)
                    {
                        foreach (int prodID in pProductIDs)
                        {
                            var prevOwnerAccount = SdlCache.Products.FirstOrDefault(pr => pr.ProductID == prodID);

                            if (prevOwnerAccount != null && prevOwnerAccount.OwnerAccountID > 0)
                            {
                                var prevAccount = SdlCache.Accounts.FirstOrDefault(ac => ac.mAccountID == prevOwnerAccount.OwnerAccountID);
                                if (!string.IsNullOrEmpty(prevAccount.mName))
                                {
                                    // Activity entries are written on the same handler and
                                    // transaction, so a rollback also discards them.
                                    await SdlActivityLog.AddActivity($"User unlinked room {prodID} from {prevAccount.mName}", ActivityCategory.OwnerRooms, prodID, pActiveUserID, DB, dbTran);
                                }
                            }
                        }
                    }
                    else
                    {
                        // For linking, the new owner's name is looked up once and used in the log
                        // entry for every product.
                        var currOwner = SdlCache.Accounts.FirstOrDefault(ac => ac.mAccountID == pOwner);
                        if (!string.IsNullOrEmpty(currOwner.mName))
                        {
                            foreach (int prodID in pProductIDs)
                            {
                                await SdlActivityLog.AddActivity($"User linked room {prodID} to {currOwner.mName}", ActivityCategory.OwnerRooms, prodID, pActiveUserID, DB, dbTran);
                            }
                        }
                    }
                }
                // The commit happens only after the update and all log entries succeed; true is
                // returned even when no rows matched.
                dbTran?.Commit();
            }
            catch (Exception e)
            {
                // Rollback is only tried while the transaction still has a connection.
                if (dbTran?.Connection != null)
                    dbTran?.Rollback();
                throw new Exception("Could Update product owner", e);
            }
            finally
            {
                // This method created both the transaction and the handler, so it disposes both on
                // success and on failure.
                dbTran?.Dispose();
                DB?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Updates the admin contact of each listed product in one transaction, so a failure on any
        /// product rolls back the whole batch.
        /// </summary>
        public static async Task<bool> UpdateProductAdminContacts(List<SdhProductModel.ProductAdminContactUpdateInput> pProducts)
        {
            if (pProducts == null || pProducts.Count <= 0) { return false; }

            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            var dbTran = await DB.BeginTransaction();

            try
            {
                foreach (var product in pProducts)
                {
                    string SQLstatement = " UPDATE SdlProducts SET AdminContactID = " +
                                          "@AdminContactID WHERE ProductID=@RoomID;";

                    DB.CreateCommand(SQLstatement, dbTran);
                    DB.AddParameter("@AdminContactID", DbType.Int32, product.AdminContactID, ParameterDirection.Input);
                    DB.AddParameter("@RoomID", DbType.Int32, product.RoomID, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
                dbTran?.Commit();
            }
            catch (Exception e)
            {
                if (dbTran?.Connection != null)
                    dbTran?.Rollback();
                throw new Exception("Could Update product admin contacts", e);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Checks the listed products for blank ESD goods code, name, category code or class code
        /// and returns a message listing what each one lacks, or an empty string when nothing is
        /// missing.
        /// </summary>
        public static string CheckProductsESDInfo(List<int> pProductIDs)
        {
            // Joins field names with ", "; the separator is added only when the existing text is
            // not empty.
            string addToString(string existingString, string newString)
            {
                string suffix = existingString.Length > 0 ? ", " : "";
                return existingString + $"{suffix}" + $"{newString}";
            }

            // Keyed by product name, so products sharing a name are reported under one entry.
            Dictionary<string, string> productList = new Dictionary<string, string>();

            foreach (int productID in pProductIDs)
            {
                // IDs of zero or below, and IDs missing from the cache, are skipped silently.
                if(productID > 0)
                {
                    var prod = SdlCache.Products.Find(pr => pr.ProductID == productID);

                    // A name already in the list is not checked again, so only the first product
                    // with a given name is examined.
                    if (prod != null && !productList.ContainsKey(prod.Name))
                    {
                        if (string.IsNullOrEmpty(prod.ESDGoodsCode))
                        {
                            string prodError = "Service Code";
                            // For the first missing field the name is not yet a key and the entry
                            // is created; later missing fields for the same product take the
                            // append branch.
                            if (productList.ContainsKey(prod.Name))
                            {
                                productList[prod.Name] = addToString(productList[prod.Name], prodError);
                            }
                            else
                            {
                                productList.Add(prod.Name, prodError);
                            }
                        }

                        if (string.IsNullOrEmpty(prod.ESDName))
                        {
                            string prodError = "Name";
                            if (productList.ContainsKey(prod.Name))
                            {
                                productList[prod.Name] = addToString(productList[prod.Name], prodError);
                            }
                            else
                            {
                                productList.Add(prod.Name, prodError);
                            }
                        }

                        if (string.IsNullOrEmpty(prod.ESDCategoryCode))
                        {
                            string prodError = "Category Code";
                            if (productList.ContainsKey(prod.Name))
                            {
                                productList[prod.Name] = addToString(productList[prod.Name], prodError);
                            }
                            else
                            {
                                productList.Add(prod.Name, prodError);
                            }
                        }

                        if (string.IsNullOrEmpty(prod.ESDClassCode))
                        {
                            string prodError = "Class Code";
                            if (productList.ContainsKey(prod.Name))
                            {
                                productList[prod.Name] = addToString(productList[prod.Name], prodError);
                            }
                            else
                            {
                                productList.Add(prod.Name, prodError);
                            }
                        }
                    }
                }               
            }

            if (productList.Keys.Count() > 0)
            {
                string message = string.Empty;
                
                foreach (KeyValuePair<string, string> prod in productList)
                {
                    // Each entry shows the product name in strong tags with its missing fields in
                    // brackets, e.g. "<strong>Tea:</strong> (Service Code, Class Code) \n".
                    message += "<strong>" + prod.Key + ":</strong> (" + prod.Value + ") \n";
                }
                
                return "The following product(s) are missing the required ESD field(s) setup: \n" + message + "Update these products with the necessary ESD details before creating the invoice.";
            }

            return string.Empty;
        }
    }
}
