/*
 * Static data-access helpers for transaction rows. One helper builds the INSERT statement and
 * parameter list for a live or quote transaction. Another looks up the revenue group of the POS
 * terminal recorded on a stored transaction, and a third loads the active revenue centres. The
 * insert builder only prepares SQL text and typed parameters in a SqlInsertData, and the caller
 * runs it, binding every ParamaterList entry to its @name placeholder. The two readers each open a
 * handler from DatabaseHandler.GetDatabaseHandler inside a using block. Insert-builder errors are
 * logged and rethrown, while revenue-centre errors are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Logging;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Returns the SQL text and parameters for inserting pModel, using the quote table when
        /// pIsQuote is true. As a side effect it first overwrites pModel.TransactionID with a fresh
        /// sequence value, so the caller can read the new key from the model. That ID stays
        /// assigned even if a later step throws. pPaymentTypeID is separate from
        /// pModel.PaymentTypeID and is used only to choose the bank date.
        /// </summary>
        public static async Task<SqlInsertData> GetTransactionInsertData(SdhTransactionModel pModel, int pPaymentTypeID, bool pIsQuote)
        {
            SqlInsertData data = new SqlInsertData();
            data.InsertStr = string.Empty;
            // ParamaterList must end with one entry for each @ placeholder written into InsertStr,
            // and this method builds both.
            data.ParamaterList = new List<SqlParamaterStruct>();
            try
            {
                string pipedVenues = "";
                if (pIsQuote)
                {
                    // Quote rows take their key from a sequence named after the quote table.
                    pModel.TransactionID = await SdlSequence.GetNextValue("SdQuoteTransactions");
                    // In a quote row the first two columns are QuoteTransactionID and QuoteID, and
                    // the VALUES list below fills QuoteID from pModel.ReservationID.
                    // OwnerCommissionPerc is left out entirely.
                    data.InsertStr = "INSERT INTO SdQuoteTransactions (QuoteTransactionID,QuoteID,";
                }
                else
                {
                    // Live rows use their own sequence and carry the extra OwnerCommissionPerc
                    // column after ReservationID.
                    pModel.TransactionID = await SdlSequence.GetNextValue("SdTransactions");
                    data.InsertStr = "INSERT INTO SdTransactions (TransactionID,ReservationID,OwnerCommissionPerc,";
                }

                // This column list is shared by both tables, and the VALUES list must follow it
                // position for position. A column added here needs its value at the same spot
                // below, or later values land in the wrong columns or the counts disagree.
                data.InsertStr += "PosTabID,VenueID,ProductID,UserID,AccountID,ContactID,TransferedFrom_ReservationID,Original_AccountID,BankDate,DateCreated,DateEffective,DateChanged,ExportDate,ChangeReason,Comments,Quantity,Amount,InvRecp,IsCashSale,IsTransferred,IsIncome,PaymentTypeID,Tax1_TaxID,Tax1,Tomsa_TransactionID,Comm_TransactionID,Package_RateNameID,CreditNoteID,BPayRefund_TransactionID,LevyID,ExpenseTypeID,CommissionPaid,IsOpenBalance,Change_UserID,Conf_ReservationID,IsPOSPrinted,POSComment,Cancel_TransactionID,UnitPrice,Tax1Perc,CRSPaymentNo,CRSChargeNo,POSRevenueID,TipPaid,TipPaid_TransactionID,PackageGroupID,POSReceipt,Tip_UserID,Tip_TransactionID,Adults,Child1,Child2,Child3,ForexCurrencyID,ForexAmount,ForexExchangeRate,ForexSymbol,Change_TransactionID,LevySource_TransactionID,RateNameID,CRS_TransactionID,CRS_DateCreated,POSTerminalIDs,SalesDepartmentID,StorageAreaID,StockUpdated,StockExcluded,Room_ProductID,CostPrice,IsPrePaid,CreditNote_InvoiceID,WriteOff_InvoiceID,IsLongStay,CashChangeAmount,Modifier_TransactionID,CategoryID,AmountInclLevies,ConsumedIndicator,PayoutReason,ChargedByUserID,HasBeenPlated,Barcode,CreditCardReference,Originator_UserID,Debtors_DayEnd,InHouse_DayEnd,IsPOSDouble,POSRateRuleID,TerminalID,ModifierRuleID,ModifierExpenseTranID,PosRuleCategoryID,ProcessMessage,PromotionalValue,MealCategoryTimeID,POSRateRuleLinkID,RecipeCredit_TransactionID,RecipeExclusions,IsStockProcessed,ZapperID,ESDVerificationCode,RetainedCreditSource_TransactionID,RateType,TaxLabel,Tip_AccountID,SubCategoryID,ReturnedDate,ReturnedReason,ProductTypeType,ReturnedType,PosRateRuleApplied,Activitar_IntegratorReference,Activitar_BasketToken,Activitar_BookingToken,MainCategoryID,MainSubCategoryID,Refund_TransactionID,Cancellation_TransactionID,PosSyncedDate,StandalonePosTabID,POSRateRuleTransactionID,CreditNote_Reason,IgnoreRateRule,RevenueCentreID,MainTerminalRevenueCentreID,LightSpeedSaleLineID,LightSpeedPaymentID) VALUES (";
                // Most values are written inline as SQL literals through the DBUtils, Tables and
                // DatabaseHandler helpers. Dates, money amounts, IsStockProcessed,
                // RecipeExclusions and OwnerCommissionPerc go in as @ placeholders bound from
                // ParamaterList. The conditional ",@OwnerCommissionPerc" keeps the value count
                // equal to the live column list, which has that extra column. Adults keeps zero or
                // more and the value -2, and turns anything else into 0, so -1 becomes 0 and -2
                // stays -2. The three child counts turn every negative into 0.
                data.InsertStr +=
                    DBUtils.SQLSetIdStr(pModel.TransactionID) + "," +
                    DBUtils.SQLSetIdStr(pModel.ReservationID) +
                    (pIsQuote ? "" : ",@OwnerCommissionPerc") + "," +
                    DBUtils.SQLSetIdStr(pModel.PosTabID) + "," +
                    DBUtils.SQLSetIdStr(pModel.VenueID) + "," +
                    DBUtils.SQLSetIdStr(pModel.ProductID) + "," +
                    DBUtils.SQLSetIdStr(pModel.UserID) + "," +
                    DBUtils.SQLSetIdStr(pModel.AccountID) + "," +
                    DBUtils.SQLSetIdStr(pModel.ContactID) + "," +
                    DBUtils.SQLSetIdStr(pModel.OriginalReservationID) + "," + //TransferedFrom_ReservationID,
                    DBUtils.SQLSetIdStr(pModel.OriginalAccountID) + "," +
                    "@BankDate,@DateCreated,@DateEffective,@DateChanged,@ExportDate," +
                    await Tables.SQLString("SdTransactions", "ChangeReason", pModel.ChangeReason, true) + "," +
                    await Tables.SQLString("SdTransactions", "Comments", pModel.Comments, true) + "," +
                    "" + pModel.Quantity.ToString() + ",@Amount," +
                    await Tables.SQLString("SdTransactions", "InvRecp", pModel.InvRecp, true) + "," +
                    DatabaseHandler.SQLBoolean(pModel.IsCashSale) + "," +
                    DatabaseHandler.SQLBoolean(pModel.IsTransferred) + "," +
                    DatabaseHandler.SQLBoolean(pModel.TransactionType == TransactionTypes.ChargeNonTaxable) + "," +
                    DBUtils.SQLSetIdStr(pModel.PaymentTypeID) + "," +
                    DBUtils.SQLSetIdStr(pModel.Tax1ID) + ",@Tax1," +
                    DBUtils.SQLSetIdStr(pModel.TomsaTransID) + "," +
                    DBUtils.SQLSetIdStr(pModel.CommTransID) + "," +
                    DBUtils.SQLSetIdStr(pModel.PackageID) + "," +
                    DBUtils.SQLSetIdStr(pModel.CreditNoteID) + "," +
                    DBUtils.SQLSetIdStr(pModel.BPayRefundID) + "," +
                    DBUtils.SQLSetIdStr(pModel.LevyID) + "," +
                    DBUtils.SQLSetIdStr(pModel.ExpenseTypeID) + "," +
                    DatabaseHandler.SQLBoolean(pModel.CommissionPaid) + "," +
                    DatabaseHandler.SQLBoolean(pModel.IsOpenBalance) + "," +
                    DBUtils.SQLSetIdStr(pModel.ChangeByUserID) + "," +
                    DBUtils.SQLSetIdStr(pModel.ConfResID) + "," +
                    DatabaseHandler.SQLBoolean(pModel.IsPOSPrinted) + "," +
                    await Tables.SQLString("SdTransactions", "POSComment", pModel.POSComment, true) + "," +
                    DBUtils.SQLSetIdStr(pModel.CancelTransactionID) + ",@UnitPrice," +
                    pModel.Tax1Perc.ToString() + "," +
                    DBUtils.SQLSetIdStr(pModel.CRSPaymentNo) + "," +
                    DBUtils.SQLSetIdStr(pModel.CRSChargeNo) + "," +
                    DBUtils.SQLSetIdStr(pModel.POSRevenueID) + "," +
                    DatabaseHandler.SQLBoolean(pModel.TipPaid) + "," +
                    DBUtils.SQLSetIdStr(pModel.TipPaid_TransactionID) + "," +
                    DBUtils.SQLSetIdStr(pModel.PackageGroupID) + "," +
                    await Tables.SQLString("SdTransactions", "POSReceipt", pModel.POSReceipt, true) + "," +
                    DBUtils.SQLSetIdStr(pModel.Tip_UserID) + "," +
                    DBUtils.SQLSetIdStr(pModel.Tip_TransactionID) + "," +
                    (pModel.Adults >= 0 || pModel.Adults == -2 ? pModel.Adults : 0).ToString() + "," +
                    (pModel.Child1 >= 0 ? pModel.Child1 : 0).ToString() + "," +
                    (pModel.Child2 >= 0 ? pModel.Child2 : 0).ToString() + "," +
                    (pModel.Child3 >= 0 ? pModel.Child3 : 0).ToString() + "," +
                    DBUtils.SQLSetIdStr(pModel.ForexCurrencyID) + ",@ForexAmount,@ForexExchangeRate," +
                    await Tables.SQLString("SdTransactions", "ForexSymbol", pModel.ForexSymbol, true) + "," +
                    DBUtils.SQLSetIdStr(pModel.ChangeTransactionID) + "," +
                    DBUtils.SQLSetIdStr(pModel.LevySource_TransactionID) + "," +
                    DBUtils.SQLSetIdStr(pModel.RateNameID) + "," +
                    DBUtils.SQLSetIdStr(pModel.CRS_TransactionID) + ",@CRS_DateCreated," +
                    DBUtils.SQLString(pModel.POSTerminalID, true) + "," +
                    DBUtils.SQLSetIdStr(pModel.SalesDepartmentID) + "," +
                    DBUtils.SQLSetIdStr(pModel.StorageAreaID) + "," +
                    DatabaseHandler.SQLBoolean(pModel.StockUpdated) + "," +
                    DatabaseHandler.SQLBoolean(pModel.StockExcluded) + "," +
                    DBUtils.SQLSetIdStr(pModel.Room_ProductID) + ",@CostPrice," +
                    DatabaseHandler.SQLBoolean(pModel.IsPrePaid) + "," +
                    DBUtils.SQLSetIdStr(pModel.CreditNote_InvoiceID) + "," +
                    DBUtils.SQLSetIdStr(pModel.WriteOff_InvoiceID) + "," +
                    DatabaseHandler.SQLBoolean(pModel.IsLongStay) + ",@CashChangeAmount," +
                    DBUtils.SQLSetIdStr(pModel.Modifier_TransactionID) + "," +
                    DBUtils.SQLSetIdStr(pModel.CategoryID) + ",@AmountInclLevies," +
                    DatabaseHandler.SQLBoolean(pModel.ConsumedIndicator) + "," +
                    DBUtils.SQLString(pModel.PayoutReason, true) + "," +
                    DBUtils.SQLSetIdStr(pModel.ChargedByUserID) + "," +
                    DatabaseHandler.SQLBoolean(pModel.HasBeenPlated) + "," +
                    DBUtils.SQLString(pModel.Barcode, true) + "," +
                    DBUtils.SQLString(pModel.CreditCardReference, true) + "," +
                    DBUtils.SQLSetIdStr(pModel.Originator_UserID) + "," +
                    pModel.Debtors_DayEnd.ToString() + "," +
                    pModel.InHouse_DayEnd.ToString() + "," +
                    DatabaseHandler.SQLBoolean(pModel.IsPOSDouble) + "," +
                    DBUtils.SQLSetIdStr(pModel.POSRateRuleID) + "," +
                    DBUtils.SQLString(pModel.TerminalID, true) + "," +
                    DBUtils.SQLSetIdStr(pModel.ModifierRuleID) + "," +
                    DBUtils.SQLSetIdStr(pModel.ModifierExpenseTranID) + "," +
                    DBUtils.SQLSetIdStr(pModel.PosRuleCategoryID) + "," +
                    DBUtils.SQLString(pModel.ProcessMessage, true) + ",@PromotionalValue," +
                    DBUtils.SQLSetIdStr(pModel.MealCategoryTimeID) + "," +
                    DBUtils.SQLSetIdStr(pModel.POSRateRuleLinkID) + "," +
                    DBUtils.SQLSetIdStr(pModel.RecipeCredit_TransactionID) + ",@RecipeExclusions,@IsStockProcessed," +
                    DBUtils.SQLString(pModel.ZapperID, true) + "," +
                    DBUtils.SQLString(pModel.ESDVerificationCode, true) + "," +
                    DBUtils.SQLSetIdStr(pModel.RetainedCreditSource_TransactionID) + "," +
                    DBUtils.SQLSetIdStr(pModel.RateType) + "," +
                    DBUtils.SQLString(pModel.TaxLabel, true) + "," +
                    DBUtils.SQLSetIdStr(pModel.Tip_AccountID) + "," +
                    DBUtils.SQLSetIdStr(pModel.SubCategoryID) + ",@ReturnedDate," +
                    DBUtils.SQLString(pModel.ReturnedReason, true) + "," +
                    ((int)pModel.ProductTypeType).ToString() + "," +
                    ((int)pModel.ReturnedType).ToString() + "," +
                    DatabaseHandler.SQLBoolean(pModel.PosRateRuleApplied) + "," +
                    DBUtils.SQLString(pModel.ActivitarIntegratorReference, true) + "," +
                    DBUtils.SQLString(pModel.ActivitarBasketToken, true) + "," +
                    DBUtils.SQLString(pModel.ActivitarBookingToken, true) + "," +
                    DBUtils.SQLSetIdStr(pModel.MainCategoryID) + "," +
                    DBUtils.SQLSetIdStr(pModel.MainSubCategoryID) + "," +
                    DBUtils.SQLSetIdStr(pModel.RefundID) + "," +
                    DBUtils.SQLSetIdStr(pModel.CancellationID) + ",@PosSyncedDate," +
                    DBUtils.SQLSetIdStr(pModel.StandalonePosTabID) + "," +
                    DBUtils.SQLSetIdStr(pModel.POSRateRuleTransactionID) + "," +
                    DBUtils.SQLString(pModel.CreditNote_Reason, true) + "," +
                    DatabaseHandler.SQLBoolean(pModel.IgnoreRateRule) + "," +
                    DBUtils.SQLSetIdStr(pModel.RevenueCentreID) + "," +
                    DBUtils.SQLSetIdStr(pModel.MainTerminalRevenueCentreID) + "," +
                    DBUtils.SQLString(pModel.LightSpeedSaleLineID, true) + "," +
                    DBUtils.SQLString(pModel.LightSpeedPaymentID, true) +
                    ")";

                // When pPaymentTypeID is zero or negative, the bank date is the current date from
                // Methods.GetCurrentDate and pModel.BankDate is ignored. With a positive ID the
                // model's bank date is used.
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@BankDate", Type = DbType.DateTime, Value = pPaymentTypeID <= 0 ? Methods.GetCurrentDate() : pModel.BankDate });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@DateCreated", Type = DbType.DateTime, Value = pModel.DateCreated });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@DateEffective", Type = DbType.DateTime, Value = pModel.DateEffective });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@DateChanged", Type = DbType.DateTime, Value = pModel.DateChanged });
                // Only Amount is rounded here, to two places with midpoints away from zero, so
                // 0.125 is stored as 0.13 and -0.125 as -0.13. The other currency values are
                // passed unchanged.
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@Amount", Type = DbType.Currency, Value = Math.Round(pModel.Amount,2,MidpointRounding.AwayFromZero) });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@Tax1", Type = DbType.Currency, Value = pModel.Tax1 });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@AmountInclLevies", Type = DbType.Currency, Value = pModel.AmountInclLevies });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@UnitPrice", Type = DbType.Currency, Value = pModel.UnitPrice });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@ForexAmount", Type = DbType.Currency, Value = pModel.ForexAmount });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@ForexExchangeRate", Type = DbType.Currency, Value = pModel.ForexExchangeRate });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@CRS_DateCreated", Type = DbType.DateTime, Value = pModel.CRS_DateCreated });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@CostPrice", Type = DbType.Currency, Value = pModel.CostPrice });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@CashChangeAmount", Type = DbType.Currency, Value = pModel.CashChangeAmount });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@PromotionalValue", Type = DbType.Currency, Value = pModel.PromotionalValue });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@IsStockProcessed", Type = DbType.Boolean, Value = pModel.IsStockProcessed });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@ReturnedDate", Type = DbType.DateTime, Value = pModel.ReturnedDate });

                // Recipe exclusions are joined with commas into one string, so two items whose
                // ToString gives 4 and 9 produce "4,9". An empty list leaves the empty string. A
                // null list makes the Count check throw, which ends in the catch below.
                pipedVenues = "";
                if (pModel.RecipeExclusions.Count > 0)
                    pipedVenues = string.Join(",", pModel.RecipeExclusions.Select(x => x.ToString()).ToArray());
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@RecipeExclusions", Type = DbType.String, Value = DBUtils.SQLStringPar(pipedVenues, true) });

                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@ExportDate", Type = DbType.DateTime, Value = pModel.ExportDate });
                data.ParamaterList.Add(new SqlParamaterStruct { Name = "@PosSyncedDate", Type = DbType.DateTime, Value = pModel.PosSyncedDate });

                // This parameter is added only for live rows, matching the placeholder that only
                // the live VALUES list contains.
                if (!pIsQuote)
                    data.ParamaterList.Add(new SqlParamaterStruct { Name = "@OwnerCommissionPerc", Type = DbType.Double, Value = pModel.OwnerCommissionPerc });
            }
            catch (Exception Ex)
            {
                // The failure is logged against the active venue from SdlCache and rethrown
                // wrapped in a new exception. The caller therefore never receives a partly built
                // statement.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not GetTransactionInsertData", Ex);
                throw new Exception("Error getting save insert or update string", Ex);
            }
            return data;
        }

        /// <summary>
        /// Finds the revenue group of the POS terminal stored on the given transaction. A subquery
        /// matches SdPosTerminals.TerminalNo against that transaction's POSTerminalIDs. No catch is
        /// present, so database errors reach the caller.
        /// </summary>
        private static async Task<int> GetPosRevenueID(int pTransactionID)
        {
            DataSet SQLds = new DataSet();

            // The integer ID is written straight into the SQL text, not bound as a parameter.
            // NOLOCK on both tables reads without waiting on locks, so rows not yet committed can
            // be seen.
            string SQL = "SELECT RevGroup FROM SdPosTerminals WITH (NOLOCK) WHERE TerminalNo = (SELECT POSTerminalIDs FROM SdTransactions WITH (NOLOCK) WHERE TransactionID = " + pTransactionID.ToString() + ")";

            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(SQL);
                using (var dataAdapter = await DB.CreateAdapter())
                {
                    dataAdapter.Fill(SQLds);
                }
            }

            DataTable SQLdt = new DataTable();

            if (SQLds != null)
                if (SQLds.Tables != null)
                    SQLdt = SQLds.Tables[0];

            // With no matching row the result stays 0.
            int intRes = 0;
            if (SQLdt.Rows != null)
            {
                // Every row overwrites intRes, so if several rows come back the last one read
                // wins. A NULL RevGroup makes Convert.ToInt32 throw on DBNull.
                foreach (DataRow dr in SQLdt.Rows)
                {
                    intRes = Convert.ToInt32(dr[0]);
                }
            }
            return intRes;
        }

        /// <summary>
        /// Loads every active revenue centre as one PosRevenueStruct per row. Any exception is
        /// logged with an empty message and swallowed. The caller then gets whatever rows were read
        /// before the failure, possibly an empty list, and cannot tell that apart from a real
        /// result.
        /// </summary>
        public static async Task<List<PosRevenueStruct>> GetRevenueCenters()
        {
            List<PosRevenueStruct> centers = new List<PosRevenueStruct>();
            // The filter keeps only active centres, so the IsActive value read below is true for
            // every returned item.
            string SQLStr = "SELECT POSRevenueID,Name,IsActive,Accomodation,Conference,POS FROM SdlPOSRevenueCentres WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true);
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLStr);
                    using (DbDataReader SQLdtaII = await DB.ExecuteReader(true))
                    {
                        while (await SQLdtaII.ReadAsync())
                        {
                            var revenue = new PosRevenueStruct();
                            // Reader ordinals 0 to 5 follow the column order of the SELECT above,
                            // so the two must be changed together.
                            revenue.PosRevenueID = await DB.SQLGetId(SQLdtaII, 0);
                            revenue.Name = await DB.SQLGetString(SQLdtaII, 1);
                            revenue.IsActive = await DB.SQLGetBoolean(SQLdtaII, 2);
                            revenue.Accomodation = await DB.SQLGetBoolean(SQLdtaII, 3);
                            revenue.Conference = await DB.SQLGetBoolean(SQLdtaII, 4);
                            revenue.POS = await DB.SQLGetBoolean(SQLdtaII, 5);
                            centers.Add(revenue);
                            revenue = default(PosRevenueStruct);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", Ex);
            }
            return centers;
        }
    }
}
