/*
 * Bundles the inputs of one account charge into a single value-type record with no behavior of its
 * own; callers fill its properties and pass the whole struct along, so any field left unset keeps
 * its default of zero, false, null or DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// class for charging account(TransactionEngine.ChargeAccount), does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct ChargeInfo
    {
        public bool IsFromCasualSaleWizard { get; set; }
        public bool DoSave { get; set; }
        public bool IsQuote { get; set; }
        public bool IsConfRoom { get; set; }
        public int Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public int ProductID { get; set; }
        public int ConfResID { get; set; }
        public bool ChargeConference { get; set; }
        public int RateNameID { get; set; }
        public int CustomRateID { get; set; }
        public int ChargeTo_AccountID { get; set; }
        public int ChargeTo_ReservationID { get; set; }
        public int Original_ReservationID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public bool IsTempStorage { get; set; }
        public bool ForceLongStayRule { get; set; }
        /// <summary>
        /// Copies of the struct are made by value, but this list is a reference, so every copy of
        /// one ChargeInfo shares the same list; a default instance holds null here rather than an
        /// empty list.
        /// </summary>
        public List<ReservationRatesModel> ReservationRates { get; set; }
        public DateTime EffectiveDate { get; set; }
        public bool ApplyExchangeRate { get; set; }
        public decimal ExchangeRate { get; set; }
        public int CategoryID { get; set; }
        public bool IsMainCategory { get; set; }
        public bool IsRelief { get; set; }
        public bool IsExport { get; set; }
    }
}
