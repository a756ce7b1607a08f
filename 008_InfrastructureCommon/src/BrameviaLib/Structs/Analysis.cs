/*
 * Analysis types and their categories as value types: AnalysisMappings holds both as flat lists,
 * while each AnalysisType also nests its own category list. Every List property is null until
 * assigned.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct AnalysisMappings
    {
        public List<AnalysisType> AnalysisTypes { get; set; }
        public List<AnalysisCategory> AnalysisCategories { get; set; }
    }

    public struct AccountingCategory
    {
        public string Description { get; set; }
        public int ID { get; set; }
    }

    public struct AnalysisCategory
    {
        public string Description { get; set; }
        public long ID { get; set; }
        /// <summary>
        /// This is a string, unlike the long ID fields, so comparing it with a numeric ID needs a
        /// conversion first.
        /// </summary>
        public string AnalysisTypeID { get; set; }
        public int PosRevenueID { get; set; }
        public string InternalGUID { get; set; }
    }

    public struct AnalysisType
    {
        public string Description { get; set; }
        public long ID { get; set; }
        public bool Active { get; set; }
        public List<AnalysisCategory> AnalysisCategories { get; set; }
    }
}
