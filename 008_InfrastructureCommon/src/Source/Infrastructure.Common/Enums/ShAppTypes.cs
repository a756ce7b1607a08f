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
    }
}
