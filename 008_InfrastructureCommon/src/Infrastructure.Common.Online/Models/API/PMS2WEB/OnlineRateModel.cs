/*
 * Collects the value types for rate data: per-month rate arrays, flat per-day prices, rate date
 * ranges, rate code mappings, bundled price messages with stay limits and closing flags, and
 * weekday price groups. The outer class itself carries only a package flag, a rate name ID, a
 * saved flag and an array of RateValues. Every nested type is a struct, so assigning one copies
 * its scalar fields while any array or list it holds is shared by reference between the copies.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineRateModel
    {
        /// <summary>
        /// Rate for one product, venue, channel, month and year, with one decimal array per price
        /// column and a quantity array. A default RateValues has every array null, so each must be
        /// allocated before indexing; no lengths are set here, so callers must agree on them.
        /// </summary>
        public struct RateValues
        {
            public int mMonthRateID { get; set; }
            public int mProductID { get; set; }
            public int mProductTypeID { get; set; }
            public int mVenueID { get; set; }
            public int mChannelID { get; set; }
            public int mMonth { get; set; }
            public int mYear { get; set; }
            public int mRateType { get; set; }
            public int mRateNameID { get; set; }
            public bool mIsActive { get; set; }
            public bool mIsPackage { get; set; }
            public int[] mQuantity { get; set; }
            public decimal[] mSingle { get; set; }
            public decimal[] mSharing { get; set; }
            public decimal[] mExtraAdult { get; set; }
            public decimal[] mAdult4 { get; set; }
            public decimal[] mAdult5 { get; set; }
            public decimal[] mAdult6 { get; set; }
            public decimal[] mAdult7 { get; set; }
            public decimal[] mAdult8 { get; set; }
            public decimal[] mAdult9p { get; set; }
            public decimal[] mChild1 { get; set; }
            public decimal[] mChild2 { get; set; }
            public decimal[] mChild3 { get; set; }
            public decimal[] mUnit { get; set; }
            public decimal[] mAdultpp { get; set; }
            public decimal[] mChild1pp { get; set; }
            public decimal[] mChild2pp { get; set; }
            public decimal[] mChild3pp { get; set; }
            public bool IsPackageInclusive { get; set; }
        }

        /// <summary>
        /// Wraps an array of SdhMonthRatesModel.APIRateValues with the channel and venue it belongs
        /// to; Rates is null until assigned.
        /// </summary>
        public struct APIRateStruct
        {
            public SdhMonthRatesModel.APIRateValues[] Rates { get; set; }
            public int ChannelID { get; set; }
            public int VenueID { get; set; }
        }

        /// <summary>
        /// Flat per-day prices, one decimal per price column; the Product-prefixed fields sit
        /// beside the plain per-adult, child and unit prices as a separate set.
        /// </summary>
        public struct RateValuePrices
        {
            public int ProductTypeID { get; set; }
            public int VenueID { get; set; }
            public int ChannelID { get; set; }
            public int RateType { get; set; }
            public int RateNameID { get; set; }
            public decimal PricePerDaySingle { get; set; }
            public decimal PricePerDaySharing { get; set; }
            public decimal PricePerDayExtraAdult { get; set; }
            public decimal PricePerDayAdult4 { get; set; }
            public decimal PricePerDayAdult5 { get; set; }
            public decimal PricePerDayAdult6 { get; set; }
            public decimal PricePerDayAdult7 { get; set; }
            public decimal PricePerDayAdult8 { get; set; }
            public decimal PricePerDayAdult9p { get; set; }
            public decimal PricePerDayPerAdult { get; set; }
            public decimal PricePerDayChild1 { get; set; }
            public decimal PricePerDayChild2 { get; set; }
            public decimal PricePerDayChild3 { get; set; }
            public decimal PricePerDayUnit { get; set; }
            public decimal ProductPricePerDayPerAdult { get; set; }
            public decimal ProductPricePerDayChild1 { get; set; }
            public decimal ProductPricePerDayChild2 { get; set; }
            public decimal ProductPricePerDayChild3 { get; set; }
            public decimal ProductPricePerDayUnit { get; set; }
        }

        /// <summary>
        /// Identifies one rate by ID, rate name, product and venue over an arrival-to-departure
        /// range.
        /// </summary>
        public struct RateStruct
        {
            public int RateID { get; set; }
            public int RateNameID { get; set; }
            public int ProductID { get; set; }
            public int VenueID { get; set; }
            public DateTime DateArrival { get; set; }
            public DateTime DateDeparture { get; set; }
        }

        /// <summary>
        /// Maps a rate name and product type at a venue and channel to its rate code and rate name.
        /// </summary>
        public struct RateCodeInfo
        {
            public int VenueID { get; set; }
            public int ChannelID { get; set; }
            public int RateNameID { get; set; }
            public int ProductTypeID { get; set; }
            public string RateCode { get; set; }
            public string RateName { get; set; }
        }

        /// <summary>
        /// Carries single scalar prices, parallel arrays with the same names prefixed m, stay
        /// limits, closing flags and weekday price groups over a StartDate-to-EndDate range. Its
        /// arrays cover fewer columns than RateValues, with child prices only for child 1, and
        /// WeekDayRates and every array start null in a default value.
        /// </summary>
        public struct BundleMessage
        {

            public decimal Unit { get; set; }

            public decimal Single { get; set; }
            public decimal Sharing { get; set; }
            public decimal ExtraAdult { get; set; }
            public decimal Adult4 { get; set; }
            public decimal Adult5 { get; set; }
            public decimal Adult6 { get; set; }
            public decimal Adult7 { get; set; }
            public decimal Adult8 { get; set; }
            public decimal Adultpp { get; set; }
            public decimal Adult9p { get; set; }
            public decimal Productpp { get; set; }

            public decimal[] mUnit  { get; set; }

            public decimal[] mSingle { get; set; }
            public decimal[] mSharing { get; set; }
            public decimal[] mExtraAdult { get; set; }
            public decimal[] mAdult4  { get; set; }
            public decimal[] mAdult5  { get; set; }
            public decimal[] mAdult6  { get; set; }
            public decimal[] mAdult7  { get; set; }
            public decimal[] mAdult8  { get; set; }
            public decimal[] mAdultpp { get; set; }
            public decimal[] mAdult9p { get; set; }
            public decimal[] mProductpp { get; set; }
            public decimal[] mChild1 { get; set; }
            public decimal[] mChild1pp { get; set; }

            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public int RateType { get; set; }
            public int ProductTypeID { get; set; }
            public int RateNameID { get; set; }
            public int VenueID { get; set; }
            public int ChannelID { get; set; }
            /// <summary>
            /// The upload flags are separate from MaxLos and MinLos, so a limit value can be
            /// carried while its upload flag is false.
            /// </summary>
            public bool UploadMaxLOS { get; set; }
            public bool UploadMinLOS { get; set; }
            public bool Closed { get; set; }
            public int MaxLos { get; set; }
            public int MinLos { get; set; }
            public bool COA { get; set; }
            public bool COD { get; set; }
            public bool IsPackage { get; set; }
            public bool IsPackageInclusive { get; set; }

            public List<WeekDayRates> WeekDayRates { get; set; }
        }

        /// <summary>
        /// One price set shared by every day listed in DayOfWeeks; DayOfWeeks is null in a default
        /// value and must be created before adding days.
        /// </summary>
        public struct WeekDayRates
        {

            public List<DayOfWeek> DayOfWeeks { get; set; }
            public decimal Unit { get; set; }
            public decimal Adultpp { get; set; }
            public decimal Child1pp { get; set; }
            public decimal Child1 { get; set; }
            public decimal Single { get; set; }
            public decimal Sharing { get; set; }
            public decimal ExtraAdult { get; set; }
            public decimal Adult4 { get; set; }
            public decimal Adult5 { get; set; }
            public decimal Adult6 { get; set; }
            public decimal Adult7 { get; set; }
            public decimal Adult8 { get; set; }

            public decimal Adult9p { get; set; }
        }

        public bool IsPackage { get; set; }
        /// <summary>
        /// RateVals holds structs, so RateVals[i].mMonth = 5 writes into the array in place, while
        /// a struct copied into a local variable must be stored back to take effect.
        /// </summary>
        public RateValues[] RateVals { get; set; }
        /// <summary>
        /// RateNameID starts at -1 while IsPackage and Saved start false.
        /// </summary>
        public int RateNameID { get; set; } = -1;
        public bool Saved { get; set; }
    }
}
