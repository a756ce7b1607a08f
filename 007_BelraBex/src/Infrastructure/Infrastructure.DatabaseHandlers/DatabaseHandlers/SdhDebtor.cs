/*
 * Builds SQL Server queries that age debtor balances into buckets, runs them, and merges each
 * result row into a shared list of DebtorAgeing entries. The two SQL builders each return non-zero
 * grouped balances: one for guest transactions that have no account and are not on an open
 * unallocated invoice link, the other for account transactions on allocated invoice links. Both
 * wrap their grouping in an outer query that returns the same eleven columns. getDebtorsAsync runs
 * one such query and hands every result set to getDebtors, which matches rows to existing entries
 * through a dictionary keyed on account, reservation and contact. Repeated calls for different
 * buckets therefore add into the same entries. The string helpers produce comma-led SQL fragments
 * that list invoice or reservation IDs, and GetDebtorAlloctions returns a single allocation total
 * through loadAllocationsTotal.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Data.Odbc;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    public partial class SdhDebtor
    {

        #region Guest Ageing

        /// <summary>
        /// Builds the guest ageing query for one bucket. The inner query sums uncancelled
        /// transactions that have a reservation but no account. It skips any transaction that has
        /// an invoice link row that is neither cancelled nor allocated. pAgeAnalasys chooses
        /// between a strict departure-date window and a wider filter that also keeps invoiced,
        /// departed or cancelled reservations.
        /// </summary>
        private static string guestDebtorsGuestsSQL(Infrastructure.Common.Enums.totAgeing pAgeing, bool pAgeAnalasys)
        {
            string vSQL = "SELECT " +
                "t.AccountID," +
                "t.ReservationID," +
                "t.ContactID," +
                "SUM(t.Amount) AS Balance" +
                " FROM SdTransactions t WITH (NOLOCK)" +
                " INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=t.ReservationID" +
                " WHERE t.Cancel_TransactionID IS NULL" +
                " AND t.AccountID IS NULL" +
                " AND t.ReservationID IS NOT NULL" +
                " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK)" +
                "   WHERE xi.TransactionID=t.TransactionID" +
                "   AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                "   AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ")";

            // With age analysis, a reservation counts only if it departed before @Date1. For every
            // bucket except totAll and tot120Days it must also have departed on or after @Date2,
            // giving the half-open range [@Date2, @Date1). The two open-ended buckets have no
            // lower bound.
            if (pAgeAnalasys)
            {

                //pAgeing  : totAgeing.totCurrent:=0, totAgeing.tot7Days:=1; totAgeing.tot30Days:=2; totAgeing.tot60Days:=3; totAgeing.tot90Days:=4; totAgeing.tot120Days:=5; totAgeing.totAll:=6
                vSQL += " AND (R.DateDepart<@Date1";

                //All After Dirst then dont use previous
                if (pAgeing != Infrastructure.Common.Enums.totAgeing.totAll && pAgeing != Infrastructure.Common.Enums.totAgeing.tot120Days)
                {
                    vSQL += " AND R.DateDepart>=@Date2";
                }
                vSQL += ")";
            }
            else
            {

                // Without age analysis, a reservation qualifies under any of three conditions. The
                // same contact holds an uncancelled, account-less invoice on it, or it falls in
                // the departure window with the same @Date2 rule, or its status is Departed or
                // Cancelled.
                vSQL += " AND (" +
                    "(t.ReservationID IN (" + "SELECT inv.ReservationID " +
                        "FROM SdInvoices inv WITH (NOLOCK) " +
                        "WHERE inv.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
                        "AND inv.ContactID=t.ContactID AND inv.AccountID IS NULL AND inv.ReservationID IS NOT NULL)" +
                    ") OR " +


                        "((R.DateDepart<@Date1" +
                        //All After Dirst then dont use previous
                        (pAgeing != Infrastructure.Common.Enums.totAgeing.totAll && pAgeing != Infrastructure.Common.Enums.totAgeing.tot120Days ?
                             " AND R.DateDepart>=@Date2" : "")
                        + ") OR (" +
                            "(R.ReservationStatusID=" + Convert.ToInt32(ReservationStatus.Departed) + ") OR " +
                            "(R.ReservationStatusID=" + Convert.ToInt32(ReservationStatus.Cancelled) + ")))" +

                    ")";
            }

            // HAVING drops groups whose amounts net to exactly zero, so settled reservations never
            // reach getDebtors.
            vSQL += " GROUP BY " +
            "t.AccountID, " +
            "t.ReservationID, " +
            "t.ContactID " +
            "HAVING SUM(t.Amount) <> 0";

            // The column order is fixed because getDebtors reads by ordinal: 0 AccountID, 1
            // ReservationID, 2 ContactID, 3 account name, 4 contact name, 5 group, 6 arrival, 7
            // account comment, 8 remarks, 9 balance, 10 account type. The inner query keeps only
            // NULL AccountID, so the account columns come back NULL here. The ISNULL concatenation
            // makes column 4 at least a single space even when no contact matches.
            return "SELECT " +
                "Agg.AccountID," +
                "Agg.ReservationID," +
                "Agg.ContactID," +
                "A.Name," +
                "ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,'')," +
                "R.GroupName," +
                "R.DateArrival," +
                "A.Comment," +
                "R.Remarks," +
                "Agg.Balance," +
                "A.AccountTypeID" +
                " FROM (" + vSQL + ") AS Agg" +
                " LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID" +
                " LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = Agg.AccountID" +
                " LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Agg.ContactID" +

                " ORDER BY Agg.AccountID,Agg.ReservationID,Agg.ContactID";
        }

        /// <summary>
        /// Builds the allocation ageing query for one bucket. It sums uncancelled transactions that
        /// carry both an account and a reservation and that have an invoice link row which is
        /// uncancelled and allocated. Grouping is by account and reservation only.
        /// </summary>
        private static string guestDebtorsAllocationsSQL(Infrastructure.Common.Enums.totAgeing pAgeing, int pAccountID)
        {
            // A positive pAccountID is written into the SQL as an integer literal to restrict the
            // query to that account. Zero or a negative value leaves all accounts in.
            string vSendAccountID = pAccountID > 0 ? " AND t.AccountID = " + pAccountID.ToString() : "";

            string vSQL = "SELECT t.AccountID," +
                "t.ReservationID," +
                "SUM(t.Amount) AS Balance" +
                " FROM SdTransactions t WITH (NOLOCK)" +
                " WHERE t.Cancel_TransactionID IS NULL" +
                " AND t.AccountID IS NOT NULL" + vSendAccountID +
                " AND t.ReservationID IS NOT NULL" +
                " AND EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=t.TransactionID" +

                "   AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                "   AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ")";

            // Unlike the guest query, this filters on transaction dates, not departure. For
            // bounded buckets a row must be effective on or before @Date1 with a bank date after
            // @Date2. totAll and tot120Days apply only the @Date1 cutoff.
            if (pAgeing != Infrastructure.Common.Enums.totAgeing.totAll && pAgeing != Infrastructure.Common.Enums.totAgeing.tot120Days)
            {
                //currentID:=0, Days7=1; Days30!=2; Days60:=3; Days90:=4; Days120!=5; totAll=6
                vSQL += " AND t.DateEffective<=@Date1";
                vSQL += " AND t.BankDate>@Date2";
            }
            else
            {
                vSQL += " AND t.DateEffective<=@Date1";
            }

            vSQL += " GROUP BY " +
            "t.AccountID, " +
            "t.ReservationID " +
            "HAVING SUM(t.Amount) <> 0";

            // Keeps the same eleven-column layout as the guest query so getDebtors can read both.
            // ContactID is returned as NULL, which getDebtors turns into -1. The contact name is
            // taken through the reservation's ContactID.
            return "SELECT " +
                "Agg.AccountID," +
                "Agg.ReservationID," +
                "NULL," +
                "A.Name," +
                "ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,'')," +
                "R.GroupName," +
                "R.DateArrival," +
                "A.Comment," +
                "R.Remarks," +
                "Agg.Balance," +
                "A.AccountTypeID" +
                " FROM (" + vSQL + ") AS Agg" +
                " LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = Agg.AccountID" +
                " LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID" +
                " LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID" +
                " ORDER BY Agg.AccountID,Agg.ReservationID";
        }

        /// <summary>
        /// Runs one ageing query and merges its rows into pDebtors for the bucket given by pAgeing.
        /// It uses the caller's database and transaction when DB is supplied; otherwise it opens
        /// its own handler and disposes it in the finally block. Only the single parameter pPar is
        /// bound to the command.
        /// </summary>
        private static async System.Threading.Tasks.Task getDebtorsAsync(List<Infrastructure.Common.Structs.DebtorAgeing> pDebtors, string pSQL, Infrastructure.Common.Structs.DBParam pPar
            , Infrastructure.Common.Enums.totAgeing pAgeing, DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            bool doDispose = DB == null;
            try
            {
                if (doDispose) DB = DatabaseHandler.GetDatabaseHandler("");

                DB.CreateCommand(pSQL, pDBTran);
                DB.SetCommandTimeout(0);
                DB.AddParameter(pPar.Name, pPar.DBType, pPar.Value);

                // Indexes the entries already in the list by ID triple before reading, so rows
                // from this bucket add onto entries created by earlier calls for other buckets. If
                // two entries share a triple, the later index wins.
                Dictionary<DebtorKey, int> debtorMap = new Dictionary<DebtorKey, int>();
                for (int i = 0; i < pDebtors.Count; i++)
                {
                    var d = pDebtors[i];
                    debtorMap[new DebtorKey(d.AccountID, d.ReservationID, d.ContactID)] = i;
                }

                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    getDebtors(pDebtors, debtorMap, SQLdta, pAgeing);
                    // Every further result set in the batch is merged through the same dictionary.
                    while (await SQLdta.NextResultAsync())
                    {
                        getDebtors(pDebtors, debtorMap, SQLdta, pAgeing);
                    }
                }
            }
            catch (Exception err)
            {
                // Logs against the active venue and rethrows, so the caller still sees the
                // failure.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "Could not load debtor ageing", err);
                throw;
            }
            finally
            {
                if (doDispose && DB != null) DB.Dispose();
            }
        }
        /// <summary>
        /// Consumes the current result set row by row. NULL IDs become -1 and a NULL balance
        /// becomes 0 before matching.
        /// </summary>
        private static void getDebtors(List<Infrastructure.Common.Structs.DebtorAgeing> pDebtors, Dictionary<DebtorKey, int> pDebtorMap, System.Data.Common.DbDataReader pSQLdta, Infrastructure.Common.Enums.totAgeing pAgeing)
        {
            while (pSQLdta.Read())
            {
                int pAccID = pSQLdta.IsDBNull(0) ? (int)-1 : pSQLdta.GetInt32(0);
                int pResID = pSQLdta.IsDBNull(1) ? (int)-1 : pSQLdta.GetInt32(1);
                int pConID = pSQLdta.IsDBNull(2) ? (int)-1 : pSQLdta.GetInt32(2);
                decimal vBalance = pSQLdta.IsDBNull(9) ? 0M : pSQLdta.GetDecimal(9);

                bool vIsZero = false;

                    // Each listed bucket applies the same SdlCache.IsZero test. An ageing value
                    // outside these cases leaves vIsZero false.
                    switch (pAgeing)
                    {
                        case Infrastructure.Common.Enums.totAgeing.totAll:
                            vIsZero = SdlCache.IsZero(vBalance);
                            break;
                        case Infrastructure.Common.Enums.totAgeing.totCurrent:
                            vIsZero = SdlCache.IsZero(vBalance);
                            break;
                        case Infrastructure.Common.Enums.totAgeing.tot7Days:
                            vIsZero = SdlCache.IsZero(vBalance);
                            break;
                        case Infrastructure.Common.Enums.totAgeing.tot30Days:
                            vIsZero = SdlCache.IsZero(vBalance);
                            break;
                        case Infrastructure.Common.Enums.totAgeing.tot60Days:
                            vIsZero = SdlCache.IsZero(vBalance);
                            break;
                        case Infrastructure.Common.Enums.totAgeing.tot90Days:
                            vIsZero = SdlCache.IsZero(vBalance);
                            break;
                        case Infrastructure.Common.Enums.totAgeing.tot120Days:
                            vIsZero = SdlCache.IsZero(vBalance);
                            break;
                    }

                // Rows whose balance counts as zero neither update an entry nor create one.
                if (!vIsZero)
                {
                    var key = new DebtorKey(pAccID, pResID, pConID);
                    // A matching triple means the balance is added to that entry's field for this
                    // bucket. For example, a triple seen with 50 in a totCurrent pass and 20 in a
                    // tot30Days pass ends as one entry with Current 50 and Days30 20.
                    if (pDebtorMap.TryGetValue(key, out int idx))
                    {
                        Infrastructure.Common.Structs.DebtorAgeing vDebtor = pDebtors[idx];
                        switch (pAgeing)
                        {
                            case Infrastructure.Common.Enums.totAgeing.totAll:
                                vDebtor.Balance += vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.totCurrent:
                                vDebtor.Current += vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.tot7Days:
                                vDebtor.Days7 += vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.tot30Days:
                                vDebtor.Days30 += vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.tot60Days:
                                vDebtor.Days60 += vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.tot90Days:
                                vDebtor.Days90 += vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.tot120Days:
                                vDebtor.Days120 += vBalance;
                                break;
                        }

                        // Storing the entry back at idx keeps the change in the list even when
                        // DebtorAgeing is a value type and the read produced a copy.
                        pDebtors[idx] = vDebtor;
                    }
                    else
                    {
                        // For an unseen triple, the descriptive fields come from this row, and
                        // later rows with the same key only add amounts.
                        Infrastructure.Common.Structs.DebtorAgeing vDebtor = new Infrastructure.Common.Structs.DebtorAgeing();
                        vDebtor.AccountID = pAccID;
                        vDebtor.ReservationID = pResID;
                        vDebtor.ContactID = pConID;
                        // The name prefers the account name, then the contact name, then
                        // "Unspecified".
                        vDebtor.DebtorName = pSQLdta.IsDBNull(3) ? (pSQLdta.IsDBNull(4) ? "Unspecified" : pSQLdta.GetString(4)) : pSQLdta.GetString(3);

                        // Rows with a positive AccountID get group "n/a" and SqlDateTime.MinValue
                        // as arrival. Guest rows take the reservation's group and arrival, falling
                        // back to empty text and MinValue.
                        vDebtor.GroupName = vDebtor.AccountID > 0 ? "n/a" : pSQLdta.IsDBNull(5) ? "" : pSQLdta.GetString(5);
                        vDebtor.Arrival = vDebtor.AccountID > 0 ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : pSQLdta.IsDBNull(6) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : pSQLdta.GetDateTime(6);
                        // Comments prefer the account comment and fall back to the reservation
                        // remarks, then empty text.
                        vDebtor.Comments = pSQLdta.IsDBNull(7) ? (pSQLdta.IsDBNull(8) ? "" : pSQLdta.GetString(8)) : pSQLdta.GetString(7);

                        // Only this bucket's field is set. The other buckets keep their default
                        // until a later pass adds to them.
                        switch (pAgeing)
                        {
                            case Infrastructure.Common.Enums.totAgeing.totAll:
                                vDebtor.Balance = vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.totCurrent:
                                vDebtor.Current = vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.tot7Days:
                                vDebtor.Days7 = vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.tot30Days:
                                vDebtor.Days30 = vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.tot60Days:
                                vDebtor.Days60 = vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.tot90Days:
                                vDebtor.Days90 = vBalance;
                                break;
                            case Infrastructure.Common.Enums.totAgeing.tot120Days:
                                vDebtor.Days120 = vBalance;
                                break;
                        }
                        // A missing account type is stored as -1.
                        vDebtor.AccountTypeID = pSQLdta.IsDBNull(10) ? -1 : pSQLdta.GetInt32(10);

                        // Account-less rows, whose NULL AccountID was turned into -1, also keep
                        // the trimmed contact name. The single space produced for a missing
                        // contact trims to empty.
                        if (pAccID <= 0)
                        {
                            vDebtor.ContactDisplayText = (pSQLdta.IsDBNull(4) ? "" : pSQLdta.GetString(4)).Trim();
                        }

                        pDebtors.Add(vDebtor);
                        // Registering the new index lets later rows with the same triple, in this
                        // result set or the next, merge into this entry.
                        pDebtorMap[key] = pDebtors.Count - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a SQL fragment that starts with a comma, so it can be appended to a select list.
        /// The arguments are column expressions spliced in as text. The fragment yields the
        /// uncancelled invoice IDs as a comma-terminated string such as "101,102,". A scalar FOR
        /// XML PATH('') subquery with no matching rows yields NULL.
        /// </summary>
        private static string getDebtorInvoicesSQLString(string pAccountIDStr, string pContactIDStr, string pReservationIDStr)
        {
            // With a non-null account, that account's invoices are listed. Without one, the branch
            // depends on which of reservation and contact are present. For example, reservation 12
            // with a NULL contact lists every account-less invoice on reservation 12, whatever its
            // contact.
            return ",(CASE WHEN " + pAccountIDStr + " IS NULL THEN" +

                    " (CASE WHEN " + pReservationIDStr + " IS NOT NULL AND " + pContactIDStr + " IS NOT NULL THEN (SELECT CAST(Inv.InvoiceID AS NVARCHAR) + ',' as [text()] " +
                    " FROM SdInvoices Inv WITH (NOLOCK) WHERE Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND Inv.AccountID IS NULL AND Inv.ReservationID = " + pReservationIDStr + " AND Inv.ContactID = " + pContactIDStr + " FOR XML PATH('')) ELSE" +

                    " (CASE WHEN " + pReservationIDStr + " IS NOT NULL AND " + pContactIDStr + " IS NULL THEN (SELECT CAST(Inv.InvoiceID AS NVARCHAR) + ',' as [text()] " +
                    " FROM SdInvoices Inv WITH (NOLOCK) WHERE  Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND Inv.AccountID IS NULL AND Inv.ReservationID = " + pReservationIDStr + " FOR XML PATH('')) ELSE" +

                    " (CASE WHEN " + pReservationIDStr + " IS NULL AND " + pContactIDStr + " IS NOT NULL THEN (SELECT CAST(Inv.InvoiceID AS NVARCHAR) + ',' as [text()] " +
                    " FROM SdInvoices Inv WITH (NOLOCK) WHERE Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND Inv.AccountID IS NULL AND Inv.ReservationID IS NULL  AND Inv.ContactID = " + pContactIDStr + " FOR XML PATH('')) ELSE" +

                    " (SELECT CAST(Inv.InvoiceID AS NVARCHAR) + ',' as [text()] " +
                    " FROM SdInvoices Inv WITH (NOLOCK) WHERE Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND Inv.AccountID IS NULL AND Inv.ReservationID IS NULL FOR XML PATH(''))" +

                    " END)" +
                    " END)" +
                    " END)" +
                    " ELSE" +
                    " (SELECT CAST(Inv.InvoiceID AS NVARCHAR) + ',' as [text()] " +
                    " FROM SdInvoices Inv WITH (NOLOCK) WHERE Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND Inv.AccountID = " + pAccountIDStr + " FOR XML PATH('')) " +
                    " END)";
        }

        /// <summary>
        /// Comma-led fragment for reservation IDs. When the account is NULL it returns the
        /// reservation expression itself as "12,". Otherwise it lists every reservation where the
        /// account is the agent or the other account, such as "5,9,".
        /// </summary>
        private static string getDebtorReservationSQLString(string pAccountIDStr, string pReservationIDStr)
        {
            return ",(CASE WHEN " + pAccountIDStr + " IS NULL THEN (SELECT CAST(" + pReservationIDStr + " AS NVARCHAR) + ',' as [text()]) ELSE" +
                        " (SELECT CAST(Res.ReservationID AS NVARCHAR) + ',' as [text()] " +
                        " FROM SdReservations Res WITH (NOLOCK) WHERE ((Res.Agent_AccountID = " + pAccountIDStr + ") OR (Res.Other_AccountID = " + pAccountIDStr + ")) " +
                        "  FOR XML PATH(''))" +
                    " END)";
        }

        /// <summary>
        /// Overload that passes -1 as the account ID.
        /// </summary>
        public static async System.Threading.Tasks.Task<decimal> GetDebtorAlloctions(int pResID
            , DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            return await GetDebtorAlloctions(-1, pResID, DB, pDBTran);
        }

        public static async System.Threading.Tasks.Task<decimal> GetDebtorAlloctions(int pAccountID, int pResID
            , DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            List<Infrastructure.Common.Structs.DBParam> vParams = new List<Infrastructure.Common.Structs.DBParam>();
            vParams.Add(new Infrastructure.Common.Structs.DBParam() { Name = "@Date1", DBType = System.Data.DbType.DateTime, Value = Infrastructure.Common.Utilities.Methods.GetCurrentDate() });
            vParams.Add(new Infrastructure.Common.Structs.DBParam() { Name = "@ReservationID", DBType = System.Data.DbType.Int32, Value = pResID });
            vParams.Add(new Infrastructure.Common.Structs.DBParam() { Name = "@AccountID", DBType = System.Data.DbType.Int32, Value = pAccountID });
            return await loadAllocationsTotal(allocationsSumSQL(pAccountID, pResID), vParams, DB, pDBTran);
        }

        /// <summary>
        /// Uses the same borrowed-or-owned database handling as getDebtorsAsync but binds every
        /// parameter in pPars. It waits 100 ms before creating the command. Exceptions are not
        /// logged here; the finally block still disposes an owned handler.
        /// </summary>
        private static async System.Threading.Tasks.Task<decimal> loadAllocationsTotal(string pSQL, List<Infrastructure.Common.Structs.DBParam> pPars
            , DatabaseInterface.IDatabase pDB, System.Data.Common.DbTransaction pDBTran)
        {
            DatabaseInterface.IDatabase DB = pDB;
            bool doDispose = DB == null;
            try
            {
                if (doDispose) DB = DatabaseHandler.GetDatabaseHandler("");

                await System.Threading.Tasks.Task.Delay(100);

                DB.CreateCommand(pSQL, pDBTran);
                DB.SetCommandTimeout(0);
                foreach (Infrastructure.Common.Structs.DBParam vPar in pPars) DB.AddParameter(pName: vPar.Name, pType: vPar.DBType, pValue: vPar.Value);

                using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    // Returns column 0 of the first row through DB.SQLGetDecimal, or 0 when the
                    // reader has no rows.
                    return await SQLdta.ReadAsync() ? await DB.SQLGetDecimal(SQLdta, 0) : 0M;
                }
            }
            finally
            {
                if (doDispose) DB.Dispose();
            }

        }
        #endregion


    }
}
