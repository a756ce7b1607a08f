/*
 * Assorted value types: a table lookup description, debtor invoice summaries, dashboard items, and
 * bill accounts shown by their text. Others hold POS account pricing settings and a report
 * favourite list with add and remove helpers, plus a class holding a report export cache key.
 * ReportStruct's helpers assign a new list on each change instead of editing the old one. As
 * struct methods, they update the copy they are called on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    #region using
    using System;
    using System.Collections.Generic;
    #endregion using

    public struct TableData
    {
        public string mTableName { get; set; }
        public string mFieldNameID { get; set; }
        public string mDisplay1FieldName { get; set; }
        public string mDataName { get; set; }
    }

    public struct DebtorInvoices
    {
        public int mAccountID { get; set; }
        public int mInvoiceID { get; set; }
        public DateTime mDate { get; set; }
        public string mDescription { get; set; }
        public decimal mAmount { get; set; }
        public decimal mCommission { get; set; }
        public decimal mPayments { get; set; }
    }
    public struct DashboardItem
    {
        public int DashboardItemID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int DisplayIndex { get; set; }
    }

    public struct BillAccount
    {
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public string DisplayText { get; set; }

        public override string ToString()
        {
            // String conversion shows DisplayText, and the result is null when DisplayText is
            // unset.
            return DisplayText;
        }
    }

    public struct sPosAccount
    {
        public bool IsActive { get; set; }
        public int RateNameID { get; set; }
        public bool UseCostPrice { get; set; }
        public double Percentage { get; set; }
        public int RoundOption { get; set; }
    }

    public struct ReportStruct
    {
        public int mReportFavoriteID { get; set; }
        public List<int> mReports { get; set; }
        public string mName { get; set; }
        public bool Saved { get; set; }

        /// <summary>
        /// Adds pReportID once and always returns true. A null or empty list is replaced by a new
        /// list holding only the ID, and a duplicate leaves the list as it is. Otherwise the items
        /// are copied to a new list with the ID at the end. So [3,5] plus 7 gives a new [3,5,7],
        /// while [3,5] plus 5 is unchanged.
        /// </summary>
        public bool AddReport(int pReportID)
        {
            if (mReports == null || mReports.Count <= 0)
            {
                this.mReports = new List<int>();
                this.mReports.Add(pReportID);
            }
            else
            {
                // Check report isnt already there
                for (int n = 0; n < this.mReports.Count; n++)
                {
                    if (mReports[n] == pReportID)
                        return true;
                }

                List<int> Reports = new List<int>();

                for (int n = 0; n < this.mReports.Count; n++)
                {
                    Reports.Add(mReports[n]);
                }

                Reports.Add(pReportID);
                this.mReports = Reports;
            }
            return true;
        }

        /// <summary>
        /// Removes every occurrence of pReportID and always returns true. A null or empty list is
        /// left alone, and a one-item list holding only that ID becomes null. Otherwise a new list
        /// of the remaining items is assigned. So [4,4] minus 4 gives an empty list, not null, and
        /// an absent ID yields an equal copy.
        /// </summary>
        public bool RemoveReport(int pReportID)
        {
            if (this.mReports == null || this.mReports.Count <= 0)
                return true;

            if (this.mReports.Count == 1 && this.mReports[0] == pReportID)
                this.mReports = null;
            else
            {
                int count = 0;

                List<int> Reports = new List<int>();

                for (int n = 0; n < mReports.Count; n++)
                {
                    if (mReports[n] != pReportID)
                    {
                        Reports.Add(mReports[n]);
                        count++;
                    }

                }
                this.mReports = Reports;
            }
            return true;
        }
    }

    public sealed class ReportExportRequest
    {
        /// <summary>
        /// Empty by default, so it is non-null on a new instance.
        /// </summary>
        public string CacheKey { get; set; } = string.Empty;
    }

}
