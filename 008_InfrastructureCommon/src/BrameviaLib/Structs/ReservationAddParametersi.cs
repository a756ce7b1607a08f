/*
 * A company source: its ID, name and active flag.
 */
namespace Infrastructure.Common.Structs
{
    public struct CompanySource
    {
        public int CompanySourceID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
