/*
 * Defines the label pair and the row type for a deposit ledger. Both are structs, so reading a row
 * from a list returns a copy; writing rows[i].FontBold directly does not compile, so a changed row
 * must be assigned back by index.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{

    public struct DepositLedgerLabel
    {
        public string DpLabel { get; set; }
        public string Date { get; set; }
    }

    public struct DepositLedgerRow
    {
        public string DepLedgerLabel { get; set; }
        public string DateLabel { get; set; }
        public string Description { get; set; }
        public string OBHeader { get; set; }
        public TagStruct Tag { get; set; }
        public string Folio { get; set; }
        public string EffectiveDate { get; set; }
        public string CaptureDate { get; set; }
        /// <summary>
        /// Opening debit and credit strings sit beside the ordinary DR and CR strings.
        /// </summary>
        public string DepositLedgerOpeningDR { get; set; }
        public string DepositLedgerOpeningCR { get; set; }
        public string DR { get; set; }
        public string CR { get; set; }
        public tranType TransTypeID { get; set; }
        public bool FontBold { get; set; }
        public string SubRowDropDownName { get; set; }
    }
}
