/*
 * Sends invoices, credit notes, purchases, stock levels and import decisions to a fiscal device
 * service as JSON over HTTP, and reads tax codes and pending import items back from it. For a
 * sale, SignInvoice hands the invoice to signInvoice, which builds item lines from the invoice
 * transactions, converts amounts, attaches tax and levy codes, posts to /Invoice and stores the
 * returned QR code, signature and sequence through SdhInvoice.UpdateESDConfirmation. After a
 * success, PostUnsigned works through invoices and credit notes still awaiting a signature.
 * Purchases go through SavePurchase, then SaveGRVStock and UpdateStockMaster, which sends stock as
 * an absolute quantity. Every call goes through doWebRequest and CheckResponseSuccess, and reads
 * its settings from GarletorCache.Interfaces and GarletorCache.ActiveVenue, so that cache must be
 * loaded first.
 */
using CurrencyCodes;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json.Linq;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Utils;

namespace BelraBex
{
    /// <summary>
    /// All members are static and keep no state of their own. Posted state lives in the database as
    /// ESDDatePosted values, and the only value written to the shared cache is the time of the last
    /// request.
    /// </summary>
    public class ZambiaESD
    {
        /// <summary>
        /// Each member has an explicit number, so the value stored or sent for a member stays the
        /// same even if the members are reordered.
        /// </summary>
        public enum ZRAStockType
        {
            Import = 0,
            Purchase = 1,
            Return = 2,
            Sale = 3,
            Adjustment = 4
        }

        /// <summary>
        /// Returns without contacting the service when the invoice has no transactions. Failures
        /// are logged inside signInvoice rather than thrown, so the caller gets no exception when
        /// signing fails.
        /// </summary>
        public static async Task SignInvoice(SdhInvoiceModel pInvoice, int pExpTransID, SdhTransactionModel pTran, SdlVenueInfoModel pActiveVenue, int pActiveUserID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (GarletorCache.ListIsNullOrEmpty(pInvoice.Transactions))
                return;
            // A positive pExpTransID makes signInvoice send the invoice as a credit note (receipt
            // type "R"). A non-null pTran replaces all invoice lines with that one write-off line.
            bool success = await signInvoice(pInvoice, pExpTransID, pTran, pActiveVenue, pActiveUserID);
            // The backlog of unsigned documents is only tried after this invoice was signed, so it
            // runs when the service has just answered successfully.
            if (success)
                PostUnsigned(pActiveVenue, pActiveUserID);
        }

        /// <summary>
        /// Signs pending sales first and credit notes second, all created from ESDStartDate onward.
        /// Any exception from a fetch or a lookup stops the rest of the pass and is logged as Info.
        /// </summary>
        private static async Task PostUnsigned(SdlVenueInfoModel pActiveVenue, int pActiveUserID)
        {
            try
            {
                var ESDInvoices = await SdhInvoice.getUnsignedESDInvoices(GarletorCache.Interfaces.ESDStartDate);
                if (!GarletorCache.ListIsNullOrEmpty(ESDInvoices))
                {
                    // Passing -1 as the credit note ID makes each of these go out as a plain sale
                    // ("S").
                    foreach (var invoice in ESDInvoices)
                        await signInvoice(invoice, -1, null, pActiveVenue, pActiveUserID);
                }
                // Credit notes come back as invoice models. The linked credit note transaction ID
                // is what switches signInvoice into credit note mode.
                ESDInvoices = await SdhInvoice.getUnsignedESDCredNotes(GarletorCache.Interfaces.ESDStartDate);
                if (!GarletorCache.ListIsNullOrEmpty(ESDInvoices))
                    foreach (var invoice in ESDInvoices)
                    {
                        var transID = await SdhTransaction.GetInvoiceCreditNoteTransactionID(invoice.InvoiceID);
                        // Credit notes with no linked transaction are skipped, because signing
                        // them with an ID of zero or less would send them as sales.
                        if (transID > 0)
                            await signInvoice(invoice, transID, null, pActiveVenue, pActiveUserID);
                    }
            }
            catch (Exception e)
            {
                // The venue is taken from the cache rather than from pActiveVenue, and the entry
                // is logged at Info level.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Info, "", e);
            }
        }

        /// <summary>
        /// Holds one tax total per tax code. Rate is a fraction, so a 16 percent tax is stored as
        /// 0.16.
        /// </summary>
        struct TaxStruct
        {
            public decimal TaxAmount;
            public decimal GrossAmount;
            public double Rate;
            public string Code;
        }

        /// <summary>
        /// Returns true only when the service answers 200 with success and the confirmation is
        /// saved, or when no item lines result and the invoice is saved as printed. Every
        /// exception, including the validation throws below, is caught, logged against the invoice
        /// venue and turned into false.
        /// </summary>
        private static async Task<bool> signInvoice(SdhInvoiceModel pInvoice, int pCreditNoteTransID, SdhTransactionModel pWriteOffTran, SdlVenueInfoModel pActiveVenue, int pActiveUserID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            try
            {
                // The name is cut to 60 characters by getUserName.
                var username = getUserName(pActiveUserID);
                var taxes = new List<TaxStruct>();
                // Sorting by ProductID in descending order replaces the invoice's own list, so
                // item sequence numbers follow product ID order rather than the order in which
                // lines were entered.
                pInvoice.Transactions = pInvoice.Transactions.OrderByDescending(T => T.ProductID).ToList();
                var conversionRatesFound = new List<double>();
                // The same payment type code is sent for every invoice, whatever the tender used.
                var pmtTyCd = "01"; 
                var levies = GarletorCache.Levies;
                var trans = new JArray();
                var prods = new List<SdhProductModel>();
                var CC = new CurrencyCodes.CurrencyCodes();
                int currNumber = pActiveVenue.CurrencyNumber;
                decimal conversionRate = Decimal.One;
                // Looks up the venue's currency number in the CurrencyCodes table. The code found
                // here decides whether ZMW conversion is needed.
                var currency = CC.CurrCodes.Find(C => C.Number == currNumber);
                // Venues that do not trade in ZMW need a cached exchange record for ZMW. For ZMW
                // venues the rate stays 1.
                if (currency.Code != "ZMW")
                {
                    if (GarletorCache.Currencies.IsNullOrEmpty())
                        throw new Exception("No foreign exchange has been set up. Please ensure that foreign exchange for Zambian Kwacha has been set up to use the Smart Invoice.");
                    var ZMWcurrency = CC.CurrCodes.Find(C => C.Code.ToUpper() == "ZMW");
                    if (ZMWcurrency==null|| string.IsNullOrEmpty(ZMWcurrency.Code))
                        throw new Exception("No currency code found for ZMW. ");
                    var dbCurrency = GarletorCache.Currencies.Find(C => C.CurrencyNumber == ZMWcurrency.Number);
                    if (dbCurrency == null)
                        throw new Exception("No foreign exchange set up for ZMW. ");
                    // This is the ZMW record's rate, used further down to multiply venue-currency
                    // amounts into ZMW.
                    conversionRate = dbCurrency.ExchangeRate;

                    if (pInvoice.ReservationID > 0)
                    {
                        //override with actual rate used in reservation if available
                        var resModel = await SdhReservation.Load(pInvoice.ReservationID);
                        // A rate stored on the linked reservation replaces the cached rate, but
                        // only when it is positive and was recorded for ZMW.
                        if (resModel != null && resModel.CurrencyRate > 0 && resModel.CurrencyNumber == ZMWcurrency.Number)
                            conversionRate = resModel.CurrencyRate;
                    }
                    
                    // A zero rate aborts the invoice. The catch below logs it, and the invoice
                    // stays unsigned.
                    if (conversionRate == 0)
                        throw new Exception("There was an error calculating the conversion rate for the invoice " + pInvoice);
                }

                var reqMessage = new JObject();
                // If the venue currency is in this list, amounts are sent unchanged in that
                // currency together with the rate. Otherwise they are multiplied into ZMW and sent
                // with a rate of 1. ZMW is in the list, so a ZMW venue is sent as "ZMW" with its
                // rate of 1.
                var foreignCurrencies = new List<string>() { "USD", "ZAR", "ZMW", "GBP", "EUR", "CNY" };
                bool isForeignCurrency = foreignCurrencies.Contains(currency.Code);
                // The write-off path sends a single line built from the write-off transaction in
                // place of the invoice lines. The amount must be zero or negative.
                if (pWriteOffTran != null)
                {
                    if (pWriteOffTran.Amount > Decimal.Zero)
                        throw new Exception("Write off amount must be negative. Write off Transaction:" + pWriteOffTran);
                    // trans is still empty here, so this line gets sequence 1. The tax rate is
                    // sent as a fraction, so 16 percent becomes 0.16.
                    var tran = new JObject { ["itemSeq"] = trans.Count + 1,
                        ["itemCd"] = "",
                        ["itemClsCd"] = "",
                        ["itemNm"] = "",
                        ["total"] = pWriteOffTran.Amount,
                        ["taxRate"] = pWriteOffTran.Tax1Perc / 100d,
                        ["tax"] = pWriteOffTran.Tax1,
                        ["orderNumber"] = 0,
                        ["discountFlag"] = 2,
                        ["deemedFlag"] = 2,
                        ["exciseFlag"] = 2,
                        ["goodsCategoryId"] = "",
                        ["qty"] = pWriteOffTran.Quantity,
                        ["unitPrice"] = pWriteOffTran.UnitPrice
                    };
                    trans.Add(tran);
                    var taxInfo = SdhTaxes.GetTaxInfo(pWriteOffTran.Tax1ID);
                    // A tax without a category code cannot be reported, so the whole write-off is
                    // rejected.
                    if (string.IsNullOrEmpty(taxInfo.mESDTaxCategoryCode))
                        throw new Exception("ESD Tax Code not set for " + taxInfo.mName + " tax");
                    taxes.Add(new TaxStruct { Rate = taxInfo.mPercentage / 100, Code = taxInfo.mESDTaxCategoryCode, GrossAmount = pWriteOffTran.Amount, TaxAmount = pWriteOffTran.Tax1 });
                }
                else
                {
                    int count = 0;
                    for (int i = 0; i < pInvoice.Transactions.Count; i++)
                    {
                        // Payment lines and tips on account are not items for sale, so they are
                        // left out and consume no sequence number.
                        if (pInvoice.Transactions[i].PaymentTypeID > 0 || pInvoice.Transactions[i].ExpenseTypeID == (long)C.ExpenseTypes.TipOnAcc)
                            continue;
                        
                        // The levy-inclusive amount is preferred when it is positive. For example,
                        // an amount of 100 with 10 in levies gives a gross of 110.
                        var grossAmount = pInvoice.Transactions[i].AmountInclLevies > 0 ? pInvoice.Transactions[i].AmountInclLevies : pInvoice.Transactions[i].Amount;
                        var taxPerc = pInvoice.Transactions[i].Tax1Perc;
                        JObject itemObj = null;

                        // Product lines take their codes from the product record. Expense lines
                        // take them from the cached expense type and always send an RRP of 0.
                        if (pInvoice.Transactions[i].ProductID > 0)
                        {
                            var product = SdhProduct.GetProduct(pInvoice.Transactions[i].ProductID);
                            if (product != null)
                            {
                                bool isService = product.ESDIsService;
                                itemObj = new JObject
                                {
                                    ["itemCode"] = product.ESDGoodsCode,
                                    ["commodityCategoryCode"] = product.ESDCategoryCode,
                                    ["Name"] = product.ESDName,
                                    ["itemClsCd"] = product.ESDClassCode,
                                    ["RRP"] = product.RRP
                                };

                                prods.Add(product);
                            }
                        }
                        else if (pInvoice.Transactions[i].ExpenseTypeID > 0)
                        {
                            var expType = GarletorCache.ExpenseTypes.Find(E => E.ExpenseTypeID == pInvoice.Transactions[i].ExpenseTypeID);
                            if (expType != null)
                            {
                                bool isService = expType.ESDIsService;
                                itemObj = new JObject
                                {
                                    ["itemCode"] = expType.ESDGoodsCode,
                                    ["commodityCategoryCode"] = expType.ESDCategoryCode,
                                    ["Name"] = expType.ESDName,
                                    ["itemClsCd"] = expType.ESDClassCode,
                                    ["RRP"] = 0
                                };
                            }
                        }

                        // Levy lines are never sent as items. Their tax codes are attached to the
                        // line they came from, in the inner loop below.
                        if (pInvoice.Transactions[i].LevyID <= 0)//not a levy transaction
                        {
                            // Any non-levy line without a usable product or expense type aborts
                            // the whole invoice, not just that line.
                            if (itemObj == null)
                                throw new Exception("Item could not be initialised. Please check that the transaction has a valid expense type / product. Transaction:" + pInvoice.Transactions[i]);

                            // With a rate of 20 and a currency outside the list, a gross of 50
                            // becomes 1000.0000. For a listed currency, 50 stays 50.0000 and is
                            // only rounded to 4 decimals.
                            grossAmount = Math.Round(grossAmount * (isForeignCurrency ? 1 : conversionRate), 4, MidpointRounding.AwayFromZero);
                            string taxCode = string.Empty;
                            string ltCode = string.Empty;

                            var taxCodes = new JArray();
                            // The line's own tax category code goes first. Levy codes follow it.
                            if (pInvoice.Transactions[i].Tax1ID > 0)
                            {
                                var taxInfo = SdhTaxes.GetTaxInfo(pInvoice.Transactions[i].Tax1ID);
                                if (!string.IsNullOrEmpty(taxInfo.mESDTaxCategoryCode))
                                    taxCodes.Add(taxInfo.mESDTaxCategoryCode);
                            }
                                

                            // Scans all transactions for levy lines whose LevySource_TransactionID
                            // points at the current line, and appends each levy's category code. A
                            // line with one VAT code and one linked levy ends up with two codes.
                            if (!GarletorCache.ListIsNullOrEmpty(levies))
                            {
                                for (int j = 0; j < pInvoice.Transactions.Count; j++)
                                {
                                    if (pInvoice.Transactions[j].LevySource_TransactionID == pInvoice.Transactions[i].TransactionID)
                                    {
                                        var lev = levies.Find(L => L.mLevyID == pInvoice.Transactions[j].LevyID);
                                        if (!string.IsNullOrEmpty(lev.mESDTaxCategoryCode))
                                            taxCodes.Add(lev.mESDTaxCategoryCode);
                                    }
                                }
                            }

                            int qty = pInvoice.Transactions[i].Quantity;
                            // Unit price is gross divided by quantity, rounded to 4 places. For
                            // example, 1000 over 3 units gives 333.3333.
                            decimal uPrice = Math.Round(grossAmount / qty, 4, MidpointRounding.AwayFromZero);

                            // ItemSequenceNumber counts only the lines already added, so numbers
                            // stay consecutive even when lines are skipped.
                            var invoiceItemShareObj = new JObject
                            {
                                ["ItemSequenceNumber"] = trans.Count + 1,
                                ["itemCode"] = itemObj["itemCode"].ToString(),
                                ["itemClassificationCode"] = itemObj["itemClsCd"].ToString(),
                                ["ItemDesc"] = itemObj["Name"].ToString(),
                                ["Quantity"] = qty,
                                ["isTaxInclusive"] = true,
                                ["UnitPrice"] = uPrice,
                                ["TotalAmount"] = grossAmount,
                                ["DiscountAmount"] = Decimal.Zero,
                                ["TaxCodes"] = taxCodes
                            };

                            // RRP is added only to lines that carry tax code "B".
                            if (taxCodes.Any(T => T.ToString() == "B"))
                                invoiceItemShareObj["RRP"] = itemObj["RRP"];
                            
                            trans.Add(invoiceItemShareObj);
                            count++;
                        }
                    }
                }
                // If no item lines result, the invoice is marked as printed and saved without
                // contacting the service. The result then depends only on whether the save
                // returned a message.
                if (trans == null || trans.Count <= 0)
                {
                    pInvoice.ESDPrinted = true;
                    pInvoice = SdhInvoice.SaveInvoice(pInvoice, pInvoice.UserID, out var msg, false, null);
                    return string.IsNullOrEmpty(msg);
                }
                // "S" marks a sale and "R" a credit note. Only the credit note ID decides which
                // one is used.
                string invoiceType = "S";
                if (pCreditNoteTransID > 0)
                    invoiceType = "R";//credit note
                var vendor = GarletorCache.Interfaces.ESDPosVendor;


                // A venue without an invoice prefix sends the bare invoice ID.
                string prfx = String.IsNullOrEmpty(GarletorCache.ActiveVenue.InvoicePrefix) ? "" : GarletorCache.ActiveVenue.InvoicePrefix;

                // SaleDate carries the time down to the second. conversionRate is the rounded rate
                // for listed currencies and 1 otherwise, because unlisted amounts were already
                // converted to ZMW above.
                reqMessage = new JObject
                {
                    ["InvoiceNumber"] = $"{prfx}{pInvoice.InvoiceID}",
                    ["sdcId"] = vendor,
                    ["ReceiptTypeCode"] = invoiceType,
                    ["PaymentTypeCode"] = pmtTyCd,
                    ["SaleDate"] = pInvoice.DateCreated.ToString("yyyyMMddHHmmss"),
                    ["IssuerId"] = pActiveUserID.ToString(),
                    ["IssuerName"] = username,
                    ["currencyType"] = isForeignCurrency ? currency.Code : "ZMW",
                    ["conversionRate"] = isForeignCurrency ? Math.Round(conversionRate, 4, MidpointRounding.AwayFromZero) : Decimal.One,
                    ["invoiceItems"] = trans
                };

                // Buyer fields are added only when present, so blank values are never sent.
                if (!string.IsNullOrEmpty(pInvoice.BuyerLPONumber))
                    reqMessage["localPurchaseOrder"] = pInvoice.BuyerLPONumber;
                if (!string.IsNullOrEmpty(pInvoice.BuyerTPIN))
                    reqMessage["CustomerTpin"] = pInvoice.BuyerTPIN;
                if (!string.IsNullOrEmpty(pInvoice.BuyerRegName))
                    reqMessage["CustomerName"] = pInvoice.BuyerRegName;

                // A credit note needs the original sale's stored ESD number, which has the form
                // "SdcId/sequence" as saved after signing below. For "X/123", 123 is sent as the
                // original invoice number.
                if (pCreditNoteTransID > 0)
                {
                    if (string.IsNullOrEmpty(pInvoice.ESDInvoiceNumber))
                        throw new Exception($"Original Invoice (Invoice no. {pInvoice.InvoiceID}) missing ESD number. Perhaps it has not been processed yet or encountered an error? Could not post credit note id: {pCreditNoteTransID}");

                    var splitSaleNumber = pInvoice.ESDInvoiceNumber.Split('/');
                    // A stored number with no slash, or with nothing numeric after it, makes this
                    // throw, and the credit note stays unsigned.
                    if (int.TryParse(splitSaleNumber[1], out int invoiceNumber) == false)
                        throw new Exception($"Invoice number not valid: {splitSaleNumber[1]}");
                    // The free-text reason is sent as it is, together with the code that
                    // getRefundReasonCode derives from it.
                    var refundReason = await SdhTransaction.GetCreditNoteReason(pInvoice.InvoiceID);
                    reqMessage["OriginalInvoiceNumber"] = invoiceNumber;
                    reqMessage["refundReasonCode"] = getRefundReasonCode(refundReason);
                    reqMessage["refundReason"] = refundReason;
                    // Credit notes get a number of the form "InvoiceID-TransactionID", for example
                    // "501-77", so it does not clash with the sale's own number.
                    reqMessage["InvoiceNumber"] = $"{pInvoice.InvoiceID}-{pCreditNoteTransID}";
                }

                var resp = doWebRequest(reqMessage, "/Invoice" , out var statusCode);
                // An empty body or a status other than 200 skips this block and falls through to
                // return false.
                if (!string.IsNullOrEmpty(resp) && statusCode == HttpStatusCode.OK)
                {
                    if (!CheckResponseSuccess(resp, out var jResp, out var message))
                        throw new Exception("Response not successful. Message: " + message + " Response: " + jResp);

                    if (jResp["data"].IsNullOrEmpty())
                        throw new Exception("Response data is null. Response: " + jResp);

                    // Stores the QR code, the signature, "SdcId/invoiceSequence", the internal
                    // data and the device date from the response. The call also flags the record
                    // as a credit note or not and gives the write-off transaction ID, or -1 when
                    // there is none. The "SdcId/invoiceSequence" string is the one a later credit
                    // note splits.
                    var updateStatus = await SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, jResp["data"]["qrCode"].ToString(), jResp["data"]["signature"].ToString(), jResp["data"]["SdcId"].ToString() + "/" + jResp["data"]["invoiceSequence"].ToString(), jResp["data"]["internalData"].ToString(), jResp["data"]["vsdcdate"].ToString(), pCreditNoteTransID > 0, pWriteOffTran == null ? -1 : pWriteOffTran.TransactionID, DB, pDBTran);
                    if (!updateStatus)
                        throw new Exception("Could not update ESD confirmation. Response: " + jResp);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The log entry uses the invoice's own venue, not the active venue.
                CustomLogger.CreateLog(pInvoice.VenueID, LordaliaLogType.Error, ex);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Matches the reason case-insensitively by substring, checking in the listed order. For
        /// example, "Damaged goods, wrong price" returns "02" because wrong price is tested first.
        /// An empty reason, or one that matches nothing, gets "07".
        /// </summary>
        private static JToken getRefundReasonCode(string pReason)
        {
            string defaultRefundReasonCode = "07";
            if (string.IsNullOrEmpty(pReason))
                return defaultRefundReasonCode;
            pReason = pReason.ToLower();

            if (pReason.Contains("wrong product"))
                return "01";
            if (pReason.Contains("wrong price"))
                return "02";
            if (pReason.Contains("damaged goods"))
                return "03";
            if (pReason.Contains("wrong customer invoiced"))
                return "04";
            if (pReason.Contains("duplicated invoice"))
                return "05";
            if (pReason.Contains("excess supplies"))
                return "06";
            return defaultRefundReasonCode;
        }

        /// <summary>
        /// Encodes the text as a PNG QR code with error correction level Q at 10 pixels per module,
        /// and returns it as a base64 data URI. Blank input, or any exception from the generator,
        /// gives an empty string.
        /// </summary>
        public static string GenerateQrCodeURL(string provisionUrl)
        {
            if (string.IsNullOrWhiteSpace(provisionUrl))
            {
                return string.Empty;
            }

            int qrCodeSize = 10;
            string qrCodeImage = string.Empty;

            try
            {
                using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
                using (QRCodeData qrCodeData = qrGenerator.CreateQrCode(provisionUrl, QRCodeGenerator.ECCLevel.Q))
                using (PngByteQRCode qrCode = new PngByteQRCode(qrCodeData))
                {
                    byte[] qrCodeBytes = qrCode.GetGraphic(qrCodeSize);
                    qrCodeImage = "data:image/png;base64," + Convert.ToBase64String(qrCodeBytes);
                }
            }
            catch
            {
                return string.Empty;
            }

            return qrCodeImage;
        }

        /// <summary>
        /// Lines whose ESDDatePosted is later than SqlDateTime.MinValue count as already posted and
        /// are skipped. Each other line sends UnitsReceived through SaveStock, which adds it to
        /// current stock on hand, and is marked posted on success so a rerun does not add it twice.
        /// A failure does not stop the loop, and pMessage holds the message from the last SaveStock
        /// call.
        /// </summary>
        public static bool SaveGRVStock(string pOrderNumber, List<DetailsStruct> goodsReceivedDetails, int pActiveUserID, out string pMessage)
        {
            pMessage = string.Empty;
            bool stockUpdated = true;

            for (int i = 0; i < goodsReceivedDetails.Count; i++)
            {
                if (goodsReceivedDetails[i].ESDDatePosted > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                    continue;//already been posted
                else
                {
                    if (!SaveStock(goodsReceivedDetails[i].ProductID, goodsReceivedDetails[i].UnitsReceived, out pMessage))
                        stockUpdated = false;
                    else
                        GoodsReceivedHandler.UpdateItemEsdPosted(pOrderNumber, goodsReceivedDetails[i].ProductID).Wait();
                }
            }
            return stockUpdated;
        }

        /// <summary>
        /// Loads the header and details by blocking on their tasks, then posts the purchase. Stock
        /// is sent only when no detail line has been posted yet. If any line already has a posted
        /// date, this returns true and posts none of the rest.
        /// </summary>
        public static bool SavePurchase(string pOrderNumber, int pActiveUserID, out string pMessage)
        {
            pMessage = string.Empty;
            var header = GoodsReceived.GoodsReceivedHeader.GetGRVHeaderDetails(pOrderNumber).Result;
            var goodsReceivedDetails = GoodsReceived.GoodsReceivedDetails.GetGoodsReceivedDetails(pOrderNumber).Result;
            if (!SavePurchase(header, goodsReceivedDetails, pActiveUserID, out pMessage))
                return false;

            if (goodsReceivedDetails.Any(D => D.ESDDatePosted > System.Data.SqlTypes.SqlDateTime.MinValue.Value))
                return true;
            else
                return SaveGRVStock(pOrderNumber, goodsReceivedDetails, pActiveUserID, out pMessage);
        }

        /// <summary>
        /// A header that already has a posted date returns true without sending anything. If the
        /// purchase is accepted, or is reported as a duplicate, the header's ESDDatePosted is set
        /// to now.
        /// </summary>
        public static bool SavePurchase(GoodsReceivedHeaderModel header, List<DetailsStruct> goodsReceivedDetails, int pActiveUserID, out string pMessage)
        {
            pMessage = String.Empty;
            if (header.ESDDatePosted > System.Data.SqlTypes.SqlDateTime.MinValue.Value)//already been posted
                return true;

            var username = getUserName(pActiveUserID);

            var itemList = new JArray();
            decimal totExcVAT = 0;
            decimal totVAT = 0;
            decimal totInclVAT = 0;
            var products = new List<SdhProductModel>();
            for (int i = 0; i < goodsReceivedDetails.Count; i++)//item list
            {
                // Lines are skipped when they have no units, no product, or a product that is a
                // service, never sold, bulk, measured by count or without a goods code.
                if (goodsReceivedDetails[i].TotalUnits <= 0)
                    continue;
                var prod = SdhProduct.GetProduct(goodsReceivedDetails[i].ProductID);
                if (prod == null) continue;
                if (prod.ESDIsService || prod.NeverSold || prod.IsBulkProduct || prod.MeasurementTypeID == (long)Infrastructure.Common.Enums.C.MeasurementTypeCount)
                    continue;
                if (string.IsNullOrEmpty(prod.ESDGoodsCode))
                    continue;
                decimal VAT = Math.Round(SdhTransaction.CalcTax(goodsReceivedDetails[i].UnitPrice, (decimal)goodsReceivedDetails[i].TaxPercentage), 2, MidpointRounding.AwayFromZero);
                decimal excVAT = Math.Round(SdhTransaction.CalcTax(goodsReceivedDetails[i].UnitPrice, (decimal)goodsReceivedDetails[i].TaxPercentage), 2, MidpointRounding.AwayFromZero);
                // The unit price is rounded to 2 places before multiplying. For example, 12.345
                // becomes 12.35, and 4 units give 49.40.
                decimal incVAT = Math.Round(goodsReceivedDetails[i].UnitPrice, 2, MidpointRounding.AwayFromZero) * goodsReceivedDetails[i].TotalUnits;
                totExcVAT += VAT;
                totVAT += excVAT;
                totInclVAT += incVAT;
                products.Add(prod);

                itemList.Add(new JObject
                {
                    ["ItemSequenceNumber"] = i + 1,
                    ["ItemDesc"] = prod.ESDName,
                    ["itemClassificationCode"] = prod.ESDClassCode,
                    ["itemCode"] = prod.ESDGoodsCode,
                    ["Quantity"] = goodsReceivedDetails[i].TotalUnits,
                    ["UnitPrice"] = Math.Round(goodsReceivedDetails[i].UnitPrice, 2, MidpointRounding.AwayFromZero),
                    ["DiscountAmount"] = Math.Round(goodsReceivedDetails[i].Discount, 2, MidpointRounding.AwayFromZero),
                    ["TaxCodes"] = new JArray { prod.ESDVATCategoryCode },
                    ["isTaxInclusive"] = true,
                    ["TotalAmount"] = incVAT
                });
            }

            // With no eligible items, nothing is posted and the header is left unmarked.
            if (itemList.IsNullOrEmpty())
                return false;

            // A header without a currency falls back to the venue currency. An unknown number
            // gives an empty currency code.
            int currNumber = header.CurrencyNumber <= 0 ? GarletorCache.ActiveVenue.CurrencyNumber : header.CurrencyNumber;
            var currencyCode = getCurrencyCode(currNumber);

            var reqMessage = new JObject { ["currencyType"] = currencyCode,
                ["sdcId"] = GarletorCache.Interfaces.ESDPosVendor,
                ["InvoiceNumber"] = header.OrderNumber,
                ["ReceiptTypeCode"] = "S",
                ["PaymentTypeCode"] = "07",
                ["IssuerId"] = pActiveUserID.ToString(),
                ["IssuerName"] = username,
                ["SaleDate"] = header.DeliveryDate.ToString("yyyyMMdd"),
                ["totItemCnt"] = itemList.Count,
                ["totTaxblAmt"] = totExcVAT,
                ["totTaxAmt"] = totVAT,
                ["totAmt"] = totInclVAT,
                ["origin"] = "local",
                ["invoiceItems"] = itemList
            };

            // Non-ZMW purchases take the cached exchange rate for that currency, rounded to 4
            // places.
            if (currencyCode == "ZMW")
                reqMessage["conversionRate"] = 1;
            else
            {
                var currency = GarletorCache.Currencies.Find(C => C.CurrencyNumber == currNumber);
                reqMessage["conversionRate"] = Math.Round(currency.ExchangeRate, 4, MidpointRounding.AwayFromZero);
            }

            var resp = doWebRequest(reqMessage, "/Purchase" , out var statusCode);
            // An empty response fails CheckResponseSuccess and leaves pMessage empty, so the
            // duplicate check below does not match either.
            if (CheckResponseSuccess(resp, out _, out pMessage) && statusCode == HttpStatusCode.OK)
            {
                return GoodsReceived.GoodsReceivedHeader.SetESDDatePosted(header.OrderNumber,DateTime.Now).Result;
            }
            // A "same invoice number already exist" reply means the service already holds the
            // purchase, so the header is marked as posted to stop further attempts.
            return pMessage.Contains("A purchase with same invoice number already exist") && GoodsReceived.GoodsReceivedHeader.SetESDDatePosted(header.OrderNumber, DateTime.Now).Result;
        }

        /// <summary>
        /// All SaveStock overloads resolve the product and hand it to UpdateStockMaster, which
        /// treats the quantity as a change to stock on hand.
        /// </summary>
        public static bool SaveStock(SdhProductModel pProduct, decimal pQty, out string pMessage)
        {
            return UpdateStockMaster(pProduct, pQty, out pMessage);
        }

        /// <summary>
        /// Sends a change of zero for every stock product that has all ESD codes set, which reports
        /// the current on-hand balance to the service. pMessage keeps only the last product's
        /// message, so the result reflects the last call. An exception is logged and returns false.
        /// </summary>
        public static bool UpdateStock(int pVenueID, out string pMessage)
        {
            pMessage = String.Empty;
            try
            {
                List<SdhProductModel> products = SdhProduct.LoadAllESDProducts().Result;
                for (int i = 0; i < products.Count; i++)
                {
                    if (!string.IsNullOrEmpty(products[i].ESDMeasureUnit) &&
                        !string.IsNullOrEmpty(products[i].ESDCategoryCode) &&
                        !string.IsNullOrEmpty(products[i].ESDClassCode) &&
                        !string.IsNullOrEmpty(products[i].ESDMeasureUnit) &&
                        !string.IsNullOrEmpty(products[i].ESDPackageUnit) &&
                        !string.IsNullOrEmpty(products[i].ESDName) && products[i].IsStockItem)
                    {
                        SaveStock(products[i], 0, out pMessage);
                    }
                }
            }
            catch (Exception E)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.Error, E);
                return false;
            }
            return string.IsNullOrEmpty(pMessage);
        }

        public static bool SaveStock(string pItemCode, decimal pQty, out string pMessage)
        {
            return UpdateStockMaster(SdhProduct.GetProductFromESDGoodsCode(pItemCode), pQty, out pMessage);
        }

        public static bool SaveStock(int pProductID, decimal pQty, out string pMessage)
        {
            return UpdateStockMaster(SdhProduct.GetProduct(pProductID), pQty, out pMessage);
        }

        /// <summary>
        /// The service receives an absolute quantity, so pQTY is added to the local stock on hand
        /// first. For example, 20 on hand plus 5 received sends 25. Returns true only on a 200
        /// status with a success flag.
        /// </summary>
        public static bool UpdateStockMaster(SdhProductModel pProduct, decimal pQTY, out string pMessage)
        {
            pMessage = String.Empty;

            pQTY += GetStockOnHand(pProduct).Result;

            var response = doWebRequest(new JObject
                 {
                    ["SdcId"] = GarletorCache.Interfaces.ESDPosVendor,
                    ["itemCode"] = pProduct.ESDGoodsCode,
                    ["itemClassificationCode"] = pProduct.ESDClassCode,
                    ["itemTypeCode"] = pProduct.ESDCategoryCode,
                    ["quantityUnitCode"] = pProduct.ESDMeasureUnit,
                    ["packagingUnitCode"] = pProduct.ESDPackageUnit,
                    ["description"] = pProduct.ESDName,
                    ["quantity"] = pQTY,
                    ["taxLabel"] = pProduct.ESDVATCategoryCode
                 }, "/Stock", out var statusCode);

            if (!string.IsNullOrEmpty(response) && statusCode == HttpStatusCode.OK)
            {
                if (!CheckResponseSuccess(response, out var jresp, out pMessage))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts from a fixed list of product types, tax lists that each begin with an empty-key
        /// "N/A" entry, and empty lists for units, nations, packaging and stock types. Tax codes
        /// from /TaxCodes are added to these lists by taxType. If the request fails, the defaults
        /// are returned with whatever message was found.
        /// </summary>
        public static ESDCodesStruct GetCodes(string pClassCode, out string pMessage)
        {
            var codes = new ESDCodesStruct
            {
                MeasurementUnits = new List<KeyValuePair<string, string>>(),
                Nations = new List<KeyValuePair<string, string>>(),
                PackagingUnits = new List<KeyValuePair<string, string>>(),
                ProductTypes = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("1", "Raw Material"),
                    new KeyValuePair<string, string>("2", "Finished Product"),
                    new KeyValuePair<string, string>("3", "Service")
                },
                TaxTypes = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(String.Empty,"N/A")
                },
                TLTaxTypes = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(String.Empty,"N/A")
                },
                ExciseTaxTypes = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(String.Empty,"N/A")
                },
                IPLTaxTypes = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(String.Empty, "N/A")
                },
                StockTypes = new List<KeyValuePair<string, string>>()
            };
            pMessage = String.Empty;

            var response = doSelectRequest("/TaxCodes" , out var statusCode);
            if (!string.IsNullOrEmpty(response) && statusCode == HttpStatusCode.OK && CheckResponseSuccess(response, out var jresp, out pMessage) && !jresp["data"].IsNullOrEmpty())
            {
                foreach (var taxCode in (JArray)jresp["data"])
                {
                    switch (taxCode["taxType"].GetValue<string>())
                    {
                        case "VAT":
                            codes.TaxTypes.Add(new KeyValuePair<string, string>(taxCode["taxCode"].GetValue<string>(), taxCode["taxName"].GetValue<string>()));
                            break;
                        case "IPL":
                            codes.IPLTaxTypes.Add(new KeyValuePair<string, string>(taxCode["taxCode"].GetValue<string>(), taxCode["taxName"].GetValue<string>()));
                            break;
                        case "TL":
                            codes.TLTaxTypes.Add(new KeyValuePair<string, string>(taxCode["taxCode"].GetValue<string>(), taxCode["taxName"].GetValue<string>()));
                            break;
                        // "TOT" codes are dropped, and any type not named here is treated as
                        // excise.
                        case "TOT":
                            break;
                        default:
                            codes.ExciseTaxTypes.Add(new KeyValuePair<string, string>(taxCode["taxCode"].GetValue<string>(), taxCode["taxName"].GetValue<string>()));
                            break;
                    }
                }
                // The lists are sorted by display name, so the "N/A" entry moves to its
                // alphabetical place.
                if(!GarletorCache.ListIsNullOrEmpty(codes.TaxTypes))
                    codes.TaxTypes = codes.TaxTypes.OrderBy(N => N.Value).ToList();
                if (!GarletorCache.ListIsNullOrEmpty(codes.IPLTaxTypes))
                    codes.IPLTaxTypes = codes.IPLTaxTypes.OrderBy(N => N.Value).ToList();
                if (!GarletorCache.ListIsNullOrEmpty(codes.TLTaxTypes))
                    codes.TLTaxTypes = codes.TLTaxTypes.OrderBy(N => N.Value).ToList();
                if (!GarletorCache.ListIsNullOrEmpty(codes.ExciseTaxTypes))
                    codes.ExciseTaxTypes = codes.ExciseTaxTypes.OrderBy(N => N.Value).ToList();
            }

            return codes;
        }

        /// <summary>
        /// Reads pending import items. ItemCode and ItemClassCode are not filled here, so
        /// UpdateImportItems has to map them. A failed success flag returns the items gathered so
        /// far, and a non-200 reply puts the raw body in pMessage.
        /// </summary>
        public static List<ESDPurchaseItemStruct> GetImportItems(out string pMessage)
        {
            pMessage = string.Empty;
            var items = new List<ESDPurchaseItemStruct>();

            
            //item import list

            var response = doSelectRequest("/Import/pending" , out var statusCode);
            if (!string.IsNullOrEmpty(response) && statusCode == HttpStatusCode.OK)
            {
                if (!CheckResponseSuccess(response, out var jresp, out pMessage))
                    return items;
                JArray jData = jresp["data"].GetArray();
                if (!jData.IsNullOrEmpty())
                {
                    foreach (JObject jt in jData)
                    {
                        var item = new ESDPurchaseItemStruct();
                        item.ItemSeq = jt["id"].GetValue<long>();
                        item.HSCode = jt["hsCd"].GetValue<string>();
                        item.Qty = jt["quantity"].GetValue<long>();
                        item.ItemName = jt["itemName"].GetValue<string>();
                        item.DeclarationNo = jt["declarationNumber"].GetValue<string>();
                        items.Add(item);
                    }
                }

            }
            else if(!string.IsNullOrEmpty(response))
                pMessage = response;
            return items;
        }

        /// <summary>
        /// Returns the numeric code for an alphabetic currency code, or -1 when it is unknown.
        /// </summary>
        private static int getCurrencyCode(string invForeignCurCode)
        {
            var CC = new CurrencyCodes.CurrencyCodes();
            var currency = CC.CurrCodes.Find(C => C.Code == invForeignCurCode);
            if (currency != null)
                return currency.Number;
            else
                return -1;
        }

        /// <summary>
        /// Returns the alphabetic code for a currency number, or an empty string when it is
        /// unknown.
        /// </summary>
        private static string getCurrencyCode(int pCurrNumber)
        {
            var CC = new CurrencyCodes.CurrencyCodes();
            var currency = CC.CurrCodes.Find(C => C.Number == pCurrNumber);
            if (currency != null)
                return currency.Code;
            else
                return string.Empty;
        }

        /// <summary>
        /// Converts the balance across all storage areas into sales units. Bulk count items are
        /// divided by 1000 (5000 becomes 5) and bulk millilitre items by 1,000,000. Non-bulk items
        /// are divided by SalesQuantity (1500 ml at 750 becomes 2). Other measurement types are
        /// returned unchanged, and a null product or one with an ID of zero or less returns 0.
        /// </summary>
        public static async Task<decimal> GetStockOnHand(SdhProductModel pProduct)
        {
            if (pProduct == null || pProduct.ProductID <= 0)
                return 0;
            decimal quantity = await SdhProduct.GetCurrentBalanceInAllStorageAreas(pProduct.ProductID, null, null);
            switch ((long)pProduct.MeasurementTypeID)
            {
                case (long)C.MeasurementTypeCount:
                    if (pProduct.IsBulkProduct)
                        quantity /= 1000;
                    else if (pProduct.SalesQuantity > 0)
                        quantity /= pProduct.SalesQuantity;
                    break;

                case (long)C.MeasurementTypeMillilitre:
                    if (pProduct.IsBulkProduct)
                        quantity /= 1000000;
                    else if (pProduct.SalesQuantity > 0)
                        quantity /= pProduct.SalesQuantity;
                    break;
            }
            return quantity;
        }

        /// <summary>
        /// Both overloads send a GET with no body.
        /// </summary>
        private static string doSelectRequest(string pURL, string pLastReqDate, out HttpStatusCode pStatusCode)
        {
            return doWebRequest(null, pURL, out pStatusCode, "GET");
        }
        private static string doSelectRequest(string pURL, out HttpStatusCode pStatusCode)
        {
            return doWebRequest(null, pURL, out pStatusCode, "GET");
        }

        /// <summary>
        /// Cuts the name to its first 60 characters. An empty or null name is returned as it came.
        /// </summary>
        private static string getUserName(int pActiveUserID)
        {
            string username = SdlUser.GetUserFirstLastName(pActiveUserID);
            if (!String.IsNullOrEmpty(username) && username.Length > 60)
                username = username.Substring(0, 60);
            return username;
        }

        /// <summary>
        /// Keeps the pending import items whose declaration number equals the order number. Each
        /// item without a code gets its product's codes through the import mapping for its
        /// sequence, and then all of them are posted. Stock is saved instead when no items match,
        /// or when the service returns no items and no message. A missing mapping returns false.
        /// </summary>
        public static bool UpdateImportItems(string pOrderNumber, int pActiveUserID, out string pMessage)
        {
            var goodsReceivedDetails = GoodsReceived.GoodsReceivedDetails.GetGoodsReceivedDetails(pOrderNumber).Result;
            var items = GetImportItems(out pMessage);
            if (!GarletorCache.ListIsNullOrEmpty(items))
            {
                items = items.Where(I => I.DeclarationNo == pOrderNumber).ToList();
                if (!GarletorCache.ListIsNullOrEmpty(items))
                {
                    var codes = GRVImportMapping.LoadESDGRVImportMappings(pOrderNumber).Result;
                    if (GarletorCache.ListIsNullOrEmpty(codes))
                        return false;

                    for (int i = 0; i < items.Count; i++)
                    {
                        if (string.IsNullOrEmpty(items[i].ItemCode))
                        {
                            var code = codes.Find(I => I.ItemSequence == items[i].ItemSeq);
                            if (code != null && code.ProductID > 0)
                            {
                                var prod = SdhProduct.GetProduct(code.ProductID);
                                var item = items[i];
                                item.ItemCode = prod.ESDGoodsCode;
                                item.ItemClassCode = prod.ESDClassCode;
                                // The item is copied out, changed and written back into the list,
                                // which is what makes the change stick when the element is a value
                                // type.
                                items[i] = item;
                            }
                        }
                    }
                    return UpdateImportItems(items, pActiveUserID, out pMessage);
                }
            }
            else if (!string.IsNullOrEmpty(pMessage))
                return false;
            return SaveGRVStock(pOrderNumber, goodsReceivedDetails, pActiveUserID, out pMessage);
        }

        /// <summary>
        /// Posts every item and keeps going after a failure. pMessage ends up holding only the last
        /// item's message.
        /// </summary>
        public static bool UpdateImportItems(List<ESDPurchaseItemStruct> pItems, int pActiveUserID, out string pMessage, bool pSendItemsSeperately = true)
        {
            pMessage = String.Empty;
            if (GarletorCache.ListIsNullOrEmpty(pItems))
                return false;

            var userName = getUserName(pActiveUserID);
            bool errorOccurred = false;

            for (int i = 0; i < pItems.Count; i++)
            {
                if (!UpdateImportItems(pItems[i], pActiveUserID, out pMessage))
                    errorOccurred = true;
            }

            return !errorOccurred;
        }

        /// <summary>
        /// An item with a sequence of zero or less is rejected locally. accept is true only for
        /// status code "4", and sequence 42 is posted to "/Import/42".
        /// </summary>
        public static bool UpdateImportItems(ESDPurchaseItemStruct pItem, int pActiveUserID, out string pMessage)
        {
            pMessage = string.Empty;
            if (pItem.ItemSeq <= 0)
                return false;

            var userName = getUserName(pActiveUserID);

            var requestobject = new JObject
            {
                ["accept"] = pItem.ImportItemStatusCode == "4",
                ["itemcode"] = pItem.ItemCode
            };
            var response = doWebRequest(requestobject, $"/Import/{pItem.ItemSeq}", out var statusCode);
            if (!string.IsNullOrEmpty(response) && statusCode == HttpStatusCode.OK)
            {
                if (!CheckResponseSuccess(response, out var jresp, out pMessage))
                    return false;

                return true;
            }
            return false;
        }

        private static string doWebRequest(JObject req, string pURL, out HttpStatusCode pStatusCode, string pMethod = "Post")
        {
            pStatusCode = HttpStatusCode.Unused;
            GarletorCache.Interfaces.ESDLastReqDate = DateTime.Now;
            string host = GarletorCache.Interfaces.ESDHostName;
            if (string.IsNullOrEmpty(host))
                return string.Empty;
            if (!Char.IsNumber(host.ToCharArray()[0]) && !host.StartsWith("http"))
                host = "http://" + host;
            return WebRequests.DoWebRequest(new WebRequests.RequestStruct
            {
                ContentType = "application/json",
                Data = req == null ? string.Empty : req.ConvertJsonToString(),
                Method = pMethod,
                URL = host + "/zm/api" + pURL,
                LogType = LordaliaLogType.Error,
                VenueID = GarletorCache.ActiveVenue.VenueID,
                ExtraHeaders = new List<WebRequests.ExtraHeader>
                {
                    new WebRequests.ExtraHeader { Name = "X-Api-Key", Value = GarletorCache.Interfaces.ESDPosSerialNumber},
                    new WebRequests.ExtraHeader { Name = "X-SdcId", Value =  GarletorCache.Interfaces.ESDPosVendor}
                }
            }, out pStatusCode);
        }
        /// <summary>
        /// Keeps only the text from the first "{" to the last "}" before parsing, so text around
        /// the JSON is ignored. A body with no JSON makes JObject.Parse throw to the caller. For
        /// {"success":false,"message":"Bad","errors":{"qty":["too low"]}}, the result is false with
        /// the message "Bad\ntoo low".
        /// </summary>
        private static bool CheckResponseSuccess(string pResponse, out JObject pRespObj, out string pMessage)
        {
            pMessage = string.Empty;
            pRespObj = null;
            if (string.IsNullOrEmpty(pResponse))
                return false;

            if (pResponse.IndexOf("{") >= 0)
                pResponse = pResponse.Substring(pResponse.IndexOf("{"));
            if (pResponse.LastIndexOf("}") > 0)
                pResponse = pResponse.Substring(0, pResponse.LastIndexOf("}") + 1);
            pRespObj = JObject.Parse(pResponse);
            bool success = pRespObj != null && pRespObj["success"].GetValue<bool>();
            if (pRespObj != null)
            {
                pMessage = pRespObj["message"].GetValue<string>();
                if (!pRespObj["errors"].IsNullOrEmpty())
                {
                    // Each property of errors is read as an array, and every entry is appended on
                    // its own line. An error while reading them is logged, and the message built
                    // so far is kept.
                    var erroCollecton = JObject.Parse(((JObject)pRespObj["errors"]).ToString()).Properties().ToList();
                    try
                    {
                        for (int i = 0; i < erroCollecton.Count; i++)
                        {
                            foreach (var error in erroCollecton[i].Value.GetArray())
                            {
                                pMessage += "\n" + error;
                            }
                        }
                    }
                    catch (Exception EX)
                    {
                        CustomLogger.CreateLog(-1, LordaliaLogType.Error, "", EX);
                    }
                }
            }

            return success;
        }
    }
}
