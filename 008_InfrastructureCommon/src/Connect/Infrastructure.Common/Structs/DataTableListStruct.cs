/*
 * Describes how a generic data-table list is loaded: the table name, column count, ID and two
 * display column names, table type, selected tab, a POS flag, a Where string, whether deleted rows
 * are shown, and first and last name filter text.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct DataTableListStruct
    {
        public string TableName { get; set; }
        public int Columns { get; set; }
        public string IDFieldName { get; set; }
        public string Display1FieldName { get; set; }
        public string Display2FieldName { get; set; }
        public TableType TableTypeInfo { get; set; }
        public string SelectedTab { get; set; }
        public bool MayExecPosApp { get; set; }
        public string Where { get; set; }
        public bool ViewDeleted { get; set; }
        public string FirstNameText { get; set; }
        public string LastNameText { get; set; }
    }
}
