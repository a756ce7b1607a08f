/*
 * Recipe values: a recipe listing row, a costing row with selling prices, profit and its recipe, a
 * save result, and product detail lines with quantities, units and cost.
 */
using Infrastructure.Common.Models;
using System;

namespace Infrastructure.Common.Structs
{
    public struct WebRecipeStruct
    {
        public int RecipeID { get; set; }
        public string Name { get; set; }
        public int ProductTypeID { get; set; }
        public decimal CostPrice { get; set; }
        public DateTime CostPriceDate { get; set; }
        public bool NeverSold { get; set; }
        public bool CanBeSoldAsDouble { get; set; }
        public bool NeverIssued { get; set; }
    }

    public struct RecipeCostingsStruct
    {
        public int RecipeID { get; set; }
        public string RecipeName { get; set; }
        public decimal CostPrice { get; set; }
        public int ProductTypeID { get; set; }
        /// <summary>
        /// SellingPrice, ProfitMarginPercent, SellingPriceExcl and Profit are separate stored
        /// decimals, with no calculation between them here.
        /// </summary>
        public decimal SellingPrice { get; set; }
        public bool IsTaxable { get; set; }
        public decimal ProfitMarginPercent { get; set; }
        public decimal SellingPriceExcl { get; set; }
        public decimal Profit { get; set; }
        public RecipeStruct Recipe { get; set; }
    }

    public struct RecipeCostingsResult
    {
        public bool Saved { get; set; }
        public string ResultMessage { get; set; }
    }

    public struct RecipeProductDetails
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public int ProductTypeId { get; set; }
        /// <summary>
        /// Qty and Units are decimal, so fractional values such as 0.25 are exact.
        /// </summary>
        public decimal Qty { get; set; }
        public decimal Units { get; set; }
        public decimal CostPrice { get; set; }
        public DateTime CostPriceDate { get; set; }
        public int MeasurementTypeId { get; set; }
        public string Measurement { get; set; }
        /// <summary>
        /// RecipeId is a separate field from ProductId and sits beside IsRecipe. When unassigned it
        /// is 0.
        /// </summary>
        public bool IsRecipe { get; set; }
        public int RecipeId { get; set; }
    }
}
