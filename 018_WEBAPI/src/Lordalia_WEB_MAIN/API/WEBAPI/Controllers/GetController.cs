/*
 * Exposes back-office operations as HTTP GET endpoints, covering debtors, transactions, invoices,
 * reservations, quotes, POS tabs, taxes and payment devices. Most actions await a single static
 * helper call and return its result unchanged, so the helper decides the response content. Some
 * actions answer straight from SdlCache without a database call, such as users, the active venue
 * and the tax lists. A few forward to other services through CommunicationWrapper, building the
 * query string by concatenation. The try/catch actions log failures against the active venue's ID
 * and _mURL, then answer false instead of letting the exception escape.
 */
using ChannelManagement;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using Logging;
using Microsoft.AspNetCore.Mvc;
using PaymentDevices;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using WEBAPI.Attributes;
using Wrapper;
using ResponseStruct = Infrastructure.Common.Structs.ResponseStruct; // ResponseStruct here is the action answer (ID, Result, MessageText), not the PMS2WEB reservation response

namespace WEBAPI.Controllers
{

    public partial class GetController : Controller
    {

        [HttpGet("GetWebResDebtorsByResStatus")]
        public async Task<List<DebtorReservationsByStatus>> GetWebResDebtorsByResStatus(bool pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            // The leading false is fixed here, so callers of this route can never set that first
            // helper argument; the remaining query values are passed in their original order.
            var ret = await SdhDebtor.GetWebResDebtorsByResStatus(false, pVerifyZeroValueAccom, pReservationStatusID, pAccountID, pStartDate, pEndDate);
            return ret;
        }
        [HttpGet("SetBPayRefundIDOnTrans")]
        public async Task<bool> SetBPayRefundIDOnTrans(int pBPayTranID, int pTranID)
        {
            // A true answer only means the helper finished without throwing; the helper itself
            // returns no value to pass on.
            try
            {
                await SdhTransaction.SetBPayRefundIDOnTrans(pBPayTranID, pTranID);
                return true;
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so the client sees false rather than
                // an error status. The venue ID comes from the cached active venue, not from the
                // request.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, _mURL, ex, false, LordaliaLogCategory.Error);
                return false;
            }
        }
        [HttpGet("SetMustRefundOnTrans")]
        public async Task<bool> SetMustRefundOnTrans(int pTranID, bool pMustRefund, decimal pRefundAmount, decimal pCancellationFee, int pRefundMethod)
        {
            try
            {
                // The amounts and refund method go to the helper exactly as bound from the query
                // string; no range or sign check happens here.
                await SdhTransaction.SetMustRefundOnTrans(pTranID, pMustRefund, pRefundAmount, pCancellationFee, pRefundMethod);
                return true;
            }
            catch (Exception ex)
            {
                // Failures are reported the same way as in SetBPayRefundIDOnTrans: logged, then
                // answered with false.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, _mURL, ex, false, LordaliaLogCategory.Error);
                return false;
            }
        }
        [HttpGet("AutoCancelReservation")]
        public async Task<bool> AutoCancelReservation()
        {
            // There is no try/catch, so an exception from the auto-cancel run propagates to the
            // framework. The constant true is only reached when the run completes.
            await AutoCancelReservations.DoAutoCancelReservations();
            return true;
        }
        [HttpGet("GetVenueChannelsSaveComms")]
        public async Task<List<SaveCommsStruct>> GetVenueChannelsSaveComms(int pVenueID)
        {
            // pVenueID is supplied by the caller here, unlike the actions that read the active
            // venue from SdlCache.
            var ret = await VenueChannels.GetVenueChannelsSaveComms(pVenueID);
            return ret;
        }
        [HttpGet("CancelAutoCancelDate")]
        public async Task<bool> CancelAutoCancelDate(int pResID, bool pIsAutoCancel)
        {
            var ret = await SdhReservation.CancelAutoCancelDate(pResID, pIsAutoCancel);
            return ret;
        }
        [HttpGet("GetLordaliaPassword")]
        public async Task<string> GetLordaliaPassword()
        {
            // The venue is always the cached active venue; the request carries no venue parameter.
            var ret = await BelraBex.Utils.GetLordaliaPassword(SdlCache.ActiveVenue.VenueID);
            return ret;
        }
        [HttpGet("SaveVenueCode")]
        public async Task<bool> SaveVenueCode(int pClientID, string pCode, bool pIsHourly)
        {
            // The incoming GET is relayed as a POST with a null body, and all values travel in the
            // query string. Concatenation renders the bool as "True" or "False", so pClientID 5,
            // pCode "AB" and pIsHourly true give
            // "/Client/SaveVenueCode?pClientID=5&pCode=AB&pIsHourly=True".
            string _strURL = "/Client/SaveVenueCode?pClientID=" + pClientID + "&pCode=" + pCode + "&pIsHourly=" + pIsHourly;
            var ret = await new CommunicationWrapper(APIs.WEBAPI).PostAsync<bool>(_strURL, null);

            return ret;

        }
        [HttpGet("GetUser")]
        public SdlUserModel GetUser(int pUserID)
        {
            // Searches only the cached user list. An unknown ID yields null, and if IDs repeated,
            // the first cached match would win.
            return SdlCache.Users.FirstOrDefault(U => U.UserID == pUserID);

        }
        [HttpGet("LoadAutoCancelReservationsData")]
        public async Task<AutoCancelReservationsModel> LoadAutoCancelReservationsData()
        {
            // Loads the same data whose processing the AutoCancelReservation route triggers,
            // letting a client inspect it without running the cancellation.
            var ret = await AutoCancelReservations.Load();

            return ret;

        }
        [HttpGet("GetVenue")]
        public SdlVenueInfoModel GetVenue()
        {
            // Returns the cached active venue object directly, with no database call.
            return SdlCache.ActiveVenue;

        }
        [HttpGet("PaymentTransExist")]
        public async Task<bool> PaymentTransExist(int pReservationID, bool pIncludeRefunds, bool pIsGroup)
        {
            // pIncludeRefunds and pIsGroup are passed through unchanged, so their effect on the
            // check is decided by the helper.
            var ret = await SdhTransaction.PaymentTransExist(pReservationID, pIncludeRefunds, pIsGroup);
            return ret;
        }
        [HttpGet("GroupBookingsHasPayment")]
        public async Task<bool> GroupBookingsHasPayment(int pGroupReservationFolio)
        {
            // The argument is a group reservation folio, not a reservation ID, matching
            // GetGroupResPax below.
            var ret = await SdhTransaction.GroupBookingsHasPayment(pGroupReservationFolio);

            return ret;
        }
        [HttpGet("GetResOnInvoice")]
        public async Task<bool> GetResOnInvoice(int pReservationID)
        {
            var ret = await SdhInvoice.GetResOnInvoice(pReservationID);

            return ret;
        }
        [HttpGet("GetGroupResPax")]
        public async Task<int> GetGroupResPax(int pGroupReservationFolio)
        {
            var ret = await SdhReservation.GetGroupResPax(pGroupReservationFolio);

            return ret;
        }
        [HttpGet("ConvertToWaitlist")]
        public async Task<bool> ConvertToWaitlist(int pReservationID, bool pEntireGroup, int pActiveUserID)
        {
            // pActiveUserID is passed through to the helper together with the reservation and the
            // pEntireGroup flag.
            var ret = await SdhReservation.ConvertToWaitlist(pReservationID, pEntireGroup, pActiveUserID);

            return ret;
        }
        [HttpGet("UploadBookingComReports")]
        public async Task<bool> UploadBookingComReports(DateTime pNewDateDepart, decimal pNewTotal, string pWebResNum, int pResID, int pVenueID, int pReportType)
        {
            // The DateTime and decimal are turned into text by plain concatenation, so their
            // format follows the server's current culture. The receiving service must parse that
            // same format.
            var ret = await new CommunicationWrapper(APIs.BookingCom).GetAsync<bool>("/BookingCom/UploadBookingComReports?pNewDateDepart=" + pNewDateDepart + "&pNewTotal=" + pNewTotal + "&pWebResNum=" + pWebResNum + "&pResID=" + pResID + "&pVenueID=" + pVenueID + "&pReportType=" + pReportType + "");

            return ret;
        }
        [HttpGet("SetCCReported")]
        public async Task<bool> SetCCReported(string pWebresNumber, int pVenueID)
        {
            // Pairs with CheckCCReported. Setting takes both the web reservation number and a
            // venue, while checking takes only the number.
            var ret = await SdhReservation.SetCCReported(pWebresNumber, pVenueID);

            return ret;
        }
        [HttpGet("CheckCCReported")]
        public async Task<bool> CheckCCReported(string pWebresNumber)
        {
            var ret = await SdhReservation.CheckCCReported(pWebresNumber);

            return ret;
        }
        [HttpGet("LoadGuestDebtorDetailsWebForReservation")]
        public async Task<ReservationAllocateDetails> LoadGuestDebtorDetailsWebForReservation(int pResID, int pContactID, int pAccountID)
        {
            var ret = await SdhDebtor.LoadGuestDebtorDetailsWebForReservation(pResID, pContactID, pAccountID);

            return ret;
        }
        [HttpGet("GetInvoiceAmountStruct")]
        public InvoiceAmount GetInvoiceAmountStruct(int pInvID, bool pIsCreditNote)
        {
            // Runs synchronously, unlike most neighbouring actions. pIsCreditNote is passed
            // through to the helper with the invoice ID.
            var ret = SdhInvoice.GetInvoiceAmountStruct(pInvID, pIsCreditNote);

            return ret;
        }
        [HttpGet("getAllocations")]
        public async Task<List<AllocDetail>> getAllocations(int pinvoiceID)
        {
            var ret = await SdhInvoice.getAllocations(pinvoiceID);

            return ret;
        }
        [HttpGet("GetTransAllocatedToInvoice")]
        public async Task<bool> GetTransAllocatedToInvoice(int pTransactionID)
        {
            var ret = await SdhTransaction.GetTransAllocatedToInvoice(pTransactionID);

            return ret;
        }
        [HttpGet("LoadTransaction1")]
        public async Task<SdhTransactionModel> LoadTransaction1(int pTransactionID)
        {
            // The route name carries a "1" suffix, but it simply loads one transaction model by
            // ID.
            var ret = await SdhTransaction.Load(pTransactionID);

            return ret;
        }
        [HttpGet("GetDevicePaymentInfo")]
        public async Task<DevicePaymentInfo> GetDevicePaymentInfo(string pCreditCardRef)
        {
            var ret = await PaymentDevices.Entry.GetDevicePaymentInfo(pCreditCardRef);

            return ret;
        }
        [HttpGet("GetDevicePaymentInfoFromTransID")]
        public async Task<DevicePaymentInfo> GetDevicePaymentInfoFromTransID(int pTransactionID)
        {
            // Two steps: read the card reference stored on the transaction, then look it up. Given
            // the same reference, the result matches the GetDevicePaymentInfo route.
            string pCreditCardRef = await SdhTransaction.GetCreditCardReference(pTransactionID);
            var ret = await PaymentDevices.Entry.GetDevicePaymentInfo(pCreditCardRef);

            return ret;
        }
        [HttpGet("GetCreditNoteReservations")]
        public async Task<List<CreditNoteReservations>> GetCreditNoteReservations(int pAccountID)
        {
            var ret = await SdhReservation.GetCreditNoteReservations(pAccountID);

            return ret;
        }
        [HttpGet("GetPosTablesWeb")]
        public async Task<List<SdhPosTabModel>> GetPosTablesWeb(bool pShowClosedTables)
        {
            // The route is named for the web client, but it loads the POS tables, forwarding the
            // closed-tables flag.
            var ret = await SdhPosTab.LoadPosTables(pShowClosedTables);

            return ret;
        }
        [HttpGet("LockForPaymentProcess")]
        public async Task<bool> LockForPaymentProcess(int pPOSTabID)
        {
            // The helper's result is returned unchanged; this action adds no handling of its own.
            var ret = await SdhPosTab.LockForPaymentProcess(pPOSTabID);

            return ret;
        }
        [HttpGet("ReverseCommission")]
        public async Task<bool> ReverseCommission(int pTranID, int pActiveUserID)
        {
            try
            {
                // Follows the same log-and-return-false pattern as the other try/catch actions.
                // Commission reversal failures never surface as HTTP errors.
                await SdhTransaction.ReverseComm(pTranID, pActiveUserID);
                return true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, _mURL, ex, false, LordaliaLogCategory.Error);
                return false;
            }
        }
        [HttpGet("CheckCommission")]
        public async Task<int> CheckCommission(int pResID)
        {
            // Returns the helper's integer unchanged; this action does not interpret it.
            var ret = await SdhTransaction.CheckCommission(pResID);

            return ret;
        }
        [HttpGet("GetInvoiceExportedCount")]
        public async Task<bool> GetInvoiceExportedCount(int pInvID)
        {
            // Despite the "Count" name, the helper's result is a bool and is returned as is.
            var ret = await SdhInvoice.GetInvoiceExportedCount(pInvID);

            return ret;
        }
        [HttpGet("LoadAllTaxes")]
        public List<TaxInfo> LoadAllTaxes()
        {
            // Both tax routes return the same SdlCache.Taxes list without any filtering.
            var ret = SdlCache.Taxes;

            return ret;
        }
        [HttpGet("LoadAllPOSTaxes")]
        public List<TaxInfo> LoadAllPOSTaxes()
        {
            // This POS route applies no POS-specific selection; its answer is identical to
            // LoadAllTaxes.
            var ret = SdlCache.Taxes;

            return ret;
        }
        [HttpGet("GetPrevWriteOffAmountStruct")]
        public async Task<List<WriteOff>> GetPrevWriteOffAmountStruct(int pInvID)
        {
            var ret = await SdhInvoice.GetPrevWriteOffAmountStruct(pInvID);

            return ret;
        }
        [HttpGet("GetPrevWriteOffAmount")]
        public async Task<double> GetPrevWriteOffAmount(int pInvID)
        {
            // Returns a double, while the related struct route above returns a list of WriteOff
            // records for the same invoice.
            var ret = await SdhInvoice.GetPrevWriteOffAmount(pInvID);

            return ret;
        }
        [HttpGet("GetPaymentAllocatedCount")]
        public async Task<bool> GetPaymentAllocatedCount(int pTransactionID, int pInvID)
        {
            var ret = await SdhInvoice.GetPaymentAllocatedCount(pTransactionID, pInvID);

            return ret;
        }
        [HttpGet("UpdateInvoicePayment")]
        public async Task<bool> UpdateInvoicePayment(int pTransactionID, int pInvID, DateTime pNewInvDate)
        {
            // pNewInvDate comes from the query string and is passed with the transaction and
            // invoice IDs.
            var ret = await SdhInvoice.UpdateInvoicePayment(pTransactionID, pInvID, pNewInvDate);

            return ret;
        }
        [HttpGet("GetDebtorUninvoicedTransactions")]
        public async Task<List<DebtorUninvoicedTransactions>> GetDebtorUninvoicedTransactions(int pAccountID, bool pShowComm)
        {
            var ret = await SdhTransaction.GetDebtorUninvoicedTransactions(pAccountID, pShowComm);

            return ret;
        }
        [HttpGet("SavePaymentAllocation")]
        public async Task<bool> SavePaymentAllocation(int pTranID, int pInvoiceID, decimal pAmount, DateTime pDateCreated)
        {
            // The allocation amount and creation date are taken from the caller as given.
            var ret = await SdhAccReceivable.SavePaymentAllocation(pTranID, pInvoiceID, pAmount, pDateCreated);

            return ret;
        }
        [HttpGet("InvoiceAllDebtors")]
        public async Task<ResponseStruct> InvoiceAllDebtors(int pActiveUserID)
        {
            // Answers with the action ResponseStruct (ID, Result, MessageText) built by the
            // helper.
            var ret = await SdhInvoice.InvoiceAllDebtors(pActiveUserID);

            return ret;
        }
        [HttpGet("UpdateBalances")]
        public bool UpdateBalances(int pResID)
        {
            // Synchronous call with no result to pass on, so the action answers true once the
            // helper returns.
            SdhTransaction.UpdateBalances(pResID);

            return true;
        }
        [HttpGet("ReversePaymentAllocation")]
        public async Task<bool> ReversePaymentAllocation(int pTranID, int pUserID, int pInvID)
        {
            var ret = await SdhInvoice.ReversePaymentAllocation(pTranID, pUserID, pInvID);

            return ret;
        }
        [HttpGet("GetProductIDFromTransaction")]
        public async Task<int> GetProductIDFromTransaction(int pTranID)
        {
            // The route and the helper have different names, but the only input is the transaction
            // ID.
            var ret = await SdhTransaction.GetProductID(pTranID);

            return ret;
        }
        [HttpGet("GetExpenseTypeID")]
        public async Task<int> GetExpenseTypeID(int pTranID)
        {
            var ret = await SdhTransaction.GetExpenseTypeID(pTranID);

            return ret;
        }
        [HttpGet("LoadDebtorUnInvoiced")]
        public async Task<DebtorUninvoicedReservationsStruct> LoadDebtorUnInvoiced(int pAccountID, DateTime pStartDate, DateTime pEndDate, decimal pRunningTotal, bool pCustomChecked)
        {
            var ret = await SdhDebtor.LoadDebtorUnInvoiced(pAccountID, pStartDate, pEndDate, pRunningTotal, pCustomChecked);

            return ret;
        }
        [HttpGet("LoadAllDebtors")]
        public async Task<SdhDebtorModel> LoadAllDebtors(int pAccountID, DateTime pDate)
        {
            // Despite the plural route name, this loads one debtor model for the given account and
            // date.
            var ret = await SdhDebtor.Load(pAccountID, pDate);

            return ret;
        }
        [HttpGet("LoadDebtorsCount")]
        public async Task<SdhDebtorsModel> LoadDebtorsCount(int pAccountID)
        {
            // This route uses the plural SdhDebtors helper, unlike LoadAllDebtors, and takes only
            // the account ID.
            var ret = await SdhDebtors.Load(pAccountID);

            return ret;
        }
        [HttpGet("DoDebtorAllocations")]
        public async Task<List<Invoice>> DoDebtorAllocations(int pTransactionID, decimal pTranAmount, int pAccID, int pResID = -1, int pContactID = -1)
        {
            // When pResID or pContactID are left out of the query, model binding uses the declared
            // default of -1.
            var ret = await SdhTransaction.DoDebtorAllocations(pTransactionID, pTranAmount, pAccID, pResID, pContactID);

            return ret;
        }
        [HttpGet("UpdateBalances1")]
        public bool UpdateBalances1(int pResID, decimal pGuestBalance, decimal pAccountBalance)
        {
            // Calls the overload that takes the guest and account balances by ref. The action
            // answers true once that call returns.
            SdhTransaction.UpdateBalances(pResID, ref pGuestBalance, ref pAccountBalance);

            return true;
        }
        [HttpGet("GetDebtorAgeingDebtors")]
        public List<DebtorAgeing> GetDebtorAgeingDebtors()
        {
            // Keeps only debtors whose balance SdlCache.IsZero does not treat as zero. For
            // example, a balance of 0 is dropped and a balance of -50 is kept.
            var ret = SdhDebtor.GetDebtorAgeingDebtors().Where(D => !SdlCache.IsZero(D.Balance)).ToList();

            return ret;
        }
        [HttpGet("GetDebtorAgeingDebtorBalance")]
        public decimal GetDebtorAgeingDebtorBalance(int pAccountID)
        {
            // Synchronous, and scoped to one account. The list route above returns balances for
            // all debtors.
            var ret = SdhDebtor.GetDebtorAgeingDebtorBalance(pAccountID);

            return ret;
        }
        [HttpGet("GetDepositsPaid")]
        public async Task<List<DepositsPaid>> GetDepositsPaid()
        {
            var ret = await SdhDebtor.GetDepositsPaid();

            return ret;
        }
        [HttpGet("LoadExistingTransactions")]
        public async Task<List<SdhTransactionModel>> LoadExistingTransactions(int pTranID)
        {
            var ret = await SdhTransaction.LoadExistingTransactions(pTranID);

            return ret;
        }
        [HttpGet("HasTransOnMonthEnd")]
        public async Task<bool> HasTransOnMonthEnd(int pTranID)
        {
            // The transaction ID is passed to the helper, which decides whether it falls on a
            // month end. OnMonthEnds below takes no arguments.
            var ret = await SdhTransaction.HasTransOnMonthEnd(pTranID);

            return ret;
        }
        [HttpGet("OnMonthEnds")]
        public async Task<bool> OnMonthEnds()
        {
            var ret = await SdhTransaction.OnMonthEnds();

            return ret;
        }
        [HttpGet("TransactionCreditNoteExist")]
        public async Task<bool> TransactionCreditNoteExist(int pInvID)
        {
            var ret = await SdhTransaction.TransactionCreditNoteExist(pInvID);

            return ret;
        }
        [HttpGet("GetInvoiceExported")]
        public async Task<bool> GetInvoiceExported(int pInvID)
        {
            var ret = await SdhInvoice.GetInvoiceExported(pInvID);

            return ret;
        }
        [HttpGet("AddQuoteVariables")]
        public async Task<SdhHTMLDoc> AddQuoteVariables(int pHTMLDocID, int pQuoteID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID, HTMLDocType pHTMLDocType, InvoiceType pInvoiceType, bool pUseGroupPax, bool pEmail, bool pIsConf)
        {
            // The document viewer URL is fetched only when emailing; otherwise the empty string is
            // passed on.
            string Url = "";
            if (pEmail)
            {
                Url = SdhHTMLDoc.GetDocumentViewerURL();
            }
            // The quote is always loaded as the LordaliaAdmin app type, whatever client calls. It
            // has to be loaded first because it is an argument to AddQuoteVariables.
            SdhQuoteModel quote = await SdhQuote.Load(pQuoteID, ShAppTypes.LordaliaAdmin);
            SdhHTMLDoc _html = await SdhHTMLDoc.Load(pHTMLDocID);
            // Merges the quote's values into the loaded document in place. The trailing Guid, -1
            // and pIsConf are fixed or caller values, not looked up.
            await _html.AddQuoteVariables(pHTMLDocID, pContactID, pAccountID, pInvoiceID, pActiveUserID, pHTMLDocType, pInvoiceType, pUseGroupPax, pEmail, quote, Url, new Guid(), -1, pIsConf);

            // Returns the same document object that AddQuoteVariables just modified.
            return _html;
        }
        [HttpGet("IsInvoiced")]
        public bool IsInvoiced(int pTranID)
        {
            // Synchronous lookup, returned unchanged.
            var ret = SdhTransaction.IsInvoiced(pTranID);

            return ret;
        }
        [HttpGet("GetExpenseType")]
        public SdlExpenseTypeModel GetExpenseType(int pExpenseTypeID)
        {
            // Returns whatever SdlExpenseType yields for the ID; no fallback is added here.
            return SdlExpenseType.GetExpenseType(pExpenseTypeID);
        }
        [HttpGet("GetLevyTaxInfos")]
        public async Task<List<TaxInfo>> GetLevyTaxInfos(int pLevyID)
        {
            return await SdhTaxes.GetLevyTaxInfos(pLevyID);
        }
        [HttpGet("GetLevies")]
        public async Task<List<RateLevyInfo>> GetLevies(int pRateNameID)
        {
            var ret = await SdhLevies.GetLevies(pRateNameID);

            // A null from the helper becomes an empty list, so clients always receive an array.
            return ret ?? new List<RateLevyInfo>();
        }
        [HttpGet("CheckIsConvertedQuote")]
        public async Task<bool> CheckIsConvertedQuote(int pQuoteID)
        {
            var ret = await SdhQuote.checkIsConverted(pQuoteID);

            return ret;
        }
        [HttpGet("GetQuoteTransactions")]
        public async Task<List<SdhTransactionModel>> GetQuoteTransactions(int pQuoteID)
        {
            var _data = await SdhTransaction.GetQuoteTransactions(pQuoteID);

            // The same null-to-empty-list rule as GetLevies applies to quote transactions.
            return _data ?? new List<SdhTransactionModel>();
        }
        [HttpGet("LoadQuote")]
        public async Task<SdhQuoteModel> LoadQuote(int pQuoteID, ShAppTypes pCurrentApp)
        {
            // The app type comes from the caller here, unlike AddQuoteVariables, which fixes it.
            var ret = await SdhQuote.Load(pQuoteID, pCurrentApp);

            return ret;
        }
        [HttpGet("TransferTransToAcc")]
        public async Task<bool> TransferTransToAcc(int pAccountID, int pQuoteID)
        {
            // Returns the helper's success flag for moving the quote's transactions to the
            // account.
            var ret = await SdhQuote.TransferTransToAcc(pAccountID, pQuoteID);

            return ret;
        }
    }
}
