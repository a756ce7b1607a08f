/*
 * Holds one reservation for a venue: guest counts and dates, contacts, accounts and agents,
 * deposit and payment terms, colours, virtual card details, rates and balances, commission, CRS
 * links and flags that disable editing actions. Most IDs start at -1, most strings at empty, and
 * most dates at the current date from Methods.GetCurrentDate, so a new instance reads as unlinked.
 * The venue constructor also creates the contact list and the web identifiers, and Clone gives a
 * shallow copy with its CRS folio cleared. Three small classes follow that describe a reservation
 * summary with a room and a guest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public partial class SdhReservationModel
    {
        /// <summary>
        /// Leaves Contacts, ReservationRates and both web GUIDs null; use the venue constructor
        /// when a contact list and identifiers are needed.
        /// </summary>
        public SdhReservationModel() { }

        /// <summary>
        /// WebGroupGUID receives the same new GUID as WebGUID, so a fresh reservation is grouped
        /// under its own identifier. Guid is a value type, so later changing one does not change
        /// the other.
        /// </summary>
        public SdhReservationModel(int pVenueID) { VenueID = pVenueID; Contacts = new List<SdlContactModel>(); WebGUID = Guid.NewGuid(); WebGroupGUID = WebGUID; }

        public int ReservationID { get; set; } = -1;
        [Required]public int VenueID { get; set; } = -1;
        public int FromVenueID { get; set; } = -1;
        public int ReservationTypeID { get; set; }
        public int ConfResID { get; set; } = -1;
        public int ResTypeID { get; set; } = -1;
        public int ResReasonID { get; set; } = -1;
        public int ConferenceTypeID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        /// <summary>
        /// Most dates default to the current date, but HoldExpireDate has no initializer and starts
        /// at DateTime.MinValue.
        /// </summary>
        public DateTime CancelDate { get; set; } = Methods.GetCurrentDate();
        public DateTime HoldExpireDate { get; set; }
        public DateTime DepositDate { get; set; } = Methods.GetCurrentDate();
        public DateTime ConfDepositDate { get; set; } = Methods.GetCurrentDate();
        public DateTime ConfPaymentDate { get; set; } = Methods.GetCurrentDate();
        public bool CommRecalc { get; set; }
        public bool DepositRecalc { get; set; }
        public bool AcceptPrice { get; set; }
        public string CancelReason { get; set; } = "";
        public int CancelByUserID { get; set; } = -1;
        public int ReferalID { get; set; } = -1;
        public int OtherAccID { get; set; } = -1;
        public int AgentID { get; set; } = -1;
        public int AgentID2 { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public int ResponsibleUserID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public int ReservationStatusID { get; set; } = -1;
        public DateTime DateCreated { get; set; } = Methods.GetCurrentDate();
        /// <summary>
        /// Percentages are floats while the amounts below are decimals, so combining the two needs
        /// an explicit cast.
        /// </summary>
        public float DepositPercentage { get; set; }
        public float ConfDepositPercentage { get; set; }
        public float ConfPaymentPercentage { get; set; }
        /// <summary>
        /// Guest counts are short, so each holds at most 32767.
        /// </summary>
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public DateTime DateArrival { get; set; } = Methods.GetCurrentDate();
        public DateTime DateDeparture { get; set; } = Methods.GetCurrentDate();
        public Guid? WebGUID { get; set; }
        public Guid? WebGroupGUID { get; set; }
        public int BookedByContactID { get; set; } = -1;
        public int PaymentContactID { get; set; } = -1;
        /// <summary>
        /// Of the flags from here to IgnoreAuto, only IsActive starts true.
        /// </summary>
        public bool IsSpecialColor { get; set; }
        public bool IsTentative { get; set; }
        public bool IntChecked { get; set; }
        public bool CommissionRecalc { get; set; }

        public bool IsActive { get; set; } = true;
        public bool IsConference { get; set; }
        public bool IsConfRoom { get; set; }
        public bool IsTempStorage { get; set; }
        /// <summary>
        /// Colours are kept twice, as RGB bytes and as HTML strings. Nothing here derives one from
        /// the other, and the HTML strings start as null.
        /// </summary>
        public byte ForecolorR { get; set; }
        public byte ForecolorG { get; set; }
        public byte ForecolorB { get; set; }
        public string HTMLForecolor { get; set; }
        public string HTMLBackcolor { get; set; }
        public byte BackcolorR { get; set; }
        public byte BackcolorG { get; set; }
        public byte BackcolorB { get; set; }

        public bool Is24Hours { get; set; }
        public bool NoMove { get; set; }
        public bool POSBlock { get; set; }
        public bool NoShow { get; set; }
        public bool AgentAsked { get; set; }
        public bool GuestPays { get; set; }
        public bool IsConverted { get; set; }
        public bool IgnoreAuto { get; set; }
        public int MarketCatID { get; set; }
        public string Attention { get; set; } = "";
        public string Remarks { get; set; } = "";
        public string Voucher { get; set; } = "";
        public string WebResNumber { get; set; } = "";
        public string GroupName { get; set; } = "";
        public int ReservationText3ID { get; set; }
        public string UserText1 { get; set; } = "";
        public string UserText3 { get; set; } = "";
        public string ETA { get; set; } = "";
        public string ETD { get; set; } = "";
        public string StartTime { get; set; } = "";
        public string EndTime { get; set; } = "";
        /// <summary>
        /// Null unless the venue constructor or a caller assigns a list.
        /// </summary>
        public List<SdlContactModel> Contacts { get; set; }
        public int DepositDateType { get; set; }
        public int DepositNoDays { get; set; }
        public bool ChargeMaster { get; set; }
        public bool SurveyManualControl { get; set; }
        public bool SurveyUploaded { get; set; }
        public string VATRegNo { get; set; }
        /// <summary>
        /// Split_ReservationID starts at 0, not -1 like most other reservation IDs.
        /// </summary>
        public int Split_ReservationID { get; set; }
        public bool ChargeConference { get; set; }

        public bool UpdateAvailability { get; set; }
        #region VCC

        /// <summary>
        /// Card fields are plain strings that start empty; the class does not format or check them.
        /// </summary>
        public string VCCCardNumber { get; set; } = "";
        public string VCCSeriesCode { get; set; } = "";
        public string CCSeriesCode { get; set; } = "";
        public string VCCExpireDate { get; set; } = "";
        public string CardType { get; set; } = "";
        public DateTime VCCChargeStartDate { get; set; } = Methods.GetCurrentDate();
        public DateTime VCCChargeEndDate { get; set; } = Methods.GetCurrentDate();
        public decimal VCCMaxAmount { get; set; }
        public decimal VCCChargedAmount { get; set; }
        public bool VCCDoNotRetry { get; set; }

        #endregion VCC

        public int CorrespondenceSentTotal { get; set; }
        public int RateNameID { get; set; } = -1;

        //Rate total
        public decimal RateTotal { get; set; }

        //Currency
        public int CurrencyNumber { get; set; }
        /// <summary>
        /// Currency number and rate start at 0 here, not -1 as in SdhQuoteModel.
        /// </summary>
        public decimal CurrencyRate { get; set; }
        public DateTime CurrencyDateTime { get; set; } = Methods.GetCurrentDate();

        public decimal DepositAmount { get; set; }
        public decimal ConfDepositAmount { get; set; }
        public decimal ConfPaymentAmount { get; set; }

        //Balances
        public decimal BalanceGuest { get; set; }
        public decimal BalanceCompany { get; set; }

        //Auto Cancel
        public DateTime AutoCancelDate { get; set; } = Methods.GetCurrentDate();
        public bool IsAutoCancel { get; set; }
        public bool IsBookedByAutoCancelEligible { get; set; }

        public bool ForceLongStayRule { get; set; }
        public bool ExcludeCommission { get; set; }
        public bool CustomDeposit { get; set; }

        //No Charge Options
        public bool NoChargeSingleAdult { get; set; }
        public bool NoChargeSharingAdult { get; set; }
        public bool NoChargeExtraAdult { get; set; }
        public bool NoChargeUnitPrice { get; set; }
        public bool NoChargeChild1 { get; set; }
        public bool NoChargeChild2 { get; set; }
        public bool NoChargeChild3 { get; set; }

        public int ChannelID { get; set; }

        public string CreatedBy { get; set; }

        public bool AutomateGroupCharges { get; set; }

        public decimal PricePerDaySingle { get; set; }
        public decimal PricePerDaySharing { get; set; }
        public decimal PricePerDayExtraAdult { get; set; }
        public decimal PricePerDayChild1 { get; set; }
        public decimal PricePerDayChild2 { get; set; }
        public decimal PricePerDayChild3 { get; set; }
        public decimal PricePerDayUnit { get; set; }
        public decimal AccommodationTotal { get; set; }

        public float OnlineCommissionPerc { get; set; }
        public decimal OnlineCommissionAmount { get; set; }
        public decimal OnlineDepositTotal { get; set; }

        public bool OnlineCommissionDeducted { get; set; }
        public bool FromOwnWebsite { get; set; }

        public int IntTourOperatorID { get; set; }
        public string InternationalGroundHandler { get; set; }
        public string Indemnity { get; set; }
        public string LocalGroundHandler { get; set; }

        //CRS
        public bool CRS_MustCancelBooking { get; set; }
        public int CRS_GroupID { get; set; }
        /// <summary>
        /// Clone resets this to -1 on the copy only.
        /// </summary>
        public int CRSFolio { get; set; } = -1;

        //Custom Rate
        public int CustomRateID { get; set; } = -1;

        public bool DisableMovingRooms { get; set; }
        public bool DisableDates { get; set; }
        public bool DisableCancelRooms { get; set; }
        public bool DisableSplitRooms { get; set; }
        public bool DisableRemoveFromGroup { get; set; }

        public bool Saved { get; set; }

        /// <summary>
        /// Null until assigned, and shared with any clone.
        /// </summary>
        public List<ReservationRatesModel> ReservationRates { get; set; }

        public int ESDPostingStage { get; set; }

        //E-Fakture
        public string VFMSBookingNumber { get; set; }
        public string VFMSReceiptNumber { get; set; }

        /// <summary>
        /// Holds a reference to another instance of the same class. Clone copies that reference, so
        /// a clone points at the same object rather than getting its own copy.
        /// </summary>
        public SdhReservationModel OriginalClass { get; set; }

        /// <summary>
        /// Set explicitly to 0, which is the same as an int's default.
        /// </summary>
        public int GroupReservationFolio { get; set; } = 0;

        /// <summary>
        /// MemberwiseClone copies every field one level deep, so Contacts, ReservationRates and
        /// OriginalClass are shared with the original. Only the copy's CRSFolio is reset: cloning a
        /// reservation with CRSFolio 42 gives a copy with -1, while the original keeps 42.
        /// </summary>
        public SdhReservationModel Clone()
        {
            SdhReservationModel s = (SdhReservationModel)MemberwiseClone();
            s.CRSFolio = -1;
            return s;
        }

        public bool KeyCardCreated { get; set; }
        public bool ExcludeLocalPricePDF { get; set; }
        public bool ExcludeForeignPricePDF { get; set; }
        public bool HasVirtualCardPayment { get; set; }
        public bool VirtualCC { get; set; }
    }

    /// <summary>
    /// Summarises one reservation by folio number, room and guest; Room and Guest are null until
    /// assigned.
    /// </summary>
    public class ReservationInfo
    {
        public int Folio { get; set; }

        public RoomInfo Room { get; set; }

        public GuestInfo Guest { get; set; }
    }

    public class RoomInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Holds the guest's name parts with the contact ID; Title is a string, not an ID.
    /// </summary>
    public class GuestInfo
    {
        public int ContactID { get; set; }

        public string Title { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
