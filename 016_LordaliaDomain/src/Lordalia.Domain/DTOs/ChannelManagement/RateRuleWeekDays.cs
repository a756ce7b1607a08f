namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the days of the week on which a rate rule applies.
    /// </summary>
    public class RateRuleWeekDays
    {
        /// <summary>
        /// Gets or sets a value indicating whether the rule applies on Mondays.
        /// </summary>
        public bool Monday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rule applies on Tuesdays.
        /// </summary>
        public bool Tuesday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rule applies on Wednesdays.
        /// </summary>
        public bool Wednesday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rule applies on Thursdays.
        /// </summary>
        public bool Thursday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rule applies on Fridays.
        /// </summary>
        public bool Friday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rule applies on Saturdays.
        /// </summary>
        public bool Saturday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rule applies on Sundays.
        /// </summary>
        public bool Sunday { get; set; }
    }
}
