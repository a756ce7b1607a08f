/*
 * Stores automated correspondence rules in the SdlAutomatedCorrespondence table and runs them. A
 * run sends an HTML document by email, with optional SMS and WhatsApp messages, to the people
 * linked to a reservation, a transaction, or a birthday or anniversary contact.
 * DoAutomatedCorrespondence is the entry point: it loads the rules of one
 * AutomatedCorrespondenceType with LoadAll and hands ACC_RES rules to the scheduled date-based
 * pass, CONF rules to the reservation-change pass and TRANS rules to the transaction pass. Each
 * pass filters rules against the reservation and sends the matches through
 * sendReservationsAutomatedCorespondence, which picks recipients and document and invoice types,
 * fills the document's variables and calls sendAutomatedEmail. Multi-select filters are stored as
 * comma-separated ID strings or the markers "all" and "allACC", which
 * SaveAutomatedCorrespondenceEntry writes and LoadAll reads back, while venue settings come from
 * the shared SdlCache.ActiveVenue.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Newtonsoft.Json;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Twilio;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;

namespace BelraBex
{
    /// <summary>
    /// Has only static methods and no fields, so every call works from its arguments, the database
    /// and SdlCache.ActiveVenue. Rule editing (LoadAll, GetAutomatedEntryDetails,
    /// SaveAutomatedCorrespondenceEntry, DeleteAutomateCorrespondenceEntry) and rule execution
    /// (DoAutomatedCorrespondence and its private helpers) both work on
    /// AutomateWebCorrespondenceModel.
    /// </summary>
    public class AutomateWebCorrespondence
    {
        /// <summary>
        /// Reads rules from SdlAutomatedCorrespondence into models. ACC_RES, CONF and TRANS add a
        /// WHERE on AutomatedType; any other value, such as ALL, adds none and returns every row.
        /// Scalar columns are copied across unchanged. Each list column becomes a selection set:
        /// the text "all" sets AllSelected, and anything else is split on commas into string IDs. A
        /// failure is logged and the entries read before it are returned, so callers get a possibly
        /// short list instead of an exception.
        /// </summary>
        public static async Task<List<AutomateWebCorrespondenceModel>> LoadAll(AutomatedCorrespondenceType pAutomated)
        {
            // Created before the try so that an empty table or a failed query still gives an empty
            // list rather than null.
            List<AutomateWebCorrespondenceModel> entries = new List<AutomateWebCorrespondenceModel>();
            try
            {
                string sql = "SELECT  AutomateID, OptionID, HTMLDocID, Days, Choice1, Choice2, Choice3, Choice4, ReservationStatus1IDs, ReservationStatus2IDs, Type, PaymentTypeIDs, RefundTypeIDs, ExpenseTypeIDs, ProductIDs, ExludeCompaniesIDs, SMSMessage, EntryDisplayText, SendSMS, SendEmail, AutomatedType, AutoSendFor, Choice5, Choice6, SendTo, IsDeposit, RateNameIDs, SendWhatsApp FROM SdlAutomatedCorrespondence WITH (NOLOCK)";
                // The filter is the enum's integer value concatenated into the text, so for CONF
                // the query ends with " WHERE AutomatedType =" followed by that integer. No branch
                // matches ALL, which is how GetAutomatedEntryDetails gets every rule.
                if (pAutomated == AutomatedCorrespondenceType.ACC_RES)
                    sql += " WHERE AutomatedType =" + ((int)AutomatedCorrespondenceType.ACC_RES);
                else if (pAutomated == AutomatedCorrespondenceType.CONF)
                    sql += " WHERE AutomatedType =" + ((int)AutomatedCorrespondenceType.CONF);
                else if (pAutomated == AutomatedCorrespondenceType.TRANS)
                    sql += " WHERE AutomatedType =" + ((int)AutomatedCorrespondenceType.TRANS);

                // A handler is created for each call and disposed when the using block ends, after
                // the reader has been read to the end.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // With no rows the loop never runs and the empty list is returned.
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // One model per row. A list column that is null or empty leaves
                                // that selection set as the model created it, with nothing added
                                // and AllSelected not set.
                                AutomateWebCorrespondenceModel entry = new AutomateWebCorrespondenceModel();
                                entry.AutomateID = await DB.SQLGetId(SQLdta, "AutomateID");
                                entry.OptionID = await DB.SQLGetId(SQLdta, "OptionID");
                                entry.HTMLDocID = await DB.SQLGetId(SQLdta, "HTMLDocID");
                                entry.Days = await DB.SQLGetId(SQLdta, "Days");
                                entry.Choice1 = await DB.SQLGetId(SQLdta, "Choice1");
                                entry.Choice2 = await DB.SQLGetId(SQLdta, "Choice2");
                                entry.Choice3 = await DB.SQLGetId(SQLdta, "Choice3");
                                entry.Choice4 = await DB.SQLGetId(SQLdta, "Choice4");

                                // Every list column follows the same pattern: it is read once to
                                // test for null or empty, then read again for the value. "all"
                                // sets AllSelected and leaves IDs empty; otherwise "3,4" becomes
                                // the IDs "3" and "4". The split does not trim, so "3, 4" keeps "
                                // 4" with its leading space. SaveAutomatedCorrespondenceEntry
                                // writes these strings in the same shape.
                                if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, "ReservationStatus1IDs")))
                                {
                                    var ReservationStatus1IDs = await DB.SQLGetString(SQLdta, "ReservationStatus1IDs");
                                    if (ReservationStatus1IDs == "all")
                                        entry.ReservationStatus1IDs.AllSelected = true;
                                    else
                                        foreach (string id in ReservationStatus1IDs.Split(','))
                                            entry.ReservationStatus1IDs.IDs.Add(id);
                                }
                                if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, "ReservationStatus2IDs")))
                                {
                                    var ReservationStatus2IDs = await DB.SQLGetString(SQLdta, "ReservationStatus2IDs");
                                    if (ReservationStatus2IDs == "all")
                                        entry.ReservationStatus2IDs.AllSelected = true;
                                    else
                                        foreach (string id in ReservationStatus2IDs.Split(','))
                                            entry.ReservationStatus2IDs.IDs.Add(id);
                                }
                                // Every value is read by column name, so reading order does not
                                // have to follow the SELECT order.
                                entry.Type = await DB.SQLGetId(SQLdta, "Type");
                                if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, "PaymentTypeIDs")))
                                {
                                    var PaymentTypeIDs = await DB.SQLGetString(SQLdta, "PaymentTypeIDs");
                                    if (PaymentTypeIDs == "all")
                                        entry.PaymentTypeIDs.AllSelected = true;
                                    else
                                        foreach (string id in PaymentTypeIDs.Split(','))
                                            entry.PaymentTypeIDs.IDs.Add(id);
                                }
                                if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, "RefundTypeIDs")))
                                {
                                    var RefundTypeIDs = await DB.SQLGetString(SQLdta, "RefundTypeIDs");
                                    if (RefundTypeIDs == "all")
                                        entry.RefundTypeIDs.AllSelected = true;
                                    else
                                        foreach (string id in RefundTypeIDs.Split(','))
                                            entry.RefundTypeIDs.IDs.Add(id);
                                }
                                if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, "ExpenseTypeIDs")))
                                {
                                    var ExpenseTypeIDs = await DB.SQLGetString(SQLdta, "ExpenseTypeIDs");
                                    if (ExpenseTypeIDs == "all")
                                        entry.ExpenseTypeIDs.AllSelected = true;
                                    else
                                        foreach (string id in ExpenseTypeIDs.Split(','))
                                            entry.ExpenseTypeIDs.IDs.Add(id);
                                }
                                if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, "ProductIDs")))
                                {
                                    var ProductIDs = await DB.SQLGetString(SQLdta, "ProductIDs");
                                    if (ProductIDs == "all")
                                        entry.ProductIDs.AllSelected = true;
                                    else
                                        foreach (string id in ProductIDs.Split(','))
                                            entry.ProductIDs.IDs.Add(id);
                                }
                                // Company exclusions use their own marker.
                                // SaveAutomatedCorrespondenceEntry writes "allACC" for all
                                // companies and appends ",-1" when the guest marker is selected,
                                // so "allACC,-1" loads as AllSelected with the single ID "-1".
                                if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, "ExludeCompaniesIDs")))
                                {
                                    var ExludeCompaniesIDs = await DB.SQLGetString(SQLdta, "ExludeCompaniesIDs");
                                    // Contains is used, not equality, so the marker is still found
                                    // when ",-1" follows it. Other IDs in a string that holds
                                    // "allACC" are not loaded.
                                    if (ExludeCompaniesIDs.Contains("allACC"))
                                    {
                                        entry.ExludeCompaniesIDs.AllSelected = true;
                                        if (ExludeCompaniesIDs.Contains("-1"))
                                        {
                                            entry.ExludeCompaniesIDs.IDs.Add("-1");
                                        }
                                    }
                                    else
                                    {
                                        // Without the marker every comma-separated value becomes
                                        // an ID. "-1" is kept as an ordinary ID here;
                                        // GetAutomatedEntryDetails and
                                        // sendReservationsAutomatedCorespondence treat it as the
                                        // guest marker.
                                        foreach (string id in ExludeCompaniesIDs.Split(','))
                                            entry.ExludeCompaniesIDs.IDs.Add(id);
                                    }
                                }
                                entry.SMSMessage = await DB.SQLGetString(SQLdta, "SMSMessage");
                                entry.EntryDisplayText = await DB.SQLGetString(SQLdta, "EntryDisplayText");
                                entry.SendSMS = await DB.SQLGetBoolean(SQLdta, "SendSMS");
                                entry.SendEmail = await DB.SQLGetBoolean(SQLdta, "SendEmail");
                                entry.AutomatedType = await DB.SQLGetId(SQLdta, "AutomatedType");
                                entry.AutoSendFor = await DB.SQLGetId(SQLdta, "AutoSendFor");
                                entry.Choice5 = await DB.SQLGetId(SQLdta, "Choice5");
                                entry.Choice6 = await DB.SQLGetId(SQLdta, "Choice6");
                                entry.SendTo = await DB.SQLGetId(SQLdta, "SendTo");
                                entry.IsDeposit = await DB.SQLGetBoolean(SQLdta, "IsDeposit");
                                // The RateNameIDs column fills the model's RateNames set, using
                                // the same "all" and comma rules as the other lists.
                                if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, "RateNameIDs")))
                                {
                                    var rateIDs = await DB.SQLGetString(SQLdta, "RateNameIDs");
                                    if (rateIDs == "all")
                                        entry.RateNames.AllSelected = true;
                                    else
                                        foreach (var id in rateIDs.Split(','))
                                            entry.RateNames.IDs.Add(id);
                                }
                                entry.SendWhatsApp = await DB.SQLGetBoolean(SQLdta, "SendWhatsApp");
                                entries.Add(entry);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Logged against the active venue with an empty message. The exception is not
                // rethrown, so the method returns whatever was read before it.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.AUTOMATED_CORRESPONDENCE, "", ex);
            }

            // Both the normal path and the logged-failure path reach this one return.
            return entries;
        }

        /// <summary>
        /// Builds a readable summary of one rule: its display text, its OptionID as RuleID, and
        /// lists of names for each filter that applies to that OptionID. Stored IDs are turned into
        /// names through the Sdh and Sdl lookup helpers. A missing rule gives the default object
        /// with RuleID -1 and empty lists. A failure part-way is logged, and the lists keep the
        /// names added so far.
        /// </summary>
        public static async Task<EntryDetails> GetAutomatedEntryDetails(int pEntryID)
        {
            // Every list is created up front so callers can read all of them without null checks,
            // whichever branches run below.
            EntryDetails entryDetails = new EntryDetails()
            {
                Description = "",
                RuleID = -1,
                Companies = new List<string>(),
                Rates = new List<string>(),
                Payments = new List<string>(),
                Expenses = new List<string>(),
                Products = new List<string>(),
                Refunds = new List<string>(),
                Statuses1 = new List<string>(),
                Statuses2 = new List<string>()
            };

            // Loads every rule and searches in memory by AutomateID instead of querying a single
            // row. An ID that matches nothing leaves entry null.
            AutomateWebCorrespondenceModel entry = (await LoadAll(AutomatedCorrespondenceType.ALL)).Find(autoCorrRule => autoCorrRule.AutomateID == pEntryID);
            if (entry == null)
            {
                return entryDetails;
            }

            try
            {
                entryDetails.Description = entry.EntryDisplayText;
                // RuleID carries the OptionID, not the AutomateID, so callers can tell which of
                // the filter lists apply.
                entryDetails.RuleID = entry.OptionID;

                // OptionIDs 8 and 9 have no company list. For the others, AllSelected adds "< All
                // Companies >", an ID of "-1" adds "< All Guests >", and each remaining ID is
                // looked up as an account. For example, AllSelected with IDs ["-1"] gives "< All
                // Companies >" then "< All Guests >". IDs ["-1", "12"] without AllSelected give "<
                // All Guests >" followed by the name of account 12.
                if (entry.OptionID != 8 && entry.OptionID != 9)
                {
                    if (entry.ExludeCompaniesIDs.AllSelected)
                        entryDetails.Companies.Add("< All Companies >");
                    // The null-conditional makes a null IDs list compare as false, so it is
                    // skipped instead of throwing.
                    if (entry.ExludeCompaniesIDs.IDs?.Count > 0)
                    {
                        if (entry.ExludeCompaniesIDs.IDs.Contains("-1"))
                            entryDetails.Companies.Add("< All Guests >");

                        foreach (var id in entry.ExludeCompaniesIDs.IDs)
                            if (id != "-1")
                                entryDetails.Companies.Add(await GarletorAccount.GetName(Convert.ToInt32(id)));
                    }
                }

                // Rate filters apply only to OptionIDs 1 to 7. AllSelected shows one placeholder
                // in place of the names.
                if (entry.OptionID >= 1 && entry.OptionID <= 7)
                {
                    if (entry.RateNames.AllSelected)
                        entryDetails.Rates.Add("< All Rates >");
                    else
                        foreach (var id in entry.RateNames.IDs)
                            entryDetails.Rates.Add(SdhRateName.GetRateName(Convert.ToInt32(id)));
                }

                // Each transaction-driven option fills only its own list: 10 payments, 11 refunds,
                // 12 products and 13 expenses.
                if (entry.OptionID == 10)
                {
                    if (entry.PaymentTypeIDs.AllSelected)
                        entryDetails.Payments.Add("< All Payments >");
                    else
                        foreach (var id in entry.PaymentTypeIDs.IDs)
                            entryDetails.Payments.Add(SdlPaymentType.GetPaymentTypeName(Convert.ToInt32(id)));
                }

                if (entry.OptionID == 13)
                {
                    if (entry.ExpenseTypeIDs.AllSelected)
                        entryDetails.Expenses.Add("< All Expenses >");
                    else
                        foreach (var id in entry.ExpenseTypeIDs.IDs)
                            entryDetails.Expenses.Add(SdlExpenseType.GetExpenseTypeName(Convert.ToInt32(id)));
                }

                if (entry.OptionID == 12)
                {
                    if (entry.ProductIDs.AllSelected)
                        entryDetails.Products.Add("< All Products >");
                    else
                        foreach (var id in entry.ProductIDs.IDs)
                            entryDetails.Products.Add(SdhProduct.GetProductName(Convert.ToInt32(id)));
                }

                // Refund IDs are payment type IDs, so their names come from SdlPaymentType, as for
                // OptionID 10.
                if (entry.OptionID == 11)
                {
                    if (entry.RefundTypeIDs.AllSelected)
                        entryDetails.Refunds.Add("< All Refunds >");
                    else
                        foreach (var id in entry.RefundTypeIDs.IDs)
                            entryDetails.Refunds.Add(SdlPaymentType.GetPaymentTypeName(Convert.ToInt32(id)));
                }

                // The first status list is shown for every OptionID except 5, 8 and 9, with names
                // taken from each reservation status's Description.
                if (entry.OptionID != 5 && entry.OptionID != 8 && entry.OptionID != 9)
                {
                    if (entry.ReservationStatus1IDs.AllSelected)
                        entryDetails.Statuses1.Add("< All Statuses >");
                    else
                        foreach (var id in entry.ReservationStatus1IDs.IDs)
                            entryDetails.Statuses1.Add(SdlReservationStatus.GetReservationStatus(Convert.ToInt32(id)).Description);
                }

                // Only OptionIDs 4, 6 and 9 show a second status list. The sending passes use it
                // as the status a reservation moves to for 4 and 6.
                if (entry.OptionID == 4 || entry.OptionID == 6 || entry.OptionID == 9)
                {
                    if (entry.ReservationStatus2IDs.AllSelected)
                        entryDetails.Statuses2.Add("< All Statuses >");
                    else
                        foreach (var id in entry.ReservationStatus2IDs.IDs)
                            entryDetails.Statuses2.Add(SdlReservationStatus.GetReservationStatus(Convert.ToInt32(id)).Description);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.AUTOMATED_CORRESPONDENCE, "Error in GetAutomatedEntryDetails", ex);
            }

            return entryDetails;
        }

        /// <summary>
        /// Inserts the model as a new row and returns the same instance with Saved and
        /// EntryDisplayText updated. The display text is built first, then each selection set is
        /// flattened to the string form LoadAll reads back, then a single INSERT runs. This method
        /// only inserts, so saving a rule that was loaded adds another row. The new row's
        /// AutomateID is not read back into pEntry. Insert failures are logged and rethrown inside
        /// a new Exception.
        /// </summary>
        public static async Task<AutomateWebCorrespondenceModel> SaveAutomatedCorrespondenceEntry(AutomateWebCorrespondenceModel pEntry)
        {
            // Reset so that the returned model reports Saved only when the INSERT affects at least
            // one row.
            pEntry.Saved = false;

            // Any display text passed in is replaced. This call is outside the try, so a failure
            // while building the text, such as the document load or Int32.Parse on a status ID,
            // propagates without being wrapped or logged.
            pEntry.EntryDisplayText = await setAutomatedCorrespondenceDisplayText(pEntry);


            // Each of these stays an empty string when its set is neither AllSelected nor holds
            // any IDs.
            string resStatus1 = "", resStatus2 = "", excludeComp = "", payments = "", refunds = "", expenses = "", products = "", ratenameIDs = "";
            // AllSelected takes precedence over IDs. IDs ["2", "3"] without AllSelected become
            // "2,3", which LoadAll splits back into the same two strings.
            if (pEntry.ReservationStatus1IDs.AllSelected)
                resStatus1 = "all";
            else if (pEntry.ReservationStatus1IDs.IDs != null && pEntry.ReservationStatus1IDs.IDs.Count > 0)
                resStatus1 = String.Join(",", pEntry.ReservationStatus1IDs.IDs);

            if (pEntry.ReservationStatus2IDs.AllSelected)
                resStatus2 = "all";
            else if (pEntry.ReservationStatus2IDs.IDs != null && pEntry.ReservationStatus2IDs.IDs.Count > 0)
                resStatus2 = String.Join(",", pEntry.ReservationStatus2IDs.IDs);

            // Companies write "allACC" instead of "all", and only the guest marker is kept with
            // it. AllSelected with IDs ["-1", "7"] becomes "allACC,-1" and drops 7, while the same
            // IDs without AllSelected become "-1,7".
            if (pEntry.ExludeCompaniesIDs.AllSelected)
            {
                excludeComp = "allACC";
                if (pEntry.ExludeCompaniesIDs.IDs != null && pEntry.ExludeCompaniesIDs.IDs.Count > 0)
                    if (pEntry.ExludeCompaniesIDs.IDs.Contains("-1"))
                    {
                        excludeComp += ",-1";
                    }
            }
            else if (pEntry.ExludeCompaniesIDs.IDs != null && pEntry.ExludeCompaniesIDs.IDs.Count > 0)
                excludeComp = String.Join(",", pEntry.ExludeCompaniesIDs.IDs);

            if (pEntry.PaymentTypeIDs.AllSelected)
                payments = "all";
            else if (pEntry.PaymentTypeIDs.IDs != null && pEntry.PaymentTypeIDs.IDs.Count > 0)
                payments = String.Join(",", pEntry.PaymentTypeIDs.IDs);

            if (pEntry.RefundTypeIDs.AllSelected)
                refunds = "all";
            else if (pEntry.RefundTypeIDs.IDs != null && pEntry.RefundTypeIDs.IDs.Count > 0)
                refunds = String.Join(",", pEntry.RefundTypeIDs.IDs);

            if (pEntry.ExpenseTypeIDs.AllSelected)
                expenses = "all";
            else if (pEntry.ExpenseTypeIDs.IDs != null && pEntry.ExpenseTypeIDs.IDs.Count > 0)
                expenses = String.Join(",", pEntry.ExpenseTypeIDs.IDs);

            if (pEntry.ProductIDs.AllSelected)
                products = "all";
            else if (pEntry.ProductIDs.IDs != null && pEntry.ProductIDs.IDs.Count > 0)
                products = String.Join(",", pEntry.ProductIDs.IDs);

            if (pEntry.RateNames.AllSelected)
                ratenameIDs = "all";
            else if (pEntry.RateNames.IDs != null && pEntry.RateNames.IDs.Count > 0)
                ratenameIDs = String.Join(",", pEntry.RateNames.IDs);

            try
            {
                // Values are concatenated through the DBUtils and DatabaseHandler formatting
                // helpers. The VALUES list must match the column list one for one, so a column
                // added on either side must be added to the other at the same position. AutomateID
                // is not part of the insert.
                string sql = @"INSERT INTO SdlAutomatedCorrespondence (OptionID,HTMLDocID,Days,Choice1,Choice2,Choice3,Choice4,ReservationStatus1IDs,ReservationStatus2IDs,Type,PaymentTypeIDs,RefundTypeIDs,ExpenseTypeIDs,ProductIDs,ExludeCompaniesIDs,SMSMessage,EntryDisplayText,SendSMS,SendEmail,AutomatedType,AutoSendFor,Choice5,Choice6,SendTo,IsDeposit, RateNameIDs, SendWhatsApp) 
VALUES(" + DBUtils.SQLSetIdStr(pEntry.OptionID) + "," + DBUtils.SQLSetIdStr(pEntry.HTMLDocID) + "," + DBUtils.SQLSetIdStr(pEntry.Days) + "," + DBUtils.SQLSetIdStr(pEntry.Choice1) + "," + DBUtils.SQLSetIdStr(pEntry.Choice2) + "," + DBUtils.SQLSetIdStr(pEntry.Choice3) + "," + DBUtils.SQLSetIdStr(pEntry.Choice4) + " ," + DBUtils.SQLString(resStatus1, true) + "," + DBUtils.SQLString(resStatus2, true) + "," + DBUtils.SQLSetIdStr(pEntry.Type) + "," + DBUtils.SQLString(payments, true) + "," + DBUtils.SQLString(refunds, true) + "," + DBUtils.SQLString(expenses, true) + "," + DBUtils.SQLString(products, true) + "," + DBUtils.SQLString(excludeComp, true) + "," + DBUtils.SQLString(pEntry.SMSMessage, true) + "," + DBUtils.SQLString(pEntry.EntryDisplayText, true) + "," + DatabaseHandler.SQLBoolean(pEntry.SendSMS) + "," + DatabaseHandler.SQLBoolean(pEntry.SendEmail) + "," + DBUtils.SQLSetIdStr(pEntry.AutomatedType) + "," + DBUtils.SQLSetIdStr(pEntry.AutoSendFor) + "," + DBUtils.SQLSetIdStr(pEntry.Choice5) + "," + DBUtils.SQLSetIdStr(pEntry.Choice6) + "," + DBUtils.SQLSetIdStr(pEntry.SendTo) + "," + DatabaseHandler.SQLBoolean(pEntry.IsDeposit) + ", " + DBUtils.SQLString(ratenameIDs, true) + ", " + DatabaseHandler.SQLBoolean(pEntry.SendWhatsApp) + ")";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    // Saved becomes true only when ExecuteNonQuery reports more than zero rows.
                    pEntry.Saved = await DB.ExecuteNonQuery() > 0;
                }

            }
            catch (Exception ex)
            {
                // The failure is logged before the wrapping exception is thrown, and the original
                // is kept as its inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.AUTOMATED_CORRESPONDENCE, "", ex);
                throw new Exception("Could not Save new Automated correspondence entry", ex);
            }

            return pEntry;
        }

        /// <summary>
        /// Deletes one rule by AutomateID. Returns true when a row was removed and false when no
        /// row matched. Any failure is logged and rethrown. This method changes only the
        /// SdlAutomatedCorrespondence table.
        /// </summary>
        public static async Task<bool> DeleteAutomateCorrespondenceEntry(int pEntryID)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("DELETE FROM SdlAutomatedCorrespondence WHERE AutomateID=" + pEntryID);

                    // Returning inside the using block still disposes the handler before the
                    // caller gets the result.
                    return (await DB.ExecuteNonQuery()) > 0;
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.AUTOMATED_CORRESPONDENCE, "", ex);
                throw new Exception("Could not delete Automated correspondence entry", ex);
            }
        }

        /// <summary>
        /// Builds the sentence stored in EntryDisplayText. The shared fragments are worked out
        /// first: document name, date basis, reservation event, status names, rate name, recipient,
        /// reservation kind, deposit note and exclusions. One template per OptionID then joins
        /// them. An OptionID outside OPTION1 to OPTION13 leaves the text empty. Filters that are
        /// AllSelected are left out of the sentence. In the date-based templates the first
        /// condition shown starts with " if" and later ones with ", and".
        /// </summary>
        private static async Task<string> setAutomatedCorrespondenceDisplayText(AutomateWebCorrespondenceModel pEntry)
        {
            string displayText = "";

            string docDocName = "";
            string choice2 = "";
            string type = "";
            string resStatus1 = "";
            string resStatus2 = "";
            string excludeAccounts = "";
            string autoSendFor = "";
            string payments = "";
            string refunds = "";
            string expenses = "";
            string products = "";
            string rateName = "";
            string sendTo = "";
            string DepositDoc = "";

            // The document is loaded only for a positive HTMLDocID. Otherwise the name stays empty
            // and the sentence goes straight from "Send " to the next fragment.
            if (pEntry.HTMLDocID > 0)
            {
                docDocName = (await SdhHTMLDoc.Load(pEntry.HTMLDocID)).Name;
            }

            // The exclusion text depends on the guest marker "-1" and on AllSelected. IDs ["-1"]
            // alone give " Excluding < Guests >". AllSelected gives " Excluding < All Companies >"
            // whatever the IDs are. ["5", "9"] give " Excluding Selected Companies", and ["-1",
            // "5"] give " Excluding < Guests > and Selected Companies". An AllSelected set with no
            // IDs, as LoadAll builds from "allACC" alone, gives no exclusion text, because the
            // outer test needs at least one ID.
            if (pEntry.ExludeCompaniesIDs.IDs != null && pEntry.ExludeCompaniesIDs.IDs.Count > 0)
            {
                // check if < All Guests > has been stored
                var hasGuest = pEntry.ExludeCompaniesIDs.IDs.Any(C => Convert.ToInt32(C) == -1);

                if (pEntry.ExludeCompaniesIDs.IDs.Count == 1 && hasGuest == true && pEntry.ExludeCompaniesIDs.AllSelected == false)
                    excludeAccounts += " Excluding < Guests >";
                else if (pEntry.ExludeCompaniesIDs.AllSelected == true)
                    excludeAccounts += " Excluding < All Companies >";
                else if (hasGuest == false)
                    excludeAccounts += " Excluding Selected Companies";
                else if (hasGuest == true)
                    excludeAccounts += " Excluding < Guests > and Selected Companies";
            }

            if (pEntry.PaymentTypeIDs.IDs != null && pEntry.PaymentTypeIDs.IDs.Count > 0)
            {
                if (pEntry.PaymentTypeIDs.AllSelected)
                    payments += "All Payments ";
                else
                    payments += "Selected Payments";
            }

            if (pEntry.RefundTypeIDs.IDs != null && pEntry.RefundTypeIDs.IDs.Count > 0)
            {
                if (pEntry.RefundTypeIDs.AllSelected)
                    refunds += "All Refunds ";
                else
                    refunds += "Selected Refunds";
            }

            if (pEntry.ExpenseTypeIDs.IDs != null && pEntry.ExpenseTypeIDs.IDs.Count > 0)
            {
                if (pEntry.ExpenseTypeIDs.AllSelected)
                    expenses += "All Expenses ";
                else
                    expenses += "Selected Expenses";
            }

            if (pEntry.ProductIDs.IDs != null && pEntry.ProductIDs.IDs.Count > 0)
            {
                if (pEntry.ProductIDs.AllSelected)
                    products += "All Products ";
                else
                    products += "Selected Products";
            }

            // Starts as "All" and changes only for a specific selection. One ID gives that rate's
            // name, and two or more give "Multiple". An empty set that is not AllSelected keeps
            // "All".
            rateName = "All";
            if (pEntry.RateNames.IDs != null && pEntry.RateNames.IDs.Count > 0 && !pEntry.RateNames.AllSelected)
            {
                rateName = "Multiple";
                if (pEntry.RateNames.IDs.Count == 1)
                {
                    rateName = SdhRateName.GetRateName(Convert.ToInt32(pEntry.RateNames.IDs[0]));
                }
            }

            // Names the date the rule counts days from. A value outside these three leaves the
            // fragment empty.
            if (pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.ArrivalDate)
            {
                choice2 = "Arrival Date";
            }
            else if (pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.DateCreated)
            {
                choice2 = "Date Created";
            }
            else if (pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.DepartureDate)
            {
                choice2 = "Departure Date";
            }

            // Used only by OPTION7, to name the reservation event that triggers the rule.
            if (pEntry.Type == (int)AutomateWebCorrespondenceModel.TypeEnum.CANCELLED)
            {
                type = "Cancelled";
            }
            else if (pEntry.Type == (int)AutomateWebCorrespondenceModel.TypeEnum.CREATED)
            {
                type = "Created";
            }
            else if (pEntry.Type == (int)AutomateWebCorrespondenceModel.TypeEnum.NOSHOW)
            {
                type = "No Show";
            }

            // AllSelected gives "All". Exactly one ID gives its status name, or an empty string
            // for an ID outside the five listed statuses. Any other count gives "Multiple",
            // including zero IDs. Int32.Parse throws on a non-numeric ID. The second status list
            // below follows the same rules.
            if (pEntry.ReservationStatus1IDs.AllSelected)
            {
                resStatus1 = "All";
            }
            else
            {
                if (pEntry.ReservationStatus1IDs.IDs.Count == 1)
                {
                    resStatus1 = "";
                    switch (Int32.Parse(pEntry.ReservationStatus1IDs.IDs[0]))
                    {
                        case (int)ShReservationStatuses.PROVISIONAL:
                            resStatus1 += "Provisional";
                            break;
                        case (int)ShReservationStatuses.CONFIRMED:
                            resStatus1 += "Confirmed";
                            break;
                        case (int)ShReservationStatuses.INHOUSE:
                            resStatus1 += "In House";
                            break;
                        case (int)ShReservationStatuses.ACTIVEOUT:
                            resStatus1 += "Active Out";
                            break;
                        case (int)ShReservationStatuses.CHECKEDOUT:
                            resStatus1 += "Checked Out";
                            break;
                    }
                }
                else
                    resStatus1 = "Multiple";
            }

            // Same mapping as the first status. OPTION4 and OPTION6 print it after " to ".
            if (pEntry.ReservationStatus2IDs.AllSelected)
            {
                resStatus2 = "All";
            }
            else
            {
                if (pEntry.ReservationStatus2IDs.IDs.Count == 1)
                {
                    resStatus2 = "";
                    switch (Int32.Parse(pEntry.ReservationStatus2IDs.IDs[0]))
                    {
                        case (int)ShReservationStatuses.PROVISIONAL:
                            resStatus2 += "Provisional";
                            break;
                        case (int)ShReservationStatuses.CONFIRMED:
                            resStatus2 += "Confirmed";
                            break;
                        case (int)ShReservationStatuses.INHOUSE:
                            resStatus2 += "In House";
                            break;
                        case (int)ShReservationStatuses.ACTIVEOUT:
                            resStatus2 += "Active Out";
                            break;
                        case (int)ShReservationStatuses.CHECKEDOUT:
                            resStatus2 += "Checked Out";
                            break;
                    }
                }
                else
                    resStatus2 = "Multiple";
            }

            // A SendTo outside these three values leaves the fragment empty, so nothing comes
            // between ". " and the reservation kind.
            if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.GUEST)
                sendTo += "Send to Guest";
            else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.BOOKEDBY)
                sendTo += "Send to the Booked By";
            else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.PAYMENTRESPONSIBILITY)
                sendTo += "Send to the Payment Responsibility";

            // Any AutoSendFor other than the two single kinds, including ACCOMBOTH, reads as both
            // accommodation and conference.
            if (pEntry.AutoSendFor == (int)AutomateWebCorrespondenceModel.AutosendForEnum.ACCOMRESERVATIONS)
                autoSendFor += " and send for Accom Reservation Only";
            else if (pEntry.AutoSendFor == (int)AutomateWebCorrespondenceModel.AutosendForEnum.CONFERENCES)
                autoSendFor += " and send for Conference Only";
            else
                autoSendFor += " and send for Accom Reservation and Conference";

            // Only deposit rules get a note. The templates for OPTION1 to OPTION7 place it just
            // before the first full stop.
            if (pEntry.IsDeposit)
                DepositDoc += ", for deposit invoice";
            else
                DepositDoc = DepositDoc ?? "";

            // The OptionID selects the template. The birthday, anniversary and transaction
            // templates do not use the date, rate or deposit fragments.
            switch (pEntry.OptionID)
            {
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION1:
                    // OPTION1 is date-based. Example: document "Welcome", Days 3, Choice1 Before,
                    // Choice2 ArrivalDate, Choice4 and Choice6 None, statuses and rates
                    // AllSelected, not a deposit, SendTo GUEST, AutoSendFor ACCOMRESERVATIONS and
                    // no exclusions. That gives "Send Welcome 3 Day(s) or less Before Arrival
                    // Date. Send to Guest and send for Accom Reservation Only." " or less" appears
                    // only for Before with an arrival or departure date. Choice1, Choice4 and
                    // Choice6 are printed as their enum member names.
                    displayText = "Send " + docDocName + string.Format(" {0} Day(s)", pEntry.Days) + (pEntry.Choice1 == (int)AutomateWebCorrespondenceModel.Choice1Enum.Before && (pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.ArrivalDate || pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.DepartureDate) ? " or less" : "") + " " + ((AutomateWebCorrespondenceModel.Choice1Enum)pEntry.Choice1).ToString() + " " + choice2 + ((pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None) ? string.Format(" if the Booked By is {0}", (AutomateWebCorrespondenceModel.Choice4Enum)pEntry.Choice4) : "") + ((pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None) ? ((pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None) ? string.Format(", and the Pay By is {0}", (AutomateWebCorrespondenceModel.Choice6Enum)pEntry.Choice6) : string.Format(" if the Pay By is {0}", (AutomateWebCorrespondenceModel.Choice6Enum)pEntry.Choice6)) : "") + ((!pEntry.ReservationStatus1IDs.AllSelected) ? ((pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None || pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None) ? ", and the Status is " + resStatus1 : " if the Status is " + resStatus1) : "") + ((!pEntry.RateNames.AllSelected) ? ((pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None || pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None || !pEntry.ReservationStatus1IDs.AllSelected) ? ", and the Rate selected is " + rateName : " if the Rate selected is " + rateName) : "") + DepositDoc + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION2:
                    // Same as OPTION1, except the group condition is always present, so every
                    // later condition starts with ", and".
                    displayText = "Send " + docDocName + string.Format(" {0} Day(s)", pEntry.Days) + (pEntry.Choice1 == (int)AutomateWebCorrespondenceModel.Choice1Enum.Before && (pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.ArrivalDate || pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.DepartureDate) ? " or less" : "") + " " + ((AutomateWebCorrespondenceModel.Choice1Enum)pEntry.Choice1).ToString() + " " + choice2 + " if group reservation" + ((pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None) ? string.Format(", and the Booked By is {0}", (AutomateWebCorrespondenceModel.Choice4Enum)pEntry.Choice4) : "") + ((pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None) ? string.Format(", and the Pay By is {0}", (AutomateWebCorrespondenceModel.Choice6Enum)pEntry.Choice6) : "") + ((!pEntry.ReservationStatus1IDs.AllSelected) ? ", and the Status is " + resStatus1 : "") + ((!pEntry.RateNames.AllSelected) ? ", and the Rate selected is " + rateName : "") + DepositDoc + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION3:
                    // Same shape as OPTION2, with the balance condition as the fixed first clause.
                    displayText = "Send " + docDocName + string.Format(" {0} Day(s)", pEntry.Days) + (pEntry.Choice1 == (int)AutomateWebCorrespondenceModel.Choice1Enum.Before && (pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.ArrivalDate || pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.DepartureDate) ? " or less" : "") + " " + ((AutomateWebCorrespondenceModel.Choice1Enum)pEntry.Choice1).ToString() + " " + choice2 + " if reservation balance not zero" + ((pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None) ? string.Format(", and the Booked By is {0}", (AutomateWebCorrespondenceModel.Choice4Enum)pEntry.Choice4) : "") + ((pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None) ? string.Format(", and the Pay By is {0}", (AutomateWebCorrespondenceModel.Choice6Enum)pEntry.Choice6) : "") + ((!pEntry.ReservationStatus1IDs.AllSelected) ? ", and the Status is " + resStatus1 : "") + ((!pEntry.RateNames.AllSelected) ? ", and the Rate selected is " + rateName : "") + DepositDoc + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION4:
                    // The from and to clauses appear only when that status set is not AllSelected.
                    // With both AllSelected the sentence says only "when status changes".
                    displayText = "Send " + docDocName + " when status changes" + ((!pEntry.ReservationStatus1IDs.AllSelected) ? " from " + resStatus1 : "") + ((!pEntry.ReservationStatus2IDs.AllSelected) ? " to " + resStatus2 : "") + ((pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None) ? string.Format(", and the Booked By is {0}", (AutomateWebCorrespondenceModel.Choice4Enum)pEntry.Choice4) : "") + ((pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None) ? string.Format(", and the Pay By is {0}", (AutomateWebCorrespondenceModel.Choice6Enum)pEntry.Choice6) : "") + ((!pEntry.RateNames.AllSelected) ? ", and the Rate selected is " + rateName : "") + DepositDoc + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION5:
                    // Quote conversion has no status clause. This matches
                    // GetAutomatedEntryDetails, which shows no status list for OptionID 5.
                    displayText = "Send " + docDocName + " when quote is converted to a reservation" + ((pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None) ? string.Format(", and the Booked By is {0}", (AutomateWebCorrespondenceModel.Choice4Enum)pEntry.Choice4) : "") + ((pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None) ? string.Format(", and the Pay By is {0}", (AutomateWebCorrespondenceModel.Choice6Enum)pEntry.Choice6) : "") + ((!pEntry.RateNames.AllSelected) ? ", and the Rate selected is " + rateName : "") + DepositDoc + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION6:
                    // Same clause layout as OPTION4 for tentative reservations.
                    displayText = "Send " + docDocName + " when a tentative reservations status changes" + ((!pEntry.ReservationStatus1IDs.AllSelected) ? " from " + resStatus1 : "") + ((!pEntry.ReservationStatus2IDs.AllSelected) ? " to " + resStatus2 : "") + ((pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None) ? string.Format(", and the Booked By is {0}", (AutomateWebCorrespondenceModel.Choice4Enum)pEntry.Choice4) : "") + ((pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None) ? string.Format(", and the Pay By is {0}", (AutomateWebCorrespondenceModel.Choice6Enum)pEntry.Choice6) : "") + ((!pEntry.RateNames.AllSelected) ? ", and the Rate selected is " + rateName : "") + DepositDoc + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION7:
                    // The event word comes from the type fragment. A Type outside CANCELLED,
                    // CREATED and NOSHOW leaves "when a reservation is " followed by nothing.
                    displayText = "Send " + docDocName + " when a reservation is " + type + ((!pEntry.ReservationStatus1IDs.AllSelected) ? ", and the Status is " + resStatus1 : "") + ((pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None) ? string.Format(", and the Booked By is {0}", (AutomateWebCorrespondenceModel.Choice4Enum)pEntry.Choice4) : "") + ((pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None) ? string.Format(", and the Pay By is {0}", (AutomateWebCorrespondenceModel.Choice6Enum)pEntry.Choice6) : "") + ((!pEntry.RateNames.AllSelected) ? ", and the Rate selected is " + rateName : "") + DepositDoc + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION8:
                    // Birthdays print a fixed ", excluding < All Companies >" instead of the
                    // computed exclusion text, and have no deposit note, rate clause or status
                    // clause.
                    displayText = "Send " + docDocName + " on guest's birthday. " + sendTo + autoSendFor + ", excluding < All Companies >.";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION9:
                    // Anniversaries use the computed exclusion text.
                    displayText = "Send " + docDocName + " on guest's anniversary. " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION10:
                    // OPTION10 to OPTION13 differ only in the item they name. AllSelected switches
                    // to the general wording such as "a Payment". The status clause here uses a
                    // lowercase "status".
                    displayText = "Send " + docDocName + ((!pEntry.PaymentTypeIDs.AllSelected) ? " when Selected Payments are added on a reservation" : " when a Payment is added on a reservation") + ((!pEntry.ReservationStatus1IDs.AllSelected) ? ", and the status is " + resStatus1 : "") + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION11:
                    displayText = "Send " + docDocName + ((!pEntry.RefundTypeIDs.AllSelected) ? " when Selected Refunds are added on a reservation" : " when a Refund is added on a reservation") + ((!pEntry.ReservationStatus1IDs.AllSelected) ? ", and the status is " + resStatus1 : "") + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION12:
                    displayText = "Send " + docDocName + ((!pEntry.ProductIDs.AllSelected) ? " when Selected Products are added on a reservation" : " when a Product is added on a reservation") + ((!pEntry.ReservationStatus1IDs.AllSelected) ? ", and the status is " + resStatus1 : "") + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
                case (int)AutomateWebCorrespondenceModel.TypeID.OPTION13:
                    displayText = "Send " + docDocName + ((!pEntry.ExpenseTypeIDs.AllSelected) ? " when Selected Expenses are added on a reservation" : " when an Expense is added on a reservation") + ((!pEntry.ReservationStatus1IDs.AllSelected) ? ", and the status is " + resStatus1 : "") + ". " + sendTo + autoSendFor + excludeAccounts + ".";
                    break;
            }

            // Empty when no case matched.
            return displayText;
        }

        /// <summary>
        /// Entry point for running rules. Nothing runs when either reservation or the transaction
        /// has ConfResID above -1. Otherwise the rules of the given type are loaded and passed to
        /// one of three passes. A type with no matching branch, such as ALL, loads the rules and
        /// does nothing else. The optional IDatabase and DbTransaction reach only the ACC_RES pass,
        /// so its reservation query can run inside the caller's transaction.
        /// </summary>
        public static async Task DoAutomatedCorrespondence(AutomatedCorrespondenceType pAutomatedType, SdhReservationModel pOldRes, SdhReservationModel pNewRes, SdhTransactionModel pTrans, bool pDoNewCreatedRes = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if ((pOldRes != null && pOldRes.ConfResID > -1) || (pNewRes != null && pNewRes.ConfResID > -1))
            {
                return;
            }
            if (pTrans != null && pTrans.ConfResID > -1)
            {
                return;
            }
            // Rules are loaded on every call, so changes to rules apply from the next call.
            var vEntries = await AutomateWebCorrespondence.LoadAll(pAutomatedType);

            // ACC_RES runs the scheduled pass, which finds due reservations itself and does not
            // use the reservation or transaction arguments.
            if (pAutomatedType == AutomatedCorrespondenceType.ACC_RES)
            {
                await doServerAutomatedCorrespondence(vEntries, DB, pDBTran);
            }
            else if (pAutomatedType == AutomatedCorrespondenceType.CONF)
            {
                // CONF compares the old and new reservation; pDoNewCreatedRes is passed through
                // and decides which branch applies there.
                await doReservationsAutomatedCorrespondence(vEntries, pOldRes, pNewRes, pDoNewCreatedRes);
            }
            else if (pAutomatedType == AutomatedCorrespondenceType.TRANS)
            {
                // TRANS needs both the transaction and its reservation. pOldRes is not used on
                // this path.
                await doTransactionsAutomatedCorrespondence(vEntries, pTrans, pNewRes);
            }
        }

        /// <summary>
        /// Scheduled pass. OptionIDs 1 to 3 query the reservations whose date condition is met now
        /// and send to each one. OptionID 8 sends to contacts with a birthday today, and 9 to
        /// contacts with an anniversary today. Other OptionIDs in the list are skipped. An
        /// exception from the reservation query is not caught here, so it stops the remaining rules
        /// and reaches the caller.
        /// </summary>
        private static async Task doServerAutomatedCorrespondence(List<AutomateWebCorrespondenceModel> pEntries, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pEntries != null && pEntries.Count > 0)
            {
                foreach (var entry in pEntries)
                {
                    // Only options 1 to 3 are date-driven for reservations. Status, conversion and
                    // transaction options run from the event passes instead.
                    if (entry.OptionID == 1 || entry.OptionID == 2 || entry.OptionID == 3)
                    {
                        // The caller's handler and transaction are passed on, so the query and the
                        // reservation load take part in them.
                        List<SdhReservationModel> reservationsList = await getAutomatedResersList(entry, DB, pDBTran);

                        if (reservationsList != null && reservationsList.Count > 0)
                            foreach (var res in reservationsList)
                            {
                                // Only sends that return true are recorded. The selection query in
                                // getAutomatedResersList excludes reservations that already have a
                                // GarletorAutomatedCorrespondenceSent row for this AutomateID.
                                if (await sendReservationsAutomatedCorespondence(entry, res))
                                {
                                    var newEntry = new AutomatedCorrespondenceSentModel();
                                    newEntry.ReservationID = res.ReservationID;
                                    newEntry.AutomateID = entry.AutomateID;
                                    newEntry.DateCreated = Methods.GetCurrentDate();
                                    // DateCreated comes from Methods.GetCurrentDate, the same
                                    // clock used for the date windows.
                                    await AutomatedCorrespondenceSent.Save(newEntry);
                                }
                            }
                    }
                    else if (entry.OptionID == 8 || entry.OptionID == 9)
                    {
                        if (entry.OptionID == 8)
                        {
                            // The window runs from midnight of the current day to 23:59:59 of the
                            // same day. For a current time of 14:30 it starts at 00:00:00 and ends
                            // at 23:59:59 that day. today and startDate hold the same value.
                            var currentDate = Methods.GetCurrentDate();
                            DateTime date = currentDate.Date;
                            DateTime today = date;

                            DateTime startDate = date;
                            DateTime endDate = startDate.AddHours(23).AddMinutes(59).AddSeconds(59);

                            // Birthdays are read through the caller's handler and transaction when
                            // given. Anniversaries below are read without them.
                            List<BirthdaysStruct> bdayList = await SdlBirthdays.GetBirthdays(today, endDate, DB, pDBTran);

                            foreach (var bday in bdayList)
                            {
                                // Email and SMS targets are rebuilt for each contact, so each
                                // birthday gives its own message with at most one recipient.
                                AutomateWebCorrespondenceModel.EmailStruct email = new AutomateWebCorrespondenceModel.EmailStruct();
                                email.Emails = new List<string>();
                                email.Contacts = new List<string>();

                                List<AutomateWebCorrespondenceModel.SMSStruct> cells = new List<AutomateWebCorrespondenceModel.SMSStruct>();
                                AutomateWebCorrespondenceModel.SMSStruct contactCell = new AutomateWebCorrespondenceModel.SMSStruct();

                                SdlContactModel contact = await SdlContact.Load(bday.ContactID, DB, pDBTran);
                                // The document is loaded again for each contact before its
                                // variables are filled with that contact's ID. -1 is passed for
                                // the other ID arguments.
                                SdhHTMLDoc vHTMLDoc = await SdhHTMLDoc.Load(entry.HTMLDocID, DB, pDBTran);

                                await vHTMLDoc.AddVariables(entry.HTMLDocID, -1, bday.ContactID, -1, -1, SdlCache.ActiveVenue.InterfaceUserID, HTMLDocType.Default, InvoiceType.Conference);

                                // An address is added only when email is enabled and the contact
                                // has one. SMS has the same gate, using the cell number.
                                if (entry.SendEmail && !string.IsNullOrEmpty(contact.EmailAddress))
                                {
                                    email.Emails.Add(contact.EmailAddress);
                                    email.Contacts.Add(contact.Firstname + " " + contact.Lastname);
                                }

                                if (entry.SendSMS && !string.IsNullOrEmpty(contact.TelNumberCell))
                                {
                                    contactCell.ContactID = contact.ContactID;
                                    contactCell.Cell = contact.TelNumberCell;
                                    cells.Add(contactCell);
                                }

                                if (entry.SendEmail)
                                {
                                    List<string> cc = new List<string>();
                                    // CC rule shared with sendAutomatedEmail. When either
                                    // automated notify address is set, each one that is set is
                                    // copied. The venue manager's address is used only when both
                                    // are empty. With only AutomatedNotifyEmail2 set, CC holds
                                    // that single address.
                                    if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail1) || !string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail2))
                                    {
                                        if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail1))
                                            cc.Add(SdlCache.ActiveVenue.AutomatedNotifyEmail1.ToString());
                                        if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail2))
                                            cc.Add(SdlCache.ActiveVenue.AutomatedNotifyEmail2.ToString());
                                    }
                                    else if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.EmailManager))
                                        cc.Add(SdlCache.ActiveVenue.EmailManager);

                                    List<SdhHTMLDocModel> attachedDocs = new List<SdhHTMLDocModel>();
                                    // The filled document itself is attached when it is flagged
                                    // AttachPDF; otherwise only the body is sent.
                                    if (vHTMLDoc.AttachPDF)
                                    {
                                        attachedDocs.Add(vHTMLDoc);
                                    }

                                    // The subject is prefixed with the venue name here. The
                                    // reservation path in sendAutomatedEmail uses the document
                                    // subject on its own.
                                    Email pEmail = new Email()
                                    {
                                        Body = vHTMLDoc.HTMLBody,
                                        Subject = SdlCache.ActiveVenue.Name + " - " + vHTMLDoc.Subject,
                                        TO = email.Emails,
                                        CC = cc,
                                        BCC = new List<string>(),
                                        AttachFile = new List<string>(),
                                        AttachHTML = attachedDocs
                                    };

                                    // Activity is logged only after a successful send, with -1 as
                                    // the reference because no reservation is involved.
                                    bool sent = await SdlMapiEmail.SendServer(pEmail);
                                    if (sent)
                                    {
                                        await doAutomatedActivityLog(vHTMLDoc.Name, email.Emails, email.Contacts, "", "", SdlCache.ActiveVenue.InterfaceUserID, AutomateWebCorrespondenceModel.ActivityType.EMAIL, -1);
                                    }
                                }

                                // Each collected cell gets its own SMSModel with the same fixed
                                // sender settings used in sendAutomatedEmail.
                                if (entry.SendSMS && cells.Any())
                                {
                                    foreach (var cell in cells)
                                    {
                                        SMSModel message = new SMSModel();

                                        message.customerIDField = "Lordalia CRM";
                                        message.senderEMailField = "notifications@sender.example";
                                        message.passwordField = "<SMS_PASSWORD>";
                                        message.appNameField = "Lordalia CRM";
                                        message.appVersionField = "1.0";
                                        message.appBuildField = "199";
                                        message.senderNameField = "On-line account activation";
                                        message.senderIDField = "";
                                        message.sMSCIDField = "";
                                        message.typeField = 0;

                                        message.dataHeaderField = "";
                                        message.dataEncodingField = "A";
                                        message.dataClassField = "1";
                                        message.tTLField = 6;

                                        // One zero TimeSpan is added to toSendDateField, the same
                                        // value used on every SMS this class builds.
                                        message.toSendDateField.Add(new TimeSpan(0, 0, 0));

                                        List<SMSModel.RecipientModel> recipients = new List<SMSModel.RecipientModel>()
                                        {
                                            new SMSModel.RecipientModel()
                                            {
                                                // The recipient name is left empty on this path, and
                                                // spaces are removed from the mobile number.
                                                nameField = "",
                                                mobileField = cell.Cell.Replace(" ", ""),
                                                seq_NoField = 1
                                            }
                                        };
                                        message.recipientField = recipients;

                                        // No reservation is passed, so only #Firstname and
                                        // #Lastname are filled. Reservation placeholders stay as
                                        // written.
                                        message.dataField = await getSMSMessage(entry.SMSMessage, cell.ContactID, null);

                                        // The contact is looked up again by ID to give SendSMS its
                                        // first and last name.
                                        SdlContactModel cont = await SdlContact.getContact(cell.ContactID, DB, pDBTran);

                                        bool sent = await GuestOnlineAccount.SendSMS(message, SdlCache.ActiveVenue.InterfaceUserID, cont.Firstname + " " + cont.Lastname, cell.Cell);
                                        if (sent)
                                        {
                                            await doAutomatedActivityLog("", null, null, cell.Contact, message.dataField, SdlCache.ActiveVenue.InterfaceUserID, AutomateWebCorrespondenceModel.ActivityType.SMS, -1);
                                        }
                                    }
                                }

                                // WhatsApp is sent only when the rule enables it and the document
                                // has a WhatsApp URL. The contact's cell is passed as stored, and
                                // SendWhatsApp normalises it.
                                if (entry.SendWhatsApp && !string.IsNullOrEmpty(vHTMLDoc.WhatsAppUrl))
                                {
                                    await SendWhatsApp(vHTMLDoc, new AutomateWebCorrespondenceModel.AutomatedWhatsAppStruct()
                                    {
                                        Fullname = contact.Firstname + " " + contact.Lastname,
                                        Cell = contact.TelNumberCell
                                    }, -1);
                                }
                            }
                        }

                        // Anniversaries repeat the birthday steps for email and SMS over the same
                        // one-day window. This branch has no WhatsApp step.
                        if (entry.OptionID == 9)
                        {
                            var currentDate = Methods.GetCurrentDate();
                            DateTime date = currentDate.Date;
                            DateTime today = date;

                            DateTime startDate = date;
                            DateTime endDate = startDate.AddHours(23).AddMinutes(59).AddSeconds(59);

                            // Called without the handler and transaction, unlike the birthday
                            // lookup above.
                            List<AnniversariesStruct> aList = await SdlAnniversaries.GetAnniversaries(today, endDate);

                            foreach (var anni in aList)
                            {
                                AutomateWebCorrespondenceModel.EmailStruct email = new AutomateWebCorrespondenceModel.EmailStruct();
                                email.Emails = new List<string>();
                                email.Contacts = new List<string>();

                                List<AutomateWebCorrespondenceModel.SMSStruct> cells = new List<AutomateWebCorrespondenceModel.SMSStruct>();
                                AutomateWebCorrespondenceModel.SMSStruct contactCell = new AutomateWebCorrespondenceModel.SMSStruct();

                                SdlContactModel contact = await SdlContact.Load(anni.ContactID, DB, pDBTran);
                                SdhHTMLDoc vHTMLDoc = await SdhHTMLDoc.Load(entry.HTMLDocID, DB, pDBTran);

                                await vHTMLDoc.AddVariables(entry.HTMLDocID, -1, anni.ContactID, -1, -1, SdlCache.ActiveVenue.InterfaceUserID, HTMLDocType.Default, InvoiceType.Conference);

                                if (entry.SendEmail && !string.IsNullOrEmpty(contact.EmailAddress))
                                {
                                    email.Emails.Add(contact.EmailAddress);
                                    email.Contacts.Add(contact.Firstname + " " + contact.Lastname);
                                }

                                if (entry.SendSMS && !string.IsNullOrEmpty(contact.TelNumberCell))
                                {
                                    contactCell.ContactID = contact.ContactID;
                                    contactCell.Cell = contact.TelNumberCell;
                                    cells.Add(contactCell);
                                }

                                if (entry.SendEmail)
                                {
                                    List<string> cc = new List<string>();
                                    if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail1) || !string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail2))
                                    {
                                        if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail1))
                                            cc.Add(SdlCache.ActiveVenue.AutomatedNotifyEmail1.ToString());
                                        if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail2))
                                            cc.Add(SdlCache.ActiveVenue.AutomatedNotifyEmail2.ToString());
                                    }
                                    else if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.EmailManager))
                                        cc.Add(SdlCache.ActiveVenue.EmailManager);

                                    List<SdhHTMLDocModel> attachedDocs = new List<SdhHTMLDocModel>();
                                    if (vHTMLDoc.AttachPDF)
                                    {
                                        attachedDocs.Add(vHTMLDoc);
                                    }

                                    Email pEmail = new Email()
                                    {
                                        Body = vHTMLDoc.HTMLBody,
                                        Subject = SdlCache.ActiveVenue.Name + " - " + vHTMLDoc.Subject,
                                        TO = email.Emails,
                                        CC = cc,
                                        BCC = new List<string>(),
                                        AttachFile = new List<string>(),
                                        AttachHTML = attachedDocs
                                    };

                                    bool sent = await SdlMapiEmail.SendServer(pEmail);
                                    if (sent)
                                    {
                                        await doAutomatedActivityLog(vHTMLDoc.Name, email.Emails, email.Contacts, "", "", SdlCache.ActiveVenue.InterfaceUserID, AutomateWebCorrespondenceModel.ActivityType.EMAIL, -1);
                                    }
                                }

                                if (entry.SendSMS && cells.Any())
                                {
                                    foreach (var cell in cells)
                                    {
                                        SMSModel message = new SMSModel();
                                        message.customerIDField = "Lordalia CRM";
                                        message.senderEMailField = "notifications@sender.example";
                                        message.passwordField = "<SMS_PASSWORD>";
                                        message.appNameField = "Lordalia CRM";
                                        message.appVersionField = "1.0";
                                        message.appBuildField = "199";
                                        message.senderNameField = "On-line account activation";
                                        message.senderIDField = "";
                                        message.sMSCIDField = "";
                                        message.typeField = 0;

                                        message.dataHeaderField = "";
                                        message.dataEncodingField = "A";
                                        message.dataClassField = "1";
                                        message.tTLField = 6;

                                        message.toSendDateField.Add(new TimeSpan(0, 0, 0));

                                        List<SMSModel.RecipientModel> recipients = new List<SMSModel.RecipientModel>()
                                        {
                                            new SMSModel.RecipientModel()
                                            {
                                                nameField = "",
                                                mobileField = cell.Cell.Replace(" ", ""),
                                                seq_NoField = 1
                                            }
                                        };
                                        message.recipientField = recipients;

                                        message.dataField = await getSMSMessage(entry.SMSMessage, cell.ContactID, null);

                                        SdlContactModel cont = await SdlContact.getContact(cell.ContactID, DB, pDBTran);

                                        bool sent = await GuestOnlineAccount.SendSMS(message, SdlCache.ActiveVenue.InterfaceUserID, cont.Firstname + " " + cont.Lastname, cell.Cell);

                                        if (sent)
                                        {
                                            await doAutomatedActivityLog("", null, null, cell.Contact, message.dataField, SdlCache.ActiveVenue.InterfaceUserID, AutomateWebCorrespondenceModel.ActivityType.SMS, -1);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the reservations a date-based rule (OptionID 1 to 3) should reach now. The WHERE
        /// clause is built from the rule: not already sent for this AutomateID, the date window,
        /// the group and balance conditions, Booked By and Pay By account presence, accommodation
        /// or conference kind, status and rate lists, and the fixed active, non-conference-room and
        /// non-no-show conditions. Matching IDs are read first, then loaded in bulk with
        /// SdhReservation.Load. Failures are logged and rethrown with a new message.
        /// </summary>
        private static async Task<List<SdhReservationModel>> getAutomatedResersList(AutomateWebCorrespondenceModel pEntry, IDatabase DB, DbTransaction pDBTran)
        {
            List<SdhReservationModel> list = new List<SdhReservationModel>();

            // Appended last, after all rule-specific conditions, so every query keeps these three
            // base conditions.
            string SQLWhereAccAndConfTypes = " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND R.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND R.NoShow = " + DatabaseHandler.SQLBoolean(false) + "";
            // The method opens and disposes its own handler only when none is passed. A caller's
            // handler is used as it is and left open.
            bool doDispose = DB == null;

            try
            {
                // The correlated NOT IN leaves out reservations already recorded as sent for this
                // rule. AutomateID is concatenated into the text as an integer.
                string sql = @"SELECT DISTINCT R.ReservationID 
FROM SdReservations R WITH (NOLOCK) 
WHERE " + pEntry.AutomateID + " NOT IN (SELECT S.AutomateID FROM GarletorAutomatedCorrespondenceSent S WITH (NOLOCK) WHERE S.ReservationID = R.ReservationID)";

                // Before with an arrival date is a window: today must fall between arrival minus
                // Days and arrival. With Days 3 and arrival on day D, the reservation matches on
                // D-3, D-2, D-1 and D. After matches only the one day on which arrival equals
                // today minus Days, so Days 2 picks reservations that arrived two days ago.
                if (pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.ArrivalDate)
                {
                    //Before
                    if (pEntry.Choice1 == (int)AutomateWebCorrespondenceModel.Choice1Enum.Before)
                        sql += " AND CAST(@CurrentDate AS DATE) BETWEEN CAST(DATEADD(DAY, " + (-1 * pEntry.Days) + ", R.DateArrival) AS DATE) AND CAST(R.DateArrival AS DATE)";
                    //After
                    else
                        sql += " AND CAST(R.DateArrival AS DATE)=@Date";
                }
                else if (pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.DateCreated)
                {
                    // The creation date is compared with @Date, which is today minus Days for
                    // After and today plus Days for Before.
                    sql += " AND CAST(R.DateCreated AS DATE)=@Date";
                }
                else if (pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.DepartureDate)
                {
                    // Departure follows the same window and single-day rules as arrival.
                    if (pEntry.Choice1 == (int)AutomateWebCorrespondenceModel.Choice1Enum.Before)
                        sql += " AND CAST(@CurrentDate AS DATE) BETWEEN CAST(DATEADD(DAY, " + (-1 * pEntry.Days) + ", R.DateDepart) AS DATE) AND CAST(R.DateDepart AS DATE)";
                    else
                        sql += " AND CAST(R.DateDepart AS DATE)=@Date";
                }

                // OPTION2 keeps only reservations that belong to a group.
                if (pEntry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION2)
                    sql += " AND R.Group_ReservationID IS NOT NULL";

                // Choice3 chooses the account column and Choice4 whether it must be empty.
                // BookedBy uses Other_AccountID and PaymentResponsibility uses Agent_AccountID;
                // Direct appends IS NULL and OTA appends IS NOT NULL. Choice4 None adds nothing.
                // doSendDocumentTo applies the same test in memory for the event-driven passes.
                if (pEntry.Choice3 == (int)AutomateWebCorrespondenceModel.Choice3Enum.BookedBy)
                {
                    if (pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None)
                    {
                        sql += " AND R.Other_AccountID IS";

                        if (pEntry.Choice4 == (int)AutomateWebCorrespondenceModel.Choice4Enum.Direct)
                        {
                            sql += " NULL";
                        }
                        else if (pEntry.Choice4 == (int)AutomateWebCorrespondenceModel.Choice4Enum.OTA)
                        {
                            sql += " NOT NULL";
                        }
                    }
                }
                else if (pEntry.Choice3 == (int)AutomateWebCorrespondenceModel.Choice3Enum.PaymentResponsibility)
                {
                    if (pEntry.Choice4 != (int)AutomateWebCorrespondenceModel.Choice4Enum.None)
                    {
                        sql += " AND R.Agent_AccountID IS";

                        if (pEntry.Choice4 == (int)AutomateWebCorrespondenceModel.Choice4Enum.Direct)
                        {
                            sql += " NULL";
                        }
                        else if (pEntry.Choice4 == (int)AutomateWebCorrespondenceModel.Choice4Enum.OTA)
                        {
                            sql += " NOT NULL";
                        }
                    }
                }

                // Choice5 and Choice6 form a second, independent pair with the same rules, so a
                // rule can set conditions on both columns at once.
                if (pEntry.Choice5 == (int)AutomateWebCorrespondenceModel.Choice5Enum.BookedBy)
                {
                    if (pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None)
                    {
                        sql += " AND R.Other_AccountID IS";

                        if (pEntry.Choice6 == (int)AutomateWebCorrespondenceModel.Choice6Enum.Direct)
                        {
                            sql += " NULL";
                        }
                        else if (pEntry.Choice6 == (int)AutomateWebCorrespondenceModel.Choice6Enum.OTA)
                        {
                            sql += " NOT NULL";
                        }
                    }
                }
                else if (pEntry.Choice5 == (int)AutomateWebCorrespondenceModel.Choice5Enum.PaymentResponsibility)
                {
                    if (pEntry.Choice6 != (int)AutomateWebCorrespondenceModel.Choice6Enum.None)
                    {
                        sql += " AND R.Agent_AccountID IS";

                        if (pEntry.Choice6 == (int)AutomateWebCorrespondenceModel.Choice6Enum.Direct)
                        {
                            sql += " NULL";
                        }
                        else if (pEntry.Choice6 == (int)AutomateWebCorrespondenceModel.Choice6Enum.OTA)
                        {
                            sql += " NOT NULL";
                        }
                    }
                }

                // OptionID 3 needs the company balance plus the guest balance to be above zero.
                if (pEntry.OptionID == 3)
                {
                    sql += " AND (R.BalanceCompany + R.BalanceGuest) > 0";
                }

                // ACCOMBOTH adds no condition; the other two values restrict IsConference.
                if (pEntry.AutoSendFor != (int)AutomateWebCorrespondenceModel.AutosendForEnum.ACCOMBOTH)
                {
                    if (pEntry.AutoSendFor == (int)AutomateWebCorrespondenceModel.AutosendForEnum.ACCOMRESERVATIONS)
                    {
                        sql += " AND R.IsConference=" + DatabaseHandler.SQLBoolean(false);
                    }
                    else if (pEntry.AutoSendFor == (int)AutomateWebCorrespondenceModel.AutosendForEnum.CONFERENCES)
                    {
                        sql += " AND R.IsConference = " + DatabaseHandler.SQLBoolean(true);
                    }
                }

                if (pEntry.ReservationStatus1IDs.IDs != null && pEntry.ReservationStatus1IDs.IDs.Count > 0)
                {
                    // Only IDs that parse as integers are joined, so the text placed in IN holds
                    // only those integers and commas. If none parse, the status filter is dropped.
                    // An AllSelected set loaded from "all" has no IDs and adds no filter.
                    string resStatus1 = string.Join(",", pEntry.ReservationStatus1IDs.IDs.Where(id => int.TryParse(id, out _)).ToArray()).Trim();
                    if (!string.IsNullOrEmpty(resStatus1))
                    {
                        sql += " AND R.ReservationStatusID IN (" + resStatus1 + ")";
                    }
                }

                // Rate names use the same integer-only join and the same empty-list behaviour.
                if (pEntry.RateNames.IDs != null && pEntry.RateNames.IDs.Count > 0)
                {
                    string rateIDs = string.Join(",", pEntry.RateNames.IDs.Where(id => int.TryParse(id, out _)).ToArray()).Trim();
                    if (!string.IsNullOrEmpty(rateIDs))
                    {
                        sql += " AND R.RateNameID IN (" + rateIDs + ")";
                    }
                }

                sql += SQLWhereAccAndConfTypes;

                List<int> reservationIDs = new List<int>();

                // Created only after the SQL text is complete, inside the try so that the finally
                // can dispose it.
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler();

                // The command is bound to the caller's transaction when one is given.
                DB.CreateCommand(sql, pDBTran);

                // @CurrentDate is needed only by the Before windows for arrival and departure, so
                // it is added only in those cases.
                if (pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.ArrivalDate || pEntry.Choice2 == (int)AutomateWebCorrespondenceModel.Choice2Enum.DepartureDate)
                    if (pEntry.Choice1 == (int)AutomateWebCorrespondenceModel.Choice1Enum.Before)
                        DB.AddParameter("@CurrentDate", System.Data.DbType.DateTime, Methods.GetCurrentDate(), System.Data.ParameterDirection.Input);

                // @Date is added for any After or Before rule, even when the text above does not
                // use it, as in a Before arrival window. After subtracts Days from today and
                // Before adds them, keeping only the date part.
                if (pEntry.Choice1 == (int)AutomateWebCorrespondenceModel.Choice1Enum.After)
                    DB.AddParameter("@Date", System.Data.DbType.Date, Methods.GetCurrentDate().AddDays(-1 * (pEntry.Days)).Date, System.Data.ParameterDirection.Input);
                else if (pEntry.Choice1 == (int)AutomateWebCorrespondenceModel.Choice1Enum.Before)
                    DB.AddParameter("@Date", System.Data.DbType.Date, Methods.GetCurrentDate().AddDays(pEntry.Days).Date, System.Data.ParameterDirection.Input);

                // Only the first column, ReservationID, is read. DISTINCT in the query keeps each
                // ID once.
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        reservationIDs.Add(SQLdta.GetInt32(0));
                    }
                }

                // Full reservation models are loaded with the same handler and transaction, before
                // the finally disposes a handler created here.
                list = await SdhReservation.Load(reservationIDs, DB, pDBTran);
            }
            catch (Exception ex)
            {
                // Logged under the BELRABEX log type, unlike the other methods here.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.BELRABEX, "Error loading Reservations for Automated Correspondenc", ex);
                throw new Exception("Error loading Reservations for Automated Correspondence", ex);
            }
            finally
            {
                // Disposed only when this method created it.
                if (doDispose)
                    DB?.Dispose();
            }

            return list;
        }

        /// <summary>
        /// In-memory version of the Booked By and Pay By account filters, used by the event-driven
        /// passes. The result starts true and turns false when the reservation fails either pair.
        /// Direct needs the account ID to be zero or less and OTA needs it above zero; BookedBy
        /// checks OtherAccID and PaymentResponsibility checks AgentID. For example, Choice3
        /// BookedBy with Choice4 OTA and a reservation with OtherAccID 0 returns false. A None
        /// value in a pair adds no test.
        /// </summary>
        private static bool doSendDocumentTo(AutomateWebCorrespondenceModel pEntry, SdhReservationModel pRes)
        {
            bool sent = true;
            //1.1
            if (pEntry.Choice3 == (int)AutomateWebCorrespondenceModel.Choice3Enum.BookedBy)
            {
                if (pEntry.Choice4 == (int)AutomateWebCorrespondenceModel.Choice4Enum.Direct)
                {
                    if (pRes.OtherAccID > 0)
                        sent = false;
                }
                else if (pEntry.Choice4 == (int)AutomateWebCorrespondenceModel.Choice4Enum.OTA)
                {
                    if (pRes.OtherAccID <= 0)
                        sent = false;
                }
            }
            else if (pEntry.Choice3 == (int)AutomateWebCorrespondenceModel.Choice3Enum.PaymentResponsibility)
            {
                if (pEntry.Choice4 == (int)AutomateWebCorrespondenceModel.Choice4Enum.Direct)
                {
                    if (pRes.AgentID > 0)
                        sent = false;
                }
                else if (pEntry.Choice4 == (int)AutomateWebCorrespondenceModel.Choice4Enum.OTA)
                {
                    if (pRes.AgentID <= 0)
                        sent = false;
                }
            }

            //2.2
            if (pEntry.Choice5 == (int)AutomateWebCorrespondenceModel.Choice5Enum.BookedBy)
            {
                // The second pair is tested even when the first has already failed. Once false,
                // nothing sets the result back to true.
                if (pEntry.Choice6 == (int)AutomateWebCorrespondenceModel.Choice6Enum.Direct)
                {
                    if (pRes.OtherAccID > 0)
                        sent = false;
                }
                else if (pEntry.Choice6 == (int)AutomateWebCorrespondenceModel.Choice6Enum.OTA)
                {
                    if (pRes.OtherAccID <= 0)
                        sent = false;
                }
            }
            else if (pEntry.Choice5 == (int)AutomateWebCorrespondenceModel.Choice5Enum.PaymentResponsibility)
            {
                if (pEntry.Choice6 == (int)AutomateWebCorrespondenceModel.Choice6Enum.Direct)
                {
                    if (pRes.AgentID > 0)
                        sent = false;
                }
                else if (pEntry.Choice6 == (int)AutomateWebCorrespondenceModel.Choice6Enum.OTA)
                {
                    if (pRes.AgentID <= 0)
                        sent = false;
                }
            }

            return sent;
        }

        /// <summary>
        /// Reservation-change pass. With no old reservation, or with pDoNewCreatedRes set, it
        /// handles the creation-time rules OPTION7, OPTION5 and OPTION4. Otherwise it compares old
        /// and new to detect status changes, conversions, tentative status changes, cancellations
        /// and no-shows. Matching rules are sent through sendReservationsAutomatedCorespondence,
        /// whose result is not checked. Nothing is recorded as sent on this path.
        /// </summary>
        private static async Task doReservationsAutomatedCorrespondence(List<AutomateWebCorrespondenceModel> pEntries, SdhReservationModel pOldRes, SdhReservationModel pNewRes, bool pDoNewCreatedRes = false)
        {
            // A null or empty rule list, or a missing new reservation, ends the pass before any
            // comparison.
            if ((pEntries == null || pEntries.Count <= 0) || (pNewRes == null))
            {
                return;
            }

            // pOldRes can still be non-null here when pDoNewCreatedRes is true. The CANCELLED,
            // CREATED and OPTION4 checks below depend on that case.
            if (pOldRes == null || pDoNewCreatedRes)
            {
                foreach (AutomateWebCorrespondenceModel entry in pEntries)
                {
                    var sendEmail = true;

                    // sendEmail starts true, and each Type check can only clear it.
                    if (entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION7)
                    {
                        // Inside this branch, a NOSHOW rule sends only when the new reservation is
                        // a no-show and pDoNewCreatedRes is true. A missing old reservation
                        // without that flag clears sendEmail.
                        if (entry.Type == (int)AutomateWebCorrespondenceModel.TypeEnum.NOSHOW)
                        {
                            if (!pNewRes.NoShow)
                            {
                                sendEmail = false;
                            }
                            else
                            {
                                if (pOldRes == null && !pDoNewCreatedRes)
                                {
                                    sendEmail = false;
                                }
                            }
                        }
                        // A CANCELLED rule sends only when an old reservation exists and its
                        // CancelDate differs from the new one. A missing old reservation clears
                        // sendEmail.
                        if (entry.Type == (int)AutomateWebCorrespondenceModel.TypeEnum.CANCELLED)
                        {
                            if (pOldRes != null && pOldRes.CancelDate == pNewRes.CancelDate)
                            {
                                sendEmail = false;
                            }
                            else if (pOldRes == null)
                            {
                                    sendEmail = false;
                            }
                        }
                        // A CREATED rule is held back when pDoNewCreatedRes comes with an old
                        // reservation that already has a positive ReservationID. A plain creation
                        // with no old reservation passes.
                        if (entry.Type == (int)AutomateWebCorrespondenceModel.TypeEnum.CREATED)
                        {
                            if (pOldRes != null && pOldRes.ReservationID > 0 && pDoNewCreatedRes)
                            {
                                sendEmail = false;
                            }
                        }

                        // The account filters are checked before the status filter. If they fail,
                        // nothing is sent even when sendEmail is still true.
                        if (doSendDocumentTo(entry, pNewRes))
                        {
                            // With a specific status list, the new reservation's status ID must be
                            // one of the stored strings, compared as text.
                            if (!entry.ReservationStatus1IDs.AllSelected)
                            {
                                if (!entry.ReservationStatus1IDs.IDs.Contains(pNewRes.ReservationStatusID.ToString()))
                                {
                                    sendEmail = false;
                                }
                            }

                            if (sendEmail)
                            {
                                await sendReservationsAutomatedCorespondence(entry, pNewRes, pDoNewCreatedRes);
                            }
                        }
                    }

                    // A conversion rule sends on creation only when there is no old reservation
                    // and the new one is flagged IsConverted.
                    if (entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION5)
                    {
                        if (pOldRes == null && pNewRes.IsConverted)
                        {
                            if (doSendDocumentTo(entry, pNewRes))
                            {
                                await sendReservationsAutomatedCorespondence(entry, pNewRes);
                            }
                        }
                    }

                    // In this branch a status-change rule needs an old reservation, which exists
                    // only when pDoNewCreatedRes is set. The old status must be in the first list
                    // and the new status in the second, unless a list is AllSelected.
                    if (entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION4)
                    {
                        if (pOldRes != null)
                        {
                            if ((entry.ReservationStatus1IDs.IDs.Contains(pOldRes.ReservationStatusID.ToString()) || entry.ReservationStatus1IDs.AllSelected))
                            {
                                if ((entry.ReservationStatus2IDs.IDs.Contains(pNewRes.ReservationStatusID.ToString()) || entry.ReservationStatus2IDs.AllSelected))
                                {
                                    if (doSendDocumentTo(entry, pNewRes))
                                    {
                                        await sendReservationsAutomatedCorespondence(entry, pNewRes);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (AutomateWebCorrespondenceModel entry in pEntries)
                {
                    bool doCorrespondence = true;

                    // Change branch. An OPTION4 rule whose from and to statuses both match ends
                    // its handling here. The continue skips the later checks for this entry
                    // whether or not the account filter allowed a send.
                    if (pOldRes.ReservationStatusID != pNewRes.ReservationStatusID)
                    {
                        if (entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION4)
                        {
                            if ((entry.ReservationStatus1IDs.IDs.Contains(pOldRes.ReservationStatusID.ToString()) || entry.ReservationStatus1IDs.AllSelected))
                            {
                                if ((entry.ReservationStatus2IDs.IDs.Contains(pNewRes.ReservationStatusID.ToString()) || entry.ReservationStatus2IDs.AllSelected))
                                {
                                    if (doSendDocumentTo(entry, pNewRes))
                                    {
                                        await sendReservationsAutomatedCorespondence(entry, pNewRes);
                                    }

                                    continue;
                                }
                            }
                        }
                    }

                    // A change of IsConverted in either direction sends an OPTION5 rule; this call
                    // is not preceded by doSendDocumentTo. Because of the else, the tentative and
                    // cancellation checks are not evaluated for that entry.
                    if (pOldRes.IsConverted != pNewRes.IsConverted && entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION5)
                    {
                        await sendReservationsAutomatedCorespondence(entry, pNewRes);
                    }
                    else
                    {
                        // OPTION6 runs on a status change when either the old or the new
                        // reservation is tentative, using the same from and to list test as
                        // OPTION4.
                        if (pOldRes.ReservationStatusID != pNewRes.ReservationStatusID && (pNewRes.IsTentative || pOldRes.IsTentative))
                        {
                            if (entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION6)
                            {
                                if ((entry.ReservationStatus1IDs.IDs.Contains(pOldRes.ReservationStatusID.ToString()) || entry.ReservationStatus1IDs.AllSelected))
                                {
                                    if ((entry.ReservationStatus2IDs.IDs.Contains(pNewRes.ReservationStatusID.ToString()) || entry.ReservationStatus2IDs.AllSelected))
                                    {
                                        if (doSendDocumentTo(entry, pNewRes))
                                        {
                                            await sendReservationsAutomatedCorespondence(entry, pNewRes);
                                        }
                                    }
                                }
                            }
                        }

                        // OPTION7 is considered when the cancellation date or reason, the no-show
                        // flag or the reservation ID changes. NOSHOW then needs the new
                        // reservation to be a no-show, and CANCELLED needs a changed CancelDate.
                        if (pOldRes.CancelDate != pNewRes.CancelDate || pOldRes.CancelReason != pNewRes.CancelReason || pOldRes.NoShow != pNewRes.NoShow || pOldRes.ReservationID != pNewRes.ReservationID)
                        {
                            if (entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION7)
                            {
                                if (entry.Type == (int)AutomateWebCorrespondenceModel.TypeEnum.NOSHOW)
                                {
                                    if (!pNewRes.NoShow)
                                    {
                                        doCorrespondence = false;
                                    }
                                }
                                if (entry.Type == (int)AutomateWebCorrespondenceModel.TypeEnum.CANCELLED)
                                {
                                    if (pOldRes.CancelDate == pNewRes.CancelDate)
                                    {
                                        doCorrespondence = false;
                                    }
                                }

                                // The account filters and the first status list are applied last.
                                // doCorrespondence carries any earlier Type veto into this
                                // decision.
                                if (doSendDocumentTo(entry, pNewRes))
                                {
                                    if (!entry.ReservationStatus1IDs.AllSelected)
                                    {
                                        if (!entry.ReservationStatus1IDs.IDs.Contains(pNewRes.ReservationStatusID.ToString()))
                                        {
                                            doCorrespondence = false;
                                        }
                                    }

                                    if (doCorrespondence)
                                    {
                                        await sendReservationsAutomatedCorespondence(entry, pNewRes);
                                    }
                                }
                            }
                        }
                    }
                }

            }
        }


        /// <summary>
        /// Decides whether one rule reaches one reservation, and if so who receives it and how the
        /// document is filled, then sends through sendAutomatedEmail. The checks run in order:
        /// channel bookings, company and guest exclusions, status 5, the rate filter and the
        /// document's product types. A failed check returns false. For OptionIDs 10 to 13 with a
        /// pTranID, recipients come from the transaction's account or contact; otherwise from
        /// SendTo. Charge-master group members are skipped unless they are the folio itself.
        /// Returns the sendAutomatedEmail result, or false.
        /// </summary>
        private static async Task<bool> sendReservationsAutomatedCorespondence(AutomateWebCorrespondenceModel pEntry, SdhReservationModel pRes, bool pDoNewCreatedRes = false, int pTranID = -1)
        {
            // Filled by addEmailAndSMSDetails. They stay empty when the chosen contact or account
            // has no address or number.
            List<AutomateWebCorrespondenceModel.SMSStruct> smsContacts = new List<AutomateWebCorrespondenceModel.SMSStruct>();
            List<AutomateWebCorrespondenceModel.AutomatedWhatsAppStruct> whatsAppContacts = new List<AutomateWebCorrespondenceModel.AutomatedWhatsAppStruct>();
            AutomateWebCorrespondenceModel.EmailStruct emailsContacts = new AutomateWebCorrespondenceModel.EmailStruct();
            emailsContacts.Emails = new List<string>();
            emailsContacts.Contacts = new List<string>();

            // Placeholders, replaced when a recipient is loaded. docType and invoiceType keep
            // Default and Conference unless a branch below sets them.
            SdlAccountModel acc = new SdlAccountModel();
            SdlContactModel cont = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
            HTMLDocType docType = HTMLDocType.Default;
            InvoiceType invoiceType = InvoiceType.Conference;

            bool sendEmail = true;

            bool sent = false;

            bool excludeGuest = false;

            int userID = -1;
            int accountID = -1;

            // Options other than 1 to 3 skip reservations with a positive ChannelID unless
            // pDoNewCreatedRes is true. The date-based options ignore ChannelID.
            if (pEntry.OptionID != (int)AutomateWebCorrespondenceModel.TypeID.OPTION1
                && pEntry.OptionID != (int)AutomateWebCorrespondenceModel.TypeID.OPTION2
                && pEntry.OptionID != (int)AutomateWebCorrespondenceModel.TypeID.OPTION3
                && pRes.ChannelID > 0 && !pDoNewCreatedRes)
                return sent;

            // Company exclusions apply here only when the rule also filters by Booked By or Pay
            // By, meaning any of Choice3 to Choice6 is above zero. A BookedBy/OTA pair in either
            // position compares each excluded ID with OtherAccID; otherwise a
            // PaymentResponsibility/OTA pair compares with AgentID. The first match stops the loop
            // and blocks the send.
            if (pEntry.ExludeCompaniesIDs.IDs.Count > 0)
            {
                if (pEntry.Choice3 > 0 || pEntry.Choice4 > 0 || pEntry.Choice5 > 0 || pEntry.Choice6 > 0)
                {
                    foreach (string id in pEntry.ExludeCompaniesIDs.IDs)
                    {
                        //1.3 and 1.4
                        if ((pEntry.Choice3 == (int)AutomateWebCorrespondenceModel.Choice3Enum.BookedBy && pEntry.Choice4 == (int)AutomateWebCorrespondenceModel.Choice4Enum.OTA) ||
                            (pEntry.Choice5 == (int)AutomateWebCorrespondenceModel.Choice5Enum.BookedBy && pEntry.Choice6 == (int)AutomateWebCorrespondenceModel.Choice6Enum.OTA))
                        {
                            // Convert.ToInt32 throws on a non-numeric stored ID, and this method
                            // does not catch it.
                            if (Convert.ToInt32(id) == pRes.OtherAccID)
                            {
                                sendEmail = false;

                                break;
                            }
                        }
                        //2.3 and 2.4
                        else if ((pEntry.Choice3 == (int)AutomateWebCorrespondenceModel.Choice3Enum.PaymentResponsibility && pEntry.Choice4 == (int)AutomateWebCorrespondenceModel.Choice4Enum.OTA) ||
                                (pEntry.Choice5 == (int)AutomateWebCorrespondenceModel.Choice5Enum.PaymentResponsibility && pEntry.Choice6 == (int)AutomateWebCorrespondenceModel.Choice6Enum.OTA))
                        {
                            if (Convert.ToInt32(id) == pRes.AgentID)
                            {
                                sendEmail = false;

                                break;
                            }
                        }
                    }
                }

                // check if < All Guests > has been stored
                if (pEntry.ExludeCompaniesIDs.IDs.Any(C => Convert.ToInt32(C) == -1))
                    excludeGuest = true;
            }

            // The guest marker blocks reservations that have neither an AgentID nor an OtherAccID
            // above zero.
            if (excludeGuest && pRes.AgentID <= 0 && pRes.OtherAccID <= 0)
            {
                sendEmail = false;
            }

            // No rule sends to a reservation whose ReservationStatusID is 5.
            if (pRes.ReservationStatusID == 5)
            {
                sendEmail = false;
            }

            // Rate filtering applies to OptionIDs 1 to 7 outside transactions. Stored IDs are
            // parsed, and any that fail become 0 and are dropped: ["4", "x", "7"] gives [4, 7], so
            // a reservation with RateNameID 5 is blocked. If nothing parses, the filter is
            // skipped.
            if (sendEmail && pTranID <= 0 && ((pEntry.OptionID >= 1 && pEntry.OptionID <= 7) && pEntry.RateNames.IDs.Count > 0))
            {
                var vRateNameIDs = pEntry.RateNames.IDs.Select(x =>
                {
                    int.TryParse(x, out var eleID);
                    return eleID;
                }).Where(y => y > 0).ToList();
                if (vRateNameIDs != null && vRateNameIDs.Count > 0 && !vRateNameIDs.Contains(pRes.RateNameID))
                {
                    sendEmail = false;
                }
            }

            if (!sendEmail)
                return sent;

            // The acting user is the reservation's ResponsibleUserID when it is 0 or more, else
            // the venue's InterfaceUserID when it is above 1, else -1. For example,
            // ResponsibleUserID -1 with InterfaceUserID 1 gives -1.
            userID = pRes.ResponsibleUserID > -1 ? pRes.ResponsibleUserID : (SdlCache.ActiveVenue.InterfaceUserID > 1 ? SdlCache.ActiveVenue.InterfaceUserID : -1);

            // The rule's document is loaded without the caller's transaction. When its
            // AppliesToProductTypeIDs is not empty, it must contain the product type of the
            // reservation's product, or the rule is skipped.
            SdhHTMLDoc doc = await SdhHTMLDoc.Load(pEntry.HTMLDocID);
            if (doc.AppliesToProductTypeIDs.Count > 0)
            {
                if (!doc.AppliesToProductTypeIDs.Contains(SdhProduct.GetProductTypeID(pRes.ProductID)))
                {
                    return sent;
                }
            }
            // Transaction path. The transaction's AccountID picks which party of the reservation
            // receives it, checked in the order Booked By, Pay By, second agent. An account that
            // matches none of them returns false, and so does a transaction with no account and no
            // usable contact.
            if (pEntry.OptionID >= 10 && pEntry.OptionID <= 13 && pTranID > 0)
            {
                // The transaction is loaded by the ID the transaction pass passed in.
                SdhTransactionModel trans = await SdhTransaction.Load(pTranID);

                if (trans.AccountID > 0)
                {
                    if (trans.AccountID == pRes.OtherAccID)
                    {
                        // The rule's exclusion list is checked again against the matched account,
                        // this time regardless of the Choice filters. An excluded account returns
                        // false.
                        if (pEntry.ExludeCompaniesIDs.IDs.Count > 0 && pEntry.ExludeCompaniesIDs.IDs.Any(C => Convert.ToInt32(C) == pRes.OtherAccID))
                        {
                            return false;
                        }

                        // A booked-by contact on the reservation is preferred over the account's
                        // own email and cell.
                        if (pRes.BookedByContactID > 0)
                        {
                            cont = await SdlContact.Load(pRes.BookedByContactID);
                            addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, cont, null, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                        }
                        else
                        {
                            acc = await GarletorAccount.Load(pRes.OtherAccID);
                            addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, null, acc, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                        }

                        getDocInvoiceType(ref docType, ref invoiceType, doc, pEntry, pRes.OtherAccID);
                        accountID = pRes.OtherAccID;
                    }
                    else if (trans.AccountID == pRes.AgentID)
                    {
                        if (pEntry.ExludeCompaniesIDs.IDs.Count > 0 && pEntry.ExludeCompaniesIDs.IDs.Any(C => Convert.ToInt32(C) == pRes.AgentID))
                        {
                            return false;
                        }

                        if (pRes.PaymentContactID > 0)
                        {
                            cont = await SdlContact.Load(pRes.PaymentContactID);
                            addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, cont, null, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                        }
                        else
                        {
                            acc = await GarletorAccount.Load(pRes.AgentID);
                            addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, null, acc, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                        }

                        getDocInvoiceType(ref docType, ref invoiceType, doc, pEntry, pRes.AgentID);
                        accountID = pRes.AgentID;
                    }
                    else if (trans.AccountID == pRes.AgentID2)
                    {
                        if (pEntry.ExludeCompaniesIDs.IDs.Count > 0 && pEntry.ExludeCompaniesIDs.IDs.Any(C => Convert.ToInt32(C) == pRes.AgentID2))
                        {
                            return false;
                        }

                        // AgentID2 has no contact variant here, so the account's details are used.
                        acc = await GarletorAccount.Load(pRes.AgentID2);
                        addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, null, acc, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);

                        getDocInvoiceType(ref docType, ref invoiceType, doc, pEntry, pRes.AgentID2);
                        accountID = pRes.AgentID2;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (trans.ContactID > 0 && !excludeGuest)
                {
                    // A transaction without an account goes to its own contact, unless the guest
                    // marker is set.
                    cont = await SdlContact.Load(trans.ContactID);
                    addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, cont, null, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);

                    getDocInvoiceType(ref docType, ref invoiceType, doc, pEntry, -1);
                    accountID = -1;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Non-transaction path: SendTo picks the recipient. GUEST uses the reservation
                // contact. BOOKEDBY and PAYMENTRESPONSIBILITY use the matching account's contact
                // when one is set, else the account, and fall back to the reservation contact when
                // the reservation has no such account. A SendTo outside these three leaves all the
                // lists empty.
                if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.GUEST)
                {
                    cont = await SdlContact.Load(pRes.ContactID);
                    addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, cont, null, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                }
                else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.BOOKEDBY)
                {
                    if (pRes.OtherAccID > 0)
                    {
                        if (pRes.BookedByContactID > 0)
                        {
                            cont = await SdlContact.Load(pRes.BookedByContactID);
                            addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, cont, null, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                        }
                        else
                        {
                            acc = await GarletorAccount.Load(pRes.OtherAccID);
                            addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, null, acc, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                        }
                    }
                    else
                    {
                        cont = await SdlContact.Load(pRes.ContactID);
                        addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, cont, null, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                    }
                }
                else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.PAYMENTRESPONSIBILITY)
                {
                    if (pRes.AgentID > 0)
                    {
                        if (pRes.PaymentContactID > 0)
                        {
                            cont = await SdlContact.Load(pRes.PaymentContactID);
                            addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, cont, null, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                        }
                        else
                        {
                            acc = await GarletorAccount.Load(pRes.AgentID);
                            addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, null, acc, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                        }
                    }
                    else
                    {
                        cont = await SdlContact.Load(pRes.ContactID);
                        addEmailAndSMSDetails(ref emailsContacts, ref smsContacts, ref whatsAppContacts, cont, null, pEntry.SendEmail, pEntry.SendSMS, pEntry.SendWhatsApp);
                    }
                }


                // The first document flag that is true decides docType, in this fixed order.
                // Invoice-like types also pick a company or guest invoiceType from SendTo and from
                // whether the matching account exists. Changing the order changes which type a
                // document with several flags gets.
                if (doc.AutomateDepositInvoice)
                {
                    docType = HTMLDocType.AutomateDepositInvoice;
                }
                else if (doc.CompanyStatement)
                {
                    docType = HTMLDocType.CompanyStatement;
                }
                else if (doc.Deposit || pEntry.IsDeposit)
                {
                    docType = HTMLDocType.Deposit;

                    // On this path deposit documents use proforma invoice types, while
                    // getDocInvoiceType uses the deposit types for the transaction path.
                    if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.GUEST)
                    {
                        invoiceType = InvoiceType.ProformaToGuest;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.BOOKEDBY && pRes.OtherAccID > 0)
                    {
                        invoiceType = InvoiceType.ProformaToCompany;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.PAYMENTRESPONSIBILITY && pRes.AgentID > 0)
                    {
                        invoiceType = InvoiceType.ProformaToCompany;
                    }
                    else
                    {
                        invoiceType = InvoiceType.ProformaToGuest;
                    }
                }
                else if (doc.GuestStatement)
                {
                    docType = HTMLDocType.GuestStatement;
                }
                else if (doc.Invoice)
                {
                    docType = HTMLDocType.Invoice;

                    if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.GUEST)
                    {
                        invoiceType = InvoiceType.OnlyInvoiceToGuest;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.BOOKEDBY && pRes.OtherAccID > 0)
                    {
                        invoiceType = InvoiceType.OnlyInvoiceToCompany;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.PAYMENTRESPONSIBILITY && pRes.AgentID > 0)
                    {
                        invoiceType = InvoiceType.OnlyInvoiceToCompany;
                    }
                    else
                    {
                        invoiceType = InvoiceType.OnlyInvoiceToGuest;
                    }
                }
                else if (doc.PaymentReceipt)
                {
                    docType = HTMLDocType.PaymentReceipt;
                }
                else if (doc.Proforma)
                {
                    docType = HTMLDocType.Proforma;

                    if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.GUEST)
                    {
                        invoiceType = InvoiceType.ProformaToGuest;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.BOOKEDBY && pRes.OtherAccID > 0)
                    {
                        invoiceType = InvoiceType.ProformaToCompany;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.PAYMENTRESPONSIBILITY && pRes.AgentID > 0)
                    {
                        invoiceType = InvoiceType.ProformaToCompany;
                    }
                    else
                    {
                        invoiceType = InvoiceType.ProformaToGuest;
                    }
                }
                else if (doc.Quote)
                {
                    docType = HTMLDocType.Quote;
                }
                else if (doc.Waitlist)
                {
                    docType = HTMLDocType.Waitlist;
                }
                else if (doc.ConfCompanyStatement)
                {
                    docType = HTMLDocType.ConfCompanyStatement;
                }
                else if (doc.ConfDeposit || pEntry.IsDeposit)
                {
                    // pEntry.IsDeposit is already false when this branch is reached, because a
                    // true value is caught by the Deposit branch above. Only the ConfDeposit flag
                    // leads here.
                    docType = HTMLDocType.ConfDeposit;

                    if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.GUEST)
                    {
                        invoiceType = InvoiceType.ProformaToGuest;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.BOOKEDBY && pRes.OtherAccID > 0)
                    {
                        invoiceType = InvoiceType.ProformaToCompany;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.PAYMENTRESPONSIBILITY && pRes.AgentID > 0)
                    {
                        invoiceType = InvoiceType.ProformaToCompany;
                    }
                    else
                    {
                        invoiceType = InvoiceType.ProformaToGuest;
                    }
                }
                else if (doc.ConfGuestStatement)
                {
                    docType = HTMLDocType.ConfGuestStatement;
                }
                else if (doc.ConfInvoice)
                {
                    docType = HTMLDocType.ConfInvoice;

                    if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.GUEST)
                    {
                        invoiceType = InvoiceType.OnlyInvoiceToGuest;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.BOOKEDBY && pRes.OtherAccID > 0)
                    {
                        invoiceType = InvoiceType.OnlyInvoiceToCompany;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.PAYMENTRESPONSIBILITY && pRes.AgentID > 0)
                    {
                        invoiceType = InvoiceType.OnlyInvoiceToCompany;
                    }
                    else
                    {
                        invoiceType = InvoiceType.OnlyInvoiceToGuest;
                    }
                }
                else if (doc.ConfProforma)
                {
                    docType = HTMLDocType.ConfProforma;

                    if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.GUEST)
                    {
                        invoiceType = InvoiceType.ProformaToGuest;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.BOOKEDBY && pRes.OtherAccID > 0)
                    {
                        invoiceType = InvoiceType.ProformaToCompany;
                    }
                    else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.PAYMENTRESPONSIBILITY && pRes.AgentID > 0)
                    {
                        invoiceType = InvoiceType.ProformaToCompany;
                    }
                    else
                    {
                        invoiceType = InvoiceType.ProformaToGuest;
                    }
                }
                else if (doc.ConfQuote)
                {
                    docType = HTMLDocType.ConfQuote;
                }
                else if (doc.ConfWaitlist)
                {
                    docType = HTMLDocType.ConfWaitlist;
                }
                else
                {
                    // With no flag set, a company recipient gets OnlyInvoiceToCompany and everyone
                    // else gets Conference, with docType Default.
                    if ((pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.BOOKEDBY && pRes.OtherAccID > 0) || (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.PAYMENTRESPONSIBILITY && pRes.AgentID > 0))
                    {
                        invoiceType = InvoiceType.OnlyInvoiceToCompany;
                    }
                    else
                    {
                        invoiceType = InvoiceType.Conference;
                    }

                    docType = HTMLDocType.Default;
                }

                // accountID is used for the variables and for attachment names. For GUEST it stays
                // -1. For BOOKEDBY or PAYMENTRESPONSIBILITY it takes the reservation's account ID
                // even when that is 0 or less.
                if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.BOOKEDBY)
                {
                    accountID = pRes.OtherAccID;
                }
                else if (pEntry.SendTo == (int)AutomateWebCorrespondenceModel.SendToEnum.PAYMENTRESPONSIBILITY)
                {
                    accountID = pRes.AgentID;
                }
            }

            // The guest passed to the variable fillers is the reservation contact, even when the
            // email goes to an account or booked-by contact.
            var guest = pRes.ContactID;
            var acce = accountID;

            // Variables are filled by document family. Statements get the current date for both
            // date arguments, quotes get the reservation's quote and the viewer link, and payment
            // receipts get the transaction ID. Everything else goes through AddVariables.
            if (docType == HTMLDocType.GuestStatement || docType == HTMLDocType.CompanyStatement || docType == HTMLDocType.ConfGuestStatement || docType == HTMLDocType.ConfCompanyStatement)
            {
                await doc.AddStatementVariables(pEntry.HTMLDocID, pRes.ReservationID, guest, acce, -1, SdlCache.ActiveVenue.InterfaceUserID, docType, invoiceType, false, true, default(StatementType), Methods.GetCurrentDate(), true, Methods.GetCurrentDate());
            }
            else if (docType == HTMLDocType.Quote)
            {
                var vQuote = await SdhQuote.Load(pRes.ReservationID, ShAppTypes.RESERVATION);
                await doc.AddQuoteVariables(pEntry.HTMLDocID, guest, acce, -1, SdlCache.ActiveVenue.InterfaceUserID, docType, invoiceType, quote: vQuote, docUrlLink: SdhHTMLDoc.GetDocumentViewerURL());
            }
            else if (docType == HTMLDocType.PaymentReceipt || docType == HTMLDocType.ConfPaymentReceipt)
            {
                await doc.AddPaymentVariables(pEntry.HTMLDocID, pRes.ReservationID, guest, acce, -1, SdlCache.ActiveVenue.InterfaceUserID, docType, invoiceType, transID: pTranID);
            }
            else
            {
                await doc.AddVariables(pEntry.HTMLDocID, pRes.ReservationID, guest, acce, -1, SdlCache.ActiveVenue.InterfaceUserID, docType, invoiceType);
            }


            // Tracking fields are updated only when there is at least one email address, and this
            // happens before the send itself.
            if (emailsContacts.Emails.Count > 0)
            {
                if (pEntry.IsDeposit)
                {
                    // A deposit rule with no positive DepositAmount returns here, so no email, SMS
                    // or WhatsApp message is sent.
                    if (pRes.DepositAmount <= 0)
                    {
                        return sent;
                    }
                    await SdhHTMLDoc.UpdateEmailedHTMLDocFields(-1, pRes.ReservationID, docType, UpdateDocsFieldsEnums.AutomateDepositInvoice, userID, doc);
                }
                else if (doc.Name.ToLower().Contains("_Confirmation of Reservation".ToLower()))
                {
                    // The document name and HTML text decide which tracking field is updated: a
                    // name containing "_confirmation of reservation" in any case, a body
                    // containing "Pre-Check-In Now", a body containing both "/self-service" and
                    // "eGuest=1", or a name containing "eguest_". Only the first match is updated.
                    await SdhHTMLDoc.UpdateEmailedHTMLDocFields(-1, pRes.ReservationID, docType, UpdateDocsFieldsEnums.Confirmation, userID, doc);
                }
                else if (doc?.HTMLText != null && doc.HTMLText.Contains("Pre-Check-In Now"))
                {
                    // Pre-arrival tracking needs both a contact ID and a reservation ID above
                    // zero.
                    if (pRes.ContactID > 0 && pRes.ReservationID > 0)
                    {
                        await SdhHTMLDoc.UpdateEmailedHTMLDocFields(pRes.ContactID, pRes.ReservationID, docType, UpdateDocsFieldsEnums.PreArrivalEMail, userID, doc);
                    }
                }
                else if ((doc != null && doc.HTMLText.ToLower().Contains("/self-service".ToLower()) && doc.HTMLText.ToLower().Contains("eGuest=1".ToLower())) || doc.Name.ToLower().Contains("eGuest_".ToLower()))
                {
                    await SdhHTMLDoc.UpdateEmailedHTMLDocFields(pRes.ContactID, pRes.ReservationID, docType, UpdateDocsFieldsEnums.eGuestEmail, userID, doc);
                }
            }

            // For group folios, when the reservation is a charge-master member only the folio
            // reservation itself sends. With GroupReservationFolio 100, reservation 100 sends and
            // reservation 101 returns false. Members without ChargeMaster send on their own.
            if (pRes.GroupReservationFolio > 0)
            {
                if (pRes.ChargeMaster)
                {
                    if (pRes.ReservationID == pRes.GroupReservationFolio)
                    {
                        sent = await sendAutomatedEmail(pRes, doc, pEntry, userID, emailsContacts, smsContacts, whatsAppContacts, pTranID, accountID);
                    }
                    else
                    {
                        return sent;
                    }
                }
                else
                {
                    sent = await sendAutomatedEmail(pRes, doc, pEntry, userID, emailsContacts, smsContacts, whatsAppContacts, pTranID, accountID);
                }
            }
            else
            {
                sent = await sendAutomatedEmail(pRes, doc, pEntry, userID, emailsContacts, smsContacts, whatsAppContacts, pTranID, accountID);
            }

            return sent;
        }

        /// <summary>
        /// Chooses docType and invoiceType from the document flags, for the transaction path and
        /// for bundled attachments. A pAccountID above zero selects the company variant of the
        /// deposit, invoice and proforma types and of the fallback; otherwise the guest variant is
        /// used. Flags that set only docType, such as statements and quotes, leave invoiceType as
        /// it was passed in. Conference flags are not checked, so such a document falls through to
        /// Default.
        /// </summary>
        private static void getDocInvoiceType(ref HTMLDocType pDocType, ref InvoiceType pInvoiceType, SdhHTMLDoc pDoc, AutomateWebCorrespondenceModel pEntry, int pAccountID)
        {
            if (pDoc.AutomateDepositInvoice)
            {
                pDocType = HTMLDocType.AutomateDepositInvoice;
            }
            else if (pDoc.CompanyStatement)
            {
                pDocType = HTMLDocType.CompanyStatement;
            }
            else if (pDoc.Deposit || pEntry.IsDeposit)
            {
                // pEntry.IsDeposit also forces the Deposit type when the document itself is not
                // flagged as a deposit.
                pDocType = HTMLDocType.Deposit;

                if (pAccountID > 0)
                {
                    pInvoiceType = InvoiceType.DepositToCompany;
                }
                else
                {
                    pInvoiceType = InvoiceType.DepositToGuest;
                }
            }
            else if (pDoc.GuestStatement)
            {
                pDocType = HTMLDocType.GuestStatement;
            }
            else if (pDoc.Invoice)
            {
                pDocType = HTMLDocType.Invoice;

                if (pAccountID > 0)
                {
                    pInvoiceType = InvoiceType.OnlyInvoiceToCompany;
                }
                else
                {
                    pInvoiceType = InvoiceType.OnlyInvoiceToGuest;
                }
            }
            else if (pDoc.PaymentReceipt)
            {
                pDocType = HTMLDocType.PaymentReceipt;
            }
            else if (pDoc.Proforma)
            {
                pDocType = HTMLDocType.Proforma;

                if (pAccountID > 0)
                {
                    pInvoiceType = InvoiceType.ProformaToCompany;
                }
                else
                {
                    pInvoiceType = InvoiceType.ProformaToGuest;
                }
            }
            else if (pDoc.Quote)
            {
                pDocType = HTMLDocType.Quote;
            }
            else if (pDoc.Waitlist)
            {
                pDocType = HTMLDocType.Waitlist;
            }
            else
            {
                // Fallback: company recipients get OnlyInvoiceToCompany and others get Conference.
                if (pAccountID > 0)
                {
                    pInvoiceType = InvoiceType.OnlyInvoiceToCompany;
                }
                else
                {
                    pInvoiceType = InvoiceType.Conference;
                }

                pDocType = HTMLDocType.Default;
            }
        }

        /// <summary>
        /// Sends the prepared document by email with its attachments and bundle, then an SMS for
        /// each cell and a WhatsApp message for each contact. Each email and SMS attempt overwrites
        /// sent, so the return value is the result of the last one tried: a delivered email
        /// followed by a failed SMS returns false. WhatsApp results do not change it. Successful
        /// emails and SMS are written to the activity log, and emails also to the reservation's
        /// correspondence log.
        /// </summary>
        private static async Task<bool> sendAutomatedEmail(SdhReservationModel pRes, SdhHTMLDoc pDoc, AutomateWebCorrespondenceModel pEntry, int pUserID, AutomateWebCorrespondenceModel.EmailStruct pEmailsContacts, IEnumerable<AutomateWebCorrespondenceModel.SMSStruct> pSMSContacts, IEnumerable<AutomateWebCorrespondenceModel.AutomatedWhatsAppStruct> pWhatsAppContacts, int pTranID = -1, int pAccountID = -1)
        {
            // Stays false when neither email nor SMS is attempted.
            bool sent = false;

            //Send Email or SMS
            if (pEntry.SendEmail && pEmailsContacts.Emails.Count > 0)
            {
                // Same CC rule as the scheduled pass: the notify addresses when either is set,
                // otherwise the venue manager.
                List<string> cc = new List<string>();
                if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail1) || !string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail2))
                {
                    if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail1))
                        cc.Add(SdlCache.ActiveVenue.AutomatedNotifyEmail1.ToString());
                    if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail2))
                        cc.Add(SdlCache.ActiveVenue.AutomatedNotifyEmail2.ToString());
                }
                else if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.EmailManager))
                    cc.Add(SdlCache.ActiveVenue.EmailManager);

                List<SdhHTMLDocModel> attachedDocs = new List<SdhHTMLDocModel>();
                // Attached documents are renamed for use as file names: "Name - ReservationID",
                // then the account name when pAccountID is above zero, otherwise the contact's
                // name, with characters invalid in file names removed. A document named Invoice on
                // reservation 1234 for an account becomes "Invoice - 1234 - " followed by the
                // account name.
                if (pDoc.AttachPDF)
                {
                    if (pRes != null && pRes.ReservationID > 0)
                    {
                        // The rename changes pDoc itself, so the activity and correspondence logs
                        // below record the renamed name.
                        pDoc.Name = pDoc.Name + " - " + pRes.ReservationID;

                        if (pAccountID > 0)
                        {
                            pDoc.Name += " - " + GarletorAccount.GetAccountName(pAccountID);
                        }
                        else if (pRes.ContactID > 0)
                        {
                            pDoc.Name = pDoc.Name + " - " + await SdlContact.GetNameSurname(pRes.ContactID);
                        }

                        pDoc.Name = String.Concat(pDoc.Name.Split(System.IO.Path.GetInvalidFileNameChars()));
                    }

                    attachedDocs.Add(pDoc);
                }

                // Bundles attach more documents. CheckBundleIDs returns the PDFs to render and the
                // IDs of invoices that already exist for this reservation, contact and account.
                // Without a positive ReservationID the bundle keeps its empty lists and
                // pDoc.BundleIDs is used unchanged.
                if (pDoc.IsBundle && pDoc.BundleIDs.Count > 0)
                {
                    EmailBundleInvoiceData bundle = new EmailBundleInvoiceData()
                    {
                        BundlePDFs = new List<PDFHTMLDoc>(),
                        ExistingInvoiceIDs = new List<int>()
                    };

                    if (pRes.ReservationID > 0)
                    {
                        // for conf and acc merge
                        bundle = await SdhHTMLDoc.CheckBundleIDs(pDoc.BundleIDs, pRes.ReservationID, pRes.ContactID, pAccountID);
                        // pDoc.BundleIDs is replaced with the checked list, so the loop below
                        // renders only those documents.
                        pDoc.BundleIDs = bundle.BundlePDFs;
                    }

                    // Each existing invoice is rendered from the venue's invoice document, or the
                    // ConfInvoice document when the reservation has ConfResID above zero. The
                    // invoice type is the company one when the invoice has an account.
                    foreach (var invoiceID in bundle.ExistingInvoiceIDs)
                    {
                        HTMLDocType invDocType = HTMLDocType.Invoice;
                        if (pRes.ConfResID > 0)
                        {
                            invDocType = HTMLDocType.ConfInvoice;
                        }
                        // The invoice document is loaded again for each invoice, so each
                        // attachment is its own filled copy.
                        SdhHTMLDoc invDoc = await SdhHTMLDoc.Load(await SdhHTMLDoc.GetHTMLDocID(invDocType));
                        var inv = await SdhInvoice.LoadInvoice1(invoiceID);
                        InvoiceType invType = InvoiceType.OnlyInvoiceToGuest;
                        if (inv.AccountID > 0)
                        {
                            invType = InvoiceType.OnlyInvoiceToCompany;
                        }

                        if (pRes.ConfResID > 0)
                        {
                            // The matching flag is set on the loaded copy before its variables are
                            // filled.
                            invDoc.ConfInvoice = true;
                        }
                        else
                        {
                            invDoc.Invoice = true;
                        }
                        await invDoc.AddVariables(invDoc.HTMLDocID, pRes.ReservationID, pRes.ContactID, pAccountID, invoiceID, SdlCache.ActiveVenue.InterfaceUserID, invDocType, invType, transIDs: inv.TransIDs);

                        if (pRes != null && pRes.ReservationID > 0)
                        {
                            invDoc.Name = invDoc.Name + " - " + pRes.ReservationID;

                            if (pAccountID > 0)
                            {
                                invDoc.Name += " - " + GarletorAccount.GetAccountName(pAccountID);
                            }
                            else if (pRes.ContactID > 0)
                            {
                                invDoc.Name = invDoc.Name + " - " + await SdlContact.GetNameSurname(pRes.ContactID);
                            }

                            invDoc.Name = String.Concat(invDoc.Name.Split(System.IO.Path.GetInvalidFileNameChars()));
                        }

                        attachedDocs.Add(invDoc);
                    }

                    foreach (var bundleDoc in pDoc.BundleIDs)
                    {
                        SdhHTMLDoc doc = await SdhHTMLDoc.Load(bundleDoc.ID);

                        InvoiceType pdfInvoiceType = InvoiceType.Conference;
                        HTMLDocType pdfDocType = HTMLDocType.Default;
                        // Bundled documents are typed twice. getDocInvoiceType picks the invoice
                        // type using the reservation's OtherAccID, then getDocHTMLType resets
                        // docType from the document flags alone, which drops the IsDeposit
                        // override.
                        getDocInvoiceType(ref pdfDocType, ref pdfInvoiceType, doc, pEntry, pRes.OtherAccID);
                        getDocHTMLType(ref pdfDocType, doc);

                        // Variables follow the same families as for the main document; this list
                        // also covers ConfQuote.
                        if (pdfDocType == HTMLDocType.GuestStatement || pdfDocType == HTMLDocType.CompanyStatement || pdfDocType == HTMLDocType.ConfGuestStatement || pdfDocType == HTMLDocType.ConfCompanyStatement)
                        {
                            await doc.AddStatementVariables(pEntry.HTMLDocID, pRes.ReservationID, pRes.ContactID, pAccountID, -1, SdlCache.ActiveVenue.InterfaceUserID, pdfDocType, pdfInvoiceType, false, true, default(StatementType), Methods.GetCurrentDate(), true, Methods.GetCurrentDate());
                        }
                        else if (pdfDocType == HTMLDocType.Quote || pdfDocType == HTMLDocType.ConfQuote)
                        {
                            var vQuote = await SdhQuote.Load(pRes.ReservationID, ShAppTypes.RESERVATION);
                            await doc.AddQuoteVariables(pEntry.HTMLDocID, pRes.ContactID, pAccountID, -1, SdlCache.ActiveVenue.InterfaceUserID, pdfDocType, pdfInvoiceType, quote: vQuote, docUrlLink: SdhHTMLDoc.GetDocumentViewerURL());
                        }
                        else if (pdfDocType == HTMLDocType.PaymentReceipt || pdfDocType == HTMLDocType.ConfPaymentReceipt)
                        {
                            await doc.AddPaymentVariables(pEntry.HTMLDocID, pRes.ReservationID, pRes.ContactID, pAccountID, -1, SdlCache.ActiveVenue.InterfaceUserID, pdfDocType, pdfInvoiceType, transID: pTranID);
                        }
                        else
                        {
                            await doc.AddVariables(pEntry.HTMLDocID, pRes.ReservationID, pRes.ContactID, pAccountID, -1, SdlCache.ActiveVenue.InterfaceUserID, pdfDocType, pdfInvoiceType);
                        }

                        if (pRes != null && pRes.ReservationID > 0)
                        {
                            doc.Name = doc.Name + " - " + pRes.ReservationID;

                            if (pAccountID > 0)
                            {
                                doc.Name += " - " + GarletorAccount.GetAccountName(pAccountID);
                            }
                            else if (pRes.ContactID > 0)
                            {
                                doc.Name = doc.Name + " - " + await SdlContact.GetNameSurname(pRes.ContactID);
                            }

                            doc.Name = String.Concat(doc.Name.Split(System.IO.Path.GetInvalidFileNameChars()));
                        }

                        attachedDocs.Add(doc);
                    }
                }

                // The body is the main document's HTML, and TO holds every collected address.
                Email pEmail = new Email()
                {
                    Body = pDoc.HTMLBody,
                    Subject = pDoc.Subject,
                    TO = pEmailsContacts.Emails,
                    CC = cc,
                    BCC = new List<string>(),
                    AttachFile = new List<string>(),
                    AttachHTML = attachedDocs
                };

                sent = await SdlMapiEmail.SendServer(pEmail);
                if (sent)
                {
                    // Both logs use the reservation ID as their reference. The correspondence log
                    // also stores the body and the recipient list.
                    await doAutomatedActivityLog(pDoc.Name, pEmailsContacts.Emails, pEmailsContacts.Contacts, "", "", pUserID, AutomateWebCorrespondenceModel.ActivityType.EMAIL, pRes.ReservationID);

                    await ReservationsCorrespondenceLog.AddCorrospondenceLog(pRes.ReservationID, pUserID, pDoc.Name, CorrespondenceMethod.EMAIL, pEmail.Body, pEmailsContacts.Emails);
                }
            }

            // One SMS is built and sent for each collected cell, and each result overwrites sent.
            if (pEntry.SendSMS && pSMSContacts.Any())
            {
                foreach (var cell in pSMSContacts)
                {
                    SMSModel message = new SMSModel();

                    message.customerIDField = "Lordalia CRM";
                    message.senderEMailField = "notifications@sender.example";
                    message.passwordField = "<SMS_PASSWORD>";
                    message.appNameField = "Lordalia CRM";
                    message.appVersionField = "1.0";
                    message.appBuildField = "199";
                    message.senderNameField = "On-line account activation";
                    message.senderIDField = "";
                    message.sMSCIDField = "";
                    message.typeField = 0;

                    // With the reservation passed in, the room, date, night and ETA placeholders
                    // are filled as well as the name.
                    message.dataField = await getSMSMessage(pEntry.SMSMessage, cell.ContactID, pRes);

                    message.dataHeaderField = "";
                    message.dataEncodingField = "A";
                    message.dataClassField = "1";
                    message.tTLField = 6;

                    message.toSendDateField.Add(new TimeSpan(0, 0, 0));

                    // The recipient's name comes from the contact with the SMS entry's ContactID.
                    // For an account recipient, that ID is the account's DefaultContactID.
                    SdlContactModel cont = await SdlContact.getContact(cell.ContactID);
                    List<SMSModel.RecipientModel> recipients = new List<SMSModel.RecipientModel>()
                    {
                        new SMSModel.RecipientModel()
                        {
                            nameField = cont.Firstname + " " + cont.Lastname,
                            mobileField = cell.Cell.Replace(" ", ""),
                            seq_NoField = 1
                        }
                    };

                    message.recipientField = recipients;

                    sent = await GuestOnlineAccount.SendSMS(message, SdlCache.ActiveVenue.InterfaceUserID, cont.Firstname + " " + cont.Lastname, cell.Cell);
                    if (sent)
                    {
                        await doAutomatedActivityLog("", null, null, cell.Contact, message.dataField, pUserID, AutomateWebCorrespondenceModel.ActivityType.SMS, pRes.ReservationID);
                    }
                }
            }

            // WhatsApp sends do not affect the return value, and SendWhatsApp logs its own
            // failures.
            if (pEntry.SendWhatsApp && pWhatsAppContacts.Any())
            {
                foreach (AutomateWebCorrespondenceModel.AutomatedWhatsAppStruct c in pWhatsAppContacts)
                {
                    await SendWhatsApp(pDoc, c, pRes.ReservationID);
                }
            }

            return sent;
        }

        /// <summary>
        /// Adds one recipient's channels to the three lists. A contact, when given, is used and the
        /// account is ignored; with both null nothing is added. Email needs the flag and an
        /// address, and SMS needs the flag and a cell number. WhatsApp also needs a first or last
        /// name for a contact, or a name for an account. An account's SMS entry carries
        /// DefaultContactID, which getSMSMessage and sendAutomatedEmail later load for names.
        /// </summary>
        private static void addEmailAndSMSDetails(ref AutomateWebCorrespondenceModel.EmailStruct pEmailsContacts, ref List<AutomateWebCorrespondenceModel.SMSStruct> pSMSContacts, ref List<AutomateWebCorrespondenceModel.AutomatedWhatsAppStruct> pWhatsAppContacts, SdlContactModel pContact, SdlAccountModel pAccount, bool pEmail, bool pSMS, bool pWhatsApp)
        {
            if (pContact != null)
            {
                if (pEmail && !string.IsNullOrEmpty(pContact.EmailAddress))
                {
                    pEmailsContacts.Emails.Add(pContact.EmailAddress);
                    // Emails and Contacts grow together, so index i in one matches index i in the
                    // other.
                    pEmailsContacts.Contacts.Add(pContact.Firstname + " " + pContact.Lastname);
                }

                if (pSMS && !string.IsNullOrEmpty(pContact.TelNumberCell))
                {
                    pSMSContacts.Add(new AutomateWebCorrespondenceModel.SMSStruct()
                    {
                        ContactID = pContact.ContactID,
                        Cell = pContact.TelNumberCell,
                        Contact = pContact.Firstname + " " + pContact.Lastname
                    });
                }

                // A contact with a cell number but no first or last name gets SMS but no WhatsApp
                // message.
                if (pWhatsApp && !string.IsNullOrEmpty(pContact.TelNumberCell) && (!string.IsNullOrEmpty(pContact.Firstname) || !string.IsNullOrEmpty(pContact.Lastname)))
                {
                    pWhatsAppContacts.Add(new AutomateWebCorrespondenceModel.AutomatedWhatsAppStruct()
                    {
                        Cell = pContact.TelNumberCell,
                        Fullname = pContact.Firstname + " " + pContact.Lastname
                    });
                }
            }
            else if (pAccount != null)
            {
                if (pEmail && !string.IsNullOrEmpty(pAccount.EmailAddress))
                {
                    pEmailsContacts.Emails.Add(pAccount.EmailAddress);
                    pEmailsContacts.Contacts.Add(pAccount.Name);
                }

                if (pSMS && !string.IsNullOrEmpty(pAccount.CellNo))
                {
                    // The account's SMS entry uses its default contact for the ID and the account
                    // name for display.
                    pSMSContacts.Add(new AutomateWebCorrespondenceModel.SMSStruct()
                    {
                        ContactID = pAccount.DefaultContactID,
                        Cell = pAccount.CellNo,
                        Contact = pAccount.Name
                    });
                }

                if (pWhatsApp && !string.IsNullOrEmpty(pAccount.CellNo) && !string.IsNullOrEmpty(pAccount.Name))
                {
                    pWhatsAppContacts.Add(new AutomateWebCorrespondenceModel.AutomatedWhatsAppStruct()
                    {
                        Cell = pAccount.CellNo,
                        Fullname = pAccount.Name
                    });
                }
            }
        }

        /// <summary>
        /// Writes one activity entry. EMAIL joins the addresses and the names with commas, giving
        /// "Welcome sent via email to A,B, Name A,Name B" for two recipients, and leaves out the
        /// name part when there are no names. SMS writes "SMS Sent to " followed by the contact and
        /// the message. pEmails and pContacts are read only for EMAIL, which is why SMS callers can
        /// pass null. Other types write nothing.
        /// </summary>
        private static async Task doAutomatedActivityLog(string pDocName, List<string> pEmails, List<string> pContacts, string pSMSContact, string pSMSMessage, int pUserID, AutomateWebCorrespondenceModel.ActivityType pType, int pReference)
        {
            if (pType == AutomateWebCorrespondenceModel.ActivityType.EMAIL)
            {
                string emailList = "";
                string contactList = "";

                // A manual join: a comma goes before every element except the first, the same
                // result string.Join would give.
                for (int i = 0; i < pEmails.Count; i++)
                {
                    if (i > 0)
                        emailList += "," + pEmails[i];
                    else
                        emailList += pEmails[i];
                }

                for (int i = 0; i < pContacts.Count; i++)
                {
                    if (i > 0)
                        contactList += "," + pContacts[i];
                    else
                        contactList += pContacts[i];
                }

                await SdlActivityLog.AddActivity(pDocName + " sent via email to " + emailList + (contactList != "" ? ", " + contactList : ""), ActivityCategory.AC_AUTOMATED_CORRESPONDENCE, pReference, pUserID);
            }
            else if (pType == AutomateWebCorrespondenceModel.ActivityType.SMS)
            {

                await SdlActivityLog.AddActivity("SMS Sent to " + pSMSContact + " - " + pSMSMessage, ActivityCategory.AC_AUTOMATED_CORRESPONDENCE, pReference, pUserID);
            }

        }

        /// <summary>
        /// Builds the SMS text. An empty rule message uses the default thank-you text. Name
        /// placeholders are filled from the contact with pContactID. With a reservation, the room
        /// type, room, arrival and departure dates in dd/MM/yyyy, night count, ETA and ETD are
        /// filled too. Placeholders without a value stay in the text as written.
        /// </summary>
        private static async Task<string> getSMSMessage(string pMessage, int pContactID, SdhReservationModel pRes)
        {
            string message = "";

            if (string.IsNullOrEmpty(pMessage))
            {
                message = "Dear #Firstname #Lastname\nThank you for your stay with us. We trust your #Room room was to your satisfaction. Please be sure to visit us again.";
            }
            else
            {
                message = pMessage;
            }

            // Loaded without the caller's transaction, on every call.
            SdlContactModel contact = await SdlContact.Load(pContactID);

            message = message.Replace("#Firstname", contact.Firstname);
            message = message.Replace("#Lastname", contact.Lastname);

            if (pRes != null)
            {
                var roomTypeId = SdhProduct.GetProductTypeID(pRes.ProductID);
                // #RoomType must be replaced before #Room. In the other order, "#RoomType" would
                // become the room name followed by "Type".
                message = message.Replace("#RoomType", SdhProductType.GetProductType(roomTypeId).Name);

                var vProd = SdlCache.Products.Find(P => P.ProductID == pRes.ProductID);
                if (vProd != null)
                {
                    // #Room stays as written when the product is not in SdlCache.Products.
                    message = message.Replace("#Room", vProd.Name);
                }
                message = message.Replace("#Arrival", pRes.DateArrival.ToString("dd/MM/yyyy"));
                message = message.Replace("#Departure", pRes.DateDeparture.ToString("dd/MM/yyyy"));
                // Nights is the whole-day difference. Arrival at noon and departure at noon two
                // days later gives "2"; a departure earlier in the day on that second day gives
                // "1".
                message = message.Replace("#Nights", (pRes.DateDeparture - pRes.DateArrival).Days.ToString());
                message = message.Replace("#ETA", pRes.ETA);
                message = message.Replace("#ETD", pRes.ETD);
            }

            return message;
        }

        /// <summary>
        /// Transaction pass. A missing transaction or reservation, or a transaction with
        /// CancelTransactionID above zero, ends it. For each rule, only the kind matching the
        /// transaction is checked: OPTION12 for products, OPTION11 for payment types flagged as
        /// refunds, OPTION10 for any payment type and OPTION13 for expense types not flagged as
        /// refunds. The rule must match its item list and its first status list, and the item must
        /// be active, before sendReservationsAutomatedCorespondence is called with the transaction
        /// ID.
        /// </summary>
        private static async Task doTransactionsAutomatedCorrespondence(List<AutomateWebCorrespondenceModel> pEntries, SdhTransactionModel pTrans, SdhReservationModel pRes)
        {
            if (pTrans == null || pRes == null || pTrans.CancelTransactionID > 0)
            {
                return;
            }
            foreach (AutomateWebCorrespondenceModel entry in pEntries)
            {
                // Product, payment type and expense type are tested in that order, so a
                // transaction with both a product and a payment type is treated as a product.
                if (pTrans.ProductID > 0)
                {
                    if (entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION12)
                    {
                        if (!entry.ProductIDs.AllSelected)
                        {
                            // Find returns the matching ID string or null, and Convert.ToInt32 of
                            // null is 0. With IDs ["3", "8"], ProductID 8 finds "8" and goes on to
                            // send, while ProductID 5 finds null, gets 0 and skips the rule.
                            if (Convert.ToInt32(entry.ProductIDs.IDs.Find(P => Convert.ToInt32(P) == pTrans.ProductID)) <= 0)
                            {
                                continue;
                            }
                        }
                        SdhProductModel product = new SdhProductModel(SdlCache.ActiveVenue.VenueID, pTrans.ProductID);
                        // The status test runs only for a non-empty list that is not AllSelected.
                        if (entry.ReservationStatus1IDs.IDs.Count > 0 && !entry.ReservationStatus1IDs.AllSelected)
                        {
                            if (!entry.ReservationStatus1IDs.IDs.Contains(pRes.ReservationStatusID.ToString()))
                            {
                                continue;
                            }
                        }
                        // The product's IsActive flag is read from a model built from the venue
                        // and product IDs.
                        if (product.IsActive)
                        {
                            await sendReservationsAutomatedCorespondence(entry, pRes, false, pTrans.TransactionID);
                        }
                    }
                }
                else if (pTrans.PaymentTypeID > 0)
                {
                    // Looked up for each rule, before the OptionID test.
                    SdlPaymentTypeModel vPaymentType = SdlPaymentType.GetPaymentType(pTrans.PaymentTypeID);
                    if (entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION11)
                    {
                        // Refund rules need a payment type flagged ShowAsRefund. OPTION10 below
                        // has no such test, so a refund type can also trigger a payment rule.
                        if (vPaymentType.ShowAsRefund)
                        {
                            if (!entry.RefundTypeIDs.AllSelected)
                            {
                                if (Convert.ToInt32(entry.RefundTypeIDs.IDs.Find(R => Convert.ToInt32(R) == pTrans.PaymentTypeID)) <= 0)
                                {
                                    continue;
                                }
                            }
                            if (entry.ReservationStatus1IDs.IDs.Count > 0 && !entry.ReservationStatus1IDs.AllSelected)
                            {
                                if (!entry.ReservationStatus1IDs.IDs.Contains(pRes.ReservationStatusID.ToString()))
                                {
                                    continue;
                                }
                            }
                            if (vPaymentType.IsActive)
                            {
                                await sendReservationsAutomatedCorespondence(entry, pRes, false, pTrans.TransactionID);
                            }
                        }
                    }
                    else if (entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION10)
                    {
                        // Same item, status and IsActive checks as the refund branch, using the
                        // payment type list.
                        if (!entry.PaymentTypeIDs.AllSelected)
                        {
                            if (Convert.ToInt32(entry.PaymentTypeIDs.IDs.Find(P => Convert.ToInt32(P) == pTrans.PaymentTypeID)) <= 0)
                            {
                                continue;
                            }
                        }
                        if (entry.ReservationStatus1IDs.IDs.Count > 0 && !entry.ReservationStatus1IDs.AllSelected)
                        {
                            if (!entry.ReservationStatus1IDs.IDs.Contains(pRes.ReservationStatusID.ToString()))
                            {
                                continue;
                            }
                        }
                        if (vPaymentType.IsActive)
                        {
                            await sendReservationsAutomatedCorespondence(entry, pRes, false, pTrans.TransactionID);
                        }
                    }
                }
                else if (pTrans.ExpenseTypeID > 0)
                {
                    SdlExpenseTypeModel vExpenseType = SdlExpenseType.GetExpenseType(pTrans.ExpenseTypeID);
                    // Expense rules skip expense types flagged ShowAsRefund.
                    if (entry.OptionID == (int)AutomateWebCorrespondenceModel.TypeID.OPTION13 && !vExpenseType.ShowAsRefund)
                    {
                        if (!entry.ExpenseTypeIDs.AllSelected)
                        {
                            // Same Find and Convert test as for products, applied to the expense
                            // type list.
                            if (Convert.ToInt32(entry.ExpenseTypeIDs.IDs.Find(R => Convert.ToInt32(R) == pTrans.ExpenseTypeID)) <= 0)
                            {
                                continue;
                            }
                        }
                        if (entry.ReservationStatus1IDs.IDs.Count > 0 && !entry.ReservationStatus1IDs.AllSelected)
                        {
                            if (!entry.ReservationStatus1IDs.IDs.Contains(pRes.ReservationStatusID.ToString()))
                            {
                                continue;
                            }
                        }
                        if (vExpenseType.IsActive)
                        {
                            await sendReservationsAutomatedCorespondence(entry, pRes, false, pTrans.TransactionID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets docType from the document flags alone, ignoring the rule. A document with HTMLDocID
        /// 0 or less leaves the type unchanged. Conference flags are not checked and fall through
        /// to Default.
        /// </summary>
        private static void getDocHTMLType(ref HTMLDocType pDocType, SdhHTMLDoc pDoc)
        {
            if (pDoc.HTMLDocID <= 0)
            {
                return;
            }

            if (pDoc.AutomateDepositInvoice)
            {
                pDocType = HTMLDocType.AutomateDepositInvoice;
            }
            else if (pDoc.CompanyStatement)
            {
                pDocType = HTMLDocType.CompanyStatement;
            }
            else if (pDoc.Deposit)
            {
                pDocType = HTMLDocType.Deposit;
            }
            else if (pDoc.GuestStatement)
            {
                pDocType = HTMLDocType.GuestStatement;
            }
            else if (pDoc.Invoice)
            {
                pDocType = HTMLDocType.Invoice;
            }
            else if (pDoc.PaymentReceipt)
            {
                pDocType = HTMLDocType.PaymentReceipt;
            }
            else if (pDoc.Proforma)
            {
                pDocType = HTMLDocType.Proforma;
            }
            else if (pDoc.Quote)
            {
                pDocType = HTMLDocType.Quote;
            }
            else if (pDoc.Waitlist)
            {
                pDocType = HTMLDocType.Waitlist;
            }
            else
            {
                pDocType = HTMLDocType.Default;
            }
        }

        /// <summary>
        /// Sends a templated WhatsApp message through Twilio and saves it with SdlSMS. The content
        /// variables "1" to "4" carry the recipient's name, the document subject, the venue name
        /// and the document's WhatsApp URL. The message is fetched again after half a second, and
        /// its Body and Sid are saved. Any exception, including one from a bad number, is logged
        /// and not rethrown, and the client is reset in the finally.
        /// </summary>
        private static async Task SendWhatsApp(SdhHTMLDoc pDoc, AutomateWebCorrespondenceModel.AutomatedWhatsAppStruct pContact, int ReservationID)
        {
            try
            {
                // The static client is set up on each call and invalidated in the finally, so each
                // send starts from a new configuration.
                TwilioClient.Init("<TWILIO_ACCOUNT_SID>", "<TWILIO_AUTH_TOKEN>");

                // The keys "1" to "4" are the content template's variable names;
                // Formatting.Indented adds whitespace only.
                string json = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    { "1", pContact.Fullname },
                    { "2", pDoc.Subject },
                    { "3", SdlCache.ActiveVenue.Name },
                    { "4", pDoc.WhatsAppUrl },
                }, Formatting.Indented);

                // A number containing "+" is used as given. Any other number loses its first
                // character and gets the "+27" prefix. An empty cell number makes Substring(1)
                // throw, and the catch logs it.
                string cellNumber = pContact.Cell.Contains("+") ? pContact.Cell : "+27" + pContact.Cell.Substring(1);
                var fromNumber = new PhoneNumber("whatsapp:+27000000000");

                // Whitespace is removed from the destination only; cellNumber is saved below with
                // any spaces it had. MessageResource.Create is the synchronous call, so the
                // request has finished before the delay starts.
                var messageResource = MessageResource.Create(
                    to: new PhoneNumber("whatsapp:" + Regex.Replace(cellNumber, "\\s+", "")),
                    from: fromNumber,
                    messagingServiceSid: "<TWILIO_MESSAGING_SERVICE_SID>",
                    contentSid: "<TWILIO_CONTENT_SID>",
                    contentVariables: json);

                await Task.Delay(500);

                // Fetching by Sid after the pause reads the message back, and its Body is what
                // gets saved.
                messageResource = MessageResource.Fetch(messageResource.Sid);
                // The saved record is tagged as WhatsApp and keeps the message Sid along with the
                // interface user and the recipient's name and number.
                await SdlSMS.Save(messageResource.Body, SdlCache.ActiveVenue.InterfaceUserID, pContact.Fullname, cellNumber, CommunicationTypes.WhatsApp, messageResource.Sid);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.AUTOMATED_CORRESPONDENCE, "", ex);
            }
            finally
            {
                TwilioClient.Invalidate();
            }
        }
    }
}
