namespace TorteBex
{
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;

    using Infrastructure.Common.Structs;

    public partial class HelperClass
    {
        // a query without parameters, on the venue database or on the shared database named
        public static async Task<DataSet> GetDataSet(string pSQLstr, string pSharedDBName = "")
        {
            return await GetDataSet1(pSQLstr, pSharedDBName);
        }

        // a query without parameters, on the venue database
        public static async Task<DataSet> GetDataSet1(string pSQLstr)
        {
            return await GetDataSet1(pSQLstr, "");
        }

        // a query with parameters, on the venue database
        public static async Task<DataSet> GetDataSet(string pSQLstr, List<DBParam> pParameters)
        {
            return await GetDataSetWithParameters(pSQLstr, pParameters);
        }
    }
}
