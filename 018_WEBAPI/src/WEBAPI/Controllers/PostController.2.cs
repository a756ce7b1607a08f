/*
 * Exposes HTTP POST endpoints on the partial PostController. Each endpoint binds request values
 * and forwards them to static service methods, mostly in BelraBex, then returns their result. The
 * controller keeps no state of its own. Most actions are plain pass-throughs. A few do real work:
 * UpdateInvoiceDate loads, edits, saves and logs an invoice; SaveInvoice builds the transaction
 * list before saving; ChangeReservationStatus reformats comma-separated message keys;
 * SaveFavouriteReports merges into the stored favourites. SaveNoteFromOnlinePortal takes its users
 * from the cached active venue, and many actions forward pActiveUserID so the service layer can
 * attribute the change.
 */
using ChannelManagement.Channels;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using TorteBex.Database_Imports;
using TorteBex.Other;
using BelraBex;
using BelraBex.SHD;
using WEBAPI.Attributes;
using static BelraBex.SdlCache;
using DayEndAnalysisClass = BelraBex.DayEndAnalysisClass;

namespace WEBAPI.Controllers
{
    // [Route("LordaliaServer/WEB")] (declared once, in WEBAPI/Controllers/PostController.cs)
    // [ApiController, ReloadCache] (declared once, in WEBAPI/Controllers/PostController.cs)
    public partial class PostController : Controller
    {
        /// <summary>
        /// Reports success as a bool rather than returning the rates model.
        /// </summary>
        [HttpPost("SaveMonthRate")]
        public async Task<bool> SaveMonthRate(SdhMonthRatesModel pMonthRates, bool pIsAccom, int pProductID, int pActiveUserID)
        {
            // The argument is replaced by the model Save returns, so Saved reflects the outcome of
            // this save call.
            pMonthRates = await BelraBex.SdhMonthRates.Save(pMonthRates, pIsAccom, pProductID);

            return pMonthRates.Saved;
        }

        [HttpPost("SavePackageInvoiceDescriptions")]
        public async Task<List<PackageInvoiceDescriptionModel>> SavePackageInvoiceDescriptions([FromBody] List<PackageInvoiceDescriptionModel> pItems, int pRateNameID)
        {
            // On a null or empty list, or a rate name ID of zero or less, the input comes back
            // unchanged and nothing is saved. For example, three items with pRateNameID 0 return
            // those same three items as sent, and a null list returns null.
            if (pItems == null || pItems.Count == 0 || pRateNameID <= 0) return pItems;
            // The rate name ID goes first and the items second; the caller gets whatever list
            // SaveAll returns, not the posted one.
            var savedItems = await BelraBex.PackageInvoiceDescription.SaveAll(pRateNameID, pItems);

            return savedItems;
        }

        [HttpPost("UpdateNewProductTypeRatesForLinkedRate")]
        public async Task<bool> UpdateNewProductTypeRatesForLinkedRate(UpdateNewLinkedMonthRates pModel)
        {
            // Forwards the whole model to the room rate wizard service and returns its success
            // flag.
            var result = await BelraBex.RoomRateWizard.UpdateNewProductTypeRatesForLinkedRate(pModel);
            return result;
        }

        [HttpPost("SaveRateName")]
        public async Task<SdhRateNameModel> SaveRateName(SdhRateNameModel pRateName)
        {
            // Returns the model Save hands back, which the client should use in place of what it
            // posted.
            var loadedRateName = await BelraBex.SdhRateName.Save(pRateName);
            return loadedRateName;
        }

        [HttpPost("SaveAccountRatesList")]
        public async Task<SdhAccountRatesModel> SaveAccountRatesList(List<AccountRateVals> pAccountRates, int pRateNameID, int pActiveUserID)
        {
            // Saves all account rate values under one rate name and returns the resulting account
            // rates model.
            var result = await BelraBex.SdhAccountRates.SaveAccountRatesList(pAccountRates, pRateNameID, pActiveUserID);
            return result;
        }

        [HttpPost("GetProductsForProductSelect")]
        public async Task<List<ProductInfo>> GetProductsForProductSelect(ProductSelectParamStruct pData, bool pIsSalesProducts)
        {
            // pIsSalesProducts is forwarded so the service can choose which product set the
            // selector lists.
            var result = await BelraBex.SdhProduct.GetProductsForProductSelect(pData, pIsSalesProducts);
            return result;
        }

        [HttpPost("SaveRoomRateWizardData")]
        public async Task<ResponseStruct> SaveRoomRateWizardData(RoomRateWizardModel pRateData, int pActiveUserID)
        {
            // Saves the full wizard data; the ResponseStruct carries the service's result and
            // messages.
            var result = await BelraBex.RoomRateWizard.Save(pRateData, pActiveUserID);
            return result;
        }

        [HttpPost("AddRoomRatePeriod")]
        public async Task<ResponseStruct> AddRoomRatePeriod(RoomRateWizardModel pRateData, int pRateNameID, bool pIsAccom, int pActiveUserID)
        {
            // The service takes pActiveUserID second, then the rate name ID and the accommodation
            // flag, which is a different order from this action's parameters; keep that mapping if
            // either signature changes.
            var result = await BelraBex.RoomRateWizard.AddNewPeriod(pRateData, pActiveUserID, pRateNameID, pIsAccom);
            return result;
        }

        [HttpPost("UpdateInvoiceDate")]
        public async Task<bool> UpdateInvoiceDate(UpdateInvoiceDateStruct pData, int pActiveUserID)
        {
            // Starts from the stored invoice, so only the issue date comes from the request.
            var inv = await BelraBex.SdhInvoice.Load(pData.InvoiceID);
            // Only IssueDate is changed; every other field keeps the value just loaded.
            inv.IssueDate = pData.NewIssueDate;
            var updated = await BelraBex.SdhInvoice.UpdateInvoice(inv);
            // The activity is logged only after a successful update, filed under Finance and keyed
            // by the invoice ID. A failed update writes no log entry and returns false.
            if (updated)
            {
                await SdlActivityLog.AddActivity(
                    "User updated invoice date",
                    ActivityCategory.Finance,
                    inv.InvoiceID,
                    pActiveUserID);
                return true;
            }
            return false;
        }

        [HttpPost("SaveInvoice")]
        public InvoiceSaveResponseStruct SaveInvoice(SdhInvoiceModel pInvoice, int pActiveUserID)
        {
            InvoiceSaveResponseStruct result = new();
            // When the client sends transaction IDs, Transactions is rebuilt from them. Otherwise
            // any Transactions already in the request are kept.
            if (pInvoice.TransIDs != null)
            {
                pInvoice.Transactions = BelraBex.SdhInvoice.GetTransactionList(pInvoice.TransIDs);
            }
            // Set before saving so that an error response still carries the invoice as the client
            // sent it, with any rebuilt transactions.
            result.Invoice = pInvoice;
            // SaveInvoice returns an invoice and reports problems through the out message rather
            // than by exception.
            pInvoice = BelraBex.SdhInvoice.SaveInvoice(pInvoice, pActiveUserID, out string message);
            // A null or empty message counts as success; only then is the saved invoice returned
            // in place of the submitted one.
            if (string.IsNullOrEmpty(message))
            {
                result.Invoice = pInvoice;
            }
            // Always copied, so it is empty on success and holds the service's text on failure.
            result.ErrorMessage = message;
            return result;
        }

        [HttpPost("DoResDayRates")]
        public async Task<ResponseStruct> DoResDayRates(int pReservationID, List<ReservationRatesModel> pDayRates, string pActiveTerminalNo, int pActiveUserID)
        {
            // Applies the posted per-day rates to the reservation, with the terminal number and
            // user forwarded for the service's records.
            var result = await BelraBex.SdhReservation.DoResDayRates(pReservationID, pDayRates, pActiveTerminalNo, pActiveUserID);
            return result;
        }

        [HttpPost("SaveRoomingListData")]
        public async Task<MessagesResponseStruct> SaveRoomingListData(RoomingListSaveDataStruct pRoomingListData)
        {
            // Saves rooming list data and returns the service's result and messages unchanged.
            var result = await BelraBex.SdhGroupReservation.SaveRoomingListData(pRoomingListData);
            return result;
        }

        [HttpPost("MoveReservationTo")]
        public ResponseStruct MoveReservationTo(SdhReservationModel pMoveRes, int pProductID, bool pDoRate, bool pApplyTargetRate, int pActiveUserID)
        {
            // These empty strings only seed the response. Strings are copied into the struct, so
            // the values set by the call below are copied in again afterwards.
            string message = string.Empty, caption = string.Empty;
            var result = new ResponseStruct()
            {
                ID = pMoveRes.ReservationID,
                Result = false,
                MessageText = message,
                CaptionText = caption
            };
            // The reservation is passed by ref and may be replaced. ID was captured before the
            // call, so it stays the ID of the reservation as posted.
            result.Result = BelraBex.SdhReservation.MoveReservationTo(ref pMoveRes, pProductID, pDoRate, out message, out caption, pApplyTargetRate, pActiveUserID);
            result.CaptionText = caption;
            result.MessageText = message;

            return result;
        }

        [HttpPost("SaveGroupDetailsToMembers")]
        public async Task<bool> SaveGroupDetailsToMembers(int pGroupResID, int pActiveUserID, GroupDetailsSaveData pGroupDetails)
        {
            // Copies group details to the member reservations of the group reservation and returns
            // the service's flag.
            var result = await BelraBex.SdhGroupReservation.SaveGroupDetailsToMembers(pGroupResID, pActiveUserID, pGroupDetails);
            return result;
        }

        [HttpPost("GroupAccommodationChargesExist")]
        public async Task<bool> GroupAccommodationChargesExist(SdhReservationModel pRes)
        {
            // Asks the transaction service whether accommodation charges exist for the posted
            // reservation's group.
            var result = await BelraBex.SdhTransaction.GroupAccomChargeExist(pRes);
            return result;
        }


        [HttpPost("SaveReferal")]
        public async Task<SdlReferalModel> SaveReferal(SdlReferalModel pReferal)
        {
            // Returns the model from Save, not the posted referral.
            var loadedReferal = await BelraBex.GarletorReferal.Save(pReferal);
            return loadedReferal;
        }

        [HttpPost("SaveReservationType")]
        public async Task<SdlReservationTypeModel> SaveReservationType(SdlReservationTypeModel pResType)
        {
            // Returns the model from Save, not the posted reservation type.
            var loadedResType = await BelraBex.SdlReservationType.Save(pResType);
            return loadedResType;
        }

        [HttpPost("AutomateVenueTransactions")]
        public async Task<AutomateTransConsts> AutomateVenueTransactions(SdhReservationModel pRes, bool pIsCopy)
        {
            // pIsCopy is forwarded so the service can tell a copied reservation from an original
            // one.
            var result = await BelraBex.SdlVenueInfo.AutomateTransactions(pRes, pIsCopy);
            return result;
        }

        [HttpPost("ChargeReservation2")]
        public async Task<List<SdhTransactionModel>> ChargeReservation2(SdhReservationModel pRes, bool pDoSave, int pActiveUserID, string pActiveTerminalID, bool pNoLongStay)
        {
            // A new generator bound to the caller's terminal is built per request, so nothing is
            // shared between calls.
            var tg = new SdhTransactionGenerate(pActiveTerminalID);
            // The rate name comes from the reservation itself rather than from a separate
            // parameter. The two true literals are fixed for every caller of this endpoint.
            var charges = await tg.ChargeReservation(pRes, pDoSave, pRes.RateNameID, pActiveUserID, true, true, pNoLongStay);
            return charges;
        }

        [HttpPost("CheckTransactionDates")]
        public async Task<MessagesResponseStruct> CheckTransactionDates(SdhReservationModel pReservation, int pActiveUserID, DateTime pOriginalArrivalDate)
        {
            var result = await BelraBex.SdhTransaction.CheckTransactionDatesAsync(pReservation, pActiveUserID, pOriginalArrivalDate);
            // Repackages the service result's Ok flag and messages into the response struct the
            // client expects.
            return new() { Result = result.Ok, Messages = result.Messages };
        }

        [HttpPost("ReverseAccommodation")]
        public bool ReverseAccommodation(SdhReservationModel pReservation, string pReason, int pActiveUserID)
        {
            // Runs synchronously and returns the service's success flag; the reason and user are
            // forwarded to it.
            return BelraBex.SdhTransaction.ReverseAccom(pReservation, pReason, pActiveUserID);
        }

        [HttpPost("ChangeReservationStatus")]
        public ChangeResStatusResponse ChangeReservationStatus(SdhReservationModel pReservation, int pChangeToStatus, bool pCheckGroup,
                                                   bool pActiveUserMayCheckout, bool pEntireGroup, StatusChangeAllowed pAllowedStatus, int pActiveUserID)
        {
            string errMessage = string.Empty;
            bool success = false;
            // The reservation is passed by ref, so the response carries the version the service
            // leaves behind, changed or not.
            success = BelraBex.SdhReservation.ChangeReservationStatus(ref pReservation, pChangeToStatus, pCheckGroup, pActiveUserMayCheckout, out errMessage, pEntireGroup, pAllowedStatus, pActiveUserID);
            // Messages are reworked only when the change failed and a message exists; a success
            // message passes through untouched.
            if (!success && errMessage != "")
            {
                // The service returns a comma-separated list of message keys. They are rejoined
                // below with the commas removed.
                var msg = errMessage.Split(',');
                errMessage = "";
                foreach (var message in msg)
                {
                    // ". " is inserted only before "strReqCorrectAuthority", and only when the
                    // first two keys are exactly "strErrNoCheckOutBalOuts" and
                    // "strReqCorrectAuthority". So
                    // "strErrNoCheckOutBalOuts,strReqCorrectAuthority" becomes
                    // "strErrNoCheckOutBalOuts. strReqCorrectAuthority", while "a,b" becomes "ab".
                    // msg[1] is reached only when message is not msg[0], which means there are at
                    // least two keys.
                    if (message == "strReqCorrectAuthority" && msg[0] == "strErrNoCheckOutBalOuts" && msg[1] == "strReqCorrectAuthority")
                    {
                        errMessage += ". ";
                    }
                    errMessage += message;
                }
            };
            // Bundles the reservation after the call, the success flag and the possibly
            // reformatted message.
            var result = new ChangeResStatusResponse()
            {
                Reservation = pReservation,
                Result = success,
                ErrMessage = errMessage
            };
            return result;
        }

        [HttpPost("ReservationHasInHouseTables")]
        public async Task<bool> ReservationHasInHouseTables(SdhReservationModel pReservation)
        {
            // Returns the service's answer on whether the reservation has in-house tables.
            var result = await BelraBex.SdhReservation.ReservationHasInHouseTables(pReservation);
            return result;
        }

        [HttpPost("CheckForConfVenueCharge")]
        public async Task<bool> CheckForConfVenueCharge(List<int> pOriginalResIDs)
        {
            // Checks a list of reservation IDs for a conference venue charge and returns the
            // service's flag.
            var result = await BelraBex.SdhReservation.CheckForConfVenueCharge(pOriginalResIDs);
            return result;
        }

        [HttpPost("SaveAccount")]
        public async Task<SdlAccountModel> SaveAccount(SdlAccountModel pAccount, int pActiveUserID)
        {
            // Saves the account on behalf of the active user and returns the model the service
            // gives back.
            var result = await BelraBex.GarletorAccount.Save(pAccount, pActiveUserID);
            return result;
        }

        [HttpPost("TransferAccountTransactions")]
        public async Task<bool> TransferAccountTransactions(TransferAccTransStruct pTransferData)
        {
            // Unpacks the struct into the service's arguments in order: reservation, old account,
            // new account, user.
            await BelraBex.SdhTransaction.TransferAccountTransactions(pTransferData.ResID, pTransferData.OldAccountID, pTransferData.NewAccountID, pTransferData.ActiveUserID);
            // Always true once the transfer completes; a failure shows only as an exception from
            // the awaited call.
            return true;
        }

        [HttpPost("ChangeTransactionResposible")]
        public async Task<bool> ChangeTransactionResposible(SdhReservationModel pRes, int pOldAccountID, int pNewAccountID, int pActiveUserID)
        {
            // The service takes the account IDs first and the reservation third, unlike this
            // action's parameter order.
            var result = await BelraBex.SdhTransaction.ChangeTransResponsable(pOldAccountID, pNewAccountID, pRes, pActiveUserID);
            return result;
        }

        [HttpPost("RemoveServerStartUpData")]
        public async Task RemoveServerStartUpData()
        {
            //removing open updates on server start up
            await BelraBex.SdlOpenReservations.RemoveAllReservations();
            // Each clear is awaited before the next starts, so open reservations, then recipes,
            // then rates are removed in that order.
            await BelraBex.SdlOpenRecipes.RemoveAllRecipes();
            await BelraBex.SdlOpenRates.RemoveAllRates();
        }

        [HttpPost("FixAgentRates")]
        public async Task FixAgentRates()
        {
            // Takes no input; the service decides which agent rates it changes.
            await BelraBex.SdhAccountRates.FixAgentRates();
        }

        [HttpPost("UpdateVenueInfoPMS")]
        public async Task UpdateVenueInfoPMS(bool pActivateSurveyInterface, bool pActivateMajesticInterface)
        {
            // Passes both interface activation flags to the venue info update.
            await PMS2SHD.UpdateVenueInfo(pActivateSurveyInterface, pActivateMajesticInterface);
        }

        [HttpPost("ResetSurveyReservations")]
        public async Task ResetSurveyReservations()
        {
            // Takes no input and returns nothing; the service decides which reservations are
            // reset.
            await BelraBex.SdhReservation.ResetSurveyReservations();
        }

        [HttpPost("SetResersUpdated")]
        public async Task<bool> SetResersUpdated(List<int> pResers, int pReservationStatusID, int pChannelID)
        {
            // Marks the listed reservation IDs as updated for the given status and channel, and
            // returns the service's success flag.
            bool success = await BelraBex.SdhReservation.SetResersUpdated(pResers, pReservationStatusID, pChannelID);

            return success;
        }

        [HttpPost("AddContactModel")]
        public async Task AddContactModel(SdhReservationModel pModel, int pContactID)
        {
            // Adds the contact ID to the posted reservation model through the reservation service.
            await BelraBex.SdhReservation.AddContact(pModel, pContactID);
        }

        [HttpPost("SaveLegacyRemark")]
        public async Task SaveLegacyRemark(DownloadStruct pRequest, int pActiveUserID)
        {
            // Forwards the download request and user ID to the legacy remark save.
            await BelraBex.SdhReservation.SaveLegacyRemark(pRequest, pActiveUserID);
        }

        [HttpPost("UploadOpportunity")]
        public ResponseStruct UploadOpportunity(BDCOpportunityModel pBDCOpportunity)
        {
            // Runs synchronously; the service reports its error text through the out parameter.
            var success = BookingsCom.UploadOpportunity(pBDCOpportunity, out string errorMsg);
            // ID is fixed at -1 because no record ID comes back, and MessageText carries any error
            // from the upload.
            return new ResponseStruct()
            {
                ID = -1,
                Result = success,
                MessageText = errorMsg,
                CaptionText = string.Empty,
            };
        }

        [HttpPost("GetAccountingData1")]
        public async Task<JObject> GetAccountingData1(int pAccountingType, int pExportID)
        {
            // Returns the service's JObject as is, so its shape depends on the accounting type and
            // export ID.
            var data = await BelraBex.SdlAccountingExports.GetAccountingData(pAccountingType, pExportID);
            return data;
        }

        [HttpPost("SaveNote")]
        public async Task<bool> SaveNote(SdlNoteModel pNote, int pActiveUserID)
        {
            // As in SaveMonthRate, the note is replaced by the saved result, and only its Saved
            // flag is returned.
            pNote = await BelraBex.SdlNote.Save(pNote, pActiveUserID);

            return pNote.Saved;
        }

        [HttpPost("SaveNoteFromOnlinePortal")]
        public async Task<SdlNoteModel> SaveNoteFromOnlinePortal(SdlNoteModel pNote)
        {
            // Any recipient user and group the client sent are overwritten with the active venue's
            // cached notify settings.
            pNote.UserID = SdlCache.ActiveVenue.EmployeeNotifyID;
            pNote.EmployeeGroupID = SdlCache.ActiveVenue.EmployeeNotifyGroupID;
            // The save is attributed to the venue's interface user rather than to a
            // caller-supplied user, and the whole saved note is returned.
            pNote = await BelraBex.SdlNote.Save(pNote, SdlCache.ActiveVenue.InterfaceUserID);

            return pNote;
        }

        [HttpPost("SaveRates")]
        public async Task<bool> SaveRates(List<SdhMonthRatesModel.APIRateValues> pRates, int pChannelID)
        {
            // Saves rate values sent through the API for one channel and returns whether they were
            // saved.
            var saved = await BelraBex.SdhMonthRates.SaveAPIRates(pRates, pChannelID);
            return saved;
        }

        [HttpPost("ImportGLCodes")]
        public async Task<GarletorGLCodesWeb> ImportGLCodes(PostedFile pFile)
        {
            // Reads GL codes from the posted file and returns them as a GarletorGLCodesWeb model.
            var result = await ImportDatabaseActivities.ImportGLCodes(pFile);
            return result;
        }

        [HttpPost("ExportGLCodesToExcel")]
        public byte[] ExportGLCodesToExcel(GarletorGLCodesWeb pData)
        {
            // Takes the same model type that ImportGLCodes returns and renders it to a byte array.
            var reportObj = new ExportGLCodes(pData);
            return reportObj.GetBytes();
        }

        [HttpPost("ChangeAllocationDates")]
        public async Task<bool> ChangeAllocationDates(List<AllocationModel> pAllocations, DateTime pFromDate, DateTime pToDate, int pActiveUserID)
        {
            // Moves the given allocations to the new date range for the active user and returns
            // the service's flag.
            var success = await BelraBex.Allocation.ChangeDates(pAllocations, pFromDate, pToDate, pActiveUserID);
            return success;
        }

        [HttpPost("LoadStockTransferHistory")]
        public async Task<List<StockTransferHistoryInfo>> LoadStockTransferHistory(StockTransferHistorySearchParams pSearchParams)
        {
            // Returns stock transfer history that matches the search parameters.
            var list = await BelraBex.GoodsOnHand.LoadStockTransferHistory(pSearchParams);
            return list;
        }

        [HttpPost("GetProductOnHandData")]
        public async Task<List<ProductGoodsOnHand>> GetProductOnHandData(int pStorageAreaID, List<int> pMasterProductIDs)
        {
            // Returns on-hand data for the listed master products in one storage area.
            var list = await BelraBex.GoodsOnHand.GetProductOnHandData(pStorageAreaID, pMasterProductIDs);
            return list;
        }

        [HttpPost("SaveStockTransferInfo")]
        public async Task<bool> SaveStockTransferInfo(StockTransferInfo pTransferInfo)
        {
            // The date stamp comes from Methods.GetCurrentDate on the server, not from the client.
            var success = await BelraBex.GoodsOnHand.SaveStockTransferInfo(pTransferInfo, Methods.GetCurrentDate());
            return success;
        }

        [HttpPost("SaveFavouriteReports")]
        public async Task<List<ReportStruct>> SaveFavouriteReports(List<ReportStruct> pFavouriteReports, int pUserID)
        {
            // Loads the user's stored favourites first, so only ReportFavorites is replaced and
            // the other loaded fields survive the save.
            var favorites = await BelraBex.SdlReportFavorites.LoadAll(pUserID);
            favorites.ReportFavorites = pFavouriteReports;
            favorites = await BelraBex.SdlReportFavorites.SaveAll(favorites, pUserID);
            // Returns the list from the saved object rather than the posted one.
            return favorites.ReportFavorites;
        }

        [HttpPost("SaveESDCategory")]
        public async Task<bool> SaveESDCategory(List<ESDCategory> pCategories)
        {
            // Saves the posted categories through the interfaces service.
            var result = await BelraBex.SdlInterfaces.SaveCategories(pCategories);
            return result;
        }

        [HttpPost("SendHotelService")]
        public async Task<bool> SendHotelService(List<SdhTransactionModel> pTransList)
        {
            // Sends the transactions through the VFMSESDInterface hotel services call and returns
            // its flag.
            var result = await BelraBex.VFMSESDInterface.HotelServices(pTransList);
            return result;
        }

        [HttpPost("CheckInESD")]
        public async Task<bool> CheckInESD(List<SdhReservationModel> pRes)
        {
            // Passes the reservations to the interface's check-in processing.
            var result = await BelraBex.VFMSESDInterface.ProcessCheckIn(pRes);
            return result;
        }

        [HttpPost("CheckOutESD")]
        public async Task<bool> CheckOutESD(List<SdhReservationModel> pRes)
        {
            // Passes the reservations to the interface's check-out.
            var result = await BelraBex.VFMSESDInterface.CheckOut(pRes);
            return result;
        }

        [HttpPost("AddCategoryToLinkTable")]
        public async Task<bool> AddCategoryToLinkTable(ESDCategory pCategory)
        {
            // Adds one category to the interface's link table.
            var result = await BelraBex.VFMSESDInterface.AddCategoryToLinkTable(pCategory);
            return result;
        }

        [HttpPost("GetRevenueSummaryReportDashboardData")]
        public async Task<DashboardRevenueModel> GetRevenueSummaryReportDashboardData(List<int> pProductType, bool pGross, DateTime pStartDate, DateTime pEndDate)
        {
            // pGross and the date range are forwarded unchanged to the revenue summary query for
            // the given product types.
            var result = await BelraBex.Dashboard.GetRevenueSummaryReportData(pProductType, pGross, pStartDate, pEndDate);
            return result;
        }

        [HttpPost("SaveUserTimeAndAttendance")]
        public async Task<List<TimeAndAttendanceModel>> SaveUserTimeAndAttendance(List<TimeAndAttendanceModel> pUserInfo, bool pUpdate, int pActiveUserID = -1)
        {
            // pActiveUserID defaults to -1 when the request omits it, and that value is forwarded
            // as is.
            var result = await BelraBex.TimeAndAttendance.SaveUserTimeAndAttendance(pUserInfo, pUpdate, pActiveUserID);
            return result;
        }

        [HttpPost("SavePosTab")]
        public async Task<SdhPosTabModel> SavePosTab(SdhPosTabModel pPosTab)
        {
            // Returns the model from Save, not the posted tab.
            var savedPosTab = await BelraBex.SdhPosTab.Save(pPosTab);
            return savedPosTab;
        }

        [HttpPost("DeletePOSRestaurants")]
        public async Task<bool> DeletePOSRestaurants(POSRestaurant pRestaurant)
        {
            // Deletes the given restaurant through the tablet POS interface and returns its flag.
            var result = await BelraBex.TabletPOSInterface.DeletePOSRestaurants(pRestaurant);
            return result;
        }

        [HttpPost("SavePOSRestaurants")]
        public async Task<bool> SavePOSRestaurants(List<POSRestaurant> pRestaurants)
        {
            // Saves the whole restaurant list in one service call.
            var result = await BelraBex.TabletPOSInterface.SavePOSRestaurants(pRestaurants);
            return result;
        }

        [HttpPost("SaveOnlineOrderingProductChange")]
        public async Task<bool> SaveOnlineOrderingProductChange(EditedOnlineOrderingProductStruct pProduct)
        {
            // Saves one edited online ordering product.
            var result = await BelraBex.GarletorOnlineOrderingProduct.SaveOnlineOrderingProductChange(pProduct);
            return result;
        }

        [HttpPost("SaveOnlineOrderingModifiers")]
        public async Task<bool> SaveOnlineOrderingModifiers(IEnumerable<SellingOptionsModel> pModifiers)
        {
            // Saves the modifiers in one call and returns the service's flag.
            var result = await BelraBex.GarletorOnlineOrderingProduct.SaveOnlineOrderingModifiers(pModifiers);
            return result;
        }

        [HttpPost("GetAcountingExportParamReportData")]
        public async Task<AccountingExportStruct> GetAcountingExportParamReportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            // Builds export report data for one reconciliation from the posted balances and export
            // date.
            var data = await BelraBex.SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported);
            return data;
        }

        [HttpPost("loadDayEnds")]
        public async Task<List<DayEndDataTableModel>> loadDayEnds(int pFrom, string pSpecialText)
        {
            // Forwards the start value and text filter to the day-end analysis load and returns
            // its rows.
            var result = await DayEndAnalysisClass.loadDayEnds(pFrom, pSpecialText);
            return result;
        }
    }
}
