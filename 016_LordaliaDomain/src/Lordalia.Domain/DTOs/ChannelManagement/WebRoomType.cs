using Infrastructure.Common.Structs;

namespace Lordalia.Domain.DTOs.ChannelManagement
{
    public class WebRoomType
    {
        /// <summary>
        /// Gets or sets the Agoda hotel code associated with the web room type.
        /// </summary>
        public string AgodaHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the Agoda rate 1 code associated with the web room type.
        /// </summary>
        public string AgodaRate1Code { get; set; }

        /// <summary>
        /// Gets or sets the Agoda rate 2 code associated with the web room type.
        /// </summary>
        public string AgodaRate2Code { get; set; }

        /// <summary>
        /// Gets or sets the Agoda rate 3 code associated with the web room type.
        /// </summary>
        public string AgodaRate3Code { get; set; }

        /// <summary>
        /// Gets or sets the Agoda room code associated with the web room type.
        /// </summary>
        public string AgodaRoomCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the web room type is always visible.
        /// </summary>
        public bool AlwaysVisible { get; set; }

        /// <summary>
        /// Gets or sets the bed setups associated with the web room type.
        /// </summary>
        public List<RoomTypeBedSetup> BedSetups { get; set; }

        /// <summary>
        /// Gets or sets the Booking.com hotel code associated with the web room type.
        /// </summary>
        public string BookingComHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the Booking.com name associated with the web room type.
        /// </summary>
        public string BookingComName { get; set; }

        /// <summary>
        /// Gets or sets the Booking.com rate 1 code associated with the web room type.
        /// </summary>
        public string BookingComRate1Code { get; set; }

        /// <summary>
        /// Gets or sets the Booking.com rate 2 code associated with the web room type.
        /// </summary>
        public string BookingComRate2Code { get; set; }

        /// <summary>
        /// Gets or sets the Booking.com rate 3 code associated with the web room type.
        /// </summary>
        public string BookingComRate3Code { get; set; }

        /// <summary>
        /// Gets or sets the Booking.com room code associated with the web room type.
        /// </summary>
        public string BookingComRoomCode { get; set; }

        /// <summary>
        /// Gets or sets the Booking.com room type ID associated with the web room type.
        /// </summary>
        public int BookingComRoomTypeID { get; set; }

        /// <summary>
        /// Gets or sets the channel property ID associated with the web room type.
        /// </summary>
        public int ChannelPropertyID { get; set; }

        /// <summary>
        /// Gets or sets the child policy associated with the web room type.
        /// </summary>
        public string ChildPolicy { get; set; }

        /// <summary>
        /// Gets or sets the display sequence of the web room type.
        /// </summary>
        public int DisplaySequence { get; set; }

        /// <summary>
        /// Gets or sets the display time of the web room type.
        /// </summary>
        public string DisplayTime { get; set; }

        /// <summary>
        /// Gets or sets the eRes hotel code associated with the web room type.
        /// </summary>
        public string eResHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the eRes rate 1 code associated with the web room type.
        /// </summary>
        public string eResRate1Code { get; set; }

        /// <summary>
        /// Gets or sets the eRes rate 2 code associated with the web room type.
        /// </summary>
        public string eResRate2Code { get; set; }

        /// <summary>
        /// Gets or sets the eRes rate 3 code associated with the web room type.
        /// </summary>
        public string eResRate3Code { get; set; }

        /// <summary>
        /// Gets or sets the eRes room code associated with the web room type.
        /// </summary>
        public string eResRoomCode { get; set; }

        /// <summary>
        /// Gets or sets the Expedia hotel code associated with the web room type.
        /// </summary>
        public string ExpediaHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the Expedia rate 1 code associated with the web room type.
        /// </summary>
        public string ExpediaRate1Code { get; set; }

        /// <summary>
        /// Gets or sets the Expedia rate 2 code associated with the web room type.
        /// </summary>
        public string ExpediaRate2Code { get; set; }

        /// <summary>
        /// Gets or sets the Expedia rate 3 code associated with the web room type.
        /// </summary>
        public string ExpediaRate3Code { get; set; }

        /// <summary>
        /// Gets or sets the Expedia room code associated with the web room type.
        /// </summary>
        public string ExpediaRoomCode { get; set; }

        /// <summary>
        /// Gets or sets the facilities associated with the web room type.
        /// </summary>
        public List<RoomTypeFacility> Facilities { get; set; }

        /// <summary>
        /// Gets or sets the floor size associated with the web room type.
        /// </summary>
        public double FloorSize { get; set; }

        /// <summary>
        /// Gets or sets the HostelWorld hotel code associated with the web room type.
        /// </summary>
        public string HostelWorldHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the HostelWorld room code associated with the web room type.
        /// </summary>
        public string HostelWorldRoomCode { get; set; }

        /// <summary>
        /// Gets or sets the loaded image IDs associated with the web room type.
        /// </summary>
        public List<int> ImagesLoaded { get; set; }

        /// <summary>
        /// Gets or sets the IN1 hotel code associated with the web room type.
        /// </summary>
        public string In1HotelCode { get; set; }

        /// <summary>
        /// Gets or sets the IN1 room code associated with the web room type.
        /// </summary>
        public string In1RoomCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the web room type is a dorm.
        /// </summary>
        public bool IsDorm { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of people allowed.
        /// </summary>
        public int MaxPax { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of people allowed for adults.
        /// </summary>
        public int MaxPaxAdults { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of people allowed for children (age 0-5).
        /// </summary>
        public int MaxPaxChild1 { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of people allowed for children (age 6-11).
        /// </summary>
        public int MaxPaxChild2 { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of people allowed for children (age 12-17).
        /// </summary>
        public int MaxPaxChild3 { get; set; }

        /// <summary>
        /// Gets or sets the MyAllocator hotel code associated with the web room type.
        /// </summary>
        public string MyAllocatorHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the MyAllocator room code associated with the web room type.
        /// </summary>
        public string MyAllocatorRoomCode { get; set; }

        /// <summary>
        /// Gets or sets the NBridge hotel code associated with the web room type.
        /// </summary>
        public string NBridgeHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the NBridge room code associated with the web room type.
        /// </summary>
        public string NBridgeRoomCode { get; set; }

        /// <summary>
        /// Gets or sets the product type description associated with the web room type.
        /// </summary>
        public string ProductTypeDescription { get; set; }

        /// <summary>
        /// Gets or sets the product type ID associated with the web room type.
        /// </summary>
        public int ProductTypeID { get; set; }

        /// <summary>
        /// Gets or sets the product type name associated with the web room type.
        /// </summary>
        public string ProductTypeName { get; set; }

        /// <summary>
        /// Gets or sets the room count associated with the web room type.
        /// </summary>
        public int RoomCount { get; set; }

        /// <summary>
        /// Gets or sets the room type ID associated with the web room type.
        /// </summary>
        public int RoomTypeID { get; set; }

        /// <summary>
        /// Gets or sets the Sabre hotel code associated with the web room type.
        /// </summary>
        public string SabreHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the Sabre room code associated with the web room type.
        /// </summary>
        public string SabreRoomCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the web room type is shown on the CRS.
        /// </summary>
        public bool ShowCRS { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the web room type is shown on the integrator.
        /// </summary>
        public bool ShowIntegrator { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the web room type is shown on the website.
        /// </summary>
        public bool ShowWebsite { get; set; }

        /// <summary>
        /// Gets or sets the SiteMinder hotel code associated with the web room type.
        /// </summary>
        public string SiteMinderHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the SiteMinder rate 1 code associated with the web room type.
        /// </summary>
        public string SiteMinderRate1Code { get; set; }

        /// <summary>
        /// Gets or sets the SiteMinder rate 2 code associated with the web room type.
        /// </summary>
        public string SiteMinderRate2Code { get; set; }

        /// <summary>
        /// Gets or sets the SiteMinder rate 3 code associated with the web room type.
        /// </summary>
        public string SiteMinderRate3Code { get; set; }

        /// <summary>
        /// Gets or sets the SiteMinder room code associated with the web room type.
        /// </summary>
        public string SiteMinderRoomCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the web room type allows smoking.
        /// </summary>
        public bool Smoking { get; set; }

        /// <summary>
        /// Gets or sets the Staah hotel code associated with the web room type.
        /// </summary>
        public string StaahHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the Staah room code associated with the web room type.
        /// </summary>
        public string StaahRoomCode { get; set; }

        /// <summary>
        /// Gets or sets the TripAdvisor hotel code associated with the web room type.
        /// </summary>
        public string TripAdvisorHotelCode { get; set; }

        /// <summary>
        /// Gets or sets the TripAdvisor rate 1 code associated with the web room type.
        /// </summary>
        public string TripAdvisorRate1Code { get; set; }

        /// <summary>
        /// Gets or sets the TripAdvisor rate 2 code associated with the web room type.
        /// </summary>
        public string TripAdvisorRate2Code { get; set; }

        /// <summary>
        /// Gets or sets the TripAdvisor rate 3 code associated with the web room type.
        /// </summary>
        public string TripAdvisorRate3Code { get; set; }

        /// <summary>
        /// Gets or sets the TripAdvisor room code associated with the web room type.
        /// </summary>
        public string TripAdvisorRoomCode { get; set; }

        /// <summary>
        /// Gets or sets the venue ID associated with the web room type.
        /// </summary>
        public int VenueID { get; set; }

        /// <summary>
        /// Gets or sets the video link associated with the web room type.
        /// </summary>
        public string VideoLink { get; set; }
    }
}
