/*
 * One product on a reservation: its IDs, quantity, unit and total price, effective date, room,
 * product and product type names, and flags for POS blocking, POS printing, consumption and
 * swapping.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct ReservationProductDetails
    {
        public int ProductID { get; set; }
        public int ReservationID { get; set; }
        public int Quantity { get; set; }
        public int TransactionID { get; set; }
        public decimal UnitPrice { get; set; }
        /// <summary>
        /// Stored, not computed from Quantity times UnitPrice.
        /// </summary>
        public decimal TotalPrice { get; set; }
        public DateTime EffectiveDate { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public string RoomName { get; set; }
        public string ProductName { get; set; }
        public bool BlockPOS { get; set; }
        public bool IsPOSPrinted { get; set; }
        public string ProductTypeName { get; set; }
        public bool AlreadyConsumed { get; set; }
        public bool MaySwopInPos { get; set; }
    }
}
