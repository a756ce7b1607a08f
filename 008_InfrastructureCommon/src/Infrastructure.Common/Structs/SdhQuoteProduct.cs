using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// class for quotes, does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct SdhQuoteProduct
    {
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public int RateNameID { get; set; }
        public int CustomRateNameID { get; set; }
        public List<ReservationRatesModel> ReservationRates { get; set; }
        public int TaxID { get; set; }
    }
}
