using System;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The IDatabase readers in the forms area-B files call them: by column name (the reader's ordinal of that
    /// column) and SQLGetInt32 (an int column, 0 when NULL).
    /// </summary>
    internal static class DatabaseReaderByName
    {
        public static Task<int> SQLGetId(this IDatabase pDB, DbDataReader pReader, string pColumnName)
        {
            return pDB.SQLGetId(pReader, pReader.GetOrdinal(pColumnName));
        }

        public static Task<string> SQLGetString(this IDatabase pDB, DbDataReader pReader, string pColumnName)
        {
            return pDB.SQLGetString(pReader, pReader.GetOrdinal(pColumnName));
        }

        public static Task<bool> SQLGetBoolean(this IDatabase pDB, DbDataReader pReader, string pColumnName)
        {
            return pDB.SQLGetBoolean(pReader, pReader.GetOrdinal(pColumnName));
        }

        public static async Task<int> SQLGetInt32(this IDatabase pDB, DbDataReader pReader, int pReaderIndex)
        {
            if (await pReader.IsDBNullAsync(pReaderIndex)) return 0;
            return Convert.ToInt32(pReader.GetValue(pReaderIndex));
        }
    }
}
