/*
 * One tax mapping: tax ID, percentage, name, accounting ID, internal code and long internal ID,
 * with flags for long stay, active, purchases, no VAT, expenses and accommodation.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Newtonsoft.Json;

namespace Infrastructure.Common.Structs
{
    public struct TaxMapping
    {
        public int TaxID { get; set; }
        /// <summary>
        /// Stored as double rather than decimal, so values follow binary floating-point rounding.
        /// </summary>
        public double Percentage { get; set; }
        public bool IsLongStay { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public int AccountingID { get; set; }
        public string InternalCode { get; set; }
        public bool IsPurchases { get; set; }
        public bool IsNoVat { get; set; }
        public bool IsExpenses { get; set; }
        public bool IsAccommodation { get; set; }
        public long InternalID { get; set; }
    }
}
