/*
 * Pairs a special's numeric id with its description text.
 */
namespace Infrastructure.Common.Structs
{
    public struct LordaliaSpecial
    {
        public int SpecialID { get; set; }
        public string Description { get; set; }
    }
}
