/*
 * Reads the SlipQueue table and turns its rows into print work for the point of sale. LoadAll is
 * the single reader. It first deletes rows queued more than an hour ago, then loads the rest
 * oldest first and narrows them by filter and standalone mode. GetSlipsToPrint,
 * GetFormattedDocketSlipsToPrint and GetCashDrawerItemsToOpen each call it for one kind of row and
 * build print data stamped with the row's queue ID. UpdatePOSPrinterQueue takes the printing
 * side's per-row results back, deleting printed rows and marking the others as failed.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// All members are static and no fields are kept, so the SlipQueue table is the only state
    /// shared between the getters and the setter.
    /// </summary>
    public class SlipQueueController
    {
        #region Getters
        /// <summary>
        /// Load all Slip Queue Items
        /// </summary>
        /// <param name="pFilter"></param>
        /// <returns></returns>
        public static async Task<List<QueueItemController>> LoadAll(SlipQueueFilterItem pFilter, bool pIsStandalone)
        {
            // Stays empty if the query fails; rows read before a failure are kept and still go
            // through the filter below.
            List<QueueItemController> queue = new List<QueueItemController>();

            try
            {
                // The position of each column here is the ordinal read below (for example 23 is
                // CMSummaryUserIDs, 26 CashupIDs, 27 CMRevenueCentreIDs), so adding or reordering
                // a column means updating every index. WITH (NOLOCK) lets the read see rows that
                // other writers have not yet committed.
                string SQLstr = " SELECT QueueID,PosTabID,UserID,POSTerminalID,SlipType,DateQueued,TransactionIDs,CashupID,ReservationID,AccountName,RoomName,PrintRaw,SupervisorID," +
                                "ShowDeletedTables,InvoiceID,FailureReason,ProductsPerPrinterList,OrderItems,IsVoid,IsCashDrawer,CMIsSummaryCashup,CMStartDate,CMEndDate,CMSummaryUserIDs," +
                                "CMCashupDate,IsStandalone,CashupIDs,CMRevenueCentreIDs FROM SlipQueue WITH (NOLOCK) WHERE DateQueued >= @HourlyDate ORDER BY DateQueued ASC";

                // The handler is disposed when the using block ends, which also closes the reader
                // opened inside it.
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {

                    //load an hour back in case is past midnight for some reason - to sync late ones
                    var hourlyTime = Methods.GetCurrentDate().AddHours(-1);

                    // Every call to LoadAll trims the table before reading: a row queued at 13:59
                    // is removed by any load after 14:59, whatever its print state.
                    DB.CreateCommand("DELETE FROM SlipQueue WHERE DateQueued < @HourlyDate");
                    DB.AddParameter("@HourlyDate", DbType.DateTime, hourlyTime, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    DB.CreateCommand(SQLstr);
                    // The same cutoff is bound to the second command, so the delete (< cutoff) and
                    // the select (>= cutoff) meet exactly: a row queued at the cutoff survives and
                    // is loaded.
                    DB.AddParameter("@HourlyDate", DbType.DateTime, hourlyTime, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // One QueueItemController is built per row, in DateQueued order.
                        while (await SQLdta.ReadAsync())
                        {
                            //CASH MANUGEMENT: Get Summary CUstom Users from csv string
                            List<int> users = new List<int>();
                            // Column 23 holds a comma list such as "4,7," which gives [4, 7].
                            // Empty pieces are skipped, but a non-numeric piece makes
                            // Convert.ToInt32 throw, ending the whole load at the outer catch.
                            var userIDs = (await DB.SQLGetString(SQLdta, 23)).Split(',');
                            if (userIDs != null)
                                foreach (var userID in userIDs)
                                    if (!string.IsNullOrEmpty(userID))
                                        users.Add(Convert.ToInt32(userID));

                            List<int> cashupIDs = new List<int>();
                            // Parsed the same way as the user list, from column 26.
                            var cashupIDsVar = (await DB.SQLGetString(SQLdta, 26)).Split(',');
                            if (cashupIDsVar != null)
                                foreach (var cashupID in cashupIDsVar)
                                    if (!string.IsNullOrEmpty(cashupID))
                                        cashupIDs.Add(Convert.ToInt32(cashupID));

                            List<int> revenueIDs = new List<int>();
                            // Parsed the same way again, from column 27.
                            var revenueIDsVar = (await DB.SQLGetString(SQLdta, 27)).Split(',');
                            if (revenueIDsVar != null)
                                foreach (var revenueID in revenueIDsVar)
                                    if (!string.IsNullOrEmpty(revenueID))
                                        revenueIDs.Add(Convert.ToInt32(revenueID));
  
                            // TransactionIDs are parsed differently from the lists above: an empty
                            // column gives an empty list, otherwise every piece goes through
                            // int.Parse with no skipping, so "1,,2" throws. ProductsPerPrinterList
                            // and OrderItems are deserialized from the JSON text in columns 16 and
                            // 17.
                            QueueItemController sq = new QueueItemController
                            {
                                QueueID = await DB.SQLGetId(SQLdta, 0),
                                PosTabID = await DB.SQLGetId(SQLdta, 1),
                                UserID = await DB.SQLGetId(SQLdta, 2),
                                POSTerminalID = await DB.SQLGetId(SQLdta, 3),
                                SlipType = (SlipTypes)await DB.SQLGetId(SQLdta, 4),
                                DateQueued = await DB.SQLGetDateTime(SQLdta, 5),
                                TransactionIDs = (await DB.SQLGetString(SQLdta, 6)).Length > 0 ? (await DB.SQLGetString(SQLdta, 6)).Split(',').Select(int.Parse).ToList() : new List<int>(),
                                CashupID = await DB.SQLGetId(SQLdta, 7),
                                ReservationID = await DB.SQLGetId(SQLdta, 8),
                                AccountName = await DB.SQLGetString(SQLdta, 9),
                                RoomName = await DB.SQLGetString(SQLdta, 10),
                                PrintRaw = await DB.SQLGetBoolean(SQLdta, 11),
                                SupervisorID = await DB.SQLGetId(SQLdta, 12),
                                ShowDeletedTables = await DB.SQLGetBoolean(SQLdta, 13),
                                InvoiceID = await DB.SQLGetId(SQLdta, 14),
                                FailureReason = await DB.SQLGetString(SQLdta, 15),
                                ProductsPerPrinterList = QueueItemController.GetObjectFromJson<List<POSProductsPerPrinter>>(await DB.SQLGetString(SQLdta, 16)),
                                OrderItems = QueueItemController.GetObjectFromJson<List<PosTransactionListViewDetails>>(await DB.SQLGetString(SQLdta, 17)),
                                IsVoid = await DB.SQLGetBoolean(SQLdta, 18),
                                IsCashDrawer = await DB.SQLGetBoolean(SQLdta, 19),
                                //CASH MANAGEMENT
                                CMIsSummaryCashup = await DB.SQLGetBoolean(SQLdta, 20),
                                CMStartDate = await DB.SQLGetDateTime(SQLdta, 21),
                                CMEndDate = await DB.SQLGetDateTime(SQLdta, 22),
                                CMSummaryUserIDs = users,
                                CMCashupDate = await DB.SQLGetDateTime(SQLdta, 24),
                                IsStandalone = await DB.SQLGetBoolean(SQLdta, 25),
                                CashupIDs = cashupIDs,
                                CMRevenueCentreIDs = revenueIDs
                            };

                            queue.Add(sq);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; the method still filters and returns the rows read so
                // far.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaPOS, "", ex);
            }

            // SlipQueueFilterItem.All, or any value matching no case, skips filtering, so
            // pIsStandalone is then ignored and both standalone and non-standalone rows are
            // returned.
            switch (pFilter)
            {
                case SlipQueueFilterItem.Slips:
                    // Slips takes every type except Docket, provided the row is not a cash drawer
                    // row and its IsStandalone equals pIsStandalone.
                    queue = queue.Where(S => S.SlipType != SlipTypes.Docket && !S.IsCashDrawer && (pIsStandalone ? S.IsStandalone : !S.IsStandalone)).ToList(); //standalone - can either show either TPS items OR PMS items

                    break;
                case SlipQueueFilterItem.Dockets:
                    queue = queue.Where(S => S.SlipType == SlipTypes.Docket && !S.IsCashDrawer && (pIsStandalone ? S.IsStandalone : !S.IsStandalone)).ToList(); //standalone - can either show either TPS items OR PMS items

                    break;
                case SlipQueueFilterItem.CashDrawers:
                    // Cash drawer rows must match on both SlipType and the IsCashDrawer flag. A
                    // Docket row flagged IsCashDrawer therefore appears under none of the three
                    // filters, and a CashDrawer-typed row without the flag falls under Slips.
                    queue = queue.Where(S => S.SlipType == SlipTypes.CashDrawer && S.IsCashDrawer && (pIsStandalone ? S.IsStandalone : !S.IsStandalone)).ToList(); //standalone - can either show either TPS items OR PMS items

                    break;

            }


            return queue;
        }


        public static async Task<List<QueueItemController>> GetPrintingQueue()
        {
           // Returns every row regardless of type or standalone mode, because All matches no
           // filter case in LoadAll.
           return await LoadAll(SlipQueueFilterItem.All, false);
        }


        /// <summary>
        /// Get all slips in the printing queue table
        /// </summary>
        /// <returns></returns>
        public static async Task<List<SlipConstructorData>> GetSlipsToPrint(List<string> pInstalledPrinters, bool pIsStandalone = false)
        {
            // Each slip added here carries its row's SlipQueueID, so the printing side can report
            // success or failure per row through UpdatePOSPrinterQueue.
            var printConstructionData = new List<SlipConstructorData>();

            try
            {
                var slipsToPrint = await LoadAll(SlipQueueFilterItem.Slips, pIsStandalone);
                if (slipsToPrint == null || slipsToPrint.Count <= 0) return printConstructionData;

                foreach (var item in slipsToPrint)
                {
                    var constructionItems = new List<SlipConstructorData>();

                    try
                    {
                        // Only Order, Cashup, CashManagement and Payout build anything. Any other
                        // slip type leaves constructionItems empty, so its row is deleted below.
                        switch (item.SlipType)
                        {
                            case SlipTypes.Order:

                                //Check if user exists, if not dont try print
                                if (item.UserID <= 0)
                                {
                                    // This continue acts on the foreach, not the switch. The row
                                    // is neither printed, deleted nor marked failed, so it stays
                                    // queued until LoadAll's hourly purge removes it.
                                    continue;
                                }


                                // The stored order lines and per-printer product lists are passed
                                // through unchanged, and GetSlips also receives the installed
                                // printer names from the caller.
                                var posOrderPrintingModel = new OrderPrintModel
                                {
                                    PosTabID = item.PosTabID,
                                    UserID = item.UserID,
                                    POSTerminalID = item.POSTerminalID,

                                    TransactionIDs = item.TransactionIDs,
                                    PrintRaw = item.PrintRaw,
                                    IsVoid = item.IsVoid,

                                    OrderItems = item.OrderItems,
                                    ProductsPerPrinterList = item.ProductsPerPrinterList
                                };

                                bool isValidOrder, isValidLimitedService;
                                constructionItems = SlipOrderController.GetSlips(posOrderPrintingModel, pInstalledPrinters, out isValidOrder, out isValidLimitedService);

                                break;
                            case SlipTypes.Cashup:

                                // The row's standalone flag is passed as a separate argument
                                // rather than inside the model.
                                constructionItems = await SlipCashupController.GetSlips(new CashupPrintingModel
                                {
                                    CashupIDs = item.CashupIDs,
                                    CMSummaryUserIDs = item.CMSummaryUserIDs,
                                    POSTerminalID = item.POSTerminalID,
                                    PrintRaw = item.PrintRaw
                                }, item.IsStandalone);

                                break;

                            case SlipTypes.CashManagement:

                                // PrintRaw is fixed to false for cash management slips, while the
                                // other types copy the row's value.
                                constructionItems = await SlipCashupController.GetCashupManagementSlips(new CashupSummaryPrintingModel
                                {
                                    POSTerminalID = item.POSTerminalID,
                                    PrintRaw = false,

                                    CMIsSummaryCashup = item.CMIsSummaryCashup,
                                    CMSummaryUserIDs = item.CMSummaryUserIDs,
                                    CMIsStandalone = item.IsStandalone,
                                    CMRevenueCentreIDs = item.CMRevenueCentreIDs,
                                    CMStartDate = item.CMStartDate,
                                    CMEndDate = item.CMEndDate,
                                });

                                break;

                            case SlipTypes.Payout:

                                // Payout slips are built from the row's transaction IDs and the
                                // user who queued them.
                                constructionItems = await SlipPayoutController.GetSlips(new PayoutPrintModel
                                {
                                    POSTerminalID = item.POSTerminalID,
                                    PrintRaw = item.PrintRaw,
                                    TransactionsIDs = item.TransactionIDs,
                                    UserID = item.UserID,
                                });

                                break;
                        }

                        // A row that yields no slips is removed at once because there is nothing
                        // to send. A row that yields slips stays queued until its print result
                        // comes back.
                        if (constructionItems != null && constructionItems.Count > 0)
                        {
                            foreach (var slip in constructionItems)
                            {
                                slip.SlipQueueID = item.QueueID;
                                printConstructionData.Add(slip);
                            }
                        }

                        else
                        {
                            //Deleting will occur after generating the slip for the slip construction data
                            //Now failures will occur individually
                            await QueueItemController.Delete(item.QueueID);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The inner exception's message is preferred when present, so the stored
                        // reason names the underlying error: a wrapper whose inner message is X
                        // records "Error printing Slip: X".
                        var reason = ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message) ? ex.InnerException.Message : ex.Message;

                        // One bad row is marked failed and the loop continues with the next. If
                        // PrintFailure itself throws, the outer catch ends the loop.
                        await QueueItemController.PrintFailure(item.QueueID, "Error printing Slip: " + reason);
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaPOS, "Error printing Slip: " + item.QueueID + ", Reason: "+ reason, ex);

                    }
                }
            }
            catch (Exception ex)
            {
                // Reached if LoadAll throws or a failure handler throws; slips gathered before
                // that point are still returned.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaPOS, "Error getting slips to print", ex);
            }

            return printConstructionData;
        }

        public static async Task<List<DocketConstructionData>> GetFormattedDocketSlipsToPrint(bool pIsStandalone = false)
        {
            var docketData = new List<DocketConstructionData>();

            try
            {
                var docketsToPrint = await SlipQueueController.LoadAll(SlipQueueFilterItem.Dockets, pIsStandalone);
                if (docketsToPrint == null || docketsToPrint.Count <= 0) return docketData;

                foreach (var item in docketsToPrint)
                {
                    try
                    {
                        var data = await SlipDocketController.GetFormattedSlipData(item);
                        // Calling UpdatePOSPrinterQueue with Printed true deletes the row. Because
                        // DocketData is not set on this model, no docket print is logged and the
                        // print count is not changed.
                        if (data == null)
                        {
                            var model = new UpdateQueueModel
                            {
                                Printed = true,
                                QueueID = item.QueueID
                            };

                            //If data is null here then it has already printed from the pos,so can be removed from queue here
                            await UpdatePOSPrinterQueue(new List<UpdateQueueModel> { model });
                            continue;
                        }

                        // The queue ID lets the caller report this docket's result back per row.
                        data.SlipQueueID = item.QueueID;
                        docketData.Add(data);
                    }
                    catch (Exception ex)
                    {
                        var reason = ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message) ? ex.InnerException.Message : ex.Message;

                        await QueueItemController.PrintFailure(item.QueueID, "Error printing Docket: " + reason);
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaPOS, "Error printing Docket: " + item.QueueID + ", Reason: " + reason, ex);

                    }
                }
            }
            catch (Exception ex)

            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaPOS, "Error getting dockets to print", ex);
            }

            return docketData;
        }

        public static async Task<List<CashDrawerPrintingModel>> GetCashDrawerItemsToOpen(bool pIsStandalone = false)
        {
            var retVal = new List<CashDrawerPrintingModel>();


            try
            {

                var docketsToPrint = await SlipQueueController.LoadAll(SlipQueueFilterItem.CashDrawers, pIsStandalone);
                if (docketsToPrint == null || docketsToPrint.Count <= 0) return retVal;

                foreach (var item in docketsToPrint)
                {
                    try
                    {
                        // The drawer is opened through the printer configured on the row's
                        // terminal. Any error while loading that terminal marks the row failed
                        // instead of returning it.
                        var termID = await SdhTerminal.Load(item.POSTerminalID);
                        var cdm = new CashDrawerPrintingModel();
                        cdm.PrinterName = termID.Printer;
                        cdm.SlipQueueID = item.QueueID;
                        retVal.Add(cdm);

                        //Do not remove slip queue - android will handle this 

                    }
                    catch (Exception ex)
                    {
                        var reason = ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message) ? ex.InnerException.Message : ex.Message;

                        await QueueItemController.PrintFailure(item.QueueID, "Error printing Cash drawer: " + reason);
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaPOS, "Error printing Cash drawer: " + item.QueueID, ex);                  
                    }
                }
            }
            catch (Exception ex)

            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaPOS, "", ex);
            }

            return retVal;
        }

        #endregion

        #region Setters

        /// <summary>
        /// Update slips throughout slip data after posting to printing module
        /// </summary>
        /// <param name="pData"></param>
        public static async Task<bool> UpdatePOSPrinterQueue(List<UpdateQueueModel> pData)
        {
            // Starts true and is overwritten by each Delete, so only the last printed item's
            // delete decides the result: deletes returning true, false, true give true.
            // PrintFailure results never change it.
            bool updated = true;
            try
            {
                // A null pData throws here and the catch returns false. An exception partway
                // through leaves the remaining items unhandled.
                foreach (var data in pData)
                {
                    //Failure Reason caught, mark it as failed in the database
                    if (!data.Printed)
                    {
                        // A missing reason is replaced with a generic text so the row always has a
                        // stored failure reason.
                        await QueueItemController.PrintFailure(data.QueueID, string.IsNullOrEmpty(data.FailureReason) ? "Error Printing Slip" : data.FailureReason);
                    }
                    else
                    {
                        //Remove slips from queue
                        updated = await QueueItemController.Delete(data.QueueID);

                        // Only items carrying DocketData get the docket print logged and the tab's
                        // print count updated, and this happens after the row has already been
                        // deleted.
                        if (data.DocketData != null)
                        {
                            //Docket has printed from .net, need to log docket print and increase print count
                            await Printing.Formatted.DocketSlip.LogDocketPrint(data.DocketData.PosTab.PosTabID, data.DocketData.TableName, data.DocketData.BalanceDue, data.DocketData.ActiveUserID, data.DocketData.SupervisorID);
                            await Printing.Formatted.DocketSlip.UpdateDocketPrintCount(data.DocketData.PosTab.PosTabID, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception reports false, even when earlier items were handled.
                updated = false;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaPOS, "", ex);
            }

            return updated;
        }

        #endregion
    }
}
