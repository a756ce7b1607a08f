/*
 * Stores and reads per-company API entries (a name and a value) and a signing key through
 * ApiUrlDao, turning the DataTables it returns into DTOs. Each method opens its own DAO over the
 * shared data factory and disposes it on return, so no state is kept between calls. Get and Insert
 * go through AutoMapper. Update, Delete and SaveSigningKey read an "output" column from the first
 * row, where 1 means success.
 */
using System.Data;

using AutoMapper;

using Lordalia.Api.Services.DAO;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.DTOs.Admin;
using Lordalia.Domain.DTOs.Other;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Services.Builders;

public class ApiUrlBuilder : IApiUrl
{
    private IDataFactory _dataFactory;

    private readonly IMapper _mapper;

    public ApiUrlBuilder(IDataFactory dataFactory, IMapper mapper)
    {
        _dataFactory = dataFactory;
        _mapper = mapper;
    }

    public List<ApiUrl> Get(int companyCode)
    {
        using ApiUrlDao dao = new(_dataFactory);
        return _mapper.Map<List<ApiUrl>>(dao.Get(companyCode));
    }

    public ResponseResult Insert(ApiUrl apiUrl)
    {
        using ApiUrlDao dao = new(_dataFactory);
        // FirstOrDefault yields null when the mapped list is empty, so callers must handle a null
        // response.
        return _mapper.Map<List<ResponseResult>>(dao.Insert(apiUrl.CompanyCode, apiUrl.ApiName, apiUrl.ApiValue))
            .FirstOrDefault();
    }

    public ResponseResult Update(ApiUrl apiUrl)
    {
        ResponseResult response= new ResponseResult();
        using ApiUrlDao dao = new(_dataFactory);
        using var results = dao.Update(apiUrl.CompanyCode, apiUrl.ApiName, apiUrl.ApiValue);
        // With no table or no rows, the default ResponseResult is returned unchanged.
        if (results != null && results.Rows.Count > 0)
        {
            var result = results.Rows[0];
            response.Id = Convert.ToInt32(result["output"]);
            response.Description = response.Id == 1 ? "Successful" : "Failed";
            
        }
        return response;
    }

    public ResponseResult Delete(ApiUrl apiUrl)
    {
        ResponseResult result = new ResponseResult();
        using ApiUrlDao dao = new(_dataFactory);
        using var results = dao.Delete(apiUrl.CompanyCode, apiUrl.ApiName);

        // Rows[0] is read without a row-count check, so an empty table throws here. The success
        // text is "Successfully", while Update uses "Successful".
        if (results.Rows[0].Field<int>("output") != 1)
        {
            result.Id = results.Rows[0].Field<int>("output");
            result.Description = "Failed";
        }
        else
        {
            result.Id = results.Rows[0].Field<int>("output");
            result.Description = "Successfully";
        }
        
        return result;

    }

    public ResponseResult SaveSigningKey(int companyCode, string signingKey, bool overwrite = false)
    {
        ResponseResult result = new ResponseResult();
        // Example: companyCode 0, or a key made only of spaces, returns Id -1 without touching the
        // database.
        if (companyCode <= 0 || string.IsNullOrWhiteSpace(signingKey))
        {
            result.Id = -1;
            result.Description = "Failed";
            return result;
        }

        using ApiUrlDao dao = new(_dataFactory);
        // The key is trimmed before it is stored, and overwrite is passed through as given.
        using var results = dao.UpdateSigningKey(companyCode, signingKey.Trim(), overwrite);
        if (results != null && results.Rows.Count > 0)
        {
            result.Id = results.Rows[0].Field<int>("output");
            result.Description = result.Id == 1 ? "Successfully" : "Failed";
            return result;
        }

        result.Id = -1;
        result.Description = "Failed";
        return result;
    }
}
