/*
 * Reads and writes GarletorPOSRestaurant rows, which hold the tablet POS settings for each
 * restaurant. Loading returns the rows that have a tablet code. Adding inserts a row with an ID
 * drawn from the sequence. Deleting removes a row by ID. Saving updates the name and code for a
 * list of rows inside one transaction. Each method opens and disposes its own database handler,
 * and logs exceptions under the active venue instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Common;
using Logging;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public class TabletPOSInterface
    {
        /// <summary>
        /// Returns whatever rows were read before an error, so a failure partway through the read
        /// gives a partial or empty list rather than an exception.
        /// </summary>
        public async static Task<List<POSRestaurant>> LoadPOSRestaurants()
        {
            List<POSRestaurant> tabletPOSRestaurants = new List<POSRestaurant>();

            try
            {
                // The reads below fetch columns by position 0 to 4, so any change to this SELECT
                // list must be matched by the indexes there.
                string sqlCmd = @"
					SELECT 
						POSRestaurantID, -- 0
						TabletPOSName, -- 1
						TabletPOSCode, -- 2
						TabletPOSKey, -- 3
						TabletPOSAuth -- 4
					FROM 
						GarletorPOSRestaurant WITH (NOLOCK)
					WHERE 
						TabletPOSCode IS NOT NULL
				";

                using (var DB = DatabaseHandler.GetDatabaseHandler(string.Empty))
                {
                    DB.CreateCommand(sqlCmd);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            POSRestaurant restaurant = new POSRestaurant();

                            restaurant.POSRestaurantID = await DB.SQLGetId(SQLdta, 0);
                            restaurant.TabletPOSName = await DB.SQLGetString(SQLdta, 1);
                            restaurant.TabletPOSCode = await DB.SQLGetString(SQLdta, 2);
                            restaurant.TabletPOSKey = await DB.SQLGetString(SQLdta, 3);
                            restaurant.TabletPOSAuth = await DB.SQLGetString(SQLdta, 4);

                            tabletPOSRestaurants.Add(restaurant);

                            restaurant = default(POSRestaurant);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex, false, LordaliaLogCategory.Error);
			}
			return tabletPOSRestaurants;
		}


		/// <summary>
		/// Only the name and code are written; the key and auth columns are left unset. The method
		/// returns true when the insert affects at least one row.
		/// </summary>
		public async static Task<Boolean> AddPOSRestaurants(String pTabletPOSName, string pTabletPOSCode)
		{

			// The ID is drawn before the try block, so an exception from the sequence call is not
			// logged here and reaches the caller.
			int POSRestaurantID = await SdlSequence.GetNextValue("GarletorPOSRestaurant");

			string sqlCmd = "INSERT INTO GarletorPOSRestaurant " +
							"(POSRestaurantID," + 
							"TabletPOSName," + 
							"TabletPOSCode" +
							") " +
							"VALUES" +
							"(" + POSRestaurantID.ToString()+ "," +
							DBUtils.SQLString(pTabletPOSName, false) + "," +
							DBUtils.SQLString(pTabletPOSCode, false) +
							")";

			IDatabase DB = DatabaseHandler.GetDatabaseHandler(string.Empty);

			try
			{
				DB.CreateCommand(sqlCmd);
				return (await DB.ExecuteNonQuery() > 0);
			}
			catch (Exception ex)
			{
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex, false, LordaliaLogCategory.Error);
			}
			finally
			{
				if (DB != null)
					DB.Dispose();
			}

			return false;
		}

		public async static Task<Boolean> DeletePOSRestaurants(POSRestaurant pRestaurant)
		{
			try
			{
				// Only POSRestaurantID from the passed value is used. The method returns false
				// when no row matched or when an error was logged.
				string sqlCmd = "DELETE FROM GarletorPOSRestaurant WHERE POSRestaurantID = " + DBUtils.SQLSetIdStr(pRestaurant.POSRestaurantID);

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(string.Empty))
				{
					DB.CreateCommand(sqlCmd);
					return (await DB.ExecuteNonQuery() > 0);
				}
			}
			catch (Exception ex)
			{
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex, false, LordaliaLogCategory.Error);
			}

			return false;
		}

		public async static Task<Boolean> SavePOSRestaurants(List<POSRestaurant> pRestaurant)
		{
			// Nothing to do
			if (pRestaurant.Count <= 0)
				return true;

			IDatabase DB = DatabaseHandler.GetDatabaseHandler(string.Empty);
			DbTransaction dbTran = await DB.BeginTransaction();

			try
			{
				// Every update shares dbTran, so the rows are committed together or, on an
				// exception, rolled back together. An ID that matches no row is not treated as an
				// error.
				foreach (POSRestaurant restaurant in pRestaurant)
				{
					string sqlCmd = "UPDATE GarletorPOSRestaurant SET " +
										"TabletPOSName = " + DBUtils.SQLString(restaurant.TabletPOSName, false) + ", " +
										"TabletPOSCode = " + DBUtils.SQLString(restaurant.TabletPOSCode, false) + " " +
									"WHERE POSRestaurantID = " + DBUtils.SQLSetIdStr(restaurant.POSRestaurantID);

					DB.CreateCommand(sqlCmd, dbTran);					
					await DB.ExecuteNonQuery();
				}

				dbTran.Commit();
			}
			catch (Exception ex)
			{
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TabletPOS, "", ex, false, LordaliaLogCategory.Error);
				// Rollback is attempted only while the transaction still reports a connection.
				if (dbTran != null && dbTran.Connection != null)
					dbTran.Rollback();
			}
			finally
			{
				// The transaction is disposed before the handler that created it.
				if (dbTran != null)
					dbTran.Dispose();
				if (DB != null)
					DB.Dispose();
			}

			// Both the commit path and the logged-rollback path reach this line, so the result is
			// true in either case.
			return true;
		}



	}
}
