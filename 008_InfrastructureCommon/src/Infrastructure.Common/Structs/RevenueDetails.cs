/*
 * A revenue centre identified by PosRevenueID and name, with accommodation, conference, POS and
 * active flags.
 */
namespace Infrastructure.Common.Structs
{
    public struct RevenueDetails
    {
        public int PosRevenueID { get; set; }
        public string Name { get; set; }
        public bool IsAccom { get; set; }
        public bool IsConf { get; set; }
        public bool IsPos { get; set; }
        public bool IsActive { get; set; }
    }
}
