/*
 * A name with a reservation count and an integer TotalDue.
 */
namespace Infrastructure.Common.Structs
{
    public struct zeroAccomReservations
    {
        public string Name { get; set; }
        public int Reservations { get; set; }
        public int TotalDue { get; set; }
    }
}
