/*
 * Tracks which users have a recipe open in SsOpenRecipes, one row per recipe/user pair. It follows
 * the same claim-or-report pattern as the rate tracking, and also has table-wide checks.
 * CheckActiveRecipes reports whether any recipe is open at all, and GetActiveRecipes lists the
 * open recipe IDs. A caller can pass the user found by GetUserID into RecipeExist, which claims
 * the recipe for the active user or reports that it is held. The remove methods delete one pair,
 * one user's rows, or every row. Database errors are rethrown wrapped with a message.
 */
namespace BelraBex
{
    public class SdlOpenRecipes
    {
        /// <summary>
        /// Passes an empty condition, so the check covers the whole table rather than one recipe or
        /// user.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> CheckActiveRecipes()
        {
            try
            {
                return await DBUtils.Exists("SsOpenRecipes", "");
            }
            catch (System.Exception er)
            {
                throw new System.Exception("Error checking recipes", er);
            }
        }

        /// <summary>
        /// Returns one ID per row, so a recipe open for two users appears twice, and an empty table
        /// gives an empty list. The handler is created before the try so that the finally block can
        /// dispose it.
        /// </summary>
        public static async System.Threading.Tasks.Task<System.Collections.Generic.List<int>> GetActiveRecipes()
        {
            DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            System.Collections.Generic.List<int> activeRecipeIDs = new System.Collections.Generic.List<int>();

            try
            {
                const string lCmdTxt = "SELECT RecipeID FROM SsOpenRecipes WITH (NOLOCK);";
                DB.CreateCommand(lCmdTxt, null);

                using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        activeRecipeIDs.Add(await DB.SQLGetId(SQLdta, 0));
                    }
                }
            }
            catch (System.Exception er)
            {
                throw new System.Exception("Error fetching active recipes", er);
            }
            finally
            {
                DB?.Dispose();
            }

            return activeRecipeIDs;
        }

        /// <summary>
        /// Returns true only when pUserID is positive and no row was added for the active user.
        /// With pUserID 0, it adds the active user if needed and returns false. With pUserID 4 and
        /// pResetToActive true, user 4's row is removed, and the result is false when the active
        /// user's insert succeeds. With pUserID 4 and pResetToActive false, nothing changes and it
        /// returns true.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> RecipeExist(int pRecipeID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            // A recipe ID of zero or less returns false without touching the table.
            if (pRecipeID <= 0) { return false; }

            if (pUserID > 0)
            {
                if (pResetToActive) //remove for other user and add for active user
                {
                    await RemoveRecipe(pRecipeID, pUserID);

                    if (await addRecipe(pRecipeID, pActiveUserID))//add for active user
                    {
                        return false; //since we successfully for this user
                    }
                }
            }
            else
            {
                if (await addRecipe(pRecipeID, pActiveUserID)) //add for active user
                {
                    return false; //since we successfully for this user
                }
            }
            // Reached only when no row was inserted for the active user.
            return pUserID > 0;
        }

        /// <summary>
        /// Returns the ID of a user other than pActiveUserID who has the recipe open, or -1 when
        /// there is none. If several users hold it, the last row read wins, and the query sets no
        /// order.
        /// </summary>
        public static async System.Threading.Tasks.Task<int> GetUserID(int pRecipeID, int pActiveUserID)
        {
            int result = -1;

            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    string cmdTxt = "SELECT UserID FROM SsOpenRecipes WITH (NOLOCK)";
                    cmdTxt += " WHERE UserID!=" + pActiveUserID + " AND RecipeID=" + pRecipeID;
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
        /// Returns false without inserting when the pair already exists or the recipe ID is not
        /// positive. Otherwise it draws a new OpenRecipeID from the SsOpenRecipes sequence and
        /// inserts the row.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> addRecipe(int pRecipeID, int pActiveUserID)
        {
            //first check if this recipe is already open for the active user
            if (await recipeAlreadyExist(pRecipeID, pActiveUserID)) { return false; }
            if (pRecipeID <= 0) { return false; }

            //Create database command
            string cmdTxt = "INSERT INTO SsOpenRecipes (OpenRecipeID,RecipeID,UserID) VALUES (";
            cmdTxt += (await SdlSequence.GetNextValue("SsOpenRecipes")) + ","
                      + DBUtils.SQLSetIdStr(pRecipeID) + ","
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
                throw new System.Exception("Could not add user reservations", er);
            }
            finally
            {
                // The handler is created outside a using block, so it is disposed here on both the
                // success and the failure path.
                DB?.Dispose();
            }
        }

        /// <summary>
        /// Passes the WHERE text straight to DBUtils.Exists for the given recipe and user pair.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> recipeAlreadyExist(int pRecipeID, int pActiveUserID)
        {
            return await DBUtils.Exists("SsOpenRecipes", "WHERE RecipeID=" + pRecipeID + " AND UserID = " + pActiveUserID);
        }

        /// <summary>
        /// TOP(1) deletes at most one matching row per call. Recipe IDs of zero or less are
        /// ignored.
        /// </summary>
        public static async System.Threading.Tasks.Task RemoveRecipe(int pRecipeID, int pUserID)
        {
            if (pRecipeID > 0)
            {
                try
                {
                    string cmdTxt = "DELETE TOP(1) FROM SsOpenRecipes"
                                    + " WHERE RecipeID=" + DBUtils.SQLSetIdParm(pRecipeID)
                                    + " AND UserID=" + DBUtils.SQLSetIdParm(pUserID);
                    using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(cmdTxt, null);
                        await DB.ExecuteNonQuery();
                    }
                }
                catch (System.Exception er)
                {
                    throw new System.Exception("Could not remove recipe", er);
                }
            }
        }

        /// <summary>
        /// Clears every open recipe held by the given user.
        /// </summary>
        public static async System.Threading.Tasks.Task RemoveUserRecipes(int pActiveUserID)
        {
            try
            {
                string cmdTxt = "DELETE FROM SsOpenRecipes WHERE UserID=" + DBUtils.SQLSetIdParm(pActiveUserID);

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cmdTxt, null);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (System.Exception er)
            {
                throw new System.Exception("Could not remove user recipes", er);
            }
        }

        /// <summary>
        /// Empties the whole SsOpenRecipes table, for all users.
        /// </summary>
        public static async System.Threading.Tasks.Task RemoveAllRecipes()
        {
            try
            {
                string cmdTxt = "DELETE FROM SsOpenRecipes";
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cmdTxt, null);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (System.Exception er)
            {
                throw new System.Exception("Could not remove recipes", er);
            }
        }
    }

}
