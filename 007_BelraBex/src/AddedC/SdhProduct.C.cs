namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// Stock on hand update with no GRV order number; a cost price of 0 takes the product's last price.
        /// </summary>
        public static decimal UpdateStockOnHand(int pProductID, int pStorageAreaID, decimal pQuantity, decimal pSalesQuantity, bool pCreateVenueTrans, int pActiveUserID, decimal pCostPrice = 0)
        {
            return UpdateStockOnHand(pProductID, pStorageAreaID, pQuantity, pSalesQuantity, pCreateVenueTrans, pActiveUserID, pCostPrice, string.Empty);
        }
    }
}
