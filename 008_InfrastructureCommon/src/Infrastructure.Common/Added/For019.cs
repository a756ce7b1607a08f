namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The refund payment types (SdlPaymentTypes.PaymentTypeID) by the names of the income comparison reports;
    /// the values are those of PaymentTypeConsts (EFT and funds transfer are the bank transfer)
    /// </summary>
    public enum ePaymentType
    {
        CashRefund = PaymentTypeConsts.RefundCash,
        CardRefund = PaymentTypeConsts.RefundCreditCard,
        EFTRefund = PaymentTypeConsts.RefundBankTransfer,
        FundsTransferRefund = PaymentTypeConsts.RefundBankTransfer,
    }

    /// <summary>
    /// The refund payment types by the names of the monthly income comparison report; the values are those of
    /// PaymentTypeConsts (EFT is the bank transfer; a cheque refund is the plain refund)
    /// </summary>
    public enum PaymentTypesEnum
    {
        REFUND_CASH = PaymentTypeConsts.RefundCash,
        REFUND_CARD = PaymentTypeConsts.RefundCreditCard,
        REFUND_EFT = PaymentTypeConsts.RefundBankTransfer,
        REFUND_CHEQUE = PaymentTypeConsts.Refund,
        // a payment of an outstanding invoice, as the day-end analysis counts it with the deposits applied; no number
        // in the code: the next free payment type
        InvoiceOutstanding = 55,
    }
}

namespace Infrastructure.Common.Structs
{
    public partial struct TransCashupItem
    {
        /// <summary>
        /// The cash-up report's names for the line's transaction (TransactionID) and its category's name (Category)
        /// </summary>
        public int TransID { get { return TransactionID; } }
        public string CategoryName { get { return Category; } }
    }
}
