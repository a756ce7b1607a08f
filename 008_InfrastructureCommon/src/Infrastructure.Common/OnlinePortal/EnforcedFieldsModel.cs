/*
 * Per-field display and validation flags for guest contact details on the portal.
 */
namespace Infrastructure.Common.OnlinePortal.Models
{
    public class EnforcedFieldsModel
    {
        /// <summary>
        /// Each Enforce flag marks a field as required, and the matching Show flag below marks it
        /// as visible. All flags default to false, and nothing here forces a required field to be
        /// shown.
        /// </summary>
        public bool EnforceBusinessSource { get; set; }

        public bool EnforceModeOfTravel { get; set; }

        public bool EnforceMobileNo { get; set; }

        public bool EnforceTelNo { get; set; }

        public bool EnforceAddress { get; set; }

        public bool EnforceNationality { get; set; }

        public bool EnforceIDPassport { get; set; }

        public bool ShowBusinessSource { get; set; }

        public bool ShowModeOfTravel { get; set; }

        public bool ShowMobileNo { get; set; }

        public bool ShowTelNo { get; set; }

        public bool ShowAddress { get; set; }

        public bool ShowNationality { get; set; }

        public bool ShowIDPassport { get; set; }
    }
}
