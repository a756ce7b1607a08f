using System;
using System.Linq;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using BelraBex.ESD.Tanzania.Enums;
using BelraBex.ESD.Tanzania.Models;
using CurrencyCodes;

namespace BelraBex.ESD.Tanzania
{
    internal static class EsdInvoiceMapping
    {
        private static EsdInvoiceItem ConvertToItem(SdhTransactionModel pTransaction)
        {
            var tax = EsdTaxCode.EXEMPT;
            if (pTransaction.LevyID > 0)
            {
                var garletorLevy = GarletorCache.Levies.First(l => l.mLevyID == pTransaction.LevyID);

                if (!Enum.TryParse(garletorLevy.mESDTaxCategoryCode, out tax))
                {
                    throw new ArgumentException("Levy, '" + garletorLevy.mName + "', has an invalid tax code");
                }
            }
            else if (pTransaction.ExpenseTypeID > 0)
            {
                var expenseType = GarletorCache.ExpenseTypes.First(t => t.ExpenseTypeID == pTransaction.ExpenseTypeID);
                if (expenseType.IsTaxable
                    && expenseType.TaxID > 0
                    && !Enum.TryParse(GarletorCache.Taxes.First(t => t.mTaxID == expenseType.TaxID).mESDTaxCategoryCode, out tax))
                {
                    throw new ArgumentException("Expense Type, '" + expenseType.Name + "', has an invalid tax code");
                }
            }
            else if (pTransaction.Tax1ID > 0)
            {
                var garletorTax = GarletorCache.Taxes.First(t => t.mTaxID == pTransaction.Tax1ID);
                if (!Enum.TryParse(garletorTax.mESDTaxCategoryCode, out tax))
                {
                    throw new ArgumentException("Tax, '" + garletorTax.mName + "', has an invalid tax code");
                }
            }
            var unitPrice = pTransaction.UnitPrice;
            return new EsdInvoiceItem(pTransaction.Comments,
                pTransaction.Quantity,
                unitPrice,
                pTransaction.Amount,
                tax,
                (int)(pTransaction.Tax1Perc));
        }

        private static EsdInvoicePaymentType resolvePaymentType(int pPaymentTypeID)
        {
            var paymentType = EsdInvoicePaymentType.CASH;
            switch (pPaymentTypeID)
            {
                // "Cash" 
                case 1:
                case 14:
                case 25:
                case 26:
                case 27:
                case 29:
                case 30:
                    paymentType = EsdInvoicePaymentType.CASH;
                    break;

                // "Cheque" 
                case 3:
                case 15:
                    paymentType = EsdInvoicePaymentType.CHEQUE;
                    break;

                // "Credit Card" 
                case 2:
                case 7:
                case 12:
                case 28:
                    paymentType = EsdInvoicePaymentType.CREDIT_CARD;
                    break;

                // "EMoney" 
                case 17:
                    paymentType = EsdInvoicePaymentType.EMONEY;
                    break;

                case 4:
                case 5:
                case 6:
                case 13:
                case 16:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                    // Can't map these - leave cash
                    break;
            }

            return paymentType;
        }

        private static EsdInvoicePayment ConvertToPayment(SdhTransactionModel pTransaction)
        {
            var paymentType = resolvePaymentType(pTransaction.PaymentTypeID);
            return new EsdInvoicePayment(pTransaction.Comments, pTransaction.Quantity, Math.Abs(pTransaction.UnitPrice), paymentType);
        }

        private static EsdInvoiceRefund ConvertToRefund(SdhTransactionModel pTransaction)
        {
            var paymentType = resolvePaymentType(pTransaction.PaymentTypeID);
            return new EsdInvoiceRefund(pTransaction.Comments, pTransaction.Quantity, Math.Abs(pTransaction.UnitPrice), paymentType);
        }

        private static EsdInvoiceDiscount ConvertToDiscount(SdhTransactionModel pTransaction)
        {
            var expenseType = GarletorCache.ExpenseTypes.First(t => t.ExpenseTypeID == pTransaction.ExpenseTypeID);
            var tax = EsdTaxCode.EXEMPT;
            if (expenseType.IsTaxable)
            {
                var garletorTax = GarletorCache.Taxes.First(t => t.mTaxID == expenseType.TaxID);
                if (!Enum.TryParse(garletorTax.mESDTaxCategoryCode, out tax))
                {
                    throw new Exception("Tax, '" + garletorTax.mName + "', has an invalid tax code.");
                }
            }
            return new EsdInvoiceDiscount(pTransaction.Comments, pTransaction.Quantity, Math.Abs(pTransaction.UnitPrice), tax);
        }

        /// <summary>
        /// Attempt to get a conversion rate for a specific currency based off venue setup and any active reservations.
        /// </summary>
        /// <param name="pCurrencyType">Currency to get conversion rate for and local venue currency (base).</param>
        /// <param name="pInvoice">Invoice model supplying a reservation to potentially base conversion rate off.</param>
        /// <param name="pConversionRate">The resulting conversion rate is the multiplier to convert from pCurrencyType to the local venue currency.</param>
        /// <param name="pMessage">The resulting error message if one occurred that may be displayed to the user.</param>
        public static bool TryGetConversionRate(CurrencyCode pCurrencyType, SdhInvoiceModel pInvoice, out double pConversionRate, out string pMessage)
        {
            pConversionRate = 1; // Initial multiplier is 1; local currency -> local currency
            pMessage = string.Empty;
            if (pCurrencyType.Code != "TZS") // Currency isn't local currency
            {
                if (GarletorCache.Currencies.IsNullOrEmpty()) // Venue has no foreign exchange data in database
                {
                    pMessage = "No foreign exchange has been set up. Please ensure that foreign exchange for 'Tanzania Shilling' has been set up to be able to sign invoices.";
                    return false;
                }
                var localCurrencyCode = GarletorCache.CurrencyCodes.GetByCode("TZS"); // Local currency
                var garletorCurrency = GarletorCache.Currencies.Find(c => c.CurrencyNumber == localCurrencyCode.Number); // Exchange rate details
                if (garletorCurrency == null) // No data for local currency in exchange rates table
                {
                    pMessage = "No foreign exchange setup for 'Tanzania Shilling' currency. To save invoices, it needs to be set.";
                    return false;
                }
                pConversionRate = Convert.ToDouble(garletorCurrency.ExchangeRate); // Conversion rate conversion from foreign currency to local currency
                if (pInvoice.ReservationID > 0) // Invoice has a reservation; we may have conversion rate stored there
                {
                    var reservation = SdhReservation.Load(pInvoice.ReservationID).Result;
                    if (reservation != null && reservation.CurrencyRate > 0 && reservation.CurrencyNumber == localCurrencyCode.Number) // Reservation explicitly had local currency set as PX currency
                    {
                        pConversionRate = Convert.ToDouble(reservation.CurrencyRate); // Conversion rate conversion from foreign currency to local currency
                    }
                }
            }
            return true;
        }

        public static EsdInvoice Map(SdhInvoiceModel pInvoice)
        {
            var documentTIN = (string.IsNullOrWhiteSpace(pInvoice.FiscalCode)) ? GarletorCache.Interfaces.TIN : pInvoice.FiscalCode;
            var invoiceCustomerName = (string.IsNullOrWhiteSpace(pInvoice.BuyerRegName)) ? SdlContact.GetNameSurname(pInvoice.ContactID).Result : pInvoice.BuyerRegName;
            var tpinSource = (pInvoice.BuyerTPINSource > 0 && pInvoice.ContactID != 1) ? pInvoice.BuyerTPINSource : 6;
            var fullTPIN = (!string.IsNullOrWhiteSpace(pInvoice.BuyerTPIN)) ? string.Format("{0}@{1}", tpinSource, pInvoice.BuyerTPIN) : tpinSource.ToString();
            var configuration = new EsdInvoiceConfiguration
            {
                SerialNumber = GarletorCache.Interfaces.ESDPosSerialNumber,
                TIN = GarletorCache.Interfaces.TIN,
                DocumentTIN = documentTIN,
                CustomerName = invoiceCustomerName.Trim(),
                CustomerTIN = fullTPIN,
                CustomerVRN = "null",
                PermitNumber = pInvoice.InvoiceID.ToString()
            };

            var transactions = pInvoice.Transactions.Select(t => t.Clone()).ToList();

			#region Categorize and convert currency for transactions
			// Create list of payment type ids designated as "refunds"
			var refundPaymentTypeIDs = GarletorCache.PaymentTypes.Where(t => t.ShowAsRefund).Select(t => t.PaymentTypeID).ToList();

			// Collect transactions that use one of our payment types that can be refunded
			var refunds = transactions.Where(t => refundPaymentTypeIDs.Contains(t.PaymentTypeID)).ToList();

			// Collect payments using a payment type that can't be refunded
			var payments = transactions.Where(t => t.PaymentTypeID > 0 && !refundPaymentTypeIDs.Contains(t.PaymentTypeID)).ToList();

			// Get list of ids for expense types designated as "credits"
			var creditExpenseTypeIDs = GarletorCache.ExpenseTypes.Where(t => t.IsCredit).Select(t => t.ExpenseTypeID).ToList();

			// Get list of credits on the invoice excluding any of them that already exist within refunds
			var credits = transactions.Where(t => creditExpenseTypeIDs.Contains(t.ExpenseTypeID)).Except(refunds).ToList();

			// Finally, and rather opportunistically, whatever is left at this point should be items
			var items = transactions //
				.Except(payments) //
				.Except(refunds) //
				.Except(credits) //
				.ToList();

			double data; // Conversion rate from foreign exchange to local currency (type match)
			string message; // Error message to display to user
			if (!TryGetConversionRate(GarletorCache.CurrencyCodes.GetCurrencyCode(GarletorCache.ActiveVenue.CurrencyNumber), pInvoice, out data, out message)) // Failed to get conversion rate
			{
				throw new Exception(message);
			}
			decimal foreignExchange = Convert.ToDecimal(data); // Conversion rate from foreign exchange to local currency
			foreach (var transaction in transactions) // Multiply all relevant values by the conversion rate
			{
				decimal exchanged = transaction.Amount * foreignExchange;
				transaction.Amount = exchanged;
				transaction.UnitPrice = (transaction.Quantity != 0) ? exchanged / (decimal)transaction.Quantity : 0;
				transaction.Tax1 = SdhTransaction.CalcTax(exchanged, (decimal)transaction.Tax1Perc);
			}
			#endregion

			#region Create invoice instance and add transactions   
			var invoice = new EsdInvoice(configuration);
			invoice.AddItems(items.Select(ConvertToItem).ToList()); // Add items after calculating tax. Ensure no one modifies the tax.
			invoice.AddPayments(payments.Select(ConvertToPayment).ToList());
			invoice.AddRefunds(refunds.Select(ConvertToRefund).ToList());
			invoice.AddDiscounts(credits.Select(ConvertToDiscount).ToList());
			#endregion

			return invoice;
		}
	}
}
