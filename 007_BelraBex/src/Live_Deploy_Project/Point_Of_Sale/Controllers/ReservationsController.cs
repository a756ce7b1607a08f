/*
 * Builds the data the point-of-sale screens need to charge sales to reservations. It runs SQL
 * against the reservation, contact, account and product tables through DatabaseHandler and reads
 * the result columns by position. LoadPOSPostReservations expands each eligible reservation into
 * one ReserTagInfo per chargeable party (accounts, agents, the guest contact and bill accounts),
 * honouring each party's POS block flag. The other methods answer narrower questions: whether a
 * reservation has unprinted sellable products, whether any reservation in a set is tentative, room
 * and guest names, products from the in-house list, and a room's display name. Several methods log
 * failures to the sales log before rethrowing.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class ReservationsController
    {
        /// <summary>
        /// Returns one entry per party that can be charged on each matching reservation. A
        /// pFilterResID above 0 limits the query to that reservation; 0 or less returns every
        /// match. Columns read below: 0 ID, 1 IsConference, 2-3 product name and description, 4-5
        /// dates, 6 contact, 7 other account, 8 agent, 9 agent2, 11-12 contact first and last name,
        /// 13-16 block flags for other, agent, agent2 and contact, 17 Account_ContactID, 18
        /// IsTentative.
        /// </summary>
        public static async Task<List<ReserTagInfo>> LoadPOSPostReservations(int pFilterResID)
        {
            List<ReserTagInfo> resers = new List<ReserTagInfo>();
            try
            {
                // Keeps active reservations that are not conference rooms, not POS-blocked and not
                // tentative, and that are either conferences or have a contact flagged
                // HaveAccount. The inner join to SxReservationContacts gives one row per linked
                // contact, so a reservation can come back several times.
                string mSQL = "SELECT SdReservations.ReservationID,SdReservations.IsConference,SdlProducts.Name,SdlProducts.Description,SdReservations.DateArrival,SdReservations.DateDepart,SxReservationContacts.ContactID,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.Agent2_AccountID,SdReservations.GroupName,(SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID=SxReservationContacts.ContactID),(SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID=SxReservationContacts.ContactID),(SELECT BlockPOS FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdReservations.Other_AccountID) AS BlockOtherFromPOS,(SELECT BlockPOS FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdReservations.Agent_AccountID) AS BlockAgentFromPOS,(SELECT BlockPOS FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdReservations.Agent2_AccountID) AS BlockAgent2FromPOS,(SELECT BlockFromPOS FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = SdReservations.ContactID) AS BlockContactFromPOS,SdReservations.Account_ContactID ,SdReservations.IsTentative FROM SdReservations WITH (NOLOCK) INNER JOIN SxReservationContacts WITH (NOLOCK) ON SxReservationContacts.ReservationID=SdReservations.ReservationID FULL OUTER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdReservations.ProductID WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.POSBlock=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsTentative=" + DatabaseHandler.SQLBoolean(false) + " AND (SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR (SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND SxReservationContacts.HaveAccount=" + DatabaseHandler.SQLBoolean(true) + "))";
                // With ActiveOutsInPOS set, day visitors can also be charged; otherwise only
                // in-house reservations qualify.
                if (SdlCache.ActiveVenue.ActiveOutsInPOS)
                {
                    mSQL = mSQL + " AND (SdReservations.ReservationStatusID=" + ((int)ReservationStatus.Inhouse).ToString() + " OR SdReservations.ReservationStatusID=" + ((int)ReservationStatus.DayVisitor).ToString() + ")";
                }
                else
                {
                    mSQL = mSQL + " AND SdReservations.ReservationStatusID=" + ((int)ReservationStatus.Inhouse).ToString();
                }
                if (pFilterResID > 0)
                {
                    mSQL = mSQL + " AND SdReservations.ReservationID=" + pFilterResID.ToString();
                }
                // Numeric room names are left-padded with zeros to 21 characters so they sort by
                // value: "9" becomes ...009 and sorts before ...010. Other names sort as text.
                mSQL += "  ORDER BY Case When IsNumeric(SdlProducts.Name) = 1 then Right(Replicate('0',21) + SdlProducts.Name, 21) When IsNumeric(SdlProducts.Name) = 0 then Left(SdlProducts.Name + Replicate('',21), 21) Else SdlProducts.Name End";

                ReserTagInfo res = new ReserTagInfo();
                // Records reservations already expanded, so only the first row of a reservation
                // produces account and agent entries. Later rows for the same reservation, which
                // are extra contacts, take the else branch.
                List<int> ResIDs = new List<int>(); //New 0.9.1.113/114 template sorting

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {

                    DB.CreateCommand(mSQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            res = new ReserTagInfo();
                            int resID = await DB.SQLGetId(SQLdta, 0);
                            bool isConference = await DB.SQLGetBoolean(SQLdta, 1);
                            string name = (await DB.SQLGetString(SQLdta, 2));
                            // Room label in the form "Name - Description" of the booked product,
                            // used for the non-conference entries.
                            string room = name.Trim() + " - " + Convert.ToString(await DB.SQLGetString(SQLdta, 3)).Trim();
                            DateTime arrival = await DB.SQLGetDateTime(SQLdta, 4);
                            DateTime departure = await DB.SQLGetDateTime(SQLdta, 5);
                            //New 0.9.1.113/114 template sorting - no dupes
                            if (!(ResIDs.Contains(resID)))
                            {
                                ResIDs.Add(resID);
                                if (isConference)
                                {
                                    
                                    // For conferences, every entry built from the main row depends
                                    // on the agent account (column 14) not being POS-blocked. The
                                    // bill-account query below runs either way.
                                    if (!Convert.ToBoolean(await DB.SQLGetBoolean(SQLdta, 14)))
                                    {
                                        int contactID = await DB.SQLGetId(SQLdta, 6);
                                        int otherAccountID = await DB.SQLGetId(SQLdta, 7);
                                        int agentID = await DB.SQLGetId(SQLdta, 8);
                                        // An agent account gets its own entry, named from the
                                        // account through GarletorAccount.GetName.
                                        if (agentID > 0)
                                        {
                                            res = new ReserTagInfo();
                                            res.ResID = resID;
                                            res.IsConference = isConference;
                                            res.Room = "Conference";
                                            res.Arrival = arrival;
                                            res.Departure = departure;
                                            res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                            res.AccountID = agentID;
                                            res.Name = await GarletorAccount.GetName(res.AccountID);
                                            res.Name = res.Name.Trim();
                                            res.IsTentative = await DB.SQLGetBoolean(SQLdta, 18);
                                            resers.Add(res);
                                        }
                                        // When an other account is present, it is added unless it
                                        // is the same account as the agent, so agent 5 and other 5
                                        // give one entry, not two.
                                        if (otherAccountID > 0)
                                        {
                                            if (otherAccountID != agentID)
                                            {
                                                res = new ReserTagInfo();
                                                res.ResID = resID;
                                                res.IsConference = isConference;
                                                res.Room = "Conference";
                                                res.Arrival = arrival;
                                                res.Departure = departure;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                res.AccountID = otherAccountID;
                                                res.Name = await GarletorAccount.GetName(res.AccountID);
                                                res.Name = res.Name.Trim();
                                                res.IsTentative = await DB.SQLGetBoolean(SQLdta, 18);
                                                resers.Add(res);
                                            }
                                            // The reservation contact is added as a personal entry
                                            // only when it differs from the contact that holds the
                                            // account, so the same person is not listed twice.
                                            int Account_ContactID = await DB.SQLGetId(SQLdta, 17);
                                            if (Account_ContactID != await DB.SQLGetId(SQLdta, 6))
                                            {
                                                res = new ReserTagInfo();
                                                res.ResID = resID;
                                                res.IsConference = isConference;
                                                res.Room = "Conference";
                                                res.Arrival = arrival;
                                                res.Departure = departure;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                // AccountID -1 is used throughout for entries that
                                                // name a contact rather than an account.
                                                res.AccountID = -1;
                                                res.Name = await DB.SQLGetString(SQLdta, 11);
                                                name = (await DB.SQLGetString(SQLdta, 12));
                                                res.Name = res.Name.Trim() + " " + name.Trim();
                                                res.IsTentative = await DB.SQLGetBoolean(SQLdta, 18);
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            // With no other account, the contact is added as long
                                            // as the contact itself is not blocked (column 16).
                                            if (!Convert.ToBoolean(await DB.SQLGetBoolean(SQLdta, 16)))
                                            {
                                                res = new ReserTagInfo();
                                                res.ResID = resID;
                                                res.IsConference = isConference;
                                                res.Room = "Conference";
                                                res.Arrival = arrival;
                                                res.Departure = departure;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                res.AccountID = -1;
                                                name = (await DB.SQLGetString(SQLdta, 11));
                                                name = name.Trim();
                                                res.Name = await DB.SQLGetString(SQLdta, 12);
                                                res.Name = name + " " + res.Name.Trim();
                                                res.IsTentative = await DB.SQLGetBoolean(SQLdta, 18);
                                                resers.Add(res);
                                            }
                                        }
                                    }
                                    // Each bill-account row for the reservation becomes another
                                    // conference entry, as long as its contact or its account is
                                    // not POS-blocked.
                                    mSQL = "SELECT S.ContactID,S.AccountID FROM SxReservationBillAccounts S WITH (NOLOCK) WHERE S.ReservationID=" + DBUtils.SQLSetIdParm(resID) + " AND (S.ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=S.ContactID AND BlockFromPOS=" + DatabaseHandler.SQLBoolean(false) + ") OR S.AccountID IN (SELECT AccountID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=S.AccountID AND BlockPOS=" + DatabaseHandler.SQLBoolean(false) + "))";
                                    
                                    // Runs on its own handler while the outer reader on DB is
                                    // still being read.
                                    using (IDatabase DB1 = DatabaseHandler.GetDatabaseHandler(""))
                                    {
                                        DB1.CreateCommand(mSQL, null);
                                        using (DbDataReader SQLdta1 = await DB1.ExecuteReader())
                                        {
                                            while (await SQLdta1.ReadAsync())
                                            {
                                                res = new ReserTagInfo();
                                                res.ResID = resID;
                                                res.IsConference = isConference;
                                                res.Room = "Conference";
                                                res.Arrival = arrival;
                                                res.Departure = departure;
                                                res.ContactID = await DB.SQLGetId(SQLdta1, 0);
                                                res.AccountID = await DB.SQLGetId(SQLdta1, 1);
                                                // Account rows are named from the account and
                                                // contact-only rows as "First - Last". If neither ID
                                                // is positive, or the contact is not found, Name
                                                // stays unset.
                                                if (res.AccountID > 0)
                                                {
                                                    res.Name = await GarletorAccount.GetName(res.AccountID);
                                                    res.Name = res.Name.Trim();
                                                }
                                                else if (res.ContactID > 0)
                                                {
                                                    SdlContactModel c = await SdlContact.getContact(res.ContactID);
                                                    if (c != null)
                                                    {
                                                        res.Name = c.Firstname + " - " + c.Lastname;
                                                    }
                                                }
                                                resers.Add(res);
                                            }
                                        }
                                            // Conference reservations stop here and never reach
                                            // the room-based account and contact entries below.
                                            continue;
                                    }
                                }
                                // Non-conference reservations: the other account is added unless
                                // it is blocked (column 13).
                                if ((await DB.SQLGetId(SQLdta, 7)) > 0)
                                {
                                    if (!(await DB.SQLGetBoolean(SQLdta, 13)))
                                    {
                                        res = new ReserTagInfo();
                                        res.ResID = resID;
                                        res.IsConference = isConference;
                                        res.Room = room;
                                        res.Arrival = arrival;
                                        res.Departure = departure;
                                        // ContactID -1 marks the account entries built from the
                                        // main row for non-conference reservations.
                                        res.ContactID = -1;
                                        res.AccountID = await DB.SQLGetId(SQLdta, 7);
                                        res.Name = await GarletorAccount.GetName(res.AccountID);
                                        res.Name = res.Name.Trim();
                                        res.IsTentative = await DB.SQLGetBoolean(SQLdta, 18);
                                        resers.Add(res);
                                    }
                                }
                                if ((await DB.SQLGetId(SQLdta, 8)) > 0)
                                {
                                    // The agent is added only if it differs from the other account
                                    // and is not blocked, so the same account is never listed
                                    // twice.
                                    if ((await DB.SQLGetId(SQLdta, 7)) != (await DB.SQLGetId(SQLdta, 8)))
                                    {
                                        if(!(await DB.SQLGetBoolean(SQLdta, 14)))
                                        {
                                            res = new ReserTagInfo();
                                            res.ResID = resID;
                                            res.IsConference = isConference;
                                            res.Room = room;
                                            res.Arrival = arrival;
                                            res.Departure = departure;
                                            res.ContactID = -1;
                                            res.AccountID = await DB.SQLGetId(SQLdta, 8);
                                            res.Name = await GarletorAccount.GetName(res.AccountID);
                                            res.Name = res.Name.Trim();
                                            res.IsTentative = await DB.SQLGetBoolean(SQLdta, 18);
                                            resers.Add(res);
                                        }
                                    }
                                }
                                if ((await DB.SQLGetId(SQLdta, 9)) > 0)
                                {
                                    // Agent2 must differ from both the other account and the
                                    // agent. For example, other 5, agent 5 and agent2 7 give
                                    // entries for 5 and 7 only.
                                    if ((await DB.SQLGetId(SQLdta, 9)) != (await DB.SQLGetId(SQLdta, 7)))
                                    {
                                        if ((await DB.SQLGetId(SQLdta, 9)) != (await DB.SQLGetId(SQLdta, 8)))
                                        {
                                            if(!(await DB.SQLGetBoolean(SQLdta, 15)))
                                            {
                                                res = new ReserTagInfo();
                                                res.ResID = resID;
                                                res.IsConference = isConference;
                                                res.Room = room;
                                                res.Arrival = arrival;
                                                res.Departure = departure;
                                                res.ContactID = -1;
                                                res.AccountID = await DB.SQLGetId(SQLdta, 9);
                                                res.Name = await GarletorAccount.GetName(res.AccountID);
                                                res.Name = res.Name.Trim();
                                                res.IsTentative = await DB.SQLGetBoolean(SQLdta, 18);
                                                resers.Add(res);
                                            }
                                        }
                                    }
                                }
                                // The guest contact gets its own entry, with AccountID -1, unless
                                // the contact is blocked.
                                if (!(await DB.SQLGetBoolean(SQLdta, 16)))
                                {
                                    res = new ReserTagInfo();
                                    res.ResID = resID;
                                    res.IsConference = isConference;
                                    res.Room = room;
                                    res.Arrival = arrival;
                                    res.Departure = departure;
                                    res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                    res.AccountID = -1;
                                    name = (await DB.SQLGetString(SQLdta, 11));
                                    name = name.Trim();
                                    res.Name = await DB.SQLGetString(SQLdta, 12);
                                    res.Name = name + " " + res.Name.Trim();
                                    res.IsTentative = await DB.SQLGetBoolean(SQLdta, 18);
                                    resers.Add(res);
                                }
                            }
                            else
                            {
                                // Later rows of a reservation already seen add only that row's
                                // contact, by name, without checking block flags. Conferences are
                                // relabelled "Conference".
                                res = new ReserTagInfo();
                                res.ResID = resID;
                                res.IsConference = isConference;
                                res.Room = room;
                                res.Arrival = arrival;
                                res.Departure = departure;
                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                res.AccountID = -1;
                                res.IsTentative = await DB.SQLGetBoolean(SQLdta, 18);
                                if (isConference)
                                {
                                    res.Room = "Conference";
                                }
                                name = (await DB.SQLGetString(SQLdta, 11));
                                name = name.Trim();
                                res.Name = await DB.SQLGetString(SQLdta, 12);
                                res.Name = name + " " + res.Name.Trim();
                                resers.Add(res);
                            }
                        }
                    }
                        //New 0.9.1.113/114 template sorting - end
                }
            }

            catch (Exception exc)
            {
                // Logs the error, then rethrows it wrapped, so callers see a fixed message with
                // the database error as the inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SalesLog, "Could not find reservations from pos: ", exc);
                throw new Exception("Could not find reservations from pos", exc);
            }
            return resers;
        }

        /// <summary>
        /// Returns true only if at least one unprocessed product survives the filter and is
        /// non-accommodation. A kept product must belong to a reservation, be unprinted and
        /// unblocked, and match a cached product that is active, not NeverSold, and either a small
        /// product or not limited to smaller units. If SdlCache.ListIsNullOrEmpty reports the list
        /// empty, the filter is skipped and the result is false. Any exception also gives false.
        /// </summary>
        public static async Task<bool> CheckIfReservationProductsExist(int pResID, int pAccountID, int pContactID)
        {
            try
            {
                List<ReservationProductDetails> result = await SdhPosTab.GetResUnProcessedProducts(pResID, pAccountID, pContactID);
                result = SdlCache.ListIsNullOrEmpty(result) ? result : result.Where(rr => rr.ReservationID > 0 && !rr.IsPOSPrinted && !rr.BlockPOS && SdlCache.Products.Any(a => a.ProductID == rr.ProductID && a.IsActive && !a.NeverSold && (a.IsSmallProduct || (!a.IsSmallProduct && !a.OnlySoldSmallerUnits)))).ToList<ReservationProductDetails>();
                return !SdlCache.ListIsNullOrEmpty(result) && result.Any(resProd => SdhProduct.IsNonAccommodation(resProd.ProductID));
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public static async Task<bool> IsTableReservationsTentative(List<int> pResIDs)
        {
            // Null or empty input returns false without touching the database.
            if (pResIDs == null || pResIDs.Count <= 0)
            {
                return false;
            }

            bool isTentative = false;
            string resHolderIDs = "SELECT IsTentative FROM SdReservations WITH (NOLOCK) WHERE ReservationID IN ( ";
            // Builds the IN list from the IDs: [12, 15] gives "IN ( 12 , 15 )". IDs with no
            // matching reservation simply return no row.
            for (int r = 0; r < pResIDs.Count; r++)
            {
                if (r > 0)
                {
                    resHolderIDs += " , ";
                }
                resHolderIDs += pResIDs[r].ToString();
            }
            resHolderIDs += " )";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(resHolderIDs, null);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // One tentative reservation is enough to make the whole set count as
                        // tentative.
                        if (await DB.SQLGetBoolean(SQLdta, 0))
                        {
                            isTentative = true;
                        }
                    }
                }
            }
            return isTentative;
        }

        /// <summary>
        /// For Nightsbridge POS, you cannot select a room from the charge list associated with the next reservation.
        /// This routine will be sure that only reservations Inhouse from all the filtered reservations are returned - which will only return inhouse rooms to select from 
        /// when charging a guest in a Nightsbridge POS!
        /// </summary>
        public static async Task<List<ReserTagInfo>> LoadInHouseReservationsForPOS()
        {
            // Passes straight through to SdhPosTab.LoadInHouseReservations; no further filtering
            // is done here.
            return await SdhPosTab.LoadInHouseReservations();
        }

        /// <summary>
        /// Returns one RoomTag per matching reservation, holding guest, group and room names. Null
        /// or empty input returns an empty list without querying.
        /// </summary>
        public static async Task<List<RoomTag>> GetPosTabRoomsList(List<int> pResIDs)
        {
            List<RoomTag> posRooms = new List<RoomTag>();

            if (pResIDs == null || pResIDs.Count <= 0)
            {
                return posRooms;
            }

            try
            {
                // The guest name joins first and last name with a space, and each part is
                // ISNULL-ed so a missing contact does not null the whole column; Trim below strips
                // the leftover space. Unlike LoadPOSPostReservations, this query leaves out
                // conferences and does not filter on tentative status.
                string mSQL = "SELECT SdReservations.ReservationID," +
                              "isnull((SELECT " + SdlCache.GetSharedTableName("SdContacts") + @".Firstname
                            FROM " + SdlCache.GetSharedTableName("SdContacts") + @" WITH (NOLOCK)
                            WHERE " + SdlCache.GetSharedTableName("SdContacts") + @".ContactID = " +
                                      "SdReservations.ContactID), '') + ' ' + " +
                              "isnull((SELECT " + SdlCache.GetSharedTableName("SdContacts") + @".Lastname
                            FROM " + SdlCache.GetSharedTableName("SdContacts") + @" WITH (NOLOCK)
                            WHERE " + SdlCache.GetSharedTableName("SdContacts") + @".ContactID = " +
                                      "SdReservations.ContactID),''), " +
                              "SdReservations.GroupName,SdlProducts.Name " +
                              "FROM SdReservations WITH (NOLOCK) " +
                              "FULL OUTER JOIN SdlProducts WITH (NOLOCK) " +
                              "ON SdlProducts.ProductID=SdReservations.ProductID " +
                              "WHERE SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " " +
                              "AND SdReservations.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " " +
                              "AND SdReservations.IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " " +
                              "AND SdReservations.POSBlock=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);

                if (SdlCache.ActiveVenue.ActiveOutsInPOS)
                {
                    mSQL += " AND (SdReservations.ReservationStatusID=" + ((int)
                        DatabaseHandlers.DatabaseHandler.ReservationStatus.Inhouse).ToString()
                        + " OR SdReservations.ReservationStatusID=" + ((int)
                        DatabaseHandlers.DatabaseHandler.ReservationStatus.DayVisitor).ToString() + ")";
                }
                else
                {
                    mSQL += " AND SdReservations.ReservationStatusID=" + ((int)
                        DatabaseHandlers.DatabaseHandler.ReservationStatus.Inhouse).ToString();
                }

                // Keeps only the requested reservations, with the IN list built the same way as in
                // IsTableReservationsTentative. The FULL OUTER JOIN means a reservation whose
                // product row is missing still appears.
                mSQL += " AND SdReservations.ReservationID IN(";
                for (int r = 0; r < pResIDs.Count; r++)
                {
                    if (r > 0)
                    {
                        mSQL += " , ";
                    }
                    mSQL += pResIDs[r].ToString();
                }
                mSQL += " )";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(mSQL, null);
                    RoomTag room = new RoomTag();
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            room = new RoomTag();
                            room.ReservationID = await DB.SQLGetId(SQLdta, 0);
                            String name = await DB.SQLGetString(SQLdta, 1);
                            room.GuestName = name.Trim();
                            name = await DB.SQLGetString(SQLdta, 2);
                            room.GroupName = name.Trim();
                            name = await DB.SQLGetString(SQLdta, 3);
                            room.RoomName = name.Trim();
                            posRooms.Add(room);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SalesLog, "Could not GetPosTabRoomsList: ", ex);
                throw new Exception("Could not GetPosTabRoomsList", ex);
            }
            return posRooms;
        }

        public static async Task<List<Infrastructure.Common.Structs.ReservationProductDetails>> GetPOSReservationProducts(List<int> pResIDs)
        {
            List<Infrastructure.Common.Structs.ReservationProductDetails> prods = new List<Infrastructure.Common.Structs.ReservationProductDetails>();

            // Loads the in-house list before the argument checks, so this call is made even for
            // empty input.
            List<ReserTagInfo> reservations = await SdhPosTab.LoadInHouseReservations();

            if (pResIDs == null || pResIDs.Count <= 0)
            {
                return prods;
            }

            // With no in-house reservations nothing can match, so an empty list is returned.
            if (reservations == null || reservations.Count <= 0)
            {
                return prods;
            }

            try
            {
                // Every loaded entry with a matching ResID adds its Products. An ID repeated in
                // pResIDs, or a reservation present as several entries, therefore adds its
                // products more than once. A null Products list makes AddRange throw into the
                // catch below.
                foreach (int id in pResIDs)
                {
                    foreach (ReserTagInfo r in reservations)
                    {
                        if (id == r.ResID)
                        {
                            prods.AddRange(r.Products);
                        }
                    }
                }
                return prods;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SalesLog, "Could not GetPOSReservationProducts: ", ex);
                throw new Exception("Could not GetPOSReservationProducts", ex);
            }
        }

        public static async Task<string> GetRoomName(int pReservationID)
        {
            string roomName = string.Empty;
            try
            {
                // Returns "Name - Description" of the reservation's product, with missing parts
                // ISNULL-ed. When no row matches, the result stays string.Empty.
                string mSQL = "SELECT (ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')) FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId = (SELECT R.ProductId FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationId=" + pReservationID.ToString() + ")";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(mSQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            roomName = await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SalesLog, "Could not GetRoomName: ", ex);
                // Rethrows the original exception unchanged after logging, unlike the wrapping
                // used by the other methods here.
                throw;
            }
            return roomName;
        }
    }
}
