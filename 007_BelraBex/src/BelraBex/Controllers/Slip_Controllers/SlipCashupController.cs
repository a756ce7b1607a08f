/*
 * Builds and queues cash-up slips. Process and ProcessPOSCashupManagementSlip turn printing models
 * into new SlipQueue rows through QueueItemController.Save, using QueueID -1 so an INSERT is
 * built. GetSlips and GetCashupManagementSlips build the slip data itself, and GetSlips also
 * writes an activity entry for each cash-up ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Utilities;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    public class SlipCashupController
    {
        /// <summary>
        /// Loads the terminal and builds one combined slip covering every cash-up in
        /// pItem.CashupIDs, returned as a one-element list.
        /// </summary>
        public static async Task<List<SlipConstructorData>> GetSlips(CashupPrintingModel pItem,bool pIsStandalone=false)
        {
            
            SdhTerminalModel location = await SdhTerminal.Load(pItem.POSTerminalID);
            SlipConstructorData slip = await BelraBex.Point_Of_Sale.Printing.Formatted.CashupSlip.GetCashUpSlip(pItem.CashupIDs, pItem.CMSummaryUserIDs, location,pIsStandalone);
            slip.SlipType = SlipTypes.Cashup;
            var slips = new List<SlipConstructorData> { slip };
            if (slips.Count > 0)
            {
                // One entry is written per cash-up ID, so a slip covering three cash-ups logs
                // three entries.
                foreach (var id in pItem.CashupIDs)
                {
                    await ActivityLogsController.AddPosActivity("User Printed POS Cash Up " + id.ToString(),-1, -1);
                }
            }
            return (slips);
        }

        public static async Task<List<SlipConstructorData>> GetCashupManagementSlips(CashupSummaryPrintingModel pItem)
        {
            SlipConstructorData slip = await BelraBex.Point_Of_Sale.Printing.Formatted.CashupSlip.GetCashupManagementSlipData(pItem);
            slip.SlipType = SlipTypes.CashupSummary;
            return new List<SlipConstructorData> { slip };
        }

        /// <summary>
        /// Queues a cash-up slip for later printing and returns Save's result. The single CashupID
        /// and UserID stay -1, because the IDs travel in CashupIDs and CMSummaryUserIDs.
        /// </summary>
        public static async Task<bool> Process(CashupPrintingModel pData,bool pIsStandalone=false)
        {
            var queueItemController = new QueueItemController
            {
                QueueID = -1,
                SlipType = SlipTypes.Cashup,
                DateQueued = Methods.GetCurrentDate(),
                PrintRaw = false,
                UserID = -1,
                POSTerminalID = pData.POSTerminalID,
                CashupID = -1,
                IsStandalone = pIsStandalone,
                CashupIDs = pData.CashupIDs,
                CMSummaryUserIDs = pData.CMSummaryUserIDs
            };
            return (await queueItemController.Save());
        }
        /// <summary>
        /// Queues a cash-up summary slip. The daily cash-up date is fixed at the lowest SQL
        /// datetime value, which keeps that column in range.
        /// </summary>
        public static async Task<bool> ProcessPOSCashupManagementSlip(CashupSummaryPrintingModel pData)
        {
            var queueItemController = new QueueItemController
            {
                QueueID = -1,
                SlipType = SlipTypes.CashupSummary,
                DateQueued = Methods.GetCurrentDate(),
                PrintRaw = false,
                POSTerminalID = pData.POSTerminalID,
                CMIsSummaryCashup=pData.CMIsSummaryCashup,
                CMStartDate=pData.CMStartDate,
                CMEndDate=pData.CMEndDate,
                CMSummaryUserIDs=pData.CMSummaryUserIDs,
                CMCashupDate=System.Data.SqlTypes.SqlDateTime.MinValue.Value,
                CMRevenueCentreIDs=pData.CMRevenueCentreIDs,

            };
            return (await queueItemController.Save());
        }
    }
}
