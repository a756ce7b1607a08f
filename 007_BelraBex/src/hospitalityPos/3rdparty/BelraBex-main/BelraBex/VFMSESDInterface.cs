/*
 * Reports hotel stays to the VFMS service through JSON POST requests. It covers standard or
 * advance-booked check-in, charged hotel services, check-out, guest additions and profile changes,
 * and error-correction records. ProcessCheckIn picks the check-in path from the reservation's
 * paying account. Both check-in paths total the accommodation charges from the stay's transactions
 * and, on acceptance, move the reservation's ESD posting stage to QueuedForTransactions.
 * HotelServices posts unexported non-accommodation charges and moves the stage to
 * QueuedForCheckOut, and CheckOut sets AllPostingComplete. Every network call goes through
 * DoRequest, and its callers judge failure by matching phrases in the reply text before parsing
 * statusMessage.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Utils;

namespace BelraBex
{
    public class VFMSESDInterface
    {
        /// <summary>
        /// Base address for every endpoint below; each caller appends its own path. The static
        /// readonly value is fixed from IsLordaliaPC once, when the class is first used, so a later
        /// change in that answer has no effect until the process restarts.
        /// </summary>
        private static readonly string mURL = Infrastructure.Common.Utilities.Methods.IsLordaliaPC() ? "http://203.0.113.10:6060/vfms" : "https://gateway.zanrevenue.org/vfms";

        /// <summary>
        /// Posts a standard VFMS check-in for each reservation in turn, building the accommodation
        /// total, discount share and guest list from loaded transactions and contacts. The result
        /// becomes true when a reservation is accepted and later failures do not reset it, except
        /// that a zero accommodation total returns false at once. An empty list gives false, and an
        /// exception returns the value as last set.
        /// </summary>
        public static async Task<bool> CheckInRequest(List<SdhReservationModel> reservations)
        {
            bool success = false;
            string reference = string.Empty;
            try
            {
                foreach (var pRes in reservations)
                {
                    // The == true comparison lets a null Contacts list through this check, since
                    // null is not equal to true; only a contact with a blank document number stops
                    // the reservation here.
                    if (pRes.Contacts?.Any(contact => string.IsNullOrWhiteSpace(contact.PassportNo)) == true)
                    {
                        await SdlInterfaces.SaveEsdError("Guest document number (passport/ID) is required before check-in can be reported to VFMS", pRes.ReservationID);
                        // continue moves to the next reservation, leaving this one's posting stage
                        // unchanged and success untouched.
                        continue;
                    }

                    // Picks which transactions make up the stay. A member of a group, whose
                    // GroupReservationFolio names another ID, reads lines transferred from it. The
                    // group's own folio, whose GroupReservationFolio equals its ID, reads lines
                    // transferred from it that still carry its ID. A reservation outside a group,
                    // with 0 or less, reads its own lines. E.g. reservation 51 in group 50 gets
                    // TransferedFrom_ReservationID = 51.
                    if (pRes.GroupReservationFolio > 0 && pRes.ReservationID != pRes.GroupReservationFolio)
                    {
                        reference = string.Format("WHERE SdTransactions.TransferedFrom_ReservationID = {0}", pRes.ReservationID);
                    }
                    else if (pRes.GroupReservationFolio > 0 && pRes.ReservationID == pRes.GroupReservationFolio)
                    {
                        reference = string.Format("WHERE SdTransactions.TransferedFrom_ReservationID = {0} AND SdTransactions.ReservationID={1}", pRes.ReservationID, pRes.ReservationID);
                    }
                    else
                    {
                        reference = string.Format("WHERE SdTransactions.ReservationID = {0}", pRes.ReservationID);
                    }
                    // The filter goes to LoadTransactions as a WHERE fragment with the int IDs
                    // formatted into it. A null result skips this reservation without saving an
                    // error or changing its stage.
                    var resTrans = await SdhTransaction.LoadTransactions(reference, 0);
                    // Accommodation total: uncancelled accommodation lines plus uncancelled levies
                    // whose source line is an accommodation product. E.g. a 100 room charge, a 10
                    // levy on it and a cancelled 50 room line give 110.
                    decimal accommAmount = new decimal();
                    if (resTrans != null)
                    {
                        foreach (SdhTransactionModel trans in resTrans)
                        {
                            if ((SdhProduct.IsAccommodation(trans.ProductID) && !trans.IsCancelled))
                            {
                                accommAmount += trans.Amount;
                            }
                            else if (trans.LevyID > 0 && !trans.IsCancelled)
                            {
                                // A levy is tied to its charge through LevySource_TransactionID. A
                                // levy whose source is absent from resTrans, or is not
                                // accommodation, adds nothing; only the levy's own cancelled flag
                                // is checked, not the source's.
                                var tempTransaction = resTrans.Find(transaction => trans.LevySource_TransactionID == transaction.TransactionID);
                                if (tempTransaction != null && SdhProduct.IsAccommodation(tempTransaction.ProductID))
                                {
                                    accommAmount += trans.Amount;
                                }
                            }
                        }

                        // A zero or negative total returns false straight away, so reservations
                        // later in the list are not posted in this call.
                        if (accommAmount <= 0)
                        {
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, string.Format("VFMS check-in: accommodation charge is 0 for reservation {0}. A non-zero room rate is required, so this reservation was not posted to VFMS.", pRes.ReservationID));
                            return false;
                        }

                        // Discount lines hold negative amounts, and multiplying by -1 turns them
                        // into a positive total, e.g. lines of -20 and -40 give 60. Cancelled
                        // discounts are left out.
                        var discountPerTransAction = resTrans?.Count > 0
                            ? resTrans.Where(transaction => transaction.ExpenseTypeID == (int)ProductSubTypes.Discount && !transaction.IsCancelled).Sum(transaction => Convert.ToDouble(transaction.Amount * -1)) : 0;

                        // Stay lines are those with no levy, payment or expense ID (all three 0 or
                        // less). quantity counts all their units and accomQuantity only units of
                        // room-type products; both feed the discount split below.
                        var tempResTrans = resTrans.Where(t => t.LevyID <= 0 && t.PaymentTypeID <= 0 && t.ExpenseTypeID <= 0).ToList();
                        var quantity = tempResTrans.Sum(t => t.Quantity);
                        var accomQuantity = tempResTrans.Where(t => t.ProductTypeType == ProductTypeTypes.room).Sum(tr => tr.Quantity);
                        bool isThirdPartyCompanySelected = false;
                        SdlAccountModel resCompanyAccount = null;
                        // The other account is loaded only when OtherAccID is set. The stay is
                        // reported as a tour-operator stay only when that account loads and has
                        // AccountTypeID 4 or 10, which also fills tourRegNo and costOptions.
                        if (pRes.OtherAccID > 0)
                        {
                            resCompanyAccount = await GarletorAccount.Load(pRes.OtherAccID);
                            isThirdPartyCompanySelected = resCompanyAccount != null && (resCompanyAccount.AccountTypeID == 4 || resCompanyAccount.AccountTypeID == 10);
                        }

                        // The discount is split by unit share: discount per stay unit times room
                        // units, e.g. 60 over 6 stay units with 4 room units gives 40.
                        // accommodationPrice is the whole stay's total. The check-in time gets 120
                        // ms added, and T and Z are literal characters in this .NET format. The
                        // reference is S, venue ID, reservation ID: venue 12, reservation 345
                        // gives S12345.
                        AccommodationData data = new AccommodationData
                        {
                            accommodationDiscount = (discountPerTransAction > 0) ? ((discountPerTransAction / quantity) * accomQuantity) : 0,
                            accommodationPrice = Convert.ToDouble(accommAmount),
                            checkInDate = pRes.DateArrival.AddMilliseconds(120).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                            currency = GetCurrency(SdlCache.ActiveVenue.CurrencyNumber),
                            guest = new List<Guest>(),
                            referenceNumber = "S" + SdlCache.ActiveVenue.VenueID.ToString() + pRes.ReservationID.ToString(),
                            paymentPackage = SdhRateName.GetRateName((int)pRes.RateNameID),
                            roomId = pRes.ProductID,
                            roomName = SdhProduct.GetProductName(pRes.ProductID),
                            accommodationSource = isThirdPartyCompanySelected ? "TOUR OPERATOR" : "DIRECT",
                            tourRegNo = isThirdPartyCompanySelected ? resCompanyAccount.VATRegNumber : string.Empty,
                            costOptions = isThirdPartyCompanySelected ? "5" : string.Empty
                        };

                        // One Guest per contact, each sent as a passport with the contact's
                        // document number and the country code looked up in alpha-4 form; fullName
                        // joins first and last name with one space.
                        foreach (var contact in pRes.Contacts)
                        {
                            var guest = new Guest
                            {
                                country = await SdlCountry.GetCode(SdlCountry.getName(contact.CountryID), contact.CountryID, AlphaCode.ALPHA4),
                                documentName = DocumentName.PASSPORT.ToString(),
                                documentNo = contact.PassportNo,
                                fullName = contact.Firstname + " " + contact.Lastname
                            };
                            data.guest.Add(guest);
                        }

                        // Check-in uses the venue's accommodation integration ID and token from
                        // SdlCache.Interfaces; DoRequest refuses to send when either of them is
                        // blank.
                        var requestInterface = new RequestInterface()
                        {
                            RequestType = "ACCOMMODATION_REQUEST",
                            IntegrationID = SdlCache.Interfaces.AccommodationID,
                            TokenID = SdlCache.Interfaces.AccommodationToken,
                            URL = mURL + "/api/accommodation/"
                        };
                        HttpStatusCode statusCode;
                        // DoRequest runs synchronously, so this async method waits on the HTTP
                        // call inside it; the outcome below is judged from the reply text.
                        var result = DoRequest(data, requestInterface, out statusCode);
                        // The first two phrases are matched case-insensitively and the third
                        // exactly as written. A matched reply is parsed as JSON and its
                        // statusMessage saved as the reservation's ESD error. DoRequest's own
                        // missing-configuration reply contains not Empty and lands here too.
                        if (result.ToLower().Contains("missing or null") || result.ToLower().Contains("not found") || result.Contains("not Empty"))
                        {
                            await SdlInterfaces.SaveEsdError((string)JObject.Parse(result)["statusMessage"], pRes.ReservationID);
                        }
                        else if (result.ToLower().Contains("server returned an error"))
                        {
                            await SdlInterfaces.SaveEsdError(result, pRes.ReservationID);
                        }
                        else
                        {
                            // Any other reply counts as accepted. It is parsed as an
                            // AccommodationResponse only to log its responseNumber, and the
                            // reservation then moves to QueuedForTransactions, the same stage the
                            // advance path sets.
                            success = true;
                            var response = JObject.Parse(result).ToObject<AccommodationResponse>();
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "VFMS check-in accepted, responseNumber=" + (response?.responseNumber ?? string.Empty));
                            await SdlInterfaces.SetESDPostingStage(ESDPostingStage.QueuedForTransactions, pRes.ReservationID);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception ends the loop, so reservations after the one that threw are not
                // processed in this call.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
            }
            return success;
        }

        /// <summary>
        /// Reports check-out for each reservation by sending the venue currency and every contact's
        /// document number. A reply matching the error phrases logs the failure, saves
        /// statusMessage as the ESD error and sets the result false, leaving the stage unchanged.
        /// Any other reply marks the reservation AllPostingComplete. The result starts true, so an
        /// empty list returns true.
        /// </summary>
        public static async Task<bool> CheckOut(List<SdhReservationModel> reservations)
        {
            bool success = true;
            try
            {
                foreach (var pRes in reservations)
                {
                    CheckOutData data = new CheckOutData
                    {
                        currency = GetCurrency(SdlCache.ActiveVenue.CurrencyNumber),
                        documentNumberList = new List<documentNumberList>()
                    };

                    // Every contact is added, including one with a blank or null document number;
                    // unlike check-in, no document check runs first.
                    foreach (var contact in pRes.Contacts)
                    {
                        var doc = new documentNumberList
                        {
                            documentNumber = contact.PassportNo
                        };
                        data.documentNumberList.Add(doc);
                    }

                    // Check-out uses the same accommodation credential pair as check-in.
                    var requestInterface = new RequestInterface()
                    {
                        RequestType = "ACCOMMODATION_CHECK_OUT",
                        IntegrationID = SdlCache.Interfaces.AccommodationID,
                        TokenID = SdlCache.Interfaces.AccommodationToken,
                        URL = mURL + "/api/guest/checkout/"
                    };
                    HttpStatusCode statusCode;
                    var result = DoRequest(data, requestInterface, out statusCode);
                    if (statusCode != HttpStatusCode.OK || statusCode != HttpStatusCode.Created)
                    {
                        // These phrases are matched case-sensitively in the capitalisation shown,
                        // unlike the lower-cased checks in the check-in and guest calls.
                        if (result.Contains("Missing or Null") || result.Contains("Not Found") || result.Contains("not Empty"))
                        {
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, string.Format("We could not check the guest out with the VFMS system for reservation ID: {0}", pRes.ReservationID));
                            success = false;
                            await SdlInterfaces.SaveEsdError((string)JObject.Parse(result)["statusMessage"], pRes.ReservationID);
                            continue;
                        }
                    }

                    // Reached whenever the reply text matches none of the phrases above.
                    await SdlInterfaces.SetESDPostingStage(ESDPostingStage.AllPostingComplete, pRes.ReservationID);
                }

            }
            catch (Exception exc)
            {
                // An exception skips the remaining reservations and returns success as last set.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
            }
            return success;
        }

        /// <summary>
        /// Posts charged non-accommodation items of one reservation as VFMS services, one request
        /// per transaction. Only lines not yet flagged ESDExported count, and the reservation is
        /// loaded from the first of them, so the list should hold one reservation's lines. Each
        /// accepted service is marked exported at once; a rejected one saves an ESD error and stays
        /// unexported. Returns false only on an exception.
        /// </summary>
        public static async Task<bool> HotelServices(List<SdhTransactionModel> pTransList)
        {
            string reference = string.Empty;
            try
            {
                // A null or empty list, and below a list with nothing unsent or nothing to send,
                // all count as success.
                if (pTransList == null || pTransList.Count == 0)
                {
                    return true;
                }

                List<SdhTransactionModel> unSentTrans = pTransList.Where(trans => !trans.ESDExported).ToList();
                if (unSentTrans.Count == 0)
                {
                    return true;
                }

                // Only the first unsent line's ReservationID is used; the reservation's first
                // contact's document number is sent with every service.
                var res = await SdhReservation.Load(unSentTrans[0].ReservationID);

                // Same three-way group filter as the check-in paths, reloading all of the stay's
                // lines rather than only the passed ones.
                if (res.GroupReservationFolio > 0 && res.ReservationID != res.GroupReservationFolio)
                {
                    reference = string.Format("WHERE SdTransactions.TransferedFrom_ReservationID = {0}", res.ReservationID);
                }
                else if (res.GroupReservationFolio > 0 && res.ReservationID == res.GroupReservationFolio)
                {
                    reference = string.Format("WHERE SdTransactions.TransferedFrom_ReservationID = {0} AND SdTransactions.ReservationID={1}", res.ReservationID, res.ReservationID);
                }
                else
                {
                    reference = string.Format("WHERE SdTransactions.ReservationID = {0}", res.ReservationID);
                }
                var resTrans = await SdhTransaction.LoadTransactions(reference, 0);
                List<HotelService> hotelServices = new List<HotelService>();
                List<int> successServices = new List<int>();
                // pTransList now holds the reloaded stay lines that are not levies, payments or
                // expenses, no longer the caller's list; its unit total divides the discount
                // below.
                pTransList = resTrans.Where(t => t.LevyID <= 0 && t.PaymentTypeID <= 0 && t.ExpenseTypeID <= 0).ToList();
                var quantity = pTransList.Sum(t => t.Quantity);
                // Unlike the check-in paths, the discount comes only from unsent lines, with the
                // negative amounts flipped, e.g. -30 becomes 30. Spread over 10 stay units that is
                // 3 per unit, so a service line of 2 units gets 6.
                double discount = unSentTrans?.Count > 0 ? unSentTrans.Where(transaction => transaction.ExpenseTypeID == (int)ProductSubTypes.Discount && !transaction.IsCancelled).Sum(transaction => Convert.ToDouble(transaction.Amount * -1)) : 0;
                foreach (var tran in unSentTrans)
                {
                    // Lines with an expense or payment type are skipped, which keeps discount
                    // lines from becoming services; levies pass and go to the else branch.
                    if (tran.ExpenseTypeID <= 0 && tran.PaymentTypeID <= 0)
                    {
                        decimal tempAmount = new decimal();
                        // A non-accommodation product's service is priced at the line's own
                        // amount.
                        if (tran.ProductID > 0 && SdhProduct.IsNonAccommodation(tran.ProductID))
                        {
                            tempAmount += tran.Amount;
                        }
                        else if (tran.LevyID > 0)
                        {
                            // A levy is folded into its source line rather than sent alone. Its
                            // amount is added to the source's Amount, and when that source's
                            // service is already in hotelServices its single item's price is set
                            // to the new total. E.g. a 50 drink with a 9 levy is sent at 59. A
                            // levy whose source is not an unsent non-accommodation line adds
                            // nothing.
                            var tempTransaction = unSentTrans.Find(transaction => tran.LevySource_TransactionID == transaction.TransactionID);
                            if (tempTransaction != null && SdhProduct.IsNonAccommodation(tempTransaction.ProductID))
                            {
                                tempTransaction.Amount += tran.Amount;
                                var tempTransService = hotelServices.Find(service => service.referenceNumber == tempTransaction.TransactionID);
                                if (tempTransService != null)
                                {
                                    tempTransService.service[0].price = tempTransaction.Amount;
                                }
                            }
                            // continue keeps levies from getting a service of their own.
                            continue;
                        }
                        // discount / quantity is the per-unit share across all stay lines,
                        // multiplied by this line's units; a zero discount skips the division and
                        // sends 0.
                        var serviceItem = new ServiceItem()
                        {
                            discount =(discount > 0) ? (discount / quantity) * tran.Quantity : 0,
                            itemName = SdhProduct.GetProductName(tran.ProductID),
                            price = tempAmount,
                            quantity = tran.Quantity
                        };

                        // type is fixed to CS. referenceNumber is the transaction ID, which later
                        // levies use to find this service and which picks the line to mark
                        // exported.
                        var hotelService = new HotelService()
                        {
                            currency = GetCurrency(SdlCache.ActiveVenue.CurrencyNumber),
                            documentNumber = res.Contacts[0].PassportNo,
                            referenceNumber = tran.TransactionID,
                            service = new List<ServiceItem>() { serviceItem },
                            type = "CS"
                        };

                        hotelServices.Add(hotelService);
                    }
                }

                // When every line was skipped there is nothing to send; true is returned and the
                // stage is left as it is.
                if (hotelServices.Count == 0)
                {
                    return true;
                }

                foreach (var hotelService in hotelServices)
                {
                    // Services use ESDPosVendor and ESDPosSerialNumber as the integration and
                    // token IDs, not the accommodation pair the other calls send.
                    var requestInterface = new RequestInterface()
                    {
                        RequestType = "ACCOMMODATION_ADD_SERVICE",
                        IntegrationID = SdlCache.Interfaces.ESDPosVendor,
                        TokenID = SdlCache.Interfaces.ESDPosSerialNumber,
                        URL = mURL + "/api/service/"
                    };
                    HttpStatusCode statusCode;
                    var result = DoRequest(hotelService, requestInterface, out statusCode);
                    if (statusCode != HttpStatusCode.OK || statusCode != HttpStatusCode.Created)
                    {
                        // A matched reply logs the transaction ID and saves statusMessage against
                        // the reservation; the transaction is not marked exported, and the loop
                        // moves to the next service.
                        if (result.Contains("Missing or Null") || result.Contains("Not Found") || result.Contains("not Empty"))
                        {
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, string.Format("We could not send service:{0}", hotelService.referenceNumber));
                            await SdlInterfaces.SaveEsdError((string)JObject.Parse(result)["statusMessage"], res.ReservationID);
                            continue;
                        }
                    }

                    // Any other reply is parsed as a HotelServiceResponse for its responseNumber.
                    // A non-JSON reply throws here, which ends the loop before this service is
                    // marked.
                    var response = JObject.Parse(result).ToObject<HotelServiceResponse>();
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "VFMS service accepted, responseNumber=" + (response?.responseNumber ?? string.Empty));
                    successServices.Add(hotelService.referenceNumber);
                    // Each accepted service is marked by itself, so a later rejection or exception
                    // does not undo marks already made.
                    await SdhTransaction.MarkESDExported(new List<int> { hotelService.referenceNumber });
                }

                // The stage moves on only when the number accepted in this call equals the number
                // of unsent non-accommodation lines. E.g. three unsent drink lines with two
                // accepted services leave the stage where it is.
                var electroncNonAccUnSentTrans = unSentTrans.Where(tran => SdhProduct.IsNonAccommodation(tran.ProductID)).ToList();
                if (successServices.Count == electroncNonAccUnSentTrans.Count)
                {
                    await SdhTransaction.MarkESDExported(pTransList.Where(transaction => transaction.LevyID > 0).Select(transaction => transaction.TransactionID).ToList());
                    await SdlInterfaces.SetESDPostingStage(ESDPostingStage.QueuedForCheckOut, res.ReservationID);
                }
                return true;
            }
            catch (Exception exc)
            {
                // The only false return, after the exception is logged.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
                return false;
            }

        }
        #region Guest Accommodation API

        /// <summary>
        /// Returns true when the guest's passport/ID, nationality or name changed between two copies of the contact.
        /// pOldContact is set to the matching pre-save contact, or null for a new guest.
        /// </summary>
        public static bool CheckGuestProfileChanged(List<SdlContactModel> pOldContacts, SdlContactModel pNewContact, out SdlContactModel pOldContact)
        {
            // Contacts are matched by ContactID alone; a null old list or no match gives a null
            // pOldContact and a result of false.
            pOldContact = pOldContacts?.Find(c => c.ContactID == pNewContact.ContactID);
            if (pOldContact == null)
            {
                return false;
            }
            // Names are compared as joined strings, so moving a word between the fields, e.g.
            // first X Y with last Z versus first X with last Y Z, gives equal strings and counts
            // as unchanged.
            string oldName = pOldContact.Firstname + " " + pOldContact.Lastname;
            string newName = pNewContact.Firstname + " " + pNewContact.Lastname;
            return pOldContact.PassportNo != pNewContact.PassportNo
                || pOldContact.CountryID != pNewContact.CountryID
                || oldName != newName;
        }

        /// <summary>
        /// Adds a guest to the reservation number linked to this check-in session.
        /// </summary>
        public static async Task<GuestAccommodationResponse> AddGuest(SdhReservationModel pModel, SdlContactModel pContact)
        {
            // The first-guest document comes from the reservation's main contact (ContactID)
            // unless that is the guest being added, and otherwise from any other contact. E.g.
            // adding contact 7 to a reservation whose main contact is 7 takes the first other
            // contact. With no other contact, or null Contacts, firstGuestDocument is null.
            var firstGuest = pModel.Contacts?.Find(c => c.ContactID == pModel.ContactID && c.ContactID != pContact.ContactID);
            if (firstGuest == null)
            {
                firstGuest = pModel.Contacts?.Find(c => c.ContactID != pContact.ContactID);
            }

            // referenceNumber is G, venue ID, reservation ID, a dash, then contact ID: venue 12,
            // reservation 345, contact 67 give G12345-67. arrivalDate carries only the date,
            // unlike the timestamped check-in fields.
            var request = new GuestAccommodationRequest
            {
                arrivalDate = pModel.DateArrival.ToString("yyyy-MM-dd"),
                country = await SdlCountry.GetCode(SdlCountry.getName(pContact.CountryID), pContact.CountryID, AlphaCode.ALPHA4),
                documentName = DocumentName.PASSPORT.ToString(),
                documentNo = pContact.PassportNo,
                firstGuestDocument = firstGuest?.PassportNo,
                fullName = pContact.Firstname + " " + pContact.Lastname,
                referenceNumber = "G" + SdlCache.ActiveVenue.VenueID.ToString() + pModel.ReservationID.ToString() + "-" + pContact.ContactID.ToString()
            };

            // Delegates to the request overload below, which yields null on a matched error reply
            // or an exception.
            return await AddGuest(request);
        }

        /// <summary>
        /// Changes an existing guest's profile details.
        /// </summary>
        public static async Task<GuestProfileResponse> ChangeGuestProfile(SdhReservationModel pModel, SdlContactModel pOldContact, SdlContactModel pNewContact)
        {
            // oldDocumentNo is null when no old contact is given. The reference uses the same G
            // format as AddGuest, so both calls for one contact send the same value.
            var request = new GuestProfileRequest
            {
                oldDocumentNo = pOldContact?.PassportNo,
                newDocumentNo = pNewContact.PassportNo,
                fullName = pNewContact.Firstname + " " + pNewContact.Lastname,
                documentName = DocumentName.PASSPORT.ToString(),
                country = await SdlCountry.GetCode(SdlCountry.getName(pNewContact.CountryID), pNewContact.CountryID, AlphaCode.ALPHA4),
                referenceNumber = "G" + SdlCache.ActiveVenue.VenueID.ToString() + pModel.ReservationID.ToString() + "-" + pNewContact.ContactID.ToString()
            };

            return await ChangeGuestProfile(request);
        }

        /// <summary>
        /// Adds a guest to the accommodation.
        /// </summary>
        public static async Task<GuestAccommodationResponse> AddGuest(GuestAccommodationRequest pRequest)
        {
            try
            {
                var requestInterface = new RequestInterface()
                {
                    RequestType = "ACCOMMODATION_ADD_GUEST",
                    IntegrationID = SdlCache.Interfaces.AccommodationID,
                    TokenID = SdlCache.Interfaces.AccommodationToken,
                    URL = mURL + "/api/guest/accommodation/"
                };
                HttpStatusCode statusCode;
                var result = DoRequest(pRequest, requestInterface, out statusCode);
                // A matched reply is logged and returns null, as does an exception below, so the
                // caller gets null for both and cannot tell them apart by the return value.
                if (result.ToLower().Contains("missing or null") || result.ToLower().Contains("not found") || result.Contains("not Empty"))
                {
                    var errorMessage = (string)JObject.Parse(result)["statusMessage"];
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, errorMessage);
                    return null;
                }

                // A non-JSON reply, such as the empty string DoRequest returns after catching its
                // own exception, makes Parse throw and ends in the catch below.
                return JObject.Parse(result).ToObject<GuestAccommodationResponse>();
            }
            catch (Exception exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
                return null;
            }
        }

        /// <summary>
        /// Sends the guest's changed profile details.
        /// </summary>
        public static async Task<GuestProfileResponse> ChangeGuestProfile(GuestProfileRequest pRequest)
        {
            try
            {
                var requestInterface = new RequestInterface()
                {
                    RequestType = "GUEST_PROFILE",
                    IntegrationID = SdlCache.Interfaces.AccommodationID,
                    TokenID = SdlCache.Interfaces.AccommodationToken,
                    URL = mURL + "/api/guest/changeProfile/"
                };
                HttpStatusCode statusCode;
                // Same error handling as AddGuest: a matched phrase logs statusMessage and returns
                // null, and any other reply is parsed into the response model.
                var result = DoRequest(pRequest, requestInterface, out statusCode);
                if (result.ToLower().Contains("missing or null") || result.ToLower().Contains("not found") || result.Contains("not Empty"))
                {
                    var errorMessage = (string)JObject.Parse(result)["statusMessage"];
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, errorMessage);
                    return null;
                }

                return JObject.Parse(result).ToObject<GuestProfileResponse>();
            }
            catch (Exception exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
                return null;
            }
        }

        #endregion

        #region Advance Payment - Reservation Booking API

        /// <summary>
        /// References:
        /// 01 Reservation Booking
        /// </summary>
        /// <param name="pRequest"></param>
        /// <returns></returns>
        public static async Task<ReservationBookingResponse> BookReservation(ReservationBookingRequest pRequest)
        {
            try
            {
                // Step 01 of the advance flow. AdvanceCheckInRequest treats a null result, or one
                // without a booking number, as a failed booking.
                var requestInterface = new RequestInterface()
                {
                    RequestType = "RESERVATION_BOOKING",
                    IntegrationID = SdlCache.Interfaces.AccommodationID,
                    TokenID = SdlCache.Interfaces.AccommodationToken,
                    URL = mURL + "/api/reservation/booking/"
                };
                HttpStatusCode statusCode;
                var result = DoRequest(pRequest, requestInterface, out statusCode);
                if (result.ToLower().Contains("missing or null") || result.ToLower().Contains("not found") || result.Contains("not Empty"))
                {
                    var errorMessage = (string)JObject.Parse(result)["statusMessage"];
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, errorMessage);
                    return null;
                }
                else
                {
                    // booking.bookingNumber and receiptNumber from this reply are the values the
                    // check-in step sends next.
                    return JObject.Parse(result).ToObject<ReservationBookingResponse>();
                }
            }
            catch (Exception exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
                return null;
            }
        }


        /// <summary>
        /// References:
        /// 02/1 Check-In advance payment booking
        /// </summary>
        /// <param name="pRequest"></param>
        /// <returns></returns>
        public static async Task<AccommodationBookingResponse> CheckInAdvancePaymentBooking(AccommodationBookingRequest pRequest)
        {
            try
            {
                // Step 02/1 of the advance flow; the caller counts the reply as accepted only when
                // its referenceNumber is set.
                var requestInterface = new RequestInterface()
                {
                    RequestType = "ACCOMMODATION_BOOKING_REQUEST",
                    IntegrationID = SdlCache.Interfaces.AccommodationID,
                    TokenID = SdlCache.Interfaces.AccommodationToken,
                    URL = mURL + "/api/accommodation/booking/"
                };
                HttpStatusCode statusCode;
                var result = DoRequest(pRequest, requestInterface, out statusCode);
                if (result.ToLower().Contains("missing or null") || result.ToLower().Contains("not found") || result.Contains("not Empty"))
                {
                    var errorMessage = (string)JObject.Parse(result)["statusMessage"];
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, errorMessage);
                    return null;
                }
                else
                {
                    return JObject.Parse(result).ToObject<AccommodationBookingResponse>();
                }
            }
            catch (Exception exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
                return null;
            }
        }


        /// <summary>
        /// Every payer company type except walk-in customers may pay in advance.
        /// </summary>
        public static bool IsVfmsPayerCompanyType(int pAccountTypeID)
        {
            return pAccountTypeID != 2; // everything except Walk-In Customers
        }

        /// <summary>
        /// Runs each reservation's check-in one after another, awaiting each. A failure sets the
        /// result false, but the others still run because the single-reservation overload catches
        /// its own exceptions. An empty list returns true.
        /// </summary>
        public static async Task<bool> ProcessCheckIn(List<SdhReservationModel> pReservations)
        {
            bool success = true;
            foreach (var pRes in pReservations)
            {
                if (!await ProcessCheckIn(pRes))
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Decides how the checked-in reservation is reported to VFMS: foreign payer
        /// company types (tour operators etc.) are booked in advance, anything else
        /// goes through the standard guest check-in flow.
        /// </summary>
        public static async Task<bool> ProcessCheckIn(SdhReservationModel pRes)
        {
            try
            {
                // The paying account is loaded only for a positive PaymentResponsibilityID. The
                // advance path needs that account to load, be foreign and pass
                // IsVfmsPayerCompanyType; e.g. a foreign account of type 2 takes the standard
                // route.
                var paymentResp = await SdhReservation.GetPaymentResponsibility(pRes.ReservationID);
                var payByCompany = paymentResp.PaymentResponsibilityID > 0
                    ? await GarletorAccount.Load(paymentResp.PaymentResponsibilityID)
                    : null;
                bool advancePayment = payByCompany != null && payByCompany.IsForeign
                    && IsVfmsPayerCompanyType(payByCompany.AccountTypeID);
                // Logs every input of the routing decision before either path runs, writing -1 for
                // the account type when no account loaded.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom,
                    $"VFMS check-in routing for reservation {pRes.ReservationID}: payByAccountID={paymentResp.PaymentResponsibilityID}, "
                    + $"payByAccountLoaded={payByCompany != null}, isForeign={payByCompany?.IsForeign ?? false}, "
                    + $"accountTypeID={payByCompany?.AccountTypeID ?? -1}, path={(advancePayment ? "AdvancePayment" : "StandardCheckIn")}");
                if (advancePayment)
                {
                    return await AdvanceCheckInRequest(pRes, payByCompany);
                }
                // The standard path gets a one-item list, so its batch behaviour applies to this
                // reservation alone.
                return await CheckInRequest(new List<SdhReservationModel> { pRes });
            }
            catch (Exception exc)
            {
                // Exceptions from loading the payment responsibility or the account end here as
                // false.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
                return false;
            }
        }

        /// <summary>
        /// Advance payment branch: books the reservation (or reuses the stored booking/receipt
        /// numbers) and then checks the guest in against that booking.
        /// Reference flow: 01 Reservation Booking &gt; 02/1 Check-In advance payment booking
        /// </summary>
        public static async Task<bool> AdvanceCheckInRequest(SdhReservationModel pRes, SdlAccountModel pAccount)
        {
            try
            {
                // Validation failures save an ESD error and return false; a null transaction list
                // or a zero total, further down, return false without saving one.
                if (pAccount == null)
                {
                    await SdlInterfaces.SaveEsdError("Tour operator account could not be loaded for advance payment check-in.", pRes.ReservationID);
                    return false;
                }

                if (pRes.Contacts?.Any(contact => string.IsNullOrWhiteSpace(contact.PassportNo)) == true)
                {
                    await SdlInterfaces.SaveEsdError("Guest document number (passport/ID) is required before check-in can be reported to VFMS", pRes.ReservationID);
                    return false;
                }

                string reference;
                // Same three-way group filter as CheckInRequest.
                if (pRes.GroupReservationFolio > 0 && pRes.ReservationID != pRes.GroupReservationFolio)
                {
                    reference = string.Format("WHERE SdTransactions.TransferedFrom_ReservationID = {0}", pRes.ReservationID);
                }
                else if (pRes.GroupReservationFolio > 0 && pRes.ReservationID == pRes.GroupReservationFolio)
                {
                    reference = string.Format("WHERE SdTransactions.TransferedFrom_ReservationID = {0} AND SdTransactions.ReservationID={1}", pRes.ReservationID, pRes.ReservationID);
                }
                else
                {
                    reference = string.Format("WHERE SdTransactions.ReservationID = {0}", pRes.ReservationID);
                }

                var resTrans = await SdhTransaction.LoadTransactions(reference, 0);
                if (resTrans == null)
                {
                    return false;
                }

                // Accommodation total built exactly as in CheckInRequest: uncancelled
                // accommodation lines plus uncancelled levies on accommodation lines.
                decimal accommAmount = new decimal();
                foreach (SdhTransactionModel trans in resTrans)
                {
                    if ((SdhProduct.IsAccommodation(trans.ProductID) && !trans.IsCancelled))
                    {
                        accommAmount += trans.Amount;
                    }
                    else if (trans.LevyID > 0 && !trans.IsCancelled)
                    {
                        var tempTransaction = resTrans.Find(transaction => trans.LevySource_TransactionID == transaction.TransactionID);
                        if (tempTransaction != null && SdhProduct.IsAccommodation(tempTransaction.ProductID))
                        {
                            accommAmount += trans.Amount;
                        }
                    }
                }

                if (accommAmount <= 0)
                {
                    return false;
                }

                // Other services: uncancelled non-accommodation lines plus levies whose source is
                // a non-accommodation line, e.g. a 40 dinner with a 4 levy gives 44. Here the
                // product ID must be positive before the product check.
                decimal otherServiceAmount = new decimal();
                foreach (SdhTransactionModel serviceTrans in resTrans)
                {
                    if (serviceTrans.IsCancelled)
                    {
                        continue;
                    }
                    if (serviceTrans.ProductID > 0 && SdhProduct.IsNonAccommodation(serviceTrans.ProductID))
                    {
                        otherServiceAmount += serviceTrans.Amount;
                    }
                    else if (serviceTrans.LevyID > 0)
                    {
                        var tempTransaction = resTrans.Find(transaction => serviceTrans.LevySource_TransactionID == transaction.TransactionID);
                        if (tempTransaction != null && tempTransaction.ProductID > 0 && SdhProduct.IsNonAccommodation(tempTransaction.ProductID))
                        {
                            otherServiceAmount += serviceTrans.Amount;
                        }
                    }
                }

                // Extras count only for a package rate. Rate name 1 defers to the custom rate's
                // package check; any other rate needs a cached package rate with at least one
                // product, so a rate missing from the cache has none.
                bool rateHasExtras;
                if (pRes.RateNameID == 1)
                {
                    rateHasExtras = await SdhCustomRate.IsCustomPackage(pRes.CustomRateID);
                }
                else
                {
                    var rateName = SdlCache.RateNames?.Find(rate => rate.RateNameID == pRes.RateNameID);
                    rateHasExtras = rateName != null && rateName.IsPackage && rateName.ProductIDs != null && rateName.ProductIDs.Count > 0;
                }
                // Other services are paid in advance only with package extras, e.g. accommodation
                // 900 and services 44 give amountToBePaid 944 with extras and 900 without.
                bool includeOtherService = rateHasExtras && otherServiceAmount > 0;
                double vfmsOtherServiceAmount = includeOtherService ? Convert.ToDouble(otherServiceAmount) : 0;

                // Same discount split as the standard path, except that a zero stay quantity gives
                // 0 rather than dividing.
                double totalDiscount = resTrans.Count > 0
                    ? resTrans.Where(transaction => transaction.ExpenseTypeID == (int)ProductSubTypes.Discount && !transaction.IsCancelled).Sum(transaction => Convert.ToDouble(transaction.Amount * -1)) : 0;
                var stayTrans = resTrans.Where(t => t.LevyID <= 0 && t.PaymentTypeID <= 0 && t.ExpenseTypeID <= 0).ToList();
                var quantity = stayTrans.Sum(t => t.Quantity);
                var accomQuantity = stayTrans.Where(t => t.ProductTypeType == ProductTypeTypes.room).Sum(tr => tr.Quantity);
                double accommDiscount = (totalDiscount > 0 && quantity > 0) ? (totalDiscount / quantity) * accomQuantity : 0;

                var currency = GetCurrency(SdlCache.ActiveVenue.CurrencyNumber);
                // The booking is referenced SB plus venue and reservation IDs and the check-in S
                // plus the same, the S form matching CheckInRequest. E.g. venue 12, reservation
                // 345 give SB12345 and S12345.
                string bookingReference = "SB" + SdlCache.ActiveVenue.VenueID.ToString() + pRes.ReservationID.ToString();
                string accommodationReference = "S" + SdlCache.ActiveVenue.VenueID.ToString() + pRes.ReservationID.ToString();
                // guestCount is 0 for a null contact list; it is sent both as the booking's guest
                // count and as the single room's occupancy.
                var guestCount = pRes.Contacts?.Count ?? 0;
                string roomName = SdhProduct.GetProductName(pRes.ProductID);

                // Nights count calendar dates only, so times of day are ignored, and a same-day or
                // reversed stay counts as one night. E.g. 900 accommodation and a 30 discount over
                // 3 nights give 300 and 10 per night.
                int nights = (pRes.DateDeparture.Date - pRes.DateArrival.Date).Days;
                if (nights <= 0)
                {
                    nights = 1;
                }
                double perNightAccommodation = Convert.ToDouble(accommAmount) / nights;
                double perNightDiscount = accommDiscount / nights;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom,
                    $"VFMS advance payment amounts for reservation {pRes.ReservationID}: accommAmount={accommAmount}, otherServiceAmount={otherServiceAmount}, "
                    + $"rateHasExtras={rateHasExtras}, includeOtherService={includeOtherService}, nights={nights}, "
                    + $"perNightAccommodation={perNightAccommodation}, amountToBePaid={Convert.ToDouble(accommAmount) + vfmsOtherServiceAmount}");

                // Guests are built the same way as in standard check-in and go into the step 02/1
                // request; the booking request itself carries only the guest count.
                var bookingGuests = new List<BookingGuest>();
                foreach (var contact in pRes.Contacts)
                {
                    bookingGuests.Add(new BookingGuest
                    {
                        country = await SdlCountry.GetCode(SdlCountry.getName(contact.CountryID), contact.CountryID, AlphaCode.ALPHA4),
                        documentName = DocumentName.PASSPORT.ToString(),
                        documentNo = contact.PassportNo,
                        fullName = contact.Firstname + " " + contact.Lastname
                    });
                }

                // A stored booking is looked up only when the model has no booking number; the
                // returned pair overwrites both fields on pRes, the receipt included.
                if (string.IsNullOrWhiteSpace(pRes.VFMSBookingNumber))
                {
                    (pRes.VFMSBookingNumber, pRes.VFMSReceiptNumber) = await SdlInterfaces.GetVFMSBooking(pRes.ReservationID);
                }
                string bookingNumber = pRes.VFMSBookingNumber;
                string receiptNumber = pRes.VFMSReceiptNumber;

                // Step 01 runs only when no booking number was found, so a reservation booked
                // earlier is checked in against that booking rather than booked again.
                if (string.IsNullOrWhiteSpace(bookingNumber))
                {
                    // Step 01 - book the reservation up front
                    string bookingContact = !string.IsNullOrWhiteSpace(pAccount.CellNo) ? pAccount.CellNo : pAccount.TelNo;

                    // The phone is the account's cell number, or its telephone number when the
                    // cell is blank. rooms holds one entry: the reservation's room at the
                    // per-night price with all guests. regNumber is sent only for accounts that
                    // are not foreign, and start and end dates carry no 120 ms shift.
                    var bookingRequest = new ReservationBookingRequest
                    {
                        bookingCompany = pAccount.Name,
                        email = pAccount.EmailAddress,
                        phoneNumber = bookingContact,
                        amountToBePaid = Convert.ToDouble(accommAmount) + vfmsOtherServiceAmount,
                        noOfGuest = guestCount,
                        currency = currency,
                        startDate = pRes.DateArrival.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                        endDate = pRes.DateDeparture.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                        rooms = new List<BookingRoom>
                        {
                            new BookingRoom
                            {
                                roomId = pRes.ProductID,
                                roomPrice = perNightAccommodation,
                                noOfGuestPerRoom = guestCount
                            }
                        },
                        customerType = 2,
                        salesCustomer = pAccount.Name,
                        regNumber = pAccount.IsForeign ? string.Empty : pAccount.VATRegNumber,
                        referenceNumber = bookingReference,
                        isIncludeInfrastructure = true,
                        isIncludeAccommodation = true,
                        isIncludeOtherService = includeOtherService,
                        isZraRegistered = !pAccount.IsForeign // foreign payers are not registered on VFMS
                    };

                    // BookReservation returns null on a matched error reply or an exception; that,
                    // or a reply without a booking number, fails here before anything is stored.
                    var bookingResponse = await BookReservation(bookingRequest);
                    if (bookingResponse?.booking == null || string.IsNullOrWhiteSpace(bookingResponse.booking.bookingNumber))
                    {
                        await SdlInterfaces.SaveEsdError("VFMS advance payment booking failed. The reservation could not be booked with the ZRA VFMS system.", pRes.ReservationID);
                        return false;
                    }

                    bookingNumber = bookingResponse.booking.bookingNumber;
                    receiptNumber = bookingResponse.receiptNumber;
                    // The new numbers are stored and copied onto pRes before step 02/1, so if that
                    // step fails, a later call with this same model skips step 01.
                    await SdlInterfaces.SetVFMSBooking(pRes.ReservationID, bookingNumber, receiptNumber);
                    pRes.VFMSBookingNumber = bookingNumber;
                    pRes.VFMSReceiptNumber = receiptNumber;
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "VFMS advance payment booked, bookingNumber=" + bookingNumber + ", receiptNumber=" + receiptNumber);
                }

                // Step 02/1 - check the guest in against the advance booking
                var accommodationBookingRequest = new AccommodationBookingRequest
                {
                    referenceNumber = accommodationReference,
                    roomId = pRes.ProductID,
                    roomName = roomName,
                    accomodationPrice = perNightAccommodation,
                    accomodationDiscount = perNightDiscount,
                    salesCurrency = currency,
                    checkInDate = pRes.DateArrival.AddMilliseconds(120).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                    checkOutDate = pRes.DateDeparture.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                    bookingNumber = bookingNumber,
                    receiptno = receiptNumber,
                    guest = bookingGuests
                };

                // Sends per-night price and discount, the check-out date, and the booking and
                // receipt numbers from step 01 or from storage; the check-in time gets the same
                // 120 ms shift as the standard path.
                var accommodationBookingResponse = await CheckInAdvancePaymentBooking(accommodationBookingRequest);
                // A reply counts only with a referenceNumber; otherwise an ESD error is saved, the
                // stage stays unchanged and any stored booking remains for the next attempt.
                if (accommodationBookingResponse == null || string.IsNullOrWhiteSpace(accommodationBookingResponse.referenceNumber))
                {
                    await SdlInterfaces.SaveEsdError("VFMS advance payment check-in failed. The guest could not be checked in against the advance booking.", pRes.ReservationID);
                    return false;
                }

                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "VFMS advance payment check-in accepted, referenceNumber=" + accommodationBookingResponse.referenceNumber);
                // On success the stage matches the standard path's, QueuedForTransactions.
                await SdlInterfaces.SetESDPostingStage(ESDPostingStage.QueuedForTransactions, pRes.ReservationID);
                return true;
            }
            catch (Exception exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
                return false;
            }
        }
        #endregion

        #region Error Management API

        /// <summary>
        /// References:
        /// Save Errors
        /// </summary>
        /// <param name="pRequest"></param>
        /// <returns></returns>
        public static async Task<ErrorSaveResponse> SaveErrorCorrection(ErrorSaveRequest pRequest)
        {
            try
            {
                // The error-management endpoints sit under the base address without the /api
                // segment the other calls use.
                var requestInterface = new RequestInterface()
                {
                    RequestType = "ERROR_SAVE",
                    IntegrationID = SdlCache.Interfaces.AccommodationID,
                    TokenID = SdlCache.Interfaces.AccommodationToken,
                    URL = mURL + "/error-management/new"
                };
                HttpStatusCode statusCode;
                var result = DoRequest(pRequest, requestInterface, out statusCode);
                if (result.ToLower().Contains("missing or null") || result.ToLower().Contains("not found") || result.Contains("not Empty"))
                {
                    var errorMessage = (string)JObject.Parse(result)["statusMessage"];
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, errorMessage);
                    return null;
                }
                else
                {
                    // Any reply without a matched phrase is parsed and returned to the caller as
                    // is.
                    return JObject.Parse(result).ToObject<ErrorSaveResponse>();
                }
            }
            catch (Exception exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
                return null;
            }
        }

        /// <summary>
        /// References:
        /// Get error Management
        /// </summary>
        /// <param name="pRequest"></param>
        /// <returns></returns>
        public static async Task<ErrorsManagementResponse> GetErrorCorrections(ErrorsManagementRequest pRequest)
        {
            try
            {
                // Sent as a POST like every other call here, with the filter in the JSON body.
                var requestInterface = new RequestInterface()
                {
                    RequestType = "ERRORS_MANAGEMENTS",
                    IntegrationID = SdlCache.Interfaces.AccommodationID,
                    TokenID = SdlCache.Interfaces.AccommodationToken,
                    URL = mURL + "/error-management/errors/"
                };
                HttpStatusCode statusCode;
                var result = DoRequest(pRequest, requestInterface, out statusCode);
                if (result.ToLower().Contains("missing or null") || result.ToLower().Contains("not found") || result.Contains("not Empty"))
                {
                    var errorMessage = (string)JObject.Parse(result)["statusMessage"];
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, errorMessage);
                    return null;
                }
                else
                {
                    return JObject.Parse(result).ToObject<ErrorsManagementResponse>();
                }
            }
            catch (Exception exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
                return null;
            }
        }
        #endregion


        /// <summary>
        /// Sends one JSON POST and returns the raw reply text, reporting the HTTP status through
        /// pCode. pCode starts at 0, so it has a value when nothing is sent or the call throws, and
        /// in the throw case the text is empty. Missing credentials return a fixed JSON reply whose
        /// statusMessage contains not Empty, which every caller's phrase check catches.
        /// </summary>
        public static string DoRequest(object pData, RequestInterface pReq, out HttpStatusCode pCode)
        {
            string result = string.Empty;
            pCode = 0;
            if (string.IsNullOrWhiteSpace(pReq.IntegrationID) || string.IsNullOrWhiteSpace(pReq.TokenID))
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "VFMS request to " + pReq.URL + " aborted: vfms-intergration-id or vfms-token-id is not configured for this venue.");
                return "{\"statusCode\":\"5000\",\"statusMessage\":\"vfms-intergration-id/vfms-token-id must not Empty - VFMS ESD interface is not configured for this venue\"}";
            }
            try
            {
                // The body is pData as converted by SdlCache.ConvertJsonToString, and the request
                // type, integration ID and token travel as the three headers below.
                var request = new Utils.WebRequests.RequestStruct
                {
                    URL = pReq.URL,
                    Data = SdlCache.ConvertJsonToString(pData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.Custom,
                    ExtraHeaders = new List<Utils.WebRequests.ExtraHeader>()
                    {
                        new Utils.WebRequests.ExtraHeader("vfms-request-type", pReq.RequestType),
                        new Utils.WebRequests.ExtraHeader("vfms-intergration-id", pReq.IntegrationID.ToString()),
                        new Utils.WebRequests.ExtraHeader("vfms-token-id", pReq.TokenID.ToString())
                    }
                };
                HttpStatusCode code;
                // The helper's reply is passed back unchanged; judging success or failure is left
                // to each caller.
                result = Utils.WebRequests.DoWebRequest(request, out code);
                pCode = code;
            }
            catch (Exception exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
            }
            return result;
        }

        /// <summary>
        /// Guest entry of the standard check-in body, one per reservation contact; also the element
        /// type of AccommodationResponse.guest.
        /// </summary>
        public class Guest
        {
            public string country { get; set; }
            public string documentName { get; set; }
            public string documentNo { get; set; }
            public string fullName { get; set; }
        }

        /// <summary>
        /// Body of the standard check-in. accommodationPrice is the whole stay's total, and
        /// tourRegNo and costOptions are blank unless the paying company qualifies as a tour
        /// operator.
        /// </summary>
        public class AccommodationData
        {
            public double accommodationDiscount { get; set; }
            public double accommodationPrice { get; set; }
            public string checkInDate { get; set; }
            public string currency { get; set; }
            public List<Guest> guest { get; set; }
            public int roomId { get; set; }
            public string referenceNumber { get; set; }
            public string paymentPackage { get; set; }
            public string roomName { get; set; }
            public string accommodationSource { get; set; }
            public string tourRegNo { get; set; }
            public string costOptions { get; set; }
        }

        /// <summary>
        /// Parsed from an accepted check-in reply; CheckInRequest reads only responseNumber, for
        /// its log entry.
        /// </summary>
        public class AccommodationResponse
        {
            public string paymentPackage { get; set; }
            public List<Guest> guest { get; set; }
            public int roomId { get; set; }
            public string roomName { get; set; }
            public double accommodationPrice { get; set; }
            public double accommodationDiscount { get; set; }
            public string referenceNumber { get; set; }
            public string responseNumber { get; set; }
            public int businessUnitId { get; set; }
            public int recordedBy { get; set; }
            public string recordedAt { get; set; }
            public string checkInDate { get; set; }
            public string accommodationSource { get; set; }
            public string tourRegNo { get; set; }
            public string costOptions { get; set; }
            public string tourName { get; set; }
            public string currency { get; set; }
        }

        /// <summary>
        /// Check-out body: the venue currency plus one document number per contact.
        /// </summary>
        public class CheckOutData
        {
            public string currency { get; set; }
            public List<documentNumberList> documentNumberList { get; set; }
        }

        /// <summary>
        /// Element type of CheckOutData's list, holding one contact's document number.
        /// </summary>
        public class documentNumberList
        {
            public string documentNumber { get; set; }
        }

        /// <summary>
        /// Per-call settings for DoRequest: the request-type header, the credential pair and the
        /// full URL.
        /// </summary>
        public class RequestInterface
        {
            public string RequestType { get; set; }
            public string IntegrationID { get; set; }
            public string TokenID { get; set; }
            public string URL { get; set; }
        }

        /// <summary>
        /// One service line: price is the line amount with its levies folded in, and discount is
        /// the line's unit share of the unsent discount.
        /// </summary>
        public class ServiceItem
        {
            public double discount { get; set; }
            public string itemName { get; set; }
            public decimal price { get; set; }
            public int quantity { get; set; }
        }

        /// <summary>
        /// One posted service carrying a single ServiceItem; referenceNumber is the transaction ID
        /// that HotelServices uses to fold levies in and to mark the line exported.
        /// </summary>
        public class HotelService
        {
            public string currency { get; set; }
            public string documentNumber { get; set; }
            public int referenceNumber { get; set; }
            public List<ServiceItem> service { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// Parsed from an accepted service reply; HotelServices reads only responseNumber, for its
        /// log entry.
        /// </summary>
        public class HotelServiceResponse
        {
            public string documentNumber { get; set; }
            public List<ServiceItem> service { get; set; }
            public int businessUnitId { get; set; }
            public string referenceNumber { get; set; }
            public string responseNumber { get; set; }
            public int recordedBy { get; set; }
            public string recordedAt { get; set; }
            public double tax { get; set; }
            public double taxExclusive { get; set; }
            public double salesAmount { get; set; }
            public string receiptNumber { get; set; }
            public string type { get; set; }
            public string currency { get; set; }
        }

        /// <summary>
        /// GetCurrency sends these names as text, so the euro goes out as EURO.
        /// </summary>
        public enum Currency
        {
            USD,
            TZS,
            EURO
        }

        /// <summary>
        /// Guest-accommodation / guest-profile document names (VFMS KYG.DOCUMENT_NAME).
        /// </summary>
        public enum DocumentName
        {
            ZANID,    // Zanzibar Special ID
            NIDA,     // National ID
            PASSPORT  // Passport
        }
        #region Guest Accommodation API - Models

        /// <summary>
        /// Endpoint: POST https://gateway.zanrevenue.org/vfms/api/guest/accommodation/ (vfms-request-type: ACCOMMODATION_ADD_GUEST)
        /// </summary>
        public class GuestAccommodationRequest
        {
            public string arrivalDate { get; set; }   // YYYY-MM-DD
            public string country { get; set; }       // ISO alpha-4
            public string documentName { get; set; }  // DocumentName enum name
            public string documentNo { get; set; }
            /// <summary>
            /// Document number of another guest on the same reservation, as picked by AddGuest;
            /// null when the guest has no companion on record.
            /// </summary>
            public string firstGuestDocument { get; set; }
            public string fullName { get; set; }
            /// <summary>
            /// G-prefixed reference built by AddGuest from venue, reservation and contact IDs.
            /// </summary>
            public string referenceNumber { get; set; }
        }

        /// <summary>
        /// Parsed reply of the add-guest call, handed back to the caller unchanged.
        /// </summary>
        public class GuestAccommodationResponse
        {
            public string arrivalDate { get; set; }
            public string country { get; set; }
            public string documentName { get; set; }
            public string documentNo { get; set; }
            public string firstGuestDocument { get; set; }
            public string fullName { get; set; }
            public string referenceNumber { get; set; }
            public string responseNumber { get; set; }
            public int businessUnitId { get; set; }
            public int recordedBy { get; set; }
            public string recordedAt { get; set; }
        }

        /// <summary>
        /// Endpoint: POST https://gateway.zanrevenue.org/vfms/api/guest/changeProfile/ (vfms-request-type: GUEST_PROFILE)
        /// </summary>
        public class GuestProfileRequest
        {
            /// <summary>
            /// Mandatory only while the travel document number is being corrected/changed.
            /// </summary>
            public string oldDocumentNo { get; set; }
            /// <summary>
            /// Taken from the new contact, while oldDocumentNo comes from the old one.
            /// </summary>
            public string newDocumentNo { get; set; }
            public string fullName { get; set; }
            public string documentName { get; set; }  // DocumentName enum name
            public string country { get; set; }        // ISO alpha-4
            /// <summary>
            /// Built in the same format AddGuest sends for the same contact.
            /// </summary>
            public string referenceNumber { get; set; }
        }

        /// <summary>
        /// Parsed reply of the profile-change call, handed back to the caller unchanged.
        /// </summary>
        public class GuestProfileResponse
        {
            public string oldDocumentNo { get; set; }
            public string newDocumentNo { get; set; }
            public string fullName { get; set; }
            public string documentName { get; set; }
            public string country { get; set; }
            public string referenceNumber { get; set; }
            public string responseNumber { get; set; }
            public string checkInDate { get; set; }
        }

        #endregion

        #region Advance Payment - Reservation Booking API - Models

        /// <summary>
        /// The booking's only room: AdvanceCheckInRequest sends the reservation's room at the
        /// per-night price with all guests in it.
        /// </summary>
        public class BookingRoom
        {
            public int roomId { get; set; }
            public double roomPrice { get; set; }
            public int noOfGuestPerRoom { get; set; }
        }

        public class BookingSalesItem
        {
            public int itemsId { get; set; }
            public bool isTaxable { get; set; }
            public double price { get; set; }
            public double quantity { get; set; }
            public double discount { get; set; }
        }

        /// <summary>
        /// Booking details of a reply; its bookingNumber is the value stored and sent at step 02/1.
        /// </summary>
        public class BookingInfo
        {
            public int bookingId { get; set; }
            public string bookingCompany { get; set; }
            public string bookingNumber { get; set; }
            public double amountLeft { get; set; }
        }

        /// <summary>
        /// Endpoint: https://gateway.zanrevenue.org/vfms/api/reservation/booking/
        /// </summary>
        public class ReservationBookingRequest
        {
            public string bookingCompany { get; set; }
            public int customerType { get; set; } = 2; // 2 - Walk-In Customer
            public string email { get; set; }
            public string phoneNumber { get; set; }
            /// <summary>
            /// Accommodation total, plus other services only when the rate has package extras.
            /// </summary>
            public double amountToBePaid { get; set; }
            public int noOfGuest { get; set; }
            public string currency { get; set; }
            public string startDate { get; set; } // yyyy-MM-dd'T'HH:mm:ss.SSSZ
            public string endDate { get; set; }   // yyyy-MM-dd'T'HH:mm:ss.SSSZ
            public List<BookingRoom> rooms { get; set; }
            public string salesCustomer { get; set; }
            public string regNumber { get; set; }
            public string referenceNumber { get; set; }
            public bool isIncludeInfrastructure { get; set; }
            public bool isIncludeAccommodation { get; set; }
            public bool isIncludeOtherService { get; set; }
            public bool isZraRegistered { get; set; }
        }

        /// <summary>
        /// Reply of step 01; receiptNumber and booking.bookingNumber are stored for step 02/1.
        /// </summary>
        public class ReservationBookingResponse
        {
            public string salesCustomer { get; set; }
            public string salesCurrency { get; set; }
            public List<BookingSalesItem> bookingSalesItems { get; set; }
            public double receiptAmount { get; set; }
            public string receiptNumber { get; set; }
            public double taxExclusive { get; set; }
            public double taxAmount { get; set; }
            public string issueDate { get; set; }
            public string referenceNumber { get; set; }
            public string regNumber { get; set; }
            public BookingInfo booking { get; set; }
        }

        #endregion

        #region Advance Payment - Guest Accommodation API (Check-In/Check-Out advance payment) - Models

        /// <summary>
        /// Guest entry for step 02/1, filled the same way as Guest.
        /// </summary>
        public class BookingGuest
        {
            public string documentNo { get; set; }
            public string documentName { get; set; }
            public string country { get; set; }
            public string fullName { get; set; }
        }

        /// <summary>
        /// Endpoint: https://gateway.zanrevenue.org/vfms/api/accommodation/booking/
        /// </summary>
        public class AccommodationBookingRequest
        {
            public string referenceNumber { get; set; }
            public int roomId { get; set; }
            public string roomName { get; set; }
            /// <summary>
            /// Per-night values, unlike AccommodationData.accommodationPrice, which carries the
            /// whole stay.
            /// </summary>
            public double accomodationPrice { get; set; }
            public double accomodationDiscount { get; set; }
            public string salesCurrency { get; set; }
            public string checkInDate { get; set; }  // yyyy-MM-dd'T'HH:mm:ss.SSSZ
            public string checkOutDate { get; set; }
            public string bookingNumber { get; set; }
            /// <summary>
            /// Receipt number from step 01 or from storage; it is sent even when blank.
            /// </summary>
            public string receiptno { get; set; }
            public List<BookingGuest> guest { get; set; }
        }

        /// <summary>
        /// Only referenceNumber is checked: a blank one makes the advance check-in fail.
        /// </summary>
        public class AccommodationBookingResponse
        {
            public string issueDate { get; set; }
            public string salesCurrency { get; set; }
            public string salesCustomer { get; set; }
            public double accommodationPrice { get; set; }
            public double accommodationDiscount { get; set; }
            public BookingInfo booking { get; set; }
            public List<BookingGuest> guest { get; set; }
            public string referenceNumber { get; set; }
        }

        #endregion

        #region Error Management API - Models

        /// <summary>
        /// Endpoint: POST https://gateway.zanrevenue.org/vfms/error-management/new
        /// </summary>
        public class ErrorSaveRequest
        {
            /// <summary>
            /// Field names here are snake_case, unlike the camelCase fields of the other models.
            /// </summary>
            public string b_unit_name { get; set; }
            public string email { get; set; }
            public string new_receipt_number { get; set; }
            public string old_receipt_number { get; set; }
            public string phone_no { get; set; }
            public string reasons { get; set; }
            public long unitId { get; set; }
            public string zrb_number { get; set; }
        }

        /// <summary>
        /// Error-save reply, returned by SaveErrorCorrection to its caller.
        /// </summary>
        public class ErrorSaveResponse
        {
            public string status { get; set; }
            public string statusMessage { get; set; }
            public string message { get; set; }
        }

        /// <summary>
        /// Endpoint: https://gateway.zanrevenue.org/vfms/error-management/errors/
        /// </summary>
        public class ErrorsManagementRequest
        {
            public string startDate { get; set; }
            public string endDate { get; set; }
            public string status { get; set; }
            /// <summary>
            /// A list, so several unit IDs can be filtered in one request.
            /// </summary>
            public List<long> unitId { get; set; }
        }

        public class ErrorListItem
        {
            public int id_error_taxpayer { get; set; }
            public string old_receipt_number { get; set; }
            public string new_receipt_number { get; set; }
            public string reasons { get; set; }
            public string zrb_number { get; set; }
            public string b_unit_name { get; set; }
            public long unitId { get; set; }
            public string status { get; set; }
            public string created_at { get; set; }
            public string review_date { get; set; }
            public string email { get; set; }
            public string phone_no { get; set; }
        }

        public class ErrorsManagementResponse
        {
            public int approved { get; set; }
            public int notVerified { get; set; }
            public int totalItems { get; set; }
            public int rejected { get; set; }
            public List<ErrorListItem> errorList { get; set; }
        }

        #endregion

        /// <summary>
        /// Copies the category's product type, name and description into a new entry with
        /// CategoryType 0 and saves it as a one-item list; the result mirrors what SaveCategories
        /// returns.
        /// </summary>
        public static async Task<bool> AddCategoryToLinkTable(ESDCategory pCategory)
        {
            try
            {
                List<ESDCategory> categoryList = new List<ESDCategory>();
                ESDCategory tempCategory = new ESDCategory() { ProductTypeID = pCategory.ProductTypeID, CategoryDescription = pCategory.CategoryDescription, CategoryName = pCategory.CategoryName, CategoryType = 0 };
                categoryList.Add(tempCategory);
                var tempID = await SdlInterfaces.SaveCategories(categoryList);
                if (tempID == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Custom, "", exc);
            }
            return true;
        }

        /// <summary>
        /// Maps the venue's numeric currency code to the name sent to VFMS: 840 gives USD, 978 EURO
        /// and 834 TZS. Any other code, 0 included, also gives USD.
        /// </summary>
        public static string GetCurrency(int pCurrencyCode)
        {
            switch (pCurrencyCode)
            {
                case 840:
                    return Currency.USD.ToString();
                case 978:
                    return Currency.EURO.ToString();
                case 834:
                    return Currency.TZS.ToString();
            }
            return Currency.USD.ToString();
        }
    }
}
