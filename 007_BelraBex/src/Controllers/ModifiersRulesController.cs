/*
 * Loads modifier rules through SdlModifierRules.LoadAll for the point-of-sale layer. GetDataAsync
 * passes -1 and false, and the false fills the include-inactive position that
 * GetValidModifierRules exposes as pInclInActive. Both methods log any exception against the
 * active venue and rethrow it wrapped with a message naming the operation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class ModifiersRulesController
    {
        /// <summary>
        /// Gets list of modifier rules
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlModifierRulesModel>> GetDataAsync()
        {
            try
            {
                return await SdlModifierRules.LoadAll(-1, false);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get modifier rules data async: ", ex);
                throw new Exception("Could not get modifier rules data async", ex);
            }
        }
        /// <summary>
        /// Gets list of valid modifier rules
        /// </summary>
        /// <param name="pProductID">POS Product ID</param>
        /// <param name="pInclInActive">Include inactive rules</param>
        /// <returns></returns>
        public static async Task<List<SdlModifierRulesModel>> GetValidModifierRules(int pProductID, bool pInclInActive = false)
        {
            try
            {
                return await SdlModifierRules.LoadAll(-1, pInclInActive);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get valid modifiers rules: ", ex);
                throw new Exception("Could not get valid modifiers rules", ex);
            }
        }
    }
}
