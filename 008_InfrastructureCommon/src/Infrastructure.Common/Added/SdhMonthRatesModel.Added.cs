namespace Infrastructure.Common.Models
{
    public partial class SdhMonthRatesModel
    {
        /// <summary>
        /// How a month rate's values are held (kRateVals.mRateType), as RateTypeConsts: 0 the unit rate (mUnit),
        /// 1 per person (mAdultpp, mChild1pp…), 2 the sliding rate by number of adults (mAdult1…mAdult9p)
        /// </summary>
        public enum RateTypes
        {
            UnitRate = Enums.RateTypeConsts.perUnit,
            PerPerson = Enums.RateTypeConsts.perPerson,
            SlidingRate = Enums.RateTypeConsts.Sliding,
        }
    }
}
