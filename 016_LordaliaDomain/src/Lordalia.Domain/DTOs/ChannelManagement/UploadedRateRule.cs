namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents an uploaded rate rule, including its properties and validity period.
    /// </summary>
    public class UploadedRateRule
    {
        /// <summary>
        /// Gets or sets the ID of the company rate associated with this rate rule.
        /// </summary>
        public int CompanyRateID { get; set; }

        /// <summary>
        /// Gets or sets the date the rate rule was created.
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the start date of the rate rule's validity period.
        /// </summary>
        public DateTime FromDate { get; set; }

        /// <summary>
        /// Gets or sets unique identifier for the rate rule.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rate rule is currently active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the ID of the public rate associated with this rate rule.
        /// </summary>
        public int PublicRateID { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the rate rule.
        /// </summary>
        public int RateRuleID { get; set; }

        /// <summary>
        /// Gets or sets the rule text describing the rate rule.
        /// </summary>
        public string RuleText { get; set; }

        /// <summary>
        /// Gets or sets the type of the rate rule.
        /// </summary>
        public int RuleType { get; set; }

        /// <summary>
        /// Gets or sets the end date of the rate rule's validity period.
        /// </summary>
        public DateTime ToDate { get; set; }

        /// <summary>
        /// Gets or sets the value associated with the rate rule.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the weekdays when the rate rule is applicable.
        /// </summary>
        public List<string> WeekDays { get; set; }
    }
}
