/*
 * Contract that lists database configuration entries for a company code and reports whether that
 * code has a valid URL.
 */
using Lordalia.Api.Services.Models.Manager;

namespace Lordalia.Api.Services.Interfaces
{
    public interface IDatabaseConfigManagerBuilder
    {
        List<DatabaseConfigManager> GetUrls(int companyCode);
        bool HasValidUrl(int companyCode);
    }
}
