/*
 * Groups the data shapes for a fiscal device exchange under one class. RevmaxInvoice holds an
 * invoice's header values, its currency list and its item rows. The nested classes describe Z-day
 * report data, a receipt being posted with its lines, taxes, payments and signature, and the
 * response to a save. The nested types are ordinary members and do not inherit from RevmaxInvoice.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class RevmaxInvoice
    {
        #region Receipt Class
        public string Currency { get; set; }

        public string BranchName { get; set; }

        public string InvoiceNumber { get; set; }
        public string OriginalInvoiceNumber { get; set; }
        public string CustomerName { get; set; }
        public string CustomerVatNumber { get; set; }
        public string CustomerAddress { get; set; }
        public string CustomerTelephone { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerTIN { get; set; }
        /// <summary>
        /// InvoiceAmount and InvoiceTaxAmount are strings, so any number format they hold is set by
        /// whoever fills them.
        /// </summary>
        public string InvoiceAmount { get; set; }
        public string InvoiceTaxAmount { get; set; }
        public string Istatus { get; set; }
        public string Cashier { get; set; }
        public string InvoiceComment { get; set; }

        /// <summary>
        /// CurrenciesXml has no initializer and is null until assigned. ItemsXml starts as an empty
        /// list, so items can be added at once.
        /// </summary>
        public List<RevmaxCurrency> CurrenciesXml { get; set; }
        public List<RevmaxItem> ItemsXml { get; set; } = new List<RevmaxItem>();

        /// <summary>
        /// Every field is a string, quantities and amounts included.
        /// </summary>
        public class RevmaxItem
        {
            public string HH { get; set; } // "item row number"
            public string ITEMCODE { get; set; } // "item code"
            public string ITEMNAME1 { get; set; } // "item name 1"
            public string ITEMNAME2 { get; set; } // "item name 2"
            public string QTY { get; set; } //"item quantity"
            public string PRICE { get; set; } // "item price"
            public string AMT { get; set; } //"item amount"
            public string TAX { get; set; } //"item tax amount"
            public string TAXR { get; set; } // "item tax percent"
        }
        public class RevmaxCurrency
        {
            public string Name { get; set; }
            public string Amount { get; set; }
            public string Rate { get; set; }
        }
        #endregion
        #region Z-day Report Class
        /// <summary>
        /// ZREPORTS is null until assigned.
        /// </summary>
        public class RevmaxZReportData
        {
            public List<RevmaxZReport> ZREPORTS { get; set; }
        }
        /// <summary>
        /// Each report carries identifiers, a header of text lines, overall totals and one VAT
        /// total per rate. DATE and TIME are kept as strings.
        /// </summary>
        public class RevmaxZReport
        {
            public string Signature { get; set; }
            public string DATE { get; set; }
            public string TIME { get; set; }
            public RevmaxHeader HEADER { get; set; }
            public string VATNUM { get; set; }
            public string TIN { get; set; }
            public string BPNUM { get; set; }
            public string TAXOFFICE { get; set; }
            public string Znumber { get; set; }
            public string EFDSERIAL { get; set; }
            public string REGISTRATIONDATE { get; set; }
            public string USER { get; set; }
            public string CURRENCY { get; set; }
            public RevmaxTotals TOTALS { get; set; }
            public List<RevmaxVatTotal> VATTOTALS { get; set; }

        }
        public class RevmaxHeader
        {
            public List<string> LINE { get; set; }
        }
        /// <summary>
        /// Every total, including the ticket counts, is stored as a string.
        /// </summary>
        public class RevmaxTotals
        {
            public string DAILYTOTALAMOUNT { get; set; }
            public string GROSS { get; set; }
            public string CORRECTIONS { get; set; }
            public string DISCOUNTS { get; set; }
            public string SURCHARGES { get; set; }
            public string TICKETSVOID { get; set; }
            public string TICKETSVOIDTOTAL { get; set; }
            public string TICKETSFISCAL { get; set; }
            public string TICKETSNONFISCAL { get; set; }
        }
        public class RevmaxVatTotal
        {
            public string VATRATE { get; set; }
            public string NETTAMOUNT { get; set; }
            public string TAXAMOUNT { get; set; }
        }
        #endregion
        #region Receipt POST
        public class RevmaxReceiptResponse
        {
            public RevmaxReceipt Receipt { get; set; }
        }
        /// <summary>
        /// Unlike the invoice item rows, this receipt uses typed numbers: decimal for amounts and
        /// int for counters, with a DateTime ReceiptDate.
        /// </summary>
        public class RevmaxReceipt
        {
            public string ReceiptType { get; set; }
            public string ReceiptCurrency { get; set; }
            public int ReceiptCounter { get; set; }
            public int ReceiptGlobalNo { get; set; }
            public string InvoiceNo { get; set; }
            public string BuyerData { get; set; }
            public string ReceiptNotes { get; set; }
            public DateTime ReceiptDate { get; set; }
            /// <summary>
            /// CreditDebitNote is a class reference and stays null unless assigned.
            /// </summary>
            public RevmaxCreditDebitNote CreditDebitNote { get; set; }
            /// <summary>
            /// This tells whether ReceiptLineTotal and ReceiptLinePrice already include tax.
            /// </summary>
            public bool ReceiptLinesTaxInclusive { get; set; }
            public List<RevmaxReceiptLine> ReceiptLines { get; set; }
            public List<RevmaxReceiptTax> ReceiptTaxes { get; set; }
            public List<RevmaxReceiptPayment> ReceiptPayments { get; set; }
            public decimal ReceiptTotal { get; set; }
            public string ReceiptPrintForm { get; set; }
            public RevmaxReceiptDeviceSignature ReceiptDeviceSignature { get; set; }
        }
        /// <summary>
        /// TaxID, TaxCode and TaxPercent on a line carry the same fields as a RevmaxReceiptTax
        /// entry.
        /// </summary>
        public class RevmaxReceiptLine
        {
            public string ReceiptLineName { get; set; }
            public int ReceiptLineNo { get; set; }
            public string ReceiptLineQuantity { get; set; }
            public string ReceiptLineType { get; set; }
            public decimal ReceiptLineTotal { get; set; }
            public int TaxID { get; set; }
            public string ReceiptLineHSCode { get; set; }
            public decimal ReceiptLinePrice { get; set; }
            public string TaxCode { get; set; }
            public decimal TaxPercent { get; set; }
                    }
        /// <summary>
        /// Holds one tax bucket with the sales amount including tax and the tax amount.
        /// </summary>
        public class RevmaxReceiptTax
        {
            public decimal SalesAmountWithTax { get; set; }
            public decimal TaxAmount { get; set; }
            public int TaxID { get; set; }
            public string TaxCode { get; set; }
            public decimal TaxPercent { get; set; }
        }
        public class RevmaxReceiptPayment
        {
            public string MoneyTypeCode { get; set; }
            public decimal PaymentAmount { get; set; }
        }
        public class RevmaxReceiptDeviceSignature
        {
            public string Hash { get; set; }
            public string Signature { get; set; }
        }
        /// <summary>
        /// ReceiptID is nullable, so a note may leave it unset while still giving DeviceID,
        /// ReceiptGlobalNo and FiscalDay.
        /// </summary>
        public class RevmaxCreditDebitNote
        {
            public int DeviceID { get; set; }
            public int? ReceiptID { get; set; }
            public int ReceiptGlobalNo { get; set; }
            public int FiscalDay { get; set; }
        }
        /// <summary>
        /// Returns the fiscal day, QR code, global receipt number and verification data for a saved
        /// receipt, together with an InvoiceID.
        /// </summary>
        public class RevmaxSaveResponse
        {
           public string FiscalDay { get; set; }
           public string QRCode { get; set; }
           public int ReceiptGlobalNo { get; set; }
           public string VerificationCode { get; set; }
           public string VerificationLink { get; set; }
           public int InvoiceID { get; set; }
        }
        #endregion
    }
}
