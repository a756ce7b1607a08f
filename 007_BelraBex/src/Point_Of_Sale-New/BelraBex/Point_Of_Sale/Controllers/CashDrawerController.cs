/*
 * Opens a cash drawer by saving a CashDrawer slip job to the queue rather than driving hardware
 * directly. Process fills a new queue item for the given user and terminal and returns whatever
 * its Save reports.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using BelraBex.Point_Of_Sale.Controllers.Slip_Controllers;
using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class CashDrawerController
    {
        /// <summary>
        /// Process Cash drawer
        /// </summary>
        /// <param name="pUserID"></param>
        /// <param name="pPosTerminalID"></param>
        /// <param name="pIsStandalone"></param>
        /// <returns></returns>
        public static async Task<bool> Process(int pUserID, int pPosTerminalID, bool pIsStandalone=false)
        {
            // The item carries only the user, the terminal, the current time and the cash-drawer
            // and standalone flags, with QueueID set to -1 before Save.
            QueueItemController pQueuItem = new QueueItemController()
            {
                QueueID = -1,
                SlipType = SlipTypes.CashDrawer,
                DateQueued = Methods.GetCurrentDate(),
                UserID = pUserID,
                POSTerminalID = pPosTerminalID,
                IsCashDrawer = true,
                IsStandalone = pIsStandalone
            };
            return await pQueuItem.Save();
        }
    }
}
