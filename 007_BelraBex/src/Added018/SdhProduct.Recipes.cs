using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>The active products a recipe can take (not rooms or conference venues) of the category and sub-category (-1: all) whose name holds the search text, by name.</summary>
        public static List<RecipeProdListStruct> GetRecipeProductsList(int pCategoryID, int pSubCategoryID, string pSearchStr)
        {
            return SdlCache.Products.Where(P => P.IsActive && !IsAccommodation(P.ProductID) && !IsConference(P.ProductID)
                                                && (pCategoryID <= 0 || P.ProductTypeID == pCategoryID)
                                                && (pSubCategoryID <= 0 || P.SubCategoryID == pSubCategoryID)
                                                && (string.IsNullOrEmpty(pSearchStr) || (P.Name ?? "").ToLower().Contains(pSearchStr.ToLower())))
                                    .OrderBy(P => P.Name)
                                    .Select(P => new RecipeProdListStruct() { ProductID = P.ProductID, Product = P.Name })
                                    .ToList();
        }
    }
}
