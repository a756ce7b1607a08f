namespace BelraBex
{
    public static partial class ExtensionMethods
    {
        /// <summary>Whether the text holds no data: null or empty.</summary>
        public static bool DataIsNull(this string pValue)
        {
            return string.IsNullOrEmpty(pValue);
        }
    }
}
