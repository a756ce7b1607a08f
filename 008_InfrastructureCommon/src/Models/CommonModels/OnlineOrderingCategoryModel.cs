/*
 * Describes a category that nests itself through SubCategories. That list stays null until it is
 * assigned.
 */
using System.Collections.Generic;
namespace Infrastructure.Common.Models
{
    public class OnlineOrderingCategoryModel
    {
        public int CategoryID { get; set; }
        public string Name { get; set; }
        public int DisplayIndex { get; set; }
        public List<OnlineOrderingCategoryModel> SubCategories { get; set; }
    }
}
