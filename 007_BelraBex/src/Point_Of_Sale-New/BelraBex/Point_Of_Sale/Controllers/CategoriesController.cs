/*
 * Provides product categories to the POS. The sync path returns every active category from the
 * cache, sorted by name. GetCategories builds one terminal's category list: it takes the
 * terminal's cached categories in display-sequence order and keeps the active ones that are not
 * blocked for POS. It then emits an entry for each storage-printer link the terminal has for that
 * category. Errors on both paths are logged and rethrown wrapped in a new exception.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class CategoriesController
    {
        #region + Sync 
        public async Task<List<SalesProductTypeModel>> GetDataAsync()
        {
            List<SalesProductTypeModel> items = new List<SalesProductTypeModel>();
            try
            {
                // Task.Run moves the synchronous cache read onto a thread-pool thread.
                items = await Task.Run(() => { return GetAllCategories(); });

            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SyncFail, "Could not get categories data async: ",ex);
                throw new System.Exception("Could not get categories data async", ex);
            }
            return items;
        }

        #endregion
        
        
        #region + Load Categories

        public static List<SalesProductTypeModel> GetAllCategories()
        {
            // Filters the cached categories to active ones and sorts them by name; categories
            // blocked for POS are still included.
            return (SdlCache.SalesProductTypes.Where(C => C.IsActive).ToList().OrderBy(A => A.Name).ToList());  
        }

        /// <summary>
        /// Returns all pos categories of a terminal
        /// </summary>
        /// <param name="pPOSTerminalID"></param>
        /// <returns></returns>
        public static async Task<List<POSCategoryModel>> GetCategories(int pPOSTerminalID)
        {
            try
            {
                List<POSCategoryModel> categories = new List<POSCategoryModel>();
                // A terminal ID of zero or less returns an empty list without touching the cache
                // or the terminal.
                if (pPOSTerminalID <= 0)
                {
                    return categories;
                }
                List<SalesProductTypeModel> cachedCategoryList = StockDisplaySequences.CategorySequences.GetCategories(pPOSTerminalID);
                // The output keeps this sequence order, so categories appear in the stored display
                // order, not by name.
                List<SalesProductTypeModel> orderedCategories = await StockDisplaySequences.CategorySequences.OrderBySequence(pPOSTerminalID, cachedCategoryList);
                
                // The terminal model supplies CategoryStoragePrinterList. A category with no link
                // there is left out even when it is active.
                var terminalModel = await SdhTerminal.Load(pPOSTerminalID);
                foreach (var PT in orderedCategories)
                {
                    if (PT.IsActive && !PT.BlockPOS)
                    {
                        foreach (Infrastructure.Common.Structs.CategoryStoragePrinter CatPrint in terminalModel.CategoryStoragePrinterList.Where(a => a.CategoryID == PT.SalesProductTypeID).ToList())
                        {
                            var category = new Infrastructure.Common.Structs.POSCategoryModel
                            {
                                ProductTypeID = PT.SalesProductTypeID,
                                Name = PT.Name,
                                Description = PT.Description
                            };
                            // StorageAreaID is copied only when positive; otherwise it keeps the
                            // model's default.
                            if (CatPrint.StorageAreaID > 0)
                            {
                                category.StorageAreaID = CatPrint.StorageAreaID;
                            }
                            // Contains relies on POSCategoryModel's equality, so whether two links
                            // for one category collapse into a single entry depends on how that
                            // type compares.
                            if (!categories.Contains(category))
                            {
                                categories.Add(category);
                            }
                        }
                    }
                }
                return categories;
 
                
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not Get Categories: ", ex);
                throw new Exception("Could not Get Categories",ex);
            }
        }

        #endregion
    }
}
