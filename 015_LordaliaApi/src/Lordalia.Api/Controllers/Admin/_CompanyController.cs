/*
 * Manages companies and their signing keys. Listing and adding go through CompanyBuilder, and keys
 * are stored through ApiUrlBuilder. SaveVenueSigningKey instead resolves the venue's configured
 * API path and forwards the key to that remote webservice through a wrapper built by the injected
 * factory delegate.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Utility;
using Lordalia.Domain.DTOs.Other;
using Lordalia.Domain.Interfaces;
using Lordalia.Domain.DTOs.Admin;

namespace Lordalia.Api.Controllers.Admin;

[ApiController]
[Route(@"")]
public class _CompanyController : _BaseController
{
    private IDataFactory _context;
    private readonly IMapper _mapper;
    /// <summary>
    /// Builds a communication wrapper from the HTTP client factory, an API path and a venue id;
    /// getAnonWebService calls it once per request.
    /// </summary>
    private readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
    private readonly IHttpClientFactory _httpClientFactory;

    public _CompanyController(IDataFactory context, IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory)
    {
        _context = context;
        _mapper = mapper;
        _restClientFactory = restClientFactory;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Webservice client for the API path configured for the venue. Returns null when no API path is configured.
    /// </summary>
    private UtilsWebserviceBuilder getAnonWebService(int pVenueID)
    {
        IDatabaseConfigManagerBuilder lDBConfigMgr = new DatabaseConfigManagerBuilder(_context);
        List<DatabaseConfigManager> lDbCfgMngs = lDBConfigMgr.GetUrls(pVenueID);
        
        if (lDbCfgMngs == null || lDbCfgMngs.Count <= 0) return null;

        // Only the first returned configuration is used; any further entries are ignored.
        DatabaseConfigManager lDBConfigManager = lDbCfgMngs[0];
        
        // A configuration without an ApiPath yields no client, and the caller treats null as
        // failure.
        if(string.IsNullOrEmpty(lDBConfigManager.ApiPath))return null;
        
        ICommunicationWrapper lRestClientWrapper = _restClientFactory(_httpClientFactory, lDBConfigManager.ApiPath, pVenueID);
        
        UtilsWebserviceBuilder lAnonWebService = new UtilsWebserviceBuilder(_mapper, lRestClientWrapper);
        
        return lAnonWebService;
    }

    [LordaliaAuthorize]
    [Route(@"company")]
    [HttpGet]
    public List<Company> Get()
    {
        ICompany lBuilder = new CompanyBuilder(_context, _mapper);
        List<Company> lCompanies = lBuilder.Get(-1);
        return lCompanies;
    }

    /// <summary>
    /// Venue id, name and URL are query values; only the optional signing key comes from the body.
    /// </summary>
    [Route(@"company")]
    [HttpPost]
    public ResponseResult Add(int pVenueID, string pVenueName, string pUrl, [FromBody] string pSigningKey = null)
    {
        if (pVenueName != null && pVenueID > 0)
        {
            // Drops the cache entry keyed url_{pVenueID}, e.g. url_7 for venue 7, before the
            // company is deleted or inserted.
            string lKey = $"url_{pVenueID}";
            MemoryCacher.Delete(lKey);

            ICompany lBuilder = new CompanyBuilder(_context, _mapper);
            // An empty or null URL turns the call into a delete and returns its result; no signing
            // key is stored in that case.
            if (string.IsNullOrEmpty(pUrl))
            {
                return lBuilder.Delete(pVenueID);
            }

            ResponseResult lResult = lBuilder.Insert(pVenueID, pVenueName, pUrl);
            // The key is saved with overwrite false and its result is discarded, so the response
            // reflects only the insert.
            if (!string.IsNullOrWhiteSpace(pSigningKey))
            {
                new ApiUrlBuilder(_context, _mapper).SaveSigningKey(pVenueID, pSigningKey, false);
            }
            return lResult;
        }

        // A null name or a venue id of zero or less fails without touching the cache or database.
        return new ResponseResult { Id = -1, Description = "Failed" };
    }

    /// <summary>
    /// Sends the signing key to the webservice configured for the venue. Auth via service key.
    /// </summary>
    [Route(@"SaveVenueSigningKey")]
    [HttpPost]
    [ServiceKeyAuthorize]
    public async Task<ResponseResult> SaveVenueSigningKey(int pVenueID, [FromBody] string pSigningKey)
    {
        // Rejects a non-positive venue id or a blank key before any database or network work.
        if (pVenueID <= 0 || string.IsNullOrWhiteSpace(pSigningKey))
            return new ResponseResult { Id = -1, Description = "Failed" };

        UtilsWebserviceBuilder lAnonWebService = getAnonWebService(pVenueID);
        if (lAnonWebService == null)
            return new ResponseResult { Id = -1, Description = "Failed" };

        bool lSuccess = await lAnonWebService.SaveVenueSigningKey(pSigningKey);
        // Id is 1 with "Successfully" when the webservice reports success, otherwise -1 with
        // "Failed".
        return new ResponseResult { Id = lSuccess ? 1 : -1, Description = lSuccess ? "Successfully" : "Failed" };
    }

    /// <summary>
    /// Creates or updates the signing key of a venue in the database. Auth via service key.
    /// </summary>
    [Route(@"UpdateVenueSigningKey")]
    [HttpPost]
    [ServiceKeyAuthorize]
    public ResponseResult UpdateVenueSigningKey(int pVenueID, [FromBody] string pSigningKey, bool pOverwrite = true)
    {
        if (pVenueID <= 0 || string.IsNullOrWhiteSpace(pSigningKey))
            return new ResponseResult { Id = -1, Description = "Failed" };
        // Unlike Add, this defaults to overwriting an existing key, and the builder's result is
        // returned as is.
        return new ApiUrlBuilder(_context, _mapper).SaveSigningKey(pVenueID, pSigningKey, pOverwrite);
    }

    /// <summary>
    /// Returns the signing key of a venue for signature validation. Auth via service key.
    /// </summary>
    [Route(@"GetVenueSigningKey")]
    [HttpGet]
    [ServiceKeyAuthorize]
    public string GetVenueSigningKey(int pVenueID)
    {
        // Invalid ids and missing keys both yield an empty string, so callers cannot tell them
        // apart.
        if (pVenueID <= 0) return string.Empty;
        var lSigningKey = Lordalia.Api.Services.Security.VenueKeyResolver.ResolveWithLoad(_context, pVenueID);
        return lSigningKey ?? string.Empty;
    }
}
