/*
 * Persists single rows of GarletorDisplaySequenceProduct, each placing a product at a DisplayIndex
 * within a terminal, category and subcategory. Save inserts when the row has no ID yet, taking a
 * fresh one from the named sequence, and otherwise updates every column by ID. The outcome is
 * reported in the model's Saved flag. Delete removes one row by ID.
 * ProductSequences.SaveDisplaySequences calls Save for each row after clearing the matching set.
 */
using Infrastructure.Common.Models;
using System;
using System.Threading.Tasks;

namespace StockDisplaySequences
{
    public class ProductSequence
    {
        public static async Task<ProductSequenceModel> Save(ProductSequenceModel pModel)
        {
            // Saved is reset up front, so only a statement that affects a row sets it true.
            pModel.Saved = false;
            string sql = "";
            // A zero or negative ID means the row is new. The generated ID is stored on the model
            // before the insert runs.
            if (pModel.DisplaySequenceProductID <= 0)
            {
                pModel.DisplaySequenceProductID = await BelraBex.SdlSequence.GetNextValue("GarletorDisplaySequenceProduct"); 
                sql = "INSERT INTO GarletorDisplaySequenceProduct ( DisplaySequenceProductID,TerminalID,CategoryID,SubCategoryID,ProductID,DisplayIndex) VALUES (  @DisplaySequenceProductID,@TerminalID,@CategoryID,@SubCategoryID,@ProductID,@DisplayIndex)";
            }
            else
            {
                // The update rewrites all columns, so a model can move to another terminal,
                // category or subcategory.
                sql = "UPDATE GarletorDisplaySequenceProduct SET TerminalID=@TerminalID,CategoryID=@CategoryID,SubCategoryID=@SubCategoryID,ProductID=@ProductID,DisplayIndex=@DisplayIndex WHERE DisplaySequenceProductID=@DisplaySequenceProductID";
            }
            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@DisplaySequenceProductID", System.Data.DbType.Int32, pModel.DisplaySequenceProductID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@TerminalID", System.Data.DbType.Int32, pModel.TerminalID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@CategoryID", System.Data.DbType.Int32, pModel.CategoryID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@SubCategoryID", System.Data.DbType.Int32, pModel.SubCategoryID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@ProductID", System.Data.DbType.Int32, pModel.ProductID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@DisplayIndex", System.Data.DbType.Int32, pModel.DisplayIndex, System.Data.ParameterDirection.Input);

                // An UPDATE that matches no row yields false here rather than an exception.
                pModel.Saved = (await DB.ExecuteNonQuery() > 0);
            }
            return pModel;
        }

        public static async Task<bool> Delete(int pDisplaySequenceProductID)
        {
            var sql = "DELETE FROM GarletorDisplaySequenceProduct WHERE DisplaySequenceProductID=@DisplaySequenceProductID";
            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@DisplaySequenceProductID", System.Data.DbType.Int32, pDisplaySequenceProductID, System.Data.ParameterDirection.Input);
                // Returns false when no row with that ID existed.
                return (await DB.ExecuteNonQuery() > 0);
            }
        }
    }
}
