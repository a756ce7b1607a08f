/*
 * ASP.NET Core POST endpoints that mostly pass their bound parameters straight to BelraBex and
 * TorteBex helpers and return whatever those helpers give back. Report endpoints build a TorteBex
 * report object from the request and return its GetViewer model, while export endpoints build an
 * exporter, await its export step and then read the zip bytes from that same object.
 * SdlCache.ActiveVenue is shared state: it decides which accounting exporter runs and which
 * venue's storage area is searched for cached reports. The controller's _fileStorage and
 * _storageOptions members back the report cache, which ConvertReportToExcel reads and
 * CleanupReportCache prunes. The user-related endpoints take a loose JObject body and pull named
 * keys out of it by hand.
 */
namespace WEBAPI.Controllers
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Text;
  using System.Threading.Tasks;
  using System.Xml;
  using System.Data;
  using System.Data.Common;
  using global::BelraBex;
  using TorteBex;

  using Infrastructure.Common;
  using Infrastructure.Common.Enums;
  using Infrastructure.Common.Models;
  using Infrastructure.Common.Structs;

  using Logging;

  using DatabaseHandlers;
  using DatabaseHandlers.DatabaseInterface;
  using static Infrastructure.Common.Models.SdlGLCodesWebModel;
  using Infrastructure.Common.PMS2WEB.Models;
  using Microsoft.AspNetCore.Mvc;
  using Lordalia.Storage.Application.Contracts;
  using Lordalia.Storage.Domain;
  using Lordalia.Storage.Infrastructure;
  using WEBAPI.Attributes;

  public partial class PostController : Controller
  {
    #region Methods

    #region Actions
    [HttpPost("AllocatePaymentToInvoices")]
    public async Task<ResponseStruct> AllocatePaymentToInvoices(AllocatePaymentToInvoiceStruct pData, int pActiveUserID)
    {
      // The last two arguments are passed as null, and the awaited response comes back to the
      // caller as it is.
      return await SdhInvoice.AllocatePaymentToInvoices(pData, pActiveUserID, null, null);
    }

    [HttpPost("GeneratePosPostingsReport")]
    public ReportModel GeneratePosPostingsReport(DateTime pStartDate, DateTime pEndDate, int pSummariseBy, bool pPrintReservations, bool pPrintAccounts, bool pPrintCasualSales)
    {
      // The final constructor argument is fixed to false, so callers of this endpoint cannot set
      // it.
      TorteBex.Transactions.POSPostings pPostingsReport = new TorteBex.Transactions.POSPostings(pStartDate, pEndDate, pSummariseBy, pPrintReservations, pPrintAccounts, pPrintCasualSales, false);
      return pPostingsReport.GetViewer();
    }

    [HttpPost("GeneratePosReturnsReport")]
    public ReportModel GeneratePosReturnsReport(DateTime pStartDate, DateTime pEndDate)
    {
      TorteBex.POS_And_Stock.POSReturns pReturnReport = new TorteBex.POS_And_Stock.POSReturns(pStartDate, pEndDate);
      return pReturnReport.GetViewer();
    }

    [HttpPost("PostToPastel")]
    public async Task<byte[]> PostToPastel(int pAccountingExportID)
    {
      // DoExport must be awaited before DownloadZipFile, because the zip is read from this same
      // exporter instance after the export has run.
      GarletorPastelSageExport posting = new GarletorPastelSageExport(pAccountingExportID);
      await posting.DoExport();
      return posting.DownloadZipFile();
    }

    [HttpPost("PostToPastelSummary")]
    public async Task<byte[]> PostToPastelSummary(int pAccountingExportID, int pAccountingType)
    {
       // The active venue's accounting system picks the exporter. Sage300 uses SdlSage300Export,
       // and any other value falls through to GarletorPastelSageExport. Both receive the same
       // export ID and type, and both need DoExportSummary to finish before their zip is read.
       int accountingSystem = SdlCache.ActiveVenue.AccountingSystem;
       if(accountingSystem == (int)AccountingSystem.Sage300)
       {
         SdlSage300Export posting = new SdlSage300Export(pAccountingExportID, pAccountingType);
         await posting.DoExportSummary();
         return posting.DownloadZipFile();
       }
       else
       {
         GarletorPastelSageExport posting = new GarletorPastelSageExport(pAccountingExportID, pAccountingType);
         await posting.DoExportSummary();
         return posting.DownloadZipFile();
       }
    }

    [HttpPost("ExportToPastel")]
    public byte[] ExportToPastel(int pPastelExportID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter, bool pIsDayEnd)
    {
      // There is no separate export step here: the constructor arguments are all the object gets
      // before DownloadZipFile is called.
      TorteBex.Month_End.ExportToPastel ExportReport = new TorteBex.Month_End.ExportToPastel(pPastelExportID, pSummarise, pGroupAccounts, pMonthEndFilter, pIsDayEnd);
      return ExportReport.DownloadZipFile();
    }

    [HttpPost("GetTransByGLCodesReport")]
    public ReportModel GetTransByGLCodesReport(DateTime pStartDate, DateTime pEndDate, TorteBex.Transactions.ByGLCodesReport.GenerateData pData)
    {
      TorteBex.Transactions.ByGLCodesReport report = new TorteBex.Transactions.ByGLCodesReport(pStartDate, pEndDate, pData);
      return report.GetViewer();
    }

    [HttpPost("UpdateGLMapping")]
    public async Task<ResponseStruct> UpdateGLMapping(int pActiveUserID)
    {
      // An empty string is passed in as the message. The response's MessageText comes from the
      // third tuple element, ExceptionMessage, and the second element is not copied into the
      // response.
      string strMessageText = string.Empty;
      (bool Result, string MessageText, string ExceptionMessage) = await SdlAccountingExports.UpdateMapping(pActiveUserID, strMessageText);
      return new ResponseStruct()
      {
        MessageText = ExceptionMessage,
        Result = Result
      };
    }

    [HttpPost("LoadGLCodesData")]
    public GarletorGLCodesWeb LoadGLCodesData(List<XeroAccount> pXeroAccounts)
    {
      // The model is built entirely from the posted Xero accounts and returned as the response
      // body.
      GarletorGLCodesWeb GLCodes = new GarletorGLCodesWeb(pXeroAccounts);
      return GLCodes;
    }

    [HttpPost("MarketingContactsAsExcel")]
    public byte[] MarketingContactsAsExcel(List<MarketingContact> pMarketingContacts)
    {
      // The posted contacts are turned into a byte array by GetBytes, with no search or database
      // step here.
      TorteBex.General.MarketingContacts MarketingContacts = new TorteBex.General.MarketingContacts(pMarketingContacts);
      return MarketingContacts.GetBytes();
    }

    [HttpPost("MarketingContactsSearch")]
    public async Task<List<MarketingContact>> MarketingContactsSearch(ContactsSearchOptions pSearchOptions)
    {
      return await SdlContact.SearchMarketingContacts(pSearchOptions);
    }

    [HttpPost("SaveModifierRule")]
    public async Task<SdlModifierRulesModel> SaveModifierRule(SdlModifierRulesModel pRule, int pActiveUserID)
    {
      return await SdlModifierRules.Save(pRule, pActiveUserID);
    }

    [HttpPost("SaveAllModifierRules")]
    public async Task<List<SdlModifierRulesModel>> SaveAllModifierRules(List<SdlModifierRulesModel> pRules, int pActiveUserID)
    {
      return await SdlModifierRules.SaveAll(pRules, pActiveUserID);
    }

    [HttpPost("CheckModifierRuleExist")]
    public async Task<ResponseStruct> CheckModifierRuleExist(SdlModifierRulesModel pRule)
    {
      return await SdlModifierRules.CheckRuleExists(pRule);
    }

    [HttpPost("ConvertReportToExcel")]
    public async Task<IActionResult> ConvertReportToExcel(Infrastructure.Common.Structs.ReportExportRequest pRequest)
    {
      // The cache key must be a GUID in "N" form: 32 hex digits with no hyphens or braces. A null
      // request, a blank key or a key in another format (hyphenated, for example) gets 410 Gone,
      // the same answer as an expired report, so only GUID-shaped keys reach the storage lookup.
      if (pRequest == null || string.IsNullOrWhiteSpace(pRequest.CacheKey) || !Guid.TryParseExact(pRequest.CacheKey, "N", out _))
        return StatusCode(410, "Report expired. Please regenerate the report and export again.");

      // The location combines the Report category, the active venue's ID and the key, so a key is
      // only looked up under the venue that is active for this request.
      StorageLocation location = new StorageLocation(StorageCategory.Report, SdlCache.ActiveVenue.VenueID, pRequest.CacheKey);

      using Stream? stream = await _fileStorage.OpenReadAsync(location);
      // A missing cached file is reported as 410 with the same message as a bad key, so the
      // client's only choice either way is to regenerate the report.
      if (stream == null)
        return StatusCode(410, "Report expired. Please regenerate the report and export again.");

      // The stored archive is decompressed back into a ReportModel, converted to Excel bytes and
      // returned with 200 OK.
      ReportModel model = TorteBex.ReportConverter.ReportArchive.Decompress(stream);
      byte[] bytes = TorteBex.ReportConverter.Converter.ConvertToExcel(model);

      return Ok(bytes);
    }

    [HttpPost("CleanupReportCache")]
    public async Task<bool> CleanupReportCache(List<int> pVenueIDs)
    {
      // Report files are deleted according to the configured ReportRetention period. The method
      // returns true once the awaited deletion finishes; if deletion throws, the exception
      // propagates instead.
      await _fileStorage.DeleteExpiredAsync(StorageCategory.Report, _storageOptions.ReportRetention);

      return true;
    }
    #endregion

    #region 3PartyApiController

    [HttpPost("SaveCalculateAllRatesData")]
    public async Task<bool> SaveCalculateAllRatesData(List<CalculateProdRatesItem> pProducts, int pRateNameID, int pActiveUserID)
    {
      return await SdhMonthRates.SaveCalculateAllRatesData(pProducts, pRateNameID, pActiveUserID);
    }

    [HttpPost("ReAllocateInvoiceTransactions")]
    public async Task<SdhInvoiceModel> ReAllocateInvoiceTransactions(SdhInvoiceModel pInvoice, int pActiveUserID)
    {
      // The invoice's Transactions are replaced with the reallocated list, and the same model is
      // returned with its other fields as posted.
      pInvoice.Transactions = await SdhInvoice.ReAllocateTransactions(pInvoice, pActiveUserID);

      return pInvoice;
    }

    [HttpPost("GOSWriteDebugLog")]
    public bool GOSWriteDebugLog(int pResID, int pContactID, string pComponentName, string pMessage, [FromBody] object pObject)
    {
      // Only pObject is bound from the request body; the IDs, component name and message are
      // simple parameters. The endpoint returns true after the call whatever it logged.
      GuestOnlineAccountDirect.WriteDebugLog(pResID, pContactID, pComponentName, pMessage, pObject);
      return true;
    }

    [HttpPost("EGuestSendActivations")]
    public async Task<ResponseStruct> EGuestSendActivations(List<GuestOnlineAccountGuestsStruct> pGuests, int pActiveUserID)
    {
      // The only difference from GoaSendActivations is the final flag: true here, false there.
      return await GuestOnlineAccount.SendActivations(pGuests, pActiveUserID, true);
    }

    [HttpPost("SaveVenueEGuestTextLordalia")]
    public async Task<bool> SaveVenueEGuestTextLordalia(int pVenueID, [FromBody] string pText)
    {
      return await SdlVenueInfo.SaveEGuestTextLordalia(pVenueID, pText);
    }

    [HttpPost("SaveGuestRegistrationSetupInfo")]
    public async Task<OnlineGuestRegistrationSetupModel> SaveGuestRegistrationSetupInfo(OnlineGuestRegistrationSetupModel pSetupInfo)
    {
      return await GuestRegistrationSetup.SaveSetupInfo(pSetupInfo);
    }

    [HttpPost("SaveAccountRates")]
    public async Task<SdhAccountRatesModel> SaveAccountRates(SdhAccountRatesModel pAccountRates, int pActiveUserID)
    {
      // The awaited result of SdhAccountRates.Save is returned to the caller as it is.
      return await SdhAccountRates.Save(pAccountRates);
    }

    [HttpPost("ConvertGuestOnlineComment")]
    public async Task<ResponseStruct> ConvertGuestOnlineComment(GuestOnlineMessage pMessage, int pActiveUserID)
    {
      return await GuestOnlineAccount.ConvertGuestOnlineComment(pMessage, pActiveUserID);
    }

    [HttpPost("ActionRemoveGuestOnlineComments")]
    public async Task<bool> ActionRemoveGuestOnlineComments(List<int> pCommentIDs, int pActiveUserID)
    {
      return await GuestOnlineAccount.ActionRemoveGuestOnlineComments(pCommentIDs, pActiveUserID);
    }

    [HttpPost("GoaSendActivations")]
    public async Task<ResponseStruct> GoaSendActivations(List<GuestOnlineAccountGuestsStruct> pGuests, int pActiveUserID)
    {
      return await GuestOnlineAccount.SendActivations(pGuests, pActiveUserID, false);
    }

    [HttpPost("GoaLoadAllInHouseGuests")]
    public async Task<List<GuestOnlineAccountGuestsStruct>> GoaLoadAllInHouseGuests(GuestOnlineAccountGuestsParams pData)
    {
      // pData must be non-null, since its ResIDs and ContactIDs are read directly here.
      return await GuestOnlineAccount.LoadAllInHouseGuests(pData.ResIDs, pData.ContactIDs);
    }

    [HttpPost("GOSSaveInvoiceOption")]
    public async Task<bool> GOSSaveInvoiceOption(int pResID, int pContactID, [FromBody] string pEmailAddress)
    {
      // A new GuestOnlineAccountDirect is created for each call, so no instance state carries over
      // between requests. The same applies to the two GOS endpoints below.
      return await new GuestOnlineAccountDirect().SaveInvoiceOption(pResID,pContactID, pEmailAddress);
    }

    [HttpPost("GOSSavePayment")]
    public async Task<bool> GOSSavePayment(int pResID, int pContactID, [FromBody] OnlinePaymentData pPaymentData)
    {
      return await new GuestOnlineAccountDirect().SavePayment(pResID, pContactID, pPaymentData);
    }

    [HttpPost("GOSSaveServiceMessage")]
    public async Task<bool> GOSSaveServiceMessage(int pResID, int pContactID, [FromBody] string pRemarks)
    {
      return await new GuestOnlineAccountDirect().SaveServiceMessage(pResID, pContactID, pRemarks);
    }

    [HttpPost("UpdateReservationExchangeRate")]
    public UpdateResExchangeRateResponse UpdateReservationExchangeRate(SdhReservationModel pRes, bool pWholeGroup, decimal pExchangeRate, int pActiveUserID)
    {
       // pRes is passed by ref, and the response reads its currency number, rate and time after
       // the call. The response therefore shows whatever the helper left in the model, alongside
       // the saved flag.
       bool saved = ApplyExchangeRate.UpdateReservationExchangeRate(ref pRes, pWholeGroup, pExchangeRate);
       return new UpdateResExchangeRateResponse() { Saved = saved, CurrencyNumber = pRes.CurrencyNumber, CurrencyRate = pRes.CurrencyRate, CurrencyDateTime = pRes.CurrencyDateTime };
    }

    [HttpPost("UpdateQuoteExchangeRate")]
    public UpdateResExchangeRateResponse UpdateQuoteExchangeRate(SdhQuoteModel pQuote, decimal pExchangeRate, int pActiveUserID)
    {
      bool saved = ApplyExchangeRate.UpdateQuoteExchangeRate(ref pQuote, pExchangeRate);
      // The response is built from pQuote after the by-ref call, in the same way as the
      // reservation version above.
      return new UpdateResExchangeRateResponse() { Saved = saved, CurrencyNumber = pQuote.CurrencyNumber, CurrencyRate = pQuote.CurrencyRate, CurrencyDateTime = pQuote.CurrencyDateTime };
    }

    [HttpPost("CopyToOtherMonths")]
    public async Task<ResponseStruct> CopyToOtherMonths(DateTime pFromDate, DateTime pStartDate, int pMonths, bool pRetainPattern, int pRateNameID, bool pIsAccom, int pActiveUserID)
    {
      return await SdhMonthRates.CopyToOtherMonths(pFromDate, pStartDate, pMonths, pRetainPattern, pRateNameID, pIsAccom, pActiveUserID);
    }

    [HttpPost("SaveAllGLCodes")]
    public async Task<List<SdlGLCodeModel>> SaveAllGLCodes(List<SdlGLCodeModel> pGLCodes)
    {
      return await BelraBex.SdlGLCode.SaveAll(pGLCodes);
    }

    [HttpPost("SaveTaxMappings")]
    public async Task<ResponseStruct> SaveTaxMappings(List<TaxMapping> pTaxMappings, int pAccountingSystem)
    {
      // The response starts as a failure with an empty message, and both fields are then
      // overwritten from the tuple the save returns.
      ResponseStruct responseStruct = new ResponseStruct() { MessageText = "", Result = false };
      string ReturnedMessage = "";
      var (result, message) = await BelraBex.SdlAccountingExports.SaveTaxMappings(pTaxMappings, pAccountingSystem);
      responseStruct.Result = result;
      ReturnedMessage = message;
      responseStruct.MessageText = ReturnedMessage;
      return responseStruct;
    }

    [HttpPost("SaveAllBudgets")]
    public async Task<List<SdhBudgetModel>> SaveAllBudgets(List<SdhBudgetModel> pBudgets, int pActiveUserID)
    {
      return await BelraBex.SdhBudget.SaveAll(pBudgets, pActiveUserID);
    }

    [HttpPost("MarkTipsPaid")]
    public async Task<bool> MarkTipsPaid(List<int> pTransactionIDs, int pActiveUserID)
    {
      return await BelraBex.SdhTransaction.MarkTipsPaid(pTransactionIDs, pActiveUserID);
    }

    [HttpPost("UpdateHousekeepingProductStatus")]
    public async Task<bool> UpdateHousekeepingProductStatus(HousekeepingItem pRoom, int pProductStatusID, int pUserID)
    {
      return await BelraBex.Housekeeping.UpdateProductStatus(pRoom, pProductStatusID, pUserID);
    }

    [HttpPost("UsernameExists")]
    public bool UsernameExists(Newtonsoft.Json.Linq.JObject pData)
    {
      if (!pData.HasValues && pData.Count == 2)
        return false;

      // False is returned early only when both keys are absent; if either one is present,
      // execution continues.
      if (pData["pUserID"] == null && pData["pUserName"] == null)
        return false;

      // A missing key gives a null token. Convert.ToInt32 of null is 0, and Convert.ToString of
      // null is an empty string. So {"pUserID":5} with no name returns false at the next check,
      // while {"pUserName":"ann"} with no ID is checked with UserID 0.
      int UserID = Convert.ToInt32(pData["pUserID"]);
      string Name = Convert.ToString(pData["pUserName"]);
      if (string.IsNullOrEmpty(Name))
        return false;

      return BelraBex.SdlUser.UsernameExists(UserID, Name);
    }

    [HttpPost("PasswordExists")]
    public async Task<bool> PasswordExists(Newtonsoft.Json.Linq.JObject pData)
    {
      if (!pData.HasValues && pData.Count == 2)
        return false;

      // As in UsernameExists, false is returned early only when both pUserID and pPassword are
      // missing.
      if (pData["pUserID"] == null && pData["pPassword"] == null)
        return false;

      int UserID = Convert.ToInt32(pData["pUserID"]);
      string Password = Convert.ToString(pData["pPassword"]);
      // An empty or missing password returns false without calling SdlUser, so only non-empty
      // passwords are checked against the stored users.
      if (string.IsNullOrEmpty(Password))
        return false;

      return await BelraBex.SdlUser.PasswordExists(UserID, Password);
    }

    [HttpPost("SaveNote1")]
    public async Task<SdlNoteModel> SaveNote1(SdlNoteModel pNote, int pActiveUserID)
    {
      return await BelraBex.SdlNote.Save(pNote, pActiveUserID);
    }

    [HttpPost("DeleteNoteFromGroup")]
    public async Task DeleteNoteFromGroup(int pEmployeeGroupID, int pMasterNoteID, int pNoteID)
    {
      // Nothing is returned, so callers only learn of a failure through an exception.
      await BelraBex.SdlNote.DeleteNoteFromGroup(pEmployeeGroupID, pMasterNoteID, pNoteID);
    }

    [HttpPost("ReplyToBDCReview")]
    public ResponseStruct ReplyToBDCReview(Survey pSurvey, int pActiveUserID)
    {
      string strMessageText = string.Empty;

      // ID stays 0 and CaptionText stays empty. Only Result and MessageText are set from the reply
      // call.
      ResponseStruct responseStruct = new ResponseStruct
      {
        ID = 0,
        Result = false,
        CaptionText = string.Empty,
        MessageText = string.Empty
      };

      // ReplyToBDCReview reports its text through the out parameter, and that text becomes the
      // response's MessageText whether or not the reply succeeded.
      responseStruct.Result = SdlContact.ReplyToBDCReview(pSurvey, pActiveUserID, out strMessageText);
      responseStruct.MessageText = strMessageText;

      return responseStruct;
    }

    [HttpPost("UpdateContactsActiveCamp")]
    public async Task UpdateContactsActiveCamp(List<ContactsActiveCamp> pData)
    {
      await SdlContact.UpdateContactsActiveCamp(pData);
    }

    [HttpPost("UpdateReserSurveyUploaded")]
    public async Task UpdateReserSurveyUploaded(XmlNodeList pData)
    {
      // The XML node list is forwarded unchanged, and the endpoint returns no value.
      await SdhReservation.UpdateReserSurveyUploaded(pData);
    }

    [HttpPost("UpdateReserSurveyUploaded2")]
    public async Task UpdateReserSurveyUploaded2(bool pActivateTorqueInterface)
    {
      await SdhReservation.UpdateReserSurveyUploaded2(pActivateTorqueInterface);
    }

    [HttpPost("SaveEmployeeGroup")]
    public async Task<SdlEmployeeGroupModel> SaveEmployeeGroup(SdlEmployeeGroupModel pEmpGroup)
    {
      return await SdlEmployeeGroup.Save(pEmpGroup);
    }

    [HttpPost("SetSuperUser")]
    public async Task<bool> SetSuperUser(Newtonsoft.Json.Linq.JObject pData, int pActiveUserID)
    {
      if (!pData.HasValues && pData.Count == 2)
        return false;

      // No key check comes first here. A missing pUserID becomes 0 and a missing pSuperUser
      // becomes false through Convert, so a body without pSuperUser is forwarded as a request to
      // clear the flag.
      int UserID = Convert.ToInt32(pData["pUserID"]);
      bool SuperUser = Convert.ToBoolean(pData["pSuperUser"]);

      return await SdlUser.SetSuperUser(UserID, SuperUser, pActiveUserID);
    }

    [HttpPost("PutUserSecurityIDValues")]
    public async Task<bool> PutUserSecurityIDValues(int pUserID, List<int> pSecurities)
    {
      // IDs and bool flags go to two different SdhUserSecurity methods. This endpoint takes
      // security IDs, and the next takes a list of bool values.
      return await BelraBex.SdhUserSecurity.PutUsersSecurityIDValues(pUserID, pSecurities);
    }

    [HttpPost("PutUsersSecurityBoolValues")]
    public async Task<bool> PutUsersSecurityBoolValues(int pUserID, List<bool> pSecurities)
    {
      return await BelraBex.SdhUserSecurity.PutUsersSecurityValues(pUserID, pSecurities);
    }

    [HttpPost("AddActivity")]
    public async Task<bool> AddActivity(ActivityDetails pActivityData, Boolean pIsGroup)
    {
      if (pIsGroup)
      {
         // pIsGroup chooses between the group and single activity log. The numeric Category is
         // cast to ActivityCategory with no range check, and the endpoint returns true once either
         // awaited call completes.
         await SdlActivityLog.AddGroupActivity(pActivityData.Description, (ActivityCategory)pActivityData.Category, pActivityData.Tag, pActivityData.UserID);
      }
      else
      {
        await SdlActivityLog.AddActivity(pActivityData.Description, (ActivityCategory)pActivityData.Category, pActivityData.Tag, pActivityData.UserID);
      }

      return true;
    }

    [HttpPost("SaveQuoteTaxes")]
    public async Task<bool> SaveQuoteTaxes(int pQuoteID, int pProdID, List<int> taxIDs, bool pSaveForGroup)
    {
      // The tax ID list is passed to SdhTaxes together with the quote, product and group flag, and
      // its boolean result is returned.
      return await BelraBex.SdhTaxes.SaveQuoteTaxes(pQuoteID, pProdID, taxIDs, pSaveForGroup);
    }

    [HttpPost("SaveReservationTaxes")]
    public async Task<bool> SaveReservationTaxes(int pResID, List<int> pTaxIDs, bool pIsGroup)
    {
      return await BelraBex.SdhTaxes.SaveReservationTaxes(pResID, pTaxIDs, pIsGroup);
    }

    [HttpPost("PutTaxes")]
    public async Task<bool> PutTaxes(int pProductTypeID, bool pIsMainCategory, List<int> pTaxIDs)
    {
      return await BelraBex.SdhTaxes.PutTaxes(pProductTypeID, pIsMainCategory, pTaxIDs);
    }

    [HttpPost("OverrideRates")]
    public async Task<bool> OverrideRates(GenerateInfo pGenerateInfo)
    {
      // All generation options travel in pGenerateInfo, and the returned flag shows whether
      // Generate succeeded.
      return await BelraBex.OverrideRates.Generate(pGenerateInfo);
    }

    [HttpPost("SplitReservation")]
    public async Task<ResponseStruct> SplitReservation(ResSplitRoomItem pSelectedRoom, int pReservationID, bool pApplyTargetRate, bool pUseLongStay, bool pSplitInvoiced, int pActiveUserID, String pActiveTerminalNo)
    {
      // Every split option, the active user and the terminal number are forwarded, and the
      // helper's response is returned unchanged.
      return await BelraBex.SplitReservation.Split(pSelectedRoom, pReservationID, pApplyTargetRate, pUseLongStay, pSplitInvoiced, pActiveUserID, pActiveTerminalNo);
    }

    [HttpPost("PutLevies")]
    public async Task<bool> PutLevies(List<RateLevyInfo> pLevyInfos, int pRateNameID, int pActiveUserID)
    {
      bool saved = await BelraBex.SdhLevies.PutLevies(pRateNameID, pLevyInfos);
      // The activity is logged only after a successful save, so a failed levy update leaves no log
      // entry and returns false.
      if(saved)
      {
        // The rate name is loaded by ID after the save, just to build the log message.
        string rateName = BelraBex.SdhRateName.LoadRateName(pRateNameID).Name;
        // If the name is empty the message ends "levy settings ."; otherwise " on " and the name
        // are added. The entry is logged under the Rates category with tag -1 against the active
        // user.
        await SdlActivityLog.AddActivity("User updated levy settings " + (rateName != "" ? " on " + rateName + "." : "."), (ActivityCategory)ActivityCategory.Rates, -1, pActiveUserID);
      }
      return saved;
    }
    #endregion
    #endregion
  }
}
