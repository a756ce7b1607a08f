namespace Infrastructure.Common.Enums
{
    public enum TransactionViewConsts
    {
        Summary = 0,
        Detailed = 1,
        Invoice = 2,
        // the layout of an ESD (fiscal) tax invoice
        ESD_TAXINVOICE = Invoice,
        // the layouts' own names for the summary and detailed views
        STANDARD = Summary,
        FULL_VIEW = Detailed,
        // the views the transaction layouts tell apart; no number in the code: the next free ones, in this order
        Reservation = 3,
        ViewReservationInvoice = Reservation,
        Account = 4,
        ViewAccountInvoice = Account,
        Both = 5,
        Consolidated = 6,
        Separated = 7,
        TRANSVIEW_ROOMTYPE = 8,
        subCategories = 9,
        SubView = 10,
        ReservationRows = 11,
        QUOTE_UP_ONLY = 12,
        PDFTRANSVIEW = 13,
        FoodAndBeverage = 14,
        FIRST_TRAN_ONLY = 15,
        CustomProductTypes = 16,
        ByProduct = 17,
        AllowAllViews = 18,
        PackedByPostDateAndType = 19,
    }
}
