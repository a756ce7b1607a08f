/*
 * Keeps the SdlReservationText3s entries and their copy in SdlCache.ReservationText3s. Save writes
 * one entry and reloads the cache through LoadAll, and getName resolves an ID to its name from
 * that cache alone, without a query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
namespace BelraBex
{
    public class SdlReservationTextThree
    {
        /// <summary>
        /// An ID of -1 receives the next sequence value and is inserted as active; otherwise
        /// IsActive and Name are updated. Name is trimmed before saving, so it must not be null.
        /// The cache is reloaded after each write that does not throw.
        /// </summary>
        public static async Task<SdlReservationTextThreeModel> Save(SdlReservationTextThreeModel pModel)
        {
            pModel.Saved = false;
            string strsql;
            if (pModel.ReservationText3ID == -1) //new
            {
                pModel.ReservationText3ID = await SdlSequence.GetNextValue(SdlSequenceEnum.SdlReservationText3s.ToString());
                strsql = "INSERT INTO SdlReservationText3s" +
                "(ReservationText3ID,IsActive,Name) VALUES (" +
                DBUtils.SQLSetIdStr(pModel.ReservationText3ID) + ","
                + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ",@Name)";
            }
            else
            {
                strsql = "UPDATE SdlReservationText3s " +
                "SET IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive) +
                ",Name=@Name" +
                " WHERE ReservationText3ID = " + pModel.ReservationText3ID;
            }

            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(strsql);
                DB.AddParameter("@Name", DbType.String, pModel.Name.ToString().Trim(), ParameterDirection.Input);
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
            }

            SdlCache.ReservationText3s = await SdlReservationTextThree.LoadAll();
            return pModel;
        }

        /// <summary>
        /// Returns the cached name for an ID. It returns an empty string when the cache is not
        /// loaded, the ID is zero or negative, or no entry matches. Inactive entries are returned
        /// like active ones.
        /// </summary>
        public static string getName(int pResText3ID)
        {
            if (SdlCache.ReservationText3s != null && pResText3ID > 0)
            {
                foreach (var restext3 in SdlCache.ReservationText3s)
                {
                    if (pResText3ID == restext3.ReservationText3ID)
                    {
                        return restext3.Name;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Loads all entries ordered by Name, reading a null Name as an empty string. Errors are
        /// wrapped without being logged.
        /// </summary>
        public static async Task<List<SdlReservationTextThreeModel>> LoadAll()
        {
            var mReservationText3s = new List<Infrastructure.Common.Models.SdlReservationTextThreeModel>();
            try
            {
                var strsql = "SELECT ReservationText3ID,IsActive,Name" +
                " FROM SdlReservationText3s WITH (NOLOCK)" +
                " ORDER BY Name";

                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strsql);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            mReservationText3s.Add(new Infrastructure.Common.Models.SdlReservationTextThreeModel() { ReservationText3ID = await DB.SQLGetId(SQLdta, 0), IsActive = SQLdta.GetBoolean(1), Name = (await SQLdta.IsDBNullAsync(2)) ? "" : SQLdta.GetString(2) });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the ReservationText3 Information!", ex);
            }
            return mReservationText3s;
        }
    }
}
