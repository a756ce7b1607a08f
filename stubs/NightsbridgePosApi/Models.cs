// Stand-in for NightsBridge's generated POS API client (NightsbridgePosApi.Models), which no package registry serves:
// the records that 007's NightsBridgePosAPI reads and sends, as JSON.
using System;
using System.Collections.Generic;

namespace NightsbridgePosApi.Models
{
    public class InHouseGuests
    {
        public List<HouseGuest> HouseGuests { get; set; }
    }

    public class HouseGuest
    {
        public int BookingID { get; set; }
        public int AccountID { get; set; }
        public int RoomID { get; set; }
        public string RoomName { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public List<Client> Clients { get; set; }
    }

    public class Client
    {
        public int ClientID { get; set; }
        public string FirstName { get; set; }
        public string Lastname { get; set; }
        public string FullName { get; set; }
    }

    public class Extra
    {
        public int AccountID { get; set; }
        public int RoomID { get; set; }
        public DateTime TranDate { get; set; }
        public string Reference { get; set; }
        public string StockCode { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public string CurrencyCode { get; set; }

        public class Response
        {
            public int AccountID { get; set; }
            public int ExtraID { get; set; }
        }
    }

    public class Payment
    {
        public enum PaymentTypes { Cash, Card, Credit, Other }

        public int AccountID { get; set; }
        public DateTime TranDate { get; set; }
        public string Reference { get; set; }
        public decimal Amount { get; set; }
        public PaymentTypes TranType { get; set; }

        public class Response
        {
            public int AccountID { get; set; }
            public int ExtraID { get; set; }
        }
    }
}
