/*
 * Value type for one product within a recipe: recipe ID, quantity in the recipe, the product and
 * its balance, storage area, issue quantity, both measurement strings and portions available.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct StockIssueRecipeProductDetails
    {
        public int RecipeID { get; set; }

        public decimal QuantityInRecipe { get; set; }

        public SdhProductModel Product { get; set; }

        public decimal ProductBalance { get; set; }

        public int StorageAreaID { get; set; }

        public decimal IssueQuantity { get; set; }

        public string MasterMeasurement { get; set; }

        public string Measurement { get; set; }

        public decimal PortionsAvailable { get; set; }
    }
}
