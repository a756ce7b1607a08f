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
            int pItemSequenceNumber,
            string pDescription,
            Quantity pQuantity,
            decimal pUnitPrice,
            decimal pTotalAmount,
            bool pIsTaxInclusive,
            string pItemCode,
            bool pIsService,
            decimal pDiscount,
            Domain.ValueObjects.ProductCode pProductCode,
            IReadOnlyList<Tax> pTaxes,
            Measurement pMeasurement)
        {
            if (pQuantity == null) throw new System.ArgumentNullException(nameof(pQuantity));
            if (pProductCode == null) throw new System.ArgumentNullException(nameof(pProductCode));
            if (pItemSequenceNumber <= 0) throw new DomainValidationException("Sequence Number must be positive");
            if (string.IsNullOrWhiteSpace(pDescription)) throw new DomainValidationException("Description is required");
            if (pDescription.Length > 250) throw new DomainValidationException("Description may not exceed 250 characters");
            if (string.IsNullOrWhiteSpace(pItemCode)) throw new DomainValidationException("Item Code is required");
            
            
            ItemSequenceNumber = pItemSequenceNumber;
            Description = pDescription;
            Quantity = pQuantity;
            UnitPrice = pUnitPrice;
            TotalAmount = pTotalAmount;
            IsTaxInclusive = pIsTaxInclusive;
            ItemCode = pItemCode;
            IsService = pIsService;
            Discount = pDiscount;
            ProductCode = pProductCode;
            Tax = pTaxes;
            Measurement = pMeasurement;
        }
    }
}
