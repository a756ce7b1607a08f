/*
 * Pairs a message text with a printer name.
 */
namespace Infrastructure.Common.Structs
{
    public struct POSPrinterMessages
    {
        public string mMessage { get; set; }
        public string mPrinterName { get; set; }
    }
}
