/*
 * Runs a card-terminal payment by choosing a provider interface from the device's stored provider
 * number, then records a successful, non-zero result as a payment transaction with activity logs.
 * WaitedDevicePayment chains DevicePayment and, when the result message contains "verifySig",
 * completes signature verification at once through DoCardSignatureResult. DevicePayment stops
 * before recording when the message is exactly "verifySig", so a caller using it directly must
 * later call DoCardSignatureResult, which records the result through processPaymentResult.
 * DevicePayment, DoCardSignatureResult and processPaymentResult log exceptions and return the
 * response built so far instead of rethrowing. GetDevicePaymentInfo separately reads stored device
 * payment details by transaction reference and looks up an active device ID.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using System.Data;

using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Messages;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

using Logging;

using DatabaseHandlers;

//using Google.Authenticator;
using QRCoder;


using BelraBex;

namespace PaymentDevices
{
    public class Entry
    {
        public static async Task<DevicePaymentResponse> WaitedDevicePayment(DevicePaymentData pData)
        {
            DevicePaymentResponse CCDPResp = new DevicePaymentResponse();
            CCDPResp.Transaction = new SdhTransactionModel();

            CCDPResp = await DevicePayment(pData);

            // The signature is accepted automatically (SignatureResult = true), so on this path no
            // operator decides whether the signature matches; the first response and the original
            // request are passed along so completion can reuse them.
            if (CCDPResp.TransactionResultMessage.Contains("verifySig"))
            {
                CCDPResp = await DoCardSignatureResult(new CardDeviceSignatureFeedback { SignatureResult = true, OriginalData = pData, SignatureResponseData = CCDPResp });
            }

            return CCDPResp;
        }
        public static async Task<DevicePaymentResponse> DevicePayment(DevicePaymentData pData)
        {
            DevicePaymentResponse paymentResponse = new DevicePaymentResponse();

            try
            {
                paymentResponse = await PerformDevicePayment(pData);

                // An exact "verifySig" result is returned unrecorded; no transaction is saved
                // until DoCardSignatureResult runs with this response.
                if (paymentResponse.TransactionResultMessage == "verifySig")
                {
                    return (paymentResponse);
                }

                paymentResponse = await processPaymentResult(pData, paymentResponse);
            }
            catch (Exception ex)
            {
                // After an exception the last assigned response is returned, e.g. a fresh empty
                // response if PerformDevicePayment itself threw.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }

            return (paymentResponse);
        }
        public static async Task<DevicePaymentResponse> DoCardSignatureResult(CardDeviceSignatureFeedback pData)
        {
            // Starts from the pending signature response so that, if completion throws, the caller
            // still gets that response back.
            DevicePaymentResponse paymentResponse = pData.SignatureResponseData;
            DevicePaymentData originalPaymentData = pData.OriginalData;

            try
            {
                // Completion goes through the Dojo interface whichever provider handled the first
                // step.
                paymentResponse = await PaymentDevices.Dojo.DojoInterface.CompleteSignatureVerification(pData);
                paymentResponse = await processPaymentResult(originalPaymentData, paymentResponse);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }

            return (paymentResponse);
        }

        /// <summary>
        /// Records a device result as a payment transaction, writing into pData.TransactionData in
        /// place; only successful, non-zero results of device transaction types other than 2, 3 and
        /// 5 are saved.
        /// </summary>
        private static async Task<DevicePaymentResponse> processPaymentResult(DevicePaymentData pData, DevicePaymentResponse pPaymentResponse)
        {
            DevicePaymentResponse paymentResponse = pPaymentResponse;

            try
            {
                // Responses of these device transaction types are returned as they are, with no
                // transaction saved and Transaction left unchanged.
                if ((paymentResponse.DeviceTransactionType == 2) || (paymentResponse.DeviceTransactionType == 3) || (paymentResponse.DeviceTransactionType == 5))
                {
                    return (paymentResponse);
                }

                if (!paymentResponse.Successful || (paymentResponse.Amount == 0))
                {
                    // Transaction either Failed OR was of NO Value!

                    return (paymentResponse);
                }

                // Forces the stored amount to be non-positive: a device amount of 2500 becomes
                // -2500, and -2500 stays -2500.
                pData.TransactionData.Amount = (paymentResponse.Amount > 0 ? paymentResponse.Amount * -1 : paymentResponse.Amount);

                pData.TransactionData.CreditCardReference = paymentResponse.TransactionReference;
                pData.TransactionData.TransactionType = TransactionTypes.Payment;
                // The device comment is appended straight after any existing comment, with no
                // separator.
                pData.TransactionData.Comments = pData.TransactionData.Comments + paymentResponse.TransactionComment;

                SdhTransactionModel SdhTran = pData.TransactionData;

                // A POS tab payment is saved through SaveNew, which returns the saved model;
                // otherwise SaveReservationTransaction updates SdhTran through its ref argument.
                if (pData.PosTabID > 0)
                {
                    SdhTran = await BelraBex.SdhTransaction.SaveNew(SdhTran, pData.AccountID, pData.ReservationID, -1, SdhTran.PaymentTypeID, true, pData.UserID);                    
                }
                else
                {
                    BelraBex.SdhTransaction.SaveReservationTransaction(ref SdhTran, pData.UserID);
                }

                // A positive TransactionID is taken as proof of a save; without it, no gratuity is
                // added and no activity is logged.
                if (SdhTran.TransactionID > 0)
                {
                    if (paymentResponse.GratuityAmount > 0)
                    {
                        // The gratuity is saved as its own transaction, and that transaction's ID
                        // is what the activity log points at.
                        int gratTranID = (await BelraBex.SdhTransaction.AddGratuity(SdhTran, paymentResponse.GratuityAmount)).TransactionID;

                        await BelraBex.SdlActivityLog.AddActivity("Automatic Gratuity applied to user : " + pData.UserID.ToString(), ActivityCategory.Transaction, gratTranID, pData.UserID);
                    }

                    // The name is only used in the activity log text below.
                    string paymentTypeName = BelraBex.SdlPaymentType.GetPaymentTypeName(SdhTran.PaymentTypeID);

                    if ((SdhTran.TransactionType == TransactionTypes.Payment) && (SdhTran.PaymentTypeID > 0))
                    {
                        // Write 'Applied Payment' Log
                        await BelraBex.SdlActivityLog.AddActivity("User applied " + paymentTypeName + " payment", ActivityCategory.Transaction, SdhTran.TransactionID, pData.UserID);

                        // Only one target is logged, in the order account, then reservation, then
                        // POS tab; a payment with both an account and a reservation logs just the
                        // account.
                        if (pData.AccountID > 0)
                        {
                            await BelraBex.SdlActivityLog.AddActivity("User applied payment to account", ActivityCategory.Account, pData.AccountID, pData.UserID);
                        }
                        else if (pData.ReservationID > 0)
                        {
                            await BelraBex.SdlActivityLog.AddActivity("User applied payment to reservation", ActivityCategory.Reservation, pData.ReservationID, pData.UserID);
                        }
                        else if (pData.PosTabID > 0)
                        {
                            await BelraBex.SdlActivityLog.AddActivity("User applied payment to POS Tab", ActivityCategory.PosTab, pData.PosTabID, pData.UserID);
                        }
                    }
                }

                // The transaction is attached even when it has no positive ID, so callers can
                // inspect what was attempted.
                paymentResponse.Transaction = SdhTran;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }

            return (paymentResponse);
        }

        /// <summary>
        /// Looks up the provider number for the device and hands the request to the matching
        /// provider interface.
        /// </summary>
        public static async Task<DevicePaymentResponse> PerformDevicePayment(DevicePaymentData pDPData)
        {
            int paymentDeviceType = await BelraBex.GarletorPaymentDevices.GetPaymentDeviceProvider(pDPData.PaymentDeviceID);

            DevicePaymentResponse devPayResp = new DevicePaymentResponse();

            // A negative provider number gives a failed response that echoes the request's
            // TransactionReference so the caller can still match it.
            if (paymentDeviceType < 0)
            {
                // Error - Could Not Get Provider Type!

                devPayResp.Successful = false;
                devPayResp.TransactionResultMessage = "Unable to determine Payment Interface to Use;";
                devPayResp.TransactionReference = pDPData.TransactionReference;

                return (devPayResp);
            }

            // A provider number of 0 or above 4 matches no case, and the empty response created
            // above is returned.
            switch (paymentDeviceType)
            {
                case 1:
                    // ----- 1 : Windcave -----

                    devPayResp = await PaymentDevices.Windcave.WindcaveInterface.WCTransaction(pDPData);

                    break;
                case 2:
                    // ----- 2 : Tyro/TJ -----

                    devPayResp = await PaymentDevices.TJ.TJInterface.TJTransaction(pDPData);

                    break;
                case 3:
                    // ----- 3 : Dojo -----

                    devPayResp = await PaymentDevices.Dojo.DojoInterface.DojoTransaction(pDPData);

                    break;
                case 4:
                    // ----- 4 : PayFast -----

                    devPayResp = await PaymentDevices.PayFast.PayFastInterface.PayFastTransaction(pDPData);

                    break;
            }

            return devPayResp;
        }

        /// <summary>
        /// Reads the stored payment details for one transaction reference, then looks up the active
        /// payment device that matches the stored terminal key.
        /// </summary>
        public static async Task<DevicePaymentInfo> GetDevicePaymentInfo(string pCreditCardRef)
        {
            DevicePaymentInfo DPInfo = new DevicePaymentInfo();

            string StationID = "";
            string TJPosID = "";
            string DojoTerminalID = "";
            string PayFastDeviceID = "";

            string SQL = "SELECT [Provider], StationID, TR, POSTerminalID, ReservationID, AccountID, PosTabID, TransactionAmount, TJPosID, DojoTerminalID, PFDeviceID " +
                        " FROM " + SdlCache.GetSharedTableName("SlDevicePaymentInfo") + " WITH (NOLOCK)" +

                        " WHERE TransactionReference = @TransactionReference;";

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQL);

                // A null reference is sent as an empty string instead of a database null.
                DB.AddParameter("@TransactionReference", DbType.String, pCreditCardRef ?? "", ParameterDirection.Input);
                
                using (var SQLdta = await DB.ExecuteReader())
                {
                    // With no matching row, every key stays empty and the ID fields keep DPInfo's
                    // defaults.
                    if (await SQLdta.ReadAsync())
                    {
                        // Provider and POS terminal ID are read without a null check, unlike the
                        // other columns, so a null in either makes GetInt32 throw.
                        DPInfo.DeviceProvider = SQLdta.GetInt32(0);
                        StationID = (await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1));
                        DPInfo.TR = (await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2));

                        DPInfo.POSTerminalID = SQLdta.GetInt32(3);

                        DPInfo.ReservationID = (await SQLdta.IsDBNullAsync(4) ? -1 : SQLdta.GetInt32(4));
                        DPInfo.AccountID = (await SQLdta.IsDBNullAsync(5) ? -1 : SQLdta.GetInt32(5));
                        DPInfo.PosTabID = (await SQLdta.IsDBNullAsync(6) ? -1 : SQLdta.GetInt32(6));

                        // A null amount is reported as -1, not 0, which distinguishes it from a
                        // stored zero.
                        DPInfo.AmountTotal = (await SQLdta.IsDBNullAsync(7) ? -1 : SQLdta.GetInt32(7));

                        TJPosID = (await SQLdta.IsDBNullAsync(8) ? "" : SQLdta.GetString(8));

                        DojoTerminalID = (await SQLdta.IsDBNullAsync(9) ? "" : SQLdta.GetString(9));

                        if (!(await SQLdta.IsDBNullAsync(10)))
                        {
                            PayFastDeviceID = SQLdta.GetString(10);
                        }
                    }
                }

                // Stays -1 when no active device row matches.
                DPInfo.PaymentDeviceID = -1;

                string PayFastWhere;
                string deviceKey = "";

                // The first key longer than one character picks the column, checked in the order
                // station, TJ POS, Dojo terminal, PayFast device; a one-character key counts as
                // absent.
                if (StationID.Length > 1)
                {
                    PayFastWhere = "WHERE WCStationID = @DeviceKey";
                    deviceKey = StationID;
                }
                else if (TJPosID.Length > 1)
                {
                    PayFastWhere = "WHERE TJPosID = @DeviceKey";
                    deviceKey = TJPosID;
                }
                else if (DojoTerminalID.Length > 1)
                {
                    PayFastWhere = "WHERE DojoTerminalID = @DeviceKey";
                    deviceKey = DojoTerminalID;
                }
                else if (PayFastDeviceID.Length > 1)
                {
                    PayFastWhere = "WHERE PFDeviceID = @DeviceKey";
                    deviceKey = PayFastDeviceID;
                }
                else
                {
                    // With no usable key the query filters only on IsActive, so it returns the
                    // first active device row read.
                    PayFastWhere = string.Empty;
                }

                // Builds e.g. "... WHERE TJPosID = @DeviceKey AND IsActive=..." for a TJ key, or
                // "... WHERE IsActive=..." when no key was found.
                SQL = "SELECT PaymentDeviceID " +
                      " FROM " + SdlCache.GetSharedTableName("PaymentDevices") + " WITH (NOLOCK) " + PayFastWhere + 
                      (string.IsNullOrEmpty(PayFastWhere) ? " WHERE " : " AND ") + "IsActive=" + DatabaseHandler.SQLBoolean(true) + ";";

                // The same database handle is reused for the second query after the first reader
                // is disposed.
                DB.CreateCommand(SQL);

                // The parameter is added even when the WHERE clause does not use it, in which case
                // deviceKey is empty.
                DB.AddParameter("@DeviceKey", DbType.String, deviceKey, ParameterDirection.Input);

                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        DPInfo.PaymentDeviceID = (await SQLdta.IsDBNullAsync(0) ? -1 : SQLdta.GetInt32(0));
                    }
                }
            }

            return (DPInfo);
        }
    }
}
