namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents a discount configuration for a specific channel property, including its type, validity period, and associated metadata.
    /// </summary>
    public class ChannelDiscount
    {
        /// <summary>
        /// Gets or sets the discount amount, which can be a fixed value or a percentage.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Gets or sets the category of the discount, which indicates the discount type (Promotion | Discount).
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the channel property to which the discount applies.
        /// </summary>
        public int ChannelPropertyID { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the discount.
        /// </summary>
        public int DiscountID { get; set; }

        /// <summary>
        /// Gets or sets the end date for the discount's validity period.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the discount is currently active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the name or description of the discount.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the discount is seasonal.
        /// </summary>
        public bool Seasonal { get; set; }

        /// <summary>
        /// Gets or sets the start date for the discount's validity period.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the threshold value required to trigger the discount, such as a minimum number of nights.
        /// </summary>
        public int Threshold { get; set; }

        /// <summary>
        /// Gets or sets the type of the discount, indicating whether it is a fixed value or a percentage.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the venue associated with the discount.
        /// </summary>
        public int VenueID { get; set; }
    }
}
