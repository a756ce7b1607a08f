/*
 * Exposes the rate web API as a set of async methods, each forwarding one endpoint to the injected
 * ICommunicationWrapper's WebApiCall. Each method builds an endpoint name plus a query string by
 * concatenation and passes it to the wrapper. Some calls send only that URL. Others also send a
 * request object, and most of those use RestSharp's Method.Post, so the payload travels as the
 * body while IDs and flags stay in the query. Each result is deserialized into the type named by
 * the generic argument. Any exception is rethrown unchanged.
 */
using AutoMapper;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using System;
using RestSharp;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Holds no per-call state. Each method builds its request from its own arguments alone, so the
    /// result depends only on those arguments and on what the wrapper and server return.
    /// </summary>
    public class RatesWebserviceBuilder 
    {
        private IMapper _mapper;
        /// <summary>
        /// All request traffic goes through this wrapper. The strings built below hold only an
        /// endpoint name and query string, never a host part.
        /// </summary>
        private ICommunicationWrapper _restClient;

        /// <summary>
        /// Stores both dependencies without null checks. A null restClient therefore surfaces as a
        /// NullReferenceException inside the first method called, which the catch then rethrows.
        /// </summary>
        public RatesWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<SdhCustomRateModel> GetCustomRate(int pCustomRateID)
        {
            try
            {
                // pCustomRateID is appended by int concatenation. For example, 42 gives
                // "GetCustomRate?pCustomRateID=42".
                return await _restClient.WebApiCall<SdhCustomRateModel>("GetCustomRate?pCustomRateID=" + pCustomRateID);
            }
            catch (Exception)
            {
                // throw; rethrows the caught exception with its original stack trace, so callers
                // see the wrapper's failure as-is. Every method below closes with this same
                // pattern.
                throw;
            }
        }

        public async Task<int> GetOpenRateUserID(int pRateID, int pActiveUserID)
        {
            try
            {
                // Both IDs are joined with "&". For example, pRateID 12 and pActiveUserID 3 give
                // "GetOpenRateUserID?pRateID=12&pActiveUserID=3".
                return await _restClient.WebApiCall<int>("GetOpenRateUserID?pRateID=" + pRateID + "&pActiveUserID=" + pActiveUserID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> RateExist(int pRateID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            try
            {
                // Bool arguments concatenate through bool.ToString, so they arrive as "True" or
                // "False". For example, pResetToActive true adds "&pResetToActive=True", and the
                // receiving side must accept that casing.
                return await _restClient.WebApiCall<bool>("RateExist?pRateID=" + pRateID + "&pUserID=" + pUserID + "&pResetToActive=" + pResetToActive + "&pActiveUserID=" + pActiveUserID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> RemoveRate(int pRateID, int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("RemoveRate?pRateID=" + pRateID + "&pUserID=" + pUserID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<SdlPOSRateRulesModel>> GetAllPOSRateRules(bool pInclInActive, string pTerminalNo)
        {
            try
            {
                // pTerminalNo is appended as-is. A null value concatenates as an empty string,
                // which leaves the query ending in "&pTerminalNo=".
                return await _restClient.WebApiCall<List<SdlPOSRateRulesModel>>("GetAllPOSRateRules?pInclInActive=" + pInclInActive + "&pTerminalNo=" + pTerminalNo);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> GetRateIsPackage(int pRateNameID)
        {
            try
            {
                // The response body is deserialized straight to bool. Any status or wrapping the
                // endpoint returns is left to WebApiCall to handle.
                return await _restClient.WebApiCall<bool>("GetRateIsPackage?pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> IsRateLinkedToProduct(int pProductID, int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsRateLinkedToProduct?pProductID=" + pProductID + "&pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> GetRateName(int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetRateName?pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<ProductInfo>> LoadRateExtras(int pRateNameID)
        {
            try
            {
                // The result is deserialized as a list of ProductInfo. An empty list and a null
                // result are both passed back unchanged for the caller to handle.
                return await _restClient.WebApiCall<List<ProductInfo>>("LoadRateExtras?pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhRateNameModel> LoadRateName(int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhRateNameModel>("LoadRateName?pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<SdhRateNameModel>> GetAllRateNames(bool pIsActive)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhRateNameModel>>("LoadAllRateNames?pIsActive=" + pIsActive);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<PosRateNames>> GetRateNamesCombo(int pProductID, int pAccountID, RateConsts pRateType, bool pAccomOnly, bool pForConference, ShAppTypes pCurrentApp, DateTime pStartDate, DateTime pEndDate, bool pExcludeConferenceOnly)
        {
            try
            {
                // The two enum arguments are cast to int, so their numeric values are sent rather
                // than member names; renumbering either enum changes what the server receives.
                // Both dates are formatted as "yyyy-MM-dd", so any time of day is dropped.
                return await _restClient.WebApiCall<List<PosRateNames>>("GetRateNames?pProductID=" + pProductID + "&pAccountID=" + pAccountID + "&pRateType=" + (int)pRateType + "&pAccomOnly=" + pAccomOnly + "&pForConference=" + pForConference + "&pCurrentApp=" + (int)pCurrentApp + "&pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd") + "&pExcludeConferenceOnly=" + pExcludeConferenceOnly);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<int> GetRateType(int pProductID, int pRateNameID, DateTime pDate)
        {
            try
            {
                // Only the calendar day of pDate is sent. Two DateTime values on the same day with
                // different times produce the identical request.
                return await _restClient.WebApiCall<int>("GetRateType?pProductID=" + pProductID + "&pRateNameID=" + pRateNameID + "&pDate=" + pDate.ToString("yyyy-MM-dd"));
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<CustomRateExtraProductDisplay>> GetExtraCustomRateProducts(int pCustomRateID)
        {
            try
            {
                return await _restClient.WebApiCall<List<CustomRateExtraProductDisplay>>("GetExtraCustomRateProducts?pCustomRateID=" + pCustomRateID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<RateDisplayDetails>> GetRateDisplayDetails(int pRateNameID, int pProductTypeID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // Start and end dates are sent as day-only strings. Nothing here checks that
                // pEndDate is not before pStartDate, so any order reaches the server.
                return await _restClient.WebApiCall<List<RateDisplayDetails>>("GetRateDisplayDetails?pRateNameID=" + pRateNameID + "&pProductTypeID=" + pProductTypeID + "&pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd"));
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> HasLinkedRates(int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("HasLinkedRates?pRateNameID=" + pRateNameID);
            }
            catch
            {
                throw;
            }
        }

        public async Task<SdhCustomRateModel> SaveCustomRates(SdhCustomRateModel pCustomRate)
        {
            try
            {
                // The model is passed as the second argument with no Method. Which verb is used
                // therefore depends on that WebApiCall overload's own behaviour.
                return await _restClient.WebApiCall<SdhCustomRateModel>("SaveCustomRates", pCustomRate);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhRateNameModel> LoadNewRateName(int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhRateNameModel>("LoadNewRateName");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IList<RoomRatesListItemStruct>> LoadRoomRatesList(bool pViewDeleted)
        {
            try
            {
                // The call asks for a concrete List and returns it through the IList signature, so
                // callers receive a List behind the interface.
                return await _restClient.WebApiCall<List<RoomRatesListItemStruct>>("LoadRoomRatesList?pViewDeleted=" + pViewDeleted);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<ResponseStruct> SaveRoomRateWizardData(RoomRateWizardModel pRateData, int pActiveUserID)
        {
            try
            {
                // The wizard model travels as the POST body. Only the acting user ID goes in the
                // query string.
                return await _restClient.WebApiCall<ResponseStruct>("SaveRoomRateWizardData?pActiveUserID=" + pActiveUserID, pRateData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<ResponseStruct> AddRoomRatePeriod(RoomRateWizardModel pRateData, int pRateNameID, bool pIsAccom, int pActiveUserID)
        {
            try
            {
                // Mixes body and query: the wizard model is the POST body, while pRateNameID and
                // pIsAccom in the query identify which rate and which kind of period it applies
                // to.
                return await _restClient.WebApiCall<ResponseStruct>("AddRoomRatePeriod?pActiveUserID=" + pActiveUserID + "&pIsAccom=" + pIsAccom + "&pRateNameID=" + pRateNameID, pRateData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<ResponseStruct> SetVenueDefaultReservationRate(int pRateNameID, bool pIsConference)
        {
            try
            {
                // pIsConference is sent as "True" or "False" next to the rate ID. With no body or
                // Method argument, this uses the wrapper's default verb.
                return await _restClient.WebApiCall<ResponseStruct>("SetVenueDefaultReservationRate?pRateNameID=" + pRateNameID + "&pIsConference=" + pIsConference);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<ResponseStruct> ChangeRateIsActive(int pRateNameID, bool pIsActive, int pActiveUserID)
        {
            try
            {
                // Sends the requested active state together with the acting user ID. The
                // ResponseStruct result is returned to the caller without inspection.
                return await _restClient.WebApiCall<ResponseStruct>("ChangeRateIsActive?pRateNameID=" + pRateNameID + "&pIsActive=" + pIsActive + "&pActiveUserID=" + pActiveUserID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhMonthRatesModel> LoadMonthRates(int pRateNameID, int pMonth, int pYear)
        {
            try
            {
                // pMonth and pYear are sent as plain integers with no range check. For example,
                // pMonth 13 goes out as "pMonth=13" and is left to the server to reject or
                // interpret.
                return await _restClient.WebApiCall<SdhMonthRatesModel>("LoadMonthRates?pRateNameID=" + pRateNameID + "&pMonth=" + pMonth + "&pYear=" + pYear);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Argument order here is month, year, then rate name ID, unlike LoadMonthRates, which
        /// takes the rate name ID first. Positional callers must match each signature separately
        /// because all three are ints.
        /// </summary>
        public async Task<SdhMonthRatesModel> LoadAllMonthRates1(int pMonth, int pYear, int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhMonthRatesModel>("LoadAllMonthRates1?pMonth=" + pMonth + "&pYear=" + pYear + "&pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhMonthRatesModel> LoadAllMonthRates3(int pMonth, int pYear, int pRateNameID, int pProductID, int pProductTypeID)
        {
            try
            {
                // Same month, year and rate query as LoadAllMonthRates1, plus product and product
                // type IDs. All five ints are positional, so swapping any two compiles silently.
                return await _restClient.WebApiCall<SdhMonthRatesModel>("LoadAllMonthRates3?pMonth=" + pMonth + "&pYear=" + pYear + "&pRateNameID=" + pRateNameID + "&pProductID=" + pProductID + "&pProductTypeID=" + pProductTypeID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhRateNameModel> GetDefaultReservationRate()
        {
            try
            {
                // Takes no arguments, so the endpoint name alone forms the request.
                return await _restClient.WebApiCall<SdhRateNameModel>("GetDefaultReservationRate");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<PosRateNames>> GetRatesNotLinked()
        {
            try
            {
                return await _restClient.WebApiCall<List<PosRateNames>>("GetRatesNotLinked");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> RateOnAccount(int pAccID, int pRateNameID)
        {
            try
            {
                // The account parameter goes out as pAccID, the name this endpoint's query uses.
                return await _restClient.WebApiCall<bool>("RateOnAccount?pAccID=" + pAccID + "&pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<AccountRateVals>> GetAccountRatesList(int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<List<AccountRateVals>>("GetAccountRatesList?pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhAccountRatesModel> SaveAccountRatesList(List<AccountRateVals> pAccountRates, int pRateNameID, int pActiveUserID)
        {
            try
            {
                // The whole list of account rate values is posted as the body. Rate name and user
                // IDs travel in the query.
                return await _restClient.WebApiCall<SdhAccountRatesModel>("SaveAccountRatesList?pRateNameID=" + pRateNameID + "&pActiveUserID=" + pActiveUserID, pAccountRates, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhRateNameModel> SaveRateName(SdhRateNameModel pRateName , int pActiveUserID)
        {
            try
            {
                // The rate name model is posted as the body. The returned SdhRateNameModel is a
                // separate deserialized object, not the instance that was passed in.
                return await _restClient.WebApiCall<SdhRateNameModel>("SaveRateName?pActiveUserID=" + pActiveUserID, pRateName, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> SaveMonthRate(SdhMonthRatesModel pMonthRate, bool pIsAccom, int pProductID, int pActiveUserID)
        {
            try
            {
                // The month rate model is posted with accom flag, product ID and user ID in the
                // query. Success comes back as a plain bool.
                return await _restClient.WebApiCall<bool>("SaveMonthRate?pActiveUserID=" + pActiveUserID + "&pIsAccom=" + pIsAccom + "&pProductID=" + pProductID, pMonthRate, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<PackageInvoiceDescriptionModel>> SavePackageInvoiceDescriptions(int pRateNameID, List<PackageInvoiceDescriptionModel> pItems)
        {
            try
            {
                // Posts the item list and deserializes the response as the same model list type. A
                // null pItems is passed through to the wrapper as the body.
                return await _restClient.WebApiCall<List<PackageInvoiceDescriptionModel>>("SavePackageInvoiceDescriptions?pRateNameID=" + pRateNameID, pItems, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<PackageInvoiceDescriptionModel>> LoadPackageInvoiceDescriptions(int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<List<PackageInvoiceDescriptionModel>>("LoadPackageInvoiceDescriptions?pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> RemoveMonthRate(int pProductID, int pProductTypeID, int pRateNameID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("RemoveMonthRate?pProductID=" + pProductID + "&pProductTypeID=" + pProductTypeID + "&pRateNameID=" + pRateNameID + "&pActiveUserID=" + pActiveUserID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> GetRuleDisplayString(int pRuleID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetRuleDisplayString?pRuleID=" + pRuleID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> PutLevies(List<RateLevyInfo> pLevyInfos, int pRateNameID, int pActiveUserID)
        {
            try
            {
                // Posts the levy list as the body, keyed by rate name and acting user in the
                // query.
                return await _restClient.WebApiCall<bool>("PutLevies?pActiveUserID=" + pActiveUserID + "&pRateNameID=" + pRateNameID, pLevyInfos, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<ResponseStruct> CopyToOtherMonths(DateTime pFromDate, DateTime pStartDate, int pMonths, bool pRetainPattern, int pRateNameID, bool pIsAccom, int pActiveUserID)
        {
            try
            {
                // Passes null as the body while forcing Method.Post, so every input, including
                // both day-only dates and the month count, travels in the query string.
                return await _restClient.WebApiCall<ResponseStruct>("CopyToOtherMonths?pFromDate=" + pFromDate.ToString("yyyy-MM-dd") + "&pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pMonths=" + pMonths + "&pRetainPattern=" + pRetainPattern + "&pRateNameID=" + pRateNameID + "&pActiveUserID=" + pActiveUserID + "&pIsAccom=" + pIsAccom, null, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<ResponseStruct> ValidateChildRateExtras(int pRateNameID, DateTime pFromDate)
        {
            try
            {
                // Only the day part of pFromDate is sent. The bare catch rethrows exactly like the
                // typed catches elsewhere.
                return await _restClient.WebApiCall<ResponseStruct>("ValidateChildRateExtras?pRateNameID=" + pRateNameID + "&pFromDate=" + pFromDate.ToString("yyyy-MM-dd"));
            }
            catch
            {
                throw;
            }
        }

        public async Task<ResponseStruct> CopyFromOtherMonth(DateTime pRatesDate, DateTime pFromDate, bool pRetainPattern, int pRateNameID, bool pIsAccom, int pActiveUserID)
        {
            try
            {
                // Unlike CopyToOtherMonths, no body or Method is passed, so this request uses the
                // wrapper's default verb. All inputs still go in the query string.
                return await _restClient.WebApiCall<ResponseStruct>("CopyFromOtherMonth?pRatesDate=" + pRatesDate.ToString("yyyy-MM-dd") + "&pFromDate=" + pFromDate.ToString("yyyy-MM-dd") + "&pRetainPattern=" + pRetainPattern + "&pRateNameID=" + pRateNameID + "&pActiveUserID=" + pActiveUserID + "&pIsAccom=" + pIsAccom);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<LinkedRateRuleModel> LoadLinkedRateRule(int pRuleID)
        {
            try
            {
                return await _restClient.WebApiCall<LinkedRateRuleModel>("LoadLinkedRateRule?pRuleID=" + pRuleID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> UnLinkRate(int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UnLinkRate?pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<ValidRateMonths>> CheckYearForMonthRates(int pRateNameID, int pYear)
        {
            try
            {
                // The query lists pYear before pRateNameID, the reverse of the signature. The
                // server binds parameters by name, so this order has no effect.
                return await _restClient.WebApiCall<List<ValidRateMonths>>("CheckYearForMonthRates?pYear=" + pYear + "&pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IList<ProductsRatesListItemStruct>> LoadProductsRatesList(bool pViewDeleted)
        {
            try
            {
                // Like LoadRoomRatesList, it fetches a concrete List and returns it through IList.
                return await _restClient.WebApiCall<List<ProductsRatesListItemStruct>>("LoadProductsRatesList?pViewDeleted=" + pViewDeleted);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> SetVenueDefaultRate(int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SetVenueDefaultRate?pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<CalculateProdRatesItem>> GetCalculateAllRatesData(int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<List<CalculateProdRatesItem>>("LoadCalculateProdRatesData?pRateNameID=" + pRateNameID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> SaveCalculateAllRatesData(List<CalculateProdRatesItem> pProducts, int pRateNameID, int pActiveUserID)
        {
            try
            {
                // The product list is the POST body. The rate name and acting user go in the
                // query.
                return await _restClient.WebApiCall<bool>("SaveCalculateAllRatesData?pRateNameID=" + pRateNameID + "&pActiveUserID=" + pActiveUserID, pProducts, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> RateExistsWithName(string pName)
        {
            try
            {
                // Uri.EscapeDataString percent-encodes the name so characters such as spaces, & or
                // ? cannot split the query; for example, "A&B" becomes "A%26B". A null pName makes
                // EscapeDataString throw ArgumentNullException, which the catch rethrows.
                return await _restClient.WebApiCall<bool>("RateExistsWithName?pName=" + Uri.EscapeDataString(pName));
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhMonthRatesModel.kRateVals> GetRateValsFromParent(int pChildRateNameID, SdhMonthRatesModel.kRateVals pRateVals)
        {
            try
            {
                // Posts the nested kRateVals instance as the body and deserializes the response
                // into a new kRateVals instance. The child rate ID goes in the query.
                return await _restClient.WebApiCall<SdhMonthRatesModel.kRateVals>("GetRateValsFromParent?pChildRateNameID=" + pChildRateNameID, pRateVals, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<SdhRateNameModel>> GetAutomatedCorrRateNames()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhRateNameModel>>("GetAutomatedCorrRateNames");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<RateNameLevyInfo>> GetRateNameLevies()
        {
            try
            {
                return await _restClient.WebApiCall<List<RateNameLevyInfo>>("GetRateNameLevies");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> UpdateNewProductTypeRatesForLinkedRate(UpdateNewLinkedMonthRates pModel)
        {
            try
            {
                // All inputs live in the posted model, so the endpoint name carries no query
                // string.
                return await _restClient.WebApiCall<bool>("UpdateNewProductTypeRatesForLinkedRate", pModel, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<int>> GetRateNameIDs(RateNameIDsData pData)
        {
            try
            {
                // The filter data is posted as the body. The response is a list of integer IDs.
                return await _restClient.WebApiCall<List<int>>("GetRateNameIDs", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhAccountRatesModel> InsertAccountRates(InsertAccountRatesStruct pData)
        {
            try
            {
                return await _restClient.WebApiCall<SdhAccountRatesModel>("InsertAccountRates", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhAccountRatesModel> RemoveAccountRate(SdhAccountRatesModel pAccountRates, int pRateNameID)
        {
            try
            {
                // Posts the account rates model as the body with the rate name ID in the query.
                // The updated model is returned as a new deserialized instance.
                return await _restClient.WebApiCall<SdhAccountRatesModel>("RemoveAccountRate?pRateNameID=" + pRateNameID, pAccountRates, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task UpdateProductMonthRate(int pProductID, int pProductTypeID, int pRateNameID, int pMonths, decimal pPrice)
        {
            try
            {
                // Uses the non-generic WebApiCall, so the task completes with no value and only an
                // exception signals failure. pPrice goes through decimal's default string
                // conversion, which follows the current culture's number format.
                await _restClient.WebApiCall("UpdateProductMonthRate?pProductID=" + pProductID + "&pProductTypeID=" + pProductTypeID + "&pRateNameID=" + pRateNameID + "&pMonths=" + pMonths + "&pPrice=" + pPrice);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
