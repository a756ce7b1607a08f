/*
 * Describes one invoice line and checks the fields the constructor treats as required. These are a
 * non-null quantity and product code, a positive sequence number, and a description of 1 to 250
 * characters that is not blank. An item code must also be present. Price, total, discount, tax
 * list and measurement are stored as given, with no range or null checks.
 */
using System.Collections.Generic;
using BelraBex.ESD.Malawi.Core.ValueObjects;
using BelraBex.ESD.Malawi.Domain;
using BelraBex.ESD.Malawi.Domain.ValueObjects;
using BelraBex.ESD.Malawi.Models;

namespace BelraBex.ESD.Malawi
{
    internal sealed class IntegrationInvoiceItem
    {
        public int ItemSequenceNumber { get; }
        public string Description { get; }
        public Quantity Quantity { get; }
        public decimal UnitPrice { get; }
        public bool IsTaxInclusive { get; }
        public string ItemCode { get; }
        public bool IsService { get; }
        public decimal Discount { get; }
        public ProductCode ProductCode { get; }
        public IReadOnlyList<Tax> Tax { get; }
        public Measurement Measurement { get; }
        public decimal TotalAmount { get; }

        public IntegrationInvoiceItem(
            int itemSequenceNumber,
            string description,
            Quantity quantity,
            decimal unitPrice,
            decimal totalAmount,
            bool isTaxInclusive,
            string itemCode,
            bool isService,
            decimal discount,
            Domain.ValueObjects.ProductCode productCode,
            IReadOnlyList<Tax> Tax,
            Measurement measurement)
        {
            if (quantity == null) throw new System.ArgumentNullException(nameof(quantity));
            if (productCode == null) throw new System.ArgumentNullException(nameof(productCode));
            // Zero and negative values are rejected. Numbering therefore starts at 1 or higher,
            // but uniqueness across lines is not checked here.
            if (itemSequenceNumber <= 0) throw new DomainValidationException("Sequence Number must be positive");
            if (string.IsNullOrWhiteSpace(description)) throw new DomainValidationException("Description is required");
            // The length counts characters, spaces included. A 250-character description passes
            // and a 251-character one throws.
            if (description.Length > 250) throw new DomainValidationException("Description may not exceed 250 characters");
            if (string.IsNullOrWhiteSpace(itemCode)) throw new DomainValidationException("Item Code is required");
            
            
            // The total is stored as supplied. It is not recomputed from quantity, unit price or
            // discount.
            ItemSequenceNumber = itemSequenceNumber;
            Description = description;
            Quantity = quantity;
            UnitPrice = unitPrice;
            TotalAmount = totalAmount;
            IsTaxInclusive = isTaxInclusive;
            ItemCode = itemCode;
            IsService = isService;
            Discount = discount;
            ProductCode = productCode;
            this.Tax = Tax;
            Measurement = measurement;
        }
    }
}
