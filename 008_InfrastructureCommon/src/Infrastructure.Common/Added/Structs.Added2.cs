using System.Collections.Generic;
using System.Data;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A product's link to a selling (sales) category and sub category (SxSalesCategoryProducts)
    /// </summary>
    public struct SalesProductsList
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int MainCategoryID { get; set; }
        public int SalesCategoryID { get; set; }
        public int SalesSubCategoryID { get; set; }
    }

    /// <summary>
    /// One parameter of a prepared insert/update statement: its name, database type and value
    /// </summary>
    public struct SqlParamaterStruct
    {
        public string Name { get; set; }
        public DbType Type { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// A prepared insert/update statement and the parameters it takes
    /// </summary>
    public struct SqlInsertData
    {
        public string InsertStr { get; set; }
        public List<SqlParamaterStruct> ParamaterList { get; set; }
    }
}

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A debtor's line in the accounting close reports: the account or reservation and its balance
    /// </summary>
    public struct Debtor
    {
        public string Name { get; set; }
        public int AccountID { get; set; }
        public int ReservationID { get; set; }
        public decimal Balance { get; set; }
    }
}
