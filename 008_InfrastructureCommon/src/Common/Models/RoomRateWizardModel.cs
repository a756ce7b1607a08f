/*
 * Holds the input of a room rate wizard: a rate name and description, a link to another rate,
 * periods of months with chosen days, per-product prices, and optional package details. The nested
 * structs fit together in that order: each period item pairs a RatePeriod with its RoomRateItems,
 * each item carries a RoomItemRate of per-unit, per-person and child prices, and the package
 * details list the products in the package.
 */
using Infrastructure.Common.Enums;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class RoomRateWizardModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int LinkedToRateID { get; set; } 
        /// <summary>
        /// Null until assigned; no property in this class or its structs has an initialiser.
        /// </summary>
        public List <RoomRatePeriodItem> RatePeriods { get; set; }
        public bool IsPackageInclusive { get; set; }
        public PackageDetailsStruct PackageDetails { get; set; }  
        public bool ConfOnlyRate { get; set; } 
        public bool IsChargeMonthlyRate { get; set; }
        public LinkedRateRuleModel LinkedRule { get; set; }
        public bool IsPackage { get; set; } 
        public int RateNameID { get; set; }

        /// <summary>
        /// These are structs that hold List references, so copying one copies the reference, and
        /// both copies then edit the same list.
        /// </summary>
        public struct RoomRatePeriodItem
        {
            public RatePeriod Period { get; set; }
            public List <RoomRateItem> RateItems { get; set; }
        }

        public struct RatePeriod
        {
            /// <summary>
            /// Months and years are plain ints with no range check here.
            /// </summary>
            public int FromMonth { get; set; }
            public int FromYear { get; set; }
            public int ToMonth { get; set; }
            public int ToYear { get; set; }
            public List<SelectedDays> Days { get; set; }
        }

        /// <summary>
        /// A day name paired with whether it was ticked.
        /// </summary>
        public struct SelectedDays
        {
            public string Name { get; set; }
            public bool Checked { get; set; }
        }

        /// <summary>
        /// Items read out of a list are copies, so a changed item must be written back into the
        /// list for the change to stay.
        /// </summary>
        public struct RoomRateItem
        {
            public string Name { get; set; }
            public int ProductTypeID { get; set; }
            public int ProductID { get; set; }
            public RateTypeConsts RateType { get; set; }
            public int Quantity { get; set; }
            public ChargePackageExtrasOn ChargeExtrasOn { get; set; }
            public RoomItemRate Rates { get; set; }
            public int SalesCategoryID { get; set; }
            public int SalesSubCategoryID { get; set; }
        }

        /// <summary>
        /// Per-unit price, PerPerson through PerPerson9, and three child prices, each starting at
        /// 0.
        /// </summary>
        public struct RoomItemRate
        {
            public decimal PerUnit { get; set; }
            public decimal PerPerson { get; set; }
            public decimal PerPerson2 { get; set; }
            public decimal PerPerson3 { get; set; }
            public decimal PerPerson4 { get; set; }
            public decimal PerPerson5 { get; set; }
            public decimal PerPerson6 { get; set; }
            public decimal PerPerson7 { get; set; }
            public decimal PerPerson8 { get; set; }
            public decimal PerPerson9 { get; set; }
            public decimal Child1 { get; set; }
            public decimal Child2 { get; set; }
            public decimal Child3 { get; set; }
        }

        /// <summary>
        /// In a default instance both EditorDetails and Items are null.
        /// </summary>
        public struct PackageDetailsStruct
        {
            public string EditorDetails { get; set; }
            public List<PackageDetailsItem> Items { get; set; } 
        }

        public struct PackageDetailsItem
        {
            public string Name { get; set; }
            public string InvoiceDescription { get; set; }
            public int ProductID { get; set; }
            public int ProductTypeID { get; set; }
        }
    }
}
