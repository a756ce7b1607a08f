/*
 * Reads and writes the interface-settings row in SdlInterfaces, plus ESD posting data on
 * SdReservations, ESD categories in SxESDCategories and the telephone setup in SdTelSetup, each
 * call taking its own handle from DatabaseHandler.GetDatabaseHandler. Load builds an
 * SdlInterfacesModel from the first row with a positive VenueID. Save, SetDayEndResetBalBusy,
 * UpdateESDRegID and UpdateGOSEmailDocument write to that row and then refresh
 * SdlCache.Interfaces, either by reloading it or by patching one cached field. Several methods
 * read SdlCache.ActiveVenue, so that cache must be filled before they are called. The ESD
 * reservation methods work as a loop: LoadUnpostedESDReservations lists checked-out, departed
 * reservations below the FiscalInvoicePosted stage, and moving a reservation to that stage drops
 * it from the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using AzurePortal;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace BelraBex
{
    /// <summary>
    /// Static data-access class with no state of its own; it shares state only through SdlCache,
    /// whose Interfaces and ActiveVenue members it both reads and replaces.
    /// </summary>
    public class SdlInterfaces
    {
        /// <summary>
        /// Reads one row and maps its columns by ordinal, so the order of the SELECT list and the
        /// index in each assignment below must change together. Index 4 (eGuestSurvActive) is
        /// selected but not read. When no row has a positive VenueID the reader yields nothing, and
        /// a default model is returned rather than null. Any failure is logged against the active
        /// venue and then rethrown wrapped, with the original as the inner exception.
        /// </summary>
        public static async System.Threading.Tasks.Task<SdlInterfacesModel> Load()
        {
            try
            {
                // The model is created before the query so that an empty table still yields a
                // usable default instance.
                SdlInterfacesModel inter = new SdlInterfacesModel();
                // The filter only excludes rows whose VenueID is zero or below. There is no ORDER
                // BY, so if several rows qualify, whichever row the reader returns first is the
                // one mapped.
                string sql = "SELECT VenueID,GuestRevuActive,GuestRevuManual,SurveyEmailAddress,eGuestSurvActive,eGuestSurvUID,eGuestSurvPDW,EstID,RevinateActive,RevinateUsername,RevinatePassword,EverlyticActive,EverlyticAPIKey,EverlyticUserName,CRSSync,CRSTimerSpeed,AutoMoveTempBookings,TorqueActive,MajesticActive,BDCReviewUserID,ESDActive,ESDDeviceID,ESDHostName,ESDPort,ESDPosSerialNumber,ESDPosVendor,ESDStartDate,ESDTerminalID,KeyCardHostName,KeyCardPortNumber,KeyCardUserGroup,KeyCardUserType,KeyCardLicenseCode,KeyCardApplicationName,PreventNonZeroCutCard,AllowDuplicateKeyCards,KeyCardProvider,KeyCardDeviceID,KeyCardTrackOnly,ESDPortName,GOSEmailDocument,GOSHTMLText,GOSHTMLDocID,ActiveCampaignActive,ActiveCampaignAPIKey,ActiveCampaignAccName,ThirdPartyServer,ActivityProvider,ActivityResellerID,ESDCurrency,CRMProvider,CRMAccessID,CRMAccessKey,CRMStreamName,CRMRegion,GRVImportProvider,AccommodationToken,AccommodationID,CardDeviceProvider,WCHITUsername,WCHITKey,TJStoreID,TJIPDNS,TJPort,AllowSMSWebService,AllowWhatsAppWebService,GOSMsgCellNo,GOSWhatsAppCellNo,TIN,ESDInitializationText,DojoResellerID,DojoAPIKey,ESDSyncType,ESDRegID,PFBrandID,PFStoreID,DayEndResetBalBusy,ESDPassword,ESDLicence,TAC,AuthToken,ESDGlobalConfigVersion,ESDTaxPayerConfigVersion,ESDTerminalConfigVersion,WhatsAppLogo,WhatsAppTemplate,WhatsAppCustomText,ESDInitialised FROM SdlInterfaces WITH (NOLOCK) WHERE VenueID > 0";
                // The handle is disposed by the using block, and the reader is nested inside it so
                // the reader closes before the handle does.
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // An if rather than a while means only the first row is mapped and any
                        // later rows are never read.
                        if (await SQLdta.ReadAsync())
                        {
                            inter.VenueID = await DB.SQLGetId(SQLdta, 0);
                            inter.GuestRevuActive = await DB.SQLGetBoolean(SQLdta, 1);
                            inter.GuestRevuManual = await DB.SQLGetBoolean(SQLdta, 2);
                            inter.SurveyEmailAddress = await DB.SQLGetString(SQLdta, 3);
                            // The e-guest survey flag is forced off here whatever the column
                            // holds, and Save always writes false for it, so a model from Load
                            // never carries true for this flag.
                            inter.EGuestSurvActive = false;
                            inter.EGuestSurvUID = await DB.SQLGetId(SQLdta, 5);
                            inter.EGuestSurvPDW = await DB.SQLGetString(SQLdta, 6);
                            inter.EstID = await DB.SQLGetId(SQLdta, 7);
                            inter.RevinateActive = await DB.SQLGetBoolean(SQLdta, 8);
                            inter.RevinateUsername = await DB.SQLGetString(SQLdta, 9);
                            inter.RevinatePassword = await DB.SQLGetString(SQLdta, 10);
                            inter.EverlyticActive = await DB.SQLGetBoolean(SQLdta, 11);
                            inter.EverlyticAPIKey = await DB.SQLGetString(SQLdta, 12);
                            inter.EverlyticUserName = await DB.SQLGetString(SQLdta, 13);
                            inter.CRSSync = await DB.SQLGetBoolean(SQLdta, 14);
                            // CRSAddress is not read from the table but is taken from the endpoint
                            // configuration on every load. Save does not write it either, so
                            // setting it on the model has no lasting effect.
                            inter.CRSAddress = LordaliaEndpointConfig.PMS2WEBAPI;
                            inter.CRSTimerSpeed = await DB.SQLGetId(SQLdta, 15);
                            inter.AutoMoveTempBookings = await DB.SQLGetBoolean(SQLdta, 16);
                            inter.TorqueActive = await DB.SQLGetBoolean(SQLdta, 17);
                            inter.MajesticActive = await DB.SQLGetBoolean(SQLdta, 18);
                            inter.BDCReviewUserID = await DB.SQLGetId(SQLdta, 19);
                            inter.ESDActive = await DB.SQLGetBoolean(SQLdta, 20);
                            inter.ESDDeviceID = await DB.SQLGetId(SQLdta, 21);
                            inter.ESDHostName = await DB.SQLGetString(SQLdta, 22);
                            inter.ESDPort = await DB.SQLGetId(SQLdta, 23);
                            inter.ESDPosSerialNumber = await DB.SQLGetString(SQLdta, 24);
                            inter.ESDPosVendor = await DB.SQLGetString(SQLdta, 25);
                            // Whatever time part the column holds is kept here; Save stores only
                            // the date part, so after a round trip through Save the value has a
                            // midnight time.
                            inter.ESDStartDate = await DB.SQLGetDateTime(SQLdta, 26);
                            inter.ESDTerminalID = await DB.SQLGetString(SQLdta, 27);
                            inter.KeyCardHostName = await DB.SQLGetString(SQLdta, 28);
                            // Column 29 is read directly with a null check instead of through
                            // SQLGetId, so a NULL port becomes 0 and any stored integer is
                            // returned as stored.
                            inter.KeyCardPortNumber = await SQLdta.IsDBNullAsync(29) == true ? 0: SQLdta.GetInt32(29);
                            inter.KeyCardUserGroup = await DB.SQLGetString(SQLdta, 30);
                            inter.KeyCardUserType = await DB.SQLGetString(SQLdta, 31);
                            inter.KeyCardLicenseCode = await DB.SQLGetString(SQLdta, 32);
                            inter.KeyCardApplicationName = await DB.SQLGetString(SQLdta, 33);
                            inter.PreventNonZeroCutCard = await DB.SQLGetBoolean(SQLdta, 34);
                            inter.AllowDuplicateKeyCards = await DB.SQLGetBoolean(SQLdta, 35);
                            inter.KeyCardProvider = await DB.SQLGetId(SQLdta, 36);
                            inter.KeyCardDeviceID = await DB.SQLGetString(SQLdta, 37);
                            inter.KeyCardTrackOnly = await DB.SQLGetBoolean(SQLdta, 38);
                            inter.ESDPortName = await DB.SQLGetString(SQLdta, 39);
                            inter.GOSEmailDocument = await DB.SQLGetBoolean(SQLdta, 40);
                            inter.GOSHTMLText = await DB.SQLGetString(SQLdta, 41);
                            // The GOSHTMLDocID column is exposed as GOSDocID on the model, the
                            // same name updateGOSModel uses.
                            inter.GOSDocID = await DB.SQLGetId(SQLdta, 42);
                            inter.ActiveCampaignActive = await DB.SQLGetBoolean(SQLdta, 43);
                            inter.ActiveCampaignAPIKey = await DB.SQLGetString(SQLdta, 44);
                            inter.ActiveCampaignAccName = await DB.SQLGetString(SQLdta, 45);
                            inter.ThirdPartyServer = await DB.SQLGetString(SQLdta, 46);
                            inter.ActivityProvider = await DB.SQLGetId(SQLdta, 47);
                            inter.ActivityResellerID = await DB.SQLGetString(SQLdta, 48);
                            inter.ESDCurrency = await DB.SQLGetString(SQLdta, 49);
                            inter.CRMProvider = await DB.SQLGetId(SQLdta, 50);
                            inter.CRMAccessID = await DB.SQLGetString(SQLdta, 51);
                            inter.CRMAccessKey = await DB.SQLGetString(SQLdta, 52);
                            inter.CRMStreamName = await DB.SQLGetString(SQLdta, 53);
                            inter.CRMRegion = await DB.SQLGetId(SQLdta, 54);
                            inter.GRVImportProvider = await DB.SQLGetId(SQLdta, 55);
                            inter.AccommodationToken = await DB.SQLGetString(SQLdta, 56);
                            inter.AccommodationID = await DB.SQLGetString(SQLdta, 57);
                            inter.CardDeviceProvider = await DB.SQLGetId(SQLdta, 58);
                            inter.WCHITUsername = await DB.SQLGetString(SQLdta, 59);
                            inter.WCHITKey = await DB.SQLGetString(SQLdta, 60);
                            inter.TJStoreID = await DB.SQLGetString(SQLdta, 61);
                            inter.TJIPDNS = await DB.SQLGetString(SQLdta, 62);
                            inter.TJPort = await DB.SQLGetString(SQLdta, 63);
                            inter.AllowSMSWebService = await DB.SQLGetBoolean(SQLdta, 64);
                            inter.AllowWhatsAppWebService = await DB.SQLGetBoolean(SQLdta, 65);
                            inter.GOSMsgCellNo = await DB.SQLGetString(SQLdta, 66);
                            inter.GOSWhatsAppCellNo = await DB.SQLGetString(SQLdta, 67);
                            // TIN and the initialization text are checked for NULL explicitly, so
                            // a NULL column yields an empty string whatever SQLGetString would
                            // return for it.
                            inter.TIN = await SQLdta.IsDBNullAsync(68) == true ? "" : await DB.SQLGetString(SQLdta, 68);
                            inter.ESDInitializationText = await SQLdta.IsDBNullAsync(69) == true ? "" : await DB.SQLGetString(SQLdta, 69);
                            inter.DojoResellerID = await DB.SQLGetString(SQLdta, 70);
                            inter.DojoAPIKey = await DB.SQLGetString(SQLdta, 71);
                            inter.ESDSyncType = await DB.SQLGetId(SQLdta, 72);
                            inter.ESDRegID = await DB.SQLGetString(SQLdta, 73);
                            inter.PFBrandID = await DB.SQLGetString(SQLdta, 74);
                            inter.PFStoreID = await DB.SQLGetString(SQLdta, 75);
                            inter.DayEndResetBalBusy = await DB.SQLGetBoolean(SQLdta, 76);
                            inter.ESDPassword = await DB.SQLGetString(SQLdta, 77);
                            inter.ESDLicence = await DB.SQLGetString(SQLdta, 78);
                            inter.TAC = await DB.SQLGetString(SQLdta, 79);
                            inter.AuthToken = await DB.SQLGetString(SQLdta, 80);
                            inter.ESDGlobalConfigVersion = await DB.SQLGetId(SQLdta, 81);
                            inter.ESDTaxPayerConfigVersion = await DB.SQLGetId(SQLdta, 82);
                            inter.ESDTerminalConfigVersion = await DB.SQLGetId(SQLdta, 83);
                            inter.WhatsAppLogo = await DB.SQLGetString(SQLdta, 84);
                            inter.WhatsAppTemplate = await DB.SQLGetString(SQLdta, 85);
                            inter.WhatsAppCustomText = await DB.SQLGetString(SQLdta, 86);
                            // ESDInitialised is the last column, at ordinal 87, so a column
                            // appended to the SELECT list would be read at 88.
                            inter.ESDInitialised = await DB.SQLGetBoolean(SQLdta, 87);
                        }
                    }
                }
                // The stored CRSSync value is passed by reference to CheckCRSActiveFile, which can
                // replace it. The model, and so SdlCache.Interfaces, therefore carries the checked
                // value, which need not match the column. Save compares against this checked value
                // when it decides whether to log a CRS change.
                bool crsActive = inter.CRSSync;
                SdlCache.CheckCRSActiveFile(ref crsActive);
                inter.CRSSync = crsActive;
                return inter;
            }
            catch (Exception ex)
            {
                // The exception is logged before it is wrapped, so callers get the generic message
                // while the log keeps the original exception.
                CustomLogger.CreateLog(venueId: SdlCache.ActiveVenue.VenueID, pType: LordaliaLogType.Error, popupMessage: "", pExceptionObject: ex, false, LordaliaLogCategory.Default);
                throw new Exception("Could not read interface details...", ex);
            }
        }

        /// <summary>
        /// Private lower-case wrapper that forwards to Save with the same arguments.
        /// SaveCRSVenueSettings goes through it, so the CRS path gets exactly Save's behaviour,
        /// including the activity entry when CRSSync changes.
        /// </summary>
        private static async System.Threading.Tasks.Task<SdlInterfacesModel> save(SdlInterfacesModel pModel, int pActiveUserID,bool pDoNotAddLog=false)
        {
            return await Save(pModel, pActiveUserID, pDoNotAddLog);
        }
        /// <summary>
        /// Writes only the DayEndResetBalBusy column for the active venue and, on success, patches
        /// the cached flag in place instead of reloading the whole row. When no row is affected an
        /// exception is thrown, so a completed call always returns true and false is never
        /// returned.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> SetDayEndResetBalBusy(bool pValue, int pActiveUserID)
        {
            try
            {
                string sql = "UPDATE SdlInterfaces SET DayEndResetBalBusy=@DayEndResetBalBusy WHERE VenueID=@VenueID";
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@DayEndResetBalBusy", DbType.Boolean, pValue);
                    // The venue comes from SdlCache.ActiveVenue, not from the cached interface
                    // model.
                    DB.AddParameter("@VenueID", DbType.Int32, DBUtils.SQLSetIdParm(SdlCache.ActiveVenue.VenueID));
                    // Zero affected rows means no interface row matched the active venue. The
                    // throw happens inside the try, so it is caught below and wrapped a second
                    // time with the same message.
                    if (await DB.ExecuteNonQuery() <= 0)
                    {
                        throw new Exception("Could not update API interface details DayEndResetBalBusy field");
                    }
                    else
                    {
                        // SdlCache.Interfaces must already be loaded here. Only this one field
                        // changes, so every other cached field keeps whatever Load last read.
                        SdlCache.Interfaces.DayEndResetBalBusy = pValue;
                    }
                }
            }
            catch (Exception ex)
            {
                
                throw new Exception("Could not update API interface details DayEndResetBalBusy field",ex);
            }
            return true;
        }
        /// <summary>
        /// Inserts the interface row if none exists and otherwise updates it by VenueID, then
        /// writes AllowSMSWebService to SdVenues and refreshes both caches. Saved ends true only
        /// when the interface write and the SdVenues write both affect at least one row, so a
        /// missing venue row leaves Saved false even though the interface row was written. ESDRegID
        /// and the three GOS columns appear in neither statement; only UpdateESDRegID and
        /// UpdateGOSEmailDocument change them.
        /// </summary>
        public static async System.Threading.Tasks.Task<SdlInterfacesModel> Save(SdlInterfacesModel pInterfaceSettings, int pActiveUserID,bool pDoNotAddLog=false)
        {
            // Saved is cleared before anything else, so if any step below throws, whether inside
            // the try or not, the caller's model is left with Saved false.
            pInterfaceSettings.Saved = false;
            bool doInsert = false;
            string sql = "";
            SdlInterfacesModel oldSettings = null;
            // The existing settings are loaded only on the update path. For an insert oldSettings
            // stays null, and the CRS activity entry below is skipped on a first save.
            if (!await DBUtils.Exists("SdlInterfaces", "")) doInsert = true;
            else oldSettings = await Load();

            if (doInsert)
            {
                // On insert the row is always tied to the active venue, overwriting any VenueID
                // the caller set. On update the caller's VenueID selects the row in the WHERE
                // clause, so it must match an existing row or nothing is written.
                pInterfaceSettings.VenueID = SdlCache.ActiveVenue.VenueID;
                sql = "INSERT INTO SdlInterfaces (GuestRevuActive, GuestRevuManual, SurveyEmailAddress, eGuestSurvActive, eGuestSurvUID, eGuestSurvPDW, EstID, RevinateActive, RevinateUsername, RevinatePassword, EverlyticActive, EverlyticAPIKey, EverlyticUserName, CRSSync, CRSTimerSpeed, AutoMoveTempBookings, TorqueActive, MajesticActive, BDCReviewUserID, ESDActive, ESDDeviceID, ESDHostName, ESDPort, ESDPosSerialNumber, ESDPosVendor, ESDStartDate, ESDTerminalID, KeyCardHostName, KeyCardPortNumber, KeyCardUserGroup, KeyCardUserType, KeyCardLicenseCode, KeyCardApplicationName, PreventNonZeroCutCard, AllowDuplicateKeyCards, KeyCardProvider, KeyCardDeviceID, KeyCardTrackOnly, ESDPortName, ActiveCampaignActive, ActiveCampaignAPIKey, ActiveCampaignAccName, ThirdPartyServer, ActivityProvider, ActivityResellerID, ESDCurrency, CRMProvider, CRMAccessID, CRMAccessKey, CRMStreamName, CRMRegion, GRVImportProvider, AccommodationToken, AccommodationID, CardDeviceProvider, WCHITUsername, WCHITKey, TJStoreID, TJIPDNS, TJPort, AllowSMSWebService, AllowWhatsAppWebService, GOSMsgCellNo, GOSWhatsAppCellNo, TIN, VenueID,DojoResellerID,DojoAPIKey,PFBrandID,PFStoreID,DayEndResetBalBusy,ESDPassword,ESDLicence,TAC,AuthToken,ESDGlobalConfigVersion,ESDTaxPayerConfigVersion,ESDTerminalConfigVersion,WhatsAppLogo,WhatsAppTemplate,WhatsAppCustomText,ESDInitialised) VALUES (@GuestRevuActive, @GuestRevuManual, @SurveyEmailAddress, @eGuestSurvActive, @eGuestSurvUID, @eGuestSurvPDW, @EstID, @RevinateActive, @RevinateUsername, @RevinatePassword, @EverlyticActive, @EverlyticAPIKey, @EverlyticUserName, @CRSSync, @CRSTimerSpeed, @AutoMoveTempBookings, @TorqueActive, @MajesticActive, @BDCReviewUserID, @ESDActive, @ESDDeviceID, @ESDHostName, @ESDPort, @ESDPosSerialNumber, @ESDPosVendor, @ESDStartDate, @ESDTerminalID, @KeyCardHostName, @KeyCardPortNumber, @KeyCardUserGroup, @KeyCardUserType, @KeyCardLicenseCode, @KeyCardApplicationName, @PreventNonZeroCutCard, @AllowDuplicateKeyCards, @KeyCardProvider, @KeyCardDeviceID, @KeyCardTrackOnly, @ESDPortName, @ActiveCampaignActive, @ActiveCampaignAPIKey, @ActiveCampaignAccName, @ThirdPartyServer, @ActivityProvider, @ActivityResellerID, @ESDCurrency, @CRMProvider, @CRMAccessID, @CRMAccessKey, @CRMStreamName, @CRMRegion, @GRVImportProvider, @AccommodationToken, @AccommodationID, @CardDeviceProvider, @WCHITUsername, @WCHITKey, @TJStoreID, @TJIPDNS, @TJPort, @AllowSMSWebService, @AllowWhatsAppWebService, @GOSMsgCellNo, @GOSWhatsAppCellNo, @TIN, @VenueID,@DojoResellerID,@DojoAPIKey,@PFBrandID,@PFStoreID,@DayEndResetBalBusy,@ESDPassword,@ESDLicence,@TAC,@AuthToken,@ESDGlobalConfigVersion,@ESDTaxPayerConfigVersion,@ESDTerminalConfigVersion,@WhatsAppLogo,@WhatsAppTemplate,@WhatsAppCustomText,@ESDInitialised)";
            }
            else
            {
                // The UPDATE also sets ESDInitializationText and ESDSyncType, which the INSERT
                // column list leaves out, so a first save does not write those two columns.
                sql = "UPDATE SdlInterfaces SET  GuestRevuActive=@GuestRevuActive,GuestRevuManual=@GuestRevuManual,SurveyEmailAddress=@SurveyEmailAddress,eGuestSurvActive=@eGuestSurvActive,eGuestSurvUID=@eGuestSurvUID,eGuestSurvPDW=@eGuestSurvPDW,EstID=@EstID,RevinateActive=@RevinateActive,RevinateUsername=@RevinateUsername,RevinatePassword=@RevinatePassword,EverlyticActive=@EverlyticActive,EverlyticAPIKey=@EverlyticAPIKey,EverlyticUserName=@EverlyticUserName,CRSSync=@CRSSync,CRSTimerSpeed=@CRSTimerSpeed,AutoMoveTempBookings=@AutoMoveTempBookings,TorqueActive=@TorqueActive,MajesticActive=@MajesticActive,BDCReviewUserID=@BDCReviewUserID,ESDActive=@ESDActive,ESDDeviceID=@ESDDeviceID,ESDHostName=@ESDHostName,ESDPort=@ESDPort,ESDPosSerialNumber=@ESDPosSerialNumber,ESDPosVendor=@ESDPosVendor,ESDStartDate=@ESDStartDate,ESDTerminalID=@ESDTerminalID,KeyCardHostName=@KeyCardHostName,KeyCardPortNumber=@KeyCardPortNumber,KeyCardUserGroup=@KeyCardUserGroup,KeyCardUserType=@KeyCardUserType,KeyCardLicenseCode=@KeyCardLicenseCode,KeyCardApplicationName=@KeyCardApplicationName,PreventNonZeroCutCard=@PreventNonZeroCutCard,AllowDuplicateKeyCards=@AllowDuplicateKeyCards,KeyCardProvider=@KeyCardProvider,KeyCardDeviceID=@KeyCardDeviceID,KeyCardTrackOnly=@KeyCardTrackOnly,ESDPortName=@ESDPortName,ActiveCampaignActive=@ActiveCampaignActive,ActiveCampaignAPIKey=@ActiveCampaignAPIKey,ActiveCampaignAccName=@ActiveCampaignAccName,ThirdPartyServer=@ThirdPartyServer,ActivityProvider=@ActivityProvider,ActivityResellerID=@ActivityResellerID,ESDCurrency=@ESDCurrency,CRMProvider=@CRMProvider,CRMAccessID=@CRMAccessID,CRMAccessKey=@CRMAccessKey,CRMStreamName=@CRMStreamName,CRMRegion=@CRMRegion,GRVImportProvider=@GRVImportProvider,AccommodationToken=@AccommodationToken,AccommodationID=@AccommodationID,CardDeviceProvider=@CardDeviceProvider,WCHITUsername=@WCHITUsername,WCHITKey=@WCHITKey,TJStoreID=@TJStoreID,TJIPDNS=@TJIPDNS,TJPort=@TJPort,AllowSMSWebService=@AllowSMSWebService,AllowWhatsAppWebService=@AllowWhatsAppWebService,GOSMsgCellNo=@GOSMsgCellNo,GOSWhatsAppCellNo=@GOSWhatsAppCellNo,TIN=@TIN,ESDInitializationText=@ESDInitializationText,DojoResellerID=@DojoResellerID,DojoAPIKey=@DojoAPIKey,ESDSyncType=@ESDSyncType,PFBrandID=@PFBrandID,PFStoreID=@PFStoreID,DayEndResetBalBusy=@DayEndResetBalBusy,ESDPassword=@ESDPassword,ESDLicence=@ESDLicence,TAC=@TAC,AuthToken=@AuthToken,ESDGlobalConfigVersion=@ESDGlobalConfigVersion,ESDTaxPayerConfigVersion=@ESDTaxPayerConfigVersion,ESDTerminalConfigVersion=@ESDTerminalConfigVersion,WhatsAppLogo=@WhatsAppLogo,WhatsAppTemplate=@WhatsAppTemplate,WhatsAppCustomText=@WhatsAppCustomText,ESDInitialised=@ESDInitialised WHERE VenueID=@VenueID";
            }
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    // All parameters go onto this one command. Most strings pass through
                    // SQLStringPar and most ids through SQLSetIdParm, while CRSTimerSpeed,
                    // CardDeviceProvider and the fields from ESDPassword to WhatsAppCustomText are
                    // passed as given.
                    DB.CreateCommand(sql);
                    DB.AddParameter("@GuestRevuActive", DbType.Boolean, pInterfaceSettings.GuestRevuActive);
                    DB.AddParameter("@GuestRevuManual", DbType.Boolean, pInterfaceSettings.GuestRevuManual);
                    DB.AddParameter("@SurveyEmailAddress", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.SurveyEmailAddress, true));
                    // Written as a constant false, in line with Load, which never reports this
                    // flag as set.
                    DB.AddParameter("@eGuestSurvActive", DbType.Boolean, false);
                    DB.AddParameter("@eGuestSurvUID", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.EGuestSurvUID));
                    DB.AddParameter("@eGuestSurvPDW", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.EGuestSurvPDW, true));
                    DB.AddParameter("@EstID", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.EstID));
                    DB.AddParameter("@RevinateActive", DbType.Boolean, pInterfaceSettings.RevinateActive);
                    DB.AddParameter("@RevinateUsername", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.RevinateUsername, true));
                    DB.AddParameter("@RevinatePassword", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.RevinatePassword, true));
                    DB.AddParameter("@EverlyticActive", DbType.Boolean, pInterfaceSettings.EverlyticActive);
                    DB.AddParameter("@EverlyticAPIKey", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.EverlyticAPIKey, true));
                    DB.AddParameter("@EverlyticUserName", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.EverlyticUserName, true));
                    DB.AddParameter("@CRSSync", DbType.Boolean, pInterfaceSettings.CRSSync);
                    DB.AddParameter("@CRSTimerSpeed", DbType.Int32, pInterfaceSettings.CRSTimerSpeed);
                    DB.AddParameter("@AutoMoveTempBookings", DbType.Boolean, pInterfaceSettings.AutoMoveTempBookings);
                    DB.AddParameter("@TorqueActive", DbType.Boolean, pInterfaceSettings.TorqueActive);
                    DB.AddParameter("@MajesticActive", DbType.Boolean, pInterfaceSettings.MajesticActive);
                    DB.AddParameter("@BDCReviewUserID", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.BDCReviewUserID));
                    DB.AddParameter("@ESDActive", DbType.Boolean, pInterfaceSettings.ESDActive);
                    DB.AddParameter("@ESDDeviceID", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.ESDDeviceID));
                    DB.AddParameter("@ESDHostName", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ESDHostName, true));
                    // A port of 0 is swapped for -1 before SQLSetIdParm, so 0 and -1 reach the
                    // helper the same way. A port such as 8080 passes through unchanged.
                    DB.AddParameter("@ESDPort", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.ESDPort == 0 ? -1 : pInterfaceSettings.ESDPort));
                    DB.AddParameter("@ESDPosSerialNumber", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ESDPosSerialNumber, true));
                    DB.AddParameter("@ESDPosVendor", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ESDPosVendor, true));
                    // Only the date part is stored: a start at 14:30 on a given day is written as
                    // midnight of that day.
                    DB.AddParameter("@ESDStartDate", DbType.DateTime, pInterfaceSettings.ESDStartDate.Date);
                    DB.AddParameter("@ESDTerminalID", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ESDTerminalID, true));
                    DB.AddParameter("@KeyCardHostName", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.KeyCardHostName, true));
                    DB.AddParameter("@KeyCardPortNumber", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.KeyCardPortNumber));
                    DB.AddParameter("@KeyCardUserGroup", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.KeyCardUserGroup, true));
                    DB.AddParameter("@KeyCardUserType", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.KeyCardUserType, true));
                    DB.AddParameter("@KeyCardLicenseCode", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.KeyCardLicenseCode, true));
                    DB.AddParameter("@KeyCardApplicationName", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.KeyCardApplicationName, true));
                    DB.AddParameter("@PreventNonZeroCutCard", DbType.Boolean, pInterfaceSettings.PreventNonZeroCutCard);
                    DB.AddParameter("@AllowDuplicateKeyCards", DbType.Boolean, pInterfaceSettings.AllowDuplicateKeyCards);
                    DB.AddParameter("@KeyCardProvider", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.KeyCardProvider));
                    DB.AddParameter("@KeyCardDeviceID", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.KeyCardDeviceID, true));
                    DB.AddParameter("@KeyCardTrackOnly", DbType.Boolean, pInterfaceSettings.KeyCardTrackOnly);
                    DB.AddParameter("@ESDPortName", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ESDPortName, true));
                    DB.AddParameter("@ActiveCampaignActive", DbType.Boolean, pInterfaceSettings.ActiveCampaignActive);
                    DB.AddParameter("@ActiveCampaignAPIKey", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ActiveCampaignAPIKey, true));
                    DB.AddParameter("@ActiveCampaignAccName", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ActiveCampaignAccName, true));
                    DB.AddParameter("@ThirdPartyServer", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ThirdPartyServer, true));
                    DB.AddParameter("@ActivityProvider", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.ActivityProvider));
                    DB.AddParameter("@ActivityResellerID", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ActivityResellerID, true));
                    DB.AddParameter("@ESDCurrency", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ESDCurrency, true));
                    DB.AddParameter("@CRMProvider", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.CRMProvider));
                    DB.AddParameter("@CRMAccessID", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.CRMAccessID, true));
                    DB.AddParameter("@CRMAccessKey", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.CRMAccessKey, true));
                    DB.AddParameter("@CRMStreamName", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.CRMStreamName, true));
                    DB.AddParameter("@CRMRegion", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.CRMRegion));
                    DB.AddParameter("@GRVImportProvider", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.GRVImportProvider));
                    DB.AddParameter("@AccommodationID", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.AccommodationID, true));
                    DB.AddParameter("@AccommodationToken", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.AccommodationToken, true));
                    DB.AddParameter("@CardDeviceProvider", DbType.Int32, pInterfaceSettings.CardDeviceProvider);
                    DB.AddParameter("@WCHITUsername", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.WCHITUsername, true));
                    DB.AddParameter("@WCHITKey", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.WCHITKey, true));
                    DB.AddParameter("@TJStoreID", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.TJStoreID, true));
                    DB.AddParameter("@TJIPDNS", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.TJIPDNS, true));
                    DB.AddParameter("@TJPort", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.TJPort, true));
                    DB.AddParameter("@AllowSMSWebService", DbType.Boolean, pInterfaceSettings.AllowSMSWebService);
                    DB.AddParameter("@AllowWhatsAppWebService", DbType.Boolean, pInterfaceSettings.AllowWhatsAppWebService);
                    DB.AddParameter("@GOSMsgCellNo", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.GOSMsgCellNo, true));
                    DB.AddParameter("@GOSWhatsAppCellNo", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.GOSWhatsAppCellNo, true));
                    DB.AddParameter("@TIN", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.TIN, true));
                    DB.AddParameter("@ESDInitializationText", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.ESDInitializationText, true));
                    DB.AddParameter("@DojoResellerID", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.DojoResellerID, true));
                    DB.AddParameter("@DojoAPIKey", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.DojoAPIKey, true));
                    DB.AddParameter("@ESDSyncType", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.ESDSyncType));
                    DB.AddParameter("@PFBrandID", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.PFBrandID, true));
                    DB.AddParameter("@PFStoreID", DbType.String, DBUtils.SQLStringPar(pInterfaceSettings.PFStoreID, true));
                    DB.AddParameter("@DayEndResetBalBusy", DbType.Boolean, pInterfaceSettings.DayEndResetBalBusy);
                    DB.AddParameter("@ESDPassword", DbType.String, pInterfaceSettings.ESDPassword);
                    DB.AddParameter("@ESDLicence", DbType.String, pInterfaceSettings.ESDLicence);
                    DB.AddParameter("@TAC", DbType.String, pInterfaceSettings.TAC);
                    DB.AddParameter("@AuthToken", DbType.String, pInterfaceSettings.AuthToken);
                    DB.AddParameter("@ESDGlobalConfigVersion", DbType.String, pInterfaceSettings.ESDGlobalConfigVersion);
                    DB.AddParameter("@ESDTaxPayerConfigVersion", DbType.String, pInterfaceSettings.ESDTaxPayerConfigVersion);
                    DB.AddParameter("@ESDTerminalConfigVersion", DbType.String, pInterfaceSettings.ESDTerminalConfigVersion);
                    DB.AddParameter("@WhatsAppLogo", DbType.String, pInterfaceSettings.WhatsAppLogo);
                    DB.AddParameter("@WhatsAppTemplate", DbType.String, pInterfaceSettings.WhatsAppTemplate);
                    DB.AddParameter("@WhatsAppCustomText", DbType.String, pInterfaceSettings.WhatsAppCustomText);
                    DB.AddParameter("@ESDInitialised", DbType.Boolean, pInterfaceSettings.ESDInitialised);                    
                    // VenueID is bound last. On insert it fills the VenueID column, and on update
                    // it is the key in the WHERE clause.
                    DB.AddParameter("@VenueID", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.VenueID));
                    // Saved first reflects the interface write. When that write succeeded, the
                    // SdVenues result below overwrites it.
                    pInterfaceSettings.Saved = await DB.ExecuteNonQuery() > 0;
                    if (pInterfaceSettings.Saved)
                    {
                        // An activity entry is written only when the row existed before, CRSSync
                        // differs from the value Load returned, and the caller did not set
                        // pDoNotAddLog. The open DB handle is handed to AddActivity.
                        if (oldSettings != null && oldSettings.CRSSync != pInterfaceSettings.CRSSync && !pDoNotAddLog)
                        {
                            if (pInterfaceSettings.CRSSync)
                            {
                                await SdlActivityLog.AddActivity(SdlUser.UserDisplayName(pActiveUserID) + " selected the Central Reservations Active setting on the Interface settings", ActivityCategory.Booking, -1, pActiveUserID, DB);
                            }
                            else
                            {
                                await SdlActivityLog.AddActivity(SdlUser.UserDisplayName(pActiveUserID) + " deselected the Central Reservations Active setting on the interface settings", ActivityCategory.Booking, -1, pActiveUserID, DB);
                            }
                        }
                        // AllowSMSWebService is also copied onto the venue record, reusing the
                        // same handle with a new command. This runs only after a successful
                        // interface write.
                        sql = "UPDATE SdVenues SET AllowSMSWebService=@AllowSMSWebService WHERE VenueID=@VenueID";
                        DB.CreateCommand(sql);
                        DB.AddParameter("@AllowSMSWebService", DbType.Boolean, pInterfaceSettings.AllowSMSWebService);
                        DB.AddParameter("@VenueID", DbType.Int32, DBUtils.SQLSetIdParm(pInterfaceSettings.VenueID));
                        // If this affects no SdVenues row for the VenueID, Saved goes back to
                        // false, which also skips the venue reload below.
                        pInterfaceSettings.Saved = await DB.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // The throw skips the cache reloads after the try, so a failed save leaves both
                // caches as they were. The wrapped message includes the VenueID that was being
                // saved.
                pInterfaceSettings.Saved = false;
                throw new Exception("Could not Update InterfaceSettings " + pInterfaceSettings.VenueID, ex);
            }
            // The interface cache is reloaded even when Saved is false without an exception, so it
            // reflects the table after every call that returns.
            SdlCache.Interfaces = await Load();
            if (pInterfaceSettings.Saved)
            {
                // ActiveVenue is replaced by a fresh load for the same id so that it picks up the
                // AllowSMSWebService value just written.
                SdlCache.ActiveVenue = await SdlVenueInfo.Load(SdlCache.ActiveVenue.VenueID);
            }
            return pInterfaceSettings;
        }

        /// <summary>
        /// Goes through the private save wrapper with pDoNotAddLog left false, so CRS changes are
        /// always logged on this path. Whatever Save throws is replaced by a CRS-specific message
        /// that keeps the original as the inner exception. The returned model is the instance Save
        /// updated, with Saved set.
        /// </summary>
        public static async System.Threading.Tasks.Task<SdlInterfacesModel> SaveCRSVenueSettings(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            try
            {
                pInterfaceSettings = await save(pInterfaceSettings, pActiveUserID);
            }
            catch (Exception ex)
            {

                throw new Exception("Could not save CRS Settings",ex);
            }

            return pInterfaceSettings;
        }
        /// <summary>
        /// Writes only ESDRegID for the active venue and patches the cached value on success;
        /// within this class, this is the only code that writes that column. There is no try here,
        /// so database errors reach the caller unwrapped and unlogged. False means no row matched
        /// the active venue.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> UpdateESDRegID(string pESDRegID)
        {
            string sql = "UPDATE SdlInterfaces SET ESDRegID = @ESDRegID WHERE VenueID = @VenueID";
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@ESDRegID", DbType.String, pESDRegID);
                DB.AddParameter("@VenueID", DbType.Int32, DBUtils.SQLSetIdParm(SdlCache.ActiveVenue.VenueID));
                if (await DB.ExecuteNonQuery() > 0)
                {
                    SdlCache.Interfaces.ESDRegID = pESDRegID;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Value type carrying the three GOS columns in and out of UpdateGOSEmailDocument and
        /// loadGOSSettings; GOSDocID maps to the GOSHTMLDocID column. A default instance has a null
        /// GOSHTMLText, a zero id and false.
        /// </summary>
        public struct updateGOSModel
        {
            public string GOSHTMLText { get; set; }
            public int GOSDocID { get; set; }
            public bool GOSEmailDocument { get; set; }
        }
        /// <summary>
        /// Writes the three GOS columns for the active venue and then reloads SdlCache.Interfaces
        /// from the table. The HTML text is placed into the SQL text by Tables.SQLString, given the
        /// table and column names, while the flag and the document id are bound as parameters.
        /// Returns false when no row matched. On an exception the error is logged and rethrown
        /// wrapped, and the cache reload is skipped.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> UpdateGOSEmailDocument(updateGOSModel pGOSSetup, int pActiveUserID)
        {
            bool saved = false;
            try
            {
                // The active venue id is written into the statement text, so this method only ever
                // targets the active venue's row.
                string sql = "UPDATE SdlInterfaces " +
                    "SET " +
                    "GOSEmailDocument=@GOSEmailDocument," +
                    "GOSHTMLText="+ await Tables.SQLString("SdlInterfaces", "GOSHTMLText", pGOSSetup.GOSHTMLText, false) + ","+
                    "GOSHTMLDocID=@GOSHTMLDocID " +"" +
                    "WHERE VenueID=" + SdlCache.ActiveVenue.VenueID;
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                  
                    DB.AddParameter("@GOSEmailDocument", DbType.Boolean, pGOSSetup.GOSEmailDocument);
                    DB.AddParameter("@GOSHTMLDocID", DbType.Int32, pGOSSetup.GOSDocID);
                    // Any positive row count counts as saved.
                    saved = await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(venueId: SdlCache.ActiveVenue.VenueID, pType: LordaliaLogType.Error, popupMessage: "", pExceptionObject: ex, false, LordaliaLogCategory.Default);
                throw new Exception("Could not update the G.O.S setting", ex);
            }
            // Reaching this line only requires that no exception was thrown, so the reload also
            // runs when saved is false.
            SdlCache.Interfaces = await Load();
            return saved;

        }

        /// <summary>
        /// Reads the three GOS columns for the active venue into a fresh struct. If no row exists,
        /// the default struct is returned. Failures are logged and rethrown wrapped, so a partly
        /// filled struct never reaches the caller.
        /// </summary>
        public static async System.Threading.Tasks.Task<updateGOSModel> loadGOSSettings()
        {
            updateGOSModel settings = new updateGOSModel();
            try
            {
                // As in the update above, the active venue id is part of the SQL text.
                string sql = "SELECT  GOSEmailDocument,GOSHTMLText,GOSHTMLDocID FROM SdlInterfaces WITH (NOLOCK) WHERE VenueID=" + SdlCache.ActiveVenue.VenueID;
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            bool GOSEmailDocument = await DB.SQLGetBoolean(SQLdta, 0);
                            settings.GOSEmailDocument = GOSEmailDocument;
                            string GOSHTMLText = await DB.SQLGetString(SQLdta, 1);
                            settings.GOSHTMLText = GOSHTMLText;
                            int GOSHTMLDocID= await DB.SQLGetId(SQLdta, 2);
                            settings.GOSDocID = GOSHTMLDocID;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(venueId: SdlCache.ActiveVenue.VenueID, pType: LordaliaLogType.Error, popupMessage: "", pExceptionObject: ex, false, LordaliaLogCategory.Default);
                throw new Exception("Could not load the G.O.S setting", ex);
            }
            return settings;

        }




        /// <summary>
        /// Builds the list of reservations still waiting for fiscal posting: posting stage below
        /// FiscalInvoicePosted, status CheckedOut, and departure strictly before the current date.
        /// The enum values are written into the SQL as integers, so the filter depends on the
        /// numeric order of ESDPostingStage: every stage whose value is lower than
        /// FiscalInvoicePosted is listed. Nothing is caught here, so errors reach the caller.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<UnpostedReservationsModel>> LoadUnpostedESDReservations()
        {
            List<UnpostedReservationsModel> resers = new List<UnpostedReservationsModel>();

            // Only the stage, status and departure columns feed the filter; the other columns fill
            // the model and feed the contact lookup.
            string sql = "SELECT SdReservations.ReservationID,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.GroupName,SdReservations.ContactID,SdReservations.EsdPostingStage,SdReservations.ESDError " +
                "FROM SdReservations WITH (NOLOCK) " +
                "WHERE SdReservations.EsdPostingStage < " + ((int)ESDPostingStage.FiscalInvoicePosted) + " " +
                "AND SdReservations.ReservationStatusID=" + ((int)ReservationStatusType.CheckedOut) + " "+
                "AND SdReservations.DateDepart < @CurrentDate";
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                // The cut-off is bound as a parameter, taken from Methods.GetCurrentDate at call
                // time.
                DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate());
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // Folio holds the ReservationID.
                        UnpostedReservationsModel res = new UnpostedReservationsModel
                        {
                            Folio = DBUtils.SQLObjectGetId(SQLdta[0]),
                            Arrival = DBUtils.SQLObjectGetDateTime(SQLdta[1]),
                            Departure = DBUtils.SQLObjectGetDateTime(SQLdta[2]),
                            GroupName = DBUtils.SQLObjectGetString(SQLdta[3])
                        };
                        // One contact lookup is made per row while this reader is still open. The
                        // guest name is the first name, a space, then the last name, so "Ann" and
                        // "Lee" give "Ann Lee", and an empty last name leaves a trailing space.
                        SdlContactModel contact = await SdlContact.getContact(DBUtils.SQLObjectGetId(SQLdta[4]),null,null);
                        res.GuestName = contact.Firstname + " " + contact.Lastname;
                        // PostingStage keeps the raw integer from EsdPostingStage and is not cast
                        // to ESDPostingStage.
                        res.PostingStage = DBUtils.SQLObjectGetId(SQLdta[5]);
                        res.Error = DBUtils.SQLObjectGetString(SQLdta[6]);
                        resers.Add(res);
                    }
                }
            }
            return resers;
        }

        /// <summary>
        /// Moves a reservation straight to FiscalInvoicePosted, which drops it from
        /// LoadUnpostedESDReservations on the next call. Returns true only when exactly one row
        /// changed, so an unknown id gives false.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> MarkReservationExportCompleted(int pResID)
        {
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                // Both values are written into the SQL text; the enum is cast to its integer
                // value, matching the filter in LoadUnpostedESDReservations.
                string sql = "UPDATE SdReservations SET EsdPostingStage=" + ((int)ESDPostingStage.FiscalInvoicePosted) + " WHERE SdReservations.ReservationId=" + pResID;

                DB.CreateCommand(sql);
                return await DB.ExecuteNonQuery() == 1;
            }
        }
        /// <summary>
        /// General form of the method above: any stage can be written, so a reservation set back
        /// below FiscalInvoicePosted appears in the unposted list again while it is still checked
        /// out and departed. The exactly-one-row rule for the result is the same.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> SetESDPostingStage(ESDPostingStage pPostingStage, int pResID)
        {
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                string sql = "UPDATE SdReservations SET EsdPostingStage=" + ((int)pPostingStage) + " WHERE SdReservations.ReservationId=" + pResID;

                DB.CreateCommand(sql);
                return await DB.ExecuteNonQuery() == 1;
            }
        }
        /// <summary>
        /// Stores both VFMS numbers together by reservation id using bound parameters. Returns true
        /// only when exactly one reservation row is updated.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> SetVFMSBooking(int pResID, string pBookingNumber, string pReceiptNumber)
        {
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                string sql = "UPDATE SdReservations SET VFMSBookingNumber=@BookingNumber, VFMSReceiptNumber=@ReceiptNumber WHERE ReservationID=@ResID";
                DB.CreateCommand(sql);
                DB.AddParameter("@BookingNumber", DbType.String, pBookingNumber);
                DB.AddParameter("@ReceiptNumber", DbType.String, pReceiptNumber);
                DB.AddParameter("@ResID", DbType.Int32, pResID);
                return await DB.ExecuteNonQuery() == 1;
            }
        }
        /// <summary>
        /// Returns the two numbers stored by SetVFMSBooking, in the same order. When the id matches
        /// no row both elements are string.Empty, and errors are not caught.
        /// </summary>
        public static async System.Threading.Tasks.Task<(string pBookingNumber, string pReceiptNumber)> GetVFMSBooking(int pResID)
        {
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                string sql = "SELECT VFMSBookingNumber, VFMSReceiptNumber FROM SdReservations WITH (NOLOCK) WHERE ReservationID=@ResID";
                DB.CreateCommand(sql);
                DB.AddParameter("@ResID", DbType.Int32, pResID);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        string bookingNremes = await DB.SQLGetString(SQLdta, 0);
                        string receiptNumber = await DB.SQLGetString(SQLdta, 1);
                        return (bookingNremes, receiptNumber);
                    }
                }

            }
            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Records the ESD error text on the reservation, replacing any earlier text; a null error
        /// is stored as an empty string, which also clears it. Exceptions are logged and turned
        /// into a false result, so a failure here does not raise.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> SaveEsdError(string pError, int pResID)
        {
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    string sql = "UPDATE SdReservations SET ESDError=@ESDError WHERE ReservationID=" + pResID;
                    DB.CreateCommand(sql);
                    DB.AddParameter("@ESDError", DbType.String, pError ?? "");
                    return await DB.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(venueId: SdlCache.ActiveVenue.VenueID, pType: LordaliaLogType.Error, popupMessage: "", pExceptionObject: ex, false, LordaliaLogCategory.Default);
            }
            return false;
        }
        /// <summary>
        /// Returns every row of SxESDCategories. When the table is empty it seeds it from the
        /// active sales product types, each with CategoryType 0, stores them through SaveCategories
        /// and returns the seeded list. Exceptions are logged and not rethrown, so the caller
        /// receives whatever had been collected before the failure, which may be empty or partial.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ESDCategory>> GetESDCategories()
        {
            

            List<ESDCategory> categories = new List<ESDCategory>();
            // Rows are read with no filter or ordering, so the list follows whatever order the
            // reader returns.
            string sql = "SELECT R.ProductTypeID,R.CategoryName,R.CategoryDescription,R.CategoryType FROM SxESDCategories R WITH (NOLOCK) ";
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Reading this row moves ordinals 0 to 3 into the fields in the same
                            // order as the SELECT list.
                            ESDCategory category = new ESDCategory
                            {
                                ProductTypeID = await DB.SQLGetId(SQLdta, 0),
                                CategoryName = await DB.SQLGetString(SQLdta, 1),
                                CategoryDescription = await DB.SQLGetString(SQLdta, 2),
                                CategoryType = await DB.SQLGetId(SQLdta, 3)
                            };
                            categories.Add(category);
                        }
                    }
                }
                // Seeding happens on any call that finds no rows. After DeleteESDCategory removes
                // the last category, the next call rebuilds the list from the product types.
                if (categories.Count <= 0)
                {
                    List<SalesProductTypeModel> productTypes = SalesProductType.GetSalesProductTypes(false);
                    foreach (SalesProductTypeModel productType in productTypes)
                    {
                        // Inactive product types are left out of the seed; the name and
                        // description are copied straight from the product type.
                        if (productType.IsActive)
                        {
                            categories.Add(new ESDCategory
                            {
                                ProductTypeID = productType.SalesProductTypeID,
                                CategoryName = productType.Name,
                                CategoryDescription = productType.Description,
                                CategoryType = 0
                            });
                        }
                    }
                    // The seeded list is returned as built here, whatever the outcome of
                    // SaveCategories.
                    await SaveCategories(categories);
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(venueId: SdlCache.ActiveVenue.VenueID, pType: LordaliaLogType.Error, popupMessage: "", pExceptionObject: ex, false, LordaliaLogCategory.Default);
            }
            return categories;
        }

        /// <summary>
        /// Upserts each category by ProductTypeID inside one transaction: a COUNT(*) query chooses
        /// between UPDATE and INSERT, and the commit happens only after the whole list is written.
        /// The count runs in the same transaction, so a ProductTypeID that appears twice in the
        /// list is inserted once and then updated, and the last entry wins. For example, entries
        /// (5, "Rooms") then (5, "Lodging") leave one row named "Lodging". The handle and the
        /// transaction are created outside any using block and released in finally.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> SaveCategories(List<ESDCategory> categories)
        {
            DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                foreach (ESDCategory category in categories)
                {
                    // The command is rebuilt for each statement and attached to dbTran, so every
                    // read and write in the loop joins the same transaction.
                    string sql = "SELECT COUNT(*) FROM SXESDCategories WITH (NOLOCK) WHERE ProductTypeID = @ProductTypeID";
                    DB.CreateCommand(sql, dbTran);
                    DB.AddParameter("@ProductTypeID", DbType.Int32, category.ProductTypeID);
                    int myCount = Convert.ToInt32(await DB.ExecuteScalar());
                    // Any count above zero leads to an UPDATE, which changes every row with that
                    // ProductTypeID.
                    if (myCount > 0)
                    {
                        sql = "UPDATE SXESDCategories SET CategoryName = @CategoryName, CategoryDescription = @CategoryDescription, CategoryType = @CategoryType WHERE ProductTypeID = @ProductTypeID";

                        DB.CreateCommand(sql, dbTran);
                        DB.AddParameter("@ProductTypeID", DbType.Int32, category.ProductTypeID);
                        DB.AddParameter("@CategoryName", DbType.String, category.CategoryName);
                        DB.AddParameter("@CategoryDescription", DbType.String, category.CategoryDescription);
                        DB.AddParameter("@CategoryType", DbType.Int32, category.CategoryType);
                        await DB.ExecuteNonQuery();

                    }
                    else
                    {
                        sql = "INSERT INTO SXESDCategories (ProductTypeID, CategoryName, CategoryDescription, CategoryType) VALUES (@ProductTypeID, @CategoryName, @CategoryDescription, @CategoryType)";
                        DB.CreateCommand(sql, dbTran);
                        DB.AddParameter("@ProductTypeID", DbType.Int32, category.ProductTypeID);
                        DB.AddParameter("@CategoryName", DbType.String, category.CategoryName);
                        DB.AddParameter("@CategoryDescription", DbType.String, category.CategoryDescription);
                        DB.AddParameter("@CategoryType", DbType.Int32, category.CategoryType);
                        await DB.ExecuteNonQuery();

                    }
                }
                // Commit is reached only when every category was written without error; an empty
                // list commits an empty transaction.
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(venueId: SdlCache.ActiveVenue.VenueID, pType: LordaliaLogType.General, popupMessage: "", pExceptionObject: ex, false, LordaliaLogCategory.Default);
                // Rollback is tried only while the transaction still has a connection. An error
                // anywhere in the loop undoes every insert and update this call made before it.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
            }
            finally
            {
                // The transaction is disposed first, then the database handle.
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Removes the category for one product type; when the delete runs without error, the
        /// result is true if at least one row was removed. Exceptions are logged rather than
        /// thrown, and the handle is disposed in finally.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> DeleteESDCategory(int prodTypeID)
        {
            DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            try
            {
                // Once the last row is gone, the next GetESDCategories call seeds the table again
                // from product types.
                string sql = "DELETE FROM SxESDCategories WHERE ProductTypeID=" + prodTypeID;
                DB.CreateCommand(sql);
                return await DB.ExecuteNonQuery()>0;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(venueId: SdlCache.ActiveVenue.VenueID, pType: LordaliaLogType.General, popupMessage: ex, pExceptionObject: null, false, LordaliaLogCategory.Default);
            }
            finally
            {
                DB?.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Reads the telephone-setup row for a venue into a TelSetupFormInfo. A negative venue id
        /// returns an empty default model without touching the database, while 0 is queried like
        /// any other id. With no matching row the defaults are returned as well. Errors are wrapped
        /// but, unlike most readers here, not logged.
        /// </summary>
        public static async System.Threading.Tasks.Task<TelSetupFormInfo> GetTelSetupFormInfo(int pVenueID)
        {
            TelSetupFormInfo result = new TelSetupFormInfo();
            if (pVenueID < 0) return result;
            try
            {
                string sql = "SELECT PosFileType,ProductID,FileName,Delimiter,DialType,DateCol,NumberCol,DurationCol,CostCol,ExtentionCol,TypeCol,DateLen,NumberLen,DurationLen,CostLen,ExtentionLen,TypeLen,UnUsedExts,TellePhoneType,BlockedRoomPath,EnableRoomBlocking FROM SdTelSetup WITH (NOLOCK) WHERE VenueID=" + pVenueID;
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // PosFileType maps to FileTypeID, TellePhoneType to TellephoneTypeID
                            // and BlockedRoomPath to BlockedFilePath; SaveTelSetup writes them
                            // back under the same column names, so these pairs must stay aligned.
                            result.FileTypeID = await DB.SQLGetId(SQLdta, 0);
                            result.ProductID = await DB.SQLGetId(SQLdta, 1);
                            result.FileName = await DB.SQLGetString(SQLdta, 2);
                            result.Delimiter = await DB.SQLGetString(SQLdta, 3);
                            result.DialType = await DB.SQLGetString(SQLdta, 4);
                            result.DateCol = await DB.SQLGetId(SQLdta, 5);
                            result.NumberCol = await DB.SQLGetId(SQLdta, 6);
                            result.DurationCol = await DB.SQLGetId(SQLdta, 7);
                            result.CostCol = await DB.SQLGetId(SQLdta, 8);
                            result.ExtentionCol = await DB.SQLGetId(SQLdta, 9);
                            result.TypeCol = await DB.SQLGetId(SQLdta, 10);
                            result.DateLen = await DB.SQLGetId(SQLdta, 11);
                            result.NumberLen = await DB.SQLGetId(SQLdta, 12);
                            result.DurationLen = await DB.SQLGetId(SQLdta, 13);
                            result.CostLen = await DB.SQLGetId(SQLdta, 14);
                            result.ExtentionLen = await DB.SQLGetId(SQLdta, 15);
                            result.TypeLen = await DB.SQLGetId(SQLdta, 16);
                            result.UnUsedExts = await DB.SQLGetString(SQLdta, 17);
                            result.TellephoneTypeID = await DB.SQLGetId(SQLdta, 18);
                            result.BlockedFilePath = await DB.SQLGetString(SQLdta, 19);
                            result.EnableRoomBlocking = await DB.SQLGetBoolean(SQLdta, 20);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load telephone information", ex);
            }
            return result;
        }
        /// <summary>
        /// Inserts or updates the SdTelSetup row for pActiveVenueID, choosing the path by a lookup
        /// through SdlCache.GetDataSet. Text fields are bound as parameters, while the ids, column
        /// numbers and lengths are written into the SQL text. The model is returned unchanged:
        /// trimmed values go to the database but are not copied back into it.
        /// </summary>
        public static async System.Threading.Tasks.Task<TelSetupFormInfo> SaveTelSetup(TelSetupFormInfo pModel, int pActiveVenueID)
        {
            int VenID = 0;
            // Only pActiveVenueID is used here; SdlCache.ActiveVenue is not read.
            string sql = "SELECT VenueID FROM SdTelSetup WITH (NOLOCK) WHERE VenueID=" + pActiveVenueID;
            DataTable myTable = SdlCache.GetDataTable(await SdlCache.GetDataSet(sql));
            // VenID stays 0 unless a row is found, and 0 selects the insert path.
            if (myTable.Rows.Count > 0)
            {
                object[] myRecord = myTable.Rows[0].ItemArray;
                VenID = DBUtils.SQLObjectGetId(myRecord[0]);
            }
            string fileName;
            string delimiter;
            string dialType;
            string unUsedExts;
            string blockedFilePath;
            if (VenID == 0)
            {
                // A new TelSetupID is taken from the sequence before the insert. Null text fields
                // become empty strings, but this path does not trim them.
                int newID = await SdlSequence.GetNextValue("SdTelSetup");
                fileName = pModel.FileName ?? "";
                delimiter = pModel.Delimiter ?? "";
                dialType = pModel.DialType ?? "";
                unUsedExts = pModel.UnUsedExts ?? "";
                blockedFilePath = pModel.BlockedFilePath ?? "";
                // Ids go through SQLSetIdStr, while each column number and length is appended as
                // its integer text, so a DateCol of 3 appears in the statement as 3.
                sql = "INSERT INTO SdTelSetup (TelSetupID,VenueID,PosFileType,ProductID,FileName,Delimiter,DialType,DateCol,NumberCol,DurationCol,CostCol,ExtentionCol,TypeCol,DateLen,NumberLen,DurationLen,CostLen,ExtentionLen,TypeLen,UnUsedExts,TellePhoneType,BlockedRoomPath,EnableRoomBlocking) VALUES (" + DBUtils.SQLSetIdStr(newID) + "," + DBUtils.SQLSetIdStr(pActiveVenueID) + "," + DBUtils.SQLSetIdStr(pModel.FileTypeID) + "," + DBUtils.SQLSetIdStr(pModel.ProductID) + ",@FileName,@Delimiter,@DialType," + pModel.DateCol + "," + pModel.NumberCol + "," + pModel.DurationCol + "," + pModel.CostCol + "," + pModel.ExtentionCol + "," + pModel.TypeCol + "," + pModel.DateLen + "," + pModel.NumberLen + "," + pModel.DurationLen + "," + pModel.CostLen + "," + pModel.ExtentionLen + "," + pModel.TypeLen + ",@UnUsedExts," + pModel.TellephoneTypeID + ",@BlockedRoomPath," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnableRoomBlocking) + ")";
            }
            else
            {
                // On the update path every text field is trimmed, so each must be non-null. A null
                // field throws NullReferenceException here, before the try below, so that
                // exception is not wrapped.
                fileName = pModel.FileName.Trim();
                delimiter = pModel.Delimiter.Trim();
                dialType = pModel.DialType.Trim();
                unUsedExts = pModel.UnUsedExts.Trim();
                blockedFilePath = pModel.BlockedFilePath.Trim();
                // The VenueID column is rewritten with the same value it is matched on, and the
                // WHERE clause matches every row for that venue.
                sql = "UPDATE SdTelSetup SET VenueID=" + DBUtils.SQLSetIdStr(pActiveVenueID) + ",PosFileType=" + DBUtils.SQLSetIdStr(pModel.FileTypeID) + ",ProductID=" + DBUtils.SQLSetIdStr(pModel.ProductID) + ",FileName=@FileName,Delimiter=@Delimiter,DialType=@DialType,DateCol=" + pModel.DateCol + ",NumberCol=" + pModel.NumberCol + ",DurationCol=" + pModel.DurationCol + ",CostCol=" + pModel.CostCol + ",ExtentionCol=" + pModel.ExtentionCol + ",TypeCol=" + pModel.TypeCol + ",DateLen=" + pModel.DateLen + ",NumberLen=" + pModel.NumberLen + ",DurationLen=" + pModel.DurationLen + ",CostLen=" + pModel.CostLen + ",ExtentionLen=" + pModel.ExtentionLen + ",TypeLen=" + pModel.TypeLen + ",UnUsedExts=@UnUsedExts,TellePhoneType=" + pModel.TellephoneTypeID + ",BlockedRoomPath=@BlockedRoomPath,EnableRoomBlocking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnableRoomBlocking) + " WHERE VenueID=" + pActiveVenueID;
            }
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                try
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@FileName", DbType.String, fileName);
                    DB.AddParameter("@Delimiter", DbType.String, delimiter);
                    DB.AddParameter("@DialType", DbType.String, dialType);
                    DB.AddParameter("@UnUsedExts", DbType.String, unUsedExts);
                    DB.AddParameter("@BlockedRoomPath", DbType.String, blockedFilePath);
                    // No row count is checked: if the statement runs without error, the model is
                    // returned.
                    await DB.ExecuteNonQuery();
                }
                catch (Exception Err)
                {
                    // The wrapped message appends the database error text, and the original stays
                    // as the inner exception.
                    throw new Exception("Could not save info: " + Err.Message, Err);
                }
            }
            return pModel;
        }
    }
}
