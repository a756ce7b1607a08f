/*
 * Pulls the closed sales of every LightSpeed-linked restaurant from the LightSpeed finance API and
 * posts the room-charged ones as PMS transactions. LightSpeedTabletPOSSync loads the restaurants,
 * the POS product, the terminals and the default tax once per run. It then pages through each
 * restaurant's financials and passes every sale to syncSale. syncSale finds the in-house
 * reservation of the room and builds each transaction with newTransaction. It saves a transaction
 * through SdhTransaction.saveInterface only after transactionExists finds no earlier one of that
 * kind for the LightSpeed ID. A sale line or payment already in SdtTransactions is therefore
 * passed over when a run's time window overlaps an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json.Linq;
using Wrapper;

namespace BelraBex
{
    /// <summary>
    /// The LightSpeed (K-Series) tablet POS sync: the closed sales of the venue's LightSpeed restaurants that were
    /// charged to a room come into the PMS, as SyncTabletPOS does for iKentoo. A sale is charged to a room by a payment
    /// whose code is "chargeroom" and the room's name; it goes to the folio of the reservation in house in that room,
    /// else to the venue's account. Each sale line is a charge on the POS product, its service charge a gratuity, each
    /// other payment of the sale a payment and a payment's surcharge a charge, each kept once by its LightSpeed ID
    /// (LightSpeedSaleLineID, LightSpeedPaymentID).
    /// A restaurant's LightSpeed business location and token are GarletorPOSRestaurant.LightSpeedBusinessLocationID and
    /// LightSpeedJWT; the LightSpeed server is a setting: LORDALIA_API_LIGHTSPEED.
    /// </summary>
    public class LightSpeedTabletPOS
    {
        /// <summary>
        /// Expense type given to service-charge transactions; transactionExists tells them from the
        /// plain sale-line charges, which share the same LightSpeedSaleLineID, by ExpenseTypeID
        /// being set.
        /// </summary>
        private const int GRATUITY_EXPENSETYPEID = 26;

        /// <summary>
        /// Returns true when there is nothing to sync or when every restaurant's pages were read.
        /// Returns false when the server setting is missing or anything throws; the error is then
        /// logged and restaurants after the failing one wait for the next run.
        /// </summary>
        public async Task<bool> LightSpeedTabletPOSSync()
        {
            try
            {
                string baseUrl = System.Environment.GetEnvironmentVariable("LORDALIA_API_LIGHTSPEED");
                // Restaurants are loaded before the URL is checked, so a venue without LightSpeed
                // restaurants reports success even when LORDALIA_API_LIGHTSPEED is unset.
                List<POSRestaurant> restaurants = await loadLightSpeedRestaurants();
                if (restaurants.Count <= 0)
                {
                    return true;
                }
                if (string.IsNullOrEmpty(baseUrl))
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TabletPOSInterface, "LightSpeed not synced: no LightSpeed server is set (LORDALIA_API_LIGHTSPEED).");
                    return false;
                }

                int posProductID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(string.Empty))
                {
                    // Sale lines and surcharges are posted on this product; when it is not
                    // positive those two kinds are skipped, while gratuities and payments still go
                    // through.
                    posProductID = await SdhProduct.GetPOSProductID(DB);
                }
                // Loaded once and shared by every sale: the terminals map a LightSpeed device name
                // to a revenue group, and the default tax supplies the tax ID and percentage of
                // every taxed sale-line charge.
                List<SdhTerminalModel> posTerminals = await SdhTerminal.LoadAll();
                TaxInfo defaultTax = SdhTaxes.GetTaxInfo(SdhTaxes.GetDefaultTaxID());

                DateTime to = DateTime.UtcNow;
                // The window runs from midnight UTC of the previous day until now; at 15:30 UTC it
                // spans 39.5 hours, so each run reads the previous day's sales again and relies on
                // the existence checks to avoid repeats.
                DateTime from = to.Date.AddDays(-1);

                foreach (POSRestaurant restaurant in restaurants)
                {
                    // Each restaurant has its own token, so a client is built per restaurant with
                    // that token as a bearer header.
                    CommunicationWrapper client = new CommunicationWrapper(baseUrl, new Dictionary<string, string> { { "Authorization", "Bearer " + restaurant.LightSpeedJWT } });
                    string nextPageToken = null;
                    do
                    {
                        // Both bounds are written as UTC timestamps in invariant culture, and the
                        // page token, when present, is URL-escaped because it is text taken from
                        // the previous response.
                        string path = "f/finance/" + restaurant.LightSpeedBusinessLocationID + "/financials/" + from.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) + "/" + to.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)
                            + "?include=payments" + (string.IsNullOrEmpty(nextPageToken) ? "" : "&nextPageToken=" + Uri.EscapeDataString(nextPageToken));
                        JObject financials = await client.GetAsync<JObject>(path);
                        if (financials == null)
                        {
                            // A null response ends paging for this restaurant only; the outer loop
                            // moves on to the next one.
                            break;
                        }

                        JArray sales = financials["sales"] as JArray;
                        if (sales != null)
                        {
                            foreach (JObject sale in sales.OfType<JObject>())
                            {
                                await syncSale(sale, restaurant, posProductID, posTerminals, defaultTax);
                            }
                        }

                        // A missing or empty nextPageToken ends the do-while, so a single-page
                        // response is read once.
                        nextPageToken = financials["nextPageToken"]?.ToString();
                    }
                    while (!string.IsNullOrEmpty(nextPageToken));
                }
                return true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TabletPOSInterface, string.Empty, ex);
            }
            return false;
        }

        private async Task syncSale(JObject pSale, POSRestaurant pRestaurant, int pPOSProductID, List<SdhTerminalModel> pPOSTerminals, TaxInfo pDefaultTax)
        {
            // Cancelled sales, and sales whose type is given and is not "SALE", are passed over; a
            // sale with no type field is treated as a sale.
            if ((pSale["cancelled"]?.Type == JTokenType.Boolean && (bool)pSale["cancelled"]) || (pSale["type"] != null && pSale["type"].ToString() != "SALE"))
            {
                return;
            }

            List<JObject> payments = (pSale["payments"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            // Only the first payment whose code contains "chargeroom", in any letter case, names
            // the room; a sale with none is not room-charged and is ignored entirely.
            JObject roomPayment = payments.FirstOrDefault(P => (P["code"]?.ToString() ?? "").ToLower().Contains("chargeroom"));
            if (roomPayment == null)
            {
                return;
            }
            // The room name is the rest of the code, lowercased and trimmed: "ChargeRoom 12" gives
            // "12" and "chargeroomA1" gives "a1".
            string roomNo = roomPayment["code"].ToString().ToLower().Replace("chargeroom", "").Trim();
            if (string.IsNullOrEmpty(roomNo))
            {
                return;
            }

            SdlVenueInfoModel activeVenue = GarletorCache.ActiveVenue;
            SdhReservationModel res = await loadInHouseReservation(roomNo);
            // With no in-house reservation the charges go to the venue's account. A conference
            // reservation bills its agent, and any other reservation passes -1.
            int accountID = res == null ? activeVenue.AccountID : (res.IsConference ? res.AgentID : -1);
            if (res == null)
            {
                // An unsaved reservation of the venue is built so the later calls can still read
                // ReservationID and ConfResID from res.
                res = new SdhReservationModel(activeVenue.VenueID);
            }

            // The receipt number falls back from receiptId to accountFiscId to empty text; it goes
            // into every POSReceipt and comment of the sale.
            string receiptNo = pSale["receiptId"]?.ToString() ?? pSale["accountFiscId"]?.ToString() ?? "";
            string comment = pRestaurant.TabletPOSName + " (" + (pSale["tableName"]?.ToString() ?? "") + " - " + receiptNo + ")";

            foreach (JObject line in (pSale["salesLines"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                string lineID = line["id"]?.ToString();
                if (string.IsNullOrEmpty(lineID))
                {
                    continue;
                }
                // The trimmed device name must equal a terminal's TermNo exactly; with no match
                // the revenue ID is -1.
                int revenueID = getPosRevenueGroupID(line["deviceName"]?.ToString().Trim(), pPOSTerminals);

                decimal amount = toDecimal(line["totalNetAmountWithTax"]);
                // Zero amounts, a missing POS product and a line already posted as a plain charge
                // are skipped. The existence check comes last, so the database is only queried
                // when the other two tests pass.
                if (amount != 0 && pPOSProductID > 0 && !await transactionExists(lineID, LightSpeedTransactionExist.SaleLine))
                {
                    SdhTransactionModel tran = newTransaction(TransactionTypes.Debit, amount, receiptNo, revenueID, res);
                    tran.LightSpeedSaleLineID = lineID;
                    tran.Comments = pRestaurant.TabletPOSName + " (" + (line["name"]?.ToString() ?? "") + " - " + receiptNo + ")";
                    decimal tax = toDecimal(line["taxAmount"]);
                    if (tax != 0)
                    {
                        // The tax is the line's taxAmount with the venue's default tax ID and
                        // percentage, not a rate read from LightSpeed.
                        tran.Tax1 = tax;
                        tran.Tax1ID = pDefaultTax.mTaxID;
                        tran.Tax1Perc = pDefaultTax.mPercentage;
                    }
                    await SdhTransaction.saveInterface(tran, accountID, res.ReservationID, pPOSProductID, -1, -1, -1, false, tran.UserID);
                }

                decimal serviceCharge = toDecimal(line["serviceCharge"]);
                // The service charge is checked apart from the line charge, so either one can
                // still be posted on a later run if only the other was saved before.
                if (serviceCharge != 0 && !await transactionExists(lineID, LightSpeedTransactionExist.ServiceCharge))
                {
                    SdhTransactionModel tran = newTransaction(TransactionTypes.Credit, serviceCharge, receiptNo, revenueID, res);
                    tran.LightSpeedSaleLineID = lineID;
                    tran.Comments = comment;
                    // Posted with no product and the gratuity expense type, which is what
                    // transactionExists later looks for.
                    await SdhTransaction.saveInterface(tran, accountID, res.ReservationID, -1, GRATUITY_EXPENSETYPEID, -1, -1, false, tran.UserID);
                }
            }

            foreach (JObject payment in payments)
            {
                // Payments are keyed by fiscId; a payment without one is neither posted nor has
                // its surcharge charged.
                string paymentID = payment["fiscId"]?.ToString();
                if (string.IsNullOrEmpty(paymentID))
                {
                    continue;
                }
                int revenueID = getPosRevenueGroupID(payment["deviceName"]?.ToString().Trim(), pPOSTerminals);

                decimal paid = toDecimal(payment["netAmountWithTax"]);
                // The room payment itself is never posted as a payment; every other non-zero
                // payment not yet posted is.
                if (payment != roomPayment && paid != 0 && !await transactionExists(paymentID, LightSpeedTransactionExist.Payment))
                {
                    // A code of "CASH" in any letter case posts as a cash payment; any other code
                    // posts as a credit card.
                    int paymentTypeID = (payment["code"]?.ToString() ?? "").ToUpper() == "CASH" ? (int)PaymentTypes.Cash : (int)PaymentTypes.CreditCard;
                    // The amount is made negative whatever LightSpeed's sign: 25.50 and -25.50
                    // both give -25.50.
                    SdhTransactionModel tran = newTransaction(TransactionTypes.Credit, -Math.Abs(paid), receiptNo, revenueID, res);
                    tran.LightSpeedPaymentID = paymentID;
                    tran.Comments = pRestaurant.TabletPOSName + " (" + (payment["description"]?.ToString() ?? "") + " - " + receiptNo + ")";
                    await SdhTransaction.saveInterface(tran, accountID, res.ReservationID, -1, -1, paymentTypeID, -1, false, tran.UserID);
                }

                // Unlike the payment itself, the surcharge is also charged for the room payment,
                // as a debit on the POS product.
                decimal surcharge = toDecimal(payment["surcharge"]);
                if (surcharge != 0 && pPOSProductID > 0 && !await transactionExists(paymentID, LightSpeedTransactionExist.Surcharge))
                {
                    SdhTransactionModel tran = newTransaction(TransactionTypes.Debit, surcharge, receiptNo, revenueID, res);
                    tran.LightSpeedPaymentID = paymentID;
                    tran.Comments = pRestaurant.TabletPOSName + " (Surcharge " + (payment["description"]?.ToString() ?? "") + " - " + receiptNo + ")";
                    await SdhTransaction.saveInterface(tran, accountID, res.ReservationID, pPOSProductID, -1, -1, -1, false, tran.UserID);
                }
            }
        }

        /// <summary>
        /// Fills the fields every LightSpeed transaction shares: the date from
        /// Methods.GetCurrentDate rather than the sale's time, quantity 1, the interface user, no
        /// tax and the reservation's ConfResID. Callers set the LightSpeed IDs, comments and any
        /// tax afterwards.
        /// </summary>
        private static SdhTransactionModel newTransaction(TransactionTypes pType, decimal pAmount, string pReceiptNo, int pRevenueID, SdhReservationModel pRes)
        {
            SdhTransactionModel tran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, pType);
            tran.DateEffective = Methods.GetCurrentDate();
            tran.Quantity = 1;
            tran.Amount = pAmount;
            tran.POSReceipt = pReceiptNo;
            tran.POSRevenueID = pRevenueID;
            tran.UserID = GarletorCache.ActiveVenue.InterfaceUserID;
            tran.Tax1 = 0;
            tran.Tax1ID = -1;
            tran.Tax1Perc = 0;
            tran.ConfResID = pRes.ConfResID;
            return tran;
        }

        /// <summary>The active reservation in house in the room of that name, or null.</summary>
        private static async Task<SdhReservationModel> loadInHouseReservation(string pRoomNo)
        {
            // The room name is looked up as a product; an unknown name gives no reservation, so
            // the sale goes to the venue account.
            int productID = SdhProduct.GetProductID(pRoomNo);
            if (productID <= 0)
            {
                return null;
            }

            int folio = -1;
            string query = "SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE ProductID=" + productID + " AND ReservationStatusID=" + (int)ReservationStatusTypes.InHouse + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(string.Empty))
            {
                DB.CreateCommand(query);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // If several active in-house reservations share the room, the last row
                        // read wins.
                        folio = await DB.SQLGetId(SQLdta, 0);
                    }
                }
            }
            if (folio <= 0)
            {
                return null;
            }

            SdhReservationModel res = await SdhReservation.Load(folio);
            // A loaded reservation that is not Saved counts as none.
            return res != null && res.Saved ? res : null;
        }

        /// <summary>Whether the sale line or payment of that LightSpeed ID has come in already as that kind of transaction.</summary>
        private static async Task<bool> transactionExists(string pLightSpeedID, LightSpeedTransactionExist pType)
        {
            // The ID goes into the WHERE text through DBUtils.SQLString.
            string id = DBUtils.SQLString(pLightSpeedID, true);
            // One LightSpeed ID can back two transactions, so each kind also tests the column that
            // tells the pair apart. A sale line and a service charge differ by ExpenseTypeID, and
            // a payment and a surcharge by PaymentTypeID; the default branch answers for
            // Surcharge.
            switch (pType)
            {
                case LightSpeedTransactionExist.SaleLine:
                    return await DBUtils.Exists("SdTransactions", " WHERE LightSpeedSaleLineID=" + id + " AND ExpenseTypeID IS NULL");
                case LightSpeedTransactionExist.ServiceCharge:
                    return await DBUtils.Exists("SdTransactions", " WHERE LightSpeedSaleLineID=" + id + " AND ExpenseTypeID IS NOT NULL");
                case LightSpeedTransactionExist.Payment:
                    return await DBUtils.Exists("SdTransactions", " WHERE LightSpeedPaymentID=" + id + " AND PaymentTypeID IS NOT NULL");
                default:
                    return await DBUtils.Exists("SdTransactions", " WHERE LightSpeedPaymentID=" + id + " AND PaymentTypeID IS NULL");
            }
        }

        private static async Task<List<POSRestaurant>> loadLightSpeedRestaurants()
        {
            List<POSRestaurant> restaurants = new List<POSRestaurant>();
            // The query leaves out restaurants whose business location or token is null, and the
            // check below also drops blank or whitespace values.
            string sqlCmd = "SELECT POSRestaurantID,TabletPOSName,LightSpeedJWT,LightSpeedBusinessLocationID FROM GarletorPOSRestaurant WITH (NOLOCK) WHERE LightSpeedBusinessLocationID IS NOT NULL AND LightSpeedJWT IS NOT NULL";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(string.Empty))
            {
                DB.CreateCommand(sqlCmd);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        POSRestaurant restaurant = new POSRestaurant();
                        restaurant.POSRestaurantID = await DB.SQLGetId(SQLdta, 0);
                        restaurant.TabletPOSName = await DB.SQLGetString(SQLdta, 1);
                        restaurant.LightSpeedJWT = await DB.SQLGetString(SQLdta, 2);
                        restaurant.LightSpeedBusinessLocationID = await DB.SQLGetString(SQLdta, 3);
                        if (!string.IsNullOrWhiteSpace(restaurant.LightSpeedBusinessLocationID) && !string.IsNullOrWhiteSpace(restaurant.LightSpeedJWT))
                        {
                            restaurants.Add(restaurant);
                        }
                    }
                }
            }
            return restaurants;
        }

        private static int getPosRevenueGroupID(string pTermNo, List<SdhTerminalModel> pPosTerminals)
        {
            // A null terminal list gives -1, the same as an unmatched name.
            SdhTerminalModel terminal = pPosTerminals?.FirstOrDefault(T => T.TermNo == pTermNo);
            return terminal == null ? -1 : terminal.RevGroup;
        }

        private static decimal toDecimal(JToken pToken)
        {
            decimal value;
            // Missing or unparsable values read as 0, which the callers treat as nothing to post.
            return pToken != null && decimal.TryParse(pToken.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
