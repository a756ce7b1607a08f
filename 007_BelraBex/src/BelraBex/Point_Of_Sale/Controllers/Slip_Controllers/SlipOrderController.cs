/*
 * Builds the print data for table order slips and queues order print jobs. GetSlips loads the
 * terminal and the transactions named in the print model. Unless the order is a void, it adds
 * claimed transactions missing from the order item list. It then passes everything to
 * ProcessSlip.GetPOSOrderSlips, which builds the slips and sets the two out flags. Process first
 * runs stock returns and then queues a tableOrder item: voids are saved with their transaction
 * IDs, while other orders go through ClaimAndSaveOrder.
 */
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex.Point_Of_Sale.Printing.Formatted;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    public class SlipOrderController
    {
        public static List<SlipConstructorData> GetSlips(OrderPrintModel pItem, List<string> pInstalledPrinters, out bool pPrintError, out bool pCombinedPrinterNotFound)
        {
            // Out parameters must be set before any return, so both flags start false and the
            // early empty returns report no error.
            pPrintError = pCombinedPrinterNotFound = false;
            // A null or empty ID list yields an empty slip list without loading anything.
            if (pItem.TransactionIDs == null || pItem.TransactionIDs.Count <= 0)
            {
                return new List<SlipConstructorData>();
            }

            List<SlipConstructorData> returnSlipData = new List<SlipConstructorData>();
            try
            {
                SdhTerminalModel terminal = SdhTerminal.Load(pItem.POSTerminalID).Result;
                // The IDs are joined into an IN clause; for example IDs 5 and 9 give "IN (5,9)".
                List<SdhTransactionModel> claimedTransactions = SdhTransaction.LoadTransactions(" WHERE SdTransactions.TransactionID IN (" + string.Join(",", pItem.TransactionIDs.Select(x => x.ToString()).ToArray()) + ")").Result;
                // If none of the requested transactions load, there is nothing to print and an
                // empty list is returned.
                if (claimedTransactions == null || claimedTransactions.Count <= 0)
                {
                    return new List<SlipConstructorData>();
                }

                // Void prints use the caller's item list as given; other prints also include
                // claimed transactions the caller did not list.
                List<PosTransactionListViewDetails> orderItems = pItem.IsVoid ? pItem.OrderItems : appendUnlistedTransactions(pItem.OrderItems, claimedTransactions);
                string tableName = SdhPosTab.GetName(pItem.PosTabID).Result;
                _ = SdhPosTab.GetHeldByUserID(pItem.PosTabID).Result;

                // GetPOSOrderSlips overwrites both out flags. ProcessWithMessage is true when any
                // product-per-printer entry carries a comment.
                returnSlipData = ProcessSlip.GetPOSOrderSlips(new POSPrintDetails()
                {
                    PosTabId = pItem.PosTabID,
                    IsVoid = pItem.IsVoid,
                    PosTerminal = terminal,
                    Trans = claimedTransactions,
                    ProcessWithMessage = pItem.ProductsPerPrinterList.Any(P => !string.IsNullOrEmpty(P.mComment)),
                    PosProductsPerPrinterList = pItem.ProductsPerPrinterList,
                    TableName = tableName,
                    UserId = pItem.UserID,
                    CombinedPrinter = string.Empty,
                    TransactionListViewDetails = orderItems,
                    EnablePlateControl = false,
                    UsingLocalPrinting = false,
                    ActiveUserID = pItem.UserID,
                    PosTerminalID = pItem.POSTerminalID,
                    ReturnsStruct = new List<POSReturnStock>()
                },
                pInstalledPrinters,
                out pPrintError,
                out pCombinedPrinterNotFound);
            }
            catch (Exception e)
            {
                // The inner exception's message is logged when it exists and is not empty;
                // otherwise the outer message is used.
                string exInnerMessage = e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) ? e.InnerException.Message : e.Message;
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.ErrorLog, "Error getting slip data: " + exInnerMessage, e);
            }
            // After a caught exception this is the initial empty list, unless GetPOSOrderSlips had
            // already returned.
            return returnSlipData;
        }

        public async static Task<bool> Process(POSPrintDetails pPrintDetails, bool pIsStandalone = false)
        {
            // Stock returns are processed and awaited before the print job is queued.
            await Task.Run(async () => await TransactionsController.DoPOSReturns(pPrintDetails.ReturnsStruct, pPrintDetails.ActiveUserID, pPrintDetails.PosTerminalID));

            QueueItemController queueItem = new QueueItemController
            {
                QueueID = -1,
                SlipType = Infrastructure.Common.Enums.SlipTypes.tableOrder,
                DateQueued = Methods.GetCurrentDate(),
                PrintRaw = false,
                PosTabID = pPrintDetails.PosTabId,
                UserID = pPrintDetails.UserId,
                POSTerminalID = pPrintDetails.PosTerminalID,
                ProductsPerPrinterList = pPrintDetails.PosProductsPerPrinterList,
                OrderItems = pPrintDetails.TransactionListViewDetails,
                IsVoid = pPrintDetails.IsVoid,
                IsStandalone = pIsStandalone
            };
            // For a void, the queue item carries the transaction IDs and the result of Save is
            // returned. Otherwise the order is claimed and saved, and true is returned whatever
            // happened.
            if (pPrintDetails.IsVoid)
            {
                queueItem.TransactionIDs = pPrintDetails.Trans.Select(T => T.TransactionID).ToList();
                return await queueItem.Save();
            }
            else
            {
                await queueItem.ClaimAndSaveOrder();
                return true;
            }
        }

        //Appends claimed order items that are missing from the list
        private static List<PosTransactionListViewDetails> appendUnlistedTransactions(List<PosTransactionListViewDetails> pOrderItems, List<SdhTransactionModel> pClaimedTrans)
        {
            // A null input is treated as an empty list. When nothing needs adding, the caller's
            // own list instance is returned.
            List<PosTransactionListViewDetails> cList = pOrderItems ?? new List<PosTransactionListViewDetails>();
            // Transaction IDs already present in the item list, used to skip duplicates.
            HashSet<int> listedIDs = new HashSet<int>(cList.Select(I => I.TransactionId));

            // Only transactions with a product ID above zero that are not already listed are kept,
            // sorted by ID. For example, with listed {3} and claimed 7, 3 and 5, items 5 and 7 are
            // appended in that order.
            List<PosTransactionListViewDetails> nList = pClaimedTrans
            .Where(T => T.ProductID > 0 && !listedIDs.Contains(T.TransactionID))
            .OrderBy(T => T.TransactionID)
            .Select(T => new PosTransactionListViewDetails
            {
                Text = T.Comments ?? "",
                IsProcessed = false,
                TransactionId = T.TransactionID,
                Quantity = (int)T.Quantity,
                SubItemsCount = 1
            })
            .ToList();

            // Nothing to add, so the input list is returned unchanged.
            if (nList.Count <= 0)
            {
                return cList;
            }

            // The additions go into a copy, so the caller's list is not modified.
            List<PosTransactionListViewDetails> oList = new List<PosTransactionListViewDetails>(cList);
            oList.AddRange(nList);

            return oList;
        }
    }
}
