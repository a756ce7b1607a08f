/*
 * A POS terminal record: ID, venue, name and number, revenue group, active flag, and sales
 * departments and product types, each held as a single string.
 */
namespace Infrastructure.Common.Structs
{
    public struct POSTerminalsData
    {
        public int PosTerminalID { get; set; }
        public int VenueID { get; set; }
        public string TerminalName { get; set; }
        public string TerminalNo { get; set; }
        public int RevGroup { get; set; }
        public string SalesDepartments { get; set; }
        public bool IsActive { get; set; }
        public string ProductTypes { get; set; }
    }
}
