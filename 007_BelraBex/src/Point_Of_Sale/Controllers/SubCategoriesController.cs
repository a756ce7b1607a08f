/*
 * Returns active sales sub-categories from the shared cache: either all of them sorted by name, or
 * the ones a terminal shows for one category in that terminal's display sequence. Each path logs
 * failures against the active venue and rethrows them wrapped. GetDataAsync runs LoadAll on the
 * thread pool, so one failure there is logged twice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Infrastructure.Common.Models;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class SubCategoriesController
    {
        public async Task<List<SalesSubCategoryModel>> GetDataAsync()
        {
            var subCats = new List<SalesSubCategoryModel>();

            try
            {
                subCats = await Task.Run(() => LoadAll().ToList());
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not get sub categories data async: ", ex);
                throw new Exception("Could not get sub categories data async", ex);
            }

            return subCats;
        }

        public static List<SalesSubCategoryModel> LoadAll()
        {
            try
            {
                // Inactive entries are removed before sorting by Name, so active "Wine" and "Beer"
                // come back as "Beer", "Wine".
                return GarletorCache.SalesSubCategories.Where(C => C.IsActive == true).OrderBy(a => a.Name).ToList();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not Load Sub Categories: ", ex);
                throw new Exception("Could not Load Sub Categories", ex);
            }
        }

        public static async Task<List<SalesSubCategoryModel>> GetSubCategories(int pTerminalID, int pCategoryID)
        {
            var subCategories = new List<SalesSubCategoryModel>();

            try
            {
                var items = await StockDisplaySequences.SubCategorySequences.GetSubCategories(pTerminalID, pCategoryID);
                // The sequence order is applied before the activity filter, and Where keeps that
                // order.
                var itemsOrder = await StockDisplaySequences.SubCategorySequences.OrderBySequence(pTerminalID, pCategoryID, items);

                // When the ordered result is empty, the method returns the empty list created
                // above rather than null.
                if (itemsOrder.Count > 0)
                { 
                    subCategories = itemsOrder.Where(U => U.IsActive == true).Select(U => U).ToList(); //order by sequence first
                }
            }
            catch(Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not Get Sub Categories: ", ex);
                throw new Exception("Could not Get Sub Categories", ex);
            }

            return subCategories;
        }
    }
}
