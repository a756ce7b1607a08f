namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// SdTransactions.PaymentTypeID by the names the older modules use
    /// </summary>
    public static class PaymentType
    {
        // The ESD (Tanzania) export's payment types; the numbers are the ones its mapping notes beside each name
        public const int Cash = 1;
        public const int Card = 2;
        public const int Cheque = 3;
        public const int Hold = 4;
        public const int RoomCharge = 5;
        public const int Other = 6;
        public const int MobilpayCard = 7;
        public const int MobiliserCreditCard = 12;
        public const int Igiftcard = 13;
        public const int LocalCurrency = 14;
        public const int ManualCreditCard = 15;
        public const int VoucherRedemption = 16;
        public const int OnlineEMoney = 17;

        // The payment types that are not refund types (setup of the refund types lists the others)
        public const int ptCash = (int)PaymentTypeConsts.Cash;
        public const int ptCharge = (int)PaymentTypeConsts.CreditCard;

        /// <summary>
        /// Payment types by the names of the cash flow and the revenue reports
        /// </summary>
        public enum PaymentTypes
        {
            // cash flow: cash, card and the EFTPOS (debit card) payments
            CASH = PaymentTypeConsts.Cash,
            CARD = PaymentTypeConsts.CreditCard,
            EFTPOS = PaymentTypeConsts.DebitCard,
            // the revenue report's refund column: its copies (TotalRevenueSelected, TotalRevenueSelectedAltDisp2)
            // sum the payment types 25, 29, 27 and 28 in this order and leave out 31 for reservation refunds
            CreditCard = PaymentTypeConsts.Refund,
            Cheque = PaymentTypeConsts.RefundBankTransfer,
            Bank = PaymentTypeConsts.RefundCash,
            Cash = PaymentTypeConsts.RefundCreditCard,
            BadDebt = PaymentTypeConsts.RetainedCredit,
        }
    }
}
