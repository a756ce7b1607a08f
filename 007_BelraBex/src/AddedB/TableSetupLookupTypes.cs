namespace BelraBex
{
    /// <summary>
    /// Account types as the table-setup lookups name them (TableSetup.cs); the values are the AccountTypeID
    /// values of SdAccounts (AccountTypeConsts). atAllExceptSuppliers is a lookup choice, not a type.
    /// Internal: 018 names TorteBex's Accounts class beside BelraBex.
    /// </summary>
    internal enum Accounts
    {
        atVenue = 1,
        atPatron = 2,
        atTravelAgent = 3,
        atTourOperator = 4,
        atCompany = 5,
        atOther = 6,
        atEmployee = 7,
        atPCO = 8,
        atInternet = 9,
        atITO = 10,
        atSupplier = 11,
        atDeposit = 12,
        atOwnerLink = 13,
        atAllExceptSuppliers = 14,
    }

    /// <summary>
    /// Contact types as the table-setup lookups name them (TableSetup.cs); the values are the ContactTypeID
    /// values of SdContacts (ContactTypeConsts). Internal for the same reason as Accounts.
    /// </summary>
    internal enum Contacts
    {
        ctGuest = 1,
        ctEmployee = 2,
        ctTravelAgent = 3,
        ctTourOperator = 4,
        ctCompany = 5,
        ctOther = 6,
        ctPCO = 8,
        ctITO = 10,
    }
}

namespace BelraBex
{
    /// <summary>
    /// The kinds of product type (SdlProductTypes.ProductTypeType) as the availability queries name them
    /// (API/SdlVenueInfo.cs); the values are those of ProductTypeTypes.
    /// </summary>
    internal enum ProductTypes
    {
        SleepingRoom = (int)Infrastructure.Common.Enums.ProductTypeTypes.IsAccommodation,
        Extra = (int)Infrastructure.Common.Enums.ProductTypeTypes.NonAccommodation,
        Meeting = (int)Infrastructure.Common.Enums.ProductTypeTypes.IsConference,
        Stay = SleepingRoom,
        AccomodationCharge = SleepingRoom,
        Conference = Meeting,
        Accommodation = SleepingRoom,
        PackageAccom = SleepingRoom,
    }
}
