/*
 * Report kinds with explicit values running from 0 to 23 without a gap, so a new member would take
 * 24. The member named created is 0, the default, and the names mix lowercase and PascalCase.
 */
namespace Infrastructure.Common.Enums
{
    public enum repType
    {
        created = 0,
        cancelled = 1,
        current = 2,
        DetailedCancelledReservations = 3,
        PaxList = 4,
        AvailabilityByProductType = 5,
        ReservationsByProductType = 6,
        DoubleBookings = 7,
        NowShow = 8,
        GroupPaxList = 9,
        CancelledPercentage = 10,
        IncomeByRoom = 11,
        AvailabilityByProduct = 12,
        MealPlan = 13,
        CateringForecast = 14,
        QuoteEmails = 15,
        Quotes = 16,
        ReservationContact = 17,
        RoomTypeHF = 18,
        ThreeMonthForecast = 19,
        GuestOnlineComments = 20,
        PayPercentage = 21,
        BookingsAndCancellations = 22,
        MealPlanCustomLayout1 = 23
    }
}
