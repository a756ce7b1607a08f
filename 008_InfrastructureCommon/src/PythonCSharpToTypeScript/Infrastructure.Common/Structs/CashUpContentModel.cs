/*
 * Groups one cash-up view: drop-down data, heading rows, report totals and two lists of charge
 * category names; the list members start null.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct CashUpContentModel
    {
        public DisplayData DropDownItems { get; set; }
        public List<CashUpHeadingModel> HeaderRows { get; set; }
        public DisplayFinalTotal ReportTotals { get; set; }
        public List<string> ChargesCategoriesNames { get; set; }
        public List<string> ChargesPostedCategoriesNames { get; set; }
    }
}
