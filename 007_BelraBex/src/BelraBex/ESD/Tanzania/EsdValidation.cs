/*
 * Decides whether an invoice can be signed by the Tanzanian ESD, returning false with a
 * user-facing message at the first problem found. The venue setup is checked before the invoice.
 * Invoice checks cover the ESD codes of taxes and levies in the cache, the buyer TPIN, the
 * currency conversion rate and emptiness. The last check maps the invoice with
 * EsdInvoiceMapping.Map and tests its discounts and balance, turning any ArgumentException from
 * the mapping into the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Models;
using BelraBex.ESD.Tanzania.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using CurrencyCodes;
using System.Data.Common;

namespace BelraBex.ESD.Tanzania
{
	internal static class EsdValidation
	{
		#region Public methods

		/// <summary>
		/// Open function to validate invoice based on actual contents and ESD setup.
		/// </summary>
		public static bool Validate(SdhInvoiceModel pInvoice, out string pMessage)
		{
			// The && short-circuits, so when setup fails the invoice is never examined and
			// pMessage keeps the setup message.
			return ValidateSetup(out pMessage) && ValidateInvoice(pInvoice, out pMessage);
		}

		/// <summary>
		/// Validate a venue's ESD setup.
		/// </summary>
		public static bool ValidateSetup(out string pMessage)
		{
			
			// Cleared first so a successful check hands back an empty message.
			pMessage = string.Empty;
			// Settings are tested in a fixed order and only the first blank one is reported.
			if (String.IsNullOrWhiteSpace(GarletorCache.Interfaces.ESDPosSerialNumber))
			{
				pMessage = "Venue has no POS Serial Number specified.";
				return false;
			}
			if (String.IsNullOrWhiteSpace(GarletorCache.Interfaces.ESDPosVendor))
			{
				pMessage = "Venue has no POS Vendor specified.";
				return false;
			}
			if (String.IsNullOrWhiteSpace(GarletorCache.Interfaces.ESDHostName))
			{
				pMessage = "Venue has no ESD IP specified.";
				return false;
			}
			if (String.IsNullOrWhiteSpace(GarletorCache.Interfaces.TIN))
			{
				pMessage = "Venue has no TIN number specified.";
				return false;
			}
			if (String.IsNullOrWhiteSpace(GarletorCache.Interfaces.ESDPassword))
			{
				pMessage = "Venue has no ESD Password specified.";
				return false;
			}
			if (String.IsNullOrWhiteSpace(GarletorCache.Interfaces.ESDLicence))
			{
				pMessage = "Venue has no ESD License specified.";
				return false;
			}
			return true;
		}

		public static bool ValidateInvoice(SdhInvoiceModel pInvoice, out string pMessage)
		{
			pMessage = string.Empty;
			//validate tax
			var taxIDs = pInvoice.Transactions //
				.Select(transaction => transaction.Tax1ID) // Only project the tax id for each transaction
				.Distinct() // Get unique set of tax ids
				.ToList(); // Convert Linq to List<int>

			foreach (int taxID in taxIDs)
			{
				// Transactions without a tax carry an id of zero and are skipped.
				if (taxID > 0)
				{
					TaxInfo tax = GarletorCache.Taxes.FirstOrDefault(t => t.mTaxID == taxID);
					if (tax.mTaxID > 0)
					{
						if (string.IsNullOrEmpty(tax.mESDTaxCategoryCode))
						{
							pMessage = "Tax '" + tax.mName + "' is not assigned ESD Tax Code.";
							return false;
						}
						else
						{
							int taxCode;
							// The code must parse as an integer and also be a defined EsdTaxCode
							// value; text such as "A" fails the parse, which leaves taxCode at 0,
							// so the message ends with "Currently, it is 0."
							if (!int.TryParse(tax.mESDTaxCategoryCode, out taxCode) //
								|| !Enum.IsDefined(typeof(EsdTaxCode), taxCode)) // Validate the tax code supplied matches one of the valid codes
							{
								List<int> validCodes = Enum.GetValues(typeof(EsdTaxCode)).Cast<int>() //
									.ToList(); // Get list of valid tax code values
								pMessage = "Tax '" + tax.mName + "' does not have a valid ESD Tax Code." //
									+ " The tax must be assigned one of " + string.Join(", ", validCodes) + "." //
									+ string.Format(" Currently, it is {0}.", taxCode);
								return false;
							}
						}
					}
				}
			}

			//validate levies
			var transactionLevyIDs = pInvoice.Transactions //
				.Where(transaction => transaction.LevyID > 0) // Levies of interest
				.Select(transaction => transaction.LevyID) // Only project the linked levy id for each transaction
				.Distinct() // Get unique set of levy ids
				.ToList(); // Convert Linq to List<int>

			// Only levies used on this invoice are checked, and ids not found in the cache drop
			// out here without a message.
			List<LevyInfo> levies = GarletorCache.Levies.Where(levy => transactionLevyIDs.Contains(levy.mLevyID)).ToList(); //
			foreach (LevyInfo levy in levies)
			{
				if (string.IsNullOrEmpty(levy.mESDTaxCategoryCode))
				{
					pMessage = "Levy '" + levy.mName + "' is not assigned ESD Tax Code.";
					return false;
				}
				else
				{
					int taxCode;
					if (!int.TryParse(levy.mESDTaxCategoryCode, out taxCode) //
						|| !Enum.IsDefined(typeof(EsdTaxCode), taxCode)) // Validate the tax code supplied matches one of the valid codes
					{
						List<int> validCodes = Enum.GetValues(typeof(EsdTaxCode)).Cast<int>() //
							.ToList(); // Get list of valid tax code values
						pMessage = "Levy '" + levy.mName + "' does not have a valid ESD Tax Code." //
							+ " The levy must be assigned one of " + string.Join(", ", validCodes) + "." //
							+ string.Format(" Currently, it is {0}.", taxCode);
						return false;
					}
				}

				// Every tax linked to the levy must carry exactly the same code string, since the
				// comparison is on text and not on the parsed number.
				foreach (TaxInfo linkedTax in SdhTaxes.GetLevyTaxInfos(levy.mLevyID).Result)
				{
					if (linkedTax.mESDTaxCategoryCode != levy.mESDTaxCategoryCode)
					{
						pMessage = "ESD Tax Code for levy '" + levy.mName + "', which is '" + levy.mESDTaxCategoryCode
							+ "', differs from that of its linked tax '" + linkedTax.mName + "', which is '"
							+ linkedTax.mESDTaxCategoryCode + "'.";
						return false;
					}
				}
			}
			// Source 6 is the fallback Map uses when no source is given, so it needs no TPIN,
			// while any other positive source requires one.
			if (pInvoice.BuyerTPINSource > 0 && pInvoice.BuyerTPINSource != 6 && string.IsNullOrEmpty(pInvoice.BuyerTPIN))
			{
				pMessage = "A TPIN Source was specified for the sale, but no valid TPIN value was provided.";
				return false;
			}
			//foreign currency
			double data;
			// Uses the same rate lookup that Map relies on, so a missing exchange setup is
			// reported here as a message. The rate itself is discarded.
			if (!EsdInvoiceMapping.TryGetConversionRate(GarletorCache.CurrencyCodes.GetCurrencyCode(GarletorCache.ActiveVenue.CurrencyNumber), pInvoice, out data, out pMessage))
			{
				return false;
			}

			if (pInvoice.Transactions == null || pInvoice.Transactions.Count == 0)
			{
				pMessage = String.Format("Cannot sign an empty invoice. (#{0})", pInvoice.InvoiceID);
				return false;
			}

			// Validate invoice components
			try
			{
				// The full mapping also converts amounts by the exchange rate, so the discounts
				// and balance are judged in local currency.
				var esdInvoice = EsdInvoiceMapping.Map(pInvoice);

				if (!esdInvoice.ValidateDiscounts(out pMessage))
				{
					return false;
				}

				if(esdInvoice.Balance < 0)
				{
					pMessage = "Invoice balance may not be less than 0. (Refunds are not posted)";
					return false;
				}
			}
			catch (ArgumentException exception)
			{
				// The mapping's message names the levy, tax or expense type whose code could not
				// be parsed.
				pMessage = exception.Message;
				return false;
			}

			return true;
		}
		#endregion
	}
}
