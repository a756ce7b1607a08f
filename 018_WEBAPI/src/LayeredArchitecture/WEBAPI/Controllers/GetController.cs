/*
 * Exposes HTTP GET endpoints that a client calls to read and change rates, categories, products,
 * invoices, reservations, group reservations, stock balances and venue settings. Most actions pass
 * their query parameters straight to a static helper and return its result unchanged. A few
 * combine several calls: CountInvoicesOnReservation, ChangeContact, UpdateGroupRateAmounts,
 * DeleteGroupReservationsDayRates, ReverseGroupAccommodation and AddSRSAvailability. Several
 * actions read the active venue or the sales sub-category list from SdlCache, so their results
 * depend on what the cache holds when the request runs. IsHosted and HasGuidSetup log exceptions
 * using the _mURL field and the cached venue id.
 */
using Microsoft.AspNetCore.Mvc;
using BelraBex;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using DatabaseHandlers.DatabaseInterface;
using System.Linq;
using Infrastructure.Common.Enums;
// using TorteBex.Common.ReportDataStructs; (the namespace stands nowhere and nothing of it is used here)

namespace WEBAPI.Controllers
{
    // [Route("LordaliaServer/WEB")] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    // [ApiController] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    // [WEBAPI.Attributes.ReloadCache] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    public partial class GetController : Controller
    {
        // string _mURL; (declared once, the fuller, in WEBAPI/Controllers/GetController.cs)

        #region LinkedRates
        [HttpGet]
        [Route("GetRuleDisplayString")]
        public async Task<string> GetRuleDisplayString(int pRuleID)
        {
            // The rule is loaded first and then formatted, so the display string is built from the
            // stored rule and not from the id alone.
            var rule = await LinkedRateRule.Load(pRuleID);
            return LinkedRateRule.GetRuleDisplayString(rule);
        }
        #endregion

        #region Month Rates
        [HttpGet]
        [Route("RemoveMonthRate")]
        public async Task<bool> RemoveMonthRate(int pProductID, int pProductTypeID, int pRateNameID, int pActiveUserID)
        {
            // All four ids are passed through unchanged, and the helper's boolean outcome is
            // returned as is.
            return await SdhMonthRates.RemoveMonthRates(pProductID, pProductTypeID, pRateNameID, pActiveUserID);
        }
        #endregion

        [HttpGet]
        [Route("GetAccountRatesList")]
        public async Task<List<AccountRateVals>> GetAccountRatesList(int pRateNameID)
        {
            // Returns the account rate values recorded against one rate name.
            var accountsList = await SdhAccountRates.GetAccountRatesList(pRateNameID);
            return accountsList;
        }

        /// <summary>
        /// Returns true rate applies for account.
        /// </summary>
        [HttpGet]
        [Route("RateOnAccount")]
        public async Task<bool> RateOnAccount(int pAccID, int pRateNameID)
        {
            // Two steps: every rate on the account is loaded, then the in-memory list is checked
            // for pRateNameID, so the answer reflects the rates stored when the load ran.
            var accRates = await SdhAccountRates.LoadAll(pAccID);
            return SdhAccountRates.RateOnAccount(accRates, pRateNameID);
        }

        /// <summary>
        /// Used in WPF to reinitialise the reservation rate dialog
        /// </summary>
        [HttpGet]
        [Route("GetDefaultReservationRate")]
        public SdhRateNameModel GetDefaultReservationRate()
        {
            // The venue comes from the shared cache, and the rate returned is the one its
            // DefaultReservationRateNameID points to.
            var activeVenue = SdlCache.ActiveVenue;
            return SdhRateName.LoadRateName(activeVenue.DefaultReservationRateNameID);
        }

        [HttpGet]
        [Route("GetSubCategories")]
        public List<ComboStruct> GetSubCategories(int pCategoryID, bool pLoadAll)
        {
            // Synchronous pass-through; pLoadAll is handed to the helper unchanged.
            var subCats = SdhProductType.GetSubCategories(pCategoryID, pLoadAll);
            return subCats;
        }

        [HttpGet]
        [Route("GetSalesSubCategories")]
        public async Task<List<ComboStruct>> GetSalesSubCategories(int pCategoryID, bool pLoadAll)
        {
            // Asynchronous counterpart of GetSubCategories for sales sub-categories, with the same
            // two parameters.
            var subCats = await SdhProductType.GetSalesSubCategories(pCategoryID, pLoadAll);
            return subCats;
        }

        [HttpGet]
        [Route("LoadAllSalesSubCategories")]
        public List<Infrastructure.Common.Models.SalesSubCategoryModel> LoadAllSalesSubCategories(bool pInclInactive)
        {
            // Neither branch queries the database; both read the cached list. With pInclInactive
            // set, the cached list is returned unfiltered.
            if (pInclInactive)
                return SdlCache.SalesSubCategories;
            // Otherwise a new list holding only active entries is built; for example, a cache of
            // five entries with two inactive yields three.
            return SdlCache.SalesSubCategories.Where(R => R.IsActive == true).ToList();
        }

        [HttpGet]
        [Route("LoadUnlinkedSalesSubCategories")]
        public async Task<List<Infrastructure.Common.Models.SalesSubCategoryModel>> LoadUnlinkedSalesSubCategories(int pProductID)
        {
            // Returns the sales sub-categories not yet linked to the product, as the helper
            // reports them.
            var subCats = await SalesSubCategory.LoadUnlinkedSalesSubCategories(pProductID);
            return subCats;
        }

        [HttpGet]
        [Route("GetProducts")]
        public List<ComboStruct> GetProducts(int pCategoryID, int pSubCategoryID, bool pLoadAll, bool pIncludeSubCategories)
        {
            // All four filters go to the helper unchanged; whether sub-category products are
            // included is decided there by pIncludeSubCategories.
            var products = SdhProduct.GetProducts(pCategoryID, pSubCategoryID, pLoadAll, pIncludeSubCategories);
            return products;
        }

        [HttpGet]
        [Route("GetCategories")]
        public List<ComboStruct> GetCategories(int pCheckStorageAreaID, bool pIncludeInActive)
        {
            // pCheckStorageAreaID and pIncludeInActive are forwarded as given to the product-type
            // helper.
            var cats = SdhProductType.GetCategories(pCheckStorageAreaID, pIncludeInActive);
            return cats;
        }

        [HttpGet]
        [Route("GetSalesCategories")]
        public List<ComboStruct> GetSalesCategories(int pCheckStorageAreaID, bool pIncludeInActive)
        {
            // Same parameters as GetCategories, but answered from the sales product types.
            var cats = SalesProductType.GetSalesCategories(pCheckStorageAreaID, pIncludeInActive);
            return cats;
        }

        [HttpGet]
        [Route("LoadUnlinkedSalesCategories")]
        public async Task<List<ComboStruct>> LoadUnlinkedSalesCategories(int pProductID)
        {
            // Returns sales categories not yet linked to the given product.
            var cats = await SalesProductType.LoadUnlinkedSalesCategories(pProductID);
            return cats;
        }

        [HttpGet]
        [Route("LoadMonthRates")]
        public async Task<SdhMonthRatesModel> LoadMonthRates(int pRateNameID, int pMonth, int pYear)
        {
            // Loads the month rate data for one rate name in the given month and year.
            var monthRates = await SdhMonthRates.LoadMonthRates(pRateNameID, pMonth, pYear);
            return monthRates;
        }

        [HttpGet]
        [Route("ChangeRateIsActive")]
        public async Task<ResponseStruct> ChangeRateIsActive(int pRateNameID, bool pIsActive, int pActiveUserID)
        {
            // The ResponseStruct from SetIsActive is returned untouched, so the client reads
            // success or failure from it.
            return await SdhRateName.SetIsActive(pRateNameID, pIsActive, pActiveUserID);
        }


        [HttpGet]
        [Route("SetVenueDefaultReservationRate")]
        public async Task<ResponseStruct> SetVenueDefaultReservationRate(int pRateNameID, bool pIsConference)
        {
            // The cached active venue is the one whose default is changed; pIsConference is
            // forwarded to the helper as given.
            var activeVenue = SdlCache.ActiveVenue;
            return await SdlVenueInfo.SetDefaultReservationRate(activeVenue, pRateNameID, pIsConference);
        }



        [HttpGet]
        [Route("LoadRoomRatesList")]
        public async Task<List<Infrastructure.Common.Structs.RoomRatesListItemStruct>> LoadRoomRatesList(bool pViewDeleted)
        {
            // pViewDeleted is passed through to decide whether deleted rates appear in the list.
            var list = await SdhRateName.LoadRoomRatesList(pViewDeleted);
            return list;
        }

        [HttpGet]
        [Route("LoadNewRateName")]
        public SdhRateName LoadNewRateName()
        {
            // A rate name built with the default constructor is returned as a template; this
            // action does nothing else with it.
            var rate = new SdhRateName();
            return rate;
        }

        [HttpGet]
        [Route("GetProductTypesInfo")]
        public List<ProductTypeInfo> GetProductTypesInfo(bool pAccomOnly, int pLinkedRateID)
        {
            // Returns product type information filtered by pAccomOnly and pLinkedRateID, as
            // computed by the helper.
            var ptes = SdhProductType.GetProductTypesInfo(pAccomOnly, pLinkedRateID);
            return ptes;
        }

        [HttpGet]
        [Route("IsValidInvoiceDate")]
        public async Task<bool> IsValidInvoiceDate(DateTime pDateTime)
        {
            // Delegates the date check entirely to the invoice helper.
            return await SdhInvoice.IsValidInvoiceDate(pDateTime);
        }

        [HttpGet]
        [Route("GetLastClosedAccountingDate")]
        public async Task<DateTime> GetLastClosedAccountingDate()
        {
            // Returns the last closed accounting date from the accounting export helper.
            return await SdlAccountingExports.GetLastClosedAccountingDate();
        }

        [HttpGet]
        [Route("CreditNoteExistsOnInvoice")]
        public async Task<bool> CreditNoteExistsOnInvoice(int pInvoiceID)
        {
            // A zero or negative id short-circuits to false without touching the database; for
            // example, pInvoiceID 0 returns false.
            var exists = pInvoiceID > 0;//otherwise no point, or no record in DB... will fail!!!
            if (exists == true)
            {
                // The lookup matches transactions not cancelled (Cancel_TransactionID IS NULL)
                // whose CreditNote_InvoiceID equals the id, which is appended to the WHERE text as
                // a number.
                exists = await DBUtils.Exists("SdTransactions", "WHERE Cancel_TransactionID IS NULL " +
                    "AND CreditNote_InvoiceID = " + pInvoiceID.ToString());
            }
            return exists;
        }

        [HttpGet]
        [Route("MayCreditNoteInvoice")]
        public async Task<bool> MayCreditNoteInvoice(int pInvoiceID, int pActiveUserID)
        {
            // Permission to credit-note the invoice is decided by the invoice helper for this
            // user.
            return await SdhInvoice.MayCreditNoteInvoice(pInvoiceID, pActiveUserID);
        }

        [HttpGet]
        [Route("LoadInvoicesView")]
        public async Task<List<InvoiceViewStruct>> LoadInvoicesView(int pID, bool pIsAccount, bool pIsGroup, bool pShowCancel)
        {
            // All four flags go unchanged to the helper, which picks the invoices to list.
            return await SdhInvoice.LoadInvoicesView(pID, pIsAccount, pIsGroup, pShowCancel);
        }

        [HttpGet]
        [Route("CountInvoicesOnReservation")]
        public async Task<CountInvoicesOnReservationDataStruct> CountInvoicesOnReservation(int pResID)
        {
            // Combines both counts in one response; they are awaited one after the other, guest
            // invoices first and then account invoices.
            var ret = new CountInvoicesOnReservationDataStruct();

            var countGuest = await SdhInvoice.CountGuestInvoicesOnReservation(pResID);
            ret.GuestInvoices = countGuest;

            var countAcc = await SdhInvoice.CountAccountInvoicesOnReservation(pResID);
            ret.AccInvoices = countAcc;

            return ret;
        }

        [HttpGet]
        [Route("CountAccountInvoicesOnReservation")]
        public async Task<int> CountAccountInvoicesOnReservation(int pResID)
        {
            // Returns only the account invoice count; CountInvoicesOnReservation returns it
            // together with the guest count.
            int count = await SdhInvoice.CountAccountInvoicesOnReservation(pResID);
            return count;
        }

        [HttpGet]
        [Route("CountGuestInvoicesOnReservation")]
        public async Task<int> CountGuestInvoicesOnReservation(int pResID)
        {
            // Returns only the guest invoice count for the reservation.
            int count = await SdhInvoice.CountGuestInvoicesOnReservation(pResID);
            return count;
        }

        [HttpGet]
        [Route("LoadInvoice1")]
        public async Task<SdhInvoiceModel> LoadInvoice1(int pInvID)
        {
            // Loads the invoice model by id and returns it unchanged.
            var inv = await SdhInvoice.LoadInvoice1(pInvID);
            return inv;
        }

        /// <summary>
        /// If pResID = 0 then the guest name will be an empty string!
        /// </summary>
        [HttpGet]
        [Route("GetGuestName")]
        public async Task<string> GetGuestName(int pResID)
        {
            // Delegates the lookup to the reservation helper.
            var name = await SdhReservation.GetGuestName(pResID);
            return name;
        }

        // Group Conferences

        [HttpGet]
        [Route("AddGroupToConference")]
        public async Task<bool> AddGroupToConference(int pConfResID, int pGroupResID, int pActiveUserID)
        {
            // Links the group reservation to the conference reservation and records the acting
            // user.
            return await SdhGroupReservation.AddGroupToConference(pConfResID, pGroupResID, pActiveUserID);
        }

        [HttpGet]
        [Route("GetActiveConferences")]
        public async Task<List<ConfListStruct>> GetActiveConferences()
        {
            // Returns the conference list built by the reservation helper.
            return await SdhReservation.GetActiveConferences();
        }


        // group reservation tax options

        [HttpGet]
        [Route("ReservationTaxIDsSelected")]
        public async Task<bool> ReservationTaxIDsSelected(int pResID)
        {
            // The route name and the helper name differ in spelling; the call goes to
            // SdhTaxes.ReservervationTaxIDsSelected as written.
            return await SdhTaxes.ReservervationTaxIDsSelected(pResID);
        }

        [HttpGet]
        [Route("QuoteTaxIDsSelected")]
        public async Task<bool> QuoteTaxIDsSelected(int pQuoteID, int pProductID)
        {
            // Answers per quote and product, unlike the reservation version, which takes only a
            // reservation id.
            return await SdhTaxes.QuoteTaxIDsSelected(pQuoteID, pProductID);
        }







        /// <summary>
        /// Moves the members of a group to their own individual reservation, makes this reser the master for the conference
        /// </summary>
        [HttpGet]
        [Route("MakeMasterRoom")]
        public async Task<ResponseStruct> MakeMasterRoom(int pReservationID, bool pCancelInvoices, string pCancelReason, int pActiveUserID)
        {
            // The cancel flag and reason are forwarded unchanged, so any invoice cancelling
            // happens inside the helper.
            return await SdhGroupReservation.MakeMasterRoom(pReservationID, pCancelInvoices, pCancelReason, pActiveUserID);
        }

        /// <summary>
        /// Removes the group booking from the master, which then must be cancelled!
        /// </summary>
        [HttpGet]
        [Route("RemoveFromGroup")]
        public async Task<ResponseStruct> RemoveFromGroup(int pReservationID, int pActiveUserID)
        {
            // Returns the helper's ResponseStruct so the client can see whether the removal
            // succeeded.
            return await SdhGroupReservation.RemoveFromGroup(pReservationID, pActiveUserID);
        }





        [HttpGet]
        [Route("AllocateAccommodation")]
        public async Task<bool> AllocateAccommodation(int pResID, int pProductID, int pActiveUserID)
        {
            // Allocates the product as accommodation for the reservation; UnAllocateAccommodation
            // is the reverse call.
            return await SdhTransaction.AllocateAccommodation(pResID, pProductID, pActiveUserID);
        }

        [HttpGet]
        [Route("GetAvailableProducts")]
        public async Task<List<AvailableProductsStruct>> GetAvailableProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID, bool pConference)
        {
            // All six arguments, including the start and end times as strings, are forwarded
            // unchanged to the availability query.
            var prods = await SdhReservation.GetAvailableProducts(pDateArrival, pDateDeparture, pStartTime, pEndTime, pIgnoreResID, pConference);

            return prods;
        }

        [HttpGet]
        [Route("IsRoomLocked")]
        public async Task<bool> IsRoomLocked(int pConfID)
        {
            // The route is IsRoomLocked but the helper called is SdhReservation.IsRoomsLocked with
            // the conference id.
            return await SdhReservation.IsRoomsLocked(pConfID);
        }

        [HttpGet]
        [Route("UnAllocateAccommodation")]
        public async Task<bool> UnAllocateAccommodation(int pResID, int pActiveUserID)
        {
            // Reverses AllocateAccommodation for the reservation, recording the acting user.
            return await SdhTransaction.UnAllocateAccommodation(pResID, pActiveUserID);

        }

        [HttpGet]
        [Route("GetInvoiceBetweenDates")]
        public async Task<bool> GetInvoiceBetweenDates(int pConfResID, int pReservationID, DateTime pArrivalDate, DateTime pDepartDate)
        {
            // Despite its name, this action returns the helper's boolean answer for the
            // conference, reservation and date range.
            return await SdhInvoice.GetInvoiceBetweenDates(pConfResID, pReservationID, pArrivalDate, pDepartDate);
        }



        [HttpGet]
        [Route("ChangeContact")]
        public async Task<bool> ChangeContact(int pReservationID, int pOldContactID, int pNewContactID, int pActiveUserID)
        {
            // When the old and new contact are the same, true is returned at once: nothing is
            // loaded or saved and no activity is logged.
            if (pOldContactID == pNewContactID)
                return true;
            // The change is applied to the loaded model in memory and persists only through the
            // Save call that follows.
            var res = await SdhReservation.Load(pReservationID);
            await SdhReservation.ChangeContact(res, pOldContactID, pNewContactID, pActiveUserID);
            bool saved = (await SdhReservation.Save(res, pActiveUserID)).Saved;
            // The activity log entry is written only when the save reports Saved, and the two
            // names are looked up after the save.
            if (saved == true)
            {
                var name1 = await SdlContact.GetNameSurname(pOldContactID);
                var name2 = await SdlContact.GetNameSurname(pNewContactID);
                await SdlActivityLog.AddActivity("Contact changed from " + name1 + " to " + name2, ActivityCategory.ReservationActivity, res.ReservationID, pActiveUserID);
            }
            // A false result means the save did not report success, and no log entry was written.
            return saved;
        }
        /// <summary>
        /// Used by group rooming list
        /// </summary>
        [HttpGet]
        [Route("GetRoomingListData")]
        public async Task<List<Infrastructure.Common.Structs.RoomingListDataStruct>> GetRoomingListData(int pGroupReservationFolio)
        {
            // Rows are produced by the group reservation helper for the given group folio.
            return await SdhGroupReservation.GetRoomingListData(pGroupReservationFolio);
        }

        [HttpGet]
        [Route("IsDatesLockedFromConferences")]
        public async Task<bool> IsDatesLockedFromConferences(int pConfID)
        {
            // Delegates the lock check for the conference to the reservation helper.
            return await SdhReservation.IsDatesLockedFromConferences(pConfID);
        }

        [HttpGet]
        [Route("GetReservationStatus")]
        public SdlReservationStatusModel GetReservationStatus(int pReservationStatusID)
        {
            // Synchronous lookup of a status model by its id.
            return SdlReservationStatus.GetReservationStatus(pReservationStatusID);
        }

        [HttpGet]
        [Route("GetReservationStatusID")]
        public async Task<int> GetReservationStatusID(int pResID)
        {
            // Returns the status id of the reservation, not a status model; GetReservationStatus
            // turns an id into a model.
            return await SdhReservation.GetReservationStatus(pResID);
        }






        [HttpGet]
        [Route("GetServerComputerName")]
        public string GetServerComputerName()
        {
            // Returns the name of the machine running the server, through the BelraBex utility.
            return BelraBex.Utils.GetServerComputerName();
        }

        /// <summary>
        /// Check if storage area has stock. Takes into account serving size
        /// </summary>
        [HttpGet]
        [Route("StorageAreaHasStock")]
        public async Task<bool> StorageAreaHasStock(int pStorageAreaID)
        {
            // Delegates to BelraBex.GoodsOnHand and returns its answer unchanged.
            var retVal = await BelraBex.GoodsOnHand.StorageAreaHasStock(pStorageAreaID);
            return retVal;
        }
        
        [HttpGet]
        [Route("GetProductBalanceInStorageArea")]
        public async Task<decimal> GetProductBalanceInStorageArea(int pProductID, int pStorageAreaID)
        {
            // The balance is a decimal, so fractional quantities pass through as the helper
            // computes them.
            var retVal = await SdhProduct.GetCurrentBalanceInStorageArea(pProductID, pStorageAreaID);
            return retVal;
        }
        [HttpGet]
        [Route("GetCurrentBalanceInStorageAreaForSmaillerUnit")]
        public async Task<decimal> GetCurrentBalanceInStorageAreaForSmaillerUnit(int pProductID, int pStorageAreaID)
        {
            // Same inputs as GetProductBalanceInStorageArea, but calls the helper's smaller-unit
            // variant, spelled as it stands.
            var retVal = await SdhProduct.GetCurrentBalanceInStorageAreaForSmaillerUnit(pProductID, pStorageAreaID);
            return retVal;
        }
        // color
        [HttpGet]
        [Route("ChangeGroupColor")]
        public async Task<bool> ChangeGroupColor(int pGroupResID, bool pSpecialColor, Color pForeColor, Color pBackColor)
        {
            // Both colours and the special-colour flag are bound from the query and forwarded to
            // the group helper.
            return await SdhGroupReservation.ChangeGroupColor(pGroupResID, pSpecialColor, pForeColor, pBackColor);
        }

        [HttpGet]
        [Route("UpdateGroupRateAmounts")]
        public async Task<bool> UpdateGroupRateAmounts(int pGroupResID, string pActiveTerminalID)
        {
            // Loads every reservation in the group as full models, because the rate generator
            // needs the reservation itself.
            List<SdhReservationModel> grList = await SdhGroupReservation.GetGroupResers(pGroupResID);

            // One generator, built from the terminal id, is reused for every group member.
            var tranGenerate = new SdhTransactionGenerate(pActiveTerminalID);

            // Members are handled one at a time: each member's rate amount is computed, then
            // written with ChangeRateTotal before the next member starts.
            foreach (var gr in grList)
            {
                int resID = gr.ReservationID;
                var rateAmount = await tranGenerate.GetReservationRateAmount(gr);

                await SdhReservation.ChangeRateTotal(resID, rateAmount);
            }
            
            // True is returned once the loop finishes; ChangeRateTotal's outcome is not read, and
            // an empty group returns true without changes.
            return true;
        }



        [HttpGet]
        [Route("DeleteGroupReservationsDayRates")]
        public async Task<bool> DeleteGroupReservationsDayRates(int pGroupReservationFolio)
        {
            // Day rates are deleted for each reservation id in the folio, in sequence; a folio
            // with no reservations still returns true.
            List<int> grIDs = await SdhGroupReservation.GetGroupResIDs(pGroupReservationFolio);
            foreach (var resID in grIDs)
            {
                await ReservationRates.DeleteReservationRates(resID);
            }

            return true;
        }

        [HttpGet]
        [Route("ReverseGroupAccommodation")]
        public async Task<List<string>> ReverseGroupAccommodation(int pGroupReservationFolio, string pReason, int pActiveUserID)
        {
            // Error strings from every member's reversal are gathered into one list in member
            // order.
            var resErrors = new List<string>();
            var groupResIDs = await SdhGroupReservation.GetGroupResIDs(pGroupReservationFolio);

            foreach (var resID in groupResIDs)
            {
                // A reversal that reports errors does not stop the loop; the remaining members are
                // still processed.
                var resErrors1 = await SdhReservation.ReverseAccommodation(resID, pReason, pActiveUserID);
                resErrors.AddRange(resErrors1);
            }

            // this process will now leave the group reservations Accommodation fields part populated
            var groupRes = await SdhGroupReservation.Load(pGroupReservationFolio);
            // After the members are reversed, the group record's accommodation is removed in
            // memory and then saved.
            await SdhGroupReservation.RemoveAccom(groupRes, pActiveUserID);
            var saveResp = await SdhGroupReservation.Save(groupRes, pActiveUserID);
            // Only the member errors are returned; the group save response is not added, so an
            // empty list means no member reported an error.
            return resErrors;
        }

        [HttpGet]
        [Route("LoadReferalModel")]
        public SdlReferalModel LoadReferalModel()
        {
            // Returns a newly constructed model for the client to fill in.
            return new SdlReferalModel();
        }

        [HttpGet]
        [Route("LoadNewReservationReason")]
        public SdlReservationReason LoadNewReservationReason()
        {
            // Returns a newly constructed reservation reason as an empty template.
            return new SdlReservationReason();
        }

        [HttpGet]
        [Route("LoadReservationType")]
        public SdlReservationType LoadReservationType()
        {
            // Returns a newly constructed reservation type as an empty template.
            return new SdlReservationType();
        }

        [HttpGet]
        [Route("ChangeGroupRemarks")]
        public async Task<bool> ChangeGroupRemarks(int pGroupResID, string pRemarks, int pActiveUserID)
        {
            // Forwards the new remarks and the acting user to the group helper.
            return await SdhGroupReservation.ChangeGroupRemarks(pGroupResID, pRemarks, pActiveUserID);
        }

        [HttpGet]
        [Route("UpdateGroupContactNationalities")]
        public async Task<bool> UpdateGroupContactNationalities(int pResGroupFolio, int pCountryID)
        {
            // Applies the country id to the group's contacts through the contact helper.
            return await SdlContact.UpdateGroupContactNationalities(pResGroupFolio, pCountryID);
        }

        [HttpGet]
        [Route("ChangeGroupVoucher")]
        public async Task<bool> ChangeGroupVoucher(int pGroupResID, string pVoucher, int pActiveUserID)
        {
            // Forwards the voucher text and the acting user to the group helper.
            return await SdhGroupReservation.ChangeGroupVoucher(pGroupResID, pVoucher, pActiveUserID);
        }

        [HttpGet]
        [Route("ChangeGroupName")]
        public async Task<bool> ChangeGroupName(int pGroupResID, string pGroupName, int pActiveUserID)
        {
            // Forwards the new group name and the acting user to the group helper.
            return await SdhGroupReservation.ChangeGroupName(pGroupResID, pGroupName, pActiveUserID);
        }

        [HttpGet]
        [Route("AddSRSAvailability")]
        public async Task<bool> AddSRSAvailability(int pReservationID, bool pForEntireGroup)
        {
            // In group mode, pReservationID is passed to GetGroupResers and each member
            // reservation is sent to the SRS interface one at a time.
            if (pForEntireGroup == true)
            {
                var resID = pReservationID;
                var res = await SdhGroupReservation.GetGroupResers(resID);
                // A null member list skips the loop, and the action still returns true.
                if (res != null)
                {
                    foreach (var resModel in res)
                    {
                        await SRSInterface.AddAvail(resModel.ReservationID);
                    }
                }
            }
            else
            {
                // Otherwise only the given reservation is sent.
                await SRSInterface.AddAvail(pReservationID);
            }
            return true;
        }

        [HttpGet]
        [Route("CheckCommissionForReservation2")]
        public async Task<bool> CheckCommissionForReservation2(int pResID, int pActiveUserID)
        {
            // The commission check is awaited and true is returned once it completes; the action
            // returns no result of its own from the check.
            await SdhCommission.CheckCommissionForReservation(pResID, pActiveUserID);
            return true;
        }


        [HttpGet]
        [Route("UpdateDBScripts")]
        public async Task<bool> UpdateDBScripts(int pVenueID)
        {
            // Only the Success flag of the script update result reaches the client.
            bool succcess = (await DBScripts.UpdateDBScripts(pVenueID)).Success;
            return succcess;
        }

        [HttpGet]
        [Route("IsSHDVerified")]
        public async Task<bool> IsSHDVerified(int pVenueID)
        {
            // Delegates the verification check for the venue to the venue helper.
            return await SdlVenueInfo.IsSHDVerified(pVenueID);
        }

        [HttpGet]
        [Route("IsHosted")]
        public bool IsHosted()
        {
            try
            {
                // Any exception is logged below with the cached venue id and false is returned, so
                // a failure reaches the caller as false.
                return Infrastructure.Common.Utilities.Methods.IsHosted();
            }
            catch(Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CustomException2,_mURL, ex,false,LordaliaLogCategory.All);
                return false;
            }
            
        }

        [HttpGet]
        [Route("HasGuidSetup")]
        public bool HasGuidSetup(int pUserID)
        {
            try
            {
                // True only when the user's MFA_GUID is neither null nor empty; if the lookup
                // throws, or returns null so that reading MFA_GUID throws, the error is logged and
                // false is returned.
                var user = SdlUser.GetUserFromUserID(pUserID);
                return !string.IsNullOrEmpty(user.MFA_GUID);
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CustomException2, _mURL, ex, false, LordaliaLogCategory.All);
                return false;
            }

        }


    }
}
