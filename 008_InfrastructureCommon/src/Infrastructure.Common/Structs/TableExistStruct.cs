/*
 * Carries a table name, a duplicate-permission flag and an acting user ID.
 */
namespace Infrastructure.Common.Structs
{
    public struct TableExistStruct
    {
        public string TableName { get; set; }
        public bool PermitDuplicates { get; set; }
        public int ActiveUserID { get; set; }
    }
}
