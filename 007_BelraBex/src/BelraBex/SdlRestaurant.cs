/*
 * Reads, writes and fetches a single restaurant record. Load copies the first row of the
 * SdlRestaurants table into a model and turns the stored comma-separated cuisine text into a list.
 * Save does the reverse: it joins that list back into one value and chooses INSERT or UPDATE
 * according to whether the model already has a positive id. GetVenueRestaurant does not use the
 * database and instead requests the model through CommunicationWrapper. Database errors in Load
 * and Save are logged against SdlCache's active venue and then rethrown inside a new exception.
 */
namespace BelraBex
{
    using System;
    using System.Data.Common;
    using System.Threading.Tasks;
    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using Logging;
    using Wrapper;
    
    public class SdlRestaurant
    {
        /// <summary>
        /// The model is created before the query and filled only if a row is read, so an empty
        /// table returns a freshly constructed model.
        /// </summary>
        public async Task<SdlRestaurantModel> Load()
        {
            var restaurant = new SdlRestaurantModel();
            try
            {
                // The column order here sets the ordinals read below, with 0 for the id and 18 for
                // the cuisines. Inserting a column in the middle would shift every later index.
                String lSQLString = "SELECT Top 1 RestaurantID,Name,OffersBreakfast,OffersDinner,MonHoursFrom,MonHoursTo,TueHoursFrom,TueHoursTo,WedHoursFrom,WedHoursTo,ThurHoursFrom,ThurHoursTo,FriHoursFrom,FriHoursTo,SatHoursFrom,SatHoursTo,SunHoursFrom,SunHoursTo,CuisinesProvided FROM SdlRestaurants WITH (NOLOCK)";


                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSQLString);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            restaurant.RestaurantID         = await DB.SQLGetId(SQLdta,0);
                            restaurant.Name                 = await DB.SQLGetString(SQLdta, 1);
                            // The two flags are read straight from the reader with GetBoolean,
                            // while the text columns go through the handler's SQLGetString helper.
                            restaurant.OffersBreakfast      = SQLdta.GetBoolean(2);
                            restaurant.OffersDinner         = SQLdta.GetBoolean(3);
                            restaurant.MonHoursFrom         = await DB.SQLGetString(SQLdta, 4);
                            restaurant.MonHoursTo           = await DB.SQLGetString(SQLdta, 5);
                            restaurant.TueHoursFrom         = await DB.SQLGetString(SQLdta, 6);
                            restaurant.TueHoursTo           = await DB.SQLGetString(SQLdta, 7);
                            restaurant.WedHoursFrom         = await DB.SQLGetString(SQLdta, 8);
                            restaurant.WedHoursTo           = await DB.SQLGetString(SQLdta, 9);
                            restaurant.ThurHoursFrom        = await DB.SQLGetString(SQLdta, 10);
                            restaurant.ThurHoursTo          = await DB.SQLGetString(SQLdta, 11);
                            restaurant.FriHoursFrom         = await DB.SQLGetString(SQLdta, 12);
                            restaurant.FriHoursTo           = await DB.SQLGetString(SQLdta, 13);
                            restaurant.SatHoursFrom         = await DB.SQLGetString(SQLdta, 14);
                            restaurant.SatHoursTo           = await DB.SQLGetString(SQLdta, 15);
                            restaurant.SunHoursFrom         = await DB.SQLGetString(SQLdta, 16);
                            restaurant.SunHoursTo           = await DB.SQLGetString(SQLdta, 17);


                            var cuisines = "";
                            cuisines = await DB.SQLGetString(SQLdta, 18);

                            // The stored text is split on commas, so "Italian,Thai" becomes two
                            // entries. An empty string splits into one empty entry, not zero
                            // entries.
                            restaurant.CuisinesProvided.AddRange(cuisines.Split(','));
                        }
                       
                    }
                }

            }
            catch (Exception ex)
            {
                // The original exception is logged here and then kept as the InnerException of the
                // new one, so callers still see the cause.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SchedulerEvent, "", ex);
                throw new Exception("SdlRestaurants : Error in Restaurants table, could not load Restaurant", ex);
            }

            return restaurant;
        }

        /// <summary>
        /// Saved is cleared first so that every path which does not change a row reports false.
        /// This includes the early return for a missing name.
        /// </summary>
        public async Task<SdlRestaurantModel> Save(SdlRestaurantModel pModel)
        {
            pModel.Saved = false;

            // A null or empty Name returns the model unsaved without opening a connection.
            if (string.IsNullOrEmpty(pModel.Name))
            {
                return pModel;
            }

            String lSQLSTRING;



            if (pModel.RestaurantID <= 0)
            {
                // The new id comes from a sequence keyed by the table name and is written back
                // into the model, so the caller receives it in the returned model.
                pModel.RestaurantID = await SdlSequence.GetNextValue("SdlRestaurants");


                // Values are concatenated in the same order as the column list. CuisinesProvided
                // is left off here and appended after the join below, together with the closing
                // parenthesis.
                lSQLSTRING = "INSERT INTO SdlRestaurants ( RestaurantID,Name,OffersBreakfast,OffersDinner,MonHoursFrom,MonHoursTo,TueHoursFrom,TueHoursTo,WedHoursFrom,WedHoursTo,ThurHoursFrom,ThurHoursTo,FriHoursFrom,FriHoursTo,SatHoursFrom,SatHoursTo,SunHoursFrom,SunHoursTo,CuisinesProvided ) " +
                   "VALUES (" +
                    DBUtils.SQLSetIdParm(pModel.RestaurantID) + "," +

                    DBUtils.SQLString(pModel.Name) + "," +
                    DatabaseHandler.SQLBoolean(pModel.OffersBreakfast) + "," +
                    DatabaseHandler.SQLBoolean(pModel.OffersDinner) + "," +
                    DBUtils.SQLString(pModel.MonHoursFrom) + "," +
                    DBUtils.SQLString(pModel.MonHoursTo) + "," +
                    DBUtils.SQLString(pModel.TueHoursFrom) + "," +
                    DBUtils.SQLString(pModel.TueHoursTo) + "," +
                    DBUtils.SQLString(pModel.WedHoursFrom) + "," +
                    DBUtils.SQLString(pModel.WedHoursTo) + "," +
                    DBUtils.SQLString(pModel.ThurHoursFrom) + "," +
                    DBUtils.SQLString(pModel.ThurHoursTo) + "," +
                    DBUtils.SQLString(pModel.FriHoursFrom) + "," +
                    DBUtils.SQLString(pModel.FriHoursTo) + "," +
                    DBUtils.SQLString(pModel.SatHoursFrom) + "," +
                    DBUtils.SQLString(pModel.SatHoursTo) + "," +
                    DBUtils.SQLString(pModel.SunHoursFrom) + "," +
                    DBUtils.SQLString(pModel.SunHoursTo);

                // The cuisines are joined with a trailing comma that is removed afterwards. For
                // example, ["Italian","Thai"] gives "Italian,Thai," and then "Italian,Thai", while
                // an empty list stays "".
                var cusineString = "";
                foreach (var str in pModel.CuisinesProvided)
                {
                    cusineString = cusineString + str + ",";
                }

                //Remove the last comma
                if (cusineString.Length >= 1)
                {
                    cusineString = cusineString.Substring(0, cusineString.Length - 1);
                }

                // Single quotes are doubled so the joined text fits inside a SQL string literal.
                // For example, Chef's becomes Chef''s.
                lSQLSTRING += ",'" + cusineString.Replace("'", "''") + "')";
            }
            else
            {
                // The update matches the row by the model's Name, not by RestaurantID, and also
                // sets RestaurantID to the model's value. If no stored row has that Name, zero
                // rows change and Saved stays false.
                lSQLSTRING = "UPDATE SdlRestaurants " +
                    "SET RestaurantID="+ DBUtils.SQLSetIdParm(pModel.RestaurantID) +"," +
                        "Name ="+ DBUtils.SQLString(pModel.Name) +"," +
                        "OffersBreakfast =" + DatabaseHandler.SQLBoolean(pModel.OffersBreakfast) + "," +
                        "OffersDinner =" + DatabaseHandler.SQLBoolean(pModel.OffersDinner) + "," +
                        "MonHoursFrom =" + DBUtils.SQLString(pModel.MonHoursFrom) +"," +
                        "MonHoursTo =" + DBUtils.SQLString(pModel.MonHoursTo) +"," +
                        "TueHoursFrom =" + DBUtils.SQLString(pModel.TueHoursFrom) +"," +
                        "TueHoursTo =" + DBUtils.SQLString(pModel.TueHoursTo) +"," +
                        "WedHoursFrom =" + DBUtils.SQLString(pModel.WedHoursFrom) +"," +
                        "WedHoursTo =" + DBUtils.SQLString(pModel.WedHoursTo) +"," +
                        "ThurHoursFrom =" + DBUtils.SQLString(pModel.ThurHoursFrom) +"," +
                        "ThurHoursTo =" + DBUtils.SQLString(pModel.ThurHoursTo) +"," +
                        "FriHoursFrom ="+ DBUtils.SQLString(pModel.FriHoursFrom) +"," +
                        "FriHoursTo ="+ DBUtils.SQLString(pModel.FriHoursTo) +"," +
                        "SatHoursFrom =" + DBUtils.SQLString(pModel.SatHoursFrom) +"," +
                        "SatHoursTo =" + DBUtils.SQLString(pModel.SatHoursTo) +"," +
                        "SunHoursFrom ="+ DBUtils.SQLString(pModel.SunHoursFrom) +"," +
                        "SunHoursTo =" + DBUtils.SQLString(pModel.SunHoursTo);

                // This builds the same comma-joined cuisine text as the insert branch.
                var cusineString = "";
                foreach (var str in pModel.CuisinesProvided)
                {
                    cusineString = cusineString + str + ",";
                }

                //Remove the last comma
                if (cusineString.Length >= 1)
                {
                    cusineString = cusineString.Substring(0, cusineString.Length - 1);
                }

                // The WHERE clause is appended after the cuisines assignment, so the SET list must
                // end without a trailing comma before it.
                lSQLSTRING += ",CuisinesProvided='"+ cusineString.Replace("'", "''") + "'" +
                    " WHERE Name="+ DBUtils.SQLString(pModel.Name);
            }

            // The handler is created outside the try block and disposed in finally, so it is
            // released whether the command succeeds or throws.
            var DB = DatabaseHandler.GetDatabaseHandler();
            try
            {                
                DB.CreateCommand(lSQLSTRING);
                var lrowsAffected = await DB.ExecuteNonQuery();
                // Saved becomes true only when the command reports at least one affected row.
                pModel.Saved = lrowsAffected > 0;
            }
            catch (Exception ex)
            {
                // Failures here are logged as SchedulerInformation, while Load logs as
                // SchedulerEvent. The error is then rethrown wrapped.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SchedulerInformation, "",ex);
                throw new Exception("SdlRestaurants : Error in Attractions table, could not save Attraction", ex);
            }
            finally
            {
                if (DB != null) DB.Dispose();
            }
            return pModel;
        }

        /// <summary>
        /// This method is static and needs no instance. For venue 5 and property 12 the request
        /// path is "/SdlRestaurant/GetVenueRestaurant1?pVenueID=5&amp;pChannelPropertyID=12".
        /// </summary>
        public static async Task<SdlRestaurantModel> GetVenueRestaurant(int pVenueID, int pChannelPropertyID)
        {
            const string requestUrl = "/SdlRestaurant/GetVenueRestaurant1?pVenueID=";
            var requestParams = pVenueID + "&pChannelPropertyID=" + pChannelPropertyID;
            
            var result = await new CommunicationWrapper(APIs.SdlApi).GetAsync<SdlRestaurantModel>(requestUrl + requestParams);

            // A null response is replaced by an empty model, so this method does not return null
            // to its callers.
            return result ?? new SdlRestaurantModel();
        }
    }
}
