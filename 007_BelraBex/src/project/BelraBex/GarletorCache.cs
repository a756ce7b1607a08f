namespace BelraBex
{
    /// <summary>
    /// GarletorCache is the other name the callers use for SdlCache: one cache, one set of static fields,
    /// all reset by SdlCache.ResetAll.
    /// </summary>
    public class GarletorCache : SdlCache
    {
    }
}
