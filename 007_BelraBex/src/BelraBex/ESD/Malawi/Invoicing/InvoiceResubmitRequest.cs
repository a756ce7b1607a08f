/*
 * JSON body posted to Invoice/resubmit, naming the terminal, the client invoice number and the
 * authorization code to retry with.
 */
using Newtonsoft.Json;

namespace BelraBex.ESD.Malawi.Invoicing
{
    internal class InvoiceResubmitRequest
    {
        [JsonProperty("terminalId")]
        public string TerminalID { get; set; }

        [JsonProperty("clientInvoiceNumber")]
        public string ClientInvoiceNumber { get; set; }

        [JsonProperty("authorizationCode")]
        public string AuthorizationCode { get; set; }
    }
}
