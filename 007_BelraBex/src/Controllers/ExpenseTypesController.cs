using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;


namespace BelraBex.Point_Of_Sale.Controllers
{
    public class ExpenseTypesController
    {
        /// <summary>
        /// Expense types data
        /// </summary>
        /// <returns>List of ExpenseTypes</returns>
        public async Task<List<SdlExpenseTypeModel>> GetDataAsync()
        {
            var retVal = new List<SdlExpenseTypeModel>();
            try
            {
                retVal = await Task.Run(() => GetPOSExpenseTypes().ToList());
                return retVal;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get expense types data async: ", ex);
                throw new Exception("Could not get expense types data async", ex);
            }
        }

        /// <summary>
        /// Get all the active POS Expense Types
        /// </summary>
        /// <returns>List of GarletorExpenseTypeModel</returns>
        public static List<SdlExpenseTypeModel> GetPOSExpenseTypes()
        {
            return (from PT in GarletorCache.ExpenseTypes where PT.IsActive select PT).ToList();
        }

        /// <summary>
        /// Get all the POS Expense Types
        /// </summary>
        /// <returns>List of GarletorExpenseTypeModel</returns>
        public static List<SdlExpenseTypeModel> GetAllPOSExpenseTypes()
        {
            return GarletorCache.ExpenseTypes;
        }
    }
}
