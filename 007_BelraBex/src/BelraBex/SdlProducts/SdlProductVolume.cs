#region USING DIRECTIVES
using System;
using System.Collections.Generic;
using System.Data.Common;
using Infrastructure.Common.Models;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;
using Logging;
#endregion

namespace BelraBex
{
    /// <summary>
    /// Provides helper methods for accessing volume information stored
    /// in the shared POS database.
    /// </summary>
    public class SdlProductVolume
    {
        /// <summary>
        /// Loads all of the defined volumes from the shared POS database.
        /// </summary>
        /// <returns>
        /// A list of <see cref="SdlProductVolumeModel"/> objects representing
        /// the defined volumes, or an empty list if no volumes were found.
        /// </returns>
        public static async Task<List<SdlProductVolumeModel>> LoadAll()
        {
            List<SdlProductVolumeModel> volumes = new List<SdlProductVolumeModel>();

            try
            {
                String SQLCmd =
                    "SELECT VolumeID,Name,IsActive,AmountInML " +
                    "FROM SdlProductVolumes WITH (NOLOCK) "+
                    "ORDER BY CASE WHEN AmountInML >= 0 THEN 1 ELSE 2 END,AmountInML";

                //Can be a SELECT or a procedure name (without the () braces)
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) // override with shared database name if necessary
                {
                    DB.CreateCommand(SQLCmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            volumes.Add(new SdlProductVolumeModel
                            {
                                VolumeID = await DB.SQLGetId(SQLdta, 0),
                                Name = await DB.SQLGetString(SQLdta, 1),
                                IsActive = SQLdta.GetBoolean(2),
                                AmountInML = Convert.ToInt32(SQLdta[3])
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Product Volumes!", ex);
            }

            return volumes;
        }

        /// <summary>
        /// Saves a volume to the shared POS database, replacing any 
        /// existing volume in the database with a matching volume ID.
        /// </summary>
        /// <param name="pModel">The volume model information.</param>
        public static async Task<SdlProductVolumeModel> Save(SdlProductVolumeModel pModel)
        {
            pModel.Saved = false;

            string sSQL;
            if (pModel.VolumeID <= 0)
            {
                pModel.VolumeID = await SdlSequence.GetNextValue("SdlProductVolumes");

                sSQL = "INSERT INTO SdlProductVolumes ( VolumeID,Name,AmountInML,IsActive) VALUES (" +
                        DBUtils.SQLSetIdParm(pModel.VolumeID)        + "," +
                        DBUtils.SQLString(pModel.Name)               + "," +
                        pModel.AmountInML                            + ","+
                        DatabaseHandler.SQLBoolean(pModel.IsActive)  + ")";
            }
            else
                sSQL = "UPDATE SdlProductVolumes SET " +
                            "Name="       + DBUtils.SQLString(pModel.Name) +","+
                            "AmountInML=" + pModel.AmountInML +","+
                            "IsActive="   + DatabaseHandler.SQLBoolean(pModel.IsActive) +
                            " WHERE VolumeID=" + pModel.VolumeID;

            IDatabase DB = DatabaseHandler.GetDatabaseHandler();

            try
            {
                DB.CreateCommand(sSQL);
                pModel.Saved = (await DB.ExecuteNonQuery() > 0);
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving VolumeID " + pModel.VolumeID, ex);
            }
            finally
            {
                DB?.Dispose();
            }

            SdlCache.ProductVolumes = await LoadAll();

            return pModel;
        }

        /// <summary>
        /// Checks if a volume with the specified name already exists in the database.
        /// </summary>
        /// <param name="pName">The name of the volume.</param>
        /// <param name="pVolumeID">The id of the existing volume so that it can be checked for else it is ignored</param> 
        /// <returns>True if the volume already exists otherwise false.</returns>
        public static async Task<bool> CheckIfVolumeNameExists(string pName, int pVolumeID)
        {
            return await DBUtils.Exists(SdlCache.GetSharedTableName("SdlProductVolumes"), "WHERE Name= " + DBUtils.SQLString(pName) + " AND VolumeID<>" + pVolumeID);
        }
    }
}
