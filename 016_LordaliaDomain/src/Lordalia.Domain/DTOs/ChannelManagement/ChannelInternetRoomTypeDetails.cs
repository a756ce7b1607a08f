using Lordalia.Domain.DTOs.SPMS2CRS;

namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the details of a channel's internet room type, including its settings, policies, and facilities.
    /// </summary>
    public class ChannelInternetRoomTypeDetails
    {
        /// <summary>
        /// Gets or sets a value indicating whether the room type allows booking with lead time restrictions.
        /// </summary>
        public bool AllowRTBLeadTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the room type allows booking with maximum nights restrictions.
        /// </summary>
        public bool AllowRTBMaxNights { get; set; }

        /// <summary>
        /// Gets or sets the bed setups for the room type.
        /// </summary>
        public List<ChannelRoomTypeBedSetup> BedSetups { get; set; }

        /// <summary>
        /// Gets or sets the corresponding room type ID on the channel.
        /// </summary>
        public int BookingComRoomTypeID { get; set; }

        /// <summary>
        /// Gets or sets the lead time (in days) required for bookings for this room type.
        /// </summary>
        public int BookingLeadTime { get; set; }

        /// <summary>
        /// Gets or sets the ages of children allowed for guests in the room type.
        /// </summary>
        public string ChildPolicy { get; set; }

        /// <summary>
        /// Gets or sets the day of the week for minimum nights restrictions.
        /// </summary>
        public string DayOfWeekMinNights { get; set; }

        /// <summary>
        /// Gets or sets the default price for the room type.
        /// </summary>
        public decimal DefaultPrice { get; set; }

        /// <summary>
        /// Gets or sets the description of the room type.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the facilities available in the room type.
        /// </summary>
        public List<ChannelRoomTypeFacility> Facilities { get; set; }

        /// <summary>
        /// Gets or sets the floor size of the room type.
        /// </summary>
        public double FloorSize { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of days notice required for bookings for this room type.
        /// </summary>
        public int MaxDaysNotice { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of nights allowed for bookings for this room type.
        /// </summary>
        public int MaxNights { get; set; }

        /// <summary>
        /// Gets or sets the minimum number of nights required for bookings for this room type.
        /// </summary>
        public int MinNights { get; set; }

        /// <summary>
        /// Gets or sets the name of the room type.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the price per extra person for the room type.
        /// </summary>
        public decimal PricePerExtraPerson { get; set; }

        /// <summary>
        /// Gets or sets the product type ID associated with the room type.
        /// </summary>
        public int ProductTypeID { get; set; }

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

        /// <summary>
        /// Gets or sets the check-in days for the room type.
        /// </summary>
        public string CheckInDays { get; set; }
    }
}
