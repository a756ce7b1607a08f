/*
 * Loads, saves and looks up conference types, and keeps SdlCache.ConferenceTypes in step with the
 * SdlConferenceTypes table. Save writes an INSERT or an UPDATE, then refreshes the cache by
 * calling LoadAll. Because of that refresh, GetConferenceTypeNameFromID, which reads only the
 * cache, sees each saved change without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using System.Data;

namespace BelraBex
{
    public class SdlConferenceType
    {
        /// <summary>
        /// Rows with an ID of 0 or less are excluded. The list is ordered by name, and the cache
        /// keeps this order for lookups.
        /// </summary>
        public static async Task<List<SdlConferenceTypeModel>> LoadAll()
        {
            List<SdlConferenceTypeModel> mConferenceTypes = new List<SdlConferenceTypeModel>();
            try
            {
                string SQLstr = "SELECT ConferenceTypeID,VenueID,IsActive,Name FROM " +
                        "SdlConferenceTypes" +
                    " WITH (NOLOCK) WHERE ConferenceTypeID > 0 ORDER BY Name";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            mConferenceTypes.Add(new SdlConferenceTypeModel
                            {
                                ConferenceTypeID = await DB.SQLGetId(SQLdta, 0),
                                VenueID = await DB.SQLGetId(SQLdta, 1),
                                IsActive = SQLdta.GetBoolean(2),
                                Name = SQLdta.GetString(3)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Conference Types", ex);
            }
            return mConferenceTypes;
        }
        /// <summary>
        /// An ID of 0 or less means a new row. Saved becomes true only when the statement affects
        /// at least one row. The cache is reloaded even when nothing was saved, and any database
        /// exception propagates unwrapped.
        /// </summary>
        public static async Task<SdlConferenceTypeModel> Save(SdlConferenceTypeModel pModel)
        {
            pModel.Saved = false;

            string SQLstr;

            if (pModel.ConferenceTypeID <= 0)    //add
            {
                // The sequence value is assigned to the model before the INSERT runs, so the model
                // keeps this ID even if the insert fails.
                pModel.ConferenceTypeID = await SdlSequence.GetNextValue("SdlConferenceTypes");
                
                string lVenueID = DBUtils.SQLSetIdStr(pModel.VenueID);
                // New conference types are always stored as active, whatever IsActive the caller
                // set; the edit branch is the only one that writes the model's IsActive.
                string lIsActive = DatabaseHandler.SQLBoolean(true);
                // The quoted SQL literal for the name comes from Tables.SQLString, which is told
                // the table and column it is for.
                string lName = await Tables.SQLString("SdlConferenceTypes", "Name", pModel.Name, false);
                SQLstr = "INSERT INTO " +
                        "SdlConferenceTypes" +
                    "     (ConferenceTypeID,VenueID,IsActive,Name) VALUES " +
                    "(" + DBUtils.SQLSetIdStr(pModel.ConferenceTypeID) + "," +
                          lVenueID + "," +
                          lIsActive + "," +
                          lName + ")";
            }
            else                        //edit
            {
                string lVenueID = DBUtils.SQLSetIdStr(pModel.VenueID);
                string lIsActive = DatabaseHandler.SQLBoolean(pModel.IsActive);
                string lName = await Tables.SQLString("SdlConferenceTypes", "Name", pModel.Name, false);

                SQLstr = "UPDATE SdlConferenceTypes SET " +
                    " VenueID=" + lVenueID +
                    ",IsActive=" +  lIsActive +
                    ",Name=" + lName +
                    " WHERE ConferenceTypeID =" + pModel.ConferenceTypeID.ToString();
            }

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(SQLstr);

                pModel.Saved = await DB.ExecuteNonQuery() > 0;
            }
            SdlCache.ConferenceTypes = await LoadAll();
            return pModel;
        }
            /// <summary>
            /// Scans the cached list and returns the first matching name. An ID of 0 or less, or an
            /// ID not in the cache, returns "".
            /// </summary>
            public static string GetConferenceTypeNameFromID(int pTypeID)
        {
            if (pTypeID > 0)
                foreach (SdlConferenceTypeModel lTp in SdlCache.ConferenceTypes)
                {
                    if (lTp.ConferenceTypeID == pTypeID)
                        return lTp.Name;
                }
            return "";
        }
    }
}
