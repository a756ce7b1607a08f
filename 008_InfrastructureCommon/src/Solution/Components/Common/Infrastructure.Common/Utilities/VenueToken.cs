/*
 * Issues short-lived JWT-shaped tokens signed with HMAC-SHA256 that identify a venue, for the
 * x-venue-token header. Create gets the venue's key through GetSigningKey, which first checks a
 * locked in-memory cache. On a miss it reads the local machine registry or calls the
 * CloudKeyFetcher delegate, then caches the result for a set time. BuildToken assembles header and
 * claims and signs them with a key hashed by DeriveSigningKey. Lookup and signing failures give an
 * empty token instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Infrastructure.Common.Enums;
using Microsoft.Win32;

namespace Infrastructure.Common.Utilities
{
    public static class VenueToken
    {
        public const string HEADER_NAME = "x-venue-token";
        /// <summary>
        /// Prefixed to the venue ID to form the iss claim, so venue 42 gives Venue:42.
        /// </summary>
        public const string ISSUER_PREFIX = "Venue:";
        /// <summary>
        /// Written unchanged into the aud claim of every token.
        /// </summary>
        public const string AUDIENCE = "LordaliaCloud";

        /// <summary>
        /// Tokens expire 300 seconds after they are issued.
        /// </summary>
        private const int TOKEN_LIFETIME_MINUTES = 5;
        /// <summary>
        /// A found key stays cached 10 minutes. A missing or failed lookup is cached as empty for 1
        /// minute, so a key added later is picked up soon without a new lookup on every call.
        /// </summary>
        private const int KEY_CACHE_MINUTES = 10;
        private const int MISSING_KEY_CACHE_MINUTES = 1;

        /// <summary>
        /// Maps a source:venue cache key to its UTC expiry and signing key. It is shared by all
        /// callers, so every read and write locks mKeyCacheLock.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<DateTime, string>> mKeyCache =
            new Dictionary<string, KeyValuePair<DateTime, string>>();
        private static readonly object mKeyCacheLock = new object();

        /// <summary>
        /// Set by the host to fetch a venue's key for the cloud source; while null, cloud lookups
        /// return empty.
        /// </summary>
        public static Func<int, string> CloudKeyFetcher { get; set; }

        //-------------------------------------------------------------------------------
        public static void SetSigningKey(int pVenueID, string pSigningKey)
        {
            // Non-positive IDs and blank keys are ignored and leave the cache unchanged.
            if (pVenueID <= 0 || string.IsNullOrWhiteSpace(pSigningKey))
                return;

            // Stored under the LocalRegistry source with DateTime.MaxValue as expiry, which
            // readCachedKey never treats as expired. The key therefore replaces the registry read
            // for that venue for the rest of the process. The cloud source entry is separate and
            // unaffected.
            writeCachedKey(
                buildCacheKey(pVenueID, VenueKeySource.LocalRegistry),
                pSigningKey.Trim(),
                DateTime.MaxValue);
        }

        //-------------------------------------------------------------------------------
        public static string Create(int pVenueID, VenueKeySource pSource = VenueKeySource.LocalRegistry)
        {
            // Every failure path returns an empty string, so callers test for empty instead of
            // catching.
            if (pVenueID <= 0)
                return string.Empty;

            try
            {
                string lSigningKey = GetSigningKey(pVenueID, pSource);
                if (string.IsNullOrEmpty(lSigningKey))
                    return string.Empty;
                return BuildToken(pVenueID, lSigningKey, ISSUER_PREFIX + pVenueID);
            }
            catch
            {
                // DeriveSigningKey and the HMAC can throw, and this turns any such error into an
                // empty token.
                return string.Empty;
            }
        }

        //-------------------------------------------------------------------------------
        public static string GetSigningKey(int pVenueID, VenueKeySource pSource = VenueKeySource.LocalRegistry)
        {
            if (pVenueID <= 0)
                return string.Empty;

            string lCacheKey = buildCacheKey(pVenueID, pSource);
            string lCached = readCachedKey(lCacheKey);
            // A cached empty string counts as a hit, so a venue with no key is not looked up again
            // until that entry expires.
            if (lCached != null)
                return lCached;

            // Only the cloud source goes to the fetcher; any other source value reads the
            // registry.
            string lSigningKey = pSource == VenueKeySource.LordaliaCloud
                ? readCloudKey(pVenueID)
                : readRegistryKey(pVenueID);

            // Null, blank and padded values become empty or trimmed, so the cache and the
            // empty-means-missing checks see one form.
            lSigningKey = String.IsNullOrWhiteSpace(lSigningKey) ? string.Empty : lSigningKey.Trim();

            // Expiry is in UTC to match readCachedKey's comparison with DateTime.UtcNow.
            writeCachedKey(
                lCacheKey,
                lSigningKey,
                DateTime.UtcNow.AddMinutes(lSigningKey.Length == 0 ? MISSING_KEY_CACHE_MINUTES : KEY_CACHE_MINUTES));
            return lSigningKey;
        }

        //-------------------------------------------------------------------------------
        public static byte[] DeriveSigningKey(string pVenueKey)
        {
            // A blank key throws here, and Create's catch turns that into an empty token.
            if (String.IsNullOrWhiteSpace(pVenueKey))
                throw new ArgumentException("A venue key is required to derive a signing key.", "pVenueKey");

            using (SHA256 lSha256 = SHA256.Create())
            {
                // SHA-256 of the trimmed UTF-8 key gives a 32-byte HMAC key of fixed length
                // whatever the venue key's length. A verifier must hash the key the same way to
                // check the signature.
                return lSha256.ComputeHash(Encoding.UTF8.GetBytes(pVenueKey.Trim()));
            }
        }

        //-------------------------------------------------------------------------------
        internal static string BuildToken(int pVenueID, string pSigningKey, string pIssuer)
        {
            // Whole seconds since the Unix epoch. nbf equals iat, so the token is valid from
            // issue, and iat 1000 gives exp 1300.
            long lIssuedAt = toUnixSeconds(DateTime.UtcNow);
            long lExpiresAt = lIssuedAt + (TOKEN_LIFETIME_MINUTES * 60);
            string lHeaderJson = "{\"alg\":\"HS256\",\"typ\":\"JWT\"}";
            // Claims are joined as text, not serialized. venueId is written as a quoted string,
            // while iat, nbf and exp are bare numbers.
            string lPayloadJson = "{"
                + "\"iss\":\"" + pIssuer + "\","
                + "\"aud\":\"" + AUDIENCE + "\","
                + "\"venueId\":\"" + pVenueID + "\","
                + "\"iat\":" + lIssuedAt + ","
                + "\"nbf\":" + lIssuedAt + ","
                + "\"exp\":" + lExpiresAt
                + "}";

            string lHeader = toBase64Url(Encoding.UTF8.GetBytes(lHeaderJson));
            string lPayload = toBase64Url(Encoding.UTF8.GetBytes(lPayloadJson));
            string lUnsignedToken = lHeader + "." + lPayload;

            // The signature covers the two encoded segments joined by a dot. The token is then all
            // three base64url segments joined by dots.
            using (HMACSHA256 lHmac = new HMACSHA256(DeriveSigningKey(pSigningKey)))
            {
                byte[] lSignature = lHmac.ComputeHash(Encoding.UTF8.GetBytes(lUnsignedToken));
                return lUnsignedToken + "." + toBase64Url(lSignature);
            }
        }

        //-------------------------------------------------------------------------------
        private static long toUnixSeconds(DateTime pUtc)
        {
            // The cast drops fractional seconds. DateTime subtraction ignores Kind, so a non-UTC
            // argument would shift the result by the local offset.
            return (long)(pUtc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        //-------------------------------------------------------------------------------
        private static string toBase64Url(byte[] pBytes)
        {
            // Base64url without padding: '=' is trimmed and '+' and '/' become '-' and '_'. A
            // 32-byte signature encodes to 44 characters ending in one '=', leaving 43.
            return Convert.ToBase64String(pBytes)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }

        //-------------------------------------------------------------------------------
        private static string readCloudKey(int pVenueID)
        {
            // Copied to a local so a reset to null between the check and the call cannot cause a
            // null call.
            Func<int, string> lFetcher = CloudKeyFetcher;
            if (lFetcher == null)
                return string.Empty;
            try
            {
                // A null result is allowed; GetSigningKey turns it into empty.
                return lFetcher(pVenueID);
            }
            catch
            {
                // Failures must not break normal token issuance.
                return string.Empty;
            }
        }

        //-------------------------------------------------------------------------------
        private static string buildCacheKey(int pVenueID, VenueKeySource pSource)
        {
            // Joins the source's numeric value, a colon and the venue ID. One venue therefore has
            // separate entries per source, and a seeded registry key does not shadow the cloud
            // key.
            return ((int)pSource).ToString() + ":" + pVenueID;
        }

        //-------------------------------------------------------------------------------
        private static string readRegistryKey(int pVenueID)
        {
            // Per-venue Server subkey, read under HKEY_LOCAL_MACHINE.
            string lSubKey = @"SOFTWARE\Lordalia\LO" + pVenueID + "\\Server";
            // The 32-bit registry view is tried first, and the 64-bit view only when it yields
            // nothing. A value in the 32-bit view wins if both views hold one.
            string lSigningKey = readRegistryValue(RegistryView.Registry32, lSubKey);
            if (String.IsNullOrWhiteSpace(lSigningKey))
                lSigningKey = readRegistryValue(RegistryView.Registry64, lSubKey);
            return lSigningKey;
        }

        //-------------------------------------------------------------------------------
        private static string readRegistryValue(RegistryView pView, string pSubKey)
        {
            try
            {
                // Opens the subkey read-only, and a missing subkey gives null, which returns
                // empty.
                using (RegistryKey lBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, pView))
                using (RegistryKey lKey = lBaseKey.OpenSubKey(pSubKey, false))
                {
                    if (lKey == null)
                        return string.Empty;
                    // Non-string values are turned to text by ToString, and a missing value gives
                    // empty.
                    object lValue = lKey.GetValue("VenueSigningKey");
                    return lValue == null ? string.Empty : lValue.ToString();
                }
            }
            catch
            {
                // Permission and other registry errors also read as an empty key.
                return string.Empty;
            }
        }

        //-------------------------------------------------------------------------------
        private static string readCachedKey(string pCacheKey)
        {
            lock (mKeyCacheLock)
            {
                KeyValuePair<DateTime, string> lCached;
                if (!mKeyCache.TryGetValue(pCacheKey, out lCached))
                    return null;

                // An entry whose expiry is at or before now is removed and reported as a miss, so
                // stale keys are dropped when they are read.
                if (lCached.Key <= DateTime.UtcNow)
                {
                    mKeyCache.Remove(pCacheKey);
                    return null;
                }

                return lCached.Value;
            }
        }

        //-------------------------------------------------------------------------------
        private static void writeCachedKey(string pCacheKey, string pSigningKey, DateTime pExpiresUtc)
        {
            lock (mKeyCacheLock)
            {
                // Indexer assignment adds or overwrites, so the latest write for a key wins.
                mKeyCache[pCacheKey] = new KeyValuePair<DateTime, string>(pExpiresUtc, pSigningKey);
            }
        }
    }
}
