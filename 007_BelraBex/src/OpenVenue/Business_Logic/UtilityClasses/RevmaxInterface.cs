/*
 * Builds fiscal invoice requests from venue invoices and posts them to a Revmax device service
 * over HTTP, then stores the returned receipt number, verification data and fiscal day against the
 * invoice and its transactions. SignInvoice first calls getDayStatus, which asks the device
 * whether the fiscal day is open and runs a Z report to open one when it is not. It then signs the
 * given invoice through signInvoiceAsync. Only when that succeeds does it start a background pass
 * that re-sends unsigned invoices and credit notes from the configured ESD start date. Cashier
 * name, currency and service address are fixed per instance by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CurrencyCodes;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using Newtonsoft.Json;

namespace BelraBex
{
    public class RevmaxInterface
    {
        #region Fields

        /// <summary>
        /// Full name of the active user, sent as the cashier on every invoice this instance signs.
        /// </summary>
        private readonly string _mCashier;
        private readonly string _mUrl;
        /// <summary>
        /// Venue currency, used as the invoice currency and as the only entry in the currency list,
        /// at rate 1.
        /// </summary>
        private readonly CurrencyCode _mCurrency;

        #endregion

        #region Constructors

        /// <summary>
        /// Reads cached venue and interface settings, so SdlCache.ActiveVenue and
        /// SdlCache.Interfaces must already be loaded when an instance is created.
        /// </summary>
        public RevmaxInterface(int pActiveUserID)
        {
            _mCashier = SdlUser.GetUserFirstLastName(pActiveUserID);
            _mCurrency = new CurrencyCodes.CurrencyCodes().GetCurrencyCode(SdlCache.ActiveVenue.CurrencyNumber);
            _mUrl = "http://" + SdlCache.Interfaces.ESDHostName + ":" + SdlCache.Interfaces.ESDPort;
        }

        #endregion

        #region Methods

        #region public

        /// <summary>
        /// Signs the invoice on Revmax
        /// </summary>
        public async Task SignInvoice(SdhInvoiceModel pInvoice, int pExpTransID, SdhTransactionModel pWriteOffTran, string pReason)
        {
            // Failures from the day check or from the main signing are logged under the Revmax
            // event type and are not passed on to the caller.
            try
            {
                var isFiscalDayOpen = await getDayStatus();
                // The invoice is sent only when the day is open or could be opened, and the same
                // flag then holds whether signing succeeded.
                if (isFiscalDayOpen)
                {
                    isFiscalDayOpen = await signInvoiceAsync(pInvoice, pExpTransID, pWriteOffTran, pReason);
                }
                if (isFiscalDayOpen)
                {
                    try
                    {
                        // The backlog pass is started without being awaited, so SignInvoice
                        // returns once the main invoice is signed and the backlog carries on in a
                        // thread-pool task.
                        Task.Run(async () =>
                        {
                            // Backlog invoices are sent as normal sales: passing -1 and null makes
                            // signInvoiceAsync take the sale branch.
                            var unsignedInvoices = await SdhInvoice.getUnsignedESDInvoices(SdlCache.Interfaces.ESDStartDate);
                            if (!SdlCache.ListIsNullOrEmpty(unsignedInvoices))
                            {
                                foreach (var invoice in unsignedInvoices)
                                {
                                    await signInvoiceAsync(invoice, -1, null, pReason);
                                }
                            }

                            // Unsigned credit notes come next; each needs its credit-note
                            // transaction, and a note without a positive transaction ID is skipped
                            // on this run.
                            unsignedInvoices = await SdhInvoice.getUnsignedESDCredNotes(SdlCache.Interfaces.ESDStartDate);
                            if (!SdlCache.ListIsNullOrEmpty(unsignedInvoices))
                            {
                                foreach (var invoice in unsignedInvoices)
                                {
                                    var transactionID = await SdhTransaction.GetInvoiceCreditNoteTransactionID(invoice.InvoiceID);
                                    if (transactionID > 0)
                                    {
                                        await signInvoiceAsync(invoice, transactionID, null, pReason);
                                    }
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RevmaxEvent, string.Empty, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RevmaxEvent, "Something went wrong with signing revmax invoices.", ex);
            }
        }

        #endregion

        #region private

        /// <summary>
        /// A Revmax invoice is signed here
        /// </summary>
        private async Task<bool> signInvoiceAsync(SdhInvoiceModel pInvoice, int pCreditNoteTransID, SdhTransactionModel pWriteOffTran, string pReason)
        {
            // Returns true once the device accepts the invoice and the result is stored, and false
            // on a rejected message, an exception, or an invoice that yields no items to send.
            try
            {
                // The prefix is put in front of every invoice number, so prefix INV and invoice 42
                // give INV42.
                var invoicePrefix = string.IsNullOrEmpty(SdlCache.ActiveVenue.InvoicePrefix) ? "" : SdlCache.ActiveVenue.InvoicePrefix;
                var customerName = string.Empty;
                var customerEmail = string.Empty;
                var customerTel = string.Empty;
                var customerAddress = string.Empty;
                var VATNumber = string.Empty;
                var Tin = string.Empty;
                var transactionIDs = new List<int>();

                //Add customer info
                if (pInvoice.ContactID > 0)
                {
                    // A linked contact wins over a linked account; with neither, every customer
                    // field stays an empty string.
                    var customerModel = await SdlContact.Load(pInvoice.ContactID);
                    customerName = getCustomerDisplayName(customerModel);
                    customerEmail = customerModel.EmailAddress;
                    customerTel = customerModel.TelNumberCell;
                    customerAddress = customerModel.BuyerAddress;
                    // For a contact, both the VAT number and the TIN come from the same TPIN
                    // field.
                    VATNumber = customerModel.BuyerTPIN;
                    Tin = customerModel.BuyerTPIN;
                }
                else if (pInvoice.AccountID > 0)
                {
                    var accountModel = await GarletorAccount.Load(pInvoice.AccountID);
                    customerName = accountModel.Name;
                    customerEmail = accountModel.EmailAddress;
                    customerTel = accountModel.CellNo;
                    customerAddress = accountModel.BuyerAddress;
                    // For an account, the VAT registration number and the TPIN are separate
                    // fields.
                    VATNumber = accountModel.VATRegNumber;
                    Tin = accountModel.BuyerTPIN;
                }

                // The comment starts as a single space and Istatus stays unset here; the credit
                // branch replaces both, while the sale branch sets Istatus only when there are
                // transactions.
                var invoiceToSign = new RevmaxInvoice
                {
                    Currency = _mCurrency.Code,
                    BranchName = SdlCache.Interfaces.ESDPosSerialNumber,
                    InvoiceNumber = invoicePrefix + pInvoice.InvoiceID,
                    InvoiceComment = " ",
                    Cashier = _mCashier,
                    CustomerName = customerName,
                    CustomerEmail = customerEmail,
                    CustomerTelephone = customerTel,
                    CustomerAddress = customerAddress,
                    CustomerVatNumber = VATNumber,
                    CustomerTIN = Tin,
                    CurrenciesXml = new List<RevmaxInvoice.RevmaxCurrency> { new RevmaxInvoice.RevmaxCurrency
                        {
                            // The amount is left empty for now and set later from the invoice
                            // total.
                            Name = _mCurrency.Code,
                            Amount = string.Empty,
                            Rate = "1",
                        }
                    }
                };

                // A write-off transaction or a positive credit-note transaction makes this a
                // credit with status 02; when both are given, the write-off takes precedence.
                if (pWriteOffTran != null || pCreditNoteTransID > 0)
                {            
                    transactionIDs.Add(pWriteOffTran != null ? pWriteOffTran.TransactionID : pCreditNoteTransID);
                    // With prefix INV, invoice 42 and transaction 77, the number becomes INV42 -
                    // INV77 and the original invoice number is INV42.
                    invoiceToSign.InvoiceNumber += " - " + invoicePrefix + (pWriteOffTran != null ? pWriteOffTran.TransactionID : pCreditNoteTransID);
                    invoiceToSign.Istatus = "02";
                    invoiceToSign.InvoiceComment = pWriteOffTran != null ? "WRITE OFF" : await SdhTransaction.GetCreditNoteReason(pInvoice.InvoiceID);
                    invoiceToSign.OriginalInvoiceNumber = invoicePrefix + pInvoice.InvoiceID;

                    if (pWriteOffTran == null)
                    {
                        // For a credit note its transaction is loaded here, so both cases read the
                        // expense type and quantity from pWriteOffTran.
                        pWriteOffTran = await SdhTransaction.Load(pCreditNoteTransID);
                    }

                    var expenseType = SdlExpenseType.GetExpenseType(pWriteOffTran.ExpenseTypeID);

                    // The credit amount sums the positive, non-payment, non-levy lines, each taken
                    // as |UnitPrice × Quantity| and rounded to 2 places; for example 12.50 × 2 and
                    // 3.333 × 3 give 25.00 + 10.00 = 35.00.
                    var amount = pInvoice.Transactions.Where(T => T.PaymentTypeID <= 0 &&
                                                                        T.Amount > 0 &&
                                                                        !(T.LevyID > 0)).Sum(T => Math.Round(Math.Abs(T.UnitPrice * (decimal)T.Quantity), 2));

                    // The whole credit goes out as one item with zero tax, priced at the summed
                    // amount and carrying the transaction's quantity.
                    invoiceToSign.ItemsXml.Add(new RevmaxInvoice.RevmaxItem
                    {
                        HH = "1",
                        ITEMCODE = expenseType.ESDGoodsCode,
                        ITEMNAME1 = expenseType.Name,
                        ITEMNAME2 = expenseType.Description,
                        QTY = pWriteOffTran.Quantity.ToString(),
                        PRICE = amount.ToString("0.00"),
                        AMT = amount.ToString("0.00"),
                        TAX = "0.00",
                        TAXR = "0.00",
                    });

                    // The invoice totals and the currency amount copy that single item.
                    invoiceToSign.InvoiceAmount = invoiceToSign.ItemsXml[0].AMT;
                    invoiceToSign.InvoiceTaxAmount = invoiceToSign.ItemsXml[0].TAX;
                    invoiceToSign.CurrenciesXml[0].Amount = invoiceToSign.InvoiceAmount;
                }
                else
                {
                    if (!SdlCache.ListIsNullOrEmpty(pInvoice.Transactions))
                    {
                        // Status 01 marks a normal sale.
                        invoiceToSign.Istatus = "01";
                        decimal invoiceAmount = 0.00m;
                        decimal invoiceTaxAmount = 0.00m;
                        var transactionsForInvoice = pInvoice.Transactions.ToList();
                        // Item numbers start at 1 and rise only for lines that are actually sent.
                        var index = 1;

                        foreach (var transaction in transactionsForInvoice)
                        {
                            // Price and tax are rounded to 2 places and Amount is recomputed from
                            // the rounded price on the transaction objects of pInvoice itself, so
                            // 3.336 × 2 becomes 3.34 × 2 = 6.68.
                            transaction.UnitPrice = Math.Round(transaction.UnitPrice, 2);
                            transaction.Amount = transaction.UnitPrice * (decimal)transaction.Quantity;
                            transaction.Tax1 = Math.Round(transaction.Tax1, 2);

                            // A positive, non-payment, non-levy line is a product. A line that
                            // fails that test but has an expense type is sent as an expense. Any
                            // other line is left off the invoice.
                            if (transaction.PaymentTypeID <= 0 &&
                                transaction.Amount > 0 && transaction.LevyID <= 0) // <Products>
                            {
                                transactionIDs.Add(transaction.TransactionID);
                                var product = SdhProduct.GetProduct(transaction.ProductID);
                                // TAXR is the percentage as a fraction, so 16 becomes 0.16.
                                invoiceToSign.ItemsXml.Add(new RevmaxInvoice.RevmaxItem
                                {
                                    HH = index.ToString(),
                                    ITEMCODE = product.ESDGoodsCode,
                                    ITEMNAME1 = product.Name,
                                    ITEMNAME2 = product.Description,
                                    QTY = transaction.Quantity.ToString(),
                                    PRICE = transaction.UnitPrice.ToString("0.00"),
                                    AMT = transaction.Amount.ToString("0.00"),
                                    TAX = transaction.Tax1.ToString("0.00"),
                                    TAXR = (transaction.Tax1Perc / 100).ToString("0.00"),
                                });
                                invoiceAmount += transaction.Amount;
                                invoiceTaxAmount += transaction.Tax1;
                                index++;
                            }
                            else if (transaction.ExpenseTypeID > 0) // <Expense>
                            {
                                transactionIDs.Add(transaction.TransactionID);
                                var expenseType = SdlExpenseType.GetExpenseType(transaction.ExpenseTypeID);
                                invoiceToSign.ItemsXml.Add(new RevmaxInvoice.RevmaxItem // <Expense>
                                {
                                    HH = index.ToString(),
                                    ITEMCODE = expenseType.ESDGoodsCode,
                                    ITEMNAME1 = expenseType.Name,
                                    ITEMNAME2 = expenseType.Description,
                                    QTY = transaction.Quantity.ToString(),
                                    PRICE = Math.Abs(transaction.UnitPrice).ToString("0.00"),
                                    AMT = Math.Abs(transaction.Amount).ToString("0.00"),
                                    TAX = Math.Abs(transaction.Tax1).ToString("0.00"),
                                    TAXR = Math.Abs(transaction.Tax1Perc / 100).ToString("0.00"),
                                });
                                // Expense values are sent and summed as absolute values, so a
                                // negative expense line adds to the totals as a positive amount.
                                invoiceAmount += Math.Abs(transaction.Amount);
                                invoiceTaxAmount += Math.Abs(transaction.Tax1);
                                index++;
                            }
                        }
                        // Totals are the sums of the items that were sent, formatted with two
                        // decimals.
                        invoiceToSign.InvoiceAmount = invoiceAmount.ToString("0.00");
                        invoiceToSign.InvoiceTaxAmount = invoiceTaxAmount.ToString("0.00");
                        invoiceToSign.CurrenciesXml[0].Amount = invoiceToSign.InvoiceAmount;
                    }
                }

                var invoiceResponse = new RevmaxResponse();
                // When no item was built nothing is sent, and the method ends by returning false.
                if (invoiceToSign.ItemsXml.Count > 0)
                {
                    // The loop allows at most two posts. A closed-day reply raises the counter and
                    // runs a Z report; if that opens the day, the invoice is posted again. After a
                    // second closed-day reply and Z report the loop ends and the method returns
                    // true with no receipt stored.
                    var zReportAttempts = 0;
                    while (zReportAttempts <= 1)
                    {
                        var comms = new Wrapper.CommunicationWrapper(_mUrl, null);
                        invoiceResponse = await comms.PostAsync<RevmaxResponse>("/api/RevmaxAPI/TransactM", invoiceToSign);
                        // Success is found by a case-insensitive "success" in the message, and the
                        // receipt global number is read from the JSON in Data.
                        if (invoiceResponse.Message.ToLower().Contains("success"))
                        {
                            RevmaxInvoice.RevmaxReceiptResponse responseDetails = JsonConvert.DeserializeObject<RevmaxInvoice.RevmaxReceiptResponse>(invoiceResponse.Data.ToString(), new JsonSerializerSettings {NullValueHandling = NullValueHandling.Include});
                            
                            var saveDetails = new RevmaxInvoice.RevmaxSaveResponse
                            {
                                ReceiptGlobalNo = responseDetails.Receipt.ReceiptGlobalNo,
                                VerificationCode = invoiceResponse.VerificationCode,
                                VerificationLink = invoiceResponse.VerificationLink,
                                QRCode = invoiceResponse.QRCode,
                                FiscalDay = invoiceResponse.FiscalDay,
                                InvoiceID = pInvoice.InvoiceID,
                            };
                            // Only a sale updates the invoice record; credits and write-offs
                            // update just the collected transactions.
                            if (pWriteOffTran == null && pCreditNoteTransID <= 0)
                            {
                                await SdhInvoice.UpdateRevmaxFields(saveDetails);
                            }
                            await SdhTransaction.UpdateRevmaxFields(saveDetails, transactionIDs);
                            return true;
                        }
                        if (invoiceResponse.Message.ToLower().Contains("run a zreport to close the current")
                            || invoiceResponse.Message.ToLower().Contains("fiscal day is currently closed"))
                        {
                            zReportAttempts++;
                            // If the Z report does not open a day, the method returns true without
                            // posting again.
                            if (!runZReport())
                                return true;
                        }
                        else
                        {
                            // Any other reply message is logged and counts as a failure.
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RevmaxEvent, "Revmax Invoice Could not be signed: " + invoiceResponse.Message);
                            return false;
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RevmaxEvent, string.Empty, ex);
            }
            return false;
        }

        /// <summary>
        /// Get customer name
        /// </summary>
        private string getCustomerDisplayName(SdlContactModel pCustomer)
        {
            // Gives "First Last" when a first name is present, and otherwise the last name alone.
            if (!string.IsNullOrEmpty(pCustomer.Firstname))
            {
                return pCustomer.Firstname + " " + pCustomer.Lastname;
            }

            return pCustomer.Lastname;
        }

        /// <summary>
        /// Opens a new fiscal day
        /// </summary>
        /// <returns>bool</returns>
        private bool runZReport()
        {
            // Blocking call. It succeeds only when the lowercased message contains both "success"
            // and "fiscaldayopened"; otherwise that message is logged.
            var comms = new Wrapper.CommunicationWrapper(_mUrl, null);
            var zReportResponse = comms.Get<RevmaxResponse>("/api/RevmaxAPI/ZReport");
            zReportResponse.Message = zReportResponse.Message.ToLower();
            if (zReportResponse.Message.Contains("success") && zReportResponse.Message.Contains("fiscaldayopened"))
            {
                return true;
            }
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RevmaxEvent, zReportResponse.Message);
            return false;
        }

        /// <summary>
        /// Gets the status of the fiscal day
        /// </summary>
        private async Task<bool> getDayStatus()
        {
            try
            {
                var comms = new Wrapper.CommunicationWrapper(_mUrl, null);
                var dayStatusResponse = await comms.GetAsync<RevmaxResponse>("/api/RevmaxAPI/GetDayStatus");
                // Data is deserialized before the message is checked, so a reply with no Data
                // throws here, and that exception is logged and returns false.
                RevmaxDayStatus fiscalDayDetails = JsonConvert.DeserializeObject<RevmaxDayStatus>(dayStatusResponse.Data.ToString());

                if (dayStatusResponse.Message.ToLower().Contains("success"))
                {
                    // An open day stores the device ID in the interface settings when none is
                    // cached yet. A day that is not open leads to a Z report, whose result becomes
                    // the answer. A message without "success" falls through to false.
                    if (fiscalDayDetails.fiscalDayStatus.ToLower().Contains("fiscaldayopened"))
                    {
                        //set the server cache details
                        if (string.IsNullOrEmpty(SdlCache.Interfaces.ESDRegID))
                            await SdlInterfaces.UpdateESDRegID(dayStatusResponse.DeviceID);
                        return true;
                    }
                    // Try open Fiscal Day
                    return runZReport();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RevmaxEvent, "Could not get device status or open new fiscal day.", ex);
            }
            return false;
        }

        #endregion

        #endregion
    }
}
