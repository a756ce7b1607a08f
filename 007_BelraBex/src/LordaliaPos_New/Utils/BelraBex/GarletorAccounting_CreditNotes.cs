/*
 * Builds a single credit-note document from the export's credit-note line items and, unless told
 * not to, posts it to the accounting system. Transactions for those items are fetched, grouped by
 * tax rate, GL account and revenue centre, and summed into aggregated entries. Each entry then
 * becomes one JSON line, with its tax fields adjusted by the venue's accounting system, under a
 * header dated and referenced from the export. The venue settings in GarletorCache.ActiveVenue
 * drive zero-tax handling, revenue-centre mapping and whether posting happens. The result is a
 * tuple of success flag, built documents and error message.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns (success, built JSON documents, message). The pObjList argument is reassigned to
        /// a new list, so callers get the documents from the tuple. With no credit-note items it
        /// returns success with an empty list.
        /// </summary>
        public async static Task<(bool, List<JObject>, string)> CreditNotesNew(AccountingPostData pData, List<PastelMapping> pMappings, List<JObject> pObjList, bool pDoPost = true)
        {
            string exMessage = "";

            JObject jObj = new JObject();
            JObject motherObject = new JObject();

            pObjList = new List<JObject>();

            List<JObject> branchObjList = new List<JObject>();

            try
            {
                // Only line items flagged as credit notes take part; all other items in the export
                // are ignored here.
                List<AccountingLineItem> creditsOnly = pData.LineItems.Where(n => n.IsCreditNote == true).ToList();

                // Receives one aggregated entry per tax entry, GL account and revenue centre;
                // these entries become the JSON lines further down.
                List<AccountingLineItem> creditNotes = new List<AccountingLineItem>();

                if (!GarletorCache.ListIsNullOrEmpty(creditsOnly))
                {
                    List<AccountingTransStruct> trans = new List<AccountingTransStruct>();
                    List<AccountingLineItem> taxes = new List<AccountingLineItem>();

                    trans = await GetCreditNoteTransactions(creditsOnly);

                    if(!GarletorCache.ListIsNullOrEmpty(trans))
                    {
                        //Load Taxes Here
                        for (int i = 0; i < trans.Count; i++)
                        {
                            // One tax entry is built per distinct tax percentage. The first
                            // transaction seen with that percentage supplies the TaxID and the tax
                            // type, so later transactions at the same rate add no new entry.
                            if(!taxes.Any(n => n.TaxPerc == trans[i].TaxPercentage))
                            {
                                taxes.Add(new AccountingLineItem
                                {
                                    TaxPerc = trans[i].TaxPercentage,
                                    TaxTypeID = getTaxTypeID(await getSageTaxID(trans[i].TaxID), trans[i].TaxPercentage),
                                    TaxID = trans[i].TaxID,
                                });
                            }
                        }

                        // A zero-rate entry with TaxID -1, typed with the venue's zero-tax item,
                        // is added whenever no transaction produced one.
                        if (!taxes.Any(n => n.TaxPerc == 0))
                        {
                            taxes.Add(new AccountingLineItem
                            {
                                TaxPerc = 0,
                                TaxTypeID = GarletorCache.ActiveVenue.PastelZeroTaxItemID,
                                TaxID = -1
                            });
                        }

                        // Holds the (TaxID, TaxPerc) pairs already aggregated, so a repeated tax
                        // entry is not summed a second time.
                        List<KeyValuePair<int, double>> revCentresKey = new List<KeyValuePair<int, double>>();

                        List<SdlLookupElement> revCentres;

                        // Without revenue-centre mapping, a single placeholder centre with ID -1
                        // is used. An ID of zero or below later means no centre filter, so all
                        // matching transactions go into one line.
                        if (!GarletorCache.ActiveVenue.MapRevCentres)
                        {
                            revCentres = new List<SdlLookupElement> { new SdlLookupElement { ID = -1 } };
                        }
                        else
                        {
                            revCentres = GarletorCache.LuLookupPOSRevenueIDs.List;
                        }

                        for (int c = 0; c < taxes.Count; c++)
                        {
                            if (!revCentresKey.Any(n => n.Key == taxes[c].TaxID && n.Value == taxes[c].TaxPerc))
                            {
                                //Create a lit of accounts being used 
                                List<string> usedGlAccounts = new List<string>();

                                //Para legal purpose we must create seperate invoice lines for each GL account
                                for (int i = 0; i < trans.Count; i++)
                                {
                                    if (trans[i].TaxPercentage == taxes[c].TaxPerc && trans[i].TaxID == taxes[c].TaxID)
                                    {
                                        List<PastelMapping> tmp;

                                        // The mapping is chosen by product first, then by levy
                                        // (matched on CategoryID), then by expense type (matched
                                        // on SubCategoryID). Transactions with none of these IDs,
                                        // or with no mapping, are skipped, and only the first
                                        // matching mapping's GL account is used. An account
                                        // already in usedGlAccounts is skipped because its totals
                                        // were summed in full the first time it was met.
                                        if (trans[i].ProductID > 0)
                                        {
                                            tmp = pMappings.Where(m => m.ProductID == trans[i].ProductID).ToList();

                                            if (GarletorCache.ListIsNullOrEmpty(tmp))
                                                continue; //No Account available to use

                                            //Skip if you have already used the account
                                            if (usedGlAccounts.Contains(tmp.FirstOrDefault().GLAccount))
                                                continue;
                                        }
                                        else if (trans[i].LevyID > 0)
                                        {
                                            tmp = pMappings.Where(m => m.CategoryID == trans[i].LevyID).ToList();

                                            if (GarletorCache.ListIsNullOrEmpty(tmp))
                                                continue; //No Account available to use

                                            //Skip if you have already used the account
                                            if (usedGlAccounts.Contains(tmp.FirstOrDefault().GLAccount))
                                                continue;
                                        }
                                        else if (trans[i].ExpenseTypeID > 0)
                                        {
                                            tmp = pMappings.Where(m => m.SubCategoryID == trans[i].ExpenseTypeID).ToList();

                                            if (GarletorCache.ListIsNullOrEmpty(tmp))
                                                continue; //No Account available to use

                                            //Skip if you have already used the account
                                            if (usedGlAccounts.Contains(tmp.FirstOrDefault().GLAccount))
                                                continue;
                                        }
                                        else
                                        {
                                            continue;
                                        }

                                        //Add account to used lines
                                        usedGlAccounts.Add(tmp.FirstOrDefault().GLAccount);

                                        // Collects every transaction posted to this GL account at
                                        // this tax percentage, not only the current one, so the
                                        // sums below cover the whole account at once.
                                        List<AccountingTransStruct> pRevCentre = trans.Where(n => n.GLCode == tmp.FirstOrDefault().GLAccount && n.TaxPercentage == trans[i].TaxPercentage).ToList(); //revCentre is a seperate call

                                        //Ensure that the account has trans
                                        if (!GarletorCache.ListIsNullOrEmpty(pRevCentre))
                                        {
                                            foreach (var revCentre in revCentres)
                                            {
                                                // A real centre with no transactions on this account
                                                // is skipped, so no zero-value lines are produced
                                                // for it.
                                                if (revCentre.ID > 0 && !pRevCentre.Any(n => n.PosRevenueID == revCentre.ID))
                                                    continue; //Revenue Centre not used

                                                AccountingLineItem pAll = new AccountingLineItem();

                                                //Parking Invoice
                                                pAll.Amount = 0.00M;
                                                // The tax fields come from the tax entry, and the GL
                                                // fields come from the first mapping for the
                                                // account.
                                                pAll.TaxAmount = 0.00M;
                                                pAll.TaxID = taxes[c].TaxID;
                                                pAll.TaxTypeID = taxes[c].TaxTypeID;
                                                pAll.GLCode = tmp.FirstOrDefault().GLAccount;
                                                pAll.GLDescription = tmp.FirstOrDefault().GLAccountDescription;
                                                pAll.Pastel_InternalID = tmp.FirstOrDefault().Pastel_InternalID;
                                                pAll.TaxPerc = trans[i].TaxPercentage;
                                                pAll.ExpenseTypeID = tmp.FirstOrDefault().ExpenseTypeID;
                                                pAll.PosRevenueID = revCentre.ID;

                                                // Sums inclusive amount and tax over the account's
                                                // transactions, keeping only the current centre
                                                // unless it is the placeholder. Example:
                                                // transactions of 115 (tax 15) and 230 (tax 30) in
                                                // centre 2 give Amount 345, TaxAmount 45.
                                                for (int o = 0; o < pRevCentre.Count; o++)
                                                {
                                                    if (revCentre.ID > 0)
                                                    {
                                                        if (pRevCentre[o].PosRevenueID != revCentre.ID)
                                                            continue;
                                                    }

                                                    pAll.TaxAmount += pRevCentre[o].TaxAmount;
                                                    pAll.Amount += pRevCentre[o].Amount;
                                                }

                                                // Amount is tax-inclusive, so the exclusive value is
                                                // found by subtraction; in the example above 345 -
                                                // 45 = 300.
                                                pAll.AmountExl = pAll.Amount - pAll.TaxAmount;

                                                creditNotes.Add(pAll);
                                            }
                                        }
                                    }
                                }

                                //Add Tax Combination into list
                                revCentresKey.Add(new KeyValuePair<int, double>(Convert.ToInt32(taxes[c].TaxID), Convert.ToDouble(taxes[c].TaxPerc)));
                            }
                        }
                    }
                    else
                    {
                        // No transactions were found for the credit items, so the result is
                        // success with an empty list and nothing is posted.
                        return (true, pObjList, exMessage);
                    }

                    //Create the JSON
                    JArray lineItems = new JArray();

                    JObject jLine = new JObject();

                    // One header covers the whole export. It is due on its own date, referenced by
                    // the trimmed export ID, raised against the venue's debtor control account and
                    // customer, and priced inclusive of tax.
                    jLine["Date"] = pData.ExportDate;
                    jLine["DueDate"] = jLine["Date"];
                    jLine["Reference"] = trimName(pData.ExportID.ToString());
                    jLine["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;
                    jLine["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                    jLine["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                    jLine["ID"] = 0;
                    jLine["Inclusive"] = true;
                    jLine["Lines"] = new JArray();

                    // This name lookup is used further down for lines whose mapping carries no
                    // revenue centre.
                    List<SdlLookupElement> revCentresSub = GarletorCache.LuLookupPOSRevenueIDs.List;

                    for (int i = 0; i < creditNotes.Count; i++)
                    {
                        jObj = new JObject();

                        // Each aggregated entry becomes one line of quantity 1, so its unit prices
                        // equal its totals.
                        jObj["LineType"] = 1;
                        jObj["Description"] = creditNotes[i].GLDescription;

                        // An empty GL description is replaced with "Undefined" so that no line
                        // goes out without a description.
                        if (String.IsNullOrEmpty(jObj["Description"].ToString()))
                        {
                            jObj["Description"] = "Undefined";
                        }

                        jObj["Quantity"] = 1;

                        long cID = creditNotes[i].TaxTypeID;

                        jObj["SelectionId"] = creditNotes[0].Pastel_InternalID;
                        jObj["SelectionGuid"] = creditNotes[0].InternalGuid;

                        jObj["UnitPriceInclusive"] = creditNotes[i].Amount;
                        jObj["Total"] = jObj["UnitPriceInclusive"];

                        jObj["UnitPriceExclusive"] = creditNotes[i].AmountExl;
                        jObj["Exclusive"] = jObj["UnitPriceExclusive"];

                        jObj["Tax"] = creditNotes[i].TaxAmount;

                        // TaxPerc is held as a fraction and scaled to a percentage here: 0.15
                        // gives 15, and TaxPercentage divides it back to 0.15.
                        jObj["TaxPercentageNonDivided"] = (Convert.ToDouble(creditNotes[i].TaxPerc) * 100.00);

                        jObj["TaxPercentage"] = Convert.ToDouble(jObj["TaxPercentageNonDivided"]) / 100.00;

                        // The tax type is resolved from the entry's stored type together with the
                        // rate in percent form, for example 15 rather than 0.15.
                        jObj["TaxTypeId"] = getTaxTypeID(cID, Convert.ToDouble(jObj["TaxPercentageNonDivided"]));

                        jObj["TaxTypeCode"] = creditNotes[i].TaxTypeCode;

                        jObj["Code"] = creditNotes[i].GLCode;

                        jObj["ExpenseTypeID"] = creditNotes[i].ExpenseTypeID;

                        // The first mapping on the line's GL code decides whether the line is
                        // accommodation, checked by product, then category, then sub-category. If
                        // none of those IDs is positive, isAccom stays false.
                        PastelMapping pTest = pMappings.FirstOrDefault(n => n.GLAccount == creditNotes[i].GLCode);

                        //Convoluted way to work of product is accomm
                        bool isAccom = false;

                        if (pTest.ProductID > 0)
                        {
                            isAccom = !SdhProduct.IsNonAccommodation(pTest.ProductID);
                        }
                        else if (pTest.CategoryID > 0)
                        {
                            isAccom = !SdhProductType.IsTypeNonAccommodation(pTest.CategoryID);
                        }
                        else if (pTest.SubCategoryID > 0)
                        {
                            isAccom = !SubCategory.IsSubCategoryNonAccommodation(pTest.SubCategoryID);
                        }

                        jObj["pIsAccom"] = isAccom;

                        jObj["IsCharge"] = true;

                        jObj["TaxID"] = creditNotes[i].TaxID;

                        bool taxForA0 = false;

                        // How a zero-tax line is recognised depends on the accounting system. Xero
                        // uses the tax code "NONE", Pastel and QuickBooks Online use a zero tax
                        // amount, and any other system uses the venue's zero-tax item ID.
                        if(GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystemEnum.Xero)
                        {
                            taxForA0 = creditNotes[i].TaxTypeCode == "NONE";
                        }
                        else if(GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystemEnum.Pastel || GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystemEnum.Quickbooks_Online)
                        {
                            taxForA0 = creditNotes[i].TaxAmount == 0.00M;
                        }
                        else
                        { //Default to this till it broken on country codes
                            taxForA0 = (int)(jObj["TaxTypeId"]) == GarletorCache.ActiveVenue.PastelZeroTaxItemID;
                        }

                        if (taxForA0)
                        {
                            // For a zero-tax line the exclusive price is set to the inclusive one
                            // and every tax field is cleared. Example: an inclusive price of 100
                            // gives an exclusive price of 100, tax 0 and code "NONE".
                            jObj["UnitPriceExclusive"] = jObj["UnitPriceInclusive"];
                            jObj["Exclusive"] = jObj["UnitPriceExclusive"];
                            jObj["Tax"] = 0.00M;
                            jObj["TaxPercentageNonDivided"] = 0.00;
                            jObj["TaxPercentage"] = 0.00;
                            jObj["TaxTypeCode"] = "NONE";
                        }

                        // An empty GL code is replaced with "Undefined", in the same way as the
                        // description.
                        if (String.IsNullOrEmpty(jObj["Code"].ToString()))
                        {
                            jObj["Code"] = "Undefined";
                        }

                        // Revenue-centre and analysis fields are added only for lines tied to a
                        // real centre; placeholder lines go out without them.
                        if (creditNotes[i].PosRevenueID > 0)
                        {
                            // When the mapping for this centre and GL account has a positive
                            // PosRevenueID, the line takes its analysis category from the
                            // mapping's internal ID and its tracking option from the mapping's
                            // guid. An empty guid becomes Guid.Empty.
                            PastelMapping pCheck = pMappings.Find(n => n.PosRevenueID == creditNotes[i].PosRevenueID && n.GLAccount == creditNotes[i].GLCode);

                            if (pCheck.PosRevenueID > 0)
                            {
                                jObj["AnalysisCategoryId1"] = (pCheck.Pastel_InternalID <= 0) ? 0 : pCheck.Pastel_InternalID;
                                jObj["PosRevenueID"] = (pCheck.PosRevenueID <= 0) ? -1 : pCheck.PosRevenueID;
                                jObj["RevCentre"] = (pCheck.PosRevenueID <= 0) ? string.Empty : pCheck.GLAccount;
                                jObj["TrackingOptionID"] = (GarletorCache.GuidIsNullOrEmpty(pCheck.InternalGuid)) ? Guid.Empty : pCheck.InternalGuid;
                            }
                            else
                            {
                                // Otherwise the centre name comes from the lookup list, with no
                                // analysis category or tracking option.
                                SdlLookupElement tmp = revCentresSub.Find(n => n.ID == creditNotes[i].PosRevenueID);

                                jObj["AnalysisCategoryId1"] = 0;
                                jObj["TrackingOptionID"] = Guid.Empty;
                                jObj["PosRevenueID"] = creditNotes[i].PosRevenueID;
                                jObj["RevCentre"] = tmp.name;
                            }

                            // The analysis type and its description always come from the venue
                            // settings, whichever branch above was taken.
                            jObj["AccountingAnalysisTypeID"] = GarletorCache.ActiveVenue.AccountingAnalysisTypeID;
                            jObj["AccAnalysisTypeDescription"] = GarletorCache.ActiveVenue.AccAnalysisTypeDescription;
                        }

                        lineItems.Add(jObj);
                    }

                    //Add the Line Items into the Transaction
                    jLine["Lines"] = lineItems;

                    pObjList.Add(jLine);

                    // Posting happens only when pDoPost is true and the venue does not use Xero.
                    // In every other case the built documents are only returned.
                    if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystemEnum.Xero)
                    {
                        foreach (var item in pObjList)
                        {
                            // A document without lines is not sent. Every document that is sent
                            // first goes through fixSageQTYBug, and is then saved through
                            // getWebResponse with the export ID.
                            if(((JArray)item["Lines"]).Count > 0)
                            {
                                string aLog = "";

                                (bool pFeedBack, string pLog) = await getWebResponse("CustomerReturn/Save", fixSageQTYBug(item), aLog, pData.ExportID);
                              
                                // Posting stops at the first failed save, and the log returned by
                                // getWebResponse becomes the error message.
                                if (!pFeedBack)
                                {
                                    return (false, pObjList, pLog);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exx)
            {
                // Any exception is logged against the venue and returned as a failure, together
                // with whatever documents were built before it.
                exMessage = exx.Message;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exx);
                return (false, pObjList, exMessage);
            }

            // Reached when every save succeeded or posting was skipped, and also when there were
            // no credit-note items at all.
            return (true, pObjList, exMessage);
        }
    }
}
