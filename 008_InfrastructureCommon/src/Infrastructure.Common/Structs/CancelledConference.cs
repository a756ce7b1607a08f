using Infrastructure.Common.Models;
using System;

namespace Infrastructure.Common.Structs
{
    public struct CancelledConference
    {
        public int ReservationID { get; set; }
        public string GroupName { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime CancelDate { get; set; }
        public SdlAccountModel Account { get; set; }
        public SdlContactModel Contact { get; set; }
        public string CancelReason { get; set; }
        public SdlUserModel CancelUser { get; set; }

    }
}
