/*
 * Records sign-ins per application as rows in the SsLoggedInUsers table, keyed by user ID and app
 * type. IsLoggedOn and LogIn each take a value from SdlSequence.GetNextValue first, then insert a
 * row only if none exists yet for the pair. LogOut deletes the pair's rows. Each method opens its
 * own database handler and disposes it before returning, and database errors are rethrown wrapped
 * in a general Exception.
 */
using Infrastructure.Common.Enums;
using System;
using System.Threading.Tasks;

namespace BelraBex
{
    public class GarletorUserLogin
    {

        /// <summary>
        /// Despite its name, this also registers the user. The SQL returns 1 if a row already
        /// existed and 0 after inserting one, so true means a row was present before the call. An
        /// ID of zero or less returns false without touching the database.
        /// </summary>
        public static async Task<bool> IsLoggedOn(int pCurrentUserID, ShAppTypes pAppType)
        {
            if (pCurrentUserID <= 0)
            {
                return false;
            }
            // The sequence value is taken before the code knows whether an insert will happen, so
            // it goes unused when a row already exists.
            int lLoggedInID = await SdlSequence.GetNextValue("SsLoggedInUsers");
            string lSQL = "IF ((SELECT COUNT (*) FROM SsLoggedInUsers WITH (NOLOCK) WHERE UserID=" + pCurrentUserID.ToString() +
            " AND AppType=" + ((int)pAppType).ToString() + ") = 0) BEGIN INSERT INTO SsLoggedInUsers (UserID, AppType, LoggedInUserID) VALUES (" + DBUtils.SQLSetIdStr(pCurrentUserID) + "," + ((int)pAppType).ToString() + "," + lLoggedInID.ToString() +
            ") SELECT 0 END ELSE SELECT 1";

            DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            try
            {
                DB.CreateCommand(lSQL);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return (await DB.SQLGetId(SQLdta, 0) > 0);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load user details", e);
            }
            finally
            {
                if (DB != null)
                {
                    DB.Dispose();
                }
            }
            // Reached only when the query returns no row.
            return false;
        }

        /// <summary>
        /// Returns true whenever the statement runs without error, even if no row was inserted,
        /// because an existing row turns the INSERT into a no-op.
        /// </summary>
        public static async Task<bool> LogIn(int pCurrentUserID, ShAppTypes pAppType)
        {
            if (pCurrentUserID <= 0)
            {
                return false;
            }

            int lLoggedInID = await SdlSequence.GetNextValue("SsLoggedInUsers");
            DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            try
            {
                string lSQL = "IF ((SELECT COUNT (*) FROM SsLoggedInUsers WITH (NOLOCK) WHERE UserID=" + pCurrentUserID.ToString() + 
                " AND AppType=" + ((int)pAppType).ToString() + ") = 0) INSERT INTO SsLoggedInUsers (UserID, AppType, LoggedInUserID) VALUES (" + DBUtils.SQLSetIdStr(pCurrentUserID) + "," + ((int)pAppType).ToString() + "," + lLoggedInID.ToString() + ")";
                DB.CreateCommand(lSQL);
                await DB.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception("Could not add user reservations", e);
            }
            finally
            {
                if (DB != null)
                {
                    DB.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when at least one row was deleted, and false for a non-positive ID or when
        /// no row matched. The using block disposes the handler on the exception path as well.
        /// </summary>
        public static async Task<bool> LogOut(int pCurrentUserID, ShAppTypes pAppType)
        {
            if (pCurrentUserID > 0)
            {
                try
                {
                    // now delete the reservation
                    using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                    {
                        string lSQL = "DELETE FROM SsLoggedInUsers WHERE UserID=" + pCurrentUserID.ToString() + " AND AppType="+ ((int)pAppType).ToString();
                        DB.CreateCommand(lSQL);
                        return (await DB.ExecuteNonQuery() > 0);
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Could not remove reservation", e);
                }
            }
            return false;
        }
    }
}
