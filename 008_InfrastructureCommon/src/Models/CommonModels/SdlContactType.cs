/*
 * Describes a contact type whose display and data sections come from two integer flags.
 */
namespace Infrastructure.Common.Models
{
    public class SdlContactTypeModel
    {
        public int ContactTypeID { get; set; }
        public string ContactTypeName { get; set; } = "Contact";
        public int DisplayFlag { get; set; } = -1;

        public int DataFlag { get; set; }
        /// <summary>
        /// MustDisplay is true only when DisplayFlag is greater than 0, so with the default of -1
        /// it reads false. The empty setter ignores writes.
        /// </summary>
        public bool MustDisplay { get { return DisplayFlag > 0; } set { } }

        /// <summary>
        /// Each Has flag tests one bit of DataFlag. For DataFlag = 5 (1 + 4), only HasGeneralData
        /// and HasFamilyData are true. The setters ignore writes, so change DataFlag instead.
        /// </summary>
        public bool HasGeneralData { get { return (DataFlag & 1) > 0; } set { } }
        public bool HasEmployeeData { get { return (DataFlag & 2) > 0; } set { } }
        public bool HasFamilyData { get { return (DataFlag & 4) > 0; } set { } }
        public bool HasCommHistData { get { return (DataFlag & 8) > 0; } set { } }
        public bool HasAddressData { get { return (DataFlag & 16) > 0; } set { } }
        public bool HasProfileData { get { return (DataFlag & 32) > 0; } set { } }
        public bool HasInterestData { get { return (DataFlag & 64) > 0; } set { } }
        public bool HasTasksData { get { return (DataFlag & 128) > 0; } set { } }
    }
}
