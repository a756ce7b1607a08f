/*
 * Rebuilds each invoice item with IsService set to the inverse of its stock item's IsProduct flag,
 * copying every other field. Stock items are matched by product code, and the first match wins.
 * One invoice line without a stock item throws DomainValidationException and stops the whole list.
 */
using BelraBex.ESD.Malawi.Domain;
using BelraBex.ESD.Malawi.Stock;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex.ESD.Malawi.Core.Services
{
	internal static class ServiceAllocator
	{
		public static IReadOnlyList<IntegrationInvoiceItem> Apply(IReadOnlyList<IntegrationInvoiceItem> pInvoiceItems, IReadOnlyList<StockItem> pStockItems)
		{
			return pInvoiceItems.Select(invoiceItem =>
			{
				var stockItem = pStockItems.FirstOrDefault(i => i.ProductCode == invoiceItem.ProductCode.Value)
								?? throw new DomainValidationException("Could not load stock item for line item " +
				                                                       $"'{invoiceItem.ItemCode}' with product code '{invoiceItem.ProductCode.Value}'");

				return new IntegrationInvoiceItem(
					invoiceItem.ItemSequenceNumber,
					invoiceItem.Description,
					invoiceItem.Quantity,
					invoiceItem.UnitPrice,
					invoiceItem.TotalAmount,
					invoiceItem.IsTaxInclusive,
					invoiceItem.ItemCode,
					!stockItem.IsProduct,
					invoiceItem.Discount,
					invoiceItem.ProductCode,
					invoiceItem.Tax,
					invoiceItem.Measurement);
			}).ToList();
		}
	}
}
