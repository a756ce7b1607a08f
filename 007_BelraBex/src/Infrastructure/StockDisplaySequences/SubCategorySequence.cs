/*
 * Persists single rows of GarletorDisplaySequenceSubCategory, each placing a subcategory at a
 * DisplayIndex under a category for a terminal. Save uses INSERT for a row without a positive ID,
 * first drawing a new ID from the named sequence, and UPDATE by ID otherwise. It records in Saved
 * whether a row was affected. Delete removes one row by ID and reports whether anything was
 * removed.
 */
using Infrastructure.Common.Models;
using System;
using System.Threading.Tasks;

namespace StockDisplaySequences
{
    public class SubCategorySequence
    {
        public static async Task<SubCategorySequenceModel> Save(SubCategorySequenceModel pModel)
        {
            // Saved starts false, so a failed or no-op statement leaves it that way.
            pModel.Saved = false;
            string sql = "";
            // A non-positive ID marks an unsaved row. The new ID is written to the model before
            // the insert, so it stays set even if the insert then fails.
            if (pModel.DisplaySequenceSubCategoryID <= 0)
            {
                pModel.DisplaySequenceSubCategoryID = await BelraBex.SdlSequence.GetNextValue("GarletorDisplaySequenceSubCategory");
                sql = "INSERT INTO GarletorDisplaySequenceSubCategory ( DisplaySequenceSubCategoryID,TerminalID,CategoryID,SubCategoryID,DisplayIndex) VALUES (  @DisplaySequenceSubCategoryID,@TerminalID,@CategoryID,@SubCategoryID,@DisplayIndex)";
            }
            else
            {
                // Every column is overwritten by ID, so the caller must send the full row.
                sql = "UPDATE GarletorDisplaySequenceSubCategory SET TerminalID=@TerminalID,CategoryID=@CategoryID,SubCategoryID=@SubCategoryID,DisplayIndex=@DisplayIndex WHERE DisplaySequenceSubCategoryID=@DisplaySequenceSubCategoryID";
            }
            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@DisplaySequenceSubCategoryID", System.Data.DbType.Int32, pModel.DisplaySequenceSubCategoryID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@TerminalID", System.Data.DbType.Int32, pModel.TerminalID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@CategoryID", System.Data.DbType.Int32, pModel.CategoryID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@SubCategoryID", System.Data.DbType.Int32, pModel.SubCategoryID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@DisplayIndex", System.Data.DbType.Int32, pModel.DisplayIndex, System.Data.ParameterDirection.Input);

                // Zero affected rows, as from an UPDATE with an unknown ID, gives false.
                pModel.Saved = (await DB.ExecuteNonQuery() > 0);
            }
            return pModel;
        }

        public static async Task<bool> Delete(int pDisplaySequenceSubCategoryID)
        {
            var sql = "DELETE FROM GarletorDisplaySequenceSubCategory WHERE DisplaySequenceSubCategoryID=@DisplaySequenceSubCategoryID";
            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@DisplaySequenceSubCategoryID", System.Data.DbType.Int32, pDisplaySequenceSubCategoryID, System.Data.ParameterDirection.Input);
                // Returns false when no row had that ID.
                return (await DB.ExecuteNonQuery() > 0);
            }
        }
    }
}
