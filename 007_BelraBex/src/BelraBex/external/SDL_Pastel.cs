/*
 * Turns the goods-received (GRV) invoices in the report data into supplier invoice JSON documents
 * and, when posting, sends each one to the accounting web service. SupplierInvoicesNew first
 * checks with a SQL fragment whether GRV detail rows exist for this export, and if so maps
 * products through Products. It then builds, for each invoice that has details, a header plus
 * product, delivery fee and discount lines. Unless the venue uses QuickBooksOnline, it posts each
 * document and links the returned ID back by order number. Venue settings come from
 * SdlCache.ActiveVenue, and any failure returns false with an empty list.
 */
using AutoMapper;
using AutoMapper.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
#pragma warning disable CS1573 // Parameter has no matching param tag in the XML comment (but other parameters do)
#pragma warning disable CS4014 //Creates a artificial delay, but supresses the warning while awaiting
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Threading.Tasks;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
	public partial class SdlAccountingExports
	{
		#region SHARED PASTEL FUNCTIONALITY

		/// <summary>
		///		NB: THIS NOW DOES GOODS RECEIVED
		/// </summary>
		public static async Task<(bool sc, List<JObject> list, string res)> SupplierInvoicesNew(Infrastructure.Common.Structs.AccountingPostData pData,
			List<PastelMapping> pMappings, AccountingExportStruct pReportData,
			List<JObject> pObjList, bool pDoPost = true)
		{
			// Venues that exclude supplier GRVs get success with an empty list, so nothing is
			// built or posted.
			if (SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
			{
				return (true, new List<JObject>(), "");
			}

			string msg = "";
			JObject docLine = new JObject();
			JObject objClass = new JObject();

			// The parameter is replaced rather than filled, so the caller's list is untouched and
			// the built documents only reach the caller through the returned tuple.
			pObjList = new List<JObject>();

			//----------------------------------------------------------------
			//---------------- POST PRODUCTS ----------------------------
			//----------------------------------------------------------------
			try
			{
				string sqlAnd = "";
				string sqlSubAnd = "";

				// sqlAnd joins GL codes to detail rows by purchase product, and sqlSubAnd is used
				// only inside the NOT IN subquery below.
				sqlAnd += "((SdlGLCodes.Purchase_ProductID IS NOT NULL) AND (SdlGLCodes.Purchase_ProductID = SdlGoodsReceivedDetail.ProductID))"; //CATEGORY
				sqlSubAnd += "((SdlGLCodes.Purchase_ProductID IS NULL) AND (SdlPastelMappings.Purchase_ProductID = SdlGLCodes.Purchase_ProductID))"; //SUBCATEGORY

				// Selects detail rows that have a supplier other than the venue's own account and
				// a GL account not equal to the first closed mapping row, ordered by category then
				// subcategory.
				var sql = " LEFT OUTER JOIN SdlGLCodes WITH (NOLOCK) ON " + sqlAnd
					+ " INNER JOIN SdlGoodsReceivedHeader WITH (NOLOCK) ON SdlGoodsReceivedHeader.OrderNumber = SdlGoodsReceivedDetail.OrderNumber"
					+ " WHERE SupplierID IS NOT NULL AND SupplierID <> " + SdlCache.ActiveVenue.AccountID
					+ " AND SdlGLCodes.GLAccount NOT IN (SELECT TOP 1 GLAccount FROM SdlPastelMappings WITH (NOLOCK) WHERE (" + sqlSubAnd
					+ ") AND CloseID IS NOT NULL ORDER BY SdlPastelMappings.CategoryID,SdlPastelMappings.SubCategoryID) AND SdlGoodsReceivedHeader.OrderNumber IS NOT NULL";

				// Limits the rows to the current export by the matching header ID; any other
				// report type adds no export filter.
				switch (pData.ReportAccountingType)
				{
					case Infrastructure.Common.Enums.ReportAccountingType.SalesRecon: sql += " AND SdlGoodsReceivedHeader.SalesReconID = " + pData.ExportID; break;
					case Infrastructure.Common.Enums.ReportAccountingType.MonthEnd: sql += " AND SdlGoodsReceivedHeader.MonthEndID = " + pData.ExportID; break;
					case Infrastructure.Common.Enums.ReportAccountingType.PastelExport: sql += " AND SdlGoodsReceivedHeader.Pastel_ExportID = " + pData.ExportID; break;
				}

				// Only when posting and matching rows exist are products mapped first. A failure
				// aborts the whole run with Products' message, or a default text if that message
				// is empty.
				if (pDoPost && await DBUtils.Exists("SdlGoodsReceivedDetail", sql))
				{
					(bool sc, JArray invList, string message) = await Products(new JArray(), msg, true);
					msg = message;
					if (!sc)
					{
						if (string.IsNullOrEmpty(msg))
						{
							msg = "Could not map GRV products";
						}
						return (false, new List<JObject>(), msg);
					}
				}

			//------------------------------------------------------------
			//----------------- TRANSACTIONS -----------------------------
			//------------------------------------------------------------
				int i = 0; while (i < pReportData.GRVInvoices.Count)
				{
					// Invoices without detail lines produce no document at all.
					if (!SdlCache.ListIsNullOrEmpty(pReportData.GRVInvoices[i].Details))
					{
						objClass = new JObject();
						objClass["OrderNumber"] = pReportData.GRVInvoices[i].Reference;
						objClass["Date"] = pReportData.GRVInvoices[i].InvoiceDate;
						// Due date equals invoice date. Both OrderNumber and Reference carry the
						// invoice's Reference, while InvoiceNumber carries its OrderNumber.
						objClass["DueDate"] = objClass["Date"];
						objClass["Reference"] = objClass["OrderNumber"];
						objClass["InvoiceNumber"] = pReportData.GRVInvoices[i].OrderNumber;
						objClass["SupplierId"] = await getSupplierInternalID(pReportData.GRVInvoices[i].SupplierID, pReportData.GRVInvoices[i].AccID);
						objClass["SupplierGuid"] = await getInternalGUID("AccountID", pReportData.GRVInvoices[i].AccID.ToString(), true);
						objClass["SupplierName"] = pReportData.GRVInvoices[i].SupplierName;
						objClass["AccountNumber"] = pReportData.GRVInvoices[i].SupplierCode;

						// A non-empty supplier code replaces the supplier name in the document.
						if (!string.IsNullOrEmpty(objClass["AccountNumber"].ToString()))
						{
							objClass["SupplierName"] = objClass["AccountNumber"];
						}

						objClass["DeliveryFee"] = pReportData.GRVInvoices[i].DeliveryFee;
						objClass["Discount"] = pReportData.GRVInvoices[i].Discount;

						// Looks up any ID already stored for this reference, with -1 meaning none
						// was found.
						long invID = await getSageID(pReportData.GRVInvoices[i].Reference, "OrderNumber", -1);


						// A document is skipped only when posting to Sage and the invoice already
						// has a stored ID. In every other case it is built, with ID 0 when none
						// exists.
						if (!pDoPost || SdlCache.ActiveVenue.AccountingSystem != (int)Infrastructure.Common.Enums.AccountingSystem.Sage || invID <= 0L)
						{
								objClass["ID"] = (invID > 0L ? invID : (long)0L);
								objClass["InternalGuid"] = await getInternalGuid(pReportData.GRVInvoices[i].Reference, "OrderNumber");

								// Marks line totals as tax-inclusive; each line still carries its
								// exclusive amount and tax separately.
								objClass["Inclusive"] = true;

								JArray lines = new JArray();
								{
									//Inventory Product Details


									int j = 0; while (j < pReportData.GRVInvoices[i].Details.Count)
									{
										// A detail matches a mapping only by a positive ProductID.
										// A detail with ProductID 0 or less can never match, so it
										// fails the check below.
										List<PastelMapping> mapping = pMappings
											.Where(M => 
										{
											if (pReportData.GRVInvoices[i].Details[j].ProductID > 0)
											{
												if (M.Purchase_ProductID == pReportData.GRVInvoices[i].Details[j].ProductID) 
												{
													return true;
												}
											}
											return false;
										}).ToList();

										if (SdlCache.ListIsNullOrEmpty(mapping))
										{
											// One unmapped detail fails the whole run. Because
											// posting happens only after this loop, no invoice has
											// been sent yet.
											return (false, new List<JObject>(), "Could not post data, GlAccount not mapped to accounting system");
										}


										//From GRV.UnitsReceived - GRV.UnitsReturned
										//UnitsReturned from GRV Credit Notes
										decimal qty = pReportData.GRVInvoices[i].Details[j].UnitsReceived - pReportData.GRVInvoices[i].Details[j].UnitsReturned;
										// Returns recorded on the first credit note with the same
										// order number are added back per GoodsID. For example,
										// received 10 and returned 2 gives 8, and a credit note
										// line returning 2 of the same goods brings it back to 10.
										if (pReportData.GRVCreditNotes != null && pReportData.GRVCreditNotes.Count > 0)
										{
											//GRV v CreditNotes is One-To-One, so we can take first if matching
											for (int k = 0; k < pReportData.GRVCreditNotes.Count; k++)
											{
												if (pReportData.GRVCreditNotes[k].OrderNumber == pReportData.GRVInvoices[i].OrderNumber)
												{
													//MATCH GRV DETAIL
													for (int f = 0; f < pReportData.GRVCreditNotes[k].Details.Count; f++)
													{
														if (pReportData.GRVCreditNotes[k].Details[f].GoodsID == pReportData.GRVInvoices[i].Details[j].GoodsID)
														{
															//ADD THE RETURNED QTY TO THE SAME DETAIL ON GRV INVOICE
															qty += pReportData.GRVCreditNotes[k].Details[f].UnitsReturned;
														}
													}

													break;
												}
											}
										}

										// Worked example: unit price 12.50, qty 4, discount 0, tax
										// 15 gives total 50.00, TotalInc 57.50 and tax 7.50. The
										// inclusive figure is rounded before the exclusive one.
										decimal total = pReportData.GRVInvoices[i].Details[j].UnitPrice * qty + pReportData.GRVInvoices[i].Details[j].Discount;
										decimal TotalInc = decimal.Round(total * (decimal)((100.0 + pReportData.GRVInvoices[i].Details[j].TaxPercentage) / 100.0), 2, MidpointRounding.AwayFromZero);
										total = decimal.Round(total, 2, MidpointRounding.AwayFromZero);

										docLine = new JObject();
										docLine["LineType"] = 1;
										docLine["Description"] = mapping[0].GLAccountDescription;
										// Quantity is always 1, so the whole line amount is used
										// as the unit price.
										docLine["Quantity"] = 1;
										docLine["SelectionId"] = mapping[0].Pastel_InternalID;
										docLine["SelectionGuid"] = mapping[0].InternalGuid;
										docLine["GLAccount"] = mapping[0].GLAccount; //EXTRA INFO?

										docLine["Total"] = TotalInc;
										docLine["UnitPriceInclusive"] = docLine["Total"];

										docLine["Exclusive"] = total;
										docLine["UnitPriceExclusive"] = docLine["Exclusive"];

										docLine["Tax"] = (decimal)(TotalInc - total);
										// Lines default to the venue's zero-tax item and TaxID -1.
										// The defaults are replaced only when the line's tax is
										// strictly positive, so a negative line keeps zero tax.
										docLine["TaxPercentageNonDivided"] = 0;
										docLine["TaxPercentage"] = 0;
										docLine["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
										docLine["TaxTypeCode"] = "NONE";
										docLine["TaxID"] = -1;

										if ((decimal)docLine["Tax"] > 0.00m)
										{
											docLine["TaxPercentageNonDivided"] = pReportData.GRVInvoices[i].Details[j].TaxPercentage;
											docLine["TaxPercentage"] = pReportData.GRVInvoices[i].Details[j].TaxPercentage / 100.0;
											docLine["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
											// The tax type is resolved from the supplier tax type
											// ID and the line's whole-number percentage, such as
											// 15 rather than 0.15.
											docLine["TaxTypeId"] = getTaxTypeID(await getSupplierTaxTypeID(), Convert.ToDouble(docLine["TaxPercentageNonDivided"]));
											docLine["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;
										}

										lines.Add(docLine);
									j++; }
								}

								//Delivery Fee
								{
									// The delivery fee is treated as tax-inclusive. For a fee of
									// 115.00 with tax 15.00, the exclusive amount is 100.00 and
									// the percentage is derived from those two figures by
									// calcTaxPercentage. A zero fee adds no line.
									decimal delFee = decimal.Round(pReportData.GRVInvoices[i].DeliveryFee, 2, MidpointRounding.AwayFromZero);
									if (delFee != 0.0m)
									{
										decimal delTax = decimal.Round(pReportData.GRVInvoices[i].DeliveryFeeTax, 2, MidpointRounding.AwayFromZero);

										docLine = new JObject();
										docLine["LineType"] = 1;
										docLine["Description"] = SdlCache.ActiveVenue.PastelDeliveryDescription;
										docLine["Quantity"] = 1;
										docLine["SelectionId"] = SdlCache.ActiveVenue.PastelDeliveryID;
										docLine["SelectionGuid"] = SdlCache.ActiveVenue.PastelDeliveryGuid;
										docLine["GLAccount"] = SdlCache.ActiveVenue.PastelDeliveryCode;

										docLine["Total"] = delFee;
										docLine["UnitPriceInclusive"] = docLine["Total"];

										docLine["Exclusive"] = (decimal)(delFee - delTax);
										docLine["UnitPriceExclusive"] = docLine["Exclusive"];

										docLine["Tax"] = delTax;
										docLine["TaxPercentageNonDivided"] = 0;
										docLine["TaxPercentage"] = 0;
										docLine["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
										docLine["TaxTypeCode"] = "NONE";
										docLine["TaxID"] = -1;

										if ((decimal)docLine["Tax"] > 0.00m)
										{
											var p = SdhTransaction.calcTaxPercentage(delTax, delFee);
											docLine["TaxPercentageNonDivided"] = p;
											docLine["TaxPercentage"] = p / 100.0;
											docLine["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
											docLine["TaxTypeId"] = getTaxTypeID(await getSupplierTaxTypeID(), Convert.ToDouble(docLine["TaxPercentageNonDivided"]));
											docLine["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;
										}

										lines.Add(docLine);
									}
								}

								//Discount
								{
									// When DiscountIncTax is set, the tax portion computed by
									// CalcTax is split out. Otherwise the whole discount is
									// exclusive and discTax is 0, so the zero-tax defaults stay.
									decimal discTotal = decimal.Round(pReportData.GRVInvoices[i].Discount, 2, MidpointRounding.AwayFromZero);
									if (discTotal != 0.0m)
									{
										decimal taxPerc = pReportData.GRVInvoices[i].TaxPerc;
										decimal discExcl = pReportData.GRVInvoices[i].DiscountIncTax ? discTotal - SdhTaxes.CalcTax(discTotal, taxPerc) : discTotal;
										decimal discTax = discTotal - discExcl;

										docLine = new JObject();
										docLine["LineType"] = 1;
										docLine["Description"] = SdlCache.ActiveVenue.PastelSupDiscDescription;
										docLine["Quantity"] = 1;
										docLine["SelectionId"] = SdlCache.ActiveVenue.PastelSupDiscID;
										docLine["SelectionGuid"] = SdlCache.ActiveVenue.PastelSupDiscGuid;
										docLine["GLAccount"] = SdlCache.ActiveVenue.PastelSupDiscCode;

										docLine["Total"] = discTotal;
										docLine["UnitPriceInclusive"] = docLine["Total"];

										docLine["Exclusive"] = discExcl;
										docLine["UnitPriceExclusive"] = docLine["Exclusive"];

										docLine["Tax"] = discTax;
										docLine["TaxID"] = -1;
										docLine["TaxPercentageNonDivided"] = 0;
										docLine["TaxPercentage"] = 0;
										docLine["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
										docLine["TaxTypeCode"] = "NONE";

										// Unlike the product and delivery lines, any non-zero tax,
										// negative included, switches this line to the purchase
										// tax settings.
										if ((decimal)docLine["Tax"] != 0.00m)
										{
											docLine["TaxPercentageNonDivided"] = taxPerc;
											docLine["TaxPercentage"] = taxPerc / 100m;
											docLine["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
											docLine["TaxTypeId"] = getTaxTypeID(await getSupplierTaxTypeID(), Convert.ToDouble(docLine["TaxPercentageNonDivided"]));
											docLine["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;
										}

										lines.Add(docLine);
									}
								}
								// The lines are in fixed order: products, then delivery fee, then
								// discount.
								objClass["Lines"] = lines;

								pObjList.Add(objClass);
						}
					} i++;
				}

				// Documents are only sent after every invoice has been built. Without posting, the
				// built list is simply returned.
				if (pDoPost)
				{
					// For QuickBooksOnline the documents are built but not sent here, and no links
					// are added.
					if (SdlCache.ActiveVenue.AccountingSystem != (int)Infrastructure.Common.Enums.AccountingSystem.QuickBooksOnline)
					{
						foreach (JObject jInv in pObjList)
						{
							(bool sc, string response) = await getWebResponse("SupplierInvoice/Save", fixSageQTYBug(jInv), "", pData.ExportID);
							// A failed save stops the loop, but invoices already saved earlier in
							// the list stay saved and linked.
							if (!sc)
							{
								return (false, new List<JObject>(), response);
							}

							// The service response must be JSON with an ID. The ID is stored
							// against the document's OrderNumber, which holds the invoice
							// Reference, so the next run's getSageID lookup can find it.
							objClass = JObject.Parse(response);
							AddLinkStruct ll = initStruct();
							ll.UpdateFieldName = nameof(ll.Pastel_InternalID);

							ll.Pastel_InternalID = (long)objClass["ID"];
							ll.OrderNumber = jInv["OrderNumber"].ToString();
							if (!await addLink(ll))
							{
								return (false, new List<JObject>(), "Could not map object");
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception, including a response without an ID, is logged for the venue and
				// returns false with an empty list.
				msg = ex.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Accounting, "", ex);
				return (false, new List<JObject>(), msg);
			}

			// On success the message may still hold text returned by Products.
			return (true, pObjList, msg);
		}
		#endregion SHARED PASTEL FUNCTIONALITY
	}
}
