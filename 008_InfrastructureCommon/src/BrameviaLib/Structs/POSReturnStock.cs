/*
 * One returned product line for a transaction, with a BringBack flag and a free-text reason.
 */
namespace Infrastructure.Common.Structs
{
    public struct POSReturnStock
    {
        public int TransID { get; set; }
        public int ProductID { get; set; }
        public bool BringBack { get; set; }
        public string ReturnReason { get; set; }
    }
}
