/*
 * Supports the tools day-end process. It reads the latest day-end date and the ledger balances of
 * a sales reconciliation from the database. It charges outstanding accommodation nights for
 * reservations due by today. It also turns a recon's accounting transactions into deposit-ledger
 * summary rows and drill-down rows. The deposit report starts from an AccountingReconStruct whose
 * Transactions list is sorted by the pure helper predicates, and each summary row's TagStruct
 * flags tell the drill-down method which predicate picks its transactions. The drill-down reloads
 * that struct through GarletorMonthEnds when it was built for another recon, and all printed
 * amounts go through formatStringForDayEnd.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Infrastructure.Common.Models;

namespace BelraBex
{

    /// <summary>
    /// Calss contains method that handle day-end in tools
    /// </summary>
    public partial class DayEndAnalysisClass
    {
        #region Definitions
        
        // const string mSuppliersGLCode = "Suppliers";
        #endregion

        #region Formatting

        /// <summary>
        /// Method to  to specific format
        /// </summary>
        /// <param name="pInput"></param>
        /// <returns></returns>
        public static string formatStringForDayEnd(decimal pInput)
        {
            // Builds an en-US culture on every call and fixes two decimals, so the "N" format
            // gives comma group separators and a dot decimal point whatever the machine's culture.
            // For example, 1234.5 becomes "1,234.50" and -150 becomes "-150.00".
            try
            {
                //-----------------Money Formating--------------------
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                culture.NumberFormat.NumberDecimalDigits = 2;
                return pInput.ToString("N", culture);


            }
            catch (Exception ex)
            {
                // Any formatting failure is wrapped with a generic message, and the original error
                // is kept as InnerException.
                throw new Exception("Could not format string", ex);
            }
        }
        #endregion

        #region Loading
        /// <summary>
        /// Passes straight through to ToolsDayEndSql.loadDayEnds with a new handler object per
        /// call. Exceptions reach the caller unchanged, since the catch only rethrows.
        /// </summary>
        public static async Task<List<DayEndDataTableModel>> loadDayEnds(int pFrom, string pSpecialText)
        {
            ToolsDayEndSql mDEHandler = new ToolsDayEndSql();
            try
            {
                return await mDEHandler.loadDayEnds(pFrom, pSpecialText);

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the SalesReconDate of the reconciliation with the highest SalesReconID, so
        /// "last" means newest by ID rather than by date.
        /// </summary>
        public static async Task<DateTime> getLastDayEndDate()
        {
            try
            {
                      
                    // Sorting by ID descending and reading only the first row picks the newest
                    // recon. NOLOCK lets the read proceed without waiting on row locks.
                    string mSQL = "SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) ORDER BY SalesReconID DESC";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(mSQL);
                        using (DbDataReader SQLDta = await DB.ExecuteReader())
                        {
                            // With no rows, ReadAsync is false and control falls through to the
                            // minimum-date return below.
                            if (await SQLDta.ReadAsync())
                            {
                                return await DB.SQLGetDateTime(SQLDta, 0);
                            }

                        }

                    }
                

            }
            catch (Exception ex)
            {
                // Errors from opening, querying or reading are wrapped and rethrown rather than
                // logged.
                throw new Exception("Could not load Month-end Date", ex);
            }
            // Returned when SdSalesRecon has no rows. SqlDateTime.MinValue is the earliest date
            // SQL Server's datetime type holds, so callers can compare against it to detect that
            // no day-end exists.
            return SqlDateTime.MinValue.Value;
        }
        #endregion

        #region Accounting Ledgers (Statements)
        /// <summary>
        /// Method to get opening balances for a specific day-end
        /// </summary>
        /// <param name="pAccountingLedgerReconID"></param>
        /// <returns></returns>
        public static async Task<AccountingReconStruct> GetAccountingLedgerBalances(int pAccountingLedgerReconID)
        {
            // Starts as a default struct. If the recon row is missing or the query fails, the
            // caller gets the struct as filled so far instead of an exception.
            AccountingReconStruct pAccountingLedger = new AccountingReconStruct();
            try
            {
                    // The two subqueries find the largest SalesReconID below the requested one,
                    // i.e. the previous recon, and take its DepositLedger_Closing and
                    // InHouseLedger_Closing as this recon's deposit and in-house openings. The
                    // debtor figures and OpeningBalance come from the requested row itself. For
                    // recon 42 with earlier recons 40 and 41, the openings are 41's closings. The
                    // ID is an int concatenated into the text, and each table name goes through
                    // GarletorCache.GetSharedTableName.
                    string mSQL = "SELECT " +
                        "(" +
                            "SELECT DepositLedger_Closing FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK) WHERE SalesReconID=" +
                            "(" +
                                "SELECT TOP 1 (SalesReconID) FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R2 WITH (NOLOCK) WHERE R2.SalesReconID < " + pAccountingLedgerReconID.ToString() + " ORDER BY R2.SalesReconID DESC" +
                            ")" +
                        ")," +
                        "(" +
                            "SELECT InHouseLedger_Closing FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK) WHERE SalesReconID=" +
                            "(" +
                                "SELECT TOP 1 (SalesReconID) FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R2 WITH (NOLOCK) WHERE R2.SalesReconID < " + pAccountingLedgerReconID.ToString() + " ORDER BY R2.SalesReconID DESC" +
                            ")" +
                        ")," +
                        "DebtorLedger_Opening,DebtorLedger_Closing,OpeningBalance " +
                        "FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK) " +
                        "WHERE SalesReconID=" + pAccountingLedgerReconID.ToString();
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(mSQL);
                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                // Ordinals follow the select list: 0 and 1 are the two subquery
                                // results, and 2 to 4 are the debtor opening, debtor closing and
                                // OpeningBalance.
                                pAccountingLedger.DepositLedgerOpening = await DB.SQLGetDecimal(SQLdta, 0);
                                pAccountingLedger.InHouseLedgerOpening = await DB.SQLGetDecimal(SQLdta, 1);
                                pAccountingLedger.DebtorLedgerOpening = await DB.SQLGetDecimal(SQLdta, 2);
                                pAccountingLedger.DebtorLedgerClosing = await DB.SQLGetDecimal(SQLdta, 3);
                                pAccountingLedger.OpeningBalance = await DB.SQLGetDecimal(SQLdta, 4);
                            }
                        }
                    }

                
            }
            catch (Exception ex)
            {
                // Failures are only logged against the active venue, and execution continues to
                // the return below.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, string.Empty, ex, false);
            }
            return pAccountingLedger;
        }
        /// <summary>
        /// Method to process reservation charges, to generate charges of unprocessed reservations
        /// Used during day-end only
        /// </summary>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<bool> DayEndGenTransButton(int pActiveUserID)
        {
            // Becomes true once at least one reservation has been charged, and stays false when
            // the query returns nothing.
            bool transGenerated = false;
            SdlVenueInfoModel mActiveVenue = GarletorCache.ActiveVenue;
            try
            {
                //---------get transactions generated from charging reservation---------------
                string mSQL = "SELECT ProductID,RateNameID,Adults,Child1,Child2,Child3,Conf_ReservationID,CustomRateID,DateArrival,DateDepart,IsConfRoom,ReservationID,Group_ReservationID,ChargeMaster,(SELECT G.Agent_AccountID FROM SdReservations G WITH (NOLOCK) WHERE G.ReservationID=SdReservations.Group_ReservationID),Agent_AccountID,TempStorage FROM SdReservations WITH (NOLOCK) WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.DateArrival<=@DateArrival AND SdReservations.ReservationStatusID<>" + ((int)ReservationStatus.CheckedOut) + " AND SdReservations.ReservationStatusID<>" + ((int)ReservationStatus.Check_In) + " AND (DATEDIFF(dd, SdReservations.DateArrival, SdReservations.DateDepart) > (SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID=GarletorProductTypes.ProductTypeID WHERE GarletorProductTypes.ProductTypeType=" + ((int)ProductTypes.AccomodationCharge).ToString() + " AND SdTransactions.Amount<>0 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransferedFrom_ReservationID=SdReservations.ReservationID))";
                // The query above selects active reservations that arrive on or before the
                // @DateArrival date and are neither checked out nor checked in. It also requires
                // the night count (DATEDIFF in days from arrival to departure) to exceed the
                // number of non-zero, uncancelled accommodation-charge transactions transferred
                // from that reservation. A stay from the 1st to the 4th has 3 nights: with 2 such
                // charges it is picked up, with 3 it is not. A correlated subquery supplies the
                // group reservation's agent account as column 14.
                List<ChargeInfo> chargeInfos = new List<ChargeInfo>();
                // Created before the read but only used after the reader and connection have been
                // disposed, because every row is collected into chargeInfos first.
                SdhTransactionGenerate genTrans = new SdhTransactionGenerate(true);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(mSQL);
                        // Today's date with the time stripped, so any arrival falling on today
                        // still qualifies.
                        DB.AddParameter("@DateArrival", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);
                        using (DbDataReader SQLDta = await DB.ExecuteReader())
                        {
                            while (await SQLDta.ReadAsync())
                            {
                                ChargeInfo charge = new ChargeInfo();
                                // Ordinal reads rely on the select list order: 0 ProductID, 1
                                // RateNameID, 6 Conf_ReservationID, 7 CustomRateID, 8 and 9 the
                                // dates, 11 ReservationID, 12 Group_ReservationID. The guest
                                // counts and flags are read by column name instead.
                                charge.ProductID = await DB.SQLGetId(SQLDta, 0);
                                charge.RateNameID = await DB.SQLGetId(SQLDta, 1);
                                charge.Adults = Convert.ToInt16(SQLDta["Adults"]);
                                charge.Child1 = Convert.ToInt16(SQLDta["Child1"]);
                                charge.Child2 = Convert.ToInt16(SQLDta["Child2"]);
                                charge.Child3 = Convert.ToInt16(SQLDta["Child3"]);
                                charge.ConfResID = await DB.SQLGetId(SQLDta, 6);
                                charge.CustomRateID = await DB.SQLGetId(SQLDta, 7);
                                charge.DateArrival = await DB.SQLGetDateTime(SQLDta, 8);
                                charge.DateDeparture = await DB.SQLGetDateTime(SQLDta, 9);
                                charge.IsConfRoom = Convert.ToBoolean(SQLDta["IsConfRoom"]);
                                charge.Original_ReservationID = await DB.SQLGetId(SQLDta, 11);
                                int groupResID = await DB.SQLGetId(SQLDta, 12);
                                // A group member whose ChargeMaster flag is set is billed to the
                                // group reservation and that reservation's agent account (column
                                // 14). Otherwise the reservation bills itself and its own
                                // Agent_AccountID (column 15).
                                if (groupResID > 0 && Convert.ToBoolean(SQLDta["ChargeMaster"]))
                                {
                                    charge.ChargeTo_ReservationID = groupResID;
                                    charge.ChargeTo_AccountID = await DB.SQLGetId(SQLDta, 14);
                                }
                                else
                                {
                                    charge.ChargeTo_ReservationID = charge.Original_ReservationID;
                                    charge.ChargeTo_AccountID = await DB.SQLGetId(SQLDta, 15);
                                }
                                // Every generated charge is saved, never treated as a quote.
                                charge.DoSave = true;
                                charge.IsQuote = false;
                                charge.IsTempStorage = Convert.ToBoolean(SQLDta["TempStorage"]);
                                // A missing rate name falls back to the active venue's default
                                // reservation rate name before charging.
                                if (charge.RateNameID <= 0)
                                {
                                    charge.RateNameID = mActiveVenue.DefaultReservationRateNameID;
                                }
                                // Every charge generated here uses category -1 with IsMainCategory
                                // set.
                                charge.CategoryID = -1;
                                charge.IsMainCategory = true;
                                chargeInfos.Add(charge);
                            }

                        }
                    }

                    
                    // Charges run one at a time after the read is finished. If one throws, the
                    // remaining ones are skipped, and the ones already processed are not undone by
                    // this method.
                    foreach (ChargeInfo charge in chargeInfos)
                    {
                        await genTrans.ChargeReservation(charge, pActiveUserID, true, false);
                        transGenerated = true;
                    }

                    return transGenerated;
               
            }
            catch (Exception ex)
            {
                // Any failure, whether in the query or in a single charge, surfaces as one wrapped
                // exception.
                throw new Exception("Could not generate transactions", ex);
            }
        }

        #region Guest Ledger Decisioner Helpers


        /// <summary>
        /// :: Helper Method - pure logic :: Method to check if transaction is a deposit
        /// </summary>
        /// <param name="pTran"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        public static bool TransIsDepositReceived(AccountingTransStruct pTran, int pReconID)
        {
            // A deposit receipt must be a payment (PaymentTypeID above zero) or the deposit
            // product. It must also sit in the deposit ledger's DepReceived section, or it is
            // rejected.
            if (pTran.PaymentTypeID <= 0 && pTran.ProductID != (int)ProductsConst.DepositProductID)
            {
                return false;
            }
            if (pTran.LedgerTypeID != (int)AccountingLedgers.Deposit || pTran.Section != (int)LedgerSection.DepReceived)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// :: Helper Method - pure logic ::
        /// </summary>
        /// <param name="pTrans"></param>
        /// <param name="pTran"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        public static bool IsFromDepositsLedger(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            // Only transactions moved out of this recon qualify. The list must then hold an entry
            // with the same TransactionID moved into this recon on the deposit ledger, and the
            // match counts only if its TransactionID is positive.
            if (pTran.FromSalesReconID != pReconID)
            {
                return false;
            }
            return pTrans.Find(T => T.TransactionID == pTran.TransactionID && T.ToSalesReconID == pReconID && T.LedgerTypeID == (int)AccountingLedgers.Deposit).TransactionID > 0;
        }

        /// <summary>
        /// :: Helper Method - pure logic ::
        /// Method to check if transaction is refund on deposit
        /// </summary>
        /// <param name="pTrans"></param>
        /// <param name="pTran"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        static bool RefundedToDepositLedger(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            // By operator precedence the guard returns false for any of three cases: not a
            // reversal, neither a refund nor the deposit product, or an original that was not a
            // deposit. So a qualifying row is a reversed refund (or reversed deposit product) of a
            // deposit.
            if (!pTran.IsReversal || !pTran.IsReFund && pTran.ProductID != (int)ProductsConst.DepositProductID || !pTran.OrigTranIsDeposit)
            {
                return false;
            }
            // The list must also contain the same transaction leaving this recon on the deposit
            // ledger, with a positive TransactionID.
            return pTrans.Find(T => T.TransactionID == pTran.TransactionID && T.FromSalesReconID == pReconID && T.LedgerTypeID == (int)AccountingLedgers.Deposit).TransactionID > 0;
        }
        /// <summary>
        /// :: Helper Method - pure logic :: 
        /// Method to get transactions that have refunded to guest ledger
        /// </summary>
        /// <param name="pTrans"></param>
        /// <param name="pTran"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        static bool RefundedToGuestLedger(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            // Same guard as RefundedToDepositLedger except that the original must not be a
            // deposit, and the matching entry must be on the in-house ledger. Because of the
            // OrigTranIsDeposit test, a transaction can satisfy at most one of the two methods.
            if (!pTran.IsReversal || !pTran.IsReFund && pTran.ProductID != (int)ProductsConst.DepositProductID || pTran.OrigTranIsDeposit)
            {
                return false;
            }
            return pTrans.Find(T => T.TransactionID == pTran.TransactionID && T.FromSalesReconID == pReconID && T.LedgerTypeID == (int)AccountingLedgers.InHouse).TransactionID > 0;
        }
        /// <summary>
        /// :: Helper Method - pure logic ::
        /// </summary>
        /// <param name="pTrans"></param>
        /// <param name="pTran"></param>
        /// <param name="pReconID"></param>
        /// <param name="pPrevReconDate"></param>
        /// <param name="pReconDate"></param>
        /// <returns></returns>
        public static bool IsFromGuestLedger(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID, DateTime pPrevReconDate, DateTime pReconDate)
        {
            // Transactions without a reservation are never counted as coming from the guest
            // ledger.
            if (pTran.ReservationID <= 0)
            {
                return false;
            }

            // An in-house entry moving into this recon qualifies only when the list also carries
            // the same TransactionID on the debtors ledger.
            if (pTran.LedgerTypeID == (int)AccountingLedgers.InHouse && pTran.ToSalesReconID == pReconID)
            {
                return pTrans.Find(T => T.TransactionID == pTran.TransactionID && T.LedgerTypeID == (int)AccountingLedgers.Debtors).TransactionID == pTran.TransactionID;
            }
            return false;
        }
        /// <summary>
        /// :: Helper Method - pure logic ::
        /// Method to check if transaction is an application of a deposit
        /// </summary>
        /// <param name="pTrans"></param>
        /// <param name="pTran"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        public static bool TransIsDepositApplied(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            // Same payment-or-deposit-product gate as TransIsDepositReceived.
            if (pTran.PaymentTypeID <= 0 && pTran.ProductID != (int)ProductsConst.DepositProductID)
            {
                return false;
            }
            //-------------Debit of Refund
            if (pTran.LedgerTypeID == (int)AccountingLedgers.Deposit && pTran.Section == (int)LedgerSection.DepApplied)
            {
                // A deposit-ledger entry in the DepApplied section counts as an application
                // straight away.
                return true;
            }
            //----------Re-debit of Void Refund
            if (pTran.RefundID <= 0 && pTran.CancellationID <= 0)
            {
                // Otherwise only a transaction linked to a refund or a cancellation can qualify;
                // with neither link it is rejected.
                return false;
            }
            // Looks up the first transaction whose ID equals either link and accepts the row when
            // that transaction sits on the deposit ledger. For example, a payment with RefundID
            // 501 counts if transaction 501 is a deposit-ledger entry.
            return pTrans.Find(T => T.TransactionID == pTran.RefundID || T.TransactionID == pTran.CancellationID).LedgerTypeID == (int)AccountingLedgers.Deposit;
        }
        /// <summary>
        /// :: Helper Method - pure logic ::
        /// </summary>
        /// <param name="pTrans"></param>
        /// <param name="pTran"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        static decimal getPaymentAmounts(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            // The negated filter keeps rows that pass every test. Each must be a payment
            // (PaymentTypeID above zero) from a recon before pReconID, not reversed in pReconID,
            // and created no later than pTran. It must also share pTran's reservation, contact and
            // account.
            List<AccountingTransStruct> DataRows = pTrans.FindAll(T => !(T.PaymentTypeID <= 0 || T.ReconID >= pReconID || T.ReverseReconID == pReconID || T.CreatedDate > pTran.CreatedDate || T.ReservationID != pTran.ReservationID || T.ContactID != pTran.ContactID || T.AccountID != pTran.AccountID));
            decimal total = decimal.Zero;
            // Only rows that TransIsDepositApplied accepts add to the total. Two earlier payments
            // of 100 and 50 that are both deposit applications give 150.
            foreach (AccountingTransStruct row in DataRows)
            {
                if (!TransIsDepositApplied(pTrans, row, pReconID))
                {
                    continue;
                }
                total += row.Amount;
            }
            return total;
        }


        #endregion

        #region Deposits Ledger Report

        /// <summary>
        /// :: Helper Method - pure logic ::
        /// </summary>
        /// <param name="pReportData"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        public static DepositLedgerModel DepositLedgerPrintReport(AccountingReconStruct pReportData, int pReconID)
        {
            LedgerMovements item;
            // Convenience overload that discards the movements and leaves pCheckMinReconID false.
            return DayEndAnalysisClass.DepositLedgerPrintReport(pReportData, pReconID, out item, false);
        }
        
        /// <summary>
        /// :: Helper Method - performs calculations ::
        /// Method to get deposit ledger summary report data
        /// </summary>
        /// <param name="pReportData"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        public static DepositLedgerModel DepositLedgerPrintReport(AccountingReconStruct pReportData, int pReconID, out LedgerMovements pMovements, bool pCheckMinReconID = false)
        {
            // Starts the movement pairs at zero. Only DepositsApplied, DepositsReceived and
            // Movement are assigned further down, so Expenses, Payments, Sales and TransfToDebtors
            // come back as zero pairs.
            pMovements = new DayEndAnalysisClass.LedgerMovements()
            {
                DepositsApplied = new KeyValuePair<decimal, decimal>(decimal.Zero, decimal.Zero),
                Expenses = new KeyValuePair<decimal, decimal>(decimal.Zero, decimal.Zero),
                Payments = new KeyValuePair<decimal, decimal>(decimal.Zero, decimal.Zero),
                Sales = new KeyValuePair<decimal, decimal>(decimal.Zero, decimal.Zero),
                TransfToDebtors = new KeyValuePair<decimal, decimal>(decimal.Zero, decimal.Zero),
                Movement = decimal.Zero
            };

            List<DepositLedgerRow> mReportDataRows = new List<DepositLedgerRow>();
            DepositLedgerLabel mReportLabels = new DepositLedgerLabel();
            mReportLabels.Date = pReportData.ReconDate.ToString("dd/MM/yyyy");
            // A recon ID of -2 is shown as 0 in the label; any other ID, including other
            // negatives, is printed as it is.
            mReportLabels.DpLabel = ((pReconID == -2) ? 0 : pReconID).ToString();
            try
            {

                DepositLedgerRow Header = new DepositLedgerRow();
                Header.OBHeader = "Opening Balance";
                TagStruct mTag = new TagStruct()
                {
                    Description = "Opening Balance"
                };
                Header.Tag = mTag;
                Header.FontBold = true;
                Header.Folio = string.Empty;
                Header.EffectiveDate = string.Empty;
                Header.CaptureDate = string.Empty;
                // A positive opening balance is printed in the credit column, while zero or a
                // negative opening is printed in debit.
                if (pReportData.DepositLedgerOpening > decimal.Zero)
                {
                    Header.DR = string.Empty;
                    Header.CR = DayEndAnalysisClass.formatStringForDayEnd(pReportData.DepositLedgerOpening);
                }
                else
                {
                    Header.DR = DayEndAnalysisClass.formatStringForDayEnd(pReportData.DepositLedgerOpening);
                }
                mReportDataRows.Add(Header);
                DepositLedgerRow totalDebit = new DepositLedgerRow();
                // Running totals for the two middle rows, summed from the raw signed amounts.
                decimal DepRec = decimal.Zero;
                decimal DepApp = decimal.Zero;
                List<AccountingTransStruct> transactions = pReportData.Transactions;
                if (transactions != null && transactions.Count > 0)
                {
                    // A null or empty transaction list leaves DepRec at zero, so the row still
                    // prints "0.00".
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        if (DayEndAnalysisClass.TransIsDepositReceived(transactions[i], pReconID))
                        {
                            DepRec += transactions[i].Amount;
                        }
                    }
                }
                totalDebit.OBHeader = "Deposits Received";
                mTag = new TagStruct()
                {
                    Description = "Deposits Received",
                    DepositsReceived = true
                };
                totalDebit.FontBold = false;
                // The DepositsReceived flag tells DepositLedgerPrintReportSubItems to expand this
                // row using TransIsDepositReceived.
                totalDebit.Tag = mTag;
                totalDebit.Folio = string.Empty;
                totalDebit.EffectiveDate = string.Empty;
                totalDebit.CaptureDate = string.Empty;
                totalDebit.DR = DayEndAnalysisClass.formatStringForDayEnd(DepRec);
                mReportDataRows.Add(totalDebit);
                DepositLedgerRow mOpeningDepositApplied = new DepositLedgerRow();
                List<AccountingTransStruct> transactions2 = pReportData.Transactions;
                if (transactions2 != null && transactions2.Count > 0)
                {
                    for (int j = 0; j < pReportData.Transactions.Count; j++)
                    {
                        // The whole list is passed because TransIsDepositApplied may look up the
                        // refund or cancellation that a row points to.
                        if (DayEndAnalysisClass.TransIsDepositApplied(pReportData.Transactions, pReportData.Transactions[j], pReconID))
                        {
                            DepApp += pReportData.Transactions[j].Amount;
                        }
                    }
                }
                mOpeningDepositApplied.OBHeader = "Deposits Applied";
                mTag = new TagStruct()
                {
                    Description = "Deposits Applied",
                    DepositsApplied = true
                };
                mOpeningDepositApplied.Tag = mTag;
                mOpeningDepositApplied.Folio = string.Empty;
                mOpeningDepositApplied.EffectiveDate = string.Empty;
                mOpeningDepositApplied.CaptureDate = string.Empty;
                mOpeningDepositApplied.FontBold = false;
                mOpeningDepositApplied.DR = string.Empty;
                // The applied total is printed in the credit column with its sign unchanged.
                mOpeningDepositApplied.CR = DayEndAnalysisClass.formatStringForDayEnd(DepApp);
                mReportDataRows.Add(mOpeningDepositApplied);
                DepositLedgerRow lastSummaryOp = new DepositLedgerRow();
                lastSummaryOp.OBHeader = "Movement";
                mTag = new TagStruct()
                {
                    Description = "Movement"
                };
                lastSummaryOp.Tag = mTag;
                lastSummaryOp.FontBold = true;
                lastSummaryOp.Folio = string.Empty;
                lastSummaryOp.CaptureDate = string.Empty;
                lastSummaryOp.EffectiveDate = string.Empty;
                // Movement is the plain sum DepRec + DepApp, and unlike the opening row, zero goes
                // to credit. For example, received 250 and applied -400 give -150, printed as
                // debit "-150.00".
                if (DepRec + DepApp >= decimal.Zero)
                {
                    lastSummaryOp.DR = string.Empty;
                    lastSummaryOp.CR = DayEndAnalysisClass.formatStringForDayEnd(DepRec + DepApp);
                }
                else
                {
                    lastSummaryOp.DR = DayEndAnalysisClass.formatStringForDayEnd(DepRec + DepApp);
                }
                mReportDataRows.Add(lastSummaryOp);
                DepositLedgerRow mClosingBalRow = default(DepositLedgerRow);
                // The Key of DepositsReceived holds the received total and the Value of
                // DepositsApplied holds the applied total, matching the debit and credit columns
                // they print in; Movement repeats the row's sum.
                pMovements.DepositsApplied = new KeyValuePair<decimal, decimal>(decimal.Zero, DepApp);
                pMovements.DepositsReceived = new KeyValuePair<decimal, decimal>(DepRec, decimal.Zero);
                pMovements.Movement = DepApp + DepRec;
                mClosingBalRow.OBHeader = "Closing Balance";
                mTag = new TagStruct()
                {
                    Description = "Closing Balance"
                };
                mClosingBalRow.Tag = mTag;
                mClosingBalRow.FontBold = true;
                mClosingBalRow.Folio = string.Empty;
                mClosingBalRow.CaptureDate = string.Empty;
                mClosingBalRow.EffectiveDate = string.Empty;
                // Closing is opening plus movement. An opening of 1000 with a movement of -150
                // closes at 850, printed as credit "850.00".
                if (pReportData.DepositLedgerOpening + DepRec + DepApp >= decimal.Zero)
                {
                    mClosingBalRow.DR = string.Empty;
                    mClosingBalRow.CR = DayEndAnalysisClass.formatStringForDayEnd(pReportData.DepositLedgerOpening + DepRec + DepApp);
                }
                else
                {
                    mClosingBalRow.DR = DayEndAnalysisClass.formatStringForDayEnd(pReportData.DepositLedgerOpening + DepRec + DepApp);
                }
                mReportDataRows.Add(mClosingBalRow);
                // ErrorMessage is empty on success, because failures throw instead of filling it.
                return new DepositLedgerModel
                {
                    Labels = mReportLabels,
                    Rows = mReportDataRows,
                    ErrorMessage = string.Empty
                };
            }
            catch (Exception ex)
            {
                // Any failure while building rows is wrapped and rethrown.
                throw new Exception("Could not get data for the deposit ledgers", ex);
            }
        }

        /// <summary>
        /// Method to load individual entries of deposit ledger summary for a day-end
        /// </summary>
        /// <param name="pItem"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        public static async Task<List<DepositLedgerRow>> DepositLedgerPrintReportSubItems(DepositLedgerRow pItem, int pReconID)
        {
            // Passes an empty recon struct, so the other overload fetches the data for pReconID
            // unless the empty struct's ReconID already equals it.
            return await DayEndAnalysisClass.DepositLedgerPrintReportSubItems(new AccountingReconStruct(), pItem, pReconID);
        }

        /// <summary>
        /// Method to load individual entries of deposit ledger summary
        /// </summary>
        /// <param name="pReportData"></param>
        /// <param name="pItem"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        public static async Task<List<DepositLedgerRow>> DepositLedgerPrintReportSubItems(AccountingReconStruct pReportData, DepositLedgerRow pItem, int pReconID)
        {
            List<DepositLedgerRow> items = new List<DepositLedgerRow>();
            // Reuses the caller's data only when it belongs to the same recon. Otherwise the data
            // is fetched again and only the first item of the returned tuple is kept.
            if (pReportData.ReconID != pReconID)
            {
                pReportData = (await GarletorMonthEnds.GetDepositLedgerReportData(pReconID)).Item1;
            }
            TagStruct mTag = pItem.Tag;
            // Rows whose tag sets neither flag, such as Opening Balance, Movement and Closing
            // Balance, yield an empty list, since no transaction passes the test below.
            if (pItem.Tag.Description == mTag.Description && pReportData.Transactions != null && pReportData.Transactions.Count > 0)
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    // The tag flag chooses the same predicate that built the parent row's total,
                    // so the sub-rows list the transactions behind that total.
                    if (mTag.DepositsReceived && DayEndAnalysisClass.TransIsDepositReceived(pReportData.Transactions[i], pReconID) || mTag.DepositsApplied && DayEndAnalysisClass.TransIsDepositApplied(pReportData.Transactions, pReportData.Transactions[i], pReconID))
                    {
                        DepositLedgerRow mItemAdded = new DepositLedgerRow();
                        // Two leading spaces indent the entry under its summary row. The item tag
                        // appends the transaction ID to the parent description, e.g. "Deposits
                        // Received - 123", and carries the reservation and account IDs.
                        mItemAdded.Description = "  " + pReportData.Transactions[i].Description;
                        TagStruct mItemTag = new TagStruct()
                        {
                            Description = mTag.Description + " - " + pReportData.Transactions[i].TransactionID.ToString(),
                            DepositsApplied = mTag.DepositsApplied,
                            DepositsReceived = mTag.DepositsReceived,
                            ReservationID = pReportData.Transactions[i].ReservationID,
                            AccountID = pReportData.Transactions[i].AccountID
                        };
                        mItemAdded.Tag = mItemTag;
                        // Folio shows the reservation ID, or stays blank when the transaction has
                        // none.
                        mItemAdded.Folio = ((pReportData.Transactions[i].ReservationID > 0) ? pReportData.Transactions[i].ReservationID.ToString() : string.Empty);
                        mItemAdded.CaptureDate = pReportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                        mItemAdded.EffectiveDate = pReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                        if (mTag.DepositsApplied)
                        {
                            mItemAdded.DR = string.Empty;
                            mItemAdded.CR = DayEndAnalysisClass.formatStringForDayEnd(pReportData.Transactions[i].Amount);
                        }
                        else
                        {
                            decimal mAmountDr = pReportData.Transactions[i].Amount;
                            // A received item is negated when RefundedToDepositLedger accepts it
                            // and it either has no reservation or a positive amount. A refund of
                            // 200 with no reservation prints "-200.00" in debit.
                            if ((pReportData.Transactions[i].ReservationID <= 0 || pReportData.Transactions[i].Amount > decimal.Zero) && DayEndAnalysisClass.RefundedToDepositLedger(pReportData.Transactions, pReportData.Transactions[i], pReconID))
                            {
                                mAmountDr = decimal.MinusOne * pReportData.Transactions[i].Amount;
                            }
                            mItemAdded.DR = DayEndAnalysisClass.formatStringForDayEnd(mAmountDr);
                        }
                        // Every sub-row is marked tranType.Rev and records the description of the
                        // row it was expanded from.
                        mItemAdded.TransTypeID = tranType.Rev;
                        mItemAdded.SubRowDropDownName = pItem.Tag.Description;
                        items.Add(mItemAdded);
                    }
                }
            }
            return items;
        }
        #endregion

        #region Guest Ledger Summary Report
        /// <summary>
        /// :: Helper Method - pure logic ::
        /// Method to load guest ledger summary records
        /// </summary>
        /// <param name="pReportData"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        public static GuestLedgerModel GuestLedgerPrintReport(AccountingReconStruct pReportData, int pReconID)
        {
            DayEndAnalysisClass.LedgerMovements pMovements;
            // Forwards to the overload with an out LedgerMovements, passing true for its final
            // flag and discarding the movements.
            return GuestLedgerPrintReport(pReportData, pReconID, out pMovements, true);
        }
        #endregion


        #endregion
    }

}
