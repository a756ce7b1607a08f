/*
 * Exposes reservation, account, rate, POS, modifier-rule, currency, guest-online and backup
 * operations as HTTP GET endpoints on the partial GetController, each routed by its attribute
 * name. Most actions forward their query parameters unchanged to a static BelraBex, TorteBex,
 * ChannelManagement or Methods member and return that result. A few do extra work in this class:
 * they filter or pick from lists held by SdlCache, run a backup and then an optional upload, or
 * gather lookup lists into one form-data object. LoadConferenceFormData fills its object from
 * eight parallel tasks and awaits them all before returning.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
// using Infrastructure.Common.Switch; (no such namespace: nothing of it is used)
using Infrastructure.Common.Utilities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using Newtonsoft.Json;
// using Lordalia2Utils; (no such namespace: nothing of it is used)

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        /// <summary>
        /// Both reservation flags pass straight through. The awaited list comes back unchanged, so
        /// its filtering and ordering are decided by the SdhReservation call.
        /// </summary>
        [HttpGet("GetPosFileReservationData")]
        public async Task<List<POSFileReservationData>> GetPosFileReservationData(int pResStatus, bool pActiveOutsInPos) => await BelraBex.SdhReservation.GetPosFileReservationData(pResStatus, pActiveOutsInPos);

        [HttpGet("GetInHouseConfResDataForAllocate")]
        public async Task<List<InHouseConfResDataForAllocate>> GetInHouseConfResDataForAllocate(int pConfID) => await BelraBex.SdhReservation.GetInHouseConfResDataForAllocate(pConfID);

        [HttpGet("GetConfDateForProd")]
        public async Task<List<ConfDateForProd>> GetConfDateForProd(int pProductID, DateTime pArrivalDate, DateTime pDepartDate) => await BelraBex.SdhReservation.GetConfDateForProd(pProductID, pArrivalDate, pDepartDate);

        [HttpGet("GetConfResIDProdID")]
        public async Task<List<ConfResIDProdID>> GetConfResIDProdID(int pConfResID) => await BelraBex.SdhReservation.GetConfResIDProdID(pConfResID);
                
        /// <summary>
        /// Returns a string rather than a model list, so callers receive whatever text
        /// GetSHAPIInHouseGuests builds.
        /// </summary>
        [HttpGet("GetSHAPIInHouseGuests")]        
        public async Task<string> GetSHAPIInHouseGuests() => await BelraBex.SdhReservation.GetSHAPIInHouseGuests();

        /// <summary>
        /// Filters the rate names held by SdlCache. A rate name is kept only when it is active and
        /// has at least one product type ID. For example, an active rate with an empty
        /// ProductTypeIDs list is left out, and so is an inactive rate with three product types.
        /// </summary>
        [HttpGet("GetAutomatedCorrRateNames")]
        public List<SdhRateNameModel> GetAutomatedCorrRateNames() => BelraBex.SdlCache.RateNames.Where(rn => rn.IsActive && rn.ProductTypeIDs.Count > 0).ToList();

        [HttpGet("UnlinkActivitarTransaction")]
        public async Task<bool> UnlinkActivitarTransaction(int pTransactionID, int pActiveUserID) => await BelraBex.SdActivitarBookings.UnlinkTransaction(pTransactionID, pActiveUserID);

        /// <summary>
        /// Unlike most actions here, this one calls TorteBex.HelperClass rather than a BelraBex
        /// member, and it runs synchronously.
        /// </summary>
        [HttpGet("GetIncomeCompReportRoomTypes")]
        public List<TypeStruct> GetIncomeCompReportRoomTypes(bool pInclGhostRooms, bool pInclHourlyRooms) => TorteBex.HelperClass.GetIncomeCompReportRoomTypes(pInclGhostRooms, pInclHourlyRooms);

        [HttpGet("GetLevyAmountType")]
        public LevyAmountTypes GetLevyAmountType(int pLevyID) => BelraBex.SdhLevies.GetLevyAmountType(pLevyID);
        
        [HttpGet("GetProductsInStockTakesRange")]
        public async Task<List<int>> GetProductsInStockTakesRange(int pScheduleID, int pScheduleOtherID) => await BelraBex.StockTakeSchedule.GetProductsInStockTakesRange(pScheduleID, pScheduleOtherID);

        /// <summary>
        /// Reads the time through Methods.GetCurrentDate, the same helper UploadBackup uses to date
        /// its backup, so clients see the clock the backup uses.
        /// </summary>
        [HttpGet("GetServerDateTime")]
        public DateTime GetServerDateTime() => Methods.GetCurrentDate();

        [HttpGet("UserHasOpenTables")]
        public async Task<bool> UserHasOpenTables(int pUserID) => await BelraBex.SdhPosTab.UserHasOpenTables(pUserID);

        /// <summary>
        /// The second argument is fixed at false, so callers can pass only the reservation ID.
        /// </summary>
        [HttpGet("ReservationHasExportedTransactions")]
        public async Task<bool> ReservationHasExportedTransactions(int pReservationID) => await BelraBex.SdhTransaction.ReservationHasExportedTransactions(pReservationID, false);

        /// <summary>
        /// The route name ends in Web, but the call underneath is LoadPosTableTransactions with the
        /// tab ID passed as given.
        /// </summary>
        [HttpGet("GetPosTableTransactionsWeb")]
        public async Task<List<SdhTransactionModel>> GetPosTableTransactionsWeb(int pPosTabID) => await BelraBex.SdhTransaction.LoadPosTableTransactions(pPosTabID);

        [HttpGet("GetReservationsGuestString")]
        public async Task<string> GetReservationsGuestString(bool pInclProducts) => await BelraBex.SdhReservation.GetReservationsGuestString(pInclProducts);

        [HttpGet("GetRemotePOSGuestsAndAccounts")]
        public async Task<List<POSRemoteResInHouseGuests>> GetRemotePOSGuestsAndAccounts() => await BelraBex.SdhReservation.GetRemotePOSGuestsAndAccounts();

        [HttpGet("CheckIfRateLinkedToReser")]
        public async Task<bool> CheckIfRateLinkedToReser(int pRemoveID, int pOtherAccID) => await BelraBex.SdhReservation.CheckIfRateLinkedToReser(pRemoveID, pOtherAccID);
        
        [HttpGet("GetWizardAccommodationProducts")]
        public async Task<List<WizardRoomTypeSelect>> GetWizardAccommodationProducts(bool p24HourRooms, DateTime pStartDate, DateTime pEndDate) => await BelraBex.SdhProduct.GetWizardAccommodationProducts(p24HourRooms, pStartDate, pEndDate);

        [HttpGet("CountNotes")]
        public async Task<int> CountNotes(int pUserID, bool pReminded, bool pDailyReminder, NoteEntity pNoteEntityEnum, int pNoteEntityID) => await BelraBex.SdlNote.CountNotes(pUserID, pReminded, pDailyReminder, pNoteEntityEnum, pNoteEntityID);

        [HttpGet("HasVisibleNon24HourRooms")]
        public bool HasVisibleNon24HourRooms() => BelraBex.SdhProduct.HasVisibleNon24HourRooms();

        [HttpGet("SupplierHasGRVRecorded")]
        public async Task<bool> SupplierHasGRVRecorded(int pAccountID) => await BelraBex.GarletorAccount.SupplierHasGRVRecorded(pAccountID);

        [HttpGet("GetPOSFileAccountData")]
        public async Task<List<POSFileAccountData>> GetPOSFileAccountData() => await BelraBex.GarletorAccount.GetPOSFileAccountData();        

        [HttpGet("GetPOSTransactionsAccounts")]
        public async Task<List<int>> GetPOSTransactionsAccounts(string pAccountNumber) => await BelraBex.GarletorAccount.GetPOSTransactionsAccounts(pAccountNumber);

        [HttpGet("GetPMSAPIAccountsString")]
        public async Task<string> GetPMSAPIAccountsString() => await BelraBex.GarletorAccount.GetPMSAPIAccountsString();

        [HttpGet("GetAccountID")]
        public async Task<int> GetAccountID(string pAccNum) => await BelraBex.GarletorAccount.GetAccountID(pAccNum);

        [HttpGet("CheckAccountExistsForAccountID")]
        public async Task<bool> CheckAccountExistsForAccountID(int pPosRef) => await BelraBex.GarletorAccount.CheckAccountExistsForAccountID(pPosRef);

        [HttpGet("CheckAccountNumberExists")]
        public async Task<bool> CheckAccountNumberExists(int pAccountID, string pAccountNumber) => await BelraBex.GarletorAccount.CheckAccountNumberExists(pAccountID, pAccountNumber);        

		/// <summary>
		/// Runs synchronously through BelraBex.SHD.PMS2SHD, with the venue ID taken from the query
		/// string rather than from the active venue.
		/// </summary>
		[HttpGet("IsLordaliaBpayClient")]
        public bool IsLordaliaBpayClient(int pVenueID) => BelraBex.SHD.PMS2SHD.IsLordaliaBpayClient(pVenueID);

        [HttpGet("ClientHasCED")]
        public bool ClientHasCED() => BelraBex.SHD.PMS2SHD.ClientHasCED();

        [HttpGet("RateExistsWithName")]
        public async Task<bool> RateExistsWithName(string pName) => await BelraBex.SdhRateName.NameExists(pName);

        /// <summary>
        /// No async call is made. The result is picked from the referral list that GetReferals
        /// returns.
        /// </summary>
        [HttpGet("LoadReferal")]
        public SdlReferalModel LoadReferal(int pReferalID)
        {
            List<SdlReferalModel> referals = GetReferals();
            // FirstOrDefault returns the first referral whose ReferalID matches. When none
            // matches, it returns the type's default value, which is null for a class, so the
            // client gets an empty response rather than an error.
            return referals.FirstOrDefault(r => r.ReferalID == pReferalID);
        }        

        [HttpGet("GetExportedTaxInvoiceNumber")]
        public async Task<string> GetExportedTaxInvoiceNumber(int pAccountingExportID, int pAccountingSystem) => await BelraBex.SdlAccountingExports.TaxInvoiceNumber(pAccountingExportID, pAccountingSystem);

        [HttpGet("LoadModifierRule")]
        public async Task<SdlModifierRulesModel> LoadModifierRule(int pActiveRuleID) => await BelraBex.SdlModifierRules.Load(pActiveRuleID);

        [HttpGet("LoadProductModifierRules")]
        public async Task<List<SdlModifierRulesModel>> LoadProductModifierRules(int pProductID, bool pInclInActive) => await BelraBex.SdlModifierRules.LoadAll(pProductID, pInclInActive);

        /// <summary>
        /// The overload with no arguments is used here. LoadAllModifierRules below passes explicit
        /// arguments instead.
        /// </summary>
        [HttpGet("LoadModifierRules")]
        public async Task<List<SdlModifierRulesModel>> LoadModifierRules() => await BelraBex.SdlModifierRules.LoadAll();

        /// <summary>
        /// Passes -1 in the product ID slot that LoadProductModifierRules fills with a real ID, and
        /// forwards only the inactive-rule flag.
        /// </summary>
        [HttpGet("LoadAllModifierRules")]
        public async Task<List<SdlModifierRulesModel>> LoadAllModifierRules(bool pInclInActive) => await BelraBex.SdlModifierRules.LoadAll(-1, pInclInActive);

        /// <summary>
        /// Returns the SellingOptions list from SdlCache with no filtering and no database call.
        /// </summary>
        [HttpGet("LoadAllSellingOptions")]
        public List<SellingOptionsModel> LoadAllSellingOptions() => BelraBex.SdlCache.SellingOptions;

        [HttpGet("UploadBackup")]
        public bool UploadBackup(int pVenueID)
        {
            // DataBaseBackup receives the active venue's IsSymDSSlave flag and the current date,
            // and reports success as a bool. On success it also supplies the backup folder and
            // file path through out parameters. When it returns false, neither upload nor anything
            // else happens, and the action returns false.
            if (BelraBex.DBBackups.DataBaseBackup(pVenueID, BelraBex.SdlCache.ActiveVenue.IsSymDSSlave, out string backupFolder, out string backupFilePath, Methods.GetCurrentDate())) {
                if (!Methods.IsDBMigrated(pVenueID)) {
                    // The full path passed first is the folder string with the file path string
                    // appended directly. The file path alone is passed as the second argument.
                    BelraBex.DBBackups.UploadBackupFile(backupFolder + backupFilePath, backupFilePath);
                }
                // Returns true once the backup succeeds, whether the upload ran or was skipped
                // because the database is migrated.
                return true;
            }
            return false;
        }

        [HttpGet("UserIsAuthorisedForAny")]
        public bool UserIsAuthorisedForAny(int pUserID)
        {
            // The user is looked up in the SdlCache user list by ID. FirstOrDefault yields null
            // when no user has that ID.
            SdlUserModel user = BelraBex.SdlCache.Users.FirstOrDefault(U => U.UserID == pUserID);

            // Any AuthApps value other than the zero value of ShAppTypes counts as authorised. An
            // unknown user ID gives false, and so does a user whose AuthApps is 0.
            return user != null && user.AuthApps != (Infrastructure.Common.Enums.ShAppTypes)0;
        }

        [HttpGet("LoadCalculateProdRatesData")]
        public async Task<List<CalculateProdRatesItem>> LoadCalculateProdRatesData(int pRateNameID) => await BelraBex.SdhMonthRates.LoadCalculateProdRatesData(pRateNameID);

        [HttpGet("GetPaymentResponsibilityName")]
        public async Task<string> GetPaymentResponsibilityName(int pResID) => await BelraBex.SdhReservation.GetPayRespName(pResID);

        [HttpGet("GetConferenceName")]
        public async Task<string> GetConferenceName(int pResID) => await BelraBex.SdhReservation.GetConferenceName(pResID);

        [HttpGet("GetCustomInvoiceProformaTransactions")]
        public async Task<List<CustomInvoiceProformaTransaction>> GetCustomInvoiceProformaTransactions(int pType, int pResID, int pAccountID, int pContactID, bool pIsAccount, int pGroupResID, bool pIncludeInvoiced) => await BelraBex.SdhTransaction.GetCustomInvoiceProformaTransactions(pType, pResID, pAccountID, pContactID, pIsAccount, pGroupResID, pIncludeInvoiced);
        
        [HttpGet("UpdateResFromMotoPayment")]
        public async Task<bool> UpdateResFromMotoPayment(int pResID, decimal pAmount) => await BelraBex.SdhReservation.UpdateFromMotoPayment(pResID, pAmount);
        
        /// <summary>
        /// Returns OnlineGuestRegistrationSetupModel for web from the PMS Backend
        /// </summary>
        [HttpGet("GetGuestRegistrationSetupInfo")]
        public OnlineGuestRegistrationSetupModel GetGuestRegistrationSetupInfo()
        {
            // A new GuestRegistrationSetup is created on every request, and only its
            // RegistrationSetupInfo property is returned.
            BelraBex.GuestRegistrationSetup guestRegistrationSetup = new BelraBex.GuestRegistrationSetup();
            return guestRegistrationSetup.RegistrationSetupInfo;
        }

        [HttpGet("DeleteAllRatesFromAccount")]
        public async Task<bool> DeleteAllRatesFromAccount(int pAccountID) => await BelraBex.SdhAccountRates.DeleteAllRatesFromAccount(pAccountID);

        /// <summary>
        /// Calls the DBUtils.Exists helper directly with the SdReservations table name and a WHERE
        /// clause. The clause requires both the rate name ID and Other_AccountID to match, so a
        /// reservation using the rate under a different account gives false.
        /// </summary>
        [HttpGet("IsRateInUseByAccOnRes")]
        public async Task<bool> IsRateInUseByAccOnRes(int pAccountID, int pRateNameID) => await BelraBex.DBUtils.Exists("SdReservations", $"WHERE RateNameID={pRateNameID} AND Other_AccountID={pAccountID}");

        [HttpGet("LoadAllAccountRates")]
        public async Task<SdhAccountRatesModel> LoadAllAccountRates(int pAccountID) 
        { 
            // Returns the loaded account rates as is. The two actions below load the same kind of
            // model but change it before returning.
            SdhAccountRatesModel accountRatesModel = await BelraBex.SdhAccountRates.LoadAll(pAccountID);
            return accountRatesModel;
        }

        [HttpGet("LoadAllChannelAccountRates")]
        public async Task<SdhAccountRatesModel> LoadAllChannelAccountRates(int pAccountID, int pChannelID)
        {
            // Rates for a channel come from ChannelManagement.Rates.FilterAccountRates rather than
            // from SdhAccountRates, keyed by both the account and the channel ID.
            SdhAccountRatesModel accountRatesModel = await ChannelManagement.Rates.FilterAccountRates(pAccountID, pChannelID);
            return accountRatesModel;
        }

        [HttpGet("LoadAllOwnWebsiteAgentAccountRates")]
        public async Task<SdhAccountRatesModel> LoadAllOwnWebsiteAgentAccountRates(int pAccountID)
        {
            SdhAccountRatesModel accountRatesModel = await BelraBex.SdhAccountRates.LoadAll(pAccountID);

            // The loaded rates are passed through DoOwnWebsiteRateChecks, and the model that call
            // returns replaces the loaded one. The two calls must run in this order, because the
            // checks work on the loaded model.
            accountRatesModel = await BelraBex.SdhAccountRates.DoOwnWebsiteRateChecks(accountRatesModel);
            return accountRatesModel;
        }

        [HttpGet("GetGuestOnlineComments")]
        public async Task<List<GuestOnlineMessage>> GetGuestOnlineComments(bool pViewHistoric, DateTime pStartDate, DateTime pEndDate) => await BelraBex.GuestOnlineAccount.GetGuestOnlineComments(pViewHistoric, pStartDate, pEndDate);

        [HttpGet("GetSpecialText")]
        public async Task<string> GetSpecialText(int pAccountID) => await BelraBex.GarletorAccount.GetSpecialText(pAccountID);

        [HttpGet("GetSpecialAutoDisplay")]
        public async Task<bool> GetSpecialAutoDisplay(int pAccountID) => await BelraBex.GarletorAccount.GetSpecialAutoDisplay(pAccountID);

        [HttpGet("GOSCheckOut")]
        public async Task<bool> GOSCheckOut(int pResID, int pContactID)
        {
            // A new GuestOnlineAccountDirect is created for each call, so no account state carries
            // over between requests.
            BelraBex.GuestOnlineAccountDirect guestOnlineAccount = new BelraBex.GuestOnlineAccountDirect();
            return await guestOnlineAccount.CheckOut(pResID, pContactID);
        }

        [HttpGet("GOSLoadClientAccount")]
        public OnlineClientAccount GOSLoadClientAccount(int pResID, int pContactID)
        {
            BelraBex.GuestOnlineAccountDirect guestOnlineAccount = new BelraBex.GuestOnlineAccountDirect();
            OnlineClientAccount pData;
            // LoadClientAccount reports success as a bool and passes the account back through an
            // out parameter.
            bool result = guestOnlineAccount.LoadClientAccount(pResID, pContactID, out pData);
            if (!result) {
                // On failure the client receives a newly constructed OnlineClientAccount rather
                // than whatever the out parameter held.
                return new OnlineClientAccount();
            }
            return pData;
        }

        /// <summary>
        /// The venue is always the active venue from SdlCache, so only the currency number comes
        /// from the caller.
        /// </summary>
        [HttpGet("GetVenueChannelsIsCurrencyInUse")]
        public async Task<bool> GetVenueChannelsIsCurrencyInUse(int pCurrencyNumber) => await ChannelManagement.VenueChannels.GetVenueChannelsIsCurrencyInUse(BelraBex.SdlCache.ActiveVenue.VenueID, pCurrencyNumber);

        [HttpGet("IsCurrencyLinkedToPayment")]
        public async Task<bool> IsCurrencyLinkedToPayment(int pCurrencyNumber) => await BelraBex.SdhCurrency.IsCurrencyLinkedToPayment(pCurrencyNumber);

        [HttpGet("IsCurrencyLinkedToAccount")]
        public async Task<bool> IsCurrencyLinkedToAccount(int pCurrencyNumber) => await BelraBex.SdhCurrency.IsCurrencyLinkedToAccount(pCurrencyNumber);
        
        [HttpGet("LoadResFormData")]
        public ResFormData LoadResFormData(int pProductID, int pResUserID)
        {
            // Builds the reservation form in one object initializer, with each property filled in
            // turn on the request thread. Contact text lists keep only active entries, titles come
            // from the active titles list, and referrals and reservation reasons are copied into
            // new lists with ToList.
            var ResFormData = new ResFormData { ActiveReservationText1Items = GetAllMarketCategories(true), ActiveReservationText3Items = GetAllReservationText3s(true), RoomStatus = GetRoomStatus(pProductID), CreatedByUserName = GetUserDisplayName(pResUserID), Refferals = GetReferals().ToList(), LookupTitles = BelraBex.SdlCache.LuLookupTitlesActive.List, ContactText1s = GetAllContactText1s().Where(S => S.IsActive).ToList(), ContactText2s = GetAllContactText2s().Where(S => S.IsActive).ToList(), ReservationReasons = BelraBex.SdlCache.ReservationReasons.ToList() };

            return ResFormData;
        }

        [HttpGet("LoadConferenceFormData")]
        public async Task<ConferenceFormData> LoadConferenceFormData(int pResUserID)
        {
            // Unlike the reservation form, titles here come from the full LuLookupTitles list
            // rather than the active one. Referrals, users and countries are taken straight from
            // SdlCache without copying.
            ConferenceFormData resFormData = new();
            // Creates ResFormData on page, adds items to it in parallel, then, wait til its returned.
            List<Task> TaskList = new List<Task>(8);
            {
                // Each of the eight tasks sets a different property, so no two tasks write the
                // same member of resFormData. The list capacity of 8 matches the task count.
                TaskList.Add(Task.Run(() => { resFormData.CreatedByUserName = GetUserDisplayName(pResUserID); }));
                TaskList.Add(Task.Run(() => resFormData.LookupTitles = BelraBex.SdlCache.LuLookupTitles.List));
                TaskList.Add(Task.Run(() => resFormData.ConferenceTypes = BelraBex.SdlCache.ConferenceTypes));
                TaskList.Add(Task.Run(() => resFormData.Refferals = BelraBex.SdlCache.Referals));
                TaskList.Add(Task.Run(() => resFormData.Employees = BelraBex.SdlCache.Users));
                TaskList.Add(Task.Run(() => resFormData.Countries = BelraBex.SdlCache.Countries));
                // The contact text lists keep only active entries, the same rule LoadResFormData
                // applies.
                TaskList.Add(Task.Run(() => resFormData.ContactText1s = GetAllContactText1s().Where(S => S.IsActive).ToList()));
                TaskList.Add(Task.Run(() => resFormData.ContactText2s = GetAllContactText2s().Where(S => S.IsActive).ToList()));
            }

            // Waits for all eight tasks before the object is returned, so no property is read
            // while a task may still be writing it. If any task throws, the await rethrows and no
            // form data is returned.
            await Task.WhenAll(TaskList);

            return resFormData;
        }
    }
}
