/*
 * Groups accounting line items under an export ID, an export date and a report accounting type,
 * and gives each line item a derived transaction type. Both types are structs, so assigning one
 * copies its scalar fields, while the LineItems and TransIds lists stay shared by reference
 * between the copies. TransType is worked out on every read from the flags and type IDs and is
 * never stored. Changing IsSupplierPayment, IsRefund, IsPayment, PaymentTypeID or ExpenseTypeID
 * therefore changes it at once.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct AccountingPostData
    {
        /// <summary>
        /// A default or new AccountingPostData leaves this null, so readers must check it before
        /// iterating.
        /// </summary>
        public List<AccountingLineItem> LineItems { get; set; }

        public int ExportID { get; set; }

        public DateTime ExportDate { get; set; }

        public ReportAccountingType ReportAccountingType { get; set; }
    }

    public struct AccountingLineItem
    {
        public string Debtor { get; set; }
        public string GLCode { get; set; }
        public string GLDescription { get; set; }
        public int Folio { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime BankDate { get; set; }
        public DateTime DateCreated { get; set; }
        public decimal AmountExl { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal Amount { get; set; }
        public double TaxPerc { get; set; }
        public decimal TotalCredit { get; set; }
        public int TaxID { get; set; }
        public long TaxTypeID { get; set; }
        public string TaxTypeCode { get; set; }
        public int ExpenseTypeID { get; set; }
        public int PaymentTypeID { get; set; }
        public bool IsRefund { get; set; }
        public bool IsReturns { get; set; }
        public bool IsWriteOff { get; set; }
        public bool IsCreditNote { get; set; }
        public long Pastel_InternalID { get; set; }
        public Guid InternalGuid { get; set; }
        public List<AccountingTransStruct> TransIds { get; set; }
        public bool IsAllocation { get; set; }
        public bool IsSupplierPayment { get; set; }
        public bool IsDepositPayment { get; set; }
        public bool IsPaymentMade { get; set; }
        public bool IsPayment { get; set; }
        public int PosRevenueID { get; set; }
        public bool IsAccom { get; set; }
        public bool IsCancellationFee { get; set; }

        /// <summary>
        /// The kind of the line (TransactionTypes) as the accounting exports sort them: supplier payments, retained
        /// credits, refunds, gratuities and commissions paid (ExpenseTypeConsts), other payments, expenses, else sales.
        /// </summary>
        public int TransType
        {
            get
            {
                // The checks run in priority order and the first match wins. For example,
                // IsSupplierPayment true with PaymentTypeID 5 gives PaymentSupplier, not Payment.
                if (IsSupplierPayment)
                    return (int)TransactionTypes.PaymentSupplier;
                if (PaymentTypeID == (int)PaymentTypeConsts.RetainedCredit)
                    return (int)TransactionTypes.RetainedCredit;
                // A refund counts only when it carries a payment type. With IsRefund true and
                // PaymentTypeID 0, the line falls through to the expense and payment checks below.
                if (IsRefund && PaymentTypeID > 0)
                    return (int)TransactionTypes.Refund;
                // Gratuity and commission expense types are tested before the payment check, so
                // such a line with a positive PaymentTypeID is still classed as Gratuity or
                // Commission.
                if (ExpenseTypeID == (int)ExpenseTypeConsts.GratuityPaidCash || ExpenseTypeID == (int)ExpenseTypeConsts.GratuityPaidCreditCard || ExpenseTypeID == (int)ExpenseTypeConsts.GratuityPaidBankTransfer)
                    return (int)TransactionTypes.Gratuity;
                if (ExpenseTypeID == (int)ExpenseTypeConsts.CommissionsPaid)
                    return (int)TransactionTypes.Commission;
                // Either the IsPayment flag or any positive PaymentTypeID is enough. This catches
                // payments not already taken as supplier payments, retained credit or refunds.
                if (IsPayment || PaymentTypeID > 0)
                    return (int)TransactionTypes.Payment;
                if (ExpenseTypeID > 0)
                    return (int)TransactionTypes.Expense;
                // Reached only when no earlier rule matched, including any positive expense type.
                return (int)TransactionTypes.Sales;
            }
        }
    }
}
