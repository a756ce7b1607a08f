/*
 * Reads and writes the product lines of an online order in the OnlineOrderProducts table. Rows are
 * keyed by OnlineOrderProductID: an ID above zero updates the existing row, and any other ID first
 * takes the next value from SdlSequence and then inserts. Modifier IDs are stored as one
 * comma-separated string and are parsed back into integers on load. Save opens its own handler,
 * while SaveProducts runs on a connection and transaction the caller passes in, so a whole order's
 * lines can be committed or rolled back together. Each failure is logged under the active venue
 * and rethrown wrapped in a new exception.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public class OnlineOrderProduct
    {
        /// <summary>
        /// Saves one order line on its own connection and returns the same model with Saved set.
        /// Saved is true only when the statement reports at least one affected row.
        /// </summary>
        public static async Task<OnlineOrderProductModel> Save(OnlineOrderProductModel pModel)
        {
            // Saved is cleared first so that a model returned early, or one that failed to save,
            // never keeps true from an earlier call.
            pModel.Saved = false;

            // A line needs both a positive OrderID and a positive ProductID; otherwise the model
            // comes back unsaved and the database is not touched.
            if (pModel.OrderID <= 0 || pModel.ProductID <= 0)
                return pModel;

            string lSQL;

            if (pModel.OnlineOrderProductID > 0)
            {
                lSQL = @"UPDATE OnlineOrderProducts SET OrderID=@OrderID,ProductID=@ProductID,Price=@Price,Quantity=@Quantity,SpecialInstruction=@SpecialInstruction,Modifiers=@Modifiers WHERE OnlineOrderProductID=@OnlineOrderProductID";
            }
            else
            {
                // The new ID is written to the model before the insert runs, so the model keeps it
                // even if the insert then fails.
                pModel.OnlineOrderProductID = await SdlSequence.GetNextValue("OnlineOrderProducts");
                lSQL = @"INSERT INTO OnlineOrderProducts (OnlineOrderProductID, OrderID, ProductID, Price, Quantity, SpecialInstruction, Modifiers) VALUES (  @OnlineOrderProductID,@OrderID,@ProductID,@Price,@Quantity,@SpecialInstruction,@Modifiers)";
            }

            var DB = DatabaseHandler.GetDatabaseHandler("");

            try
            {
                DB.CreateCommand(lSQL, null);
                DB.AddParameter("@OnlineOrderProductID", DbType.Int32, pModel.OnlineOrderProductID, ParameterDirection.Input);
                DB.AddParameter("@OrderID", DbType.Int32, pModel.OrderID, ParameterDirection.Input);
                DB.AddParameter("@ProductID", DbType.Int32, pModel.ProductID, ParameterDirection.Input);
                DB.AddParameter("@Price", DbType.Decimal, pModel.Price, ParameterDirection.Input);
                DB.AddParameter("@Quantity", DbType.Int32, pModel.Quantity, ParameterDirection.Input);
                DB.AddParameter("@SpecialInstruction", DbType.String, pModel.SpecialInstruction, ParameterDirection.Input);
                // Modifiers must not be null, because string.Join throws on a null list. A list
                // such as [3, 17] is stored as "3,17", and an empty list is stored as an empty
                // string.
                DB.AddParameter("@Modifiers", DbType.String, string.Join(",", pModel.Modifiers), ParameterDirection.Input);

                int lResult = await DB.ExecuteNonQuery();
                pModel.Saved = (lResult > 0);
            }
            catch (Exception lException)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.OnlineOrderingErrors, "Could not save Online Order Product", lException);
                // The original exception is kept as the inner exception, so callers still see the
                // cause.
                throw new Exception("Could not save Online Order Product", lException);
            }
            finally
            {
                // The handler is disposed on every path, including after the rethrow above.
                DB?.Dispose();
            }

            return pModel;
        }

        /// <summary>
        /// Fetches the line for one order and product pair. When several rows match, only the first
        /// is read. When no row matches, a model with default values is returned, so callers must
        /// check OnlineOrderProductID rather than compare with null.
        /// </summary>
        private static async Task<OnlineOrderProductModel> Load(int pOrderID, int pProductID)
        {
            OnlineOrderProductModel onlineOrderProduct = new OnlineOrderProductModel();
            try
            {
                // NOLOCK lets this read see rows that another transaction has not yet committed.
                string lSQL = "SELECT OnlineOrderProductID,OrderID,ProductID,Price,Quantity,SpecialInstruction,Modifiers" +
                    " FROM OnlineOrderProducts WITH (NOLOCK)" +
                    " WHERE OrderID=@OrderID AND ProductID=@ProductID";

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lSQL, null);
                    DB.AddParameter("@OrderID", DbType.Int32, pOrderID, ParameterDirection.Input);
                    DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            onlineOrderProduct.OnlineOrderProductID = await DB.SQLGetId(SQLdta, 0);
                            onlineOrderProduct.OrderID = await DB.SQLGetId(SQLdta, 1);
                            onlineOrderProduct.ProductID = await DB.SQLGetId(SQLdta, 2);
                            onlineOrderProduct.Price = await DB.SQLGetDecimal(SQLdta, 3);
                            onlineOrderProduct.Quantity = await DB.SQLGetId(SQLdta, 4);
                            onlineOrderProduct.SpecialInstruction = await DB.SQLGetString(SQLdta, 5);

                            var modifiers = await DB.SQLGetString(SQLdta, 6);
                            if (!string.IsNullOrEmpty(modifiers))
                            {
                                // Reverses the join done on save, so "3,17" becomes [3, 17]. A
                                // non-numeric entry makes int.Parse throw, and that is reported as
                                // a load failure.
                                onlineOrderProduct.Modifiers = modifiers.Split(',').Select(int.Parse).ToList();
                            }
                        }
                    }

                }

                return onlineOrderProduct;
            }
            catch (Exception lException)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.OnlineOrderingErrors, "Could not load Online Order Product", lException);
                throw new Exception("Could not load Online Order Product", lException);
            }
        }

        /// <summary>
        /// Writes every line of an order through the caller's connection and transaction. It does
        /// not commit, roll back or dispose; all of that is left to the caller. Returns false for a
        /// null or empty list without running any SQL.
        /// </summary>
        public static async Task<bool> SaveProducts(List<OnlineOrderProductModel> pProducts, int pOrderID, DatabaseInterface.IDatabase pDB, DbTransaction pDBTran)
        {
            if (pProducts == null || pProducts.Count <= 0)
                return false;

            // This is overwritten on each pass, but a failed row throws before the next one, so
            // reaching the return means every row affected at least one record.
            bool savedAll = false;

            try
            {
                foreach (var P in pProducts)
                {
                    string lSQL;

                    if (P.OnlineOrderProductID > 0)
                    {
                        lSQL = @"UPDATE OnlineOrderProducts SET OrderID=@OrderID,ProductID=@ProductID,Price=@Price,Quantity=@Quantity,SpecialInstruction=@SpecialInstruction,Modifiers=@Modifiers WHERE OnlineOrderProductID=@OnlineOrderProductID";
                    }
                    else
                    {
                        P.OnlineOrderProductID = await SdlSequence.GetNextValue("OnlineOrderProducts");
                        lSQL = @"INSERT INTO OnlineOrderProducts (OnlineOrderProductID, OrderID, ProductID, Price, Quantity, SpecialInstruction, Modifiers) VALUES (  @OnlineOrderProductID,@OrderID,@ProductID,@Price,@Quantity,@SpecialInstruction,@Modifiers)";
                    }

                    pDB.CreateCommand(lSQL, pDBTran);
                    pDB.AddParameter("@OnlineOrderProductID", DbType.Int32, P.OnlineOrderProductID, ParameterDirection.Input);
                    // The pOrderID argument is written for every line, whatever OrderID each model
                    // holds, and the models' own OrderID values are left unchanged.
                    pDB.AddParameter("@OrderID", DbType.Int32, pOrderID, ParameterDirection.Input);
                    pDB.AddParameter("@ProductID", DbType.Int32, P.ProductID, ParameterDirection.Input);
                    pDB.AddParameter("@Price", DbType.Decimal, P.Price, ParameterDirection.Input);
                    pDB.AddParameter("@Quantity", DbType.Int32, P.Quantity, ParameterDirection.Input);
                    pDB.AddParameter("@SpecialInstruction", DbType.String, P.SpecialInstruction, ParameterDirection.Input);
                    pDB.AddParameter("@Modifiers", DbType.String, string.Join(",", P.Modifiers), ParameterDirection.Input);

                    int lResult = await pDB.ExecuteNonQuery();
                    P.Saved = (lResult > 0);

                    savedAll = (lResult > 0);

                    // This throws as soon as one row affects nothing. Rows already written stay in
                    // the caller's transaction until the caller rolls it back.
                    if (!P.Saved)
                        throw new Exception("Could not save all products on order, rolling back database table");
                }
            }
            catch (Exception lException)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.OnlineOrderingErrors, "Could not save Online Order Product", lException);
                throw new Exception("Could not save Online Order Product", lException);
            }
          
            return savedAll;
        }

        /// <summary>
        /// Returns all lines of an order in the order the reader yields them. The list is empty
        /// when the order has no lines.
        /// </summary>
        public static async Task<List<OnlineOrderProductModel>> LoadProducts(int pOrderID)
        {
            List<OnlineOrderProductModel> products = new List<OnlineOrderProductModel>();
            try
            {
                string lSQL = "SELECT OnlineOrderProductID,OrderID,ProductID,Price,Quantity,SpecialInstruction,Modifiers" +
                    " FROM OnlineOrderProducts WITH (NOLOCK)" +
                    " WHERE OrderID=@OrderID";

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lSQL, null);
                    DB.AddParameter("@OrderID", DbType.Int32, pOrderID, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            OnlineOrderProductModel product = new OnlineOrderProductModel();
                            product.OnlineOrderProductID = await DB.SQLGetId(SQLdta, 0);
                            product.OrderID = await DB.SQLGetId(SQLdta, 1);
                            product.ProductID = await DB.SQLGetId(SQLdta, 2);
                            product.Price = await DB.SQLGetDecimal(SQLdta, 3);
                            product.Quantity = await DB.SQLGetId(SQLdta, 4);
                            product.SpecialInstruction = await DB.SQLGetString(SQLdta, 5);

                            var modifiers = await DB.SQLGetString(SQLdta, 6);
                            if (!string.IsNullOrEmpty(modifiers))
                            {
                                // An empty or NULL column leaves Modifiers at the model's default
                                // value.
                                product.Modifiers = modifiers.Split(',').Select(int.Parse).ToList();
                            }

                            products.Add(product);
                        }
                    }

                }

                return products;
            }
            catch (Exception lException)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.OnlineOrderingErrors, "Could not load Online Order Product", lException);
                throw new Exception("Could not load Online Order Product", lException);
            }
        }
    }
}
