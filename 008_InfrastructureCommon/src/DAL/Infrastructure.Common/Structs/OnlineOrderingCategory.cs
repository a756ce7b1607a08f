/*
 * Reference type forming a category tree, in which each category holds a list of child categories
 * of the same type.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public class OnlineOrderingCategory
    {
        public int CategoryID { get; set; }

        public string Name { get; set; }
 
        public int DisplayIndex { get; set; }

        public List<OnlineOrderingCategory> SubCategories { get; set; }
    }
}
