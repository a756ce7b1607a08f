/*
 * Describes the reply to an invoice creation: a success flag, a message and a FiscalData payload
 * under data. InvoiceAdapter.FiscalizeInvoice reads this wrapper.
 * InvoiceAdapter.ResubmitInvoiceWithAuthorizationCode reads the same FiscalData through
 * SuccessResponse.
 */
using Newtonsoft.Json;

namespace BelraBex.ESD.Malawi.Invoicing
{
    internal class CreateInvoiceResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Null when the reply has no data key, so callers reading Data get null.
        /// </summary>
        [JsonProperty("data")]
        public FiscalData Data { get; set; }
    }

    /// <summary>
    /// Mapped from "New Invoice Submission.pdf"
    /// </summary>
    public class FiscalData
    {
        /// <summary>
        /// Every field is kept as a string, so values such as the receipt counter or terminal date
        /// arrive unparsed.
        /// </summary>
        [JsonProperty("clientInvoiceNumber")]
        public string ClientInvoiceNumber { get; set; }

        [JsonProperty("receiptCounter")]
        public string ReceiptCounter { get; set; }

        [JsonProperty("fiscalInvoiceNumber")]
        public string FiscalInvoiceNumber { get; set; }

        [JsonProperty("originalInvoiceNumber")]
        public string OriginalInvoiceNumber { get; set; }

        [JsonProperty("terminalDate")]
        public string TerminalDate { get; set; }

        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("verificationUrl")]
        public string VerificationUrl { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }
    }
}
