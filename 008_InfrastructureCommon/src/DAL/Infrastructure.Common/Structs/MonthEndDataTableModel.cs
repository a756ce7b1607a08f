/*
 * Value type for one month-end row: ID, closing and creation dates, creator, a tag, and balances
 * and export date that are already held as strings.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct MonthEndDataTableModel
    {
        public int ID { get; set; }

        public DateTime DateClosed { get; set; }

        public string CreatedBy { get; set; }

        public DateTime DateCreated { get; set; }

        public string OpeningBalance { get; set; }

        public string MonthTotal { get; set; }

        public string CloseBalance { get; set; }

        public string DateExported { get; set; }

        public int Tag { get; set; }
    }
}
