/*
 * Gathers the data for a table docket slip and queues docket print jobs. Process copies the docket
 * request onto a tableDocket queue item. GetFormattedSlipData later rebuilds a DocketModel from
 * such an item, gets the tab, transactions and heading through getDocketData, loads the terminal
 * and hands everything to DocketSlip.GetDocketSlipData. getDocketData takes either the tab's
 * unprocessed transactions or a stored invoice's transactions, depending on InvoiceID.
 */
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Utilities;
using BelraBex.Point_Of_Sale.Printing.Formatted;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    public class SlipDocketController
    {
        private async static Task<TableDocketDataModel> getDocketData(DocketModel pPrintDocketInfo)
        {
            // These defaults are what gets returned if an exception is caught part way through;
            // InvoiceID -1 marks that no invoice was found.
            TableDocketDataModel tempSlipData = new TableDocketDataModel()
            {
                PosTab = new SdhPosTabModel(),
                PosTabName = string.Empty,
                InvoiceID = -1,
                TempTrasnactionsList = new List<SdhTransactionModel>()
            };
            try
            {
                // The invoice model is replaced only when a positive InvoiceID is supplied.
                SdhInvoiceModel invoice = new SdhInvoiceModel(GarletorCache.ActiveVenue.VenueID);
                tempSlipData.PosTab = await SdhPosTab.Load(pPrintDocketInfo.PosTabID);
                // A zero or negative InvoiceID means the tab's unprocessed transactions are used
                // instead of an invoice.
                if (pPrintDocketInfo.InvoiceID <= 0)
                {
                    tempSlipData.TempTrasnactionsList = await TransactionsController.GetPosUnprocessedTransactions(false, pPrintDocketInfo.PosTabID);
                }
                else
                {
                    invoice = await SdhInvoice.Load(pPrintDocketInfo.InvoiceID);
                    tempSlipData.TempTrasnactionsList = invoice.Transactions;
                    tempSlipData.InvoiceID = invoice.InvoiceID;
                }

                if (tempSlipData.TempTrasnactionsList != null && tempSlipData.TempTrasnactionsList.Count > 0)
                {
                    // When reprinting a closed tab without a given invoice, and every transaction
                    // already has an invoice, the first transaction's invoice ID is used.
                    if (pPrintDocketInfo.ShowDeletedTables && tempSlipData.PosTab.Closed && pPrintDocketInfo.InvoiceID <= 0)
                    {
                        if (tempSlipData.TempTrasnactionsList.All(T => T.InvoiceID > 0))
                        {
                            tempSlipData.InvoiceID = tempSlipData.TempTrasnactionsList.FirstOrDefault().InvoiceID;
                        }
                    }

                    // With an account name the heading is built here; for example tab "12",
                    // account "Bar" and 4 covers give "Table : 12 - Bar   Covers : 4".
                    if (!string.IsNullOrEmpty(pPrintDocketInfo.AccountName) && tempSlipData.PosTab != null)
                    {
                        tempSlipData.PosTabName = "Table : " + tempSlipData.PosTab.Name + " - " + pPrintDocketInfo.AccountName + "   Covers : " + tempSlipData.PosTab.Covers;
                    }
                    else
                    {
                        tempSlipData.PosTabName = await TablesController.GetTableName(true, true, tempSlipData.PosTab.PosTabID, tempSlipData.PosTab);

                    }
                }
                else
                {
                    // No transactions gives null, which GetFormattedSlipData treats as nothing to
                    // print.
                    return null;
                }
            }
            catch (Exception e)
            {
                // After a logged exception the partly filled defaults are returned, not null.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.ErrorLog, "Could not get Docket postable data", e);
            }
            return tempSlipData;
        }

        public async static Task<DocketConstructionData> GetFormattedSlipData(QueueItemController pItem)
        {
            // If an exception is caught, this empty object is returned; null is returned only when
            // there is no docket data.
            DocketConstructionData slipData = new DocketConstructionData();
            try
            {
                // The user is looked up in the cache by ID to supply the name printed on the
                // docket.
                SdlUserModel user = GarletorCache.Users.Find(U => U.UserID == pItem.UserID);
                TableDocketDataModel data = await getDocketData(new DocketModel
                {
                    PosTabID = pItem.PosTabID,
                    ReservationID = pItem.ReservationID,
                    AccountName = pItem.AccountName,
                    RoomName = pItem.RoomName,
                    POSTerminalID = pItem.POSTerminalID,
                    UserID = pItem.UserID,
                    SupervisorID = pItem.SupervisorID,
                    ShowDeletedTables = pItem.ShowDeletedTables,
                    InvoiceID = pItem.InvoiceID,
                    InvoiceFooter = pItem.InvoiceFooter
                });

                // Null data means the tab had no transactions to print.
                if (data == null || data.PosTab == null)
                {
                    return null;
                }
                SdhTerminalModel PosTerminal = await SdhTerminal.Load(pItem.POSTerminalID);
                // Besides the tab data, the terminal supplies its Zapper site ID and its
                // ExcludeResSystem flag.
                slipData = await DocketSlip.GetDocketSlipData(data.TempTrasnactionsList, PosTerminal, data.PosTabName, pItem.ShowDeletedTables, user.Firstname + " " + user.Lastname, pItem.RoomName, pItem.ReservationID, PosTerminal.PosZapperSiteID, data.InvoiceID, false, PosTerminal.ExcludeResSystem, pItem.SupervisorID, pItem.UserID, pItem.InvoiceFooter);
            }
            catch (Exception e)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.ErrorLog, "Could not get Docket GetFormattedSlipData", e);
            }
            return slipData;
        }

        public static async Task<bool> Process(DocketModel pData, bool pIsStandalone = false)
        {
            // Each docket field is stored on the queue item so that GetFormattedSlipData can
            // rebuild the same DocketModel when the item is printed.
            QueueItemController queueItem = new QueueItemController
            {
                QueueID = -1,
                SlipType = Infrastructure.Common.Enums.SlipTypes.tableDocket,
                DateQueued = Methods.GetCurrentDate(),
                PrintRaw = false,
                ReservationID = pData.ReservationID,
                AccountName = pData.AccountName,
                RoomName = pData.RoomName,
                POSTerminalID = pData.POSTerminalID,
                UserID = pData.UserID,
                SupervisorID = pData.SupervisorID,
                ShowDeletedTables = pData.ShowDeletedTables,
                PosTabID = pData.PosTabID,
                InvoiceID = pData.InvoiceID,
                IsStandalone = pIsStandalone,
                InvoiceFooter = pData.InvoiceFooter
            };
            // The result reflects only whether the queue item was saved.
            return await queueItem.Save();
        }
    }
}
