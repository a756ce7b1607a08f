/*
 * Holds one reservation as it moves between the property system and online channels: guest counts,
 * per-day prices, payments, channel and group links, card details and lists of contacts, extras,
 * add-ons and rates. Nested structs and enums carry narrower views of bookings, availability,
 * rates and reports. Most members are plain settable properties, and the logic sits in a few of
 * them. RatePerNight derives a nightly total from the prices and guest counts, and Payment1Amount
 * and Payment2Amount keep amounts at zero or below. Held_UserID refuses to clear a positive
 * holder, FromPMS classifies by ChannelID and Clone makes a shallow copy. Derived values are
 * recomputed on each read, so they follow later changes to the fields they use.
 */
namespace Infrastructure.Common.PMS2WEB.Models {
    using System;
    using System.Collections.Generic;
    using Structs = Infrastructure.Common.PMS2WEB.Structs;

    public class OnlineReservationModel {
        /// <summary>
        /// Backing store for Payment1Amount; that property's setter and getter keep it at zero or
        /// below.
        /// </summary>
        private decimal mPayment1Amount;
        /// <summary>
        /// Backing store for Held_UserID, starting at -1; once it holds a positive number, the
        /// property setter stops it from dropping back to zero or below.
        /// </summary>
        private int mHeld_UserID = -1;

        public int ReservationID { get; set; } = -1;
        /// <summary>
        /// No initializer, so a new instance starts at 0 here, unlike ReservationID and most other
        /// ID properties, which start at -1.
        /// </summary>
        public int ReservationStatusID { get; set; }

        public string ReservationStatus { get; set; }

        /// <summary>
        /// Used only for PMS since the web update table does not store folios
        /// </summary>
        public int GroupFolio { get; set; } = -1;

        public string ReservationText1 { get; set; } = string.Empty;
        public string ReservationText2 { get; set; } = string.Empty;
        public string ReservationText3 { get; set; } = string.Empty;
        public string ReservationText4 { get; set; } = string.Empty;

        /// <summary>
        /// export names as each group has own exported names
        /// </summary>
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }

        public string VCSReference { get; set; } = string.Empty;
        public bool PayByChannel { get; set; }
        public bool CommissionDeducted { get; set; }
        public bool LevyIncluded { get; set; }
        public int RateNameID { get; set; } = -1;

        /// <summary>
        /// The percentages are float while the matching amounts below are decimal; nothing in this
        /// class derives an amount from a percentage or the reverse.
        /// </summary>
        public float CommissionPerc { get; set; }

        public float TaxPerc { get; set; }

        public float LevyPerc { get; set; }

        public decimal CommissionAmount { get; set; }
        public decimal AccommodationTotal { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal LevyAmount { get; set; }
        public string LocalGroundHandler { get; set; } = string.Empty;

        /// <summary>
        /// Starts at DateTime.MinValue rather than a real date.
        /// </summary>
        public DateTime UploadedBookingCom { get; set; } = DateTime.MinValue;

        public string BookingComMarketCode { get; set; } = string.Empty;

        public bool FromOwnWebsite { get; set; }
        public int AccountID { get; set; } = -1;

        /// <summary>
        /// While a positive user ID is stored, the setter ignores zero or negative values, so a
        /// held reservation keeps its holder. With 12 stored, setting 0 or -1 leaves 12 and setting
        /// 7 stores 7. With -1 stored, setting 0 stores 0.
        /// </summary>
        public int Held_UserID {
            get {
                return mHeld_UserID;
            }
            set {
                if (value <= 0 && mHeld_UserID > 0) {
                    //1754 tempstorage from web
                    //has a uanblegetpmsinfo flag
                    //in the screen
                    //wont be set to false until release from tempstorage
                    //do not want to null out the peron in temp stroage
                    return;
                }
                // Reached for any positive value, or for any value while no positive holder is
                // stored.
                mHeld_UserID = value;
            }
        }

        public string BookedByEmail { get; set; } = string.Empty;

        public int FromVenueID { get; set; } = -1;
        public int FromChannelID { get; set; } = -1;
        public string Referral { get; set; } = string.Empty;

        public string CancelUser { get; set; } = string.Empty;

        /// <summary>
        /// RatePerNight reads the unit, per-person, single, sharing, extra-adult and three child
        /// prices; the Adult4 to Adult9p prices do not enter its sum.
        /// </summary>
        public decimal PricePerDaySingle { get; set; }
        public decimal PricePerDaySharing { get; set; }
        public decimal PricePerDayExtraAdult { get; set; }
        public decimal PricePerDayAdult4 { get; set; }
        public decimal PricePerDayAdult5 { get; set; }
        public decimal PricePerDayAdult6 { get; set; }
        public decimal PricePerDayAdult7 { get; set; }
        public decimal PricePerDayAdult8 { get; set; }
        public decimal PricePerDayAdult9p { get; set; }
        public decimal PricePerDayChild1 { get; set; }
        public decimal PricePerDayChild2 { get; set; }
        public decimal PricePerDayChild3 { get; set; }
        public decimal PricePerDayUnit { get; set; }

        /// <summary>
        /// Computed on every read. The first positive base price, checked in the order unit, per
        /// person, then single/sharing/extra adult, decides the adult part. Positive child charges
        /// are then added whichever branch was taken.
        /// </summary>
        public decimal RatePerNight {
            get {
                decimal ri;
                ri = 0;

                // A positive unit price wins outright and is not multiplied by the adult count;
                // e.g. unit 800 with 3 adults gives 800 before children.
                if (this.PricePerDayUnit > 0) {
                    ri = this.PricePerDayUnit;
                }
                else if (this.PricePerDayPerPerson > 0) {
                    // PricePerDayPerPerson is declared further down and is multiplied by Adults;
                    // e.g. 250 with 2 adults gives 500.
                    ri = this.PricePerDayPerPerson * this.Adults;
                }
                else if (this.PricePerDaySingle > 0 || this.PricePerDaySharing > 0 || this.PricePerDayExtraAdult > 0) {
                    if (this.Adults == 1) {
                        // One adult takes the single price as it stands, with no multiplication.
                        ri = this.PricePerDaySingle;
                    }
                    else if (this.Adults == 2) {
                        // Here the sharing price is per adult; e.g. 450 with 2 adults gives 900.
                        ri = this.PricePerDaySharing * this.Adults;
                    }
                    else if (this.Adults >= 3) {
                        // Every adult pays the extra-adult price once there are three or more;
                        // e.g. 300 with 4 adults gives 1200, with no separate sharing part.
                        ri = this.PricePerDayExtraAdult * this.Adults;
                    }
                }

                // Each child band is added only when both its count and its price are positive;
                // e.g. a base of 900 plus 2 × a Child1 price of 100 gives 1100.
                if (this.Child1 > 0 & this.PricePerDayChild1 > 0) {
                    ri = ri + (this.PricePerDayChild1 * this.Child1);
                }
                if (this.Child2 > 0 & this.PricePerDayChild2 > 0) {
                    ri = ri + (this.PricePerDayChild2 * this.Child2);
                }
                if (this.Child3 > 0 & this.PricePerDayChild3 > 0) {
                    ri = ri + (this.PricePerDayChild3 * this.Child3);
                }
                return ri;
            }
        }

        public int ReservationActionID { get; set; }

        public decimal DepositTotal { get; set; }

        /// <summary>
        /// has an extrapay
        /// </summary>
        public decimal Payment1Amount {
            get {
                if (this.mPayment1Amount > 0) {
                    this.mPayment1Amount = this.mPayment1Amount * -1;
                }
                return this.mPayment1Amount;
            }
            set {
                this.mPayment1Amount = value;
                if (this.mPayment1Amount > 0) {
                    this.mPayment1Amount = this.mPayment1Amount * -1;
                }
            }
        }

        /// <summary>
        /// has an extrapay
        /// </summary>
        public DateTime Payment1BankDate { get; set; } = System.DateTime.Today;

        public string Payment1Type { get; set; } = string.Empty;

        /// <summary>
        /// has an extrapay
        /// </summary>
        public DateTime Payment2BankDate { get; set; } = System.DateTime.Today;

        public string Payment2Type { get; set; } = string.Empty;

        private decimal mPayment2Amount;

        /// <summary>
        /// has an extrapay
        /// </summary>
        public decimal Payment2Amount {
            get {
                if (this.mPayment2Amount > 0) {
                    this.mPayment2Amount = this.mPayment2Amount * -1;
                }
                return this.mPayment2Amount;
            }
            set {
                this.mPayment2Amount = value;
                if (this.mPayment2Amount > 0) {
                    this.mPayment2Amount = this.mPayment2Amount * -1;
                }
            }
        }

        public float DepositPerc { get; set; }

        public bool IsInvoiced { get; set; }

        public bool NoShow { get; set; }

        /// <summary>
        /// RatePerNight uses this as its second-choice base price, after PricePerDayUnit,
        /// multiplied by Adults.
        /// </summary>
        public decimal PricePerDayPerPerson { get; set; }

        /// <summary>
        /// on postbook
        ///  set to false
        ///
        /// </summary>
        public bool IsTempStorage { get; set; }

        public string CancelReason { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to true, unlike the other flags here, which start false.
        /// </summary>
        public bool ChargeMasterRoom { get; set; } = true;

        public bool CRS_MustBeCanceled { get; set; }

        /// <summary>
        /// can amend to this account
        /// </summary>
        public int CRSContactID { get; set; } = -1;

        //Not in the allocator
        public int PMSContactID { get; set; } = -1;
        /// <summary>
        /// Contacts has no initializer, so it is null on a new instance, while AddOns, RateDetails
        /// and AccountInfos start as empty lists; assign a list before adding to it.
        /// </summary>
        public List<OnlineContactModel> Contacts { get; set; }

        /// <summary>
        /// used to distinguish
        /// so that if groups on web side change, it does not check it agianst the group map
        /// as they are two sepearate things'
        /// quit in this mannre as even if they have a groupname on their side
        /// they can still unshare and share , it s just a marker gettign
        ///
        /// </summary>
        public int CRS_GlobalGroupID { get; set; } = -1;

        public int CRS_GroupID { get; set; } = -1;

        public decimal DepositDue { get; set; }

        /// <summary>
        /// Arrival and departure times are held as text and default to "12:00" and "10:30"; nothing
        /// in this class parses or checks them.
        /// </summary>
        public string TimeArive { get; set; } = "12:00";

        public string TimeDepart { get; set; } = "10:30";

        public string GroupName { get; set; } = string.Empty;

        public int ProductTypeID { get; set; } = -1;

        public bool HasVirtualCardPayment { get; set; }

        /// <summary>
        /// web admin side
        ///
        /// </summary>
        public bool VirtualCC { get; set; }

        /// <summary>
        /// The card strings have no initializer, so they start null rather than empty like most
        /// strings in this class.
        /// </summary>
        public string VCCCardNumber { get; set; }

        public string VCCSeriesCode { get; set; }

        public string CCSeriesCode { get; set; }

        public string VCCExpireDate { get; set; }
        /// <summary>
        /// Without an initializer these dates start at default(DateTime), which equals
        /// DateTime.MinValue.
        /// </summary>
        public DateTime VCCChargeStartDate { get; set; }
        public DateTime VCCChargeEndDate { get; set; }
        public decimal VCCMaxAmount { get; set; }
        public decimal VCCChargedAmount { get; set; }
        public string CardType { get; set; }

        public int Row_ReservationID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        /// <summary>
        /// FromPMS reads ChannelID; its default of -1 makes a new instance count as a PMS
        /// reservation until a positive channel is set.
        /// </summary>
        public int ChannelID { get; set; } = -1;

        public bool RejectIfUnavailable { get; set; }

        public bool Saved { get; set; }
        //for refreshing bundles to date when editing
        public bool WebUpdated { get; set; }

        public bool IsAutoCancel { get; set; }

        public decimal ExtrasTotal { get; set; }

        /// <summary>
        /// uses to identify if the reservaiton taken from pms or web site
        /// edit window will enable payments if its from pms
        /// else disable payemnt textboxes
        /// </summary>
        /// <returns></returns>
        public bool FromPMS() {
            // True for any ChannelID of zero or below, e.g. -1 or 0, and false from 1 upward.
            return ChannelID <= 0;
        }

        public OnlineReservationModel Clone() {
            // MemberwiseClone copies every field, including the private payment and holder backing
            // fields. The lists are copied as references, so clone and original share the same
            // Contacts, ExtraProducts, AddOns, RateDetails and AccountInfos; adding to one list
            // shows in both.
            return (OnlineReservationModel)this.MemberwiseClone();
        }

        /// <summary>
        /// charges for amended bookings
        /// </summary>
        public decimal OnlineAccommodationTotal { get; set; }

        /// <summary>
        /// given guest row_contactID
        /// PayByID
        /// </summary>
        public string PayByName { get; set; } = string.Empty;

        /// <summary>
        /// given guest row_contactID
        /// </summary>
        public string BookedByName { get; set; } = string.Empty;

        public string BookedByTell { get; set; } = string.Empty;
        public string BookedByContactPerson { get; set; } = string.Empty;

        /// <summary>
        /// given guest row_contactID
        /// corporate person
        ///'
        /// </summary>
        public int PayByID { get; set; } = -1;

        public decimal BalanceGuest { get; set; }

        public decimal BalanceCompany { get; set; }

        /// <summary>
        /// Computed on each read as company plus guest balance; e.g. 300 and -50 give 250. It has
        /// no setter and changes only through those two.
        /// </summary>
        public decimal BalanceTotal {
            get {
                return BalanceCompany + BalanceGuest;
            }
        }

        public int VenueID { get; set; } = -1;

        /// <summary>
        /// Null on a new instance, like Contacts.
        /// </summary>
        public List<OnlineExtraProductModel> ExtraProducts { get; set; }

        public string Remarks { get; set; } = string.Empty;

        /// <summary>
        /// different to CRS_GroupID
        /// in that we do not get a crsGroupno from the crs on posting up to it
        /// this is provided by web site
        /// </summary>
        public string WebResNumber { get; set; } = string.Empty;

        public string RoomReservationID { get; set; } = string.Empty;

        public string RateName { get; set; } = string.Empty;

        /// <summary>
        /// used in CRSservice 002
        ///
        /// </summary>
        public List<AddOn> AddOns { get; set; } = new List<AddOn>();

        public string Voucher { get; set; } = string.Empty;

        public string SourceCode { get; set; } = string.Empty;

        public string MarketCode { get; set; } = string.Empty;

        /// <summary>
        /// have two types
        /// hold
        /// and confirmed
        ///
        /// </summary>
        public DateTime DateArrival { get; set; } = System.DateTime.Now;

        public DateTime DateDeparture { get; set; } = System.DateTime.Now;

        public string InternationalGroundHandler { get; set; } = string.Empty;

        public DateTime CancelAmendedDate { get; set; } = System.DateTime.Now;

        public int CancelAmendedUserID { get; set; } = -1;

        /// <summary>
        /// RateDetails and AccountInfos start as empty lists per instance; AccountInfo comes from
        /// the Structs namespace alias declared above.
        /// </summary>
        public List<rateInfo> RateDetails { get; set; } = new List<rateInfo>();

        public List<Structs.AccountInfo> AccountInfos { get; set; } = new List<Structs.AccountInfo>();

        /// <summary>
        /// used just as a holderfor display name
        /// </summary>
        public string ProductTypeName { get; set; } = string.Empty;

        /// <summary>
        /// used on aired only
        /// </summary>
        public string CreatedBy { get; set; } = string.Empty;

        public DateTime CreatedOn { get; set; } = System.DateTime.Now;

        /// <summary>
        /// used on aired only
        /// IsTempStorage Flag is used in reservation process so not used
        /// </summary>
        public bool IsActive { get; set; } = true;

        public bool NoMove { get; set; }

        /// <summary>
        /// used on aired only
        /// </summary>
        public string Confirmation { get; set; } = string.Empty;

        /// <summary>
        /// On Aired mapping this is the reservation Unique Id. The 'Confirmation' is
        /// now the booking reference.
        /// </summary>
        public string EchoToken { get; set; } = string.Empty;

        /// <summary>
        /// 1.004
        /// used on aired only
        /// </summary>
        public string HotelCode { get; set; } = string.Empty;

        /// <summary>
        /// Starts at DateTime.MinValue, as do UploadedBookingCom and AutoCancelDate.
        /// </summary>
        public DateTime LastModified { get; set; } = System.DateTime.MinValue;

        /// <summary>
        /// used for new bookings made by agent
        /// </summary>
        public int CreatedByAgentID { get; set; } = -1;

        /// <summary>
        /// used on aired
        /// actually using for channel manager mapping as well
        /// </summary>
        public bool SaveContacts { get; set; } = true;

        /// <summary>
        /// Used in the online portal so that the taxes and charges are not lost
        /// </summary>
        public int AutoCancelID { get; set; } = -1;

        /// <summary>
        /// Used in the online portal so that the taxes and charges are not lost
        /// </summary>
        public DateTime AutoCancelDate { get; set; } = System.DateTime.MinValue;

        public bool SurveyUploaded {
            get; set;
        }

        public bool SurveyManualControl { get; set; }

        public bool LockCommission { get; set; }

        public bool NoChargeChild3 { get; set; }

        public bool NoChargeChild2 { get; set; }

        public bool NoChargeChild1 { get; set; }

        public bool NoChargeExtraAdult { get; set; }

        public bool NoChargeSharingAdult { get; set; }

        public bool NoChargeSingleAdult { get; set; }

        public bool NoChargeUnitPrice { get; set; }

        /// <summary>
        /// used for new bookings made by online portal
        /// </summary>
        public int CreatedByOnlinePortalUserID { get; set; } = -1;

        /// <summary>
        /// Does nothing beyond the property and field initializers, which run before its body.
        /// </summary>
        public OnlineReservationModel() {
        }

        /// <summary>
        /// Being a value type, an AddOn in a list cannot be edited in place; read it, change the
        /// copy, and write it back by index.
        /// </summary>
        public struct AddOn {
            /// <summary>
            /// the addons book nights or persons when they are not stayed in a room
            ///
            /// </summary>
            public string name { get; set; } // not used

            public int nights { get; set; }
            public int persons { get; set; }
            public bool isChild { get; set; }
            //as passed from CRS
            public int price_mode { get; set; }
            public decimal price_per_unit { get; set; }
            public decimal totalprice { get; set; }
            public int type { get; set; }
            public int productID { get; set; }
            public int PackageID { get; set; }
            public DateTime EffectiveDate { get; set; }
            public bool IsExpense { get; set; }
        }

        /// <summary>
        /// Holds one effective date with amounts before and after tax; the struct does not relate
        /// the two amounts to each other.
        /// </summary>
        public struct rateInfo {
            public DateTime EffectiveDate {
                get; set;
            }

            public decimal AmountAfterTax {
                get; set;
            }
            public decimal AmountBeforeTax {
                get; set;
            }
        }

        /// <summary>
        /// Contacts is an array reference, so copies of a CalndrBooking share the same array.
        /// </summary>
        public struct CalndrBooking {
            public int Row_ReservationID { get; set; }
            public int ProductID { get; set; }
            public int CRSContactID { get; set; }
            public int CRS_GroupID { get; set; }
            public int GroupFolio { get; set; }
            public int VenueID { get; set; }
            public int CRS_GlobalGroupID { get; set; }
            public int ReservationStatusID { get; set; }
            public short Adults { get; set; }
            public short Child1 { get; set; }
            public short Child2 { get; set; }
            public short Child3 { get; set; }
            public DateTime DateArrival { get; set; }
            public DateTime DateDeparture { get; set; }
            public DateTime CancelAmendedDate { get; set; }
            public string GroupName { get; set; }
            public string CancelUser { get; set; }
            public string CancelReason { get; set; }
            public bool CRS_MustBeCanceled { get; set; }
            public bool WebUpdated { get; set; }
            public bool IsActive { get; set; }
            public bool IsTempStorage { get; set; }
            public CalndrContact[] Contacts { get; set; }
        }

        public struct CalndrContact {
            public int Row_ContactID { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
        }

        public struct ActiveRooms {
            public int VenueID { get; set; }
            public int ProductID { get; set; }
            public int ProductTypeID { get; set; }
        }

        /// <summary>
        /// Both lists are null in a default-constructed struct and are shared by reference between
        /// copies.
        /// </summary>
        public struct ResersStruct {
            public List<ActiveRooms> ActiveRooms { get; set; }
            public List<availStruct> Resers { get; set; }
        }

        public struct RatesStruct {
            /// <summary>
            /// Uses the nested RateCodeInfo and RateValues types of OnlineRateModel; the array is
            /// null until assigned.
            /// </summary>
            public List<OnlineRateModel.RateCodeInfo> RateCodeInfos { get; set; }
            public OnlineRateModel.RateValues[] Rates { get; set; }
        }

        public struct availStruct {
            public long AvailabilityID { get; set; }
            public int ProductID { get; set; }
            public int VenueID { get; set; }
            public DateTime DateArrival { get; set; }
            public DateTime DateDeparture { get; set; }
            public int BookingLimit { get; set; }
            public int ProductTypeID { get; set; }
            /// <summary>
            /// The Orig dates are stored next to DateArrival and DateDeparture, so both the earlier
            /// and the current pair can be carried.
            /// </summary>
            public DateTime OrigDateArrival { get; set; }
            public DateTime OrigDateDeparture { get; set; }
        }

        public struct ReservationContacts {
            public int ContactID { get; set; }
            public int Row_ReservationID { get; set; }
            public string Nationality { get; set; }
        }

        public struct CRSGroupInfo {
            public int CRSGroupID { get; set; }
            public int PMSGroupID { get; set; }
            public int VenueID { get; set; }
        }

        public struct CRSCompare {
            public int PMS_ReservationID { get; set; }
            public int PMS_Group_ReservationID { get; set; }
            public int CRS_ReservationID { get; set; }
            public int CRS_GroupReservationID { get; set; }
            public bool IsActive { get; set; }
            public bool IsTempStorage { get; set; }
            public bool NoShow { get; set; }
            public decimal Charges { get; set; }
            public decimal Payments { get; set; }
            public decimal Expenses { get; set; }
            public string Room { get; set; }
            public string RoomType { get; set; }
            public string Firstname { get; set; }
            public string Lastname { get; set; }
            public DateTime DateCreated { get; set; }
            public DateTime DateArrival { get; set; }
            public DateTime DateDepart { get; set; }
        }

        public struct CRSCompareRoom {
            public int ProductTypeID { get; set; }
            public string RoomType { get; set; }
            public string Channel { get; set; }
            public int Rooms { get; set; }
        }

        /// <summary>
        /// The members take the implicit values 0, 1 and 2, so an unset ReservationAction is New.
        /// </summary>
        public enum ReservationAction {
            New,
            Amended,
            Cancelled
        }

        public struct groupInfo {
            public int CRS_GlobalGroupID { get; set; }
            public int CRS_GroupReservationID { get; set; }
            public int GroupFolio { get; set; }
            public string GroupName { get; set; }
            public DateTime ArrivalDate { get; set; }
            public DateTime DepartureDate { get; set; }
            public string InternationalGroundHandler { get; set; }
            public string LocalGroundHandler { get; set; }
            public int ReservationStatusID { get; set; }
            public string BookedByName { get; set; }
            public string BookedByContactPerson { get; set; }
            public string BookedByTell { get; set; }
            public string PayByName  { get; set; }
        }

        public struct reportInfo {
            public int VenueID { get; set; }
            public int PMSFolio { get; set; }
            public int CRSFolio { get; set; }
            public string Room { get; set; }
            public string RoomType { get; set; }
            public string GuestName { get; set; }
            public string BookedBy { get; set; }
            public string IntTourOp { get; set; }
            public string PaymentResponsibility { get; set; }
            public DateTime ArrivalDate { get; set; }
            public DateTime DepartureDate { get; set; }
            public string Status { get; set; }
            public decimal SingleRate { get; set; }
            public decimal SharingRate { get; set; }
            public decimal ExtraRate { get; set; }
            public decimal UnitRate { get; set; }
            public decimal Child1Rate { get; set; }
            public decimal Child2Rate { get; set; }
            public decimal Child3Rate { get; set; }
            public decimal VatAmount { get; set; }
            public decimal AccomInclVAT { get; set; }
            public decimal AccomExclVAT { get; set; }
            public decimal Extras { get; set; }
            public decimal Payment1 { get; set; }
            public decimal Payment2 { get; set; }
            public decimal Balance { get; set; }
            public short Adults { get; set; }
            public short Child1 { get; set; }
            public short Child2 { get; set; }
            public short Child3 { get; set; }
        }

        public struct TempStorage {
            public int Folio { get; set; }
            public string Guest { get; set; }
            public string Product { get; set; }
            public DateTime Arrival { get; set; }
            public DateTime Departure { get; set; }
            public string Venue { get; set; }
        }

        public struct CancelledRes {
            public int Folio { get; set; }
            public string Guest { get; set; }
            public string Product { get; set; }
            public DateTime Arrival { get; set; }
            public DateTime Departure { get; set; }
            public DateTime CancelDate { get; set; }
            public string CancelReason { get; set; }
            public string CancelledUser { get; set; }
            public string Venue { get; set; }
        }

        public struct HeldRes {
            public int Folio { get; set; }
            public string Venue { get; set; }
            public string Guest { get; set; }
            public string Product { get; set; }
            public string Group { get; set; }
            public string HeldBy { get; set; }
            public DateTime HeldFrom { get; set; }
            public DateTime Arrival { get; set; }
            public DateTime Departure { get; set; }
        }

        public struct SearchResult {
            public int VenueID { get; set; }
            public string VenueName { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public DateTime DateArrival { get; set; }
            public DateTime DateDeparture { get; set; }
            public string ProductTypeName { get; set; }
            public string GroupName { get; set; }
            public int Row_ReservationID { get; set; }
            public int ReservationID { get; set; }
            public int CRS_GroupID { get; set; }
            public string BookedBy { get; set; }
            public decimal TotalPayments { get; set; }
            public decimal TotalAccommodation { get; set; }
            public decimal TotalExtras { get; set; }
            public bool IsActive { get; set; }
            public DateTime CancelDate { get; set; }
            public string CancelReason { get; set; }
            public string CancelledUser { get; set; }
            public int StatusID { get; set; }
        }

        public struct RoomAvailability {
            public string HotelIdentifier { get; set; }
            public string RoomTypeCode { get; set; }
            public string Date { get; set; }
            public int RoomsAvailable { get; set; }
            public int RoomsBooked { get; set; }
            public string RoomTypeName { get; set; }
        }

        public struct MyAllocatorQuery {
            public string UpdateID { get; set; }
            public string HotelCode { get; set; }
        }

        public struct CommDetails {
            public bool CommissionDeducted { get; set; }
            public float CommissionPerc { get; set; }
            public decimal CommissionAmount { get; set; }
        }

        public struct Inventory {
            public DateTime EffectiveDate { get; set; }
            public int Physical { get; set; }
            public int DefinitiveAvailability { get; set; }
            public int TentativeAvailability { get; set; }
            public int DefinitiveSold { get; set; }
            public int TentativeSold { get; set; }
            public int OutOfOrder { get; set; }
        }

        public struct GroupReserStatus {
            public int Folio { get; set; }
            public int ReservationStatusID { get; set; }
            public bool IsActive { get; set; }
        }

        public struct BillingAccountDetails {
            public decimal Balance { get; set; }
            public string Name { get; set; }
            public bool IsAllInvoiced { get; set; }
            public int Row_ReservationID { get; set; }
        }

        /// <summary>
        /// here to fix bundle messages
        ///
        /// </summary>
        public enum StatusChangeAllowed {
            None,
            Allowed,
            ActiveOut,
            GroupActiveOut
        }

        /// <summary>
        /// Pairs single prices with arrays of the same names. The arrays are null in a default
        /// struct and shared by reference between copies.
        /// </summary>
        public struct BundleMessage {
            public int TypeCount { get; set; }
            public Boolean Closed { get; set; }
            public decimal Unit { get; set; }
            public decimal Single { get; set; }
            public decimal Sharing { get; set; }
            public decimal ExtraAdult { get; set; }
            public decimal Adult4 { get; set; }
            public decimal Adult5 { get; set; }
            public decimal Adult6 { get; set; }
            public decimal Adult7 { get; set; }
            public decimal Adult8 { get; set; }
            public decimal Adultpp { get; set; }
            public decimal Adult9p { get; set; }
            /// <summary>
            /// booking account will use these bits to establish differences
            /// </summary>
            public decimal[] mUnit { get; set; }
            public decimal[] mSingle { get; set; }
            public decimal[] mSharing { get; set; }
            public decimal[] mExtraAdult { get; set; }
            public decimal[] mAdult4 { get; set; }
            public decimal[] mAdult5 { get; set; }
            public decimal[] mAdult6 { get; set; }
            public decimal[] mAdult7 { get; set; }
            public decimal[] mAdult8 { get; set; }
            public decimal[] mAdultpp { get; set; }
            public decimal[] mAdult9p { get; set; }

            public DateTime StartDate {
                get; set;
            }

            public DateTime EndDate {
                get; set;
            }

            /// <summary>
            /// 0 - ppp
            /// 1-95 - multiple code
            /// 96 - unit
            ///
            /// </summary>
            public int RateType { get; set; }

            public int ProductTypeID {
                get; set;
            }

            public int VenueID {
                get; set;
            }
        }

        public class LoadOptions {
            /// <summary>
            /// A new LoadOptions has IncludeProdName set to true.
            /// </summary>
            public bool IncludeProdName { get; set; } = true;
        }
    }
}
