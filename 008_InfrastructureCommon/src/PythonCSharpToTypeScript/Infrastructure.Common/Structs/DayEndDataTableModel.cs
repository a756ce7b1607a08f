/*
 * One day-end row for a data table. Every member is a string, including the ID, the dates, the
 * sales, expense and payment totals, the trial-balance opening and closing balances and the
 * revenue and deposit columns. Values must be formatted before they are stored here and parsed
 * again before any arithmetic.
 */
namespace Infrastructure.Common.Structs
{
    public struct DayEndDataTableModel
    {
        public string ID { get; set; }
        public string DateClosed { get; set; }
        public string OpeningBalance { get; set; }
        public string totalsales { get; set; }
        public string totalexpenses { get; set; }
        public string totalpayments { get; set; }
        public string dayendtotal { get; set; }
        public string closingbalance { get; set; }
        public string CreatedUser { get; set; }
        public string dateCreated { get; set; }
        public string dateExported { get; set; }
        public string StockClosed { get; set; }
        public string TBOpeningBalance { get; set; }
        public string Revenue { get; set; }
        public string NonRevenue { get; set; }
        public string DepositActivity { get; set; }
        public string TBClosingBalance { get; set; }
    }
}
