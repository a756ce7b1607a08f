/*
 * Pairs an SdlPOSRateRulesModel rate rule with its PosRulesTabDetails details.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct VoidRateRuleStruct
    {
        public SdlPOSRateRulesModel PosRateRule { get; set; }

        public PosRulesTabDetails Details { get; set; }
    }
}
