/*
 * Merges a venue's contacts, accounts and their lookup tables into a shared database, then
 * rewrites the local IDs to match. SyncDatabaseInfo first copies missing lookup rows (IDs of 1000
 * or more, matched by Name) and caches slave-to-master ID pairs. It then runs the contact pass and
 * the account pass, each on its own thread that the caller joins. New rows are inserted into the
 * shared tables under sequence IDs, and matched rows get their per-server columns updated. Local
 * reference columns are then remapped, guarded by temporary Merged_ flag columns that are dropped
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Data.Common;
using System.Threading.Tasks;
using System.Text;
using Infrastructure.Common.Models;
using DatabaseHandlers;
using static DatabaseHandlers.DatabaseHandler;
using Infrastructure.Common.Enums;
using static Logging.CustomLogger;

namespace BelraBex
{
    /// <summary>
    /// All members are static and share the connections, caches and flags below, so one
    /// synchronisation has to finish before another starts; nothing in the class guards against two
    /// overlapping calls.
    /// </summary>
    public class SdlSharedDatabase
    {
        /// <summary>
        /// Connection opened with the venue's shared database name; every INSERT and UPDATE aimed
        /// at the shared tables, and every match lookup against them, runs through it.
        /// </summary>
        private static DatabaseInterface.IDatabase mMasterSQLCon = null;
        /// <summary>
        /// Connection obtained with an empty database name; it reads the local rows and runs the
        /// batched ID-remapping and Merged_ column statements.
        /// </summary>
        private static DatabaseInterface.IDatabase mSlaveSQLCon = null;

        /// <summary>
        /// Table list taken from SdlCache.Tables the first time any builder needs it, then kept for
        /// every later call, including later runs of SyncDatabaseInfo.
        /// </summary>
        private static List<TableModel> mDatabaseTables = null;

        /// <summary>
        /// Shared database name; it opens the master connection and prefixes the INSERT targets of
        /// contacts and accounts.
        /// </summary>
        private static string mSharedDBName = "";

        /// <summary>
        /// Holds the last contact INSERT prefix built. It is rebuilt for every new contact because
        /// each build reserves a fresh ContactID from the sequence; the account field below works
        /// the same way.
        /// </summary>
        private static string mCreateContactSQLString = "";
        private static string mCreateAccountSQLString = "";

        /// <summary>
        /// Each lookup list holds (slave ID, master ID) pairs for one lookup table, limited to rows
        /// whose IDs are 1000 or more on both sides and whose Name matches. getSecondaryTablesData
        /// fills them before any contact or account is copied, and the link-ID updaters use them to
        /// translate copied IDs. Example: the pair (1003, 1010) means a copied row holding 1003
        /// gets 1010 in the shared table.
        /// </summary>
        private static List<KeyValuePair<int, int>> mTitles = null;
        private static List<KeyValuePair<int, int>> mContactText1s = null;
        private static List<KeyValuePair<int, int>> mContactText2s = null;
        private static List<KeyValuePair<int, int>> mCCTypes = null;
        private static List<KeyValuePair<int, int>> mRelationshipTypes = null;
        private static List<KeyValuePair<int, int>> mLanguages = null;
        private static List<KeyValuePair<int, int>> mBankAccountTypes = null;
        private static List<KeyValuePair<int, int>> mEthnicities = null;
        private static List<KeyValuePair<int, int>> mReligions = null;
        private static List<KeyValuePair<int, int>> mStatuses = null;
        private static List<KeyValuePair<int, int>> mCountries = null;
        private static List<KeyValuePair<int, int>> mProfileInstances = null;
        private static List<KeyValuePair<int, int>> mProfileClasses = null;

        /// <summary>
        /// Venue's server number. Values above 1 make the updaters write server-specific columns
        /// such as ImageID_2 or RateNameID_2; 1 or less leaves those columns untouched.
        /// </summary>
        private static int mServerNo = -1;

        /// <summary>
        /// When non-null, executeSlaveDBCommand enlists its commands in this transaction, and
        /// SyncDatabaseInfo rolls it back and disposes it on failure.
        /// </summary>
        private static DbTransaction mSQLTransaction = null;

        /// <summary>
        /// Carries an exception out of the worker thread so startSynchronization can rethrow it on
        /// the calling thread.
        /// </summary>
        private static Exception mThreadException = null;

        /// <summary>
        /// Receives the OUTPUT row of a contact or account INSERT. A contact insert fills
        /// ContactID, the lookup IDs and ImageID. An account insert fills AccountID, CountryID,
        /// CCardTypeID, BankAccountTypeID and the rate and user IDs. Fields that are not read stay
        /// 0.
        /// </summary>
        private struct SecondaryTablesDataSyncStruct
        {
            public int ContactID;
            public int TitleID;
            public int ContactText1ID;
            public int ContactText2ID;
            public int RelationshipTypeID;
            public int LanguageID;
            public int EthnicityID;
            public int ReligionID;
            public int StatusID;
            public int ImageID;
            public int AccountID;
            public int RateNameID;
            public int RealTime_RateNameID;
            public int Responsible_UserID;
            public int PosAccRateNameID;
            public int CountryID;
            public int CCardTypeID;
            public int BankAccountTypeID;
        }

        /// <summary>
        /// One row of the existing-accounts join: the shared account with the same Name, plus the
        /// local account's ID and its four reference IDs.
        /// </summary>
        private struct AccountSyncStruct
        {
            public int AccountID;
            public string AccountName;
            public int MasterAccountID;
            public int RateNameID;
            public int RealTime_RateNameID;
            public int Responsible_UserID;
            public int PosAccRateNameID;
        }

        /// <summary>
        /// Key fields of one local contact, used to find a match in the shared SdContacts table,
        /// plus its ImageID for the per-server image column.
        /// </summary>
        private struct ContactSyncStruct
        {
            public int ContactID;
            public string FirstName;
            public string LastName;
            public string Email;
            public string CellNumber;
            public int ImageID;
        }

        /// <summary>
        /// Returns true only when the lookup, contact and account passes all finish and the shared
        /// database answers between the passes. Any exception is logged and yields false, and then
        /// the venue's ContactDatabaseName is cleared.
        /// </summary>
        public static async Task<bool> SyncDatabaseInfo()
        {
            var ok = false;

            try
            {
                // Stops before any connection is created when the venue has no usable shared
                // database name.
                if (!SdlVenueInfo.ShareContactDatabase(SdlCache.ActiveVenue.ContactDatabaseName))
                {
                    CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "There is no shared database name specified. Please verify whether details are correct and try again.");
                    return false;
                }

                // Server number and shared name must be set before the passes run, since the
                // updaters and INSERT builders read them from these fields.
                mServerNo = SdlCache.ActiveVenue.ServerNo;

                mSharedDBName = SdlCache.ActiveVenue.ContactDatabaseName;

                // Both handlers are created anew on every call, replacing those from a previous
                // run.
                mMasterSQLCon = GetDatabaseHandler(mSharedDBName);
                mSlaveSQLCon = GetDatabaseHandler("");

                // Compares the database names reported by the two handlers, ignoring case, so a
                // database is never merged into itself. On a match the shared name is cleared
                // before returning false.
                if (mMasterSQLCon.Database().ToString().ToLower() == mSlaveSQLCon.Database().ToString().ToLower())
                {
                    CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "The shared database name is incorrect." +
                                                                                 "The server is trying to sync data to the same database. " +
                                                                                 "From '" + mSlaveSQLCon.Database().ToString() + "' To '" + mMasterSQLCon.Database().ToString() + "'.");

                    SdlCache.ActiveVenue.ContactDatabaseName = "";
                    return false;
                }

                // Lookup rows must be copied and paired first, because inserting contacts reads
                // the cached ID pairs to translate their reference columns.
                await getSecondaryTablesData();

                // startSynchronization returns true or throws, so ok can only stay false here if
                // an exception jumps to the catch below.
                ok = startSynchronization(true);

                if (ok)
                {
                    // The shared database is checked again between the two passes; a failed check
                    // ends the run with false and the account pass never starts.
                    if (!DBUtils.CheckSQLConnection(mSharedDBName))
                    {
                        CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "Could not connect to shared Database, '" + mSharedDBName + "'.");

                        ok = false;
                    }

                    //Accounts
                    if (ok)
                    {
                        ok = startSynchronization(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure: log, roll back any open transaction, drop the Merged_ columns, and
                // clear the shared name on the venue.
                CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", ex);

                try
                {
                    if (mSQLTransaction != null)
                    {
                        mSQLTransaction.Rollback();
                        mSQLTransaction.Dispose();
                    }

                    await removeMergedCollumns();
                }
                catch (Exception exRP) { CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", exRP); }

                // Clearing the name leaves the cached venue with no shared database configured
                // after a failed run.
                SdlCache.ActiveVenue.ContactDatabaseName = "";
            }
            finally
            {
                // Runs on every exit, including the early returns above, so the temporary Merged_
                // columns are dropped and both connections closed. removeMergedCollumns logs and
                // swallows its own failures, so it cannot hide the result.
                await removeMergedCollumns();

                mMasterSQLCon.CloseConnection();
                mSlaveSQLCon.CloseConnection();
            }

            return ok;
        }

        /// <summary>
        /// Runs syncContacts (pContacts true) or syncAccounts on a dedicated thread at highest
        /// priority and blocks on Join until it ends, so the two passes never overlap. The worker
        /// stores any exception in mThreadException, which is rethrown here so that
        /// SyncDatabaseInfo's catch handles it; otherwise the result is true.
        /// </summary>
        private static bool startSynchronization(bool pContacts)
        {
            var syncThread = pContacts ? new Thread(syncContacts) : new Thread(syncAccounts);

            syncThread.Priority = ThreadPriority.Highest;
            syncThread.Start();
            syncThread.Join();

            if (mThreadException != null)
            {
                throw mThreadException;
            }

            return true;
        }

        /// <summary>
        /// Contact pass. Each local contact is looked up in the shared table by name, email and
        /// cell number. Unmatched contacts are inserted; matched ones get the per-server image
        /// column updated and, when the IDs differ, every local reference to the old ID rewritten.
        /// The async helpers are blocked on with Result and Wait, so a failure arrives wrapped in
        /// an AggregateException.
        /// </summary>
        private static void syncContacts()
        {
            try
            {
                //1)Load any existing contact data from slave database
                var contactInfo = loadContactsSyncInfo().Result;

                // A null or empty list skips the whole loop, including the creation of the Merged_
                // columns.
                if (contactInfo != null && contactInfo.Count > 0)
                {
                    // Flag columns are added before anything is remapped, since every statement
                    // from getUpdateDBString reads and sets them.
                    addMergedCollumns().Wait();

                    foreach (var contact in contactInfo)
                    {
                        //2)Check if contact is existing in master database
                        int contactID = checkContactOnMasterDB(contact).Result;

                        //3)If not exists then create new entry
                        if (contactID <= 0)
                        {
                            // The local row is copied into the shared table under a new sequence
                            // ID; -1 comes back when the build string is empty or no ID above 0 is
                            // output.
                            contactID = createNewMasterContact(contact.ContactID).Result;
                        }
                        //Existing Contacts - because we do not have a unique contact ID we are using 4 key fields : Last name, First name,Email and Cell numbers to match contacts, 
                        else
                        {
                            //4)Updating Accounts data in master contact for additional door accounts to be synced
                            updateExistingMasterContactLinkIDs(contact, contactID).Wait();
                            //If the contactID cached for a door still does not match the ID of the synchronised contact, update Ids to prevent duplication of contact when running admin sync in future
                            if (contactID != contact.ContactID)
                            {
                                // Example: local contact 42 matched shared contact 97, so every
                                // local CONTACTID or *_CONTACTID column holding 42 (except
                                // SDCONTACTS.CONTACTID) becomes 97 and is flagged as merged.
                                updateSlaveDBContactIDs(contactID, contact.ContactID).Wait();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                mThreadException = ex;
            }
        }

        /// <summary>
        /// Reads every row of the local SdContacts table through the slave connection; column
        /// indexes follow the SELECT order of getContactSyncSQLString. An empty table gives an
        /// empty list.
        /// </summary>
        private static async Task<List<ContactSyncStruct>> loadContactsSyncInfo()
        {
            var contactsSyncInfo = new List<ContactSyncStruct>();

            string SQLstr = getContactSyncSQLString();
            mSlaveSQLCon.CreateCommand(SQLstr);

            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    ContactSyncStruct contactSyncInfo = new ContactSyncStruct();
                           
                    contactSyncInfo.ContactID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    contactSyncInfo.LastName = await mSlaveSQLCon.SQLGetString(SlaveSQLdta, 1);
                    contactSyncInfo.FirstName = await mSlaveSQLCon.SQLGetString(SlaveSQLdta, 2);
                    contactSyncInfo.Email = await mSlaveSQLCon.SQLGetString(SlaveSQLdta, 3);
                    contactSyncInfo.CellNumber = await mSlaveSQLCon.SQLGetString(SlaveSQLdta, 4);
                    contactSyncInfo.ImageID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 5);

                    contactsSyncInfo.Add(contactSyncInfo);
                }
            }

            return contactsSyncInfo;
        }

        /// <summary>
        /// Example: with pDistinct false the text is SELECT
        /// ContactID,Lastname,Firstname,EmailAddress,TelNumberCell,ImageID FROM SdContacts WITH
        /// (NOLOCK). With true it is SELECT TOP 1 ContactID FROM SdContacts WITH (NOLOCK), and the
        /// caller appends a WHERE clause.
        /// </summary>
        private static string getContactSyncSQLString(bool pDistinct = false)
        {
            string str = "SELECT" + (pDistinct ? " TOP 1" : "") + " ContactID";

            if (!pDistinct)
            {
                str += ",Lastname,Firstname,EmailAddress,TelNumberCell,ImageID";
            }

            str += " FROM SdContacts WITH (NOLOCK)";

            return str;
        }

        private static async Task<int> checkContactOnMasterDB(ContactSyncStruct pContactInfo)
        {
            int masterContactID = -1;

            string SQLstr = getContactSyncSQLString(true);
            SQLstr += " WHERE Lastname=@Lastname";

            if (!string.IsNullOrEmpty(pContactInfo.FirstName))
            {
                SQLstr += " AND Firstname=@Firstname";
            }

            if (!string.IsNullOrEmpty(pContactInfo.Email))
            {
                SQLstr += " AND EmailAddress=@EmailAddress";
            }

            if (!string.IsNullOrEmpty(pContactInfo.CellNumber))
            {
                SQLstr += " AND TelNumberCell=@TelNumberCell";
            }

            mMasterSQLCon.CreateCommand(SQLstr);
            // All four parameters are attached whether or not their condition was appended; each
            // value passes through Tables.SQLStringParm with its target table and column.
            mMasterSQLCon.AddParameter("@Lastname", DbType.String, await Tables.SQLStringParm("SdContacts", "Lastname", pContactInfo.LastName));
            mMasterSQLCon.AddParameter("@Firstname", DbType.String, await Tables.SQLStringParm("SdContacts", "Firstname", pContactInfo.FirstName, true));
            mMasterSQLCon.AddParameter("@EmailAddress", DbType.String, await Tables.SQLStringParm("SdContacts", "EmailAddress", pContactInfo.Email, true));
            mMasterSQLCon.AddParameter("@TelNumberCell", DbType.String, await Tables.SQLStringParm("SdContacts", "TelNumberCell", pContactInfo.CellNumber, true));

            using (var MasterSQLdta = await mMasterSQLCon.ExecuteReader())
            {
                if (await MasterSQLdta.ReadAsync())
                {
                    // Only the first row is read, which matches the TOP 1 in the query.
                    masterContactID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 0);
                }
            }

            return masterContactID;
        }

        /// <summary>
        /// Copies one local contact into the shared table and returns the new shared ContactID, or
        /// -1. The INSERT copies reference IDs unchanged, so its OUTPUT row is read back and passed
        /// to updateMasterContactLinkIDs. That method rewrites the IDs to shared ones and copies
        /// the profile-instance links.
        /// </summary>
        private static async Task<int> createNewMasterContact(int pSlaveContactID)
        {
            // Building the string reserves the next ContactID from the sequence, so it is rebuilt
            // for each contact instead of being reused from the field.
            mCreateContactSQLString = await getContactTableInsertString();

            if (string.IsNullOrEmpty(mCreateContactSQLString))
            {
                return -1;
            }
           
            // The slave ID completes the trailing WHERE ...ContactID = of the prefix.
            string SQLstr = mCreateContactSQLString + pSlaveContactID.ToString();

            mMasterSQLCon.CreateCommand(SQLstr);
            using (var MasterSQLdta = await mMasterSQLCon.ExecuteReader())
            {
                SecondaryTablesDataSyncStruct syncInfo = new SecondaryTablesDataSyncStruct();

                if(await MasterSQLdta.ReadAsync())
                {
                    // Indexes follow the order of the OUTPUT inserted.* list in
                    // getContactTableInsertString; changing one requires changing the other.
                    syncInfo.ContactID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 0);
                    syncInfo.TitleID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 1);
                    syncInfo.ContactText1ID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 2);
                    syncInfo.ContactText2ID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 3);
                    syncInfo.CCardTypeID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 4);
                    syncInfo.RelationshipTypeID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 5);
                    syncInfo.LanguageID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 6);
                    syncInfo.BankAccountTypeID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 7);
                    syncInfo.EthnicityID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 8);
                    syncInfo.ReligionID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 9);
                    syncInfo.StatusID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 10);
                    syncInfo.CountryID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 11);
                    syncInfo.ImageID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 12);
                }
                    
                // Called even when no row was read, in which case every ID in syncInfo is 0.
                await updateMasterContactLinkIDs(syncInfo,pSlaveContactID);

                // An inserted ID of 0 or less is reported as -1.
                return syncInfo.ContactID > 0 ? syncInfo.ContactID : -1;
            }
        }

        /// <summary>
        /// Builds an INSERT ... SELECT that copies one local SdContacts row into the shared
        /// SdContacts under a freshly reserved ContactID. Column names come from SDCONTACTS,
        /// skipping CONTACTID, any *_CONTACTID column and names already listed. The comparisons are
        /// case-sensitive, so only upper-case names meet these filters. The caller appends the
        /// local ContactID to finish the WHERE clause.
        /// </summary>
        private static async Task<string> getContactTableInsertString()
        {
            if (mDatabaseTables == null)
            {
                mDatabaseTables = SdlCache.Tables;
            }
            StringBuilder SQLInsertString = new StringBuilder();
            StringBuilder SQLContactFields = new StringBuilder();

            foreach (var T in mDatabaseTables)
            {
                // Substring(0, 2) needs every table name in the list to have at least two
                // characters; a shorter name throws ArgumentOutOfRangeException.
                if (T.Name.Trim().ToUpper().Substring(0, 2) != "SV" && T.Name == "SDCONTACTS")
                {
                    var tableColumns = await Tables.TableColumns(T.Name);
                    foreach (var column in tableColumns)
                    {
                        var colName = column.Name;
                        if (!colName.Equals("CONTACTID") && colName.IndexOf("_CONTACTID") < 0
                            && SQLContactFields.ToString().Contains(colName + ",") == false
                            && SQLContactFields.ToString().Contains("," + colName) == false
                            && SQLContactFields.ToString().Contains("," + colName + ",") == false
                            && T.Name == "SDCONTACTS")
                        {
                            // Example: columns CONTACTID, LASTNAME, FIRSTNAME and X_CONTACTID give
                            // the field list ,LASTNAME,FIRSTNAME.
                            SQLContactFields.Append("," + colName);
                        }
                    }
                }
            }

            // Every call consumes one sequence value, even if the statement is never executed.
            int contactID = await SdlSequence.GetNextValue("SdContacts");

            SQLInsertString.Append("INSERT INTO " + mSharedDBName.ToString().Trim() + ".dbo.SdContacts (");
            SQLInsertString.Append("ContactID" + SQLContactFields.ToString());
            SQLInsertString.Append(") OUTPUT inserted.ContactID, inserted.TitleID, inserted.ContactText1ID, inserted.ContactText2ID, inserted.CCardTypeID, inserted.RelationshipTypeID, inserted.LanguageID, inserted.BankAccountTypeID, inserted.EthnicityID, inserted.ReligionID, inserted.StatusID, inserted.CountryID, inserted.ImageID ");
            // Example with next ID 500 and the fields above: INSERT INTO Shared.dbo.SdContacts
            // (ContactID,LASTNAME,FIRSTNAME) OUTPUT inserted.ContactID, ... SELECT
            // 500,LASTNAME,FIRSTNAME FROM <DBUtils.DatabaseName()>.dbo.SdContacts WITH (NOLOCK)
            // WHERE ...SdContacts.ContactID =
            SQLInsertString.Append("SELECT " + contactID.ToString() + SQLContactFields.ToString() + " FROM " + DBUtils.DatabaseName() + ".dbo.SdContacts WITH (NOLOCK) WHERE " + DBUtils.DatabaseName() + ".dbo.SdContacts.ContactID =");

            return SQLInsertString.ToString();
        }

        /// <summary>
        /// Translates the reference IDs of a freshly inserted shared contact and copies its
        /// profile-instance links. Returns true when there was nothing to update or the UPDATE
        /// touched a row, and false when it touched none.
        /// </summary>
        private static async Task<bool> updateMasterContactLinkIDs(SecondaryTablesDataSyncStruct pSyncInfo, int pSlaveContactID)
        {
            string SQLContactUpdateString = "";

            // On servers above 1 the copied image ID moves to the server's own column. Example:
            // server 2 with ImageID 55 adds ,ImageID = NULL ,ImageID_2=55.
            if (mServerNo > 1 && pSyncInfo.ImageID > 0)
            {
                SQLContactUpdateString = SQLContactUpdateString + ",ImageID = NULL ,ImageID_" + mServerNo.ToString() + "=" + pSyncInfo.ImageID;
            }

            // Each loop takes the first pair whose slave ID equals the copied value and adds an
            // assignment only when the shared ID differs. Example: TitleID 1003 with the pair
            // (1003, 1010) adds ,TitleID=1010, while a pair (1004, 1004) or no pair leaves the
            // copied value. IDs below 1000 never have pairs.
            foreach (var title in mTitles)
            {
                if (pSyncInfo.TitleID == title.Key && title.Key != title.Value)
                {
                    SQLContactUpdateString += ",TitleID=" + title.Value;
                    break;
                }
            }

            // The two contact text lookups use the same first-match rule, with pairs from
            // SdlContactText1s and SdlContactText2s.
            foreach (var contactText1 in mContactText1s)
            {
                if (pSyncInfo.ContactText1ID == contactText1.Key && contactText1.Key != contactText1.Value)
                {
                    SQLContactUpdateString += ",ContactText1ID=" + contactText1.Value;
                    break;
                }
            }

            foreach (var contactText2 in mContactText2s)
            {
                if (pSyncInfo.ContactText2ID == contactText2.Key && contactText2.Key != contactText2.Value)
                {
                    SQLContactUpdateString += ",ContactText2ID=" + contactText2.Value;
                    break;
                }
            }

            // Card type, relationship type, language, bank account type, ethnicity, religion,
            // status and country follow the same first-match rule, each against its own pair list.
            foreach (var cCType in mCCTypes)
            {
                if (pSyncInfo.CCardTypeID == cCType.Key && cCType.Key != cCType.Value)
                {
                    SQLContactUpdateString += ",CCardTypeID=" + cCType.Value;
                    break;
                }
            }

            foreach (var relationshipType in mRelationshipTypes)
            {
                if (pSyncInfo.RelationshipTypeID == relationshipType.Key && relationshipType.Key != relationshipType.Value)
                {
                    SQLContactUpdateString += ",RelationshipTypeID=" + relationshipType.Value;
                    break;
                }
            }

            foreach (var language in mLanguages)
            {
                if (pSyncInfo.LanguageID == language.Key && language.Key != language.Value)
                {
                    SQLContactUpdateString += ",LanguageID=" + language.Value;
                    break;
                }
            }

            foreach (var bankAccount in mBankAccountTypes)
            {
                if (pSyncInfo.BankAccountTypeID == bankAccount.Key && bankAccount.Key != bankAccount.Value)
                {
                    SQLContactUpdateString += ",BankAccountTypeID=" + bankAccount.Value;
                    break;
                }
            }

            foreach (var ethnicity in mEthnicities)
            {
                if (pSyncInfo.EthnicityID == ethnicity.Key && ethnicity.Key != ethnicity.Value)
                {
                    SQLContactUpdateString += ",EthnicityID=" + ethnicity.Value;
                    break;
                }
            }

            foreach (var religion in mReligions)
            {
                if (pSyncInfo.ReligionID == religion.Key && religion.Key != religion.Value)
                {
                    SQLContactUpdateString += ",ReligionID=" + religion.Value;
                    break;
                }
            }

            foreach (var status in mStatuses)
            {
                if (pSyncInfo.StatusID == status.Key && status.Key != status.Value)
                {
                    SQLContactUpdateString += ",StatusID=" + status.Value;
                    break;
                }
            }

            foreach (var country in mCountries)
            {
                if (pSyncInfo.CountryID == country.Key && country.Key != country.Value)
                {
                    SQLContactUpdateString += ",CountryID=" + country.Value;
                    break;
                }
            }

            // Profile links of the local contact are read from the slave connection and recreated
            // in the shared database against the new shared ContactID.
            List<int> contactProfileInstances = new List<int>();
            string SQLstr = "SELECT ProfileInstanceID FROM SxContactProfileInstance WITH (NOLOCK) WHERE ContactID = " + pSlaveContactID.ToString();
            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SQLSlaveDta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SQLSlaveDta.ReadAsync())
                {
                    contactProfileInstances.Add(await mSlaveSQLCon.SQLGetId(SQLSlaveDta, 0));
                }
            }

            if (contactProfileInstances.Count > 0)//There should always be a loyalty profilelink
            {
                foreach (int instanceID in contactProfileInstances)
                {
                    // Only instances with a cached pair are linked, so instances below 1000, or
                    // with no name match in the shared table, are not copied. The inner loop has
                    // no break, so every pair with this key inserts its own link row.
                    foreach (var profInstance in mProfileInstances)
                    {
                        if (profInstance.Key == instanceID)
                        {
                            SQLstr = "INSERT INTO SxContactProfileInstance (LinkID, ContactID, ProfileInstanceID)  VALUES (@LinkID,@ContactID,@ProfileInstanceID)";

                            // Each link row gets its own LinkID from the SxContactProfileInstance
                            // sequence.
                            int linkID = await SdlSequence.GetNextValue("SxContactProfileInstance");

                            mMasterSQLCon.CreateCommand(SQLstr);
                            mMasterSQLCon.AddParameter("@LinkID", DbType.Int32, DBUtils.SQLSetIdParm(linkID));
                            mMasterSQLCon.AddParameter("@ContactID", DbType.Int32, DBUtils.SQLSetIdParm(pSyncInfo.ContactID));
                            mMasterSQLCon.AddParameter("@ProfileInstanceID", DbType.Int32, DBUtils.SQLSetIdParm(profInstance.Value));
                            await mMasterSQLCon.ExecuteNonQuery();
                        }
                    }
                }
            }

            // With no column to change, the UPDATE is skipped and the method reports success.
            if (string.IsNullOrEmpty(SQLContactUpdateString))
            {
                return true;
            }

            // Every fragment starts with a comma, so stripping only the first one gives a valid
            // SET list.
            if (SQLContactUpdateString.StartsWith(","))
            {
                SQLContactUpdateString = SQLContactUpdateString.Substring(1);
            }

            // Example: UPDATE <shared SdContacts> SET ImageID = NULL ,ImageID_2=55,TitleID=1010
            // WHERE ContactID = 97.
            SQLContactUpdateString = "UPDATE " + SdlCache.GetSharedTableName("SdContacts") + " SET " + SQLContactUpdateString + " WHERE ContactID = " + pSyncInfo.ContactID.ToString();

            mMasterSQLCon.CreateCommand(SQLContactUpdateString);
            // The affected-row count decides the result: 0 rows gives false.
            if (await mMasterSQLCon.ExecuteNonQuery() <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// For a local contact that already matches a shared one, only the server's image column is
        /// written. On server 1 or below, or with no image, nothing is written and true is
        /// returned. The lookup IDs of the shared contact are left unchanged.
        /// </summary>
        private static async Task<bool> updateExistingMasterContactLinkIDs(ContactSyncStruct pSlaveContactInfo, int pMasterContactID)
        {
            string SQLContactUpdateString = "";

            if (mServerNo > 1 && pSlaveContactInfo.ImageID > 0)
            {
                // Unlike the new-contact path, the plain ImageID of the shared row is not cleared
                // here.
                SQLContactUpdateString = SQLContactUpdateString + ",ImageID_" + mServerNo.ToString() + "=" + pSlaveContactInfo.ImageID;
            }

            if (string.IsNullOrEmpty(SQLContactUpdateString))
            {
                return true;
            }

            if (SQLContactUpdateString.StartsWith(","))
            {
                SQLContactUpdateString = SQLContactUpdateString.Substring(1);
            }

            // The row is addressed by the shared contact's ID, not by the local one.
            SQLContactUpdateString = "UPDATE " + SdlCache.GetSharedTableName("SdContacts") + " SET " + SQLContactUpdateString + " WHERE ContactID = " + pMasterContactID.ToString();

            mMasterSQLCon.CreateCommand(SQLContactUpdateString);
            if (await mMasterSQLCon.ExecuteNonQuery() <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Rewrites every local reference to a contact from pOldContactID to pNewContactID in one
        /// batch. Tables starting with SV are skipped. In SDCONTACTS itself only *_CONTACTID
        /// columns are rewritten, so its CONTACTID column keeps the old value. Returns true unless
        /// an exception is thrown; the batch's row count is not checked.
        /// </summary>
        private static async Task<bool> updateSlaveDBContactIDs(int pNewContactID, int pOldContactID)
        {
            if (mDatabaseTables == null)
            {
                mDatabaseTables = SdlCache.Tables;
            }

            StringBuilder SQLUpdateString = new StringBuilder();

            foreach (var T in mDatabaseTables)
            {
                if (T.Name.Trim().ToUpper().Substring(0, 2) != "SV")
                {
                    var tableColumns = await Tables.TableColumns(T.Name);
                    foreach (var column in tableColumns)
                    {
                        var colName = column.Name;
                        // Matches the exact upper-case CONTACTID or any name containing
                        // _CONTACTID; other casings pass these checks by.
                        if (colName.Equals("CONTACTID") || colName.IndexOf("_CONTACTID") >= 0)
                        {
                            if (T.Name != "SDCONTACTS")
                            {
                                SQLUpdateString.Append(getUpdateDBString(T.Name, colName, pNewContactID, pOldContactID)).AppendLine();
                            }
                            else if (colName.IndexOf("_CONTACTID") >= 0)
                            {
                                SQLUpdateString.Append(getUpdateDBString(T.Name, colName, pNewContactID, pOldContactID)).AppendLine();
                            }
                        }
                    }
                }
            }

            // All statements go to the slave connection as one command text, one statement per
            // line.
            await executeSlaveDBCommand(SQLUpdateString.ToString());

            return true;
        }

        /// <summary>
        /// Account pass; accounts are matched by Name only. Both lists are read before anything
        /// changes, so accounts inserted here are not treated as existing. Matched accounts get the
        /// server's rate and user columns written on the shared row and their local references
        /// remapped to the shared ID. Unmatched accounts are inserted, then remapped if their new
        /// ID differs.
        /// </summary>
        private static void syncAccounts()
        {
            try
            {
                //1)Load any existing account data from slave database
                var exAccountInfo = loadExistingAccountSyncInfo().Result;

                var nonExAccountIDs = loadNonExistingAccountIDs().Result;

                // Flags set to true by the contact pass are cleared so account remapping starts
                // unflagged; this UPDATE needs the Merged_ columns that the contact pass created.
                resetMergedCollumns().Wait();

                if (exAccountInfo != null && exAccountInfo.Count > 0)
                {
                    foreach (var exAccount in exAccountInfo)
                    {
                        //4)Updating Accounts data in master account
                        updateExistingMasterAccountLinkIDs(exAccount).Wait();

                        // Example: local account 12 with the same Name as shared account 40 has
                        // every local ACCOUNTID or *_ACCOUNTID reference (except
                        // SDACCOUNTS.ACCOUNTID) changed from 12 to 40.
                        if (exAccount.MasterAccountID != exAccount.AccountID)
                        {
                            updateSlaveDBAccountIDs(exAccount.MasterAccountID, exAccount.AccountID).Wait();
                        }
                    }
                }

                if (nonExAccountIDs != null && nonExAccountIDs.Count > 0)
                {
                    foreach (var ID in nonExAccountIDs)
                    {
                        //3)If not exists then create new entry
                        int accountID = createNewMasterAccount(ID).Result;

                        // A result of -1 (no usable OUTPUT row) or an unchanged ID leaves the
                        // local references alone.
                        if (accountID > 0 && accountID != ID)
                        {
                            updateSlaveDBAccountIDs(accountID, ID).Wait();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                mThreadException = ex;
            }
        } 
        
        /// <summary>
        /// Indexes follow getAccountSyncSQLString: column 0 is the shared AccountID, 1 the shared
        /// Name, and 2 to 6 the local account's ID and reference columns. Accounts that share both
        /// a name and an ID are not returned.
        /// </summary>
        private static async Task<List<AccountSyncStruct>> loadExistingAccountSyncInfo()
        {
            var accountsSyncInfo = new List<AccountSyncStruct>();

            string SQLstr = getAccountSyncSQLString();

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    AccountSyncStruct accountSyncInfo = new AccountSyncStruct();
                    accountSyncInfo.MasterAccountID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    accountSyncInfo.AccountName = await mSlaveSQLCon.SQLGetString(SlaveSQLdta, 1);
                    accountSyncInfo.AccountID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);
                    accountSyncInfo.RateNameID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 3);
                    accountSyncInfo.RealTime_RateNameID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 4);
                    accountSyncInfo.Responsible_UserID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 5);
                    accountSyncInfo.PosAccRateNameID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 6);

                    accountsSyncInfo.Add(accountSyncInfo);
                }
            }

            return accountsSyncInfo;
        }

        /// <summary>
        /// Returns the local AccountIDs whose Name does not appear in the shared SdAccounts table.
        /// </summary>
        private static async Task<List<int>> loadNonExistingAccountIDs()
        {
            var accountIDs = new List<int>();

            string SQLstr = getAccountSyncSQLString(true);

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int accountID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);

                    accountIDs.Add(accountID);
                }
            }

            return accountIDs;
        }

        /// <summary>
        /// With nonExisting true: SELECT AccountID FROM SdAccounts WITH (NOLOCK) WHERE
        /// SdAccounts.Name NOT IN (SELECT Name FROM &lt;shared SdAccounts&gt; WITH (NOLOCK)).
        /// Otherwise it joins shared (MasterDB) and local (SlaveDB) accounts on Name where the IDs
        /// differ. DISTINCT removes repeated identical rows, but several shared accounts with one
        /// name still give several rows.
        /// </summary>
        private static string getAccountSyncSQLString(bool nonExisting = false)
        {
            string SQLstr = "";

            if (nonExisting)
            {
                SQLstr = " SELECT AccountID FROM SdAccounts WITH (NOLOCK) WHERE SdAccounts.Name NOT IN (SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK))";
            }
            else
            {
                SQLstr = " SELECT DISTINCT MasterDB.AccountID,MasterDB.Name,SlaveDB.AccountID,SlaveDB.RateNameID,SlaveDB.RealTime_RateNameID,SlaveDB.Responsible_UserID,SlaveDB.PosAccRateNameID FROM " +
                         SdlCache.GetSharedTableName("SdAccounts") +
                         " AS MasterDB WITH (NOLOCK) INNER JOIN SdAccounts AS SlaveDB WITH (NOLOCK) ON MasterDB.Name = SlaveDB.Name WHERE MasterDB.AccountID != SlaveDB.AccountID";
            }

            return SQLstr;
        }

        /// <summary>
        /// Account version of createNewMasterContact: copies one local row under a new sequence
        /// AccountID, reads the OUTPUT row and hands it to updateMasterAccountLinkIDs. Returns the
        /// new ID, or -1 when no row came back or the string was empty.
        /// </summary>
        private static async Task<int> createNewMasterAccount(int pSlaveAccountID)
        {
            mCreateAccountSQLString = await getAccountTableInsertString();

            if (string.IsNullOrEmpty(mCreateAccountSQLString))
            {
                return -1;
            }

            string SQLstr = mCreateAccountSQLString + pSlaveAccountID.ToString();

            mMasterSQLCon.CreateCommand(SQLstr);
            using (var MasterSQLdta = await mMasterSQLCon.ExecuteReader())
            {
                SecondaryTablesDataSyncStruct syncInfo = new SecondaryTablesDataSyncStruct();

                if (await MasterSQLdta.ReadAsync())
                {
                    // Indexes follow the OUTPUT list built in getAccountTableInsertString.
                    syncInfo.AccountID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 0);
                    syncInfo.CountryID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 1);
                    syncInfo.CCardTypeID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 2);
                    syncInfo.BankAccountTypeID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 3);
                    syncInfo.RateNameID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 4);
                    syncInfo.RealTime_RateNameID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 5);
                    syncInfo.Responsible_UserID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 6);
                    syncInfo.PosAccRateNameID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 7);
                }

                await updateMasterAccountLinkIDs(syncInfo);

                return syncInfo.AccountID > 0 ? syncInfo.AccountID : -1;
            }
        }

        /// <summary>
        /// Builds INSERT INTO &lt;shared db&gt;.dbo.SdAccounts (AccountID,&lt;columns&gt;) OUTPUT
        /// ... SELECT &lt;new ID&gt;,&lt;columns&gt; FROM &lt;local&gt;.dbo.SdAccounts WITH
        /// (NOLOCK) WHERE ...AccountID =, leaving the local ID for the caller to append. Columns
        /// come from SDACCOUNTS, minus ACCOUNTID, any *_ACCOUNTID column and names already listed.
        /// </summary>
        private static async Task<string> getAccountTableInsertString()
        {
            if (mDatabaseTables == null)
            {
                mDatabaseTables = SdlCache.Tables;
            }
            StringBuilder SQLInsertString = new StringBuilder();
            StringBuilder SQLAccountFields = new StringBuilder();

            foreach (var T in mDatabaseTables)
            {
                if (T.Name.Trim().ToUpper().Substring(0, 2) != "SV" && T.Name == "SDACCOUNTS")
                {
                    var tableColumns = await Tables.TableColumns(T.Name);
                    foreach (var column in tableColumns)
                    {
                        var colName = column.Name;
                        if (!colName.Equals("ACCOUNTID") && colName.IndexOf("_ACCOUNTID") < 0
                            && SQLAccountFields.ToString().Contains(colName + ",") == false
                            && SQLAccountFields.ToString().Contains("," + colName) == false
                            && SQLAccountFields.ToString().Contains("," + colName + ",") == false
                            && T.Name == "SDACCOUNTS")
                        {
                            SQLAccountFields.Append("," + colName);
                        }
                    }
                }
            }

            // One sequence value is reserved for each string built.
            int accountID = await SdlSequence.GetNextValue("SdAccounts");

            SQLInsertString.Append("INSERT INTO " + mSharedDBName.ToString().Trim() + ".dbo.SdAccounts (");
            SQLInsertString.Append("AccountID" + SQLAccountFields.ToString());
            SQLInsertString.Append(") OUTPUT inserted.AccountID, inserted.CountryID, inserted.CCardTypeID, inserted.BankAccountTypeID, inserted.RateNameID, inserted.RealTime_RateNameID, inserted.Responsible_UserID, inserted.PosAccRateNameID");

            SQLInsertString.Append(" SELECT " + accountID.ToString() + SQLAccountFields.ToString() + " FROM " + DBUtils.DatabaseName() + ".dbo.SdAccounts WITH (NOLOCK) WHERE " + DBUtils.DatabaseName() + ".dbo.SdAccounts.AccountID =");

            return SQLInsertString.ToString();
        }

        /// <summary>
        /// Adjusts a freshly inserted shared account. On servers above 1, each positive rate or
        /// user ID moves from the plain column to the server's column. Country, card type and bank
        /// account type are then translated through the cached pairs. Returns true when nothing
        /// needed changing or the UPDATE touched a row.
        /// </summary>
        private static async Task<bool> updateMasterAccountLinkIDs(SecondaryTablesDataSyncStruct pSyncInfo)
        {
            string SQLAccountUpdateString = "";

            if (mServerNo > 1)
            {
                if (pSyncInfo.RateNameID > 0)
                {
                    // Example: server 3 with RateNameID 8 adds ,RateNameID = NULL ,RateNameID_3=8.
                    SQLAccountUpdateString = SQLAccountUpdateString + ",RateNameID = NULL ,RateNameID_" + mServerNo.ToString() + "=" + pSyncInfo.RateNameID;
                }

                if (pSyncInfo.RealTime_RateNameID > 0)
                {
                    SQLAccountUpdateString = SQLAccountUpdateString + ",RealTime_RateNameID = NULL ,RealTime_RateNameID_" + mServerNo.ToString() + "=" + pSyncInfo.RealTime_RateNameID;
                }

                if (pSyncInfo.Responsible_UserID > 0)
                {
                    SQLAccountUpdateString = SQLAccountUpdateString + ",Responsible_UserID = NULL ,Responsible_UserID_" + mServerNo.ToString() + "=" + pSyncInfo.Responsible_UserID;
                }

                if (pSyncInfo.PosAccRateNameID > 0)
                {
                    SQLAccountUpdateString = SQLAccountUpdateString + ",PosAccRateNameID = NULL ,PosAccRateNameID_" + mServerNo.ToString() + "=" + pSyncInfo.PosAccRateNameID;
                }
            }

            // Uses the same mCountries pairs as the contact path; the first match wins.
            foreach (var account in mCountries)
            {
                if (pSyncInfo.CountryID == account.Key && account.Key != account.Value)
                {
                    SQLAccountUpdateString += ",CountryID=" + account.Value;
                    break;
                }
            }

            foreach (var cCType in mCCTypes)
            {
                if (pSyncInfo.CCardTypeID == cCType.Key && cCType.Key != cCType.Value)
                {
                    SQLAccountUpdateString += ",CCardTypeID=" + cCType.Value;
                    break;
                }
            }

            foreach (var bankAccount in mBankAccountTypes)
            {
                if (pSyncInfo.BankAccountTypeID == bankAccount.Key && bankAccount.Key != bankAccount.Value)
                {
                    SQLAccountUpdateString += ",BankAccountTypeID=" + bankAccount.Value;
                    break;
                }
            }

            if (string.IsNullOrEmpty(SQLAccountUpdateString))
            {
                return true;
            }

            if (SQLAccountUpdateString.StartsWith(","))
            {
                SQLAccountUpdateString = SQLAccountUpdateString.Substring(1);
            }

            // The row is addressed by the new shared AccountID taken from the OUTPUT row.
            SQLAccountUpdateString = "UPDATE " + SdlCache.GetSharedTableName("SdAccounts") + " SET " + SQLAccountUpdateString + " WHERE AccountID = " + pSyncInfo.AccountID.ToString();

            mMasterSQLCon.CreateCommand(SQLAccountUpdateString);
            if (await mMasterSQLCon.ExecuteNonQuery() <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// For accounts already in the shared table, writes the local rate and user IDs into the
        /// server's columns of the matching shared row and leaves the plain columns alone. On
        /// server 1 or below nothing is written and true is returned.
        /// </summary>
        private static async Task<bool> updateExistingMasterAccountLinkIDs(AccountSyncStruct pSlaveAccountInfo)
        {
            string SQLAccountUpdateString = "";

            if (mServerNo > 1)
            {
                if (pSlaveAccountInfo.RateNameID > 0)
                {
                    SQLAccountUpdateString = SQLAccountUpdateString + ",RateNameID_" + mServerNo.ToString() + "=" + pSlaveAccountInfo.RateNameID;
                }

                if (pSlaveAccountInfo.RealTime_RateNameID > 0)
                {
                    SQLAccountUpdateString = SQLAccountUpdateString + ",RealTime_RateNameID_" + mServerNo.ToString() + "=" + pSlaveAccountInfo.RealTime_RateNameID;
                }

                if (pSlaveAccountInfo.Responsible_UserID > 0)
                {
                    SQLAccountUpdateString = SQLAccountUpdateString + ",Responsible_UserID_" + mServerNo.ToString() + "=" + pSlaveAccountInfo.Responsible_UserID;
                }

                if (pSlaveAccountInfo.PosAccRateNameID > 0)
                {
                    SQLAccountUpdateString = SQLAccountUpdateString + ",PosAccRateNameID_" + mServerNo.ToString() + "=" + pSlaveAccountInfo.PosAccRateNameID;
                }
            }

            if (string.IsNullOrEmpty(SQLAccountUpdateString))
            {
                return true;
            }

            if (SQLAccountUpdateString.StartsWith(","))
            {
                SQLAccountUpdateString = SQLAccountUpdateString.Substring(1);
            }

            // MasterAccountID, not the local AccountID, identifies the row in the shared table.
            SQLAccountUpdateString = "UPDATE " + SdlCache.GetSharedTableName("SdAccounts") + " SET " + SQLAccountUpdateString + " WHERE AccountID = " + pSlaveAccountInfo.MasterAccountID.ToString();

            mMasterSQLCon.CreateCommand(SQLAccountUpdateString);
            if (await mMasterSQLCon.ExecuteNonQuery() <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Account version of updateSlaveDBContactIDs: every ACCOUNTID or *_ACCOUNTID column
        /// outside SV tables is remapped, but in SDACCOUNTS only the *_ACCOUNTID columns. Returns
        /// true unless an exception is thrown.
        /// </summary>
        private static async Task<bool> updateSlaveDBAccountIDs(int pNewAccountID, int pOldAccountID)
        {
            if (mDatabaseTables == null)
            {
                mDatabaseTables = SdlCache.Tables;
            }

            StringBuilder SQLUpdateString = new StringBuilder();

            foreach (var T in mDatabaseTables)
            {
                if (T.Name.Trim().ToUpper().Substring(0, 2) != "SV")
                {
                    var tableColumns = await Tables.TableColumns(T.Name);
                    foreach (var column in tableColumns)
                    {
                        var colName = column.Name;
                        if (colName.Equals("ACCOUNTID") || colName.IndexOf("_ACCOUNTID") >= 0)
                        {
                            if (T.Name != "SDACCOUNTS")
                            {
                                SQLUpdateString.Append(getUpdateDBString(T.Name, colName, pNewAccountID, pOldAccountID)).AppendLine();
                            }
                            else if (colName.IndexOf("_ACCOUNTID") >= 0)
                            {
                                SQLUpdateString.Append(getUpdateDBString(T.Name, colName, pNewAccountID, pOldAccountID)).AppendLine();
                            }
                        }
                    }
                }
            }

            await executeSlaveDBCommand(SQLUpdateString.ToString());

            return true;
        }

        /// <summary>
        /// Returns one UPDATE that sets the column to the new ID and its Merged_ flag to true,
        /// touching only rows with the old ID that are not yet flagged. The flag stops chains: if 5
        /// is remapped to 9 and later 9 to 12, rows moved to 9 are already flagged and stay at 9.
        /// Example: UPDATE T SET X_CONTACTID=&lt;9&gt;,Merged_X_CONTACTID=&lt;true&gt; WHERE
        /// X_CONTACTID=5 AND (Merged_X_CONTACTID IS NULL OR Merged_X_CONTACTID = &lt;false&gt;);
        /// </summary>
        private static string getUpdateDBString(string pTableName, string pColumnName, int pNewID, int pOldID)
        {
            return " UPDATE " + pTableName + " SET " + pColumnName + "=" + DBUtils.SQLSetIdStr(pNewID) + ",Merged_" + pColumnName + "=" + SQLBoolean(true) 
                + " WHERE " + pColumnName + "=" + pOldID.ToString() + " AND (Merged_" + pColumnName + " IS NULL OR Merged_" + pColumnName + " = " + SQLBoolean(false) + ");";
        }

        /// <summary>
        /// Runs a batch on the slave connection, inside mSQLTransaction when one is set. Returns
        /// false only when the reported row count is 0.
        /// </summary>
        private static async Task<bool> executeSlaveDBCommand(string pUpdateSQLStr)
        {
            if (mSQLTransaction == null)
            {
                mSlaveSQLCon.CreateCommand(pUpdateSQLStr);
            }
            else
            {
                mSlaveSQLCon.CreateCommand(pUpdateSQLStr, mSQLTransaction);
            }

            mSlaveSQLCon.SetCommandTimeout(0);

            return await mSlaveSQLCon.ExecuteNonQuery() == 0 ? false : true;
        }

        /// <summary>
        /// Adds a BIT Merged_&lt;column&gt; to every reference column; this runs once, before the
        /// contact pass remaps anything.
        /// </summary>
        private static async Task addMergedCollumns()
        {
            await mergedCols(true, false);
        }

        /// <summary>
        /// Sets every Merged_ flag to false so that flags left by the contact pass do not block the
        /// account pass.
        /// </summary>
        private static async Task resetMergedCollumns()
        {
            await mergedCols(false, true);
        }

        /// <summary>
        /// Drops the Merged_ columns. A failure is logged and not rethrown, because a failed run
        /// calls this from both the catch and the finally of SyncDatabaseInfo, and the second call
        /// may find the columns already gone.
        /// </summary>
        private static async Task removeMergedCollumns()
        {
            try
            {
                await mergedCols(false, false);
            }
            catch { CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "Could not remove 'Merged' Columns."); }
        }

        /// <summary>
        /// Builds one statement per reference column (exactly ACCOUNTID or CONTACTID, or any name
        /// containing _ACCOUNTID or _CONTACTID) across all tables not starting with SV, and runs
        /// them as one slave batch. pAdd wins over pReset; with both false the columns are dropped.
        /// </summary>
        private static async Task mergedCols(bool pAdd, bool pReset)
        {
            if (mDatabaseTables == null)
            {
                mDatabaseTables = SdlCache.Tables;
            }

            StringBuilder SQLString = new StringBuilder();

            foreach (var T in mDatabaseTables)
            {
                if (T.Name.Trim().ToUpper().Substring(0, 2) != "SV")
                {
                    var tableColumns = await Tables.TableColumns(T.Name);
                    foreach (var column in tableColumns)
                    {
                        var colName = column.Name;
                        if (colName.Equals("ACCOUNTID") || colName.IndexOf("_ACCOUNTID") >= 0 || colName.Equals("CONTACTID") || colName.IndexOf("_CONTACTID") >= 0)
                        {
                            SQLString.Append(getMergeSQL(pAdd, pReset, T.Name, colName));
                        }
                    }
                }
            }

            await executeSlaveDBCommand(SQLString.ToString());
        }

        /// <summary>
        /// Example for table T and column CONTACTID: add gives ALTER TABLE T ADD Merged_CONTACTID
        /// BIT;, reset gives UPDATE T SET Merged_CONTACTID = &lt;false&gt;;, and drop gives ALTER
        /// TABLE T DROP COLUMN Merged_CONTACTID ;.
        /// </summary>
        private static string getMergeSQL(bool pAdd, bool pReset, string pTableName, string pColName)
        {
            if (pAdd)
            {
                return " ALTER TABLE " + pTableName + " ADD Merged_" + pColName + " BIT;";
            }

            if (pReset)
            {
                return " UPDATE " + pTableName + " SET Merged_" + pColName + " = " + SQLBoolean(false) + ";";
            }

            return " ALTER TABLE " + pTableName + " DROP COLUMN Merged_" + pColName + " ; ";
        }

        /// <summary>
        /// Copies missing lookup rows to the shared database and caches slave-to-master pairs, one
        /// table after another. Profile classes must come before profile instances, because
        /// createNewMasterProfileInstance reads mProfileClasses to correct the class of each
        /// inserted instance.
        /// </summary>
        private static async Task getSecondaryTablesData()
        {
            await getTitleInfo();
            await getContactTextsInfo();
            await getCCTypesInfo();
            await getRelationshipTypesInfo();
            await getLanguagesInfo();
            await getBankAccountTypesInfo();
            await getEthnicitiesInfo();
            await getReligionsInfo();
            await getStatusesInfo();
            await getCountriesInfo();
            await getProfileClassesInfo();
            await getProfileInstancesInfo();
        }

        /// <summary>
        /// Each get...Info method follows one pattern. First it inserts every local row with an ID
        /// of 1000 or more whose Name is absent among the shared rows of 1000 or more. Then it
        /// builds the pair list. Because the list is built after the inserts, newly copied rows are
        /// paired too.
        /// </summary>
        private static async Task getTitleInfo()
        {
            var nonExistingTitles = await getNonExistingData("SdlTitles", "TitleID");
            if (nonExistingTitles != null && nonExistingTitles.Count > 0)
            {
                foreach (var id in nonExistingTitles)
                {
                    await createNewMasterTitle(id);
                }
            }

            // Replaces the previous run's list entirely.
            mTitles = await getExistingTitles();
        }

        /// <summary>
        /// Builds the same query that getNonExistingData builds for SdlTitles and TitleID.
        /// </summary>
        private static async Task<List<int>> getNonExistingTitles()
        {
            var nonExistingTitles = new List<int>();

            string SQLstr = "SELECT ST.TitleID FROM SdlTitles ST WITH (NOLOCK) WHERE ST.TitleID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SdlTitles") +
                            " MT WITH (NOLOCK) WHERE MT.TitleID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingTitles.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingTitles;
        }

        /// <summary>
        /// Joins local and shared titles on Name, both limited to IDs of 1000 or more. Column 1,
        /// the name, is selected but not read. A name found more than once in the shared table
        /// gives several pairs for the same slave ID.
        /// </summary>
        private static async Task<List<KeyValuePair<int, int>>> getExistingTitles()
        {
            var existingTitles = new List<KeyValuePair<int, int>>();

            string SQLstr = "SELECT ST.TitleID AS SlaveTitleID,MT.Name,MT.TitleID AS MasterTitleID FROM SdlTitles ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SdlTitles") + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE (MT.TitleID >= 1000 AND ST.TitleID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    // Columns 0 and 2 hold the local and the shared ID.
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingTitles.Add(tableRelation);
                }
            }

            return existingTitles;
        }

        /// <summary>
        /// Inserts one local title under a new shared TitleID and returns that ID, or -1 when the
        /// insert string is empty.
        /// </summary>
        private static async Task<int> createNewMasterTitle(int pSlaveTitleID)
        {
            var masterSQLInsertString = await getTableInsertString("SdlTitles", "TitleID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }

            // The local title ID finishes the WHERE clause of the copying SELECT.
            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveTitleID.ToString());
        }

        /// <summary>
        /// Handles both contact text tables in turn; the flag passed to each helper picks
        /// SdlContactText1s with ContactText1ID or SdlContactText2s with ContactText2ID.
        /// </summary>
        private static async Task getContactTextsInfo()
        {
            var nonExistingContactText1s = await getNonExistingContactTexts(true);
            if (nonExistingContactText1s != null && nonExistingContactText1s.Count > 0)
            {
                foreach (var id in nonExistingContactText1s)
                {
                    await createNewMasterContactTexts(true, id);
                }
            }

            mContactText1s = await getExistingContactTexts(true);

            var nonExistingContactText2s = await getNonExistingContactTexts(false);
            if (nonExistingContactText2s != null && nonExistingContactText2s.Count > 0)
            {
                foreach (var id in nonExistingContactText2s)
                {
                    await createNewMasterContactTexts(false, id);
                }
            }

            mContactText2s = await getExistingContactTexts(false);
        }

        /// <summary>
        /// Same query as getNonExistingData, with the table and key chosen by pContactText1s. The $
        /// prefix has no effect because the string has no placeholders.
        /// </summary>
        private static async Task<List<int>> getNonExistingContactTexts(bool pContactText1s)
        {
            var nonExistingContactTexts = new List<int>();
            string tableName = pContactText1s ? "SdlContactText1s" : "SdlContactText2s";
            string tableKey = pContactText1s ? "ContactText1ID" : "ContactText2ID";

            string SQLstr = $"SELECT ST." + tableKey + " FROM " + tableName + " ST WITH (NOLOCK) WHERE ST." + tableKey +
                            " >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " + SdlCache.GetSharedTableName(tableName) +
                            " MT WITH (NOLOCK) WHERE MT." + tableKey + " >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingContactTexts.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingContactTexts;
        }

        /// <summary>
        /// The key is the local ID and the value the shared ID, from the same Name join used for
        /// titles.
        /// </summary>
        private static async Task<List<KeyValuePair<int, int>>> getExistingContactTexts(bool pContactText1s)
        {
            var existingContactTexts = new List<KeyValuePair<int, int>>();

            string tableName = pContactText1s ? "SdlContactText1s" : "SdlContactText2s";
            string tableKey = pContactText1s ? "ContactText1ID" : "ContactText2ID";

            string SQLstr = "SELECT ST." + tableKey + ",MT.Name,MT." + tableKey + " FROM " + tableName + " ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName(tableName) + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE(MT." + tableKey + 
                            " >= 1000 AND ST." + tableKey + " >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingContactTexts.Add(tableRelation);
                }
            }

            return existingContactTexts;
        }

        /// <summary>
        /// Inserts one contact text row into the selected shared table and returns its new ID, or
        /// -1.
        /// </summary>
        private static async Task<int> createNewMasterContactTexts(bool pContactText1s, int pSlaveContactTextID)
        {
            var masterSQLInsertString = await getTableInsertString(pContactText1s ? "SdlContactText1s" : "SdlContactText2s",
                                                                   pContactText1s ? "ContactText1ID" : "ContactText2ID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }

            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveContactTextID.ToString());
        }

        /// <summary>
        /// Card types follow the same copy-then-pair steps; their pairs also translate CCardTypeID
        /// on new accounts.
        /// </summary>
        private static async Task getCCTypesInfo()
        {
            var nonExistingCCTypes = await getNonExistingData("SdlCCardTypes", "CCardTypeID");
            if (nonExistingCCTypes != null && nonExistingCCTypes.Count > 0)
            {
                foreach (var id in nonExistingCCTypes)
                {
                    await createNewMasterCCType(id);
                }
            }

            mCCTypes = await getExistingCCTypes();
        }

        /// <summary>
        /// Same query as getNonExistingData for SdlCCardTypes, except that the shared subquery has
        /// no NOLOCK hint.
        /// </summary>
        private static async Task<List<int>> getNonExistingCCTypes()
        {
            var nonExistingCCTypes = new List<int>();

            string SQLstr = "SELECT ST.CCardTypeID FROM SdlCCardTypes ST WITH (NOLOCK) WHERE ST.CCardTypeID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SdlCCardTypes") + " MT WHERE MT.CCardTypeID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingCCTypes.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingCCTypes;
        }

        /// <summary>
        /// Pairs local and shared card types by Name for IDs of 1000 or more.
        /// </summary>
        private static async Task<List<KeyValuePair<int, int>>> getExistingCCTypes()
        {
            var existingCCTypes = new List<KeyValuePair<int, int>>();

            string SQLstr = "SELECT ST.CCardTypeID,MT.Name,MT.CCardTypeID FROM SdlCCardTypes ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SdlCCardTypes") + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE(MT.CCardTypeID >= 1000 AND ST.CCardTypeID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingCCTypes.Add(tableRelation);
                }
            }

            return existingCCTypes;
        }

        /// <summary>
        /// Returns the new shared CCardTypeID from the OUTPUT clause, or -1.
        /// </summary>
        private static async Task<int> createNewMasterCCType(int pSlaveCCTypeID)
        {
            var masterSQLInsertString = await getTableInsertString("SdlCCardTypes", "CCardTypeID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }


            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveCCTypeID.ToString());
        }

        /// <summary>
        /// Relationship types: copy the missing rows, then cache the pairs that
        /// updateMasterContactLinkIDs reads.
        /// </summary>
        private static async Task getRelationshipTypesInfo()
        {
            var nonExistingRelationshipTypes = await getNonExistingData("SdlRelationshipTypes", "RelationshipTypeID");
            if (nonExistingRelationshipTypes != null && nonExistingRelationshipTypes.Count > 0)
            {
                foreach (var id in nonExistingRelationshipTypes)
                {
                    await createNewMasterRelationshipType(id);
                }
            }

            mRelationshipTypes = await getExistingRelationshipTypes();
        }

        /// <summary>
        /// Same query that getNonExistingData builds for this table and key.
        /// </summary>
        private static async Task<List<int>> getNonExistingRelationshipTypes()
        {
            var nonExistingRelationshipTypes = new List<int>();

            string SQLstr = "SELECT ST.RelationshipTypeID FROM SdlRelationshipTypes ST WITH (NOLOCK) WHERE ST.RelationshipTypeID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SdlRelationshipTypes") + " MT WITH (NOLOCK) WHERE MT.RelationshipTypeID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingRelationshipTypes.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingRelationshipTypes;
        }

        /// <summary>
        /// Pairs local and shared relationship types by Name for IDs of 1000 or more.
        /// </summary>
        private static async Task<List<KeyValuePair<int, int>>> getExistingRelationshipTypes()
        {
            var existingRelationshipTypes = new List<KeyValuePair<int, int>>();

            string SQLstr = "SELECT ST.RelationshipTypeID,MT.Name,MT.RelationshipTypeID FROM SdlRelationshipTypes ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SdlRelationshipTypes") + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE (MT.RelationshipTypeID >= 1000 AND ST.RelationshipTypeID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingRelationshipTypes.Add(tableRelation);
                }
            }

            return existingRelationshipTypes;
        }

        /// <summary>
        /// Returns the shared ID from executeMasterInsertSQL, or -1.
        /// </summary>
        private static async Task<int> createNewMasterRelationshipType(int pSlaveRelationshipTypeID)
        {
            var masterSQLInsertString = await getTableInsertString("SdlRelationshipTypes", "RelationshipTypeID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }


            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveRelationshipTypeID.ToString());
        }

        /// <summary>
        /// Languages use the same copy-then-pair steps.
        /// </summary>
        private static async Task getLanguagesInfo()
        {
            var nonExistingLanguages = await getNonExistingData("SdlLanguages", "LanguageID");
            if (nonExistingLanguages != null && nonExistingLanguages.Count > 0)
            {
                foreach (var id in nonExistingLanguages)
                {
                    await createNewMasterLanguage(id);
                }
            }

            mLanguages = await getExistingLanguages();
        }

        private static async Task<List<int>> getNonExistingLanguages()
        {
            var nonExistingLanguages = new List<int>();

            string SQLstr = "SELECT ST.LanguageID FROM SdlLanguages ST WITH (NOLOCK) WHERE ST.LanguageID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SdlLanguages") + " MT WITH (NOLOCK) WHERE MT.LanguageID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingLanguages.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingLanguages;
        }

        /// <summary>
        /// Pairs local and shared languages by Name; columns 0 and 2 are read.
        /// </summary>
        private static async Task<List<KeyValuePair<int, int>>> getExistingLanguages()
        {
            var existingLanguages = new List<KeyValuePair<int, int>>();

            string SQLstr = "SELECT ST.LanguageID,MT.Name,MT.LanguageID FROM SdlLanguages ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SdlLanguages") + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE (MT.LanguageID >= 1000 AND ST.LanguageID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingLanguages.Add(tableRelation);
                }
            }

            return existingLanguages;
        }

        private static async Task<int> createNewMasterLanguage(int pSlaveLanguageID)
        {
            var masterSQLInsertString = await getTableInsertString("SdlLanguages", "LanguageID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }

            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveLanguageID.ToString());
        }

        /// <summary>
        /// Bank account types are used by both the contact and the account translation.
        /// </summary>
        private static async Task getBankAccountTypesInfo()
        {
            var nonExistingBankAccounts = await getNonExistingData("SdlBankAccountTypes", "BankAccountTypeID");
            if (nonExistingBankAccounts != null && nonExistingBankAccounts.Count > 0)
            {
                foreach (var id in nonExistingBankAccounts)
                {
                    await createNewMasterBankAccountType(id);
                }
            }

            mBankAccountTypes = await getExistingBankAccountTypes();
        }

        private static async Task<List<int>> getNonExistingBankAccountTypes()
        {
            var nonExistingBankAccountTypes = new List<int>();

            string SQLstr = "SELECT ST.BankAccountTypeID FROM SdlBankAccountTypes ST WITH (NOLOCK) WHERE ST.BankAccountTypeID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SdlBankAccountTypes") + " MT WITH (NOLOCK) WHERE MT.BankAccountTypeID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingBankAccountTypes.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingBankAccountTypes;
        }

        private static async Task<List<KeyValuePair<int, int>>> getExistingBankAccountTypes()
        {
            var existingBankAccountTypes = new List<KeyValuePair<int, int>>();

            // The shared side of this join has no NOLOCK hint, unlike most joins here.
            string SQLstr = "SELECT ST.BankAccountTypeID,MT.Name,MT.BankAccountTypeID FROM SdlBankAccountTypes ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SdlBankAccountTypes") + " MT ON ST.Name = MT.Name WHERE (MT.BankAccountTypeID >= 1000 AND ST.BankAccountTypeID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingBankAccountTypes.Add(tableRelation);
                }
            }

            return existingBankAccountTypes;
        }

        private static async Task<int> createNewMasterBankAccountType(int pSlaveBankAccountTypeID)
        {
            var masterSQLInsertString = await getTableInsertString("SdlBankAccountTypes", "BankAccountTypeID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }

            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveBankAccountTypeID.ToString());
        }

        /// <summary>
        /// Ethnicities: the same copy-then-pair steps.
        /// </summary>
        private static async Task getEthnicitiesInfo()
        {
            var nonExistingEthnicities = await getNonExistingData("SdlEthnicities", "EthnicityID");
            if (nonExistingEthnicities != null && nonExistingEthnicities.Count > 0)
            {
                foreach (var id in nonExistingEthnicities)
                {
                    await createNewMasterEthnicitie(id);
                }
            }

            mEthnicities = await getExistingEthnicities();
        }

        private static async Task<List<int>> getNonExistingEthnicities()
        {
            var nonExistingEthnicities = new List<int>();

            string SQLstr = "SELECT ST.EthnicityID FROM SdlEthnicities ST WITH (NOLOCK) WHERE ST.EthnicityID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SdlEthnicities") + " MT WITH (NOLOCK) WHERE MT.EthnicityID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingEthnicities.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingEthnicities;
        }

        private static async Task<List<KeyValuePair<int, int>>> getExistingEthnicities()
        {
            var existingEthnicities = new List<KeyValuePair<int, int>>();

            string SQLstr = "SELECT ST.EthnicityID,MT.Name,MT.EthnicityID FROM SdlEthnicities ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SdlEthnicities") + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE (MT.EthnicityID >= 1000 AND ST.EthnicityID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingEthnicities.Add(tableRelation);
                }
            }

            return existingEthnicities;
        }

        /// <summary>
        /// Returns the new shared EthnicityID, or -1.
        /// </summary>
        private static async Task<int> createNewMasterEthnicitie(int pSlaveEthnicitieID)
        {
            var masterSQLInsertString = await getTableInsertString("SdlEthnicities", "EthnicityID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }

            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveEthnicitieID.ToString());
        }

        /// <summary>
        /// Religions: the same copy-then-pair steps.
        /// </summary>
        private static async Task getReligionsInfo()
        {
            var nonExistingReligions = await getNonExistingData("SdlReligions", "ReligionID");
            if (nonExistingReligions != null && nonExistingReligions.Count > 0)
            {
                foreach (var id in nonExistingReligions)
                {
                    await createNewMasterReligion(id);
                }
            }

            mReligions = await getExistingReligions();
        }

        private static async Task<List<int>> getNonExistingReligions()
        {
            var nonExistingReligions = new List<int>();

            string SQLstr = "SELECT ST.ReligionID FROM SdlReligions ST WITH (NOLOCK) WHERE ST.ReligionID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SdlReligions") + " MT WITH (NOLOCK) WHERE MT.ReligionID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingReligions.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingReligions;
        }

        private static async Task<List<KeyValuePair<int, int>>> getExistingReligions()
        {
            var existingReligions = new List<KeyValuePair<int, int>>();

            string SQLstr = "SELECT ST.ReligionID,MT.Name,MT.ReligionID FROM SdlReligions ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SdlReligions") + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE (MT.ReligionID >= 1000 AND ST.ReligionID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingReligions.Add(tableRelation);
                }
            }

            return existingReligions;
        }

        private static async Task<int> createNewMasterReligion(int pSlaveReligionID)
        {
            var masterSQLInsertString = await getTableInsertString("SdlReligions", "ReligionID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }

            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveReligionID.ToString());
        }

        /// <summary>
        /// Statuses come from SlStatus rather than an Sdl table but are handled the same way.
        /// </summary>
        private static async Task getStatusesInfo()
        {
            var nonExistingStatuses = await getNonExistingData("SlStatus", "StatusID");
            if (nonExistingStatuses != null && nonExistingStatuses.Count > 0)
            {
                foreach (var id in nonExistingStatuses)
                {
                    await createNewMasterStatus(id);
                }
            }

            mStatuses = await getExistingStatuses();
        }

        private static async Task<List<int>> getNonExistingStatuses()
        {
            var nonExistingStatuses = new List<int>();

            string SQLstr = "SELECT ST.StatusID FROM SlStatus ST WITH (NOLOCK) WHERE ST.StatusID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SlStatus") + " MT WITH (NOLOCK) WHERE MT.StatusID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingStatuses.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingStatuses;
        }

        private static async Task<List<KeyValuePair<int, int>>> getExistingStatuses()
        {
            var existingStatus = new List<KeyValuePair<int, int>>();

            string SQLstr = "SELECT ST.StatusID,MT.Name,MT.StatusID FROM SlStatus ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SlStatus") + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE (MT.StatusID >= 1000 AND ST.StatusID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingStatus.Add(tableRelation);
                }
            }

            return existingStatus;
        }

        private static async Task<int> createNewMasterStatus(int pSlaveStatusID)
        {
            var masterSQLInsertString = await getTableInsertString("SlStatus", "StatusID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }


            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveStatusID.ToString());
        }

        /// <summary>
        /// Countries: the pairs translate CountryID for both new contacts and new accounts.
        /// </summary>
        private static async Task getCountriesInfo()
        {
            var nonExistingCountries = await getNonExistingData("SlCountries", "CountryID");
            if (nonExistingCountries != null && nonExistingCountries.Count > 0)
            {
                foreach (var id in nonExistingCountries)
                {
                    await createNewMasterCountry(id);
                }
            }

            mCountries = await getExistingCountries();
        }

        private static async Task<List<int>> getNonExistingCountries()
        {
            var nonExistingCountries = new List<int>();

            string SQLstr = "SELECT ST.CountryID FROM SlCountries ST WITH (NOLOCK) WHERE ST.CountryID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SlCountries") + " MT WITH (NOLOCK) WHERE MT.CountryID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingCountries.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingCountries;
        }

        private static async Task<List<KeyValuePair<int, int>>> getExistingCountries()
        {
            var existingCountries = new List<KeyValuePair<int, int>>();

            string SQLstr = "SELECT ST.CountryID,MT.Name,MT.CountryID FROM SlCountries ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SlCountries") + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE (MT.CountryID >= 1000 AND ST.CountryID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingCountries.Add(tableRelation);
                }
            }

            return existingCountries;
        }

        private static async Task<int> createNewMasterCountry(int pSlaveCountryID)
        {
            var masterSQLInsertString = await getTableInsertString("SlCountries", "CountryID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }
           
            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveCountryID.ToString());
        }

        /// <summary>
        /// Profile classes are copied and paired before instances, so their pairs are ready when
        /// instances are inserted.
        /// </summary>
        private static async Task getProfileClassesInfo()
        {
            var nonExistingProfileClasses = await getNonExistingData("SdlProfileClasses", "ProfileClassID");
            if (nonExistingProfileClasses != null && nonExistingProfileClasses.Count > 0)
            {
                foreach (var id in nonExistingProfileClasses)
                {
                    await createNewMasterProfileClass(id);
                }
            }

            mProfileClasses = await getExistingProfileClasses();
        }

        private static async Task<List<int>> getNonExistingProfileClasses()
        {
            var nonExistingProfileClasses = new List<int>();

            string SQLstr = "SELECT ST.ProfileClassID FROM SdlProfileClasses ST WITH (NOLOCK) WHERE ST.ProfileClassID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SdlProfileClasses")+ " MT WITH (NOLOCK) WHERE MT.ProfileClassID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingProfileClasses.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingProfileClasses;
        }

        private static async Task<List<KeyValuePair<int, int>>> getExistingProfileClasses()
        {
            var existingProfileClasses = new List<KeyValuePair<int, int>>();

            string SQLstr = "SELECT ST.ProfileClassID,MT.Name,MT.ProfileClassID FROM SdlProfileClasses ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SdlProfileClasses") + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE (MT.ProfileClassID >= 1000 AND ST.ProfileClassID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingProfileClasses.Add(tableRelation);
                }
            }

            return existingProfileClasses;
        }

        private static async Task<int> createNewMasterProfileClass(int pSlaveProfileClassID)
        {
            var masterSQLInsertString = await getTableInsertString("SdlProfileClasses", "ProfileClassID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }


            return await executeMasterInsertSQL(masterSQLInsertString + pSlaveProfileClassID.ToString());
        }

        /// <summary>
        /// Profile instances are copied with their class IDs corrected; the resulting pairs decide
        /// which contact profile links updateMasterContactLinkIDs copies.
        /// </summary>
        private static async Task getProfileInstancesInfo()
        {
            var nonExistingProfileInstances = await getNonExistingData("SdlProfileInstances", "ProfileInstanceID");
            if (nonExistingProfileInstances != null && nonExistingProfileInstances.Count > 0)
            {
                foreach (var id in nonExistingProfileInstances)
                {
                    await createNewMasterProfileInstance(id);
                }
            }

            mProfileInstances = await getExistingProfileInstances();
        }

        private static async Task<List<int>> getNonExistingProfileInstances()
        {
            var nonExistingProfileInstances = new List<int>();

            string SQLstr = "SELECT ST.ProfileInstanceID FROM SdlProfileInstances ST WITH (NOLOCK) WHERE ST.ProfileInstanceID >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " +
                            SdlCache.GetSharedTableName("SdlProfileInstances") + " MT WITH (NOLOCK) WHERE MT.ProfileInstanceID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingProfileInstances.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingProfileInstances;
        }

        private static async Task<List<KeyValuePair<int, int>>> getExistingProfileInstances()
        {
            var existingProfileInstances = new List<KeyValuePair<int, int>>();

            string SQLstr = "SELECT ST.ProfileInstanceID,MT.Name,MT.ProfileInstanceID FROM SdlProfileInstances ST WITH (NOLOCK) INNER JOIN " +
                            SdlCache.GetSharedTableName("SdlProfileInstances") + " MT WITH (NOLOCK) ON ST.Name = MT.Name WHERE (MT.ProfileInstanceID >= 1000 AND ST.ProfileInstanceID >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    int slaveID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0);
                    int masterID = await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 2);

                    KeyValuePair<int, int> tableRelation = new KeyValuePair<int, int>(slaveID, masterID);

                    existingProfileInstances.Add(tableRelation);
                }
            }

            return existingProfileInstances;
        }

        /// <summary>
        /// Inserts one local profile instance into the shared table and returns its new ID, or -1.
        /// The INSERT copies the local ProfileClassID, so when mProfileClasses maps that class to a
        /// different shared ID, the new row is updated. Example: local class 1002 paired with
        /// shared 1007 issues UPDATE SdlProfileInstances SET ProfileClassID=1007 WHERE
        /// ProfileInstanceID=&lt;new ID&gt;.
        /// </summary>
        private static async Task<int> createNewMasterProfileInstance(int pSlaveProfileInstanceID)
        {
            var masterSQLInsertString = await getTableInsertString("SdlProfileInstances", "ProfileInstanceID");

            if (string.IsNullOrEmpty(masterSQLInsertString))
            {
                return -1;
            }
            masterSQLInsertString = masterSQLInsertString + pSlaveProfileInstanceID.ToString();
            int insertedID = -1;
            //sort out classid mismatches
            int profileClassID = -1;
            // getTableInsertString adds inserted.ProfileClassID to the OUTPUT for this table only,
            // so column 1 of the row is the copied class ID.
            mMasterSQLCon.CreateCommand(masterSQLInsertString);
            using (var MasterSQLdta = await mMasterSQLCon.ExecuteReader())
            {
                if (await MasterSQLdta.ReadAsync())
                {
                    insertedID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 0);
                    profileClassID = await mMasterSQLCon.SQLGetId(MasterSQLdta, 1);
                }
            }

            // Fix class ID mismatch if any
            if (profileClassID > -1 && insertedID > -1 && mProfileClasses != null)
            {
                // Stops at the first pair for the class; equal IDs need no update.
                foreach (var cla in mProfileClasses)
                {
                    if (cla.Key == profileClassID)
                    {
                        if (cla.Key != cla.Value)
                        {
                            // This UPDATE names the table without the shared prefix and runs on
                            // the master connection.
                            string SQLstr = @"UPDATE SdlProfileInstances SET ProfileClassID=" + cla.Value + @" WHERE ProfileInstanceID=" + insertedID;

                            mMasterSQLCon.CreateCommand(SQLstr);
                            await mMasterSQLCon.ExecuteNonQuery();
                        }
                        break;
                    }
                }
            }

            return insertedID;
        }

        /// <summary>
        /// Helper behind every get...Info method. It returns the local IDs of rows whose key is
        /// 1000 or more and whose Name is absent among the shared rows with key 1000 or more.
        /// Example: local rows (1001, Gold) and (1002, Silver) against shared (1005, Gold) return
        /// [1002].
        /// </summary>
        private static async Task<List<int>> getNonExistingData(string pTableName, string pFieldName)
        {
            var nonExistingData = new List<int>();

            string SQLstr = "SELECT ST." + pFieldName + " FROM " + pTableName + " ST WITH (NOLOCK) WHERE ST." + pFieldName +
                            " >= 1000 AND ST.Name NOT IN (SELECT MT.Name FROM " + SdlCache.GetSharedTableName(pTableName) + 
                            " MT WITH (NOLOCK) WHERE MT." + pFieldName + " >= 1000)";

            mSlaveSQLCon.CreateCommand(SQLstr);
            using (var SlaveSQLdta = await mSlaveSQLCon.ExecuteReader())
            {
                while (await SlaveSQLdta.ReadAsync())
                {
                    nonExistingData.Add(await mSlaveSQLCon.SQLGetId(SlaveSQLdta, 0));
                }
            }

            return nonExistingData;
        }

        /// <summary>
        /// Builds INSERT INTO &lt;shared table&gt; (&lt;key&gt;,&lt;columns&gt;) OUTPUT
        /// inserted.&lt;key&gt; SELECT &lt;new ID&gt;,&lt;columns&gt; FROM &lt;local
        /// db&gt;.dbo.&lt;table&gt; WITH (NOLOCK) WHERE ...&lt;key&gt;= ; the caller appends the
        /// local ID. Columns come from the table whose name exactly equals pTableName, excluding
        /// the key, names containing _&lt;key&gt; and duplicates. Example for SdlTitles with
        /// TitleID and Name, next ID 1005 and local ID 1002: (TitleID,Name) ... SELECT 1005,Name
        /// ... TitleID= 1002.
        /// </summary>
        private static async Task<string> getTableInsertString(string pTableName,string pFieldName)
        {
            if (mDatabaseTables == null)
            {
                mDatabaseTables = SdlCache.Tables;
            }
            StringBuilder SQLInsertString = new StringBuilder();
            StringBuilder SQLTableFields = new StringBuilder();


            foreach (var T in mDatabaseTables)
            {
                if (T.Name == pTableName)
                {
                    var tableColumns = await Tables.TableColumns(T.Name);
                    foreach (var column in tableColumns)
                    {
                        var colName = column.Name;
                        if (!colName.Equals(pFieldName) && colName.IndexOf("_" + pFieldName) < 0
                            && SQLTableFields.ToString().Contains(colName + ",") == false
                            && SQLTableFields.ToString().Contains("," + colName) == false
                            && SQLTableFields.ToString().Contains("," + colName + ",") == false
                            && T.Name == pTableName)
                        {
                            SQLTableFields.Append("," + colName);
                        }
                    }
                }
            }

            // One sequence value is reserved for each string built, which means one per row
            // copied.
            int ID = await SdlSequence.GetNextValue(pTableName);

            SQLInsertString.Append("INSERT INTO " + SdlCache.GetSharedTableName(pTableName) + " (");
            SQLInsertString.Append(pFieldName + SQLTableFields.ToString());
            SQLInsertString.Append(") OUTPUT inserted." + pFieldName );

            if (pTableName == "SdlProfileInstances" )
            {
                SQLInsertString.Append(",inserted.ProfileClassID");
            }
            SQLInsertString.Append(" SELECT " + ID.ToString() + SQLTableFields.ToString() + " FROM " + DBUtils.DatabaseName() + ".dbo." + pTableName 
                                   + " WITH (NOLOCK) WHERE " + DBUtils.DatabaseName() + ".dbo." + pTableName +"." + pFieldName + "= ");
            
            return SQLInsertString.ToString();
        }

        /// <summary>
        /// Runs a built INSERT on the master connection and returns the first column of the OUTPUT
        /// row, which is the new key. The cast expects that column to come back as an int. An empty
        /// string returns -1 without running anything.
        /// </summary>
        private static async Task<int> executeMasterInsertSQL(string pMasterSQLInsertString)
        {
            int returnID = -1;

            if (string.IsNullOrEmpty(pMasterSQLInsertString))
            {
                return returnID;
            }

            mMasterSQLCon.CreateCommand(pMasterSQLInsertString);
            returnID = (int)await mMasterSQLCon.ExecuteScalar();

            return returnID;
        }
    }
}
