namespace BelraBex
{
    public partial class DBUtils
    {
        /// <summary>An int for SQL: its digits.</summary>
        public static string SQLIntStr(int pValue)
        {
            return pValue.ToString();
        }

        /// <summary>An int for SQL that may be unset: NULL when it has no value.</summary>
        public static string SQLIntNullStr(int? pValue)
        {
            return pValue.HasValue ? pValue.Value.ToString() : SQLNull();
        }

        /// <summary>Whether any row of the table matches the where clause, with its date parameter named @Date.</summary>
        public static async System.Threading.Tasks.Task<bool> Exists(string pTableName, System.DateTime pDate, string pWhereStr)
        {
            return await Exists(pTableName, pDate, pWhereStr, "@Date");
        }
    }
}
