/*
 * Describes the cash-up breakdown for one revenue centre. DisplayData holds one DataModel per
 * category and lists of payment and refund entries, and each entry and each DataModel pairs a tag
 * and an item list with a decimal total. All three types are structs, so reading a DataModel
 * property returns a copy. To change its total, copy the DataModel out, edit it and assign it
 * back; the item list inside is still shared by every copy.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DisplayData
    {
        public DataModel Sales { get; set; }
        public DataModel Expenses { get; set; }
        public DataModel Revenue { get; set; }
        public DataModel PostedSales { get; set; }
        public DataModel PostedExpenses { get; set; }
        public List<CashupPaymentsAndRefundsStruct> Payments { get; set; }
        public List<CashupPaymentsAndRefundsStruct> Refunds { get; set; }
        public DataModel PostedPayments { get; set; }
        public DataModel Gratuities { get; set; }
        public DataModel PostedGratuities { get; set; }
        public DataModel EmployeeCommissions { get; set; }
        public DataModel AlteredTransactions { get; set; }
        public DataModel Returns { get; set; }
        public DataModel PostedReturns { get; set; }
        public int RevenueCentreID { get; set; }
    }

    public struct CashupPaymentsAndRefundsStruct
    {
        public int PaymentTypeID { get; set; }
        public bool ShowAsRefund { get; set; }
        public string PaymentTypeName { get; set; }
        public string PaymentTypeDescription { get; set; }
        public decimal TotalAmount { get; set; }
        public DataModel Data { get; set; }
    }

    public struct DataModel
    {
        public TransTagStruct tag { get; set; }
        public List<TransCashupItem> Item { get; set; }
        public decimal TotalAmount { get; set; }
    }
}
