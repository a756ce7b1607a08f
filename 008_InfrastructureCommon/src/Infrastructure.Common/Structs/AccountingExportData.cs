/*
 * Value type holding one accounting export record: its ID, closing and export dates, opening and
 * closing balances, sales, payments and expenses totals, and the user who created it.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct AccountingExportData
    {
        public int AccountingExportID { get; set; }
        public DateTime DateClosed { get; set; }
        public decimal OpenBalance { get; set; }
        public decimal Sales { get; set; }
        public decimal Payments { get; set; }
        public decimal Expenses { get; set; }
        public decimal CloseBalance { get; set; }
        public DateTime DateExported { get; set; }
        public int UserID { get; set; }
        public string Username { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
