/*
 * Builds debtor reports from the SdTransactions, SdReservations, SdInvoices and shared contact and
 * account tables through DatabaseHandler. The private loaders return reservation balances that are
 * uninvoiced or only partly allocated. The public methods return deposits paid ahead of stay, the
 * day's tab total and debtor ageing lists. Ageing first runs one batched SQL string assembled from
 * several fragment builders and read by getDebtorsAsync, then calls enrichDebtorsAsync, which
 * fills invoice IDs, reservation IDs and contact text onto those debtors with one more batched
 * command. Synchronous wrappers block on the async versions with GetAwaiter().GetResult().
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        #region "Private Methods"

        /// <summary>
        /// Returns one row per reservation on the account whose non-cancelled transactions, not
        /// linked to a live invoice, sum to a non-zero balance. Only active reservations departing
        /// within the chosen window are kept, ordered by ReservationID. Any failure is rethrown
        /// wrapped, with the database error as the inner exception.
        /// </summary>
        private static async Task<List<DebtorUninvoicedReservations>> loadUnInvoicedCharges(
            int pAccountID,
            DateTime pStartDate,
            DateTime pEndDate,
            bool pCustomChecked)
        {
            var results = new List<DebtorUninvoicedReservations>();

            try
            {
                // The CTE groups the account's uncancelled reservation transactions that have no
                // non-cancelled SxInvoiceTransaction row, and HAVING drops reservations whose
                // charges and payments net to zero. For example, charges of 800 and a payment of
                // -800 cancel out and the reservation is not listed.
                var query = $@"WITH UnInvoicedBalance AS (
                SELECT t.ReservationID,
                       SUM(t.Amount) AS Balance
                FROM SdTransactions t WITH (NOLOCK)
                WHERE t.Cancel_TransactionID IS NULL
                  AND t.AccountID=@AccountID
                  AND t.ReservationID IS NOT NULL
                  AND NOT EXISTS (
                        SELECT 1
                        FROM SxInvoiceTransaction xi WITH (NOLOCK)
                        WHERE xi.TransactionID=t.TransactionID
                          AND xi.IsCancelled={DatabaseHandler.SQLBoolean(false)}
                  )
                GROUP BY t.ReservationID
                HAVING SUM(t.Amount)<>0
            )
            SELECT
                b.ReservationID,
                ISNULL(c.Firstname,'') + ' ' + ISNULL(c.Lastname,'') AS GuestName,
                b.Balance,
                res.DateArrival
            FROM UnInvoicedBalance b
            INNER JOIN SdReservations res WITH (NOLOCK) ON res.ReservationID=b.ReservationID
            LEFT JOIN {GarletorCache.GetSharedTableName("SdContacts")} c WITH (NOLOCK) ON c.ContactID=res.ContactID
            WHERE res.IsActive={DatabaseHandler.SQLBoolean(true)}
              AND res.DateDepart<=@EndDate";

                // The lower bound is strict, so with pStartDate 1 March and pEndDate 31 March a
                // departure at midnight on 1 March is excluded and one at midnight on 31 March is
                // included.
                if (pCustomChecked)
                {
                    query += @"
              AND res.DateDepart>@StartDate";
                }

                query += @"
            ORDER BY b.ReservationID";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query);

                    DB.AddParameter("@AccountID", DbType.Int32, pAccountID);

                    // The parameter set must match the query text: @StartDate is only declared
                    // when the custom clause was appended. Both custom dates are truncated to
                    // midnight with .Date.
                    if (pCustomChecked)
                    {
                        DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date);
                        DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date);
                    }
                    else
                    {
                        // Without a custom range both date arguments are ignored, and the cutoff
                        // is the value of Methods.GetCurrentDate(), so every departure up to then
                        // counts.
                        DB.AddParameter("@EndDate", DbType.DateTime, Methods.GetCurrentDate());
                    }

                    using (var reader = await DB.ExecuteReader(true))
                    {
                        while (await reader.ReadAsync())
                        {
                            // Ordinals follow the SELECT list: ReservationID, GuestName, Balance,
                            // DateArrival. GuestName is joined with a space, so a guest with no
                            // contact row yields a single space rather than an empty name.
                            var item = new DebtorUninvoicedReservations
                            {
                                ResID = await DB.SQLGetId(reader, 0),
                                DebtorName = await DB.SQLGetString(reader, 1),
                                Balance = await DB.SQLGetDecimal(reader, 2),
                                Arrival = await DB.SQLGetDateTime(reader, 3),
                            };

                            results.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers only see this message, and the underlying SQL or conversion error is
                // kept as InnerException.
                throw new Exception("Could not load uninvoiced charges", ex);
            }

            return results;
        }

        /// <summary>
        /// Returns reservation transactions that have been partly allocated to invoices, with the
        /// remaining amount as Balance, for active accounts only. Transactions with no allocated,
        /// non-cancelled invoice link at all never appear, because the CTE is inner joined.
        /// </summary>
        private static async Task<List<DebtorUninvoicedReservations>> loadPartiallyInvoiced(
            int pAccountID,
            DateTime pStartDate,
            DateTime pEndDate,
            bool pCustomChecked)
        {
            var results = new List<DebtorUninvoicedReservations>();

            try
            {
                // AllocatedAmounts totals each transaction's allocated, non-cancelled invoice
                // links. The outer query subtracts that total from the transaction amount, so a
                // 500 payment with 300 allocated yields a Balance of 200.
                var query = $@"WITH AllocatedAmounts AS (
                SELECT xi.TransactionID,
                       SUM(xi.Amount) AS AllocatedTotal
                FROM SxInvoiceTransaction xi WITH (NOLOCK)
                INNER JOIN SdTransactions t WITH (NOLOCK) ON t.TransactionID=xi.TransactionID
                WHERE xi.IsCancelled={DatabaseHandler.SQLBoolean(false)}
                  AND xi.IsAllocated={DatabaseHandler.SQLBoolean(true)}
                  AND t.AccountID=@AccountID
                GROUP BY xi.TransactionID
            )
            SELECT
                t.ReservationID,
                ISNULL(c.Firstname,'') + ' ' + ISNULL(c.Lastname,'') AS GuestName,
                t.Amount - a.AllocatedTotal AS Balance
            FROM SdTransactions t WITH (NOLOCK)
            INNER JOIN AllocatedAmounts a ON a.TransactionID=t.TransactionID
            LEFT JOIN {GarletorCache.GetSharedTableName("SdContacts")} c WITH (NOLOCK) ON c.ContactID=t.ContactID
            INNER JOIN {GarletorCache.GetSharedTableName("SdAccounts")} acc WITH (NOLOCK) ON acc.AccountID=t.AccountID
            WHERE t.Cancel_TransactionID IS NULL";

                if (pCustomChecked)
                {
                    query += @"
              AND t.DateEffective>@StartDate";
                }

                // Unlike the uninvoiced loader, the date window here applies to DateEffective and
                // not to the departure date. Rows must be payments or expenses whose type is
                // neither 2 nor 6, and fully allocated rows, where the difference is zero, are
                // dropped.
                query += $@"
              AND t.DateEffective<=@EndDate
              AND (t.PaymentTypeID IS NOT NULL OR (t.ExpenseTypeID IS NOT NULL AND t.ExpenseTypeID<>{2} AND t.ExpenseTypeID<>{6}))
              AND t.ReservationID IS NOT NULL
              AND t.AccountID=@AccountID
              AND acc.IsActive={DatabaseHandler.SQLBoolean(true)}
              AND t.Amount - a.AllocatedTotal <> 0
            ORDER BY t.ReservationID, t.ContactID";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query);

                    DB.AddParameter("@AccountID", DbType.Int32, pAccountID);

                    // As in the uninvoiced loader, @StartDate is only bound when the custom clause
                    // exists, and the non-custom cutoff comes from Methods.GetCurrentDate().
                    if (pCustomChecked)
                    {
                        DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date);
                        DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date);
                    }
                    else
                    {
                        DB.AddParameter("@EndDate", DbType.DateTime, Methods.GetCurrentDate());
                    }

                    using (var reader = await DB.ExecuteReader(true))
                    {
                        while (await reader.ReadAsync())
                        {
                            // Only three columns are selected, so Arrival is left at its default
                            // on these items.
                            var item = new DebtorUninvoicedReservations
                            {
                                ResID = await DB.SQLGetId(reader, 0),
                                DebtorName = await DB.SQLGetString(reader, 1),
                                Balance = await DB.SQLGetDecimal(reader, 2),
                            };

                            results.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure in the same way as the uninvoiced loader, with the original
                // error as InnerException.
                throw new Exception("Could not load partially invoiced transactions", ex);
            }

            return results;
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Lists payments on reservations that were banked before their effective date when that
        /// effective date is still after the current date, one row per folio. Each row carries
        /// guest name, stay dates, total sales and the deposit sum.
        /// </summary>
        public static async Task<List<DepositsPaid>> GetDepositsPaid()
        {
            var deposits = new List<DepositsPaid>();

            var prevReservationID = -1;

            // Grouping is by reservation, contact and account, so one reservation can yield
            // several rows. Sales is summed over every uncancelled product or levy transaction of
            // the reservation, regardless of group, while DepositsPaid sums only the grouped
            // payment rows.
            var query = @"SELECT Trans.ReservationID,
(SELECT (ISNULL(" + GarletorCache.GetSharedTableName("SdContacts") + @".FirstName,'') + ' ' + ISNULL(" + GarletorCache.GetSharedTableName("SdContacts") + @".LastName,'')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + @" WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + @".ContactID = Trans.ContactID) AS GuestName,
(SELECT SdReservations.DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = Trans.ReservationID) AS DateArrival,
(SELECT SdReservations.DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = Trans.ReservationID) as DateDepart,
(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = Trans.ReservationID AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) AND SdTransactions.Cancel_TransactionID IS NULL) AS Sales,
SUM(Trans.Amount) AS DepositsPaid,
(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + @".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + @".AccountID = Trans.AccountID) as AccountName

FROM SdTransactions Trans WITH (NOLOCK)

WHERE Trans.ReservationID IS NOT NULL
AND Trans.Cancel_TransactionID IS NULL
AND Trans.PaymentTypeID IS NOT NULL
AND Trans.BankDate < Trans.DateEffective
AND Trans.DateEffective > @CurrentDate

GROUP BY Trans.ReservationID, Trans.ContactID, Trans.AccountID";

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(query);
                DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate());
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        var newReservationID = await DB.SQLGetId(SQLdta, 0);
                        // Only a row whose ReservationID differs from the row just before it is
                        // kept. The query has no ORDER BY, so this check relies on the order the
                        // server returns rows in.
                        if (prevReservationID != newReservationID)
                        {
                            var deposit = new DepositsPaid
                            {
                                Folio = newReservationID,
                                GuestName = await DB.SQLGetString(SQLdta, 1),
                                ArrivalDate = await DB.SQLGetDateTime(SQLdta, 2),
                                DepartureDate = await DB.SQLGetDateTime(SQLdta, 3),
                                Sales = await DB.SQLGetDecimal(SQLdta, 4),
                                DespositPaid = await DB.SQLGetDecimal(SQLdta, 5),
                                CompanyName = await DB.SQLGetString(SQLdta, 6)
                            };
                            prevReservationID = newReservationID;
                            deposits.Add(deposit);
                        }
                    }
                }
            }

            return deposits;
        }

        /// <summary>
        /// Sums the account's transactions that were created today and carry a PosTabID. Errors are
        /// rethrown wrapped with the method name in the message.
        /// </summary>
        public static async Task<decimal> GetDailyTransactionsTotal(int pAccID)
        {
            // DateCreated is cast to DATE, so any time of day matches when it is compared with
            // @Date, which is today's date at midnight.
            var query = @"SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE AccountID = @AccountID AND CAST (DateCreated AS DATE) = @Date AND PosTabID IS NOT NULL;";

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@AccountID", DbType.Int32, pAccID);
                    DB.AddParameter("@Date", DbType.DateTime, Methods.GetCurrentDate().Date);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // An aggregate SUM returns a single row even when nothing matches, so the
                        // 0 fallback only covers the case where no row is read.
                        return await SQLdta.ReadAsync() ? await DB.SQLGetDecimal(SQLdta, 0) : 0;
                    }
                }
            }
            catch (Exception error)
            {
                throw new Exception("Error in SdhDebtors.GetDailyTransactionsTotal", error);
            }
        }

        /// <summary>
        /// Ageing for all debtors, with -1 meaning no account filter, including uninvoiced items
        /// and guest debtors, dated by Methods.GetCurrentDate().
        /// </summary>
        public static async Task<List<DebtorAgeing>> GetDebtorAgeingDebtorsAsync()
        {
            return await getDebtorAgeingAsync(-1, true, true);
        }

        /// <summary>
        /// Blocks the calling thread until the async query and enrichment finish.
        /// </summary>
        public static List<DebtorAgeing> GetDebtorAgeingDebtors()
        {
            return GetDebtorAgeingDebtorsAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Ageing for one account with uninvoiced items. Guests are excluded, and
        /// getDebtorAgeingAsync also skips them whenever an account ID above zero is given.
        /// </summary>
        public static async Task<List<DebtorAgeing>> GetDebtorAgeingDebtorAsync(int pAccID)
        {
            return await getDebtorAgeingAsync(pAccID, true, false);
        }

        /// <summary>
        /// Synchronous wrapper that blocks on GetDebtorAgeingDebtorAsync.
        /// </summary>
        public static List<DebtorAgeing> GetDebtorAgeingDebtor(int pAccID)
        {
            return GetDebtorAgeingDebtorAsync(pAccID).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Enriches debtors with invoice IDs, reservation IDs, and contact display text
        /// in batched queries to avoid per-row database calls.
        /// </summary>
        private static async Task enrichDebtorsAsync(List<DebtorAgeing> pDebtors)
        {
            // An empty or null list skips the round trip entirely.
            if (pDebtors == null || pDebtors.Count == 0)
            {
                return;
            }

            var accountIds = new System.Collections.Generic.HashSet<int>();
            var resIds = new System.Collections.Generic.HashSet<int>();
            var contactIds = new System.Collections.Generic.HashSet<int>();
            var hasNullNull = false;

            // Step 1: Categorize debtors and collect unique IDs
            foreach (var debtor in pDebtors)
            {
                // Each debtor falls into exactly one category by priority: account first, then
                // reservation, then contact, then none. A debtor with both an account and a
                // reservation is handled only as an account debtor.
                if (debtor.AccountID > 0)
                {
                    accountIds.Add(debtor.AccountID);
                }
                else if (debtor.ReservationID > 0)
                {
                    resIds.Add(debtor.ReservationID);
                }
                else if (debtor.ContactID > 0)
                {
                    contactIds.Add(debtor.ContactID);
                }
                else
                {
                    hasNullNull = true;
                }
            }

            // The IN lists are built from de-duplicated ints joined by commas, for example
            // "12,15,40". An empty list is never used, because each clause is guarded by its Count
            // check.
            var accountInList = string.Join(",", accountIds);
            var resInList = string.Join(",", resIds);
            var contactInList = string.Join(",", contactIds);

            var invoicesByAccount = new Dictionary<int, List<string>>();
            var invoicesByRes = new Dictionary<int, List<string>>();
            // Keyed as reservation and contact joined with an underscore, for example "120_45",
            // for reservation debtors that also carry a contact.
            var invoicesByResContact = new Dictionary<string, List<string>>();
            var invoicesByContact = new Dictionary<int, List<string>>();
            var invoicesNullNull = new List<string>();
            var reservationsByAccount = new Dictionary<int, List<string>>();
            var contactInfoByAccount = new Dictionary<int, string>();

            var hasAccountEnrichment = accountIds.Count > 0;

            // Step 2: Build a single batch query string
            var queryBuilder = new System.Text.StringBuilder();

            // Query 1: unified invoice IDs for all debtor types
            bool hasInvoiceQuery = accountIds.Count > 0 || resIds.Count > 0 || contactIds.Count > 0 || hasNullNull;
            // Each branch's WHERE clause mirrors the classification priority: reservation invoices
            // require AccountID IS NULL, and contact invoices require both AccountID and
            // ReservationID to be null. Invoice rows therefore fall into the same buckets as the
            // debtors they belong to.
            if (hasInvoiceQuery)
            {
                var baseQuery = $@"SELECT AccountID, ReservationID, ContactID, CAST(InvoiceID AS NVARCHAR(20)) AS InvoiceID
FROM SdInvoices WITH (NOLOCK) WHERE IsCancelled = {DatabaseHandler.SQLBoolean(false)}";
                var invoiceParts = new List<string>();

                if (accountIds.Count > 0)
                {
                    invoiceParts.Add($"{baseQuery} AND AccountID IN ({accountInList})");
                }

                if (resIds.Count > 0)
                {
                    invoiceParts.Add($"{baseQuery} AND AccountID IS NULL AND ReservationID IN ({resInList})");
                }

                if (contactIds.Count > 0)
                {
                    invoiceParts.Add($"{baseQuery} AND AccountID IS NULL AND ReservationID IS NULL AND ContactID IN ({contactInList})");
                }

                if (hasNullNull)
                {
                    invoiceParts.Add($"{baseQuery} AND AccountID IS NULL AND ReservationID IS NULL AND ContactID IS NULL");
                }

                // UNION ALL keeps every invoice row and returns them as one result set, which the
                // reader loop below depends on.
                queryBuilder.Append(string.Join(" UNION ALL ", invoiceParts));
            }

            // Query 2: reservation IDs + contact info for account debtors
            if (hasAccountEnrichment)
            {
                // The statements are separated only by a space, so the command runs as a
                // multi-statement batch that returns several result sets.
                if (queryBuilder.Length > 0)
                {
                    queryBuilder.Append(" ");
                }

                // UNION removes duplicates, so a reservation that names the same account as both
                // agent and other account is listed once for that account.
                queryBuilder.Append($@"SELECT Agent_AccountID AS AccountID, CAST(ReservationID AS NVARCHAR(20)) AS ReservationID
FROM SdReservations WITH (NOLOCK)
WHERE Agent_AccountID IN ({accountInList})
UNION
SELECT Other_AccountID AS AccountID, CAST(ReservationID AS NVARCHAR(20)) AS ReservationID
FROM SdReservations WITH (NOLOCK)
WHERE Other_AccountID IN ({accountInList})");

                // The third result set is ordered by AccountID then ContactID, so the first row
                // read for each account is its lowest ContactID.
                queryBuilder.Append($@" SELECT c.AccountID, c.Firstname + ' ' + c.Lastname + ' - ' + c.TelNumberWork + ' / ' + c.TelNumberCell AS ContactInfo
FROM {GarletorCache.GetSharedTableName("SdContacts")} c WITH (NOLOCK)
WHERE c.AccountID IN ({accountInList})
ORDER BY c.AccountID, c.ContactID");
            }

            // Step 3: Execute batched queries
            if (queryBuilder.Length > 0)
            {
                // Result sets arrive in the order appended: invoices, then reservations, then
                // contact text. The reader advances with NextResultAsync in that same order.
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(queryBuilder.ToString());
                    using (var reader = await DB.ExecuteReader(true))
                    {
                        // Result set 1: unified invoice IDs by debtor type
                        if (hasInvoiceQuery)
                        {
                            // ReservationID and ContactID are read with GetInt32 and InvoiceID
                            // with GetString, because the query casts the invoice ID to
                            // NVARCHAR(20).
                            while (await reader.ReadAsync())
                            {
                                var dAccId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                                var dResId = reader.IsDBNull(1) ? -1 : reader.GetInt32(1);
                                var dContactId = reader.IsDBNull(2) ? -1 : reader.GetInt32(2);
                                var invId = reader.GetString(3);

                                // The routing follows the same priority as the SQL clauses. A
                                // reservation invoice with a contact is stored under both the
                                // reservation key and the reservation_contact key, so reservation
                                // debtors can be matched either way.
                                if (dAccId > 0)
                                {
                                    if (!invoicesByAccount.ContainsKey(dAccId))
                                    {
                                        invoicesByAccount[dAccId] = new List<string>();
                                    }
                                    invoicesByAccount[dAccId].Add(invId);
                                }
                                else if (dResId > 0)
                                {
                                    if (!invoicesByRes.ContainsKey(dResId))
                                    {
                                        invoicesByRes[dResId] = new List<string>();
                                    }
                                    invoicesByRes[dResId].Add(invId);

                                    if (dContactId > 0)
                                    {
                                        var rcKey = dResId + "_" + dContactId;
                                        if (!invoicesByResContact.ContainsKey(rcKey))
                                        {
                                            invoicesByResContact[rcKey] = new List<string>();
                                        }
                                        invoicesByResContact[rcKey].Add(invId);
                                    }
                                }
                                else if (dContactId > 0)
                                {
                                    if (!invoicesByContact.ContainsKey(dContactId))
                                    {
                                        invoicesByContact[dContactId] = new List<string>();
                                    }
                                    invoicesByContact[dContactId].Add(invId);
                                }
                                else
                                {
                                    invoicesNullNull.Add(invId);
                                }
                            }

                            // Move past the invoice set only when more sets were appended. If
                            // there were no account debtors, the batch contains just the invoice
                            // query.
                            if (hasAccountEnrichment)
                            {
                                // Result set 2: reservation IDs by account
                                await reader.NextResultAsync();
                            }
                        }

                        // When this is true, hasInvoiceQuery is also true, since accountIds is
                        // non-empty, so the reader has already been advanced to the reservation
                        // set.
                        if (hasAccountEnrichment)
                        {
                            while (await reader.ReadAsync())
                            {
                                var dAccId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                                var resId = reader.GetString(1);
                                if (dAccId > 0)
                                {
                                    if (!reservationsByAccount.ContainsKey(dAccId))
                                    {
                                        reservationsByAccount[dAccId] = new List<string>();
                                    }
                                    reservationsByAccount[dAccId].Add(resId);
                                }
                            }

                            // Result set 3: contact display text by account
                            await reader.NextResultAsync();
                            // Only the first contact row per account is kept, which is the lowest
                            // ContactID because of the ORDER BY.
                            while (await reader.ReadAsync())
                            {
                                var dAccId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                                if (dAccId > 0 && !contactInfoByAccount.ContainsKey(dAccId))
                                {
                                    var raw = reader.IsDBNull(1) ? "" : reader.GetString(1);
                                    // Empty phone numbers leave separator fragments. For example
                                    // "John Smith -  / 123" becomes "John Smith 123", and a row
                                    // that trims to just "-  /" becomes empty. Otherwise one
                                    // trailing "/" or "-" is removed.
                                    var trimmed = raw.Trim().Replace("-  / ", "");
                                    // If the result is just the "- / " separator with no data, set to empty
                                    if (trimmed == "-  /")
                                    {
                                        trimmed = "";
                                    }
                                    // Remove trailing "/" or " - " separator if trailing nulls were concatenated
                                    else if (trimmed.EndsWith("/") || trimmed.EndsWith("-"))
                                    {
                                        trimmed = trimmed.Substring(0, trimmed.Length - 1);
                                    }
                                    contactInfoByAccount[dAccId] = trimmed;
                                }
                            }
                        }
                    }
                }
            }

            // Step 4: Map results back to debtors
            foreach (var debtor in pDebtors)
            {
                // Lookups use the same priority as collection. Any property whose key has no match
                // is left as the debtor already had it.
                if (debtor.AccountID > 0)
                {
                    if (invoicesByAccount.TryGetValue(debtor.AccountID, out var invList))
                    {
                        debtor.InvoiceIDs = invList.ToArray();
                    }

                    if (reservationsByAccount.TryGetValue(debtor.AccountID, out var resList))
                    {
                        debtor.ReservationIDs = resList.ToArray();
                    }

                    if (contactInfoByAccount.TryGetValue(debtor.AccountID, out var contactText))
                    {
                        debtor.ContactDisplayText = contactText;
                    }
                }
                else if (debtor.ReservationID > 0)
                {
                    // A reservation debtor's ReservationIDs is just its own ID as a string. No
                    // lookup is made.
                    debtor.ReservationIDs = new string[] { debtor.ReservationID.ToString() };

                    if (debtor.ContactID > 0)
                    {
                        // With a contact, only invoices carrying that same reservation and contact
                        // pair are assigned. Invoices for the reservation that have no contact are
                        // not included.
                        var rcKey = debtor.ReservationID + "_" + debtor.ContactID;
                        if (invoicesByResContact.TryGetValue(rcKey, out var invList))
                        {
                            debtor.InvoiceIDs = invList.ToArray();
                        }
                    }
                    else
                    {
                        // Without a contact, the debtor gets every invoice on the reservation,
                        // including ones tied to a contact.
                        if (invoicesByRes.TryGetValue(debtor.ReservationID, out var invList))
                        {
                            debtor.InvoiceIDs = invList.ToArray();
                        }
                    }
                }
                else if (debtor.ContactID > 0)
                {
                    if (invoicesByContact.TryGetValue(debtor.ContactID, out var invList))
                    {
                        debtor.InvoiceIDs = invList.ToArray();
                    }
                }
                else if (invoicesNullNull.Count > 0)
                {
                    // Every debtor with no account, reservation or contact receives the same
                    // shared list of unlinked invoices.
                    debtor.InvoiceIDs = invoicesNullNull.ToArray();
                }
            }
        }

        #endregion

        #region "Async Public Overloads"

        /// <summary>
        /// Dates the ageing by Methods.GetCurrentDate() and otherwise forwards the arguments
        /// unchanged.
        /// </summary>
        private static async Task<List<DebtorAgeing>> getDebtorAgeingAsync(
            int pAccountID,
            bool pIncludeUninvoiced,
            bool pIncludeGuests)
        {
            return await getDebtorAgeingAsync(pAccountID, pIncludeUninvoiced, pIncludeGuests, Methods.GetCurrentDate());
        }

        #endregion

        #region "Legacy Public Overloads"

        /// <summary>
        /// Synchronous form that blocks on the async overload.
        /// </summary>
        private static List<DebtorAgeing> getDebtorAgeing(int pAccountID, bool pIncludeUninvoiced, bool pIncludeGuests)
        {
            return getDebtorAgeingAsync(pAccountID, pIncludeUninvoiced, pIncludeGuests).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Concatenates SQL fragments into one batch and passes it to getDebtorsAsync, then
        /// enriches the result. Invoice, allocation, payment and expense fragments are always
        /// included. Reservation and charge fragments are added only when uninvoiced items are
        /// wanted.
        /// </summary>
        private static async Task<List<DebtorAgeing>> getDebtorAgeingAsync(
            int pAccountID,
            bool pIncludeUninvoiced,
            bool pIncludeGuests,
            DateTime pDate)
        {
            var debtors = new List<DebtorAgeing>();

            var query = "";
            query += " " + invoicesSQL(totAgeing.Total, pAccountID);
            query += " " + guestDebtorsAllocationsSQL(totAgeing.Total, pAccountID);

            if (pIncludeUninvoiced)
            {
                query += " " + reservationsSQL(totAgeing.Total, pAccountID);
                query += " " + chargesSQL(totAgeing.Total, pAccountID);
            }

            query += " " + paymentsSQL(totAgeing.Total, pAccountID);
            query += " " + expensesSQL(totAgeing.Total, pAccountID);

            // Guest debtors are added only for the all-debtor request, where pAccountID is zero or
            // negative, so a single-account request never contains them even when pIncludeGuests
            // is true.
            if (pIncludeGuests && pAccountID <= 0)
            {
                query += " " + guestDebtorsGuestsSQL(totAgeing.Total, false);
            }

            // @Date1 is the only parameter bound to the batch, so every fragment can refer only to
            // @Date1 and no other parameter.
            var par = new DBParam
            {
                Name = "@Date1",
                DBType = DbType.DateTime,
                Value = pDate
            };

            // getDebtorsAsync fills the list before enrichment. enrichDebtorsAsync uses the
            // AccountID, ReservationID and ContactID already set on each debtor.
            await getDebtorsAsync(debtors, query, par, totAgeing.Total);

            // Batch enrichment for invoices, reservations and contact info
            await enrichDebtorsAsync(debtors);

            return debtors;
        }

        /// <summary>
        /// Synchronous form of the dated overload.
        /// </summary>
        private static List<DebtorAgeing> getDebtorAgeing(int pAccountID, bool pIncludeUninvoiced, bool pIncludeGuests, DateTime pDate)
        {
            return getDebtorAgeingAsync(pAccountID, pIncludeUninvoiced, pIncludeGuests, pDate).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns the Balance of the first ageing entry for the account, or zero when the list is
        /// null or empty.
        /// </summary>
        public static decimal GetDebtorAgeingDebtorBalance(int pAccountID)
        {
            var debtorInfo = GetDebtorAgeingDebtor(pAccountID);

            if ((debtorInfo != null) && (debtorInfo.Count > 0))
            {
                return debtorInfo[0].Balance;
            }
            return decimal.Zero;
        }

        /// <summary>
        /// Forwards to the full overload with pForceGuest set to false.
        /// </summary>
        private static void getDebtors(
            ref List<DebtorAgeing> debtors,
            string pSQL,
            DBParam pPar,
            totAgeing pAgeing,
            IDatabase DB = null,
            DbTransaction pDBTran = null)
        {
            getDebtors(ref debtors, pSQL, pPar, pAgeing, false, DB, pDBTran);
        }

        /// <summary>
        /// Runs the batch on the given handler and transaction, or on a new handler when none is
        /// passed. Each result set is handed in turn to the reader-based overload.
        /// </summary>
        private static void getDebtors(
            ref List<DebtorAgeing> debtors,
            string pSQL,
            DBParam pPar,
            totAgeing pAgeing,
            bool pForceGuest,
            IDatabase DB = null,
            DbTransaction pDBTran = null)
        {
            // Records whether this method owns the handler. Only a handler created here is
            // disposed, and a caller's handler and transaction stay open.
            var freeDB = DB == null;

            try
            {
                if (freeDB)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }

                // Blocks the current thread for 100 ms before the command is built.
                Task.Delay(100).GetAwaiter().GetResult();

                DB.CreateCommand(pSQL, pDBTran);

                DB.SetCommandTimeout(0);

                DB.AddParameter(pPar.Name, pPar.DBType, pPar.Value);

                // .Result waits synchronously for the async reader.
                using (var SQLdta = DB.ExecuteReader(true).Result)
                {
                    getDebtors(ref debtors, DB, SQLdta, pAgeing, pForceGuest);
                    // The first result set is processed before the loop, and NextResult moves
                    // through any further sets until none remain.
                    while (SQLdta.NextResult())
                    {
                        getDebtors(ref debtors, DB, SQLdta, pAgeing, pForceGuest);
                    }
                }
            }
            finally
            {
                // The null check covers the case where GetDatabaseHandler itself threw before DB
                // was assigned.
                if (freeDB && DB != null)
                {
                    DB.Dispose();
                }
            }
        }

        #endregion
    }
}
