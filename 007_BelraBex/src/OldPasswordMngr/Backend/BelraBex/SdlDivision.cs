/*
 * Builds province lists as SdlDivisionModel objects, either by filtering a list already in memory
 * by CountryID or by reading SdlProvinces ordered by Name. The two database loaders attach cities
 * to each province: one takes them from a city list passed in, and the other queries through
 * SdlCity.GetCities for each province. All three overloads wrap any failure in a new exception
 * that keeps the cause.
 */
using Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using BelraBex;


namespace BelraBex
{
    public class SdlDivision
    {
        /// <summary>
        /// Keeps the entries whose CountryID matches, in their original order; a null or empty
        /// input list returns an empty list.
        /// </summary>
        public static List<SdlDivisionModel> GetDivisions(List<SdlDivisionModel> pDevisions, int pCountryID)
        {
            List<SdlDivisionModel> divisions = new List<SdlDivisionModel>();
            try
            {
                if (SdlCache.ListIsNullOrEmpty(pDevisions))
                { return divisions; }


                for (int i = 0; i < pDevisions.Count; i++)
                {
                    if (pDevisions[i].CountryID == pCountryID)
                    {
                        divisions.Add(pDevisions[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading divisions for Country ID " + pCountryID.ToString(), ex);
            }
            return divisions;
        }


        public static async Task<List<SdlDivisionModel>> GetDivisions(List<SdlCityModel> pCities)
        {
            List<SdlDivisionModel> result = new List<SdlDivisionModel>();
            try
            {
                // Reads every province, unfiltered; the cities for each one are picked from
                // pCities in memory, so this loader makes no further queries.
                string SQL = "SELECT ProvinceID,Name,CountryID FROM SdlProvinces WITH (NOLOCK) ORDER BY Name";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // A NULL Name becomes an empty string and a NULL CountryID becomes 0.
                            // The province ID is read twice, once for ID and once to choose its
                            // cities, and the same zeroed CountryID is used for that city filter.
                            result.Add(new SdlDivisionModel()
                            {
                                ID = await DB.SQLGetId(SQLdta, 0),
                                Name = await SQLdta.IsDBNullAsync(1) == true ? "" : SQLdta.GetString(1),
                                CountryID = await SQLdta.IsDBNullAsync(2) == true ? 0 : await DB.SQLGetId(SQLdta, 2),
                                Cities = SdlCity.GetCities(pCities, await DB.SQLGetId(SQLdta, 0), await SQLdta.IsDBNullAsync(2) == true ? 0 : await DB.SQLGetId(SQLdta, 2))
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading divisions", ex);
            }

            return result;
        }

        public static async Task<List<SdlDivisionModel>> GetDivisions(int pCountryID)
        {
            List<SdlDivisionModel> result = new List<SdlDivisionModel>();
            try
            {
                // Only provinces of pCountryID are read, ordered by Name.
                string SQL = "SELECT ProvinceID,Name,CountryID FROM SdlProvinces WITH (NOLOCK) WHERE CountryID=" + pCountryID.ToString() + " ORDER BY Name";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Cities are loaded by one awaited SdlCity.GetCities call per province
                            // row, passing the requested pCountryID rather than the row's
                            // CountryID.
                            result.Add(new SdlDivisionModel()
                            {
                                ID = await DB.SQLGetId(SQLdta, 0),
                                Name = await SQLdta.IsDBNullAsync(1) == true ? "" : SQLdta.GetString(1),
                                CountryID = await SQLdta.IsDBNullAsync(2) == true ? 0 : await DB.SQLGetId(SQLdta, 2),
                                Cities = await SdlCity.GetCities(await DB.SQLGetId(SQLdta, 0), pCountryID)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading divisions for Country ID " + pCountryID.ToString(), ex);
            }
            return result;
        }
    }
}
