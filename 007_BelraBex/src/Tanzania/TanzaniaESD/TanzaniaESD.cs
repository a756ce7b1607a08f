/*
 * Signs sales invoices with a Tanzanian ESD device over HTTP and stores the confirmation it sends
 * back. ValidateForTanzaniaESD checks the venue's ESD settings and the tax codes on an invoice's
 * lines. SignInvoice calls PerformSigningProcessAsync, which builds the request with MapToEsdXml,
 * posts it, saves the receipt data, and after a success retries the stored unsigned invoices.
 * MapToEsdXml wraps the fragment from BuildDataPayload (items, buyer, amounts, payment mix,
 * timestamp) in a TransData envelope and signs that same fragment with CalculateSignature. Venue
 * settings, taxes, levies and payment types are all read from the shared SdlCache, so it must be
 * loaded before any call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Infrastructure.Common.Constants; //SdlContstants
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System.Xml.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace BelraBex
{
    public static class TanzaniaESD
    {
        // Valid ESD tax category codes in Tanzania
        private enum TaxCode
        {
            /// <summary>
            /// Only these four numbers pass validation; a line with neither a tax nor a levy is
            /// sent with Exempted (5).
            /// </summary>
            Standard = 1,
            Zero = 3,
            SpecialRelief = 4,
            Exempted = 5
        }

        /// <summary>
        /// Returns true only when every check passes. It stops at the first failure and puts the
        /// reason in pMessage. The order is: venue ESD settings, taxes on the lines, levies on the
        /// lines and their linked taxes, the buyer TPIN rule, then the empty-invoice rule.
        /// </summary>
        public static bool ValidateForTanzaniaESD(SdhInvoiceModel pInvoice, out string pMessage)
        {
            pMessage = string.Empty;

            // Each of these six settings is written into the request or its URL, so signing cannot
            // go ahead if any one is missing.
            if (string.IsNullOrWhiteSpace(SdlCache.Interfaces.ESDPosSerialNumber))
            {
                pMessage = "Venue has no POS Serial Number specified.";
                return false;
            }
            if (string.IsNullOrWhiteSpace(SdlCache.Interfaces.ESDPosVendor))
            {
                pMessage = "Venue has no POS Vendor specified.";
                return false;
            }
            if (string.IsNullOrWhiteSpace(SdlCache.Interfaces.ESDHostName))
            {
                pMessage = "Venue has no ESD IP specified.";
                return false;
            }
            if (string.IsNullOrWhiteSpace(SdlCache.Interfaces.TIN))
            {
                pMessage = "Venue has no TIN number specified.";
                return false;
            }
            if (string.IsNullOrWhiteSpace(SdlCache.Interfaces.ESDPassword))
            {
                pMessage = "Venue has no ESD Password specified.";
                return false;
            }
            if (string.IsNullOrWhiteSpace(SdlCache.Interfaces.ESDLicence))
            {
                pMessage = "Venue has no ESD License specified.";
                return false;
            }

            // Validate taxes assigned to transactions
            List<int> transactionTaxIDs = pInvoice.Transactions.Select(transaction => transaction.Tax1ID).Distinct().ToList();
            foreach (int taxID in transactionTaxIDs)
            {
                // Lines with no tax have an ID of zero or less and are sent as Exempted, so they
                // need no code.
                if (taxID <= 0)
                    continue;

                TaxInfo transactionTax = SdlCache.Taxes.FirstOrDefault(t => t.mTaxID == taxID);

                // A tax whose cached ID is zero or less is skipped rather than rejected.
                if (transactionTax.mTaxID <= 0)
                    continue;

                if (string.IsNullOrEmpty(transactionTax.mESDTaxCategoryCode))
                {
                    pMessage = "Tax '" + transactionTax.mName + "' is not assigned ESD Tax Code.";
                    return false;
                }

                // The code must parse as an integer and match a TaxCode member. When parsing
                // fails, esdTaxCode is left at 0, so a code of "A" is reported as "Currently, it
                // is 0".
                if (!int.TryParse(transactionTax.mESDTaxCategoryCode, out int esdTaxCode) ||
                    !Enum.IsDefined(typeof(TaxCode), esdTaxCode))
                {
                    // Lists the allowed codes in enum order, which gives "1, 3, 4, 5" in the
                    // message.
                    List<int> validTaxCodes = Enum.GetValues(typeof(TaxCode)).Cast<int>().ToList();
                    pMessage =
                        $"Tax '{transactionTax.mName}' does not have a valid ESD Tax Code. The tax must be assigned one of {string.Join(", ", validTaxCodes)}." +
                        $" Currently, it is {esdTaxCode}.";
                    return false;
                }
            }

            // Validate levies assigned to transactions
            List<int> transactionLevyIDs = pInvoice.Transactions
                .Where(transaction => transaction.LevyID > 0)
                .Select(transaction => transaction.LevyID)
                .Distinct()
                .ToList();

            // Checks only the cached levies that at least one line uses; a levy ID with no cached
            // entry is not examined here.
            foreach (LevyInfo transactionLevy in SdlCache.Levies.Where(levy => transactionLevyIDs.Contains(levy.mLevyID)).ToList())
            {
                if (string.IsNullOrEmpty(transactionLevy.mESDTaxCategoryCode))
                {
                    pMessage = "Levy '" + transactionLevy.mName + "' is not assigned ESD Tax Code.";
                    return false;
                }

                if (!int.TryParse(transactionLevy.mESDTaxCategoryCode, out int esdTaxCode) ||
                    !Enum.IsDefined(typeof(TaxCode), esdTaxCode))
                {
                    List<int> validTaxCodes = Enum.GetValues(typeof(TaxCode)).Cast<int>().ToList();
                    pMessage =
                        $"Levy '{transactionLevy.mName}' does not have a valid ESD Tax Code. The levy must be assigned one of {string.Join(", ", validTaxCodes)}." +
                        $" Currently, it is {esdTaxCode}.";
                    return false;
                }

                // Waits synchronously for the taxes linked to this levy.
                List<TaxInfo> taxes = SdhTaxes.GetLevyTaxInfos(transactionLevy.mLevyID).Result;
                foreach (TaxInfo linkedTax in taxes)
                {
                    // Codes are compared as strings, so a levy with "1" and a linked tax with "01"
                    // count as different and validation fails.
                    if (linkedTax.mESDTaxCategoryCode != transactionLevy.mESDTaxCategoryCode)
                    {
                        pMessage =
                            $"ESD Tax Code for levy '{transactionLevy.mName}', which is '{transactionLevy.mESDTaxCategoryCode}', differs from that of its linked tax '{linkedTax.mName}', which is '{linkedTax.mESDTaxCategoryCode}'.";
                        return false;
                    }
                }
            }

            // Any positive TPIN source other than VATDoesNotHaveTIN needs a TPIN, because
            // BuildDataPayload sends it as "source@TPIN". VATDoesNotHaveTIN on its own, or no
            // source at all, is allowed without one.
            if (pInvoice.BuyerTPINSource > 0 && pInvoice.BuyerTPINSource != (int)TanzaniaESDBuyerTPINSource.VATDoesNotHaveTIN &&
                string.IsNullOrEmpty(pInvoice.BuyerTPIN))
            {
                pMessage = "A TPIN Source was specified for the sale, but no valid TPIN value was provided.";
                return false;
            }

            if (pInvoice.Transactions == null || pInvoice.Transactions.Count == 0) //shouldn't happen
            {
                pMessage = $"Cannot sign an empty invoice. (#{pInvoice.InvoiceID})";
                return false;
            }

            // Every failure has already returned, so pMessage is still empty here and this yields
            // true.
            return string.IsNullOrEmpty(pMessage);
        }
        
        /// <summary>
        /// Adds up only positive Tax1 values, so lines with zero or negative tax add nothing.
        /// </summary>
        private static decimal GetInvoiceTaxAmount(SdhInvoiceModel pInvoice) => pInvoice
            .Transactions
            .Where(transaction => transaction.Tax1 > 0)
            .Sum(transaction => transaction.Tax1);
        
        /// <summary>
        /// Adds up the amounts of lines with no payment type and of lines that carry a refund ID.
        /// </summary>
        private static decimal GetInvoiceGrossAmount(SdhInvoiceModel pInvoice) => pInvoice
            .Transactions
            .Where(transaction => transaction.PaymentTypeID <= 0 || transaction.RefundID > 0)
            .Sum(transaction => transaction.Amount);
        
        /// <summary>
        /// Returns true only when the device accepted the invoice and the confirmation was stored.
        /// An empty reply, a Command_Code in FailedSigningCommandCodes, a reply that cannot be
        /// parsed, or a failed update is logged and returns false.
        /// </summary>
        private static async Task<bool> PerformSigningProcessAsync(SdhInvoiceModel pInvoice)
        {
            string xmlPayload = MapToEsdXml(pInvoice);
            // Posts the XML to the operations endpoint built from the venue's host and port, and
            // takes the response body as the device's reply.
            string signInvoiceResponse = Utils.WebRequests.DoWebRequest(new Utils.WebRequests.RequestStruct
            {
                ContentType = "Application/xml",
                Accept = "text/plain",
                Data = xmlPayload,
                Method = "POST",
                URL = getNormalizedAPIURL(SdlCache.Interfaces) + "/TRA_VFD/Operations",
                LogType = LordaliaLogType.TanzaniaESD,
                VenueID = SdlCache.ActiveVenue.VenueID
            }, true);

            try
            {
                if (!string.IsNullOrWhiteSpace(signInvoiceResponse))
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.TanzaniaESD, "Result of signed invoice: : " + signInvoiceResponse,
                        null, false, LordaliaLogCategory.Application);
                    
                    XDocument document = XDocument.Parse(signInvoiceResponse);
                    XElement commandCode = document.Root?.Element("Command_Code");
                    // A failure code is turned into an exception so the catch below logs it and no
                    // confirmation is written. A missing or non-numeric Command_Code falls through
                    // to deserialization.
                    if (commandCode != null && int.TryParse(commandCode.Value.Trim(), out int code) && FailedSigningCommandCodes.Contains(code))
                    {
                            throw new InvalidOperationException($"Invoice signing failed with error Command_Code {code}. ESD confirmation will not be updated.");
                    }
                    
                    // The reply is read as SuccessfulResponse; its verification link, receipt code
                    // and VRN are saved against the invoice.
                    XmlSerializer serializer = new XmlSerializer(typeof(SuccessfulResponse));
                    using (StringReader reader = new StringReader(signInvoiceResponse))
                    {
                        SuccessfulResponse response = (SuccessfulResponse)serializer.Deserialize(reader);

                        // If this update throws, nothing was confirmed and the method returns
                        // false after logging.
                        await SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, response.Data.VerificationLink,
                            response.Data.ReceiptCode, response.Data.VRN);
                    }

                    return true;
                }
                else
                    throw new Exception($"Error signing invoice with ESD, please check logs.");
            }
            catch (Exception e)
            {
                // Logs the raw reply together with the exception so the device's answer can be
                // inspected.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.TanzaniaESD, signInvoiceResponse, e, false, LordaliaLogCategory.Application);
            }

            return false;
        }

        /// <summary>
        /// Does not validate; callers are expected to run ValidateForTanzaniaESD first. When
        /// pExpenseTransactionID is positive nothing is sent. Any exception is logged and not
        /// rethrown.
        /// </summary>
        public static async Task SignInvoice(SdhInvoiceModel pInvoice, int pExpenseTransactionID = -1)
        {
            try
            {
                if (pExpenseTransactionID > 0)
                    return;
                
                bool signingProcessResult = await PerformSigningProcessAsync(pInvoice);

                // The backlog is retried only after this invoice succeeded. When the device
                // rejects or does not answer, the stored invoices wait for a later successful
                // sale.
                if (signingProcessResult)
                {
                    await SignUnsignedInvoices();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.TanzaniaESD, string.Empty, ex, false, LordaliaLogCategory.Application);
            }
        }

        /// <summary>
        /// Retries invoices stored without ESD confirmation from ESDStartDate onward, one at a time
        /// in the order returned. Invoices that fail validation are logged and skipped. Each
        /// signing result is ignored and its errors are caught inside PerformSigningProcessAsync,
        /// so one failure does not stop the rest.
        /// </summary>
        public static async Task SignUnsignedInvoices()
        {
            List<SdhInvoiceModel> unsignedInvoices = await SdhInvoice.getUnsignedESDInvoices(SdlCache.Interfaces.ESDStartDate);
            if (!SdlCache.ListIsNullOrEmpty(unsignedInvoices))
            {
                foreach (SdhInvoiceModel unsignedInvoice in unsignedInvoices)
                {
                    string message;
                    if (!ValidateForTanzaniaESD(unsignedInvoice, out message))
                    {
                        string signingMessage = $"Validation error occurred when attempting to sign previously failed invoice #{unsignedInvoice.InvoiceID}: {message}";
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.TanzaniaESD, signingMessage, null, false, LordaliaLogCategory.Application);
                    }
                    else
                    {
                        await PerformSigningProcessAsync(unsignedInvoice);
                    }
                }
            }
        }

        /// <summary>
        /// Produces TransData holding Command_Code, Command_Descr, the raw data block and Auth. The
        /// XML declaration is omitted and nothing is indented, so the request is a single line.
        /// </summary>
        public static string MapToEsdXml(SdhInvoiceModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            XmlWriterSettings writerSettings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Encoding = Encoding.UTF8,
                Indent = false
            };

            using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            using (XmlWriter writer = XmlWriter.Create(stringWriter, writerSettings))
            {
                writer.WriteStartElement("TransData");

                writer.WriteElementString("Command_Code", ((int)VfdCommandCode.SaleTransaction).ToString());
                writer.WriteElementString("Command_Descr", "Saving Sale Transaction");

                // Build <data> content (without <data> wrapper)
                string dataPayload = BuildDataPayload(model);
                // WriteRaw inserts the fragment unchanged; its text was already escaped by the
                // inner writer. The same string is hashed next, so the signed text matches the
                // sent text.
                writer.WriteRaw("<data>" + dataPayload + "</data>");

                // Calculate signature on the exact inner XML string
                string signature = CalculateSignature(dataPayload);

                // <Auth>
                writer.WriteStartElement("Auth");
                // The vendor name serves as the username here and is also part of the signature
                // input.
                writer.WriteElementString("username", SdlCache.Interfaces.ESDPosVendor);
                writer.WriteElementString("password", SdlCache.Interfaces.ESDPassword);
                writer.WriteElementString("licence", SdlCache.Interfaces.ESDLicence);
                writer.WriteElementString("signature", signature);
                writer.WriteEndElement(); // Auth

                writer.WriteEndElement(); // TransData

                writer.Flush();
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Fragment conformance lets the writer emit several top-level elements (ITEMS, Serial_num
        /// and the rest) without a single root.
        /// </summary>
        private static string BuildDataPayload(SdhInvoiceModel model)
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Indent = false,
                NewLineHandling = NewLineHandling.None,
                ConformanceLevel = ConformanceLevel.Fragment,
                Encoding = Encoding.UTF8
            };

            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            using (XmlWriter writer = XmlWriter.Create(sw, settings))
            {
                // <ITEMS>…</ITEMS>
                WriteItems(writer, model);

                // Remaining data fields
                WriteElementStringFull(writer, "Serial_num", SdlCache.Interfaces.ESDPosSerialNumber);
                WriteElementStringFull(writer, "TIN_num", SdlCache.Interfaces.TIN);
                // DocTin uses the invoice's fiscal code when there is one, otherwise the venue
                // TIN.
                WriteElementStringFull(writer, "DocTin", string.IsNullOrWhiteSpace(model.FiscalCode) ? SdlCache.Interfaces.TIN : model.FiscalCode);

                // When the invoice has no buyer name, the contact's name is looked up and waited
                // on synchronously.
                string buyerRegName = string.IsNullOrWhiteSpace(model.BuyerRegName)
                    ? SdlContact.GetNameSurname(model.ContactID).Result
                    : model.BuyerRegName;
                WriteElementStringFull(writer, "cusname", buyerRegName.Trim());
                
                int buyerTPINSource = model.BuyerTPINSource > 0 ? model.BuyerTPINSource : (int)TanzaniaESDBuyerTPINSource.VATDoesNotHaveTIN;
                // For example, source 2 with TPIN "100200300" gives "2@100200300". With no TPIN it
                // is just the source number. With no source, the VATDoesNotHaveTIN value is used.
                string custTIN = !string.IsNullOrWhiteSpace(model.BuyerTPIN) ? $"{buyerTPINSource}@{model.BuyerTPIN}" : buyerTPINSource.ToString();
                WriteElementStringFull(writer, "custTIN", custTIN);

                // custVRN is always the literal text "null", not an empty element.
                WriteElementStringFull(writer, "custVRN", "null");
                WriteElementStringFull(writer, "permitNum", model.InvoiceID.ToString());

                // Amounts: vatAmt, grossAmt
                CalculateAmounts(model, out decimal grossAmount, out decimal vatAmount);
                WriteElementStringFull(writer, "vatAmt", vatAmount.ToString("0.00", CultureInfo.InvariantCulture));
                WriteElementStringFull(writer, "grossAmt", grossAmount.ToString("0.00", CultureInfo.InvariantCulture));

                // Payment mix
                decimal cash = 0m;
                decimal cheque = 0m;
                decimal card = 0m;
                decimal emoney = 0m;
                decimal invoice = 0m;
                // Payment lines carry negative amounts, so each is negated into a positive bucket.
                // Every line, sales included, is also added to the invoice total, which leaves the
                // unpaid balance. For example, a 100.00 sale with cash -60.00 and card -30.00
                // gives CASH 60.00, CCARD 30.00 and INVOICE 10.00.
                foreach (var t in model.Transactions ?? new List<SdhTransactionModel>())
                {
                    decimal amt = Math.Round(t.Amount, 2);

                    switch (t.PaymentTypeID)
                    {
                        // These types fill no bucket but still lower INVOICE through the addition
                        // below. For example, a room charge of -100.00 on a 100.00 sale gives
                        // INVOICE 0.00 and every bucket 0.00.
                        case (int)PaymentType.Hold                 : // 4
                        case (int)PaymentType.RoomCharge           : // 5
                        case (int)PaymentType.Other                : // 6
                        case (int)PaymentType.Igiftcard            : // 13
                        case (int)PaymentType.VoucherRedemption    : // 16
                            break;
                        /* “EFT and cash payment methods should be recorded as 1” */
                        case (int)PaymentType.Cash                 : // 1
                        case (int)PaymentType.LocalCurrency        : // 14
                            cash += -amt;
                            break;
                        case (int)PaymentType.Cheque               : // 3
                        case (int)PaymentType.ManualCreditCard     : // 15
                            cheque += -amt;
                            break;
                        case (int)PaymentType.Card                 : // 2
                        case (int)PaymentType.MobilpayCard         : // 7
                        case (int)PaymentType.MobiliserCreditCard  : // 12
                            card += -amt;
                            break;
                        case (int)PaymentType.OnlineEMoney         : // 17
                            emoney += -amt;
                            break;
                        default:
                            // soft fail, just ignore other transaction types for now
                            break;
                    }

                    invoice += amt;
                }

                // clamp to zero so we don’t go negative
                cash = Math.Max(0m, cash);
                // For example, a lone cash line of +20.00 makes cash -20.00, which is sent as
                // 0.00.
                cheque = Math.Max(0m, cheque);
                card = Math.Max(0m, card);
                emoney = Math.Max(0m, emoney);
                invoice = Math.Max(0m, invoice);

                WriteElementStringFull(writer, "CASH",    cash.ToString("0.00", CultureInfo.InvariantCulture));
                WriteElementStringFull(writer, "CHEQUE",  cheque.ToString("0.00", CultureInfo.InvariantCulture));
                WriteElementStringFull(writer, "CCARD",   card.ToString("0.00", CultureInfo.InvariantCulture));
                WriteElementStringFull(writer, "EMONEY",  emoney.ToString("0.00", CultureInfo.InvariantCulture));
                WriteElementStringFull(writer, "INVOICE", invoice.ToString("0.00", CultureInfo.InvariantCulture));
                
                // Timezone
                TimeZoneInfo eatZone = TimeZoneInfo.FindSystemTimeZoneById("E. Africa Standard Time");
                // The timestamp is the current East Africa time when the request is built, not the
                // sale time. The zone lookup above throws if the host has no zone with that ID.
                DateTime eatNow = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, eatZone);
                // Year/month/day with 24-hour time, using invariant digits and separators.
                string dateTimeFormatted = eatNow.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                WriteElementStringFull(writer, "DateTime", dateTimeFormatted);

                writer.Flush();

                // Removing CR and LF also strips line breaks from text such as item descriptions,
                // so both the sent payload and the hashed string stay on one line.
                return sw.ToString().Replace("\r", string.Empty).Replace("\n", string.Empty);
            }
        }
        
        private static string CalculateSignature(string dataPayload)
        {
            if (string.IsNullOrEmpty(dataPayload))
                throw new ArgumentException("Data payload cannot be empty.", nameof(dataPayload));

            string preSigned = $"<data>{dataPayload}</data>@{SdlCache.Interfaces.ESDPosVendor}@{SdlCache.Interfaces.ESDPassword}";
            // regex to replace any whitespaces prior to the closing of an XML tag
            preSigned = Regex.Replace(preSigned, @"(?<=\S)\s+(?=\/>)", string.Empty);
            // For example, "<x />" would be hashed as "<x/>". The element helpers here write full
            // end tags and every ITEM has children, so the payload itself produces no such tags.
            using (var sha1 = SHA1.Create())
            {
                byte[] hashed = sha1.ComputeHash(Encoding.UTF8.GetBytes(preSigned));
                // BitConverter gives pairs like "AB-CD"; removing the dashes leaves plain hex.
                return BitConverter.ToString(hashed).Replace("-", string.Empty);
            }
        }
        
        /// <summary>
        /// Writes one ITEM per included line, in the order of model.Transactions.
        /// </summary>
        private static void WriteItems(XmlWriter writer, SdhInvoiceModel model)
        {
            writer.WriteStartElement("ITEMS");

            List<SdhTransactionModel> allLines = model.Transactions ?? new List<SdhTransactionModel>();

            IEnumerable<int> paymentTypeIDs = allLines
                .Where(line => line.PaymentTypeID > 0)
                .Select(line => line.PaymentTypeID)
                .Distinct();

            // Every positive payment type on the lines must exist in this cached list, because the
            // First call below throws otherwise.
            List<SdlPaymentTypeModel> paymentTypes = SdlCache.PaymentTypes
                .Where(type => paymentTypeIDs.Contains(type.PaymentTypeID))
                .ToList();
            
            List<int> creditExpenseTypeIDs = SdlCache.ExpenseTypes
                .Where(type => type.IsCredit)
                .Select(type => type.ExpenseTypeID)
                .ToList();

            // IDs count only the lines that are written. For example, lines sale, cash payment,
            // sale give two ITEMs with IDs 1 and 2.
            int itemId = 1;
            foreach (SdhTransactionModel line in allLines)
            {
                // Only include sale lines and refund payments, and no credited expenses
                if ((line.PaymentTypeID <= 0 || paymentTypes.First(type => type.PaymentTypeID == line.PaymentTypeID).ShowAsRefund)
                    && (line.ExpenseTypeID <= 0 || !creditExpenseTypeIDs.Contains(line.ExpenseTypeID)))
                {
                    writer.WriteStartElement("ITEM");
                    WriteElementStringFull(writer, "ID", itemId.ToString(CultureInfo.InvariantCulture));
                    WriteElementStringFull(writer, "DESC", line.Comments ?? string.Empty);

                    // Quantity is a short, so "0.####" prints a whole number, for example 3 as
                    // "3".
                    short quantity = line.Quantity;
                    WriteElementStringFull(writer, "QTY", quantity.ToString("0.####", CultureInfo.InvariantCulture));

                    string taxCategoryCode = string.Empty;
                    // A levy's code takes precedence over the line's tax code; a line with neither
                    // gets Exempted.
                    if (line.LevyID > 0)
                        taxCategoryCode = SdlCache.Levies
                            .First(l => l.mLevyID == line.LevyID).mESDTaxCategoryCode;
                    else
                        taxCategoryCode = line.Tax1ID > 0
                            ? SdlCache.Taxes.First(tax => tax.mTaxID == line.Tax1ID).mESDTaxCategoryCode
                            : ((int)TaxCode.Exempted).ToString();
                    
                    WriteElementStringFull(writer, "TAXCODE", taxCategoryCode);

                    // PRICE and AMT are the stored values, formatted to two decimal places.
                    decimal unitPrice = line.UnitPrice;
                    WriteElementStringFull(writer, "PRICE", unitPrice.ToString("0.00", CultureInfo.InvariantCulture));

                    decimal amount = line.Amount;
                    WriteElementStringFull(writer, "AMT", amount.ToString("0.00", CultureInfo.InvariantCulture));

                    writer.WriteEndElement(); // ITEM
                    itemId++;
                }
            }

            // A full end tag keeps an empty list as <ITEMS></ITEMS> instead of a self-closing tag.
            writer.WriteFullEndElement(); // ITEMS
        }
        
        /// <summary>
        /// Totals every line except payments whose type is not shown as a refund, which leaves sale
        /// lines plus refund payments. For example, a 100.00 sale with Tax1 15.25 and a -100.00
        /// cash payment give gross 100.00 and VAT 15.25. A null model or an empty list gives zero
        /// for both.
        /// </summary>
        private static void CalculateAmounts(SdhInvoiceModel model, out decimal grossAmount, out decimal vatAmount)
        {
            grossAmount = decimal.Zero;
            vatAmount = decimal.Zero;
            
            if (model == null || model.Transactions == null || model.Transactions.Count == 0)
                return;

            IEnumerable<SdhTransactionModel> nonRefundPayments = model.Transactions
                .Where(t => t.PaymentTypeID > 0 && SdlCache.PaymentTypes.First(pt => pt.PaymentTypeID == t.PaymentTypeID).ShowAsRefund == false);
            foreach (SdhTransactionModel transaction in model.Transactions.Where(transaction => !nonRefundPayments.Contains(transaction)))
            {
                grossAmount += transaction.Amount;
                vatAmount += transaction.Tax1;
            }

            // Round to 2 decimals
            grossAmount = Math.Round(grossAmount, 2);
            vatAmount = Math.Round(vatAmount, 2);
        }
        
        private static string getNormalizedAPIURL(SdlInterfacesModel pInterfaceSettings)
        {
            string normalizedHost = pInterfaceSettings.ESDHostName.Trim();

            // if user already typed "http://" or "https://" strip it:
            if (normalizedHost.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                normalizedHost = normalizedHost.Substring("http://".Length);
            else if (normalizedHost.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                normalizedHost = normalizedHost.Substring("https://".Length);
            
            // build scheme + host + port
            StringBuilder urlBuilder = new StringBuilder();
            urlBuilder.Append("http://");
            urlBuilder.Append(normalizedHost);

            // append port if specified and not 443
            if (pInterfaceSettings.ESDPort.HasValue && pInterfaceSettings.ESDPort.Value > 0 && pInterfaceSettings.ESDPort.Value != 443)
            {
                urlBuilder.Append(":");
                urlBuilder.Append(pInterfaceSettings.ESDPort.Value);
            }
            return urlBuilder.ToString();
        }

        /// <summary>
        /// Always writes an opening and a closing tag, so an empty or null value gives
        /// &lt;name&gt;&lt;/name&gt; and never a self-closing tag.
        /// </summary>
        private static void WriteElementStringFull(this XmlWriter pWriter, string pProperty, string pValue)
        {
            pWriter.WriteStartElement(pProperty);
            
            if (!string.IsNullOrEmpty(pValue)) pWriter.WriteString(pValue);
            
            pWriter.WriteFullEndElement();
        }

        /// <summary>
        /// Command_Code values in a device reply that PerformSigningProcessAsync treats as a failed
        /// signing; any other code, or no code at all, is handled as success.
        /// </summary>
        public static readonly HashSet<int> FailedSigningCommandCodes = new HashSet<int>
        {
            531, 431, 432, 131, 132, 133, 121, 119, 120, 115, 116, 117, 555, 437
        };
    }
}
