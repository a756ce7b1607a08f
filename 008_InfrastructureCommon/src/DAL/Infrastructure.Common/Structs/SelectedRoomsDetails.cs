/*
 * Holds one selected room product with its adult count and three separate child counts.
 */
namespace Infrastructure.Common.Structs
{
    public struct SelectedRoomsDetails
    {
        public int ProductID { get; set; }

        public int Adults { get; set; }

        public int Child1 { get; set; }

        public int Child2 { get; set; }

        public int Child3 { get; set; }
    }
}
