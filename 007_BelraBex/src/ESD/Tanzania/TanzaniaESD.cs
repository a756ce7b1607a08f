/*
 * Signs sales invoices with the Tanzanian ESD service over HTTP and records the returned
 * confirmation. SignInvoice skips invoices whose gross total is zero, validates the invoice and
 * signs it through performSigningProcess. Only after that succeeds does signUnsignedInvoice retry
 * earlier unsigned invoices. performSigningProcess maps the invoice, stamps it with East Africa
 * time, signs the data XML with a SHA-1 hash of that XML and the credentials, posts the request
 * and stores the verification link, receipt code and VRN on success. Settings and lookup lists
 * come from GarletorCache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex.ESD.Tanzania.DTOs;
using BelraBex.ESD.Tanzania.Models;

using System.Security.Cryptography;
using System.Text;
using System.Data.Common;

namespace BelraBex.ESD.Tanzania
{
    public static class TanzaniaESD
    {
        /// <summary>
        /// Validate if config and invoice date are appropriate for signing with ESD.
        /// </summary>
        public static bool IsValidSetupAndInvoice(
            SdhInvoiceModel pInvoice,
            out string pMessage
        )
        {
            return EsdValidation.Validate(pInvoice, out pMessage);
        }

        /// <summary>
        /// Start the ESD signing process for a new invoice and also signs any invoices that previously failed
        /// to process and validate.
        /// </summary>
        public static async Task SignInvoice(SdhInvoiceModel pInvoice, int pExpenseTransactionID = -1)
        {
            // Invoice amount is $0 so no need to sign invoice with ESD.
            if (GetInvoiceGrossTotal(pInvoice) == decimal.Zero)
            {
                // A zero total records empty confirmation values and returns without contacting
                // the service; this call sits outside the try block, so its exceptions reach the
                // caller.
                await SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, string.Empty, string.Empty, string.Empty);
                return;
            }

            try
            {
                if (pExpenseTransactionID > 0)
                {
                    return;
                }

                string validationMessage;
                // A new invoice that fails validation is only logged; the backlog of unsigned
                // invoices is not retried in that case.
                if (!EsdValidation.Validate(pInvoice, out validationMessage))
                {
                    string logMessage = $"Validation error occurred when attempting to sign NEW invoice: { validationMessage }";
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ESD, logMessage);
                    return;
                }
                else if (await performSigningProcess(pInvoice))
                {
                    // The backlog is retried only after the new invoice signed; a false result
                    // skips it.
                    await signUnsignedInvoice();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from validation, signing or the backlog are logged here and not
                // rethrown, including the empty-response exception thrown by
                // performSigningProcess.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ESD, string.Empty, ex);
            }
        }

        /// <summary>
        /// Signs invoices that failed to sign if they pass series of valiations.
        /// </summary>
        private static async Task signUnsignedInvoice()
        {
            // Loads the unsigned invoices, using the configured ESDStartDate.
            List<SdhInvoiceModel> invoicesToSign = await SdhInvoice.getUnsignedESDInvoices(GarletorCache.Interfaces.ESDStartDate);

            if (!GarletorCache.ListIsNullOrEmpty(invoicesToSign))
            {
                foreach (var invoiceToSign in invoicesToSign)
                {
                    string validationMessage;
                    // Each invoice is validated and signed on its own. A false result from
                    // performSigningProcess is ignored and the loop moves on, but an exception it
                    // throws on an empty response leaves the loop and reaches SignInvoice's
                    // handler.
                    if (EsdValidation.Validate(invoiceToSign, out validationMessage))
                    {
                        await performSigningProcess(invoiceToSign);
                    }
                    else
                    {
                        string logMessage = $"Validation error occurred when attempting to sign previously failed invoice #{ invoiceToSign.InvoiceID }: { validationMessage }";
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ESD, logMessage);
                    }
                }
            }
        }

        private static async Task<bool> performSigningProcess(SdhInvoiceModel pInvoice)
        {
            EsdInvoice invoice = EsdInvoiceMapping.Map(pInvoice);
            // The stamp is the current UTC time converted to East Africa Standard Time (UTC+3). It
            // is set on the mapped invoice before any XML is built, so the signed data and the
            // sent data carry the same time.
            invoice.Configuration.DateTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("E. Africa Standard Time"));

            string posVendor = GarletorCache.Interfaces.ESDPosVendor; //username
            string spelling = GarletorCache.Interfaces.ESDPassword;  //password
            string licence = GarletorCache.Interfaces.ESDLicence;

            // The signed text is the data element alone, serialised without indentation, joined
            // with '@' to the username and password: invoice XML@username@password.
            // GenerateRequestXml builds the data element again from the same invoice, which reruns
            // its reconcile and allocate steps.
            var invoiceXML = EsdXmlMapping.GenerateInvoiceXElement(invoice).ToString(SaveOptions.DisableFormatting);
            var authorisation = new EsdAuthorisation
            {
                Username = posVendor,
                Password = spelling,
                License = licence,
                Signature = generateSignature(invoiceXML + "@" + posVendor + "@" + spelling)
            };

            var requestBody = EsdXmlMapping.GenerateRequestXml(invoice, authorisation);
            var apiURL = getNormalizedAPIURL(GarletorCache.Interfaces) + "/TRA_VFD/Operations";

            string responseString = Utils.WebRequests.DoWebRequest(new Utils.WebRequests.RequestStruct()
            {
                ContentType = "Application/xml",
                Accept = "text/plain",
                Data = requestBody,
                Method = "POST",
                URL = apiURL,
                LogType = LordaliaLogType.ESD,
                VenueID = GarletorCache.ActiveVenue.VenueID
            }, true);

            // A null or empty response is thrown before the try block, so it is not logged here
            // and propagates to the caller.
            if (string.IsNullOrEmpty(responseString))
            {
                throw new Exception("Error signing invoice with ESD, please check logs.");
            }

            try
            {
                var responseSerializer = new XmlSerializer(typeof(ResponseDto));
                var successfulInvoicesResponseSerializer = new XmlSerializer(typeof(SuccessfulResponseDto));
                ResponseDto responseData;

                using (TextReader reader = new StringReader(responseString))
                {
                    // The response is read first as ResponseDto only to get CommandCode; a
                    // StringReader cannot be rewound, so a second reader is opened to deserialise
                    // the full success shape.
                    responseData = (ResponseDto)responseSerializer.Deserialize(reader);
                }

                // Success response received.
                if (responseData.CommandCode == EsdCommand.ORIGINAL_RECEIPT.Code || responseData.CommandCode == EsdCommand.DUPLICATE_RECEIPT.Code)
                {
                    // Codes 502 and 59 both count as signed; the second parse extracts the
                    // verification link, receipt code and VRN that are stored against the invoice.
                    using (TextReader reader = new StringReader(responseString))
                    {
                        var successfulResponse = (SuccessfulResponseDto)successfulInvoicesResponseSerializer.Deserialize(reader);

                        // Update all ESD details
                        await SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID,
                            successfulResponse.Data.VerificationLink,
                            successfulResponse.Data.ReceiptCode,
                            successfulResponse.Data.VRN);
                    }
                }
                else // Error response received.
                {
                    // Any other code throws here. That exception, a parse failure or a failed
                    // update is caught below, logged with the raw response, and makes the method
                    // return false.
                    throw new Exception("Error signing invoice with ESD, please check logs.");
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ESD, responseString, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the gross total of invoice, note that payment transactions are excluded from the
        /// calculation of sales.
        /// </summary>
        public static decimal GetInvoiceGrossTotal(SdhInvoiceModel pInvoice)
        {
            // Transactions whose PaymentTypeID matches a cached payment type are treated as
            // payments and removed before any sum.
            var giftCardTransactions = pInvoice.Transactions
                .Join(
                    GarletorCache.PaymentTypes,
                    transaction => transaction.PaymentTypeID,
                    paymentTypes => paymentTypes.PaymentTypeID,
                    (transaction, paymentTypes) => transaction);

            // Except is deferred, so the filter is evaluated again by each of the four sums below.
            var invoiceTransactions = pInvoice.Transactions
                .Except(giftCardTransactions);

            decimal productsTotal = invoiceTransactions
                .Join(
                    GarletorCache.Products,
                    transaction => transaction.ProductID,
                    product => product.ProductID,
                    (transaction, product) => transaction.Amount)
                .Sum();
            decimal expenseDebitsTotal = invoiceTransactions
                .Join(
                    GarletorCache.ExpenseTypes,
                    transaction => transaction.ExpenseTypeID,
                    expenseType => expenseType.ExpenseTypeID,
                    (transaction, expenseType) => new { transaction, expenseType })
                .Where(a => !a.expenseType.IsCredit)
                .Select(a => a.transaction.Amount)
                .Sum();
            // Levies add by absolute value, so a levy stored as negative still raises the total.
            decimal levyTotal = invoiceTransactions
                .Join(
                    GarletorCache.Levies,
                    transaction => transaction.LevyID,
                    levy => levy.mLevyID,
                    (transaction, levy) => Math.Abs(transaction.Amount)
                )
                .Sum();
            // Credit expense types reduce the total by the absolute amount, whatever sign is
            // stored.
            decimal expenseCreditTotal = invoiceTransactions
               .Join(
                   GarletorCache.ExpenseTypes,
                   transaction => transaction.ExpenseTypeID,
                   expenseType => expenseType.ExpenseTypeID,
                   (transaction, expenseType) => new { transaction, expenseType })
               .Where(a => a.expenseType.IsCredit)
               .Select(a => Math.Abs(a.transaction.Amount))
               .Sum();

            // Example: products 100, a debit expense 20, a levy -5 and a credit expense -10 give
            // 100 + 20 + 5 - 10 = 115. Product and debit amounts keep their sign.
            return productsTotal + expenseDebitsTotal + levyTotal - expenseCreditTotal;
        }

        /// <summary>
        /// Generate ESD signature that actually identifies that the request has come from the POS.
        /// </summary>
        private static string generateSignature(string pPayload)
        {
            using (SHA1 mySHA1 = SHA1.Create())
            {
                byte[] hashValue = mySHA1.ComputeHash(Encoding.UTF8.GetBytes(pPayload));
                // BitConverter gives uppercase hex pairs joined by dashes; removing the dashes
                // leaves 40 hex characters for the 20-byte SHA-1 hash of the UTF-8 payload.
                return BitConverter.ToString(hashValue).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Normalise API url to be used to make a web request.
        /// </summary>
        private static string getNormalizedAPIURL(SdlInterfacesModel pInterfaceSettings)
        {
            string hostName = pInterfaceSettings.ESDHostName.Trim();
            bool useHttps = false;

            // A scheme prefix is removed case-insensitively and remembered; a host without one
            // defaults to http.
            if (hostName.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                hostName = hostName.Substring(7);
            }
            else if (hostName.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                hostName = hostName.Substring(8);
                useHttps = true;
            }

            var sbUrl = new System.Text.StringBuilder();

            sbUrl.Append(useHttps ? "https://" : "http://");
            sbUrl.Append(hostName);

            if (pInterfaceSettings.ESDPort.HasValue && pInterfaceSettings.ESDPort.Value > 0 && pInterfaceSettings.ESDPort.Value != 443)
            {
                sbUrl.Append(":");
                sbUrl.Append(pInterfaceSettings.ESDPort.Value);
            }

            return sbUrl.ToString();
        }
    }
}
