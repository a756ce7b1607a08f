namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// SdReservations.ReservationStatusID by the names the older modules use; the numbers are those of
    /// ReservationStatusConsts (0 Provisional, 1 Confirmed, 2 InHouse, 3 CheckedOut, 4 ActiveOut, 5 Blocked/cancelled).
    /// </summary>
    public static class ReservationStatus
    {
        public const int Provisional = (int)ReservationStatusConsts.Provisional;
        // awaiting the deposit: a provisional booking
        public const int AWAITING_PAYMENT = Provisional;

        public const int Confirmed = (int)ReservationStatusConsts.Confirmed;
        public const int CONFIRMED = Confirmed;
        // a new reservation added to a checked-in group
        public const int Booked = Confirmed;

        public const int InHouse = (int)ReservationStatusConsts.InHouse;
        public const int Inhouse = InHouse;
        public const int IN_HOUSE = InHouse;
        public const int CheckedIn = InHouse;
        public const int CHECKED_IN = InHouse;
        public const int Check_In = InHouse;
        // the POS room list: in-house reservations
        public const int Active = InHouse;

        public const int CheckedOut = (int)ReservationStatusConsts.CheckedOut;
        public const int CHECKED_OUT = CheckedOut;
        public const int Departed = CheckedOut;

        // checked out with the room still active (GuestOnlineAccount counts 3 and 4 as checked out)
        public const int ActiveOut = (int)ReservationStatusConsts.ActiveOut;
        public const int CHECKED_OUT_CASH = ActiveOut;
        public const int DayVisitor = ActiveOut;
        public const int Occupied = ActiveOut;

        // where the reports exclude cancelled bookings, their copies exclude status 5
        public const int Cancelled = (int)ReservationStatusConsts.Blocked;
        public const int CANCELLED = Cancelled;
        public const int Waitlisted = Cancelled;

        public const int NoShow = (int)Enums.ReservationStatuses.NoShow;

        /// <summary>
        /// The statuses by the names of the revenue reports' status filter (ReservationByStruct); the copies of the
        /// same filter write the numbers 0, 1, 2, 4, 3 and always exclude 5.
        /// </summary>
        public enum ReservationStatuses
        {
            Provisional = 0,
            Options = Provisional,
            Confirmed = 1,
            InHouse = 2,
            StayOver = InHouse,
            CheckedOut = 3,
            ActiveOut = 4,
            CheckedOut_and_Room_Active = ActiveOut,
            Cancelled = 5,
            DayUse = Cancelled,
        }
    }

    /// <summary>
    /// The reservation statuses by the names of the reservation calendars' colour key; the weekly calendar's copy
    /// of the same key reads the statuses 0, 1, 2, 4, 3, 5 in that order.
    /// </summary>
    public enum ReservationStatusTypes
    {
        Conditional = 0,
        Confirmed = 1,
        DeclinedUnavailable = 2,
        Enquiry = 3,
        Pending = 4,
        Cancelled = 5,
        Optional = Conditional,
        InHouse = ReservationStatusConsts.InHouse,
        CheckedIn = InHouse,
        // an option awaiting its deposit; no number for it in the code: a negative one, as the venue's own statuses
        // (SdlReservationStatuses, numbered from Seq_SdlReservationStatuses) take the numbers after 5
        DepForOpt = -3,
    }

    /// <summary>
    /// Expense types by name; the numbers are those of ExpenseTypeConsts (SdlExpenseTypes.ExpenseTypeID)
    /// </summary>
    public enum ExpenseTypes
    {
        Purchases = ExpenseTypeConsts.Purchases,
        Commissions = ExpenseTypeConsts.Commissions,
        Commission = Commissions,
        Promotions = ExpenseTypeConsts.Promotions,
        Staff = ExpenseTypeConsts.Staff,
        Discount = ExpenseTypeConsts.Discount,
        CommissionsPaid = ExpenseTypeConsts.CommissionsPaid,
        WriteOff = ExpenseTypeConsts.WriteOff,
        DepositBalanceDue = ExpenseTypeConsts.DepositBalanceDue,
        Consumable = ExpenseTypeConsts.Consumable,
        CreditNote = ExpenseTypeConsts.CreditNoteSales,
        // the gratuity type (the POS code marks ExpenseTypeID 26 as "gratuity type")
        TIP = ExpenseTypeConsts.GratuityDebit,
        // no number for these in the code: the next free ones after ExpenseTypeConsts, in the order listed
        Accommodation = 30,
        PMS_Accommodation = Accommodation,
        PMS_Conference = 31,
        TerminalFee = 32,
        EarlyChkOutFee = 33,
        EarlyChkOut = EarlyChkOutFee,
        PostageAndHandling = 34,
        Voucher = 35,
        PaymentsOnAccount = 36,
        PaymentsOnAccountAward = 37,
        ExternalGiftCard = 38,
        DiscountSurcharge = 39,
        // the cash drawer's own expense types (SdlGLCodes.ExpenseTypeID; no number in the code: the next free ones
        // after the area-B expense types that end at 64, in this order)
        CashUp = 65,
        CashDown = 66,
        Change = 67,
        ReverseChange = 68,
        WorkingFloat = 69,
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Currencies the reports single out, by their ISO 4217 number (the venues' CurrencyNumber)
    /// </summary>
    public enum CurrencyCodeHandler
    {
        ZAR = 710,
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// SdReservations.ReservationStatusID by the names the day-end checks use (ReservationStatusConsts' numbers)
    /// </summary>
    public enum ReservationStatusEnum
    {
        Provisional = ReservationStatusConsts.Provisional,
        Confirmed = ReservationStatusConsts.Confirmed,
        InHouse = ReservationStatusConsts.InHouse,
        CheckedIn = InHouse,
        CheckedOut = ReservationStatusConsts.CheckedOut,
        ActiveOut = ReservationStatusConsts.ActiveOut,
        Blocked = ReservationStatusConsts.Blocked,
        BLOCKED = Blocked,
    }
}
