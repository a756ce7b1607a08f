namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Interfaces.ESDDeviceID by the names 018 gives the fiscal devices it talks to: EFRIS (Uganda) is ESDDevice.EFRIS,
    /// Zambia is ESDDevice.ZRA_VSDC, the Zanzibar gateway is 6 (BelraBex pushes bookings to ZanGatewayInterface when ESDDeviceID is 6).
    /// </summary>
    public enum eESDDevice
    {
        EfrisFiscalAPI = ESDDevice.EFRIS,
        ZanGateway = ESDDevice.VFMS,
        ZambiaFiscalAPI = ESDDevice.ZRA_VSDC,
    }

    /// <summary>Interfaces.ESDDeviceID as constants for switch labels (the same numbers as ESDDevice).</summary>
    public static class ESDInterfaceConsts
    {
        public const int FISCALISATIONASSUGANDA = (int)ESDDevice.EFRIS;
        public const int ZAMBIA = (int)ESDDevice.ZRA_VSDC;
    }

    /// <summary>
    /// What a general search looks for. GetGeneralSearch: 1 invoice, 2 person, 3 company, 4 reservation, 5 master reservation
    /// (its pType comment). GeneralSearch names the same searches by the lists it returns: bookings (reservations), guests
    /// (persons), meetings and events (the accounts: companies); meal deals (restaurant menus) have no number in the code: the next free one.
    /// </summary>
    public enum GeneralSearchType
    {
        Invoice = 1,
        Person = 2,
        Company = 3,
        Reservation = 4,
        MasterReservation = 5,
        BOOKINGS = Reservation,
        GUESTS = Person,
        MEETINGEVENTS = Company,
        MEALDEALS = 6,
    }

    /// <summary>
    /// The banking product SHD holds for a client (SHD.Models.BankingDetails NormalProductID/MotoProductID): the online
    /// banking types by their SHD numbers (SHDBankingTypes).
    /// </summary>
    public enum HospitalityProductTypes
    {
        None = SHDBankingTypes.None,
        ePay = SHDBankingTypes.ePay,
        BPay = SHDBankingTypes.BPay,
        VCS = SHDBankingTypes.VCS,
        PayGate = SHDBankingTypes.PayGate,
        Windcave = SHDBankingTypes.Windcave,
        FlutterWave = SHDBankingTypes.FlutterWave,
        PayGenius = SHDBankingTypes.PayGenius,
        PeachPayments = SHDBankingTypes.PeachPayments,
        TJ = SHDBankingTypes.TJ,
        Dojo = SHDBankingTypes.Dojo,
        Flywire = SHDBankingTypes.Flywire,
    }
}

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// What the Lordalia channel's setup loads in one call (018 LoadLordaliaChannelData, its ChannelSetupLoader): the local
    /// agent accounts of the online portal, the agents mapped to venues, the venue's interface settings, the venue's channel,
    /// and the channel's room types and rooms.
    /// </summary>
    public partial struct LordaliaChannelLoadStruct
    {
        public System.Collections.Generic.List<OnlinePortalLocalAccount> AllOnlinePortalLocalAgentAccounts { get; set; }
        public System.Collections.Generic.List<Infrastructure.Common.Models.AgentVenueMapping> VenuesMappedAgentAccounts { get; set; }
        public Infrastructure.Common.Models.SdlInterfacesModel ApiInterfaceDetails { get; set; }
        public VenueChannelInfo VenueChannel { get; set; }
        public System.Collections.Generic.List<ChannelManagement.RoomTypeDetails> ChannelRoomTypes { get; set; }
        public System.Collections.Generic.List<ChannelManagement.RoomsSetup> ChannelRooms { get; set; }
    }
}

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// What the reservation's transactions form shows besides the transactions (018 LoadReservationTransFormData), as the
    /// summary form (ReservationSummaryFormData) gives them: the contacts with their account balances, who booked and who
    /// pays, the room's status, the number of the reservation's transactions already in the general ledger, and the
    /// combined balance of the agent and other accounts.
    /// </summary>
    public partial struct ReservationTransFormData
    {
        public System.Collections.Generic.List<ReservationContactSummary> Contacts { get; set; }
        public string BookedByName { get; set; }
        public string PaymentResponsibilityName { get; set; }
        public Infrastructure.Common.Models.RoomStatusModel RoomStatus { get; set; }
        public int TransInGeneralLedger { get; set; }
        public decimal CombinedResidueBalance { get; set; }
    }
}
