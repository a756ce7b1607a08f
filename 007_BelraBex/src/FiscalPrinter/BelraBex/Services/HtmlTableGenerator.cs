/*
 * Builds an HTML summary table for a set of display transactions, with item rows, a per-tax
 * breakdown and a totals block. Generate gathers every transaction ID from the inputs and their
 * nested entries, then loads the full records. It splits them into payments, refunds, credit
 * discounts, levies, expenses and remaining sale lines. Sale lines become invoice items and
 * receive their share of the discounts, and each group is then turned into preformatted text rows.
 * Those rows, the tax table and the totals table are nested inside one outer layout table. Payment
 * types, expense types, taxes and the venue currency symbol are all read from SdlCache.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex.ESD.Malawi.Domain.Services;
using BelraBex.ESD.Malawi.Invoicing;
using BelraBex.ESD.Malawi.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace BelraBex.ESD.Malawi.Core.Services
{
    internal static class HTMLTableGenerator
    {
        /// <summary>
        /// Returns one HTML string, so callers need no further assembly; all amounts are rounded to
        /// two decimals with midpoint values rounded away from zero before formatting.
        /// </summary>
        public static string Generate(List<sTransDispInfo> pTrans, bool pShowLocalRates)
        {
            var localCurrency = pShowLocalRates ? SdlCache.ActiveVenue.CurrencySymbol : SdlCache.ActiveVenue.CurrencySymbol;

            // IDs come from both the top-level entries and their nested mTransacts, then are
            // de-duplicated and non-positive values dropped; for example top-level {5, 0} and
            // nested {5, 7} give [5, 7].
            var transactionIDs = pTrans
              .Select(t => t.mTransactionID)
              .Concat(pTrans.Where(t => t.mTransacts != null).SelectMany(t => t.mTransacts.Select(t2 => t2.TransactionID)))
              .Distinct()
              .Where(id => id > 0)
              .ToList();

            var transactions = new List<SdhTransactionModel>();

            // With no usable IDs the query is skipped and the list stays empty, so every sum below
            // is zero and only the headers and zero totals are rendered.
            if (transactionIDs.Count > 0)
            {
                // The IDs are joined into an IN list, and the task's Result blocks until the
                // records are loaded.
                transactions = SdhTransaction.LoadTransactions("WHERE TransactionID IN (" + string.Join(",", transactionIDs) + ")").Result;
            }

            // First throws if no cached payment type matches, so every PaymentTypeID above zero
            // must exist in SdlCache.PaymentTypes; the ShowAsRefund flag splits refunds here from
            // ordinary payments on the next line.
            var refundPayments = transactions.Where(t => t.PaymentTypeID > 0 && SdlCache.PaymentTypes.First(p => p.PaymentTypeID == t.PaymentTypeID).ShowAsRefund).ToList();
            var payments = transactions.Where(t => t.PaymentTypeID > 0 && !SdlCache.PaymentTypes.First(p => p.PaymentTypeID == t.PaymentTypeID).ShowAsRefund).ToList();
            // Discounts are expense transactions whose cached expense type is marked as a credit;
            // First has the same lookup requirement for ExpenseTypeID.
            var discounts = transactions.Where(t => t.ExpenseTypeID > 0 && SdlCache.ExpenseTypes.First(e => e.ExpenseTypeID == t.ExpenseTypeID).IsCredit).ToList();
            var levies = transactions.Where(t => t.LevyID > 0).ToList();
            var expenses = InvoiceMapper.GetPositiveExpenseTransactions(transactions);
            // Sale lines are what remains after removing all five categories; Except also yields
            // distinct elements, so a transaction falling into several categories is removed
            // without error.
            var lines = transactions.Except(payments).Except(refundPayments).Except(discounts).Except(levies).Except(expenses).ToList();

            // Sequence numbers are one-based and stored both on the wrapper and in the invoice
            // item, which lets the row builder map an allocated item back to its source
            // transaction.
            var transactionsAndItems = lines.Select((entry, index) =>
              new TransactionItem()
              {
                  SequenceNumber = index + 1,
                  Transaction = entry,
                  InvoiceItem = InvoiceMapper.CreateInvoiceItem(entry, index + 1, levies)
              }).ToList();

            var invoiceItems = transactionsAndItems.Select(entry => entry.InvoiceItem).ToList();

            // Apply Discounts
            var invoiceDiscounts = discounts
              .Select(InvoiceMapper.CreateInvoiceDiscount)
              .ToList();

            // Summed from the mapped discounts before allocation, so the totals show the full
            // discount even if allocation spreads it across items.
            var totalDiscount = invoiceDiscounts.Sum(item => item.Amount);

            var updatedSalesItems = DiscountAllocator.Apply(invoiceItems, invoiceDiscounts);

            // Refund amounts are taken as absolute values and subtracted from payments; payments
            // of 120 and 30 with a refund of -15 give 150 - 15 = 135.
            var discountLineItems = refundPayments.Sum(r => Math.Abs(r.Amount));

            var paymentAmount = payments.Sum(p => Math.Abs(p.Amount)) - discountLineItems;

            var expenseAmount = expenses.Sum(e => Math.Abs(e.Amount));

            var saleAmount = updatedSalesItems.Sum(item => item.TotalAmount);

            var levyAmount = levies.Sum(l => l.Amount);

            // Tax and balance are summed over every loaded transaction of all categories, with
            // signs kept, unlike the per-category totals above.
            var taxAmount = transactions.Sum(t => t.Tax1);

            var totalAmount = transactions.Sum(t => t.Amount);

            // This projection runs only when materialized at the concatenation below; each
            // allocated item must keep an ItemSequenceNumber matching a wrapper or First throws.
            var lineItems = updatedSalesItems.Select((item, index) =>
            {
                var transaction = transactionsAndItems.First(t => t.SequenceNumber == item.ItemSequenceNumber).Transaction;

                // Quantity and unit price come from the source transaction, while description,
                // discount and tax codes come from the allocated item; Total is TotalAmount minus
                // Discount, so 50.005 - 10 rounds to 40.01.
                return new LineItem()
                {
                    SequenceNumber = string.Empty,
                    Description = item.Description,
                    Quantity = transaction.Quantity.ToString(),
                    UnitPrice = Math.Round(transaction.UnitPrice, 2, MidpointRounding.AwayFromZero).CurrenceyFormat(localCurrency),
                    Discount = Math.Round(item.Discount, 2, MidpointRounding.AwayFromZero).CurrenceyFormat(localCurrency),
                    TaxCode = string.Join(", ", item.Tax.Select(t => t.Code)),
                    Total = Math.Round(item.TotalAmount - item.Discount, 2, MidpointRounding.AwayFromZero).CurrenceyFormat(localCurrency)
                };
            });

            // Expense rows use the transaction comment as the description and show the signed
            // Amount, whereas the expense total above uses absolute values.
            var expenselines = expenses.Select((item, index) =>
            {
                return new LineItem()
                {
                    SequenceNumber = string.Empty,
                    Description = item.Comments,
                    Quantity = item.Quantity.ToString(),
                    UnitPrice = Math.Round(item.UnitPrice, 2, MidpointRounding.AwayFromZero).CurrenceyFormat(localCurrency),
                    Discount = string.Empty,
                    TaxCode = string.Empty,
                    Total = Math.Round(item.Amount, 2, MidpointRounding.AwayFromZero).CurrenceyFormat(localCurrency)
                };
            });

            // Ordinary payments are listed before refunds, each with its signed amount and no
            // discount or tax code.
            var paymentlines = payments.Concat(refundPayments).Select(payment => new LineItem()
            {
                SequenceNumber = string.Empty,
                Description = payment.Comments,
                Quantity = payment.Quantity.ToString(),
                UnitPrice = Math.Round(payment.UnitPrice, 2, MidpointRounding.AwayFromZero).CurrenceyFormat(localCurrency),
                Discount = string.Empty,
                TaxCode = string.Empty,
                Total = Math.Round(payment.Amount, 2, MidpointRounding.AwayFromZero).CurrenceyFormat(localCurrency)
            });

            // Row order in the item table is sale lines, then expenses, then payments and refunds.
            var copy = lineItems.Concat(expenselines).Concat(paymentlines).ToList();

            var all = new StringBuilder();

            // The outer table has a full-width row for items, a spacer row, then a row with the
            // tax table on the left and the totals table on the right.
            all.Append("<table style=\"width: 100%; table-layout: fixed; border-collapse: collapse;\">");
            all.Append("<tbody>");

            all.Append("<tr>");
            all.Append("<td colspan=\"2\">");
            all.Append(generateHtmlTransactionTable(copy, pShowLocalRates));
            all.Append("</td>");
            all.Append("</tr>");

            all.Append("<tr>");
            all.Append("<td colspan=\"2\">&nbsp;</td>");
            all.Append("</tr>");

            all.Append("<tr>");
            all.Append("<td style=\"vertical-align: top; padding-right: 20px;\">");
            // The tax breakdown is built from the original display entries rather than the loaded
            // records.
            all.Append(generateHtmlTaxTable(pTrans, localCurrency));
            all.Append("</td>");
            all.Append("<td style=\"vertical-align: top; padding-left: 20px;\">");
            all.Append(generateHtmlTotalsTable(new TotalTableParams()
            {
                SubtotalAmount = saleAmount,
                LevyAmount = levyAmount,
                TaxAmount = taxAmount,
                PaymentAmount = paymentAmount,
                DiscountAmount = totalDiscount,
                ExpenseAmount = expenseAmount,
                BalanceAmount = totalAmount,
                CurrencySymbol = localCurrency
            }));
            all.Append("</td>");
            all.Append("</tr>");

            all.Append("</tbody>");
            all.Append("</table>");

            return all.ToString();
        }

        /// <summary>
        /// Widths of the seven columns sum to 100 percent, and the fixed table layout keeps them
        /// from resizing to content.
        /// </summary>
        private static string generateHtmlTransactionTable(List<LineItem> pLineItems, bool pShowLocalRates)
        {
            var currencySymbol = string.Empty;
            var sb = new StringBuilder();

            sb.Append("<table style=\"width: 100%; table-layout: fixed; border-collapse: collapse;\">");
            sb.Append("<colgroup>");
            sb.Append("<col style=\"width: 5%;\">");
            sb.Append("<col style=\"width: 30%;\">");
            sb.Append("<col style=\"width: 10%;\">");
            sb.Append("<col style=\"width: 15%;\">");
            sb.Append("<col style=\"width: 15%;\">");
            sb.Append("<col style=\"width: 10%;\">");
            sb.Append("<col style=\"width: 15%;\">");
            sb.Append("</colgroup>");

            // Header row
            sb.Append("<thead>");
            sb.Append("<tr>");
            sb.Append("<th scope=\"col\" style=\"text-align: center; border-bottom: 1px solid black;\">ID</th>");
            sb.Append("<th scope=\"col\" style=\"text-align: left; border-bottom: 1px solid black;\">Description</th>");
            sb.Append("<th scope=\"col\" style=\"text-align: center; border-bottom: 1px solid black;\">Quantity</th>");
            sb.Append("<th scope=\"col\" style=\"text-align: right; border-bottom: 1px solid black;\">Unit Price</th>");
            sb.Append("<th scope=\"col\" style=\"text-align: right; border-bottom: 1px solid black;\">Discount</th>");
            sb.Append("<th scope=\"col\" style=\"text-align: center; border-bottom: 1px solid black;\">Tax Code</th>");
            sb.Append("<th scope=\"col\" style=\"text-align: right; border-bottom: 1px solid black;\">Total</th>");
            sb.Append("</tr>");
            sb.Append("</thead>");

            // Items
            sb.Append("<tbody>");
            // The ID column is numbered from this counter in list order, starting at 1.
            var i = 1;
            foreach (var item in pLineItems)
            {
                sb.Append("<tr>");
                sb.Append("<td style=\"text-align: center; vertical-align: top;\">");
                sb.Append(i);
                sb.Append("</td>");
                sb.Append("<td style=\"text-align: left; vertical-align: top;\">");
                // Description and tax code are HTML-encoded; the amount and quantity cells are
                // appended as already formatted.
                sb.Append(WebUtility.HtmlEncode(item.Description));
                sb.Append("</td>");
                sb.Append("<td style=\"text-align: center; vertical-align: top;\">");
                sb.Append(item.Quantity);
                sb.Append("</td>");
                sb.Append("<td style=\"text-align: right; vertical-align: top;\">");
                sb.Append(currencySymbol + " " + item.UnitPrice);
                sb.Append("</td>");
                sb.Append("<td style=\"text-align: right; vertical-align: top;\">");
                // Expense and payment rows set Discount to an empty string, so their discount cell
                // stays blank.
                sb.Append(string.IsNullOrWhiteSpace(item.Discount) ? string.Empty : currencySymbol + " " + item.Discount);
                sb.Append("</td>");
                sb.Append("<td style=\"text-align: center; vertical-align: top;\">");
                sb.Append(WebUtility.HtmlEncode(item.TaxCode));
                sb.Append("</td>");
                sb.Append("<td style=\"text-align: right; vertical-align: top;\">");
                sb.Append(currencySymbol + " " + item.Total);
                sb.Append("</td>");

                sb.Append("</tr>");

                i++;
            }
            sb.Append("</tbody>");

            sb.Append("</table>");

            return sb.ToString();
        }

        /// <summary>
        /// Renders seven label and amount rows in a fixed order, making only the Balance amount
        /// bold.
        /// </summary>
        private static string generateHtmlTotalsTable(TotalTableParams pParameters)
        {
            var sb = new StringBuilder();

            sb.Append("<table style=\"width: 100%; table-layout: fixed; border-collapse: collapse; font-family: var(--font-family); font-size: var(--font-size);\">");
            sb.Append("<tbody>");

            #region Totals Table

            // Each tuple holds the label, the amount and whether the amount cell is bold.
            var rows = new List<Tuple<string, decimal, bool>>()
            {
                new Tuple<string, decimal, bool>("Subtotal", pParameters.SubtotalAmount, false),
                new Tuple<string, decimal, bool>("Levies", pParameters.LevyAmount, false),
                new Tuple<string, decimal, bool>("Tax", pParameters.TaxAmount, false),
                new Tuple<string, decimal, bool>("Payments", pParameters.PaymentAmount, false),
                new Tuple<string, decimal, bool>("Discounts", pParameters.DiscountAmount, false),
                new Tuple<string, decimal, bool>("Expenses", pParameters.ExpenseAmount, false),
                new Tuple<string, decimal, bool>("Balance", pParameters.BalanceAmount, true)
            };

            foreach (var rec in rows)
            {
                sb.Append("<tr>");
                sb.Append("<th scope=\"row\" style=\"text-align: left; padding: 5px;\">");
                sb.Append(rec.Item1);
                sb.Append("</th>");
                sb.Append(rec.Item3
                    ? "<td style=\"font-weight: bold; text-align: right; padding: 5px;\">"
                    : "<td style=\"text-align: right; padding: 5px;\">");
                // Rounding is away from zero at the midpoint, so 2.345 is shown as 2.35 before
                // formatting.
                sb.Append(Math.Round(rec.Item2, 2, MidpointRounding.AwayFromZero).CurrenceyFormat(pParameters.CurrencySymbol));
                sb.Append("</td>");
                sb.Append("</tr>");
            }

            #endregion Totals Table

            sb.Append("</tbody>");

            sb.Append("</table>");

            return sb.ToString();
        }

        /// <summary>
        /// Pairs a sale line's sequence number with its loaded transaction and the invoice item
        /// created from it.
        /// </summary>
        private class TransactionItem
        {
            public int SequenceNumber { get; set; }
            public SdhTransactionModel Transaction { get; set; }
            public IntegrationInvoiceItem InvoiceItem { get; set; }
        }

        /// <summary>
        /// All fields are preformatted text, so the HTML builder only places them in cells.
        /// </summary>
        internal class LineItem
        {
            public string SequenceNumber { get; set; }
            public string Description { get; set; }
            public string Quantity { get; set; }
            public string UnitPrice { get; set; }
            public string Discount { get; set; }
            public string TaxCode { get; set; }
            public string Total { get; set; }
        }

        /// <summary>
        /// Only nested mTransacts are read, so a display entry with a null list adds nothing to the
        /// tax rows.
        /// </summary>
        private static string generateHtmlTaxTable(List<sTransDispInfo> pDisplayTransactions, string pCurrencySymbol)
        {
            var sb = new StringBuilder();

            var allTransactions = pDisplayTransactions.Where(t => t.mTransacts != null).SelectMany(t => t.mTransacts).ToList();

            var taxIDs = allTransactions.Select(t => t.Tax1ID).Distinct().ToList();

            var taxInfos = SdlCache.Taxes.Where(t => taxIDs.Contains(t.mTaxID));

            // Non-payment transactions are grouped by their cached tax record, and groups whose
            // ESD category code is blank are left out; two 10% lines of 100 and 50 with tax 10 and
            // 5 give one row showing 15 and 150. The query runs when the loop below enumerates it.
            var taxes = allTransactions.Where(transaction => transaction.PaymentTypeID <= 0)
                                       .GroupBy(transaction => SdlCache.Taxes.FirstOrDefault(tax => tax.mTaxID == transaction.Tax1ID))
                                       .Where(g => !string.IsNullOrWhiteSpace(g.Key.mESDTaxCategoryCode))
                                       .Select(g => new TaxGroup()
                                       {
                                           TaxCode = g.Key.mESDTaxCategoryCode,
                                           Percentage = g.Key.mPercentage,
                                           Tax = g.Sum(transaction => transaction.Tax1),
                                           Amount = g.Sum(transaction => transaction.Amount)
                                       });

            #region Tax Table

            sb.Append("<table style=\"width: 80%; table-layout: fixed; border-collapse: collapse;font-size: 0.9em; border: 1px solid black;\">");

            sb.Append("<thead>");
            sb.Append("<tr>");
            sb.Append("<th scope=\"col\" style=\"text-align: left; border-bottom: 1px solid black; padding: 5px;\">Tax Codes</th>");
            sb.Append("<th scope=\"col\" style=\"text-align: right; border-bottom: 1px solid black; padding: 5px;\">Tax</th>");
            sb.Append("<th scope=\"col\" style=\"text-align: right; border-bottom: 1px solid black; padding: 5px;\">Amount</th>");
            sb.Append("</tr>");
            sb.Append("</thead>");

            sb.Append("<tbody>");
            foreach (var tax in taxes)
            {
                sb.Append("<tr>");
                sb.Append("<td style=\"text-align: left; padding: 5px;\">");
                // The percentage uses the double's default string form after the bold category
                // code.
                sb.Append($"<span style=\"font-weight: bold;\">{tax.TaxCode}</span> - {tax.Percentage}%");
                sb.Append("</td>");
                sb.Append("<td style=\"text-align: right; padding: 5px;\">");
                sb.Append(Math.Round(tax.Tax, 2, MidpointRounding.AwayFromZero).CurrenceyFormat(pCurrencySymbol));
                sb.Append("</td>");
                sb.Append("<td style=\"text-align: right; padding: 5px;\">");
                sb.Append(Math.Round(tax.Amount, 2, MidpointRounding.AwayFromZero).CurrenceyFormat(pCurrencySymbol));
                sb.Append("</td>");
                sb.Append("</tr>");
            }
            sb.Append("</tbody>");

            sb.Append("</table>");

            #endregion Tax Table

            return sb.ToString();
        }

        /// <summary>
        /// One row of the tax table, holding summed tax and amount for a single tax category.
        /// </summary>
        private class TaxGroup
        {
            public string TaxCode { get; set; }
            public double Percentage { get; set; }
            public decimal Tax { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>
        /// Carries the precomputed totals and currency symbol from Generate into the totals table.
        /// </summary>
        internal class TotalTableParams
        {
            public decimal SubtotalAmount { get; set; }
            public decimal LevyAmount { get; set; }
            public decimal TaxAmount { get; set; }
            public decimal PaymentAmount { get; set; }
            public decimal DiscountAmount { get; set; }
            public decimal ExpenseAmount { get; set; }
            public decimal BalanceAmount { get; set; }
            public string CurrencySymbol { get; set; }
        }
    }
}
