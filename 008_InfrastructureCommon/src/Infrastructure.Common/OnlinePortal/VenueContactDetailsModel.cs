namespace Infrastructure.Common.OnlinePortal.Models
{
    public class VenueContactDetailsModel
    {
        /// <summary>
        /// Gets or sets the cell.
        /// </summary>
        /// <value>
        /// The cell.
        /// </value>
        public string Cell { get; set; }

        /// <summary>
        /// Gets or sets the tell.
        /// </summary>
        /// <value>
        /// The tell.
        /// </value>
        public string Tell { get; set; }

        /// <summary>
        /// Gets or sets the after hours.
        /// </summary>
        /// <value>
        /// The after hours.
        /// </value>
        public string AfterHours { get; set; }

        /// <summary>
        /// Gets or sets the fax.
        /// </summary>
        /// <value>
        /// The fax.
        /// </value>
        public string Fax { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        public string Email { get; set; }
    }
}
