/*
 * One row: account name, folio, type as text, and an amount.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct UnAllocatedPayExp
    {
        public string Account { get; set; }
        public int Folio { get; set; }
        public string Type { get; set; }
        public decimal Amount { get; set; }
    }
}
