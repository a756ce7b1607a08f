/*
 * Signs an invoice on a fiscal device reached over a serial port by sending a fixed sequence of
 * framed commands. SignInvoice holds a static lock and keeps one open port for the whole sequence.
 * It sends the current date and time, opens a receipt with optional buyer details, sends one line
 * per aggregated sale item, then an optional combined negative amount, then three closing
 * commands. Each command goes through doRequest, which puts any item text in front of the data,
 * wraps it in a frame with length, sequence, command, checksum and control bytes, writes it, and
 * polls up to three seconds for a reply. cal_BCC, addBytes and getByte are helpers for building
 * that frame.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace BelraBex
{
    internal class DateCSESDInterface
    {
        /// <summary>
        /// Shared by all callers so that only one invoice's command sequence uses the port at a
        /// time; without it two threads could interleave frames or both try to open the same port.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Transactions are merged into TranItem entries before sending, so the device sees one
        /// line per tax label and item identity rather than one per transaction. doRequest logs
        /// each reply, but this method does not branch on any of them, so the sequence runs to the
        /// end whatever the device answers.
        /// </summary>
        public static void SignInvoice(SdhInvoiceModel pInvoice)
        {
            lock (locker)
            {
                // The port is disposed, and so closed, when the using block ends, including when
                // an exception escapes from a write.
                using (SerialPort pSerialPort = new SerialPort(GarletorCache.Interfaces.ESDPortName))
                {
                    pSerialPort.BaudRate = 115200;
                    pSerialPort.Encoding = Encoding.ASCII;
                    pSerialPort.Open();
                    // doRequest waits for replies with its own three-second stopwatch loop over
                    // ReadExisting, which returns at once with whatever has arrived.
                    pSerialPort.ReadTimeout = 3000;

                    DateTime NowSA = Methods.GetCurrentDate();
                    string strData = NowSA.ToString("dd-MM-yy") + " " + NowSA.ToString("HH:mm");
                    // The sequence number equals the command number in every call in this method.
                    string strResult = doRequest(pSerialPort, strData, 61, 61);

                    // Fixed prefix for command 48. Buyer name and TPIN are appended, tab
                    // separated, only when both are present; if either is missing, neither is
                    // sent.
                    strData = "16,000000,12";

                    if (!string.IsNullOrEmpty(pInvoice.BuyerRegName) && !string.IsNullOrEmpty(pInvoice.BuyerTPIN))
                    {
                        strData += "\t" + pInvoice.BuyerRegName + "\t" + pInvoice.BuyerTPIN;
                    }

                    strResult = doRequest(pSerialPort, strData, 48, 48);

                    decimal nTotalNonTax = 0;
                    decimal nTotalTax = 0;

                    List<TranItem> Items = new List<TranItem>();
                    for (int i = 0; i < pInvoice.Transactions.Count; i++)
                    {
                        SdhTransactionModel pTransaction = pInvoice.Transactions[i];

                        bool isExist = false;
                        // Rounded once per transaction before summing, away from zero, so 2.345
                        // becomes 2.35 and -2.345 becomes -2.35.
                        decimal nAmount = Math.Round(pTransaction.Amount, 2, MidpointRounding.AwayFromZero);
                        for (int j = 0; j < Items.Count; j++)
                        {
                            // Two transactions merge only if they share a tax label and the same
                            // positive value in one of the four ID fields; an ID of zero or less
                            // never matches. The first matching item wins and keeps its own
                            // TransactionID and Comment.
                            if (pTransaction.TaxLabel == Items[j].TaxLabel)
                            {
                                if (
                                        (pTransaction.ProductID > 0 && pTransaction.ProductID == Items[j].ProductID)
                                        || (pTransaction.LevyID > 0 && pTransaction.LevyID == Items[j].LevyID)
                                        || (pTransaction.ExpenseTypeID > 0 && pTransaction.ExpenseTypeID == Items[j].ExpenseTypeID)
                                        || (pTransaction.PaymentTypeID > 0 && pTransaction.PaymentTypeID == Items[j].PaymentTypeID)
                                   )
                                {
                                    //--existed transaction...
                                    isExist = true;

                                    // TranItem is a struct, so Items[j] yields a copy; the changed
                                    // copy must be written back or the added amount would be lost.
                                    TranItem pTranItem = Items[j];
                                    pTranItem.Amount += nAmount;
                                    Items[j] = pTranItem;
                                    break;
                                }
                            }
                        }

                        if (!isExist)
                        {
                            TranItem pTranItem = new TranItem();
                            pTranItem.TransactionID = pInvoice.Transactions[i].TransactionID;
                            pTranItem.TaxLabel = pInvoice.Transactions[i].TaxLabel;
                            // Default text, replaced below by the levy, expense type or payment
                            // type name. The checks run in product, levy, expense, payment order,
                            // so a new item gets only the first positive ID.
                            pTranItem.Comment = pInvoice.Transactions[i].Comments;
                            pTranItem.Amount = nAmount;

                            if (pInvoice.Transactions[i].ProductID > 0)
                            {
                                pTranItem.ProductID = pInvoice.Transactions[i].ProductID;
                                pTranItem.Comment = pInvoice.Transactions[i].Comments;
                            }
                            else if (pInvoice.Transactions[i].LevyID > 0)
                            {
                                pTranItem.LevyID = pInvoice.Transactions[i].LevyID;
                                pTranItem.Comment = SdhLevies.GetLevyName(pInvoice.Transactions[i].LevyID);
                            }
                            else if (pInvoice.Transactions[i].ExpenseTypeID > 0)
                            {
                                pTranItem.ExpenseTypeID = pInvoice.Transactions[i].ExpenseTypeID;
                                pTranItem.Comment = SdlExpenseType.GetExpenseTypeName(pInvoice.Transactions[i].ExpenseTypeID);
                            }
                            else if (pInvoice.Transactions[i].PaymentTypeID > 0)
                            {
                                pTranItem.PaymentTypeID = pInvoice.Transactions[i].PaymentTypeID;
                                pTranItem.Comment = SdlPaymentType.GetPaymentTypeName(pInvoice.Transactions[i].PaymentTypeID);
                            }
                            Items.Add(pTranItem);
                        }
                    }

                    //--According to DateCS, electronic transaction should be sent as the last item...
                    Items = Items.OrderBy(s => s.ProductID > 0).ThenBy(s => s.LevyID > 0).ThenBy(s => s.ExpenseTypeID > 0).ThenBy(s => s.PaymentTypeID > 0).ToList();

                    // OrderBy puts false before true and is stable. Items with no positive ID come
                    // first, then payment types, expense types and levies, with products last;
                    // within each group the original order is kept.
                    foreach (TranItem pTranItem in Items)
                    {
                        // Payment-type items are never sent as sale lines.
                        if (pTranItem.PaymentTypeID <= 0)
                        {
                            // Negative amounts are not sent as lines. They are summed and sent
                            // once as command 51 after all lines.
                            if (pTranItem.Amount < 0)
                            {
                                nTotalNonTax = nTotalNonTax + pTranItem.Amount;
                            }
                            else
                            {
                                nTotalTax = nTotalTax + pTranItem.Amount;
                                // The amount is padded to five integer digits and three decimals,
                                // so tax label "A" with 12.5 gives "A00012.500".
                                strData = pTranItem.TaxLabel + (pTranItem.Amount > 0 ? "" : "-") + pTranItem.Amount.ToString("00000.000");
                                // An empty tax label is logged with the invoice and transaction
                                // IDs, but the line is still sent.
                                if (string.IsNullOrEmpty(pTranItem.TaxLabel))
                                {
                                    CustomLogger.CreateLog(-1, LordaliaLogType.ThirdParty, string.Format("TaxLabel is NULL - (InvoiceID:{0}, TransactionID:{1}, Comment:{2}) @ {3:'dd/MM/yyyy HH:mm:ss'}", pInvoice.InvoiceID, pTranItem.TransactionID, pTranItem.Comment, Methods.GetCurrentDate()), replace_log_terminalinfo: false);
                                }

                                // Item text travels only with command 49; doRequest places it in
                                // front of this data.
                                strResult = doRequest(pSerialPort, strData, 49, 49, pTranItem.Comment);
                            }
                        }
                    }

                    if (nTotalNonTax != 0)
                    {
                        // Example: a total of -5 gives "10;-5.00".
                        strData = "10;" + nTotalNonTax.ToString("0.00");
                        strResult = doRequest(pSerialPort, strData, 51, 51);
                    }

                    // Three closing commands with no data, sent in this order after all lines.
                    strResult = doRequest(pSerialPort, "", 53, 53);
                    strResult = doRequest(pSerialPort, "", 56, 56);
                    strResult = doRequest(pSerialPort, "", 45, 45);
                }
            }
        }

        /// <summary>
        /// Builds one frame for pCommand with pData as its field data, writes it, and returns the
        /// first non-empty text read within about three seconds, or an empty string if nothing
        /// arrives. pComments is used only with command 49.
        /// </summary>
        private static string doRequest(SerialPort pSerialPort, string pData, int pCommand, int pSeq, string pComments = "")
        {
            string strResult = string.Empty;
            byte[] pCommandData = Encoding.ASCII.GetBytes(pData);
            byte[] pData2 = null;

            // From here on pData holds the log line; the bytes to send were already taken above.
            pData = "Post data - " + pCommand.ToString() + ",\"" + pData + "\" - ";

            if (pCommand == 49 && !string.IsNullOrEmpty(pComments))
            {
                byte[] pCommentBytes = null;
                // Comments longer than 36 characters are word-wrapped on spaces into at most two
                // lines joined by a newline. Shorter ones are sent as they are.
                if (pComments.Length > 36)
                {
                    string[] commentSubString = pComments.Split(' ');
                    if (commentSubString != null && commentSubString.Length > 0)
                    {
                        string tempComments = "";
                        int nIndex = 0;

                        for (int i = 0; i < commentSubString.Length; i++)
                        {
                            // The +1 counts the joining space, so a line never exceeds 36
                            // characters. The whole comment is longer than 36, so this test fails
                            // at least once, which sets pData2 before it is read below.
                            if (tempComments.Length + commentSubString[i].Length + 1 <= 36 /* space */)
                            {
                                if (!string.IsNullOrEmpty(tempComments))
                                {
                                    tempComments = tempComments + " ";
                                }
                                tempComments = tempComments + commentSubString[i];
                            }
                            else
                            {
                                // Only the first overflow ends a line. A second overflow stops the
                                // loop, so text past the second line is not sent.
                                nIndex = nIndex + 1;
                                if (nIndex == 1)
                                {
                                    pCommentBytes = Encoding.ASCII.GetBytes(tempComments);
                                    pData2 = addBytes(pCommentBytes, 1);
                                    pData2[pData2.Length - 1] = BitConverter.GetBytes('\n')[0];
                                    tempComments = "";
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(tempComments))
                        {
                            int nBytes_Length = pData2.Length;
                            pCommentBytes = Encoding.ASCII.GetBytes(tempComments);
                            pData2 = addBytes(pData2, pCommentBytes.Length);
                            pCommentBytes.CopyTo(pData2, nBytes_Length);
                        }
                    }
                }
                else
                {
                    pData2 = Encoding.ASCII.GetBytes(pComments);
                }

                // Every comment, wrapped or not, ends with a tab that separates it from the
                // command data.
                pData2 = addBytes(pData2, 1);
                pData2[pData2.Length - 1] = BitConverter.GetBytes('\t')[0];
            }


            if (pData2 != null)
            {
                // Reversing both parts, joining them and reversing the whole gives the comment
                // bytes followed by the command data, e.g. "Fuel\t" and "A00012.500" become
                // "Fuel\tA00012.500".
                Array.Reverse(pCommandData);
                Array.Reverse(pData2);

                byte[] newData = new byte[pCommandData.Length + pData2.Length];
                for (int i = 0; i < pCommandData.Length; i++)
                {
                    newData[i] = pCommandData[i];
                }

                for (int i = 0; i < pData2.Length; i++)
                {
                    newData[i + pCommandData.Length] = pData2[i];
                }


                Array.Reverse(newData);
                pCommandData = newData;
            }


            List<byte> pSendData = new List<byte>();
            List<byte> pSendData2 = new List<byte>();


            // The length byte is the data length plus 36, taken as the first byte BitConverter
            // returns, which is the low byte on a little-endian machine. With 15 data bytes it is
            // 51 (0x33); above 255 only that byte is kept.
            byte[] bytes = BitConverter.GetBytes(pCommandData.Length + 36);
            pSendData.Add(bytes[0]);

            bytes = BitConverter.GetBytes(pSeq);
            pSendData.Add(bytes[0]);

            bytes = BitConverter.GetBytes(pCommand);
            pSendData.Add(bytes[0]);

            for (int i = 0; i < pCommandData.Length; i++)
            {
                pSendData.Add(pCommandData[i]);
            }

            // 0x05 closes the field list and is included in the checksum.
            bytes = BitConverter.GetBytes(0x05);
            pSendData.Add(bytes[0]);



            // Frame order is 0x01, length, sequence, command, data, 0x05, four checksum bytes,
            // 0x03. The leading 0x01 is left out of the checksum.
            bytes = BitConverter.GetBytes(0x01);
            pSendData2.Add(bytes[0]);

            for (int i = 0; i < pSendData.Count; i++) /* Field List (w/o <STX>) */
            {
                pSendData2.Add(pSendData[i]);
            }

            byte[] bcc = cal_BCC(pSendData.ToArray(), pSendData.ToArray().Length); /* Field List (w/o <STX>) */
            for (int i = 0; i < bcc.Length; i++)
            {
                pSendData2.Add(bcc[i]);
            }

            bytes = BitConverter.GetBytes(0x03);
            pSendData2.Add(bytes[0]);

            string str = "";
            // Hex dump of the whole frame, added to the log line before writing.
            str = BitConverter.ToString(pSendData2.ToArray()).Replace("-", " ");

            pData = pData + str;
            CustomLogger.CreateLog(-1, LordaliaLogType.ThirdParty, pData, replace_log_terminalinfo: false);

            pSerialPort.Write(pSendData2.ToArray(), 0, pSendData2.ToArray().Length);

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Polls without sleeping. The first non-empty read ends the wait, and only what had
            // arrived by then is returned.
            while (string.IsNullOrEmpty(strResult) && stopWatch.ElapsedMilliseconds <= 3000)
            {
                strResult = pSerialPort.ReadExisting();
            }

            stopWatch.Stop();

            // Logged as hex and as text. An empty result is returned without logging and without
            // an exception.
            if (!string.IsNullOrEmpty(strResult))
            {
                byte[] strResponse = Encoding.ASCII.GetBytes(strResult);
                string strDebug = "Received data - " + BitConverter.ToString(strResponse).Replace("-", " ") + " - " + strResult;
                CustomLogger.CreateLog(-1, LordaliaLogType.ThirdParty, strDebug, replace_log_terminalinfo: false);
            }

            return strResult;
        }




        /// <summary>
        /// Checksum of the first pLength bytes: the low 16 bits of their sum, written as four hex
        /// digits, each sent as 0x30 plus its value. Example: a sum of 0x01A3 gives digits "01A3"
        /// and bytes 0x30 0x31 0x3A 0x33.
        /// </summary>
        private static byte[] cal_BCC(byte[] pBytes, int pLength)
        {
            int nSum = 0;
            for (int i = 0; i < pLength; i++)
            {
                nSum = nSum + pBytes[i];
            }

            byte[] bytes = BitConverter.GetBytes(nSum);
            // Puts the sum in big-endian order so the last four hex characters are its low 16
            // bits.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            string hex = BitConverter.ToString(bytes).Replace("-", "");

            string hexSub = hex.Substring(hex.Length - 4);

            byte[] result = new byte[4];
            char[] hexChars = hexSub.ToCharArray();
            for (int i = 0; i < 4; i++)
            {
                // Digits 0–9 map to 0x30–0x39 through their character codes; letters A–F go
                // through getByte to 0x3A–0x3F.
                if (char.IsDigit(hexChars[i]))
                {
                    result[i] = BitConverter.GetBytes(hexChars[i])[0];
                }
                else
                {
                    result[i] = getByte("3" + hexChars[i].ToString());
                }
            }

            return result;
        }


        /// <summary>
        /// Returns a new array holding pBytes followed by pCount zero bytes. A null input gives
        /// pCount zeros, which lets the comment code start from an empty buffer.
        /// </summary>
        private static byte[] addBytes(byte[] pBytes, int pCount)
        {
            if (pBytes == null) return new byte[pCount];

            byte[] newArray = new byte[pBytes.Length + pCount];
            pBytes.CopyTo(newArray, 0);
            return newArray;
        }

        /// <summary>
        /// Maps "3A" through "3F" to the bytes ':' through '?' (0x3A–0x3F). BitConverter.ToString
        /// gives upper-case hex, so these cases cover every letter digit; any other value gives 0.
        /// </summary>
        private static byte getByte(string pValue)
        {
            switch (pValue)
            {
                case "3A": return BitConverter.GetBytes(':')[0];
                case "3B": return BitConverter.GetBytes(';')[0];
                case "3C": return BitConverter.GetBytes('<')[0];
                case "3D": return BitConverter.GetBytes('=')[0];
                case "3E": return BitConverter.GetBytes('>')[0];
                case "3F": return BitConverter.GetBytes('?')[0];
                default: return 0;
            }
        }

        /// <summary>
        /// One aggregated invoice line. Normally only one of the four ID fields is positive, and
        /// that field sets both the merge key and the send order.
        /// </summary>
        struct TranItem
        {
            public int TransactionID;
            public string Comment;
            public string TaxLabel;
            public decimal Amount;

            public int ProductID;
            public int LevyID;
            public int ExpenseTypeID;
            public int PaymentTypeID;
        }
    }
}
