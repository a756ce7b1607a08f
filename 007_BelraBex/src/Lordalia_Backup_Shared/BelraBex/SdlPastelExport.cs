/*
 * Writes accounting import files in CSV form. For one reconciliation it writes a debtors file, a
 * sales file and a receipts file. Two further methods build a supplier summary and a sales summary
 * from lists the caller passes in. Export first checks the venue's control accounts, then opens
 * three writers named from ReconDate and writes one debtor line per qualifying reservation or
 * numbered account. It then passes the transactions to the files either row by row or grouped by
 * GL account. Each output line is made by filling one shared cursor struct and writing its fields
 * quoted and comma-separated, while four dictionaries cache GL and account lookups for the life of
 * the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Logging;

using System.Data.Common;

namespace BelraBex
{
    /// <summary>
    /// One instance holds the recon settings, the three open writers, the two cursor structs and
    /// the lookup caches as instance state. Running two exports on the same instance at the same
    /// time would therefore make them write through the same writers and cursors. Export must run
    /// before anything is written to the debtors, sales or receipts files, because the writers are
    /// only opened there.
    /// </summary>
    public class SdlPastelExport
    {
        #region Variables
        /// <summary>
        /// True selects transactions whose SalesReconID equals ReconID. False selects by
        /// MonthEndID; Export's queries and the instance SQL WHERE builders use the range ReconID
        /// to ReconID, which matches that single month-end ID.
        /// </summary>
        public bool IsDayEnd { get; set; }
        /// <summary>
        /// Inserted directly into every query's WHERE text, either as SalesReconID or as the bounds
        /// of the MonthEndID range, depending on IsDayEnd.
        /// </summary>
        public int ReconID { get; set; }
        public DateTime ReconDate { get; set; }

        // Export loops variable
        private SdlGLCodeModel mGLCode = new SdlGLCodeModel();
        /// <summary>
        /// The initializer reads SdlCache.ActiveVenue.VenueID when the object is built, so an
        /// active venue must be set before either constructor runs. The model is later replaced by
        /// each SdlContact.Load result inside Export.
        /// </summary>
        private SdlContactModel mCustomer = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
        private SdlAccountModel mAccount = new SdlAccountModel();

        // Logic
        private bool mSummarised = false;
        /// <summary>
        /// Both flags are copied from Export's arguments at the start of each run. mGroupAccounts
        /// only changes behaviour when mSummarised is true: it then picks the guest control account
        /// instead of the debtor control account and groups summarised totals by AccountID.
        /// </summary>
        private bool mGroupAccounts = false;

        // Export helpers
        private string mDateStr = null; // File name date: ddMMyyyy
        private string mTimeStr = null; // File name time: HHmmss
        /// <summary>
        /// Opened in Export and closed at its end, including on the exception path. addCustomer
        /// writes to this writer and addTransaction to the other two, so those methods only work
        /// while Export has them open.
        /// </summary>
        private StreamWriter mCustomerSR = null;
        private StreamWriter mChargeSR = null;
        private StreamWriter mPaymentSR = null;

        /// <summary>
        /// Supplies the export folder path, removes earlier export files and packs the folder into
        /// a zip. It is shared by Export, both summary exports and GetExportAsZipFileBytes.
        /// </summary>
        PastelSageFileHandler mExportFileHandler = new PastelSageFileHandler();

        /// <summary>
        /// Maps a type-prefixed key to a GL code ID, for example "P12" for product 12 or "L7" for
        /// levy 7. The prefix keeps equal numeric IDs of different kinds apart.
        /// </summary>
        Dictionary<string, int> mGLCodeIDs = new Dictionary<string, int>();
        /// <summary>
        /// Holds only GL code models whose Saved flag is true. An ID that failed to load is fetched
        /// again the next time it is asked for.
        /// </summary>
        Dictionary<int, SdlGLCodeModel> mGLCodes = new Dictionary<int, SdlGLCodeModel>();
        /// <summary>
        /// Caches the result of SdlGLCode.GetGLAccount for each GL code ID, whatever that result
        /// is. addTransaction reads it to fill the contra account column.
        /// </summary>
        Dictionary<int, string> mGLAccounts = new Dictionary<int, string>();
        /// <summary>
        /// Caches account numbers by AccountID for both transaction paths. Entries persist across
        /// Export calls on the same instance, so a change to an account number made between two
        /// runs is not seen by the second run.
        /// </summary>
        Dictionary<int, string> mAccountNumbers = new Dictionary<int, string>();

        /// <summary>
        /// Holds one row of the debtors file. writeCustomerFile emits the fields in declaration
        /// order, so the order here is the column order. The suffixes 031 to 035, 111 to 115 and
        /// 211 to 215 are sub-columns placed between their numbered neighbours.
        /// </summary>
        private struct CustomerStruct
        {
            public string tInfo01;
            public string tInfo02;
            public string tInfo031;
            public string tInfo032;
            public string tInfo033;
            public string tInfo034;
            public string tInfo035;
            public string tInfo04;
            public string tInfo05;
            public string tInfo06;
            public string tInfo07;
            public string tInfo08;
            public string tInfo09;
            public string tInfo10;
            public string tInfo111;
            public string tInfo112;
            public string tInfo113;
            public string tInfo114;
            public string tInfo115;
            public string tInfo12;
            public string tInfo13;
            public string tInfo14;
            public string tInfo15;
            public string tInfo16;
            public string tInfo17;
            public string tInfo18;
            public string tInfo19;
            public string tInfo20;
            public string tInfo211;
            public string tInfo212;
            public string tInfo213;
            public string tInfo214;
            public string tInfo215;
            public string tInfo22;
            public string tInfo23;
            public string tInfo24;
            public string tInfo25;
            public string tInfo26;
            public string tInfo27;
            public string tInfo28;
            public string tInfo29;
            public string tInfo30;
            public string tInfo31;
            public string tInfo32;
            public string tInfo33;
            public string tInfo34;
            public string tInfo35;
            public string tInfo36;
            public string tInfo37;
            public string tInfo38;
            public string tInfo39;
            public string tInfo40;
            public string tInfo41;
            public string tInfo42;
        }

        /// <summary>
        /// A single cursor reused for every debtor line. addCustomer assigns all of its fields
        /// before each write, so no value carries over from the previous line.
        /// </summary>
        private CustomerStruct mCustomerCursor =  new CustomerStruct();

        /// <summary>
        /// Holds one row of the sales or receipts file in column order. The integer fields hold the
        /// period, the VAT code and the deposit columns; the decimal fields hold amounts.
        /// writeTransactionFile writes each of them with ToString.
        /// </summary>
        private struct TransactionStruct
        {
            public int tInfo01;
            public string tInfo02;
            public string tInfo03;
            public string tInfo04;
            public string tInfo05;
            public string tInfo06;
            public decimal tInfo07;
            public int tInfo08;
            public decimal tInfo09;
            public string tInfo10;
            public string tInfo11;
            public string tInfo12;
            public decimal tInfo13;
            public decimal tInfo14;
            public int tInfo15;
            public int tInfo16;
            public decimal tInfo17;
            public decimal tInfo18;
        }

        /// <summary>
        /// Shared by the detailed and the summarised transaction paths. Each of them sets all
        /// eighteen fields before writing, so every line is fully rebuilt.
        /// </summary>
        private TransactionStruct mTransactionCursor = new TransactionStruct();

        #endregion

        /// <summary>
        /// Stores the three values that drive every query, file name and period in Export. The
        /// model checks that follow run after the field initializers and only create a model where
        /// a field is null.
        /// </summary>
        public SdlPastelExport(int pReconID, DateTime pReconDate, bool pIsDayEnd)
        {
            ReconID = pReconID;
            ReconDate = pReconDate;
            IsDayEnd = pIsDayEnd;

            if (mCustomer == null)
            {
                mCustomer = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
            }

            if (mAccount == null)
            {
                mAccount = new SdlAccountModel();
            }

            if (mGLCode == null)
            {
                mGLCode = new SdlGLCodeModel();
            }
        }

        /// <summary>
        /// Leaves ReconID at 0, ReconDate at its default value and IsDayEnd false. The two summary
        /// exports and GetExportAsZipFileBytes do not read those values; Export and the instance
        /// SQL WHERE builders do.
        /// </summary>
        public SdlPastelExport()
        {
        }

        /// <summary>
        /// The pMessage argument returns one of two things: a resource key when a required control
        /// account is empty, or a text listing active accounts that have no account number. In the
        /// second case the files are still written. Any exception raised after the writers open
        /// closes them and is rethrown wrapped.
        /// </summary>
        public void Export(bool summarise, bool groupAccounts, ref string pMessage, bool pEmptyCodesContinue)
        {
            // The path is read before any validation, so the handler is asked for it even when the
            // method returns early.
            string sPath = mExportFileHandler.GetExportPath();

            // Cleared first so that an empty pMessage on return means no validation problem was
            // found.
            pMessage = "";

            mSummarised = summarise;
            mGroupAccounts = groupAccounts;

            // Summarised lines post to a control account rather than to individual debtors.
            // Grouped mode needs the guest control account and ungrouped mode needs the debtor
            // control account. If the needed one is an empty string, the method returns before any
            // file is touched.
            if (mSummarised)
            {
                if (mGroupAccounts)
                {
                    if (SdlCache.ActiveVenue.PastelGuestControlAccount == string.Empty)
                    {
                        pMessage = "strErrGuestAccNo";
                        return;
                    }
                }
                else
                {
                    if (SdlCache.ActiveVenue.PastelDebtorControlAccount == string.Empty)
                    {
                        pMessage = "strErrDebtControlAccNo";
                        return;
                    }
                }
            }

            // When the caller passes false, the method returns here with pMessage still empty. No
            // folder is created and no file is deleted or written.
            if (!pEmptyCodesContinue)
            {
                return;
            }

            // Creates the export folder on first use so that the StreamWriter constructors below
            // do not fail on a missing directory.
            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }

            // alterDate pads each part to two digits. For example, day 5 of month 3 gives "05" and
            // "03", so mDateStr becomes "0503" followed by the four-digit year.
            DateTime tDate = ReconDate;
            String tDay = alterDate(tDate.Day);
            String tMonth = alterDate(tDate.Month);
            String tYear = tDate.Year.ToString();

            mDateStr = tDay + tMonth + tYear.ToString();

            // Reuses the same three locals for hour, minute and second. A time of 14:07:09 gives
            // "14", "07" and "09", so mTimeStr becomes "140709".
            tDate = ReconDate;
            tDay = alterDate(tDate.Hour);
            tMonth = alterDate(tDate.Minute);
            tYear = alterDate(tDate.Second);

            mTimeStr = tDay + tMonth + tYear.ToString();

            // Delete any existing export files
            mExportFileHandler.DeleteExportFiles();
            
            // Each name is the export path, the date string, a fixed word and the time string, for
            // example the path plus "0503" and the year, then "Debtors140709.csv". The path is
            // joined by plain concatenation, so it has to end with a separator.
            mCustomerSR = new StreamWriter(sPath + mDateStr.Trim() + "Debtors" + mTimeStr.Trim() + ".csv", true);
            mChargeSR = new StreamWriter(sPath + mDateStr.Trim() + "Sales" + mTimeStr.Trim() + ".csv", true);
            mPaymentSR = new StreamWriter(sPath + mDateStr.Trim() + "Receipts" + mTimeStr.Trim() + ".csv", true);

            // Everything that writes to the three files sits inside this try. The catch closes all
            // three writers before rethrowing, so the files are released even when a query or a
            // model load fails.
            try
            {
                // The cast with "as" gives null when the handler does not implement IDisposable. A
                // using block on null does nothing, so the handler is then simply not disposed.
                var DB = DatabaseHandler.GetDatabaseHandler();

                using (DB as IDisposable)
                {
                    //Get full accounts including days (or single folios)
                    if (!mSummarised || mGroupAccounts)
                    {
                        // The debtor section runs for detailed exports and for grouped summarised
                        // exports. Ungrouped summarised exports post only to the debtor control
                        // account and write no debtor lines.
                        DbDataReader SQLdta;

                        string SQLstr1 = "";

                        // In grouped summarised mode a single debtor line is written for the guest
                        // control account, cut to 6 characters. Its name is "Guest Account", its
                        // contact fields are empty, and pIsCompany is false, so the contact-name
                        // column becomes "Y".
                        if (mSummarised && mGroupAccounts)
                        {
                            addCustomer(getSubstring(SdlCache.ActiveVenue.PastelGuestControlAccount, 6),                                                               // tInfo01 
                                    "Guest Account",                                                                                                                // tInfo02 
                                    "", "", "", "", "",                                                                                                             // tInfo031 ,tInfo032 ,tInfo033 ,tInfo034, tInfo035    --Note = changed to mAddress1 etc. 
                                    "", "", "",                                                                                                                     // tInfo04, tInfo05, tInfo06
                                    "", "", "",                                                                                                                     // tInfo22, tInfo24, tInfo25
                                    false);
                        }
                        else
                        {                            
                            // Picks active reservations with a contact in this venue that departed
                            // after the date parameter. They must also have at least one
                            // transaction in this recon with no AccountID and not excluded from
                            // month ends. The subquery's parenthesis is left open here and closed
                            // after the day-end or month-end condition is added.
                            SQLstr1 = "SELECT ReservationID,ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID IS NOT NULL AND DateDepart>@DateDepart AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND ContactID IS NOT NULL AND VenueID=" + SdlCache.ActiveVenue.VenueID + " AND SdReservations.ReservationID IN (SELECT DISTINCT SdTransactions.ReservationID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.AccountID IS NULL AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(false);

                            if (IsDayEnd)
                            {
                                SQLstr1 += " AND SdTransactions.SalesReconID=" + ReconID;
                            }
                            else
                            {
                                SQLstr1 += " AND SdTransactions.MonthEndID>=" + ReconID + " AND SdTransactions.MonthEndID <=" + ReconID;
                            }

                            SQLstr1 += ")";

                            DB.CreateCommand(SQLstr1, null);
                            // The cutoff is today's date minus three months with the time removed.
                            // For example, run on the 20th of May the cutoff is the 20th of
                            // February, so reservations that departed on or before that day get no
                            // debtor line.
                            DB.AddParameter("@DateDepart", DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate().Date.AddMonths(-3).Date, System.Data.ParameterDirection.Input);

                            // Result blocks the calling thread until the reader is available. The
                            // reader is disposed by the using block before the account queries
                            // reuse the same handler.
                            SQLdta = DB.ExecuteReader().Result;
                            using (SQLdta)
                            {
                                while (SQLdta.Read())
                                {
                                    string SQLstring;
                                    int tContactID;
                                    // The reservation ID becomes the debtor code through
                                    // getSubstring(…, 6). For example, ID 1234567 becomes
                                    // "123456", while shorter IDs pass through unchanged.
                                    SQLstring = SQLdta.GetInt32(0).ToString();
                                    tContactID = SQLdta.GetInt32(1);

                                    // Each row replaces mCustomer with a freshly loaded contact.
                                    // Only contacts whose Saved flag is true produce a line, so a
                                    // reservation whose contact fails to load is skipped silently.
                                    mCustomer = SdlContact.Load(tContactID).Result;

                                    if (mCustomer.Saved)
                                    {
                                        string tName = mCustomer.Lastname;
                                        string tTitle = SdlLookupList.Search(mCustomer.TitleID, SdlCache.LuLookupTitles.List);
                                        string tInit = mCustomer.Firstname;
                                        string tAdd1 = mCustomer.AddressPostalAddress;
                                        string tAdd2 = mCustomer.AddressPostalCity;
                                        string tAdd3 = mCustomer.AddressPostalCode;
                                        string tAdd4 = mCustomer.AddressPostalProv;
                                        string tAdd5 = mCustomer.AddressPostalCntry;
                                        string tTelHome = mCustomer.TelNumberHome;
                                        string tFaxHome = mCustomer.FaxNumberHome;
                                        string tTelCell = mCustomer.TelNumberCell;
                                        string tContact = "";
                                        string tVatNo = "";
                                        string tEmailAdd = mCustomer.EmailAddress;

                                        // The name column is built as surname, a comma, the title,
                                        // a space and the first name, each part cut to its own
                                        // width (20, 9 and 9). addCustomer then turns every comma
                                        // into a space, so "Surname,Title First" is written as
                                        // "Surname Title First".
                                        addCustomer(getSubstring(SQLstring, 6),
                                            getSubstring(tName, 20) + "," + getSubstring(tTitle, 9) + " " + getSubstring(tInit, 9),
                                            getSubstring(tAdd1, 30),
                                            getSubstring(tAdd2, 30),
                                            getSubstring(tAdd3, 30),
                                            getSubstring(tAdd4, 30),
                                            getSubstring(tAdd5, 30),
                                            getSubstring(tTelHome, 16),
                                            getSubstring(tFaxHome, 16),
                                            getSubstring(tContact, 16),
                                            getSubstring(tVatNo, 16),
                                            getSubstring(tTelCell, 16),
                                            getSubstring(tEmailAdd, 50),
                                            false);
                                    }
                                }
                            }
                        }

                        // Selects active numbered accounts in this venue that have non-excluded
                        // transactions in this recon. The accounts table name comes from
                        // SdlCache.GetSharedTableName. In month-end mode this query uses
                        // MonthEndID equal to ReconID, which is the same set as the one-ID range
                        // used elsewhere.
                        SQLstr1 = "SELECT AccountID,AccountNumber FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID IS NOT NULL AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND AccountNumber IS NOT NULL AND VenueID=" + SdlCache.ActiveVenue.VenueID + " AND " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID IN (SELECT DISTINCT SdTransactions.AccountID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.AccountID IS NOT NULL  AND SdTransactions.ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(false);

                        if (IsDayEnd)
                        {
                            SQLstr1 += " AND SdTransactions.SalesReconID=" + ReconID;
                        }
                        else
                        {
                            SQLstr1 += " AND SdTransactions.MonthEndID=" + ReconID;
                        }

                        SQLstr1 += ")";

                        DB.CreateCommand(SQLstr1, null);

                        SQLdta = DB.ExecuteReader().Result;
                        using (SQLdta)
                        {
                            while (SQLdta.Read())
                            {
                                string SQLstring;
                                int tAccountID;
                                tAccountID = SQLdta.GetInt32(0);
                                // A null account number becomes an empty string. addCustomer is
                                // only reached after a successful load, and it would then write an
                                // empty debtor code.
                                SQLstring = SQLdta.IsDBNull(1) ? "" : SQLdta.GetString(1).Trim();

                                if (mAccount == null)
                                {
                                    mAccount = new SdlAccountModel();
                                }

                                // The load result replaces mAccount, so the null check just above
                                // only matters if this call is removed. pIsCompany is passed as
                                // true below, which writes "N" in the contact-name column.
                                mAccount = GarletorAccount.Load(tAccountID, false).Result;

                                if (mAccount.Saved)
                                {
                                    string tName = mAccount.Name;
                                    string tTitle = "";
                                    string tInit = "";
                                    string tAdd1 = mAccount.AddressPostalAddress;
                                    string tAdd2 = mAccount.AddressPostalCity;
                                    string tAdd3 = mAccount.AddressPostalCode;
                                    string tAdd4 = mAccount.AddressPostalProv;
                                    string tAdd5 = mAccount.AddressPostalCntry;
                                    string tTelHome = mAccount.TelNo;
                                    string tFaxHome = mAccount.FaxNo;
                                    string tContact = "";
                                    string tVatNo = mAccount.VATRegNumber;
                                    string tTelCell = "";
                                    string tEmailAdd = mAccount.EmailAddress;

                                    // Account names get 40 characters because, unlike
                                    // reservations, no title or first name is appended. Title,
                                    // initials, contact person and cell number are left empty for
                                    // accounts.
                                    addCustomer(getSubstring(SQLstring, 6),
                                        getSubstring(tName, 40),
                                        getSubstring(tAdd1, 30),
                                        getSubstring(tAdd2, 30),
                                        getSubstring(tAdd3, 30),
                                        getSubstring(tAdd4, 30),
                                        getSubstring(tAdd5, 30),
                                        getSubstring(tTelHome, 16),
                                        getSubstring(tFaxHome, 16),
                                        getSubstring(tContact, 16),
                                        getSubstring(tVatNo, 16),
                                        getSubstring(tTelCell, 16),
                                        getSubstring(tEmailAdd, 50),
                                        true);
                                }
                            }
                        }

                        // Finds active accounts with transactions in this recon but no
                        // AccountNumber, so no debtor line could be written for them. Column 0 is
                        // the name and column 1 the account type used in the check below.
                        SQLstr1 = "SELECT Name,AccountTypeID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID IS NOT NULL AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND AccountNumber IS NULL AND VenueID=" + SdlCache.ActiveVenue.VenueID + " AND " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID IN (SELECT DISTINCT SdTransactions.AccountID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.AccountID IS NOT NULL  AND SdTransactions.ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(false);

                        if (IsDayEnd)
                        {
                            SQLstr1 += " AND SdTransactions.SalesReconID=" + ReconID;
                        }
                        else
                        {
                            SQLstr1 += " AND SdTransactions.MonthEndID>=" + ReconID + " AND SdTransactions.MonthEndID<=" + ReconID;
                        }

                        SQLstr1 += ")";

                        DB.CreateCommand(SQLstr1, null);

                        SQLdta = DB.ExecuteReader().Result;
                        using (SQLdta)
                        {
                            while (SQLdta.Read())
                            {
                                // A name is reported unless the account type ID is 1 and the venue
                                // has its own account number. The first name is prefixed with a
                                // newline and later ones with a comma and a newline, so two
                                // accounts A and B build "\nA,\nB".
                                if (SQLdta.GetInt32(1) != 1 || string.IsNullOrEmpty(SdlCache.ActiveVenue.AccountNumber))
                                {
                                    if (string.IsNullOrEmpty(pMessage))
                                    {
                                        pMessage += SQLdta.IsDBNull(0) ? "" : "\n" + SQLdta.GetString(0).Trim();
                                    }
                                    else
                                    {
                                        pMessage += SQLdta.IsDBNull(0) ? "" : ",\n" + SQLdta.GetString(0).Trim();
                                    }
                                }
                            }
                        }

                        // Wraps the collected names in an explanatory sentence. The export does
                        // not stop at this point: transactions are still written and the message
                        // reaches the caller only after the files are closed.
                        if (!string.IsNullOrEmpty(pMessage))
                        {
                            pMessage = "The following accounts do not have an account number and will not be exported to pastel. " + pMessage + " . \n\nPlease correct this and try again.";
                        }
                    }

                    //Transactions
                    if (!mSummarised)
                    {
                        // Reservation Charges:
                        getTransactionInfo(GetChargesSQLWhere(), transactionType.Res, incomeTypes.Charges).Wait();
                        // Reservation Levies:
                        getTransactionInfo(GetLeviesSQLWhere(), transactionType.Res, incomeTypes.Levies).Wait();
                        // Reservation Expenses:
                        getTransactionInfo(GetExpensesSQLWhere(), transactionType.Res, incomeTypes.Expenses).Wait();
                        // Reservation Payments:
                        getTransactionInfo(GetPaymentsSQLWhere(), transactionType.Res, incomeTypes.Payments).Wait();
                        // Reservation Reversals:
                        getTransactionInfo(GetReversalsSQLWhere(), transactionType.Res, incomeTypes.Reversals).Wait();
                        // Account Charges:
                        getTransactionInfo(GetChargesSQLWhere(), transactionType.Account, incomeTypes.Charges).Wait();
                        // Account Levies:
                        getTransactionInfo(GetLeviesSQLWhere(), transactionType.Account, incomeTypes.Levies).Wait();
                        // Account Expenses:
                        getTransactionInfo(GetExpensesSQLWhere(), transactionType.Account, incomeTypes.Expenses).Wait();
                        // Account Payments:
                        getTransactionInfo(GetPaymentsSQLWhere(), transactionType.Account, incomeTypes.Payments).Wait();
                        // Account Reversals:
                        getTransactionInfo(GetReversalsSQLWhere(), transactionType.Account, incomeTypes.Reversals).Wait();
                        // Cash Charges:
                        getTransactionInfo(GetChargesSQLWhere(), transactionType.Cash, incomeTypes.Charges).Wait();
                        // Cash Levies:
                        getTransactionInfo(GetLeviesSQLWhere(), transactionType.Cash, incomeTypes.Levies).Wait();
                        // Cash Expenses:
                        getTransactionInfo(GetExpensesSQLWhere(), transactionType.Cash, incomeTypes.Expenses).Wait();
                        // Cash Payments:
                        getTransactionInfo(GetPaymentsSQLWhere(), transactionType.Cash, incomeTypes.Payments).Wait();
                        // Cash Reversals:
                        getTransactionInfo(GetReversalsSQLWhere(), transactionType.Cash, incomeTypes.Reversals).Wait();
                    }
                    else //Summarised
                    {
                        // Charges:
                        string SQLstr = " FULL OUTER JOIN SdTransactions WITH (NOLOCK) ON SdlGLCodes.ProductID=SdTransactions.ProductID" + GetChargesSQLWhere();
                        // Each summarised pass appends a FULL OUTER JOIN from SdlGLCodes to
                        // SdTransactions on one key, plus the WHERE clause for that income type.
                        // getSummarisedTransactionInfo puts this text straight after "FROM
                        // SdlGLCodes".
                        getSummarisedTransactionInfo(SQLstr, incomeTypes.Charges).Wait();
                        // Levies:
                        SQLstr = " FULL OUTER JOIN SdTransactions WITH (NOLOCK) ON SdlGLCodes.LevyID=SdTransactions.LevyID" + GetLeviesSQLWhere();
                        getSummarisedTransactionInfo(SQLstr, incomeTypes.Levies).Wait();
                        // Expenses:
                        SQLstr = " FULL OUTER JOIN SdTransactions WITH (NOLOCK) ON SdlGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID" + GetExpensesSQLWhere();
                        getSummarisedTransactionInfo(SQLstr, incomeTypes.Expenses).Wait();
                        // Payments:
                        SQLstr = " FULL OUTER JOIN SdTransactions WITH (NOLOCK) ON SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID" + GetPaymentsSQLWhere();
                        getSummarisedTransactionInfo(SQLstr, incomeTypes.Payments).Wait();
                        // Reversals:
                        SQLstr = " FULL OUTER JOIN SdTransactions WITH (NOLOCK) ON SdlGLCodes.ProductID=SdTransactions.ProductID OR " +
                                " SdlGLCodes.LevyID=SdTransactions.LevyID OR " +
                                " SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID OR " +
                                " SdlGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID" +
								GetReversalsSQLWhere();
                        // The reversal pass joins on any of the four keys at once, because a
                        // reversed row can be a product, levy, payment or expense. The WHERE
                        // clause restricts it to rows with a Cancel_TransactionID in this recon.
                        getSummarisedTransactionInfo(SQLstr, incomeTypes.Reversals).Wait();
                    }

                    // Closing flushes and releases the three files on the success path. The
                    // detailed path runs fifteen passes in the order reservation, account and
                    // cash, each covering charges, levies, expenses, payments and reversals.
                    mCustomerSR.Close();
                    mChargeSR.Close();
                    mPaymentSR.Close();
                }
            }
            catch (Exception ex)
            {
                // Closes the writers before rethrowing so the half-written files are not left
                // locked.
                mCustomerSR.Close();
                mChargeSR.Close();
                mPaymentSR.Close();

                // The original exception is kept as InnerException, so the caller can still see
                // which query or load failed.
                throw new Exception("Could not export details!", ex);
            }
        }

        /// <summary>
        /// Copies the caller's already-truncated values into the shared cursor, sets every other
        /// column to a fixed default or a venue setting, and writes the line at once. Only the
        /// account code is upper-cased and only the name column has its commas replaced.
        /// </summary>
        private void addCustomer(string mFolio, string mCustDetails, string mAddress1, string mAddress2, string mAddress3, string mAddress4, string mAddress5, string mTelNo, string mFaxNo, string mContactPerson, string mVatno, string mCelno, string mEmail, bool pIsCompany)
        {
            // Upper-casing makes account-based codes match the upper-cased folio that
            // addTransaction writes in its account column.
            mCustomerCursor.tInfo01 = mFolio.ToUpper();                                                        // tInfo01 = Account Code             --ok -- order verified
            mCustomerCursor.tInfo02 = mCustDetails.Replace(",", " ");                                          // tInfo02 = Surname, Title and Init  --ok
            mCustomerCursor.tInfo031 = mAddress1;                                                              // tInfo031 ,tInfo032 ,tInfo033 ,tInfo034, tInfo035    --Note = changed to mAddress1 etc.
            mCustomerCursor.tInfo032 = mAddress2;
            mCustomerCursor.tInfo033 = mAddress3;
            mCustomerCursor.tInfo034 = mAddress4;
            mCustomerCursor.tInfo035 = mAddress5;
            mCustomerCursor.tInfo04 = mTelNo;                                                                  // tInfo04 = Telephone Number         --ok
            mCustomerCursor.tInfo05 = mFaxNo;                                                                  // tInfo05 = Fax Number               --ok -- might be cellphone
            mCustomerCursor.tInfo06 = mContactPerson;                                                          // tInfo06 = Contact                  --ok
            mCustomerCursor.tInfo07 = "0";                                                                     // tInfo07 = Category                 --ok - 0
            mCustomerCursor.tInfo08 = "00";                                                                    // tInfo08 = Delivery Zone - Lordalia return null could not verify
            mCustomerCursor.tInfo09 = "1";                                                                     // tInfo09 = Debtor Status            --ok - 1 - Active                                    
            mCustomerCursor.tInfo10 = "";                                                                      // tInfo10 = Consolidate              
            mCustomerCursor.tInfo111 = "";                                                                     // tInfo111 tInfo112, tInfo113, tInfo114, tInfo115   --ok -- leave empty -- order verified
            mCustomerCursor.tInfo112 = "";
            mCustomerCursor.tInfo113 = "";
            mCustomerCursor.tInfo114 = "";
            mCustomerCursor.tInfo115 = "";
            mCustomerCursor.tInfo12 = "N";                                                                     // tInfo12 = On Hold                  --ok - N 
            mCustomerCursor.tInfo13 = "0";                                                                     // tInfo13 = Credit Limit             --ok - 0
            mCustomerCursor.tInfo14 = "Y";                                                                     // tInfo14 = Age                      --ok - Y
            mCustomerCursor.tInfo15 = "1";                                                                     // tInfo15 = Statement Handling       --ok - 1 = No statement 0=Prints Statement always
            mCustomerCursor.tInfo16 = "Y";                                                                     // tInfo16 = Apply Finance charges    --ok - Y
            // The price category comes from the venue settings for every debtor line, so changing
            // it in the venue changes all rows of the next export.
            mCustomerCursor.tInfo17 = SdlCache.ActiveVenue.PastelCategory.ToString();                          // tInfo17 = Price Category           --ok - User defined
            mCustomerCursor.tInfo18 = "00";                                                                    // tInfo18 = Form Handling            --ok - 00
            mCustomerCursor.tInfo19 = "30";                                                                    // tInfo19 = Terms (Days)             --ok - 30
            mCustomerCursor.tInfo20 = "999000";                                                                // tInfo20 = Sales Folio Batch Number --ok - 999000
            mCustomerCursor.tInfo211 = "";                                                                     // tInfo211 ,tInfo212 ,tInfo213, tInfo214, tInfo215  --ok - Leave empty -- order verified
            mCustomerCursor.tInfo212 = "";
            mCustomerCursor.tInfo213 = "";
            mCustomerCursor.tInfo214 = "";
            mCustomerCursor.tInfo215 = "";
            mCustomerCursor.tInfo22 = mVatno;                                                                  // tInfo22 = VAT Reg No:              --ok
            mCustomerCursor.tInfo23 = "N";                                                                     // tInfo23 = Transfer Function        --ok - N
            mCustomerCursor.tInfo24 = mCelno;                                                                  // tInfo24 = Cell Number              --ok
            mCustomerCursor.tInfo25 = mEmail;                                                                  // tInfo25 = Email Address            --ok
            mCustomerCursor.tInfo26 = "3";                                                                     // tInfo26 = Statement Sort Type      --ok - 3
            mCustomerCursor.tInfo27 = "1";                                                                     // tInfo27 = Running Balance          --ok - 1
            mCustomerCursor.tInfo28 = "";                                                                      // tInfo28 = Price Listing Type       ~ok - 
            mCustomerCursor.tInfo29 = "";                                                                      // tInfo29 = Pricing Type Percentage Value ~ok - 
            mCustomerCursor.tInfo30 = "";                                                                      // tInfo30 = Age all accounts on      - ok --30 
            mCustomerCursor.tInfo31 = "0";                                                                     // tInfo31 = Not zero Rated           - ok -- 0
            mCustomerCursor.tInfo32 = "N";                                                                     // tInfo32 = Internet Client          - ok -- N
            mCustomerCursor.tInfo33 = "N";                                                                     // tInfo33 = Vat Inclusive pricing    - ok -- N
            mCustomerCursor.tInfo34 = "";                                                                      // tInfo34 = Finance Charge Percentge - ok =
            mCustomerCursor.tInfo35 = "";                                                                      // tInfo35 = Pricing Type             - ok =
            mCustomerCursor.tInfo36 = "";                                                                      // tInfo36 = Tax Calculation Method   -ok + 
            mCustomerCursor.tInfo37 = "";                                                                      // tInfo37 = Discount Method          - ok + 
            mCustomerCursor.tInfo38 = pIsCompany ? "N" : "Y";                                                                      // tInfo38 = Use Contact Name         - in vers 7 -> Company? + ok
            mCustomerCursor.tInfo39 = "";                                                                      // tInfo39 = Last invoice             - in vers 7 -> Lv.NODE.City + ok
            mCustomerCursor.tInfo40 = "";                                                                      // tInfo40 = Last sales order         - in vers 7 -> Lv.NODE.Zip + ok 
            mCustomerCursor.tInfo41 = "";                                                                      // tInfo41 = Free Statount type       - in vers 7 -> Lv.NODE.Country + ok
            mCustomerCursor.tInfo42 = "";                                                                      // tInfo42 = eFiling indicator        - in vers 7 -> Relationship - "Supplier" + ok

            writeCustomerFile();
        }

        //Get transaction info fast
        private async Task getTransactionInfo(string pSQLstr, transactionType pTransactionType, incomeTypes pIncomeType)
        {
            // Runs one query for one transaction kind and income type, then writes a sales or
            // receipts line for each row that resolves to a GL code with a non-empty GL account.
            // The locals are declared outside the loop; each one the rows use is reassigned per
            // row, apart from the two IDs reset at the top of the loop.
            string sFolio = "";
            string resacc = "-1";
            string desc = "-1";
            int folio = -1;
            int glCodeID = -1;
            double vatPerc = 0.0;
            int vatID = -1;
            int productID = -1;
            int paymentTypeID = -1;
            int levyID = -1;
            int expenseTypeID = -1;
            int prodPayExpLevID = -1;
            int tranID = -1;
            bool isCharge = false;
            bool isAccom = false;
            decimal vatAmount = 0m;

            // For account rows the columns are AccountID, ProductID, LevyID, PaymentTypeID,
            // ExpenseTypeID, Amount, DateEffective, DateCreated, TransactionID, ReservationID,
            // Comments, Tax1, Tax1_TaxID and Tax1Perc. Reversal passes select Amount and Tax1
            // multiplied by -1, so a reversed 100 comes through as -100.
            if (pTransactionType == transactionType.Account)
            {
                sFolio = "SELECT AccountID,ProductID,LevyID,PaymentTypeID,ExpenseTypeID," +
                    (pIncomeType == incomeTypes.Reversals ? "(Amount * -1)" : "Amount") + ",DateEffective,DateCreated,TransactionID,ReservationID,Comments," +
                    (pIncomeType == incomeTypes.Reversals ? "(Tax1 * -1)" : "Tax1") + ",Tax1_TaxID,Tax1Perc FROM SdTransactions WITH (NOLOCK)" + pSQLstr + " AND AccountID IS NOT NULL";
            }
            else if (pTransactionType == transactionType.Cash)
            {
                // Cash rows have neither an account nor a reservation and no leading ID column.
                // ProductID is therefore column 0 and Comments column 8, which is why the reading
                // branch below uses different positions.
                sFolio = "SELECT ProductID,LevyID,PaymentTypeID,ExpenseTypeID," + (
                    pIncomeType == incomeTypes.Reversals ? "(Amount * -1)" : "Amount") + ",DateEffective,DateCreated,TransactionID,Comments," +
                    (pIncomeType == incomeTypes.Reversals ? "(Tax1 * -1)" : "Tax1") +
                    ",Tax1_TaxID,Tax1Perc FROM SdTransactions WITH (NOLOCK)" + pSQLstr + " AND AccountID IS NULL AND ReservationID IS NULL";
            }
            else if (pTransactionType == transactionType.Res)
            {
                // Reservation rows start with ReservationID and have no second ReservationID
                // column, so Comments sits at column 9 here but at column 10 in the account
                // layout.
                sFolio = "SELECT ReservationID,ProductID,LevyID,PaymentTypeID,ExpenseTypeID," +
                    (pIncomeType == incomeTypes.Reversals ? "(Amount * -1)" : "Amount") + ",DateEffective,DateCreated,TransactionID,Comments," +
                    (pIncomeType == incomeTypes.Reversals ? "(Tax1 * -1)" : "Tax1") + ",Tax1_TaxID,Tax1Perc FROM SdTransactions WITH (NOLOCK)" + pSQLstr + " AND AccountID IS NULL AND ReservationID IS NOT NULL";
            }

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sFolio, null);
                // @DateChanged is bound to ReconDate for every pass. The SQL text comes from the
                // WHERE builders in this class.
                DB.AddParameter("@DateChanged", DbType.DateTime, ReconDate, System.Data.ParameterDirection.Input);

                using (var SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // Reset for every row so that a row matching no cached product, levy,
                        // expense or payment type cannot reuse the GL code of the previous row.
                        glCodeID = -1;
                        prodPayExpLevID = -1;

                        decimal amount;
                        DateTime effDate;
                        DateTime capDate;

                        // resacc "-1" later becomes the code "CASH01" in addTransaction. folio -1
                        // makes the description the comment alone, with no folio prefix.
                        if (pTransactionType == transactionType.Cash)
                        {
                            resacc = "-1";
                            productID = await DB.SQLGetId(SQLdta, 0);
                            levyID = await DB.SQLGetId(SQLdta, 1);
                            paymentTypeID = await DB.SQLGetId(SQLdta, 2);
                            expenseTypeID = await DB.SQLGetId(SQLdta, 3);
                            amount = SQLdta.GetDecimal(4);
                            effDate = SQLdta.GetDateTime(5);
                            capDate = SQLdta.GetDateTime(6);
                            tranID = await DB.SQLGetId(SQLdta, 7);
                            desc = await DB.SQLGetString(SQLdta, 8);
                            vatAmount = SQLdta.GetDecimal(9);
                            vatID = await DB.SQLGetId(SQLdta, 10);
                            // A null Tax1Perc is read as 0. With a non-positive tax ID the VAT
                            // code falls back to the venue's zero-rated code anyway.
                            vatPerc = Convert.ToDouble(await SQLdta.IsDBNullAsync(11) ? 0 : SQLdta.GetDouble(11));
                            folio = -1;
                        }
                        else
                        {
                            if (pTransactionType == transactionType.Res)
                            {
                                folio = await DB.SQLGetId(SQLdta, 0);
                                // The reservation ID serves both as the debtor code (resacc) and
                                // as the folio number that prefixes the description.
                                resacc = folio.ToString();
                            }
                            else if (pTransactionType == transactionType.Account)
                            {
                                int tAccID = await DB.SQLGetId(SQLdta, 0);
                                // The account number comes through the per-instance cache, so each
                                // account is looked up in the database at most once per instance.
                                resacc = await getAccountNumber(tAccID);
                            }

                            productID = await DB.SQLGetId(SQLdta, 1);
                            levyID = await DB.SQLGetId(SQLdta, 2);
                            paymentTypeID = await DB.SQLGetId(SQLdta, 3);
                            expenseTypeID = await DB.SQLGetId(SQLdta, 4);
                            amount = SQLdta.GetDecimal(5);
                            effDate = SQLdta.GetDateTime(6);
                            capDate = SQLdta.GetDateTime(7);
                            tranID = await DB.SQLGetId(SQLdta, 8);
                            if (pTransactionType == transactionType.Res)
                            {
                                desc = await DB.SQLGetString(SQLdta, 9);
                                vatAmount = SQLdta.GetDecimal(10);
                                vatID = await DB.SQLGetId(SQLdta, 11);
                                vatPerc = Convert.ToDouble(await SQLdta.IsDBNullAsync(12) ? 0 : SQLdta.GetDouble(12));
                            }
                            else if (pTransactionType == transactionType.Account)
                            {
                                // For account rows the reservation ID in column 9 is used as the
                                // folio prefix of the description. When that column is null, the
                                // value from SQLGetId decides whether a prefix appears.
                                folio = await DB.SQLGetId(SQLdta, 9);
                                desc = await DB.SQLGetString(SQLdta, 10);
                                vatAmount = SQLdta.GetDecimal(11);
                                vatID = await DB.SQLGetId(SQLdta, 12);
                                vatPerc = Convert.ToDouble(await SQLdta.IsDBNullAsync(13) ? 0 : SQLdta.GetDouble(13));
                            }
                        }

                        // A row is treated as a charge when its payment type ID is below zero, and
                        // as a payment otherwise. A payment type ID of 0 is therefore a payment
                        // but never gets a GL code, because the payment branch requires an ID
                        // above zero.
                        isCharge = paymentTypeID < 0;
                        // Accommodation means a positive product ID that SdhProduct does not class
                        // as non-accommodation. This flag only affects the VAT code that
                        // addTransaction chooses.
                        isAccom = (productID > 0 && !SdhProduct.IsNonAccommodation(productID));

                        if (isCharge)
                        {
                            // Charges resolve their GL code in the order product, levy, expense.
                            // The ID must also appear in the matching SdlCache list; an ID that is
                            // not found leaves glCodeID at -1, so the row is skipped.
                            if (productID > 0)
                            {
                                foreach (SdhProductModel P in SdlCache.Products)
                                {
                                    if (P.ProductID == productID)
                                    {
                                        glCodeID = await getGLCodeID(P.ProductID, -1, -1, -1);
                                        prodPayExpLevID = P.ProductID;
                                        break;
                                    }
                                }
                            }
                            else if (levyID > 0)
                            {
                                foreach (LevyInfo L in SdlCache.Levies)
                                {
                                    if (L.mLevyID == levyID)
                                    {
                                        glCodeID = await getGLCodeID(-1, -1, -1, L.mLevyID);
                                        prodPayExpLevID = L.mLevyID;
                                        break;
                                    }
                                }
                            }
                            else if (expenseTypeID > 0)
                            {
                                foreach (SdlExpenseTypeModel Exp in SdlCache.ExpenseTypes)
                                {
                                    if (Exp.ExpenseTypeID == expenseTypeID)
                                    {
                                        glCodeID = await getGLCodeID(-1, -1, Exp.ExpenseTypeID, -1);
                                        prodPayExpLevID = Exp.ExpenseTypeID;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Payments resolve their GL code only through the cached payment
                            // types. A payment type missing from SdlCache.PaymentTypes leaves the
                            // row unwritten.
                            if (paymentTypeID > 0)
                            {
                                foreach (SdlPaymentTypeModel Pay in SdlCache.PaymentTypes)
                                {
                                    if (Pay.PaymentTypeID == paymentTypeID)
                                    {
                                        glCodeID = await getGLCodeID(-1, Pay.PaymentTypeID, -1, -1);
                                        prodPayExpLevID = Pay.PaymentTypeID;
                                        break;
                                    }
                                }
                            }
                        }

                        //Add transaction
                        if (glCodeID > 0)
                        {
                            // Stored in the shared field, not in a local, because addTransaction
                            // reads mGLCode.DefaultAccount and mGLCode.GLCodeID. This assignment
                            // must therefore happen before each addTransaction call.
                            mGLCode = await loadGLCode(glCodeID);

                            // A GL code whose GL account is an empty string produces no line. Rows
                            // posted to such codes are left out of both files.
                            if (mGLCode.GLAccount != string.Empty)
                            {
                                // Payments are dated by their capture date (DateCreated) and all
                                // other rows by DateEffective. That date sets both the period and
                                // the date column.
                                await addTransaction(tranID, prodPayExpLevID, isCharge, (levyID > 0), isAccom, (paymentTypeID > 0 ? capDate : effDate), getSubstring(resacc, 7), amount, vatID, vatPerc, vatAmount, folio, desc);

                                if (mGLCode.GenerateReversal)
                                {
                                    // When the GL code asks for a reversal, a second line goes to
                                    // the code's reverse account with the amount and VAT negated.
                                    // For example, 250 with VAT 32.61 is followed by -250 and
                                    // -32.61.
                                    await addTransaction(tranID, prodPayExpLevID, isCharge, (levyID > 0), isAccom, (paymentTypeID > 0 ? capDate : effDate), getSubstring(mGLCode.ReverseAccount, 7), (amount * -1), vatID, vatPerc, (vatAmount * -1), folio, desc);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one grouped query per income type and writes one summarised line per GL account,
        /// tax ID, tax percentage and payment type, and per account when grouped. Groups whose
        /// summed amount is zero are dropped by the HAVING clause.
        /// </summary>
        private async Task getSummarisedTransactionInfo(string pSQLstr, incomeTypes pIncomeType)
        {
            int glCodeID = -1;

            string sFolio = "";
            string resacc = "-1";
            int vatID = -1;
            double vatPerc = 0.0;
            int accountID = -1;
            int productID = -1;
            int levyID = -1;
            int paymentTypeID = -1;
            bool isCharge = false;
            bool isAccom = false;

            // Column 0 is the GL account and columns 1 to 3 take the first GL code ID, product ID
            // and levy ID found for that GL account. Columns 4 and 5 are the summed Amount and
            // Tax1, negated for reversals; columns 6 to 8 are the tax ID, the tax percentage and
            // the payment type.
            sFolio = "SELECT SdlGLCodes.GLAccount," +
                    "(SELECT TOP 1 SdlGLCodes_5.GLCodeID FROM SdlGLCodes AS SdlGLCodes_5 WITH (NOLOCK) WHERE (GLAccount = SdlGLCodes.GLAccount))," +
                    "(SELECT TOP 1 SdlGLCodes_1.ProductID FROM SdlGLCodes AS SdlGLCodes_1 WITH (NOLOCK) WHERE (GLAccount = SdlGLCodes.GLAccount))," +
                    "(SELECT TOP 1 SdlGLCodes_2.LevyID FROM SdlGLCodes AS SdlGLCodes_2 WITH (NOLOCK) WHERE (GLAccount = SdlGLCodes.GLAccount))" +
                    (pIncomeType == incomeTypes.Reversals ? ",(SUM(SdTransactions.Amount) * -1)" : ",SUM(SdTransactions.Amount)") +
                    (pIncomeType == incomeTypes.Reversals ? ",(SUM(SdTransactions.Tax1) * -1)" : ",SUM(SdTransactions.Tax1)") +
                    ",SdTransactions.Tax1_TaxID,SdTransactions.Tax1Perc,SdTransactions.PaymentTypeID";

            // Grouped mode adds AccountID as column 9, and the same column is added to the GROUP
            // BY below so that each account gets its own totals.
            if (mGroupAccounts)
            {
                sFolio += ",SdTransactions.AccountID";
            }

            sFolio += " FROM SdlGLCodes WITH (NOLOCK)" + pSQLstr + " GROUP BY SdlGLCodes.GLAccount";

            if (mGroupAccounts)
            {
                sFolio += ",SdTransactions.AccountID";
            }

            // The grouping keys must list every non-aggregated column in the select list. The
            // HAVING clause removes groups that net to zero, and ORDER BY writes the lines in GL
            // account order.
            sFolio += ",SdTransactions.Tax1_TaxID,SdTransactions.Tax1Perc,SdTransactions.PaymentTypeID";
            sFolio += " HAVING (SUM(SdTransactions.Amount) <> 0) ORDER BY SdlGLCodes.GLAccount";

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sFolio, null);
                DB.AddParameter("@DateChanged", DbType.DateTime, ReconDate, System.Data.ParameterDirection.Input);

                using (var SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // The GL code ID comes from the TOP 1 subquery, so every GL code that
                        // shares a GL account posts through the same first-found code.
                        glCodeID = await DB.SQLGetId(SQLdta, 1);
                        productID = await DB.SQLGetId(SQLdta, 2);
                        levyID = await DB.SQLGetId(SQLdta, 3);
                        decimal amount = SQLdta.GetDecimal(4);
                        decimal vatAmount = SQLdta.GetDecimal(5);
                        vatID = await DB.SQLGetId(SQLdta, 6);
                        vatPerc = Convert.ToDouble(await SQLdta.IsDBNullAsync(7) ? 0 : SQLdta.GetDouble(7));
                        paymentTypeID = await DB.SQLGetId(SQLdta, 8);
                        
                        // Grouped rows with an account post to that account's number; rows without
                        // one (accountID not above 0) post to the guest control account. Ungrouped
                        // rows always post to the debtor control account.
                        if (mGroupAccounts)
                        {
                            accountID = await DB.SQLGetId(SQLdta, 9);
                            if (accountID > 0)
                            {
                                resacc = await getAccountNumber(accountID);
                            }
                            else
                            {
                                resacc = SdlCache.ActiveVenue.PastelGuestControlAccount;
                            }
                        }
                        else
                        {
                            resacc = SdlCache.ActiveVenue.PastelDebtorControlAccount;
                        }

                        // The product and levy IDs come from the GL code found for the GL account,
                        // not from the transactions, so the accommodation flag is judged on that
                        // product.
                        isCharge = paymentTypeID < 0;
                        isAccom = (productID > 0 && !SdhProduct.IsNonAccommodation(productID));

                        //Add transaction
                        if (glCodeID > 0)
                        {
                            mGLCode = await loadGLCode(glCodeID);

                            if (mGLCode.GLAccount != string.Empty)
                            {
                                // Description, contra account and default account come from the
                                // loaded GL code rather than from the transactions, so every line
                                // for one GL account carries the same text.
                                addSummarisedTransaction(isCharge, (levyID > 0), isAccom, getSubstring(resacc, 7), amount, vatID, vatPerc, vatAmount, mGLCode.GLAccount, mGLCode.GLAccountDescription, mGLCode.DefaultAccount);

                                if (mGLCode.GenerateReversal)
                                {
                                    addSummarisedTransaction(isCharge, (levyID > 0), isAccom, getSubstring(mGLCode.ReverseAccount, 7), (amount * -1), vatID, vatPerc, (vatAmount * -1), mGLCode.GLAccount, mGLCode.GLAccountDescription, mGLCode.DefaultAccount);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a cache key from the first positive ID in the order product, payment, expense,
        /// and otherwise levy. Callers pass -1 for the IDs they do not use. Every result from
        /// SdlGLCode.GetGLCodeID is cached, including non-positive ones, so an unmatched ID is only
        /// queried once.
        /// </summary>
        private async Task<int> getGLCodeID(int pProductID, int pPaymentID, int pExpenseID, int pLevyID)
        {
            string key;
            if (pProductID > 0)
            {
                key = "P" + pProductID;
            }
            else if (pPaymentID > 0)
            {
                key = "T" + pPaymentID;
            }
            else if (pExpenseID > 0)
            {
                key = "E" + pExpenseID;
            }
            else
            {
                key = "L" + pLevyID;
            }


            if (mGLCodeIDs.ContainsKey(key))
            {
                return mGLCodeIDs[key];
            }

            int id = await SdlGLCode.GetGLCodeID(pProductID, pPaymentID, pExpenseID, pLevyID);
            mGLCodeIDs[key] = id;

            return id;
        }

        // Get GLCode - check for existing ones before loading
        private async Task<SdlGLCodeModel> loadGLCode(int pGLCodeID)
        {
            // Returns a cached model when there is one. Otherwise it loads the model and caches it
            // only if Saved is true, but still returns it, so callers must check GLAccount before
            // using it.
            if (mGLCodes.ContainsKey(pGLCodeID))
            {
                return mGLCodes[pGLCodeID];
            }

            var glCode = await SdlGLCode.Load(pGLCodeID);
            if (glCode.Saved)
            {
                mGLCodes[pGLCodeID] = glCode;
            }

            return glCode;
        }

        // Get GL Account
        private async Task<string> getGLAccount(int pGLCodeID)
        {
            // Caches the GL account string per GL code ID. It feeds the contra account column of
            // detailed lines.
            if (mGLAccounts.ContainsKey(pGLCodeID))
            {
                return mGLAccounts[pGLCodeID];
            }

            string glAccount = await SdlGLCode.GetGLAccount(pGLCodeID);
            mGLAccounts[pGLCodeID] = glAccount;

            return glAccount;
        }

        // Get Account Number
        private async Task<string> getAccountNumber(int pAccountID)
        {
            // Caches account numbers by AccountID. Both the detailed account pass and the grouped
            // summarised pass go through here.
            if (mAccountNumbers.ContainsKey(pAccountID))
            {
                return mAccountNumbers[pAccountID];
            }

            string accountNumber = await GarletorAccount.GetAccountNumber(pAccountID);
            mAccountNumbers[pAccountID] = accountNumber;

            return accountNumber;
        }

        /// <summary>
        /// Turns a calendar month into a financial period counted from the month after the venue's
        /// year-end month. With YearEnd 2, March gives 3 - 2 = 1, May gives 3, January gives 1 + 12
        /// - 2 = 11 and February gives 12.
        /// </summary>
        private int getPeriod(DateTime pEffDate)
        {
            int tPeriod;

            if (pEffDate.Month <= SdlCache.ActiveVenue.YearEnd)
            {
                tPeriod = pEffDate.Month + 12 - SdlCache.ActiveVenue.YearEnd;
            }
            else
            {
                tPeriod = pEffDate.Month - SdlCache.ActiveVenue.YearEnd;
            }

            return tPeriod;
        }

        /// <summary>
        /// Fills all eighteen transaction columns for one detailed row and writes the line to the
        /// sales file for charges or to the receipts file for payments. It relies on mGLCode having
        /// been set by the caller for the current row.
        /// </summary>
        private async Task addTransaction(int pTranID, int pProdPayExpID, bool pIsCharge, bool pIsLevy, bool pIsAccom, DateTime pEffDate, string pFolio, decimal pAmount, int pVatID, double pVatPerc, decimal pVatAmount, int pFromFolio, string pDesc)
        {
            int tPeriod;

            // Cash rows arrive with the folio "-1" (getSubstring keeps it unchanged), which is
            // replaced here by the fixed cash debtor code "CASH01".
            if (pFolio == "-1")
            {
                pFolio = "CASH01";
            }

            //1 Period:
            tPeriod = getPeriod(pEffDate);

            // The period comes from the row's own date, so one export can hold lines for several
            // periods when the recon covers rows dated in different months.
            mTransactionCursor.tInfo01 = tPeriod;

            //2 Date:
            mTransactionCursor.tInfo02 = alterDate(pEffDate.Day) + "/" + alterDate(pEffDate.Month) + "/" + pEffDate.Year.ToString();

            //3 Type:
            mTransactionCursor.tInfo03 = SdlCache.ActiveVenue.GDCCharacter;

            //4 Account:
            if (mGLCode.DefaultAccount.Trim() != "")
            {
                // The GL code's default account overrides the row's debtor code. When the venue's
                // type character is "G" the account column is 7 characters wide, otherwise 6
                // characters.
                if (mTransactionCursor.tInfo03 == "G")
                {
                    mTransactionCursor.tInfo04 = getSubstring(mGLCode.DefaultAccount, 7);
                }
                else
                {
                    mTransactionCursor.tInfo04 = getSubstring(mGLCode.DefaultAccount, 6);
                }
            }
            else
            {
                if (mTransactionCursor.tInfo03 == "G")
                {
                    mTransactionCursor.tInfo04 = getSubstring(pFolio.ToUpper(), 7);
                }
                else
                {
                    mTransactionCursor.tInfo04 = getSubstring(pFolio.ToUpper(), 6);
                }
            }

            //5 Reference:
            if (pIsCharge)
            {
                // Charges carry a reference of ReconDate formatted as the abbreviated month name
                // and the year under the current culture. Payments carry the debtor code,
                // upper-cased and cut to 8 characters.
                mTransactionCursor.tInfo05 = ReconDate.ToString("MMMyyyy");
            }
            else
            {
                mTransactionCursor.tInfo05 = getSubstring(pFolio.ToUpper(), 8);
            }

            //6 Description:
            if (pFromFolio > 0)
            {
                // A positive folio is prefixed to the comment. For example, folio 1234 with the
                // comment "Room" gives "1234 - Room", and the whole text is cut to 36 characters.
                string tDesc = pFromFolio + " - " + pDesc;
                mTransactionCursor.tInfo06 = getSubstring(tDesc, 36);
            }
            else
            {
                mTransactionCursor.tInfo06 = getSubstring(pDesc, 36);
            }

            //7 Amount:
            mTransactionCursor.tInfo07 = pAmount;

            //8 VAT Code:
            int tvat = SdlCache.ActiveVenue.ZeroRatedTaxCode;

            // With no tax ID the venue's zero-rated code is used. Otherwise accommodation starts
            // at the standard accommodation code, and other rows use the tax rule's own reference
            // number or, failing that, the primary code.
            if (pVatID > 0)
            {
                TaxInfo tTax = SdhTaxes.GetTaxInfo(pVatID);

                if (pIsAccom)
                {
                    tvat = SdlCache.ActiveVenue.StandardAccommodationTaxCode;

                    // Accommodation switches to the long-stay code when the row's percentage
                    // equals the rule percentage or equals the literal 8.4. The comparison is
                    // exact double equality, so the stored percentage must match precisely.
                    if (tTax.mRulePercentage == pVatPerc || pVatPerc == 8.4)
                    {
                        tvat = SdlCache.ActiveVenue.LongStayTaxCode;
                    }
                }
                else
                {
                    // Non-accommodation rows take the rule's reference number only when the row's
                    // percentage equals the rule's percentage and the reference number is
                    // positive.
                    if (tTax.mRulePercentage == pVatPerc && tTax.mRuleRefNumber > 0)
                    {
                        tvat = tTax.mRuleRefNumber;
                    }
                    else
                    {
                        tvat = SdlCache.ActiveVenue.PrimaryTaxCode;
                    }
                }
            }

            mTransactionCursor.tInfo08 = tvat;

            //9 VAT Amount:
            mTransactionCursor.tInfo09 = pVatAmount;

            /*        10      TransactionInvoice */
            if (pIsCharge)
            {
                mTransactionCursor.tInfo10 = ""; // checked   notes = In pastel pdf charges are deb blank
            }
            else
            {
                mTransactionCursor.tInfo10 = "A"; // checked notes = In pastel pdf payment are cred A
            }

            /*        11      PaymentMethod */
            mTransactionCursor.tInfo11 = "";

            //12 Contra Account:
            string cAccount = await getGLAccount(mGLCode.GLCodeID);
            // The contra account is looked up through mGLCode.GLCodeID in the GL account cache and
            // cut to 7 characters.
            mTransactionCursor.tInfo12 = getSubstring(cAccount, 7);

            //13 Taxable Amount:
            decimal tax = 0;
            // Taxable and exclusive amounts are written as 0 on every line, and the deposit,
            // deposit discount and settlement discount columns below are also 0.
            mTransactionCursor.tInfo13 = tax;

            //14 Exclusive Amount:
            mTransactionCursor.tInfo14 = tax;

            //15 Deposit:
            mTransactionCursor.tInfo15 = 0;

            //16 Deposit Discount:
            mTransactionCursor.tInfo16 = 0;

            /*17      SettlementDiscount*/
            mTransactionCursor.tInfo17 = 0;

            /*18      ExtendedCost*/
            mTransactionCursor.tInfo18 = pAmount;


            // The charge flag picks the file, so reversed charges (negative amounts) still go to
            // the sales file and reversed payments to the receipts file.
            if (pIsCharge)
            {
                writeTransactionFile(mChargeSR);
            }
            else
            {
                writeTransactionFile(mPaymentSR);
            }
        }

        /// <summary>
        /// Builds a summarised line the same way as addTransaction. The differences are that the
        /// date and period come from ReconDate, the description is the GL account description and
        /// the contra account is the GL account passed in rather than read from mGLCode.
        /// </summary>
        private void addSummarisedTransaction(bool pIsCharge, bool pIsLevy, bool pIsAccom, string pFolio, decimal pAmount, int pVatID, double pVatPerc, decimal pVatAmount, string pGLAccount, string pGLAccountDescription, string pGLDefaultAccount)
        {
            //1 Period:
            int tPeriod = getPeriod(ReconDate);

            // Every summarised line falls in the period of ReconDate. With YearEnd 2 and a
            // ReconDate in July, all lines get period 5.
            mTransactionCursor.tInfo01 = tPeriod;

            //2 Date:
            mTransactionCursor.tInfo02 = alterDate(ReconDate.Day) + "/" + alterDate(ReconDate.Month) + "/" + ReconDate.Year.ToString();

            //3 Type:
            mTransactionCursor.tInfo03 = SdlCache.ActiveVenue.GDCCharacter;

            //4 Account:
            if (pGLDefaultAccount.Trim() != "")
            {
                // The account column follows the same rule as detailed lines: the default account
                // if set, otherwise the control or account code, at 7 characters when the type is
                // "G" and 6 characters otherwise.
                if (mTransactionCursor.tInfo03 == "G")
                {
                    mTransactionCursor.tInfo04 = getSubstring(pGLDefaultAccount, 7);
                }
                else
                {
                    mTransactionCursor.tInfo04 = getSubstring(pGLDefaultAccount, 6);
                }
            }
            else
            {
                if (mTransactionCursor.tInfo03 == "G")
                {
                    mTransactionCursor.tInfo04 = getSubstring(pFolio.ToUpper(), 7);
                }
                else
                {
                    mTransactionCursor.tInfo04 = getSubstring(pFolio.ToUpper(), 6);
                }
            }

            //5 Reference:
            if (pIsCharge)
            {
                // Summarised payment lines use the posting account (a control account or an
                // account number) as their reference, cut to 8 characters.
                mTransactionCursor.tInfo05 = ReconDate.ToString("MMMyyyy");
            }
            else
            {
                mTransactionCursor.tInfo05 = getSubstring(pFolio.ToUpper(), 8);
            }

            //6 Description:
            mTransactionCursor.tInfo06 = getSubstring(pGLAccountDescription, 36);

            //7 Amount:
            mTransactionCursor.tInfo07 = pAmount;

            //8 VAT Code:
            int tvat = SdlCache.ActiveVenue.ZeroRatedTaxCode;

            // The VAT code rules match addTransaction. The percentage and tax ID come from the
            // grouping columns, so each distinct percentage within a GL account gets its own line.
            if (pVatID > 0)
            {
                TaxInfo tTax = SdhTaxes.GetTaxInfo(pVatID);

                if (pIsAccom)
                {
                    tvat = SdlCache.ActiveVenue.StandardAccommodationTaxCode;

                    if (tTax.mRulePercentage == pVatPerc || pVatPerc == 8.4)
                    {
                        tvat = SdlCache.ActiveVenue.LongStayTaxCode;
                    }
                }
                else
                {
                    if (tTax.mRulePercentage == pVatPerc && tTax.mRuleRefNumber > 0)
                    {
                        tvat = tTax.mRuleRefNumber;
                    }
                    else
                    {
                        tvat = SdlCache.ActiveVenue.PrimaryTaxCode;
                    }
                }
            }

            mTransactionCursor.tInfo08 = tvat;

            //9 VAT Amount:
            mTransactionCursor.tInfo09 = pVatAmount;

            /*        10      TransactionInvoice */
            if (pIsCharge)
            {
                mTransactionCursor.tInfo10 = ""; // checked   notes = In pastel pdf charges are deb blank
            }
            else
            {
                mTransactionCursor.tInfo10 = "A"; // checked notes = In pastel pdf payment are cred A
            }

            /*        11      PaymentMethod */
            mTransactionCursor.tInfo11 = "";

            //12 Contra Account:
            mTransactionCursor.tInfo12 = getSubstring(pGLAccount, 7);

            //13 Taxable Amount:
            decimal tax = 0;
            mTransactionCursor.tInfo13 = tax;

            //14 Exclusive Amount:
            mTransactionCursor.tInfo14 = tax;

            //15 Deposit:
            mTransactionCursor.tInfo15 = 0;

            //16 Deposit Discount:
            mTransactionCursor.tInfo16 = 0;

            /*17      SettlementDiscount*/
            mTransactionCursor.tInfo17 = 0;

            /*18      ExtendedCost*/
            mTransactionCursor.tInfo18 = pAmount;

            // Lines go to the sales file or the receipts file by the charge flag, which comes from
            // the grouped PaymentTypeID.
            if (pIsCharge)
            {
                writeTransactionFile(mChargeSR);
            }
            else
            {
                writeTransactionFile(mPaymentSR);
            }
        }

        /// <summary>
        /// Writes one debtors line with every cursor field in declaration order. The fields are
        /// joined by the quote-comma-quote separator and the line starts and ends with a double
        /// quote. Only the address, phone, fax and contact fields pass through stringNA; the others
        /// are written as they stand.
        /// </summary>
        private void writeCustomerFile()
        {
            mCustomerSR.WriteLine("\"" + mCustomerCursor.tInfo01 + stringQuotes() + mCustomerCursor.tInfo02 + stringQuotes() + stringNA(mCustomerCursor.tInfo031) + stringQuotes() + stringNA(mCustomerCursor.tInfo032) + stringQuotes() + stringNA(mCustomerCursor.tInfo033) + stringQuotes() + stringNA(mCustomerCursor.tInfo034) + stringQuotes() + stringNA(mCustomerCursor.tInfo035) + stringQuotes() + stringNA(mCustomerCursor.tInfo04) + stringQuotes() + stringNA(mCustomerCursor.tInfo05) + stringQuotes() + stringNA(mCustomerCursor.tInfo06) + stringQuotes() + mCustomerCursor.tInfo07 + stringQuotes() + mCustomerCursor.tInfo08 + stringQuotes() + mCustomerCursor.tInfo09 + stringQuotes() + mCustomerCursor.tInfo10 + stringQuotes() + mCustomerCursor.tInfo111 +
               stringQuotes() + mCustomerCursor.tInfo112 + stringQuotes() + mCustomerCursor.tInfo113 + stringQuotes() + mCustomerCursor.tInfo114 + stringQuotes() + mCustomerCursor.tInfo115 + stringQuotes() + mCustomerCursor.tInfo12 + stringQuotes() + mCustomerCursor.tInfo13 + stringQuotes() + mCustomerCursor.tInfo14 + stringQuotes() + mCustomerCursor.tInfo15 + stringQuotes() + mCustomerCursor.tInfo16 + stringQuotes() + mCustomerCursor.tInfo17 + stringQuotes() + mCustomerCursor.tInfo18 +
               stringQuotes() + mCustomerCursor.tInfo19 + stringQuotes() + mCustomerCursor.tInfo20 + stringQuotes() + mCustomerCursor.tInfo211 + stringQuotes() + mCustomerCursor.tInfo212 + stringQuotes() + mCustomerCursor.tInfo213 + stringQuotes() + mCustomerCursor.tInfo214 + stringQuotes() + mCustomerCursor.tInfo215 + stringQuotes() + mCustomerCursor.tInfo22 + stringQuotes() + mCustomerCursor.tInfo23 + stringQuotes() + mCustomerCursor.tInfo24 + stringQuotes() + mCustomerCursor.tInfo25 + stringQuotes() + mCustomerCursor.tInfo26 + stringQuotes() +
               mCustomerCursor.tInfo27 + stringQuotes() + mCustomerCursor.tInfo28 + stringQuotes() + mCustomerCursor.tInfo29 + stringQuotes() + mCustomerCursor.tInfo30 + stringQuotes() + mCustomerCursor.tInfo31 + stringQuotes() + mCustomerCursor.tInfo32 + stringQuotes() + mCustomerCursor.tInfo33 + stringQuotes() + mCustomerCursor.tInfo34 + stringQuotes() + mCustomerCursor.tInfo35 + stringQuotes() + mCustomerCursor.tInfo36 + stringQuotes() + mCustomerCursor.tInfo37 + stringQuotes() + mCustomerCursor.tInfo38 + stringQuotes() +
               mCustomerCursor.tInfo39 + stringQuotes() + mCustomerCursor.tInfo40 + stringQuotes() + mCustomerCursor.tInfo41 + stringQuotes() + mCustomerCursor.tInfo42 + "\"");
        }

        private void writeTransactionFile(StreamWriter sr)
        {
            // Writes the eighteen transaction fields in the same quoted form. Decimals and
            // integers use ToString under the current culture, so the decimal separator in the
            // amount columns follows the machine's culture settings.
            sr.WriteLine("\"" + mTransactionCursor.tInfo01.ToString() + stringQuotes() + mTransactionCursor.tInfo02 + stringQuotes() + mTransactionCursor.tInfo03 + stringQuotes() + mTransactionCursor.tInfo04 + stringQuotes() + mTransactionCursor.tInfo05 + stringQuotes() + mTransactionCursor.tInfo06 + stringQuotes() + mTransactionCursor.tInfo07.ToString() + stringQuotes() + mTransactionCursor.tInfo08.ToString() + stringQuotes() + mTransactionCursor.tInfo09.ToString() + stringQuotes() + mTransactionCursor.tInfo10 + stringQuotes() + mTransactionCursor.tInfo11 + stringQuotes() + mTransactionCursor.tInfo12 + stringQuotes() + mTransactionCursor.tInfo13.ToString() + stringQuotes() + mTransactionCursor.tInfo14.ToString() + stringQuotes() + mTransactionCursor.tInfo15.ToString() + stringQuotes() + mTransactionCursor.tInfo16.ToString() + stringQuotes() + mTransactionCursor.tInfo17.ToString() + stringQuotes() + mTransactionCursor.tInfo18.ToString() + "\"");
        }

        /// <summary>
        /// Trims the input and keeps at most the first lenght characters, trimming again after the
        /// cut. For example, "  ABCDEFGH " with length 6 gives "ABCDEF", and "  AB " gives "AB". A
        /// null input throws at the first Trim, so callers must pass a non-null string.
        /// </summary>
        private string getSubstring(string tStr, int lenght)
        {
            string tVal;

            if (tStr.Trim().Length > lenght)
            {
                tVal = tStr.Trim().Substring(0, lenght);
            }
            else
            {
                tVal = tStr.Trim();
            }

            return tVal.Trim();
        }

        /// <summary>
        /// Turns a null or empty string into an empty string so that concatenation writes nothing
        /// between the quotes.
        /// </summary>
        private string stringNA(string pString)
        {
            if (string.IsNullOrEmpty(pString))
            {
                return "";
            }
            else
            {
                return pString;
            }
        }

        // String closing string
        private string stringQuotes()
        {
            // The separator between two quoted fields: it closes one field, adds a comma and opens
            // the next.
            return "\",\"";
        }

        /// <summary>
        /// Pads values below 10 with a leading zero, so 7 becomes "07" and 12 stays "12". It is
        /// used for day, month, hour, minute and second.
        /// </summary>
        private string alterDate(int pDte)
        {
            string tDte;

            if (pDte < 10)
            {
                tDte = "0" + pDte.ToString();
            }
            else
            {
                tDte = pDte.ToString();
            }

            return tDte;
        }

        /// <summary>
        /// Uses ReconID as both ends of the month-end range, or alone as the SalesReconID when
        /// IsDayEnd is true.
        /// </summary>
        public string GetChargesSQLWhere()
        {
            return getChargeSQLWhere(ReconID, ReconID, IsDayEnd);
        }

        /// <summary>
        /// The static form always builds the month-end range. It lets a caller without an instance
        /// select charges across several month-end IDs, for example 40 to 42.
        /// </summary>
        public static string GetChargesSQLWhere(int pFromMonthEndID, int pToMonthEndID)
        {
            return getChargeSQLWhere(pFromMonthEndID, pToMonthEndID, false);
        }

        /// <summary>
        /// Builds a WHERE clause that starts with a leading space, for text appended after a table
        /// or join. Charges are the rows with a ProductID that are not excluded from month ends. In
        /// day-end mode only the first ID is used.
        /// </summary>
        private static string getChargeSQLWhere(int pFromMonthEndID, int pToMonthEndID, bool pIsDayEnd)
        {
            string SQLstr1 = " WHERE SdTransactions.ProductID IS NOT NULL AND SdTransactions.ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(false);

            if (pIsDayEnd)
            {
                SQLstr1 += " AND SdTransactions.SalesReconID=" + pFromMonthEndID;
            }
            else
            {
                SQLstr1 += " AND SdTransactions.MonthEndID>=" + pFromMonthEndID + " AND SdTransactions.MonthEndID<=" + pToMonthEndID;
            }

            return SQLstr1;
        }

        public string GetLeviesSQLWhere()
        {
            return getLeviesSQLWhere(ReconID, ReconID, IsDayEnd);
        }

        /// <summary>
        /// A static month-end-only form for levies, in the same way as GetChargesSQLWhere(int,
        /// int).
        /// </summary>
        public static string GetLeviesSQL(int pFromMonthEndID, int pToMonthEndID)
        {
            return getLeviesSQLWhere(pFromMonthEndID, pToMonthEndID, false);
        }

        /// <summary>
        /// Levies are the rows with a LevyID. The recon filtering is the same as for charges.
        /// </summary>
        private static string getLeviesSQLWhere(int pFromMonthEndID, int pToMonthEndID, bool pIsDayEnd)
        {
            string SQLstr1 = " WHERE SdTransactions.LevyID IS NOT NULL AND SdTransactions.ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(false);
            
            if (pIsDayEnd)
            {
                SQLstr1 += " AND SdTransactions.SalesReconID=" + pFromMonthEndID;
            }
            else
            {
                SQLstr1 += " AND SdTransactions.MonthEndID>=" + pFromMonthEndID + " AND SdTransactions.MonthEndID<=" + pToMonthEndID;
            }

            return SQLstr1;
        }

        public string GetExpensesSQLWhere()
        {
            return getExpensesSQLWhere(ReconID, ReconID, IsDayEnd);
        }

        public static string GetExpensesSQLWhere(int pFromMonthEndID, int pToMonthEndID)
        {
            return getExpensesSQLWhere(pFromMonthEndID, pToMonthEndID, false);
        }

        /// <summary>
        /// Expenses are the rows with an ExpenseTypeID. The day-end and month-end filters are the
        /// same as in the other builders.
        /// </summary>
        private static string getExpensesSQLWhere(int pFromMonthEndID, int pToMonthEndID, bool pIsDayEnd)
        {
            string SQLstr1 = " WHERE SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(false);

            if (pIsDayEnd)
            {
                SQLstr1 += " AND SdTransactions.SalesReconID=" + pFromMonthEndID;
            }
            else
            {
                SQLstr1 += " AND SdTransactions.MonthEndID>=" + pFromMonthEndID + " AND SdTransactions.MonthEndID<=" + pToMonthEndID;
            }

            return SQLstr1;
        }

        public string GetPaymentsSQLWhere()
        {
            return getPaymentsSQLWhere(ReconID, ReconID, IsDayEnd);
        }

        public static string GetPaymentsSQLWhere(int pFromMonthEndID, int pToMonthEndID)
        {
            return getPaymentsSQLWhere(pFromMonthEndID, pToMonthEndID, false);
        }

        /// <summary>
        /// Payments are the rows with a PaymentTypeID. This clause also feeds the payment join in
        /// the summarised path.
        /// </summary>
        private static string getPaymentsSQLWhere(int pFromMonthEndID, int pToMonthEndID, bool pIsDayEnd)
        {
            string SQLstr1 = " WHERE SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(false);
            
            if (pIsDayEnd)
            {
                SQLstr1 += " AND SdTransactions.SalesReconID=" + pFromMonthEndID;
            }
            else
            {
                SQLstr1 += " AND SdTransactions.MonthEndID>=" + pFromMonthEndID + " AND SdTransactions.MonthEndID<=" + pToMonthEndID;
            }

            return SQLstr1;
        }

        public string GetReversalsSQLWhere()
        {
            return getReversalsSQLWhere(ReconID, ReconID, IsDayEnd);
        }

        public static string GetReversalsSQLWhere(int pFromMonthEndID, int pToMonthEndID)
        {
            return getReversalsSQLWhere(pFromMonthEndID, pToMonthEndID, false);
        }

        /// <summary>
        /// Reversals are the rows with a Cancel_TransactionID. They are filtered by the reversal
        /// recon columns, Reversed_SalesReconID or Reversed_MonthEndID, not by the recon in which
        /// the original row was posted.
        /// </summary>
        private static string getReversalsSQLWhere(int pFromMonthEndID, int pToMonthEndID, bool pIsDayEnd)
        {
            string SQLstr1 = " WHERE SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(false);

            if (pIsDayEnd)
            {
                SQLstr1 += " AND SdTransactions.Reversed_SalesReconID=" + pFromMonthEndID;
            }
            else
            {
                SQLstr1 += " AND SdTransactions.Reversed_MonthEndID>=" + pFromMonthEndID + " AND SdTransactions.Reversed_MonthEndID<=" + pToMonthEndID;
            }

            return SQLstr1;
        }

        /// <summary>
        /// Writes a suppliers CSV with one line per tax percentage for each matched GRV invoice.
        /// General expense items are written before stock items. It returns false for a null or
        /// empty GRV list or when any exception is raised (the exception is logged), and true once
        /// the file is closed.
        /// </summary>
        public bool AccountingSummarySuppliersExport(List<AccountingGRVInvoices> pGRVInvoices, List<Infrastructure.Common.Models.SdhInvoiceModel> pInvoices, DateTime pDate)
        {
            if (pGRVInvoices == null || pGRVInvoices.Count <= 0)
            {
                return false;
            }

            try
            {
                var sPath = mExportFileHandler.GetExportPath();
                string tDay = alterDate(pDate.Day);
                string tMonth = alterDate(pDate.Month);
                string tYear = pDate.Year.ToString();

                // The file name follows the same pattern as Export's files, with "Suppliers" as
                // the word and pDate as the stamp.
                var fileName = sPath + tDay + tMonth + tYear + "Suppliers" + alterDate(pDate.Hour) + alterDate(pDate.Minute) + alterDate(pDate.Second) + ".csv";

                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }

                // A file with the same name is deleted first, so the writer starts a new file and
                // does not append to an old one.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                using (StreamWriter fila = new StreamWriter(fileName))
                {
                    // The header row fixes the column layout; the data rows below keep the same
                    // number of separators.
                    fila.WriteLine("\"Month" + stringQuotes() +
                                   "Date" + stringQuotes() + stringQuotes() +
                                   "Inv nr" + stringQuotes() +
                                   "Supplier Code" + stringQuotes() +
                                   "Supplier name" + stringQuotes() +
                                   "Tax Incl" + stringQuotes() +
                                   "Tax %" + stringQuotes() +
                                   "Tax" + stringQuotes() + stringQuotes() + stringQuotes() +
                                   "GL Code" + stringQuotes() +
                                   "1" + stringQuotes() +
                                   "1" + stringQuotes() +
                                   "0" + stringQuotes() +
                                   "0" + stringQuotes() +
                                   "0" + stringQuotes() +
                                   "Tax Incl\"");

                    decimal tBalance = 0;
                    decimal tTaxBalance = 0;

                    for (int i = 0; i < pGRVInvoices.Count; i++)
                    {
                        int tInvoiceID = -1;
                        // Only GRV entries whose Reference parses as a positive integer are
                        // written. The parsed number is matched against InvoiceID, so any other
                        // reference is skipped without an error.
                        if (!string.IsNullOrEmpty(pGRVInvoices[i].Reference))
                        {
                            int.TryParse(pGRVInvoices[i].Reference, out tInvoiceID);
                        }

                        if (tInvoiceID > 0)
                        {
                            // A null pInvoices list throws here and is caught below, which makes
                            // the method return false after logging.
                            for (int f = 0; f < pInvoices.Count; f++)
                            {
                                if (tInvoiceID == pInvoices[f].InvoiceID)
                                {
                                    // Collects the distinct Tax1Perc values of the invoice so that
                                    // each percentage gets its own line in both passes.
                                    List<double> tTaxPercs = new List<double>();

                                    for (int t = 0; t < pInvoices[f].Transactions.Count; t++)
                                    {
                                        if (!(tTaxPercs.Contains(pInvoices[f].Transactions[t].Tax1Perc)))
                                        {
                                            tTaxPercs.Add(pInvoices[f].Transactions[t].Tax1Perc);
                                        }
                                    }

                                    //GENERAL EXPENSE LINE ITEMS
                                    for (int o = 0; o < tTaxPercs.Count; o++)
                                    {
                                        // The same totals are computed twice per percentage, once
                                        // for general expense items and once for everything else.
                                        // A percentage whose items all fall on one side writes a
                                        // single line.
                                        tBalance = 0;
                                        tTaxBalance = 0;
                                        getBalance(tInvoiceID, pInvoices[f].Transactions, true, out tBalance, out tTaxBalance, tTaxPercs[o]);

                                        // Zero totals produce no line, so a percentage used only
                                        // on one side is not written as an empty line on the
                                        // other.
                                        if (tBalance != 0)
                                        {
                                            // The first column is a period counted from March,
                                            // computed from pDate rather than from the invoice
                                            // date: March gives 1, December 10, January 11 and
                                            // February 12.
                                            fila.WriteLine("\"" + (pDate.Month > 2 ? pDate.Month - 2 : pDate.Month + 10).ToString() + stringQuotes() +
                                            pGRVInvoices[i].InvoiceDate.ToShortDateString() + stringQuotes() + stringQuotes() +
                                            pGRVInvoices[i].Reference + stringQuotes() +
                                            pGRVInvoices[i].SupplierCode + stringQuotes() +
                                            pGRVInvoices[i].SupplierName + stringQuotes() +
                                            tBalance.ToString() + stringQuotes() +
                                            tTaxPercs[o].ToString("0.00") + stringQuotes() +
                                            tBalance.ToString() + stringQuotes() + stringQuotes() + stringQuotes() +
                                            pGRVInvoices[i].GLCode + stringQuotes() +
                                            stringQuotes() + stringQuotes() +
                                            stringQuotes() +
                                            stringQuotes() +
                                            stringQuotes() +
                                            tBalance.ToString() +
                                            "\"");
                                        }
                                    } 
                                    //STOCK LINE ITEMS
                                    for (int o = 0; o < tTaxPercs.Count; o++)
                                    {

                                        tBalance = 0;
                                        tTaxBalance = 0;
                                        getBalance(tInvoiceID, pInvoices[f].Transactions, false, out tBalance, out tTaxBalance, tTaxPercs[o]);

                                        if (tBalance != 0)
                                        {
                                            fila.WriteLine("\"" + (pDate.Month > 2 ? pDate.Month - 2 : pDate.Month + 10).ToString() + stringQuotes() +
                                            pGRVInvoices[i].InvoiceDate.ToShortDateString() + stringQuotes() + stringQuotes() +
                                            pGRVInvoices[i].Reference + stringQuotes() +
                                            pGRVInvoices[i].SupplierCode + stringQuotes() +
                                            pGRVInvoices[i].SupplierName + stringQuotes() +
                                            tBalance.ToString() + stringQuotes() +
                                            tTaxPercs[o].ToString("0.00") + stringQuotes() +
                                            tBalance.ToString() + stringQuotes() + stringQuotes() + stringQuotes() +
                                            pGRVInvoices[i].GLCode + stringQuotes() +
                                            stringQuotes() + stringQuotes() +
                                            stringQuotes() +
                                            stringQuotes() +
                                            stringQuotes() +
                                            tBalance.ToString() +
                                            "\"");
                                        }
                                    }

                                    // Stops at the first invoice with a matching InvoiceID, so
                                    // duplicate IDs in pInvoices are not written twice.
                                    break;
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.VBError, "", ex);
            }

            return false;
        }

        /// <summary>
        /// Writes a sales summary CSV with one line per GL code of the non-payment transactions,
        /// all posted against the venue's debtor control account. It returns false for an empty
        /// list or on a logged exception.
        /// </summary>
        public bool AccountingSummarySalesExport(List<AccountingTransStruct> pTransactions, DateTime pDate)
        {
            if (pTransactions == null || pTransactions.Count <= 0)
            {
                return false;
            }

            try
            {
                var sPath = mExportFileHandler.GetExportPath();
                string tDay = alterDate(pDate.Day);
                string tMonth = alterDate(pDate.Month);
                string tYear = pDate.Year.ToString();

                var fileName = sPath + tDay + tMonth + tYear + "Sales" + alterDate(pDate.Hour) + alterDate(pDate.Minute) + alterDate(pDate.Second) + ".csv";

                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                using (StreamWriter fila = new StreamWriter(fileName))
                {
                    fila.WriteLine("\"Month" + stringQuotes() +
                        "Date" + stringQuotes() + stringQuotes() +
                        "Debtor control account " + stringQuotes() +
                        "Month" + stringQuotes() +
                        "GL sales account description" + stringQuotes() +
                        "Tax Incl"+ stringQuotes() +
                        "Tax %" + stringQuotes() +
                        "Tax" + stringQuotes() + stringQuotes() + stringQuotes() +
                        "Tax Excl"  + stringQuotes() +
                        "1" + stringQuotes() +
                        "1" + stringQuotes() +
                        "0" + stringQuotes() +
                        "0" + stringQuotes() +
                        "0" + stringQuotes() +
                        "Tax Incl\"");

                    List<string> tGLCodes = new List<string>();

                    for (int i = 0; i < pTransactions.Count; i++)
                    {
                        // Rows with a positive PaymentTypeID are payments and start no line.
                        // getBalance does not filter by payment type, so payment rows that share a
                        // GL code and tax percentage are still added to a line's totals.
                        if (pTransactions[i].PaymentTypeID <= 0)
                        {
                            // Lines are unique by GL code. The tax percentage summed is that of
                            // the first row seen for the code, so rows of the same code at another
                            // percentage add to no line.
                            if (!(tGLCodes.Contains(pTransactions[i].GLCode)))
                            {
                                tGLCodes.Add(pTransactions[i].GLCode);

                                decimal tBalance = 0;
                                decimal tTaxBalance = 0;
                                getBalance(pTransactions[i], pTransactions, out tBalance, out tTaxBalance);

                                // The tax-exclusive column is the total minus the tax total. For
                                // example, 115.00 with tax 15.00 writes 100.00. The period column
                                // follows the same March-based rule as the suppliers file.
                                fila.WriteLine("\"" + (pDate.Month > 2 ? pDate.Month - 2 : pDate.Month + 10).ToString() + stringQuotes() +
                                                pDate.ToShortDateString() + stringQuotes() + SdlCache.ActiveVenue.GDCCharacter + stringQuotes() +
                                                SdlCache.ActiveVenue.PastelDebtorControlAccount + stringQuotes() + stringQuotes() +
                                                pTransactions[i].GLDescription + stringQuotes() +
                                                tBalance.ToString("0.00") + stringQuotes() +
                                                pTransactions[i].TaxPercentage.ToString("0.00") + stringQuotes() +
                                                tTaxBalance.ToString("0.00") + stringQuotes() + stringQuotes() + stringQuotes() +
                                                (tBalance - tTaxBalance).ToString("0.00") + stringQuotes() +
                                                stringQuotes() + stringQuotes() +
                                                stringQuotes() +
                                                stringQuotes() +
                                                stringQuotes() +
                                                tBalance.ToString("0.00") +
                                                "\"");
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.VBError, "", ex);
            }

            return false;
        }

        /// <summary>
        /// Sums Amount and TaxAmount over every row in the list with the same GL code and the same
        /// tax percentage as pTran. Exceptions are logged and leave whatever totals had been
        /// reached.
        /// </summary>
        private void getBalance(AccountingTransStruct pTran, List<AccountingTransStruct> pTrans, out decimal pBalance, out decimal pTaxBalance)
        {
            pBalance = 0;
            pTaxBalance = 0;

            try
            {
                for (int i = 0; i < pTrans.Count; i++)
                {
                    if (pTran.GLCode == pTrans[i].GLCode)
                    {
                        if (pTran.TaxPercentage == pTrans[i].TaxPercentage)
                        {
                            decimal tAmount = pTrans[i].Amount;
                            decimal tTaxAmount = pTrans[i].TaxAmount;

                            // A row flagged for negative adjustment has its amount and tax
                            // negated, unless it is a refund or its ExpenseTypeID is 6. For
                            // example, an adjusted 50 is added as -50.
                            if (pTrans[i].AdjustNegativeAmount)
                            {
                                if (!pTrans[i].IsReFund) //Bugid2393
                                {
                                    if (pTrans[i].ExpenseTypeID != 6)
                                    {
                                        tAmount = tAmount * -1;
                                        tTaxAmount = tTaxAmount * -1;
                                    }
                                }
                            }

                            pBalance = pBalance + tAmount;
                            pTaxBalance = pTaxBalance + tTaxAmount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.VBError, "", ex);
            }
        }

        /// <summary>
        /// Sums Amount and Tax1 over rows at exactly the given tax percentage, split by whether the
        /// product is a general expense. Rows without a positive ProductID count as non-general, so
        /// they fall into the stock pass.
        /// </summary>
        private void getBalance(int pInvoiceID, List<Infrastructure.Common.Models.SdhTransactionModel> pTrans, bool pGenExpense, out decimal pBalance, out decimal pTaxBalance, double pTaxPerc)
        {
            pBalance = 0;
            pTaxBalance = 0;

            if (pTrans == null || pTrans.Count <= 0)
            {
                return;
            }

            try
            {
                for (int i = 0; i < pTrans.Count; i++)
                {
                    if (pTrans[i].Tax1Perc == pTaxPerc)
                    {
                        bool tIsGenExp = (pTrans[i].ProductID > 0 && SdhProduct.IsGeneralExpense(pTrans[i].ProductID));
                        // The condition keeps a row when its general-expense flag equals
                        // pGenExpense, so each row counts in exactly one of the two passes.
                        if (tIsGenExp && pGenExpense || !tIsGenExp && !pGenExpense)
                        {
                            pBalance = pBalance + pTrans[i].Amount;
                            pTaxBalance = pTaxBalance + pTrans[i].Tax1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.VBError, "", ex);
            }
        }

        /// <summary>
        /// Returns the export folder packed by the handler as a zip under the entry name given.
        /// Callers read it after Export or a summary export has written the files.
        /// </summary>
        public byte[] GetExportAsZipFileBytes()
        {
            return mExportFileHandler.GetExportAsZipFileBytes("PastelExport.zip");
        }
    }
}
