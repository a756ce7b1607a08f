using Newtonsoft.Json.Linq;

namespace Utils
{
    /// <summary>
    /// Callers say `using Utils;` and `WebRequests.DoWebRequest(...)`: the web request helper stands as
    /// BelraBex.Utils.WebRequests (same structs, same methods); this name reaches it.
    /// </summary>
    public class WebRequests : BelraBex.Utils.WebRequests
    {
    }

    /// <summary>
    /// JToken.GetValue&lt;T&gt;() as the callers write it, over BelraBex.Utils.JsonExtensions.GetValue.
    /// </summary>
    public static class JsonExtensions
    {
        public static T GetValue<T>(this JToken token)
        {
            return BelraBex.Utils.JsonExtensions.GetValue<T>(token);
        }

        public static T DeserializeObject<T>(string value)
        {
            return BelraBex.Utils.JsonExtensions.DeserializeObject<T>(value);
        }

        public static string ConvertJsonToString(object pValue)
        {
            return BelraBex.Utils.JsonExtensions.ConvertJsonToString(pValue);
        }
    }
}
