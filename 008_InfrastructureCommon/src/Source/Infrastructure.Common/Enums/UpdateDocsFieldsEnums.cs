namespace Infrastructure.Common.Enums
{
    public enum UpdateDocsFieldsEnums
    {
        Custom = 0, Deposit = 1, Confirmation = 2, PreCheckIn = 3, EGuestSent = 4, EGuestReceive = 5,
        AutoCancelSent = 6,
        GuestRec2dField = EGuestReceive,
        // the document senders' names: no special field is the custom document; deposit requests and automated deposit invoices the deposit
        None = Custom,
        PaymentReceipt = Deposit,
        AutomateDepositInvoice = Deposit,
        PreCheckin = PreCheckIn,
        eGuest = EGuestSent,
        eGuestEmail = EGuestSent,
        // no number in the code: the next free one
        PreArrivalEMail = 7,
        // a reservation's own document (its correspondence only: the custom one), and the additional (eGuest)
        // fields that the check-in takes in
        ReservationID = Custom,
        ALL_ADDITIONAL_FIELDS = EGuestReceive,
    }
}
