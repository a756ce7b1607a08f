/*
 * Reference types for a guest message: comment ID, creation date, text, and nested reservation,
 * contact and actioned-by objects.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public class GuestOnlineMessage
    {
        public int CommentID { get; set; }

        public DateTime DateCreated { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// Nested class references start null, so check Reservation, Contact and ActionedBy before
        /// reading their members.
        /// </summary>
        public GuestOnlineMessageReservation Reservation { get; set; }

        public GuestOnlineMessageContact Contact { get; set; }

        public GuestOnlineMessageActionedBy ActionedBy { get; set; }
    }

    public class GuestOnlineMessageReservation
    {
        public int ReservationID { get; set; }

        public string RoomName { get; set; }

        public string RoomDescription { get; set; }
    }

    public class GuestOnlineMessageContact
    {
        public int ContactID { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
