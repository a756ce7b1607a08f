/*
 * Validates a reservation model before it is saved, cancels and re-invoices transactions when a
 * deposit is cancelled, and answers a set of lookup questions about reservations, point-of-sale
 * tabs and transactions. DoAllChecks is the entry point for validation: it runs its own checks in
 * a fixed order and hands the venue's mandatory-field rules to CheckEnforcedFields, returning the
 * first failure it meets. Venue settings and lookup lists are read from SdlCache (ActiveVenue,
 * Products, ProductTypes, MarketCategories, Referals, ReservationText3s), which every method here
 * treats as shared state. The query helpers build WHERE clauses as strings and pass them to
 * DBUtils.Exists or run them through an IDatabase handler, logging exceptions and returning false
 * or empty results where they catch them. DoResDayRates must load the reservation, reverse the
 * affected transactions, save the new day rates and only then regenerate charges, because charging
 * reads the saved rates.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static BelraBex.SdhRateName;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Returns a response with Result false and a message at the first failed check, so the
        /// order below decides which message the user sees. Result becomes true only after every
        /// check has passed.
        /// </summary>
        public static async Task<ResponseStruct> DoAllChecks(SdhReservationModel pModel)
        {
            ResponseStruct resp = new ResponseStruct() { Result = false, CaptionText = string.Empty, MessageText = string.Empty };
            // Pax is only required when the reservation is not part of a group (folio zero or
            // negative). For example, 2 adults and no children sum to 2 and pass, while all four
            // counts at zero fail.
            if (pModel.GroupReservationFolio <= 0)
            {
                var totalPax = pModel.Adults + pModel.Child1 + pModel.Child2 + pModel.Child3;
                if (totalPax <= 0)
                {
                    resp.MessageText = "Number of adults and children must be greater than zero.";
                    return resp;
                }
            }
            // Checked before CheckEnforcedFields, which loops over the contacts and applies
            // per-contact rules to them.
            if (pModel.Contacts == null)
            {
                resp.CaptionText = "Contact Profile";
                resp.MessageText = "No linked contact found.";
                return resp;
            }
            DateTime date = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            bool checkEnforcedFields = true;
            // A reservation whose departure is already before the current date skips the venue's
            // mandatory-field rules, so it can still be validated and saved without them.
            if (pModel.DateDeparture < date)
            {
                checkEnforcedFields = false;
            }
            if (checkEnforcedFields)
            {
                ResponseStruct response = CheckEnforcedFields(pModel);
                if (!response.Result)
                {
                    return response;
                }
            }
            // Runs after the enforced-field check, so a missing mandatory field is reported before
            // a missing main contact.
            if (pModel.ContactID <= 0)
            {
                resp.CaptionText = "Contact Profile";
                resp.MessageText = "No linked contact found.";
                return resp;
            }
            // No-shows skip the clash test. The reservation's own ID is passed with its dates and
            // ETA/ETD times, and any count above zero is treated as the product being taken.
            if (!pModel.NoShow)
            {
                int roomsAvailable = await SdlVenueInfo.CountReservationsOnProduct(pModel.DateArrival, pModel.DateDeparture, pModel.ETA, pModel.ETD, pModel.ProductID, pModel.ReservationID, null);
                if (roomsAvailable > 0)
                {
                    resp.MessageText = "Room not available.";
                    return resp;
                }
            }
            // A 24-hour reservation must depart at least one calendar day after arrival, while
            // other reservations may depart on the arrival day. Arrival and departure on the 5th
            // fail the first rule but pass the second.
            if (pModel.Is24Hours)
            {
                if (pModel.DateDeparture.Date <= pModel.DateArrival.Date)
                {
                    resp.MessageText = "Departure date is incorrect.";
                    return resp;
                }
            }
            else if (pModel.DateDeparture.Date < pModel.DateArrival.Date)
            {
                resp.MessageText = "Departure date is incorrect.";
                return resp;
            }
            // Both times must parse as 24-hour "HH:mm" after trimming. If either fails to parse,
            // Is24Hours is left as it was. The flag is set after the departure-date check above,
            // so that check has already run with the old value.
            if (DateTime.TryParseExact(pModel.ETA.Trim(), "HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime etaDate) && DateTime.TryParseExact(pModel.ETD.Trim(), "HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime etdDate) && (etaDate.Hour - etdDate.Hour > 23))
            {
                pModel.Is24Hours = true;
            }
            // Unless AgentAsked is set, both the booking account (OtherAccID) and the paying agent
            // (AgentID) must be positive IDs. The booking account is checked first.
            if (!pModel.AgentAsked && pModel.OtherAccID <= 0)
            {
                resp.MessageText = "Please select who booked the reservation.";
                return resp;
            }
            if (!pModel.AgentAsked && pModel.AgentID <= 0)
            {
                resp.MessageText = "Please select who is responsible for payment.";
                return resp;
            }

            // Only one in-house reservation may exist per product. The count is taken with this
            // reservation's ID, and any result above zero blocks the status.
            if (pModel.ReservationStatusID == (int)ReservationStatuses.InHouse)
            {
                int inHouseCount = await SdlVenueInfo.CountReservationStatusOnProduct(pModel.ProductID, (int)ReservationStatuses.InHouse, pModel.ReservationID);
                if (inHouseCount > 0)
                {
                    resp.MessageText = "In-house reservation already exists for this room.";
                    return resp;
                }
            }
            if (pModel.RateNameID > 0)
            {
                // The day test is evaluated first, so the async rate lookup is skipped for
                // arrivals on the 1st. A monthly rate with an arrival on the 15th fails here.
                bool monthlyRate = (pModel.DateArrival.Day != 1) && await SdhRateName.IsChargeMonthlyRate(pModel.RateNameID);
                if (monthlyRate)
                {
                    resp.CaptionText = "Monthly Rate";
                    resp.MessageText = "This rate can only be selected when the arrival date is the first day of the month. Please correct";
                    return resp;
                }
            }
            // Every failure above returns early, so MessageText is still empty at this point and
            // Result is set to true.
            if (string.IsNullOrEmpty(resp.MessageText))
            {
                resp.Result = true;
            }
            return resp;
        }
        /// <summary>
        /// Starts from Result true and returns at the first missing mandatory field, with a "Please
        /// select/enter …" message built from the venue's configured captions. Reservations in
        /// either departed status are exempt. When the venue enforces fields only on check-in, any
        /// status numerically below InHouse is also exempt. Each rule applies only when its
        /// Enforce… flag is set on SdlCache.ActiveVenue.
        /// </summary>
        public static ResponseStruct CheckEnforcedFields(SdhReservationModel pModel)
        {
            ResponseStruct resp = new ResponseStruct() { Result = true, CaptionText = string.Empty, MessageText = string.Empty};
            if (pModel.ReservationStatusID == (int)ReservationStatuses.DepartedSameDay || pModel.ReservationStatusID == (int)ReservationStatuses.DepartedNextDay)
            {
                resp.Result = true;
                return resp;
            }
            if (SdlCache.ActiveVenue.EnforceOnCheckIn && pModel.ReservationStatusID < (int)ReservationStatuses.InHouse)
            {
                resp.Result = true;
                return resp;
            }
            if (!string.IsNullOrEmpty(pModel.Voucher))
            {
                // Trims the voucher in place on the model, so the voucher check at the end sees
                // the trimmed value. A voucher of only spaces becomes empty and fails that check
                // when voucher numbers are enforced.
                pModel.Voucher = pModel.Voucher.Trim();
            }
            if (pModel.Contacts != null)
            {
                // Each linked contact must pass SdlContact.EnforcedFieldCheck, whose message is
                // returned as-is. Only the contact whose ID equals the reservation's ContactID is
                // also required to have CarRegistration1 when car registration is enforced.
                for (int i = 0; i < pModel.Contacts.Count; i++)
                {
                    SdlContactModel reservationResponsibility = pModel.Contacts[i];
                    string connectionString = string.Empty;
                    ResponseStruct contactResponse = SdlContact.EnforcedFieldCheck(reservationResponsibility);
                    if (!contactResponse.Result)
                    {
                        connectionString = contactResponse.MessageText;
                        resp.MessageText = connectionString;
                        resp.Result = false;
                        return resp;
                    }
                    if (pModel.ContactID > 0 && pModel.ContactID == pModel.Contacts[i].ContactID)
                    {
                        if (SdlCache.ActiveVenue.EnforceCarReg1 && string.IsNullOrEmpty(pModel.Contacts[i].CarRegistration1))
                        {
                            connectionString = string.Format("Please enter {0}.", "Car Reg No.");
                            resp.MessageText = connectionString;
                            resp.Result = false;
                            return resp;
                        }
                    }
                }
            }
            if (SdlCache.ActiveVenue.EnforceContactText1)
            {
                if (pModel.Contacts != null)
                {
                    // Any contact with ContactText1ID of 1 or less counts as not selected and
                    // fails the whole reservation.
                    if (pModel.Contacts.Any((SdlContactModel C) => C.ContactText1ID <= 1))
                    {
                        resp.MessageText = string.Format("Please select {0}.", SdlCache.ActiveVenue.ContactText1);
                        resp.Result = false;
                        return resp;
                    }
                }
            }
            if (SdlCache.ActiveVenue.EnforceContactText2)
            {
                if (pModel.Contacts != null)
                {
                    // Same rule as above for ContactText2ID: a value of 1 or less on any contact
                    // fails.
                    if (pModel.Contacts.Any((SdlContactModel C) => C.ContactText2ID <= 1))
                    {
                        resp.MessageText = string.Format("Please select {0}.", SdlCache.ActiveVenue.ContactText2);
                        resp.Result = false;
                        return resp;
                    }
                }
            }
            // Fails when no market category is chosen (ID zero or negative) or when the chosen
            // category in the cached list is named "< Unspecified >".
            if (SdlCache.ActiveVenue.EnforceReservationText1 && (pModel.MarketCatID <= 0 || SdlCache.MarketCategories.FirstOrDefault((SdlMarketCategoryModel M) => M.MarketCategoryID == pModel.MarketCatID).Name == "< Unspecified >"))
            {
                resp.MessageText = string.Format("Please select {0}.", SdlCache.ActiveVenue.ReservationText1);
                resp.Result = false;
                return resp;
            }
            // The second reservation caption is satisfied by UserText1 being non-empty. The fourth
            // caption below is likewise tied to UserText3.
            if ((SdlCache.ActiveVenue.EnforceReservationText2 && string.IsNullOrEmpty(pModel.UserText1)))
            {
                resp.MessageText = string.Format("Please select {0}.", SdlCache.ActiveVenue.ReservationText2);
                resp.Result = false;
                return resp;
            }
            if (SdlCache.ActiveVenue.EnforceReservationText3)
            {
                // Looks up the cached name first, then fails on a negative ID, an empty name or
                // the "< Unspecified >" placeholder.
                string sourceReservationText3Name = SdlCache.ReservationText3s.FirstOrDefault((SdlReservationTextThreeModel R) => R.ReservationText3ID == pModel.ReservationText3ID).Name;
                if (pModel.ReservationText3ID < 0 || string.IsNullOrEmpty(sourceReservationText3Name) || sourceReservationText3Name == "< Unspecified >")
                {
                    resp.MessageText = string.Format("Please select {0}.", SdlCache.ActiveVenue.ReservationText3);
                    resp.Result = false;
                    return resp;
                }
            }
            if (SdlCache.ActiveVenue.EnforceReservationText4 && string.IsNullOrEmpty(pModel.UserText3))
            {
                resp.MessageText = string.Format("Please select {0}.", SdlCache.ActiveVenue.ReservationText4);
                resp.Result = false;
                return resp;
            }
            // Only a negative reason ID fails here, so zero passes this rule.
            if (SdlCache.ActiveVenue.EnforceReason && pModel.ResReasonID < 0)
            {
                resp.MessageText = string.Format("Please select {0}.", "Reason");
                resp.Result = false;
                return resp;
            }
            // Mirrors the market-category rule: a referral ID of zero or less, or a referral named
            // "< Unspecified >", fails.
            if (SdlCache.ActiveVenue.EnforceBussinessSource && (pModel.ReferalID <= 0 || SdlCache.Referals.FirstOrDefault((SdlReferalModel R) => R.ReferalID == pModel.ReferalID).Name == "< Unspecified >"))
            {
                resp.MessageText = string.Format("Please select {0}.", "Business Source");
                resp.Result = false;
                return resp;
            }
            if (SdlCache.ActiveVenue.EnforceVoucherNumber && string.IsNullOrEmpty(pModel.Voucher))
            {
                resp.MessageText = string.Format("Please enter {0}.", "Voucher No.");
                resp.Result = false;
                return resp;
            }
            return resp;
        }
        /// <summary>
        /// Acts only when SdhAccountRates reports commission as deducted for the booking account
        /// and rate; otherwise it returns true without touching anything. The first pass cancels
        /// uncancelled transactions of the reservation group. Unless pReverseAll is set, it keeps
        /// negative guest payments without an account (only when pProcessGuestPayment is set),
        /// positive guest payments on an account, and accommodation or miscellaneous-revenue lines
        /// on an account. With pReverseAll, every uncancelled transaction is cancelled and no
        /// invoice is raised.
        /// </summary>
        public static async Task<bool> ProcessDeductDepositCancelation(SdhReservationModel pRes, string pReason, bool pProcessGuestPayment, bool pReverseAll, int pActiveUserID)
        {
            bool commDeducted = await SdhAccountRates.GetCommDeducted(pRes.OtherAccID, pRes.RateNameID);
            if (commDeducted)
            {
                List<SdhTransactionModel> newTrans = await SdhTransaction.GetResGroupTrans(pRes.ReservationID, false, false);
                if (newTrans != null)
                {
                    foreach (SdhTransactionModel item in newTrans)
                    {
                        if (item.CancelTransactionID <= 0)
                        {
                            // Returns false only when the invoice save reports an error. It
                            // returns true when nothing qualified for invoicing.
                            if(!pReverseAll && ((item.AccountID <= 0 && item.PaymentTypeID > 0 && item.PaymentTypeID == (int)PaymentTypes.GuestPayment && pProcessGuestPayment && item.Amount < 0)
                                   || item.AccountID > 0 && (item.PaymentTypeID > 0 && item.PaymentTypeID == (int)PaymentTypes.GuestPayment && item.Amount > 0)
                                   || item.AccountID > 0 && (item.ExpenseTypeID > 0 && (item.ExpenseTypeID == (int)ExpenseTypeIDs.Accommodation || item.ExpenseTypeID == (int)ExpenseTypeIDs.MiscRevenue))))
                            {
                                continue;
                            }
                            await SdhTransaction.CancelTransaction(item, pReason, pActiveUserID);
                        }
                    }
                }
                if (!pReverseAll)
                {
                    if (pRes.OtherAccID > 0)
                    {
                        // Transactions are read again after the cancel pass, so the invoice sees
                        // their state after cancellation.
                        newTrans = await SdhTransaction.GetResGroupTrans(pRes.ReservationID, false, false);
                        if (newTrans != null)
                        {
                            SdhInvoiceModel invoice = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                            invoice.Transactions = new List<SdhTransactionModel>();
                            foreach (SdhTransactionModel item in newTrans)
                            {
                                // Only uncancelled transactions posted to an account are
                                // candidates. The same keep rules as in the cancel pass decide
                                // which ones are left off the invoice.
                                if (item.CancelTransactionID <= 0 && item.AccountID > 0)
                                {
                                    if (((item.AccountID <= 0 && item.PaymentTypeID > 0 && item.PaymentTypeID == (int)PaymentTypes.GuestPayment && pProcessGuestPayment) && item.Amount < 0)
                                        || item.AccountID > 0 && (item.PaymentTypeID > 0 && item.PaymentTypeID == (int)PaymentTypes.GuestPayment && item.Amount > 0)
                                        || item.AccountID > 0 && (item.ExpenseTypeID > 0 && (item.ExpenseTypeID == (int)ExpenseTypeIDs.Accommodation || item.ExpenseTypeID == (int)ExpenseTypeIDs.MiscRevenue)))
                                    {
                                        continue;
                                    }
                                    invoice.Transactions.Add(item);
                                }
                            }
                            // The invoice is saved only when at least one transaction qualified,
                            // and it is billed to the booking account with the reservation ID as
                            // its folio comment.
                            if (invoice.Transactions != null && invoice.Transactions.Count > 0)
                            {
                                invoice.AccountID = pRes.OtherAccID;
                                invoice.Comments = "Folio " + pRes.ReservationID.ToString();
                                invoice.ReservationID = pRes.ReservationID;
                                // SaveInvoice reports failure through its out parameter, so
                                // success is judged by that error text being empty rather than by
                                // the returned invoice.
                                invoice = SdhInvoice.SaveInvoice(invoice, pActiveUserID, out string error, false);
                                return string.IsNullOrEmpty(error);
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Joins the IDs into a comma list (for example 12 and 15 become "12,15"). Returns true
        /// when any of those reservations is flagged as a conference room.
        /// </summary>
        public static async Task<bool> CheckForConfVenueCharge(List<int> pOriginalResIDs)
        {
            string resIDs = string.Join(",", pOriginalResIDs);
            string whereCriteria = $" WHERE ReservationID IN ({ resIDs }) AND IsConfRoom = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}";
            return await DBUtils.Exists("SdReservations", whereCriteria);
        }
        /// <summary>
        /// Looks for open point-of-sale tabs whose RoomName holds this reservation's ID. It first
        /// checks tabs tied to any of the reservation's accounts, then tabs of each contact that
        /// has an account. Unsaved reservations (ID zero or less) return false at once. Exceptions
        /// are logged and give false.
        /// </summary>
        public static async Task<bool> ReservationHasInHouseTables(SdhReservationModel pRes)
        {
            try
            {
                if (pRes.ReservationID <= 0)
                {
                    return false;
                }
                string whereCriteria = " WHERE Closed=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND RoomName=" + pRes.ReservationID.ToString() + " AND AccountID IS NOT NULL ";
                string whereAccs = string.Empty;
                // Builds an OR list of the positive account IDs. For example, OtherAccID 5,
                // AgentID 0 and AgentID2 9 give "AccountID=5 OR AccountID=9", and the OR is only
                // added once an earlier ID is present. With no positive ID, the first query
                // matches a tab on any account.
                if (pRes.OtherAccID > 0)
                {
                    whereAccs = " AccountID=" + pRes.OtherAccID.ToString();
                }
                if (pRes.AgentID > 0)
                {
                    if (pRes.OtherAccID > 0)
                    {
                        whereAccs += " OR ";
                    }
                    whereAccs = whereAccs + " AccountID=" + pRes.AgentID.ToString();
                }
                if (pRes.AgentID2 > 0)
                {
                    if (pRes.OtherAccID > 0 || pRes.AgentID > 0)
                    {
                        whereAccs += " OR ";
                    }
                    whereAccs = whereAccs + " AccountID=" + pRes.AgentID2.ToString();
                }
                if (!string.IsNullOrEmpty(whereAccs))
                {
                    whereCriteria = whereCriteria + " AND (" + whereAccs + ")";
                }
                bool exists = await DBUtils.Exists("SdPosTabs", whereCriteria);
                if (exists)
                {
                    return true;
                }
                if (pRes.Contacts != null && pRes.Contacts.Count > 0)
                {
                    foreach (SdlContactModel item in pRes.Contacts)
                    {
                        // Contacts without an account, or without a saved ID, are skipped. The
                        // first matching open tab ends the search with true.
                        if (item.HaveAccount && item.ContactID > 0)
                        {
                            whereCriteria = " WHERE Closed=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND ContactID=" + item.ContactID.ToString() + " AND RoomName=" + pRes.ReservationID.ToString();
                            exists = await DBUtils.Exists("SdPosTabs", whereCriteria);
                            if (exists)
                            {
                                return true;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Utils, "", ex);
            }
            return false;
        }
        /// <summary>
        /// Sums adults and all three child counts across every reservation in the group. The
        /// aggregate yields a single row, and the loop keeps that row's value as the result.
        /// </summary>
        public static async Task<int> GetGroupResPax (int pGroupReservationFolio)
        {
            int Pax = 0;
            DataSet dsdta = new DataSet();
            using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                string query = "SELECT SUM(Adults + Child1 + Child2 + Child3) FROM SdReservations WITH (NOLOCK) WHERE Group_ReservationID = " + pGroupReservationFolio.ToString();
                DB.CreateCommand(query);
                using (DbDataAdapter adapter = await DB.CreateAdapter())
                {
                    adapter.Fill(dsdta);
                }
            }
            DataTable dtdta = new DataTable();
            if (dsdta != null && dsdta.Tables != null) { dtdta = dsdta.Tables[0]; }
            if (dtdta.Rows != null && dtdta.Rows.Count > 0)
            {
                foreach (DataRow dr in dtdta.Rows)
                {
                    Pax = Convert.ToInt32(dr[0]);
                }
            }
            return Pax;
        }
        /// <summary>
        /// Returns the number of rows found for this reservation whose ContactID is not 1, not the
        /// contact ID itself, so callers get a count.
        /// </summary>
        public static async Task<int> GetReservationContactID(int pReservationID)
        {
            DataSet dsdta = new DataSet();
            using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                string query = "(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE ContactID <> 1 AND ReservationID = " + pReservationID.ToString() + ")";
                DB.CreateCommand(query);
                using (DbDataAdapter adapter = await DB.CreateAdapter())
                {
                    adapter.Fill(dsdta);
                }
            }
            DataTable dtdta = new DataTable();
            if (dsdta != null && dsdta.Tables != null) { dtdta = dsdta.Tables[0]; }
            return dtdta.Rows.Count;
        }
        /// <summary>
        /// Sums pax over the group's active, non-no-show reservations, treating NULL counts as
        /// zero, and returns true when the sum is above zero. For example, reservations with 2 and
        /// 0 guests sum to 2 and give true. The first row read decides the result, and any
        /// exception is logged and gives false.
        /// </summary>
        public static async Task<bool> GroupReservationsAllHavePax(int pGroupReservationFolio)
        {
            try
            {
                string query = "SELECT SUM( ISNULL(Adults, 0) + ISNULL(Child1, 0) + ISNULL(Child2, 0) + ISNULL(Child3, 0) ) FROM " + SdlCache.GetSharedTableName("SdReservations") + " WITH (NOLOCK) WHERE Group_ReservationID=" + pGroupReservationFolio.ToString() + " AND SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                return await DB.SQLGetId(SQLdta, 0) > 0;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Utils, "", ex);
            }
            return false;
        }
        /// <summary>
        /// Finds uncancelled package transactions whose ProductID is above 1000. With pUseOriginal,
        /// transactions transferred away from this reservation count as well as those still on it.
        /// </summary>
        public static async Task<bool> HasPackageExtras (int pResID, bool pUseOriginal)
        {
            string whereCriteria = " WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.Package_RateNameID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID > 1000";
            if (pUseOriginal)
            {
                whereCriteria = whereCriteria + " AND (SdTransactions.TransferedFrom_ReservationID=" + pResID.ToString() + " OR SdTransactions.ReservationID=" + pResID.ToString() + ")";
            }
            else
            {
                whereCriteria = whereCriteria + " AND SdTransactions.ReservationID=" + pResID.ToString();
            }
            return await DBUtils.Exists("SdTransactions", whereCriteria);
        }
        /// <summary>
        /// Relies on the counts list lining up by index with SdlCache.Products, so count i belongs
        /// to product i. Counts beyond the cached product list are ignored.
        /// </summary>
        public static async Task<List<AvailableProductsStruct>> GetAvailableProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID, bool pConference)
        {
            List<AvailableProductsStruct> retList = new List<AvailableProductsStruct>();
            List<int> numProds = await SdlVenueInfo.CountReservationsOnAllProducts(pDateArrival, pDateDeparture, pStartTime, pEndTime, pIgnoreResID);
            if(numProds != null)
            {
                for(int i = 0; i < numProds.Count; i++)
                {
                    if(i < SdlCache.Products.Count)
                    {
                        SdhProductModel prod = SdlCache.Products[i];
                        // A product is offered only when nothing is booked on it in the period, it
                        // is active and not hidden, its type is of the requested kind (conference
                        // or room), and that type belongs to the active venue.
                        if (numProds[i] == 0 && prod.IsActive && !prod.IsHidden)
                        {
                            SdhProductTypeModel ptModel = SdlCache.ProductTypes.FirstOrDefault((SdhProductTypeModel pt) => pt.ProductTypeID == prod.ProductTypeID);
                            if(ptModel.ProductTypeID > 0)
                            {
                                foreach (SdhProductTypeModel ptm in SdlCache.ProductTypes)
                                {
                                    if(ptm.ProductTypeID == prod.ProductTypeID)
                                    {
                                        // The loop stops at the first cached type with the
                                        // product's type ID once its kind matches, even when the
                                        // venue test then excludes it. Is24Hours is copied from
                                        // the type found by FirstOrDefault.
                                        if((pConference && ptm.ProductTypeType == ProductTypeTypes.Conference) || (!pConference && ptm.ProductTypeType == ProductTypeTypes.Room))
                                        {
                                            if(ptm.VenueID == SdlCache.ActiveVenue.VenueID)
                                            {
                                                retList.Add(new AvailableProductsStruct()
                                                {
                                                    ProductID = prod.ProductID,
                                                    ProductName = prod.Name,
                                                    ProductDescription = prod.Description,
                                                    ProductTypeID = ptm.ProductTypeID,
                                                    ProductTypeName = ptm.Name,
                                                    Is24Hours = ptModel.Is24Hours
                                                });
                                            }
                                            break;
                                        }
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
            return retList;
        }
        /// <summary>
        /// Lists conference master bookings (IsConference set and IsConfRoom not set) that are
        /// active and depart today or later. Both dates are formatted as "dd MMMM yyyy" strings. A
        /// failure is logged and returns whatever was collected before it.
        /// </summary>
        public static async Task<List<ConfListStruct>> GetActiveConferences()
        {
            List<ConfListStruct> confList = new List<ConfListStruct>();
            try
            {
                string query = "SELECT ReservationID,GroupName,DateArrival,DateDepart FROM SdReservations WITH (NOLOCK) WHERE IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND DateDepart>=@DateDepart";
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query);
                    DB.AddParameter("@DateDepart", System.Data.DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate().Date, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                confList.Add(new ConfListStruct
                                {
                                    ReservationID = await DB.SQLGetId(SQLdta, 0),
                                    GroupName = await DB.SQLGetString(SQLdta, 1),
                                    DateArrival = (await DB.SQLGetDateTime(SQLdta, 2)).ToString("dd MMMM yyyy"),
                                    DateDepart = (await DB.SQLGetDateTime(SQLdta, 3)).ToString("dd MMMM yyyy")
                                });
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Utils, "", ex);
            }
            return confList;
        }
        /// <summary>
        /// Compares the new per-day rates with the ones stored on the reservation, logs each
        /// change, cancels that day's charges where needed, saves the new rates and then
        /// regenerates charges when the venue automates transactions. Result stays false when
        /// pDayRates is null or the save fails. Rate warnings can come back in MessageText while
        /// Result is true.
        /// </summary>
        public static async Task<ResponseStruct> DoResDayRates(int pReservationID, List<ReservationRatesModel> pDayRates, string pActiveTerminalNo, int pActiveUserID)
        {
            ResponseStruct response = new ResponseStruct() { ID = pReservationID, Result = false, CaptionText = string.Empty, MessageText = string.Empty };
            SdhReservationModel res = await SdhReservation.Load(pReservationID);
            if(pDayRates != null)
            {
                List<TransactionsReversalDetail> reverseReservationTrans = new List<TransactionsReversalDetail>();
                // With no stored day rates there is nothing to compare, so each new day is only
                // written to the activity log.
                if (res.ReservationRates == null)
                {
                    foreach(ReservationRatesModel rrm in pDayRates)
                    {
                        await SdlActivityLog.AddActivity("Day rate added for " + rrm.Date.ToString("dd MMMM yyyy") + " - " + rrm.RateName + " for " + rrm.Adults.ToString() + " adults and " + (rrm.Child1 + rrm.Child2 + rrm.Child3).ToString() + " children.", ActivityCategory.Reservation, pReservationID, pActiveUserID);
                    }
                }
                else
                {
                    foreach(ReservationRatesModel rrm in pDayRates)
                    {
                        foreach(ReservationRatesModel rrm2 in res.ReservationRates)
                        {
                            // Days are matched by calendar date only. A new day with no stored
                            // counterpart is neither logged nor reversed here.
                            if(rrm.Date.Date == rrm2.Date.Date)
                            {
                                if (rrm.RateNameID == rrm2.RateNameID && rrm.CustomRateID == rrm2.CustomRateID && rrm.RateChanged == false && rrm.Adults == rrm2.Adults && rrm.Child1 == rrm2.Child1 && rrm.Child2 == rrm2.Child2 && rrm.Child3 == rrm2.Child3)
                                {
                                    break;
                                }
                                // A changed rate name, custom rate or RateChanged flag reverses
                                // that day with the rate reason. Otherwise a change in any adult
                                // or child count reverses it with the pax reason. An identical day
                                // breaks out earlier with no action.
                                if(rrm.RateNameID != rrm2.RateNameID || rrm.CustomRateID != rrm2.CustomRateID || rrm.RateChanged == true)
                                {
                                    reverseReservationTrans.Add(new TransactionsReversalDetail()
                                    {
                                        ReservationID = rrm2.ReservationID,
                                        Reason = "Day rates were changed.",
                                        Date = rrm2.Date
                                    });
                                    await SdlActivityLog.AddActivity("Day rate changed from " + rrm2.RateName + " to " + rrm.RateName + " for " + rrm.Date.ToString("dd MMMM yyyy") + " for " + rrm.Adults.ToString() + " adults and " + (rrm.Child1 + rrm.Child2 + rrm.Child3).ToString() + " children.", ActivityCategory.Reservation, pReservationID, pActiveUserID);
                                    break;
                                }
                                else if(rrm.Adults != rrm2.Adults || rrm.Child1 != rrm2.Child1 || rrm.Child2 != rrm2.Child2 || rrm.Child3 != rrm2.Child3)
                                {
                                    reverseReservationTrans.Add(new TransactionsReversalDetail()
                                    {
                                        ReservationID = rrm2.ReservationID,
                                        Reason = "Day rates pax was changed.",
                                        Date = rrm2.Date
                                    });
                                    await SdlActivityLog.AddActivity("Day rate pax was changed to " + rrm.Adults.ToString() + " adults and " + (rrm.Child1 + rrm.Child2 + rrm.Child3).ToString() + " children for " + rrm.RateName + " for " + rrm.Date.ToString("dd MMMM yyyy"), ActivityCategory.Reservation, pReservationID, pActiveUserID);
                                    break;
                                }
                            }                            
                        }
                    }
                }
                // Per-date reversals take precedence. The whole-stay ReverseAccom runs only when
                // none were collected, no rates were stored before and at least one new day was
                // given.
                if(reverseReservationTrans.Count > 0)
                {
                    foreach (TransactionsReversalDetail trd in reverseReservationTrans)
                    {
                        await SdhTransaction.CancelDayRateTransactionsForDate(trd.ReservationID, trd.Date, trd.Reason, pActiveUserID);
                    }
                }
                else if (res.ReservationRates == null && pDayRates.Count > 0)
                {
                    SdhTransaction.ReverseAccom(res, out List<string> tabCodes, "Per Day rates changed", pActiveUserID, true);
                }
                // The new list replaces the stored one before saving, so the charge generation
                // below reads the new day rates.
                res.ReservationRates = pDayRates;
                var saveResponse = await SdhReservation.Save(res, pActiveUserID);
                if (saveResponse.Saved)
                {
                    response.Result = true;
                    if (await SdlVenueInfo.AutomateTransactions(res) != AutomateTransConsts.None)
                    {
                        // A folio below zero is charged as a single reservation, while any other
                        // value, including zero, is charged through its group. The charge master
                        // and arrival date are passed on for groups.
                        if (res.GroupReservationFolio < 0)
                        {
                            SdhTransactionGenerate generate = new SdhTransactionGenerate(pActiveTerminalNo);
                            List<SdhTransactionModel> reportTrans = await generate.ChargeReservation(res, true, res.RateNameID, pActiveUserID, true, true);
                            // For reservations whose ResTypeID is not 1, generated charges with an
                            // amount of exactly zero are listed as "date - product name -
                            // description" lines. The list is returned with the caption "Rates"
                            // while Result stays true.
                            if (res.ResTypeID != 1)
                            {
                                if (reportTrans != null)
                                {
                                    bool account = false;
                                    string errLines = "No rate has been defined for the following:\n";
                                    for (int i = 0; i < reportTrans.Count; i++)
                                    {
                                        if (reportTrans[i].Amount == 0M)
                                        {
                                            account = true;
                                            errLines += "\n" + reportTrans[i].DateEffective.ToString("dd MMMM yyyy") + " - " + SdhProduct.GetProductName(reportTrans[i].ProductID) + " - " + SdhProduct.GetProductDescription(reportTrans[i].ProductID);
                                        }
                                    }
                                    if (account)
                                    {
                                        response.MessageText = errLines;
                                        response.CaptionText = "Rates";
                                    }
                                }
                            }
                        }
                        else
                        {
                            SdhTransactionGenerate generate = new SdhTransactionGenerate(pActiveTerminalNo);
                            await generate.ChargeGroupReservations(res.GroupReservationFolio, res.ChargeMaster, pActiveUserID, res.DateArrival);
                        }
                    }
                }
            }
            return response;
        }
    }
}
