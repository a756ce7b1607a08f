/*
 * Picks a remote-reservations controller for the active venue and implements the
 * NightsBridge-backed one. RemoteReservationsWrapper builds a new IRemoteReservations on every
 * call, and its helpers read SystemType or IsActive from that fresh instance.
 * NightsBridgeRemoteReservationsController checks that the server is reachable through
 * NightsBridgePosAPI, fetches in-house guests, and posts a POS tab against a booking before
 * closing the tab locally. Its account and batch-reversal members throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Infrastructure.Common.Enums;
using Logging;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers
{
    public class RemoteReservationsWrapper
    {
        /// <summary>
        /// A new controller is built on every call from SdlCache.ActiveVenue. A non-empty
        /// NightsBridgeBBID selects the NightsBridge controller; a null or empty one selects
        /// LordaliaRemoteReservationsController.
        /// </summary>
        public static IRemoteReservations GetRemoteReservations()
        {
            IRemoteReservations myResType = null;
            if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.NightsBridgeBBID))
            {
                myResType = new NightsBridgeRemoteReservationsController();
            }
            else
            {
                myResType = new LordaliaRemoteReservationsController();
            }
            return myResType;
        }

        /// <summary>
        /// Each call builds a fresh controller, so the result follows the active venue at the
        /// moment of the call.
        /// </summary>
        public static RemoteResTypeEnum GetResTypeEnum()
        {
            return GetRemoteReservations().SystemType;
        }

        public static bool GetResIsActive()
        {
            return GetRemoteReservations().IsActive();
        }

    }

    public class NightsBridgeRemoteReservationsController : IRemoteReservations
    {
        public RemoteResTypeEnum SystemType => RemoteResTypeEnum.NightsBridge;

        #region Is Active
        // Is the remote reservations system active for this venue?
        public bool IsActive()
        {
            // This is the same test the wrapper uses to choose this class, so an instance handed
            // out by the wrapper reports active.
            if (string.IsNullOrEmpty(SdlCache.ActiveVenue.NightsBridgeBBID))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region CanAccessServer
        public bool CanAccessServer()
        {
            // A new API object is created per call and nothing is cached, so every call asks the
            // server again.
            NightsBridgePosAPI _NightsBridgePosAPI = new NightsBridgePosAPI();
            return _NightsBridgePosAPI.IsOnline();
        }
        #endregion


        #region GetInHouseGuests
        public List<T> GetInHouseGuests<T>()
        {
            // Returns null rather than an empty list when the server is unreachable, so callers
            // must null-check.
            if (!CanAccessServer())
            {
                return null;
            }
            NightsBridgePosAPI _NightsBridgePosAPI = new NightsBridgePosAPI();
            var invGuests = _NightsBridgePosAPI.GetInHouseReservations();
            // T must be the exact element type of the list GetInHouseReservations returns.
            // Otherwise the as-cast yields null and Cast<T> throws.
            return ((object)invGuests as List<T>).Cast<T>().ToList();
        }
        #endregion

        #region PostTable
        /// <summary>
        /// Posts the table to NightsBridge
        /// </summary>
        /// <param name="pPostingsObjct">NightsBridgePostingsStruct</param>
        /// <param name="pActiveUserID">User ID to use for logging</param>
        /// <param name="pErrMessage">Can send back an error message</param>
        /// <returns>True if success</returns>
        public bool PostTable<T>(T pPostingsObjct, int pActiveUserID, string pLordaliaAPI, out string pErrMessage)
        {
            pErrMessage = string.Empty;
            // The generic argument must actually be a NightsBridgePostingsStruct, boxed through
            // object. Any other type throws InvalidCastException here.
            NightsBridgePostingsStruct pPostObj = (NightsBridgePostingsStruct)(object)pPostingsObjct;
            // A booking ID of zero or less is rejected before any network call is made.
            if (pPostObj.NightsBridgeRes.BookingID <= 0)
            {
                pErrMessage = "There must be a NightsBridge BookingID";
                return false;
            }

            NightsBridgePosAPI _NightsBridgePosAPI = new NightsBridgePosAPI();
            // On failure the API may write its own reason into pErrMessage through the ref
            // parameter.
            if (_NightsBridgePosAPI.PostTable(pPostObj.PosTabID, pPostObj.NightsBridgeRes, ref pErrMessage)) // Post to NightsBridge
            {
                // Result blocks the calling thread until the tab has loaded.
                var pPostTab = SdhPosTab.Load(pPostObj.PosTabID).Result;
                // The booking ID is set before CloseTable, so the tab being closed carries the
                // external reservation link.
                pPostTab.ExternalReservationID = pPostObj.NightsBridgeRes.BookingID;
                // Table posted successfully so far so good, so set external reservation id and close
                ActivityLogsController.AddPosActivity($"Posted Pos Table (#{ pPostObj.PosTabID}) to NightsBridge with BookingID # : {pPostObj.NightsBridgeRes.BookingID}", pPostObj.PosTabID, pActiveUserID).Wait();

                TablesController.CloseTable(pPostTab, pActiveUserID, string.Empty, pLordaliaAPI, false).Wait();

                // Clears any text the API may have written, so a success always returns an empty
                // message.
                pErrMessage = string.Empty;
                return true;
            }
            else
            {
                // Supplies a default message when the API returned false without giving a reason.
                if (string.IsNullOrEmpty(pErrMessage))
                {
                    pErrMessage = "Unknown ERROR while attempting to post table";
                }

            }

            return false;
        }
        #endregion

        #region GetRemoteAccounts
        //returns a list of accounts with outstanding balances from an external source,
        public List<T> GetRemoteAccounts<T>()
        {
            // Accounts are not supported here, so callers should check SystemType before calling
            // any member of this region.
            throw new NotImplementedException("NightsBridge Remote Res Does not implement accounts");
        }

        //returns the balance that is owed to the venue on the account.
        public decimal GetRemoteAccountBalance(int pAccID)
        {
            throw new NotImplementedException("NightsBridge Remote Res Does not implement accounts");
        }

        public bool CloseToAccount(SdhPosTabModel pPosTab, out RemotePOSPrintDetails pPrintDetails, ref ReserTagInfo pReserTag)
        {
            // The out parameter has to be assigned before the throw for the method to compile.
            pPrintDetails = default(RemotePOSPrintDetails);
            throw new NotImplementedException("NightsBridge Remote Res Does not implement accounts");
        }
        #endregion

        #region ReverseBatch

        public bool ReverseBatch(ref SdhPosTabModel pPosTab)
        {
            throw new NotImplementedException("NightsBridge Remote Res Does not implement Reverse Batch");

        }

        #endregion
    }
}
