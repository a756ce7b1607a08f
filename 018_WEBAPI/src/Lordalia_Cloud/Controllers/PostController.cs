/*
 * Exposes HTTP POST endpoints on PostController for online ordering, attachments, reservation and
 * contact search, cashups, month-end invoices, stock takes and channel uploads. Most actions pass
 * their bound parameters to one helper call and return its result unchanged. A few add their own
 * logic. ConsolidateCashupPosCheck builds its own existence query. SaveContact and IssueStock run
 * a follow-up step only after the first call succeeds. The BookingCom report actions gate on a
 * report type or an eligibility check before acting. The controller holds no fields, so the
 * helpers keep whatever state and ordering the requests depend on.
 */
using ChannelManagement.Channels;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
// using Infrastructure.Common.Resources.Lists; (no such namespace: nothing of it is used)
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using BelraBex.Point_Of_Sale.Controllers;
using TorteBex.Imports;
using BelraBex;
using StockDisplaySequences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WEBAPI.Attributes;

namespace WEBAPI.Controllers
{
    public partial class PostController : Controller
    {
        /// <summary>
        /// Hands the whole product list to GarletorOnlineOrderingProduct in one call and returns
        /// its success flag as the response body.
        /// </summary>
        [HttpPost("SaveProductsList")]
        public async Task<bool> SaveProductsList(List<OnlineOrderingProductModel> pProduct)
        {
            bool saveProdList = await GarletorOnlineOrderingProduct.SaveProductsList(pProduct);
            return saveProdList;
        }

        /// <summary>
        /// Returns the int from SaveAddedProd directly, so the meaning of that number is set by the
        /// helper, not by this action.
        /// </summary>
        [HttpPost("SaveOnlineOrderingProductFromAdd")]
        public async Task<int> SaveOnlineOrderingProductFromAdd(OnlineOrderingProdModel pProduct)
        {
            int result = await GarletorOnlineOrderingProduct.SaveAddedProd(pProduct);
            return result;
        }

        /// <summary>
        /// Links the posted categories to one terminal id in a single helper call, and the helper's
        /// flag is returned as is.
        /// </summary>
        [HttpPost("SaveCategoryToTerminal")]
        public async Task<bool> SaveCategoryToTerminal(List<CategoryStoragePrinter> pCat, int pTerminalID)
        {
            bool save = await GarletorOnlineOrderingProduct.SaveCategoryToTerminal(pCat, pTerminalID);
            return save;
        }

        /// <summary>
        /// Category and subcategory display sequences share the SaveCategoriesModel type but go to
        /// separate helper methods, so posting to the wrong route saves the list at the other
        /// level.
        /// </summary>
        [HttpPost("SaveOnlineOrderingDisplaySequenceCategories")]
        public async Task<bool> SaveOnlineOrderingDisplaySequenceCategories(List<SaveCategoriesModel> pCategoryDisplay)
        {
            bool save = await GarletorOnlineOrderingProduct.SaveDisplaySequenceCategories(pCategoryDisplay);
            return save;
        }

        /// <summary>
        /// Counterpart of the category action above, routed to SaveDisplaySequenceSubCategories.
        /// </summary>
        [HttpPost("SaveOnlineOrderingDisplaySequenceSubCategories")]
        public async Task<bool> SaveOnlineOrderingDisplaySequenceSubCategories(List<SaveCategoriesModel> pSubCategoryDisplay)
        {
            bool save = await GarletorOnlineOrderingProduct.SaveDisplaySequenceSubCategories(pSubCategoryDisplay);
            return save;
        }

        /// <summary>
        /// Setup settings and operating hours are saved by two different OnlineOrderingSetup
        /// methods, and each returns only a success flag.
        /// </summary>
        [HttpPost("SaveOnlineOrderingSetupSettings")]
        public async Task<bool> SaveOnlineOrderingSetupSettings(OnlineOrderingSetupModel pSettings)
        {
            bool save = await OnlineOrderingSetup.Save(pSettings);
            return save;
        }

        [HttpPost("SaveOnlineOrderingOperatingHours")]
        public async Task<bool> SaveOnlineOrderingOperatingHours(OnlineOrderingOperatingHoursModel pHours)
        {
            bool save = await OnlineOrderingSetup.SaveOnlineOrderingOperatingHours(pHours);
            return save;
        }

        /// <summary>
        /// Passes all five arguments, including pAttachmentIsNull alongside pAtt, straight to
        /// SdlAttachment, which decides how they combine. The list it returns is the response.
        /// </summary>
        [HttpPost("LoadLordaliaWebAttachments")]
        public async Task<List<ResAttachmentsDatatableView>> LoadLordaliaWebAttachments(int pResID, int pAccountID, int pContactID, bool pAttachmentIsNull, SdlAttachmentModel pAtt)
        {
            var attachment = await SdlAttachment.LoadLordaliaWebAttachments(pResID, pAccountID, pContactID, pAttachmentIsNull, pAtt);
            return attachment;
        }

        /// <summary>
        /// Runs synchronously, unlike most actions here, and returns the float from
        /// SdhReservation.GetDepositPerc for the account id and conference flag.
        /// </summary>
        [HttpPost("GetDepositPercFromRes")]
        public float GetDepositPercFromRes(int pOtherAccID, bool pIsConference)
        {
            return SdhReservation.GetDepositPerc(pOtherAccID, pIsConference);
        }

        /// <summary>
        /// The file and the account, contact and reservation ids go to SdlAttachment in one call,
        /// and its bool becomes the response.
        /// </summary>
        [HttpPost("PostLordaliaWebAttachmentFile")]
        public async Task<bool> PostLordaliaWebAttachmentFile(int pAccountID, int pContactID, int pReservationID, int pActiveUserID, PostedFile pFile)
        {
            bool search = await SdlAttachment.PostLordaliaWebAttachmentFile(pAccountID, pContactID, pReservationID, pActiveUserID, pFile);
            return search;
        }

        #region Reservation Search

        /// <summary>
        /// Returns the SearchResultsModel list from ReservationSearchFilter.Search for the posted
        /// search fields.
        /// </summary>
        [HttpPost("SearchFilter")]
        public async Task<List<SearchResultsModel>> SearchFilter(SearchFields pSearchFields)
        {
            var search = await ReservationSearchFilter.Search(pSearchFields);
            return search;
        }

        #endregion

        #region Cashup

        /// <summary>
        /// The selected users, the single-user flag and both user ids are forwarded. The helper
        /// builds the CashUpMessageResponseStruct returned here.
        /// </summary>
        [HttpPost("GetCashupMessage")]
        public async Task<CashUpMessageResponseStruct> GetCashupMessage(List<UsersModel> pUsersSelected, bool pSingleUser, int pActiveUserID, int pUserID)
        {
            var result = await Cashup.GetCashupMessage(pUsersSelected, pSingleUser, pActiveUserID, pUserID);
            return result;
        }

        /// <summary>
        /// Reports whether any of the given users still has an open POS tab, presumably so a
        /// consolidated cashup can be checked before it goes ahead.
        /// </summary>
        [HttpPost("ConsolidateCashupPosCheck")]
        public async Task<bool> ConsolidateCashupPosCheck(List<int> pUserIDs)
        {
            // A null or empty list returns false without touching the database, which also keeps
            // the IN clause from being built with nothing inside it.
            if (pUserIDs != null && pUserIDs.Count > 0)
            {
                // Looks for an SdPOSTabs row whose Closed column equals the database form of false
                // and whose UserID is one of the ids. For example, ids 3 and 7 are joined into the
                // filter UserID IN(3,7).
                bool exists = await DBUtils.Exists("SdPOSTabs", "WHERE Closed=" + DatabaseHandler.SQLBoolean(false) + " AND UserID IN(" +
                    string.Join(",", pUserIDs.Select(x => x.ToString()).ToArray()) + ")");
                return exists;
            }
            else
                return false;
        }

        /// <summary>
        /// The terminal id arrives as a string here, while user and reservation ids elsewhere are
        /// ints.
        /// </summary>
        [HttpPost("CashupExistsOnDifferentTerminal")]
        public async Task<bool> CashupExistsOnDifferentTerminal(string pActiveTerminalID, List<UsersModel> pUsers)
        {
            var result = await Cashup.CashupExistsOnDifferentTerminal(pActiveTerminalID, pUsers);
            return result;
        }

        /// <summary>
        /// Both cashup actions take the same parameters and return a list of CashupResponseStruct.
        /// This one goes to Cashup.
        /// </summary>
        [HttpPost("PerformCashup")]
        public async Task<List<CashupResponseStruct>> PerformCashup(int pActiveUserID, List<UsersModel> pUsers)
        {
            var result = await Cashup.PerformCashup(pActiveUserID, pUsers);
            return result;
        }

        /// <summary>
        /// Same inputs as PerformCashup but routed to the point-of-sale CashupController, so the
        /// two cashup paths stay separate.
        /// </summary>
        [HttpPost("PerformPOSCashup")]
        public async Task<List<CashupResponseStruct>> PerformPOSCashup(int pActiveUserID, List<UsersModel> pUsers)
        {
            var result = await CashupController.PerformPOSCashup(pActiveUserID, pUsers);
            return result;
        }

        /// <summary>
        /// Loads the cashup management user list described by the posted CashUpManagementData.
        /// </summary>
        [HttpPost("loadCashUpManagement")]
        public async Task<List<CashupManagementUsers>> loadCashUpManagement(CashUpManagementData pData)
        {
            var result = await CashupManagement.loadCashUpManagement(pData);
            return result;
        }

        #endregion

        #region MonthEnd

        /// <summary>
        /// Returns true whenever UpdateReconBalances finishes without throwing. Its outcome is not
        /// otherwise reflected in the response.
        /// </summary>
        [HttpPost("UpdateReconBalances")]
        public bool UpdateReconBalances(int pReconID, decimal pOpeningBalance, int pActiveUserID)
        {
            GarletorMonthEnds.UpdateReconBalances(pReconID, pOpeningBalance, pActiveUserID);
            return true;
        }

        /// <summary>
        /// pCheckShowAllocations goes with the invoice to LoadTransInvoicesView, which decides
        /// which allocation rows appear.
        /// </summary>
        [HttpPost("LoadTransInvoicesView")]
        public async Task<List<AllocInvoiceTransDetail>> LoadTransInvoicesView(SdhInvoiceModel pInvoice, bool pCheckShowAllocations)
        {
            var result = await SdhInvoice.LoadTransInvoicesView(pInvoice, pCheckShowAllocations);
            return result;
        }

        /// <summary>
        /// Only pData is handed to InvoiceTransViewDateChange, and the helper's ResponseStruct is
        /// returned unchanged.
        /// </summary>
        [HttpPost("InvoiceTransViewDateChange")]
        public async Task<ResponseStruct> InvoiceTransViewDateChange(UpdateInvoiceTransactionDate pData, int pActiveUserID)
        {
            var result = await SdhInvoice.InvoiceTransViewDateChange(pData);
            return result;
        }

        /// <summary>
        /// Removes allocations for the posted invoice through SdhInvoice and returns the helper's
        /// ResponseStruct.
        /// </summary>
        [HttpPost("RemoveAllocationViewInvoiceTrans")]
        public async Task<ResponseStruct> RemoveAllocationViewInvoiceTrans(SdhInvoiceModel pInvoice, int pActiveUserID)
        {
            var result = await SdhInvoice.RemoveAllocationViewInvoiceTrans(pInvoice, pActiveUserID);
            return result;
        }

        #endregion

        #region Contact Search

        /// <summary>
        /// pMatchExact is passed with the search fields so the helper can choose between exact and
        /// looser matching of contacts.
        /// </summary>
        [HttpPost("SearchContact")]
        public async Task<List<SearchContactResultModel>> SearchContact(ContactSearchFields pContactSearchFields, bool pMatchExact)
        {
            var search = await ContactSearch.SearchContact(pContactSearchFields, pMatchExact);
            return search;
        }

        /// <summary>
        /// Saves first, and only a save that sets Saved leads to activity logging and a non-null
        /// response. A failed save returns null.
        /// </summary>
        [HttpPost("SaveContact")]
        public async Task<SdlContactModel> SaveContact(SdlContactModel pContact, int pResID, int pActiveUserID)
        {
            pContact = await SdlContact.Save(pContact, pActiveUserID);
            if (pContact.Saved)
            {
                // A reservation id below zero skips activity logging. Zero or more logs the change
                // against that reservation.
                if (pResID >= 0)
                {
                    // Reloads the contact by the ContactID the save returned and passes it to
                    // DoContactActivityLogs in the old-contact position, next to the saved object.
                    SdlContactModel oldCon = await SdlContact.Load(pContact.ContactID);
                    await ContactSearch.DoContactActivityLogs(pContact, oldCon, pResID, pActiveUserID);
                }
                return pContact;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the int from SaveContactInfo for the posted search fields.
        /// </summary>
        [HttpPost("ContactSearchSave")]
        public async Task<int> ContactSearchSave(ContactSearchFields pContactSearchFields)
        {
            var result = await ContactSearch.SaveContactInfo(pContactSearchFields);
            return result;
        }

        #endregion

        #region Reservation

        /// <summary>
        /// Cancels a single transaction with a reason and the acting user, returning the helper's
        /// success flag.
        /// </summary>
        [HttpPost("CancelTransaction")]
        public async Task<bool> CancelTransaction(SdhTransactionModel pTran, string pReason, int pActiveUserID)
        {
            bool cancel = await SdhTransaction.CancelTransaction(pTran, pReason, pActiveUserID);
            return cancel;
        }

        /// <summary>
        /// The multi-transaction variant also takes the reservation id and returns a
        /// ReservationTransCanceledStruct rather than a plain bool.
        /// </summary>
        [HttpPost("CancelReservationTransactions")]
        public async Task<ReservationTransCanceledStruct> CancelReservationTransactions(List<int> pTranIDs, string pReason, int pReservationID, int pActiveUserID)
        {
            ReservationTransCanceledStruct response = await SdhTransaction.CancelReservationTransactions(pTranIDs, pReason, pReservationID, pActiveUserID);
            return response;
        }

        /// <summary>
        /// Both no-show group actions take the reservation and acting user and return
        /// SdhGroupReservation's ResponseStruct unchanged.
        /// </summary>
        [HttpPost("NoShowRemoveFromGroup")]
        public async Task<ResponseStruct> NoShowRemoveFromGroup(SdhReservationModel pReservation, int pActiveUserID)
        {
            ResponseStruct response = await SdhGroupReservation.NoShowRemoveFromGroup(pReservation, pActiveUserID);
            return response;
        }

        [HttpPost("NoShowGroupResult")]
        public async Task<ResponseStruct> NoShowGroupResult(SdhReservationModel pReservation, int pActiveUserID)
        {
            ResponseStruct response = await SdhGroupReservation.NoShowGroupResult(pReservation, pActiveUserID);
            return response;
        }

        /// <summary>
        /// Only the NoShow report type, compared by its int value, is checked. Any other
        /// pReportType returns false without calling SdhReservation.
        /// </summary>
        [HttpPost("CanReportToBookingCom")]
        public async Task<bool> CanReportToBookingCom(SdhReservationModel pReservation, int pReportType, DateTime pOrigDateDeparture)
        {
            if (pReportType == (int)BookingComReportType.NoShow)
            {
                // The helper's answer is returned as the response, true only when it reports the
                // reservation can be reported.
                bool result = await SdhReservation.CanReportToBookingCom(pReservation, BookingComReportType.NoShow, pOrigDateDeparture);
                if (result)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Eligibility is checked against the date from Methods.GetCurrentDate instead of a posted
        /// departure date. The report is sent only if that check passes, and failure at either step
        /// returns false.
        /// </summary>
        [HttpPost("NoShowUploadBookingComReports")]
        public async Task<bool> NoShowUploadBookingComReports(SdhReservationModel pReservation, int pActiveUserID, bool pWaiveNoShowFees)
        {
            bool result = await SdhReservation.CanReportToBookingCom(pReservation, BookingComReportType.NoShow, Methods.GetCurrentDate());
            if (result)
            {
                // pWaiveNoShowFees is passed through to ReportToBookingCom with the NoShow report
                // type.
                if (await SdhReservation.ReportToBookingCom(pReservation, BookingComReportType.NoShow, pWaiveNoShowFees))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the move details SdhGroupReservation builds for the posted reservation.
        /// </summary>
        [HttpPost("ReservationMoveContactDetails")]
        public async Task<List<ReservationMoveDetail>> ReservationMoveContactDetails(SdhReservationModel pRes, int pActiveUserID)
        {
            List<ReservationMoveDetail> response = await SdhGroupReservation.ReservationMoveContactDetails(pRes, pActiveUserID);
            return response;
        }

        /// <summary>
        /// Removes one contact by id from the posted reservation and returns the helper's flag.
        /// </summary>
        [HttpPost("RemoveContactFromReservation")]
        public async Task<bool> RemoveContactFromReservation(SdhReservationModel pReservation, int pContactID, int pActiveUserID)
        {
            bool response = await SdhGroupReservation.RemoveContactFromReservation(pReservation, pContactID, pActiveUserID);
            return response;
        }

        /// <summary>
        /// Loads candidate rooms for a multiple copy, narrowed by pRoomTypeID. The single-copy
        /// loader below has no room type filter.
        /// </summary>
        [HttpPost("ReservationCopyLoadRoomsMultiple")]
        public async Task<List<LoadSelectedReservationsRoomsModel>> ReservationCopyLoadRoomsMultiple(ReservationCopyloadParams pDate, int pRoomTypeID)
        {
            List<LoadSelectedReservationsRoomsModel> test = await SdhGroupReservation.
                ReservationCopyLoadRoomsMultiple(pDate, pRoomTypeID);
            return test;
        }

        /// <summary>
        /// Copies to several targets at once. The group flag and terminal id are forwarded, and the
        /// helper's ReserCopyResponseStruct is returned.
        /// </summary>
        [HttpPost("ReservationCopyMultiple")]
        public async Task<ReserCopyResponseStruct> ReservationCopyMultiple(ReservationCopySaveParams pData, int pActiveUserID, bool pAddResToGroup, string pActiveTerminalID)
        {
            ReserCopyResponseStruct response = await SdhGroupReservation.
                ReservationCopyMultiple(pData, pActiveUserID, pAddResToGroup, pActiveTerminalID);
            return response;
        }

        /// <summary>
        /// Single-copy room loader, using the same ReservationCopyloadParams as the multiple
        /// version.
        /// </summary>
        [HttpPost("ReservationCopyLoadRooms")]
        public async Task<List<LoadRoomsDataTable>> ReservationCopyLoadRooms(ReservationCopyloadParams pDate)
        {
            List<LoadRoomsDataTable> test = await SdhGroupReservation.ReservationCopyLoadRooms(pDate);
            return test;
        }

        /// <summary>
        /// Arrival and departure arrive as strings, so parsing them into dates is up to
        /// CopyReservation.
        /// </summary>
        [HttpPost("CopyReservation")]
        public async Task<ResponseStruct> CopyReservation(SdhReservationModel pRes, string pArrivalDate, string pDepartureDate, int pProdID, bool pAddResToGroup, int pActiveUserID)
        {
            ResponseStruct response = await SdhGroupReservation.CopyReservation(pRes, pArrivalDate, pDepartureDate, pProdID, pAddResToGroup, pActiveUserID);
            return response;
        }

        /// <summary>
        /// Synchronous. It shapes the posted activities into ActivityDatatableView rows for a
        /// category and user.
        /// </summary>
        [HttpPost("ActivitiesLoadWeb")]
        public List<ActivityDatatableView> ActivitiesLoadWeb(List<ActivityDetails> pActivities, int pCategoryID, int pUserID)
        {
            return (SdlActivityLog.ActivitiesLoadWeb(pActivities, pCategoryID, pUserID));
        }

        /// <summary>
        /// The posted transaction list goes with the reservation and acting user to
        /// CheckCommissionForReservation, whose flag is returned.
        /// </summary>
        [HttpPost("CheckCommissionForReservation")]
        public async Task<bool> CheckCommissionForReservation(List<SdhTransactionModel> TranArray, int pResID, int pActiveUserID)
        {
            bool result = await SdhReservation.CheckCommissionForReservation(TranArray, pResID, pActiveUserID);
            return result;
        }

        #endregion


        #region Stock

        /// <summary>
        /// Issues only the Stock part of the posted list. The activity log receives the NoStock
        /// part and is written only when the issue's Result is true. The issue's own response is
        /// returned either way.
        /// </summary>
        [HttpPost("IssueStock")]
        public async Task<ResponseStruct> IssueStock(int pUserID, StockIssueListData pIssueStockDetails, int pActiveUserID, string pReason)
        {
            var response = await BelraBex.IssueStock.StockIssue(pUserID, pIssueStockDetails.Stock, pActiveUserID, pReason);
            if (response.Result)
            {
                // Runs after the stock issue, so the log is never created for an issue that
                // reported failure.
                await BelraBex.IssueStock.CreateIssueStockActivityLog(pUserID, pActiveUserID, pReason, pIssueStockDetails.NoStock);
            }
            return response;
        }

        /// <summary>
        /// Unlike IssueStock, the whole StockIssueListData goes to IssueStockRecipe and only a bool
        /// comes back, with no separate activity log step here.
        /// </summary>
        [HttpPost("IssueStockRecipes")]
        public async Task<bool> IssueStockRecipes(int pUserID, StockIssueListData pIssueStockDetails, int pActiveUserID, string pReason)
        {
            bool result = await IssueStockRecipe.StockIssue(pUserID, pIssueStockDetails, pActiveUserID, pReason);
            return result;
        }

        /// <summary>
        /// Returns a StockIssueListData, the same type that IssueStock and IssueStockRecipes
        /// accept.
        /// </summary>
        [HttpPost("ValidateIssueProductsList")]
        public StockIssueListData ValidateIssueProductsList(List<StockIssueValidate> pItems)
        {
            return BelraBex.IssueStock.ValidateIssueProductsList(pItems);
        }

        /// <summary>
        /// Hands the whole variance data object to StockTakeVariance.UpdateStock and returns its
        /// flag.
        /// </summary>
        [HttpPost("StockTakeVarianceUpdateStock")]
        public async Task<bool> StockTakeVarianceUpdateStock(UpdateStockVairanceData pStockTakeData)
        {
            bool result = await StockTakeVariance.UpdateStock(pStockTakeData);
            return result;
        }

        /// <summary>
        /// Updates variances for one schedule and storage area as the acting user.
        /// </summary>
        [HttpPost("AlterStockTakeVariances")]
        public async Task<bool> AlterStockTakeVariances(int pScheduleID, int pStorageAreaID, int pActiveUserID, List<StockTakeVarianceProductModel> pProductsList)
        {
            bool result = await StockTakeVariance.UpdateVariances(pScheduleID, pStorageAreaID, pActiveUserID, pProductsList);
            return result;
        }

        /// <summary>
        /// Saves reasons for the posted products under the schedule id, returning the helper's
        /// flag.
        /// </summary>
        [HttpPost("SaveStockTakeVarianceReasons")]
        public async Task<bool> SaveStockTakeVarianceReasons(int pScheduleID, List<StockTakeVarianceProductModel> pProducts)
        {
            bool result = await StockTakeVariance.SaveVarianceReasons(pScheduleID, pProducts);
            return result;
        }

        /// <summary>
        /// pChangeRecordDate is passed alongside pRecordDate, and StockTakeRecord.Save decides
        /// whether the date is applied.
        /// </summary>
        [HttpPost("SaveStockTakeRecord")]
        public async Task<bool> SaveStockTakeRecord(int pScheduleID, int pStorageAreaID, DateTime pRecordDate, bool pChangeRecordDate, int pActiveUserID, List<StockTakeRecordProductModel> pProducts)
        {
            bool result = await StockTakeRecord.Save(pScheduleID, pStorageAreaID, pRecordDate, pChangeRecordDate, pActiveUserID, pProducts);
            return result;
        }

        /// <summary>
        /// The helper takes the product ids before the user id, the reverse of this action's
        /// parameter order.
        /// </summary>
        [HttpPost("RemoveProductsFromStockList")]
        public async Task<bool> RemoveProductsFromStockList(int pScheduleID, int pActiveUserID, List<int> pProductIDs)
        {
            bool result = await StockTakeSchedule.RemoveProductsFromStockList(pScheduleID, pProductIDs, pActiveUserID);
            return result;
        }

        /// <summary>
        /// Adds the given product ids to the schedule's stock list and returns StockTakeSchedule's
        /// flag.
        /// </summary>
        [HttpPost("AddProductsToStockList")]
        public async Task<bool> AddProductsToStockList(int pScheduleID, int pActiveUserID, List<int> pProductIDs)
        {
            bool result = await StockTakeSchedule.AddProductsToStockList(pScheduleID, pProductIDs);
            return result;
        }

        /// <summary>
        /// Synchronous. The file goes first in the helper call, and its message comes back through
        /// an out parameter.
        /// </summary>
        [HttpPost("ImportStockTake")]
        public ResponseStruct ImportStockTake(int pStockTakeScheduleID, int pStorageAreaID, int pActiveUserID, PostedFile pFileData)
        {
            bool importCSVStructRes = StockTakeImport.ImportStockTake(pFileData, pStockTakeScheduleID, pStorageAreaID, pActiveUserID, out string outMessage);
            // Copies the flag and the message into one ResponseStruct, so the caller sees the
            // helper's message whether or not the import succeeded.
            return new ResponseStruct
            {
                Result = importCSVStructRes,
                MessageText = outMessage
            };
        }

        /// <summary>
        /// Returns the schedule model given back by SaveStockSchedule, not the posted one.
        /// </summary>
        [HttpPost("SaveStockTakeSchedule")]
        public async Task<StockTakeScheduleModel> SaveStockTakeSchedule(StockTakeScheduleModel pSchedule)
        {
            StockTakeScheduleModel response = await StockTakeSchedule.SaveStockSchedule(pSchedule);
            return response;
        }

        /// <summary>
        /// Only ScheduleID is read from the posted model to choose the schedule to delete.
        /// </summary>
        [HttpPost("DeleteStockTakeSchedule")]
        public async Task<bool> DeleteStockTakeSchedule(StockTakeScheduleModel pSchedule)
        {
            bool response = await StockTakeSchedule.DeleteSchedule(pSchedule.ScheduleID);
            return response;
        }

        /// <summary>
        /// Category, subcategory and product display sequences each go to their own sequence class
        /// in StockDisplaySequences, and each returns only a flag.
        /// </summary>
        [HttpPost("SaveCategoryDisplaySequences")]
        public async Task<bool> SaveCategoryDisplaySequences(List<CategorySequenceModel> pCategorySequence)
        {
            bool result = await CategorySequences.SaveDisplaySequences(pCategorySequence);
            return result;
        }

        /// <summary>
        /// Subcategory sequences are saved through SubCategorySequences.
        /// </summary>
        [HttpPost("SaveSubCategoryDisplaySequences")]
        public async Task<bool> SaveSubCategoryDisplaySequences(List<SubCategorySequenceModel> pSubCategorySequence)
        {
            bool result = await SubCategorySequences.SaveDisplaySequences(pSubCategorySequence);
            return result;
        }

        /// <summary>
        /// Product sequences are saved through ProductSequences.
        /// </summary>
        [HttpPost("SaveProductsDisplaySequences")]
        public async Task<bool> SaveProductsDisplaySequences(List<ProductSequenceModel> pProductsSequence)
        {
            bool result = await ProductSequences.SaveDisplaySequences(pProductsSequence);
            return result;
        }

        #endregion


        /// <summary>
        /// The posted document object does its own conversion, and the PDF bytes are returned as
        /// the body.
        /// </summary>
        [HttpPost("ConvertHTMLDocumentToPDF")]
        public async Task<byte[]> ConvertHTMLDocumentToPDF(SdhHTMLDoc pDocument)
        {
            var result = await pDocument.ConvertToPDF();
            return result;
        }

        #region TransactionsExported

        /// <summary>
        /// Returns the int list from SdhTransaction.TransactionsExported for the given transaction
        /// ids. Which ids appear in it is decided by that helper.
        /// </summary>
        [HttpPost("TransactionsExported")]
        public async Task<List<int>> TransactionsExported(List<int> pTranIDs)
        {
            var result = await SdhTransaction.TransactionsExported(pTranIDs);
            return result;
        }

        #endregion

        #region IsAllInvoiced

        /// <summary>
        /// The route is named IsAllInvoiced but calls SdhTransaction.IsAllOnInvoice, returning its
        /// int list.
        /// </summary>
        [HttpPost("IsAllInvoiced")]
        public async Task<List<int>> IsAllInvoiced(List<int> pTranIDs)
        {
            var result = await SdhTransaction.IsAllOnInvoice(pTranIDs);
            return result;
        }

        #endregion

        #region BDCPromotions

        /// <summary>
        /// ID is fixed at -1 and CaptionText is empty, so only Result and the out message carry the
        /// upload's outcome to the caller.
        /// </summary>
        [HttpPost("UploadBDCPromotions")]
        public ResponseStruct UploadBDCPromotions(List<BDCPromotionModel> pBDCPromotions)
        {
            bool uploaded = BookingsCom.UploadBDCPromotions(pBDCPromotions, out string outMsg);
            return new ResponseStruct
            {
                ID = -1,
                Result = uploaded,
                MessageText = outMsg,
                CaptionText = string.Empty
            };
        }

        #endregion

        #region Channel Room Type Info

        /// <summary>
        /// Built the same way as the promotions response: ID -1, empty caption, and the helper's
        /// flag and message.
        /// </summary>
        [HttpPost("UploadChannelRoomTypeInfo")]
        public ResponseStruct UploadChannelRoomTypeInfo(OnlineChannelPropertyModel pChannelProperty, int pInterfaceUserID)
        {
            bool uploaded = BookingsCom.UploadChannelRoomTypeInfo(pChannelProperty, pInterfaceUserID, out string outMsg);
            return new ResponseStruct
            {
                ID = -1,
                Result = uploaded,
                MessageText = outMsg,
                CaptionText = string.Empty
            };
        }

        /// <summary>
        /// Async, and unlike the two upload actions above it returns the helper's own
        /// ResponseStruct instead of building one.
        /// </summary>
        [HttpPost("UploadChannelRoomTypeFacilities")]
        public async Task<ResponseStruct> UploadChannelRoomTypeFacilities(List<BookingsCom.BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            ResponseStruct response = await BookingsCom.UploadChannelRoomTypeFacilities(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
            return response;
        }

        #endregion
    }
}
