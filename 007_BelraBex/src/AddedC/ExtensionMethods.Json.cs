using Newtonsoft.Json.Linq;

namespace BelraBex
{
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// The JSON text of an object or array, compact and without null values (as SdlCache.ConvertJsonToString).
        /// </summary>
        public static string ConvertJsonToString(this JToken pValue)
        {
            return SdlCache.ConvertJsonToString(pValue);
        }
    }
}
