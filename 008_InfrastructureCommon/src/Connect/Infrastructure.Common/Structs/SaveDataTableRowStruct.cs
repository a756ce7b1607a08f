/*
 * Names a data-table row to save: the table and its type, the ID and first display column names,
 * the row ID and the display value.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct SaveDataTableRowStruct
    {
        public string TableName { get; set; }
        public TableType TableTypeInfo { get; set; }
        public string IDFieldName { get; set; }
        public string Display1FieldName { get; set; }
        public int ID { get; set; }
        public string Display1 { get; set; }
    }
}
