/*
 * Builds payout slips and queues payout print jobs. GetSlips loads the transactions named in the
 * model, the terminal and the user's name, and produces one slip for each loaded transaction.
 * Process queues a payoutSlip item that carries the same transaction IDs, takes its raw-print
 * setting from the terminal, and returns the result of Save.
 */
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    public class SlipPayoutController
    {
        public static async Task<List<SlipConstructorData>> GetSlips(PayoutPrintModel pItem)
        {
            // The IDs are comma-joined for the IN clause; for example [4, 8] becomes "4,8".
            string sqlWhere = string.Join(",", pItem.TransactionsIDs);
            List<SdhTransactionModel> trans = await SdhTransaction.LoadTransactions(" WHERE TransactionID IN (" + sqlWhere + ")");
            SdhTerminalModel terminal = await SdhTerminal.Load(pItem.POSTerminalID);
            string user = SdlUser.GetUserFirstLastName(pItem.UserID);
            List<SlipConstructorData> returnData = new List<SlipConstructorData>();
            // There is one slip per loaded transaction, in load order, so IDs that match nothing
            // produce no slip.
            foreach (SdhTransactionModel transaction in trans)
            {
                returnData.Add(Printing.Unformatted.PayoutSlip.GetPayOutSlip(transaction, terminal, user));
            }
            return returnData;
        }

        public async static Task<bool> Process(PayoutPrintModel pData, bool pIsStandalone = false)
        {
            // The terminal is loaded here only to copy its PrintRaw setting onto the queue item.
            SdhTerminalModel Terminal = await SdhTerminal.Load(pData.POSTerminalID);
            QueueItemController queueItem = new QueueItemController
            {
                QueueID = -1,
                SlipType = Infrastructure.Common.Enums.SlipTypes.payoutSlip,
                DateQueued = Methods.GetCurrentDate(),
                PrintRaw = Terminal.PrintRaw,
                UserID = pData.UserID,
                POSTerminalID = pData.POSTerminalID,
                TransactionIDs = pData.TransactionsIDs,
                IsStandalone = pIsStandalone
            };
            return await queueItem.Save();
        }


    }
}
