/*
 * Builds the HTML table of a folio's transactions and returns it as one string. The rows come in
 * three passes over the same list: accommodation product rows first, then other product and levy
 * rows, then payment and expense rows. A spacer row goes between the second and third passes when
 * any row has been written. Each pass builds its description the same way, from cached package
 * invoice descriptions, from package details in SdlCache.RateNames, or from the local description
 * alone. Running sums taken during the passes give the tax figure in the footer row, and
 * getTransactionTotal gives the footer's grand total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BookmarkTable = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, int>>;
using BookmarkDictionary = System.Collections.Generic.Dictionary<string, int>;


namespace BelraBex

{
    public partial class BookmarkClass
    {
                /// <summary>
                /// Returns a complete table element of header, data and footer rows, built by
                /// string concatenation. pIsConf and the venue's summary flags decide which cells
                /// show levies and which cells stay blank. pHTMLDocType is passed to
                /// mayShowPackageDetails to decide whether package details are added, and it sets
                /// hideTaxColumn. When pTrans is null, no data rows are written and the tax total
                /// in the footer stays zero.
                /// </summary>
                private async Task<String> getPackageFolio(bool pIsConf, HTMLDocType pHTMLDocType, List<sTransDispInfo> pTrans)
        {
            String theTable;
            String theTransAmount;
            String theTransDescription;
            String theTransQty;
            String theTransTax;
            decimal theTotal;
            decimal totalTax;
            decimal totalAmount;
            decimal packageTotal;
            decimal totalLevyTax;
            decimal totalLevyAmount;
            decimal paymentTotal;
            decimal totalPaymentTax;
            decimal totalPaymentAmount;
            decimal expenseTotal;
            decimal totalExpenseTax;
            decimal totalExpenseAmount;
            decimal totalOtherTax;
            decimal adjustedTotalAmount;
            decimal totalAdjustedPackageAmount;
            decimal totalAdjustedGroupAmount;
            String backgroundColour = "#ffffff";

            // Despite its name, this flag does not remove the tax header or tax cells here. It
            // limits the third pass to expense rows, and it is passed on to getTransactionTotal
            // for the footer's grand total.
            var hideTaxColumn = (pHTMLDocType == HTMLDocType.StatementStandard|| pHTMLDocType == HTMLDocType.StatementAccommodationOnly);

            theTable = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/ width:100%\">";
            theTable += "<tbody>";
            theTable += "<tr>";
            theTable +=
                $"<th style=\"background-color:{backgroundColour}; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\">Date</th>";
            theTable +=
                $"<th style=\"background-color:{backgroundColour}; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:36%\">Description</th>";
            theTable +=
                $"<th style=\"background-color:{backgroundColour}; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:5%\">Qty</th>";
            theTable +=
                $"<th style=\"background-color:{backgroundColour}; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\">Unit Price</th>";
            // The tax column's heading is not fixed text; it is whatever
            // SdhTaxes.GetDefaultTaxName() returns.
            theTable +=
                $"<th style=\"background-color:{backgroundColour}; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:13%\">{SdhTaxes.GetDefaultTaxName()}</th>";
            theTable +=
                $"<th style=\"background-color:{backgroundColour}; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\">Total</th>";
            theTable += "</tr>";

            // All accumulators start at zero, so an empty or null pTrans still gives a footer,
            // with a zero tax total.
            theTotal = 0;
            totalAmount = 0;
            totalTax = 0;
            packageTotal = 0;
            totalLevyTax = 0;
            totalLevyAmount = 0;
            adjustedTotalAmount = 0;
            paymentTotal = 0;
            totalPaymentAmount = 0;
            totalPaymentTax = 0;
            expenseTotal = 0;
            totalExpenseTax = 0;
            totalExpenseAmount = 0;
            totalOtherTax = 0;
            totalAdjustedPackageAmount = 0;
            totalAdjustedGroupAmount = 0;
            var hasData = false;
            var confPackageDetailsOnly = (mActiveVenue.ConfInvoiceSetup != null) ? 
            mActiveVenue.ConfInvoiceSetup.ConfPackagesSummariseBy < 0 : false;
            // Note the negation: when the venue's InvoiceSummarisePackages is false, this is true.
            // It then sends packaged rows (when not in conference mode and not in standard
            // summary) down the package-invoice-description path below.
            var summarisePackages = !mActiveVenue.InvoiceSummarisePackages;
            decimal leviesBreakdownSum = 0;
            if (pTrans != null)
            {
                // mRateVals starts null, so the first packaged row in any pass triggers a load.
                // The model and the description dictionary are shared by all three passes. Rates
                // are reloaded only when a row's package differs from the first loaded rate's
                // mRateNameID, and each RateNameID's description list is fetched from the store at
                // most once per call.
                var sdhMonthRatesModel = new SdhMonthRatesModel();
                var packageInvoiceDescriptionModels =
                    new Dictionary<int, List<PackageInvoiceDescriptionModel>>();
                // First pass: only rows whose product is accommodation, so room charges always
                // come before other charges in the table.
                foreach (var T in pTrans)
                {
                    // Rows with a product ID of zero or less are dropped before the accommodation
                    // check. This means the OR test on the next line is always true in this pass.
                    if (T.mProductID <= 0 || !SdhProduct.IsAccommodation(T.mProductID)) continue;

                    if (T.mProductID > 0 || T.mLevyID > 0)
                    {

                        theTable += "<tr>";
                        theTable += getTableData(T.mDateEffectiveShort, true, "left", 1);

                        theTransDescription = "";
                        // The package-description path is taken for any row with a negative
                        // package ID. It is also taken when packages are not summarised and this
                        // is neither a conference invoice nor a standard-summary venue. Otherwise
                        // the else branch looks up the rate name's package details instead.
                        if (T.mPackageID < 0 || (!pIsConf && summarisePackages && !mActiveVenue.InvoiceStandardSummary))
                        {
                            if (T.mPackageID > 0)
                            {
                                // This compares the first rate value's rate-name ID with the row's
                                // package ID. Consecutive rows of the same package therefore reuse
                                // the loaded month rates, and a load is awaited only on a change
                                // of package.
                                if (sdhMonthRatesModel.mRateVals == null ||
                                    sdhMonthRatesModel.mRateVals[0].mRateNameID != T.mPackageID)
                                {
                                    sdhMonthRatesModel =
                                        await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month,
                                            T.mDateEffective.Year);
                                }

                                var packageDescription = "";
                                // Detailed descriptions are looked up only when the package ID is
                                // greater than 1, the document type allows package details, and
                                // the row is not a levy. Levy rows and package ID 1 keep the plain
                                // local description.
                                if (T.mPackageID > 1 && mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    var iTransProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);

                                    // A cache miss loads the descriptions for this RateNameID and
                                    // stores them, so later rows with the same rate name, in this
                                    // pass or a later one, skip the await.
                                    if (!packageInvoiceDescriptionModels.TryGetValue(T.mRateNameID,
                                        out var packageInvoiceDescriptionModel))
                                    {
                                        packageInvoiceDescriptionModel =
                                            await PackageInvoiceDescription.LoadByRateNameID(T.mRateNameID);

                                        packageInvoiceDescriptionModels[T.mRateNameID] =
                                            packageInvoiceDescriptionModel;
                                    }

                                    // For non-accommodation product types, the matching
                                    // description is chosen by exact ProductID, and the product's
                                    // name is the fallback. Otherwise the match is by product
                                    // type, and the type name is the fallback. Because of these
                                    // fallbacks, this branch almost always gives a non-empty
                                    // description.
                                    if (SdhProductType.IsTypeNonAccommodation(iTransProductTypeID))
                                    {
                                        var packageInvoiceDescriptionModelPID =
                                            packageInvoiceDescriptionModel.FirstOrDefault(item =>
                                                item.ProductID == T.mProductID);

                                        if (packageInvoiceDescriptionModelPID != null)
                                        {
                                            packageDescription = packageInvoiceDescriptionModelPID.InvoiceDescription;
                                        }
                                        else
                                        {
                                            packageDescription = SdhProduct.GetProductName(T.mProductID);
                                        }
                                    }
                                    else
                                    {
                                        var packageInvoiceDescriptionModelPT =
                                            packageInvoiceDescriptionModel.FirstOrDefault(item =>
                                                (int) item.ProductTypeID == iTransProductTypeID);

                                        if (packageInvoiceDescriptionModelPT != null)
                                        {
                                            packageDescription = packageInvoiceDescriptionModelPT.InvoiceDescription;
                                        }
                                        else
                                        {
                                            packageDescription =
                                                SdhProductType.GetProductTypeNameFromProductTypeID(
                                                    iTransProductTypeID);
                                        }
                                    }

                                }

                                // With a package description, the cell shows the local description
                                // in bold, a line break, then the package text, for example
                                // "<b>Weekend Deal</b><br>Breakfast". Without one, it shows only
                                // the local description.
                                if (!string.IsNullOrEmpty(packageDescription))
                                {
                                    theTransDescription += "<b>" + T.mLocalDescription + "</b><br>";
                                    theTransDescription += packageDescription;
                                }
                                else
                                {
                                    theTransDescription += T.mLocalDescription;
                                }
                            }
                            else
                            {
                                theTransDescription += T.mLocalDescription;
                            }
                        }
                        else
                        {
                            // On this path the description comes from the first cached rate name
                            // that has this row's RateNameID, is a package, and has non-empty
                            // PackageDetails. Later matches are ignored because of the break.
                            var packageDescription = "";
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                            {
                                if (SdlCache.RateNames != null)
                                {
                                    foreach (var rateNameModel in SdlCache.RateNames)
                                    {
                                        if (rateNameModel.RateNameID != T.mRateNameID ||
                                            !rateNameModel.IsPackage ||
                                            string.IsNullOrEmpty(rateNameModel.PackageDetails))
                                        {
                                            continue;
                                        }

                                        // Stored line breaks in the package details become HTML
                                        // breaks, so multi-line details keep their layout inside
                                        // the cell.
                                        packageDescription = rateNameModel.PackageDetails.Replace("\n", "<br>");

                                        break;
                                    }
                                }
                            }

                            if (packageDescription.Length > 0)
                            {
                                theTransDescription += "<b>" + T.mLocalDescription + "</b><br>";
                                theTransDescription += packageDescription;
                            }
                            else
                            {
                                theTransDescription += T.mLocalDescription;
                            }
                        }

                        theTable += getTableData(theTransDescription, true, "left", 1);

                        // Every row in this pass is accommodation, so the Qty cell is blank
                        // whenever the venue uses standard summary or this is a conference
                        // invoice.
                        if ((mActiveVenue.InvoiceStandardSummary || pIsConf) && SdhProduct.IsAccommodation(T.mProductID))
                        {
                            theTable += getTableData("", true, "center", 1);
                        }
                        else
                        {
                            theTable += getTableData(T.mQuantity.ToString(""), true, "center", 1);
                        }

                        // The trailing !pIsConf cancels the pIsConf alternative, so Unit Price is
                        // blank only for standard-summary venues on non-conference invoices. In
                        // conference mode, Qty is blank but Unit Price is still shown.
                        if ((mActiveVenue.InvoiceStandardSummary || pIsConf) && SdhProduct.IsAccommodation(T.mProductID) && !pIsConf)
                        {
                            theTable += getTableData("", true, "center", 1);
                        }
                        else
                        {
                            theTable += getTableData(T.mUnitPrice.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
                        }

                        // This flag is read from SdlCache.ActiveVenue rather than mActiveVenue.
                        // Under standard summary, levy tax is folded into the tax cell and levies
                        // into the total cell. For example, tax 10 plus levy tax 0.5 shows as
                        // 10.5.
                        if (SdlCache.ActiveVenue.InvoiceStandardSummary)
                        {
                            theTable += getTableData((T.mTax + T.mLevyTaxes).CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
                        }
                        else
                        {
                            theTable += getTableData(T.mTax.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
                        }

                        if (SdlCache.ActiveVenue.InvoiceStandardSummary)
                        {
                            theTable += getTableData((T.mAmount + T.mLevies).CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
                        }
                        else
                        {
                            theTable += getTableData(T.mAmount.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
                        }

                        // Every row in this pass adds to the running sums. For example, amount
                        // 110, tax 10, levies 5 and levy tax 0.5 add 100 to
                        // totalAdjustedPackageAmount, 10.5 to totalLevyTax and 4.5 to
                        // leviesBreakdownSum. These three are the sums the footer figures are
                        // later built from.
                        totalTax += T.mTax;
                        totalAmount += T.mAmount;
                        adjustedTotalAmount += T.mAmount - T.mTax;

                        totalAdjustedPackageAmount += T.mAmount - T.mTax;
                        totalLevyAmount += T.mLevies - T.mLevyTaxes;
                        totalLevyTax += T.mTax + T.mLevyTaxes;
                        leviesBreakdownSum += T.mLevies - T.mLevyTaxes;

                        if (T.mPackageID > 0)
                        {
                            adjustedTotalAmount -= totalLevyAmount;
                        }

                        // Any written row sets hasData, and hasData decides whether the spacer row
                        // appears before the payments and expenses.
                        hasData = true;
                        theTable += "</tr>";
                    }
                }
                
                // Second pass: every non-accommodation row that has a positive product ID or a
                // positive levy ID. Levy rows without a product appear here and never in the first
                // pass.
                foreach (var T in pTrans)
                {
                    if (SdhProduct.IsAccommodation(T.mProductID)) continue;

                    if (T.mProductID > 0 || T.mLevyID > 0)
                    {
                        theTable += "<tr>";
                        theTable += getTableData(T.mDateEffectiveShort, true, "left", 1);

                        theTransDescription = "";
                        // The description rules are the same as in the first pass. This includes
                        // sharing the month-rate model and the description cache, so a package
                        // seen in the first pass is not fetched again.
                        if (T.mPackageID < 0 || (!pIsConf && summarisePackages && !mActiveVenue.InvoiceStandardSummary))
                        {
                            if (T.mPackageID > 0)
                            {
                                if (sdhMonthRatesModel.mRateVals == null ||
                                    sdhMonthRatesModel.mRateVals[0].mRateNameID != T.mPackageID)
                                {
                                    sdhMonthRatesModel =
                                        await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month,
                                            T.mDateEffective.Year);
                                }

                                var packageDescription = "";
                                if (T.mPackageID > 1 && mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    var iTransProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);

                                    if (!packageInvoiceDescriptionModels.TryGetValue(T.mRateNameID,
                                        out var packageInvoiceDescriptionModel))
                                    {
                                        packageInvoiceDescriptionModel =
                                            await PackageInvoiceDescription.LoadByRateNameID(T.mRateNameID);

                                        packageInvoiceDescriptionModels[T.mRateNameID] =
                                            packageInvoiceDescriptionModel;
                                    }

                                    if (SdhProductType.IsTypeNonAccommodation(iTransProductTypeID))
                                    {
                                        var packageInvoiceDescriptionModelPID =
                                            packageInvoiceDescriptionModel.FirstOrDefault(item =>
                                                item.ProductID == T.mProductID);

                                        if (packageInvoiceDescriptionModelPID != null)
                                        {
                                            packageDescription = packageInvoiceDescriptionModelPID.InvoiceDescription;
                                        }
                                        else
                                        {
                                            packageDescription = SdhProduct.GetProductName(T.mProductID);
                                        }
                                    }
                                    else
                                    {
                                        var packageInvoiceDescriptionModelPT =
                                            packageInvoiceDescriptionModel.FirstOrDefault(item =>
                                                (int) item.ProductTypeID == iTransProductTypeID);

                                        if (packageInvoiceDescriptionModelPT != null)
                                        {
                                            packageDescription = packageInvoiceDescriptionModelPT.InvoiceDescription;
                                        }
                                        else
                                        {
                                            packageDescription =
                                                SdhProductType.GetProductTypeNameFromProductTypeID(
                                                    iTransProductTypeID);
                                        }
                                    }

                                }

                                if (!string.IsNullOrEmpty(packageDescription))
                                {
                                    theTransDescription += "<b>" + T.mLocalDescription + "</b><br>";
                                    theTransDescription += packageDescription;
                                }
                                else
                                {
                                    theTransDescription += T.mLocalDescription;
                                }
                            }
                            else
                            {
                                theTransDescription += T.mLocalDescription;
                            }
                        }
                        else
                        {
                            var packageDescription = "";
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                            {
                                if (SdlCache.RateNames != null)
                                {
                                    foreach (var rateNameModel in SdlCache.RateNames)
                                    {
                                        if (rateNameModel.RateNameID != T.mRateNameID ||
                                            !rateNameModel.IsPackage ||
                                            string.IsNullOrEmpty(rateNameModel.PackageDetails))
                                        {
                                            continue;
                                        }

                                        packageDescription = rateNameModel.PackageDetails.Replace("\n", "<br>");

                                        break;
                                    }
                                }
                            }

                            if (packageDescription.Length > 0)
                            {
                                theTransDescription += "<b>" + T.mLocalDescription + "</b><br>";
                                theTransDescription += packageDescription;
                            }
                            else
                            {
                                theTransDescription += T.mLocalDescription;
                            }
                        }
                        theTable += getTableData(theTransDescription, true, "left", 1);

                        // Unlike accommodation rows, Qty and Unit Price are always shown in this
                        // pass, whatever the summary settings are.
                        theTable += getTableData(T.mQuantity.ToString(""), true, "center", 1);

                        theTable += getTableData(T.mUnitPrice.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);

                        // Levy tax is added to the tax cell only for standard-summary venues on
                        // non-conference invoices. Conference invoices always show the bare tax.
                        if (!SdlCache.ActiveVenue.InvoiceStandardSummary || pIsConf)
                        {
                            theTable += getTableData(T.mTax.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
                        }
                        else
                        {
                            theTable += getTableData((T.mTax + T.mLevyTaxes).CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
                        }

                        // The total cell includes levies for packaged rows, for standard-summary
                        // venues, and for conference invoices. Any other row shows its bare
                        // amount.
                        if (T.mPackageID > 0 || SdlCache.ActiveVenue.InvoiceStandardSummary || pIsConf)
                        {
                            theTable += getTableData((T.mAmount + T.mLevies).CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
                        }
                        else
                        {
                            theTable += getTableData(T.mAmount.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);
                        }

                        // Only rows with a negative levy ID add to the running sums. A row with
                        // levy ID 0 or above is still shown but changes no footer figure.
                        if (T.mLevyID < 0)
                        {
                            totalTax += T.mTax;
                            totalAmount += T.mAmount;
                            adjustedTotalAmount += T.mAmount - T.mTax;
                            totalAdjustedPackageAmount += T.mAmount - T.mTax;
                            totalLevyAmount += T.mLevies - T.mLevyTaxes;
                            totalLevyTax += T.mTax + T.mLevyTaxes;
                            leviesBreakdownSum += T.mLevies - T.mLevyTaxes;
                        }

                        if (T.mPackageID > 0)
                        {
                            adjustedTotalAmount -= totalLevyAmount;
                        }

                        hasData = true;
                        theTable += "</tr>";
                    }
                }


                // The spacer is written only when at least one product or levy row exists, so a
                // table with only payments or expenses starts straight after the header.
                if (hasData)
                {
                    theTable += "<tr>";
                    // The spacer passes 6 as the last argument to getTableData, which is the
                    // header's column count, together with a non-breaking space so the row keeps
                    // its height.
                    theTable += getTableData("&nbsp;", false, "left", 6);
                    theTable += "</tr>";
                }

                // Third pass: payments and expenses, in the order they appear in pTrans.
                foreach (var T in pTrans)
                {
                    // With hideTaxColumn set, only rows with a positive expense type are kept and
                    // payments are left out. Otherwise a row is kept if either its payment type or
                    // its expense type is positive.
                    if ((hideTaxColumn && T.mExpenseTypeID <= 0) ||
                        (!hideTaxColumn && T.mPaymentTypeID <= 0 && T.mExpenseTypeID <= 0)) continue;

                    theTable += "<tr>";
                    // Payments are dated by their bank date. Expenses and anything else use the
                    // effective date.
                    if (T.mPaymentTypeID > 0)
                    {
                        theTable += getTableData(T.mBankDateShort, true, "left", 1);
                    }
                    else
                    {
                        theTable += getTableData(T.mDateEffectiveShort, true, "left", 1);
                    }

                    theTransDescription = "";
                    if (T.mPackageID < 0 || (!pIsConf && summarisePackages && !mActiveVenue.InvoiceStandardSummary))
                    {
                        if (T.mPackageID > 0)
                        {
                            if (sdhMonthRatesModel.mRateVals == null ||
                                sdhMonthRatesModel.mRateVals[0].mRateNameID != T.mPackageID)
                            {
                                sdhMonthRatesModel =
                                    await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month,
                                        T.mDateEffective.Year);
                            }

                            var packageDescription = "";
                            // Unlike the first two passes, this lookup has no package-ID-above-1
                            // test. A row here with package ID 1 can still get a detailed
                            // description.
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                            {
                                var iTransProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);

                                if (!packageInvoiceDescriptionModels.TryGetValue(T.mRateNameID,
                                    out var packageInvoiceDescriptionModel))
                                {
                                    packageInvoiceDescriptionModel =
                                        await PackageInvoiceDescription.LoadByRateNameID(T.mRateNameID);

                                    packageInvoiceDescriptionModels[T.mRateNameID] = packageInvoiceDescriptionModel;
                                }

                                if (SdhProductType.IsTypeNonAccommodation(iTransProductTypeID))
                                {
                                    var packageInvoiceDescriptionModelPID = packageInvoiceDescriptionModel.FirstOrDefault(
                                        item => item.ProductID == T.mProductID);

                                    if (packageInvoiceDescriptionModelPID != null)
                                    {
                                        packageDescription = packageInvoiceDescriptionModelPID.InvoiceDescription;
                                    }
                                    else
                                    {
                                        packageDescription = SdhProduct.GetProductName(T.mProductID);
                                    }
                                }
                                else
                                {
                                    var packageInvoiceDescriptionModelPT = packageInvoiceDescriptionModel.FirstOrDefault(
                                        item => (int) item.ProductTypeID == iTransProductTypeID);

                                    if (packageInvoiceDescriptionModelPT != null)
                                    {
                                        packageDescription = packageInvoiceDescriptionModelPT.InvoiceDescription;
                                    }
                                    else
                                    {
                                        packageDescription =
                                            SdhProductType.GetProductTypeNameFromProductTypeID(iTransProductTypeID);
                                    }
                                }

                            }

                            if (!string.IsNullOrEmpty(packageDescription))
                            {
                                theTransDescription += "<b>" + T.mLocalDescription + "</b><br>";
                                theTransDescription += packageDescription;
                            }
                            else
                            {
                                theTransDescription += T.mLocalDescription;
                            }
                        }
                        else
                        {
                            theTransDescription += T.mLocalDescription;
                        }
                    }
                    else
                    {
                        var packageDescription = "";
                        if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                        {
                            if (SdlCache.RateNames != null)
                            {
                                foreach (var rateNameModel in SdlCache.RateNames)
                                {
                                    if (rateNameModel.RateNameID != T.mRateNameID ||
                                        !rateNameModel.IsPackage ||
                                        string.IsNullOrEmpty(rateNameModel.PackageDetails))
                                    {
                                        continue;
                                    }

                                    packageDescription = rateNameModel.PackageDetails.Replace("\n", "<br>");

                                    break;
                                }
                            }
                        }

                        if (packageDescription.Length > 0)
                        {
                            theTransDescription += "<b>" + T.mLocalDescription + "</b><br>";
                            theTransDescription += packageDescription;
                        }
                        else
                        {
                            theTransDescription += T.mLocalDescription;
                        }

                    }

                    theTable += getTableData(theTransDescription, true, "left", 1);

                    // All five value cells show the row's own values, and levies are never merged
                    // in this pass.
                    theTable += getTableData(T.mQuantity.ToString(""), true, "center", 1);

                    theTable += getTableData(T.mUnitPrice.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);

                    theTable += getTableData(T.mTax.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);

                    theTable += getTableData(T.mAmount.CurrenceyFormat(mActiveVenue.CurrencySymbol), true, "right", 1);

                    // totalAmount is increased for every row in this pass, and again inside the
                    // expense branch. It does not feed the footer.
                    totalAmount += T.mAmount;

                    // A row with both a positive expense type and a positive payment type is
                    // counted only as an expense, because the expense test comes first.
                    if (T.mExpenseTypeID > 0)
                    {
                        totalExpenseAmount += T.mAmount - T.mTax;
                        totalExpenseTax += T.mTax;
                        totalAmount += T.mAmount;
                        expenseTotal += T.mAmount - T.mTax;
                    }
                    else if (T.mPaymentTypeID > 0)
                    {
                        // Payments add their net amount and tax to the payment sums, and their
                        // gross amount to paymentTotal.
                        totalPaymentAmount += T.mAmount - T.mTax;
                        totalPaymentTax += T.mTax;
                        paymentTotal += T.mAmount;
                    }

                    hasData = true;
                    theTable += "</tr>";
                }
            }

            // The footer tax figure is the first two passes' tax plus levy tax, added to expense
            // and payment tax. For example, 10.5 from an accommodation row plus 2 from a 22
            // expense taxed at 2 gives 12.5.
            totalOtherTax = totalExpenseTax + totalPaymentTax;
            theTotal = totalLevyTax + totalOtherTax;
            // Carrying on the example: 100 net accommodation, 20 net expense, 4.5 net levies and
            // 12.5 tax give 137 for totalAdjustedGroupAmount. packageTotal then adds the gross
            // payments to that.
            totalAdjustedGroupAmount = totalAdjustedPackageAmount + expenseTotal + leviesBreakdownSum +
                                       theTotal;
            packageTotal = totalAdjustedGroupAmount + paymentTotal;

            theTable += "<tr>";

            // The footer leaves the first three columns blank as one cell. It puts the label under
            // Unit Price and the tax total under the tax column, so it spans the same six columns
            // as the header.
            theTable +=
                $"<th colspan=\"3\" style=\"background-color:{backgroundColour}\"></th>";
            theTable +=
                $"<th style=\"background-color:{backgroundColour}; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">Total:</th>";
            theTable +=
                $"<th style=\"background-color:{backgroundColour}; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">{theTotal.CurrenceyFormat(mActiveVenue.CurrencySymbol)}</th>";
            // The grand total is not taken from the running sums. getTransactionTotal computes it
            // from pTrans and hideTaxColumn, so it can differ from the figures gathered above.
            theTable +=
                $"<th style=\"background-color:{backgroundColour}; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">{getTransactionTotal(pTrans, hideTaxColumn).CurrenceyFormat(mActiveVenue.CurrencySymbol)}</th>";
            theTable += "</tr>";
            theTable += "</tbody>";
            theTable += "</table>";
            // The result is a table fragment with no surrounding html or body, ready to be
            // inserted into a larger document.
            return theTable;
        }
    }
}
