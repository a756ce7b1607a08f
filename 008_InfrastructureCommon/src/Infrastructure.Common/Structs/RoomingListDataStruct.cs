/*
 * One row of a rooming list: the room and its type, the reservation and its main guest, stay
 * dates, adult and three child counts, free-text and category fields, balances and a day-rate
 * flag. The struct is partial and holds only auto-properties, so a copy is made on each assignment
 * and nothing here ties TotalBalance to the guest and company balances.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public partial struct RoomingListDataStruct
    {
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public int ReservationID { get; set; }
        public string RoomName { get; set; }
        public string RoomType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public int Adults { get; set; }
        public int Child1 { get; set; }
        public int Child2 { get; set; }
        public int Child3 { get; set; }
        public string Remarks { get; set; }
        public string UserField1 { get; set; }
        public int ReservationText3ID { get; set; }
        public string UserField3 { get; set; }
        public int MarketCategoryID { get; set; }
        public decimal GuestBalance { get; set; }
        public decimal CompanyBalance { get; set; }
        public decimal TotalBalance { get; set; }
        public bool HasDayRates { get; set; }
        public int CountryID { get; set; }
        public int MainContactID { get; set; }
    }
}
