/*
 * Exposes HTTP GET endpoints that mostly hand their query parameters straight to static helpers
 * for quotes, rates, reservations, transactions, invoices, channel management and accounting
 * exports, and return their results unchanged. Venue-scoped calls take the venue from the shared
 * SdlCache.ActiveVenue rather than from the request, and several lists are served from SdlCache
 * without a database call. A few endpoints add their own logic: they turn exceptions into a false
 * result, build a ResponseStruct from an outcome and a message, filter transactions for a folio,
 * or chain several checks to decide whether a booking may be cancelled.
 */
#nullable disable
using Google.Authenticator;
using Infrastructure.Common.Enums;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using BelraBex;
using System.Data;
using WEBAPI.Attributes;

namespace WEBAPI.Controllers;
public partial class GetController : Controller
{
    #region Route Methods

    [HttpGet("UpdateConvertedQuoteToReservation")]
    public async Task<bool> UpdateConvertedQuoteToReservation(int pQuoteID, int pResID, int pUserID)
    {
        // Passes the quote, reservation and user IDs through unchanged and returns the helper's
        // boolean outcome.
        return await SdhQuote.UpdateConvertedQuoteToReservation(pQuoteID, pResID, pUserID);
    }

    [HttpGet("LoadAllRateNames")]
    public async Task<List<Infrastructure.Common.Models.SdhRateNameModel>> LoadAllRateNames(bool pIsActive)
    {
        // When pIsActive is true, only active rate names are loaded; when it is false,
        // LoadAll(false) is called instead, so false does not mean "inactive only".
        return pIsActive ? await SdhRateName.LoadAllActive() : await SdhRateName.LoadAll(false);
    }

    [HttpGet("GetMaxPaxPerProductType")]
    public List<Infrastructure.Common.Structs.RoomTypeMaxPax> GetMaxPaxPerProductType()
    {
        return SdhProductType.GetMaxPaxPerProductType();
    }

    [HttpGet("GetProductMaxPax")]
    public int GetProductMaxPax(int pProductID)
    {
        return SdhProduct.GetProductMaxPax(pProductID);
    }

    [HttpGet("GetAvailableProductTypes")]
    public async Task<List<Infrastructure.Common.Structs.AvailableProductType>> GetAvailableProductTypes(
        DateTime pStartDate, DateTime pEndDate, bool pIs24Hours)
    {
        // The venue comes from SdlCache.ActiveVenue, so the result depends on which venue is
        // active in the cache, not on anything the caller sends.
        return await SdlVenueInfo.GetAvailWizardProductTypes(SdlCache.ActiveVenue.VenueID, pStartDate, pEndDate, pIs24Hours);
    }

    [HttpGet("GetAvailableRooms")]
    public async Task<List<Infrastructure.Common.Structs.AllAvailableWizardRooms>> GetAvailableRooms(
        DateTime pStartDate, DateTime pEndDate, bool pIs24Hours)
    {
        // Uses the same cached active venue and date window as GetAvailableProductTypes, but
        // returns room-level rows instead of product types.
        return await SdlVenueInfo.GetAvailableWizardRooms(SdlCache.ActiveVenue.VenueID, pStartDate, pEndDate, pIs24Hours);
    }
    [HttpGet("CalculatePaymentsOnReservation")]
    public async Task<decimal> CalculatePaymentsOnReservation(int pResID, bool pAll, bool pInternetCCOnly)
    {
        // The two flags are forwarded as they are; CanCancelBooking calls the same helper with
        // pAll true and pInternetCCOnly false.
        return await SdhTransaction.CalcPaymentsOnReservation(pResID, pAll, pInternetCCOnly);
    }

    [HttpGet("getCreditCardReference")]
    public string getCreditCardReference(int pPaymentDeviceID, PayBayTransactionType pTransactionType, decimal pAmount, int pActiveUserID)
    {
        // Synchronous call that starts a transaction on the chosen payment device for the given
        // type and amount, and returns the string StartTransaction yields.
        return PayBayInterface.StartTransaction(pPaymentDeviceID, pTransactionType, pAmount, pActiveUserID);
    }

    [HttpGet("GetCommissionPercentage")]
    public async Task<double> GetCommissionPercentage(int pAccountID, int pRateNameID)
    {
        return await SdhAccountRates.GetCommPercentage(pAccountID, pRateNameID);
    }

    [HttpGet("GetExpenseCommissions")]
    public async Task<bool> GetExpenseCommissions(int pResID, int pActiveUserID)
    {
        // Builds the filter text by concatenating strings. The expense type is fixed at 2 and only
        // rows without a cancelling transaction count. For pResID 57 it gives " WHERE
        // ExpenseTypeID=2 AND Cancel_TransactionID IS NULL AND TransferedFrom_ReservationID=57".
        string vWhere = " WHERE ExpenseTypeID=" + 2.ToString() + " AND Cancel_TransactionID IS NULL AND TransferedFrom_ReservationID=" + pResID.ToString();
        // The result is true when at least one SdTransactions row matches the filter.
        var vExists = await DBUtils.Exists("SdTransactions", vWhere);
        return vExists;
    }

    [HttpGet("AutomateCorrespondenceActive")]
    public async Task<bool> AutomateCorrespondenceActive(bool pCheckStatus)
    {
        return (await BelraBex.AutomateCorrespondence.AutomateCorrespondenceActive(pCheckStatus));
    }

    [HttpGet("AutomateCorrespondence")]
    public async Task<bool> AutomateCorrespondence()
    {
        return await BelraBex.AutomateCorrespondence.AutomateCorrespondences();
    }

    [HttpGet("CancelContactTransactions")]
    public async Task<bool> CancelContactTransactions(int pResID, int pContactID, int pActiveUserID)
    {
        try
        {
            // Reaching the next line means the helper finished without throwing, so true means "no
            // exception", not a count of rows cancelled.
            await SdhTransaction.CancelContactTransactions(pResID, pContactID, pActiveUserID);
            return true;
        }
        catch (Exception e)
        {
            // Any exception is logged as an error under the active venue and _mURL and is then
            // swallowed, so the caller gets false instead of an error response.
            Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, _mURL, e);
            return false;
        }
    }

    [HttpGet("CancelAccountTransactions")]
    public async Task<bool> CancelAccountTransactions(int pResID, int pAccountID, int pActiveUserID)
    {
        try
        {
            // Same pattern as CancelContactTransactions, keyed by account instead of contact: true
            // when no exception is thrown, otherwise the error is logged and false is returned.
            await SdhTransaction.CancelAccountTransactions(pResID, pAccountID, pActiveUserID);
            return true;
        }
        catch (Exception e)
        {
            Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, _mURL, e);
            return false;
        }
    }

    [HttpGet("CalculateDepositOnReservation")]
    public async Task<decimal> CalculateDepositOnReservation(int pResID, int pContactID, int pAccountID)
    {
        return await SdhTransaction.CalcDepositsOnReservation(pResID, pContactID, pAccountID);
    }

    [HttpGet("GetForexDate")]
    public async Task<DateTime> GetForexDate()
    {
        return await SdlVenueInfo.GetForexDate();
    }

    [HttpGet("ChangeGroupVals")]
    public async Task<bool> ChangeGroupVals(int pResID, int pGroupResID, string pField, int pVal, bool pChange, int pActiveUserID)
    {
        // pField and pVal are passed through without checks; the helper decides which group values
        // change and whether pChange applies.
        return await SdhGroupReservation.ChangeGroupVals(pResID, pGroupResID, pField, pVal, pChange, pActiveUserID);
    }

    [HttpGet("GetConferenceReservations")]
    public async Task<List<Infrastructure.Common.Models.SdhReservationModel>> GetConferenceReservations(int pConfID)
    {
        // Always passes true as the second argument, so callers cannot choose the other mode of
        // GetConfResers.
        return await SdhReservation.GetConfResers(pConfID, true);
    }

    [HttpGet("GetDefaultReservationRateNameID")]
    public async Task<int> GetDefaultReservationRateNameID(int pAccountID)
    {
        // Same call as GetDefaultReservationAccountRateNameID, so both routes return the same
        // value for the same account.
        return await GarletorAccount.GetDefaultReservationRateNameID(pAccountID);
    }

    [HttpGet("IsDisableCancelRooms")]
    public async Task<bool> IsDisableCancelRooms(int pConfID)
    {
        return await SdhReservation.IsDisableCancelRooms(pConfID);
    }
    [HttpGet("LoadDiscountReasons")]
    public async Task<List<Infrastructure.Common.Structs.DiscountReasons>> LoadDiscountReasons(bool pInclInActive)
    {
        return await SdlExpenseType.LoadDiscountReasons(pInclInActive);
    }

    [HttpGet("GetExpenseTaxInfos")]
    public List<Infrastructure.Common.Structs.TaxInfo> GetExpenseTaxInfos(int pExpenseTypeID)
    {
        return SdhTaxes.GetExpenseTaxInfos(pExpenseTypeID);
    }

    [HttpGet("CommissionInvoiced")]
    public async Task<int> CommissionInvoiced(int pOtherAccID, int pRateNameID, int pReservationID)
    {
        // Returns the helper's integer result as it is; the endpoint does not interpret it.
        return await SdhInvoice.CommissionInvoiced(pOtherAccID, pRateNameID, pReservationID);
    }

    [HttpGet("MoveInvoice")]
    public async Task<bool> MoveInvoice(int pInvID, int pActiveUserID)
    {
        return await SdhInvoice.MoveInvoice(pInvID, pActiveUserID);
    }

    [HttpGet("GetInvoiceIDOnReservation")]
    public async Task<int> GetInvoiceIDOnReservation(int pResID, bool pOnAccount)
    {
        return await SdhInvoice.GetInvoiceIDOnReservation(pResID, pOnAccount);
    }

    [HttpGet("IsReservationTransactionInvoiced")]
    public async Task<bool> IsReservationTransactionInvoiced(int pReservationID, int pGroupReservationFolio, int pConfResID)
    {
        // The same invoiced check is reused by CanCancelBooking as its second gate.
        return await SdhInvoice.IsResTransInvoiced(pReservationID, pGroupReservationFolio, pConfResID);
    }

    [HttpGet("GetCommissionDeducted")]
    public async Task<bool> GetCommissionDeducted(int pAccountID, int pRateNameID)
    {
        return await SdhAccountRates.GetCommDeducted(pAccountID, pRateNameID);
    }

    [HttpGet("CancelAllTransactions")]
    public async Task<bool> CancelAllTransactions(int pResID, bool pIsGroup, string pReason, int pActiveUserID, bool pNotPayments)
    {
        return await SdhTransaction.CancelAllTransactions(pResID, pIsGroup, pReason, pActiveUserID, pNotPayments);
    }

    [HttpGet("LoadInvoice")]
    public SdhInvoice LoadInvoice()
    {
        // Takes no input and returns a newly constructed SdhInvoice, so the client gets whatever
        // the parameterless constructor sets up.
        return new SdhInvoice();
    }

    [HttpGet("MustRefundReservation")]
    public async Task<bool> MustRefundReservation(int pResID, bool pForAccount)
    {
        return await SdhTransaction.MustRefundReservation(pResID, pForAccount);
    }

    [HttpGet("GetDefaultReservationAccountRateNameID")]
    public async Task<int> GetDefaultReservationAccountRateNameID(int pAccountID)
    {
        // Duplicate route: it calls the same GarletorAccount method as
        // GetDefaultReservationRateNameID.
        return await GarletorAccount.GetDefaultReservationRateNameID(pAccountID);
    }

    [HttpGet("GetContactTitleSurname")]
    public async Task<string> GetContactTitleSurname(int pContactID)
    {
        return await SdlContact.GetTitleSurname(pContactID);
    }
    [HttpGet("LoadAllExpenseTypes")]
    public List<Infrastructure.Common.Models.SdlExpenseTypeModel> LoadAllExpenseTypes(bool? pIsActive)
    {
        // A null pIsActive returns the cached expense types as held by SdlCache. A value filters
        // on an exact IsActive match, so false returns only inactive types and the LINQ ToList
        // builds a new list.
        if (!pIsActive.HasValue)
            return (SdlCache.ExpenseTypes);
        else
            return SdlCache.ExpenseTypes.Where(l => l.IsActive == pIsActive.Value).ToList();
    }

    [HttpGet("CalculateReservationBalance")]
    public decimal CalculateReservationBalance(int pResID)
    {
        // Synchronous, unlike most endpoints here, so the balance is computed on the request
        // thread.
        return SdhTransaction.CalcReservationBalance(pResID);
    }

    [HttpGet("CalculateBalanceOnGroup")]
    public decimal CalculateBalanceOnGroup(int pResID)
    {
        return SdhTransaction.CalcBalanceOnGroup(pResID);
    }

    [HttpGet("LoadAllPaymentDevices")]
    public List<Infrastructure.Common.Models.SdlPaymentDevicesModel> LoadAllPaymentDevices()
    {
        // Served from the cache, so devices added after the cache was filled appear only once
        // SdlCache holds them.
        return SdlCache.PaymentDevices;
    }

    [HttpGet("LoadAllCurrencies")]
    public List<Infrastructure.Common.Models.SdhCurrencyModel> LoadAllCurrencies()
    {
        return SdlCache.Currencies;
    }

    [HttpGet("LoadPaymentTypeCurrencies")]
    public List<Infrastructure.Common.Models.SdhCurrencyModel> LoadPaymentTypeCurrencies()
    {
        return SdhCurrency.LoadPaymentTypeCurrencies();
    }


    [HttpGet("CalculateReservationContactAccountBalance")]
    public decimal CalculateReservationContactAccountBalance(int pResID, int pContactID, int pAccountID, bool pReturnContactBalance)
    {
        return SdhTransaction.CalcReservationContactAccountBalance(pResID, pContactID, pAccountID, pReturnContactBalance);
    }

    [HttpGet("LoadTransaction")]
    public Infrastructure.Common.Models.SdhTransactionModel LoadTransaction(TransactionTypes pTranType)
    {
        // Builds a transaction model in memory for the active venue and the requested type, and
        // returns it to the client as a starting template.
        return new Infrastructure.Common.Models.SdhTransactionModel(SdlCache.ActiveVenue.VenueID, pTranType);
    }

    [HttpGet("GetFilterTransactionArray")]
    public async Task<List<Infrastructure.Common.Models.SdhTransactionModel>> GetFilterTransactionArray(int pReservationID, int pGroupReservationFolio, bool pIsGuest, int pContactID, int pAccountID)
    {
        // The empty list is only a placeholder; one of the two branches below always replaces it.
        var vTransArray = new List<Infrastructure.Common.Models.SdhTransactionModel>();
        // A positive group folio loads the whole group's transactions with the group flag true.
        // Zero or a negative value falls back to the single reservation with the flag false. For
        // example, folio 0 with reservation 812 loads by 812.
        if (pGroupReservationFolio > 0)
            vTransArray = await SdhTransaction.GetReservationGroupTransactions(pGroupReservationFolio, true);
        else
            vTransArray = await SdhTransaction.GetReservationGroupTransactions(pReservationID, false);
        // The loaded set is then narrowed by reservation, guest or account side, contact and
        // account, with the last filter argument fixed to false.
        return SdhTransactionLayout.FilterTransArray(vTransArray, pReservationID, pIsGuest, pContactID, pAccountID, false);
    }

    [HttpGet("GetFilterTransactionArray1")]
    public async Task<List<Infrastructure.Common.Models.SdhTransactionModel>> GetFilterTransactionArray1(int pReservationID, int pGroupReservationFolio, InvoiceType pInvoiceType, int pContactID, int pAccountID)
    {
        var vTransArray = new List<Infrastructure.Common.Models.SdhTransactionModel>();
        // Same loading rule as GetFilterTransactionArray: a positive folio loads the group,
        // otherwise the single reservation is loaded.
        if (pGroupReservationFolio > 0)
            vTransArray = await SdhTransaction.GetReservationGroupTransactions(pGroupReservationFolio, true);
        else
            vTransArray = await SdhTransaction.GetReservationGroupTransactions(pReservationID, false);
        // This overload filters by invoice type instead of a guest flag and passes two fixed false
        // arguments.
        return SdhTransactionLayout.FilterTransArray(vTransArray, pReservationID, pInvoiceType, pContactID, pAccountID, false, false);
    }

    [HttpGet("DeleteGalleryImages")]
    public async Task<Infrastructure.Common.Structs.ResponseStruct> DeleteGalleryImages(int pVenueID, int pChannelPropertyID)
    {
        var vResult = new Infrastructure.Common.Structs.ResponseStruct();
        // The response echoes the channel property ID so the caller can match the result to its
        // request.
        vResult.ID = pChannelPropertyID;
        var vDeleted = await ChannelManagement.ChannelProperty.DeleteGalleryImages(pVenueID, pChannelPropertyID);
        vResult.Result = vDeleted;
        // MessageText is set whatever the outcome, so callers must check Result before showing it.
        vResult.MessageText = "Error uploading gallery images";
        return vResult;
    }

    [HttpGet("GetBDCPromotions")]
    public async Task<List<Infrastructure.Common.PMS2WEB.Models.BDCPromotionModel>> GetBDCPromotions(int pVenueID, int pChannelPropertyID)
    {
        return await ChannelManagement.Channels.BookingsCom.GetBDCPromotions(pVenueID, pChannelPropertyID);
    }

    [HttpGet("GetBDCOpportunities")]
    public async Task<List<Infrastructure.Common.PMS2WEB.Models.BDCOpportunityModel>> GetBDCOpportunities(int pVenueID, int pChannelPropertyID)
    {
        return await ChannelManagement.Channels.BookingsCom.GetBDCOpportunities(pVenueID, pChannelPropertyID);
    }

    [HttpGet("GetChannelDiscounts")]
    public List<ChannelManagement.Classes.ChannelDiscount> GetChannelDiscounts(int pVenueID, int pChannelID, int pChannelPropertyID)
    {
        // The error text from the out parameter is dropped, so a failure reaches the caller only
        // through the list that comes back.
        return ChannelManagement.Channels.BookingsCom.GetChannelDiscounts(pVenueID, pChannelID, pChannelPropertyID, out string vErrMessage);
    }

    [HttpGet("GetRoomTypeDescriptions")]
    public List<ChannelManagement.Classes.RoomTypeDescription> GetRoomTypeDescriptions(int pVenueID, int pChannelID, int pProductTypeID)
    {
        // As with GetChannelDiscounts, vErrMessage is discarded and only the list is returned.
        return ChannelManagement.Channels.BookingsCom.GetRoomTypeDescriptions(pVenueID, pChannelID, pProductTypeID, out string vErrMessage);
    }

    [HttpGet("GetRoomTypeExpectations")]
    public List<ChannelManagement.Classes.RoomTypeExpectation> GetRoomTypeExpectations(int pVenueID, int pChannelID, int pChannelPropertyID, int pProductTypeID)
    {
        // Same discard pattern; the caller sees only the expectations list.
        return ChannelManagement.Channels.BookingsCom.GetRoomTypeExpectations(pVenueID, pChannelID, pChannelPropertyID, pProductTypeID, out string vErrMessage);
    }

    [HttpGet("GetLanguages")]
    public async Task<List<Infrastructure.Common.PMS2WEB.Models.OnlineLanguageModel>> GetLanguages()
    {
        return await ChannelManagement.Channels.Lordalia.GetLanguages();
    }

    [HttpGet("GetAirbnbCancelReasons")]
    public async Task<List<ChannelManagement.Classes.AirbnbCancelReason>> GetAirbnbCancelReasons(int pVenueID, string pWebResNumber)
    {
        // Passes a fixed -1 for the channel argument, so only the venue and the web reservation
        // number vary per request.
        return await ChannelManagement.Channels.BookingsCom.GetAirbnbCancelReasons(pVenueID, -1, pWebResNumber);
    }

    [HttpGet("GetSerialPortNames")]
    public string[] GetSerialPortNames()
    {
        // Lists the serial port names as seen by the process running this API.
        return BelraBex.Utils.GetSerialPortNames();
    }

    [HttpGet("RemoveRoomsFromChannel")]
    public Infrastructure.Common.Structs.ResponseStruct RemoveRoomsFromChannel(int pVenueID, int pChannelID, int pChannelPropertyID)
    {
        // The helper reports success through its return value and an explanation through
        // vMessageText.
        bool vRemoved = ChannelManagement.Rooms.RemoveRoomsFromChannel(pVenueID, pChannelID, pChannelPropertyID, out string vMessageText);
        // A default message is used only when removal failed and the helper gave no text; on
        // success an empty message is left as it is.
        if (!vRemoved && string.IsNullOrEmpty(vMessageText))
            vMessageText = "Rooms could not be removed.";
        // ID is always -1 here, unlike DeleteGalleryImages, which echoes the property ID.
        var vResult = new Infrastructure.Common.Structs.ResponseStruct() { ID = -1, Result = vRemoved, MessageText = vMessageText, CaptionText = "Result" };
        return vResult;
    }

    [HttpGet("GetRevCentreGLCodes")]
    public async Task<List<Infrastructure.Common.Models.SdlGLCodeModel>> GetRevCentreGLCodes()
    {
        return await SdlGLCode.GetRevCentreGLCodes();
    }

    [HttpGet("GetGLMapping")]
    public async Task<JObject> GetGLMapping(int pUserID)
    {
        JObject vMapping = new JObject();
        (_, vMapping, _) = await SdlAccountingExports.UpdateMapping(pUserID, vMapping);
        return vMapping;
    }

    [HttpGet("GetAccountingData")]
    public async Task<JObject> GetAccountingData(int pAccountingType, int pExportID)
    {
        var vData = await SdlAccountingExports.GetAccountingData(pAccountingType, pExportID);
        return vData;
    }

    [HttpGet("GetAccountCategories")]
    public List<Infrastructure.Common.Structs.AccountingCategory> GetAccountCategories()
    {
        // The error text is passed by ref but never read afterwards, so the caller receives only
        // the categories.
        string vErrMessage = "";
        return SdlAccountingExports.GetAccountCategories(ref vErrMessage);
    }

    [HttpGet("GetAnalysisMappings")]
    public Infrastructure.Common.Structs.AnalysisMappings GetAnalysisMappings() 
    { 
        return SdlAccountingExports.GetAnalysisMappings(); 
    }

    [HttpGet("LoadRevCentreMapping")]
    public async Task<List<Infrastructure.Common.Structs.RevCentreMappingModel>> LoadRevCentreMapping() 
    { 
        return await SdlAccountingExports.LoadRevCentreMapping(); 
    }

    [HttpGet("ListDayEnds")]
    public async Task<List<Infrastructure.Common.Structs.DayEndModel>> ListDayEnds() 
    { 
        return await GarletorMonthEnds.ListDayEnds(); 
    }

    [HttpGet("ListDayEndTransactions")]
    public async Task<List<Infrastructure.Common.Structs.DayEndTransactionModel>> ListDayEndTransactions(int pDayEndNo) 
    {
        // pDayEndNo picks which day end's transactions are listed; valid numbers come from
        // ListDayEnds.
        return await GarletorMonthEnds.ListDayEndTransactions(pDayEndNo);
    }

    [HttpGet("CanCancelBooking")]
    public async Task<bool> CanCancelBooking(int pReservationID, int pGroupFolio, int pConfResID)
    {
        // The first gate is that an inactive reservation can never be cancelled here, and the
        // remaining checks are skipped.
        var vIsActive = await SdhReservation.GetIsActiveStatus(pReservationID);
        if (!vIsActive)
            return false;
        // The second gate: if any transaction on the reservation, its group folio or its
        // conference is invoiced, cancelling is refused.
        if (await SdhInvoice.IsResTransInvoiced(pReservationID, pGroupFolio, pConfResID))
            return false;
        // The third gate uses all payments with pInternetCCOnly false. Any non-zero total blocks
        // cancelling; for example, 150.00 returns false and 0 lets the request through.
        if (await SdhTransaction.CalcPaymentsOnReservation(pReservationID, true, false) != 0M)
            return false;
        // True only when the reservation is active, nothing is invoiced and the payment total is
        // zero.
        return true;
    }

    #endregion
}
