/*
 * Reads and writes the online-ordering product list, the links between sales categories and
 * terminals in SxCategoryStorageArea, modifier descriptions, and the online display order of sales
 * categories and subcategories. Methods that query directly open their own handler from
 * DatabaseHandler. The exception is save and its insert and update helpers, which can take a
 * caller's handler and transaction. Some reads run SQL and others walk the lists on GarletorCache,
 * and several writes reload or reassign those cache lists so later cache reads see the change.
 * Product edits flow SaveOnlineOrderingProductChange → SaveChange → save → insert or update, and
 * ExecuteUpdateProcedure runs a stored procedure and then renumbers category display indexes.
 */
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
//using Infrastructure.Common.Exceptions;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Linq;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// All members are static and keep no state of their own; shared state lives on GarletorCache,
    /// whose lists some methods read and some replace.
    /// </summary>
    public class GarletorOnlineOrderingProduct
    {
        /// <summary>
        /// Load Products
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pImage"></param>
        /// <param name="pViewInactive"></param>
        /// <returns></returns>
        public static async Task<List<OnlineOrderingProductModel>> Load(int pProductID = -1, bool pImage = true, bool pViewInactive = false)
        {
            // The list is created before the try, so a failure part-way returns the rows read so
            // far rather than null.
            List<OnlineOrderingProductModel> products = new List<OnlineOrderingProductModel>();
            try
            {
                // IsActive is compared with the negation of pViewInactive, so the default returns
                // only active rows and pViewInactive true returns only inactive rows, never both
                // together. The left joins keep products whose sales type or subcategory row is
                // missing.
                String sqlStr = "SELECT  OOP.OnlineOrderingProductID,OOP.ProductID,OOP.ProductName,OOP.ProductDescription,OOP.ImageID,OOP.HasModifier,OOP.SalesProductTypeID ,OOP.SalesSubCategoryID ,OOP.SelectOnlyOneModifier,OOP.IsActive,OOP.Price,PT.Name,SC.Name " +
                                "FROM OnlineOrderingProducts AS OOP WITH (NOLOCK) " +
                                "LEFT JOIN GarletorSalesProductTypes PT WITH (NOLOCK) ON PT.SalesProductTypeID = OOP.SalesProductTypeID " +
                                "LEFT JOIN GarletorSalesSubCategories SC WITH (NOLOCK) ON SC.SalesSubCategoryID = OOP.SalesSubCategoryID " +
                                "WHERE OOP.IsActive = " + DatabaseHandler.SQLBoolean(!pViewInactive);
                // The default pProductID of -1, or any value of zero or below, skips this filter
                // and loads every product; a positive ID keeps only rows for that ProductID.
                if (pProductID > 0)
                {
                    sqlStr = sqlStr + " AND OOP.ProductID=" + pProductID;
                }
                sqlStr = sqlStr + " ORDER BY OOP.ProductName";

                // The image loads below receive this same handler while the reader is still open,
                // and the using block disposes it once reading ends.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Ordinals 0 to 12 follow the SELECT column order, so adding or moving
                            // a column means shifting every index below; ordinal 6,
                            // SalesProductTypeID, fills CategoryID, and ordinals 11 and 12 are the
                            // type and subcategory names.
                            OnlineOrderingProductModel product = new OnlineOrderingProductModel();
                            product.OnlineOrderingProductID = await DB.SQLGetId(SQLdta, 0);
                            product.ProductID = await DB.SQLGetId(SQLdta, 1);
                            product.ProductName = await DB.SQLGetString(SQLdta, 2);
                            product.ProductDescription = await DB.SQLGetString(SQLdta, 3);
                            product.ImageID = await DB.SQLGetId(SQLdta, 4);
                            product.HasModifier = await DB.SQLGetBoolean(SQLdta, 5);
                            product.CategoryID = await DB.SQLGetId(SQLdta, 6);
                            product.SubCategoryID = await DB.SQLGetId(SQLdta, 7);
                            product.SelectOnlyOneModifier = await DB.SQLGetBoolean(SQLdta, 8);
                            product.IsActive = await DB.SQLGetBoolean(SQLdta, 9);
                            product.Price = await DB.SQLGetDecimal(SQLdta, 10);
                            product.SalesCategory = await DB.SQLGetString(SQLdta, 11);
                            product.SalesSubCategory = await DB.SQLGetString(SQLdta, 12);
                            // Images are fetched only when pImage is true and the row has a
                            // positive ImageID; the bytes are Base64-encoded into the model, and a
                            // missing image record or null bytes leave Base64Image null.
                            if (pImage && product.ImageID > 0)
                            {
                                SdlImageModel image = await SdlImage.Load(product.ImageID, DB);
                                product.Base64Image = image != null && image.Image != null ? Convert.ToBase64String(image.Image) : null;
                            }
                            else
                            {
                                product.Base64Image = null;
                            }
                            products.Add(product);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, in the query or in an image load, is logged as a critical error for
                // the active venue and swallowed, so callers cannot tell an error from a short or
                // empty result.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CriticalError, "", ex);
            }
            return products;
        }

        /// <summary>
        /// Gets the online ordering products for the categories linked to the terminal
        /// </summary>
        /// <param name="pViewInactive"></param>
        /// <param name="pTerminalID"></param>
        /// <returns></returns>
        public static async Task<List<OnlineOrderingProductModel>> GetOnlineOrderingProductsTable(bool pViewInactive, int pTerminalID)
        {
            // Returns one row per distinct product, sales type and subcategory combination among
            // online products whose sales type is linked to pTerminalID.
            List<OnlineOrderingProductModel> products = new List<OnlineOrderingProductModel>();

            try
            {
                // ROW_NUMBER numbers the rows inside each (ProductID, SalesProductTypeID,
                // SalesSubCategoryID) group by OnlineOrderingProductID, and RN = 1 keeps the
                // lowest; rows 10 and 14, both for product 5, type 3 and subcategory 7, leave only
                // row 10. The inner join to GarletorProducts drops rows whose base product is
                // absent or inactive, and EXISTS keeps only types linked to this terminal. As in
                // Load, pViewInactive true returns only inactive rows.
                String sqlStr = "SELECT RP.OnlineOrderingProductID,  RP.ProductID,  RP.ProductName,  RP.ProductDescription,  RP.ImageID,  RP.HasModifier,  RP.SalesProductTypeID,  RP.SalesSubCategoryID,  RP.SelectOnlyOneModifier,  RP.IsActive,  RP.Price,  RP.ProductTypeName,  RP.SubCategoryName  FROM ( SELECT  OOP.OnlineOrderingProductID,  OOP.ProductID,  OOP.ProductName,  OOP.ProductDescription,  OOP.ImageID,  OOP.HasModifier,  OOP.SalesProductTypeID,  OOP.SalesSubCategoryID,  OOP.SelectOnlyOneModifier,  OOP.IsActive,  OOP.Price,  PT.Name AS ProductTypeName,  SC.Name AS SubCategoryName,  ROW_NUMBER() OVER (  PARTITION BY OOP.ProductID, OOP.SalesProductTypeID, OOP.SalesSubCategoryID  ORDER BY OOP.OnlineOrderingProductID  ) AS RN  FROM OnlineOrderingProducts OOP WITH (NOLOCK)  JOIN GarletorProducts P WITH (NOLOCK)  ON P.ProductID = OOP.ProductID  AND P.IsActive = " + DatabaseHandler.SQLBoolean(true) + " LEFT JOIN GarletorSalesProductTypes PT WITH (NOLOCK)  ON PT.SalesProductTypeID = OOP.SalesProductTypeID  LEFT JOIN GarletorSalesSubCategories SC WITH (NOLOCK)  ON SC.SalesSubCategoryID = OOP.SalesSubCategoryID  WHERE OOP.IsActive = " + DatabaseHandler.SQLBoolean(!pViewInactive) + " AND EXISTS (  SELECT 1  FROM SxCategoryStorageArea CSA WITH (NOLOCK)  WHERE CSA.CategoryID = OOP.SalesProductTypeID  AND CSA.TerminalID = " + pTerminalID + " )  ) RP  WHERE RP.RN = 1  ORDER BY RP.ProductName; ";



                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            OnlineOrderingProductModel product = new OnlineOrderingProductModel();
                            // Same ordinal mapping as Load, read from the outer select's columns.
                            product.OnlineOrderingProductID = await DB.SQLGetId(SQLdta, 0);
                            product.ProductID = await DB.SQLGetId(SQLdta, 1);
                            product.ProductName = await DB.SQLGetString(SQLdta, 2);
                            product.ProductDescription = await DB.SQLGetString(SQLdta, 3);
                            product.ImageID = await DB.SQLGetId(SQLdta, 4);
                            product.HasModifier = await DB.SQLGetBoolean(SQLdta, 5);
                            product.CategoryID = await DB.SQLGetId(SQLdta, 6);
                            product.SubCategoryID = await DB.SQLGetId(SQLdta, 7);
                            product.SelectOnlyOneModifier = await DB.SQLGetBoolean(SQLdta, 8);
                            product.IsActive = await DB.SQLGetBoolean(SQLdta, 9);
                            product.Price = await DB.SQLGetDecimal(SQLdta, 10);
                            product.SalesCategory = await DB.SQLGetString(SQLdta, 11);
                            product.SalesSubCategory = await DB.SQLGetString(SQLdta, 12);
                            // There is no image flag here: every row with a positive ImageID
                            // triggers an image read on the open handler.
                            if (product.ImageID > 0)
                            {
                                SdlImageModel image = await SdlImage.Load(product.ImageID, DB);
                                product.Base64Image = image != null && image.Image != null ? Convert.ToBase64String(image.Image) : null;
                            }
                            else
                            {
                                product.Base64Image = null;
                            }
                            products.Add(product);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; whatever was read before the failure is
                // returned.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CriticalError, "", ex);
            }
            return products;
        }
        /// <summary>
        /// Save Products
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="DB"></param>
        /// <param name="pDBTran"></param>
        /// <returns></returns>
        public static async Task<bool> save(OnlineOrderingProductModel pModel, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // A non-positive OnlineOrderingProductID means the row has never been stored, so it is
            // inserted; a positive ID is updated in place. DB and pDBTran pass straight through,
            // letting a caller group several saves in one transaction; with DB null each helper
            // opens and disposes its own handler.
            return await (pModel.OnlineOrderingProductID <= 0 ? insertOnlineProduct(pModel, DB, pDBTran) : updateOnlineProduct(pModel, DB, pDBTran));
        }

        /// <summary>
        /// Insert Online Product
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="DB"></param>
        /// <param name="pDBTran"></param>
        /// <returns></returns>
        private static async Task<bool> insertOnlineProduct(OnlineOrderingProductModel pModel, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Saved is cleared first so that, if the insert throws, the model does not still
            // report an earlier success.
            pModel.Saved = false;
            // doDispose records whether this method owns the handler; a handler passed in by the
            // caller is used but not disposed here, since the caller may still need it for its
            // transaction.
            bool doDispose = DB == null;
            try
            {
                // HasModifier is never taken from the caller: it is recomputed from the base
                // product's selling options, so a product with at least one active cached modifier
                // is stored as having modifiers.
                pModel.HasModifier = productHasModifiersLinked(SdhProduct.GetProduct(pModel.ProductID));
                // ProductID, the category and subcategory IDs and the three flags are written into
                // the SQL text, while name, description, image ID and price go in as parameters.
                // No image bytes are stored on this path; ImageID is written as the model holds
                // it.
                String sqlStr = "INSERT INTO OnlineOrderingProducts (" +
                    " ProductID," +
                    "ProductName," +
                    "ProductDescription," +
                    "ImageID," +
                    "HasModifier," +
                    "SelectOnlyOneModifier," +
                    "IsActive," +
                    "Price" +
                    ",SalesProductTypeID" +
                    ",SalesSubCategoryID" +
                    ") VALUES(" +
                    DBUtils.SQLSetIdStr(pModel.ProductID) + "," +
                    "@ProductName," +
                    "@ProductDescription," +
                    "@ImageID," +
                    "'" + DatabaseHandler.SQLBoolean(pModel.HasModifier) + "'," +
                    "'" + DatabaseHandler.SQLBoolean(pModel.SelectOnlyOneModifier) + "'," +
                    "'" + DatabaseHandler.SQLBoolean(pModel.IsActive) + "'," +
                    "@Price" + "," +
                    DBUtils.SQLSetIdStr(pModel.CategoryID) + "," +
                    DBUtils.SQLSetIdStr(pModel.SubCategoryID) +
                    ")";


                // The handler is created only after the modifier check and SQL building, so a
                // failure there leaves nothing to dispose.
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                // pDBTran may be null, in which case the command runs outside any transaction.
                DB.CreateCommand(sqlStr, pDBTran);
                DB.AddParameter("@ProductName", DbType.String, pModel.ProductName, ParameterDirection.Input);
                DB.AddParameter("@ProductDescription", DbType.String, pModel.ProductDescription, ParameterDirection.Input);
                DB.AddParameter("@ImageID", DbType.Int32, pModel.ImageID, ParameterDirection.Input);
                DB.AddParameter("@Price", DbType.Decimal, pModel.Price, ParameterDirection.Input);
                // Saved is true when the insert affects at least one row, and the same flag is the
                // return value.
                pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown wrapped with the ProductID, so the
                // caller sees it.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CriticalError, "", ex);
                throw new Exception("Could not Insert productID " + pModel.ProductID, ex);
            }
            finally
            {
                // Only a handler created in this method is disposed; the null-conditional covers a
                // failure before it was assigned.
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return pModel.Saved;
        }

        /// <summary>
        /// Update Online Product
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="DB"></param>
        /// <param name="pDBTran"></param>
        /// <returns></returns>
        private static async Task<bool> updateOnlineProduct(OnlineOrderingProductModel pModel, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Saved is reset and handler ownership recorded in the same way as on insert.
            pModel.Saved = false;
            bool doDispose = DB == null;
            try
            {
                // The handler is opened before the image work so the image load, save or delete
                // and the row update all run on one handler and the same transaction.
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }

                // Image work runs only when ImageChanged is set. Non-empty Base64 replaces the
                // bytes of the image loaded by the current ImageID, saves it and takes the ImageID
                // the save returns. Empty Base64 with a positive ImageID deletes that image and
                // sets ImageID to -1 so the row stops pointing at it. Empty Base64 with no image
                // does nothing.
                if (pModel.ImageChanged)
                {
                    if (!string.IsNullOrEmpty(pModel.Base64Image))
                    {
                        // Save the image
                        SdlImageModel image = await SdlImage.Load(pModel.ImageID, DB, pDBTran);
                        // Convert.FromBase64String throws FormatException on text that is not
                        // valid Base64; the catch below logs it and rethrows it wrapped.
                        image.Image = Convert.FromBase64String(pModel.Base64Image);
                        image = await SdlImage.Save(image, DB, pDBTran);
                        pModel.ImageID = image.ImageID;
                    }
                    else if (pModel.ImageID > 0)
                    {
                        // Delete the image
                        await SdlImage.Delete((await SdlImage.Load(pModel.ImageID, DB, pDBTran)).ImageID, DB, pDBTran);
                        pModel.ImageID = -1;
                    }
                }

                // HasModifier is recomputed from the product's current selling options on every
                // update, as on insert.
                pModel.HasModifier = productHasModifiersLinked(SdhProduct.GetProduct(pModel.ProductID));
                // Only the display fields, flags and price change; ProductID, SalesProductTypeID
                // and SalesSubCategoryID keep their stored values, and the row is found by
                // OnlineOrderingProductID.
                String sqlStr = "UPDATE OnlineOrderingProducts SET " +
                    " ProductName=@ProductName," +
                    "ProductDescription=@ProductDescription," +
                    "ImageID=@ImageID," +
                    "HasModifier=@HasModifier," +
                    "SelectOnlyOneModifier=@SelectOnlyOneModifier" +
                    ",IsActive=@IsActive" +
                    ",Price=@Price " +
                    "WHERE OnlineOrderingProductID=@OnlineOrderingProductID";

                DB.CreateCommand(sqlStr, pDBTran);
                DB.AddParameter("@ProductID", DbType.String, pModel.ProductID, ParameterDirection.Input);
                DB.AddParameter("@OnlineOrderingProductID", DbType.String, pModel.OnlineOrderingProductID, ParameterDirection.Input);
                DB.AddParameter("@ProductName", DbType.String, pModel.ProductName, ParameterDirection.Input);
                DB.AddParameter("@ProductDescription", DbType.String, pModel.ProductDescription, ParameterDirection.Input);
                DB.AddParameter("@ImageID", DbType.Int32, pModel.ImageID, ParameterDirection.Input);
                DB.AddParameter("@HasModifier", DbType.Boolean, pModel.HasModifier, ParameterDirection.Input);
                DB.AddParameter("@SelectOnlyOneModifier", DbType.Boolean, pModel.SelectOnlyOneModifier, ParameterDirection.Input);
                DB.AddParameter("@IsActive", DbType.Boolean, pModel.IsActive, ParameterDirection.Input);
                DB.AddParameter("@Price", DbType.Decimal, pModel.Price, ParameterDirection.Input);
                // A zero row count, such as an OnlineOrderingProductID with no row, returns false
                // without throwing.
                pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CriticalError, "", ex);
                // As on insert, the error is logged and rethrown wrapped with the ProductID, and
                // the finally block still disposes an owned handler.
                throw new Exception("Could not Update productID " + pModel.ProductID, ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return pModel.Saved;
        }
        /// <summary>
        /// Checks if the product has modifiers linked
        /// </summary>
        /// <param name="pProduct"></param>
        /// <returns></returns>
        private static bool productHasModifiersLinked(SdhProductModel pProduct)
        {
            // A null product or a non-positive ProductID counts as having no modifiers.
            if (pProduct == null || pProduct.ProductID <= 0)
            {
                return false;
            }
            // Returns true at the first selling-option ID that equals the CommentID of an active
            // cached option; for SellingOptions [4, 9] with option 9 active and option 4 inactive,
            // it returns true on 9. A product whose options are all inactive returns false.
            foreach (int ID in pProduct.SellingOptions)
            {
                foreach (SellingOptionsModel modifier in GarletorCache.SellingOptions)
                {
                    if (modifier.IsActive && ID == modifier.CommentID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static List<SellingOptionsModel> GetProductModifiers(int pProductID)
        {
            // Builds one product's active modifiers from the cached product's SellingOptions, in
            // the order those IDs are listed.
            List<SellingOptionsModel> modifiers = new List<SellingOptionsModel>();
            try
            {
                // The product is looked up in GarletorCache.Products, not the database; when no
                // cached product has pProductID the dereference throws, which the catch logs, and
                // an empty list is returned.
                foreach (int modId in GarletorCache.Products.FirstOrDefault(x => x.ProductID == pProductID).SellingOptions)
                {
                    foreach (SellingOptionsModel modCache in GarletorCache.SellingOptions)
                    {
                        // The break takes only the first active cached option for each ID, so
                        // duplicate cache entries add one modifier per ID, while an ID listed
                        // twice on the product is added twice.
                        if(modCache.IsActive && modId == modCache.CommentID)
                        {
                            modifiers.Add(modCache);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CriticalError, "", ex);
            }
            return modifiers;
        }

        /// <summary>
        /// Save the changed product
        /// </summary>
        /// <param name="pProduct"></param>
        /// <returns></returns>
        public static async Task<bool> SaveOnlineOrderingProductChange(EditedOnlineOrderingProductStruct pProduct)
        {
            // Wraps SaveChange and adds another layer of wrapping to any exception it throws.
            try
            {
                return await SaveChange(pProduct);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Save New Product", ex);
            }
        }

        public static async Task<bool> SaveOnlineOrderingModifiers(IEnumerable<SellingOptionsModel> pModifiers)
        {
            // All modifier updates share one transaction, so either every description is written
            // or, on any failure, none are.
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction trans = await DB.BeginTransaction();
            try
            {
                // Each update matches GarletorPOSComments on POSCommentID = CommentID; a modifier
                // with no row makes ExecuteNonQuery return zero, which throws and rolls back every
                // earlier update in the loop.
                foreach (SellingOptionsModel modifier in pModifiers)
                {
                    DB.CreateCommand("UPDATE GarletorPOSComments SET OnlineModifierDescription = " + DBUtils.SQLString(modifier.OnlineModifierDescription, false) + " WHERE POSCommentID = " + modifier.CommentID, trans);
                    if(await DB.ExecuteNonQuery() <= 0)
                    {
                        throw new Exception("Could not save modifier, something went wrong");
                    }
                }
                trans.Commit();
            }
            catch
            {
                // Rollback is attempted only while the transaction still has a connection, since a
                // completed ADO.NET transaction reports a null Connection; the original exception
                // is rethrown unwrapped.
                if (trans?.Connection != null)
                {
                    trans.Rollback();
                }
                throw;
            }
            finally
            {
                // The transaction and handler are disposed on both paths, after commit or after
                // rollback.
                trans.Dispose();
                DB.Dispose();
            }
            // The selling-options cache is reloaded only after a successful commit, because a
            // throw leaves before this line; an empty pModifiers commits nothing and still reloads
            // and returns true.
            GarletorCache.SellingOptions = await SellingOptions.LoadAll();
            return true;
        }


        /// <summary>
        /// Save the change to the product
        /// </summary>
        /// <param name="pProductChanged"></param>
        /// <returns></returns>
        private static async Task<bool> SaveChange(EditedOnlineOrderingProductStruct pProductChanged)
        {
            // Copies the edited fields into a fresh model and stores it through save; fields not
            // set here keep the new model's defaults.
            OnlineOrderingProductModel model = new OnlineOrderingProductModel();
            model.Saved = false;
            try
            {
                model.ProductName = pProductChanged.Name;
                // A null or empty description is stored as "Unknown".
                model.ProductDescription = string.IsNullOrEmpty(pProductChanged.Description) ? "Unknown" : pProductChanged.Description;
                model.CategoryID = pProductChanged.CategoryID;
                model.Base64Image = pProductChanged.Base64Image;
                model.ImageChanged = pProductChanged.ImageChanged;
                model.Price = pProductChanged.Price;
                model.IsActive = pProductChanged.IsActive;
                // This ID chooses the route inside save: zero or below inserts a new row, a
                // positive value updates that row.
                model.OnlineOrderingProductID = pProductChanged.OnlineOrderingProductID;
                model.ImageID = pProductChanged.ImageID;
                model.ProductID = pProductChanged.ProductID;
                model.Saved = await save(model);
            }
            catch (Exception ex)
            {
                // Insert and update failures are both rethrown under the same new-product message.
                throw new Exception("Could not Save New Product", ex);
            }
            return model.Saved;
        }

        /// <summary>
        /// Deactivate the Product
        /// </summary>
        /// <param name="pDeactivate"></param>
        /// <param name="pOnlineOrderingProductID"></param>
        /// <returns></returns>
        public static async Task<bool> DeactivateOnlineOrderingProduct(bool pDeactivate, int pOnlineOrderingProductID)
        {
            // IsActive is written straight from pDeactivate, so true stores an active row and
            // false an inactive one. An unknown ID returns false, and database errors are rethrown
            // wrapped.
            bool saved = false;

            try
            {

                String sqlStr = "UPDATE OnlineOrderingProducts SET " +
                    "IsActive = " + DatabaseHandler.SQLBoolean(pDeactivate) + " WHERE OnlineOrderingProductID = " + pOnlineOrderingProductID;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);
                    saved = (await DB.ExecuteNonQuery()) > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Save New Product", ex);
            }

            return saved;
        }


        /// <summary>
        /// Load the categories selected for the terminal
        /// </summary>
        /// <param name="pTerminalID"></param>
        /// <returns></returns>
        public static async Task<List<SelectedOnlineOrderCategoriesModel>> OnlineOrderingSelectedCategories(int pTerminalID)
        {
            // Forwards to GetOnlineOrderingSelectedCategories; both names give the same result.
            return await GetOnlineOrderingSelectedCategories(pTerminalID);
        }
        /// <summary>
        /// Get the categories selected for the terminal
        /// </summary>
        /// <param name="pTerminalID"></param>
        /// <returns></returns>
        public static async Task<List<SelectedOnlineOrderCategoriesModel>> GetOnlineOrderingSelectedCategories(int pTerminalID)
        {
            // Lists the active sales product types linked to pTerminalID, with the storage area of
            // each link.
            List<SelectedOnlineOrderCategoriesModel> selectedCat = new List<SelectedOnlineOrderCategoriesModel>();

            try
            {

                // DISTINCT covers type ID, name and storage area together, so a type linked to the
                // terminal through two storage areas gives two entries. Inactive types are left
                // out; failures are rethrown wrapped rather than logged.
                String sqlStr = "SELECT DISTINCT SP.SalesProductTypeID , SP.Name , SC.StorageAreaID  from GarletorSalesProductTypes  AS SP INNER JOIN SxCategoryStorageArea SC WITH (NOLOCK) ON SP.SalesProductTypeID = SC.CategoryID Where SC.TerminalID = " + pTerminalID + " AND SP.IsActive = " + DatabaseHandler.SQLBoolean(true);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            selectedCat.Add(new SelectedOnlineOrderCategoriesModel()
                            {
                                ProductTypeID = await DB.SQLGetId(SQLdta, 0),
                                Name = await DB.SQLGetString(SQLdta, 1),
                                StorageAreaID = await DB.SQLGetId(SQLdta, 2)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Selected Categories", ex);
            }

            return selectedCat;
        }

        /// <summary>
        /// Save the new added product
        /// </summary>
        /// <param name="pProd"></param>
        /// <returns></returns>
        public static async Task<int> SaveAddedProd(OnlineOrderingProdModel pProd)
        {
            try
            {
                // The new base product belongs to the active venue and takes MainCategoryID as its
                // ProductTypeID; an empty description becomes "Unknown", as in SaveChange.
                SdhProductModel pedProduk = new SdhProductModel(GarletorCache.ActiveVenue.VenueID);
                pedProduk.Name = pProd.ProductName;
                pedProduk.Description = string.IsNullOrEmpty(pProd.ProductDescription) ? "Unknown" : pProd.ProductDescription;
                pedProduk.ProductTypeID = pProd.MainCategoryID;
                // SdhProduct.Save returns the stored model, which carries the new ProductID and
                // the Saved flag checked below.
                pedProduk = await SdhProduct.Save(pedProduk);
                if(pedProduk.Saved)
                {
                    // The link puts the product in SalesProductTypeID with SalesSubCategoryID -1,
                    // so it starts with no subcategory; no OnlineOrderingProducts row is written
                    // here.
                    await SdhProduct.SaveSalesCategoryProducts(new List<SalesProductsList>
                        {
                            new SalesProductsList
                            {
                                Name = pedProduk.Name,
                                Description = pedProduk.Description,
                                SalesCategoryID = pProd.SalesProductTypeID,
                                SalesSubCategoryID = -1,
                                ProductID = pedProduk.ProductID
                            }
                        });
                    // Returns the new ProductID on success, or -1 below when the base product was
                    // not saved; exceptions from either save are rethrown wrapped.
                    return pedProduk.ProductID;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Save New Product", ex);
            }
            return -1;

        }
        /// <summary>
        /// Update SubCategory Display Sequence 
        /// </summary>
        /// <param name="pCategoryID"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateSubCategoryDisplaySequence(int pCategoryID)
        {
            // Renumbers the online display index of one sales type's active subcategories to 1, 2,
            // 3… in their current order, but only when they are not already in exactly that
            // sequence.
            bool saved = false;
            String sqlStr = String.Empty;
            // The subcategories come from GarletorCache through GetSubCategoryItems and are sorted
            // again with OrderBy, which is stable, so ties keep the order that method returned.
            List<OnlineOrderingCategoryModel> selectedSubCategories = GetSubCategoryItems(pCategoryID).OrderBy(SC => SC.DisplayIndex).ToList();
            // Return true if no categories exist. No need to update display sequence of categories if categories is empty.
            if (selectedSubCategories.Count() <= 0)
            {
                return true;
            }
            // Only update display sequence if there are duplicates or if the first category is not 1.
            bool rmDisplaySeqGaps = !(selectedSubCategories[0].DisplayIndex == 1 && !selectedSubCategories.Zip(selectedSubCategories.Skip(1), (prev, next) => next.DisplayIndex - prev.DisplayIndex).Any(diff => diff != 1)) || selectedSubCategories.GroupBy(x => x.DisplayIndex).Any(g => g.Count() > 1);
            if (!rmDisplaySeqGaps)
            {
                return true;
            }
            int index = 1;
            // One UPDATE per subcategory is appended to sqlStr in sorted order and the batch runs
            // as a single command; each model's DisplayIndex is set too, for the cache update
            // below.
            selectedSubCategories.ForEach(SC =>
            {
                SC.DisplayIndex = index;
                sqlStr = sqlStr + "UPDATE GarletorSalesSubCategories SET OnlineOrderingDisplayIndex=" + index + " WHERE SalesSubCategoryID=" + SC.CategoryID + ";";
                index++;
            });

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlStr);
                // Success is a row count above zero for the batch as a whole, so it does not
                // confirm that every subcategory row was found.
                saved = (await DB.ExecuteNonQuery()) > 0;
                if (saved)
                {
                    // The cached SalesSubCategories list is read, every entry that was renumbered
                    // takes its new index, and the list is assigned back so GetSubCategoryItems
                    // sees the new order; the cache is touched only when the batch reported rows.
                    List<SalesSubCategoryModel> tmp = GarletorCache.SalesSubCategories;
                    tmp.ForEach(SSC =>
                    {
                        selectedSubCategories.ForEach(SC =>
                        {
                            if (SSC.SalesSubCategoryID == SC.CategoryID)
                                SSC.OnlineOrderingDisplayIndex = SC.DisplayIndex;
                        });
                    });
                    GarletorCache.SalesSubCategories = tmp;
                }
            }
            return saved;

        }
        /// <summary>
        /// Update Online Ordering Categories 
        /// </summary>
        /// <param name="pTerminalId"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateOnlineOrderingDisplaySequence(int pTerminalId)
        {
            // Does for one terminal's sales categories what UpdateSubCategoryDisplaySequence does
            // for subcategories, with the same gap and duplicate test and the same 1, 2, 3…
            // renumbering.
            bool saved = false;
            String sqlStr = String.Empty;
            List<OnlineOrderingCategoryModel> selectedCategories = new List<OnlineOrderingCategoryModel>();
            // The set is what LoadOnlineOrderingProductCategoriesDisplay returns: active sales
            // types linked to the terminal that have at least one online product. That loader logs
            // errors and returns an empty list, which ends here as true with nothing written.
            List<OnlineOrderingCategoryModel> tmp = await LoadOnlineOrderingProductCategoriesDisplay(pTerminalId);
            selectedCategories = tmp.OrderBy(C => C.DisplayIndex).ToList();
            // Return true if no categories exist. No need to update display sequence of categories if categories is empty.
            if (selectedCategories.Count() <= 0)
            {
                return true;
            }
            // Only update display sequence if there are duplicates or if the first category is not 1.
            bool rmDisplaySeqGaps = !(selectedCategories[0].DisplayIndex == 1 && !selectedCategories.Zip(selectedCategories.Skip(1), (prev, next) => next.DisplayIndex - prev.DisplayIndex).Any(diff => diff != 1)) || selectedCategories.GroupBy(x => x.DisplayIndex).Any(g => g.Count() > 1);
            if (!rmDisplaySeqGaps)
            {
                return true;
            }

            int index = 1;
            selectedCategories.ForEach(C =>
            {
                C.DisplayIndex = index;
                // The index is stored on the GarletorSalesProductTypes row itself, not per
                // terminal, so renumbering for one terminal also changes the order seen by any
                // other terminal showing the same type.
                sqlStr = sqlStr + "UPDATE GarletorSalesProductTypes SET OnlineOrderingDisplayIndex=" + index + " WHERE SalesProductTypeID=" + C.CategoryID + ";";
                index++;
            });

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlStr);
                saved = (await DB.ExecuteNonQuery()) > 0;
                if (saved)
                {
                    // The cached SalesProductTypes entries that were renumbered take their new
                    // index and the list is assigned back, only when the batch reported affected
                    // rows.
                    List<SalesProductTypeModel> tmp2 = GarletorCache.SalesProductTypes;
                    tmp2.ForEach(SC =>
                    {
                        selectedCategories.ForEach(C =>
                        {
                            if (SC.SalesProductTypeID == C.CategoryID)
                                SC.OnlineOrderingDisplayIndex = C.DisplayIndex;
                        });
                    });
                    GarletorCache.SalesProductTypes = tmp2;
                }
            }
            return saved;

        }
        /// <summary>
        /// Save Category to Terminal
        /// </summary>
        /// <param name="pCat"></param>
        /// <param name="pTerminalID"></param>
        /// <returns></returns>
        public static async Task<bool> SaveCategoryToTerminal(List<CategoryStoragePrinter> pCat, int pTerminalID)
        {
            // Replaces one terminal's full set of category links inside a transaction: its
            // existing SxCategoryStorageArea rows are deleted and the supplied ones inserted.
            bool saved = false;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            using (DbTransaction dbTran = await DB.BeginTransaction())
            {
                try
                {
                    //Delete all records from this table
                    String sqlStr = "DELETE FROM SxCategoryStorageArea WHERE TerminalID=" + DBUtils.SQLSetIdStr(pTerminalID);
                    // The delete is limited to this terminal's rows and its row count is ignored,
                    // so a terminal with no links yet is handled the same way.
                    DB.CreateCommand(sqlStr, dbTran);
                    await DB.ExecuteNonQuery();
                    //Insert them again
                    if (pCat != null)
                    {
                        //For each product Type in category Selected
                        for (int i = 0; i < pCat.Count; i++)
                        {
                            // Each link gets its LinkID from SdlSequence under the name
                            // "SxCategoryStorageArea". A null or empty pCat leaves the terminal
                            // with no links and the method returns false, though the delete is
                            // still committed.
                            int ID = await SdlSequence.GetNextValue("SxCategoryStorageArea");
                            sqlStr = "INSERT INTO SxCategoryStorageArea (LinkID,TerminalID, CategoryID, StorageAreaID, Printer, Printer2, CombinedPrint, UseRecipeStorageArea) VALUES (" + ID + "," + DBUtils.SQLSetIdStr(pTerminalID) + "," + DBUtils.SQLSetIdStr(pCat[i].CategoryID) + "," + DBUtils.SQLSetIdStr(pCat[i].StorageAreaID) + "," + DBUtils.SQLString(pCat[i].Printer, true) + "," + DBUtils.SQLString(pCat[i].Printer2, true) + "," + DatabaseHandler.SQLBoolean(pCat[i].CombinedPrint) + "," + DatabaseHandler.SQLBoolean(pCat[i].UseRecipeStorageArea) + ")";
                            DB.CreateCommand(sqlStr, dbTran);
                            ID = await DB.ExecuteNonQuery();
                            // saved reflects only the latest insert; ID is reused to hold its
                            // affected-row count.
                            saved = ID > 0;
                        }
                    }
                    // The commit covers the delete and all inserts together; if any step throws,
                    // the rollback below restores the earlier links.
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback runs only while the transaction still has a connection, and the
                    // error is rethrown wrapped; the using blocks then dispose the transaction and
                    // handler.
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }
                    throw new Exception("Could not Save Selected Categories", ex);
                }
            }
            // The terminals cache is reloaded after the transaction has closed, and only when
            // nothing threw, so cached terminal data picks up the new links.
            GarletorCache.Terminals = await SdhTerminal.LoadAll();
            return saved;
        }
        /// <summary>
        /// Deactivate SalesProductType (category)
        /// </summary>
        /// <param name="pCatID"></param>
        /// <param name="pDeactivate"></param>
        /// <returns></returns>
        public static async Task<bool> DeactivateOnlineOrderingSalesCategory(int pCatID, bool pDeactivate)
        {
            // IsActive is set to the opposite of pDeactivate, so true deactivates and false
            // reactivates the sales type.
            bool saved = false;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                try
                {
                    String sqlStr = "UPDATE GarletorSalesProductTypes SET " +
                        " IsActive=" + DatabaseHandler.SQLBoolean(!pDeactivate) +
                        " WHERE SalesProductTypeID=" + pCatID;

                    DB.CreateCommand(sqlStr);
                    var ret = await DB.ExecuteNonQuery();
                    saved = ret > 0;
                    // The SalesProductTypes cache is reloaded after the update whether or not a
                    // row matched, so after any run that does not throw it reflects the table.
                    GarletorCache.SalesProductTypes = await SalesProductType.LoadAll();
                }
                catch (Exception ex)
                {
                    // The wrapped exception's message names the direction of the requested change.
                    if (pDeactivate)
                    {
                        throw new Exception("Could not Deactivate Category Selected", ex);
                    }
                    throw new Exception("Could not Reactivate Category Selected", ex);
                }
            }
            return saved;

        }

        public static async Task<bool> ExecuteUpdateProcedure(int pTerminalID, int pRateNameID = -1)
        {
            // Refreshes one terminal's online products by running the SetOnlineOrderingProducts
            // stored procedure, then puts the category display order back into sequence.
            try
            {
                // A non-positive pRateNameID, including the default -1, is replaced by the venue's
                // DefaultRateNameID from GarletorCache.ActiveVenueFromDB.
                if (pRateNameID <= 0)
                {
                    pRateNameID = GarletorCache.ActiveVenueFromDB.DefaultRateNameID;
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("SetOnlineOrderingProducts");
                    // A command timeout of 0 makes ADO.NET wait without limit, so a long run of
                    // the procedure is not cut off.
                    DB.SetCommandTimeout(0);
                    DB.SetCommandType(CommandType.StoredProcedure);
                    DB.AddParameter("@TerminalID", DbType.Int32, pTerminalID, ParameterDirection.Input);
                    DB.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
                // Renumbering runs after the procedure so it sees the product set the procedure
                // produced; its own result is ignored.
                await UpdateOnlineOrderingDisplaySequence(pTerminalID);
            }
            catch (Exception ex)
            {
                // Any failure, in the procedure or in the renumbering, is logged and reported as
                // false instead of being thrown.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CriticalError, "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Load the Online Products
        /// </summary>
        /// <param name="pImages"></param>
        /// <param name="pViewInactive"></param>
        /// <returns></returns>
        public static async Task<List<OnlineOrderingProductModel>> LoadOnlineOrderingProducts(bool pImages, bool pViewInactive = false)
        {
            try
            {
                // Passing -1 as the product ID loads every product. Load already logs and swallows
                // its own errors, so the empty list below is returned only if something outside it
                // throws.
                return await Load(-1, pImages, pViewInactive);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CriticalError, "", ex);
            }
            return new List<OnlineOrderingProductModel>();
        }

        /// <summary>
        /// Save the list of products
        /// </summary>
        /// <param name="pProduct"></param>
        /// <returns></returns>
        public static async Task<bool> SaveProductsList(List<OnlineOrderingProductModel> pProduct)
        {
            // Stores each product through save, then each of its sub rows through
            // SellingOptions.Save, writing every returned sub row back into prod.SubRows.
            bool saved = false;
            try
            {
                foreach (OnlineOrderingProductModel prod in pProduct)
                {
                    // The result is the Saved flag of the last sub row processed, cleared again by
                    // a later product save that returns false; a list with no sub rows returns
                    // false even when every product saved.
                    if (!await save(prod)) { saved = false; }
                    if (prod.SubRows != null && prod.SubRows.Count > 0)
                    {
                        for (int i = 0; i < prod.SubRows.Count; i++)
                        {
                            prod.SubRows[i] = await SellingOptions.Save(prod.SubRows[i]);
                            saved = prod.SubRows[i].Saved;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any save stops the loop and is logged, and the flag reached so
                // far is returned; products earlier in the list stay stored, since no transaction
                // spans them.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CriticalError, "", ex);
            }
            return saved;
        }

        /// <summary>
        /// Load Online Ordering Product Categories
        /// </summary>
        /// <param name="pTerminalID"></param>
        /// <returns></returns>
        public static async Task<List<OnlineOrderingCategoryModel>> LoadOnlineOrderingProductCategories(int pTerminalID)
        {
            // Builds a terminal's category tree: active linked sales types, each holding its
            // active cached subcategories, with both levels sorted by display index.
            List<OnlineOrderingCategoryModel> categories = new List<OnlineOrderingCategoryModel>();
            try
            {
                // Each query row is matched against this list, which has one entry per distinct
                // storage area linked to the type, so a type linked through two areas is added
                // twice. A failure here is rethrown by that method and logged by the catch below.
                List<SelectedOnlineOrderCategoriesModel> cat = await OnlineOrderingSelectedCategories(pTerminalID);

                // DISTINCT over ID, name, description and display index gives one row per linked
                // active type.
                String sqlStr = " SELECT DISTINCT SP.SalesProductTypeID " +
                                ",SP.Name " +
                                ",SP.Description " +
                                ",SP.OnlineOrderingDisplayIndex " +
                                "FROM GarletorSalesProductTypes SP WITH (NOLOCK) " +
                                "INNER JOIN SxCategoryStorageArea SX WITH (NOLOCK) ON SP.SalesProductTypeID = SX.CategoryID " +
                                "WHERE SX.TerminalID = " + pTerminalID + " AND SP.IsActive=" + DatabaseHandler.SQLBoolean(true);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                foreach (SelectedOnlineOrderCategoriesModel selectedCategory in cat)
                                {
                                    // Each match adds a model with an empty SubCategories list for
                                    // the loop below to fill; DisplayIndex is read from ordinal 3.
                                    if (selectedCategory.ProductTypeID == (await DB.SQLGetId(SQLdta, 0)))
                                    {
                                        categories.Add(new OnlineOrderingCategoryModel
                                        {
                                            CategoryID = await DB.SQLGetId(SQLdta, 0),
                                            Name = await DB.SQLGetString(SQLdta, 1),
                                            DisplayIndex = await DB.SQLGetId(SQLdta, 3),
                                            SubCategories = new List<OnlineOrderingCategoryModel>()
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                // Subcategories come from GarletorCache.SalesSubCategories, not the database, so
                // they reflect the cache as last loaded; only active ones whose SalesProductTypeID
                // equals the category's ID are attached.
                foreach (OnlineOrderingCategoryModel categoryItem in categories)
                {
                    foreach (SalesSubCategoryModel SC in GarletorCache.SalesSubCategories)
                    {
                        if (SC.IsActive && SC.SalesProductTypeID == categoryItem.CategoryID)
                        {
                            categoryItem.SubCategories.Add(new OnlineOrderingCategoryModel()
                            {
                                CategoryID = SC.SalesSubCategoryID,
                                Name = SC.Name,
                                DisplayIndex = SC.OnlineOrderingDisplayIndex,
                                SubCategories = null
                            });
                        }
                    }
                    // Sort subcategories for each category
                    if (categoryItem.SubCategories != null && categoryItem.SubCategories.Count > 0)
                    {
                        // List.Sort is not stable, so subcategories with equal DisplayIndex can
                        // come out in any order.
                        categoryItem.SubCategories.Sort(delegate (OnlineOrderingCategoryModel x, OnlineOrderingCategoryModel y)
                            {
                                return x.DisplayIndex.CompareTo(y.DisplayIndex);
                            }
                        );
                    }
                }
                // Sort categories
                if (categories != null && categories.Count > 0)
                {
                    // Categories are sorted the same way, and equal indexes again have no fixed
                    // order.
                    categories.Sort(delegate (OnlineOrderingCategoryModel x, OnlineOrderingCategoryModel y)
                        {
                            return x.DisplayIndex.CompareTo(y.DisplayIndex);
                        }
                    );
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and whatever was built so far is returned.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CriticalError, "", ex);
            }
            return categories;
        }

        /// <summary>
        /// Load Online Ordering Product Categories
        /// </summary>
        /// <param name="pTerminalID"></param>
        /// <returns></returns>
        public static async Task<List<OnlineOrderingCategoryModel>> LoadOnlineOrderingProductCategoriesDisplay(int pTerminalID)
        {
            // Lists the active sales types linked to a terminal that have at least one
            // online-ordering product, sorted by display index;
            // UpdateOnlineOrderingDisplaySequence renumbers exactly this set.
            List<OnlineOrderingCategoryModel> categories = new List<OnlineOrderingCategoryModel>();
            List<OnlineOrderingCategoryModel> tmpList = new List<OnlineOrderingCategoryModel>();
            try
            {
                // The joins go from OnlineOrderingProducts through SxSalesCategoryProducts to each
                // product's sales type and require that type to be linked to the terminal, so a
                // type with no online products does not appear. The terminal ID is bound as a
                // parameter.
                String sqlStr = " SELECT DISTINCT PT.SalesProductTypeID " +
                               ",PT.Name " +
                               ",PT.Description " +
                               ",PT.OnlineOrderingDisplayIndex " +
                               "FROM OnlineOrderingProducts OP WITH (NOLOCK) " +
                               "INNER JOIN SxSalesCategoryProducts P WITH (NOLOCK) ON P.ProductID = OP.ProductID " +
                               "INNER JOIN SxCategoryStorageArea SXC WITH (NOLOCK) ON (P.SalesProductTypeID = SXC.CategoryID) " +
                               "INNER JOIN GarletorSalesProductTypes PT WITH (NOLOCK) ON " +
                                    " PT.SalesProductTypeID = SXC.CategoryID " +
                               "WHERE SXC.TerminalID=@TerminalID " +
                               "AND PT.IsActive=" + DatabaseHandler.SQLBoolean(true);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);
                    DB.AddParameter("@TerminalID", DbType.Int32, pTerminalID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // DisplayIndex is read with Convert.ToInt32 on the raw value, so a
                                // NULL OnlineOrderingDisplayIndex throws; the catch logs it and
                                // the result is empty, because categories is filled only after
                                // every row is read.
                                tmpList.Add(new OnlineOrderingCategoryModel
                                {
                                    CategoryID = await DB.SQLGetId(SQLdta, 0),
                                    Name = await DB.SQLGetString(SQLdta, 1),
                                    DisplayIndex = Convert.ToInt32(SQLdta[3]),
                                    SubCategories = new List<OnlineOrderingCategoryModel>()
                                });
                            }
                        }
                    }
                }

                // Sorting happens on tmpList, which is copied into categories only after the read
                // succeeded, so a failure never returns a partial list.
                tmpList.Sort(delegate (OnlineOrderingCategoryModel x, OnlineOrderingCategoryModel y)
                {
                    return x.DisplayIndex.CompareTo(y.DisplayIndex);
                }
                );
                foreach (OnlineOrderingCategoryModel temp in tmpList)
                {
                    categories.Add(temp);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CriticalError, "", ex);
            }

            return categories;
        }
        /// <summary>
        /// Load Online Ordering Display Sequence Categories list
        /// </summary>
        /// <returns></returns>
        public static List<OnlineOrderingCategoryModel> LoadOnlineOrderingDisplaySequenceCategories()
        {
            // Works only from GarletorCache.ProductTypes, with no database call, and returns
            // active product types sorted by their online display index.
            List<OnlineOrderingCategoryModel> categories = new List<OnlineOrderingCategoryModel>();
            List<OnlineOrderingCategoryModel> tmpList = new List<OnlineOrderingCategoryModel>();


            foreach (SdhProductTypeModel PT in GarletorCache.ProductTypes)
            {
                // Consolidated and KitchenScreen types are skipped, along with inactive ones.
                if (PT.ProductTypeType != ProductTypeTypes.Consolidated && PT.ProductTypeType != ProductTypeTypes.KitchenScreen && PT.IsActive)
                {
                    tmpList.Add(new OnlineOrderingCategoryModel()
                    {
                        Name = PT.Name,
                        CategoryID = PT.ProductTypeID,
                        DisplayIndex = PT.OnlineOrderingDisplayIndex,
                        SubCategories = new List<OnlineOrderingCategoryModel>()
                    });
                }
            }
            // Ties in OnlineOrderingDisplayIndex have no fixed order, because List.Sort is not
            // stable.
            tmpList.Sort(delegate (OnlineOrderingCategoryModel x, OnlineOrderingCategoryModel y)
            {
                return x.DisplayIndex.CompareTo(y.DisplayIndex);
            });
            foreach (OnlineOrderingCategoryModel temp in tmpList)
            {
                categories.Add(temp);
            }

            return categories;
        }

        /// <summary>
        /// Load Online Ordering Display Sequence Sub Categories list for passed category ID
        /// </summary>
        /// <param name="pCategoryID"></param>
        /// <returns></returns>
        public static List<OnlineOrderingCategoryModel> GetSubCategoryItems(int pCategoryID)
        {
            // Lists the active cached subcategories of one sales type, sorted by online display
            // index; UpdateSubCategoryDisplaySequence uses this as the set it renumbers.
            List<OnlineOrderingCategoryModel> subCategories = new List<OnlineOrderingCategoryModel>();
            List<OnlineOrderingCategoryModel> tmpList = new List<OnlineOrderingCategoryModel>();
            try
            {
                // A pCategoryID with no matching subcategories gives an empty list; an exception
                // such as a null cache list is rethrown wrapped.
                foreach (SalesSubCategoryModel SC in GarletorCache.SalesSubCategories)
                {
                    if (SC.IsActive && SC.SalesProductTypeID == pCategoryID)
                    {
                        tmpList.Add(new OnlineOrderingCategoryModel()
                        {
                            CategoryID = SC.SalesSubCategoryID,
                            Name = SC.Name,
                            DisplayIndex = SC.OnlineOrderingDisplayIndex,
                            SubCategories = null
                        });
                    }
                }
                tmpList.Sort(delegate (OnlineOrderingCategoryModel x, OnlineOrderingCategoryModel y)
                {
                    return x.DisplayIndex.CompareTo(y.DisplayIndex);
                });
                foreach (OnlineOrderingCategoryModel temp in tmpList)
                {
                    subCategories.Add(temp);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Sub Categories!", ex);
            }
            return subCategories;
        }

        /// <summary>
        /// Save display sequence of categories
        /// </summary>
        /// <param name="pCategoryDisplay"></param>
        /// <returns></returns>
        public static async Task<bool> SaveDisplaySequenceCategories(List<SaveCategoriesModel> pCategoryDisplay)
        {
            // Reloads every sales type through SalesProductType.LoadAll and saves a new online
            // display index for each one whose ID appears in pCategoryDisplay.
            bool saved = false;
            List<SalesProductTypeModel> salesProductTypes = await SalesProductType.LoadAll();
            for (int i = 0; i < salesProductTypes.Count; i++)
            {
                foreach (SaveCategoriesModel cat in pCategoryDisplay)
                {
                    // Each match sets the index and saves at once, replacing the list entry with
                    // the returned model; an ID listed twice in pCategoryDisplay is saved once per
                    // entry and the last index wins.
                    if (salesProductTypes[i].SalesProductTypeID == cat.ProductTypeID)
                    {
                        salesProductTypes[i].OnlineOrderingDisplayIndex = cat.DisplayIndex;
                        salesProductTypes[i] = await SalesProductType.Save(salesProductTypes[i]);
                        saved = salesProductTypes[i].Saved;
                    }
                }
            }
            // Only the last save made decides the result, and a list matching no type returns
            // false.
            return saved;
        }
        /// <summary>
        /// Save display sequence of sub categories
        /// </summary>
        /// <param name="pSubCategoryDisplay"></param>
        /// <returns></returns>
        public static async Task<bool> SaveDisplaySequenceSubCategories(List<SaveCategoriesModel> pSubCategoryDisplay)
        {
            // Does the same for subcategories, loading them all through SalesSubCategory.LoadAll.
            bool saved = false;
            List<SalesSubCategoryModel> allSubCategories = await SalesSubCategory.LoadAll();
            foreach (SalesSubCategoryModel SC in allSubCategories)
            {
                foreach (SaveCategoriesModel cat in pSubCategoryDisplay)
                {
                    // Each SaveCategoriesModel's ProductTypeID is matched against
                    // SalesSubCategoryID, so callers put the subcategory ID in that field.
                    if (cat.ProductTypeID == SC.SalesSubCategoryID)
                    {
                        SC.OnlineOrderingDisplayIndex = cat.DisplayIndex;
                        var result = await SalesSubCategory.Save(SC);
                        // The loaded model is changed in place, and the result follows only the
                        // last save made.
                        saved = result.Saved;
                    }
                }
            }
            // GarletorCache.SalesSubCategories is not updated here.
            return saved;
        }
    }

}
