using System;

namespace BelraBex
{
    public static class DBFieldExtensions
    {
        /// <summary>A reader field (reader[i]) as a double, 0 when it is NULL (as DBUtils' SQLGetObject* do).</summary>
        public static double SQLGetDouble(this object pDBField)
        {
            if (pDBField != DBNull.Value && pDBField != null)
                return Convert.ToDouble(pDBField);
            return 0;
        }
    }
}
