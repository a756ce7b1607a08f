/*
 * Closes an accounting period up to a given date and keeps a running balance across closes. Close
 * invoices pending POS history and refreshes taxes, then in one database transaction takes the
 * next export ID as one past the current maximum. Inside that transaction it stamps unexported
 * invoices, transactions, invoice-transaction links and goods received and returned with that ID,
 * and inserts the close row with zero totals. Only after commit does UpdateBalances fill in that
 * row's totals and balances, chaining from the previous row's CloseBalance. RecalcBalances repeats
 * this for every export ID from 1 upward, and SetTaxTypeID optionally refreshes taxes before
 * tagging tax types on posting data.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace BelraBex
{
  public partial class SdlAccountingExports
  {
    /// <summary>
    /// Returns false on a duplicate close date, failed POS invoicing, failed tax refresh, failed
    /// cancellation-fee invoicing, any exception, or an insert that does not affect exactly one
    /// row.
    /// </summary>
    public static async Task<bool> Close(DateTime pDateCreated, int pUserID)
    {
      // Only an exact DateClosed match counts as a duplicate, so the same day with a different
      // time is not refused here.
      if (await DBUtils.Exists("SdlAccountingExports", pDateCreated, "WHERE DateClosed=@Date", "@Date"))
      {
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Attempted to save duplicate close - " + pDateCreated.ToString());
        return false;
      }
      int exportID = 0;
      bool success = false;
      DbTransaction transaction = (DbTransaction) null;
      string message = string.Empty;
      CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Development, new StackFrame(1, true).GetMethod().Name);
      using (IDatabase Db = DatabaseHandler.GetDatabaseHandler(""))
      {
        try
        {
          // Runs before BeginTransaction and is not given the transaction, so it covers the span
          // from the last closed date to pDateCreated on its own.
          if (!await SdhReservation.InvoiceAllPOSHistory(await SdlAccountingExports.GetLastClosedAccountingDate(), pDateCreated, pUserID))
          {
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not invoice POS history", (Exception) null);
            return false;
          }
          bool success1;
          JArray pObjList;
          (success1, pObjList, message) = await SdlAccountingExports.Taxes(new JArray(), message, false);
          if (!success1)
            return false;
          // exportID is still 0 at this point, so this log line always shows (0).
          CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "BackEnd BEGIN TRANSACTION Close - (" + exportID.ToString() + ") " + pDateCreated.ToString());
          transaction = await Db.BeginTransaction();
          // The new ID is MAX+1, read inside the transaction; for example, a current maximum of 41
          // gives this close the ID 42.
          string CmdStr1 = "SELECT MAX(AccountingExportID) FROM SdlAccountingExports WITH (NOLOCK)";
          Db.CreateCommand(CmdStr1, transaction);
          Db.SetCommandTimeout(0);
          using (DbDataReader SQLdta = await Db.ExecuteReader(true))
          {
            if (await SQLdta.ReadAsync())
              exportID = await Db.SQLGetId(SQLdta, 0);
          }
          exportID = exportID + 1;
          // Cancellation fees are invoiced on the same connection and transaction, so a failure
          // here rolls back everything done so far in the transaction.
          if (!await SdlAccountingExports.invoiceAllCancellationFees(pUserID, Db, transaction))
          {
            transaction.Rollback();
            return false;
          }
          // Cancelled, unexported invoices get 0 rather than the new ID, so they count as handled
          // without belonging to any close; the next statement relies on this to find their links.
          string CmdStr2 = "UPDATE SdInvoices SET Pastel_ExportID=0 WHERE Pastel_ExportID IS NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(true);
          Db.CreateCommand(CmdStr2, transaction);
          Db.SetCommandTimeout(0);
          await Db.ExecuteNonQuery();
          string CmdStr3 = "UPDATE SxInvoiceTransaction SET Pastel_ExportID=0 WHERE Pastel_ExportID IS NULL AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID=0)";
          Db.CreateCommand(CmdStr3, transaction);
          Db.SetCommandTimeout(0);
          await Db.ExecuteNonQuery();
          // Later statements select invoices by Pastel_ExportID equal to, greater than or less
          // than exportID, so invoices must be stamped before any transaction or link.
          string CmdStr4 = "UPDATE SdInvoices SET SdInvoices.Pastel_ExportID=" + exportID.ToString() + " WHERE SdInvoices.Pastel_ExportID IS NULL AND SdInvoices.IssueDate<=@Date AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false);
          Db.CreateCommand(CmdStr4, transaction);
          Db.SetCommandTimeout(0);
          // Each command built by CreateCommand gets its own @Date parameter added again, which is
          // why this call repeats after every date-filtered statement.
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          await Db.ExecuteNonQuery();
          // Stamps unallocated, uncancelled transactions linked to invoices stamped in this close;
          // there is no date filter, so no parameter is added.
          string CmdStr5 = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID=" + exportID.ToString() + "))";
          Db.CreateCommand(CmdStr5, transaction);
          Db.SetCommandTimeout(0);
          await Db.ExecuteNonQuery();
          // Allocated expense transactions on invoices from any close are stamped only when both
          // the link's creation date and the transaction's effective date fall on or before the
          // close date.
          string CmdStr6 = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.DateCreated<=@Date AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND ExpenseTypeID IS NOT NULL AND DateEffective<=@Date AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID > 0))";
          Db.CreateCommand(CmdStr6, transaction);
          Db.SetCommandTimeout(0);
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          await Db.ExecuteNonQuery();
          // Payments are stamped by date alone, whether or not their invoice has been exported.
          string CmdStr7 = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND PaymentTypeID IS NOT NULL AND DateCreated<=@Date";
          Db.CreateCommand(CmdStr7, transaction);
          Db.SetCommandTimeout(0);
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          await Db.ExecuteNonQuery();
          // Payment links are stamped only when both their transaction and their invoice already
          // carry an export ID, so this must follow the payment and invoice updates above.
          string CmdStr8 = "UPDATE SxInvoiceTransaction SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND DateCreated<=@Date AND IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND SxInvoiceTransaction.TransactionID IN (SELECT SdTransactions.TransactionID FROM SdTransactions WITH (NOLOCK) WHERE (SdTransactions.Pastel_ExportID > 0) AND SdTransactions.Cancel_transactionID IS NULL AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID > 0))";
          Db.CreateCommand(CmdStr8, transaction);
          Db.SetCommandTimeout(0);
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          await Db.ExecuteNonQuery();
          // Transactions of these expense types are stamped by date alone, with no invoice
          // condition.
          string CmdStr9 = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND DateCreated<=@Date AND (SdTransactions.ExpenseTypeID=" + 17.ToString() + " OR SdTransactions.ExpenseTypeID=" + 18.ToString() + " OR SdTransactions.ExpenseTypeID=" + 19.ToString() + " OR SdTransactions.ExpenseTypeID=" + 6.ToString() + ")";
          Db.CreateCommand(CmdStr9, transaction);
          Db.SetCommandTimeout(0);
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          await Db.ExecuteNonQuery();
          // Type 24 transactions are stamped only if the invoice in CreditNote_InvoiceID was
          // exported in this close or an earlier one.
          string CmdStr10 = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND DateCreated<=@Date AND SdTransactions.ExpenseTypeID=" + 24.ToString() + " AND SdTransactions.CreditNote_InvoiceID IN (SELECT I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE I.Pastel_ExportID > 0 AND I.Pastel_ExportID <= " + exportID.ToString() + ")";
          Db.CreateCommand(CmdStr10, transaction);
          Db.SetCommandTimeout(0);
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          await Db.ExecuteNonQuery();
          // Picks up allocated expense transactions whose invoice was exported in an earlier close
          // (ID below exportID) and whose link is still unexported.
          string CmdStr11 = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND ExpenseTypeID IS NOT NULL AND DateEffective<=@Date AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.Pastel_ExportID IS NULL AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.DateCreated<=@Date AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID > 0 AND SdInvoices.Pastel_ExportID < " + exportID.ToString() + "))";
          Db.CreateCommand(CmdStr11, transaction);
          Db.SetCommandTimeout(0);
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          await Db.ExecuteNonQuery();
          // Stamps those remaining links; it requires the transaction to carry an export ID
          // already, so it depends on the previous statement running first.
          string CmdStr12 = "UPDATE SxInvoiceTransaction SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND DateCreated<=@Date AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND SxInvoiceTransaction.TransactionID IN (SELECT SdTransactions.TransactionID FROM SdTransactions WITH (NOLOCK) WHERE (SdTransactions.Pastel_ExportID > 0) AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.Cancel_transactionID IS NULL) AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID > 0 AND SdInvoices.Pastel_ExportID < " + exportID.ToString() + ")";
          Db.CreateCommand(CmdStr12, transaction);
          Db.SetCommandTimeout(0);
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          await Db.ExecuteNonQuery();
          // Goods received are stamped by date, except those whose supplier is the active venue's
          // own AccountID or is null.
          string CmdStr13 = "UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND DateTimeReceived<=@Date AND SupplierID IS NOT NULL AND SupplierID <> " + SdlCache.ActiveVenue.AccountID.ToString();
          Db.CreateCommand(CmdStr13, transaction);
          Db.SetCommandTimeout(0);
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          await Db.ExecuteNonQuery();
          // Returned goods are stamped by return date only.
          string CmdStr14 = "UPDATE SdlGoodsReturnedDetail SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND DateReturned<=@Date";
          Db.CreateCommand(CmdStr14, transaction);
          Db.SetCommandTimeout(0);
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          await Db.ExecuteNonQuery();
          bool success2;
          (success2, message) = await SdlAccountingExports.setTaxTypeID(exportID, Db, transaction, false, message);
          if (!success2)
            throw new Exception("Could not save taxes");
          // Resets to 0 the payment links on any invoice whose only uncancelled link is that
          // payment; an invoice with a charge and a payment keeps both links. This runs over all
          // invoices, not just this close, and can overwrite IDs stamped above.
          string CmdStr15 = "update X set Pastel_ExportID=0 from SxInvoiceTransaction X inner join SdTransactions T on X.TransactionID=T.TransactionID where X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " and T.PaymentTypeID is not null and T.Cancel_TransactionID is null and X.InvoiceID in (select SxInvoiceTransaction.InvoiceID from SxInvoiceTransaction where SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " group by SxInvoiceTransaction.InvoiceID having COUNT(*) = 1)";
          Db.CreateCommand(CmdStr15, transaction);
          Db.SetCommandTimeout(0);
          await Db.ExecuteNonQuery();
          // Totals are inserted as zero and filled in after commit; OpenBalance comes from the
          // previous export row, and the subquery yields NULL when that row does not exist.
          string CmdStr16 = "INSERT INTO SdlAccountingExports (AccountingExportID,DateClosed,UserID,OpenBalance,Sales,Payments,Expenses,CloseBalance,DateCreated) SELECT " + exportID.ToString() + ",@Date," + pUserID.ToString() + ",(SELECT ISNULL(CloseBalance,0) FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID=" + (exportID - 1).ToString() + "),0,0,0,0,@DateCreated";
          Db.CreateCommand(CmdStr16, transaction);
          Db.SetCommandTimeout(0);
          Db.AddParameter("@Date", DbType.DateTime, (object) pDateCreated, ParameterDirection.Input);
          Db.AddParameter("@DateCreated", DbType.DateTime, (object) Methods.GetCurrentDate(), ParameterDirection.Input);
          success = await Db.ExecuteNonQuery() == 1;
          // transaction was assigned at BeginTransaction, so it is not null by the time this line
          // runs.
          if (transaction != null)
          {
            if (success)
            {
              transaction.Commit();
              CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "BackEnd COMMIT Close - (" + exportID.ToString() + ") " + pDateCreated.ToString());
            }
            else
            {
              transaction.Rollback();
              CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "BackEnd ROLLBACK Close - (" + exportID.ToString() + ") " + pDateCreated.ToString());
            }
          }
        }
        catch (Exception ex)
        {
          // A transaction that has been committed or rolled back has a null Connection, so this
          // skips a second rollback; an exception before BeginTransaction leaves transaction null.
          if (transaction?.Connection != null)
          {
            transaction.Rollback();
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "BackEnd CATCH ROLLBACK Close - (" + exportID.ToString() + ") " + pDateCreated.ToString(), ex);
          }
          CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
          return false;
        }
        finally
        {
          // The early returns inside the try also pass through here, so the transaction is
          // disposed on every path once it exists.
          transaction?.Dispose();
        }
      }
      // Balances are written outside the committed transaction; passing null makes UpdateBalances
      // read the previous row's CloseBalance, and a failure there makes Close return false even
      // though the close is already saved.
      return success ? (await SdlAccountingExports.UpdateBalances(exportID, null)).Item1 : success;
    }

    /// <summary>
    /// Walks IDs 1 to the last ID, carrying each close balance forward as the next open balance.
    /// For example, totals of 100 and -30 give ID 1 a close of 100 and ID 2 an open of 100 and a
    /// close of 70. A missing ID updates no row, returns false and stops the walk.
    /// </summary>
    public static async Task<bool> RecalcBalances()
    {
      decimal? pOpenBalance = new decimal?();
      int lastAccountingId = await SdlAccountingExports.GetLastAccountingID();
      int count = lastAccountingId;
      for (int index = 1; index <= count; ++index)
      {
        bool success;
        (success, pOpenBalance) = await SdlAccountingExports.UpdateBalances(index, pOpenBalance);
        if (!success)
          return false;
      }
      return true;
    }

    public static async Task<(bool success, decimal? openbalance)> UpdateBalances(
      int pExportID,
      decimal? pOpenBalance)
    {
      bool success = false;
      try
      {
        decimal charges = await SdlAccountingExports.GetChargesAsync(pExportID);
        (decimal payments, decimal others) = await SdlAccountingExports.GetPayments(pExportID);
        // Others combines the second value from GetPayments with the result of GetOthers.
        others = others + await SdlAccountingExports.GetOthers(pExportID);
        // Signs are whatever the three getters return; the close balance is open plus this plain
        // sum.
        decimal total = charges + payments + others;
        string CmdStr = "DECLARE @Open AS MONEY;";
        // A supplied open balance is written as a literal; otherwise ID 1 or lower uses NULL and
        // later IDs read the previous row's CloseBalance.
        if (pOpenBalance.HasValue)
          CmdStr += string.Format(" SET @Open = {0};", (object) pOpenBalance.Value);
        else
          CmdStr = pExportID <= 1 ? CmdStr + " SET @Open = NULL;" : CmdStr + " SET @Open = (SELECT A.CloseBalance FROM SdlAccountingExports A WITH (NOLOCK) WHERE A.AccountingExportID = " + (pExportID - 1).ToString() + ");";
        CmdStr += " UPDATE SdlAccountingExports SET";
        string str;
        // For ID 1 only CloseBalance is set, to the total; Sales, Payments, Expenses and
        // OpenBalance are left as they are.
        if (pExportID == 1)
          str = CmdStr + " CloseBalance=(" + total.ToString() + ")";
        else
          str = CmdStr + " Sales=" + charges.ToString() + ",Payments=" + payments.ToString() + ",Expenses=" + others.ToString() + ",OpenBalance=@Open,CloseBalance=(@Open+" + total.ToString() + ")";
        string CmdStr1 = str + " WHERE AccountingExportID=" + pExportID.ToString();
        using (IDatabase Db = DatabaseHandler.GetDatabaseHandler(""))
        {
          Db.CreateCommand(CmdStr1);
          Db.SetCommandTimeout(0);
          success = await Db.ExecuteNonQuery() == 1;
        }
        // A null opening counts as 0, so after ID 1 with a total of 100 the value passed on is
        // 100; it is computed even if no row was updated, and callers rely on the success flag
        // instead.
        pOpenBalance = pOpenBalance.GetValueOrDefault() + total;
      }
      catch (Exception ex)
      {
        // On an exception the opening balance is returned unchanged from the argument.
        success = false;
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
      }
      return (success, pOpenBalance);
    }

    /// <summary>
    /// When pUpdateTaxes is false, taxes are not recomputed and pObjList is passed through
    /// unchanged.
    /// </summary>
    public static async Task<(bool, AccountingPostData, JArray, string message)> SetTaxTypeID(
      AccountingPostData pData,
      bool pUpdateTaxes,
      JArray pObjList,
      string pMessage,
      bool pDoPost = true)
    {
      bool success = true;
      if (pUpdateTaxes)
      {
        ValueTuple<bool, JArray, string> valueTuple = await SdlAccountingExports.Taxes(pObjList, pMessage, pDoPost);
        success = valueTuple.Item1;
        pObjList = valueTuple.Item2;
        pMessage = valueTuple.Item3;
      }
      // A failed tax refresh returns default data and a null list, so callers must check the flag
      // before using either.
      if (!success)
        return (false, default(AccountingPostData), (JArray) null, pMessage);
      // Calls the lowercase overload with the data's ExportID and the posting data, not with a
      // database transaction as Close does; its flag becomes the first result.
      ValueTuple<bool, string> taxTypeId = await SdlAccountingExports.setTaxTypeID(pData.ExportID, pData, pMessage);
      bool head = taxTypeId.Item1;
      pMessage = taxTypeId.Item2;
      return (head, pData, pObjList, pMessage);
    }
  }
}
