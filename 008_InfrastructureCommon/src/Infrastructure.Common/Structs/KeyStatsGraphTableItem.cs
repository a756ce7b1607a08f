/*
 * One key stats table row for a ReportType label, with night and per-night guest counts as ints
 * and AccValue as a decimal; none of them are derived here.
 */
namespace Infrastructure.Common.Structs
{
    public struct KeyStatsGraphTableItem
    {
        public string ReportType { get; set; }
        public int RoomNights { get; set; }
        public int BedNights { get; set; }
        public int AdultsPerNight { get; set; }
        public int Child1PerNight { get; set; }
        public int Child2PerNight { get; set; }
        public int Child3PerNight { get; set; }
        public int ReturnGuest { get; set; }
        public decimal AccValue { get; set; }
    }
}
