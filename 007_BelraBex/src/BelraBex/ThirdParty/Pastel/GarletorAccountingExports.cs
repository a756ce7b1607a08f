/*
 * Turns the payment-like line items of one accounting export into JSON payment records and, when
 * asked to post, sends them to an accounting service. PaymentsNew splits the line items into
 * payments, supplier payments, retained credits, gratuities, commissions and refunds, and matches
 * each item to a mapping by GL code and transaction type. For each matched item it builds a
 * JObject with the bank account, references, customer or debtor fields and any existing external
 * ID. It keeps the record only when posting is off, the venue's accounting system is not the one
 * it checks for, or no existing ID was found. In a final pass it posts each kept record that has
 * no ID yet and links the returned ID back to every transaction the record covers. All venue
 * settings come from GarletorCache.ActiveVenue, and the objClass and paymentID variables are
 * reused from one section to the next.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.CSharp.RuntimeBinder;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ionic.Zip;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;               
using System.Linq;
using System.Collections.Generic;

namespace BelraBex
{
  public partial class SdlAccountingExports
  {


    /// <summary>
    /// Returns a tuple of success, the records built and a message. pDoPost defaults to true; with
    /// false the method only builds records and sends nothing. The caller's pObjList is replaced
    /// with a new list straight away, so the records are only available through the returned tuple.
    /// </summary>
    public static async Task<(bool,List<JObject>, string)> PaymentsNew(AccountingPostData pData, List<PastelMapping> pMappings, List<JObject> pObjList, bool pDoPost = true)
    {
      // Holds the payment or expense type of the current mapping. Each section reassigns it before
      // use, so no value carries over between line items.
      int paymentID = -1;
      string message = "";
      JObject objClass = new JObject();
      pObjList = new List<JObject>();
      // When the venue excludes payments, the method returns false with an empty list and an empty
      // message, and builds nothing.
      if (GarletorCache.ActiveVenue.PastelExcludePayments)
      {
        return (false, pObjList, message);
      }
      

      try
      {


        // Line items are split by TransType, and items of any other type are ignored. Each list
        // below is worked through by its own loop, in the order payments, supplier payments,
        // retained credits, gratuities, commissions, refunds.
        var listPayments = pData.LineItems.Where(_ => _.TransType == (int)TransactionTypes.Payment).ToList();
        var listSupPayments = pData.LineItems.Where(_ => _.TransType == (int)TransactionTypes.PaymentSupplier).ToList();
        var listRefunds = pData.LineItems.Where(_ => _.TransType == (int)TransactionTypes.Refund).ToList();
        // Retained credits are dropped entirely when the venue uses Pastel or Xero, so their loop
        // runs zero times for those systems.
        var listRetCredits = (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel || GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Xero) ? new List<AccountingLineItem>() : pData.LineItems.Where(_ => _.TransType == (int)TransactionTypes.RetainedCredit).ToList();
        var listGrats = pData.LineItems.Where(_ => _.TransType == (int)TransactionTypes.Gratuity).ToList();
        var listComms = pData.LineItems.Where(_ => _.TransType == (int)TransactionTypes.Commission).ToList();
        // These mapping lists supply fallback bank accounts. Only the first entry of each is ever
        // read; when a list is empty the record gets -1 and Guid.Empty instead.
        var listCash = pMappings.Where(_ => _.PaymentTypeID == (int)Infrastructure.Common.Enums.PaymentTypes.Cash).ToList();
        var listCreditCard = pMappings.Where(_ => _.PaymentTypeID == (int)Infrastructure.Common.Enums.PaymentTypes.CreditCard).ToList();
        var listBankTransfer = pMappings.Where(_ => _.PaymentTypeID == (int)Infrastructure.Common.Enums.PaymentTypes.EFT).ToList();
        var listCommissionsPaid = pMappings.Where(_ => _.PaymentTypeID == (int)Infrastructure.Common.Enums.PaymentTypes.CommissionsPaid).ToList();
       
      
        
        for (int i = 0; i < listPayments.Count; i++)
        {
          // A line item counts only if some mapping matches both its GL code and its transaction
          // type, and the first match wins. Items with no match are skipped without any message.
          var tmp = pMappings.Where(_ => _.GLAccount == listPayments[i].GLCode && _.TranType == listPayments[i].TransType).ToList();

          // ToList never returns null, so the Count test is the check that decides.
          if (tmp != null && tmp.Count > 0)
          {
            paymentID = tmp[0].PaymentTypeID;

            #region Payments
            objClass = new JObject();
            objClass["TransactionIDs"] = ConvertJsonToString(listPayments[i].TransIds.Select(_ => _.TransactionID).ToList());
            objClass["PostSupplierPayment"] = false;

            // The bank account is chosen in priority order: a payout uses the first cash mapping,
            // otherwise a mapping with a refund bank control uses the account of the mapping whose
            // PaymentTypeID equals that control, and otherwise the matched mapping's own account
            // is used.
            if (listPayments[i].IsPaymentMade)
            {
              objClass["BankAccountId"] = listCash != null && listCash.Count > 0 ? listCash[0].Pastel_InternalID : -1;
              objClass["BankAccountGuid"] = listCash != null && listCash.Count > 0 ? listCash[0].InternalGuid : Guid.Empty;
            }
            else if (tmp[0].RefundBankCtrlID > 0)
            {
              // A mapping with that PaymentTypeID has to exist. Find returns null when there is
              // none, the next line then throws, and the outer catch turns this into a failed
              // result.
              var refMap = pMappings.Find(_ => _.PaymentTypeID == tmp[0].RefundBankCtrlID);
              objClass["BankAccountId"] = refMap.Pastel_InternalID;
              objClass["BankAccountGuid"] = refMap.InternalGuid;
            }
            else
            {
              objClass["BankAccountId"] = tmp[0].Pastel_InternalID;
              objClass["BankAccountGuid"] = tmp[0].InternalGuid;
            }
            objClass["Reference"] = listPayments[i].GLDescription;
            objClass["Total"] = listPayments[i].Amount;
            objClass["Date"] = listPayments[i].DateCreated;
            // Payment, supplier payment, retained credit and refund records carry PaymentTypeID
            // and set ExpenseTypeID to -1. Gratuities and commissions do the reverse.
            objClass["PaymentTypeID"] = paymentID;
            objClass["ExpenseTypeID"] = -1;
            objClass["Discount"] = 0;
            objClass["Reconciled"] = false;
            objClass["InvoiceID"] = pData.ExportID;
            // This uses getInternalGuid, a separate method from getInternalGUID below, and keys it
            // on the export ID as a string.
            objClass["InvoiceGuid"] = await getInternalGuid(pData.ExportID.ToString(), "InvoiceID");
            
            // GL CODE
            objClass["GLCode"] = listPayments[i].GLCode;
            // A JValue made from a null string prints as empty, so both null and empty GL codes
            // end up as "Undefined".
            if (string.IsNullOrEmpty(objClass["GLCode"].ToString()))
            {
              objClass["GLCode"] = "Undefined";
            }

            objClass["GLDesc"] = listPayments[i].GLDescription;
            if (string.IsNullOrEmpty(objClass["GLDesc"].ToString()))
            {
              objClass["GLDesc"] = "Undefined";
            }

            // A record counts as a reversal only when it covers exactly one transaction and that
            // transaction is flagged. Grouped line items are never treated as reversals.
            var isReversal = listPayments[i].TransIds.Count == 1 && listPayments[i].TransIds[0].IsReversal;

            // Description copies GLDesc after the "Undefined" fallback, so it is never empty.
            objClass["Description"] = objClass["GLDesc"];
            // With GLDesc "Sales" and a single transaction 1234 this gives "Sales - 1234". With
            // several transactions and export ID 77 it gives "Sales S-INV-77".
            objClass["LineItemXeroRef"] = listPayments[i].TransIds.Count == 1 ? objClass["GLDesc"].ToString() + " - " + listPayments[i].TransIds[0].TransactionID : objClass["GLDesc"]?.ToString() + " S-INV-" + pData.ExportID;
            objClass["Comments"] = listPayments[i].Debtor;
            // A reversal takes the deposit flag of the transaction it reverses, not the flag on
            // the line item.
            objClass["IsDeposit"] = (isReversal ? listPayments[i].TransIds[0].OrigTranIsDeposit : listPayments[i].IsDepositPayment);
            objClass["IsPayOut"] = listPayments[i].IsPaymentMade;
            string reftmp = objClass["GLDesc"].ToString();
            // Deposit is checked before payout, so an item that is both gets only " (Deposit)".
            // For example, "Sales" on export 77 becomes "Sales (Deposit) - 77".
            if (listPayments[i].IsDepositPayment)
            {
              reftmp += " (Deposit)";
            }
            else if (listPayments[i].IsPaymentMade)
            {
              reftmp += " (PayOut)";
            }
            objClass["XeroReference"] = reftmp + " - " + pData.ExportID;
            // The payment method starts as Cash and is replaced only when paymentID equals one of
            // the types listed below. Any type not listed stays Cash.
            var tmpPayMethod = PaymentMethods.Cash;
            if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.CreditCardReport)
            { 
              tmpPayMethod = PaymentMethods.EFT;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.CashReport)
            {
              tmpPayMethod = PaymentMethods.Cash;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.ChequeReport)
            {
              tmpPayMethod = PaymentMethods.Cheque;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.CreditCard)
            {
              tmpPayMethod = PaymentMethods.CreditCard;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.CreditCardReport2)
            {
              tmpPayMethod = PaymentMethods.CreditCard;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.RoomChargeReport)
            {
              tmpPayMethod = PaymentMethods.Cash;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.RoomCharge)
            {
              tmpPayMethod = PaymentMethods.Cheque;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.ChequebReport)
            {
              tmpPayMethod = PaymentMethods.CreditCard;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.EFTReport)
            {
              tmpPayMethod = PaymentMethods.EFT;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.CreditCard1)
            {
              tmpPayMethod = PaymentMethods.CreditCard;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.EFT)
            {
              tmpPayMethod = PaymentMethods.EFT;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.Cheque)
            {
              tmpPayMethod = PaymentMethods.Cheque;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.BankTransfer)
            {
              tmpPayMethod = PaymentMethods.EFT;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.CashDrawerFloat)
            {
              tmpPayMethod = PaymentMethods.Cash;
            }
            objClass["PaymentMethod"] = (int)tmpPayMethod;
            // Deposit payments go to the venue's deposit customer and all other payments to the
            // guest control customer, whatever the accounting system.
            objClass["CustomerId"] = (listPayments[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelDepositID : GarletorCache.ActiveVenue.PastelGuestControlID);

            // Only Pastel sends deposits to the deposit GL code. Every other system always uses
            // the debtor control account.
            if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
            {
              objClass["Debtor"] = listPayments[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelGLDepositCode : GarletorCache.ActiveVenue.PastelDebtorControlAccount;
            }
            else
            {
              objClass["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
            }

            objClass["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
            objClass["DepositAccount"] = GarletorCache.ActiveVenue.PastelGLDepositCode;

            // getSageID looks up an ID already recorded for these transactions within this export.
            // A value of zero or less means no record exists yet, and the posting pass relies on
            // that.
            long pastelID = await getSageID(listPayments[i].TransIds.Select(_ => _.TransactionID).ToList(),
              "TransactionID", pData.ExportID);
            objClass["ID"] = pastelID;

            // The record is kept when posting is off, when the venue is not on Pastel, or when no
            // existing ID was found. A Pastel record that already has an ID is dropped, so it is
            // neither returned nor posted again.
            if (pDoPost == false || GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystems.Pastel ||
                pastelID <= 0)
            {
              // In this section InternalGuid and the reversal fields are filled in only for kept
              // records. The other sections set InternalGuid before their keep check.
              objClass["InternalGuid"] = await getInternalGUID(
                listPayments[i].TransIds.Select(_ => _.TransactionID).ToList(), "TransactionID", pData.ExportID);
              objClass["IsReversal"] = isReversal;
              if (isReversal)
              {
                // The reversal lookup passes the original transaction's OrigTranReconID where the
                // other lookups pass the current export ID.
                objClass["ReversalPayID"] = await getInternalGUID(
                  listPayments[i].TransIds.Select(_ => _.TransactionID).ToList(), "TransactionID", listPayments[i].TransIds[0].OrigTranReconID);
              }

              // save object
              pObjList.Add(objClass);

            }




            #endregion
          }

        }

        #region Supplier Payments

        // for Supplier payments need to create a new supplier and create a supplier payment
        JObject supplier = new JObject();


        // create a supplier to be used for all the payments
        if (!GarletorCache.ListIsNullOrEmpty(listSupPayments))
        {
          (bool success, JObject supOutput, string supErrorMsg) =
            await miscSupplier((GarletorCache.ActiveVenue.PastelPayoutSuppAccountID <= 0), pData.ExportID);
          // miscSupplier runs once, before the loop, and its output is shared by every supplier
          // payment record. Its error text becomes the running message, which is returned even on
          // overall success unless a later failure replaces it. Its success value is not read
          // here.
          supplier = supOutput;
          message = supErrorMsg;
        }

        // Supplier payments always take their bank account straight from the matched mapping. They
        // ignore the cash, payout and refund-control rules used for payments.
        for (int i = 0; i < listSupPayments.Count; i++)
        {
          var tmp = pMappings.Where(_ => _.GLAccount == listSupPayments[i].GLCode && _.TranType == listSupPayments[i].TransType).ToList();

          if (tmp != null && tmp.Count > 0)
          {
            paymentID = tmp[0].PaymentTypeID;

            #region SupplierPayments
            objClass = new JObject();
            objClass["TransactionIDs"] = ConvertJsonToString(listSupPayments[i].TransIds.Select(_ => _.TransactionID).ToList());
            objClass["PostSupplierPayment"] = true;
            // Every supplier payment uses the single payout supplier account configured for the
            // venue.
            objClass["SupplierId"] = GarletorCache.ActiveVenue.PastelPayoutSuppAccountID;
            objClass["BankAccountId"] = tmp[0].Pastel_InternalID;
            objClass["BankAccountGuid"] = tmp[0].InternalGuid;
            objClass["Reference"] = listSupPayments[i].GLDescription;

            objClass["Total"] = listSupPayments[i].Amount;
            objClass["Date"] = listSupPayments[i].DateCreated;
            objClass["PaymentTypeID"] = paymentID;
            objClass["ExpenseTypeID"] = -1;
            objClass["Discount"] = 0;
            objClass["Reconciled"] = false;
            objClass["InvoiceID"] = pData.ExportID;
            objClass["InvoiceGuid"] = await getInternalGuid(pData.ExportID.ToString(), "InvoiceID");

            objClass["IsDeposit"] = false; // Payments to Suppliers can NEVER be deposits
            objClass["IsPayOut"] = false; // Payments to Suppliers can NEVER be payouts

            // GL CODE
            objClass["GLCode"] = listSupPayments[i].GLCode;
            if (string.IsNullOrEmpty(objClass["GLCode"].ToString()))
            {
              objClass["GLCode"] = "Undefined";
            }

            objClass["GLDesc"] = listSupPayments[i].GLDescription;
            if (string.IsNullOrEmpty(objClass["GLDesc"].ToString()))
            {
              objClass["GLDesc"] = "Undefined";
            }

            objClass["Description"] = objClass["GLDesc"];
            objClass["Comments"] = listSupPayments[i].Debtor;
            string reftmp = objClass["GLDesc"].ToString();
            if (listSupPayments[i].IsDepositPayment)
            {
              reftmp += " (Deposit)";
            }
            else if (listSupPayments[i].IsPaymentMade)
            {
              reftmp += " (PayOut)";
            }
            objClass["XeroReference"] = reftmp + " - " + pData.ExportID;
            objClass["LineItemXeroRef"] = listSupPayments[i].TransIds.Count == 1
              ? objClass["GLDesc"].ToString() + " - " + listSupPayments[i].TransIds[0].TransactionID
              : objClass["GLDesc"]?.ToString() + " S-INV-" + pData.ExportID;
            var tmpPayMethod = PaymentMethods.Cash;
            objClass["PaymentMethod"] = (int)tmpPayMethod; // Payments to Suppliers are always cash
            objClass["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID; // Payments to Suppliers need atleast someone that paid it - this should be there else we are in trouble

            objClass["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;

            objClass["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;

            // Unlike the payments section, InternalGuid is set here before the keep check, so it
            // is also looked up for records that are then dropped.
            long pastelID = await getSageID(listSupPayments[i].TransIds.Select(_ => _.TransactionID).ToList(),
              "TransactionID", pData.ExportID);
            objClass["ID"] = pastelID;
            objClass["InternalGuid"] = await getInternalGUID(
              listSupPayments[i].TransIds.Select(_ => _.TransactionID).ToList(), "TransactionID", pData.ExportID);

            // This check uses the literal 1, where the payments section compares against the
            // Pastel enum value.
            if (pDoPost == false || GarletorCache.ActiveVenue.AccountingSystem != 1 || pastelID <= 0)
            {
              // The embedded bank account is built from the record's GL code and description.
              // Name, XeroCode and BankName all carry the GL code, and the ID comes from the
              // matched mapping.
              JObject tmpBankAcc = new JObject();
              tmpBankAcc["Name"] = objClass["GLCode"];
              tmpBankAcc["XeroCode"] = tmpBankAcc["Name"];
              tmpBankAcc["Description"] = objClass["GLDesc"];
              tmpBankAcc["BankName"] = tmpBankAcc["Name"];
              tmpBankAcc["Active"] = true;
              tmpBankAcc["Default"] = false;
              tmpBankAcc["ID"] = tmp[0].Pastel_InternalID;
              objClass["BankAccount"] = tmpBankAcc;
              // Every kept supplier payment embeds the same supplier JObject instance returned by
              // miscSupplier.
              objClass["Supplier"] = supplier;

              // save object
              pObjList.Add(objClass);
            }
            #endregion
          }
        }
        
        #endregion
        #region Retained Credits

        // This loop can run only for accounting systems other than Pastel and Xero, because the
        // list was left empty for those two.
        for (int i = 0; i < listRetCredits.Count; i++)
        {

          var tmp = pMappings.Where(_ => _.GLAccount == listRetCredits[i].GLCode && _.TranType == listRetCredits[i].TransType).ToList();

          if (tmp != null && tmp.Count > 0)
          {
            paymentID = tmp[0].PaymentTypeID;

            #region Payments
            objClass = new JObject();
            objClass["TransactionIDs"] = ConvertJsonToString(listRetCredits[i].TransIds.Select(_ => _.TransactionID).ToList());
            objClass["PostSupplierPayment"] = false;

            // The first cash mapping is the default bank account. It is replaced below when the
            // payment type selects credit card or bank transfer.
            objClass["BankAccountId"] = (listCash != null && listCash.Count > 0 ? listCash[0].Pastel_InternalID : -1);
            objClass["BankAccountGuid"] = (listCash != null && listCash.Count > 0 ? listCash[0].InternalGuid : Guid.Empty);
            objClass["Reference"] = listRetCredits[i].GLDescription;
            objClass["Total"] = listRetCredits[i].Amount;
            // When EffectiveDate holds the minimum date value, the export date is used instead.
            objClass["Date"] = isDateMinValue(listRetCredits[i].EffectiveDate) ? pData.ExportDate : listRetCredits[i].EffectiveDate;
            objClass["PaymentTypeID"] = paymentID;
            objClass["ExpenseTypeID"] = -1;
            objClass["Discount"] = 0;
            objClass["Reconciled"] = false;
            // Unlike payments and supplier payments, retained credit records get no InvoiceGuid.
            objClass["InvoiceID"] = pData.ExportID;

            objClass["IsDeposit"] = listRetCredits[i].IsDepositPayment;
            objClass["IsPayOut"] = false; // Payout should be false
            objClass["IsRefund"] = false; // This cannot be a refund  

            // GL CODE
            objClass["GLCode"] = listRetCredits[i].GLCode;
            if (string.IsNullOrEmpty(objClass["GLCode"].ToString()))
            {
              objClass["GLCode"] = "Undefined";
            }

            objClass["GLDesc"] = listRetCredits[i].GLDescription;
            if (string.IsNullOrEmpty(objClass["GLDesc"].ToString()))
            {
              objClass["GLDesc"] = "Undefined";
            }

            objClass["Description"] = objClass["GLDesc"];
            objClass["Comments"] = listRetCredits[i].Debtor;
            string reftmp = objClass["GLDesc"].ToString();
            if (listRetCredits[i].IsDepositPayment)
            {
              reftmp += " (Deposit)";
            }
            else if (listRetCredits[i].IsPaymentMade)
            {
              reftmp += " (PayOut)";
            }
            objClass["XeroReference"] = reftmp + " - " + pData.ExportID;
            objClass["LineItemXeroRef"] = listRetCredits[i].TransIds.Count == 1
              ? objClass["GLDesc"].ToString() + " - " + listRetCredits[i].TransIds[0].TransactionID
              : objClass["GLDesc"]?.ToString() + " S-INV-" + pData.ExportID;
            var tmpPayMethod = PaymentMethods.Cash;
            // RetainedCredits2 switches the record to the first credit card mapping and
            // RetainedCredits3 to the first EFT mapping. Both also change the payment method, and
            // any other type keeps cash for both.
            if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.RetainedCredits2)
            {
              objClass["BankAccountId"] = (listCreditCard != null && listCreditCard.Count > 0 ? listCreditCard[0].Pastel_InternalID : -1);
              objClass["BankAccountGuid"] = (listCreditCard != null && listCreditCard.Count > 0 ? listCreditCard[0].InternalGuid : Guid.Empty);

              tmpPayMethod = PaymentMethods.CreditCard;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.RetainedCredits3)
            {
              objClass["BankAccountId"] = (listBankTransfer!=null && listBankTransfer.Count>0 ? listBankTransfer[0].Pastel_InternalID : -1);
              objClass["BankAccountGuid"] = (listBankTransfer != null && listBankTransfer.Count > 0 ? listBankTransfer[0].InternalGuid : Guid.Empty);
              tmpPayMethod = PaymentMethods.EFT;
            }
            objClass["PaymentMethod"] = (int)tmpPayMethod;
            // Retained credits always use the guest control customer, even when the item is a
            // deposit. Only Debtor below follows the deposit flag.
            objClass["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;

            if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
            {
              objClass["Debtor"] = listRetCredits[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelGLDepositCode : GarletorCache.ActiveVenue.PastelDebtorControlAccount;
            }
            else
            {
              objClass["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
            }

            objClass["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
            objClass["DepositAccount"] = GarletorCache.ActiveVenue.PastelGLDepositCode;

            long pastelID = await getSageID(listRetCredits[i].TransIds.Select(_ => _.TransactionID).ToList(),
              "TransactionID", pData.ExportID);
            objClass["ID"] = pastelID;
            objClass["InternalGuid"] = await getInternalGUID(
              listRetCredits[i].TransIds.Select(_ => _.TransactionID).ToList(), "TransactionID", pData.ExportID);

            if (pDoPost == false || GarletorCache.ActiveVenue.AccountingSystem != 1 || pastelID <= 0)
            {
              // save object
              pObjList.Add(objClass);
            }



            #endregion
          }
          
        }

        #endregion
        #region Gratuities

        // Gratuities are classed by the mapping's ExpenseTypeID rather than its PaymentTypeID.
        for (int i = 0; i < listGrats.Count; i++)
        {
          var tmp = pMappings.Where(_ => _.GLAccount == listGrats[i].GLCode && _.TranType == listGrats[i].TransType).ToList();

          if (tmp != null && tmp.Count > 0)
          {

            #region Payments
            objClass = new JObject();
            objClass["TransactionIDs"] = ConvertJsonToString(listGrats[i].TransIds.Select(_ => _.TransactionID).ToList());
            objClass["PostSupplierPayment"] = false;
            objClass["Reference"] = listGrats[i].GLDescription;
            objClass["Total"] = listGrats[i].Amount;
            objClass["Date"] = listGrats[i].DateCreated;
            // paymentID now holds an expense type ID, and the tests below compare that number
            // against the GratuitiesPaid2 and GratuitiesPaid3 payment type values.
            paymentID = tmp[0].ExpenseTypeID;
            objClass["PaymentTypeID"] = -1;
            objClass["ExpenseTypeID"] = paymentID;
            objClass["Discount"] = 0;
            objClass["Reconciled"] = false;
            objClass["InvoiceID"] = pData.ExportID;

            objClass["IsDeposit"] = listGrats[i].IsDepositPayment;
            objClass["IsPayOut"] = false;

            // The first cash mapping is the default account. It is switched to the credit card or
            // EFT mapping below when the expense type matches.
            objClass["BankAccountId"] = (listCash != null && listCash.Count > 0 ? listCash[0].Pastel_InternalID : -1);
            objClass["BankAccountGuid"] = (listCash != null && listCash.Count > 0 ? listCash[0].InternalGuid : Guid.Empty);

            // GL CODE
            objClass["GLCode"] = listGrats[i].GLCode;
            if (string.IsNullOrEmpty(objClass["GLCode"].ToString()))
            {
              objClass["GLCode"] = "Undefined";
            }

            objClass["GLDesc"] = listGrats[i].GLDescription;
            if (string.IsNullOrEmpty(objClass["GLDesc"].ToString()))
            {
              objClass["GLDesc"] = "Undefined";
            }

            objClass["Description"] = objClass["GLDesc"];
            objClass["Comments"] = listGrats[i].Debtor;
            string reftmp = objClass["GLDesc"].ToString();
            if (listGrats[i].IsDepositPayment)
            {
              reftmp += " (Deposit)";
            }
            else if (listGrats[i].IsPaymentMade)
            {
              reftmp += " (PayOut)";
            }
            objClass["XeroReference"] = reftmp + " - " + pData.ExportID;
            objClass["LineItemXeroRef"] = listGrats[i].TransIds.Count == 1
              ? objClass["GLDesc"].ToString() + " - " + listGrats[i].TransIds[0].TransactionID
              : objClass["GLDesc"]?.ToString() + " S-INV-" + pData.ExportID;
            var tmpPayMethod = PaymentMethods.Cash;
            if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.GratuitiesPaid2)
            {
              objClass["BankAccountId"] = (listCreditCard != null && listCreditCard.Count > 0 ? listCreditCard[0].Pastel_InternalID : -1);
              objClass["BankAccountGuid"] = (listCreditCard != null && listCreditCard.Count > 0 ? listCreditCard[0].InternalGuid : Guid.Empty);
              tmpPayMethod = PaymentMethods.CreditCard;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.GratuitiesPaid3)
            {
              objClass["BankAccountId"] = (listBankTransfer != null && listBankTransfer.Count > 0 ? listBankTransfer[0].Pastel_InternalID : -1);
              objClass["BankAccountGuid"] = (listBankTransfer != null && listBankTransfer.Count > 0 ? listBankTransfer[0].InternalGuid : Guid.Empty);
              tmpPayMethod = PaymentMethods.EFT;
            }
            objClass["PaymentMethod"] = (int)tmpPayMethod;
            objClass["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;
            if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
            {
              objClass["Debtor"] = listGrats[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelGLDepositCode : GarletorCache.ActiveVenue.PastelDebtorControlAccount;
            }
            else
            {
              objClass["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
            }

            objClass["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
            objClass["DepositAccount"] = GarletorCache.ActiveVenue.PastelGLDepositCode;

            long pastelID = await getSageID(listGrats[i].TransIds.Select(_ => _.TransactionID).ToList(),
              "TransactionID", pData.ExportID);
            objClass["ID"] = pastelID;
            objClass["InternalGuid"] = await getInternalGUID(listGrats[i].TransIds.Select(_ => _.TransactionID).ToList(),
              "TransactionID", pData.ExportID);



            if (pDoPost == false || GarletorCache.ActiveVenue.AccountingSystem != 1 || pastelID <= 0)
            {
              // save object
              pObjList.Add(objClass);
            }

            #endregion

          }
        }

        #endregion
        #region Commissions

        // Commissions follow the same expense-type pattern as gratuities, except that they always
        // pay in cash from the commissions-paid account.
        for (int i = 0; i < listComms.Count; i++)
        {
          var tmp = pMappings.Where(_ => _.GLAccount == listComms[i].GLCode && _.TranType == listComms[i].TransType).ToList();

          if (tmp != null && tmp.Count > 0)
          {

            #region Payments
            objClass = new JObject();
            objClass["TransactionIDs"] = ConvertJsonToString(listComms[i].TransIds.Select(_ => _.TransactionID).ToList());
            objClass["PostSupplierPayment"] = false;
            objClass["Reference"] = listComms[i].GLDescription;
            objClass["Total"] = listComms[i].Amount;
            objClass["Date"] = listComms[i].DateCreated;
            paymentID = tmp[0].ExpenseTypeID;
            objClass["PaymentTypeID"] = -1;
            objClass["ExpenseTypeID"] = paymentID;
            objClass["Discount"] = 0;
            objClass["Reconciled"] = false;
            objClass["InvoiceID"] = pData.ExportID;

            objClass["IsDeposit"] = listComms[i].IsDepositPayment; ;
            objClass["IsPayOut"] = false; // Comms cannot be payouts

            // The bank account is the first CommissionsPaid mapping, or -1 and Guid.Empty when
            // there is none. The expense type never changes it.
            objClass["BankAccountId"] = (listCommissionsPaid != null && listCommissionsPaid.Count > 0 ? listCommissionsPaid[0].Pastel_InternalID : -1);
            objClass["BankAccountGuid"] = (listCommissionsPaid != null && listCommissionsPaid.Count > 0 ? listCommissionsPaid[0].InternalGuid : Guid.Empty);

            // GL CODE
            objClass["GLCode"] = listComms[i].GLCode;
            if (string.IsNullOrEmpty(objClass["GLCode"].ToString()))
            {
              objClass["GLCode"] = "Undefined";
            }

            objClass["GLDesc"] = listComms[i].GLDescription;
            if (string.IsNullOrEmpty(objClass["GLDesc"].ToString()))
            {
              objClass["GLDesc"] = "Undefined";
            }

            objClass["Description"] = objClass["GLDesc"];
            objClass["Comments"] = listComms[i].Debtor;
            string reftmp = objClass["GLDesc"].ToString();
            if (listComms[i].IsDepositPayment)
            {
              reftmp += " (Deposit)";
            }
            else if (listComms[i].IsPaymentMade)
            {
              reftmp += " (PayOut)";
            }
            objClass["XeroReference"] = reftmp + " - " + pData.ExportID;
            objClass["LineItemXeroRef"] = listComms[i].TransIds.Count == 1
              ? objClass["GLDesc"].ToString() + " - " + listComms[i].TransIds[0].TransactionID
              : objClass["GLDesc"]?.ToString() + " S-INV-" + pData.ExportID;


            objClass["PaymentMethod"] = (int)PaymentMethods.Cash;
            objClass["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;
            if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
            {
              objClass["Debtor"] = listComms[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelGLDepositCode : GarletorCache.ActiveVenue.PastelDebtorControlAccount;
            }
            else
            {
              objClass["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
            }

            objClass["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
            objClass["DepositAccount"] = GarletorCache.ActiveVenue.PastelGLDepositCode;

            long pastelID = await getSageID(listComms[i].TransIds.Select(_ => _.TransactionID).ToList(),
              "TransactionID", pData.ExportID);
            objClass["ID"] = pastelID;
            objClass["InternalGuid"] = await getInternalGUID(listComms[i].TransIds.Select(_ => _.TransactionID).ToList(),
              "TransactionID", pData.ExportID);

            if (pDoPost == false || GarletorCache.ActiveVenue.AccountingSystem != 1 || pastelID <= 0)
            {
              // save object
              pObjList.Add(objClass);
            }

            #endregion

          }
        }

        #endregion
        #region Refunds

        // In refunds the matched mapping only decides whether the item counts and supplies the
        // refund bank control. The payment type comes from the line item itself.
        for (int i = 0; i < listRefunds.Count; i++)
        {
          var tmp = pMappings.Where(_ => _.GLAccount == listRefunds[i].GLCode && _.TranType == listRefunds[i].TransType).ToList();

          if (tmp != null && tmp.Count > 0)
          {
            // paymentID is read from the refund line item, not from the mapping as in the payments
            // section.
            paymentID = listRefunds[i].PaymentTypeID;

            #region Payments
            objClass = new JObject();
            objClass["TransactionIDs"] = ConvertJsonToString(listRefunds[i].TransIds.Select(_ => _.TransactionID).ToList());
            objClass["PostSupplierPayment"] = false;
            // The first cash mapping is the default bank account. A refund bank control on the
            // mapping overrides it, and otherwise RefundsPaid2 or RefundsPaid3 select the credit
            // card or EFT account.
            objClass["BankAccountId"] = (listCash != null && listCash.Count > 0 ? listCash[0].Pastel_InternalID : -1);
            objClass["BankAccountGuid"] = (listCash != null && listCash.Count > 0 ? listCash[0].InternalGuid : Guid.Empty);

            if (tmp[0].RefundBankCtrlID > 0)
            {
              // As in the payments section, a mapping whose PaymentTypeID equals the control has
              // to exist, or the next line throws into the catch.
              var refMap = pMappings.Find(_ => _.PaymentTypeID == tmp[0].RefundBankCtrlID);
              objClass["BankAccountId"] = refMap.Pastel_InternalID;
              objClass["BankAccountGuid"] = refMap.InternalGuid;
            }
            else
            {
              if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.RefundsPaid2)
              {
                objClass["BankAccountId"] = (listCreditCard != null && listCreditCard.Count > 0 ? listCreditCard[0].Pastel_InternalID : -1);
                objClass["BankAccountGuid"] = (listCreditCard != null && listCreditCard.Count > 0 ? listCreditCard[0].InternalGuid : Guid.Empty);

              }
              else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.RefundsPaid3)
              {
                objClass["BankAccountId"] = (listBankTransfer != null && listBankTransfer.Count > 0 ? listBankTransfer[0].Pastel_InternalID : -1);
                objClass["BankAccountGuid"] = (listBankTransfer != null && listBankTransfer.Count > 0 ? listBankTransfer[0].InternalGuid : Guid.Empty);
              }
            }

            if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Xero)
            {
              // For Xero the reference adds a space, the effective date (or the export date when
              // the effective date is unset) and the transaction ID string with square brackets
              // turned into parentheses, with no space before them. A string "[5,6]" becomes
              // "(5,6)".
              objClass["Reference"] = listRefunds[i].GLDescription + " " + (isDateMinValue(listRefunds[i].EffectiveDate) ? pData.ExportDate : listRefunds[i].EffectiveDate).ToString() + objClass["TransactionIDs"].ToString().Replace('[', '(').Replace(']', ')');
            }
            else
            {
              objClass["Reference"] = listRefunds[i].GLDescription;
            }

            // This date falls back on DateCreated being unset, while the Xero reference above
            // falls back on EffectiveDate.
            objClass["Date"] = isDateMinValue(listRefunds[i].DateCreated) ? pData.ExportDate : listRefunds[i].DateCreated;
            // The amount is negated only when the venue posts refunds to the refund control and
            // uses Xero. An amount of 150 is then sent as -150, and as 150 in every other case.
            objClass["Total"] = GarletorCache.ActiveVenue.PostRefundsToRefundCtrl
              && GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Xero
              ? -listRefunds[i].Amount
              : listRefunds[i].Amount;
            objClass["PaymentTypeID"] = paymentID;
            objClass["ExpenseTypeID"] = -1;
            objClass["Discount"] = 0;
            objClass["Reconciled"] = false;
            objClass["InvoiceID"] = pData.ExportID;

            objClass["IsDeposit"] = listRefunds[i].IsDepositPayment;
            objClass["IsPayOut"] = false; // Refunds are not payouts
            objClass["IsRefund"] = true; // Refunds are refunds

            // GL CODE
            objClass["GLCode"] = listRefunds[i].GLCode;
            if (string.IsNullOrEmpty(objClass["GLCode"].ToString()))
            {
              objClass["GLCode"] = "Undefined";
            }

            objClass["GLDesc"] = listRefunds[i].GLDescription;
            if (string.IsNullOrEmpty(objClass["GLDesc"].ToString()))
            {
              objClass["GLDesc"] = "Undefined";
            }

            objClass["Description"] = objClass["GLDesc"];
            objClass["Comments"] = listRefunds[i].Debtor;
            string reftmp = objClass["GLDesc"].ToString();
            if (listRefunds[i].IsDepositPayment)
            {
              reftmp += " (Deposit)";
            }
            else if (listRefunds[i].IsPaymentMade)
            {
              reftmp += " (PayOut)";
            }
            objClass["XeroReference"] = reftmp + " - " + pData.ExportID;

            objClass["LineItemXeroRef"] = listRefunds[i].TransIds.Count == 1
              ? objClass["GLDesc"].ToString() + " - " + listRefunds[i].TransIds[0].TransactionID
              : objClass["GLDesc"]?.ToString() + " S-INV-" + pData.ExportID;

            // The payment method follows the same RefundsPaid2 and RefundsPaid3 split as the bank
            // account, even when a refund bank control supplied the account.
            var tmpPayMethod = PaymentMethods.Cash;
            if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.RefundsPaid2)
            {
              tmpPayMethod = PaymentMethods.CreditCard;
            }
            else if (paymentID == (int)Infrastructure.Common.Enums.PaymentTypes.RefundsPaid3)
            {
              tmpPayMethod = PaymentMethods.EFT;
            }

            objClass["PaymentMethod"] = (int)tmpPayMethod;
            objClass["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;

            // Only for Pastel does a deposit refund switch both the customer and the debtor to
            // their deposit values. Other systems keep the guest control customer set just above.
            if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
            {
              var isDep = listRefunds[i].IsDepositPayment;
              objClass["CustomerId"] = (isDep ? GarletorCache.ActiveVenue.PastelDepositID : GarletorCache.ActiveVenue.PastelGuestControlID);
              objClass["Debtor"] = (isDep ? GarletorCache.ActiveVenue.PastelGLDepositCode : GarletorCache.ActiveVenue.PastelDebtorControlAccount);
            }
            else
            {
              objClass["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
            }

            objClass["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
            objClass["DepositAccount"] = GarletorCache.ActiveVenue.PastelGLDepositCode;

            long pastelID = await getSageID(listRefunds[i].TransIds.Select(_ => _.TransactionID).ToList(),
              "TransactionID", pData.ExportID);
            objClass["ID"] = pastelID;
            objClass["InternalGuid"] = await getInternalGUID(listRefunds[i].TransIds.Select(_ => _.TransactionID).ToList(),
              "TransactionID", pData.ExportID);

            // Refund records also carry the IDs of the payments they refund, looked up from the
            // full transaction entries rather than only their IDs.
            objClass["RefundedPayIDs"] = await getRefundedPayments(listRefunds[i].TransIds, pData.ExportID);

            // This check uses the literal 1, as in the other sections after payments.
            if (pDoPost == false || GarletorCache.ActiveVenue.AccountingSystem != 1 || pastelID <= 0)
            {

              // save object
              pObjList.Add(objClass);
            }
            #endregion
          }
        }

        #endregion



        #region AddPaymentLink
        // Posting runs only when pDoPost is true and the venue is not on Xero. For Xero the
        // records are just returned.
        if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystems.Xero)
        {
          // The records are posted one at a time, in the order the sections above added them.
          foreach (JObject outPut in pObjList)
          {
            // Every section sets ID, so the cast always finds a value. Records that already have a
            // positive ID are skipped.
            if ((long)outPut["ID"] <= 0)
            {
              string responce = "";
              // The endpoint depends on PostSupplierPayment: supplier payment records go to
              // SupplierPayment/Save and all others to CustomerReceipt/Save.
              bool successt;
              (successt, responce) = await getWebResponse(
                (outPut["PostSupplierPayment"] != null && Convert.ToBoolean(outPut["PostSupplierPayment"])
                  ? "SupplierPayment/Save"
                  : "CustomerReceipt/Save"), outPut, responce, pData.ExportID, false);
              // The first failed post ends the method with that response as the message. Records
              // posted before it are not undone, and later records are not sent.
              if (!successt)
              {
                message = responce;
                return (false, pObjList, message);
              }
              else
              {
                // objClass is reused here to hold the parsed response, whose ID field is the
                // record ID returned by the service.
                objClass = JObject.Parse(responce);

                if (!outPut["TransactionIDs"].IsNullOrEmpty() && !string.IsNullOrEmpty(outPut["TransactionIDs"].ToString()))
                {
                  // This reverses the ConvertJsonToString call made when the record was built. A
                  // result that is not a JArray makes the cast throw into the catch.
                  JArray TransIDs = (JArray)ConvertStringToJson(outPut["TransactionIDs"].ToString());
                  if (!TransIDs.IsNullOrEmpty())
                  {
                    bool allAdded = true;
                    // Every transaction the record covers is linked to the new record ID under
                    // this export. A failed link does not stop the loop, so all links are
                    // attempted before the method reports failure.
                    for (int i = 0; i < TransIDs.Count; i++)
                    {
                      AddLinkStruct addLinkStruct = initStruct();
                      addLinkStruct.UpdateFieldName = "Pastel_InternalID";
                      // The explicit casts throw if the response has no numeric ID or the
                      // transaction ID is not an integer, and the catch then reports the failure.
                      addLinkStruct.Pastel_InternalID = (long)objClass["ID"];
                      addLinkStruct.TransactionID = (int)TransIDs[i];
                      addLinkStruct.CloseID = pData.ExportID;
                      if (!await addLink(addLinkStruct))
                      {
                        allAdded = false;
                      }
                    }
                    // When any link fails, the method returns immediately, so later records in the
                    // list are not posted.
                    if (!allAdded)
                    {
                      return (false, pObjList, "Could not map object");
                    }
                  }
                }

              }
            }
          }
        }

        #endregion AddPaymentLink
      }
      catch (Exception ex)
      {
        // Any exception is logged against the active venue and returns false, together with the
        // records built up to that point.
        message = ex.Message;
        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.E_35_Accounting, "", ex);
        return (false, pObjList, message);
      }

      // Success still returns the running message, which may hold the error text from
      // miscSupplier.
      return (true, pObjList, message);
    }


  }
}
