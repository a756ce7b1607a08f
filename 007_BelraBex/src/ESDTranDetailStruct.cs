/*
 * Holds the fiscal-device fields of one SdTransactions row as LoadESDFields reads them, with
 * DateCreated as a DateTime and the invoice date kept as text.
 */
using System;

namespace BelraBex
{
    partial class SdhTransaction
    {
        public struct ESDTranDetailStruct
        {
            public string FiscalCode;
            public string ESDInvoiceNumber;
            public string ESDInvoiceCode;
            public string ESDVerificationCode;
            public DateTime DateCreated;
            public string ESDInvoiceDate;
            public string CreditNote_Reason;
        }
    }
}
