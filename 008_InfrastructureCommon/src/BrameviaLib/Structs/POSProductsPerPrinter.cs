/*
 * Products grouped by printer. Each POSProductsPerPrinter has two printer-name fields, a comment
 * and a list of ProductForPrint lines with category, comment, an int amount and quantity. The list
 * is null until assigned.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ProductForPrint
    {
        public int ProductID { get; set; }
        public int CategoryID { get; set; }
        public string Comment { get; set; }
        public int Amount { get; set; }
        public int Quantity { get; set; }
    }

    public struct POSProductsPerPrinter
    {
        public int mId { get; set; }
        public string mPrinter { get; set; }
        public string mPrinter2 { get; set; }
        public string mComment { get; set; }

        public List<ProductForPrint> mProducts { get; set; }
    }
}
