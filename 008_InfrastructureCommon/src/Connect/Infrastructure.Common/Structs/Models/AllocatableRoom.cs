/*
 * A room open to allocation, given by product ID, name and description, with a flag set when it
 * already has a reservation.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public class AllocatableRoom
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool HasReservation { get; set; }
    }
}
