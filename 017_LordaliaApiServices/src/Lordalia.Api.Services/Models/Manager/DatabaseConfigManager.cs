namespace Lordalia.Api.Services.Models.Manager
{
    /// <summary>
    ///     The API address (and its credentials and signing key) of a venue, as the cloud directory or the
    ///     registry gives it. The same shape as the integrations' <see cref="Infrastructure.Common.IntegrationsAPI.Models.DatabaseConfigManager" />.
    /// </summary>
    public class DatabaseConfigManager : Infrastructure.Common.IntegrationsAPI.Models.DatabaseConfigManager
    {
    }
}
