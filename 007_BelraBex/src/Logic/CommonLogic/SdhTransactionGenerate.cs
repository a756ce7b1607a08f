/*
 * Removes per-night special-day charges from a reservation's accommodation total, choosing the
 * charge arrays by the rate type looked up for the product and rate name carried on extra. Each
 * night after arrival, up to and including departure, is mapped to its day of month, which indexes
 * the day arrays on extra. Rate types other than the three handled leave the total unchanged.
 */
using System.Threading.Tasks;
using Infrastructure.Common;

namespace BelraBex
{
    public partial class SdhTransactionGenerate
    {
        /// <summary>
        /// extra is dynamic, so every member below is bound at runtime; a null extra or a missing
        /// member fails at the first access rather than at compile time.
        /// </summary>
        public async Task CalculateSpecialDays(Infrastructure.Common.Models.SdhReservationModel res, dynamic extra = null)
        {
            // The rate type is resolved as of the current date rather than the stay dates, and is
            // awaited before any total is changed.
            Infrastructure.Common.Enums.RateTypeConsts RateType = await SdhMonthRates.GetRateType(extra.mProductID, extra.mRateNameID, Infrastructure.Common.Utilities.Methods.GetCurrentDate());
            switch (RateType)
            {
                case Enums.RateTypeConsts.Obp:

                    // Days counts whole days between the dates, so a stay from the 10th to the
                    // 13th runs j = 1..3 and covers days 11, 12 and 13.
                    for (var j = 1; j <= (res.DateDeparture - res.DateArrival).Days; j++)
                    {
                        var Tout = res.DateArrival;
                        Tout = Tout.AddDays(j);
                        // Day - 1 turns the day of month into a zero-based index that restarts
                        // when the stay crosses a month, e.g. Jan 30 to Feb 2 gives indexes 30, 0,
                        // 1.
                        var iDay = Tout.Day - 1;

                        res.AccommodationTotal -= extra.mUnit[iDay];

                    }
                    break;


                case Enums.RateTypeConsts.Sobp:
                    for (var j = 1; j <= (res.DateDeparture - res.DateArrival).Days; j++)
                    {
                        var Tout = res.DateArrival;
                        Tout = Tout.AddDays(j);
                        var iDay = Tout.Day - 1;
                        // At most one adult branch runs per night because the conditions do not
                        // overlap; zero adults takes none of them.
                        if (res.Adults==1)
                        {
                            // The single-adult amount is the only adult charge not multiplied by
                            // the adult count.
                            res.AccommodationTotal -= extra.mAdult1[iDay];
                        }
                        if (res.Adults==2)
                        { 
                            res.AccommodationTotal -= (extra.mAdult2[iDay] * res.Adults);
                        }

                        if (res.Adults == 3)
                        {
                            res.AccommodationTotal -= (extra.mAdult3[iDay] * res.Adults);
                        }
                        if (res.Adults == 4)
                        {
                            res.AccommodationTotal -= (extra.mAdult4[iDay] * res.Adults);

                        }
                        if (res.Adults == 5)
                        {
                            res.AccommodationTotal -= (extra.mAdult5[iDay] * res.Adults);


                        }
                        if (res.Adults == 6)
                        {
                            res.AccommodationTotal -= (extra.mAdult6[iDay] * res.Adults);

                        }
                        if (res.Adults == 7)
                        {
                            res.AccommodationTotal -= (extra.mAdult7[iDay] * res.Adults);
                        }
                        if (res.Adults == 8)
                        {
                            res.AccommodationTotal -= (extra.mAdult8[iDay] * res.Adults);
                        }
                        // Nine or more adults share the mAdult9 array times the actual count, e.g.
                        // 10 adults subtract ten times mAdult9.
                        if (res.Adults >=9)
                        {
                            res.AccommodationTotal -= (extra.mAdult9[iDay] * res.Adults);
                        }
                        // Child charges apply independently of the adult branch and of each other,
                        // each multiplied by its own count.
                        if (res.Child1>=1)
                        { 
                            res.AccommodationTotal -= (extra.mChild1[iDay] * res.Child1);

                        }
                        if (res.Child2 >= 1)
                        {
                            res.AccommodationTotal -= (extra.mChild2[iDay] * res.Child2);

                        }
                        if (res.Child3 >= 1)
                        {
                            res.AccommodationTotal -= (extra.mChild3[iDay] * res.Child3);

                        }
                    

                    }
                    break;
                case Enums.RateTypeConsts.SobpPerPerson:
                    // Adults and each child band use one per-person array each, walked in four
                    // separate passes over the same nights; a zero count still runs its pass but
                    // subtracts zero.
                    for (var j = 1; j <= (res.DateDeparture - res.DateArrival).Days; j++)
                    {
                        var Tout = res.DateArrival;
                        Tout = Tout.AddDays(j);
                        var iDay = Tout.Day - 1;
                        res.AccommodationTotal -= (extra.mAdultpp[iDay] * res.Adults);
                    }
                    for (var j = 1; j <= (res.DateDeparture - res.DateArrival).Days; j++)
                    {
                        var Tout = res.DateArrival;
                        Tout = Tout.AddDays(j);
                        var iDay = Tout.Day - 1;
                        res.AccommodationTotal -= (extra.mChild1pp[iDay] * res.Child1);

                    }
                    for (var j = 1; j <= (res.DateDeparture - res.DateArrival).Days; j++)
                    {
                        var Tout = res.DateArrival;
                        Tout = Tout.AddDays(j);
                        var iDay = Tout.Day - 1;
                        res.AccommodationTotal -= (extra.mChild2pp[iDay] * res.Child2);

                    }
                    for (var j = 1; j <= (res.DateDeparture - res.DateArrival).Days; j++)
                    {
                        var Tout = res.DateArrival;
                        Tout = Tout.AddDays(j);
                        var iDay = Tout.Day - 1;
                        res.AccommodationTotal -= (extra.mChild3pp[iDay] * res.Child3);
                    }
                    break;        
            }
        }
    }
}
