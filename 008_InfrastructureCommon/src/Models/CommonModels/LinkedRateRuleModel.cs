/*
 * Holds one linked rate rule: a percentage, a round option, a fixed amount, an active flag and a
 * RuleID that starts at -1.
 */
namespace Infrastructure.Common.Models
{
    public class LinkedRateRuleModel
    {
        public int RuleID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public decimal Percentage { get; set; }
        public int RoundOption { get; set; }
        public decimal FixedAmount { get; set; }
        public bool Saved { get; set; }
    }
}
