/*
 * Holds deposit ledger rows, their labels and an error message for one display.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DepositLedgerModel
    {
        public List<DepositLedgerRow> Rows { get; set; }
        public DepositLedgerLabel Labels { get; set; }
        public string ErrorMessage { get; set; }
    }
}
