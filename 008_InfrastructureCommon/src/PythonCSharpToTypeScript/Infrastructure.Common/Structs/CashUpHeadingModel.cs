/*
 * Describes one cash-up heading row: colours, a bold flag and header text, plus a tag and the row
 * item it shows.
 */
namespace Infrastructure.Common.Structs
{
    public struct CashUpHeadingModel
    {
        public string BackColor { get; set; }
        public string ForeColor { get; set; }
        public bool FontBold { get; set; }
        public string Header { get; set; }
        public TransTagStruct Tag { get; set; }
        public TransCashupItem Row { get; set; }
    }
}
