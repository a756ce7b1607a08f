/*
 * Normalises a transaction or quote model, inserts it as one row, then writes its receipt, balance
 * update, levy rows and any mirrored account entry inside one database transaction. saveTranQuote
 * first fixes ids, comment text, fiscal-device tax labels, levy split and sign, then derives
 * category, revenue centre, unit price and tax percentage before building and running the insert.
 * When no database handle or transaction is passed in, it opens, commits and disposes its own.
 * After the save a background task waits ten seconds and triggers automated emailing.
 * GetInvoiceCreditNoteTransactionID finds the transaction linked to an invoice as its credit note,
 * or -1.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;

namespace BelraBex
{
  public partial class SdhTransaction
  {

    /// <summary>
    /// Changes pModel in place and returns it; every early exit returns it with Saved false and
    /// nothing written.
    /// </summary>
    private static async Task<SdhTransactionModel> saveTranQuote(SdhTransactionModel pModel, bool pIsQuote, DateTime pDateCreated, int pAccntID, int pReserID, int pOriginalReserID, int pProductID,
      int pPaymentID, bool isaCashSale, bool isaReversal, bool isaTransfer, bool isRefund, int pUserID, bool pExcludeLevies, bool pCheckNegative = true, IDatabase DB = null, DbTransaction pDBTran = null)
    {
      pModel.Saved = false;
      // Only a handle or transaction created here is committed, rolled back or disposed here; one
      // passed in stays owned by the caller.
      bool disposeDB = DB == null;
      bool disposeDBTran = pDBTran == null;

      // The SIGI product path further down restores these values after the RRP repricing and tax
      // changes.
      decimal originalAmount = pModel.Amount;
      decimal originalUnitPrice = pModel.UnitPrice;

      // CashUp rows skip all the normalisation below and are saved only when they carry an account
      // id above zero.
      if (pModel.TransactionType != TransactionTypes.CashUp)
      {

        // A cash sale is detached from account, reservation and contact by setting each to -1.
        if (isaCashSale)
        {
          pAccntID = -1;
          pReserID = -1;
          pModel.ContactID = -1;
        }
        else
        {
          // A non-cash line with no reservation, contact or account has nothing to post to, so it
          // is rejected.
          if (pReserID <= 0 && pModel.ContactID <= 0 && pAccntID <= 0)
          {
            pModel.Saved = false;
            return pModel;
          }

          // Quotes never keep a contact; otherwise a line that has only a reservation takes the
          // contact from that reservation.
          if (pIsQuote)
          {
            pModel.ContactID = -1;
          }
          else if ((pReserID > 0) && pModel.ContactID <= 0 && pAccntID <= 0)
          {
            pModel.ContactID = await SdhReservation.GetContactID(pReserID, DB, pDBTran);
          }
        }

        // A Payment-type line needs a payment type, product or levy, else it is rejected.
        if (pModel.TransactionType == TransactionTypes.Payment && pPaymentID <= 0 && pProductID <= 0 && pModel.LevyID <= 0)
        {
          pModel.Saved = false;
          return pModel;
        }

        pModel.VenueID = SdlCache.ActiveVenue.VenueID;
        pModel.AccountID = pAccntID;
        // Account id 0 is stored as -1 so that no account is always -1.
        if (pModel.AccountID == 0)
        {
          pModel.AccountID = -1;
        }

        pModel.ReservationID = pReserID;
        pModel.ProductID = pProductID;
        pModel.PaymentTypeID = pPaymentID;
        pModel.IsCashSale = isaCashSale;
        pModel.IsTransferred = isaTransfer;

        if (pModel.InHouse_DayEnd == -1)
        {
          pModel.InHouse_DayEnd = 0;
        }

        if (pModel.Debtors_DayEnd == -1)
        {
          pModel.Debtors_DayEnd = 0;
        }

        // The model's own user is kept unless it has none or the line belongs to a cash-up.
        // Example: UserID 5, CashUpNumber 0, pUserID 9 stays 5; with CashUpNumber 3 it becomes 9.
        pModel.UserID = pModel.UserID > 0 ? pModel.CashUpNumber > 0 ? pUserID : pModel.UserID : pUserID;

        // Blank comments on Payment-type lines come from the product's description, or its name
        // when that is blank; with no product and not a refund, they come from the matching
        // payment type the same way.
        if (pModel.TransactionType == TransactionTypes.Payment)
        {
          if (pModel.Comments == null || pModel.Comments.Trim().Length == 0)
          {
            if (pModel.ProductID > 0)
            {
              if (SdlCache.ProductsDict.TryGetValue(pModel.ProductID, out SdhProductModel productModel))
              {
                pModel.Comments = (String.IsNullOrEmpty(productModel.Description?.Trim()) ? productModel.Name : productModel.Description);
              }
            }
            else
            {
              if (!isRefund)
              {
                foreach (SdlPaymentTypeModel paymentTypeModel in SdlCache.PaymentTypes)
                {
                  if (paymentTypeModel.PaymentTypeID == pModel.PaymentTypeID)
                  {
                    pModel.Comments = paymentTypeModel.Description == null || paymentTypeModel.Description.Trim() == "" ? paymentTypeModel.Name : paymentTypeModel.Description;
                    break;
                  }
                }
              }
            }
          }
          else
          {
            if (pModel.ForexCurrencyID > 0)
            {
              // Foreign currency lines get the net foreign amount appended: ForexAmount less
              // change converted at the rate, rounded to two places. Example: 100 less 10 change
              // at rate 1.5 gives 85.
              decimal amount = Math.Round(pModel.CashChangeAmount != 0 ? (pModel.ForexAmount - (pModel.CashChangeAmount * pModel.ForexExchangeRate)) : pModel.ForexAmount, 2, MidpointRounding.AwayFromZero);
              pModel.Comments = pModel.Comments + " - " + pModel.ForexSymbol + amount.ToString();
            }
          }
        }
        else
        {
          if (pModel.Comments == null || pModel.Comments.Trim().Length == 0)
          {
            // Only cheque cashing and commission expense types get default comments; other types
            // keep a blank one.
            switch (pModel.ExpenseTypeID)
            {
              case (int)DeptExpenseTypes.ChequeCashing:
                string expTypeDesc = SdlExpenseType.GetExpenseTypeDescription(pModel.ExpenseTypeID);
                pModel.Comments = String.IsNullOrWhiteSpace(expTypeDesc) ? SdlExpenseType.GetExpenseTypeName(pModel.ExpenseTypeID) : expTypeDesc;
                break;
              case (int)DeptExpenseTypes.PayComm:
                pModel.Comments = "Commission on Folio " + pModel.ReservationID;
                break;
            }
          }
        }

        // Null comments become empty so the Contains check below cannot throw.
        if (pModel.Comments == null)
          pModel.Comments = "";

        // The Contains check keeps the suffix from being appended twice when a line is saved
        // again.
        if (!pModel.Comments.Contains("(Dbl)") && pModel.ProductID > 0 && pModel.IsPOSDouble)
          pModel.Comments += " (Dbl)";

        // OriginalReservationID falls back to the current reservation when no earlier one is
        // given.
        pModel.OriginalReservationID = pOriginalReserID > 0 ? pOriginalReserID : pModel.ReservationID;

        decimal rrpAmount = GetRRPAmount(pModel.ProductID);
        // For the SIGI device, a product priced below its RRP (and above zero) is repriced at RRP
        // unless zero-rated. Example: RRP 12, unit 10, quantity 3 gives unit 12, amount 36, with
        // tax recalculated on 36.
        if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.SIGI && pModel.ProductID > 0 && rrpAmount > pModel.UnitPrice && pModel.UnitPrice > 0)
        {
          if (pModel.TaxLabel != TaxLabels.Zero.ToString())
          {
            pModel.UnitPrice = rrpAmount;
            pModel.Amount = rrpAmount * pModel.Quantity;
            string taxLabel = pModel.TaxLabel;
            pModel.Tax1 = CalcTax(pModel.Amount, pModel.Tax1ID, pModel.ProductID, pModel.RateNameID, pModel.DateEffective, out bool isGov, ref taxLabel, pModel.Quantity);
            pModel.TaxLabel = taxLabel;
          }
        }

        // These devices use label A for any taxed line and B for a line with zero tax.
        if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.SDC100 || SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.Fiscalsoft
          || SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.Lordalia || SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.SDC_Mobile)
        {
          if (pModel.Tax1 != 0)
            pModel.TaxLabel = TaxLabels.A.ToString();
          else
            pModel.TaxLabel = TaxLabels.B.ToString();
        }

        if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.FDMS)
        {
          // The label is taken from the tax's category code only when a tax with id above zero and
          // a non-empty code matches Tax1ID.
          if (pModel.ProductID > 0 || pModel.ExpenseTypeID > 0 || pModel.LevyID > 0)
          {
            TaxInfo taxInfo = SdlCache.Taxes.FirstOrDefault(tax => tax.mTaxID == pModel.Tax1ID);
            if (taxInfo.mTaxID > 0 && !String.IsNullOrEmpty(taxInfo.mESDTaxCategoryCode))
            {
              pModel.TaxLabel = taxInfo.mESDTaxCategoryCode;
            }
          }
        }

        if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.Certio)
        {
          if (pModel.Tax1ID > 0)
          {
            TaxInfo taxInfo = SdlCache.Taxes.Find(T => T.mTaxID == pModel.Tax1ID);
            // A "?" code is treated like an empty one and leaves the label unchanged.
            if (!String.IsNullOrEmpty(taxInfo.mESDTaxCategoryCode) && taxInfo.mESDTaxCategoryCode != "?")
              pModel.TaxLabel = taxInfo.mESDTaxCategoryCode;
          }
        }

        // Levy rows are rebuilt from scratch; only the product payment branch below fills them.
        pModel.LevyTrans = null;

        if (pModel.TransactionType == TransactionTypes.Payment && !isRefund)
        {
          // The original tax id and percentage are kept because a Certio zero-labelled line is
          // switched to the tax with code A for levy generation and switched back afterwards.
          int tax1ID = pModel.Tax1ID;
          double tax1Perc = pModel.Tax1Perc;
          if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.Certio && pModel.Tax1ID > 0 && pModel.TaxLabel == TaxLabels.Zero.ToString())
          {
            TaxInfo taxInfo = SdlCache.Taxes.Find(T => T.mESDTaxCategoryCode == TaxLabels.A.ToString());
            pModel.Tax1ID = taxInfo.mTaxID;
            pModel.Tax1Perc = taxInfo.mPercentage;
          }

          // GenerateLevyTrans returns the levy rows and, through the ref totals, the amount and
          // tax that replace the line's own; this runs only for positive, non-cancellation product
          // lines with levies included.
          if (!pExcludeLevies && pModel.ProductID > 0 && pModel.CancelTransactionID <= 0)
          {
            int categoryID = pModel.CategoryID > 0 ? pModel.CategoryID : SdhProduct.GetProductTypeID(pModel.ProductID);
            bool isAccommodation = SdhProduct.IsAccommodation(pModel.ProductID);
            if (pModel.Amount > 0)
            {
              decimal tempSumAmount = new decimal(), tempSumTax = new decimal();
              pModel.LevyTrans = GenerateLevyTrans(pModel, ref tempSumAmount, ref tempSumTax, categoryID, isAccommodation);
              pModel.Amount = tempSumAmount;
              pModel.Tax1 = tempSumTax;
            }
          }

          // When the tax was switched, the original id and percentage come back, the current tax
          // is taken out of Amount and Tax1 is recomputed from the remainder at the original
          // percentage.
          if (pModel.Tax1ID != tax1ID)
          {
            pModel.Tax1ID = tax1ID;
            pModel.Amount -= pModel.Tax1;
            pModel.Tax1Perc = tax1Perc;
            pModel.Tax1 = CalcTax(pModel.Amount, (decimal)tax1Perc);
          }

          // Positive amounts are turned negative for paid lines (unless cancelled, transferred or
          // paid in points) or, without a payment type, for POS tab lines not marked
          // NoReturnOnBill; deposits and tender transfers keep their sign. Example: a cash payment
          // of 50 is stored as -50.
          if (pCheckNegative && !pModel.IsDeposit && pModel.PaymentTypeID != (int)PrimaryPaymentTypes.TenderTransfer && pModel.Amount > 0)
          {
            if (pModel.PaymentTypeID > 0 && pModel.Amount > 0)
            {
              if (!pModel.IsCancelled && !pModel.IsTransferred && pModel.PaymentTypeID != (int)PrimaryPaymentTypes.Points)
              {
                pModel.Amount = -pModel.Amount;
                pModel.Tax1 = -pModel.Tax1;
              }
            }
            else if (pModel.PosTabID > 0 && pModel.ReturnedType != ReturnedTypes.NoReturnOnBill && pModel.Amount > 0)
            {
              pModel.Amount = -pModel.Amount;
              pModel.Tax1 = -pModel.Tax1;
            }
          }
        }
      }
      else
      {
        if (pModel.AccountID > 0)
        {
          pModel.IsOpenBalance = true;
        }
        else
        {
          pModel.Saved = false;
          return pModel;
        }
      }

      // On SIGI, a taxed line without payment type is zero-rated when a buyer LPO number is found:
      // the POS tab is checked first, then the account if one is set, else the contact. Example:
      // amount 115 with tax 15 becomes 100 with tax 0.
      if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.SIGI &&
        pModel.TaxLabel != TaxLabels.Zero.ToString() &&
        pModel.PaymentTypeID <= 0)
      {
        if (pModel.PosTabID > 0 && await DBUtils.Exists("SdPosTabs", " WHERE BuyerLPONumber IS NOT NULL AND PosTabID=" + pModel.PosTabID, null, DB, pDBTran))
        {
          pModel.Amount -= pModel.Tax1;
          pModel.Tax1 = 0;
          pModel.Tax1Perc = 0;
          pModel.TaxLabel = TaxLabels.Zero.ToString();
        }
        else if (pModel.AccountID > 0)
        {
          if (await DBUtils.Exists(SdlCache.GetSharedTableName("SdAccounts"), " WHERE BuyerLPONumber IS NOT NULL AND BuyerLPONumber <> '' AND AccountID=" + pModel.AccountID, null, DB, pDBTran))
          {
            pModel.Amount -= pModel.Tax1;
            pModel.Tax1 = 0;
            pModel.Tax1Perc = 0;
            pModel.TaxLabel = TaxLabels.Zero.ToString();
          }
        }
        else if (pModel.ContactID > 0)
        {
          if (await DBUtils.Exists(SdlCache.GetSharedTableName("SdContacts"), " WHERE BuyerLPONumber IS NOT NULL AND BuyerLPONumber <> '' AND ContactID=" + pModel.ContactID, null, DB, pDBTran))
          {
            pModel.Amount -= pModel.Tax1;
            pModel.Tax1 = 0;
            pModel.Tax1Perc = 0;
            pModel.TaxLabel = TaxLabels.Zero.ToString();
          }
        }

      }

      // SIGI product lines go back to their original amount and unit price; any levy amounts are
      // then subtracted and the unit price recomputed from the rest.
      if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.SIGI && pModel.ProductID > 0)
      {
        pModel.Amount = originalAmount;
        pModel.UnitPrice = originalUnitPrice;

        if (!SdlCache.ListIsNullOrEmpty(pModel.LevyTrans))
        {
          for (int i = 0; i < pModel.LevyTrans.Count; i++)
          {
            pModel.Amount -= pModel.LevyTrans[i].Amount;
          }
          pModel.UnitPrice = pModel.Amount / pModel.Quantity;
        }
      }

      // Negative product ids are Special, POS tab lines are POS, others take their product type;
      // the category id is kept only for POS lines.
      if (pModel.ProductID < 0)
        pModel.ProductTypeType = ProductTypeTypes.Special;
      else if (pModel.PosTabID > 0)
        pModel.ProductTypeType = ProductTypeTypes.POS;
      else
      {
        var productType = SdhProductType.GetProductType(SdhProduct.GetProductTypeID(pModel.ProductID));
        if (productType != null)
          pModel.ProductTypeType = productType.ProductTypeType;
      }

      if (pModel.ProductTypeType != ProductTypeTypes.POS)
        pModel.CategoryID = -1;

      pModel.TerminalID = await getRevenueAllocationID(pModel);

      if (pModel.ProductID > 0)
      {
        pModel.MainCategoryID = SdhProduct.GetProductTypeID(pModel.ProductID);
        pModel.MainSubCategoryID = SdhProduct.GetSubCategoryID(pModel.ProductID);
      }

      pModel.TransactionID = -1;
      pModel.DateCreated = pDateCreated;

      bool isNonAccommodation = SdhProduct.IsNonAccommodation(pModel.ProductID);
      // Product lines that are not non-accommodation keep only the date part of DateEffective.
      if (pModel.ProductID > 0 && !isNonAccommodation)
      {
        pModel.DateEffective = new DateTime(pModel.DateEffective.Year, pModel.DateEffective.Month, pModel.DateEffective.Day);
      }

      // Linked confirmations look up the rate type against the original reservation instead of the
      // current one.
      if (pModel.ConfResID > 0)
        pModel.RateType = (int)await SdhMonthRates.GetRateType(pModel.DateEffective, pModel.RateNameID, SdhProduct.GetProductTypeID(pModel.ProductID), pModel.OriginalReservationID, DB, pDBTran);
      else
        pModel.RateType = (int)await SdhMonthRates.GetRateType(pModel.DateEffective, pModel.RateNameID, SdhProduct.GetProductTypeID(pModel.ProductID), pModel.ReservationID, DB, pDBTran);

      // Quantity is forced to at least 1 so the unit price division cannot fail. Example: amount
      // 30 with quantity 0 gives quantity 1 and unit price 30.
      if (pModel.Quantity <= 0)
      {
        pModel.Quantity = 1;
      }

      pModel.UnitPrice = pModel.Amount / pModel.Quantity;
      // The percentage is recomputed from the final tax and amount, since levies, signs and
      // zero-rating may have changed both.
      pModel.Tax1Perc = calcTaxPercentage(pModel.Tax1, pModel.Amount);

      // Levy rows take their revenue centres from the transaction they were raised on; quotes skip
      // this lookup.
      if (pModel.LevyID > 0 && !pIsQuote)
      {
        SdhTransactionModel sourceTran = await Load(pModel.LevySource_TransactionID, DB, pDBTran);
        pModel.RevenueCentreID = sourceTran.RevenueCentreID;
        pModel.MainTerminalRevenueCentreID = sourceTran.MainTerminalRevenueCentreID;
      }

      // -1 means unresolved, so the centres are derived from the POS terminal, category,
      // sub-category and terminal.
      if (pModel.RevenueCentreID == -1)
      {
        int revenueCentreID = 0;
        int mainTerminalRevenueCentreID = 0;
        GetTransRevenueCenter(pModel.POSTerminalID, pModel.CategoryID, pModel.SubCategoryID, ref revenueCentreID, ref mainTerminalRevenueCentreID, pModel.TerminalID);
        pModel.RevenueCentreID = revenueCentreID;
        pModel.MainTerminalRevenueCentreID = mainTerminalRevenueCentreID;
      }

      // The insert data is built before any connection or transaction is opened.
      SqlInsertData sqlTransData = await GetTransactionInsertData(pModel, pPaymentID, pIsQuote);

      try
      {
        if (disposeDB)
          DB = DatabaseHandler.GetDatabaseHandler();
        if (disposeDBTran)
        {
          pDBTran = await DB.BeginTransaction();
        }

        DB.CreateCommand(sqlTransData.InsertStr, pDBTran);
        foreach (SqlParamaterStruct param in sqlTransData.ParamaterList)
        {
          DB.AddParameter(param.Name, param.Type, param.Value, ParameterDirection.Input);
        }

        // Saved is true only when the insert affected at least one row.
        pModel.Saved = (await DB.ExecuteNonQuery()) > 0;

        if (!pIsQuote)
        {
          // Receipts are only written for non-quote, non-cancelled, non-refund lines with a
          // payment type; a new receipt id is written back to the row only when the model had
          // none.
          if (!pModel.IsCancelled && !isRefund && pModel.PaymentTypeID > 0)
          {
            SdhReceiptsModel receiptsModel = new SdhReceiptsModel(SdlCache.ActiveVenue.VenueID)
            {
              DateCreated = Methods.GetCurrentDate(),
              Comments = "Payment Receipt on Folio " + pModel.ReservationID,
              ReceiptID = pModel.ReceiptID,
              TransactionID = pModel.TransactionID
            };
            receiptsModel = await SdhReceipts.Save(receiptsModel, pUserID, DB, pDBTran);
            if (pModel.ReceiptID <= 0)
            {
              pModel.ReceiptID = receiptsModel.ReceiptID;
              await updateReceiptID(receiptsModel.ReceiptID, pModel.TransactionID, pModel.Comments, DB, pDBTran);
            }
          }

          UpdateBalances(pModel.ReservationID, DB, pDBTran);
        }

        // Levy rows are saved after the main row and only if it was saved, so they can refer to
        // its TransactionID.
        if (!pExcludeLevies && pModel.Saved)
        {
          if (pModel.SaveIsCreateFromEdit) //Keep Date as is -- we want save now to have same creation time to create levies properly
            pModel = await saveLevyTransactions(pModel, pModel.TransactionID, isaCashSale, pIsQuote, pUserID, pModel.TerminalID, pModel.POSTerminalID, pDateCreated, DB, pDBTran);
          else //Change Date Created
            pModel = await saveLevyTransactions(pModel, pModel.TransactionID, isaCashSale, pIsQuote, pUserID, pModel.TerminalID, pModel.POSTerminalID, Methods.GetCurrentDate(), DB, pDBTran);
        }

        // Change flags are cleared once the model matches what was written.
        pModel.ValueChanged = false;
        pModel.FromSplit = false;

        // A positive credit account payment on a reservation also posts an Account transaction
        // with the negated amount against the payment's account, or the venue's account when none
        // is set. Example: 200 posts -200.
        if (pModel.Amount > 0 && pModel.ReservationID > 0 && pModel.PaymentTypeID == (int)PrimaryPaymentTypes.CreditAccount)
        {
          int accountID = pModel.AccountID;
          if (accountID <= 0)
            accountID = SdlCache.ActiveVenue.AccountID;
          SdhTransactionModel model = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Account)
          {
            Amount = pModel.Amount * -1,
            AccountID = accountID,
            OriginalAccountID = accountID,
            ReservationID = -1,
            PaymentTypeID = pModel.PaymentTypeID,
            TerminalID = pModel.TerminalID,
            DateEffective = Methods.GetCurrentDate(),
            Comments = SdlPaymentType.GetPaymentTypeDescription(pModel.PaymentTypeID) + " - (" + pModel.ReservationID + " - " + await SdhReservation.GetGuestName(pModel.ReservationID, DB, pDBTran) + ")",
            RetainedCreditSource_TransactionID = pModel.TransactionID,
            ConfResID = -1,
          };

          await SaveResTran(model, pUserID, true, DB, pDBTran);
        }

        // A caller's transaction is not committed here; the caller decides when it commits.
        if (disposeDBTran)
          pDBTran?.Commit();
      }
      catch (Exception ex)
      {
        // The error is logged, a transaction opened here is rolled back while its connection is
        // still open, and the failure is rethrown wrapped.
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);

        if (disposeDBTran && (pDBTran?.Connection != null))
        {
          pDBTran.Rollback();
        }

        throw new Exception("Error saving transactions", ex);
      }
      finally
      {
        // Only objects created in this call are disposed, so a caller's handle and transaction
        // stay usable.
        if (disposeDBTran)
          pDBTran?.Dispose();
        if (disposeDB)
          DB?.Dispose();
      }

      // The emailing runs in the background after the save and is not awaited; for saved,
      // non-refund, non-edit, non-quote lines it waits ten seconds, reloads the reservation
      // without the caller's handle and sends correspondence. Its errors are only logged and never
      // reach the caller.
      _ = Task.Run(async () =>
      {
        try
        {
          if (pModel.Saved && !SdlPaymentType.IsRefund(pModel.PaymentTypeID) && !pModel.SaveIsCreateFromEdit && !pIsQuote)
          {
            await Task.Delay(10000);
            var res = await SdhReservation.Load(pModel.ReservationID, null, null);
            AutomateWebCorrespondence.DoAutomatedCorrespondence(AutomatedCorrespondenceType.Emailing, null, res, pModel);
          }
        }
        catch (Exception ex)
        {
          CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not DoAutomatedCorrespondence within transaction save", ex);
        }
      });

      // The same model instance is returned, now holding the saved ids and derived values.
      return pModel;
    }

    /// <summary>
    /// Returns the id of the first transaction whose CreditNote_InvoiceID matches the invoice, or
    /// -1 when none is found or any exception occurs.
    /// </summary>
    public static async Task<int> GetInvoiceCreditNoteTransactionID(int pInvoiceID)
    {
      try
      {
        using (var DB = DatabaseHandler.GetDatabaseHandler())
        {
          DB.CreateCommand("SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE CreditNote_InvoiceID = " + pInvoiceID);

          using (var SQLdta = await DB.ExecuteReader(true))
          {
            // Only the first row is read, so with several matches one of them is returned.
            if (await SQLdta.ReadAsync())
              return await DB.SQLGetId(SQLdta, 0);
          }
        }
      }
      catch
      {
        // ignored
      }

      return -1;
    }
  }
}
