namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents an active special offer or promotion, including its validity period, description, and associated room types.
    /// </summary>
    public class LordaliaActiveSpecial
    {
        /// <summary>
        /// Gets or sets the description of the special offer or promotion.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the end date of the special offer or promotion.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets the internal PMS product ID associated with the special offer or promotion.
        /// </summary>
        public int PMSProductID { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the product associated with the special offer or promotion.
        /// </summary>
        public int ProductID { get; set; }

        /// <summary>
        /// Gets or sets the rate name ID associated with the special offer or promotion.
        /// </summary>
        public int RateNameID { get; set; }

        /// <summary>
        /// Gets or sets the list of room type IDs eligible for the special offer or promotion.
        /// </summary>
        public List<int> RoomTypeIDs { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the special offer or promotion.
        /// </summary>
        public int SpecialID { get; set; }

        /// <summary>
        /// Gets or sets the start date of the special offer or promotion.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the first promotional value associated with the special offer or promotion.
        /// </summary>
        public string Value1 { get; set; }

        /// <summary>
        /// Gets or sets the second promotional value associated with the special offer or promotion.
        /// </summary>
        public string Value2 { get; set; }

        /// <summary>
        /// Gets or sets the third promotional value associated with the special offer or promotion.
        /// </summary>
        public string Value3 { get; set; }

        /// <summary>
        /// Gets or sets the fourth promotional value associated with the special offer or promotion.
        /// </summary>
        public long Value4 { get; set; }

        /// <summary>
        /// Gets or sets the fifth promotional value associated with the special offer or promotion.
        /// </summary>
        public long Value5 { get; set; }

        /// <summary>
        /// Gets or sets the voucher code required to redeem the special offer or promotion.
        /// </summary>
        public string Voucher { get; set; }
    }
}
