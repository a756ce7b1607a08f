/*
 * Pairs one LevyInfo with a list of TaxInfo values and an integer rate type. The list is null
 * until assigned and is shared between struct copies.
 */
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Structs
{

    public struct RateLevyInfo
    {
        public LevyInfo mLevyInfo { get; set; }
        public List<TaxInfo> mTaxes { get; set; }
        public int mLevyRateType { get; set; }
    }
}
