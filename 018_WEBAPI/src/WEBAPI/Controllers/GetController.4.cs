/*
 * Exposes venue, reservation, rate, product, account, transaction and check-in queries and actions
 * as HTTP GET endpoints on one part of the partial controller. Each action binds its arguments
 * from the query string and forwards them to a static or newly constructed service in BelraBex or
 * ChannelManagement, then returns that result for serialization. The controller keeps no state of
 * its own. Several actions read shared data straight from BelraBex.SdlCache, and a few add their
 * own logic: building an image data URI, filtering accounts or contacts, choosing a rate-name
 * overload, or loading a reservation model before passing it on.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Helpers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        /// <summary>
        /// Starts a reservation upload for the venue given by pVenueID, which is bound from the
        /// query string. A new Venue object is built for each request, so nothing carries over
        /// between calls. The ResponseStruct from the service is passed back unchanged.
        /// </summary>
        [HttpGet("UploadReservations")]
        public async Task<ResponseStruct> UploadReservations(int pVenueID, int pActiveUserID)
        {
            ChannelManagement.Venue lVenue = new(pVenueID);

            ResponseStruct lResponseStruct = await lVenue.UploadReservations(pActiveUserID);

            return lResponseStruct;
        }
        
        /// <summary>
        /// The venue ID here is not a request argument. It is read from the cached active venue in
        /// BelraBex.SdlCache. Only the channel comes from the caller, along with the rate name, the
        /// own-website flag, the user and the pRateChannels string, which is passed through without
        /// parsing.
        /// </summary>
        [HttpGet("UploadRateInfo")]
        public async Task<ResponseStruct> UploadRateInfo(int pRateNameID, int pChannelID, bool pOwnWebsiteChannel, int pActiveUserID, string pRateChannels)
        {
            // Rates is scoped to the cached venue and the requested channel when it is built, and
            // UploadRateInfo then works on that pair.
            ChannelManagement.Rates lRatesClass = new(BelraBex.SdlCache.ActiveVenue.VenueID, pChannelID);
            ResponseStruct lResponseStruct = await lRatesClass.UploadRateInfo(pRateNameID, pOwnWebsiteChannel, pActiveUserID, pRateChannels);
            return lResponseStruct;
        }

        /// <summary>
        /// Returns the whole image model, including its metadata, as loaded by SdlImage.Load.
        /// </summary>
        [HttpGet("GetImage")]
        public async Task<SdlImageModel> GetImage(int pImgID)
        {
            var lSdhImageModel = await BelraBex.SdlImage.Load(pImgID);
            return lSdhImageModel;
        }

        [HttpGet("GetImageAsBase64Source")]
        public async Task<string> GetImageAsBase64Source(int pImageID)
        {
            SdlImageModel? ImageModel =  await BelraBex.SdlImage.Load(pImageID);
            // A missing model, a null byte array and a zero-length array all give string.Empty
            // rather than a data URI with an empty payload. The caller can therefore test for an
            // empty string to mean there is no image.
            if (ImageModel == null || ImageModel.Image == null || ImageModel.Image.Length == 0)
            { 
                return string.Empty;
            }
            else
            { 
                return $"data:image/*;base64,{Convert.ToBase64String(ImageModel.Image)}";
            }
        }

        /// <summary>
        /// Returns the raw bytes only. The null-conditional access means a missing image model
        /// yields null instead of throwing.
        /// </summary>
        [HttpGet("GetImageBytes")]
        public async Task<byte[]?> GetImageBytes(int pImgID)
        {
            var lSdhImageModel = await BelraBex.SdlImage.Load(pImgID);
            return lSdhImageModel?.Image;
        }

        /// <summary>
        /// pGroupOnly is passed through to the group reservation service, which decides how the
        /// other reservations linked to pGroupResID are chosen.
        /// </summary>
        [HttpGet("GetOtherReservations")]
        public async Task<List<ResInfo>> GetOtherReservations(int pGroupResID, bool pGroupOnly)
        {
            List<ResInfo> lResInfoList = await BelraBex.SdhGroupReservation.GetOtherReservations(pGroupResID, pGroupOnly);
            return lResInfoList;
        }

        /// <summary>
        /// Both flags, accommodation-only and include-commission, go straight to the reservation
        /// service, which performs the deposit calculation.
        /// </summary>
        [HttpGet("CalculateDepositAmount")]
        public async Task<CalculatedDepositAmount> CalculateDepositAmount(int pReservationID, bool pAccomOnly, bool pIncludeCommission)
        {
            CalculatedDepositAmount lCalculatedDepositAmount = await BelraBex.SdhReservation.CalculateDepositAmount(pReservationID, pAccomOnly, pIncludeCommission);
            return lCalculatedDepositAmount;
        }

        /// <summary>
        /// A synchronous call. The percentage is returned as a float exactly as the service reports
        /// it.
        /// </summary>
        [HttpGet("GetDepositPerc")]
        public float GetDepositPerc(int pOtherAccID, bool pIsConference)
        {
            return BelraBex.SdhReservation.GetDepositPerc(pOtherAccID, pIsConference);
        }

        [HttpGet("GetTransactionHistory")]
        public async Task<List<HistoryTransaction>> GetTransactionHistory(int pReservationID)
        {
            var lHistoryList = await BelraBex.SdhTransaction.GetTransactionHistory(pReservationID);
            return lHistoryList;
        }

        /// <summary>
        /// The date range is passed through as given. How the start and end dates bound the history
        /// is left to the transaction service.
        /// </summary>
        [HttpGet("GetDebtorTransactionHistory")]
        public async Task<List<HistoryTransaction>> GetDebtorTransactionHistory(int pDebtorID, DateTime pStartDate, DateTime pEndDate)
        {
            var lHistoryList = await BelraBex.SdhTransaction.GetDebtorTransactionHistory(pDebtorID, pStartDate, pEndDate);
            return lHistoryList;
        }

        [HttpGet("GetRateDisplayDetails")]
        public async Task<List<RateDisplayDetails>> GetRateDisplayDetails(int pRateNameID, int pProductTypeID, DateTime pStartDate, DateTime pEndDate)
        {
            return await BelraBex.SdhMonthRates.GetRateDisplayDetails(pRateNameID, pProductTypeID, pStartDate, pEndDate);
        }

        /// <summary>
        /// This and the following product-type lookups are synchronous and return their string or
        /// int as received from the service, with no default substituted here.
        /// </summary>
        [HttpGet("GetProductTypeName")]
        public string GetProductTypeName(int pProductTypeID)
        {
            string lProductTypeName = BelraBex.SdhProductType.GetName(pProductTypeID);
            return lProductTypeName;
        }

        /// <summary>
        /// The service member called here is the lowercase getName on SalesProductType, not the
        /// SdhProductType lookup used by the neighbouring endpoints.
        /// </summary>
        [HttpGet("GetSalesProductTypesName")]
        public string GetSalesProductTypesName(int pSalesProductTypeID)
        {
            string lSalesProductTypeName = BelraBex.SalesProductType.getName(pSalesProductTypeID);
            return lSalesProductTypeName;
        }

        [HttpGet("GetProductTypeDescription")]
        public string GetProductTypeDescription(int pProductTypeID)
        {
            string lProductTypeDescription = BelraBex.SdhProductType.GetDescription(pProductTypeID);
            return lProductTypeDescription;
        }

        [HttpGet("GetProductTypeID")]
        public int GetProductTypeID(int pProductID)
        {
            int lProductTypeID = BelraBex.SdhProduct.GetProductTypeID(pProductID);
            return lProductTypeID;
        }

        /// <summary>
        /// Looks up the product type through the product ID instead of a product type ID, so the
        /// caller does not need GetProductTypeID first.
        /// </summary>
        [HttpGet("GetProductTypeNameFromProductID")]
        public string GetProductTypeNameFromProductID(int pProductID)
        {
            string lProductTypeName = BelraBex.SdhProduct.GetProductTypeName(pProductID);
            return lProductTypeName;
        }

        [HttpGet("GetProductTypeDescriptionFromProductID")]
        public string GetProductTypeDescriptionFromProductID(int pProductID)
        {
            string lProductTypeDescription = BelraBex.SdhProduct.GetProductTypeDescription(pProductID);
            return lProductTypeDescription;
        }

        [HttpGet("GetRateIsPackage")]
        public bool GetRateIsPackage(int pRateNameID)
        {
            bool lIsPackage = BelraBex.SdhRateName.IsPackage(pRateNameID);
            return lIsPackage;
        }

        /// <summary>
        /// Asks the month-rates service whether the product and rate name are connected. No date is
        /// involved.
        /// </summary>
        [HttpGet("IsRateLinkedToProduct")]
        public async Task<bool> IsRateLinkedToProduct(int pProductID, int pRateNameID)
        {
            bool lIsLinked = await BelraBex.SdhMonthRates.IsRateLinkedToProduct(pProductID, pRateNameID);
            return lIsLinked;
        }

        [HttpGet("GetCustomRate")]
        public async Task<SdhCustomRateModel> GetCustomRate(int pCustomRateID)
        {
            var lCustomRate = await BelraBex.SdhCustomRate.Load(pCustomRateID);
            return lCustomRate;
        }

        /// <summary>
        /// Needs two steps. The reservation model is loaded first and then handed to the packing
        /// routine, which always groups by post date and type through
        /// TransactionViewConsts.PackedByPostDateAndType. The loaded model is nullable and is
        /// passed on without a null check.
        /// </summary>
        [HttpGet("GetPackedTransactions")]
        public async Task<List<sTransDispInfo>> GetPackedTransactions(int pReservationID)
        {
            SdhReservationModel? lReservation = await BelraBex.SdhReservation.Load(pReservationID);
            List<sTransDispInfo> lTransDispInfoList = await BelraBex.SdhTransaction.GetPackedTransactions(lReservation, TransactionViewConsts.PackedByPostDateAndType);
            return lTransDispInfoList;
        }

        /// <summary>
        /// pIgnoreResID lets the count leave out one reservation, passed through to the venue-info
        /// service.
        /// </summary>
        [HttpGet("CountReservationStatusOnProduct")]
        public async Task<int> CountReservationStatusOnProduct(int pProductID, int pResStatusID, int pIgnoreResID)
        {
            int lStatusCount = await BelraBex.SdlVenueInfo.CountReservationStatusOnProduct(pProductID, pResStatusID, pIgnoreResID);
            return lStatusCount;
        }

        /// <summary>
        /// Takes no arguments. The check-in texts come from the check-in service as one struct.
        /// </summary>
        [HttpGet("GetVenueCheckInTexts")]
        public CheckInTextsStruct GetVenueCheckInTexts()
        {
            return BelraBex.SdhReservationCheckIn.GetCheckInTexts();
        }

        /// <summary>
        /// pIsEGuest is forwarded to the venue-info service, which chooses which check-in field
        /// data to return.
        /// </summary>
        [HttpGet("GetCheckInAppFieldsData")]
        public async Task<List<CheckInAppFieldsData>> GetCheckInAppFieldsData(bool pIsEGuest)
        {
            List<CheckInAppFieldsData> lCheckInAppFieldsDataList = await BelraBex.SdlVenueInfo.GetCheckInAppFieldsData(pIsEGuest);
            return lCheckInAppFieldsDataList;
        }

        [HttpGet("ReservationCheckInSearch")]
        public async Task<List<SdhReservationModel>> ReservationCheckInSearch(string pSearchString)
        {
            return await BelraBex.SdhReservationCheckIn.Search(pSearchString);
        }

        [HttpGet("ReservationCheckInArrivals")]
        public async Task<List<SdhReservationModel>> ReservationCheckInArrivals(DateTime pDate)
        {
            return await BelraBex.SdhReservationCheckIn.GetArrivals(pDate);
        }

        /// <summary>
        /// Check-out search takes a last name as well as the search string, unlike check-in search,
        /// which takes only the string.
        /// </summary>
        [HttpGet("ReservationCheckOutSearch")]
        public async Task<List<SdhReservationModel>> ReservationCheckOutSearch(string pSearchString, string pLastName)
        {
            return await BelraBex.SdhReservationCheckOut.Search(pSearchString, pLastName);
        }

        [HttpGet("ReservationCheckOutDepartures")]
        public async Task<List<SdhReservationModel>> ReservationCheckOutDepartures(DateTime pDate)
        {
            return await BelraBex.SdhReservationCheckOut.GetDepartures(pDate);
        }

        [HttpGet("GetAccommodationProducts")]
        public async Task<List<int>> GetAccommodationProducts(int pRateNameID, DateTime pStartDate, DateTime pEndDate)
        {
            List<int> lAccommodationProducts = await BelraBex.SdhRateName.GetAccommodationProducts(pRateNameID, pStartDate, pEndDate);
            return lAccommodationProducts;
        }

        /// <summary>
        /// Filters the cached account list down to accounts of one type. The enum's integer value
        /// is compared with each account's mAccountTypeID. For example, a pAccountType whose value
        /// is 3 keeps only accounts with mAccountTypeID 3.
        /// </summary>
        [HttpGet("GetAccountTypes")]
        public List<AccountsStruct> GetAccountTypes(AccountTypeConsts pAccountType)
        {
            List<AccountsStruct> lAccounts = new();
            // If the cache has no account list, the empty result list is returned instead of null.
            if (BelraBex.SdlCache.Accounts != null)
            {
                List<AccountsStruct> lAccountsList = BelraBex.SdlCache.Accounts;
                foreach (var lAccount in lAccountsList)
                {
                    if (lAccount.mAccountTypeID == (int)pAccountType)
                    {
                        lAccounts.Add(lAccount);
                    }
                }
            }

            // ToList copies the filtered list, so the caller receives a new list rather than a
            // reference into the cache.
            return lAccounts.ToList();
        }

        /// <summary>
        /// The cached list is returned as stored, with no filtering or copy.
        /// </summary>
        [HttpGet("GetAllAccountTypes")]
        public List<SdlAccountTypeModel> GetAllAccountTypes()
        {
            return BelraBex.SdlCache.LuAccountTypes;
        }

        [HttpGet("GetAllCompanySources")]
        public async Task<List<CompanySource>> GetAllCompanySources()
        {
            return await BelraBex.GarletorAccount.GetAllCompanySources();
        }

        [HttpGet("GetAccountType")]
        public SdlAccountTypeModel GetAccountType(int pAccountTypeID)
        {
            SdlAccountTypeModel lAccountType = BelraBex.GarletorAccountType.GetAccountType(pAccountTypeID);
            return lAccountType;
        }

        /// <summary>
        /// Delegates to GuestOnlineAccount to report whether the given contact on the reservation
        /// is an active online guest.
        /// </summary>
        [HttpGet("CheckIfGOAGuestActive")]
        public async Task<bool> CheckIfGOAGuestActive(int pReservationID, int pContactID)
        {
            bool lResult = await BelraBex.GuestOnlineAccount.CheckIfGuestActive(pReservationID, pContactID);
            return lResult;
        }

        [HttpGet("GetReservationStatuses")]
        public List<SdlReservationStatusModel> GetReservationStatuses()
        {
            return BelraBex.SdlCache.ReservationStatuses;
        }

        /// <summary>
        /// pAccountName is passed to the account service, which does the lookup for booked-by and
        /// pay-by accounts.
        /// </summary>
        [HttpGet("GetBookedByPayByAccounts")]
        public async Task<List<AccountsStruct>> GetBookedByPayByAccounts(string pAccountName)
        {
            List<AccountsStruct> lAccounts = await BelraBex.GarletorAccount.LoadBookedByPayByAccounts(pAccountName);
            return lAccounts;
        }

        /// <summary>
        /// The result can be null. A null result and an empty result are both returned as they are.
        /// </summary>
        [HttpGet("GetAccountContacts")]
        public async Task<List<SdlContactModel>?> GetAccountContacts(int pAccountID, bool pOnlyIsActive)
        {
            List<SdlContactModel>? lContacts = await BelraBex.GarletorAccount.GetContacts(pAccountID);
            // Filtering runs only when the list has entries and pOnlyIsActive is set. Otherwise
            // the service's list, or null, passes through unfiltered.
            if ((lContacts != null && lContacts.Count > 0)  && pOnlyIsActive) 
            {
                lContacts = lContacts.Where(ac => ac.IsActive).ToList();
            }

            return lContacts;
        }

        [HttpGet("GetAccountContactsDetails")]
        public async Task<List<AccountContactDetails>> GetAccountContactsDetails(int pAccountID)
        {
            List<AccountContactDetails> lContactDetailsList = await BelraBex.GarletorAccount.GetContactDetails(pAccountID);
            return lContactDetailsList;
        }

        /// <summary>
        /// pStrictlyLoad is forwarded to the account service's three-argument GetContactDetails
        /// overload, which takes the contact as well as the account.
        /// </summary>
        [HttpGet("GetAccountContactDetails")]
        public async Task<AccountContactDetails> GetAccountContactDetails(int pAccountID, int pContactID, bool pStrictlyLoad)
        {
            AccountContactDetails lContactDetails = await BelraBex.GarletorAccount.GetContactDetails(pAccountID, pContactID, pStrictlyLoad);
            return lContactDetails;
        }

        /// <summary>
        /// Chooses between two SdhRateName.GetRateNames overloads based on pAccomOnly.
        /// </summary>
        [HttpGet("GetRateNames")]
        public async Task<List<PosRateNames>> GetRateNames(int pProductID, int pAccountID, RateConsts pRateType, bool pAccomOnly, bool pForConference, ShAppTypes pCurrentApp, DateTime pStartDate, DateTime pEndDate, bool pExcludeConferenceOnly)
        {
            List<PosRateNames> lRateNames;
            // When pAccomOnly is false, the overload without dates is used, so pStartDate and
            // pEndDate have no effect on the result.
            if (!pAccomOnly)
            {
                lRateNames = await BelraBex.SdhRateName.GetRateNames(pProductID, pAccountID, pRateType, pAccomOnly, pForConference, pCurrentApp, pExcludeConferenceOnly);
            }
            else
            { 
                // The date-range overload gets a literal true as its final argument.
                // pExcludeConferenceOnly therefore only influences the non-accommodation branch.
                lRateNames = await BelraBex.SdhRateName.GetRateNames(pProductID, pAccountID, pRateType, pAccomOnly, pForConference, pCurrentApp, pStartDate, pEndDate, true);
            }


            return lRateNames;
        }

        [HttpGet("GetBillingAccounts")]
        public async Task<List<BillAccount>> GetBillingAccounts(int pReservationID)
        {
            List<BillAccount> lBillAccounts = await BelraBex.SdhReservation.GetBillingAccounts(pReservationID);
            return lBillAccounts;
        }

        /// <summary>
        /// pisEntireGroup is forwarded to the balance calculation. The call runs synchronously,
        /// unlike most transaction endpoints here.
        /// </summary>
        [HttpGet("CalculateReservationBalances")]
        public ReservationBalances CalculateReservationBalances(int pReservationID, bool pisEntireGroup)
        {
            ReservationBalances lReservationBalances = BelraBex.SdhTransaction.CalcReservationBalances(pReservationID, pisEntireGroup);
            return lReservationBalances;
        }

        /// <summary>
        /// pIsGroup and pIsForce go straight to the transaction service, which picks the
        /// outstanding transactions for the reservation.
        /// </summary>
        [HttpGet("GetOutStandingESDTrans")]
        public async Task<List<SdhTransactionModel>> GetOutStandingESDTrans(int pResID, bool pIsGroup, bool pIsForce)
        {
            return await BelraBex.SdhTransaction.GetOutStandingESDTrans(pResID, pIsGroup, pIsForce);
        }

        [HttpGet("GetAllProductTypes")]
        public List<SdhProductTypeModel> GetAllProductTypes()
        {
            return BelraBex.SdlCache.ProductTypes;
        }

        /// <summary>
        /// Loads the charge tree nodes for a room and a terminal. The ActiveTerminalID argument
        /// keeps its name as the query parameter.
        /// </summary>
        [HttpGet("GetChargesTreeViewData")]
        public async Task<List<Node>> GetChargesTreeViewData(int pRoomID, int ActiveTerminalID)
        {
            return await BelraBex.NodeClass.LoadChargeNodes(pRoomID, ActiveTerminalID);
        }

        [HttpGet("IsAccommodation")]
        public bool IsAccommodation(int pProductID)
        {
            return BelraBex.SdhProduct.IsAccommodation(pProductID);
        }

        [HttpGet("MayDeactivateStorageArea")]
        public async Task<bool> MayDeactivateStorageArea(int pStorageAreaID)
        {
            return await BelraBex.StorageArea.MayDeactivateStorageArea(pStorageAreaID);
        }

        [HttpGet("IsNonAccommodation")]
        public bool IsNonAccommodation(int pProductID)
        {
            return BelraBex.SdhProduct.IsNonAccommodation(pProductID);
        }

        /// <summary>
        /// Returns the service's boolean for whether the delete succeeded. The endpoint adds no
        /// checks of its own.
        /// </summary>
        [HttpGet("DeleteProduct")]
        public async Task<bool> DeleteProduct(int pProductID)
        {
            return await BelraBex.SdhProduct.DeleteProduct(pProductID);
        }

        [HttpGet("IsConference")]
        public bool IsConference(int pProductID)
        {
            return BelraBex.SdhProduct.IsConference(pProductID);
        }

        /// <summary>
        /// This endpoint and the two below map three AccomChargeExist overloads to three separate
        /// routes, because the routes are named rather than told apart by parameters. Each one adds
        /// an argument: the effective date with the original-value flag, and then a contact ID.
        /// </summary>
        [HttpGet("AccommodationChargeExist")]
        public async Task<bool> AccommodationChargeExist(int pReservationID)
        {
            return await BelraBex.SdhTransaction.AccomChargeExist(pReservationID);
        }

        [HttpGet("AccommodationChargeExist2")]
        public async Task<bool> AccommodationChargeExist2(int pReservationID, DateTime pEffectiveDate, bool pUseOriginal)
        {
            return await BelraBex.SdhTransaction.AccomChargeExist(pReservationID, pEffectiveDate, pUseOriginal);
        }

        [HttpGet("AccommodationChargeExist3")]
        public async Task<bool> AccommodationChargeExist3(int pReservationID, DateTime pEffectiveDate ,bool pUseOriginal, int pContactID)
        {
            return await BelraBex.SdhTransaction.AccomChargeExist(pReservationID, pEffectiveDate, pUseOriginal, pContactID);
        }

        [HttpGet("GetRateType")]
        public async Task<RateTypeConsts> GetRateType(int pProductID, int pRateNameID, DateTime pDate)
        {
            RateTypeConsts lRateType = await BelraBex.SdhMonthRates.GetRateType(pProductID, pRateNameID, pDate);
            return lRateType;
        }

        /// <summary>
        /// Reads deposit details for the venue ID given in the request, not for the cached active
        /// venue.
        /// </summary>
        [HttpGet("GetVenueDepositDetails")]
        public VenueDepositDetails GetVenueDepositDetails(int pVenueID)
        {
            VenueDepositDetails lVenueDepositDetails = BelraBex.SdlVenueInfo.GetVenueDepositDetails(pVenueID);
            return lVenueDepositDetails;
        }

        /// <summary>
        /// Passes the account and reservation to SdhDebtor.GetDebtorAlloctions and returns its
        /// decimal total unchanged.
        /// </summary>
        [HttpGet("GetDebtorAllocations")]
        public async Task<decimal> GetDebtorAllocations(int pAccountID, int pResID)
        {
            decimal lDebtorTotalAllocations = await BelraBex.SdhDebtor.GetDebtorAlloctions(pAccountID, pResID);
            return lDebtorTotalAllocations;
        }

        /// <summary>
        /// pCheckTranExist defaults to true when the query string leaves it out. A generator is
        /// built for the given terminal ID string, and the call always passes true as its fifth
        /// argument. The transactions produced are returned to the caller.
        /// </summary>
        [HttpGet("ChargeGroupReservations")]
        public async Task<List<SdhTransactionModel>> ChargeGroupReservations(string pActiveTerminalID, int pGroupID, bool pAllocateMaster, int pActiveUserID, DateTime pOriginalDateArrival, bool pCheckTranExist = true)
        {
            BelraBex.SdhTransactionGenerate lSdhTransactionGenerate = new(pActiveTerminalID);
            List<SdhTransactionModel> lSdhTransactionModel = await lSdhTransactionGenerate.ChargeGroupReservations(pGroupID, pAllocateMaster, pActiveUserID, pOriginalDateArrival, true, pCheckTranExist);
            return lSdhTransactionModel;
        }

        /// <summary>
        /// A synchronous existence check. pIsQuote is forwarded with the product, quote or
        /// reservation ID and effective date to decide what the ID refers to.
        /// </summary>
        [HttpGet("TransactionExist")]
        public bool TransactionExist(int pProductID, int pQuoteResID, DateTime pEffectiveDate, bool pIsQuote)
        {
            bool lExist = BelraBex.SdhTransaction.TranExist(pProductID, pQuoteResID, pEffectiveDate, pIsQuote); ;
            return lExist;
        }

        [HttpGet("GetUserID")]
        public async Task<int> GetUserID(int pReservationID, int pGroupResID, int pActiveUserID)
        {
            return await BelraBex.SdlOpenReservations.GetUserID(pReservationID, pGroupResID, pActiveUserID);
        }

        /// <summary>
        /// Loads the reservation model first and passes that model, which may be null, to the
        /// open-reservations check instead of the ID. pResetToActive and pActiveUserID are
        /// forwarded unchanged.
        /// </summary>
        [HttpGet("ReservationExist")]
        public async Task<bool> ReservationExist(int pReservationID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            var HasOpenRes = await BelraBex.SdhReservation.Load(pReservationID);
            return await BelraBex.SdlOpenReservations.ReservationExist(HasOpenRes, pUserID, pResetToActive, pActiveUserID);
        }
        
        /// <summary>
        /// Returns true whenever the removal call completes. Any exception from the service is not
        /// caught here and propagates to the caller.
        /// </summary>
        [HttpGet("RemoveReservation")]
        public async Task<bool> RemoveReservation(int pReservationID, int pUserID)
        {
            await BelraBex.SdlOpenReservations.RemoveReservation(pReservationID, pUserID);
            return true;
        }

        [HttpGet("OnlinePortalGetLocalAccounts")]
        public async Task<List<OnlinePortalLocalAccount>> OnlinePortalGetLocalAccounts(bool pIncludeDeactivated)
        {
            List<OnlinePortalLocalAccount> lOnlinePortalLocalAccount = await BelraBex.GarletorAccount.OnlinePortalGetLocalAccounts(pIncludeDeactivated);
            return lOnlinePortalLocalAccount;
        }

        /// <summary>
        /// The venue mapping comes from the ChannelManagement online portal rather than the local
        /// account service used by the endpoint above.
        /// </summary>
        [HttpGet("OnlinePortalGetVenuesMappedAgentAccounts")]
        public async Task<List<AgentVenueMapping>> OnlinePortalGetVenuesMappedAgentAccounts(int pVenueID)
        {
            List<AgentVenueMapping> lAgentVenueMappingList = await ChannelManagement.OnlinePortal.OnlinePortal.GetVenuesMappedAgentAccounts(pVenueID);
            return lAgentVenueMappingList;
        }

        [HttpGet("OnlinePortalGetOnlineAgentAccounts")]
        public async Task<List<AgentAccount>> OnlinePortalGetOnlineAgentAccounts()
        {
            List<AgentAccount> lAgentAccounts = await ChannelManagement.OnlinePortal.OnlinePortal.GetAllOnlineAgentAccounts();
            return lAgentAccounts;
        }
       
        /// <summary>
        /// The day-end list can be null and is returned as given by the cash-up day-end picker.
        /// </summary>
        [HttpGet("GetCashupManagementDayEndList")]
        public async Task<List<DayEndInfoStruct>?> GetCashupManagementDayEndList()
        {
            List<DayEndInfoStruct>? lDayEndInfoStruct = await BelraBex.CashupManagement.DayEndPicker.GetDayEndList();
            return lDayEndInfoStruct;
        }

        /// <summary>
        /// The result is stored in a variable named lCheckInvoiceDates, but it holds the
        /// GroupMemberHasCheckedOut result for the group.
        /// </summary>
        [HttpGet("GroupMemberHasCheckedOut")]
        public async Task<bool> GroupMemberHasCheckedOut(int pGroupResID)
        {
            bool lCheckInvoiceDates = await BelraBex.SdhGroupReservation.GroupMemberHasCheckedOut(pGroupResID);
            return lCheckInvoiceDates;
        }

        /// <summary>
        /// Sends both the new and old arrival and departure dates to the reservation service, which
        /// compares them against the reservation's invoice dates and returns a boolean.
        /// </summary>
        [HttpGet("CheckInvoiceDates1")]
        public async Task<bool> CheckInvoiceDates1(int pReservationID, DateTime pNewArrivalDate, DateTime pNewDepartureDate, DateTime pOldArrivalDate, DateTime pOldDepartDate)
        {
            bool lCheckInvoiceDates = await BelraBex.SdhReservation.CheckInvoiceDates1(pReservationID, pNewArrivalDate, pNewDepartureDate, pOldArrivalDate, pOldDepartDate);
            return lCheckInvoiceDates;
        }
    }
}
