/*
 * Builds the data for one accounting export by awaiting a fixed sequence of queries and returning
 * two views of the results. The first is a typed AccountingExportStruct: its Transactions list
 * holds one flattened AccountingTransStruct per tax invoice line, retained credit, payment,
 * allocation or credit-note line, and it also carries lists of supplier invoices and supplier
 * credit notes with their goods details. The second is a JObject that keeps the raw rows of most
 * sources under named keys. Absent keys are mapped to -1, DateTime.MinValue, zero or an empty
 * string. All steps share one try block, so a failure is logged and whatever was gathered so far
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;

using Infrastructure.Common.Structs;
using Newtonsoft.Json.Linq;


using Newtonsoft.Json;
//using Google.Authenticator;
using DatabaseHandlers;




namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region --------Accounting--------
        /// <summary>
        /// Both return values are created before the try block, so even when a step throws, the
        /// caller still gets a non-null pair holding the sections finished before the failure.
        /// pBalances is stored on the report unchanged. pForReport is passed on, inverted for some
        /// calls, to the tax-invoice, payment, credit-note and supplier-invoice queries. When it is
        /// true, the supplier, tax and debtor sections are skipped.
        /// </summary>
        public static async Task<(AccountingExportStruct, JObject)> GetAccountingExportData(int pExportID, AccountingExportBalances pBalances, bool pForReport = false)
        {
            AccountingExportStruct reportData = new AccountingExportStruct();
            JObject accountingData = new JObject();
            try
            {
                // Placeholder only: each section replaces this list with the one its query returns
                // before reading it.
                List<JObject> jaDataArray = new List<JObject>();

                // Transactions must exist before any section appends to it. The final order is tax
                // invoice lines, retained credits, payments, payment allocations, expense
                // allocations, then credit-note lines.
                reportData.Transactions = new List<AccountingTransStruct>();
                reportData.Balances = pBalances;

                // Tax Invoices
                bool result;
                // result and message are reassigned by every query. The returned flag does not
                // gate the mapping that follows, so each section proceeds with whatever rows came
                // back.
                string message;
                (result, jaDataArray, message) = await TaxInvoices(false, true, pExportID, pExportID, -1, !pForReport, pForReport);
                string pException = message;

                // Raw tax invoice rows go into the JSON under "TaxInvoices" unchanged, before any
                // mapping is done.
                JArray jsonObj = new JArray();
                foreach (JObject obj in jaDataArray)
                {
                    jsonObj.Add(obj);
                }
                accountingData["TaxInvoices"] = jsonObj;
                // Tax invoices expand per line. A header with three entries in "Lines" yields
                // three transactions that share the header's InvoiceID, DueDate and Debtor, while
                // dates, GL code, tax, totals and the various IDs come from each line. A header
                // with no "Lines" key makes the inner foreach throw, which ends the export at the
                // outer catch.
                foreach (JObject obj in jaDataArray)
                {
                    foreach (JToken token in obj["Lines"])
                    {
                        AccountingTransStruct reportTransaction = new AccountingTransStruct();

                        reportTransaction.InvoiceID = obj["InvoiceID"] != null ? Convert.ToInt32(obj["InvoiceID"]) : -1;
                        // InvoiceDate is taken from the header's DueDate, not from an issue date.
                        reportTransaction.InvoiceDate = obj["DueDate"] != null ? Convert.ToDateTime(obj["DueDate"]) : DateTime.MinValue; // TransDate
                        reportTransaction.CreatedDate = token["Created"] != null ? Convert.ToDateTime(token["Created"]) : DateTime.MinValue;
                        reportTransaction.BankDate = token["BankDate"] != null ? Convert.ToDateTime(token["BankDate"]) : DateTime.MinValue; // DateBank
                        reportTransaction.EffectiveDate = token["Effective"] != null ? Convert.ToDateTime(token["Effective"]) : DateTime.MinValue; // TransDate2
                        reportTransaction.Description = obj["Debtor"] != null ? obj["Debtor"].ToString() : string.Empty; //Description
                        reportTransaction.GLCode = token["Code"] != null ? token["Code"].ToString() : string.Empty; //GLCode
                        reportTransaction.GLDescription = token["Description"] != null ? token["Description"].ToString() : string.Empty; //GLDesc
                        reportTransaction.TaxAmount = token["Tax"] != null ? Convert.ToDecimal(token["Tax"]) : 0.00M;//TaxAmount
                        reportTransaction.TaxPercentage = token["TaxPercentageNonDivided"] != null ? Convert.ToDouble(token["TaxPercentageNonDivided"]) : 0; //TaxPerc
                        reportTransaction.Amount = token["Total"] != null ? Convert.ToDecimal(token["Total"]) : 0.00M; //TransAmount
                        reportTransaction.ExpenseTypeID = token["ExpenseTypeID"] != null ? Convert.ToInt32(token["ExpenseTypeID"]) : -1;
                        reportTransaction.PaymentTypeID = token["PaymentTypeID"] != null ? Convert.ToInt32(token["PaymentTypeID"]) : -1;
                        reportTransaction.TransactionID = token["TransactionID"] != null ? Convert.ToInt32(token["TransactionID"]) : -1;
                        reportTransaction.LevyID = token["LevyID"] != null ? Convert.ToInt32(token["LevyID"]) : -1;
                        reportTransaction.TaxID = token["TaxID"] != null ? Convert.ToInt32(token["TaxID"]) : -1;
                        reportTransaction.ProductID = token["ProductID"] != null ? Convert.ToInt32(token["ProductID"]) : -1;
                        reportTransaction.CategoryID = token["CategoryID"] != null ? Convert.ToInt32(token["CategoryID"]) : -1;
                        reportTransaction.SubCategoryID = token["SubCategoryID"] != null ? Convert.ToInt32(token["SubCategoryID"]) : -1;
                        reportTransaction.PosRevenueID = token["PosRevenueID"] != null ? Convert.ToInt32(token["PosRevenueID"]) : -1;
                        // The flag is read from a key spelled "pIsAccom". A line that lacks
                        // exactly that key gets false.
                        reportTransaction.IsAccom = token["pIsAccom"] != null ? Convert.ToBoolean(token["pIsAccom"]) : false;
                        reportTransaction.AdjustNegativeAmount = false;
                        // Tax invoice lines are the only transactions in this method set to
                        // ExcludeFromOthers = true. Retained credits, expense allocations and
                        // credit-note lines set it to false.
                        reportTransaction.ExcludeFromOthers = true;
                        reportData.Transactions.Add(reportTransaction);
                    }
                }

                // Retained credits
                jaDataArray = new List<JObject>();
                (result, jaDataArray, message) = await RetainedCredits(false, jaDataArray, pExportID, pExportID, -1);
                string exception2 = message;

                // Retained credits become one transaction per row and, unlike the other sections,
                // are not copied into the JSON output. Their amounts come from the ReportTax and
                // ReportTotal keys rather than Tax and Total.
                foreach (JObject obj in jaDataArray)
                {
                    AccountingTransStruct reportTransaction = new AccountingTransStruct();

                    reportTransaction.InvoiceID = obj["InvoiceID"] != null ? Convert.ToInt32(obj["InvoiceID"]) : -1;
                    reportTransaction.InvoiceDate = obj["DueDate"] != null ? Convert.ToDateTime(obj["DueDate"]) : DateTime.MinValue; // TransDate
                    reportTransaction.EffectiveDate = obj["DateEffective"] != null ? Convert.ToDateTime(obj["DateEffective"]) : DateTime.MinValue; // TransDate2
                    // These rows are given no separate bank date, so BankDate and CreatedDate both
                    // take DateCreated.
                    reportTransaction.BankDate = obj["DateCreated"] != null ? Convert.ToDateTime(obj["DateCreated"]) : DateTime.MinValue; // DateBank
                    reportTransaction.CreatedDate = obj["DateCreated"] != null ? Convert.ToDateTime(obj["DateCreated"]) : DateTime.MinValue;
                    reportTransaction.Description = obj["Debtor"] != null ? obj["Debtor"].ToString() : string.Empty; //Description
                    reportTransaction.GLCode = obj["GLCode"] != null ? obj["GLCode"].ToString() : string.Empty; //GLCode
                    reportTransaction.GLDescription = obj["GLDesc"] != null ? obj["GLDesc"].ToString() : string.Empty; //GLDesc
                    reportTransaction.TaxAmount = obj["ReportTax"] != null ? Convert.ToDecimal(obj["ReportTax"]) : 0.00M;//TaxAmount
                    reportTransaction.TaxPercentage = obj["TaxPercentageNonDivided"] != null ? Convert.ToDouble(obj["TaxPercentageNonDivided"]) : 0; //TaxPerc
                    reportTransaction.Amount = obj["ReportTotal"] != null ? Convert.ToDecimal(obj["ReportTotal"]) : 0.00M; //TransAmount
                    reportTransaction.ExpenseTypeID = obj["ExpenseTypeID"] != null ? Convert.ToInt32(obj["ExpenseTypeID"]) : -1;
                    reportTransaction.PaymentTypeID = obj["PaymentTypeID"] != null ? Convert.ToInt32(obj["PaymentTypeID"]) : -1;
                    // IsReFund is fixed at false for retained credits, whatever their payment
                    // type.
                    reportTransaction.IsReFund = false;
                    reportTransaction.TransactionID = obj["TransactionID"] != null ? Convert.ToInt32(obj["TransactionID"]) : -1;
                    // The row's ResID key is stored as ReservationID, and is -1 when absent.
                    reportTransaction.ReservationID = obj["ResID"] != null ? Convert.ToInt32(obj["ResID"]) : -1;
                    reportTransaction.PosRevenueID = obj["PosRevenueID"] != null ? Convert.ToInt32(obj["PosRevenueID"]) : -1;
                    reportTransaction.OrigTranIsDeposit = obj["OrigTranIsDeposit"] != null ? Convert.ToBoolean(obj["OrigTranIsDeposit"]) : false;
                    reportTransaction.AdjustNegativeAmount = false;
                    reportTransaction.ExcludeFromOthers = false;
                    reportData.Transactions.Add(reportTransaction);
                }

                // Payments
                jaDataArray = new List<JObject>();
                (result, jaDataArray, message) = await Payments(false, jaDataArray, pExportID, pExportID, -1, !pForReport);
                exception2 = message;

                // Payment rows are kept in the JSON as "Payments", including rows that the loop
                // below turns into no transaction.
                jsonObj = new JArray();
                foreach (JObject obj in jaDataArray)
                {
                    jsonObj.Add(obj);
                }
                accountingData["Payments"] = jsonObj;

                foreach (JObject obj in jaDataArray)
                {
                    // Rows are split by type: a positive PaymentTypeID makes a payment
                    // transaction, otherwise a positive ExpenseTypeID makes an expense
                    // transaction, and a row with neither adds nothing. A missing key reaches
                    // Convert.ToInt32 as null, which gives 0, so it counts as not positive.
                    if (Convert.ToInt32(obj["PaymentTypeID"]) > 0)
                    {
                        AccountingTransStruct reportTransaction = new AccountingTransStruct();

                        reportTransaction.InvoiceID = obj["InvoiceID"] != null ? Convert.ToInt32(obj["InvoiceID"]) : -1;
                        // InvoiceDate is parsed by hand from IssueDateString as day/month/year:
                        // "02/01/2015" splits into ["02","01","2015"], giving day 2, month 1, year
                        // 2015. Parts after the third are ignored. Fewer than three parts or an
                        // empty or zero part gives DateTime.MinValue directly. A non-numeric part
                        // or an impossible date such as month 13 throws, and is logged and mapped
                        // to DateTime.MinValue below.
                        try
                        {
                            // 02/01/2015
                            if (obj["IssueDateString"] != null)
                            {
                                string[] dateParts = obj["IssueDateString"].ToString().Split('/');
                                if (dateParts != null && dateParts.Length > 2)
                                {
                                    int year = !string.IsNullOrEmpty(dateParts[2]) ? Convert.ToInt32(dateParts[2]) : 0;
                                    int month = !string.IsNullOrEmpty(dateParts[1]) ? Convert.ToInt32(dateParts[1]) : 0;
                                    int day = !string.IsNullOrEmpty(dateParts[0]) ? Convert.ToInt32(dateParts[0]) : 0;
                                    if (year > 0 && month > 0 && day > 0)
                                    {
                                        reportTransaction.InvoiceDate = new DateTime(year, month, day); // TransDate
                                    }
                                    else
                                    {
                                        reportTransaction.InvoiceDate = DateTime.MinValue;
                                    }
                                }
                                else
                                {
                                    reportTransaction.InvoiceDate = DateTime.MinValue;
                                }
                            }
                            else
                            {
                                reportTransaction.InvoiceDate = DateTime.MinValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            reportTransaction.InvoiceDate = DateTime.MinValue;
                            // This local catch keeps one unreadable issue date from ending the
                            // whole export. The entry is logged against the active venue.
                            Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SYSTEM, "", ex);
                        }

                        reportTransaction.EffectiveDate = obj["DateEffective"] != null ? Convert.ToDateTime(obj["DateEffective"]) : DateTime.MinValue; // TransDate2
                        reportTransaction.BankDate = obj["Date"] != null ? Convert.ToDateTime(obj["Date"]) : DateTime.MinValue; // DateBank
                        reportTransaction.CreatedDate = obj["DateCreated"] != null ? Convert.ToDateTime(obj["DateCreated"]) : DateTime.MinValue;
                        // For payments, the debtor name goes to CompanyName and the payment's
                        // Reference goes to Description, whereas invoice and credit rows put the
                        // debtor in Description.
                        reportTransaction.CompanyName = obj["Debtor"] != null ? obj["Debtor"].ToString() : string.Empty; //Description
                        reportTransaction.Description = obj["Reference"] != null ? obj["Reference"].ToString() : string.Empty; //OrderNumber
                        reportTransaction.GLCode = obj["GLCode"] != null ? obj["GLCode"].ToString() : string.Empty; //GLCode
                        reportTransaction.GLDescription = obj["GLDesc"] != null ? obj["GLDesc"].ToString() : string.Empty; //GLDesc
                        reportTransaction.TaxAmount = obj["Tax"] != null ? Convert.ToDecimal(obj["Tax"]) : 0.00M;//TaxAmount
                        reportTransaction.Amount = obj["Total"] != null ? Convert.ToDecimal(obj["Total"]) : 0.00M; //TransAmount
                        reportTransaction.PaymentTypeID = obj["PaymentTypeID"] != null ? Convert.ToInt32(obj["PaymentTypeID"]) : -1;
                        // IsReFund is true only when the payment type is positive and
                        // SdlPaymentType.IsRefund reports it as a refund. The ternary just
                        // restates that boolean.
                        reportTransaction.IsReFund = reportTransaction.PaymentTypeID > 0
                               && SdlPaymentType.IsRefund(reportTransaction.PaymentTypeID) ? true : false;
                        reportTransaction.ReservationID = obj["ResID"] != null ? Convert.ToInt32(obj["ResID"]) : -1;
                        reportTransaction.TransactionID = obj["TransactionID"] != null ? Convert.ToInt32(obj["TransactionID"]) : -1;
                        reportTransaction.TaxID = obj["TaxID"] != null ? Convert.ToInt32(obj["TaxID"]) : -1;
                        // The original transaction's close and effective dates, RefundID and
                        // deposit flag are read for payment-type rows here.
                        reportTransaction.OrigTranCloseDate = obj["OrigTranCloseDate"] != null ? Convert.ToDateTime(obj["OrigTranCloseDate"]) : DateTime.MinValue;
                        reportTransaction.OrigTranEffectiveDate = obj["OrigTranEffectiveDate"] != null ? Convert.ToDateTime(obj["OrigTranEffectiveDate"]) : DateTime.MinValue;
                        reportTransaction.RefundID = obj["RefundID"] != null ? Convert.ToInt32(obj["RefundID"]) : -1;
                        reportTransaction.OrigTranIsDeposit = obj["OrigTranIsDeposit"] != null ? Convert.ToBoolean(obj["OrigTranIsDeposit"]) : false;
                        reportTransaction.PosRevenueID = obj["PosRevenueID"] != null ? Convert.ToInt32(obj["PosRevenueID"]) : -1;
                        // Payment, payment-allocation and credit-note transactions set
                        // AdjustNegativeAmount to true. Tax invoice lines, retained credits and
                        // expense allocations set it to false.
                        reportTransaction.AdjustNegativeAmount = true;
                        reportData.Transactions.Add(reportTransaction);
                    }
                    else if (Convert.ToInt32(obj["ExpenseTypeID"]) > 0)
                    {
                        // Expense-type payments fill fewer fields than payment-type ones.
                        // BankDate, CompanyName, PaymentTypeID and ReservationID are not assigned,
                        // so they keep whatever a new AccountingTransStruct starts with.
                        AccountingTransStruct reportTransaction = new AccountingTransStruct();

                        reportTransaction.InvoiceID = obj["InvoiceID"] != null ? Convert.ToInt32(obj["InvoiceID"]) : -1;

                        // Same day/month/year parsing and fallbacks as the payment branch:
                        // "11/12/2014" gives day 11, month 12, year 2014.
                        try
                        {
                            // 11/12/2014
                            if (obj["IssueDateString"] != null)
                            {
                                string[] dateParts = obj["IssueDateString"].ToString().Split('/');
                                if (dateParts != null && dateParts.Length > 2)
                                {
                                    int year = !string.IsNullOrEmpty(dateParts[2]) ? Convert.ToInt32(dateParts[2]) : 0;
                                    int month = !string.IsNullOrEmpty(dateParts[1]) ? Convert.ToInt32(dateParts[1]) : 0;
                                    int day = !string.IsNullOrEmpty(dateParts[0]) ? Convert.ToInt32(dateParts[0]) : 0;
                                    if (year > 0 && month > 0 && day > 0)
                                    {
                                        reportTransaction.InvoiceDate = new DateTime(year, month, day); // TransDate
                                    }
                                    else
                                    {
                                        reportTransaction.InvoiceDate = DateTime.MinValue;
                                    }
                                }
                                else
                                {
                                    reportTransaction.InvoiceDate = DateTime.MinValue;
                                }
                            }
                            else
                            {
                                reportTransaction.InvoiceDate = DateTime.MinValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            reportTransaction.InvoiceDate = DateTime.MinValue;
                            Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SYSTEM, "", ex);
                        }

                        reportTransaction.EffectiveDate = obj["DateEffective"] != null ? Convert.ToDateTime(obj["DateEffective"]) : DateTime.MinValue; // TransDate2
                        reportTransaction.CreatedDate = obj["DateCreated"] != null ? Convert.ToDateTime(obj["DateCreated"]) : DateTime.MinValue; // DateBank
                        // Here Description holds the debtor, as in invoice rows, not the payment
                        // Reference.
                        reportTransaction.Description = obj["Debtor"] != null ? obj["Debtor"].ToString() : string.Empty; //Description
                        reportTransaction.GLCode = obj["GLCode"] != null ? obj["GLCode"].ToString() : string.Empty; //GLCode
                        reportTransaction.GLDescription = obj["GLDesc"] != null ? obj["GLDesc"].ToString() : string.Empty; //GLDesc
                        reportTransaction.TaxAmount = obj["Tax"] != null ? Convert.ToDecimal(obj["Tax"]) : 0.00M;//TaxAmount
                        reportTransaction.Amount = obj["Total"] != null ? Convert.ToDecimal(obj["Total"]) : 0.00M; //TransAmount
                        reportTransaction.ExpenseTypeID = obj["ExpenseTypeID"] != null ? Convert.ToInt32(obj["ExpenseTypeID"]) : -1;
                        reportTransaction.TransactionID = obj["TransactionID"] != null ? Convert.ToInt32(obj["TransactionID"]) : -1;
                        reportTransaction.AdjustNegativeAmount = true;
                        reportTransaction.TaxID = obj["TaxID"] != null ? Convert.ToInt32(obj["TaxID"]) : -1;
                        reportTransaction.ExcludeFromOthers = reportTransaction.IsReFund;
                        reportTransaction.PosRevenueID = obj["PosRevenueID"] != null ? Convert.ToInt32(obj["PosRevenueID"]) : -1;
                        reportData.Transactions.Add(reportTransaction);
                    }
                }

                // Payment Allocations
                jaDataArray = new List<JObject>();
                // When the venue's PastelExcludePayments flag is set, the query is skipped and the
                // empty list flows on. The JSON then gets an empty "PaymentAllocations" array and
                // no allocation transactions are added.
                if (SdlCache.ActiveVenue.PastelExcludePayments == false)
                {
                    (result, jaDataArray, message) = await PaymentAllocations(false, jaDataArray, pExportID, pExportID, -1);
                    exception2 = message;
                }

                jsonObj = new JArray();
                foreach (JObject obj in jaDataArray)
                {
                    jsonObj.Add(obj);
                }
                accountingData["PaymentAllocations"] = jsonObj;

                foreach (JObject obj in jaDataArray)
                {
                    // Only allocations with a positive PaymentTypeID become transactions. Unlike
                    // payments, there is no expense-type branch and no InvoiceDate is set.
                    // Description comes from the row's Comments.
                    if (Convert.ToInt32(obj["PaymentTypeID"]) > 0)
                    {
                        AccountingTransStruct reportTransaction = new AccountingTransStruct();
                        reportTransaction.InvoiceID = obj["InvoiceID"] != null ? Convert.ToInt32(obj["InvoiceID"]) : -1;
                        reportTransaction.EffectiveDate = obj["DateEffective"] != null ? Convert.ToDateTime(obj["DateEffective"]) : DateTime.MinValue; // TransDate2
                        reportTransaction.BankDate = obj["Date"] != null ? Convert.ToDateTime(obj["Date"]) : DateTime.MinValue; // DateBank
                        reportTransaction.CreatedDate = obj["DateCreated"] != null ? Convert.ToDateTime(obj["DateCreated"]) : DateTime.MinValue;
                        reportTransaction.CompanyName = obj["Debtor"] != null ? obj["Debtor"].ToString() : string.Empty; //Description
                        reportTransaction.Description = obj["Comments"] != null ? obj["Comments"].ToString() : string.Empty; //OrderNumber
                        reportTransaction.GLCode = obj["GLCode"] != null ? obj["GLCode"].ToString() : string.Empty; //GLCode
                        reportTransaction.GLDescription = obj["GLDesc"] != null ? obj["GLDesc"].ToString() : string.Empty; //GLDesc
                        reportTransaction.TaxAmount = obj["Tax"] != null ? Convert.ToDecimal(obj["Tax"]) : 0.00M;//TaxAmount
                        reportTransaction.Amount = obj["Total"] != null ? Convert.ToDecimal(obj["Total"]) : 0.00M; //TransAmount
                        reportTransaction.PaymentTypeID = obj["PaymentTypeID"] != null ? Convert.ToInt32(obj["PaymentTypeID"]) : -1;
                        reportTransaction.ReservationID = obj["ResID"] != null ? Convert.ToInt32(obj["ResID"]) : -1;
                        reportTransaction.TransactionID = obj["TransactionID"] != null ? Convert.ToInt32(obj["TransactionID"]) : -1;
                        reportTransaction.TaxID = obj["TaxID"] != null ? Convert.ToInt32(obj["TaxID"]) : -1;
                        reportTransaction.PosRevenueID = obj["PosRevenueID"] != null ? Convert.ToInt32(obj["PosRevenueID"]) : -1;
                        reportTransaction.AdjustNegativeAmount = true;
                        reportData.Transactions.Add(reportTransaction);
                    }
                }

                // Expense Allocations
                jaDataArray = new List<JObject>();
                (result, jaDataArray, message) = await ExpenseAllocations(false, jaDataArray, pExportID, pExportID, -1);
                exception2 = message;

                // Expense allocations are stored in the JSON as "ExpenseAllocations", and every
                // row becomes one transaction with no type filter.
                jsonObj = new JArray();
                foreach (JObject obj in jaDataArray)
                {
                    jsonObj.Add(obj);
                }
                accountingData["ExpenseAllocations"] = jsonObj;

                foreach (JObject obj in jaDataArray)
                {
                    AccountingTransStruct reportTransaction = new AccountingTransStruct();

                    reportTransaction.EffectiveDate = obj["DateEffective"] != null ? Convert.ToDateTime(obj["DateEffective"]) : DateTime.MinValue; // TransDate2
                    reportTransaction.InvoiceID = obj["InvoiceID"] != null ? Convert.ToInt32(obj["InvoiceID"]) : -1;
                    // InvoiceDate and CreatedDate are both taken from the row's Date key.
                    reportTransaction.InvoiceDate = obj["Date"] != null ? Convert.ToDateTime(obj["Date"]) : DateTime.MinValue; // DateBank
                    reportTransaction.Description = obj["Debtor"] != null ? obj["Debtor"].ToString() : string.Empty; //OrderNumber
                    reportTransaction.GLCode = obj["GLCode"] != null ? obj["GLCode"].ToString() : string.Empty; //GLCode
                    reportTransaction.GLDescription = obj["GLDesc"] != null ? obj["GLDesc"].ToString() : string.Empty; //GLDesc
                    reportTransaction.TaxAmount = obj["Tax"] != null ? Convert.ToDecimal(obj["Tax"]) : 0.00M;//TaxAmount
                    reportTransaction.TaxPercentage = obj["TaxPercentageNonDivided"] != null ? Convert.ToDouble(obj["TaxPercentageNonDivided"]) : 0; //TaxPerc
                    reportTransaction.Amount = obj["Total"] != null ? Convert.ToDecimal(obj["Total"]) : 0.00M; //TransAmount
                    reportTransaction.CreatedDate = obj["Date"] != null ? Convert.ToDateTime(obj["Date"]) : DateTime.MinValue; // DateCreated
                    reportTransaction.ExpenseTypeID = obj["ExpenseTypeID"] != null ? Convert.ToInt32(obj["ExpenseTypeID"]) : -1;
                    reportTransaction.TransactionID = obj["TransactionID"] != null ? Convert.ToInt32(obj["TransactionID"]) : -1;
                    reportTransaction.TaxID = obj["TaxID"] != null ? Convert.ToInt32(obj["TaxID"]) : -1;
                    reportTransaction.PosRevenueID = obj["PosRevenueID"] != null ? Convert.ToInt32(obj["PosRevenueID"]) : -1;
                    reportTransaction.AdjustNegativeAmount = false;
                    reportTransaction.ExcludeFromOthers = false;
                    reportData.Transactions.Add(reportTransaction);
                }

                // Credit Notes
                jaDataArray = new List<JObject>();
                // CreditNotes also fills a separate list of line objects. Only the headers in
                // jaDataArray, with their nested Lines, are used below.
                List<JObject> creditsLinesArray = new List<JObject>();
                (result, jaDataArray, creditsLinesArray, message) = await CreditNotes(false, jaDataArray, creditsLinesArray, true, pExportID, pExportID, -1, !pForReport, false);
                exception2 = message;

                jsonObj = new JArray();
                foreach (JObject obj in jaDataArray)
                {
                    jsonObj.Add(obj);
                }
                accountingData["CreditNotes"] = jsonObj;

                foreach (JObject obj in jaDataArray)
                {
                    // As with tax invoices, each credit note expands to one transaction per line.
                    // The header's InvoiceID, DueDate, Debtor and TransactionID are shared by all
                    // its lines.
                    foreach (JToken token in obj["Lines"])
                    {
                        AccountingTransStruct reportTransaction = new AccountingTransStruct();

                        reportTransaction.InvoiceID = obj["InvoiceID"] != null ? Convert.ToInt32(obj["InvoiceID"]) : -1;
                        reportTransaction.InvoiceDate = obj["DueDate"] != null ? Convert.ToDateTime(obj["DueDate"]) : DateTime.MinValue; // TransDate
                        reportTransaction.EffectiveDate = token["Effective"] != null ? Convert.ToDateTime(token["Date"]) : DateTime.MinValue;
                        reportTransaction.Description = obj["Debtor"] != null ? obj["Debtor"].ToString() : string.Empty; //Description
                        // " (Credit Note)" is appended to both GL code and description, so a line
                        // with code 4000 exports as "4000 (Credit Note)". A missing key still
                        // gives an empty string without the suffix.
                        reportTransaction.GLCode = token["Code"] != null ? token["Code"].ToString() + " (Credit Note)" : string.Empty; //GLCode
                        reportTransaction.GLDescription = token["Description"] != null ? token["Description"].ToString() + " (Credit Note)" : string.Empty; //GLDesc
                        reportTransaction.TaxAmount = token["Tax"] != null ? Convert.ToDecimal(token["Tax"]) : 0.00M;//TaxAmount
                        reportTransaction.TaxPercentage = token["TaxPercentageNonDivided"] != null ? Convert.ToDouble(token["TaxPercentageNonDivided"]) : 0; //TaxPerc
                        reportTransaction.Amount = token["Total"] != null ? Convert.ToDecimal(token["Total"]) : 0.00M; //TransAmount
                        reportTransaction.CreatedDate = token["Created"] != null ? Convert.ToDateTime(token["Created"]) : DateTime.MinValue;
                        // A missing, zero or negative ExpenseTypeID becomes 24, so every
                        // credit-note transaction carries a positive expense type.
                        reportTransaction.ExpenseTypeID = token["ExpenseTypeID"] != null && Convert.ToInt32(token["ExpenseTypeID"]) > 0 ? Convert.ToInt32(token["ExpenseTypeID"]) : 24;
                        reportTransaction.TransactionID = obj["TransactionID"] != null ? Convert.ToInt32(obj["TransactionID"]) : -1;
                        reportTransaction.LevyID = token["LevyID"] != null ? Convert.ToInt32(token["LevyID"]) : -1;
                        reportTransaction.TaxID = token["TaxID"] != null ? Convert.ToInt32(token["TaxID"]) : -1;
                        reportTransaction.PosRevenueID = token["PosRevenueID"] != null ? Convert.ToInt32(token["PosRevenueID"]) : -1;
                        reportTransaction.IsAccom = token["pIsAccom"] != null ? Convert.ToBoolean(token["pIsAccom"]) : false;
                        reportTransaction.AdjustNegativeAmount = true;
                        reportTransaction.ExcludeFromOthers = false;
                        reportData.Transactions.Add(reportTransaction);
                    }
                }

                // Supplier Invoices
                jaDataArray = new List<JObject>();
                (result, jaDataArray, message) = await SupplierInvoices(false, jaDataArray, pExportID, pExportID, -1, pForReport);
                exception2 = message;

                jsonObj = new JArray();
                foreach (JObject obj in jaDataArray)
                {
                    jsonObj.Add(obj);
                }
                accountingData["SupplierInvoices"] = jsonObj;

                // Supplier invoices do not become transactions. Each header becomes one
                // AccountingGRVInvoices entry, and its order number is collected so goods-received
                // details can be loaded in a single call.
                List<AccountingGRVInvoices> grvInvoices = new List<AccountingGRVInvoices>();
                List<string> orderNrs = new List<string>();
                foreach (JObject obj in jaDataArray)
                {
                    decimal invoiceTotal = 0.00M;
                    decimal invoiceExcl = 0.00M;
                    decimal invoiceTax = 0.00M;
                    // Totals are summed over the lines, and a missing line value converts from
                    // null to 0. Lines with Total 115 and 230 and Tax 15 and 30 give Amount 345
                    // and TaxAmount 45.
                    foreach (JToken token in obj["Lines"])
                    {
                        invoiceTotal += Convert.ToDecimal(token["Total"]);
                        invoiceExcl += Convert.ToDecimal(token["Exclusive"]);
                        invoiceTax += Convert.ToDecimal(token["Tax"]);
                    }

                    AccountingGRVInvoices details = new AccountingGRVInvoices();
                    details.Discount = obj["Discount"] != null ? Convert.ToDecimal(obj["Discount"]) : 0.00M;
                    details.DeliveryFee = obj["DeliveryFee"] != null ? Convert.ToDecimal(obj["DeliveryFee"]) : 0.00M;
                    details.DiscountIncTax = obj["DiscountIncTax"] != null ? Convert.ToBoolean(obj["DiscountIncTax"]) : false;
                    details.DeliveryFeeTax = obj["DeliveryFeeTax"] != null ? Convert.ToDecimal(obj["DeliveryFeeTax"]) : 0.00M;
                    details.Amount = invoiceTotal;
                    details.TaxAmount = invoiceTax;
                    // The tax percentage is worked back from the totals. With Amount 345 and
                    // TaxAmount 45: 345 / 45 = 7.667, minus 1 = 6.667, and 100 / 6.667 = 15. Zero
                    // tax gives 0 instead of dividing by it.
                    details.TaxPerc = details.TaxAmount != 0.00M ? 100 / ((details.Amount / details.TaxAmount) - 1) : 0.00M;
                    // Reference holds the row's OrderNumber and is the key matched against goods
                    // details below. The OrderNumber property receives the InvoiceNumber.
                    details.Reference = obj["OrderNumber"] != null ? obj["OrderNumber"].ToString() : string.Empty;
                    details.SupplierName = obj["SupplierName"] != null ? obj["SupplierName"].ToString() : string.Empty;
                    details.InvoiceDate = obj["Date"] != null ? Convert.ToDateTime(obj["Date"]) : DateTime.MinValue;
                    details.OrderNumber = obj["InvoiceNumber"] != null ? obj["InvoiceNumber"].ToString() : string.Empty;
                    details.AccID = obj["AccID"] != null ? Convert.ToInt32(obj["AccID"]) : -1;
                    // SupplierId is read as a 64-bit value while AccID uses 32 bits. A missing key
                    // gives -1 for both.
                    details.SupplierID = obj["SupplierId"] != null ? Convert.ToInt64(obj["SupplierId"]) : -1;
                    orderNrs.Add(details.Reference);
                    grvInvoices.Add(details);
                }

                // GRVInvoices is created even when no supplier invoices came back, so callers get
                // an empty list rather than null.
                reportData.GRVInvoices = new List<AccountingGRVInvoices>();
                if (grvInvoices != null && grvInvoices.Count > 0)
                {
                    // All goods-received details for the collected order numbers are loaded at
                    // once. Each invoice then picks its own by comparing each detail's OrderNumber
                    // with its Reference, visiting every detail for every invoice.
                    List<DetailsStruct> details = await GoodsReceived.GoodsReceivedDetails.LoadGoodsReceivedDetails(orderNrs);
                    for (int index = 0; index < grvInvoices.Count; index++)
                    {
                        AccountingGRVInvoices grvSlip = grvInvoices[index];
                        // Each invoice gets a fresh Details list and is added even when nothing
                        // matches, so every supplier invoice appears once with zero or more
                        // details. Two invoices sharing an order number both receive the same
                        // matching details.
                        grvSlip.Details = new List<DetailsStruct>();
                        if (details != null && details.Count > 0)
                        {
                            for (int r = 0; r < details.Count; r++)
                            {
                                if (details[r].OrderNumber == grvInvoices[index].Reference)
                                {
                                    DetailsStruct detail = details[r];
                                    // IsGeneralExpense is looked up per product as each detail is
                                    // attached.
                                    detail.IsGeneralExpense = SdhProduct.IsGeneralExpense(detail.ProductID);
                                    grvSlip.Details.Add(detail);
                                }
                            }
                        }
                        reportData.GRVInvoices.Add(grvSlip);
                    }
                }

                // Supplier Creditnotes
                jaDataArray = new List<JObject>();
                (result, jaDataArray, message) = await SupplierCreditNotes(false, jaDataArray, pExportID, pExportID, -1);
                exception2 = message;

                jsonObj = new JArray();
                foreach (JObject obj in jaDataArray)
                {
                    jsonObj.Add(obj);
                }
                accountingData["SupplierCreditNotes"] = jsonObj;

                // Supplier credit notes are shaped the same way as supplier invoices. CreditnoteID
                // is added, and details are loaded from goods returned instead of goods received.
                grvInvoices = new List<AccountingGRVInvoices>();
                orderNrs = new List<string>();
                foreach (JObject obj in jaDataArray)
                {
                    decimal creditTotal = 0.00M;
                    decimal creditExcl = 0.00M;
                    decimal creditTax = 0.00M;
                    foreach (JToken token in obj["Lines"])
                    {
                        creditTotal += Convert.ToDecimal(token["Total"]);
                        creditExcl += Convert.ToDecimal(token["Exclusive"]);
                        creditTax += Convert.ToDecimal(token["Tax"]);
                    }

                    AccountingGRVInvoices details = new AccountingGRVInvoices();
                    details.Discount = obj["Discount"] != null ? Convert.ToDecimal(obj["Discount"]) : 0.00M;
                    details.DeliveryFee = obj["DeliveryFee"] != null ? Convert.ToDecimal(obj["DeliveryFee"]) : 0.00M;
                    details.DiscountIncTax = obj["DiscountIncTax"] != null ? Convert.ToBoolean(obj["DiscountIncTax"]) : false;
                    details.DeliveryFeeTax = obj["DeliveryFeeTax"] != null ? Convert.ToDecimal(obj["DeliveryFeeTax"]) : 0.00M;
                    details.Amount = creditTotal;
                    details.TaxAmount = creditTax;
                    // Same total-to-percentage formula as for supplier invoices, with zero tax
                    // giving 0.
                    details.TaxPerc = creditTax != 0.00M ? 100 / ((creditTotal / creditTax) - 1) : 0.00M;
                    details.Reference = obj["OrderNumber"] != null ? obj["OrderNumber"].ToString() : string.Empty;
                    details.SupplierName = obj["SupplierName"] != null ? obj["SupplierName"].ToString() : string.Empty;
                    details.InvoiceDate = obj["Date"] != null ? Convert.ToDateTime(obj["Date"]) : DateTime.MinValue;
                    details.OrderNumber = obj["InvoiceNumber"] != null ? obj["InvoiceNumber"].ToString() : string.Empty;
                    details.AccID = obj["AccID"] != null ? Convert.ToInt32(obj["AccID"]) : -1;
                    details.SupplierID = obj["SupplierId"] != null ? Convert.ToInt64(obj["SupplierId"]) : -1;
                    details.CreditnoteID = obj["CreditNoteID"] != null ? Convert.ToInt32(obj["CreditNoteID"]) : -1;
                    orderNrs.Add(details.Reference);
                    grvInvoices.Add(details);
                }

                // Like GRVInvoices, this list is always non-null, even when no credit notes were
                // returned.
                reportData.GRVCreditNotes = new List<AccountingGRVInvoices>();
                if (grvInvoices != null && grvInvoices.Count > 0)
                {
                    List<DetailsStruct> details = await GoodsReceived.GoodsReturnedDetails.LoadGoodsReturnedDetails(orderNrs);
                    for (int index = 0; index < grvInvoices.Count; index++)
                    {
                        AccountingGRVInvoices grvSlip = grvInvoices[index];
                        grvSlip.Details = new List<DetailsStruct>();
                        // Only SupplierName is suffixed. Reference, which is used for matching,
                        // stays unchanged.
                        grvSlip.SupplierName = grvSlip.SupplierName + " (Credit Note)";
                        if (details != null && details.Count > 0)
                        {
                            for (int r = 0; r < details.Count; r++)
                            {
                                if (details[r].OrderNumber == grvInvoices[index].Reference)
                                {
                                    DetailsStruct detail = details[r];
                                    detail.IsGeneralExpense = SdhProduct.IsGeneralExpense(detail.ProductID);
                                    grvSlip.Details.Add(detail);
                                }
                            }
                        }
                        reportData.GRVCreditNotes.Add(grvSlip);
                    }
                }

                // Suppliers, taxes and general debtors are fetched only for an export, not when
                // pForReport is true.
                if (pForReport == false)
                {
                    // Suppliers
                    jaDataArray = new List<JObject>();
                    (result, jaDataArray, message) = await Suppliers(false, jaDataArray, pExportID, pExportID, ReportAccountingType.Export);
                    exception2 = message;

                    // Suppliers are stored only in the JSON; they add no transactions.
                    jsonObj = new JArray();
                    foreach (JObject obj in jaDataArray)
                    {
                        jsonObj.Add(obj);
                    }
                    accountingData["Suppliers"] = jsonObj;


                    // Taxes
                    jsonObj = new JArray();
                    (result, jsonObj, message) = await Taxes(jsonObj, message, false);
                    exception2 = message;
                    // Taxes returns a JArray directly, so it is stored as is under "Taxes" without
                    // the list-to-array copy the other sections use.
                    accountingData["Taxes"] = jsonObj;


                    // General Debtors
                    jaDataArray = new List<JObject>();
                    jsonObj = new JArray();
                    (result, jaDataArray, message) = await Debtors(false, jaDataArray, pExportID, pExportID);
                    exception2 = message;

                    // General debtors are stored only in the JSON.
                    foreach (JObject obj in jaDataArray)
                    {
                        jsonObj.Add(obj);
                    }
                    accountingData["Debtors"] = jsonObj;
                }

                // These three keys are written last, whatever pForReport is. They are absent only
                // if an exception skipped this point. AccountingType is fixed at 3 and
                // SetExportDate at false.
                accountingData["SetExportDate"] = false;
                accountingData["ExportID"] = pExportID;
                accountingData["AccountingType"] = 3;
            }
            catch (Exception ex)
            {
                // Any exception from a query or conversion skips all remaining sections. It is
                // logged against the active venue and not rethrown.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SYSTEM, "", ex);
            }

            // The same two objects are returned on success or failure, so their contents alone do
            // not show whether every section completed.
            return (reportData, accountingData);
        }
        #endregion
    }
}
