/*
 * Builds charge transactions for products, single reservations, quotes, whole groups and
 * conferences, and fills in accommodation transactions for active reservations that have none.
 * Each entry point copies reservation or quote data into a ChargeInfo and passes it to genTrans.
 * The invoice paths then multiply amounts by quantity, add levy transactions and add a commission
 * payment. Group charging walks every room booking and bills it to the room, the master or the
 * conference, depending on flags. Instance fields carry state between calls: ChargeProduct returns
 * whatever mTrans holds after genTrans, and ChargeQuote leaves mQuoteID set.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

#endregion

namespace BelraBex
{
	public partial class SdhTransactionGenerate
	{
		#region Private Fields

		/// <summary>
		/// Set only by the boolean constructor; the other constructors leave it false.
		/// </summary>
		private bool mFromDayEnd;

		private List<SdhTransactionModel> mTrans;

		private SdhCustomRateModel mCustomRate;
		private SdhMonthRatesModel mMonthRates;

		private List<RateLevyInfo> mLevies;
		/// <summary>
		/// Public, unlike the other lists, so callers outside this class can read or replace it.
		/// </summary>
		public List<SdhTransactionModel> mChargeTransactions;
		private List<SdhTransactionModel> mLevyTrans;

		private bool mIsQuote;
		private bool mIsChargeMonthlyRate;
		/// <summary>
		/// A value of -1 means no rate name has been chosen yet. The same convention applies to the
		/// -1 ids below.
		/// </summary>
		private int mRateNameID = -1;

		private string mPOSTerminalID = string.Empty;
		private string mTerminalID = string.Empty;

		/// <summary>
		/// Stays -1 until ChargeQuote stores the quote being charged, and then it remains set on
		/// this instance.
		/// </summary>
		private int mQuoteID = -1;
		private int mOriginalResID = -1;
		private List<checkLevyGenerated> mCheckLevyGenerated = new List<checkLevyGenerated>();
		private int mOriginalResIDForLevy = -1;

		/// <summary>
		/// Instance-level cache. ChargeReservationForInvoice does not use it; it passes its own
		/// fresh local dictionary to GenerateLevyTrans on each call.
		/// </summary>
		Dictionary<string, BuyerInvoiceType> mBuyerInvoiceTypeCache = new Dictionary<string, BuyerInvoiceType>();

		#endregion


		#region Constructors

		public SdhTransactionGenerate()
		{
			mFromDayEnd = false;
			mQuoteID = -1;
		}

		/// <summary>
		/// Stores the active terminal id in mTerminalID. mPOSTerminalID stays empty.
		/// </summary>
		public SdhTransactionGenerate(string pAciveTerminalID)
		{
			mTerminalID = pAciveTerminalID;
			mFromDayEnd = false;
			mQuoteID = -1;
		}

		public SdhTransactionGenerate(bool pFromDayEnd)
		{
			mFromDayEnd = pFromDayEnd;
			mQuoteID = -1;
		}

		#endregion


		#region Charge

		public async Task<List<SdhTransactionModel>> ChargeProduct(ChargeInfo pChargeInfo)
		{
			// Cleared first so that a list left by an earlier call on this instance is not
			// returned unless genTrans fills mTrans again.
			mTrans = null;
			ChargeInfo charge = pChargeInfo;
			// Don't save transactions in db
			charge.DoSave = false;
			charge.IsQuote = false;
			// Uses the five-argument genTrans overload, keyed by the charge's effective date. Its
			// return value is ignored and the result is read from mTrans.
			await genTrans(charge, pChargeInfo.EffectiveDate, false, 0, pChargeInfo.IsMainCategory);
			return mTrans;
		}

		public async Task<List<SdhTransactionModel>> ChargeReservation(SdhReservationModel pRes, bool pDoSave, int pRateNameID, int pActiveUserID, bool pCheckTranExist, bool pIsMainCategory = true, bool pNoLongStay = false)
		{
			// A conference room, or a room whose conference is charged (ConfResID > 0 and
			// ChargeConference), is billed to the conference reservation. Otherwise it is billed
			// to itself. Example: a room with ConfResID 40 and ChargeConference true is charged to
			// reservation 40.
			ChargeInfo charge = new ChargeInfo
			{
				ChargeTo_AccountID = pRes.AgentID,
				ChargeTo_ReservationID = (pRes.IsConfRoom || (pRes.ConfResID > 0 && pRes.ChargeConference) ? pRes.ConfResID : pRes.ReservationID),
				Original_ReservationID = pRes.ReservationID,
				ProductID = pRes.ProductID,
				RateNameID = pRateNameID,
				Adults = (int)pRes.Adults,
				Child1 = pRes.Child1,
				Child2 = pRes.Child2,
				Child3 = pRes.Child3,
				ConfResID = pRes.ConfResID,
				ChargeConference = pRes.ChargeConference,
				CustomRateID = pRes.CustomRateID,
				DateArrival = pRes.DateArrival,
				DateDeparture = pRes.DateDeparture,
				IsConfRoom = pRes.IsConfRoom,
				IsTempStorage = pRes.IsTempStorage,
				DoSave = pDoSave,
				IsQuote = false,
				ReservationRates = pRes.ReservationRates,
				CategoryID = -1,
				IsMainCategory = pIsMainCategory,
				ApplyExchangeRate = (pRes.CurrencyNumber > 0 && pRes.CurrencyRate != 0 && !string.IsNullOrEmpty(pRes.WebResNumber)),
				ExchangeRate = pRes.CurrencyRate
			};
			// The exchange rate is applied only when a currency number is set, the rate is
			// non-zero and a web reservation number exists.
			return await genTrans(charge, pActiveUserID, pCheckTranExist, pNoLongStay);
		}


		/// <summary>
		/// Charges each accommodation product of the quote separately and concatenates the results.
		/// Nothing is saved, because DoSave is false and IsQuote is true.
		/// </summary>
		public async Task<List<SdhTransactionModel>> ChargeQuote(SdhQuoteModel pQuote, int pActiveUserID)
		{
			mQuoteID = pQuote.QuoteID;
			List<SdhTransactionModel> trans = new List<SdhTransactionModel>();
			foreach (var product in pQuote.AccProducts)
			{
				// Conference products use their own rate name and custom rate. All other products
				// use the quote-level ones. Original_ReservationID holds the product id here, not
				// a reservation id.
				ChargeInfo charge = new ChargeInfo
				{
					ChargeTo_AccountID = pQuote.OtherAccID,
					ChargeTo_ReservationID = pQuote.QuoteID,
					Original_ReservationID = product.ProductID,
					ProductID = product.ProductID,
					RateNameID = SdhProduct.IsConference(product.ProductID) ? product.RateNameID : pQuote.RateNameID,
					Adults = (int)product.Adults,
					Child1 = product.Child1,
					Child2 = product.Child2,
					Child3 = product.Child3,
					ConfResID = -1,
					CustomRateID = SdhProduct.IsConference(product.ProductID) ? product.CustomRateNameID : pQuote.CustomRateID,
					DateArrival = product.ArrivalDate,
					DateDeparture = product.DepartureDate,
					IsConfRoom = SdhProduct.IsConference(product.ProductID),
					IsTempStorage = false,
					DoSave = false,
					IsQuote = true,
					ForceLongStayRule = false,
					ReservationRates = product.ReservationRates,
					CategoryID = -1,
					IsMainCategory = true,
				};

				// Add rates
				trans.AddRange(await genTrans(charge, pActiveUserID, true, false));
			}
			return trans;
		}

		/// <summary>
		/// Returns unsaved, invoice-ready transactions. Amounts become line totals, levies are
		/// split out and a commission payment may be appended.
		/// </summary>
		public async Task<List<SdhTransactionModel>> ChargeReservationForInvoice(SdhReservationModel pRes, BillAccount pSelectedBillAccount, int pActiveUserID, DateTime pOriginalDateArrival, bool pIsMainCategory)
		{
			if (pRes.IsConference)
			{
				// pRes is the master conference. Check all the rooms in the conference
				return await chargeGroup(pRes, pRes.ChargeMaster, false, true, pActiveUserID, pOriginalDateArrival, pIsMainCategory);
			}
			else
			{
				// This is bill for single room or just for a conference (owner bill without rooming list: ConfFolio > pRes.ReservationID)
				if (pRes.GroupReservationFolio > 0 && pRes.ChargeMaster)
				{
					// A group member asked for the master bill is swapped for the loaded master
					// reservation, so chargeGroup always starts from the group folio.
					if (pRes.ReservationID != pRes.GroupReservationFolio)
					{
						pRes = await SdhReservation.Load(pRes.GroupReservationFolio);
					}

					return await chargeGroup(pRes, pRes.ChargeMaster, false, true, pActiveUserID, pOriginalDateArrival, pIsMainCategory);
				}

				ChargeInfo charge = new ChargeInfo
				{
					ChargeTo_AccountID = pRes.AgentID,
					ChargeTo_ReservationID = (pRes.IsConfRoom ? pRes.ConfResID : pRes.ReservationID),
					Original_ReservationID = pRes.ReservationID,
					ProductID = pRes.ProductID,
					RateNameID = pRes.RateNameID,
					Adults = (int)pRes.Adults,
					Child1 = pRes.Child1,
					Child2 = pRes.Child2,
					Child3 = pRes.Child3,
					ConfResID = pRes.ConfResID,
					CustomRateID = pRes.CustomRateID,
					DateArrival = pRes.DateArrival,
					DateDeparture = pRes.DateDeparture,
					IsConfRoom = pRes.IsConfRoom,
					IsTempStorage = pRes.IsTempStorage,
					DoSave = false,
					IsQuote = false,
					ForceLongStayRule = pRes.ForceLongStayRule,
					ReservationRates = pRes.ReservationRates,
					CategoryID = -1,
					IsMainCategory = pIsMainCategory
				};
				

				// Existence checking and the long-stay suppression flag are both off, so every
				// charge is regenerated for the bill.
				List<SdhTransactionModel> trans = await genTrans(charge, pActiveUserID, false, false);
				if (trans != null)
				{
					for (int x = 0; x < trans.Count; x++)
					{
						// Converts per-unit values into line totals. Example: Amount 120 with
						// Quantity 3 becomes 360. Tax1 is scaled the same way.
						trans[x].Tax1 = trans[x].Tax1 * trans[x].Quantity;
						trans[x].Amount = trans[x].Amount * trans[x].Quantity;
					}

					// The count is captured before the loop. Levy transactions appended to trans
					// during the loop are therefore not sent through levy generation themselves.
					int transCount = trans.Count;
					Dictionary<string, BuyerInvoiceType> buyerInvoiceTypeCache = new Dictionary<string, BuyerInvoiceType>();
					for (int i = 0; i < transCount; i++)
					{
						decimal amountInclinTax = 0;
						decimal taxAmount = 0;

						// Receives the levy-inclusive amount and the tax through the ref
						// arguments. These values replace the line's Amount and Tax1 below.
						var levyTrans = SdhTransaction.GenerateLevyTrans(trans[i], ref amountInclinTax, ref taxAmount, -1,
							pIsMainCategory, buyerInvoiceTypeCache);

						trans[i].Amount = amountInclinTax;
						trans[i].Tax1 = taxAmount;

						if (levyTrans != null)
						{
							foreach (SdhTransactionModel tran in levyTrans)
							{
								// Links each levy to its source line by 1-based position in trans.
								// Example: the levy of the first line gets 1. The levy copies the
								// source line's reservation, account, conference and contact.
								tran.LevySource_TransactionID = i + 1;
								tran.ReservationID = trans[i].ReservationID;
								tran.AccountID = trans[i].AccountID;
								tran.ConfResID = trans[i].ConfResID;
								tran.ContactID = trans[i].ContactID;
								SdhTransaction.AddTranToTranArray(tran, ref trans);
							}
						}
					}
				}

				// Add commission
				if (pRes.OtherAccID > 0 && pRes.OtherAccID == pSelectedBillAccount.AccountID)
				{
					// A commission is added only when the reservation's other account is the
					// account being billed. A zero commission amount is not added.
					SdhTransactionModel commTrans = new SdhTransactionModel(
						GarletorCache.ActiveVenue.VenueID,
						TransactionTypes.Payment);

					commTrans.AccountID = pRes.OtherAccID;
					// SetCommissionValues fills commTrans through ref, and its return value
					// becomes the terminal id.
					commTrans.TerminalID = SdhCommission.SetCommissionValues(ref commTrans, pRes, trans);

					if (commTrans.Amount != 0)
					{
						SdhTransaction.AddTranToTranArray(commTrans, ref trans);
					}
				}
				return trans;
			}
		}

		public async Task<List<SdhTransactionModel>> ChargeGroupReservations(int pGroupID, bool pAllocateMaster, int pActiveUserID, DateTime pOriginalDateArrival, bool pIsMainCategory = true, bool pCheckTranExist = true)
		{
			// Loads the master reservation by group id and charges the group with saving turned
			// on.
			SdhReservationModel res = await SdhReservation.Load(pGroupID);
			return await ChargeGroupReservations1(res, pAllocateMaster, true, pActiveUserID, pOriginalDateArrival, pIsMainCategory, pCheckTranExist);
		}

		/// <summary>
		/// Same as ChargeGroupReservations but with an already loaded master and a caller-chosen
		/// save flag. It never runs the invoice post-processing.
		/// </summary>
		public async Task<List<SdhTransactionModel>> ChargeGroupReservations1(SdhReservationModel pMasterRes, bool pAllocateMaster, bool pDoSave, int pActiveUserID, DateTime pOriginalDateArrival, bool pIsMainCategory, bool pCheckTranExist = true)
		{
			return await chargeGroup(pMasterRes, pAllocateMaster, pDoSave, false, pActiveUserID, pOriginalDateArrival, pIsMainCategory, pCheckTranExist);
		}
		/// <summary>
		/// A single ChargeInfo instance is reused for every room. Each loop iteration must set
		/// every field it depends on, or a value from the previous room carries over.
		/// </summary>
		private async Task<List<SdhTransactionModel>> chargeGroup(SdhReservationModel pMasterRes, bool pAllocateMaster, bool pDoSave, bool pForInvoice, int pActiveUserID, DateTime pOriginalDateArrival, bool pIsMainCategory, bool pCheckTranExist = true)
		{
			ChargeInfo charge = new ChargeInfo();
			List<SdhTransactionModel> groupTrans = null;
			int tempConfResID = -1;

			//GroupReses is the final list of room bookings (all combines into one)
			var groupRes = new List<ReserInfo>();

			SdhReservationModel confRes = null;
			// When the master charges a conference, the group list is taken from the conference
			// reservation instead of the master.
			if (pMasterRes.ChargeConference && pMasterRes.ConfResID > 0)
			{
				// Only get the group room bookings if you need to
				confRes = await SdhReservation.Load(pMasterRes.ConfResID);
			}

			if (confRes != null)
			{
				groupRes = await getGroupResers(confRes);
			}
			else
			{
				groupRes = await getGroupResers(pMasterRes);
			}

			// Records the ConfResID of the first conference entry in the list. It stays -1 when
			// the list has no conference entry.
			foreach (ReserInfo Res in groupRes)
			{
				if (Res.IsConference)
				{
					tempConfResID = Res.ConfResID;
					break;
				}
			}


			foreach (ReserInfo Res in groupRes)
			{
				charge.Original_ReservationID = Res.ReservationID;
				charge.ProductID = Res.ProductID;
				charge.RateNameID = Res.RateNameID;
				charge.Adults = Res.Adults;
				charge.Child1 = Res.Child1;
				charge.Child2 = Res.Child2;
				charge.Child3 = Res.Child3;
				// Rooms keep their ConfResID only when they are the conference itself or share its
				// ConfResID. Example: with tempConfResID 50, a room with ConfResID 50 keeps 50,
				// while one with ConfResID 72 gets -1.
				if (Res.IsConference || tempConfResID == Res.ConfResID)
				{
					charge.ConfResID = Res.ConfResID;
				}
				else
				{
					charge.ConfResID = -1;
				}
				charge.CustomRateID = Res.CustomRateID;
				charge.DateArrival = Res.DateArrival;
				charge.DateDeparture = Res.DateDeparture;
				charge.IsConfRoom = Res.IsConfRoom;
				charge.IsTempStorage = Res.IsTempStorage;
				charge.DoSave = pDoSave;
				charge.IsQuote = false;
				charge.ReservationRates = Res.ReservationRates;
				charge.CategoryID = -1;
				charge.IsMainCategory = pIsMainCategory;


				// Chooses who pays: the conference when the master charges the conference and
				// allocation to the master is on, otherwise the master when allocating, otherwise
				// each room pays for itself. Long-stay rules come from the conference in the first
				// case and from the master in the other two.
				if (pMasterRes.ChargeConference && pAllocateMaster)
				{
					charge.ChargeTo_AccountID = confRes.AgentID;
					charge.ChargeTo_ReservationID = confRes.ReservationID;
					charge.ForceLongStayRule = confRes.ForceLongStayRule;

					List<SdhTransactionModel> trans = await genTrans(charge, pActiveUserID, pCheckTranExist, false);
					if (pDoSave)
					{
						// When saving, the dates of the generated transactions are checked against
						// the billed reservation's arrival and departure, along with the original
						// arrival date.
						await SdhTransaction.CheckTransactionDatesAsync(
							confRes.ReservationID, 
							confRes.Is24Hours, 
							confRes.IsConfRoom, 
							confRes.IsConference, 
							confRes.DateArrival, 
							confRes.DateDeparture, 
							trans, 
							pActiveUserID, 
							pOriginalDateArrival);
					}
					SdhTransaction.AddTransToTranArray(trans, ref groupTrans);
				}
				else if (pAllocateMaster)
				{
					charge.ChargeTo_AccountID = pMasterRes.AgentID;
					charge.ChargeTo_ReservationID = pMasterRes.ReservationID;
					charge.ForceLongStayRule = pMasterRes.ForceLongStayRule;

					List<SdhTransactionModel> trans = await genTrans(charge, pActiveUserID, pCheckTranExist, false);
					if (pDoSave)
					{
						await SdhTransaction.CheckTransactionDatesAsync(
							pMasterRes.ReservationID,
							pMasterRes.Is24Hours,
							pMasterRes.IsConfRoom,
							pMasterRes.IsConference,
							pMasterRes.DateArrival,
							pMasterRes.DateDeparture,
							trans,
							pActiveUserID,
							pOriginalDateArrival);
					}
					SdhTransaction.AddTransToTranArray(trans, ref groupTrans);
				}
				else
				{
					charge.ChargeTo_AccountID = Res.AgentID;
					charge.ChargeTo_ReservationID = Res.ReservationID;
					charge.ForceLongStayRule = pMasterRes.ForceLongStayRule;

					List<SdhTransactionModel> trans = await genTrans(charge, pActiveUserID, pCheckTranExist, false);
					if (pDoSave)
					{
						await SdhTransaction.CheckTransactionDatesAsync(
							Res.ReservationID,
							Res.Is24Hours,
							Res.IsConfRoom,
							Res.IsConference,
							Res.DateArrival,
							Res.DateDeparture,
							trans,
							pActiveUserID,
							pOriginalDateArrival);
					}
					SdhTransaction.AddTransToTranArray(trans, ref groupTrans);
				}
			}

			// Invoice-only post-processing. Amounts become line totals, as in the single-room
			// path. Unlike that path, the master's commission is not tied to a selected bill
			// account.
			if (pForInvoice && groupTrans != null)
			{
				for (int x = 0; x < groupTrans.Count; x++)
				{
					groupTrans[x].Tax1 = groupTrans[x].Tax1 * groupTrans[x].Quantity;
					groupTrans[x].Amount = groupTrans[x].Amount * groupTrans[x].Quantity;
				}

				// Add commission for master
				if (pMasterRes.OtherAccID > 0)
				{
					SdhTransactionModel commTrans = new SdhTransactionModel(
						GarletorCache.ActiveVenue.VenueID,
						TransactionTypes.Payment);

					commTrans.AccountID = pMasterRes.OtherAccID;
					commTrans.TerminalID = SdhCommission.SetCommissionValues(ref commTrans, pMasterRes, groupTrans);

					if (commTrans.Amount != 0)
					{
						SdhTransaction.AddTranToTranArray(commTrans, ref groupTrans);
					}
				}
			}
			// Can still be null when the group list is empty.
			return groupTrans;
		}

		#endregion


		#region Generate All

		/// <summary>
		/// Charges every active reservation that has no uncancelled accommodation transaction. Each
		/// reservation runs in its own try block, so one failure is logged and makes the result
		/// false while the others are still processed.
		/// </summary>
		public static async Task<bool> GenerateTransForAllResers(int pActiveUserID)
		{
			bool success = true;
			decimal rateperDay = 0;
			// Excludes any reservation that already has a non-cancelled accommodation transaction.
			// Running this again therefore skips reservations charged by an earlier run.
			string lWhere = "WHERE ReservationID NOT IN (" +
							"SELECT ReservationID" +
							"\tFROM SdTransactions WITH (NOLOCK)" +
							"\tWHERE ProductTypeType = " + ((int)ProductTypes.Accommodation).ToString() +
							" AND Cancel_TransactionID IS NULL" +
							") AND IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
			try
			{
				List<SdhReservationModel> reservations = await SdhReservation.LoadResers(lWhere);
				if (reservations.Count > 0)
				{
					foreach (SdhReservationModel res in reservations)
					{
						try
						{
							// A new instance per reservation, so instance fields set while
							// charging one reservation do not affect the next.
							SdhTransactionGenerate genTrans = new SdhTransactionGenerate();

							// Generate extras
							ChargeInfo charge;
							// A reservation with a stored accommodation total is split evenly
							// across its nights. Otherwise it goes through the normal rate-based
							// charging with saving turned on.
							if (res.AccommodationTotal > 0)
							{
								if (SdhRateName.IsPackage(res.RateNameID))
								{
									SdhMonthRatesModel packageExtras = await SdhMonthRates.getPackageExtras(GarletorCache.ActiveVenue.VenueID, res.RateNameID);
									if (packageExtras != null && packageExtras.mRateVals != null)
									{
										// Only extras for the arrival month and year are used.
										List<SdhMonthRatesModel.kRateVals> extras =
											packageExtras.mRateVals.Where(extra => extra.mMonth == res.DateArrival.Month && extra.mYear == res.DateArrival.Year).ToList();


										foreach (SdhMonthRatesModel.kRateVals extra in extras)
										{
											// ApplyExtras can shorten res.DateDeparture in place.
											// The per-day rate computed below then uses the
											// shortened stay.
											await genTrans.ApplyExtras(extra, res);
											charge = new ChargeInfo
											{
												Adults = (int)res.Adults,
												ChargeTo_AccountID = res.AgentID,
												ChargeTo_ReservationID = res.ReservationID,
												Child1 = res.Child1,
												Child2 = res.Child2,
												Child3 = res.Child3,
												CustomRateID = res.CustomRateID,
												DateArrival = res.DateArrival,
												DateDeparture = res.DateDeparture,
												Original_ReservationID = res.ReservationID,
												RateNameID = res.RateNameID,
												ProductID = extra.mProductID,
												DoSave = false,
												CategoryID = extra.mProductTypeID,
												IsMainCategory = false
											};
											List<SdhTransactionModel> trans =
												await genTrans.genTrans(charge, pActiveUserID, true, false);

											// Only non-accommodation lines are saved here, each
											// stored as a line total (Amount times Quantity).
											foreach (SdhTransactionModel T in trans.Where(T => SdhProductType.IsTypeNonAccommodation(SdhProduct.GetProductTypeID(T.ProductID))))
											{
												T.Amount = T.Amount * T.Quantity;

												await SdhTransaction.SaveNew(T, res.AgentID, res.ReservationID, T.ProductID, -1, false, pActiveUserID);
											}
										}
									}
								}

								// Example: a total of 900 over 3 nights gives 300 per night. A
								// stay of zero nights throws DivideByZeroException, which the
								// per-reservation catch logs as a failure.
								rateperDay = res.AccommodationTotal /
										(res.DateDeparture - res.DateArrival).Days;
								genTrans.CreateAndSaveAccomTransactions(res, rateperDay, pActiveUserID);
							}
							else
							{
								await genTrans.ChargeReservation(res, true, res.RateNameID, pActiveUserID, true,
									true, false);
							}
						}
						catch (Exception ex)
						{
							CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Warning, "", ex);

							success = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Warning, "", ex);

				success = false;
			}

			return success;
		}

		/// <summary>
		/// Works only for package rate names that have allocated package rates. It saves one
		/// accommodation transaction for each day on which a matching allocated rate exists.
		/// </summary>
		private async Task ApplyExtras(object extra, SdhReservationModel res)
		{
			if (SdhRateName.IsPackage(res.RateNameID))
			{
				if (res.AllocatedPackageRates.Count > 0)
				{
					// Caps the stay at the number of days in the arrival month. Example: arriving
					// 10 January with a 50-night stay moves departure to 10 February. The change
					// is made on the caller's reservation object.
					if (((res.DateDeparture - res.DateArrival).Days > DateTime.DaysInMonth(res.DateArrival.Year, res.DateArrival.Month)))
					{
						res.DateDeparture = res.DateArrival.AddDays((double)DateTime.DaysInMonth(res.DateArrival.Year, res.DateArrival.Month));
					}

					int j;
					// The loop is inclusive, so the departure day is also looked up.
					for (var date = res.DateArrival; date <= res.DateDeparture; date = date.AddDays(1))
					{
						j = (date.Month - res.DateArrival.Month < 0 ?
							res.DateDeparture.Month + res.DateDeparture.Month - res.DateArrival.Month
							: res.DateArrival.Month - res.DateDeparture.Month);

						// get only the rates for which the package is allocated to
						var rate = res.AllocatedPackageRates[0].RateValues.Find(rateVal => rateVal.mMonth == date.Month && rateVal.mYear == date.Year
																		 && rateVal.mProductID == res.ProductID && rateVal.DayAttribute.IsBetween(DateTime.DaysInMonth(date.Year, date.Month) == date.Day ? 0 : date.Day + 1, ((date - res.DateArrival).Days <=
																			DateTime.DaysInMonth(res.DateArrival.Year, res.DateArrival.Month) ? DateTime.DaysInMonth(date.Year, date.Month) : res.DateArrival.AddMonths(j).Day - 1)));
						if (rate != null)
						{
							decimal rateperDay = rate.mRate;
							SdhTransactionModel tran = new SdhTransactionModel
							{
								Adults = res.Adults,
								Child1 = res.Child1,
								Child2 = res.Child2,
								Child3 = res.Child3,
								ReservationID = res.ReservationID,
								AccountID = res.AgentID,
								Amount = rateperDay,
								DateEffective = date,
								ProductID = res.ProductID,
								RateNameID = rate.mRateNameID,
								PackageID = res.RateNameID,
								Quantity = 1,
								Comments = SdhProduct.GetProduct(res.ProductID).Name
							};

							// Saved under the venue's interface user id, not under the id of the
							// user running the generation.
							SdhTransaction.SaveResTran(ref tran, SdlCache.ActiveVenue.InterfaceUserID);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes one transaction per night, dated arrival plus the night index, each at
		/// rateperDay. The rate type is looked up once from the arrival date and blocks on the
		/// result.
		/// </summary>
		private void CreateAndSaveAccomTransactions(SdhReservationModel res, decimal rateperDay, int pActiveUserID, int pExtraProductID = -1)
		{
			RateTypeConsts rateType = SdhMonthRates.GetRateType(res.ProductID, res.RateNameID, res.DateArrival).Result;

			for (int i = 0; i < (res.DateDeparture - res.DateArrival).Days; i++)
			{
				// Rate name ids of 1 or less are always treated as per-person.
				if (res.RateNameID <= 1)
				{
					rateType = RateTypeConsts.PerPerson;
				}

				SdhTransactionModel tran = null;
				if (rateType == RateTypeConsts.PerRoom)
				{
					// Per-room nights have quantity 1. The rate name falls back to the custom rate
					// when RateNameID is 0 or less.
					tran = new SdhTransactionModel
					{
						Adults = res.Adults,
						Child1 = res.Child1,
						Child2 = res.Child2,
						Child3 = res.Child3,
						ReservationID = res.ReservationID,
						AccountID = res.AgentID,
						Amount = rateperDay,
						DateEffective = res.DateArrival.AddDays(i),
						ProductID = res.ProductID,
						RateNameID = (res.RateNameID > 0 ? res.RateNameID : res.CustomRateID),
						Quantity = 1
					};
				}
				else if (rateType == RateTypeConsts.PerPerson || rateType == RateTypeConsts.PerPerson_Forced)
				{
					// Per-person nights count every guest. Example: 2 adults and 1 Child1 give
					// quantity 3. The rate name falls back to the custom rate when RateNameID is 1
					// or less.
					tran = new SdhTransactionModel
					{
						Adults = res.Adults,
						Child1 = res.Child1,
						Child2 = res.Child2,
						Child3 = res.Child3,
						ReservationID = res.ReservationID,
						AccountID = res.AgentID,
						Amount = rateperDay,
						DateEffective = res.DateArrival.AddDays(i),
						ProductID = res.ProductID,
						RateNameID = (res.RateNameID > 1 ? res.RateNameID : res.CustomRateID),
						Quantity = (short)(res.Adults + res.Child1 + res.Child2 + res.Child3)
					};
				}
				// Package stays also record the package id on each night.
				if (SdhRateName.IsPackage(res.RateNameID))
				{
					tran.PackageID = res.RateNameID;
				}

				SdhTransaction.SaveResTran(ref tran, pActiveUserID);
			}
		}

		#endregion

		#region Debug

		/// <summary>
		/// Charges one room of a group and always saves the result. The bill goes to the master
		/// when the master charges everything or the room is a conference room; otherwise it goes
		/// to the room itself.
		/// </summary>
		public async Task ChargeGroupReservation(SdhReservationModel pMasterRes, SdhReservationModel pRes, int pActiveUserID, DateTime pOriginalDateArrival, bool pIsMainCategory)
		{
			ChargeInfo charge = new ChargeInfo();
			charge.Original_ReservationID = pRes.ReservationID;
			charge.ProductID = pRes.ProductID;
			charge.RateNameID = pRes.RateNameID;
			charge.Adults = (int)pRes.Adults;
			charge.Child1 = pRes.Child1;
			charge.Child2 = pRes.Child2;
			charge.Child3 = pRes.Child3;
			if (pRes.ConfResID > 0)
			{
				charge.ConfResID = pRes.ConfResID;
			}
			else
			{
				charge.ConfResID = -1;
			}
			charge.CustomRateID = pRes.CustomRateID;
			charge.DateArrival = pRes.DateArrival;
			charge.DateDeparture = pRes.DateDeparture;
			charge.IsConfRoom = pRes.IsConfRoom;
			charge.IsTempStorage = pRes.IsTempStorage;
			charge.DoSave = true;
			charge.IsQuote = false;
			charge.ReservationRates = pRes.ReservationRates;
			charge.CategoryID = -1;
			charge.IsMainCategory = pIsMainCategory;


			if (pMasterRes.ChargeMaster || pRes.IsConfRoom)
			{
				charge.ChargeTo_AccountID = pMasterRes.AgentID;
				// Charged to the master's conference only when the master has one and this room's
				// ChargeConference is set.
				charge.ChargeTo_ReservationID = (pMasterRes.ConfResID > 0 && pRes.ChargeConference ? pMasterRes.ConfResID : pMasterRes.ReservationID);
				charge.ForceLongStayRule = pMasterRes.ForceLongStayRule;

				SdhReservationModel confRes = pMasterRes;
				var transactions = await genTrans(charge, pActiveUserID, true, false);
				// Dates are checked against the reservation that receives the charge, which is the
				// master in this branch and the room itself below.
				await SdhTransaction.CheckTransactionDatesAsync(confRes, transactions, pActiveUserID, pOriginalDateArrival);
			}
			else
			{
				charge.ChargeTo_AccountID = pRes.AgentID;
				charge.ChargeTo_ReservationID = (pRes.ConfResID > 0 && pRes.ChargeConference ? pRes.ConfResID : pRes.ReservationID);
				charge.ForceLongStayRule = pMasterRes.ForceLongStayRule;

				SdhReservationModel confRes = pRes;
				var transactions = await genTrans(charge, pActiveUserID, true, false);
				await SdhTransaction.CheckTransactionDatesAsync(confRes, transactions, pActiveUserID, pOriginalDateArrival);
			}
		}

		#endregion

		#region Rooming List

		/// <summary>
		/// Changes the caller's ChargeInfo in place. The charge target is redirected to the
		/// conference using the same rule as the reservation overload, and the main category flag
		/// is forced to true.
		/// </summary>
		public async Task<List<SdhTransactionModel>> ChargeReservation(ChargeInfo pChargeInfo, int pActiveUserID, bool pCheckTranExist, bool pNoLongStay)
		{
			pChargeInfo.ChargeTo_ReservationID = pChargeInfo.IsConfRoom || (pChargeInfo.ConfResID > 0 && pChargeInfo.ChargeConference) ? pChargeInfo.ConfResID : pChargeInfo.ChargeTo_ReservationID;
			pChargeInfo.IsMainCategory = true;
			return await genTrans(pChargeInfo, pActiveUserID, pCheckTranExist, pNoLongStay);
		}

		/// <summary>
		/// Passes the ChargeInfo unchanged to genTrans, with existence checking and long-stay
		/// suppression both off.
		/// </summary>
		public async Task<List<SdhTransactionModel>> GroupRoomingListRatesForDifferentDays(ChargeInfo pChargeInfo, int pActiveUserID)
		{
			return await genTrans(pChargeInfo, pActiveUserID, false, false);
		}

		#endregion
	}
}
