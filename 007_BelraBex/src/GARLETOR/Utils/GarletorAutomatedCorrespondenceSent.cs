/*
 * Records that an automated correspondence was sent for a reservation, inserting or updating one
 * row of GarletorAutomatedCorrespondenceSent. Save routes a model with LinkID -1 to create, which
 * draws a new key from SdlSequence and inserts, and any other LinkID to update, which rewrites
 * ReservationID, AutomateID and DateCreated for that row. Both set Saved from the affected row
 * count and wrap database errors in an exception that keeps the original as inner exception.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public class AutomatedCorrespondenceSent
    {
        public static async Task<AutomatedCorrespondenceSentModel> Save(AutomatedCorrespondenceSentModel pModel)
        {
            // Saved is cleared first, so it ends true only when a statement actually reports
            // affected rows.
            pModel.Saved = false;
            // LinkID -1 marks a model that has not been stored yet.
            if (pModel.LinkID == -1) return await create(pModel);
            return await update(pModel);
        }

        private static async Task<AutomatedCorrespondenceSentModel> create(AutomatedCorrespondenceSentModel pModel)
        {
            // Repeats the routing check so a direct call with a stored LinkID returns the model
            // untouched, with no insert.
            if (pModel.LinkID != -1) return pModel;

            // The key comes from a sequence named after the table, not from the database insert
            // itself.
            int id = await SdlSequence.GetNextValue("GarletorAutomatedCorrespondenceSent");

            string sql = "INSERT INTO GarletorAutomatedCorrespondenceSent (LinkID, ReservationID, AutomateID, DateCreated) " +
                "VALUES ( " + id + ", " + pModel.ReservationID + ", " + pModel.AutomateID + ", @DATE_CREATED )";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    DB.CreateCommand(sql);
                    // Only DateCreated goes in as a typed parameter; the integer fields are
                    // already part of the SQL text.
                    DB.AddParameter("@DATE_CREATED", DbType.DateTime, pModel.DateCreated, ParameterDirection.Input);

                    // One inserted row gives 1 > 0, so Saved becomes true.
                    pModel.Saved = await DB.ExecuteNonQuery() > 0;

                    return pModel;
                }
                catch (Exception e)
                {
                    throw new Exception("Could not create new AutomatedCorrespondenceSent entry.", e);
                }
            }
        }

        private static async Task<AutomatedCorrespondenceSentModel> update(AutomatedCorrespondenceSentModel pModel)
        {
            try
            {
                // A model that was never stored comes back unchanged, with Saved still false from
                // Save.
                if (pModel.LinkID == -1) return pModel;

                string sql = "UPDATE GarletorAutomatedCorrespondenceSent SET ReservationID = " + pModel.ReservationID +
                    ", AutomateID = " + pModel.AutomateID + ", DateCreated = @DATE_CREATED WHERE LinkID = " + pModel.LinkID;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@DATE_CREATED", DbType.DateTime, pModel.DateCreated, ParameterDirection.Input);

                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                }

                return pModel;
            }
            catch (Exception e)
            {
                throw new Exception("Could not update existing AutomatedCorrespondenceSent entry.", e);
            }
        }
    }
}
