/*
 * Holds the rate data for one rate name, marked as a package or not. Monthly rates are kept in
 * kRateVals, which holds one list per occupancy or person kind. DayRateValues and APIRateValues
 * are flat per-day and per-month shapes of the same kinds of figures. Only the two-argument
 * constructor creates mRateVals, whereas PackageInvoiceDescriptions is always created empty, and
 * Clone gives a shallow copy.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Models
{
    public partial class SdhMonthRatesModel
    {
        /// <summary>
        /// Leaves IsPackage false, RateNameID 0 and mRateVals null.
        /// </summary>
        public SdhMonthRatesModel()
        {
        }

        /// <summary>
        /// Sets only IsPackage; mRateVals stays null.
        /// </summary>
        public SdhMonthRatesModel(bool pIsPackage)
        {
            IsPackage = pIsPackage;
        }

        public SdhMonthRatesModel(bool pIsPackage, int pRateNameID)
        {
            IsPackage = pIsPackage;
            RateNameID = pRateNameID;
            mRateVals = new List<kRateVals>();
        }

        public partial struct DayRateValues
        {
            public int RateNameID { get; set; }

            public int MonthRateID { get; set; }

            public DateTime Date { get; set; }

            public int RateType { get; set; }

            public int ProductID { get; set; }

            public int ProductTypeID { get; set; }

            public decimal Adultpp { get; set; }

            public decimal Child1pp { get; set; }

            public decimal Child2pp { get; set; }

            public decimal Child3pp { get; set; }

            public decimal Unit { get; set; }
        }

        /// <summary>
        /// Because this is a struct, an unset instance has every array null, and its copies share
        /// the same arrays.
        /// </summary>
        public struct APIRateValues
        {
            public int RateNameID { get; set; }

            public int MonthRateID { get; set; }

            public string RateName { get; set; }

            public string RoomTypeName { get; set; }

            public int RoomTypeID { get; set; }

            public int Month { get; set; }

            public int Year { get; set; }

            public string RateType { get; set; }

            public decimal[] Single { get; set; }

            public decimal[] Sharing { get; set; }

            public decimal[] Adult3 { get; set; }

            public decimal[] Adult4 { get; set; }

            public decimal[] Adult5 { get; set; }

            public decimal[] Adult6 { get; set; }

            public decimal[] Adult7 { get; set; }

            public decimal[] Adult8 { get; set; }

            public decimal[] Adult9p { get; set; }

            public decimal[] Child1 { get; set; }

            public decimal[] Child2 { get; set; }

            public decimal[] Child3 { get; set; }

            public decimal[] Unit { get; set; }

            public decimal[] Adultpp { get; set; }

            public decimal[] Child1pp { get; set; }

            public decimal[] Child2pp { get; set; }

            public decimal[] Child3pp { get; set; }
        }

        /// <summary>
        /// No list here has an initializer, so each stays null until assigned.
        /// </summary>
        public class kRateVals
        {
            // mRateType as the POS employee account reads it: the per person (adult) rates (RateTypeConsts)
            public enum RateType
            {
                /// <summary>
                /// mRateType below is a plain int, so comparing it with this member needs a cast.
                /// </summary>
                Adult = RateTypeConsts.perPerson,
            }

            public int mMonthRateID { get; set; }

            public int mProductID { get; set; }

            public int mProductTypeID { get; set; }

            public int mVenueID { get; set; }

            public int mMonth { get; set; }

            public int mYear { get; set; }

            public int mRateType { get; set; }

            public int mRateNameID { get; set; }

            public bool mIsActive { get; set; }

            public bool mIsPackage { get; set; }

            public List<int> mChargeExtrasOn { get; set; }

            public string mInvoiceDescription { get; set; }

            public List<int> mQuantity { get; set; }

            public List<decimal> mAdult1 { get; set; }

            public List<decimal> mAdult2 { get; set; }

            public List<decimal> mAdult3 { get; set; }

            public List<decimal> mAdult4 { get; set; }

            public List<decimal> mAdult5 { get; set; }

            public List<decimal> mAdult6 { get; set; }

            public List<decimal> mAdult7 { get; set; }

            public List<decimal> mAdult8 { get; set; }

            public List<decimal> mAdult9p { get; set; }

            public List<decimal> mChild1 { get; set; }

            public List<decimal> mChild2 { get; set; }

            public List<decimal> mChild3 { get; set; }

            public List<decimal> mUnit { get; set; }

            public List<decimal> mAdultpp { get; set; }

            public List<decimal> mChild1pp { get; set; }

            public List<decimal> mChild2pp { get; set; }

            public List<decimal> mChild3pp { get; set; }

            public int mSalesCategoryID { get; set; }

            public int mSalesSubCategoryID { get; set; }
        }

        public int RateNameID { get; set; }

        public bool IsPackage { get; set; }

        public List<PackageInvoiceDescriptionModel> PackageInvoiceDescriptions { get; set; } = new List<PackageInvoiceDescriptionModel>();

        /// <summary>
        /// Null unless the two-argument constructor created it or it was assigned, so code that
        /// adds to it must check first.
        /// </summary>
        public List<kRateVals> mRateVals { get; set; }

        public bool mRangeLoaded { get; set; }

        public bool Saved { get; set; } = false;

        /// <summary>
        /// MemberwiseClone copies field values only. The clone shares the same mRateVals and
        /// PackageInvoiceDescriptions lists and their kRateVals objects, so editing a rate through
        /// the clone changes the original, while assigning a new list to the clone does not.
        /// </summary>
        public SdhMonthRatesModel Clone()
        {
            return (SdhMonthRatesModel) MemberwiseClone();
        }
    }
}
