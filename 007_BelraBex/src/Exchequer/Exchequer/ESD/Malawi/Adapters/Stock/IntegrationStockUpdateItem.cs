/*
 * Holds one stock line to push to the fiscal service: product code, item code and quantity. The
 * product code and quantity must be non-null, and StockAdapter.UpdateStock reads their Value
 * properties.
 */
using BelraBex.ESD.Malawi.Domain.ValueObjects;
using BelraBex.ESD.Malawi.Models;

namespace BelraBex.ESD.Malawi.Stock
{
    internal class IntegrationStockUpdateItem
    {
        public ProductCode ProductCode { get; }
        public string ItemCode { get; }
        public Quantity Quantity { get; }

        public IntegrationStockUpdateItem(
            ProductCode pProductCode,
            string pItemCode,
            Quantity pQuantity)
        {
            if (pProductCode == null) throw new System.ArgumentNullException(nameof(pProductCode));
            if (pQuantity == null) throw new System.ArgumentNullException(nameof(pQuantity));
            
            ProductCode = pProductCode;
            // The item code is stored without any null or empty check, unlike the other two
            // values.
            ItemCode = pItemCode;
            Quantity = pQuantity;
        }
    }
}
