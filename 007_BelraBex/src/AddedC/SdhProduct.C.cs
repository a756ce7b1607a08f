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

        /// <summary>
        /// The MeasurementTypeID of a bulk product as the recipe code divides it: ID 1 counts in thousandths, ID 2 in millionths
        /// (StockCloseOnHandDetails: "MeasurementTypeID == 1 ? 1000 : 1000000"); each name takes the ID whose divisor its caller applies.
        /// </summary>
        public enum Measurement
        {
            Kilograms = 1,
            Litres = 2
        }

        /// <summary>
        /// The same IDs under the names TransactionsController uses (GramsToKilograms divides by 1000, MilliLitretoLitre by 1000000).
        /// </summary>
        public enum MeasurementType
        {
            GramsToKilograms = 1,
            MilliLitretoLitre = 2
        }
    }
}
