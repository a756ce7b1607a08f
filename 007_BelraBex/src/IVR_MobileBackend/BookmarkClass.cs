/*
 * Builds, as one HTML string, the item table that PDF documents such as invoices and quotes show
 * for a reservation. It first settles the display currency and, when foreign currency is on, loads
 * the reservation's exchange details into mResCurrencyInfo. It then writes a header whose columns
 * depend on the reservation's exclude-price flags and on mShowLocalRates and mShowForeignRates.
 * Three passes over the same transaction list follow: product rows, expense rows, then payment
 * rows, each adding to its own running totals. Those totals then feed the sub-total, balance,
 * sales, expenses, levy, tax, total and payment rows at the foot of the table. The mPDFLayout
 * field is set to 3 while the table is built and reset to 0 at the end.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// Returns the finished table markup for the given transactions, document type and
        /// reservation; pIsConf changes how package lines are described and whether levies count
        /// toward the totals. The reservation is read without a null check from the header onward,
        /// so a reservation must be passed even though the exchange lookup below tolerates null.
        /// The list may be null: the row loops are then skipped and only the header and summary
        /// rows are written.
        /// </summary>
        public async Task<string> get_ItemsTable(List<sTransDispInfo> pTrans, HTMLDocType pHTMLDocType, SdhReservationModel pRes, bool pIsConf)
        {
            // mPDFLayout stays at 3 for the whole build and is set back to 0 just before
            // returning. Nothing resets it if one of the awaited calls throws part-way.
            mPDFLayout = 3; //SUMMARY
            // A currency restriction only takes effect when the venue enforces it and at least one
            // transaction exists. The display currency is then keyed to the first transaction that
            // has a positive payment type, together with that transaction's account.
            if (mActiveVenue.EnforceCurrencyRestriction && pTrans != null && pTrans.Count > 0)
            {
                var firstTransaction = pTrans.FirstOrDefault(t => t.mPaymentTypeID > 0);
                // This branch runs when a payment transaction was found. Otherwise -1 is passed as
                // the payment type, with the account of the first transaction in the list.
                if (firstTransaction.mPaymentTypeID > 0)
                {
                    await setCurrencyDisplay(firstTransaction.mPaymentTypeID, pHTMLDocType, pRes, firstTransaction.mAccountID);
                }
                else
                {
                    await setCurrencyDisplay(-1, pHTMLDocType, pRes, pTrans[0].mAccountID);
                }
            }
            else
            {
                // Without a restriction, or with no transactions, both the payment type and the
                // account are passed as -1.
                await setCurrencyDisplay(-1, pHTMLDocType, pRes, -1);
            }
            string strBkColor = "#ffffff";
            
            // For the two invoice types, payment transactions are left out of the product rows,
            // the payment loop is skipped and no Payments row is written.
            var isInvType = pHTMLDocType == HTMLDocType.PDFInvoice || pHTMLDocType == HTMLDocType.PDFGroupInvoice;
            // Invoice and quote documents, custom ones included, take their rate from the quote
            // exchange lookup. Every other document type uses the general exchange lookup. A
            // missing reservation is passed as id -1.
            if (mActiveVenue.ActivateForeignCurrency)
            {
                switch (pHTMLDocType)
                {
                    case HTMLDocType.PDFGroupInvoice:
                    case HTMLDocType.PDFInvoice:
                    case HTMLDocType.PDFCustomInvoice:
                    case HTMLDocType.PDFQuote:
                    case HTMLDocType.PDFCustomQuote:
                        mResCurrencyInfo = await ApplyExchangeRate.GetQuoteExchangeCurrencyInfo(pRes != null ? pRes.ReservationID : -1);
                        break;
                    default:
                        mResCurrencyInfo = await ApplyExchangeRate.GetExchangeCurrencyInfo(pRes != null ? pRes.ReservationID : -1);
                        break;
                        
                }
            }

            string strBark = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/ width:100%\">";
            strBark += "<tbody>";
            strBark += "<tr>";
            strBark += "<th style=\"background-color:" + strBkColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:12%\">Date</th>";
            // The Unit column appears when either exclude-price flag is set. It adds one column to
            // the layout, so every later row and summary line inserts an extra cell under the same
            // condition to keep its figures aligned.
            if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
            {
                strBark += "<th style=\"background-color:" + strBkColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:30%\">Description</th>";
                strBark += "<th style=\"background-color:" + strBkColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:10%\">Unit</th>";
            }
            else
            {
                strBark += "<th style=\"background-color:" + strBkColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:30%\">Description</th>";
            }
            strBark += "<th style=\"background-color:" + strBkColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:5%\">&nbsp</th>";
            strBark += "<th style=\"background-color:" + strBkColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:18%\">Price</th>";
            // A local Line Total column is added when local rates are shown.
            if (mShowLocalRates)
            {
                strBark += "<th style=\"background-color:" + strBkColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:18%\">Line Total</th>";
            }
            // The foreign column reads the venue through GarletorCache.ActiveVenue, while the rest
            // of the method uses mActiveVenue.
            if (mShowForeignRates && GarletorCache.ActiveVenue.ActivateForeignCurrency)
            {
                // When only foreign rates are shown, the single amount column is labelled Line
                // Total. When both are shown, the second column is labelled with the currency code
                // looked up from mResCurrencyInfo, so the exchange info loaded above must already
                // be set.
                if (!mShowLocalRates)
                {
                    strBark += "<th style=\"background-color:" + strBkColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:18%\">Line Total</th>";
                }
                else
                {
                    // mResCurrencyInfo is assigned only when ActivateForeignCurrency is on. The
                    // enclosing condition requires that same flag, so this line never runs when
                    // the info was not loaded.
                    strBark += "<th style=\"background-color:" + strBkColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:18%\">" + GarletorCache.CurrencyCodes.GetCode(mResCurrencyInfo.CurrencyNumber) + "</th>";
                }
            }

            // The y-prefixed totals come from product rows. yWorkTot adds up unit prices,
            // yWorkTotTot adds up gross line totals, yWorkAmt holds net sales, yWorkTax holds
            // sales and levy tax, and yWorkAmt_Levies holds levies net of their tax. yDetTot and
            // yDetAmt total the expense and payment rows below.
            decimal yWorkTotTot = 0;
            decimal yWorkTax = 0;
            decimal yWorkTot = 0;
            decimal yWorkAmt = 0;
            decimal yWorkAmt_Levies = 0;
            decimal yDetTot = 0;
            decimal yDetAmt = 0;

            // Expense totals (n prefix) and payment totals (p prefix) are kept apart. The Payments
            // line uses only the payment gross, while the account sub-total merges the two.
            decimal nAcctTax = 0;
            decimal nAcctTot = 0;
            decimal nAcctAmt = 0;

            decimal pAcctTax = 0;
            decimal pAcctTot = 0;
            decimal pAcctAmt = 0;

            // These three are the expense and payment totals combined once both account loops have
            // finished.
            decimal acctAmtTotal = 0;
            decimal acctTaxTotal = 0;
            decimal acctTotTotal = 0;

            // GrandTax and GrandTot are filled only inside the summary section, after the levy
            // rows have been counted.
            decimal GrandTax = 0;
            decimal GrandTot = 0;
            // cLevAmt and cLevAmt_Levies collect the gross levy amounts and levy tax from the levy
            // rows. They count only for a non-confirmation document without accommodation.
            decimal cLevAmt = 0;
            decimal cLevAmt_Levies = 0;
            bool HasRateWork = false;
            bool HasAcctWork = false;
            // When the venue does not summarise packages, a non-confirmation document gives each
            // package line its own detailed description (see the branch condition inside the
            // loops).
            bool isConfInvSetup = !mActiveVenue.InvoiceSummarisePackages;
            // This holds levies net of tax plus sales tax. It is shown only in the Sub-Total row
            // written when a price column is excluded.
            decimal phTotalExclForeignCurrency = 0;
            // Starts as an empty list so the levy-row check in the summary can read Count even
            // when there are no transactions.
            var listOfLevies = new List<Levy>();
            var hasAccommodation = false;

            if (pTrans != null)
            {
                // When any transaction is an accommodation product, the summary levy rows are
                // still listed but are left out of the totals.
                hasAccommodation = pTrans.Any(T => SdhProduct.IsAccommodation(T.mProductID));
            }

            if (pTrans != null)
            {
                decimal actLevies = 0;
                // Caches the month rates of the last package loaded. A reload happens only when
                // the cached first rate value belongs to a different package id, so consecutive
                // rows of one package share a single load.
                var curPackage = new SdhMonthRatesModel();
                foreach (var T in pTrans)
                {
                    // Product rows need a positive product id. On invoice types a row with a
                    // positive payment type is also skipped, so payments never appear as products
                    // there.
                    if (T.mProductID > 0 && (!isInvType || T.mPaymentTypeID <= 0))
                    {
                        string strTTDesc = "";
                        // The detailed path runs for rows with a negative package id. It also runs
                        // on a non-confirmation document when packages are not summarised and the
                        // standard summary is off. Any other row takes the summarised path at the
                        // else branch.
                        if (T.mPackageID < 0 || (!pIsConf && isConfInvSetup && !mActiveVenue.InvoiceStandardSummary))
                        {
                            // A positive package id can reach this point only through the second
                            // half of the condition above, because a negative id fails this test.
                            if (T.mPackageID > 0)
                            {
                                // The null check on mRateVals covers the freshly created model,
                                // whose first access would otherwise fail on the index.
                                if (curPackage.mRateVals == null || curPackage.mRateVals[0].mRateNameID != T.mPackageID)
                                    curPackage = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);

                                var packageDescription = "";
                                // Package ids of 0 or 1 get no package description. A larger id
                                // gets one only when the document type allows package details.
                                if (T.mPackageID > 1 && mayShowPackageDetails(pHTMLDocType))
                                {
                                    var transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);
                                    var productDescriptions = curPackage.PackageInvoiceDescriptions;
                                    // For non-accommodation types, the package's invoice text is
                                    // matched by product id, falling back to the product name. For
                                    // accommodation, it is matched by product type id, falling
                                    // back to the product type name. Either way a description is
                                    // always produced here, so the bold two-line form follows.
                                    if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                    {
                                        var productDescription = productDescriptions.FirstOrDefault(p => p.ProductID == T.mProductID);
                                        if (productDescription != null)
                                            packageDescription = productDescription.InvoiceDescription;
                                        else
                                            packageDescription = SdhProduct.GetProductName(T.mProductID);
                                    }
                                    else
                                    {
                                        var productTypeDescription = productDescriptions.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
                                        if (productTypeDescription != null)
                                            packageDescription = productTypeDescription.InvoiceDescription;
                                        else
                                            packageDescription = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                    }

                                }



                                // With a package description, the row shows the transaction
                                // description in bold, a line break, and then the package text.
                                // Without one, it shows the plain description.
                                if (!string.IsNullOrEmpty(packageDescription))
                                {
                                    var detDesc = "";

                                    if (mShowLocalRates)
                                        detDesc += T.mDescription;
                                    else
                                    {
                                        // When local rates are hidden, any text from the first " @
                                        // " plus the venue currency symbol onward is cut off, so
                                        // no local price shows in a foreign-only document. For
                                        // example, with symbol "$", "Room 2 nights @ $100.00"
                                        // becomes "Room 2 nights". A description without that
                                        // marker is kept whole.
                                        if (T.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                        {
                                            detDesc += T.mDescription.Substring(0, T.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));
                                        }
                                        else
                                        {
                                            detDesc += T.mDescription;
                                        }
                                    }
                                    strTTDesc += "<b>" + detDesc + "</b><br>";
                                    strTTDesc += packageDescription;
                                }
                                else
                                {
                                    if (mShowLocalRates)
                                        strTTDesc += T.mDescription;
                                    else
                                    {
                                        if (T.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                        {
                                            strTTDesc += T.mDescription.Substring(0, T.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));
                                        }
                                        else
                                        {
                                            strTTDesc += T.mDescription;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Rows with a negative package id land here and keep their own
                                // description, with the same local-price trimming rule.
                                if (mShowLocalRates)
                                    strTTDesc += T.mDescription;
                                else
                                {
                                    if (T.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                    {
                                        strTTDesc += T.mDescription.Substring(0, T.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));
                                    }
                                    else
                                    {
                                        strTTDesc += T.mDescription;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // On the summarised path, the package text comes from the cached rate
                            // names: the first one whose id matches the row's rate name id, that
                            // is a package and that has non-empty details. When nothing matches,
                            // the row shows only its description.
                            string packageDetails = "";

                            if (mayShowPackageDetails(pHTMLDocType) && GarletorCache.RateNames != null)
                            {
                                foreach (var rateName in GarletorCache.RateNames)
                                {
                                    if (rateName.RateNameID == T.mRateNameID && rateName.IsPackage && !String.IsNullOrEmpty(rateName.PackageDetails))
                                    {
                                        // Newlines in the package details become HTML line breaks
                                        // in this product loop. The expense and payment loops
                                        // insert the details unchanged.
                                        packageDetails = rateName.PackageDetails.Replace("\n", "<br>");
                                        break;
                                    }
                                }
                            }

                            if (packageDetails.Length > 0)
                            {
                                var detDesc = "";

                                if (mShowLocalRates)
                                    detDesc += T.mDescription;
                                else
                                {
                                    if (T.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                    {
                                        detDesc += T.mDescription.Substring(0, T.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));
                                    }
                                    else
                                    {
                                        detDesc += T.mDescription;
                                    }
                                }

                                strTTDesc += "<b>" + detDesc + "</b><br>";
                                strTTDesc += packageDetails;
                            }
                            else
                            {
                                if (mShowLocalRates)
                                    strTTDesc += T.mDescription;
                                else
                                {
                                    if (T.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                    {
                                        strTTDesc += T.mDescription.Substring(0, T.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));
                                    }
                                    else
                                    {
                                        strTTDesc += T.mDescription;
                                    }
                                }
                            }

                        }

                        strBark += "<tr>";
                        // Each product row holds the effective date and the description, then a
                        // quantity cell when the Unit column exists. A blank cell follows, then
                        // the unit price, the local line total when shown and the foreign line
                        // total when shown, matching the header order.
                        strBark += getTableData(T.mDateEffectiveShort, true, "left", 1);
                        strBark += getTableData(strTTDesc, true, "left", 1);
                        if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                        {
                            strBark += getTableData(T.mQuantity.ToString(), true, "right", 1);
                        }

                        strBark += getTableData("&nbsp;", false, "left", 1);
                        if (mShowLocalRates)
                        {
                            // The unit price is amount plus levies divided by quantity, with a
                            // quantity of 0 or less treated as 1 so the division cannot fail. For
                            // example, amount 300, levies 30 and quantity 3 give 110, while the
                            // line total shows 330. When local rates are hidden, the unit price is
                            // shown converted instead.
                            strBark += getTableData(getAmountString(((T.mAmount + T.mLevies) / (T.mQuantity > 0 ? T.mQuantity : 1))), true, "right", 1);
                        }
                        else
                        {
                            strBark += getTableData(getExchangeValue(((T.mAmount + T.mLevies) / (T.mQuantity > 0 ? T.mQuantity : 1))), true, "right", 1);
                        }
                        if (mShowLocalRates)
                        {
                            strBark += getTableData(getAmountString(T.mAmount + T.mLevies), true, "right", 1);
                        }
                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            strBark += getTableData(getExchangeValue(T.mAmount + T.mLevies), true, "right", 1);
                        }

                        strBark += "</tr>";

                        // yWorkTot adds up per-unit prices, so the product Sub-Total under Price
                        // is a sum of unit prices, not of line totals. Net sales subtract tax from
                        // the amount, and levy tax is added to the sales tax total.
                        yWorkTot += (T.mAmount + T.mLevies) / (T.mQuantity > 0 ? T.mQuantity : 1);
                        yWorkAmt += T.mAmount - T.mTax;
                        yWorkTotTot += T.mAmount + T.mLevies;
                        yWorkTax += T.mTax;
                        yWorkTax += T.mLevyTaxes;
                        yWorkAmt_Levies += T.mLevies - T.mLevyTaxes;
                        HasRateWork = true;
                    }
                }

                // The levy summary is fetched even when there are no product rows. Its net amount
                // (amount less levy tax) counts toward the excluded-price sub-total only for a
                // non-confirmation document without accommodation.
                listOfLevies = getLeviesForSummarySection(pTrans, pIsConf, isInvType);

                if (listOfLevies != null && listOfLevies.Count > 0 && !pIsConf && !hasAccommodation)
                {
                    actLevies = listOfLevies.Sum(T => T.Amount - T.LevyTax);
                }

                // For example, sales tax of 15 and net levies of 20 give 35 here.
                phTotalExclForeignCurrency = actLevies + yWorkTax;

                // The product Sub-Total row is written only when product rows exist, sub-totals
                // are enabled and neither price column is excluded. With no Unit column, the label
                // lands in the blank column, the unit-price sum under Price and the gross total
                // under Line Total.
                if (HasRateWork && mActiveVenue.ShowSubTotals && !pRes.ExcludeForeignPricePDF && !pRes.ExcludeLocalPricePDF)
                {
                    strBark += "<tr>";
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    strBark += "<th style=\"text-align:right; background-color:" + strBkColor + "\">Sub-Total</th>";
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(yWorkTot) + "</th>";
                    if (mShowLocalRates)
                    {
                        strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(yWorkTotTot) + "</th>";
                    }

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(yWorkTotTot) + "</th>";
                    }

                    strBark += "</tr>";
                }
                else
                {
                    // An empty row is emitted instead, so the table keeps the same row count
                    // whether or not the sub-total is shown.
                    strBark += "<tr></tr>";
                }



                // A spacer row separates the product block from the expense rows whenever any
                // product row was written.
                if (HasRateWork == true)
                {
                    strBark += "<tr>";
                    strBark += getTableData("&nbsp;", false, "left", 5);
                    strBark += "</tr>";
                }
            }
            if (pTrans != null)
            {
                // A new package cache serves the expense loop and carries on into the payment
                // loop, so a package loaded for an expense is reused by a payment for the same
                // package.
                var curPackage = new SdhMonthRatesModel();
                foreach (var T in pTrans)
                {
                    // Expense rows are those with a positive expense type id. They follow the same
                    // description rules as product rows, with the exceptions noted below.
                    if (T.mExpenseTypeID > 0)
                    {
                        string strTTDesc = "";
                        // Same choice between detailed and summarised descriptions as in the
                        // product loop.
                        if (T.mPackageID < 0 || (!pIsConf && isConfInvSetup && !mActiveVenue.InvoiceStandardSummary))
                        {
                            if (T.mPackageID > 0)
                            {
                                if (curPackage.mRateVals == null || curPackage.mRateVals[0].mRateNameID != T.mPackageID)
                                    curPackage = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);

                                var packageDescription = "";

                                // Unlike product rows, levy transactions (positive levy id) never
                                // get package text. There is no package id greater than 1 test
                                // here, and descriptions are never trimmed of local prices.
                                if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    var transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);
                                    var productDescriptions = curPackage.PackageInvoiceDescriptions;
                                    if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                    {
                                        var productDescription = productDescriptions.FirstOrDefault(p => p.ProductID == T.mProductID);
                                        if (productDescription != null)
                                            packageDescription = productDescription.InvoiceDescription;
                                        else
                                            packageDescription = SdhProduct.GetProductName(T.mProductID);
                                    }
                                    else
                                    {
                                        var productTypeDescription = productDescriptions.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
                                        if (productTypeDescription != null)
                                            packageDescription = productTypeDescription.InvoiceDescription;
                                        else
                                            packageDescription = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                    }
                                }

                                if (!string.IsNullOrEmpty(packageDescription))
                                {
                                    strTTDesc += "<b>" + T.mDescription + "</b><br>";
                                    strTTDesc += packageDescription;
                                }
                                else
                                {
                                    strTTDesc += T.mDescription;
                                }
                            }
                            else
                            {
                                strTTDesc += T.mDescription;
                            }
                        }
                        else
                        {
                            string packageDetails = "";

                            // Levy expense rows are also skipped in the rate name search, so they
                            // always show only their own description.
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && GarletorCache.RateNames != null)
                            {
                                foreach (var rateName in GarletorCache.RateNames)
                                {
                                    if (rateName.RateNameID == T.mRateNameID && rateName.IsPackage && !String.IsNullOrEmpty(rateName.PackageDetails))
                                    {
                                        packageDetails = rateName.PackageDetails;
                                        break;
                                    }
                                }
                            }

                            if (packageDetails.Length > 0)
                            {
                                strTTDesc += "<b>" + T.mDescription + "</b><br>";
                                strTTDesc += packageDetails;
                            }
                            else
                            {
                                strTTDesc += T.mDescription;
                            }
                        }

                        strBark += "<tr>";
                        strBark += getTableData(T.mDateEffectiveShort, true, "left", 1);
                        strBark += getTableData(strTTDesc, true, "left", 1);

                        // A blank cell takes the Unit column's place, because quantities are shown
                        // only for product rows.
                        if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                        {
                            strBark += getTableData("&nbsp;", false, "left", 1);
                        }

                        strBark += getTableData("&nbsp;", false, "left", 1);
                        if (mShowLocalRates)
                        {
                            // Same unit price rule as product rows: amount plus levies over
                            // quantity, with a quantity of zero or less counted as one.
                            strBark += getTableData(getAmountString((T.mAmount + T.mLevies) / (T.mQuantity > 0 ? T.mQuantity : 1)), true, "right", 1);
                        }
                        else
                        {
                            strBark += getTableData(getExchangeValue((T.mAmount + T.mLevies) / (T.mQuantity > 0 ? T.mQuantity : 1)), true, "right", 1);
                        }

                        if (mShowLocalRates)
                        {
                            strBark += getTableData(getAmountString(T.mAmount + T.mLevies), true, "right", 1);
                        }

                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            strBark += getTableData(getExchangeValue(T.mAmount + T.mLevies), true, "right", 1);
                        }
                        strBark += "</tr>";

                        // Expense totals: the net amount and tax, the gross amount without levies,
                        // and the unit price added to yDetTot. yDetAmt feeds both the Expenses
                        // Excl line and the grand total.
                        nAcctAmt += T.mAmount - T.mTax;
                        nAcctTax += T.mTax;
                        nAcctTot += T.mAmount;
                        yDetAmt += T.mAmount - T.mTax;
                        yDetTot += (T.mAmount + T.mLevies)/ (T.mQuantity > 0 ? T.mQuantity : 1);
                        HasAcctWork = true;
                    }
                }

                // Payment rows are skipped entirely on the two invoice types. On other documents
                // every row with a positive payment type is listed here, after all expenses.
                foreach (var T in pTrans)
                {
                    if (!isInvType && T.mPaymentTypeID > 0)
                    {
                        string strTTDesc = "";
                        // Descriptions follow the same rules as the expense loop, including
                        // skipping package text for levy transactions.
                        if (T.mPackageID < 0 || (!pIsConf && isConfInvSetup && !mActiveVenue.InvoiceStandardSummary))
                        {
                            if (T.mPackageID > 0)
                            {
                                if (curPackage.mRateVals == null || curPackage.mRateVals[0].mRateNameID != T.mPackageID)
                                    curPackage = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);

                                var packageDescription = "";

                                if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    var transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);
                                    var productDescriptions = curPackage.PackageInvoiceDescriptions;
                                    if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                    {
                                        var productDescription = productDescriptions.FirstOrDefault(p => p.ProductID == T.mProductID);
                                        if (productDescription != null)
                                            packageDescription = productDescription.InvoiceDescription;
                                        else
                                            packageDescription = SdhProduct.GetProductName(T.mProductID);
                                    }
                                    else
                                    {
                                        var productTypeDescription = productDescriptions.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
                                        if (productTypeDescription != null)
                                            packageDescription = productTypeDescription.InvoiceDescription;
                                        else
                                            packageDescription = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                    }
                                }

                                if (!string.IsNullOrEmpty(packageDescription))
                                {
                                    strTTDesc += "<b>" + T.mDescription + "</b><br>";
                                    strTTDesc += packageDescription;
                                }
                                else
                                {
                                    strTTDesc += T.mDescription;
                                }
                            }
                            else
                            {
                                strTTDesc += T.mDescription;
                            }
                        }
                        else
                        {
                            string packageDetails = "";

                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && GarletorCache.RateNames != null)
                            {
                                foreach (var rateName in GarletorCache.RateNames)
                                {
                                    if (rateName.RateNameID == T.mRateNameID && rateName.IsPackage && !String.IsNullOrEmpty(rateName.PackageDetails))
                                    {
                                        packageDetails = rateName.PackageDetails;
                                        break;
                                    }
                                }
                            }

                            if (packageDetails.Length > 0)
                            {
                                strTTDesc += "<b>" + T.mDescription + "</b><br>";
                                strTTDesc += packageDetails;
                            }
                            else
                            {
                                strTTDesc += T.mDescription;
                            }
                        }

                        strBark += "<tr>";
                        // Payments are dated by their bank date rather than their effective date.
                        if (T.mPaymentTypeID > 0)
                        {
                            strBark += getTableData(T.mBankDateShort, true, "left", 1);
                        }
                        else
                        {
                            strBark += getTableData(T.mDateEffectiveShort, true, "left", 1);
                        }
                        strBark += getTableData(strTTDesc, true, "left", 1);

                        if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                        {
                            strBark += getTableData("&nbsp;", false, "left", 1);
                        }

                        strBark += getTableData("&nbsp;", false, "left", 1);
                        if (mShowLocalRates)
                        {
                            strBark += getTableData(getAmountString((T.mAmount + T.mLevies) / (T.mQuantity > 0 ? T.mQuantity : 1)), true, "right", 1);
                        }
                        else
                        {
                            strBark += getTableData(getExchangeValue((T.mAmount + T.mLevies) / (T.mQuantity > 0 ? T.mQuantity : 1)), true, "right", 1);
                        }

                        // For payments, the local line total is the amount less tax. The foreign
                        // column converts amount plus levies.
                        if (mShowLocalRates)
                        {
                            strBark += getTableData(getAmountString(T.mAmount - T.mTax), true, "right", 1);
                        }

                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            strBark += getTableData(getExchangeValue(T.mAmount + T.mLevies), true, "right", 1);
                        }
                        strBark += "</tr>";

                        // Payment totals. pAcctTot, the gross amount, becomes the Payments line.
                        // Its unit price also goes into yDetTot, so the account sub-total under
                        // Price covers both expenses and payments.
                        pAcctAmt += T.mAmount - T.mTax;
                        pAcctTax += T.mTax;
                        pAcctTot += T.mAmount;
                        yDetTot += (T.mAmount + T.mLevies) / (T.mQuantity > 0 ? T.mQuantity : 1);
                        HasAcctWork = true;
                    }
                }

                // The expense and payment figures are combined here for the account sub-total and
                // for GrandTax, which takes acctTaxTotal.
                acctAmtTotal += nAcctAmt + pAcctAmt;
                acctTaxTotal += nAcctTax + pAcctTax;
                acctTotTotal += pAcctTot + nAcctTot;

                // The account Sub-Total row needs account rows, enabled sub-totals and both price
                // columns present. It shows the unit-price sum under Price, the net total under
                // Line Total and the converted gross total in the foreign column.
                if (HasAcctWork == true && mActiveVenue.ShowSubTotals == true && pRes.ExcludeLocalPricePDF == false && pRes.ExcludeForeignPricePDF == false)
                {
                    strBark += "<tr>";
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                    {
                        strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    }

                    strBark += "<th style=\"text-align:right; background-color:" + strBkColor + "\">Sub-Total</th>";
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(yDetTot) + "</th>";
                    if (mShowLocalRates)
                    {
                        strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(acctAmtTotal) + "</th>";
                    }

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(acctTotTotal) + "</th>";
                    }

                    strBark += "</tr>";
                }
                else
                {
                    // An empty row is written when the account sub-total is not shown.
                    strBark += "<tr></tr>";
                }

                // When a price column is excluded, a separate Sub-Total shows the net levies plus
                // sales tax figure. Its four leading cells push the label under Price in the wider
                // layout.
                if (mActiveVenue.ShowSubTotals == true)
                {
                    if (pRes.ExcludeLocalPricePDF == true || pRes.ExcludeForeignPricePDF == true)
                    {
                        strBark += "<tr>";
                        strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                        strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                        strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                        strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                        strBark += "<th style=\"text-align:right; background-color:" + strBkColor + "\">Sub-Total</th>";
                        if (mShowLocalRates)
                        {
                            strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(phTotalExclForeignCurrency) + "</th>";
                        }

                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(phTotalExclForeignCurrency) + "</th>";
                        }

                        strBark += "</tr>";
                    }
                }
            }

            // The first Balance row is written even with no transactions. Its figure comes from
            // getTransactionTotal, which receives the same invoice flag that controls whether
            // payments are listed.
            strBark += "<tr style=\"border-top: solid;\">";
            strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
            strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
            if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
            {
                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
            }

            strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
            strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">Balance</th>";
            if (mShowLocalRates)
            {
                // getTransactionTotal is called separately for each currency column and again in
                // the closing Balance row, so the list is totalled several times.
                strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid; border-bottom: solid;\">" + getAmountString(getTransactionTotal(pTrans, isInvType)) + "</th>";
            }
            if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
            {
                strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid; border-bottom: solid;\">" + getExchangeValue(getTransactionTotal(pTrans, isInvType)) + "</th>";
            }
            strBark += "</tr>";
            // The whole closing summary (sales, expenses, levies, tax, total, payments and
            // balance) appears only when the venue enables ShowSummary. Otherwise the table ends
            // after the first Balance row.
            if (mActiveVenue.ShowSummary == true)
            {
                strBark += "<tr>";
                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                {
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                }

                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                strBark += "<th style=\"text-align:right; background-color:" + strBkColor + "\">Sales Excl</th>";
                if (mShowLocalRates)
                {
                    // Sales Excl is the net of product rows only, with levies and their tax
                    // excluded.
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(yWorkAmt) + "</th>";
                }

                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(yWorkAmt) + "</th>";
                }

                strBark += "</tr>";


                strBark += "<tr>";
                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                {
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                }

                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                strBark += "<th style=\"text-align:right; background-color:" + strBkColor + "\">Expenses Excl</th>";
                if (mShowLocalRates)
                {
                    // Expenses Excl is the net of expense rows. Payment amounts are not part of
                    // it.
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(yDetAmt) + "</th>";
                }

                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(yDetAmt) + "\t</th>";
                }

                strBark += "</tr>";

                // One bold row per summary levy, with the levy name in the label position and its
                // gross amount in each shown currency column.
                if (pTrans != null && listOfLevies.Count > 0)
                {
                    
                    foreach (var es in listOfLevies)
                    {
                        strBark += "<tr style=\"font-weight: bold;\">";
                        strBark += getTableData("&nbsp;", false, "right", 1);
                        strBark += getTableData("&nbsp;", false, "right", 1);

                        if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                        {
                            strBark += getTableData("&nbsp;", false, "right", 1);
                        }

                        strBark += getTableData("&nbsp;", true, "right", 1);
                        strBark += getTableData(SdhLevies.GetLevyName(es.LevyID), false, "right", 1);
                        if (mShowLocalRates)
                        {
                            strBark += getTableData(getAmountString(es.Amount), true, "right", 1);
                        }
                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            strBark += getTableData(getExchangeValue(es.Amount), true, "right", 1);
                        }
                        // Levy amounts and their tax are collected only on a non-confirmation
                        // document without accommodation. Otherwise the rows are shown but
                        // contribute nothing to the totals.
                        if (!pIsConf && !hasAccommodation)
                        {
                            cLevAmt += es.Amount;
                            cLevAmt_Levies += es.LevyTax;
                        }
                        strBark += "</tr>";

                        HasRateWork = true;
                    }
                }

                decimal pLevAmt = 0;
                decimal pLevAmt_Levies = 0;
                // Asks whether the reservation's rate, or its custom rate, is a package. The
                // answer decides whether the collected levies join the grand total.
                var isPackage = await SdhRateName.IsPackage(pRes.RateNameID, pRes.CustomRateID);
                // Collected levies are skipped when the venue summarises packages, does not
                // exclude levies from packages, and the reservation is on a package. They are also
                // skipped when product rows already carried levies (net levies not zero), so
                // levies are not added a second time.
                if (!(GarletorCache.ActiveVenue.InvoiceSummarisePackages && !GarletorCache.ActiveVenue.InvoiceExclLevyFromPackage && isPackage))
                {
                    if (yWorkAmt_Levies == Decimal.Zero)
                    {
                        pLevAmt = cLevAmt;
                        pLevAmt_Levies = cLevAmt_Levies;
                    }
                }

                // GrandTax combines product and levy tax, expense and payment tax, and any levy
                // tax collected above. For example, product net 100 with tax 15 and an expense net
                // 50 with tax 7.5, with no levies, give GrandTax 22.5. GrandTot is then 100 + 0 +
                // 50 + 22.5 + 0 = 172.5.
                GrandTax += yWorkTax + acctTaxTotal + pLevAmt_Levies;
                GrandTot += yWorkAmt + yWorkAmt_Levies + yDetAmt + GrandTax + pLevAmt;

                // A tax row appears only for a positive tax total and uses the default tax name as
                // its label. Otherwise an empty row keeps the layout.
                if (GrandTax > Decimal.Zero)
                {
                    strBark += "<tr>";
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                    {
                        strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    }

                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    strBark += "<th style=\"text-align:right; background-color:" + strBkColor + "\">" + SdhTaxes.GetDefaultTaxName() + "</th>";
                    if (mShowLocalRates)
                    {
                        strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(GrandTax, true) + "</th>";
                    }

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(GrandTax, true) + "</th>";
                    }

                    strBark += "</tr>";
                }
                else
                {
                    strBark += "<tr>";
                    strBark += "</tr>";
                }

                strBark += "<tr>";
                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                {
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                }

                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                // In the layout with an excluded price column, this line reads "Total". Otherwise
                // it reads "Sub - Total", since payments and the balance follow.
                strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">" + (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF ? "Total" : "Sub - Total") + "</th>";
                if (mShowLocalRates)
                {
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">" + getAmountString(GrandTot, true) + "</th>";
                }

                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">" + getExchangeValue(GrandTot, true) + "</th>";
                }

                strBark += "</tr>";

                // Payments are listed only on non-invoice documents, matching the payment loop.
                // The figure is the gross payment total.
                if (isInvType == false)
                {
                    strBark += "<tr>";
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                    {
                        strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    }

                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">Payments</th>";
                    if (mShowLocalRates)
                    {
                        strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + getAmountString(pAcctTot) + "</th>";
                    }
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + getExchangeValue(pAcctTot) + "</th>";
                    }
                    strBark += "</tr>";
                }

                // The closing Balance repeats the transaction total shown above, this time after
                // the payment line.
                strBark += "<tr>";
                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                {
                    strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                }

                strBark += "<th colspan=\"1\" style=\"background-color:" + strBkColor + "\"></th>";
                strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">Balance</th>";
                if (mShowLocalRates)
                {
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + getAmountString(getTransactionTotal(pTrans, isInvType)) + "</th>";
                }

                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    strBark += "<th style=\"background-color:" + strBkColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + getExchangeValue(getTransactionTotal(pTrans, isInvType)) + "</th>";
                }

                strBark += "</tr>";
            }
            strBark += "</tbody>";
            strBark += "</table>";
            // The layout mode goes back to 0 before the markup is returned.
            mPDFLayout = 0;
            return strBark;
        }
    }
}
