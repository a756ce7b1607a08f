/*
 * Exposes rate-management operations as HTTP endpoints under the "rates" route and forwards each
 * call to a RatesWebserviceBuilder that talks to a venue-specific remote API. Every action calls
 * getWebService. That method reads the current session's venue ID and looks up that venue's API
 * path through DatabaseConfigManagerBuilder. It then builds a communication wrapper from the
 * injected factory and pairs it with the mapper in a new builder. Because the builder is rebuilt
 * on every request, the target address follows whichever venue the session holds at that moment,
 * and the controller keeps no per-request state. Almost every action passes its arguments straight
 * through and returns the builder's awaited result; LoadRateName and GetRateNamesCombo inspect or
 * adjust arguments first.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
using AutoMapper;

namespace Lordalia.Api.Controllers.WebServices.Rates
{
    /// <summary>
    /// With ApiController, simple parameters bind from the query string and complex types such as
    /// models and lists bind from the request body. The GET actions here therefore take every
    /// argument as a query value, and invalid model state produces a 400 response before an action
    /// runs.
    /// </summary>
    [ApiController]
    [Route("rates")]
    public class RatesController : _BaseController
    {
        /// <summary>
        /// Handed to each new RatesWebserviceBuilder; the controller itself never calls it.
        /// </summary>
        private IMapper _mapper;
        /// <summary>
        /// Factory delegate that takes the HTTP client factory, the venue's API path and the venue
        /// ID, in that order, and returns the communication wrapper the builder is constructed
        /// with.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        /// <summary>
        /// Not used directly; it is only forwarded as the first argument of _restClientFactory.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Data source given to DatabaseConfigManagerBuilder when resolving the venue's API path.
        /// </summary>
        private IDataFactory _context;
        /// <summary>
        /// All four dependencies come from dependency injection and are stored as given, with no
        /// null checks, so a null would only surface when getWebService first uses it.
        /// </summary>
        public RatesController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context) 
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Builds a fresh builder on every call. The session's venue ID selects the database
        /// configuration, and that configuration's ApiPath becomes the path handed to the
        /// communication wrapper. Nothing is cached, so each call repeats the configuration lookup.
        /// </summary>
        private RatesWebserviceBuilder getWebService()
        {

            var manager = new Services.Builders.DatabaseConfigManagerBuilder(_context);
            // Only the first configuration returned for the venue is used. The code expects at
            // least one entry to exist, and any further entries are ignored.
            DatabaseConfigManager dbConfigManager = manager.GetUrls(Session.SessionLordaliaVenueID)[0];

            // The venue ID is cast to int to fit the factory's third parameter; it is the same
            // session value that picked the configuration above.
            var restClient = _restClientFactory(_httpClientFactory, dbConfigManager.ApiPath, (int)Session.SessionLordaliaVenueID);
            return new RatesWebserviceBuilder(_mapper, restClient);
        }

        [HttpGet]
        [Route("GetOpenRateUserID")]
        [LordaliaAuthorize]
        public async Task<int> GetOpenRateUserID(int pRateID, int pActiveUserID)
        {
            // Resolves the venue's service, then awaits and returns its result unchanged; the
            // actions below follow this pattern unless noted otherwise.
            return await getWebService().GetOpenRateUserID(pRateID, pActiveUserID);
        }

        [HttpGet]
        [Route("RateExist")]
        [LordaliaAuthorize]
        public async Task<bool> RateExist(int pRateID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            // All four query values go through unchanged; what pResetToActive does is decided by
            // the builder, not here.
            return await getWebService().RateExist(pRateID, pUserID, pResetToActive, pActiveUserID);
        }

        [HttpGet]
        [Route("RemoveRate")]
        [LordaliaAuthorize]
        public async Task<bool> RemoveRate(int pRateID, int pUserID)
        {
            // No exception handling surrounds the call, so a failure in the configuration lookup
            // or the remote call propagates to the framework.
            return await getWebService().RemoveRate(pRateID, pUserID);
        }

        [HttpGet]
        [Route("GetAllPOSRateRules")]
        [LordaliaAuthorize]
        public async Task<List<SdlPOSRateRulesModel>> GetAllPOSRateRules(Boolean pInclInActive, String pTerminalNo)
        {

            // pInclInActive and pTerminalNo are passed straight to the builder; this action
            // applies no filtering of its own.
            return await getWebService().GetAllPOSRateRules(pInclInActive, pTerminalNo);

        }

        [HttpGet]
        [Route("IsRateLinkedToProduct")]
        [LordaliaAuthorize]
        public async Task<bool> IsRateLinkedToProduct(int pProductID, int pRateNameID)
        {
            return await getWebService().IsRateLinkedToProduct(pProductID, pRateNameID);
        }

        [HttpGet]
        [Route("GetRateIsPackage")]
        [LordaliaAuthorize]
        public async Task<bool> GetRateIsPackage(int pRateNameID)
        {
            return await getWebService().GetRateIsPackage(pRateNameID);
        }

        [HttpGet]
        [Route("getCustomRate")]
        [LordaliaAuthorize]
        public async Task<SdhCustomRateModel> GetCustomRate(int pCustomRateID)
        {
            return await getWebService().GetCustomRate(pCustomRateID);
        }

        [HttpGet]
        [Route("LoadRateExtras")]
        [LordaliaAuthorize]
        public async Task<List<ProductInfo>> LoadRateExtras(int pRateNameID)
        {
            return await getWebService().LoadRateExtras(pRateNameID);
        }

        [HttpGet]
        [Route("getRateName")]
        [LordaliaAuthorize]
        public async Task<string> GetRateName(int pRateNameID)
        {
            return await getWebService().GetRateName(pRateNameID); 
        }

        [HttpGet]
        [Route("LoadRateName")]
        [LordaliaAuthorize]
        public async Task<SdhRateNameModel> LoadRateName(int pRateNameID) 
        {
            // IDs of zero or below request a new rate name, so 0 or -1 goes to LoadNewRateName
            // while 15 goes to LoadRateName. The ID is still passed in both branches.
            if (pRateNameID <= 0)
                return await getWebService().LoadNewRateName(pRateNameID);
            else
                return await getWebService().LoadRateName(pRateNameID);
        }

        [HttpGet]
        [Route("GetAllRateNames")]
        [LordaliaAuthorize]
        public async Task<List<SdhRateNameModel>> GetAllRateNames(Boolean pIsActive) 
        {
            return await getWebService().GetAllRateNames(pIsActive);
        }

        [HttpGet]
        [Route("getRateNamesCombo")]
        [LordaliaAuthorize]
        public async Task<IList<PosRateNames>> GetRateNamesCombo(int pProductID, int pAccountID, RateConsts pRateType, Boolean pAccomOnly, Boolean pForConference, ShAppTypes pCurrentApp, DateTime? pStartDate, DateTime? pEndDate, Boolean pExcludeConferenceOnly)
        {
            DateTime vStartDate;
            DateTime vEndDate;
            // A missing start or end date becomes DateTime.MinValue because the builder takes
            // non-nullable DateTime values. For example, a request with only pStartDate set sends
            // that date as the start and DateTime.MinValue as the end.
            DateTime? vDateTimeObject = pStartDate;
            vStartDate = vDateTimeObject.HasValue ? vDateTimeObject.GetValueOrDefault() : DateTime.MinValue;
            vDateTimeObject = pEndDate;
            vEndDate = vDateTimeObject.HasValue ? vDateTimeObject.GetValueOrDefault() : DateTime.MinValue;

            // The enum arguments pRateType and pCurrentApp bind from the query string by name or
            // numeric value and are passed on unchanged.
            return await getWebService().GetRateNamesCombo(pProductID, pAccountID, pRateType, pAccomOnly, pForConference, pCurrentApp, vStartDate, vEndDate, pExcludeConferenceOnly);
        }

        [HttpGet]
        [Route("getRateType")]
        [LordaliaAuthorize]
        public async Task<int> GetRateType(int pProductID, int pRateNameID, DateTime pDate)
        {
            // Returns the rate type as a raw int rather than as a RateConsts value.
            return await getWebService().GetRateType(pProductID, pRateNameID, pDate);
        }

        [HttpGet]
        [Route("getExtraCustomRateProducts")]
        [LordaliaAuthorize]
        public async Task<IList<CustomRateExtraProductDisplay>> GetExtraCustomRateProducts(int pCustomRateID)
        {
            return await getWebService().GetExtraCustomRateProducts(pCustomRateID);
        }

        [HttpGet]
        [Route("getRateDisplayDetails")]
        [LordaliaAuthorize]
        public async Task<IList<RateDisplayDetails>> GetRateDisplayDetails(int pRateNameID, int pProductTypeID, DateTime pStartDate, DateTime pEndDate)
        {
            // The date range is forwarded as given; this action does not check that pStartDate
            // precedes pEndDate.
            return await getWebService().GetRateDisplayDetails(pRateNameID, pProductTypeID, pStartDate, pEndDate);
        }

        [HttpGet]
        [Route("LoadRoomRatesList")]
        [LordaliaAuthorize]
        public async Task<IList<RoomRatesListItemStruct>> LoadRoomRatesList(bool pViewDeleted)
        {
            return await getWebService().LoadRoomRatesList(pViewDeleted);
        }

        [HttpGet]
        [Route("SetVenueDefaultReservationRate")]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> SetVenueDefaultReservationRate(int pRateNameID, bool pIsConference)
        {
            // Returns the builder's ResponseStruct as is, so the caller reads the outcome from
            // that struct rather than from a bool.
            return await getWebService().SetVenueDefaultReservationRate(pRateNameID, pIsConference);
        }

        [HttpGet]
        [Route("ChangeRateIsActive")]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> ChangeRateIsActive(int pRateNameID, bool pIsActive, int pActiveUserID)
        {
            return await getWebService().ChangeRateIsActive(pRateNameID, pIsActive, pActiveUserID);
        }

        [HttpGet]
        [Route("LoadMonthRates")]
        [LordaliaAuthorize]
        public async Task<SdhMonthRatesModel> LoadMonthRates(int pRateNameID, int pMonth, int pYear)
        {
            // Month and year are separate integers that are not range-checked here, so a month of
            // 13 reaches the builder unchanged.
            return await getWebService().LoadMonthRates(pRateNameID, pMonth, pYear);
        }

        [HttpGet]
        [Route("LoadAllMonthRates1")]
        [LordaliaAuthorize]
        public async Task<SdhMonthRatesModel> LoadAllMonthRates1(int pMonth, int pYear, int pRateNameID)
        {
            // The argument order differs from LoadMonthRates: month and year come before the rate
            // name ID, matching this builder method's own order.
            return await getWebService().LoadAllMonthRates1(pMonth, pYear, pRateNameID);
        }

        [HttpGet]
        [Route("LoadAllMonthRates3")]
        [LordaliaAuthorize]
        public async Task<SdhMonthRatesModel> LoadAllMonthRates3(int pMonth, int pYear, int pRateNameID, int pProductID, int pProductTypeID)
        {
            // Same month and year inputs as LoadAllMonthRates1, narrowed further by product and
            // product type IDs.
            return await getWebService().LoadAllMonthRates3(pMonth, pYear, pRateNameID, pProductID, pProductTypeID);
        }

        [HttpGet]
        [Route("GetDefaultReservationRate")]
        [LordaliaAuthorize]
        public async Task<SdhRateNameModel> GetDefaultReservationRate()
        {
            // Takes no arguments; the venue is implied by the session that getWebService reads.
            return await getWebService().GetDefaultReservationRate();
        }

        [HttpGet]
        [Route("RateOnAccount")]
        [LordaliaAuthorize]
        public async Task<bool> RateOnAccount(int pAccID, int pRateNameID)
        {
            return await getWebService().RateOnAccount(pAccID, pRateNameID); 
        }

        [HttpGet]
        [Route("GetAccountRatesList")]
        [LordaliaAuthorize]
        public async Task<List<AccountRateVals>> GetAccountRatesList(int pRateNameID)
        {
            return await getWebService().GetAccountRatesList(pRateNameID);
        }

        [HttpGet]
        [Route("RemoveMonthRate")]
        [LordaliaAuthorize]
        public async Task<bool> RemoveMonthRate(int pProductID, int pProductTypeID, int pRateNameID, int pActiveUserID) 
        {
            return await getWebService().RemoveMonthRate(pProductID, pProductTypeID, pRateNameID, pActiveUserID);
        }

        [HttpGet]
        [Route("GetRuleDisplayString")]
        [LordaliaAuthorize]
        public async Task<string> GetRuleDisplayString(int pRuleID)
        {
            return await getWebService().GetRuleDisplayString(pRuleID);
        }

        [HttpGet]
        [Route("CopyFromOtherMonth")]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> CopyFromOtherMonth(DateTime pRatesDate, DateTime pFromDate, Boolean pRetainPattern, int pRateNameID, Boolean pIsAccom, int pActiveUserID)
        {
            // Both dates and both flags pass straight through; the copy itself is carried out by
            // the builder.
            return await getWebService().CopyFromOtherMonth(pRatesDate, pFromDate, pRetainPattern, pRateNameID, pIsAccom, pActiveUserID);
        }

        [HttpGet]
        [Route("ValidateChildRateExtras")]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> ValidateChildRateExtras(int pRateNameID, DateTime pFromDate)
        {
            return await getWebService().ValidateChildRateExtras(pRateNameID, pFromDate);
        }

        [HttpGet]
        [Route("LoadLinkedRateRule")]
        [LordaliaAuthorize]
        public async Task<LinkedRateRuleModel> LoadLinkedRateRule(int pRuleID)
        {
            return await getWebService().LoadLinkedRateRule(pRuleID);
        }

        [HttpGet]
        [Route("UnLinkRate")]
        [LordaliaAuthorize]
        public async Task<bool> UnLinkRate(int pRateNameID)
        {
            return await getWebService().UnLinkRate(pRateNameID);
        }

        [HttpGet]
        [Route("CheckYearForMonthRates")]
        [LordaliaAuthorize]
        public async Task<List<ValidRateMonths>> CheckYearForMonthRates(int pRateNameID, int pYear)
        {
            return await getWebService().CheckYearForMonthRates(pRateNameID, pYear);
        }

        [HttpGet]
        [Route("LoadProductsRatesList")]
        [LordaliaAuthorize]
        public async Task<IList<ProductsRatesListItemStruct>> LoadProductsRatesList(bool pViewDeleted)
        {
            return await getWebService().LoadProductsRatesList(pViewDeleted);
        }

        [HttpGet]
        [Route("SetVenueDefaultRate")]
        [LordaliaAuthorize]
        public async Task<bool> SetVenueDefaultRate(int pRateNameID)
        {
            return await getWebService().SetVenueDefaultRate(pRateNameID);
        }

        [HttpGet]
        [Route("GetCalculateAllRatesData")]
        [LordaliaAuthorize]
        public async Task<List<CalculateProdRatesItem>> GetCalculateAllRatesData(int pRateNameID)
        {
            return await getWebService().GetCalculateAllRatesData(pRateNameID);
        }


        [HttpGet]
        [Route("RateExistsWithName")]
        [LordaliaAuthorize]
        public async Task<Boolean> RateExistsWithName(string pName)
        {
            // pName is forwarded unchanged; any trimming or case handling is left to the builder.
            return await getWebService().RateExistsWithName(pName);
        }

        [HttpGet]
        [Route("GetAutomatedCorrRateNames")]
        [LordaliaAuthorize]
        public async Task<List<SdhRateNameModel>> GetAutomatedCorrRateNames()
        {
            return await getWebService().GetAutomatedCorrRateNames();
        }

        [HttpGet]
        [Route("GetRateNameLevies")]
        [LordaliaAuthorize]
        public async Task<List<RateNameLevyInfo>> GetRateNameLevies()
        {
            return await getWebService().GetRateNameLevies();
        }

        [HttpPost]
        [Route("UpdateNewProductTypeRatesForLinkedRate")]
        [LordaliaAuthorize]
        public async Task<bool> UpdateNewProductTypeRatesForLinkedRate(UpdateNewLinkedMonthRates pModel)
        {
            // UpdateNewLinkedMonthRates is a complex type, so under ApiController it binds from
            // the request body.
            return await getWebService().UpdateNewProductTypeRatesForLinkedRate(pModel);
        }

        [HttpPost]
        [Route("CopyToOtherMonths")]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> CopyToOtherMonths(DateTime pFromDate, DateTime pStartDate, int pMonths, Boolean pRetainPattern, int pRateNameID, Boolean pIsAccom, int pActiveUserID)
        {
            // Although this is a POST, every parameter is a simple type, so all seven bind from
            // the query string and the body is not read.
            return await getWebService().CopyToOtherMonths(pFromDate, pStartDate, pMonths, pRetainPattern, pRateNameID, pIsAccom, pActiveUserID);

        }

        [HttpPost]
        [Route("SaveCustomRates")]
        [LordaliaAuthorize]
        public async Task<SdhCustomRateModel> SaveCustomRates(SdhCustomRateModel pCustomRate)
        {
            // The posted model binds from the body; the response is the builder's model rather
            // than an echo of the input.
            return await getWebService().SaveCustomRates(pCustomRate);
        }


        [HttpGet]
        [Route("HasLinkedRates")]
        [LordaliaAuthorize]
        public async Task<bool> HasLinkedRates(int pRateNameID)
        {
            return await getWebService().HasLinkedRates(pRateNameID);
        }

        [HttpPost]
        [Route("AddRoomRatePeriod")]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> AddRoomRatePeriod(RoomRateWizardModel pRateData, int pRateNameID, Boolean pIsAccom, int pActiveUserID)
        {
            // The wizard model binds from the body, while the rate ID, flag and user ID come from
            // the query string. ASP.NET Core allows only one body-bound parameter per action.
            return await getWebService().AddRoomRatePeriod(pRateData, pRateNameID, pIsAccom, pActiveUserID);
        }

        [HttpPost]
        [Route("SaveRoomRateWizardData")]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> SaveRoomRateWizardData(RoomRateWizardModel pRateData, int pActiveUserID)
        {
            return await getWebService().SaveRoomRateWizardData(pRateData, pActiveUserID);
        }

        [HttpPost]
        [Route("SaveAccountRatesList")]
        [LordaliaAuthorize]
        public async Task<SdhAccountRatesModel> SaveAccountRatesList(List<AccountRateVals> pAccountRates, int pRateNameID, int pActiveUserID)
        {
            // The list of account rates binds from the body; the rate name and user IDs come from
            // the query string.
            return await getWebService().SaveAccountRatesList(pAccountRates, pRateNameID, pActiveUserID);
        }

        [HttpPost]
        [Route("SaveRateName")]
        [LordaliaAuthorize]
        public async Task<SdhRateNameModel> SaveRateName(SdhRateNameModel pRateName, int pActiveUserID)
        {
            return await getWebService().SaveRateName(pRateName, pActiveUserID);
        }

        [HttpPost]
        [Route("SaveMonthRate")]
        [LordaliaAuthorize]
        public async Task<Boolean> SaveMonthRate(SdhMonthRatesModel pMonthRate, Boolean pIsAccom, int pProductID, int pActiveUserID)
        {
            // SdhMonthRatesModel binds from the body, and the remaining three values come from the
            // query string.
            return await getWebService().SaveMonthRate(pMonthRate, pIsAccom, pProductID, pActiveUserID);
        }

        [HttpPost, Route("SavePackageInvoiceDescriptions"), LordaliaAuthorize]
        public async Task<List<PackageInvoiceDescriptionModel>> SavePackageInvoiceDescriptions([FromBody]List<PackageInvoiceDescriptionModel> pItems, Int32 pRateNameID)
        {
            // The builder takes the rate ID first and the list second, the reverse of this
            // action's parameter order.
            return await getWebService().SavePackageInvoiceDescriptions(pRateNameID, pItems);
        }

        [HttpGet, Route("LoadPackageInvoiceDescriptions"), LordaliaAuthorize]
        public async Task<List<PackageInvoiceDescriptionModel>> LoadPackageInvoiceDescriptions(Int32 pRateNameID)
        {
            return await getWebService().LoadPackageInvoiceDescriptions(pRateNameID);
        }

        [HttpPost]
        [Route("PutLevies")]
        [LordaliaAuthorize]
        public async Task<Boolean> PutLevies(List<RateLevyInfo> pLevyInfos, Int32 pRateNameID, Int32 pActiveUserID)
        {
            // The levy list binds from the body; both Int32 values come from the query string.
            return await getWebService().PutLevies(pLevyInfos, pRateNameID, pActiveUserID);
        }

        [HttpPost]
        [Route("SaveCalculateAllRatesData")]
        [LordaliaAuthorize]
        public async Task<Boolean> SaveCalculateAllRatesData([FromBody]List<CalculateProdRatesItem> pProducts, Int32 pRateNameID, Int32 pActiveUserID)
        {
            // The explicit FromBody states what ApiController would already infer for the list
            // parameter.
            return await getWebService().SaveCalculateAllRatesData(pProducts, pRateNameID, pActiveUserID);
        }

        [HttpPost]
        [Route("GetRateValsFromParent")]
        [LordaliaAuthorize]
        public async Task<SdhMonthRatesModel.kRateVals> GetRateValsFromParent(int pChildRateNameID, SdhMonthRatesModel.kRateVals pRateVals)
        {
            // Although named Get, this is a POST because the kRateVals argument travels in the
            // request body. The value returned is the builder's result, not the posted object.
            return await getWebService().GetRateValsFromParent(pChildRateNameID,pRateVals);
        }

        [HttpPost]
        [Route("GetRateNameIDs")]
        [LordaliaAuthorize]
        public async Task<List<int>> GetRateNameIDs(RateNameIDsData pData)
        {
            // RateNameIDsData binds from the body, and the matching IDs come back as a plain list
            // of ints.
            return await getWebService().GetRateNameIDs(pData);
        }

        [HttpPost]
        [Route("InsertAccountRates")]
        [LordaliaAuthorize]
        public async Task<SdhAccountRatesModel> InsertAccountRates(InsertAccountRatesStruct pData)
        {
            return await getWebService().InsertAccountRates(pData);
        }

        [HttpPost]
        [Route("RemoveAccountRate")]
        [LordaliaAuthorize]
        public async Task<SdhAccountRatesModel> RemoveAccountRate(SdhAccountRatesModel pAccountRates, int pRateNameID)
        {
            // The model binds from the body and the rate ID from the query string; the
            // SdhAccountRatesModel returned by the builder is sent back.
            return await getWebService().RemoveAccountRate(pAccountRates, pRateNameID);
        }

        [HttpPost]
        [Route("UpdateProductMonthRate")]
        [LordaliaAuthorize]
        public async Task UpdateProductMonthRate(int pProductID, int pProductTypeID, int pRateNameID, int pMonths, decimal pPrice)
        {
            // Returns no value, so the response carries no body. The action still awaits the
            // builder so that any failure reaches the framework instead of being lost.
            await getWebService().UpdateProductMonthRate(pProductID, pProductTypeID, pRateNameID, pMonths, pPrice);
        }

    }

}
