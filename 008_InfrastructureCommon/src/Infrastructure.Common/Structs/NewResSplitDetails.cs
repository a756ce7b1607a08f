/*
 * Value type holding a reservation ID, its arrival and departure dates, and a product ID.
 */
namespace Infrastructure.Common.Structs
{
    #region using
    using System;
    #endregion using

    public struct NewResSplitDetails
    {
        public int ResID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public int ProductID { get; set; }
    }
}
