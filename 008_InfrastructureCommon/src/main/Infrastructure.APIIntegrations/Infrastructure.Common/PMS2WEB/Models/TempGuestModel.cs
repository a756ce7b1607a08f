/*
 * Holds one guest's details for a booking, linked through RoomID and BookingID. The address is
 * kept in the nested GuestAddressDetails class.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class TempGuestModel
    {
        public int GuestID {get; set;}
        public int RoomID {get; set;}
        public int BookingID {get; set;}
        public string Title { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        /// <summary>
        /// ETA is free text and is not parsed as a time.
        /// </summary>
        public string ETA { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string MobileNumber { get; set; }
        public string IDPassport { get; set; }
        /// <summary>
        /// Null until assigned. A new GuestAddressDetails must be created before any of its fields
        /// can be set.
        /// </summary>
        public GuestAddressDetails AddressDetails { get; set; }
        public string Nationality { get; set; }
        public string ModeOfTravel { get; set; }
        public string BusinessSource { get; set; }
        public string SpecialRequirements { get; set; }
        public int RowContactID { get; set; }
        public int ChannelID { get; set; }
        public int OnlinePortalAgentID { get; set; }
        /// <summary>
        /// Saved starts false. Like the other temp models, it is a flag kept with the record.
        /// </summary>
        public bool Saved { get; set; }

        public class GuestAddressDetails
        {
            public string Country { get; set; }
            public string Province { get; set; }
            public string City { get; set; }
            public string Address { get; set; }
            public string PostalCode { get; set; }
        }

    }
}
