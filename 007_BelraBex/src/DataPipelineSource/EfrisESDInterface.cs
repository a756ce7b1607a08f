/*
 * Reports an invoice to EFRIS as a signed fiscal invoice or as a credit-note application, then
 * stores the returned confirmation against the local invoice. signInvoice builds the payload in
 * one of two ways. With a write-off transaction it makes a single goods line. Otherwise it walks
 * the invoice's transactions, turning payments into PayWay entries and other lines into goods
 * lines, while keeping running gross and tax totals and per-rate tax sums. The payload JSON is
 * Base64-encoded into a signed envelope and sent through doRequest, and the response fields are
 * saved with SdhInvoice.UpdateESDConfirmation. Invoices issued before the configured ESD start
 * date, and invoices that yield no goods lines, are only flagged as printed locally and nothing is
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text;
using System.Timers;
using CurrencyCodes;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
//using Infrastructure.Common.Utilities.XML;
using Ionic.Zip;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;
//using QueueProcessor_Console_App;
//using SdhCore.Payment;
//using Zapper;
//using Zapper.Common;
//using Zapper.QRCode;

namespace BelraBex
{
    public partial class EfrisESDInterface
    {
        /// <summary>
        /// Returns true when the invoice was sent and confirmed, or when it needed no sending and
        /// the local update succeeded. A pCreditNoteTransID above zero switches to credit-note
        /// mode: amounts turn negative, the original EFRIS invoice is referenced and pReason picks
        /// the reason code. A non-null pWriteOffTran replaces the transaction loop with that one
        /// transaction.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> signInvoice(SdhInvoiceModel pInvoice, int pCreditNoteTransID, SdhTransactionModel pWriteOffTran, SdlVenueInfoModel pActiveVenue, int pActiveUserID, string pSignature, string pReason)
        {
            // Invoices dated before the ESD start date are not sent. A normal invoice is only
            // marked ESD-printed, and a credit note returns true with no change at all.
            if (pInvoice.IssueDate < GarletorCache.Interfaces.ESDStartDate)
            {
                if (pCreditNoteTransID <= 0 && (!await SdhInvoice.UpdateInvoiceEsdPrinted(pInvoice.InvoiceID)))
                    return false;

                return true;
            }

            // The operator name loses its spaces and is cut to 20 characters. For example, a
            // 24-character name with two spaces becomes 22 characters and is then truncated to its
            // first 20.
            string userName = SdlUser.GetUserFirstLastName(pActiveUserID);

            if (!string.IsNullOrEmpty(userName))
            {
                userName = userName.Replace(" ", "");

                if (userName.Length > 20)
                    userName = userName.Substring(0, 20);
            }

            // taxSums collects one entry per tax rate for taxDetails, itemsArray holds the PayWay
            // entries (null while there are no payments), and itemSub holds the goodsDetails
            // lines.
            var taxSums = new List<TaxStruct>();
            JArray itemsArray = null;

            // The sort is written back into the invoice itself, so later users of
            // pInvoice.Transactions see this order too. Higher ProductIDs come first, which sets
            // the orderNumber sequence of goods lines and the order of payment entries.
            pInvoice.Transactions = pInvoice.Transactions.OrderByDescending(T => T.ProductID).ToList();
            // pGross and pincTax are the invoice-level gross and tax totals used in the summary
            // block; they are added to before any credit-note sign flip.
            decimal pincTax = 0, pGross = 0;

            int itemsCount = 0;
            JArray itemSub = new JArray();

            // The write-off path sends only the write-off transaction and ignores the rest of the
            // invoice, so no PayWay entries are built.
            if (pWriteOffTran != null)
            {
                // A write-off must be zero or negative; a positive amount returns false before any
                // request is made.
                if (pWriteOffTran.Amount > 0)
                    return false;

                pGross += pWriteOffTran.Amount;
                pincTax += pWriteOffTran.Tax1;

                SdhProductModel srcProd = SdhProduct.GetProduct(pWriteOffTran.ProductID);

                string goodsCode = srcProd.ESDGoodsCode;
                string measUnit = srcProd.ESDMeasureUnit;

                // Small products that have a master product take the master's goods code and
                // measure unit; if the master is not found, the product's own values stay.
                if (srcProd.IsSmallProduct && srcProd.MasterProductID > 0)
                {
                    SdhProductModel masterProd = SdhProduct.GetProduct(srcProd.MasterProductID);

                    if (masterProd != null)
                    {
                        goodsCode = masterProd.ESDGoodsCode;
                        measUnit = masterProd.ESDMeasureUnit;
                    }
                }

                // The quantity sent is the stored quantity divided by the conversion factor. The
                // unit price is scaled up by conv / SalesQuantity unless the product is bulk. For
                // example, conv 1000, SalesQuantity 500, Quantity 500 and UnitPrice 2 give qty
                // "0.50" and unitPrice 4.
                decimal conv = getESDMeasurementConversion(srcProd.MeasurementTypeID, measUnit, srcProd.IsBulkProduct);
                decimal euom = (decimal)pWriteOffTran.Quantity / conv;
                decimal uprice = pWriteOffTran.UnitPrice * (srcProd.IsBulkProduct ? 1 : conv / (srcProd.SalesQuantity > 0 ? srcProd.SalesQuantity : 1));

                // The tax rate is sent as a fraction, so Tax1Perc 18 becomes 0.18. The quantity is
                // formatted to two decimals as a string.
                JObject item = new JObject()
                {
                    { "item", goodsCode },
                    { "total", pWriteOffTran.Amount },
                    { "taxRate", pWriteOffTran.Tax1Perc / 100 },
                    { "tax", pWriteOffTran.Tax1 },
                    { "orderNumber", 0 },
                    { "discountFlag", 2 },
                    { "deemedFlag", 2 },
                    { "exciseFlag", 2 },
                    { "goodsCategoryId", "" },
                    { "qty", euom.ToString("0.00") },
                    { "unitPrice", uprice }
                };

                itemSub.Add(item);

                // The write-off's tax must have an ESD tax category code, otherwise an exception
                // is thrown rather than a false return.
                TaxInfo eTax = SdhTaxes.GetTaxInfo(pWriteOffTran.Tax1ID);

                if (string.IsNullOrEmpty(eTax.mESDTaxCategoryCode))
                    throw new Exception("ESD Tax Code not set for " + eTax.mName + " tax");

                // The write-off is added to taxSums directly instead of through addTaxRate, so it
                // forms the single tax summary entry for this payload.
                taxSums.Add(new TaxStruct()
                {
                    Rate = eTax.mPercentage / 100,
                     Code = eTax.mESDTaxCategoryCode,
                    GrossAmount = pWriteOffTran.Amount,
                    TaxAmount = pWriteOffTran.Tax1
                });
            }
            else
            {
                decimal discTot = 0;
                double discPerc = 0;
                int discTaxID = -1;

                // discTransCount supplies the orderNumber of each goods line and is incremented
                // each time a line is added to itemSub.
                decimal discTrans = 0, discTransIncTax = 0;
                int discTransCount = 0;

                for(int tIdx = 0; tIdx < pInvoice.Transactions.Count; tIdx++)
                {
                    // Rows with a payment type become PayWay entries instead of goods lines.
                    if (pInvoice.Transactions[tIdx].PaymentTypeID > 0)
                    {
                        // Payment types map to fixed mode codes: NewClub 101, Cash 102, CreditCard
                        // 103, Voucher and RedeemVoucher 107, and DebitCard, EFT and Zapper 106.
                        // Any other payment type falls back to 102.
                        int pmtType = 0;

                        if (pInvoice.Transactions[tIdx].PaymentTypeID == (int)MethodOfPayment.NewClub)
                            pmtType = 101;
                        else if (pInvoice.Transactions[tIdx].PaymentTypeID == (int)MethodOfPayment.Cash)
                            pmtType = 102;
                        else if (pInvoice.Transactions[tIdx].PaymentTypeID == (int)MethodOfPayment.CreditCard)
                            pmtType = 103;
                        else if (pInvoice.Transactions[tIdx].PaymentTypeID == (int)MethodOfPayment.Voucher || pInvoice.Transactions[tIdx].PaymentTypeID == (int)MethodOfPayment.RedeemVoucher)
                            pmtType = 107;
                        else if (pInvoice.Transactions[tIdx].PaymentTypeID == (int)MethodOfPayment.DebitCard || pInvoice.Transactions[tIdx].PaymentTypeID == (int)MethodOfPayment.EFT || pInvoice.Transactions[tIdx].PaymentTypeID == (int)MethodOfPayment.Zapper)
                            pmtType = 106;

                        if (pmtType <= 0)
                            pmtType = 102;

                        if (itemsArray == null)
                            itemsArray = new JArray();

                        // The payment amount is sign-flipped, so a stored -50 is sent as 50.
                        // orderNumber is the lowercased Alphabet enum name for the count of
                        // entries already added, starting from 0 for the first payment.
                        itemsArray.Add(new JObject()
                        {
                            { "paymentMode", pmtType },
                            { "paymentAmount", -1 * pInvoice.Transactions[tIdx].Amount },
                            { "orderNumber", ((Alphabet)itemsArray.Count).ToString().ToLower() }
                        });
                    }
                    else if (pInvoice.Transactions[tIdx].ExpenseTypeID != (int)e_ExpenseType.BalanceForward)
                    {
                        // Negative lines on a normal invoice are logged and left out, so they add
                        // nothing to the totals or tax sums. Credit notes keep them.
                        if (pCreditNoteTransID <= 0 && pInvoice.Transactions[tIdx].Amount < 0)
                        {
                            CustomLogger.CreateLog(pActiveVenue.VenueID, LordaliaLogType.EsdInvoiceSend, "EFRIS signInvoice: Skipping negative amount on non-credit-note invoice - transactionID: " + pInvoice.Transactions[tIdx].TransactionID);
                            continue;
                        }

                        decimal tAmt = pInvoice.Transactions[tIdx].Amount;
                        decimal tTax = pInvoice.Transactions[tIdx].Tax1;
                        // tTaxPerc is the rate as a fraction, such as 0.18 for 18. eZeroTax marks
                        // tax category code "03", which is sent with "-" in place of a rate.
                        double tTaxPerc = pInvoice.Transactions[tIdx].Tax1Perc / 100;
                        TaxInfo eTax = GarletorCache.Taxes.FirstOrDefault(tx => tx.mTaxID == pInvoice.Transactions[tIdx].Tax1ID);
                        bool eZeroTax = eTax.mESDTaxCategoryCode == "03";

                        JObject item = null;

                        decimal conv = 1;
                        string goodsCode = string.Empty;
                        string commCode = string.Empty;
                        string measUnit = string.Empty;
                        string itemName = string.Empty;

                        // Goods codes come from the first source that applies, checked in order:
                        // the linked levy, then the product, then the expense type. If none
                        // applies, the codes stay as empty strings.
                        if (pInvoice.Transactions[tIdx].LevyID > 0)
                        {
                            // A levy line throws if the levy cache is empty, if the levy has no
                            // goods code, or if its tax lacks an ESD tax category code.
                            if (GarletorCache.ListIsNullOrEmpty(GarletorCache.Levies))
                                throw new Exception("Transaction linked to levy but no levies exist in cache - TransactionID: " + pInvoice.Transactions[tIdx].TransactionID);

                            LevyInfo lev = GarletorCache.Levies.Find(L => L.mLevyID == pInvoice.Transactions[tIdx].LevyID);

                            if (string.IsNullOrEmpty(lev.ESDGoodsCode))
                                throw new Exception("ESDGoodsCode not set up for levy - " + lev.mLevyID);

                            if (pInvoice.Transactions[tIdx].Tax1ID > 0)
                            {
                                TaxInfo levTax = SdhTaxes.GetTaxInfo(pInvoice.Transactions[tIdx].Tax1ID);

                                if (string.IsNullOrEmpty(levTax.mESDTaxCategoryCode))
                                    throw new Exception("ESD Tax Code not set for " + levTax.mName + " tax");
                            }

                            goodsCode = lev.ESDGoodsCode;
                            commCode = lev.ESDCategoryCode;
                            measUnit = lev.ESDMeasureUnit;
                            itemName = lev.ESDName;
                        }
                        else if (pInvoice.Transactions[tIdx].ProductID > 0)
                        {
                            SdhProductModel prod = SdhProduct.GetProduct(pInvoice.Transactions[tIdx].ProductID);

                            if (prod != null)
                            {
                                // Service products keep a conversion factor of 1, so their stored
                                // quantity is sent unchanged.
                                bool isService = prod.ESDIsService;

                                goodsCode = prod.ESDGoodsCode;
                                commCode = prod.ESDCategoryCode;
                                measUnit = prod.ESDMeasureUnit;
                                itemName = prod.ESDName;

                                if (!isService)
                                {
                                    // Small products report under their master product's codes and
                                    // measure unit when the master exists.
                                    if (prod.IsSmallProduct && prod.MasterProductID > 0)
                                    {
                                        SdhProductModel masterProd = SdhProduct.GetProduct(prod.MasterProductID);

                                        if (masterProd != null)
                                        {
                                            goodsCode = masterProd.ESDGoodsCode;
                                            commCode = masterProd.ESDCategoryCode;
                                            measUnit = masterProd.ESDMeasureUnit;
                                            itemName = masterProd.ESDName;
                                        }
                                    }

                                    // The conversion is also divided by SalesQuantity when that is
                                    // positive. For example, a factor of 1000 and SalesQuantity 2
                                    // give conv 500, so a stored quantity of 1000 is sent as 2.
                                    conv = getESDMeasurementConversion(prod.MeasurementTypeID, measUnit, prod.IsBulkProduct);
                                    conv /= prod.SalesQuantity > 0 ? prod.SalesQuantity : 1;
                                }
                            }
                        }
                        else if (pInvoice.Transactions[tIdx].ExpenseTypeID > 0)
                        {
                            SdlExpenseTypeModel ete = GarletorCache.ExpenseTypes.Find(E => E.ExpenseTypeID == pInvoice.Transactions[tIdx].ExpenseTypeID);

                            if (ete != null)
                            {
                                goodsCode = ete.ESDGoodsCode;
                                commCode = ete.ESDCategoryCode;
                                measUnit = ete.ESDMeasureUnit;
                                itemName = ete.ESDName;
                            }
                        }

                        // item is a holder for the codes chosen above; its fields are read back
                        // when item2 is built below.
                        item = new JObject()
                        {
                            { "itemCode", goodsCode },
                            { "commodityCategoryCode", commCode },
                            { "measureUnit", measUnit },
                            { "Name", itemName },
                        };

                        if (item == null)
                            return false;

                        // Amounts and tax are rounded to 2 decimals, with halves away from zero,
                        // before they are added to the totals or tax sums.
                        tAmt = Math.Round(tAmt, 2, MidpointRounding.AwayFromZero);
                        tTax = Math.Round(tTax, 2, MidpointRounding.AwayFromZero);

                        // A zero quantity or zero conversion would divide by zero in the quantity
                        // and unit-price steps below, so the line is logged and left out.
                        if (pInvoice.Transactions[tIdx].Quantity == 0 || conv == 0)
                        {
                            CustomLogger.CreateLog(pActiveVenue.VenueID, LordaliaLogType.EsdInvoiceSend, "EFRIS signInvoice: Skipping transaction with no quantity - transactionID: " + pInvoice.Transactions[tIdx].TransactionID);
                            continue;
                        }

                        decimal tQty = (decimal)pInvoice.Transactions[tIdx].Quantity / conv;
                        pGross += tAmt;
                        pincTax += tTax;
                        // The unit price comes from the rounded line amount and is kept to 4
                        // decimals. For example, 10.00 over a quantity of 3 gives 3.3333.
                        decimal tUnitP = Math.Round((tAmt) / tQty, 4, MidpointRounding.AwayFromZero);

                        // On credit notes the line total, tax and quantity are made negative while
                        // the unit price stays positive. The invoice totals were already added
                        // before this flip and are negated later as a whole.
                        if (pCreditNoteTransID > 0)
                        {
                            if (tAmt > 0)
                            {
                                tAmt *= -1;
                                tTax *= -1;
                            }

                            if (tQty > 0)
                                tQty *= -1;

                            if (tUnitP < 0)
                                tUnitP *= -1;
                        }
                        
                        JObject item2 = new JObject()
                        {
                            { "item", item["Name"].ToString() },
                            { "itemCode", item["itemCode"].ToString() },
                            { "total", tAmt },
                            { "taxRate", eZeroTax ? "-" : tTaxPerc.ToString() },
                            { "tax", tTax },
                            { "orderNumber", discTransCount },
                            { "discountFlag", discTot - discTransIncTax != 0 ? 1 : 2 },
                            { "deemedFlag", 2 },
                            { "exciseFlag", 2 },
                            { "goodsCategoryId", item["commodityCategoryCode"].ToString() },
                        };

                        TaxStruct writeOffTax;
                        // addTaxRate receives taxSums by ref and hands back through out the
                        // TaxStruct for this line's tax. If that entry's code is "03", the line's
                        // taxRate is replaced by "-", even when the cached tax lookup above did
                        // not flag it.
                        addTaxRate(ref taxSums, tAmt, tTax, tTaxPerc, pInvoice.Transactions[tIdx].Tax1ID, out writeOffTax);

                        if (writeOffTax.Code == "03")
                            item2["taxRate"] = "-";

                        // qty, unitPrice and unitOfMeasure are appended after the tax-rate check,
                        // so they follow the other fields in the line's JSON.
                        item2.Add("qty", tQty);
                        item2.Add("unitPrice", tUnitP);
                        item2.Add("unitOfMeasure", item["measureUnit"].ToString());

                        // itemsCount becomes summary.itemCount and counts goods lines only, not
                        // payments or skipped rows.
                        itemsCount++;

                        if (discTot - discTransIncTax < 0)
                        {
                            decimal trnDisc = Math.Round(discTot / discTrans * tAmt, 2, MidpointRounding.AwayFromZero);

                            if (trnDisc < discTot - discTransIncTax)
                                trnDisc = discTot - discTransIncTax;

                            discTransIncTax += trnDisc;

                            decimal trnDiscTax = SdhTransaction.CalcTax(trnDisc, (decimal)discPerc);

                            trnDisc = Math.Round(trnDisc, 2, MidpointRounding.AwayFromZero);
                            trnDiscTax = Math.Round(trnDiscTax, 2, MidpointRounding.AwayFromZero);

                            if (discTot != 0)
                                item2.Add("discountTotal", trnDisc);

                            itemSub.Add(item2);

                            discTransCount++;

                            pGross += trnDisc;
                            pincTax += trnDiscTax;

                            if (pCreditNoteTransID > 0)
                            {
                                trnDisc *= -1;
                                trnDiscTax *= -1;
                            }

                            decimal dQty = tQty;
                            decimal dUnitP = dQty != 0 ? Math.Round(trnDisc / dQty, 4, MidpointRounding.AwayFromZero) : 0;

                            JObject item3 = new JObject()
                            {
                                { "item", item["Name"].ToString() + " (Discount)" },
                                { "itemCode", item["itemCode"].ToString() },
                                { "total", trnDisc },
                                { "taxRate", discPerc / 100 },
                                { "tax", trnDiscTax },
                                { "orderNumber", discTransCount },
                                { "discountFlag", 0 },
                                { "deemedFlag", 2 },
                                { "exciseFlag", 2 },
                                { "goodsCategoryId", item["commodityCategoryCode"].ToString() },
                                { "qty", dQty },
                                { "unitPrice", dUnitP },
                                { "unitOfMeasure", item["measureUnit"].ToString() }
                            };

                            itemSub.Add(item3);

                            TaxStruct discTax;
                            addTaxRate(ref taxSums, trnDisc, trnDiscTax, discPerc / 100, discTaxID, out discTax);

                            if (discTax.Code == "03")
                                ((JObject)itemSub[itemSub.Count - 1])["taxRate"] = "-";

                            discTransCount++;
                        }
                        else
                        {
                            // The line is added with the current orderNumber, and the counter then
                            // moves on for the next line.
                            itemSub.Add(item2);
                            discTransCount++;
                        }
                    }
                }
            }

            // With no goods lines (for example only payments, or every row skipped), the invoice
            // is flagged as printed and saved locally without sending. The result is true when the
            // save reports no message.
            if (itemSub == null || itemSub.Count <= 0)
            {
                pInvoice.ESDPrinted = true;
                pInvoice = SdhInvoice.SaveInvoice(pInvoice, pInvoice.UserID, out string not, false);
                return string.IsNullOrEmpty(not);
            }

            CurrencyCodes.CurrencyCodes codes = new CurrencyCodes.CurrencyCodes();
            // The ISO currency code is found from the venue's numeric currency number.
            CurrencyCode curCode = codes.CurrCodes.Find(C => C.Number == pActiveVenue.CurrencyNumber);

            //Totals
            pGross = Math.Round(pGross, 2, MidpointRounding.AwayFromZero);
            // The totals are rounded once more after summing, because discount amounts may have
            // been added unrounded.
            pincTax = Math.Round(pincTax, 2, MidpointRounding.AwayFromZero);

            // Credit-note totals are forced negative to match the negated line amounts.
            if (pCreditNoteTransID > 0 && pGross > 0)
            {
                pGross *= -1;
                pincTax *= -1;
            }

            JArray taxes = new JArray();

            // Each tax sum becomes a taxDetails entry whose net is gross minus tax. For example,
            // gross 118 and tax 18 give net 100. Code "03", compared after trimming and
            // lowercasing, is sent with rate "-".
            foreach (TaxStruct ts in taxSums)
            {
                taxes.Add(new JObject()
                {
                    { "taxRate", ts.Code.Trim().ToLower() == "03" ? "-" : ts.Rate.ToString() },
                    { "taxCategoryCode", ts.Code },
                    { "netAmount", ts.GrossAmount - ts.TaxAmount },
                    { "grossAmount", ts.GrossAmount },
                    { "taxAmount", ts.TaxAmount },
                });
            }

            JObject invoice;

            // A credit note must reference the original EFRIS invoice ID. If it was not stored
            // locally, it is looked up by the EFRIS invoice number.
            if (pCreditNoteTransID > 0)
            {
                string id = pInvoice.ESDInvoiceID;

                if (string.IsNullOrEmpty(id))
                {
                    string tmpJson = Utils.JsonExtensions.ConvertJsonToString(new JObject()
                    {
                        { "invoiceNo", pInvoice.ESDInvoiceNumber }
                    });

                    // The lookup uses the same envelope as the main request: the JSON as Base64
                    // UTF-8 text, a fixed DataDescription and the caller's signature. Any error
                    // string makes the method return false.
                    JObject inv = doRequest(new JObject()
                    {
                        {"content", Convert.ToBase64String(Encoding.UTF8.GetBytes(tmpJson)) },
                        {"DataDescription", new JObject()
                            {
                               { "codeType", 0 },
                               { "encryptCode", 1 },
                               { "zipCode", 0 }
                            }
                        },
                        { "siganture", pSignature }
                    }, pActiveVenue, GarletorCache.Interfaces, getUserName(pActiveUserID), InterfaceCode.InvoiceDetails, string.Empty, out string ierr);

                    if (!string.IsNullOrEmpty(ierr))
                        return false;

                    id = ExtensionMethods.IsNullOrEmpty(inv["basicInformation"]) || ExtensionMethods.IsNullOrEmpty(inv["basicInformation"]["invoiceId"]) ? string.Empty : inv["basicInformation"]["invoiceId"].ToString();

                    // A successful response that lacks basicInformation.invoiceId is logged and
                    // the credit note is abandoned.
                    if (string.IsNullOrEmpty(id))
                    {
                        CustomLogger.CreateLog(-1, LordaliaLogType.EsdInvoiceSend, "Invoice ID retrieved from Efris Invoice Number is null.");
                        return false;
                    }
                }

                // The credit-note body carries the current time as the application time, the
                // original ID and number, and buyer details. The buyer name is cut to 256
                // characters and the address to 500.
                invoice = new JObject()
                {
                    {"oriInvoiceId", id },
                    {"oriInvoiceNo", pInvoice.ESDInvoiceNumber },
                    {"applicationTime", Methods.GetCurrentDate().ToString("yyyy-MM-dd HH:mm:ss") },
                    {"invoiceApplyCategoryCode", "101" },
                    {"currency", curCode.Code },
                    {"dataSource", 106 },
                    {"basicInformation", new JObject()
                        {
                            { "operator", userName },
                            { "invoiceKind", 1 }
                        }
                    },
                    {"buyerDetails", new JObject()
                        {
                            {"buyerTin", pInvoice.BuyerTPIN },
                            {"buyerLegalName", string.IsNullOrEmpty(pInvoice.BuyerRegName) || pInvoice.BuyerRegName.Length <= 256 ? pInvoice.BuyerRegName : pInvoice.BuyerRegName.Substring(0, 256) },
                            {"buyerAddress", string.IsNullOrEmpty(pInvoice.BuyerAddress) || pInvoice.BuyerAddress.Length <= 500 ? pInvoice.BuyerAddress : pInvoice.BuyerAddress.Substring(0, 500) },
                            {"buyerType", pInvoice.BuyerType }
                        }
                    },
                    {"goodsDetails", itemSub },
                    {"taxDetails", taxes },
                    { "summary", new JObject()
                        {
                            { "modeCode", 0 },
                            {"netAmount", pGross - pincTax },
                            {"grossAmount", pGross},
                            {"taxAmount", pincTax},
                            {"itemCount", itemsCount }
                        }
                    }
                };

                // A supplied reason is sent with code "105" plus its text; without one, code "104"
                // is sent.
                if (!string.IsNullOrEmpty(pReason))
                {
                    invoice["reasonCode"] = "105";
                    invoice["reason"] = pReason;
                }
                else
                    invoice["reasonCode"] = "104";
            }
            else
            { 
                // The normal invoice body takes the seller details from the venue, the device
                // number from the interface settings, and the issue date from the invoice. The
                // local InvoiceID is sent as the seller reference number.
                invoice = new JObject()
                {
                    {"sellerDetails", new JObject()
                        {
                            { "tin", pActiveVenue.VATRegNo},
                            { "legalName", pActiveVenue.Name},
                            { "emailAddress", pActiveVenue.EmailManager},
                            { "referenceNo", pInvoice.InvoiceID.ToString()},
                            { "branchName", pActiveVenue.Name}
                        }
                    },
                    {"basicInformation", new JObject()
                        {
                            { "deviceNo", GarletorCache.Interfaces.ESDPosSerialNumber},
                            { "issuedDate", pInvoice.IssueDate.ToString("yyyy-MM-dd HH:mm:ss")},
                            { "operator", userName },
                            {"currency", curCode.Code },
                            { "invoiceType", 1 },
                            { "invoiceKind", 1 },
                            {"dataSource", 106 }
                        }
                    },
                    {"buyerDetails", new JObject()
                        {
                            {"buyerTin", pInvoice.BuyerTPIN },
                            {"buyerLegalName", string.IsNullOrEmpty(pInvoice.BuyerRegName) || pInvoice.BuyerRegName.Length <= 256 ? pInvoice.BuyerRegName : pInvoice.BuyerRegName.Substring(0, 256) },
                            {"buyerAddress", string.IsNullOrEmpty(pInvoice.BuyerAddress) || pInvoice.BuyerAddress.Length <= 500 ? pInvoice.BuyerAddress : pInvoice.BuyerAddress.Substring(0, 500) },
                            {"buyerType", pInvoice.BuyerType}
                        }
                    },
                    {"goodsDetails", itemSub },
                    {"taxDetails", taxes },
                    { "summary", new JObject()
                        {
                            { "modeCode", 0 },
                            {"netAmount", pGross - pincTax },
                            {"grossAmount", pGross},
                            {"taxAmount", pincTax},
                            {"itemCount", itemsCount }
                        }
                    }
                };
            }

            // The plain JSON is also passed to doRequest alongside the encoded envelope.
            string json = Utils.JsonExtensions.ConvertJsonToString(invoice);

            JObject jobj = new JObject()
            {
                {"content", Convert.ToBase64String(Encoding.UTF8.GetBytes(json))},
                { "DataDescription", new JObject()
                    {
                        { "codeType", 0 },
                        { "encryptCode", 1 },
                        { "zipCode", 0 }
                    }
                },
                { "siganture", pSignature },
            };

            // Payment modes are attached only to normal invoices that had payment rows.
            if (itemsArray != null && pCreditNoteTransID <= 0)
                jobj["PayWay"] = itemsArray;

            // The interface code follows the mode: CreditApplication for credit notes, and
            // BillingUpload otherwise.
            JObject resp = doRequest(jobj, pActiveVenue, GarletorCache.Interfaces, getUserName(pActiveUserID), pCreditNoteTransID > 0 ? InterfaceCode.CreditApplication : InterfaceCode.BillingUpload, json, out string err);

            if (resp != null)
            {
                // For credit notes, a response without referenceNo counts as success with nothing
                // stored. Otherwise success depends on storing the reference number against the
                // invoice.
                if (pCreditNoteTransID > 0)
                {
                    return ExtensionMethods.IsNullOrEmpty(resp["referenceNo"]) || await SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, resp["referenceNo"].ToString(), string.Empty, pInvoice.ESDInvoiceNumber, string.Empty, true);
                }
                else
                {
                    // Missing response fields become empty strings, so the confirmation is still
                    // stored when some of them are absent.
                    string qrCode = ExtensionMethods.IsNullOrEmpty(resp["summary"]) || ExtensionMethods.IsNullOrEmpty(resp["summary"]["qrCode"]) ? string.Empty : resp["summary"]["qrCode"].ToString();
                    string antiFake = ExtensionMethods.IsNullOrEmpty(resp["basicInformation"]) || ExtensionMethods.IsNullOrEmpty(resp["basicInformation"]["antifakeCode"]) ? string.Empty : resp["basicInformation"]["antifakeCode"].ToString();
                    string invoiceId = ExtensionMethods.IsNullOrEmpty(resp["basicInformation"]) || ExtensionMethods.IsNullOrEmpty(resp["basicInformation"]["invoiceId"]) ? string.Empty : resp["basicInformation"]["invoiceId"].ToString();
                    string invoiceNo = ExtensionMethods.IsNullOrEmpty(resp["basicInformation"]) || ExtensionMethods.IsNullOrEmpty(resp["basicInformation"]["invoiceNo"]) ? string.Empty : resp["basicInformation"]["invoiceNo"].ToString();

                    // The write-off transaction's ID is passed along with the confirmation, or -1
                    // when there was none.
                    return await SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, qrCode, antiFake, invoiceNo, invoiceId, false, pWriteOffTran == null ? -1 : pWriteOffTran.TransactionID);
                }
            }

            // A null response from doRequest counts as failure.
            return false;
        }
    }
}
