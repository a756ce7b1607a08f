/*
 * Holds one product as a housekeeping entry: name, description, status ID with background and
 * foreground colour strings, location ID and name, and product type ID.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct HousekeepingItem
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ProductStatusID { get; set; }
        public string BackgroundColor { get; set; }
        public string ForeColor { get; set; }
        public int LocationID { get; set; }
        public string LocationName { get; set; }
        public int ProductTypeID { get; set; }
    }
}
