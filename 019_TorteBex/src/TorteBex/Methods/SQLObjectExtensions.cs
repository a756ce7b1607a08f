using System;
using BelraBex;

namespace TorteBex
{
    // The field readers of BelraBex.DBUtils, called on the field itself (reader.GetValue(x).SQLObjectGetId(), row[0].SQLObjectGetDecimal()).
    public static class SQLObjectExtensions
    {
        public static int SQLObjectGetId(this object pDBField)
        {
            return DBUtils.SQLObjectGetId(pDBField);
        }

        public static int SQLGetObjectZeroId(this object pDBField)
        {
            return DBUtils.SQLGetObjectZeroId(pDBField);
        }

        public static decimal SQLObjectGetDecimal(this object pDBField)
        {
            return DBUtils.SQLObjectGetDecimal(pDBField);
        }

        public static string SQLObjectGetString(this object pDBField)
        {
            return DBUtils.SQLObjectGetString(pDBField);
        }

        public static DateTime SQLObjectGetDateTime(this object pDBField)
        {
            return DBUtils.SQLObjectGetDateTime(pDBField);
        }
    }
}
