/*
 * Reservation helpers for this partial class: they read the contacts linked to a reservation,
 * update its web reference, channel or restored link, and move it to another product, other dates,
 * or both. Most methods open their own handler through DatabaseHandler.GetDatabaseHandler and
 * dispose it. GetContactID can instead run on a handler and transaction the caller supplies. Moves
 * enter through the struct overload, which loads the reservation, or through the ref overloads.
 * These check locks, status, occupancy and rate validity, then rework the accommodation
 * transactions, save the model, record a changed-room row and write an activity entry. The
 * synchronous overloads wait on the async helpers through .Result and .Wait().
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using GuestInfo = Infrastructure.Common.Structs.GuestInfo;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Enums;

namespace BelraBex
{
	public partial class SdhReservation
	{
        /// <summary>
        /// Returns the ContactID stored on the reservation row. It returns -1 when pResID is not
        /// positive or no row matches. A handler passed by the caller is used as is and left open,
        /// and pDBTran lets the read join the caller's transaction.
        /// </summary>
        public static async Task<int> GetContactID(int pResID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pResID <= 0)
                return -1;

            // Records whether this method created the handler, so the finally block disposes only
            // a handler it owns and never the caller's.
            bool doDispose = (DB == null);
            try
            {
                string SQLstr = "SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pResID;
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler();

                DB.CreateCommand(SQLstr, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    // Only the first row is read, and its value is returned through SQLGetId while
                    // the reader is still open.
                    if (await SQLdta.ReadAsync())
                        return await DB.SQLGetId(SQLdta, 0);
                }
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
            // Reached when the reader has no rows.
            return -1;
        }

        /// <summary>
        /// Finds a contact by web reference and returns its ContactID, or -1 when nothing matches
        /// or an error occurs. Without pName it takes the reservation's own ContactID, and the
        /// display name comes from a subquery. With pName it searches every contact linked through
        /// SxReservationContacts whose full name contains pName, using LIKE with a wildcard on both
        /// sides. The out values start as -1 and empty.
        /// </summary>
        public static int GetSurveyContact(string pWebreference, string pName, out int pReservationID, out string pDisplayName)
        {
            pReservationID = -1;
            pDisplayName = string.Empty;
            if (string.IsNullOrEmpty(pWebreference))
                return -1;

            int result = -1;
            try
            {
                string SQLstr;
                // The contacts table name is resolved through SdlCache.GetSharedTableName and
                // spliced into both query forms.
                string contactTable = SdlCache.GetSharedTableName("SdContacts");
                if (string.IsNullOrEmpty(pName))
                    SQLstr = "SELECT ContactID, ReservationID, (SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " + contactTable + " WITH (NOLOCK) WHERE " + contactTable + ".ContactID=SdReservations.ContactID) FROM SdReservations WITH (NOLOCK) WHERE SdReservations.WebResNumber=" + DBUtils.SQLString(pWebreference);
                else
                    SQLstr = "SELECT SxReservationContacts.ContactID, SxReservationContacts.ReservationID, (ISNULL(" + contactTable + ".FirstName,'') + ' ' + ISNULL(" + contactTable + ".LastName,'')) FROM SdReservations WITH (NOLOCK) INNER JOIN SxReservationContacts WITH (NOLOCK) ON SdReservations.ReservationID=SxReservationContacts.ReservationID INNER JOIN " + contactTable + " WITH (NOLOCK) ON SxReservationContacts.ContactID=" + contactTable + ".ContactID WHERE SdReservations.WebResNumber=" + DBUtils.SQLString(pWebreference) + " AND (TRIM(ISNULL(SdContacts.FirstName,'') + ' ' + ISNULL(SdContacts.LastName,'')) LIKE '%' + @Name + '%')";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    // Only the name-search query refers to @Name, so the parameter is added only
                    // in that case.
                    if (!string.IsNullOrEmpty(pName))
                        DB.AddParameter("@Name", System.Data.DbType.String, pName, System.Data.ParameterDirection.Input);
                    using (DbDataReader SQLdta = DB.ExecuteReader().Result)
                    {
                        // Only the first row is used, so when several linked contacts match the
                        // name, the result is whichever row the database returns first.
                        if (SQLdta.Read())
                        {
                            result = DB.SQLGetId(SQLdta, 0).Result;
                            pReservationID = DB.SQLGetId(SQLdta, 1).Result;
                            pDisplayName = DB.SQLGetString(SQLdta, 2).Result;
                            // The name is built as first name, a space and last name, so an empty
                            // part leaves stray spaces. For example, a null FirstName and LastName
                            // "Smith" gives " Smith", which becomes "Smith".
                            if (!string.IsNullOrEmpty(pDisplayName))
                                pDisplayName = pDisplayName.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged against the active venue and not rethrown. Any out value
                // assigned before the failure keeps that value.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the contact whose ContactID equals the reservation's ContactID. When none
        /// matches, it falls back to the first contact in the list, and it returns null for a null
        /// or empty list.
        /// </summary>
        public static SdlContactModel GetMainContact(SdhReservationModel pModel)
        {
            if (pModel.Contacts == null || pModel.Contacts.Count <= 0)
                return null;

            for (int i = 0; i < pModel.Contacts.Count; i++)
            {
                if (pModel.Contacts[i].ContactID == pModel.ContactID)
                    return pModel.Contacts[i];
            }
            return pModel.Contacts[0];
        }

        /// <summary>
        /// Builds one GuestInfo per contact linked to the reservation through
        /// SxReservationContacts. It returns an empty list when pResID is not positive. The inner
        /// join on the titles table means a contact whose TitleID has no title row is not returned.
        /// </summary>
        public static async Task<List<GuestInfo>> GetContactsArray(int pResID)
        {
            List<GuestInfo> contacts = new List<GuestInfo>();
            if (pResID <= 0)
                return contacts;

            // The reader indices below depend on this column order. Column 0 is title plus names,
            // column 8 is the country name, and column 9 counts the contact's reservation links,
            // leaving out reservations that are inactive or marked no-show.
            string SQLstr = "SELECT (" + SdlCache.GetSharedTableName("SdlTitles") + ".Name + ' ' + isnull(C.Firstname,'') + ' ' + C.Lastname),TelNumberCell,TelNumberHome,ContactText1ID,ContactText2ID,CarRegistration1,CarRegistration2,EmailAddress,(SELECT TOP 1 " + SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries")+".CountryID = C.CountryID),(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=C.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(false) + " OR NoShow =" + DatabaseHandler.SQLBoolean(true) + ")),IDNo,PassportNo,AddressHomeAddress,AddressHomeProv,AddressHomeCity,AddressHomeCode FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " WITH (NOLOCK) ON C.TitleID=" + SdlCache.GetSharedTableName("SdlTitles") + ".TitleID INNER JOIN SxReservationContacts WITH (NOLOCK) ON C.ContactID=SxReservationContacts.ContactID WHERE SxReservationContacts.ReservationID=" + pResID;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLstr, null);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        GuestInfo guest = new GuestInfo();
                        string name = await DB.SQLGetString(SQLdta, 0);
                        guest.Name = name;

                        name = await DB.SQLGetString(SQLdta, 1);
                        guest.Cell = name;

                        name = await DB.SQLGetString(SQLdta, 2);
                        guest.Tel = name;

                        // Columns 3 and 4 hold IDs, which are turned into display text through
                        // SdlContactText1 and SdlContactText2 before being stored on the guest.
                        int contID = await DB.SQLGetId(SQLdta, 3);
                        guest.ContactText1 = SdlContactText1.GetContactText1Name(contID);
                        contID = await DB.SQLGetId(SQLdta, 4);
                        guest.ContactText2 = SdlContactText2.GetContactText2Name(contID);

                        name = await DB.SQLGetString(SQLdta, 5);
                        guest.CarReg1No = name;
                        name = await DB.SQLGetString(SQLdta, 6);
                        guest.CarReg2No = name;
                        name = await DB.SQLGetString(SQLdta, 7);
                        guest.Email = name;
                        name = await DB.SQLGetString(SQLdta, 8);
                        guest.Nationality = name;
                        // The visit count is read with SQLGetZeroId and stored on GuestInfo as a
                        // string.
                        contID = await DB.SQLGetZeroId(SQLdta, 9);
                        guest.Visits = contID.ToString();
                        name = await DB.SQLGetString(SQLdta, 10);
                        guest.IDNumber = name;
                        name = await DB.SQLGetString(SQLdta, 11);
                        guest.Passport = name;
                        name = await DB.SQLGetString(SQLdta, 12);
                        guest.AddressHomeAddress = name;
                        name = await DB.SQLGetString(SQLdta, 13);
                        guest.AddressHomeProv = name;
                        name = await DB.SQLGetString(SQLdta, 14);
                        guest.AddressHomeCity = name;
                        name = await DB.SQLGetString(SQLdta, 15);
                        guest.AddressHomeCode = name;
                        contacts.Add(guest);
                    }
                }
            }
            return contacts;
        }

        /// <summary>
        /// Returns true when the reservation has any uncancelled room-type transaction on a product
        /// other than pProductID. This also covers transactions whose TransferedFrom_ReservationID
        /// points at it. The clause starts with joins because DBUtils.Exists receives the base
        /// table name separately. MoveReservationTo uses the result to decide whether charges must
        /// be reworked.
        /// </summary>
        public static async Task<bool> OtherRoomChange(int pResID, int pProductID)
        {
            string SQLstr = " INNER JOIN SdlProducts ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN " +
            "SdlProductTypes ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID WHERE SdlProductTypes.ProductTypeType=" + (int)ProductTypeType.Room + " " +
            "AND SdTransactions.ProductID<>" + pProductID + " " +
            "AND (SdTransactions.ReservationID=" + pResID + " OR TransferedFrom_ReservationID=" + pResID + ") " +
            "AND SdTransactions.Cancel_TransactionID IS NULL";
            return await DBUtils.Exists("SdTransactions", SQLstr);
        }

        /// <summary>
        /// Sets Restored_ReservationID on the reservation row. Any failure is rethrown as a new
        /// Exception that keeps the original as its inner exception.
        /// </summary>
        public static async Task UpdateRestoredID(int pResID, int pRestoredID)
        {
            try
            {
                string SQLstr = "UPDATE SdReservations SET Restored_ReservationID=" + pRestoredID + " WHERE ReservationID=" + pResID;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not change the reservationID", ex);
            }
        }

        /// <summary>
        /// UPdates the Web reference and Channel of a Reservation and creates the relvant Activity log
        /// </summary>
        /// <param name="pReservationID">Reservation ID</param>
        /// <param name="pWebReference">New Web Ref. nr.</param>
        /// <param name="pChannelID">New Channel ID</param>
        /// <param name="pActiveUserID">Active User ID</param>
        public static async Task<bool> UpdateWebReference(int pReservationID, string pWebReference, int pChannelID, int pActiveUserID)
        {
            bool updated = false;
            try
            {
                string SQLstr = "UPDATE SdReservations SET WebResNumber=@WebResNumber,ChannelID=@ChannelID WHERE ReservationID=@ReservationID";

                // The reservation is loaded before the update so its old web reference and channel
                // are still available for the comparisons and activity text below.
                SdhReservationModel reservation = await Load(pReservationID);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    DB.AddParameter("@WebResNumber", System.Data.DbType.String, DBUtils.SQLStringPar(pWebReference), System.Data.ParameterDirection.Input);
                    // The channel is sent as a 16-bit value, so channel IDs must fit that range.
                    DB.AddParameter("@ChannelID", System.Data.DbType.Int16, DBUtils.SQLSetIdParm(pChannelID), System.Data.ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pReservationID), System.Data.ParameterDirection.Input);
                    int result = await DB.ExecuteNonQuery();
                    // Counts as updated only when at least one row changed. An unknown
                    // ReservationID gives false, with no availability push or activity entry.
                    updated = (result > 0);
                }

                if (updated == true)
                {
                    bool updatedAvail = false;
                    // The availability push and each activity entry happen only for the field that
                    // actually changed. The updatedAvail flag ensures one push, not two, when the
                    // web reference and channel both change.
                    if (reservation.WebResNumber != pWebReference)
                    {
                        //Update Availability as channel key has been changed
                        await SRSInterface.AddAvail(pReservationID);
                        updatedAvail = true;
                        await SdlActivityLog.AddActivity("User updated web ref number from " + reservation.WebResNumber + " to " + pWebReference, ActivityCategory.ReservationChanged, pReservationID, pActiveUserID);
                    }
                    if (reservation.ChannelID != pChannelID)
                    {
                        if (updatedAvail == false)
                        {
                            //Update Availability as channel key has been changed
                            await SRSInterface.AddAvail(pReservationID);
                        }
                        await SdlActivityLog.AddActivity("User changed channel on reservation from " + reservation.ChannelID + " to " + pChannelID, ActivityCategory.ReservationChanged, pReservationID, pActiveUserID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in the availability push or activity logging, surfaces as
                // one wrapped exception. The row update may already have been committed by then.
                throw new Exception("Could not update WebResNumber", ex);
            }
            return updated;
        }
        /// <summary>
        /// Keeps the reservation's current arrival and departure, so only the product changes and
        /// datesChanged stays false in the main overload.
        /// </summary>
        public static bool MoveReservationTo(ref SdhReservationModel moveRes, int prodID, bool doRates, out string pMessage, out string pMessageHeader, bool pApplyTargetRate, int pActiveUserID)
        {
            return MoveReservationTo(ref moveRes, moveRes.DateArrival, moveRes.DateDeparture, prodID, doRates, out pMessage, out pMessageHeader, pApplyTargetRate, pActiveUserID);
        }
        /// <summary>
        /// Entry point driven by a request struct. It loads the reservation itself, always passes
        /// doRates true, and returns a default failure response when the ID is not positive or the
        /// load finds nothing.
        /// </summary>
        public static ResponseStruct MoveReservationTo(MoveReservationStruct pMoveResDetails, int pActiveUserID)
        {
            ResponseStruct retRes = new ResponseStruct
            {
                MessageText = "Failed to move reservation",
                CaptionText = "Move Failed",
                Result = false
            };

            if (pMoveResDetails.ReservationID <= 0) return retRes;
            // Blocks on the async load. A null model or one with no positive ID returns the
            // default failure text.
            SdhReservationModel moveRes = Load(pMoveResDetails.ReservationID).Result;
            if (moveRes == null || moveRes.ReservationID <= 0) return retRes;

            string pMessage;
            string pMessageHeader;
            retRes.Result = MoveReservationTo(ref moveRes, pMoveResDetails.DateArrival, pMoveResDetails.DateDeparture, pMoveResDetails.ProductID, true, out pMessage, out pMessageHeader,
                pMoveResDetails.ApplyTargetRate, pActiveUserID, pMoveResDetails.NoLongStay);
            // The caption is cleared whatever the outcome, and the header produced by the move is
            // dropped.
            retRes.CaptionText = string.Empty;
            retRes.MessageText = pMessage;

            // When the move gave no message, a generic success or failure text is chosen from
            // Result.
            if (string.IsNullOrEmpty(pMessage))
                retRes.MessageText = retRes.Result == false ? "Error moving Booking." : "Booking Moved Successfully.";
            return retRes;
        }

        /// <summary>
        /// Core move. It returns false with pMessage and pMessageHeader set when a rule rejects the
        /// move; otherwise it returns moveRes.Saved. Because moveRes is passed by ref, the caller's
        /// variable is replaced by the model returned from Save, and early rejections still leave
        /// IsTempStorage cleared on it.
        /// </summary>
        public static bool MoveReservationTo(ref SdhReservationModel moveRes, DateTime pArrivalDate, DateTime pDepartDate, int prodID, bool doRates, out string pMessage, out string pMessageHeader,
             bool pApplyTargetRate, int pActiveUserID, bool pNoLongStay = false)
        {
            pMessage = "";
            pMessageHeader = "";
            bool datesChanged = false;
            bool doChargeChange = false;
            SdhReservationModel groupReservation = null;
            // The original dates are captured before any branch changes moveRes, so the activity
            // text can report old and new ranges.
            DateTime oldArrivalDate = moveRes.DateArrival;
            DateTime oldDepartDate = moveRes.DateDeparture;

            // The group reservation is loaded so the invoiced check below can use the group's
            // reservation and contact instead of this one's.
            if (moveRes.GroupReservationFolio > 0)
            {
                groupReservation = Load(moveRes.GroupReservationFolio).Result;
            }

            if (moveRes == null) return false;

            // When originalActivity is true, the closing activity entry is skipped. It is set for
            // temp-storage reservations, and later when the rate branch has already logged the
            // move. IsTempStorage is then cleared so the saves below store the reservation as a
            // normal one.
            bool originalActivity = false;

            if (moveRes.IsTempStorage)
                originalActivity = true;
            moveRes.IsTempStorage = false;

            // A reservation locked in the conference system cannot move at all. This check runs
            // before the status and occupancy rules.
            if (IsRoomsLocked(moveRes.ConfResID).Result)
            {
                pMessage = "Reservation locked in conference system";
                pMessageHeader = "Lordalia";
                return false;
            }

            if (moveRes.NoMove)
            {
                pMessageHeader = "Move Booking";
                pMessage = "This reservation is not allowed to move.";
                return false;
            }

            // Reservations awaiting deposit or already cancelled are rejected before any product
            // lookup.
            if (moveRes.ReservationStatusID == (int)ReservationStatusType.AwaitingDeposit || moveRes.ReservationStatusID == (int)ReservationStatusType.Cancelled)
            {
                pMessageHeader = "Move Booking";
                pMessage = "You may not move a reservation with this status.";
                return false;
            }


            // The current product supplies the type comparison and the "from" part of the activity
            // text. A missing product, an unset type, or a non-positive target returns false with
            // empty messages.
            SdhProductModel product = SdhProduct.GetProduct(moveRes.ProductID);
            if (product == null || product.ProductTypeID <= 0 || prodID <= 0) return false;
            // Applies only to in-house guests. The move fails if the target product already holds
            // another in-house reservation, with this reservation excluded from the count.
            if (moveRes.ReservationStatusID == (int)ReservationStatusType.InHouse)
            {
                int count = SdlVenueInfo.CountReservationStatusOnProduct(prodID, (int)ReservationStatusType.InHouse, moveRes.ReservationID).Result;
                if (count > 0)
                {
                    pMessageHeader = "Move Booking";
                    pMessage = "System does not allow you to have two in-house reservations in the same room.";
                    return false;
                }
            }

            if (moveRes.NoMove && moveRes.NoShow)
            {
                pMessageHeader = "Move Booking";
                pMessage = "This Reservation is locked, may not move to another Product";
                return false;
            }

            // Dates are compared on their date parts only, so a change of time alone does not
            // count. The conference date lock is checked only when a date really differs.
            if ((pArrivalDate.Date != moveRes.DateArrival.Date) || (pDepartDate.Date != moveRes.DateDeparture.Date))
            {
                if (IsDatesLockedFromConferences(moveRes.ConfResID).Result)
                {
                    pMessage = "Dates locked in conference system";
                    pMessageHeader = "Lordalia";
                    return false;
                }
                datesChanged = true;
            }

            // Occupancy is checked over the new dates on the target product, excluding this
            // reservation, so moving within its own current slot does not collide with itself.
            if (SdlVenueInfo.CountReservationsOnProduct(pArrivalDate, pDepartDate, "", "", prodID, moveRes.ReservationID).Result > 0)
            {
                pMessageHeader = "Move Booking";
                pMessage = "Room already reserved, select an empty room...";
                return false;
            }

            SdhProductModel newProduct = SdhProduct.GetProduct(prodID);
            // The type counts as different only when the new product is active, not hidden and of
            // another type. An inactive or hidden target is treated as the same type, which leads
            // to the charge-move path instead of repricing.
            bool diffProdType = (newProduct != null && newProduct.IsActive == true && newProduct.IsHidden == false && newProduct.ProductTypeID != product.ProductTypeID);

            // productExist writes pMessage. On failure a fixed text replaces it; on success
            // pMessage keeps whatever productExist set until a later assignment.
            if (!SdhMonthRates.productExist(prodID, moveRes.RateNameID, out pMessage, pArrivalDate))
            {
                pMessageHeader = "Move Booking";
                pMessage = "Rate not valid for this room. Please select a different room";
                return false;
            }
            string activityText = ("User moved reservation from " + product.Name + " - " + product.Description + " to " + newProduct.Name + " - " + newProduct.Description);

            // With doRates false, no transactions are touched, and the method goes straight to the
            // common save after skipRates.
            if (doRates)
            {
                bool aTran = false;
                // aTran is true only when the dates are unchanged and the reservation has no
                // accommodation charge yet.
                if (!datesChanged)
                    aTran = SdhTransaction.AccomChargeExist(moveRes.ReservationID).Result ? false : true;

                // Charges are reworked only when the dates change, when room charges exist on
                // another product, or when no accommodation charge exists. Otherwise the charges
                // are left alone.
                if ((datesChanged == true || OtherRoomChange(moveRes.ReservationID, prodID).Result) || aTran)
                {
                    if (!datesChanged)
                    {
                        // With unchanged dates and everything already invoiced, checked on the
                        // group reservation when the folio is above -1, repricing is skipped.
                        // Control jumps to skipRates with doChargeChange set.
                        if (SdhInvoice.IsAllTransactionsInvoiced(moveRes.GroupReservationFolio > -1 ? groupReservation.ReservationID : moveRes.ReservationID, -1, moveRes.GroupReservationFolio > -1 ? groupReservation.ContactID : moveRes.ContactID).Result)
                        {
                            doChargeChange = true;
                            goto skipRates;
                        }
                    }

                    // Recalculation happens only for a change of product type or dates. A
                    // same-type move on the same dates just moves the existing charges through
                    // ChangeRoomCharges.
                    if (diffProdType || datesChanged)
                    {
                        if (pApplyTargetRate || datesChanged)
                        {
                            bool bret;
                            List<string> errorMessage;
                            // The arrival date before the move is the reference for shifting
                            // transaction dates and for regenerating group charges.
                            DateTime dbCurrentArrivalDate = moveRes.DateArrival;
                            if (pApplyTargetRate)
                            {
                                // Target-rate path: accommodation charges are reversed over the
                                // group folio's transactions, or the reservation's own, and fresh
                                // charges are generated only after the save further down.
                                bret = SdhTransaction.ReverseAccom(moveRes, out errorMessage, "Moved Reservation", pActiveUserID,
                                    SdhTransaction.GetResGroupTrans((moveRes.GroupReservationFolio > -1 ? moveRes.GroupReservationFolio : moveRes.ReservationID),
                                    (moveRes.GroupReservationFolio > -1), true).Result);
                            }
                            else
                            {
                                // Shifts each transaction that has a product by the arrival
                                // offset. For example, arrival moving from the 10th to the 13th
                                // adds 3 days. For 24-hour stays the offset uses date parts only.
                                // Otherwise it uses whole days of the full time span, so 2.5 days
                                // shifts by 2.
                                List<SdhTransactionModel> trans = SdhTransaction.GetSingleResTrans(moveRes.ReservationID).Result;
                                if (!SdlCache.ListIsNullOrEmpty(trans))
                                {
                                    for (int i = 0; i < trans.Count; i++)
                                    {
                                        if (trans[i].ProductID > 0)
                                        {
                                            trans[i].DateEffective = (moveRes.Is24Hours ? trans[i].DateEffective.AddDays((pArrivalDate.Date - dbCurrentArrivalDate.Date).Days) : trans[i].DateEffective.AddDays((pArrivalDate - dbCurrentArrivalDate).Days));
                                            if (!SdhProduct.IsNonAccommodation(trans[i].ProductID)) //Dont change products on non accom charges
                                            {
                                                trans[i].ProductID = prodID;
                                                trans[i].Comments = newProduct.Description;
                                            }
                                            
                                            // Each changed transaction is written at once, and the
                                            // list entry is replaced with the result returned by
                                            // EditTransaction.
                                            trans[i] = SdhTransaction.EditTransaction(trans[i], "Moved Reservation", pActiveUserID, true, false, -1, trans[i].PosTabID > 0).Result;
                                        }
                                    }
                                }

                                // Extra charges are generated only when the new stay has more
                                // nights than the current one. For example, going from 3 nights to
                                // 5 generates candidates for the added nights.
                                if ((pDepartDate - pArrivalDate).Days > (moveRes.DateDeparture - moveRes.DateArrival).Days)
                                {
                                    // The model's dates are set before ChargeReservation so the
                                    // candidates cover the new range.
                                    if (datesChanged)
                                    {
                                        moveRes.DateArrival = pArrivalDate;
                                        moveRes.DateDeparture = pDepartDate;
                                    }

                                    SdhTransactionGenerate gen = new SdhTransactionGenerate();
                                    var tempTrans = gen.ChargeReservation(moveRes, false, moveRes.RateNameID, pActiveUserID, true, true, pNoLongStay).Result;
                                    if (!SdlCache.ListIsNullOrEmpty(tempTrans) && !SdlCache.ListIsNullOrEmpty(trans))
                                    {
                                        for (int i = 0; i < tempTrans.Count; ++i)
                                        {
                                            // A candidate is saved only when no shifted
                                            // transaction already sits on the target product on
                                            // that date, so existing nights are not charged twice.
                                            // Nothing is added when either list is empty.
                                            if (!trans.Any(T => T.ProductID == prodID && T.DateEffective == tempTrans[i].DateEffective))
                                            {
                                                tempTrans[i].ProductID = prodID;
                                                tempTrans[i].Comments = newProduct.Description;
                                                tempTrans[i] = SdhTransaction.SaveResTran(tempTrans[i], pActiveUserID, true).Result;
                                            }
                                        }
                                    }
                                }
                                // The list is reloaded so CheckTransactionDates sees the edits and
                                // additions. Its result alone decides whether the save in the next
                                // block runs.
                                trans = SdhTransaction.GetSingleResTrans(moveRes.ReservationID).Result;
                                bret = SdhTransaction.CheckTransactionDates(moveRes.ReservationID, moveRes.Is24Hours, moveRes.IsConfRoom, moveRes.IsConference, pArrivalDate, pDepartDate, trans, out errorMessage, pActiveUserID, dbCurrentArrivalDate);
                            }

                            // When bret is false, nothing is saved here. Execution still continues
                            // to skipRates and the common save below.
                            if (bret)
                            {
                                errorMessage = new List<string>();
                                activityText = ("User moved reservation from " + product.Name + " - " + product.Description + " to " + newProduct.Name + " - " + newProduct.Description);
                                if (datesChanged)
                                {
                                    moveRes.DateArrival = pArrivalDate;
                                    moveRes.DateDeparture = pDepartDate;
                                    activityText = activityText + ". Dates changed from (" + oldArrivalDate.ToString("dd/MM/yyyy") + " - " + oldDepartDate.ToString("dd/MM/yyyy") + ") to (" + pArrivalDate.ToString("dd/MM/yyyy") + " - " + pDepartDate.ToString("dd/MM/yyyy") + ")";
                                }
                                moveRes.ProductID = prodID;
                                // First save. moveRes becomes the returned model, and only a model
                                // with Saved set goes on to logging and rate generation.
                                moveRes = Save(moveRes, pActiveUserID).Result;
                                if (moveRes.Saved)
                                {
                                    // The move is logged here, and originalActivity is set so the
                                    // closing log does not record it a second time.
                                    SdlActivityLog.AddActivity(activityText, ActivityCategory.ReservationChanged, moveRes.ReservationID, pActiveUserID).Wait();
                                    originalActivity = true;
                                    if(pApplyTargetRate)
                                    {
                                        List<SdhTransactionModel> newTranses = null;
                                        var gen = new SdhTransactionGenerate();
                                        // Grouped or conference reservations regenerate charges
                                        // for the whole folio from the old arrival date. A single
                                        // reservation is charged and then has its transaction
                                        // dates checked against its saved range.
                                        if (moveRes.GroupReservationFolio > 0 || moveRes.ConfResID > 0)
                                        {
                                            gen.ChargeGroupReservations(moveRes.GroupReservationFolio, moveRes.ChargeMaster, pActiveUserID, dbCurrentArrivalDate).Wait();
                                            newTranses = SdhTransaction.GetResGroupTrans(moveRes.GroupReservationFolio, true).Result;
                                        }
                                        else
                                        {
                                            newTranses = gen.ChargeReservation(moveRes, true, moveRes.RateNameID, pActiveUserID, true, true, pNoLongStay).Result;
                                            var newTransList = SdhTransaction.GetSingleResTrans(moveRes.ReservationID).Result;
                                            SdhTransaction.CheckTransactionDates(moveRes.ReservationID, moveRes.Is24Hours, moveRes.IsConfRoom, moveRes.IsConference, moveRes.DateArrival, moveRes.DateDeparture, newTransList, out errorMessage, pActiveUserID, dbCurrentArrivalDate);
                                        }

                                        // Short-stay reservations skip the zero-rate check.
                                        if (moveRes.ResTypeID != (int)ReservationType.ShortStay)
                                        {
                                            if (newTranses != null)
                                            {
                                                bool zeroAmount = false;
                                                pMessage = "No rate has been defined for the following:\n";
                                                for (int i = 0; i < newTranses.Count; i++)
                                                {
                                                    // Each zero-amount transaction adds a line of date,
                                                    // product name and description to the message. Any
                                                    // such line makes the method return false, even
                                                    // though the reservation and its activity entry have
                                                    // already been saved.
                                                    if (newTranses[i].Amount == 0.00m)
                                                    {
                                                        zeroAmount = true;
                                                        pMessage += "\n" + newTranses[i].DateEffective.ToString("dd MMMM yyyy") + " - " + SdhProduct.GetProductName(newTranses[i].ProductID) + " - " + SdhProduct.GetProductDescription(newTranses[i].ProductID);
                                                        pMessageHeader = "Rates";
                                                    }
                                                }
                                                if (zeroAmount)
                                                    return false;
                                                else
                                                {
                                                    // Messages are cleared so a successful repricing
                                                    // returns no text.
                                                    pMessage = "";
                                                    pMessageHeader = "";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // 01/2016 - ALWAYS NEED TO DO THIS WHEN THE DATES HAVE NOT CHANGED. THIS WILL BE JOST TO MOVE THE TRANSACTIONS TO THE NEW PRODUCT AND NOT RECALCULATE..
                            doChargeChange = true;
                        }
                    }
                    else
                        doChargeChange = true;
                }
            }

            // Reached both by the goto and by normal flow. ChangeRoomCharges receives
            // moveRes.ProductID as the source and prodID as the target, so it must run before
            // ProductID is overwritten below.
            skipRates:
            if (doChargeChange)
                ChangeRoomCharges(moveRes.ReservationID, moveRes.ProductID, prodID, moveRes.DateArrival, moveRes.DateDeparture).Wait();

            // The date change and any new auto-cancel date are added to the activity text, and the
            // model takes the new dates before the final save.
            if (datesChanged)
            {
                activityText = activityText + ". Dates changed from (" + oldArrivalDate.ToString("dd/MM/yyyy") + " - " + oldDepartDate.ToString("dd/MM/yyyy") + ") to (" + pArrivalDate.ToString("dd/MM/yyyy") + " - " + pDepartDate.ToString("dd/MM/yyyy") + ")";
                moveRes.DateArrival = pArrivalDate;
                moveRes.DateDeparture = pDepartDate;
                // The auto-cancel date is recalculated only when the venue uses auto-cancel and
                // the reservation is awaiting confirmation.
                if (SdlCache.ActiveVenue.AutoCancelReservations && moveRes.ReservationStatusID == (int)ReservationStatusType.AwaitingConfirmation)
                {
                    AutoCancelReservationsModel modifyAutoCancel = AutoCancelReservations.Load().Result;

                    DateTime currentDate = moveRes.AutoCancelDate;
                    // With ByCreatedDate and CancelDays 3, a booking created on the 1st cancels on
                    // the 4th. Otherwise an arrival on the 20th gives the 17th.
                    DateTime cancelDate = (modifyAutoCancel.ByCreatedDate) ? moveRes.DateCreated.AddDays(modifyAutoCancel.CancelDays) : moveRes.DateArrival.AddDays(-modifyAutoCancel.CancelDays);

                    moveRes.AutoCancelDate = cancelDate;
                    activityText = activityText + ". Auto Cancel Date changed from (" + currentDate.ToString("dd/MM/yyyy") + ") to (" + cancelDate.ToString("dd/MM/yyyy") + ")";
                }
            }
            moveRes.ProductID = prodID;
            // Common final save, which runs on every path that reaches here, including after the
            // save in the rate branch. Its Saved flag is the method's result.
            moveRes = Save(moveRes, pActiveUserID).Result;

            // A changed-room record is written only when the product really differs from the
            // original and the save succeeded.
            if (product.ProductID != moveRes.ProductID && moveRes.Saved)
            {
                SdlChangedRooms.Save(new SdlChangedRoomsModel
                {
                    ReservationID = moveRes.ReservationID,
                    OldProductID = product.ProductID,
                    NewProductID = moveRes.ProductID,
                    DateChanged = Methods.GetCurrentDate()
                }).Wait();
            }
            // The closing activity entry is written unless the move was already logged or the
            // reservation came from temp storage.
            if (!originalActivity && moveRes.Saved)
                 SdlActivityLog.AddActivity(activityText, ActivityCategory.ReservationChanged, moveRes.ReservationID, pActiveUserID).Wait();
            return moveRes.Saved;
        }

        /// <summary>
        /// Returns false as soon as the reservation has any invoice that is not cancelled, and true
        /// when it has none. Errors are logged and also give true.
        /// </summary>
        public static async Task<bool> CheckInvoiceDates1(int pReservationID, DateTime pNewArrivalDate, DateTime pNewDepartureDate, DateTime pOldArrivalDate, DateTime pOldDepartDate)
        {
            try
            {
                string SQLstr = "SELECT SdInvoices.IssueDate FROM SdInvoices WITH (NOLOCK) " +
                    "Where SdInvoices.ReservationID = " + pReservationID +
                    " AND SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(false);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if ((SQLdta != null) && (SQLdta.HasRows))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                DateTime IssueDate = await DB.SQLGetDateTime(SQLdta, 0);
                                // The first row found is enough to return false.
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                // A failed query is logged and treated the same as having no invoices.
                return true;
            }
            return true;
        }
    }
}
