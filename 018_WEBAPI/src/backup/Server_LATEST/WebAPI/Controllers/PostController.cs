/*
 * Exposes a set of POST routes for a web client, most of which hand their posted parameters
 * straight to static helpers and return the helper's result unchanged. Several routes take a list
 * of venue IDs and, unless the list is null or empty, run a background job once for each entry in
 * it. The fiscal-device (ESD) routes share state through the static SdlCache: each reads
 * SdlCache.Interfaces.ESDDeviceID to pick a device-specific helper, and InitialiseESD writes back
 * to that cached settings object. The venue signing key route checks and then writes the key, and
 * logs the change.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using BelraBex;
using TorteBex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static BelraBex.SdlCache;
using ZapperInterface;
using Infrastructure.Common.Utilities;
// using Models; (no such namespace: nothing of it is used)
using static Lordalia.Storage.Application.Contracts.IFileStorageService;
using System.Reflection;
using Lordalia.Storage.Application.Contracts;
using Lordalia.Storage.Infrastructure;

namespace WEBAPI.Controllers
{
    // [Route("LordaliaServer/WEB")] (declared once, in WEBAPI/Controllers/PostController.cs)
    // [ApiController] (declared once, in WEBAPI/Controllers/PostController.cs)
    // [Attributes.ReloadCache] (declared once, in WEBAPI/Controllers/PostController.cs)
    public partial class PostController : Controller
    {
        /// <summary>
        /// Display URL of the request that created this controller instance, captured once in the
        /// constructor; empty when no HttpContext was available.
        /// </summary>
        private readonly string _mURL;
        private readonly IFileStorageService _fileStorage;
        private readonly StorageOptions _storageOptions;

        /// <summary>
        /// Receives the context accessor, storage service and storage options through dependency
        /// injection and keeps them for the lifetime of the controller instance.
        /// </summary>
        public PostController(IHttpContextAccessor pHttpContextAccessor, IFileStorageService pFileStorage, StorageOptions pStorageOptions)
        {
            // The null-conditional chain plus ?? string.Empty means a missing HttpContext yields
            // an empty string rather than a NullReferenceException.
            _mURL = pHttpContextAccessor.HttpContext?.Request.GetDisplayUrl() ?? string.Empty;
            _fileStorage = pFileStorage;
            _storageOptions = pStorageOptions;
        }

        [HttpPost("SaveVenueSigningKey")]
        [AllowAnonymous]
        public async Task<bool> SaveVenueSigningKey([FromBody] string pSigningKey)
        {
            // Blank, whitespace-only or null keys are rejected before any lookup, so nothing is
            // written for them.
            if (string.IsNullOrWhiteSpace(pSigningKey))
                return false;

            int venueID = await SdlVenueInfo.GetVenueID();
            // A venue ID of zero or below is treated as no venue; for example, GetVenueID
            // returning 0 ends the call with false and nothing is saved.
            if (venueID <= 0)
                return false;

            // The signing key can only be set once through this route
            string existingKey = await SdlVenueSecurity.GetSigningKey(venueID);
            // Any non-blank stored key makes the route refuse, so a second call after a successful
            // save returns false and leaves the first key in place.
            if (!string.IsNullOrWhiteSpace(existingKey))
                return false;

            // The save runs only after all three guards have passed; the call returns true once it
            // completes.
            await SdlVenueSecurity.SaveSigningKey(venueID, pSigningKey, false);

            // The caller is identified by remote IP address; if the connection or address is
            // unavailable, the fixed text is used so the log line is still written.
            string caller = HttpContext?.Connection?.RemoteIpAddress?.ToString() ?? "an unknown caller";
            // A Security log entry is written after every successful save, naming the route and
            // the caller.
            CustomLogger.CreateLog(venueID, LordaliaLogType.Security, "The venue signing key was set through the anonymous SaveVenueSigningKey route by " + caller + ".", null, false, LordaliaLogCategory.General);
            return true;
        }

        [HttpPost("UserExist")]
        public async Task<int> UserExist(UserDetails pData)
        {
            string _username = pData.userName;
            string _password = pData.password;

            // Returns the integer from SdlUser.Exist unchanged; this route adds no interpretation
            // of it.
            int interge = await BelraBex.SdlUser.Exist(_username, _password);

            return interge;
        }

        [HttpPost("LoadAllCalendarReservations")]
        public async Task<List<CalendarReservation>> LoadAllCalendarReservations(DateTime pStartDate, DateTime pEndDate, Infrastructure.Common.Enums.CalendarType pCalendarType, List<int> pProductIDs)
        {
            // Passes the date range, calendar type and product ID filter straight through to
            // CalendarClass.LoadAllReservations.
            return await CalendarClass.LoadAllReservations(pStartDate, pEndDate, pCalendarType, pProductIDs);
        }

        [HttpPost("MoveReservationToTempStorage")]
        public async Task<ResponseStruct> MoveReservationToTempStorage(List<int> pReservationIDs, int pActiveUserID)
        {
            // The ResponseStruct from TempStorageClass is returned as is, so success or failure is
            // reported by that helper.
            return await TempStorageClass.MoveToTempStorage(pReservationIDs, pActiveUserID);
        }



        [HttpPost("UpdateGoodsOnHandForPosOrders")]
        public void UpdateGoodsOnHandForPosOrders(List<int> pVenueIDs)
        {
            // Nothing runs when SdlCache.ListIsNullOrEmpty reports the list as null or empty;
            // otherwise the update is called once for each entry, always with true.
            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                foreach (int venueID in pVenueIDs)
                {
                    SdhPosTab.UpdateGoodsOnHandForPosOrders(true);
                }
            }
        }

        [HttpPost("SyncSRS")]
        public bool SyncSRS(List<int> pVenueIDs)
        {
            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                foreach (int venueID in pVenueIDs)
                {
                    // A fresh SyncSRS instance is created for each list entry, and doInterface
                    // runs synchronously on the request thread.
                    var SRS = new BelraBex.SyncSRS();
                    SRS.doInterface();
                }
            }
            // True is returned whether or not any sync ran, including for an empty list.
            return true;
        }

        [HttpPost("SyncSHD")]
        public async Task<bool> SyncSHD(List<int> pVenueIDs)
        {
            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                foreach (int venueID in pVenueIDs)
                {
                    // Each sync is awaited before the next starts, so the runs are sequential
                    // rather than concurrent.
                    await BelraBex.SyncSHD.Sync();
                }
            }
            return true;
        }

        [HttpPost("PollZapperPayments")]
        public async Task<bool> PollZapperPayments(List<int> pVenueIDs)
        {
            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                foreach (int venueID in pVenueIDs)
                {
                    // Polling is awaited once for each entry; an exception from any run propagates
                    // out of the route.
                    await SuhZapperInterFace.PollActiveZapperSites();
                }
            }
            return true;
        }

        [HttpPost("SyncSurveys")]
        public async Task<bool> SyncSurveys(List<int> pVenueIDs)
        {
            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                foreach (int venueID in pVenueIDs)
                {
                    // Runs the survey sync once for each list entry, in sequence.
                    await FTPClient.SyncSurveys.Sync();
                }
            }
            return true;
        }

        [HttpPost("SyncAutoDocs")]
        public async Task<bool> SyncAutoDocs(List<int> pVenueIDs)
        {
            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                foreach (int venueID in pVenueIDs)
                {
                    // Runs the automatic document sync once for each list entry, in sequence.
                    await BelraBex.SyncAutoDocs.Sync();
                }
            }
            return true;
        }

        [HttpPost("SyncBDCReviews")]
        public async Task<bool> SyncBDCReviews(List<int> pVenueIDs)
        {

            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                foreach (int venueID in pVenueIDs)
                {
                    // Called once for each list entry; the route then returns true.
                    BelraBex.SyncBDCReviews.Sync();
                }
            }
            return true;
        }

        [HttpPost("SyncTabletPOS")]
        public async Task<bool> SyncTabletPOS(List<int> pVenueIDs)
        {


            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                foreach (int venueID in pVenueIDs)
                {
                    // A new LightSpeedTabletPOS object is built for each entry and its sync is
                    // awaited before the next entry.
                    LightSpeedTabletPOS ts_Light = new LightSpeedTabletPOS();
                    await ts_Light.LightSpeedTabletPOSSync();
                }
            }
            return true;
        }

        [HttpPost("SyncDailyProductStatusReset")]
        public async Task SyncDailyProductStatusReset(List<int> pVenueIDs)
        {
            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                foreach (int venueID in pVenueIDs)
                {
                    // Awaited once per list entry; the route returns no value.
                    await SdhProductStatus.DailyReset();
                }
            }
        }

        [HttpPost("ResetCache")]
        public bool ResetCache(object pObj)
        {
            // Clears the whole SdlCache on every call, then reports true.
            SdlCache.ResetAll();
            return true;
        }

        [HttpPost("SendEmail")]
        public async Task<bool> SendEmail(Email pEmail)
        {
            // The send result from SdlMapiEmail.SendServer is returned directly to the caller.
            return await BelraBex.SdlMapiEmail.SendServer(pEmail);
        }

        [HttpPost("CreateCreditNoteOnInvoice")]
        public async Task<ResponseStruct> CreateCreditNoteOnInvoice(CreditNoteCreateStruct pData, int pActiveUserID)
        {
            // Only the invoice ID and reason are taken from the posted struct; the acting user ID
            // is passed separately.
            return await SdhInvoice.CreateCreditNoteOnInvoice(pData.InvoiceID, pData.Reason, pActiveUserID);
        }

        [HttpPost("SaveGRVImportMappings")]
        public async Task<List<GRVImportMappingCodeModel>> SaveGRVImportMappings(List<GRVImportMappingCodeModel> pGRVImportMappings)
        {
            return await GRVImportMapping.SaveGRVImportMappings(pGRVImportMappings);
        }

        [HttpPost("SetReservationKeyCardCreatedTrue")]
        public async Task SetReservationKeyCardCreatedTrue(int pReservationID)
        {
            await SdhReservation.SetReservationKeyCardCreatedTrue(pReservationID);
        }

        [HttpPost("SaveUser")]
        public async Task<SdlUserModel> SaveUser(SdlUserModel pUser, int pActiveUserID)
        {
            // Returns the user model produced by SdlUser.Save rather than the posted one, so the
            // caller sees any values the save assigns.
            return await SdlUser.Save(pUser, pActiveUserID);
        }

        [HttpPost("DeleteQuotes")]
        public async Task<bool> DeleteQuotes(List<int> pQuoteIDs, int pActiveUserID)
        {
            // Deletes the listed quotes under the acting user and returns the helper's result.
            return await SdhQuote.Deleted(pQuoteIDs, pActiveUserID);
        }

        [HttpPost("DeRegisterQuotes")]
        public async Task<bool> DeRegisterQuotes(List<int> pQuoteIDs, int pActiveUserID, bool pIsWaitlist, bool pRegister)
        {
            // The waitlist and register flags are forwarded unchanged and decide what
            // DeRegisterQuote does.
            return await SdhQuote.DeRegisterQuote(pQuoteIDs, pActiveUserID, pIsWaitlist, pRegister);
        }

        [HttpPost("GenerateTransforAllResers")]
        public async Task<bool> GenerateTransforAllResers(int pActiveUserID)
        {
            // True is returned only after generation completes; an exception from the generator
            // propagates instead.
            await SdhTransactionGenerate.GenerateTransForAllResers(pActiveUserID);
            return true;
        }

        [HttpPost("CheckIfUpgradeNeeded")]
        public string CheckIfUpgradeNeeded(VersionStruct pVersion, int pVenueID)
        {
            // Hosted installations skip the version check entirely and always receive an empty
            // string.
            if (Methods.IsHosted())
            {
                return string.Empty;
            }
            // Only major and minor are taken from the posted version; build and revision are fixed
            // at zero so they never affect the comparison.
            Version lServerVersion = new Version(pVersion._Major, pVersion._Minor, 0, 0);

            // Version of the running web assembly, read through reflection.
            Version lWebVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            // Truncated to major.minor so both sides compare on the same two parts.
            Version lCurrWebVersion = new Version(lWebVersion.Major, lWebVersion.Minor, 0, 0);

            // If Web supplied interfaces version is less than Currently loaded interface, 
            // it needs upgrading

            if (lServerVersion < lCurrWebVersion)
            {
                return "The Lordalia Web needs to be upgraded to version " + lCurrWebVersion.Major + "." + lCurrWebVersion.Minor + "." + lCurrWebVersion.Build + "." + lCurrWebVersion.Revision;
            }
            else if (lServerVersion > lCurrWebVersion)
            {
                return "The Lordalia Server needs to be upgraded to version " + lServerVersion.Major + "." + lServerVersion.Minor + "." + lServerVersion.Build + "." + lServerVersion.Revision;
            }
            else return string.Empty;
        }

        [HttpPost("SaveVenueDocuments")]
        public async Task<bool> SaveVenueDocuments(List<SdhHTMLDoc> pHTMLDocs)
        {
            // Saves the whole list through SdhHTMLDoc.SaveVenueDocuments and returns its result.
            return await SdhHTMLDoc.SaveVenueDocuments(pHTMLDocs);
        }

        [HttpPost("SaveHTMLDoc")]
        public async Task<bool> SaveHTMLDoc(SdhHTMLDoc pHTMLDoc)
        {
            // Every document saved through this route is marked WebOnly before the save,
            // overriding whatever the client sent.
            pHTMLDoc.WebOnly = true;
            return await pHTMLDoc.Save();
        }

        [HttpPost("SaveReservationReason")]
        public async Task<SdlReservationReasonModel> SaveReservationReason(SdlReservationReasonModel pReservationReason)
        {
            // Returns the model from SdlReservationReason.Save rather than the posted one.
            return await SdlReservationReason.Save(pReservationReason);
        }

        [HttpPost("SaveReservationModel")]
        public async Task<SdhReservationModel> SaveReservationModel(SdhReservationModel pRes, int pUserID)
        {
            // Saves the reservation under the given user and returns the model from
            // SdhReservation.Save.
            return await SdhReservation.Save(pRes, pUserID);
        }

        [HttpPost("CompleteEmployeeTaskNotes")]
        public async Task<bool> CompleteEmployeeTaskNotes(CompleteEmployeeTaskNotesParams pData)
        {

            // Unpacks the note IDs and acting user from the parameter object into the helper's
            // separate arguments.
            return await Dashboard.CompleteEmployeeTaskNotes(pData.pNoteIDs, pData.pActiveUserID);
        }

        [HttpPost("SetIsActive")]
        public async Task<bool> SetIsActive(ActivateDataTableItem pObject)
        {
            // The cache is cleared for every table type except Venue, and this happens before the
            // active flags are changed.
            if (pObject.Type != DataTables.Venue)
            {
                SdlCache.ResetAll();
            }
            // The DataTables value is passed as its underlying int, so the enum's numbering must
            // match what SetIsActive expects.
            return await SdlCache.SetIsActive((int)pObject.Type, pObject.IDs, pObject.IsActive);
        }

        [HttpPost("UpdateRoomStatus")]
        public async Task<bool> UpdateRoomStatus(int pProductID, int pProductStatusID)
        {
            // Sets the product's status to the given status ID and returns the helper's result.
            return await SdhProduct.UpdateProductStatus(pProductID, pProductStatusID);
        }

        [HttpPost("CheckEnforcedFieldsText")]
        public string CheckEnforcedFieldsText(SdlContactModel pContact)
        {
            // Only the message text of the enforced-field check is returned; any other result
            // fields are dropped.
            return SdlContact.EnforcedFieldCheck(pContact).MessageText;
        }

        [HttpPost("SaveAutomatedReport")]
        public async Task<AutomatedReportsModel> SaveAutomatedReport(AutomatedReportsModel pAutoReport, int pUserID)
        {
            // Saves the report under the given user and returns the model from
            // AutomatedReports.Save.
            return await AutomatedReports.Save(pAutoReport, pUserID);
        }

        [HttpPost("DoAutomatedReports")]
        public async Task DoAutomatedReports(int pReconID, int pAutoReportType)
        {
            // The report type arrives as an int and is cast to AutoReportType; C# enum casts
            // accept any int value.
            await AutomatedReports.DoAutomatedReports(pReconID, (AutoReportType)pAutoReportType);
        }

        [HttpPost("DoTimeBasedAutomatedReports")]
        public void DoTimeBasedAutomatedReports(List<int> pVenueIDs)
        {
            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                // The work is started with Task.Run and not awaited, so the request returns before
                // the reports finish and any exception stays inside that task.
                Task.Run(async () => {
                    foreach(int venueid in pVenueIDs)
                    {
                        // Inside the background task the reports run once for each list entry, one
                        // after another.
                        await AutomatedReports.DoTimeBasedAutomatedReports();
                    }
                });
            }
        }

        [HttpPost("LoadCashUpTransactions")]
        public async Task<List<CashupContentRevenueModel>> LoadCashUpTransactions(int pUserID, int pCashUpID, List<string> pTerminalNos)
        {
            // A negative ID means no filter: for example, pUserID 5 with pCashUpID -1 gives
            // UserIDs [5] and CashupIDs [], while 0 still counts as a real ID.
            CashupReportDataPosting lDat = new CashupReportDataPosting { UserIDs = pUserID > -1 ? [pUserID] : [], CashupIDs = pCashUpID > -1 ? [pCashUpID] : [] };

            // The terminal numbers are passed alongside the built filter, not folded into it.
            return await Cashup.LoadCashUpTransactions(lDat, pTerminalNos);
        }

        [HttpPost("PrintCashupTransSubItemData")]
        public List<TransCashupItem> PrintCashupTransSubItemData(CashupSubRowPostingData pSubRowData)
        {
            // Synchronous pass-through of the sub-row request to
            // Cashup.PrintCashupTransSubItemData.
            return Cashup.PrintCashupTransSubItemData(pSubRowData);
        }

        [HttpPost("RemoveDoNotSummariseInvoice")]
        public async Task<bool> RemoveDoNotSummariseInvoice(int pID, string pType, List<InvoiceSetupDoNotSummarizeModel> pList)
        {
            // Forwards the ID, type and list to InvoiceLayout.RemoveDoNotSummariseInvoice and
            // returns its result.
            return await BelraBex.InvoiceLayout.RemoveDoNotSummariseInvoice(pID, pType, pList);
        }

        [HttpPost("SaveVenueGOAText")]
        public async Task<bool> SaveVenueGOAText(VenueGOATextStruct pVenueGOAText)
        {
            // Saves the venue text struct and returns the helper's result.
            return await SdlVenueInfo.SaveVenueGOAText(pVenueGOAText);
        }

        [HttpPost("SaveGOSEmailDocumentSettings")]
        public async Task<bool> SaveGOSEmailDocumentSettings(SdlInterfaces.updateGOSModel pGOSSetup, int pActiveUserID)
        {
            // Passes the GOS email document setup and acting user to
            // SdlInterfaces.UpdateGOSEmailDocument.
            return await SdlInterfaces.UpdateGOSEmailDocument(pGOSSetup, pActiveUserID);
        }

        [HttpPost("CheckESDStatus")]
        public async Task<ESDMessageResponseStruct> CheckESDStatus(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            ESDMessageResponseStruct _Response = new ESDMessageResponseStruct();
            // okay starts true, so any device other than EfrisFiscalAPI reports Result true with
            // an empty message.
            bool okay = true; string lMessage = "";

            // The device is read from the cached interface settings, not from the posted
            // pInterfaceSettings.
            switch (SdlCache.Interfaces.ESDDeviceID)
            {
                case (int)eESDDevice.EfrisFiscalAPI:
                    // The Efris status call may clear okay through the ref parameter and returns
                    // the text placed in Message.
                    lMessage = BelraBex.EfrisESDInterface.Status(ref okay);
                    break;
                default:
                    lMessage = "";
                    break;
            }
            // Result and Message are copied into a fresh response struct on every path.
            _Response.Result = okay;
            _Response.Message = lMessage;
            return _Response;
        }

        [HttpPost("InitialiseESD")]
        public async Task<ESDMessageResponseStruct> InitialiseESD(DateTime pStartDate, int pActiveUserID)
        {
            var lMessage = string.Empty;
            var okay = false;

            // Initialisation runs only while the cached flag is false; once set, later calls take
            // the else branch.
            if (SdlCache.Interfaces.ESDInitialised == false)
            {
                switch (SdlCache.Interfaces.ESDDeviceID)
                {
                    case (int)eESDDevice.ZanGateway:

                        // Only the ZanGateway device has an initialisation step here; its Result
                        // and Message feed the response.
                        var result = await BelraBex.ZanGatewayInterface.InitialiseBookings(pStartDate);

                             lMessage = result.Message;
                             okay = result.Result;
                        
                        break;

                   default:
                        // Any other device leaves okay false, so the early return fires and the
                        // flag is not set.
                        lMessage = "";
                        break;
                }

                // If not okay, return as is 
                if (okay == false)
                    return new ESDMessageResponseStruct { Result = okay, Message = lMessage };

                // it's been intitliased on DLL
                SdlCache.Interfaces.ESDInitialised = true;
                // The flag and start date are written to the shared cached settings object and
                // then persisted by SdlInterfaces.Save, so the cache is changed before the save
                // completes.
                SdlCache.Interfaces.ESDStartDate = pStartDate;
                // Persists the updated cached settings under the acting user so the initialised
                // state survives a cache reset.
                await SdlInterfaces.Save(SdlCache.Interfaces, pActiveUserID);
            }
            else
            {
                // A repeat call counts as success and returns a fixed message without touching the
                // device.
                okay = true;
                lMessage = "ESD has already been initialised.";

            }

            // Reached after a successful initialisation or when it was already done; failures
            // returned earlier.
            return new ESDMessageResponseStruct { Result = okay, Message= lMessage };
        }

        [HttpPost("UpdateImportItems")]
        public ESDMessageResponseStruct UpdateImportItems(List<ESDPurchaseItemStruct> pItems, int pActiveUserID)
        {
            var lMessage = "";
            var okay = false;
            // Device ID is read once from the cache before the check.
            var ESDDevice = SdlCache.Interfaces.ESDDeviceID;

            if (ESDDevice == (int)eESDDevice.ZambiaFiscalAPI)
            {
                // Only ZambiaFiscalAPI does any work; any other device returns Result false with
                // an empty message.
                okay = BelraBex.ZambiaESD.UpdateImportItems(pItems, pActiveUserID, out lMessage, true);
            }

            return new ESDMessageResponseStruct { Message = lMessage, Result = okay };
        }

        [HttpPost("SaveESDProductItem")]
        public ESDMessageResponseStruct SaveESDProductItem(SdhProductModel pProduct, int pActiveUserID, bool pCreateInESD)
        {
            var lMessage = string.Empty;
            var okay = false;

            // Dispatches on the cached device ID; pActiveUserID and pCreateInESD are not passed to
            // either branch.
            switch (SdlCache.Interfaces.ESDDeviceID)
            {
                case (int)eESDDevice.EfrisFiscalAPI:
                    // Efris receives the product as a Product item; its outcome and message come
                    // back through the return value and out parameter.
                    okay = BelraBex.EfrisESDInterface.SaveItem(pProduct, EfrisItemType.Product, out lMessage);
                    break;
                case (int)eESDDevice.ZambiaFiscalAPI:
                    // ZambiaFiscalAPI reports success without sending anything to the device.
                    okay = true;
                    break;
                default:
                    // Unknown devices fall through with okay false and an empty message.
                    break;
            }

            return new ESDMessageResponseStruct { Message = lMessage, Result = okay };
        }

        [HttpPost("SaveESDLevyItem")]
        public ESDMessageResponseStruct SaveESDLevyItem(LevyInfo pLevy, int pActiveUserID)
        {
            var lMessage = string.Empty;
            var okay = false;

            switch (SdlCache.Interfaces.ESDDeviceID)
            {
                case (int)eESDDevice.EfrisFiscalAPI:
                    // Only Efris handles levies; every other device returns Result false with an
                    // empty message.
                    okay = BelraBex.EfrisESDInterface.SaveItem(pLevy, EfrisItemType.Levy, out lMessage);
                    break;
                default:
                    break;
            }

            return new ESDMessageResponseStruct { Message = lMessage, Result = okay };
        }

        [HttpPost("SaveESDExpenseItem")]
        public ESDMessageResponseStruct SaveESDExpenseItem(SdlExpenseTypeModel pExpenseType, int pActiveUserID, bool pCreateInESD)
        {
            var lMessage = string.Empty;
            var okay = false;

            switch (SdlCache.Interfaces.ESDDeviceID)
            {
                case (int)eESDDevice.EfrisFiscalAPI:
                    // The expense type goes to Efris as an Expense item, mirroring the product
                    // route.
                    okay = BelraBex.EfrisESDInterface.SaveItem(pExpenseType, EfrisItemType.Expense, out lMessage);
                    break;
                case (int)eESDDevice.ZambiaFiscalAPI:
                    // As with products, ZambiaFiscalAPI succeeds without a device call.
                    okay = true;
                    break;

                default:
                    break;
            }

            return new ESDMessageResponseStruct { Message = lMessage, Result = okay };
        }

        [HttpPost("UpdateAllESDStock")]
        public ESDMessageResponseStruct UpdateAllESDStock(List<int> pVenueIDs)
        {
            var lMessage = string.Empty;
            var okay = false;

            // An empty or null list returns Result false with an empty message.
            if (SdlCache.ListIsNullOrEmpty(pVenueIDs) == false)
            {
                foreach (int venueID in pVenueIDs)
                {
                    // The cached device ID is re-read on each pass, though each pass reads the
                    // same SdlCache value.
                    var ESDDevice = SdlCache.Interfaces.ESDDeviceID;

                    if (ESDDevice == (int)eESDDevice.ZambiaFiscalAPI)
                    {
                        // Each call overwrites okay and lMessage, so the response reflects only
                        // the last venue processed.
                        okay = BelraBex.ZambiaESD.UpdateStock(venueID, out lMessage);
                    }
                }
            }

            // For example, venues [1, 2] where 1 succeeds and 2 fails return Result false with
            // venue 2's message.
            return new ESDMessageResponseStruct { Result = okay, Message = lMessage };
        }

        [HttpPost("SaveApiInterfaceDetails")]
        public async Task<SdlInterfacesModel> SaveApiInterfaceDetails(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            // Returns the settings model from SdlInterfaces.Save, not the posted instance.
            return await BelraBex.SdlInterfaces.Save(pInterfaceSettings, pActiveUserID);
        }

        [HttpPost("SaveCRSVenueSettings")]
        public async Task<SdlInterfacesModel> SaveCRSVenueSettings(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            // Saves the CRS venue settings under the acting user and returns the helper's model.
            return await BelraBex.SdlInterfaces.SaveCRSVenueSettings(pInterfaceSettings, pActiveUserID);
        }

        [HttpPost("CheckAvail")]
        public async Task<MoveGroupResModel> CheckAvail(bool pCalcFromDatabase, int pGroupResID, List<MoveGroupResTable> pTable)
        {
            // pCalcFromDatabase decides inside CheckAvail whether availability comes from the
            // database or the posted table.
            return await SdhGroupReservation.CheckAvail(pCalcFromDatabase, pGroupResID, pTable);
        }

        [HttpPost("MovingGroupRes")]
        public async Task<moveGroupResResponse> MovingGroupRes(List<MoveGroupResTable> pMoveGroupAvailData, int pCount, int pGroupReservationFolio, bool pApplyTargetRate, int pActiveUserID)
        {
            // Forwards the move data, count, folio, rate flag and acting user to MovingGroupRes
            // and returns its response.
            return await SdhGroupReservation.MovingGroupRes(pMoveGroupAvailData, pCount, pGroupReservationFolio, pApplyTargetRate, pActiveUserID);
        }

        [HttpPost("GetViewedTransSummaryData")]
        public async Task<List<sTransDispInfo>> GetViewedTransSummaryData(ViewTransSummaryModel pParam, bool pShowAll, bool pOnAccount, bool pShowGroup, bool pViewTransactionSummary)
        {

            // The reservation is loaded first by ResID so the summary call receives it alongside
            // the filter flags.
            SdhReservationModel lRes = await SdhReservation.Load(pParam.ResID);

            return await SdhTransaction.GetViewedTransSummaryData(pParam, pShowAll, pOnAccount, pShowGroup, pViewTransactionSummary, lRes);
        }

        [HttpPost("AddToGroup")]
        public async Task<bool> AddToGroup(int pResGroupFolio, string pActiveTerminalNo, int pActiveUserID, SdhReservationModel pRes)
        {
            // Adds the reservation to the group folio from the given terminal and returns the
            // helper's result.
            return await SdhGroupReservation.addToGroup(pResGroupFolio, pActiveTerminalNo, pActiveUserID, pRes);
        }

        [HttpPost("DoAllocation")]
        public async Task<bool> DoAllocation(SdhReservationModel pRes, bool pCancelInvoices, string pCancelReason, int pActiveUserID)
        {
           // True is returned only after the allocation finishes; an exception from it propagates
           // instead.
           await SdhGroupReservation.doAllocation(pRes, pCancelInvoices, pCancelReason, pActiveUserID);
            return true;
        }

        [HttpPost("SaveOnlineOrderingSetupLogo")]
        public async Task<bool> SaveOnlineOrderingSetupLogo(OnlineOrderingSetupLogoModel pLogo)
        {
            // Saves the logo model and returns the helper's result.
            return await OnlineOrderingSetupLogo.Save(pLogo);
        }

        [HttpPost("SaveOnlineOrderingSetupAddressBackGround")]
        public async Task<bool> SaveOnlineOrderingSetupAddressBackGround(OnlineOrderingSetupAddressBackGroundModel pBackground)
        {
            // Saves the background model and returns the helper's result.
            return await OnlineOrderingSetupAddressBackGround.Save(pBackground);
        }

    }
}
