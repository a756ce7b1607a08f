/*
 * Defines the JSON body for creating an invoice: invoice-level fields in CreateInvoiceRequest,
 * with one CreateInvoiceRequestItem per line in Items, and each item carrying its own list of tax
 * codes. Newtonsoft.Json writes every property under the key given in its JsonProperty attribute.
 * C# property names can change freely, but the attribute strings are the keys that actually get
 * sent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelraBex.ESD.Malawi.Invoicing
{
    internal class CreateInvoiceRequest
    {
        /// <summary>
        /// Keys in this class mix PascalCase and camelCase, and each attribute string is written as
        /// it stands, so changing its case changes the key sent.
        /// </summary>
        [JsonProperty("TerminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("CustomerTin")]
        public string CustomerTin { get; set; }

        /// <summary>
        /// Normall saving the client address to the receipt is saved as billing information in EWALLET for
        /// ESD Integrations crmAddress object is saved.
        /// </summary>
        [JsonProperty("customerAddress")]
        public string CustomerAddress { get; set; }

        [JsonProperty("InvoiceNumber")]
        public string InvoiceNumber { get; set; }

        [JsonProperty("OriginalInvoiceNumber")]
        public string OriginalInvoiceNumber { get; set; }

        [JsonProperty("IssuerName")]
        public string IssuerName { get; set; }

        [JsonProperty("CustomerName")]
        public string CustomerName { get; set; }

        [JsonProperty("ReceiptTypeCode")]
        public string ReceiptTypeCode { get; set; }

        [JsonProperty("currencyType")]
        public string CurrencyType { get; set; }

        [JsonProperty("conversionRate")]
        public double ConversionRate { get; set; }

        [JsonProperty("buyerAuthorizationCode")]
        public string BuyerAuthorizationCode { get; set; }

        [JsonProperty("isExport")]
        public bool IsExport { get; set; }

        [JsonProperty("isReliefSupply")]
        public bool IsReliefSupply { get; set; }

        /// <summary>
        /// Serialized as a nested object under vat5Details; a null value is written as JSON null
        /// under default serializer settings.
        /// </summary>
        [JsonProperty("vat5Details")]
        public Vat5Details Vat5Details { get; set; }

        /// <summary>
        /// Each element becomes one entry in the invoiceItems array, in list order.
        /// </summary>
        [JsonProperty("invoiceItems")]
        public IReadOnlyList<CreateInvoiceRequestItem> Items { get; set; }
    }

    internal class CreateInvoiceRequestItem
    {
        [JsonProperty("ItemSequenceNumber")]
        public int ItemSequenceNumber { get; set; }

        [JsonProperty("ItemDesc")]
        public string ItemDescription { get; set; }

        [JsonProperty("Quantity")]
        public double Quantity { get; set; }

        [JsonProperty("UnitPrice")]
        public double UnitPrice { get; set; }

        [JsonProperty("isTaxInclusive")]
        public bool IsTaxInclusive { get; set; }

        [JsonProperty("TotalAmount")]
        public double TotalAmount { get; set; }

        [JsonProperty("itemCode")]
        public string ItemCode { get; set; }

        [JsonProperty("isService")]
        public bool IsService { get; set; }

        [JsonProperty("discount")]
        public double Discount { get; set; }

        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        /// <summary>
        /// Serialized as a JSON array of code strings; a null list is written as null.
        /// </summary>
        [JsonProperty("taxCodes")]
        public IReadOnlyList<string> TaxCodes { get; set; }
    }
}
