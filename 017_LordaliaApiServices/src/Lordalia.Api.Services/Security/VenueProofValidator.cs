using Infrastructure.Common.Utilities;

namespace Lordalia.Api.Services.Security
{
    /// <summary>
    ///     Validates the x-venue-token a venue's own programs send (<see cref="VenueToken.Create" />): signed with the
    ///     venue's key, issued by "Venue:{id}" for the Lordalia cloud, and still in its time window.
    /// </summary>
    public static class VenueProofValidator
    {
        public static bool IsValidProof(string pProof, int pVenueID, string pSigningKey)
        {
            return VenueTokenFactory.IsValidToken(pProof, pVenueID, pSigningKey,
                VenueToken.ISSUER_PREFIX + pVenueID, VenueToken.AUDIENCE);
        }
    }
}
