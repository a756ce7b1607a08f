/*
 * Pairs a POS terminal's numeric ID with its terminal number text.
 */
namespace Infrastructure.Common.Structs
{
    public struct ActiveTerminalInfo
    {
        public int POSTerminalID { get; set; }
        public string TerminalNo { get; set; }
    }
}
