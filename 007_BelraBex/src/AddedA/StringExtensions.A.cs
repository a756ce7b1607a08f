namespace BelraBex
{
    public static class StringExtensionsA
    {
        /// <summary>
        /// Whether the text is a whole number (a deposit line's tag holds the transaction ID it stands for)
        /// </summary>
        public static bool IsInt(this string pValue)
        {
            return int.TryParse(pValue, out _);
        }
    }
}
