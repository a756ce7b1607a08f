/*
 * Holds an online ordering product with its category, image, modifier and price data. The ID
 * fields start at -1, IsActive starts at true, and Clone gives a quick copy.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class OnlineOrderingProductModel
    {
        public string ProductName { get; set; } = string.Empty;
        public string ProductDescription { get; set; } = string.Empty;
        /// <summary>
        /// OnlineOrderingProductID, ImageID, CategoryID and SubCategoryID start at -1. ProductID
        /// starts at 0.
        /// </summary>
        public int OnlineOrderingProductID { get; set; } = -1;
        public int ProductID { get; set; }
        public int ImageID { get; set; } = -1;
        public int CategoryID { get; set; } = -1;
        public int SubCategoryID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public bool HasModifier { get; set; }
        public bool SelectOnlyOneModifier { get; set; }
        public string Base64Image { get; set; }
        public bool ImageChanged { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// SubRows has no initializer, so it is null until assigned.
        /// </summary>
        public List<SellingOptionsModel> SubRows { get; set; }
        public string SalesCategory { get; set; }
        public string SalesSubCategory { get; set; }
        public bool Saved { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The clone and the original share the same SubRows
        /// list, so adding to one list shows in the other.
        /// </summary>
        public OnlineOrderingProductModel Clone()
        {
            return (OnlineOrderingProductModel)this.MemberwiseClone();
        }
    }
}
