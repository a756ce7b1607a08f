/*
 * Wraps a remote web API's transaction, charging, payment, refund, invoice, commission, levy and
 * tax routes in typed async methods. Each method builds a route name plus query string from its
 * arguments, optionally attaches a request body, and awaits ICommunicationWrapper.WebApiCall<T>,
 * returning the deserialized result as is. Most reads go out as GET, while calls that carry a
 * model or a list of IDs use POST, and a few POST a null or empty body with all inputs in the
 * query. Several reservation methods first build an SdhReservationModel, either by fetching it
 * through the GetReservation route or by constructing it from the venue ID, then overlay the
 * caller's reservation onto it with AutoMapper before posting. The class keeps no state beyond its
 * two injected dependencies, so its methods can be called in any order.
 */
namespace Lordalia.Api.Services.Builders;

#region Using

using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using System.Web;
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.SHD.Models;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using TransactionTypes = Infrastructure.Common.Enums.TransactionTypes;
using DiscountReasons = Infrastructure.Common.Structs.DiscountReasons;

#endregion


/// <summary>
/// Apart from the methods that fetch a reservation before posting it, each public method maps to
/// exactly one remote route, and none of them reads or writes shared mutable state.
/// </summary>
public class TransactionsWebserviceBuilder
{
	#region Constructors

	/// <summary>
	/// Used only where a caller's reservation object is overlaid onto an SdhReservationModel;
	/// Map(source, destination) fills the existing destination and returns it, so destination
	/// fields the mapping leaves alone keep their prior values.
	/// </summary>
	IMapper   _mapper;
	/// <summary>
	/// Every remote call goes through this wrapper's WebApiCall&lt;T&gt;, whose first argument is
	/// the route plus query string, optionally followed by a body, then the HTTP method, and in one
	/// method a fourth argument.
	/// </summary>
	ICommunicationWrapper _restClient;
	/// <summary>
	/// Both dependencies are kept exactly as passed in; the class creates no client or mapper of
	/// its own.
	/// </summary>
	public TransactionsWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
	{
		_mapper   = mapper;
		_restClient = restClient;
	}
	#endregion

	/// <summary>
	/// Sent as POST with a null body, so both inputs ride in the query string; a bool interpolates
	/// as True or False, e.g. reservation 42 as a group gives ?pReservationID=42&amp;pIsGroup=True.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetReservationGroupTransactions(int pReservationID, bool pIsGroup) {
	  // The catch uses a bare throw, which rethrows the same exception with its original stack
	  // trace; every method in this class follows this pattern, so a failure inside WebApiCall
	  // reaches the caller unchanged.
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetReservationGroupTransactions?pReservationID={pReservationID}&pIsGroup={pIsGroup}",null, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET keyed by reservation, group folio, guest flag, contact and account; all five values
	/// travel as query parameters, in the order of the signature.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetFilterTransactionArray(int pReservationID, int pGroupReservationFolio, bool pIsGuest, int pContactID, int pAccountID) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetFilterTransactionArray?pReservationID={pReservationID}&pGroupReservationFolio={pGroupReservationFolio}&pIsGuest={pIsGuest}&pContactID={pContactID}&pAccountID={pAccountID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Same route shape as GetFilterTransactionArray, but an InvoiceType replaces the guest flag;
	/// an enum interpolates as its member name, or as its number if the value matches no named
	/// member.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetFilterTransactionArray1(int pReservationID, int pGroupReservationFolio, InvoiceType pInvoiceType, int pContactID, int pAccountID) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetFilterTransactionArray1?pReservationID={pReservationID}&pGroupReservationFolio={pGroupReservationFolio}&pInvoiceType={pInvoiceType}&pContactID={pContactID}&pAccountID={pAccountID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// POST with a null body; TransactionViewConsts and HTMLDocType are written into the query by
	/// member name, and pDoSort as True or False.
	/// </summary>
	public async Task<List<sTransDispInfo>> GetTransactionLayout(TransactionViewConsts pTranView, int pReservationID, int pQuoteID, HTMLDocType pDocType, bool pDoSort) {
	  try {
		return await _restClient.WebApiCall<List<sTransDispInfo>>($"GetTransactionLayout?pTranView={pTranView}&pReservationID={pReservationID}&pQuoteID={pQuoteID}&pDocType={pDocType}&pDoSort={pDoSort}",null, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Takes the same parameters and verb as GetTransactionLayout but targets the
	/// GetConfTransactionLayout route, so a change to one query shape likely needs matching in the
	/// other.
	/// </summary>
	public async Task<List<sTransDispInfo>> GetConfTransactionLayout(TransactionViewConsts pTranView, int pReservationID, int pQuoteID, HTMLDocType pDocType, bool pDoSort) {
	  try {
		return await _restClient.WebApiCall<List<sTransDispInfo>>($"GetConfTransactionLayout?pTranView={pTranView}&pReservationID={pReservationID}&pQuoteID={pQuoteID}&pDocType={pDocType}&pDoSort={pDoSort}",null, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The route name differs from the method name: this calls GetPackedTransactions, so any search
	/// for the route by method name will miss it.
	/// </summary>
	public async Task<List<sTransDispInfo>> GetPackedReservationTransactions(int pReservationID) {
	  try {
		return await _restClient.WebApiCall<List<sTransDispInfo>>($"GetPackedTransactions?pReservationID={pReservationID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns a ReservationBalances object deserialized from the GET response; the query key
	/// pisEntireGroup is sent exactly as spelled here.
	/// </summary>
	public async Task<ReservationBalances> CalculateReservationBalances(int pReservationID, bool pisEntireGroup) {
	  try {
		return await _restClient.WebApiCall<ReservationBalances>($"CalculateReservationBalances?pReservationID={pReservationID}&pisEntireGroup={pisEntireGroup}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// ActiveTerminalID is a string placed into the query as given, and the response is
	/// deserialized as a string rather than a number.
	/// </summary>
	public async Task<string> GetReservationRatePrice(int pResID, string ActiveTerminalID) {
	  try {
		return await _restClient.WebApiCall<string>($"GetReservationRatePrice?pResID={pResID}&ActiveTerminalID={ActiveTerminalID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Both flags go in the query next to the reservation ID; the response is a list of transaction
	/// models.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetOutStandingESDTrans(int pResID, bool pIsGroup, bool pIsForce) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetOutStandingESDTrans?pResID={pResID}&pIsGroup={pIsGroup}&pIsForce={pIsForce}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Takes no parameters, so the route is sent without a query string.
	/// </summary>
	public async Task<List<SdlPaymentTypeModel>> LoadAllPaymentTypes() {
	  try {
		return await _restClient.WebApiCall<List<SdlPaymentTypeModel>>($"LoadAllPaymentTypes", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// A null pIsActive interpolates as nothing, so the query becomes pIsActive= with no value;
	/// true or false are sent as True or False.
	/// </summary>
	public async Task<List<SdlExpenseTypeModel>> LoadAllExpenseTypes(bool? pIsActive) {
	  try {
		return await _restClient.WebApiCall<List<SdlExpenseTypeModel>>($"LoadAllExpenseTypes?pIsActive={pIsActive}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Takes no parameters, like LoadAllPaymentTypes; the response is a list of payment device
	/// models.
	/// </summary>
	public async Task<List<SdlPaymentDevicesModel>> LoadAllPaymentDevices() {
	  try {
		return await _restClient.WebApiCall<List<SdlPaymentDevicesModel>>($"LoadAllPaymentDevices", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns one decimal; the reservation, contact, account and pReturnContactBalance flag all
	/// travel as query values.
	/// </summary>
	public async Task<decimal> CalculateReservationContactAccountBalance(int pResID, int pContactID, int pAccountID, bool pReturnContactBalance) {
	  try {
		return await _restClient.WebApiCall<decimal>($"CalculateReservationContactAccountBalance?pResID={pResID}&pContactID={pContactID}&pAccountID={pAccountID}&pReturnContactBalance={pReturnContactBalance}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Unlike GetReservationRatePrice, the terminal ID here is an int, so it is written as digits.
	/// </summary>
	public async Task<List<Node>> GetChargesTreeViewData(int pRoomID, int ActiveTerminalID) {
	  try {
		return await _restClient.WebApiCall<List<Node>>($"GetChargesTreeViewData?pRoomID={pRoomID}&ActiveTerminalID={ActiveTerminalID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Simplest of the three accommodation-charge checks, keyed only by reservation.
	/// </summary>
	public async Task<bool> AccommodationChargeExist(int pReservationID) {
	  try {
		return await _restClient.WebApiCall<bool>($"AccommodationChargeExist?pReservationID={pReservationID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The effective date is formatted yyyy-MM-dd, so only the calendar day reaches the server and
	/// any time of day is dropped.
	/// </summary>
	public async Task<bool> AccommodationChargeExist2(int pReservationID, DateTime pEffectiveDate, bool pUseOriginal) {
	  try {
		return await _restClient.WebApiCall<bool>($"AccommodationChargeExist2?pReservationID={pReservationID}&pEffectiveDate={pEffectiveDate.ToString("yyyy-MM-dd")}&pUseOriginal={pUseOriginal}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Adds a contact ID to the AccommodationChargeExist2 query; the date is again reduced to its
	/// yyyy-MM-dd day.
	/// </summary>
	public async Task<bool> AccommodationChargeExist3(int pReservationID, DateTime pEffectiveDate, bool pUseOriginal, int pContactID) {
	  try {
		return await _restClient.WebApiCall<bool>($"AccommodationChargeExist3?pReservationID={pReservationID}&pEffectiveDate={pEffectiveDate.ToString("yyyy-MM-dd")}&pUseOriginal={pUseOriginal}&pContactID={pContactID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	/// <summary>
	/// The whole PriceParamsStruct goes as the POST body and the route has no query string.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetPerPersonPrice(PriceParamsStruct pParams) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetPerPersonPrice",pParams,  Method.Post);
	  } catch (Exception) {
		throw;
	  }
	}
	
	/// <summary>
	/// Same body and verb as GetPerPersonPrice but aimed at the per-unit route; both return a list
	/// of transaction models.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetPerUnitPrice(PriceParamsStruct pParams) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetPerUnitPrice",pParams, Method.Post	  );
	  } catch (Exception) {
		throw;
	  }
	}
	
	
	/// <summary>
	/// GET with account and reservation IDs; returns one decimal.
	/// </summary>
	public async Task<decimal> GetDebtorAllocations(int pAccountID, int pResID) {
	  try {
		return await _restClient.WebApiCall<decimal>($"GetDebtorAllocations?pAccountID={pAccountID}&pResID={pResID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Splits its inputs: the ViewTransSummaryModel is posted as the body while the four display
	/// flags travel in the query.
	/// </summary>
	public async Task<List<sTransDispInfo>> GetViewedTransSummaryData(ViewTransSummaryModel pParam, bool pShowAll, bool pOnAccount, bool pShowGroup, bool pViewTransactionSummary) {
	  try {
		return await _restClient.WebApiCall<List<sTransDispInfo>>($"GetViewedTransSummaryData?pShowAll={pShowAll}&pOnAccount={pOnAccount}&pShowGroup={pShowGroup}&pViewTransactionSummary={pViewTransactionSummary}", pParam, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Starts from an empty list so that, when the call succeeds, a null response body still yields
	/// an empty list.
	/// </summary>
	public async Task<List<SdhTransactionModel>> ChargeProduct(ChargeInfo pChargeInfo, string pActiveTerminalID) {
	  var result = new List<SdhTransactionModel>();
	  try {
	 	result = await _restClient.WebApiCall<List<SdhTransactionModel>>($"ChargeProduct?pActiveTerminalID={pActiveTerminalID}", pChargeInfo, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	  // This method never returns null: a null result from WebApiCall is replaced here, and any
	  // exception has already been rethrown.
	  return result ?? new List<SdhTransactionModel>();
	}
	
	
	/// <summary>
	/// The charge items list is the POST body; account, contact, terminal number, repeat flag and
	/// acting user are query values.
	/// </summary>
	public async Task<ResponseStruct> SaveChargeProductTransactions(List<ChargeProductTransStruct> pChargeItems, int pAccountID, int pContactID, string pTerminalNo, bool pRepeatCharges, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<ResponseStruct>($"SaveChargeProductTransactions?pAccountID={pAccountID}&pContactID={pContactID}&pTerminalNo={pTerminalNo}&pRepeatCharges={pRepeatCharges}&pActiveUserID={pActiveUserID}", pChargeItems, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The invoices list is the body; the transaction amount is a decimal written into the query
	/// with the other IDs.
	/// </summary>
	public async Task<bool> DoDebtorInvoiceAllocation(int pTransactionID, decimal pTranAmount, int pResID, int pActiveUserID, List<Invoice> invoices) {
	  try {
		return await _restClient.WebApiCall<bool>($"DoDebtorInvoiceAllocation?pTransactionID={pTransactionID}&pTranAmount={pTranAmount}&pResID={pResID}&pActiveUserID={pActiveUserID}", invoices, Method.Post);
	  } catch (Exception) {
		throw;
	  }
	}
	
	
	/// <summary>
	/// The BankingTransaction is posted whole as the body; the route has no query string.
	/// </summary>
	public async Task<bool> SaveInternetCCTransaction(BankingTransaction pBTran) {
	  try {
		return await _restClient.WebApiCall<bool>($"SaveInternetCCTransaction", pBTran, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Loads one transaction model by ID through GET.
	/// </summary>
	public async Task<SdhTransactionModel> LoadTransaction1(int pTransactionID) {
	  try {
		return await _restClient.WebApiCall<SdhTransactionModel>($"LoadTransaction1?pTransactionID={pTransactionID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// UrlEncode keeps reserved characters in the card reference from breaking the query; for
	/// example a space becomes + and an ampersand becomes %26.
	/// </summary>
	public async Task<DevicePaymentInfo> GetDevicePaymentInfo(string pCreditCardRef) {
	  try {
		return await _restClient.WebApiCall<DevicePaymentInfo>($"GetDevicePaymentInfo?pCreditCardRef={HttpUtility.UrlEncode(pCreditCardRef)}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Looks up the same DevicePaymentInfo shape as GetDevicePaymentInfo, but keyed by transaction
	/// ID instead of a card reference, so no encoding is needed.
	/// </summary>
	public async Task<DevicePaymentInfo> GetDevicePaymentInfoFromTransID(int pTransactionID) {
	  try {
		return await _restClient.WebApiCall<DevicePaymentInfo>($"GetDevicePaymentInfoFromTransID?pTransactionID={pTransactionID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by transaction ID returning a bool.
	/// </summary>
	public async Task<bool> GetTransAllocatedToInvoice(int pTransactionID) {
	  try {
		return await _restClient.WebApiCall<bool>($"GetTransAllocatedToInvoice?pTransactionID={pTransactionID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The response is deserialized straight into an IList of HistoryTransaction.
	/// </summary>
	public async Task<IList<HistoryTransaction>> GetTransactionHistory(int pReservationID) {
	  try {
		return await _restClient.WebApiCall<IList<HistoryTransaction>>($"GetTransactionHistory?pReservationID={pReservationID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Both range ends are formatted yyyy-MM-dd, so the range is passed as whole days with no
	/// times.
	/// </summary>
	public async Task<IList<HistoryTransaction>> GetDebtorTransactionHistory(int pDebtorID, DateTime pStartDate, DateTime pEndDate) {
	  try {
		return await _restClient.WebApiCall<IList<HistoryTransaction>>($"GetDebtorTransactionHistory?pDebtorID={pDebtorID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns an int expense type ID for the given transaction.
	/// </summary>
	public async Task<int> GetExpenseTypeID(int pTranID) {
	  try {
		return await _restClient.WebApiCall<int>($"GetExpenseTypeID?pTranID={pTranID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Cancellation is requested through a GET; the reason text, account, acting user and
	/// invoice-reversal flag all travel in the query.
	/// </summary>
	public async Task<bool> CancelTransaction1(int pTranID, int pAccountID, string pReason, int pActiveUserID, bool pReverseRefundInvoices) {
	  try {
		return await _restClient.WebApiCall<bool>($"CancelTransaction1?pTranID={pTranID}&pAccountID={pAccountID}&pReason={pReason}&pActiveUserID={pActiveUserID}&pReverseRefundInvoices={pReverseRefundInvoices}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by transaction ID returning a list of transaction models.
	/// </summary>
	public async Task<List<SdhTransactionModel>> LoadExistingTransactions(int pTranID) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"LoadExistingTransactions?pTranID={pTranID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The route is TransactionsExported, not IsExported; the ID list is posted as the body and the
	/// server's integer list is returned as received.
	/// </summary>
	public async Task<List<int>> IsExported(List<int> pTranIDs) {
	  try {
		return await _restClient.WebApiCall<List<int>>($"TransactionsExported", pTranIDs, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by transaction ID returning a bool.
	/// </summary>
	public async Task<bool> HasTransOnMonthEnd(int pTranID) {
	  try {
		return await _restClient.WebApiCall<bool>($"HasTransOnMonthEnd?pTranID={pTranID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Takes no parameters, so the route is sent without a query string.
	/// </summary>
	public async Task<bool> OnMonthEnds() {
	  try {
		return await _restClient.WebApiCall<bool>($"OnMonthEnds", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by invoice ID returning a bool.
	/// </summary>
	public async Task<bool> TransactionCreditNoteExist(int pInvID) {
	  try {
		return await _restClient.WebApiCall<bool>($"TransactionCreditNoteExist?pInvID={pInvID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Keyed by invoice ID like TransactionCreditNoteExist, but aimed at a separate route.
	/// </summary>
	public async Task<bool> GetInvoiceExported(int pInvID) {
	  try {
		return await _restClient.WebApiCall<bool>($"GetInvoiceExported?pInvID={pInvID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns an int from the server for the reservation.
	/// </summary>
	public async Task<int> CheckCommission(int pResID) {
	  try {
		return await _restClient.WebApiCall<int>($"CheckCommission?pResID={pResID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Reversal is requested through a GET carrying the transaction and acting user.
	/// </summary>
	public async Task<bool> ReverseCommission(int pTranID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"ReverseCommission?pTranID={pTranID}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// pShowComm is sent as True or False next to the account ID.
	/// </summary>
	public async Task<List<DebtorUninvoicedTransactions>> GetDebtorUninvoicedTransactions(int pAccountID, bool pShowComm) {
	  try {
		return await _restClient.WebApiCall<List<DebtorUninvoicedTransactions>>($"GetDebtorUninvoicedTransactions?pAccountID={pAccountID}&pShowComm={pShowComm}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The arrival date is sent under the query key pOriginalDateArrival, not pDateArrival;
	/// pCheckTranExist defaults to true, so callers that omit it send True.
	/// </summary>
	public async Task<List<SdhTransactionModel>> ChargeGroupReservations(string pActiveTerminalID, int pGroupID, bool pAllocateMaster, int pActiveUserID, DateTime pDateArrival, bool pCheckTranExist = true) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"ChargeGroupReservations?pActiveTerminalID={pActiveTerminalID}&pGroupID={pGroupID}&pAllocateMaster={pAllocateMaster}&pActiveUserID={pActiveUserID}&pOriginalDateArrival={pDateArrival.ToString("yyyy-MM-dd")}&pCheckTranExist={pCheckTranExist}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}

	
	/// <summary>
	/// The effective date is reduced to yyyy-MM-dd and pIsQuote tells the route whether pQuoteResID
	/// holds a quote or a reservation ID, both sent together in the query.
	/// </summary>
	public async Task<bool> TransactionExist(int pProductID, int pQuoteResID, DateTime pEffectiveDate, bool pIsQuote) {
	  try {
		return await _restClient.WebApiCall<bool>($"TransactionExist?pProductID={pProductID}&pQuoteResID={pQuoteResID}&pEffectiveDate={pEffectiveDate.ToString("yyyy-MM-dd")}&pIsQuote={pIsQuote}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The ChargeInfo is the POST body, and the terminal, user and two flags go in the query.
	/// </summary>
	public async Task<List<SdhTransactionModel>> ChargeReservation(string pActiveTerminalID, int pActiveUserID, bool pCheckTranExist, bool pNoLongStay, ChargeInfo pChargeInfo) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"ChargeReservation?pActiveTerminalID={pActiveTerminalID}&pActiveUserID={pActiveUserID}&pCheckTranExist={pCheckTranExist}&pNoLongStay={pNoLongStay}",pChargeInfo, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}

	/// <summary>
	/// Two round trips: the server copy of the reservation is fetched first, then the caller's
	/// values are laid over it and the merged model is posted.
	/// </summary>
	public async Task<List<SdhTransactionModel>> ChargeReservation2(StructuredReservationModel pRes, bool pDoSave, int pActiveUserID, string pActiveTerminalID, bool pNoLongStay) {
	  try {
	  	// Fetching first gives the mapper a populated destination, so fields the mapping does not
	  	// touch keep their server values instead of defaults.
	  	SdhReservationModel res    = await _restClient.WebApiCall<SdhReservationModel>($"GetReservation?pReservationID={pRes.ReservationID}", Method.Get);
	  	// Reassignment keeps the object Map returns; with a destination argument this is the same
	  	// instance, now updated.
	  	res = _mapper.Map(pRes, res);
	  	// Posts the merged reservation as the body, with the charging options in the query.
	  	return await _restClient.WebApiCall<List<SdhTransactionModel>>($"ChargeReservation2?pDoSave={pDoSave}&pActiveUserID={pActiveUserID}&pActiveTerminalID={pActiveTerminalID}&pNoLongStay={pNoLongStay}", res,Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The caller's transaction model is the body and the six linking IDs and flags are query
	/// values; the saved model is returned from the response.
	/// </summary>
	public async Task<SdhTransactionModel> SaveNewTransaction(SdhTransactionModel pTran, int pAccountID, int pResID, int pProductID, int pPaymentID, bool pIsCashSale, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<SdhTransactionModel>($"SaveNewTransaction?pAccountID={pAccountID}&pResID={pResID}&pProductID={pProductID}&pPaymentID={pPaymentID}&pIsCashSale={pIsCashSale}&pActiveUserID={pActiveUserID}",pTran, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The acting user and note user are sent separately in the query; an int comes back.
	/// </summary>
	public async Task<int> SaveReservationTransaction(SdhTransactionModel pTran, int pActiveUserID, int pNoteUserID) {
	  try {
		return await _restClient.WebApiCall<int>($"SaveReservationTransaction?pActiveUserID={pActiveUserID}&pNoteUserID={pNoteUserID}", pTran, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The transaction ID list is the body; the target reservation and acting user are in the
	/// query.
	/// </summary>
	public async Task<bool> TransferTransactions(List<int> pTranIDs, int pResID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"TransferTransactions?pResID={pResID}&pActiveUserID={pActiveUserID}", pTranIDs, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// TransactionTypes resolves through the alias at the top of the file to the
	/// Infrastructure.Common.Enums type, and is sent by member name.
	/// </summary>
	public async Task<SdhTransactionModel> LoadTransaction(TransactionTypes pTranType) {
	  try {
		return await _restClient.WebApiCall<SdhTransactionModel>($"LoadTransaction?pTranType={pTranType}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The where-clause text is passed as a single query value exactly as the caller supplies it.
	/// </summary>
	public async Task<List<SdhTransactionModel>> LoadTransactions(string pWhereClause) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"LoadTransactions?pWhereClause={pWhereClause}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The whole transaction model is the POST body; the acting user and reason are query values.
	/// </summary>
	public async Task<bool> CancelTransaction(SdhTransactionModel pTran, string pReason, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"CancelTransaction?pActiveUserID={pActiveUserID}&pReason={pReason}", pTran, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The ID list is the body and the result is a ReservationTransCanceledStruct rather than a
	/// bool.
	/// </summary>
	public async Task<ReservationTransCanceledStruct> CancelReservationTransactions(List<int> pTranIDs, string pReason, int pReservationID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<ReservationTransCanceledStruct>($"CancelReservationTransactions?pReason={pReason}&pReservationID={pReservationID}&pActiveUserID={pActiveUserID}", pTranIDs, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Posts the ID list as the body and returns the matching transaction models.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetTransactionList(List<int> pTranIDs) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetTransactionList", pTranIDs, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns a double, unlike the decimal amounts used elsewhere in this class.
	/// </summary>
	public async Task<double> GetPrevWriteOffAmount(int pInvID) {
	  try {
		return await _restClient.WebApiCall<double>($"GetPrevWriteOffAmount?pInvID={pInvID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The allocation is saved through a GET; the amount is a decimal and the creation date is cut
	/// to yyyy-MM-dd.
	/// </summary>
	public async Task<bool> SavePaymentAllocation(int pTranID, int pInvoiceID, decimal pAmount, DateTime pDateCreated) {
	  try {
		return await _restClient.WebApiCall<bool>($"SavePaymentAllocation?pTranID={pTranID}&pInvoiceID={pInvoiceID}&pAmount={pAmount}&pDateCreated={pDateCreated.ToString("yyyy-MM-dd")}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Same invoice key as GetPrevWriteOffAmount but returns a list of WriteOff records instead of
	/// one total.
	/// </summary>
	public async Task<List<WriteOff>> GetPrevWriteOffAmountStruct(int pInvID) {
	  try {
		return await _restClient.WebApiCall<List<WriteOff>>($"GetPrevWriteOffAmountStruct?pInvID={pInvID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with other-account, rate-name and reservation IDs; returns an int.
	/// </summary>
	public async Task<int> CommissionInvoiced(int pOtherAccID, int pRateNameID, int pReservationID) {
	  try {
		return await _restClient.WebApiCall<int>($"CommissionInvoiced?pOtherAccID={pOtherAccID}&pRateNameID={pRateNameID}&pReservationID={pReservationID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The move is requested through a GET carrying the invoice and acting user.
	/// </summary>
	public async Task<bool> MoveInvoice(int pInvID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"MoveInvoice?pInvID={pInvID}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// pOnAccount is sent as True or False next to the reservation ID.
	/// </summary>
	public async Task<int> GetInvoiceIDOnReservation(int pResID, bool pOnAccount) {
	  try {
		return await _restClient.WebApiCall<int>($"GetInvoiceIDOnReservation?pResID={pResID}&pOnAccount={pOnAccount}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with reservation, group folio and conference reservation IDs; returns a bool.
	/// </summary>
	public async Task<bool> IsReservationTransactionInvoiced(int pReservationID, int pGroupReservationFolio, int pConfResID) {
	  try {
		return await _restClient.WebApiCall<bool>($"IsReservationTransactionInvoiced?pReservationID={pReservationID}&pGroupReservationFolio={pGroupReservationFolio}&pConfResID={pConfResID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with reservation ID and pForAccount flag; returns a bool.
	/// </summary>
	public async Task<bool> MustRefundReservation(int pResID, bool pForAccount) {
	  try {
		return await _restClient.WebApiCall<bool>($"MustRefundReservation?pResID={pResID}&pForAccount={pForAccount}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Rebuilds the request in the shape the route expects: the reservation is refreshed and
	/// merged, then every cancellation field is copied across one for one.
	/// </summary>
	public async Task<bool> ProcessCancellation(ProcCancelStruct pData) {
	  try {
		// The server copy is fetched using the ID from pData.Res, so that reservation must already
		// carry a valid ReservationID.
		SdhReservationModel    res                = await _restClient.WebApiCall<SdhReservationModel>($"GetReservation?pReservationID={pData.Res.ReservationID}", Method.Get);
	  	res = _mapper.Map(pData.Res, res);
	  	// Apart from swapping the caller's reservation for the merged model, each field is copied
	  	// unchanged, including both refund type, amount, pay-now and fee pairs.
	  	ProcessCancellationStruct pDAta = new() {
	  		Res =res,
	  		ActiveUserID = pData.ActiveUserID,
	  		CancelReason = pData.CancelReason,
	  		TerminalID = pData.TerminalID,
	  		RefundTypeID1 = pData.RefundTypeID1,
	  		RefundAmmount1 = pData.RefundAmmount1,
	  		PayNow1 = pData.PayNow1,
	  		RefundTypeID2 = pData.RefundTypeID2,
	  		RefundAmmount2 = pData.RefundAmmount2,
	  		PayNow2 = pData.PayNow2,
	  		CancellationFee1 = pData.CancellationFee1,
	  		CancellationFee2 = pData.CancellationFee2
	  	};
	  	// The assembled ProcessCancellationStruct is the only payload; the route takes no query
	  	// string.
	  	return await _restClient.WebApiCall<bool>($"ProcessCancellation", pDAta,Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// pAll and pInternetCCOnly are both sent as True or False next to the reservation ID.
	/// </summary>
	public async Task<decimal> CalculatePaymentsOnReservation(int pResID, bool pAll, bool pInternetCCOnly) {
	  try {
		return await _restClient.WebApiCall<decimal>($"CalculatePaymentsOnReservation?pResID={pResID}&pAll={pAll}&pInternetCCOnly={pInternetCCOnly}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with reservation ID, refund flag and group flag; returns a bool.
	/// </summary>
	public async Task<bool> PaymentTransExist(int pReservationID, bool pIncludeRefunds, bool pIsGroup) {
	  try {
		return await _restClient.WebApiCall<bool>($"PaymentTransExist?pReservationID={pReservationID}&pIncludeRefunds={pIncludeRefunds}&pIsGroup={pIsGroup}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET keyed only by group folio; returns a bool.
	/// </summary>
	public async Task<bool> GroupBookingsHasPayment(int pGroupReservationFolio) {
	  try {
		return await _restClient.WebApiCall<bool>($"GroupBookingsHasPayment?pGroupReservationFolio={pGroupReservationFolio}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// DiscountReasons resolves through the alias at the top of the file to the
	/// Infrastructure.Common.Structs type; inactive entries are requested by flag.
	/// </summary>
	public async Task<List<DiscountReasons>> LoadDiscountReasons(bool pInclInActive) {
	  try {
		return await _restClient.WebApiCall<List<DiscountReasons>>($"LoadDiscountReasons?pInclInActive={pInclInActive}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by expense type ID returning a list of TaxInfo.
	/// </summary>
	public async Task<List<TaxInfo>> GetExpenseTaxInfos(int pExpenseTypeID) {
	  try {
		return await _restClient.WebApiCall<List<TaxInfo>>($"GetExpenseTaxInfos?pExpenseTypeID={pExpenseTypeID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with reservation, contact and account IDs; returns a decimal.
	/// </summary>
	public async Task<decimal> CalculateDepositOnReservation(int pResID, int pContactID, int pAccountID) {
	  try {
		return await _restClient.WebApiCall<decimal>($"CalculateDepositOnReservation?pResID={pResID}&pContactID={pContactID}&pAccountID={pAccountID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// POST with a null body; the transaction ID and decimal amount travel in the query.
	/// </summary>
	public async Task<MessagesResponseStruct> RefundBPayPayment(int pTranID, decimal pAmount) {
	  try {
		return await _restClient.WebApiCall<MessagesResponseStruct>($"RefundBPayPayment?pTranID={pTranID}&pAmount={pAmount}",null, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The cancellation details list is the body; the conference and acting user are query values.
	/// </summary>
	public async Task<bool> ClearConferenceReservationTransactions(int pConfID, int pActiveUserID, List<ConfCancelTransDetailsStruct> pTransactions) {
	  try {
		return await _restClient.WebApiCall<bool>($"ClearConferenceReservationTransactions?pConfID={pConfID}&pActiveUserID={pActiveUserID}",pTransactions, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns xNone without any remote call when the reservation has no positive venue ID, e.g.
	/// VenueID 0 or -1.
	/// </summary>
	public async Task<AutomateTransConsts> AutomateVenueTransactions(StructuredReservationModel pRes, bool pIsCopy = false) {
	  if (pRes.VenueID <= 0) {
		return AutomateTransConsts.xNone;
	  }

	  try {
		// Starts from a fresh model built from the venue ID rather than a fetched one, so fields
		// the mapping does not set keep the constructor's values.
		SdhReservationModel    res                = new(pRes.VenueID);
		res = _mapper.Map(pRes, res);
		// pIsCopy defaults to false, so callers that omit it send False; the merged model is the
		// body.
		return await _restClient.WebApiCall<AutomateTransConsts>($"AutomateVenueTransactions?pIsCopy={pIsCopy}",res, Method.Post);

	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with account and rate-name IDs; returns a bool.
	/// </summary>
	public async Task<bool> GetCommissionDeducted(int pAccountID, int pRateNameID) {
	  try {
		return await _restClient.WebApiCall<bool>($"GetCommissionDeducted?pAccountID={pAccountID}&pRateNameID={pRateNameID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Cancellation runs through a GET; pNotPayments and pIsGroup go as True or False alongside the
	/// reason text.
	/// </summary>
	public async Task<bool> CancelAllTransactions(int pResID, bool pIsGroup, string pReason, int pActiveUserID, bool pNotPayments) {
	  try {
		return await _restClient.WebApiCall<bool>($"CancelAllTransactions?pResID={pResID}&pIsGroup={pIsGroup}&pReason={pReason}&pActiveUserID={pActiveUserID}&pNotPayments={pNotPayments}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The route is spelled getCreditCardReference with a lower-case g; the transaction type enum
	/// is sent by name and the amount as a decimal.
	/// </summary>
	public async Task<string> GetCreditCardReference(int pPaymentDeviceID, PayBayTransactionType pTransactionType, decimal pAmount, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<string>($"getCreditCardReference?pPaymentDeviceID={pPaymentDeviceID}&pTransactionType={pTransactionType}&pAmount={pAmount}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The transaction model is posted as the body while the reservation and group flag ride in the
	/// query.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetReservationGroupTransactions1(SdhTransactionModel pTran, int pResID, bool pIsGroup) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetReservationGroupTransactions1?pResID={pResID}&pIsGroup={pIsGroup}", pTran, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with reservation, account and contact IDs; returns a bool.
	/// </summary>
	public async Task<bool> TransactionInvoicedOnBillAccount(int pResID, int pAccountID, int pContactID) {
	  try {
		return await _restClient.WebApiCall<bool>($"TransactionInvoicedOnBillAccount?pResID={pResID}&pAccountID={pAccountID}&pContactID={pContactID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns a ResponseStruct rather than a bool, so the caller gets whatever fields that struct
	/// carries.
	/// </summary>
	public async Task<ResponseStruct> RetainCreditExistsOrClosedAndPostedTransaction(int pResID, int pContactID) {
	  try {
		return await _restClient.WebApiCall<ResponseStruct>($"RetainCreditExistsOrClosedAndPostedTransaction?pResID={pResID}&pContactID={pContactID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with reservation, account and contact IDs; returns an int.
	/// </summary>
	public async Task<int> GetInvoicedTransactions(int pResID, int pAccID, int pContactID) {
	  try {
		return await _restClient.WebApiCall<int>($"GetInvoicedTransactions?pResID={pResID}&pAccID={pAccID}&pContactID={pContactID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Same three keys as GetInvoicedTransactions, sent to a separate route.
	/// </summary>
	public async Task<int> GetResTransactions(int pResID, int pAccID, int pContactID) {
	  try {
		return await _restClient.WebApiCall<int>($"GetResTransactions?pResID={pResID}&pAccID={pAccID}&pContactID={pContactID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Cancellation of a reservation's invoices is requested through a GET.
	/// </summary>
	public async Task<bool> CancelAllReservationInvoices(int pReservationID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"CancelAllReservationInvoices?pReservationID={pReservationID}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with reservation, account and contact IDs; returns a bool.
	/// </summary>
	public async Task<bool> CheckTransactionsExist(int pResID, int pAccountID, int pContactID) {
	  try {
		return await _restClient.WebApiCall<bool>($"CheckTransactionsExist?pResID={pResID}&pAccountID={pAccountID}&pContactID={pContactID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Contact-scoped counterpart of CancelAccountTransactions, sent through GET.
	/// </summary>
	public async Task<bool> CancelContactTransactions(int pResID, int pContactID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"CancelContactTransactions?pResID={pResID}&pContactID={pContactID}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Account-scoped counterpart of CancelContactTransactions, sent through GET.
	/// </summary>
	public async Task<bool> CancelAccountTransactions(int pResID, int pAccountID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"CancelAccountTransactions?pResID={pResID}&pAccountID={pAccountID}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Uses the same fetch-then-overlay sequence as ChargeReservation2 before posting the merged
	/// reservation.
	/// </summary>
	public async Task<int> InvoiceRefundedZeroBalancedBooking(StructuredReservationModel pRes, int pActiveUserID, int pAccID) {
	  try {
		SdhReservationModel res = await _restClient.WebApiCall<SdhReservationModel>($"GetReservation?pReservationID={pRes.ReservationID}", Method.Get);
		res = _mapper.Map(pRes, res);
		return await _restClient.WebApiCall<int>($"InvoiceRefundedZeroBalancedBooking?pActiveUserID={pActiveUserID}&pAccID={pAccID}", res, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The refunded transaction IDs are the body; user, account, contact and reservation go in the
	/// query.
	/// </summary>
	public async Task<int> InvoiceRefundedPayments(List<int> pTransIDs, int pActiveUserID, int pAccID, int pContactID, int pResID) {
	  try {
		return await _restClient.WebApiCall<int>($"InvoiceRefundedPayments?pActiveUserID={pActiveUserID}&pAccID={pAccID}&pContactID={pContactID}&pResID={pResID}", pTransIDs, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with reservation and acting user; returns a bool.
	/// </summary>
	public async Task<bool> GetExpenseCommissions(int pResID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"GetExpenseCommissions?pResID={pResID}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns the name as a string for the given payment type ID.
	/// </summary>
	public async Task<string> GetPaymentTypeName(int pPaymentTypeID) {
	  try {
		return await _restClient.WebApiCall<string>($"GetPaymentTypeName?pPaymentTypeID={pPaymentTypeID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The whole TransferAccTransStruct is posted; there is no query string.
	/// </summary>
	public async Task<bool> TransferAccountTransactions(TransferAccTransStruct pTransferData) {
	  try {
		return await _restClient.WebApiCall<bool>($"TransferAccountTransactions", pTransferData, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Takes no parameters and returns an int count from the server.
	/// </summary>
	public async Task<int> CountTransactionsToFix() {
	  try {
		return await _restClient.WebApiCall<int>($"CountTransactionsToFix", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Takes only the acting user, sent through GET.
	/// </summary>
	public async Task<bool> FixTransactions(int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"FixTransactions?pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Like AutomateVenueTransactions it builds a fresh model from the venue ID instead of fetching
	/// one, then posts it with the old and new account IDs.
	/// </summary>
	public async Task<bool> ChangeTransactionResposible(StructuredReservationModel pRes, int pOldAccountID, int pNewAccountID, int pActiveUserID) {
	  try {
		SdhReservationModel res = new(pRes.VenueID);
		res = _mapper.Map(pRes, res);
		return await _restClient.WebApiCall<bool>($"ChangeTransactionResposible?pOldAccountID={pOldAccountID}&pNewAccountID={pNewAccountID}&pActiveUserID={pActiveUserID}", res, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns a double; account and rate name are query values.
	/// </summary>
	public async Task<double> GetCommissionPercentage(int pAccountID, int pRateNameID) {
	  try {
		return await _restClient.WebApiCall<double>($"GetCommissionPercentage?pAccountID={pAccountID}&pRateNameID={pRateNameID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Takes an SdhReservationModel directly, so no mapping happens here; the quote ID goes in the
	/// query.
	/// </summary>
	public async Task<decimal> SetCommissionValues(int pQuoteID, SdhReservationModel pRes) {
	  try {
		return await _restClient.WebApiCall<decimal>($"SetCommissionValues?pQuoteID={pQuoteID}", pRes, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The amount is a decimal query value and the reservation model is the body.
	/// </summary>
	public async Task<decimal> GetQuoteCommissionTaxAmount(decimal pAmount, SdhReservationModel pRes) {
	  try {
		return await _restClient.WebApiCall<decimal>($"GetQuoteCommissionTaxAmount?pAmount={pAmount}", pRes, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Posts the given SdhReservationModel unchanged with the acting user in the query.
	/// </summary>
	public async Task<bool> TransferAccommTransToGroup(SdhReservationModel pRes, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"TransferAccommTransToGroup?pActiveUserID={pActiveUserID}", pRes, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns a string for the given venue ID.
	/// </summary>
	public async Task<string> GetePayID(int pVenueID) {
	  try {
		return await _restClient.WebApiCall<string>($"GetePayID?pVenueID={pVenueID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Fetches and merges the reservation first, then posts it with the original arrival date cut
	/// to yyyy-MM-dd.
	/// </summary>
	public async Task<MessagesResponseStruct> CheckTransactionDates(StructuredReservationModel pReservation, int pActiveUserID, DateTime pOriginalArrivalDate) {
	  try {
		SdhReservationModel res = await _restClient.WebApiCall<SdhReservationModel>($"GetReservation?pReservationID={pReservation.ReservationID}", Method.Get);
		res = _mapper.Map(pReservation, res);
		return await _restClient.WebApiCall<MessagesResponseStruct>($"CheckTransactionDates?pActiveUserID={pActiveUserID}&pOriginalArrivalDate={pOriginalArrivalDate.ToString("yyyy-MM-dd")}", res, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Same fetch-then-overlay sequence as CheckTransactionDates; the reason and acting user go in
	/// the query.
	/// </summary>
	public async Task<bool> ReverseAccommodation(StructuredReservationModel pReservation, string pReason, int pActiveUserID) {
	  try {
		SdhReservationModel res = await _restClient.WebApiCall<SdhReservationModel>($"GetReservation?pReservationID={pReservation.ReservationID}", Method.Get);
		res = _mapper.Map(pReservation, res);
		return await _restClient.WebApiCall<bool>($"ReverseAccommodation?pActiveUserID={pActiveUserID}&pReason={pReason}", res, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The caller's transaction list is the body, so the server works from those models rather than
	/// looking them up by ID.
	/// </summary>
	public async Task<bool> CheckCommissionForReservation(List<SdhTransactionModel> pTranArray, int pResID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"CheckCommissionForReservation?pResID={pResID}&pActiveUserID={pActiveUserID}", pTranArray, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// ID-only form of CheckCommissionForReservation, sent through GET.
	/// </summary>
	public async Task<bool> CheckCommissionForReservation2(int pResID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"CheckCommissionForReservation2?pActiveUserID={pActiveUserID}&pResID={pResID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Builds the reservation from the venue ID rather than fetching it; billing account, terminal,
	/// user and date are query values.
	/// </summary>
	public async Task<List<SdhTransactionModel>> ChargeReservationForInvoice(string pActiveTerminalID, StructuredReservationModel pRes, int pBillingAccountID, int pActiveUserID, DateTime pOriginalDateArrival) {
	  try {
		SdhReservationModel res = new(pRes.VenueID);
		res = _mapper.Map(pRes, res);
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"ChargeReservationForInvoice?pActiveTerminalID={pActiveTerminalID}&pBillingAccountID={pBillingAccountID}&pActiveUserID={pActiveUserID}&pOriginalDateArrival={pOriginalDateArrival.ToString("yyyy-MM-dd")}", res, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Fetches and merges the reservation, then posts it to a route with no query string.
	/// </summary>
	public async Task<bool> GroupAccommodationChargesExist(StructuredReservationModel pRes) {
	  try {
		SdhReservationModel res = await _restClient.WebApiCall<SdhReservationModel>($"GetReservation?pReservationID={pRes.ReservationID}", Method.Get);
		res = _mapper.Map(pRes, res);
		return await _restClient.WebApiCall<bool>($"GroupAccommodationChargesExist", res, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Posts the ESDInvoiceTransPostStruct whole and returns display rows.
	/// </summary>
	public async Task<List<sTransDispInfo>> GetESDInvoicePDFLayoutTrans(ESDInvoiceTransPostStruct pData) {
	  try {
		return await _restClient.WebApiCall<List<sTransDispInfo>>($"GetESDInvoicePDFLayoutTrans", pData, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns a list of strings; the folio, reason and acting user travel through GET.
	/// </summary>
	public async Task<List<string>> ReverseGroupAccommodation(int pGroupReservationFolio, string pReason, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<List<string>>($"ReverseGroupAccommodation?pGroupReservationFolio={pGroupReservationFolio}&pReason={pReason}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET keyed only by group folio; returns a bool.
	/// </summary>
	public async Task<bool> DeleteGroupReservationsDayRates(int pGroupReservationFolio) {
	  try {
		return await _restClient.WebApiCall<bool>($"DeleteGroupReservationsDayRates?pGroupReservationFolio={pGroupReservationFolio}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Fetches and merges the reservation, then posts it; only the merged model is sent.
	/// </summary>
	public async Task<decimal> GetReservationRateAmount(StructuredReservationModel pRes, string pActiveTerminalID) {
	  try {
		SdhReservationModel res = await _restClient.WebApiCall<SdhReservationModel>($"GetReservation?pReservationID={pRes.ReservationID}", Method.Get);
		res = _mapper.Map(pRes, res);
		return await _restClient.WebApiCall<decimal>($"GetReservationRateAmount", res, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by transaction ID returning a bool.
	/// </summary>
	public async Task<bool> IsInvoiced(int pTranID) {
	  try {
		return await _restClient.WebApiCall<bool>($"IsInvoiced?pTranID={pTranID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Deserializes a List&lt;int&gt; and hands it back as IList&lt;int&gt;; the ID list is the
	/// body.
	/// </summary>
	public async Task<IList<int>> IsAllInvoiced(List<int> pTranIDs) {
	  try {
		return await _restClient.WebApiCall<List<int>>($"IsAllInvoiced", pTranIDs, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Posts the ID list and returns transaction models; it has the same shape as
	/// GetTransactionList but hits a separate route.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetTransactions(List<int> pTranIDs) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetTransactions", pTranIDs, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The venue ID list is the body; a bool comes back.
	/// </summary>
	public async Task<bool> ProcessCards(List<int> pVenueIds) {
	  try {
		return await _restClient.WebApiCall<bool>($"ProcessCards", pVenueIds, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Same body shape as ProcessCards, a venue ID list, aimed at a separate polling route.
	/// </summary>
	public async Task<bool> PollZapperPayments(List<int> pVenueIds) {
	  try {
		return await _restClient.WebApiCall<bool>($"PollZapperPayments", pVenueIds, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by expense type ID returning one expense type model.
	/// </summary>
	public async Task<SdlExpenseTypeModel> GetExpenseType(int pExpenseTypeID) {
	  try {
		return await _restClient.WebApiCall<SdlExpenseTypeModel>($"GetExpenseType?pExpenseTypeID={pExpenseTypeID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Levy counterpart of GetExpenseTaxInfos.
	/// </summary>
	public async Task<List<TaxInfo>> GetLevyTaxInfos(int pLevyID) {
	  try {
		return await _restClient.WebApiCall<List<TaxInfo>>($"GetLevyTaxInfos?pLevyID={pLevyID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns a LevyAmountTypes enum deserialized from the response.
	/// </summary>
	public async Task<LevyAmountTypes> GetLevyAmountType(int pLevyID) {
	  try {
		return await _restClient.WebApiCall<LevyAmountTypes>($"GetLevyAmountType?pLevyID={pLevyID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by reservation ID returning a decimal.
	/// </summary>
	public async Task<decimal> GetRefundReservationBalance(int pResID) {
	  try {
		return await _restClient.WebApiCall<decimal>($"GetRefundReservationBalance?pResID={pResID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by reservation ID returning refund records.
	/// </summary>
	public async Task<List<RefundTransactions>> GetRefundTransactionsByResID(int pResID) {
	  try {
		return await _restClient.WebApiCall<List<RefundTransactions>>($"GetRefundTransactionsByResID?pResID={pResID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// pIncludeProcessed is sent as True or False.
	/// </summary>
	public async Task<List<RefundTransactions>> GetRefundTransactions(bool pIncludeProcessed) {
	  try {
		return await _restClient.WebApiCall<List<RefundTransactions>>($"GetRefundTransactions?pIncludeProcessed={pIncludeProcessed}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Keyed by the payment transaction whose refunds are listed.
	/// </summary>
	public async Task<List<RefundTransactions>> GetRefundedTransactions(int pPaymentTranID) {
	  try {
		return await _restClient.WebApiCall<List<RefundTransactions>>($"GetRefundedTransactions?pPaymentTranID={pPaymentTranID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by reservation ID returning a bool.
	/// </summary>
	public async Task<bool> IsReservationFullyInvoiced(int pResID) {
	  try {
		return await _restClient.WebApiCall<bool>($"IsReservationFullyInvoiced?pResID={pResID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns levy info for a rate name; its output fits the pLevies parameter of
	/// GenerateLevyTransaction1.
	/// </summary>
	public async Task<List<RateLevyInfo>> GetLevies(int pRateNameID) {
	  try {
		return await _restClient.WebApiCall<List<RateLevyInfo>>($"GetLevies?pRateNameID={pRateNameID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The levy list is the body and eight scalars fill the query, including the decimal amount and
	/// the effective date cut to yyyy-MM-dd.
	/// </summary>
	public async Task<GenerateLevyTrans1Struct> GenerateLevyTransaction1(decimal pNewAccomAmount, int pQty, int pResID, int pProductID, DateTime pEffectiveDate, List<RateLevyInfo> pLevies, string pTerminalID, int pCategoryID, bool pIsMainCategory) {
	  try {
		return await _restClient.WebApiCall<GenerateLevyTrans1Struct>($"GenerateLevyTransaction1?pNewAccomAmount={pNewAccomAmount}&pQty={pQty}&pResID={pResID}&pProductID={pProductID}&pEffectiveDate={pEffectiveDate.ToString("yyyy-MM-dd")}&pTerminalID={pTerminalID}&pCategoryID={pCategoryID}&pIsMainCategory={pIsMainCategory}", pLevies, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The model is the body and the eight linking IDs and flags are query values; the saved model
	/// is returned.
	/// </summary>
	public async Task<SdhTransactionModel> SaveTransactionInterface(SdhTransactionModel pModel, int pAccID, int pResID, int pProdID, int pExpID, int pPayID, int pLevyID, bool pIsCashSale, int pUserID) {
	  try {
		return await _restClient.WebApiCall<SdhTransactionModel>($"SaveTransactionInterface?pAccID={pAccID}&pResID={pResID}&pProdID={pProdID}&pExpID={pExpID}&pPayID={pPayID}&pLevyID={pLevyID}&pIsCashSale={pIsCashSale}&pUserID={pUserID}", pModel, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Tax is computed by the server from the query values; note that the rate-name key is
	/// mRateNameID, not a p-prefixed name.
	/// </summary>
	public async Task<decimal> CalculateTax(bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDateEffective, int mRateNameID) {
	  try {
		return await _restClient.WebApiCall<decimal>($"CalculateTax?pIsLongStay={pIsLongStay}&pAmount={pAmount}&pTaxID={pTaxID}&pProductID={pProductID}&pDateEffective={pDateEffective.ToString("yyyy-MM-dd")}&mRateNameID={mRateNameID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET; the query lists pCancellationTransID before pConfID, which differs from the signature
	/// order but matches by key name.
	/// </summary>
	public async Task<bool> CreateCancellationFee(int pResID, int pAccountID, decimal pAmount, int pActiveUserID, string pTerminalID, int pConfID, int pCancellationTransID) {
	  try {
		return await _restClient.WebApiCall<bool>($"CreateCancellationFee?pResID={pResID}&pAccountID={pAccountID}&pAmount={pAmount}&pActiveUserID={pActiveUserID}&pTerminalID={pTerminalID}&pCancellationTransID={pCancellationTransID}&pConfID={pConfID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Reallocation is requested through GET with transaction, account and acting user.
	/// </summary>
	public async Task<bool> ReAllocateTransactionToDebtor(int pTransactionID, int pAccountID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"ReAllocateTransactionToDebtor?pTransactionID={pTransactionID}&pAccountID={pAccountID}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The refund is created through a GET carrying nine values, including the decimal amount and
	/// the original transaction ID.
	/// </summary>
	public async Task<bool> CreateRefund(int pResID, int pAccountID, int pContactID, decimal pAmount, int pRefundTypeID, int pActiveUserID, string pTerminalID, int pConfID, int pOriginalTranID) {
	  try {
		return await _restClient.WebApiCall<bool>($"CreateRefund?pResID={pResID}&pAccountID={pAccountID}&pContactID={pContactID}&pAmount={pAmount}&pRefundTypeID={pRefundTypeID}&pActiveUserID={pActiveUserID}&pTerminalID={pTerminalID}&pOriginalTranID={pOriginalTranID}&pConfID={pConfID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Posts the ProcessRefundStruct whole and returns a ResponseStruct.
	/// </summary>
	public async Task<ResponseStruct> ProcessPaymentRefund(ProcessRefundStruct pProcessRefund) {
	  try {
		return await _restClient.WebApiCall<ResponseStruct>($"ProcessPaymentRefund", pProcessRefund, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The only call here that passes a fourth argument to WebApiCall; the edited transactions are
	/// the body and seven values fill the query.
	/// </summary>
	public async Task<bool> SaveEditedTransactions(List<SdhTransactionModel> pTrans, int pResID, int pRateNameID, string pTerminalNo, bool pCommissionRecalc, int pQuoteID, int pQuoteOtherAccID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"SaveEditedTransactions?pResID={pResID}&pRateNameID={pRateNameID}&pTerminalNo={pTerminalNo}&pCommissionRecalc={pCommissionRecalc}&pQuoteID={pQuoteID}&pQuoteOtherAccID={pQuoteOtherAccID}&pActiveUserID={pActiveUserID}", pTrans, Method.Post, 1800000);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with reservation and acting user; returns a bool.
	/// </summary>
	public async Task<bool> UnAllocateAccommodation(int pResID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"UnAllocateAccommodation?pResID={pResID}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Adds a product ID to the UnAllocateAccommodation shape.
	/// </summary>
	public async Task<bool> AllocateAccommodation(int pResID, int pProductID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"AllocateAccommodation?pResID={pResID}&pProductID={pProductID}&pActiveUserID={pActiveUserID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET keyed only by reservation; returns a bool.
	/// </summary>
	public async Task<bool> UpdateBalances(int pResID) {
	  try {
		return await _restClient.WebApiCall<bool>($"UpdateBalances?pResID={pResID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// POST with a null body; all four values travel in the query.
	/// </summary>
	public async Task<bool> AllocateCreditNoteToReservation(int pResID, int pTranID, int pActiveUserID, string pTerminalID) {
	  try {
		return await _restClient.WebApiCall<bool>($"AllocateCreditNoteToReservation?pResID={pResID}&pTranID={pTranID}&pActiveUserID={pActiveUserID}&pTerminalID={pTerminalID}", null, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Sends the two balances as decimal query values next to the reservation ID.
	/// </summary>
	public async Task<bool> UpdateBalances1(int pResID, decimal pGuestBalance, decimal pAccountBalance) {
	  try {
		return await _restClient.WebApiCall<bool>($"UpdateBalances1?pResID={pResID}&pGuestBalance={pGuestBalance}&pAccountBalance={pAccountBalance}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET with transaction, user and invoice; returns a bool.
	/// </summary>
	public async Task<bool> ReversePaymentAllocation(int pTranID, int pUserID, int pInvID) {
	  try {
		return await _restClient.WebApiCall<bool>($"ReversePaymentAllocation?pTranID={pTranID}&pUserID={pUserID}&pInvID={pInvID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns an int product ID for the given transaction.
	/// </summary>
	public async Task<int> GetProductIDFromTransaction(int pTranID) {
	  try {
		return await _restClient.WebApiCall<int>($"GetProductIDFromTransaction?pTranID={pTranID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// pResID and pContactID default to -1, so callers that omit them send -1 in the query rather
	/// than leaving the keys out.
	/// </summary>
	public async Task<List<Invoice>> DoDebtorAllocations(int pTransactionID, decimal pTranAmount, int pAccID, int pResID = -1, int pContactID = -1) {
	  try {
		return await _restClient.WebApiCall<List<Invoice>>($"DoDebtorAllocations?pTransactionID={pTransactionID}&pTranAmount={pTranAmount}&pAccID={pAccID}&pResID={pResID}&pContactID={pContactID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The ReAllocateTransData is the body; the query key keeps the spelling
	/// pOrigionalReservationID.
	/// </summary>
	public async Task<bool> ReAllocateTransToBillingAccount(ReAllocateTransData pData, int pOrigionalReservationID, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"ReAllocateTransToBillingAccount?pOrigionalReservationID={pOrigionalReservationID}&pActiveUserID={pActiveUserID}", pData, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Posts the SplitTransData with the acting user in the query.
	/// </summary>
	public async Task<bool> SplitBillingAccountTransactions(SplitTransData pData, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"SplitBillingAccountTransactions?pActiveUserID={pActiveUserID}", pData, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Posts an empty List&lt;int&gt; as the body, so the request carries a JSON array with all
	/// real inputs in the query.
	/// </summary>
	public async Task<bool> ChangeGroupAllocation(int pGroupResID, bool pChargeMaster, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"ChangeGroupAllocation?pChargeMaster={pChargeMaster}&pGroupResID={pGroupResID}&pActiveUserID={pActiveUserID}", new List<int>(), Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// A null pIsActive interpolates as an empty value, as in LoadAllExpenseTypes.
	/// </summary>
	public async Task<List<LevyInfo>> LoadAllLevies(bool? pIsActive) {
	  try {
		return await _restClient.WebApiCall<List<LevyInfo>>($"LoadAllLevies?pIsActive={pIsActive}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by reservation ID returning a bool.
	/// </summary>
	public async Task<bool> IsAccommodationChargeInvoiced(int pResID) {
	  try {
		return await _restClient.WebApiCall<bool>($"IsAccommodationChargeInvoiced?pResID={pResID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET linking the two transaction IDs; returns a bool.
	/// </summary>
	public async Task<bool> SetBPayRefundIDOnTrans(int pBPayTranID, int pTranID) {
	  try {
		return await _restClient.WebApiCall<bool>($"SetBPayRefundIDOnTrans?pBPayTranID={pBPayTranID}&pTranID={pTranID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Refund flag, amount, fee and method all go in the query; the two amounts are decimals.
	/// </summary>
	public async Task<bool> SetMustRefundOnTrans(int pTranID, bool pMustRefund, decimal pRefundAmount, decimal pCancellationFee, int pRefundMethod) {
	  try {
		return await _restClient.WebApiCall<bool>($"SetMustRefundOnTrans?pTranID={pTranID}&pMustRefund={pMustRefund}&pRefundAmount={pRefundAmount}&pCancellationFee={pCancellationFee}&pRefundMethod={pRefundMethod}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// When pAddDates is false both ends of the range are overwritten before the request is built,
	/// so the caller's dates are ignored.
	/// </summary>
	public async Task<List<TipInfo>> GetTipTransactions(bool pTipPaid, bool pAddDates, DateTime pStartDate, DateTime pEndDate) {
	  try {
		// SqlDateTime.MinValue is the smallest SQL Server datetime; sending it for both ends,
		// together with pAddDates=False, gives the query fixed placeholder dates.
		if (!pAddDates) {
		  pStartDate = SqlDateTime.MinValue.Value;
		  pEndDate   = SqlDateTime.MinValue.Value;
		}
		// Both dates are cut to yyyy-MM-dd whether they came from the caller or from the
		// placeholder above.
		return await _restClient.WebApiCall<List<TipInfo>>($"GetTipTransactions?pTipPaid={pTipPaid}&pAddDates={pAddDates}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The tip transaction IDs are the body and the acting user is a query value.
	/// </summary>
	public async Task<bool> MarkTipsPaid(List<int> pTransactionIDs, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<bool>($"MarkTipsPaid?pActiveUserID={pActiveUserID}", pTransactionIDs, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Seven values go in the query, including pType as a plain int and three flags as True or
	/// False.
	/// </summary>
	public async Task<List<CustomInvoiceProformaTransaction>> GetCustomInvoiceProformaTransactions(int pType, int pResID, int pAccountID, int pContactID, bool pIsAccount, int pGroupResID, bool pIncludeInvoiced) {
	  try {
		return await _restClient.WebApiCall<List<CustomInvoiceProformaTransaction>>($"GetCustomInvoiceProformaTransactions?pType={pType}&pResID={pResID}&pAccountID={pAccountID}&pContactID={pContactID}&pIsAccount={pIsAccount}&pGroupResID={pGroupResID}&pIncludeInvoiced={pIncludeInvoiced}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by reservation ID returning a bool.
	/// </summary>
	public async Task<bool> ReservationHasExportedTransactions(int pReservationID) {
	  try {
		return await _restClient.WebApiCall<bool>($"ReservationHasExportedTransactions?pReservationID={pReservationID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// POST with a null body; the reservation, group and ignore-cancelled values ride in the query.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetActivitarTransactions(int pReservationID, bool pIsGroup, bool pIgnoreCancelled) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetActivitarTransactions?pReservationID={pReservationID}&pIsGroup={pIsGroup}&pIgnoreCancelled={pIgnoreCancelled}", null, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Posts the SaveIntTransactionData whole and returns a bool.
	/// </summary>
	public async Task<bool> SaveTelOrPosIntTransaction(SaveIntTransactionData pData) {
	  try {
		return await _restClient.WebApiCall<bool>($"SaveTelOrPosIntTransaction", pData, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Posts the LoadTranLayoutStruct and returns display rows in the same sTransDispInfo shape as
	/// GetTransactionLayout.
	/// </summary>
	public async Task<List<sTransDispInfo>> LoadLegacyTransactionLayout(LoadTranLayoutStruct pData) {
	  try {
		return await _restClient.WebApiCall<List<sTransDispInfo>>($"LoadLegacyTransactionLayout", pData, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The reason is URL-encoded before insertion, so text with spaces or ampersands reaches the
	/// server intact; the model is the body.
	/// </summary>
	public async Task<SdhTransactionModel> EditTransaction3(SdhTransactionModel pModel, string pReason, int pActiveUserID, bool pUpdateStock) {
	  try {
		return await _restClient.WebApiCall<SdhTransactionModel>($"EditTransaction3?pReason={HttpUtility.UrlEncode(pReason)}&pActiveUserID={pActiveUserID}&pUpdateStock={pUpdateStock}", pModel, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET keyed by tab ID returning transaction models.
	/// </summary>
	public async Task<List<SdhTransactionModel>> GetPosTableTransactionsWeb(int pPosTabID) {
	  try {
		return await _restClient.WebApiCall<List<SdhTransactionModel>>($"GetPosTableTransactionsWeb?pPosTabID={pPosTabID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// GET by account ID returning a decimal.
	/// </summary>
	public async Task<decimal> GetDebtorAgeingDebtorBalance(int pAccountID) {
	  try {
		return await _restClient.WebApiCall<decimal>($"GetDebtorAgeingDebtorBalance?pAccountID={pAccountID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Posts the DevicePaymentData and returns the device's response object.
	/// </summary>
	public async Task<DevicePaymentResponse> DoCardPayment(DevicePaymentData pData) {
	  try {
		return await _restClient.WebApiCall<DevicePaymentResponse>($"DoCardPayment", pData, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Sends the signature feedback and returns the same DevicePaymentResponse type as
	/// DoCardPayment.
	/// </summary>
	public async Task<DevicePaymentResponse> DoCardSignatureResult(CardDeviceSignatureFeedback pData) {
	  try {
		return await _restClient.WebApiCall<DevicePaymentResponse>($"DoCardSignatureResult", pData, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// Returns the status as a string for the given device ID.
	/// </summary>
	public async Task<string> GetCardMachineStatus(int pDeviceID) {
	  try {
		return await _restClient.WebApiCall<string>($"GetCardMachineStatus?pDeviceID={pDeviceID}", Method.Get);
	  } catch (Exception) {
	    throw;
	  }
	}
	
	
	/// <summary>
	/// The response is wrapped in TypedResponseStruct, so the updated transaction list comes back
	/// inside that wrapper rather than as a bare list.
	/// </summary>
	public async Task<TypedResponseStruct<List<SdhTransactionModel>>> UpdateTransactionsForMalawiESDTax(List<SdhTransactionModel> pTransactions, bool pIsRelief, bool pIsExport, int pActiveUserID) {
	  try {
		return await _restClient.WebApiCall<TypedResponseStruct<List<SdhTransactionModel>>>($"UpdateTransactionsForMalawiESDTax?pIsRelief={pIsRelief}&pIsExport={pIsExport}&pActiveUserID={pActiveUserID}", pTransactions, Method.Post);
	  } catch (Exception) {
	    throw;
	  }
	}

}
