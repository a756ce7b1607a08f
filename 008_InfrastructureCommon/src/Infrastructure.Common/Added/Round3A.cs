using System;

// Names that 007's area-A files (reservations, transactions, invoices, rates) use beside the ones 008 has.
// Each takes the number of the 008 name for the same thing; where the code gives no number, the one chosen is
// said at each.
namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// SdCustomRates.RateType: read as a rate type whose default is RateTypeConsts.Unit (SdhMonthRates.getCustomRateType)
    /// </summary>
    public enum CustomRateType
    {
        Unit = RateTypeConsts.perUnit,
        PP = RateTypeConsts.perPerson,
        // the dynamic rate: no number in the code, the third kind as in RateTypeConsts
        Flex = RateTypeConsts.Sliding,
    }

    /// <summary>
    /// The system products the day-end analysis singles out (SdTransactions.ProductID)
    /// </summary>
    public enum SaleProducts : uint
    {
        PRODUCT_BOOKING_CANCELLATION = ProductConsts.CancellationFee,
    }

    /// <summary>
    /// SdlVenueInfo.InvoiceSummariseAcc: how accommodation lines are summarised on an invoice. No numbers in the
    /// code: "do not summarise" is 0, the others follow in this order.
    /// </summary>
    public enum SummariseAccConsts
    {
        DoNotSummarise = 0,
        PerDay = 1,
        PerReservation = 2,
        PerTransaction = 3,
        PerProduct = 4,
        PerRateType = 5,
    }

    /// <summary>
    /// SdlVenueInfo.InvoiceSummariseAcc as the older layout names its settings. No numbers in the code: detailed
    /// is 0, the others follow in this order.
    /// </summary>
    public enum SummariseAccValues
    {
        Detailed = 0,
        StandardSummary = 1,
        Summarised = 2,
        SummarisedNoPeople = 3,
    }

    /// <summary>
    /// SdlVenueInfo.InvoiceSummarisePayExp: how payments and expenses are summarised on an invoice. No numbers in
    /// the code: "don't summarise" is 0, the others follow in this order.
    /// </summary>
    public enum SummarisePayExpConsts
    {
        DontSummarise = 0,
        PerReservation = 1,
        PerTransaction = 2,
        PerPaymentType = 3,
    }

    /// <summary>
    /// ConfInvoiceSetup.ConfSummariseBy / AccomSummariseBy: how a conference invoice summarises its lines. No numbers
    /// in the code: in this order from 0.
    /// </summary>
    public enum ConferenceSummariseByConsts
    {
        Product = 0,
        Day = 1,
        Package = 2,
        PackageDay = 3,
    }

    /// <summary>
    /// Interfaces.ESDDeviceID by the names of the older fiscal-device modules. Inspur is 2 (the code marks
    /// "ESDDeviceID == 2 //Inspur", as ESDDevice.InspurIS100); the others have no number in the code: the next free
    /// ones after ESDDevice, in this order.
    /// </summary>
    public enum ESDDevices
    {
        Inspur = ESDDevice.InspurIS100,
        SIGI = 13,
        SDC100 = 14,
        SDC_Mobile = 15,
        Fiscalsoft = 16,
        Lordalia = 17,
        FDMS = 18,
        Certio = 19,
        FidelioCruiseLine = 20,
    }
}

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A guest of a reservation with the check-in details of SxReservationContacts (SdhReservation.loadReservationCheckInContacts)
    /// and the contact details a check-in captures (SdhReservation.ContactCopyIn).
    /// </summary>
    public struct CheckedInReservationContacts
    {
        public CheckedInReservationContacts() { }

        public int ReservationID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public DateTime PreCheckInSent { get; set; }
        public DateTime PreCheckInCompleted { get; set; }
        public string Additional1 { get; set; } = "";
        public string Additional2 { get; set; } = "";
        public string Additional3 { get; set; } = "";
        public string Additional4 { get; set; } = "";
        public string Additional5 { get; set; } = "";
        public string Additional6 { get; set; } = "";
        public string Additional7 { get; set; } = "";
        public string Additional8 { get; set; } = "";
        public string Additional9 { get; set; } = "";
        public string Additional10 { get; set; } = "";
        public bool HaveAccount { get; set; }

        public string Title { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Email { get; set; } = "";
        public string PhoneMobile { get; set; } = "";
        public string Address { get; set; } = "";
        public string City { get; set; } = "";
        public string Postcode { get; set; } = "";
        public int StateID { get; set; } = -1;
        public string StateName { get; set; } = "";
        public int CountryID { get; set; } = -1;
        public string CountryName { get; set; } = "";
        public int NationalityID { get; set; } = -1;
        public int LanguageID { get; set; } = -1;
        public string LanguageDescription { get; set; } = "";
        public string Department { get; set; } = "";
        public string Note { get; set; } = "";
        public string AgeBands { get; set; } = "";
        public string AttendingBands { get; set; } = "";
        public string Interests { get; set; } = "";
        public int ProductID { get; set; } = -1;
        public DateTime Arrival { get; set; }
        public DateTime Departure { get; set; }
    }
}

namespace Infrastructure.Base.Enums
{
    /// <summary>
    /// SdlProductTypes.ProductTypeType by its older names: accommodation is 0 (the SQL's "ProductTypeType = 0",
    /// ProductTypeTypes.IsAccommodation)
    /// </summary>
    public enum tProductTypes
    {
        ptAccommodation = Infrastructure.Common.Enums.ProductTypeTypes.IsAccommodation,
        ptNonAccommodation = Infrastructure.Common.Enums.ProductTypeTypes.NonAccommodation,
        ptConference = Infrastructure.Common.Enums.ProductTypeTypes.IsConference,
    }

    /// <summary>
    /// SdReservations.ReservationStatusID by its older names (ReservationStatusConsts)
    /// </summary>
    public enum ReservationStatusID
    {
        Provisional = Infrastructure.Common.Enums.ReservationStatusConsts.Provisional,
        Confirmed = Infrastructure.Common.Enums.ReservationStatusConsts.Confirmed,
        InHouse = Infrastructure.Common.Enums.ReservationStatusConsts.InHouse,
        CheckedOut = Infrastructure.Common.Enums.ReservationStatusConsts.CheckedOut,
        Cancelled = Infrastructure.Common.Enums.ReservationStatus.Cancelled,
    }
}
