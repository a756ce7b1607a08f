/*
 * Contract for listing, inserting, updating and deleting ApiUrl records by company code, and for
 * saving a signing key with an overwrite flag that defaults to false.
 */
using Lordalia.Domain.DTOs.Admin;
using Lordalia.Domain.DTOs.Other;

namespace Lordalia.Api.Services.Interfaces
{
    public interface IApiUrl
    {
        List<ApiUrl> Get(int companyCode);
        ResponseResult Insert(ApiUrl apiUrl);
        ResponseResult Update(ApiUrl apiUrl);
        ResponseResult Delete(ApiUrl apiUrl);
        ResponseResult SaveSigningKey(int companyCode, string signingKey, bool overwrite = false);
    }
}
