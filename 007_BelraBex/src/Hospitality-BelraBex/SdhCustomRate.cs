/*
 * Loads and saves custom rates in SdCustomRates together with their extra product rows in
 * SdCustomProductRates. Load reads one rate's price columns and then calls loadExtraProducts on
 * the same handle and transaction to fill the product list. Save chooses between update and insert
 * by CustomRateID, taking a new ID from SdlSequence for inserts. Inside one transaction it writes
 * the rate, then replaces all of that rate's product rows, and commits only after both steps.
 * ProductExist, GetPackageName and IsCustomPackage are small lookups on an in-memory model or on a
 * single column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using static BelraBex.DBUtils;
namespace BelraBex
{
    public class SdhCustomRate
    {
        public static async Task<SdhCustomRateModel> Load(int pCustomRateID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var model = new SdhCustomRateModel();
            // A negative ID returns a default model without querying; zero still runs the query.
            if (pCustomRateID < 0) return model;
            // A handle passed in is left open for the caller; only one opened here is disposed in
            // the finally block.
            var doDispose = DB == null;
            var SQLstr = "SELECT RateType,IsPackage,Adult1,Adult2,Adult3,Adult4,Adult5,Adult6,"
                                + "Adult7,Adult8,Adult9p,Child1,Child2,Child3,Unit,Adultpp,Child1pp,"
                                + "Child2pp,Child3pp,Quantity,PackageName FROM SdCustomRates WITH (NOLOCK) WHERE CustomRateID=@CustomRateID";
            try
            {
                if (doDispose) DB = DatabaseHandler.GetDatabaseHandler("");
                DB.CreateCommand(SQLstr, pDBTran);
                DB.AddParameter("@CustomRateID", DbType.Int32, pCustomRateID);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    // If no row matches, every field keeps its default, yet CustomRateID is still
                    // set and extra products are still loaded, so a missing rate comes back as a
                    // default model carrying the requested ID.
                    if (await SQLdta.ReadAsync())
                    {
                        // RateType is stored as a byte and widened to Int16; a NULL value falls
                        // back to RateTypeConsts.PerAdult.
                        model.RateType = await SQLdta.IsDBNullAsync(0) ? Convert.ToInt16(RateTypeConsts.PerAdult) : Convert.ToInt16(SQLdta.GetByte(0));
                        // IsPackage is read without a null check, unlike RateType and Quantity.
                        model.IsPackage = SQLdta.GetBoolean(1);
                        model.Adult1 = await DB.SQLGetDecimal(SQLdta, 2);
                        model.Adult2 = await DB.SQLGetDecimal(SQLdta, 3);
                        model.Adult3 = await DB.SQLGetDecimal(SQLdta, 4);
                        model.Adult4 = await DB.SQLGetDecimal(SQLdta, 5);
                        model.Adult5 = await DB.SQLGetDecimal(SQLdta, 6);
                        model.Adult6 = await DB.SQLGetDecimal(SQLdta, 7);
                        model.Adult7 = await DB.SQLGetDecimal(SQLdta, 8);
                        model.Adult8 = await DB.SQLGetDecimal(SQLdta, 9);
                        model.Adult9p = await DB.SQLGetDecimal(SQLdta, 10);
                        model.Child1 = await DB.SQLGetDecimal(SQLdta, 11);
                        model.Child2 = await DB.SQLGetDecimal(SQLdta, 12);
                        model.Child3 = await DB.SQLGetDecimal(SQLdta, 13);
                        model.Unit = await DB.SQLGetDecimal(SQLdta, 14);
                        model.Adultpp = await DB.SQLGetDecimal(SQLdta, 15);
                        model.Child1pp = await DB.SQLGetDecimal(SQLdta, 16);
                        model.Child2pp = await DB.SQLGetDecimal(SQLdta, 17);
                        model.Child3pp = await DB.SQLGetDecimal(SQLdta, 18);
                        // A NULL Quantity becomes 0.
                        model.Quantity = await SQLdta.IsDBNullAsync(19) ? 0 : SQLdta.GetInt32(19);
                        model.PackageName = await DB.SQLGetString(SQLdta, 20);
                    }
                    model.CustomRateID = pCustomRateID;
                }
                // This runs only after the first reader's using block has closed, because
                // loadExtraProducts issues a new command on the same handle.
                model = await loadExtraProducts(model, DB, pDBTran);
            }
            catch (Exception exc)
            {
                throw new Exception("Could not load the Rate", exc);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }
            return model;
        }
        public static async Task<SdhCustomRateModel> Save(SdhCustomRateModel pModel)
        {
            // Saved is cleared first, so it stays false unless the main statement affects at least
            // one row.
            pModel.Saved = false;
            string SQLstr;
            // A positive ID means the row already exists and is updated; zero or a negative ID
            // means a new row is created.
            if (pModel.CustomRateID > 0)
            {
                // Update
                SQLstr = "UPDATE SdCustomRates SET "
                                + "RateType=" + pModel.RateType
                                + ",IsPackage=" + DatabaseHandler.SQLBoolean(pModel.IsPackage)
                                + ",Adult1=" + pModel.Adult1
                                + ",Adult2=" + pModel.Adult2
                                + ",Adult3=" + pModel.Adult3
                                + ",Adult4=" + pModel.Adult4
                                + ",Adult5=" + pModel.Adult5
                                + ",Adult6=" + pModel.Adult6
                                + ",Adult7=" + pModel.Adult7
                                + ",Adult8=" + pModel.Adult8
                                + ",Adult9p=" + pModel.Adult9p
                                + ",Child1=" + pModel.Child1
                                + ",Child2=" + pModel.Child2
                                + ",Child3=" + pModel.Child3
                                + ",Unit=" + pModel.Unit
                                + ",Adultpp=" + pModel.Adultpp
                                + ",Child1pp=" + pModel.Child1pp
                                + ",Child2pp=" + pModel.Child2pp
                                + ",Child3pp=" + pModel.Child3pp
                                + ",Quantity=" + pModel.Quantity
                                + ",PackageName=" + DBUtils.SQLString(pModel.PackageName, true)
                                + " WHERE CustomRateID=" + pModel.CustomRateID;
            }
            else
            {
                // Create
                pModel.CustomRateID = await SdlSequence.GetNextValue("SdCustomRates");
                // CustomRateID is the last column in the list, which matches the last value
                // appended below.
                SQLstr = "INSERT INTO SdCustomRates ( "
                                + "RateType,IsPackage,Adult1,Adult2,Adult3,Adult4,Adult5,Adult6,"
                                + "Adult7,Adult8,Adult9p,Child1,Child2,Child3,Unit,Adultpp,Child1pp,"
                                + "Child2pp,Child3pp,Quantity,PackageName,CustomRateID) VALUES ("
                                + DBUtils.SQLSetIdStr(pModel.RateType)
                                + "," + DatabaseHandler.SQLBoolean(pModel.IsPackage)
                                + "," + pModel.Adult1
                                + "," + pModel.Adult2
                                + "," + pModel.Adult3
                                + "," + pModel.Adult4
                                + "," + pModel.Adult5
                                + "," + pModel.Adult6
                                + "," + pModel.Adult7
                                + "," + pModel.Adult8
                                + "," + pModel.Adult9p
                                + "," + pModel.Child1
                                + "," + pModel.Child2
                                + "," + pModel.Child3
                                + "," + pModel.Unit
                                + "," + pModel.Adultpp
                                + "," + pModel.Child1pp
                                + "," + pModel.Child2pp
                                + "," + pModel.Child3pp
                                + "," + pModel.Quantity
                                + "," + DBUtils.SQLString(pModel.PackageName, true)
                                + "," + DBUtils.SQLSetIdStr(pModel.CustomRateID) + ")";
            }
            // Save always opens its own handle and transaction, so unlike Load it cannot take part
            // in a caller's transaction.
            var DB = DatabaseHandler.GetDatabaseHandler("");
            var dbTran = await DB.BeginTransaction();
            try
            {
                DB.CreateCommand(SQLstr, dbTran);
                // Product rows are written only when the rate statement changed at least one row;
                // for example, an update of an ID with no row affects 0 rows, so the products are
                // left alone and the empty transaction is still committed.
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
                if (pModel.Saved) await saveExtraProducts(pModel, DB, dbTran);
                dbTran.Commit();
            }
            catch (Exception exc)
            {
                // A rollback is attempted only while the transaction still reports a connection;
                // the original error is then wrapped and rethrown.
                if (dbTran?.Connection != null) dbTran.Rollback();
                throw new Exception("Could not save custom rate", exc);
            }
            finally
            {
                // The transaction is disposed before the handle it was opened on.
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return pModel;
        }
        /// <summary>
        /// Always replaces ExtraProducts with a fresh list, then fills it from SdCustomProductRates
        /// using the caller's handle and transaction. It never disposes the handle, which Load
        /// owns, and it returns the same model instance it was given.
        /// </summary>
        private static async Task<SdhCustomRateModel> loadExtraProducts(SdhCustomRateModel pModel, IDatabase DB, DbTransaction pDBTran = null)
        {
            pModel.ExtraProducts = new List<ExtraProduct>();
            try
            {
                var SQLstr = "SELECT ProductID, Unit, ChildrenAmount, Selected FROM SdCustomProductRates WITH (NOLOCK) WHERE CustomRateID=@CustomRateID";
                DB.CreateCommand(SQLstr, pDBTran);
                DB.AddParameter("@CustomRateID", DbType.Int32, pModel.CustomRateID);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        pModel.ExtraProducts.Add(new ExtraProduct
                        {
                            ProductID = await DB.SQLGetId(SQLdta, 0),
                            Unit = await DB.SQLGetDecimal(SQLdta, 1),
                            ChildrenAmount = await DB.SQLGetDecimal(SQLdta, 2),
                            Selected = await DB.SQLGetBoolean(SQLdta, 3),
                        });
                    }
                }
                return pModel;
            }
            catch (Exception exc)
            {
                throw new Exception("Could not load the Product Rate", exc);
            }
        }
        /// <summary>
        /// Uses a replace strategy: every product row for the rate is deleted, then one row is
        /// inserted per entry in ExtraProducts. Both steps run on Save's transaction, so a failure
        /// here rolls back the deletes and the rate change together. A null or empty list leaves
        /// the rate with no product rows.
        /// </summary>
        private static async Task saveExtraProducts(SdhCustomRateModel pModel, IDatabase pDB, DbTransaction pDBTran)
        {
            try
            {   // First delete all products
                var SQLstr = "DELETE FROM SdCustomProductRates WHERE CustomRateID = " + pModel.CustomRateID;
                pDB.CreateCommand(SQLstr, pDBTran);
                await pDB.ExecuteNonQuery();
                // Now create new products for this rate
                if (pModel.ExtraProducts != null)
                {
                    foreach (var P in pModel.ExtraProducts)
                    {
                        // Each product row draws its own ID from the sequence, so a list of three
                        // products takes three values.
                        var ID = await SdlSequence.GetNextValue("SdCustomProductRates");
                        SQLstr = "INSERT INTO SdCustomProductRates ( "
                                   + "CustomProductRateID,CustomRateID,ProductID,Unit,ChildrenAmount,Selected) VALUES ("
                                   + DBUtils.SQLSetIdStr(ID)
                                   + "," + DBUtils.SQLSetIdStr(pModel.CustomRateID)
                                   + "," + DBUtils.SQLSetIdStr(P.ProductID)
                                   + "," + P.Unit
                                   + "," + P.ChildrenAmount
                                   + "," + DatabaseHandler.SQLBoolean(P.Selected) + ")";
                        pDB.CreateCommand(SQLstr, pDBTran);
                        await pDB.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Could not save Product Rate", exc);
            }
        }
        /// <summary>
        /// Linear scan of the in-memory list that returns true on the first match; a null list
        /// yields false, and no database is used.
        /// </summary>
        public static bool ProductExist(SdhCustomRateModel pModel, int pProductID)
        {
            if (pModel.ExtraProducts == null) return false;
            foreach (var E in pModel.ExtraProducts)
            {
                if (E.ProductID == pProductID) return true;
            }
            return false;
        }
        /// <summary>
        /// Returns "Custom Package" for a negative ID or when no row matches; when a row exists,
        /// the stored value is returned as SQLGetString reads it.
        /// </summary>
        public static async Task<string> GetPackageName(int pCustomRateID)
        {
            var packageName = "Custom Package";
            if (pCustomRateID < 0) return packageName;
            try
            {
                var SQLstr = "SELECT PackageName FROM SdCustomRates WITH (NOLOCK) WHERE CustomRateID=@CustomRateID";
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@CustomRateID", DbType.Int32, pCustomRateID);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // Returning inside the using blocks still disposes the reader and the
                        // handle.
                        if (await SQLdta.ReadAsync()) return await DB.SQLGetString(SQLdta, 0);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Could not load the package name", exc);
            }
            return packageName;
        }
        public static async Task<bool> IsCustomPackage(int pCustomRateID)
        {
            // Assumes that the RateID belongs to a custom rate
            if (pCustomRateID < 0) return false;
            try
            {
                var SQLstr = "SELECT IsPackage FROM SdCustomRates WITH (NOLOCK) WHERE CustomRateID=@CustomRateID";
                // A fresh handle is opened for this single lookup with no transaction, so it only
                // sees committed data, or uncommitted data under NOLOCK.
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@CustomRateID", DbType.Int32, pCustomRateID);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // IsPackage is read without a null check; a negative ID or a missing row
                        // gives false.
                        if (await SQLdta.ReadAsync()) return SQLdta.GetBoolean(0);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Could not load the package info", exc);
            }
            return false;
        }
    }
}
