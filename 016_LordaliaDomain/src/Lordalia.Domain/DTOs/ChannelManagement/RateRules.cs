namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the rules applied to room rates, including restrictions and availability.
    /// </summary>
    public class RateRules
    {
        /// <summary>
        /// Gets or sets the rule for closed on-arrival restrictions.
        /// </summary>
        public RateRuleValues ClosedOnArrival { get; set; }

        /// <summary>
        /// Gets or sets the rule for closed on-departure restrictions.
        /// </summary>
        public RateRuleValues ClosedOnDeparture { get; set; }

        /// <summary>
        /// Gets or sets the rule for room closure restrictions.
        /// </summary>
        public RateRuleValues CloseRoom { get; set; }

        /// <summary>
        /// Gets or sets the rule for maximum advance booking restrictions.
        /// </summary>
        public RateRuleValues MaxAdvance { get; set; }

        /// <summary>
        /// Gets or sets the rule for maximum length of stay restrictions.
        /// </summary>
        public RateRuleValues MaxLengthOfStay { get; set; }

        /// <summary>
        /// Gets or sets the rule for minimum advance booking restrictions.
        /// </summary>
        public RateRuleValues MinAdvance { get; set; }

        /// <summary>
        /// Gets or sets the rule for minimum length of stay restrictions.
        /// </summary>
        public RateRuleValues MinLengthOfStay { get; set; }

        /// <summary>
        /// Gets or sets the product type ID associated with the rate rules.
        /// </summary>
        public int ProductTypeID { get; set; }
    }
}
