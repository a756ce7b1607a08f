/*
 * Groups the request and result shapes used for printing. PrintingData bundles the slips, dockets
 * and cash-drawer jobs to print. The other nested classes describe what a caller asks to print:
 * cashups, cashup summaries, dockets, table dockets, payouts and orders. UpdateQueueModel reports
 * back whether a queued job printed. Most carry a terminal ID and a PrintRaw flag, and none
 * initialises its lists, so they start null.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    public class PrintingModel
    {
        /// <summary>
        /// One batch of printable output that mixes three kinds of job. Each list may be null when
        /// a kind is absent.
        /// </summary>
        public class PrintingData
        {
            public List<SlipConstructorData> SlipData { get; set; }
            public List<DocketConstructionData> DocketData { get; set; }
            public List<CashDrawerPrintingModel> CashDrawerData { get; set; }
        }
        /// <summary>
        /// Selects the cashups to print by ID, plus the user IDs for a summary, on a given
        /// terminal.
        /// </summary>
        public class CashupPrintingModel
        {
            public List<int> CashupIDs { get; set; }
            public List<int> CMSummaryUserIDs { get; set; }
            public int POSTerminalID { get; set; }
            public bool PrintRaw { get; set; }
        }
        /// <summary>
        /// Describes a summary cashup by its user IDs, revenue centre IDs and a start and end date,
        /// rather than by cashup IDs.
        /// </summary>
        public class CashupSummaryPrintingModel
        {
            public int POSTerminalID { get; set; }
            public bool PrintRaw { get; set; }
            public bool CMIsSummaryCashup { get; set; }
            public List<int> CMSummaryUserIDs { get; set; }
            public bool CMIsStandalone { get; set; }
            public List<int> CMRevenueCentreIDs { get; set; }
            public DateTime CMStartDate { get; set; }
            public DateTime CMEndDate { get; set; }
        }
        /// <summary>
        /// A cash-drawer job is just a printer name and the queue entry it belongs to.
        /// </summary>
        public class CashDrawerPrintingModel
        {
            public String PrinterName { get; set; }
            public int SlipQueueID { get; set; }
        }
        /// <summary>
        /// Result for one queue entry. It holds whether it printed, a failure reason, and the
        /// docket data involved.
        /// </summary>
        public class UpdateQueueModel
        {
            public int QueueID { get; set; }
            public bool Printed { get; set; }
            public string FailureReason { get; set; }
            public DocketConstructionData DocketData { get; set; }
        }
        public class DocketModel
        {
            public int ReservationID { get; set; }
            public string AccountName { get; set; }
            public string RoomName { get; set; }
            public int POSTerminalID { get; set; }
            public bool PrintRaw { get; set; }
            public int UserID { get; set; }
            public int SupervisorID { get; set; }
            public bool ShowDeletedTables { get; set; }
            public int PosTabID { get; set; }
            public int InvoiceID { get; set; }
            public string InvoiceFooter { get; set; }
        }
        /// <summary>
        /// Snapshot of one open table tab with its name, its invoice ID and its current
        /// transactions.
        /// </summary>
        public class TableDocketDataModel
        {
            public SdhPosTabModel PosTab { get; set; }
            public string PosTabName { get; set; }
            public int InvoiceID { get; set; }
            public List<SdhTransactionModel> TempTrasnactionsList { get; set; }
        }
        public class PayoutPrintModel
        {
            public int UserID { get; set; }
            public int POSTerminalID { get; set; }
            public List<int> TransactionsIDs { get; set; }
            public bool PrintRaw { get; set; }
        }
        /// <summary>
        /// An order print job. It holds transactions, products grouped by printer, and display rows
        /// for the items. IsVoid marks a void order.
        /// </summary>
        public class OrderPrintModel
        {
            public int PosTabID { get; set; }
            public int UserID { get; set; }
            public int POSTerminalID { get; set; }
            public List<int> TransactionIDs { get; set; }
            public List<POSProductsPerPrinter> ProductsPerPrinterList { get; set; }
            public List<PosTransactionListViewDetails> OrderItems { get; set; }
            public bool IsVoid { get; set; }
            public bool PrintRaw { get; set; }
        }
    }
}
