#region USING DIRECTIVES
using System;
using System.Collections.Generic;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Logging;
using System.Threading.Tasks;
#endregion

namespace BelraBex
{
    /// <summary>
    /// Provides helper methods for accessing weight information stored
    /// in the shared POS database.
    /// </summary>
    public class SdlProductWeight
    {
        /// <summary>
        /// Loads all of the defined weights from the shared POS database.
        /// </summary>
        /// <returns>
        /// A list of <see cref="SdlProductWeightModel"/> objects representing
        /// the defined weights, or an empty list if no weights were found.
        /// </returns>
        public static async Task<List<SdlProductWeightModel>> LoadAll()
        {
            List<SdlProductWeightModel> weights = new List<SdlProductWeightModel>();

            try
            {
                String SQLCmd =
                    "SELECT WeightID,Name,IsActive,AmountInMG " +
                    "FROM SdlProductWeights WITH (NOLOCK) "+
                    "ORDER BY CASE WHEN AmountInMG >= 0 THEN 1 ELSE 2 END,AmountInMG";

                //Can be a SELECT or a procedure name (without the () braces)
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) // override with shared database name if necessary
                {
                    DB.CreateCommand(SQLCmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlProductWeightModel weight = new SdlProductWeightModel();

                            weight.WeightID = await DB.SQLGetId(SQLdta, 0);
                            weight.Name = await DB.SQLGetString(SQLdta, 1);
                            weight.IsActive = SQLdta.GetBoolean(2);
                            weight.AmountInMG = Convert.ToInt32(SQLdta[3]);

                            weights.Add(weight);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Product Weights!", ex);
            }

            return weights;
        }

        /// <summary>
        /// Saves a weight to the shared POS database, replacing any 
        /// existing weight in the database with a matching weight ID.
        /// </summary>
        /// <param name="pModel">The weight model information.</param>
        public static async Task<SdlProductWeightModel> Save(SdlProductWeightModel pModel)
        {
            pModel.Saved = false;

            string sSQL;
            if (pModel.WeightID <= 0)
            {
                pModel.WeightID = await SdlSequence.GetNextValue("SdlProductWeights");

                sSQL = "INSERT INTO SdlProductWeights ( WeightID,Name,AmountInMG,IsActive) VALUES (" +
                        DBUtils.SQLSetIdParm(pModel.WeightID) + "," +
                        DBUtils.SQLString(pModel.Name)        + "," +
                        pModel.AmountInMG                     + ","+
                        DatabaseHandler.SQLBoolean(pModel.IsActive)  + ")";
            }
            else
                sSQL = "UPDATE SdlProductWeights SET " +
                        "Name="        + DBUtils.SQLString(pModel.Name) +","+
                        "AmountInMG="  + pModel.AmountInMG +","+
                        "IsActive="    + DatabaseHandler.SQLBoolean(pModel.IsActive) +
                        " WHERE WeightID=" + pModel.WeightID;

            IDatabase DB = DatabaseHandler.GetDatabaseHandler();

            try
            {
                DB.CreateCommand(sSQL);
                pModel.Saved = (await DB.ExecuteNonQuery() > 0);
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving WeightID " + pModel.WeightID, ex);
            }
            finally
            {
                DB?.Dispose();
            }

            SdlCache.ProductWeights = await LoadAll();

            return pModel;
        }

        /// <summary>
        /// Checks if a weight with the specified name already exists in the database.
        /// </summary>
        /// <param name="pName">The name of the weight.</param>
        /// <param name="pWeightID">The id of the existing weight so that it can be checked for else it is ignored</param> 
        /// <returns>True if the weight already exists otherwise false.</returns>
        public static async Task<bool> CheckIfWeightNameExists(string pName, int pWeightID)
        {
            return await DBUtils.Exists(SdlCache.GetSharedTableName("SdlProductWeights"), "WHERE Name= " + DBUtils.SQLString(pName) + " AND WeightID<>" + pWeightID);
        }
    }
}
