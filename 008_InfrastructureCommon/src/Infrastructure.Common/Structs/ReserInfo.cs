using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// class for reserving a room (TransactionEngine.Reserve), does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct ReserInfo
    {
		// Variables used for reservation charging.
		public bool IsConference { get; set; }
        public bool Is24Hours { get; set; }
        public bool IsConfRoom { get; set; }

        public int Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public int ProductID { get; set; }
        public int ConfResID { get; set; }
        public int RateNameID { get; set; }
        public int CustomRateID { get; set; }
        public int AgentID { get; set; }
        public int ReservationID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public bool IsTempStorage { get; set; }
        public bool ChargeMaster { get; set; }
        public List<ReservationRatesModel> ReservationRates { get; set; }
    }
}
