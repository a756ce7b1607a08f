/*
 * ProductCategories holds five lists of combo entries: one for the main category and one each for
 * sub-category levels 2 to 5. Each entry carries a category ID, product type ID, display text and
 * active flag, and the lists are null by default.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ProductCategories
    {
        public List<CategoriesComboStructs> MainCategory { get; set; }
        public List<CategoriesComboStructs> SubCategories2 { get; set; }
        public List<CategoriesComboStructs> SubCategories3 { get; set; }
        public List<CategoriesComboStructs> SubCategories4 { get; set; }
        public List<CategoriesComboStructs> SubCategories5 { get; set; }
    }

    public struct CategoriesComboStructs
    {
        public int CategoryID { get; set; }
        public int ProductTypeID { get; set; }
        public string Text { get; set; }
        public bool IsActive { get; set; }
    }
}
