using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct QRCodeStruct
    {
        public List<SdhTransactionModel> Transactions { get; set; }
        public decimal BalanceDue { get; set; }
        public long SiteID { get; set; }
    }
}
