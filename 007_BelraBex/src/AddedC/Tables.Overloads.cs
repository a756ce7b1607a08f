using System.Threading.Tasks;

namespace BelraBex
{
    public partial class Tables
    {
        /// <summary>
        /// The quoted SQL literal of a text cut to the column's length; an empty text gives '?' (the column may not be NULL).
        /// </summary>
        public static Task<string> SQLString(string pTableName, string pColumnName, string pString)
        {
            return SQLString(pTableName, pColumnName, pString, false);
        }

        /// <summary>
        /// The text cut to the column's length, for a parameter; an empty text gives '?' (the column may not be NULL).
        /// </summary>
        public static Task<string> SQLStringParm(string pTableName, string pColumnName, string pString)
        {
            return SQLStringParm(pTableName, pColumnName, pString, false);
        }
    }
}
