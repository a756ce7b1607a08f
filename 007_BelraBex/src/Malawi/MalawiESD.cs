/*
 * Decides and applies the tax treatment of transactions for the Malawi ESD, and drives invoice
 * validation, signing and resubmission. A buyer invoice type of Relief or Export selects the first
 * cached tax with ESD category code "E" or "B". That type is read from a POS tab, account, contact
 * or reservation. The correction methods then cancel levy lines, fold fixed levies back into their
 * source line, strip the old tax and save each edit. ValidateForESD runs buyer checks, Relief
 * checks and a trial mapping before an invoice is created; SignInvoice later maps and fiscalizes
 * the invoice and stores the confirmation or the error on it. Buyer-type and tax lookups can go
 * through caller-owned dictionaries keyed by the four IDs.
 */
using Infrastructure.Common;
//using Infrastructure.Common.Document;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using BelraBex.ESD.Malawi.Core;
//using BelraBex.ESD.Malawi.Core.Integration;
using BelraBex.ESD.Malawi.Domain;
using BelraBex.ESD.Malawi.Domain.Services;
using BelraBex.ESD.Malawi.Invoicing;
using BelraBex.ESD.Malawi.Mapping;
using BelraBex.ESD.Malawi.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using Infrastructure.Common.Structs;

namespace BelraBex.ESD.Malawi
{
  public static class MalawiESD
  {

    /// <summary>
    /// Checks run in a fixed order and the first failure wins: B2B buyer details, the single-item
    /// rule for Relief, the per-line Relief rules, then a trial mapping. It returns true with
    /// pMessage empty only when all of them pass. Each out call resets pMessage, so it holds only
    /// the message of the step that failed.
    /// </summary>
    public static bool ValidateForESD(SdhInvoiceModel pInvoice, out string pMessage)
    {
      pMessage = string.Empty;

      if (!hasValidBuyerDetails(pInvoice, out pMessage))
        return false;

      if (!hasSingleItemForRelief(pInvoice, out pMessage))
        return false;

      // Validate relief invoices
      if (pInvoice.BuyerInvoiceType == (int)BuyerInvoiceType.Relief)
      {
        foreach (var tran in pInvoice.Transactions)
        {
          if (tran.PaymentTypeID <= 0)
          // If Invoice is Check-out then the PaymentTypeID should be set, otherwise it's a Check-in or Reservation Edit
          // The check for Relief should be done on Folio
          {
            // Any charge line that carries a LevyID fails Relief before its tax is looked at.
            if (tran.LevyID > 0)
            {
              pMessage = $"The relief invoice cannot be created because it contains levies, which are not permitted for relief supplies.";
              return false;
            }
            if (tran.ProductID > 0 || tran.ExpenseTypeID > 0)
            {
              // When Tax1ID matches no cached tax, FirstOrDefault gives a default TaxInfo with
              // mTaxID 0, so the line fails just as a non-"E" tax would. Lines with neither a
              // ProductID nor an ExpenseTypeID are not tax-checked.
              var taxInfo = GarletorCache.Taxes.FirstOrDefault(tx => tx.mTaxID == tran.Tax1ID);

              if (taxInfo.mTaxID <= 0 || taxInfo.mESDTaxCategoryCode != "E")
              {
                pMessage = $"The relief invoice cannot be created because one or more transactions are not tax Exempt.";
                return false;
              }
            }
          }
        }
      }

      try
      {
        // Use this method to provide exceptions with specific error messages as to ensure we have a valid Malawi invoice with valid 
        // items to be signed.
        InvoiceMapper.MapExternalToInvoice(pInvoice);
      }
      catch (DomainValidationException ex)
      {
        // The mapped result is discarded; a DomainValidationException message is handed to the
        // user as is and is not logged.
        pMessage = ex.Message;
        return false;
      }
      catch (Exception ex)
      {
        // Any other failure is logged with the full exception, while the user only gets a generic
        // message.
        var message = $"Error when signing invoice: {ex.Message}";
        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.HotelSoft_ErrorLog, message, ex);
        pMessage = "The invoice could not be validated for the ESD. Please check the ESD setup or contact support.";
        return false;
      }

      return true;
    }

    /// <summary>
    /// Loads the POS tab to choose the tax: Relief picks the first cached tax with code "E", and
    /// Export the first with code "B". For any other type, selectedTax stays default with mTaxID 0,
    /// and ApplyTaxOverride then leaves the transaction unchanged.
    /// </summary>
    public static async Task ApplyMalawiESDTaxOverride(SdhTransactionModel pTransaction, int pPosTabID)
    {
      var folio = await SdhPosTab.Load(pPosTabID);
      TaxInfo selectedTax = default(TaxInfo);

      if (folio.BuyerInvoiceType == (int)BuyerInvoiceType.Relief)
        selectedTax = GarletorCache.Taxes.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "E");
      else if (folio.BuyerInvoiceType == (int)BuyerInvoiceType.Export)
        selectedTax = GarletorCache.Taxes.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "B");

      ApplyTaxOverride(pTransaction, selectedTax);
    }

    /// <summary>
    /// Treats Amount as tax-inclusive and leaves it as it is, only re-extracting the tax part.
    /// Example: Amount 116 at 16% gives Tax1 = 116 × 16 / 116 = 16; at 0%, Tax1 becomes 0. A
    /// TaxInfo with mTaxID of zero or less is ignored, which is how the not-found default from
    /// FirstOrDefault is handled.
    /// </summary>
    public static void ApplyTaxOverride(SdhTransactionModel pTransaction, TaxInfo pTaxInfo)
    {
      if (pTaxInfo.mTaxID <= 0)
        return;

      pTransaction.Tax1ID = pTaxInfo.mTaxID;
      pTransaction.Tax1Perc = pTaxInfo.mPercentage;
      pTransaction.TaxLabel = pTaxInfo.mESDTaxCategoryCode;
      pTransaction.Tax1 = (pTransaction.Amount) * Convert.ToDecimal(pTaxInfo.mPercentage) / (100 + Convert.ToDecimal(pTaxInfo.mPercentage));
    }

    /// <summary>
    /// Throws DomainValidationException before any transaction is touched when no cached tax has
    /// code "E". Otherwise it returns only the non-levy transactions that already had that tax or
    /// were edited successfully.
    /// </summary>
    public static async Task<List<SdhTransactionModel>> ApplyReliefChanges(List<SdhTransactionModel> pTransactions, int pActiveUserID)
    {
      var taxInfo = GarletorCache.Taxes.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "E");
      if (taxInfo.mTaxID <= 0)
        throw new DomainValidationException("Could not find a tax rate with ESD code 'E' to apply relief changes.");

      return await applyInvoiceTypeTaxCorrection(pTransactions, taxInfo, "Relief", pActiveUserID);
    }

    /// <summary>
    /// Same as ApplyReliefChanges, but with the code "B" tax and the "Export" label used in the
    /// cancellation and edit comments.
    /// </summary>
    public static async Task<List<SdhTransactionModel>> ApplyExportChanges(List<SdhTransactionModel> pTransactions, int pActiveUserID)
    {
      var taxInfo = GarletorCache.Taxes.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "B");
      if (taxInfo.mTaxID <= 0)
        throw new DomainValidationException("Could not find a tax rate with ESD code 'B' to apply export changes.");

      return await applyInvoiceTypeTaxCorrection(pTransactions, taxInfo, "Export", pActiveUserID);
    }

    /// <summary>
    /// Moves each transaction of the list onto pTaxInfo. Levy lines are cancelled and left out of
    /// the result, and lines already on the tax are returned untouched. Every other line gets its
    /// fixed linked levies folded in and its old tax stripped, then the new tax is worked out and
    /// the line is saved through EditTransaction. A failure on one line is logged and that line is
    /// dropped from the result, so the returned list can be shorter than the input while the loop
    /// carries on.
    /// </summary>
    private static async Task<List<SdhTransactionModel>> applyInvoiceTypeTaxCorrection(
      List<SdhTransactionModel> pTransactions,
      TaxInfo pTaxInfo,
      string pInvoiceTypeLabel,
      int pActiveUserID)
    {
      var updatedTransactions = new List<SdhTransactionModel>();
      // Ordinary lines get key 0 and levy lines key 1. OrderBy is stable, so ordinary lines keep
      // their order and are all corrected, with their linked levies, before the levy lines in the
      // list are reached.
      var sortedTransactions = pTransactions
        .OrderBy(transaction => transaction.LevyID > 0 ? 1 : 0)
        .ToList();

      foreach (var transaction in sortedTransactions)
      {
        if (transaction.LevyID > 0)
        {
          try
          {
            // A failed cancel is only logged; either way the levy line never reaches the result.
            await SdhTransaction.CancelTransaction(
              transaction,
              $"Invoice Type is '{pInvoiceTypeLabel}' - levies are not permitted for this buyer invoice type.",
              pActiveUserID);
          }
          catch (Exception ex)
          {
            CustomLogger.CreateLog(
              GarletorCache.ActiveVenue.VenueID,
              LordaliaLogType.HotelSoft_ErrorLog,
              $"Could not cancel levy on TransactionID {transaction.TransactionID}",
              ex);
          }

          continue;
        }

        // Compared by tax ID only; a line already on the target tax is not saved again.
        if (transaction.Tax1ID == pTaxInfo.mTaxID)
          updatedTransactions.Add(transaction);
        else
        {
          try
          {
            var levyRestoration = await restoreAndCancelLinkedLevies(transaction, pInvoiceTypeLabel, pActiveUserID);
            // Fixed-type levies that were cancelled are added back into the line's amount and unit
            // price, so the line's total keeps the levy's value. Example: Amount 116 with a fixed
            // levy of 11.6 gives 127.6, and with Quantity 2 the UnitPrice rises by 5.8.
            if (levyRestoration.mRestoredAmount != 0M)
            {
              transaction.Amount += levyRestoration.mRestoredAmount;
              transaction.UnitPrice += levyRestoration.mRestoredAmount / transaction.Quantity;
            }

            // The line's old tax plus the tax of the folded levies is then taken off. Continuing
            // the example with Tax1 16 and levy tax 1.6: 127.6 − 17.6 = 110, and UnitPrice falls
            // by 8.8 for Quantity 2. A Quantity of zero makes these divisions throw, which the
            // catch below logs before skipping the line.
            var restoredTaxToRemove = transaction.Tax1 + levyRestoration.mRestoredTax;
            transaction.Amount -= restoredTaxToRemove;
            transaction.UnitPrice -= restoredTaxToRemove / transaction.Quantity;
            transaction.AmountInclLevies = 0M;
            transaction.Tax1ID = pTaxInfo.mTaxID;
            transaction.Tax1Perc = pTaxInfo.mPercentage;
            // The new tax is extracted from the now tax-free Amount in the same inclusive way as
            // ApplyTaxOverride; for a 0% tax it is 0 and Amount stays 110.
            transaction.Tax1 = (transaction.Amount) * Convert.ToDecimal(pTaxInfo.mPercentage) / (100 + Convert.ToDecimal(pTaxInfo.mPercentage));

            var correctionComment =
              $"Invoice Type is '{pInvoiceTypeLabel}' and transaction was changed to use correct tax rate: {pTaxInfo.mName} ({pTaxInfo.mESDTaxCategoryCode}) - {pTaxInfo.mPercentage}%";

            // The object returned by EditTransaction, not the edited input, is what goes into the
            // result.
            var correctionResult = await SdhTransaction.EditTransaction(transaction, correctionComment, pActiveUserID);
            updatedTransactions.Add(correctionResult);
          }
          catch (Exception ex)
          {
            CustomLogger.CreateLog(
              GarletorCache.ActiveVenue.VenueID,
              LordaliaLogType.HotelSoft_ErrorLog,
              $"Could not apply {pInvoiceTypeLabel.ToLower()} tax correction to TransactionID {transaction.TransactionID}",
              ex);
          }
        }
      }

      return updatedTransactions;
    }
    /// <summary>
    /// Totals of the linked levies that were cancelled and must be folded back into their source
    /// line; both stay zero when nothing is folded.
    /// </summary>
    private struct LevyRestorationResult
    {
      public decimal mRestoredAmount;
      public decimal mRestoredTax;
    }

    /// <summary>
    /// Finds uncancelled transactions whose LevySource_TransactionID is the source line and cancels
    /// each one. It sums the amount and tax of those whose configured rate type is not
    /// PercentageOfToTalIncProducts; percentage levies are cancelled but not restored. A levy is
    /// added to the totals only after its cancel succeeds, and a failed cancel is logged while the
    /// loop goes on.
    /// </summary>
    private static async Task<LevyRestorationResult> restoreAndCancelLinkedLevies(SdhTransactionModel pSourceTransaction, string pInvoiceTypeLabel, int pActiveUserID)
    {
      var result = default(LevyRestorationResult);
      var linkedLevies = await SdhTransaction.LoadTransactions(
        "WHERE LevySource_TransactionID=" + pSourceTransaction.TransactionID + " AND Cancel_TransactionID IS NULL");

      if (linkedLevies == null || linkedLevies.Count <= 0)
        return result;

      // Levy settings are read from the rate name when there is one, otherwise from the package.
      // With neither, no settings are loaded and every levy falls back to the default rate type.
      int rateManagerID = pSourceTransaction.RateNameID > 0 ? pSourceTransaction.RateNameID : pSourceTransaction.PackageID;
      var levyConfigs = rateManagerID > 0 ? await SdhLevies.GetLevies(rateManagerID) : null;

      foreach (var levyTransaction in linkedLevies)
      {
        RateLevyInfo? levyConfig = null;
        if (levyConfigs != null)
        {
          foreach (var config in levyConfigs)
          {
            if (config.mLevyInfo.mLevyID == levyTransaction.LevyID)
            {
              levyConfig = config;
              break;
            }
          }
        }

        // A levy whose LevyID is not in the settings is treated as PercentageOfToTalIncProducts,
        // so its amount is not restored.
        var levyRateType = levyConfig.HasValue ? levyConfig.Value.mLevyRateType : (int)LevyRateType.PercentageOfToTalIncProducts;

        try
        {
          await SdhTransaction.CancelTransaction(
            levyTransaction,
            $"Invoice Type is '{pInvoiceTypeLabel}' - levies are not permitted for this buyer invoice type.",
            pActiveUserID);

          if (levyRateType != (int)LevyRateType.PercentageOfToTalIncProducts)
          {
            result.mRestoredAmount += levyTransaction.Amount;
            result.mRestoredTax += levyTransaction.Tax1;
          }
        }
        catch (Exception ex)
        {
          CustomLogger.CreateLog(
            GarletorCache.ActiveVenue.VenueID,
            LordaliaLogType.HotelSoft_ErrorLog,
            $"Could not cancel levy on TransactionID {levyTransaction.TransactionID}",
            ex);
        }
      }

      return result;
    }

    /// <summary>
    /// Reloads a POS tab and, when its buyer invoice type is Relief or Export, corrects all its
    /// uncancelled non-payment transactions through the matching Apply method; the returned list is
    /// not used. It returns quietly for a non-positive ID, a missing tab, any other invoice type or
    /// no charge lines. Any exception, including the missing-tax DomainValidationException, is
    /// logged and rethrown wrapped in a plain Exception.
    /// </summary>
    public static async Task CorrectTaxForTable(int pPosTabID, int pActiveUserID)
    {
      if (pPosTabID <= 0)
        return;

      try
      {
        var folio = await SdhPosTab.Load(pPosTabID);
        if (folio == null)
          return;

        var isRelief = folio.BuyerInvoiceType == (int)BuyerInvoiceType.Relief;
        var isExport = folio.BuyerInvoiceType == (int)BuyerInvoiceType.Export;
        if (!isRelief && !isExport)
          return;

        var transactions = await SdhTransaction.LoadTransactions(
          "WHERE PosTabID=" + pPosTabID + " AND Cancel_TransactionID IS NULL");
        if (transactions == null)
          return;

        // Payment lines are left out, so only charges get a new tax.
        transactions = transactions.Where(transaction => transaction.PaymentTypeID <= 0).ToList();
        if (transactions.Count <= 0)
          return;

        if (isRelief)
          await ApplyReliefChanges(transactions, pActiveUserID);
        else if (isExport)
          await ApplyExportChanges(transactions, pActiveUserID);
      }
      catch (Exception ex)
      {
        CustomLogger.CreateLog(
          GarletorCache.ActiveVenue.VenueID,
          LordaliaLogType.HotelSoft_ErrorLog,
          $"Could not correct Malawi ESD tax for PosTabID {pPosTabID}",
          ex);
        throw new Exception($"Could not correct Malawi ESD tax for PosTabID {pPosTabID}", ex);
      }
    }

    /// <summary>
    /// Relief wins if both flags are set; with neither, an empty list is returned and nothing
    /// changes. A DomainValidationException, such as a missing "E" or "B" tax, is logged and
    /// rethrown with its type kept, so callers can show its message. Anything else is logged and
    /// wrapped.
    /// </summary>
    public static async Task<List<SdhTransactionModel>> UpdateTransactionsForInvoiceType(
      List<SdhTransactionModel> pTransactions,
      bool pIsRelief,
      bool pIsExport,
      int pActiveUserID)
    {
      try
      {
        if (pIsRelief)
          return await ApplyReliefChanges(pTransactions, pActiveUserID);

        if (pIsExport)
          return await ApplyExportChanges(pTransactions, pActiveUserID);

        return new List<SdhTransactionModel>();
      }
      catch (DomainValidationException ex)
      {
        CustomLogger.CreateLog(
          GarletorCache.ActiveVenue.VenueID,
          LordaliaLogType.HotelSoft_ErrorLog,
          "Could not apply Malawi ESD tax changes to transactions",
          ex);
        throw;
      }
      catch (Exception ex)
      {
        CustomLogger.CreateLog(
          GarletorCache.ActiveVenue.VenueID,
          LordaliaLogType.HotelSoft_ErrorLog,
          "Could not apply Malawi ESD tax changes to transactions",
          ex);
        throw new Exception("Failed to fully apply tax changes to transactions.", ex);
      }
    }

    /// <summary>
    /// Signs a fresh copy loaded by InvoiceID, then copies the error text and authorisation flag
    /// back onto pInvoice. When pExpenseTransactionID is positive, it returns right after that load
    /// without signing. An invoice with no line item counted by InvoiceHasLineItems is not sent; it
    /// is marked printed and stored with empty confirmation fields instead.
    /// </summary>
    public static async Task SignInvoice(
      SdhInvoiceModel pInvoice,
      int pExpenseTransactionID = -1,
      IDatabase pDatabase = null,
      DbTransaction pDBTransaction = null)
    {
      if (pInvoice == null)
        throw new ArgumentNullException(nameof(pInvoice));

      var invoice = await SdhInvoice.Load(pInvoice.InvoiceID);

      if (pExpenseTransactionID > 0)
        return;

      if (!InvoiceHasLineItems(invoice))
      {
        pInvoice.ESDPrinted = true;
        await SdhInvoice.UpdateESDConfirmation(invoice.InvoiceID, string.Empty, string.Empty, string.Empty, string.Empty, false, -1, pDatabase, pDBTransaction);
        return;
      }

      // Ensure document generation does not fail, the process will happen in the background later.
      try
      {
        await doSigning(invoice, pDatabase, pDBTransaction);

        // Update document model to reflect changes
        pInvoice.ESDRequireAuthenticationCode = invoice.ESDRequireAuthenticationCode;
        pInvoice.ESDErrorMessage = invoice.ESDErrorMessage;
      }
      catch (DomainValidationException ex)
      {
        // Reached when MapExternalToInvoice rejects the invoice inside doSigning; the message is
        // saved together with the authorisation flag already on pInvoice.
        pInvoice.ESDErrorMessage = ex.Message;
        SdhInvoice.UpdateESDErrorAndAuth(pInvoice.InvoiceID, pInvoice.ESDErrorMessage, pInvoice.ESDRequireAuthenticationCode).Wait();
      }
      catch (Exception ex)
      {
        // Other errors are only logged, and nothing is written to pInvoice here.
        var message = $"Error when signing invoice: {ex.Message}";
        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.HotelSoft_ErrorLog, message);
      }
    }

    public static string GetTransactionTable(List<sTransDispInfo> pTrans, bool pShowLocalRates)
    {
      return HTMLTableGenerator.Generate(pTrans, pShowLocalRates);
    }

    /// <summary>
    /// Sends the invoice again with the buyer's authorisation code for the configured ESD terminal.
    /// On success, the error is cleared, the authorisation flag reset, both are saved, the fiscal
    /// data is stored and pInvoice is marked printed. On a DomainValidationException, the new
    /// message replaces the old one. On any other error, a generic text is appended to the existing
    /// message and saved, and the exception is logged.
    /// </summary>
    public static async Task ResubmitInvoiceWithAuthorizationCode(SdhInvoiceModel pInvoice, string pAuthorizationCode)
    {
      // Resubmit the invoice
      try
      {
        // Once resubmitted there is no user interaction that occurs
        var fiscalData = InvoiceAdapter.ResubmitInvoiceWithAuthorizationCode(
          GarletorCache.Interfaces.ESDTerminalID, pInvoice.InvoiceID, pAuthorizationCode);

        pInvoice.ESDErrorMessage = string.Empty;
        pInvoice.ESDRequireAuthenticationCode = false;
        SdhInvoice.UpdateESDErrorAndAuth(pInvoice.InvoiceID, pInvoice.ESDErrorMessage, pInvoice.ESDRequireAuthenticationCode).Wait();
        SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, fiscalData.VerificationUrl, fiscalData.Signature,
          fiscalData.ClientInvoiceNumber, fiscalData.FiscalInvoiceNumber, fiscalData.TerminalDate).Wait();
        pInvoice.ESDPrinted = true;
      }
      catch (DomainValidationException ex)
      {
        pInvoice.ESDErrorMessage = ex.Message;
        SdhInvoice.UpdateESDErrorAndAuth(pInvoice.InvoiceID, pInvoice.ESDErrorMessage, pInvoice.ESDRequireAuthenticationCode).Wait();
      }
      catch (Exception ex)
      {
        pInvoice.ESDErrorMessage += "Invoice could not be re-submitted as an unknown error occured while re-submitting it.";
        SdhInvoice.UpdateESDErrorAndAuth(pInvoice.InvoiceID, pInvoice.ESDErrorMessage, pInvoice.ESDRequireAuthenticationCode).Wait();
        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.HotelSoft_ErrorLog, $"Error occurred while re-submitting invoice to Malawi ESD: {ex.Message}");
      }
    }

    /// <summary>
    /// Works out the discount share of each chargeable transaction. Chargeable lines are numbered
    /// from 1 and turned into invoice items with that sequence number, discount lines become
    /// invoice discounts, and DiscountAllocator spreads them. The output is joined back by sequence
    /// number. With lines A, B and C numbered 1, 2 and 3, an item returned with ItemSequenceNumber
    /// 2 maps B's TransactionID to its Discount. Lines the allocator does not return are absent
    /// from the dictionary.
    /// </summary>
    public static Dictionary<int, decimal> GetDiscounts(List<SdhTransactionModel> pTransactions)
    {
      var discountTransactions = InvoiceMapper.GetDiscountTransactions(pTransactions);

      // Package discounts are handled by ESD invoice mapper, so no need to allocate discounts from these transactions on the packages
      var chargeableTransactions = InvoiceMapper.GetChargeableTransactions(pTransactions)
        .Select((transaction, index) => new
        {
          Id = index + 1,
          Transaction = transaction,
          InvoiceItem = InvoiceMapper.CreateInvoiceItem(transaction, index + 1, new List<SdhTransactionModel>())
        })
        .ToList();
      var invoiceItems = chargeableTransactions.Select(entry => entry.InvoiceItem).ToList();

      var invoiceDiscounts = discountTransactions.Select((discount) => InvoiceMapper.CreateInvoiceDiscount(discount)).ToList();
      var resultInvoiceitems = DiscountAllocator.Apply(invoiceItems, invoiceDiscounts);

      return (from entry in chargeableTransactions
              join discount in resultInvoiceitems
                on entry.Id equals discount.ItemSequenceNumber
              select new
              {
                entry.Transaction,
                discount
              })
        .ToDictionary(x => x.Transaction.TransactionID, x => x.discount.Discount);
    }

    /// <summary>
    /// Maps the invoice, fiscalizes it and stores the confirmation, within the caller's database
    /// transaction when one is given. Only exceptions from fiscalization are caught here: their
    /// text is kept as the error. When that text mentions "Purchase Authorization Code", the
    /// invoice is flagged as needing one, which ResubmitInvoiceWithAuthorizationCode later clears.
    /// Mapping exceptions go up to SignInvoice.
    /// </summary>
    private static async Task doSigning(
      SdhInvoiceModel pInvoice,
      IDatabase pDatabase = null,
      DbTransaction pDBTransaction = null)
    {
      var invoice = InvoiceMapper.MapExternalToInvoice(pInvoice);

      // Use the KISS API we will construct the invoice on Malawi ESD, the VSDC Host API will then sign this invoice.
      // It is imperative that the items which are explicitly disallowed for signing are not submitted and are properly
      // rejected. Levies, Export and Relief items should not be sent.

      try
      {
        var fiscalData = InvoiceAdapter.FiscalizeInvoice(invoice);
        await SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, fiscalData.VerificationUrl,
          fiscalData.Signature, fiscalData.ClientInvoiceNumber, fiscalData.FiscalInvoiceNumber,
          fiscalData.TerminalDate, false, -1, pDatabase, pDBTransaction);
      }
      catch (DomainValidationException ex)
      {
        pInvoice.ESDRequireAuthenticationCode = ex.Message.Contains("Purchase Authorization Code");
        pInvoice.ESDErrorMessage = ex.Message;
        await SdhInvoice.UpdateESDErrorAndAuth(pInvoice.InvoiceID, pInvoice.ESDErrorMessage, pInvoice.ESDRequireAuthenticationCode, pDatabase, pDBTransaction);
      }
    }

    /// <summary>
    /// Only B2B buyers are checked. The first missing field, in the order TPIN, address, registered
    /// name, picks the message. Its {0} is filled with the contact's name when there is a
    /// ContactID, else the account's name, else "this sale". The message carries HTML tags, so it
    /// is meant for an HTML view.
    /// </summary>
    private static bool hasValidBuyerDetails(SdhInvoiceModel pInvoice, out string pMessage)
    {
      pMessage = string.Empty;
      if (pInvoice.BuyerType != (int)BuyerType.B2B)
        return true; // No further checks

      var validDetails = true;
      var message = "<br>Please update the account with the necessary ESD details, then try creating the invoice again.";
      if (string.IsNullOrWhiteSpace(pInvoice.BuyerTPIN))
      {
        pMessage = "The invoice cannot be created because there is no <strong>TIN/TPIN</strong> specified on the profile for {0}.";
        pMessage += message;
        validDetails = false;
      }
      else if (string.IsNullOrWhiteSpace(pInvoice.BuyerAddress))
      {
        pMessage = "The invoice cannot be created because there is no <strong>Address</strong> specified on the profile for {0}.";
        pMessage += message;
        validDetails = false;
      }
      else if (string.IsNullOrWhiteSpace(pInvoice.BuyerRegName))
      {
        pMessage = "The invoice cannot be created because there is no <strong>Registered Name</strong> specified on the profile for {0}.";
        pMessage += message;
        validDetails = false;
      }

      if (!validDetails)
      {
        if (pInvoice.ContactID > 0)
        {
          SdlContactModel contact = SdlContact.Load(pInvoice.ContactID).Result;
          pMessage = string.Format(pMessage, $"{contact.Firstname} {contact.Lastname}");
        }
        else if (pInvoice.AccountID > 0)
        {
          SdlAccountModel account = GarletorAccount.Load(pInvoice.AccountID).Result;
          pMessage = string.Format(pMessage, account.Name);
        }
        else
          pMessage = string.Format(pMessage, "this sale");
      }

      return validDetails;
    }

    /// <summary>
    /// For Relief, this fails when InvoiceMapper finds more than one chargeable transaction; none
    /// or one passes, and any other invoice type passes at once.
    /// </summary>
    private static bool hasSingleItemForRelief(SdhInvoiceModel pInvoice, out string pMessage)
    {
      pMessage = string.Empty;
      if (pInvoice.BuyerInvoiceType != (int)BuyerInvoiceType.Relief)
        return true; // No further checks

      // When invoice type is Relief then only a single item can be invoiced to prevent Malawi ESD invoice signing errors, 
      // single transaction yet the Invoice Request Payload must contain one or more items.
      var chargeableTransactions = InvoiceMapper.GetChargeableTransactions(pInvoice.Transactions);
      if (chargeableTransactions.Count > 1)
      {
        pMessage = "When the Invoice Type is set to Relief, only one (1) transaction can be invoiced at a time. Please ensure the invoice contains a single line item before proceeding. This does not apply to payments and (-) expense types.";
        return false;
      }

      return true;
    }

    /// <summary>
    /// True when at least one transaction has a positive Amount and a positive ProductID; lines
    /// without a ProductID, and zero or negative amounts, do not count.
    /// </summary>
    public static bool InvoiceHasLineItems(SdhInvoiceModel pInvoice)
    {
      return pInvoice.Transactions.Any(t => t.Amount > 0 && t.ProductID > 0);
    }

    /// <summary>
    /// Gets the tax info from the account ID in the charge info, or the reservation ID if there is no account ID
    /// </summary>
    /// <param name="pChargeInfo">The charge info.</param>
    /// <returns>Returns a TaxInfo struct with a tax ID = 0 if the type isn't configured for Malawi ESD</returns>
    public static async Task<TaxInfo> GetTaxInfoFromChargeInfo(ChargeInfo pChargeInfo)
    {
      return await GetTaxInfoForAccountOrReservation(pChargeInfo.ChargeTo_AccountID, pChargeInfo.ChargeTo_ReservationID);
    }

    /// <summary>
    /// Gets the tax info based on the account ID of a reservation - if there is no account ID it falls back to the reservation ID
    /// </summary>
    /// <param name="pAccountID">The account ID</param>
    /// <param name="pReservationID">The reservation ID</param>
    /// <returns>Returns the tax info. Throws an exception if something was wrong in the input variables.</returns>
    public static async Task<TaxInfo> GetTaxInfoForAccountOrReservation(int pAccountID, int pReservationID)
    {
      return await GetTaxInfoForAccountOrContactOrReservation(pAccountID, -1, pReservationID);
    }

    /// <summary>
    /// Gets the tax info based on a given account ID, contact ID or reservation ID.<para/>
    /// For account IDs it looks up the account.<para/>
    /// For contact IDs it looks up the contact.<para/>
    /// For reservations it first checks the other account ID, and then the main contact.
    /// For POS tab checks the buyer invoice type of the POS tab and applies the tax info accordingly.
    /// </summary>
    /// <param name="pAccountID">The account ID</param>
    /// <param name="pContactID">The contact ID</param>
    /// <param name="pPosTabID">The POS tab ID</param>
    /// <param name="pReservationID">The reservation ID</param>
    /// <returns>Returns the tax info if there is one, otherwise an empty tax info.</returns>
    public static async Task<TaxInfo> GetTaxInfoForAccountOrContactOrReservation(int pAccountID, int pContactID, int pReservationID, int pPosTabID = -1)
    {
      // Stays default, with mTaxID 0, when the ESD device is not Malawi, when the source is
      // neither Relief nor Export, or when no ID is positive. Only the first positive ID, in the
      // order POS tab, account, contact, reservation, is looked at. A missing POS tab is ignored,
      // but a missing account, contact, reservation or main contact throws. A Relief or Export
      // type with no matching cached tax also throws.
      var malawiESDTaxInfo = default(TaxInfo);

      if (GarletorCache.Interfaces.ESDDeviceID == (int)ESDProvider.ASD_Malawi)
      {
        var isRelief = false;
        var isExport = false;
        if (pPosTabID > 0)
        {
          // POS Tab
          var tab = await SdhPosTab.Load(pPosTabID);
          if (tab != null && tab.PosTabID > 0)
          {
            isRelief = tab.BuyerInvoiceType == (int)BuyerInvoiceType.Relief;
            isExport = tab.BuyerInvoiceType == (int)BuyerInvoiceType.Export;
          }
        }
        else if (pAccountID > 0)
        {
          // Account
          var account = await GarletorAccount.Load(pAccountID);
          if (account == null || account.AccountID <= 0)
            throw new Exception($"Could not load account with id {pAccountID}");

          isRelief = account.BuyerInvoiceType == (int)BuyerInvoiceType.Relief;
          isExport = account.BuyerInvoiceType == (int)BuyerInvoiceType.Export;
        }
        else if (pContactID > 0)
        {
          // Contact
          var contact = await SdlContact.Load(pContactID);
          if (contact == null || contact.ContactID <= 0)
            throw new Exception($"Could not load contact with id {pContactID}");

          isRelief = contact.BuyerInvoiceType == (int)BuyerInvoiceType.Relief;
          isExport = contact.BuyerInvoiceType == (int)BuyerInvoiceType.Export;
        }
        else if (pReservationID > 0)
        {
          // Reservation
          var reservation = await SdhReservation.Load(pReservationID);
          if (reservation == null || reservation.ReservationID <= 0)
            throw new Exception($"Could not load reservation with id {pReservationID}");

          // The reservation's other account takes priority over its main contact; with neither,
          // the tax stays default.
          if (reservation.OtherAccID > 0)
          {
            // Other account
            var account = await GarletorAccount.Load(reservation.OtherAccID);
            if (account == null || account.AccountID <= 0)
              throw new Exception($"Could not load account with id {reservation.OtherAccID}");

            isRelief = account.BuyerInvoiceType == (int)BuyerInvoiceType.Relief;
            isExport = account.BuyerInvoiceType == (int)BuyerInvoiceType.Export;
          }
          else if (reservation.ContactID > 0)
          {
            // Main contact
            var mainContact = SdhReservation.GetMainContact(reservation);
            if (mainContact == null)
              throw new Exception($"Could not load main contact for reservation with id {reservation.ReservationID}");

            isRelief = mainContact.BuyerInvoiceType == (int)BuyerInvoiceType.Relief;
            isExport = mainContact.BuyerInvoiceType == (int)BuyerInvoiceType.Export;
          }
        }

        if (isRelief)
        {
          malawiESDTaxInfo = GarletorCache.Taxes.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "E");

          if (malawiESDTaxInfo.mTaxID <= 0)
            throw new Exception("Could not find 'Exempt' tax type when attempting to generate transactions.");
        }
        else if (isExport)
        {
          malawiESDTaxInfo = GarletorCache.Taxes.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "B");

          if (malawiESDTaxInfo.mTaxID <= 0)
            throw new Exception("Could not find 'Zero-rated' tax type when attempting to generate transactions.");
        }
      }

      return malawiESDTaxInfo;
    }

    /// <summary>
    /// Memoises the lookup in a caller-owned dictionary keyed by all four IDs; for example, account
    /// 12, contact -1, reservation 0 and tab -1 give "12_-1_0_-1". Default results are cached too,
    /// while a call that throws caches nothing.
    /// </summary>
    public static async Task<TaxInfo> GetTaxInfoForAccountOrContactOrReservationCached(Dictionary<string, TaxInfo> pCache, int pAccountID, int pContactID, int pReservationID, int pPosTabID = -1)
    {
      var cacheKey = $"{pAccountID}_{pContactID}_{pReservationID}_{pPosTabID}";
      if (pCache.TryGetValue(cacheKey, out var cached))
        return cached;

      var result = await GetTaxInfoForAccountOrContactOrReservation(pAccountID, pContactID, pReservationID, pPosTabID);
      pCache[cacheKey] = result;
      return result;
    }

    /// <summary>
    /// Gives the buyer invoice type that decides whether levies are suppressed. Unlike the tax
    /// lookup, it never throws: missing records and exceptions both give Invoice, and exceptions
    /// are logged. Outside Malawi it returns Invoice at once.
    /// </summary>
    public static async Task<BuyerInvoiceType> ResolveBuyerInvoiceType(int pAccountID, int pContactID, int pReservationID, int pPosTabID = -1)
    {
      if (GarletorCache.Interfaces.ESDDeviceID != (int)ESDProvider.ASD_Malawi)
        return BuyerInvoiceType.Invoice; // Not Malawi ESD, no levy suppression needed

      try
      {
        // POS Tab level override — takes priority because the folio invoice type
        // is the explicit determinant for the buyer invoice type when POS Tab ID is present.
        if (pPosTabID > 0)
        {
          var tab = await SdhPosTab.Load(pPosTabID);
          if (tab != null && tab.PosTabID > 0)
          {
            var tabType = (BuyerInvoiceType)tab.BuyerInvoiceType;
            // The tab only wins when it is Relief or Export. A tab of any other type falls through
            // to the account, contact and reservation checks, which return the buyer type as
            // stored.
            if (ShouldSuppressLevies(tabType))
              return tabType;
          }
        }

        if (pAccountID > 0)
        {
          var account = await GarletorAccount.Load(pAccountID);
          return account != null && account.AccountID > 0 ? (BuyerInvoiceType)account.BuyerInvoiceType : BuyerInvoiceType.Invoice;
        }
        else if (pContactID > 0)
        {
          var contact = await SdlContact.Load(pContactID);
          return contact != null && contact.ContactID > 0 ? (BuyerInvoiceType)contact.BuyerInvoiceType : BuyerInvoiceType.Invoice;
        }
        else if (pReservationID > 0)
        {
          var reservation = await SdhReservation.Load(pReservationID);
          if (reservation == null || reservation.ReservationID <= 0)
            return BuyerInvoiceType.Invoice;

          if (reservation.OtherAccID > 0)
          {
            var account = await GarletorAccount.Load(reservation.OtherAccID);
            return account != null && account.AccountID > 0 ? (BuyerInvoiceType)account.BuyerInvoiceType : BuyerInvoiceType.Invoice;
          }
          else if (reservation.ContactID > 0)
          {
            var mainContact = SdhReservation.GetMainContact(reservation);
            return mainContact != null && mainContact.ContactID > 0 ? (BuyerInvoiceType)mainContact.BuyerInvoiceType : BuyerInvoiceType.Invoice;
          }
        }
      }
      catch (Exception ex)
      {
        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,
          LordaliaLogType.HotelSoft_ErrorLog,
          $"Could not resolve buyer invoice type for levy suppression (Account={pAccountID}, Contact={pContactID}, Reservation={pReservationID}): {ex.Message}");
      }

      return BuyerInvoiceType.Invoice; // Default — no suppression needed
    }

    public static bool ShouldSuppressLevies(BuyerInvoiceType pBuyerInvoiceType)
    {
      return pBuyerInvoiceType == BuyerInvoiceType.Relief || pBuyerInvoiceType == BuyerInvoiceType.Export;
    }

    /// <summary>
    /// Uses the same keying as GetTaxInfoForAccountOrContactOrReservationCached; the Invoice
    /// default is cached like any other result.
    /// </summary>
    public static async Task<BuyerInvoiceType> ResolveBuyerInvoiceTypeCached(Dictionary<string, BuyerInvoiceType> pCache, int pAccountID, int pContactID, int pReservationID, int pPosTabID = -1)
    {
      var cacheKey = $"{pAccountID}_{pContactID}_{pReservationID}_{pPosTabID}";
      if (pCache.TryGetValue(cacheKey, out var cached))
        return cached;

      var result = await ResolveBuyerInvoiceType(pAccountID, pContactID, pReservationID, pPosTabID);
      pCache[cacheKey] = result;
      return result;
    }

    /// <summary>
    /// Takes the current Tax1 out of Amount and applies the new rate on top of that net value, so
    /// Amount changes, unlike in ApplyTaxOverride. Example: Amount 116 with Tax1 16 gives base 100;
    /// at 0%, Tax1 is 0 and Amount is 100, and at 16.5%, Tax1 is 16.5 and Amount is 116.5. No
    /// mTaxID check is made, so a default TaxInfo is written as it is.
    /// </summary>
    public static void ApplyTaxToTransaction(SdhTransactionModel pTransaction, TaxInfo pTaxInfo)
    {
      // Strip previous tax to get the base amount
      var baseAmount = pTransaction.Amount - pTransaction.Tax1;

      pTransaction.Tax1ID = pTaxInfo.mTaxID;
      pTransaction.Tax1Perc = pTaxInfo.mPercentage;
      pTransaction.TaxLabel = pTaxInfo.mESDTaxCategoryCode;

      // Apply tax directly on the base amount — no limit check or warning.
      pTransaction.Tax1 = baseAmount * ((decimal)pTaxInfo.mPercentage / 100m);
      pTransaction.Amount = baseAmount + pTransaction.Tax1;
    }
  }
}
