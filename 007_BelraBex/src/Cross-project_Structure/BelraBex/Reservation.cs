/*
 * Creates, charges, converts and exports accommodation reservations, and keeps their stored rate
 * and card-charge figures in line with posted transactions. CreateNewReservation builds one
 * reservation per selected room and saves the master product's room first, so later rooms can use
 * its ID as their group folio; it then charges transactions and sends new-reservation
 * correspondence. SaveWizardReservationTrans does the correspondence and charging for a
 * reservation that is already saved. ConvertToWaitlist copies a reservation or a whole group into
 * a waitlist quote and then cancels the originals, children before the master. SetCRSRateDetails
 * rebuilds per-day prices from posted transactions and writes them back through
 * saveCRSRateDetails, while the two VCC methods run direct SQL updates on the charged card amount.
 */
using Infrastructure.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CustomLogger = Logging.CustomLogger;
using DatabaseHandler = DatabaseHandlers.DatabaseHandler;
using IDatabase = DatabaseHandlers.DatabaseInterface.IDatabase;
using Methods = Infrastructure.Common.Utilities.Methods;
using Structs = Infrastructure.Common.Structs;
using Models = Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhReservation
    {
        #region Reservation Save / Export Fan-out

        /// <summary>
        /// Pushes a saved reservation to every configured external target
        /// (Zan Gateway and/or Kinesis):
        ///   - Zan (ESDDeviceID = 6) → ZanGatewayInterface.PushBookings
        ///   - Kinesis (CRMProvider > 0) → KinesisService.UploadKinesisPayloadAsync
        /// A Zan failure does not prevent the Kinesis push.
        /// </summary>
        private static async Task pushSavedReservationExternally(
            Infrastructure.Common.Models.SdhReservationModel pModel,
            bool pIsNewReservation)
        {
            // Zan Gateway path.
            if (SdlCache.Interfaces.ESDDeviceID == 6)
            {
                // Zan failures are caught and logged as warnings here, so the Kinesis block below
                // still runs and the caller never sees them.
                try
                {
                    // The single saved model is wrapped in a one-item list, and pIsNewReservation
                    // is passed through unchanged.
                    var zanResponse = await ZanGatewayInterface.PushBookings(
                        new System.Collections.Generic.List<Infrastructure.Common.Models.SdhReservationModel> { pModel },
                        pIsNewReservation);
                    // A null response and a response whose Ok is false are handled the same way: a
                    // warning is logged with no exception attached.
                    if (zanResponse == null || !zanResponse.Ok)
                    {
                        Logging.CustomLogger.CreateLog(
                            SdlCache.ActiveVenue.VenueID,
                            Infrastructure.Common.Enums.LordaliaLogType.Warning,
                            "Zan Gateway PushBookings failed during reservation save; continuing independently.");
                    }
                }
                catch (Exception zanPushException)
                {
                    // The exception is attached to the log together with the reservation number,
                    // so a failed push can be traced to its booking.
                    Logging.CustomLogger.CreateLog(
                        SdlCache.ActiveVenue.VenueID,
                        Infrastructure.Common.Enums.LordaliaLogType.Warning,
                        "Zan Gateway PushBookings threw during reservation save for reservation #"
                        + pModel.ReservationID + "; continuing independently.",
                        zanPushException);
                }
            }

            // Kinesis push; failures are ignored.
            if (SdlCache.Interfaces.CRMProvider > 0)
            {
                // Any exception thrown while the service is built or the upload is started is
                // swallowed without logging.
                try
                {
                    BelraBex.Interfaces.KinesisService kinesisService =
                        new BelraBex.Interfaces.KinesisService();

                    // The returned task is not awaited, so this method can finish before the
                    // upload does, and a failure carried by that task does not reach the catch
                    // below.
                    kinesisService.UploadKinesisPayloadAsync(pModel);

                }
                catch
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds and saves one reservation per selected room, handling the room of
        /// pMasterProductID first; in a multi-room booking, the ID of that first saved room becomes
        /// the group folio of every later room. The returned response carries the first room's
        /// reservation ID, or -1 when that room was not saved.
        /// </summary>
        public static async Task<Structs.ResponseStruct> CreateNewReservation(
              Structs.NewReservationWizardDetails pResDetails
            , int pMasterProductID
            , string pActiveTerminalID)
        {
            // Holds the first room's reservation ID once it is saved. Until then it stays -1,
            // which is also the GroupReservationFolio the first room is saved with.
            var mainReservationID = -1;
            bool retVal = true;
            // This is declared outside the loop, so after the loop ends it still holds the last
            // room's model, which the group correspondence check reads.
            Models.SdhReservationModel reservation = null;
            // This is cached across iterations, so the shared group contact (ID 1) is loaded at
            // most once per call.
            Models.SdlContactModel defaultContact = null;

            Structs.ResponseStruct response = new Structs.ResponseStruct
            {
                ID = -1,
                Result = false,
                CaptionText = "",
                MessageText = ""
            };

            // Sorting descending on a boolean puts rooms whose ProductID equals pMasterProductID
            // first, and the stable sort keeps the other rooms in their order. Example: products
            // 3, 7, 5 with master 7 become 7, 3, 5.
            var rooms = pResDetails.SelectedRooms
                .OrderByDescending(p => p.ProductID == pMasterProductID).ToList();

            // i == 0 marks the master room throughout the loop: only that room sets
            // mainReservationID and gets warning validation in a multi-room save.
            for (var i = 0; i < rooms.Count; i++)
            {
                var room = rooms[i];
                // Each pass starts from a fresh model with an empty contact list. Convert.ToInt16
                // throws if an occupant count cannot fit in a 16-bit integer.
                reservation = new Models.SdhReservationModel(SdlCache.ActiveVenue.VenueID)
                {
                    Contacts = new List<Models.SdlContactModel>(),
                    ProductID = room.ProductID,
                    DateArrival = pResDetails.StartDate,
                    DateDeparture = pResDetails.EndDate,
                    Adults = Convert.ToInt16(room.Adults),
                    Child1 = Convert.ToInt16(room.Child1),
                    Child2 = Convert.ToInt16(room.Child2),
                    Child3 = Convert.ToInt16(room.Child3),
                };

                //Times
                if (SdhProduct.IsAccommodation(room.ProductID)) // InAccomodation
                {
                    // Accommodation products start from the venue's default arrival and departure
                    // times, which fill both the expected times and the booked times.
                    reservation.ETA = SdlCache.ActiveVenue.TimeArrive;
                    reservation.ETD = SdlCache.ActiveVenue.TimeDepart;
                    reservation.StartTime = SdlCache.ActiveVenue.TimeArrive;
                    reservation.EndTime = SdlCache.ActiveVenue.TimeDepart;

                    // Unless the booking is 24-hour, the wizard's own start and end times replace
                    // those defaults in all four fields.
                    if (!pResDetails.Is24Hours)
                    {
                        reservation.ETA = reservation.StartTime = pResDetails.StartTime;
                        reservation.ETD = reservation.EndTime = pResDetails.EndTime;
                    }
                }
                else // OutAccommodation
                {
                    // Other products use the venue's CMS times and ignore the wizard times and the
                    // 24-hour flag.
                    reservation.ETA = SdlCache.ActiveVenue.CMSTimeArrive;
                    reservation.ETD = SdlCache.ActiveVenue.CMSTimeDepart;
                    reservation.StartTime = SdlCache.ActiveVenue.CMSTimeArrive;
                    reservation.EndTime = SdlCache.ActiveVenue.CMSTimeDepart;
                }

                reservation.Is24Hours = pResDetails.Is24Hours;
                reservation.GroupName = pResDetails.GroupName;

                //Core reservation data
                reservation.AgentAsked = true;
                // Account and PayByAccount are dereferenced directly; their IDs become the
                // reservation's other account and its agent.
                reservation.OtherAccID = pResDetails.Account.mAccountID;
                reservation.UserID = pResDetails.ActiveUserID;
                reservation.ResponsibleUserID = pResDetails.ActiveUserID;
                reservation.AgentID = pResDetails.PayByAccount.mAccountID;

                // A custom rate takes precedence: the reservation gets RateNameID 1 together with
                // the custom rate ID. Otherwise the custom rate is set to -1 and the wizard's rate
                // name is used.
                if (pResDetails.CustomRateNameID > 0)
                {
                    reservation.RateNameID = 1;
                    reservation.CustomRateID = pResDetails.CustomRateNameID;
                }
                else
                {
                    reservation.CustomRateID = -1;
                    reservation.RateNameID = pResDetails.RateNameID;
                }
                reservation.ChargeMaster = pResDetails.ChargedMaster;

                // The flag is inverted, so NoLongStay true means the long-stay rule is not forced.
                reservation.ForceLongStayRule = !pResDetails.NoLongStay;
                // Every room is given the same incoming ReservationID before it is saved.
                reservation.ReservationID = pResDetails.ReservationID;

                // The contact is chosen according to whether the booking has several rooms and
                // whether the venue has SingleGroupContact set.
                if (pResDetails.SelectedRooms.Count > 1)
                {
                    Models.SdlContactModel groupResContact;

                    // Only the first room of a multi-room booking, before mainReservationID is
                    // set, gets the wizard's own contact, and only when that contact ID is above
                    // 1. If the first room fails to save, mainReservationID stays -1 and the next
                    // room also takes this branch.
                    if (!SdlCache.ActiveVenue.SingleGroupContact && mainReservationID <= 0 && pResDetails.ContactID > 1)
                        groupResContact = await SdlContact.Load(pResDetails.ContactID);

                    else if (!SdlCache.ActiveVenue.SingleGroupContact)
                    {
                        // The remaining rooms each get a new contact (ContactID -1) named after
                        // the group. It is saved before use, so the reservation receives the ID
                        // that the save returns.
                        groupResContact = new Models.SdlContactModel(SdlCache.ActiveVenue.VenueID) { ContactID = -1, Lastname = pResDetails.GroupName };
                        groupResContact = await SdlContact.Save(
                            groupResContact
                            , pResDetails.ActiveUserID
                            , null
                            , null);
                    }
                    else
                    {
                        // With SingleGroupContact on, every room shares contact 1, which is loaded
                        // the first time it is needed and then reused.
                        if (defaultContact == null)
                            defaultContact = await SdlContact.Load(1);

                        groupResContact = defaultContact;
                    }

                    // The chosen contact becomes both the reservation's main contact and the only
                    // entry in its contact list.
                    reservation.ContactID = groupResContact.ContactID;
                    reservation.Contacts.Add(groupResContact);
                }
                else
                {
                    // A single-room booking always loads the wizard's contact, with no check on
                    // its ID.
                    var reservationContact = await SdlContact.Load(pResDetails.ContactID);
                    reservation.ContactID = reservationContact.ContactID;
                    reservation.Contacts.Add(reservationContact);
                }

                reservation.BookedByContactID = pResDetails.BookedByContactID;
                reservation.PaymentContactID = pResDetails.PayByContactID;

                // Each contact's comment is appended to the remarks on its own line, headed by the
                // contact's display name.
                if (reservation.Contacts != null)
                {
                    var remarks = reservation.Remarks;

                    foreach (var contact in reservation.Contacts)
                    {
                        //Don't include contact no comments
                        if (contact.Comment.Trim().Length > 0)
                        {
                            var displayName = SdlContact.ContactDisplayName(contact);

                            // A contact whose display name already appears anywhere in the remarks
                            // is skipped, so the same comment is not added twice. Example: remarks
                            // "Late arrival" and contact "Group A" with comment "VIP" become "Late
                            // arrival\r\nGroup A VIP".
                            if (!remarks.Contains(displayName))
                            {
                                remarks += "\r\n" + displayName + " " + contact.Comment;
                            }
                        }
                    }

                    reservation.Remarks = remarks;
                }

                // This is set before saving, so rooms after the first point at the master, while
                // the first room is saved with -1. Example: if the master is saved as 501, rooms
                // two and three are saved with folio 501.
                reservation.GroupReservationFolio = mainReservationID;
                // Warnings are validated only for the first room of a multi-room booking; later
                // rooms and single-room bookings are saved without that check.
                var saveResult = await SaveMasterRoom(reservation
                            , pResDetails.ActiveUserID
                            , (pResDetails.SelectedRooms.Count > 1 && i == 0) ? true : false //validateWarnings
                            , null
                            , null);

                // retVal reflects only the latest room's save, because each pass overwrites the
                // earlier result.
                if (saveResult.Saved)
                {
                    // The master's ID is read from the model's ReservationID after the save. Later
                    // rooms use it as their folio, and group charging and the reload after the
                    // loop use it too.
                    if (i == 0)
                        mainReservationID = reservation.ReservationID;
                    retVal = true;
                }
                else
                    retVal = false;


                // Charging runs when this room saved, and also when this room failed but the
                // master had already saved.
                if (retVal || mainReservationID > 0)
                {
                    // With ForceTaxSelection on, the loop charges no transactions and sends no
                    // correspondence.
                    if (!SdlCache.ActiveVenue.ForceTaxSelection)
                    {
                        // The message is set before the automation check, so it stays set even
                        // when AutomateTransactions does not return Yes.
                        response.MessageText = "Transactions charged.";

                        if (await SdlVenueInfo.AutomateTransactions(reservation) == Enums.AutomateTransConsts.Yes)
                        {
                            // In a multi-room booking the whole group is charged by master ID on
                            // every pass that reaches this point, once per room rather than once
                            // per booking.
                            if (pResDetails.SelectedRooms.Count > 1)
                            {
                                await new SdhTransactionGenerate(pActiveTerminalID)
                                    .ChargeGroupReservations(mainReservationID
                                    , reservation.ChargeMaster
                                    , pResDetails.ActiveUserID
                                    , reservation.DateArrival);
                            }
                            else
                            {
                                // A single room is charged directly from its model, using its own
                                // rate name and the wizard's NoLongStay flag.
                                await new SdhTransactionGenerate(pActiveTerminalID)
                                    .ChargeReservation(reservation
                                    , true
                                    , reservation.RateNameID
                                    , pResDetails.ActiveUserID
                                    , false
                                    , true
                                    , pResDetails.NoLongStay);
                            }

                            // Deposit values are recalculated after charging, and the returned
                            // model replaces reservation both for the send test below and for the
                            // check after the loop.
                            reservation = await CalculateAndSaveNewReserDepositValues(reservation, false);

                            //IF NOT A GROUP RESERVATION - SEND IT NOW - OTHERWISE WAIT FOR ALL TO FINISH
                            if (reservation.GroupReservationFolio <= 0 || (reservation.GroupReservationFolio > 0 && !reservation.ChargeMaster))
                            {
                                //Don't fail if the automated correspondence fails, just log it
                                try
                                {
                                    // The send decision uses the folio as it stands on the model
                                    // after saving and recalculation, so a charge-master group
                                    // room waits until after the loop.
                                    AutomateWebCorrespondence.DoAutomatedCorrespondence(
                                        pAutomatedType: Enums.AutomatedCorrespondenceType.NewReservation
                                        , pOldRes: null
                                        , pNewRes: reservation
                                        , pTrans: null
                                        , pDoNewCreatedRes: true);
                                }
                                catch (Exception ex)
                                {
                                    // Failures are logged under the Crs log type with an empty
                                    // message and do not stop the remaining rooms.
                                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                                                    , Enums.LordaliaLogType.Crs
                                                    , string.Empty
                                                    , ex);
                                }
                            }
                        }
                    }
                }

            } //Next Room - multi-room

            //AFTER charging transactions, reload any group payment transactions and recalculate deposit values.
            //Automated correspondence messages only get sent after group transactions have been charged.
            if (reservation.GroupReservationFolio > 0 && reservation.ChargeMaster)
            {
                // The master is reloaded by mainReservationID, so its deposit figures and its
                // single new-reservation message use the stored group rather than the last room's
                // model.
                var groupReservation = await Load(mainReservationID);
                groupReservation = await CalculateAndSaveNewReserDepositValues(groupReservation, false);

                try
                {
                    AutomateWebCorrespondence.DoAutomatedCorrespondence(
                        pAutomatedType: Enums.AutomatedCorrespondenceType.NewReservation
                        , pOldRes: null
                        , pNewRes: groupReservation
                        , pTrans: null
                        , pDoNewCreatedRes: true);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                                    , Enums.LordaliaLogType.Crs
                                    , string.Empty
                                    , ex);
                }
            }

            // Only the ID is filled in from the work above, and a non-positive ID is normalised to
            // -1.
            response.ID = mainReservationID > 0 ? mainReservationID : -1;

            return response;
        }

        /// <summary>
        /// Sends the new-reservation correspondence for an already saved reservation, then charges
        /// it when the venue automates transactions. Returns true only when charging ran without an
        /// exception; any other outcome, including a failed Load, is logged and gives false.
        /// </summary>
        public static async Task<bool> SaveWizardReservationTrans(
            int pResID
            , string pActiveTerminalID
            , Infrastructure.Common.Structs.NewReservationWizardDetails pResDetails)
        {
            try
            {
                var reservation = await Load(pResID);

                //Send the Initial New Reservation emails
                try
                {
                    // Unlike CreateNewReservation, this sends the correspondence before
                    // transactions are charged, so the message does not wait for the charges.
                    AutomateWebCorrespondence.DoAutomatedCorrespondence(
                        pAutomatedType: Enums.AutomatedCorrespondenceType.NewReservation
                        , pOldRes: null
                        , pNewRes: reservation
                        , pTrans: null
                        , pDoNewCreatedRes: true);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                                    , Enums.LordaliaLogType.Crs
                                    , string.Empty
                                    , ex);
                }

                // If automation is not Yes, nothing is charged and the method falls through to
                // return false.
                if (await SdlVenueInfo.AutomateTransactions(reservation) == Enums.AutomateTransConsts.Yes)
                {
                    var transGen = new SdhTransactionGenerate(pActiveTerminalID);

                    // A reservation with a positive folio is charged through
                    // ChargeGroupReservations1, which takes the loaded model rather than a master
                    // ID.
                    if (reservation.GroupReservationFolio > 0)
                    {
                        await transGen.ChargeGroupReservations1(reservation
                                    , reservation.ChargeMaster
                                    , true
                                    , pResDetails.ActiveUserID
                                    , reservation.DateArrival
                                    , true
                                    , true);
                    }

                    else
                    {
                        // These are the same ChargeReservation arguments as in the single-room
                        // path of CreateNewReservation.
                        await transGen.ChargeReservation(reservation
                                    , true
                                    , reservation.RateNameID
                                    , pResDetails.ActiveUserID
                                    , false
                                    , true
                                    , pResDetails.NoLongStay);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                                , Enums.LordaliaLogType.Crs
                                , string.Empty
                                , ex);
            }

            return false;
        }

        /// <summary>
        /// Copies a reservation, or its whole group when pEntireGroup is set, into one waitlist
        /// quote. Once the quote is saved, it cancels the reservations and moves their transactions
        /// onto the quote. Returns whether the quote saved; any exception is wrapped and rethrown.
        /// </summary>
        public static async Task<bool> ConvertToWaitlist(int pReservationID, bool pEntireGroup, int pActiveUserID)
        {
            bool ok = false;
            try
            {
                var groupResers = new List<Models.SdhReservationModel>();
                var res = await Load(pReservationID);
                // The whole group is fetched only when requested and only when the reservation has
                // a positive folio; otherwise the list holds just the loaded reservation.
                if (pEntireGroup && res.GroupReservationFolio > 0)
                    groupResers = await SdhGroupReservation.GetGroupResers(res.GroupReservationFolio);
                else
                    groupResers.Add(res);

                var quote = new Models.SdhQuoteModel();
                quote.AccProducts = new List<Structs.SdhQuoteProduct>();
                // One timestamp is used for the quote's confirmation dates and for every
                // cancellation and quote transaction, so all records of this conversion share it.
                var now = Methods.GetCurrentDate();
                //the group reservations masters can have the same dates as its children, that is why it needs the condition of reservation id equals group res folio
                foreach (var R in groupResers)
                {
                    // Quote header fields come from the master (ReservationID equal to its folio)
                    // or, when the list has a single entry, from that entry. A group list without
                    // its master leaves the header at its defaults.
                    if (R.ReservationID == R.GroupReservationFolio || groupResers.Count < 2)
                    {
                        quote.AccomArrivalDateTime = R.DateArrival;
                        quote.AccomDepartureDateTime = R.DateDeparture;
                        quote.AccomRemarks = R.Remarks;
                        quote.ContactID = R.ContactID;
                        quote.CustomRateID = R.CustomRateID;
                        quote.GroupName = R.GroupName;
                        quote.IsWaitlist = true;
                        quote.OtherAccID = R.OtherAccID;
                        quote.RateNameID = R.RateNameID;
                        quote.ReferralID = R.ReferalID;
                        quote.UserID = R.UserID;
                        quote.BookedByContactID = R.BookedByContactID;
                        quote.AccomArrivalDateTime = R.DateArrival;
                        quote.AccomIs24Hours = R.Is24Hours;
                        quote.IsActive =  R.IsActive;
                        // Confirmation dates are set to today's date with no time part.
                        quote.ConfArrivalDateTime = now.Date;
                        quote.ConfDepartureDateTime = now.Date;
                        quote.DateArrival = R.DateArrival;
                        quote.DateDeparture = R.DateDeparture;
                    }

                    // Every reservation, the master included, adds one product line with its
                    // occupants, dates and rates.
                    var qProd = new Structs.SdhQuoteProduct();
                    qProd.Adults = R.Adults;
                    qProd.ArrivalDate = R.DateArrival;
                    qProd.Child1 = R.Child1;
                    qProd.Child2 = R.Child2;
                    qProd.Child3 = R.Child3;
                    qProd.DepartureDate = R.DateDeparture;
                    qProd.ProductID =  R.ProductID;
                    //Load up quote products' custom rates
                    if (R.ReservationRates != null)
                    {
                        // Rates are copied into new model objects rather than shared with the
                        // reservation's list. A null rate list leaves the product's
                        // ReservationRates unset.
                        qProd.ReservationRates = new List<Models.ReservationRatesModel>();
                        foreach (var oRate in R.ReservationRates)
                        {
                            qProd.ReservationRates.Add(new Models.ReservationRatesModel()
                            {
                                Adults = oRate.Adults
                                ,Child1 = oRate.Child1
                                ,Child2 = oRate.Child2
                                ,Child3 = oRate.Child3
                                ,CustomRateID = oRate.CustomRateID
                                ,Date = oRate.Date
                                ,RateName = oRate.RateName
                                ,RateNameID = oRate.RateNameID
                            });
                        }
                    }

                    qProd.RateNameID = R.RateNameID;
                    qProd.CustomRateNameID = R.CustomRateID;
                    quote.AccProducts.Add(qProd);
                }

                quote = await SdhQuote.Save(quote);
                // Nothing is cancelled unless the quote saved, so a failed save leaves the
                // reservations untouched.
                ok = quote.Saved;

                if (ok)
                {
                    //cancel reservation
                    foreach (var R in groupResers)
                    {
                        // Children are cancelled first; the master is skipped here and handled
                        // after them below.
                        if (R.ReservationID != R.GroupReservationFolio)
                        {
                            R.IsActive = false;
                            R.CancelDate = now;
                            R.CancelReason = "Converted to waitlist";
                            R.CancelByUserID = pActiveUserID;
                            // Transactions are copied and cancelled only when this reservation's
                            // cancellation saved.
                            var resSaved = await Save(R, pActiveUserID);

                            if (resSaved.Saved)
                            {
                                //Create quote transaction correspond
                                var resTrans = await SdhTransaction.GetSingleResTrans(R.ReservationID);
                                if (resTrans != null)
                                {
                                    // Each copied transaction's entry in resTrans is replaced by
                                    // the result of InsertQuote. The list is used only inside this
                                    // block.
                                    for (int i = 0; i < resTrans.Count; i++)
                                    {
                                        //LevyID will equal  a positive id ONLY if the transaction is an automatic levy
                                        //Source ID will be greater than zero ONLY if this transaction is a reversal
                                        //we don't want to copy levies or levy reversals
                                        if (resTrans[i].LevyID <= 0 && resTrans[i].LevySource_TransactionID <= 0)
                                            resTrans[i] = await SdhTransaction.InsertQuote(resTrans[i]
                                                    , now
                                                    , resTrans[i].AccountID
                                                    , quote.QuoteID
                                                    , pActiveUserID
                                                    , null);
                                    }
                                }

                                // After copying, all of the reservation's transactions are
                                // cancelled with the same reason text.
                                await SdhTransaction.CancelAllTransactions(R.ReservationID
                                                                , false
                                                                , "Converted to waitlist"
                                                                , pActiveUserID);

                                // The message names the requested reservation, while the activity
                                // is filed against the reservation being cancelled.
                                await SdlActivityLog.AddActivity("User converted reservation #" + res.ReservationID + " to waitlist #" + quote.QuoteID.ToString(),
                                    Enums.ActivityCategory.Activity_Reservation_Modified, R.ReservationID, pActiveUserID);

                            }
                        }
                    }

                    // For a reservation with no group this finds nothing, unless its own ID equals
                    // its folio.
                    var masterRes = groupResers.Where(R => R.GroupReservationFolio == R.ReservationID).FirstOrDefault();

                    if (masterRes != null && masterRes.ReservationID > 0)
                    {
                        masterRes.IsActive = false;
                        masterRes.CancelDate = now;
                        masterRes.CancelReason = "Converted to waitlist";
                        masterRes.CancelByUserID = pActiveUserID;
                        var resSaved = await Save(masterRes, pActiveUserID);

                        if (resSaved.Saved)
                        {
                            //Create quote transaction correspond
                            var resTrans = await SdhTransaction.GetSingleResTrans(masterRes.ReservationID);
                            if (resTrans != null)

                            {
                                // Unlike the children, the master copies every transaction,
                                // including levies and levy reversals.
                                for (int i = 0; i < resTrans.Count; i++)
                                {
                                    resTrans[i] = await SdhTransaction.InsertQuote(resTrans[i]
                                                    , now
                                                    , resTrans[i].AccountID
                                                    , quote.QuoteID
                                                    , pActiveUserID
                                                    , null);
                                }
                            }

                            await SdhTransaction.CancelAllTransactions(masterRes.ReservationID
                                                        , false
                                                        , "Converted to waitlist"
                                                        , pActiveUserID);

                            await SdlActivityLog.AddActivity("User Converted Reservation " + res.ReservationID + " to waitlist " + quote.QuoteID.ToString(),
                                   Enums.ActivityCategory.Activity_Reservation_Modified, masterRes.ReservationID, pActiveUserID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, and any work already
                // saved is not undone here.
                throw new Exception("Could not convert reservation to waitlist", ex);
            }

            return ok;
        }
        /// <summary>
        /// Sums the reservation's posted accommodation and package transactions by effective date.
        /// When their total differs from the total implied by the stored prices, it rewrites those
        /// prices and saves them. Returns one RateInfo per effective date holding the summed
        /// amount.
        /// </summary>
        public static async Task<List<Structs.RateInfo>> SetCRSRateDetails(Models.SdhReservationModel pModel)
        {
            bool transFound = false;
            decimal PMSAccTotal = new decimal();
            decimal CRSAccTotal = new decimal();
            // Whole days between the two dates, with a same-day or reversed stay counted as one.
            // Example: arriving on the 10th and departing on the 13th gives 3, and the same day
            // gives 1.
            decimal days = (pModel.DateDeparture.Date - pModel.DateArrival.Date).Days;
            if (days <= 0)
                days = 1;

            List<Structs.RateInfo> pRateDetails = new List<Structs.RateInfo>();
            var trans = await SdhTransaction.GetSingleResTrans(pModel.ReservationID);
            if (trans != null)
            {
                foreach (var transaction in trans)
                {
                    // Transactions carried over from another reservation are skipped; those with
                    // no original reservation, or with this one, are counted.
                    if (transaction.OriginalReservationID <= 0 || transaction.OriginalReservationID == pModel.ReservationID)
                    {
                        // Accommodation products are checked before packages, so a transaction
                        // that matches both is added only once.
                        if (transaction.ProductID > 0 && SdhProduct.IsAccommodation(transaction.ProductID))
                        {
                            transFound = true;
                            PMSAccTotal += transaction.Amount;
                            var newTransRule = false;
                            // Amounts with the same effective date are merged: the entry is read
                            // out, increased, removed and appended, so a merged date moves to the
                            // end of the list. Example: 100 on the 1st, 100 on the 2nd, then 20 on
                            // the 1st give [2nd: 100, 1st: 120].
                            for (int i = 0; i < pRateDetails.Count; i++)
                            {
                                var rateInfo = pRateDetails[i];
                                if (rateInfo.EffectiveDate == transaction.DateEffective)
                                {
                                    var rate = new Structs.RateInfo();
                                    rate = pRateDetails[i];
                                    rate.AmountAfterTax = rate.AmountAfterTax + transaction.Amount;
                                    pRateDetails.Remove(pRateDetails[i]);
                                    pRateDetails.Add(rate);
                                    newTransRule = true;
                                    break;
                                }
                            }

                            if (!newTransRule)
                            {
                                var rate = new Structs.RateInfo()
                                {
                                    AmountAfterTax = transaction.Amount,
                                    EffectiveDate = transaction.DateEffective,
                                };
                                pRateDetails.Add(rate);
                            }
                        }
                        else if (transaction.PackageID > 0)
                        {
                            // Package transactions are totalled and merged by date in the same way
                            // as accommodation ones.
                            transFound = true;

                            PMSAccTotal += transaction.Amount;
                            var newTransRule = false;
                            for (int i = 0; i < pRateDetails.Count; i++)
                            {
                                var rateInfo = pRateDetails[i];
                                if (rateInfo.EffectiveDate == transaction.DateEffective)
                                {
                                    var rate = new Structs.RateInfo();
                                    rate = pRateDetails[i];
                                    rate.AmountAfterTax = rate.AmountAfterTax + transaction.Amount;
                                    pRateDetails.Remove(pRateDetails[i]);
                                    pRateDetails.Add(rate);
                                    newTransRule = true;
                                    break;
                                }
                            }

                            if (!newTransRule)
                            {
                                var rate = new Structs.RateInfo()
                                {
                                    AmountAfterTax = transaction.Amount,
                                    EffectiveDate = transaction.DateEffective,
                                };
                                pRateDetails.Add(rate);
                            }
                        }
                    }
                }
            }

            //process PMS total to set correct splits for the gueststream
            if (transFound)
            {
                //rule total in CRS total
                if (pModel.PricePerDayUnit > 0)
                    CRSAccTotal += pModel.PricePerDayUnit * days;
                else
                {
                    // The expected total uses the unit price when it is set. Otherwise one adult
                    // rate is chosen by adult count and multiplied by the full adult count, and
                    // children add their own rates. Example: 2 adults sharing at 50 and 1 child at
                    // 20 per day over 3 days give 2×50×3 + 1×20×3 = 360.
                    if (pModel.Adults == 1 && pModel.PricePerDaySingle > 0)
                        CRSAccTotal += pModel.Adults * pModel.PricePerDaySingle * days;
                    if (pModel.Adults == 2 && pModel.PricePerDaySharing > 0)
                        CRSAccTotal += pModel.Adults * pModel.PricePerDaySharing * days;
                    if (pModel.Adults >= 3 && pModel.PricePerDayExtraAdult > 0)
                        CRSAccTotal += pModel.Adults * pModel.PricePerDayExtraAdult * days;
                    CRSAccTotal += pModel.Child1 * pModel.PricePerDayChild1 * days;
                    CRSAccTotal += pModel.Child2 * pModel.PricePerDayChild2 * days;
                    CRSAccTotal += pModel.Child3 * pModel.PricePerDayChild3 * days;
                }

                // Prices are rewritten only on a mismatch. When the totals are equal, or no
                // transaction matched, the model and the database are left unchanged.
                if (PMSAccTotal != CRSAccTotal)
                {
                    // A zero posted total clears every price and marks the stay as no-charge on
                    // the unit price.
                    if (PMSAccTotal == 0)
                    {
                        pModel.PricePerDayUnit = 0;
                        pModel.PricePerDaySingle = 0;
                        pModel.PricePerDaySharing = 0;
                        pModel.PricePerDayExtraAdult = 0;
                        pModel.PricePerDayChild1 = 0;
                        pModel.PricePerDayChild2 = 0;
                        pModel.PricePerDayChild3 = 0;
                        pModel.NoChargeSingleAdult = false;
                        pModel.NoChargeSharingAdult = false;
                        pModel.NoChargeExtraAdult = false;
                        pModel.NoChargeUnitPrice = true;
                        pModel.NoChargeChild1 = false;
                        pModel.NoChargeChild2 = false;
                        pModel.NoChargeChild3 = false;
                    }
                    else if (pModel.Child1 + pModel.Child2 + pModel.Child3 > 0)
                    {
                        // With any children present, the whole posted total is spread per day as a
                        // unit price and every per-person price is cleared. Example: 900 over 3
                        // days gives a unit price of 300.
                        pModel.PricePerDayUnit = PMSAccTotal / days;
                        pModel.PricePerDaySingle = 0;
                        pModel.PricePerDaySharing = 0;
                        pModel.PricePerDayExtraAdult = 0;
                        pModel.PricePerDayChild1 = 0;
                        pModel.PricePerDayChild2 = 0;
                        pModel.PricePerDayChild3 = 0;
                    }
                    else
                    {
                        // For adults only, the per-day total goes to a single adult rate chosen by
                        // count, divided per adult for two or more. Example: 900 over 3 days with
                        // 2 adults gives a sharing price of 150.
                        if (pModel.Adults == 1)
                        {
                            pModel.PricePerDaySingle = PMSAccTotal / days;
                            pModel.PricePerDaySharing = 0;
                            pModel.PricePerDayExtraAdult = 0;
                        }
                        else if (pModel.Adults == 2)
                        {
                            pModel.PricePerDaySharing = (PMSAccTotal / days) / pModel.Adults;
                            pModel.PricePerDaySingle = 0;
                            pModel.PricePerDayExtraAdult = 0;
                        }
                        else if (pModel.Adults >= 3)
                        {
                            pModel.PricePerDayExtraAdult = (PMSAccTotal / days) / pModel.Adults;
                            pModel.PricePerDaySingle = 0;
                            pModel.PricePerDaySharing = 0;
                        }

                        // With zero adults none of the adult prices above is changed, but the unit
                        // and child prices are still cleared.
                        pModel.PricePerDayUnit = 0;
                        pModel.PricePerDayChild1 = 0;
                        pModel.PricePerDayChild2 = 0;
                        pModel.PricePerDayChild3 = 0;
                        pModel.NoChargeSingleAdult = false;
                        pModel.NoChargeSharingAdult = false;
                        pModel.NoChargeExtraAdult = false;
                        pModel.NoChargeUnitPrice = false;
                        pModel.NoChargeChild1 = false;
                        pModel.NoChargeChild2 = false;
                        pModel.NoChargeChild3 = false;
                    }

                    // The stored accommodation total becomes the posted total before the prices
                    // and flags are written back.
                    pModel.AccommodationTotal = PMSAccTotal;
                    await saveCRSRateDetails(pModel);
                }
            }

            // The rate list is returned whether or not anything was saved; it is empty when no
            // transaction matched.
            return pRateDetails;
        }

        /// <summary>
        /// Adds a card payment to the charged card total of a reservation, or of every row grouped
        /// under it, without letting the total exceed VCCMaxAmount. Returns false for a
        /// non-positive ID, and otherwise whether any row changed.
        /// </summary>
        public static async Task<bool> UpdateFromMotoPayment(int pResID, decimal pAmount)
        {
            if (pResID <= 0)
            {
                return false;
            }

            try
            {
                // The amount's sign is dropped and a null charged amount counts as 0. Example:
                // charged 80, maximum 100 and amount -30 give 80 + 30 = 110, capped to 100. Rows
                // charged to the master with a group ID are matched by that group ID and others by
                // their own ID, so a group's ID updates all of its charge-master rows in one
                // statement.
                string SQL = "UPDATE SdReservations "
                    + "SET VCCChargedAmount =  "
                    + "CASE WHEN ISNULL(VCCChargedAmount, 0) + ABS(@Amount) >= VCCMaxAmount THEN VCCMaxAmount  "
                    + "ELSE ISNULL(VCCChargedAmount, 0) + ABS(@Amount) END  "
                    + $"WHERE CASE WHEN ChargeMaster = {DatabaseHandler.SQLBoolean(true)} AND Group_ReservationID IS NOT NULL "
                    + "THEN Group_ReservationID ELSE ReservationID  END = @ResID;";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@ResID", System.Data.DbType.Int32, pResID, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@Amount", System.Data.DbType.Currency, pAmount, System.Data.ParameterDirection.Input);
                    return ((await DB.ExecuteNonQuery()) > 0);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the Crs log type, then rethrown wrapped.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Enums.LordaliaLogType.Crs, "", ex);
                throw new Exception("Could not update the reservations VCCChargedAmount", ex);
            }
        }

        /// <summary>
        /// Sets the charged amount to the maximum on each row that has a card number, a departure
        /// on or before the start of yesterday, and a charged amount that differs from the maximum.
        /// Always returns true; database errors propagate to the caller.
        /// </summary>
        public static async Task<bool> UpdatePastVCC()
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // CAST to DATE drops the time, so @Date is midnight at the start of yesterday, and
                // a departure later in that day does not match. Because comparisons with NULL are
                // never true, rows with a null charged amount are left unchanged.
                string SQL = @"DECLARE @Date DATETIME = CAST(DATEADD(DAY, -1, GETDATE()) AS DATE);

											 UPDATE SdReservations 
											 SET VCCChargedAmount = VCCMaxAmount 
											 WHERE 
											   VCCCardNumber IS NOT NULL 
											   AND DateDepart <= @Date 
											   AND VCCChargedAmount <> VCCMaxAmount;";

                DB.CreateCommand(SQL);
                await DB.ExecuteNonQuery();

                return true;
            }
        }

        /// <summary>
        /// Writes one reservation's per-day prices, accommodation total and no-charge flags back to
        /// its row, keyed by ReservationID.
        /// </summary>
        private static async Task saveCRSRateDetails(Models.SdhReservationModel pModel)
        {
            try
            {
                // Prices and the ID are passed as parameters, while the no-charge flags are
                // written into the SQL text as literals from SQLBoolean.
                string SQL = "UPDATE SdReservations " + "SET PricePerdayChild1 = @PricePerDayChild1" + "," +
                    "PricePerdayChild2 = @PricePerDayChild2" + "," +
                    "PricePerdayChild3 = @PricePerDayChild3" + "," +
                    "PricePerdaySingle = @PricePerDaySingle" + "," +
                    "PricePerDaySharing= @PricePerDaySharing" + "," +
                    "PricePerdayExtraAdult = @PricePerDayExtraAdult" + "," +
                    "PricePerdayUnit = @PricePerDayUnit" + "," +
                    "AccomodationTotal = @AccommodationTotal" + "," +
                    "NoChargeChild1=" + DatabaseHandler.SQLBoolean(pModel.NoChargeChild1) + "," +
                    "NoChargeChild2=" + DatabaseHandler.SQLBoolean(pModel.NoChargeChild2) + "," +
                    "NoChargeChild3=" + DatabaseHandler.SQLBoolean(pModel.NoChargeChild3) + "," +
                    "NoChargeSingleAdult=" + DatabaseHandler.SQLBoolean(pModel.NoChargeSingleAdult) + "," +
                    "NoChargeSharingAdult=" + DatabaseHandler.SQLBoolean(pModel.NoChargeSharingAdult) + "," +
                    "NoChargeExtraAdult=" + DatabaseHandler.SQLBoolean(pModel.NoChargeExtraAdult) + "," +
                    "NoChargeUnitPrice=" + DatabaseHandler.SQLBoolean(pModel.NoChargeUnitPrice) +
                    " WHERE ReservationID= @ReservationID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@PricePerDayChild1", System.Data.DbType.Decimal, pModel.PricePerDayChild1, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@PricePerDayChild2", System.Data.DbType.Decimal, pModel.PricePerDayChild2, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@PricePerDayChild3", System.Data.DbType.Decimal, pModel.PricePerDayChild3, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@PricePerDaySingle", System.Data.DbType.Decimal, pModel.PricePerDaySingle, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@PricePerDaySharing", System.Data.DbType.Decimal, pModel.PricePerDaySharing, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@PricePerDayExtraAdult", System.Data.DbType.Decimal, pModel.PricePerDayExtraAdult, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@PricePerDayUnit", System.Data.DbType.Decimal, pModel.PricePerDayUnit, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@AccommodationTotal", System.Data.DbType.Decimal, pModel.AccommodationTotal, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", System.Data.DbType.Int32, pModel.ReservationID, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown wrapped, which also ends the SetCRSRateDetails call that
                // invoked this method.
                throw new Exception("Could not update the rate details", ex);
            }
        }

    }
}
