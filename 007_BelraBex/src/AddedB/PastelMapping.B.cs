using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        public partial struct PastelMapping
        {
            /// <summary>
            /// The kind of line (TransactionTypes) the GL code's mapping posts, from the payment or expense type it maps,
            /// sorted as AccountingLineItem.TransType sorts the lines: retained credits, refund payment types, gratuities
            /// and commissions paid, other payment types, expense types, else sales.
            /// </summary>
            public int TranType
            {
                get
                {
                    if (PaymentTypeID == (int)PaymentTypeConsts.RetainedCredit)
                        return (int)TransactionTypes.RetainedCredit;
                    if (PaymentTypeID > 0 && SdlPaymentType.IsRefund(PaymentTypeID))
                        return (int)TransactionTypes.Refund;
                    if (ExpenseTypeID == (int)ExpenseTypeConsts.GratuityPaidCash || ExpenseTypeID == (int)ExpenseTypeConsts.GratuityPaidCreditCard || ExpenseTypeID == (int)ExpenseTypeConsts.GratuityPaidBankTransfer)
                        return (int)TransactionTypes.Gratuity;
                    if (ExpenseTypeID == (int)ExpenseTypeConsts.CommissionsPaid)
                        return (int)TransactionTypes.Commission;
                    if (PaymentTypeID > 0)
                        return (int)TransactionTypes.Payment;
                    if (ExpenseTypeID > 0)
                        return (int)TransactionTypes.Expense;
                    return (int)TransactionTypes.Sales;
                }
            }
        }
    }
}
