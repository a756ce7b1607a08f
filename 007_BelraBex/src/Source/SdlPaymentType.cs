/*
 * Saves, caches and queries the payment types stored in SdlPaymentTypes. Save writes one row and
 * logs an activity message, chosen by comparing the model against the cached copy, then reloads
 * SdlCache.PaymentTypes through LoadAll. GetPaymentType, GetPaymentTypeName,
 * GetPaymentTypeDescription and IsRefund only search that cache, so they see database changes only
 * after a load. LoadAll and LoadAllForGLCodes share the same twelve-column SELECT layout and row
 * mapping. They differ in how they test for transactions tied to a day end, month end or
 * accounting export later than the most recently exported one.
 * UpdateLocalCurrenciesLinkedToPaymentTypes runs on a connection and transaction supplied by its
 * caller.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using static DatabaseHandlers.DatabaseHandler;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public class SdlPaymentType
    {
        /// <summary>
        /// Name and Description are trimmed before they are written. A PaymentTypeID of zero or
        /// less inserts a new row with an ID from the "SdlPaymentTypes" sequence, and a positive ID
        /// updates that row. Saved is true only when exactly one row is affected. pActiveUserID is
        /// passed on to the activity log.
        /// </summary>
        public static async Task<SdlPaymentTypeModel> Save(SdlPaymentTypeModel pModel, int pActiveUserID = -1)
        {
            String activity = String.Empty;
            pModel.Saved = false;

            if (pModel.Name != null)
                pModel.Name = pModel.Name.Trim();

            if (pModel.Description != null)
                pModel.Description = pModel.Description.Trim();

            string sql;
            // This is read from the cache before the write, so it holds the state as last loaded,
            // not necessarily what the database holds. It stays null for new rows or when the ID
            // is not in the cache.
            bool? wasActive = null;

            if (pModel.PaymentTypeID > 0)
            {
                var old = GetPaymentType(pModel.PaymentTypeID);
                if (old != null)
                    wasActive = old.IsActive;
            }

            if (pModel.PaymentTypeID <= 0)
            {
                pModel.PaymentTypeID = await SdlSequence.GetNextValue("SdlPaymentTypes");
                // Surcharge values are stored only when the ID is 12; any other ID gets 0 and -1.
                // The ID comes from the sequence just above, so a new row keeps its surcharge only
                // if the sequence returned 12.
                sql = "INSERT INTO SdlPaymentTypes (PaymentTypeID,Name,Description,IsActive,DispSelection,PosSelectable,ShowRefund,SurchargePercentage,SurchargeProductID,CurrencyNumber,IsCashPayment) " +
                       "VALUES (" + pModel.PaymentTypeID +
                       "," + DBUtils.SQLString(pModel.Name, false) +
                       "," + DBUtils.SQLString(pModel.Description) +
                       "," + SQLBoolean(pModel.IsActive) +
                       "," + SQLBoolean(pModel.DispSelection) +
                       "," + SQLBoolean(pModel.PosSelectable) +
                       "," + SQLBoolean(pModel.ShowAsRefund) +
                       "," + (pModel.PaymentTypeID == 12 ? pModel.SurchargePercentage : 0d) +
                       "," + (pModel.PaymentTypeID == 12 ? pModel.SurchargeProductID : -1) +
                       "," + pModel.CurrencyNumber +
                       "," + SQLBoolean(pModel.IsCashPayment) +
                       ")";
                activity = "User created payment type " + pModel.Name + " - " + pModel.Description + ".";
            }
            else
            {
                // Unlike the insert, which writes 0 and -1, an update of any ID other than 12 sets
                // both surcharge columns to NULL. LoadAll reads a NULL percentage back as 0.
                sql = "UPDATE SdlPaymentTypes SET Name=" + DBUtils.SQLString(pModel.Name, false) +
                       ",Description=" + DBUtils.SQLString(pModel.Description) +
                       ",IsActive=" + SQLBoolean(pModel.IsActive) +
                       ",DispSelection=" + SQLBoolean(pModel.DispSelection) +
                       ",PosSelectable=" + SQLBoolean(pModel.PosSelectable) +
                       ",ShowRefund=" + SQLBoolean(pModel.ShowAsRefund) +
                       ",SurchargePercentage=" + (pModel.PaymentTypeID == 12 ? pModel.SurchargePercentage.ToString() : "NULL") +
                       ",SurchargeProductID=" + (pModel.PaymentTypeID == 12 ? pModel.SurchargeProductID.ToString() : "NULL") +
                       ",CurrencyNumber=" + pModel.CurrencyNumber +
                       ",IsCashPayment=" + SQLBoolean(pModel.IsCashPayment) +
                       " WHERE PaymentTypeID=" + pModel.PaymentTypeID;
                // Example: a cached IsActive of true with a model IsActive of false gives the
                // deactivation message, and false to true gives reactivation. No cached copy, or
                // an unchanged flag, gives the generic change message.
                if (wasActive.HasValue && wasActive.Value && !pModel.IsActive)
                    activity = "User deactivated payment type " + pModel.Name + " - " + pModel.Description + ".";
                else if (wasActive.HasValue && !wasActive.Value && pModel.IsActive)
                    activity = "User reactivated payment type " + pModel.Name + " - " + pModel.Description + ".";
                else
                    activity = "User changed payment type " + pModel.Name + " - " + pModel.Description + ".";
            }

            using (IDatabase DB = GetDatabaseHandler(""))
            {
                try
                {
                    DB.CreateCommand(sql);
                    pModel.Saved = (await DB.ExecuteNonQuery() == 1);
                }
                catch (Exception DBEx)
                {
                    throw new Exception("Could not save PaymentTypeID=" + pModel.PaymentTypeID, DBEx);
                }
            }

            // The activity is logged and the cache reloaded once the statement runs without
            // throwing, whether or not Saved ended up true.
            await SdlActivityLog.AddActivity(activity, ActivityCategory.InterfaceChange, -1, pActiveUserID);
            SdlCache.PaymentTypes = await LoadAll();
            return pModel;
        }

        /// <summary>
        /// Returns null when the cache has not been loaded, the ID is zero or less, or no cached
        /// entry matches. The first match in cache order wins.
        /// </summary>
        public static SdlPaymentTypeModel GetPaymentType(int pPayTypeID)
        {
            if (SdlCache.PaymentTypes != null)
            {
                if (pPayTypeID > 0)
                {
                    foreach (var payType in SdlCache.PaymentTypes)
                        if (pPayTypeID == payType.PaymentTypeID)
                            return payType;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string for an ID of zero or less, or for one not found in the cache.
        /// </summary>
        public static String GetPaymentTypeName(int pPayTypeID)
        {
            if (pPayTypeID > 0)
            {
                foreach (var payType in SdlCache.PaymentTypes)
                    if (pPayTypeID == payType.PaymentTypeID)
                        return payType.Name;
            }
            return "";
        }

        /// <summary>
        /// Same lookup as GetPaymentTypeName but returns the description, which LoadAll stores as
        /// an empty string when the column is NULL.
        /// </summary>
        public static String GetPaymentTypeDescription(int pPayTypeID)
        {
            if (pPayTypeID > 0)
            {
                foreach (var payType in SdlCache.PaymentTypes)
                    if (pPayTypeID == payType.PaymentTypeID)
                        return payType.Description;
            }
            return "";
        }

        /// <summary>
        /// When pCheckTransExist is false, column 5 is the constant 0 and every model gets
        /// TransExist false without running the correlated count. When it is true, TransExist is
        /// set if at least one transaction for the type matches any of the three posted predicates
        /// below. Errors are logged against the active venue and rethrown wrapped.
        /// </summary>
        public static async Task<List<SdlPaymentTypeModel>> LoadAll(Boolean pCheckTransExist = false)
        {
            List<SdlPaymentTypeModel> mPaymentTypes = new List<SdlPaymentTypeModel>();

            try
            {
                // For these three accounting-system values, each predicate leaves out the
                // comparison with the latest exported record, so any transaction with the relevant
                // ID column set counts.
                bool invalidVer = SdlCache.ActiveVenue.AccountingSystem == (int)DataTransferTypeHotel.Opera || SdlCache.ActiveVenue.AccountingSystem == (int)DataTransferTypeHotel.Opera5 || SdlCache.ActiveVenue.AccountingSystem == (int)DataTransferTypeHotel.Newmans;

                // Example: if the most recently exported SdSalesRecon row has ID 40, transactions
                // with SalesReconID 41 or more match. With no exported row the subquery is NULL,
                // NULL + 1 stays NULL, and ISNULL gives -2. Each predicate here also requires that
                // neither of the other two tables has any exported row.
                String dayEndPosted = @"(SdTransactions.SalesReconID IS NOT NULL" + (invalidVer ? "" : " AND SdTransactions.SalesReconID >= ISNULL((SELECT TOP 1 D.SalesReconID FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY D.SalesReconID DESC) + 1,-2)") +
                                            " AND ((SELECT COUNT(M.MonthEndID) FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0)" +
                                            " AND ((SELECT COUNT(A.AccountingExportID) FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0)" +
                                          ")";
                // Same pattern for month ends, but with a strict greater-than against the latest
                // exported MonthEndID, and 0 when none has been exported.
                String monthEndPosted = @"(SdTransactions.MonthEndID IS NOT NULL" + (invalidVer ? "" : " AND SdTransactions.MonthEndID > ISNULL((SELECT TOP 1 M.MonthEndID FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY M.MonthEndID DESC),0)") +
                                            " AND ((SELECT COUNT(D.SalesReconID) FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0)" +
                                            " AND ((SELECT COUNT(A.AccountingExportID) FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0)" +
                                          ")";
                // Same pattern for accounting exports, compared with the latest exported
                // AccountingExportID.
                String closePosted = @"(SdTransactions.Pastel_ExportID IS NOT NULL" + (invalidVer ? "" : " AND SdTransactions.Pastel_ExportID > ISNULL((SELECT TOP 1 A.AccountingExportID FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY A.AccountingExportID DESC),0)") +
                                            " AND ((SELECT COUNT(D.SalesReconID) FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0)" +
                                            " AND ((SELECT COUNT(M.MonthEndID) FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0)" +
                                          ")";

                // The twelve columns must stay in this order. The reader below reads them by
                // position, and column 5 holds either the transaction count or a constant.
                String sql = @"SELECT  SdlPaymentTypes.PaymentTypeID" +
                                     ",SdlPaymentTypes.Name" +
                                     ",SdlPaymentTypes.Description" +
                                     ",SdlPaymentTypes.IsActive" +
                                     ",SdlPaymentTypes.DispSelection" +

                                     (!pCheckTransExist ?
                                     ",(SELECT 0)"
                                       :
                                     ",(SELECT COUNT(SdTransactions.TransactionID) FROM SdTransactions WITH (NOLOCK) WHERE ((" + closePosted + ") OR (" + dayEndPosted + ") OR (" + monthEndPosted + ")) AND SdTransactions.PaymentTypeID=SdlPaymentTypes.PaymentTypeID) AS TransExist")

                                   + ",SdlPaymentTypes.PosSelectable" +
                                     ",SdlPaymentTypes.ShowRefund" +
                                     ",SdlPaymentTypes.SurchargePercentage" +
                                     ",SdlPaymentTypes.SurchargeProductID" +
                                     ",SdlPaymentTypes.CurrencyNumber" +
                                     ",SdlPaymentTypes.IsCashPayment" +
                               @" FROM SdlPaymentTypes WITH (NOLOCK) ORDER BY PaymentTypeID,Name";

                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Name is trimmed without a NULL check. Description and
                            // SurchargePercentage turn NULL into an empty string and 0.
                            mPaymentTypes.Add(new SdlPaymentTypeModel
                            {
                                PaymentTypeID = await DB.SQLGetId(SQLdta, 0),
                                Name = SQLdta.GetString(1).Trim(),
                                Description = await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2).Trim(),
                                IsActive = SQLdta.GetBoolean(3),
                                DispSelection = SQLdta.GetBoolean(4),
                                TransExist = await DB.SQLGetId(SQLdta, 5) > 0,
                                PosSelectable = SQLdta.GetBoolean(6),
                                ShowAsRefund = SQLdta.GetBoolean(7),
                                SurchargePercentage = await SQLdta.IsDBNullAsync(8) ? 0f : SQLdta.GetFloat(8),
                                SurchargeProductID = await DB.SQLGetId(SQLdta, 9),
                                CurrencyNumber = await DB.SQLGetId(SQLdta, 10),
                                IsCashPayment = SQLdta.GetBoolean(11)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
                throw new Exception("Could not load all the Payment Types", ex);
            }

            return mPaymentTypes;
        }

        /// <summary>
        /// Returns active payment types, plus inactive ones with at least one transaction matching
        /// the posted predicates chosen by the three flags. Column 5 is the constant 1, so
        /// TransExist is true on every returned model.
        /// </summary>
        public static async Task<List<SdlPaymentTypeModel>> LoadAllForGLCodes(bool pDayEndPosted, bool pMonthEndPosted, bool pClosePosted)
        {
            List<SdlPaymentTypeModel> mPaymentTypes = new List<SdlPaymentTypeModel>();

            try
            {
                bool invalidVer = SdlCache.ActiveVenue.AccountingSystem == (int)DataTransferTypeHotel.Opera || SdlCache.ActiveVenue.AccountingSystem == (int)DataTransferTypeHotel.Opera5 || SdlCache.ActiveVenue.AccountingSystem == (int)DataTransferTypeHotel.Newmans;

                // These predicates leave out the cross-table export-count conditions that LoadAll
                // adds, but otherwise use the same thresholds and the same accounting-system
                // exception.
                String dayEndPosted = @"(SdTransactions.SalesReconID IS NOT NULL" + (invalidVer ? "" : " AND SdTransactions.SalesReconID >= ISNULL((SELECT TOP 1 D.SalesReconID FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY D.SalesReconID DESC) + 1,-2)") + ")";
                String monthEndPosted = @"(SdTransactions.MonthEndID IS NOT NULL" + (invalidVer ? "" : " AND SdTransactions.MonthEndID > ISNULL((SELECT TOP 1 M.MonthEndID FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY M.MonthEndID DESC),0)") + ")";
                String closePosted = @"(SdTransactions.Pastel_ExportID IS NOT NULL" + (invalidVer ? "" : " AND SdTransactions.Pastel_ExportID > ISNULL((SELECT TOP 1 A.AccountingExportID FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY A.AccountingExportID DESC),0)") + ")";
                String transSql = String.Empty;

                // Each predicate is included only when neither of the other two flags is set.
                // Example: with only pMonthEndPosted true, transSql is just the month-end
                // predicate. With all three flags false, all three predicates are ORed together.
                if (!pMonthEndPosted && !pClosePosted)
                {
                    transSql += "(" + dayEndPosted + ")";
                }

                if (!pDayEndPosted && !pClosePosted)
                {
                    // OR is inserted only between clauses, so the first clause added has no
                    // leading operator.
                    if (!String.IsNullOrEmpty(transSql))
                        transSql += " OR ";

                    transSql += "(" + monthEndPosted + ")";
                }
                if (!pDayEndPosted && !pMonthEndPosted)
                {
                    if (!String.IsNullOrEmpty(transSql))
                        transSql += " OR ";

                    transSql += "(" + closePosted + ")";
                }

                String sql = @"SELECT  SdlPaymentTypes.PaymentTypeID" +
                                    ",SdlPaymentTypes.Name" +
                                    ",SdlPaymentTypes.Description" +
                                    ",SdlPaymentTypes.IsActive" +
                                    ",SdlPaymentTypes.DispSelection" +
                                    ",(SELECT 1)" +
                                    ",SdlPaymentTypes.PosSelectable" +
                                    ",SdlPaymentTypes.ShowRefund" +
                                    ",SdlPaymentTypes.SurchargePercentage" +
                                    ",SdlPaymentTypes.SurchargeProductID" +
                                    ",SdlPaymentTypes.CurrencyNumber" +
                                    ",SdlPaymentTypes.IsCashPayment" +
                               " FROM SdlPaymentTypes WITH (NOLOCK) " +
                               " WHERE ISActive=" + SQLBoolean(true) + " OR EXISTS (SELECT (SdTransactions.TransactionID) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PaymentTypeID=SdlPaymentTypes.PaymentTypeID AND (" + transSql + ")) ORDER BY PaymentTypeID,Name";

                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The mapping matches LoadAll column for column, so a change to one
                            // SELECT layout has to be made in both methods.
                            mPaymentTypes.Add(new SdlPaymentTypeModel
                            {
                                PaymentTypeID = await DB.SQLGetId(SQLdta, 0),
                                Name = SQLdta.GetString(1).Trim(),
                                Description = await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2).Trim(),
                                IsActive = SQLdta.GetBoolean(3),
                                DispSelection = SQLdta.GetBoolean(4),
                                TransExist = await DB.SQLGetId(SQLdta, 5) > 0,
                                PosSelectable = SQLdta.GetBoolean(6),
                                ShowAsRefund = SQLdta.GetBoolean(7),
                                SurchargePercentage = await SQLdta.IsDBNullAsync(8) ? 0f : SQLdta.GetFloat(8),
                                SurchargeProductID = await DB.SQLGetId(SQLdta, 9),
                                CurrencyNumber = await DB.SQLGetId(SQLdta, 10),
                                IsCashPayment = SQLdta.GetBoolean(11)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
                throw new Exception("Could not load all the Payment Types", ex);
            }

            return mPaymentTypes;
        }

        /// <summary>
        /// Returns the cached ShowAsRefund flag, or false for an ID of zero or less or one not
        /// found in the cache.
        /// </summary>
        public static bool IsRefund(int payID)
        {
            if (payID > 0)
            {
                foreach (var payType in SdlCache.PaymentTypes)
                    if (payType.PaymentTypeID == payID)
                        return payType.ShowAsRefund;
            }
            return false;
        }

        /// <summary>
        /// Use this for upgrades only
        /// </summary>
        public static async Task UpdateLocalCurrenciesLinkedToPaymentTypes(int pOldCurrencyNumber, int pNewCurrencyNumber, IDatabase pDB, DbTransaction pTran)
        {
            // Moves every payment type from the old currency number to the new one in a single
            // statement, with both values passed as parameters.
            String sql = "UPDATE SdlPaymentTypes " +
                         "SET CurrencyNumber=@NewCurrencyNumber " +
                         "WHERE CurrencyNumber=@OldCurrencyNumber";

            try
            {
                // The command is bound to the caller's transaction, so the caller decides whether
                // to commit or roll back. pDB is not disposed here.
                pDB.CreateCommand(sql, pTran);
                pDB.AddParameter("@NewCurrencyNumber", DbType.Int32, pNewCurrencyNumber);
                pDB.AddParameter("@OldCurrencyNumber", DbType.Int32, pOldCurrencyNumber);
                await pDB.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller's upgrade sequence continues
                // and cannot tell from this method whether any rows changed.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UpgradeSequenceError, "Error in UpdateLocalCurrenciesLinkedToPaymentTypes", ex);
            }
        }
    }
}
