namespace Infrastructure.Common.Models
{
    public partial class AutomateWebCorrespondenceModel
    {
        /// <summary>
        /// The automated correspondence rule kinds (OptionID of an entry)
        /// </summary>
        public enum TypeID
        {
            OPTION1 = 1,
            OPTION2 = 2,
            OPTION3 = 3,
            OPTION4 = 4,
            OPTION5 = 5,
            OPTION6 = 6,
            OPTION7 = 7,
            OPTION8 = 8,
            OPTION9 = 9,
            OPTION10 = 10,
            OPTION11 = 11,
            OPTION12 = 12,
            OPTION13 = 13
        }

        /// <summary>
        /// Which bookings an automated correspondence entry is sent for (AutoSendFor)
        /// </summary>
        public enum AutosendForEnum
        {
            ACCOMRESERVATIONS = AutoSendEnum.Accomodation,
            CONFERENCES = AutoSendEnum.Conference,
            ACCOMBOTH = AutoSendEnum.Both
        }
    }
}
