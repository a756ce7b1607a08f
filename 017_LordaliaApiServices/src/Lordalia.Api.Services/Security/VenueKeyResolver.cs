using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Api.Services.Utility;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Services.Security
{
    /// <summary>
    ///     The signing key of a venue. Hosted, it is the SigningKey of the venue's row in the cloud directory
    ///     (dbo.authAPISel, cached with the venue URL under url_{id}); self hosted, the venue's registry value.
    ///     Empty when the venue has none provisioned.
    /// </summary>
    public static class VenueKeyResolver
    {
        /// <summary>
        ///     The key as far as it is known without reading the directory: from the cached venue URL entry, else
        ///     (self hosted) from the registry.
        /// </summary>
        public static string Resolve(int pVenueID)
        {
            if (pVenueID <= 0)
                return string.Empty;

            if (MemoryCacher.GetValue($"url_{pVenueID}") is DatabaseConfigManager lConfig && !string.IsNullOrWhiteSpace(lConfig.SigningKey))
                return lConfig.SigningKey.Trim();

            if (!Methods.IsHosted())
                return VenueToken.GetSigningKey(pVenueID, VenueKeySource.LocalRegistry) ?? string.Empty;

            return string.Empty;
        }

        /// <summary>
        ///     The key, loading the venue's entry from the cloud directory (or the registry) when it is not cached yet.
        /// </summary>
        public static string ResolveWithLoad(IDataFactory pDataFactory, int pVenueID)
        {
            if (pVenueID <= 0)
                return string.Empty;

            string lKey = Resolve(pVenueID);
            if (!string.IsNullOrWhiteSpace(lKey) || pDataFactory == null)
                return lKey;

            try
            {
                List<DatabaseConfigManager> lConfigs = new DatabaseConfigManagerBuilder(pDataFactory).GetUrls(pVenueID);
                if (lConfigs != null && lConfigs.Count > 0 && !string.IsNullOrWhiteSpace(lConfigs[0].SigningKey))
                    return lConfigs[0].SigningKey.Trim();
            }
            catch (Exception ex)
            {
                LoggerService.WriteLog(pVenueID, LordaliaLogType.Debug, "The venue signing key could not be loaded", ex);
            }

            return string.Empty;
        }
    }
}
