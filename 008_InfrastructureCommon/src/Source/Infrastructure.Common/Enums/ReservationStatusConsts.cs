namespace Infrastructure.Common.Enums
{
    public enum ReservationStatusConsts
    {
        Provisional = 0,
        Confirmed = 1,
        InHouse = 2,
        CheckedOut = 3,
        ActiveOut = 4,
        Blocked = 5,
        // the dashboard's summary groups: the unconfirmed ones are the provisional bookings
        NotConfirmed = Provisional,
        // the dashboard's balance groups (no number in the code: negative ones after EReservationStatus.Archived, in this
        // order, as the venue's own statuses take the numbers after 5)
        MinusAll = -5,
        ZeroValue = -6,
        BalanceOwning = -7,
        BalanceInCredit = -8,
        MinimumPayment = -9,
        // the names SdhReservation gives them: the tentative (auto-cancelled) and new bookings are the provisional
        // ones, the confirmed ones are due to arrive, the cancelled ones are status 5 (ReservationStatuses.Cancelled)
        TENTATIVE = Provisional,
        New = Provisional,
        Due = Confirmed,
        CANCELLED = Blocked,
        // the status text's check point (GetResStatusText; no number in the code: the next free negative one)
        CheckPoint = -10,
    }
}
