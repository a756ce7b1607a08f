/*
 * Acts as a client for a remote tax web API. Each public method builds a relative endpoint path,
 * puts its arguments in the query string, and awaits the injected communication wrapper's generic
 * WebApiCall. The generic argument sets the type of the result. Calls that carry only scalar
 * arguments pass Method.Get; calls that also send a list of tax IDs or a TaxInfo pass it as a body
 * with Method.Post. The only state is the two constructor-injected dependencies, so methods can be
 * called in any order, and every catch block rethrows, so wrapper failures reach the caller
 * unchanged.
 */
using AutoMapper;
using Infrastructure.Common.Structs;
using RestSharp;

namespace Lordalia.Api.Services.Builders;

public class TaxesWebServiceBuilder
{
    private IMapper _mapper;
    /// <summary>
    /// Every method routes through this wrapper, handing it a relative path, an optional body and a
    /// RestSharp HTTP method.
    /// </summary>
    private Communication.ICommunicationWrapper _restClient;

    /// <summary>
    /// Both dependencies are stored as given; nothing here checks them for null.
    /// </summary>
    public TaxesWebServiceBuilder(IMapper mapper, Communication.ICommunicationWrapper restClient)
    {
        _mapper = mapper;
        _restClient = restClient;
    }

    public async Task<int> GetProductTaxID(int pProductID)
    {
        try
        {
            return await _restClient.WebApiCall<int>($"GetProductTaxID?pProductID={pProductID}", Method.Get);
        }
        catch (Exception)
        {
            // A bare throw keeps the original stack trace, so catching here changes nothing about
            // what the caller sees.
            throw;
        }
    }

    public async Task<int> GetRuleDays(int pTaxID)
    {
        try
        {
            return await _restClient.WebApiCall<int>($"GetRuleDays?pTaxID={pTaxID}", Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> ReservationTaxIDsSelected(int pResID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"ReservationTaxIDsSelected?pResID={pResID}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    public async Task<bool> QuoteTaxIDsSelected(int pQuoteID, int pProductID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>($"QuoteTaxIDsSelected?pQuoteID={pQuoteID}&pProductID={pProductID}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    public async Task<List<TaxInfo>> LoadAllTaxes()
    {
        try
        {
            return await _restClient.WebApiCall<List<TaxInfo>>($"LoadAllTaxes", Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<int>> GetLevyTaxIDs(int pLevyID)
    {
        try
        {
            return await _restClient.WebApiCall<List<int>>($"GetLevyTaxIDs?pLevyID={pLevyID}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    public async Task<TaxInfo> SaveTaxInfo(int pTaxID, TaxInfo pTaxInfo, int pActiveUserID)
    {
        try
        {
            // The TaxInfo object goes in the POST body, while the tax ID and acting user travel in
            // the query string.
            return await _restClient.WebApiCall<TaxInfo>($"SaveTaxInfo?pTaxID={pTaxID}&pActiveUserID={pActiveUserID}", pTaxInfo, Method.Post);
        }
        catch (ApplicationException)
        {
            throw;
        }
    }

    public async Task<List<TaxInfo>> GetTaxInfos(int pProductTypeID, int pReservationID, Boolean pIsMainCategory)
    {
        try
        {
            // The bool is interpolated through ToString, so the query carries True or False, for
            // example pIsMainCategory=True.
            return await _restClient.WebApiCall<List<TaxInfo>>($"GetTaxInfos?pProductTypeID={pProductTypeID}&pReservationID={pReservationID}&pIsMainCategory={pIsMainCategory}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    public async Task<bool> UpdateTaxPercentages(DateTime pDate, int pTaxID, string pNewTaxPercentage, string pNewLongTaxPercentage, int pActiveUserID)
    {
        try
        {
            // The yyyy-MM-dd format sends only the date part of pDate, dropping the time of day.
            // The two percentage strings are inserted as they are.
            return await _restClient.WebApiCall<bool>($"UpdateTaxPercentages?pDate={pDate:yyyy-MM-dd}&pTaxID={pTaxID}&pNewTaxPercentage={pNewTaxPercentage}&pNewLongTaxPercentage={pNewLongTaxPercentage}&pActiveUserID={pActiveUserID}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    public async Task<List<int>> GetReservationTaxIDs(int pResID)
    {
        try
        {
            return await _restClient.WebApiCall<List<int>>($"GetReservationTaxIDs?pResID={pResID}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    public async Task<List<TaxInfo>> GetQuoteTaxIDs(int pQuoteID, int pProductID)
    {
        try
        {
            // Unlike the other ID getters, this endpoint is deserialized into TaxInfo objects
            // rather than plain integers.
            return await _restClient.WebApiCall<List<TaxInfo>>($"GetQuoteTaxIDs?pQuoteID={pQuoteID}&pProductID={pProductID}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    public async Task<List<int>> GetTaxIDs(int pProductTypeID, Boolean pIsMainCategory)
    {
        try
        {
            return await _restClient.WebApiCall<List<int>>($"GetTaxIDs?pProductTypeID={pProductTypeID}&pIsMainCategory={pIsMainCategory}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    public async Task<Boolean> PutTaxes(int pProductTypeID, bool pIsMainCategory, List<int> pTaxIDs)
    {
        try
        {
            // The tax ID list is the POST body; the product type and category flag ride in the
            // query string.
            return await _restClient.WebApiCall<bool>($"PutTaxes?pProductTypeID={pProductTypeID}&pIsMainCategory={pIsMainCategory}", pTaxIDs, Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> SaveQuoteTaxes(int pQuoteID, int pProdID, List<int> taxIDs, bool pSaveForGroup)
    {
        try
        {
            // The IDs go in the body, and pSaveForGroup is sent as True or False in the query.
            return await _restClient.WebApiCall<bool>($"SaveQuoteTaxes?pQuoteID={pQuoteID}&pProdID={pProdID}&pSaveForGroup={pSaveForGroup}", taxIDs, Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }

    public async Task<bool> SaveReservationTaxes(int pResID, List<int> pTaxIDs, bool pIsGroup)
    {
        try
        {
            // pTaxIDs forms the request body, and the reservation ID and group flag form the
            // query.
            return await _restClient.WebApiCall<bool>($"SaveReservationTaxes?pResID={pResID}&pIsGroup={pIsGroup}", pTaxIDs, Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }

    public async Task<List<ProductTypeTaxInfo>> GetProductTypeTaxes()
    {
        try
        {
            // Takes no arguments, so the path is the bare endpoint name with no query string.
            return await _restClient.WebApiCall<List<ProductTypeTaxInfo>>($"GetProductTypeTaxes", Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }
}
