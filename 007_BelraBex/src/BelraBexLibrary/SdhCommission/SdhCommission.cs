/*
 * Works out the commission debit that a reservation owes to its other account (OtherAccID), then
 * saves, updates or cancels that debit. CheckCommissionForReservation decides whether commission
 * applies and calls SetCommissionValues. SetCommissionValues gathers the reservations to cover
 * (group members, conference members or just the one) and sums a negative amount through
 * getDayRateCommissions or getBookingCommissions, both built on getCommissionableAmount. The
 * transaction list is passed by ref through these methods, so new, replaced or reloaded commission
 * rows reach the caller. Database calls take the optional DB and DbTransaction and block on their
 * tasks with Wait or Result.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
	public partial class SdhCommission
	{
		/// <summary>
		/// Cancels each commission transaction of this reservation that is not yet invoiced, using
		/// the fixed comment below. If any was cancelled, the ref list is replaced by a fresh load:
		/// the group folio's transactions when GroupReservationFolio is positive, otherwise the
		/// reservation's own. This keeps cancelled rows out of the caller's list.
		/// </summary>
		private static void removeCommIfExist(ref List<SdhTransactionModel> resTranArray, SdhReservationModel res, int pActiveUserID, 
			IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
		{
			bool commRemoved = false;
			string comment = "Commission reversed due to change in account.";
			if (resTranArray != null)
			{
				for (int i = 0; i < resTranArray.Count; i++)
				{
					// A row belongs to the reservation through OriginalReservationID when that is
					// positive, otherwise through ReservationID. For example, a row posted to
					// group folio 900 with OriginalReservationID 500 matches reservation 500, and
					// so does a row with OriginalReservationID 0 and ReservationID 500.
					if ((resTranArray[i].OriginalReservationID > 0 && resTranArray[i].OriginalReservationID == res.ReservationID) ||
						(resTranArray[i].OriginalReservationID <= 0 && resTranArray[i].ReservationID == res.ReservationID))
					{
						if (resTranArray[i].ExpenseTypeID == (int)ExpenseTypes.Commission  && !SdhTransaction.IsInvoiced(resTranArray[i].TransactionID, DB, pDBTran))
						{
							SdhTransaction.CancelTransaction(resTranArray[i], comment, pActiveUserID, -1, DB, pDBTran).Wait();
							commRemoved = true;
						}
					}
				}	
			}
			if (commRemoved)
			{
				if (res.GroupReservationFolio > 0)
				{
					resTranArray = SdhTransaction.GetResGroupTrans(res.GroupReservationFolio, true, false, DB, pDBTran).Result;
				}
				else
				{
					resTranArray = SdhTransaction.GetResGroupTrans(res.ReservationID, false, false, DB, pDBTran).Result;
				}				
			}
		}

		/// <summary>
		/// Loads the reservation and only its own transactions (group flag false), then runs the
		/// synchronous check on that local list. The list the check may rebuild is not handed back
		/// to the caller.
		/// </summary>
		public static async Task CheckCommissionForReservation(int pResID, int pActiveUserID, 
			IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
		{
			try
			{

				SdhReservationModel res = await SdhReservation.Load(pResID, DB,pDBTran);
				List<SdhTransactionModel> tranArray = await loadTranArray(res, DB, pDBTran);
				CheckCommissionForReservation(ref tranArray, res, pActiveUserID);
			}
			catch (Exception ex)
			{
				// The error is logged against the active venue and rethrown, so the caller still
				// sees the failure.
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.General);
				throw;
			}
		}

		/// <summary>
		/// Inactive and no-show reservations are left alone. An excluded-commission reservation, or
		/// one with no positive OtherAccID, has its uninvoiced commission cancelled. Otherwise the
		/// commission is recalculated and then either saved as new or updated in place.
		/// </summary>
		public static void CheckCommissionForReservation(ref List<SdhTransactionModel> pTranArray, SdhReservationModel pRes, int pActiveUserID,
			IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
		{
			try
			{				
				
				if (!pRes.IsActive) { return; }
				if (pRes.ReservationStatusID == (int)ReservationStatuses.NoShow) { return; }

				if (pRes.ExcludeCommission)
				{
					removeCommIfExist(ref pTranArray, pRes, pActiveUserID, DB, pDBTran);
				}
				else if (pRes.OtherAccID > 0)
				{
					int pTranID = -1;
					SdhTransactionModel existingCommTran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.TransactionTypes.Debit);
					// Returns the sum of all matching commission rows and sets pTranID and
					// existingCommTran to the last match. The object reused below is therefore the
					// stored transaction when one exists, and the blank debit otherwise.
					decimal existingCommTranAmount = commissionTranExist(pRes, out pTranID, ref existingCommTran, pTranArray);
					#region Check Existing Tran
					// An existing commission is changed only while CommissionRecalc is set, and
					// never once it is paid or on an invoice.
					if (pTranID > 0)
					{
						if (!pRes.CommissionRecalc)
						{
							return;
						}

						if (existingCommTran.CommissionPaid) 
						{ 
							return; 
						}

						if (SdhTransaction.IsOnInvoice(pTranID, DB,pDBTran))
						{
							return;
						}
					}
					else if (string.IsNullOrEmpty(pRes.WebResNumber) && !pRes.CommissionRecalc)
					{
						// When no commission exists yet and there is no web reservation number,
						// the recalc flag is switched on and persisted before the first
						// calculation.
						pRes.CommissionRecalc = true;
						SdhReservation.SetCommissionRecalc(pRes.ReservationID, pRes.CommissionRecalc, DB, pDBTran).Wait();
					}

					// When the venue fixes commission, a web reservation has its flag cleared
					// after this pass. Once its commission row exists, later passes then return at
					// the check above.
					if (pRes.CommissionRecalc && GarletorCache.ActiveVenue.FixCommission && !string.IsNullOrEmpty(pRes.WebResNumber))
					{
						pRes.CommissionRecalc = false;
						SdhReservation.SetCommissionRecalc(pRes.ReservationID, pRes.CommissionRecalc, DB, pDBTran).Wait();
					}

					#endregion
					
					if(pRes.ConfResID > 0)
					{
						existingCommTran.ConfResID = pRes.ConfResID;
					}

					existingCommTran.AccountID = pRes.OtherAccID;

					// Reusing the existing transaction object and reinitializing the amount
					existingCommTran.TerminalID = SetCommissionValues(ref existingCommTran, pRes, pTranArray, DB, pDBTran);
					// A zero result means nothing is commissionable, so existing uninvoiced
					// commission is cancelled and no zero-amount row is written.
					if (existingCommTran.Amount == 0)
					{
						removeCommIfExist(ref pTranArray, pRes, pActiveUserID, DB, pDBTran);
					}
					else
					{
						// The commission amount is negative, so it is flipped to get a positive
						// figure for the tests below.
						decimal rateCommAmount = existingCommTran.Amount * -1;
						bool internetCommExist = SdhAccountRates.GetCommDeducted(pRes.OtherAccID, pRes.RateNameID, DB, pDBTran).Result;
						// With an online deposit, a non-zero commission and the rate's
						// commission-deducted flag set, the commission is dated today instead of
						// the departure date.
						if (pRes.OnlineDepositTotal != 0 && rateCommAmount != 0 & internetCommExist)
						{
							existingCommTran.DateEffective = Methods.GetCurrentDate().Date;
						}
						
						if (pTranID > 0)
						{
							// Both amounts are formatted to two decimals before comparing. For
							// example, -12.301 against a stored -12.30 compares equal, and no
							// update is written.
							if (decimal.Parse(existingCommTran.Amount.ToString("0.00")) != decimal.Parse(existingCommTranAmount.ToString("0.00")))
							{
								existingCommTran = SdhTransaction.UpdateCommissionAmount(existingCommTran, pActiveUserID,DB,pDBTran).Result;
							}
						}
						else
						{
							existingCommTran = SdhTransaction.SaveResTran(existingCommTran, pActiveUserID, true, DB, pDBTran).Result;                            
						}

						// Posts a credit of payment type 12 for OnlineDepositTotal, dated at
						// departure. InternetCCExist prevents a second one for the same
						// reservation and account, including one added in an earlier pass.
						if (pRes.OnlineDepositTotal != 0 && rateCommAmount != 0 && internetCommExist && !InternetCCExist(pTranArray, pRes.ReservationID, pRes.OtherAccID))
						{
							SdhTransactionModel internetCC = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.TransactionTypes.Credit)
							{
								PaymentTypeID = 12,
								ReservationID = pRes.ReservationID,
								AccountID = pRes.OtherAccID,
								UserID = pRes.UserID,
								Comments = SdlPaymentType.GetPaymentTypeDescription(12) + " on Folio: " + pRes.ReservationID.ToString(),
								Amount = pRes.OnlineDepositTotal,
								DateEffective = pRes.DateDeparture
							};
                            SdhTransaction.AddTranToTranArray(SdhTransaction.SaveResTran(internetCC, pActiveUserID, false, DB, pDBTran).Result, ref pTranArray);
						}
						// Keeps the in-memory list in step with the database: the first matching
						// commission row is replaced by the updated one, or the new row is
						// appended.
						if (pTranArray != null)
						{
							if (pTranID > 0)
							{
								for (int i = 0; i < pTranArray.Count; i++)
								{
									if (pTranArray[i].ExpenseTypeID == (int)ExpenseTypes.Commission)
									{
										if ((pTranArray[i].OriginalReservationID > 0 && pTranArray[i].OriginalReservationID == pRes.ReservationID) ||
											(pTranArray[i].OriginalReservationID <= 0 && pTranArray[i].ReservationID == pRes.ReservationID))
										{
											pTranArray[i] = existingCommTran;
											break;
										}
									}
								}
							}
							else
							{
								SdhTransaction.AddTranToTranArray(existingCommTran, ref pTranArray);
							}
						}
					}
				}
				else
				{
					removeCommIfExist(ref pTranArray, pRes, pActiveUserID, DB, pDBTran);
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.General);
				throw;
			}
		}

        /// <summary>
        /// Returns true when any row has payment type 12 with this reservation and account. A null
        /// or empty list gives false.
        /// </summary>
        private static bool InternetCCExist(List<SdhTransactionModel> pTranArray, int pResID, int pAccID)
        {
            if (pTranArray != null)
            {
                for (int i = 0; i < pTranArray.Count; i++)
                {
                    if (pTranArray[i].PaymentTypeID == 12 && pTranArray[i].ReservationID == pResID && pTranArray[i].AccountID == pAccID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static async Task<List<SdhTransactionModel>> loadTranArray(SdhReservationModel pRes, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
		{
			return await SdhTransaction.GetResGroupTrans(pRes.ReservationID, false, false, DB, pDBTran);
		}

		/// <summary>
		/// For a charge-master group reservation, every commission row in the list counts;
		/// otherwise rows are matched by OriginalReservationID or ReservationID. Amounts are summed
		/// and the last match wins for pTran and transactionID. For example, rows of -10 and -5
		/// return -15 with the second row's ID. With no match it returns 0 and ID -1, and pTran is
		/// untouched.
		/// </summary>
		public static decimal commissionTranExist(SdhReservationModel res, out int transactionID,ref SdhTransactionModel pTran, List<SdhTransactionModel> tranArray)
		{
			decimal comm = 0;
			transactionID = -1;
			
            if (tranArray != null)
			{
				for (int i = 0; i < tranArray.Count; i++)
				{
					if (tranArray[i].ExpenseTypeID == (int)ExpenseTypes.Commission)
					{
						if (res.ChargeMaster && res.GroupReservationFolio > 0)
						{
							pTran = tranArray[i];
							comm += tranArray[i].Amount;
							transactionID = tranArray[i].TransactionID;
						}
						else if ((tranArray[i].OriginalReservationID > 0 && tranArray[i].OriginalReservationID == res.ReservationID) ||
							(tranArray[i].OriginalReservationID <= 0 && tranArray[i].ReservationID == res.ReservationID))
						{
							pTran = tranArray[i];
							comm += tranArray[i].Amount;
							transactionID = tranArray[i].TransactionID;
						}
					}
				}
			}
			return comm;
		}

		/// <summary>
		/// Computes a commission amount without saving. A quote uses its quote transactions and
		/// sets the account; otherwise the group folio's transactions are loaded, with the group
		/// flag true only when the folio is positive.
		/// </summary>
		public static async Task<decimal> SetCommissionValues(int pQuoteID, SdhReservationModel pRes)
		{
			try
			{

				SdhTransactionModel pTran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.TransactionTypes.Credit);
				SdhReservationModel res = pRes;
				List<SdhTransactionModel> tranArray = new List<SdhTransactionModel>();
				if (pQuoteID > 0)
				{
					pTran.AccountID = res.OtherAccID;
					tranArray = await SdhTransaction.GetQuoteTransactions(pQuoteID);
				}
				else
				{
					tranArray = await SdhTransaction.GetResGroupTrans(res.GroupReservationFolio, (res.GroupReservationFolio > 0));
				}
				SetCommissionValues(ref pTran, res, tranArray);
				return pTran.Amount != 0 ? pTran.Amount : 0;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.General);
				throw;
			}
		}

		/// <summary>
		/// Returns zero unless both the account and the commission expense type are taxable. Only
		/// the first commission tax is used, only if it is active, with quantity 1.
		/// </summary>
		public static decimal GetQuoteCommissionTaxAmount(decimal pAmount, SdhReservationModel pRes)
		{
			bool accTaxable = GarletorAccount.IsTaxable(pRes.OtherAccID);
			SdlExpenseTypeModel exp = SdlExpenseType.GetExpenseType((int)ExpenseTypes.Commission);
			if (!accTaxable || !exp.IsTaxable) { return 0; }

			List<TaxInfo> taxes = SdhTaxes.GetExpenseTaxInfos((int)ExpenseTypes.Commission);
			if (taxes != null && taxes.Count > 0)
			{
				if (taxes[0].mIsActive)
				{
					string taxLabel = "";
					bool IsLongStay;
					return SdhTransaction.CalcTax(pAmount, taxes[0].mTaxID, pRes.RateNameID, out IsLongStay, ref taxLabel, 1);
				}
			}
			return 0;
		}

		/// <summary>
		/// Resets amount and tax, then accumulates commission into pTran for each covered
		/// reservation. Tax is applied from the commission tax list, and the date, comment, folio
		/// and expense type are filled in. The returned terminal ID comes from the last helper call
		/// that ran.
		/// </summary>
		public static string SetCommissionValues(ref SdhTransactionModel pTran, SdhReservationModel pRes, 
			List<SdhTransactionModel> pTranArray, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
		{
			try
			{
				string pTerminalID = "";
				SdlExpenseTypeModel expense = SdlExpenseType.GetExpenseType((int)ExpenseTypes.Commission);
				pTran.Amount = 0;
				pTran.Tax1 = 0;
				pTran.Tax1ID = -1;
				pTran.Tax1Perc = 0;
				if (pRes.OtherAccID > 0)
				{
					bool accountTaxable = GarletorAccount.IsTaxable(pRes.OtherAccID);

					List<SdhReservationModel> mReservations = new List<SdhReservationModel>();
					List<SdhTransactionModel> mTranArray = new List<SdhTransactionModel>();

					bool IsGroupRes = (pRes.GroupReservationFolio > 0);
					// A charge-master group covers every group reservation and a conference covers
					// its conference reservations; anything else covers only itself.
					if (IsGroupRes && pRes.ChargeMaster)
					{
						mReservations = SdhGroupReservation.GetGroupResers(pRes.GroupReservationFolio, DB, pDBTran).Result;
					}
					else if (pRes.IsConference)
					{
						mReservations = SdhReservation.GetConfResers(pRes.ConfResID, true).Result;
					}
					else
					{
						mReservations.Add(pRes);
					}
					mTranArray = pTranArray;
					foreach (SdhReservationModel R in mReservations)
					{
						// For a charge master (non-conference, or with ConfResID not negative)
						// every collected reservation is counted; otherwise only pRes itself.
						if ((pRes.ChargeMaster && (!pRes.IsConference || pRes.ConfResID >= 0))
							|| R.ReservationID == pRes.ReservationID)
						{
							if (R.ConfResID != R.ReservationID) // don't calculate conf master
							{
								if (pTranArray != null && pTranArray.Count > 0)
								{
									if (IsGroupRes)
									{
										// In a group, each member is limited to rows whose
										// OriginalReservationID is its own, so no charge is
										// counted twice.
										mTranArray = pTranArray.Where(t => t.OriginalReservationID == R.ReservationID).ToList();
									}
									else
									{
										mTranArray = pTranArray;
									}
								}
								// With per-day rates, commission is worked out day by day using
								// each day's rate name; otherwise it is worked out once over the
								// whole booking.
								if (R.ReservationRates != null && R.ReservationRates.Count > 0)
								{
									getDayRateCommissions(R, mTranArray, accountTaxable, out pTerminalID, ref pTran, DB, pDBTran);
								}
								else
								{
									getBookingCommissions(R, mTranArray, accountTaxable, out pTerminalID, ref pTran, DB, pDBTran);
								}
							}
						}

					}
					if (pTran.Amount != 0)
					{
						if (accountTaxable && expense.IsTaxable)
						{
							List<TaxInfo> taxes = SdhTaxes.GetExpenseTaxInfos((int)ExpenseTypes.Commission);
							if (taxes != null)
							{
								// Only the first tax in the list is applied, and only when it is
								// active; later entries are ignored.
								for (int i = 0; i < taxes.Count; i++)
								{
									if (taxes[i].mIsActive)
									{
										if (i == 0)
										{
											pTran.Tax1ID = taxes[i].mTaxID;
											bool IsLongStay;
											string taxLabel = pTran.TaxLabel;
											pTran.Tax1 = SdhTransaction.CalcTax(pTran.Amount, taxes[i].mTaxID, pTran.RateNameID, out IsLongStay, ref taxLabel, pTran.Quantity);
											pTran.Tax1Perc = taxes[i].mPercentage;
											pTran.IsLongStay = IsLongStay;
											pTran.TaxLabel = taxLabel;
										}
									}
								}
							}
						}
					}
				}

				pTran.DateEffective = pRes.DateDeparture;
				pTran.Comments = expense.Description + " on Folio: " + pRes.ReservationID.ToString();
				// A charge-master group posts its commission to the group folio rather than the
				// member reservation.
				if (pRes.ChargeMaster && pRes.GroupReservationFolio > 0)
				{
					pTran.ReservationID = pRes.GroupReservationFolio;
				}
				else
				{
					pTran.ReservationID = pRes.ReservationID;
				}
				pTran.ExpenseTypeID = (int)ExpenseTypes.Commission;
				return pTerminalID;

			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.General);
				throw;
			}
		}

		/// <summary>
		/// The percentage is looked up only when there is no online commission amount. A positive
		/// online amount is either subtracted as given (foreign currency with ExcludeLocalPricePDF)
		/// or, in any other case, assigned through getLocalAmount. In that second case the
		/// assignment replaces, rather than adds to, amounts from earlier reservations.
		/// </summary>
		private static void getBookingCommissions(SdhReservationModel pRes, List<SdhTransactionModel> pTranArray, bool pIsTaxable, out string pTerminalID,
			ref SdhTransactionModel pTran, IDatabase DB, System.Data.Common.DbTransaction pDBTran)
		{

			double mCommPerc = 0;
			decimal dayRateAmount = 0;
			pTerminalID = "";

			dayRateAmount = getCommissionableAmount(pTranArray, pRes, pIsTaxable, out pTerminalID);

			if (GarletorCache.IsZero(pRes.OnlineCommissionAmount))
			{
				mCommPerc = SdhAccountRates.GetCommPercentage(pRes.OtherAccID, pRes.RateNameID, DB, pDBTran).Result;
			}
			if ((mCommPerc) > 0 || pRes.OnlineCommissionAmount > 0)
			{
				if (pRes.OnlineCommissionAmount > 0)
				{
					if (GarletorCache.ActiveVenue.ActivateForeignCurrency && pRes.ExcludeLocalPricePDF)
					{
						pTran.Amount += pRes.OnlineCommissionAmount * -1;
					}
					else
					{
						pTran.Amount = getLocalAmount(dayRateAmount, pRes);
					}
				}
				else
				{
					// For example, a commissionable 200 at 10 percent adds -20. The float cast can
					// lose precision on large values.
					pTran.Amount += ((decimal)((float)dayRateAmount * mCommPerc / 100)) * -1;
				}
			}
		}

		/// <summary>
		/// Returns 0 when the commissionable amount is negative. Otherwise the online commission is
		/// divided by the currency rate, with a rate of 0 treated as 1, and made negative. For
		/// example, 50 at rate 2 gives -25.
		/// </summary>
		private static decimal getLocalAmount(decimal pAmount, SdhReservationModel pRes)
		{
			if (pAmount < 0)
			{
				return 0;
			}
			decimal mAmount = pRes.OnlineCommissionAmount / (pRes.CurrencyRate == 0 ? 1 : pRes.CurrencyRate);
			if (mAmount > 0)
			{
				return mAmount * -1;
			}
			return mAmount;
		}

		/// <summary>
		/// For each day rate, takes the rows whose effective date equals that day and adds
		/// commission for them. A fixed online amount is added once per day that has rows, so 3
		/// such days with 20 add -60. When no lookup runs, the percentage from the previous day
		/// stays in place.
		/// </summary>
		private static void getDayRateCommissions(SdhReservationModel pRes, List<SdhTransactionModel> pTranArray, bool pIsTaxable, out string pTerminalID, ref SdhTransactionModel pTran, IDatabase DB, System.Data.Common.DbTransaction pDBTran)
		{
			double mCommPerc = 0;
			decimal dayRateAmount = 0;
			pTerminalID = "";
			if (pRes.ReservationRates != null && pRes.ReservationRates.Count > 0)
			{
				List<SdhTransactionModel> matchingTrans = new List<SdhTransactionModel>();
				foreach(ReservationRatesModel dayRate in pRes.ReservationRates)
				{
					if (GarletorCache.IsZero(pRes.OnlineCommissionAmount))
					{
						mCommPerc = SdhAccountRates.GetCommPercentage(pRes.OtherAccID, dayRate.RateNameID, DB, pDBTran).Result;
					}
					if (pTranArray != null && pTranArray.Count > 0)
					{
						matchingTrans = pTranArray.Where(T => T.DateEffective.Date == dayRate.Date).ToList();
						if (matchingTrans.Count > 0)
						{
							dayRateAmount = getCommissionableAmount(matchingTrans, pRes, pIsTaxable, out pTerminalID);

							if ((mCommPerc) > 0 || pRes.OnlineCommissionAmount > 0)
							{
								if (pRes.OnlineCommissionAmount > 0)
								{
									pTran.Amount += pRes.OnlineCommissionAmount * -1;
								}
								else
								{
									pTran.Amount += ((decimal)((float)dayRateAmount * mCommPerc / 100)) * -1;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sums amount and tax over rows that belong to this reservation and are accommodation
		/// products or applicable levies, plus package rows when allowed. Applicable levies are
		/// those of the reservation's rate charged per night or per room. The terminal ID comes
		/// from the first qualifying row.
		/// </summary>
		private static decimal getCommissionableAmount(List<SdhTransactionModel> pTranArray, SdhReservationModel pRes, bool pIsTaxable, out string pTerminalID)
		{
			decimal pAmount = 0;
			decimal pTaxAmount = 0;
			pTerminalID = "";
			if (pTranArray != null)
			{
				List<RateLevyInfo> levies = SdhLevies.GetLevies(pRes.RateNameID).Result;
				List<int> applicableLevies = new List<int>();
				if (levies != null)
				{
					foreach (RateLevyInfo levy in levies)
					{
						if (!applicableLevies.Contains(levy.mLevyInfo.mLevyID))
						{
							if (levy.mLevyRateType == (int)Infrastructure.Common.Enums.LevyRateLevyTypes.NightsCharged ||
								levy.mLevyRateType == (int)Infrastructure.Common.Enums.LevyRateLevyTypes.RoomsCharged)
							{
								applicableLevies.Add(levy.mLevyInfo.mLevyID);
							}
						}
					}
				}
				for (int i = 0; i < pTranArray.Count; i++)
				{
					// Conferences take every row and non-conference charge-master groups take
					// every row; others take only rows that belong to this reservation.
					if (pRes.IsConference ||
						((pRes.ChargeMaster && pRes.GroupReservationFolio > 0 && !pRes.IsConfRoom && pRes.ConfResID <= 0)
						|| ((pTranArray[i].OriginalReservationID <= 0 || pTranArray[i].OriginalReservationID == pRes.ReservationID) 
						&& (pTranArray[i].OriginalReservationID > 0 || pTranArray[i].ReservationID == pRes.ReservationID))
						))
					{
						if ((pTranArray[i].ProductID > 0 && !SdhProduct.IsNonAccommodation(pTranArray[i].ProductID)) || 
							(pTranArray[i].LevyID >= 0 && applicableLevies.Contains(pTranArray[i].LevyID)))
						{
							if (string.IsNullOrEmpty(pTerminalID))
							{
								pTerminalID = pTranArray[i].TerminalID;
							}
							pAmount += pTranArray[i].Amount;
							pTaxAmount += pTranArray[i].Tax1;
						}
						else if (!GarletorCache.ActiveVenue.CommOnAccomOnly && pTranArray[i].PackageID == pRes.RateNameID && SdhRateName.IsPackage(pRes.RateNameID, pRes.CustomRateID).Result)
						{
							if(pTranArray[i].ProductID > 0 || pTranArray[i].LevyID > 0)
							{
							if (string.IsNullOrEmpty(pTerminalID))
									{
										pTerminalID = pTranArray[i].TerminalID;
									}
									pAmount += pTranArray[i].Amount;
									pTaxAmount += pTranArray[i].Tax1;
								}
						}
					}
				}
			}

			// For a non-taxable account the base excludes tax. For example, charges of 110
			// carrying 10 of tax give 100.
			if (!pIsTaxable)
			{
				pAmount -= pTaxAmount;
			}
			return pAmount;
		}

    }
}
