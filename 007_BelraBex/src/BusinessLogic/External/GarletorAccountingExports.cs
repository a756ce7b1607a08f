/*
 * Builds a tax invoice as a JSON object from an export's line items and the active venue's
 * accounting settings, then may post it to an accounting service and record the returned ID
 * against the export. First it checks that every relevant line's GL code is mapped. Then it keeps
 * only non-payment, non-credit-note charge lines and turns each into a line object with rounded
 * amounts, tax type, accommodation flag and revenue-centre tracking, summing the totals as it
 * goes. The result is a tuple of success flag, invoice object and message. Exceptions are logged
 * and reported through the tuple rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Logging;
using Newtonsoft.Json.Linq;
using Utils;
namespace BelraBex
{
	public partial class SdlAccountingExports
	{
		/// <summary>
		/// The incoming pObjClass is replaced by a new object, so callers must read the invoice
		/// from the returned tuple. When pDoPost is false the invoice is only built and returned,
		/// never sent.
		/// </summary>
		public static async Task<(bool, JObject, string)> TaxInvoicesNew(AccountingPostData pData, List<PastelMapping> pMappings, JObject pObjClass, bool pDoPost = true)
		{
			string message = string.Empty;
			try
			{
				int ID = pData.ExportID;
				// pastelID comes from any link already stored for this export. It is later written
				// to the invoice and, for Pastel, decides whether posting is skipped.
				long pastelID = await getSageID(ID.ToString(), "Post_InvoiceID");

				pObjClass = new JObject();
				pObjClass["InvoiceID"] = pData.ExportID;
				pObjClass["InternalGuid"] = await getInternalGuid(ID.ToString(), "Post_InvoiceID");
				pObjClass["DueDate"] = pData.ExportDate;
				pObjClass["Date"] = pObjClass["DueDate"];
				pObjClass["Reference"] = "Post "+ ID.ToString();
                pObjClass["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;
                pObjClass["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                pObjClass["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;

				foreach (AccountingLineItem LineItem in pData.LineItems)
				{
					// In this validation pass, credit notes are ignored, and payments are ignored
					// only when the venue excludes payments. A code counts as mapped if it equals
					// a mapping's GLAccount or that account with " (Credit Note)" appended. The
					// first unmapped line aborts the whole invoice.
					if(!LineItem.IsCreditNote && !(LineItem.IsPayment && GarletorCache.ActiveVenue.PastelExcludePayments))
					{
						bool huntingLine = false;

                        foreach (PastelMapping mapping in pMappings)
                        {
                            if (mapping.GLAccount == LineItem.GLCode || mapping.GLAccount+" (Credit Note)" == LineItem.GLCode)
                            {
                                huntingLine = true;
                                break;
                            }
                        }

						if(!huntingLine)
						{
							message = String.Format("Could not post data, GlAccount ({0}) not mapped to accounting system", LineItem.GLCode);
							return (false, pObjClass, message);
						}
					}
				}

				// includeRetainedCredits is true only when AccountingSystem equals 2. It lets a
				// mapping with PaymentTypeID 31 pass the filter below for lines that are not
				// deposit payments.
				bool includeRetainedCredits = (GarletorCache.ActiveVenue.AccountingSystem == 2);

				// A line is kept only if at least one mapping matches its code exactly, has no
				// payment type (apart from the case above), and has either no expense type or one
				// outside the five payment and refund kinds. For example, if a code's only mapping
				// has PaymentTypeID 5, that line is dropped silently rather than failing.
				List<AccountingLineItem> lineItems = (from L in pData.LineItems
                                                      where !L.IsPayment
                                                            && !L.IsCreditNote && pMappings.Any(M => M.GLAccount == L.GLCode && !(M.PaymentTypeID > 0 && !(M.PaymentTypeID == 31 && includeRetainedCredits && !L.IsDepositPayment))
                                                                && (M.ExpenseTypeID <= 0 || (M.ExpenseTypeID != (int)eExpenseTypes.ePettyCash
                                                                                        && M.ExpenseTypeID != (int)eExpenseTypes.eManualPayment
                                                                                        && M.ExpenseTypeID != (int)eExpenseTypes.ePOSPayment
                                                                                        && M.ExpenseTypeID != (int)eExpenseTypes.eGuestPayment
                                                                                        && !(M.ExpenseTypeID == (int)eExpenseTypes.eRefund))))
                                                      select L).ToList();

				JArray lines = new JArray();
				decimal lineTotal = 0;
				decimal lineTotalTax = 0;
				List<SdlLookupElement> revenues = GarletorCache.LuLookupPOSRevenueIDs.List;

				for(int x = 0; x < lineItems.Count; x++)
				{
					// Revenue-centre mappings (PosRevenueID > 0) are left out here. The first
					// remaining mapping supplies the selection IDs and the expense type.
					List<PastelMapping> mappings = ((from M in pMappings where M.GLAccount == (lineItems[x].GLCode.ToString()) && (!(M.PosRevenueID > 0)) select M)).ToList();
                    if (GarletorCache.ListIsNullOrEmpty(mappings))
                    {
                        return (false, pObjClass, String.Format("Could not post data, GlAccount ({0}) not mapped to accounting system", lineItems[x].GLCode));
                    }
					JObject L = new JObject();
					L["LineType"] = (int)Pastel_LineTypes.ltNormal;
					L["Description"] = lineItems[x].GLDescription;
					if(String.IsNullOrEmpty(L["Description"].ToString()))
					{
						L["Description"] = "Undefined";
					}
					L["Quantity"] = 1;
					L["SelectionId"] = mappings[0].Pastel_InternalID;
                    L["SelectionGuid"] = mappings[0].InternalGuid;

					// Amounts are rounded to two places away from zero, so 10.125 becomes 10.13.
					// lineTotal sums these rounded inclusive amounts.
					decimal amount = Math.Round(lineItems[x].Amount, 2, MidpointRounding.AwayFromZero);
					lineTotal += amount;
					L["UnitPriceInclusive"] = amount;
					L["Total"] = L["UnitPriceInclusive"];
					L["UnitPriceExclusive"] = Math.Round(lineItems[x].AmountExl, 2, MidpointRounding.AwayFromZero);
					L["Exclusive"] = L["UnitPriceExclusive"];
					L["Tax"] = Math.Round(lineItems[x].TaxAmount, 2, MidpointRounding.AwayFromZero);
				    L["TaxPercentageNonDivided"] = Convert.ToDouble(lineItems[x].TaxPerc);
					// TaxPercentage holds the rate as a fraction, while the non-divided field
					// keeps the percentage, so 15 is stored as 0.15 and 15.
					L["TaxPercentage"] = (lineItems[x].TaxPerc)/100d;

					// Expense lines take the venue's expense tax item when the rate is positive,
					// and otherwise the zero-tax item with code "NONE". Other lines get a tax type
					// from getTaxTypeID using the line's own tax type and rate.
					if(mappings[0].ExpenseTypeID > 0)
					{
						if(Convert.ToDouble(L["TaxPercentageNonDivided"]) > 0)
						{
							L["TaxTypeId"] = GarletorCache.ActiveVenue.PastelExpensesTaxItemID;
						    L["TaxTypeCode"] = GarletorCache.ActiveVenue.PastelExpensesTaxItemCode;
						}
						else
						{
							L["TaxTypeId"] = GarletorCache.ActiveVenue.PastelZeroTaxItemID;
						    L["TaxTypeCode"] = "NONE";
						}
					} else
					{
						L["TaxTypeId"] = getTaxTypeID(lineItems[x].TaxTypeID, Convert.ToDouble(L["TaxPercentageNonDivided"]));
					    L["TaxTypeCode"] = lineItems[x].TaxTypeCode;
					}

                    // How exemption is detected depends on the accounting system. QuickBooks uses
                    // the code "NONE", Xero and MYOB use a zero tax amount, and any other system
                    // compares against the venue's zero-tax item.
                    bool isExempt = false;
                    if (GarletorCache.ActiveVenue.AccountingSystem == (int)eAccountingSystems.eQuickBooks)
                    {
                        isExempt = L["TaxTypeCode"].GetValue<string>() == "NONE";
                    }
					else if (GarletorCache.ActiveVenue.AccountingSystem == (int)eAccountingSystems.eXero || GarletorCache.ActiveVenue.AccountingSystem == (int)eAccountingSystems.eMYOB)
                    {
                        isExempt = lineItems[x].TaxAmount == 0;
                    }
					else
                    {
                        isExempt = (int)L["TaxTypeId"] == GarletorCache.ActiveVenue.PastelZeroTaxItemID;
                    }

                    // An exempt line reports exclusive equal to inclusive with no tax, so an
                    // inclusive 115 becomes exclusive 115 and tax 0. Xero receives an empty tax
                    // code instead of "NONE".
                    if (isExempt)
                    {
                        L["UnitPriceExclusive"] = L["UnitPriceInclusive"];
                        L["Exclusive"] = L["UnitPriceExclusive"];
                        L["Tax"] = 0m;
                        L["TaxPercentageNonDivided"] = 0d;
                        L["TaxPercentage"] = 0d;
                        L["TaxTypeCode"] = "NONE";
						if(GarletorCache.ActiveVenue.AccountingSystem == (int)eAccountingSystems.eXero)
						{
							L["TaxTypeCode"] = "";
						}
                    }

					// The tax is read after any exemption override, so exempt lines add 0 to
					// lineTotalTax.
					lineTotalTax += Convert.ToDecimal(L["Tax"]);

					L["ExpenseTypeID"] = mappings[0].ExpenseTypeID;
					L["PaymentTypeID"] = mappings[0].PaymentTypeID;
					L["Code"] = lineItems[x].GLCode;

					// The accommodation flag is decided by ProductID first, then CategoryID, then
					// SubCategoryID. If none of them is positive, accom stays false.
					PastelMapping accomMapping = pMappings.FirstOrDefault(m => m.GLAccount == lineItems[x].GLCode);
					bool accom = false;
					if (accomMapping.ProductID > 0)
					{
						accom = !(SdhProduct.IsNonAccommodation(accomMapping.ProductID));
					}
					else if (accomMapping.CategoryID > 0)
					{
						accom = !(SdhProductType.IsTypeNonAccommodation(accomMapping.CategoryID));
					}
					else if (accomMapping.SubCategoryID > 0)
					{
						accom = !(SubCategory.IsSubCategoryNonAccommodation(accomMapping.SubCategoryID));
					}
					L["pIsAccom"] = accom;

					L["IsCharge"] = true;
					L["TaxID"] = lineItems[x].TaxID;
					if (String.IsNullOrEmpty(L["Code"].ToString()))
					{
						L["Code"] = "Undefined";
					}
					// An "Opening Balance" line whose code fell back to "Undefined" uses the
					// venue's create-item code, or "Open Bal" if that is empty, and is flagged as
					// an opening balance item.
					if (lineItems[x].GLDescription == "Opening Balance" && L["Code"].ToString() == "Undefined")
                    {
						L["Code"] = (!String.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelCreateItemCode) ? GarletorCache.ActiveVenue.PastelCreateItemCode : "Open Bal");
                        L["OpeningBalanceItem"] = true;
                    }

					if (lineItems[x].PosRevenueID > 0)
					{
						PastelMapping map = pMappings.Find(P => P.PosRevenueID == lineItems[x].PosRevenueID);
						// A matching revenue mapping supplies the analysis category and tracking
						// guid, with 0 and Guid.Empty as fallbacks. Otherwise the revenue centre's
						// name comes from the POS revenue lookup list and the IDs are zeroed.
						if (map.PosRevenueID > 0)
                        {
							L["AnalysisCategoryId1"] = (map.Pastel_InternalID > 0 ? Convert.ToInt64(map.Pastel_InternalID) : 0);
                            L["TrackingOptionID"] = (GarletorCache.GuidIsNullOrEmpty(map.InternalGuid) ? Guid.Empty : map.InternalGuid);
                            L["PosRevenueID"] = (map.PosRevenueID > 0 ? map.PosRevenueID : MiscConstants.NegativeOneInt);
                            L["RevCentre"] = (map.PosRevenueID > 0 ? map.GLAccount : String.Empty);
                        }
                        else
                        {
                            SdlLookupElement el = revenues.Find(P => P.ID == lineItems[x].PosRevenueID);
                            L["AnalysisCategoryId1"] = 0;
                            L["TrackingOptionID"] = Guid.Empty;
                            L["PosRevenueID"] = lineItems[x].PosRevenueID;
                            L["RevCentre"] = el.name;
                        }

						L["AccountingAnalysisTypeID"] = GarletorCache.ActiveVenue.AccountingAnalysisTypeID;
						L["AccAnalysisTypeDescription"] = GarletorCache.ActiveVenue.AccAnalysisTypeDescription;
					}
					lines.Add(L);
				}

				// If every line was filtered out, this returns success with no lines, ID or
				// totals, and nothing is posted.
				if(lines.Count <= 0)
				{
					return (true, pObjClass, message);
				}

				pObjClass["ID"] = pastelID;

				// For Pastel, an export that is already linked is returned as successful without
				// lines or totals, so it is not saved a second time.
				if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem == (int)eAccountingSystems.ePastel && pastelID > 0)
				{
					return (true, pObjClass, message);
				}

				pObjClass["Lines"] = lines;
				pObjClass["Total"] = lineTotal;
				pObjClass["TotalTax"] = lineTotalTax;
				string json = "";

				// QuickBooks invoices are never sent here; they come back fully built for the
				// caller. For other systems, a failed save returns the response text as the
				// message.
				if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != (int)eAccountingSystems.eQuickBooks)
				{
					bool success;
					(success, json) = await getWebResponse("TaxInvoice/Save", fixSageQTYBug(pObjClass), json, Convert.ToInt32(pObjClass["InvoiceID"]), false);

					if (!success)
                    {
						return (false, pObjClass, json);
                    }

					// The service's response replaces the built object, so the returned invoice
					// carries the service's fields, and its ID is then linked to the export.
					pObjClass = JObject.Parse(json);

					AddLinkStruct AddLink = initStruct();
					AddLink.UpdateFieldName = "Pastel_InternalID";
					AddLink.Pastel_InternalID = (long)(pObjClass["ID"]);
					AddLink.Post_InvoiceID = pData.ExportID;

					if (!await addLink(AddLink))
					{
						return (false, pObjClass, "Could not map object");
					}
				}
			}
			catch (Exception ex)
			{
				// pObjClass is returned as far as it had been built when the exception occurred.
				message = ex.Message;
#pragma warning disable CS0618
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingPostingFail, "", ex, false, LordaliaLogCategory.Undefined);
#pragma warning restore CS0618
				return (false, pObjClass, message);
			}
			return (true, pObjClass, message);
		}
	}
}
