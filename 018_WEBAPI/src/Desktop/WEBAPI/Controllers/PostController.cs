// using Infrastructure.Common.String_Extensions; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using WEBAPI.Attributes;
using Infrastructure.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Infrastructure.Common.Structs;
using BelraBex;
// using BelraBex.POS.EFT; (the namespace stands nowhere and nothing of it is used here)
// using Infrastructure.Common.Structs.POS; (no such namespace: nothing of it is used)
// using BelraBex.ExportsImportsHandlers.SdlExportFile; (the namespace stands nowhere and nothing of it is used here)
// using BelraBex.SdlCurrenceConvertor; (the namespace stands nowhere and nothing of it is used here)

namespace WEBAPI.Controllers
{
    // [Route("LordaliaServer/WEB")] (declared once, in WEBAPI/Controllers/PostController.cs)
    // [ApiController] (declared once, in WEBAPI/Controllers/PostController.cs)
    // [ReloadCache] (declared once, in WEBAPI/Controllers/PostController.cs)
    public partial class PostController : Controller
    {
        /// <summary>
        /// Most endpoints below pass their arguments to a static method and return its result
        /// unchanged. This one returns the flag from SdlContact.AddSurvey without checking it.
        /// </summary>
        [HttpPost("AddSurvey")]
        public async Task<bool> AddSurvey(Survey pSurvey)
        {
            bool saved = await SdlContact.AddSurvey(pSurvey);
            return saved;
        }
        /// <summary>
        /// The posted APIInfo is used as the search input. The matching list comes straight from
        /// SdlContact.SearchContacts.
        /// </summary>
        [HttpPost("SearchESPGuests")]
        public async Task<List<APIInfo>> SearchESPGuests(APIInfo pAPIInfo)
        {
            List<APIInfo> list = await SdlContact.SearchContacts(pAPIInfo);
            return list;
        }
        /// <summary>
        /// The whole list is saved in one call, and the returned flag comes directly from
        /// SdlContact.SaveESPGuests.
        /// </summary>
        [HttpPost("SaveESPGuests")]
        public async Task<bool> SaveESPGuests(List<APIInfo> pInfoList)
        {
            bool saved = await SdlContact.SaveESPGuests(pInfoList);
            return saved;
        }

        /// <summary>
        /// The contact IDs, the ID to keep as main contact and the acting user ID reach
        /// SdlContact.MergeContactInfo exactly as posted.
        /// </summary>
        [HttpPost("MergeContactInfo")]
        public async Task<bool> MergeContactInfo(List<int> pContactIDs, int pMainContactID, int pActiveUserID)
        {
            bool merged = await SdlContact.MergeContactInfo(pContactIDs, pMainContactID, pActiveUserID);
            return merged;
        }
        /// <summary>
        /// Product merges go through Tables.MergeProducts rather than SdlContact. pIsAccomodation
        /// and pActiveUserID are forwarded as given.
        /// </summary>
        [HttpPost("MergeProducts")]
        public async Task<bool> MergeProducts(List<MergedProducts> pProducts, int pMainProductID, bool pIsAccomodation, int pActiveUserID)
        {
            bool merged = await Tables.MergeProducts(pProducts, pMainProductID, pIsAccomodation, pActiveUserID);
            return merged;
        }
        /// <summary>
        /// The list of contact IDs and the acting user go to SdlContact.DeleteDatabaseContacts in
        /// one call, and its flag is returned.
        /// </summary>
        [HttpPost("DeleteDatabaseContacts")]
        public async Task<bool> DeleteDatabaseContacts(List<int> pContactIDs, int pActiveUserID)
        {
            bool deleted = await SdlContact.DeleteDatabaseContacts(pContactIDs, pActiveUserID);
            return deleted;
        }
        /// <summary>
        /// The response is whatever object SaveAutomatedCorrespondenceEntry returns, not the posted
        /// pEntry.
        /// </summary>
        [HttpPost("SaveAutomatedCorrespondenceEntry")]
        public async Task<AutomateWebCorrespondenceModel> SaveAutomatedCorrespondenceEntry(AutomateWebCorrespondenceModel pEntry)
        {
            AutomateWebCorrespondenceModel saved = await AutomateWebCorrespondence.SaveAutomatedCorrespondenceEntry(pEntry);
            return saved;
        }
        /// <summary>
        /// This endpoint takes no input. It always runs the ChargeRevenueCentre type with the three
        /// remaining arguments set to null, and it sends no body back.
        /// </summary>
        [HttpPost("DoAutomatedCorrespondence")]
        public async Task DoAutomatedCorrespondence()
        {
            await AutomateWebCorrespondence.DoAutomatedCorrespondence(AutomatedCorrespondenceType.ChargeRevenueCentre, null, null, null);
        }
        /// <summary>
        /// Unlike DoAutomatedCorrespondence, this reads the type, OldRes, NewRes and Trans from the
        /// posted struct and adds false as a fifth argument. It returns true whenever the call
        /// finishes without throwing.
        /// </summary>
        [HttpPost("DoWebsiteAutomatedCorrespondence")]
        public async Task<bool> DoWebsiteAutomatedCorrespondence(BackEndAutoamtedCorrespondenceStruct pData)
        {
            await AutomateWebCorrespondence.DoAutomatedCorrespondence(pData.AutomatedType, pData.OldRes, pData.NewRes, pData.Trans, false);
            return true;
        }
        /// <summary>
        /// The requested image IDs go to SdlImage.LoadOnlineImages, and the list it returns is sent
        /// back.
        /// </summary>
        [HttpPost("LoadOnlineVenueImages")]
        public async Task<List<VenueImageStruct>> LoadOnlineVenueImages(List<int> pImgIDs)
        {
            List<VenueImageStruct> images = await BelraBex.SdlImage.LoadOnlineImages(pImgIDs);
            return images;
        }
        /// <summary>
        /// SaveWebVenueImages returns an int, and that int is passed back unchanged.
        /// </summary>
        [HttpPost("SaveWebVenueImages")]
        public async Task<int> SaveWebVenueImages(VenueImageSaveStruct pSavedImage)
        {
            var images = await BelraBex.SdlVenueInfo.SaveWebVenueImages(pSavedImage);
            return images;
        }
        /// <summary>
        /// The posted invoice model is handed to SdhInvoice.UpdateInvoice, and its flag is
        /// returned.
        /// </summary>
        [HttpPost("UpdateInvoice")]
        public async Task<bool> UpdateInvoice(SdhInvoiceModel pInvoice)
        {
            bool saved = await BelraBex.SdhInvoice.UpdateInvoice(pInvoice);
            return saved;
        }
        /// <summary>
        /// This runs two steps: the same SearchInvoices query the SearchInvoices endpoint uses,
        /// then GetSearchInvoicesStruct over those results. The response is the struct form of
        /// exactly the invoices that matched pCriteria.
        /// </summary>
        [HttpPost("GetSearchInvoicesStruct")]
        public async Task<List<SearchInvoicesStruct>> GetSearchInvoicesStruct(Criteria pCriteria)
        {
            List<SdhInvoiceModel> searchInvoices = await BelraBex.SdhInvoiceSearch.SearchInvoices(pCriteria);
            List<SearchInvoicesStruct> struc = await BelraBex.SdhInvoiceSearch.GetSearchInvoicesStruct(searchInvoices);
            return struc;
           
        }
        /// <summary>
        /// This returns the raw invoice models for pCriteria, without the struct conversion done in
        /// GetSearchInvoicesStruct.
        /// </summary>
        [HttpPost("SearchInvoices")]
        public async Task<List<SdhInvoiceModel>> SearchInvoices(Criteria pCriteria)
        {
            List<SdhInvoiceModel> searchInvoices = await BelraBex.SdhInvoiceSearch.SearchInvoices(pCriteria);
            return searchInvoices;
        }
        /// <summary>
        /// Each transaction ID in the list has its commission paid, or written off when pIsWriteOff
        /// is true, and one activity is logged per ID.
        /// </summary>
        [HttpPost("AutoPayCommissionsList")]
        public async Task<bool> AutoPayCommissionsList(List<int> pTransIDs, string pReferenceText, bool pIsWriteOff, int pActiveUserID)
        {

            // A null or empty list does nothing and returns false. A false result therefore means
            // no IDs were given, not that a payment failed.
            if (pTransIDs != null && pTransIDs.Count > 0)
            {
                foreach (int transID in pTransIDs)
                {
                    // Calls are awaited one at a time, so IDs are handled in list order. For [5,
                    // 9] the code pays 5, logs, pays 9, logs, then returns true. The last argument
                    // is always 0.
                    await BelraBex.SdhCommissionTransactions.AutoPayComms(transID, pReferenceText, pIsWriteOff, pActiveUserID, 0);
                    // The log text depends on pIsWriteOff, and the entry is filed under
                    // ActivityCategory.Financial with 0 as the third argument. If any call throws,
                    // the IDs after it are never reached.
                    await BelraBex.SdlActivityLog.AddActivity(pIsWriteOff ? "User wrote off commission" : "User paid commission", ActivityCategory.Financial, 0, pActiveUserID);
                }
                // True means the list was non-empty and every pay and log call completed without
                // throwing.
                return true;
            }

            return false;
        }
        /// <summary>
        /// The posted struct is split into its OldInstances and NewInstances lists, and both are
        /// passed with pContactID to SdlProfiles.SaveInstanceValues.
        /// </summary>
        [HttpPost("SaveInstanceValues")]
        public async Task<bool> SaveInstanceValues(int pContactID, SavedContactIntanceStruct pInstances)
        {
            bool saved = await BelraBex.SdlProfiles.SaveInstanceValues(pContactID, pInstances.OldInstances, pInstances.NewInstances);
            return saved;
        }
        /// <summary>
        /// The bilker details and the row's contact ID go to SdhBilkers.UploadSavedBilkerInfo, and
        /// its success flag is returned.
        /// </summary>
        [HttpPost("UploadSavedBilkerInfo")]
        public async Task<bool> UploadSavedBilkerInfo(DisplayUndesirableMoreInfo pBilker, int pRowContactID)
        {
            bool success = await BelraBex.SdhBilkers.UploadSavedBilkerInfo(pBilker, pRowContactID);

            return success;
        }
        /// <summary>
        /// This returns the int from SdhBilkers.UploadContactBilkerInfo as is.
        /// </summary>
        [HttpPost("UploadContactBilkerInfo")]
        public async Task<int> UploadContactBilkerInfo(SdlContactModel pContact, int pActiveUserID)
        {
            int resSaved = await BelraBex.SdhBilkers.UploadContactBilkerInfo(pContact, pActiveUserID);
            return resSaved;
        }
        /// <summary>
        /// The products are tied to the reservation given by pResID. SaveCheckInAppProducts below
        /// saves the same kind of list keyed by pIsEGuest instead.
        /// </summary>
        [HttpPost("SaveCheckInAppProductsToReservation")]
        public async Task<bool> SaveCheckInAppProductsToReservation(List<CheckInAppProducts> pCheckInAppProducts, int pResID)
        {
            bool saved = await BelraBex.SdhReservationCheckIn.SaveCheckInAppProductsToReservation(pCheckInAppProducts, pResID);
            return saved;
        }
        /// <summary>
        /// The product list is saved with the pIsEGuest flag, and no reservation ID is involved.
        /// </summary>
        [HttpPost("SaveCheckInAppProducts")]
        public async Task<bool> SaveCheckInAppProducts(List<CheckInAppProducts> pCheckInAppProducts, bool pIsEGuest)
        {
            bool saved = await BelraBex.SdhReservationCheckIn.SaveCheckInAppProducts(pCheckInAppProducts, pIsEGuest);
            return saved;
        }
        /// <summary>
        /// This returns true whenever SaveCheckInAppFieldsData completes without throwing,
        /// regardless of what that call does.
        /// </summary>
        [HttpPost("SaveCheckInAppFieldsData")]
        public async Task<bool> SaveCheckInAppFieldsData(List<CheckInAppFieldsData> fieldsData, bool pIsEGuest)
        {
            await BelraBex.SdlVenueInfo.SaveCheckInAppFieldsData(fieldsData,pIsEGuest);
            return true;
        }
        /// <summary>
        /// One guest list is built for all the posted reservation IDs in a single call to
        /// SdlContact.GetPreCheckInContactsList.
        /// </summary>
        [HttpPost("GetPreCheckInContactsList")]
        public async Task<List<PreCheckInGuestListStruct>> GetPreCheckInContactsList(List<int> pResIDs)
        {

            List<PreCheckInGuestListStruct> guestList = await BelraBex.SdlContact.GetPreCheckInContactsList(pResIDs);

            return guestList;
        }
        /// <summary>
        /// SdlAccountingExports.PostToSummary is wrapped so the client gets a ResponseStruct
        /// instead of a tuple.
        /// </summary>
        [HttpPost("PostToSummary")]
        public async Task<ResponseStruct> PostToSummary(AccountingPostData pData)
        {
            // ID stays 0 and CaptionText stays empty in every response. Only Result and
            // MessageText are filled from the post call.
            var response = new ResponseStruct()
            {
                ID = 0,
                Result = false,
                CaptionText = string.Empty,
                MessageText = string.Empty,
            };



            // An empty export ID is passed in. The export ID returned in the tuple is not copied
            // into the response.
            var exportID = string.Empty;

            (bool postResult, string exportId, string msg) = await SdlAccountingExports.PostToSummary(pData, exportID);

            response.Result = postResult;
            response.MessageText = msg;

            return response;

        }
        /// <summary>
        /// The sub-category is saved through SubCategory.SaveWebCategory with the acting user, and
        /// the returned model is sent back.
        /// </summary>
        [HttpPost("SaveSubCategory")]
        public async Task<SubCategoryModel> SaveSubCategory(SubCategoryModel pSubCat,int pActiveUserID)
        {
             SubCategoryModel saveSubCategory =await SubCategory.SaveWebCategory(pSubCat, pActiveUserID);
            return saveSubCategory;
                
        }
        /// <summary>
        /// This is the sales counterpart of SaveSubCategory and goes through
        /// SalesSubCategory.SaveWebSalesSubCategory.
        /// </summary>
        [HttpPost("SaveSalesSubCategory")]
        public async Task<SalesSubCategoryModel> SaveSalesSubCategory(SalesSubCategoryModel pSubCat, int pActiveUserID)
        {
            SalesSubCategoryModel saveSalesSubCategory =await SalesSubCategory.SaveWebSalesSubCategory(pSubCat, pActiveUserID);
            return saveSalesSubCategory;

        }
        /// <summary>
        /// The accounting summary report is built in two steps: first the export data is loaded,
        /// then the report is produced from it.
        /// </summary>
        [HttpPost("GetCloseAndPostAccountingSummaryReport")]
        public async Task<AccountingSummaryExportModel> GetCloseAndPostAccountingSummaryReport(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported, bool pDisplayRevCentres)
        {
            // The report type is set on the posted balances before either call. Both
            // GetAccountingExportData and AccountingSummaryExportPrintReport therefore see
            // AccountingSummaryExport, whatever the client sent.
            pBalances.ReportAccountingType = ReportAccountingType.AccountingSummaryExport;
            var postStruct = await SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported);
            // This print step is not awaited. It receives the loaded data together with pReconID,
            // the report type and pDisplayRevCentres.
            var value = BelraBex.DayEndAnalysisClass.AccountingSummaryExportPrintReport(postStruct, pReconID, pBalances.ReportAccountingType, pDisplayRevCentres);
            return value;
        }

        /// <summary>
        /// All nine parameters are passed straight to DayEndAnalysisClass, and the sub-rows it
        /// returns are sent back.
        /// </summary>
        [HttpPost("GetCloseAndPostAccountingSummarySubItems")]
        public async Task<List<AccountingSummaryExportRow>> GetCloseAndPostAccountingSummarySubItems(AccountingSummaryExportRow pItem, int pReconID, DateTime pCloseDate, decimal pClosingBalance, string pDebtor, decimal pOpeningBalance, DateTime pPrevCloseDate, DateTime pDateExported, bool pDisplayRevCentres)
        {
            var list =await BelraBex.DayEndAnalysisClass.GetCloseAndPostAccountingSummarySubItems(pItem, pReconID, pCloseDate, pClosingBalance, pDebtor, pOpeningBalance, pPrevCloseDate, pDateExported, pDisplayRevCentres);
            return list;
        }
        /// <summary>
        /// This returns true once the transfer call completes without throwing.
        /// </summary>
        [HttpPost("TransferAccommTransToGroup")]
        public async Task<bool> TransferAccommTransToGroup(SdhReservationModel pRes, int pActiveUserID)
        {
            await BelraBex.SdhTransaction.TransferAccommTransToGroup(pRes, pActiveUserID);
            return true;
        }
        /// <summary>
        /// This uses the SendSMS overload that takes a prepared SMSModel plus an explicit name and
        /// number.
        /// </summary>
        [HttpPost("SendSMS")]
        public async Task<bool> SendSMS(SMSModel pMessage, int pActiveUserID, string pName, string pNumber)
        {
            bool result = await BelraBex.GuestOnlineAccount.SendSMS(pMessage, pActiveUserID, pName, pNumber);
            return result;
        }
        /// <summary>
        /// This uses the other SendSMS overload, which takes the reservation and plain message text
        /// instead of an SMSModel.
        /// </summary>
        [HttpPost("SendLegacySMS")]
        public async Task<bool> SendLegacySMS(SdhReservationModel pRes, string pMessage, int pActiveUserID)
        {
            bool result = await BelraBex.GuestOnlineAccount.SendSMS(pRes, pMessage, pActiveUserID);
            return result;
        }
        /// <summary>
        /// The message body, the contact ID and the contact list go to SMSMessage.GetSMSMessage,
        /// and the built SMSModel is returned.
        /// </summary>
        [HttpPost("LoadSMSMessage")]
        public async Task<SMSModel> LoadSMSMessage(int pActiveUserID, string pBody, int pContactID, List<SdlContactModel> pContacts)
        {
            SMSModel message = await BelraBex.SMSMessage.GetSMSMessage(pActiveUserID, pBody, pContactID, pContacts);
            return message;
        }
        /// <summary>
        /// The response is the model returned by SdlReservationStatus.Save.
        /// </summary>
        [HttpPost("SaveReservationStatus")]
        public async Task<SdlReservationStatusModel> SaveReservationStatus(SdlReservationStatusModel pResStatus)
        {
            SdlReservationStatusModel saved = await BelraBex.SdlReservationStatus.Save(pResStatus);
            return saved;
        }
        /// <summary>
        /// The response is the model returned by SdhTerminal.Save.
        /// </summary>
        [HttpPost("SaveTerminal")]
        public async Task<SdhTerminalModel> SaveTerminal(SdhTerminalModel pTerminal)
        {
            SdhTerminalModel saved = await BelraBex.SdhTerminal.Save(pTerminal);
            return saved;
        }
        /// <summary>
        /// Only the posted product's ProductID reaches MayDeactivate; its other fields are not
        /// used.
        /// </summary>
        [HttpPost("MayDeactivateProduct")]
        public async Task<bool> MayDeactivateProduct(SdhProductModel pProduct)
        {
            bool check = await BelraBex.SdhProduct.MayDeactivate(pProduct.ProductID);
            return check;
            
        }
        /// <summary>
        /// The response is the model returned by StorageArea.Save.
        /// </summary>
        [HttpPost("SaveStorageArea")]
        public async Task<StorageAreaModel> SaveStorageArea(StorageAreaModel pStorage)
        {
            StorageAreaModel saved = await BelraBex.StorageArea.Save(pStorage);
            return saved;
        }
        /// <summary>
        /// The response is the model returned by SellingOptions.Save.
        /// </summary>
        [HttpPost("SaveSellingOption")]
        public async Task<SellingOptionsModel> SaveSellingOption(SellingOptionsModel pOption)
        {
            SellingOptionsModel saved = await BelraBex.SellingOptions.Save(pOption);
            return saved;
        }
        /// <summary>
        /// The product is saved through SaveWebProduct with the acting user, and the returned model
        /// is sent back.
        /// </summary>
        [HttpPost("SaveProduct")]
        public async Task<SdhProductModel> SaveProduct(SdhProductModel pProduct, int pActiveUserID)
        {
            SdhProductModel saved = await BelraBex.SdhProduct.SaveWebProduct(pProduct, pActiveUserID);
            return saved;
        }
        /// <summary>
        /// Only the ID of the saved product type is returned, not the full model.
        /// </summary>
        [HttpPost("SaveProductType")]
        public async Task<int> SaveProductType(SdhProductTypeModel pProductType, int pActiveUserID)
        {
            var saved = await BelraBex.SdhProductType.SaveWebProductType(pProductType, pActiveUserID);
            return saved.ProductTypeID;
        }
        /// <summary>
        /// As with SaveProductType, only SalesProductTypeID is returned from the saved model.
        /// </summary>
        [HttpPost("SaveSalesProductType")]
        public async Task<int> SaveSalesProductType(SalesProductTypeModel pSalesProductType, int pActiveUserID)
        {
            var saved = await BelraBex.SalesProductType.SaveWebSalesProductType(pSalesProductType, pActiveUserID);
            return saved.SalesProductTypeID;
        }
        /// <summary>
        /// The response is the model returned by SdlConferenceType.Save.
        /// </summary>
        [HttpPost("SaveConferenceType")]
        public async Task<SdlConferenceTypeModel> SaveConferenceType(SdlConferenceTypeModel pConferenceType)
        {
            SdlConferenceTypeModel saved = await BelraBex.SdlConferenceType.Save(pConferenceType);
            return saved;
        }

        /// <summary>
        /// The setup is saved with the acting user, and SdhConferenceSetup.Save returns the model
        /// sent back.
        /// </summary>
        [HttpPost("SaveConferenceSetup")]
        public async Task<SdhConferenceSetupModel> SaveConferenceSetup(SdhConferenceSetupModel pModel, int pActiveUserID)
        {
            SdhConferenceSetupModel saved = await BelraBex.SdhConferenceSetup.Save(pModel, pActiveUserID);
            return saved;
        }
        /// <summary>
        /// The whole display-sequence list is handed over in one call, and its flag is returned.
        /// </summary>
        [HttpPost("SetConfSetupTypeDispSequence")]
        public async Task<bool> SetConfSetupTypeDispSequence(List<ConferenceDisplaySequence> pConferenceDisplaySequence)
        {
            bool saved = await BelraBex.SdhConferenceSetup.SetConfSetupTypeDispSequence(pConferenceDisplaySequence);
            return saved;
        }

        /// <summary>
        /// Menu items are saved through the same SdhConferenceSetup class, using SaveMenuItem.
        /// </summary>
        [HttpPost("SaveConferenceMenuItem")]
        public async Task<SdhConferenceMenuItemModel> SaveConferenceMenuItem(SdhConferenceMenuItemModel pMenuItem)
        {
            SdhConferenceMenuItemModel saved = await BelraBex.SdhConferenceSetup.SaveMenuItem(pMenuItem);
            return saved;
        }
        /// <summary>
        /// The response is the model returned by POSInterfaceInfo.SaveInfo.
        /// </summary>
        [HttpPost("SavePOSInterfaceInfo")]
        public async Task<POSInteraceInfoModel> SavePOSInterfaceInfo(POSInteraceInfoModel pModel)
        {
            POSInteraceInfoModel posInterfaceInfo = await BelraBex.POSInterfaceInfo.SaveInfo(pModel);
            return posInterfaceInfo;
        }
        /// <summary>
        /// The fully qualified TelSetupFormInfo type is used for both the input and the output, and
        /// pActiveVenueID is passed alongside it.
        /// </summary>
        [HttpPost("SaveTelSetup")]
        public async Task<Infrastructure.Common.Structs.TelSetupFormInfo> SaveTelSetup(Infrastructure.Common.Structs.TelSetupFormInfo pModel, int pActiveVenueID)
        {
            Infrastructure.Common.Structs.TelSetupFormInfo teleSetup = await BelraBex.SdlInterfaces.SaveTelSetup(pModel, pActiveVenueID);
            return teleSetup;
        }
        /// <summary>
        /// When no pActiveUserID is supplied it defaults to -1, and that value is passed on to
        /// SdlPaymentType.Save.
        /// </summary>
        [HttpPost("SavePaymentType")]
        public async Task<SdlPaymentTypeModel> SavePaymentType(SdlPaymentTypeModel pPayType, int pActiveUserID =-1)
        {
            SdlPaymentTypeModel payType = await BelraBex.SdlPaymentType.Save(pPayType,pActiveUserID);
            return payType;
        }
        /// <summary>
        /// Meal categories are saved through GarletorMealCategory.
        /// </summary>
        [HttpPost("SaveMealCategory")]
        public async Task<SdlMealCategoryModel> SaveMealCategory(SdlMealCategoryModel pMealCategory)
        {
            SdlMealCategoryModel saved = await BelraBex.GarletorMealCategory.Save(pMealCategory);
            return saved;
        }

        /// <summary>
        /// Payment devices are saved through GarletorPaymentDevices.
        /// </summary>
        [HttpPost("SavePaymentDevice")]
        public async Task<SdlPaymentDevicesModel> SavePaymentDevice(SdlPaymentDevicesModel pPaymentDevice)
        {
            SdlPaymentDevicesModel saved = await BelraBex.GarletorPaymentDevices.Save(pPaymentDevice);
            return saved;
        }
        /// <summary>
        /// The revenue details and pAllocateID go to SdhTransaction.SaveRevenueDetails, and its
        /// flag is returned.
        /// </summary>
        [HttpPost("SaveRevenueDetails")]
        public async Task<bool> SaveRevenueDetails (RevenueDetails pRevenueCentre,int pAllocateID)
        {
            bool saved = await BelraBex.SdhTransaction.SaveRevenueDetails(pRevenueCentre, pAllocateID);
            return saved;
        }
        /// <summary>
        /// The full projection list and pRevID go to TableSetup.ImportRevenueProjections in one
        /// call.
        /// </summary>
        [HttpPost("ImportRevenueProjections")]
        public async Task<bool> ImportRevenueProjections(List<RevenueStruct> pRevenueList, int pRevID)
        {
            bool imported = await BelraBex.TableSetup.ImportRevenueProjections(pRevenueList, pRevID);
            return imported;
        }
        /// <summary>
        /// pTaxID is passed separately from the TaxInfo body, together with the acting user.
        /// </summary>
        [HttpPost("SaveTaxInfo")]
        public async Task<TaxInfo> SaveTaxInfo(int pTaxID, TaxInfo pTaxInfo, int pActiveUserID)
        {
            TaxInfo saved = await BelraBex.SdhTaxes.Save(pTaxID, pTaxInfo, pActiveUserID);
            return saved;
        }
        /// <summary>
        /// pTaxIDs is a single string forwarded unparsed. The int returned by SaveLevyAndTaxInfo is
        /// sent back.
        /// </summary>
        [HttpPost("SaveLevies")]
        public async Task<int> SaveLevies(LevyInfo pLevyInfo, int pActiveUserID, string pTaxIDs)
        {
            int saved = await BelraBex.SdhLevies.SaveLevyAndTaxInfo(pLevyInfo, pActiveUserID, pTaxIDs);
            return saved;
        }
        /// <summary>
        /// The response is the model returned by SdhProductStatus.Save.
        /// </summary>
        [HttpPost("SaveProductStatus")]
        public async Task<SdhProductStatusModel> SaveProductStatus(SdhProductStatusModel pProductStatus)
        {
            SdhProductStatusModel saved = await BelraBex.SdhProductStatus.Save(pProductStatus);
            return saved;
        }
        /// <summary>
        /// pActiveUserID defaults to -1. The parameter is overwritten with the saved model, which
        /// is what gets returned.
        /// </summary>
        [HttpPost("SaveExpenseType")]
        public async Task<SdlExpenseTypeModel> SaveExpenseType(SdlExpenseTypeModel pExpenseType, int pActiveUserID = -1)
        {
            pExpenseType = await BelraBex.SdlExpenseType.Save(pExpenseType, pActiveUserID);
            return pExpenseType;
        }
        /// <summary>
        /// All entries are saved in one call, and its flag is returned.
        /// </summary>
        [HttpPost("SaveAutomateEntries")]
        public async Task<bool> SaveAutomateEntries(List<AutomateEntry> pAutomateEntries)
        {
            bool result = await BelraBex.AutomateCorrespondence.SaveAutomateEntries(pAutomateEntries);
            return result;
        }
        /// <summary>
        /// This uses SdlVenueInfo.SaveOnline. Unlike SaveVenueInfo below, it leaves SdlCache
        /// untouched.
        /// </summary>
        [HttpPost("SaveVenueInfoModel")]
        public async Task<SdlVenueInfoModel> SaveVenueInfoModel(SdlVenueInfoModel pVenueInfoModel)
        {
            SdlVenueInfoModel vmodel = await BelraBex.SdlVenueInfo.SaveOnline(pVenueInfoModel);
            return vmodel;
        }
        /// <summary>
        /// The first argument is fixed at false, and only the posted struct varies between calls.
        /// </summary>
        [HttpPost("GetWebVerificationTransactions")]
        public async Task<List<VerifyTransactionsStruct>> GetWebVerificationTransactions(TransactionsVerifyStruct pTransVerify)
        {
            List<VerifyTransactionsStruct> verTransaction = await BelraBex.SdhDebtor.GetWebVerificationTransactions(false, pTransVerify);
            return verTransaction;
        }
        /// <summary>
        /// The currency is saved with the acting user, and the returned model is sent back.
        /// </summary>
        [HttpPost("SaveCurrency")]
        public async Task<SdhCurrencyModel> SaveCurrency(SdhCurrencyModel pCurrency, int pActiveUserID)
        {
            SdhCurrencyModel saved = await BelraBex.SdhCurrency.Save(pCurrency, pActiveUserID);
            return saved;
        }
        /// <summary>
        /// The whole currency model, not just an ID, is passed to SdhCurrency.Delete.
        /// </summary>
        [HttpPost("DeleteCurrency")]
        public async Task<bool> DeleteCurrency(SdhCurrencyModel pCurrency, int pActiveUserID)
        {
            bool deleted = await BelraBex.SdhCurrency.Delete(pCurrency, pActiveUserID);
            return deleted;
        }
        /// <summary>
        /// pAutoCancelActivated is passed next to the model, and the model that Save returns is
        /// sent back.
        /// </summary>
        [HttpPost("SaveAutoCancelReservationsData")]
        public async Task<AutoCancelReservationsModel> SaveAutoCancelReservationsData(AutoCancelReservationsModel pAutoCancelReservationData, bool pAutoCancelActivated)
        {
            AutoCancelReservationsModel savedData = await BelraBex.AutoCancelReservations.Save(pAutoCancelReservationData, pAutoCancelActivated);
            return savedData;
        }
        /// <summary>
        /// The venue info is saved, and the cached active venue is kept in step when it is the one
        /// that changed.
        /// </summary>
        [HttpPost("SaveVenueInfo")]
        public async Task<SdlVenueInfoModel> SaveVenueInfo(SdlVenueInfoModel pVenueInfo)
        {
            pVenueInfo = await BelraBex.SdlVenueInfo.Save(pVenueInfo);

            // The cache is replaced only when the save reports Saved and the saved VenueID matches
            // the active venue. Because && short-circuits, SdlCache.ActiveVenue is not read when
            // Saved is false, and saving another venue leaves the cache as it was.
            if (pVenueInfo.Saved && SdlCache.ActiveVenue.VenueID == pVenueInfo.VenueID)
            {
                SdlCache.ActiveVenue = pVenueInfo;
            }

            return pVenueInfo;
        }

        /// <summary>
        /// This sets up a venue and then issues its signing key. AllowAnonymous lets it run without
        /// an authenticated caller.
        /// </summary>
        [HttpPost("InstallVenue")]
        [AllowAnonymous]
        public async Task<string> InstallVenue(int pVenueID, string pVenueName, List<SetupDB.RoomType> pRoomTypes)
        {
            // A venue that already has a non-blank signing key gets an empty string back, and
            // SetupDB.Install is not run for it.
            string signingKey = await BelraBex.SdlVenueSecurity.GetSigningKey(pVenueID);

            if (!string.IsNullOrWhiteSpace(signingKey))
            {
                return string.Empty;
            }

            // A new SetupDB is created for each call, and Install receives the venue ID, the name
            // and the room types.
            var setupDatabase = new SetupDB();
            var success = await setupDatabase.Install(pVenueID, pVenueName, pRoomTypes);

            // Saving the key on the database
            // Since we have a successful entry on the database
            if (!success)
            {
                // A failed install also returns an empty string and generates no key. The same
                // empty response therefore covers both the already-keyed case and the failed case.
                return string.Empty;
            }

            // A key is generated and saved only after Install succeeds. The response is whatever
            // SaveSigningKey returns, with false passed as its third argument.
            string signingKeyResponse = await BelraBex.SdlVenueSecurity.SaveSigningKey(pVenueID, BelraBex.SdlVenueSecurity.GenerateSigningKey(), false);


            return signingKeyResponse;
        }

    }
}
