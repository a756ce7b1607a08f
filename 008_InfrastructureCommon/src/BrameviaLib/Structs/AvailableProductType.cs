/*
 * Available products and rooms for one product type. Count is its own settable value and is not
 * computed from the lists, and copying the struct shares both lists with the copy.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct AvailableProductType {
        public List<int> ProductID { get; set; }
        public int Count { get; set; }
        public List<string> Rooms { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public int ProductTypeID { get; set; }
    }
}
