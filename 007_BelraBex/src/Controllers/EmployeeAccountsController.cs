using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class EmployeeAccountsController
    {
        /// <summary>
        /// Determines whether the active user is allowed to select an employee account or not
        /// </summary>
        /// <param name="pUserID">The user id</param>
        /// <returns>true/false</returns>
        public static async Task<bool> AllowEmployeeAccount(int pUserID)
        {
            return await PosEmployeeAccount.AllowEmployeeAccount(pUserID);
        }

        public static async Task<bool> IsStaffAcc(int pAccountID)
        {
            return await PosEmployeeAccount.IsStaffAcc(pAccountID);
        }

        /// <summary>
        /// Gets the amount for an employee account
        /// </summary>
        /// <param name="pProductID">The product id</param>
        /// <param name="pAmountPrice">The price of the product</param>
        /// <param name="pQty">The pos qty</param>
        /// <param name="pPOSTabID">The pos tab id</param>
        /// <param name="pStorageAreaID">The storage area id</param>
        /// <param name="pAccount">The account details</param>
        /// <returns></returns>
        public static async Task<decimal> GetStaffAmount(int pProductID, decimal pAmountPrice, int pQty, int pPOSTabID, int pStorageAreaID, SdlAccountModel pAccount)
        {
            var product = SdhProduct.GetProduct(pProductID);
            return await PosEmployeeAccount.GetStaffAmount(product, pAmountPrice, pQty, pStorageAreaID, pAccount);
        }

        /// <summary>
        /// Apply the amounts to the pos tab
        /// </summary>
        /// <param name="pPOSTabID">The pos tab id</param>
        /// <param name="pActiveUserID">The active user id</param>
        /// <returns>true or false</returns>
        public static async Task<bool> ApplyStaffAmountToTable(int pPOSTabID, int pActiveUserID)
        {
            SdhPosTabModel posTab = await SdhPosTab.Load(pPOSTabID);
            bool applied = await PosEmployeeAccount.ApplyStaffAmountToTable(posTab, pActiveUserID);
            if (applied)
            {
                await SdlActivityLog.AddActivity("User chose to apply the staff rate to existing table transactions.", ActivityCategory.Point_Of_Sale, pPOSTabID, pActiveUserID);
            }
            return applied;
        }

        /// <summary>
        /// Allocate the table to account
        /// </summary>
        /// <param name="pPOSTabID">The pos tab id</param>
        /// <param name="pAccountID">The account id</param>
        /// <param name="pName">The name of the table</param>
        /// <param name="pActiveUserID">The active user id</param>
        /// <returns>true or false</returns>
        public static async Task<bool> AllocateTableToAccount(int pPOSTabID, int pAccountID, string pName, int pActiveUserID)
        {
            SdhPosTabModel posTab = await SdhPosTab.Load(pPOSTabID);
            posTab.AccountID = pAccountID;
            posTab.Name = pName;
            posTab.ContactID = -1;
            posTab.Rooms = new List<int>();

            posTab = await SdhPosTab.Save(posTab);
            bool saved = posTab.Saved;
            if (saved)
            {
                await SdlActivityLog.AddActivity("Allocated table '" + posTab.Name + "' to the employee account of " + pName, ActivityCategory.Point_Of_Sale, pPOSTabID, pActiveUserID);
            }
            return saved;
        }
    }
}
