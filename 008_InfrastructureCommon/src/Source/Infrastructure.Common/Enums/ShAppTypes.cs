using System;
using System.Runtime.Serialization;

namespace Infrastructure.Common.Enums
{
    [Flags]
    public enum ShAppTypes
    {
        [EnumMember]
        ShTests = 0,
        [EnumMember]
        ShBOS = 1,
        [EnumMember]
        RES = 2,
        [EnumMember]
        ShRESTORE = 4,
        [EnumMember]
        ShBANK = 8,
        [EnumMember]
        ShINT = 16,
        [EnumMember]
        DBMaint = 32,
        [EnumMember]
        ShCSales = 64,
        [EnumMember]
        CMS = 128,
        [EnumMember]
        CSS = 256,
        [EnumMember]
        ShServer = 512,
        [EnumMember]
        NB = 1024,
        [EnumMember]
        POS = 2048,
        [EnumMember]
        ShConvert = 4096,
        [EnumMember]
        POSAdmin = 8192,
        [EnumMember]
        WCF = 8193,
        [EnumMember]
        ACC = 8194,
        [EnumMember]
        CRS = 8195,
        [EnumMember]
        WEB = 8196,
        [EnumMember]
        LITE = 8197,
        [EnumMember]
        TEL = 8198,
        [EnumMember]
        SMS = 8199,
        [EnumMember]
        POSI_P = 8200,
        [EnumMember]
        POSI_G = 8201,
        [EnumMember]
        POSI_O = 8202,
        [EnumMember]
        DEMO = 8203,
        [EnumMember]
        GOA = 8204,
        [EnumMember]
        POSAPP = 8205,
        [EnumMember]
        CHECKIN = 8206,
        [EnumMember]
        CHECKOUT = 8207,
        [EnumMember]
        EGUESS = 8208,
        [EnumMember]
        EPAY = 8209,
        [EnumMember]
        MJEST = 8210,
        [EnumMember]
        MPAY = 8211,
        [EnumMember]
        PAS = 8212,
        [EnumMember]
        SAGEONE = 8213,
        [EnumMember]
        GREVUE = 8214,
        [EnumMember]
        REM = 8215,
        [EnumMember]
        SCHAN = 8216,
        [EnumMember]
        SITE = 8217,
        [EnumMember]
        STAAH = 8218,
        [EnumMember]
        Trevpar = 8219,
        [EnumMember]
        eGuest = 8220,
        [EnumMember]
        eRes = 8221,
        [EnumMember]
        HW = 8222,
        [EnumMember]
        RM = 8223,
        [EnumMember]
        REP = 8224,
        [EnumMember]
        LordaliaWeb = 8225,
        [EnumMember]
        BPay = 8226,
        [EnumMember]
        Housekeeping = 16384,
        [EnumMember]
        OOS = 32768,
        [EnumMember]
        ECOM = 65536,
        [EnumMember]
        SAOOS = 131072,
        [EnumMember]
        WhatsApp = 131073,
        [EnumMember]
        Time = 131074,
        [EnumMember]
        Owners = 524288,
        [EnumMember]
        GRVImport = 524289,
        // the Server and its PMSAPI (WCF) service
        Server = ShServer,
        API = WCF,
        // the names the desktop applications give them
        ePMS = WCF,
        sdlLordaliaServer = ShServer,
        HybridPOS = POS,
        GuestPortal = eGuest,
        MICROS_INT_APP = NB,
        // the application names SdlCache.GetAppName gives them (by their short names: BNK, BOS, CMS, CSC, CSS, DBM,
        // INT, NBInt, RES, SRV, TST)
        SwitchInterface = ShBANK,
        BackOffice = ShBOS,
        ConferenceManagement = CMS,
        CasualSaleComponent = ShCSales,
        CasualSaleSystem = CSS,
        DBManagement = DBMaint,
        InterfaceManager = ShINT,
        NightsBridgeInterface = NB,
        Reservations = RES,
        RESERVATION = RES,
        ServerApplication = ShServer,
        Test = ShTests,
        // the point of sale (the activity log shows it no reservation categories)
        Hospitality = POS,
        // the venue's default point of sale apps (no number in the code: the next free flags, in this order)
        [EnumMember]
        Cashier = 1048576,
        [EnumMember]
        InventoryReporting = 2097152,
        [EnumMember]
        QuickService = 4194304,
        [EnumMember]
        MobileCaptain = 8388608,
        // the names the reservation, conference, rate and quote code gives them: the front office (reception) is the
        // reservation system, the conferences the conference management system, the POS (v6) the point of sale,
        // the rate manager RM; the products a check-in adds come from the check-in app (whose product code
        // "CHECK-IN" the licence check reads as HseManager); online ordering is OOS; the web terminal is WEB
        FrontOffice = RES,
        Reception = RES,
        Conferences = CMS,
        Conference = CMS,
        POSv6 = POS,
        RateManager = RM,
        AddProductCheckin = CHECKIN,
        HseManager = CHECKIN,
        OnlineOrdering = OOS,
        Web = WEB,
        // the kitchen and local menu terminals (SdhTerminal.GetTerminalInfo) and the Lordalia admin site that loads
        // quotes (no number in the code: the next free flags, in this order)
        [EnumMember]
        Kitchen = 16777216,
        [EnumMember]
        Menu = 33554432,
        [EnumMember]
        LordaliaAdmin = 67108864,
    }
}
