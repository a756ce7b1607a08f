// SdlCache names the cache unqualified (namespace BelraBex) and resets it as BelraBex.SHD.SHD2WebCache: one class.
global using SHD2WebCache = BelraBex.SHD.SHD2WebCache;

using System;

namespace BelraBex.SHD
{
    /// <summary>
    /// What the venue server keeps of SHD2Web (the cloud back office) between calls; SdlCache makes one on start-up
    /// (and on LoadSHD2WebCache) and drops it with ResetAll. It holds the time it was loaded.
    /// </summary>
    public class SHD2WebCache
    {
        public DateTime LoadedOn { get; private set; }

        public SHD2WebCache()
        {
            LoadedOn = DateTime.Now;
        }

        /// <summary>
        /// Clears what is kept for SHD2Web beside the SdlCache instance: nothing is kept statically, the instance
        /// itself is dropped by SdlCache.ResetAll.
        /// </summary>
        public static void ResetAll()
        {
        }
    }
}
