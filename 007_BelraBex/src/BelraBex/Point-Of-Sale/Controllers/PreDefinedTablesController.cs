/*
 * Lists the active predefined tables held in GarletorCache.PredefinedTables. GetDataAsync runs the
 * static GetPredefinedTables on the thread pool through Task.Run, so the cache filter does not run
 * on the caller's thread. Any failure is logged and rethrown wrapped.
 */
namespace BelraBex.Point_Of_Sale.Controllers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Logging;

    using global::Infrastructure.Common.Enums;
    using global::Infrastructure.Common.Models;

    /// <summary>
    /// The pos pre defined tables controller.
    /// </summary>
    public class PreDefinedTablesController
    {
         public async Task<List<PredefinedTableModel>> GetDataAsync()
        {
            var tables = new List<PredefinedTableModel>();
            try
            {
                // The query copies the filtered items into a new list, so adding or removing items
                // in it does not change the cache.
                tables = await Task.Run(() => (from t in GetPredefinedTables() select t).ToList());
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "Could not get pre defined tables async: ", ex);
                throw new System.Exception("Could not get pre defined tables async", ex);
            }
            return tables;
        }

        /// <summary>
        ///     Gets the Predefined tables.
        /// </summary>
        public static List<PredefinedTableModel> GetPredefinedTables() =>
            (from U in GarletorCache.PredefinedTables where U.IsActive select U).ToList();
    }
}
