/*
 * Resolves, for each company code, the web API address and signing key for outbound calls, and
 * caches the first result in MemoryCacher under url_{companyCode}. GetUrls picks one of two
 * sources: on a machine that is neither hosted nor a development PC it reads the LocalMachine
 * registry, otherwise it reads a database row through DatabaseConfigDao. GetSelfHostedSigningKey
 * and readRegistryValue supply the registry signing key. HasValidUrl clears the cache entry first,
 * so it always checks a fresh lookup.
 */
using Lordalia.Api.Services.DAO;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Api.Services.Utility;
using Lordalia.Domain.Interfaces;
using System.Collections.Generic;
using System.Data;
using System;
using Microsoft.Win32;
using Infrastructure.Common.Utilities;

namespace Lordalia.Api.Services.Builders
{
    public class DatabaseConfigManagerBuilder : IDatabaseConfigManagerBuilder
    {
        private IDataFactory _context;

        public DatabaseConfigManagerBuilder(IDataFactory context)
        {
            _context = context;
        }

        /// <summary>
        /// The returned list never holds more than one entry, whether it comes from the cache, the
        /// registry or the database.
        /// </summary>
        public List<DatabaseConfigManager> GetUrls(int companyCode)
        {
            var lstConnParams = new List<DatabaseConfigManager>();
            var cacheKey = $"url_{companyCode}";
            var cachedVal = MemoryCacher.GetValue(cacheKey) as DatabaseConfigManager;

            // On a cache hit the stored object is wrapped in a new one-element list, and the
            // registry and database are not touched.
            if (cachedVal != null)
            {
                lstConnParams = new List<DatabaseConfigManager>() { cachedVal };
                return lstConnParams;
            }
            
            if (!Methods.IsHosted() && !Methods.IsLordaliaDevelopmentPC())  
            {
                var signingKey = GetSelfHostedSigningKey(companyCode);
                // The 32-bit registry view is tried first and the 64-bit view only when the subkey
                // is missing there; a stored WEBAPIURL value X becomes X/LordaliaServer/Web/.
                using (var reg64 =  RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey($"SOFTWARE\\Lordalia\\LO{companyCode}\\Server"))
                {
                    if(reg64 != null)
                    {
                        var getRegPath64 = reg64.GetValue("WEBAPIURL");
                        lstConnParams.Add(new DatabaseConfigManager() { ApiPath = (getRegPath64.ToString() + "/LordaliaServer/Web/"), SigningKey = signingKey });
                    }
                    else
                    {
                        using (var reg32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey($"SOFTWARE\\Lordalia\\LO{companyCode}\\Server"))
                        {
                            if (reg32 != null)
                            {
                                var getRegPath32 = reg32.GetValue("WEBAPIURL");
                                lstConnParams.Add(new DatabaseConfigManager() { ApiPath = (getRegPath32.ToString() + "/LordaliaServer/Web/"), SigningKey = signingKey });
                            }
                            else
                            {
                                // When neither registry view has the subkey, the address falls
                                // back to the local host on port 8523, still carrying the signing
                                // key.
                                lstConnParams.Add(new DatabaseConfigManager()
                                    { ApiPath = "http://localhost:8523/LordaliaServer/Web/", SigningKey = signingKey });
                            }
                        }
                    }

                    // Each path through the registry branch adds exactly one entry, so index 0 is
                    // always present here.
                    MemoryCacher.Add(cacheKey, lstConnParams[0], null);
                }
            }
            else {

                using (DatabaseConfigDao dao = new DatabaseConfigDao(_context))
                {
                    using (var dtUrl = dao.Get(companyCode))
                    {
                        if (dtUrl != null)
                        {
                            // A table without a SigningKey column still loads; the key then
                            // becomes an empty string.
                            bool hasSigningKey = dtUrl.Columns.Contains("SigningKey");
                            foreach (DataRow dr in dtUrl.Rows)
                            {
                                var value = new DatabaseConfigManager
                                {
                                    ApiPath = dr["apiValue"].ToString(),
                                    ApiUsr = dr["apiName"].ToString(),
                                    ApiPwd = dr["keyValue"].ToString(),
                                    SigningKey = hasSigningKey ? dr["SigningKey"].ToString() : string.Empty
                                };
                                lstConnParams.Add(value);
                                // The break stops after the first row, so any further rows for the
                                // company are ignored.
                                break;
                            }
                        }
                    }
                }
                
                // Indexing the first entry here needs the query to have produced at least one row.
                MemoryCacher.Add(cacheKey, lstConnParams[0], null);
            }
            
            return lstConnParams;
        }

        public static string GetSelfHostedSigningKey(int pCompanyCode)
        {
            // Zero or negative codes return an empty string without opening the registry.
            if (pCompanyCode <= 0) return string.Empty;

            var subKey = $"SOFTWARE\\Lordalia\\LO{pCompanyCode}\\Server";

            var key = readRegistryValue(RegistryView.Registry32, subKey);
            // An empty or whitespace-only result from the 32-bit view counts as missing and
            // triggers the 64-bit lookup.
            if (string.IsNullOrWhiteSpace(key))
            {
                key = readRegistryValue(RegistryView.Registry64, subKey);
            }

            return key;
        }

        private static string readRegistryValue(RegistryView pView, string pSubKey)
        {
            try
            {
                using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, pView))
                using (var srv = hive.OpenSubKey(pSubKey))
                {
                    // A missing subkey or value gives an empty string through the null-conditional
                    // chain, and the catch turns any registry exception, such as a denied read,
                    // into an empty string as well.
                    return srv?.GetValue("VenueSigningKey")?.ToString() ?? string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        public bool HasValidUrl(int companyCode)
        {
            // Removing the cached entry forces GetUrls to read the registry or database again, and
            // that call caches the fresh result.
            MemoryCacher.Delete($"url_{companyCode}");
            return !string.IsNullOrEmpty(GetUrls(companyCode)[0].ApiPath);
        }

        public IEnumerable<int> GetHostedIDs()
        {
            // The DAO is disposed as soon as GetHostedIDs returns its result.
            using (DatabaseConfigDao dao = new DatabaseConfigDao(_context))
            {
                return dao.GetHostedIDs();
            }
        }
    }
}
