/*
 * Converts a local product and quantity into the stock update line that StockAdapter.UpdateStock
 * sends.
 */
using System;
using BelraBex.ESD.Malawi.Domain;
using BelraBex.ESD.Malawi.Domain.ValueObjects;
using BelraBex.ESD.Malawi.Models;

namespace BelraBex.ESD.Malawi.Stock
{
    internal static class StockMapper
    {
        public static IntegrationStockUpdateItem Map(Infrastructure.Common.Models.SdhProductModel pProduct, decimal pQuantity)
        {
            var productCode = new ProductCode(pProduct.ESDGoodsCode);
            // The product's display name becomes the update's item code.
            var productName = pProduct.Name;
            // The decimal quantity is converted to double before being wrapped.
            var quantity = new Quantity(Convert.ToDouble(pQuantity));
            
            return new IntegrationStockUpdateItem(
                productCode,
                productName,
                quantity);
        }
    }
}
