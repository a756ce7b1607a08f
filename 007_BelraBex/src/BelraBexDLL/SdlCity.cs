/*
 * Reads city rows into SdlCityModel lists and filters them by country or province. The async
 * GetCities overloads each build a SELECT and pass it to load, which queries the database. The
 * list-taking overloads instead filter a list the caller already holds, without touching the
 * database. load returns null when no rows match, whereas the in-memory filters return an empty
 * list for null or empty input.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public class SdlCity
    {

        /// <summary>
        /// Expects the columns in the order CityID, Name, CountryID, ProvinceID. A null name
        /// becomes "" and a null country or province becomes 0. An empty result set yields null
        /// rather than an empty list, so callers must check for null.
        /// </summary>
        public static async Task<List<SdlCityModel>> load(string SQLstr)
        {
            List<SdlCityModel> result = new List<SdlCityModel>();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {

                    DB.CreateCommand(SQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            result.Add(new SdlCityModel
                            {
                                ID = await DB.SQLGetId(SQLdta, 0),
                                Name = (await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1)),
                                CountryID = (await SQLdta.IsDBNullAsync(2) ? 0 : await DB.SQLGetId(SQLdta, 2)),
                                ProvinceID = (await SQLdta.IsDBNullAsync(3) ? 0 : await DB.SQLGetId(SQLdta, 3)),
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error reading cities", ex);
            }

            return result.Count > 0 ? result : null;
        }
        public static async Task<List<SdlCityModel>> GetCities()
        {
            return await load("SELECT CityID,Name,CountryID,ProvinceID FROM " +
                    "SdlCities WITH (NOLOCK) ORDER BY Name");
        }

        /// <summary>
        /// Filters in memory by country only; cities whose CountryID is 0 because it was null match
        /// only when pCountryID is 0.
        /// </summary>
        public static List<SdlCityModel> GetCities(List<SdlCityModel> pCities, int pCountryID)
        {
            List<SdlCityModel> lCities = new List<SdlCityModel>();
            if (SdlCache.ListIsNullOrEmpty(pCities))
                return lCities;
            for (int i = 0; i < pCities.Count; i++)
            {
                if (pCities[i].CountryID == pCountryID)
                    lCities.Add(pCities[i]);
            }
            return lCities;
        }

        /// <summary>
        /// Both IDs must match; with pProvID 3 and pCountryID 1, only cities having CountryID 1 and
        /// ProvinceID 3 are kept.
        /// </summary>
        public static List<SdlCityModel> GetCities(List<SdlCityModel> pCities, int pProvID, int pCountryID)
        {
            List<SdlCityModel> lCities = new List<SdlCityModel>();
            if (SdlCache.ListIsNullOrEmpty(pCities))
                return lCities;
            for (int i = 0; i < pCities.Count; i++)
            {
                if (pCities[i].CountryID == pCountryID && pCities[i].ProvinceID == pProvID)
                    lCities.Add(pCities[i]);
            }
            return lCities;
        }

        public static async Task<List<SdlCityModel>> GetCities(int pCountryID)
        {
            return await load("SELECT CityID,Name,CountryID,ProvinceID FROM " +
                    "SdlCities WITH (NOLOCK) WHERE CountryID=" + pCountryID.ToString() + " ORDER BY Name");
        }
        /// <summary>
        /// Argument order is province first, then country, which is the reverse of the column order
        /// in the WHERE clause.
        /// </summary>
        public static async Task<List<SdlCityModel>> GetCities(int pProvID, int pCountryID)
        {
            return await load("SELECT CityID,Name,CountryID,ProvinceID FROM " +
                    "SdlCities WITH (NOLOCK) WHERE CountryID="
                    + pCountryID.ToString() + " AND ProvinceID=" + pProvID.ToString() + " ORDER BY Name");

        }
    }
}
