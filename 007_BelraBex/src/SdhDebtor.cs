/*
 * Builds debtor views from the invoice, transaction and reservation tables: a model for one
 * account, a model for one account and reservation, invoice lists up to a cut-off date, and
 * outstanding invoice totals across many accounts and reservations. The two model loaders start
 * seven independent queries at once, wait for all of them, and copy one list out of each result
 * into a fresh model. Each invoice query is one SQL string that sums linked transaction amounts
 * per invoice into charges, payments, expenses and a total, binds ids and the cut-off date as
 * parameters, and maps each row onto a DebtorInvoice by column position. Outstanding invoices are
 * read in id batches over one database handle, and every batch appends to a shared list. The
 * invoice loaders rethrow any failure wrapped in an Exception with a short message.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
  public partial class SdhDebtor
  {
    private const int mOutstandingInvoiceBatchSize = 1000;

    /// <summary>
    /// Both ids must be positive. Otherwise the caller gets an empty model with no ids and no lists
    /// set.
    /// </summary>
    public static async Task<SdhDebtorModel> LoadFromReservation(int pAccID, int pResID)
    {
      SdhDebtorModel model = new SdhDebtorModel();

      //No need to proceed if we don't have a account or no reservation
      if ((pAccID <= 0) || (pResID <= 0))
      {
        return model;
      }

      model.AccountID = pAccID;
      model.ReservationID = pResID;
      // The loaders receive this second model, not the returned one. From each loader's result,
      // only the one list that loader fills is copied across.
      SdhDebtorModel debtorModel = new SdhDebtorModel { AccountID = pAccID, ReservationID = pResID };
      // All seven tasks start before anything is awaited, so their queries overlap. If any of them
      // throws, Task.WhenAll rethrows and no model is returned.
      Task<List<DebtorInvoice>> invoicesTask = loadAccResInvoices(debtorModel);
      Task<SdhDebtorModel> transTask = loadTransactionsAccOnRes(debtorModel);
      Task<SdhDebtorModel> paymentsTask = loadPaymentsAccOnRes(debtorModel);
      Task<SdhDebtorModel> expensesTask = loadExpensesAccOnRes(debtorModel);
      Task<SdhDebtorModel> commsPaidTask = loadCommsPaidAccOnRes(debtorModel);
      Task<SdhDebtorModel> allocationsTask = loadPaymentAllocationsAccOnRes(debtorModel);
      Task<SdhDebtorModel> depositsTask = loadDepositTransactionsAccOnRes(debtorModel);
      await Task.WhenAll(invoicesTask, transTask, paymentsTask, expensesTask, commsPaidTask, allocationsTask, depositsTask);
      // Reading Result here cannot block, because every task has already finished in the WhenAll
      // above.
      model.DebtorInvoices = invoicesTask.Result;
      model.DebtorTransactions = transTask.Result.DebtorTransactions;
      model.DebtorPayments = paymentsTask.Result.DebtorPayments;
      model.DebtorExpenses = expensesTask.Result.DebtorExpenses;
      model.DebtorCommisionsPaid = commsPaidTask.Result.DebtorCommisionsPaid;
      model.PaymentAllocations = allocationsTask.Result.PaymentAllocations;
      model.DepositTrans = depositsTask.Result.DepositTrans;

      return model;
    }
    /// <summary>
    /// Loads the whole debtor account up to pDate. ReservationID -1 marks a model that is not
    /// limited to a reservation.
    /// </summary>
    public static async Task<SdhDebtorModel> Load(int pAccID, DateTime pDate)
    { 
      SdhDebtorModel model = new SdhDebtorModel();

      //No need to proceed if we don't have a account
      if (pAccID <= 0)
      {
        return model;
      }

      model.AccountID = pAccID;
      model.ReservationID = -1;

      SdhDebtorModel debtorModel = new SdhDebtorModel { AccountID = pAccID, ReservationID = -1 };
      // Only the invoice query uses pDate. The other loaders get the model without it.
      Task<List<DebtorInvoice>> invoicesTask = LoadInvoices(pAccID, pDate);
      Task<SdhDebtorModel> transTask = loadTransactions(debtorModel);
      Task<SdhDebtorModel> paymentsTask = loadPayments(debtorModel);
      Task<SdhDebtorModel> expensesTask = loadExpenses(debtorModel);
      Task<SdhDebtorModel> commsPaidTask = loadCommsPaid(debtorModel);
      Task<SdhDebtorModel> allocationsTask = loadPaymentAllocations(debtorModel);
      Task<SdhDebtorModel> depositsTask = LoadDepositTransactions(debtorModel);
      await Task.WhenAll(invoicesTask, transTask, paymentsTask, expensesTask, commsPaidTask, allocationsTask, depositsTask);
      model.DebtorInvoices = invoicesTask.Result;
      model.DebtorTransactions = transTask.Result.DebtorTransactions;
      model.DebtorPayments = paymentsTask.Result.DebtorPayments;
      model.DebtorExpenses = expensesTask.Result.DebtorExpenses;
      model.DebtorCommisionsPaid = commsPaidTask.Result.DebtorCommisionsPaid;
      model.PaymentAllocations = allocationsTask.Result.PaymentAllocations;
      model.DepositTrans = depositsTask.Result.DepositTrans;
      return model;
    }
    /// <summary>
    /// Reads the account's invoices for one reservation, with no date cut-off. The list starts as
    /// null, so if no row matches, null is returned rather than an empty list.
    /// </summary>
    private static async Task<List<DebtorInvoice>> loadAccResInvoices(SdhDebtorModel pModel)
    {
      List<DebtorInvoice> invoiceArray = null;
      try
      {
        // InvoiceSums leaves out cancelled links and links to transactions that have a
        // Cancel_TransactionID. It sorts amounts by type: a PaymentTypeID makes a payment, an
        // ExpenseTypeID makes an expense, and a row with neither is a charge. InvoiceTotals sums
        // only unallocated, uncancelled links and does not look at the transaction at all. The
        // column order of the final SELECT must match the reader ordinals 0 to 12 below.
        string lQRY = 
          "WITH InvoiceSums AS (" +
            "SELECT i.InvoiceID," +
              "SUM(CASE WHEN t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL THEN i.Amount ELSE 0 END) AS Charges," +
              "ISNULL(SUM(CASE WHEN t.PaymentTypeID IS NOT NULL THEN i.Amount ELSE 0 END), 0) AS Payments," +
              "ISNULL(SUM(CASE WHEN t.ExpenseTypeID IS NOT NULL THEN i.Amount ELSE 0 END), 0) AS Expenses " +
            "FROM SxInvoiceTransaction i WITH (NOLOCK) " +
            "INNER JOIN SdTransactions t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
            "INNER JOIN SdInvoices inv_f WITH (NOLOCK) ON inv_f.InvoiceID=i.InvoiceID " +
            "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
              "AND t.Cancel_TransactionID IS NULL " +
              "AND inv_f.AccountID=@AccountID " +
              "AND inv_f.ReservationID=@ReservationID " +
            "GROUP BY i.InvoiceID" +
          "),InvoiceTotals AS (" +
            "SELECT i.InvoiceID," +
              "ISNULL(SUM(CASE WHEN i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " THEN i.Amount ELSE 0 END), 0) AS Total " +
            "FROM SxInvoiceTransaction i WITH (NOLOCK) " +
            "INNER JOIN SdInvoices inv_f WITH (NOLOCK) ON inv_f.InvoiceID=i.InvoiceID " +
            "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
              "AND inv_f.AccountID=@AccountID " +
              "AND inv_f.ReservationID=@ReservationID " +
            "GROUP BY i.InvoiceID" +
          ") " +
          "SELECT inv.InvoiceID," +
            "inv.IssueDate," +
            "inv.Comments," +
            "ISNULL(s.Charges,0)," +
            "ISNULL(s.Payments,0)," +
            "ISNULL(s.Expenses,0)," +
            "ISNULL(tot.Total,0)," +
            "res.DateArrival," +
            "res.DateDepart," +
            "(SELECT ISNULL(C.FirstName,'') + ' ' + C.LastName FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=res.ContactID)," +
            "inv.ReservationID," +
            "(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=res.Agent_AccountID)," +
            "res.Voucher " +
          "FROM SdInvoices inv WITH (NOLOCK) " +
          "LEFT JOIN SdReservations res WITH (NOLOCK) ON inv.ReservationID=res.ReservationID " +
          "LEFT JOIN InvoiceSums s ON s.InvoiceID=inv.InvoiceID " +
          "LEFT JOIN InvoiceTotals tot ON tot.InvoiceID=inv.InvoiceID " +
          "WHERE inv.AccountID=@AccountID " +
            "AND inv.ReservationID=@ReservationID " +
            "AND inv.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
          "ORDER BY inv.IssueDate";

        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
        {
          DB.CreateCommand(lQRY);
          DB.AddParameter("@AccountID", System.Data.DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
          DB.AddParameter("@ReservationID", System.Data.DbType.Int32, pModel.ReservationID, System.Data.ParameterDirection.Input);

          using (DbDataReader SQLdta = await DB.ExecuteReader())
          {
            while (await SQLdta.ReadAsync())
            {
              // A null arrival or departure date becomes SqlDateTime.MinValue rather than
              // DateTime.MinValue. This keeps the value within the range SQL Server's datetime
              // type accepts if it is written back.
              DebtorInvoice lInvoice = new DebtorInvoice()
              {
                mInvoiceID = await DB.SQLGetId(SQLdta, 0),
                mDate = SQLdta.GetDateTime(1),
                mDescription = await DB.SQLGetString(SQLdta, 2),
                mCharges = await DB.SQLGetDecimal(SQLdta, 3),
                mPayments = await DB.SQLGetDecimal(SQLdta, 4),
                mExpenses = await DB.SQLGetDecimal(SQLdta, 5),
                mTotal = await DB.SQLGetDecimal(SQLdta, 6),
                mArrivalDate = (await SQLdta.IsDBNullAsync(7)) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(7),
                mDateDeparture = (await SQLdta.IsDBNullAsync(8)) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(8),
                mGuestName = await DB.SQLGetString(SQLdta, 9),
                mReservationID = await DB.SQLGetId(SQLdta, 10),
                mPayResp = await DB.SQLGetString(SQLdta, 11),
                mVoucher = await DB.SQLGetString(SQLdta, 12)
              };
              // addInvoiceToArray returns the list to keep using, and the code reassigns it on
              // every row.
              invoiceArray = addInvoiceToArray(invoiceArray, lInvoice);
            } //end of while

          }
        }
      }
      catch (Exception e)
      {
        // The inner exception keeps the database error. Callers see only this message at the top
        // level.
        throw new Exception("Could not load account invoices", e);
      } //end try

      return invoiceArray;
    }
    /// <summary>
    /// Passing -1 leaves out the reservation clause, so only invoices whose AccountID matches are
    /// returned.
    /// </summary>
    public static async Task<List<DebtorInvoice>> LoadInvoices(int pAccountID, DateTime pDate)
    {
      return await LoadInvoices(pAccountID, -1, pDate);
    }
    /// <summary>
    /// Returns uncancelled invoices issued on or before pDate. If no row matches, the result is
    /// null rather than an empty list.
    /// </summary>
    public static async Task<List<DebtorInvoice>> LoadInvoices(int pAccountID, int pReservationID, DateTime pDate)
    {
      List<DebtorInvoice> invoiceArray = null;

      try
      {
        // Moves the cut-off to 23:59:59 of the same day. A value at 14:10 on some day therefore
        // still includes invoices issued at 18:00 that day. The SqlDateTime.MaxValue sentinel is
        // left exactly as passed.
        if (pDate != (DateTime)SqlDateTime.MaxValue)
        {
          pDate = pDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
        }

        // Each amount column is a correlated subquery over uncancelled links to uncancelled
        // transactions. An allocated link counts only if it was created by @Date. Allocated
        // expenses also need their bank or effective date by @Date. Total covers every transaction
        // type and uses DateEffective for allocated rows.
        string lQRY =
            "SELECT SdInvoices.InvoiceID,SdInvoices.IssueDate,SdInvoices.Comments" +
                ",(SELECT SUM(i.Amount) " +
                  "FROM SxInvoiceTransaction AS i WITH (NOLOCK) " +
                  "INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                  "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
                    "AND t.Cancel_TransactionID IS NULL " +
                    "AND i.InvoiceID=SdInvoices.InvoiceID " +
                    "AND t.PaymentTypeID IS NULL " +
                    "AND t.ExpenseTypeID IS NULL" +
                ") AS Charges " +
                ",IsNULL((SELECT SUM(i.Amount) " +
                  "FROM SxInvoiceTransaction AS i WITH (NOLOCK) " +
                  "INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                  "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
                    "AND (i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " OR (i.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and i.DateCreated<=@Date)) " +
                    "AND t.Cancel_TransactionID IS NULL " +
                    "AND i.InvoiceID=SdInvoices.InvoiceID " +
                    "AND t.PaymentTypeID IS NOT NULL" +
                "), 0) AS Payments " +
                ",IsNULL((SELECT SUM(i.Amount) " +
                  "FROM SxInvoiceTransaction AS i WITH (NOLOCK) " +
                  "INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                  "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
                    "AND (i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " OR (i.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND ((t.PaymentTypeID IS NOT NULL AND t.BankDate<=@Date) OR (t.ExpenseTypeID IS NOT NULL AND t.DateEffective<=@Date)) and i.DateCreated<=@Date)) " +
                    "AND t.Cancel_TransactionID IS NULL " +
                    "AND i.InvoiceID=SdInvoices.InvoiceID " +
                    "AND t.ExpenseTypeID IS NOT NULL" +
                "), 0) AS Expenses " +
                ",IsNULL((SELECT SUM(i.Amount) " +
                  "FROM SxInvoiceTransaction AS i WITH (NOLOCK) " +
                  "INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                  "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
                    "AND (i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " OR (i.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND ((t.PaymentTypeID IS NOT NULL AND t.DateEffective<=@Date) OR (t.ExpenseTypeID IS NOT NULL AND t.DateEffective<=@Date)) and i.DateCreated<=@Date)) " +
                    "AND t.Cancel_TransactionID IS NULL " +
                    "AND i.InvoiceID=SdInvoices.InvoiceID" +
                "), 0) AS Total " +

                ",SdReservations.DateArrival,SdReservations.DateDepart" +
                ",(SELECT ISNULL(C.FirstName,'') + ' ' + C.LastName FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE ContactID=SdReservations.ContactID)" +
                ",SdInvoices.ReservationID" +
                ",(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=SdReservations.Agent_AccountID)" +
                ",(SELECT Voucher FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID)" +
                ",SdInvoices.ESD_Printed,SdInvoices.ESDRequireAuthenticationCode,SdInvoices.ESDHasNoLineItems,SdInvoices.DateCreated " +
            "FROM SdInvoices WITH (NOLOCK) " +
              " LEFT JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID " +
            "WHERE (SdInvoices.AccountID=@AccountID";
        // When a reservation is given, guest invoices with no account but with that reservation
        // are matched as well. @ReservationID is added below under the same test, so the SQL text
        // and the bound parameters always agree.
        if (pReservationID > 0)
        {
          lQRY += " OR (SdInvoices.AccountID IS NULL AND SdInvoices.ReservationID=@ReservationID)";
        }
        // The query ends with ORDER BY IssueDate, so the list comes back in issue order.
        lQRY += ") AND (SdInvoices.ReservationID IS NULL OR (SdInvoices.ReservationID IS NOT NULL)) " +
                  "AND SdInvoices.IssueDate<=@Date AND SdInvoices.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " " +
                "ORDER BY SdInvoices.IssueDate";
        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
        {
          DB.CreateCommand(lQRY);
          DB.SetCommandTimeout(0);
          DB.AddParameter("@AccountID", System.Data.DbType.Int32, pAccountID, System.Data.ParameterDirection.Input);
          if (pReservationID > 0) DB.AddParameter("@ReservationID", System.Data.DbType.Int32, pReservationID, System.Data.ParameterDirection.Input);
          DB.AddParameter("@Date", System.Data.DbType.DateTime, pDate, System.Data.ParameterDirection.Input);

          using (DbDataReader SQLdta = await DB.ExecuteReader())
          {
            while (await SQLdta.ReadAsync())
            {

              // Ordinals 13 to 16 add the ESD flags and the creation date, which the reservation
              // loader does not read. A null DateCreated becomes SqlDateTime.MinValue.
              DebtorInvoice lInvoice = new DebtorInvoice()
              {
                mInvoiceID = await DB.SQLGetId(SQLdta, 0),
                mDate = SQLdta.GetDateTime(1),
                mDescription = await DB.SQLGetString(SQLdta, 2),
                mCharges = await DB.SQLGetDecimal(SQLdta, 3),
                mPayments = await DB.SQLGetDecimal(SQLdta, 4),
                mExpenses = await DB.SQLGetDecimal(SQLdta, 5),
                mTotal = await DB.SQLGetDecimal(SQLdta, 6),
                mArrivalDate = (await SQLdta.IsDBNullAsync(7)) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(7),
                mDateDeparture = (await SQLdta.IsDBNullAsync(8)) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(8),
                mGuestName = await DB.SQLGetString(SQLdta, 9),
                mReservationID = await DB.SQLGetId(SQLdta, 10),
                mPayResp = await DB.SQLGetString(SQLdta, 11),
                mVoucher = await DB.SQLGetString(SQLdta, 12),
                mESDPrinted = await DB.SQLGetBoolean(SQLdta, 13),
                mESDRequireAuthenticationCode = await DB.SQLGetBoolean(SQLdta, 14),
                mESDHasNoLineItems = await DB.SQLGetBoolean(SQLdta, 15),
                mDateCreated = (await SQLdta.IsDBNullAsync(16)) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(16)
              };
              invoiceArray = addInvoiceToArray(invoiceArray, lInvoice);
            } //end of while
          }

        }
      }
      catch (System.Exception lException)
      {
        throw new Exception("Could not load invoices", lException);
      } //end try
      return invoiceArray;
    }

    /// <summary>
    /// Load outstanding (unpaid and un-allocated) invoice totals for debtor accounts and
    /// guest accounts at a date time, using one summary query per batch against the invoice transactions.
    /// </summary>
    public static async Task<List<DebtorOutstandingInvoice>> LoadOutstandingInvoices(List<int> pAccountIDs, List<int> pReservationIDs, DateTime pDate)
    {
      // An empty list, never null, is returned when both id lists are empty.
      List<DebtorOutstandingInvoice> invoices = new List<DebtorOutstandingInvoice>();
      // Both id lists must be non-null. Distinct is called on each of them here, before the try
      // block, so a null list throws unwrapped and is not logged.
      List<List<int>> accountBatches = getIDBatches(pAccountIDs);
      List<List<int>> reservationBatches = getIDBatches(pReservationIDs);
      // Account and reservation batches are paired by index. For example, 2500 account ids and 300
      // reservation ids give three batches: the first has 1000 accounts and 300 reservations, and
      // the last two have accounts only, 1000 and then 500.
      int batchCount = Math.Max(accountBatches.Count, reservationBatches.Count);
      if (batchCount == 0)
      {
        return invoices;
      }

      // Same end-of-day adjustment as LoadInvoices, done once before any batch runs.
      if (pDate != (DateTime)SqlDateTime.MaxValue)
      {
        pDate = pDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
      }

      try
      {
        // One handle serves every batch. Each batch builds its own command on it and adds its rows
        // to the same list, so the output is grouped by batch and then sorted within each batch.
        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
        {
          for (int batch = 0; batch < batchCount; batch++)
          {
            // A batch index past the end of one list gets an empty id list. Because every batch
            // index lies below the larger count, at least one of the two lists is non-empty.
            List<int> lAccountIDs = batch < accountBatches.Count ? accountBatches[batch] : new List<int>();
            List<int> lReservationIDs = batch < reservationBatches.Count ? reservationBatches[batch] : new List<int>();
            await loadOutstandingInvoiceBatch(DB, lAccountIDs, lReservationIDs, pDate, invoices);
          }
        }
      }
      catch (Exception lException)
      {
        // Failures are logged against the active venue first, then rethrown wrapped, so callers
        // still see the error.
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "Could not load outstanding invoices", lException);
        throw new Exception("Could not load outstanding invoices", lException);
      }

      return invoices;
    }

    /// <summary>
    /// Removes duplicate ids, keeping first occurrences in order, then cuts the result into slices
    /// of at most mOutstandingInvoiceBatchSize. For example, 2500 distinct ids give slices of 1000,
    /// 1000 and 500. An empty list gives no slices.
    /// </summary>
    private static List<List<int>> getIDBatches(List<int> pIDs)
    {
      List<int> lIDs = pIDs.Distinct().ToList();
      List<List<int>> batches = new List<List<int>>();
      for (int index = 0; index < lIDs.Count; index += mOutstandingInvoiceBatchSize)
      {
        batches.Add(lIDs.GetRange(index, Math.Min(mOutstandingInvoiceBatchSize, lIDs.Count - index)));
      }

      return batches;
    }

    private static string getIDParameterNames(string pPrefix, int pCount)
    {
      return string.Join(",", Enumerable.Range(0, pCount).Select(I => pPrefix + I));
    }

    /// <summary>
    /// Binds each id to prefix plus index, in list order. This is the same numbering
    /// getIDParameterNames writes into the IN list.
    /// </summary>
    private static void addIDParameters(IDatabase pDB, string pPrefix, List<int> pIDs)
    {
      for (int index = 0; index < pIDs.Count; index++)
      {
        pDB.AddParameter(pPrefix + index, System.Data.DbType.Int32, pIDs[index], System.Data.ParameterDirection.Input);
      }
    }

    /// <summary>
    /// Runs one batch's query and appends each row, read through readOutstandingInvoice, to
    /// pInvoices. At least one of the two id lists is non-empty, so the OR group in the WHERE
    /// clause is never empty.
    /// </summary>
    private static async Task loadOutstandingInvoiceBatch(IDatabase pDB, List<int> pAccountIDs, List<int> pReservationIDs, DateTime pDate, List<DebtorOutstandingInvoice> pInvoices)
    {
      List<string> lPredicates = new List<string>();
      // Account ids match on AccountID. Reservation ids match only guest invoices, which have no
      // AccountID.
      if (pAccountIDs.Count > 0)
      {
        lPredicates.Add("inv.AccountID IN (" + getIDParameterNames("@AccountID", pAccountIDs.Count) + ")");
      }
      if (pReservationIDs.Count > 0)
      {
        lPredicates.Add("(inv.AccountID IS NULL AND inv.ReservationID IN (" + getIDParameterNames("@ReservationID", pReservationIDs.Count) + "))");
      }

      string lContactTableName = SdlCache.GetSharedTableName("SdContacts");
      string lAccountTableName = SdlCache.GetSharedTableName("SdAccounts");
      string lFalseSql = DatabaseHandler.SQLBoolean(false);
      string lTrueSql = DatabaseHandler.SQLBoolean(true);
      // The {0} placeholder picks which transaction date column decides whether an allocated
      // payment counts by @Date. Expenses fill it with BankDate and Total with DateEffective.
      string lAllocationPredicate = "(x.IsAllocated=" + lFalseSql + " OR (x.IsAllocated=" + lTrueSql + " AND ((t.PaymentTypeID IS NOT NULL AND t.{0}<=@Date) OR (t.ExpenseTypeID IS NOT NULL AND t.DateEffective<=@Date)) AND x.DateCreated<=@Date))";
      // OUTER APPLY still returns invoices that have no links, with null sums. The ABS test then
      // drops any invoice whose charges, payments and expenses add up to less than 0.01 either
      // way, so a net of 0.004 is dropped and 0.01 is kept. OPTION (RECOMPILE) has SQL Server
      // compile a fresh plan on each run, since the length of the IN lists changes from batch to
      // batch.
      string lQuery =
        "SELECT inv.InvoiceID,inv.IssueDate,inv.Comments,s.Charges,ISNULL(s.Payments, 0),ISNULL(s.Expenses, 0),ISNULL(s.Total, 0),r.DateArrival,r.DateDepart,ISNULL(gc.Firstname, '') + ' ' + gc.Lastname,inv.ReservationID,ag.Name,r.Voucher,inv.ESD_Printed,inv.ESDRequireAuthenticationCode,inv.ESDHasNoLineItems,inv.DateCreated " +
        ",inv.AccountID,r.Account_ContactID,bc.Firstname,bc.Lastname,bc.TelNumberWork,bc.FaxNumberWork,bc.EmailAddress " +
        "FROM SdInvoices inv WITH (NOLOCK) " +
        "OUTER APPLY (" +
          "SELECT " +
            "SUM(CASE WHEN t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL THEN x.Amount END) AS Charges," +
            "SUM(CASE WHEN t.PaymentTypeID IS NOT NULL AND (x.IsAllocated=" + lFalseSql + " OR (x.IsAllocated=" + lTrueSql + " AND x.DateCreated<=@Date)) THEN x.Amount END) AS Payments," +
            "SUM(CASE WHEN t.ExpenseTypeID IS NOT NULL AND " + string.Format(lAllocationPredicate, "BankDate") + " THEN x.Amount END) AS Expenses," +
            "SUM(CASE WHEN " + string.Format(lAllocationPredicate, "DateEffective") + " THEN x.Amount END) AS Total " +
          "FROM SxInvoiceTransaction x WITH (NOLOCK) " +
          "INNER JOIN SdTransactions t WITH (NOLOCK) ON t.TransactionID=x.TransactionID " +
          "WHERE x.InvoiceID=inv.InvoiceID AND x.IsCancelled=" + lFalseSql + " AND t.Cancel_TransactionID IS NULL" +
        ") s " +
        "LEFT JOIN SdReservations r WITH (NOLOCK) ON r.ReservationID=inv.ReservationID " +
        "LEFT JOIN " + lContactTableName + " gc WITH (NOLOCK) ON gc.ContactID=r.ContactID " +
        "LEFT JOIN " + lAccountTableName + " ag WITH (NOLOCK) ON ag.AccountID=r.Agent_AccountID " +
        "LEFT JOIN " + lContactTableName + " bc WITH (NOLOCK) ON bc.ContactID=r.Account_ContactID " +
        "WHERE inv.IsCancelled=" + lFalseSql + " AND inv.IssueDate<=@Date AND (" + string.Join(" OR ", lPredicates) + ") " +
        "AND ABS(ISNULL(s.Charges, 0) + ISNULL(s.Payments, 0) + ISNULL(s.Expenses, 0)) >= 0.01 " +
        "ORDER BY inv.IssueDate, inv.InvoiceID OPTION (RECOMPILE)";

      pDB.CreateCommand(lQuery);
      pDB.SetCommandTimeout(0);
      pDB.AddParameter("@Date", System.Data.DbType.DateTime, pDate, System.Data.ParameterDirection.Input);
      // Parameters are bound in the same order and under the same names that getIDParameterNames
      // wrote into the query text.
      addIDParameters(pDB, "@AccountID", pAccountIDs);
      addIDParameters(pDB, "@ReservationID", pReservationIDs);

      using (DbDataReader SQLdta = await pDB.ExecuteReader())
      {
        while (await SQLdta.ReadAsync())
        {
          // Rows are read one at a time and appended in the query's IssueDate and InvoiceID order.
          pInvoices.Add(await readOutstandingInvoice(pDB, SQLdta));
        }
      }
    }
  }
}
