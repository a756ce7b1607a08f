namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The Type of Return that is to be performed
    /// </summary>
    public enum ReturnedTypes
    {
        /// <summary>
        /// Return not returned
        /// </summary>
        None = 0,
        /// <summary>
        /// Returns Empty Bottles
        /// </summary>
        Empties = 1,
        /// <summary>
        /// Returns Full Bottles (includes Credit Note)
        /// </summary>
        Returns = 2,
        // the POS's names: a sale that is no return (a normal sale; no return on the bill), a return of full stock
        // that goes back on hand to be resold
        NormalSale = None,
        Sales = None,
        NoReturnOnBill = None,
        Returned = Returns,
        Resell = Returns,
        // kinds of their own (no number in the code: the next free ones, in this order): a product exchanged (its
        // comment gets "(E)"), and stock missing at a stock take (the stock processing leaves it out)
        Exchange = 3,
        MissingStockTake = 4,
    }
}
