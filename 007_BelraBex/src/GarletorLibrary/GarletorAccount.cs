/*
 * Reads and writes account rows in the shared SdAccounts table and returns them as full
 * SdlAccountModel objects, slim AccountsStruct lists, single values, contact data or
 * comma-delimited export strings. GetAccountsStruct fills GarletorCache.Accounts through Reload.
 * Several lookups (IsTaxable, GetAccountName, GetAccountDepositPercentage, getName,
 * CheckIfAccountNameExist, AccountExists) read that cache instead of the database, so they see
 * only rows present at the last reload. Save runs an INSERT or UPDATE, compares the result with
 * the previously loaded state to write activity-log entries, and then calls Reload so the cache
 * readers pick up the change. Load, GetAccountsStruct and Reload can run on a caller's handle and
 * transaction and dispose only handles they opened themselves; the other public methods that run
 * SQL directly open and dispose their own handle. Contact links live in SdContacts and are read
 * through SdlContact or changed with direct UPDATE statements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Linq;
using DatabaseHandlers.DatabaseInterface;

using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;

using Logging;

namespace BelraBex
{
    public partial class GarletorAccount
    {
        /// <summary>
        /// Replaces the whole cached account list with every row from GetAccountsStruct; the empty
        /// name filter means no WHERE clause is added. When a handle and transaction are passed in,
        /// the reload runs inside that transaction, so it can see rows the caller has written but
        /// not yet committed.
        /// </summary>
        public static async Task Reload(IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // The assignment happens only after the query finishes. If GetAccountsStruct throws,
            // the exception propagates and the previous cache contents stay in place.
            GarletorCache.Accounts = await GetAccountsStruct("", DB, pDBTran);
        }

        /// <summary>
        /// Upper bound on IDs per IN list. Each ID becomes its own SQL parameter, so this also caps
        /// the parameter count per command. For example, 2500 distinct IDs run as three commands of
        /// 1000, 1000 and 500 parameters.
        /// </summary>
        private const int mContactDetailsBatchSize = 1000;

        /// <summary>
        /// Fetches only the work telephone, work fax and email columns for the given accounts and
        /// returns them in a dictionary keyed by AccountID. The other model fields keep their
        /// constructor defaults. IDs with no matching row are simply absent from the result, so
        /// callers must use TryGetValue or ContainsKey rather than assume every requested ID is
        /// present.
        /// </summary>
        public static async Task<Dictionary<int, SdlAccountModel>> LoadContactDetails(List<int> pAccountIDs)
        {
            var accounts = new Dictionary<int, SdlAccountModel>();

            // Distinct keeps the first occurrence of each ID in its original order, so [5, 3, 5]
            // becomes [5, 3]. This stops one ID from filling two parameter slots in a batch. A
            // null list throws here, before the try block, so that failure is not logged.
            var accountIDs = pAccountIDs.Distinct().ToList();

            // An empty (or all-duplicate-free but empty) input returns the empty dictionary
            // without opening a database handle.
            if (accountIDs.Count == 0)
            {
                return accounts;
            }

            try
            {
                // One handle serves every batch. Each batch creates a new command on it and
                // disposes its reader before the next batch starts, so the batches run strictly
                // one after another.
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    for (var start = 0; start < accountIDs.Count; start += mContactDetailsBatchSize)
                    {
                        // The count passed to GetRange is the smaller of the batch size and the
                        // IDs remaining. With 2500 IDs the starts are 0, 1000 and 2000, and the
                        // counts are 1000, 1000 and 500, so the last slice never runs past the end
                        // of the list.
                        var IDsInCurrentBatch = accountIDs.GetRange(start, Math.Min(mContactDetailsBatchSize, accountIDs.Count - start));

                        // All batches write into the same dictionary, which is why the result is
                        // declared outside the handle's using block.
                        await loadContactDetailsBatch(DB, IDsInCurrentBatch, accounts);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs under the active venue's ID and then rethrows a new exception with the
                // original as InnerException. Callers therefore see a failure from any batch, and
                // rows gathered before the failure are discarded.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "Could not load account contact details", ex, false);
                throw new Exception("Could not load account contact details", ex);
            }

            return accounts;
        }

        private static async Task loadContactDetailsBatch(IDatabase pDB, List<int> pAccountIDs, Dictionary<int, SdlAccountModel> pAccounts)
        {
            // For three IDs the clause becomes "WHERE AccountID IN
            // (@AccountID0,@AccountID1,@AccountID2)". WITH (NOLOCK) is a SQL Server hint that
            // reads without shared locks, so rows still uncommitted by another transaction can be
            // returned.
            var commandText = @"SELECT AccountID, TelNumberWork, FaxNumberWork, Email "
                              + @"FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) "
                              + @"WHERE AccountID IN (" + string.Join(",", Enumerable.Range(0, pAccountIDs.Count).Select(I => "@AccountID" + I)) + ")";
            
            // The command must exist before parameters are attached. The names added in the loop
            // below must match the placeholders built above, which use the same "@AccountID"
            // prefix and the same zero-based index.
            pDB.CreateCommand(commandText);

            for (var i = 0; i < pAccountIDs.Count; i++)
            {
                pDB.AddParameter("@AccountID" + i, DbType.Int32, pAccountIDs[i], ParameterDirection.Input);
            }

            using (var SQLdta = await pDB.ExecuteReader())
            {
                while (await SQLdta.ReadAsync())
                {
                    var account = new SdlAccountModel
                        {
                            AccountID = await pDB.SQLGetId(SQLdta, 0),
                            TelNo = await pDB.SQLGetString(SQLdta, 1),
                            FaxNo = await pDB.SQLGetString(SQLdta, 2),
                            EmailAddress = await pDB.SQLGetString(SQLdta, 3)
                        };

                    // The indexer assigns rather than adds. A second row with the same AccountID,
                    // whether from this batch or an earlier one, overwrites the earlier model
                    // instead of throwing as Dictionary.Add would.
                    pAccounts[account.AccountID] = account;
                }
            }
        }


        /// <summary>
        /// Returns a fresh, unsaved model for IDs of zero or less without touching the database.
        /// Otherwise it selects one row by AccountID, maps 83 columns by position into the model,
        /// and sets Saved only when a row was read. It then optionally loads owner rooms (account
        /// type 13) and contacts on the same handle and transaction. A handle is opened and
        /// disposed here only when the caller passed none. Any failure is rethrown wrapped, with
        /// the requested ID in the message.
        /// </summary>
        public static async Task<SdlAccountModel> Load(int pAccountID = -1, bool pLoadContacts = false, Guid? pWebGUID = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var result = new SdlAccountModel();

            if (pAccountID <= 0)
            {
                return result;
            }

            // Records whether this method owns the handle. A caller-supplied handle, possibly
            // carrying a transaction, must stay open for the caller's later commands, so it is not
            // disposed in the finally block.
            var disposeDB = DB == null;


            try
            {
                // The column order in this SELECT fixes the ordinals read below, from 0
                // (AccountID) to 82 (HasTaxRegNo). GetFieldName wraps four columns: RateNameID,
                // RealTime_RateNameID, Responsible_UserID and PosAccRateNameID. The reads at
                // ordinals 25, 39, 42 and 57 assume each of those yields exactly one column.
                // Inserting or removing a column here shifts every later index.
                var commandText = @"SELECT AccountID "
                    + @", AccountTypeID, CountryID, Name, Description, VATRegNo, CompanyRegNo, Comment, Email, AddrWebURL, RedFlag, CCardID, BankID, IsActive, IsDebtor, IsCreditor, BlockPos, Taxed, DepositRequired, AccountNumber, CompanyName, MerchantNumber, VenueID, ContactID, WebGUIDno" + GarletorCache.GetFieldName(", RateNameID") + @", TelNumberCell, TelNumberWork, FaxNumberWork, AddressPostalAddress, AddressPostalProv, AddressPostalCode, AddressPostalCity, AddressPostalCntryID, AddressWorkAddress, AddressWorkProv, AddressWorkCode, AddressWorkCity, AddressWorkCntryID" + GarletorCache.GetFieldName(", RealTime_RateNameID") + @", SpecialAutoDisplay, SpecialText" + GarletorCache.GetFieldName(", Responsible_UserID") + @", CCardTypeID, CCardNumber, CCardHolderName, CCardCVVCode, CCardExpMonth, CCardExpYear, BankAccountTypeID, BankName, BankBranchName, BankBranchCode, BankAccountHolder, BankAccountNumber, BankSwiftCode, PosAccIsActive" + GarletorCache.GetFieldName(", PosAccRateNameID") + @", PosAccUseCostPrice, PosAccPercIncrement, PosAccRoundOption, GroupCode, VenueReference, CreditLimit, HasCreditLimit, BuyerLPONumber, BuyerTPIN, BuyerRegName, BuyerTaxAccName, BuyerAddress, ExcludeGratuities, BuyerType, SupplierInvLayoutID, DailyCreditLimit, HasDailyCreditLimit, CompanySourceID, CurrencyNumber, BuyerTPINSource, BuyerInvoiceType, BuyerProjectName, BuyerCertificateNumber, IsForeign, HasTaxRegNo FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) ";
                    

                if (pAccountID > 0)
                {
                    commandText += " WHERE AccountID=" + pAccountID.ToString();
                }
                else if (pWebGUID != null)
                {
                    commandText += " WHERE WebGUIDno='" + pWebGUID.ToString() + "'";
                }

                // The handle is created inside the try so the finally block disposes it even when
                // command creation or reading fails.
                if (disposeDB)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }

                // Passing pDBTran lets the read join the caller's transaction when one is
                // supplied; otherwise the command runs on its own.
                DB.CreateCommand(commandText, pDBTran);
                
                using (var SQLdta = await DB.ExecuteReader())
                {
                    // Only the first row is read; AccountID is the filter, so at most one row is
                    // expected. When no row comes back the model keeps its defaults and Saved
                    // stays false.
                    if (await SQLdta.ReadAsync())
                    {
                        result.AccountID = await DB.SQLGetId(SQLdta, 0);
                        result.AccountTypeID = await DB.SQLGetId(SQLdta, 1);
                        // The type object is looked up right after the ID is read, so the model
                        // carries both AccountTypeID and the matching AccountType.
                        result.AccountType = GarletorAccountType.GetAccountType(result.AccountTypeID);
                        result.CountryID = await DB.SQLGetId(SQLdta, 2);
                        // Text columns map NULL to string.Empty. Comparisons in doActivityLogs and
                        // the blank checks in MergeAccountInfo therefore see an empty string
                        // rather than null for these fields.
                        result.Name = await SQLdta.IsDBNullAsync(3) ? string.Empty : SQLdta.GetString(3);
                        result.Description = await SQLdta.IsDBNullAsync(4) ? string.Empty : SQLdta.GetString(4);
                        result.VATRegNumber = await SQLdta.IsDBNullAsync(5) ? string.Empty : SQLdta.GetString(5);
                        result.CompanyRegNumber = await SQLdta.IsDBNullAsync(6) ? string.Empty : SQLdta.GetString(6);
                        result.Comment = await SQLdta.IsDBNullAsync(7) ? string.Empty : SQLdta.GetString(7);
                        result.EmailAddress = await SQLdta.IsDBNullAsync(8) ? string.Empty : SQLdta.GetString(8);
                        result.WebURL = await SQLdta.IsDBNullAsync(9) ? string.Empty : SQLdta.GetString(9);
                        // RedFlag treats NULL as false.
                        result.RedFlag = await SQLdta.IsDBNullAsync(10) ? false : SQLdta.GetBoolean(10);
                        // Columns 13 to 17 are read with no NULL check. A NULL in any of them
                        // makes GetBoolean throw, and the catch below wraps that as a load failure
                        // for the account.
                        result.IsActive = SQLdta.GetBoolean(13);
                        result.IsDebtor = SQLdta.GetBoolean(14);
                        result.IsCreditor = SQLdta.GetBoolean(15);
                        result.BlockPos = SQLdta.GetBoolean(16);
                        result.Taxed = SQLdta.GetBoolean(17);
                        // GetFloat expects a single-precision (real) column. Save writes this
                        // value back to DepositRequired as DbType.Single, so the round trip keeps
                        // the same type.
                        result.DepositPercentage = SQLdta.GetFloat(18);
                        result.AccountNumber = await SQLdta.IsDBNullAsync(19) ? string.Empty : SQLdta.GetString(19);
                        result.CompanyName = await SQLdta.IsDBNullAsync(20) ? string.Empty : SQLdta.GetString(20);
                        result.MerchantNumber = await SQLdta.IsDBNullAsync(21) ? string.Empty : SQLdta.GetString(21);
                        result.VenueID = await DB.SQLGetId(SQLdta, 22);
                        result.DefaultContactID = await DB.SQLGetId(SQLdta, 23);
                        // A NULL WebGUIDno becomes Guid.Empty.
                        result.WebGUID = await SQLdta.IsDBNullAsync(24) ? Guid.Empty : SQLdta.GetGuid(24);
                        result.DefaultRateNameID = await DB.SQLGetId(SQLdta, 25);
                        result.CellNo = await SQLdta.IsDBNullAsync(26) ? string.Empty : SQLdta.GetString(26);
                        result.TelNo = await SQLdta.IsDBNullAsync(27) ? string.Empty : SQLdta.GetString(27);
                        result.FaxNo = await SQLdta.IsDBNullAsync(28) ? string.Empty : SQLdta.GetString(28);
                        result.AddressPostalAddress = await SQLdta.IsDBNullAsync(29) ? string.Empty : SQLdta.GetString(29);
                        result.AddressPostalProv = await SQLdta.IsDBNullAsync(30) ? string.Empty : SQLdta.GetString(30);
                        result.AddressPostalCode = await SQLdta.IsDBNullAsync(31) ? string.Empty : SQLdta.GetString(31);
                        result.AddressPostalCity = await SQLdta.IsDBNullAsync(32) ? string.Empty : SQLdta.GetString(32);
                        // A NULL postal country defaults to 223 rather than to zero or -1, so the
                        // name lookup below still runs. A stored value of zero or less leaves
                        // AddressPostalCntry unset. MergeAccountInfo treats the 223 default as
                        // already filled.
                        result.AddressPostalCntryID = await SQLdta.IsDBNullAsync(33) ? 223 : SQLdta.GetInt32(33);
                        if (result.AddressPostalCntryID > 0)
                        {
                            result.AddressPostalCntry = SdlCountry.getName(result.AddressPostalCntryID);
                        }
                        result.AddressWorkAddress = await SQLdta.IsDBNullAsync(34) ? string.Empty : SQLdta.GetString(34);
                        result.AddressWorkProv = await SQLdta.IsDBNullAsync(35) ? string.Empty : SQLdta.GetString(35);
                        result.AddressWorkCode = await SQLdta.IsDBNullAsync(36) ? string.Empty : SQLdta.GetString(36);
                        result.AddressWorkCity = await SQLdta.IsDBNullAsync(37) ? string.Empty : SQLdta.GetString(37);
                        // Same rule as the postal country: NULL becomes 223, and a country name is
                        // looked up only when the ID is positive.
                        result.AddressWorkCntryID = await SQLdta.IsDBNullAsync(38) ? 223 : SQLdta.GetInt32(38);
                        if (result.AddressWorkCntryID > 0)
                        {
                            result.AddressWorkCntry = SdlCountry.getName(result.AddressWorkCntryID);
                        }
                        result.RealTimeRateNameID = await DB.SQLGetId(SQLdta, 39);
                        result.SpecialAutoDisplay = SQLdta.GetBoolean(40);
                        result.SpecialText = await SQLdta.IsDBNullAsync(41) ? string.Empty : SQLdta.GetString(41);
                        // A NULL responsible user becomes -1. doActivityLogs compares this ID
                        // between old and new models, and -1 matches no cached user, so that side
                        // of the log entry shows an empty name.
                        result.ResponsibleUserID = await SQLdta.IsDBNullAsync(42) ? -1 : SQLdta.GetInt32(42);
                        result.CCardTypeID = await DB.SQLGetId(SQLdta, 43);
                        // The card fields are assigned only when the column is non-NULL; otherwise
                        // the model keeps its constructor value. GetByte and GetInt16 expect
                        // tinyint and smallint columns for the expiry month and year.
                        if (!await SQLdta.IsDBNullAsync(44))
                        {
                            result.CCardNumber = SQLdta.GetString(44);
                        }
                        if (!await SQLdta.IsDBNullAsync(45))
                        {
                            result.CCardHolderName = SQLdta.GetString(45);
                        }
                        if (!await SQLdta.IsDBNullAsync(46))
                        {
                            result.CCardCVVCode = SQLdta.GetString(46);
                        }
                        if (!await SQLdta.IsDBNullAsync(47))
                        {
                            result.CCardExpMonth = SQLdta.GetByte(47);
                        }
                        if (!await SQLdta.IsDBNullAsync(48))
                        {
                            result.CCardExpYear = SQLdta.GetInt16(48);
                        }
                        result.BankAccountTypeID = await DB.SQLGetId(SQLdta, 49);
                        result.BankName = await DB.SQLGetString(SQLdta, 50);
                        result.BankBranchName = await DB.SQLGetString(SQLdta, 51);
                        result.BankBranchCode = await DB.SQLGetString(SQLdta, 52);
                        result.BankAccountHolder = await DB.SQLGetString(SQLdta, 53);
                        result.BankAccountNumber = await DB.SQLGetString(SQLdta, 54);
                        result.BankSwiftCode = await DB.SQLGetString(SQLdta, 55);

                        // Every loaded account starts with an inactive staff POS setting: rate -1,
                        // no cost price, 0 percent, round option 0. Only account type 7 replaces
                        // it from columns 56 to 60, so for other types any data stored in those
                        // columns is not exposed on the model.
                        result.StaffPosAccount = new sPosAccount { IsActive = false, RateNameID = -1, UseCostPrice = false, Percentage = 0, RoundOption = 0 };
                        if (result.AccountTypeID == 7)
                        {
                            // The cost-price flag is read first because it decides which
                            // RateNameID is used below.
                            var useCostPrice = await SQLdta.IsDBNullAsync(58) ? false : SQLdta.GetBoolean(58);

                            // RateNameID is -1 when cost price is used. Otherwise it is column 57
                            // when that value is positive, or else the active venue's default
                            // rate. For example, with UseCostPrice false, a stored 0 gives the
                            // venue's DefaultRateNameID and a stored 12 gives 12. Percentage is
                            // read as decimal and converted to double.
                            result.StaffPosAccount = new sPosAccount
                                   {
                                     IsActive = await SQLdta.IsDBNullAsync(56) ? false : SQLdta.GetBoolean(56)
                                   , RateNameID = useCostPrice ? -1 : ((await DB.SQLGetId(SQLdta, 57)) <= 0 ? GarletorCache.ActiveVenue.DefaultRateNameID : (await DB.SQLGetId(SQLdta, 57)))
                                   , UseCostPrice = useCostPrice
                                   , Percentage = (await SQLdta.IsDBNullAsync(59) ? 0 : Convert.ToDouble(SQLdta.GetDecimal(59)))
                                   , RoundOption = (await SQLdta.IsDBNullAsync(60) ? 0 : SQLdta.GetInt32(60))
                                   };
                        }


                        result.GroupCode = await DB.SQLGetString(SQLdta, 61);
                        result.VenueReference = await DB.SQLGetString(SQLdta, 62);
                        // MaxCreditLimit and HasMaxCreditLimit come from the CreditLimit and
                        // HasCreditLimit columns. Save writes the same two model properties back
                        // to those columns, so they round-trip as a pair.
                        result.MaxCreditLimit = await DB.SQLGetDecimal(SQLdta, 63);
                        result.HasMaxCreditLimit = await DB.SQLGetBoolean(SQLdta, 64);

                        result.BuyerLPONumber = await SQLdta.IsDBNullAsync(65) ? string.Empty : SQLdta.GetString(65);
                        result.BuyerTPIN = await SQLdta.IsDBNullAsync(66) ? string.Empty : SQLdta.GetString(66);
                        result.BuyerRegName = await SQLdta.IsDBNullAsync(67) ? string.Empty : SQLdta.GetString(67);
                        result.BuyerTaxAccName = await SQLdta.IsDBNullAsync(68) ? string.Empty : SQLdta.GetString(68);
                        result.BuyerAddress = await SQLdta.IsDBNullAsync(69) ? string.Empty : SQLdta.GetString(69);
                        // ExcludeGratuities is read with no NULL check; a NULL here throws and
                        // fails the whole load.
                        result.ExcludeGratuities = SQLdta.GetBoolean(70);
                        result.BuyerType = await DB.SQLGetId(SQLdta, 71);
                        result.SupplierInvLayoutID = await DB.SQLGetId(SQLdta, 72);
                        result.DailyCreditLimit = await DB.SQLGetDecimal(SQLdta, 73);
                        result.HasDailyCreditLimit = await DB.SQLGetBoolean(SQLdta, 74);
                        result.CompanySourceID = await DB.SQLGetId(SQLdta, 75);
                        result.CurrencyNumber = await DB.SQLGetId(SQLdta, 76);
                        result.BuyerTPINSource = await DB.SQLGetId(SQLdta, 77);
                        result.BuyerInvoiceType = await DB.SQLGetId(SQLdta, 78);
                        result.BuyerProjectName = await SQLdta.IsDBNullAsync(79) ? string.Empty : SQLdta.GetString(79);
                        result.BuyerCertificateNumber = await SQLdta.IsDBNullAsync(80) ? string.Empty : SQLdta.GetString(80);
                        result.IsForeign = await DB.SQLGetBoolean(SQLdta, 81);
                        result.HasTaxRegNo = await DB.SQLGetBoolean(SQLdta, 82);
                    
                        // Saved marks that a row was actually found. The contact load below,
                        // MergeAccountInfo's return value and SupplierHasGRVRecorded all depend on
                        // this flag or on the values read above.
                        result.Saved = true;
                    }
                }

                // This check runs after the reader's using block has closed. That lets the
                // owner-room query reuse the same handle and transaction without a reader still
                // open on it.
                if (result.AccountTypeID == 13)
                {
                    result.OwnerRoomList = await SdhProduct.GetOwnerRoomList(result.AccountID, DB, pDBTran);
                }

                // Contacts are fetched only for a row that was found, only when requested, and
                // only for a positive ID. They use the same handle and transaction as the main
                // read.
                if (result.Saved && pLoadContacts && result.AccountID > 0)
                {
                    result.AccountContacts = await GetContactModels(result.AccountID, DB, pDBTran);
                }
            }
            catch (Exception ex)
            {
                // The wrap also covers failures in the owner-room and contact loads, so every
                // error from this method arrives with the account ID in its message and the cause
                // in InnerException.
                throw new Exception("GarletorAccount : Error in Accounts table, could not load Account (" + pAccountID.ToString() + ")'s details...", ex);
            }
            finally
            {
                if (disposeDB)
                {
                    // Disposes only a handle this method opened. The null-conditional call covers
                    // the case where GetDatabaseHandler itself threw before DB was assigned.
                    DB?.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Compares the saved model with the state loaded before saving and writes one activity
        /// entry per changed field. Each entry names the old value, the new value and the account.
        /// Any exception is logged under the ACCOUNTS log type and not rethrown. The account row
        /// has already been written when Save calls this, so a logging failure does not turn a
        /// successful save into an error.
        /// </summary>
        private static async Task doActivityLogs(SdlAccountModel pNewAccount, SdlAccountModel pOldAccount, int pActiveUserID)
        {
            try
            {
                // Nothing is logged when the old model has no positive AccountID or no positive
                // user is given. For example, pActiveUserID 0 skips every entry.
                if (pOldAccount.AccountID <= 0 || pActiveUserID <= 0)
                {
                    return;
                }

                // String != in C# is an ordinal, case-sensitive comparison. Changing "acme" to
                // "Acme" is logged, and a null on one side against "" on the other also counts as
                // a change.
                if (pOldAccount.Name != pNewAccount.Name)
                {
                    await SdlActivityLog.AddActivity("User changed account's name from '" + pOldAccount.Name + "' to '" + pNewAccount.Name + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.AccountNumber != pNewAccount.AccountNumber)
                {
                    await SdlActivityLog.AddActivity("User changed account's account number from '" + pOldAccount.AccountNumber + "' to '" + pNewAccount.AccountNumber + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.VATRegNumber != pNewAccount.VATRegNumber)
                {
                    await SdlActivityLog.AddActivity("User changed account's tax reg number from '" + pOldAccount.VATRegNumber + "' to '" + pNewAccount.VATRegNumber + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.CompanyRegNumber != pNewAccount.CompanyRegNumber)
                {
                    await SdlActivityLog.AddActivity("User changed account's company reg number from '" + pOldAccount.CompanyRegNumber + "' to '" + pNewAccount.CompanyRegNumber + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.EmailAddress != pNewAccount.EmailAddress)
                {
                    await SdlActivityLog.AddActivity("User changed account's email address from '" + pOldAccount.EmailAddress + "' to '" + pNewAccount.EmailAddress + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.AddressPostalAddress != pNewAccount.AddressPostalAddress)
                {
                    await SdlActivityLog.AddActivity("User changed account's postal address from '" + pOldAccount.AddressPostalAddress + "' to '" + pNewAccount.AddressPostalAddress + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.AddressPostalCity != pNewAccount.AddressPostalCity)
                {
                    await SdlActivityLog.AddActivity("User changed account's postal address city from '" + pOldAccount.AddressPostalCity + "' to '" + pNewAccount.AddressPostalCity + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                // The postal country is compared and logged by numeric ID, for example from '223'
                // to '12'. The work country further down is compared and logged by its name string
                // instead.
                if (pOldAccount.AddressPostalCntryID != pNewAccount.AddressPostalCntryID)
                {
                    await SdlActivityLog.AddActivity("User changed account's postal address country from '" + pOldAccount.AddressPostalCntryID.ToString() + "' to '" + pNewAccount.AddressPostalCntryID.ToString() + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.AddressPostalProv != pNewAccount.AddressPostalProv)
                {
                    await SdlActivityLog.AddActivity("User changed account's postal address province from '" + pOldAccount.AddressPostalProv + "' to '" + pNewAccount.AddressPostalProv + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.AddressPostalCode != pNewAccount.AddressPostalCode)
                {
                    await SdlActivityLog.AddActivity("User changed account's postal address code from '" + pOldAccount.AddressPostalCode + "' to '" + pNewAccount.AddressPostalCode + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.AddressWorkAddress != pNewAccount.AddressWorkAddress)
                {
                    await SdlActivityLog.AddActivity("User changed account's work address from '" + pOldAccount.AddressWorkAddress + "' to '" + pNewAccount.AddressWorkAddress + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.AddressWorkCity != pNewAccount.AddressWorkCity)
                {
                    await SdlActivityLog.AddActivity("User changed account's work address city from '" + pOldAccount.AddressWorkCity + "' to '" + pNewAccount.AddressWorkCity + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.AddressWorkCntry != pNewAccount.AddressWorkCntry)
                {
                    await SdlActivityLog.AddActivity("User changed account's work address country from '" + pOldAccount.AddressWorkCntry + "' to '" + pNewAccount.AddressWorkCntry + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.AddressWorkProv != pNewAccount.AddressWorkProv)
                {
                    await SdlActivityLog.AddActivity("User changed account's work address province from '" + pOldAccount.AddressWorkProv + "' to '" + pNewAccount.AddressWorkProv + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.AddressWorkCode != pNewAccount.AddressWorkCode)
                {
                    await SdlActivityLog.AddActivity("User changed account's work address code from '" + pOldAccount.AddressWorkCode + "' to '" + pNewAccount.AddressWorkCode + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.TelNo != pNewAccount.TelNo)
                {
                    await SdlActivityLog.AddActivity("User changed account's tel number from '" + pOldAccount.TelNo + "' to '" + pNewAccount.TelNo + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.CellNo != pNewAccount.CellNo)
                {
                    await SdlActivityLog.AddActivity("User changed account's cell number from '" + pOldAccount.CellNo + "' to '" + pNewAccount.CellNo + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                // Each of the three credit-limit settings produces at most one entry: switched on,
                // switched off, or amount changed while on in both models. An amount change while
                // the flag is off in either model writes nothing. The "0.##" format drops trailing
                // zeros, so 1500.50 prints as 1500.5 and 2000 prints as 2000.
                if (!pOldAccount.HasCreditLimit && pNewAccount.HasCreditLimit)
                {
                    await SdlActivityLog.AddActivity("User activated the 'Credit Limit' setting on account " + pNewAccount.Name, ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.HasCreditLimit && !pNewAccount.HasCreditLimit)
                {
                    await SdlActivityLog.AddActivity("User deactivated the 'Credit Limit' setting on account " + pNewAccount.Name, ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.HasCreditLimit && pNewAccount.HasCreditLimit && pOldAccount.CreditLimit != pNewAccount.CreditLimit)
                {
                    await SdlActivityLog.AddActivity(string.Format("User changed account's credit limit from {0:0.##} to {1:0.##} on account {2}", pOldAccount.CreditLimit, pNewAccount.CreditLimit, pNewAccount.Name), ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                // Same on, off and changed pattern, applied to the daily credit limit.
                if (!pOldAccount.HasDailyCreditLimit && pNewAccount.HasDailyCreditLimit)
                {
                    await SdlActivityLog.AddActivity("User activated the 'Daily Credit Limit' setting on account " + pNewAccount.Name, ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.HasDailyCreditLimit && !pNewAccount.HasDailyCreditLimit)
                {
                    await SdlActivityLog.AddActivity("User deactivated the 'Daily Credit Limit' setting on account " + pNewAccount.Name, ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.HasDailyCreditLimit && pNewAccount.HasDailyCreditLimit && pOldAccount.DailyCreditLimit != pNewAccount.DailyCreditLimit)
                {
                    await SdlActivityLog.AddActivity(string.Format("User changed account's daily credit limit from {0:0.##} to {1:0.##} on account {2}", pOldAccount.DailyCreditLimit, pNewAccount.DailyCreditLimit, pNewAccount.Name), ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                // Same on, off and changed pattern, applied to the max credit limit, which Load
                // fills from the CreditLimit and HasCreditLimit columns.
                if (!pOldAccount.HasMaxCreditLimit && pNewAccount.HasMaxCreditLimit)
                {
                    await SdlActivityLog.AddActivity("User activated the 'Max Credit Limit' setting on account " + pNewAccount.Name, ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.HasMaxCreditLimit && !pNewAccount.HasMaxCreditLimit)
                {
                    await SdlActivityLog.AddActivity("User deactivated the 'Max Credit Limit' setting on account " + pNewAccount.Name, ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.HasMaxCreditLimit && pNewAccount.HasMaxCreditLimit && pOldAccount.MaxCreditLimit != pNewAccount.MaxCreditLimit)
                {
                    await SdlActivityLog.AddActivity(string.Format("User changed account's max credit limit from {0:0.##} to {1:0.##} on account {2}", pOldAccount.MaxCreditLimit, pNewAccount.MaxCreditLimit, pNewAccount.Name), ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
                if (pOldAccount.ResponsibleUserID != pNewAccount.ResponsibleUserID)
                {
                    // Collects the cached users whose ID equals either the old or the new
                    // responsible user. When GarletorCache.Users is null the result is null and
                    // both names stay empty.
                    var users = GarletorCache.Users?.FindAll(U => U.UserID == pOldAccount.ResponsibleUserID || U.UserID == pNewAccount.ResponsibleUserID);

                    var oldUserName = string.Empty;
                    var newUserName = string.Empty;

                    if (users != null && users.Count > 0)
                    {
                        // One pass can fill both names. An ID with no cached user, such as -1,
                        // leaves its name empty, so the entry can read "from '' to 'Jane Doe'".
                        for (var i = 0; i < users.Count; i++)
                        {
                            if (users[i].UserID == pOldAccount.ResponsibleUserID)
                            {
                                oldUserName = users[i].Firstname + " " + users[i].Lastname;
                            }
                            if (users[i].UserID == pNewAccount.ResponsibleUserID)
                            {
                                newUserName = users[i].Firstname + " " + users[i].Lastname;
                            }
                        }
                    }


                    await SdlActivityLog.AddActivity("User changed account's responsible person from '" + oldUserName + "' to '" + newUserName + "' on '" + pNewAccount.Name + "'", ActivityCategory.Accounts, pNewAccount.AccountID, pActiveUserID);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with an empty message and swallowed, so the caller
                // continues as if logging had succeeded.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ACCOUNTS, "", ex, false);
            }
        }

        /// <summary>
        /// Returns true only when the account is an active, unblocked debtor with HasCreditLimit
        /// set and (limit minus current balance) is less than pTotal. For example, limit 5000,
        /// balance 4200 and total 900 give 800 &lt; 900, which is true; a total of 800 gives false.
        /// An account that fails the filter, or has no limit, returns false.
        /// </summary>
        public static async Task<bool> CreditLimitExceeded(int pAccID, decimal pTotal)
        {
            var commandText = "SELECT CreditLimit, HasCreditLimit FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) "
                       + @"WHERE BlockPos=" + DatabaseHandler.SQLBoolean(false) + @" "
                       + @"AND IsDebtor=" + DatabaseHandler.SQLBoolean(true) + @" "
                       + @"AND IsActive=" + DatabaseHandler.SQLBoolean(true) + @" "
                       + @"AND AccountID=" + pAccID.ToString();

            var debtorBalance = new decimal();
            // The balance comes from the first ageing entry, or 0 when there are none. It is
            // fetched synchronously, before and outside the try block, so its exceptions reach the
            // caller without the wrap below.
            var debtorAging = SdhDebtor.GetDebtorAgeingDebtor(pAccID);

            if (debtorAging != null && debtorAging.Count > 0)
            {
                debtorBalance = debtorAging[0].Balance;
            }

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var limit = await DB.SQLGetDecimal(SQLdta, 0);
                            var hasLimit = await DB.SQLGetBoolean(SQLdta, 1);

                            if (!hasLimit)
                            {
                                // Breaking out of the loop falls through to return false, so an
                                // account without a limit never counts as exceeded.
                                break;
                            }

                            // Returns on the first row; the filter is on AccountID, so at most one
                            // row is expected.
                            return ((limit - debtorBalance) < pTotal);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GarletorAccount : Could not get account names", ex);
            }

            return false;
        }

        /// <summary>
        /// Detaches a contact from its account and, if it was the account's default contact, also
        /// clears SdAccounts.ContactID. Both UPDATEs run in one transaction, so both commit or
        /// neither does. Non-positive IDs return false without any work. Otherwise the method
        /// returns true after commit or throws a wrapped exception.
        /// </summary>
        public static async Task<bool> RemoveContact(int pAccountID, int pContactID)
        {
            if (pContactID <= 0 || pAccountID <= 0)
            {
                return false;
            }

            // The account is loaded on its own handle, before and outside the transaction, only to
            // learn its current DefaultContactID.
            var account = await Load(pAccountID);

            var DB = DatabaseHandler.GetDatabaseHandler();
            var dbTran = await DB.BeginTransaction();

            try
            {
                // The contact's AccountID is set to the value DBUtils.SQLSetIdStr gives for -1;
                // the ContactID is an int concatenated into the statement.
                var commandText = @"UPDATE " + GarletorCache.GetSharedTableName("SdContacts") + @" SET AccountID=" + DBUtils.SQLSetIdStr(-1) + @" WHERE ContactID = " + pContactID;

                DB.CreateCommand(commandText, dbTran);
                await DB.ExecuteNonQuery();

                // The account row is touched only when the removed contact was its default.
                // Otherwise SdAccounts is left unchanged.
                if (pContactID == account.DefaultContactID)
                {
                    commandText = @"UPDATE  " + GarletorCache.GetSharedTableName("SdAccounts") + @" SET ContactID="
                        + DBUtils.SQLSetIdStr(-1) + @" WHERE AccountID = " + account.AccountID;
                    DB.CreateCommand(commandText, dbTran);
                    await DB.ExecuteNonQuery();
                }

                dbTran.Commit();
            }
            catch (Exception ex)
            {
                // A DbTransaction that has already completed reports a null Connection, and
                // calling Rollback on it would throw and hide the original error. This check
                // avoids that, so only an open transaction is rolled back.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("GarletorAccount : Could not remove account contact", ex);
            }
            finally
            {
                // The transaction is disposed before the handle that created it.
                dbTran?.Dispose();
                DB?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Points a contact's AccountID at the account. It runs without a transaction and does not
        /// change the account's default ContactID. It returns true when at least one contact row
        /// was updated, false for non-positive IDs, and false when the ContactID matches no row.
        /// </summary>
        public static async Task<bool> AddContact(int pAccountID, int pContactID)
        {
            if (pContactID <= 0 || pAccountID <= 0)
            {
                return false;
            }

            try
            {
                var commandText = @"UPDATE " + GarletorCache.GetSharedTableName("SdContacts") + @" SET AccountID=" + DBUtils.SQLSetIdStr(pAccountID) + @" WHERE ContactID = " + pContactID;

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GarletorAccount : Could not add account contact", ex);
            }
        }

        /// <summary>
        /// Resolves the main contact in one SQL batch. It uses the account's own ContactID when
        /// that is non-NULL and greater than zero; otherwise it takes one active contact linked to
        /// the account. The contact is then loaded through SdlContact.Load, with contactID left at
        /// -1 when no row is read. A negative account ID returns an empty contact model for the
        /// active venue; zero is queried like any other ID.
        /// </summary>
        public static async Task<SdlContactModel> GetMainContact(int pAccountID)
        {
            if (pAccountID >= 0)
            {
                try
                {
                    // The T-SQL variable @AccContactID holds the account ID value and is reused by
                    // all three subqueries below. @IsActive holds the true literal used to filter
                    // contacts.
                    var commandText = @"DECLARE @AccContactID AS INT, @IsActive AS BIT "
                                      + @" SET @AccContactID = " + pAccountID + "; "
                                      + @" SET @IsActive = " + DatabaseHandler.SQLBoolean(true) + ";";

                    // Both conditions must hold for the account's own ContactID to be used. A
                    // stored 0 passes IS NOT NULL but fails > 0, so an account with ContactID 0
                    // falls through to the ELSE branch.
                    commandText += @" SELECT CASE WHEN "
                        + @"(((SELECT Y.ContactID FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" AS Y WITH (NOLOCK) WHERE Y.AccountID = @AccContactID) IS NOT NULL) "
                        + @" AND  ((SELECT X.ContactID FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" AS X WHERE X.AccountID = @AccContactID) > 0))";

                    commandText += @" THEN (SELECT Z.ContactID FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" AS Z WITH (NOLOCK) WHERE Z.AccountID = @AccContactID)";

                    // TOP 1 has no ORDER BY, so when several active contacts are linked the one
                    // returned is not fixed and may differ between calls.
                    commandText += @" ELSE (SELECT TOP 1 Z.ContactID FROM " +
                                    GarletorCache.GetSharedTableName("SdContacts") + " AS Z WITH (NOLOCK) " +
                                    "WHERE Z.AccountID = @AccContactID AND Z.IsActive = @IsActive";

                    commandText += @") END";

                    var contactID = -1;

                    using (var DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(commandText);
                        using (var SQLdta = await DB.ExecuteReader())
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                contactID = await DB.SQLGetId(SQLdta, 0);
                            }
                        }
                    }

                    return await SdlContact.Load(contactID);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error getting main contact for account " + pAccountID, ex);
                }
            }

            return new SdlContactModel(GarletorCache.ActiveVenue.VenueID);
        }

        /// <summary>
        /// Lists the IDs of active contacts linked to the account, in no guaranteed order. A
        /// negative ID or an account with no active contacts gives an empty list without error.
        /// </summary>
        public static async Task<List<int>> GetContactIDs(int pAccountID)
        {
            var contactIDs = new List<int>();

            if (pAccountID >= 0)
            {
                var commandText = @"SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + @" WITH (NOLOCK) WHERE AccountID = " + pAccountID + @" AND IsActive=" + DatabaseHandler.SQLBoolean(true);

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            contactIDs.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }

            return contactIDs;
        }

        /// <summary>
        /// Turns every contact returned by GetContacts into an AccountContactDetails row.
        /// GetContacts does not filter on IsActive, so inactive contacts are included. The account
        /// name comes once from GetName, which may trigger a cache reload, and is copied into every
        /// row. ContactName is first name, a space and last name.
        /// </summary>
        public static async Task<List<AccountContactDetails>> GetContactDetails(int pAccountID)
        {
            var contacts = new List<AccountContactDetails>();
            var contactList = await GetContacts(pAccountID);
            var accountName = await GetName(pAccountID);

            foreach (var con in contactList)
            {
                contacts.Add(new AccountContactDetails
                {
                    AccountID = pAccountID,
                    AccountName = accountName,
                    ContactID = con.ContactID,
                    ContactName = con.Firstname + " " + con.Lastname,
                    ContactEmail = con.EmailAddress,
                    ContactTelNo = con.TelNumberWork,
                    ContactMobile = con.TelNumberCell,
                    ContactFax = con.FaxNumberWork,
                    ContactCountry = SdlCountry.getName(con.CountryID),
                    ContactProv = con.AddressWorkProv,
                    ContactCity = con.AddressWorkCity,
                    ContactAddress = con.AddressWorkAddress,
                    ContactCode = con.AddressWorkCode
                });
            }

            return contacts;
        }

        /// <summary>
        /// First looks for the contact under the given account. If that finds nothing (ContactID of
        /// zero or less), pStrictlyLoad is false and a positive ID was passed, it loads the contact
        /// by ID alone, ignoring the account link. A contact still holding a negative ID gets
        /// Firstname "&lt; None &gt;", so ContactName becomes "&lt; None &gt; " followed by any
        /// Lastname.
        /// </summary>
        public static async Task<AccountContactDetails> GetContactDetails(int pAccountID, int pContactID, bool pStrictlyLoad)
        {
            var contact = await GetContact(pAccountID, pContactID);
            if (!pStrictlyLoad && contact.ContactID <= 0 && pContactID > 0)
            {
                contact = await SdlContact.Load(pContactID);
            }

            var accountName = await GetName(pAccountID);

            // The test is strictly less than zero, so a contact model holding ID 0 keeps its own
            // Firstname rather than the placeholder.
            if (contact.ContactID < 0)
            {
                contact.Firstname = "< None >";
            }

            return new AccountContactDetails
            {
                AccountID = pAccountID,
                AccountName = accountName,
                ContactID = contact.ContactID,
                ContactName = contact.Firstname + " " + contact.Lastname,
                ContactEmail = contact.EmailAddress,
                ContactTelNo = contact.TelNumberWork,
                ContactMobile = contact.TelNumberCell,
                ContactFax = contact.FaxNumberWork,
                ContactCountry = SdlCountry.getName(contact.CountryID),
                ContactProv = contact.AddressWorkProv,
                ContactCity = contact.AddressWorkCity,
                ContactAddress = contact.AddressWorkAddress,
                ContactCode = contact.AddressWorkCode
            };
        }

        /// <summary>
        /// Returns the first contact whose trimmed full name equals the booked-by name, or an empty
        /// contact model for the active venue when none matches.
        /// </summary>
        public static async Task<SdlContactModel> GetAccountContact(int pAccountID, string pBookedByContactPerson)
        {
            var contacts = await GetContacts(pAccountID, pBookedByContactPerson);
            if (contacts != null && contacts.Count > 0)
            {
                return contacts[0];
            }
            return new SdlContactModel(GarletorCache.ActiveVenue.VenueID);
        }

        /// <summary>
        /// Filters on the table-qualified AccountID column only, so both active and inactive
        /// contacts are returned.
        /// </summary>
        public static async Task<List<SdlContactModel>> GetContacts(int pAccountID)
        {
            return await SdlContact.LoadAll("WHERE " + GarletorCache.GetSharedTableName("SdContacts")
                                                      + ".AccountID=" + pAccountID);
        }

        /// <summary>
        /// Thin wrapper that forwards the caller's handle and transaction. Load uses it so the
        /// contact read joins the same transaction as the account read.
        /// </summary>
        public static async Task<List<SdlContactModel>> GetContactModels(int pAccountID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await SdlContact.LoadContactModels(pAccountID, DB, pDBTran);
        }

        public static async Task<SdlContactModel> GetContact(int pAccountID, int pContactID)
        {
            var contactsTableName = GarletorCache.GetSharedTableName("SdContacts");
            // Both the account and the contact ID must match. GetContactDetails treats a returned
            // ContactID of zero or less as not found.
            return (await SdlContact.Load("WHERE " + contactsTableName
                                                      + ".AccountID=" + pAccountID
                                                      + " AND " + contactsTableName + ".ContactID =" + pContactID));
        }

        /// <summary>
        /// Matches contacts whose SQL-trimmed "Firstname Lastname" equals the trimmed argument.
        /// Single quotes are doubled before the value is embedded, so O'Neil becomes 'O''Neil'. In
        /// SQL, joining with + yields NULL when either name column is NULL, so such contacts never
        /// match. A null argument throws at Trim.
        /// </summary>
        public static async Task<List<SdlContactModel>> GetContacts(int pAccountID, string pBookedByContactPerson)
        {
            var contactsTableName = GarletorCache.GetSharedTableName("SdContacts");
            return await SdlContact.LoadAll("WHERE " + contactsTableName
                                                      + ".AccountID=" + pAccountID
                                                      + " and (TRIM(" + contactsTableName + ".Firstname + ' ' + " + contactsTableName + ".Lastname) = '" + pBookedByContactPerson.Trim().Replace("'", "''") + "')");
        }

        /// <summary>
        /// Checks the cache only, case-insensitively through ToLower on both sides. A positive
        /// pAccountID excludes that account, so keeping an account's own name is not reported as a
        /// clash. For example, with cached (5, "Acme"), ("acme", 5) returns false and ("acme", 6)
        /// returns true. A null cache returns false.
        /// </summary>
        public static bool CheckIfAccountNameExist(string pAccountName, int pAccountID = -1)
        {
            if (GarletorCache.Accounts != null)
            {
                foreach (var acc in GarletorCache.Accounts)
                {
                    if (pAccountID > 0)
                    {
                        if (pAccountID != acc.mAccountID)
                        {
                            if (acc.mName.ToLower() == pAccountName.ToLower())
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (acc.mName.ToLower() == pAccountName.ToLower())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Public entry point that allows one cache reload when the ID is not found.
        /// </summary>
        public static async Task<string> GetName(int accountID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return (await getName(accountID, true, DB, pDBTran));
        }

        /// <summary>
        /// The pReload flag limits the retry to one level: the public call passes true and the
        /// recursive call passes false, so a lookup triggers at most one Reload. For example, an
        /// account created elsewhere after the last reload misses, reloads, and is then found. IDs
        /// of zero or less, and IDs still missing after the reload, return "".
        /// </summary>
        private static async Task<string> getName(int accountID, bool pReload, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var found = false;
            var name = "";

            if (GarletorCache.Accounts != null)
            {
                foreach (var accStr in GarletorCache.Accounts)
                {
                    if (accStr.mAccountID == accountID)
                    {
                        found = true;
                        name = accStr.mName;
                        break;
                    }
                }
            }

            // The reload uses the caller's handle and transaction when given, so a name written
            // earlier in the same transaction can be found.
            if (pReload && accountID > 0 && !found)
            {
                await Reload(DB, pDBTran);
                name = await getName(accountID, false, DB, pDBTran);
            }

            return name;
        }

        /// <summary>
        /// Looks for an exact, case-sensitive name match in the cache and returns that struct. When
        /// nothing matches it returns a default AccountsStruct, whose mAccountID is 0 because it is
        /// an int field on a struct.
        /// </summary>
        public static async Task<AccountsStruct> AccountExists(string pAccountName)
        {
            if (GarletorCache.Accounts == null)
            {
                await GetAccountsStruct();
            }

            if (GarletorCache.Accounts != null)
            {
                foreach (var acc in GarletorCache.Accounts)
                {
                    if (acc.mName == pAccountName)
                    {
                        return acc;
                    }
                }
            }

            return new AccountsStruct();
        }

        /// <summary>
        /// Reads SpecialAutoDisplay straight from the database, bypassing the cache. A missing row
        /// or a NULL value both give false.
        /// </summary>
        public static async Task<bool> GetSpecialAutoDisplay(int accountID)
        {
            var accountsTable = GarletorCache.GetSharedTableName("SdAccounts");
            var commandText = @"SELECT SpecialAutoDisplay FROM " + accountsTable + @" WITH (NOLOCK) WHERE " + accountsTable + @".AccountID=" + accountID;

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(commandText);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return (await SQLdta.IsDBNullAsync(0) ? false : SQLdta.GetBoolean(0));
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Reads SpecialText straight from the database; a NULL value or a missing row both give an
        /// empty string.
        /// </summary>
        public static async Task<string> GetSpecialText(int accountID)
        {
            var accountsTable = GarletorCache.GetSharedTableName("SdAccounts");
            var commandText = @"SELECT SpecialText FROM " + accountsTable + @" WITH (NOLOCK) WHERE " + accountsTable + @".AccountID=" + accountID;

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(commandText);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return (await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0));
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// True when some other account, identified by a different AccountID, already has this
        /// account number. Passing an ID of zero or less, as for a new account, makes every row
        /// eligible for the check.
        /// </summary>
        public static async Task<bool> CheckAccountExists(int pAccountID, string pAccountNumber)
        {
            return await DBUtils.Exists(GarletorCache.GetSharedTableName("SdAccounts"), "WHERE AccountID<>" + pAccountID + @" AND AccountNumber = " + DBUtils.SQLString(pAccountNumber, false));
        }

        /// <summary>
        /// Rate fallback chain: a non-positive account ID gives the active venue's default
        /// reservation rate. Otherwise the account's IsDefaultRate row in GarletorAgentRates is
        /// used, reading only the first row. When there is no row, or the value is zero or less,
        /// the venue default is used again. For example, account 9 whose default row holds 0 gets
        /// the venue default.
        /// </summary>
        public static async Task<int> GetDefaultReservationRateNameID(int pAccountID)
        {
            var rateNameID = -1;

            if (pAccountID <= 0)
            {
                return GarletorCache.ActiveVenue.DefaultReservationRateNameID;
            }

            // This table name is written literally rather than resolved through
            // GetSharedTableName, unlike the SdAccounts queries.
            var commandText = @"SELECT RateNameID FROM GarletorAgentRates WITH (NOLOCK) WHERE AccountID=" + pAccountID + @" AND IsDefaultRate=" + DatabaseHandler.SQLBoolean(true);

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(commandText);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        rateNameID = await DB.SQLGetId(SQLdta, 0);
                    }
                }
            }

            if (rateNameID <= 0)
            {
                rateNameID = GarletorCache.ActiveVenue.DefaultReservationRateNameID;
            }

            return rateNameID;
        }

        /// <summary>
        /// Unlike the reservation rate above, there is no venue fallback here: a missing or
        /// unflagged row returns -1, and a non-positive account ID is queried as it stands.
        /// </summary>
        public static async Task<int> GetRealTimeRateNameID(int pAccountID)
        {
            var commandText = @"SELECT RateNameID FROM GarletorAgentRates WITH (NOLOCK) WHERE AccountID=" + pAccountID + @" AND IsDefaultRealTimeRate=" + DatabaseHandler.SQLBoolean(true);

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(commandText);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return await DB.SQLGetId(SQLdta, 0);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Fills the cache when it is null, then scans it. An ID not in the cache returns 0, as
        /// does an account whose DepositRequired was NULL, since GetAccountsStruct maps that to 0.
        /// </summary>
        public static async Task<float> getDepositPercentage(int accountID)
        {
            if (GarletorCache.Accounts == null)
            {
                GarletorCache.Accounts = await GetAccountsStruct();
            }

            if (GarletorCache.Accounts != null)
            {
                foreach (var acc in GarletorCache.Accounts)
                {
                    if (acc.mAccountID == accountID)
                    {
                        return acc.mDepositPerc;
                    }
                }
            }

            return 0f;
        }

        /// <summary>
        /// Reads AccountNumber directly from the database; NULL and a missing row both give an
        /// empty string.
        /// </summary>
        public static async Task<string> GetAccountNumber(int pAccountID)
        {
            var accountsTable = GarletorCache.GetSharedTableName("SdAccounts");
            var commandText = @"SELECT AccountNumber FROM " + accountsTable + @" WITH (NOLOCK) WHERE " + accountsTable + @".AccountID=" + pAccountID;

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(commandText);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return (await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0));
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns false when no row exists. RedFlag is read with no NULL check, so a NULL value
        /// throws from GetBoolean.
        /// </summary>
        public static async Task<bool> IsRedFlag(int pAccID)
        {
            var commandText = @"SELECT RedFlag FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=" + pAccID;

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(commandText);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return (SQLdta.GetBoolean(0));
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the cache only. An account that is not cached, or a null cache, is treated as
        /// taxed, so a stale cache errs toward applying tax.
        /// </summary>
        public static bool IsTaxable(int pAccountID)
        {
            if (GarletorCache.Accounts != null)
            {
                foreach (var acc in GarletorCache.Accounts)
                {
                    if (acc.mAccountID == pAccountID)
                    {
                        return acc.mTaxed;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fills blank fields of the main account from the other listed accounts, in list order. A
        /// field that becomes filled is not overwritten, so the first non-blank source wins. The
        /// merged model is saved through Save, which writes activity entries and reloads the cache.
        /// Only after a successful save are references moved over by
        /// Tables.UpdateAccountIDsAfterMerge. The loads, save and reference update are separate
        /// calls, not one transaction.
        /// </summary>
        public static async Task<bool> MergeAccountInfo(List<int> pAccountIDs, int pMainAccountID, int pActiveUserID)
        {
            var newAccount = await Load(pMainAccountID);

            foreach (var accID in pAccountIDs)
            {
                // Non-positive IDs and the main account's own ID are skipped as sources. Each
                // remaining ID costs a full Load on its own handle.
                if (accID > 0 && accID != pMainAccountID)
                {
                    var moreAccInfo = await Load(accID);

                    // ID fields count as blank when zero or less. Load turns a NULL country column
                    // into 223, so a postal or work country stored as NULL is not treated as blank
                    // here.
                    if (newAccount.CountryID <= 0)
                    {
                        newAccount.CountryID = moreAccInfo.CountryID;
                    }
                    if (newAccount.DefaultContactID <= 0)
                    {
                        newAccount.DefaultContactID = moreAccInfo.DefaultContactID;
                    }
                    if (newAccount.AccountNumber == null || newAccount.AccountNumber.Trim() == "")
                    {
                        newAccount.AccountNumber = moreAccInfo.AccountNumber;
                    }
                    if (newAccount.Comment == null || newAccount.Comment.Trim() == "")
                    {
                        newAccount.Comment = moreAccInfo.Comment;
                    }
                    if (newAccount.CompanyName == null || newAccount.CompanyName.Trim() == "")
                    {
                        newAccount.CompanyName = moreAccInfo.CompanyName;
                    }
                    if (newAccount.CompanyRegNumber == null || newAccount.CompanyRegNumber.Trim() == "")
                    {
                        newAccount.CompanyRegNumber = moreAccInfo.CompanyRegNumber;
                    }
                    if (newAccount.Description == null || newAccount.Description.Trim() == "")
                    {
                        newAccount.Description = moreAccInfo.Description;
                    }
                    if (newAccount.EmailAddress == null || newAccount.EmailAddress.Trim() == "")
                    {
                        newAccount.EmailAddress = moreAccInfo.EmailAddress;
                    }
                    if (newAccount.MerchantNumber == null || newAccount.MerchantNumber.Trim() == "")
                    {
                        newAccount.MerchantNumber = moreAccInfo.MerchantNumber;
                    }
                    if (newAccount.Name == null || newAccount.Name.Trim() == "")
                    {
                        newAccount.Name = moreAccInfo.Name;
                    }
                    if (newAccount.WebURL == null || newAccount.WebURL.Trim() == "")
                    {
                        newAccount.WebURL = moreAccInfo.WebURL;
                    }
                    if (newAccount.VATRegNumber == null || newAccount.VATRegNumber.Trim() == "")
                    {
                        newAccount.VATRegNumber = moreAccInfo.VATRegNumber;
                    }
                    if (newAccount.CellNo == null || newAccount.CellNo.Trim() == "")
                    {
                        newAccount.CellNo = moreAccInfo.CellNo;
                    }
                    if (newAccount.FaxNo == null || newAccount.FaxNo.Trim() == "")
                    {
                        newAccount.FaxNo = moreAccInfo.FaxNo;
                    }
                    if (newAccount.TelNo == null || newAccount.TelNo.Trim() == "")
                    {
                        newAccount.TelNo = moreAccInfo.TelNo;
                    }
                    if (newAccount.AddressPostalAddress == null || newAccount.AddressPostalAddress.Trim() == "")
                    {
                        newAccount.AddressPostalAddress = moreAccInfo.AddressPostalAddress;
                    }
                    if (newAccount.AddressPostalCity == null || newAccount.AddressPostalCity.Trim() == "")
                    {
                        newAccount.AddressPostalCity = moreAccInfo.AddressPostalCity;
                    }
                    if (newAccount.AddressPostalCntryID <= 0)
                    {
                        newAccount.AddressPostalCntryID = moreAccInfo.AddressPostalCntryID;
                    }
                    if (newAccount.AddressPostalCode == null || newAccount.AddressPostalCode.Trim() == "")
                    {
                        newAccount.AddressPostalCode = moreAccInfo.AddressPostalCode;
                    }
                    if (newAccount.AddressPostalProv == null || newAccount.AddressPostalProv.Trim() == "")
                    {
                        newAccount.AddressPostalProv = moreAccInfo.AddressPostalProv;
                    }
                    if (newAccount.AddressWorkAddress == null || newAccount.AddressWorkAddress.Trim() == "")
                    {
                        newAccount.AddressWorkAddress = moreAccInfo.AddressWorkAddress;
                    }
                    if (newAccount.AddressWorkCity == null || newAccount.AddressWorkCity.Trim() == "")
                    {
                        newAccount.AddressWorkCity = moreAccInfo.AddressWorkCity;
                    }
                    if (newAccount.AddressWorkCntryID <= 0)
                    {
                        newAccount.AddressWorkCntryID = moreAccInfo.AddressWorkCntryID;
                    }
                    if (newAccount.AddressWorkCode == null || newAccount.AddressWorkCode.Trim() == "")
                    {
                        newAccount.AddressWorkCode = moreAccInfo.AddressWorkCode;
                    }
                    if (newAccount.AddressWorkProv == null || newAccount.AddressWorkProv.Trim() == "")
                    {
                        newAccount.AddressWorkProv = moreAccInfo.AddressWorkProv;
                    }
                    if (newAccount.CCardTypeID <= 0)
                    {
                        newAccount.CCardTypeID = moreAccInfo.CCardTypeID;
                    }
                    if (newAccount.CCardNumber == null || newAccount.CCardNumber.Trim() == "")
                    {
                        newAccount.CCardNumber = moreAccInfo.CCardNumber;
                    }
                    if (newAccount.CCardHolderName == null || newAccount.CCardHolderName.Trim() == "")
                    {
                        newAccount.CCardHolderName = moreAccInfo.CCardHolderName;
                    }
                    if (newAccount.CCardCVVCode == null || newAccount.CCardCVVCode.Trim() == "")
                    {
                        newAccount.CCardCVVCode = moreAccInfo.CCardCVVCode;
                    }
                    // Expiry month and year are copied together, and only when the main account's
                    // month is 1 or less and its year equals 2004, so month and year always come
                    // from the same source account.
                    if (newAccount.CCardExpMonth <= 1 && newAccount.CCardExpYear == 2004)
                    {
                        newAccount.CCardExpMonth = moreAccInfo.CCardExpMonth;
                        newAccount.CCardExpYear = moreAccInfo.CCardExpYear;
                    }
                    if (newAccount.BankAccountTypeID <= 0)
                    {
                        newAccount.BankAccountTypeID = moreAccInfo.BankAccountTypeID;
                    }
                    if (newAccount.BankName == null || newAccount.BankName.Trim() == "")
                    {
                        newAccount.BankName = moreAccInfo.BankName;
                    }
                    if (newAccount.BankBranchName == null || newAccount.BankBranchName.Trim() == "")
                    {
                        newAccount.BankBranchName = moreAccInfo.BankBranchName;
                    }
                    if (newAccount.BankBranchCode == null || newAccount.BankBranchCode.Trim() == "")
                    {
                        newAccount.BankBranchCode = moreAccInfo.BankBranchCode;
                    }
                    if (newAccount.BankAccountHolder == null || newAccount.BankAccountHolder.Trim() == "")
                    {
                        newAccount.BankAccountHolder = moreAccInfo.BankAccountHolder;
                    }
                    if (newAccount.BankAccountNumber == null || newAccount.BankAccountNumber.Trim() == "")
                    {
                        newAccount.BankAccountNumber = moreAccInfo.BankAccountNumber;
                    }
                    if (newAccount.BankSwiftCode == null || newAccount.BankSwiftCode.Trim() == "")
                    {
                        newAccount.BankSwiftCode = moreAccInfo.BankSwiftCode;
                    }
                }
            }

            // Save mutates and returns the same model, with Saved set from the affected row count.
            newAccount = await Save(newAccount, pActiveUserID);

            if (newAccount.Saved)
            {
                // Runs only after a successful save. It receives the full input list, including
                // the main ID and any skipped non-positive IDs.
                await Tables.UpdateAccountIDsAfterMerge(pAccountIDs, pMainAccountID);
            }

            return newAccount.Saved;
        }

        /// <summary>
        /// Lists accounts with AccountTypeID of 2 or more, optionally active only, sorted by name,
        /// company and then ID, for a merge picker with Selected cleared. The lastID check skips a
        /// row whose ID equals the previous row's ID. Address joins province, code and street with
        /// no separator, so "GP", "0001" and "1 Main Rd" become "GP00011 Main Rd".
        /// </summary>
        public static async Task<List<MergableAccounts>> GetMergableAccounts(bool pHideInactives)
        {
            var accounts = new List<MergableAccounts>();

            var commandText = @"SELECT A.AccountID,A.Name,A.CompanyName,A.AccountNumber,A.TelNumberWork,A.AddressWorkProv,A.AddressWorkCode,A.AddressWorkAddress FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE AccountTypeID>=" + 2;
            if (pHideInactives)
            {
                commandText += " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
            }
            commandText += " ORDER BY A.Name,A.CompanyName,A.AccountID";

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(commandText);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    var lastID = -1;
                    while (await SQLdta.ReadAsync())
                    {
                        var account = new MergableAccounts();
                        var id = await DB.SQLGetId(SQLdta, 0);

                        if (lastID != id)
                        {
                            lastID = id;


                            account.AccountID = id;
                            account.AccountName = await DB.SQLGetString(SQLdta, 1);
                            account.CompanyName = await DB.SQLGetString(SQLdta, 2);
                            account.AccountNumber = await DB.SQLGetString(SQLdta, 3);
                            account.TelNumber = await DB.SQLGetString(SQLdta, 4);
                            account.Address = (await DB.SQLGetString(SQLdta, 5)) + (await DB.SQLGetString(SQLdta, 6)) + (await DB.SQLGetString(SQLdta, 7));
                            account.Selected = false;
                            accounts.Add(account);
                        }
                    }
                }
            }

            return accounts;
        }

        /// <summary>
        /// Returns a slim projection of accounts ordered by type and then name: every account, or
        /// only those whose Name contains pAccountName. The filter uses LIKE through a typed
        /// parameter, so % or _ typed in the name act as wildcards. There is no catch; the finally
        /// block disposes an owned handle and any exception then reaches the caller unchanged.
        /// </summary>
        public static async Task<List<AccountsStruct>> GetAccountsStruct(string pAccountName = "", IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var accounts = new List<AccountsStruct>();

            // Same ownership rule as Load: only a handle opened here is disposed, so Reload can
            // pass a handle that is still in use by its caller.
            var doDispose = DB == null;

            try
            {
                var commandText = @"SELECT AccountID,AccountTypeID,Name,Taxed,IsActive,DepositRequired,ExcludeGratuities,BlockPos,IsDebtor FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK)";
                if (!string.IsNullOrEmpty(pAccountName))
                {
                    commandText += @" WHERE Name LIKE @AccountName";
                }
                commandText += @" ORDER BY AccountTypeID,Name";

                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }

                DB.CreateCommand(commandText, pDBTran);

                if (!string.IsNullOrEmpty(pAccountName))
                {
                    // The search text is wrapped in % on both sides. For example, "lodge" becomes
                    // "%lodge%" and matches "Sun Lodge"; whether case matters depends on the
                    // column's collation.
                    DB.AddParameter("@AccountName", DbType.String, "%" + pAccountName + "%", ParameterDirection.Input);
                }

                using (var SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        var account = new AccountsStruct();
                        account.mAccountID = await DB.SQLGetId(SQLdta, 0);
                        account.mAccountTypeID = await DB.SQLGetId(SQLdta, 1);
                        account.mName = await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2);
                        // Taxed, IsActive, ExcludeGratuities, BlockPos and IsDebtor are read
                        // without NULL checks, so a NULL in any of them fails the whole list and,
                        // through Reload, leaves the old cache in place.
                        account.mTaxed = SQLdta.GetBoolean(3);
                        account.mIsActive = SQLdta.GetBoolean(4);
                        // A NULL DepositRequired becomes 0, which getDepositPercentage and
                        // GetAccountDepositPercentage then return.
                        account.mDepositPerc = await SQLdta.IsDBNullAsync(5) ? 0 : SQLdta.GetFloat(5);
                        account.mExcludeGratuities = SQLdta.GetBoolean(6);
                        account.mBlockPos = SQLdta.GetBoolean(7);
                        account.mIsDebtor = SQLdta.GetBoolean(8);
                        accounts.Add(account);
                    }
                }
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }

            return accounts;
        }

        /// <summary>
        /// Filters a fresh database read, not the cache, down to active accounts with type 2 or
        /// more, excluding types 11 and 7.
        /// </summary>
        public static async Task<List<AccountsStruct>> LoadBookedByPayByAccounts(string pAccountName)
        {
            var bookedByPayByAccounts = new List<AccountsStruct>();

            var accounts = await GetAccountsStruct(pAccountName);

            if (accounts != null)
            {
                foreach (var acc in accounts)
                {
                    if (acc.mIsActive && acc.mAccountTypeID >= 2 && acc.mAccountTypeID != 11 && acc.mAccountTypeID != 7) //We don't want suppliers and staff in the dropdown
                    {
                        bookedByPayByAccounts.Add(acc);
                    }
                }
            }
            return bookedByPayByAccounts;
        }

        /// <summary>
        /// Returns, once per name, active accounts with a positive ID and a NULL AccountNumber that
        /// have transactions not excluded from month ends. The WHERE clause tests
        /// T.ExcludeMonthEnds, so accounts with no transaction rows are not returned despite the
        /// LEFT JOIN. Two accounts sharing a name appear once because of GROUP BY, and empty names
        /// are dropped.
        /// </summary>
        public static async Task<List<string>> GetInValidPastelAccounts(int pReconID, bool pIsDayEnd)
        {
            var accounts = new List<string>();

            var commandText = @"SELECT A.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" A WITH (NOLOCK) "
                              + @"LEFT JOIN " + GarletorCache.GetSharedTableName("SdTransactions") + @" T WITH (NOLOCK) ON T.AccountID=A.AccountID "
                              + @"WHERE A.AccountNumber IS NULL AND A.IsActive=" + DatabaseHandler.SQLBoolean(true) + @" AND A.AccountID > 0  AND T.ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(false);
            // A non-positive pReconID applies no reconciliation filter. Otherwise a day end
            // matches SalesReconID, and a month end matches a MonthEndID range whose two bounds
            // are both pReconID, which is effectively equality.
            if (pReconID > 0)
            {
                if (pIsDayEnd)
                {
                    commandText += @" AND T.SalesReconID=" + pReconID;
                }
                else
                {
                    commandText += @" AND T.MonthEndID>=" + pReconID + " AND T.MonthEndID<=" + pReconID;
                }
            }
            commandText += @" GROUP BY A.Name ORDER BY A.Name";

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var acc = await DB.SQLGetString(SQLdta, 0);
                            if (!string.IsNullOrEmpty(acc))
                            {
                                accounts.Add(acc);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GarletorAccount : Could not get account names", ex);
            }

            return accounts;
        }

        /// <summary>
        /// Self-joins SdAccounts on AccountNumber to find rows sharing a number under a different
        /// ID. Only the left-hand account must be active. For example, active "Alpha" (ID 1) and
        /// "Beta" (ID 2) both numbered D001 return both names; if Beta is inactive, only "Alpha" is
        /// returned.
        /// </summary>
        public static async Task<List<string>> GetDuplicateAccNumbers()
        {
            var accounts = new List<string>();
            var commandText = @"SELECT A1.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" AS A1 WITH (NOLOCK) INNER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + @" AS A2 WITH (NOLOCK) ON A1.AccountNumber = A2.AccountNumber WHERE A1.AccountNumber IS NOT NULL AND A1.AccountID <> A2.AccountID  AND A1.IsActive=" + DatabaseHandler.SQLBoolean(true) + @" Group By A1.Name ORDER BY A1.Name";

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var acc = await DB.SQLGetString(SQLdta, 0);
                            if (!string.IsNullOrEmpty(acc))
                            {
                                accounts.Add(acc);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GarletorAccount : Could not get account names", ex);
            }

            return accounts;
        }

        /// <summary>
        /// Returns a DataTable with one row per agent-rate link for active accounts whose type is 2
        /// or more and not 11. The rate name is filled by a correlated subquery. The contact name
        /// uses ISNULL on both parts, so an account with no contact gets FullName " ". The
        /// adapter's Fill call is synchronous. Failures are logged and rethrown wrapped.
        /// </summary>
        public static async Task<DataTable> GetAllAgentRateData()
        {
            DataTable DT = new DataTable();

            var commandText = @"SELECT A.[Name], (SELECT RN.[Name] FROM " + GarletorCache.GetSharedTableName("GarletorRateNames") + @" RN WITH (NOLOCK) WHERE RN.RateNameID = AR.RateNameID) AS RateName, AR.Commission, "
                              + @"(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) AS FullName, C.EmailAddress, A.Email, A.AccountID "
                              + @"FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" A WITH (NOLOCK) "
                              + @"JOIN " + GarletorCache.GetSharedTableName("GarletorAgentRates") + @" AR WITH (NOLOCK) ON AR.AccountID = A.AccountID "
                              + @"LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + @" C WITH (NOLOCK) ON C.ContactID = A.ContactID "
                              + @"WHERE A.[AccountTypeID] >= " + 2 + " AND A.[AccountTypeID] != " + 11 + " AND A.IsActive = " + DatabaseHandler.SQLBoolean(true) + " "
                              + @"ORDER BY A.AccountID, AR.RateNameID, AR.AgentRateID";

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var DA = await DB.CreateAdapter())
                    {
                        DA.Fill(DT);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "Could not load agent rates", ex, false);
                throw new Exception("Could not load agent rates", ex);
            }

            return DT;
        }

        /// <summary>
        /// Synchronous lookup of an account's email and cell number. Both out values are set to ""
        /// first, so they are defined whenever the method returns false. It returns true only when
        /// a row is read. Blocking on ExecuteReader().Result wraps a failed task in
        /// AggregateException, which the catch then wraps again.
        /// </summary>
        public static bool GetAccountEmailCell(int pAccountID, out string pEmailAddress, out string pCellNo)
        {
            var result = false;

            pEmailAddress = string.Empty;
            pCellNo = string.Empty;

            try
            {
                var commandText = " SELECT  Email,TelNumberCell FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) WHERE AccountID=" + pAccountID;

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var SQLdta = DB.ExecuteReader().Result)
                    {
                        if (SQLdta.Read())
                        {
                            pEmailAddress = SQLdta.IsDBNull(0) ? "" : SQLdta.GetString(0);
                            pCellNo = SQLdta.IsDBNull(1) ? "" : SQLdta.GetString(1);
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GarletorAccount : Error in Accounts table, could not load Account Contact Info...", ex);
            }

            return result;
        }

        /// <summary>
        /// Runs a full Load only to read the account type. The &amp;&amp; short-circuits, so the
        /// goods-received query runs only for type 11. A non-positive ID loads an empty model,
        /// whose type cannot be 11, and so returns false.
        /// </summary>
        public static async Task<bool> SupplierHasGRVRecorded(int pAccountID)
        {
            var account = await Load(pAccountID);

            return account.AccountTypeID == 11 && await GoodsReceived.GoodsReceivedHeader.HasGRVForAccount(pAccountID);
        }

        /// <summary>
        /// Returns ID, name and number for active, unblocked accounts with type 2 or more and a
        /// non-NULL AccountNumber, ordered by name. Name and AccountNumber map NULL to "".
        /// </summary>
        public static async Task<List<POSFileAccountData>> GetPOSFileAccountData()
        {
            var result = new List<POSFileAccountData>();

            try
            {
                var commandText = @"SELECT AccountID, Name, AccountNumber FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) WHERE AccountTypeID> = " + 2
                                + @" AND BlockPos = " + DatabaseHandler.SQLBoolean(false) + @" AND IsActive = " + DatabaseHandler.SQLBoolean(true)
                                + @" AND AccountNumber IS NOT NULL "
                                + //if we dont have AccountNumber available we have a problem with the file name of the file we will write so dont use accounts were accountNumber is nulled
                                 @" ORDER BY Name";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            result.Add(new POSFileAccountData
                            {
                                AccountID = await DB.SQLGetId(SQLdta, 0),
                                Name = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1),
                                AccountNumber = await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2),
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GarletorAccount.GetPOSFileAccountData: ", ex);
            }

            return result;
        }

        /// <summary>
        /// Returns every active account ID with exactly this number, passed as a typed parameter;
        /// several IDs are possible because numbers are not unique. A null argument becomes "",
        /// which matches accounts stored with an empty number but not those whose number is NULL.
        /// </summary>
        public static async Task<List<int>> GetPOSTransactionsAccounts(string pAccountNumber)
        {
            var result = new List<int>();

            try
            {
                var commandText = @"SELECT AccountID FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) WHERE AccountNumber=@AccountNumber AND IsActive=" + DatabaseHandler.SQLBoolean(true);

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    DB.AddParameter("@AccountNumber", DbType.String, pAccountNumber ?? "", ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            result.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GarletorAccount.GetPOSTransactionsAccounts: ", ex);
            }

            return result;
        }

        /// <summary>
        /// True when any SdAccounts row has AccountID equal to pPosRef.
        /// </summary>
        public static async Task<bool> CheckAccountExistsForAccountID(int pPosRef)
        {
            return await DBUtils.Exists(GarletorCache.GetSharedTableName("SdAccounts"), "WHERE AccountID = " + pPosRef);
        }

        /// <summary>
        /// Same check as CheckAccountExists, but the quoted literal is built here: quotes are
        /// doubled and null becomes ''. For example, A'1 becomes 'A''1'.
        /// </summary>
        public static async Task<bool> CheckAccountNumberExists(int pAccountID, string pAccountNumber)
        {
            return await DBUtils.Exists(GarletorCache.GetSharedTableName("SdAccounts"), "WHERE AccountID <> " + pAccountID + @" AND AccountNumber = '" + (pAccountNumber ?? "").Replace("'", "''") + @"'");
        }

        /// <summary>
        /// Reads every row of GarletorCompanySources, named literally rather than through
        /// GetSharedTableName. A NULL ID becomes -1, a NULL name "", and a NULL IsActive false.
        /// </summary>
        public static async Task<List<CompanySource>> GetAllCompanySources()
        {
            var companySources = new List<CompanySource>();

            try
            {
                var commandText = @"SELECT CompanySourceID ,[Name] ,IsActive FROM GarletorCompanySources WITH (NOLOCK);";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            companySources.Add(new CompanySource
                            {
                                CompanySourceID = (await SQLdta.IsDBNullAsync(0) ? -1 : await DB.SQLGetId(SQLdta, 0)),
                                Name = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1),
                                IsActive = await SQLdta.IsDBNullAsync(2) ? false : SQLdta.GetBoolean(2)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GarletorAccount.GetAllCompanySources", ex);
            }

            return companySources;
        }

        /// <summary>
        /// Writes one account and returns the same instance with Saved set. A non-positive
        /// AccountID takes a new ID from SdlSequence and uses INSERT; any other ID uses UPDATE. For
        /// an update, the old row is loaded before writing so doActivityLogs can compare. All
        /// values are bound as parameters on a fresh handle without a transaction. After the write,
        /// activity entries are added and the cache is reloaded, whether or not a row was written.
        /// </summary>
        public static async Task<SdlAccountModel> Save(SdlAccountModel pAccountModel, int pActiveUserID)
        {
            // Cleared first, so a thrown exception or a zero-row update never leaves a stale true
            // from an earlier save.
            pAccountModel.Saved = false;

            var isNewAccount = false;
            if (pAccountModel.AccountID <= 0)
            {
                isNewAccount = true;
                // The key comes from SdlSequence rather than from the database, and the INSERT
                // writes @AccountID explicitly. The model therefore already holds its ID before
                // the statement runs.
                pAccountModel.AccountID = await SdlSequence.GetNextValue("SdAccounts");
            }

            var commandText = "";

            if (isNewAccount)
            {
                // GetFieldName wraps four column names in the INSERT list, while the VALUES list
                // uses fixed placeholders; both lists must keep the same length and order.
                // GroupCode and VenueReference appear only in the UPDATE branch, so a new
                // account's values for them come from the table definition. ExecuteNonQuery
                // ignores the row returned by OUTPUT and reports only the affected count.
                commandText = @"INSERT INTO " + GarletorCache.GetSharedTableName("SdAccounts") + @" ( "
                + @" AccountTypeID,CountryID,Name,Description,VATRegNo,CompanyRegNo"
                + @",Comment,Email,AddrWebURL,RedFlag,CCardID,BankID,IsActive,IsDebtor,IsCreditor,BlockPos,DepositRequired,AccountNumber"
                + @",ContactID" + GarletorCache.GetFieldName(",RateNameID") + @""
                + @"" + GarletorCache.GetFieldName(",RealTime_RateNameID") + @""
                + @",VenueID,Taxed,CompanyName,MerchantNumber,WebGUIDno"
                + @",TelNumberCell,TelNumberWork,FaxNumberWork,AddressPostalAddress,AddressPostalProv,AddressPostalCode,AddressPostalCity,AddressPostalCntryID,AddressWorkAddress,AddressWorkProv,AddressWorkCode,AddressWorkCity,AddressWorkCntryID"
                + @",SpecialAutoDisplay,SpecialText"
                + GarletorCache.GetFieldName(",Responsible_UserID") + @""
                + @",CCardTypeID,CCardNumber,CCardHolderName,CCardCVVCode,CCardExpMonth,CCardExpYear"
                + @",BankAccountTypeID,BankName,BankBranchName,BankBranchCode,BankAccountHolder,BankAccountNumber,BankSwiftCode"
                + @",AccountID"
                + @",PosAccIsActive" + GarletorCache.GetFieldName(",PosAccRateNameID") + @", PosAccUseCostPrice, PosAccPercIncrement, PosAccRoundOption "
                + @",CreditLimit , HasCreditLimit "
                + @",BuyerLPONumber,BuyerTPIN,BuyerTPINSource,BuyerRegName,BuyerTaxAccName,BuyerAddress,ExcludeGratuities,BuyerType"
                + @",SupplierInvLayoutID,DailyCreditLimit,HasDailyCreditLimit"
                + @",CompanySourceID,CurrencyNumber,BuyerInvoiceType,BuyerProjectName,BuyerCertificateNumber,IsForeign,HasTaxRegNo)"
                + @" OUTPUT inserted.AccountID VALUES ("
                + @" @AccountTypeID,@CountryID,@Name,@Description,@VATRegNo,@CompanyRegNo"
                + @",@Comment,@Email,@AddrWebURL,@RedFlag,@CCardID,@BankID,@IsActive,@IsDebtor,@IsCreditor,@BlockPos,@DepositRequired,@AccountNumber"
                + @",@ContactID"
                + @",@RateNameID"
                + @",@RealTime_RateNameID"
                + @",@VenueID,@Taxed,@CompanyName,@MerchantNumber,@WebGUIDno"
                + @",@TelNumberCell,@TelNumberWork,@FaxNumberWork,@AddressPostalAddress,@AddressPostalProv,@AddressPostalCode,@AddressPostalCity,@AddressPostalCntryID,@AddressWorkAddress,@AddressWorkProv,@AddressWorkCode,@AddressWorkCity,@AddressWorkCntryID"
                + @",@SpecialAutoDisplay,@SpecialText"
                + @",@Responsible_UserID"
                + @",@CCardTypeID,@CCardNumber,@CCardHolderName,@CCardCVVCode,@CCardExpMonth,@CCardExpYear"
                + @",@BankAccountTypeID,@BankName,@BankBranchName,@BankBranchCode,@BankAccountHolder,@BankAccountNumber,@BankSwiftCode"
                + @",@AccountID"
                + @",@PosAccIsActive,@PosAccRateNameID, @PosAccUseCostPrice, @PosAccPercIncrement, @PosAccRoundOption"
                + @",@CreditLimit , @HasCreditLimit "
                + @",@BuyerLPONumber,@BuyerTPIN,@BuyerTPINSource,@BuyerRegName,@BuyerTaxAccName,@BuyerAddress,@ExcludeGratuities,@BuyerType"
                + @",@SupplierInvLayoutID,@DailyCreditLimit,@HasDailyCreditLimit"
                + @",@CompanySourceID,@CurrencyNumber,@BuyerInvoiceType,@BuyerProjectName,@BuyerCertificateNumber,@IsForeign,@HasTaxRegNo)";
            }
            else
            {
                // The UPDATE sets every listed column, so any property left at its default on the
                // model overwrites the stored value. If no row has this AccountID, zero rows are
                // affected and Saved stays false.
                commandText = @"UPDATE " + GarletorCache.GetSharedTableName("SdAccounts") + @" SET AccountTypeID = @AccountTypeID,CountryID=@CountryID,Name=@Name,Description=@Description,VATRegNo=@VATRegNo,CompanyRegNo=@CompanyRegNo"
                + @",Comment=@Comment,Email=@Email,AddrWebURL=@AddrWebURL,RedFlag=@RedFlag,CCardID=@CCardID,BankID=@BankID,IsActive=@IsActive,IsDebtor=@IsDebtor,IsCreditor=@IsCreditor,BlockPos=@BlockPos,DepositRequired=@DepositRequired,AccountNumber=@AccountNumber"
                + @",ContactID=@ContactID,"
                + @"" + GarletorCache.GetFieldName("RateNameID") + @"=@RateNameID,"
                + @"" + GarletorCache.GetFieldName("RealTime_RateNameID") + @"=@RealTime_RateNameID,"
                + @"VenueID=@VenueID,Taxed=@Taxed,CompanyName=@CompanyName,MerchantNumber=@MerchantNumber,WebGUIDno=@WebGUIDno"
                + @",TelNumberCell=@TelNumberCell,TelNumberWork=@TelNumberWork,FaxNumberWork=@FaxNumberWork,AddressPostalAddress=@AddressPostalAddress,AddressPostalProv=@AddressPostalProv,AddressPostalCode=@AddressPostalCode,AddressPostalCity=@AddressPostalCity,AddressPostalCntryID=@AddressPostalCntryID,AddressWorkAddress=@AddressWorkAddress,AddressWorkProv=@AddressWorkProv,AddressWorkCode=@AddressWorkCode,AddressWorkCity=@AddressWorkCity,AddressWorkCntryID=@AddressWorkCntryID"
                + @",SpecialAutoDisplay=@SpecialAutoDisplay,SpecialText=@SpecialText," + GarletorCache.GetFieldName("Responsible_UserID") + @"=@Responsible_UserID"
                + @",CCardTypeID=@CCardTypeID,CCardNumber=@CCardNumber,CCardHolderName=@CCardHolderName,CCardCVVCode=@CCardCVVCode,CCardExpMonth=@CCardExpMonth,CCardExpYear=@CCardExpYear"
                + @",BankAccountTypeID=@BankAccountTypeID,BankName=@BankName,BankBranchName=@BankBranchName,BankBranchCode=@BankBranchCode,BankAccountHolder=@BankAccountHolder,BankAccountNumber=@BankAccountNumber,BankSwiftCode=@BankSwiftCode"
                + @",PosAccIsActive=@PosAccIsActive , " + GarletorCache.GetFieldName("PosAccRateNameID") + @"=@PosAccRateNameID, PosAccUseCostPrice=@PosAccUseCostPrice, PosAccPercIncrement=@PosAccPercIncrement, PosAccRoundOption=@PosAccRoundOption,GroupCode=@GroupCode "
                + @" ,VenueReference=@VenueReference "
                + @" ,CreditLimit=@CreditLimit "
                + @" ,HasCreditLimit=@HasCreditLimit "
                + @" ,BuyerLPONumber=@BuyerLPONumber,BuyerTPIN=@BuyerTPIN,BuyerTPINSource=@BuyerTPINSource,BuyerRegName=@BuyerRegName,BuyerTaxAccName=@BuyerTaxAccName"
                + @",BuyerAddress=@BuyerAddress,ExcludeGratuities=@ExcludeGratuities,BuyerType=@BuyerType"
                + @",SupplierInvLayoutID=@SupplierInvLayoutID,DailyCreditLimit=@DailyCreditLimit,HasDailyCreditLimit=@HasDailyCreditLimit"
                + @",CompanySourceID=@CompanySourceID,CurrencyNumber=@CurrencyNumber,BuyerInvoiceType=@BuyerInvoiceType"
                + @",BuyerProjectName=@BuyerProjectName,BuyerCertificateNumber=@BuyerCertificateNumber,IsForeign=@IsForeign,HasTaxRegNo=@HasTaxRegNo"
                + @" WHERE AccountID=@AccountID";
            }

            // The old state is read before the write so the comparison sees pre-save values. A
            // failed load is logged and swallowed, leaving an unfilled model; doActivityLogs skips
            // its per-field entries when that model has no positive AccountID.
            var oldAccount = new SdlAccountModel();
            if (!isNewAccount)
            {
                try
                {
                    oldAccount = await Load(pAccountModel.AccountID);
                }
                catch (Exception ex)
                {
                    //swallow this exception
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ACCOUNTS, "", ex, false);
                }
            }

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);

                    // Parameters are bound by name, so their order here does not need to match the
                    // SQL text. Every placeholder used in either branch still needs a matching
                    // AddParameter call, or the command fails when executed.
                    DB.AddParameter("@AccountTypeID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.AccountTypeID), ParameterDirection.Input);
                    DB.AddParameter("@CountryID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.CountryID), ParameterDirection.Input);
                    DB.AddParameter("@Name", DbType.String, await Tables.SQLStringParm("SdAccounts", "Name", pAccountModel.Name, false), ParameterDirection.Input);
                    DB.AddParameter("@Description", DbType.String, await Tables.SQLStringParm("SdAccounts", "Description", pAccountModel.Description, true), ParameterDirection.Input);
                    DB.AddParameter("@VATRegNo", DbType.String, await Tables.SQLStringParm("SdAccounts", "VATRegNo", pAccountModel.VATRegNumber, true), ParameterDirection.Input);
                    DB.AddParameter("@CompanyRegNo", DbType.String, await Tables.SQLStringParm("SdAccounts", "CompanyRegNo", pAccountModel.CompanyRegNumber, true), ParameterDirection.Input);
                    DB.AddParameter("@Comment", DbType.String, await Tables.SQLStringParm("SdAccounts", "Comment", pAccountModel.Comment, true), ParameterDirection.Input);
                    DB.AddParameter("@Email", DbType.String, await Tables.SQLStringParm("SdAccounts", "Email", pAccountModel.EmailAddress, true), ParameterDirection.Input);
                    DB.AddParameter("@AddrWebURL", DbType.String, await Tables.SQLStringParm("SdAccounts", "AddrWebURL", pAccountModel.WebURL, true), ParameterDirection.Input);
                    DB.AddParameter("@RedFlag", DbType.Boolean, pAccountModel.RedFlag, ParameterDirection.Input);
                    DB.AddParameter("@IsForeign", DbType.Boolean, pAccountModel.IsForeign, ParameterDirection.Input);
                    DB.AddParameter("@HasTaxRegNo", DbType.Boolean, pAccountModel.HasTaxRegNo, ParameterDirection.Input);
                    DB.AddParameter("@CCardID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.CCardID), ParameterDirection.Input);
                    DB.AddParameter("@BankID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.BankID), ParameterDirection.Input);
                    DB.AddParameter("@IsActive", DbType.Boolean, pAccountModel.IsActive, ParameterDirection.Input);
                    DB.AddParameter("@IsDebtor", DbType.Boolean, pAccountModel.IsDebtor, ParameterDirection.Input);
                    DB.AddParameter("@IsCreditor", DbType.Boolean, pAccountModel.IsCreditor, ParameterDirection.Input);
                    DB.AddParameter("@BlockPos", DbType.Boolean, pAccountModel.BlockPos, ParameterDirection.Input);
                    // The float is widened to double while the parameter is declared Single,
                    // matching the GetFloat read in Load.
                    DB.AddParameter("@DepositRequired", DbType.Single, (double)pAccountModel.DepositPercentage, ParameterDirection.Input);
                    DB.AddParameter("@AccountNumber", DbType.String, DBUtils.SQLStringPar(pAccountModel.AccountNumber), ParameterDirection.Input);
                    DB.AddParameter("@ContactID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.DefaultContactID), ParameterDirection.Input);
                    DB.AddParameter("@RateNameID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.DefaultRateNameID), ParameterDirection.Input);
                    DB.AddParameter("@RealTime_RateNameID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.RealTimeRateNameID), ParameterDirection.Input);
                    DB.AddParameter("@VenueID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.VenueID), ParameterDirection.Input);
                    DB.AddParameter("@Taxed", DbType.Boolean, pAccountModel.Taxed, ParameterDirection.Input);
                    DB.AddParameter("@CompanyName", DbType.String, await Tables.SQLStringParm("SdAccounts", "CompanyName", pAccountModel.CompanyName, true), ParameterDirection.Input);
                    DB.AddParameter("@MerchantNumber", DbType.String, await Tables.SQLStringParm("SdAccounts", "MerchantNumber", pAccountModel.MerchantNumber, true), ParameterDirection.Input);
                    DB.AddParameter("@WebGUIDno", DbType.Guid, pAccountModel.WebGUID, ParameterDirection.Input);

                    DB.AddParameter("@TelNumberCell", DbType.String, await Tables.SQLStringParm("SdAccounts", "TelNumberCell", pAccountModel.CellNo, true), ParameterDirection.Input);
                    DB.AddParameter("@TelNumberWork", DbType.String, await Tables.SQLStringParm("SdAccounts", "TelNumberWork", pAccountModel.TelNo, true), ParameterDirection.Input);
                    DB.AddParameter("@FaxNumberWork", DbType.String, await Tables.SQLStringParm("SdAccounts", "FaxNumberWork", pAccountModel.FaxNo, true), ParameterDirection.Input);
                    DB.AddParameter("@AddressPostalAddress", DbType.String, await Tables.SQLStringParm("SdAccounts", "AddressPostalAddress", pAccountModel.AddressPostalAddress, true), ParameterDirection.Input);
                    DB.AddParameter("@AddressPostalProv", DbType.String, await Tables.SQLStringParm("SdAccounts", "AddressPostalProv", pAccountModel.AddressPostalProv, true), ParameterDirection.Input);
                    DB.AddParameter("@AddressPostalCode", DbType.String, await Tables.SQLStringParm("SdAccounts", "AddressPostalCode", pAccountModel.AddressPostalCode, true), ParameterDirection.Input);
                    DB.AddParameter("@AddressPostalCity", DbType.String, await Tables.SQLStringParm("SdAccounts", "AddressPostalCity", pAccountModel.AddressPostalCity, true), ParameterDirection.Input);
                    DB.AddParameter("@AddressPostalCntryID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.AddressPostalCntryID), ParameterDirection.Input);
                    DB.AddParameter("@AddressWorkAddress", DbType.String, await Tables.SQLStringParm("SdAccounts", "AddressWorkAddress", pAccountModel.AddressWorkAddress, true), ParameterDirection.Input);
                    DB.AddParameter("@AddressWorkProv", DbType.String, await Tables.SQLStringParm("SdAccounts", "AddressWorkProv", pAccountModel.AddressWorkProv, true), ParameterDirection.Input);
                    DB.AddParameter("@AddressWorkCode", DbType.String, await Tables.SQLStringParm("SdAccounts", "AddressWorkCode", pAccountModel.AddressWorkCode, true), ParameterDirection.Input);
                    DB.AddParameter("@AddressWorkCity", DbType.String, await Tables.SQLStringParm("SdAccounts", "AddressWorkCity", pAccountModel.AddressWorkCity, true), ParameterDirection.Input);
                    DB.AddParameter("@AddressWorkCntryID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.AddressWorkCntryID), ParameterDirection.Input);
                    DB.AddParameter("@SpecialAutoDisplay", DbType.Boolean, pAccountModel.SpecialAutoDisplay, ParameterDirection.Input);
                    DB.AddParameter("@SpecialText", DbType.String, await Tables.SQLStringParm("SdAccounts", "SpecialText", pAccountModel.SpecialText, true), ParameterDirection.Input);
                    DB.AddParameter("@Responsible_UserID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.ResponsibleUserID), ParameterDirection.Input);
                    DB.AddParameter("@CCardTypeID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.CCardTypeID), ParameterDirection.Input);
                    DB.AddParameter("@CCardNumber", DbType.String, await Tables.SQLStringParm("SdAccounts", "CCardNumber", pAccountModel.CCardNumber, true), ParameterDirection.Input);
                    DB.AddParameter("@CCardHolderName", DbType.String, await Tables.SQLStringParm("SdAccounts", "CCardHolderName", pAccountModel.CCardHolderName, true), ParameterDirection.Input);
                    DB.AddParameter("@CCardCVVCode", DbType.String, await Tables.SQLStringParm("SdAccounts", "CCardCVVCode", pAccountModel.CCardCVVCode, true), ParameterDirection.Input);
                    DB.AddParameter("@CCardExpMonth", DbType.String, DBUtils.SQLSetIdParm(pAccountModel.CCardExpMonth), ParameterDirection.Input);
                    DB.AddParameter("@CCardExpYear", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.CCardExpYear), ParameterDirection.Input);
                    DB.AddParameter("@BankAccountTypeID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.BankAccountTypeID), ParameterDirection.Input);
                    DB.AddParameter("@BankName", DbType.String, await Tables.SQLStringParm("SdAccounts", "BankName", pAccountModel.BankName, true), ParameterDirection.Input);
                    DB.AddParameter("@BankBranchName", DbType.String, await Tables.SQLStringParm("SdAccounts", "BankBranchName", pAccountModel.BankBranchName, true), ParameterDirection.Input);
                    DB.AddParameter("@BankBranchCode", DbType.String, await Tables.SQLStringParm("SdAccounts", "BankBranchCode", pAccountModel.BankBranchCode, true), ParameterDirection.Input);
                    DB.AddParameter("@BankAccountHolder", DbType.String, await Tables.SQLStringParm("SdAccounts", "BankAccountHolder", pAccountModel.BankAccountHolder, true), ParameterDirection.Input);
                    DB.AddParameter("@BankAccountNumber", DbType.String, await Tables.SQLStringParm("SdAccounts", "BankAccountNumber", pAccountModel.BankAccountNumber, true), ParameterDirection.Input);
                    DB.AddParameter("@BankSwiftCode", DbType.String, await Tables.SQLStringParm("SdAccounts", "BankSwiftCode", pAccountModel.BankSwiftCode, true), ParameterDirection.Input);
                    DB.AddParameter("@AccountID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.AccountID), ParameterDirection.Input);

                    DB.AddParameter("@PosAccIsActive", DbType.Boolean, pAccountModel.StaffPosAccount.IsActive, ParameterDirection.Input);
                    // Mirrors Load: when cost price is used, -1 is stored as the POS rate
                    // regardless of the model's RateNameID.
                    DB.AddParameter("@PosAccRateNameID", DbType.Int32, (pAccountModel.StaffPosAccount.UseCostPrice ? -1 : DBUtils.SQLSetIdParm(pAccountModel.StaffPosAccount.RateNameID)), ParameterDirection.Input);
                    DB.AddParameter("@PosAccUseCostPrice", DbType.Boolean, pAccountModel.StaffPosAccount.UseCostPrice, ParameterDirection.Input);
                    DB.AddParameter("@PosAccPercIncrement", DbType.Currency, pAccountModel.StaffPosAccount.Percentage, ParameterDirection.Input);
                    DB.AddParameter("@PosAccRoundOption", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.StaffPosAccount.RoundOption), ParameterDirection.Input);

                    DB.AddParameter("@GroupCode", DbType.String, await Tables.SQLStringParm("SdAccounts", "GroupCode", pAccountModel.GroupCode, true), ParameterDirection.Input);

                    DB.AddParameter("@VenueReference", DbType.String, await Tables.SQLStringParm("SdAccounts", "VenueReference", pAccountModel.VenueReference, true), ParameterDirection.Input);

                    // The max credit limit goes to the CreditLimit column, the same column Load
                    // reads into MaxCreditLimit.
                    DB.AddParameter("@CreditLimit", DbType.Currency, pAccountModel.MaxCreditLimit, ParameterDirection.Input);
                    DB.AddParameter("@HasCreditLimit", DbType.Boolean, pAccountModel.HasMaxCreditLimit, ParameterDirection.Input);

                    DB.AddParameter("@BuyerLPONumber", DbType.String, await Tables.SQLStringParm("SdAccounts", "BuyerLPONumber", pAccountModel.BuyerLPONumber, true), ParameterDirection.Input);
                    DB.AddParameter("@BuyerTPIN", DbType.String, await Tables.SQLStringParm("SdAccounts", "BuyerTPIN", pAccountModel.BuyerTPIN, true), ParameterDirection.Input);
                    DB.AddParameter("@BuyerTPINSource", DbType.Int64, DBUtils.SQLSetIdParm(pAccountModel.BuyerTPINSource), ParameterDirection.Input);
                    DB.AddParameter("@BuyerRegName", DbType.String, await Tables.SQLStringParm("SdAccounts", "BuyerRegName", pAccountModel.BuyerRegName, true), ParameterDirection.Input);
                    DB.AddParameter("@BuyerTaxAccName", DbType.String, await Tables.SQLStringParm("SdAccounts", "BuyerTaxAccName", pAccountModel.BuyerTaxAccName, true), ParameterDirection.Input);
                    DB.AddParameter("@BuyerAddress", DbType.String, await Tables.SQLStringParm("SdAccounts", "BuyerAddress", pAccountModel.BuyerAddress, true), ParameterDirection.Input);
                    DB.AddParameter("@ExcludeGratuities", DbType.Boolean, pAccountModel.ExcludeGratuities, ParameterDirection.Input);
                    DB.AddParameter("@BuyerType", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.BuyerType), ParameterDirection.Input);
                    DB.AddParameter("@BuyerInvoiceType", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.BuyerInvoiceType), ParameterDirection.Input);
                    DB.AddParameter("@BuyerProjectName", DbType.String, await Tables.SQLStringParm("SdAccounts", "BuyerProjectName", pAccountModel.BuyerProjectName, true), ParameterDirection.Input);
                    DB.AddParameter("@BuyerCertificateNumber", DbType.String, await Tables.SQLStringParm("SdAccounts", "BuyerCertificateNumber", pAccountModel.BuyerCertificateNumber, true), ParameterDirection.Input);
                    DB.AddParameter("@SupplierInvLayoutID", DbType.Int32, DBUtils.SQLSetIdParm(pAccountModel.SupplierInvLayoutID), ParameterDirection.Input);
                    DB.AddParameter("@DailyCreditLimit", DbType.Currency, pAccountModel.DailyCreditLimit, ParameterDirection.Input);
                    DB.AddParameter("@HasDailyCreditLimit", DbType.Boolean, pAccountModel.HasDailyCreditLimit, ParameterDirection.Input);
                    // These two skip SQLSetIdParm and pick their own fallbacks: a CompanySourceID
                    // of zero or less is stored as 0, and a CurrencyNumber of zero or less as -1.
                    // For example, CompanySourceID -1 becomes 0 and CurrencyNumber 0 becomes -1.
                    DB.AddParameter("@CompanySourceID", DbType.Int32, pAccountModel.CompanySourceID > 0 ? pAccountModel.CompanySourceID : 0, ParameterDirection.Input);
                    DB.AddParameter("@CurrencyNumber", DbType.Int32, pAccountModel.CurrencyNumber > 0 ? pAccountModel.CurrencyNumber : -1, ParameterDirection.Input);
                    // Saved reflects whether the statement touched at least one row. An INSERT
                    // that succeeds affects one row.
                    pAccountModel.Saved = await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error updating Account " + pAccountModel.AccountID, ex);
            }

            // Updates get per-field change entries against the pre-save state; new accounts get a
            // single "created" entry. Nothing is logged when Saved is false.
            if (!isNewAccount && pAccountModel.Saved)
            {
                await doActivityLogs(pAccountModel, oldAccount, pActiveUserID);
            }
            else if (isNewAccount && pAccountModel.Saved)
            {
                await SdlActivityLog.AddActivity("User created account - " + pAccountModel.Name, ActivityCategory.Accounts, pAccountModel.AccountID, pActiveUserID);
            }

            // Reloads the cache on a new handle after every call, even a failed or zero-row save,
            // so cache-based lookups reflect what is now stored.
            await Reload(); //update the cache
            return pAccountModel;
        }

        /// <summary>
        /// Lists accounts for the online portal, including deactivated ones only when asked,
        /// ordered by name. CompanyName falls back to Name when empty. After the reader and handle
        /// are closed, each account's agent rates are loaded with a separate call, keeping only
        /// rates whose mRateNameID is greater than 1. For example, rates 1 and 3 leave only 3.
        /// </summary>
        public static async Task<List<OnlinePortalLocalAccount>> OnlinePortalGetLocalAccounts(bool pIncludeDeactivated)
        {
            var accounts = new List<OnlinePortalLocalAccount>();

            var commandText = @"SELECT AccountID,Name,CompanyName,TelNumberWork,Email,AddressWorkCntryID,AddressWorkProv,AddressWorkCity,AccountTypeID,DepositRequired,IsActive FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK)";
            if (!pIncludeDeactivated)
            {
                commandText += " WHERE IsActive = " + DatabaseHandler.SQLBoolean(true);
            }
            commandText += " ORDER BY Name";

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(commandText);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        var account = new OnlinePortalLocalAccount();

                        account.AccountID = await DB.SQLGetId(SQLdta, 0);
                        var name = await DB.SQLGetString(SQLdta, 1);
                        var compName = await DB.SQLGetString(SQLdta, 2);
                        account.CompanyName = string.IsNullOrEmpty(compName) ? name : compName;
                        account.TelNumber = await DB.SQLGetString(SQLdta, 3);
                        account.EmailAddress = await DB.SQLGetString(SQLdta, 4);
                        var regionID = await DB.SQLGetId(SQLdta, 5);
                        account.AddressCountryID = regionID;
                        account.AddressCountry = SdlCountry.GetCountryString(regionID);
                        account.AddressProvince = await DB.SQLGetString(SQLdta, 6);
                        account.AddressCity = await DB.SQLGetString(SQLdta, 7);
                        account.AccountTypeID = await DB.SQLGetId(SQLdta, 8);
                        // A NULL deposit becomes 0; IsActive is read without a NULL check.
                        account.DepositRequired = (await SQLdta.IsDBNullAsync(9) ? 0 : SQLdta.GetFloat(9));
                        account.IsActive = SQLdta.GetBoolean(10);

                        accounts.Add(account);
                    }
                }
            }

            for (var i = 0; i < accounts.Count; i++)
            {
                var account = accounts[i];
                var accountRates = await SdhAccountRates.LoadAll(accounts[i].AccountID);
                account.Rates = accountRates.AgentRates;

                if (!GarletorCache.ListIsNullOrEmpty(account.Rates))
                {
                    account.Rates = account.Rates.FindAll(R => R.mRateNameID > 1);
                }

                // Writing the item back keeps the updated Rates even if OnlinePortalLocalAccount
                // is a value type, where the local variable would be a copy.
                accounts[i] = account;
            }

            return accounts;
        }

        /// <summary>
        /// Builds a text block that starts with "&lt;ACC&gt;" and ends with "&lt;EOF&gt;", one
        /// record per active, unblocked account with type 2 or more and a non-NULL number. Each
        /// record is name, work address and city, number, and the fixed amount 0.00, each followed
        /// by a comma, including after the last field. Commas are replaced in name and number but
        /// not in the address. Failures are rethrown with the inner exception's text copied into
        /// the message rather than set as InnerException.
        /// </summary>
        public static async Task<string> GetPMSAPIAccountsString()
        {
            var resultB = new System.Text.StringBuilder();
            resultB.Append("<ACC>");

            try
            {
                var commandText = @"SELECT [Name], AccountNumber, AddressWorkAddress, AddressWorkCity"
                    + @" FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) WHERE AccountTypeID>=" + 2 + " AND BlockPos=" + DatabaseHandler.SQLBoolean(false) + " AND IsActive=" + DatabaseHandler.SQLBoolean(true)
                    + @" AND AccountNumber IS NOT NULL ORDER BY Name";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // For example, name "Smith, J", address "1 Rd", city "Town" and number
                            // "S01" give "Smith. J,1 Rd Town,S01,0.00,". GetString is called with
                            // no NULL check, so a NULL name, address or city throws and fails the
                            // whole string.
                            resultB.Append(getNoCommaString(SQLdta.GetString(0)).Trim().ToString() + "," +
                                         (SQLdta.GetString(2) + " " + SQLdta.GetString(3)).Trim().ToString() +
                                         "," + getNoCommaString(SQLdta.GetString(1)).Trim().ToString() +
                                         ",0.00" + ",");
                        }
                    }
                }
                // The end marker is added only after every row has been written; on failure no
                // partial string is returned.
                resultB.Append("<EOF>");
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting Accounts string for PMSAPI: " + ex);
            }

            return resultB.ToString();
        }

        /// <summary>
        /// Maps null or DBNull.Value to "", then replaces every comma with a period so a value
        /// cannot break the comma-separated records. For example, "A,B" becomes "A.B".
        /// </summary>
        private static string getNoCommaString(object pDBField)
        {
            var result = pDBField == DBNull.Value || pDBField == null ? "" : pDBField.ToString();
            return result.Replace(",", ".");
        }

        /// <summary>
        /// Compares the trimmed argument with the Name column of active accounts, through a typed
        /// parameter, and returns the first match's ID or -1. The error message copies the inner
        /// exception's text instead of keeping it as InnerException.
        /// </summary>
        public static async Task<int> GetAccountID(string pAccNum)
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("SELECT AccountID FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) WHERE [Name] = @Name AND IsActive=" + DatabaseHandler.SQLBoolean(true));
                    DB.AddParameter("@Name", DbType.String, pAccNum.Trim(), ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting Account ID: " + ex);
            }
            return -1;
        }

        /// <summary>
        /// Reads the cache only, without loading it; a null cache or an unknown ID gives 0.
        /// </summary>
        public static float GetAccountDepositPercentage(int accountID)
        {
            var result = 0f;
            if (GarletorCache.Accounts != null)
            {
                foreach (var acc in GarletorCache.Accounts)
                {
                    if (acc.mAccountID == accountID)
                    {
                        result = acc.mDepositPerc;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the cache only and expects it to be loaded: the foreach has no null check, so a
        /// null GarletorCache.Accounts throws. An unknown ID returns an empty string.
        /// </summary>
        public static string GetAccountName(int accountID)
        {
            foreach (var accStr in GarletorCache.Accounts)
            {
                if (accStr.mAccountID == accountID)
                {
                    return accStr.mName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds remote-POS records for active, unblocked accounts with type 1 or more, excluding
        /// type 11. AccountNumber on each record holds the AccountID as text, not the AccountNumber
        /// column. POSLimit, and the debtor balance when pDoBalance is set, are filled only for
        /// accounts with HasCreditLimit; the rest stay 0. A NULL Name makes GetString throw.
        /// Failures are logged and rethrown wrapped.
        /// </summary>
        public static async Task<List<POSRemoteResAccount>> GetRemotePOSVenueSupplierAccounts(bool pDoBalance)
        {
            var accounts = new List<POSRemoteResAccount>();

            try
            {
                var commandText = @"SELECT AccountID,Name,AccountNumber,HasCreditLimit,CreditLimit FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountTypeID>=" + 1 + @"  AND AccountTypeID<>" + 11
                                 + @" AND BlockPos=" + DatabaseHandler.SQLBoolean(false) + @" AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND AccountID IS NOT NULL ORDER BY Name";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var acc = new POSRemoteResAccount();

                            var accounID = await DB.SQLGetId(SQLdta, 0);
                            acc.AccountNumber = accounID.ToString();

                            acc.AccountName = string.IsNullOrEmpty(SQLdta.GetString(1)) ? "" : SQLdta.GetString(1);
                            acc.Address = "";
                            acc.POSLimit = 0;
                            acc.DebtorBalance = 0;

                            var hasLimit = await DB.SQLGetBoolean(SQLdta, 3);
                            if (hasLimit)
                            {
                                var limit = await DB.SQLGetDecimal(SQLdta, 4);
                                // The decimal limit is converted to double for the record, so a
                                // limit such as 2500.00 is held as 2500.
                                acc.POSLimit = Convert.ToDouble(limit);

                                if (pDoBalance)
                                {
                                    accounID = await DB.SQLGetId(SQLdta, 0);
                                    acc.DebtorBalance = Convert.ToDouble(SdhDebtor.GetDebtorAgeingDebtorBalance(accounID));
                                }
                            }

                            accounts.Add(acc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.NIGHTSBRIDGE, "", ex, false);
                throw new Exception("Could not GetRemotePOSVenueSupplierAccounts for remote POS", ex);
            }

            return accounts;
        }

        /// <summary>
        /// Builds the same selection as GetRemotePOSVenueSupplierAccounts as one delimited string.
        /// The header is "&lt;ACCB&gt;" when balances are included and "&lt;ACC&gt;" otherwise.
        /// Each record is name, empty address, AccountID and credit limit, plus the balance when
        /// pDoBalance is set, each followed by a comma. The last comma is then trimmed and
        /// "&lt;EOF&gt;" appended.
        /// </summary>
        public static async Task<string> GetVenueSupplierAccountsString(bool pDoBalance)
        {
            var StringB = new System.Text.StringBuilder();

            try
            {
                var commandText = @"SELECT AccountID,Name,AccountNumber,HasCreditLimit,CreditLimit FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountTypeID>=" + 1 + @"  AND AccountTypeID<>" + 11
                                 + @" AND BlockPos=" + DatabaseHandler.SQLBoolean(false) + @" AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND AccountID IS NOT NULL ORDER BY Name";

                //RECORDS LENGTH SHOULD BE NOTED IN CASE IT INCREASES THE BUFFER BEFORE END FLAG GETS IN
                if (pDoBalance)
                {
                    StringB.Append("<ACCB>");
                }
                else
                {
                    StringB.Append("<ACC>");
                }

                string Name = "";
                string Address = "";
                decimal CreditLimit = 0;
                decimal DebtorBalance = 0;

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(commandText);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The third field of each record is the numeric AccountID, not the
                            // AccountNumber column that the query also selects.
                            var AccountID = await DB.SQLGetId(SQLdta, 0);
                            Name = getNoCommaString(await DB.SQLGetString(SQLdta, 1)).Trim();
                            // The address, limit and balance are reset for every row, so an
                            // account without a credit limit does not carry over the previous
                            // row's figures.
                            Address = "";
                            CreditLimit = 0;
                            DebtorBalance = 0;
                            var hasLimit = await DB.SQLGetBoolean(SQLdta, 3);
                            if (hasLimit)
                            {
                                CreditLimit = await DB.SQLGetDecimal(SQLdta, 4);
                                if (pDoBalance)
                                {
                                    DebtorBalance = SdhDebtor.GetDebtorAgeingDebtorBalance(AccountID);
                                }
                            }
                            // Amounts use the "0.00" format; an account without a limit writes
                            // 0.00, so one record with limit 1000 reads "Lodge,,12,1000.00,".
                            StringB.Append(Name + "," + Address + "," + AccountID + "," + CreditLimit.ToString("0.00") + ",");
                            if (pDoBalance)
                            {
                                StringB.Append(DebtorBalance.ToString("0.00") + ",");
                            }
                        }
                    }
                }

                // 5 is the length of "<ACC>". With that header the last character, the trailing
                // comma, is removed only when at least one record was appended, so
                // "<ACC>Lodge,,12,1000.00," ends as "<ACC>Lodge,,12,1000.00<EOF>".
                if (StringB.Length > 5)
                {
                    StringB.Length = StringB.Length - 1;
                }
                StringB.Append("<EOF>");
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.NIGHTSBRIDGE, "", ex, false);
                throw new Exception("Could not GetRemotePOSVenueSupplierAccounts for remote POS", ex);
            }

            return StringB.ToString();
        }
    }
}
