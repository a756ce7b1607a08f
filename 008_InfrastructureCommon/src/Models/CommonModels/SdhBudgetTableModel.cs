/*
 * Holds one budget table row: a description, a year, a row number and a list of value strings.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhBudgetTableModel
    {
        public string Description { get; set; } = string.Empty;
        public short YearVal { get; set; }
        public int RowVal { get; set; }
        /// <summary>
        /// Value is a public field, not a property, and starts as an empty list.
        /// </summary>
        public List<string> Value = new List<string>();
        public bool Saved { get; set; }
    }
}
