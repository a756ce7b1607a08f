namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents policy setup details for a reservation.
    /// </summary>
    public class PolicySetup
    {
        /// <summary>
        /// Gets or sets the charge applied after the cancellation deadline.
        /// </summary>
        public string CancelChargeAfter { get; set; }

        /// <summary>
        /// Gets or sets the charge applied before the cancellation deadline.
        /// </summary>
        public string CancelChargeBefore { get; set; }

        /// <summary>
        /// Gets or sets the cancellation deadline.
        /// </summary>
        public string CancelUntil { get; set; }

        /// <summary>
        /// Gets or sets the meal plan included in the policy.
        /// </summary>
        public string MealPlan { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the policy setup.
        /// </summary>
        public int PolicySetupID { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the room type.
        /// </summary>
        public int ProductTypeID { get; set; }

        /// <summary>
        /// Gets or sets the name of the room type.
        /// </summary>
        public string ProductTypeName { get; set; }

        /// <summary>
        /// Gets or sets the name of the rate associated with the policy.
        /// </summary>
        public string RateName { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the rate.
        /// </summary>
        public int RateNameID { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the venue.
        /// </summary>
        public int VenueID { get; set; }
    }
}
