/*
 * Spreads invoice-level discount amounts across the invoice items that carry each discount's tax
 * code, in proportion to item totals, and returns rebuilt items holding the allocated discount.
 * Discounts are first summed per tax code. One tracker per item holds that item's running
 * allocation across every tax-code group. Distribute works in rounds: it shares what is left in
 * proportion among items that still have room, corrects cent rounding, and caps each share at the
 * item's remaining amount. A tax code with no matching item, or an amount left over after
 * allocation, raises DomainValidationException.
 */
using BelraBex.ESD.Malawi.Invoicing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex.ESD.Malawi.Domain.Services;

internal class DiscountAllocator
{
	public static IReadOnlyList<IntegrationInvoiceItem> Apply(IReadOnlyList<IntegrationInvoiceItem> pItems,
		IReadOnlyList<IntegrationInvoiceDiscount> pDiscounts)
	{
		// With no discounts the input list itself is returned, not a rebuilt copy.
		if (pDiscounts.Count == 0)
		{
			return pItems;
		}

		// Gather discounts together
		var discountsByTaxCode = pDiscounts.GroupBy(d => d.Tax.Code).ToDictionary(g => g.Key, g => g.Sum(d => d.Amount));

		// Setup trackers to track current behaviour and state
		var itemStateTrackers = pItems.Select(i => new ItemStateTracker(i)).ToList();

		foreach (var discountEntry in discountsByTaxCode)
		{
			var taxCode = discountEntry.Key;
			var totalDiscountAmount = discountEntry.Value;

			// An item listing several tax codes can join several groups; its shared tracker keeps
			// earlier allocations, so later groups only see what is left of its total.
			var filteredTrackers =
				itemStateTrackers.Where(
					t => t.Item.Tax.Any(tc => tc.Code == taxCode)).ToList();

			if (filteredTrackers.Count == 0)
			{
				throw new DomainValidationException("The tax code on the negative expense(s) does not match any of " +
														"the tax codes on the sales items. The invoice cannot be created until this is corrected.");
			}

			var remainingAmount = Distribute(totalDiscountAmount, filteredTrackers);
			// A positive remainder means the matching items' totals could not absorb the whole
			// discount for this tax code.
			if (remainingAmount > 0.00m)
			{
				throw new DomainValidationException(
					"The total value of the Negative Expense item(s) cannot exceed " +
					"the total value of the Sales item(s) with the same Tax Code. The invoice cannot be created until this is corrected.");
			}
		}

        // Items rebuilt with AllocatedDiscount as their discount; items that matched no discount
        // get 0.
        return itemStateTrackers.Select(t => new IntegrationInvoiceItem(
			t.Item.ItemSequenceNumber,
			t.Item.Description,
			t.Item.Quantity,
			t.Item.UnitPrice,
			t.Item.TotalAmount,
			t.Item.IsTaxInclusive,
			t.Item.ItemCode,
			t.Item.IsService,
			t.AllocatedDiscount,
			t.Item.ProductCode,
			t.Item.Tax,
			t.Item.Measurement))
			.ToList()
			.AsReadOnly();
	}

	private static decimal Distribute(decimal amount, List<ItemStateTracker> trackers)
	{
		var remainingToDistribute = amount;

		while (remainingToDistribute > 0m)
		{
			var availableTrackers =
				trackers.Where(t => t.RemainingAmount > 0m).ToList();
			if (!availableTrackers.Any())
			{
				break;
			}

			// The basis is each item's full TotalAmount, not its remaining amount.
			var totalBasisDecAmount = availableTrackers.Sum(t => t.Item.TotalAmount);
			if (totalBasisDecAmount == 0m)
			{
				break;
			}

			var allocationMap = new Dictionary<ItemStateTracker, decimal>();
			decimal totalAllocated = 0;
			foreach (var t in availableTrackers)
			{
				// Example: 10.00 over totals 30 and 70 gives 3.00 and 7.00; 1.00 over three items
				// of 1 each gives 0.33 each, 0.99 in all.
				decimal share = Math.Round(remainingToDistribute * (t.Item.TotalAmount / totalBasisDecAmount), 2, MidpointRounding.AwayFromZero);
				allocationMap[t] = share;
				totalAllocated += share;
			}

			decimal rem = remainingToDistribute - totalAllocated;
			if (rem != 0m)
			{
				int sign = Math.Sign(rem);
				// Continuing the example, a 0.01 leftover is one cent, added to the largest-total
				// item; with more cents than items the loop wraps round the sorted list.
				int cents = (int)Math.Round(Math.Abs(rem) / 0.01m);

				var sortedByAmount = availableTrackers.OrderByDescending(t => t.Item.TotalAmount).ToList();

				for (int i = 0; i < cents; i++)
				{
					var tracker = sortedByAmount[i % sortedByAmount.Count];
					allocationMap[tracker] += sign * 0.01m;
				}
			}

			decimal batchAllocated = 0;
			foreach (var t in availableTrackers)
			{
				decimal proposed = allocationMap[t];

				// Capping at the item's remaining amount leaves any excess in
				// remainingToDistribute for the next round, spread among the items that still have
				// room.
				decimal actual = Math.Min(proposed, t.RemainingAmount);
				actual = Math.Max(0, actual);

				t.AllocatedDiscount += actual;
				batchAllocated += actual;
			}

			// Stops when a round allocates nothing, so the loop cannot spin forever.
			if (batchAllocated <= 0m)
			{
				break;
			}

			remainingToDistribute -= batchAllocated;
		}

		return remainingToDistribute;
	}

    private class ItemStateTracker
    {
        public IntegrationInvoiceItem Item { get; }
        public decimal AllocatedDiscount { get; set; }
        /// <summary>
        /// Recomputed on each read from the item total and the running allocation.
        /// </summary>
        public decimal RemainingAmount => Item.TotalAmount - AllocatedDiscount;

        public ItemStateTracker(IntegrationInvoiceItem pItem)
        {
            Item = pItem;
            AllocatedDiscount = 0m;
        }
    }
}
