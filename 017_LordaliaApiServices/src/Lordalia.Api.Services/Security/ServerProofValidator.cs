using Infrastructure.Common.Utilities;

namespace Lordalia.Api.Services.Security
{
    /// <summary>
    ///     Validates the x-server-token a venue's Server sends: the venue token scheme, signed with the venue's key,
    ///     issued by "Server:{id}" for the Lordalia cloud, and still in its time window.
    /// </summary>
    public static class ServerProofValidator
    {
        public const string ISSUER_PREFIX = "Server:";

        public static bool IsValidProof(string pProof, int pVenueID, string pSigningKey)
        {
            return VenueTokenFactory.IsValidToken(pProof, pVenueID, pSigningKey,
                ISSUER_PREFIX + pVenueID, VenueToken.AUDIENCE);
        }
    }
}
