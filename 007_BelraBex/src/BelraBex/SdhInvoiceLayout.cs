/*
 * Keeps the invoice layout entries in memory and in the database. Each entry pairs a layout ID
 * with a product ID or a product type ID. LoadAll reads every row into a model. The Add and Remove
 * methods edit that model's list without touching the database and report through its Saved flag
 * whether anything changed. Save then replaces the whole table with the model's remaining entries
 * inside one transaction. Removed entries are only marked with -1 in both ID fields, and Save is
 * what drops them.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public class SdhInvoiceLayout
    {
        /// <summary>
        /// Reads the three columns of each row into InvoiceLayouts in the order layout, product,
        /// product type. Any failure is rethrown with the original as inner exception. An empty
        /// table returns the model as constructed.
        /// </summary>
        public static async Task<SdhInvoiceLayoutModel> LoadAll()
        {
            SdhInvoiceLayoutModel model = new SdhInvoiceLayoutModel();
            try
            {
                string Sql = "SELECT  InvoiceLayoutID,ProductID,ProductTypeID FROM SlInvoiceLayout WITH (NOLOCK)";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            model.InvoiceLayouts.Add(new InvoiceLayoutInfo()
                            {
                                mInvoiceLayoutID = await DB.SQLGetId(SQLdta, 0),
                                mProductID = await DB.SQLGetId(SQLdta, 1),
                                mProductTypeID = await DB.SQLGetId(SQLdta, 2)

                            });
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not load the Invoice Layout", Ex);
            }
            return model;
        }

        /// <summary>
        /// Replaces the stored table with the model. Every existing row is deleted, then each entry
        /// with a positive product ID or product type ID is inserted under a fresh ID. All of this
        /// runs on one transaction, so a failure rolls back the delete as well.
        /// </summary>
        public static async Task<SdhInvoiceLayoutModel> Save(SdhInvoiceLayoutModel pModel)
        {
            pModel.Saved = false;
            IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
            var dbTran = await DB.BeginTransaction();
            try
            {
                DB.CreateCommand(@"DELETE FROM SlInvoiceLayout", dbTran);
                await DB.ExecuteNonQuery();

                if (pModel.InvoiceLayouts != null && pModel.InvoiceLayouts.Count > 0)
                {
                    for (int i = 0; i < pModel.InvoiceLayouts.Count; i++)
                    {
                        // Entries marked as removed fail this test and are not written. For
                        // example, RemoveProductID turns an entry (7, 12, -1) into (7, -1, -1),
                        // and that entry disappears from the table here.
                        if (pModel.InvoiceLayouts[i].mProductID > 0 || pModel.InvoiceLayouts[i].mProductTypeID > 0)
                        {
                            var temp = pModel.InvoiceLayouts[i];
                            // The new ID is written back into the caller's list, so the returned
                            // model carries the IDs now stored. The copy, edit and store-back
                            // steps let the change reach the list even when entries are value
                            // types.
                            temp.mInvoiceLayoutID = (await SdlSequence.GetNextValue("SlInvoiceLayout"));
                            pModel.InvoiceLayouts[i] = temp;
                            string sql = "INSERT INTO SlInvoiceLayout VALUES (" +
                                            pModel.InvoiceLayouts[i].mInvoiceLayoutID +
                                            "," + DBUtils.SQLSetIdStr(pModel.InvoiceLayouts[i].mProductID) +
                                            "," + DBUtils.SQLSetIdStr(pModel.InvoiceLayouts[i].mProductTypeID) +
                                            ")";
                            DB.CreateCommand(sql, dbTran);
                            // Saved reflects only the most recent insert. When the list has
                            // entries but none pass the filter, Saved stays false even though the
                            // delete is committed.
                            pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
                        }
                    }
                    dbTran.Commit();
                }
                else
                {
                    // A null or empty list still commits the delete, leaving the table empty, and
                    // counts as a successful save.
                    pModel.Saved = true;
                    dbTran.Commit();
                }
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the transaction still holds a connection. The
                // original error is then wrapped and rethrown.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Could not save Invoice layout", ex);
            }
            finally
            {
                // Disposal runs on success and failure alike, the transaction before the database
                // handler.
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return pModel;
        }

        /// <summary>
        /// Adds an entry for the product only when SummariseProduct allows it, with -1 in the new
        /// entry's type field. Saved reports whether the list changed.
        /// </summary>
        public static SdhInvoiceLayoutModel AddNewProductID(SdhInvoiceLayoutModel pModel, int pProductID)
        {
            if (SummariseProduct(pModel, pProductID))
            {
                pModel = addToArray(pModel, pProductID, -1);
                pModel.Saved = true;
            }
            else
            {
                pModel.Saved = false;
            }
            return pModel;
        }

        /// <summary>
        /// Works like AddNewProductID for a product type: it is refused when the type is already
        /// listed, and the new entry's product field is -1.
        /// </summary>
        public static SdhInvoiceLayoutModel AddNewProductTypeID(SdhInvoiceLayoutModel pModel, int pProductTypeID)
        {
            if (summariseProductType(pModel, pProductTypeID))
            {
                pModel = addToArray(pModel, -1, pProductTypeID);
                pModel.Saved = true;
            }
            else
            {
                pModel.Saved = false;
            }
            return pModel;
        }

        /// <summary>
        /// Marks every entry with this product ID as removed by setting both product and type to
        /// -1, instead of taking it out of the list. Saved is true if at least one entry matched.
        /// </summary>
        public static SdhInvoiceLayoutModel RemoveProductID(SdhInvoiceLayoutModel pModel, int pProductID)
        {
            pModel.Saved = false;
            if (pModel.InvoiceLayouts == null)
            {
                return pModel;
            }
            for (int i = 0; i < pModel.InvoiceLayouts.Count; i++)
            {
                if (pModel.InvoiceLayouts[i].mProductID == pProductID)
                {
                    var temp = pModel.InvoiceLayouts[i];
                    temp.mProductID = -1;
                    temp.mProductTypeID = -1;
                    pModel.InvoiceLayouts[i] = temp;
                    pModel.Saved = true;
                }
            }
            return pModel;
        }

        /// <summary>
        /// Works like RemoveProductID but matches on product type. A matching entry loses its
        /// product field as well.
        /// </summary>
        public static SdhInvoiceLayoutModel RemoveProductTypeID(SdhInvoiceLayoutModel pModel, int productTypeID)
        {
            pModel.Saved = false;
            if (pModel.InvoiceLayouts == null)
            {
                return pModel;
            }
            for (int i = 0; i < pModel.InvoiceLayouts.Count; i++)
            {
                if (pModel.InvoiceLayouts[i].mProductTypeID == productTypeID)
                {
                    var temp = pModel.InvoiceLayouts[i];
                    temp.mProductID = -1;
                    temp.mProductTypeID = -1;
                    pModel.InvoiceLayouts[i] = temp;
                    pModel.Saved = true;
                }
            }
            return pModel;
        }

        /// <summary>
        /// Returns false when the product is already listed, or when its product type (looked up
        /// through SdhProduct.GetProductTypeID) already has an entry, so a product cannot sit
        /// alongside its own type. For example, with an entry for type 3, a product of type 3 gives
        /// false. A null list allows anything.
        /// </summary>
        public static bool SummariseProduct(SdhInvoiceLayoutModel pModel, int productID)
        {
            if (pModel.InvoiceLayouts == null)
            {
                return true;
            }

            for (int ctr = 0; ctr < pModel.InvoiceLayouts.Count; ctr++)
            {
                if (pModel.InvoiceLayouts[ctr].mProductID == productID)
                {
                    return false;
                }
            }

            var ret = summariseProductType(pModel, SdhProduct.GetProductTypeID(productID));
            if (!ret)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when no entry carries this product type; a null list counts as empty.
        /// </summary>
        private static bool summariseProductType(SdhInvoiceLayoutModel pModel, int productTypeID)
        {
            if (pModel.InvoiceLayouts == null)
            {
                return true;
            }

            for (int ctr = 0; ctr < pModel.InvoiceLayouts.Count; ctr++)
            {
                if (pModel.InvoiceLayouts[ctr].mProductTypeID == productTypeID)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Appends an entry with layout ID -1, which Save later replaces from the sequence. A null
        /// or empty list is replaced by a new one-item list. Otherwise the entries are copied into
        /// an array one element longer, the last slot is filled, and the array becomes a new list,
        /// so the model ends up holding a different list object.
        /// </summary>
        private static SdhInvoiceLayoutModel addToArray(SdhInvoiceLayoutModel pModel, int productID, int productTypeID)
        {
            InvoiceLayoutInfo[] temp = null;

            if (pModel.InvoiceLayouts == null || pModel.InvoiceLayouts.Count <= 0)
            {
                pModel.InvoiceLayouts = new List<InvoiceLayoutInfo>();
                pModel.InvoiceLayouts.Add(new InvoiceLayoutInfo()
                {
                    mInvoiceLayoutID = -1,
                    mProductID = productID,
                    mProductTypeID = productTypeID
                });
            }
            else if (pModel.InvoiceLayouts.Count > 0)
            {
                temp = new InvoiceLayoutInfo[pModel.InvoiceLayouts.Count + 1];
                for (int i = 0; i < pModel.InvoiceLayouts.Count; i++)
                {
                    temp[i] = pModel.InvoiceLayouts[i];
                }
                temp[pModel.InvoiceLayouts.Count].mInvoiceLayoutID = -1;
                temp[pModel.InvoiceLayouts.Count].mProductID = productID;
                temp[pModel.InvoiceLayouts.Count].mProductTypeID = productTypeID;
            }
            if (temp != null)
            {
                pModel.InvoiceLayouts = temp.ToList();
            }

            return pModel;
        }

    }
}
