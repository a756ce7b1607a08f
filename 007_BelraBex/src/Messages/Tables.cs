//using Infrastructure.Common.Abstract;
//using Infrastructure.Common.Classes;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// Builds a reservation's transaction table as one HTML string. It writes a header row,
        /// then product rows with a sub-total, then expense rows followed by payment rows with a
        /// shared sub-total, then a Balance row. When the venue enables it, a summary block of
        /// sales, expenses, levies, tax, sub-total, payments and a second balance follows. The
        /// column set depends on mShowLocalRates, on whether any transaction has levies, and on the
        /// foreign-currency settings, and each data and total row must emit matching cells so they
        /// line up under the header.
        /// </summary>
        public async Task<string> getReservationTransTableNEW(List<sTransDispInfo> pTrans, HTMLDocType pHTMLDocType, SdhReservationModel pRes, bool pIsConf)
        {
            // mPDFLayout is a class field set to 1 while the table is built and set back to 0 just
            // before the string is returned, so it stays 1 across every await below.
            mPDFLayout = 1;

            //Set Print Currency
            if (mActiveVenue.EnforceCurrencyRestriction && pTrans != null && pTrans.Count > 0)
            {
                sTransDispInfo firstTrans = pTrans.FirstOrDefault(t => t.mPaymentTypeID > 0);
                // The payment type is tested again on the item found, so a list with no payment
                // transaction takes the -1 branch, which still passes the account of the first
                // transaction in the list.
                if (firstTrans.mPaymentTypeID > 0)
                    await setCurrencyDisplay(firstTrans.mPaymentTypeID, pHTMLDocType, pRes, firstTrans.mAccountID);
                else
                    await setCurrencyDisplay(-1, pHTMLDocType, pRes, pTrans[0].mAccountID);
            }
            else
            {
                // With no currency restriction, or with no transactions, both the payment type and
                // the account are passed as -1.
                await setCurrencyDisplay(-1, pHTMLDocType, pRes, -1);
            }

            // tLightColor is the background of every header and total cell; tDarkColor is used
            // only for the text of the per-tax rows in the summary.
            string tLightColor = "#ffffff", tDarkColor = "#000000", result;
            bool tLevies = true;
            // Both portal document types are handled alike: payment rows are not listed, the
            // Payments summary line is left out, and the flag is also passed to
            // getLeviesForSummarySection and getTransactionTotal.
            bool isApartmentsPortal = pHTMLDocType == HTMLDocType.RWOapartmentsPortal || pHTMLDocType == HTMLDocType.CheckInPortal;

            tLevies = false;
            // tLevies becomes true at the first transaction with a non-zero mLevies. For example,
            // levies of 0, 0 and 12.50 give true on the third row. One such row adds a Levy column
            // to the whole table, so expense, payment, total and summary rows then add a blank
            // cell for it.
            foreach (sTransDispInfo T in pTrans)
            {
                tLevies = T.mLevies != 0;
                if (tLevies) break;
            }

            // With a fixed table layout at full width, the percentage widths on the header cells
            // set the width of every column below them.
            result = "" +
              "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/  width:100%\">";
            result += "<tbody>";
            result += "<tr>";
            // With local rates the header has Date, Description, Price, an optional Levy column,
            // the tax column and Total. Without local rates it has only Date, Description and a
            // blank 18% column, and each row then replaces its amount cells with one blank cell.
            if (mShowLocalRates)
            {
                result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:12%\">Date</th>";

                // Description gives up 10% for the Levy column and 10% for the foreign column: 52%
                // with neither, 42% with one of them, 32% with both.
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    if (tLevies)
                    {
                        result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:32%\">Description</th>";
                    }
                    else
                    {
                        result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:42%\">Description</th>";
                    }
                }
                else
                {
                    if (tLevies)
                    {
                        result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:42%\">Description</th>";
                    }
                    else
                    {
                        result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:52%\">Description</th>";
                    }
                }

                result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:12%\">Price (Excl.)</th>";
                if (tLevies)
                {
                    result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:10%\">Levy (Excl.)</th>";
                }
                // The tax heading is whatever SdhTaxes.GetDefaultTaxName returns; the same name
                // labels the single tax line in the summary.
                result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:12%\">" + SdhTaxes.GetDefaultTaxName() + "</th>";
                result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:12%\">Total Price</th>";
            }
            else
            {
                // Without local rates the widths are 12% for Date, 60% for Description and 18% for
                // a blank column that stands in for all the amount columns.
                result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:12%\">Date</th>";
                result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:60%\">Description</th>";
                result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:18%\">&nbsp</th>";
            }
            // The last header cell is written in both cases. It shows the reservation currency
            // code when foreign currency is active and requested, and otherwise it is an empty 0%
            // cell. Every data and total row likewise ends with either an exchanged value or an
            // empty cell.
            if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
            {
                result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:15%\">" + GarletorCache.CurrencyCodes.GetCode(mResCurrencyInfo.CurrencyNumber) + "</span></th>";
            }
            else
            {
                result += "<th style=\"background-color:" + tLightColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:0%\"></th>";
            }

            result += "</tr>";

            // tTotalGross, tTotalLevies, tTotalDollar and tTotal come from product rows.
            // tGTotalGross, tGTotal, tGTotalDollar and tExpensesExcl come from expense rows.
            // tTotalCommission, tTotalTaxDollar and tPaymentsTotal come from payment rows.
            // tTotalLevyDollar and tTotalLevyTaxes come from the summary levy rows. The remaining
            // totals are combined from these for the sub-totals and the summary.
            decimal tTotalGross = 0;
            decimal tTotalLevies = 0;
            decimal tTotal = 0;
            List<KeyValuePair<int, decimal>> tTaxSummary = new List<KeyValuePair<int, decimal>>();
            decimal tTotalDollar = 0;
            decimal tGTotalGross = 0;
            decimal tGTotal = 0;
            decimal tGTotalDollar = 0;
            decimal tTotalLevyDollar = 0;
            decimal tTotalLevyTaxes = 0;
            decimal tTotalCommission = 0;
            decimal tTotalTaxDollar = 0;
            decimal tGTotalGrossDollar = 0;
            decimal tGTotalTaxDollar = 0;
            decimal tChargesTotalDollar = 0;
            decimal tExpensesExcl = 0;
            decimal tTaxTotal = 0;
            decimal tSubTotals = 0;
            decimal tPaymentsTotal = 0;
            // mTransFound controls the product sub-total and spacer rows. mTransFoundCommission is
            // set by both expense and payment rows and controls their shared sub-total.
            bool mTransFound = false;
            bool mTransFoundCommission = false;
            // Package rows are described item by item when the confirmation summarise setting is
            // below zero or when package summarising is off. If ConfInvoiceSetup is null, the
            // lifted comparison null < 0 is false, so InvoiceSummarisePackages alone decides.
            bool LExclLevies = mActiveVenue.ConfInvoiceSetup?.ConfPackagesSummariseBy < 0 ||
                                                  !mActiveVenue.InvoiceSummarisePackages;

            // tTaxsOnLevies collects the net levy amount of the product rows. Only when it stays 0
            // can levy amounts from the summary levy list be counted in the summary sub-total
            // instead.
            decimal tTaxsOnLevies = 0;
            List<Levy> LeviesInfo = new List<Levy>();
            // True if any transaction's product is accommodation. In that case the summary levy
            // rows are still shown, but they are not added to tTotalLevyDollar or tTotalLevyTaxes.
            bool hasAccommodation = pTrans != null && pTrans.Any(T => SdhProduct.IsAccommodation(T.mProductID));
            // data holds one month-rates load so that consecutive rows of the same package do not
            // load it again. Each loop below compares the cached rate name with the row's
            // mPackageID before calling SdhMonthRates.Load.
            SdhMonthRatesModel data = new SdhMonthRatesModel();
            #region Detailed
            if (pTrans != null)
            {
                data = new SdhMonthRatesModel();
                tTaxsOnLevies = 0;

                foreach (sTransDispInfo T in pTrans)
                {
                    // Only rows with a positive product ID belong in this section. The later loops
                    // filter on mExpenseTypeID and mPaymentTypeID, so a row with both a product
                    // and an expense type would be listed in both sections.
                    if (T.mProductID <= 0) continue;

                    result += "<tr>";

                    // Date                    
                    result += getTableData(T.mDateEffectiveShort, true, "left");

                    //Description
                    string LDescr = "";
                    // Rows with a negative package ID, and any row on a non-confirmation document
                    // with LExclLevies on and InvoiceStandardSummary off, take this branch, which
                    // uses the month-rates package setup for positive package IDs. All other rows
                    // take their package details from the cached rate names.
                    if (T.mPackageID < 0
                        || (pIsConf == false && LExclLevies && !mActiveVenue.InvoiceStandardSummary)) // Water packages/extras for confDefault
                    {
                        // Month rates are loaded only for a positive package ID; a negative one
                        // just shows the row's own description.
                        if (T.mPackageID > 0)
                        {
                            // The cached data is kept when its first rate value carries this
                            // package's rate name. Month and year come from the row's effective
                            // date but are not part of that check, so a later row of the same
                            // package in another month reuses the data already loaded.
                            if (data.mRateVals == null || data.mRateVals[0].mRateNameID != T.mPackageID)
                                data = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year, null, null);

                            string packageSummaryOnVoucher = "";
                            // Here the package summary also needs a package ID above 1. The
                            // expense and payment sections do not check this, and instead skip
                            // rows that carry a levy.
                            if (T.mPackageID > 1 && mayShowPackageDetails(pHTMLDocType))
                            {
                                // Non-accommodation types look up the package's invoice
                                // description by product ID; other types look it up by product
                                // type ID. When no entry matches, the product name or the product
                                // type name is used.
                                int transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);
                                var packages = data.PackageInvoiceDescriptions;
                                if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                {
                                    var invoiceSetup = packages.FirstOrDefault(p => p.ProductID == T.mProductID);
                                    if (invoiceSetup != null)
                                    {
                                        packageSummaryOnVoucher = invoiceSetup.InvoiceDescription;
                                    }
                                    else
                                    {
                                        packageSummaryOnVoucher = SdhProduct.GetProductName(T.mProductID);
                                    }
                                }
                                else
                                {
                                    var invoiceSetup = packages.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
                                    if (invoiceSetup != null)
                                    {
                                        packageSummaryOnVoucher = invoiceSetup.InvoiceDescription;
                                    }
                                    else
                                    {
                                        packageSummaryOnVoucher = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                    }
                                }
                            }
                            // When summary text exists, the transaction description appears in
                            // bold on its own line above it; otherwise only the description is
                            // shown.
                            if (!string.IsNullOrEmpty(packageSummaryOnVoucher))
                            {
                                LDescr += "<b>" + T.mDescription + "</b><br>";
                                LDescr += packageSummaryOnVoucher;
                            }
                            else
                            {
                                LDescr += T.mDescription;
                            }
                        }
                        else
                        {
                            LDescr += T.mDescription;
                        }
                    }
                    else
                    {
                        string packageDetails = "";
                        // Scans the cached rate names for the row's rate name that is a package
                        // with details. The first match wins, and its line feeds become <br> so
                        // they break in HTML.
                        if (mayShowPackageDetails(pHTMLDocType) && GarletorCache.RateNames != null)
                        {
                            foreach (SdhRateNameModel rateName in GarletorCache.RateNames)
                            {
                                if (rateName.RateNameID == T.mRateNameID && rateName.IsPackage && !string.IsNullOrEmpty(rateName.PackageDetails))
                                {
                                    packageDetails = rateName.PackageDetails.Replace("\n", "<br>");
                                    break;
                                }
                            }
                        }
                        // Uses the same layout as the package summary: bold description, a line
                        // break, then the details.
                        if (packageDetails.Length > 0)
                        {
                            LDescr += "<b>" + T.mDescription + "</b><br>";
                            LDescr += packageDetails;
                        }
                        else
                        {
                            LDescr += T.mDescription;
                        }
                    }

                    if (mShowLocalRates)
                    {
                        result += getTableData(LDescr, true, "left");

                        // Amounts are tax-inclusive. For example, mAmount 115 with mTax 15 shows
                        // 100 as the price excluding tax.
                        result += getTableData(getAmountString(T.mAmount - T.mTax, false), true, "right");

                        if (tLevies)
                        {
                            // Shows the levy without its own tax. For example, mLevies 11 with
                            // mLevyTaxes 1 shows 10.
                            result += getTableData(getAmountString(T.mLevies - T.mLevyTaxes, false), true, "right");
                        }

                        // The tax column adds item tax and levy tax; with the figures above, 15 +
                        // 1 = 16.
                        result += getTableData(getAmountString(T.mTax + T.mLevyTaxes, false), true, "right");

                        // The total is amount plus levies, 115 + 11 = 126, which equals price 100
                        // + levy 10 + tax 16 across the row.
                        result += getTableData(getAmountString(T.mAmount + T.mLevies, false), true, "right");
                    }
                    else
                    {
                        // Without local rates the row has only the description and a blank cell
                        // under the 18% heading.
                        result += getTableData(LDescr, true, "left");
                        result += getTableData("&nbsp;", false, "left");
                    }

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        // The foreign value is the converted form of the same levy-inclusive total
                        // shown in the local Total column.
                        result += getTableData(getExchangeValue(T.mAmount + T.mLevies, false), true, "right");
                    }
                    else
                    {
                        result += getTableData("", false, "right");
                    }

                    // These totals mirror the cells just written, so the sub-total row sums
                    // exactly what the rows show. tTaxsOnLevies receives the same amount as
                    // tTotalLevies.
                    tTotalGross += T.mAmount - T.mTax;
                    tTotalLevies += T.mLevies - T.mLevyTaxes;
                    tTotalDollar += T.mAmount + T.mLevies;
                    tTotal += T.mTax + T.mLevyTaxes;
                    tTaxsOnLevies += T.mLevies - T.mLevyTaxes; // Invoice summarise - levies where some may have no tax

                    // tTaxSummary is passed by reference and updated for each product row; it is
                    // read only by the per-tax summary rows.
                    getTaxAmount(ref tTaxSummary, T);

                    mTransFound = true;

                    result += "</tr>";
                    LDescr = null;
                }

                // The summary levy list is built from the whole transaction list, not just product
                // rows, and is read only when ShowSummary is on.
                LeviesInfo = getLeviesForSummarySection(pTrans, pIsConf, isApartmentsPortal);

                // When there is no product row, or sub-totals are switched off, an empty row is
                // written instead of the sub-total.
                if (mTransFound && mActiveVenue.ShowSubTotals)
                {
                    result += "<tr>";
                    if (mShowLocalRates)
                    {
                        // The first cell sits under Date and the Sub-Total label under
                        // Description, so each total lands under its own column.
                        result += "<th colspan=\"1\" style=\"background-color:" + tLightColor + "\"></th>";
                        result += "<th style=\"text-align:right; background-color:" + tLightColor + "\">Sub-Total</th>";
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(tTotalGross, false) + "</th>";
                        if (tLevies)
                        {
                            result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(tTotalLevies, false) + "</th>";
                        }
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(tTotal, false) + "</th>";
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(tTotalDollar, false) + "</th>";
                    }
                    else
                    {
                        result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "\"></th>";
                        result += "<th style=\"text-align:right; background-color:" + tLightColor + "\">Sub-Total</th>";
                    }
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(tTotalDollar, false) + "</th>";
                    }
                    else
                    {
                        result += "<th style=\"background-color:" + tLightColor + "\"></th>";
                    }
                    result += "</tr>";

                }
                else
                {
                    result += "<tr>";
                    result += "</tr>";
                }

                // The spacer row spans seven columns and appears whenever product rows exist,
                // whether or not the sub-total was shown.
                if (mTransFound)
                {
                    result += "<tr>";
                    result += getTableData("&nbsp;", false, "left", 7);
                    result += "</tr>";
                }
            }
            #endregion

            #region Charges
            if (pTrans != null)
            {
                // The cache is reset so expense rows load month rates afresh; the payment loop
                // then reuses whatever the last expense row left in it.
                data = new SdhMonthRatesModel();

                foreach (var T in pTrans)
                {
                    // Only expense rows pass this filter, and they are dated by their effective
                    // date.
                    if (T.mExpenseTypeID <= 0) continue;

                    result += "<tr>";

                    // Date
                    if (T.mExpenseTypeID > 0)
                        result += getTableData(T.mDateEffectiveShort, true, "left");

                    //Description
                    string LDescr = "";

                    if (T.mPackageID < 0
                         || (pIsConf == false && LExclLevies && !mActiveVenue.InvoiceStandardSummary)) // Water packages/extras for confDefault
                    {
                        if (T.mPackageID > 0)
                        {
                            if (data.mRateVals == null || data.mRateVals[0].mRateNameID != T.mPackageID)
                                data = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year, null, null);

                            string packageSummaryOnVoucher = "";
                            // Rows with a positive mLevyID get no package summary and fall back to
                            // their own description.
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                            {
                                int transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);
                                var packages = data.PackageInvoiceDescriptions;
                                if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                {
                                    var invoiceSetup = packages.FirstOrDefault(p => p.ProductID == T.mProductID);
                                    if (invoiceSetup != null)
                                    {
                                        packageSummaryOnVoucher = invoiceSetup.InvoiceDescription;
                                    }
                                    else
                                    {
                                        packageSummaryOnVoucher = SdhProduct.GetProductName(T.mProductID);
                                    }
                                }
                                else
                                {
                                    var invoiceSetup = packages.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
                                    if (invoiceSetup != null)
                                    {
                                        packageSummaryOnVoucher = invoiceSetup.InvoiceDescription;
                                    }
                                    else
                                    {
                                        packageSummaryOnVoucher = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(packageSummaryOnVoucher))
                            {
                                LDescr += "<b>" + T.mDescription + "</b><br>";
                                LDescr += packageSummaryOnVoucher;
                            }
                            else
                            {
                                LDescr += T.mDescription;
                            }
                        }
                        else
                        {
                            LDescr += T.mDescription;
                        }
                    }
                    else
                    {
                        string packageDetails = "";
                        // Uses the same rate-name lookup as the product section, but skips it for
                        // rows that carry a levy.
                        if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && GarletorCache.RateNames != null)
                        {
                            foreach (SdhRateNameModel rateName in GarletorCache.RateNames)
                            {
                                if (rateName.RateNameID == T.mRateNameID && rateName.IsPackage && !string.IsNullOrEmpty(rateName.PackageDetails))
                                {
                                    packageDetails = rateName.PackageDetails.Replace("\n", "<br>");
                                    break;
                                }
                            }
                        }
                        if (packageDetails.Length > 0)
                        {
                            LDescr += "<b>" + T.mDescription + "</b><br>";
                            LDescr += packageDetails;
                        }
                        else
                        {
                            LDescr += T.mDescription;
                        }
                    }

                    if (mShowLocalRates)
                    {
                        result += getTableData(LDescr, true, "left");

                        result += getTableData(getAmountString(T.mAmount - T.mTax, false), true, "right");

                        // Expense rows carry no levy, so a blank cell keeps the Levy column
                        // aligned; tax and total come from mTax and mAmount alone.
                        if (tLevies)
                        {
                            result += getTableData("&nbsp;", false, "left");
                        }

                        result += getTableData(getAmountString(T.mTax, false), true, "right");

                        result += getTableData(getAmountString(T.mAmount, false), true, "right");
                    }
                    else
                    {
                        result += getTableData(LDescr, true, "left");
                        result += getTableData("&nbsp;", false, "left");
                    }

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        // Converted from mAmount only, since expense rows add no levies.
                        result += getTableData(getExchangeValue(T.mAmount, false), true, "right");
                    }
                    else
                    {
                        result += getTableData("", false, "right");
                    }

                    // tGTotalGross and tExpensesExcl grow by the same excluding-tax amount: the
                    // first feeds the charges sub-total, the second the Expenses Excl summary
                    // line. Setting mTransFoundCommission here means expenses alone are enough to
                    // show that sub-total.
                    tGTotalGross += T.mAmount - T.mTax;
                    tGTotal += T.mTax;
                    tGTotalDollar += T.mAmount;

                    tExpensesExcl += T.mAmount - T.mTax;
                    mTransFoundCommission = true;

                    result += "</tr>";
                    LDescr = null;

                }

                // Commission
                foreach (sTransDispInfo T in pTrans)
                {
                    // On the portal document types the loop ends on its first pass, so no payment
                    // rows are listed and the payment totals stay 0.
                    if (isApartmentsPortal) break; //Don't show commissions for apartments
                    if (T.mPaymentTypeID <= 0) continue;

                    result += "<tr>";

                    // Date
                    if (T.mPaymentTypeID > 0)
                    {
                        // Payment rows are dated by their bank date rather than the effective date
                        // used in the other sections.
                        result += getTableData(T.mBankDateShort, true, "left");
                    }
                    else
                    {
                        result += getTableData(T.mDateEffectiveShort, true, "left");
                    }

                    string LDescr = "";
                    // Payment descriptions follow the same package and rate-name rules as the
                    // other sections.
                    if (T.mPackageID < 0
                        || (pIsConf == false && LExclLevies && !mActiveVenue.InvoiceStandardSummary)) // Water packages/extras for confDefault
                    {
                        if (T.mPackageID > 0)
                        {
                            // Reads the cache left by the expense loop; it is not reset before
                            // this loop.
                            if (data.mRateVals == null || data.mRateVals[0].mRateNameID != T.mPackageID)
                                data = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year, null, null);

                            string packageSummaryOnVoucher = "";
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                            {
                                int transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);
                                var packages = data.PackageInvoiceDescriptions;
                                if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                {
                                    var invoiceSetup = packages.FirstOrDefault(p => p.ProductID == T.mProductID);
                                    if (invoiceSetup != null)
                                    {
                                        packageSummaryOnVoucher = invoiceSetup.InvoiceDescription;
                                    }
                                    else
                                    {
                                        packageSummaryOnVoucher = SdhProduct.GetProductName(T.mProductID);
                                    }
                                }
                                else
                                {
                                    var invoiceSetup = packages.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
                                    if (invoiceSetup != null)
                                    {
                                        packageSummaryOnVoucher = invoiceSetup.InvoiceDescription;
                                    }
                                    else
                                    {
                                        packageSummaryOnVoucher = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(packageSummaryOnVoucher))
                            {
                                LDescr += "<b>" + T.mDescription + "</b><br>";
                                LDescr += packageSummaryOnVoucher;
                            }
                            else
                            {
                                LDescr += T.mDescription;
                            }
                        }
                        else
                        {
                            LDescr += T.mDescription;
                        }
                    }
                    else
                    {
                        string packageDetails = "";
                        if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && GarletorCache.RateNames != null)
                        {
                            foreach (SdhRateNameModel rateName in GarletorCache.RateNames)
                            {
                                if (rateName.RateNameID == T.mRateNameID && rateName.IsPackage && !string.IsNullOrEmpty(rateName.PackageDetails))
                                {
                                    packageDetails = rateName.PackageDetails.Replace("\n", "<br>");
                                    break;
                                }
                            }
                        }
                        if (packageDetails.Length > 0)
                        {
                            LDescr += "<b>" + T.mDescription + "</b><br>";
                            LDescr += packageDetails;
                        }
                        else
                        {
                            LDescr += T.mDescription;
                        }
                    }

                    if (mShowLocalRates)
                    {
                        result += getTableData(LDescr, true, "left");

                        result += getTableData(getAmountString(T.mAmount - T.mTax, false), true, "right");

                        if (tLevies)
                        {
                            result += getTableData("&nbsp;", false, "left");
                        }

                        // Like expense rows, a payment row shows only its own tax and amount, with
                        // a blank levy cell when the Levy column exists.
                        result += getTableData(getAmountString(T.mTax, false), true, "right");

                        result += getTableData(getAmountString(T.mAmount, false), true, "right");
                    }
                    else
                    {
                        result += getTableData(LDescr, true, "left");
                        result += getTableData("&nbsp;", false, "left");
                    }

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        result += getTableData(getExchangeValue(T.mAmount, false), true, "right");
                    }
                    else
                    {
                        result += getTableData("", false, "right");
                    }

                    // tTotalCommission takes the amount excluding tax and tTotalTaxDollar takes
                    // the tax. tPaymentsTotal takes the full amount and feeds the Payments summary
                    // line.
                    tTotalCommission += T.mAmount - T.mTax;
                    tTotalTaxDollar += T.mTax;
                    tPaymentsTotal += T.mAmount;

                    mTransFoundCommission = true;

                    result += "</tr>";
                    LDescr = null;
                }

                // The charges sub-total merges expenses and payments. For example, an expense of
                // 115 with tax 15 and a payment of 50 with no tax give 150 excluding tax, 15 tax
                // and 165 in total.
                tGTotalGrossDollar += tGTotalGross + tTotalCommission;
                tGTotalTaxDollar += tGTotal + tTotalTaxDollar;
                tChargesTotalDollar += tPaymentsTotal + tGTotalDollar;

                // The sub-total is shown when at least one expense or payment row was written and
                // sub-totals are enabled.
                if (mTransFoundCommission && mActiveVenue.ShowSubTotals)
                {
                    result += "<tr>";
                    if (mShowLocalRates)
                    {
                        result += "<th colspan=\"1\" style=\"background-color:" + tLightColor + "\"></th>";
                        result += "<th colspan=\"1\" style=\"font-style: bold; text-align:right; background-color:" + tLightColor + "\">Sub-Total</th>";
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(tGTotalGrossDollar, false) + "</th>";
                        if (tLevies)
                        {
                            // There is no levy total for charges; this blank cell only keeps the
                            // columns aligned.
                            result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">&nbsp</th>";
                        }
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(tGTotalTaxDollar, false) + "</th>";
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(tChargesTotalDollar, false) + "</th>";
                    }
                    else
                    {
                        result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "\"></th>";
                        result += "<th style=\"font-style: bold; text-align:right; background-color:" + tLightColor + "\">Sub-Total</th>";
                    }
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(tChargesTotalDollar, false) + "</th>";
                    }
                    else
                    {
                        result += "<th style=\"background-color:" + tLightColor + "\"></th>";
                    }
                    result += "</tr>";
                }
                else
                {
                    // An empty row stands in when there are no expense or payment rows, or when
                    // sub-totals are off.
                    result += "<tr>";
                    result += "</tr>";
                }
            }
            #endregion

            // This Balance row is written in every case. Its amount comes from getTransactionTotal
            // over the whole list, not from the running totals above.
            result += "<tr>";
            if (mShowLocalRates)
            {
                result += "<th colspan=\"3\" style=\"border-top: solid;\" background-color:" + tLightColor + "\"></th>";
                if (tLevies)
                {
                    result += "<th colspan=\"1\" style=\"border-top: solid;\" background-color:" + tLightColor + "\"></th>";
                }
                result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid; border-bottom: solid;\">Balance</th>";
                // getTransactionTotal also receives the portal flag, and it is called again for
                // the foreign value and for the second Balance row in the summary.
                result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid; border-bottom: solid;\">" + getAmountString(getTransactionTotal(pTrans, isApartmentsPortal), false) + "</th>";
            }
            else
            {
                result += "<th colspan=\"2\" style=\"border-top: solid;\" background-color:" + tLightColor + "\"></th>";
                result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid; border-bottom: solid;\">Balance</th>";
            }
            if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
            {
                result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid; border-bottom: solid;\">" + getExchangeValue(getTransactionTotal(pTrans, isApartmentsPortal), false) + "</th>";
            }
            else
            {
                result += "<th style=\"border-top: solid; background-color:" + tLightColor + "\"></th>";
            }
            result += "</tr>";

            // The summary block is written only when the venue's ShowSummary is on. It reuses the
            // running totals and adds the levy list.
            if (mActiveVenue.ShowSummary)
            {
                result += "<tr>";
                if (mShowLocalRates)
                {
                    result += "<th colspan=\"3\" style=\"background-color:" + tLightColor + "\"></th>";
                    if (tLevies)
                    {
                        result += "<th colspan=\"1\" style=\"background-color:" + tLightColor + "\"></th>";
                    }
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">Sales Excl</th>";
                    // Sales Excl is the product rows' price excluding tax, the same tTotalGross
                    // shown in the product sub-total.
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(tTotalGross, false) + "</th>";
                }
                else
                {
                    result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "\"></th>";
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">Sales Excl</th>";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(tTotalGross, false) + "</th>";
                }
                else
                {
                    result += "<th style=\"background-color:" + tLightColor + "\"></th>";
                }
                result += "</tr>";

                result += "<tr>";
                if (mShowLocalRates)
                {
                    // Two empty columns plus a two-column label fill the same width as three empty
                    // columns plus a one-column label, so the Expenses Excl amount lands under
                    // Total like the other summary amounts.
                    result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "\"></th>";
                    if (tLevies)
                    {
                        result += "<th colspan=\"1\" style=\"background-color:" + tLightColor + "\"></th>";
                    }
                    result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">Expenses Excl</th>";
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(tExpensesExcl, false) + "</th>";
                }
                else
                {
                    result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "\"></th>";
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">Expenses Excl</th>";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(tExpensesExcl, false) + "</th>";
                }
                else
                {
                    result += "<th style=\"background-color:" + tLightColor + "\"></th>";
                }
                result += "</tr>";

                if (pTrans != null && LeviesInfo.Count > 0)
                {
                    // Each summary levy gets a bold row of two or three blank cells, depending on
                    // the Levy column, then its name in a two-column cell, so its amount ends
                    // under Total.
                    foreach (Levy mLevy in LeviesInfo)
                    {
                        result += "<tr style=\"overflow:hidden; font-weight: bold;\">";

                        if (mShowLocalRates)
                        {
                            result += getTableData("&nbsp;", false, "right");
                            if (tLevies)
                            {
                                result += getTableData("&nbsp;", false, "right");
                            }
                            result += getTableData("&nbsp;", false, "right");

                            result += getTableData2(SdhLevies.GetLevyName(mLevy.LevyID), false, "right", 2);
                            getTableData(mLevy.LevyTax.ToString(), false, "right");

                            result += getTableData(getAmountString(mLevy.Amount, false), true, "right");
                        }
                        else
                        {
                            // Without local rates the row has a two-column blank cell, the levy
                            // name, and then the last column.
                            result += getTableData2("&nbsp;", false, "right", 2);

                            result += getTableData(SdhLevies.GetLevyName(mLevy.LevyID), false, "right");
                            getTableData(mLevy.LevyTax.ToString(), false, "right");
                        }

                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            result += getTableData(getExchangeValue(mLevy.Amount, false), true, "right");
                        }
                        else
                        {
                            result += getTableData("", false, "right");
                        }
                        // Levy amounts count toward the levy totals only on non-confirmation
                        // documents with no accommodation; otherwise the rows are shown but add
                        // nothing to the summary sub-total.
                        if (pIsConf == false && !hasAccommodation)
                        {
                            tTotalLevyDollar += mLevy.Amount;
                            tTotalLevyTaxes += mLevy.LevyTax;
                        }
                        mTransFound = true;

                        result += "</tr>";
                    }
                }

                // LLevyAmount and LLevyTax stay 0 unless the reservation is not a package, or the
                // venue does not both summarise packages and keep levies inside them. Even then
                // they are taken only when tTaxsOnLevies is 0, so the sub-total's levy amount
                // comes from either the product rows or the levy list, not both.
                decimal LLevyAmount = 0, LLevyTax = 0;
                // pRes is dereferenced here, so the summary needs a reservation; IsPackage is
                // awaited with its rate name ID and custom rate ID.
                bool isPackageCharge = await SdhRateName.IsPackage(pRes.RateNameID, pRes.CustomRateID);
                if (!(GarletorCache.ActiveVenue.InvoiceSummarisePackages && !GarletorCache.ActiveVenue.InvoiceExclLevyFromPackage) || !isPackageCharge) // Invoice summarise 
                {
                    if (tTaxsOnLevies == 0)
                    {
                        LLevyAmount = tTotalLevyDollar;
                        LLevyTax = tTotalLevyTaxes;
                    }
                }

                // Worked example: one product row with mAmount 115, mTax 15, mLevies 11 and
                // mLevyTaxes 1, and nothing else, gives tTotal 16 and so tTaxTotal 16. With
                // tTotalGross 100 and tTaxsOnLevies 10, tSubTotals = 100 + 0 + 16 + 0 + 10 = 126,
                // which matches the row's Total.
                tTaxTotal += tTotal + tGTotalTaxDollar + LLevyTax;
                // tSubTotals includes expenses excluding tax and all tax, including payment tax
                // through tGTotalTaxDollar, but tTotalCommission is not part of it.
                tSubTotals += tTotalGross + tExpensesExcl + tTaxTotal + LLevyAmount + tTaxsOnLevies;

                // When the ESD device ID equals 9 and tTaxSummary holds entries, one row is
                // written per tax ID, named by SdhTaxes.GetTaxInfo, in place of the single
                // default-tax line. The amounts come from tTaxSummary, not from tTaxTotal.
                if (GarletorCache.Interfaces.ESDDeviceID == 9 && tTaxSummary.Count > 0)
                {
                    for (int i = 0; i < tTaxSummary.Count; i++)
                    {
                        TaxInfo t = SdhTaxes.GetTaxInfo(tTaxSummary[i].Key);
                        result += "<tr>";

                        if (mShowLocalRates)
                        {
                            result += "<th colspan=\"3\" style=\"background-color:" + tLightColor + "\"></th>";
                            if (tLevies)
                            {
                                result += "<th colspan=\"1\" style=\"background-color:" + tLightColor + "\"></th>";
                            }
                            result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + tDarkColor + "\">" + t.mName + "</span></th>";
                            result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + tDarkColor + "\">" + getAmountString(tTaxSummary[i].Value, false) + "</span></th>";

                        }
                        else
                        {
                            result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "\"></th>";
                            result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + tDarkColor + "\">" + t.mName + "</span></th>";
                        }

                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + tDarkColor + "\">" + getExchangeValue(tTaxSummary[i].Value, false) + "</span></th>";
                        }
                        else
                        {
                            result += "<th style=\"background-color:" + tLightColor + "\"></th>";
                        }

                        result += "</tr>";
                    }
                }
                else if (tTaxTotal > 0)
                {
                    result += "<tr>";

                    if (mShowLocalRates)
                    {
                        result += "<th colspan=\"3\" style=\"background-color:" + tLightColor + "\"></th>";
                        if (tLevies)
                        {
                            result += "<th colspan=\"1\" style=\"background-color:" + tLightColor + "\"></th>";
                        }
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + SdhTaxes.GetDefaultTaxName() + "</th>";
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getAmountString(tTaxTotal, false) + "</th>";
                    }
                    else
                    {
                        result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "\"></th>";
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + SdhTaxes.GetDefaultTaxName() + "</th>";
                    }

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(tTaxTotal, false) + "</th>";
                    }
                    else
                    {
                        result += "<th style=\"background-color:" + tLightColor + "\"></th>";
                    }

                    result += "</tr>";
                }
                else
                {
                    result += "<tr>";
                    result += "</tr>";
                }



                // The summary sub-total has a solid top border that separates it from the lines it
                // adds up.
                result += "<tr>";
                if (mShowLocalRates)
                {
                    result += "<th colspan=\"3\" style=\"background-color:" + tLightColor + "\"></th>";
                    if (tLevies)
                    {
                        result += "<th colspan=\"1\" style=\"background-color:" + tLightColor + "\"></th>";
                    }
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">Sub-Total</ th > ";
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">" + getAmountString(tSubTotals, false) + "</th>";
                }
                else
                {
                    result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "\"></th>";
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">Sub-Total</ th > ";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">" + getExchangeValue(tSubTotals, false) + "</th>";
                }
                else
                {
                    result += "<th style=\"background-color:" + tLightColor + "\"></th>";
                }
                result += "</tr>";

                // The Payments line is left out on the portal document types, where the payment
                // loop was skipped.
                if (isApartmentsPortal == false)
                {
                    result += "<tr>";
                    if (mShowLocalRates)
                    {
                        result += "<th colspan=\"3\" style=\"background-color:" + tLightColor + "\"></th>";
                        if (tLevies)
                        {
                            result += "<th colspan=\"1\" style=\"background-color:" + tLightColor + "\"></th>";
                        }
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">Payments</ th > ";
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + getAmountString(tPaymentsTotal, false) + "</th>";
                    }
                    else
                    {
                        result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "\"></th>";
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">Payments</ th > ";
                    }
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + getExchangeValue(tPaymentsTotal, false) + "</th>";
                    }
                    else
                    {
                        result += "<th style=\"background-color:" + tLightColor + "\"></th>";
                    }
                    result += "</tr>";
                }
                // A second Balance row closes the summary, again taken from getTransactionTotal
                // rather than worked out from tSubTotals and payments.
                result += "<tr>";
                if (mShowLocalRates)
                {
                    result += "<th colspan=\"3\" style=\"background-color:" + tLightColor + "\"></th>";
                    if (tLevies)
                    {
                        result += "<th colspan=\"1\" style=\"background-color:" + tLightColor + "\"></th>";
                    }
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">Balance</th>";
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + getAmountString(getTransactionTotal(pTrans, isApartmentsPortal), false) + "</th>";
                }
                else
                {
                    result += "<th colspan=\"2\" style=\"background-color:" + tLightColor + "\"></th>";
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">Balance</th>";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    result += "<th style=\"background-color:" + tLightColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + getExchangeValue(getTransactionTotal(pTrans, isApartmentsPortal), false) + "</th>";
                }
                else
                {
                    result += "<th style=\"background-color:" + tLightColor + "\"></th>";
                }
                result += "</tr>";
            }

            result += "</tbody>";
            result += "</table>";
            // Clears the layout flag set at the start before the finished HTML is returned.
            mPDFLayout = 0;
            return result;
        }

    }
}
