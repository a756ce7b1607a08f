/*
 * Combines room and guest occupancy breakdowns with sales and payment totals into one income
 * analysis object.
 */
namespace Infrastructure.Common.Models
{
        public class IncomeAnalysisModel
        {
            /// <summary>
            /// Rooms and Guests are classes with no initializer, so RoomsDetail and GuestsDetail
            /// are null until assigned.
            /// </summary>
            public Rooms RoomsDetail { get; set; }
            public Guests GuestsDetail { get; set; }

            /// <summary>
            /// Every count comes with its own percentage, and this class computes none of them.
            /// Callers must fill both the counts and the percentages.
            /// </summary>
            public class Rooms
            {
                public int Total { get; set; }
                public int CheckingIn { get; set; }
                public decimal CheckingInPercentage { get; set; }
                public int InHouse { get; set; }
                public decimal InHousePercentage { get; set; }
                public int CheckingOut { get; set; }
                public decimal CheckingOutPercentage { get; set; }
                public int OutOfService { get; set; }
                public decimal OutOfServicePercentage { get; set; }
                public int Available { get; set; }
                public decimal AvailablePercentage { get; set; }
                public decimal Occupancy { get; set; }
            }

            /// <summary>
            /// Mirrors Rooms but counts beds. MaximumBeds takes the place of Total, and there is no
            /// out-of-service figure.
            /// </summary>
            public class Guests
            {
                public int MaximumBeds { get; set; }
                public int CheckingIn { get; set; }
                public decimal CheckingInPercentage { get; set; }
                public int InHouse { get; set; }
                public decimal InHousePercentage { get; set; }
                public int CheckingOut { get; set; }
                public decimal CheckingOutPercentage { get; set; }
                public int AvailableBeds { get; set; }
                public decimal AvailableBedsPercentage { get; set; }
                public decimal Occupancy { get; set; }
            }


        /// <summary>
        /// A flag only. Nothing in this class reads it.
        /// </summary>
        public bool IncludeComplimentaryTypes { get; set; }

        /// <summary>
        /// The sales figures are stored independently of each other. TotalSales is not derived from
        /// Accommodation, Conference or OtherSales here, so the caller sets it.
        /// </summary>
        public decimal Accommodation { get; set; }
        public decimal Conference { get; set; }
        public decimal OtherSales { get; set; }
        public decimal TotalSales { get; set; }
        public decimal Expenses { get; set; }

        /// <summary>
        /// As with the sales figures, TotalPayments is a plain stored value and is not summed from
        /// the payment types above it.
        /// </summary>
        public decimal Cash { get; set; }
        public decimal CreditCard { get; set; }
        public decimal Forex { get; set; }
        public decimal Change { get; set; }
        public decimal OtherPayments { get; set; }
        public decimal BankTransfer { get; set; }
        public decimal TotalPayments { get; set; }
    }
}
