/*
 * Holds one product line of an online order: the product, its price and quantity, a list of
 * integer modifiers and an instruction. The three IDs start at -1 until assigned.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class OnlineOrderProductModel
    {
        public int OnlineOrderProductID { get; set; } = -1;

        public int OrderID { get; set; } = -1;

        public int ProductID { get; set; } = -1;

        public decimal Price { get; set; }

        public int Quantity { get; set; }

        public List<int> Modifiers { get; set; } = new List<int>();

        public string SpecialInstruction { get; set; } = string.Empty;

        public bool Saved { get; set; }
    }
}
