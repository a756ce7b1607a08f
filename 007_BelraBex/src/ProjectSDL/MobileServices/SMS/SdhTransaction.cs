/*
 * Helpers around the SdTransactions table: recording an internet credit-card deposit against a
 * reservation or account, reversing every live transaction that shares a POS receipt, and
 * answering existence or sum questions by receipt, CRS id, refund link, export state or commission
 * type. Most reads build a WHERE clause as text and either hand it to DBUtils.Exists or run it
 * through a disposable IDatabase handler, reading the first column of the first row. Several
 * checks treat a row as live only while Cancel_TransactionID is NULL. The deposit path chains
 * saving the transaction, updating the reservation, changing its status and writing a staff note,
 * in that order. Reversal checks every matched transaction before it cancels any of them.
 */
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.SHD.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;
using BelraBex.ESD.Malawi;
#region NIGHTSBRIDGE
#endregion
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Wrapper;
using CommunicationModels = Infrastructure.Common.Models;
using DatabaseHandler = DatabaseHandlers.DatabaseHandler;
using IDatabase = DatabaseHandlers.DatabaseInterface.IDatabase;
using WebModels = Infrastructure.Common.SHD.Models;
namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Static flag that starts as true; because it is static, any change is seen by every
        /// caller in the process.
        /// </summary>
        public static bool MayCalculateBalance = true;
        #region Web
        /// <summary>
        /// Returns true when the payment is saved, and also when its reference was stored before.
        /// Returns false when the reference is missing or SaveNew does not mark the model as saved.
        /// Errors in the note or status steps are logged and do not change a true result.
        /// </summary>
        public static async Task<bool> SaveInternetCCTransaction(WebModels.BankingTransaction pBankingTran)
        {
            if (string.IsNullOrEmpty(pBankingTran.CreditCardReference)) { CustomLogger.CreateLog((int)SdlCache.ActiveVenue.VenueID, LordaliaLogType.TAND, "No credit card reference received"); return (false); }
            // Matching on CreditCardReference means a repeated delivery of the same payment
            // reports success without adding a second row.
            if (await DBUtils.Exists("SdTransactions", " WHERE CreditCardReference=" + DBUtils.SQLString(pBankingTran.CreditCardReference, true)))
            {
                CustomLogger.CreateLog((int)SdlCache.ActiveVenue.VenueID, LordaliaLogType.TAND, "Credit card reference saved previously - (" + pBankingTran.CreditCardReference + ")"); return (true);
            }
            else
            {
                // This blank model is kept when no reservation id is supplied, so the fields read
                // below come from its defaults.
                SdhReservationModel res = new SdhReservationModel((int)SdlCache.ActiveVenue.VenueID);
                SdhTransactionModel tran = new SdhTransactionModel((int)SdlCache.ActiveVenue.VenueID, TransactionTypes.Payment);
                // A null, zero or negative reservation id skips the load.
                if (pBankingTran.ReservationId != null && pBankingTran.ReservationId > 0)
                {
                    res = await SdhReservation.Load((int)pBankingTran.ReservationId);
                }
                {
                    // Example: with ConfResID 12 and ChargeConference true, the payment goes to
                    // 12; otherwise it goes to the reservation's own id.
                    tran.ReservationID = res.ConfResID > 0 && res.ChargeConference ? res.ConfResID : res.ReservationID;
                    tran.ConfResID = res.ConfResID;
                    // A null id is stored as -1, the value that the later "> 0" checks treat as
                    // absent.
                    tran.AccountID = pBankingTran.AccountId ?? -1;
                    tran.ContactID = pBankingTran.ContactId ?? -1;
                    tran.VenueID = pBankingTran.SourceVenueId ?? -1;
                    tran.Amount = pBankingTran.Amount;

                    tran.CreditCardReference = pBankingTran.CreditCardReference;
                    tran.DateCreated = pBankingTran.DateCreated;
                    // Using the arrival date as the effective date means the row matches
                    // GetIsDepositString whenever arrival falls on a later day than DateCreated.
                    tran.DateEffective = res.DateArrival;
                    tran.Comments = "Deposit " + pBankingTran.Comments;
                    tran.PaymentTypeID = (int)SpecialPaymentTypes.Server_Res_Chk;
                    tran = await SdhTransaction.SaveNew(tran, tran.AccountID, tran.ReservationID, -1, (int)SpecialPaymentTypes.Server_Res_Chk, isCashSale: false, pActiveUserID: (int)SdlCache.ActiveVenue.InterfaceUserID);
                    // SaveNew returns the model, and its Saved flag decides success or failure.
                    if (tran.Saved)
                    {
                        // The MOTO update runs only for reservations that carry both a VCC series
                        // code and a card number.
                        if (!string.IsNullOrEmpty(res.VCCSeriesCode) && !string.IsNullOrEmpty(res.VCCCardNumber))
                        {
                            await SdhReservation.UpdateFromMotoPayment(res.ReservationID, tran.Amount);
                        }

                        CustomLogger.CreateLog((int)SdlCache.ActiveVenue.VenueID, LordaliaLogType.TAND, "InternetCC Payment Saved");
                        // The payment is already stored at this point, so failures while writing
                        // the note or changing the status are only logged.
                        try
                        {
                            // By default a single employee is notified. The group branch below
                            // clears UserID to -1 and lets the first group member complete the
                            // note.
                            SdlNoteModel note = new SdlNoteModel { ReservationID = tran.ReservationID, UserID = SdlCache.ActiveVenue.EmployeeNotifyID };
                            if (SdlCache.ActiveVenue.EmployeeNotifyGroupID > 0 && SdlCache.ActiveVenue.EmployeeGroupDoNotify)
                            {
                                note.UserID = -1;
                                note.FirstEmployeeCompletes = true;
                                note.EmployeeGroupID = SdlCache.ActiveVenue.EmployeeNotifyGroupID;
                            }
                            // The amount is formatted to two decimals, so 1500 becomes "1500.00".
                            note.Description = "Deposit of " + tran.Amount.ToString("0.00") + " paid for";

                            if (tran.ReservationID > 0)
                            {
                                note.Description += " Reservation for ";
                                var contact = SdhReservation.GetMainContact(res);
                                note.Description += contact.Firstname + " " + contact.Lastname;
                                if (tran.AccountID > 0)
                                {
                                    note.Description += ", " + await GarletorAccount.GetName(tran.AccountID);
                                }
                                if (res.GroupReservationFolio > 0)
                                {
                                    note.Description += ", " + res.GroupName;
                                }
                                note.Description += ", Folio: " + res.ReservationID + ", Arrive: " + res.DateArrival.ToString("dd/MM/yyyy") + ", Depart: " + res.DateDeparture.ToString("dd/MM/yyyy");
                                var errStr = "";
                                // A reservation is treated as the group master when its own id
                                // equals its group folio.
                                var isGroup = res.ReservationID == res.GroupReservationFolio ? true : false;
                                // Because of the short-circuit, ChangeReservationStatus runs only
                                // for reservations in DepForOpt status, which it moves to
                                // Optional. The ref argument lets it update res before the
                                // documents are sent.
                                if (res.ReservationStatusID == (int)ReservationStatusTypes.DepForOpt && SdhReservation.ChangeReservationStatus(ref res, (int)ReservationStatusTypes.Optional, isGroup, true, out errStr, isGroup, StatusChangeAllowed.Both, pActiveUserID: (int)SdlCache.ActiveVenue.InterfaceUserID))
                                {
                                    if (SdlCache.ActiveVenue.DoAutoSendDocs)
                                    {
                                        var okAutoSend = true;
                                        // Documents are sent automatically only if at least one of
                                        // the accommodation or conference confirmations is
                                        // enabled.
                                        if (!SdlCache.ActiveVenue.AutoSendAccomConfirmation && !SdlCache.ActiveVenue.AutoSendConfConfirmation)
                                        {
                                            okAutoSend = false;
                                        }
                                        if (okAutoSend)
                                        {
                                            await SdhReservation.doAutoConfirmDocuments(res, (int)SdlCache.ActiveVenue.InterfaceUserID, tran.TransactionID);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //Account
                                note.AccountID = tran.AccountID;
                                // With no reservation, the note is attached to the account and
                                // names it.
                                note.Description += await GarletorAccount.GetName(tran.AccountID);
                            }
                            note = await SdlNote.Save(note, (int)SdlCache.ActiveVenue.InterfaceUserID);

                        }
                        catch (Exception ex)
                        {
                            CustomLogger.CreateLog((int)SdlCache.ActiveVenue.VenueID, LordaliaLogType.TAND, "Could not change status and create note", ex);
                        }
                        return (true);
                    }
                }
                // Reached only when SaveNew did not mark the transaction as saved.
                return (false);
            }
        }
        #endregion

        #region Invoicing Methods

        /// <summary>
        /// Check if any of the transactions on a reservation have been exported to Pastel.
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pIsConf"></param>
        /// <returns></returns>
        public static async Task<bool> ReservationHasExportedTransactions(int pResID, bool pIsConf)
        {
            // A non-positive id returns false without querying the database.
            if (pResID <= 0)
            {
                return false;
            }

            try
            {
                // Matches rows that are not cancelled and carry a positive Pastel export id.
                string cmdText = " WHERE Pastel_ExportID IS NOT NULL AND Pastel_ExportID > 0 AND Cancel_TransactionID IS NULL";

                // Conference reservations are matched on Conf_ReservationID instead of
                // ReservationID.
                if (pIsConf)
                {
                    cmdText += string.Format(" AND Conf_ReservationID={0}", pResID);
                }
                else
                {
                    cmdText += string.Format(" AND ReservationID={0}", pResID);
                }

                return await DBUtils.Exists(SdlCache.GetSharedTableName("SdTransactions"), cmdText);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Tabbing, "", ex);
                // The error is logged first, then rethrown wrapped, so callers must handle the
                // exception.
                throw new Exception("Could not check if reservation tranasctions are on a close", ex);
            }
        }

        #endregion



        /// <summary>
        /// Returns the IsPOSDouble value of the given row. It returns false when the row is missing
        /// or the read fails, and a failure is logged.
        /// </summary>
        public static async Task<bool> IsTransPOSDouble(int pTranID)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // NOLOCK lets this read proceed without waiting on locks, at the cost of
                    // possibly seeing uncommitted values.
                    DB.CreateCommand("SELECT IsPOSDouble FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTranID.ToString());
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            if (await SQLdta.ReadAsync())
                                return await DB.SQLGetBoolean(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog((int)SdlCache.ActiveVenue.VenueID, LordaliaLogType.Tabbing, "", ex);
            }

            return (false);
        }

        private static bool IsActivitarActivity(SdhTransactionModel pModel)
        {
            // Any single non-empty reference is enough to mark the transaction as an Activitar
            // one.
            return !string.IsNullOrEmpty(pModel.ActivitarIntegratorReference) ||
                   !string.IsNullOrEmpty(pModel.ActivitarBasketToken) ||
                   !string.IsNullOrEmpty(pModel.ActivitarBookingToken);
        }

        #region EBC

        public static async Task<bool> CheckReceiptExists(string pReceipt)
        {
            // A null receipt is treated as an empty string, and single quotes are doubled so the
            // value can sit inside a SQL string literal.
            return await DBUtils.Exists("SdTransactions", " WHERE Cancel_TransactionID IS NULL AND POSReceipt='" + (pReceipt ?? "").Replace("'", "''") + "'");
        }

        public static async Task<bool> CheckDailyReceiptExists(string pReceipt)
        {
            // Today's date, with the time removed, is passed as the @Date parameter and compared
            // with DateCreated.
            return await DBUtils.Exists("SdTransactions", Methods.GetCurrentDate().Date,
                " WHERE Cancel_TransactionID IS NULL AND CONVERT(DateTime, DateCreated) = CONVERT(DateTime, @Date) AND POSReceipt='" + (pReceipt ?? "").Replace("'", "''") + "'", "@Date");
        }

        //reverse by receipt
        public static async Task<ResponseStruct> ReverseReceiptTransactions(string pReceipt, int pUserID)
        {
            ResponseStruct result = new ResponseStruct();
            List<SdhTransactionModel> trans = new List<SdhTransactionModel>();
            try
            {
                // Only live transactions on the receipt are selected; each id is then fully
                // loaded.
                string cmd = "SELECT TransactionID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND POSReceipt='" + (pReceipt ?? "").Replace("'", "''") + "'";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cmd);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                                trans.Add(await Load(await DB.SQLGetId(SQLdta, 0)));
                        }
                    }
                }

                // An empty match returns a failure result instead of throwing.
                if (trans.Count <= 0)
                {
                    result.Result = false;
                    result.MessageText = "No transactions found";
                    return result;
                }

                // Every transaction is checked before any is cancelled, so an invoiced or exported
                // row stops the whole reversal with nothing changed.
                foreach (var t in trans)
                {
                    if (IsInvoiced(t.TransactionID))
                    {
                        result.Result = false;
                        result.MessageText = "This table has been invoiced on the" +
                                             " remote system. \n\nThe invoice must first need to be" +
                                             " cancelled there before the table can be reinstated.";
                        return result;
                    }

                    if (await IsExported(t.TransactionID))
                    {
                        result.Result = false;
                        result.MessageText = "One or more transaction has been closed to accounting";
                        return result;
                    }
                }

                // Each transaction is cancelled with the same fixed reason text and the calling
                // user's id.
                foreach (var t in trans)
                {
                    await CancelTransaction(t, "Reversed by the POS system", pUserID);
                }

                result.Result = true;
                result.MessageText = "";

            }
            catch (Exception ex)
            {
                // Any failure, including one from loading or cancelling, surfaces as a new
                // exception whose message embeds the original's text.
                throw new Exception("Error reversing receipt transactions: " + ex);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Sums commission amounts for one reservation and points pTran at the last matching
        /// transaction; pTran stays unchanged if nothing matches, and a null list gives 0.
        /// </summary>
        public static decimal CommissionTranExist(ref SdhTransactionModel pTran, List<SdhTransactionModel> pTranArray, int pReservationID)
        {
            decimal TempValue = 0;
            if (pTranArray != null)
            {
                for (int i = 0; i < pTranArray.Count; i++)
                {
                    // OriginalReservationID wins when set; otherwise ReservationID is used.
                    // Example with id 5: commission rows (Orig 5, 100), (Orig 0, Res 5, 50) and
                    // (Orig 7, Res 5, 30) total 150.
                    if ((pTranArray[i].OriginalReservationID > 0 && pTranArray[i].OriginalReservationID == pReservationID) ||
                        (pTranArray[i].OriginalReservationID <= 0 && pTranArray[i].ReservationID == pReservationID))
                    {
                        if (pTranArray[i].ExpenseTypeID == (int)TransactionExpenseTypes.Commission)
                        {
                            pTran = pTranArray[i];
                            TempValue += pTranArray[i].Amount;
                        }
                    }
                }
            }
            return TempValue;
        }

        //Returns a string containing an SQL search statement used to determine if a Transaction is a deposit
        public static string GetIsDepositString(string pTablePrefix = "")
        {
            // A prefix qualifies each column, so "T" yields "T.PaymentTypeID". DATEADD(dd,
            // DATEDIFF(dd, 0, x), 0) cuts a datetime to midnight. A payment created on 3 Mar at
            // 14:00 and effective on 5 Mar counts as a deposit; one effective on 3 Mar does not.
            if (!string.IsNullOrEmpty(pTablePrefix))
            {
                return pTablePrefix + ".PaymentTypeID IS NOT NULL AND DATEADD(dd, DATEDIFF(dd, 0, " + pTablePrefix + ".DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, " + pTablePrefix + ".DateCreated), 0)";
            }
            return "PaymentTypeID IS NOT NULL AND DATEADD(dd, DATEDIFF(dd, 0, DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, DateCreated), 0)";
        }

        //sum the transactions refunded to this transaction
        public static async Task<decimal> GetAmountRefunded(int pTransactionID)
        {
            decimal result = 0;
            // Rows whose Refund_TransactionID points at the given transaction are the refunds
            // being summed.
            string cmd = "SELECT SUM(SDT.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " SDT WITH (NOLOCK) WHERE SDT.Refund_TransactionID= " + pTransactionID.ToString();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(cmd);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (SQLdta != null)
                    {
                        await SQLdta.ReadAsync();
                        // SUM over no rows returns NULL, which is mapped to 0.
                        result = await SQLdta.IsDBNullAsync(0) ? 0 : await DB.SQLGetDecimal(SQLdta, 0);
                    }
                }
            }
            return result;
        }

        //Call to get the channel reservation and payment/commission details
        public static async Task<VirtualCard> GetLatestVCCDetails(string pWebRef, int pResID, int pChannelID)
        {
            // This empty card is returned, after logging, when the API call throws.
            VirtualCard resVCC = new VirtualCard();

            try
            {
                CommunicationWrapper wrapper = new CommunicationWrapper(APIs.MOB_API);
                // The channel reservation is requested from the mobile API, with the venue, web
                // reference, reservation id and channel passed in the query string.
                VirtualCard card = await wrapper.GetAsync<VirtualCard>(@"/BookingCom/GetChannelReservation?pVenueID=" + SdlCache.ActiveVenue.VenueID + "&pWebRef=" + pWebRef + "&pResID=" + pResID + "&pChannelID=" + pChannelID);
                return card;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog((int)SdlCache.ActiveVenue.VenueID, LordaliaLogType.Tabbing, "", ex);
            }
            return resVCC;
        }

        //checks if an active transaction with the CRS_TransactionID exists
        public static async Task<bool> ActiveCRSTransactionExists(int pCRSTransactionID)
        {
            // A CRS transaction counts only while its local row has not been cancelled.
            var whereClause = string.Format("WHERE CRS_TransactionID = {0}" +
                                            " AND Cancel_TransactionID IS NULL", pCRSTransactionID);
            return await DBUtils.Exists("SdTransactions", whereClause);
        }
    }
}
