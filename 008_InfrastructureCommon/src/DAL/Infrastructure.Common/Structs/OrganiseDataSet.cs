/*
 * Node builds a labelled tree whose entries carry NodeInfo product data. Each new Node starts with
 * an empty label, a new NodeInfo and an empty child list, so a fresh node can be read and appended
 * to without null checks. NodeInfo holds product, storage-area, type, rate and category IDs,
 * display colours in both System.Drawing and string form, and stock flags. CalculationType groups
 * five decimal pricing figures.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace Infrastructure.Common.Structs
{
    public class Node
    {
        public string Label
        { get; set; } = "";

        public NodeInfo Data
        { get; set; } = new NodeInfo();

        public List<Node> Children
        { get; set; } = new List<Node>();
    }

    public class NodeInfo
    {
        public int ProductID { get; set; }

        public int StorageAreaID { get; set; }

        public int ProductTypeID { get; set; }

        public int PackageRateNameID  { get; set; }

        public int SubCategoryID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public System.Drawing.Color ForeColor { get; set; }

        public string HTMLForeColor { get; set; }

        public System.Drawing.Color BackColor { get; set; }

        public string HTMLBackColor { get; set; }

        public bool IsStockItem { get; set; }

        public int ReOrderLevel { get; set; }

        public int ImageIndex { get; set; }

        public bool IsMiniBarProduct { get; set; }
    }

    public struct CalculationType
    {
        public decimal mPriceIncl { get; set; }

        public decimal mPriceExcl { get; set; }

        public decimal mGpPercentage { get; set; }

        public decimal mGpAmount { get; set; }

        public decimal mCostPrice { get; set; }
    }
}
