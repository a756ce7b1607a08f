/*
 * Persists single rows of the GarletorDisplaySequenceCategory table, each recording the
 * DisplayIndex at which a category appears for a terminal. Save uses INSERT or UPDATE depending on
 * the row's ID, takes a new ID from the named sequence for new rows, and reports success through
 * the model's Saved flag. Delete removes one row by ID. CategorySequences.SaveDisplaySequences
 * calls Save once per row after clearing a terminal's rows.
 */
using Infrastructure.Common.Models;
using System;
using System.Threading.Tasks;

namespace StockDisplaySequences
{
    public class CategorySequence
    {
        public static async Task<CategorySequenceModel> Save(CategorySequenceModel pModel)
        {
            // Saved is set false first, so an exception or a statement that affects zero rows
            // leaves it false.
            pModel.Saved = false;
            string sql = "";
            // An ID of zero or below marks a row that is not stored yet. The new ID is written
            // back to the model before the insert runs, so callers see it even if the insert
            // affects no rows.
            if (pModel.DisplaySequenceCategoryID <= 0)
            {
                pModel.DisplaySequenceCategoryID = await BelraBex.SdlSequence.GetNextValue("GarletorDisplaySequenceCategory");
                sql = "INSERT INTO GarletorDisplaySequenceCategory ( DisplaySequenceCategoryID,TerminalID,CategoryID,DisplayIndex) VALUES (  @DisplaySequenceCategoryID,@TerminalID,@CategoryID,@DisplayIndex)";
            }
            else
            {
                sql = "UPDATE GarletorDisplaySequenceCategory SET TerminalID=@TerminalID,CategoryID=@CategoryID,DisplayIndex=@DisplayIndex WHERE DisplaySequenceCategoryID=@DisplaySequenceCategoryID";
            }
            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@DisplaySequenceCategoryID", System.Data.DbType.Int32, pModel.DisplaySequenceCategoryID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@TerminalID", System.Data.DbType.Int32, pModel.TerminalID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@CategoryID", System.Data.DbType.Int32, pModel.CategoryID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@DisplayIndex", System.Data.DbType.Int32, pModel.DisplayIndex, System.Data.ParameterDirection.Input);

                // Saved is true only when at least one row was affected. An UPDATE whose ID
                // matches no row leaves it false.
                pModel.Saved = (await DB.ExecuteNonQuery() > 0);
            }
            return pModel;
        }

        public static async Task<bool> Delete(int pDisplaySequenceCategoryID)
        {
            var sql = "DELETE FROM GarletorDisplaySequenceCategory WHERE DisplaySequenceCategoryID=@DisplaySequenceCategoryID";
            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@DisplaySequenceCategoryID", System.Data.DbType.Int32, pDisplaySequenceCategoryID, System.Data.ParameterDirection.Input);
                // Returns false when no row had that ID.
                return (await DB.ExecuteNonQuery() > 0);
            }
        }
    }
}
