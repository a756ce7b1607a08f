using Microsoft.Extensions.Caching.Memory;

namespace Lordalia.Api.Services.Utility
{
    /// <summary>
    ///     Process wide in-memory cache (venue URLs, sessions, signing keys, rate limited warnings).
    /// </summary>
    public static class MemoryCacher
    {
        private static readonly MemoryCache mCache = new MemoryCache(new MemoryCacheOptions());

        /// <summary>
        ///     The cached value of a key, or null when there is none (or it has expired).
        /// </summary>
        public static object GetValue(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            return mCache.TryGetValue((object)key, out object value) ? value : null;
        }

        /// <summary>
        ///     Caches a value under a key, replacing what was there. Without an expiry it stays until deleted.
        /// </summary>
        public static bool Add(string key, object value, DateTimeOffset? absExpiration = null)
        {
            if (string.IsNullOrEmpty(key) || value == null)
                return false;

            if (absExpiration.HasValue)
                mCache.Set(key, value, absExpiration.Value);
            else
                mCache.Set(key, value);

            return true;
        }

        /// <summary>
        ///     Removes a key from the cache.
        /// </summary>
        public static void Delete(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;

            mCache.Remove(key);
        }
    }
}
