/*
 * Value type describing a recipe for stock issue: recipe ID, the recipe's product, storage area,
 * its StockIssueRecipeProductDetails entries, and measurement and category names.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct StockIssueRecipeDetails
    {
        public int RecipeID { get; set; }

        public SdhProductModel Product { get; set; }

        public int StorageAreaID { get; set; }

        public string StorageAreaName { get; set; }

        public List<StockIssueRecipeProductDetails> RecipeProducts { get; set; }

        /// <summary>
        /// This is a plain int here, not the MeasurementTypes enum used in
        /// StockIssueProductDetails.
        /// </summary>
        public int MeasurementTypeID { get; set; }

        public string Measurement { get; set; }

        public string CategoryName { get; set; }

        public string SubCategoryName { get; set; }
    }
}
