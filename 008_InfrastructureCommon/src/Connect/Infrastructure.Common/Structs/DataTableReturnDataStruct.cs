/*
 * Holds one row returned to a generic data table: an ID, a cash-denomination type ID, type and
 * field values, and a credit limit and a daily limit, each paired with its own Has flag.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct DataTableReturnDataStruct
    {
        public int ID { get; set; }
        public int CashDenominationsTypeID { get; set; }
        public string TypeIDString { get; set; }

        public string Field2 { get; set; }
        public string Field3String { get; set; }
        public int Field4ID { get; set; }
        public decimal CreditLimit { get; set; }
        public bool HasCreditLimit { get; set; }
        public decimal DailyLimit { get; set; }
        public bool HasDailyLimit { get; set; }
    }
}
