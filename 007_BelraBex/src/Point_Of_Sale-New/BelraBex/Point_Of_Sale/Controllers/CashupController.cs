using Infrastructure.Common;
using Infrastructure.Common.Structs;
//using Logic;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class CashupController
    {
        /// <summary>
        /// Returns if any outstanding cashups exist
        /// </summary>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public static async Task<bool> AnyOutstandingPOSCashups(int pUserID)
        {
            return await Cashup.AnyOutstandingCashups(pUserID);
        }
        /// <summary>
        /// Returns if user has cashup for a different revenue
        /// </summary>
        /// <param name="pRevenueID"></param>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public static async Task<bool> UserHasCashupForDifferentRevenue(int pRevenueID, int pUserID)
        {
            return await Cashup.UserHasCashupForDifferentRevenue(pRevenueID, pUserID);
        }
        /// <summary>
        /// performs the cashup
        /// </summary>
        /// <param name="pActiveUserID"></param>
        /// <param name="pUsers"></param>
        /// <returns></returns>
        public static async Task<List<CashupResponseStruct>> PerformPOSCashup(int pActiveUserID, List<UsersModel> pUsers)
        {
            return await Cashup.PerformCashup(pActiveUserID, pUsers);
        }
        /// <summary>
        /// saves the cashup payments
        /// </summary>
        /// <param name="pCashupUserPayments"></param>
        /// <param name="pCashupID"></param>
        /// <returns></returns>
        public static async Task<bool> SavePOSCashupPayments(List<UserCashupPayments> pCashupUserPayments, int pCashupID)
        {
            return await CashupPayments.SaveCashupPayments(pCashupID, pCashupUserPayments);
        }
        /// <summary>
        /// updates the float amount
        /// </summary>
        /// <param name="pFloatAmount"></param>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public static async Task<bool> UpdatePOSFloatAmount(decimal pFloatAmount, int pUserID)
        {
            return await SdlUser.UpdateFloatAmount(pFloatAmount, pUserID);
        }
        /// <summary>
        /// loads the turnover amounts
        /// </summary>
        /// <param name="pUserID"></param>
        /// <param name="pTerminalNos"></param>
        /// <returns></returns>
        public static async Task<CashUpTurnoverModel> LoadPOSTurnOverAmounts(int pUserID, List<string> pTerminalNos)
        {
            return await Cashup.LoadTurnOverAmounts(pUserID, pTerminalNos);
        }
        /// <summary>
        /// Populate the cashup cash on hand details
        /// </summary>
        /// <returns></returns>
        public static List<CashOnHandModel> PopulatePOSCashOnHand()
        {
            return Cashup.PopulateCashOnHand();
        }
        /// <summary>
        /// Loads the cashup users for revenue
        /// </summary>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public static async Task<List<UsersModel>> LoadCashUpUsers(int pUserID = -1)
        {
            return await Cashup.LoadCashupUsersPerRevCentre(pUserID);
        }
    }
}
