// using Infrastructure.Common.Classes; (no such namespace: nothing of it is used)
using Infrastructure.Common.Enums;
// using Infrastructure.Common.Exceptions; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Extensions; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using TorteBex.POS_And_Stock;
using Microsoft.Extensions.Configuration;
using ChannelManagement.Classes;
using static ChannelManagement.GoogleHotels;
using CancelChannelRes = Infrastructure.Common.PMS2WEB.Structs.CancelChannelRes; // the channel reservation to cancel
using Microsoft.AspNetCore.Authorization;

namespace WEBAPI.Controllers
{
    // [Route("LordaliaServer/WEB")] (declared once, in WEBAPI/Controllers/PostController.cs)
    // [ApiController]
    // [Attributes.ReloadCache]
    public partial class PostController : Controller
    {
        // Bookings.com
        #region

        [HttpPost("SetWebChecked2")]
        public async Task<bool> SetWebChecked2(int pActiveUserID, List<int> pResIDs)
        {
            // Forwards the reservation IDs and the acting user to SdhReservation.SetWebChecked.
            // The argument order there is the reverse of this endpoint's, with the ID list first.
            // The bool result passes through unchanged.
            return await SdhReservation.SetWebChecked(pResIDs, pActiveUserID);
        }
        #endregion
        #region Invoices

        [HttpPost("LoadDepositTransactions")]
        public async Task<List<ResTrans>> LoadDepositTransactions(SdhDebtorModel pDebtor, int pAccountID)
        {
            // The call fills pDebtor in place rather than returning the transactions. The result
            // is read from the model afterwards, so this await must complete before the next line
            // runs.
            await SdhDebtor.LoadDepositTransactions(pDebtor);

            // When loading leaves DepositTrans null, the caller gets an empty list instead of
            // null, so the response body is always an array.
            return pDebtor.DepositTrans ?? new List<ResTrans>();
        }

        [HttpPost("VoidInvoice")]
        public bool VoidInvoice(int pInvID, string pReason, int pActiveUserID, bool pCancelPosTrans, SdhInvoiceModel pInvoice)
        {
            // pInvoice is passed by ref, so SdhInvoice.VoidInvoice may change or replace the local
            // model. Only the bool goes back to the client; the possibly changed invoice is not
            // returned.
            return SdhInvoice.VoidInvoice(ref pInvoice, pInvID, pReason, pActiveUserID, pCancelPosTrans);
        }

        [HttpPost("GetTransactionList")]
        public List<SdhTransactionModel> GetTransactionList(List<int> pTranIDs)
        {
            // Hands the whole ID list to SdhInvoice in one call and returns the resulting models
            // as they come back.
            return SdhInvoice.GetTransactionList(pTranIDs);
        }


        /// <summary>
        /// Transfer a transaction to a POS
        /// </summary>
        [HttpPost("TransferTransactionToPOS")]
        public async Task<bool> TransferTransactionToPOS(List<int> pTransactionIDs, int pPosTabID, int pActiveUserID)
        {
            // Moves every listed transaction onto POS tab pPosTabID on behalf of pActiveUserID.
            // The bool reports the outcome as SdhTransaction.TransferTransToPOS decides it.
            return await SdhTransaction.TransferTransToPOS(pTransactionIDs, pPosTabID, pActiveUserID);
        }

        [HttpPost("UpdateContactRemarks")]
        public async Task<bool> UpdateContactRemarks(SdlContactModel pContact, string pOldSpecReq)
        {
            // The earlier value pOldSpecReq is sent alongside the edited contact model. Both reach
            // SdhReservation.UpdateContactRemarks unchanged.
            return await SdhReservation.UpdateContactRemarks(pContact, pOldSpecReq);
        }


        [HttpPost("DoDebtorInvoiceAllocation")]
        public async Task<bool> DoDebtorInvoiceAllocation(int pTransactionID, decimal pTranAmount, int pResID, int pActiveUserID, List<Infrastructure.Common.Structs.Invoice> invoices)
        {
            // Allocates pTranAmount of transaction pTransactionID against the posted invoice list
            // for reservation pResID. The list is the fully qualified
            // Infrastructure.Common.Structs.Invoice type.
            return await SdhTransaction.DoDebtorInvoiceAllocation(pTransactionID, pTranAmount, pResID, pActiveUserID, invoices);
        }
        #endregion
        #region Transactions

        /// <summary>
        /// Saves changes to multiple transactions
        /// </summary>
        [HttpPost("SaveEditedTransactions")]
        public async Task<bool> SaveEditedTransactions(List<SdhTransactionModel> pTrans, int pResID, int pRateNameID, string pTerminalNo, bool pCommissionRecalc, int pQuoteID, int pQuoteOtherAccID, int pActiveUserID)
        {
            // Every argument is forwarded as posted, including pCommissionRecalc, pQuoteID and
            // pQuoteOtherAccID. SdhTransaction applies the whole batch and reports one bool for
            // all of it.
            return await SdhTransaction.SaveEditedTransactions(pTrans, pResID, pRateNameID, pTerminalNo, pCommissionRecalc, pQuoteID, pQuoteOtherAccID, pActiveUserID);
        }

        /// <summary>
        /// Generates a new levy transaction
        /// </summary>
        [HttpPost("GenerateLevyTransaction1")]
        public GenerateLevyTrans1Struct GenerateLevyTransaction1(decimal pNewAccomAmount, int pQty, int pResID, int pProductID, DateTime pEffectiveDate, List<RateLevyInfo> pLevies, string pTerminalID, int pCategoryID, bool pIsMainCategory)
        {
            // pNewAccomAmount is passed by ref, so GenerateLevyTran can change it while it builds
            // the levy transactions. A plain return value can carry only one of these outputs, so
            // both are gathered below.
            var mTrans = SdhTransactionGenerate.GenerateLevyTran(ref pNewAccomAmount, pQty, pResID, pProductID, pEffectiveDate, pLevies, pTerminalID, pCategoryID, pIsMainCategory);
            // Packs the generated transactions together with the amount as changed by the call.
            // The client gets the adjusted accommodation amount, not the one it sent.
            return new GenerateLevyTrans1Struct()
            {
                NewAccomAmount = pNewAccomAmount,
                Transactions = mTrans
            };
        }

        /// <summary>
        /// Saves a transaction model.
        /// </summary>
        [HttpPost("SaveTransactionInterface")]
        public async Task<SdhTransactionModel> SaveTransactionInterface(SdhTransactionModel pModel, int pAccID, int pResID, int pProdID, int pExpID, int pPayID, int pLevyID, bool pIsCashSale, int pUserID)
        {
            // The account, reservation, product, expense, payment and levy IDs, the cash-sale flag
            // and the user all go through to SdhTransaction.saveInterface, which returns the saved
            // model.
            return await SdhTransaction.saveInterface(pModel, pAccID, pResID, pProdID, pExpID, pPayID, pLevyID, pIsCashSale, pUserID);
        }

        /// <summary>
        /// Updates the details of a transaction
        /// </summary>
        [HttpPost("EditTransaction3")]
        public async Task<SdhTransactionModel> EditTransaction3(SdhTransactionModel pModel, string pReason, int pActiveUserID, bool pUpdateStock)
        {
            // pUpdateStock is passed straight through here. SaveReservationTransaction calls the
            // same EditTransaction with false in that position.
            return await SdhTransaction.EditTransaction(pModel, pReason, pActiveUserID, pUpdateStock);
        }

        [HttpPost("InsertTransactionToQuote")]
        public async Task<bool> InsertTransactionToQuote(SdhTransactionModel pTran, DateTime pDateCreated, int pAccountID, int pResID, int pActiveUserID)
        {
            // InsertQuote returns a transaction model, but only its Saved flag is returned. The
            // caller learns whether the insert worked, not what record was created.
            return (await BelraBex.SdhTransaction.InsertQuote(pTran, pDateCreated, pAccountID, pResID, pActiveUserID)).Saved;
        }

        [HttpPost("DeleteQuoteTransaction")]
        public async Task<bool> DeleteQuoteTransaction(IEnumerable<int> IDs)
        {
            // All IDs are passed to SdhQuote.DeleteTransaction in a single call, and its bool is
            // returned.
            return await SdhQuote.DeleteTransaction(IDs);
        }

        [HttpPost("SetCommissionValues")]
        public async Task<decimal> SetCommissionValues(int pQuoteID, SdhReservationModel pRes)
        {
            // Works the commission for quote pQuoteID from the posted reservation and returns the
            // decimal that SdhCommission computes.
            return await SdhCommission.SetCommissionValues(pQuoteID, pRes);
        }

        [HttpPost("GetQuoteCommissionTaxAmount")]
        public decimal GetQuoteCommissionTaxAmount(decimal pAmount, SdhReservationModel pRes)
        {
            // Synchronous. The tax part of pAmount is derived from the reservation model by
            // SdhCommission.
            return SdhCommission.GetQuoteCommissionTaxAmount(pAmount, pRes);
        }
        #endregion

        [HttpPost("SaveCancelledReservation")]
        public async Task<ResponseStruct> SaveCancelledReservation(SdhReservationModel pRes, int pActiveUserID)
        {
            // The ResponseStruct from SdhReservation is returned as is, so its message and ID
            // reach the client untouched.
            return await SdhReservation.SaveCancelledReservation(pRes, pActiveUserID);
        }


        #region Quotes

        [HttpPost("LoadQuotesList")]
        public async Task<List<SdhQuotesList>> LoadQuotesList(int pActiveUserID, QuoteSearchFields pSearchFields)
        {
            // The search fields and the acting user go to SdhQuote.LoadQuotesList, which builds
            // the list.
            return await SdhQuote.LoadQuotesList(pActiveUserID, pSearchFields);
        }

        [HttpPost("GetConfFunctions")]
        public async Task<List<QuoteConfFunction>> GetConfFunctions(List<int> pProductIDs, DateTime pStartDateTime, DateTime pEndDateTime)
        {
            // Looks up conference functions for the given products between the two date-times.
            return await SdhQuote.GetConfFunctions(pProductIDs, pStartDateTime, pEndDateTime);
        }

        [HttpPost("RemoveConferenceBillAccount")]
        public async Task<bool> RemoveConferenceBillAccount(BillAccount pBillingAcc, int pConfResID)
        {
            // Note the argument order: this endpoint takes the account first, but
            // RemoveConfBillAccount receives the account first and the conference reservation
            // second. AddConfBillAccount below takes them the other way round.
            return await SdhReservation.RemoveConfBillAccount(pBillingAcc, pConfResID);
        }

        [HttpPost("AddConferenceBillAccount")]
        public async Task<bool> AddConferenceBillAccount(BillAccount pBillingAcc, int pConfResID)
        {
            // AddConfBillAccount takes the conference reservation ID first and the billing account
            // second, the reverse of RemoveConfBillAccount.
            return await SdhReservation.AddConfBillAccount(pConfResID, pBillingAcc);
        }

        [HttpPost("SearchConferenceReservations")]
        public async Task<List<ConferenceSearchResult>> SearchConferenceReservations(ConferenceSearchFields pSearchFilters)
        {
            // The filter object is passed through, and the matching conference results are
            // returned.
            return await SdhConferenceReservation.SearchConferenceReservations(pSearchFilters);
        }

        [HttpPost("SaveConferenceReservationSetup")]
        public async Task<bool> SaveConferenceReservationSetup(List<SdhSxConferenceSetupModel> pConfResSetup, int pActiveUserID)
        {
            // Deletes every stored setup for the first item's ConfResID, ProductID and
            // ReservationID before saving, so the posted list replaces what was stored. All items
            // are treated as sharing those IDs. An empty list makes pConfResSetup[0] throw before
            // anything is deleted.
            await SdhSxConferenceSetup.DeleteAllonProduct(pConfResSetup[0].ConfResID, pConfResSetup[0].ProductID, pConfResSetup[0].ReservationID);

            //save the setups
            foreach (var item in pConfResSetup)
            {
                // Setups are saved one at a time, in list order.
                var mResult = await SdhSxConferenceSetup.Save(item);
                if (!mResult.Saved)
                {
                    // Stops at the first save that is not Saved. Setups saved before it remain,
                    // the earlier deletion stays in effect, and no activity is logged.
                    return false;
                }
            }

            // One log entry per call, against the first item's ConfResID. It is written only when
            // every save succeeded.
            await SdlActivityLog.AddActivity("User added setup(s) to a conference venue booking", ActivityCategory.ConferenceReservations, pConfResSetup[0].ConfResID, pActiveUserID);
            return true;
        }

        [HttpPost("SaveConfAccomReservations")]
        public async Task<List<ConferenceVenuesStruct>> SaveConfAccomReservations(List<StructuredReservationModel> pReservations, int pActiveUserID, string pActiveTerminalID)
        {
            // The terminal ID travels with the reservations and user. The venue structs that come
            // back are returned to the client.
            return await SdhConferenceReservation.SaveConfAccomReservations(pReservations, pActiveUserID, pActiveTerminalID);
        }

        [HttpPost("SaveCancelledConference")]
        public async Task<bool> SaveCancelledConference(SdhReservationModel pRes, int pActiveUserID)
        {
            // Cancels the conference reservation in pRes as pActiveUserID and returns
            // SdhConferenceReservation's bool.
            return await SdhConferenceReservation.SaveCancelledConference(pRes, pActiveUserID);
        }

        [HttpPost("CancelConfAndTrans")]
        public async Task<ResponseStruct> CancelConfAndTrans(ProcessCancellationStruct pData)
        {
            // Unpacks the posted struct into its Res, CancelReason and ActiveUserID fields, the
            // same fields CancelResAndTrans uses for ordinary reservations.
            return await SdhConferenceReservation.CancelConfAndTrans(pData.Res, pData.CancelReason, pData.ActiveUserID);
        }


        [HttpPost("SaveConferenceReservations")]
        public async Task<ConferenceVenueResponse> SaveConferenceReservations(ConferenceVenuePayload pConfVenueData, int pActiveUserID, bool pIsVenue)
        {
            // pIsVenue is forwarded unchanged and tells SdhConferenceReservation whether the
            // payload is treated as a venue booking.
            return await SdhConferenceReservation.SaveConferenceReservations(pConfVenueData, pActiveUserID, pIsVenue);
        }

        [HttpPost("CopyConference")]
        public async Task<ResponseStruct> CopyConference(ConferenceVenuePayload pConfVenueData, int pActiveUserID, string pActiveTerminalNo)
        {
            // Copies from the posted payload, stamped with the active user and terminal. The fully
            // qualified BelraBex call refers to the same class used unqualified elsewhere here.
            return await BelraBex.SdhConferenceReservation.CopyConference(pConfVenueData, pActiveUserID, pActiveTerminalNo);
        }

        [HttpGet("DeleteConferenceReservation")]
        public async Task<ResponseStruct> DeleteConferenceReservation(int pResID, int pConfResID, bool pIsVenue, int pActiveUserID)
        {
            // Unlike the other endpoints in this region this is a GET, so all four values arrive
            // as query-string parameters.
            return await SdhConferenceReservation.DeleteConferenceReservation(pResID, pConfResID, pIsVenue, pActiveUserID);
        }

        #endregion

        #region WhatsApp

        [HttpPost("SendPreCheckInWhatsApp")]
        public async Task<bool> SendPreCheckInWhatsApp(WhatsAppPreCheckInVariables pVariables, int pActiveUserID)
        {
            // Sends the pre-check-in WhatsApp using the posted template variables and returns
            // whether GuestOnlineAccount reports success.
            return await GuestOnlineAccount.SendPreCheckInWhatsApp(pVariables, pActiveUserID);
        }
        #endregion
        #region Lordalia Channel

        [HttpPost("CancelChannelRes")]
        public ResponseStruct CancelChannelRes(CancelChannelRes pRes)
        {
            string mBnrErrorDescription;
            // The cancellation goes through ChannelManagement.Channels.BookingsCom. Only the bool
            // result is carried into the response; the error description output goes no further.
            var mResult = ChannelManagement.Channels.BookingsCom.CancelChannelReservation(pRes, out mBnrErrorDescription);
            // ID is fixed at -1 and MessageText is empty, so Result is the only field that
            // reflects the channel's answer.
            return new ResponseStruct()
            {
                MessageText = "",
                ID = -1,
                Result = mResult
            };
        }
        #endregion

        #region Reservations

        [HttpPost("InvoiceRefundedZeroBalancedBooking")]
        public async Task<int> InvoiceRefundedZeroBalancedBooking(SdhReservationModel pRes, int pActiveUserID, int pAccID = -1)
        {
            // pAccID defaults to -1 when the client leaves it out. The fourth argument is always
            // false on this route.
            return await SdhTransaction.InvoiceRefundedZeroBalancedBooking(pRes, pActiveUserID, pAccID, false);
        }

        [HttpPost("SaveWizardReservation")]
        public async Task<ResponseStruct> SaveWizardReservation(NewReservationWizardDetails pNewResDetails, int pMasterProductID, string pActiveTerminalID)
        {
            // This endpoint creates the reservation through SdhReservation.CreateNewReservation.
            // Its transactions are saved by a separate call to SaveWizardReservationTrans with the
            // resulting reservation ID.
            return await SdhReservation.CreateNewReservation(pNewResDetails, pMasterProductID, pActiveTerminalID);
        }

        [HttpPost("SaveWizardReservationTrans")]
        public async Task<bool> SaveWizardReservationTrans(int pResID, string pActiveTerminalID, NewReservationWizardDetails pResDetails)
        {
            // Uses the same wizard details as SaveWizardReservation, attached to the existing
            // reservation pResID.
            return await SdhReservation.SaveWizardReservationTrans(pResID, pActiveTerminalID, pResDetails);
        }

        [HttpPost("AddGroupMember")]
        public async Task<bool> AddGroupMember(NewReservationWizardDetails pNewResDetails, string pActiveTerminalID)
        {
            // Adds a member to a group booking from the same wizard details model used for single
            // reservations.
            return await SdhGroupReservation.AddGroupMember(pNewResDetails, pActiveTerminalID);
        }

        #endregion

        #region Invoicing

        [HttpPost("InvoiceRefundedPayments")]
        public async Task<int> InvoiceRefundedPayments(List<int> pTransIDs, int pActiveUserID, int pAccID, int pContactID, int pResID)
        {
            // Invoices the listed refunded payments for the given account, contact and
            // reservation. The int from SdhTransaction is returned unchanged.
            return await SdhTransaction.InvoiceRefundedPayments(pTransIDs, pActiveUserID, pAccID, pContactID, pResID);
        }

        #endregion

        [HttpPost("SaveReservationTransaction")]
        public async Task<int> SaveReservationTransaction(SdhTransactionModel pTran, int pActiveUserID, int pNoteUserID)
        {
            // No branch below reassigns mPosTabTicket. The method returns 0 when an insert reports
            // an Error and -1 otherwise, including when Action matches no case.
            var mPosTabTicket = -1;

            // Action picks add, edit or delete. Any other value skips the switch and the method
            // returns -1 without saving anything.
            switch (pTran.Action)
            {
                case eTransactionAction.Add:
                    {
                        // The POS payment table is built for the terminal given by
                        // GetPOSTerminalID(). Of the Add paths, only the manual-payment branch
                        // reads it.
                        var mTable = new LiveData.POS.POSPaymentTable(GetPOSTerminalID());
                        SdhTransactionModel mResult;
                        // A positive QuoteID sends the transaction to the quote. It is stamped
                        // with today's date and user -1 rather than pActiveUserID.
                        if (pTran.QuoteID > 0)
                        {
                            mResult = await SdhTransaction.InsertQuote(pTran, DateTime.Today, pTran.AccountID, pTran.ReservationID, -1);
                            if (mResult.Error != null)
                            {
                                // Returning 0 here also skips the note, so a failed insert never
                                // gets a "Generated" note.
                                return 0;
                            }
                        }
                        else
                        {
                            // Only transactions with a PaymentID above zero have their original
                            // values set from the POS table before the manual insert.
                            if (pTran.PaymentID > 0)
                            {
                                // Reduce NewOriginalPayments by the amount of payments already done in POS so that the total amount will still be positive
                                SdhTransaction.SetManualPaymentOriginalValues(pTran, mTable);
                            }

                            // The manual insert uses the transaction's own AccountID and
                            // ReservationID, with pActiveUserID as the user.
                            mResult = await SdhTransaction.InsertManual(pTran, pTran.AccountID, pTran.ReservationID, pActiveUserID);
                            if (mResult.Error != null)
                            {
                                return 0;
                            }
                        }
                        // The note receives mResult.RowsAffected where the Edit and Delete
                        // branches pass pTran.ID. pNoteUserID is used for the note, separate from
                        // pActiveUserID.
                        if (pTran.NoteSave)
                            await SdhProductNote.CreateTranNote(mResult.RowsAffected, "Generated", pNoteUserID, pTran.Remarks);
                        break;
                    }
                case eTransactionAction.Edit:
                    {
                        // Edit always records the fixed reason text and passes false where
                        // EditTransaction3 passes pUpdateStock.
                        await SdhTransaction.EditTransaction(pTran, "Transaction edited via admin application", pActiveUserID, false);
                        // When requested, the commission recalculation is queued after the edit
                        // rather than computed inline.
                        if (pTran.RecalculateCommission)
                            await SdhCommission.AddToQueue(pTran);
                        if (pTran.NoteSave)
                            await SdhProductNote.CreateTranNote(pTran.ID, "Edited", pNoteUserID, pTran.Remarks);
                        break;
                    }
                case eTransactionAction.Delete:
                    {
                        // Transactions with a LevyID above zero are removed through DeletePayment.
                        // All others are voided with a reason naming the acting user's ID, and
                        // true as the last argument.
                        if (pTran.LevyID > 0)
                        {
                            var mLevies = new LiveData.POS.POSPaymentLevyTable(GetPOSTerminalID());
                            await SdhTransaction.DeletePayment(pTran);
                        }
                        else
                            await SdhTransaction.VoidTransaction(pTran, pActiveUserID, $"Transaction voided via admin application (changed by user {pActiveUserID})", true);
                        // Both delete paths are followed by a "Voided" note when NoteSave is set.
                        if (pTran.NoteSave)
                            await SdhProductNote.CreateTranNote(pTran.ID, "Voided", pNoteUserID, pTran.Remarks);

                        break;
                    }
            }

            return mPosTabTicket;
        }


        [HttpPost("ProcessCancellation")]
        public async Task<bool> ProcessCancellation(ProcessCancellationStruct pData)
        {
            // The whole cancellation struct goes to SdhTransaction.ProcessCancellation, and its
            // bool is returned.
            return await SdhTransaction.ProcessCancellation(pData);
        }

        [HttpPost("CancelResAndTrans")]
        public async Task<ResponseStruct> CancelResAndTrans(ProcessCancellationStruct pData)
        {
            // Cancels the reservation and its transactions, using the reason and user carried in
            // the struct.
            return await SdhReservation.CancelResAndTrans(pData.Res, pData.CancelReason, pData.ActiveUserID);
        }

        [HttpPost("CancelOnlineResAndTrans")]
        public async Task<ResponseStruct> CancelOnlineResAndTrans(ProcessCancellationStruct pData, bool pCommissionDeducted)
        {
            // Same unpacking as CancelResAndTrans. pCommissionDeducted comes in as a separate
            // parameter and is passed between the reason and the user.
            return await SdhReservation.CancelOnlineResAndTrans(pData.Res, pData.CancelReason, pCommissionDeducted, pData.ActiveUserID);
        }

        #region Online Portal

        [HttpPost("OnlinePortalSearchAgents")]
        public async Task<List<AgentAccount>> OnlinePortalSearchAgents(OnlinePortalSearch pSearch)
        {
            // Passes the search object to the online portal and returns the matching agent
            // accounts.
            return await ChannelManagement.OnlinePortal.OnlinePortal.SearchAgents(pSearch);
        }

        [HttpPost("OnlinePortalUploadAgentMapping")]
        public async Task<AgentMappingUploadResponseModel> OnlinePortalUploadAgentMapping(MappedAgentUploadModel pMappedAgent)
        {
            // Uploads one agent mapping and returns the portal's response model unchanged.
            return await ChannelManagement.OnlinePortal.OnlinePortal.UploadAgentMapping(pMappedAgent);
        }

        [HttpPost("OnlinePortalSendAgentAuthEmail")]
        public async Task<bool> OnlinePortalSendAgentAuthEmail(OnlinePortalAgentAuthStruct pAuthStruct)
        {
            // The auth struct is forwarded as posted; the bool is the portal's answer.
            return await ChannelManagement.OnlinePortal.OnlinePortal.SendAgentAuthEmail(pAuthStruct);
        }

        [HttpPost("OnlinePortalRemoveAgentMappings")]
        public async Task<bool> OnlinePortalRemoveAgentMappings(List<int> pMappedAgents)
        {
            // The venue ID comes from the cached active venue, not from the request. Only the
            // mapped agent IDs are supplied by the client.
            return await ChannelManagement.OnlinePortal.OnlinePortal.RemoveAgentMappings(SdlCache.ActiveVenue.VenueID, pMappedAgents);
        }

        [HttpPost("GetActivitarTransactions")]
        public async Task<List<SdhTransactionModel>> GetActivitarTransactions(int pReservationID, bool pIsGroup, bool pIgnoreCancelled)
        {
            var mTrans = await SdhTransaction.GetResGroupTrans(pReservationID, pIsGroup, pIgnoreCancelled);
            // Keeps only transactions whose ActivitarBookingToken is not null or empty. A null
            // result from GetResGroupTrans becomes an empty list instead of null.
            return mTrans?.Where(T => !string.IsNullOrEmpty(T.ActivitarBookingToken)).ToList() ?? new List<SdhTransactionModel>();
        }

        #endregion

        [HttpPost("SaveTelOrPosIntTransaction")]
        public bool SaveTelOrPosIntTransaction(SaveIntTransactionData pData)
        {
            return false;
        }

        [HttpPost("SaveActivitarBookedActivity")]
        public async Task<ActivitarBookingInfoModel> SaveActivitarBookedActivity([FromBody] ActivitarBookingInfoModel pData, int pActiveUserID)
        {
            // [FromBody] binds the booking model from the request body, while pActiveUserID comes
            // from the query string. The model returned by ProcessAndSaveNewBooking is sent back.
            return await SdActivitarBookings.ProcessAndSaveNewBooking(pData, pActiveUserID);
        }
        #region Stock

        [HttpPost("ClearProductStock")]
        public async Task<bool> ClearProductStock(int pProductID, int pActiveUserID)
        {
            // Clears the stock of product pProductID as pActiveUserID and returns SdhProduct's
            // bool.
            return await SdhProduct.ClearProductStock(pProductID, pActiveUserID);
        }


        [HttpPost("GetUnProcessedSalesReportExcel")]
        public byte[] GetUnProcessedSalesReportExcel(UnProcessedSales.CloseDetails pDetails)
        {
            // The same UnProcessedSales class serves both report endpoints. The second constructor
            // argument is true here, and the report is returned as raw bytes through GetBytes.
            var mReport = new UnProcessedSales(pDetails, true);
            return mReport.GetBytes();
        }

        [HttpPost("GetUnProcessedSalesReport")]
        public ReportModel GetUnProcessedSalesReport(UnProcessedSales.CloseDetails pDetails)
        {
            // Built with false, and returned as a viewer model instead of bytes.
            var mReport = new UnProcessedSales(pDetails, false);
            return mReport.GetViewer();
        }

        [HttpPost("GetStockClosedReport")]
        public ReportModel GetStockClosedReport(int pStockCloseID)
        {
            // Fully qualified to select the TorteBex report class rather than BelraBex.StockClose,
            // which CloseStock uses to perform the close.
            var mReport = new TorteBex.POS_And_Stock.StockClose(pStockCloseID);
            return mReport.GetViewer();
        }

        [HttpPost("CloseStock")]
        public async Task<bool> CloseStock(int pActiveUserID)
        {
            // Runs the stock close as pActiveUserID. The closed report is read separately through
            // GetStockClosedReport by its ID.
            return await BelraBex.StockClose.CloseStock(pActiveUserID);
        }
        #endregion

        [HttpPost("UserAcceptedTerms")]
        public async Task<bool> UserAcceptedTerms(int pUserID)
        {
            // The user is looked up in the in-memory SdlCache.Users list. An ID missing from the
            // cache returns false without saving anything.
            var mUser = SdlCache.Users.FirstOrDefault(U => U.UserID == pUserID);
            if (mUser != null)
            {
                // The flag is set on the cached object itself. SdlUser.Save's returned model then
                // replaces the local reference, and its Saved flag is the result.
                mUser.TCsAccepted = true;
                mUser = await SdlUser.Save(mUser);
                return mUser.Saved;
            }
            return false;

        }

        [HttpPost("UploadLordaliaChannelGoogleHotelSettings")]
        public async Task<ResponseStruct> UploadLordaliaChannelGoogleHotelSettings(LordaliaGoogleHotelSettings pData, int pActiveUserID)
        {
            // Uploads the posted Google Hotels settings as pActiveUserID and returns the
            // ChannelManagement response unchanged.
            return await ChannelManagement.GoogleHotels.UploadLordaliaGoogleHotelSettings(pData, pActiveUserID);
        }

        #region Rates

        [HttpPost("GetRateValsFromParent")]
        public async Task<SdhMonthRatesModel.kRateVals> GetRateValsFromParent(int pChildRateNameID, SdhMonthRatesModel.kRateVals pRateVals)
        {
            // Derives the child rate's values from its parent starting from the posted values, and
            // returns the resulting kRateVals.
            return await BelraBex.SdhMonthRates.GetRateValsFromParent(pChildRateNameID, pRateVals);
        }

        [HttpPost("GetRateNameIDs")]
        public async Task<List<int>> GetRateNameIDs(RateNameIDsData pData)
        {
            // When AccommOnly is false, the overload without dates is used. Only
            // accommodation-only lookups pass StartDate and EndDate.
            if (!pData.AccommOnly)
                return await SdhRateName.GetRateNameIDs(pData.ProductID, pData.AccountID, pData.Rate, pData.AccommOnly, pData.ForConference, pData.CurrentApp);

            return await SdhRateName.GetRateNameIDs(pData.ProductID, pData.AccountID, pData.Rate, pData.AccommOnly, pData.ForConference, pData.CurrentApp, pData.StartDate, pData.EndDate);
        }


        [HttpPost("InsertAccountRates")]
        public SdhAccountRatesModel InsertAccountRates(InsertAccountRatesStruct pData)
        {
            // Synchronous. Inserts the rate info into the posted account rates and returns the
            // model that SdhAccountRates produces.
            return BelraBex.SdhAccountRates.InsertRate(pData.AccountRates, pData.RatesInfo);
        }

        [HttpPost("RemoveAccountRate")]
        public SdhAccountRatesModel RemoveAccountRate(SdhAccountRatesModel pAccountRates, int pRateNameID)
        {
            // Removes rate pRateNameID from the posted model and returns the resulting model.
            return BelraBex.SdhAccountRates.RemoveRate(pAccountRates, pRateNameID);
        }


        [HttpPost("UpdateProductMonthRate")]
        public async Task UpdateProductMonthRate(int pProductID, int pProductTypeID, int pRateNameID, int pMonths, decimal pPrice)
        {
            // A new, empty SdhMonthRatesModel is handed to AddNewProductRates. The endpoint
            // returns no data, only completion of the task.
            var mRates = new SdhMonthRatesModel();
            mRates = await SdhMonthRates.AddNewProductRates(mRates, pProductID, pProductTypeID, pRateNameID, pMonths, pPrice);
        }
        #endregion

    }
}
