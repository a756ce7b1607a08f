using Infrastructure.Common.Models;

namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents details related to a booking on Booking.com, including property, room type, policies, and restaurant information.
    /// </summary>
    public class BookingComDetails
    {
        /// <summary>
        /// Gets or sets the list of cancellation policies associated with the booking.
        /// </summary>
        public List<PolicySetup> CancelPolicies { get; set; }

        /// <summary>
        /// Gets or sets the channel-specific property details for the booking.
        /// </summary>
        public ChannelProperty ChannelProperty { get; set; }

        /// <summary>
        /// Gets or sets the list of fee policies associated with the booking.
        /// </summary>
        public List<SdlFeePoliciesModel> FeePolicies { get; set; }

        /// <summary>
        /// Gets or sets the hotel code for the booking.
        /// </summary>
        public string HotelCode { get; set; }

        /// <summary>
        /// Gets or sets the list of room types that are online bookable.
        /// </summary>
        public List<WebRoomType> OnlineRoomTypes { get; set; }

        /// <summary>
        /// Gets or sets the restaurant details for the booking.
        /// </summary>
        public SdlRestaurantModel Restaurant { get; set; }

        /// <summary>
        /// Gets or sets the list of web room types bookable on the PMS' public website.
        /// </summary>
        public List<WebRoomType> WebRoomTypes { get; set; }
    }
}
