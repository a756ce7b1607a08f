/*
 * Describes a data column: its name, display name, type name, key type, length, nullability and
 * read-only flag. ColumnsModel wraps a list of these.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Models
{
    public class ColumnModel
    {
        public int ColumnID { get; set; } = -1;

        public String Name { get; set; }

        public String DisplayName { get; set; }

        public String DataType { get; set; }

        public KeyType KeyType { get; set; }

        public int Length { get; set; }

        public Boolean IsNullable { get; set; }

        public Boolean ReadOnly { get; set; }
    }

    public class ColumnsModel
    {
        /// <summary>
        /// Columns is a public field, not a property, and it starts null.
        /// </summary>
        public List<ColumnModel> Columns;
    }
}
