/*
 * Prints slips, dockets and cash-drawer openings on this machine in standalone mode. Each public
 * Process method first has the matching slip controller queue the job, then reads pending items
 * back through SlipQueueController. It prints them with FormattedPrinting or CashDrawer inside
 * Task.Run and reports each item's outcome to the queue through updatePrintQueue.
 * ReprintSlipFromQueue rebuilds one item from a stored queue entry and sends it through the same
 * print helpers. Exceptions whose message contains "ServiceUnavailable" make the entry methods
 * return false, and other exceptions are logged through CustomLogger.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Structs;
using Logging;
using PrintingService.SlipPrinters;
using BelraBex.Point_Of_Sale.Printing.Formatted;
using BelraBex.Point_Of_Sale.Printing.InvoicePDF;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    public class StandalonePrintingController
    {
        #region Docket

        /// <summary>
        /// printed starts as true. If SlipDocketController.Process returns false, nothing is
        /// printed and the method still returns true.
        /// </summary>
        public static async Task<bool> ProcessStandaloneDockets(DocketModel pData)
        {
            bool printed = true;
            if (await SlipDocketController.Process(pData, true))
            {
                var dockets = await SlipQueueController.GetFormattedDocketSlipsToPrint(true);
                try
                {
                    // An empty docket queue returns false here, whereas ProcessStandaloneSlips
                    // returns true for an empty slip list.
                    if (dockets == null || dockets.Count <= 0)
                    {
                        return false;
                    }
                    printed = await printDockets(dockets);
                }
                catch (Exception e)
                {
                    // A ServiceUnavailable error returns false without logging. Other exceptions
                    // are logged, and the method then returns printed as it stood, which is true
                    // if printDockets never returned.
                    if (e.Message.Contains("ServiceUnavailable"))
                    {
                        return false;
                    }
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "Error Printing standalone docket:", e);
                }
            }
            return printed;
        }
        /// <summary>
        /// printed reflects only the last docket handled. For example, if the first docket fails
        /// and the second succeeds, the method returns true even though the first was reported as
        /// failed to the queue.
        /// </summary>
        private static async Task<bool> printDockets(List<DocketConstructionData> pDockets)
        {
            bool printed = false;
            // Every path through the inner try sets errorMsg, either from the print result or in
            // the catch, so one docket's message does not carry over to the next.
            string errorMsg = "";
            try
            {
                foreach (DocketConstructionData docket in pDockets)
                {
                    try
                    {
                        FormattedPrinting printingService = new FormattedPrinting();
                        DocketSlip docketSlip = new DocketSlip();
                        // Building the print document runs on the thread pool to keep the caller
                        // responsive.
                        var pDoc = await Task.Run(() =>
                        {
                            var doc = docketSlip.GetPrintDocument(docket);
                            return doc;
                        });
                        var printerName = pDoc.PrinterSettings.PrinterName;
                        errorMsg = await Task.Run(() =>
                        {
                            // Print returns an error string, and an empty string means the
                            // document printed.
                            var msg = printingService.Print(pDoc);
                            return msg;
                        });
                        // The ESD invoice PDF is saved only after a successful print, and only for
                        // dockets that have an invoice and are flagged CanSaveESDInvoicePDF.
                        if (string.IsNullOrEmpty(errorMsg) && docket.InvoiceID > 0 && docket.CanSaveESDInvoicePDF)
                        {
                            await saveDocketESDInvoicePDF(docket);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Prefers the inner exception's message, which usually holds the real
                        // cause when the failure comes from inside a Task.
                        errorMsg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, $"Error processing docket {docket.SlipQueueID}", ex);
                    }
                    finally
                    {
                        // The outcome is reported in finally so that every docket gets a queue
                        // update. Failures are stored with their reason; successes are stored with
                        // the docket data attached.
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            // update queue with failure
                            _ = await updatePrintQueue(docket.SlipQueueID, errorMsg);
                            printed = false;
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, errorMsg);
                        }
                        else
                        {
                            _ = await updatePrintQueue(docket.SlipQueueID, "", docket);
                            printed = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when an exception escapes the loop, for example one thrown by
                // updatePrintQueue inside finally. That stops any remaining dockets from being
                // processed.
                if (e.Message.Contains("ServiceUnavailable"))
                {
                    return false;
                }
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "Printing error for dockets", e);
            }
            return printed;
        }
        #endregion

        #region Orders
        public static async Task<bool> ProcessStandaloneSlips(POSPrintDetails pData)
        {
            bool printed = true;
            bool orderSaved = await SlipOrderController.Process(pData, true);
            if (orderSaved)
            {
                // The names of printers installed on this machine are handed to GetSlipsToPrint
                // along with the standalone flag.
                List<string> printerNames = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                List<SlipConstructorData> slips = new List<SlipConstructorData>();
                slips = await SlipQueueController.GetSlipsToPrint(printerNames, true);
                try
                {
                    if (slips == null || slips.Count <= 0)
                    {
                        // An empty slip list counts as success here, unlike the docket, payout and
                        // cashup paths.
                        return true;
                    }
                    printed = await printSlips(slips);
                }
                catch (Exception e)
                {
                    if (e.Message.Contains("ServiceUnavailable"))
                    {
                        return false;
                    }
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "Error Printing standalone slip:", e);
                }
            }
            return printed;
        }
        /// <summary>
        /// A single FormattedPrinting instance is shared across the loop. As with dockets, printed
        /// ends up reflecting only the last slip.
        /// </summary>
        private static async Task<bool> printSlips(List<SlipConstructorData> pSlips)
        {
            bool printed = false;
            try
            {
                FormattedPrinting printingService = new FormattedPrinting();
                foreach (SlipConstructorData slip in pSlips)
                {
                    // errorMsg is declared inside the loop, so each slip starts with an empty
                    // message.
                    string errorMsg = "";
                    try
                    {
                        errorMsg = await Task.Run(() =>
                        {
                            var msg = printingService.Print(slip.SlipType, slip.PrinterName, slip.SlipText);
                            return msg;
                        });
                        if (string.IsNullOrEmpty(errorMsg))
                        {
                            printed = true;
                            // The queue entry is marked printed before the drawer opens. PTTR
                            // slips then also open the cash drawer on the same printer, and the
                            // drawer's result is ignored.
                            _ = await updatePrintQueue(slip.SlipQueueID);
                            if (slip.SlipType == SlipTypes.PTTR)
                            {
                                await Task.Run(() =>
                                {
                                    var opendrawer = CashDrawer.OpenCashDrawer(slip.PrinterName);
                                    return opendrawer;
                                });
                            }
                        }
                        else
                        {
                            printed = false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Uses the inner exception's message when it is non-empty and falls back
                        // to the outer message otherwise.
                        if (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message))
                        {
                            errorMsg = e.InnerException.Message;
                        }
                        else
                        {
                            errorMsg = e.Message;
                        }
                    }
                    finally
                    {
                        // Successes were already reported inside the try, so the finally block
                        // only reports failures.
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            _ = await updatePrintQueue(slip.SlipQueueID, errorMsg);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("ServiceUnavailable"))
                {
                    return false;
                }
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "Printing error for slips", e);
            }
            return printed;
        }
        #endregion

        #region CashDrawers

        public static async Task<bool> ProcessStandaloneCashDrawers(int pUserID, int pPosTerminalID, bool pStandalone = false)
        {
            bool printed = true;
            if (await CashDrawerController.Process(pUserID, pPosTerminalID, pStandalone))
            {
                List<CashDrawerPrintingModel> drawerItems = new List<CashDrawerPrintingModel>();
                drawerItems = await SlipQueueController.GetCashDrawerItemsToOpen(pStandalone);
                try
                {
                    if (drawerItems == null || drawerItems.Count <= 0)
                    {
                        return false;
                    }
                    printed = await openCashdrawers(drawerItems);
                }
                catch (Exception e)
                {
                    if (e.Message.Contains("ServiceUnavailable"))
                    {
                        // Unlike the other entry methods, the cash-drawer path logs
                        // ServiceUnavailable before returning false.
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "Printing error for cash drawers: ServiceUnavailable", e);
                        return false;
                    }
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "Printing error for cash drawers", e);
                }
            }
            return printed;
        }
        /// <summary>
        /// Opens one drawer per queued item. printed reflects the last item, and each failure is
        /// reported to the queue with its reason.
        /// </summary>
        private static async Task<bool> openCashdrawers(List<CashDrawerPrintingModel> pDrawerItems)
        {
            bool printed = false;
            try
            {
                foreach (CashDrawerPrintingModel data in pDrawerItems)
                {
                    string errorMsg = "";
                    try
                    {
                        var printerName = "";
                        // A null or empty PrinterName passes an empty string to OpenCashDrawer.
                        // Otherwise the name is Unicode-normalized to form C before use.
                        if (!string.IsNullOrEmpty(data.PrinterName))
                        {
                            printerName = data.PrinterName.Normalize();
                        }
                        bool pOpened = await Task.Run(() =>
                        {
                            var pOpend = CashDrawer.OpenCashDrawer(printerName);
                            return pOpend;
                        });
                        if (pOpened)
                        {
                            printed = true;
                            _ = await updatePrintQueue(data.SlipQueueID);
                        }
                        else
                        {
                            printed = false;
                            // OpenCashDrawer returning false gets a fixed reason, so the finally
                            // block records the item as failed.
                            errorMsg = "Could not open Cash drawer";
                        }
                    }
                    catch (Exception e)
                    {
                        if (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message))
                        {
                            errorMsg = e.InnerException.Message;
                        }
                        else
                        {
                            errorMsg = e.Message;
                        }
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, ($"Error opening cash drawer: {errorMsg}"), e);
                    }
                    finally
                    {
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            _ = await updatePrintQueue(data.SlipQueueID, errorMsg);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // This outer catch logs every error and has no ServiceUnavailable case; the method
                // returns printed as last set.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "Error opening cash drawer", e);
            }
            return printed;
        }
        #endregion

        #region PayOuts
        public static async Task<bool> ProcessStandalonePayouts(PayoutPrintModel pData)
        {
            bool printed = true;
            bool payoutprocessed = await SlipPayoutController.Process(pData, true);
            if (payoutprocessed)
            {
                List<string> printerNames = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                List<SlipConstructorData> slips = new List<SlipConstructorData>();
                slips = await SlipQueueController.GetSlipsToPrint(printerNames, true);
                // Only PTTR slips are kept, so any other queued slip types fetched here are left
                // for other calls. printSlips also opens the drawer for each of these.
                slips = slips.Where(S => S.SlipType == SlipTypes.PTTR).ToList();
                try
                {
                    if (slips == null || slips.Count <= 0)
                    {
                        return false;
                    }
                    printed = await printSlips(slips);
                }
                catch (Exception e)
                {
                    if (e.Message.Contains("ServiceUnavailable"))
                    {
                        return false;
                    }
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "Error Processing standalone payouts:", e);
                }
            }
            return printed;
        }
        #endregion

        #region Cashups
        public static async Task<bool> ProcessStandaloneCashups(CashupPrintingModel pData)
        {
            bool printed = true;
            bool cashupsProcessed = await SlipCashupController.Process(pData, true);
            if (cashupsProcessed)
            {
                List<string> printerNames = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                List<SlipConstructorData> slips = new List<SlipConstructorData>();
                slips = await SlipQueueController.GetSlipsToPrint(printerNames, true);
                // Only CPTR slips are kept from the standalone queue.
                slips = slips.Where(S => S.SlipType == SlipTypes.CPTR).ToList();
                try
                {
                    if (slips == null || slips.Count <= 0)
                    {
                        return false;
                    }
                    printed = await printSlips(slips);
                }
                catch (Exception e)
                {
                    if (e.Message.Contains("ServiceUnavailable"))
                    {
                        return false;
                    }
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "Error Processing standalone cashups:", e);
                }
            }
            return printed;
        }
        #endregion

        #region Cashup Management
        public static async Task<bool> ProcessStandaloneCashupManagements(CashupSummaryPrintingModel pData)
        {
            bool printed = true;
            bool cashupsProcessed = await SlipCashupController.ProcessPOSCashupManagementSlip(pData);
            if (cashupsProcessed)
            {
                List<string> printerNames = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                List<SlipConstructorData> slips = new List<SlipConstructorData>();
                // Unlike the payout and cashup paths, this passes false for the standalone flag
                // and then keeps only CMTR slips.
                slips = await SlipQueueController.GetSlipsToPrint(printerNames, false);
                slips = slips.Where(S => S.SlipType == SlipTypes.CMTR).ToList();
                try
                {
                    if (slips == null || slips.Count <= 0)
                    {
                        return false;
                    }
                    printed = await printSlips(slips);
                }
                catch (Exception e)
                {
                    if (e.Message.Contains("ServiceUnavailable"))
                    {
                        return false;
                    }
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "Error Processing standalone cashups:", e);
                }
            }
            return printed;
        }
        #endregion

        #region Reprints
        /// <summary>
        /// Rebuilds a single queue entry and prints it again. Non-positive IDs, and slip types
        /// without a case below, return false.
        /// </summary>
        public static async Task<bool> ReprintSlipFromQueue(int pQueueID)
        {
            bool printed = false;
            if (pQueueID <= 0)
            {
                return printed;
            }
            QueueItemController QC = new QueueItemController(pQueueID);
            if (QC == null)
            {
                return printed;
            }
            switch (QC.SlipType)
            {
                #region Orders

                case SlipTypes.ORDR:
                    List<string> printerNames = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                    // GetSlips returns a list and only its first slip is reprinted. Both out
                    // values are discarded.
                    SlipConstructorData orderSlip = SlipOrderController.GetSlips(new OrderPrintModel
                    {
                        UserID = QC.UserID,
                        POSTerminalID = QC.POSTerminalID,
                        PosTabID = QC.PosTabID,
                        PrintRaw = QC.PrintRaw,
                        IsVoid = QC.IsVoid,
                        ProductsPerPrinterList = QC.ProductsPerPrinterList,
                        OrderItems = QC.OrderItems,
                        TransactionIDs = QC.TransactionIDs
                    },
                                                                      printerNames, out _, out _)[0];
                    // Setting the original queue ID makes printSlips update the existing queue
                    // entry instead of a new one.
                    orderSlip.SlipQueueID = pQueueID;
                    if (orderSlip != null)
                    {
                        printed = await printSlips(new List<SlipConstructorData> { orderSlip });
                    }
                    break;
                #endregion

                #region Dockets

                case SlipTypes.DOCK:
                    // For dockets, the first pending standalone docket is taken from the queue
                    // rather than rebuilt from QC, and it is then stamped with pQueueID.
                    var dockets = await SlipQueueController.GetFormattedDocketSlipsToPrint(true);
                    DocketConstructionData docket = dockets[0];
                    docket.SlipQueueID = pQueueID;
                    if (docket != null)
                    {
                        printed = await printDockets(new List<DocketConstructionData> { docket });
                    }
                    break;
                #endregion

                #region Cashups
                case SlipTypes.CPTR:
                    List<SlipConstructorData> cashupSlips = new List<SlipConstructorData>();
                    var cashups = new CashupPrintingModel()
                    {
                        CashupIDs = QC.CashupIDs,
                        CMSummaryUserIDs = QC.CMSummaryUserIDs,
                        POSTerminalID = QC.POSTerminalID,
                        PrintRaw = QC.PrintRaw
                    };
                    // The as-cast yields null if GetSlips returns anything other than a
                    // List<SlipConstructorData>.
                    cashupSlips = await SlipCashupController.GetSlips(cashups, true) as List<SlipConstructorData>;
                    var cashupSlip = cashupSlips[0];
                    cashupSlip.SlipQueueID = pQueueID;
                    if (cashupSlip != null)
                    {
                        printed = await printSlips(new List<SlipConstructorData> { cashupSlip });
                    }
                    break;
                #endregion

                #region Payouts
                // Payouts are rebuilt from QC, and printing them through printSlips also opens the
                // cash drawer because they are PTTR slips.
                case SlipTypes.PTTR:
                    List<SlipConstructorData> payoutSlips = new List<SlipConstructorData>();
                    var payouts = new PayoutPrintModel()
                    {
                        UserID = QC.UserID,
                        POSTerminalID = QC.POSTerminalID,
                        TransactionsIDs = QC.TransactionIDs,
                        PrintRaw = QC.PrintRaw
                    };

                    payoutSlips = await SlipPayoutController.GetSlips(payouts);
                    var payoutSlip = payoutSlips[0];
                    payoutSlip.SlipQueueID = pQueueID;
                    if (payoutSlip != null)
                    {
                        printed = await printSlips(new List<SlipConstructorData> { payoutSlip });
                    }
                    break;
                #endregion

                #region CashDrawers
                case SlipTypes.DRWR:
                    List<CashDrawerPrintingModel> drawerItems = new List<CashDrawerPrintingModel>();
                    // As with dockets, the first pending standalone drawer item is reused and then
                    // stamped with pQueueID.
                    drawerItems = await SlipQueueController.GetCashDrawerItemsToOpen(true);
                    CashDrawerPrintingModel drawer = drawerItems[0];
                    drawer.SlipQueueID = pQueueID;
                    if (drawer != null)
                    {
                        printed = await openCashdrawers(new List<CashDrawerPrintingModel> { drawer });
                    }
                    break;
                    #endregion
            }
            return printed;
        }

        #endregion

        #region Shared Methods
        /// <summary>
        /// Printed is true exactly when pReason is empty. For example, (12, "", docket) marks entry
        /// 12 as printed with its docket data, while (12, "Could not open Cash drawer") marks it as
        /// not printed with that reason. The single update is wrapped in a one-item list for
        /// UpdatePOSPrinterQueue.
        /// </summary>
        private static async Task<bool> updatePrintQueue(int pQueueID, string pReason = "", DocketConstructionData pDocketData = null)
        {
            UpdateQueueModel queueData = new UpdateQueueModel { QueueID = pQueueID };
            queueData.Printed = string.IsNullOrEmpty(pReason);
            queueData.FailureReason = pReason;
            queueData.DocketData = pDocketData;
            return await SlipQueueController.UpdatePOSPrinterQueue(new List<UpdateQueueModel> { queueData });
        }

        /// <summary>
        /// Any exception is logged and swallowed, so a PDF failure never turns an already printed
        /// docket into a queue failure.
        /// </summary>
        private static async Task saveDocketESDInvoicePDF(DocketConstructionData pDocket)
        {
            try
            {
                await DocketInvoicePDF.SaveDocketInvoiceePDF(SdlCache.DefaultReportsPath,
                                                             pDocket.ReservationID,
                                                             pDocket.InvoiceID,
                                                             pDocket.Transactions,
                                                             pDocket.PosTab.PosTabID,
                                                             pDocket.TableName,
                                                             pDocket.ActiveUserID,
                                                             true,
                                                             pDocket.InvoiceFooter,
                                                             pDocket.RoomName
                                                             );
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.REMP, "", e);
            }
        }
        #endregion
    }
}
