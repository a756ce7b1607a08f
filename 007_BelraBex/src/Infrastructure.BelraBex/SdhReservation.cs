/*
 * Turns the rows of a caller-supplied SQL query into SdhReservationModel objects by reading each
 * column at a fixed ordinal position, so the query's SELECT list must match the positions read
 * here. doLoad runs the query on the database handler and transaction the caller passes in, or on
 * a handler it opens and disposes itself. For each row it also loads the reservation's contacts
 * and rates through the same handler and transaction. It then fills blanks with defaults from
 * SdlCache.ActiveVenue, works out balances when the stored ones are null, and computes an
 * auto-cancel date from settings that are loaded at most once per call. Each finished model keeps
 * a clone of itself, and any failure is logged and rethrown.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Exception = System.Exception;

#endregion Using Directives

namespace BelraBex
{
	public partial class SdhReservation
	{
		/// <summary>
		/// An empty or null SQL string returns an empty list at once and never opens a database.
		/// When DB is null, a handler is created here and disposed at the end. When the caller
		/// passes a handler, the caller keeps ownership and it stays open. pDBTran is handed to
		/// every nested load, so all reads for one call share the caller's transaction.
		/// </summary>
		private static async Task<List<SdhReservationModel>> doLoad( string pSQLstr, List<DBParam> pParams = null,
			IDatabase DB = null, DbTransaction pDBTran = null )
		{
			var resers = new List<SdhReservationModel>();

			if(string.IsNullOrEmpty( pSQLstr ))
				return resers;

			// Ownership is recorded before DB is reassigned, because after that DB is no longer
			// null and could not tell the two cases apart.
			var doDispose = DB == null;
			try
			{
				if(doDispose)
					DB = DatabaseHandler.GetDatabaseHandler();

				var SQLstr = pSQLstr;
				// The command must exist before AddParameter is called, since parameters are
				// attached to the current command.
				DB.CreateCommand( SQLstr, pDBTran );

				// Parameters are added in list order, and a null or empty list adds none.
				if(!SdlCache.ListIsNullOrEmpty( pParams ))
					for(var x = 0; x < pParams.Count; x++)
						DB.AddParameter( pParams[x].Name, pParams[x].DBType, pParams[x].Value );

				// Stays null unless a row needs a computed auto-cancel date, and is then reused
				// for all later rows.
				AutoCancelReservationsModel autoCancelSettings = null;

				using(var SQLdta = await DB.ExecuteReader())
				{
					while(await SQLdta.ReadAsync())
					{
						// The model is first seeded with the active venue's ID. Column 2 then
						// overwrites VenueID with the venue stored on the row.
						var res = new SdhReservationModel( SdlCache.ActiveVenue.VenueID )
						{
							ReservationID = SQLdta.GetInt32( 0 ) // res.ID
						};
						// These nested loads run while this reader is still open, on the same
						// handler and transaction.
						res.Contacts = await loadReservationContacts( res.ReservationID, DB, pDBTran );
						// When exactly one contact exists, ContactID is taken from it here, but
						// column 3 below assigns ContactID again, so the row's value is what
						// remains.
						if(res.Contacts.Count == 1)
							res.ContactID = res.Contacts[0].ContactID;
						res.ReservationRates = await ReservationRates.LoadReservationRates( res.ReservationID, DB, pDBTran );
						res.ResTypeID = await DB.SQLGetId( SQLdta, 1 );
						res.VenueID = SQLdta.GetInt32( 2 );
						res.ContactID = await DB.SQLGetId( SQLdta, 3 );
						res.OtherAccID = await DB.SQLGetId( SQLdta, 4 );
						res.AgentID = await DB.SQLGetId( SQLdta, 5 );
						res.GroupReservationFolio = await DB.SQLGetId( SQLdta, 6 );
						res.UserID = SQLdta.GetInt32( 7 );
						res.ProductID = await DB.SQLGetId( SQLdta, 8 );
						res.ReferalID = await DB.SQLGetId( SQLdta, 9 );
						res.RateNameID = await DB.SQLGetId( SQLdta, 10 );
						// A rate name ID of zero or below falls back to the active venue's default
						// rate name.
						if(res.RateNameID <= 0)
							res.RateNameID = SdlCache.ActiveVenue.DefaultReservationRateNameID;

						res.ReservationStatusID = SQLdta.GetInt32( 11 );
						res.DateCreated = SQLdta.GetDateTime( 12 );
						res.DateArrival = SQLdta.GetDateTime( 13 );
						res.DateDeparture = SQLdta.GetDateTime( 14 );
						res.Adults = SQLdta.GetInt16( 15 );
						res.Child1 = SQLdta.GetInt16( 16 );
						res.Child2 = SQLdta.GetInt16( 17 );
						res.Child3 = SQLdta.GetInt16( 18 );
						res.DepositAmount = SQLdta.GetDecimal( 19 );
						// The chained assignment starts all eight text fields as empty strings, so
						// a null column leaves "" rather than null.
						res.WebResNumber =
							res.ETA = res.ETD = res.Remarks = res.Voucher = res.Attention = res.VATRegNo = res.GroupName = "";

						if(!await SQLdta.IsDBNullAsync( 20 ))
							res.GroupName = SQLdta.GetString( 20 );
						if(!await SQLdta.IsDBNullAsync( 21 ))
							res.VATRegNo = SQLdta.GetString( 21 );
						if(!await SQLdta.IsDBNullAsync( 22 ))
							res.WebResNumber = SQLdta.GetString( 22 );
						if(!await SQLdta.IsDBNullAsync( 23 ))
							res.Attention = SQLdta.GetString( 23 );
						if(!await SQLdta.IsDBNullAsync( 24 ))
							res.Voucher = SQLdta.GetString( 24 );
						if(!await SQLdta.IsDBNullAsync( 25 ))
							res.Remarks = SQLdta.GetString( 25 );
						if(!await SQLdta.IsDBNullAsync( 26 ))
							res.ETA = SQLdta.GetString( 26 );
						if(!await SQLdta.IsDBNullAsync( 27 ))
							res.ETD = SQLdta.GetString( 27 );
						// Null numeric columns are read as 0 through the IsDBNull check instead of
						// throwing on the typed getter.
						res.DepositPercentage = await SQLdta.IsDBNullAsync( 28 ) ? 0 : SQLdta.GetFloat( 28 );
						res.IsSpecialColor = SQLdta.GetBoolean( 29 );
						res.IsTempStorage = SQLdta.GetBoolean( 30 );
						res.ForecolorR = SQLdta.GetByte( 31 );
						res.ForecolorG = SQLdta.GetByte( 32 );
						res.ForecolorB = SQLdta.GetByte( 33 );
						res.BackcolorR = SQLdta.GetByte( 34 );
						res.BackcolorG = SQLdta.GetByte( 35 );
						res.BackcolorB = SQLdta.GetByte( 36 );
						// HTML colours are built only when at least one of the six components is
						// non-zero. For example, foreground 255,0,0 with background 0,0,0 gives
						// "rgb(255,0,0)" and "rgb(0,0,0)". When all six are zero, both HTML colour
						// strings are left as the model's default.
						if(res.ForecolorR != 0 || res.ForecolorG != 0 || res.ForecolorB != 0 || res.BackcolorR != 0 ||
						   res.BackcolorG != 0 || res.BackcolorB != 0)
						{
							res.HTMLForecolor = "rgb(" + res.ForecolorR + "," + res.ForecolorG + "," + res.ForecolorB + ")";
							res.HTMLBackcolor = "rgb(" + res.BackcolorR + "," + res.BackcolorG + "," + res.BackcolorB + ")";
						}
						// Both times start empty so the venue defaults further down can fill them
						// when the columns are null.
						res.EndTime = res.StartTime = "";
						if(!await SQLdta.IsDBNullAsync( 37 ))
							res.StartTime = SQLdta.GetString( 37 );
						if(!await SQLdta.IsDBNullAsync( 38 ))
							res.EndTime = SQLdta.GetString( 38 );

						res.IsActive = SQLdta.GetBoolean( 39 );
						res.Is24Hours = SQLdta.GetBoolean( 40 );
						res.AgentAsked = SQLdta.GetBoolean( 41 );
						res.GuestPays = SQLdta.GetBoolean( 42 );
						res.IsConverted = SQLdta.GetBoolean( 43 );
						res.IgnoreAuto = SQLdta.GetBoolean( 44 );
						res.BookedByContactID = await DB.SQLGetId( SQLdta, 45 );
						// A null cancel date becomes the current date from Methods.GetCurrentDate
						// rather than a minimum value.
						res.CancelDate = await SQLdta.IsDBNullAsync( 46 ) ? Methods.GetCurrentDate() : SQLdta.GetDateTime( 46 );
						res.CancelReason = await DB.SQLGetString( SQLdta, 47 );
						res.CancelByUserID = await DB.SQLGetId( SQLdta, 48 );
						res.NoMove = SQLdta.GetBoolean( 49 );
						res.UserText3 = res.UserText1 = "";
						if(!await SQLdta.IsDBNullAsync( 50 ))
							res.UserText1 = SQLdta.GetString( 50 );
						if(!await SQLdta.IsDBNullAsync( 52 ))
							res.UserText3 = SQLdta.GetString( 52 );
						if(!await SQLdta.IsDBNullAsync( 53 ))
							res.MarketCatID = await DB.SQLGetId( SQLdta, 53 );
						res.ConfResID = await DB.SQLGetId( SQLdta, 54 );
						res.IsConfRoom = SQLdta.GetBoolean( 55 );
						res.IsTentative = SQLdta.GetBoolean( 56 );
						res.ConferenceTypeID = await DB.SQLGetId( SQLdta, 57 );
						res.IsConference = SQLdta.GetBoolean( 58 );
						res.CommRecalc = SQLdta.GetBoolean( 59 );
						res.ConfDepositDate = await SQLdta.IsDBNullAsync( 60 ) ? Methods.GetCurrentDate() : SQLdta.GetDateTime( 60 );
						// A deposit date whose day falls after arrival is pulled back to
						// DateArrival, so a deposit is never due after the guest arrives.
						if(res.ConfDepositDate.Date > res.DateArrival)
							res.ConfDepositDate = res.DateArrival;
						res.ConfPaymentDate = await SQLdta.IsDBNullAsync( 61 ) ? Methods.GetCurrentDate() : SQLdta.GetDateTime( 61 );
						res.ConfDepositAmount = await SQLdta.IsDBNullAsync( 62 ) ? 0 : SQLdta.GetDecimal( 62 );
						res.ConfPaymentAmount = await SQLdta.IsDBNullAsync( 63 ) ? 0 : SQLdta.GetDecimal( 63 );
						res.ConfDepositPercentage = await SQLdta.IsDBNullAsync( 64 ) ? 0 : SQLdta.GetFloat( 64 );
						res.ConfPaymentPercentage = await SQLdta.IsDBNullAsync( 65 ) ? 0 : SQLdta.GetFloat( 65 );
						res.IntChecked = SQLdta.GetBoolean( 66 );
						res.DepositRecalc = SQLdta.GetBoolean( 67 );
						res.PaymentContactID = await DB.SQLGetId( SQLdta, 68 );
						// Below is current (live) balances. Return as the stored balance
						if(await SQLdta.IsDBNullAsync( 69 ) || await SQLdta.IsDBNullAsync( 70 ))
						{
							decimal BalGuest = 0, BalComp = 0;
							SdhTransaction.UpdateBalances( res.ReservationID, ref BalGuest, ref BalComp, DB, pDBTran );
							res.BalanceGuest = BalGuest;
							res.BalanceCompany = BalComp;
						}
						else
						{
							res.BalanceGuest = SQLdta.GetDecimal( 69 );
							res.BalanceCompany = SQLdta.GetDecimal( 70 );
						}
						res.ResponsibleUserID = await DB.SQLGetId( SQLdta, 71 );
						// Null GUIDs become Guid.Empty, and a null hold expiry becomes
						// DateTime.MaxValue, which is later than any real date.
						res.WebGUID = await SQLdta.IsDBNullAsync( 72 ) ? Guid.Empty : SQLdta.GetGuid( 72 );
						res.WebGroupGUID = await SQLdta.IsDBNullAsync( 73 ) ? Guid.Empty : SQLdta.GetGuid( 73 );
						res.HoldExpireDate = await SQLdta.IsDBNullAsync( 74 ) ? DateTime.MaxValue : SQLdta.GetDateTime( 74 );
						res.DepositDateType = SQLdta.GetInt32( 75 );
						res.DepositNoDays = SQLdta.GetInt32( 78 );
						res.ChargeMaster = SQLdta.GetBoolean( 79 );
						res.ResReasonID = await DB.SQLGetId( SQLdta, 80 );
						res.NoShow = SQLdta.GetBoolean( 81 );
						res.AcceptPrice = SQLdta.GetBoolean( 82 );
						res.CommissionRecalc = SQLdta.GetBoolean( 83 );
						res.DepositDate = await SQLdta.IsDBNullAsync( 84 ) ? Methods.GetCurrentDate() : SQLdta.GetDateTime( 84 );
						// The same clamp used for the conference deposit date is applied here to
						// the ordinary deposit date.
						if(res.DepositDate.Date > res.DateArrival)
							res.DepositDate = res.DateArrival;
						res.DisableMovingRooms = SQLdta.GetBoolean( 85 );
						res.DisableDates = SQLdta.GetBoolean( 86 );
						res.CRSFolio = await DB.SQLGetId( SQLdta, 87 );
						res.InternationalGroundHandler = await SQLdta.IsDBNullAsync( 88 ) ? "" : SQLdta.GetString( 88 );
						res.LocalGroundHandler = await SQLdta.IsDBNullAsync( 89 ) ? "" : SQLdta.GetString( 89 );
						res.PricePerDayChild1 = await SQLdta.IsDBNullAsync( 90 ) ? 0 : SQLdta.GetDecimal( 90 );
						res.PricePerDayChild2 = await SQLdta.IsDBNullAsync( 91 ) ? 0 : SQLdta.GetDecimal( 91 );
						res.PricePerDayChild3 = await SQLdta.IsDBNullAsync( 92 ) ? 0 : SQLdta.GetDecimal( 92 );
						res.PricePerDayExtraAdult = await SQLdta.IsDBNullAsync( 93 ) ? 0 : SQLdta.GetDecimal( 93 );
						res.PricePerDaySingle = await SQLdta.IsDBNullAsync( 94 ) ? 0 : SQLdta.GetDecimal( 94 );
						res.PricePerDayUnit = await SQLdta.IsDBNullAsync( 95 ) ? 0 : SQLdta.GetDecimal( 95 );
						res.AccommodationTotal = await SQLdta.IsDBNullAsync( 96 ) ? 0 : SQLdta.GetDecimal( 96 );
						res.AgentID2 = await DB.SQLGetId( SQLdta, 97 );
						// A null CRS group ID is read as -1, and further down a null sharing price
						// is read as -1 instead of 0.
						res.CRS_GroupID = await SQLdta.IsDBNullAsync( 98 ) ? -1 : SQLdta.GetInt32( 98 );
						// This nullable flag, and each later one written as "not null and true",
						// is read as false when the column is null.
						res.CRS_MustCancelBooking = !await SQLdta.IsDBNullAsync( 99 ) && SQLdta.GetBoolean( 99 );
						res.AutomateGroupCharges = !await SQLdta.IsDBNullAsync( 100 ) && SQLdta.GetBoolean( 100 );
						res.PricePerDaySharing = await SQLdta.IsDBNullAsync( 101 ) ? -1 : SQLdta.GetDecimal( 101 );
						res.CreatedBy = await SQLdta.IsDBNullAsync( 102 ) ? "" : SQLdta.GetString( 102 );
						res.ChannelID = await DB.SQLGetId( SQLdta, 103 );
						res.NoChargeChild1 = !await SQLdta.IsDBNullAsync( 104 ) && SQLdta.GetBoolean( 104 );
						res.NoChargeChild2 = !await SQLdta.IsDBNullAsync( 105 ) && SQLdta.GetBoolean( 105 );
						res.NoChargeChild3 = !await SQLdta.IsDBNullAsync( 106 ) && SQLdta.GetBoolean( 106 );
						res.NoChargeSingleAdult = !await SQLdta.IsDBNullAsync( 107 ) && SQLdta.GetBoolean( 107 );
						res.NoChargeSharingAdult = !await SQLdta.IsDBNullAsync( 108 ) && SQLdta.GetBoolean( 108 );
						res.NoChargeExtraAdult = !await SQLdta.IsDBNullAsync( 109 ) && SQLdta.GetBoolean( 109 );
						res.NoChargeUnitPrice = !await SQLdta.IsDBNullAsync( 110 ) && SQLdta.GetBoolean( 110 );
						res.DisableCancelRooms = !await SQLdta.IsDBNullAsync( 111 ) && SQLdta.GetBoolean( 111 );
						res.DisableSplitRooms = !await SQLdta.IsDBNullAsync( 112 ) && SQLdta.GetBoolean( 112 );
						res.DisableRemoveFromGroup = !await SQLdta.IsDBNullAsync( 113 ) && SQLdta.GetBoolean( 113 );
						res.POSBlock = SQLdta.GetBoolean( 115 );
						res.CustomRateID = await DB.SQLGetId( SQLdta, 116 );
						res.RateTotal = await SQLdta.IsDBNullAsync( 117 ) ? 0 : SQLdta.GetDecimal( 117 );
						res.IntTourOperatorID = await DB.SQLGetId( SQLdta, 118 );
						res.FromVenueID = await DB.SQLGetId( SQLdta, 120 );
						res.OnlineCommissionPerc = await SQLdta.IsDBNullAsync( 121 ) ? 0 : SQLdta.GetFloat( 121 );
						res.OnlineCommissionAmount = await DB.SQLGetDecimal( SQLdta, 122 );
						res.OnlineDepositTotal = await DB.SQLGetDecimal( SQLdta, 123 );
						res.OnlineCommissionDeducted = !await SQLdta.IsDBNullAsync( 124 ) && SQLdta.GetBoolean( 124 );
						res.FromOwnWebsite = !await SQLdta.IsDBNullAsync( 125 ) && SQLdta.GetBoolean( 125 );
						res.SurveyManualControl = !await SQLdta.IsDBNullAsync( 126 ) && SQLdta.GetBoolean( 126 );
						res.SurveyUploaded = SQLdta.GetBoolean( 127 );
						res.CustomDeposit = SQLdta.GetBoolean( 128 );
						res.ForceLongStayRule = SQLdta.GetBoolean( 129 );
						res.ExcludeCommission = SQLdta.GetBoolean( 130 );
						if(!await SQLdta.IsDBNullAsync( 131 ))
							res.ReservationText3ID = await DB.SQLGetId( SQLdta, 131 );
						res.CurrencyRate = await DB.SQLGetDecimal( SQLdta, 132 );
						res.CurrencyDateTime = await DB.SQLGetDateTime( SQLdta, 133 );
						res.Split_ReservationID = await DB.SQLGetId( SQLdta, 134 );
						res.ChargeConference = !await SQLdta.IsDBNullAsync( 135 ) && SQLdta.GetBoolean( 135 );
						res.KeyCardCreated = !await SQLdta.IsDBNullAsync( 136 ) && SQLdta.GetBoolean( 136 );
						res.ExcludeLocalPricePDF = !await SQLdta.IsDBNullAsync( 137 ) && SQLdta.GetBoolean( 137 );
						res.AutoCancelDate = await SQLdta.IsDBNullAsync( 138 ) ? DateTime.MaxValue : SQLdta.GetDateTime( 138 );
						res.IsAutoCancel = !await SQLdta.IsDBNullAsync( 139 ) && SQLdta.GetBoolean( 139 );
						// A date is computed only when auto-cancel is on and the stored date
						// counts as unset. For example, with ByCreatedDate set and CancelDays 3,
						// the date is DateCreated plus 3 days. Otherwise it is DateArrival minus 3
						// days.
						if(res.IsAutoCancel && AutoCancelReservations.IsAutoCancelDateUnset( res.AutoCancelDate ))
						{
							// The settings load uses the same handler and transaction and happens
							// at most once for the whole result set.
							if(autoCancelSettings == null)
								autoCancelSettings = await AutoCancelReservations.Load( DB, pDBTran );
							var dt = autoCancelSettings.ByCreatedDate
								         ? res.DateCreated.AddDays( autoCancelSettings.CancelDays )
								         : res.DateArrival.AddDays( -autoCancelSettings.CancelDays );
							res.AutoCancelDate = dt;
						}
						res.HasVirtualCardPayment = !await SQLdta.IsDBNullAsync( 140 ) && SQLdta.GetBoolean( 140 );
						res.VirtualCC = !await SQLdta.IsDBNullAsync( 141 ) && SQLdta.GetBoolean( 141 );
						res.CurrencyNumber = await DB.SQLGetId( SQLdta, 142 );
						res.VCCCardNumber = await DB.SQLGetString( SQLdta, 143 );
						res.VCCSeriesCode = await DB.SQLGetString( SQLdta, 144 );
						res.VCCExpireDate = await DB.SQLGetString( SQLdta, 145 );
						res.VCCChargeStartDate = await DB.SQLGetDateTime( SQLdta, 146 );
						res.VCCChargeEndDate = await DB.SQLGetDateTime( SQLdta, 147 );
						res.VCCMaxAmount = await DB.SQLGetDecimal( SQLdta, 148 );
						res.VCCChargedAmount = await DB.SQLGetDecimal( SQLdta, 149 );
						res.ExcludeForeignPricePDF = !await SQLdta.IsDBNullAsync( 150 ) && SQLdta.GetBoolean( 150 );
						res.CorrespondenceSentTotal = await DB.SQLGetId( SQLdta, 151 );
						res.CCSeriesCode = await DB.SQLGetString( SQLdta, 152 );
						res.CardType = await DB.SQLGetString( SQLdta, 153 );
						res.VCCDoNotRetry = !await SQLdta.IsDBNullAsync( 155 ) && SQLdta.GetBoolean( 155 );
						res.VFMSBookingNumber = await DB.SQLGetString( SQLdta, 156 );
						res.VFMSReceiptNumber = await DB.SQLGetString( SQLdta, 157 );
						res.IsBookedByAutoCancelEligible = await DB.SQLGetBoolean( SQLdta, 158 );

						// Check for null values
						if(res.ReservationStatusID <= 0)
							res.ReservationStatusID = 0;

						// Check for empty arrival/departure times
						if(SdlCache.ActiveVenue != null)
						{
							if(res.IsConfRoom)
							{
								if(res.ETA == null || res.ETA == "")
									res.ETA = SdlCache.ActiveVenue.CMSTimeArrive;
								if(res.ETD == null || res.ETD == "")
									res.ETD = SdlCache.ActiveVenue.CMSTimeDepart;
								if(res.StartTime == null || res.StartTime == "")
									res.StartTime = SdlCache.ActiveVenue.CMSTimeArrive;
								if(res.EndTime == null || res.EndTime == "")
									res.EndTime = SdlCache.ActiveVenue.CMSTimeDepart;
							}
							else
							{
								if(res.ETA == null || res.ETA == "")
									res.ETA = SdlCache.ActiveVenue.TimeArrive;
								if(res.ETD == null || res.ETD == "")
									res.ETD = SdlCache.ActiveVenue.TimeDepart;
								if(res.StartTime == null || res.StartTime == "")
									res.StartTime = SdlCache.ActiveVenue.TimeArrive;
								if(res.EndTime == null || res.EndTime == "")
									res.EndTime = SdlCache.ActiveVenue.TimeDepart;
							}
							res.Saved = true;
						}

						//keep copy of this object for later comparison
						res.OriginalClass = res.Clone();

						// Rows are added in reader order, so the list keeps the query's ORDER BY.
						resers.Add( res );
					}
				}
			}
			catch(Exception e)
			{
				// The error is logged under the active venue's ID, and the bare throw keeps the
				// original stack trace for the caller.
				CustomLogger.CreateLog( SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", e );
				throw;
			}
			finally
			{
				// Only a handler created by this method is disposed. A caller's handler and
				// transaction are left open for further use.
				if(doDispose)
					DB?.Dispose();
			}

			// Also returns an empty list when the query matched no rows.
			return resers;
		}
	}
}
