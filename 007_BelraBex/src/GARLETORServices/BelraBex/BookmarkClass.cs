/*
 * Builds the transaction table of an invoice or receipt as one HTML string. getTransDetails first
 * picks the currency display through setCurrencyDisplay, then writes a header row and walks the
 * transaction list three times: product rows, expense rows, and a last pass over the remaining
 * rows, where payment rows appear only on payments-only document types. Running totals from those
 * passes, the levy list from getLeviesForSummarySection and the figure from getTransactionTotal
 * feed the sub-total, balance, summary, levy, tax and payments rows at the bottom. The number of
 * columns and what they hold depend on the instance fields mShowLocalRates and mShowForeignRates
 * and on settings in mActiveVenue. mPDFLayout is set to the invoice table layout while the method
 * runs and to the statement table layout just before it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using Infrastructure.Common.Constants;
using System.Web;

namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// Returns the HTML for the whole transaction table: a header row, the row sections, then
        /// the totals rows, all appended to one string in the order they appear on the page. pTrans
        /// must not be null, because the Any calls that come before the first null check use it
        /// unguarded and LINQ's Any throws on a null source. pRes is read when the levy-total
        /// decision in the closing block runs. pIsConf switches on the conference rules for package
        /// summaries and for levy totals.
        /// </summary>
        public async Task<string> getTransDetails(List<sTransDispInfo> pTrans, HTMLDocType pHTMLDocType, SdhReservationModel pRes, bool pIsConf)
        {
            // mPDFLayout is an instance field shared with the rest of the class. It holds the
            // invoice table value while the table is built, including across the awaited calls
            // below, and is set to the statement table value only at the end.
            mPDFLayout = (int)ConstClass.PrintDocumentType.InvoiceTable;
            // When a currency restriction is in force, the currency display is chosen from the
            // first transaction with a positive payment type, passing that payment type and its
            // account. When no transaction has one, -1 is passed for the payment type together
            // with the first transaction's account.
            if (mActiveVenue.EnforceCurrencyRestriction && pTrans != null && pTrans.Count > 0)
            {
                var payments = pTrans.FirstOrDefault(t => t.mPaymentTypeID > 0);
                if (payments.mPaymentTypeID > 0)
                     await setCurrencyDisplay(payments.mPaymentTypeID, pHTMLDocType, pRes, payments.mAccountID);
                else
                    await setCurrencyDisplay(-1, pHTMLDocType, pRes, pTrans[0].mAccountID);
            }
            else
            {
                // Reached when the restriction is off or the list is null or empty; -1 is passed
                // for both the payment type and the account.
                await setCurrencyDisplay(-1, pHTMLDocType, pRes, -1);
            }

            // Holds the white background colour written into every header cell style below, so
            // changing it recolours every th cell of the table.
            var mWriteOutBuffer = "#ffffff";
            // True only for the two payments-only document types. It reverses which rows appear
            // where: the product loop then skips payment rows, the last loop then admits them, and
            // the Payments row in the closing block is left out.
            var includePayments = pHTMLDocType == HTMLDocType.ReceiptPaymentsOnly || pHTMLDocType == HTMLDocType.InvPaymentsOnly;

            // anyLevies and anyTax record whether any transaction has a non-zero levy or tax
            // amount. Because Any throws on a null list, a null pTrans fails here.
            var anyLevies = pTrans.Any(t => t.mLevies != 0);

            var anyTax = pTrans.Any(t => t.mTax != 0);


            // A fixed table layout makes the renderer size the columns from the header widths
            // below rather than from cell content.
            var getTransDetailsStr = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/  width:100%\">";

            getTransDetailsStr += "<tbody>";

            //Header Line for table
            getTransDetailsStr += "<tr>";
            
            // With local rates shown, the header has four local columns: Date 12%, Description
            // 40%, Price Excl 20% and Price Incl 20%. Otherwise it has three: Date 12%,
            // Description 60% and a blank 18%. Every data row below writes the matching number of
            // cells under the same flag, so this branch and the row branches must change together.
            if (mShowLocalRates) //SLVM-219 Hide Local Level
            {
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:12%\">" + "Date" + "</th>";
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:40%\">" + "Description" + "</th>";
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:20%\">" + "Price(Excl.)" + "</th>";
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:20%\">" + "Price (Incl.)" + "</th>";
            }
            else
            {
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:12%\">" + "Date" + "</th>";
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom: solid; width:60%\">" + "Description" + "</th>";
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:18%\">" + "&nbsp" + "</th>";
            }

            // The last header column is written in both cases. It carries the currency code looked
            // up for mResCurrencyInfo's currency number when foreign currency is active and
            // foreign rates are shown, and is an empty 0% column otherwise. Each data row adds one
            // cell for it.
            if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:20%\">" + GarletorCache.CurrencyCodes.GetCode(mResCurrencyInfo.CurrencyNumber) + "</th>";
            else
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom: solid; width:0%\">" + "" + "</th>";
            // Closes the header row before the running totals are set up.
            getTransDetailsStr += "</tr>";
            // Running totals. The tot* values are added to only in the expense loop, the *New
            // values only in the last loop, and the balance*Summary values only in the product
            // loop.
            var totProductsExcl = (decimal)0;
            var totLeviesExcl = (decimal)0;
            var totProductsIncl = (decimal)0;
            var totTax = (decimal)0;
            var balanceExclSummary = (decimal)0;
            var balanceInclSummary = (decimal)0;
            var balanceTaxSummary = (decimal)0;
            var totProductsExclNew = (decimal)0;
            var totTaxNew = (decimal)0;
            var totProductsInclNew = (decimal)0;

            // Grand totals for the closing rows. The Accom set feeds the tax and closing Sub-Total
            // rows, and the Expense set collects the combined loop totals plus any levy amounts.
            // Most of the Currency set is derived after the loops, but overalCurrencyExclTotal is
            // added to directly by the last loop.
            var overalAccomExclTotal = (decimal)0;
            var overalAccomTaxTotal = (decimal)0;
            var overalAccomTotal = (decimal)0;

            var overalExpenseExclTotal = (decimal)0;
            var overalExpenseTaxTotal = (decimal)0;
            var overalExpenseTotal = (decimal)0;

            var overalCurrencyExclTotal = (decimal)0;
            var overalCurrencyTaxTotal = (decimal)0;
            var overalCurrencyTotal = (decimal)0;

            var paymentsTotal = (decimal)0;
            // Set by each product row written in the first loop and by each levy row. It gates the
            // separator row and the whole closing block of tax, Sub-Total, Payments and final
            // Balance rows, but not the first Balance row.
            var dataFound = false;
            // Set by any expense row or last-loop row. Together with ShowSubTotals it decides
            // whether the second Sub-Total row is written.
            var showPaymentSectionHeading = false;

            // Only conference documents use this setting. It is true when the conference invoice
            // setup's summarise-by value is negative, and false for every other document.
            var packagesSummarizedByDay = pIsConf ? mActiveVenue.ConfInvoiceSetup.ConfPackagesSummariseBy < 0 : false;
            // Overwritten for each row written by the expense and last loops, so after them it
            // reflects the last such row. The levy-total decision in the closing block reads that
            // final value.
            var packagesSummarizedByRate = false;
            // True when the venue does not summarise packages. It is used only in negated form
            // inside the description test of each loop.
            var isStandardSummary = !mActiveVenue.InvoiceSummarisePackages;
            // Set per product row in the first loop. A packaged row sets it to true and the
            // non-summary branch sets it to false, while an unpackaged row in the summary branch
            // leaves it unchanged. After the loop it holds the state left by the last such row.
            var isSummarize = false;
            // Sum of exclusive levy amounts (levies less levy taxes) over product rows that were
            // not summarised. Only whether it is zero matters, at the levy-total decision in the
            // closing block.
            var levyExSum = (decimal)0;

            //Check if there are Accommodation in the collection
            var anyAccoms = pTrans != null ? pTrans.Any(T => SdhProduct.IsAccommodation(T.mProductID)) : false;

            // Filled after the product loop from getLeviesForSummarySection and written as bold
            // rows after the summary lines. It stays empty when pTrans is null.
            List<Levy> levies = new List<Levy>();

            if (pTrans != null)
            {
                // One loaded month-rate set is kept across rows. It is reloaded only when the
                // row's package id differs from the rate name id of the first loaded rate value.
                // The month and year of a later row are not compared, so later rows of the same
                // package reuse the first load.
                var tmpMonthRates = new SdhMonthRatesModel();
                levyExSum = (decimal)0;
                foreach (var T in pTrans)
                {
                    // Product rows only. Rows without a positive product id are left to the later
                    // loops. On payments-only documents, payment rows are skipped here because the
                    // last loop lists them.
                    if (T.mProductID <= 0 || (includePayments && T.mPaymentTypeID > 0))
                        continue;
                    getTransDetailsStr += "<tr>";

                    //1st column in row
                    getTransDetailsStr += getTableData(T.mDateEffectiveShort, true, "left", 1);

                    var description = "";
                    // && binds tighter than ||, so the summary branch is taken when
                    // InvoiceStandardSummary is on. It is also taken when the package id is
                    // non-negative and the document is either a conference one or at a venue that
                    // summarises packages. For example, a non-conference invoice at a venue with
                    // both settings off takes the else branch, which shows rate package details
                    // instead.
                    if (T.mPackageID >= 0 && !(!pIsConf & isStandardSummary) || mActiveVenue.InvoiceStandardSummary)
                    {
                        // Package id 0 keeps the plain description. A positive id uses that
                        // package's month rates for the row's month and year before any breakdown
                        // is built.
                        if (T.mPackageID > 0)
                        {
                            if (tmpMonthRates.mRateVals == null || tmpMonthRates.mRateVals[0].mRateNameID != T.mPackageID)
                            {
                                tmpMonthRates = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                            }
                            var brokenDownText = "";
                            // Only packages with an id above 1 get a breakdown line here, and only
                            // when mayShowPackageDetails allows it for the document type. The
                            // expense and last loops test the levy id instead of this id.
                            if (T.mPackageID > 1 && mayShowPackageDetails(pHTMLDocType))
                            {
                                //determine what productType of this transaction
                                var transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);
                                // The descriptions come from the month rates kept in
                                // tmpMonthRates, so the breakdown text depends on which package
                                // and month were last loaded.
                                var mPackageDescs = tmpMonthRates.PackageInvoiceDescriptions;

                                if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                {
                                    //if there is a record in PackageInvoiceDescriptions that match:
                                    //    MonthRateID
                                    //    ProductID and
                                    //    Use the description
                                    //else:
                                    //    Check if there is a record  in [PACKAGEINVOICEDESCRIPTIONS] that match
                                    //    ProductID = 0 and
                                    //    ProductTypeID = [Transaction.ProductID - ProductType]

                                    var desc = mPackageDescs.FirstOrDefault(p => p.RateNameID == T.mRateNameID && (p.ProductID == T.mProductID || p.ProductID == 0 && p.ProductTypeID == transProductTypeID));
                                    // A non-accommodation row uses the first description that
                                    // matches the row's rate name and either matches the row's
                                    // product or is a product-type-wide entry (product 0) for the
                                    // row's product type. With no match, the product name is
                                    // shown.
                                    if (desc != null)
                                        brokenDownText = desc.InvoiceDescription;
                                    else
                                        brokenDownText = SdhProduct.GetProductName(T.mProductID);
                                }
                                else
                                {
                                    // Accommodation-type rows match on product type alone,
                                    // ignoring rate name and product, and fall back to the product
                                    // type name.
                                    var desc = mPackageDescs.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
                                    if (desc != null)
                                        brokenDownText = desc.InvoiceDescription;
                                    else
                                        brokenDownText = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                }
                            }

                            // With breakdown text, the cell shows the transaction description in
                            // bold, then a line break, then the breakdown. Both strings are
                            // inserted into the HTML as they are.
                            if (!string.IsNullOrEmpty(brokenDownText))
                            {
                                description = "<b>" + T.mDescription + "</b><br>";
                                description += brokenDownText;
                            }
                            else
                                description += T.mDescription;
                            
                            isSummarize = true;
                        }
                        else
                            description += T.mDescription;
                    }
                    else
                    {
                        var packageRateName = "";
                        // Outside the summary branch, a package's free-text details can be shown
                        // under the description. The first cached rate name that has the row's
                        // rate name id, is marked as a package and has non-empty details is used,
                        // and its newlines are turned into br tags for HTML.
                        if (mayShowPackageDetails(pHTMLDocType))
                        {
                            if (GarletorCache.RateNames != null)
                            {
                                foreach (var r in GarletorCache.RateNames)
                                {
                                    if (r.RateNameID == T.mRateNameID && r.IsPackage && !string.IsNullOrEmpty(r.PackageDetails))
                                    {
                                        packageRateName = r.PackageDetails.Replace("\n", "<br>");
                                        break;
                                    }
                                }
                            }
                        }
                        // When details were found, the cell shows the bold description plus the
                        // details; otherwise it shows the plain description.
                        if (packageRateName.Length > 0)
                        {
                            description = "<b>" + T.mDescription + "</b><br>";
                            description += packageRateName;
                        }
                        else
                        {
                            description += T.mDescription;
                        }

                        isSummarize = false;
                    }

                    // The local columns show the exclusive price as amount less tax and the
                    // inclusive price as amount plus levies, so mAmount is treated as
                    // tax-inclusive and levy-exclusive. Example: amount 115, tax 15 and levies 5
                    // give 100 and 120.
                    if (mShowLocalRates)
                    {
                        getTransDetailsStr += getTableData(description, true, "left", 1);
                        getTransDetailsStr += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount - T.mTax), true, "right", 1);
                        getTransDetailsStr += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount + T.mLevies), true, "right", 1);
                    }
                    else
                    {
                        // Without local rates, the row has the description and a blank cell,
                        // matching the three-column header.
                        getTransDetailsStr += getTableData(description, true, "left", 1);
                        getTransDetailsStr += getTableData("&nbsp;", false, "left", 1);
                    }

                    // The foreign column converts the same levy-inclusive amount through
                    // getExchangeValue. Otherwise an empty cell keeps the column count equal to
                    // the header's.
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        getTransDetailsStr += getTableData(getExchangeValue(T.mAmount + T.mLevies, false), true, "right", 1);
                    }
                    else
                    {
                        getTransDetailsStr += getTableData("", false, "right", 1);
                    }

                    // Accumulates the balance*Summary values for each row. The two additions to
                    // balanceTaxSummary together add levies plus tax, because the levy tax is
                    // subtracted and then added back. Example: levies 5, levy taxes 1 and tax 15
                    // add 4 and then 16, 20 in all.
                    balanceExclSummary = balanceExclSummary + (T.mAmount - T.mTax);
                    balanceTaxSummary = balanceTaxSummary + (T.mLevies - T.mLevyTaxes);
                    balanceInclSummary = balanceInclSummary + (T.mAmount + T.mLevies);
                    balanceTaxSummary = balanceTaxSummary + (T.mTax + T.mLevyTaxes);

                    // Only rows left unsummarised contribute levies here. A non-zero total later
                    // keeps totLeviesExcl and totTax from being added into the expense totals.
                    if (!isSummarize)
                        levyExSum = levyExSum + (T.mLevies - T.mLevyTaxes);

                    dataFound = true;
                    //Complete entire line
                    getTransDetailsStr += "</tr>";
                    description = null;
                }

                // Levies are gathered from the whole list with the same conference and
                // payments-only flags, whether or not any product row was written.
                levies = getLeviesForSummarySection(pTrans, pIsConf, includePayments);
                if (dataFound)
                {
                    // With ShowSubTotals, the product section closes with a Sub-Total row showing
                    // totProductsExcl and totProductsIncl as they stand at this point. With local
                    // rates it has a blank, the label and two amount cells; otherwise it has a
                    // two-column blank and the label, matching the header width.
                    if (mActiveVenue.ShowSubTotals)
                    {
                        //Total Line for Prices
                        getTransDetailsStr += "<tr>";

                        if (mShowLocalRates)
                        {
                            getTransDetailsStr += "<th colspan=\"1\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                            getTransDetailsStr += "<th style=\"text-align:right; background-color:" + mWriteOutBuffer + "\">Sub-Total</th>";
                            getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + GarletorCache.FormatToCurrencyString(totProductsExcl) + "</th>";
                            getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + GarletorCache.FormatToCurrencyString(totProductsIncl) + "</th>";
                        }
                        else
                        {
                            getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                            getTransDetailsStr += "<th style=\"text-align:right; background-color:" + mWriteOutBuffer + "\">Sub-Total</th>";
                        }
                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(totProductsIncl, false) + "</th>";
                        }
                        else
                        {
                            getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                        }
                        getTransDetailsStr += "</tr>";
                    }
                    else
                    {
                        // Without sub-totals, an empty row is written in place of the Sub-Total
                        // row.
                        getTransDetailsStr += "<tr>";
                        getTransDetailsStr += "</tr>";
                    }

                    //3. Empty row as seperator
                    if (dataFound)
                    {
                        // A blank separator row follows the product section.
                        getTransDetailsStr += "<tr>";
                        getTransDetailsStr += getTableData("&nbsp;", false, "left", 5);
                        getTransDetailsStr += "</tr>";
                    }
                }
            }

            if (pTrans != null)
            {
                // The expense loop keeps its own month-rate cache, starting empty, so its first
                // packaged row in the summary branch loads the month rates again.
                var tmpMonthRates = new SdhMonthRatesModel();
                foreach (var T in pTrans)
                {
                    //4. Show expenses
                    if (T.mExpenseTypeID > 0)
                    {
                        // Only rows with a positive expense type are written here, whatever their
                        // product or payment ids.
                        getTransDetailsStr += "<tr>";
                        if (T.mExpenseTypeID > 0)
                            getTransDetailsStr += getTableData(T.mDateEffectiveShort, true, "left", 1);


                        var description = "";
                        // Same branch test as the product loop. Here it also records
                        // packagesSummarizedByRate for the row, which the levy-total decision
                        // reads after all the loops.
                        if (T.mPackageID >= 0 && !(!pIsConf & isStandardSummary) || mActiveVenue.InvoiceStandardSummary)
                        {
                            packagesSummarizedByRate = true;
                            if (T.mPackageID > 0)
                            {
                                if (tmpMonthRates.mRateVals == null || tmpMonthRates.mRateVals[0].mRateNameID != T.mPackageID)
                                {
                                    tmpMonthRates = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                                }
                                var brokenDownText = "";
                                // Breakdown text is looked up only when details may be shown for
                                // the document type and the row is not a levy row. Unlike the
                                // product loop, package id 1 is not excluded.
                                if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    //determine what productType of this transaction
                                    var transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);

                                    var mPackageDescs = tmpMonthRates.PackageInvoiceDescriptions;
                                    if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                    {
                                        //if there is a record in PackageInvoiceDescriptions that match:
                                        //    MonthRateID
                                        //    ProductID and
                                        //    Use the description
                                        //else:
                                        //    Check if there is a record  in [PACKAGEINVOICEDESCRIPTIONS] that match
                                        //    ProductID = 0 and
                                        //    ProductTypeID = [Transaction.ProductID - ProductType]

                                        var desc = mPackageDescs.FirstOrDefault(p => p.RateNameID == T.mRateNameID && (p.ProductID == T.mProductID || p.ProductID == 0 && p.ProductTypeID == transProductTypeID));
                                        if (desc != null)
                                            brokenDownText = desc.InvoiceDescription;
                                        else
                                            brokenDownText = SdhProduct.GetProductName(T.mProductID);
                                    }
                                    else
                                    {
                                        var desc = mPackageDescs.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
                                        if (desc != null)
                                            brokenDownText = desc.InvoiceDescription;
                                        else
                                            brokenDownText = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                    }
                                }

                                if (!string.IsNullOrEmpty(brokenDownText))
                                {
                                    description = "<b>" + T.mDescription + "</b><br>";
                                    description += brokenDownText;
                                }
                                else
                                    description += T.mDescription;
                            }
                            else
                                description += T.mDescription;
                        }
                        else
                        {
                            packagesSummarizedByRate = false;
                            var excludePackageRate = "";
                            // Outside the summary branch, the package details come from the cached
                            // rate names the same way as in the product loop, and are again
                            // skipped for levy rows.
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                            {
                                if (GarletorCache.RateNames != null)
                                {
                                    foreach (var r in GarletorCache.RateNames)
                                    {
                                        if (r.RateNameID == T.mRateNameID && r.IsPackage && !string.IsNullOrEmpty(r.PackageDetails))
                                        {
                                            excludePackageRate = r.PackageDetails.Replace("\n", "<br>");
                                            break;
                                        }
                                    }
                                }
                            }

                            if (excludePackageRate.Length > 0)
                            {
                                description = "<b>" + T.mDescription + "</b><br>";
                                description += excludePackageRate;
                            }
                            else
                            {
                                description += T.mDescription;
                            }
                        }

                        // Expense rows show the amount less tax and the plain amount; levies are
                        // not added here, unlike on product rows.
                        if (mShowLocalRates)
                        {
                            getTransDetailsStr += getTableData(description, true, "left", 1);
                            getTransDetailsStr += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount - T.mTax), true, "right", 1);
                            getTransDetailsStr += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount), true, "right", 1);
                        }
                        else
                        {
                            getTransDetailsStr += getTableData(description, true, "left", 1);
                            getTransDetailsStr += getTableData("&nbsp;", false, "left", 1);
                        }

                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            getTransDetailsStr += getTableData(getExchangeValue(T.mAmount, false), true, "right", 1);
                        }
                        else
                        {
                            getTransDetailsStr += getTableData("", false, "right", 1);
                        }

                        // Expense rows feed the tot* totals. totLeviesExcl receives the same
                        // exclusive amount as totProductsExcl and is added to nowhere else, so the
                        // two stay equal. The Sales Excl and Expenses Excl summary rows show these
                        // two values.
                        totProductsExcl += (T.mAmount - T.mTax);
                        totTax += T.mTax;
                        totProductsIncl += T.mAmount;
                        totLeviesExcl += (T.mAmount - T.mTax);
                        showPaymentSectionHeading = true;
                        //Complete entire line
                        getTransDetailsStr += "</tr>";
                        description = null;
                    }
                }
            }


            //5. Show payments **************************************************************
            if (pTrans != null)
            {
                // The last loop has its own empty month-rate cache, like the expense loop.
                var tmpMonthRates = new SdhMonthRatesModel();
                foreach (var T in pTrans)
                {
                    // Expense, adjustment, currency exchange, levy and ledger journal rows are
                    // excluded. Rows are not filtered on product id here.
                    if (T.mExpenseTypeID > 0 || T.mAdjustmentID > 0 || T.mCurrencyExchangeID > 0 || T.mLevyID > 0 || T.mLedgerJournalID > 0)
                        continue;

                    // Payment rows appear here only on payments-only documents, the reverse of the
                    // product loop's test.
                    if (!includePayments && T.mPaymentTypeID > 0)
                        continue;

                    getTransDetailsStr += "<tr>";

                    // Payment rows are dated by their bank date; other rows are dated by their
                    // effective date.
                    if (T.mPaymentTypeID > 0)
                        //Show bank Date if it Exists
                        getTransDetailsStr += getTableData(T.mBankDateShort, true, "left", 1);
                    else
                        getTransDetailsStr += getTableData(T.mDateEffectiveShort, true, "left", 1);

                    var description = "";
                    // Uses the same description rules as the expense loop, including recording
                    // packagesSummarizedByRate for each row.
                    if (T.mPackageID >= 0 && !(!pIsConf & isStandardSummary) || mActiveVenue.InvoiceStandardSummary)
                    {
                        packagesSummarizedByRate = true;
                        if (T.mPackageID > 0)
                        {
                            if (tmpMonthRates.mRateVals == null || tmpMonthRates.mRateVals[0].mRateNameID != T.mPackageID)
                            {
                                tmpMonthRates = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                            }
                            var brokenDownText = "";
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                            {
                                //determine what productType of this transaction
                                var transProductTypeID = SdhProduct.GetProductTypeID(T.mProductID);

                                var mPackageDescs = tmpMonthRates.PackageInvoiceDescriptions;

                                if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                {
                                    //if there is a record in PackageInvoiceDescriptions that match:
                                    //    MonthRateID
                                    //    ProductID and
                                    //    Use the description
                                    //else:
                                    //    Check if there is a record  in [PACKAGEINVOICEDESCRIPTIONS] that match
                                    //    ProductID = 0 and
                                    //    ProductTypeID = [Transaction.ProductID - ProductType]

                                    var desc = mPackageDescs.FirstOrDefault(p => p.RateNameID == T.mRateNameID && (p.ProductID == T.mProductID || p.ProductID == 0 && p.ProductTypeID == transProductTypeID));
                                    if (desc != null)
                                        brokenDownText = desc.InvoiceDescription;
                                    else
                                        brokenDownText = SdhProduct.GetProductName(T.mProductID);
                                }
                                else
                                {
                                    var desc = mPackageDescs.FirstOrDefault(p => p.ProductTypeID == transProductTypeID);
                                    if (desc != null)
                                        brokenDownText = desc.InvoiceDescription;
                                    else
                                        brokenDownText = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                }
                            }


                            if (!string.IsNullOrEmpty(brokenDownText))

                            {
                                description = "<b>" + T.mDescription + "</b><br>";
                                description += brokenDownText;
                            }
                            else
                                description += T.mDescription;
                        }
                        else
                            description += T.mDescription;
                    }
                    else
                    {
                        packagesSummarizedByRate = false;
                        var packageRateName = "";
                        if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                        {
                            if (GarletorCache.RateNames != null)
                            {
                                foreach (var r in GarletorCache.RateNames)
                                {
                                    if (r.RateNameID == T.mRateNameID && r.IsPackage && !string.IsNullOrEmpty(r.PackageDetails))
                                    {
                                        packageRateName = r.PackageDetails.Replace("\n", "<br>");
                                        break;
                                    }
                                }
                            }
                        }

                        if (packageRateName.Length > 0)
                        {
                            description = "<b>" + T.mDescription + "</b><br>";
                            description += packageRateName;
                        }
                        else
                        {
                            description += T.mDescription;
                        }
                    }


                    // Amounts are shown as in the expense loop: the amount less tax and the plain
                    // amount.
                    if (mShowLocalRates)
                    {
                        getTransDetailsStr += getTableData(description, true, "left", 1);
                        getTransDetailsStr += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount - T.mTax), true, "right", 1);
                        getTransDetailsStr += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount), true, "right", 1);
                    }
                    else
                    {
                        getTransDetailsStr += getTableData(description, true, "left", 1);
                        getTransDetailsStr += getTableData("&nbsp;", false, "left", 1);
                    }

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        getTransDetailsStr += getTableData(getExchangeValue(T.mAmount, false), true, "right", 1);
                    }
                    else
                    {
                        getTransDetailsStr += getTableData("", false, "right", 1);
                    }

                    // These rows feed the *New totals and overalCurrencyExclTotal, which is
                    // therefore the exclusive total of this loop alone.
                    totProductsExclNew += (T.mAmount - T.mTax);
                    totTaxNew += T.mTax;
                    totProductsInclNew += T.mAmount;
                    overalCurrencyExclTotal += (T.mAmount - T.mTax);
                    showPaymentSectionHeading = true;
                    //Complete entire line
                    getTransDetailsStr += "</tr>";
                    description = null;
                }
            }
            // Show Payment Sub-Total
            overalCurrencyTaxTotal = (totTax + totTaxNew);
            // overalCurrencyTotal adds the inclusive totals of the expense loop and this loop. It
            // appears in the Sub-Total row below and again in the Payments row of the closing
            // block.
            overalCurrencyTotal = (totProductsIncl + totProductsInclNew);
            // The second Sub-Total row appears only when an expense or last-loop row was written
            // and the venue shows sub-totals. Its local columns pair overalCurrencyExclTotal (last
            // loop only) with overalCurrencyTotal (both loops).
            if (showPaymentSectionHeading && mActiveVenue.ShowSubTotals)
            {
                getTransDetailsStr += "<tr>";

                if (mShowLocalRates)
                {
                    getTransDetailsStr += "<th colspan=\"1\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    getTransDetailsStr += "<th colspan=\"1\" style=\"font-style: bold; text-align:right; background-color:" + mWriteOutBuffer + "\">Sub-Total</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + GarletorCache.FormatToCurrencyString(overalCurrencyExclTotal) + "</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + GarletorCache.FormatToCurrencyString(overalCurrencyTotal) + "</th>";
                }
                else
                {
                    getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    getTransDetailsStr += "<th style=\"font-style: bold; text-align:right; background-color:" + mWriteOutBuffer + "\">Sub-Total</th>";
                }

                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(overalCurrencyTotal, false) + "</th>";
                }
                else
                {
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                }
                getTransDetailsStr += "</tr>";
            }
            else
            {
                // An empty row stands in when this Sub-Total row is not written.
                getTransDetailsStr += "<tr>";
                getTransDetailsStr += "</tr>";
            }

            //Net all income and expenses together
            overalExpenseExclTotal = (totProductsExcl + totProductsExclNew);
            // The overalExpense* values combine the expense-loop and last-loop totals. The
            // exclusive and tax parts can still grow from levy rows and from the levy-total
            // decision in the closing block.
            overalExpenseTaxTotal = (totTax + totTaxNew);
            overalExpenseTotal = (totProductsIncl + totProductsInclNew);
            //6. Invoice balances line
            getTransDetailsStr += "<tr>";

            // The first Balance row is written whatever dataFound holds. Its amount comes from
            // getTransactionTotal over the full list rather than from the running totals. The same
            // call is made again for the foreign column and for the final Balance row.
            if (mShowLocalRates)
            {
                getTransDetailsStr += "<th colspan=\"2\" style=\"border-top: solid;\" background-color:" + mWriteOutBuffer + "\">" + "</th>";
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid; border-bottom: solid;\">" + "Balance" + "</th>";
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid; border-bottom: solid;\">" + GarletorCache.FormatToCurrencyString(getTransactionTotal(pTrans, includePayments)) + "</th>";
            }
            else
            {
                getTransDetailsStr += "<th colspan=\"2\" style=\"border-top: solid;\" background-color:" + mWriteOutBuffer + "\">" + "</th>";
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid; border-bottom: solid;\">" + "Balance" + "</th>";
            }

            if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
            {
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid; border-bottom: solid;\">" + getExchangeValue(getTransactionTotal(pTrans, includePayments), false) + "</th>";
            }
            else
            {
                getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
            }
            getTransDetailsStr += "</tr>";
            // With ShowSummary, two lines follow: Sales Excl with totProductsExcl and Expenses
            // Excl with totLeviesExcl. Each is converted for the foreign column when that column
            // is shown.
            if (mActiveVenue.ShowSummary)
            {
                //7. Summary line Income
                getTransDetailsStr += "<tr>";
                if (mShowLocalRates)
                {
                    getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + "Sales Excl" + "</th>";

                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + GarletorCache.FormatToCurrencyString(totProductsExcl) + "</th>";
                }
                else
                {
                    getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + "Sales Excl" + "</th>";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(totProductsExcl, false) + "</th>";
                }
                else
                {
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                }
                getTransDetailsStr += "</tr>";

                //8. Summary line Expenses

                getTransDetailsStr += "<tr>";
                // In the local layout, the Expenses label spans two columns after a one-column
                // blank. That keeps the same three-column width as the two-column blank plus label
                // used in the other rows.
                if (mShowLocalRates)
                {
                    getTransDetailsStr += "<th colspan=\"1\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + "Expenses Excl" + "</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + GarletorCache.FormatToCurrencyString(totLeviesExcl) + "</th>";
                }
                else
                {
                    getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + "Expenses Excl" + "</th>";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(totLeviesExcl, false) + "</th>";
                }
                else
                {
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                }
                getTransDetailsStr += "</tr>";
            }

            // Each summary levy becomes a bold row with the levy name from SdhLevies and the levy
            // tax as an unformatted string. With local rates the row also has the formatted levy
            // amount.
            if (pTrans != null && levies.Count > 0)
            {
                foreach (var T in levies)
                {
                    getTransDetailsStr += "<tr style=\"font-weight: bold;\">";

                    if (mShowLocalRates)
                    {
                        getTransDetailsStr += getTableData("&nbsp;", false, "right", 1);
                        getTransDetailsStr += getTableData2(SdhLevies.GetLevyName(T.LevyID), false, "right", 2);
                        getTransDetailsStr += getTableData("" + T.LevyTax, false, "right", 1);
                        getTransDetailsStr += getTableData(GarletorCache.FormatToCurrencyString(T.Amount), true, "right", 1);
                    }
                    else
                    {
                        getTransDetailsStr += getTableData2("&nbsp;", false, "right", 2);
                        getTransDetailsStr += getTableData(SdhLevies.GetLevyName(T.LevyID), false, "right", 1);
                        getTransDetailsStr += getTableData("" + T.LevyTax, false, "right", 1);
                    }
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        getTransDetailsStr += getTableData(getExchangeValue(T.Amount, false), true, "right", 1);
                    }
                    else
                    {
                        getTransDetailsStr += getTableData("", false, "right", 1);
                    }

                    // Levy amounts and levy tax are added into the expense totals only for
                    // non-conference documents that have no accommodation transaction anywhere in
                    // the list. Otherwise the levies are shown but do not change the totals.
                    if (!pIsConf && !anyAccoms)
                    {
                        overalExpenseExclTotal += T.Amount;
                        overalExpenseTaxTotal += T.LevyTax;
                    }
                    // A levy row counts as data, so the closing block appears even when the
                    // product loop wrote nothing.
                    dataFound = true;
                    getTransDetailsStr += "</tr>";
                }
            }

            // The closing block is written only when a product row or a levy row exists.
            if (dataFound)
            {
                // totLeviesExcl and totTax are added into the expense totals only when every
                // nested test passes. First, the last product row was not summarised or the venue
                // excludes levies from packages. Second, the venue is not summarising packages
                // with levies included, or the reservation's rate is not a package.
                if (!isSummarize || mActiveVenue.InvoiceExclLevyFromPackage)
                {
                    // IsPackage is asked about the reservation's rate name and custom rate, so
                    // pRes must be non-null whenever this branch runs.
                    var isPackage = await SdhRateName.IsPackage(pRes.RateNameID, pRes.CustomRateID);
                    if (!(GarletorCache.ActiveVenue.InvoiceSummarisePackages && !GarletorCache.ActiveVenue.InvoiceExclLevyFromPackage)
                        || !isPackage)
                    {
                        // Third, the document is not a conference one, or summary by day is on
                        // while the last expense or last-loop row was not summarised by rate.
                        // Finally, no unsummarised product row carried levies.
                        if ((!packagesSummarizedByRate && packagesSummarizedByDay)
                            || !pIsConf)
                        {
                            if (levyExSum == decimal.Zero)
                            {
                                overalExpenseExclTotal += totLeviesExcl;
                                overalExpenseTaxTotal += totTax;
                            }
                        }
                    }
                }
                // overalAccomExclTotal is the combined exclusive total of the expense and last
                // loops, before any levy additions.
                overalAccomExclTotal = (totProductsExcl + totProductsExclNew);
                // overalAccomTaxTotal starts at zero, so after this line it equals the tax of both
                // loops plus overalExpenseTaxTotal as it stands here.
                overalAccomTaxTotal += (totTax + totTaxNew) + overalExpenseTaxTotal;
                overalAccomTotal = overalExpenseExclTotal + overalAccomExclTotal + overalAccomTaxTotal;
                // The tax row, labelled with the default tax name, appears only for a positive tax
                // total. A zero or negative total leaves an empty row instead.
                if (overalAccomTaxTotal > decimal.Zero)
                {
                    getTransDetailsStr += "<tr>";
                    if (mShowLocalRates)
                    {
                        getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                        getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + SdhTaxes.GetDefaultTaxName() + "</th>";
                        getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + GarletorCache.FormatToCurrencyString(overalAccomTaxTotal) + "</th>";
                    }
                    else
                    {
                        getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                        getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + SdhTaxes.GetDefaultTaxName() + "</th>";
                    }

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\">" + getExchangeValue(overalAccomTaxTotal, false) + "</th>";
                    }
                    else
                    {
                        getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    }
                    getTransDetailsStr += "</tr>";
                }
                else
                {
                    getTransDetailsStr += "<tr>";
                    getTransDetailsStr += "</tr>";
                }
                // The closing Sub-Total row shows overalAccomTotal, which is the exclusive expense
                // total plus the combined exclusive total plus the tax total.
                getTransDetailsStr += "<tr>";
                if (mShowLocalRates)
                {
                    getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">Sub-Total</ th > ";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">" + GarletorCache.FormatToCurrencyString(overalAccomTotal) + "</th>";
                }
                else
                {
                    getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">Sub-Total</ th > ";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top: solid;\">" + getExchangeValue(overalAccomTotal, false) + "</th>";
                }
                else
                {
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                }
                getTransDetailsStr += "</tr>";



                // The Payments row repeats overalCurrencyTotal and is left out on payments-only
                // documents.
                if (!includePayments)
                {
                    getTransDetailsStr += "<tr>";
                    if (mShowLocalRates)
                    {
                        getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                        getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">Payments</ th > ";
                        getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + GarletorCache.FormatToCurrencyString(overalCurrencyTotal) + "</th>";
                    }
                    else
                    {
                        getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                        getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">Payments</ th > ";
                    }
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + getExchangeValue(overalCurrencyTotal, false) + "</th>";
                    }
                    else
                    {
                        getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    }
                    getTransDetailsStr += "</tr>";
                }

                //Final Balance at bottom
                getTransDetailsStr += "<tr>";
                // The final Balance row repeats the getTransactionTotal figure of the first
                // Balance row, in local currency and, when shown, in foreign currency.
                if (mShowLocalRates)
                {
                    getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + "Balance" + "</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + GarletorCache.FormatToCurrencyString(getTransactionTotal(pTrans, includePayments)) + "</th>";
                }
                else
                {
                    getTransDetailsStr += "<th colspan=\"2\" style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + "Balance" + "</th>";
                }

                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom: solid;\">" + getExchangeValue(getTransactionTotal(pTrans, includePayments), false) + "</th>";
                }
                else
                {
                    getTransDetailsStr += "<th style=\"background-color:" + mWriteOutBuffer + "\">" + "</th>";
                }
                getTransDetailsStr += "</tr>";

            }

            getTransDetailsStr += "</tbody>";
            getTransDetailsStr += "</table>";
            // Restores the statement table layout in the shared field that was set to the invoice
            // value at the start.
            mPDFLayout = (int)ConstClass.PrintDocumentType.StatementTable;

            // The caller receives one complete table element, from the opening table tag to its
            // closing tag.
            return getTransDetailsStr;
        }

    }
}
