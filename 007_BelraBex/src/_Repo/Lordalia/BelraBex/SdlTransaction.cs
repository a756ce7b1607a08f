/*
 * Builds, but does not run, the text of one INSERT statement that stores a transaction model
 * either as a quote transaction or as a regular transaction. It first takes the next value from
 * SdlSequence for the target table and writes it back into the model. It then turns each model
 * field into SQL text through the SQLSetIdStr, SQLString and SQLBoolean helpers and appends the
 * results in the same order as a fixed column list. Dates, money amounts and a few other values
 * are left as @-named parameters, so the caller must bind them on the command before running the
 * returned text. Failures are logged and rethrown wrapped.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System;
using System.Threading.Tasks;
using static DatabaseHandlers.DatabaseHandler;
using static BelraBex.DBUtils;
using static BelraBex.SdlCache;
using static BelraBex.Tables;
using static Logging.CustomLogger;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        //  USE THIS FOR INSERTING A NEW TRANSACTION ONLY, will need to convert to SdQuoteTransaction for saving reservations
        /// </summary>        
        public static async Task<string> GetTransactionInsertString(SdhTransactionModel pModel, bool pIsQuote)
        {
            // If anything fails, including the sequence call, pModel.TransactionID keeps whatever
            // value was assigned to it before the failure.
            try
            {
                string lSQLCommand;
                // The two branches differ only in the target table, the names of the leading ID
                // columns, and whether OwnerCommissionPerc is included. Everything after them is
                // shared.
                if (pIsQuote)
                {
                    // The new ID is stored on the model as a side effect, so callers can read it
                    // after the call without parsing the SQL.
                    pModel.TransactionID = await SdlSequence.GetNextValue("SdQuoteTransactions");
                    // In the quote branch, the model's TransactionID fills QuoteTransactionID and
                    // its ReservationID fills the QuoteID column.
                    lSQLCommand = "INSERT INTO SdQuoteTransactions (QuoteTransactionID,QuoteID,";
                }
                else
                {
                    pModel.TransactionID= await SdlSequence.GetNextValue("SdTransactions");
                    lSQLCommand = "INSERT INTO SdTransactions (TransactionID,ReservationID,OwnerCommissionPerc,";
                }

                // Every ID, foreign key and reference number in the statement is turned into SQL
                // text by this same helper before concatenation.
                var TransactionIDStr = SQLSetIdStr(pModel.TransactionID);
                var ReservationIDStr = SQLSetIdStr(pModel.ReservationID);
                // Adds a value slot for OwnerCommissionPerc only in the non-quote case, keeping
                // the number of values equal to the number of columns. The value itself comes from
                // a parameter the caller binds.
                var ReservationSQL = pIsQuote ? "" : ",@OwnerCommissionPerc";
                var PosTabIDStr = SQLSetIdStr(pModel.PosTabID);
                var VenueIDStr = SQLSetIdStr(pModel.VenueID);
                var ProductIDStr = SQLSetIdStr(pModel.ProductID);
                var UserIDStr = SQLSetIdStr(pModel.UserID);
                var AccountIDStr = SQLSetIdStr(pModel.AccountID);
                var ContactIDStr = SQLSetIdStr(pModel.ContactID);
                var OriginalReservationIDStr = SQLSetIdStr(pModel.OriginalReservationID);
                var OriginalAccountIDStr = SQLSetIdStr(pModel.OriginalAccountID);
                // These text columns go through the awaited SQLString overload, which also takes a
                // table and column name. The fields appended further down use the overload that
                // takes only the value.
                var ChangeReasonStr = await SQLString("SdTransactions", "ChangeReason", pModel.ChangeReason, true);
                var CommentsStr = await SQLString("SdTransactions", "Comments", pModel.Comments, true);
                var QuantityStr = pModel.Quantity.ToString();
                var InvRecpStr = await SQLString("SdTransactions", "InvRecp", pModel.InvRecp, true);
                var IsCashSaleStr = SQLBoolean(pModel.IsCashSale);
                var IsTransferredStr = SQLBoolean(pModel.IsTransferred);
                // IsIncome is not a model field but is derived here. It is true only when
                // TransactionType is Revenue and false for every other type.
                var IsIncomeStr = SQLBoolean(pModel.TransactionType == TransactionTypes.Revenue);
                var PaymentTypeIDStr = SQLSetIdStr(pModel.PaymentTypeID);
                var Tax1IDStr = SQLSetIdStr(pModel.Tax1ID);
                var TomsaTransIDStr = SQLSetIdStr(pModel.TomsaTransID);
                var CommTransIDStr = SQLSetIdStr(pModel.CommTransID);
                var PackageIDStr = SQLSetIdStr(pModel.PackageID);
                var CreditNoteIDStr = SQLSetIdStr(pModel.CreditNoteID);
                var BPayRefundIDStr = SQLSetIdStr(pModel.BPayRefundID);
                var LevyIDStr = SQLSetIdStr(pModel.LevyID);
                var ExpenseTypeIDStr = SQLSetIdStr(pModel.ExpenseTypeID);
                var CommissionPaidStr = SQLBoolean(pModel.CommissionPaid);
                var IsOpenBalanceStr = SQLBoolean(pModel.IsOpenBalance);
                var ChangeByUserIDStr = SQLSetIdStr(pModel.ChangeByUserID);
                var ConfResIDStr = SQLSetIdStr(pModel.ConfResID);
                var IsPOSPrintedStr = SQLBoolean(pModel.IsPOSPrinted);
                var POSCommentStr = await SQLString("SdTransactions", "POSComment", pModel.POSComment, true);
                var CancelTransactionIDStr = SQLSetIdStr(pModel.CancelTransactionID);
                var Tax1PercStr = pModel.Tax1Perc.ToString();
                var CRSPaymentNoStr = SQLSetIdStr(pModel.CRSPaymentNo);
                var CRSChargeNoStr = SQLSetIdStr(pModel.CRSChargeNo);
                var POSRevenueIDStr = SQLSetIdStr(pModel.POSRevenueID);
                var TipPaidStr = SQLBoolean(pModel.TipPaid);
                var TipPaid_TransactionIDStr = SQLSetIdStr(pModel.TipPaid_TransactionID);
                var PackageGroupIDStr = SQLSetIdStr(pModel.PackageGroupID);
                var POSReceiptStr = await SQLString("SdTransactions", "POSReceipt", pModel.POSReceipt, true);
                var Tip_UserIDStr = SQLSetIdStr(pModel.Tip_UserID);
                var Tip_TransactionIDStr = SQLSetIdStr(pModel.Tip_TransactionID);
                // Adults keeps zero, positive values and the value -2, and every other negative
                // becomes 0. For example, 3 stays 3, -2 stays -2 and -1 is written as 0.
                var AdultsStr = (pModel.Adults >= 0 || pModel.Adults == -2 ? pModel.Adults : 0).ToString();
                // Child counts have no special value, so any negative count such as -1 is written
                // as 0.
                var Child1Str = (pModel.Child1 >= 0 ? pModel.Child1 : 0).ToString();
                var Child2Str = (pModel.Child2 >= 0 ? pModel.Child2 : 0).ToString();
                var Child3Str = (pModel.Child3 >= 0 ? pModel.Child3 : 0).ToString();
                var ForexCurrencyIDStr = SQLSetIdStr(pModel.ForexCurrencyID);
                var ForexSymbolStr = await SQLString("SdTransactions", "ForexSymbol", pModel.ForexSymbol, true);

                // The order of this column list must match the order of the values built below,
                // one to one. Adding or moving a column means changing both lists at the same
                // position. Several columns have different names from the model properties that
                // fill them: TransferedFrom_ReservationID takes OriginalReservationID, Tax1_TaxID
                // takes Tax1ID, Package_RateNameID takes PackageID, and Refund_TransactionID takes
                // RefundID.
                lSQLCommand += "PosTabID,VenueID,ProductID,UserID,AccountID,ContactID,TransferedFrom_ReservationID,Original_AccountID,BankDate,DateCreated,DateEffective,DateChanged,ExportDate,ChangeReason,Comments,Quantity,Amount,InvRecp,IsCashSale,IsTransferred,IsIncome,PaymentTypeID,Tax1_TaxID,Tax1,Tomsa_TransactionID,Comm_TransactionID,Package_RateNameID,CreditNoteID,BPayRefund_TransactionID,LevyID,ExpenseTypeID,CommissionPaid,IsOpenBalance,Change_UserID,Conf_ReservationID,IsPOSPrinted,POSComment,Cancel_TransactionID,UnitPrice,Tax1Perc,CRSPaymentNo,CRSChargeNo,POSRevenueID,TipPaid,TipPaid_TransactionID,PackageGroupID,POSReceipt,Tip_UserID,Tip_TransactionID,Adults,Child1,Child2,Child3,ForexCurrencyID,ForexAmount,ForexExchangeRate,ForexSymbol,Change_TransactionID,LevySource_TransactionID,RateNameID,CRS_TransactionID,CRS_DateCreated,POSTerminalIDs,SalesDepartmentID,StorageAreaID,StockUpdated,StockExcluded,Room_ProductID,CostPrice,IsPrePaid,CreditNote_InvoiceID,WriteOff_InvoiceID,IsLongStay,CashChangeAmount,Modifier_TransactionID,CategoryID,AmountInclLevies,ConsumedIndicator,PayoutReason,ChargedByUserID,HasBeenPlated,Barcode,CreditCardReference,Originator_UserID,Debtors_DayEnd,InHouse_DayEnd,IsPOSDouble,POSRateRuleID,TerminalID,ModifierRuleID,ModifierExpenseTranID,PosRuleCategoryID,ProcessMessage,PromotionalValue,MealCategoryTimeID,POSRateRuleLinkID,RecipeCredit_TransactionID,RecipeExclusions,IsStockProcessed,ZapperID,ESDVerificationCode,RetainedCreditSource_TransactionID,RateType,TaxLabel,Tip_AccountID,SubCategoryID,ReturnedDate,ReturnedReason,ProductTypeType,ReturnedType,PosRateRuleApplied,Activitar_IntegratorReference,Activitar_BasketToken,Activitar_BookingToken,MainCategoryID,MainSubCategoryID,Refund_TransactionID,Cancellation_TransactionID,PosSyncedDate,StandalonePosTabID,POSRateRuleTransactionID,CreditNote_Reason,IgnoreRateRule,RevenueCentreID,MainTerminalRevenueCentreID,LightSpeedSaleLineID,LightSpeedPaymentID) VALUES (";


                // Values starting with @ are named parameters, not literals. BankDate and the
                // other dates, Amount, Tax1, UnitPrice, the forex amount and rate, CostPrice and
                // the rest must be added to the command by the caller under the same names before
                // it runs. Debtors_DayEnd and InHouse_DayEnd are appended through their own string
                // conversion, while ProductTypeType and ReturnedType are appended as their integer
                // enum values.
                lSQLCommand += TransactionIDStr + "," + ReservationIDStr + ReservationSQL + "," + PosTabIDStr + "," +
                    VenueIDStr + "," + ProductIDStr + "," + UserIDStr + "," + AccountIDStr + "," + ContactIDStr + "," + OriginalReservationIDStr + "," + OriginalAccountIDStr + ",@BankDate,@DateCreated,@DateEffective,@DateChanged,@ExportDate," +
                    ChangeReasonStr + "," + CommentsStr + "," + QuantityStr + ",@Amount," + InvRecpStr + "," + IsCashSaleStr + "," + IsTransferredStr + "," + IsIncomeStr + "," + PaymentTypeIDStr + "," + Tax1IDStr + ",@Tax1," +
                    TomsaTransIDStr + "," + CommTransIDStr + "," + PackageIDStr + "," + CreditNoteIDStr + "," + BPayRefundIDStr + "," + LevyIDStr + "," + ExpenseTypeIDStr + "," + CommissionPaidStr + "," + IsOpenBalanceStr + "," + ChangeByUserIDStr + "," + ConfResIDStr + "," + IsPOSPrintedStr + "," +
                    POSCommentStr + "," + CancelTransactionIDStr + ",@UnitPrice," + Tax1PercStr + "," + CRSPaymentNoStr + "," + CRSChargeNoStr + "," + POSRevenueIDStr + "," + TipPaidStr + "," + TipPaid_TransactionIDStr + "," + PackageGroupIDStr + "," + POSReceiptStr + "," + Tip_UserIDStr + "," + Tip_TransactionIDStr + "," +
                    AdultsStr + "," + Child1Str + "," + Child2Str + "," + Child3Str + "," + ForexCurrencyIDStr + ",@ForexAmount,@ForexExchangeRate," + ForexSymbolStr + "," + SQLSetIdStr(pModel.ChangeTransactionID) + "," + SQLSetIdStr(pModel.LevySource_TransactionID) + "," + SQLSetIdStr(pModel.RateNameID) + "," + SQLSetIdStr(pModel.CRS_TransactionID) + ",@CRS_DateCreated," +
                    SQLString(pModel.POSTerminalID, true) + "," + SQLSetIdStr(pModel.SalesDepartmentID) + "," + SQLSetIdStr(pModel.StorageAreaID) + "," + SQLBoolean(pModel.StockUpdated) + "," + SQLBoolean(pModel.StockExcluded) + "," + SQLSetIdStr(pModel.Room_ProductID) + ",@CostPrice," + SQLBoolean(pModel.IsPrePaid) + "," + SQLSetIdStr(pModel.CreditNote_InvoiceID) + "," + SQLSetIdStr(pModel.WriteOff_InvoiceID) + "," + SQLBoolean(pModel.IsLongStay) + ",@CashChangeAmount," +
                    SQLSetIdStr(pModel.Modifier_TransactionID) + "," + SQLSetIdStr(pModel.CategoryID) + ",@AmountInclLevies," + SQLBoolean(pModel.ConsumedIndicator) + "," + SQLString(pModel.PayoutReason, true) + "," + SQLSetIdStr(pModel.ChargedByUserID) + "," + SQLBoolean(pModel.HasBeenPlated) + "," + SQLString(pModel.Barcode, true) + "," + SQLString(pModel.CreditCardReference, true) + "," + SQLSetIdStr(pModel.Originator_UserID) + "," + pModel.Debtors_DayEnd + "," + pModel.InHouse_DayEnd + "," +
                    SQLBoolean(pModel.IsPOSDouble) + "," + SQLSetIdStr(pModel.POSRateRuleID) + "," + SQLString(pModel.TerminalID, true) + "," + SQLSetIdStr(pModel.ModifierRuleID) + "," + SQLSetIdStr(pModel.ModifierExpenseTranID) + "," + SQLSetIdStr(pModel.PosRuleCategoryID) + "," + SQLString(pModel.ProcessMessage, true) + ",@PromotionalValue," + SQLSetIdStr(pModel.MealCategoryTimeID) + "," + SQLSetIdStr(pModel.POSRateRuleLinkID) + "," + SQLSetIdStr(pModel.RecipeCredit_TransactionID) + ",@RecipeExclusions,@IsStockProcessed," +
                    SQLString(pModel.ZapperID, true) + "," + SQLString(pModel.ESDVerificationCode, true) + "," + SQLSetIdStr(pModel.RetainedCreditSource_TransactionID) + "," + SQLSetIdStr(pModel.RateType) + "," + SQLString(pModel.TaxLabel, true) + "," + SQLSetIdStr(pModel.Tip_AccountID) + "," + SQLSetIdStr(pModel.SubCategoryID) + ",@ReturnedDate," +
                    SQLString(pModel.ReturnedReason, true) + "," + (int)pModel.ProductTypeType + "," + (int)pModel.ReturnedType + "," + SQLBoolean(pModel.PosRateRuleApplied) + "," + SQLString(pModel.ActivitarIntegratorReference, true) + "," + SQLString(pModel.ActivitarBasketToken, true) + "," + SQLString(pModel.ActivitarBookingToken, true) + "," + SQLSetIdStr(pModel.MainCategoryID) + "," + SQLSetIdStr(pModel.MainSubCategoryID) + "," + SQLSetIdStr(pModel.RefundID) + "," + SQLSetIdStr(pModel.CancellationID) + ",@PosSyncedDate," + SQLSetIdStr(pModel.StandalonePosTabID) + "," + SQLSetIdStr(pModel.POSRateRuleTransactionID) + "," + SQLString(pModel.CreditNote_Reason, true) + "," + SQLBoolean(pModel.IgnoreRateRule) + "," +
                    SQLSetIdStr(pModel.RevenueCentreID) + "," + SQLSetIdStr(pModel.MainTerminalRevenueCentreID) + "," + SQLString(pModel.LightSpeedSaleLineID, true) + "," + SQLString(pModel.LightSpeedPaymentID, true) + ")";

                // Only the text is returned and nothing is executed here, so the caller owns the
                // connection, the parameter binding and any surrounding database transaction.
                return lSQLCommand;
            }
            catch (Exception e)
            {
                // The error is logged at Debug level against the active venue with an empty
                // message. It is then rethrown wrapped, so the original exception stays available
                // as the inner exception.
                CreateLog(ActiveVenue.VenueID, LordaliaLogType.Debug, "", e);
                throw new System.Exception("Error getting transaction insert/update string", e);
            }
        }
    }
}
