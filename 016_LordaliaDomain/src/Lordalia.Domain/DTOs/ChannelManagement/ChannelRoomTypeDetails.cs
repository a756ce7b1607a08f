using Infrastructure.Common.Structs;

namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the details of a channel room type, including its properties, policies, and associated metadata.
    /// </summary>
    public class ChannelRoomTypeDetails
    {
        /// <summary>
        /// Gets or sets a value indicating whether events are allowed for this room type.
        /// </summary>
        public bool AllowEvents { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Booking Lead Time (in days) restriction is enforced for the same-day bookings when using the website.
        /// </summary>
        public bool AllowRTBLeadTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Maximum Length of Stay restrictions is enforced for bookings made on the website.
        /// </summary>
        public bool AllowRTBMaxNights { get; set; }

        /// <summary>
        /// Gets or sets the bed setup for the room type.
        /// </summary>
        public List<RoomTypeBedSetup> BedSetups { get; set; }

        /// <summary>
        /// Gets or sets the booking lead time for the room type.
        /// </summary>
        public int BookingLeadTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the room type is fully synchronized with channels.
        /// </summary>
        public bool ChannelFullSync { get; set; }

        /// <summary>
        /// Gets or sets the description of the channel type associated with the room type.
        /// </summary>
        public string ChannelTypeDescription { get; set; }

        /// <summary>
        /// Gets or sets the name of the channel type associated with the room type.
        /// </summary>
        public string ChannelTypeName { get; set; }

        /// <summary>
        /// Gets or sets the check-in days for the room type.
        /// </summary>
        public string CheckInDays { get; set; }

        /// <summary>
        /// Gets or sets the check-in instructions for the room type.
        /// </summary>
        public string CheckInInstruction { get; set; }

        /// <summary>
        /// Gets or sets the check-in options for the room type.
        /// </summary>
        public string CheckInOption { get; set; }

        /// <summary>
        /// Gets or sets the allowed child ages for the room type.
        /// </summary>
        public string ChildPolicy { get; set; }

        /// <summary>
        /// Gets or sets the day of week minimum nights restrictions for the room type.
        /// </summary>
        public string DayOfWeekMinNights { get; set; }

        /// <summary>
        /// Gets or sets the default price of the room type.
        /// </summary>
        public decimal DefaultPrice { get; set; }

        /// <summary>
        /// Gets or sets the description of the room type.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the descriptions of the room type.
        /// </summary>
        public List<RoomTypeDescription> Descriptions { get; set; }

        /// <summary>
        /// Gets or sets the guest expectations for this room type on channels.
        /// </summary>
        public List<RoomTypeExpectation> Expectations { get; set; }

        /// <summary>
        /// Gets or sets the facilities available in the room type.
        /// </summary>
        public List<RoomTypeFacility> Facilities { get; set; }

        /// <summary>
        /// Gets or sets the floor size of the room type.
        /// </summary>
        public double FloorSize { get; set; }

        /// <summary>
        /// Gets or sets the images associated with the room type.
        /// </summary>
        public List<ImageStruct> Images { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of days notice required for bookings for this room type on the website.
        /// </summary>
        public int MaxDaysNotice { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of guests allowed in the room type.
        /// </summary>
        public int MaxGuests { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of nights allowed for bookings in this room type on the website.
        /// </summary>
        public int MaxNights { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of pax (people) allowed in the room type for children who have a max age of 10 (allows children on the website).
        /// </summary>
        public int MaxPaxChild1 { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of pax (people) allowed in the room type for children who have a max age of 11 to 15 (allows children on the website).
        /// </summary>
        public int MaxPaxChild2 { get; set; }

        public int MaxPaxChild3 { get; set; }

        /// <summary>
        /// Gets or sets the minimum number of nights required for bookings in this room type on the website.
        /// </summary>
        public int MinNights { get; set; }

        /// <summary>
        /// Gets or sets the name of the room type.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the corresponding room type description provided by the online booking provider.
        /// </summary>
        public string OnlineRoomType { get; set; }

        /// <summary>
        /// Gets or sets the price per extra person for the room type.
        /// </summary>
        public decimal PricePerExtraPerson { get; set; }

        /// <summary>
        /// Gets or sets the product type ID associated with the room type.
        /// </summary>
        public int ProductTypeID { get; set; }

        /// <summary>
        /// Gets or sets the property type category for the room type.
        /// </summary>
        public string PropertyTypeCategory { get; set; }

        /// <summary>
        /// Gets or sets the property type description for the room type.
        /// </summary>
        public string PropertyTypeDescription { get; set; }

        /// <summary>
        /// Gets or sets the available room count for the room type.
        /// </summary>
        public int RoomCount { get; set; }

        /// <summary>
        /// Gets or sets the room type.
        /// </summary>
        public int RoomType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether smoking is allowed in the room type.
        /// </summary>
        public bool Smoking { get; set; }

        /// <summary>
        /// Gets or sets the turnover days for the room type.
        /// </summary>
        public int TurnoverDays { get; set; }

        /// <summary>
        /// Gets or sets the weekend price for the room type.
        /// </summary>
        public decimal WeekendPrice { get; set; }
    }
}
