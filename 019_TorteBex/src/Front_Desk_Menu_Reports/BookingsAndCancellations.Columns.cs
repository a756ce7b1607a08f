namespace TorteBex.FrontDesk
{
    /// <summary>
    /// The columns of the bookings query of the Bookings and Cancellations report, in the order its SELECT lists them
    /// </summary>
    public enum ESdReservationColumns
    {
        ReservationID = 0,
        Description,
        DateArrival,
        DateDepart,
        Guest,
        Adults,
        Children,
        Account,
        GuestBal,
        Company,
        Username,
        // the business source (SdlReferals.Name)
        Name,
        DateCreated,
        CancelDate,
        CancelReason,
        // accommodation charged (not cancelled)
        Accommodation,
        // bed nights
        BN,
        // accommodation cancelled with the booking
        AccommodationNotActive,
        IsActive,
        Conference,
        // the booking's room charged on its conference and cancelled
        AccommodationIsActive,
        // extras charged (not cancelled)
        ExtrasIsActive,
        // extras cancelled
        ExtrasNotActive
    }

    /// <summary>
    /// The columns of the cancellations query of the Bookings and Cancellations report, in the order its SELECT lists them
    /// </summary>
    public enum ESdCancelResercationColumns
    {
        ReservationID = 0,
        Description,
        DateArrival,
        DateDepart,
        Guest,
        Adults,
        Children,
        Account,
        GuestBal,
        Company,
        Username,
        // the business source (SdlReferals.Name)
        Name,
        DateCreated,
        CancelDate,
        CancelReason,
        // accommodation cancelled with the booking
        Accommodation,
        // bed nights
        BN,
        // conference charges cancelled
        Conference,
        // the booking's room charged on its conference and cancelled
        IsActive,
        // extras cancelled with the booking
        ExtrasIsActive,
        // extras cancelled with the conference
        Extras,
        ReservationStatusID
    }
}
