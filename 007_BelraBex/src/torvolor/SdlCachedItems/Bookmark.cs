/*
 * Builds the HTML table of line items and totals for an invoice, statement or refund document and
 * returns it as a string. It first awaits setCurrencyDisplay, choosing its arguments from the
 * first transaction that carries a payment type. Only after that does it read the instance
 * currency fields that decide between getExchangeValue and getAmountString formatting. The
 * transaction list is then walked four times: accommodation product rows, other product rows, a
 * pass over the underlying SdhTransactionModel records that groups tax and levy amounts by label,
 * and payment or expense rows. Running decimal totals from those passes feed the summary rows at
 * the end, and one dictionary caches package invoice descriptions by rate name across the passes.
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
        /// pTrans may be null or empty, in which case no line rows are written and pAccID supplies
        /// the account for the currency lookup; otherwise pAccID is not read. pIsConf changes which
        /// tax goes into the product VAT total and turns off the summarised package description
        /// mode. Refund document types change which rows are listed, force underlying amounts
        /// negative and drop the payments and balance rows.
        /// </summary>
        public async Task<string> setHTML(List<sTransDispInfo> pTrans, HTMLDocType pHTMLDocType, SdhReservationModel pRes, int pAccID, bool pIsConf)
        {
            // The account and payment type passed to setCurrencyDisplay come from the transactions
            // when there are any, else -1 and pAccID.
            if (pTrans != null && pTrans.Count > 0)
            {
                // Picks the first entry with a positive payment type, so the currency display
                // follows that payment's type and account rather than the first row's.
                sTransDispInfo sTransInfo = (from t in pTrans
                                             where t.mPaymentTypeID > 0
                                             select t).FirstOrDefault();
                // When the selected entry's payment type is not positive, the else branch uses -1
                // with the first entry's account instead.
                if (sTransInfo.mPaymentTypeID > 0)
                    await setCurrencyDisplay(sTransInfo.mPaymentTypeID, pHTMLDocType, pRes, sTransInfo.mAccountID);
                else
                {
                    await setCurrencyDisplay(-1, pHTMLDocType, pRes, pTrans[0].mAccountID);

                }
            }
            else
                await setCurrencyDisplay(-1, pHTMLDocType, pRes, pAccID);
            // Stores a fixed layout value on the instance; this method does not read it again.
            mPDFLayout = 3;
            int iCurrencyNumber = SdlCache.ActiveVenue.CurrencyNumber;
            string mBaseCurrencySymbol;
            // With local rates off, the heading symbol is the reservation's currency and amounts
            // go through getExchangeValue; with them on, the venue currency and getAmountString
            // are used. Every amount cell below repeats this same switch, so the symbol and the
            // figures stay in step.
            if (!mShowLocalRates)
                mBaseCurrencySymbol = SdlCache.CurrencyCodes.GetCode(mResCurrencyInfo.CurrencyNumber);
            else
                mBaseCurrencySymbol = SdlCache.CurrencyCodes.GetCode(iCurrencyNumber);
            // Both refund types count as refunds; every other document type is treated as a normal
            // invoice or statement.
            bool isRefund = pHTMLDocType == HTMLDocType.RefundInvoice || pHTMLDocType == HTMLDocType.RefundStatement;
            // newLine is used as the text colour of the header and total labels, and backColor as
            // the cell background; both are fixed here.
            string newLine = "#000000", backColor = "#ffffff";
            string html = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/ width:100%\">";
            html += "<tbody>";
            html += "<tr>";
            // The eight header cells' widths add up to 100% (10+10+28+8+10+10+12+12). The total
            // rows below pair a colspan 7 label with one value cell so the value lines up under
            // the last column.
            html += "<th style=\"background-color:" + backColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:10%\"><span style=\"color:" + newLine + "\">Date</span></th>";
            html += "<th style=\"background-color:" + backColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:10%\"><span style=\"color:" + newLine + "\">HS Code</span></th>";
            html += "<th style=\"background-color:" + backColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:28%\"><span style=\"color:" + newLine + "\">Description</span></th>";
            html += "<th style=\"background-color:" + backColor + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:8%\"><span style=\"color:" + newLine + "\">Qty</span></th>";
            html += "<th style=\"background-color:" + backColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:10%\"><span style=\"color:" + newLine + "\">Unit Price</span></th>";
            html += "<th style=\"background-color:" + backColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:10%\"><span style=\"color:" + newLine + "\">VAT Amnt</span></th>";
            html += "<th style=\"background-color:" + backColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:12%\"><span style=\"color:" + newLine + "\">Amnt Excl</span></th>";
            html += "<th style=\"background-color:" + backColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:12%\"><span style=\"color:" + newLine + "\">Amnt Incl</span></th>";
            html += "</tr>";

            // Keyed by a label such as "15% VAT" built from the rate and the name, so transactions
            // with the same rate and tax name share one summary row; levies works the same way for
            // levy names.
            Dictionary<string, decimal> vats = new Dictionary<string, decimal>();
            Dictionary<string, decimal> levies = new Dictionary<string, decimal>();
            // The product passes add to the dIncl and dExcl totals, and the payment and expense
            // pass adds to the dPay, dExp and dVat totals. The summary step combines them after
            // the loops.
            decimal dTotal = 0;
            decimal dInclExcl = 0;
            decimal dInclVat = 0;
            decimal dExcl = 0;
            decimal dVat = 0;
            decimal dInclLevy = 0;
            decimal dLevy = 0;
            decimal dLevyVat = 0;
            decimal dPayments = 0;
            decimal dPayInclExcl = 0;
            decimal dPayIncVat = 0;
            decimal dExpInclExcl = 0;
            decimal dExpExcl = 0;
            decimal dInvoiceIncl = 0;
            decimal dInvoiceTotal = 0;
            decimal dBalance = 0;
            bool bHasRds = false;
            // Summarised package descriptions apply only when the venue has a conf invoice setup
            // whose summarise-by value is negative and package summarising on invoices is off.
            // Each row test also needs pIsConf false and standard summary off.
            bool showSummarisePkgDesc = (mActiveVenue.ConfInvoiceSetup != null &&
                                        mActiveVenue.ConfInvoiceSetup.ConfPackagesSummariseBy < 0 &&
                                        !mActiveVenue.InvoiceSummarisePackages);
            decimal dLevyExcl = 0;

            // Computed before the loops and independently of them; it later becomes the Balance
            // figure and, less total payments, the Invoice Total Incl. Levy figure. If pTrans is
            // null the loops are skipped and every other total stays zero.
            decimal dMaxAmount = getTransactionTotal(pTrans, isRefund);
            if (pTrans != null)
            {
                // Holds the last month rates loaded, so consecutive rows for the same package
                // reuse it instead of reloading.
                SdhMonthRatesModel mrateValues = new SdhMonthRatesModel();
                // Shared by all three description-building passes, so each rate name's package
                // invoice descriptions are loaded at most once per call.
                Dictionary<int, List<PackageInvoiceDescriptionModel>> packageInvoiceDescList = new Dictionary<int, List<PackageInvoiceDescriptionModel>>();
                foreach (sTransDispInfo T in pTrans)
                {
                    // The first pass lists accommodation products only, so they appear before
                    // other products whatever their order in pTrans.
                    if (T.mProductID > 0 && SdhProduct.IsAccommodation(T.mProductID))
                    {
                        if (T.mProductID > 0 || T.mLevyID > 0)
                        {
                            html += "<tr>";
                            html += getTableData(T.mDateEffectiveShort);
                            string name = "";
                            // A package ID below zero, or summarise mode being active for this
                            // document, selects the package invoice description path; otherwise
                            // the rate name's package details text is used.
                            if (T.mPackageID < 0 || (showSummarisePkgDesc && !pIsConf && !mActiveVenue.InvoiceStandardSummary))
                            {
                                if (T.mPackageID > 0)
                                {
                                    // Reloads when nothing is held yet, or when the held rates
                                    // belong to a different rate name than this row's package ID;
                                    // the load uses the row's effective month and year.
                                    if (!(mrateValues.mRateVals != null && mrateValues.mRateVals[0].mRateNameID == T.mPackageID))
                                        mrateValues = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                                    string pkgDescription = "";
                                    // Package descriptions are looked up only for package IDs
                                    // above 1, for document types that allow package details, and
                                    // for non-levy rows; otherwise the row shows its plain
                                    // description.
                                    if (T.mPackageID > 1 && mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                    {
                                        PackageInvoiceDescriptionModel desc;
                                        int productTypeID = SdhProduct.GetProductTypeID(T.mProductID);
                                        List<PackageInvoiceDescriptionModel> packageInvoiceDesc;
                                        // On a cache miss the list is loaded and stored for this
                                        // rate name, so later rows with the same rate name skip
                                        // the load.
                                        if (!(packageInvoiceDescList.TryGetValue(T.mRateNameID, out packageInvoiceDesc)))
                                        {
                                            packageInvoiceDesc = await PackageInvoiceDescription.LoadByRateNameID(T.mRateNameID);
                                            packageInvoiceDescList[T.mRateNameID] = packageInvoiceDesc;
                                        }

                                        // Non-accommodation product types are matched to a
                                        // description by exact product ID, other types by product
                                        // type ID. In both cases a miss falls back to the
                                        // product's or the product type's name, so pkgDescription
                                        // is normally non-empty once this block runs.
                                        if (SdhProductType.IsTypeNonAccommodation(productTypeID))
                                        {
                                            desc = (from Pkg in packageInvoiceDesc
                                                    where Pkg.ProductID == T.mProductID
                                                    select Pkg).FirstOrDefault();
                                            if (desc != null)
                                            {
                                                pkgDescription = desc.InvoiceDescription;
                                            }
                                            else
                                            {
                                                pkgDescription = SdhProduct.GetProductName(T.mProductID);
                                            }
                                        }
                                        else
                                        {
                                            desc = (from Pkg in packageInvoiceDesc
                                                    where Pkg.ProductTypeID == productTypeID
                                                    select Pkg).FirstOrDefault();
                                            if (desc != null)
                                            {
                                                pkgDescription = desc.InvoiceDescription;
                                            }
                                            else
                                            {
                                                pkgDescription = SdhProductType.GetProductTypeNameFromProductTypeID(productTypeID);
                                            }
                                        }
                                    }
                                    // With a package description, the row shows the transaction
                                    // description in bold and the package text on the next line;
                                    // otherwise it shows just the description.
                                    if (!string.IsNullOrEmpty(pkgDescription))
                                    {
                                        name += "<b>" + T.mDescription + "</b><br>";
                                        name += pkgDescription;
                                    }
                                    else
                                    {
                                        name += T.mDescription;
                                    }
                                }
                                else
                                {
                                    // Rows with negative package IDs keep their plain description;
                                    // only positive IDs in summarise mode reach the lookup above.
                                    name += T.mDescription;
                                }
                            }
                            else
                            {
                                string sPkgDesc = "";
                                // Takes package details from the cached rate names; the null check
                                // lets the row fall back to its description when that cache is not
                                // loaded.
                                if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && SdlCache.RateNames != null)
                                {
                                    foreach (SdhRateNameModel rn in SdlCache.RateNames)
                                    {
                                        // The first rate name that matches this row, is a package
                                        // and has details wins, and the loop stops there.
                                        if (rn.RateNameID == T.mRateNameID && rn.IsPackage && !string.IsNullOrEmpty(rn.PackageDetails))
                                        {
                                            // Line breaks in the stored text become <br> so they
                                            // survive HTML rendering.
                                            sPkgDesc = rn.PackageDetails.Replace("\n", "<br>");
                                            break;
                                        }
                                    }
                                }
                                if (sPkgDesc.Length > 0)
                                {
                                    name += "<b>" + T.mDescription + "</b><br>";
                                    name += sPkgDesc;
                                }
                                else
                                {
                                    // Without package details, the plain transaction description
                                    // stands alone.
                                    name += T.mDescription;
                                }
                            }
                            // A missing product is replaced with an empty model so that reading
                            // its goods code does not throw; the HS Code cell then shows the
                            // model's default value.
                            SdhProductModel prod = SdhProduct.GetProduct(T.mProductID) ?? new SdhProductModel();
                            html += getTableData(prod.ESDGoodsCode);
                            html += getTableData(name);
                            // Quantity is always written as 1, so Unit Price and Amnt Incl both
                            // show the full row amount.
                            html += getTableData("1", true, "center");

                            if (!mShowLocalRates)
                            {
                                // Cells follow the header: unit price and gross amount both show
                                // mAmount, VAT shows mTax, and excl shows the difference. For
                                // example, mAmount 115 and mTax 15 give 115, 15, 100 and 115.
                                html += getTableData(getExchangeValue(T.mAmount, false), true, "right");
                                html += getTableData(getExchangeValue(T.mTax, false), true, "right");
                                html += getTableData(getExchangeValue((T.mAmount - T.mTax), false), true, "right");
                                html += getTableData(getExchangeValue(T.mAmount, false), true, "right");
                            }
                            else
                            {
                                html += getTableData(getAmountString(T.mAmount, false, false), true, "right");
                                html += getTableData(getAmountString(T.mTax, false, false), true, "right");
                                html += getTableData(getAmountString((T.mAmount - T.mTax), false, false), true, "right");
                                html += getTableData(getAmountString(T.mAmount, false, false), true, "right");
                            }

                            dTotal += T.mAmount;
                            dExcl += T.mAmount - T.mTax;
                            // dInclExcl is the net product total that later forms most of Amnt
                            // Excl VAT.
                            dInclExcl += T.mAmount - T.mTax;
                            // dInclLevy accumulates levies net of their own taxes across every row
                            // added so far.
                            dInclLevy += T.mLevies - T.mLevyTaxes;
                            // For conference documents only the row's own tax counts toward
                            // product VAT; otherwise the levy taxes are added too. For example,
                            // tax 15 and levy tax 2 add 15 when pIsConf is true and 17 when it is
                            // false.
                            if (pIsConf)
                            {
                                dInclVat += T.mTax;
                            }
                            else
                            {
                                dInclVat += T.mTax + T.mLevyTaxes;
                            }

                            if (T.mPackageID > 0)
                            {
                                // dInclLevy is the running total, so each package row subtracts
                                // everything accumulated up to it, not just its own levy.
                                dExcl -= dInclLevy;
                            }

                            // Marks that at least one line row was written, so a spacer row
                            // follows the section.
                            bHasRds = true;
                            html += "</tr>";
                        }
                    }
                }

                // In this second pass the condition reduces to a positive product ID that is not
                // accommodation and a levy ID of zero or less, so levy-only rows are never listed.
                foreach (sTransDispInfo T in pTrans)
                {
                    if (!SdhProduct.IsAccommodation(T.mProductID) && ((T.mProductID > 0 || T.mLevyID > 0) && T.mLevyID <= 0))
                    {
                        html += "<tr>";
                        html += getTableData(T.mDateEffectiveShort);
                        string name = "";
                        // Descriptions are built by the same rules as in the accommodation pass,
                        // sharing mrateValues and the package description cache filled there.
                        if (T.mPackageID < 0 || (showSummarisePkgDesc && !pIsConf && !mActiveVenue.InvoiceStandardSummary))
                        {
                            if (T.mPackageID > 0)
                            {
                                if (!(mrateValues.mRateVals != null && mrateValues.mRateVals[0].mRateNameID == T.mPackageID))
                                    mrateValues = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                                string pkgDescription = "";
                                if (T.mPackageID > 1 && mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    PackageInvoiceDescriptionModel desc;
                                    int productTypeID = SdhProduct.GetProductTypeID(T.mProductID);
                                    List<PackageInvoiceDescriptionModel> packageInvoiceDesc;
                                    if (!(packageInvoiceDescList.TryGetValue(T.mRateNameID, out packageInvoiceDesc)))
                                    {
                                        packageInvoiceDesc = await PackageInvoiceDescription.LoadByRateNameID(T.mRateNameID);
                                        packageInvoiceDescList[T.mRateNameID] = packageInvoiceDesc;
                                    }
                                    if (SdhProductType.IsTypeNonAccommodation(productTypeID))
                                    {
                                        desc = (from Pkg in packageInvoiceDesc
                                                where Pkg.ProductID == T.mProductID
                                                select Pkg).FirstOrDefault();
                                        if (desc != null)
                                        {
                                            pkgDescription = desc.InvoiceDescription;
                                        }
                                        else
                                        {
                                            pkgDescription = SdhProduct.GetProductName(T.mProductID);
                                        }
                                    }
                                    else
                                    {
                                        desc = (from Pkg in packageInvoiceDesc
                                                where Pkg.ProductTypeID == productTypeID
                                                select Pkg).FirstOrDefault();
                                        if (desc != null)
                                        {
                                            pkgDescription = desc.InvoiceDescription;
                                        }
                                        else
                                        {
                                            pkgDescription = SdhProductType.GetProductTypeNameFromProductTypeID(productTypeID);
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(pkgDescription))
                                {
                                    name += "<b>" + T.mDescription + "</b><br>";
                                    name += pkgDescription;
                                }
                                else
                                {
                                    name += T.mDescription;
                                }
                            }
                            else
                            {
                                name += T.mDescription;
                            }
                        }
                        else
                        {
                            string sPkgDesc = "";
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && SdlCache.RateNames != null)
                            {
                                foreach (SdhRateNameModel rn in SdlCache.RateNames)
                                {
                                    if (rn.RateNameID == T.mRateNameID && rn.IsPackage && !string.IsNullOrEmpty(rn.PackageDetails))
                                    {
                                        sPkgDesc = rn.PackageDetails.Replace("\n", "<br>");
                                        break;
                                    }
                                }
                            }
                            if (sPkgDesc.Length > 0)
                            {
                                name += "<b>" + T.mDescription + "</b><br>";
                                name += sPkgDesc;
                            }
                            else
                            {
                                name += T.mDescription;
                            }
                        }
                        SdhProductModel prod = SdhProduct.GetProduct(T.mProductID) ?? new SdhProductModel();
                        html += getTableData(prod.ESDGoodsCode);
                        html += getTableData(name);
                        // The row layout matches the accommodation pass, so both sections share
                        // the header's eight columns.
                        html += getTableData("1", true, "center");

                        if (!mShowLocalRates)
                        {
                            html += getTableData(getExchangeValue(T.mAmount, false), true, "right");
                            html += getTableData(getExchangeValue(T.mTax, false), true, "right");
                            html += getTableData(getExchangeValue((T.mAmount - T.mTax), false), true, "right");
                            html += getTableData(getExchangeValue(T.mAmount, false), true, "right");
                        }
                        else
                        {
                            html += getTableData(getAmountString(T.mAmount, false, false), true, "right");
                            html += getTableData(getAmountString(T.mTax, false, false), true, "right");
                            html += getTableData(getAmountString((T.mAmount - T.mTax), false, false), true, "right");
                            html += getTableData(getAmountString(T.mAmount, false, false), true, "right");
                        }

                        // Only rows with a negative levy ID are added to the totals; a row with
                        // levy ID 0 is still displayed but adds nothing to the summary figures.
                        if (T.mLevyID < 0)
                        {
                            dTotal += T.mAmount;
                            dExcl += T.mAmount - T.mTax;
                            dInclExcl += T.mAmount - T.mTax;
                            dInclLevy += T.mLevies - T.mLevyTaxes;

                            if (pIsConf)
                            {
                                dInclVat += T.mTax;
                            }
                            else
                            {
                                dInclVat += T.mTax + T.mLevyTaxes;
                            }
                        }

                        // This subtraction runs whenever the package ID is positive, including for
                        // rows the totals step skipped.
                        if (T.mPackageID > 0)
                        {
                            dExcl -= dInclLevy;
                        }
                        
                        bHasRds = true;
                        html += "</tr>";
                    }
                }

                // A blank spacer row separates the product lines from the payment and expense
                // lines; it is written only if some row was written.
                if (bHasRds)
                {
                    html += "<tr>";
                    html += getTableData("&nbsp;", false, "left", 6);
                    html += "</tr>";
                }

                // The third pass walks the underlying transactions of every entry, whatever its
                // type, to build the VAT and levy summaries; it writes no rows.
                foreach (sTransDispInfo T in pTrans)
                {
                    foreach (SdhTransactionModel transaction in T.mTransacts)
                    {
                        // For refunds, amount and tax are forced negative; applying Math.Abs first
                        // makes this repeatable, so 50 and -50 both become -50. The foreach
                        // variable's members are assigned, so SdhTransactionModel must be a
                        // reference type, and the list entries themselves stay changed after the
                        // call.
                        if (isRefund)
                        {
                            transaction.Amount = -Math.Abs(transaction.Amount);
                            transaction.Tax1 = -Math.Abs(transaction.Tax1);
                        }
                        double cperc;
                        // Levy transactions are grouped by the levy's amount shown as a percentage
                        // plus its name, summing amount less Tax1. For example, amount 1 and name
                        // "Levy" give the key "1% Levy".
                        if (transaction.LevyID > 0)
                        {
                            Infrastructure.Common.Structs.LevyInfo levy = SdhLevies.GetLevyByID(transaction.LevyID);
                            cperc = levy.mAmount;
                            // double.ToString uses the current culture, so a fractional rate such
                            // as 12.5 may appear with a comma in the label.
                            string levyname = cperc.ToString() + "% " + levy.mName;
                            if (levies.ContainsKey(levyname))
                            {
                                levies[levyname] += transaction.Amount - transaction.Tax1;
                            }
                            else
                            {
                                levies.Add(levyname, transaction.Amount - transaction.Tax1);
                            }
                            // dLevyExcl totals levy amounts net of tax across all labels.
                            dLevyExcl += transaction.Amount - transaction.Tax1;
                        }

                        // Only transactions with a tax ID and a non-zero tax feed the VAT summary;
                        // a levy transaction that also carries tax is counted in both
                        // dictionaries.
                        if (transaction.Tax1ID > 0 && transaction.Tax1 != 0)
                        {
                            TaxInfo tinfo = SdlCache.Taxes.FirstOrDefault(tx => tx.mTaxID == transaction.Tax1ID);

                            // An empty tax name falls back to "VAT", so Tax1Perc 15 with no name
                            // yields the key "15% VAT".
                            string taxName = tinfo.mName;
                            if (string.IsNullOrEmpty(taxName))
                                taxName = "VAT";
                            cperc = transaction.Tax1Perc;
                            string ttype = cperc.ToString() + "% " + taxName;
                            if (vats.ContainsKey(ttype))
                            {
                                vats[ttype] += transaction.Tax1;
                            }
                            else
                            {
                                vats.Add(ttype, transaction.Tax1);
                            }
                        }
                    }
                }

                // In the fourth pass, refunds list only expense rows, while other documents list
                // both payment and expense rows.
                foreach (sTransDispInfo T in pTrans)
                {
                    if ((isRefund && T.mExpenseTypeID > 0) || (!isRefund && (T.mPaymentTypeID > 0 || T.mExpenseTypeID > 0)))
                    {
                        html += "<tr>";
                        // Payments are dated by their bank date, other rows by their effective
                        // date.
                        if (T.mPaymentTypeID > 0)
                            html += getTableData(T.mBankDateShort, true, "left");
                        else
                            html += getTableData(T.mDateEffectiveShort);
                        string name = "";
                        // The same description rules as the product passes are applied here to
                        // payment and expense entries.
                        if (T.mPackageID < 0 || (showSummarisePkgDesc && !pIsConf && !mActiveVenue.InvoiceStandardSummary))
                        {
                            if (T.mPackageID > 0)
                            {
                                if (!(mrateValues.mRateVals != null && mrateValues.mRateVals[0].mRateNameID == T.mPackageID))
                                    mrateValues = await SdhMonthRates.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                                string pkgDescription = "";
                                // Unlike the product passes there is no package-ID-above-1 test
                                // here, so any positive package ID on a displayable, non-levy row
                                // looks up its description.
                                if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    PackageInvoiceDescriptionModel desc;

                                    int productTypeID = SdhProduct.GetProductTypeID(T.mProductID);
                                    List<PackageInvoiceDescriptionModel> packageInvoiceDesc;
                                    if (!(packageInvoiceDescList.TryGetValue(T.mRateNameID, out packageInvoiceDesc)))
                                    {
                                        packageInvoiceDesc = await PackageInvoiceDescription.LoadByRateNameID(T.mRateNameID);
                                        packageInvoiceDescList[T.mRateNameID] = packageInvoiceDesc;
                                    }
                                    if (SdhProductType.IsTypeNonAccommodation(productTypeID))
                                    {
                                        desc = (from Pkg in packageInvoiceDesc
                                                where Pkg.ProductID == T.mProductID
                                                select Pkg).FirstOrDefault();
                                        if (desc != null)
                                        {
                                            pkgDescription = desc.InvoiceDescription;
                                        }
                                        else
                                        {
                                            pkgDescription = SdhProduct.GetProductName(T.mProductID);
                                        }
                                    }
                                    else
                                    {
                                        desc = (from Pkg in packageInvoiceDesc
                                                where Pkg.ProductTypeID == productTypeID
                                                select Pkg).FirstOrDefault();
                                        if (desc != null)
                                        {
                                            pkgDescription = desc.InvoiceDescription;
                                        }
                                        else
                                        {
                                            pkgDescription = SdhProductType.GetProductTypeNameFromProductTypeID(productTypeID);
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(pkgDescription))
                                {
                                    name += "<b>" + T.mDescription + "</b><br>";
                                    name += pkgDescription;
                                }
                                else
                                {
                                    name += T.mDescription;
                                }
                            }
                            else
                            {
                                name += T.mDescription;
                            }
                        }
                        else
                        {
                            string sPkgDesc = "";
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && SdlCache.RateNames != null)
                            {
                                foreach (SdhRateNameModel rn in SdlCache.RateNames)
                                {
                                    if (rn.RateNameID == T.mRateNameID && rn.IsPackage && !string.IsNullOrEmpty(rn.PackageDetails))
                                    {
                                        sPkgDesc = rn.PackageDetails.Replace("\n", "<br>");
                                        break;
                                    }
                                }
                            }
                            if (sPkgDesc.Length > 0)
                            {
                                name += "<b>" + T.mDescription + "</b><br>";
                                name += sPkgDesc;
                            }
                            else
                            {
                                name += T.mDescription;
                            }
                        }
                        // Only expense rows get an HS code, taken from their expense type; payment
                        // rows leave it empty.
                        string goodsCode = string.Empty;
                        if (T.mExpenseTypeID > 0)
                        {
                            // A missing expense type falls back to an empty model, leaving the HS
                            // Code cell with its default value.
                            SdlExpenseTypeModel model = SdlExpenseType.GetExpenseType(T.mExpenseTypeID) ?? new SdlExpenseTypeModel();
                            goodsCode = model.ESDGoodsCode;
                        }
                        html += getTableData(goodsCode);
                        html += getTableData(name);
                        html += getTableData("1", true, "center");

                        if (!mShowLocalRates)
                        {
                            html += getTableData(getExchangeValue(T.mAmount, false), true, "right");
                            html += getTableData(getExchangeValue(T.mTax, false), true, "right");
                            html += getTableData(getExchangeValue((T.mAmount - T.mTax), false), true, "right");
                            html += getTableData(getExchangeValue(T.mAmount, false), true, "right");
                        }
                        else
                        {
                            html += getTableData(getAmountString(T.mAmount, false, false), true, "right");
                            html += getTableData(getAmountString(T.mTax, false, false), true, "right");
                            html += getTableData(getAmountString((T.mAmount - T.mTax), false, false), true, "right");
                            html += getTableData(getAmountString(T.mAmount, false, false), true, "right");
                        }

                        // dTotal is added to for every row in this pass, and expense rows add to
                        // it a second time below.
                        dTotal += T.mAmount;
                        if (T.mExpenseTypeID > 0)
                        {
                            // Expense rows feed the net expense totals and put their tax into
                            // dPayIncVat. Payment rows feed dPayments and dVat, and put their
                            // gross amount into dPayInclExcl, which becomes Total Payments.
                            dExpInclExcl += T.mAmount - T.mTax;
                            dPayIncVat += T.mTax;
                            dTotal += T.mAmount;
                            dExpExcl += T.mAmount - T.mTax;
                        }

                        else if (T.mPaymentTypeID > 0)
                        {
                            dPayments += T.mAmount - T.mTax;
                            dVat += T.mTax;
                            dPayInclExcl += T.mAmount;
                        }
                        
                        bHasRds = true;
                        html += "</tr>";
                    }
                }
                // This spacer follows the payment and expense section whenever bHasRds is set,
                // which includes rows written by the product passes.
                if (bHasRds)
                {
                    html += "<tr>";
                    html += getTableData("&nbsp;", false, "left", 6);
                    html += "</tr>";
                }
            }

            // dLevy is expense tax plus payment tax, dLevyVat adds product VAT, and dInvoiceIncl
            // is net products plus net expenses plus dLevyVat. For example, a product of 115 with
            // tax 15, an expense of 23 with tax 3 and a payment of 138 with no tax give dLevyVat
            // 18 and dInvoiceIncl 100 + 20 + 18 = 138.
            dLevy = dPayIncVat + dVat;
            dLevyVat = dInclVat + dLevy;
            dInvoiceIncl = dInclExcl + dExpExcl + dLevyVat;
            dInvoiceTotal = dInvoiceIncl;
            // Balance keeps the transaction total before payments. Invoice Total Incl. Levy uses
            // the same total after subtracting gross payments, so with a total of 138 and 138 paid
            // it shows 0.
            dBalance = dMaxAmount;
            dMaxAmount -= dPayInclExcl;
            html += "<tr>";
            html += "<td colspan=\"7\" style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">Amnt Excl VAT " + mBaseCurrencySymbol + "</b></td>";
            // Amnt Excl VAT is dInvoiceIncl less dLevyVat, that is net products plus net expenses;
            // in the example above, 138 - 18 = 120.
            html += "<td style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">" + (!mShowLocalRates ? getExchangeValue(dInvoiceIncl - dLevyVat, false) : getAmountString(dInvoiceIncl - dLevyVat, false, false)) + "</b></td>";
            html += "</tr>";

            // One row is written per tax label in insertion order; with no taxed transactions, a
            // single VAT Total row shows a literal, unformatted 0.
            if (vats.Keys.Count > 0)
            {
                foreach (KeyValuePair<string, decimal> vat in vats)
                {
                    html += "<tr>";
                    html += "<td colspan=\"7\" style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\"> " + vat.Key + " Total " + mBaseCurrencySymbol + "</b></td>";
                    // Each tax value is formatted with the same local-rate switch as the line
                    // rows.
                    html += "<td style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">" + (!mShowLocalRates ? getExchangeValue(vat.Value, false) : getAmountString(vat.Value, false, false)) + "</b></td>";
                    html += "</tr>";
                }
            }
            else
            {
                html += "<tr>";
                html += "<td colspan=\"7\" style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">VAT Total " + mBaseCurrencySymbol + "</b></td>";
                html += "<td style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\"> 0 </b></td>";
                html += "</tr>";
            }
            html += "<tr>";
            html += "<td colspan=\"7\" style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">Invoice Total " + mBaseCurrencySymbol + "</b></td>";
            // Invoice Total shows dInvoiceTotal, which is a copy of dInvoiceIncl.
            html += "<td style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">" + (!mShowLocalRates ? getExchangeValue(dInvoiceTotal, false) : getAmountString(dInvoiceTotal, false, false)) + "</b></td>";
            html += "</tr>";

            html += "<tr>";
            html += getTableData("&nbsp;", false, "left", 6);
            html += "</tr>";

            // Levy labels are listed the same way, with a literal 0 Levy Total row when no levy
            // transactions were found.
            if (levies.Keys.Count > 0)
            {
                foreach (KeyValuePair<string, decimal> levy in levies)
                {
                    html += "<tr>";
                    html += "<td colspan=\"7\" style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\"> " + levy.Key + " Total " + mBaseCurrencySymbol + "</b></td>";
                    html += "<td style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">" + (!mShowLocalRates ? getExchangeValue(levy.Value, false) : getAmountString(levy.Value, false, false)) + "</b></td>";
                    html += "</tr>";
                }
            }
            else
            {
                html += "<tr>";
                html += "<td colspan=\"7\" style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">Levy Total " + mBaseCurrencySymbol + "</b></td>";
                html += "<td style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\"> 0 </b></td>";
                html += "</tr>";
            }
            html += "<tr>";
            html += "<td colspan=\"7\" style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">Invoice Total Incl. Levy " + mBaseCurrencySymbol + "</b></td>";
            // dMaxAmount here has already been reduced by gross payments at the derivation step
            // above.
            html += "<td style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">" + (!mShowLocalRates ? getExchangeValue(dMaxAmount, false) : getAmountString(dMaxAmount, false, false)) + "</b></td>";
            html += "</tr>";

            // Refund documents end after the levy totals; other documents add a spacer, Total
            // Payments from dPayInclExcl, and Balance.
            if (!isRefund)
            {
                html += "<tr>";
                html += getTableData("&nbsp;", false, "left", 6);
                html += "</tr>";
                html += "<tr>";
                html += "<td colspan=\"7\" style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">Total Payments " + mBaseCurrencySymbol + "</b></td>";
                html += "<td style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">" + (!mShowLocalRates ? getExchangeValue(dPayInclExcl, false) : getAmountString(dPayInclExcl, false, false)) + "</b></td>";
                html += "</tr>";
                html += "<tr>";
                html += "<td colspan=\"7\" style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">Balance " + mBaseCurrencySymbol + "</b></td>";
                // dBalance holds the transaction total from before payments were subtracted.
                html += "<td style=\"background-color:" + backColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><b style=\"color:" + newLine + "\">" + (!mShowLocalRates ? getExchangeValue(dBalance, false) : getAmountString(dBalance, false, false)) + "</b></td>";
                html += "</tr>";
            }

            // Closes the body and table opened at the top; the caller receives the whole fragment
            // as one string.
            html += "</tbody>";
            html += "</table>";
            return html;
        }
    }
}
