using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct RoomTag
    {
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public string GuestName { get; set; }
        public string GroupName { get; set; }
        public string RoomName { get; set; }
        public List<ReservationProductDetails> UnProcessedProductsDetail { get; set; }
    }
}
