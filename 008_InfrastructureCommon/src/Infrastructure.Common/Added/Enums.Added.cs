namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The system payment types by name; the values are those of PaymentTypeConsts (SdlPaymentTypes.PaymentTypeID)
    /// </summary>
    public enum PaymentTypes
    {
        Cash = PaymentTypeConsts.Cash,
        CreditCard = PaymentTypeConsts.CreditCard,
        Cheque = PaymentTypeConsts.Cheque,
        BankTransfer = PaymentTypeConsts.BankTransfer,
        DebitCard = PaymentTypeConsts.DebitCard,
        Transfer = PaymentTypeConsts.Transfer,
        InternetCC = PaymentTypeConsts.InternetCC,
        Change = PaymentTypeConsts.Change,
        Payout = PaymentTypeConsts.PayOut,
        Zapper = PaymentTypeConsts.Zapper,
        Refund = PaymentTypeConsts.Refund,
        DepositRefund = PaymentTypeConsts.DepositRefund,
        RefundCash = PaymentTypeConsts.RefundCash,
        RefundCard = PaymentTypeConsts.RefundCreditCard,
        RefundBankTransfer = PaymentTypeConsts.RefundBankTransfer,
        RetainedCredit = PaymentTypeConsts.RetainedCredit,
    }

    /// <summary>
    /// The accounting systems by name, as the int that Venue.AccountingSystem holds (values of AccountingSystem)
    /// </summary>
    public static class AccountingSystems
    {
        public const int Other = (int)AccountingSystem.Other;
        public const int SageOneAccounting = (int)AccountingSystem.SageOneAccounting;
        public const int Xero = (int)AccountingSystem.Xero;
        public const int Sage200 = (int)AccountingSystem.Sage200;
        public const int Pastel = (int)AccountingSystem.Pastel;
        public const int Sage300 = (int)AccountingSystem.Sage300;
        public const int PastelPartnerHO = (int)AccountingSystem.PastelPartnerHO;
        public const int PastelEvolution = (int)AccountingSystem.PastelEvolution;
        public const int ReSeal = (int)AccountingSystem.ReSeal;
        public const int Sage100 = (int)AccountingSystem.Sage100;
    }

    /// <summary>
    /// The reservation statuses by name; the values are those of ReservationStatusConsts (SdReservations.ReservationStatusID)
    /// </summary>
    public enum ReservationStatuses
    {
        Provisional = ReservationStatusConsts.Provisional,
        Confirmed = ReservationStatusConsts.Confirmed,
        InHouse = ReservationStatusConsts.InHouse,
        CheckedOut = ReservationStatusConsts.CheckedOut,
        ActiveOut = ReservationStatusConsts.ActiveOut,
        Blocked = ReservationStatusConsts.Blocked,
    }
}
