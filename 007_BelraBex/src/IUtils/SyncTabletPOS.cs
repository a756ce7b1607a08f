/*
 * Imports charge-to-room payments from a tablet POS web service and posts them to guest
 * reservations or to the venue account. The constructor loads the POS restaurant settings and
 * builds one Venue per row; if there is at least one, it runs doTabletPOS on a background thread.
 * For each restaurant, doTabletPOS requests the payments dated yesterday through today and keeps
 * those whose payment method code contains "chargeroom". It maps the room number to an in-house
 * reservation, fetches the account, and, when the account is closed, posts a debit for its item
 * total and a credit for its gratuities. saveTran sums lines recursively, and receiptExist stops a
 * receipt from being posted twice.
 */
using Infrastructure.Common;
//using Infrastructure.Common.DAL;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelraBex
{
    public class SyncTabletPOS
    {
        /// <summary>
        /// Raised from doTabletPOS's finally block after every run that gets past the busy check,
        /// whether that run ends early, completes or throws.
        /// </summary>
        public event finishedFunc callerFinishedFunc;
        public delegate void finishedFunc();

        /// <summary>
        /// Set at the start of the try block and cleared in finally. A call that finds it already
        /// set returns at once and does not raise callerFinishedFunc.
        /// </summary>
        bool mIsBusy;

        /// <summary>
        /// TabletPOSKey and TabletPOSAuth are sent as the user name and password of every request.
        /// ProductID is the product charged on item debits.
        /// </summary>
        private struct Venue
        {
            public string TabletPOSKey;
            public string TabletPOSAuth;
            public List<Restaurant> Restaurants;
            public int ProductID;
        }

        /// <summary>
        /// TabletPOSCode is sent as the businessLocationId of the payments query. TabletPOSName
        /// begins the comment on every posted transaction.
        /// </summary>
        private struct Restaurant
        {
            public int POSRestaurantID;
            public string TabletPOSName;
            public string TabletPOSCode;
        }

        /// <summary>
        /// Blocks on the restaurant load. Each restaurant row becomes its own Venue holding exactly
        /// one Restaurant, so rows that share a key are still queried separately.
        /// </summary>
        public SyncTabletPOS()
        {
            var venues = new List<Venue>();
            var venueRestaurants = new List<Infrastructure.Common.Structs.POSRestaurant>();

            var restaurants = TabletPOSInterface.LoadPOSRestaurants().Result;
            foreach (var restaurant in restaurants)
            {
                venues.Add(new Venue()
                {
                    TabletPOSKey = restaurant.TabletPOSKey,
                    TabletPOSAuth = restaurant.TabletPOSAuth,
                    ProductID = restaurant.ProductID,
                    Restaurants = new List<Restaurant>() {
                        new Restaurant() { TabletPOSName=restaurant.TabletPOSName, TabletPOSCode=restaurant.TabletPOSCode }
                    }
                });
            }

            // With no restaurant rows, no thread starts and callerFinishedFunc is never raised.
            if (venues != null && venues.Count > 0)
            {
                var ignored = new List<String>();
                // The ignore list holds the SKU strings "9907" through "9999" inclusive, 93
                // entries. saveTran leaves lines with these SKUs out of the item total but still
                // walks their sub-lines.
                for (int i = 9907; i <= 9999; i++)
                {
                    ignored.Add(i.ToString());
                }

                // IsBackground means this thread does not keep the process alive if the
                // application exits mid-run.
                new Thread(delegate ()
                {
                    doTabletPOS(venues, ignored);
                })
                { Priority = ThreadPriority.Normal, IsBackground = true }.Start();
            }
        }

        async private void doTabletPOS(List<Venue> pVenues, List<String> pIgnored)
        {
            if (mIsBusy)
            {
                return;
            }

            // For each payment this is set to the venue's account. It drops to -1 once an in-house
            // reservation loads, which sends the charges to that reservation instead of the venue
            // account.
            int venueAccountID = -1;
            decimal gratuityTotal = 0;
            decimal tableTotal = 0;
            decimal tableTotalTax = 0;

            try
            {
                mIsBusy = true;

                if (pVenues == null || pVenues.Count <= 0)
                {
                    return;
                }

                // The venue, default tax, reservation and terminal list are fetched once per run
                // and reused for every payment.
                var activeVenue = SdlCache.ActiveVenue;
                var newTran = new Infrastructure.Common.Models.SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Debit);
                var defaultTax = SdhTaxes.GetTaxInfo(SdhTaxes.GetDefaultTaxID());
                var res = new Infrastructure.Common.Models.SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                var posTerminals = await SdhTerminal.LoadAll();

                var tabletPOSUrl = "https://integration.ikentoo.com/integration/1/";


                var responseString = "";
                // The window covers the previous day and the current day, both at midnight and
                // sent as yyyy-MM-dd. A payment taken on day D is therefore returned by the runs
                // of day D and day D+1, and receiptExist stops the second run from posting it
                // again.
                var startDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate().Date.AddDays(-1);
                var endDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate().Date;

                foreach (var venue in pVenues)
                {
                    // The constructor always gives a Venue one restaurant, so this branch is
                    // reached only if Restaurants is empty or null; it logs and moves on to the
                    // next venue.
                    if (venue.Restaurants == null || venue.Restaurants.Count <= 0)
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.TabletPOSInterface, "No Restaurants found.");
                        continue;
                    }


                    foreach (var restaurant in venue.Restaurants)
                    {
                        var request = new Utils.WebRequests.RequestStruct();
                        request.UserName = venue.TabletPOSKey;
                        request.Password = venue.TabletPOSAuth;
                        request.URL = tabletPOSUrl + "payments?businessLocationId=" + restaurant.TabletPOSCode + "&startDate=" + startDate.ToString("yyyy-MM-dd") + "&endDate=" + endDate.ToString("yyyy-MM-dd");
                        request.AuthorizeHeader = true;
                        request.Method = "GET";
                        request.ContentType = "application/json";
                        request.LogType = LordaliaLogType.TabletPOSInterface;
                        request.Data = "";
                        // An empty response skips this restaurant. A response that is not a JSON
                        // array makes JArray.Parse throw, and the outer catch then ends the whole
                        // run for all remaining venues.
                        responseString = Utils.WebRequests.DoWebRequest(request, true);
                        if (String.IsNullOrEmpty(responseString) == false)
                        {
                            var jArray = JArray.Parse(responseString);
                            // Keeps only payments that have a paymentMethodCode whose lower-case
                            // text contains "chargeroom"; card, cash and other payments are
                            // ignored.
                            var paymentLines = jArray
                                .Where(o => (o["paymentMethodCode"] is object && ((o["paymentMethodCode"].ToString().ToLower()).Contains("chargeroom"))))
                                .Select(jv => (JObject)jv)
                                .ToList();

                            if (paymentLines != null)
                            {
                                foreach (var paymentLine in paymentLines)
                                {
                                    // Reset for every payment so that a reservation found for an
                                    // earlier payment does not leave it at -1.
                                    venueAccountID = activeVenue.AccountID;
                                    var accountNo = paymentLine["accountId"].ToString().Trim();
                                    var receiptNo = paymentLine["receiptNumber"].ToString().Trim();
                                    // The room number is whatever remains of the code after
                                    // lower-casing and removing "chargeroom". For example,
                                    // "ChargeRoom 12" gives "12". A bare "chargeroom" gives an
                                    // empty string, and the payment is skipped.
                                    var roomNo = paymentLine["paymentMethodCode"].ToString().ToLower().Replace("chargeroom", "").Trim();

                                    if (String.IsNullOrEmpty(roomNo) == false)
                                    {
                                        //if receipt already received skip
                                        if (await receiptExist(receiptNo) == false)
                                        {
                                            //if account id has been used skip
                                            if (await receiptExist(accountNo) == false)
                                            {
                                                // The room text is mapped to a product ID. If the ID
                                                // is 0 or less, the reservation lookup is skipped,
                                                // but the account is still fetched and charged to
                                                // the venue account.
                                                int productID = Convert.ToInt32(SdhProduct.GetProductID(roomNo));
                                                if (productID > 0)
                                                {
                                                    int folio = -1;
                                                    // Looks for active in-house reservations on the
                                                    // room's product. If several rows come back, the
                                                    // last one read becomes the folio.
                                                    var query = "SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE ProductID=" + productID + " AND ReservationStatusID=" + (int)ReservationStatusTypes.InHouse + " AND IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
                                                    using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                                                    {
                                                        DB.CreateCommand(query);
                                                        using (var SQLdta = await DB.ExecuteReader(true))
                                                        {
                                                            while (await SQLdta.ReadAsync())
                                                            {
                                                                int id = await DB.SQLGetId(SQLdta, 0);
                                                                folio = id;
                                                            }
                                                        }
                                                    }

                                                    // Only a reservation that loads with Saved set
                                                    // switches the posting from the venue account to
                                                    // that reservation.
                                                    if (folio > 0)
                                                    {
                                                        res = await SdhReservation.Load(folio);
                                                        if (res.Saved)
                                                        {
                                                            venueAccountID = -1;
                                                        }
                                                    }
                                                }

                                                // When no reservation loaded, res is replaced with a
                                                // blank model, so the reservation, conference flag
                                                // and agent of an earlier payment are not reused.
                                                if (venueAccountID > 0)
                                                {
                                                    //new reservation needed to do conf acc chg
                                                    res = new Infrastructure.Common.Models.SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                                                }

                                                request = new Utils.WebRequests.RequestStruct();
                                                request.UserName = venue.TabletPOSKey;
                                                request.Password = venue.TabletPOSAuth;
                                                // The second request fetches the POS account named
                                                // in the payment, using the same credentials.
                                                request.URL = tabletPOSUrl + "accounts/" + accountNo;
                                                request.AuthorizeHeader = true;
                                                request.Method = "GET";
                                                request.ContentType = "application/json";
                                                request.LogType = LordaliaLogType.TabletPOSInterface;
                                                request.Data = "";
                                                responseString = Utils.WebRequests.DoWebRequest(request, true);
                                                // Responses that are empty, or whose lower-case text
                                                // contains "no such account" or "error" anywhere,
                                                // are skipped without posting.
                                                if (String.IsNullOrEmpty(responseString) == false && responseString.ToLower().Contains("no such account") == false && responseString.ToLower().Contains("error") == false)
                                                {
                                                    JObject dataObject = JObject.Parse(responseString);
                                                    // Only closed accounts are posted. An open one
                                                    // writes nothing, so a later run still inside the
                                                    // date window can process it once it has closed.
                                                    if (dataObject["status"].ToString() == "closed")
                                                    {
                                                        getPosRevenueGroupID(dataObject["deviceName"].ToString().Trim(), posTerminals);
                                                        // The totals are cleared for each account because
                                                        // saveTran adds to them through ref.
                                                        tableTotal = 0;
                                                        tableTotalTax = 0;
                                                        gratuityTotal = 0;

                                                        #region inValidList
                                                        // Every top-level transaction line, and through
                                                        // saveTran every nested sub-line, adds to tableTotal
                                                        // and tableTotalTax.
                                                        var productLines = dataObject["transactionLines"].ToList();
                                                        if (productLines != null)
                                                        {
                                                            foreach (var line in productLines)
                                                            {
                                                                saveTran(line, ref tableTotal, ref tableTotalTax, pIgnored, defaultTax);
                                                            }
                                                        }
                                                        // The gratuity is the account's own gratuityAmount
                                                        // plus that of each payment line. For example, 2.00
                                                        // on the account and lines of 1.00 and 0.50 give
                                                        // 3.50.
                                                        gratuityTotal += (decimal)dataObject["gratuityAmount"];

                                                        var itemPaymentLines = dataObject["paymentLines"].ToList();
                                                        if (itemPaymentLines != null)
                                                        {
                                                            foreach (var line in itemPaymentLines)
                                                            {
                                                                gratuityTotal += (decimal)line["gratuityAmount"];
                                                            }
                                                        }
                                                        #endregion

                                                        #region process item cost transaction
                                                        // Items are posted as a single debit for the whole
                                                        // account total, not one transaction per line.
                                                        if (tableTotal != 0)
                                                        {

                                                            newTran = new Infrastructure.Common.Models.SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Debit);

                                                            int iAccountID = -1;
                                                            int iReservationID = -1;

                                                            newTran.DateEffective = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
                                                            newTran.Quantity = 1;
                                                            newTran.ConfResID = -1;
                                                            newTran.Amount = tableTotal;
                                                            newTran.POSReceipt = receiptNo;
                                                            newTran.POSRevenueID = getPosRevenueGroupID(dataObject["deviceName"].ToString().Trim(), posTerminals);
                                                            newTran.UserID = activeVenue.InterfaceUserID;

                                                            newTran.Tax1 = 0;
                                                            newTran.Tax1ID = -1;
                                                            newTran.Tax1Perc = 0;
                                                            // Tax is recorded only when some line flagged
                                                            // taxIncluded added to tableTotalTax. It then takes
                                                            // the default tax's ID and percentage.
                                                            if (tableTotalTax != 0)
                                                            {
                                                                newTran.Tax1 = tableTotalTax;
                                                                newTran.Tax1ID = defaultTax.mTaxID;
                                                                newTran.Tax1Perc = defaultTax.mPercentage;
                                                            }

                                                            // Charges go to the venue account unless a
                                                            // reservation loaded (venueAccountID is then -1);
                                                            // for a conference reservation they go to the
                                                            // reservation's agent.
                                                            iAccountID = venueAccountID;
                                                            if (res.IsConference)
                                                            {
                                                                iAccountID = res.AgentID;
                                                            }
                                                            iReservationID = res.ReservationID;

                                                            newTran.ConfResID = res.ConfResID;
                                                            newTran.ProductID = venue.ProductID;

                                                            //comment = venue name/code user tabletpos data name - tabletpos receiptno
                                                            newTran.Comments = restaurant.TabletPOSName + " (" + dataObject["name"].ToString().Trim() + " - " + receiptNo + ")";

                                                            // Without an interface user, a venue product or a
                                                            // non-zero amount, nothing is saved and no error is
                                                            // logged.
                                                            if (newTran.UserID > 0 && newTran.ProductID > 0 && newTran.Amount != 0)
                                                            {
                                                                newTran = await SdhTransaction.saveInterface(newTran, iAccountID, iReservationID, newTran.ProductID, -1, -1, -1, false, newTran.UserID);
                                                            }
                                                        }
                                                        #endregion

                                                        #region process gratuity transaction
                                                        if (gratuityTotal != 0)
                                                        {

                                                            // Gratuity is posted separately as a credit against
                                                            // the expense type rather than a product, with no
                                                            // tax.
                                                            newTran = new Infrastructure.Common.Models.SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Credit);

                                                            int iAccountID = -1;
                                                            int iReservationID = -1;

                                                            newTran.DateEffective = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
                                                            newTran.Quantity = 1;
                                                            newTran.ConfResID = -1;
                                                            newTran.Amount = gratuityTotal;
                                                            newTran.POSReceipt = receiptNo;
                                                            newTran.POSRevenueID = getPosRevenueGroupID(dataObject["deviceName"].ToString().Trim(), posTerminals);
                                                            newTran.UserID = activeVenue.InterfaceUserID;

                                                            newTran.Tax1 = 0;
                                                            newTran.Tax1ID = -1;
                                                            newTran.Tax1Perc = 0;

                                                            iAccountID = venueAccountID;
                                                            if (res.IsConference)
                                                            {
                                                                iAccountID = res.AgentID;
                                                            }
                                                            iReservationID = res.ReservationID;

                                                            newTran.ConfResID = res.ConfResID;
                                                            newTran.ExpenseTypeID = 26; //gratuity
                                                            newTran.Comments = restaurant.TabletPOSName + " (" + dataObject["name"].ToString().Trim() + " - " + receiptNo + ")";

                                                            // The same guard as the item debit applies, with the
                                                            // expense type in place of the product.
                                                            if (newTran.UserID > 0 && newTran.ExpenseTypeID > 0 && newTran.Amount != 0)
                                                            {
                                                                newTran = await SdhTransaction.saveInterface(newTran, iAccountID, iReservationID, -1, newTran.ExpenseTypeID, -1, -1, false, newTran.UserID);
                                                            }
                                                        }
                                                        #endregion
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the whole run, so later payments and venues wait for the
                // next run. It is logged against the active venue.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.TabletPOSInterface, string.Empty, ex);
            }
            finally
            {
                // Clearing the busy flag here lets the next call run even after a failure.
                mIsBusy = false;
                callerFinishedFunc?.Invoke();
            }

        }

        /// <summary>
        /// Adds a line's amount to tableTotal unless its itemSku is in pIgnored, then recurses into
        /// its subLines. Tax is added only when activeTax is present, non-empty and taxIncluded is
        /// true. It is always computed with the default tax ID, whatever rate the line carries.
        /// Example: a line of 10.00 with a sub-line of 2.00 under SKU "9950" adds 10.00, and the
        /// sub-line's own sub-lines are still visited.
        /// </summary>
        void saveTran(JToken pToken, ref decimal tableTotal, ref decimal tableTotalTax, List<String> pIgnored, Infrastructure.Common.Structs.TaxInfo pDefaultTax)
        {
            if (pIgnored.Contains(pToken["itemSku"].ToString()) == false)
            {
                var aTotal = (decimal)pToken["amount"];
                tableTotal += aTotal;
                if (pToken["activeTax"] is object
                    && (String.IsNullOrEmpty(pToken["activeTax"].ToString()) == false)
                    && (bool)pToken["activeTax"]["taxIncluded"])
                {
                    tableTotalTax += SdhTaxes.CalculateTax(aTotal, pDefaultTax.mTaxID);
                }
            }

            // Each line needs a subLines value, even an empty one. If the key is absent, the
            // indexer yields null, ToList throws, and the run ends in the outer catch.
            var subLines = pToken["subLines"].ToList();
            if (subLines != null)
            {
                foreach (var line in subLines)
                {
                    saveTran(line, ref tableTotal, ref tableTotalTax, pIgnored, pDefaultTax);
                }
            }
        }

        /// <summary>
        /// Returns the revenue group of the first terminal whose TermNo equals the device name
        /// exactly, or -1 when the list is null or nothing matches.
        /// </summary>
        int getPosRevenueGroupID(String pTermNo, List<Infrastructure.Common.Models.SdhTerminalModel> pPosTerminals)
        {
            if (pPosTerminals != null)
            {
                foreach (var terminal in pPosTerminals)
                {
                    if (terminal.TermNo == pTermNo)
                    {
                        return terminal.RevGroup;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// An empty value or the literal text "null" counts as already existing, so such payments
        /// are never posted. Any other value is looked up in the POSReceipt column of
        /// SdTransactions. The same check is applied to both receipt numbers and account IDs.
        /// </summary>
        async private Task<bool> receiptExist(String pReceipt)
        {
            if (String.IsNullOrEmpty(pReceipt))
            {
                return true;
            }
            if (pReceipt == "null")
            {
                return true;
            }

            return await DBUtils.Exists("SdTransactions", " WHERE POSReceipt=" + DBUtils.SQLString(pReceipt, true));
        }
    }
}
