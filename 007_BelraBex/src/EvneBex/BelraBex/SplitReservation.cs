/*
 * Splits a stay into two reservations at a change-over date, and lists the rooms the second part
 * can move to. GetSplitRoomsList offers each active, visible accommodation product at the active
 * venue that is free for the remaining nights. Split clones the original onto the chosen room,
 * shortens the original, and joins both into a group. It then passes the original's dates,
 * captured before any change, to doTrans. doTrans uses checkTaxes to decide whether accommodation
 * must be reversed and recharged; otherwise it moves uninvoiced charges and their levies onto the
 * new reservation or the group folio.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public class SplitReservation
    {
        /// <summary>
        /// Gets a list of available rooms that can be used for split reservations
        /// </summary>
        /// <param name="pResID">Ref of the reservation that is the first part of the split</param>
        /// <param name="pDateArrival">Split change over date</param>
        /// <param name="pDateDeparture">Original reservations depatrure date</param>
        public static async Task<List<ResSplitRoomItem>> GetSplitRoomsList(int pResID, DateTime pDateArrival, DateTime pDateDeparture)
        {
            // Stays empty, and the reservation is never loaded, when either cache is null.
            List<ResSplitRoomItem> list = new List<ResSplitRoomItem>();

            if (SdlCache.Products != null
                && SdlCache.ProductTypes != null)
            {
                // Loaded once so every product can be compared with the reservation's current room
                // and its 24-hour flag.
                SdhReservationModel reservation = await SdhReservation.Load(pResID);

                foreach (SdhProductModel P in SdlCache.Products)
                {
                    if (P.IsActive
                        && !P.IsHidden
                        && P.VenueID == SdlCache.ActiveVenue.VenueID)
                    {
                        foreach (SdhProductTypeModel T in SdlCache.ProductTypes)
                        {
                            // A product qualifies only through its matching accommodation type,
                            // and the room already on the reservation is excluded.
                            if (T.ProductTypeID == P.ProductTypeID
                                && T.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Accomodation
                                && reservation.ProductID != P.ProductID)
                            {
                                // A 24-hour reservation may only move to a 24-hour type; any other
                                // reservation may use any type.
                                if (T.Is24Hours || reservation.Is24Hours == false)
                                {
                                    // The room counts as free only when no reservation overlaps
                                    // the period, using the venue's standard arrival and departure
                                    // times.
                                    if (await SdlVenueInfo.CountReservationsOnProduct(pDateArrival, pDateDeparture, SdlCache.ActiveVenue.TimeArrive, SdlCache.ActiveVenue.TimeDepart, P.ProductID) <= 0)
                                    {
                                        // Arrival is one day after the change-over date passed in,
                                        // so a change-over of 10 March gives an item arriving on
                                        // 11 March.
                                        list.Add(new ResSplitRoomItem()
                                        {
                                            Selected = false,
                                            ProductID = P.ProductID,
                                            ProductTypeName = T.Name,
                                            ProductName = P.Name,
                                            ProductDescription = P.Description,
                                            DateArrival = pDateArrival.AddDays(1).Date,
                                            DateDeparture = pDateDeparture.Date 
                                        });

                                        // Stops scanning types once the product is added, so each
                                        // product appears at most once.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Splits a reservation from a change over date
        /// Created a new reservation that is a clone of the original, with the new dates and product
        /// if the reservation is already part of a group reservation it creates a new group for the new reservation
        /// </summary>
        /// <param name="pSelectedRoom">Details of the reservation used as the second part of the split</param>
        /// <param name="pReservationID">Reservation ref</param>
        /// <param name="pApplyTargetRate">Whether or not to apply the target rates to the new reservation (if it is of a different room type)</param>
        /// <param name="pUseLongStay">Whether or not to use Long stay rate (if the reservation is over X amount of days)</param>
        /// <param name="pSplitInvoiced">Whether or not to split the reservations invoiced transaction</param>
        /// <param name="pActiveUserID">User responsible for the action</param>
        /// <param name="pActiveTerminalNo">Terminal currently being used</param>
        public static async Task<ResponseStruct> Split(ResSplitRoomItem pSelectedRoom, int pReservationID, bool pApplyTargetRate, bool pUseLongStay, bool pSplitInvoiced, int pActiveUserID, string pActiveTerminalNo)
        {
            // The reservation is modified and saved again further down, so its original dates are
            // captured first.
            SdhReservationModel res = await SdhReservation.Load(pReservationID);
            int newReservationStatusID;

            // These four dates reach checkTaxes through doTrans. They must be read before
            // res.DateDeparture is shortened.
            DateTime oldArrivalDate = res.DateArrival.Date;
            DateTime oldDepartureDate = res.DateDeparture.Date;
            DateTime newArrivalDate = pSelectedRoom.DateArrival.Date;
            DateTime newDepartureDate = pSelectedRoom.DateDeparture.Date;

            // Set before any rate is calculated, so both the rate total here and the clone below
            // use the chosen long-stay setting.
            res.ForceLongStayRule = pUseLongStay;

            SdhTransactionGenerate genTrans = new SdhTransactionGenerate(pActiveTerminalNo);

            // When the invoiced charges are not being split, the original's rate total is
            // recalculated before it is split.
            if (!pSplitInvoiced)
                await SdhReservation.ChangeRateTotal(pReservationID, await genTrans.GetReservationRateAmount(res));

            bool saved = false;
            bool added = false;
            string ratesMessage = string.Empty;

            // Records the ID, dates and room of each part created. doTrans moves accommodation
            // charges by these ranges.
            List<NewResSplitDetails> newResers = new List<NewResSplitDetails>();
            // Holds the new reservation's ID first and the original's ID last. It is used to build
            // the group and, at the end, to refresh balances.
            List<int> reserIDs = new List<int>();

            // Awaiting-payment status carries over to the new part. Every other status becomes
            // confirmed.
            if (res.ReservationStatusID == (int)Infrastructure.Common.Enums.ReservationStatus.AWAITING_PAYMENT) // should we update the status
                newReservationStatusID = (int)Infrastructure.Common.Enums.ReservationStatus.AWAITING_PAYMENT;
            else
                newReservationStatusID = (int)Infrastructure.Common.Enums.ReservationStatus.CONFIRMED;

            // Starts the clone from all of the original's data, so guests, rates and other
            // settings carry over. Only status, room and dates are replaced.
            SdhReservationModel newRes = res.Clone();
            newRes.ReservationStatusID = newReservationStatusID;
            newRes.ProductID = pSelectedRoom.ProductID;
            newRes.DateArrival = pSelectedRoom.DateArrival;
            newRes.DateDeparture = pSelectedRoom.DateDeparture;

            // Nothing is created unless the new part starts after the original's arrival. If it
            // does not, Split returns Result false and changes no reservation.
            if (newRes.DateArrival.Date > res.DateArrival.Date)
            {
                // An existing group is kept, so the new part joins the same folio and
                // charge-master setting.
                if (res.GroupReservationFolio > 0)
                {
                    newRes.GroupName = res.GroupName;
                    newRes.GroupReservationFolio = res.GroupReservationFolio;
                    newRes.ChargeMaster = res.ChargeMaster;
                }


                newRes.Split_ReservationID = res.ReservationID;
                // The new reservation's ID is read back from newRes after a successful save and
                // stored in reserIDs and newResers.
                newRes.ReservationID = -1;
                newRes.CRSFolio = -1;
                if ((await SdhReservation.Save(newRes, pActiveUserID)).Saved)
                {
                    saved = true;
                    reserIDs.Add(newRes.ReservationID);

                    NewResSplitDetails cur = default(NewResSplitDetails);
                    cur.ResID = newRes.ReservationID;
                    cur.DateArrival = newRes.DateArrival;
                    cur.DateDeparture = newRes.DateDeparture;
                    cur.ProductID = newRes.ProductID;

                    newResers.Add(cur);
                    await SdhReservation.ChangeRateTotal(newRes.ReservationID, await genTrans.GetReservationRateAmount(newRes));
                    if (added == false)
                        res.DateDeparture = newRes.DateArrival; // change the departure date of current res

                    added = true;
                }
            }

            if (added)
            {
                await SdlActivityLog.AddActivity("User split the reservation", Infrastructure.Common.Enums.ActivityCategory.Reservation, res.ReservationID, pActiveUserID);

                if (pUseLongStay)
                    await SdlActivityLog.AddActivity("User selected to apply long stay tax to the reservation", Infrastructure.Common.Enums.ActivityCategory.Reservation, newRes.ReservationID, pActiveUserID);
                else
                    await SdlActivityLog.AddActivity("User selected to not apply long stay tax to the reservation", Infrastructure.Common.Enums.ActivityCategory.Reservation, newRes.ReservationID, pActiveUserID);

                if (reserIDs.Count > 0)
                {
                    // Without an existing group, the new reservation's ID becomes the group folio
                    // and the guest contact's last name becomes the group name.
                    int groupFolio = res.GroupReservationFolio > 0 ? res.GroupReservationFolio : reserIDs[reserIDs.Count - 1];
                    string groupName = res.GroupReservationFolio > 0 ? res.GroupName : (await SdlContact.getContact(res.ContactID)).Lastname;

                    if (await SdhGroupReservation.CreateNewSplitGroup(reserIDs, groupFolio, groupName))
                    {
                        res.GroupName = groupName;
                        res.GroupReservationFolio = groupFolio;
                        // This runs after the folio was assigned above. ChargeMaster is set to
                        // true only when groupFolio is not positive; otherwise the existing flag
                        // is kept.
                        res.ChargeMaster = res.GroupReservationFolio > 0 ? res.ChargeMaster : true;
                        // Cross-links the pair: the new part already points back to the original,
                        // and the original now points to the new part.
                        res.Split_ReservationID = newRes.ReservationID;
                        if ((await SdhReservation.Save(res, pActiveUserID)).Saved)
                        {
                            // Charges are moved only after the shortened original and its group
                            // details are saved, because doTrans compares dates against res.
                            // Split's pSplitInvoiced becomes doTrans's pGenNewTransactions.
                            ratesMessage = await doTrans(res, newResers, pActiveUserID, pActiveTerminalNo, pApplyTargetRate, res.GroupReservationFolio > 0, pSplitInvoiced, oldArrivalDate, oldDepartureDate, newArrivalDate, newDepartureDate);
                            reserIDs.Add(res.ReservationID);
                        }
                    }
                }
            }

            // Runs without being awaited, so Split returns before balances are refreshed for the
            // new reservation and the original.
            Task.Run(() =>
            {
                decimal bal = 0, depbal = 0;

                foreach (int resID in reserIDs)
                    SdhTransaction.UpdateBalances(resID, ref bal, ref depbal);
            });

            // ID is always the original reservation passed in. MessageText lists dates with no
            // rate, or is empty.
            return new ResponseStruct()
            {
                Result = saved,
                ID = pReservationID,
                CaptionText = "",
                MessageText = ratesMessage
            };
        }

        /// <summary>
        /// Returns true when the stay's length crosses the tax rule's day limit in either
        /// direction. With 7 rule days, an original 10 nights and a new part of 4 nights gives 10
        /// &gt; 7 and 4 &lt;= 7, so the result is true. With 0 rule days it is always false.
        /// </summary>
        private static async Task<bool> checkTaxes(DateTime pOldArrivalDate, DateTime pOldDepartureDate, DateTime pNewArrivalDate , DateTime pNewDepartureDate, int pProductID)
        {
            bool doReverse = false;

            int ruledays = SdhTaxes.GetRuleDays(await SdhTaxes.GetProductTaxID(pProductID));
            double nights = (pNewDepartureDate - pNewArrivalDate).TotalDays;
            double originalNights = (pOldDepartureDate - pOldArrivalDate).TotalDays;

            if (ruledays > 0)
            {
                if (originalNights <= ruledays && nights > ruledays)
                    doReverse = true;
                else if (originalNights > ruledays && nights <= ruledays)
                    doReverse = true;
            }

            return doReverse;
        }

        private static async Task<string> doTrans(SdhReservationModel pRes, List<NewResSplitDetails> pNewResers, int pActiveUserID, string pActiveTerminalNo, bool pApplyTargetRate, bool pIsGroup, bool pGenNewTransactions, DateTime pOldArrivalDate, DateTime pOldDepartureDate, DateTime pNewArrivalDate, DateTime pNewDepartureDate)
        {
            string message = string.Empty;
            // Reads the charges of the group folio when one is set, otherwise those of the
            // reservation itself.
            List<SdhTransactionModel> transList = await SdhTransaction.GetResGroupTrans(pRes.GroupReservationFolio > -1 ? pRes.GroupReservationFolio : pRes.ReservationID);

            // Only the first new part's room is compared with the original's room type.
            var isDiffProductType = SdhProduct.GetProductTypeID(pRes.ProductID) != SdhProduct.GetProductTypeID(pNewResers[0].ProductID);

            bool accomReversed = false;

            // A change of tax band reverses and recharges the group's accommodation. Setting
            // accomReversed then skips both the automated branch and the reassignment loop.
            if (await checkTaxes(pOldArrivalDate, pOldDepartureDate, pNewArrivalDate, pNewDepartureDate, pRes.ProductID))
            {
                SdhTransactionGenerate TG = new SdhTransactionGenerate(pActiveTerminalNo);

                if (SdhTransaction.ReverseAccom(pRes, "Tax was changed", pActiveUserID))
                {
                    transList = await TG.ChargeGroupReservations(pRes.GroupReservationFolio, pRes.ChargeMaster, pActiveUserID, pRes.DateArrival, true, true);

                    accomReversed = true;
                }
            }

            bool applyTargetRate = false;

            if (isDiffProductType)
                applyTargetRate = pApplyTargetRate;

            // The automated recharge runs only for group bookings whose accommodation was not
            // already reversed for tax.
            if ((await SdlVenueInfo.AutomateTransactions(pRes, false)) == Infrastructure.Common.Enums.AutomateTransConsts.Automate && pRes.GroupReservationFolio > 0 && !accomReversed)
            {
                SdhTransactionGenerate TG = new SdhTransactionGenerate(pActiveTerminalNo);

                // The recharge happens when the room type is unchanged, or when it changed and
                // target rates were requested.
                if (applyTargetRate || !isDiffProductType)
                {
                    if (SdhTransaction.ReverseAccom(pRes, "Room was split", pActiveUserID))
                    {
                        transList = await TG.ChargeGroupReservations(pRes.GroupReservationFolio, pRes.ChargeMaster, pActiveUserID, pRes.DateArrival, true, true);

                        accomReversed = true;
                    }

                    // Check if new rate exists
                    if (pRes.ResTypeID != (int)Infrastructure.Common.Enums.ResType.Reserved && transList != null)
                    {
                        bool showMessage = false;
                        string message2 = "No rate has been defined for the following:\n";

                        for (int i = 0; i < transList.Count; i++)
                        {
                            if (transList[i].Amount == 0)
                            {
                                showMessage = true;
                                message2 += "\n" + transList[i].DateEffective.ToString("dd MMMM yyyy") + " - " + SdhProduct.GetProductName(transList[i].ProductID) + " - " + SdhProduct.GetProductDescription(transList[i].ProductID);
                            }
                        }

                        if (showMessage)
                            message = message2;
                    }
                }
            }

            // When target rates are not applied and invoiced charges are being split, the group's
            // charges are generated again. The reassignment below then works on that fresh list.
            if (!applyTargetRate && pGenNewTransactions)
            {
                SdhTransactionGenerate TG = new SdhTransactionGenerate(pActiveTerminalNo);

                transList = await TG.ChargeGroupReservations(pRes.GroupReservationFolio, pRes.ChargeMaster, pActiveUserID, pRes.DateArrival, true, true);
            }

            if (transList != null && !accomReversed)
            {
                foreach (var T in transList)
                {
                    // Only uninvoiced charges of the original, whether by folio or by original
                    // reservation, are moved.
                    if (!T.Invoiced)
                    {
                        if (T.ReservationID == pRes.ReservationID || T.OriginalReservationID == pRes.ReservationID)
                        {
                            if (SdhProduct.IsAccommodation(T.ProductID))
                            {
                                foreach (NewResSplitDetails newRes in pNewResers)
                                {
                                    if (T.DateEffective.Date < newRes.DateArrival.Date && T.DateEffective.Date >= newRes.DateDeparture.Date)
                                        continue;

                                    // Accommodation dated outside the original's shortened stay
                                    // belongs to the new part. With the original now 10–12, a
                                    // charge dated 12 moves and one dated 11 stays.
                                    if (T.DateEffective.Date < pRes.DateArrival.Date || T.DateEffective.Date >= pRes.DateDeparture.Date)
                                    {
                                        T.OriginalReservationID = newRes.ResID;

                                        if (T.ProductID > 0)
                                        {
                                            T.ProductID = newRes.ProductID;
                                            T.Comments = SdhProduct.GetProductDescription(newRes.ProductID);

                                            await SdhTransaction.UpdateID(SdhTransaction.UpdateType.Product, T.TransactionID, T.ProductID, T.OriginalReservationID);
                                        }
                                    }
                                    else if (pIsGroup && !pRes.ChargeMaster)
                                        continue;

                                    // A charge-master group bills every moved charge to the group
                                    // folio; otherwise it goes to the new reservation.
                                    if (pIsGroup)
                                    {
                                        if (pRes.ChargeMaster)
                                            T.ReservationID = pRes.GroupReservationFolio;
                                        else
                                            T.ReservationID = newRes.ResID;
                                    }
                                    else
                                        T.ReservationID = newRes.ResID;

                                    await SdhTransaction.UpdateID(SdhTransaction.UpdateType.Folio, T.TransactionID, T.ReservationID, T.OriginalReservationID);

                                    if (T.ProductID > 0)
                                    {
                                        // Update corresponding tax
                                        foreach (var Tx in transList)
                                        {
                                            if (!Tx.Invoiced)
                                            {
                                                if (Tx.LevySource_TransactionID == T.TransactionID)
                                                {
                                                    Tx.ReservationID = T.ReservationID;
                                                    Tx.OriginalReservationID = T.OriginalReservationID;
                                                    Tx.Comments = SdhLevies.GetLevyDescription(Tx.LevyID) + " (" + SdhProduct.GetProduct(T.ProductID).Name + ")";

                                                    await SdhTransaction.EditTransaction(Tx, "Room was split", pActiveUserID);
                                                }
                                            }
                                        }
                                    }

                                    // Once one new part has taken the charge, no further parts are
                                    // checked.
                                    break;
                                }
                            }
                            else
                            {
                                // Other charges go to the group folio under a charge master. The
                                // previous folio is kept as the original reservation, unless the
                                // charge or the reservation already is the folio.
                                if (pRes.ChargeMaster)
                                {
                                    if (pRes.ReservationID != pRes.GroupReservationFolio && T.ReservationID != pRes.GroupReservationFolio)
                                    {
                                        T.OriginalReservationID = T.ReservationID;
                                        T.ReservationID = pRes.GroupReservationFolio;

                                        await SdhTransaction.UpdateID(SdhTransaction.UpdateType.Folio, T.TransactionID, T.ReservationID, T.OriginalReservationID);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return message;
        }
    }
}
