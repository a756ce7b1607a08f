//using CommonUtils;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex {
    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using System.Threading.Tasks;
    using System.Data.Common;

    /// <summary>
    /// Loads countries with their divisions and cities from the database, and looks up names and
    /// ISO codes either by query or by scanning the cached SdlCache.Countries list.
    /// </summary>
    public class SdlCountry {
        public static async Task<List<SdlCountryModel>> LoadAll() {
            var countries = new List<SdlCountryModel>();
            try {
                // Column 3 is a constant NULL and is never read; the reader uses indexes 0, 1, 2
                // and 4.
                string SQLstr = "SELECT CountryID,Name,CountryCode,(SELECT NULL),ProvinceDisplayName " +
                                "FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) ORDER BY Name";

                // All cities and divisions are loaded once before the country query and then
                // filtered per country in memory, instead of being queried once per row.
                List<SdlCityModel> citylst = await SdlCity.GetCities();
                List<SdlDivisionModel> dlst = await SdlDivision.GetDivisions(citylst);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader()) {
                        while (await SQLdta.ReadAsync()) {
                            var c = new SdlCountryModel();
                            c.ID = await DB.SQLGetId(SQLdta, 0);
                            c.Name = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1);
                            // The code column is read as Int16, with NULL mapped to 0.
                            c.Code = await SQLdta.IsDBNullAsync(2) ? 0 : SQLdta.GetInt16(2);
                            c.ProvStateStr = await SQLdta.IsDBNullAsync(4) ? null : SQLdta.GetString(4);
                            c.Divisions = SdlDivision.GetDivisions(dlst, await DB.SQLGetId(SQLdta, 0));
                            // HasDivisions is set from the filtered division list just assigned,
                            // so it must follow that assignment.
                            c.HasDivisions = !SdlCache.ListIsNullOrEmpty(c.Divisions);
                            c.Cities = SdlCity.GetCities(citylst, await DB.SQLGetId(SQLdta, 0));

                            countries.Add(c);
                        }
                    }
                }
            } catch (Exception ex) {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false);
                // Unlike GetCode, this logs and then rethrows wrapped, so callers never get a
                // partial list.
                throw new Exception("Error in Countries read", ex);
            }

            return countries;
        }

        public static string getName(int pCountryID) {
            // A null cache or a non-positive id returns "" without scanning.
            if (SdlCache.Countries != null && pCountryID > 0) {
                foreach (SdlCountryModel c in SdlCache.Countries) {
                    if (pCountryID == c.ID) {
                        return c.Name;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Gets the ISO 3166-1 code for this country and the specified alpha code type. To get the code you must either have a country id or a country name.
        /// </summary>
        /// <param name="pCountry">The country name.</param>
        /// <param name="pCountryID">The country id.</param>
        /// <param name="pAlphaCode">The alpha code type to retrieve (2 and 3 character codes are supported)</param>
        /// <returns>The ISO 3166-1 code if one was found, otherwise string.Empty.</returns>
        public static async Task<string> GetCode(string pCountry, int pCountryID, AlphaCode pAlphaCode) {
            // At least a name or a positive id is required; otherwise no query runs.
            if (String.IsNullOrEmpty(pCountry) && pCountryID <= 0) return String.Empty;

            string SQLstr = "SELECT ";
            // Only the two supported alpha types choose a column; any other value returns empty
            // before touching the database.
            switch (pAlphaCode) {
                case AlphaCode.Alpha2:
                    SQLstr += "Alpha2Code";
                    break;
                case AlphaCode.Alpha3:
                    SQLstr += "Alpha3Code";
                    break;
                default:
                    return String.Empty;
            }
            try {
                SQLstr += " FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE";
                // A positive id takes precedence over the name when both are supplied.
                if (pCountryID > 0) {
                    SQLstr += " CountryID=" + DBUtils.SQLSetIdStr(pCountryID);
                } else {
                    SQLstr += " Name=" + DBUtils.SQLString(pCountry);
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader()) {

                        if (await SQLdta.ReadAsync()) {
                            // Only the first matching row is used.
                            return (await DB.SQLGetString(SQLdta, 0));
                        }
                    }
                }
            } catch (Exception ex) {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false);
            }

            return String.Empty;
        }
        #region HTTP Code

        /// <summary>
        /// Linear scan of the cached countries; "" when no id matches.
        /// </summary>
        public static string GetCountryString(int pCountryID) {
            foreach (SdlCountryModel c in SdlCache.Countries) {
                if (c.ID == pCountryID) {
                    return c.Name;
                }
            }
            return "";
        }

        public static SdlCountryModel CountryGet(string cName) {
            foreach (SdlCountryModel _c in SdlCache.Countries) {
                if (_c.Name == cName) {
                    return _c;
                }
            }
            // An unmatched name falls back to the first cached country instead of returning null.
            return SdlCache.Countries[0];
        }
        #endregion
    }
}
