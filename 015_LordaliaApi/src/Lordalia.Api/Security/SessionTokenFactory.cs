/*
 * Issue encodes a JSON payload as base64url, signs that text with HMAC-SHA256 and returns
 * "ls1.{body}.{signature}". Verify reverses this in order: prefix, signature, then expiry, and
 * only then rebuilds a LoginSession. Both derive the HMAC key from the same setting through
 * signingKey, so changing the setting voids every token already issued.
 */
using System.Security.Cryptography;
using System.Text;
using Lordalia.Domain.DTOs.Other;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace Lordalia.Api.Security
{
    /// <summary>
    /// Session tokens this API issues at sign in: the user, venue, role and expiry, signed with HMAC-SHA256 under
    /// the Security:SessionTokenKey setting. Without that setting no token is issued and none verifies.
    /// </summary>
    public static class SessionTokenFactory
    {
        public const string KEY_SETTING = "Security:SessionTokenKey";
        public const string LIFETIME_SETTING = "Security:SessionTokenHours";
        private const string PREFIX = "ls1.";
        private const int DEFAULT_LIFETIME_HOURS = 12;

        /// <summary>
        /// A signed token for the session, or empty when no key is configured.
        /// </summary>
        public static string Issue(IConfiguration pConfiguration, LoginSession pSession)
        {
            byte[] lKey = signingKey(pConfiguration);
            // A session whose venue ID is 0 or less gets no token at all.
            if (lKey == null || pSession == null || pSession.SessionLordaliaVenueID <= 0)
                return string.Empty;

            // A missing, non-numeric, zero or negative setting falls back to 12 hours; a setting
            // of "8" gives exp = iat + 28800.
            int lHours = int.TryParse(pConfiguration[LIFETIME_SETTING], out int lValue) && lValue > 0 ? lValue : DEFAULT_LIFETIME_HOURS;
            long lIssuedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var lPayload = new JObject
            {
                ["uid"] = pSession.SessionLordaliaUserID,
                ["vid"] = pSession.SessionLordaliaVenueID,
                ["role"] = pSession.Role ?? "User",
                ["sid"] = Guid.NewGuid().ToString("N"),
                ["iat"] = lIssuedAt,
                ["exp"] = lIssuedAt + lHours * 3600L
            };

            // The signature covers the base64url text rather than the raw JSON, so Verify can
            // check it before decoding anything.
            string lBody = toBase64Url(Encoding.UTF8.GetBytes(lPayload.ToString(Newtonsoft.Json.Formatting.None)));
            return PREFIX + lBody + "." + toBase64Url(sign(lKey, lBody));
        }

        /// <summary>
        /// The session a token carries, or null when it is not one of ours, is forged or has expired.
        /// </summary>
        public static LoginSession Verify(IConfiguration pConfiguration, string pToken)
        {
            byte[] lKey = signingKey(pConfiguration);
            if (lKey == null || string.IsNullOrEmpty(pToken) || !pToken.StartsWith(PREFIX, StringComparison.Ordinal))
                return null;

            // Base64url text contains no dots, so a genuine token splits into exactly the body and
            // the signature.
            string[] lParts = pToken.Substring(PREFIX.Length).Split('.');
            if (lParts.Length != 2)
                return null;

            try
            {
                // A signature of the wrong length simply compares unequal; text that is not valid
                // base64 throws and ends in the catch below.
                if (!CryptographicOperations.FixedTimeEquals(sign(lKey, lParts[0]), fromBase64Url(lParts[1])))
                    return null;

                JObject lPayload = JObject.Parse(Encoding.UTF8.GetString(fromBase64Url(lParts[0])));
                // A payload without exp makes this cast throw, which also yields null; a token
                // expiring in the current second still passes.
                long lExpires = (long)lPayload["exp"];
                if (lExpires < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                    return null;

                // SessionDateTime carries the expiry converted to the server's local time, not the
                // moment of sign in.
                return new LoginSession
                {
                    SessionLordaliaUserID = (int)lPayload["uid"],
                    SessionLordaliaVenueID = (int)lPayload["vid"],
                    Role = (string)lPayload["role"],
                    SessionToken = pToken,
                    SessionStatus = "Successful",
                    SessionDateTime = DateTimeOffset.FromUnixTimeSeconds(lExpires).LocalDateTime
                };
            }
            catch
            {
                return null;
            }
        }

        private static byte[] signingKey(IConfiguration pConfiguration)
        {
            string lKey = pConfiguration?[KEY_SETTING];
            // Hashing the trimmed setting turns a secret of any length into a 32-byte key and
            // ignores surrounding whitespace.
            return string.IsNullOrWhiteSpace(lKey) ? null : SHA256.HashData(Encoding.UTF8.GetBytes(lKey.Trim()));
        }

        private static byte[] sign(byte[] pKey, string pBody)
        {
            using var lHmac = new HMACSHA256(pKey);
            return lHmac.ComputeHash(Encoding.UTF8.GetBytes(pBody));
        }

        private static string toBase64Url(byte[] pBytes)
        {
            return Convert.ToBase64String(pBytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] fromBase64Url(string pText)
        {
            string lText = pText.Replace('-', '+').Replace('_', '/');
            // The stripped padding is restored from the length: a 32-byte signature encodes to 44
            // characters, 43 once "=" is trimmed, and 43 % 4 = 3 adds one "=" back. A remainder of
            // 1 cannot occur in valid input and makes the decode throw.
            switch (lText.Length % 4)
            {
                case 2: lText += "=="; break;
                case 3: lText += "="; break;
            }

            return Convert.FromBase64String(lText);
        }
    }
}
