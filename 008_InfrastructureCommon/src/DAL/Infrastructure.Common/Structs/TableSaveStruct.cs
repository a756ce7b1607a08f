/*
 * Outcome of saving a table: a saved flag, invoice ID and message, plus an ESD posting result, an
 * error message and two further ESD flags.
 */
namespace Infrastructure.Common.Structs
{
    public struct TableSaveStruct
    {
        public bool Saved { get; set; }

        public int InvoiceID { get; set; }

        public string Message { get; set; }

        public bool ESDPosted { get; set; }

        public string ESDErrorMessage { get; set; }

        public bool ESDRequireAuthenticationCode { get; set; }

        public bool ESDHasNoLineItems { get; set; }
    }
}
