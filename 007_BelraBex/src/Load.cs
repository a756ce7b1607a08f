/*
 * Gives read access to SdTransactions. The LoadTransactions overloads forward to an overload that
 * takes an extra empty string argument. Load and LoadExistingTransactions build a TransactionID
 * filter on top of them. LoadESDFields reads the fiscal-device columns of the first row a
 * caller-supplied clause selects. Optional IDatabase and DbTransaction arguments are passed along,
 * so loads can share a caller's connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
//using DatabaseHandlers.Constants;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Microsoft.SqlServer.Server;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Fixes pTop at 0, so a caller that passes parameters need not name it.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> LoadTransactions(string whereClause, List<DBParam> pParms,
            IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await LoadTransactions(whereClause, 0, pParms, DB, pDBTran);
        }


        /// <summary>
        /// Inserts an empty string as the third argument; whereClause, pTop, the parameters and the
        /// database objects pass through unchanged.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> LoadTransactions(string whereClause, int pTop = 0,
            List<DBParam> pParms = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await LoadTransactions(whereClause, "", pTop, pParms, DB, pDBTran);
        }


        public static async Task<ESDTranDetailStruct> LoadESDFields(string pWhere)
        {
            var mRVal = new ESDTranDetailStruct();

            // A null or empty clause returns a default struct, with null strings and
            // DateTime.MinValue, without touching the database.
            if (String.IsNullOrEmpty(pWhere))
                return mRVal;

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // pWhere is appended verbatim, so it must begin with WHERE or another clause
                    // keyword. With no ORDER BY, the database decides which matching row comes
                    // first.
                    string mSQLQuery = "SELECT FiscalCode,ESDInvoiceNumber,ESDInvoiceCode,ESDVerificationCode,DateCreated,ESDInvoiceDate,CreditNote_Reason" +
                                       " FROM SdTransactions WITH (NOLOCK) " + pWhere;

                    DB.CreateCommand(mSQLQuery);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first row is read; if none matches, the default struct is
                        // returned.
                        if (await SQLdta.ReadAsync())
                        {
                            // Ordinals 0 to 6 follow the SELECT column order, so adding or
                            // reordering columns requires changing these indexes.
                            mRVal.FiscalCode = await DB.SQLGetString(SQLdta, 0);
                            mRVal.ESDInvoiceNumber = await DB.SQLGetString(SQLdta, 1);
                            mRVal.ESDInvoiceCode = await DB.SQLGetString(SQLdta, 2);
                            mRVal.ESDVerificationCode = await DB.SQLGetString(SQLdta, 3);
                            mRVal.DateCreated = await DB.SQLGetDateTime(SQLdta, 4);
                            mRVal.ESDInvoiceDate = await DB.SQLGetString(SQLdta, 5);
                            mRVal.CreditNote_Reason = await DB.SQLGetString(SQLdta, 6);
                        }
                    }
                }

                return mRVal;
            }
            catch (System.Exception Ex)
            {
                // Logs against the active venue, then throws a new exception with the original
                // kept as inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex);
                throw new System.Exception("Could not update tip transactions", Ex);
            }
        }

        public static async Task<SdhTransactionModel> Load(int pTranID, IDatabase DB = null,
            DbTransaction pDBTran = null)
        {
            // Builds the filter from the integer ID and passes no parameters and a top of 0.
            var mTrans = await LoadTransactions("WHERE SdTransactions.TransactionID=" + pTranID.ToString(), 0, null,
                DB, pDBTran);
            // The null-conditional also covers a null list, so this yields null rather than
            // throwing; an empty result also gives null.
            return mTrans?.FirstOrDefault();
        }

        /// <summary>
        /// Will retrieve more than 1 if a TransactionCode was applied twice on an account otherwise only 1
        /// </summary>
        /// <param name="pTranID"></param>
        /// <returns></returns>
        public static async Task<List<SdhTransactionModel>> LoadExistingTransactions(int pTranID)
        {
            // Uses the default top of 0 and no supplied database objects, and returns the whole
            // list.
            return await LoadTransactions("WHERE SdTransactions.TransactionID=" + pTranID.ToString());
        }
    }
}
