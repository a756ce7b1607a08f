namespace Infrastructure.Common.Structs
{
    public struct PosTransactionListViewDetails
    {
        /// <summary>
        /// This is the text representing the transaction.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Determines wether this transaction has been processed or not.
        /// </summary>
        public bool IsProcessed { get; set; }
        /// <summary>
        /// This is the ID of the POS transaction.
        /// </summary>
        public int TransactionId { get; set; }
        /// <summary>
        /// This is the quantity on the transaction itself.
        /// </summary>
        public int Quantity { get; set; }
        /// <summary>
        /// This represents the count of sub-items.
        /// </summary>
        public int SubItemsCount { get; set; }
    }
}
