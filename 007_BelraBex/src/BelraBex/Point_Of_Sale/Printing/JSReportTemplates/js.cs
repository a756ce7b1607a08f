/*
 * Builds and prints point-of-sale dockets (pro-forma bills, invoices and reprints) for the
 * transactions of one table. PrintDocket drives the flow: it adjusts print counters and calls
 * GetDocketSlipData, which gathers table, delivery, fiscal-device, currency and QR-code data into
 * one DocketConstructionData and calls getPosTrans to merge transactions into printable lines and
 * totals. That object then goes to GetPrintDocument, whose PrintPage handler draws the docket
 * section by section. The handler keeps per-section flags in captured variables so that each new
 * page resumes where the previous one stopped. Much of the behaviour branches on
 * SdlCache.Interfaces.ESDDeviceID, and device 10 (marked Malawi in the code) takes its own paths
 * for levies, discounts and tax lines.
 */
using Logging;
using System;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Printing.Formatted
{
    #region Docket

    /// <summary>
    /// Docket printer built on FormattedSlip. From the base class it takes the printing service,
    /// the fonts and string formats, and helpers such as PrintLine, PrintTotal, MeasureHeight,
    /// GetNewLineSpace and DrawPosImage. The static members gather data and can be called without
    /// an instance. GetPrintDocument and its drawing helpers need an instance because they read and
    /// reassign inherited state, above all the shared mFont field that several sections switch
    /// between sizes.
    /// </summary>
    public class DocketSlip : FormattedSlip
    {
        #region Docket printing Methods

        public DocketSlip ()
        { }

        /// <summary>
        /// This method takes the complete data of the print job via the parameters and does the printing by sending the print job to the printer.
        /// Thereafter, it updates the DocketPrintCount field in the SdPosTabs table. This keeps track of the number of times the reprint has been done after
        /// the original print of the docket.
        /// </summary>
        /// <param name="pTrans">This is the collection of transactions that need to be printed on the docket.</param>
        /// <param name="posTerminal">This is the POS terminal configuration details of the station on which actual printing takes place.</param>
        /// <param name="tableName">This is the name of the table (or area where serving is done) from where the data originates from.</param>
        /// <param name="showDeleted">This is a boolean flag indicating if the deleted item should be printed on the docket.</param>
        /// <param name="userName">This is the user name of the currently logged in user.</param>
        /// <param name="roomName">This is the room name of the table (or area where serving is done).</param>
        /// <param name="resId">This is the reservation ID of the table (or area where serving is done).</param>
        /// <param name="pInvoiceID">This is the invoice ID if the docket is being printed at closure to print a specialized docket.</param>
        /// <returns>This method returs true if everthing goes well else returns false.</returns>
        public async Task<bool> PrintDocket(List<SdhTransactionModel> pTrans, SdhTerminalModel posTerminal, string tableName, bool showDeleted, string userName, string roomName, int resId, long pSiteID, int pInvoiceID = -1, bool pTranDetail = false, bool pExcludeResSystem = false, int pSupervisorID = -1, int pActiveUserID = -1, bool pPrintToLocal = false)
        {
            // On an invoice print that is not a deleted-items view, the docket counter of the
            // table and the print counter of the invoice are both reset first (reset flag true).
            // Counting then restarts from this print. A null or empty list skips the reset and
            // fails further down instead.
            if (pInvoiceID > 0 && showDeleted == false && pTrans != null && pTrans.Count > 0)
            {
                // A PosTabID of 0 or below means there is no stored table row.
                // UpdateDocketPrintCount would do nothing for it anyway, and this guard also skips
                // the invoice counter reset in that case.
                if (pTrans[0].PosTabID > 0)
                {
                    await UpdateDocketPrintCount(pTrans[0].PosTabID, true);
                    await SdhInvoice.UpdatePrintCount(pInvoiceID, true);
                }
            }
            // GetDocketSlipData returns null only for a null or empty transaction list. Reaching
            // the lines below therefore guarantees that pTrans[0] exists for the counter updates
            // made after printing.
            var docketData = await GetDocketSlipData(pTrans, posTerminal, tableName, showDeleted, userName, roomName, resId, pSiteID, pInvoiceID, pTranDetail, pExcludeResSystem, pSupervisorID, pActiveUserID);
            if (docketData == null)
            {
                // A false result here means only that there were no transactions to print.
                // Failures while gathering data are logged inside GetDocketSlipData, which still
                // returns an object.
                return false;
            }

            // GetPrintDocument never returns null in the shown code. It hands back either the
            // configured document or an empty one after a logged setup failure, so this branch is
            // taken in both cases.
            var printDoc = GetPrintDocument(docketData);
            if (printDoc != null)
            {
                // The drawing itself runs in the PrintPage handler registered by GetPrintDocument,
                // once the printing service prints the document.
                mPrintingService.Print(printDoc);
                // The counters are raised after printing (reset flag false), and each call adds
                // one to DocketPrintCount. The header already read the count loaded in
                // GetDocketSlipData, before this increment. On a non-invoice docket, a table at 0
                // prints with no reprint mark and moves to 1. The next print shows "REPRINT" and
                // moves to 2, and the one after shows "REPRINT # 2".
                await UpdateDocketPrintCount(pTrans[0].PosTabID, false);
                await SdhInvoice.UpdatePrintCount(pInvoiceID, false);
            }
            // Returns true once data has been built, whether or not a document came back.
            return true;
        }

        /// <summary>
        /// Gets the data for the docket print that is to be printed on the printer configured for Docket Printing.
        /// </summary>
        /// <param name="pTrans">This is the collection of transactions that need to be printed on the docket.</param>
        /// <param name="posTerminal">This is the POS terminal configuration details of the station on which actual printing takes place.</param>
        /// <param name="tableName">This is the name of the table (or area where serving is done) from where the data originates from.</param>
        /// <param name="showDeleted">This is a boolean flag indicating if the deleted item should be printed on the docket.</param>
        /// <param name="userName">This is the user name of the currently logged in user.</param>
        /// <param name="roomName">This is the room name of the table (or area where serving is done).</param>
        /// <param name="resId">This is the reservation ID of the table (or area where serving is done).</param>
        /// <param name="pInvoiceID">This is the invoice ID if the docket is being printed at closure to print a specialized docket.</param>
        /// <returns>This method returs DocketConstructionData if everthing goes well else returns null.</returns>
        public static async Task<DocketConstructionData> GetDocketSlipData(List<SdhTransactionModel> pTrans, SdhTerminalModel posTerminal, string tableName, bool showDeleted, string userName, string roomName, int resId, long pSiteID, int pInvoiceID = -1, bool pTranDetail = false, bool pExcludeResSystem = false, int pSupervisorID = -1, int pActiveUserID = -1, string pInvoiceFooter = "")
        {
            // docketData starts as an empty object and is replaced by the initializer below. If an
            // exception is thrown partway through, the catch logs it and the method returns
            // whatever has been filled so far rather than null. Callers therefore see null only
            // for empty input.
            DocketConstructionData docketData = new DocketConstructionData();

            // A null or empty list is the only case that yields null. PrintDocket relies on this
            // to return false before it touches pTrans[0].
            if (pTrans == null || pTrans.Count <= 0)
            {
                return null;
            }

            try
            {
                // The whole list is treated as belonging to the table of the first transaction.
                // The delivery, currency, buyer, online-order, credit-note and closing fields used
                // later all come from this one row.
                var posTable = await SdhPosTab.Load(pTrans[0].PosTabID);
                // These three return-detail strings stay empty unless the device-2 lookup below
                // fills them. GetPrintDocument prints the original-invoice lines only when they
                // are non-empty.
                var origInvCode = string.Empty;
                var origInvNumber = string.Empty;
                var reason = string.Empty;
                // Return details (original invoice code, original invoice number and reason) are
                // looked up only for ESD device 2. For every other device the three strings remain
                // empty.
                if (SdlCache.Interfaces.ESDDeviceID == 2)
                {
                    SdhPosTab.GetPosReturnDetails(posTable.PosTabID, out origInvCode, out origInvNumber, out reason);
                }

                // These are the defaults used when the table is not a delivery: an empty delivery
                // model, contact ID -1 and empty strings. The header and footer code therefore
                // reads objects and strings rather than null here.
                var delivery = new PosDeliveryModel();
                var deliveryConntactID = -1;
                var deliveryConntactAddress = "";
                var deliveryContactFirstname = string.Empty;
                var deliveryContactLastname = string.Empty;
                var deliveryContactTelNumberCell = string.Empty;

                // Table type 4 is the type that printHeader and the footer treat as a delivery.
                // Only then are the delivery record and its contact loaded.
                if (posTable.TableTypeID == 4)
                {
                    delivery = await PosDelivery.Load(posTable.PosTabID, posTable.ContactID);
                    deliveryConntactID = delivery.ContactID;
                    // The contact is fetched with the ID taken from the delivery record, not from
                    // the table. A null contact leaves the name, phone and address as empty
                    // strings, so the header prints empty delivery lines.
                    var deliveryContact = await SdlContact.getContact(deliveryConntactID);
                    if (deliveryContact != null)
                    {
                        // The full home address is built by SdlContact.GetFullHomeAddress.
                        // printHeader later passes it through CleanString and shortens it to 100
                        // characters.
                        deliveryConntactAddress = SdlContact.GetFullHomeAddress(deliveryContact);
                        deliveryContactFirstname = deliveryContact.Firstname;
                        deliveryContactLastname = deliveryContact.Lastname;
                        deliveryContactTelNumberCell = deliveryContact.TelNumberCell;
                    }
                }

                // Copies the caller's arguments and cached venue data into one object that the
                // page handler reads later. ToList takes a snapshot of each cached collection at
                // this moment, and PaymentTypes keeps only active types. PosTrans and TranTotals
                // start empty until getPosTrans fills them below.
                docketData = new DocketConstructionData
                {
                    Transactions = pTrans,
                    POSTerminal = posTerminal,
                    TableName = tableName,
                    ShowDeleted = showDeleted,
                    UserName = userName,
                    RoomName = roomName,
                    ReservationID = resId,
                    SiteID = pSiteID,
                    InvoiceID = pInvoiceID,
                    TranDetail = pTranDetail,
                    ExcludeResSystem = pExcludeResSystem,
                    SupervisorID = pSupervisorID,
                    ActiveUserID = pActiveUserID,
                    PosTab = posTable,
                    PosDelivery = delivery,
                    PosDeliveryContactID = deliveryConntactID,
                    PosDeliveryContactAddress = deliveryConntactAddress,
                    PosDeliveryContactFirstname = deliveryContactFirstname,
                    PosDeliveryContactLastname = deliveryContactLastname,
                    PosDeliveryContactTelNumberCell = deliveryContactTelNumberCell,
                    PosTrans = new List<PosTrans>(),
                    TranTotals = new TranTotals(),
                    ReturnDetails = new ReturnDetailsStruct
                    {
                        OrigInvCode = origInvCode,
                        OrigInvNumber = origInvNumber,
                        Reason = reason
                    },
                    ActiveVenue = SdlCache.ActiveVenue,
                    PaymentTypes = SdlCache.PaymentTypes.Where(PT => PT.IsActive).ToList(),
                    Taxes = SdlCache.Taxes.ToList(),
                    Levies = SdlCache.Levies.ToList(),
                    DefaultTaxName = SdhTaxes.GetDefaultTaxName(),
                    ESDDeviceID = SdlCache.Interfaces.ESDDeviceID,
                    InvoiceFooter = pInvoiceFooter
                };

                //Get PosTrans
                var transactions = docketData.Transactions.Cast<SdhTransactionModel>().ToList();

                var outTranTotals = new TranTotals();
                // getPosTrans merges the rows into printable lines and returns the sums through
                // outTranTotals. If it fails, it logs the error, returns an empty list and leaves
                // every total at its default.
                var posTrans = getPosTrans(transactions, docketData.TranDetail, out outTranTotals);

                // The balance due is charges minus the absolute value of the discount, plus
                // gratuity, so a discount counts against the bill whatever its sign. Example:
                // InvChg 120.00, Discount -15.00 and Gratuity 10.00 give 120 - 15 + 10 = 115.00.
                docketData.BalanceDue = outTranTotals.InvChg - Math.Abs(outTranTotals.Discount) + outTranTotals.Gratuity;
                docketData.TotalPay = outTranTotals.InvPay;
                // FooterBalDue adds the payment total to that balance, so it falls below
                // BalanceDue only when InvPay is negative. For example, BalanceDue 115.00 and
                // InvPay -50.00 give 65.00. This footer figure is the one printed as Balance Due,
                // and it also decides whether a payment QR code is fetched.
                docketData.FooterBalDue = docketData.BalanceDue + docketData.TotalPay;

                // Get Zapper QRCode
                if (pSiteID > 0 && docketData.FooterBalDue > 0)
                {
                    // The QR code is requested only when the site ID is above zero and the footer
                    // balance is positive. A null image leaves ZapperQRCode unset, and the banner
                    // step in the page handler checks for that before drawing.
                    var zapperQRImage = await SdlImage.GetZapperQRCode(pTrans, docketData.FooterBalDue, pSiteID);
                    if (zapperQRImage != null)
                    {
                        // The bitmap is stored as bytes. The page handler later rebuilds it with
                        // convertToBitmap on whichever page it lands.
                        docketData.ZapperQRCode = SdlImage.ConvertToByteArray((Bitmap)zapperQRImage);
                    }
                }

                // Fiscal-device details are loaded only for a real invoice (InvoiceID above zero)
                // on a terminal that has an ESD device configured.
                if (docketData.InvoiceID > 0 && SdlCache.Interfaces.ESDDeviceID > 0)
                {
                    var invoiceDetails = await SdhInvoice.Load(pInvoiceID);
                    // The inner try keeps a failure in QR generation or in reading invoice fields
                    // from aborting the rest of the docket data. The error is logged and the ESD
                    // fields that were not yet set stay empty.
                    try
                    {
                        // Each listed device turns the ESDVerificationCode of the invoice into a
                        // QR image at size 200. The devices differ in which invoice fields they
                        // copy for the fiscal block. A device ID not listed here gets no QR code
                        // and no ESD fields.
                        switch (SdlCache.Interfaces.ESDDeviceID)
                        {
                            case 4:
                                // Device 4 copies the invoice number and code, which the page
                                // handler prints as FDN and Verification Code.
                                var qrImage = SdhInvoice.GetQRCode(invoiceDetails.ESDVerificationCode, 200);
                                if (qrImage != null)
                                {
                                    docketData.ESDQRCode = SdlImage.ConvertToByteArray((Bitmap)qrImage);
                                }
                                docketData.ESDInvoiceNumber = invoiceDetails.ESDInvoiceNumber;
                                docketData.ESDInvoiceCode = invoiceDetails.ESDInvoiceCode;
                                break;
                            case 5:
                                // Device 5 also copies the ESD invoice date and the cached
                                // registration ID, which the page handler prints as Fiscal Day and
                                // Device ID.
                                var qrImage1 = SdhInvoice.GetQRCode(invoiceDetails.ESDVerificationCode, 200);
                                if (qrImage1 != null)
                                {
                                    docketData.ESDQRCode = SdlImage.ConvertToByteArray((Bitmap)qrImage1);
                                }
                                docketData.ESDInvoiceCode = invoiceDetails.ESDInvoiceCode;
                                docketData.ESDInvoiceDate = invoiceDetails.ESDInvoiceDate;
                                docketData.ESDRegID = SdlCache.Interfaces.ESDRegID;
                                docketData.ESDInvoiceNumber = invoiceDetails.ESDInvoiceNumber;
                                break;

                            case 9:
                                // Device 9 copies the code, date and number but not the
                                // registration ID.
                                var qrImage2 = SdhInvoice.GetQRCode(invoiceDetails.ESDVerificationCode, 200);
                                if (qrImage2 != null)
                                {
                                    docketData.ESDQRCode = SdlImage.ConvertToByteArray((Bitmap)qrImage2);
                                }
                                docketData.ESDInvoiceCode = invoiceDetails.ESDInvoiceCode;
                                docketData.ESDInvoiceDate = invoiceDetails.ESDInvoiceDate;
                                docketData.ESDInvoiceNumber = invoiceDetails.ESDInvoiceNumber;
                                break;
                            case 11:
                                // Device 11 copies only the invoice code. Device 11 has no
                                // fiscal-block case in the page handler, though it does force the
                                // buyer-details block.
                                var qrImage3 = SdhInvoice.GetQRCode(invoiceDetails.ESDVerificationCode, 200);
                                if (qrImage3 != null)
                                {
                                    docketData.ESDQRCode = SdlImage.ConvertToByteArray((Bitmap)qrImage3);
                                }
                                docketData.ESDInvoiceCode = invoiceDetails.ESDInvoiceCode;
                                break;
                            case 10: //--Malawi
                                var qrImage4 = SdhInvoice.GetQRCode(invoiceDetails.ESDVerificationCode, 200);
                                if (qrImage4 != null)
                                {
                                    docketData.ESDQRCode = SdlImage.ConvertToByteArray((Bitmap)qrImage4);
                                }
                                // For device 10 the printed invoice code comes from the FiscalCode
                                // of the invoice, not from ESDInvoiceCode. The page handler shows
                                // it as Fiscal Invoice No.
                                docketData.ESDInvoiceCode = invoiceDetails.FiscalCode;
                                docketData.ESDInvoiceDate = invoiceDetails.ESDInvoiceDate;
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // The message covers every failure in this switch, including failures that
                        // have nothing to do with the QR image itself.
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RunTimeExceptions, $"Error getting QR code for ESD print", e);
                    }
                }

                // The lines and totals are assigned only after the QR and ESD work. BalanceDue and
                // FooterBalDue were already derived from outTranTotals above.
                docketData.PosTrans = posTrans;
                docketData.TranTotals = outTranTotals;

                // Get the Room Name
                if (string.IsNullOrEmpty(docketData.RoomName) && docketData.ReservationID > 0 && !docketData.ExcludeResSystem)
                {
                    // The room is looked up only when no room name was passed, a reservation
                    // exists and the reservation system is not excluded. The query text ends with
                    // an open "WHERE R.ReservationId=", so the next line appends the ID and the
                    // closing parenthesis. The result joins the product name and description with
                    // " - ", and NULL parts become empty strings.
                    const string Query = "SELECT (ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')) FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId = (SELECT R.ProductId FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationId=";

                    DataTable roomNum = SdlCache.GetDataTable(await SdlCache.GetDataSet(Query + docketData.ReservationID.ToString() + ")"));

                    // With no matching row the room name becomes empty, and printHeader then
                    // leaves out the Room line.
                    docketData.RoomName = roomNum.Rows.Count > 0 ? roomNum.Rows[0].ItemArray[0].ToString() : "";
                }

                // Get the closing details
                if (docketData.ShowDeleted || docketData.InvoiceID > 0)
                {
                    // The closing user and date are filled in for deleted-item views and invoices.
                    // For other dockets Closed_UserName stays unset, although printHeader reads
                    // the closed date straight from the PosTab row.
                    docketData.Closed_UserName = SdlUser.GetUserFirstLastName(posTable.Closed_UserID);
                    docketData.Closed_Date = posTable.Closed_Date;
                }
                if (posTable.OnlineOrderID > 0)
                {
                    // Online orders default to PaymentOnCollection. The stored option replaces the
                    // default only when a row exists and its first column is not empty.
                    string Query = "SELECT PaymentOption FROM OnlineOrders WITH (NOLOCK) WHERE OrderID= " + posTable.OnlineOrderID.ToString();
                    OnlineOrderPaymentOption paymentOption = OnlineOrderPaymentOption.PaymentOnCollection;

                    DataTable result = SdlCache.GetDataTable(await SdlCache.GetDataSet(Query));
                    if (result.Rows != null && result.Rows.Count > 0 && !string.IsNullOrEmpty(result.Rows[0][0].ToString()))
                    {
                        // The number is cast directly to OnlineOrderPaymentOption. A value outside
                        // the four cases that printHeader handles therefore prints as just
                        // "Payment : ".
                        paymentOption = (OnlineOrderPaymentOption)(Convert.ToInt32(result.Rows[0][0]));
                    }
                    docketData.OnlineOrderPaymentOption = paymentOption;
                }
                // Foreign-currency totals are worked out only when BalanceDue is not zero. Without
                // currency enforcement, or when the table has no currency number above zero, a
                // total is built for every foreign currency. Otherwise only the total in the
                // table's own currency is built. These two results feed the two Total (Incl.)
                // branches of the page handler.
                if (docketData.BalanceDue != 0)
                {
                    if (!SdlCache.ActiveVenue.EnforceCurrencyRestriction || docketData.PosTab.CurrencyNumber <= 0)
                    {
                        docketData.ForeignCurrenciesTotals = SdhCurrency.GetAllForeignCurrenciesTotals(docketData.BalanceDue, true);
                    }
                    else
                    {
                        docketData.ForeignCurrencyExchangeTotal = SdhCurrency.GetForeignCurrencyTotal(docketData.BalanceDue, docketData.PosTab.CurrencyNumber, true);
                    }
                }

                // Forign Currency
                docketData.ForeignCurrency = SdlCache.Currencies.ToList();
                // The supervisor name is looked up even for the default ID of -1. printHeader
                // shows it only when SupervisorID is not -1 and the docket is marked as a reprint.
                docketData.SupervisorName = SdlUser.GetUserFirstLastName(docketData.SupervisorID);
                docketData.ESDDeviceID = SdlCache.Interfaces.ESDDeviceID;
                // The name of the default tax feeds the tax registration line in the header, for
                // example "VAT# : ..." when that tax is named VAT, on every device except 4.
                var tax = SdhTaxes.GetTaxInfo(SdhTaxes.GetDefaultTaxID());
                docketData.TaxName = tax.mName;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RunTimeExceptions, "Could not pack docket data", ex);
            }

            return docketData;
        }

        /// <summary>
        /// Turns raw transactions into printable lines and invoice totals in four steps. First it
        /// sorts them, then folds each levy into the transaction it came from. Next it rebuilds the
        /// list in a fixed category order. Finally it walks the list once, merging repeated items
        /// and accumulating charge, tax, payment, payout, change, discount and gratuity figures.
        /// The totals go back through pOutTranTotals and the printable lines are the return value.
        /// </summary>
        private static List<PosTrans> getPosTrans(List<SdhTransactionModel> pTransactions, bool pTranDetail, out TranTotals pOutTranTotals)
        {
            var printerTrans = new List<PosTrans>();
            // The out parameter is assigned before the try. An exception therefore still leaves
            // the caller with a TranTotals object whose sums were never set, alongside an empty
            // list.
            pOutTranTotals = new TranTotals();

            decimal invoiceCharge = 0;
            decimal totalCharges = 0;
            decimal invoiceTax = 0;
            decimal invoicePay = 0;
            decimal invoicePayouts = 0;
            decimal invoiceChange = 0;
            decimal gratuity = 0;
            decimal discount = 0;

            // processedTrans holds the IDs of transactions already merged into a printed line, so
            // later duplicates are skipped. processedPackTrans is the reordered list that the five
            // passes build.
            var processedTrans = new List<int>();
            var processedPackTrans = new List<SdhTransactionModel>();
            try
            {
                // Sorting by creation time, then expense type, then payment type fixes the order
                // within each category pass below, because every pass keeps the sorted order.
                pTransactions = pTransactions.OrderBy(T => T.DateCreated).ThenBy(T => T.ExpenseTypeID).ThenBy(T => T.PaymentTypeID).ToList();

                bool printLevies = false; List<SdhTransactionModel> summariseLevyTrans = new List<SdhTransactionModel>();
                // summariseLevyTrans is filled from the full sorted list by
                // SdhPosTab.SummariseLevyTrans. It later becomes SummarisedLevyList, which the
                // page handler prints as the levy lines on non-Malawi dockets.
                SdhPosTab.SummariseLevyTrans(pTransactions, ref summariseLevyTrans);
                var levies = pTransactions.Where(T => T.LevyID > 0).ToList();
                List<LevyInfo> discountedLevyList = new List<LevyInfo>();
                if (SdlCache.Interfaces.ESDDeviceID == 10)// Malawi
                {
                    // For Malawi, keeps the cached levy definitions that appear on this docket.
                    // Their ESD tax category codes can then be appended to the tax label of the
                    // source item.
                    discountedLevyList = SdlCache.Levies.Where(L => levies.Any(L2 => L2.LevyID == L.mLevyID)).ToList();
                }
                if (levies != null && levies.Count > 0)
                {
                    foreach (var L in levies)
                    {
                        // A levy that names a source transaction is folded into it. The source
                        // unit price grows by the levy unit price divided by the source quantity,
                        // and the source tax and amount grow by those of the levy. Example: unit
                        // price 10.00, quantity 3 and a levy unit price of 1.00 give 10.00 +
                        // 0.3333 = 10.3333, which TruncateDecimals cuts to two places. A levy
                        // amount of 3.00 on a source amount of 30.00 gives 33.00.
                        if (L.LevySource_TransactionID > 0)
                        {
                            // A levy whose source is not in this list changes nothing.
                            var pTran = pTransactions.FirstOrDefault(ST => ST.TransactionID == L.LevySource_TransactionID);
                            if (pTran != null && pTran.TransactionID > 0)
                            {
                                pTran.UnitPrice = pTran.UnitPrice + (L.UnitPrice / pTran.Quantity);
                                pTran.UnitPrice = SdlCache.TruncateDecimals(pTran.UnitPrice, 2);

                                pTran.Tax1 = pTran.Tax1 + L.Tax1;
                                pTran.Amount = pTran.Amount + L.Amount;

                                if (SdlCache.Interfaces.ESDDeviceID == 10)// Malawi
                                {
                                    var actualLevy = discountedLevyList.FirstOrDefault(L2 => L2.mLevyID == L.LevyID);
                                    if (actualLevy.mLevyID > 0)
                                    {
                                        // Each category code is appended to the label only once. A
                                        // label "A" with code "B" becomes "A, B", and a second
                                        // levy with code B leaves it unchanged.
                                        if (!(pTran.TaxLabel.Contains(actualLevy.mESDTaxCategoryCode)))
                                        {
                                            pTran.TaxLabel = pTran.TaxLabel + ", " + actualLevy.mESDTaxCategoryCode;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Five passes rebuild the list in a fixed category order. Pass 0 takes products
                // other than product ID 2, plus packages. Pass 1 takes the summarised levies and
                // is gated by printLevies. Pass 2 takes expense rows, pass 3 takes product ID 2
                // rows (counted as gratuity below) and pass 4 takes payments. A row that matches
                // none of these, such as one that carries only a levy ID, is left out of the
                // rebuilt list; its amount has already been folded into its source.
                for (int p = 0; p < 5; p++)
                {
                    foreach (var T in pTransactions)
                    {
                        // When printLevies is false, pass 1 ends at the first row it sees.
                        if (printLevies == false && p == 1)
                        {
                            break;
                        }

                        switch (p)
                        {
                            case 0:
                                // Product ID 2 is excluded here, so those rows are placed after
                                // the expense rows, in pass 3.
                                if ((T.ProductID > 0 && T.ProductID != 2) || T.PackageID > 0)
                                {
                                    processedPackTrans.Add(T);
                                }
                                break;
                            case 1:
                                if (printLevies)
                                {
                                    foreach (var item in summariseLevyTrans)
                                    {
                                        processedPackTrans.Add(item);
                                    }
                                    // printLevies is cleared after the summarised rows are added,
                                    // so they are not added again for the next row of the same
                                    // pass.
                                    printLevies = false;
                                }
                                break;
                            case 2:
                                if (T.ExpenseTypeID > 0)
                                {
                                    processedPackTrans.Add(T);
                                }
                                break;
                            case 3:
                                if (T.ProductID == 2)
                                {
                                    processedPackTrans.Add(T);
                                }
                                break;
                            case 4:
                                if (T.PaymentTypeID > 0)
                                {
                                    processedPackTrans.Add(T);
                                }
                                break;
                        }
                    }
                }
                // From here on, pTransactions is the reordered list, and its order decides the
                // order of the printed lines.
                pTransactions = processedPackTrans;

                // paymentCounter sums amounts per payment type ID for the payment lines on the
                // docket. discountedTransactions maps a transaction ID to its discount and is
                // filled only for Malawi.
                var paymentCounter = new Dictionary<int, decimal>();
                var discountedTransactions = new Dictionary<int, decimal>();

                if (SdlCache.Interfaces.ESDDeviceID == 10) // Malawi
                {
                    discountedTransactions = BelraBex.ESD.Malawi.MalawiESD.GetDiscounts(pTransactions); // will get a dictionary trans id and discount amt for only negative levies
                }

                foreach (var T in pTransactions)
                {
                    // Change
                    if (T.PaymentTypeID > 0 && T.CashChangeAmount > 0)
                    {
                        // Change is summed from payment rows with a positive CashChangeAmount,
                        // whether or not the row is merged into another line further down.
                        invoiceChange += T.CashChangeAmount;
                    }

                    // A row already merged into an earlier line is skipped unless it carries a
                    // levy ID.
                    if (T.LevyID > 0 || !(processedTrans.Contains(T.TransactionID)))
                    {
                        int qty = 0;
                        decimal totPrice = 0.0M;
                        decimal totTax = 0.0M;

                        // For levy rows, the second check looks up the LevyID of the row in the
                        // same list of processed IDs.
                        if (T.LevyID <= 0 || !(processedTrans.Contains(T.LevyID)))
                        {
                            // Outside detail mode, and never for Malawi, rows are merged. Every
                            // row with the same product, expense type, payment type or levy ID and
                            // the same unit price joins this line, adding its quantity, amount and
                            // tax, and its ID is marked as processed. Example: two rows of product
                            // 7 at 25.00, with quantities 1 and 2 and amounts 25.00 and 50.00,
                            // become one line of quantity 3 totalling 75.00. The second row is
                            // then skipped by the check above.
                            if (!pTranDetail && SdlCache.Interfaces.ESDDeviceID != 10) //(Malawi)
                            {
                                foreach (var T2 in pTransactions)
                                {
                                    if ((T2.ProductID > 0 && T.ProductID == T2.ProductID && T.UnitPrice == T2.UnitPrice) ||
										 (T2.ExpenseTypeID > 0 && T.ExpenseTypeID == T2.ExpenseTypeID && T.UnitPrice == T2.UnitPrice) ||
										 (T2.PaymentTypeID > 0 && T.PaymentTypeID == T2.PaymentTypeID && T.UnitPrice == T2.UnitPrice) ||
										 (T2.LevyID > 0 && T.LevyID == T2.LevyID && T.UnitPrice == T2.UnitPrice))
                                    {
                                        qty += T2.Quantity;
                                        totPrice += T2.Amount;
                                        totTax += T2.Tax1;

                                        // The current row matches itself in this loop, so it is
                                        // both counted and marked, together with every later
                                        // duplicate.
                                        processedTrans.Add(T2.TransactionID);
                                    }
                                }
                            }
                            else
                            {
                                // In detail mode, or for Malawi, each row becomes its own line
                                // with its own quantity, amount and tax. No IDs go into
                                // processedTrans here, so no later row is skipped.
                                qty += T.Quantity;
                                totPrice += T.Amount;
                                totTax += T.Tax1;
                            }

                            // The display name comes from the Comments of the row. For rows
                            // flagged IsPOSDouble, " (Dbl)" is removed.
                            string nameWithoutDouble = T.Comments.Trim();
                            if (T.IsPOSDouble)
                            {
                                nameWithoutDouble = T.Comments.Replace(" (Dbl)", "").Trim();
                            }
                            if (nameWithoutDouble.StartsWith("*") && nameWithoutDouble.Contains('('))
                            {
                                // Names that start with "*" lose everything from their last
                                // opening bracket onward. "*Extra cheese (5)" becomes "*Extra
                                // cheese " and keeps its trailing space. Any tax label is then
                                // appended in brackets, as in "Burger (A)".
                                nameWithoutDouble = nameWithoutDouble.Substring(0, nameWithoutDouble.LastIndexOf('('));
                            }

                            // Expense types 5 and 26 and every payment row are counted in the
                            // totals below but get no printed line. All remaining rows become
                            // entries in the item columns.
                            if (!(T.ExpenseTypeID > 0 && (T.ExpenseTypeID == 5 || T.ExpenseTypeID == 26)) && T.PaymentTypeID <= 0)
                            {
                                // Printed line items
							    var _printerTrans = new PosTrans { Qty = qty, Name = nameWithoutDouble + (!(string.IsNullOrEmpty(T.TaxLabel)) ? " (" + T.TaxLabel + ")" : ""), UnitPrice = T.UnitPrice, TotalPrice = totPrice };
                                decimal tblDiscount;
                                // Malawi lines carry the discount found for their transaction ID.
                                // The page handler prints it as an extra "* Discount" row under
                                // the item.
                                if (SdlCache.Interfaces.ESDDeviceID == 10 && discountedTransactions.TryGetValue(T.TransactionID, out tblDiscount))// Malawi
                                {
                                    _printerTrans.Discount = tblDiscount;
                                }
                                printerTrans.Add(_printerTrans);
                            }

                            // Add to invoice totals
                            if (T.ProductID > 0 || T.LevyID > 0 || T.PackageID > 0)
                            {
                                // Invoice charges take product, levy and package rows; rows with
                                // no product, levy, expense or payment ID at all; and expense type
                                // 24. The sum becomes InvChg, which is both the "Total Charges"
                                // line and the base of BalanceDue.
                                invoiceCharge += totPrice;
                            }
                            else if (T.ProductID <= 0 && T.LevyID <= 0 && T.ExpenseTypeID <= 0 && T.PaymentTypeID <= 0)
                            {
                                // This is probably housekeeping which is still being used. In case we ever use housekeeping, remove this statement!!
                                invoiceCharge += totPrice;
                            }
                            else if (T.ExpenseTypeID == 24)
                            {
                                invoiceCharge += totPrice;
                            }

                            // totalCharges and invoiceTax take every line whatever its type, so
                            // payments and discounts also flow into Inv and InvTax.
                            totalCharges += totPrice;
                            invoiceTax += totTax;

                            // Counted as money paid are payment rows, plus expense rows other than
                            // product ID 2, expense types 26, 5 and 24. Payment type 20 goes to
                            // payouts instead. Everything else is summed per payment type and into
                            // invoicePay. An expense row with no payment type is stored under key
                            // 0 in paymentCounter and still counts in invoicePay.
                            if (T.PaymentTypeID > 0 || (T.ExpenseTypeID > 0 && T.ProductID != 2 && T.ExpenseTypeID != 26 &&
                                    T.ExpenseTypeID != 5 && T.ExpenseTypeID != 24))
                            {
                                // Paid amounts on pos
                                if (T.PaymentTypeID == 20)
                                {
                                    invoicePayouts += totPrice;
                                }
                                else
                                {
                                    if (paymentCounter.ContainsKey(T.PaymentTypeID))
                                    {
                                        // A missing key is added with the total of this line, and
                                        // an existing key is increased. Two cash lines of 20.00
                                        // and 30.00 therefore leave 50.00 under the ID of the cash
                                        // payment type.
                                        paymentCounter[T.PaymentTypeID] += totPrice;
                                    }
                                    else
                                    {
                                        paymentCounter.Add(T.PaymentTypeID, totPrice);
                                    }
                                    invoicePay += totPrice;
                                }
                            }

                            // Discount amounts
                            if (T.ExpenseTypeID == 5)
                            {
                                // Expense type 5 rows make up the discount total. The page handler
                                // prints it only when it is negative, while BalanceDue subtracts
                                // its absolute value in either case.
                                discount += totPrice;
                            }

                            // Gratuity amounts
                            if (T.ProductID == 2 || T.ExpenseTypeID == 26)
                            {
                                // Product ID 2 and expense type 26 rows make up gratuity.
                                // BalanceDue adds it back, and the page handler prints it whenever
                                // it is not zero.
                                gratuity += totPrice;
                            }
                        }
                    }
                }

                //Add totals
                pOutTranTotals.InvChg = invoiceCharge;
                // The totals are copied out only after the loop finishes, so an exception anywhere
                // above leaves every one of them at its default.
                pOutTranTotals.Inv = totalCharges;
                pOutTranTotals.InvTax = invoiceTax;
                pOutTranTotals.InvPay = invoicePay;
                pOutTranTotals.InvPayOuts = invoicePayouts;
                pOutTranTotals.InvChange = invoiceChange;
                pOutTranTotals.Gratuity = gratuity;
                pOutTranTotals.Discount = discount;
                // The dictionary and the summarised levy list are passed on as references. Later
                // changes to either one are seen through TranTotals.
                pOutTranTotals.PaymentsDictionary = paymentCounter;
                pOutTranTotals.SummarisedLevyList = summariseLevyTrans;
            }
            catch (Exception ex)
            {
                // On failure the caller gets an empty line list, so the docket prints no items and
                // zero totals while the header and footer still render.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RunTimeExceptions, "Could not getPosTrans for Docket transctions", ex);
                return new List<PosTrans>();
            }
            return printerTrans;
        }

        /// <summary>
        /// This methods takes the table ID as a parameter and updates the DocketPrintCount field in the SdPosTabs table.
        /// This keeps track of the number of times the reprint has been done after the original print of the docket.
        /// </summary>
        /// <param name="pPosTabID">This is the POS Table ID.</param>
        /// <returns>This method returs true if everthing goes well else returns false.</returns>
        public static async Task<bool> UpdateDocketPrintCount(int pPosTabID, bool pResetCount = false)
        {
            // When pResetCount is true, DocketPrintCount is set to 0; otherwise it is raised by
            // one in the database. Returns true only when at least one row changed. A table ID of
            // 0 or below returns false without touching the database, and any exception is logged
            // and returns false.
            bool success = false;
            try
            {
                if (pPosTabID > 0)
                {
                    using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                    {
                        // The new value is computed in SQL from the stored count, not from any
                        // value held in memory. A row at 2 becomes 3, and a reset writes 0
                        // whatever the row held.
                        DB.CreateCommand("UPDATE SdPosTabs SET DocketPrintCount=" + (pResetCount ? "0" : "(DocketPrintCount + 1)") + " WHERE PosTabID=" + pPosTabID.ToString());
                        success = (await DB.ExecuteNonQuery()) > 0;
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, default(LordaliaLogType), "", e);
                return false;
            }
            return success;
        }

        /// <summary>
        /// Picks one of four terminal flags: the gratuity flag or the signature flag, each in an
        /// invoice form (invoice ID above zero) or a pro-forma form (any other ID). Example: a
        /// gratuity check with invoice ID 0 returns ShowGratuityProForma. The footer calls this
        /// with true for the gratuity and total blanks and with false for the signature blank.
        /// </summary>
        public static bool ShouldBeOnDocket(int pInvoiceID, SdhTerminalModel pPosTerminal, bool pIsGratuity)
        {
            if (pIsGratuity == true)
            {
                if (pInvoiceID > 0)
                {
                    return pPosTerminal.ShowGratuityInvoice;
                }
                else
                {
                    return pPosTerminal.ShowGratuityProForma;
                }
            }
            else
            {
                if (pInvoiceID > 0)
                {
                    return pPosTerminal.ShowSignatureInvoice;
                }
                else
                {
                    return pPosTerminal.ShowSignatureProForma;
                }
            }
        }

        /// <summary>
        /// Records a sales activity entry only when a user is known, and it prefers the supervisor
        /// over the active user. Active user 12 with supervisor 3 is logged under 3; with both at
        /// -1 nothing is logged. The message holds the table name and the balance formatted to two
        /// decimals, for example "Balance Due: 45.50".
        /// </summary>
        public static async Task LogDocketPrint(int pPosTabID, string pTableName, decimal pBalanceDue, int pActiveUserID, int pSupervisorID)
        {
            if (pActiveUserID > 0 || pSupervisorID > 0)
            {
                var loggedInUser = -1;
                if (pSupervisorID > 0)
                {
                    loggedInUser = pSupervisorID;
                }
                else if (pActiveUserID > 0)
                {
                    loggedInUser = pActiveUserID;
                }

                if (loggedInUser > 0)
                {
                    await SdlActivityLog.AddActivity("Docket printed for Table : " + pTableName + ", Balance Due: " + (pBalanceDue == 0 ? 0 : pBalanceDue).ToString("0.00"), ActivityCategory.SalesActivity, pPosTabID, loggedInUser);
                }
            }
        }

        #endregion

        #region Print data

        /// <summary>
        /// The method constructs and returns the print document (PrintDocument)
        /// which contains the complete details of what all needs to be printed on the printer.
        /// </summary>
        /// <returns>The method returns a PrintDocument which can be sent to Windows Printing Service (Spooler) for
        /// printing.</returns>
        public System.Drawing.Printing.PrintDocument GetPrintDocument(DocketConstructionData pData)
        {
            // With the reservation system excluded, the room name and reservation ID on pData are
            // cleared before anything is drawn, so the header prints neither the Room line nor the
            // Folio line. This changes the object the caller passed in.
            if (pData.ExcludeResSystem)
            {
                pData.RoomName = string.Empty;
                pData.ReservationID = -1;
            }

            // Only the handler registration runs now. The handler runs later, once per page, when
            // the document is printed, so the try/catch around this block does not catch
            // exceptions thrown while drawing.
            var printDocument = new System.Drawing.Printing.PrintDocument();
            try
            {
                // pageCount, paymentsPrintedCount, printedLines and the printed-item collections
                // are captured by the page handler and persist across its calls. Each call
                // therefore sees what earlier pages have already drawn. Every section checks its
                // flag, draws once and then sets the flag.
                var pageCount = 0;
                var paymentsPrintedCount = 0;
                // All the flags listed here start false. Each flag records whether one header,
                // column, total, footer, return-detail or buyer-detail row has already been drawn.
                var printedLines = new PrintedLinesStruct
                {
                    Header = false,
                    Columns = false,
                    TotalSection = new TotalSectionStruct
                    {
                        TotCharges = false,
                        TotGratuity = false,
                        TotDiscount = false,
                        TotIncl = false,
                        TotInvPayOuts = false,
                        TotPayments = false,
                        BalanceDue = false,
                        AmountIncludes = false,
                        TotInvTax = false,
                        Change = false
                    },
                    FooterSection = new FooterSectionStruct
                    {
                        Footer = false,
                        Gratuity = false,
                        GratuityWaiter = false,
                        GratuityKitchen = false,
                        NameAndSurname = false,
                        GuestName = false,
                        RoomNumber = false,
                        Username = false,
                        Signature = false,
                        InvoiceMsg = false,
                        ProFormaMsg = false
                    },
                    ReturnDetailsSection = new ReturnDetailsSectionStruct
                    {
                        ReturnDetails = false,
                        OrigInvCode = false,
                        OrigInvNumber = false,
                        Reason = false
                    },
                    BuyerDetailsSection = new BuyerDetailsSectionStruct
                    {
                        BuyerDetails = false,
                        BuyerTPIN = false,
                        BuyerLPONumber = false,
                        BuyerRegName = false,
                        BuyerTaxAccName = false,
                        BuyerAddress = false
                    },
                };
                // printedTrans and printedIndices record which item lines are done, and
                // printedPaymentTypes records which payment lines are done. isForeignCurrency is
                // reset at the start of every page.
                var printedTrans = new List<PosTrans>();
                var printedPaymentTypes = new List<SdlPaymentTypeModel>();
                var printedIndices = new HashSet<int>();
                bool isForeignCurrency = false;

                // The job is sent to the printer named in the terminal settings. DocumentName is
                // the job name that the Windows print spooler shows.
                printDocument.PrinterSettings.PrinterName = pData.POSTerminal.Printer;
                printDocument.DocumentName = "POS Docket";

                printDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler
                    (delegate (object sender, System.Drawing.Printing.PrintPageEventArgs args)
                {
                    pageCount++;
                    using (var g = args.Graphics)
                    {
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                        float y = 0;
                        // rightMargin holds the bottom edge of the printable area. Every break
                        // check compares the next drawing position plus a row height against it.
                        // On overflow, the handler sets HasMorePages and returns, and the
                        // framework calls it again for a new page with y back at 0.
                        int rightMargin = args.MarginBounds.Bottom;
                        int newlineSpace = GetNewLineSpace(g);
                        // Currency is worked out again on each page. Amounts appear in the table's
                        // currency only when the restriction is enforced, the table has a currency
                        // number above zero and that currency is the venue's ForeignCurrencyID. In
                        // that case the symbol switches and amounts are multiplied by its exchange
                        // rate. Example: a line of 50.00 at a rate of 0.055 prints as 2.75.
                        isForeignCurrency = false;
                        string currencySymbol = pData.ActiveVenue.CurrencySymbol;
                        string foreignCurrencySymbol = pData.ActiveVenue.CurrencySymbol;
                        decimal foreignCurrencyExchangeRate = 0.00m;

                        if (pData.ActiveVenue.EnforceCurrencyRestriction && pData.PosTab.CurrencyNumber > 0)
                        {
                            Infrastructure.Common.Models.SdhCurrencyModel forCur = pData.ForeignCurrency.FirstOrDefault(C => C.CurrencyNumber == pData.PosTab.CurrencyNumber);
                            if (forCur != null && forCur.CurrencyID == pData.ActiveVenue.ForeignCurrencyID)
                            {
                                isForeignCurrency = true;
                                foreignCurrencySymbol = forCur.Symbol;
                                foreignCurrencyExchangeRate = forCur.ExchangeRate;
                            }
                        }

                        // Print Header
                        if (printedLines.Header == false)
                        {
                            // The logo and the header text are drawn on the first page only, each
                            // followed by one line of space.
                            getHeadderImage(g, ref y, pData.ActiveVenue.VenueID);
                            y += newlineSpace;

                            // printHeader may set pData.InvoiceID and rewrites pData.TableName.
                            // Sections drawn later read the updated values.
                            printHeader(g, ref y, pData);
                            y += newlineSpace;

                            printedLines.Header = true;
                        }

                        // The columns are QTY (40), ITEM (130) and TOTAL (100), 270 units in all,
                        // matching the rule lines drawn from 0 to 270. Row height is the height of
                        // one "O" in the 10-point font.
                        var printFont = new System.Drawing.Font(mDetailsFont.FontFamily, 10, System.Drawing.FontStyle.Regular);
                        var columnHeight = (int)MeasureHeight("O", printFont, g);
                        List<Column> columns = new List<Column>
                        {
                            new Column { Header = "QTY", Width = 40, Height = columnHeight, Format = mFormatNear },
                            new Column { Header = "ITEM", Width = 130, Height = columnHeight, Format = mFormatNear },
                            new Column { Header = "TOTAL", Width = 100, Height = columnHeight, Format = mFormatFar }
                        };

                        //Construct row bounds and header artifices
                        Rectangle rectangle = new Rectangle(0, (int)y, columns[0].Width, columnHeight);
                        Rectangle printRect = rectangle;

                        // Headers
                        int j = 0;
                        // On later pages the heading loop still shifts printRect, but the headings
                        // are drawn on the first page only.
                        foreach (var Col in columns)
                        {
                            if (printedLines.Columns == false)
                            {
                                printRect.Width = columns[j].Width;
                                g.DrawString(Col.Header, printFont, System.Drawing.Brushes.Black, printRect, columns[j].Format);
                            }
                            printRect.Offset(columns[j].Width, 0);
                            j++;
                        }
                        // After the headings, y moves down one row and a rule is drawn beneath
                        // them. On later pages nothing moves here, so items start at the top of
                        // the page.
                        if (printedLines.Columns == false)
                        {
                            y += columnHeight;

                            //Draw
                            g.DrawLine(new System.Drawing.Pen(System.Drawing.Brushes.Black), new Point(0, (int)y), new Point(270, (int)y)); // Line under Headers
                        }
                        printedLines.Columns = true;

                        // If we are going over page bounds, hand the rest of the job to a new page.
                        if (y + columnHeight > rightMargin)
                        {
                            // This check stops the page before any item when the heading row
                            // leaves no room for another row.
                            args.HasMorePages = true;
                            return;
                        }

                        //Print transactions
                        var pTranDetailFont = new System.Drawing.Font(mDetailsFont.FontFamily, 9, System.Drawing.FontStyle.Regular);
                        // Each item line is drawn once across all pages. Malawi dockets remember
                        // drawn positions in printedIndices, and other dockets remember the
                        // PosTrans items in printedTrans. A continuation page skips whatever the
                        // previous page drew.
                        for (var t = 0; t < pData.PosTrans.Count; t++)
                        {
                            var trans = pData.PosTrans[t];

                            if (pData.ESDDeviceID == 10)
                            {
                                if (printedIndices.Contains(t))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (printedTrans.Contains(trans))
                                {
                                    continue;
                                }
                            }

                            // A discounted Malawi line needs two rows, the item and "* Discount".
                            // The fit check uses double height so the pair stays on one page.
                            var pTranHeight = pData.ESDDeviceID == 10 && trans.Discount > 0 ? (columnHeight * 2) : columnHeight; // Malawi

                            // If we are going over page bounds, hand the rest of the job to a new page.
                            if (y + pTranHeight > rightMargin)
                            {
                                args.HasMorePages = true;
                                return;
                            }

                            rectangle = new Rectangle(0, (int)y, columns[0].Width, columnHeight);
                            // Quantity, name and total fill the three columns. The total is
                            // formatted to two decimals and converted when the table uses the
                            // foreign currency.
                            g.DrawString(trans.Qty.ToString(), pTranDetailFont, System.Drawing.Brushes.Black, rectangle, columns[0].Format);
                            rectangle.X += columns[0].Width;
                            rectangle.Width = columns[1].Width;
                            g.DrawString(trans.Name, pTranDetailFont, System.Drawing.Brushes.Black, rectangle, columns[1].Format);
                            rectangle.X += columns[1].Width;
                            rectangle.Width = columns[2].Width;
                            g.DrawString(string.Format("{0:0.00}", isForeignCurrency ? trans.TotalPrice * foreignCurrencyExchangeRate : trans.TotalPrice), pTranDetailFont, System.Drawing.Brushes.Black, rectangle, mFormatFar);
                            y += columnHeight;

                            if (pData.ESDDeviceID == 10)
                            {
                                // The line is marked as printed only after it has been drawn, so a
                                // page break before this point leaves it for the next page.
                                printedIndices.Add(t);
                            }
                            else
                            {
                                printedTrans.Add(trans);
                            }

                            if (pData.ESDDeviceID == 10 && trans.Discount > 0) // Malawi
                            {
                                rectangle = new Rectangle(0, (int)y, columns[0].Width, columnHeight);
                                g.DrawString("", pTranDetailFont, System.Drawing.Brushes.Black, rectangle, columns[0].Format);
                                rectangle.X += columns[0].Width;
                                rectangle.Width = columns[1].Width;
                                g.DrawString("* Discount", pTranDetailFont, System.Drawing.Brushes.Black, rectangle, columns[1].Format);
                                rectangle.X += columns[1].Width;
                                rectangle.Width = columns[2].Width;
                                // The discount row leaves QTY blank and shows the amount in
                                // brackets with a minus sign, for example "(- 5.00)".
                                g.DrawString(string.Format("(- {0:0.00})", isForeignCurrency ? trans.Discount * foreignCurrencyExchangeRate : trans.Discount), pTranDetailFont, System.Drawing.Brushes.Black, rectangle, mFormatFar);
                                y += columnHeight;
                            }
                        }
                        // The next section starts one blank row below the last drawn rectangle. If
                        // this page drew no items, rectangle still holds the heading-row bounds,
                        // so y becomes the top of that row plus two row heights.
                        y = (rectangle.Bottom + columnHeight);

                        // If we are going over page bounds, hand the rest of the job to a new page.
                        if (y + columnHeight > rightMargin)
                        {
                            args.HasMorePages = true;
                            return;
                        }

                        // Restore position after the columns
                        rectangle = printRect;

                        // Total Charges
                        if (printedLines.TotalSection.TotCharges == false)
                        {
                            // Total Charges shows InvChg, with the chosen currency symbol directly
                            // in front of the amount.
                            PrintTotal("Total Charges", string.Concat((isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString(), (isForeignCurrency ? pData.TranTotals.InvChg * foreignCurrencyExchangeRate : pData.TranTotals.InvChg).ToString("0.00")), g, ref y);
                            printedLines.TotalSection.TotCharges = true;

                            // If we are going over page bounds, hand the rest of the job to a new page.
                            if (y + columnHeight > rightMargin)
                            {
                                args.HasMorePages = true;
                                return;
                            }
                        }

                        // Gratuity
                        if (pData.TranTotals.Gratuity != 0)
                        {
                            if (printedLines.TotalSection.TotGratuity == false)
                            {
                                // The gratuity line prints only when gratuity is not zero.
                                PrintTotal("Total Gratuity", string.Concat((isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString(), (isForeignCurrency ? pData.TranTotals.Gratuity * foreignCurrencyExchangeRate : pData.TranTotals.Gratuity).ToString("0.00")), g, ref y);
                                printedLines.TotalSection.TotGratuity = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }
                        }

                        // Discount
                        if (pData.TranTotals.Discount < 0)
                        {
                            if (printedLines.TotalSection.TotDiscount == false)
                            {
                                // The discount line prints only when the discount is negative. A
                                // positive discount sum is never printed here, but it still lowers
                                // BalanceDue through its absolute value.
                                PrintTotal("Total Discount", string.Concat((isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString(), (isForeignCurrency ? pData.TranTotals.Discount * foreignCurrencyExchangeRate : pData.TranTotals.Discount).ToString("0.00")), g, ref y);
                                printedLines.TotalSection.TotDiscount = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }
                        }

                        // Total Incl.
                        if (pData.BalanceDue != 0)
                        {
                            // Total (Incl.) appears only when BalanceDue is not zero. In foreign
                            // mode it prints the single prebuilt ForeignCurrencyExchangeTotal
                            // string.
                            if (printedLines.TotalSection.TotIncl == false)
                            {
                                if (isForeignCurrency)
                                {
                                    PrintTotal("Total (Incl.)", pData.ForeignCurrencyExchangeTotal, g, ref y);
                                    printedLines.TotalSection.TotIncl = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }
                                else
                                {
                                    // Otherwise the local total prints with a space before the
                                    // amount. When the venue activates foreign currency, one
                                    // further line follows for each foreign-currency total built
                                    // in GetDocketSlipData.
                                    PrintTotal("Total (Incl.)", (isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString() + (isForeignCurrency ? pData.BalanceDue * foreignCurrencyExchangeRate : pData.BalanceDue).ToString(" 0.00"), g, ref y);

                                    if (pData.ActiveVenue.ActivateForeignCurrency)
                                    {
                                        foreach (var fortyp in pData.ForeignCurrenciesTotals)
                                        {
                                            PrintTotal("Total (Incl.)", fortyp, g, ref y);
                                        }
                                    }
                                    printedLines.TotalSection.TotIncl = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }
                            }
                        }

                        //Payouts
                        if (pData.TranTotals.InvPayOuts > 0)
                        {
                            if (printedLines.TotalSection.TotInvPayOuts == false)
                            {
                                // Payouts are the payment type 20 rows only, printed when their
                                // total is above zero.
                                PrintTotal("Total Payouts", string.Concat((isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString(), (isForeignCurrency ? pData.TranTotals.InvPayOuts * foreignCurrencyExchangeRate : pData.TranTotals.InvPayOuts).ToString("0.00")), g, ref y);
                                printedLines.TotalSection.TotInvPayOuts = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }
                        }

                        // Payment total
                        if (printedLines.TotalSection.TotPayments == false)
                        {
                            // Payment lines start half a line lower. Only active payment types
                            // that have an entry in PaymentsDictionary are printed, each prefixed
                            // "* ", and types already drawn are skipped after a page break.
                            y += (GetNewLineSpace(g) / 2);
                            var posActivePaymentTypes = pData.PaymentTypes.Where(PT => PT.IsActive).ToList();
                            foreach (var paymentType in posActivePaymentTypes)
                            {
                                if (!(printedPaymentTypes.Contains(paymentType)))
                                {
                                    if (pData.TranTotals.PaymentsDictionary.ContainsKey(paymentType.PaymentTypeID))
                                    {
                                        PrintTotal("* " + paymentType.Name, string.Concat((isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString(), (isForeignCurrency ? pData.TranTotals.PaymentsDictionary[paymentType.PaymentTypeID] * (foreignCurrencyExchangeRate) : pData.TranTotals.PaymentsDictionary[paymentType.PaymentTypeID]).ToString("0.00")), g, ref y);

                                        paymentsPrintedCount++;
                                        printedPaymentTypes.Add(paymentType);

                                        // If we are going over page bounds, hand the rest of the job to a new page.
                                        if (y + columnHeight > rightMargin)
                                        {
                                            args.HasMorePages = true;
                                            return;
                                        }
                                    }
                                }
                            }
                            // The Total Payments line appears only when more than one payment type
                            // has been printed, counted across pages. Cash 50.00 and card 30.00
                            // give two lines plus a total of TotalPay, while cash alone gives just
                            // its own line.
                            if (paymentsPrintedCount > 1)
                            {
                                y += (GetNewLineSpace(g) / 2);
                                PrintTotal("Total Payments", string.Concat((isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString(), (isForeignCurrency ? pData.TotalPay * foreignCurrencyExchangeRate : pData.TotalPay).ToString("0.00")), g, ref y);
                            }
                            printedLines.TotalSection.TotPayments = true;
                        }

                        // Balance Due
                        if (printedLines.TotalSection.BalanceDue == false)
                        {
                            y += GetNewLineSpace(g);
                            // The balance block has a rule above and a rule below.
                            g.DrawLine(new System.Drawing.Pen(System.Drawing.Brushes.Black), new Point(0, (int)y), new Point(270, (int)y));

                            y += GetNewLineSpace(g) / 2;
                            // mFont is switched to 14 point for the Balance Due line and then back
                            // to 10 point, the size that later sections such as buyer details draw
                            // with. The amount is FooterBalDue with the chosen symbol and a space
                            // before the figure.
                            mFont = new System.Drawing.Font(mDetailsFont.FontFamily, 14, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
                            PrintTotal("Balance Due", string.Concat((isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString(), pData.FooterBalDue.ToString(" 0.00")), g, ref y);
                            mFont = new System.Drawing.Font(mDetailsFont.FontFamily, 10, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);

                            y += GetNewLineSpace(g) / 2;
                            g.DrawLine(new System.Drawing.Pen(System.Drawing.Brushes.Black), new Point(0, (int)y), new Point(270, (int)y));

                            printedLines.TotalSection.BalanceDue = true;
                        }

                        // The tax summary opens with "This amount includes" when there is tax,
                        // when the summarised levy list has entries, or on a Malawi device.
                        if (pData.TranTotals.InvTax != 0 || (pData.TranTotals.SummarisedLevyList != null && pData.TranTotals.SummarisedLevyList.Count > 0 || pData.ESDDeviceID == 10))
                        {
                            if (printedLines.TotalSection.AmountIncludes == false)
                            {
                                PrintLine("This amount includes", mFormatNear, g, ref y, 0, 1);
                                printedLines.TotalSection.AmountIncludes = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }

                            // For Malawi, print all tax categories on docket
                            if (pData.ESDDeviceID == 10)
                            {
                                if (printedLines.TotalSection.TotInvTax == false)
                                {
                                    // For Malawi, transactions are joined to their tax by Tax1ID,
                                    // left-joined to any levy rows whose source is that
                                    // transaction, and grouped by ESD tax category code. Within a
                                    // group, each transaction is counted once by grouping on its
                                    // ID, so its tax is summed once even when several levies
                                    // repeat it in the join. Its amount is reduced by those
                                    // levies. Example: an item of 100.00 with tax 14.00 and levies
                                    // of 5.00 and 3.00 adds 92.00 to Amount and 14.00 to Tax.
                                    var taxData = pData.Transactions
                                        .Join(pData.Taxes, transaction => transaction.Tax1ID, tax => tax.mTaxID, (transaction, tax) => new { transaction, tax })
                                        .GroupJoin(pData.Transactions, a => a.transaction.TransactionID, levy => levy.LevySource_TransactionID, (a, levies) => new { a, levies })
                                        .SelectMany(a => a.levies.DefaultIfEmpty(), (a, levy) => new { a, levy })
                                        .GroupBy(x => x.a.a.tax.mESDTaxCategoryCode, x => new { x.a.a.transaction, x.a.a.tax, x.levy })
                                        .Select((g1) => new
                                        {
                                            TaxCode = g1.Key
                                            ,
                                            TaxName = g1.First().tax.mName
                                            ,
                                            Percentage = g1.First().tax.mPercentage
                                            ,
                                            Tax = g1.GroupBy(x => x.transaction.TransactionID).Sum(tx => tx.First().transaction.Tax1)
                                            ,
                                            Amount = g1.GroupBy(x => x.transaction.TransactionID).Sum(tx => tx.First().transaction.Amount - tx.Sum(x => x.levy == null ? 0 : x.levy.Amount))
                                        }
                                        )
                                        ;

                                    // Print Tax Line items
                                    foreach (var itaxData in taxData)
                                    {
                                        // Each category line shows "CODE (10%)" on the left and
                                        // the amount with its tax in brackets on the right. Only
                                        // the amount is converted to foreign currency; the tax
                                        // figure stays as stored.
                                        PrintTotal(itaxData.TaxCode + " (" + itaxData.Percentage + "%)", string.Concat((isForeignCurrency ? foreignCurrencySymbol : currencySymbol), (isForeignCurrency ? itaxData.Amount * foreignCurrencyExchangeRate : itaxData.Amount).ToString("0.00"), " (", itaxData.Tax.ToString("0.00"), ")"), g, ref y);
                                        if (y + columnHeight > rightMargin)
                                        {
                                            args.HasMorePages = true;
                                            return;
                                        }
                                    }

                                    // Print Levy Line items
                                    var levyData = pData.Transactions
                                    .Join(pData.Levies, transaction => transaction.LevyID, levy => levy.mLevyID, (transaction, levy) => new { transaction, levy })
                                    .GroupBy(a => a.levy, (a) => a.transaction)
                                    .Select(g1 => new
                                    {
                                        TaxCode = g1.Key.mESDTaxCategoryCode
                                        ,
                                        TaxName = g1.Key.mName
                                        ,
                                        LevyAmountType = g1.Key.mAmountType
                                        ,
                                        LevyAmountTypeValue = g1.Key.mAmount
                                        ,
                                        TaxAmount = g1.Sum(transaction => transaction.Tax1)
                                        ,
                                        Amount = g1.Sum(transaction => transaction.Amount)
                                    })
                                    ;
                                    // Levy lines come from joining transactions to cached levies
                                    // by LevyID and grouping by levy, which sums tax and amount
                                    // per levy.
                                    foreach (var ilevyData in levyData)
                                    {
                                        var currencyStr = (isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString();
                                        var amountStr = (isForeignCurrency ? ilevyData.Amount * foreignCurrencyExchangeRate : ilevyData.Amount).ToString("0.00");

                                        string levyAmountTypeVal = string.Empty;
                                        // The label shows the levy rate. A percentage levy of 2
                                        // gives "CODE (2 %)". A fixed levy shows the summed amount
                                        // with the currency symbol, the same figure as the
                                        // right-hand value.
                                        if (ilevyData.LevyAmountType == LevyAmountTypes.Percentage)
                                        {
                                            levyAmountTypeVal = string.Format("{0} %", ilevyData.LevyAmountTypeValue);
                                        }
                                        else if (ilevyData.LevyAmountType == LevyAmountTypes.Fixed)
                                        {
                                            levyAmountTypeVal = string.Concat(currencyStr, amountStr);
                                        }
                                        PrintTotal(ilevyData.TaxCode + " (" + levyAmountTypeVal + ")", string.Concat(currencyStr, amountStr, " (", ilevyData.TaxAmount.ToString("0.00"), ")"), g, ref y);
                                        if (y + columnHeight > rightMargin)
                                        {
                                            args.HasMorePages = true;
                                            return;
                                        }
                                    }
                                    // TotInvTax is set only after every category line and levy
                                    // line has been drawn.
                                    printedLines.TotalSection.TotInvTax = true;
                                }
                            }
                            else
                            {
                                // Print the default tax line item
                                if (pData.TranTotals.InvTax != 0 && printedLines.TotalSection.TotInvTax == false)
                                {
                                    // On other devices a single tax line shows the default tax
                                    // name with the total tax in brackets, for example "VAT
                                    // (S14.00)", with a blank right-hand value.
                                    PrintTotal(pData.DefaultTaxName + " (" + (isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString() + (isForeignCurrency ? pData.TranTotals.InvTax * foreignCurrencyExchangeRate : pData.TranTotals.InvTax).ToString("0.00") + ")", " ", g, ref y);
                                    printedLines.TotalSection.TotInvTax = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }

                                if (pData.TranTotals.SummarisedLevyList != null)
                                {
                                    if (pData.TranTotals.SummarisedLevyList.Count > 0 && pData.ESDDeviceID != 10)
                                    {
                                        if (printedLines.TotalSection.PrintedLevies == null)
                                        {
                                            // PrintedLevies is created on first use. It holds the
                                            // levy IDs already printed, so a page break does not
                                            // repeat them and a second row with the same levy ID
                                            // is not printed.
                                            printedLines.TotalSection.PrintedLevies = new List<int>();
                                        }

                                        foreach (var levy in pData.TranTotals.SummarisedLevyList)
                                        {
                                            if (!(printedLines.TotalSection.PrintedLevies.Contains(levy.LevyID)))
                                            {
                                                // Each summarised levy prints with its Comments as
                                                // the label and its amount, converted in foreign
                                                // mode.
                                                PrintTotal(levy.Comments, string.Concat((isForeignCurrency ? foreignCurrencySymbol : currencySymbol).ToString(), (isForeignCurrency ? levy.Amount * foreignCurrencyExchangeRate : levy.Amount).ToString("0.00")), g, ref y);
                                                printedLines.TotalSection.PrintedLevies.Add(levy.LevyID);

                                                // If we are going over page bounds, hand the rest of the job to a new page.
                                                if (y + columnHeight > rightMargin)
                                                {
                                                    args.HasMorePages = true;
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // If we are going over page bounds, hand the rest of the job to a new page.
                            if (y + columnHeight > rightMargin)
                            {
                                args.HasMorePages = true;
                                return;
                            }
                        }

                        // If we are going over page bounds, hand the rest of the job to a new page.
                        if (y + columnHeight > rightMargin)
                        {
                            args.HasMorePages = true;
                            return;
                        }

                        // Print the change
                        if (pData.TranTotals.InvChange > 0)
                        {
                            if (printedLines.TotalSection.Change == false)
                            {
                                // Change is always shown with the venue's own currency symbol and
                                // amount, without foreign conversion, and only when it is above
                                // zero.
                                PrintTotal("Change", string.Concat(pData.ActiveVenue.CurrencySymbol, pData.TranTotals.InvChange.ToString("0.00")), g, ref y);
                                printedLines.TotalSection.Change = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }
                        }

                        // Spacer
                        y += newlineSpace;

                        // If we are going over page bounds, hand the rest of the job to a new page.
                        if (y + columnHeight > rightMargin)
                        {
                            args.HasMorePages = true;
                            return;
                        }

                        // Footer
                        if (!printedLines.FooterSection.Footer)
                        {
                            // Footer blanks are left out of detailed dockets. The gratuity and
                            // total blanks depend on the terminal's gratuity setting for invoices
                            // or for pro formas.
                            if (!pData.TranDetail)
                            {
                                if (ShouldBeOnDocket(pData.InvoiceID, pData.POSTerminal, true))
                                {
                                    // One specific venue ID gets separate waiter and kitchen
                                    // gratuity blanks instead of a single gratuity blank.
                                    if (pData.ActiveVenue.VenueID == 15693)
                                    {
                                        if (!printedLines.FooterSection.GratuityWaiter)
                                        {
                                            // The value is a run of underscores, which leaves a
                                            // blank line after the label.
                                            PrintTotal("Gratuity Waiter ", string.Empty.PadRight(21, '_'), g, ref y, 2);
                                            printedLines.FooterSection.GratuityWaiter = true;

                                            // If we are going over page bounds, hand the rest of the job to a new page.
                                            if (y + columnHeight > rightMargin)
                                            {
                                                args.HasMorePages = true;
                                                return;
                                            }
                                        }

                                        if (!printedLines.FooterSection.GratuityKitchen)
                                        {
                                            PrintTotal("Gratuity Kitchen ", string.Empty.PadRight(20, '_'), g, ref y, 2);
                                            printedLines.FooterSection.GratuityKitchen = true;

                                            // If we are going over page bounds, hand the rest of the job to a new page.
                                            if (y + columnHeight > rightMargin)
                                            {
                                                args.HasMorePages = true;
                                                return;
                                            }
                                        }
                                    }
                                    else if (!printedLines.FooterSection.Gratuity)
                                    {
                                        PrintTotal("Gratuity ", string.Empty.PadRight(27, '_'), g, ref y, 2);
                                        printedLines.FooterSection.Gratuity = true;

                                        // If we are going over page bounds, hand the rest of the job to a new page.
                                        if (y + columnHeight > rightMargin)
                                        {
                                            args.HasMorePages = true;
                                            return;
                                        }
                                    }

                                    if (!printedLines.FooterSection.Total)
                                    {
                                        // The Total blank follows whichever gratuity blanks were
                                        // printed.
                                        PrintTotal("Total ", string.Empty.PadRight(29, '_'), g, ref y, 2);
                                        printedLines.FooterSection.Total = true;

                                        // If we are going over page bounds, hand the rest of the job to a new page.
                                        if (y + columnHeight > rightMargin)
                                        {
                                            args.HasMorePages = true;
                                            return;
                                        }
                                    }
                                }

                                // Two further venue IDs each add one extra blank: Name & Surname
                                // for one, Guest Name for the other.
                                if (pData.ActiveVenue.VenueID == 15799 && !printedLines.FooterSection.NameAndSurname)
                                {
                                    PrintTotal("Name & Surname ", string.Empty.PadRight(19, '_'), g, ref y, 2);
                                    printedLines.FooterSection.NameAndSurname = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }

                                if (pData.ActiveVenue.VenueID == 17900 && !printedLines.FooterSection.GuestName)
                                {
                                    PrintTotal("Guest Name ", string.Empty.PadRight(23, '_'), g, ref y, 2);
                                    printedLines.FooterSection.GuestName = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }

                                // The Room Number blank appears whenever the reservation system is
                                // not excluded, even when the docket carries no room name.
                                if (pData.ExcludeResSystem == false && !printedLines.FooterSection.RoomNumber)
                                {
                                    PrintTotal("Room Number ", string.Empty.PadRight(21, '_'), g, ref y, 2);
                                    printedLines.FooterSection.RoomNumber = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }

                                // The signature blank follows the terminal's signature setting for
                                // invoices or for pro formas.
                                if (ShouldBeOnDocket(pData.InvoiceID, pData.POSTerminal, false) && !printedLines.FooterSection.Signature)
                                {
                                    PrintTotal("Signature ", string.Empty.PadRight(25, '_'), g, ref y, 2);
                                    printedLines.FooterSection.Signature = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }

                                // An invoice with a terminal invoice footer prints that message
                                // centred. In every other case, including an invoice with no
                                // invoice footer, the pro-forma footer prints if the terminal has
                                // one.
                                if (pData.InvoiceID > 0 && !string.IsNullOrEmpty(pData.POSTerminal.FooterInvoice) && !printedLines.FooterSection.InvoiceMsg)
                                {
                                    PrintLine(pData.POSTerminal.FooterInvoice, mFormatCenter, g, ref y);
                                    printedLines.FooterSection.InvoiceMsg = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(pData.POSTerminal.FooterProForma) && !printedLines.FooterSection.ProFormaMsg)
                                {
                                    PrintLine(pData.POSTerminal.FooterProForma, mFormatCenter, g, ref y);
                                    printedLines.FooterSection.ProFormaMsg = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }

                                if (!printedLines.FooterSection.DeliverySpecialRequirements)
                                {
                                    var delivery = pData.PosDelivery;
                                    if (pData.PosTab.TableTypeID == 4 && delivery != null)
                                    {
                                        // For delivery tables the special requirements of the
                                        // delivery are printed. The flag is set either way, so
                                        // this check runs only once.
                                        PrintLine(delivery.SpecialRequirements, mFormatNear, g, ref y, 2);
                                    }
                                    printedLines.FooterSection.DeliverySpecialRequirements = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }
                            }

                            // The footer flag marks the whole block as done, including for
                            // detailed dockets that skipped its contents.
                            printedLines.FooterSection.Footer = true;
                        }

                        // If we are going over page bounds, hand the rest of the job to a new page.
                        if (y + columnHeight > rightMargin)
                        {
                            args.HasMorePages = true;
                            return;
                        }

                        // Buyer Details
                        if (!string.IsNullOrEmpty(pData.PosTab.BuyerRegName) || pData.ESDDeviceID == 11
                            || pData.ESDDeviceID == 10 // Malawi
                            )
                        {
                            // Buyer details appear when the table has a registered buyer name or
                            // the ESD device is 11 or 10. Each field takes one row, with its label
                            // on the left and its value on the right.
                            if (printedLines.BuyerDetailsSection.BuyerDetails == false)
                            {
                                int height = (int)MeasureHeight("BUYER DETAILS", mFont, g);
                                var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, height);
                                g.DrawString("BUYER DETAILS", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                y = rectangleBuyerDetails.Bottom;
                                printedLines.BuyerDetailsSection.BuyerDetails = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }

                            if (printedLines.BuyerDetailsSection.BuyerTPIN == false)
                            {
                                int height;
                                Rectangle rectangleBuyerDetails;
                                // Device 11 labels the buyer number according to BuyerTPINSource:
                                // 1 and 6 give TIN, 2 gives Driving Lic., 3 Voters No., 4 Passport
                                // and 5 NID. Any other source leaves the label empty. Other
                                // devices label the number TPIN.
                                if (pData.ESDDeviceID == 11)
                                {
                                    var hdrTin = string.Empty;
                                    if (pData.PosTab.BuyerTPINSource == 1)
                                    {
                                        hdrTin = "TIN";
                                    }
                                    else if (pData.PosTab.BuyerTPINSource == 2)
                                    {
                                        hdrTin = "Driving Lic.";
                                    }
                                    else if (pData.PosTab.BuyerTPINSource == 3)
                                    {
                                        hdrTin = "Voters No.";
                                    }
                                    else if (pData.PosTab.BuyerTPINSource == 4)
                                    {
                                        hdrTin = "Passport";
                                    }
                                    else if (pData.PosTab.BuyerTPINSource == 5)
                                    {
                                        hdrTin = "NID";
                                    }
                                    else if (pData.PosTab.BuyerTPINSource == 6)
                                    {
                                        hdrTin = "TIN";
                                    }
                                    height = (int)MeasureHeight(hdrTin, mFont, g);
                                    rectangleBuyerDetails = new Rectangle(0, (int)y, 270, height);
                                    g.DrawString(hdrTin, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                }
                                else
                                {
                                    height = (int)MeasureHeight("TPIN", mFont, g);
                                    rectangleBuyerDetails = new Rectangle(0, (int)y, 270, height);
                                    g.DrawString("TPIN", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                }
                                // The value is drawn right-aligned in a full-width rectangle on
                                // the same row. y then moves to the bottom of whichever rectangle
                                // was drawn last.
                                if (!string.IsNullOrEmpty(pData.PosTab.BuyerTPIN))
                                {
                                    height = (int)MeasureHeight(pData.PosTab.BuyerTPIN, mFont, g);
                                    rectangleBuyerDetails = new Rectangle(0, (int)y, 270, height);
                                    g.DrawString(pData.PosTab.BuyerTPIN, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                }
                                y = rectangleBuyerDetails.Bottom;
                                printedLines.BuyerDetailsSection.BuyerTPIN = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }

                            if (printedLines.BuyerDetailsSection.BuyerLPONumber == false)
                            {
                                // The LPO number row exists only for devices 2, 9 and 4. For the
                                // other devices its flag stays false, and the check is simply made
                                // again on any later page.
                                if (pData.ESDDeviceID == 2 || pData.ESDDeviceID == 9 || pData.ESDDeviceID == 4)
                                {
                                    int height = (int)MeasureHeight("LPO Number", mFont, g);
                                    var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, height);
                                    g.DrawString("LPO Number", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                    if (!string.IsNullOrEmpty(pData.PosTab.BuyerLPONumber))
                                    {
                                        height = (int)MeasureHeight(pData.PosTab.BuyerLPONumber, mFont, g);
                                        rectangleBuyerDetails = new Rectangle(0, (int)y, 270, height);
                                        g.DrawString(pData.PosTab.BuyerLPONumber, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                    }
                                    y = rectangleBuyerDetails.Bottom;
                                    printedLines.BuyerDetailsSection.BuyerLPONumber = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }
                            }

                            if (printedLines.BuyerDetailsSection.BuyerRegName == false)
                            {
                                int height = (int)MeasureHeight("Registered Name", mFont, g);
                                var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, height);
                                g.DrawString("Registered Name", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                if (!string.IsNullOrEmpty(pData.PosTab.BuyerRegName))
                                {
                                    // Registered names go in a box 140 units wide starting at x
                                    // 130, so they can wrap beside the label. The height is
                                    // measured with 20 leading spaces added to the text, and y
                                    // moves to the bottom of the box, so a wrapped value pushes
                                    // later rows down.
                                    height = (int)MeasureHeight(string.Empty.PadRight(20) + pData.PosTab.BuyerRegName, mFont, g);
                                    rectangleBuyerDetails = new Rectangle(130, (int)y, 140, height);
                                    g.DrawString(pData.PosTab.BuyerRegName, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                }
                                y = rectangleBuyerDetails.Bottom;
                                printedLines.BuyerDetailsSection.BuyerRegName = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }

                            if (printedLines.BuyerDetailsSection.BuyerTaxAccName == false)
                            {
                                int height = (int)MeasureHeight("Tax Account Name", mFont, g);
                                var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, height);
                                // The tax account name and address rows check for space before
                                // drawing, so they move to a new page whole.
                                if (rectangleBuyerDetails.Bottom + height > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                                g.DrawString("Tax Account Name", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                if (!string.IsNullOrEmpty(pData.PosTab.BuyerTaxAccName))
                                {
                                    height = (int)MeasureHeight(string.Empty.PadRight(20) + pData.PosTab.BuyerTaxAccName, mFont, g);
                                    rectangleBuyerDetails = new Rectangle(130, (int)y, 140, height);
                                    g.DrawString(pData.PosTab.BuyerTaxAccName, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                }
                                y = rectangleBuyerDetails.Bottom;
                                printedLines.BuyerDetailsSection.BuyerTaxAccName = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }

                            if (printedLines.BuyerDetailsSection.BuyerAddress == false)
                            {
                                int height = (int)MeasureHeight("Buyer Address", mFont, g);
                                var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, height);
                                if (rectangleBuyerDetails.Bottom + height > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                                g.DrawString("Buyer Address", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                if (!string.IsNullOrEmpty(pData.PosTab.BuyerAddress))
                                {
                                    height = (int)MeasureHeight(string.Empty.PadRight(20) + pData.PosTab.BuyerAddress, mFont, g);
                                    rectangleBuyerDetails = new Rectangle(130, (int)y, 140, height);
                                    g.DrawString(pData.PosTab.BuyerAddress, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                }
                                // The address row leaves an extra gap, equal to the height of the
                                // value, below the box.
                                y = rectangleBuyerDetails.Bottom + height;
                                printedLines.BuyerDetailsSection.BuyerAddress = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }
                        }

                        //Print ESD QR Code
                        if (printedLines.ESDQRCode == false)
                        {
                            // The fiscal QR code is rebuilt from the bytes stored by
                            // GetDocketSlipData. If it would cross the bottom edge, the page ends
                            // and the code is tried again on the next page. Errors are logged and
                            // the flag is still set, so a failing image is not retried.
                            if (pData.ESDQRCode != null && pData.ESDQRCode.Length > 0)
                            {
                                try
                                {
                                    var qrCode = convertToBitmap(pData.ESDQRCode);
                                    if (qrCode != null)
                                    {
                                        if (y + qrCode.Height > rightMargin)
                                        {
                                            args.HasMorePages = true;
                                            return;
                                        }
                                        DrawPosImage(g, qrCode, ref y);
                                        y += newlineSpace;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    CustomLogger.CreateLog(pData.ActiveVenue.VenueID, LordaliaLogType.RunTimeExceptions, "Could not get ESD QR Code", ex);
                                }
                            }
                            printedLines.ESDQRCode = true;
                        }

                        // If we are going over page bounds, hand the rest of the job to a new page.
                        if (y + columnHeight > rightMargin)
                        {
                            args.HasMorePages = true;
                            return;
                        }

                        // The fiscal block prints only for invoices. On a deleted-items view,
                        // InvoiceID may have been taken from a transaction by printHeader, which
                        // runs before this section.
                        if (pData.InvoiceID > 0)
                        {
                            switch (pData.ESDDeviceID)
                            {
                                case 2:
                                    if (!printedLines.ReturnDetailsSection.ReturnDetails)
                                    {
                                        // Device 2 prints a heading: "Return Details" when the
                                        // table is a credit note linked to an original table
                                        // (CNOrigPosTabID above zero), and "Invoice Details"
                                        // otherwise.
                                        var detailsHeader = pData.PosTab.CNOrigPosTabID <= 0 ? "Invoice Details" : "Return Details";
                                        var detailsHeaderHeight = (int)MeasureHeight(detailsHeader, mFont, g);
                                        var rectangleDetailsHeader = new Rectangle(0, (int)y, 270, detailsHeaderHeight);
                                        g.DrawString(detailsHeader, mFont, System.Drawing.Brushes.Black, rectangleDetailsHeader, mFormatNear);
                                        y = rectangleDetailsHeader.Bottom;
                                        printedLines.ReturnDetailsSection.ReturnDetails = true;

                                        // If we are going over page bounds, hand the rest of the job to a new page.
                                        if (y + columnHeight > rightMargin)
                                        {
                                            args.HasMorePages = true;
                                            return;
                                        }
                                    }
                                    break;
                                case 4:
                                    // Device 4 prints the verification code and the FDN, each as a
                                    // label with a right-aligned value, moving down one fixed line
                                    // space per row.
                                    if (!printedLines.ESDInvoiceCode)
                                    {
                                        var legalInfoLblHeight = (int)MeasureHeight($"Verification Code", mFont, g);
                                        var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString($"Verification Code", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                        if (!string.IsNullOrEmpty(pData.ESDInvoiceCode))
                                        {
                                            legalInfoLblHeight = (int)MeasureHeight($"{pData.ESDInvoiceCode}", mFont, g);
                                            rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                            g.DrawString($"{pData.ESDInvoiceCode}", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                        }
                                        y += newlineSpace;
                                        printedLines.ESDInvoiceCode = true;
                                    }

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }

                                    if (!printedLines.ESDInvoiceNumber)
                                    {
                                        var legalInfoLblHeight = (int)MeasureHeight($"FDN", mFont, g);
                                        var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString($"FDN", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                        if (!string.IsNullOrEmpty(pData.ESDInvoiceNumber))
                                        {
                                            legalInfoLblHeight = (int)MeasureHeight($"{pData.ESDInvoiceNumber}", mFont, g);
                                            rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                            g.DrawString($"{pData.ESDInvoiceNumber}", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                        }
                                        y += newlineSpace;
                                        printedLines.ESDInvoiceNumber = true;
                                    }

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                    break;
                                // Device 5 prints the verification code, the fiscal day (the
                                // stored ESD invoice date), the device ID (the registration ID)
                                // and the invoice number. It then adds two fixed lines telling the
                                // reader where to verify the receipt manually.
                                case 5:
                                        //Print labels
                                    if (!printedLines.ESDInvoiceCode)
                                    {
                                        var legalInfoLblHeight = (int)MeasureHeight($"Verification Code:", mFont, g);
                                        var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString($"Verification Code:", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                        if (!string.IsNullOrEmpty(pData.ESDInvoiceCode))
                                        {
                                            legalInfoLblHeight = (int)MeasureHeight($"{pData.ESDInvoiceCode}", mFont, g);
                                            rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                            g.DrawString($"{pData.ESDInvoiceCode}", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                        }
                                        y += newlineSpace;
                                        printedLines.ESDInvoiceCode = true;
                                    }

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }

                                    if (!printedLines.ESDFiscalDay)
                                    {
                                        var legalInfoLblHeight = (int)MeasureHeight("Fiscal Day:", mFont, g);
                                        var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString("Fiscal Day:", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                        if (!string.IsNullOrEmpty(pData.ESDInvoiceDate))
                                        {
                                            legalInfoLblHeight = (int)MeasureHeight(pData.ESDInvoiceDate, mFont, g);
                                            rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                            g.DrawString(pData.ESDInvoiceDate, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                        }
                                        y += newlineSpace;
                                        printedLines.ESDFiscalDay = true;
                                    }

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }

                                    if (!printedLines.ESDRegID)
                                    {
                                        var legalInfoLblHeight = (int)MeasureHeight("Device ID:", mFont, g);
                                        var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString("Device ID:", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                        if (!string.IsNullOrEmpty(pData.ESDRegID))
                                        {
                                            legalInfoLblHeight = (int)MeasureHeight(pData.ESDRegID, mFont, g);
                                            rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                            g.DrawString(pData.ESDRegID, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                        }
                                        y += newlineSpace;
                                        printedLines.ESDRegID = true;
                                    }

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }

                                    if (!printedLines.ESDInvoiceNumber)
                                    {
                                        var legalInfoLblHeight = (int)MeasureHeight("Invoice Number:", mFont, g);
                                        var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString("Invoice Number:", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                        if (!string.IsNullOrEmpty(pData.ESDInvoiceNumber))
                                        {
                                            legalInfoLblHeight = (int)MeasureHeight(pData.ESDInvoiceNumber, mFont, g);
                                            rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                            g.DrawString(pData.ESDInvoiceNumber, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                        }
                                        y += newlineSpace;
                                        printedLines.ESDInvoiceNumber = true;
                                    }

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }

                                    var legalInfoLblHeight1 = (int)MeasureHeight("Verify this receipt manually at", mFont, g);
                                    var rectangleBuyerDetails1 = new Rectangle(0, (int)y, 270, legalInfoLblHeight1);
                                    g.DrawString("Verify this receipt manually at", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails1, mFormatNear);
                                    y += newlineSpace;

                                    legalInfoLblHeight1 = (int)MeasureHeight("https://fdms.zimra.co.zw", mFont, g);
                                    rectangleBuyerDetails1 = new Rectangle(0, (int)y, 270, legalInfoLblHeight1);
                                    g.DrawString("https://fdms.zimra.co.zw", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails1, mFormatNear);
                                    y += newlineSpace;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                    break;
                            // Device 9 prints the ESD signature (the stored invoice code), the
                            // fiscal day and the invoice number.
                            case 9:
                                    //Print labels
                                if (!printedLines.ESDInvoiceCode)
                                {
                                    var legalInfoLblHeight = (int)MeasureHeight($"ESD Signature:", mFont, g);
                                    var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                    g.DrawString($"ESD Signature:", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                    if (!string.IsNullOrEmpty(pData.ESDInvoiceCode))
                                    {
                                        legalInfoLblHeight = (int)MeasureHeight($"{pData.ESDInvoiceCode}", mFont, g);
                                        rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString($"{pData.ESDInvoiceCode}", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                    }
                                    y += newlineSpace;
                                    printedLines.ESDInvoiceCode = true;
                                }

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }

                                if (!printedLines.ESDFiscalDay)
                                {
                                    var legalInfoLblHeight = (int)MeasureHeight("Fiscal Day:", mFont, g);
                                    var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                    g.DrawString("Fiscal Day:", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                    if (!string.IsNullOrEmpty(pData.ESDInvoiceDate))
                                    {
                                        legalInfoLblHeight = (int)MeasureHeight(pData.ESDInvoiceDate, mFont, g);
                                        rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString(pData.ESDInvoiceDate, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                    }
                                    y += newlineSpace;
                                    printedLines.ESDFiscalDay = true;
                                }

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }

                                if (!printedLines.ESDInvoiceNumber)
                                {
                                    var legalInfoLblHeight = (int)MeasureHeight("Invoice Number:", mFont, g);
                                    var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                    g.DrawString("Invoice Number:", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                    if (!string.IsNullOrEmpty(pData.ESDInvoiceNumber))
                                    {
                                        legalInfoLblHeight = (int)MeasureHeight(pData.ESDInvoiceNumber, mFont, g);
                                        rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString(pData.ESDInvoiceNumber, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                    }
                                    y += newlineSpace;
                                    printedLines.ESDInvoiceNumber = true;
                                }

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                                break;
                            // Device 10 prints only the fiscal invoice number, which
                            // GetDocketSlipData took from the FiscalCode of the invoice.
                            case 10: //Malawi
                                    //Print labels
                                if (!printedLines.ESDInvoiceCode)
                                {
                                    var legalInfoLblHeight = (int)MeasureHeight($"Fiscal Invoice No.:", mFont, g);
                                    var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                    g.DrawString($"Fiscal Invoice No.:", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                    if (!string.IsNullOrEmpty(pData.ESDInvoiceCode))
                                    {
                                        legalInfoLblHeight = (int)MeasureHeight($"{pData.ESDInvoiceCode}", mFont, g);
                                        rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString($"{pData.ESDInvoiceCode}", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                    }
                                    y += newlineSpace;
                                    printedLines.ESDInvoiceCode = true;
                                }
                                break;
                            }

                            // The original invoice code and number print only when they are
                            // non-empty, and GetDocketSlipData fills them only for device 2.
                            if (!printedLines.ReturnDetailsSection.OrigInvCode)
                            {
                                if (!string.IsNullOrEmpty(pData.ReturnDetails.OrigInvCode))
                                {
                                    var legalInfoLblHeight = (int)MeasureHeight($"Original Invoice Code:", mFont, g);
                                    var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                    g.DrawString($"Original Invoice Code:", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                    if (!string.IsNullOrEmpty(pData.ReturnDetails.OrigInvCode))
                                    {
                                        legalInfoLblHeight = (int)MeasureHeight($"{pData.ReturnDetails.OrigInvCode}", mFont, g);
                                        rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString($"{pData.ReturnDetails.OrigInvCode}", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                    }
                                    y = rectangleBuyerDetails.Bottom;
                                    printedLines.ReturnDetailsSection.OrigInvCode = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }
                            }

                            if (!printedLines.ReturnDetailsSection.OrigInvNumber)
                            {
                                if (!string.IsNullOrEmpty(pData.ReturnDetails.OrigInvNumber))
                                {
                                    var legalInfoLblHeight = (int)MeasureHeight($"Original Invoice Number:", mFont, g);
                                    var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                    g.DrawString($"Original Invoice Number:", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                    if (!string.IsNullOrEmpty(pData.ReturnDetails.OrigInvNumber))
                                    {
                                        legalInfoLblHeight = (int)MeasureHeight($"{pData.ReturnDetails.OrigInvNumber}", mFont, g);
                                        rectangleBuyerDetails = new Rectangle(0, (int)y, 270, legalInfoLblHeight);
                                        g.DrawString($"{pData.ReturnDetails.OrigInvNumber}", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                    }
                                    y = rectangleBuyerDetails.Bottom;
                                    printedLines.ReturnDetailsSection.OrigInvNumber = true;

                                    // If we are going over page bounds, hand the rest of the job to a new page.
                                    if (y + columnHeight > rightMargin)
                                    {
                                        args.HasMorePages = true;
                                        return;
                                    }
                                }
                            }

                            // The return reason row needs a credit-note table. The reason is
                            // measured with 60 leading spaces and drawn in the box 140 units wide,
                            // and y then moves down by one extra box height.
                            if (printedLines.ReturnDetailsSection.Reason == false && pData.PosTab.CNOrigPosTabID > 0)
                            {
                                int height = (int)MeasureHeight("Return Reason", mFont, g);
                                var rectangleBuyerDetails = new Rectangle(0, (int)y, 270, height);
                                g.DrawString("Return Reason", mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatNear);
                                if (!string.IsNullOrEmpty(pData.ReturnDetails.Reason))
                                {
                                    height = (int)MeasureHeight(string.Empty.PadRight(60) + pData.ReturnDetails.Reason, mFont, g);
                                    rectangleBuyerDetails = new Rectangle(130, (int)y, 140, height);
                                    g.DrawString(pData.ReturnDetails.Reason, mFont, System.Drawing.Brushes.Black, rectangleBuyerDetails, mFormatFar);
                                }
                                y = rectangleBuyerDetails.Bottom + height;
                                printedLines.ReturnDetailsSection.Reason = true;

                                // If we are going over page bounds, hand the rest of the job to a new page.
                                if (y + columnHeight > rightMargin)
                                {
                                    args.HasMorePages = true;
                                    return;
                                }
                            }
                        }

                        // If we are going over page bounds, hand the rest of the job to a new page.
                        if (y + columnHeight > rightMargin)
                        {
                            args.HasMorePages = true;
                            return;
                        }

                        // Print myZapper QR Code
                        if (printedLines.QRCode == false)
                        {
                            // The payment QR code prints only when there is a site ID and a
                            // positive footer balance, the same condition under which
                            // GetDocketSlipData requested it. Failures are logged and the flag is
                            // set anyway.
                            if (pData.SiteID > 0 && pData.FooterBalDue > 0)
                            {
                                try
                                {
                                    var qrCode = convertToBitmap(pData.ZapperQRCode);
                                    if (qrCode != null)
                                    {
                                        if (y + qrCode.Height > rightMargin)
                                        {
                                            args.HasMorePages = true;
                                            return;
                                        }
                                        DrawPosImage(g, qrCode, ref y);
                                        y += newlineSpace;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    CustomLogger.CreateLog(pData.ActiveVenue.VenueID, LordaliaLogType.RunTimeExceptions, "Could not print Zapper QR Code on docket", ex);
                                }
                            }
                            printedLines.QRCode = true;
                        }

                        // If we are going over page bounds, hand the rest of the job to a new page.
                        if (y + columnHeight > rightMargin)
                        {
                            args.HasMorePages = true;
                            return;
                        }

                        // The banner follows only after the QR step is done and QR bytes exist. It
                        // is read from ZapperBanner.bmp in the application's base directory,
                        // scaled to 100 by 100 through resizeImage, and skipped when the file is
                        // missing.
                        if (printedLines.QRCode && pData.SiteID > 0 && pData.ZapperQRCode != null && pData.ZapperQRCode.Length > 0 && pData.FooterBalDue > 0)
                        {
                            if (printedLines.ZapperBanner == false)
                            {
                                var zbannerPath = AppDomain.CurrentDomain.BaseDirectory + "\\" + "ZapperBanner.bmp";
                                if (System.IO.File.Exists(zbannerPath))
                                {
                                    var zapBannerIm = System.Drawing.Image.FromFile(zbannerPath);
                                    if (zapBannerIm != null)
                                    {
                                        if (y + zapBannerIm.Height > rightMargin)
                                        {
                                            args.HasMorePages = true;
                                            return;
                                        }
                                        DrawPosImage(g, resizeImage(zapBannerIm, 100, 100, pData.ActiveVenue.VenueID), ref y);
                                        y += newlineSpace;
                                    }
                                }
                                printedLines.ZapperBanner = true;
                            }
                        }

                        // If we are going over page bounds, hand the rest of the job to a new page.
                        if (y + columnHeight > rightMargin)
                        {
                            args.HasMorePages = true;
                            return;
                        }

                        // Print Powered by Lordalia.
                        y += newlineSpace;
                        var poweredBy = "-- Powered by Lordalia --";
                        // The closing line is drawn on the last page only, after every section has
                        // been flagged as done.
                        PrintLine(poweredBy, mFormatCenter, g, ref y);

                        // Setting HasMorePages to false ends the job, so the handler is not called
                        // again.
                        args.HasMorePages = false; //No More Pages
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures while setting up the document are logged and an empty PrintDocument is
                // returned, so the caller still receives an object.
                CustomLogger.CreateLog(pData.ActiveVenue.VenueID, LordaliaLogType.RunTimeExceptions, "Could not GetPrintDocument", ex);
                return new System.Drawing.Printing.PrintDocument();
            }

            return printDocument;

        }

        #endregion

        /// <summary>
        /// Rebuilds a Bitmap from the stored image bytes. The stream is disposed when the method
        /// returns.
        /// </summary>
        private static System.Drawing.Bitmap convertToBitmap(byte[] pImageBytes)
        {
            using (var ms = new System.IO.MemoryStream(pImageBytes))
            {
                return new System.Drawing.Bitmap(ms);
            }
        }

        /// <summary>
        /// Redraws the image into a new bitmap of pWidth by pHeight, stretching it to that size
        /// with high-quality settings and the source resolution. A null image comes back as null,
        /// and on any exception the original image is returned unchanged.
        /// </summary>
        private static System.Drawing.Image resizeImage(System.Drawing.Image pImage, int pWidth, int pHeight, int pVenueID)
        {
            try
            {
                var destRect = new System.Drawing.Rectangle(0, 0, pWidth, pHeight); // logo size
                using (Bitmap destBitmap = new Bitmap(pWidth, pHeight))
                {
                    if (pImage == null)
                    {
                        return pImage;
                    }
                    destBitmap.SetResolution(pImage.HorizontalResolution, pImage.VerticalResolution);
                    // desired resolution
                    using (var gr = System.Drawing.Graphics.FromImage(destBitmap))
                    {
                        gr.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                        gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        using (System.Drawing.Imaging.ImageAttributes wrapMode = new System.Drawing.Imaging.ImageAttributes())
                        {
                            wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                            // to reduce border artifacts
                            gr.DrawImage(pImage, destRect, 0, 0, pImage.Width, pImage.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                        }
                    }
                    // A clone is returned because destBitmap is disposed when its using block
                    // ends.
                    return (System.Drawing.Image)destBitmap.Clone();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, default(LordaliaLogType), "", ex);
                return pImage;
            }
        }

        /// <summary>
        /// This will print the header image (POSImg.png) from the application folder.
        /// </summary>
        private void getHeadderImage(System.Drawing.Graphics g, ref float y, int pVenueID)
        {
            // Draws POSImg.png from the application's base directory at the top of the docket.
            // When the file is missing, img stays null and is still passed to DrawPosImage. Errors
            // are logged and the header text continues.
            System.Drawing.Image img = null;

            try
            {
                var path = AppDomain.CurrentDomain.BaseDirectory + "\\" + "POSImg.png";

                if (System.IO.File.Exists(path))
                {
                    img = System.Drawing.Image.FromFile(path);
                }

                DrawPosImage(g, img, ref y);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.RunTimeExceptions, "Could not getHeadderImage for docket", ex);
                return;
            }
        }

        /// <summary>
        /// This will print the header.
        /// </summary>
        private void printHeader(System.Drawing.Graphics g, ref float y, DocketConstructionData pData)
        {

            // Draws the header text in order. The venue name comes first at 16 point. Then, at 10
            // point, come the registration and tax numbers, phone, email, website, current date
            // and time, the reprint mark, the document title, the table, room and folio, the
            // operator, the open and close times and, for deliveries, the customer block. It also
            // rewrites pData.TableName and may set pData.InvoiceID, and the later drawing code
            // reads both.
            try
            {
                SdlVenueInfoModel venueRow = pData.ActiveVenue;
                SdhPosTabModel pPosTable = pData.PosTab;
                mFont = new System.Drawing.Font(mDetailsFont.FontFamily, 16, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);

                string buffStr = venueRow.Name;
                PrintLine(buffStr, mFormatCenter, g, ref y);

                mFont = new System.Drawing.Font(mDetailsFont.FontFamily, 10, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);

                buffStr = "Reg# : " + venueRow.CompanyRegNo;
                PrintLine(buffStr, mFormatCenter, g, ref y);

                // Device 4 labels the venue tax number TIN. Other devices use the default tax
                // name, giving for example "VAT# : ...".
                if (pData.ESDDeviceID == 4)
                {
                    buffStr = "TIN : " + venueRow.VATRegNo;
                }
                else
                {
                    buffStr = pData.TaxName + "# : " + venueRow.VATRegNo;
                }
                PrintLine(buffStr, mFormatCenter, g, ref y);

                // The phone line is left out when no business phone is set. The email and website
                // lines print even when they are empty.
                if (!string.IsNullOrEmpty(venueRow.TelBusiness))
                {
                    buffStr = "Tel : " + venueRow.TelBusiness;
                    PrintLine(buffStr, mFormatCenter, g, ref y);
                }

                buffStr = venueRow.EmailManager;
                PrintLine(buffStr, mFormatCenter, g, ref y);

                buffStr = venueRow.WebSite;
                PrintLine(buffStr, mFormatCenter, g, ref y, 1);

                // The printed date is the time of printing, not of the sale, taken from
                // Utilities.Methods.GetCurrentDate.
                buffStr = Infrastructure.Common.Utilities.Methods.GetCurrentDate().ToString("dd MMMM yyyy HH:mm:ss");
                PrintLine(buffStr, mFormatCenter, g, ref y, 1);

                // On a deleted-items view with no invoice ID, the first transaction that carries
                // an invoice ID supplies one. The docket then gets the invoice title and the
                // fiscal block further down.
                if (pData.InvoiceID <= 0 && pData.ShowDeleted)
                {
                    for (var t = 0; t < pData.Transactions.Count; t++)
                    {
                        if (pData.Transactions[t].InvoiceID > 0)
                        {
                            pData.InvoiceID = pData.Transactions[t].InvoiceID;
                            break;
                        }
                    }
                }

                // The reprint mark shows only on non-invoice dockets or deleted-item views, and
                // only after an earlier print. A count of 1 prints "REPRINT" and a count of 3
                // prints "REPRINT # 3". A supervisor line follows when a supervisor ID other than
                // -1 was given.
                if (pData.InvoiceID <= 0 || (pData.InvoiceID > 0 && pData.ShowDeleted))
                {
                    if (pPosTable != null)
                    {
                        if (pPosTable.DocketPrintCount > 0)
                        {
                            PrintLine(@"REPRINT" + (pPosTable.DocketPrintCount > 1 ? " # " + pPosTable.DocketPrintCount.ToString() : ""), mFormatCenter, g, ref y);
                            //Print Supervisor
                            if (pData.SupervisorID != -1)
                            {
                                PrintLine("Supervisor : " + pData.SupervisorName, mFormatNear, g, ref y);
                            }
                        }
                    }
                }

                // Tables whose name ends "(CN)" are titled Credit Note. Otherwise invoices show
                // the venue invoice header and "Invoice# : " with the optional prefix and ID, and
                // pro formas show the pro-forma header.
                if (pPosTable.Name.EndsWith("(CN)"))
                {
                    PrintLine("Credit Note", mFormatNear, g, ref y, 1);
                }
                else if (pData.InvoiceID > 0)
                {
                    var prefix = (string.IsNullOrEmpty(venueRow.InvoicePrefix) ? "" : venueRow.InvoicePrefix);
                    PrintLine(venueRow.InvoiceHeader, mFormatNear, g, ref y);

                    PrintLine("Invoice# : " + prefix + pData.InvoiceID.ToString(), mFormatNear, g, ref y, 1);
                }
                else
                {
                    PrintLine(venueRow.ProFormaHeader, mFormatNear, g, ref y, 1);
                }

                // The table label is rewritten for display. "Table : Take Out 5 Covers 2" loses
                // "Table :", becomes "Take Out : 5 Covers 2" after trimming, and is cut before the
                // last "Covers", leaving "Take Out : 5 ". Sale labels follow the same steps. The
                // checks ignore case, but the replacements do not.
                if (pData.TableName.IndexOf("Take Out", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    pData.TableName = pData.TableName.Replace("Table :", "").Replace("Take Out", "Take Out :").Trim();

                    if (pData.TableName.Contains("Covers"))
                    {
                        pData.TableName = pData.TableName.Substring(0, pData.TableName.LastIndexOf("Covers"));
                    }
                }
                else if (pData.TableName.IndexOf("Sale", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    pData.TableName = pData.TableName.Replace("Table :", "").Replace("Sale", "Sale :").Trim();

                    if (pData.TableName.Contains("Covers"))
                    {
                        pData.TableName = pData.TableName.Substring(0, pData.TableName.LastIndexOf("Covers"));
                    }
                }
                else if (pPosTable.TableTypeID == 4)
                {
                    // Delivery labels are cut at the first comma or, when there is no comma, just
                    // before the last "Covers".
                    pData.TableName = pData.TableName.Replace("Table :", "").Replace("Delivery", "Delivery :").Trim();

                    if (pData.TableName.Contains(","))
                    {
                        pData.TableName = pData.TableName.Substring(0, pData.TableName.IndexOf(","));
                    }
                    else if (pData.TableName.Contains("Covers"))
                    {
                        pData.TableName = pData.TableName.Substring(0, pData.TableName.LastIndexOf("Covers"));
                    }
                }
                else
                {
                    // Other labels swap "Table" for "Sit Down", so "Table 12 Covers 4" becomes
                    // "Sit Down 12 Covers 4".
                    pData.TableName = pData.TableName.Replace("Table", "Sit Down").Trim();
                }
                // A label that still contains "Covers" gets a line break before it, which puts the
                // cover count on its own line.
                buffStr = pData.TableName.Replace("Covers", "\nCovers");
                PrintLine(buffStr, mFormatNear, g, ref y);

                // Room
                if (!string.IsNullOrEmpty(pData.RoomName) && !pData.ExcludeResSystem)
                {
                    PrintLine("Room : " + pData.RoomName, mFormatNear, g, ref y);
                }

                if (pData.ReservationID > 0)
                {
                    PrintLine("Folio : " + pData.ReservationID.ToString(), mFormatNear, g, ref y);
                }

                buffStr = "Operator : " + pData.UserName;
                PrintLine(buffStr, mFormatNear, g, ref y);

                // Open and close times use the format "ddd dd/MM/yyyy HH:mm:ss".
                buffStr = "Opened On : " + pPosTable.DateCreated.ToString("ddd dd/MM/yyyy HH:mm:ss");
                PrintLine(buffStr, mFormatNear, g, ref y);

                // Closed On time should be printed if a valid closed date exists.
                if (pPosTable.Closed_Date.Year > System.Data.SqlTypes.SqlDateTime.MinValue.Value.Year)
                {
                    // Closed On prints only when the year is later than the SqlDateTime minimum of
                    // 1753, so an unset DateTime (year 1) and the SQL minimum date itself are both
                    // skipped.
                    buffStr = "Closed On : " + pPosTable.Closed_Date.ToString("ddd dd/MM/yyyy HH:mm:ss");
                    PrintLine(buffStr, mFormatNear, g, ref y);
                }

                if (pPosTable.TableTypeID == 4)
                {
                    // The customer name prints as "First, Last", or as just the last name when no
                    // first name is set, centred with extra spacing.
                    buffStr = (string.IsNullOrEmpty(pData.PosDeliveryContactFirstname) ? "" : pData.PosDeliveryContactFirstname + ", ") + pData.PosDeliveryContactLastname;
                    PrintLine(buffStr, mFormatCenter, g, ref y, 1, 1);

                    buffStr = pData.PosDeliveryContactTelNumberCell;
                    PrintLine(buffStr, mFormatCenter, g, ref y);

                    //Print delivery add
                    if (pData.PosDeliveryContactAddress != null)
                    {
                        // The address passes through CleanString and is cut to 100 characters plus
                        // "...". A 130-character address prints as its first 100 characters, with
                        // trailing spaces removed, followed by the dots.
                        buffStr = CleanString(pData.PosDeliveryContactAddress);
                        if (!string.IsNullOrEmpty(buffStr))
                        {
                            if (buffStr.Length > 100)
                            {
                                buffStr = buffStr.Substring(0, 100).TrimEnd() + "...";
                            }

                            PrintLine(buffStr, mFormatCenter, g, ref y);
                        }
                    }

                    // Delivery Payment Option
                    if (pPosTable.OnlineOrderID > 0)
                    {
                        // Uses the payment option that GetDocketSlipData read for the online
                        // order, shown only for delivery tables that have an online order ID.
                        var paymentOption = pData.OnlineOrderPaymentOption;
                        buffStr = "Payment : ";
                        switch (paymentOption)
                        {
                            case OnlineOrderPaymentOption.Online:
                                buffStr += "Online Payment";
                                break;
                            case OnlineOrderPaymentOption.CardOnDelivery:
                                buffStr += "Card On Delivery";
                                break;
                            case OnlineOrderPaymentOption.CashOnDelivery:
                                buffStr += "Cash On Delivery";
                                break;
                            case OnlineOrderPaymentOption.PaymentOnCollection:
                                buffStr += "Payment On Collection";
                                break;
                        }

                        PrintLine(buffStr, mFormatCenter, g, ref y);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the header at that point. The error is logged and the page
                // handler carries on with the columns.
                CustomLogger.CreateLog(pData.ActiveVenue.VenueID, LordaliaLogType.RunTimeExceptions, "Could not printHeader for docket", ex);
                return;
            }
        }

        /// <summary>
        /// Describes one item column: its heading, its width, the row height and the StringFormat
        /// that sets its alignment. The page handler builds three of these for QTY, ITEM and TOTAL.
        /// </summary>
        private struct Column
        {
            public string Header;
            public int Width;
            public int Height;
            public System.Drawing.StringFormat Format;
        }
    }

    #endregion
}
