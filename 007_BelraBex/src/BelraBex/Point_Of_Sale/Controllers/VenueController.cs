using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace BelraBex.Point_Of_Sale.Controllers
{
    ///<summary> Control class for POS Venue functions with respect to venue information
    /// </summary>
    public class VenueController
    {
        ///<summary> Method to get the venue data asynchronously
        /// </summary>
        public async Task<SdlVenueInfoModel> GetDataAsync()
        {
            SdlVenueInfoModel Venue = new SdlVenueInfoModel();

            try
            {
                Venue = await Task.Run(() => { return GetPOSVenueInfo(); });
            }
            catch(Exception E)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.System, "Could not get app venue data async: ", E, false);
                throw new Exception("Could not get app venue data async", E);
            }

            return Venue;
        }

        ///<summary> Method to retrieve POS venue info
        /// </summary>
        public static SdlVenueInfoModel GetPOSVenueInfo()
        {         
            try
            {
                return SdlCache.ActiveVenue;       
            }
            catch(Exception E)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.System, "Could not get pos venue info: ", E, false);
                throw new Exception("Could not get pos venue info", E);
            }
        }

        ///<summary> Retrieve the local remote res setup for the venue
        /// </summary>
        public static POSRemoteRes GetPOSRemoteResSetup()
        {
            return SdlCache.ActiveVenue.POSRemoteRes;
        }

        ///<summary> Return the esd device to use
        /// </summary>
        public static int GetESDDeviceID()
        {
            return SdlCache.Interfaces.ESDDeviceID;
        }

        ///<summary> Method to backup the pos database sensibly
        /// </summary>
        public static MessagesResponseStruct HybridPOSDataBaseBackUp(int pVenueID)
        {
            try
            {
                MessagesResponseStruct Response = new MessagesResponseStruct();

                string Message = "";
                string HardwareStats = "";

                Response.Messages = new List<string>();
                Response.Result = DBBackups.DataBaseBackup(pVenueID, false, out Message, out HardwareStats, Methods.GetCurrentDate(), true);

                Response.Messages.Add(Message);
                Response.Messages.Add(HardwareStats);

                return Response;
            }
            catch (Exception E)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.System, "Error making Hybrid Database Backup: ", E, false);
                throw new Exception("Error making Hybrid Database Backup", E);
            }
        }

        ///<summary> Method to Restore the off site POS Database
        /// </summary>
        public static MessagesResponseStruct RestoreHybridPOSDatabase(string pFile)
        {
            try
            {               
                bool Result = false;

                MessagesResponseStruct Response = new MessagesResponseStruct
                {
                    Messages = new List<string>() { DBBackups.DataBaseRestore(pFile, out Result, false) },
                    Result = Result
                };
               
                return Response;
            }
            catch (Exception E)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.System, "Error restoring Hybrid Database Backup: ", E, false);
                throw new Exception("Error restoring Hybrid Database Backup", E);
            }
        }

        ///<summary> Method to set up the site so that it uses the local hybrid database in a way that will allow the database to be restored from
        /// </summary>
        public static async Task<bool> UpdateStandaloneIsHybrid(int pVenueID)
        {
            bool Updated = false;

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string CommandText = "UPDATE SdVenues SET IsHybridDB=" + DatabaseHandler.SQLBoolean(true) +
                                         " WHERE VenueID=" + pVenueID.ToString();

                    DB.CreateCommand(CommandText);
                    Updated = await DB.ExecuteNonQuery() > 0;

                    if (Updated)
                    {
                        SdlCache.ActiveVenue = null;
                    }
                }
            }
            catch (Exception E)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.System, "Error UpdateStandaloneIsHybrid: ", E, false);
                throw new Exception("Error UpdateStandaloneIsHybrid", E);
            }


            return Updated;
        }
    }
}
