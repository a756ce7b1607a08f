/*
 * Holds guest ledger rows, their labels and an error message for one display.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct GuestLedgerModel
    {
        public List<GuestLedgerRow> Rows { get; set; }
        public GuestLedgerLabel Labels { get; set; }
        public string ErrorMessage { get; set; }
    }
}
