/*
 * Builds the list shown for the print queue: every SlipQueue row of any type and either standalone
 * mode, joined with its table name and the queuing user's full name. Reading through LoadAll also
 * purges rows queued more than an hour ago.
 */
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{

    public class SlipQueueDisplayController
    {


        public static async Task<List<POSSlipQueueDisplayModel>> GetPrintingQueueDisplay()
        {
            var queueList = new List<POSSlipQueueDisplayModel>();

            var queue = await SlipQueueController.LoadAll(Infrastructure.Common.Enums.SlipQueueFilterItem.All, false);

            // Users are loaded once and matched in memory, while the table is loaded once per row;
            // a row with no matching user shows an empty name.
            var users = UsersController.LoadAll(false);

            foreach (var item in queue)
            {
                var tableName = (await TablesController.Load(item.PosTabID)).Name;
                var user = users.FirstOrDefault(U => U.UserID == item.UserID);

                var displayItem = new POSSlipQueueDisplayModel
                {
                    QueueID = item.QueueID,
                    SlipType = item.SlipType,
                    PosTabID = item.PosTabID,
                    TableName = tableName,
                    UserID = item.UserID,
                    UserName = user != null ? user.Firstname + " " + user.Lastname : "",
                    POSTerminalID = item.POSTerminalID,
                    DateQueued = item.DateQueued,
                    PrintRaw = item.PrintRaw,
                    FailureReason = item.FailureReason
                };

                queueList.Add(displayItem);
            }


            return queueList;
        }


    }
}
