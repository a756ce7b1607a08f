using System;
using System.Collections.Generic;

// Types that travel 015 Lordalia.Api -> 017 builders -> HTTP -> 018 WEBAPI -> 007 BelraBex, written from
// what 007 fills in and what 015/017/018 read.
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// An account the POS can charge to, with its credit (POS AccountsController.GetAccounts).
    /// </summary>
    public class POSAccountsListStruct
    {
        public string AccountNumber { get; set; } = "";
        public string Name { get; set; } = "";
        public int AccountID { get; set; } = -1;
        public decimal CreditLimit { get; set; }
        public bool HasCreditLimit { get; set; }
        public decimal DailyCreditLimit { get; set; }
        public bool DailyHasCreditLimit { get; set; }
        public decimal DailyBalanceAvail { get; set; }
        public decimal BalanceAvail { get; set; }
        public decimal TotalAvail { get; set; }
    }

    /// <summary>
    /// A sales category of the POS with the storage area its orders print at (POS CategoriesController).
    /// </summary>
    public class POSCategoryModel
    {
        public int ProductTypeID { get; set; } = -1;
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public int StorageAreaID { get; set; } = -1;
    }

    /// <summary>
    /// The contact of a takeout / online order (POSTakeoutContact).
    /// </summary>
    public class POSTakeoutContactModel
    {
        public int ContactID { get; set; } = -1;
        public int TitleID { get; set; } = -1;
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string CellNo { get; set; } = "";
        public string Email { get; set; } = "";
        public bool PersonalAuth { get; set; }
    }

    /// <summary>
    /// A product with its start and end time, as the merged product lists give them (SdhProduct).
    /// </summary>
    public class MergedProducts
    {
        public int ProductID { get; set; } = -1;
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string StartTime { get; set; } = "";
        public string EndTime { get; set; } = "";
    }

    /// <summary>
    /// A product type in short (SdhProductType).
    /// </summary>
    public class ProductTypeInfo
    {
        public int ProductTypeID { get; set; } = -1;
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public bool IsConference { get; set; }
    }

    /// <summary>
    /// A selling category (and sub category) of a product (LordaliaProduct).
    /// </summary>
    public class ProductSellingCategories
    {
        public int ProductID { get; set; } = -1;
        public int CategoryID { get; set; } = -1;
        public int SubCategoryID { get; set; } = -1;
        public string CategoryName { get; set; } = "";
        public string SubCategoryName { get; set; } = "";
    }

    /// <summary>
    /// A room of a quote's accommodation (SdhQuote).
    /// </summary>
    public class SdhQuoteAccommRoom
    {
        public int ProductID { get; set; } = -1;
        public int ProductTypeID { get; set; } = -1;
        public string ProductName { get; set; } = "";
        public string ProductDescription { get; set; } = "";
        public string ProductTypeName { get; set; } = "";
        public string ProductTypeDescription { get; set; } = "";
    }

    /// <summary>
    /// A room that can be blocked, and whether a reservation holds it (SdlBlockedRooms).
    /// </summary>
    public class BlockableRoom
    {
        public int ProductID { get; set; } = -1;
        public int ProductTypeID { get; set; } = -1;
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public bool HasReservation { get; set; }
    }

    /// <summary>
    /// A reservation kept in the calendar's temporary storage (TempStorageClass).
    /// </summary>
    public class CalendarTempStorageReservation
    {
        public int ReservationID { get; set; } = -1;
        public string ContactName { get; set; } = "";
        public int ProductID { get; set; } = -1;
        public string ProductName { get; set; } = "";
        public int ProductTypeID { get; set; } = -1;
        public string ProductTypeName { get; set; } = "";
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public int ChannelID { get; set; } = -1;
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// A set-up item of a conference (GarletorConferenceSetup).
    /// </summary>
    public class ConferenceSetupData
    {
        public int ID { get; set; } = -1;
        public bool Selected { get; set; }
        public int QTY { get; set; }
        public string StartTime { get; set; } = "";
        public string Description { get; set; } = "";
        public int TypeID { get; set; } = -1;
        public int CateringMenuItemID { get; set; } = -1;
        public int RunningOrderMenuItemID { get; set; } = -1;
        public int RunningOrderConferenceSetupID { get; set; } = -1;
    }

    /// <summary>
    /// A volume or weight measurement of products (SdhProductType): the amount in ml or mg.
    /// </summary>
    public class Measurements
    {
        public int ID { get; set; } = -1;
        public string Name { get; set; } = "";
        public bool IsActive { get; set; }
        public int Amount { get; set; }
    }

    /// <summary>
    /// A contact as the marketing search lists them (SdlContact).
    /// </summary>
    public class MarketingContact
    {
        public int ContactID { get; set; } = -1;
        public string TitleName { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string EmailAddress { get; set; } = "";
        public string CellNumber { get; set; } = "";
        public int NumberOfVisits { get; set; }
        public string AddressCountryName { get; set; } = "";
        public string AddressPostalProv { get; set; } = "";
        public string AddressPostalCity { get; set; } = "";
        public string AddressPostalCode { get; set; } = "";
        public byte ContactFlag { get; set; }
        public bool IsBlacklisted { get; set; }
    }

    /// <summary>
    /// A rate of the products' rates list (SdhRateName).
    /// </summary>
    public class ProductsRatesListItemStruct
    {
        public int RateNameID { get; set; } = -1;
        public bool IsDefaultVenue { get; set; }
        public bool IsDefaultReservation { get; set; }
        public bool IsDefaultConference { get; set; }
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public DateTime ExpiryDate { get; set; }
        public List<string> Products { get; set; } = new List<string>();
    }

    /// <summary>
    /// A background image of the venue's web theme, base64.
    /// </summary>
    public class VenueThemeBackgroundImageStruct
    {
        public int ImageID { get; set; } = -1;
        public string Base64String { get; set; }
    }
}

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// The number of rooms of a room type (open API; TotalRooms -1 for an unknown room type).
    /// </summary>
    public class OpenAPIRoomsTotal
    {
        public string RoomTypeName { get; set; } = "";
        public int TotalRooms { get; set; }
    }
}
