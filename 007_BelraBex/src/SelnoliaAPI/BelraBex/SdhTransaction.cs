using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using System;
using System.Runtime.CompilerServices;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        public enum UpdateType
        {
            Folio = 0,
            Product = 1,
            PaymentType = 2
        }

        // ESDTranDetailStruct stands whole (same fields) in ESDTranDetailStruct.cs; this second copy is kept as a comment.
        // public struct ESDTranDetailStruct
        // {
        //     public string FiscalCode;

        //     public string ESDInvoiceNumber;

        //     public string ESDInvoiceCode;

        //     public string ESDVerificationCode;

        //     public string ESDInvoiceDate;

        //     public string CreditNote_Reason;

        //     public DateTime DateCreated;
        // }
    }
}
