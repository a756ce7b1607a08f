/*
 * A group reservation's ID, name and dates, held as a class, so assignment shares one instance.
 */
namespace Infrastructure.Common.Structs
{
    public class GroupInfo
    {
        public int mGroupReservationID { get; set; }
        public string mGroupName { get; set; }
        public System.DateTime mArrivalDate { get; set; }
        public System.DateTime mDepartureDate { get; set; }
    }
}
