/*
 * Builds HTML fragments for printed guest documents: five-column transaction tables (date,
 * description, quantity, unit price, line total) with a total footer, a guest list table for one
 * reservation or a group, a per-levy summary list and a per-tax running total. Most transaction
 * builders first pick a currency display through setCurrencyDisplay. Each row then gets either its
 * local description alone or that description in bold followed by package text, found through
 * per-call caches of package invoice descriptions or through the rate names cached in
 * GarletorCache. Rows are rendered through getTableData, amounts through CurrenceyFormat with the
 * active venue's currency symbol, and every footer these methods write takes its figure from
 * getTransactionTotal. The two PDF builders first strip from the caller's list any transactions
 * already placed on an invoice or credit note for the group folio, so they change pTrans in place.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
namespace BelraBex
{
	public partial class BookmarkClass
	{
		/// <summary>
		/// Builds the transaction table after setting the currency display. The first transaction
		/// with a positive payment type supplies that type and its account. If there is none, -1 is
		/// passed with the first transaction's account, and a null or empty list passes -1 with
		/// pAccID. Packaged rows load a rate-name model.
		/// </summary>
		private async Task<string> getZIMRATransactions2(HTMLDocType pHTMLDocType, System.Collections.Generic.List<sTransDispInfo> pTrans, bool pIsConf, SdhReservationModel pRes, Int32 pAccID)
		{
			string t = "";

			if (pTrans != null && pTrans.Count > 0)
			{
				// If no transaction has a positive payment type, FirstOrDefault returns the
				// default value, whose payment type fails the test below, so the -1 branch runs.
				sTransDispInfo payment = pTrans.FirstOrDefault(T => T.mPaymentTypeID > 0);

				if (payment.mPaymentTypeID > 0)
				{
					await setCurrencyDisplay(payment.mPaymentTypeID, pHTMLDocType, pRes, payment.mAccountID);
				}
				else
				{
					await setCurrencyDisplay(-1, pHTMLDocType, pRes, pTrans[0].mAccountID);

				}


			}
			else
			{
				await setCurrencyDisplay(-1, pHTMLDocType, pRes, pAccID);

				
			}
			

			
			t += "<table cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; " +
				 "/*newFontSize*/ " +
				 " width:100%\">";
			t += "<tbody>";
			t += "<tr>";
			t += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\">Date</th>";
			t += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:36%\">Description</th>";
			t += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:15%\">Qty</th>";
			t += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:15%\">Unit Price</th>";
			t += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:20%\">Total</th>";
			t += "</tr>";
			// True when the venue does not summarise packages; together with the conference flag
			// it picks the description path for each row.
			bool detailedPackage = (!mActiveVenue.InvoiceSummarisePackages);
			decimal totAmnt = 0;
			string desc = "";
			// On credit notes, payment rows are left out of the table, and the same flag is handed
			// to getTransactionTotal for the footer.
			bool isCreditNote = pHTMLDocType == HTMLDocType.CreditNote || pHTMLDocType == HTMLDocType.CreditNoteRecpt;

			if (pTrans != null)
			{
				// Starts with no package items and rate name -1, so the first packaged row forces
				// a load. Consecutive rows with the same package ID reuse the loaded model, and a
				// null load result keeps the previous one.
				var pkgTrans = new SdhRateNameModel(){PackageItems = null, RateNameID = -1};
				// Package invoice descriptions are fetched once per rate name ID for the whole
				// call; later rows with the same rate name read the cached list.
				var invoiceDescsCache = new System.Collections.Generic.Dictionary<Int32, System.Collections.Generic.List<PackageInvoiceDescriptionModel>>();
				foreach (sTransDispInfo T in pTrans)
				{
					// Every row is shown on other documents; on a credit note only rows without a
					// positive payment type are shown.
					if (!isCreditNote || T.mPaymentTypeID <= 0)
					{
						
						#region Format changes
						// The package-description path needs a package ID of zero or more and is
						// skipped for conference documents when the venue shows detailed packages
						// or uses the standard summary. Example: with pIsConf true and
						// InvoiceSummarisePackages false, detailedPackage is true and the row goes
						// to the rate-name branch. With pIsConf false, every row with package ID 0
						// or more takes this path. A negative package ID always goes to the
						// rate-name branch.
						if (T.mPackageID >= 0 && !(pIsConf && (detailedPackage || mActiveVenue.InvoiceStandardSummary)))
						{
							// A package ID of zero shows only the local description.
							if (T.mPackageID > 0)
							{
								if (pkgTrans.PackageItems == null || pkgTrans.RateNameID != T.mPackageID)
								{
									pkgTrans = SdhRateName.LoadRateName(T.mPackageID) ?? pkgTrans;
								}
								//ifpackage has details, must be standard invoice
								string pkgDesc = "";
								// Levy rows never get package text, and mayShowPackageDetails
								// decides for each document type whether any package text is
								// shown.
								if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
								{
									var transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);
									
									System.Collections.Generic.List<PackageInvoiceDescriptionModel> invoiceDescs;
									if (!invoiceDescsCache.TryGetValue(T.mRateNameID, out invoiceDescs))
									{
										invoiceDescs = await PackageInvoiceDescription.LoadByRateNameID(T.mRateNameID);
										invoiceDescsCache[T.mRateNameID] = invoiceDescs;
									}
									// Non-accommodation products match an invoice description by
									// product ID and fall back to the product name. Accommodation
									// matches by product type ID and falls back to the product
									// type name.
									if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
									{
										///ProductID description
										var invoiceDesc = invoiceDescs.FirstOrDefault(p => p.ProductID == T.mProductID);
										if (invoiceDesc != null)
										{
											pkgDesc = invoiceDesc.InvoiceDescription;
										}
										else
										{
											pkgDesc = SdhProduct.GetProductName(T.mProductID);
										}
									}
									else
									{
										///Product Type description

										var invoiceDesc = invoiceDescs.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
										if (invoiceDesc != null)
										{
											pkgDesc = invoiceDesc.InvoiceDescription;
										}
										else
										{
											pkgDesc = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
										}
									}
								}
								// Package text goes under the bold local description, separated by
								// a line break; without text the plain local description is used.
								if (!string.IsNullOrEmpty(pkgDesc))
								{
									desc = "<b>" + T.mLocalDescription + "</b><br>" + pkgDesc;
								}
								else
								{
									desc = T.mLocalDescription;
								}
							}
							else
                            {
								desc = T.mLocalDescription;
                            }
						}
						else
						{
							string pkgDesc = "";

							// Takes the first cached rate name that matches this row's rate name,
							// is a package and has non-empty details. Its newlines become <br> so
							// each detail line renders separately.
							if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && GarletorCache.RateNames != null)
							{
								foreach (var rn in GarletorCache.RateNames)
								{
									if (rn.RateNameID == T.mRateNameID && rn.IsPackage && !string.IsNullOrEmpty(rn.PackageDetails))
									{
										pkgDesc = rn.PackageDetails.Replace("\n", "<br>");
										break;
									}
								}
							}
							if (pkgDesc.Length > 0)
							{
								desc = "<b>" + T.mLocalDescription + "</b><br>" + pkgDesc;
							}
							else
							{
								desc = T.mLocalDescription;
							}

						}
						// Each row holds date, description, quantity, unit price and amount.
						// Example: an amount of 300 with quantity 3 shows a unit price of 100 and
						// a total of 300, both with the venue currency symbol.
						t += "<tr>";
						t += getTableData(T.mDateEffectiveShort, true, "left", 1);
						t += getTableData(desc, true, "left", 1);
						// An empty format string gives the same text as default numeric
						// formatting.
						t += getTableData(T.mQuantity.ToString(""), true, "center", 1);
						t += getTableData((T.mAmount / T.mQuantity).CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
						t += getTableData(T.mAmount.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
						t += "</tr>";
						

                       

						totAmnt += T.mAmount;
						#endregion
					}
				}
			}
			
			// A blank row spanning all five columns separates the lines from the total row. In
			// that row the first three cells are merged by colspan, so the label sits under Unit
			// Price and the figure under Total.
			t += "<tr>";
			t += getTableData("", true, "left", 5);
			t += "</tr>";
			t += "<tr>";
			t += "<th colspan=\"3\"></th>";
			t += getTableData("<b>Total:</b>", true, "right", 1);
			// getTransactionTotal computes the footer figure from the full list and the credit
			// note flag, and the venue currency symbol is applied to it.
			t += "<th style=\"text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle\">" + getTransactionTotal(pTrans, isCreditNote).CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</th>";
			t += "</tr>";
			
			
			
			t += "</tbody>";
			t += "</table>";
			return t;
		}

		/// <summary>
		/// Returns an empty string unless the configured ESD device ID matches the one checked.
		/// Otherwise MalawiESD.GetTransactionTable produces the whole table from the transactions
		/// and the local-rates flag, with none of the currency setup or footer written by the other
		/// table methods.
		/// </summary>
		private async Task<string> getMRATransactions(HTMLDocType pHTMLDocType, System.Collections.Generic.List<sTransDispInfo> pTrans, bool pIsConf, SdhReservationModel pRes, Int32 pAccID)
        {
			//the transaction table is only built for the Malawi ESD device

			if (GarletorCache.Interfaces.ESDDeviceID != 10)
			{
				return string.Empty;

			}

			return BelraBex.ESD.Malawi.MalawiESD.GetTransactionTable(pTrans, mShowLocalRates);

		}

		/// <summary>
		/// Builds the same table with the same currency setup as the first builder. It chooses the
		/// description path with its own condition and loads month rates, not a rate-name model,
		/// for packaged rows.
		/// </summary>
		private async Task<string> getTRans2(HTMLDocType pHTMLDocType, System.Collections.Generic.List<sTransDispInfo> pTrans, bool pIsConf, SdhReservationModel pRes, Int32 pAccID)
		{
			if (pTrans != null && pTrans.Count > 0)
			{
				// With no positive payment type present, FirstOrDefault yields the default value
				// and the -1 branch is taken.
				sTransDispInfo paymentTran = pTrans.FirstOrDefault(P => P.mPaymentTypeID > 0);

				if (paymentTran.mPaymentTypeID > 0)
				{
					await setCurrencyDisplay(paymentTran.mPaymentTypeID, pHTMLDocType, pRes, paymentTran.mAccountID);
				}
				else
				{
					await setCurrencyDisplay(-1, pHTMLDocType, pRes, pTrans[0].mAccountID);
				}
			}
			else
			{
				await setCurrencyDisplay(-1, pHTMLDocType, pRes, pAccID);
			}

			string html = "<table cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; " +
				 "/*newFontSize*/ " +
				 " width:100%\">";
			html += "<tbody>";
			html += "<tr>";
			html += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\">Date</th>";
			html += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:36%\">Description</th>";
			html += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:15%\">Qty</th>";
			html += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:15%\">Unit Price</th>";
			html += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:20%\">Total</th>";
			html += "</tr>";
			bool detailedPackage = (!mActiveVenue.InvoiceSummarisePackages);
			decimal totAmnt = 0;
			string lineDesc = "";
			bool isCreditNote = pHTMLDocType == HTMLDocType.CreditNote || pHTMLDocType == HTMLDocType.CreditNoteRecpt;

			if (pTrans != null)
			{
				// An empty month-rates model has no rate values, so the first packaged row
				// triggers a load. The rates are reloaded only when the package ID differs from
				// the rate name of the first loaded rate value.
				SdhMonthRatesModel monthRates = new SdhMonthRatesModel();
				var descsByRateName = new System.Collections.Generic.Dictionary<Int32, System.Collections.Generic.List<PackageInvoiceDescriptionModel>>();
				foreach (sTransDispInfo tran in pTrans)
				{
					// Payment rows are skipped on credit notes.
					if (isCreditNote && tran.mPaymentTypeID > 0)
					{
						continue;
					}

					// The package-description branch runs for a negative package ID, or for a
					// non-conference document when the venue neither summarises packages nor uses
					// the standard summary; every other row takes the rate-name branch. Example:
					// package ID 5, not a conference, both settings off gives the first branch,
					// and turning InvoiceStandardSummary on sends the same row to the second. A
					// negative package ID reaches the first branch but ends with the plain local
					// description.
					if (tran.mPackageID < 0 || (!pIsConf && detailedPackage && !mActiveVenue.InvoiceStandardSummary))
					{
						if (tran.mPackageID > 0)
						{
							if (monthRates.mRateVals == null || monthRates.mRateVals[0].mRateNameID != tran.mPackageID)
							{
								// Rates are loaded for the month and year of this row's effective
								// date. A later row of the same package in another month keeps the
								// rates loaded here.
								monthRates = await SdhMonthRates.Load(tran.mPackageID, tran.mDateEffective.Month, tran.mDateEffective.Year, null, null);
							}
							string packageText = "";
							if (mayShowPackageDetails(pHTMLDocType) && tran.mLevyID <= 0)
							{
								Int32 productTypeID = SdhProduct.GetProductTypeID(tran.mProductID);

								System.Collections.Generic.List<PackageInvoiceDescriptionModel> rateNameDescs;
								// Descriptions are cached per rate name ID for the length of this
								// call, so each rate name is loaded at most once.
								if (!descsByRateName.TryGetValue(tran.mRateNameID, out rateNameDescs))
								{
									rateNameDescs = await PackageInvoiceDescription.LoadByRateNameID(tran.mRateNameID);
									descsByRateName[tran.mRateNameID] = rateNameDescs;
								}
								if (SdhProductType.IsTypeNonAccommodation(productTypeID))
								{
									var productDesc = rateNameDescs.FirstOrDefault(p => p.ProductID == tran.mProductID);
									// Non-accommodation products match by product ID and
									// accommodation by product type, each falling back to the
									// catalogue name when no invoice description matches.
									packageText = productDesc != null ? productDesc.InvoiceDescription : SdhProduct.GetProductName(tran.mProductID);
								}
								else
								{
									var typeDesc = rateNameDescs.FirstOrDefault(p => p.ProductTypeID == productTypeID);
									packageText = typeDesc != null ? typeDesc.InvoiceDescription : SdhProductType.GetProductTypeNameFromProductTypeID(productTypeID);
								}
							}
							lineDesc = !string.IsNullOrEmpty(packageText) ? "<b>" + tran.mLocalDescription + "</b><br>" + packageText : tran.mLocalDescription;
						}
						else
						{
							lineDesc = tran.mLocalDescription;
						}
					}
					else
					{
						string packageDetails = "";
						// Finds the first cached package rate name for this row's rate name with
						// non-empty details and turns its newlines into <br>.
						if (mayShowPackageDetails(pHTMLDocType) && tran.mLevyID <= 0 && GarletorCache.RateNames != null)
						{
							foreach (SdhRateNameModel rateName in GarletorCache.RateNames)
							{
								if (rateName.RateNameID == tran.mRateNameID && rateName.IsPackage && !string.IsNullOrEmpty(rateName.PackageDetails))
								{
									packageDetails = rateName.PackageDetails.Replace("\n", "<br>");
									break;
								}
							}
						}
						lineDesc = packageDetails.Length > 0 ? "<b>" + tran.mLocalDescription + "</b><br>" + packageDetails : tran.mLocalDescription;
					}
					html += "<tr>";
					html += getTableData(tran.mDateEffectiveShort, true, "left", 1);
					html += getTableData(lineDesc, true, "left", 1);
					html += getTableData(tran.mQuantity.ToString(""), true, "center", 1);
					// Unit price is amount over quantity: an amount of 250 with quantity 2 shows
					// 125.
					html += getTableData((tran.mAmount / tran.mQuantity).CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
					html += getTableData(tran.mAmount.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
					html += "</tr>";
					totAmnt += tran.mAmount;
				}
			}

			html += "<tr>";
			html += getTableData("", true, "left", 5);
			html += "</tr>";
			html += "<tr>";
			// The merged empty header cell pushes the Total label and its figure into the last two
			// columns.
			html += "<th colspan=\"3\"></th>";
			html += getTableData("<b>Total:</b>", true, "right", 1);
			html += "<th style=\"text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle\">" + getTransactionTotal(pTrans, isCreditNote).CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</th>";
			html += "</tr>";
			html += "</tbody>";
			html += "</table>";
			return html;
		}

		/// <summary>
		/// Builds the transaction table without a reservation or account. The currency comes from
		/// the payment transaction chosen by GarletorTrans.GetPaymentTransaction, and Waitlist
		/// documents skip that lookup and keep a freshly constructed value.
		/// </summary>
		private async Task<string> getTransactions(HTMLDocType pHTMLDocType, System.Collections.Generic.List<sTransDispInfo> pTrans, bool pIsConf)
		{
			Infrastructure.Common.Structs.sTransDispInfo payment = new Infrastructure.Common.Structs.sTransDispInfo();

			if (pHTMLDocType != HTMLDocType.Waitlist)
			{
				payment = GarletorTrans.GetPaymentTransaction(pTrans);
			}

            // A currency type ID that is present is cast to Int32 and used; otherwise -1 is
            // passed. This overload of setCurrencyDisplay takes no account ID.
            if (payment.CurrencyTypeID != null)
			{
				await setCurrencyDisplay((Int32)payment.CurrencyTypeID, pHTMLDocType, null);
			}
			else
            {
				await setCurrencyDisplay(-1, pHTMLDocType, null);
            }



			string t = "";
			t += "<table cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; " +
				 "/*newFontSize*/ " +
				 " width:100%\">";
			t += "<tbody>";
			t += "<tr>";
			t += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\">Date</th>";
			t += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:36%\">Description</th>";
			t += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:15%\">Qty</th>";
			t += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:15%\">Unit Price</th>";
			t += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:20%\">Total</th>";
			t += "</tr>";
			bool detailedPackage = (!mActiveVenue.InvoiceSummarisePackages);

			decimal totAmnt = 0;
			string desc = "";
			bool isCreditNote = pHTMLDocType == HTMLDocType.CreditNote || pHTMLDocType == HTMLDocType.CreditNoteRecpt;

			if (pTrans != null)
			{
				// An empty month-rates model has no rate values, so the first packaged row loads
				// rates. Descriptions are cached per rate name for the whole call.
				SdhMonthRatesModel package = new SdhMonthRatesModel();
				var invoiceDescsCache = new System.Collections.Generic.Dictionary<Int32, System.Collections.Generic.List<PackageInvoiceDescriptionModel>>();
				foreach (sTransDispInfo T in pTrans)
				{
				

					if (!isCreditNote || T.mPaymentTypeID <= 0)
					{
						#region Format changes
						// Same rule as the first table builder, except the standard-summary
						// setting is read from GarletorCache.ActiveVenue. Conference documents go
						// to the rate-name branch when the venue shows detailed packages or uses
						// the standard summary.
						if (T.mPackageID >= 0 && !(pIsConf && (detailedPackage || GarletorCache.ActiveVenue.InvoiceStandardSummary)))
						{
							if (T.mPackageID > 0)
							{
								// Rates are reloaded only when this row's package differs from the
								// rate name of the first loaded rate value.
								if (package.mRateVals == null || package.mRateVals[0].mRateNameID != T.mPackageID)
								{
									package = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year, null, null);
								}
								//ifpackage has details, must be standard invoice
								string pkgDesc = "";
								// Package text appears only on document types allowed by
								// mayShowPackageDetails and never on levy rows.
								if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
								{
									var transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);

									System.Collections.Generic.List<PackageInvoiceDescriptionModel> invoiceDescs;
									if (!invoiceDescsCache.TryGetValue(T.mRateNameID, out invoiceDescs))
									{
										invoiceDescs = await PackageInvoiceDescription.LoadByRateNameID( T.mRateNameID);
										invoiceDescsCache[T.mRateNameID] = invoiceDescs;
									}
									if (SdhProductType.IsTypeNonAccommodation(transProductTypeID) )
									{
										///ProductID description
										var invoiceDesc = invoiceDescs.FirstOrDefault(p => p.ProductID == T.mProductID);
										if (invoiceDesc != null)
										{
											pkgDesc = invoiceDesc.InvoiceDescription;
										}
										else
										{
											pkgDesc = SdhProduct.GetProductName(T.mProductID);
										}
									}
									else
									{
										///Product Type description

										var invoiceDesc = invoiceDescs.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
										if (invoiceDesc != null)
										{
											pkgDesc = invoiceDesc.InvoiceDescription;
										}
										else
										{
											pkgDesc = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
										}
									}
								}
								if (!string.IsNullOrEmpty(pkgDesc))
								{
									desc = "<b>" + T.mLocalDescription + "</b><br>" + pkgDesc;
								}
								else
								{
									desc = T.mLocalDescription;
								}
							}
							else
								desc = T.mLocalDescription;
						}
						else
						{
							string pkgDesc = "";

							// Rate-name branch: the first matching package rate name with details
							// is used, with newlines converted to <br>.
							if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && GarletorCache.RateNames != null)
							{
								foreach (var rn in GarletorCache.RateNames)
								{
									if (rn.RateNameID == T.mRateNameID && rn.IsPackage && !string.IsNullOrEmpty(rn.PackageDetails))
									{
										pkgDesc = rn.PackageDetails.Replace("\n", "<br>");
										break;
									}
								}
							}
							if (pkgDesc.Length > 0)
							{
								desc = "<b>" + T.mLocalDescription + "</b><br>" + pkgDesc;
							}
							else
							{
								desc = T.mLocalDescription;
							}

						}
						t += "<tr>";
						t += getTableData(T.mDateEffectiveShort, true, "left", 1);
						t += getTableData(desc, true, "left", 1);
						t += getTableData(T.mQuantity.ToString(""), true, "center", 1);
						// Unit price is amount divided by quantity, e.g. 90 over 3 shows 30.
						t += getTableData((T.mAmount / T.mQuantity).CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
						t += getTableData(T.mAmount.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
						t += "</tr>";
						totAmnt += T.mAmount;
						#endregion
					}
				}
			}
			t += "<tr>";
			t += getTableData("", true, "left", 5);
			t += "</tr>";
			t += "<tr>";
			t += "<th colspan=\"3\"></th>";
			t += getTableData("<b>Total:</b>", true, "right", 1);
			t += "<th style=\"text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle\">" + getTransactionTotal(pTrans, isCreditNote).CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</th>";
			t += "</tr>";
			t += "</tbody>";
			t += "</table>";
			return t;
		}

        /// <summary>
        /// Adds the tax of a transaction to the running total kept for its tax ID
        /// </summary>
        /// <param name="taxes"></param>
        /// <param name="pTran"></param>
        private void getTaxAmount(ref System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Int32, decimal>> taxes, sTransDispInfo pTran)
        {
			// Rows with no positive tax ID add nothing.
			if (pTran.mTaxID <= 0) { return; }
			// List.Find returns a default pair with key 0 when nothing matches, so a key of 0 or
			// less means this tax ID has no entry yet.
			System.Collections.Generic.KeyValuePair<Int32, decimal> tax = taxes.Find(T => T.Key == pTran.mTaxID);
			if (tax.Key <= 0)
			{
				taxes.Add (new System.Collections.Generic.KeyValuePair<Int32, decimal> (pTran.mTaxID, pTran.mTax)); 
			}
			else
			{
				// KeyValuePair cannot be changed in place, so the summed pair replaces the old one
				// and moves to the end of the list. Example: a list holding (3, 10) and a row with
				// tax ID 3 and tax 5 ends up holding (3, 15).
				decimal tml = tax.Value;
				tml+= pTran.mTax;
				taxes.Remove(tax);
				taxes.Add(new System.Collections.Generic.KeyValuePair<Int32, decimal>(pTran.mTaxID, tml));
			}
		}

        /// <summary>
        /// Gets the Levies to be displayed on an invoice in the summary section. 
        /// These will either be summarised to levy totals or displayed individually, depending on the venue/conference invoice settings
        /// </summary>
        /// <param name="pTrans"></param>
        /// <param name="pIsConf"></param>
        /// <param name="pIsCreditNote"></param>
        /// <returns></returns>
        System.Collections.Generic.List<Levy> getLeviesForSummarySection(System.Collections.Generic.List<sTransDispInfo> pTrans, bool pIsConf, bool pIsCreditNote)
        {
			// The credit-note sign changes in the grouped pass are made on the elements of the
			// list returned by DeepCopy, not on those reached through pTrans.
			var pTransCopy = GarletorCache.DeepCopy<System.Collections.Generic.List<sTransDispInfo>>(pTrans);
			
			// The non-short-circuit | on two bools gives the same result as ||. The grouped pass
			// runs for conference documents or venues that use the standard summary.
			if (GarletorCache.ActiveVenue.InvoiceStandardSummary | pIsConf)
			{
				var levies = new System.Collections.Generic.List<Levy>();
				foreach (sTransDispInfo t in pTransCopy)
				{
					// Display entries whose name contains "Table (" are left out of this pass.
					if (!t.mName.Contains("Table ("))
					{
						foreach (SdhTransactionModel tran in t.mTransacts)
						{
							if (tran.LevyID > 0)
							{
								// On credit notes, the amount and tax of each levy transaction are
								// negated before they are added up.
								if (pIsCreditNote )
								{
									tran.Amount *= -1;
									tran.Tax1 *= -1;
								}
								
								
								
								// Levies are grouped by levy ID, with amounts stored net of tax.
								// Example: two transactions of one levy, each with Amount 115 and
								// Tax1 15, give Amount 200 and LevyTax 30, or -200 and -30 on a
								// credit note.
								var index = levies.FindIndex(L => L.LevyID == tran.LevyID);
								if (index >= 0)
								{
									Levy levy = levies[index];
									
											levy.Amount += tran.Amount;
											levy.Amount -= tran.Tax1;
											levy.LevyTax += tran.Tax1;
											// The updated levy is stored back at its index.
											levies[index] = levy;
								}
								else
								{
									Levy levy = new Levy
									{
												LevyID = tran.LevyID,
												Amount = tran.Amount - tran.Tax1,
												LevyTax = tran.Tax1
									};
									levies.Add(levy);
								}
							}
						}
					}
				}
				// When this pass finds no levy, the method falls through to the second pass and
				// does not return an empty list.
				if (levies.Count > 0)
				{
					return levies;
				}
			}

			// Second pass: one levy per distinct levy ID, in order of first appearance, summed
			// over every transaction including those under "Table (" entries. Credit notes negate
			// the totals once at the end. Example: a single levy transaction of 115 with tax 15
			// gives 100 and 15, or -100 and -15 on a credit note.
			var levies2 = new System.Collections.Generic.List<Levy>();
			var levyIDs = new System.Collections.Generic.List<Int32>();
			foreach (sTransDispInfo t in pTransCopy)
			{
				foreach (SdhTransactionModel tran in t.mTransacts)
				{
					if (tran.LevyID > 0 && !levyIDs.Contains(tran.LevyID))
					{
						Levy levy = new Levy();
						levy.LevyID = tran.LevyID;
						levyIDs.Add(tran.LevyID);
						// Totals are read from pTrans itself, and the whole list is scanned again
						// for each new levy ID.
						foreach (sTransDispInfo t2 in pTrans)
						{
							foreach (SdhTransactionModel tran2 in t2.mTransacts)
							{
								if(tran2.LevyID == tran.LevyID)
								{ 
									levy.Amount += tran2.Amount;
									levy.Amount -= tran2.Tax1;
									levy.LevyTax += tran2.Tax1;
								}
							}
						}
						if (pIsCreditNote)
						{
							levy.Amount *= -1;
							levy.LevyTax *= -1;
						}
						// Levies whose net amount sums to zero are omitted. Only Amount is tested,
						// so such a levy is dropped even when its tax is not zero.
						if (levy.Amount != 0)
						{
							levies2.Add(levy);
						}
					}
				}
			}
			return levies2;
		}



		/// <summary>
		/// Builds the guest list. For a group, pList picks the columns: 1 gives product name under
		/// Rooms, product description in an unlabelled column, then guest names, adults and
		/// children; 2 drops the product name; 3 keeps only guest names, adults and children. With
		/// no group but a reservation, a single-reservation table uses the three-column layout, and
		/// with neither an empty string is returned. Any other pList value writes rows with no
		/// cells.
		/// </summary>
		private async Task<string> getGRList(HTMLDocType pHTMLDocType, System.Collections.Generic.List<SdhReservationModel> groupList, Int32 pList, SdhReservationModel pRes = null)
		{
			// bkColour is the header text colour and backColour the header background.
			string bkColour = "#000000";
			string backColour = "#ffffff"; 
			string header;
			
			if (groupList != null)
			{
				header = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; " +
					  " width:100%\">";
				header += "<tbody>";
				header += "<tr>";
				
				if (pList == 1)
				{
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:15%\"><span style=\"color:" + bkColour + "\">Rooms</span></th>";
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:20%\"><span style=\"color:" + bkColour + "\">&nbsp</span></th>";
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:40%\"><span style=\"color:" + bkColour + "\">Guest Names</span></th>";
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; border-bottom: solid; width:10%\"><span style=\"color:" + bkColour + "\">Adults</span></th>";
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; border-bottom: solid; width:15%\"><span style=\"color:" + bkColour + "\">Children</span></th>";
				}
				else if (pList == 2)
				{
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:15%\"><span style=\"color:" + bkColour + "\">Rooms</span></th>";
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:40%\"><span style=\"color:" + bkColour + "\">Guest Names</span></th>";
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; border-bottom: solid; width:10%\"><span style=\"color:" + bkColour + "\">Adults</span></th>";
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; border-bottom: solid; width:15%\"><span style=\"color:" + bkColour + "\">Children</span></th>";
				}
				else if (pList == 3)
				{
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:60%\"><span style=\"color:" + bkColour + "\">Guest Names</span></th>";
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; border-bottom: solid; width:20%\"><span style=\"color:" + bkColour + "\">Adults</span></th>";
					header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; border-bottom: solid; width:20%\"><span style=\"color:" + bkColour + "\">Children</span></th>";
				}
			
				header += "</tr>";
				// Each reservation writes one row with its main contact's title, name and surname,
				// its adult count, and its children count as Child1 + Child2 + Child3; for example
				// 1, 0 and 2 show 3.
				foreach (SdhReservationModel R in groupList)
				{
					header += "<tr>";
					if (pList == 1)
					{
						header += getTableData(SdhProduct.GetProductName(R.ProductID), false, "left", 1);
						header += getTableData(SdhProduct.GetProductDescription(R.ProductID), false, "left", 1);
						header += getTableData(await SdlContact.GetTitleNameSurname(R.ContactID), false, "left", 1);
						header += getTableData(R.Adults.ToString(), false, "center", 1);
						header += getTableData((R.Child1 + R.Child2 + R.Child3).ToString(), false, "center", 1);
					}
					else if (pList == 2)
					{
						header += getTableData(SdhProduct.GetProductDescription(R.ProductID), false, "left", 1);
						header += getTableData(await SdlContact.GetTitleNameSurname(R.ContactID), false, "left", 1);
						header += getTableData(R.Adults.ToString(), false, "center", 1);
						header += getTableData((R.Child1 + R.Child2 + R.Child3).ToString(), false, "center", 1);
					}
					else if (pList == 3)
					{
						header += getTableData(await SdlContact.GetTitleNameSurname(R.ContactID), false, "left", 1);
						header += getTableData(R.Adults.ToString(), false, "center", 1);
						header += getTableData((R.Child1 + R.Child2 + R.Child3).ToString(), false, "center", 1);
					}
					header += "</tr>";
					// Each further guest gets its own row with only the name cell filled, keeping
					// the column count of the chosen layout. A reservation with a single contact
					// adds no extra rows.
					if (R.Contacts != null && R.Contacts.Count > 1)
					{
						// Leaving out the main contact keeps that guest from appearing twice.
						System.Collections.Generic.List<SdlContactModel> otherGuests = R.Contacts.Where(c => c.ContactID != R.ContactID).ToList();
						foreach (SdlContactModel other in otherGuests)
						{
							header += "<tr>";
							if (pList == 1)
							{
								header += getTableData(string.Empty, false, "left", 1);
								header += getTableData(string.Empty, false, "left", 1);
								header += getTableData(await SdlContact.GetTitleNameSurname(other.ContactID), false, "left", 1);
								header += getTableData(string.Empty, false, "center", 1);
								header += getTableData(string.Empty, false, "center", 1);
							}
							else if (pList == 2)
							{
								header += getTableData(string.Empty, false, "left", 1);
								header += getTableData(await SdlContact.GetTitleNameSurname(other.ContactID), false, "left", 1);
								header += getTableData(string.Empty, false, "center", 1);
								header += getTableData(string.Empty, false, "center", 1);
							}
							else if (pList == 3)
							{
								header += getTableData(await SdlContact.GetTitleNameSurname(other.ContactID), false, "left", 1);
								header += getTableData(string.Empty, false, "center", 1);
								header += getTableData(string.Empty, false, "center", 1);
							}
							header += "</tr>";
						}
					}
				}
				header += "</tbody>";
				header += "</table>";
				return header;
			}
			else if (pRes != null)
			{
				// The single-reservation table uses the same three-column layout and colours as
				// pList 3.
				header = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; " +
				  " width:100%\">";
				header += "<tbody>";
				header += "<tr>";
				header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:60%\"><span style=\"color:" + bkColour + "\">Guest Names</span></th>";
				header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; border-bottom: solid; width:20%\"><span style=\"color:" + bkColour + "\">Adults</span></th>";
				header += "<th style=\"background-color:" + backColour + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; border-bottom: solid; width:20%\"><span style=\"color:" + bkColour + "\">Children</span></th>";
				header += "</tr>";
				header += "<tr>";
				header += getTableData(await SdlContact.GetTitleNameSurname(pRes.ContactID), false, "left", 1);
				header += getTableData(pRes.Adults.ToString(), false, "center", 1);
				header += getTableData((pRes.Child1 + pRes.Child2 + pRes.Child3).ToString(), false, "center", 1);
				header += "</tr>";
				if (pRes.Contacts != null && pRes.Contacts.Count > 1)
				{
					System.Collections.Generic.List<SdlContactModel> otherGuests = pRes.Contacts.Where(c => c.ContactID != pRes.ContactID).ToList();
					foreach (SdlContactModel other in otherGuests)
					{
						header += "<tr>";
						header += getTableData(await SdlContact.GetTitleNameSurname(other.ContactID), false, "left", 1);
						header += getTableData(string.Empty, false, "center", 1);
						header += getTableData(string.Empty, false, "center", 1);
						header += "</tr>";
					}
				}
				header += "</tbody>";
				header += "</table>";
				return header;
			}
			else
			{
				return "";
			}
		}



		/// <summary>
		/// Builds a PDF transaction table for a reservation, headed Price and Amount, without any
		/// currency setup. Transactions already invoiced or credited for the reservation's group
		/// folio are removed first.
		/// </summary>
		private async Task<string> getTransactionsPDF2(HTMLDocType pHTMLDocType, System.Collections.Generic.List<sTransDispInfo> pTrans, SdhReservationModel pRes, bool pIsConf)
		{
			string htmlText = "";
			htmlText += "<table cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; " +
				 "/*newFontSize*/; " +
				 " width:100%\">";
			htmlText += "<tbody>";
			htmlText += "<tr>";
			htmlText += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\">Date</th>";
			htmlText += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:36%\">Description</th>";
			htmlText += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:15%\">Qty</th>";
			htmlText += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:20%\">Price</th>";
			htmlText += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:15%\">Amount</th>";
			htmlText += "</tr>";
			//Display the package grand Total
			bool showGrandTotal = (!mActiveVenue.InvoiceSummarisePackages);
			decimal totAmnt = 0;
			string desc = "";
			#region Format changes

			bool isCreditNote = pHTMLDocType == HTMLDocType.CreditNote || pHTMLDocType == HTMLDocType.CreditNoteRecpt;
			// pRes is dereferenced here, so it must not be null. Stripping happens only when the
			// reservation is among the cached guest reservations and the document is not an
			// invoice.
			var guestRes = GarletorCache.NBData.NBRGuestReservations.Find(x => x.ResID == pRes.ReservationID);
			if (guestRes != null)
			{
				if (pHTMLDocType != HTMLDocType.Invoice && pTrans != null)
				{
					// Transactions whose IDs are already on invoices or credit notes for the group
					// folio are removed from each entry. Both lists are walked backwards so
					// RemoveAt never shifts an index still to be visited, and an entry left empty
					// is removed. Example: an entry holding IDs 7 and 8 with 8 already invoiced
					// keeps only 7; with both invoiced the entry disappears. These removals change
					// the caller's lists.
					var invoiceTransIDs = await BelraBex.TransactionUtils.LoadInvoiceCreditNoteTransIDs(pRes.GroupReservationFolio);
					for (int i = pTrans.Count - 1; i >= 0 ; i--)
					{
						for (int j = pTrans[i].mTransacts.Count - 1; j >= 0; j--)
						{
							if (invoiceTransIDs.Contains(pTrans[i].mTransacts[j].TransactionID))
								pTrans[i].mTransacts.RemoveAt(j);
						}
						if (pTrans[i].mTransacts.Count == 0)
							pTrans.RemoveAt(i);
					}
				}
			}	
			if (pTrans != null)
			{
				
				SdhMonthRatesModel package = new SdhMonthRatesModel();
				var invoiceDescsCache = new System.Collections.Generic.Dictionary<Int32, System.Collections.Generic.List<PackageInvoiceDescriptionModel>>();
				foreach (sTransDispInfo transDispInfo in pTrans)
				{
					if (!isCreditNote || transDispInfo.mPaymentTypeID <= 0)
					{
						// Same rule as the first table builder, with showGrandTotal in place of
						// detailedPackage.
						if (transDispInfo.mPackageID >= 0 && !(pIsConf && (showGrandTotal || mActiveVenue.InvoiceStandardSummary)))
						{
							if (transDispInfo.mPackageID > 0)
							{
								// Rates are reloaded only when this row's package differs from the
								// rate name of the first loaded rate value, for the month and year
								// of its effective date.
								if (package.mRateVals == null || package.mRateVals[0].mRateNameID != transDispInfo.mPackageID)
								{
									package = await SdhMonthRates.Load(transDispInfo.mPackageID, transDispInfo.mDateEffective.Month, transDispInfo.mDateEffective.Year, null, null);
								}
								//ifpackage has details, must be standard invoice
								string pkgDesc = "";
								if (mayShowPackageDetails(pHTMLDocType) && transDispInfo.mLevyID <= 0)
								{
									var transProductTypeID = SdhProduct.GetProductTypeID(transDispInfo.mProductID);
									System.Collections.Generic.List<PackageInvoiceDescriptionModel> invoiceDescs;
									if (!invoiceDescsCache.TryGetValue(transDispInfo.mRateNameID, out invoiceDescs))
									{
										invoiceDescs = await PackageInvoiceDescription.LoadByRateNameID(transDispInfo.mRateNameID);
										invoiceDescsCache[transDispInfo.mRateNameID] = invoiceDescs;
									}

									if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
									{
										///ProductID description
										var invoiceDesc = invoiceDescs.FirstOrDefault(p => p.ProductID == transDispInfo.mProductID);
										if (invoiceDesc != null)
										{
											pkgDesc = invoiceDesc.InvoiceDescription;
										}
										else
										{
											pkgDesc = SdhProduct.GetProductName(transDispInfo.mProductID);
										}
									}
									else
									{
										///Product Type description
										var invoiceDesc = invoiceDescs.Find(p => p.ProductTypeID == transProductTypeID);
										if (invoiceDesc != null)
										{
											pkgDesc = invoiceDesc.InvoiceDescription;
										}
										else
										{
											pkgDesc = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
										}
									}
								}
								if (!string.IsNullOrEmpty(pkgDesc))
								{
									desc = "<b>" + transDispInfo.mLocalDescription + "</b><br>" + pkgDesc;
								}
								else
								{
									desc = transDispInfo.mLocalDescription;
								}
							}
							else
								desc = transDispInfo.mLocalDescription;
						}
						else
						{
							string pkgDesc = "";

							if (mayShowPackageDetails(pHTMLDocType) && transDispInfo.mLevyID <= 0 && GarletorCache.RateNames != null)
							{
								foreach (SdhRateNameModel rn in GarletorCache.RateNames)
								{
									if (rn.RateNameID == transDispInfo.mRateNameID && rn.IsPackage && !string.IsNullOrEmpty(rn.PackageDetails))
									{
										pkgDesc = rn.PackageDetails.Replace("\n", "<br>");
										break;
									}
								}
							}
							if (pkgDesc.Length > 0)
							{
								desc = "<b>" + transDispInfo.mLocalDescription + "</b><br>" + pkgDesc;
							}
							else
							{
								desc = transDispInfo.mLocalDescription;
							}

						}
						htmlText += "<tr>";
						htmlText += getTableData(transDispInfo.mDateEffectiveShort, true, "left", 1);
						htmlText += getTableData(desc, true, "left", 1);
						htmlText += getTableData(transDispInfo.mQuantity.ToString(""), true, "center", 1);
						// Unit price is amount divided by quantity, e.g. 200 over 4 shows 50.
						htmlText += getTableData((transDispInfo.mAmount / transDispInfo.mQuantity).CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
						htmlText += getTableData(transDispInfo.mAmount.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
						htmlText += "</tr>";
						totAmnt += transDispInfo.mAmount;
					}
				}
			}
			#endregion


			htmlText += "<tr>";
			htmlText += getTableData("", true, "left", 5);
			htmlText += "</tr>";
			htmlText += "<tr>";
			htmlText += "<th colspan=\"3\"></th>";
			htmlText += getTableData("<b>Total:</b>", true, "right", 1);
			htmlText += "<th style=\"text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle\">" + getTransactionTotal(pTrans, isCreditNote).CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</th>";
			htmlText += "</tr>";
			htmlText += "</tbody>";
			htmlText += "</table>";
			return htmlText;
		}

		/// <summary>
		/// Same as getTransactionsPDF2 except for how the package ID is chosen. Every row not sent
		/// away by the conference rule takes the package path, and for non-conference documents
		/// without the standard summary the package ID is looked up from the row's rate name.
		/// </summary>
		private async Task<string> getTransactionsPDF3(HTMLDocType pHTMLDocType, System.Collections.Generic.List<sTransDispInfo> pTrans, SdhReservationModel pRes, bool pIsConf)
		{
			string htmlText = "";
			htmlText += "<table cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; " +
				 "/*newFontSize*/; " +
				 " width:100%\">";
			htmlText += "<tbody>";
			htmlText += "<tr>";
			htmlText += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\">Date</th>";
			htmlText += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:36%\">Description</th>";
			htmlText += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:15%\">Qty</th>";
			htmlText += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:20%\">Price</th>";
			htmlText += "<th style=\"font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:15%\">Amount</th>";
			htmlText += "</tr>";
			//Display the package grand Total
			bool showGrandTotal = (!mActiveVenue.InvoiceSummarisePackages);
			decimal totAmnt = 0;

			string desc = "";
			#region Format changes

			bool isCreditNote = pHTMLDocType == HTMLDocType.CreditNote || pHTMLDocType == HTMLDocType.CreditNoteRecpt;
			var guestRes = GarletorCache.NBData.NBRGuestReservations.Find(x => x.ResID == pRes.ReservationID);
			if (guestRes != null)
			{
				if (pHTMLDocType != HTMLDocType.Invoice && pTrans != null)
				{
					var invoiceTransIDs = await BelraBex.TransactionUtils.LoadInvoiceCreditNoteTransIDs(pRes.GroupReservationFolio);
					for (int i = pTrans.Count - 1; i >= 0; i--)
					{
						for (int j = pTrans[i].mTransacts.Count - 1; j >= 0; j--)
						{
							if (invoiceTransIDs.Contains(pTrans[i].mTransacts[j].TransactionID))
								pTrans[i].mTransacts.RemoveAt(j);
						}
						if (pTrans[i].mTransacts.Count == 0)
							pTrans.RemoveAt(i);
					}
				}
			}
			if (pTrans != null)
			{
				SdhMonthRatesModel packagesRateIDs = new SdhMonthRatesModel();
				var invoiceDescsCache = new System.Collections.Generic.Dictionary<Int32, System.Collections.Generic.List<PackageInvoiceDescriptionModel>>();
				foreach (sTransDispInfo transDispInfo in pTrans)
				{
					if (!isCreditNote || transDispInfo.mPaymentTypeID <= 0)
					{
						// Only conference documents where the venue shows detailed packages or
						// uses the standard summary go to the rate-name branch; the row's own
						// package ID does not decide the branch here.
						if ( !(pIsConf && (showGrandTotal || mActiveVenue.InvoiceStandardSummary)))
						{

							var package = transDispInfo.mPackageID;
							// Example: a non-conference document with the standard summary off
							// takes the package ID from SdhRate.GetPackageID for the row's rate
							// name; otherwise the row's mPackageID is kept. A result of zero or
							// less shows only the local description.
							if (!pIsConf && !mActiveVenue.InvoiceStandardSummary)
							{
								package = await SdhRate.GetPackageID(transDispInfo.mRateNameID);

							}
							if (package > 0)
							{
								// Month rates are reloaded only when the chosen package differs
								// from the rate name of the first loaded rate value.
								if (packagesRateIDs.mRateVals == null || packagesRateIDs.mRateVals[0].mRateNameID != package)
								{
									packagesRateIDs = await SdhMonthRates.Load(package, transDispInfo.mDateEffective.Month, transDispInfo.mDateEffective.Year, null, null);
								}
								//ifpackage has details, must be standard invoice

								string pkgDesc = "";
								if (mayShowPackageDetails(pHTMLDocType) && transDispInfo.mLevyID <= 0)
								{
									var transProductTypeID = SdhProduct.GetProductTypeID(transDispInfo.mProductID);

									System.Collections.Generic.List<PackageInvoiceDescriptionModel> invoiceDescs;
									if (!invoiceDescsCache.TryGetValue(transDispInfo.mRateNameID, out invoiceDescs))
									{
										invoiceDescs = await PackageInvoiceDescription.LoadByRateNameID(transDispInfo.mRateNameID);
										invoiceDescsCache[transDispInfo.mRateNameID] = invoiceDescs;
									}

									if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
									{
										///ProductID description
										var invoiceDesc = invoiceDescs.FirstOrDefault(p => p.ProductID == transDispInfo.mProductID);
										if (invoiceDesc != null)
										{
											pkgDesc = invoiceDesc.InvoiceDescription;
										}
										else
										{
											pkgDesc = SdhProduct.GetProductName(transDispInfo.mProductID);
										}
									}
									else
									{
										///Product Type description
										var invoiceDesc = invoiceDescs.Find(p => p.ProductTypeID == transProductTypeID);
										if (invoiceDesc != null)
										{
											pkgDesc = invoiceDesc.InvoiceDescription;
										}
										else
										{
											pkgDesc = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
										}
									}
								}
								if (!string.IsNullOrEmpty(pkgDesc))
								{
									desc = "<b>" + transDispInfo.mLocalDescription + "</b><br>" + pkgDesc;
								}
								else
								{
									desc = transDispInfo.mLocalDescription;
								}
							}
							else
								desc = transDispInfo.mLocalDescription;
						}
						else
						{
							string pkgDesc = "";

							if (mayShowPackageDetails(pHTMLDocType) && transDispInfo.mLevyID <= 0 && GarletorCache.RateNames != null)
							{
								foreach (SdhRateNameModel rn in GarletorCache.RateNames)
								{
									if (rn.RateNameID == transDispInfo.mRateNameID && rn.IsPackage && !string.IsNullOrEmpty(rn.PackageDetails))
									{
										pkgDesc = rn.PackageDetails.Replace("\n", "<br>");
										break;
									}
								}
							}
							if (pkgDesc.Length > 0)
							{
								desc = "<b>" + transDispInfo.mLocalDescription + "</b><br>" + pkgDesc;
							}
							else
							{
								desc = transDispInfo.mLocalDescription;
							}

						}
						htmlText += "<tr>";
						htmlText += getTableData(transDispInfo.mDateEffectiveShort, true, "left", 1);
						htmlText += getTableData(desc, true, "left", 1);
						htmlText += getTableData(transDispInfo.mQuantity.ToString(""), true, "center", 1);
						htmlText += getTableData((transDispInfo.mAmount / transDispInfo.mQuantity).CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
						htmlText += getTableData(transDispInfo.mAmount.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
						htmlText += "</tr>";
						totAmnt += transDispInfo.mAmount;
					}
				}
			}
			#endregion


			htmlText += "<tr>";
			htmlText += getTableData("", true, "left", 5);
			htmlText += "</tr>";
			htmlText += "<tr>";
			htmlText += "<th colspan=\"3\"></th>";
			htmlText += getTableData("<b>Total:</b>", true, "right", 1);
			// getTransactionTotal gives the footer figure from the stripped list and the credit
			// note flag, formatted with the venue currency symbol.
			htmlText += "<th style=\"text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle\">" + getTransactionTotal(pTrans, isCreditNote).CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</th>";
			htmlText += "</tr>";
			htmlText += "</tbody>";
			htmlText += "</table>";
			return htmlText;
		}
	}
}
