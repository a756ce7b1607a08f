/*
 * StockInfo gives the available balance of one product in one storage area.
 */
namespace Infrastructure.Common.Structs
{
    #region using
    #endregion using

    public struct StockInfo
    {
        public int ProductID { get; set; }
        public int StorageAreaID { get; set; }
        public decimal BalanceAvail { get; set; }
    }
}
