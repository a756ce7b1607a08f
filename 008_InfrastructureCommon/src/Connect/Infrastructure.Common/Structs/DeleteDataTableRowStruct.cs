/*
 * Identifies a data-table row to delete: the table name and type, its ID column and the selected
 * ID, an active flag, and the table data.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct DeleteDataTableRowStruct
    {
        public string TableName { get; set; }
        public int SelectedID { get; set; }
        public TableType TableTypeInfo { get; set; }
        public bool IsActive { get; set; }
        public string IDFieldName { get; set; }
        public TableData TableData { get; set; }
    }
}
