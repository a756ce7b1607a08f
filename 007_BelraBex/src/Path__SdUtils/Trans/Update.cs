/*
 * Writes refund-related state onto SdTransactions rows and sends refund requests for BPay
 * payments. The BPay refund link and the Refunded update accept an optional IDatabase and
 * DbTransaction, so they can run inside a caller's transaction. They open and dispose their own
 * handler only when none is passed, while SetMustRefundOnTrans always uses its own.
 * RefundBPayPayment looks up the stored card reference and posts a form-encoded request to the
 * banking refund URL. It then turns the text reply into a result flag plus a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Logging;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
//using DatabaseHandlers.Constants;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Records on row pBPayTranID the ID of its refund transaction, pTranID. The filter uses
        /// the first argument and the stored value is the second.
        /// </summary>
        public static async Task SetBPayRefundIDOnTrans (int pBPayTranID, int pTranID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            string mSQLQuery = "UPDATE SdTransactions SET "
                                        + " BPayRefund_TransactionID=" + pTranID.ToString()
                                        + " WHERE TransactionID=" + pBPayTranID.ToString(); 

            // mDispose marks whether this method owns the handler; a caller-supplied DB is left
            // open for the caller.
            bool mDispose = (DB == null);
            try
            {
                if (mDispose)
                    DB = DatabaseHandler.GetDatabaseHandler("");

                // Enlisting in pDBTran lets the update commit or roll back together with the
                // caller's other work.
                DB.CreateCommand(mSQLQuery, pDBTran);
                await DB.ExecuteNonQuery();
            }
            finally
            {
                if(mDispose)
                    DB?.Dispose();
            }
        }

        public static async Task SetMustRefundOnTrans(int pTranID, bool pMustRefund, decimal pRefundAmount, decimal pCancellationFee, int pRefundMethod)
        {
            // The two amounts go in as decimal parameters, while the flag, refund method and ID
            // are formatted into the SQL text.
            string mSQLQuery = "UPDATE SdTransactions SET "
                                       + " MustRefund=" + DatabaseHandler.SQLBoolean(pMustRefund)
                                       + ",RefundMethod=" + DBUtils.SQLSetIdStr(pRefundMethod)
                                       + ",RefundAmount=@RefundAmount"
                                       + ",CancellationAmount=@CancellationFee"
                                       + " WHERE TransactionID=" + pTranID.ToString();
            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(mSQLQuery);
                DB.AddParameter("@RefundAmount", System.Data.DbType.Decimal, pRefundAmount, System.Data.ParameterDirection.Input);
                DB.AddParameter("@CancellationFee", System.Data.DbType.Decimal, pCancellationFee, System.Data.ParameterDirection.Input);
                await DB.ExecuteNonQuery();
            }
        }

        public static async Task SetRefundedOnTrans(int pTranID, decimal pRefundedAmount, decimal pCancellationFee, DateTime pLastRefunded, IDatabase DB = null, DbTransaction pDBTrans = null)
        {
            // Non-positive IDs return without opening a connection.
            if (pTranID <= 0)
                return;

            string mSQLQuery = "UPDATE SdTransactions SET "
                                       + " Refunded=" + DatabaseHandler.SQLBoolean(true)
                                       + ",LastRefunded=@LastRefunded";
            
            // Each reduction is appended only for a positive amount, and its parameter is added
            // under the same test below, which keeps the SQL and the parameters in step. A stored
            // RefundAmount of 100 less 40 leaves 60; a stored value of 0 or less becomes 0.
            if (pRefundedAmount > 0)
                mSQLQuery = mSQLQuery + ",RefundAmount=(CASE WHEN RefundAmount > 0 THEN (RefundAmount-@RefundedAmount) ELSE 0 END)";

            if (pCancellationFee > 0)
                mSQLQuery = mSQLQuery + ",CancellationAmount=(CASE WHEN CancellationAmount > 0 THEN (CancellationAmount-@CancellationFee) ELSE 0 END)";

            mSQLQuery = mSQLQuery + " WHERE TransactionID=" + pTranID.ToString();

            bool mDispose = (DB == null);

            // The handler is obtained before the try, so a failure to obtain it skips the dispose
            // in finally.
            if (mDispose)
                DB = DatabaseHandler.GetDatabaseHandler("");

            try
            {
                DB.CreateCommand(mSQLQuery, pDBTrans);
                DB.AddParameter("@LastRefunded", System.Data.DbType.DateTime, pLastRefunded,
                    System.Data.ParameterDirection.Input);

                if(pRefundedAmount > 0)
                    DB.AddParameter("@RefundedAmount", System.Data.DbType.Decimal, pRefundedAmount,
                        System.Data.ParameterDirection.Input);

                if (pCancellationFee > 0)
                    DB.AddParameter("@CancellationFee", System.Data.DbType.Decimal, pCancellationFee,
                        System.Data.ParameterDirection.Input);

                await DB.ExecuteNonQuery();
            }
            finally
            {
                if(mDispose)
                    DB?.Dispose();
            }
        }

        public static async Task<MessagesResponseStruct> RefundBPayPayment(int pTranID, decimal pAmount)
        {
            var mRVal = new MessagesResponseStruct
            {
                Messages = new List<string>()
            };

            // An order reference is required. Without one, the method returns Result false and a
            // message, and makes no web request.
            string mOrderID = await GetCreditCardReference(pTranID);

            if (string.IsNullOrEmpty(mOrderID))
            {
                mRVal.Messages.Add("Could not retrieve order ID !");
                mRVal.Result = false;
                return mRVal;
            }

           string mURL = SdlCache.GetBankingRefundUrl();
            System.Text.StringBuilder mRequestData = new StringBuilder();

            // The body is venueid, amount and reference joined with &, matching the form-encoded
            // content type below.
            mRequestData.Append("venueid=" + SdlCache.ActiveVenue.VenueID.ToString() + "&");
            mRequestData.Append("amount=" + pAmount.ToString() + "&");
            mRequestData.Append("reference=" + mOrderID);

            var mResponse = Utils.WebRequests.DoWebRequest(new Utils.WebRequests.RequestStruct
            {
                Data = mRequestData.ToString(),
                URL = mURL,
                Method = "POST",
                ContentType = "application/x-www-form-urlencoded",
                LogType = LordaliaLogType.BankingData
            },true);

            // The reply is read as true or false, then a comma and a message. A reply of
            // "true,Refund done" gives Result true and the message "Refund done"; the
            // start-of-reply test ignores case.
            mRVal.Result = mResponse.ToLower().StartsWith("true");
            mResponse = mResponse.Replace("true,", "");
            mResponse = mResponse.Replace("false,", "");
            mRVal.Messages.Add(mResponse.Trim());

            return mRVal;
        }
    }
}
