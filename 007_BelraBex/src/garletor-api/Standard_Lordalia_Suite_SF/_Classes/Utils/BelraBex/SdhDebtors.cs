/*
 * Reads debtor figures from the database and emails statements to debtors with open balances. Load
 * builds a model with four Function entries, one per reservation status group (in-house,
 * confirmed, provisional and departed). A count query and a sum query fill each entry, and both
 * are chosen by the same enum value. EmailAllStatements filters the ageing debtor list and renders
 * a statement for each debtor from a template cached by document type. It sends the statements
 * with venue copies, then saves a note and returns a flag and message set by the per-debtor error
 * handling. The nested classes build report data: per-account and per-guest transaction totals as
 * at a date, and closing debtor or in-house balances for a sales reconciliation, where the
 * in-house report calls the debtors query with a different ledger type.
 */
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Has no fields, so calls share no state; each query method opens and disposes its own
    /// database handler.
    /// </summary>
    public class SdhDebtors
    {
        #region Functions
        /// <summary>
        /// Fills all four sections strictly one after another, each awaiting a count and then an
        /// amount, so one call makes eight database round trips in sequence. Any query failure
        /// comes out of here as the wrapped exception raised in getCount or getAmount, and the
        /// partly filled model is discarded.
        /// </summary>
        public static async Task<SdhDebtorsModel> Load(int accountID)
        {
            var debtors = new SdhDebtorsModel();
            // Zero or negative IDs return a model whose four sections are left at their defaults,
            // and no query runs.
            if (accountID <= 0) return debtors;

            // Each property is set independently of the others; the order here only fixes the
            // order of database calls.
            debtors.InhouseRes = await inhouse(accountID);
            debtors.ConfirmedRes = await confirmed(accountID);
            debtors.ProvisionalRes = await provisional(accountID);
            debtors.ActiveoutRes = await activeout(accountID);

            return debtors;
        }

        /// <summary>
        /// Pairs the in-house enum value with its label, then fills count and amount through the
        /// shared query methods; confirmed, provisional and activeout follow the same shape with
        /// their own enum value.
        /// </summary>
        private static async Task<Function> inhouse(int accountID)
        {
            Function function = new Function()
            {
                mFunction = Enums.functions.SP_DEBTORS_INHOUSE,
                mDescription = "Inhouse Structs.Reservations",
            };

            // Count and amount come from two separate queries run one after the other, not from a
            // single statement.
            function.mCount = await getCount(accountID, Enums.functions.SP_DEBTORS_INHOUSE);
            function.mAmount = await getAmount(accountID, Enums.functions.SP_DEBTORS_INHOUSE);

            return function;
        }

        /// <summary>
        /// Same shape as inhouse; the Confirmed reservation status is selected inside getCount and
        /// getAmount by this enum value.
        /// </summary>
        private static async Task<Function> confirmed(int accountID)
        {
            Function function = new Function()
            {
                mFunction = Enums.functions.SP_DEBTORS_CONFIRMED,
                mDescription = "Confirmed Structs.Reservations",
            };

            function.mCount = await getCount(accountID, Enums.functions.SP_DEBTORS_CONFIRMED);
            function.mAmount = await getAmount(accountID, Enums.functions.SP_DEBTORS_CONFIRMED);

            return function;
        }

        /// <summary>
        /// Same shape as inhouse, keyed to the provisional value, which maps to the Provisional
        /// reservation status in both query methods.
        /// </summary>
        private static async Task<Function> provisional(int accountID)
        {
            Function function = new Function()
            {
                mFunction = Enums.functions.SP_DEBTORS_PROVISIONAL,
                mDescription = "Provisional Structs.Reservations",
            };

            function.mCount = await getCount(accountID, Enums.functions.SP_DEBTORS_PROVISIONAL);
            function.mAmount = await getAmount(accountID, Enums.functions.SP_DEBTORS_PROVISIONAL);

            return function;
        }

        /// <summary>
        /// The active-out section maps to the Departed reservation status in both getCount and
        /// getAmount.
        /// </summary>
        private static async Task<Function> activeout(int accountID)
        {
            Function function = new Function()
            {
                mFunction = Enums.functions.SP_DEBTORS_ACTIVE_OUT,
                mDescription = "Active Out Structs.Reservations",
            };

            function.mCount = await getCount(accountID, Enums.functions.SP_DEBTORS_ACTIVE_OUT);
            function.mAmount = await getAmount(accountID, Enums.functions.SP_DEBTORS_ACTIVE_OUT);

            return function;
        }

        /// <summary>
        /// Counts distinct active reservations where the given account is the agent and the status
        /// matches functionType. Only the four debtor enum values build a query text; the four
        /// branches differ only in the status ID.
        /// </summary>
        private static async Task<int> getCount(int accountID, Enums.functions functionType)
        {
            string sql = "";

            switch (functionType)
            {
                case Enums.functions.SP_DEBTORS_INHOUSE:
                    // Status ID and the SQL form of true are written into the text as literals;
                    // with accountID 42 the filter ends in Agent_AccountID=42. DISTINCT keeps a
                    // reservation from being counted twice.
                    sql = "SELECT COUNT(DISTINCT SdReservations.ReservationID) "
                        + "FROM SdReservations WITH (NOLOCK) "
                        + "WHERE SdReservations.ReservationStatusID=" + ((int)Enums.ReservationStatus.InHouse).ToString() + " "
                        + "AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
                        + "AND SdReservations.Agent_AccountID=" + accountID.ToString();
                    break;
                case Enums.functions.SP_DEBTORS_PROVISIONAL:
                    sql = "SELECT COUNT(DISTINCT SdReservations.ReservationID) "
                        + "FROM SdReservations WITH (NOLOCK) "
                        + "WHERE SdReservations.ReservationStatusID=" + ((int)Enums.ReservationStatus.Provisional).ToString() + " "
                        + "AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
                        + "AND SdReservations.Agent_AccountID=" + accountID.ToString();
                    break;
                case Enums.functions.SP_DEBTORS_CONFIRMED:
                    sql = "SELECT COUNT(DISTINCT SdReservations.ReservationID) "
                        + "FROM SdReservations WITH (NOLOCK) "
                        + "WHERE SdReservations.ReservationStatusID=" + ((int)Enums.ReservationStatus.Confirmed).ToString() + " "
                        + "AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
                        + "AND SdReservations.Agent_AccountID=" + accountID.ToString();
                    break;
                case Enums.functions.SP_DEBTORS_ACTIVE_OUT:
                    sql = "SELECT COUNT(DISTINCT SdReservations.ReservationID) "
                        + "FROM SdReservations WITH (NOLOCK) "
                        + "WHERE SdReservations.ReservationStatusID=" + ((int)Enums.ReservationStatus.Departed).ToString() + " "
                        + "AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
                        + "AND SdReservations.Agent_AccountID=" + accountID.ToString();
                    break;
            }

            try
            {
                // The using blocks dispose reader and handler on every exit, including the early
                // return from inside them.
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql, null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // COUNT without GROUP BY returns one row, so this read normally succeeds;
                        // a null value becomes 0, and the 0 after the try covers a reader with no
                        // row.
                        if (await SQLdta.ReadAsync())
                        {
                            return await SQLdta.IsDBNullAsync(0) ? 0 : SQLdta.GetInt32(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including opening the connection, is rethrown with the original as
                // InnerException, so Load stops at the first failing query.
                throw (new Exception("Could not do count", ex));
            }

            return 0;
        }

        /// <summary>
        /// Sums the amounts of non-cancelled transactions that are posted to the account and belong
        /// to active reservations in the matching status where the same account is also the agent.
        /// Cancelled rows are those with Cancel_TransactionID set.
        /// </summary>
        private static async Task<decimal> getAmount(int accountID, Enums.functions functionType)
        {
            string sql = "";

            switch (functionType)
            {
                case Enums.functions.SP_DEBTORS_INHOUSE:
                    // The inner join keeps only transactions tied to a reservation, and each
                    // transaction row adds its amount once; for example, charges of 100 and 50 on
                    // one in-house booking for this account give 150.
                    sql = "SELECT SUM(SdTransactions.Amount) "
                        + "FROM SdTransactions WITH (NOLOCK) "
                        + "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
                        + "WHERE SdReservations.ReservationStatusID=" + ((int)Enums.ReservationStatus.InHouse).ToString() + " "
                        + "AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
                        + "AND SdTransactions.Cancel_TransactionID IS NULL "
                        + "AND SdReservations.Agent_AccountID=" + accountID.ToString() + " "
                        + "AND SdTransactions.AccountID=" + accountID.ToString();
                    break;
                case Enums.functions.SP_DEBTORS_PROVISIONAL:
                    sql = "SELECT SUM(SdTransactions.Amount) "
                        + "FROM SdTransactions WITH (NOLOCK) "
                        + "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
                        + "WHERE SdReservations.ReservationStatusID=" + ((int)Enums.ReservationStatus.Provisional).ToString() + " "
                        + "AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
                        + "AND SdTransactions.Cancel_TransactionID IS NULL "
                        + "AND SdReservations.Agent_AccountID=" + accountID.ToString() + " "
                        + "AND SdTransactions.AccountID=" + accountID.ToString();
                    break;
                case Enums.functions.SP_DEBTORS_CONFIRMED:
                    sql = "SELECT SUM(SdTransactions.Amount) "
                        + "FROM SdTransactions WITH (NOLOCK) "
                        + "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
                        + "WHERE SdReservations.ReservationStatusID=" + ((int)Enums.ReservationStatus.Confirmed).ToString() + " "
                        + "AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
                        + "AND SdTransactions.Cancel_TransactionID IS NULL "
                        + "AND SdReservations.Agent_AccountID=" + accountID.ToString() + " "
                        + "AND SdTransactions.AccountID=" + accountID.ToString();
                    break;
                case Enums.functions.SP_DEBTORS_ACTIVE_OUT:
                    sql = "SELECT SUM(SdTransactions.Amount) "
                        + "FROM SdTransactions WITH (NOLOCK) "
                        + "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
                        + "WHERE SdReservations.ReservationStatusID=" + ((int)Enums.ReservationStatus.Departed).ToString() + " "
                        + "AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
                        + "AND SdTransactions.Cancel_TransactionID IS NULL "
                        + "AND SdReservations.Agent_AccountID=" + accountID.ToString() + " "
                        + "AND SdTransactions.AccountID=" + accountID.ToString();
                    break;
            }

            try
            {
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql, null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        { 
                            // SUM over no rows yields NULL, which is turned into 0 here, so an
                            // account with no matching transactions reports 0.
                            return await SQLdta.IsDBNullAsync(0) ? 0 : SQLdta.GetDecimal(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wrapped the same way as in getCount, with the original exception kept as
                // InnerException.
                throw (new Exception("Could not do count", ex));
            }

            return 0;
        }

        /// <summary>
        /// Emails a statement to every ageing debtor with a non-zero balance and at least one
        /// invoice or reservation, copying the venue notification addresses, then saves a note.
        /// Debtors skipped for a missing document, zero document balance, empty body or missing
        /// address do not affect the result; only an exception while handling a debtor sets it to
        /// false.
        /// </summary>
        public static async Task<ResponseStruct> EmailAllStatements(int pActiveUserID, bool pIsConference = false)
        {
            // Zero or negative IDs are rejected before any cache lookup, logging or database
            // access.
            if (pActiveUserID <= 0)
            {
                throw new ArgumentOutOfRangeException($"Must provide a valid user id. Value given: {pActiveUserID}");
            }

            //Do Async Work
            Object statusLock = new Object();

            // isSuccessful and message start as the all-sent outcome; they are changed only under
            // statusLock, by the first debtor whose handling throws.
            bool isSuccessful = true;
            string message = "Statements sent";

            // First throws InvalidOperationException when no cached user has this ID.
            SdlUserModel user = GarletorCache.Users.First(u => u.UserID == pActiveUserID);
            if (user == null)
            {
                throw new Exception(string.Format("User with id of {0} could not be found", pActiveUserID));
            }

            // The activity entry is written before any debtor is handled, so it is recorded even
            // when no email goes out.
            await SdlActivityLog.AddActivity(
               $"User, {user.Firstname} {user.Lastname}, emailed statements to all debtors.", Enums.ActivityCategory.Debtors, -1, pActiveUserID
           );

            // A null ID array counts as length 0, so a debtor needs a non-zero balance and at
            // least one invoice or reservation ID to be kept.
            var debtors = SdhDebtor.GetDebtorAgeingDebtors().Where(D => D.Balance != 0).Where(D => (D.InvoiceIDs?.Length ?? 0) != 0 || (D.ReservationIDs?.Length ?? 0) != 0).ToList();
            // Template cache keyed by document type, shared by all parallel bodies and locked on
            // itself for each read and write.
            var cachedDocuments = new Dictionary<Enums.HTMLDocType, SdhHTMLDoc>();

            // Both automated notify addresses are copied when set; the manager address is used
            // only when neither is set. E.g. only AutomatedNotifyEmail2 set gives one CC entry and
            // no manager copy. The same list instance is handed to every email.
            var EmailCC = new List<string>();
            bool hasCCEmail = false;
            if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.AutomatedNotifyEmail1))
            {
                EmailCC.Add(GarletorCache.ActiveVenue.AutomatedNotifyEmail1);
                hasCCEmail = true;
            }
            if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.AutomatedNotifyEmail2))
            {
                EmailCC.Add(GarletorCache.ActiveVenue.AutomatedNotifyEmail2);
                hasCCEmail = true;
            }
            if (!hasCCEmail && !string.IsNullOrEmpty(GarletorCache.ActiveVenue.EmailManager))
            {
                EmailCC.Add(GarletorCache.ActiveVenue.EmailManager);
            }

            // Up to ten debtor bodies run at once; each catches its own exceptions, so one
            // debtor's failure does not stop the others from being handled.
            Parallel.ForEach(debtors, new ParallelOptions { MaxDegreeOfParallelism = 10 }, async debtor =>
            {
                try
                {
                    // Determine document type based on pIsConference and debtor type
                    var documentType = pIsConference
                        ? (debtor.AccountID > 0 ? Enums.HTMLDocType.CompanyStatementConference : Enums.HTMLDocType.GuestStatementConference)
                        : (debtor.AccountID > 0 ? Enums.HTMLDocType.CompanyStatement : Enums.HTMLDocType.GuestStatement);

                    // Get or load document
                    SdhHTMLDoc docTemplate;
                    // The lookup is locked because other bodies may be adding to the dictionary at
                    // the same time.
                    lock (cachedDocuments)
                    {
                        cachedDocuments.TryGetValue(documentType, out docTemplate);
                    }
                    // The load is awaited outside any lock because C# does not allow await inside
                    // a lock block. Two bodies can both miss and load the same type; ContainsKey
                    // keeps the first stored copy and the other is used only for its own debtor.
                    if (docTemplate == null)
                    {
                        docTemplate = await SdhHTMLDoc.Load(await SdhHTMLDoc.GetHTMLDocID(documentType));
                        lock (cachedDocuments)
                        {
                            if (!cachedDocuments.ContainsKey(documentType))
                                cachedDocuments.Add(documentType, docTemplate);
                        }
                    }

                    // Build data
                    bool isCompanyStatement = debtor.AccountID > 0;
                    // The invoice type is derived from the template and whether this is a company
                    // statement, and is passed into the document data below.
                    Enums.InvoiceType statementInvoiceType = SdhHTMLDoc.MapInvoiceType(docTemplate, isCompanyStatement);
                    // The debtor row supplies reservation, contact and account, the template
                    // supplies doc ID and type, StatementType is All, and start and end dates both
                    // take the current time.
                    var customData = new CustomDocsData()
                    {
                        ReservationID = debtor.ReservationID,
                        ContactID = debtor.ContactID,
                        AccountID = debtor.AccountID,
                        InvoiceID = -1,
                        ActiveUserID = pActiveUserID,
                        HTMLDocID = docTemplate.HTMLDocID,
                        HTMLDocType = documentType,
                        InvoiceType = statementInvoiceType,
                        UseGroupPax = true,
                        Email = true,
                        TranID = -1,
                        StatementType = Enums.StatementType.All,
                        EndDate = System.DateTime.Now,
                        StatementFromRes = false,
                        CustomTranIDs = string.Empty,
                        StartDate = System.DateTime.Now,
                        OrderNumber = string.Empty,
                        QuoteID = -1
                    };
                    
                    // Generate doc
                    var docForReplacements = await SdhHTMLDoc.LoadHTMLDocWithVariables(
                        await SdhHTMLDoc.SaveCustomDocData(new List<CustomDocsData> { customData })
                    );
                    // A missing document, a balance that GarletorCache.IsZero treats as zero, or a
                    // blank body ends this debtor quietly without marking the run as failed.
                    SdhHTMLDoc doc = docForReplacements.FirstOrDefault();
                    if (doc == null) return;
                    if (GarletorCache.IsZero(doc.Balance)) return;
                    if (string.IsNullOrWhiteSpace(doc.HTMLBody)) return;

                    // Get debtor email
                    string debtorEmail = "";
                    // Company debtors use the account address and guests the contact address; a
                    // lookup that returns null leaves debtorEmail null and the debtor is skipped
                    // before sending.
                    if (debtor.AccountID > 0)
                    {
                        var account = await GarletorAccount.Load(debtor.AccountID, false);
                        debtorEmail = account?.EmailAddress;
                    }
                    else
                    {
                        var contact = await SdlContact.Load(debtor.ContactID);
                        debtorEmail = contact?.EmailAddress;
                    }

                    // Determine subject
                    string emailSubject;
                    // With no document name the subject is the venue name alone; otherwise only
                    // the text after the last underscore is appended. E.g. name Doc_Statement
                    // under venue V gives 'V - Statement', while a name with no underscore or
                    // ending in one is used whole.
                    if (string.IsNullOrWhiteSpace(doc.Name))
                    {
                        emailSubject = GarletorCache.ActiveVenue.Name;
                    }
                    else
                    {
                        string rawSubject = doc.Name;
                        int lastUnderscoreIndex = rawSubject.LastIndexOf('_');
                        string cleanSubject = (lastUnderscoreIndex >= 0 && lastUnderscoreIndex < rawSubject.Length - 1)
                            ? rawSubject.Substring(lastUnderscoreIndex + 1)
                            : rawSubject;
                        emailSubject = GarletorCache.ActiveVenue.Name + " - " + cleanSubject;
                    }

                    // Check debtor email is valid
                    if (string.IsNullOrWhiteSpace(debtorEmail)) return;

                    // Prepare email
                    var email = new Email()
                    {
                        TO = new List<string>() { debtorEmail },
                        Subject = emailSubject,
                        CC = EmailCC,
                        Body = doc.HTMLBody
                    };
                    // The rendered document is attached only when the template asks for a PDF; the
                    // HTML body is sent either way.
                    if (doc.AttachPDF)
                    {
                        email.AttachHTML = new List<SdhHTMLDocModel>() { (SdhHTMLDocModel)doc };
                    }

                    // Send email
                    await SdlMapiEmail.SendServer(email);
                }
                catch (Exception ex)
                {
                    // Handle failure for this debtor
                    lock (statusLock)
                    {
                        if (isSuccessful)
                        {
                            isSuccessful = false; // Ensure the status is set only once
                            message = "Not all statements were sent";
                        }
                    }
                    // Every failing debtor is logged with its name and type, including those after
                    // the first failure.
                    string debtorType = (debtor.AccountID > 0) ? "Company Debtor" : "Guest Debtor";
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Enums.LordaliaLogType.Error, $"EmailAllStatements: Failed to send email for {debtor.DebtorName} ({debtorType})", ex);
                }
            });

            // Create Note - Do this outside because otherwise causes userinterface frozen because main thread waiting on this again to complete
            try
            {
                // A failure to save the note is only logged and does not change the returned
                // result or message.
                string noteText = isSuccessful
                    ? "All outstanding statements were emailed successfully"
                    : "All outstanding statements were emailed, but some could not be sent";

                await SdlNote.Save(new SdlNoteModel
                {
                    Description = noteText,
                    UserCreatedID = pActiveUserID
                }, pActiveUserID);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Enums.LordaliaLogType.Error, $"EmailAllStatements: Failed to create completion note for user {pActiveUserID}", ex);
            }
            // Returns the same flag and message that chose the note text.
            return new ResponseStruct()
            {
                Result = isSuccessful,
                MessageText = message
            };
        }
        #endregion

        #region SubClasses
        /// <summary>
        /// Lists outstanding balances as at a date, computed from transactions grouped by account
        /// or by reservation and contact.
        /// </summary>
        public class DebtorsBasedOnTransactions
        {
            /// <summary>
            /// Returns account rows first, then guest rows; a query failure is logged and the rows
            /// read before it are returned.
            /// </summary>
            public static async Task<List<DebtorsBasedOnTransactionsItem>> GetReportData(DateTime pDate)
            {
                List<DebtorsBasedOnTransactionsItem> items = new List<DebtorsBasedOnTransactionsItem>();

                // Both SQL Server and .NET date limits are replaced by the current date, so a
                // caller can pass an unset date such as DateTime.MinValue and get today's
                // balances.
                if (pDate == SqlDateTime.MinValue.Value || pDate == SqlDateTime.MaxValue.Value)
                {
                    pDate = Methods.GetCurrentDate();
                }
                else if (pDate == DateTime.MinValue || pDate == DateTime.MaxValue)
                {
                    pDate = Methods.GetCurrentDate();
                }

                // Four totals per group, each limited to @Date: charges (product or levy lines)
                // and expenses by effective date, refunds and payments by creation date, split on
                // the payment type's ShowRefund flag. The charge and payment cases have no ELSE,
                // so an empty sum is NULL and ISNULL turns it into 0.
                string Select = " "

                            + " , ISNULL(SUM(CASE "
                                + "WHEN (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL) AND T.DateEffective<=@Date THEN T.Amount " //Revenue, Charge or Levy
                            + "END), 0) AS Charges "

                            + " , ISNULL(SUM(CASE "
                                + "WHEN T.ExpenseTypeID IS NOT NULL AND T.DateEffective<=@Date THEN T.Amount "
                                + "ELSE 0 "
                            + "END), 0) AS Expenses "

                            + " , ISNULL(SUM(CASE "
                                + "WHEN T.PaymentTypeID IS NOT NULL AND PayT.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + " AND T.DateCreated<=@Date THEN T.Amount "
                                + "ELSE 0 "
                            + "END), 0) AS Refunds "

                            + " , ISNULL(SUM(CASE "
                                + "WHEN T.PaymentTypeID IS NOT NULL AND PayT.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + " AND T.DateCreated<=@Date THEN T.Amount "
                            + "END), 0) AS Payments";


                // Repeats the four sums and keeps a group only when their total, rounded to two
                // places, is not zero; e.g. a total of 0.004 rounds to 0.00 and the group is
                // dropped.
                string HavingSelect = " HAVING ROUND( ISNULL(SUM(CASE "
                                + "WHEN (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL) AND T.DateEffective<=@Date THEN T.Amount "
                            + "END), 0) + ISNULL(SUM(CASE "
                                + "WHEN T.ExpenseTypeID IS NOT NULL AND T.DateEffective<=@Date THEN T.Amount "
                                + "ELSE 0 "
                            + "END), 0)+ ISNULL(SUM(CASE "
                                + "WHEN T.PaymentTypeID IS NOT NULL AND PayT.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + " AND T.DateCreated<=@Date THEN T.Amount "
                                + "ELSE 0 "
                            + "END), 0) + ISNULL(SUM(CASE "
                                + "WHEN T.PaymentTypeID IS NOT NULL AND PayT.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + " AND T.DateCreated<=@Date THEN T.Amount "
                            + "END), 0), 2) <> 0";


                // Left joins keep transactions with no matching type row; a missing payment type
                // leaves ShowRefund NULL, which matches neither refund nor payment case. Cancelled
                // transactions are excluded from both result sets.
                string From = " FROM SdTransactions T WITH (NOLOCK) "
                            + "LEFT JOIN GarletorExpenseTypes ET WITH (NOLOCK) ON ET.ExpenseTypeID=T.ExpenseTypeID "
                            + "LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID=T.ProductID "
                            + "LEFT JOIN GarletorPaymentTypes PayT WITH (NOLOCK) ON PayT.PaymentTypeID=T.PaymentTypeID "
                            + "WHERE T.Cancel_TransactionID IS NULL";


                // Account statement: one row per AccountID, with the name read from the shared
                // accounts table by subquery and rows sorted by that name.
                string SQLdta1 = "SELECT "
                                    + " T.AccountID "
                                    + " , (SELECT A.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=T.AccountID) AS AccName"
                                    + Select
                                    + From + " AND T.AccountID IS NOT NULL"
                                    + " GROUP BY T.AccountID"
                                    + HavingSelect
                                    + " ORDER BY AccName ASC";

                // Guest statement: transactions with a reservation and contact but no account, one
                // row per reservation and contact pair; a missing last name shows as Unknown.
                string SQLdta2 = "SELECT "
                                    + " T.ReservationID "
                                    + " , T.ContactID "
                                    + " , (SELECT (ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,'Unknown')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=T.ContactID) AS ContName"
                                    + Select
                                + From + " AND T.ReservationID IS NOT NULL AND T.ContactID IS NOT NULL AND T.AccountID IS NULL"
                                + " GROUP BY T.ReservationID, T.ContactID"
                                + HavingSelect
                                + " ORDER BY T.ReservationID ASC, ContName ASC";

                // Both statements go in one command, so the reader returns two result sets in this
                // order.
                string SQLDta = SQLdta1 + ";" + SQLdta2;
                try
                {
                    using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLDta, null);
                        // @Date is the only parameter and every date test in both statements reads
                        // it.
                        DB.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);

                        using (DbDataReader SQLDta1Sql = await DB.ExecuteReader())
                        {
                            if (SQLDta1Sql.HasRows)
                            {
                                while (await SQLDta1Sql.ReadAsync())
                                {
                                    // Account rows set ReservationID and ContactID to -1, and
                                    // guest rows below set AccountID to -1, which tells the two
                                    // kinds apart.
                                    items.Add(new DebtorsBasedOnTransactionsItem()
                                    {
                                        ReservationID = -1,
                                        ContactID = -1,
                                        AccountID = await DB.SQLGetId(SQLDta1Sql, 0),
                                        Name = await DB.SQLGetString(SQLDta1Sql, 1),
                                        Charges = await DB.SQLGetDecimal(SQLDta1Sql, 2),
                                        Expenses = await DB.SQLGetDecimal(SQLDta1Sql, 3),
                                        Refunds = await DB.SQLGetDecimal(SQLDta1Sql, 4),
                                        Payments = await DB.SQLGetDecimal(SQLDta1Sql, 5),
                                    });
                                }

                                // Moves to the guest result set, whose columns sit one index
                                // further on because it has two ID columns.
                                if (await SQLDta1Sql.NextResultAsync())
                                {
                                    while (await SQLDta1Sql.ReadAsync())
                                    {
                                        items.Add(new DebtorsBasedOnTransactionsItem()
                                        {
                                            AccountID = -1,
                                            ReservationID = await DB.SQLGetId(SQLDta1Sql, 0),
                                            ContactID = await DB.SQLGetId(SQLDta1Sql, 1),
                                            Name = await DB.SQLGetString(SQLDta1Sql, 2),
                                            Charges = await DB.SQLGetDecimal(SQLDta1Sql, 3),
                                            Expenses = await DB.SQLGetDecimal(SQLDta1Sql, 4),
                                            Refunds = await DB.SQLGetDecimal(SQLDta1Sql, 5),
                                            Payments = await DB.SQLGetDecimal(SQLDta1Sql, 6),
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged with an empty message; the list filled so far is still returned.
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Enums.LordaliaLogType.Error, "", ex);
                }

                return items;
            }
        }

        /// <summary>
        /// Closing balances per debtor for a sales reconciliation, read from the closing section of
        /// the ledger transactions procedure.
        /// </summary>
        public class DebtorsClosingBalance
        {
            /// <summary>
            /// A recon ID of -1 returns empty lists without a query; an exception from
            /// GetDebtorsData is logged and the empty struct returned.
            /// </summary>
            public static async Task<AccountingReconStruct> GetReportData(int pReconID, DateTime pReconDate)
            {
                AccountingReconStruct reportData = new AccountingReconStruct() { Guests = new List<AccountingDebtorStruct>(), Transactions = new List<AccountingTransStruct>(), Accounts = new List<AccountingDebtorStruct>() };

                if (pReconID == -1) return reportData;

                try
                {
                    return await GetDebtorsData(pReconID, pReconDate);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Enums.LordaliaLogType.Error, "", ex);
                }

                return reportData;
            }

            /// <summary>
            /// Runs one batch for the recon and ledger type and splits its rows: account rows go to
            /// Accounts, rows with both a reservation and a contact go to Guests, and any other row
            /// is added into ClosingBalance.
            /// </summary>
            public static async Task<AccountingReconStruct> GetDebtorsData(int pReconID, DateTime pReconDate, Enums.LedgerType pLedgerType = Enums.LedgerType.Debtors)
            {
                AccountingReconStruct data = new AccountingReconStruct() { Accounts = new List<AccountingDebtorStruct>(), Guests = new List<AccountingDebtorStruct>(), Transactions = new List<AccountingTransStruct>() };

                // The previous recon is the highest SalesReconID below the given one, or NULL when
                // none exists. The procedure output is inserted into a temp table whose columns
                // must match it in count and order. Only rows in section 0 are summed, guest names
                // gain a Folio suffix so each reservation gets its own row, zero sums are dropped,
                // and the CATCH drops the temp tables and re-raises the original error.
                string SQLdta = @"
					
						BEGIN TRY
							IF OBJECT_ID('tempdb..#Debtors') IS NOT NULL DROP TABLE #Debtors;
							IF OBJECT_ID('tempdb..#TempLedgerTransactions') IS NOT NULL DROP TABLE #TempLedgerTransactions;

							DECLARE @ClosingBal						DECIMAL(18,2);
							DECLARE @TransferredtoARDR		DECIMAL(18,2);
							DECLARE @TransferredtoARCR		DECIMAL(18,2);
							DECLARE @Sales								DECIMAL(18,2);
							DECLARE @Expenses							DECIMAL(18,2);
							DECLARE @DepositsReceived			DECIMAL(18,2);
							DECLARE @DepositsApplied			DECIMAL(18,2);
							DECLARE @Payments							DECIMAL(18,2);
							DECLARE @Refunds							DECIMAL(18,2);
							DECLARE @DoVerify						BIT = 1;
							DECLARE @DoOnlyClosingBal			BIT = 0;
							DECLARE @ClosingSection       INT = 0;

							DECLARE @PrevReconID					INT = (SELECT MAX(SalesReconID) FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID<@SalesReconID);
										
							CREATE TABLE #Debtors (
								AccountID INT,
								ContactID INT,
								Debtor NVARCHAR(500)
							);


							CREATE TABLE #TempLedgerTransactions (
										Section INT, TransactionID INT, ReservationID INT, PaymentTypeID INT, ExpenseTypeID INT, ReconID INT, FromSalesReconID INT,
										DateEffective DATETIME, Amount DECIMAL(18,2), Comments NVARCHAR(255), Reversed_ReconID INT, IsRefund BIT, PayTypeDescription NVARCHAR(255), 
										ToSalesReconID INT, Refund_TransactionID INT, Cancellation_TransactionID INT, LedgerTypeID INT, OrigTranResID INT, Refunded DECIMAL(18,2), 
										ProductID INT, AccountID INT, ContactID INT, LevyID INT, LevySource_TransactionID INT, DateCreated DATETIME, RefundedAmount DECIMAL(18,2),
										RefundedNowAmount DECIMAL(18,2), OrigTranEffectiveDate DATETIME, OrigTranAmount DECIMAL(18,2), BankDate DATETIME
								);

							INSERT INTO #TempLedgerTransactions
							EXECUTE [dbo].[GetLedgerTransactions] 
									@SalesReconID, @PrevReconID, @LedgerType, @DoVerify, @DoOnlyClosingBal, 
									@ClosingBal OUTPUT, @TransferredtoARDR OUTPUT, @TransferredtoARCR OUTPUT, 
									@Sales OUTPUT, @Expenses OUTPUT, @DepositsReceived OUTPUT, 
									@DepositsApplied OUTPUT, @Payments OUTPUT, @Refunds OUTPUT;

							CREATE NONCLUSTERED INDEX IX_LedgerTransactions ON #TempLedgerTransactions (AccountID, ContactID) INCLUDE (ReservationID);

							INSERT INTO #Debtors
							SELECT
								A.AccountID,
								NULL AS ContactID,
								A.Name AS Debtor
							FROM SdAccounts A WITH (NOLOCK)
							WHERE A.AccountID IN (SELECT T.AccountID FROM #TempLedgerTransactions T WHERE T.Section=@ClosingSection AND T.AccountID IS NOT NULL)
							UNION ALL
							SELECT
								NULL AS AccountID,
								C.ContactID,
								ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,'') AS Debtor
							FROM SdContacts C WITH (NOLOCK)
							WHERE C.ContactID IN (SELECT T.ContactID FROM #TempLedgerTransactions T WHERE T.Section=@ClosingSection AND T.AccountID IS NULL);

							CREATE NONCLUSTERED INDEX IX_DebtorsAccount ON #Debtors (AccountID) INCLUDE (Debtor);
							CREATE NONCLUSTERED INDEX IX_DebtorsContact ON #Debtors (ContactID) INCLUDE (Debtor);
							
							;WITH DebtorsTrans AS (
								SELECT 
									T.Amount,
									D.Debtor + (CASE WHEN T.AccountID IS NOT NULL THEN '' ELSE (' (Folio' + CAST(T.ReservationID AS NVARCHAR(50)) + ')') END) AS Debtor,
									T.AccountID,
									(CASE WHEN D.AccountID IS NOT NULL THEN NULL ELSE T.ReservationID END) AS ReservationID,
									(CASE WHEN D.AccountID IS NOT NULL THEN NULL ELSE T.ContactID END) AS ContactID,
									(CASE WHEN (T.AccountID IS NOT NULL) THEN 0 ELSE 1 END) AS IsGuest
								FROM #TempLedgerTransactions T
								INNER JOIN #Debtors D ON D.AccountID=T.AccountID
								WHERE T.Section=@ClosingSection AND T.AccountID IS NOT NULL
								UNION ALL
								SELECT 
									T.Amount,
									D.Debtor + (CASE WHEN T.AccountID IS NOT NULL THEN '' ELSE (' (Folio' + CAST(T.ReservationID AS NVARCHAR(50)) + ')') END) AS Debtor,
									T.AccountID,
									(CASE WHEN D.AccountID IS NOT NULL THEN NULL ELSE T.ReservationID END) AS ReservationID,
									(CASE WHEN D.AccountID IS NOT NULL THEN NULL ELSE T.ContactID END) AS ContactID,
									(CASE WHEN (T.AccountID IS NOT NULL) THEN 0 ELSE 1 END) AS IsGuest
								FROM #TempLedgerTransactions T
								INNER JOIN #Debtors D ON D.ContactID=T.ContactID AND D.AccountID IS NULL
								WHERE T.Section=@ClosingSection AND T.AccountID IS NULL
								UNION ALL
								SELECT 
									T.Amount,
									'Casual Sales' AS Debtor,
									NULL AS AccountID,
									NULL AS ReservationID,
									NULL AS ContactID,
									2 AS IsGuest /*=====Setting to 2 to display at bottom of report=====*/
								FROM #TempLedgerTransactions T
								WHERE T.Section=@ClosingSection AND T.AccountID IS NULL AND T.ContactID IS NULL AND T.ReservationID=-1
							)
							SELECT 
								SUM(T.Amount),
								Debtor,
								T.AccountID,
								T.ReservationID,
								T.ContactID
							FROM DebtorsTrans T
							GROUP BY Debtor, T.AccountID, T.ReservationID, T.ContactID,IsGuest
							HAVING (SUM(T.Amount) <>0)
							ORDER BY IsGuest,Debtor;

							IF OBJECT_ID('tempdb..#Debtors') IS NOT NULL DROP TABLE #Debtors;
							IF OBJECT_ID('tempdb..#TempLedgerTransactions') IS NOT NULL DROP TABLE #TempLedgerTransactions;
						END TRY
						BEGIN CATCH
							IF OBJECT_ID('tempdb..#Debtors') IS NOT NULL DROP TABLE #Debtors;
							IF OBJECT_ID('tempdb..#TempLedgerTransactions') IS NOT NULL DROP TABLE #TempLedgerTransactions;

							DECLARE @ErrorMessage NVARCHAR(4000),
											@ErrorSeverity INT,
											@ErrorState INT;
							SELECT 
									@ErrorMessage = ERROR_MESSAGE(),
									@ErrorSeverity = ERROR_SEVERITY(),
									@ErrorState = ERROR_STATE();
							RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);
						END CATCH
					";

                try
                {
                    using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLdta);
                        // Timeout 0 lets the batch run with no time limit.
                        DB.SetCommandTimeout(0);
                        DB.AddParameter("@SalesReconID", DbType.Int32, pReconID);
                        DB.AddParameter("@LedgerType", DbType.Int32, (int)pLedgerType);

                        using (DbDataReader SQLdtaSql = await DB.ExecuteReader())
                        {
                            // These IDs are overwritten on every row; a row counts as an account
                            // row when column 2 holds an ID above 0.
                            int accountid = -1;
                            int contactid = -1;
                            int resid = -1;

                            while (await SQLdtaSql.ReadAsync())
                            {
                                accountid = await DB.SQLGetId(SQLdtaSql, 2);
                                if (accountid > 0)
                                {
                                    data.Accounts.Add(new AccountingDebtorStruct()
                                    {
                                        Transactions = new List<AccountingTransStruct>(),
                                        AccountID = accountid,
                                        Debtor = await DB.SQLGetString(SQLdtaSql, 1),
                                        Balance = await DB.SQLGetDecimal(SQLdtaSql, 0)
                                    });
                                    continue;
                                }

                                resid = await DB.SQLGetId(SQLdtaSql, 3);
                                contactid = await DB.SQLGetId(SQLdtaSql, 4);

                                // Guest rows need both IDs above 0; the Casual Sales row has
                                // neither and falls through.
                                if (resid > 0 && contactid > 0)
                                {
                                    data.Guests.Add(new AccountingDebtorStruct()
                                    {
                                        Transactions = new List<AccountingTransStruct>(),
                                        ContactID = contactid,
                                        ReservationID = resid,
                                        Debtor = await DB.SQLGetString(SQLdtaSql, 1),
                                        Balance = await DB.SQLGetDecimal(SQLdtaSql, 0)
                                    });
                                    continue;
                                }

                                // Rows that are neither account nor guest, such as the Casual
                                // Sales total, are not listed but added here; e.g. a Casual Sales
                                // sum of 250.00 raises ClosingBalance by 250.00.
                                data.ClosingBalance += await DB.SQLGetDecimal(SQLdtaSql, 0);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged with an empty message; data keeps any rows read before the failure.
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Enums.LordaliaLogType.Error, "", ex);
                }
                return data;
            }

            /// <summary>
            /// Lazily yields the amounts of transactions whose account, reservation and contact IDs
            /// are all 0 or below; nothing is examined until the result is enumerated.
            /// </summary>
            public static IEnumerable<decimal> FilterCSTrans(IEnumerable<AccountingTransStruct> trans)
            {
                foreach (var t in trans)
                {
                    if (t.AccountID <= 0 && t.ReservationID <= 0 && t.ContactID <= 0)
                        yield return t.Amount;
                }
            }

            /// <summary>
            /// Merges pDebtor into the list by exact match on reservation, contact and account IDs,
            /// adding its balance to the first match; otherwise names it and appends it. The
            /// matched element is read into a local, changed and stored back at the same index.
            /// E.g. balances 40 and -15 for the same three IDs leave one entry of 25.
            /// </summary>
            public static void AddDebtor(ref List<AccountingDebtorStruct> pDebtors, AccountingDebtorStruct pDebtor)
            {
                if (pDebtors == null)
                {
                    pDebtors = new List<AccountingDebtorStruct>();
                }

                // A null list is already replaced before this check, so a zero balance still
                // leaves an empty list rather than null.
                if (pDebtor.Balance == 0) return;

                bool Added = false;
                for (int i = 0; i < pDebtors.Count; i++)
                {
                    if (pDebtors[i].ReservationID == pDebtor.ReservationID)
                    {
                        if (pDebtors[i].ContactID == pDebtor.ContactID)
                        {
                            if (pDebtors[i].AccountID == pDebtor.AccountID)
                            {
                                Added = true;

                                AccountingDebtorStruct debtor = pDebtors[i];
                                debtor.Balance += pDebtor.Balance;
                                pDebtors[i] = debtor;
                                break;
                            }
                        }
                    }
                }

                if (!Added)
                {         //Used to get Account Name or Contact on reservation
                    // Names are looked up only for new entries: account name for accounts,
                    // otherwise the contact name with a folio suffix, e.g. reservation 17 gives
                    // the name followed by (Folio17). An entry with neither ID keeps the Debtor it
                    // arrived with.
                    if (pDebtor.AccountID > 0)
                    {
                        pDebtor.Debtor = GarletorAccount.GetAccountName(pDebtor.AccountID);
                    }
                    else if (pDebtor.ContactID > 0)
                    {
                        // .Result blocks this synchronous method until the contact name lookup
                        // finishes.
                        pDebtor.Debtor = SdlContact.GetNameSurname(pDebtor.ContactID).Result + " (Folio" + pDebtor.ReservationID.ToString() + ")";
                    }

                    pDebtors.Add(pDebtor);
                }
            }
        }

        /// <summary>
        /// Closing balances for the in-house ledger, using the same query and row split as
        /// DebtorsClosingBalance.
        /// </summary>
        public class InHouseClosingBalance
        {
            public static async Task<AccountingReconStruct> GetReportData(int pReconID)
            {
                // The recon date is fetched outside the try, so a failure here reaches the caller
                // instead of being logged.
                DateTime reconDate = await Dashboard.GetSalesReconDate(pReconID);

                AccountingReconStruct reportData = new AccountingReconStruct() { Accounts = new List<AccountingDebtorStruct>(), Guests = new List<AccountingDebtorStruct>(), Transactions = new List<AccountingTransStruct>() };

                try
                {
                    // Passes the in-house ledger type, which the batch hands to the ledger
                    // transactions procedure in place of the debtors ledger.
                    return await DebtorsClosingBalance.GetDebtorsData(pReconID, reconDate, Enums.LedgerType.InHouse);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Enums.LordaliaLogType.Error, "", ex);
                }

                return reportData;
            }
        }
        #endregion
    }
}
