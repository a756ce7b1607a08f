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
        Payment = PaymentTypeConsts.Payment,
        BPayRefund = PaymentTypeConsts.BPayRefund,
        // Names that callers give the same payment types:
        // supplier payments are the payouts (DayEnd adds them to the payouts total and shows their PayoutReason)
        Supplier_Payment = Payout,
        // Dashboard colours it as a bank transfer
        AccountTransfer = BankTransfer,
        // EFT is the bank transfer; the manual card refund is the credit card refund
        EftRefund = RefundBankTransfer,
        CreditCardRefundManual = RefundCard,
        // refunds made through a card device (BPay, Monetica)
        DeviceRefund = BPayRefund,
        CreditCardRefundMonetica = BPayRefund,
        // a payment received from the guest
        GuestPayment = Payment,
        // journal transfers to a debtor's account
        Debtor = Transfer,
        // payouts for private (non-business) purposes; no number for it in the code: the next free one
        PayoutPrivate = 32,
        // the Pastel (Sage) payment export's names: EFT is the bank transfer, refunds paid by card (2) and by bank
        // transfer (3) the card and bank transfer refunds
        EFT = BankTransfer,
        RefundsPaid2 = RefundCard,
        RefundsPaid3 = RefundBankTransfer,
        // the Pastel payment export's own kinds (no number in the code: the next free ones after 33, in this order)
        CommissionsPaid = 34,
        CreditCardReport = 35,
        CashReport = 36,
        ChequeReport = 37,
        CreditCardReport2 = 38,
        RoomChargeReport = 39,
        RoomCharge = 40,
        ChequebReport = 41,
        EFTReport = 42,
        CreditCard1 = 43,
        CashDrawerFloat = 44,
        RetainedCredits2 = 45,
        RetainedCredits3 = 46,
        GratuitiesPaid2 = 47,
        GratuitiesPaid3 = 48,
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
        // The reports that exclude cancelled bookings exclude status 5 (RoomingListSummarised, TotalRevenueSelected)
        Cancelled = ReservationStatusConsts.Blocked,
        CancelledReservation = Cancelled,
        // Checked out with the room still active: the POS lists these with the in-house guests when ActiveOutsInPOS is set
        DayVisit = ReservationStatusConsts.ActiveOut,
        LocalCheckedOut = ReservationStatusConsts.ActiveOut,
        // A no-show kept for its balance (SdhGroupReservation.NoShow): -2, as the debtor list's copy that writes the number
        // selects the no-shows ("pReservationStatusID == -2", where the other copy tests NoShowReservation)
        NoShow = -2,
        NoShowReservation = NoShow,
        // the departed statuses, for which the enforced fields are not checked: checked out, and checked out with the room still active
        DepartedSameDay = ReservationStatusConsts.CheckedOut,
        DepartedNextDay = ReservationStatusConsts.ActiveOut,
        // a room may be deactivated while its active reservations are all checked out
        Free_TEE = ReservationStatusConsts.CheckedOut,
        // the house's own use of a room (blocked rooms are saved with status 5); the debtors list leaves them out
        HouseStatus = ReservationStatusConsts.Blocked,
    }
}
