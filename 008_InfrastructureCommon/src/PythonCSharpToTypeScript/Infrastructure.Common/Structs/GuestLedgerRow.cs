/*
 * Defines the label pair and row type for a guest ledger, with the same members as the debtor
 * ledger row but as structs. Rows read from a list are copies, and CaptureDate is a field rather
 * than a property.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct GuestLedgerLabel
    {
        public string GuestLabel { get; set; }
        public string Date { get; set; }
    }

    public struct GuestLedgerRow
    {
        public string Description { get; set; }
        public string Header { get; set; }
        public TagStruct Tag { get; set; }
        public string Folio { get; set; }
        public string EffectiveDate { get; set; }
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
