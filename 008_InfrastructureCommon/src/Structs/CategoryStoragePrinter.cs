/*
 * Value types for POS setup and records: per-category storage area and printer settings with their
 * subcategories, payouts, revenue centres, reasons, tip accounts and terminal subcategory details.
 * They carry data only. As structs they are copied on assignment, so changing a copy read from a
 * list or property leaves the source unchanged. Reference members such as SubCategories and the
 * strings are null in a default instance.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    #region using
    using System;
    #endregion using

    public struct CategoryStoragePrinter
    {
        public int CategoryID { get; set; }
        public int StorageAreaID { get; set; }
        public string Printer { get; set; }
        public string Printer2 { get; set; }
        public bool CombinedPrint { get; set; }
        public bool UseRecipeStorageArea { get; set; }

        /// <summary>
        /// Null until assigned. Each entry carries its own revenue centre ID next to the category's
        /// CategoryRevenueCentreID.
        /// </summary>
        public List<TerminalSubCategoryInfo> SubCategories { get; set; }
        public int CategoryRevenueCentreID { get; set; }
    }

    public struct POSPayoutModel
    {
        #region properties

        public int TransactionID { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public DateTime DateCreated { get; set; }
        public decimal Amount { get; set; }
        public string PayoutReason { get; set; }
        public string TableName { get; set; }
        public bool Closed { get; set; }

        #endregion properties
    }

    public struct PosRevenueStruct
    {
        #region properties

        public int PosRevenueID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool Accomodation { get; set; }
        public bool Conference { get; set; }
        public bool POS { get; set; }

        #endregion properties
    }

    public struct POSReasonModel
    {
        #region properties
        public int ReasonID { get; set; }
        public string ReasonName { get; set; }
        /// <summary>
        /// Typed by the ReasonType enum, which defaults to its zero value in a default instance.
        /// </summary>
        public ReasonType ReasonType { get; set; }
        #endregion properties
    }

    public struct POSTipUserAccountsModel
    {
        #region properties

        public int AccountID { get; set; }
        public int UserID { get; set; }
        public string Name { get; set; }

        #endregion properties
    }

    public struct TerminalSubCategoryInfo
    {
        public int SubCategoryID { get; set; }
        public string Name { get; set; }
        public int RevenueCentreID { get; set; }
    }
}
