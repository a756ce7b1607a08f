/*
 * Holds the line items, discounts, payments and refunds of one invoice and derives its totals on
 * demand. Discounts are kept as amounts per tax code and spread across items in whole cents by
 * AllocateDiscounts. That spreading runs lazily whenever DiscountAmount, GrossAmount or Balance is
 * read while the dirty flag is set; adding items or discounts, or reconciling item amounts, sets
 * the flag. ReconcileItemAmounts snaps item amounts to cents that add up to the rounded invoice
 * total. Balance is the discounted gross minus the net of payments and refunds over the four
 * payment types.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using BelraBex.ESD.Tanzania.Enums;

#endregion

namespace BelraBex.ESD.Tanzania.Models
{
    internal class EsdInvoice
    {
        #region Member Fields

        private readonly List<EsdInvoiceItem> mItems = new List<EsdInvoiceItem>();
        private readonly List<EsdInvoicePayment> mPayments = new List<EsdInvoicePayment>();
        private readonly List<EsdInvoiceRefund> mRefunds = new List<EsdInvoiceRefund>();
        private readonly List<EsdInvoiceDiscount> mDiscounts = new List<EsdInvoiceDiscount>();
        /// <summary>
        /// Set when items or discounts change, so the next read of a discount-dependent total
        /// re-runs AllocateDiscounts; payments and refunds never set it because they do not affect
        /// the allocation.
        /// </summary>
        private bool mIsDirty;

        #endregion

        #region Properties

        public IReadOnlyList<EsdInvoiceItem> Items => mItems;
        public IReadOnlyList<EsdInvoicePayment> Payments => mPayments;
        public IReadOnlyList<EsdInvoiceRefund> Refunds => mRefunds;
        public IReadOnlyList<EsdInvoiceDiscount> Discounts => mDiscounts;
        public EsdInvoiceConfiguration Configuration { get; }

        #endregion

        #region Calculations

        /// <summary>
        /// Each of these is recomputed on every read; only the discount allocation behind
        /// DiscountAmount, GrossAmount and Balance is cached through the dirty flag.
        /// </summary>
        public decimal CashAmount => calculateCashAmount();
        public decimal CreditAmount => calculateCreditAmount();
        public decimal ChequeAmount => calculateChequeAmount();
        public decimal EMoneyAmount => calculateEMoneyAmount();
        public decimal VATAmount => calculateVATAmount();
        public decimal GrossAmount => calculateGrossAmount();
        public decimal DiscountAmount => calculateDiscountAmount();
        public decimal Balance => calculateBalance();

        #endregion

        #region Constructor(s)

        public EsdInvoice(EsdInvoiceConfiguration configuration)
        {
            Configuration = configuration;
        }

        #endregion

        #region Member Methods

        #region Add Line Items

        private void addItem(EsdInvoiceItem pItem)
        {
            // Contains uses the item's equality, so an item already present is skipped and does
            // not mark the invoice dirty.
            if (mItems.Contains(pItem) == false)
            {
                mItems.Add(pItem);
                if (mIsDirty == false)
                    mIsDirty = true;
            }
        }

        public void AddItems(List<EsdInvoiceItem> pItems)
        {
            foreach (var item in pItems)
                addItem(item);
        }

        #endregion

        #region Add Discount(s)

        private void addDiscount(EsdInvoiceDiscount pDiscount)
        {
            if (mDiscounts.Contains(pDiscount) == false)
            {
                mDiscounts.Add(pDiscount);
                if (mIsDirty == false)
                    mIsDirty = true;
            }
        }

        public void AddDiscounts(List<EsdInvoiceDiscount> pDiscount)
        {
            // Only discounts not already held are counted, and reading Balance first allocates the
            // existing discounts if needed. Example: items of 50.00 with 30.00 paid leave 20.00,
            // so new discounts totalling 25.00 throw and none of the list is added.
            var newDiscounts = pDiscount.Except(mDiscounts).Sum(discount => discount.Amount);
            if (newDiscounts > Balance)
                throw new Exception("Added Discounts exceed remaining invoice balance.");
            foreach (var discount in pDiscount)
                addDiscount(discount);
        }

        #endregion

        #region Add Payment(s)

        public void AddPayments(List<EsdInvoicePayment> pPayments)
        {
            foreach (var payment in pPayments)
            {
                if (mPayments.Contains(payment) == false)
                    mPayments.Add(payment);
            }
        }

        #endregion

        #region Add Refund(s)

        public void AddRefunds(List<EsdInvoiceRefund> pRefunds)
        {
            foreach (var refund in pRefunds)
            {
                if (mRefunds.Contains(refund) == false)
                    mRefunds.Add(refund);
            }
        }

        #endregion

        #region Discount Spreading

        /// <summary>
        /// Spreads an amount, in whole cents, over the targets that still have a positive remaining
        /// balance, in proportion to that balance. Returns the input unchanged when it is zero or
        /// negative, when there are no targets, or when none has a remaining balance; otherwise it
        /// places all of it and returns zero. Example: 1.00 over remaining balances of 3.00 and
        /// 1.00 gives 300*100/400 = 75 cents and 25 cents.
        /// </summary>
        private decimal distributeWeighted(decimal pTotalAmount, List<EsdInvoiceItem> pTargets)
        {
            if (pTotalAmount <= 0m || pTargets.Count == 0)
                return pTotalAmount;

            var pool = (long)Math.Round(pTotalAmount * 100m);
            var eligible = pTargets.Where(i => i.RemainingBalance > 0m).ToList();
            if (eligible.Count == 0)
                return pTotalAmount;

            var totalRemaining = eligible.Sum(i => (long)Math.Round(i.RemainingBalance * 100m));
            var allocated = pool;
            foreach (var item in eligible)
            {
                var itemRemaining = (long)Math.Round(item.RemainingBalance * 100m);
                // Integer division floors each share and Min caps it at the item's own remaining
                // cents, so the shares can total less than the pool.
                var alloc = Math.Min(itemRemaining * pool / totalRemaining, itemRemaining);
                item.AllocatedDiscount += alloc / 100m;
                allocated -= alloc;
            }

            // Cents left over by flooring go to the item with the largest remaining balance after
            // this pass. Example: 1.00 over three remaining balances of 1.00 gives 33 cents each
            // and leaves 1 cent for this step.
            if (allocated != 0)
            {
                var first = eligible.OrderByDescending(i => i.RemainingBalance).First();
                first.AllocatedDiscount += allocated / 100m;
                allocated = 0;
            }

            return allocated / 100m;
        }

        /// <summary>
        /// Makes item amounts whole cents that add up to the invoice total rounded to cents, using
        /// largest-remainder rounding. Each amount is floored to cents, and the missing cents go
        /// one each to the items with the biggest dropped fractions. Example: 0.333, 0.333 and
        /// 0.334 total 100 cents and floor to 33 each; the one spare cent goes to the third item,
        /// giving 0.33, 0.33 and 0.34.
        /// </summary>
        public void ReconcileItemAmounts()
        {
            if (mItems.Count == 0)
                return;

            // Existing allocations are cleared because they were computed from the old amounts;
            // the dirty flag forces a fresh allocation on the next read.
            foreach (var item in mItems)
                item.AllocatedDiscount = 0m;
            mIsDirty = true;

            var roundedBalanceCents = (long)Math.Round(mItems.Sum(item => item.Amount) * 100m, MidpointRounding.AwayFromZero);
            var flooredCents = mItems.Select(item => (long)Math.Floor(item.Amount * 100m)).ToArray();
            var remainingCents = roundedBalanceCents - flooredCents.Sum();
            // Throws when the floored cents already exceed the rounded total, since there would be
            // cents to take away rather than hand out.
            if (remainingCents < 0)
                throw new Exception("Reconciled item amounts exceed the rounded invoice balance.");

            var largestFractions = mItems.Select((item, index) => index)
                                         .OrderByDescending(index => (mItems[index].Amount * 100m) - flooredCents[index])
                                         .ToList();
            for (var c = 0; c < remainingCents && c < largestFractions.Count; c++)
                flooredCents[largestFractions[c]]++;

            for (var i = 0; i < mItems.Count; i++)
            {
                var reconciledAmount = flooredCents[i] / 100m;
                // Only amounts that actually changed are pushed back through SetReconciledAmount.
                if (reconciledAmount != mItems[i].Amount)
                    mItems[i].SetReconciledAmount(reconciledAmount);
            }

            mIsDirty = true;
        }

        /// <summary>
        /// Recomputes every item's AllocatedDiscount from scratch. Discounts are summed per tax
        /// code and first spread only over items with that tax code; whatever could not be placed
        /// there is then spread over all items with a remaining balance. Does nothing when the
        /// invoice is not dirty. With no discounts it only zeroes the allocations and returns with
        /// the dirty flag still set.
        /// </summary>
        public void AllocateDiscounts()
        {
            if (mIsDirty == false)
                return;

            foreach (var item in mItems)
                item.AllocatedDiscount = 0m;
            if (mDiscounts.Count == 0)
                return;

            var discountPerTaxCode = mDiscounts.GroupBy(d => d.TaxCode)
                                                .ToDictionary(g => g.Key, g => g.Sum(d => d.Amount));

            var itemsPerTaxCode = mItems.ToLookup(i => i.TaxCode);

            var leftoverDiscounts = 0m;
            foreach (var kvp in discountPerTaxCode)
            {
                var candidates = itemsPerTaxCode[kvp.Key].ToList();
                var totalRemaining = kvp.Value;

                // A tax code's discounts may not exceed the undiscounted total of its items. A tax
                // code with no items sums to zero, so any positive discount for it throws here.
                if (totalRemaining > candidates.Sum(t => t.Amount))
                    throw new Exception($"Total amount of discounts for tax code '{(int)kvp.Key}' exceeds amount of charges using that tax code.");

                // distributeWeighted returns zero when it placed the whole amount, and the full
                // amount when no item of this code had a remaining balance.
                totalRemaining = distributeWeighted(totalRemaining, candidates);
                leftoverDiscounts += totalRemaining;
            }

            // The loop ends once the leftover is fully placed or a pass changes nothing, which
            // happens when no item has a remaining balance.
            while (true)
            {
                var candidates = mItems.Where(i => i.RemainingBalance > 0m).ToList();
                var previousLeftover = leftoverDiscounts;
                leftoverDiscounts = distributeWeighted(leftoverDiscounts, candidates);
                if (previousLeftover == leftoverDiscounts || leftoverDiscounts <= 0m)
                    break;
            }

            mIsDirty = false;
        }

        #endregion

        #region Calculations (Private)

        /// <summary>
        /// Net amount for one payment type: payments of that type minus refunds of that type, which
        /// can go negative.
        /// </summary>
        private decimal calculateAmountByType(EsdInvoicePaymentType pType)
        {
            var sumPositive = mPayments.Where(payment => payment.Type == pType)
                                       .Sum(payment => payment.Amount);
            var sumNegative = mRefunds.Where(refund => refund.Type == pType)
                                      .Sum(refund => refund.Amount);
            return sumPositive - sumNegative;
        }

        private decimal calculateCashAmount() => calculateAmountByType(EsdInvoicePaymentType.CASH);
        private decimal calculateCreditAmount() => calculateAmountByType(EsdInvoicePaymentType.CREDIT_CARD);
        private decimal calculateChequeAmount() => calculateAmountByType(EsdInvoicePaymentType.CHEQUE);
        private decimal calculateEMoneyAmount() => calculateAmountByType(EsdInvoicePaymentType.EMONEY);
        /// <summary>
        /// Reading DiscountAmount here triggers the allocation if the invoice is dirty.
        /// </summary>
        private decimal calculateGrossAmount() => mItems.Sum(item => item.Amount) - DiscountAmount;

        private decimal calculateVATAmount()
        {
            // Only items with the STANDARD tax code contribute VAT; other tax codes count as zero.
            return mItems.Where(item => item.TaxCode == EsdTaxCode.STANDARD)
                         .Sum(item => item.VATAmount);
        }

        private decimal calculateDiscountAmount()
        {
            if (mIsDirty)
                AllocateDiscounts();
            return mItems.Sum(item => item.AllocatedDiscount);
        }

        private decimal calculateBalance()
        {
            if (mIsDirty)
                AllocateDiscounts();
            // Example: items of 100.00, discounts of 10.00, cash of 50.00 and a 5.00 cash refund
            // give 90.00 - 45.00 = 45.00.
            return GrossAmount - CashAmount - CreditAmount - ChequeAmount - EMoneyAmount;
        }

        #endregion

        #region Validity Checks

        /// <summary>
        /// Checks discounts per tax code against the item totals for that code without throwing,
        /// and reports the first failure in pMessage. With no discounts, or when every code passes,
        /// it returns true with an empty message. A code with no items gets a different message
        /// from one whose discount is too large.
        /// </summary>
        public bool ValidateDiscounts(out string pMessage)
        {
            pMessage = string.Empty;
            if (mDiscounts.Count == 0)
                return true;

            var amountPerTaxCode = mItems.GroupBy(item => item.TaxCode)
                                         .ToDictionary(group => group.Key, group => group.Sum(item => item.Amount));
            var discountPerTaxCode = mDiscounts.GroupBy(discount => discount.TaxCode)
                                               .ToDictionary(group => group.Key, group => group.Sum(discount => discount.Amount));
            foreach (var discount in discountPerTaxCode)
            {
                var discountAmount = discount.Value;
                if (amountPerTaxCode.TryGetValue(discount.Key, out var receivedAmount) == false)
                {
                    pMessage = "The tax code on the negative expense(s) does not match any of the tax codes on the sales items. The invoice cannot be created until this is corrected.";
                    return false;
                }
                if (discountAmount > receivedAmount)
                {
                    pMessage = "The expense item cannot exceed the sales items with the same Tax Code. The invoice cannot be created until this is corrected.";
                    return false;
                }
            }
            return true;
        }

        #endregion

        #endregion
    }
}
