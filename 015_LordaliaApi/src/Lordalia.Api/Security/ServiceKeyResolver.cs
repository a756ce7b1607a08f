using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;

namespace Lordalia.Api.Security
{
    /// <summary>
    /// Names the service that holds an x-api-key. The keys are settings: Security:ServiceKeys:{ServiceName} = key,
    /// one a service, and Security:SharedServiceKey, the key shared by the older callers, reported as "(shared key)".
    /// </summary>
    public static class ServiceKeyResolver
    {
        public const string SERVICE_KEYS_SECTION = "Security:ServiceKeys";
        public const string SHARED_KEY_SETTING = "Security:SharedServiceKey";
        public const string SHARED_KEY_NAME = "(shared key)";

        /// <summary>
        /// The name of the service whose key this is, "(shared key)" for the shared key, or null when no key matches.
        /// </summary>
        public static string ResolveServiceName(IConfiguration pConfiguration, string pServiceKey)
        {
            if (pConfiguration == null || string.IsNullOrWhiteSpace(pServiceKey))
                return null;

            foreach (IConfigurationSection lService in pConfiguration.GetSection(SERVICE_KEYS_SECTION).GetChildren())
            {
                if (isSameKey(lService.Value, pServiceKey))
                    return lService.Key;
            }

            if (isSameKey(pConfiguration[SHARED_KEY_SETTING], pServiceKey))
                return SHARED_KEY_NAME;

            return null;
        }

        private static bool isSameKey(string pConfigured, string pPresented)
        {
            if (string.IsNullOrWhiteSpace(pConfigured))
                return false;

            // compare digests so the time taken does not tell how much of the key matched
            byte[] lConfigured = SHA256.HashData(Encoding.UTF8.GetBytes(pConfigured.Trim()));
            byte[] lPresented = SHA256.HashData(Encoding.UTF8.GetBytes(pPresented.Trim()));
            return CryptographicOperations.FixedTimeEquals(lConfigured, lPresented);
        }
    }
}
