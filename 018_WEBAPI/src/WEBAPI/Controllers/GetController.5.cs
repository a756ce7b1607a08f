/*
 * Exposes HTTP GET endpoints that mostly pass their query parameters straight to static data-layer
 * helpers, or return lists held in SdlCache, and give back the result unchanged. Several endpoints
 * read or change the active venue model held in SdlCache.ActiveVenue. Some call remote services
 * through Wrapper.CommunicationWrapper, building the query string by hand. Those remote calls and
 * the payment-device call log failures through CustomLogger with the _mURL field; the banking
 * checks then return a fallback value, while the others rethrow. Every endpoint is routed as GET,
 * including those that save, delete or copy data.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
// using Infrastructure.Common.Exceptions; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;
using static Infrastructure.Common.SHD.Models;
// using Infrastructure.Common.SpecificBLL; (no such namespace: nothing of it is used)
using Infrastructure.Common.Structs;
// using Infrastructure.Common.TorqueSystem.Models.RMR; (no such namespace: nothing of it is used)
using Infrastructure.Common.Utilities;
using Logging;
using Microsoft.AspNetCore.Mvc;
// using SdlAutomatedMessages; (no such namespace: nothing of it is used)
using BelraBex;
using BelraBex.Point_Of_Sale.Controllers;
using System.Data.Common;
using WEBAPI.Attributes;

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        /// <summary>
        /// Lookup lists come from SdlCache and make no database call here.
        /// </summary>
        [HttpGet("GetLookupTitlesActive")]
        public List<SdlLookupElement> GetLookupTitlesActive()
        {
            return SdlCache.LuLookupTitlesActive.List;
        }

        [HttpGet("GetLookupPOSRevenueIDs")]
        public List<SdlLookupElement> GetLookupPOSRevenueIDs()
        {
            return SdlCache.LuLookupPOSRevenueIDs.List;
        }

        [HttpGet("GetLookupCCardTypes")]
        public List<SdlLookupElement> GetLookupCCardTypes()
        {
            return SdlCache.LuLookupCCardTypes.List;
        }

        /// <summary>
        /// pIncludeVenueDefault is passed through unchanged to SdhCurrency.GetSetupCurrencyCodes.
        /// </summary>
        [HttpGet("GetForexSetupCurrencyCodes")]
        public List<CurrencyCodes.CurrencyCode> GetForexSetupCurrencyCodes(bool pIncludeVenueDefault)
        {
            return SdhCurrency.GetSetupCurrencyCodes(pIncludeVenueDefault);
        }

        /// <summary>
        /// Despite the GET route, this endpoint saves the venue's foreign-currency setting and
        /// returns the integer result of SdlVenueInfo.VenueSaveForeignCurrency.
        /// </summary>
        [HttpGet("VenueSaveForeignCurrency")]
        public async Task<int> VenueSaveForeignCurrency(bool pActivateForeignCurrency, int pForeignCurrencyCodeNumber)
        {
            return await SdlVenueInfo.VenueSaveForeignCurrency(pActivateForeignCurrency, pForeignCurrencyCodeNumber);
        }


        [HttpGet("GetCurrencyCodes")]
        public List<CurrencyCodes.CurrencyCode> GetCurrencyCodes()
        {
            return SdlCache.CurrencyCodes.CurrCodes;
        }

        [HttpGet("GetUserDisplayName")]
        public string GetUserDisplayName(int pUserID)
        {
            return SdlUser.GetUserFirstLastName(pUserID);
        }

        [HttpGet("GetVenueLogo")]
        public async Task<string> GetVenueLogo()
        {
            // Starts empty so that a venue without a logo gets "" back rather than a bare data-URI
            // prefix.
            string lReturnString = string.Empty;
            SdlVenueInfoModel lVenue = SdlCache.ActiveVenue;
            // A LogoImageID of -1 or lower skips loading, and the method returns "".
            if (lVenue.LogoImageID > -1)
            {
                SdlImageModel lImageData = await SdlImage.Load(lVenue.LogoImageID);
                // A zero-length image encodes to an empty Base64 string, so the check below also
                // returns "" in that case.
                lReturnString = Convert.ToBase64String(lImageData.Image);
            }

            // The data-URI prefix always declares image/bmp. For example, image bytes that encode
            // to "Qk0=" give "data:image/bmp;base64,Qk0=".
            return string.IsNullOrEmpty(lReturnString) ? "" : "data:image/bmp;base64," + lReturnString;
        }

        [HttpGet("LoadGLCode1")]
        public SdlGLCodeModel LoadGLCode1()
        {
            // Loads nothing: it returns a new default-constructed model.
            return new SdlGLCodeModel();
        }

        [HttpGet("LoadGLCodes")]
        public async Task<List<SdlGLCodeModel>> LoadGLCodes()
        {
            return (await SdlGLCode.loadall(""));
        }

        [HttpGet("SetVenueForexDate")]
        public async Task<bool> SetVenueForexDate(DateTime pForexDate)
        {
            SdlVenueInfoModel lInfo = SdlCache.ActiveVenue;
            // Uses the venue model from SdlCache.ActiveVenue. The method returns true whenever
            // SetForexDate completes, so a failure can only surface as an exception.
            await SdlVenueInfo.SetForexDate(lInfo, pForexDate);
            return true;
        }

        [HttpGet("LoadAllBudgets")]
        public List<SdhBudgetModel> LoadAllBudgets()
        {
            return SdlCache.Budgets;
        }

        [HttpGet("GetProduct")]
        public SdhProductModel GetProduct(int pProductID)
        {
            return SdhProduct.GetProduct(pProductID);
        }

        [HttpGet("GetTipTransactions")]
        public async Task<List<TipInfo>> GetTipTransactions(bool pTipPaid, bool pAddDates, DateTime pStartDate, DateTime pEndDate)
        {
            return await SdhTransaction.GetTipTransactions(pTipPaid, pAddDates, pStartDate, pEndDate);
        }


        [HttpGet("SetVenueDefaultRate")]
        public async Task<bool> SetVenueDefaultRate(int pRateNameID)
        {
            // A rate ID of zero or below is rejected: the method returns false and changes
            // nothing.
            if (pRateNameID > 0)
            {
                SdlVenueInfoModel lInfo = SdlCache.ActiveVenue;
                // The new ID is set on the model taken from SdlCache.ActiveVenue, and that model
                // is then passed to SetDefaultRate to persist it.
                lInfo.DefaultRateNameID = pRateNameID;
                await SdlVenueInfo.SetDefaultRate(lInfo);
                return true;
            }

            return false;
        }

        [HttpGet("GetManageGroups")]
        public async Task<List<ManageGroupRow>> GetManageGroups(DateTime pDateArrival, string pSearchStr)
        {
            // The arrival date and search string are passed unchanged to
            // SdhGroupReservation.GetMangeGroups.
            return await SdhGroupReservation.GetMangeGroups(pDateArrival, pSearchStr);
        }

        [HttpGet("RemoveGroupNote")]
        public async Task<bool> RemoveGroupNote(int pEmployeeGroupID, int pMasterNoteID, int pNoteID)
        {
            // All three IDs are passed through to SdlNote.RemoveGroupNote, and its boolean result
            // is returned.
            return await SdlNote.RemoveGroupNote(pEmployeeGroupID, pMasterNoteID, pNoteID);
        }

        [HttpGet("DeleteNoteByID")]
        public async Task<bool> DeleteNoteByID(int pNoteID)
        {
            return await SdlNote.DeleteNoteByID(pNoteID);
        }

        [HttpGet("CheckIfNoteExist")]
        public async Task<bool> CheckIfNoteExist(int pEntityID, int pNoteEntity)
        {
            // The integer is cast to NoteEntity. A C# enum cast does not validate, so a value with
            // no matching member is passed on as it is.
            return await SdlNote.Exist(pEntityID, (NoteEntity)pNoteEntity);
        }

        [HttpGet("GetSurvey")]
        public async Task<Survey> GetSurvey(string pBDCReviewID)
        {
            // Looks up by review ID and passes -1 as the survey ID. GetSurvey1 below does the
            // reverse and passes string.Empty as the review ID.
            return await SdlContact.GetSurvey(pBDCReviewID, -1);
        }

        [HttpGet("GetSurvey1")]
        public async Task<Survey> GetSurvey1(int pSurveyID)
        {
            return await SdlContact.GetSurvey(string.Empty, pSurveyID);
        }

        [HttpGet("LoadSurveyReservations")]
        public async Task<List<SurveyInfo>> LoadSurveyReservations(int pActiveVenue, bool pGuestSurvInterface, bool pActivateTorqueInterface, bool pActiveCampaign)
        {
            // The four flags and the venue ID are passed to SdhReservation.LoadSurveyReservations
            // as received.
            return await SdhReservation.LoadSurveyReservations(pActiveVenue, pGuestSurvInterface, pActivateTorqueInterface, pActiveCampaign);
        }

        [HttpGet("ActiveNotesOnGroup")]
        public async Task<bool> ActiveNotesOnGroup(int pEmployeeGroupID)
        {
            return await SdlNote.ActiveNotesOnGroup(pEmployeeGroupID);
        }

        [HttpGet("DeactivateEmployeeGroup")]
        public async Task<bool> DeactivateEmployeeGroup(int pEmployeeGroupID, int pActiveUserID)
        {
            // pActiveUserID is passed along with the group ID to SdlEmployeeGroup.Deactivate.
            return await SdlEmployeeGroup.Deactivate(pEmployeeGroupID, pActiveUserID);
        }

        [HttpGet("LoadEmployeeGroup")]
        public async Task<SdlEmployeeGroupModel> LoadEmployeeGroup(int pEmployeeGroupID)
        {
            return await SdlEmployeeGroup.Load(pEmployeeGroupID);
        }

        /// <summary>
        /// Loads all groups
        /// </summary>
        [HttpGet("LoadEmployeeGroups")]
        public async Task<List<SdlEmployeeGroupModel>> LoadEmployeeGroups(bool pIsActive)
        {
            // Calls SdlEmployeeGroup.LoadGroups. LoadAllEmployeeGroups below calls a different
            // helper, SdlEmployeeGroup.LoadAll.
            return await SdlEmployeeGroup.LoadGroups(pIsActive);
        }

        [HttpGet("LoadAllEmployeeGroups")]
        public async Task<List<SdlEmployeeGroupModel>> LoadAllEmployeeGroups(bool pOnlyActive)
        {
            return await SdlEmployeeGroup.LoadAll(pOnlyActive);
        }

        [HttpGet("GetReservationProductID")]
        public async Task<int> GetReservationProductID(int pResID)
        {
            // Calls GetProductID with false as its second argument and may receive several product
            // IDs.
            List<int> lList = await SdhReservation.GetProductID(pResID, false);
            // Returns the first ID, or -1 when SdlCache.ListIsNullOrEmpty reports the list as null
            // or empty. For example, [12, 15] gives 12.
            return SdlCache.ListIsNullOrEmpty(lList) ? -1 : lList[0];
        }

        [HttpGet("GetActiveInHouseResIDForTelProductID")]
        public async Task<int> GetActiveInHouseResIDForTelProductID(int pProductID)
        {
            return await SdhReservation.GetActiveInHouseResIDForTelProductID(pProductID);
        }

        [HttpGet("GetContactNameSurname")]
        public async Task<string> GetContactNameSurname(int pContactID)
        {
            return await SdlContact.GetNameSurname(pContactID);
        }

        [HttpGet("GetGuestDisplayName")]
        public async Task<string> GetGuestDisplayName(int pQuoteID)
        {
            return await SdhQuote.GetGuestDisplayName(pQuoteID);
        }

        // Extras
        [HttpGet("ValidateChildRateExtras")]
        public async Task<ResponseStruct> ValidateChildRateExtras(int pRateNameID, DateTime pFromDate)
        {
            return await SdhMonthRates.ValidateChildRateExtras(pRateNameID, pFromDate);
        }

        [HttpGet("CopyUsersSecurity")]
        public async Task<bool> CopyUsersSecurity(int pFromUserID, int pToUserID)
        {
            // Passes pFromUserID as the source and pToUserID as the target to
            // SdhUserSecurity.CopyUsers.
            return await SdhUserSecurity.CopyUsers(pFromUserID, pToUserID);
        }

        [HttpGet("GetUserSecurityBoolValues")]
        public async Task<List<bool>> GetUserSecurityBoolValues(int pUserID)
        {
            // Returns the list of booleans produced by SdhUserSecurity.GetUsersSecurityValues for
            // that user.
            return await SdhUserSecurity.GetUsersSecurityValues(pUserID);
        }

        [HttpGet("CheckYearForMonthRates")]
        public async Task<List<ValidRateMonths>> CheckYearForMonthRates(int pRateNameID, int pYear)
        {
            // Returns the ValidRateMonths list that SdhMonthRates.CheckYearForMonthRates produces
            // for the rate and year.
            return await SdhMonthRates.CheckYearForMonthRates(pRateNameID, pYear);
        }

        [HttpGet("UnLinkRate")]
        public async Task<bool> UnLinkRate(int pRateNameID)
        {
            return await SdhRateName.UnLinkRate(pRateNameID);
        }


        [HttpGet("IsGroupBooking")]
        public async Task<int> IsGroupBooking(int pResID)
        {
            // Returns the integer from SdhReservation.IsGroupBooking rather than a boolean,
            // despite the name.
            return await SdhReservation.IsGroupBooking(pResID);
        }


        [HttpGet("GetReservationTaxIDs")]
        public async Task<List<int>> GetReservationTaxIDs(int pResID)
        {
            return await SdhTaxes.GetReservationTaxIDs(pResID);
        }

        [HttpGet("GetQuoteTaxIDs")]
        public async Task<List<TaxInfo>> GetQuoteTaxIDs(int pQuoteID, int pProductID)
        {
            // Despite the route name, this returns TaxInfo objects from GetQuoteAccomTaxInfos, not
            // plain IDs.
            return await SdhTaxes.GetQuoteAccomTaxInfos(pQuoteID, pProductID);
        }

        [HttpGet("GetTaxIDs")]
        public async Task<List<int>> GetTaxIDs(int pProductTypeID, bool pIsMainCategory)
        {
            return await SdhTaxes.GetTaxIDs(pProductTypeID, pIsMainCategory);
        }

        [HttpGet("GetOverrideRatesList")]
        public async Task<List<OverrideItem>> GetOverrideRatesList(int pRateNameID, DateTime pDateArrival, int pProductID, int pAdults, int pResID, int pConfResID)
        {
            // All six parameters are passed through in order to
            // OverrideRates.GetOverrideRatesList.
            return await OverrideRates.GetOverrideRatesList(pRateNameID, pDateArrival, pProductID, pAdults, pResID, pConfResID);
        }

        [HttpGet("IsAccommodationChargeInvoiced")]
        public async Task<bool> IsAccommodationChargeInvoiced(int pResID)
        {
            return await SdhTransaction.IsAccommodationChargeInvoiced(pResID);
        }

        [HttpGet("IsDisableSplitRooms")]
        public async Task<bool> IsDisableSplitRooms(int pConfResID)
        {
            return await SdhReservation.IsDisableSplitRooms(pConfResID);
        }

        [HttpGet("GetTaxInfos")]
        public async Task<List<TaxInfo>> GetTaxInfos(int pProductTypeID, int pReservationID, bool pIsMainCategory)
        {
            // Unlike GetTaxIDs, this also takes a reservation ID and returns full TaxInfo objects.
            return await SdhTaxes.GetTaxInfos(pProductTypeID, pReservationID, pIsMainCategory);
        }

        [HttpGet("GetSplitRoomsList")]
        public async Task<List<ResSplitRoomItem>> GetSplitRoomsList(int pResID, DateTime pDateArrival, DateTime pDateDeparture)
        {
            // The reservation ID and the arrival and departure dates go unchanged to
            // SplitReservation.GetSplitRoomsList.
            return await SplitReservation.GetSplitRoomsList(pResID, pDateArrival, pDateDeparture);
        }

        [HttpGet("IsDojoClient")]
        public async Task<bool> IsDojoClient(int pVenueID)
        {
            try
            {
                // The client ID sent to the SHD API is the VenueID of SdlCache.ActiveVenue.
                Infrastructure.Common.SHD.Models.BankingDetails lResults = await new Wrapper.CommunicationWrapper(APIs.SHD).GetAsync<Infrastructure.Common.SHD.Models.BankingDetails>("/Client/GetBankingDetails?pClientID=" + SdlCache.ActiveVenue.VenueID.ToString());
                // Returns true only when details come back and their NormalProductID equals the
                // Dojo member of HospitalityProductTypes.
                return lResults != null && lResults.NormalProductID == (int)HospitalityProductTypes.Dojo;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, _mURL, ex);
                // Any exception, including a communication failure, is logged as an error and
                // reported as false.
                return false;
            }
        }

        [HttpGet("IsValidBankingPassword")]
        public async Task<bool> IsValidBankingPassword(string pBankingPassword)
        {
            try
            {
                // The password is URL-encoded so that characters such as & or = cannot break the
                // query string. The result is the boolean returned by the SHD API.
                return await new Wrapper.CommunicationWrapper(APIs.SHD).GetAsync<bool>("/Client/IsValidBankingPassword?pClientID=" + SdlCache.ActiveVenue.VenueID.ToString() + "&pBankingPassword=" + System.Net.WebUtility.UrlEncode(pBankingPassword));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, _mURL, ex);
                // A failed call also returns false, so the caller cannot tell a communication
                // error from a wrong password.
                return false;
            }
        }

        [HttpGet("GetVenueBankingType")]
        public async Task<int> GetVenueBankingType(int pVenueID)
        {
            try
            {
                // Makes the same SHD banking-details request as IsDojoClient, again using the
                // active venue's ID.
                Infrastructure.Common.SHD.Models.BankingDetails lResults = await new Wrapper.CommunicationWrapper(APIs.SHD).GetAsync<Infrastructure.Common.SHD.Models.BankingDetails>("/Client/GetBankingDetails?pClientID=" + SdlCache.ActiveVenue.VenueID.ToString());
                // Returns the raw NormalProductID, or -1 when no details come back.
                return lResults == null ? -1 : lResults.NormalProductID;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, _mURL, ex);
                // Failures also return -1, so -1 covers both the missing-details case and the
                // error case.
                return -1;
            }
        }

        [HttpGet("GetCardMachineStatus")]
        public async Task<string> GetCardMachineStatus(int pDeviceID)
        {
            try
            {
                return await GarletorPaymentDevices.GetCardMachineStatus(pDeviceID);
            }
            catch (Exception ex)
            {
                // The error is logged under the Payment log type. The bare throw then rethrows it
                // with its original stack trace.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Payment, _mURL, ex);
                throw;
            }
        }


        [HttpGet("UpdateLocalSerial")]
        public async Task<string> UpdateLocalSerial(string pExpiryValue)
        {
            // In a hosted deployment nothing is updated and the method returns an empty string.
            if (Methods.IsHosted())
            {
                return "";
            }
            return await SdlVenueInfo.UpdateExpiryValue(pExpiryValue);
        }

        [HttpGet("GetRealTimeRateNameID")]
        public async Task<int> GetRealTimeRateNameID(int pAccountID)
        {
            // Returns the rate name ID that GarletorAccount.GetRealTimeRateNameID finds for the
            // account.
            return await GarletorAccount.GetRealTimeRateNameID(pAccountID);
        }

        [HttpGet("GetFolioFromWebRef")]
        public async Task<int> GetFolioFromWebRef(string pWebRes)
        {
            // The web reference string is passed as is to SdhReservation.GetFolioFromWebRef.
            return await SdhReservation.GetFolioFromWebRef(pWebRes);
        }

        [HttpGet("GetNBIntAvailability")]
        public async Task<List<NBIntAvailability>> GetNBIntAvailability()
        {
            return await SdhReservation.GetNBIntAvailability();
        }

        [HttpGet("DoRefundCheck")]
        public async Task<RefundPreCheck> DoRefundCheck(int pTransID)
        {
            // Delegates to the static DoRefundCheck on TransactionsController.
            return await TransactionsController.DoRefundCheck(pTransID);
        }

        /// <summary>
        /// Indicates if the POSTab is locked by the payment process.
        /// </summary>
        [HttpGet("IsLockedByPaymentProcess")]
        public async Task<bool> IsLockedByPaymentProcess(int pPOSTabID)
        {
            return await SdhPosTab.IsLockedByPaymentProcess(pPOSTabID);
        }

        /// <summary>
        /// Updates a folio's Posting rules
        /// </summary>
        /// <param name="pPosTabID">POS Tab ID</param>
        /// <param name="pChargedProductID">Charged Product ID</param>
        /// <returns>Success.</returns>
        [HttpGet("UpdateTransToIgnoreRateRule")]
        public async Task<bool> UpdateTransToIgnoreRateRule(int pPosTabID, int pChargedProductID)
        {
            // The POS tab ID and charged product ID are passed through, and the helper's result is
            // returned as the success flag.
            return await SdhTransaction.UpdateTransToIgnoreRateRule(pPosTabID, pChargedProductID);
        }

        [HttpGet("TimeOutTest")]
        public async Task<string> TimeOutTest(int pTime)
        {
            try
            {
                // pTime is taken as seconds and split into 20-second waits by integer division.
                // For example, 65 gives 3 waits, 60 seconds in total, and any value under 20 gives
                // no wait at all.
                int lCount = pTime / 20;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Starting Timeout Test:");
                for (int i = 1; i <= lCount; i++)
                {
                    // Each pass waits 20000 ms and then logs its progress, such as "Log: 2 of:
                    // 3.".
                    await Task.Delay(20000);
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Timeout Test: Log: " + i.ToString() + " of: " + lCount.ToString() + ".");
                }
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Timeout Test Completed.");
                // The returned text repeats pTime, not the time actually waited.
                return pTime.ToString() + " Second Timeout Test Completed";
            }
            catch (Exception ex)
            {
                // Errors are logged under the Information type and then rethrown.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "TimeOutTest Error", ex);
                throw;
            }
        }

        [HttpGet("GetOnlineReports")]
        public List<OnlineReportInfo> GetOnlineReports()
        {
            // Returns whatever TorteBex.OnlineReports.GetOnlineReports produces.
            return TorteBex.OnlineReports.GetOnlineReports();
        }

        [HttpGet("DeleteOnlineReport")]
        public bool DeleteOnlineReport(string pFilename)
        {
            // The file name is passed unchanged to TorteBex.OnlineReports.DeleteOnlineReport,
            // which supplies the boolean result.
            return TorteBex.OnlineReports.DeleteOnlineReport(pFilename);
        }

        [HttpGet("GOADownloadRequestList")]
        public async Task<List<DownloadStruct>> GOADownloadRequestList(int pVenueID)
        {
            // Unlike the banking calls, this request uses the pVenueID parameter in its query
            // string. It has no try/catch, so failures reach the caller.
            return await new Wrapper.CommunicationWrapper(APIs.GOA).GetAsync<List<DownloadStruct>>("/Guest/DownloadRequestList?pVenueID=" + pVenueID.ToString());
        }

        [HttpGet("GOARemoveRequest")]
        public async Task<bool> GOARemoveRequest(int pRequestID)
        {
            // The request ID is sent to the GOA API, and its boolean answer is returned with no
            // local error handling.
            return await new Wrapper.CommunicationWrapper(APIs.GOA).GetAsync<bool>("/Guest/RemoveRequest?pRequestID=" + pRequestID.ToString());
        }

        [HttpGet("GetAutomatedEntryDetails")]
        public async Task<EntryDetails> GetAutomatedEntryDetails(int pEntryID)
        {
            // Returns the EntryDetails that AutomateWebCorrespondence.GetAutomatedEntryDetails
            // loads for the entry.
            return await AutomateWebCorrespondence.GetAutomatedEntryDetails(pEntryID);
        }

        [HttpGet("CopyFromOtherMonth")]
        public async Task<ResponseStruct> CopyFromOtherMonth(DateTime pRatesDate, DateTime pFromDate, bool pRetainPattern, int pRateNameID, bool pIsAccom, int pActiveUserID)
        {
            // All six parameters go to SdhMonthRates.CopyFromOtherMonth, and its ResponseStruct is
            // returned.
            return await SdhMonthRates.CopyFromOtherMonth(pRatesDate, pFromDate, pRetainPattern, pRateNameID, pIsAccom, pActiveUserID);
        }

        [HttpGet("LoadAllLevies")]
        public List<LevyInfo> LoadAllLevies(bool? pIsActive)
        {
            // A missing pIsActive returns the whole cached levy list. True or false filters on
            // mIsActive into a new list.
            if (pIsActive != null)
            {
                bool isActive = Convert.ToBoolean(pIsActive);
                return SdlCache.Levies.Where(l => l.mIsActive == isActive).ToList();
            }
            return SdlCache.Levies;
        }

        [HttpGet("LoadLinkedRateRule")]
        public async Task<LinkedRateRuleModel> LoadLinkedRateRule(int pRuleID)
        {
            // Returns the model that LinkedRateRule.Load gives for the rule ID.
            return await LinkedRateRule.Load(pRuleID);
        }

        [HttpGet("HasLinkedRates")]
        public async Task<bool> HasLinkedRates(int pRateNameID)
        {
            // Returns the answer of SdhRateName.HasLinkedRates for the given rate name.
            return await SdhRateName.HasLinkedRates(pRateNameID);
        }
    }
}
