/*
 * Models an online rate rule in two shapes: the nested Rule struct keeps the rule type and value
 * as ints, while the outer class keeps the type as SPMSRateRuleType and the value as object. The
 * outer class also builds a readable summary of the rule's type and date range through ToString.
 */
using System;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineRateRuleModel
    {
        public struct Rule
        {
            public int RateRuleID { get; set; }

            public int ProductTypeID { get; set; }

            public int VenueID { get; set; }

            public int ChannelID { get; set; }

            public int RuleValue { get; set; }

            public DateTime FromDate { get; set; }

            public DateTime ToDate { get; set; }

            public int RuleType { get; set; }

            public bool Updated { get; set; }

            public int PublicRateID { get; set; }

            public int CompanyRateID { get; set; }

            public DateTime DateCreated { get; set; }

            public string OffsetType { get; set; }

            public bool IsActive { get; set; }

            public DateTime DateUpdated { get; set; }

            public Guid Guid { get; set; }
        }

        /// <summary>
        /// Closed is 1 and Open 0, so a zeroed ClosedRule reads as Open.
        /// </summary>
        public enum ClosedRule
        {
            closed = 1,
            Open = 0
        }

        public int VenueID { get; set; }

        public int ChannelID { get; set; }

        public SPMSRateRuleType Type { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        public int ProductTypeID { get; set; }

        /// <summary>
        /// Value is typed object, so ints and other value types are boxed and readers must cast
        /// back to the type the writer stored.
        /// </summary>
        public object Value { get; set; }

        public int PublicRateID { get; set; }

        public int CompanyRateID { get; set; }

        public int RateRuleID { get; set; }

        public string OffsetType { get; set; }

        public bool IsActive { get; set; }

        public bool Updated { get; set; }

        public DateTime DateUpdated { get; set; }

        public Guid Guid { get; set; }

        public bool Saved { get; set; }

        /// <summary>
        /// Builds text such as "Minimum Length of Stay from &lt;from&gt; to &lt;to&gt;." with both
        /// dates formatted in the current culture as day without a leading zero, full month name
        /// and four-digit year.
        /// </summary>
        public override string ToString()
        {
            return GetRuleTypeText(Type) + " from " + FromDate.ToString("d MMMM yyyy") + " to " + ToDate.ToString("d MMMM yyyy") + ".";

        }

        /// <summary>
        /// The parameter Type hides the Type property, so the switch reads only the argument. Types
        /// not listed leave the text empty, and ToString then begins with " from".
        /// </summary>
        private string GetRuleTypeText(SPMSRateRuleType Type)
        {
            var mRuleText = "";

            switch (Type)
            {
                case SPMSRateRuleType.Closed:
                    mRuleText = "Close Room";
                    break;
                case SPMSRateRuleType.MinimumStay:
                    mRuleText = "Minimum Length of Stay";
                    break;
                case SPMSRateRuleType.MaximumStay:
                    mRuleText = "Maximum Length of Stay";
                    break;
                case SPMSRateRuleType.ClosedOnArrival:
                    mRuleText = "Closed on Arrival";
                    break;
                case SPMSRateRuleType.ClosedOnDeparture:
                    mRuleText = "Closed on Departure";
                    break;
                case SPMSRateRuleType.MinAdvance:
                    mRuleText = "Minimum Advance";
                    break;
                case SPMSRateRuleType.MaxAdvance:
                    mRuleText = "Maximum Advance";
                    break;
            }

            return mRuleText;
        }
    }
}
