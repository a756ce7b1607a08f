/*
 * Inputs for a price lookup: terminal ID as text, rate name, product, effective date, occupancy
 * (Adults as int, three child counts as short), reservation, custom rate, category with a
 * main-category flag, and a casual sale wizard flag.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct PriceParamsStruct
    {
        public string ActiveTerminalID { get; set; }
        public int RateNameID { get; set; }
        public int ProductID { get; set; }
        public DateTime EffectiveDate { get; set; }
        public int Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public int ReservationID { get; set; }
        public int CustomRateID { get; set; }
        public bool IsFromCasualSaleWizard { get; set; }
        public int CategoryID { get; set; }
        public bool IsMainCategory { get; set; }
    }
}
