using static Infrastructure.Common.Models.PrintingModel;
using Logging;
using PrintingService.SlipPrinters;
using BelraBex.Point_Of_Sale.Printing.Formatted;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using JalvaVel;
using Wrapper;

namespace POSPrintingQueue
{
    public class QueueManager
    {
        #region Declarations

        private string mConnectionString = string.Empty;
        private int mVenueID = -1;
        private string mReportPath = string.Empty;
        /// <summary>
        /// Cached list of printer names installed on this terminal, used to resolve
        /// configured printer names to the installed Windows printer queue name.
        /// </summary>
        private List<string> mInstalledPrinters = new List<string>();

        #endregion

        #region Constructor

        public QueueManager(string pAPIUrl, int pActiveVenueID, string pReportPath, List<string> pInstalledPrinters)
        {
            mVenueID = pActiveVenueID;
            mConnectionString = pAPIUrl;
            mReportPath = pReportPath;
            mInstalledPrinters = pInstalledPrinters ?? new List<string>();
        }
        #endregion

        #region Wrapper Creation

        /// <summary>
        /// Creates and returns the communication wrapper for API calls.
        /// </summary>
        /// <returns>The communication wrapper for API calls</returns>
        private CommunicationWrapper GetCommunicationWrapper()
        {
            if (string.IsNullOrEmpty(mConnectionString))
            {
                throw new ArgumentException("Connection string not set");
            }
            return new CommunicationWrapper(Infrastructure.Common.Enums.APIs.Posapp, mConnectionString, mVenueID, true);
        }
        #endregion

        /// <summary>
        /// Process all waiting slips, dockets and cash drawers
        /// </summary>
        public async Task PrintSlips()
        {
            await DoAllSlips();
        }

        /// <summary>
        /// Process all slips, dockets and cash drawers that are waiting to be processed
        /// </summary>
        private async Task DoAllSlips()
        {
            try
            {
                PrintingData printData = await GetCommunicationWrapper().PostAsync<PrintingData>("/POSApp/Slips/GetPOSPrintingData?pVenueID=" + mVenueID.ToString(), mInstalledPrinters);
                List<Task> printTasks = new List<Task>();
                if (printData.SlipData?.Count > 0)
                {
                    printTasks.Add(doSlipsToPrint(printData.SlipData));
                }
                if (printData.DocketData?.Count > 0)
                {
                    printTasks.Add(doFormattedDocketsToPrint(printData.DocketData));
                }
                if (printData.CashDrawerData?.Count > 0)
                {
                    printTasks.Add(doCashDrawersToOpen(printData.CashDrawerData));
                }
                await Task.WhenAll(printTasks);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(mVenueID, LordaliaLogType.UIAlert, "Printing error within DoAllSlips", ex);
            }
        }

        /// <summary>
        /// Do all slips in the given list to print
        /// </summary>
        /// <param name="pSlips">The slips to print</param>
        private async Task doSlipsToPrint(List<SlipConstructorData> pSlips)
        {
            string errorMsg = "";
            try
            {
                if (pSlips == null || pSlips.Count <= 0)
                {
                    return;
                }
                FormattedPrinting printingService = new FormattedPrinting();
                foreach (SlipConstructorData slip in pSlips)
                {
                    errorMsg = "";
                    try
                    {
                        errorMsg = await Task.Run(() =>
                        {
                            return printingService.Print(slip.SlipType, slip.PrinterName, slip.SlipText);
                        });
                        if (string.IsNullOrEmpty(errorMsg))
                        {
                            if (slip.SlipType == SlipTypes.CashUp)
                            {
                                await Task.Run(() =>
                                {
                                    return CashDrawer.OpenCashDrawer(slip.PrinterName);
                                });
                            }
                            await updatePrintQueue(slip.SlipQueueID);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                        {
                            errorMsg = ex.InnerException.Message;
                        }
                        else
                        {
                            errorMsg = ex.Message;
                        }
                    }
                    finally
                    {
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            await updatePrintQueue(slip.SlipQueueID, errorMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("ServiceUnavailable"))
                {
                    return;
                }
                CustomLogger.CreateLog(mVenueID, LordaliaLogType.UIAlert, "Printing error for process slips", ex);
            }
        }

        /// <summary>
        /// Do all dockets in the given list to print
        /// </summary>
        /// <param name="pDocket">The dockets to print</param>
        private async Task doFormattedDocketsToPrint(List<DocketConstructionData> pDocket)
        {
            string errorMsg = "";
            string printerName = "";
            try
            {
                foreach (var docket in pDocket)
                {
                    try
                    {
                        FormattedPrinting printingService = new FormattedPrinting();
                        DocketSlip docketSlip = new DocketSlip();
                        // Resolve the configured printer name to the installed Windows queue name
                        // before handing the document to GetPrintDocument.
                        docket.POSTerminal.Printer = resolveInstalledPrinterName(docket.POSTerminal.Printer);
                        string capturedPrinterName = string.Empty;
                        errorMsg = await Task.Run(() =>
                        {
                            PrintDocument p = docketSlip.GetPrintDocument(docket);
                            // Capture the actual configured printer name right before printing
                            capturedPrinterName = p.PrinterSettings.PrinterName;
                            return printingService.Print(p);
                        });
                        printerName = capturedPrinterName;


                        if (string.IsNullOrEmpty(errorMsg) && docket.InvoiceID > 0 && docket.CanSaveESDInvoicePDF)
                        {
                            await Task.Run(() =>
                             {
                                 saveDocketESDInvoicePDF(docket);
                             });
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMsg = ex.InnerException?.Message ?? ex.Message;
                        CustomLogger.CreateLog(mVenueID, LordaliaLogType.UIAlert, string.Format("Error processing docket {0}", docket.SlipQueueID), ex);
                    }
                    finally
                    {
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            //Update the print queue Table and mark as failed with a reason
                            await updatePrintQueue(docket.SlipQueueID, errorMsg, null, printerName);
                            //Log the slips that didnt print as well.
                            CustomLogger.CreateLog(mVenueID, LordaliaLogType.UIAlert, errorMsg);
                        }
                        else
                        {
                            //Update the print queue Table and mark as successful
                            await updatePrintQueue(docket.SlipQueueID, "", docket, printerName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("ServiceUnavailable"))
                {
                    return;
                }
                CustomLogger.CreateLog(mVenueID, LordaliaLogType.UIAlert, "Printing error for dockets", ex);
            }
        }
        /// <summary>
        /// Opens Cash drawers from the list
        /// </summary>
        private async Task doCashDrawersToOpen(List<CashDrawerPrintingModel> pDrawerItems)
        {
            try
            {
                if (pDrawerItems == null || pDrawerItems.Count <= 0)
                {
                    return;
                }
                foreach (CashDrawerPrintingModel data in pDrawerItems)
                {
                    string errorMsg = "";
                    try
                    {
                        string printerName = "";
                        if (!string.IsNullOrEmpty(data.PrinterName))
                        {
                            printerName = data.PrinterName.Normalize();
                        }
                        if (await Task.Run(() =>
                        {
                            return CashDrawer.OpenCashDrawer(printerName);
                        }))
                        {
                            await updatePrintQueue(data.SlipQueueID);
                        }
                        else
                        {
                            errorMsg = "Could not open Cash drawer";
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                        {
                            errorMsg = ex.InnerException.Message;
                        }
                        else
                        {
                            errorMsg = ex.Message;
                        }
                    }
                    finally
                    {
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            await updatePrintQueue(data.SlipQueueID, errorMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("ServiceUnavailable"))
                {
                    return;
                }
                CustomLogger.CreateLog(mVenueID, LordaliaLogType.UIAlert, "Printing error for cash drawers", ex);
            }
        }
        /// <summary>
        /// Resolves a configured printer name against the list of printers
        /// actually installed on this terminal:
        ///   1. First try an exact (case-insensitive) match.
        ///   2. Then try a case-insensitive match where an installed name is
        ///      contained within the configured name.
        ///   3. If neither resolves, return the original name unchanged.
        /// </summary>
        /// <param name="pConfiguredName">Printer name as configured</param>
        /// <returns>The matched installed printer name, or the original name if no match found</returns>
        private string resolveInstalledPrinterName(string pConfiguredName)
        {
            if (string.IsNullOrEmpty(pConfiguredName) || mInstalledPrinters == null || mInstalledPrinters.Count == 0)
            {
                return pConfiguredName;
            }

            // 1. Exact match
            string exactMatch = mInstalledPrinters.FirstOrDefault(p =>
                string.Equals(p, pConfiguredName, StringComparison.OrdinalIgnoreCase));
            if (exactMatch != null)
            {
                return exactMatch;
            }

            // 2. An installed name is contained within the configured name.
            string containsMatch = mInstalledPrinters.FirstOrDefault(p =>
                pConfiguredName.ToUpper().Contains(p.ToUpper()));
            if (containsMatch != null)
            {
                return containsMatch;
            }

            // 3. No match found — return the original name
            return pConfiguredName;
        }

        private async Task updatePrintQueue(int pQueueID, string pReason = "", DocketConstructionData pDocketData = null, string pPrinterName = "")
        {
            try
            {
                // Append the printer name to the reason when the failure concerns the printer name.
                if (!string.IsNullOrEmpty(pReason) && pReason.Contains("printer name"))
                {
                    pReason = pReason + " - Printer Name =" + pPrinterName;
                }

                UpdateQueueModel model = new UpdateQueueModel
                {
                    QueueID = pQueueID,
                    Printed = string.IsNullOrEmpty(pReason),
                    FailureReason = pReason,
                    DocketData = pDocketData
                };
                await GetCommunicationWrapper().PostAsync<bool>($"/POSApp/Slips/UpdatePrinterQueue?pVenueID={mVenueID}", model);
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("ServiceUnavailable"))
                {
                    return;
                }
                CustomLogger.CreateLog(mVenueID, LordaliaLogType.UIAlert, "", ex);
            }
        }

        /// <summary>
        /// Saves the Docket ESD Invoice as the logged in user
        /// </summary>
        /// <param name="pDocket">The docket</param>
        private void saveDocketESDInvoicePDF(DocketConstructionData pDocket)
        {
            try
            {
                DocketInvoicePDF.SaveDocketInvoiceePDF(mReportPath, pDocket.ReservationID, pDocket.InvoiceID, pDocket.Transactions, pDocket.PosTab.PosTabID, pDocket.TableName, pDocket.ActiveUserID, true, pDocket.InvoiceFooter, pDocket.RoomName);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(mVenueID, LordaliaLogType.UIAlert, "", ex);
            }
        }
    }
}
