/*
 * Builds the HTML line-item table for an invoice or voucher from a reservation's display
 * transactions. It first sets up the currency display, then writes an eight-column header. Rows
 * come from four passes over the same list: accommodation products, other products, levies grouped
 * by levy id, and payment or expense rows. One month-rate model and a cache of package invoice
 * descriptions are shared by the passes and live only for the call. Running sums collected along
 * the way feed the footer rows: net amount, tax per rate and invoice total, plus payments and
 * balance on documents that are not vouchers.
 */
namespace BelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;

    public partial class BookmarkClass
    {
        /// <summary>
        /// Returns the whole table as one HTML string. pAccID is used only when currency
        /// restriction is off or pTrans is null or empty; otherwise the account comes from the
        /// transactions. When pTrans is null, every row pass is skipped and only the header and
        /// footer rows are written. On vouchers, the levy and tax amounts inside each item's
        /// mTransacts are made negative on the objects themselves, so the caller's data changes
        /// too.
        /// </summary>
        public async Task<string> getTransactionsForDisplay(List<sTransDispInfo> pTrans, HTMLDocType pHTMLDocType, SdhReservationModel pRes, int pAccID, bool pIsConf)
        {
            // With currency restriction on and transactions present, the first transaction with a
            // positive payment type supplies both the payment type and the account. If no
            // transaction has one, -1 is passed with the first transaction's account. Otherwise -1
            // and pAccID are passed.
            if (this.mActiveVenue.EnforceCurrencyRestriction && pTrans != null && pTrans.Count > 0)
            {
                sTransDispInfo firstTrans = pTrans.FirstOrDefault(t => t.mPaymentTypeID > 0);
                if (firstTrans.mPaymentTypeID > 0)
                {
                    await this.setCurrencyDisplay(firstTrans.mPaymentTypeID, pHTMLDocType, pRes, firstTrans.mAccountID);
                }
                else
                {
                    await this.setCurrencyDisplay(-1, pHTMLDocType, pRes, pTrans[0].mAccountID);
                }
            }
            else
            {
                await this.setCurrencyDisplay(-1, pHTMLDocType, pRes, pAccID);
            }

            this.mPDFLayout = 3;

            // resCurNumber is the active venue's currency number; it sets the currency code only
            // when local rates are shown.
            int resCurNumber = GarletorCache.ActiveVenue.CurrencyNumber;

            string currencyCode;

            // The label must match how amounts are formatted. Every amount below goes through
            // getExchangeValue when mShowLocalRates is false and through getAmountString when it
            // is true. The code follows the same flag: it takes the reservation currency
            // (mResCurrencyInfo) in the first case and the venue currency in the second. Both
            // fields are read only after setCurrencyDisplay has completed.
            if (!this.mShowLocalRates)
            {
                currencyCode = GarletorCache.CurrencyCodes.GetCode(this.mResCurrencyInfo.CurrencyNumber);
            }
            else
            {
                currencyCode = GarletorCache.CurrencyCodes.GetCode(resCurNumber);
            }

            // Both voucher kinds share one path. They limit the payment/expense pass to expense
            // rows, force levy and tax amounts negative in the grouping pass, and end the footer
            // after the invoice total.
            bool isVoucher = pHTMLDocType == HTMLDocType.Voucher || pHTMLDocType == HTMLDocType.GuestVoucher;

            const string FONTCOLOR = "#000000";

            const string CELLBGCOLOR = "#ffffff";

            // The eight header widths add up to 100% (10+10+28+8+10+10+12+12), and table-layout
            // fixed holds the columns at those widths. Footer rows rely on this count: they span
            // the first seven columns with a label and put the value in the eighth.
            string sInv = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/ width:100%\">";

            sInv += "<tbody>";

            sInv += "<tr>";
            sInv += "<th style=\"background-color:" + CELLBGCOLOR + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:10%\"><span style=\"color:" + FONTCOLOR + "\">Date</span></th>";
            sInv += "<th style=\"background-color:" + CELLBGCOLOR + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:10%\"><span style=\"color:" + FONTCOLOR + "\">HS Code</span></th>";
            sInv += "<th style=\"background-color:" + CELLBGCOLOR + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:28%\"><span style=\"color:" + FONTCOLOR + "\">Description</span></th>";
            sInv += "<th style=\"background-color:" + CELLBGCOLOR + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:8%\"><span style=\"color:" + FONTCOLOR + "\">Qty</span></th>";
            sInv += "<th style=\"background-color:" + CELLBGCOLOR + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:10%\"><span style=\"color:" + FONTCOLOR + "\">Unit Price</span></th>";
            sInv += "<th style=\"background-color:" + CELLBGCOLOR + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:10%\"><span style=\"color:" + FONTCOLOR + "\">VAT Amnt</span></th>";
            sInv += "<th style=\"background-color:" + CELLBGCOLOR + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:12%\"><span style=\"color:" + FONTCOLOR + "\">Amnt Excl</span></th>";
            sInv += "<th style=\"background-color:" + CELLBGCOLOR + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:12%\"><span style=\"color:" + FONTCOLOR + "\">Amnt Incl</span></th>";
            sInv += "</tr>";

            // vatRateTotals sums tax per label such as "15% VAT". vatType, taxCategoryCodes,
            // levyDescs and levyDates are parallel lists. An entry is appended to all four
            // together, so index i in each describes the same levy line.
            Dictionary<string, decimal> vatRateTotals = new Dictionary<string, decimal>();
            List<SdhTransactionModel> vatType = new List<SdhTransactionModel>();
            List<string> taxCategoryCodes = new List<string>();
            List<string> levyDescs = new List<string>();
            List<string> levyDates = new List<string>();

            // These running totals are filled by the passes below. grandTotExcVat feeds the "Amnt
            // Excl VAT" footer row, and payTot feeds both the Total Payments row and the invoice
            // total.
            decimal totalAmount = 0;
            decimal totalTax = 0;
            decimal expEnTotExc = 0;
            decimal expTotExc = 0;
            decimal payTot = 0;
            decimal accTotExc = 0;
            decimal payTotExc = 0;
            decimal payTaxTot = 0;
            decimal expEnVatTot = 0;

            // isRowPresent is set by the product passes and the payment pass and is never cleared.
            // Each spacer row written after a pass therefore appears once any earlier row exists.
            bool isRowPresent = false;

            // showPackageDetsForMonthInPackageRow is false when ConfInvoiceSetup is null. Together
            // with conInvSummarise it picks the description branch in every pass. A positive
            // package id reaches the month-package branch only when both flags are true and
            // neither pIsConf nor InvoiceStandardSummary is set.
            bool showPackageDetsForMonthInPackageRow = this.mActiveVenue.ConfInvoiceSetup != null && this.mActiveVenue.ConfInvoiceSetup.ConfPackagesSummariseBy < 0;

            bool conInvSummarise = !this.mActiveVenue.InvoiceSummarisePackages;

            decimal totalLevyD = 0;
            decimal grandTotExcVat = 0;
            // grandTot comes from getTransactionTotal over the same list and voucher flag; it is
            // not rebuilt from the row amounts written below.
            decimal grandTot = this.getTransactionTotal(pTrans, isVoucher);

            SdhMonthRatesModel tmpMT = null;
            Dictionary<int, List<PackageInvoiceDescriptionModel>> packageInvDict = null;

            // Accommodation.
            if (pTrans != null)
            {
                // tmpMT and packageInvDict are shared by all three description-building passes and
                // dropped after them. The month-rate model is reloaded only when the package
                // changes, and invoice descriptions are loaded once per rate name.
                tmpMT = new SdhMonthRatesModel();
                packageInvDict = new Dictionary<int, List<PackageInvoiceDescriptionModel>>();

                // accommodation is true when any transaction is an accommodation product. For
                // conferences it decides, in the two product passes, whether levy taxes are kept
                // out of totalTax.
                var accommodation = pTrans.Any(T => SdhProduct.IsAccommodation(T.mProductID));

                // First pass: accommodation products only, written in list order.
                foreach (var t in pTrans)
                {
                    if (t.mProductID > 0 && SdhProduct.IsAccommodation(t.mProductID))
                    {
                        if (t.mProductID <= 0 && t.mLevyID <= 0)
                        {
                            continue;
                        }

                        sInv += "<tr>";
                        sInv += this.getTableData(t.mDateEffectiveShort, true, "left", 1);

                        string tmpServ = "";

                        // Tracing the description branches: a negative mPackageID fails this test
                        // and takes the plain branch below. An mPackageID of 0 or more takes this
                        // branch unless both summary flags are true and the document is neither a
                        // conference nor a standard summary. In that case 0 takes the plain branch
                        // and a positive id takes the month-package branch.
                        if (t.mPackageID >= 0 && (!(conInvSummarise && showPackageDetsForMonthInPackageRow) || pIsConf || this.mActiveVenue.InvoiceStandardSummary))
                        {
                            string packageDetails = "";

                            // Package details come from the first cached rate name that matches
                            // the row's rate name, is a package and has detail text. Levy rows,
                            // and documents for which mayShowPackageDetails is false, keep the
                            // plain description.
                            if (this.mayShowPackageDetails(pHTMLDocType) && t.mLevyID <= 0 && GarletorCache.RateNames != null)
                            {
                                foreach (var rateName in GarletorCache.RateNames)
                                {
                                    if (rateName.RateNameID == t.mRateNameID && rateName.IsPackage && !string.IsNullOrEmpty(rateName.PackageDetails))
                                    {
                                        // Newlines become <br> so multi-line details keep their
                                        // breaks inside the HTML cell.
                                        packageDetails = rateName.PackageDetails.Replace("\n", "<br>");
                                        break;
                                    }
                                }
                            }

                            // With details present, the description is bolded and the details
                            // follow on the next line of the cell.
                            if (packageDetails.Length > 0)
                            {
                                tmpServ += "<b>" + t.mDescription + "</b><br>";
                                tmpServ += packageDetails;
                            }
                            else
                            {
                                tmpServ += t.mDescription;
                            }
                        }
                        else if (t.mPackageID <= 0)
                        {
                            tmpServ += t.mDescription;
                        }
                        else
                        {
                            // build the description and loaded the month map information

                            if (tmpMT.mRateVals == null || tmpMT.mRateVals[0].mRateNameID != t.mPackageID)
                            {
                                // Reloads when nothing is cached yet or the cached rates belong to
                                // another package. The test compares only the package id, so later
                                // rows of the same package keep the month and year loaded for the
                                // first of them.
                                tmpMT = await SdhMonthRates.Load(t.mPackageID, t.mDateEffective.Month, t.mDateEffective.Year);
                            }

                            string tmpPackDesc = "";

                            // Package invoice descriptions apply only to package ids above 1, to
                            // non-levy rows, and to documents allowed by mayShowPackageDetails.
                            // Otherwise tmpPackDesc stays empty and the plain description is used.
                            if (t.mPackageID > 1 && this.mayShowPackageDetails(pHTMLDocType) && t.mLevyID <= 0)
                            {
                                var transProductTypeID = SdhProduct.GetProductTypeID(t.mProductID);

                                List<PackageInvoiceDescriptionModel> tmpPdm;

                                // do we have a PackageInvoiceDesc for this RateNameID?
                                if (!packageInvDict.TryGetValue(t.mRateNameID, out tmpPdm))
                                {
                                    // load up a list of PackageInvoiceDescriptions pertaining to this rate name

                                    tmpPdm = await PackageInvoiceDescription.LoadByRateNameID(t.mRateNameID);

                                    // Stored under the rate name so later rows, in this pass or
                                    // the next two, reuse the list instead of loading it again.
                                    packageInvDict[t.mRateNameID] = tmpPdm;
                                }

                                // is non-accommodation with multiple product types?
                                if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                {
                                    // is there a PackageInvoiceDescription for this particular product?
                                    var tmpPid = tmpPdm.FirstOrDefault(pid => pid.ProductTypeID == 0 && pid.ProductID == t.mProductID);
                                    // A non-accommodation product type needs an entry tied to this
                                    // exact product, marked by ProductTypeID 0. Without one, the
                                    // product's own name is shown.
                                    if (tmpPid != null)
                                    {
                                        tmpPackDesc = tmpPid.InvoiceDescription;
                                    }
                                    else
                                    {
                                        tmpPackDesc = SdhProduct.GetProductName(t.mProductID);
                                    }
                                }
                                else
                                {
                                    // what product type id are we dealing with?
                                    // find the match for the PackageInvoiceDescription
                                    var tmpPid = tmpPdm.FirstOrDefault(pid => pid.ProductTypeID == transProductTypeID);
                                    // Other product types match on the type itself and fall back
                                    // to the product type's name.
                                    if (tmpPid != null)
                                    {
                                        tmpPackDesc = tmpPid.InvoiceDescription;
                                    }
                                    else
                                    {
                                        tmpPackDesc = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                    }
                                }
                            }

                            // Same layout as package details: the bold description, then the
                            // package line beneath it.
                            if (!string.IsNullOrEmpty(tmpPackDesc))
                            {
                                tmpServ += "<b>" + t.mDescription + "</b><br>";
                                tmpServ += tmpPackDesc;
                            }
                            else
                            {
                                tmpServ += t.mDescription;
                            }
                        }

                        // The product's ESDGoodsCode fills the HS Code column. An unknown product
                        // gets an empty model, so the cell is still written.
                        var tmpRateN = SdhProduct.GetProduct(t.mProductID);

                        if (tmpRateN == null)
                        {
                            tmpRateN = new SdhProductModel();
                        }

                        // add description

                        sInv += this.getTableData(tmpRateN.ESDGoodsCode, true, "left", 1);

                        sInv += this.getTableData(tmpServ, true, "left", 1);

                        // add the qty

                        sInv += this.getTableData("1", true, "center", 1);

                        // add the others

                        if (!this.mShowLocalRates)
                        {
                            // Each row writes four money columns: unit price = amount, VAT = tax,
                            // excluding = amount minus tax, including = amount. For example,
                            // amount 115 with tax 15 gives 115, 15, 100, 115. Quantity is always
                            // 1, so the unit price and the including total are equal.
                            sInv += this.getTableData(this.getExchangeValue(t.mAmount, false), true, "right", 1);
                            sInv += this.getTableData(this.getExchangeValue(t.mTax, false), true, "right", 1);
                            sInv += this.getTableData(this.getExchangeValue(t.mAmount - t.mTax, false), true, "right", 1);
                            sInv += this.getTableData(this.getExchangeValue(t.mAmount, false), true, "right", 1);
                        }
                        else
                        {
                            sInv += this.getTableData(this.getAmountString(t.mAmount, false, false), true, "right", 1);
                            sInv += this.getTableData(this.getAmountString(t.mTax, false, false), true, "right", 1);
                            sInv += this.getTableData(this.getAmountString(t.mAmount - t.mTax, false, false), true, "right", 1);
                            sInv += this.getTableData(this.getAmountString(t.mAmount, false, false), true, "right", 1);
                        }

                        // Accommodation rows always count toward the totals. grandTotExcVat gets
                        // the net amount, which is 100 in the example above.
                        totalAmount += t.mAmount;
                        accTotExc += t.mAmount - t.mTax;
                        grandTotExcVat += t.mAmount - t.mTax;

                        // if a conference show the mealtax in the ST amnt, otherwise show everything in tax
                        if (pIsConf && accommodation)
                        {
                            totalTax += t.mTax;
                        }
                        else
                        {
                            // Outside conferences, the row's levy taxes are added to totalTax
                            // together with its own tax.
                            totalTax += t.mTax + t.mLevyTaxes;
                        }

                        isRowPresent = true;
                        sInv += "</tr>";
                    }
                }

                // Second pass. After skipping accommodation rows, rows with neither product nor
                // levy, and rows with a positive levy id, only non-accommodation rows remain, each
                // with a positive product id and a levy id of zero or less.
                foreach (var t in pTrans)
                {
                    if (SdhProduct.IsAccommodation(t.mProductID))
                    {
                        continue;
                    }

                    if (t.mProductID <= 0 && t.mLevyID <= 0)
                    {
                        continue;
                    }

                    if (t.mLevyID > 0)
                    {
                        continue;
                    }

                    sInv += "<tr>";
                    sInv += this.getTableData(t.mDateEffectiveShort, true, "left", 1);

                    string tmpServ = "";

                    if (t.mPackageID >= 0 && (!(conInvSummarise && showPackageDetsForMonthInPackageRow) || pIsConf || this.mActiveVenue.InvoiceStandardSummary))
                    {
                        string packageDetails = "";

                        if (this.mayShowPackageDetails(pHTMLDocType) && t.mLevyID <= 0 && GarletorCache.RateNames != null)
                        {
                            foreach (var rateName in GarletorCache.RateNames)
                            {
                                if (rateName.RateNameID == t.mRateNameID && rateName.IsPackage && !string.IsNullOrEmpty(rateName.PackageDetails))
                                {
                                    packageDetails = rateName.PackageDetails.Replace("\n", "<br>");
                                    break;
                                }
                            }
                        }

                        if (packageDetails.Length > 0)
                        {
                            tmpServ += "<b>" + t.mDescription + "</b><br>";
                            tmpServ += packageDetails;
                        }
                        else
                        {
                            tmpServ += t.mDescription;
                        }
                    }
                    else if (t.mPackageID <= 0)
                    {
                        tmpServ += t.mDescription;
                    }
                    else
                    {
                        // build the description and loaded the month map information

                        if (tmpMT.mRateVals == null || tmpMT.mRateVals[0].mRateNameID != t.mPackageID)
                        {
                            tmpMT = await SdhMonthRates.Load(t.mPackageID, t.mDateEffective.Month, t.mDateEffective.Year);
                        }

                        string tmpPackDesc = "";

                        // Same lookup as in the accommodation pass, sharing packageInvDict, so a
                        // rate name already loaded there is not loaded again.
                        if (t.mPackageID > 1 && this.mayShowPackageDetails(pHTMLDocType) && t.mLevyID <= 0)
                        {
                            var transProductTypeID = SdhProduct.GetProductTypeID(t.mProductID);

                            List<PackageInvoiceDescriptionModel> tmpPdm;

                            // do we have a PackageInvoiceDesc for this RateNameID?
                            if (!packageInvDict.TryGetValue(t.mRateNameID, out tmpPdm))
                            {
                                // load up a list of PackageInvoiceDescriptions pertaining to this rate name

                                tmpPdm = await PackageInvoiceDescription.LoadByRateNameID(t.mRateNameID);

                                packageInvDict[t.mRateNameID] = tmpPdm;
                            }

                            // is non-accommodation with multiple product types?
                            if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                            {
                                // is there a PackageInvoiceDescription for this particular product?
                                var tmpPid = tmpPdm.FirstOrDefault(pid => pid.ProductTypeID == 0 && pid.ProductID == t.mProductID);
                                if (tmpPid != null)
                                {
                                    tmpPackDesc = tmpPid.InvoiceDescription;
                                }
                                else
                                {
                                    tmpPackDesc = SdhProduct.GetProductName(t.mProductID);
                                }
                            }
                            else
                            {
                                // what product type id are we dealing with?
                                // find the match for the PackageInvoiceDescription
                                var tmpPid = tmpPdm.FirstOrDefault(pid => pid.ProductTypeID == transProductTypeID);
                                if (tmpPid != null)
                                {
                                    tmpPackDesc = tmpPid.InvoiceDescription;
                                }
                                else
                                {
                                    tmpPackDesc = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(tmpPackDesc))
                        {
                            tmpServ += "<b>" + t.mDescription + "</b><br>";
                            tmpServ += tmpPackDesc;
                        }
                        else
                        {
                            tmpServ += t.mDescription;
                        }
                    }

                    var tmpRateN = SdhProduct.GetProduct(t.mProductID);

                    if (tmpRateN == null)
                    {
                        tmpRateN = new SdhProductModel();
                    }

                    // add description

                    sInv += this.getTableData(tmpRateN.ESDGoodsCode, true, "left", 1);

                    sInv += this.getTableData(tmpServ, true, "left", 1);

                    // add the qty

                    sInv += this.getTableData("1", true, "center", 1);

                    // add the others
                    if (!this.mShowLocalRates)
                    {
                        sInv += this.getTableData(this.getExchangeValue(t.mAmount, false), true, "right", 1);
                        sInv += this.getTableData(this.getExchangeValue(t.mTax, false), true, "right", 1);
                        sInv += this.getTableData(this.getExchangeValue(t.mAmount - t.mTax, false), true, "right", 1);
                        sInv += this.getTableData(this.getExchangeValue(t.mAmount, false), true, "right", 1);
                    }
                    else
                    {
                        sInv += this.getTableData(this.getAmountString(t.mAmount, false, false), true, "right", 1);
                        sInv += this.getTableData(this.getAmountString(t.mTax, false, false), true, "right", 1);
                        sInv += this.getTableData(this.getAmountString(t.mAmount - t.mTax, false, false), true, "right", 1);
                        sInv += this.getTableData(this.getAmountString(t.mAmount, false, false), true, "right", 1);
                    }

                    // levy transaction should be removed from total
                    if (t.mLevyID < 0)
                    {
                        // Only rows with a negative mLevyID add to the totals here. A row with
                        // mLevyID 0 is written to the table, but its amounts stay out of
                        // totalAmount, accTotExc, grandTotExcVat and totalTax.
                        totalAmount += t.mAmount;
                        accTotExc += t.mAmount - t.mTax;
                        grandTotExcVat += t.mAmount - t.mTax;

                        // if a conference show the mealtax in the ST amnt, otherwise show everything in tax
                        if (pIsConf && accommodation)
                        {
                            totalTax += t.mTax;
                        }
                        else
                        {
                            totalTax += t.mTax + t.mLevyTaxes;
                        }
                    }

                    isRowPresent = true;
                    sInv += "</tr>";
                }

                // A blank spacer row separates the product rows from the levy lines.
                if (isRowPresent)
                {
                    sInv += "<tr>";
                    sInv += this.getTableData("&nbsp;", false, "left", 6);
                    sInv += "</tr>";
                }

                // Third pass: walks the underlying transactions in each display item's mTransacts
                // rather than the display items themselves.
                var transactionsTemp = pTrans;
                foreach (var t in transactionsTemp)
                {
                    foreach (var transaction in t.mTransacts)
                    {
                        // On vouchers, amount and tax are forced negative before grouping, so levy
                        // lines and VAT totals both come out negative; 50 and -50 both become -50.
                        // The write goes to the transaction objects held in pTrans.
                        if (isVoucher)
                        {
                            transaction.Amount = -Math.Abs(transaction.Amount);
                            transaction.Tax1 = -Math.Abs(transaction.Tax1);
                        }

                        // Levy transactions are grouped by LevyID. The first occurrence adds a
                        // clone plus its category code, name and display date to the parallel
                        // lists; later ones add their amount and tax to that entry. For example,
                        // two transactions of one levy with amounts 10 and 5 give one line of 15,
                        // dated from the first.
                        if (transaction.LevyID > 0)
                        {
                            var index = vatType.FindIndex(ll => ll.LevyID == transaction.LevyID);
                            if (index > -1)
                            {
                                vatType[index].Amount += transaction.Amount;
                                vatType[index].Tax1 += transaction.Tax1;
                            }
                            else
                            {
                                var levy = SdhLevies.GetLevyByID(transaction.LevyID);
                                vatType.Add(transaction.Clone());
                                taxCategoryCodes.Add(levy.mESDTaxCategoryCode);
                                levyDescs.Add(levy.mName);
                                levyDates.Add(t.mDateEffectiveShort);
                            }

                            // Levy net amounts go into grandTotExcVat, so they appear in the "Amnt
                            // Excl VAT" footer along with the product rows.
                            totalLevyD += transaction.Amount - transaction.Tax1;
                            totalTax += transaction.Tax1;
                            grandTotExcVat += transaction.Amount - transaction.Tax1;
                        }

                        // Every taxed transaction, levy or not, adds its tax under a label made
                        // from the percentage and tax name. For example, Tax1Perc 15 on a tax with
                        // an empty name gives "15% VAT", and tax amounts of 13 and 6.50 under that
                        // label make one footer row of 19.50.
                        if (transaction.Tax1ID > 0 && transaction.Tax1 != decimal.Zero)
                        {
                            var taxName = GarletorCache.Taxes.FirstOrDefault(tx => tx.mTaxID == transaction.Tax1ID).mName;
                            if (string.IsNullOrEmpty(taxName))
                            {
                                taxName = "VAT";
                            }

                            var taxByPerc = transaction.Tax1Perc + "% " + taxName;
                            if (vatRateTotals.ContainsKey(taxByPerc))
                            {
                                vatRateTotals[taxByPerc] += transaction.Tax1;
                            }
                            else
                            {
                                vatRateTotals.Add(taxByPerc, transaction.Tax1);
                            }

                        }
                    }
                }

                // Levy lines are written only after grouping is done, one per distinct LevyID,
                // reading the parallel lists by the same index. The tax category code goes in the
                // HS Code column.
                if (vatType.Count > 0)
                {
                    for (int i = 0; i < vatType.Count; i++)
                    {
                        sInv += "<tr>";
                        sInv += this.getTableData(levyDates[i], true, "left", 1);
                        sInv += this.getTableData(taxCategoryCodes[i], true, "left", 1);
                        sInv += this.getTableData(levyDescs[i], true, "left", 1);
                        sInv += this.getTableData("1", true, "center", 1);
                        if (!this.mShowLocalRates)
                        {
                            sInv += this.getTableData(
                                this.getExchangeValue(vatType[i].Amount, false),
                                true,
                                "right",
                                1);
                            sInv += this.getTableData(
                                this.getExchangeValue(vatType[i].Tax1, false),
                                true,
                                "right",
                                1);
                            sInv += this.getTableData(
                                this.getExchangeValue(vatType[i].Amount - vatType[i].Tax1, false),
                                true,
                                "right",
                                1);
                            sInv += this.getTableData(
                                this.getExchangeValue(vatType[i].Amount, false),
                                true,
                                "right",
                                1);
                        }
                        else
                        {
                            sInv += this.getTableData(
                                this.getAmountString(vatType[i].Amount, false, false),
                                true,
                                "right",
                                1);
                            sInv += this.getTableData(
                                this.getAmountString(vatType[i].Tax1, false, false),
                                true,
                                "right",
                                1);
                            sInv += this.getTableData(
                                this.getAmountString(vatType[i].Amount - vatType[i].Tax1, false, false),
                                true,
                                "right",
                                1);
                            sInv += this.getTableData(
                                this.getAmountString(vatType[i].Amount, false, false),
                                true,
                                "right",
                                1);
                        }

                        sInv += "</tr>";
                    }
                }

                // At this point isRowPresent reflects only the product passes, so this spacer
                // appears even when no levy lines were written.
                if (isRowPresent)
                {
                    sInv += "<tr>";
                    sInv += this.getTableData("&nbsp;", false, "left", 6);
                    sInv += "</tr>";
                }

                // Fourth pass. Vouchers list only expense rows; other documents list rows with a
                // positive payment type or expense type. A row that has both is totalled as an
                // expense.
                foreach (var t in pTrans)
                {
                    if ((isVoucher && t.mExpenseTypeID > 0) || (!isVoucher && (t.mPaymentTypeID > 0 || t.mExpenseTypeID > 0)))
                    {
                        sInv += "<tr>";
                        // Payment rows show their bank date; all other rows show their effective
                        // date.
                        if (t.mPaymentTypeID > 0)
                        {
                            sInv += this.getTableData(t.mBankDateShort, true, "left", 1);
                        }
                        else
                        {
                            sInv += this.getTableData(t.mDateEffectiveShort, true, "left", 1);
                        }

                        string tmpServ = "";

                        if (t.mPackageID >= 0 && (!(conInvSummarise && showPackageDetsForMonthInPackageRow) || pIsConf || this.mActiveVenue.InvoiceStandardSummary))
                        {
                            string packageDetails = "";

                            if (this.mayShowPackageDetails(pHTMLDocType) && t.mLevyID <= 0 && GarletorCache.RateNames != null)
                            {
                                foreach (var rateName in GarletorCache.RateNames)
                                {
                                    if (rateName.RateNameID == t.mRateNameID && rateName.IsPackage && !string.IsNullOrEmpty(rateName.PackageDetails))
                                    {
                                        packageDetails = rateName.PackageDetails.Replace("\n", "<br>");
                                        break;
                                    }
                                }
                            }

                            if (packageDetails.Length > 0)
                            {
                                tmpServ += "<b>" + t.mDescription + "</b><br>";
                                tmpServ += packageDetails;
                            }
                            else
                            {
                                tmpServ += t.mDescription;
                            }
                        }
                        else if (t.mPackageID <= 0)
                        {
                            tmpServ += t.mDescription;
                        }
                        else
                        {
                            // build the description and loaded the month map information

                            if (tmpMT.mRateVals == null || tmpMT.mRateVals[0].mRateNameID != t.mPackageID)
                            {
                                tmpMT = await SdhMonthRates.Load(t.mPackageID, t.mDateEffective.Month, t.mDateEffective.Year);
                            }

                            string tmpPackDesc = "";

                            // Unlike the two product passes, this lookup does not require a
                            // package id above 1.
                            if (this.mayShowPackageDetails(pHTMLDocType) && t.mLevyID <= 0)
                            {
                                var transProductTypeID = SdhProduct.GetProductTypeID(t.mProductID);

                                List<PackageInvoiceDescriptionModel> tmpPdm;

                                // do we have a PackageInvoiceDesc for this RateNameID?
                                if (!packageInvDict.TryGetValue(t.mRateNameID, out tmpPdm))
                                {
                                    // load up a list of PackageInvoiceDescriptions pertaining to this rate name

                                    tmpPdm = await PackageInvoiceDescription.LoadByRateNameID(t.mRateNameID);

                                    packageInvDict[t.mRateNameID] = tmpPdm;
                                }

                                // is non-accommodation with multiple product types?
                                if (SdhProductType.IsTypeNonAccommodation(transProductTypeID))
                                {
                                    // is there a PackageInvoiceDescription for this particular product?
                                    var tmpPid = tmpPdm.FirstOrDefault(pid => pid.ProductTypeID == 0 && pid.ProductID == t.mProductID);
                                    if (tmpPid != null)
                                    {
                                        tmpPackDesc = tmpPid.InvoiceDescription;
                                    }
                                    else
                                    {
                                        tmpPackDesc = SdhProduct.GetProductName(t.mProductID);
                                    }
                                }
                                else
                                {
                                    // what product type id are we dealing with?
                                    // find the match for the PackageInvoiceDescription
                                    var tmpPid = tmpPdm.FirstOrDefault(pid => pid.ProductTypeID == transProductTypeID);
                                    if (tmpPid != null)
                                    {
                                        tmpPackDesc = tmpPid.InvoiceDescription;
                                    }
                                    else
                                    {
                                        tmpPackDesc = SdhProductType.GetProductTypeNameFromProductTypeID(transProductTypeID);
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(tmpPackDesc))
                            {
                                tmpServ += "<b>" + t.mDescription + "</b><br>";
                                tmpServ += tmpPackDesc;
                            }
                            else
                            {
                                tmpServ += t.mDescription;
                            }
                        }

                        // Only expense rows get a goods code, taken from their expense type.
                        // Payment rows and unknown expense types leave the HS Code cell empty.
                        string goodsCode = string.Empty;
                        if (t.mExpenseTypeID > 0)
                        {
                            goodsCode = (SdlExpenseType.GetExpenseType(t.mExpenseTypeID) ?? new SdlExpenseTypeModel()).ESDGoodsCode;
                        }

                        // add description
                        sInv += this.getTableData(goodsCode, true, "left", 1);

                        sInv += this.getTableData(tmpServ, true, "left", 1);

                        // add the qty

                        sInv += this.getTableData("1", true, "center", 1);

                        // add the others

                        if (!this.mShowLocalRates)
                        {
                            sInv += this.getTableData(this.getExchangeValue(t.mAmount, false), true, "right", 1);
                            sInv += this.getTableData(this.getExchangeValue(t.mTax, false), true, "right", 1);
                            sInv += this.getTableData(this.getExchangeValue(t.mAmount - t.mTax, false), true, "right", 1);
                            sInv += this.getTableData(this.getExchangeValue(t.mAmount, false), true, "right", 1);
                        }
                        else
                        {
                            sInv += this.getTableData(this.getAmountString(t.mAmount, false, false), true, "right", 1);
                            sInv += this.getTableData(this.getAmountString(t.mTax, false, false), true, "right", 1);
                            sInv += this.getTableData(this.getAmountString(t.mAmount - t.mTax, false, false), true, "right", 1);
                            sInv += this.getTableData(this.getAmountString(t.mAmount, false, false), true, "right", 1);
                        }

                        // Expense rows add to the invoice totals and payment rows only to the
                        // payment totals. Expense amounts do not go into grandTotExcVat.
                        if (t.mExpenseTypeID > 0)
                        {
                            expEnTotExc += t.mAmount - t.mTax;
                            expEnVatTot += t.mTax;
                            totalAmount += t.mAmount;
                            expTotExc += t.mAmount - t.mTax;
                            totalTax += t.mTax + t.mLevyTaxes;
                        }
                        else if (t.mPaymentTypeID > 0)
                        {
                            payTotExc += t.mAmount - t.mTax;
                            payTaxTot += t.mTax;
                            // payTot is later subtracted from grandTot for the invoice total and
                            // shown on its own as Total Payments.
                            payTot += t.mAmount;
                            totalTax += t.mTax + t.mLevyTaxes;
                        }

                        isRowPresent = true;
                        sInv += "</tr>";
                    }
                }

                if (isRowPresent)
                {
                    sInv += "<tr>";
                    sInv += this.getTableData("&nbsp;", false, "left", 6);
                    sInv += "</tr>";
                }

                tmpMT = null;
                packageInvDict = null;
            }


            // balance keeps the figure from getTransactionTotal before payments are taken off, and
            // the Balance row shows it. grandTot becomes that figure minus payTot for the Invoice
            // Total row. For example, a total of 1000 with payTot 400 shows Invoice Total 600 and
            // Balance 1000.
            decimal balance = grandTot;

            grandTot -= payTot;

            sInv += "<tr>";
            // Each footer row puts its label, followed by the currency code, across the first
            // seven columns and the value in the eighth.
            sInv += "<td colspan=\"7\" style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\">Amnt Excl VAT " + currencyCode + "</b></td>";

            sInv += "<td style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\">" + (!this.mShowLocalRates ? this.getExchangeValue(grandTotExcVat, false) : this.getAmountString(grandTotExcVat, false, false)) + "</b></td>";
            sInv += "</tr>";

            // start of a new row

            if (vatRateTotals.Keys.Count > 0)
            {
                // One row per tax label collected in the third pass, for example "15% VAT Total"
                // followed by the currency code.
                foreach (var rateTo in vatRateTotals)
                {
                    sInv += "<tr>";
                    sInv += "<td colspan=\"7\" style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\"> " + rateTo.Key + " Total " + currencyCode + "</b></td>";
                    sInv += "<td style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\">" + (!this.mShowLocalRates ? this.getExchangeValue(rateTo.Value, false) : this.getAmountString(rateTo.Value, false, false)) + "</b></td>";
                    sInv += "</tr>";
                }
            }
            else
            {
                // start of a new row
                sInv += "<tr>";
                // With no taxed transactions, a single VAT Total row shows a literal 0 rather than
                // a formatted amount.
                sInv += "<td colspan=\"7\" style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\">VAT Total " + currencyCode + "</b></td>";
                sInv += "<td style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\"> 0 </b></td>";
                sInv += "</tr>";
            }

            // line start of a new row

            sInv += "<tr>";
            sInv += "<td colspan=\"7\" style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\">Invoice Total " + currencyCode + "</b></td>";

            string totInclVat = "<td style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\">" + (!this.mShowLocalRates ? this.getExchangeValue(grandTot, false) : this.getAmountString(grandTot, false, false)) + "</b></td>";
            sInv += totInclVat;
            sInv += "</tr>";

            // Vouchers end after the invoice total; the payment and balance rows appear only on
            // other documents.
            if (!isVoucher)
            {
                sInv += "<tr>";
                sInv += this.getTableData("&nbsp;", false, "left", 6);
                sInv += "</tr>";

                // start of a new row

                sInv += "<tr>";
                sInv += "<td colspan=\"7\" style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\">Total Payments " + currencyCode + "</b></td>";
                // Concatenating sInv with the cell parts is the same as appending them, which
                // places the Total Payments value in the eighth column.
                string[] tag = new string[] { sInv, "<td style=\"background-color:", CELLBGCOLOR, "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:", FONTCOLOR, "\">", !this.mShowLocalRates ? this.getExchangeValue(payTot, false) : this.getAmountString(payTot, false, false), "</b></td>" };
                sInv = string.Concat(tag);
                sInv += "</tr>";

                // line start of a new row

                sInv += "<tr>";
                sInv += "<td colspan=\"7\" style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\">Balance " + currencyCode + "</b></td>";

                string total = "<td style=\"background-color:" + CELLBGCOLOR + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + FONTCOLOR + "\">" + (!this.mShowLocalRates ? this.getExchangeValue(balance, false) : this.getAmountString(balance, false, false)) + "</b></td>";
                sInv += total;

                sInv += "</tr>";
            }

            // Closes the table opened with the header; the caller receives the full markup as one
            // string.
            sInv += "</tbody>";
            sInv += "</table>";

            return sInv;
        }
    }
}
