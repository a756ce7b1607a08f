/*
 * Holds a debtor ledger for display: a list of rows, a label pair and an error message. The model
 * is a struct, but its rows and labels are classes, so copying the model copies only references,
 * and an edit through either copy reaches the same objects.
 */
using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    

    public struct DebtorLedgerModel
    {
        public List<DebtorLedgerRow> Rows { get; set; }
        public DebtorLedgerLabel Labels { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class DebtorLedgerLabel
    {
        public string GuestLabel { get; set; }
        public string Date { get; set; }
    }

    public class DebtorLedgerRow
    {
        public string Description { get; set; }
        public string Header { get; set; }
        public TagStruct Tag { get; set; }
        public string Folio { get; set; }
        public string EffectiveDate { get; set; }
        /// <summary>
        /// A public field rather than a property, unlike the members around it.
        /// </summary>
        public string CaptureDate;
        public string DR { get; set; }
        public string CR { get; set; }
        public tranType TransTypeID { get; set; }
        public int RowNumber { get; set; }
        public int LoopRows { get; set; }
        public bool FontBold { get; set; }
        public string SubRowDropDownName { get; set; }
    }
}
