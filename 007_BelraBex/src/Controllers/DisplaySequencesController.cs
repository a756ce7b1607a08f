using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
//using Infrastructure.Common.ViewModels;
using DatabaseHandlers.DatabaseInterface;
//using Infrastructure.Common.ViewModels.Base;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class DisplaySequencesController
    {
        /// <summary>
        /// The controller which gets called for load up of POS category tiles.
        /// </summary>
        public class CategorySequencesController
        {
            /// <summary>
            /// GETs all category data asynchronously
            /// </summary>
            /// <returns>List of all category models in the POS</returns>
            public async Task<List<CategorySequenceModel>> GetDataAsync()
            {
                try
                {
                    return await StockDisplaySequences.CategorySequences.GetDisplaySequence(-1);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get category display sequences data async: ", ex);
                    throw new Exception("Could not get category display sequences data async", ex);
                }
            }
        }

        public class SubCategorySequencesController
        {
            /// <summary>
            /// GETs all sub category data asynchronously
            /// </summary>
            /// <returns>List of all sub category models</returns>
            public async Task<List<SubCategorySequenceModel>> GetDataAsync()
            {
                try
                {
                    return await StockDisplaySequences.SubCategorySequences.GetDisplaySequence(-1, -1);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get sub category display sequences data async: ", ex);
                    throw new Exception("Could not get sub category display sequences data async", ex);
                }
            }
        }

        public class ProductSequencesController
        {
            /// <summary>
            /// get all product data asynchronously
            /// </summary>
            /// <returns>collection of all product seqeunce models</returns>
            public async Task<List<ProductSequenceModel>> GetDataAsync()
            {
                try
                {
                    return await StockDisplaySequences.ProductSequences.GetAllProductSequences();
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get category display sequences data async: ", ex);
                    throw new Exception("Could not get category display sequences data async", ex);
                }
            }
        }
    }
    
}
