/*
 * Holds one venue fee policy. The upper fields give its name, code, charge frequency, type,
 * condition, amount, coverage and reserve, and the fields under the existing comment add the
 * minimum, per-ticket and per-order amounts, an active date range and flags.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class SdlFeePoliciesModel
    {
        public int VenueID { get; set; }

        public string Name { get; set; } = string.Empty;

        public int Code { get; set; } = -1;

        public int ChannelPropertyID { get; set; }

        public string ChargeFrequency { get; set; } = string.Empty;

        public string Type { get; set; } = string.Empty;

        public string Condition { get; set; } = string.Empty;

        /// <summary>
        /// The literal 0.00M keeps a scale of two, so a fresh Amount prints as "0.00" rather than
        /// "0".
        /// </summary>
        public decimal Amount { get; set; } = 0.00M;

        /// <summary>
        /// AmountType and Unit have no initializer and start null, unlike the other strings here,
        /// which start empty.
        /// </summary>
        public string AmountType { get; set; }

        public string PolicyType { get; set; } = string.Empty;

        public string Coverage { get; set; } = string.Empty;

        public string Reserve { get; set; } = string.Empty;

        public string Unit { get; set; }

        public bool Saved { get; set; }

        // a venue's fee policy row (GarletorFeePolicies: FeePolicyID, MinimumAmount, PerTicketFees, PerOrderFees,
        // ActiveFrom, ActiveTo, IsPriorityPoints, IsActive)
        public int FeePolicyID { get; set; } = -1;

        public decimal MinimumAmount { get; set; }

        public decimal PerTicketAmount { get; set; }

        public decimal PerOrderAmount { get; set; }

        /// <summary>
        /// ActiveFrom and ActiveTo both start at DateTime.MinValue, and nothing here checks that
        /// ActiveFrom comes before ActiveTo.
        /// </summary>
        public DateTime ActiveFrom { get; set; }

        public DateTime ActiveTo { get; set; }

        public bool IsPriorityPoints { get; set; }

        public bool IsActive { get; set; }
        public SdlFeePoliciesModel() { }
    }
}
