/*
 * One RevCentre mapping: name, GL account, POS revenue ID, a long accounting ID, an internal GUID
 * kept as a string, and an active flag.
 */
namespace Infrastructure.Common.Structs
{
    public struct RevCentreMappingModel
    {
        public string Name { get; set; }
        public string GLAccount { get; set; }
        public int PosRevenueID { get; set; }
        public long AccountingID { get; set; }
        public string InternalGUID { get; set; }
        public bool IsActive { get; set; }
    }
}
