/*
 * Pairs a debtor ledger model with rows grouped as a list of row lists. SubItemData is null until
 * it is assigned.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DebtorLedgerPrintingData
    {
        public DebtorLedgerModel itemData;
        public List<List<DebtorLedgerRow>> SubItemData;
    }
}
