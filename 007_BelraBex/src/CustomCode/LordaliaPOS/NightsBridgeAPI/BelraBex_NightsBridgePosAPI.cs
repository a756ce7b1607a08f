/*
 * Posts the charges and payments of a POS table to a guest account in NightsBridge and lists
 * today's in-house rooms so the caller can choose which room to post to. PostTable checks that the
 * server is reachable and loads the table. It then sends the table's unposted transactions as
 * grouped extras and then as individual payments. Each accepted transaction is flagged
 * IsPostedToNightsBridge in SdTransactions, so a later run skips it. When anything was accepted,
 * the table is stamped with the booking ID. All database calls and the remote client are used
 * synchronously by blocking on their tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using NightsbridgePosApi.Api;
using NightsbridgePosApi.Models;
using DatabaseHandlers;
using System.Data;

namespace BelraBex
{
    /// <summary>
    /// Stateless apart from the remote client, so one instance can serve several lookups and posts
    /// for the active venue.
    /// </summary>
    public class NightsBridgePosAPI
    {
        /// <summary>
        /// Client bound at construction to the active venue's NightsBridgeBBID; a venue change made
        /// later is not picked up by an existing instance.
        /// </summary>
        private PosApi mNightsBridgeAPI;

        #region CONSTRUCTORS

        public NightsBridgePosAPI()
        {
            string vNBV7URL = SdlCache.ActiveVenue.NightsBridgeBBID;
            mNightsBridgeAPI = new PosApi(vNBV7URL);
        }

        #endregion CONSTRUCTORS

        public bool IsOnline()
        {
            // PostTable calls this first, so an offline server fails before any database work is
            // done.
            return mNightsBridgeAPI.IsOnline();
        }

        /// <summary>
        /// Returns an empty list, never null, both when nobody is in house and when the call fails,
        /// so callers cannot tell these cases apart.
        /// </summary>
        public List<POSNightsBridgeInHouseRoom> GetInHouseReservations()
        {
            List<POSNightsBridgeInHouseRoom> vNightsBgidgeInHouse = new();

            try
            {
                DateTime vTodayDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate().Date;
                // Today's date with the time stripped is passed as both start and end, so only
                // rooms occupied today are returned.
                InHouseGuests vInHouseGuests = mNightsBridgeAPI.GetInHouseRooms(vTodayDate, vTodayDate);
                if (vInHouseGuests == null || vInHouseGuests.HouseGuests == null || vInHouseGuests.HouseGuests.Count <= 0)
                {
                    return new List<POSNightsBridgeInHouseRoom>();
                }

                foreach (HouseGuest T in vInHouseGuests.HouseGuests)
                {
                    POSNightsBridgeInHouseRoom P = new()
                    {
                        BookingID = T.BookingID,
                        AccountID = T.AccountID,
                        RoomID = T.RoomID,
                        RoomName = T.RoomName,
                        ArrivalDate = T.ArrivalDate,
                        DepartureDate = T.DepartureDate,
                        Clients = new List<POSNightsBridgeClient>()
                    };

                    // Rooms without clients keep the empty Clients list created above rather than
                    // null.
                    if (T.Clients != null && T.Clients.Count > 0)
                    {
                        foreach (Client C in T.Clients)
                        {
                            P.Clients.Add(new POSNightsBridgeClient()
                            {
                                ClientID = C.ClientID,
                                FirstName = C.FirstName,
                                Lastname = C.Lastname,
                                FullName = C.FullName
                            });
                        }
                    }

                    vNightsBgidgeInHouse.Add(P);
                }
            }
            catch (Exception vEX)
            {
                // The failure is logged with an empty message and the exception, and is swallowed
                // by returning an empty list.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.NS_NIGHTSBRIDGE, string.Empty, vEX, false);
                return new List<POSNightsBridgeInHouseRoom>();
            }

            return vNightsBgidgeInHouse;
        }

        /// <summary>
        /// pErrMessage is only set on failure paths; on success the private overload resets it to
        /// an empty string.
        /// </summary>
        public bool PostTable(int pPosTabID, POSNightsBridgeInHouseRoom pNightsBridgeRoom, ref string pErrMessage)
        {
            if (!IsOnline())
            {
                pErrMessage = "Could not connect to the remote NightsBridge server";
                return false;
            }

            // Blocks on the async load; the returned tab is used without a null check.
            SdhPosTabModel vPosTab = SdhPosTab.Load(pPosTabID).Result;

            return postTable(vPosTab, pNightsBridgeRoom, out pErrMessage);
        }

        /// <summary>
        /// Returns true when at least one extra or payment was accepted by NightsBridge, and false
        /// when nothing new was posted, even without an error message.
        /// </summary>
        private bool postTable(SdhPosTabModel pPosTab, POSNightsBridgeInHouseRoom pNightsBridgeRoom, out string pErrMessage)
        {
            bool vExtraPosted = false;
            pErrMessage = string.Empty;

            #region CHECK IF Table is CLOSED
            if (pPosTab.Closed || pPosTab.IsDeleted)
            {
                pErrMessage = "Table is already Closed";
                return false;
            }
            #endregion CHECK IF Table is CLOSED

            #region CHECK IF Nights Bridge Room is VALID
            // Both IDs are sent with every extra and payment, so a room with either ID zero or
            // negative is rejected before any transaction is loaded.
            if (pNightsBridgeRoom.RoomID <= 0 || pNightsBridgeRoom.AccountID <= 0)
            {
                pErrMessage = "NightsBridge Room is invalid";
                return false;
            }
            #endregion CHECK IF Nights Bridge Room is VALID

            try
            {
                #region GET POSTABs TRANSACTIONs
                List<SdhTransactionModel> vTransactions = SdhTransaction.LoadPosTableTransactions(pPosTab.PosTabID).Result;
                string vCurrencyCode = SdlCache.CurrencyCodes.GetCode(SdlCache.ActiveVenue.CurrencyNumber);
                #endregion GET POSTABs TRANSACTIONs

                #region FILTER OUT THE TRANSACTIONS THAT HAVE ALREADY BEEN POSTED
                // One database lookup per transaction; only rows not yet flagged as posted go on,
                // so a table can be posted again to pick up new items without duplicating earlier
                // ones.
                List<SdhTransactionModel> vTransactionsToPost = vTransactions.Where((T) =>
                {
                    return !isPostedToNightsBridge(T).Result;
                }).ToList();
                #endregion FILTER OUT THE TRANSACTIONS THAT HAVE ALREADY BEEN POSTED

                #region POST THE EXTRAS TO NIGHTSBRIDGE
                // Extras go before payments. If a later call throws, the extras already accepted
                // stay flagged, and a retry only sends what remains.
                if (postExtras(vTransactionsToPost, pNightsBridgeRoom, vCurrencyCode))
                {
                    vExtraPosted = true;
                }
                #endregion POST THE EXTRAS TO NIGHTSBRIDGE

                #region POST PAYMENTS
                if (postPayments(vTransactionsToPost, pNightsBridgeRoom))
                {
                    vExtraPosted = true;
                }
                #endregion POST PAYMENTS
            }
            catch (Exception vEX)
            {
                // The message combines the table ID, the exception message and the inner message
                // if there is one, and is both returned and logged.
                pErrMessage = string.Format("There was an error while trying to post the Table({0}) to NightsBridge", pPosTab.PosTabID) + "\n\n" + vEX.Message + "\n" + vEX.InnerException?.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.NS_NIGHTSBRIDGE, pErrMessage, vEX);
                return false;
            }

            if (vExtraPosted)
            {
                // Runs only after at least one item was accepted, and not at all when an exception
                // was caught above.
                setPosTabExternalResID(pPosTab.PosTabID, pNightsBridgeRoom).Wait();
            }

            return vExtraPosted;
        }

        /// <summary>
        /// Maps the POS payment type ID to a NightsBridge type: 1 to Cash, 2 to Card and 4 to
        /// Credit. Any other ID, including 3, becomes Other.
        /// </summary>
        private Payment.PaymentTypes getPaymentTranType(int pPaymentTypeID)
        {
            switch (pPaymentTypeID)
            {
                case 1: return Payment.PaymentTypes.Cash;
                case 2: return Payment.PaymentTypes.Card;
                case 4: return Payment.PaymentTypes.Credit; 
                default: return Payment.PaymentTypes.Other;
            }
        }

        /// <summary>
        /// Sends one extra per group rather than per transaction. A remote call that returns null
        /// or zero IDs leaves that group's transactions unflagged, so they are sent again on the
        /// next post.
        /// </summary>
        private bool postExtras(List<SdhTransactionModel> pTransactions, POSNightsBridgeInHouseRoom pNightsBridgeRoom, string pCurrencyCode)
        {
            bool vExtraPosted = false;
            List<NightsBridgeExtraGroup> vExtraGroups = buildExtraGroups(pTransactions);

            foreach (NightsBridgeExtraGroup T in vExtraGroups)
            {
                // The stock code is the product, expense type or levy name, not an ID.
                string vStockCode = getExtraStockCode(T.Kind, T.IdentifierID);
                // A blank reference taken from the group's first transaction falls back to the
                // stock code, so the NightsBridge line always shows a description.
                string vReference = string.IsNullOrWhiteSpace(T.Reference) ? vStockCode : T.Reference;

                Extra vNewExtra = new()
                {
                    AccountID = pNightsBridgeRoom.AccountID,
                    RoomID = pNightsBridgeRoom.RoomID,
                    TranDate = T.TranDate,
                    Reference = vReference,
                    StockCode = vStockCode,
                    Quantity = T.Quantity,
                    Price = T.UnitPrice,
                    CurrencyCode = pCurrencyCode
                };

                Extra.Response vNBResponse = mNightsBridgeAPI.CreateExtra(pNightsBridgeRoom.AccountID.ToString(), vNewExtra);
                if (vNBResponse != null)
                {
                    // Any positive ID counts as accepted for the return value. markTransAsPosted
                    // itself only writes the flag when both IDs are positive.
                    if (vNBResponse.AccountID > 0 || vNBResponse.ExtraID > 0)
                    {
                        markTransAsPosted(T.TransactionIDs, vNBResponse.AccountID, vNBResponse.ExtraID).Wait();
                        vExtraPosted = true;
                    }
                }
            }

            return vExtraPosted;
        }

        /// <summary>
        /// Only transactions with a positive PaymentTypeID are sent, each one on its own; the rest
        /// were handled as extras or ignored.
        /// </summary>
        private bool postPayments(List<SdhTransactionModel> pTransactions, POSNightsBridgeInHouseRoom pNightsBridgeRoom)
        {
            bool vItemPosted = false;

            foreach (SdhTransactionModel T in pTransactions)
            {
                if (T.PaymentTypeID <= 0)
                {
                    continue;
                }

                Payment vNewPayment = new()
                {
                    AccountID = pNightsBridgeRoom.AccountID,
                    TranDate = T.DateCreated,
                    Reference = string.Format("{0} - (#{1})", T.Comments, T.TransactionID),
                    Amount = T.UnitPrice,
                    TranType = this.getPaymentTranType(T.PaymentTypeID)
                };

                Payment.Response vNBResponse = mNightsBridgeAPI.CreatePayment(pNightsBridgeRoom.AccountID.ToString(), vNewPayment);
                if (vNBResponse != null)
                {
                    // The payment response is judged by the same AccountID and ExtraID fields as
                    // an extra.
                    if (vNBResponse.AccountID > 0 || vNBResponse.ExtraID > 0)
                    {
                        markTransAsPosted(new List<int>() { T.TransactionID }, vNBResponse.AccountID, vNBResponse.ExtraID).Wait();
                        vItemPosted = true;
                    }
                }
            }

            return vItemPosted;
        }

        /// <summary>
        /// Merges transactions that share a kind, an identifier and a unit price into one line with
        /// the summed quantity. For example, product 7 at 25.00 with quantities 1 and 2 plus
        /// product 7 at 30.00 with quantity 1 gives two groups: 3 at 25.00 and 1 at 30.00.
        /// </summary>
        private List<NightsBridgeExtraGroup> buildExtraGroups(List<SdhTransactionModel> pTransactions)
        {
            List<NightsBridgeExtraGroup> vExtras = new();

            foreach (SdhTransactionModel T in pTransactions)
            {
                NightsBridgeExtraType vKind;
                int vIdentifierID;

                // ProductID wins over ExpenseTypeID, which wins over LevyID, so a row carrying
                // several IDs is grouped only once, under the first positive one.
                if (T.ProductID > 0)
                {
                    vKind = NightsBridgeExtraType.Product;
                    vIdentifierID = T.ProductID;
                }
                else if (T.ExpenseTypeID > 0)
                {
                    vKind = NightsBridgeExtraType.Expense;
                    vIdentifierID = T.ExpenseTypeID;
                }
                else if (T.LevyID > 0)
                {
                    vKind = NightsBridgeExtraType.Levy;
                    vIdentifierID = T.LevyID;
                }
                else
                {
                    // Rows with none of the three IDs, such as pure payments, produce no extra.
                    continue;
                }

                // Linear search over the groups built so far, so the cost grows with the square of
                // the transaction count.
                NightsBridgeExtraGroup vExtra = vExtras.FirstOrDefault((g) =>
                {
                    return g.Kind == vKind && g.IdentifierID == vIdentifierID && g.UnitPrice == T.UnitPrice;
                });

                if (vExtra == null)
                {
                    // Date and reference come from the first transaction of the group; later
                    // members only add quantity and their IDs.
                    vExtra = new NightsBridgeExtraGroup()
                    {
                        Kind = vKind,
                        IdentifierID = vIdentifierID,
                        UnitPrice = T.UnitPrice,
                        TranDate = T.DateCreated,
                        Reference = buildExtraReference(T)
                    };
                    vExtras.Add(vExtra);
                }

                // Transaction quantity is cast to decimal to match the group's decimal Quantity
                // sent to NightsBridge.
                vExtra.Quantity += (decimal)T.Quantity;
                vExtra.TransactionIDs.Add(T.TransactionID);
            }

            return vExtras;
        }

        private string getExtraStockCode(NightsBridgeExtraType pType, int pIdentifierID)
        {
            switch (pType)
            {
                case NightsBridgeExtraType.Product:
                    // First throws if the product is not in the cache. The exception reaches
                    // postTable's catch and fails the whole post with an error message.
                    return SdlCache.Products.First((pr) => pr.ProductID == pIdentifierID).Name;
                case NightsBridgeExtraType.Expense:
                    return SdlExpenseType.GetExpenseTypeName(pIdentifierID);
                case NightsBridgeExtraType.Levy:
                    return SdhLevies.GetLevyName(pIdentifierID);
                default:
                    return string.Empty;
            }
        }

        private string buildExtraReference(SdhTransactionModel pTran)
        {
            // Null comments become an empty string, which postExtras then replaces with the stock
            // code.
            string vTranRef = (pTran.Comments ?? string.Empty).Trim();

            // Remove the " (Dbl)" portion if this is a POS Double item.
            if (pTran.IsPOSDouble)
            {
                // For "*2 VODKA TONIC (Dbl) (3-0)*" this gives "*2 VODKA TONIC (3-0)*". The next
                // step cuts at the last '(' and leaves "*2 VODKA TONIC", keeping the leading '*'
                // and order number.
                vTranRef = vTranRef.Replace(" (Dbl)", "").Trim();
            }

            // Item description format is 
            //  *<order within combo> <item description> (<tran combo count>-<item reference within combo>)*
            // e.g *2 VODKA TONIC (3-0)*
            // So remove portion from and including last '(' so we are left with the actual item description
            if (vTranRef.StartsWith("*") && vTranRef.Contains('('))
            {
                vTranRef = vTranRef.Substring(0, vTranRef.LastIndexOf('(')).Trim();
            }

            return vTranRef;
        }

        /// <summary>
        /// The NightsBridge IDs are only checked to be positive, not stored; the update only sets
        /// the posted flag. Errors are logged and never thrown, so the caller still counts the item
        /// as posted even if the flag was not written.
        /// </summary>
        private async Task markTransAsPosted(List<int> pTransactionIDs, int pNBAccountID, int pNBExtraID)
        {
            try
            {
                // Zero or negative IDs, which cannot identify a saved row, are dropped; a null
                // list is treated as empty.
                List<int> vTransactionIDs = (pTransactionIDs ?? new List<int>()).Where((id) => id > 0).ToList();
                if (vTransactionIDs.Count <= 0)
                {
                    return;
                }

                if (pNBAccountID <= 0 || pNBExtraID <= 0)
                {
                    return;
                }

                // All IDs of a group are flagged in one statement, for example "WHERE
                // TransactionID IN(12,15,18)".
                string vTranIDList = string.Join(",", vTransactionIDs);
                string vSql = "UPDATE SdTransactions "
                            + " SET IsPostedToNightsBridge=" + DatabaseHandler.SQLBoolean(true)
                            + " WHERE TransactionID IN(" + vTranIDList + ")";

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(vSql, null);
                    // Zero affected rows is only logged; postTable has no way to see it.
                    if (await DB.ExecuteNonQuery() <= 0)
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.NS_NIGHTSBRIDGE, "Transactions not marked as Posted To NightsBridge ("+ vTranIDList + ")");
                    }
                }
            }
            catch (Exception vEX)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.NS_NIGHTSBRIDGE, "Transactions not marked as Posted To NightsBridge", vEX);
            }
        }

        /// <summary>
        /// Records the NightsBridge booking on the table, so the table can be linked back to the
        /// reservation.
        /// </summary>
        private async Task setPosTabExternalResID(int pPosTabID, POSNightsBridgeInHouseRoom pNightsBridgeRoom)
        {
            try
            {
                // A non-positive BookingID leaves the table unchanged without logging.
                if (pNightsBridgeRoom.BookingID <= 0)
                {
                    return;
                }

                string vSql = "UPDATE SdPosTabs "
                            + "SET ExternalReservationID=" + pNightsBridgeRoom.BookingID.ToString()
                            + " WHERE PosTabID =" + pPosTabID.ToString();

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(vSql, null);
                    if (await DB.ExecuteNonQuery() <= 0)
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.NS_NIGHTSBRIDGE,
                                               string.Format("PosTab was not marked as posted to NightsBridge (PosTabID:{0}, ExternalReservationID:{1})", pPosTabID, pNightsBridgeRoom.BookingID)
                                               );
                    }
                }
            }
            catch (Exception vEX)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.NS_NIGHTSBRIDGE,
                                        string.Format("PosTab was not marked as posted to NightsBridge (PosTabID:{0}, ExternalReservationID:{1})", pPosTabID, pNightsBridgeRoom.BookingID),
                                        vEX);

            }
        }

        /// <summary>
        /// A transaction without a positive ID is treated as unposted and is therefore always sent.
        /// </summary>
        private async Task<bool> isPostedToNightsBridge(SdhTransactionModel pTran)
        {
            if (pTran.TransactionID <= 0)
            {
                return false;
            }

            return await DBUtils.Exists("SdTransactions", 
                                        string.Format("WHERE TransactionID={0} AND IsPostedToNightsBridge={1}", pTran.TransactionID, DatabaseHandler.SQLBoolean(true))
                                        );
        }

        private enum NightsBridgeExtraType
        {
            /// <summary>
            /// Decides which lookup getExtraStockCode uses for the stock code name.
            /// </summary>
            Product, Expense, Levy
        }

        /// <summary>
        /// One outgoing NightsBridge extra, together with the POS transactions it covers, so all of
        /// them can be flagged once the extra is accepted.
        /// </summary>
        private class NightsBridgeExtraGroup
        {
            public NightsBridgeExtraType Kind { get; set; }
            /// <summary>
            /// Defaults to -1 but is always overwritten by buildExtraGroups with a positive ID.
            /// </summary>
            public int IdentifierID { get; set; } = -1;
            public decimal UnitPrice { get; set; }
            /// <summary>
            /// Starts at zero and is increased once for each transaction added to the group.
            /// </summary>
            public decimal Quantity { get; set; }
            public DateTime TranDate { get; set; }
            public string Reference { get; set; } = string.Empty;
            public List<int> TransactionIDs { get; set; } = new List<int>();
        }
    }
}
