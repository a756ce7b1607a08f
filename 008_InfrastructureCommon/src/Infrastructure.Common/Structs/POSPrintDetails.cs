using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct POSPrintDetails
    {
        public int PosTabId { get; set; }
        public bool IsVoid { get; set; }
        public SdhTerminalModel PosTerminal { get; set; }
        public List<SdhTransactionModel> Trans { get; set; }
        public bool ProcessWithMessage { get; set; }
        /// <summary>
        /// point to a list of posProductPerPrinterStruct with all 3 columns
        /// </summary>
        public List<POSProductsPerPrinter> PosProductsPerPrinterList { get; set; }
        public string TableName { get; set; }
        public int UserId { get; set; }
        public string CombinedPrinter { get; set; }
        public bool EnablePlateControl { get; set; }
        public List<PosTransactionListViewDetails> TransactionListViewDetails { get; set; }
        public bool UsingLocalPrinting { get; set; }
        public int ActiveUserID { get; set; }
        public int PosTerminalID { get; set; }
        public List<POSReturnStock> ReturnsStruct { get; set; }
    }
}
