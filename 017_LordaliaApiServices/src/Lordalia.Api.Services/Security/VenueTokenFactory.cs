using System.Security.Cryptography;
using System.Text;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json.Linq;

namespace Lordalia.Api.Services.Security
{
    /// <summary>
    ///     Venue bound tokens: an HS256 JWT over the venue ID, issuer, audience and issue/expiry times, signed with
    ///     the SHA-256 of the venue's signing key (the scheme of <see cref="VenueToken" />).
    /// </summary>
    public static class VenueTokenFactory
    {
        /// <summary>Issuer of the tokens this API sends to a venue server</summary>
        public const string CLOUD_ISSUER = "LordaliaCloud";

        /// <summary>Audience prefix of the tokens this API sends to a venue server ("Venue:{id}")</summary>
        public const string VENUE_AUDIENCE_PREFIX = "Venue:";

        private const int TOKEN_LIFETIME_MINUTES = 5;

        /// <summary>Tolerated clock difference between the machines, in seconds</summary>
        internal const int CLOCK_SKEW_SECONDS = 120;

        /// <summary>
        ///     The Authorization header ("Bearer …") carrying a token that proves this API acts for the venue, or
        ///     empty when the venue has no signing key.
        /// </summary>
        public static string BuildAuthorizationHeader(int pVenueID, string pSigningKey)
        {
            if (pVenueID <= 0 || string.IsNullOrWhiteSpace(pSigningKey))
                return string.Empty;

            return "Bearer " + BuildToken(pVenueID, pSigningKey, CLOUD_ISSUER, VENUE_AUDIENCE_PREFIX + pVenueID);
        }

        /// <summary>
        ///     A signed token for the venue.
        /// </summary>
        public static string BuildToken(int pVenueID, string pSigningKey, string pIssuer, string pAudience)
        {
            long lIssuedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var lPayload = new JObject
            {
                ["iss"] = pIssuer,
                ["aud"] = pAudience,
                ["venueId"] = pVenueID.ToString(),
                ["iat"] = lIssuedAt,
                ["nbf"] = lIssuedAt,
                ["exp"] = lIssuedAt + TOKEN_LIFETIME_MINUTES * 60
            };

            string lUnsigned = ToBase64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." +
                               ToBase64Url(Encoding.UTF8.GetBytes(lPayload.ToString(Newtonsoft.Json.Formatting.None)));

            return lUnsigned + "." + ToBase64Url(sign(lUnsigned, pSigningKey));
        }

        /// <summary>
        ///     Checks a token's signature with the venue's key and its claims: the venue, the issuer, the audience (when
        ///     given) and its time window.
        /// </summary>
        internal static bool IsValidToken(string pToken, int pVenueID, string pSigningKey, string pIssuer, string pAudience)
        {
            if (string.IsNullOrWhiteSpace(pToken) || pVenueID <= 0 || string.IsNullOrWhiteSpace(pSigningKey))
                return false;

            string lToken = pToken.Trim();
            if (lToken.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                lToken = lToken.Substring(7).Trim();

            string[] lParts = lToken.Split('.');
            if (lParts.Length != 3)
                return false;

            try
            {
                byte[] lExpected = sign(lParts[0] + "." + lParts[1], pSigningKey);
                byte[] lActual = FromBase64Url(lParts[2]);
                if (!CryptographicOperations.FixedTimeEquals(lExpected, lActual))
                    return false;

                JObject lHeader = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(lParts[0])));
                if (!string.Equals((string)lHeader["alg"], "HS256", StringComparison.Ordinal))
                    return false;

                JObject lPayload = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(lParts[1])));

                if ((string)lPayload["venueId"] != pVenueID.ToString())
                    return false;

                if (pIssuer != null && !string.Equals((string)lPayload["iss"], pIssuer, StringComparison.Ordinal))
                    return false;

                if (pAudience != null && !string.Equals((string)lPayload["aud"], pAudience, StringComparison.Ordinal))
                    return false;

                long lNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                long? lNotBefore = (long?)lPayload["nbf"];
                long? lExpires = (long?)lPayload["exp"];
                if (lExpires == null || lExpires.Value + CLOCK_SKEW_SECONDS < lNow)
                    return false;

                if (lNotBefore != null && lNotBefore.Value - CLOCK_SKEW_SECONDS > lNow)
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        private static byte[] sign(string pUnsignedToken, string pSigningKey)
        {
            using var lHmac = new HMACSHA256(VenueToken.DeriveSigningKey(pSigningKey));
            return lHmac.ComputeHash(Encoding.UTF8.GetBytes(pUnsignedToken));
        }

        internal static string ToBase64Url(byte[] pBytes)
        {
            return Convert.ToBase64String(pBytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        internal static byte[] FromBase64Url(string pText)
        {
            string lText = pText.Replace('-', '+').Replace('_', '/');
            switch (lText.Length % 4)
            {
                case 2: lText += "=="; break;
                case 3: lText += "="; break;
            }

            return Convert.FromBase64String(lText);
        }
    }
}
