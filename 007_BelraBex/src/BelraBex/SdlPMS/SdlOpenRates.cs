/*
 * Tracks which users have a rate open in SsOpenRates, one row per rate/user pair, so that a second
 * user can be told the rate is taken. A caller can pass the user found by GetUserID into
 * RateExist, which either claims the rate for the active user or reports that it is held. addRate
 * inserts a pair only when it is not already present. RemoveRate, RemoveUserRates and
 * RemoveAllRates delete one pair, all of a user's rows, or every row. Database errors are rethrown
 * wrapped with a short message.
 */
namespace BelraBex
{
    /// <summary>
    /// These methods handle rates available in edit mode in SM to avoid multi user conflict
    /// </summary>
    public class SdlOpenRates
    {
        /// <summary>
        /// Returns true only when pUserID is positive and no row was added for the active user.
        /// With pUserID 0, it adds the active user if needed and returns false. With pUserID 7 and
        /// pResetToActive false, nothing changes and it returns true. With pUserID 7 and
        /// pResetToActive true, user 7's row is removed. If the insert for the active user then
        /// succeeds, the result is false. If the active user already had a row, the result is true.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> RateExist(int pRateID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            bool result = false;
            // A rate ID of zero or less returns false without touching the table.
            if (pRateID <= 0) { return result; }
            if (pUserID > 0)
            {
                if (pResetToActive) //remove from other user and add for active user
                {
                    //first remove from other users
                    await RemoveRate(pRateID, pUserID);
                    if (await addRate(pRateID, pActiveUserID))//add for active user
                    {
                        return false;//since we successfully for this user
                    }
                }
            }
            else
            {
                if (await addRate(pRateID, pActiveUserID)) //add for active user
                {
                    return false;//since we successfully for this user
                }
            }
            // Reached only when no row was inserted for the active user.
            return pUserID > 0;
        }

        /// <summary>
        /// Returns the ID of a user other than pActiveUserID who has the rate open, or -1 when
        /// there is none. If several users hold it, the last row read wins, and the query sets no
        /// order.
        /// </summary>
        public static async System.Threading.Tasks.Task<int> GetUserID(int pRateID, int pActiveUserID)
        {
            int result = -1;

            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    string cmdTxt = "SELECT UserID FROM SsOpenRates WITH (NOLOCK)";
                    cmdTxt += " WHERE UserID!=" + pActiveUserID + " AND RateNameID=" + pRateID;
                    DB.CreateCommand(cmdTxt, null);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            result = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (System.Exception er)
            {
                throw new System.Exception("Could not load user details", er);
            }

            return result;
        }

        /// <summary>
        /// Returns false without inserting when the pair already exists or the rate ID is not
        /// positive. Otherwise it draws a new OpenRateID from the SsOpenRates sequence and inserts
        /// the row.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> addRate(int pRateID, int pActiveUserID)
        {
            //first check if this rate is already open for the active user
            if (await rateAlreadyExist(pRateID, pActiveUserID)) { return false; }
            if (pRateID <= 0) { return false; }

            //Create database command
            string cmdTxt = "INSERT INTO SsOpenRates (OpenRateID,RateNameID,UserID) VALUES (";
            cmdTxt += (await SdlSequence.GetNextValue("SsOpenRates")) + ","
                      + DBUtils.SQLSetIdStr(pRateID) + ","
                      + DBUtils.SQLSetIdStr(pActiveUserID) + ")";




            DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            try
            {
                DB.CreateCommand(cmdTxt, null);
                // Only exactly one affected row counts as success.
                return await DB.ExecuteNonQuery() == 1;
            }
            catch (System.Exception er)
            {
                throw new System.Exception("Could not add rates", er);
            }
            finally
            {
                // The handler is created outside a using block, so it is disposed here on both the
                // success and the failure path.
                DB?.Dispose();
            }
        }

        /// <summary>
        /// Passes the WHERE text straight to DBUtils.Exists for the given rate and user pair.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> rateAlreadyExist(int pRateID, int pActiveUserID)
        {
            return await DBUtils.Exists("SsOpenRates", "WHERE RateNameID=" + pRateID + " AND UserID = " + pActiveUserID);

        }

        /// <summary>
        /// TOP(1) deletes at most one matching row per call. Rate IDs of zero or less are ignored.
        /// </summary>
        public static async System.Threading.Tasks.Task RemoveRate(int pRateID, int pUserID)
        {
            if (pRateID > 0)
            {
                try
                {
                    string cmdTxt = "DELETE TOP(1) FROM SsOpenRates"
                                    + " WHERE RateNameID=" + DBUtils.SQLSetIdParm(pRateID)
                                    + " AND UserID=" + DBUtils.SQLSetIdParm(pUserID);

                    using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(cmdTxt, null);
                        await DB.ExecuteNonQuery();
                    }
                }
                catch (System.Exception er)
                {
                    throw new System.Exception("Could not remove rate", er);
                }
            }
        }

        /// <summary>
        /// Clears every open rate held by the given user.
        /// </summary>
        public static async System.Threading.Tasks.Task RemoveUserRates(int pActiveUserID)
        {
            try
            {
                string cmdTxt = "DELETE FROM SsOpenRates WHERE UserID=" + DBUtils.SQLSetIdParm(pActiveUserID);

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cmdTxt, null);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (System.Exception er)
            {
                throw new System.Exception("Could not remove user rates", er);
            }
        }
        /// <summary>
        /// Empties the whole SsOpenRates table, for all users.
        /// </summary>
        public static async System.Threading.Tasks.Task RemoveAllRates()
        {
            try
            {
                string cmdTxt = "DELETE FROM SsOpenRates";
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cmdTxt, null);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (System.Exception er)
            {
                throw new System.Exception("Could not remove rates", er);
            }
        }
    }
}
