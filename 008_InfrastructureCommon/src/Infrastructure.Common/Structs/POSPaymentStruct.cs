using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// structure used by POS, does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct POSPaymentStruct
    {
        public int PaymentTypeID { get; set; }
        public string Description { get; set; }
        public decimal Tendered { get; set; }
        public decimal Balance { get; set; }
        public decimal Gratuity { get; set; }
        public decimal Change { get; set; }
        public int PosTabID { get; set; }
        public int PaymentDeviceID { get; set; }
        public int TipUserID { get; set; }
        public int TipAccountID { get; set; }
        public string PosTerminalID { get; set; }
        public int PosTabUserID { get; set; }//ticket 8695
        public string BuyerLPONumber { get; set; }
        /// <summary>
        /// Ticket 8870
        /// This points to value of the enumeration <see cref="Infrastructure.Common.Enums.TableType"/>
        /// </summary>
        public int TableTypeID { get; set; }
        public bool LockTableForPaymentProcess { get; set; }

        public int CurrencyNumber { get; set; }
        public decimal CurrencyRate { get; set; }
        public DateTime CurrencyDate { get; set; }
        public string CurrencySymbol { get; set; }    
    }
}
