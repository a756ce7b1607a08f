/*
 * Forwards front-desk requests for invoice setup, cash-ups, room blocking and guest online-account
 * activation to a web API through the injected ICommunicationWrapper. Each method builds a
 * relative endpoint path named after the operation and appends its scalar arguments as a query
 * string. Where a method also has a list or data object, it passes that as the body with
 * Method.Post. The result of WebApiCall<T> is returned as it comes back. The only state is the two
 * fields set in the constructor, so the methods need no particular call order.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;

namespace Lordalia.Api.Services.Builders;
public class FrontDeskWebServiceBuilder
{
    private IMapper _mapper;
    /// <summary>
    /// Every method sends its request through this wrapper, passing only a path and query with no
    /// scheme or host.
    /// </summary>
    private ICommunicationWrapper _restClient;

    /// <summary>
    /// Neither dependency is checked for null here. A null restClient would only fail, with a
    /// NullReferenceException, when the first method runs.
    /// </summary>
    public FrontDeskWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
    {
        _mapper = mapper;
        _restClient = restClient;
    }

    /// <summary>
    /// Bools are interpolated with bool.ToString, so pIsQuote set to true is sent as pIsQuote=True.
    /// Both IDs are always sent, whatever pIsQuote is.
    /// </summary>
    public async Task<List<sTransDispInfo>> LoadInvoiceSetupDataOnRes(int pResID, int pQuoteID, bool pIsQuote)
    {
        try
        {
            return await _restClient.WebApiCall<List<sTransDispInfo>>($"LoadInvoiceSetupDataOnRes?pResID={pResID}&pQuoteID={pQuoteID}&pIsQuote={pIsQuote}");
        }
        catch (Exception)
        {
            // A bare throw rethrows the caught exception with its original stack trace, so callers
            // see exactly what WebApiCall threw. Every try/catch in this class works the same way.
            throw;
        }
    }

    /// <summary>
    /// Takes no parameters, so the request carries only the endpoint name and nothing describing a
    /// layout.
    /// </summary>
    public async Task<bool> SaveInvoiceLayout()
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"SaveInvoiceLayout");
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<InvoiceSetupDoNotSummarizeModel>> RefreshInvoiceSetupDoNotSummarise()
    {
        try
        {
            return await _restClient.WebApiCall<List<InvoiceSetupDoNotSummarizeModel>>($"RefreshInvoiceSetupDoNotSummarise");
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// pProduct goes out as True or False beside the venue ID. The result list is typed for
    /// products or categories alike.
    /// </summary>
    public async Task<List<AddDoNotSummariseProdOrCat>> AddProdOrCatInvoiceSetupDoNotSummarise(bool pProduct,int pVenueID)
    {
        try
        {
            return await _restClient.WebApiCall<List<AddDoNotSummariseProdOrCat>>($"AddProdOrCatInvoiceSetupDoNotSummarise?pProduct={pProduct}&pVenueID={pVenueID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> DoNotSummariseAddSave(bool pProduct, int pID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"DoNotSummariseAddSave?pProduct={pProduct}&pID={pID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<UsersModel>> LoadCashUpUsers(int pUserID)
    {
        try
        {
            return await _restClient.WebApiCall<List<UsersModel>>($"LoadCashUpUsers?pUserID={pUserID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// The terminal numbers are passed as the body with Method.Post, while the user and cash-up IDs
    /// travel in the query string. LoadTurnOverAmounts splits its arguments the same way.
    /// </summary>
    public async Task<List<CashupContentRevenueModel>> LoadCashUpTransactions(int pUserID, int pCashUpID, List<string> pTerminalNos)
    {
        try
        {
            return await _restClient.WebApiCall<List<CashupContentRevenueModel>>($"LoadCashUpTransactions?pUserID={pUserID}&pCashUpID={pCashUpID}", pTerminalNos, Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<CashUpTurnoverModel> LoadTurnOverAmounts(int pUserID, List<string> pTerminalNos)
    {
        try
        {
            return await _restClient.WebApiCall<CashUpTurnoverModel>($"LoadTurnOverAmounts?pUserID={pUserID}", pTerminalNos , Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> CashupButtonEnabled(int pUserID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"CashupButtonEnabled?pUserID={pUserID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// The whole CashUpManagementData object is the body, and the path has no query string.
    /// PrintCashupTransSubItemData and LoadSummarizedUserCashUps follow the same pattern.
    /// </summary>
    public async Task<List<CashupManagementUsers>> loadCashUpManagement(CashUpManagementData pData)
    {
        try
        {
            return await _restClient.WebApiCall<List<CashupManagementUsers>>($"loadCashUpManagement", pData, Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<TransCashupItem>> PrintCashupTransSubItemData(CashupSubRowPostingData pSubRowData)
    {
        try
        {
            return await _restClient.WebApiCall<List<TransCashupItem>>($"PrintCashupTransSubItemData", pSubRowData, Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// pType is interpolated into the query without escaping, so it must not contain URL-reserved
    /// characters such as &amp; or =. The current list is posted as the body.
    /// </summary>
    public async Task<bool> RemoveDoNotSummariseInvoice(int pID, string pType, List<InvoiceSetupDoNotSummarizeModel> pList)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"RemoveDoNotSummariseInvoice?pID={pID}&pType={pType}", pList, Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// The selected users are the body. The single-user flag and both user IDs are query values,
    /// with the flag rendered as True or False.
    /// </summary>
    public async Task<CashUpMessageResponseStruct> GetCashupMessage(List<UsersModel> pUsersSelected, bool pSingleUser, int pActiveUserID, int pUserID)
    {
        try
        {
            return await _restClient.WebApiCall<CashUpMessageResponseStruct>($"GetCashupMessage?pSingleUser={pSingleUser}&pActiveUserID={pActiveUserID}&pUserID={pUserID}", pUsersSelected , Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// pActiveTerminalID is also a raw string in the query, so the same rule on reserved characters
    /// applies. The users to check are posted as the body.
    /// </summary>
    public async Task<bool> CashupExistsOnDifferentTerminal(List<UsersModel> pUsers, string pActiveTerminalID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"CashupExistsOnDifferentTerminal?pActiveTerminalID={pActiveTerminalID}", pUsers, Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// pTotalCashOnHand is formatted by string interpolation, which uses the current culture. A
    /// value of 1250.50 becomes 1250.50 where the decimal separator is a dot, but 1250,50 where it
    /// is a comma.
    /// </summary>
    public async Task<List<CashupResponseStruct>> PerformCashup(int pActiveUserID, List<UsersModel> pUsers, decimal pTotalCashOnHand)
    {
        try
        {
            return await _restClient.WebApiCall<List<CashupResponseStruct>>($"PerformCashup?pActiveUserID={pActiveUserID}&pTotalCashOnHand={pTotalCashOnHand}", pUsers , Method.Post );
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// pDate is sent with its time to the second in yyyy-MM-dd HH:mm:ss form, unlike
    /// LoadHistoryCashups, which keeps only the date.
    /// </summary>
    public async Task<bool> AnyOutstandingCashups(int pUserID, DateTime pDate)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"AnyOutstandingCashups?pUserID={pUserID}&pDate={pDate.ToString("yyyy-MM-dd HH:mm:ss")}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// The list of user IDs is the only payload, and the answer is one bool for the whole list.
    /// </summary>
    public async Task<bool> ConsolidateCashupPosCheck(List<int> pUserIDs)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"ConsolidateCashupPosCheck", pUserIDs , Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Nothing is cached in this class: each call makes a fresh request, and the string comes
    /// straight from the endpoint.
    /// </summary>
    public async Task<string> getFirstandLastNameFromCache(int pUserID)
    {
        try
        {
            return await _restClient.WebApiCall<string>($"getFirstandLastNameFromCache?pUserID={pUserID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<string> GetCashupLabel(int pUserID, int pCashUpID)
    {
        try
        {
            return await _restClient.WebApiCall<string>($"GetCashupLabel?pUserID={pUserID}&pCashUpID={pCashUpID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<CashUpManagementDetailedStruct>> loadDetailedCashUpManagement(int pCashUpID)
    {
        try
        {
            return await _restClient.WebApiCall<List<CashUpManagementDetailedStruct>>($"loadDetailedCashUpManagement?pCashUpID={pCashUpID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Every filter, including pIgnore, is sent on every call. The dates are cut to yyyy-MM-dd, so
    /// a pToDate at 00:00 and one at 23:59 on the same day produce the same request.
    /// </summary>
    public async Task<List<HistoryCashupModel>> LoadHistoryCashups(bool pIgnore, int pCashUpSearchID, int pUserIDSearch, DateTime pFromDate, DateTime pToDate)
    {
        try
        {
            return await _restClient.WebApiCall<List<HistoryCashupModel>>($"LoadHistoryCashups?pIgnore={pIgnore}&pCashUpSearchID={pCashUpSearchID}&pUserIDSearch={pUserIDSearch}&pFromDate={pFromDate.ToString("yyyy-MM-dd")}&pToDate={pToDate.ToString("yyyy-MM-dd")}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<CashUpManagementReportData>> LoadSummarizedUserCashUps(CashUpManagementReportParams pData)
    {
        try
        {
            return await _restClient.WebApiCall<List<CashUpManagementReportData>>($"LoadSummarizedUserCashUps", pData , Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// The call deserialises into List&lt;CashOnHandModel&gt;, which is returned through the IList
    /// interface. The object behind it is still that List.
    /// </summary>
    public async Task<IList<CashOnHandModel>> PopulateCashOnHand()
    {
        try
        {
            return await _restClient.WebApiCall<List<CashOnHandModel>>($"PopulateCashOnHand");
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// pFloatAmount is interpolated with the current culture, as in PerformCashup, so its decimal
    /// separator depends on the machine's settings.
    /// </summary>
    public async Task<bool> UpdateFloatAmount(decimal pFloatAmount, int pUserID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"UpdateFloatAmount?pFloatAmount={pFloatAmount}&pUserID={pUserID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<SearchUserComboModel>> loadCashupSearchUserComboBox()
    {
        try
        {
            return await _restClient.WebApiCall<List<SearchUserComboModel>>($"loadCashupSearchUserComboBox");
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<SearchUserComboModel>> loadCashupManagementUsers()
    {
        try
        {
            return await _restClient.WebApiCall<List<SearchUserComboModel>>($"loadCashupManagementUsers");
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Returns a ResponseStruct rather than a bool, so the caller receives the endpoint's whole
    /// reply for the logout check.
    /// </summary>
    public async Task<ResponseStruct> LoggingOutDoCashupCheck(int pUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ResponseStruct>($"LoggingOutDoCashupCheck?pUserID={pUserID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// An enum interpolates as its member name, so pType is sent by name, not by numeric value.
    /// </summary>
    public async Task<List<CasualSaleOption>> GetCasualSaleOptions(CasualSalesType pType)
    {
        try
        {
            return await _restClient.WebApiCall<List<CasualSaleOption>>($"GetCasualSaleOptions?pType={pType}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// pCurrentApp goes out by enum name, and both dates keep their time to the second.
    /// GetBlockedRooms builds the same query against a different endpoint.
    /// </summary>
    public async Task<List<BlockableRoom>> GetBlockableRooms(DateTime pStartDate, DateTime pEndDate, ShAppTypes pCurrentApp, int pVenueID)
    {
        try
        {
            return await _restClient.WebApiCall<List<BlockableRoom>>($"GetBlockableRooms?pStartDate={pStartDate.ToString("yyyy-MM-dd HH:mm:ss")}&pEndDate={pEndDate.ToString("yyyy-MM-dd HH:mm:ss")}&pCurrentApp={pCurrentApp}&pVenueID={pVenueID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<BlockedReservation>> GetBlockedRooms(DateTime pStartDate, DateTime pEndDate, ShAppTypes pCurrentApp, int pVenueID)
    {
        try
        {
            return await _restClient.WebApiCall<List<BlockedReservation>>($"GetBlockedRooms?pStartDate={pStartDate.ToString("yyyy-MM-dd HH:mm:ss")}&pEndDate={pEndDate.ToString("yyyy-MM-dd HH:mm:ss")}&pCurrentApp={pCurrentApp}&pVenueID={pVenueID}");
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// The rooms are the body, and the app type and acting user are in the query. The list type is
    /// the one GetBlockedRooms returns, so its results can be passed back here.
    /// </summary>
    public async Task<bool> SaveBlockedRooms(List<BlockedReservation> pBlockedRooms, ShAppTypes pCurrentApp, int pActiveUserID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"SaveBlockedRooms?pCurrentApp={pCurrentApp}&pActiveUserID={pActiveUserID}", pBlockedRooms , Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> SaveCashupPayments(List<UserCashupPayments> pCashupUserPayments, int pCashupID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"SaveCashupPayments?pCashupID={pCashupID}", pCashupUserPayments, Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// The rooms to move are posted as the body. The new range, the user and pCheckTimes go in the
    /// query, with the dates carrying their time to the second.
    /// </summary>
    public async Task<bool> ChangeBlockedRoomsDates(List<BlockedReservation> pBlockedRooms, DateTime pFromDate, DateTime pToDate, int pActiveUserID, bool pCheckTimes)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"ChangeBlockedRoomsDates?pFromDate={pFromDate.ToString("yyyy-MM-dd HH:mm:ss")}&pToDate={pToDate.ToString("yyyy-MM-dd HH:mm:ss")}&pActiveUserID={pActiveUserID}&pCheckTimes={pCheckTimes}", pBlockedRooms, Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Takes the same BlockedReservation list as SaveBlockedRooms and ChangeBlockedRoomsDates, with
    /// only the acting user in the query.
    /// </summary>
    public async Task<bool> RemoveBlockedRooms(List<BlockedReservation> pBlockedRooms, int pActiveUserID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"RemoveBlockedRooms?pActiveUserID={pActiveUserID}", pBlockedRooms , Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// The whole parameter object is posted. The returned guest list has the type that
    /// GoaSendActivations and EGuestSendActivations accept.
    /// </summary>
    public async Task<List<GuestOnlineAccountGuestsStruct>> GoaLoadAllInHouseGuests(GuestOnlineAccountGuestsParams pData)
    {
        try
        {
            return await _restClient.WebApiCall<List<GuestOnlineAccountGuestsStruct>>($"GoaLoadAllInHouseGuests", pData , Method.Post );
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<ResponseStruct> GoaSendActivations(List<GuestOnlineAccountGuestsStruct> pGuests, int pActiveUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ResponseStruct>($"GoaSendActivations?pActiveUserID={pActiveUserID}", pGuests, Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Same arguments and body layout as GoaSendActivations; only the endpoint name differs.
    /// </summary>
    public async Task<ResponseStruct> EGuestSendActivations(List<GuestOnlineAccountGuestsStruct> pGuests, int pActiveUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ResponseStruct>($"EGuestSendActivations?pActiveUserID={pActiveUserID}", pGuests, Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<DayEndInfoStruct>> GetCashupManagementDayEndList()
    {
        try
        {
            return await _restClient.WebApiCall<List<DayEndInfoStruct>>($"GetCashupManagementDayEndList");
        }
        catch (Exception)
        {
            throw;
        }
    }
}
