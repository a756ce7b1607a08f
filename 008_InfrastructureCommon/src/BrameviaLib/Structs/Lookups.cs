/*
 * Plain value types for lookups and front-desk lists: tax and levy definitions, reservations ready
 * for check-in or check-out, pre-check-in guest contacts, payment responsibility links and blocked
 * reservations. None of them has behaviour; they carry values between callers. Unassigned fields
 * hold defaults such as 0 IDs, null strings, false flags and DateTime.MinValue dates.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Structs
{
    public struct TaxInfo
    {
        public int mTaxID { get; set; }
        public int mVenueID { get; set; }
        /// <summary>
        /// mRuleDays, mRulePercentage, mRuleActive, mRuleRefNumber and mRuleInclPackages form a
        /// second set of values next to the base mPercentage and mIsActive.
        /// </summary>
        public int mRuleDays { get; set; }
        public string mName { get; set; }
        public string mDescription { get; set; }
        public string mTaxNumber { get; set; }
        /// <summary>
        /// The percentages are double, not decimal, so a fraction such as 0.1 is stored only as a
        /// binary approximation.
        /// </summary>
        public double mPercentage { get; set; }
        public double mRulePercentage { get; set; }
        public bool mIsActive { get; set; }
        public bool mRuleActive { get; set; }
        public int mRuleRefNumber { get; set; }
        public bool mRuleInclPackages { get; set; }
        public string mESDTaxCategoryCode { get; set; }
        public bool Saved { get; set; }
    }

    public struct LevyInfo
    {
        public int mLevyID { get; set; }
        public int mVenueID { get; set; }
        public string mName { get; set; }
        public string mDescription { get; set; }
        /// <summary>
        /// This is an enum value, and an unassigned struct holds the enum's zero value even if no
        /// named member equals zero.
        /// </summary>
        public LevyAmountTypes mAmountType { get; set; }
        /// <summary>
        /// Like the tax percentages, this is a double rather than a decimal.
        /// </summary>
        public double mAmount { get; set; }
        public bool mAccomOnly { get; set; }
        public bool mIsActive { get; set; }
        public bool mTransExist { get; set; }

        public string ESDName { get; set; }
        public string ESDGoodsCode { get; set; }
        public string ESDCategoryCode { get; set; }
        public string ESDMeasureUnit { get; set; }
        public string mESDTaxCategoryCode { get; set; }

        public bool Saved { get; set; }
    }

    public struct ReadyForCheckInReservations
    {
        public int ReservationID { get; set; }
        public int ProductID { get; set; }
        public string RoomName { get; set; }
        public string HousekeepingStatus { get; set; }
        public int ContactID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Remarks { get; set; }
        public string GroupName { get; set; }
        public System.DateTime ArrivalDate { get; set; }
        public System.DateTime DepartureDate { get; set; }

        /// <summary>
        /// Both pre-check-in times stay DateTime.MinValue when never set, which is the value to
        /// compare against to spot an unset time.
        /// </summary>
        public System.DateTime PreCheckIn { get; set; }
        public System.DateTime PreCheckInSent { get; set; }
    }

    public struct GuestListStruct
    {
        public int ContactID { get; set; }
        public int ReservationID { get; set; }
    }

    public struct PreCheckInGuestListStruct
    {
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public string RoomName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string GuestName { get; set; }
        public string Email { get; set; }
        public string Cell { get; set; }
        /// <summary>
        /// DisableEmail, DisableSMS, EmailSelected and SMSSelected are four independent flags, and
        /// this struct sets no rule between them.
        /// </summary>
        public bool DisableEmail { get; set; }
        public bool DisableSMS { get; set; }
        public bool EmailSelected { get; set; }
        public bool SMSSelected { get; set; }
    }

    public struct ReadyForCheckOutReservations
    {
        public int ReservationID { get; set; }
        public string Room { get; set; }
        public string Name { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public string Group { get; set; }
        public System.DateTime ArrivalDate { get; set; }
        public System.DateTime DepartureDate { get; set; }
        /// <summary>
        /// The balance is decimal, so amounts are exact to the cent.
        /// </summary>
        public decimal Balance { get; set; }
    }

    /// <summary>
    /// Links a payment responsibility ID to one contact, and duplicate links across instances are
    /// not checked here.
    /// </summary>
    public struct PaymentResponsibility
    {
        public int PaymentResponsibilityID { get; set; }
        public int ContactID { get; set; }
    }

    public struct BlockedReservation
    {
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public int ReservationID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public System.DateTime DateArrival { get; set; }
        public System.DateTime DateDeparture { get; set; }
        public string Remarks { get; set; }
        public int ChannelID { get; set; }
        public string BookedByAccountName { get; set; }
    }
}
