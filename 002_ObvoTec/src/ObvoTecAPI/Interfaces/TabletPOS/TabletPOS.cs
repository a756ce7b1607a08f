/*
 * Fetches yesterday's and today's payments from a tablet point-of-sale web API on a background
 * thread and posts them as transactions through Legacy2API. Only payments whose method code
 * contains "chargeroom" are handled. The constructor turns each configured POS restaurant into a
 * venue with its credentials and starts doTabletPOS once. For each such payment, the pass finds an
 * in-house reservation from the text after that code, or else uses the venue account. It then
 * fetches the closed account, totals its lines and gratuities in shared fields, and saves a credit
 * for sales and a debit for gratuities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalvaVel;
namespace ObvoTec
{
	public class TabletPOS
	{
		/// <summary>
		/// Signature of the callback raised from doTabletPOS's finally block, so subscribers hear
		/// when a pass ends, whether it worked, failed or found nothing.
		/// </summary>
		public delegate void finishedFunc();
		public event finishedFunc callerFinishedFunc;
		/// <summary>
		/// Set and cleared only by doTabletPOS, which returns at once while it is set.
		/// </summary>
		private bool mIsBusy = false;
		/// <summary>
		/// Running totals for the account being processed. doTabletPOS resets them per account, and
		/// saveTran adds to them while walking the transaction lines.
		/// </summary>
		private decimal mGratuityTotal = 0.0m;
		private decimal mTableTotal = 0.0m;
		private decimal mTableTotalTax = 0.0m;
		private SdhTransactionModel mTran = null;
		private SdhReservationModel mRes = null;
        private SdlVenueInfoModel mActiveVenue = null;
        private SdlPosTerminals mPosTerminals = null;
		private List<Venue> mVenues = new List<Venue>();
		private List<string> mIgnored = new List<string>();
		/// <summary>
		/// Chosen per bar tab: the active venue's account, or -1 once a reservation has been loaded
		/// so the charge goes to that reservation.
		/// </summary>
		private int mVenueAccountID = -1;
        private TaxInfo mDefaultTax = new TaxInfo();
		/// <summary>
		/// Each POSRestaurant row becomes its own Venue holding exactly one Restaurant, so the pass
		/// makes one payments request per row.
		/// </summary>
		public TabletPOS(int pVenueID = -1)
		{
			mVenues = new List<Venue>();
            List<POSRestaurant> mPOSRestaurants = new List<POSRestaurant>();
            foreach (POSRestaurant mPOSRestaurant in Legacy2API.LoadPOSRestaurants())
            {
                Venue mVenue = new Venue();
                mVenue.TabletPOSKey = mPOSRestaurant.TabletPOSKey;
                mVenue.TabletPOSAuth = mPOSRestaurant.TabletPOSAuth;
                mVenue.ProductID = mPOSRestaurant.ProductID;
                mVenue.Restaurants = new List<Restaurant>();
                mVenue.Restaurants.Add(new Restaurant() { TabletPOSName = mPOSRestaurant.TabletPOSName, TabletPOSCode = mPOSRestaurant.TabletPOSCode });
                mVenues.Add(mVenue);
            }
			// With no venues configured, the ignored list is not built and no background thread
			// starts.
			if (mVenues == null || mVenues.Count <= 0) return;
			mIgnored = new List<string>();
			// Item SKUs from 9907 to 9999 inclusive, 93 values, are left out of the sales and tax
			// totals by saveTran.
			for (int x = 9907; x <= 9999; x++)
			{
				mIgnored.Add(x.ToString());
			}
			Thread mThread = new Thread(new ThreadStart(doTabletPOS));
			mThread.Priority = ThreadPriority.Normal;
			// A background thread does not keep the process alive, so a pass can be cut off when
			// the application exits.
			mThread.IsBackground = true;
			mThread.Start();
		}
		private void doTabletPOS()
		{
			if (mIsBusy == true) return;
			try
			{
				mIsBusy = true;
                // This return is inside the try, so the finally block still clears the busy flag
                // and raises the callback.
                if (mVenues == null || mVenues.Count <= 0) return;
                mActiveVenue = Legacy2API.GetActiveVenue();
				mTran = new SdhTransactionModel(Cache.ActiveVenueID, TransactionTypes.CREDIT);
                mDefaultTax = Cache.GetTaxInfo(Cache.GetDefaultTaxID());
				mRes = new SdhReservationModel(Cache.ActiveVenueID);
                mPosTerminals = new SdlPosTerminals();
                mPosTerminals.LoadAll();
				string mUrl = "https://integration.ikentoo.com/integration/1/";
				// The query covers yesterday through today. A run on the 5th asks for startDate
				// the 4th and endDate the 5th, in yyyy-MM-dd form.
				DateTime mStart = DateTime.Today.AddDays(-1);
				DateTime mEnd = DateTime.Today;
				string mResponse = "";
				foreach (Venue mVenue in mVenues)
				{
					if (mVenue.Restaurants == null || mVenue.Restaurants.Count <= 0)
					{
						CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.TABLET_POS, "No Restaurants found.");
						continue;
					}
					foreach (Restaurant mRestaurant in mVenue.Restaurants)
					{
						WebRequests.RequestStruct mReq = new WebRequests.RequestStruct();
						mReq.UserName = mVenue.TabletPOSKey;
						mReq.Password = mVenue.TabletPOSAuth;
						mReq.URL = mUrl + "payments?businessLocationId=" + mRestaurant.TabletPOSCode + "&startDate=" + mStart.ToString("yyyy-MM-dd") + "&endDate=" + mEnd.ToString("yyyy-MM-dd");
						mReq.AuthorizeHeader = true;
						mReq.Method = "GET";
						mReq.ContentType = "application/json";
						mReq.LogType = LordaliaLogType.TABLET_POS;
						mReq.Data = "";
						mResponse = WebRequests.DoWebRequest(mReq);
						if (string.IsNullOrEmpty(mResponse)) continue;
						// Keeps only payments whose method code, ignoring case, contains
						// "chargeroom". Other payment methods are never posted.
						List<JObject> mBarTabs = JArray.Parse(mResponse).Where(o => o["paymentMethodCode"] != null && o["paymentMethodCode"].ToString().ToLower().Contains("chargeroom")).Select(jv => (JObject)jv).ToList();
						if (mBarTabs == null) continue;
						foreach (JObject mBarTab in mBarTabs)
						{
							// Reset for every tab, because an earlier tab may have set it to -1
							// after finding a reservation.
							mVenueAccountID = mActiveVenue.AccountID;
							string mToken = mBarTab["accountId"].ToString().Trim();
							string mReceipt = mBarTab["receiptNumber"].ToString().Trim();
							// The text after the marker is the lookup key: "ChargeRoom 101"
							// becomes "chargeroom 101", then " 101", then "101". A code that is
							// only the marker leaves an empty key, and the tab is skipped.
							string mProdTel = mBarTab["paymentMethodCode"].ToString().ToLower().Replace("chargeroom", "").Trim();
							if (string.IsNullOrEmpty(mProdTel)) continue;
							// Both the receipt number and the account id are checked against
							// stored receipts. An empty value, or the literal "null", also counts
							// as existing and skips the tab.
							if (receiptExist(mReceipt)) continue;
							if (receiptExist(mToken)) continue;
							int mProdID = Convert.ToInt32(Cache.GetProductID(mProdTel));
							if (mProdID > 0)
							{
								int mResID = -1;
								mResID = Legacy2API.GetActiveInHouseResIDForTelProductID(mProdID);
								if (mResID > 0)
								{
									mRes = Legacy2API.GetReservation(mResID);
									if(mRes != null) mVenueAccountID = -1;
								}
							}
							// If no reservation was found, mRes is replaced with a blank model for
							// the active venue, so the values read from it later come from that
							// model and the charge goes to the venue account.
							if (mVenueAccountID > 0) mRes = new SdhReservationModel(Cache.ActiveVenueID);
							mReq = new WebRequests.RequestStruct();
							mReq.UserName = mVenue.TabletPOSKey;
							mReq.Password = mVenue.TabletPOSAuth;
							mReq.URL = mUrl + "accounts/" + mToken;
							mReq.AuthorizeHeader = true;
							mReq.Method = "GET";
							mReq.ContentType = "application/json";
							mReq.LogType = LordaliaLogType.TABLET_POS;
							mReq.Data = "";
							mResponse = WebRequests.DoWebRequest(mReq);
							if (string.IsNullOrEmpty(mResponse)) continue;
							// Any response text containing "no such account" or "error", in any
							// case, skips the tab without logging.
							if (mResponse.ToLower().Contains("no such account") || mResponse.ToLower().Contains("error")) continue;
							JObject mResult = JObject.Parse(mResponse);
							// Only closed accounts are posted. An open tab is skipped now, and a
							// later pass inside the two-day window can pick it up.
							if (mResult["status"].ToString() != "closed") continue;
							int mRevenueGroup = getPosRevenueGroupID(mResult["deviceName"].ToString().Trim());
							mTableTotal = 0.0m;
							mTableTotalTax = 0.0m;
							mGratuityTotal = 0.0m;

							// saveTran recurses into subLines, so nested items count toward
							// mTableTotal and mTableTotalTax as well.
							List<JToken> mTransactionLines = mResult["transactionLines"].ToList();
							if (mTransactionLines != null)
							{
								foreach (JToken mTransactionLine in mTransactionLines)
								{
									saveTran(mTransactionLine);
								}
							}
							// Gratuity is the account-level gratuityAmount plus every payment
							// line's gratuityAmount.
							mGratuityTotal += (decimal)mResult["gratuityAmount"];
							List<JToken> mPaymentLines = mResult["paymentLines"].ToList();
							if (mPaymentLines != null) foreach (JToken mPaymentLine in mPaymentLines) mGratuityTotal += (decimal)mPaymentLine["gratuityAmount"];
                            // Sales are saved as a CREDIT against the venue's configured product.
                            // Tax is set only when some included tax was summed, and then it uses
                            // the default tax ID and percentage.
                            if (mTableTotal != decimal.Zero)
                            {
                                mTran = new SdhTransactionModel(Cache.ActiveVenueID, TransactionTypes.CREDIT);
                                int mAccountID = -1;
                                int mReservationID = -1;
                                mTran.DateEffective = DateTime.Now;
                                mTran.Quantity = 1;
                                mTran.ConfResID = -1;
                                mTran.Amount = mTableTotal;
                                mTran.POSReceipt = mReceipt;
                                mTran.POSRevenueID = getPosRevenueGroupID(mResult["deviceName"].ToString().Trim());
                                mTran.UserID = mActiveVenue.InterfaceUserID;
                                mTran.Tax1 = 0.0m;
                                mTran.Tax1ID = -1;
                                mTran.Tax1Perc = 0.0d;
                                if (mTableTotalTax != decimal.Zero)
                                {
                                    mTran.Tax1 = mTableTotalTax;
                                    mTran.Tax1ID = mDefaultTax.mTaxID;
                                    mTran.Tax1Perc = mDefaultTax.mPercentage;
                                }
                                mAccountID = mVenueAccountID;
                                // Conference reservations are billed to the reservation's agent
                                // account, not the venue or guest account.
                                if (mRes.IsConference) mAccountID = mRes.AgentID;
                                mReservationID = mRes.ReservationID;
                                mTran.ConfResID = mRes.ConfResID;
                                mTran.ProductID = mVenue.ProductID;
								mTran.Comments = mRestaurant.TabletPOSName + " (" + mResult["name"].ToString().Trim() + " - " + mReceipt + ")";
                                // Saving is skipped unless an interface user and a product are set
                                // and the amount is non-zero.
                                if (mTran.UserID > 0 && mTran.ProductID > 0 && mTran.Amount != 0.0m)
                                {
                                    mTran = Legacy2API.SaveInterface(mTran, mAccountID, mReservationID, mTran.ProductID, -1, -1, -1, false, mTran.UserID);
                                }
                            }
                            // Gratuity is posted separately as a DEBIT with an expense type, not a
                            // product, and it carries no tax.
                            if (mGratuityTotal != decimal.Zero)
                            {
                                mTran = new SdhTransactionModel(Cache.ActiveVenueID, TransactionTypes.DEBIT);
                                int mAccountID = -1;
                                int mReservationID = -1;
                                mTran.DateEffective = DateTime.Now;
                                mTran.Quantity = 1;
                                mTran.ConfResID = -1;
                                mTran.Amount = mGratuityTotal;
                                mTran.POSReceipt = mReceipt;
                                mTran.POSRevenueID = getPosRevenueGroupID(mResult["deviceName"].ToString().Trim());
                                mTran.UserID = mActiveVenue.InterfaceUserID;
                                mTran.Tax1 = 0.0m;
                                mTran.Tax1ID = -1;
                                mTran.Tax1Perc = 0.0d;
                                mAccountID = mVenueAccountID;
                                if (mRes.IsConference) mAccountID = mRes.AgentID;
                                mReservationID = mRes.ReservationID;
                                mTran.ConfResID = mRes.ConfResID;
                                mTran.ExpenseTypeID = 26;
								mTran.Comments = mRestaurant.TabletPOSName + " (" + mResult["name"].ToString().Trim() + " - " + mReceipt + ")";
                                if (mTran.UserID > 0 && mTran.ExpenseTypeID > 0 && mTran.Amount != 0.0m)
                                {
                                    mTran = Legacy2API.SaveInterface(mTran, mAccountID, mReservationID, -1, mTran.ExpenseTypeID, -1, -1, false, mTran.UserID);
                                }
                            }
						}
					}
				}
			}
			catch (WebException mEx)
			{
                string mData = "";
				// The log text comes from the HTTP status description, or else the status code
				// name, or else the exception message. Nothing is logged if all of them are empty.
				if (mEx.Response != null)
				{
					var mErrorResponse = (HttpWebResponse)mEx.Response;
					if (mErrorResponse != null)
					{
						if (string.IsNullOrEmpty(mErrorResponse.StatusDescription))
						{
							mData = mErrorResponse.StatusCode.ToString();
						}
						else
						{
							mData = mErrorResponse.StatusDescription;
						}
					}
					else if(!string.IsNullOrEmpty(mEx.Message))
					{
						mData = mEx.Message;
					}
				}
				else if (!string.IsNullOrEmpty(mEx.Message))
				{
					mData = mEx.Message;
				}
				if(!string.IsNullOrEmpty(mData)) CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.TABLET_POS, mData);
			}
			catch (Exception mEx)
			{
				CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.TABLET_POS, "", mEx);
			}
			finally
			{
				mIsBusy = false;
				if (callerFinishedFunc != null) callerFinishedFunc();
			}
		}
		#region Methods
		/// <summary>
		/// Adds this line's amount to mTableTotal unless its SKU is in the ignored range, then
		/// recurses into its subLines. Example: a line of 10 with a sub-line of 2, plus a line of
		/// 5, gives a total of 17.
		/// </summary>
		private void saveTran(JToken pToken)
		{
			if (!mIgnored.Contains(pToken["itemSku"].ToString()))
			{
				decimal mAmount = (decimal)pToken["amount"];
				mTableTotal += mAmount;
				if (pToken["activeTax"] != null && !string.IsNullOrEmpty(pToken["activeTax"].ToString()))
				{
					// Tax is added only for tax-included lines, and it is computed with the
					// default tax ID, not the rate on the line.
					if ((bool)pToken["activeTax"]["taxIncluded"] == true)
					{
						mTableTotalTax += Cache.CalculateTax(mAmount, mDefaultTax.mTaxID);
					}
				}
			}
			// Sub-lines are walked even when the parent SKU is ignored, so children of an ignored
			// item still count.
			List<JToken> mSubLines = pToken["subLines"].ToList();
			if (mSubLines != null)
				foreach (JToken mSubLine in mSubLines)
					saveTran(mSubLine);
		}
		/// <summary>
		/// Returns the revenue group of the first loaded terminal whose TermNo equals the device
		/// name exactly, or -1 if none match or no terminals are loaded.
		/// </summary>
		private int getPosRevenueGroupID(string pTermNo)
		{
			if (mPosTerminals != null && mPosTerminals.PosTerminals != null)
                foreach (SdlPosTerminal mTerm in mPosTerminals.PosTerminals)
					if (mTerm.TermNo == pTermNo) return mTerm.RevGroup;
			return -1;
		}
		/// <summary>
		/// Returns true, meaning skip, for empty input, for the text "null", or when Legacy2API
		/// already has the receipt. This stops a tab from being posted twice across overlapping
		/// date windows.
		/// </summary>
		private bool receiptExist(string pReceipt)
		{
			if (string.IsNullOrEmpty(pReceipt)) return true;
			if (pReceipt == "null") return true;
			return Legacy2API.CheckReceiptExists(pReceipt);
		}
		#endregion
		private struct Restaurant
		{
			public int POSRestaurantID;
			public string TabletPOSName;
			public string TabletPOSCode;
		}
		/// <summary>
		/// Holds the credentials sent on every request for this venue's restaurants, and the
		/// product ID used for the sales credit.
		/// </summary>
		private struct Venue
		{
			public string TabletPOSKey;
			public string TabletPOSAuth;
			public int ProductID;
			public List<Restaurant> Restaurants;
		}
	}
}
