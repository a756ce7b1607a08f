/*
 * Works out a reservation's deposit and saves reservations with follow-up work.
 * CalculateAndSaveNewReserDepositValues first drops reservations that should get no deposit. For
 * the rest it multiplies the chargeable amount by a percentage and sets a due date, either from
 * venue settings or from saved custom values. It writes the results onto the model and persists
 * them. SaveWithChecks can validate first, then loads the stored reservation before saving so that
 * background work can compare the old and new state. SaveCancelledReservation sets the auto-cancel
 * date before an unchecked save, and the Save overloads all go through doSave.
 */
#region Using Directives

using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Data.Common;
using System.Threading.Tasks;

#endregion

namespace BelraBex
{
	public partial class SdhReservation
	{
		public static async Task<SdhReservationModel> CalculateAndSaveNewReserDepositValues(SdhReservationModel pRes
			, bool pForceRecalc = false, bool pRecalcAmountOnly = false)
		{
			DateTime dueDate = Methods.GetCurrentDate();
			float pPerc = 0;
			decimal depositAmnt = decimal.Zero;

			DateTime firstAccomDateCreated = Methods.GetCurrentDate();
			var activeVenue = GarletorCache.ActiveVenueFromDB;
			
			// Each early return below hands back pRes unchanged and persists nothing.
			if (pRes.ReservationID <= 0)
			{
				return pRes;
			}

			if ((pRes.ReservationStatusID == 3 || pRes.ReservationStatusID == 4))    // exclude cancelled or deleted reservations
			{
				return pRes;
			}

			if (pRes.IsConference == true)      // don't do conferences
			{
				return pRes;
			}

			// A saved custom deposit is left alone unless pRecalcAmountOnly is set. In that case
			// its saved percentage, date and day settings are reused and only the amount is
			// recomputed.
			if (pRes.CustomDeposit == true && pRecalcAmountOnly == false)       // this is a saved custom value
			{
				return pRes;
			}

			// Skips charge-master folios whose own ID differs from the group folio. The group's
			// master reservation, whose ID equals GroupReservationFolio, still gets a deposit.
			if ((pRes.GroupReservationFolio > 0 && pRes.ChargeMaster == true
					&& pRes.ReservationID != pRes.GroupReservationFolio)) // folios belonging to a group reservation
			{
				return pRes;
			}

			// pForceRecalc bypasses the venue's automation setting. Because of short-circuiting,
			// AutomateTransactions is not called at all when forcing.
			if (pForceRecalc == false && await SdlVenueInfo.AutomateTransactions(pRes, false) != AutomateTransConsts.On)
			{
				return pRes;
			}

			pPerc = (pRecalcAmountOnly == true && pRes.CustomDeposit == true) ? pRes.DepositPercentage : GetDepositPerc(pRes.OtherAccID, pRes.IsConference);

			if (pPerc <= 0)     // no deposit percentage
			{
				return pRes;
			}

			var results = await CalculateDepositAmount1(pRes.ReservationID, activeVenue.DepositAccomOnly, !activeVenue.DepositLessComm);
			
			decimal amount = results.Amount;
			firstAccomDateCreated = results.FirstAccomDateCreated;

			// The float percentage is converted to decimal through its string form. If parsing
			// fails, the percentage stays 0, so the deposit is zero and the next check returns.
			// Example: amount 2000 and pPerc 25 give 2000 * 0.25 = 500.
			decimal.TryParse(pPerc.ToString(), out var pDecimalPercentage);
			depositAmnt = (amount * (pDecimalPercentage / 100.0m));
			if (depositAmnt <= decimal.Zero)        // insufficent charges to calculate deposit
			{
				return pRes;
			}

			int venDepositDays;
			int venDepositDateType;

			// A custom recalculation keeps the saved due date, day count and date type, so only
			// the amount changes.
			if (pRecalcAmountOnly == true && pRes.CustomDeposit == true)
			{
				dueDate = pRes.DepositDate;
				venDepositDays = pRes.DepositNoDays;
				venDepositDateType = pRes.DepositDateType;
			}
			else
			{
				// Math.Abs discards the sign of DepositDue, so the date type alone sets the
				// direction. Example: DepositDue 7 with arrival on the 20th gives a due date of
				// the 13th. With creation on the 1st it gives the 8th.
				venDepositDays = Math.Abs(activeVenue.DepositDue);
				venDepositDateType = activeVenue.DepositDateType;

				switch ((DepositDateType)activeVenue.DepositDateType)
				{
					case DepositDateType.DateCreated:
						dueDate = pRes.DateCreated.AddDays(venDepositDays);
						break;

					case DepositDateType.FirstDayofStay:
						dueDate = firstAccomDateCreated.AddDays(venDepositDays);
						break;

					case DepositDateType.ArrivalDate:
					// Unrecognised date types fall back to counting back from arrival.
					default:
						dueDate = pRes.DateArrival.AddDays(-venDepositDays);
						break;
				}
			}

			// update reservation
			var depositValues = new ReservationDepositValues
			{
				ReservationID = pRes.ReservationID,
				DepositDate = dueDate,
				DepositPercentage = pPerc,
				DepositAmount = depositAmnt,
				CustomDeposit = (pRecalcAmountOnly == true && pRes.CustomDeposit == true),
				VenueID = activeVenue.VenueID,
				DepositDateType = venDepositDateType, 
				DepositNoDays = venDepositDays
			};

			// The model gets the same values that are saved. CustomDeposit is cleared to false
			// unless this was a custom recalculation.
			pRes.DepositDate = depositValues.DepositDate;
			pRes.DepositPercentage = depositValues.DepositPercentage;
			pRes.DepositAmount = depositValues.DepositAmount;
			pRes.CustomDeposit = depositValues.CustomDeposit;

			await SaveDepositValues(depositValues);

			return pRes;
		}

		public static async Task<ResponseStruct> SaveCancelledReservation(SdhReservationModel pRes, int pActiveUserID)
		{
			// Only active reservations flagged for auto-cancel get a date. By creation date it
			// adds CancelDays; otherwise it subtracts them from arrival.
			if (pRes.IsActive && pRes.IsAutoCancel)
			{
				var autoCancelModel = await AutoCancelReservations.Load(null, null);
				
				//Save the auto cancel value and pass it to the save so that the audit doesnt say its being deactivated
				var autoCancelDate = autoCancelModel.ByCreatedDate
					? pRes.DateCreated.AddDays(autoCancelModel.CancelDays)
					: pRes.DateArrival.AddDays(-autoCancelModel.CancelDays);
				pRes.AutoCancelDate = autoCancelDate;
			}
			// Passes false for doChecks, so validation is skipped for this save.
			return await SaveWithChecks(pRes, pActiveUserID, false);
		}

		public static async Task<ResponseStruct> SaveWithChecks(SdhReservationModel pRes, int pActiveUserID, bool doChecks= true, bool pDoAutomatedEntries = true)
		{
			ResponseStruct allChecksResp = new ResponseStruct() {CaptionText = "", MessageText = ""};
			// When checks pass, their caption and message are carried into the success response,
			// so warnings still reach the caller.
			if (doChecks)
			{
				allChecksResp = await DoAllChecks(pRes);
				if (allChecksResp.Result == false)
				{
					return allChecksResp;
				}
			}

			// The stored version is read before Save overwrites it. Post-save automation needs the
			// previous state, such as the old departure date.
			var DBReservation = await SdhReservation.Load(pRes.ReservationID, (IDatabase)null, (DbTransaction)null);

			pRes = await SdhReservation.Save(pModel: pRes, pActiveUserID: pActiveUserID, DB: null, pDBTran: null);

			if (pRes.Saved == true)
			{
				// Not awaited: the response returns while correspondence, logging and reporting
				// may still be running.
				startPostSaveAutomation(DBReservation, pRes, pActiveUserID, pDoAutomatedEntries);
				return new ResponseStruct()
				{
					Result = true,
					ID = pRes.ReservationID,
					CaptionText = allChecksResp.CaptionText,
					MessageText = allChecksResp.MessageText
				};
			}
			else
			{
				return new ResponseStruct()
				{
					Result = false,
					MessageText = "Reservation Save Failed"
				};
			}
		}

		private static void startPostSaveAutomation(SdhReservationModel pDBReservation, SdhReservationModel pRes, int pActiveUserID, bool pDoAutomatedEntries)
		{
			// Runs as fire-and-forget, so any exception is caught and logged here because none
			// would reach the caller. The order is correspondence, then activity logs, then the
			// Booking.com update, which is attempted only with an internet connection.
			Task.Run(async () =>
			{
				try
				{
                    if (pDoAutomatedEntries == true)
                    {
                        await AutomateWebCorrespondence.DoAutomatedCorrespondence(AutomatedCorrespondenceType.CreateReservation, pDBReservation, pRes, null);
                    }

                    var activityLogs = await GetActivityLogs(pDBReservation, pRes);
                    if (activityLogs != null && activityLogs.Count > 0)
                    {
                        for (int i = 0; i < activityLogs.Count; i++)
                        {
                            await SdlActivityLog.AddActivity(activityLogs[i], ActivityCategory.Reservation, pRes.ReservationID, pActiveUserID);
                        }
                    }

					if (Utils.IsConnectedToInternet())
					{
						// The update uses pDBReservation.DateDeparture, the departure as stored
						// before this save.
						if ((await CanReportToBookingCom(pRes, BookingComReportType.Update, pDBReservation.DateDeparture)))
						{
							await ReportToBookingCom(pRes, BookingComReportType.Update, false, pDBReservation.DateDeparture);
						}
					}
				}
				catch (Exception ex)
				{
					CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CreateReservation, "", ex, false, LordaliaLogCategory.Exception);
				}
			});
		}

		public static async Task<SdhReservationModel> Save(SdhReservationModel pModel, int pActiveUserID, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			return await doSave(pModel, pActiveUserID, DB: DB, pDBTran: pDBTran);
		}

		/// <summary>
		/// Same as Save but forwards pDoGroupFolioSave; SaveQuoteRes likewise forwards
		/// pSkipActivityLog. Both leave doSave's other options at their defaults.
		/// </summary>
		public static async Task<SdhReservationModel> SaveMasterRoom(SdhReservationModel pModel, int pActiveUserID, bool pDoGroupFolioSave, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			return await doSave(pModel, pActiveUserID, pDoGroupFolioSave: pDoGroupFolioSave, DB: DB, pDBTran: pDBTran);
		}

		public static async Task<SdhReservationModel> SaveQuoteRes(SdhReservationModel pModel, int pActiveUserID, bool pSkipActivityLog, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			return await doSave(pModel, pActiveUserID, pSkipActivityLog: pSkipActivityLog, DB: DB, pDBTran: pDBTran);
		}
	}
}
