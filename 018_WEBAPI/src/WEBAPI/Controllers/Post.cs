/*
 * Exposes HTTP POST endpoints that forward point-of-sale requests to static business controllers:
 * rate rules, account lookups, product swaps, refunds and credit notes, reservation products,
 * remote reservation postings, payouts, slip printing and pre-check-in text. Most endpoints only
 * pass their arguments through and return the callee's result unchanged. The printing endpoints
 * choose between a standalone printing path and slip controllers on every call, based on the
 * hosting mode reported by Methods. The try-wrapped endpoints log any exception against the active
 * venue ID and the _mURL field from GarletorCache, then rethrow it so the failure still reaches
 * the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Microsoft.AspNetCore.Mvc;
using BelraBex;
using BelraBex.Point_Of_Sale.Controllers;
using BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers;
using BelraBex.Point_Of_Sale.Controllers.Slip_Controllers;

namespace WEBAPI.Controllers
{
    public partial class PostController : Controller
    {
        /// <summary>
        /// Synchronous pass-through; the rules list comes straight from RateRulesController with no
        /// filtering here.
        /// </summary>
        [HttpPost("GetValidPOSRateRules")]
        public List<SdlPOSRateRulesModel> GetValidPOSRateRules(PosRateRulesStruct pPosRateRulesStruct)
        {
	        return RateRulesController.GetValidPOSRateRules(pPosRateRulesStruct);
        }

        [HttpPost("ChargePosRateRules")]
        public async Task<bool> ChargePosRateRules(PosRateRulesStruct pChargePosRateRulesStruct)
        {
	        return await RateRulesController.ChargePosRateRules(pChargePosRateRulesStruct);
        }

        /// <summary>
        /// Every void parameter is forwarded in the same order, including quantity, the
        /// stock-update flag and the supervisor and active user IDs, so RateRulesController alone
        /// decides whether stock is returned.
        /// </summary>
        [HttpPost("VoidRateRulesSpecial")]
        public async Task<bool> VoidRateRulesSpecial(VoidRateRuleStruct pVoidRateRule, int pQty, bool pUpdateStock,
	        int pPosTabID, int pSuperVisorUserID, int pActiveUserID, int pPosTerminalID)
        {
	        return await RateRulesController.VoidRateRulesSpecial(pVoidRateRule, pQty, pUpdateStock, pPosTabID,
		        pSuperVisorUserID, pActiveUserID, pPosTerminalID);
        }

        /// <summary>
        /// Search values, account type filter and staff-only flag go unchanged to
        /// AccountsController.GetAccounts.
        /// </summary>
        [HttpPost("GetPOSAccounts")]
        public async Task<List<POSAccountsListStruct>> GetPOSAccounts(List<string> pSearchVals, int pAccTypeFilter,
	        bool pStaffOnly)
        {
	        return await AccountsController.GetAccounts(pSearchVals, pAccTypeFilter, pStaffOnly);
        }
        
        /// <summary>
        /// Makes exactly the same call as GetPOSAccounts, so the same inputs give the same list
        /// under a second route name.
        /// </summary>
        [HttpPost("GetRemotePOSVenueSupplierAccounts")]
        public async Task<List<POSAccountsListStruct>> GetRemotePOSVenueSupplierAccounts(List<string> pSearchVals, int pAccTypeFilter,
	        bool pStaffOnly)
        {
	        return await AccountsController.GetAccounts(pSearchVals, pAccTypeFilter, pStaffOnly);
        }

        /// <summary>
        /// Builds swop details from the given transactions without awaiting anything; the result
        /// can feed SwopPosProducts.
        /// </summary>
        [HttpPost("LoadPosSwopProducts")]
        public List<PosSwopDetails> LoadPosSwopProducts(List<SdhTransactionModel> pTrans)
        {
	        return  ProductsController.LoadPosSwopProducts(pTrans);
        }

        /// <summary>
        /// The reservation transaction ID, auto-adjust flag and active user are passed through with
        /// the swop list to ProductsController.
        /// </summary>
        [HttpPost("SwopPosProducts")]
        public async Task<bool> SwopPosProducts(List<PosSwopDetails> pPosProducts, int pResTransactionsID, bool pDoAutoAdjust,
	        int pActiveUserID)
        {
	        return await ProductsController.SwopPosProducts(pPosProducts, pResTransactionsID, pDoAutoAdjust, pActiveUserID);
        }
        
        [HttpPost("AddPOSRefund")]
        public async Task<bool> AddPOSRefund(POSRefundStruct pRefund)
        {
	        return await TransactionsController.AddPOSRefund(pRefund);
        }
        
        /// <summary>
        /// Returns the callee's POSResponseStruct as is, so both success and message come from
        /// TransactionsController.
        /// </summary>
        [HttpPost("GeneratePOSCreditNote")]
        public async Task<POSResponseStruct> GeneratePOSCreditNote(List<int> pTranIDs, int pPosTabID, string pReason, int pPOSTerminalID, int pActiveUserID)
        {
	        return await TransactionsController.GeneratePOSCreditNote(pTranIDs, pPosTabID, pReason, pPOSTerminalID, pActiveUserID);
        }
        
        [HttpPost("GetPOSReservationProducts")]
        public async Task<List<ReservationProductDetails>> GetPOSReservationProducts(List<int> pResIDs) 
        {
	        return await ReservationsController.GetPOSReservationProducts(pResIDs);
        }

        #region RemoteReservations

        /// <summary>
        /// Gathers the loose request parameters into one postings struct, while the active user and
        /// the API value are passed beside it to PostTable.
        /// </summary>
        [HttpPost("RemoteResPostLordaliaTable")]
        public async Task<RemotePostingResponse> RemoteResPostLordaliaTable(int pPosTabID, int pExternalReservationID, string pName,
	        int pReservationID, string pAccNumber, int pRemoteResContID, int pRemoteResAccID, int pActiveUserID, string pLordaliaAPI, bool pDoInvoice,
	        Dictionary<int,int> pSwappedTransactions)
        {
	        // The remote account and contact IDs are stored as ExternalResAccID and
	        // ExternalResContID; the swapped-transactions map is passed by reference, not copied.
	        var lordaliaPostings = new LordaliaPostingsStruct
	        {
		        PosTabID = pPosTabID,
		        ExternalReservationID = pExternalReservationID,
		        Name = pName,
		        ReservationID = pReservationID,
		        AccNumber = pAccNumber,
		        ExternalResAccID = pRemoteResAccID,
		        ExternalResContID = pRemoteResContID,
		        DoInvoice = pDoInvoice,
		        SwappedTransactions = pSwappedTransactions
	        };
	        
	        // A new controller instance is created on every request, so no state carries over
	        // between postings.
	        var srrc = new LordaliaRemoteReservationsController();
	        return await srrc.PostTable(lordaliaPostings, pActiveUserID, pLordaliaAPI);
        }

        [HttpPost("RemoteResPostNightsBridgeTable")]
        public POSResponseStruct RemoteResPostNightsBridgeTable(int pPosTabID, int pExternalReservationID, string pName,
	        int pActiveUserID, string pLordaliaAPI, POSNightsBridgeInHouseRoom pNightsBridgeInHouseRoom)
        {
	        // Result starts as false so the response reports failure unless PostTable succeeds.
	        var result = new POSResponseStruct
	        {
		        Result = false,
		        ResponseMessage = "Client could not connect to Remote System!"
	        };

	        var nightsBridgePostings = new NightsBridgePostingsStruct
	        {
		        PosTabID = pPosTabID,
		        NightsBridgeRes = pNightsBridgeInHouseRoom
	        };
	        
	        var nbrrc = new NightsBridgeRemoteReservationsController();
	        // PostTable returns the success flag and supplies its message through the out
	        // parameter, and the next line copies that message over the starting text.
	        result.Result = nbrrc.PostTable(nightsBridgePostings, pActiveUserID, pLordaliaAPI, out var responseMessage);

	        result.ResponseMessage = responseMessage;
	        return result;
        }
        
        /// <summary>
        /// The try block only logs and rethrows, so the caller still sees the original exception.
        /// </summary>
        [HttpPost("SaveRemotePOSPostedTable")]
        public async Task<PostedTableResponse> SaveRemotePOSPostedTable(RemotePostedData pData)
        {
	        try
	        {
		        return await RemotePOSTransactions.SaveRemotePOSPostedTable(pData);
	        }
	        catch (System.Exception ex)
	        {
		        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, _mURL, ex);
		        // A bare throw keeps the original stack trace after the log entry is written.
		        throw;
	        }
        }
        #endregion
        #region POS Payouts
        
        /// <summary>
        /// Returns the integer produced by PayoutsController.SavePayout unchanged.
        /// </summary>
        [HttpPost("SavePOSPayout")]
        public async Task<int> SavePOSPayout(CreatePayoutModel pData)
        {
	        return await PayoutsController.SavePayout(pData);
        }
        
        /// <summary>
        /// All listed transaction IDs are sent in one call, so the single boolean covers the whole
        /// batch.
        /// </summary>
        [HttpPost("ReversePOSPayouts")]
        public async Task<bool> ReversePOSPayouts(List<int> pTransactionsIDs, int pActiveUserID)
        {
	        return await PayoutsController.ReversePayouts(pTransactionsIDs, pActiveUserID);
        }

        #endregion
        #region Printing
        
        [HttpPost("ProcessPOSCashup")]
        public async Task<bool> ProcessPOSCashup(CashupPrintingModel pData)
        {
	        try
	        {
		        // The standalone path runs only when the app is neither hosted nor hosted by the
		        // client; if either check is true, the slip controller handles the cashup.
		        if (!Methods.IsHosted() && !Methods.IsHostedByClient())
		        {
			        return await StandalonePrintingController.ProcessStandaloneCashups(pData);
		        }

		        return await SlipCashupController.Process(pData);
	        }
	        catch (System.Exception ex)
	        {
		        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, _mURL, ex);
		        throw;
	        }
        }
        
        /// <summary>
        /// Uses the same hosting split as ProcessPOSCashup, but for the management summary slip.
        /// </summary>
        [HttpPost("ProcessPOSCashupManagementSlip")]
        public async Task<bool> ProcessPOSCashupManagementSlip(CashupSummaryPrintingModel pData)
        {
	        try
	        {
		        if (!Methods.IsHosted() && !Methods.IsHostedByClient())
		        {
			        return await StandalonePrintingController.ProcessStandaloneCashupManagements(pData);
		        }

		        return await SlipCashupController.ProcessPOSCashupManagementSlip(pData);
	        }
	        catch (System.Exception ex)
	        {
		        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, _mURL, ex);
		        throw;
	        }
        }

        /// <summary>
        /// An in-house ESD check runs first and sits outside the try block, so exceptions from that
        /// check are not logged here.
        /// </summary>
        [HttpPost("ProcessPOSDocket")]
        public async Task<bool> ProcessPOSDocket(DocketModel pData)
        {
	        // Only applies when the configured ESD device is the in-house one and the docket has
	        // an invoice; for example, InvoiceID 0 skips the check.
	        if (GarletorCache.Interfaces.ESDDeviceID == (int)ESD.InHouse && pData.InvoiceID > 0)
	        {
		        // A table with no ESD line items makes the endpoint return false without printing
		        // anything.
		        if (await TablesController.TableHasNoESDLineItems(pData.PosTabID))
		        {
			        return false;
		        }
	        }
	        
	        try
	        {
		        if (!Methods.IsHosted() && !Methods.IsHostedByClient())
		        {
			        return await StandalonePrintingController.ProcessStandaloneDockets(pData);
		        }

		        return await SlipDocketController.Process(pData);
	        }
	        catch (System.Exception ex)
	        {
		        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, _mURL, ex);
		        throw;
	        }
        }
        
        /// <summary>
        /// Payout slips follow the same standalone-or-slip split as the other printing endpoints.
        /// </summary>
        [HttpPost("ProcessPOSPayoutSlip")]
        public async Task<bool> ProcessPOSPayoutSlip(PayoutPrintModel pData)
        {
	        try
	        {
		        if (!Methods.IsHosted() && !Methods.IsHostedByClient())
		        {
			        return await StandalonePrintingController.ProcessStandalonePayouts(pData);
		        }

		        return await SlipPayoutController.Process(pData);
	        }
	        catch (System.Exception ex)
	        {
		        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, _mURL, ex);
		        throw;
	        }
        }
        
        /// <summary>
        /// Order slips use the same hosting split, with the print details passed whole to either
        /// path.
        /// </summary>
        [HttpPost("ProcessPOSOrders")]
        public async Task<bool> ProcessPOSOrders(POSPrintDetails printDetails)
        {
	        try
	        {
		        if (!Methods.IsHosted() && !Methods.IsHostedByClient())
		        {
			        return await StandalonePrintingController.ProcessStandaloneSlips(printDetails);
		        }

		        return await SlipOrderController.Process(printDetails);
	        }
	        catch (System.Exception ex)
	        {
		        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, _mURL, ex);
		        throw;
	        }
        }

        [HttpPost("UpdatePOSPrinterQueue")]
        public async Task<bool> UpdatePOSPrinterQueue(UpdateQueueModel pData)
        {
	        try
	        {
		        // The queue controller accepts a list, so the single update is wrapped in a
		        // one-item list.
		        var data = new List<UpdateQueueModel> {pData};
		        return await SlipQueueController.UpdatePOSPrinterQueue(data);
	        }
	        catch (System.Exception ex)
	        {
		        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, _mURL, ex);
		        throw;
	        }
        }

        #endregion

        #region Remote
        
        /// <summary>
        /// Fetches accounts through a fresh Lordalia remote controller, with the same filter
        /// arguments as GetPOSAccounts but in a different parameter order.
        /// </summary>
        [HttpPost("RemoteResGetLordaliaAccounts")]
        public List<POSAccountsListStruct> RemoteResGetLordaliaAccounts(int pAccTypeFilter, bool pStaffOnly,
	        List<string> pSearchVals)
        {
	        var srrc = new LordaliaRemoteReservationsController();
	        return srrc.GetRemoteAccounts(pAccTypeFilter, pStaffOnly, pSearchVals);
        }

        #endregion

        #region Customers/Check-ins/Feedback
        
        /// <summary>
        /// The contact ID is bound from the query string and the text from the body, because
        /// ASP.NET Core binds at most one parameter from the request body.
        /// </summary>
        [HttpPost("LoadPreCheckInVariablesForCustomText")]
        public async Task<string> LoadPreCheckInVariablesForCustomText([FromQuery]int pContactID, [FromBody]string pText)
        {
	        // The contact is loaded first because the variable substitution reads its fields to
	        // fill placeholders in the supplied text.
	        var con = await SdlContact.Load(pContactID);
	        return VariableClass.DoPreCheckInVariables(con, pText);
        }
        #endregion
    }
}
