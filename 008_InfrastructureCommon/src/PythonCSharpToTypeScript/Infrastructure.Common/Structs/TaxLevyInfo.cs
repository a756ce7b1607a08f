/*
 * Links a tax ID to a levy ID through a link ID.
 */
namespace Infrastructure.Common.Structs
{
    public struct TaxLevyInfo
    {
        public int LinkID { get; set; }
        public int TaxID { get; set; }
        public int LevyID { get; set; }
    }
}
