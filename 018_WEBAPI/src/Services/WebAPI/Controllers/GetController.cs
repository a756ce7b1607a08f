/*
 * Exposes a set of HTTP GET endpoints, each of which binds request parameters and hands them to a
 * static method on a domain class, returning that method's result as the response body. Most
 * actions are direct async pass-throughs, so any exception from the domain layer reaches the
 * framework. Only GetPerUnitPrice1 catches errors: it logs them and returns an empty list. A few
 * actions do work of their own: GetPerUnitPrice1 runs a pricing generator and reads its filled
 * list, GetSubCategory and PMSCountries read the in-memory SdlCache, and the two ResponseStruct
 * actions repackage an out value or a tuple.
 */
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using BelraBex;
using BelraBex.SHD;

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        /// <summary>
        /// Simple parameters such as pOrderNo and pActiveUserID are bound by name from the request.
        /// The bool from PurchaseOrderDetails.Cancel is returned unchanged, and no try/catch wraps
        /// it.
        /// </summary>
        [HttpGet]
        [Route("CancelPurchaseOrder")]
        public async Task<bool> CancelPurchaseOrder(string pOrderNo, int pActiveUserID)
        {
            return await PurchaseOrderDetails.Cancel(pOrderNo, pActiveUserID);
        }


        /// <summary>
        /// pQty defaults to 1 when the request omits it. The other parameters have no defaults, so
        /// binding fills any missing value type with its default, such as 0, false or
        /// DateTime.MinValue.
        /// </summary>
        [HttpGet]
        [Route("GetPerUnitPrice1")]
        public async Task<List<Infrastructure.Common.Models.SdhTransactionModel>> GetPerUnitPrice1(string pTerminalID, int pRateNameID, int pProductID, DateTime pEffectiveDate, bool pSummarise, int pResID, int pCustomRateID, decimal pRepeatPrice, Int16 pQty = 1)
        {
            try
            {
                // A new generator is built for each request and tied to the terminal ID, so charge
                // lists from concurrent calls are never mixed.
                SdhTransactionGenerate tranGenerate = new SdhTransactionGenerate(pTerminalID);
                // The argument order here differs from the action's signature: pQty comes before
                // pRepeatPrice, and the trailing 0 and false are fixed for every call made through
                // this endpoint.
                await tranGenerate.GetPerUnitPrice(pRateNameID, pProductID, pEffectiveDate, pSummarise, pResID, pCustomRateID, pQty, pRepeatPrice, 0, false);
                // GetPerUnitPrice fills mChargeTransactions instead of returning the charges, so
                // this read must come after the await above completes.
                return tranGenerate.mChargeTransactions;
            }
            catch (Exception ex)
            {
                // The error is logged against the venue ID from SdlCache.ActiveVenue with the
                // Error log type and _mURL. If that cache lookup itself throws, the exception
                // leaves the catch block.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, _mURL, ex, false);
                // A failure returns the same empty list as a successful run that produced no
                // charges, so callers cannot tell the two apart from the body alone.
                return [];
            }
        }


        [HttpGet]
        [Route("GetAccountNumber")]
        public async Task<string> GetAccountNumber(int pAccountID)
        {
            return await GarletorAccount.GetAccountNumber(pAccountID);
        }



        /// <summary>
        /// The contact-maintenance lookups below (cleanable, mergable, deletable) take no
        /// parameters and return whatever list SdlContact builds.
        /// </summary>
        [HttpGet]
        [Route("GetCleanableContacts")]
        public async Task<List<CleanableContacts>> GetCleanableContacts()
        {
            return await SdlContact.GetCleanableContacts();
        }


        [HttpGet]
        [Route("GetCheckInReservationExtras")]
        public async Task<List<CheckInAppProducts>> GetCheckInReservationExtras(int pResID)
        {
            return await SdhTransaction.GetCheckInReservationExtras(pResID);
        }


        [HttpGet]
        [Route("UpdateTaxPercentages")]
        public async Task<bool> UpdateTaxPercentages(DateTime pDate, int pTaxID, string pNewTaxPercentage, string pNewLongTaxPercentage, int pActiveUserID)
        {
            return await SdhTaxes.UpdateTaxPercentages(pDate, pTaxID, pNewTaxPercentage, pNewLongTaxPercentage, pActiveUserID);
        }




        [HttpGet]
        [Route("GetMergableAccounts")]
        public async Task<List<MergableAccounts>> GetMergableAccounts(bool pHideInactives)
        {
            return await GarletorAccount.GetMergableAccounts(pHideInactives);
        }


        [HttpGet]
        [Route("GetMergableContacts")]
        public async Task<List<MergableContacts>> GetMergableContacts()
        {
            return await SdlContact.GetMergableContacts();
        }


        /// <summary>
        /// This returns the MergableContacts type just as GetMergableContacts does, but it comes
        /// from a different SdlContact query.
        /// </summary>
        [HttpGet]
        [Route("GetDeletableContacts")]
        public async Task<List<MergableContacts>> GetDeletableContacts()
        {
            return await SdlContact.GetDeletableContacts();
        }


        /// <summary>
        /// This action is synchronous and blocks the request thread for the whole query, unlike
        /// GetMainMergableProducts below, which awaits.
        /// </summary>
        [HttpGet]
        [Route("GetMergableProducts")]
        public List<MergedProducts> GetMergableProducts(bool pIsAccomodation)
        {
            return SdhProduct.GetMergableProducts(pIsAccomodation);
        }


        [HttpGet]
        [Route("GetMainMergableProducts")]
        public async Task<List<MergedProducts>> GetMainMergableProducts(bool pIsAccomodation)
        {
            return await SdhProduct.GetMainMergableProducts(pIsAccomodation);
        }


        /// <summary>
        /// pAccountingType arrives as an enum value bound from the request and is passed on
        /// together with the reconciliation ID and total.
        /// </summary>
        [HttpGet]
        [Route("GetXeroDepAllocatedAndOutstanding")]
        public async Task<DepAppliedAndOutstandingStruct> GetXeroDepAllocatedAndOutstanding(Infrastructure.Common.Enums.ReportAccountingType pAccountingType, int pReconID, decimal pTotal)
        {
            return await DayEndAnalysisClass.GetXeroDepAllocatedAndOutstanding(pAccountingType, pReconID, pTotal);
        }


        /// <summary>
        /// The online and MOTO checks differ only in the flag passed to BankingActive: false here
        /// and true in IsActivatedForMotoPayments.
        /// </summary>
        [HttpGet]
        [Route("IsActivatedForOnlinePayments")]
        public bool IsActivatedForOnlinePayments(int pVenueID)
        {
            return PMS2SHD.BankingActive(false);

        }


        [HttpGet]
        [Route("IsActivatedForMotoPayments")]
        public bool IsActivatedForMotoPayments(int pVenueID)
        {
            return PMS2SHD.BankingActive(true);

        }


        /// <summary>
        /// The profile class and instance actions below bind each argument explicitly from the
        /// query string with [FromQuery] and return the bool produced by SdlProfiles.
        /// </summary>
        [HttpGet]
        [Route("InsertClass")]
        public async Task<bool> InsertClass([FromQuery] string pName)
        {
            return await SdlProfiles.InsertClass(pName);
        }

        [HttpGet]
        [Route("InsertInstance")]
        public async Task<bool> InsertInstance([FromQuery] string pName, [FromQuery] int pClassID)
        {
            return await SdlProfiles.InsertInstance(pName, pClassID);
        }

        [HttpGet]
        [Route("Class_Rename")]
        public async Task<bool> Class_Rename([FromQuery] int pClassID, [FromQuery] string pName)
        {
            return await SdlProfiles.Class_Rename(pClassID, pName);
        }

        [HttpGet]
        [Route("Instance_Rename")]
        public async Task<bool> Instance_Rename([FromQuery] int pInstanceID, [FromQuery] string pName)
        {
            return await SdlProfiles.Instance_Rename(pInstanceID, pName);
        }


        /// <summary>
        /// pMulti is forwarded as given for the chosen class. What the flag changes is decided
        /// inside SdlProfiles.Class_ChangeMulti.
        /// </summary>
        [HttpGet]
        [Route("Class_ChangeMulti")]
        public async Task<bool> Class_ChangeMulti([FromQuery] int pClassID, [FromQuery] bool pMulti)
        {
            return await SdlProfiles.Class_ChangeMulti(pClassID, pMulti);
        }

        [HttpGet]
        [Route("Class_Delete")]
        public async Task<bool> Class_Delete([FromQuery] int pClassID)
        {
            return await SdlProfiles.Class_Delete(pClassID);
        }

        [HttpGet]
        [Route("Instance_Delete")]
        public async Task<bool> Instance_Delete([FromQuery] int pInstanceID)
        {
            return await SdlProfiles.Instance_Delete(pInstanceID);
        }


        [HttpGet]
        [Route("DeleteAutomateCorrespondenceEntry")]
        public async Task<bool> DeleteAutomateCorrespondenceEntry(int pEntryID)
        {
            return await AutomateWebCorrespondence.DeleteAutomateCorrespondenceEntry(pEntryID);
        }



        /// <summary>
        /// AutomatedCorrespondenceType.None is always passed as the LoadAll argument, so this route
        /// exposes no way to choose another type.
        /// </summary>
        [HttpGet]
        [Route("GetAutomatedCorrespondenceList")]
        public async Task<List<Infrastructure.Common.Models.AutomateWebCorrespondenceModel>> GetAutomatedCorrespondenceList()
        {
            return await AutomateWebCorrespondence.LoadAll(Infrastructure.Common.Enums.AutomatedCorrespondenceType.None);
        }


        /// <summary>
        /// This runs in two stages. The casual-invoice search over the date range runs first, and
        /// its model list is then converted into SearchInvoicesStruct rows by a second awaited
        /// call.
        /// </summary>
        [HttpGet]
        [Route("GetCasualInvoices")]
        public async Task<List<SearchInvoicesStruct>> GetCasualInvoices(DateTime pStartDate, DateTime pEndDate)
        {
            List<Infrastructure.Common.Models.SdhInvoiceModel> tmpList = await SdhInvoiceSearch.SearchCasualInvoices(pStartDate, pEndDate);

            return await SdhInvoiceSearch.GetSearchInvoicesStruct(tmpList);
        }


        [HttpGet]
        [Route("LoadCommissions")]
        public async Task<Infrastructure.Common.Models.SdhCommissionTransactionsModel> LoadCommissions(int pAccountID)
        {
            return await SdhCommissionTransactions.GetTransactions(pAccountID);
        }


        /// <summary>
        /// The route takes month, year and rate name, but Load expects the rate name ID first. For
        /// example, ?pMonth=3&amp;pRateNameID=7 becomes Load(7, 3, pYear).
        /// </summary>
        [HttpGet]
        [Route("LoadAllMonthRates1")]
        public async Task<Infrastructure.Common.Models.SdhMonthRatesModel> LoadAllMonthRates1(int pMonth, int pYear, int pRateNameID)
        {
            return await SdhMonthRates.Load(pRateNameID, pMonth, pYear);
        }


        /// <summary>
        /// This uses the same reordering as LoadAllMonthRates1, with product and product type IDs
        /// appended to narrow the Load call.
        /// </summary>
        [HttpGet]
        [Route("LoadAllMonthRates3")]
        public async Task<Infrastructure.Common.Models.SdhMonthRatesModel> LoadAllMonthRates3(int pMonth, int pYear, int pRateNameID, int pProductID, int pProductTypeID)
        {
            return await SdhMonthRates.Load(pRateNameID, pMonth, pYear, pProductID, pProductTypeID);
        }


        /// <summary>
        /// ActiveTerminalID has no p prefix, unlike the other parameters, so the query key must be
        /// spelled exactly ActiveTerminalID.
        /// </summary>
        [HttpGet]
        [Route("GetReservationRatePrice")]
        public async Task<string> GetReservationRatePrice(int pResID, string ActiveTerminalID)
        {
            return await SdhTransaction.GetReservationRatePrice(pResID, ActiveTerminalID);
        }

        /// <summary>
        /// Both the contact ID and the contact's venue ID are forwarded, so the same contact ID can
        /// be looked up per venue.
        /// </summary>
        [HttpGet]
        [Route("GetOnlineContactBilkerInfo")]
        public async Task<DisplayUndesirableMoreInfo> GetOnlineContactBilkerInfo(int pContactID, int pContactVenueID)
        {
            return await SdhBilkers.GetOnlineContactBilkerInfo(pContactID, pContactVenueID);
        }

        [HttpGet]
        [Route("LoadInstances")]
        public async Task<List<ProfileInstance>> LoadInstances([FromQuery] int pClassID)
        {
            return await SdlProfiles.LoadInstances(pClassID);
        }

        /// <summary>
        /// This returns only integer values for the contact, not full ProfileInstance objects as
        /// LoadInstances does.
        /// </summary>
        [HttpGet]
        [Route("LoadInstanceValues")]
        public async Task<List<int>> LoadInstanceValues([FromQuery] int pContactID)
        {   
            return await SdlProfiles.LoadInstanceValues(pContactID);
        }

        /// <summary>
        /// PostInterfaceReservation and PostInterfaceAccount share the same four arguments and
        /// differ only in which SdhPosTab method they call.
        /// </summary>
        [HttpGet]
        [Route("PostInterfaceReservation")]
        public async Task<bool> PostInterfaceReservation(bool pIsTelephone,  int pTag,int pPosTelID, int pActiveUserID)
        {
            return await SdhPosTab.PostInterfaceReservation(pIsTelephone, pTag, pPosTelID, pActiveUserID);
        }


        [HttpGet]
        [Route("PostInterfaceAccount")]
        public async Task<bool> PostInterfaceAccount(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID)
        {
            return await SdhPosTab.PostInterfaceAccount(pIsTelephone, pTag, pPosTelID, pActiveUserID);
        }


        /// <summary>
        /// The two list actions below mirror the posting pair above, taking pIsTelephone and
        /// pPosTelID without a user ID.
        /// </summary>
        [HttpGet]
        [Route("GetInterfacePostAccountList")]
        public async Task<List<InterfaceAccountsPostStruct>> GetInterfacePostAccountList(bool pIsTelephone,int pPosTelID)
        {
            return await SdhPosTab.GetInterfacePostAccountList(pIsTelephone,pPosTelID);
        }


        [HttpGet]
        [Route("GetInterfacePostResersList")]
        public async Task<List<InterfaceResersPostStruct>> GetInterfacePostResersList(bool pIsTelephone, int pPosTelID)
        {
            return await SdhPosTab.GetInterfacePostResersList(pIsTelephone, pPosTelID);
        }

        [HttpGet]
        [Route("GetTELInterfaceList")]
        public async Task<List<TELInterfaceStruct>> GetTELInterfaceList(DateTime pFilterDate, bool pUnpostedChecked)
        {
            return await SdhPosTab.GetTELInterfaceList(pFilterDate, pUnpostedChecked);
        }


        /// <summary>
        /// pPOSSocketInterface is supplied by the caller here. GetIsPosSocket reports the
        /// server-side value through SdhPosTab.IsPosSocket.
        /// </summary>
        [HttpGet]
        [Route("GetPOSInterfaceList")]
        public async Task<POSInterfaceStructWrapper> GetPOSInterfaceList(DateTime pFilterDate, bool pPOSSocketInterface, bool pUnpostedChecked)
        {
            return await SdhPosTab.GetPOSInterfaceList(pFilterDate, pPOSSocketInterface, pUnpostedChecked);
        }


        [HttpGet]
        [Route("ClearPOSInterfaceFiles")]
        public async Task<bool> ClearPOSInterfaceFiles()
        {
            return await SdhPosTab.ClearPOSInterfaceFiles();
        }

        /// <summary>
        /// The route is GetIsPosSocket while the domain method is IsPosSocket, so searches by name
        /// need both spellings.
        /// </summary>
        [HttpGet]
        [Route("GetIsPosSocket")]
        public async Task<bool> GetIsPosSocket()
        {
            return await SdhPosTab.IsPosSocket();
        }


        [HttpGet]
        [Route("LoadUnpostedESDReservations")]
        public async Task<List<Infrastructure.Common.Models.UnpostedReservationsModel>> LoadUnpostedESDReservations()
        {
            return await SdlInterfaces.LoadUnpostedESDReservations();
        }




        [HttpGet]
        [Route("GetPOSDirectory")]
        public async Task<string> GetPOSDirectory()
        {
            return await SdhProduct.GetPOSDirectory();
        }




        /// <summary>
        /// The table name, column name and both IDs come straight from the request. The int result
        /// from TableSetup is returned as is.
        /// </summary>
        [HttpGet]
        [Route("ChangeIDForColumn")]
        public async Task<int> ChangeIDForColumn(string pTableName, string pColumnName, int pNewID, int pOldID)
        {
            return await TableSetup.ChangeIDForColumn(pTableName, pColumnName, pNewID, pOldID);
        }


        [HttpGet]
        [Route("GetMergeContactsData")]
        public async Task<List<MergeContactsData>> GetMergeContactsData(int pDefaultContactID)
        {
            return await TableSetup.GetMergeContactsData(pDefaultContactID);
        }


        [HttpGet]
        [Route("GetPOSTerminalsData")]
        public async Task<List<POSTerminalsData>> GetPOSTerminalsData()
        {
            return await SdhPosTerminals.GetPOSTerminalsData();
        }


        [HttpGet]
        [Route("SetPosTerminalInActive")]
        public async Task<bool> SetPosTerminalInActive(int pTerminalID)
        {
            return await SdhPosTerminals.SetPosTerminalInActive(pTerminalID);
        }


        /// <summary>
        /// The name check also receives the current volume ID; the weight and denomination checks
        /// below follow the same pattern with their own ID.
        /// </summary>
        [HttpGet]
        [Route("CheckIfVolumeNameExists")]
        public async Task<bool> CheckIfVolumeNameExists(string pName, int pVolumeID)
        {
            return await SdlProductVolume.CheckIfVolumeNameExists(pName, pVolumeID);
        }


        [HttpGet]
        [Route("CheckIfWeightNameExists")]
        public async Task<bool> CheckIfWeightNameExists(string pName, int pWeightID)
        {
            return await SdlProductWeight.CheckIfWeightNameExists(pName, pWeightID);
        }

        [HttpGet]
        [Route("CheckDenominationExists")]
        public async Task<bool> CheckDenominationExists(int pID, string pValue, int pDenominationID)
        {
            return await GarletorCashDenominations.CheckDenominationExists(pID, pValue, pDenominationID);
        }

        [HttpGet]
        [Route("CheckReserExistsWithProductID")]
        public async Task<bool> CheckReserExistsWithProductID(int pProductID)
        {
            return await SdhReservation.CheckReserExistsWithProductID(pProductID);
        }

        [HttpGet]
        [Route("LoadDBScripts")]
        public async Task<List<DBScriptInfo>> LoadDBScripts()
        {
            return await SdlDBScripts.LoadScripts();
        }

        [HttpGet]
        [Route("LoadProfileClasses")]
        public async Task<List<ProfileClass>> LoadProfileClasses()
        {
            return await SdlProfiles.LoadClasses();
        }


        /// <summary>
        /// All three IDs are always forwarded together, so a caller checking by one of them still
        /// has to supply values for the other two.
        /// </summary>
        [HttpGet]
        [Route("AttachmentExist")]
        public async Task<bool> AttachmentExist(int pResID, int pAccountID, int pContactID)
        {
            return await SdlAttachment.Exist(pResID, pAccountID, pContactID);
        }


        [HttpGet]
        [Route("GetSearchFormResults")]
        public async Task<List<SearchFormResultData>> GetSearchFormResults(int pDefaultContactID, string pSearchFName, string pSearchLName)
        {
            return await SdlContact.GetSearchFormResults(pDefaultContactID, pSearchFName, pSearchLName);
        }


        [HttpGet]
        [Route("LoadAttachments")]
        public async Task<List<Infrastructure.Common.Models.SdlAttachmentModel>> LoadAttachments(int pResID, int pAccountID, int pContactID)
        {
            return await SdlAttachment.LoadAttachments(pResID, pAccountID, pContactID);
        }



        /// <summary>
        /// The declared element type is the interface IProfiles, and the collection is returned
        /// from SdlProfiles without being materialised here.
        /// </summary>
        [HttpGet]
        [Route("GetSelfServiceProfiles")]
        public async Task<IEnumerable<IProfiles>> GetSelfServiceProfiles()
        {
            return await SdlProfiles.GetSelfServiceProfiles();
        }




        /// <summary>
        /// This action is synchronous because RetrieveBDCGRPropertyScores reports its message
        /// through an out parameter, and async methods cannot take out parameters.
        /// </summary>
        [HttpGet]
        [Route("RetrieveBDCGRPropertyScores")]
        public ResponseStruct RetrieveBDCGRPropertyScores()
        {
            // The initial false and empty values are both overwritten below, so they only matter
            // if the call throws, and then the exception escapes before the response is returned.
            ResponseStruct response = new ResponseStruct() { Result = false, MessageText = "" };
            string message = "";
            // The method's bool goes into Result, and the message written to the out parameter is
            // copied into MessageText on the next line.
            response.Result = SdlContact.RetrieveBDCGRPropertyScores(out message);
            response.MessageText = message;
            return response;
        }



        [HttpGet]
        [Route("GetGuestSurveysList")]
        public async Task<List<GuestSurveyList>> GetGuestSurveysList(int pContactID, DateTime pFrom, DateTime pTo)
        {
            return await SdlContact.GetGuestSurveysList(pContactID, pFrom, pTo);
        }


        [HttpGet]
        [Route("GetContactReservationHistory")]
        public async Task<List<ContactResHistory>> GetContactReservationHistory(int pContactID)
        {
            return await SdlContact.GetContactReservationHistory(pContactID);
        }


        [HttpGet]
        [Route("GetSubCategory")]
        public Infrastructure.Common.Models.SubCategoryModel GetSubCategory(int pSubCategoryID)
        {
            // The search goes through the cached SubCategories in memory and returns the first
            // match. An unknown ID yields a new default SubCategoryModel rather than null, so the
            // response is never empty.
            return SdlCache.SubCategories.FirstOrDefault(SC => SC.SubCategoryID == pSubCategoryID) ?? new Infrastructure.Common.Models.SubCategoryModel();
        }


        [HttpGet]
        [Route("GetSalesSubCategory")]
        public async Task<Infrastructure.Common.Models.SalesSubCategoryModel> GetSalesSubCategory(int pSubCategoryID)
        {
            // Unlike GetSubCategory, this reads from the database rather than SdlCache.
            var tmp = await SalesSubCategory.GetSalesSubCategoryFromDB(pSubCategoryID);
            // A null from the database is replaced with a default model, matching GetSubCategory's
            // behaviour for unknown IDs.
            return tmp ?? new Infrastructure.Common.Models.SalesSubCategoryModel();
        }


        [HttpGet]
        [Route("GetCheckInAppProducts")]
        public async Task<List<CheckInAppProducts>> GetCheckInAppProducts(bool pIsEGuest)
        {
            return await SdhReservationCheckIn.GetCheckInAppProducts(pIsEGuest);
        }


        [HttpGet]
        [Route("UpdatePreCheckInSentDate")]
        public async Task<bool> UpdatePreCheckInSentDate(int pContactID, int pReservationID, int pActiveUserID)
        {
            return await SdlContact.UpdatePreCheckInSentDate(pContactID, pReservationID, pActiveUserID);
        }


        [HttpGet]
        [Route("PostToSage")]
        public async Task<ResponseStruct> PostToSage(int pAccountingExportID)
        {
            // PostToSage returns a (bool, string) tuple, which is deconstructed and copied into
            // ResponseStruct so the client receives named Result and MessageText fields.
            ResponseStruct response = new ResponseStruct() { Result = false, MessageText = "" };
            (bool result, string messageText) = await SdlAccountingExports.PostToSage(pAccountingExportID);
            response.Result = result;
            response.MessageText = messageText;
            return response;
        }

        /// <summary>
        /// LoadSmallerUnitProductsList and LoadChooseMasterProductList are synchronous and both
        /// filter by measurement type through SdhProduct.
        /// </summary>
        [HttpGet]
        [Route("LoadSmallerUnitProductsList")]
        public List<Infrastructure.Common.Models.SdhProductModel> LoadSmallerUnitProductsList(int pMeasurementTypeID)
        {
            return SdhProduct.LoadSmallerUnitProductsList(pMeasurementTypeID);
        }

        [HttpGet]
        [Route("LoadChooseMasterProductList")]
        public List<Infrastructure.Common.Models.SdhProductModel> LoadChooseMasterProductList(int pMeasurementTypeID)
        {

            return SdhProduct.LoadChooseMasterProductList(pMeasurementTypeID);
        }

        [HttpGet]
        [Route("PMSCountries")]
        public IEnumerable<DropDownStruct> PMSCountries()
        {
            // Each cached country is projected to ID and Name only, then sorted by Name. OrderBy
            // is stable, so countries with equal names keep their cache order. For example, a
            // cache holding Spain then Chile is returned as Chile, Spain. ToList builds the result
            // list before it is returned.
            return SdlCache.Countries.Select(C => new DropDownStruct() { ID = C.ID, Name = C.Name }).OrderBy(Item => Item.Name).ToList();
        }
    }
}
