/*
 * Guest ledger model plus rows grouped as lists. SubItemData starts null.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct GuestLedgerPrintingData
    {
        public GuestLedgerModel itemData;
        public List<List<GuestLedgerRow>> SubItemData;
    }
}
