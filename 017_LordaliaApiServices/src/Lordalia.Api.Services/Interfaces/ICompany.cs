/*
 * Contract for listing companies by company code, and for inserting or deleting entries keyed by
 * venue ID.
 */
using Lordalia.Domain.DTOs.Admin;
using Lordalia.Domain.DTOs.Other;

namespace Lordalia.Api.Services.Interfaces
{
    public interface ICompany
    {
        List<Company> Get(int companyCode);
        ResponseResult Insert(int pVenueID, string pVenueName, string pUrl);
        ResponseResult Delete(int pVenueID);
    }
}
