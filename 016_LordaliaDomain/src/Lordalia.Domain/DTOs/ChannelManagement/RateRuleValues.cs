namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the rule values applied to room rates, including restrictions and availability.
    /// </summary>
    public class RateRuleValues
    {
        /// <summary>
        /// Gets or sets a value indicating whether the rule is active or not.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Gets or sets the advance booking period in which the rule is applicable.
        /// </summary>
        public string Advance { get; set; }

        /// <summary>
        /// Gets or sets the ID of the company rate to which the rule applies.
        /// </summary>
        public int CompanyRateID { get; set; }

        /// <summary>
        /// Gets or sets the start date of the rule's validity period.
        /// </summary>
        public DateTime FromDate { get; set; }

        /// <summary>
        /// Gets or sets the ID of the public rate to which the rule applies.
        /// </summary>
        public int PublicRateID { get; set; }

        /// <summary>
        /// Gets or sets the type of rule (e.g., closed on arrival, closed on departure, etc.).
        /// </summary>
        public int RuleType { get; set; }

        /// <summary>
        /// Gets or sets the end date of the rule's validity period.
        /// </summary>
        public DateTime ToDate { get; set; }

        /// <summary>
        /// Gets or sets the value associated with the rule, if applicable.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Gets or sets the weekdays when the rule is applicable.
        /// </summary>
        public RateRuleWeekDays WeekDays { get; set; }
    }
}
