// Members and names that only 007's area-A files use.
using System.Collections.Generic;
namespace Infrastructure.Common.Structs
{
    public partial struct TransCashupItem
    {
        private decimal? mQuantity;

        /// <summary>
        /// How many of the line's amount it holds: the cash-up totals are Quantity * Amount. A cash-up line is one
        /// transaction's summed amount, so a line nobody set a quantity on counts once.
        /// </summary>
        public decimal Quantity { get { return mQuantity ?? 1; } set { mQuantity = value; } }

        /// <summary>
        /// The transactions and amount a line stands for, and the POS terminal it was taken on (SdTransactions.POSTerminalIDs):
        /// a modifier line takes its category from the line with the same ones
        /// </summary>
        public string TranIDsAndAmount { get; set; }
        public string TerminalNo { get; set; }
    }

    public partial struct RoomingListDataStruct
    {
        /// <summary>
        /// The per-day rates the rooming list sets on the room's reservation (SdhGroupReservation saves them as its ReservationRates)
        /// </summary>
        public System.Collections.Generic.List<Models.ReservationRatesModel> DayRates { get; set; }
    }
}

namespace Infrastructure.Common.Models
{
    public partial class SdhMonthRatesModel
    {
        public partial struct DayRateValues
        {
            /// <summary>
            /// SdMonthRates' sliding rates for one and two adults, the children's rates and the quantity
            /// </summary>
            public decimal Adult1 { get; set; }

            public decimal Adult2 { get; set; }

            public decimal Child1 { get; set; }

            public decimal Child2 { get; set; }

            public decimal Child3 { get; set; }

            public int Quantity { get; set; }
        }

        /// <summary>
        /// Which month rates to fetch: the rate, the month and the year (SdhMonthRates.getApiResults)
        /// </summary>
        public class kMonthRates
        {
            public int RateNameID { get; set; }

            public int Month { get; set; }

            public int Year { get; set; }
        }
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The people count an invoice line describes (SdhTransactionLayout): a quote's lines carry -2 adults (the full house
    /// it is quoted for), a count above Closed (0) is the guests themselves. Values chosen from that code.
    /// </summary>
    public enum UsageList
    {
        QuoteFullHouse = -2,
        Closed = 0,
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// SdlProductTypes.ProductTypeType by the names the accommodation check (SdhTransaction, Pelrezo) gives them: the
    /// accommodation charge is the accommodation kind (ProductTypeTypes.IsAccommodation); the package has no number in
    /// the code: the next free one of ProductTypeTypes' column (14, chosen).
    /// </summary>
    public enum SdlProductTypes
    {
        AccommodationCharge = ProductTypeTypes.IsAccommodation,
        Package = 14,
    }

    /// <summary>
    /// SdTransactions.ExpenseTypeID of the guest's personal expenses, which move to the reservation's other account
    /// (compared with ExpenseTypeID as an int). No number in the code: the next free one after the expense types
    /// the other areas took (70-79): 80, chosen.
    /// </summary>
    public static class SdlExpenseTypes
    {
        public const int Personal = 80;
    }
}

namespace Infrastructure.Common.Models
{
    public partial class SdhReservationModel
    {
        /// <summary>The package rates allocated to the reservation: SdhTransactionGenerate charges a package stay longer than a month from them.</summary>
        public List<AllocatedPackageRate> AllocatedPackageRates { get; set; } = new List<AllocatedPackageRate>();
    }

    public class AllocatedPackageRate
    {
        public List<AllocatedPackageRateValue> RateValues { get; set; } = new List<AllocatedPackageRateValue>();
    }

    /// <summary>A package's rate per day for one product in one month, for the days of the month DayAttribute stands for.</summary>
    public class AllocatedPackageRateValue
    {
        public int mRateNameID { get; set; }
        public int mProductID { get; set; }
        public int mMonth { get; set; }
        public int mYear { get; set; }
        public int DayAttribute { get; set; }
        public decimal mRate { get; set; }
    }

    public static class AllocatedPackageRateExtensions
    {
        /// <summary>True when the value lies from pFrom to pTo, both included.</summary>
        public static bool IsBetween(this int pValue, int pFrom, int pTo)
        {
            return pValue >= pFrom && pValue <= pTo;
        }
    }
}
