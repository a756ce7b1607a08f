/*
 * Builds an invoice ready for submission and refuses to construct one that breaks the fiscal
 * rules. Identity, issuer and currency value objects must be present. The currency and conversion
 * rate must agree, and business-to-business invoices need full customer details. Relief supply
 * invoices need B2B status, VAT 5 details and exactly one line. All checks run in the constructor
 * before any property is assigned, so an instance that exists has passed them.
 */
using System.Collections.Generic;
using System.Linq;
using BelraBex.ESD.Malawi.Domain;
using BelraBex.ESD.Malawi.Domain.ValueObjects;

namespace BelraBex.ESD.Malawi
{
    internal sealed class IntegrationInvoice
    {
        public TerminalId TerminalId { get; }
        public InvoiceNumber InvoiceNumber { get; }
        public InvoiceNumber OriginalInvoiceNumber { get; }
        public IssuerName IssuerName { get; }
        public string CustomerName { get; }
        public string CustomerAddress { get; }
        public string CustomerTin { get; }
        public ReceiptTypeCode ReceiptTypeCode { get; }
        public CurrencyType CurrencyType { get; }
        public double ConversionRate { get; }
        public bool IsExport { get; }
        public bool IsReliefSupply { get; }
        public Vat5Details Vat5Details { get; }
        public bool IsB2B { get; }
        public IReadOnlyList<IntegrationInvoiceItem> Items { get; }

        public IntegrationInvoice(
            TerminalId pTerminalID,
            InvoiceNumber pInvoiceNumber,
            InvoiceNumber pOriginalInvoiceNumber,
            IssuerName pIssuerName,
            bool pIsB2B,
            string pCustomerName,
            string pCustomerAddress,
            string pCustomerTin,
            ReceiptTypeCode pReceiptTypeCode,
            CurrencyType pCurrencyType,
            double pConversionRate,
            bool pIsExport,
            bool pIsReliefSupply,
            Vat5Details pVat5Details,
            IReadOnlyList<IntegrationInvoiceItem> pItems)
        {
            if (pTerminalID == null) throw new System.ArgumentNullException(nameof(pTerminalID));
            if (pInvoiceNumber == null) throw new System.ArgumentNullException(nameof(pInvoiceNumber));
            if (pIssuerName == null) throw new System.ArgumentNullException(nameof(pIssuerName));
            if (pCurrencyType == null) throw new System.ArgumentNullException(nameof(pCurrencyType));
            // Only Malawian kwacha is pinned to a rate of 1.0. "MWK" with 1.25 throws, while any
            // other currency code accepts any rate, including zero or negative.
            if (pCurrencyType.Value == "MWK" && pConversionRate != 1.0) throw new DomainValidationException("Conversion Rate must be 1.0 when using 'MWK' currency.");
            
            // TIN, name and address are each checked with IsNullOrWhiteSpace, so a value of only
            // spaces fails just like an empty one. For non-B2B invoices all three may be null.
            if (pIsB2B)
            {
                if (string.IsNullOrWhiteSpace(pCustomerTin)) throw new DomainValidationException("Customer TIN is required for B2B invoices.");
                if (string.IsNullOrWhiteSpace(pCustomerName)) throw new DomainValidationException("Customer Name is required for B2B invoices.");
                if (string.IsNullOrWhiteSpace(pCustomerAddress)) throw new DomainValidationException("Customer Address is required for B2B invoices.");
            }
            // Any() throws ArgumentNullException when the item list itself is null. An empty list
            // raises the domain error instead.
            if (!pItems.Any()) throw new DomainValidationException("Invoice must contain at least one item");

            // Relief requires B2B, so the TIN, name and address checks above have already run. The
            // message mentions only the TIN.
            if (pIsReliefSupply)
            {
                if (!pIsB2B) throw new DomainValidationException("Customer TIN is required for relief supply invoices.");
                if (pVat5Details == null) throw new DomainValidationException("VAT 5 Certificate is required for relief supply invoices.");
                
                // One line is the limit. Two items with relief set throw, while the same two items
                // without relief pass.
                if (pItems.Count > 1)
                {
                    throw new DomainValidationException("When the Invoice Type is set to Relief, only one (1) transaction can be invoiced at a time. " +
                                                        "Please ensure the invoice contains a single line item before proceeding. " +
                                                        "This does not apply to payments and (-) expense types.");
                }
            }
            
            TerminalId = pTerminalID;
            InvoiceNumber = pInvoiceNumber;
            OriginalInvoiceNumber = pOriginalInvoiceNumber;
            IssuerName = pIssuerName;
            IsB2B = pIsB2B;
            CustomerName = pCustomerName;
            CustomerAddress = pCustomerAddress;
            CustomerTin = pCustomerTin;
            ReceiptTypeCode = pReceiptTypeCode;
            CurrencyType = pCurrencyType;
            ConversionRate = pConversionRate;
            IsExport = pIsExport;
            IsReliefSupply = pIsReliefSupply;
            Vat5Details = pVat5Details;
            Items = pItems;
        }
    }
}
