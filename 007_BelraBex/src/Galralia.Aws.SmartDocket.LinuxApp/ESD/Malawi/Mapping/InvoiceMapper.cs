/*
 * Turns a stored invoice and its transactions into an ESD integration invoice, and that invoice
 * into a create-invoice request. Transactions are sorted by levy id, cached payment types and
 * cached expense types, and each remaining chargeable transaction becomes an item through
 * CreateInvoiceItem, which folds its linked levy transactions in as extra tax codes. MapItems then
 * checks item tax rates against InvoiceAdapter's codes, applies ServiceAllocator with the stock
 * items, merges or splits service lines by buyer invoice type, checks stock and finally applies
 * discounts. MapExternalToInvoice adds header data and a conversion rate, and MapToCreateRequest
 * flattens the result into request DTOs. Every lookup reads the static SdlCache, so it must be
 * loaded before any method here runs.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex.ESD.Malawi.Core.Services;
using BelraBex.ESD.Malawi.Core.ValueObjects;
using BelraBex.ESD.Malawi.Domain;
using BelraBex.ESD.Malawi.Domain.Services;
using BelraBex.ESD.Malawi.Domain.ValueObjects;
using BelraBex.ESD.Malawi.Invoicing;
using BelraBex.ESD.Malawi.Models;
using BelraBex.ESD.Malawi.Stock;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex.ESD.Malawi.Mapping
{
    /// <summary>
    /// Stateless apart from its reads of SdlCache and the adapters, so calls do not depend on each
    /// other except through the data they pass.
    /// </summary>
    internal static class InvoiceMapper
    {
        /// <summary>
        /// A positive LevyID marks a levy line. It is linked to its source line through
        /// LevySource_TransactionID and is priced into that item rather than issued as its own
        /// item. Empty input yields an empty list.
        /// </summary>
        public static List<SdhTransactionModel> GetLevyTransactions(List<SdhTransactionModel> pTransactions)
        {
            List<SdhTransactionModel> libraTransactions = pTransactions.Where(tn => tn.LevyID > 0).ToList();

            return libraTransactions;
        }

        /// <summary>
        /// Matches PaymentTypeID against the cached payment types not flagged ShowAsRefund, the
        /// complement of GetRefundTransactions. A transaction whose PaymentTypeID matches no cached
        /// type lands in neither list.
        /// </summary>
        public static List<SdhTransactionModel> GetPaymentTransactions(List<SdhTransactionModel> pTransactions)
        {
            List<SdlPaymentTypeModel> paymentTypes = SdlCache.PaymentTypes.Where(pt => !pt.ShowAsRefund).ToList();
            List<SdhTransactionModel> libraTransactions = pTransactions.Where(tn => paymentTypes.Any(rt => rt.PaymentTypeID == tn.PaymentTypeID)).ToList();

            return libraTransactions;
        }

        public static List<SdhTransactionModel> GetRefundTransactions(List<SdhTransactionModel> pTransactions)
        {
            List<SdlPaymentTypeModel> refundTypes = SdlCache.PaymentTypes.Where(pt => pt.ShowAsRefund).ToList();
            List<SdhTransactionModel> libraTransactions = pTransactions.Where(tn => refundTypes.Any(rt => rt.PaymentTypeID == tn.PaymentTypeID)).ToList();            

            return libraTransactions;
        }

        /// <summary>
        /// Discounts are transactions whose expense type is flagged IsCredit. CreateInvoiceDiscount
        /// turns them into invoice discounts instead of items.
        /// </summary>
        public static List<SdhTransactionModel> GetDiscountTransactions(List<SdhTransactionModel> pTransactions)
        {
            List<SdlExpenseTypeModel> discountTypes = SdlCache.ExpenseTypes.Where(et => et.IsCredit).ToList();
            List<SdhTransactionModel> libraTransactions = pTransactions.Where(tn => discountTypes.Any(dt => dt.ExpenseTypeID == tn.ExpenseTypeID)).ToList();

            return libraTransactions;
        }

        /// <summary>
        /// The ExpenseTypeID &gt; 0 guard stops transactions that carry no expense type from
        /// matching a cached non-credit type whose id is zero.
        /// </summary>
        public static List<SdhTransactionModel> GetPositiveExpenseTransactions(List<SdhTransactionModel> pTransactions)
        {
            List<SdlExpenseTypeModel> positiveExpenseTypes = SdlCache.ExpenseTypes.Where(et => !et.IsCredit).ToList();
            List<SdhTransactionModel> libraTransactions = pTransactions.Where(tn => tn.ExpenseTypeID > 0 && positiveExpenseTypes.Any(pe => pe.ExpenseTypeID == tn.ExpenseTypeID)).ToList();

            return libraTransactions;
        }

        /// <summary>
        /// Chargeable means "none of the five categories above". A transaction in several
        /// categories is removed once. Except also drops duplicate elements, since it returns a
        /// distinct set. MapItems repeats the same chain, so the two must change together.
        /// </summary>
        public static List<SdhTransactionModel> GetChargeableTransactions(List<SdhTransactionModel> pTransactions)
        {
            List<SdhTransactionModel> refunds = GetRefundTransactions(pTransactions);
            List<SdhTransactionModel> payments = GetPaymentTransactions(pTransactions);
            List<SdhTransactionModel> discounts = GetDiscountTransactions(pTransactions);
            List<SdhTransactionModel> levies = GetLevyTransactions(pTransactions);
            List<SdhTransactionModel> expenses = GetPositiveExpenseTransactions(pTransactions);

            List<SdhTransactionModel> libraTransactions = pTransactions.Except(refunds).Except(payments).Except(discounts).Except(levies).Except(expenses).ToList();

            return libraTransactions;
        }

        /// <summary>
        /// The expense type lookup sits outside the try. A transaction with no cached expense type
        /// therefore throws InvalidOperationException from First and is not rewrapped.
        /// </summary>
        public static IntegrationInvoiceDiscount CreateInvoiceDiscount(SdhTransactionModel pTransaction)
        {
            SdlExpenseTypeModel expenseType = SdlCache.ExpenseTypes.First(et => et.ExpenseTypeID == pTransaction.ExpenseTypeID);

            try
            {
                TaxInfo tax = SdlCache.Taxes.FirstOrDefault(t => t.mTaxID == pTransaction.Tax1ID);
                // The mTaxID check is what rejects a Tax1ID that has no cached tax.
                if (tax.mTaxID <= 0)
                {
                    throw new DomainValidationException("Could not find tax information for this expense type. Check if tax is linked.");
                }

                // Unlike items, which take the rate from the transaction's Tax1Perc, the discount
                // takes its rate from the cached tax's mPercentage.
                var invoiceTax = new Tax(tax.mESDTaxCategoryCode, tax.mPercentage);
                // Credit transactions may carry a negative amount, and the discount is always
                // positive. For example, an Amount of -50 gives a discount of 50.
                decimal discountAmount = Math.Abs(pTransaction.Amount);

                return new IntegrationInvoiceDiscount(invoiceTax, discountAmount);
            }
            catch (DomainValidationException ex)
            {
                // Rethrows with the expense type name in front. The new exception keeps only the
                // message text, not the inner exception.
                throw new DomainValidationException($"Validation failed for '{expenseType.Name}':\r\n{ex.Message}");
            }
        }

        /// <summary>
        /// One discount per credit expense transaction, in transaction list order.
        /// DiscountAllocator spreads them over the items once the items are final.
        /// </summary>
        private static List<IntegrationInvoiceDiscount> mapDiscounts(SdhInvoiceModel pInvoice)
        {
            List<SdhTransactionModel> discounts = GetDiscountTransactions(pInvoice.Transactions);

            return discounts.Select(CreateInvoiceDiscount).ToList();
        }

        /// <summary>
        /// Builds one tax-inclusive item for a chargeable transaction. Product lines take their
        /// code and name from the product, or from its master product when MasterProductID is set,
        /// and add one tax code per linked percentage levy. Expense lines take them from the
        /// expense type. The discount is always 0 here because discounts are allocated later in
        /// MapItems. If neither ProductID nor ExpenseTypeID is positive, the item is built from the
        /// initial nulls and zeros.
        /// </summary>
        public static IntegrationInvoiceItem CreateInvoiceItem(SdhTransactionModel pTransaction, int pLineNumber, List<SdhTransactionModel> pLevyTransactions)
        {
            try
            {
                var isService = false;
                ProductCode productCode = null;
                string itemName = null;
                List<Tax> taxCodes = null;
                decimal unitPriceLevy = 0;
                Quantity quantity = null;
                decimal unitPrice = 0;
                decimal totalAmount = 0;
                Measurement measurement = null;

                if (pTransaction.ProductID > 0)
                {
                    SdhProductModel product = SdlCache.Products.First(p => pTransaction.ProductID == p.ProductID);
                    decimal qty = Convert.ToDecimal("0.00");

                    // Volume and weight products scale the sold count by SalesQuantity. For
                    // example, 2 sold of a 0.5 litre product gives a quantity of 1.0. Other
                    // products use the count as is.
                    if (product.MeasurementTypeID == Convert.ToInt32(Inp02MeasurementTypes.Litres))
                    {
                        qty = (decimal)pTransaction.Quantity * product.SalesQuantity;
                        measurement = MeasurementAllocator.DefaultVolumeMeasurement;
                    }
                    else if (product.MeasurementTypeID == Convert.ToInt32(Inp02MeasurementTypes.Kilograms))
                    {
                        qty = (decimal)pTransaction.Quantity * product.SalesQuantity;
                        measurement = MeasurementAllocator.DefaultWeightMeasurement;

                    }
                    else
                    {
                        qty = (decimal)pTransaction.Quantity;
                        measurement = MeasurementAllocator.DefaultUnitMeasurement;
                    }

                    // Quantity holds a double, so the decimal quantity is converted here. The
                    // decimal qty is still used for the unit price below.
                    quantity = new Quantity(Convert.ToDouble(qty));

                    TaxInfo tax = SdlCache.Taxes.FirstOrDefault(t => pTransaction.Tax1ID == t.mTaxID);
                    if (tax.mTaxID <= 0)
                    {
                        throw new DomainValidationException("Could not find relevant tax information.");
                    }

                    isService = product.ESDIsService;

                    // A product with a master product is reported under the master's goods code
                    // and name.
                    if (product.MasterProductID > 0)
                    {
                        SdhProductModel masterProduct = SdlCache.Products.First(p => p.ProductID == product.MasterProductID);

                        productCode = new ProductCode(masterProduct.ESDGoodsCode);
                        itemName = masterProduct.Name;
                    }
                    else
                    {
                        productCode = new ProductCode(product.ESDGoodsCode);
                        itemName = product.Name;
                    }

                    // The item's own tax uses the rate stored on the transaction, not the cached
                    // tax's percentage. validateTaxRates later rejects a mismatch with the
                    // registered rate.
                    taxCodes = new List<Tax> { new Tax(tax.mESDTaxCategoryCode, pTransaction.Tax1Perc) };

                    // Only levy lines whose LevySource_TransactionID is this transaction's id are
                    // folded into this item.
                    List<SdhTransactionModel> levyTransactions = pLevyTransactions.Where(l => l.LevySource_TransactionID == pTransaction.TransactionID).ToList();

                    foreach (SdhTransactionModel levyTransaction in levyTransactions)
                    {
                        // First throws InvalidOperationException when the levy is not cached. That
                        // exception is not a DomainValidationException, so neither catch rewraps
                        // it.
                        LevyInfo levyInfo = SdlCache.Levies.First(l => l.mLevyID == levyTransaction.LevyID);

                        // Only percentage levies can be expressed as an extra tax code. This throw
                        // sits outside the inner try, so it gets only the outer prefix.
                        if (levyInfo.mAmountType != LevyAmountTypes.Percentage)
                        {
                            throw new DomainValidationException($"Levy '{levyInfo.mName}' is not of type percentage.");
                        }

                        try
                        {
                            var levyTaxCode = new Tax(levyInfo.mESDTaxCategoryCode, levyInfo.mAmount);

                            // Each tax code may appear once per item, whether it comes from the
                            // item's own tax or from an earlier levy.
                            if (taxCodes.Any(tc => tc.Code == levyTaxCode.Code))
                            {
                                throw new DomainValidationException($"Levy with tax code, '{levyTaxCode.Code}', has already been used'.");
                            }

                            unitPriceLevy += levyTransaction.UnitPrice;
                            taxCodes.Add(levyTaxCode);
                        }
                        catch (DomainValidationException ex)
                        {
                            // Messages thrown inside the inner try end up with two prefixes: the
                            // levy name here and the transaction comments in the outer catch.
                            throw new DomainValidationException($"Levy '{levyInfo.mName}': {ex.Message}");
                        }
                    }

                    // Prefers the levy-inclusive amount when it is positive. For example,
                    // AmountInclLevies 230 with qty 2 gives a unit price of 115. A qty of 0 throws
                    // DivideByZeroException, which escapes the outer catch unwrapped.
                    totalAmount = pTransaction.AmountInclLevies > 0 ? pTransaction.AmountInclLevies : pTransaction.Amount;
                    unitPrice = totalAmount / qty;
                }
                else if (pTransaction.ExpenseTypeID > 0)
                {
                    SdlExpenseTypeModel expenseType = SdlCache.ExpenseTypes.First(et => pTransaction.ExpenseTypeID == et.ExpenseTypeID);
                    TaxInfo tax = SdlCache.Taxes.FirstOrDefault(t => pTransaction.Tax1ID == t.mTaxID);
                    
                    if (tax.mTaxID <= 0)
                    {
                        throw new DomainValidationException("Could not find tax information for this expense type. Check if tax is linked.");
                    }

                    isService = expenseType.ESDIsService;
                    productCode = new ProductCode(expenseType.ESDGoodsCode);
                    itemName = expenseType.Name;
                    taxCodes = new List<Tax> { new Tax(tax.mESDTaxCategoryCode, pTransaction.Tax1Perc) };

                    // Expense lines use the transaction's own quantity and amount with no scaling
                    // by measurement.
                    quantity = new Quantity(pTransaction.Quantity);
                    unitPrice = pTransaction.UnitPrice + unitPriceLevy;
                    totalAmount = pTransaction.Amount;
                }

                return new IntegrationInvoiceItem(pLineNumber,
                                                  pTransaction.Comments,
                                                  quantity,
                                                  unitPrice,
                                                  totalAmount,
                                                  isTaxInclusive: true,
                                                  itemName,
                                                  isService,
                                                  discount: 0,
                                                  productCode,
                                                  Tax: taxCodes, measurement);
            }
            catch (DomainValidationException ex)
            {
                // Every validation message raised while building the item is prefixed with the
                // transaction's comments, so the user can tell which line failed.
                throw new DomainValidationException($"Validation failed for '{pTransaction.Comments}':\r\n {ex.Message}");
            }
        }

        /// <summary>
        /// The order of steps matters. Tax rates are checked on the raw items. Stock is looked up
        /// by the distinct product codes. Merging or splitting runs before the stock check, so
        /// stock is compared against the final lines. Discounts are applied last, over the final
        /// line set.
        /// </summary>
        private static IReadOnlyList<IntegrationInvoiceItem> MapItems(SdhInvoiceModel pInvoice)
        {
            List<SdhTransactionModel> refunds = GetRefundTransactions(pInvoice.Transactions);
            List<SdhTransactionModel> payments = GetPaymentTransactions(pInvoice.Transactions);
            List<SdhTransactionModel> discounts = GetDiscountTransactions(pInvoice.Transactions);
            List<SdhTransactionModel> levyTransactions = GetLevyTransactions(pInvoice.Transactions);
            List<SdhTransactionModel> expenses = GetPositiveExpenseTransactions(pInvoice.Transactions);

            // Items are numbered from 1 in TransactionID order, which fixes their sequence before
            // any later resequencing. The levy list is kept separately because CreateInvoiceItem
            // needs it for every item.
            IReadOnlyList<IntegrationInvoiceItem> items = pInvoice.Transactions.Except(refunds).Except(payments).Except(discounts).Except(levyTransactions).Except(expenses)
                .OrderBy(transaction => transaction.TransactionID)
                .ToList()
                .Select((tx, idx) => CreateInvoiceItem(tx, idx + 1, levyTransactions))
                .ToList();

            validateTaxRates(items);

            var productCodes = items.Select(i => i.ProductCode.Value).Distinct();
            var stockItems = StockAdapter.GetStockItemsByProductCodes(productCodes);

            items = ServiceAllocator.Apply(items, stockItems);

            // VAT5 buyers get one merged line per service product code. All other buyer types get
            // services split into single-quantity lines.
            if (pInvoice.BuyerInvoiceType == Convert.ToInt32(InvoiceTypes.VAT5))
            {
                items = mergeServices(items);
            }
            else
            {
                items = splitServices(items);
            }

            validateStock(items, stockItems);

            var discountsResult = mapDiscounts(pInvoice);
            items = DiscountAllocator.Apply(items, discountsResult);

            return items;
        }

        /// <summary>
        /// Returns 1.0 when the venue currency is MWK. Otherwise it returns the rate from the MWK
        /// currency record, or from the invoice's reservation when that reservation is in MWK with
        /// a positive rate. A reservation in any other currency throws.
        /// </summary>
        private static double getConversionRate(CurrencyType pCurrencyType, SdhInvoiceModel pInvoice)
        {
            double conversionRate = 1.00;

            if (pCurrencyType.Value != "MWK")
            {
                if (SdlCache.Currencies.IsNullOrEmpty())
                {
                    throw new DomainValidationException($"No foreign exchange has been set up. Please ensure that foreign exchange for Malawian Kwacha has been set up to be able to sign invoices.");
                }

                CurrencyCodes.CurrencyCode localCurrencyCode = SdlCache.CurrencyCodes.GetByCode("MWK");

                // The currencies cache must hold a record for MWK's currency number. Without it no
                // rate can be derived and saving is refused.
                SdhCurrencyModel localCurrency = SdlCache.Currencies.Find(c => c.CurrencyNumber == localCurrencyCode.Number) ?? throw new DomainValidationException($"No foreign exchange setup for 'MWK' currency. To save invoices, it needs to be set.");

                if (pInvoice.ReservationID > 0)
                {
                    // The reservation is loaded by blocking on the task's Result.
                    SdhReservationModel reservation = SdhReservation.Load(pInvoice.ReservationID).Result;

                    // A reservation that was not found or has no positive rate falls back to the
                    // MWK currency's ExchangeRate, just like an invoice without a reservation.
                    if (reservation.ReservationID <= 0 ||reservation.CurrencyRate <= 0)
                    {
                        conversionRate = Convert.ToDouble(localCurrency.ExchangeRate);
                    }
                    else if(reservation.CurrencyNumber == localCurrencyCode.Number)
                    {
                        conversionRate = Convert.ToDouble(reservation.CurrencyRate);
                    }
                    else
                    {
                        throw new DomainValidationException($"Reservation has incorrect foreign currency setup. ESD only accepts USD and MWK currencies.");
                    }
                }
                else
                {
                    conversionRate = Convert.ToDouble(localCurrency.ExchangeRate);
                }
            }

            return conversionRate;
        }

        /// <summary>
        /// Sums invoice quantities and stock quantities per product code and compares them. For
        /// example, two lines for one code with quantities 2 and 3 need 5, and a stock total of 4
        /// throws with that code's item names listed. A code with no stock entry always throws.
        /// Codes with any stock item where IsProduct is false skip the quantity comparison. Stock
        /// codes that no item uses are ignored.
        /// </summary>
        private static void validateStock(IReadOnlyList<IntegrationInvoiceItem> pInvoiceItems, IReadOnlyList<StockItem> pStockItems)
        {
            var invoiceQuantitiesByProductCode = pInvoiceItems
                .GroupBy(i => i.ProductCode.Value)
                .ToDictionary(g => g.Key, g => g.Sum(i => i.Quantity.Value));

            var stockQuantitiesByProductCode = pStockItems
                .GroupBy(s => s.ProductCode)
                .ToDictionary(g => g.Key, g => g.Sum(s => s.Quantity));

            // Collects codes that have at least one stock item with IsProduct false. These codes
            // must exist in stock but are not checked for quantity.
            var productCodesContainingProducts = pStockItems
                .Where(s => !s.IsProduct)
                .Select(s => s.ProductCode)
                .Distinct()
                .ToList();

            foreach (var kvp in invoiceQuantitiesByProductCode)
            {
                string productCode = kvp.Key;
                double requiredQuantity = kvp.Value;

                if (!stockQuantitiesByProductCode.TryGetValue(productCode, out var availableQuantity))
                {
                    throw new DomainValidationException($"Could not find stock information for product code '{productCode}'.");
                }

                if (!productCodesContainingProducts.Contains(productCode) && availableQuantity < requiredQuantity)
                {
                    string productNames = string.Join(", ", pInvoiceItems
                        .Where(item => item.ProductCode.Value == productCode)
                        .Select(item => item.ItemCode)
                        .Distinct());

                    throw new DomainValidationException($"Not enough stock for product(s) linked to product code '{productCode}': {productNames}");
                }
            }
        }

        /// <summary>
        /// Every tax code on every item must exist among InvoiceAdapter's codes or the extra ("T",
        /// 1) entry added here. The code comparison ignores case, and the rate must be exactly
        /// equal. For example, a registered rate of 16.5 and an item rate of 16 throws. When codes
        /// repeat, the first match is used.
        /// </summary>
        private static void validateTaxRates(IReadOnlyList<IntegrationInvoiceItem> pItems)
        {
            List<Tax> taxCodes = InvoiceAdapter.GetTaxCodes();
            taxCodes.Add(new Tax("T", 1));

            foreach (IntegrationInvoiceItem item in pItems)
            {
                foreach (Tax taxcode in item.Tax)
                {
                    Tax existingTaxcode = taxCodes.FirstOrDefault(t => t.Code.Equals(taxcode.Code, StringComparison.InvariantCultureIgnoreCase));

                    if (existingTaxcode == null)
                    {
                        throw new DomainValidationException($"Tax code '{taxcode.Code}' for item '{item.ItemCode}' is not valid.");
                    }
                    else if (existingTaxcode.Rate != taxcode.Rate)
                    {
                        throw new DomainValidationException($"Tax code '{taxcode.Code}' for item '{item.ItemCode}' has a rate of {taxcode.Rate}% which must be {existingTaxcode.Rate}%. If updated, transaction may need to be re-charged.");
                    }
                }
            }
        }

        /// <summary>
        /// All service items are checked for whole-number quantities first, so nothing is split if
        /// any one fails. Then each service with quantity above 1 becomes that many lines of
        /// quantity 1, each priced at UnitPrice. For example, quantity 3 at 40 gives three lines of
        /// 40. The split lines total Quantity × UnitPrice, not the original TotalAmount. Services
        /// with quantity 1 or less, and all non-services, pass through unchanged.
        /// </summary>
        private static IReadOnlyList<IntegrationInvoiceItem> splitServices(IReadOnlyList<IntegrationInvoiceItem> pItems)
        {
            // Validate service items have whole number quantities
            foreach (var item in pItems)
            {
                if (item.IsService && item.Quantity.Value != Math.Floor(item.Quantity.Value))
                {
                    throw new DomainValidationException($"Service item '{item.ItemCode}' has a fractional quantity ({item.Quantity.Value}). Service items must have whole-number quantities.");
                }
            }

            var result = new List<IntegrationInvoiceItem>();

            foreach (var item in pItems)
            {
                if (item.IsService && item.Quantity.Value > 1.0)
                {
                    int splitCount = (int)item.Quantity.Value;
                    for (int i = 0; i < splitCount; i++)
                    {
                        // Split copies keep the original sequence number until resequenceItems
                        // renumbers the whole list.
                        result.Add(new IntegrationInvoiceItem(
                            itemSequenceNumber: item.ItemSequenceNumber,
                            description: item.Description,
                            quantity: new Quantity(1.0),
                            unitPrice: item.UnitPrice,
                            totalAmount: item.UnitPrice,
                            isTaxInclusive: item.IsTaxInclusive,
                            itemCode: item.ItemCode,
                            isService: item.IsService,
                            discount: item.Discount,
                            productCode: item.ProductCode,
                            Tax: item.Tax,
                            measurement: item.Measurement));
                    }
                }
                else
                {
                    result.Add(item);
                }
            }

            return resequenceItems(result);
        }

        /// <summary>
        /// Rebuilds every item with its 1-based position in the given order as its sequence number,
        /// copying all other fields. This restores a gapless sequence after a split or merge.
        /// </summary>
        private static IReadOnlyList<IntegrationInvoiceItem> resequenceItems(IEnumerable<IntegrationInvoiceItem> pItems)
        {
            return pItems.Select((item, index) => new IntegrationInvoiceItem(
                itemSequenceNumber: index + 1,
                description: item.Description,
                quantity: item.Quantity,
                unitPrice: item.UnitPrice,
                totalAmount: item.TotalAmount,
                isTaxInclusive: item.IsTaxInclusive,
                itemCode: item.ItemCode,
                isService: item.IsService,
                discount: item.Discount,
                productCode: item.ProductCode,
                Tax: item.Tax,
                measurement: item.Measurement)).ToList();
        }

        /// <summary>
        /// Order-insensitive multiset comparison that uses Tax.Equals. Each match is removed from a
        /// copy of the second list, so [A, A] does not match [A, B], while [A, B] matches [B, A].
        /// </summary>
        private static bool hasMatchingTaxLists(IReadOnlyList<Tax> pTaxesA, IReadOnlyList<Tax> pTaxesB)
        {
            if (pTaxesA.Count != pTaxesB.Count)
            {
                return false;
            }

            var remainingB = new List<Tax>(pTaxesB);
            foreach (var taxA in pTaxesA)
            {
                int index = remainingB.FindIndex(taxB => taxA.Equals(taxB));
                if (index < 0)
                {
                    return false;
                }
                remainingB.RemoveAt(index);
            }

            return true;
        }

        /// <summary>
        /// Non-service items keep their relative order. Services are grouped by product code, and
        /// each group becomes one line of quantity 1, so all merged lines come after the
        /// non-services once renumbered. Every line in a group must carry the same set of taxes, or
        /// the merge throws.
        /// </summary>
        private static IReadOnlyList<IntegrationInvoiceItem> mergeServices(IReadOnlyList<IntegrationInvoiceItem> pItems)
        {
            var nonServices = pItems.Where(item => !item.IsService).ToList();
            var servicesByProductCode = pItems.Where(item => item.IsService).GroupBy(item => item.ProductCode.Value).ToList();

            var mergedServices = new List<IntegrationInvoiceItem>();

            foreach (var group in servicesByProductCode)
            {
                var firstItem = group.First();

                foreach (var item in group)
                {
                    if (!hasMatchingTaxLists(item.Tax, firstItem.Tax))
                    {
                        throw new DomainValidationException($"Product code '{group.Key}' has line items with differing taxes and cannot be merged.");
                    }
                }

                // The merged line's unit and total price are the group's summed totals. For
                // example, service lines totalling 100 and 50 become one line at 150. Description,
                // item code and taxes come from the group's first line.
                decimal mergedUnitPrice = group.Sum(item => item.TotalAmount);

                mergedServices.Add(new IntegrationInvoiceItem(
                    itemSequenceNumber: firstItem.ItemSequenceNumber,
                    description: firstItem.Description,
                    quantity: new Quantity(1.0),
                    unitPrice: mergedUnitPrice,
                    totalAmount: mergedUnitPrice,
                    isTaxInclusive: firstItem.IsTaxInclusive,
                    itemCode: firstItem.ItemCode,
                    isService: firstItem.IsService,
                    discount: group.Sum(item => item.Discount),
                    productCode: firstItem.ProductCode,
                    Tax: firstItem.Tax,
                    measurement: firstItem.Measurement));
            }

            var allItems = nonServices.Concat(mergedServices);
            return resequenceItems(allItems);
        }

        public static IntegrationInvoice MapExternalToInvoice(SdhInvoiceModel pModel)
        {
            // Blocks on the user load, and the user's full name becomes the issuer name.
            SdlUserModel user = SdlUser.Load(pModel.UserID).Result;
            var terminalId = new TerminalId(SdlCache.Interfaces.ESDTerminalID);
            var invoiceNumber = new InvoiceNumber(pModel.InvoiceID.ToString());
            var issuerName = new IssuerName(user.FullName);
            var receiptTypeCode = new ReceiptTypeCode("S");
            // The invoice currency is the active venue's currency, not the reservation's.
            var currencyType = new CurrencyType(SdlCache.CurrencyCodes.GetCurrencyCode(SdlCache.ActiveVenue.CurrencyNumber).Code);
            // The conversion rate is computed before the items, so currency setup errors are
            // raised before any item or stock validation runs.
            double conversionRate = getConversionRate(currencyType, pModel);
            IReadOnlyList<IntegrationInvoiceItem> items = MapItems(pModel);
            bool isVat5 = pModel.BuyerInvoiceType == Convert.ToInt32(InvoiceTypes.VAT5);
            Vat5Details vat5Details = null;

            if (isVat5)
            {
                // VAT5 details are set only for VAT5 buyers and stay null otherwise.
                vat5Details = new Vat5Details(pModel.BuyerProjectName, pModel.BuyerCertificateNumber);
            }

            bool isReliefSupply = pModel.BuyerInvoiceType == Convert.ToInt32(InvoiceTypes.ReliefSupply);
            bool isCashCustomer = pModel.BuyerType == Convert.ToInt32(BuyerTypes.Cash);

            var invoice = new IntegrationInvoice(terminalId,
                                                 invoiceNumber,
                                                 pOriginalInvoiceNumber: null,
                                                 issuerName,
                                                 isCashCustomer,
                                                 pModel.BuyerRegName, 
                                                 pModel.BuyerAddress,
                                                 isCashCustomer ? pModel.BuyerTPIN : string.Empty,
                                                 receiptTypeCode,
                                                 currencyType,
                                                 conversionRate,
                                                 isReliefSupply,
                                                 isVat5,
                                                 vat5Details,
                                                 items);

            return invoice;
        }

        /// <summary>
        /// Whitespace-only or empty customer name, address and TIN are sent as null rather than
        /// blank strings. The original invoice number and buyer authorization code are always null.
        /// Decimal prices and discounts become doubles, and each item sends only its tax codes, not
        /// their rates. Items are sent in their current order.
        /// </summary>
        public static CreateInvoiceRequest MapToCreateRequest(IntegrationInvoice pInvoice)
        {
            var customerName = string.IsNullOrWhiteSpace(pInvoice.CustomerName) ? null : pInvoice.CustomerName;
            var customerAddress = string.IsNullOrWhiteSpace(pInvoice.CustomerAddress) ? null : pInvoice.CustomerAddress;
            var customerTin = string.IsNullOrWhiteSpace(pInvoice.CustomerTin) ? null : pInvoice.CustomerTin;
            var request = new CreateInvoiceRequest
            {
                InvoiceNumber = pInvoice.InvoiceNumber.Value,
                TerminalId = pInvoice.TerminalId.Value,
                OriginalInvoiceNumber = null,
                IssuerName = pInvoice.IssuerName.Value,
                CustomerName = customerName,
                CustomerAddress = customerAddress,
                CustomerTin = customerTin,
                ReceiptTypeCode = pInvoice.ReceiptTypeCode.Value,
                CurrencyType = pInvoice.CurrencyType.Value,
                ConversionRate = pInvoice.ConversionRate,
                BuyerAuthorizationCode = null,
                IsExport = pInvoice.IsExport,
                IsReliefSupply = pInvoice.IsReliefSupply,
                Vat5Details = pInvoice.Vat5Details,
                Items = pInvoice.Items.Select(item => new CreateInvoiceRequestItem
                {
                    ItemSequenceNumber = item.ItemSequenceNumber,
                    ItemDescription = item.Description,
                    Quantity = item.Quantity.Value,
                    UnitPrice = Convert.ToDouble(item.UnitPrice),
                    IsTaxInclusive = item.IsTaxInclusive,
                    TotalAmount = Convert.ToDouble(item.TotalAmount),
                    ItemCode = item.ItemCode,
                    IsService = item.IsService,
                    Discount = (double)item.Discount,
                    ProductCode = item.ProductCode.Value,
                    TaxCodes = item.Tax.Select(tc => tc.Code).ToList()
                }).ToList()
            };

            return request;
        }
    }
}
