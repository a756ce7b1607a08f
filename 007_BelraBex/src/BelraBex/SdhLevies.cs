/*
 * Reads and writes levy records in SdlLevies, plus their links to rate names (SxRateNameLevy) and
 * to taxes (SxLevyTax). The load methods turn each reader row into a LevyInfo, reading null text
 * columns as empty strings. Save inserts or updates one levy and then reloads the full list into
 * SdlCache.Levies. The lookup methods under Information scan that cache by ID, and GetLevies also
 * uses it to fill in levy details. SaveLevyAndTaxInfo runs Save, PutTaxes and an activity log
 * entry in that order. The Put methods replace a levy's or rate name's link rows by deleting them
 * and reinserting them inside one transaction.
 */
using Ionic.Zip;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Infrastructure.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data.Common;
using System.Data;
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Linq;
using Twilio.TwiML;
using Twilio;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;

namespace BelraBex
{
    public class SdhLevies
    {
        #region Load/Save

        /// <summary>
        /// Returns every levy ordered by LevyID. pCheckTransExist decides whether column 8 is
        /// worked out per levy from SdTransactions or fixed to 'FALSE'. Either way column 8 arrives
        /// as text, so the mapping loop can read it the same way.
        /// </summary>
        public static async Task<List<LevyInfo>> LoadAll(bool pCheckTransExist = false)
        {
            List<LevyInfo> levies = new List<LevyInfo>();
            try
            {
                string SQL = "SELECT  LevyID,VenueID,Name,Description,Amount,AmountType,AccomOnly,IsActive";

                if (pCheckTransExist == false)
                {
                    // The constant column keeps the select list the same width as the EXISTS
                    // version, so every ordinal after index 8 still lines up.
                    SQL += ",(SELECT 'FALSE')";
                }
                else
                {
                    // Runs an EXISTS probe against SdTransactions for each levy row, so this cost
                    // is paid only when the caller asks for it.
                    SQL += ",CASE WHEN EXISTS (SELECT 1 FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.LevyID=SdlLevies.LevyID) THEN 'TRUE' ELSE 'FALSE' END AS TransExist";
                }

                SQL += ",ESDTaxCategoryCode,ESDMeasureUnit,ESDCategoryCode,ESDGoodsCode,ESDName";
                SQL += " FROM SdlLevies WITH (NOLOCK) ORDER BY LevyID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            LevyInfo aLevy = new LevyInfo();
                            // Ordinals follow the select list exactly. Name, Amount, AmountType,
                            // AccomOnly and IsActive are read with no null check, so those columns
                            // must hold values. The optional text columns below map null to an
                            // empty string.
                            aLevy.mLevyID = SQLdta.GetInt32(0);
                            aLevy.mVenueID = SQLdta.GetInt32(1);
                            aLevy.mName = SQLdta.GetString(2).Trim();
                            aLevy.mDescription = await SQLdta.IsDBNullAsync(3) ? "" : SQLdta.GetString(3).Trim();
                            aLevy.mAmount = SQLdta.GetDouble(4);
                            // AmountType is read as a single byte and then cast to
                            // LevyAmountTypes. A C# enum cast does not check the value, so an
                            // unknown byte becomes an unnamed enum value.
                            byte amountType = SQLdta.GetByte(5);
                            aLevy.mAmountType = (LevyAmountTypes)amountType;
                            aLevy.mAccomOnly = SQLdta.GetBoolean(6);
                            aLevy.mIsActive = SQLdta.GetBoolean(7);
                            // Column 8 holds the text 'TRUE' or 'FALSE'. Convert.ToBoolean parses
                            // either one regardless of case after trimming.
                            aLevy.mTransExist = Convert.ToBoolean(SQLdta.GetString(8).Trim());
                            aLevy.mESDTaxCategoryCode = await SQLdta.IsDBNullAsync(9) ? "" : SQLdta.GetString(9).Trim();
                            aLevy.ESDMeasureUnit = await SQLdta.IsDBNullAsync(10) ? "" : SQLdta.GetString(10).Trim();
                            aLevy.ESDCategoryCode = await SQLdta.IsDBNullAsync(11) ? "" : SQLdta.GetString(11).Trim();
                            aLevy.ESDGoodsCode = await SQLdta.IsDBNullAsync(12) ? "" : SQLdta.GetString(12).Trim();
                            aLevy.ESDName = await SQLdta.IsDBNullAsync(13) ? "" : SQLdta.GetString(13).Trim();
                            levies.Add(aLevy);
                        }
                    }
                }
                return levies;
            }
            catch (Exception ex)
            {
                // Any reader or mapping failure is rethrown with the original exception kept as
                // the inner exception.
                throw new Exception("Could not load all the Levies", ex);
            }
        }

        /// <summary>
        /// Loads all levies that are active
        /// OR have been used on any transaction
        /// </summary>
        /// <returns></returns>
        public static async Task<List<LevyInfo>> LoadAllForGLCodes()
        {
            List<LevyInfo> levies = new List<LevyInfo>();
            try
            {
                // Column 8 is fixed to 'TRUE' here, so every returned levy has mTransExist set to
                // true. That includes an active levy that no transaction has used yet. The WHERE
                // clause keeps levies that are active or that appear on at least one transaction.
                string SQL = "SELECT  LevyID,VenueID,Name,Description,Amount,AmountType,AccomOnly,IsActive,(SELECT 'TRUE')" +
                    ",ESDTaxCategoryCode,ESDMeasureUnit,ESDCategoryCode,ESDGoodsCode,ESDName FROM SdlLevies WITH (NOLOCK) WHERE IsActive=" +
                        DatabaseHandler.SQLBoolean(true) +
                        " OR EXISTS (SELECT 1 FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.LevyID=SdlLevies.LevyID)" +
                        " ORDER BY LevyID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The row mapping matches LoadAll, ordinal for ordinal.
                            LevyInfo aLevy = new LevyInfo();
                            aLevy.mLevyID = SQLdta.GetInt32(0);
                            aLevy.mVenueID = SQLdta.GetInt32(1);
                            aLevy.mName = SQLdta.GetString(2).Trim();
                            aLevy.mDescription = await SQLdta.IsDBNullAsync(3) ? "" : SQLdta.GetString(3).Trim();
                            aLevy.mAmount = SQLdta.GetDouble(4);
                            byte amountType = SQLdta.GetByte(5);
                            aLevy.mAmountType = (LevyAmountTypes)amountType;
                            aLevy.mAccomOnly = SQLdta.GetBoolean(6);
                            aLevy.mIsActive = SQLdta.GetBoolean(7);
                            aLevy.mTransExist = Convert.ToBoolean(SQLdta.GetString(8).Trim());
                            aLevy.mESDTaxCategoryCode = await SQLdta.IsDBNullAsync(9) ? "" : SQLdta.GetString(9).Trim();
                            aLevy.ESDMeasureUnit = await SQLdta.IsDBNullAsync(10) ? "" : SQLdta.GetString(10).Trim();
                            aLevy.ESDCategoryCode = await SQLdta.IsDBNullAsync(11) ? "" : SQLdta.GetString(11).Trim();
                            aLevy.ESDGoodsCode = await SQLdta.IsDBNullAsync(12) ? "" : SQLdta.GetString(12).Trim();
                            aLevy.ESDName = await SQLdta.IsDBNullAsync(13) ? "" : SQLdta.GetString(13).Trim();
                            levies.Add(aLevy);
                        }
                    }
                }
                return levies;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load all the Levies", ex);
            }
        }

        /// <summary>
        /// Saves the levy, then replaces its tax links from pTaxIDs, a JSON array of ints. For
        /// example, "[3,7]" leaves exactly two SxLevyTax rows for the levy. The JSON "null"
        /// deserializes to a null list, so PutTaxes only deletes the existing links. Taxes and the
        /// log entry are written only when Save reports that a row was affected. The returned ID is
        /// the one Save assigned, even when nothing was saved.
        /// </summary>
        public static async Task<int> SaveLevyAndTaxInfo(LevyInfo pLevyInfo, int pActiveUserID, string pTaxIDs) {
            LevyInfo newLevy = await Save(pLevyInfo);
            if (newLevy.Saved) {
                List<int> taxIDs = JsonConvert.DeserializeObject<List<int>>(pTaxIDs);
                await PutTaxes(newLevy.mLevyID, taxIDs);
                await SdlActivityLog.AddActivity("User updated levies settings on " + pLevyInfo.mName, ActivityCategory.Management, -1, pActiveUserID);
            }

            return newLevy.mLevyID;
        }

        /// <summary>
        /// Inserts when mLevyID is zero or negative, otherwise updates by ID. It changes and
        /// returns the same object it was given. Saved becomes true only when the command affects
        /// at least one row, so an update of an ID that no longer exists returns Saved = false.
        /// </summary>
        public static async Task<LevyInfo> Save(LevyInfo pLevyInfo)
        {
            pLevyInfo.Saved = false;
            string cmdTxt;
            if (pLevyInfo.mLevyID <= 0)
            {
                // A new levy is always tied to the active venue and forced active. Its ID comes
                // from the SdlLevies sequence before the INSERT runs, so the object keeps that ID
                // even if the INSERT then fails.
                pLevyInfo.mVenueID = SdlCache.ActiveVenue.VenueID;
                pLevyInfo.mIsActive = true;
                int NewLevyID = await SdlSequence.GetNextValue("SdlLevies");
                pLevyInfo.mLevyID = NewLevyID;
                cmdTxt = "INSERT INTO SdlLevies (" +
                "LevyID,VenueID,Name,Description,Amount,AmountType,AccomOnly,IsActive,ESDTaxCategoryCode,ESDMeasureUnit,ESDCategoryCode,ESDGoodsCode,ESDName)" +
                " VALUES (" + DBUtils.SQLSetIdStr(pLevyInfo.mLevyID) + "," + DBUtils.SQLSetIdStr(pLevyInfo.mVenueID) +
                "," + DBUtils.SQLString(pLevyInfo.mName, false) + "," + DBUtils.SQLString(pLevyInfo.mDescription, true) + "," + pLevyInfo.mAmount.ToString() +
                "," + ((int)pLevyInfo.mAmountType) + "," + DatabaseHandler.SQLBoolean(pLevyInfo.mAccomOnly) + "," +
                DatabaseHandler.SQLBoolean(pLevyInfo.mIsActive) + "," + DBUtils.SQLString(pLevyInfo.mESDTaxCategoryCode, true) + "," +
                DBUtils.SQLString(pLevyInfo.ESDMeasureUnit, true) + "," + DBUtils.SQLString(pLevyInfo.ESDCategoryCode, true) + "," +
                DBUtils.SQLString(pLevyInfo.ESDGoodsCode, true) + "," + DBUtils.SQLString(pLevyInfo.ESDName, true) + ")";
            }
            else
            {
                // The update writes back VenueID and IsActive from the object as given; it does
                // not apply the defaults used for inserts.
                cmdTxt = "UPDATE SdlLevies SET  VenueID=" + DBUtils.SQLSetIdStr(pLevyInfo.mVenueID) +
                    ",Name=" + DBUtils.SQLString(pLevyInfo.mName, false) + ",Description=" + DBUtils.SQLString(pLevyInfo.mDescription, true) +
                    ",Amount=" + pLevyInfo.mAmount.ToString() + ",AmountType=" + ((int)pLevyInfo.mAmountType) +
                    ",AccomOnly=" + DatabaseHandler.SQLBoolean(pLevyInfo.mAccomOnly) +
                    ",IsActive=" + DatabaseHandler.SQLBoolean(pLevyInfo.mIsActive) +
                    ",ESDTaxCategoryCode=" + DBUtils.SQLString(pLevyInfo.mESDTaxCategoryCode, true) + 
                    ",ESDMeasureUnit=" + DBUtils.SQLString(pLevyInfo.ESDMeasureUnit, true) +
                    ",ESDCategoryCode=" + DBUtils.SQLString(pLevyInfo.ESDCategoryCode, true) +
                    ",ESDGoodsCode=" + DBUtils.SQLString(pLevyInfo.ESDGoodsCode, true) +
                    ",ESDName=" + DBUtils.SQLString(pLevyInfo.ESDName, true) +
                    " WHERE LevyID=" + pLevyInfo.mLevyID;
            }

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cmdTxt);

                    int okay = await DB.ExecuteNonQuery();
                    pLevyInfo.Saved = okay > 0;
                }
                // Reloads the cache after every executed command, whether or not a row changed. It
                // passes false, so cached levies carry mTransExist = false.
                SdlCache.Levies = await LoadAll(false);
                return pLevyInfo;
            }
            catch (Exception ex)
            {
                // For a new levy, the message shows the ID that was just assigned from the
                // sequence.
                throw new Exception("Could not save LevyID=" + pLevyInfo.mLevyID.ToString(), ex);
            }
        }

        /// <summary>
        /// Returns every rate-name-to-levy link with no filter. Unlike the other loaders, it logs a
        /// failure and returns whatever rows were read before it, which may be an empty list.
        /// </summary>
        public static async Task<List<RateNameLevyInfo>> GetRateNameLevies()
        {
            List<RateNameLevyInfo> levies = new List<RateNameLevyInfo>();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQL = "SELECT LinkID, RateNameID, LevyID, LevyRateType FROM SxRateNameLevy WITH (NOLOCK)";
                    DB.CreateCommand(SQL);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            levies.Add(new RateNameLevyInfo() {
                                LinkID = await DB.SQLGetId(SQLdta, 0),
                                RateNameID = await DB.SQLGetId(SQLdta, 1),
                                LevyID = await DB.SQLGetId(SQLdta, 2),
                                LevyRateType = await DB.SQLGetId(SQLdta, 3)
                            });
                        }
                    }
                }
            }
            catch(Exception Ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex);
            }

            return levies;
        }

        /// <summary>
        /// Returns the active levies linked to a rate name, each filled with its cached details and
        /// its taxes. It returns null rather than an empty list both for a non-positive ID and when
        /// no rows match. A caller can pass its own DB and transaction so the reads join that
        /// transaction. The handler is disposed only when this method created it.
        /// </summary>
        public static async Task<List<RateLevyInfo>> GetLevies(int pRateNameID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pRateNameID <= 0)
            {
                return null;
            }

            bool doDispose = DB == null;
            if (doDispose)
            {
                DB = DatabaseHandler.GetDatabaseHandler();
            }

            try
            {
                string sql;
                List<RateLevyInfo> levyInfos;

                levyInfos = new List<RateLevyInfo>();
                sql = "SELECT LevyID, LevyRateType FROM SxRateNameLevy WITH (NOLOCK) WHERE RateNameID=" + pRateNameID.ToString() +
                    " AND LevyID in (" +
                        "SELECT LevyID FROM SdlLevies WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) +
                        ")";
                DB.CreateCommand(sql, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // At first each entry holds only the LevyID and rate type. The loop below
                        // replaces that with the cached levy when one is found.
                        levyInfos.Add(new RateLevyInfo() { mLevyInfo=new LevyInfo() { mLevyID=SQLdta.GetInt32(0) }, mLevyRateType = SQLdta.GetInt32(1) });
                    }
                }

                // levyInfos is never null at this point. When the cache is null, the entries keep
                // only their IDs and no taxes are loaded.
                if (levyInfos != null && SdlCache.Levies != null)
                {
                    for (int xx = 0; xx < levyInfos.Count; xx++)
                    {
                        RateLevyInfo levyInfoTmp = levyInfos[xx];
                        // The cached levy replaces the ID-only entry only when the match has a
                        // positive mLevyID.
                        LevyInfo levy = (from L in SdlCache.Levies where L.mLevyID == levyInfos[xx].mLevyInfo.mLevyID select L).FirstOrDefault();
                        if (levy.mLevyID > 0)
                        {
                            levyInfoTmp.mLevyInfo = levy;
                        }

                        LevyInfo levyInfo = levyInfoTmp.mLevyInfo;
                        // Taxes are read through the same DB and transaction as the outer query,
                        // with one query per linked levy.
                        List<TaxInfo> taxes = await SdhTaxes.GetLevyTaxInfos(levyInfo.mLevyID, DB, pDBTran);
                        levyInfoTmp.mTaxes = taxes;

                        // Stores the updated entry back in its list slot.
                        levyInfos[xx] = levyInfoTmp;
                    }
                }

                return levyInfos.Count > 0 ? levyInfos : null;
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting the Levies used by RateNameID=" + pRateNameID.ToString(), ex);
            }
            finally
            {
                if (doDispose && DB != null)
                {
                    DB.Dispose();
                }
            }
        }

        /// <summary>
        /// Replaces every SxRateNameLevy row for the rate name. It deletes them all, then inserts
        /// one row per entry, each with a new LinkID from the sequence. A null list just clears the
        /// links. A non-positive ID returns false without touching the database.
        /// </summary>
        public static async Task<bool> PutLevies(int pRateNameID, List<RateLevyInfo> pLevyInfos)
        {
            bool okay = true;
            if (pRateNameID <= 0)
            {
                return false;
            }

            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();

            try
            {
                DB.CreateCommand("DELETE FROM SxRateNameLevy WHERE RateNameID=" + pRateNameID.ToString(), dbTran);
                await DB.ExecuteNonQuery();

                if (pLevyInfos != null)
                {
                    for (int xx = 0; xx < pLevyInfos.Count; xx++)
                    {
                        int linkID = await SdlSequence.GetNextValue("SxRateNameLevy");
                        string sql = "INSERT INTO SxRateNameLevy (LinkID, RateNameID, LevyID, LevyRateType) VALUES (@LinkID,@RateNameID,@LevyID,@LevyRateType)";
                        DB.CreateCommand(sql, dbTran);
                        DB.AddParameter("@LinkID", DbType.Int32, linkID, ParameterDirection.Input);
                        DB.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
                        DB.AddParameter("@LevyID", DbType.Int32, pLevyInfos[xx].mLevyInfo.mLevyID, ParameterDirection.Input);
                        DB.AddParameter("@LevyRateType", DbType.Int32, pLevyInfos[xx].mLevyRateType, ParameterDirection.Input);
                        // An insert that affects no rows sets the result to false, but the loop
                        // goes on and the transaction is still committed.
                        if (await DB.ExecuteNonQuery() < 1)
                        {
                            okay = false;
                        }
                    }
                }

                dbTran.Commit();
                return okay;
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the transaction is still bound to a connection.
                // An ADO.NET transaction that has already completed reports a null Connection.
                if (dbTran != null && dbTran.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Error updating Levies for RateName=" + pRateNameID.ToString(), ex);
            }
            finally
            {
                // Both the transaction and the handler are disposed whether the method commits,
                // rolls back or throws.
                if (dbTran != null)
                {
                    dbTran.Dispose();
                }
                if (DB != null)
                {
                    DB.Dispose();
                }
            }
        }

        /// <summary>
        /// Replaces every SxLevyTax row for the levy, using the same delete-then-insert pattern
        /// inside one transaction as PutLevies. A duplicate tax ID in the list is inserted as a
        /// separate row. A null list only deletes.
        /// </summary>
        public static async Task<bool> PutTaxes(int pLevyID, List<int> pTaxIDs) {
            bool okay = true;
            if (pLevyID <= 0) {
                return false;
            }

            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();

            try {
                DB.CreateCommand("DELETE FROM SxLevyTax WHERE LevyID=" + pLevyID.ToString(), dbTran);
                await DB.ExecuteNonQuery();

                if (pTaxIDs != null) {
                    for (int xx = 0; xx < pTaxIDs.Count; xx++) {
                        int linkID = await SdlSequence.GetNextValue("SxLevyTax");
                        // The INSERT has no column list, so it depends on the SxLevyTax columns
                        // being in the order LinkID, LevyID, TaxID.
                        string sql = "INSERT INTO SxLevyTax VALUES (@LinkID,@LevyID,@TaxID)";
                        DB.CreateCommand(sql, dbTran);
                        DB.AddParameter("@LinkID", DbType.Int32, linkID, ParameterDirection.Input);
                        DB.AddParameter("@LevyID", DbType.Int32, pLevyID, ParameterDirection.Input);
                        DB.AddParameter("@TaxID", DbType.Int32, pTaxIDs[xx], ParameterDirection.Input);
                        if (await DB.ExecuteNonQuery() < 1) {
                            okay = false;
                        }
                    }
                }

                dbTran.Commit();
                return okay;
            }
            catch (Exception ex) {
                if (dbTran != null && dbTran.Connection != null) {
                    dbTran.Rollback();
                }
                throw new System.Exception("Error updating Taxes for Levy=" + pLevyID.ToString(), ex);
            }
            finally {
                if (dbTran != null) {
                    dbTran.Dispose();
                }
                if (DB != null) {
                    DB.Dispose();
                }
            }
        }

        #endregion

        #region Information

        /// <summary>
        /// Scans the cache in order and returns the description of the first levy with a matching
        /// ID. It returns an empty string when the ID is non-positive, the cache is null or no levy
        /// matches.
        /// </summary>
        public static string GetLevyDescription(int pLevyID)
        {
            if (SdlCache.Levies != null && pLevyID > 0)
            {
                foreach (LevyInfo le in SdlCache.Levies)
                {
                    if (pLevyID == le.mLevyID)
                    {
                        return le.mDescription;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the name of the first cached levy with the matching ID, or an empty string.
        /// SdlCache.Levies must already be loaded before a positive ID is passed.
        /// </summary>
        public static string GetLevyName(int pLevyID)
        {
            if (pLevyID > 0)
            {
                foreach (LevyInfo le in SdlCache.Levies)
                {
                    if (pLevyID == le.mLevyID)
                    {
                        return le.mName;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the cached LevyInfo itself on a match. On a miss or a non-positive ID it returns
        /// a newly constructed LevyInfo, which callers can detect by its non-positive mLevyID.
        /// </summary>
        public static LevyInfo GetLevyByID(int pLevyID)
        {
            if (pLevyID > 0)
            {
                foreach (LevyInfo le in SdlCache.Levies)
                {
                    if (pLevyID == le.mLevyID)
                    {
                        return le;
                    }
                }
            }
            return new LevyInfo();
        }

        /// <summary>
        /// Falls back to Percentage when there is no match, so callers cannot tell a missing levy
        /// from a real percentage levy. A search for an unknown ID 99 returns Percentage just as a
        /// percentage levy would.
        /// </summary>
        public static LevyAmountTypes GetLevyAmountType(int pLevyID)
        {
            if (SdlCache.Levies != null && pLevyID > 0)
            {
                foreach (LevyInfo le in SdlCache.Levies)
                {
                    if (pLevyID == le.mLevyID)
                    {
                        return le.mAmountType;
                    }
                }
            }

            return LevyAmountTypes.Percentage;
        }

        #endregion
    }
}
