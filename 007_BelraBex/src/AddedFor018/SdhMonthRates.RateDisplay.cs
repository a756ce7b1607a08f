using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>
        /// The rates of the rate name for the product type, day by day from pStartDate to pEndDate (both included), as the month rates
        /// hold them (the first month-rate row of the product type in each month, like GetRateType): rate type and the day's values.
        /// Days of a month without rates for the product type are left out. Called by 018 GetController GetRateDisplayDetails.
        /// </summary>
        public static async Task<List<RateDisplayDetails>> GetRateDisplayDetails(int pRateNameID, int pProductTypeID, DateTime pStartDate, DateTime pEndDate)
        {
            var lDetails = new List<RateDisplayDetails>();
            if (pRateNameID <= 0 || pEndDate.Date < pStartDate.Date)
                return lDetails;

            SdhMonthRatesModel lRates = await LoadRange(pRateNameID, pStartDate.Date, pEndDate.Date);
            if (lRates?.mRateVals == null)
                return lDetails;

            for (DateTime lDate = pStartDate.Date; lDate <= pEndDate.Date; lDate = lDate.AddDays(1))
            {
                SdhMonthRatesModel.kRateVals lVals = lRates.mRateVals.Find(rv => rv.mMonth == lDate.Month && rv.mYear == lDate.Year && rv.mProductTypeID == pProductTypeID);
                if (lVals == null)
                    continue;

                int lDay = lDate.Day - 1;
                lDetails.Add(new RateDisplayDetails()
                {
                    RateType = (RateTypeConsts)lVals.mRateType,
                    Date = lDate,
                    Adult1 = dayValue(lVals.mAdult1, lDay),
                    Adult2 = dayValue(lVals.mAdult2, lDay),
                    Adult3 = dayValue(lVals.mAdult3, lDay),
                    Adult4 = dayValue(lVals.mAdult4, lDay),
                    Adult5 = dayValue(lVals.mAdult5, lDay),
                    Adult6 = dayValue(lVals.mAdult6, lDay),
                    Adult7 = dayValue(lVals.mAdult7, lDay),
                    Adult8 = dayValue(lVals.mAdult8, lDay),
                    Adult9p = dayValue(lVals.mAdult9p, lDay),
                    Child1 = dayValue(lVals.mChild1, lDay),
                    Child2 = dayValue(lVals.mChild2, lDay),
                    Child3 = dayValue(lVals.mChild3, lDay),
                    Adultpp = dayValue(lVals.mAdultpp, lDay),
                    Child1pp = dayValue(lVals.mChild1pp, lDay),
                    Child2pp = dayValue(lVals.mChild2pp, lDay),
                    Child3pp = dayValue(lVals.mChild3pp, lDay),
                    Unit = dayValue(lVals.mUnit, lDay)
                });
            }
            return lDetails;
        }

        private static decimal dayValue(List<decimal> pValues, int pDay)
        {
            return pValues != null && pDay >= 0 && pDay < pValues.Count ? pValues[pDay] : 0;
        }
    }
}
