namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the settings for configuring guest fields, including visibility and enforcement options.
    /// </summary>
    public class LordaliaGuestFieldSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether the "Pay Later" option is allowed for guests.
        /// </summary>
        public bool AllowPayLater { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the remaining units left should be displayed on the website.
        /// </summary>
        public bool DisplayUnitsLeft { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the address is required for guests.
        /// </summary>
        public bool EnforceAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the business source is required for guests.
        /// </summary>
        public bool EnforceBusinessSource { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the ID or passport number is required for guests.
        /// </summary>
        public bool EnforceIDPassport { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mobile number is required for guests.
        /// </summary>
        public bool EnforceMobileNo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mode of travel is required for guests.
        /// </summary>
        public bool EnforceModeOfTravel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the nationality is required for guests.
        /// </summary>
        public bool EnforceNationality { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the telephone number is required for guests.
        /// </summary>
        public bool EnforceTelNo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an SMS confirmation is sent to guests.
        /// </summary>
        public bool SendGuestConfirmationSMS { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an SMS confirmation is sent to the venue.
        /// </summary>
        public bool SendVenueConfirmationSMS { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the address field is visible to guests.
        /// </summary>
        public bool ShowAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether availability information is shown to guests.
        /// </summary>
        public bool ShowAvailability { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the business source field is visible to guests.
        /// </summary>
        public bool ShowBusinessSource { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the ID or passport number field is visible to guests.
        /// </summary>
        public bool ShowIDPassport { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mobile number field is visible to guests.
        /// </summary>
        public bool ShowMobileNo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mode of travel field is visible to guests.
        /// </summary>
        public bool ShowModeOfTravel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the nationality field is visible to guests.
        /// </summary>
        public bool ShowNationality { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the telephone number field is visible to guests.
        /// </summary>
        public bool ShowTelNo { get; set; }

        /// <summary>
        /// Gets or sets the SMS confirmation numbers for a confirmation message to be send.
        /// </summary>
        public string SMSConfNumbers { get; set; }
    }
}
