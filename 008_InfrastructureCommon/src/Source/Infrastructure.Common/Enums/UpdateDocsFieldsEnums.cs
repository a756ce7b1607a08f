namespace Infrastructure.Common.Enums
{
    public enum UpdateDocsFieldsEnums
    {
        Custom = 0, Deposit = 1, Confirmation = 2, PreCheckIn = 3, EGuestSent = 4, EGuestReceive = 5,
        AutoCancelSent = 6,
        GuestRec2dField = EGuestReceive
    }
}
