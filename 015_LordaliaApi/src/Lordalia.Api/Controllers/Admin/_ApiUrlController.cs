/*
 * Exposes admin CRUD for ApiUrl records on the apis path, with the HTTP verb choosing the action.
 * Each action builds a fresh ApiUrlBuilder from the injected data factory and mapper and returns
 * the builder's result unchanged.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.DTOs.Admin;
using Lordalia.Domain.DTOs.Other;
using Lordalia.Domain.Interfaces;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;

namespace Lordalia.Api.Controllers.Admin;

[ApiController]
[Route(@"")]
public class _ApiUrlController : _BaseController
{
    private IDataFactory _context;
    private IMapper _mapper;

    /// <summary>
    /// Both dependencies come from dependency injection and are handed on to every builder the
    /// actions create.
    /// </summary>
    public _ApiUrlController(IDataFactory context, IMapper mapper)
    {
        _context = context;
        _mapper = mapper;
    }
    
    [LordaliaAuthorize]
    [Route(@"apis")]
    [HttpGet]
    public List<ApiUrl> Get()
    {
        // Passes -1 to the builder's Get and returns the list it produces without filtering.
        IApiUrl lBuilder = new ApiUrlBuilder(_context, _mapper);
        List<ApiUrl> lDatabaseApiCfgs = lBuilder.Get(-1);
        return lDatabaseApiCfgs;
    }
    
    [LordaliaAuthorize]
    [Route(@"apis")]
    [HttpPost]
    public ResponseResult Add(ApiUrl apiUrl)
    {
        // A body that fails to bind arrives as null; then no builder is created and a default
        // ResponseResult is returned.
        if (apiUrl != null)
        {
            IApiUrl lBuilder = new ApiUrlBuilder(_context, _mapper);
            ResponseResult lResult = lBuilder.Insert(apiUrl);
            return lResult;
        }
        return new ResponseResult();
    }
    
    [LordaliaAuthorize]
    [Route(@"apis")]
    [HttpPut]
    public ResponseResult Update(ApiUrl apiUrl)
    {
        if (apiUrl != null)
        {
            IApiUrl lBuilder = new ApiUrlBuilder(_context, _mapper);
            ResponseResult lResult = lBuilder.Update(apiUrl);
            return lResult;
        }
        return new ResponseResult();
    }
    
    [LordaliaAuthorize]
    [Route(@"apis")]
    [HttpDelete]
    public ResponseResult Delete(ApiUrl apiUrl)
    {
        if (apiUrl != null)
        {
            IApiUrl lBuilder = new ApiUrlBuilder(_context, _mapper);
            ResponseResult lResult = lBuilder.Delete(apiUrl);
            return lResult;
        }
        return new ResponseResult();
    }
}
