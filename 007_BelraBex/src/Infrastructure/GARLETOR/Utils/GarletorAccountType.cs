/*
 * Reads account types from GarletorAccountTypes and looks them up by id. LoadAll returns a new
 * list with one model per row. GetAccountType does not query the database. It scans
 * GarletorCache.LuAccountTypes, so it only finds entries already held in that cache.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public class GarletorAccountType
    {
        public static SdlAccountTypeModel GetAccountType(int accTypeID)
        {
            // A null cache or an id of zero or below returns null without scanning.
            if (GarletorCache.LuAccountTypes != null && accTypeID > 0)
            {
                foreach (SdlAccountTypeModel accType in GarletorCache.LuAccountTypes)
                {
                    // Linear scan that returns the first match, so with duplicate ids the earlier
                    // entry wins.
                    if (accTypeID == accType.AccountTypeID)
                    {
                        return accType;
                    }
                }
            }
            return null;
        }

        public static async Task<List<SdlAccountTypeModel>> LoadAll()
        {
            List<SdlAccountTypeModel> mAccountTypes = new List<SdlAccountTypeModel>();
            try
            {
                string sql = "SELECT AccountTypeID,Name,DataFlag,DisplayFlag,InternalAccount FROM GarletorAccountTypes WITH (NOLOCK)";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var accType = new SdlAccountTypeModel();
                            accType.AccountTypeID = SQLdta.GetInt32(0);
                            accType.Name = SQLdta.GetString(1);
                            accType.DataFlag = SQLdta.GetInt32(2);
                            // DisplayFlag is the only column checked for DBNull, and a null maps
                            // to 0; a null in the other columns would fail the typed getters.
                            accType.DisplayFlag = await SQLdta.IsDBNullAsync(3) ? 0 : SQLdta.GetInt32(3);
                            accType.InternalAccount = SQLdta.GetBoolean(4);

                            mAccountTypes.Add(accType);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any read or mapping failure is rethrown with the original as inner exception, so
                // callers never get a partial list.
                throw new Exception("Could not load all the Account Types", e);
            }

            return mAccountTypes;
        }
    }
}
