/*
 * Bundles a goods-received header, its detail and on-hand lists, flags and the acting user ID.
 * Copies of this struct still share the same List instances.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct GoodsReceivedOnHandData
    {
        public GoodsReceivedHeaderModel Header { get; set; }

        public System.Collections.Generic.List<DetailsStruct> Details { get; set; }

        public System.Collections.Generic.List<GoodsOnHandModel> GoodsOnHand { get; set; }

        public bool SaveProdCostPrice { get; set; }

        public int ActiveUserID { get; set; }

        public bool ConvertedFromPurchaseOrder { get; set; }
    }
}
