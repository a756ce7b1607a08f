/*
 * Fiscalises invoices, credit notes and write-offs by sending them as JSON to a networked ESD
 * device and storing the codes it returns. SignInvoice signs one invoice. When that succeeds, it
 * runs the stored backlog of unsigned documents since the configured ESD start date through the
 * same private signInvoice. signInvoice turns invoice transactions and their linked levy lines
 * into per-unit item lines. Both signInvoice and getESDStatus pass their JSON to doRequest, which
 * frames it with a command byte, a big-endian length and a checksum from cal_crc, sends it over
 * TCP and returns the raw reply. Callers cut the JSON object out of that reply before reading it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    public class InspurESDInterface
    {
        /// <summary>
        /// Only Network is handled by doRequest; a request made with Serial gets an empty reply.
        /// </summary>
        public enum ConnectionType
        {
            Serial,
            Network
        }

        /// <summary>
        /// Cast to int into the TransactionType field, so the declaration order sets the values
        /// sent to the device: Normal 0, CreditNote 1, DebitNote 2.
        /// </summary>
        private enum TransactionType
        {
            Normal,
            CreditNote,
            DebitNote
        }
        /// <summary>
        /// Sent as its int value (Cash 0, Credit 1); signInvoice uses Cash.
        /// </summary>
        private enum SaleType
        {
            Cash,
            Credit
        }
        /// <summary>
        /// Sent as its int value, Cash 0 through EFT 3; signInvoice uses Cash.
        /// </summary>
        private enum PaymentMode
        {
            Cash,
            Card,
            Cheque,
            EFT
        }

        #region Sign invoice

        /// <summary>
        /// Signs the given invoice as a credit note when pExpTransID is positive, otherwise as a
        /// normal sale. Only after that succeeds does it retry every unsigned invoice, credit note
        /// and write-off since the ESD start date, in that order. Results of those retries are not
        /// checked, so one failure does not stop the rest.
        /// </summary>
        public static async Task SignInvoice(SdhInvoiceModel pInvoice, int pExpTransID, SdhTransactionModel pTran, SdlVenueInfoModel pActiveVenue)
        {
            // An invoice without transactions is not sent and does not trigger the backlog sweep.
            if (SdlCache.ListIsNullOrEmpty(pInvoice.Transactions)) { return; }

            ConnectionType connectionType = ConnectionType.Network;

            if (await signInvoice(pInvoice, pExpTransID, pTran, connectionType)) //default to network connection
            {
                //if successful sign all unsigned invoices, credit notes and writeoffs since ESD start date
                List<SdhInvoiceModel> unSignedInvoices = await SdhInvoice.getUnsignedESDInvoices(SdlCache.Interfaces.ESDStartDate);
                if (!SdlCache.ListIsNullOrEmpty(unSignedInvoices))
                {
                    foreach (SdhInvoiceModel i in unSignedInvoices)
                    {
                        // -1 makes signInvoice treat each of these as a normal sale.
                        await signInvoice(i, -1, null, connectionType);
                    }
                }
                unSignedInvoices = await SdhInvoice.getUnsignedESDCredNotes(SdlCache.Interfaces.ESDStartDate);
                if (!SdlCache.ListIsNullOrEmpty(unSignedInvoices))
                {
                    foreach (SdhInvoiceModel i in unSignedInvoices)
                    {
                        // Any positive ID marks a credit note, so 1 makes signInvoice negate the
                        // prices and send only the negative lines.
                        await signInvoice(i, 1, null, connectionType);
                    }
                }
                List<SdhTransactionModel> writeOffs = await SdhInvoice.getUnsignedESDWriteOffs(SdlCache.Interfaces.ESDStartDate);
                if (!SdlCache.ListIsNullOrEmpty(writeOffs))
                {
                    foreach (SdhTransactionModel writeoff in writeOffs)
                    {
                        // Each write-off is signed against the invoice loaded by its
                        // WriteOff_InvoiceID. It is sent as a single credit note line built from
                        // the write-off itself.
                        await signInvoice(await SdhInvoice.Load(writeoff.WriteOff_InvoiceID), -1, writeoff, connectionType);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the device JSON for one document and sends it with command 2. When the reply
        /// holds a QR code, invoice code and invoice number, it stores them through
        /// UpdateESDConfirmation and returns that result. It returns false for a positive write-off
        /// or a reply lacking those fields. A document that yields no item lines is marked printed
        /// and saved instead of being sent.
        /// </summary>
        private static async Task<bool> signInvoice(SdhInvoiceModel pInvoice, int pCreditNoteTransID, SdhTransactionModel pWriteOffTran, ConnectionType pConnectionType)
        {
            byte commandID = 2; //sale

            // A write-off or a positive credit note ID both produce CreditNote.
            TransactionType transType = (pCreditNoteTransID > 0 || pWriteOffTran != null) ? TransactionType.CreditNote : TransactionType.Normal; ;

            SaleType saleType = SaleType.Cash;
            PaymentMode paymentMode = PaymentMode.Cash;

            // IssueTime is written as yyyyMMddHHmmss: year first, 24-hour time, no separators.
            JObject invoice = new JObject
            {
                ["PosSerialNumber"] = SdlCache.Interfaces.ESDPosSerialNumber,
                ["PosVendor"] = SdlCache.Interfaces.ESDPosVendor,
                ["PosModel"] = "1.0",
                ["PosSoftVersion"] = "IS-100",
                ["IssueTime"] = pInvoice.IssueDate.ToString("yyyyMMddHHmmss"),
                ["TransactionType"] = (int)transType,
                ["PaymentMode"] = (int)paymentMode,
                ["SaleType"] = (int)saleType,
                ["LocalPurchaseOrder"] = pInvoice.InvoiceID.ToString(),
                ["Cashier"] = SdlUser.UserDisplayName(pInvoice.UserID),
                ["BuyerName"] = pInvoice.BuyerRegName,
                ["BuyerTPIN"] = pInvoice.BuyerTPIN,
                ["BuyerTaxAccountName"] = pInvoice.BuyerTaxAccName,
                ["BuyerAddress"] = pInvoice.BuyerAddress,
                ["BuyerTel"] = "",
                ["OriginalInvoiceCode"] = "",
                ["OriginalInvoiceNumber"] = "",
                ["Memo"] = "",
                ["Currency-Type"] = "",
                ["Conversion-Rate"] = 0
            };

            SdhCurrencyModel foreignCurr;
            // Currency fields stay empty with rate 0 unless the active venue has foreign currency
            // enabled and an alternate currency exists.
            if (SdlCache.ActiveVenue.ActivateForeignCurrency)
            {
                foreignCurr = SdhCurrency.GetVenueAltCurrency();
                if (foreignCurr != null)
                {
                    invoice["Currency-Type"] = foreignCurr.Symbol;
                    invoice["Conversion-Rate"] = foreignCurr.ExchangeRate;
                }
            }

            // Credit notes point back to the device codes from the original signing, which are
            // read from the invoice.
            if (transType == TransactionType.CreditNote || transType == TransactionType.DebitNote)
            {
                invoice["OriginalInvoiceCode"] = pInvoice.ESDInvoiceCode;
                invoice["OriginalInvoiceNumber"] = pInvoice.ESDInvoiceNumber;
                if (pWriteOffTran != null)
                {
                    invoice["Memo"] = "Write off of Invoice #" + pInvoice.InvoiceID;
                }
                else
                {
                    invoice["Memo"] = "Credit Note of Invoice #" + pInvoice.InvoiceID;
                }

            }

            // Levy definitions are loaded once and used below to classify each levy line.
            List<LevyInfo> pLevies = await SdhLevies.LoadAll();

            JArray items = new JArray();

            if (pWriteOffTran != null)
            {
                // Only zero or negative write-off amounts are fiscalised; a positive one fails the
                // signing.
                if (pWriteOffTran.Amount > 0) { return false; }

                JArray taxLabels = new JArray();
                // D when the write-off carries no tax, otherwise A.
                if (pWriteOffTran.Tax1 == 0) { taxLabels.Add("D"); } else { taxLabels.Add("A"); }
                // The price excludes tax: an Amount of -116 with Tax1 -16 gives a unit price of
                // -100. Unlike the invoice path, the sign is kept as is.
                decimal unitPrice = roundDecimal(pWriteOffTran.Amount - pWriteOffTran.Tax1);
                decimal totalAmount = unitPrice;
                JObject item = new JObject
                {
                    ["ItemId"] = pWriteOffTran.TransactionID,
                    ["Description"] = pWriteOffTran.Comments,
                    ["BarCode"] = "",
                    ["Quantity"] = 1,
                    ["UnitPrice"] = unitPrice,
                    ["Discount"] = 0,
                    ["TaxLabels"] = taxLabels,
                    ["TotalAmount"] = totalAmount,
                    ["isTaxInclusive"] = false,
                    ["RRP"] = 0
                    
                };
                items.Add(item);
            }
            else
            {
                // Each transaction becomes zero or more item lines. Credit notes send only
                // negative lines, sales send only positive ones, and zero-amount lines are kept in
                // both. Levy lines are never sent; their amounts feed the tax labels and VAT of
                // their source line.
                for (int i = 0; i < pInvoice.Transactions.Count; i++)
                {
                    if (pInvoice.Transactions[i].LevyID > 0) { continue; } //levies are additional info, not a transaction to fiscalise
                    if (pInvoice.Transactions[i].Amount < 0 && transType != TransactionType.CreditNote) { continue; } //discounts are additional info, not a transaction to fiscalise unless we are fiscalising a credit note
                    if (pInvoice.Transactions[i].Amount > 0 && transType == TransactionType.CreditNote) { continue; } //for credit notes dont fiscalise payments
                    // The product, when there is one, supplies the barcode and RRP.
                    SdhProductModel prod = null;
                    if (pInvoice.Transactions[i].ProductID > 0)
                    {
                        prod = SdhProduct.GetProduct(pInvoice.Transactions[i].ProductID);
                    }

                    decimal touristLevies = 0;
                    decimal levyInsurance = 0;
                    decimal vat = 0;

                    //find any levies for this item to fiscalize as part of this invoice
                    for (int c = 0; c < pInvoice.Transactions.Count; c++)
                    {
                        // A levy line belongs to this item when its LevySource_TransactionID
                        // equals the item's TransactionID.
                        if (pInvoice.Transactions[c].LevyID > 0 && pInvoice.Transactions[c].LevySource_TransactionID == pInvoice.Transactions[i].TransactionID)
                        {
                            for (int l = 0; l < pLevies.Count; l++)
                            {
                                if (pLevies[l].mLevyID == pInvoice.Transactions[c].LevyID)
                                {
                                    // Tests insurance first, then tourism, then VAT, each by name
                                    // or description text or by a percentage rate of 3, 1.5 or 16.
                                    // A levy matching none of these adds to no bucket.
                                    if (pLevies[l].mName.ToLower().Contains("insurance") ||
                                        pLevies[l].mDescription.ToLower().Contains("insurance") ||
                                        (pLevies[l].mAmount == 3 && pLevies[l].mAmountType == LevyAmountTypes.Percentage))
                                    {
                                        levyInsurance += pInvoice.Transactions[c].Amount;
                                    }
                                    else if (pLevies[l].mName.ToLower().Contains("tourism") ||
                                        pLevies[l].mDescription.ToLower().Contains("tourism") ||
                                        (pLevies[l].mAmount == 1.5 && pLevies[l].mAmountType == LevyAmountTypes.Percentage))
                                    {
                                        touristLevies += pInvoice.Transactions[c].Amount;
                                    }
                                    else if (pLevies[l].mName.ToLower().Contains("vat") ||
                                        pLevies[l].mDescription.ToLower().Contains("vat") ||
                                        (pLevies[l].mAmount == 16 && pLevies[l].mAmountType == LevyAmountTypes.Percentage))
                                    {
                                        vat += pInvoice.Transactions[c].Amount;
                                    }
                                    // Stops at the first definition with the levy's ID.
                                    break;
                                }
                            }
                        }
                    }

                    // Labels are added in order T, I, then either the transaction's own TaxLabel
                    // or a computed A or D. For example, a line with a tourism levy and VAT gives
                    // [T, A].
                    JArray taxLabels = new JArray();
                    if (touristLevies > 0) { taxLabels.Add("T"); }
                    if (levyInsurance > 0) { taxLabels.Add("I"); }
                    if (!string.IsNullOrEmpty(pInvoice.Transactions[i].TaxLabel)) { taxLabels.Add(pInvoice.Transactions[i].TaxLabel); }
                    else
                    {
                        if (pInvoice.Transactions[i].Tax1 == 0 && vat == 0) { taxLabels.Add("D"); } else { taxLabels.Add("A"); }
                    }

                    // This changes the transaction itself, so the invoice model passed in also
                    // ends up with quantity 1.
                    if (pInvoice.Transactions[i].Quantity <= 0)
                    {
                        pInvoice.Transactions[i].Quantity = 1;
                    }

                    //ensure that negative amounts are converted to positive
                    decimal unitPrice = pInvoice.Transactions[i].UnitPrice;
                    if (unitPrice < 0) { unitPrice *= -1; }
                    // Tax1 stands in for VAT only when no VAT levy line was found.
                    if (pInvoice.Transactions[i].Tax1 != 0 && vat == 0)
                    {
                        vat = pInvoice.Transactions[i].Tax1;
                    }
                    if (vat < 0) { vat *= -1; }
                    
                    // VAT covers the whole line, so it is spread over the quantity: UnitPrice 58,
                    // Quantity 2 and Tax1 16 give 58 - 8 = 50 per unit.
                    unitPrice = roundDecimal(unitPrice - (vat / pInvoice.Transactions[i].Quantity)); //make sure to round it
                    decimal totalAmount = unitPrice;

                    // Emits one item per unit, all sharing the transaction's ItemId. UnitPrice
                    // equals TotalAmount because each item has quantity 1, and both are negated
                    // when a credit note ID is given.
                    for (int j = 0; j < pInvoice.Transactions[i].Quantity; j++)
                    {
                        JObject item = new JObject
                        {
                            ["ItemId"] = pInvoice.Transactions[i].TransactionID,
                            ["Description"] = pInvoice.Transactions[i].Comments,
                            ["BarCode"] = prod != null ? prod.BarCode : "",
                            ["Quantity"] = 1, //break it down incase there are different item prices due to discounts so that we can reverse properly
                            ["UnitPrice"] = unitPrice * (pCreditNoteTransID > 0 ? -1 : 1),
                            ["Discount"] = 0,
                            ["TaxLabels"] = taxLabels,
                            ["TotalAmount"] = totalAmount * (pCreditNoteTransID > 0 ? -1 : 1),
                            ["isTaxInclusive"] = false,
                            ["RRP"] = prod != null ? prod.RRP : 0
                        };
                        items.Add(item);
                    }
                }
            }
            invoice["Items"] = items;

            // There is nothing to fiscalise, for example an invoice of only levies and discounts.
            // The invoice is flagged ESDPrinted so the unsigned queries stop returning it, and
            // success means the save reported no message.
            if (items == null || items.Count <= 0)
            {
                //mark as signed so it isnt retrieved when checking un signed invoices
                pInvoice.ESDPrinted = true;
                string msg;
                pInvoice = SdhInvoice.SaveInvoice(pInvoice, pInvoice.UserID, out msg, false);
                return string.IsNullOrEmpty(msg);
            }
            string resp = doRequest(SdlCache.Interfaces, invoice, pConnectionType, commandID);
            //NOTE: The ESD devices sends some sort of header before actually sending the response
            //so for now sanitise resp by isolating json obj
            if (!string.IsNullOrEmpty(resp) && resp.IndexOf("{") > 0 && resp.LastIndexOf("}") > resp.IndexOf("{"))
            {
                int start = resp.IndexOf("{");
                int end = resp.LastIndexOf("}");
                resp = resp.Substring(start);
                resp = resp.Substring(0, resp.LastIndexOf("}") + 1);

                var obj = JObject.Parse(resp);

                if (obj["VerificationQRCode"] != null && obj["InvoiceCode"] != null
                    && obj["InvoiceNumber"] != null)
                {
                    // The write-off transaction ID, or -1, is passed along with a flag that is set
                    // only when a credit note ID was given.
                    int transID = pWriteOffTran != null ? pWriteOffTran.TransactionID : -1;
                    return await SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, obj["VerificationQRCode"].ToString(), obj["InvoiceCode"].ToString(), obj["InvoiceNumber"].ToString(), obj["FiscalCode"].ToString(), pCreditNoteTransID > 0, transID);
                }
            }
            return false;
        }

        /// <summary>
        /// Rounds to cents with halves away from zero: 2.345 becomes 2.35 and -2.345 becomes -2.35.
        /// </summary>
        private static decimal roundDecimal(decimal pAmount)
        {
            return Decimal.Round(pAmount, 2, MidpointRounding.AwayFromZero);
        }

        #endregion
        #region Connection tests

        public static bool CheckESDStatus(SdlInterfacesModel pInterfaceSettings, out string pMessage)
        {
            pMessage = "Could not retrieve status from device";
            try
            {
                JObject resp = getESDStatus(pInterfaceSettings, ConnectionType.Network);
                List<string> taxLabels = new List<string>();
                if (resp != null && resp["TaxInfo"] != null)
                {
                    foreach (JToken info in resp["TaxInfo"])
                    {
                        if (info["Category"] != null)
                        {
                            foreach (JToken category in info["Category"])
                            {
                                // Labels are collected without duplicates; categories lacking
                                // TaxLabel are skipped.
                                string lbl = category["TaxLabel"] == null ? "" : category["TaxLabel"].ToString();
                                if (!string.IsNullOrEmpty(lbl) && !taxLabels.Contains(lbl))
                                {
                                    taxLabels.Add(lbl);
                                }
                            }
                        }
                    }
                }
                
                pMessage = String.Empty;
                // Each missing label adds a line, with CRLF placed before every line after the
                // first.
                if (!taxLabels.Contains("A"))
                {
                    if (!string.IsNullOrEmpty(pMessage))
                    {
                        pMessage = pMessage + "\r\n";
                    }
                    pMessage = pMessage + "Standard tax rate";
                }
                if (!taxLabels.Contains("D"))
                {
                    if (!string.IsNullOrEmpty(pMessage))
                    {
                        pMessage = pMessage + "\r\n";
                    }
                    pMessage = pMessage + "Exempt tax rate";
                }
                if (!taxLabels.Contains("I"))
                {
                    if (!string.IsNullOrEmpty(pMessage))
                    {
                        pMessage = pMessage + "\r\n";
                    }
                    pMessage = pMessage + "Insurance tax rate";
                }
                if (!taxLabels.Contains("T"))
                {
                    if (!string.IsNullOrEmpty(pMessage))
                    {
                        pMessage = pMessage + "\r\n";
                    }
                    pMessage = pMessage + "Tourism tax rate";
                }
                if (!string.IsNullOrEmpty(pMessage))
                {
                    pMessage = "Property not registered for the following tax rates:\r\n" + pMessage;
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, default(LordaliaLogType), "", ex);
            }
            return string.IsNullOrEmpty(pMessage);
        }
        /// <summary>
        /// Returns true without contacting the device unless ESDDeviceID is 2; with 2 it needs a
        /// status reply that yields a JSON object.
        /// </summary>
        public static bool IsESDConnected()
        {
            return (SdlCache.Interfaces.ESDDeviceID != 2 || getESDStatus(SdlCache.Interfaces, ConnectionType.Network) != null);
        }
        /// <summary>
        /// Sends command 1 with the POS identity fields and returns the reply's JSON object. It
        /// returns null when the reply is empty or has nothing before the brace pair.
        /// </summary>
        private static JObject getESDStatus(SdlInterfacesModel pInterfaceSettings, ConnectionType pConnectionType)
        {
            byte commandID = 1; //get status

            JObject proc = new JObject
            {
                ["PosSerialNumber"] = pInterfaceSettings.ESDPosSerialNumber,
                ["PosVendor"] = pInterfaceSettings.ESDPosVendor,
                ["PosModel"] = "1.0",
                ["PosSoftVersion"] = "IS-100"
            };
            string resp = doRequest(pInterfaceSettings, proc, pConnectionType, commandID);
            //NOTE: The ESD devices sends some sort of header before actually sending the response
            //so for now sanitise resp by isolating json obj
            if (!string.IsNullOrEmpty(resp) && resp.IndexOf("{") > 0 && resp.LastIndexOf("}") > resp.IndexOf("{"))
            {
                int start = resp.IndexOf("{");
                int end = resp.LastIndexOf("}");
                resp = resp.Substring(start);
                resp = resp.Substring(0, resp.LastIndexOf("}") + 1);

                return JObject.Parse(resp);
            }
            return null;
        }
        #endregion
        #region connections

        /// <summary>
        /// Logs the payload, sends it to the configured host and port, and returns the reply
        /// decoded as UTF-8. It returns an empty string for any connection type other than Network,
        /// on timeout, or after a logged exception. Non-empty replies are logged too.
        /// </summary>
        private static string doRequest(SdlInterfacesModel pInterfaceSettings, JObject pData, ConnectionType pConnectionType, byte pCommandID)
        {
            string payload = SdlCache.ConvertJsonToString(pData);
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PosInterface, payload);
            string reply = string.Empty;
            switch(pConnectionType)
            {
                case ConnectionType.Network: //network
                    try
                    {
                        //AddHeader
                        byte[] data = Encoding.UTF8.GetBytes(payload);
                        // BitConverter gives host byte order, so little-endian machines reverse
                        // the bytes to send the length big-endian: a 300-byte payload becomes 00
                        // 00 01 2C.
                        byte[] len = BitConverter.GetBytes(data.Length);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(len);
                        // Frame layout: two fixed lead bytes, the command byte, the 4-byte length,
                        // the UTF-8 payload, then a 2-byte checksum over all preceding bytes.
                        List<byte> final = new List<byte>();
                        final.Add(0x1A);
                        final.Add(0x5D);
                        final.Add(pCommandID);
                        for (int i = 0; i < len.Length; i++)
                        {
                            final.Add(len[i]);
                        }
                        for (int i = 0; i < data.Length; i++)
                        {
                            final.Add(data[i]);
                        }
                        //AddCRC
                        byte[] crc = cal_crc(final.ToArray(), final.ToArray().Length);
                        // On a little-endian host cal_crc returns the low byte first, so reversing
                        // sends the high byte first.
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(crc);
                        for (int i = 0; i < crc.Length; i++)
                        {
                            final.Add(crc[i]);
                        }

                        int port;
                        // A port value that does not parse leaves port at 0.
                        int.TryParse(pInterfaceSettings.ESDPort.ToString(), out port);
                        // ESDHostName must be a literal IP address. IPAddress.Parse does not
                        // resolve names and throws otherwise, which is caught and logged below.
                        IPAddress ipAddress = IPAddress.Parse(pInterfaceSettings.ESDHostName);
                        IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);
                        using (Socket sender = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                        {
                            sender.Connect(remoteEP);
                            sender.Send(final.ToArray());

                            long timeout = 120 * 1000; //2min timeout
                            Stopwatch timer = new Stopwatch();
                            timer.Start();
                            // Polls Available continuously until data arrives or 120 s pass. On
                            // first data it waits 500 ms more so the rest can arrive, then reads
                            // whatever is buffered in one Receive.
                            while (timer.ElapsedMilliseconds <= timeout)
                            {
                                if (sender.Available > 0)
                                {
                                    Task.Delay(500).GetAwaiter().GetResult();
                                    byte[] bytes = new byte[sender.Available];
                                    sender.Receive(bytes);
                                    reply = Encoding.UTF8.GetString(bytes);
                                    break;
                                }
                            }
                            timer.Stop();
                            sender.Shutdown(SocketShutdown.Both);
                        }
                    }
                    catch(Exception ex)
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PosInterface, "", ex);
                    }
                    break; 
            }
            if (!string.IsNullOrEmpty(reply))
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PosInterface, reply);
            }
            return reply;
        }

        /// <summary>
        /// Processes each byte most significant bit first. Every step doubles CRC and XORs in
        /// 0x18005 when bit 15 was set before the shift, then XORs 0x18005 again when the current
        /// data bit is set. Starting from 0, a first data bit of 1 leaves CRC at 0x18005.
        /// </summary>
        private static byte[] cal_crc(byte[] ptr, int len)
        {
            int CRC = 0;
            byte DataOld;
            byte i;
            for (int j = 0; j < len; j++)
            {
                DataOld = (byte)0x80;
                // i only counts the eight bits; DataOld is the mask actually tested, halved from
                // 0x80 down to 0x01.
                for (i = 0x80; i != 0; i /= 2)
                {
                    if ((CRC & 0x8000) != 0)
                    {
                        CRC = CRC * 2;
                        CRC = CRC ^ 0x18005;
                    }
                    else
                        CRC = CRC * 2;

                    if ((ptr[j] & DataOld) != 0)
                        CRC = CRC ^ 0x18005;

                    DataOld = (byte)(DataOld / 2);
                }
            }
            // CRC is an int and can grow past 16 bits. Only the first two bytes of its 4-byte form
            // are kept, which on a little-endian host are the low 16 bits.
            byte[] result = BitConverter.GetBytes(CRC);
            byte[] arr = new byte[2];
            if (result != null && result.Length > 2)
            {
                for (int k = 0; k < 2; k++)
                {
                    arr[k] = result[k];
                }
            }
            return arr;
        }
        /// <summary>
        /// Opens the port with ASCII encoding, sets a 3 s read timeout after opening, and hooks
        /// serialPort_DataReceived to the port's data event.
        /// </summary>
        private static void startListening(SerialPort pSerialPort)
        {
            pSerialPort.Encoding = Encoding.ASCII;
            pSerialPort.Open();
            pSerialPort.ReadTimeout = 3000;
            pSerialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);
        }
        private static void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
        }
        /// <summary>
        /// Sends the string as ASCII; the request is logged afterwards whether or not the send
        /// threw.
        /// </summary>
        private static void sendSocketData(Socket pSocket, string pData)
        {
            try
            {
                pSocket.Send(Encoding.ASCII.GetBytes(pData));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PosInterface, "", ex);
            }
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PosInterface, "RequestData: " + pData);
        }
        /// <summary>
        /// Reads only if bytes are already waiting, at most 1024 in one Receive. It returns an
        /// empty string when nothing is waiting or after a logged exception.
        /// </summary>
        private static string getSocketData(Socket pSocket)
        {
            string dataReceived = string.Empty;
            try
            {
                if (pSocket.Available > 0)
                {
                    byte[] bytes = new byte[1024];
                    pSocket.Receive(bytes);
                    dataReceived = Encoding.ASCII.GetString(bytes);
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PosInterface, "ResponseData: " + dataReceived);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PosInterface, "", ex);
            }
            return dataReceived;
        }
    }
}
#endregion
