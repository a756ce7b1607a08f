/*
 * One list row: reservation ID, group name, and arrival and departure dates as strings.
 */
namespace Infrastructure.Common.Structs
{
    public struct ConfListStruct
    {
        public int ReservationID { get; set; }
        public string GroupName { get; set; }
        public string DateArrival { get; set; }
        public string DateDepart { get; set; }
    }
}
