/*
 * Plain data shapes with no logic of their own, which the channel classes send to and read back
 * from the channel manager server as JSON through Newtonsoft.Json. Their property names become the
 * JSON keys, so renaming one changes what goes over the wire. ChannelsStruct is the only one the
 * shown code builds directly: ChannelProperty.PullBookingComHotel returns it either as the
 * server's answer or, when the call throws, filled in locally with Success false.
 */
namespace ChannelManagement.ChannelManagementStructs
{
    /// <summary>An image sent to or read from a channel.</summary>
    public class ImageStruct
    {
        public string Amenity { get; set; }
        public string Base64Image { get; set; }
        public int BDCTagID { get; set; }
        public string Caption { get; set; }
        public int ImageID { get; set; }
        public bool IsMain { get; set; }
    }

    /// <summary>A rate of the venue and the channels it is uploaded to.</summary>
    public class RateStruct
    {
        public string Channels { get; set; }
        public bool Display { get; set; }
        public bool IsPackage { get; set; }
        /// <summary>
        /// If a JSON answer omits this key, the property keeps DateTime.MinValue, because DateTime
        /// is a value type and the serializer leaves absent members at their default.
        /// </summary>
        public DateTime LastDate { get; set; }
        public string RateDescription { get; set; }
        public string RateName { get; set; }
        public int RateNameID { get; set; }
    }

    /// <summary>A room type as the internet channels see it.</summary>
    public class InternetRoomTypeDetails
    {
        public bool AllowRTBLeadTime { get; set; }
        public bool AllowRTBMaxNights { get; set; }
        public int BookingComRoomTypeID { get; set; }
        public int BookingLeadTime { get; set; }
        public string ChildPolicy { get; set; }
        public string DayOfWeekMinNights { get; set; }
        public decimal DefaultPrice { get; set; }
        public string Description { get; set; }
        public double FloorSize { get; set; }
        public int MaxDaysNotice { get; set; }
        public int MaxNights { get; set; }
        public int MinNights { get; set; }
        public string Name { get; set; }
        public decimal PricePerExtraPerson { get; set; }
        public int ProductTypeID { get; set; }
        public bool Smoking { get; set; }
        public int TurnoverDays { get; set; }
        public decimal WeekendPrice { get; set; }
        public string CheckInDays { get; set; }
    }

    /// <summary>A channel property (hotel) as pulled from Booking.com.</summary>
    public class ChannelsStruct
    {
        /// <summary>
        /// When PullBookingComHotel fails, it sets this, VenueID and HotelCode from its own
        /// arguments. On that path these fields echo the request, not anything the server said.
        /// </summary>
        public int ChannelPropertyID { get; set; }
        public int VenueID { get; set; }
        public string HotelCode { get; set; }
        public string PropertyName { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
