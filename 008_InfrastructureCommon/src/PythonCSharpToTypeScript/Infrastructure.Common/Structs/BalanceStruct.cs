/*
 * Bundles the options and filters for one balance calculation: a transaction list, a GL code, a
 * tax key and value pair, a set of flag switches, a close date, an accounting type, and recon and
 * POS revenue IDs.
 */
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct BalanceStruct
    {
        /// <summary>
        /// A public field, not a property; every copy of the struct shares this one list, which is
        /// null until it is set.
        /// </summary>
        public List<AccountingTransStruct> Transactions;
        public string GLCode { get; set; }
        public KeyValuePair<int, double> Tax { get; set; }
        public bool IsPayment { get; set; }
        public bool IsReversal { get; set; }
        public bool DisplayRevCentres { get; set; }
        public bool AllTaxes { get; set; }
        public bool PaymentsMade { get; set; }
        public bool IsDeposit { get; set; }
        public bool IsExpense { get; set; }
        public bool IsLevies { get; set; }
        public bool OnlyCreditNote { get; set; }
        public bool ExludeOthers { get; set; }
        public bool CheckDeposits { get; set; }
        public DateTime CloseDate { get; set; }
        public ReportAccountingType AccountingType { get; set; }
        public int StartReconID { get; set; }
        public int ReconID { get; set; }
        public int PosRevenueID { get; set; }
    }
}
