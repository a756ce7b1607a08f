/*
 * One row of the occupancy table; Date and the two percentage fields are strings, so they carry
 * display text rather than values to compute with.
 */
namespace Infrastructure.Common.Structs
{
    public struct OccGraphTableItem
    {
        public string Date { get; set; }
        public int RoomNights { get; set; }
        public int BedNights { get; set; }
        public int AdultsPerNight { get; set; }
        public int Child1PerNight { get; set; }
        public int Child2PerNight { get; set; }
        public int Child3PerNight { get; set; }
        public string RoomNightsPerc { get; set; }
        public string BedNightsPerc { get; set; }
        public decimal AccValue { get; set; }
        public int TotalRooms { get; set; }
        public int TotalPax { get; set; }

    }
}
