/*
 * Reads and writes the POS modifier rows kept in GarletorPOSComments. LoadAll reads every row,
 * ordered by GroupID, into SellingOptionsModel objects. Save inserts a new row or updates an
 * existing one by CommentID, then reloads the whole table into GarletorCache.SellingOptions so the
 * cache reflects the write.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// This is Used for POS Selling Items
    /// </summary>
    public class SellingOptions
    {
        /// <summary>
        /// Reader ordinals must match the SELECT column order. Any failure is rethrown as "Could
        /// not load Modifiers!" with the cause as the inner exception.
        /// </summary>
        public static async Task<List<SellingOptionsModel>> LoadAll()
        {
            var sellingOptions = new List<SellingOptionsModel>();
            try
            {
                // NOLOCK reads without waiting on locks, so rows from uncommitted writes can
                // appear. Ordering by GroupID keeps the modifiers of one group together.
                var cmdStr = $"SELECT POSCommentID,POSComment,IsActive" +
                    $",Price,Quantity,GroupID " +
                    $",ProductID,OnlineModifierDescription " +
                    $"FROM GarletorPOSComments WITH (NOLOCK) ORDER BY GroupID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cmdStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            sellingOptions.Add(new SellingOptionsModel
                            {
                                CommentID = await DB.SQLGetId(SQLdta, 0),
                                Comment = await DB.SQLGetString(SQLdta, 1),
                                IsActive = SQLdta.GetBoolean(2),
                                Price = await DB.SQLGetDecimal(SQLdta, 3),
                                Quantity = SQLdta.GetInt32(4),
                                GroupID = await DB.SQLGetId(SQLdta, 5),
                                ProductID = await DB.SQLGetId(SQLdta, 6),
                                OnlineModifierDescription = await DB.SQLGetString(SQLdta, 7)
                            });
                        }
                        return sellingOptions;
                    }
                }
            }
            catch (Exception ex) { throw new Exception($"Could not load Modifiers!", ex); }
        }

        /// <summary>
        /// Saved is reset first so a failed save leaves it false. pModel itself is changed,
        /// including a newly assigned CommentID, even when the write later throws.
        /// </summary>
        public static async Task<SellingOptionsModel> Save(SellingOptionsModel pModel)
        {
            pModel.Saved = false;
            string cmdStr;
            // With CommentID 0 or below, the next sequence value becomes the id and the row is
            // inserted. With CommentID 12, the row WHERE POSCommentID=12 is updated instead.
            if (pModel.CommentID <= 0)
            {
                pModel.CommentID = await SdlSequence.GetNextValue("GarletorPOSComments");
                cmdStr = $"INSERT INTO GarletorPOSComments (POSCommentID,POSComment,IsActive,Price,Quantity,GroupID,ProductID,OnlineModifierDescription)" +
                    $" VALUES ({DBUtils.SQLSetIdStr(pModel.CommentID)},{DBUtils.SQLString(pModel.Comment)}" +
                    $",{DatabaseHandler.SQLBoolean(pModel.IsActive)}" +
                    $",{pModel.Price.ToString(CultureInfo.InvariantCulture)},{pModel.Quantity.ToString(CultureInfo.InvariantCulture)},{DBUtils.SQLSetIdStr(pModel.GroupID)}" +
                    $",{DBUtils.SQLSetIdStr(pModel.ProductID)},{DBUtils.SQLString(pModel.OnlineModifierDescription)})";
            }
            else
            {
                cmdStr = $"UPDATE GarletorPOSComments SET POSComment={DBUtils.SQLString(pModel.Comment)}" +
                    $",IsActive={DatabaseHandler.SQLBoolean(pModel.IsActive)}" +
                    $",Price={pModel.Price.ToString(CultureInfo.InvariantCulture)},Quantity={pModel.Quantity.ToString(CultureInfo.InvariantCulture)},GroupID={DBUtils.SQLSetIdStr(pModel.GroupID)}" +
                    $",ProductID={DBUtils.SQLSetIdStr(pModel.ProductID)},OnlineModifierDescription={DBUtils.SQLString(pModel.OnlineModifierDescription)}" +
                    $" WHERE POSCommentID={pModel.CommentID}";
            }

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                try
                {
                    DB.CreateCommand(cmdStr);
                    // Saved is true when at least one row was affected. An UPDATE whose id matches
                    // no row returns 0 and gives false without throwing.
                    pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
                }
                catch (Exception ex) { throw new Exception($"Error saving Modifier!", ex); }
            }

            // The cache is reloaded after every save that did not throw, even when Saved is false.
            // If the reload throws, the write has already been executed.
            GarletorCache.SellingOptions = await LoadAll();      //need to reload/reCache
            return pModel;
        }
    }
}
