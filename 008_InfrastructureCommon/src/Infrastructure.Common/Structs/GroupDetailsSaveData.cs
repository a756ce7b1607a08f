/*
 * Group details to save: group name, voucher and remarks text, plus the ReservationTypeID,
 * ReservationReasonID, ReferalID, CountryID and IntTourOperatorID keys.
 */
namespace Infrastructure.Common.Structs
{
    public struct GroupDetailsSaveData
    {
        public string GroupName { get; set; }
        public string Voucher { get; set; }
        public string Remarks { get; set; }
        public int ReservationTypeID { get; set; }
        public int ReservationReasonID { get; set; }
        public int ReferalID { get; set; }
        public int CountryID { get; set; }
        public int IntTourOperatorID { get; set; }
    }
}
