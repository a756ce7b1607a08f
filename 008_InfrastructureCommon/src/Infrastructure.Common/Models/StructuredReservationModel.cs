/*
 * Models one reservation as a flat set of core fields plus grouped sub-objects. These cover
 * channel and online booking data, which edit actions are disabled, conference data, cancellation,
 * booked-by and payment contacts, display colors, boolean flags, deposit terms and a virtual
 * credit card. The sub-objects are classes with no initializer, so each is null until assigned.
 * VirtualCC is the exception: it is a struct and always holds a value, with default fields.
 * ChangeResStatusData and ChangeResStatusWebResponse wrap a reservation for a status-change
 * request and its reply.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Infrastructure.Common.Models
{
	public class StructuredReservationModel
	{
		public int ReservationID { get; set; }
		public int GroupReservationFolio { get; set; }
		public string GroupName { get; set; }
		public int ProductID { get; set; }
		public int ReservationStatusID { get; set; }
		public int VenueID { get; set; }
		public int ContactID { get; set; }
		/// <summary>
		/// Contacts and ReservationRates have no initializer, so both lists are null on a new
		/// instance.
		/// </summary>
		public List<SdlContactModel> Contacts { get; set; }
		public int UserID { get; set; }
		public int ResponsibleUserID { get; set; }
		public DateTime DateCreated { get; set; }
		public DateTime DateArrival { get; set; }
		public DateTime DateDeparture { get; set; }
		/// <summary>
		/// StartTime, EndTime, ETA and ETD are free strings kept apart from the DateTime arrival
		/// and departure, so no time format is enforced here.
		/// </summary>
		public string StartTime { get; set; }
		public string EndTime { get; set; }
		public string ETA { get; set; }
		public string ETD { get; set; }
		public string VATRegNo { get; set; }
		/// <summary>
		/// Guest counts are Int16, so each holds at most 32767.
		/// </summary>
		public Int16 Adults { get; set; }
		public Int16 Child1 { get; set; }
		public Int16 Child2 { get; set; }
		public Int16 Child3 { get; set; }
		public string Voucher { get; set; }
		public string UserText1 { get; set; }
		public string UserText3 { get; set; }
		public string Remarks { get; set; }
		public int ReferalID { get; set; }
		public int RateNameID { get; set; }
		public int CustomRateID { get; set; }
		public string CreatedBy { get; set; }
		public int ResTypeID { get; set; }
		public int ResReasonID { get; set; }
		/// <summary>
		/// The balances are float while AccommodationTotal and RateTotal are decimal, so mixing
		/// them needs explicit casts.
		/// </summary>
		public float BalanceGuest { get; set; }
		public float BalanceCompany { get; set; }
		public decimal AccommodationTotal { get; set; }
		public decimal RateTotal { get; set; }
		public int CurrencyNumber { get; set; }
		public decimal CurrencyRate { get; set; }
		public DateTime CurrencyDateTime { get; set; }
		public string InterNationalGroundHandler { get; set; }
		public string LocalGroundHandler { get; set; }
		public int IntTourOperatorID { get; set; }
		public DateTime HoldExpireDate { get; set; }
		public string Attention { get; set; }
		public int MarketCatID { get; set; }
		public int ReservationText3ID { get; set; }
		public DateTime AutoCancelDate { get; set; }
		public bool IsAutoCancel { get; set; }
		public bool IsBookedByAutoCancelEligible { get; set; }
		public int CorrespondenceSentTotal { get; set; }
		public List<ReservationRatesModel> ReservationRates { get; set; }
		/// <summary>
		/// Each grouped sub-object below starts null until set, so readers must check for null
		/// before reaching into it.
		/// </summary>
		public CRSReservationData CRSDetails { get; set; }
		public DisabledEvents DisabledEvents { get; set; }
		public ConfReservationData ConfDetails { get; set; }
		public CancelledData CancelledDetails { get; set; }
		public BookedByDetails BookedByDetails { get; set; }
		public PaymentRespDetails PaymentRespDetails { get; set; }
		public SpecialColors SpecialColors { get; set; }
		public BooleanPoperties BooleanPoperties { get; set; }
		public DepositData DepositDetails { get; set; }
		public VirtualCCData VirtualCC { get; set; }
		public string CCSeriesCode { get; set; }
		public string CardType { get; set; }
	}

	/// <summary>
	/// The per-day prices for each occupant kind sit beside a NoCharge flag for the same kind. This
	/// class only stores both and does not combine them.
	/// </summary>
	public class CRSReservationData
	{
		public int CRSFolio { get; set; }
		public int CRS_GroupID { get; set; }
		public int ChannelID { get; set; }
		public int FromVenueID { get; set; }
		public bool FromOwnWebsite { get; set; }
		public string WebResNumber { get; set; }
		/// <summary>
		/// Unset Guid properties hold Guid.Empty.
		/// </summary>
		public Guid WebGUID { get; set; }
		public Guid WebGroupGUID { get; set; }
		public bool CRS_MustCancelBooking { get; set; }
		public decimal PricePerDayChild1 { get; set; }
		public decimal PricePerDayChild2 { get; set; }
		public decimal PricePerDayChild3 { get; set; }
		public decimal PricePerDayExtraAdult { get; set; }
		public decimal PricePerDaySingle { get; set; }
		public decimal PricePerDayUnit { get; set; }
		public decimal PricePerDaySharing { get; set; }
		public bool NoChargeSingleAdult { get; set; }
		public bool NoChargeSharingAdult { get; set; }
		public bool NoChargeExtraAdult { get; set; }
		public bool NoChargeUnitPrice { get; set; }
		public bool NoChargeChild1 { get; set; }
		public bool NoChargeChild2 { get; set; }
		public bool NoChargeChild3 { get; set; }
		public float OnlineCommissionPerc { get; set; }
		public decimal OnlineCommissionAmount { get; set; }
		public decimal OnlineDepositTotal { get; set; }
		public bool OnlineCommissionDeducted { get; set; }
	}

	public class DisabledEvents
	{
		public bool DisableMovingRooms { get; set; }
		public bool DisableDates { get; set; }
		public bool DisableCancelRooms { get; set; }
		public bool DisableSplitRooms { get; set; }
		public bool DisableRemoveFromGroup { get; set; }
	}

	public class ConfReservationData
	{
		public int ConfResID { get; set; }
		public int ConferenceTypeID { get; set; }
		public bool ChargeConference { get; set; }
		public bool IsConference { get; set; }
		public bool IsConfRoom { get; set; }
	}

	public class CancelledData
	{
		public DateTime CancelDate { get; set; }
		public string CancelReason { get; set; }
		public int CancelByUserID { get; set; }
	}

	public class BookedByDetails
	{
		public int OtherAccID { get; set; }
		public int BookedByContactID { get; set; }
	}

	public class PaymentRespDetails
	{
		public int AgentID { get; set; }

		public int PaymentContactID { get; set; }

		public int AgentID2 { get; set; }
	}

	public class SpecialColors
	{
		/// <summary>
		/// Each color is held three ways: a System.Drawing.Color, an HTML string and separate red,
		/// green and blue bytes. Nothing here keeps them in step, so whoever sets one form must set
		/// the others.
		/// </summary>
		public System.Drawing.Color Forecolor { get; set; }
		public string HTMLForecolor { get; set; }
		public Byte ForecolorR { get; set; }
		public Byte ForecolorG { get; set; }
		public Byte ForecolorB { get; set; }

		public System.Drawing.Color Backcolor { get; set; }
		public string HTMLBackcolor { get; set; }
		public Byte BackcolorR { get; set; }
		public Byte BackcolorG { get; set; }
		public Byte BackcolorB { get; set; }
	}

	public class BooleanPoperties
	{
		public bool IsSpecialColor { get; set; }
		public bool IsTentative { get; set; }
		public bool IsActive { get; set; }
		public bool IsTempStorage { get; set; }
		public bool IsConverted { get; set; }
		public bool Is24Hours { get; set; }
		public bool NoMove { get; set; }

		public bool POSBlock { get; set; }
		public bool NoShow { get; set; }
		public bool AgentAsked { get; set; }
		public bool GuestPays { get; set; }
		public bool IgnoreAuto { get; set; }

		/// <summary>
		/// Split_ReservationID is the one integer among these flags and defaults to 0.
		/// </summary>
		public int Split_ReservationID { get; set; }

		public bool IntChecked { get; set; }

		public bool CommissionRecalc { get; set; }
		public bool ExcludeCommission { get; set; }
		public bool ForceLongStayRule { get; set; }
		public bool SurveyManualControl { get; set; }
		public bool SurveyUploaded { get; set; }
		public bool ChargeMaster { get; set; }
		public bool KeyCardCreated { get; set; }

		public bool ExcludeLocalPricePDF { get; set; }
		/// <summary>
		/// This is the only property in the class that starts true; all the others start false.
		/// </summary>
		public bool ExcludeForeignPricePDF { get; set; } = true;
		public bool UpdateAvailability { get; set; }
	}

	public class DepositData
	{
		public DateTime DepositDate { get; set; }
		public decimal DepositAmount { get; set; }
		public float DepositPercentage { get; set; }
		public Boolean CustomDeposit { get; set; }
		public int DepositDateType { get; set; }
		public int DepositNoDays { get; set; }
	}

	/// <summary>
	/// As a struct, VirtualCC on a reservation is returned as a copy. Writing
	/// reservation.VirtualCC.CardNumber does not compile; read the value, change it and assign it
	/// back.
	/// </summary>
	public struct VirtualCCData
	{
		public string CardNumber { get; set; }
		public string CVV { get; set; }
		public string ExpireMonth { get; set; }
		public string ExpireYear { get; set; }
		// the expiry as SdReservations.VCCExpireDate holds it: month/year
		public string ExpiryDate
		{
			get
			{
				// An empty string comes back only when both parts are blank. Otherwise each part
				// is trimmed, with null treated as empty. For example, month " 03" and year "29 "
				// give "03/29", and month "07" with a null year gives "07/".
				if (string.IsNullOrWhiteSpace(ExpireMonth) && string.IsNullOrWhiteSpace(ExpireYear))
					return "";
				return (ExpireMonth ?? "").Trim() + "/" + (ExpireYear ?? "").Trim();
			}
		}
		public decimal MaxAmount { get; set; }
		public decimal ChargedAmount { get; set; }
		public DateTime ChargeStartDate { get; set; }
		public DateTime ChargeEndDate { get; set; }
		public bool DoNotRetry { get; set; }
	}

	#region For Switchboard

	/// <summary>
	/// Copying this struct still shares the same Reservation object, so changes made through any
	/// copy reach that reservation.
	/// </summary>
	public struct ChangeResStatusData
	{
		public int ActiveUserID { get; set; }
		public StructuredReservationModel Reservation { get; set; }
		public int ChangeToStatus { get; set; }
		public bool CheckGroup { get; set; }
		public bool ActiveUserMayCheckout { get; set; }
		public bool EntireGroup { get; set; }
		public int AllowedStatus { get; set; }
	}

	/// <summary>
	/// ErrMessage stays null unless the responder sets it, and Result defaults to false.
	/// </summary>
	public struct ChangeResStatusWebResponse
	{
		public StructuredReservationModel Reservation { get; set; }
		public bool Result { get; set; }
		public string ErrMessage { get; set; }
	}

	#endregion
}
