/*
 * Pairs a deposit ledger model with grouped rows. SubItemData is null in a default instance.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DepositLedgerPrintingData
    {
        public DepositLedgerModel itemData;
        public List<List<DepositLedgerRow>> SubItemData;
    }
}
