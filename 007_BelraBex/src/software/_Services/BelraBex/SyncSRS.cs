/*
 * Keeps the venue's local reservation system and a remote reservation web API in step, in both
 * directions. A polling entry point runs two independent cycles, each guarded by a static busy
 * flag. One cycle downloads changed online reservations, uploads local reservations and optionally
 * moves temp-storage bookings. The other pushes or removes tour operator allocations. Each
 * downloaded reservation goes through ProcessOnlineReservation, which resolves the local folio,
 * merges contacts, saves the booking, rebuilds its transactions with optional currency conversion
 * and then confirms the download to the server. Group masters that charge to the master folio are
 * collected during a pass, and their deposits are recalculated once afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;
using Wrapper;
using AutoMapper;
using CurrencyCodes;

namespace BelraBex
{
    public partial class SyncSRS
    {
        /// <summary>
        /// Static, so this one flag covers every SyncSRS instance. doInterface sets it before the
        /// CRS cycle starts, and doCRSSync clears it in its finally block. A poll that arrives
        /// while a cycle is still awaiting the network therefore skips that cycle instead of
        /// starting a second copy.
        /// </summary>
        private static bool mCRSIsBusy = false;
        /// <summary>
        /// Works like mCRSIsBusy but for the allocation cycle. doInterface sets it and
        /// doAllocationSync clears it in finally, so the two cycles can be busy independently of
        /// each other.
        /// </summary>
        private static bool mAllocationsIsBusy = false;

        /// <summary>
        /// Holds no per-instance state; the busy flags are static and everything else is read from
        /// SdlCache when needed.
        /// </summary>
        public SyncSRS()
        {
            
        }

        /// <summary>
        /// Start sync with newest online reservations
        /// </summary>
        public void doInterface()
        {
            // When the venue's CRS sync option is off, neither cycle runs, and that includes the
            // allocation sync.
            if (!SdlCache.Interfaces.CRSSync) return;

            // Each cycle is skipped while its own flag is still set by an earlier poll, so a slow
            // download does not block the allocation cycle and the reverse.
            if (!mCRSIsBusy)
            {
                // The flag is raised before the call, because the called method clears it only in
                // its finally block. A later poll arriving in between sees the cycle as busy.
                mCRSIsBusy = true;
                // Not awaited: the task runs until its first await and then returns control here.
                // The allocation cycle below can therefore start while this one is still running.
                doCRSSync();
            }

            // Uses the same check-and-set pattern as the CRS cycle, but with its own flag.
            if (!mAllocationsIsBusy)
            {
                mAllocationsIsBusy = true;
                // Also not awaited, so doInterface returns as soon as both tasks have been
                // started.
                doAllocationSync();
            }
        }

        /// <summary>
        /// Runs one CRS cycle in a fixed order: it downloads server changes, then uploads local
        /// reservations, then handles temp storage. Any exception is logged, and the finally block
        /// releases the busy flag on every path.
        /// </summary>
        private async Task doCRSSync()
        {
            try
            {
                // When there is no connection nothing is attempted and only a log line is written.
                // The next poll tries again from the start.
                if (Utils.IsConnectedToInternet())
                {
                    writeLog("Polling Webserver", null);

                    // The same venue object is handed to all three steps of the cycle.
                    var aActiveVenue = SdlCache.ActiveVenue;

                    await downloadReservationsNew(aActiveVenue);

                    await uploadReservations(aActiveVenue);                    

                    await doAutoMoveTempStorageBookings(aActiveVenue);
                }
                else
                    writeLog("Internet Connection Failed", null);
            }
            catch (Exception Ex)
            {
                // An empty message together with an exception is still logged, because writeLog
                // drops an entry only when both are missing.
                writeLog("", Ex);
            }
            finally
            {
                // Releasing the flag here means the next doInterface call can start a new CRS
                // cycle even after a failure.
                mCRSIsBusy = false;
            }
        }

        /// <summary>
        /// Runs one allocation cycle. It has the same connectivity check, logging and flag release
        /// as doCRSSync, but it does only the allocation upload.
        /// </summary>
        private async Task doAllocationSync()
        {
            try
            {
                if (Utils.IsConnectedToInternet())
                {
                    writeLog("Polling Allocations", null);

                    var aActiveVenue = SdlCache.ActiveVenue;
                    
                    await uploadAllocations();
                }
                else
                    writeLog("Internet Connection Failed", null);
            }
            catch (Exception Ex)
            {
                // Errors end this cycle only; the flag is still cleared below, so the next poll
                // retries.
                writeLog("", Ex);
            }
            finally
            {
                // Cleared on success, on failure and when offline alike.
                mAllocationsIsBusy = false;
            }
        }

        /// <summary>
        /// Moves temp-storage bookings only when the venue has AutoMoveTempBookings enabled.
        /// Failures are logged and swallowed, so the calling cycle still runs to completion.
        /// </summary>
        private async Task doAutoMoveTempStorageBookings(SdlVenueInfoModel pActiveVenue)
        {
            try
            {
                if (SdlCache.Interfaces.AutoMoveTempBookings)
                {
                    writeLog("Checking TempStorage", null);

                    // The move runs under the venue's interface user ID.
                    await SdhReservation.DoAutoMoveTempBookings(pActiveVenue.InterfaceUserID);
                }
            }
            catch (Exception Ex)
            {
                writeLog("", Ex);
            }
        }

        /// <summary>
        /// Writes a PMS-interface log entry for the active venue. Calls that pass neither a message
        /// nor an exception are ignored, which lets callers pass an empty message together with an
        /// exception.
        /// </summary>
        private void writeLog(string pMessage, Exception pException)
        {
            if (string.IsNullOrEmpty(pMessage) && pException == null) return;

            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMSInterface, pMessage, pException);
        }

        /// <summary>
        /// Sync Tour Operator Allocations
        /// </summary>
        private async Task uploadAllocations()
        {
            // Each returned ID is handled one by one: an allocation that still loads is pushed to
            // the server, and one that does not load is deleted there.
            var ids = await SRSInterface.GetSRSAllocations();

            if (!SdlCache.ListIsNullOrEmpty(ids))
                foreach (var allocID in ids)
                {
                    // An AllocationID of 0 or less after loading is treated as "no longer exists
                    // locally", which sends this ID down the delete path.
                    var aPMSAlloc = await Allocation.Load(allocID, null);
                    if (aPMSAlloc.AllocationID > 0)
                    {
                        writeLog("Uploading Allocation - (" + aPMSAlloc.AllocationID + ")", null);

                        // The server gets the account's name in Company rather than its ID, and
                        // the venue ID is taken from the cache instead of from the allocation.
                        var aCRSAlloc = new OnlineAllocationModel
                        {
                            Comment = aPMSAlloc.Description,
                            StartDate = aPMSAlloc.FromDate,
                            EndDate = aPMSAlloc.ToDate,
                            PMSAllocationID = aPMSAlloc.AllocationID,
                            ProductID = aPMSAlloc.ProductID,
                            ResetDays = aPMSAlloc.AllocationDays,
                            Company = await GarletorAccount.GetName(aPMSAlloc.AccountID),
                            VenueID = SdlCache.ActiveVenue.VenueID
                        };

                        // Posts the mapped allocation to the allocation upload endpoint.
                        await new CommunicationWrapper(APIs.LORDALIA)
                            .PostAsync<bool>("/SdlAllocation/UploadAllocation", aCRSAlloc);
                    }
                    else
                    {
                        writeLog("Removing Allocation - (" + allocID + ")", null);

                        // The local allocation entry is removed only when the server confirms the
                        // delete. If the server does not confirm, the entry is left in place for a
                        // later cycle.
                        if (await new CommunicationWrapper(APIs.LORDALIA)
                            .GetAsync<bool>("/SdlAllocation/DeletePMSAllocation?pVenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                                      "&pPMSAllocationID=" + allocID.ToString()))
                            await SRSInterface.RemoveAllocationAvail(allocID);
                    }
                }
        }
        /// <summary>
        /// Sync device reservations
        /// </summary>
        private async Task uploadReservations(SdlVenueInfoModel pActiveVenue)
        {
            // Any exception ends the rest of this batch and is only logged; reservations already
            // uploaded keep their results.
            try
            {
                // A null or empty list means there is nothing to upload in this cycle.
                var reservationIds = await SRSInterface.GetSRSReservations();

                if (reservationIds != null && reservationIds.Count > 0)
                {
                    foreach (var PAReservationId in reservationIds)
                    {
                        // The null argument is passed through to SdhReservation.Load unchanged.
                        var localReser = await SdhReservation.Load(PAReservationId, null);

                        // Reservations that no longer exist locally or have no contacts are
                        // skipped and produce no upload.
                        if (localReser.ReservationID > 0 && localReser.Contacts != null && localReser.Contacts.ToList().Count > 0)
                        {
                            writeLog("Uploading Reservation - (" + localReser.ReservationID + " - " + localReser.CRSFolio + ")", null);

                            OnlineReservationModel reser = new OnlineReservationModel();

                            // assignValues runs first for the reservation-level fields. Whatever
                            // it leaves in Contacts is cleared on the next line, because the
                            // contact list is rebuilt by hand below.
                            await assignValues(true, reser, localReser, -1, pActiveVenue);

                            reser.Contacts = null;

                            // Online contacts are appended in the same order as the local ones, so
                            // index c points at the matching pair in both lists.
                            for (int c = 0; c < localReser.Contacts.Count; c++)
                            {
                                // The list is created on the first contact. After that Count is
                                // positive, and the same list is reused.
                                if (reser.Contacts == null || reser.Contacts.Count <= 0)
                                    reser.Contacts = new List<OnlineContactModel>();

                                reser.Contacts.Add(new OnlineContactModel());

                                // Unknown dates are sent as SqlDateTime.MinValue instead of null.
                                // ProcessOnlineReservation treats that same value as "unknown"
                                // when it reads contacts back.
                                if (localReser.Contacts[c].AnniversaryKnown)
                                    reser.Contacts[c].AnniversaryDate = localReser.Contacts[c].Anniversary.Value;
                                else
                                    reser.Contacts[c].AnniversaryDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

                                if (localReser.Contacts[c].BirthDateKnown)
                                    reser.Contacts[c].BirthDate = localReser.Contacts[c].Birthdate.Value;
                                else
                                    reser.Contacts[c].BirthDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

                                reser.Contacts[c].CarReg = localReser.Contacts[c].CarRegistration1;
                                reser.Contacts[c].Cell = localReser.Contacts[c].TelNumberCell;
                                reser.Contacts[c].CompanyID = localReser.Contacts[c].AccountID;
                                reser.Contacts[c].ContactID = localReser.Contacts[c].ContactID;
                                reser.Contacts[c].Email = localReser.Contacts[c].EmailAddress;
                                reser.Contacts[c].FirstName = localReser.Contacts[c].Firstname;
                                reser.Contacts[c].LastName = localReser.Contacts[c].Lastname;
                                reser.Contacts[c].SpecialRequirements = localReser.Contacts[c].Comment;
                                reser.Contacts[c].TellHome = localReser.Contacts[c].TelNumberHome;
                                reser.Contacts[c].TellWork = localReser.Contacts[c].TelNumberWork;
                                // Title and relationship type are sent as lookup text, not IDs.
                                // The download side maps titles back by matching the name.
                                reser.Contacts[c].Title = SdlLookupList.Search(localReser.Contacts[c].TitleID, SdlCache.LuLookupTitles.List);
                                reser.Contacts[c].Position = SdlLookupList.Search(localReser.Contacts[c].RelationshipTypeID, SdlCache.LuLookupRelationshipTypes.List);
                                reser.Contacts[c].CCardCVVCode = localReser.Contacts[c].CCardCVVCode;
                                reser.Contacts[c].CCardExpMonth = localReser.Contacts[c].CCardExpMonth;
                                reser.Contacts[c].CCardExpYear = localReser.Contacts[c].CCardExpYear;
                                reser.Contacts[c].CCardHolderName = localReser.Contacts[c].CCardHolderName;
                                reser.Contacts[c].CCardNumber = localReser.Contacts[c].CCardNumber;

                                // Card type IDs 0 to 5 are turned into fixed names, and ID 5
                                // becomes an empty string. Any other ID leaves CCardType unset.
                                // The download side maps the four named types back to IDs 1 to 4.
                                if (localReser.Contacts[c].CCardTypeID == 0)
                                    reser.Contacts[c].CCardType = "Unknown";
                                if (localReser.Contacts[c].CCardTypeID == 1)
                                    reser.Contacts[c].CCardType = "MASTERCARD";
                                if (localReser.Contacts[c].CCardTypeID == 2)
                                    reser.Contacts[c].CCardType = "VISA";
                                if (localReser.Contacts[c].CCardTypeID == 3)
                                    reser.Contacts[c].CCardType = "AMERICAN EXPRESS";
                                if (localReser.Contacts[c].CCardTypeID == 4)
                                    reser.Contacts[c].CCardType = "DINERS";
                                if (localReser.Contacts[c].CCardTypeID == 5)
                                    reser.Contacts[c].CCardType = "";


                                // Only the postal address is sent. Its country goes out as the
                                // display string from SdlCountry.
                                reser.Contacts[c].Address = localReser.Contacts[c].AddressPostalAddress;
                                reser.Contacts[c].AddressCity = localReser.Contacts[c].AddressPostalCity;
                                reser.Contacts[c].AddressCode = localReser.Contacts[c].AddressPostalCode;
                                reser.Contacts[c].AddressCountry = SdlCountry.GetCountryString(localReser.Contacts[c].AddressPostalCntryID);

                                // User texts and nationality are sent as names. The download side
                                // matches user texts by name and creates any that are missing.
                                reser.Contacts[c].UserText1 = SdlContactText1.GetContactText1Name(localReser.Contacts[c].ContactText1ID);
                                reser.Contacts[c].UserText2 = SdlContactText2.GetContactText2Name(localReser.Contacts[c].ContactText2ID);
                                reser.Contacts[c].Nationality = SdlCountry.GetCountryString(localReser.Contacts[c].CountryID);

                                reser.Contacts[c].IsBlackListed = localReser.Contacts[c].RedFlag;
                                reser.Contacts[c].VenueID = localReser.Contacts[c].VenueID;
                                reser.Contacts[c].IsCRSContact = localReser.Contacts[c].IsCRSContact;
                                // The remote contact ID stored locally as CRSContactID is sent
                                // back as Row_ContactID. The download side passes that value to
                                // GuestExists to find the same guest again.
                                reser.Contacts[c].Row_ContactID = localReser.Contacts[c].CRSContactID;
                                
                            }

                            // The invoiced state is computed from the reservation, its group folio
                            // and its conference link together.
                            reser.IsInvoiced = await SdhInvoice.IsResTransInvoiced(localReser.ReservationID, localReser.GroupReservationFolio, localReser.ConfResID);

                            // The server answers with its own reservation ID. A value of 0 or less
                            // means the upload was not accepted, and nothing local is changed.
                            var result = await new CommunicationWrapper(APIs.LORDALIA).PostAsync<int>("/SdlReservation/UploadReservationInfo", reser);

                            // The model is serialised a second time only to measure the payload
                            // size for the log line below.
                            byte[] byteData = System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(reser));

                            if (result > 0)
                            {
                                // The remote ID is recorded locally before RemoveAvail runs, so
                                // the link is kept even if that second call throws.
                                await SRSInterface.SetSRSID(localReser.ReservationID, result);

                                await SRSInterface.RemoveAvail(localReser.ReservationID);

                                writeLog("Uploaded Reservation - (" + localReser.ReservationID + " - " + localReser.CRSFolio + ") " + getDataUsed(byteData.Length), null);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                writeLog("", Ex);
            }
        }

        /// <summary>
        /// Uses integer division, which truncates: 1500 bytes gives " - 1KB", and any payload under
        /// 1024 bytes shows as 0KB.
        /// </summary>
        private string getDataUsed(int pArrayLength)
        {
            return " - " + (pArrayLength / 1024).ToString() + "KB";
        }

        /// <summary>
        /// Maps a remote folio, stored locally as CRSFolio, to the local ReservationID for the
        /// given venue. It returns -1 when no row matches. When several rows match, the last one
        /// read wins because each row overwrites resID.
        /// </summary>
        private async Task<int> getReservationID(int pCRSFolio, int pVenueID)
        {
            int resID = -1;
            try
            {
                string SQL;

                // WITH (NOLOCK) reads without taking shared locks. Both values are integers
                // formatted into the statement.
                SQL = "SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE CRSFolio=" + pCRSFolio.ToString() + " AND VenueID=" + pVenueID.ToString();

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // Each row read overwrites resID, so only the last row counts.
                        while (await SQLdta.ReadAsync())
                            resID = await DB.SQLGetId(SQLdta, 0);
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any failure is rethrown with context rather than returned as -1, so callers see
                // an exception instead of a "not found" result.
                throw new Exception("SdlReservation : Error in Reservations table, could not load Reservation details...", Ex);
            }

            return resID;
        }

        /// <summary>
        /// Rebuilds the local transactions of a downloaded reservation from the server's list. It
        /// returns true both when it finishes and when it deliberately skips: conference-linked
        /// bookings, past arrivals, updates without the booking's product, invoiced bookings and a
        /// null list. It returns false when a product type, product or transaction cannot be saved,
        /// or on an exception. In that case the caller does not confirm the download to the server.
        /// UnChangedRes is null for a booking that was just created.
        /// </summary>
        private bool saveTransactions(ref SdhReservationModel pRes, OnlineReservationModel pCRSRes, SdhReservationModel UnChangedRes,
                                        List<OnlineTransactionModel> pTrans, List<SdhCurrencyModel> pCurrencies, bool pDoForeignCurrency, SdlVenueInfoModel pActiveVenue)
        {
            try
            {
                // Conference-linked bookings keep their transactions as they are; this counts as
                // success.
                if (pRes.ConfResID > 0)
                {
                    writeLog("Reservation is linked to a conference, transactions will be skipped. ReservationID: " + pRes.ReservationID, null);
                    return true;
                }

                #region Problem Resolving

                //< Start - Fix for CanL with different Contacts on master and servicable rooms

                if (UnChangedRes != null)
                {
                    // When the downloaded booking changed its main contact, open transactions
                    // (those with no Cancel_TransactionID) still pointing at the old contact are
                    // moved to the new one. The agent account is handled the same way below. Both
                    // updates run before the skip checks, so they happen even when the
                    // transactions themselves are then left alone.
                    if (UnChangedRes.ContactID > 0 && UnChangedRes.ContactID != pRes.ContactID)
                    {
                        string updateStatement = "UPDATE SdTransactions SET ContactID=" + DBUtils.SQLSetIdStr(pRes.ContactID) +
                                                    " WHERE ReservationID=" + pRes.ReservationID + " AND ContactID=" + UnChangedRes.ContactID +
                                                    " AND Cancel_TransactionID IS NULL";

                        using (var DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            DB.CreateCommand(updateStatement);
                            DB.SetCommandTimeout(0);
                            DB.ExecuteNonQuery().Wait();
                        }
                    }

                    // Moves open transactions from the old agent account to the new one, using the
                    // same rule as the contact move above.
                    if (UnChangedRes.AgentID > 0 && UnChangedRes.AgentID != pRes.AgentID)
                    {

                        string updateStatement = "UPDATE SdTransactions SET AccountID=" + DBUtils.SQLSetIdStr(pRes.AgentID) +
                                                    " WHERE ReservationID=" + pRes.ReservationID + " AND AccountID=" + UnChangedRes.AgentID +
                                                    " AND Cancel_TransactionID IS NULL";


                        using (var DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            DB.CreateCommand(updateStatement);
                            DB.SetCommandTimeout(0);
                            DB.ExecuteNonQuery().Wait();
                        }
                    }
                }

                #endregion

                // The next two skip rules apply only to updates of an existing booking that did
                // not come from the venue's own website. New bookings and own-website bookings are
                // not affected by them.
                if (UnChangedRes != null)
                {
                    // Updates whose arrival date is before today keep their current transactions.
                    if (!pCRSRes.FromOwnWebsite)
                        if (pRes.DateArrival.Date < Methods.GetCurrentDate().Date)
                        {
                            writeLog("Arrival date is in the past, transactions will be skipped", null);
                            return true;
                        }
                }

                int productID = pRes.ProductID;

                // When no incoming line has the booking's own product, the existing lines are
                // kept, because the delete below is never reached.
                if (UnChangedRes != null)
                {
                    if (!pCRSRes.FromOwnWebsite)
                        if (!pTrans.Any(T => T.ProductID == productID))
                        {
                            writeLog("no transactions received with matching ProductID as booking, transactions will be skipped", null);
                            return true;
                        }
                }

                // Invoiced transactions are never replaced. This check runs before
                // DeleteCRSTransactions, so invoiced lines are not removed.
                if (SdhInvoice.IsResTransInvoiced(pRes.ReservationID, pRes.GroupReservationFolio, pRes.ConfResID).Result)
                {
                    writeLog("Reservation transactions invoiced, transactions will be skipped", null);
                    return true;
                }

                // Clears the transactions imported earlier for this reservation before the new set
                // is written. It runs before the null check below, so a null list still clears
                // them.
                SdhTransaction.DeleteCRSTransactions(pRes.ReservationID, pRes.UserID).Wait();

                if (pTrans == null)
                {
                    writeLog("No transactions received, transactions will be skipped", null);
                    return true;
                }

                // An empty list returns true with nothing added.
                if (pTrans.Count > 0)
                {
                    // pkg caches the package lookup for the reservation's own rate, so
                    // SdhRateName.IsPackage runs at most once per call.
                    bool pkg = false;
                    bool pkgfound = false;

                    bool foreignExchange = false;
                    SdhCurrencyModel forex = null;

                    if (pDoForeignCurrency)
                    {
                        // Returns true whenever the reservation carries a currency other than the
                        // venue's, even if no rate was found. forex is then null, and
                        // doTranCurrencyExchange zeroes every amount.
                        foreignExchange = doCurrencyExchangeChecks(pCurrencies, pRes, out forex, pActiveVenue);
                        writeForeignExchangeDebugLog("2   doCurrencyExchangeChecks: " + foreignExchange + ", " + (forex != null ? forex.Name : string.Empty) + ", " + (forex != null ? forex.ExchangeRate : 0M));
                    }

                    foreach(var T in pTrans)
                    {
                        // Accommodation lines for other products are ignored; only the booked
                        // product's accommodation is imported.
                        if (T.IsAccommodation && T.ProductID != pRes.ProductID)
                        {
                            continue;
                        }

                        // do not enter same payment
                        if (T.PaymentTypeID > 0 && SdhTransaction.ActiveCRSTransactionExists(T.TransactionID).Result)
                        {
                            continue;
                        }

                        writeForeignExchangeDebugLog($"Transaction {T.ProductID}, {T.Comments}, {foreignExchange}");

                        bool ispackage = false;

                        // A line with RateNameID 1 is linked to the reservation's rate. It takes
                        // the package flag from the reservation's rate and custom rate only when
                        // the reservation also uses rate 1; otherwise it stays false. Lines with
                        // any other rate are looked up directly by their rate name.
                        if (T.RateNameID == 1)
                        {
                            if (pRes.RateNameID == 1)
                            {
                                if (!pkgfound)
                                {
                                    ispackage = pkg = SdhRateName.IsPackage(pRes.RateNameID, pRes.CustomRateID).Result;
                                    pkgfound = true;
                                }
                                else
                                    ispackage = pkg;
                            }
                        }
                        else
                            ispackage = SdhRateName.GetRateIsPackage(T.RateNameID);

                        int PMS_ProductID = T.ProductID;

                        // Products that are not accommodation are resolved to local IDs through
                        // their product type and product before any line is written.
                        if (T.IsProduct && !T.IsAccommodation) //Add/Update ProductType and Product Database Entries
                        {
                            // A type name of "?" is stored as "Unknown".
                            if (T.ExtraProductTypeName == "?") T.ExtraProductTypeName = "Unknown";

                            int PMS_CatID = T.CategoryID;

                            int PMS_ProductTypeID = SdhProductType.CreateProductTypeID(T.ExtraProductTypeName).Result;

                            if (PMS_ProductTypeID <= 0)
                            {
                                writeForeignExchangeDebugLog("Could not save product type (" + T.ExtraProductTypeName + ")");

                                writeLog("Could not save product type (" + T.ExtraProductTypeName + "), will try again later", null);
                                // Returning false here stops the whole import for this
                                // reservation, including the lines that were not yet written.
                                return false;
                            }

                            // A product ID already known to the PMS is used as it is. Only when
                            // there is none is one resolved from name, description, type and
                            // category.
                            PMS_ProductID = T.PMSProductID > 0 ? T.PMSProductID : SdhProduct.CreateProductID(T.ExtraProductName, T.ExtraProductDescription, PMS_ProductTypeID, PMS_CatID).Result;

                            if (PMS_ProductID <= 0)
                            {
                                writeForeignExchangeDebugLog("Could not save product (" + T.ExtraProductName + " - " + T.ExtraProductDescription + ")");

                                writeLog("Could not save product (" + T.ExtraProductName + " - " + T.ExtraProductDescription + "), will try again later", null);
                                return false;
                            }
                        }

                        // Add Each Transaction Entry to Database
                        for (int nights = 0; nights < T.Nights; nights++)
                        {
                            // One local transaction is written per night of the incoming line, and
                            // a line with Nights 0 writes nothing. Example: Nights 3 starting on
                            // the 10th gives three lines dated the 10th, 11th and 12th.
                            SdhTransactionModel tran;

                            // Lines with an expense type are created as expense transactions; all
                            // other lines use TransactionTypes.None.
                            if (T.ExpenseTypeID > 0)
                            {
                                tran = new SdhTransactionModel(pActiveVenue.VenueID, Infrastructure.Common.Enums.TransactionTypes.Expenses);
                            }
                            else
                            {
                                tran = new SdhTransactionModel(pActiveVenue.VenueID, Infrastructure.Common.Enums.TransactionTypes.None);
                            }

                            tran.CRS_DateCreated = T.DateCreated;       // set CRS transaction date create for DBUtils
                            tran.CRS_TransactionID = T.TransactionID;   // set CRS transactionID for DBUtils

                            tran.ProductID = PMS_ProductID;

                            // synchExpense can change ExpenseTypeID and PaymentTypeID on the
                            // incoming line, so PaymentTypeID is copied only after it has run.
                            synchExpense(ref tran, T, pActiveVenue);

                            tran.PaymentTypeID = T.PaymentTypeID;
                            tran.CreditCardReference = T.CreditCardReference;

                            // OriginalReservationID always records this reservation, even when the
                            // line is booked on the group folio below.
                            tran.OriginalReservationID = pRes.ReservationID;

                            // Lines that moved over from another remote reservation go to the
                            // group master folio when there is one; everything else stays on this
                            // reservation.
                            if (T.Row_ReservationID != T.Original_Row_ReservationID && pRes.GroupReservationFolio > 0)
                            {
                                tran.ReservationID = pRes.GroupReservationFolio;
                            }
                            else
                            {
                                tran.ReservationID = pRes.ReservationID;
                            }

                            // On-account lines are charged to the agent if there is one, and
                            // otherwise to the other account. All other lines get -1.
                            if (T.OnAccount)
                            {
                                if (pRes.AgentID > 0)
                                    tran.AccountID = pRes.AgentID;
                                else
                                    tran.AccountID = pRes.OtherAccID;
                            }
                            else
                                tran.AccountID = -1;

                            tran.UserID = pRes.UserID;

                            tran.Comments = T.Comments;

                            // Each night's line is dated one day after the previous one, starting
                            // from DateEffective.
                            tran.DateEffective = T.DateEffective.AddDays(nights);
                            
                            tran.Adults = T.Adults;
                            tran.Child1 = T.Child1;
                            tran.Child2 = T.Child2;
                            tran.Child3 = T.Child3;
                            tran.UnitPrice = T.UnitPrice;
                            
                            tran.CategoryID = T.CategoryID;
                            tran.SubCategoryID = T.SubCategoryID;

                            // Accommodation amounts are split per night, and quantity is the head
                            // count. Example: Amount 900, LevyTotal 90, LevyRule 2, Nights 3 gives
                            // (900 - 90) / 3 = 270 per night. Under any other levy rule it gives
                            // 900 / 3 = 300. Nights of 0 never reaches this division, because the
                            // loop body does not run.
                            if (T.IsAccommodation)
                            {
                                if (T.LevyRule == 2) // calculate tax incl
                                {
                                    tran.Amount = (T.Amount - T.LevyTotal) / T.Nights;
                                }
                                else // exc or none
                                {
                                    tran.Amount = T.Amount / T.Nights;
                                }
                                tran.Quantity = (short)(T.Adults + T.Child1 + T.Child2 + T.Child3);
                            }
                            else
                            {
                                // Lines that are not accommodation keep their full amount on every
                                // night, unless LevyRule is 2. In that case the levy is removed
                                // and the rest is split by Nights: Amount 100, LevyTotal 10,
                                // Nights 2 gives 45.
                                if (T.LevyRule == 2) // calculate tax incl
                                {
                                    tran.Amount = (T.Amount - T.LevyTotal) / T.Nights;
                                }
                                else // exc or none
                                {
                                    tran.Amount = T.Amount;
                                }
                                tran.Quantity = T.Quantity;
                            }

                            // Under LevyRule 1 the per-night amount already includes levies and is
                            // copied unchanged. Other rules leave AmountInclLevies unset here.
                            if (T.LevyRule == 1) // tax incl
                            {
                                tran.AmountInclLevies = tran.Amount;
                            }

                            // Rate and package are set only for charge lines, meaning lines that
                            // are neither a payment nor an expense. Payments and expenses keep -1
                            // for both.
                            tran.RateNameID = -1;
                            tran.PackageID = -1;

                            if (T.PaymentTypeID <= 0 && T.ExpenseTypeID <= 0)
                            {
                                tran.RateNameID = pRes.RateNameID;
                                // A package line stores the reservation's rate name as its
                                // PackageID.
                                tran.PackageID = ispackage ? pRes.RateNameID : -1;
                            }

                            // Only payment lines carry a bank date.
                            if (T.PaymentTypeID > 0)
                                tran.BankDate = T.BankDate;

                            var ti = new Infrastructure.Common.Structs.TaxInfo();

                            // For own-website bookings the tax is worked out here from the local
                            // tax setup. For other channels the tax amount sent by the server is
                            // used, and only the tax ID is looked up locally.
                            if (pCRSRes.FromOwnWebsite)
                            {
                                if (tran.ProductID > 0) // add product tax
                                {
                                    // Category tax takes precedence; the product's tax is used
                                    // only when the line has no category.
                                    if (tran.CategoryID > 0)
                                        tran.Tax1ID = SdhTaxes.GetTaxID(tran.CategoryID, true).Result;
                                    else
                                        tran.Tax1ID = SdhTaxes.GetProductTaxID(tran.ProductID).Result;

                                    ti = SdhTaxes.GetTaxInfo(tran.Tax1ID);
                                }
                                else if (tran.ExpenseTypeID > 0) // add expense tax
                                {
                                    var exptaxes = SdhTaxes.GetExpenseTaxInfos(tran.ExpenseTypeID);

                                    if (!exptaxes.ListIsNullOrEmpty())
                                    {
                                        // Picks the expense tax whose percentage equals the line's
                                        // TaxPerc exactly.
                                        ti = exptaxes.FirstOrDefault(E => E.mPercentage == T.TaxPerc);

                                        tran.Tax1ID = ti.mTaxID;
                                    }
                                }

                                // Extracts the tax from a tax-inclusive amount: 115 at 15% gives
                                // 115 / 115 × 15 = 15. A zero amount gives zero tax without
                                // dividing.
                                tran.Tax1 = tran.Amount == 0 ? 0 :
                                            tran.Amount / (100 + (decimal)ti.mPercentage) * (decimal)ti.mPercentage;

                                tran.Tax1Perc = ti.mPercentage;
                            }
                            else
                            {
                                if (tran.ExpenseTypeID > 0) // add expense tax
                                {
                                    var exptaxes = SdhTaxes.GetExpenseTaxInfos(tran.ExpenseTypeID);

                                    if (!exptaxes.ListIsNullOrEmpty())
                                    {
                                        ti = exptaxes.FirstOrDefault(E => E.mPercentage == T.TaxPerc);

                                        tran.Tax1ID = ti.mTaxID;
                                    }
                                }
                                else if (tran.CategoryID > 0)
                                    tran.Tax1ID = SdhTaxes.GetTaxID(tran.CategoryID, true).Result;
                                else
                                    tran.Tax1ID = SdhTaxes.GetProductTaxID(tran.ProductID).Result;

                                // Accommodation tax is split per night in the same way as the
                                // amount; other lines keep the full tax on each night.
                                if (T.IsAccommodation)
                                    tran.Tax1 = T.Tax / T.Nights;
                                else
                                    tran.Tax1 = T.Tax;
                            }

                            // Conversion runs after tax, so amount, levies and tax are all divided
                            // by the same rate.
                            if (foreignExchange)
                                doTranCurrencyExchange(ref tran, forex);

                            writeForeignExchangeDebugLog("Saving Transaction (" + tran.Comments + ")");

                            // saveTran with pCheckMaster true may move the line to the group
                            // master folio before saving. A failed save returns false, and lines
                            // already written stay in place.
                            if (!saveTran(pRes, tran, true).Result)
                            {
                                writeLog("Could not save transaction, will try again later", null);
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception Ex)
            {
                writeLog("", Ex);
                return false;
            }
        }

        /// <summary>
        /// Gives the reservation a foreign currency when its channel uses a currency other than the
        /// venue's. It returns true only if a matching exchange rate was found in pCurrencies. It
        /// returns false without touching the reservation when the channel ID or channel currency
        /// is not positive, or equals the venue currency. When the currency differs but no rate is
        /// listed, the reservation keeps the foreign currency number with rate 0, and false is
        /// returned.
        /// </summary>
        private bool setResCurrencyExchangeInfo(ref SdhReservationModel pRes, int pCRSChannelID, List<SdhCurrencyModel> pCurrencies, SdlVenueInfoModel pActiveVenue)
        {
            if (pCRSChannelID <= 0) return false;

            // This is a synchronous call to the remote API.
            var channelCurrencyNumber = new CommunicationWrapper(APIs.LORDALIA).Get<int>("/SdlVenue/GetVenueChannelCurrencyNumber?pChannelID=" + pCRSChannelID +
                                                            "&pVenueID=" + pActiveVenue.VenueID);

            if (channelCurrencyNumber <= 0) return false;
            if (channelCurrencyNumber == pActiveVenue.CurrencyNumber) return false;

            pRes.CurrencyNumber = channelCurrencyNumber;
            pRes.CurrencyDateTime = Methods.GetCurrentDate();
            // Reset to 0 before the search, so it stays 0 when no listed currency matches.
            pRes.CurrencyRate = 0;

            bool success = false;

            // The first currency with the channel's number supplies the rate.
            foreach (var C in pCurrencies)
            {
                if (C.CurrencyNumber == channelCurrencyNumber)
                {
                    pRes.CurrencyRate = C.ExchangeRate;
                    success = true;
                    break;
                }
            }

            return success;

        }

        /// <summary>
        /// Returns true whenever the reservation's currency is set and differs from the venue's,
        /// even when no rate is configured. pForeignCurrency receives the matching currency, or
        /// null. When the currency is missing or the forex date is earlier than today, a reminder
        /// note is added to the reservation rather than failing.
        /// </summary>
        private bool doCurrencyExchangeChecks(List<SdhCurrencyModel> pCurrencies, SdhReservationModel pRes, out SdhCurrencyModel pForeignCurrency, 
            SdlVenueInfoModel pActiveVenue)
        {
            pForeignCurrency = null;

            // A currency number of 0 or less means the reservation uses the venue currency.
            if (pRes.CurrencyNumber <= 0) return false;

            if (pRes.CurrencyNumber == pActiveVenue.CurrencyNumber) return false;

            foreach (var C in pCurrencies)
            {
                if (C.CurrencyNumber == pRes.CurrencyNumber)
                {
                    pForeignCurrency = C;
                    break;
                }
            }

            var curCheck = new CurrencyCodes.CurrencyCodes();

            // ForeignCurrency will be null if not setup in PMS, raise a note

            if (pForeignCurrency == null || SdlVenueInfo.GetForexDate().Result.Date < Methods.GetCurrentDate().Date)
            {
                // The currency number is turned into a code and symbol for the note text.
                var cr = curCheck.GetCurrencyCode(pRes.CurrencyNumber);

                string msg = $"Exchange rate \"{cr.Code}\" ({cr.Symbol}) is not setup or missing for this reservation.\nPlease setup the exchange rate and then update the transactions.";

                var note = new SdlNoteModel()
                {
                    Description = msg,
                    ReservationID = pRes.ReservationID,
                    DueDate = Methods.GetCurrentDate().Date,
                    IsReminded = false,
                    UserID = pActiveVenue.InterfaceUserID
                };

                // The note is due today and is saved as the interface user. A new note is created
                // on every call that reaches this branch.
                SdlNote.Save(note, pActiveVenue.InterfaceUserID).Wait();
            }

            return true;
        }

        private void doTranCurrencyExchange(ref SdhTransactionModel pPmsTran, SdhCurrencyModel pCurrency)
        {
            // if we don't have a foreign currency relationship we set transactions to 0
            if (pCurrency == null || SdlVenueInfo.GetForexDate().Result.Date < Methods.GetCurrentDate().Date)
            {
                writeForeignExchangeDebugLog(string.Format("doTranCurrencyExchange: {0}: Setting all to Zero. pCurrency={1}", pPmsTran.Comments, pCurrency == null));

                // The same two conditions as in doCurrencyExchangeChecks lead here to zero
                // amounts, which matches the note raised there.
                pPmsTran.UnitPrice = 0M;
                pPmsTran.Amount = 0M;
                pPmsTran.AmountInclLevies = 0M;
                pPmsTran.Tax1 = 0M;

                return;
            }

            // Amounts are divided by the rate: UnitPrice 150 at rate 15 becomes 10. A rate of 0 or
            // less is treated as 1, which leaves the amounts unchanged.
            var currencyRate = pCurrency.ExchangeRate;

            if (pCurrency.ExchangeRate <= 0)
            {
                currencyRate = 1;
            }
            
            writeForeignExchangeDebugLog(string.Format("doTranCurrencyExchange: {0}: UnitPrice {1} @ {2} = {3}", 
                pPmsTran.Comments, 
                pPmsTran.UnitPrice, 
                pCurrency.ExchangeRate, 
                pPmsTran.UnitPrice / currencyRate));
            
            pPmsTran.UnitPrice = pPmsTran.UnitPrice / currencyRate;
            pPmsTran.Amount = pPmsTran.Amount / currencyRate;
            pPmsTran.AmountInclLevies = pPmsTran.AmountInclLevies / currencyRate;
            pPmsTran.Tax1 = pPmsTran.Tax1 / currencyRate;
        }

        private void writeForeignExchangeDebugLog(string pMessage)
        {
        }

        /// <summary>
        /// Resolves the local expense type for an expense line. IDs below 1000 are used directly as
        /// local IDs, with two remaps: type 1 also sets the line's payment type to 25, and type 7
        /// becomes type 1. IDs of 1000 or more are matched by description against the cached
        /// expense types. When none matches, a new type is created from the line's comment. The
        /// changes are made on the incoming line itself, and saveTransactions reads them
        /// afterwards.
        /// </summary>
        private void synchExpense(ref SdhTransactionModel pTran, OnlineTransactionModel pCRS_T, SdlVenueInfoModel pActiveVenue)
        {
            // Lines that are not expenses are left untouched.
            if (pCRS_T.ExpenseTypeID <= 0) return;

            if (pCRS_T.ExpenseTypeID < 1000)
            {
                if (pCRS_T.ExpenseTypeID == 1)
                {
                    pCRS_T.PaymentTypeID = 25;
                }
                else if (pCRS_T.ExpenseTypeID == 7)
                {
                    pCRS_T.ExpenseTypeID = 1;
                }
                pTran.ExpenseTypeID = pCRS_T.ExpenseTypeID;
                return;
            }

            bool found = false;

            if (SdlCache.ExpenseTypes != null)
            {
                foreach (var bm in SdlCache.ExpenseTypes)
                {
                    // Matching is trimmed and case-insensitive, and the first match wins.
                    if (bm.Description.Trim().Equals(pCRS_T.Comments.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        pTran.ExpenseTypeID = bm.ExpenseTypeID;
                        break;
                    }
                }
            }

            if (!found)
            {
                // The new type is taxable when the line carries tax, counts as a credit when the
                // amount is negative, and takes its tax ID from the line's percentage.
                var aNewExp = new SdlExpenseTypeModel()
                {
                    IsActive = true,
                    Name = pCRS_T.Comments,
                    Description = pCRS_T.Comments,
                    IsTaxable = pCRS_T.Tax != 0,
                    TaxID = getTaxByPerc(pCRS_T.TaxPerc),
                    IsCredit = pCRS_T.Amount < 0,
                    ShowAsRefund = false,
                    Saved = false
                };

                aNewExp = SdlExpenseType.Save(aNewExp, -1).Result;

                // Only a type that was saved is assigned and recorded in the activity log;
                // otherwise the transaction keeps the expense type it had.
                if (aNewExp.ExpenseTypeID > 0)
                {
                    pTran.ExpenseTypeID = aNewExp.ExpenseTypeID;
                    SdlActivityLog.AddActivity("Created new expense type named " + aNewExp.Name + " during synch from ShLite",
                                               ActivityCategory.Setup, -1, pActiveVenue.InterfaceUserID).Wait();
                }
            }
        }

        /// <summary>
        /// Returns the first active, named cached tax whose percentage equals pTaxPerc exactly,
        /// using double equality. When none matches, or the cache is null, the default tax ID is
        /// returned.
        /// </summary>
        private int getTaxByPerc(double pTaxPerc)
        {
            if (SdlCache.Taxes != null)
            {
                foreach (var t in SdlCache.Taxes)
                {
                    if (t.mIsActive && t.mName != null)
                    {
                        if (t.mPercentage.Equals(pTaxPerc))
                        {
                            return t.mTaxID;
                        }
                    }
                }
            }

            return SdhTaxes.GetDefaultTaxID();
        }

        /// <summary>
        /// Overload that always applies the master-folio check and does not return the saved
        /// result.
        /// </summary>
        private async Task saveTran(SdhReservationModel pRes, SdhTransactionModel pTran)
        {
            await saveTran(pRes, pTran, true);
        }

        /// <summary>
        /// When the reservation charges to its group master, the transaction is moved to the master
        /// folio first. It is then saved through the CRS interface, and the Saved flag of the
        /// returned model is reported. pRes.ReservationID is passed to the save even when the line
        /// was moved.
        /// </summary>
        private static async Task<bool> saveTran(SdhReservationModel pRes, SdhTransactionModel pTran, bool pCheckMaster)
        {
            if (pCheckMaster)
                if (pRes.ChargeMaster)
                    if (pRes.GroupReservationFolio > 0)
                        if (pTran.ReservationID != pRes.GroupReservationFolio)
                            pTran.ReservationID = pRes.GroupReservationFolio;

            pTran = await SdhTransaction.SaveCRSInterface(pTran, pRes.ReservationID);

            return pTran.Saved;
        }

        /// <summary>
        /// Looks up a cached account by name, comparing trimmed upper-case names, optionally
        /// limited to one account type (-1 means any). An active match is returned at once.
        /// Otherwise the first inactive match is returned, or a default AccountsStruct when nothing
        /// matches or the name is blank.
        /// </summary>
        private static AccountsStruct findAccountByName(string pAccountName, int pAccountTypeID = -1)
        {
            AccountsStruct result = new AccountsStruct();

            if (string.IsNullOrWhiteSpace(pAccountName)) return result;

            string temp = (pAccountName.ToUpper()).Trim();
            bool accNameFound = false;

            foreach (AccountsStruct Acc in SdlCache.Accounts)
            {
                if (pAccountTypeID > -1)
                    if (Acc.mAccountTypeID != pAccountTypeID) continue;

                if (!string.IsNullOrEmpty(Acc.mName))
                    if (Acc.mName.ToUpper().Trim() == temp)
                        if (Acc.mIsActive)
                            return Acc;
                        else
                            if (!accNameFound)
                        {
                            result = Acc;
                            accNameFound = true;
                        }
            }

            return result;
        }

        /// <summary>
        /// Checks is there's an account with Channel Number assigned to it, comparing it against incoming company name and tax numebr
        /// If both are the same as incoming, update of it is acceptable
        /// </summary>
        private static async Task<bool> reuseChannelAccount(AccountsStruct pAccount, List<AccountInfo> pAccountInfos, string pCompanyName,
                                                            bool pApplyDetails, bool pApplyCompanyRegNumber, int pActiveUserID)
        {
            // Returns true only when details matching pCompanyName were found and the account was
            // saved with them. An active account with no matching details is left untouched and
            // false is returned. An inactive account is reactivated and saved even without
            // details, and still returns false.
            AccountInfo info = new AccountInfo();
            bool hasInfo = false;

            if (pApplyDetails && pAccountInfos != null)
            {
                // Details are matched by trimmed upper-case company name, and the first match
                // wins.
                string cmpName = pCompanyName.ToUpper().Trim();

                foreach (AccountInfo inf in pAccountInfos)
                {
                    if (!string.IsNullOrEmpty(inf.CompanyName) && inf.CompanyName.ToUpper().Trim() == cmpName)
                    {
                        info = inf;
                        hasInfo = true;
                        break;
                    }
                }
            }

            if (pAccount.mIsActive && !hasInfo) return false;

            SdlAccountModel account = await GarletorAccount.Load(pAccount.mAccountID);

            account.IsActive = true;


            if (hasInfo)
            {
                if (!string.IsNullOrEmpty(info.CompanyName))
                {
                    account.Name = info.CompanyName;
                    account.CompanyName = info.CompanyName;
                }

                // Each incoming field overwrites the account only when it has a value, so blank
                // fields never erase existing data.
                if (!string.IsNullOrEmpty(info.TaxNumber)) account.VATRegNumber = info.TaxNumber;

                if (!string.IsNullOrEmpty(info.CellNo)) account.CellNo = info.CellNo;
                if (!string.IsNullOrEmpty(info.TelNo)) account.TelNo = info.TelNo;
                if (!string.IsNullOrEmpty(info.FaxNo)) account.FaxNo = info.FaxNo;
                if (!string.IsNullOrEmpty(info.EmailAddress)) account.EmailAddress = info.EmailAddress;

                if (info.DepositPercentage > 0F) account.DepositPercentage = info.DepositPercentage;

                if (!string.IsNullOrEmpty(info.AddressAddress)) account.AddressPostalAddress = info.AddressAddress;
                if (!string.IsNullOrEmpty(info.AddressCity)) account.AddressPostalCity = info.AddressCity;
                if (!string.IsNullOrEmpty(info.AddressCode)) account.AddressPostalCode = info.AddressCode;
                if (!string.IsNullOrEmpty(info.AddressProv)) account.AddressPostalProv = info.AddressProv;

                if (info.AddressCntryID > 0) account.AddressPostalCntryID = info.AddressCntryID;

                // The company registration number is applied only when the caller allows it.
                if (pApplyCompanyRegNumber && !string.IsNullOrEmpty(info.EresCompanyNum))
                    account.CompanyRegNumber = info.EresCompanyNum;
            }

            account = await GarletorAccount.Save(account, pActiveUserID);

            return account.Saved && hasInfo;
        }

        /// <summary>
        /// Builds a custom rate from the channel's per-day prices. A positive unit price, or the
        /// unit no-charge flag, produces a unit-price rate and returns at once. Otherwise the adult
        /// price is chosen by the adult count: 1 uses the single price, 2 the sharing price and 3
        /// or more the extra-adult price, each only if it is positive. Example: 2 adults with a
        /// sharing price of 800 gives Adultpp 800 and a per-person rate type.
        /// </summary>
        private static void handleCustomRate(ref OnlineReservationModel pCRSRes, ref SdhReservationModel pPMSRes, ref SdhCustomRateModel pCustomRate)
        {
            decimal unitPrice = 0M;
            decimal adultPP = 0M;
            decimal child1PP = 0M;
            decimal child2PP = 0M;
            decimal child3PP = 0M;


            if (pCRSRes.PricePerDayUnit > 0.0M)
            {
                unitPrice = pCRSRes.PricePerDayUnit;
            }
            else
            {
                if (pCRSRes.Adults == 1 && pCRSRes.PricePerDaySingle > 0)
                {
                    adultPP = pCRSRes.PricePerDaySingle;
                }
                else if (pCRSRes.Adults == 2 && pCRSRes.PricePerDaySharing > 0)
                {
                    adultPP = pCRSRes.PricePerDaySharing;
                }
                else if (pCRSRes.Adults >= 3 && pCRSRes.PricePerDayExtraAdult > 0)
                {
                    adultPP = pCRSRes.PricePerDayExtraAdult;
                }

                // Child prices are taken only when the three of them add up to more than zero.
                if (pCRSRes.PricePerDayChild1 + pCRSRes.PricePerDayChild2 + pCRSRes.PricePerDayChild3 > 0)
                {
                    child1PP = pCRSRes.PricePerDayChild1;
                    child2PP = pCRSRes.PricePerDayChild2;
                    child3PP = pCRSRes.PricePerDayChild3;
                }
            }

            // NoChargeUnitPrice overrides any unit price and sets the unit to 0.
            if (unitPrice > 0.0M || pCRSRes.NoChargeUnitPrice)
            {
                pCustomRate.Unit = pCRSRes.NoChargeUnitPrice ? 0.0M : unitPrice;
                pCustomRate.RateType = (short)eWebRateType.UnitPrice; // inform its Unit Price
                return;
            }
            else if (adultPP > 0.0M ||
                pCRSRes.NoChargeSingleAdult || pCRSRes.NoChargeSharingAdult || pCRSRes.NoChargeExtraAdult)
            {
                // Any of the adult no-charge flags forces the adult price to 0, whatever price was
                // found.
                if (pCRSRes.NoChargeSingleAdult || pCRSRes.NoChargeSharingAdult || pCRSRes.NoChargeExtraAdult)
                {
                    pCustomRate.Adultpp = 0.0M;
                }
                else
                {
                    pCustomRate.Adultpp = adultPP;
                }
            }
            if (child1PP > 0.0M || pCRSRes.NoChargeChild1)
            {
                pCustomRate.Child1pp = pCRSRes.NoChargeChild1 ? 0.0M : child1PP;
            }

            if (child2PP > 0.0M || pCRSRes.NoChargeChild2)
            {
                pCustomRate.Child1pp = pCRSRes.NoChargeChild2 ? 0.0M : child2PP;
            }

            if (child3PP > 0.0M || pCRSRes.NoChargeChild3)
            {
                pCustomRate.Child1pp = pCRSRes.NoChargeChild3 ? 0.0M : child3PP;
            }
            
            // Every path that gets this far ends as a per-person rate.
            pCustomRate.RateType = (short)eWebRateType.AdultChildPP; // inform its Pax Based
            
        }


        private async Task<string> getResReasonDescription(int pReasonID)
        {
            // IDs of 0 or less return an empty string without a lookup.
            if (pReasonID <= 0) return string.Empty;

            return await SdlReservationReason.GetResReasonDescription(pReasonID);
        }

        private async Task<int> getResReasonID(string pBookingComMarketCode)
        {
            // An empty market code maps to -1 without a lookup.
            if (string.IsNullOrEmpty(pBookingComMarketCode)) return -1;

            return await SdlReservationReason.GetResReasonID(pBookingComMarketCode);
        }

        /// <summary>
        /// Records a commission for an account on a rate name, and does nothing for account or rate
        /// IDs of 0 or less. When the account has no agent rates at all, the new rate is inserted
        /// and saved. Otherwise the first existing rate with this rate name decides: the same
        /// commission leaves it as it is, and a different one inserts and saves the new entry. If
        /// no existing rate uses the rate name, nothing is added.
        /// </summary>
        private async Task addCommToRate(int accID, float commPerc, int rateNameID, bool commDeducted)
        {            
            if (accID <= 0) return;

            if (rateNameID <= 0) return;
            
            AccountRatesInfo rInfo = new AccountRatesInfo();

            SdhAccountRatesModel accRateModel = await SdhAccountRates.LoadAll(accID);

            accRateModel.AccountID = accID;

            double comm = Convert.ToDouble(commPerc);
            // Commission is rounded to three decimals, so 12.34567 becomes 12.346. The comparison
            // with stored commissions below uses this rounded value.
            comm = Math.Round(comm, 3);
           
            rInfo.mAgentRateID = -1;            
            rInfo.mAccountID = accID;
            rInfo.mRateNameID = rateNameID;
            rInfo.mCommission = comm;
            rInfo.mCommDeducted = commDeducted;
            rInfo.mIsDefaultRate = false;

            if (accRateModel.AgentRates == null)
            {
                accRateModel = SdhAccountRates.InsertRate(accRateModel, rInfo);

                // The Saved flag returned by InsertRate decides whether the model is written to
                // the database.
                if (accRateModel.Saved)
                    await SdhAccountRates.Save(accRateModel);
            }
            else
            {
                foreach (var ar in accRateModel.AgentRates)
                {
                    if (ar.mRateNameID == rateNameID)
                        if (ar.mCommission == comm)
                            break;
                        else
                        {
                            accRateModel = SdhAccountRates.InsertRate(accRateModel, rInfo);

                            if (!accRateModel.Saved)
                                break;
                            else
                            {
                                await SdhAccountRates.Save(accRateModel);

                                break;
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Pulls changed reservations from the server one at a time until it returns null,
        /// processing each one before asking for the next. It then runs the group-master work that
        /// was deferred during the pass, and finally reloads the user-text caches if new texts were
        /// created.
        /// </summary>
        private async Task downloadReservationsNew(SdlVenueInfoModel pActiveVenue)
        {
            try
            {
                bool
                    ReloadCache = false;

                // Sent with every request and reset to the current time after each reservation has
                // been processed.
                var lastDownloaded = Methods.GetCurrentDate();

                Infrastructure.Common.PMS2WEB.Structs.DownloadInfo downloadInfo = new Infrastructure.Common.PMS2WEB.Structs.DownloadInfo();
                var newReservations = new List<DownloadedReservationEntry>();

                // The account cache is reloaded at the start of every download pass.
                SdlCache.Accounts = await GarletorAccount.GetAccountsStruct();

                 // isNewRes is passed by ref into ProcessOnlineReservation and stays true for the
                 // rest of the pass once one new reservation has been seen.
                 var isNewRes = false;

                downloadInfo = await new CommunicationWrapper(APIs.LORDALIA).GetAsync<Infrastructure.Common.PMS2WEB.Structs.DownloadInfo>("/SdlReservation/DownloadInfoToPMS?venueID=" + pActiveVenue.VenueID.ToString()
                                                                       + "&lastDownloaded=" + lastDownloaded.ToString());

                // The loop ends only when the server returns null.
                while (downloadInfo != null)
                {
                    writeLog("Downloading Reservation - (" + downloadInfo.Reservation.ReservationID.ToString() + " - " + downloadInfo.Reservation.Row_ReservationID.ToString() + ")", null);

                    // ProcessOnlineReservation catches exceptions from its main body itself, so
                    // one reservation that fails does not end this loop.
                    ProcessOnlineReservation(downloadInfo, ref newReservations, ref isNewRes, ref ReloadCache, pActiveVenue);

                    lastDownloaded = Methods.GetCurrentDate();

                    downloadInfo = await new CommunicationWrapper(APIs.LORDALIA).GetAsync<Infrastructure.Common.PMS2WEB.Structs.DownloadInfo>("/SdlReservation/DownloadInfoToPMS?venueID=" + pActiveVenue.VenueID.ToString()
                                                                           + "&lastDownloaded=" + lastDownloaded.ToString());
                }

                // Group masters that charge to the master were deferred during the pass. Each
                // master's deposit is recalculated once, because HashSet.Add returns false for
                // repeats, and its online-reservation correspondence is then sent. The master is
                // reloaded first, so the calculation sees what every member saved.
                var recalculatedMasters = new HashSet<int>();
                foreach (var entry in newReservations)
                {
                    SdhReservationModel reservation = entry.Reservation;
                    if (!entry.DepositOnly
                        && reservation.ReservationID == reservation.GroupReservationFolio
                        && recalculatedMasters.Add(reservation.ReservationID))
                    {
                        reservation = await SdhReservation.Load(reservation.ReservationID);
                        reservation = await SdhReservation.CalculateAndSaveNewReserDepositValues(reservation, entry.IsNew);

                        await AutomateWebCorrespondence.DoAutomatedCorrespondence(AutomatedCorrespondenceType.OnlineReservationReceived,
                            null, reservation, null, isNewRes, null, null);
                    }
                }

                // Deposit-only entries carry only a master folio ID and come from member bookings.
                // Each distinct master is reloaded and recalculated once, with the extra true
                // argument.
                var refreshedMasters = new HashSet<int>();
                foreach (var entry in newReservations)
                {
                    if (entry.DepositOnly && refreshedMasters.Add(entry.Reservation.ReservationID))
                    {
                        SdhReservationModel masterReservation =
                            await SdhReservation.Load(entry.Reservation.ReservationID);

                        await SdhReservation.CalculateAndSaveNewReserDepositValues(masterReservation, true, true);
                    }
                }

                // The user-text caches are reloaded only when new entries were created while
                // processing.
                if (ReloadCache)
                {
                    SdlCache.ContactText1s = await SdlContactText1.LoadAll();
                    SdlCache.ContactText2s = await SdlContactText2.LoadAll();
                }
            }
            catch (Exception Ex)
            {
                writeLog("", Ex);
            }
        }

        /// <summary>
        /// Shared logic used by both single download and pull PMS to CLIENT reservations
        /// </summary>
        public void ProcessOnlineReservation(Infrastructure.Common.PMS2WEB.Structs.DownloadInfo info, ref List<DownloadedReservationEntry> newReservations, ref bool isNewRes, ref bool ReloadCache, SdlVenueInfoModel pActiveVenue)
        {
            // Imports one downloaded reservation. It finds or creates the local booking and merges
            // each contact. It then saves the booking, or cancels it together with its
            // transactions when the server cancels an active one. After that it rebuilds
            // transactions, recalculates deposits and either sends correspondence or defers it for
            // group masters. The server is told the booking was stored only when the transaction
            // step succeeded or was not needed. Failures are logged and end processing of this
            // reservation.
            SdhReservationModel PMSRes = new SdhReservationModel(pActiveVenue.VenueID);
            SdlContactModel contact = new SdlContactModel(pActiveVenue.VenueID);

            List<OnlineReservationModel.CRSGroupInfo> grpList = new List<OnlineReservationModel.CRSGroupInfo>();
            bool fxSuccess = false;
            OnlineReservationModel.CRSGroupInfo grp = new OnlineReservationModel.CRSGroupInfo();

            // Captured at the start and sent back in SetWebUpdated2 as the LastDownloaded value.
            DateTime lastDownloaded = Methods.GetCurrentDate();

            try
            {
                // A remote ReservationID below zero marks a new booking. Once isNewRes is true it
                // is kept.
                isNewRes = isNewRes ? isNewRes : info.Reservation.ReservationID < 0;
                // A remote booking without a local ID is looked up by its remote folio, which can
                // still find a booking imported earlier.
                if (info.Reservation.Row_ReservationID > 0 && info.Reservation.ReservationID <= 0)
                    info.Reservation.ReservationID = getReservationID(info.Reservation.Row_ReservationID, info.Reservation.VenueID).Result;

                SdhReservationModel unchangedReservation = null;

                if (info.Reservation.ReservationID > 0)
                {
                    // Loaded twice so that unchangedReservation keeps the state from before the
                    // update. saveTransactions compares it for contact and agent changes, and its
                    // being null marks a new booking for deposits and correspondence.
                    PMSRes = SdhReservation.Load(info.Reservation.ReservationID).Result;
                    unchangedReservation = SdhReservation.Load(info.Reservation.ReservationID).Result;
                }
                else
                {
                    PMSRes = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                }

                // When assignValues fails, processing stops before any contact or booking is saved
                // and before the download is confirmed.
                if (!assignValues(false, info.Reservation, PMSRes, info.RateNameID, pActiveVenue).Result)
                {
                    writeLog("Could not assign values, will try again later", null);
                    return;
                }

                // The contacts are rebuilt from the downloaded list through AddContact below.
                PMSRes.Contacts = null;
                int masterContactID = -1;
                if (info.Reservation.Contacts != null && info.Reservation.Contacts.Count > 0)
                {
                    for (int c = 0; c < info.Reservation.Contacts.Count; c++)
                    {
                        // GuestExists is given the remote contact ID, the trimmed names and both
                        // email addresses. A result with ContactID of 0 or less is a new guest and
                        // gets the venue's default title.
                        contact = SdlContact.GuestExists(info.Reservation.Contacts[c].Row_ContactID,
                                                         info.Reservation.Contacts[c].FirstName.Trim(),
                                                         info.Reservation.Contacts[c].LastName.Trim(),
                                                         (info.Reservation.Contacts[c].ChannelEmailAddress.Trim()),
                                                         (info.Reservation.Contacts[c].Email.Trim()),
                                                         1).Result;

                        if (contact.ContactID <= 0)
                            contact.TitleID = SdlCache.ActiveVenue.DefaultTitleID;

                        // Names, phone numbers, car registration and requirements are overwritten
                        // only when the incoming value is not empty. The stored email is replaced
                        // only for new guests or when none is stored.
                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].FirstName)) contact.Firstname = info.Reservation.Contacts[c].FirstName;
                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].LastName)) contact.Lastname = info.Reservation.Contacts[c].LastName;

                        if (string.IsNullOrEmpty(contact.EmailAddress) || contact.ContactID <= 0)
                            contact.EmailAddress = info.Reservation.Contacts[c].Email;

                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].Cell)) contact.TelNumberCell = info.Reservation.Contacts[c].Cell;
                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].TellHome)) contact.TelNumberHome = info.Reservation.Contacts[c].TellHome;
                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].TellWork)) contact.TelNumberWork = info.Reservation.Contacts[c].TellWork;
                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].FaxHome)) contact.FaxNumberHome = info.Reservation.Contacts[c].FaxHome;

                        // A date equal to SqlDateTime.MinValue means unknown, which matches how
                        // uploadReservations sends such dates. The Known flags follow the same
                        // test.
                        if (info.Reservation.Contacts[c].BirthDate > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                            contact.Birthdate = info.Reservation.Contacts[c].BirthDate;
                        contact.BirthDateKnown = info.Reservation.Contacts[c].BirthDate != System.Data.SqlTypes.SqlDateTime.MinValue.Value;

                        if (info.Reservation.Contacts[c].AnniversaryDate > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                            contact.Anniversary = info.Reservation.Contacts[c].AnniversaryDate;
                        contact.AnniversaryKnown = info.Reservation.Contacts[c].AnniversaryDate != System.Data.SqlTypes.SqlDateTime.MinValue.Value;

                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].CarReg)) contact.CarRegistration1 = info.Reservation.Contacts[c].CarReg;
                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].SpecialRequirements)) contact.Comment = info.Reservation.Contacts[c].SpecialRequirements;

                        // Card names are mapped back to IDs 1 to 4; any other name leaves the
                        // contact's card type unchanged.
                        if (info.Reservation.Contacts[c].CCardType.Trim().ToUpper() == "MASTERCARD")
                            contact.CCardTypeID = 1;
                        else if (info.Reservation.Contacts[c].CCardType.Trim().ToUpper() == "VISA")
                            contact.CCardTypeID = 2;
                        else if (info.Reservation.Contacts[c].CCardType.Trim().ToUpper() == "AMERICAN EXPRESS")
                            contact.CCardTypeID = 3;
                        else if (info.Reservation.Contacts[c].CCardType.ToUpper() == "DINERS")
                            contact.CCardTypeID = 4;

                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].CCardNumber)) contact.CCardNumber = info.Reservation.Contacts[c].CCardNumber;
                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].CCardHolderName)) contact.CCardHolderName = info.Reservation.Contacts[c].CCardHolderName;
                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].CCardCVVCode)) contact.CCardCVVCode = info.Reservation.Contacts[c].CCardCVVCode;
                        if (info.Reservation.Contacts[c].CCardExpMonth > 0) contact.CCardExpMonth = info.Reservation.Contacts[c].CCardExpMonth;
                        if (info.Reservation.Contacts[c].CCardExpYear > 0) contact.CCardExpYear = info.Reservation.Contacts[c].CCardExpYear;

                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].IdentityNumber)) contact.IDNo = info.Reservation.Contacts[c].IdentityNumber;
                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].PassPortNumber)) contact.PassportNo = info.Reservation.Contacts[c].PassPortNumber;

                        // The blacklist flag always follows the incoming value, even for existing
                        // guests.
                        contact.RedFlag = info.Reservation.Contacts[c].IsBlackListed;

                        contact.VenueID = pActiveVenue.VenueID;

                        contact.IsCRSContact = info.Reservation.Contacts[c].IsCRSContact;
                        
                        // Reset to -1 and then matched by trimmed, case-insensitive name against
                        // the cache. An unmatched non-blank text is saved as a new entry, and
                        // ReloadCache is raised so the cache is rebuilt after the pass.
                        contact.ContactText1ID = -1;

                        if (SdlCache.ContactText1s != null)
                        {
                            foreach (SdlContactText1Model ct1 in SdlCache.ContactText1s)
                            {
                                if (ct1.Name.ToUpper().Trim() == info.Reservation.Contacts[c].UserText1.ToUpper().Trim())
                                {
                                    contact.ContactText1ID = ct1.ContactText1ID;
                                    break;
                                }
                            }
                        }

                        if (contact.ContactText1ID <= 0 && info.Reservation.Contacts[c].UserText1.Trim() != "")
                        {
                            SdlContactText1Model ct1 = new SdlContactText1Model();
                            ct1.IsActive = true;
                            ct1.Name = info.Reservation.Contacts[c].UserText1;

                            ct1 = SdlContactText1.Save(ct1).Result;

                            ReloadCache = true;

                            contact.ContactText1ID = ct1.ContactText1ID;
                        }

                        // Handled with the same match-or-create steps as user text 1.
                        contact.ContactText2ID = -1;

                        if (SdlCache.ContactText2s != null)
                        {
                            foreach (SdlContactText2Model ct2 in SdlCache.ContactText2s)
                            {
                                if (ct2.Name.ToUpper().Trim() == info.Reservation.Contacts[c].UserText2.ToUpper().Trim())
                                {
                                    contact.ContactText2ID = ct2.ContactText2ID;
                                    break;
                                }
                            }
                        }

                        if (contact.ContactText2ID <= 0 && info.Reservation.Contacts[c].UserText2.Trim() != "")
                        {
                            SdlContactText2Model ct2 = new SdlContactText2Model();
                            ct2.IsActive = true;
                            ct2.Name = info.Reservation.Contacts[c].UserText2;

                            ct2 = SdlContactText2.Save(ct2).Result;

                            ReloadCache = true;

                            contact.ContactText2ID = ct2.ContactText2ID;
                        }

                        // Address fields are overwritten even when they are empty, unlike most of
                        // the contact fields above.
                        contact.AddressPostalAddress = info.Reservation.Contacts[c].Address;
                        contact.AddressPostalProv = info.Reservation.Contacts[c].AddressProvince;
                        contact.AddressPostalCity = info.Reservation.Contacts[c].AddressCity;
                        contact.AddressPostalCode = info.Reservation.Contacts[c].AddressCode;
                        // Country and nationality are resolved by matching the name against the
                        // cached countries; 0 is kept when no country matches.
                        contact.AddressPostalCntryID = 0;

                        foreach (var country in SdlCache.Countries)
                        {
                            if (country.Name.ToUpper().Trim() == info.Reservation.Contacts[c].AddressCountry.ToUpper().Trim())
                            {
                                contact.AddressPostalCntryID = country.ID;
                                break;
                            }
                        }

                        contact.CountryID = 0;

                        foreach (var country in SdlCache.Countries)
                        {
                            if (country.Name.ToUpper().Trim() == info.Reservation.Contacts[c].Nationality.ToUpper().Trim())
                            {
                                contact.CountryID = country.ID;
                                break;
                            }
                        }

                        // A blank incoming title keeps the existing or default title.
                        if (!string.IsNullOrEmpty(info.Reservation.Contacts[c].Title) && !string.IsNullOrEmpty(info.Reservation.Contacts[c].Title.Trim()))
                        {
                            foreach (SdlLookupElement title in SdlCache.LuLookupTitles.List)
                            {
                                if (title.name.ToUpper().Trim() == info.Reservation.Contacts[c].Title.ToUpper().Trim())
                                {
                                    contact.TitleID = title.ID;
                                    break;
                                }
                            }
                        }

                        // A web reservation number starting with "S-" sets guest consent; any
                        // other number leaves consent as stored.
                        if (info.Reservation.WebResNumber.StartsWith("S-"))
                            contact.GuestConsent = true;

                        contact.CRSContactID = info.Reservation.Contacts[c].Row_ContactID;
                        contact.ChannelEmailAddress = info.Reservation.Contacts[c].ChannelEmailAddress;

                        // The contact is saved as the interface user, and only a saved contact is
                        // attached to the booking.
                        contact = SdlContact.Save(contact, pActiveVenue.InterfaceUserID).Result;

                        if (contact.Saved)
                        {
                            // The HaveAccount flag from the booking's check-in contacts is passed
                            // on to AddContact.
                            Infrastructure.Common.Structs.CheckedInReservationContacts checkedInConts =
                                SdhReservation.loadReservationCheckInContacts(PMSRes.ReservationID, contact.ContactID).Result;

                            SdhReservation.AddContact(PMSRes, contact.ContactID, checkedInConts.HaveAccount).Wait();
                        }

                        // The master contact is the first contact whose remote ID equals the
                        // reservation's CRSContactID.
                        if (masterContactID <= 0 && info.Reservation.CRSContactID > 0 &&
                                info.Reservation.Contacts[c].Row_ContactID == info.Reservation.CRSContactID)
                        {
                            masterContactID = contact.ContactID;
                        }
                    }
                }

                // Without any attached contact the booking is not saved; only a log line is
                // written.
                if (PMSRes.Contacts != null && PMSRes.Contacts.Count > 0)
                {
                    // The master contact is used when one was found; otherwise the first attached
                    // contact becomes the main contact.
                    PMSRes.ContactID = masterContactID <= 0 ? PMSRes.Contacts[0].ContactID : masterContactID;

                    if (PMSRes.ProductID > 0)
                    {
                        // A local ID whose row no longer exists is reset to -1, so the save below
                        // treats the booking as new.
                        if (PMSRes.ReservationID > 0)
                            if (!DBUtils.Exists("SdReservations", " WHERE ReservationID=" + PMSRes.ReservationID.ToString()).Result)
                                PMSRes.ReservationID = -1;

                        PMSRes.AgentAsked = true;
                        PMSRes.CommissionRecalc = false;

                        var resetAllocation = false;

                        var webBooking = false;

                        // IsTempStorage is true when CountReservationsOnProduct, given this
                        // booking's ID, finds other reservations on the product for these dates. A
                        // change in the flag asks for an availability reset after the download is
                        // confirmed.
                        var chk = PMSRes.IsTempStorage;

                        PMSRes.IsTempStorage = SdlVenueInfo.CountReservationsOnProduct(PMSRes.DateArrival,
                            PMSRes.DateDeparture, "", "", PMSRes.ProductID, PMSRes.ReservationID).Result > 0;

                        if (chk != PMSRes.IsTempStorage)
                            resetAllocation = true;

                        // A server cancellation applies only to an existing booking that is still
                        // active. In that case webBooking selects the cancel-save path below.
                        if (info.Reservation.CRS_MustBeCanceled)
                        {
                            if (DBUtils.Exists("SdReservations", "WHERE ReservationID=" + info.Reservation.ReservationID.ToString() + " AND IsActive="
                                + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)).Result)
                            {
                                // Channel 12 also records the cancel date, user and reason, and
                                // later adds a note. For other channels the cancel reason stays as
                                // loaded.
                                if (info.Reservation.ChannelID == 12)
                                {
                                    PMSRes.CancelDate = Methods.GetCurrentDate();
                                    PMSRes.CancelByUserID = pActiveVenue.InterfaceUserID;
                                    PMSRes.CancelReason = "Cancelled by eRes";
                                }

                                PMSRes.CRS_MustCancelBooking = false;

                                PMSRes.IsActive = false;

                                webBooking = PMSRes.ReservationID > 0;

                                resetAllocation = true;
                            }
                        }

                        if (info.Reservation.CRS_GroupID > 0 && grpList != null)
                        {
                            foreach (var c in grpList)
                                if (c.CRSGroupID == info.Reservation.CRS_GroupID)
                                {
                                    PMSRes.GroupReservationFolio = c.PMSGroupID;
                                    break;
                                }
                        }

                        PMSRes.UpdateAvailability = false;

                        fxSuccess = false;

                        // fxSuccess is later passed to saveTransactions as pDoForeignCurrency.
                        // Conversion therefore runs only when both the channel currency and its
                        // rate were found.
                        fxSuccess = setResCurrencyExchangeInfo(ref PMSRes, info.Reservation.ChannelID, SdlCache.Currencies, pActiveVenue);

                        writeForeignExchangeDebugLog(
                            $"1  setResCurrencyExchangeInfo(): {info.Reservation.ChannelID} {PMSRes.CurrencyNumber}, {PMSRes.CurrencyDateTime}, {PMSRes.CurrencyRate}");

                        if (webBooking)
                        {
                            // The cancelling user is the one already recorded, and otherwise the
                            // interface user.
                            int cancelUserID = PMSRes.CancelByUserID > 0 ? PMSRes.CancelByUserID : pActiveVenue.InterfaceUserID;

                            PMSRes = SdhReservation.SaveChannelCancelResAndTrans(PMSRes, PMSRes.CancelReason, cancelUserID,
                                                                                    pActiveVenue.InterfaceUserID).Result;
                        }
                        else
                            PMSRes = SdhReservation.Save(PMSRes, pActiveVenue.InterfaceUserID).Result;

                        // When the save fails, no group, transaction or confirmation step runs;
                        // only a log line is written.
                        if (PMSRes.Saved)
                        {
                            try
                            {
                                // A booking whose remote group ID equals its own remote ID is the
                                // group master and becomes its own group folio.
                                if (info.Reservation.CRS_GroupID > 0 && PMSRes.GroupReservationFolio < 0 &&
                                    info.Reservation.CRS_GroupID == info.Reservation.Row_ReservationID)
                                {
                                    grp.CRSGroupID = info.Reservation.CRS_GroupID;
                                    grp.PMSGroupID = PMSRes.ReservationID;
                                    grp.VenueID = PMSRes.VenueID;

                                    grpList.Add(grp);

                                    PMSRes.GroupReservationFolio = PMSRes.ReservationID;

                                    SdhGroupReservation.ChangeGroupFolio(PMSRes.ReservationID, PMSRes.GroupReservationFolio).Wait();
                                }
                                else
                                if (info.Reservation.CRS_GroupID > 0 && PMSRes.GroupReservationFolio < 0 && info.Reservation.CRS_GroupID != info.Reservation.Row_ReservationID &&
                                    !grpList.Any(G => G.CRSGroupID == info.Reservation.CRS_GroupID))
                                {
                                    // A member booking takes the master folio already known for
                                    // its remote group. If none is found, it becomes its own folio
                                    // and is saved again.
                                    int foundMasterFolio;
                                    if (SdhGroupReservation.GetGroupFolioFromCRSGroupID(info.Reservation.CRS_GroupID, out foundMasterFolio))
                                    {
                                        PMSRes.GroupReservationFolio = foundMasterFolio;
                                    }
                                    else
                                    {
                                        PMSRes.GroupReservationFolio = PMSRes.ReservationID;
                                    }

                                    PMSRes = SdhReservation.Save(PMSRes, pActiveVenue.InterfaceUserID).Result;

                                    if (PMSRes.Saved)
                                    {
                                        grp.CRSGroupID = info.Reservation.CRS_GroupID;
                                        grp.PMSGroupID = PMSRes.GroupReservationFolio;
                                        grp.VenueID = PMSRes.VenueID;

                                        grpList.Add(grp);

                                        SdhGroupReservation.ChangeGroupFolio(PMSRes.ReservationID, PMSRes.GroupReservationFolio).Wait();
                                    }
                                }

                                // Works together with SdlOpenReservations.RemoveReservation at the
                                // end of this method.
                                SdlOpenReservations.ReservationExist(PMSRes, -1, true, PMSRes.UserID).Wait();
                            }
                            catch (Exception Ex)
                            {
                                writeLog("", Ex);
                            }

                            bool markSuccess = false;

                            try
                            {
                                if (webBooking)
                                {
                                    if (info.Reservation.ChannelID == 12)
                                    {
                                        string message = "Cancellation received for booking folio : " + PMSRes.ReservationID.ToString();

                                        if (PMSRes.Contacts != null && PMSRes.Contacts.Count > 0)
                                            message += " for " + SdlContact.GetNameSurname(PMSRes.Contacts[0].ContactID).Result;

                                        message += ", which was received from eRes\r\nThe booking has been cancelled in your system and can be found under Cancelled Reservations";

                                        var note = new SdlNoteModel()
                                        {
                                            Description = message,
                                            ReservationID = PMSRes.ReservationID,
                                            DueDate = Methods.GetCurrentDate().Date
                                        };

                                        note = SdlNote.Save(note, pActiveVenue.InterfaceUserID).Result;
                                    }
                                    markSuccess = true;
                                }
                                else
                                {
                                    // Downloads that are cancelled or inactive skip transactions
                                    // and count as success. Otherwise success follows the result
                                    // of saveTransactions.
                                    markSuccess = info.Reservation.CRS_MustBeCanceled || !info.Reservation.IsActive || saveTransactions(ref PMSRes, info.Reservation,
                                                                unchangedReservation, info.Transactions, SdlCache.Currencies,
                                                                fxSuccess, pActiveVenue);
                                }
                                
                                // Deposits are recalculated after the transactions; the second
                                // argument is true for new bookings.
                                PMSRes = SdhReservation.CalculateAndSaveNewReserDepositValues(PMSRes, unchangedReservation == null).GetAwaiter().GetResult();

                                // Bookings outside a group, or in a group that does not charge its
                                // master, get their correspondence now. A charging master is
                                // deferred to the caller's loop. A new or cancelled member of a
                                // charging group adds only a deposit-only entry for its master
                                // folio, and existing members that are merely updated add nothing.
                                if (PMSRes.GroupReservationFolio <= 0 || (PMSRes.GroupReservationFolio > 0 && !PMSRes.ChargeMaster))
                                {
                                    AutomateWebCorrespondence.DoAutomatedCorrespondence(AutomatedCorrespondenceType.OnlineReservationReceived,
                                        null, PMSRes, null, isNewRes, null, null).Wait();
                                }
                                else if (PMSRes.GroupReservationFolio > 0 && PMSRes.ChargeMaster && PMSRes.ReservationID == PMSRes.GroupReservationFolio)
                                {
                                    newReservations.Add(new DownloadedReservationEntry
                                    {
                                        Reservation = PMSRes,
                                        IsNew = unchangedReservation == null
                                    });
                                }
                                else if (PMSRes.GroupReservationFolio > 0 && PMSRes.ChargeMaster && (unchangedReservation == null || webBooking))
                                {
                                    newReservations.Add(new DownloadedReservationEntry
                                    {
                                        Reservation = new SdhReservationModel(PMSRes.VenueID)
                                        {
                                            ReservationID = PMSRes.GroupReservationFolio
                                        },
                                        IsNew = false,
                                        DepositOnly = true
                                    });
                                }

                                SdhTransaction.UpdateBalances(PMSRes.ReservationID);
                            }
                            catch (Exception Ex)
                            {
                                writeLog("", Ex);
                            }
                            try
                            {
                                // The server is told the booking was stored, with the local folio,
                                // the group folio and the start time, only when markSuccess is
                                // true. Otherwise only a log line is written and the server is not
                                // updated.
                                if (markSuccess)
                                {
                                    if (new CommunicationWrapper(APIs.LORDALIA).Get<bool>("/SdlReservation/SetWebUpdated2?row_ResID=" + info.Reservation.Row_ReservationID.ToString()
                                                                                     + "&resID=" + PMSRes.ReservationID
                                                                                     + "&groupID=" + PMSRes.GroupReservationFolio
                                                                                     + "&venueID=" + PMSRes.VenueID
                                                                                     + "&LastDownloaded=" + lastDownloaded.ToString("yyyy-MM-dd HH:mm:ss")))
                                        writeLog("Downloaded Reservation", null);
                                    else
                                        writeLog("Could not mark Reservation - (" + info.Reservation.Row_ReservationID.ToString() + ")", null);

                                    // Availability is added again after a successful import
                                    // whenever the temp-storage flag changed or a cancellation was
                                    // applied. This happens whether or not the server call above
                                    // returned true.
                                    if (resetAllocation)
                                        SRSInterface.AddAvail(PMSRes.ReservationID).Wait();
                                }
                                else
                                    writeLog("Could not save transactions for Reservation - (" + info.Reservation.Row_ReservationID.ToString() + ")", null);
                            }
                            catch (Exception Ex)
                            {
                                writeLog("", Ex);
                            }
                        }
                        else
                            writeLog("Could not save Reservation - (" + info.Reservation.Row_ReservationID.ToString() + ")", null);
                    }
                    else
                        writeLog("No room specified for Reservation - (" + info.Reservation.Row_ReservationID.ToString() + ")", null);
                }
                else
                    writeLog("No contact specified for Reservation - (" + info.Reservation.Row_ReservationID.ToString() + ")", null);

                // Runs on every path that reaches the end of the try block, including the skip
                // branches above.
                SdlOpenReservations.RemoveReservation(PMSRes.ReservationID, PMSRes.UserID).Wait();
            }
            catch (Exception Ex)
            {
                // Errors are logged and not rethrown, so callers processing several reservations
                // carry on with the next one.
                writeLog("Error in SRS.cs ProcessOnlineReservation", Ex);
            }
        }

        /// <summary>
        /// Used by PortalAPIController to Live download reservations from portal and does all logic that is done by PMS uploads, etc..
        /// </summary>
        /// <param name="pReservations"></param>
        /// <returns>False if an error occurred, otherwise true</returns>
        public async Task<bool> DoLiveOnlinePortalReservationSave(List<Infrastructure.Common.PMS2WEB.Structs.DownloadInfo> pReservations)
        {
            // The venue is read once and used throughout the call, including by the background
            // task below.
            var aActiveVenue = SdlCache.ActiveVenue;

            try
            {
                bool ReloadCache = false;

                var newReservations = new List<DownloadedReservationEntry>();
                SdlCache.Accounts = await GarletorAccount.GetAccountsStruct();

                var isNewRes = false;

                // Runs ProcessOnlineReservation for each pushed reservation on Parallel.ForEach,
                // which returns only once every item has been processed.
                Parallel.ForEach(pReservations, res =>
                {
                    ProcessOnlineReservation(res, ref newReservations, ref isNewRes, ref ReloadCache, aActiveVenue);
                });

                // Performs the same deferred group-master work as downloadReservationsNew.
                var recalculatedMasters = new HashSet<int>();
                foreach (var entry in newReservations)
                {
                    SdhReservationModel reservation = entry.Reservation;
                    if (!entry.DepositOnly
                        && reservation.ReservationID == reservation.GroupReservationFolio
                        && recalculatedMasters.Add(reservation.ReservationID))
                    {
                        reservation = await SdhReservation.Load(reservation.ReservationID);
                        reservation = await SdhReservation.CalculateAndSaveNewReserDepositValues(reservation, entry.IsNew);

                        AutomateWebCorrespondence.DoAutomatedCorrespondence(AutomatedCorrespondenceType.OnlineReservationReceived,
                            null, reservation, null, isNewRes, null, null);
                    }
                }

                // Deposit-only masters are refreshed once each, as in downloadReservationsNew.
                var refreshedMasters = new HashSet<int>();
                foreach (var entry in newReservations)
                {
                    if (entry.DepositOnly && refreshedMasters.Add(entry.Reservation.ReservationID))
                    {
                        SdhReservationModel masterReservation =
                            await SdhReservation.Load(entry.Reservation.ReservationID);

                        await SdhReservation.CalculateAndSaveNewReserDepositValues(masterReservation, true, true);
                    }
                }

                if (ReloadCache)
                {
                    SdlCache.ContactText1s = await SdlContactText1.LoadAll();
                    SdlCache.ContactText2s = await SdlContactText2.LoadAll();
                }

                //Start monitor thread - Task must fully do work on another thread
                Task.Run(async () =>
                {
                    // The reservation and allocation uploads run on a task that this method does
                    // not await, so the value it returns does not reflect them.
                    await uploadReservations(aActiveVenue);

                    await uploadAllocations();
                });

                // Temp-storage moves are awaited before the method reports success.
                await doAutoMoveTempStorageBookings(aActiveVenue);
            }
            catch (Exception Ex)
            {
                // Logs through CustomLogger directly and returns false; exceptions from the
                // background uploads are not caught here.
                CustomLogger.CreateLog(aActiveVenue.VenueID, LordaliaLogType.PMSInterface, "Error in SRS.cs - DoLiveOnlinePortalReservationSave", Ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A deferred work item filled in by ProcessOnlineReservation. It is either a charging
        /// group master, or, with DepositOnly, a stub that carries only the master folio ID whose
        /// deposit must be refreshed.
        /// </summary>
        public class DownloadedReservationEntry
        {
            /// <summary>
            /// For DepositOnly entries only ReservationID is set, and it holds the master folio.
            /// </summary>
            public SdhReservationModel Reservation { get; set; }
            /// <summary>
            /// Tells the deposit recalculation whether the master was created in this pass.
            /// </summary>
            public bool IsNew { get; set; }
            /// <summary>
            /// Set by member bookings of a charging group; such entries get only the deposit
            /// refresh and no correspondence.
            /// </summary>
            public bool DepositOnly { get; set; }
        }
    }
}
