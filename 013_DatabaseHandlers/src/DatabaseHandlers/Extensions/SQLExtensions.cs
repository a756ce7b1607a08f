namespace DatabaseHandlers.Extensions
{
    /// <summary>
    /// Values written as SQL literals
    /// </summary>
    public static class SQLExtensions
    {
        /// <summary>
        /// An ID as SQL: NULL when it isn't set (negative)
        /// </summary>
        public static string SQLSetIdStr(this int pID)
        {
            if (pID >= 0)
                return pID.ToString();
            return "NULL";
        }

        public static string SQLBoolean(this bool pValue)
        {
            return DatabaseHandler.SQLBoolean(pValue);
        }

        /// <summary>
        /// A string as a quoted SQL literal (NULL when empty, or '?' when the column may not be null)
        /// </summary>
        public static string SQLString(this string pSource, bool pMayNull = true)
        {
            if (pSource == null || pSource.Trim().Length <= 0)
                return pMayNull ? "NULL" : "'?'";

            return "'" + pSource.Trim().Replace("'", "’") + "'";
        }
    }
}
