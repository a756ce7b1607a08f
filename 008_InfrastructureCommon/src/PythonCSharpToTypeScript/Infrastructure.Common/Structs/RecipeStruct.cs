/*
 * Describes one recipe: ID, name, product type, its product list, a cost price with its date, and
 * flags for never sold, can be sold as double and never issued.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct RecipeStruct
    {
        public int RecipeID { get; set; }
        public string Name { get; set; }
        public int ProductTypeID { get; set; }
        public List<RecipeProductDetails> Products { get; set; }
        public decimal CostPrice { get; set; }
        public DateTime CostPriceDate { get; set; }
        public bool NeverSold { get; set; }
        public bool CanBeSoldAsDouble { get; set; }
        public bool NeverIssued { get; set; }
    }
}
