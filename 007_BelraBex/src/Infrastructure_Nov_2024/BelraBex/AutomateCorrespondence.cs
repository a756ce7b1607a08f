/*
 * Saves, reloads and queries a list of automation settings rows kept in the
 * GarletorAutomateEntries table. Saving replaces the whole table inside one transaction, so a
 * failure leaves the previous rows in place. Loading reads every row back in table order into a
 * list. The two query methods each load the list again on every call and treat the first row as a
 * master entry, separate from the rows after it.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Stateless helper: each call opens and disposes its own database handler.
    /// </summary>
    public class AutomateCorrespondence
    {
        #region Public

        public static async Task<bool> SaveAutomateEntries(List<AutomateEntry> pAutomateEntries)
        {
            bool saved = false;

            // A null or empty list returns false without opening the database, so the existing
            // rows are kept rather than cleared.
            if (pAutomateEntries != null && pAutomateEntries.Count > 0)
            {
                IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
                DbTransaction dbTran = await DB.BeginTransaction();

                try
                {
                    // The delete runs on the same transaction as the inserts, so the table is
                    // emptied and refilled as one unit.
                    DB.CreateCommand("DELETE FROM GarletorAutomateEntries", dbTran);
                    await DB.ExecuteNonQuery();

                    foreach (AutomateEntry E in pAutomateEntries)
                    {
                        // Each row gets a fresh key from the sequence rather than reusing any
                        // earlier AutomateEntryID, so keys change on every save.
                        var Id = await SdlSequence.GetNextValue("GarletorAutomateEntries");
                        string cmd = "INSERT INTO GarletorAutomateEntries " +
                            "( AutomateEntryID," + 
                                "Active," +
                                "SendDOC," +
                                "SendSMS," +
                                "DOCName," + 
                                "SMSText," +
                                "RuleValue," +
                                "DOCID" +                               
                            ") VALUES (" +
                            Id.ToString() + "," +
                            DatabaseHandler.SQLBoolean(E.Active) + "," +
                            DatabaseHandler.SQLBoolean(E.SendDOC) + "," +
                            DatabaseHandler.SQLBoolean(E.SendSMS) + "," +
                            DBUtils.SQLString(E.DOCName, true) + "," +
                            DBUtils.SQLString(E.SMSText, true) + "," +
                            E.RuleValue.ToString() + "," +
                            E.DOCID.ToString() +                                                   
                            ")";

                        DB.CreateCommand(cmd, dbTran);
                        await DB.ExecuteNonQuery();

                        var intolrows = await DB.ExecuteNonQuery();
                        saved = intolrows > 0;
                    }

                    dbTran.Commit();
                }
                catch (Exception e)
                {
                    // Rollback is only attempted while the transaction still has a connection.
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }
                    // The original error is kept as the inner exception.
                    throw new Exception("Could not save settings", e);
                }
                finally
                {
                    dbTran?.Dispose();
                    DB?.Dispose();
                }
            }

            return saved;
        }

        public static async Task<List<AutomateEntry>> LoadAutomateEntries()
        {
            List<AutomateEntry> entries = new List<AutomateEntry>();

            try
            {
                // The column order here fixes the ordinals 0 to 6 read below, and AutomateEntryID
                // is not selected, so changing the list means changing those indexes too.
                string cmd = "SELECT Active,SendDOC,SendSMS,DOCName,SMSText,RuleValue,DOCID" +
                    " FROM GarletorAutomateEntries WITH (NOLOCK)";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(cmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Each row starts from the default value before its fields are filled
                            // in.
                            AutomateEntry entry = default(AutomateEntry);
                            entry.Active = SQLdta.GetBoolean(0);
                            entry.SendDOC = SQLdta.GetBoolean(1);
                            entry.SendSMS = SQLdta.GetBoolean(2);                            
                            // Text columns are trimmed, so padded values come back without
                            // trailing spaces.
                            entry.DOCName = (await DB.SQLGetString(SQLdta, 3)).Trim();
                            entry.SMSText = (await DB.SQLGetString(SQLdta, 4)).Trim();
                            entry.RuleValue = SQLdta.GetInt32(5);
                            entry.DOCID = SQLdta.GetInt32(6);

                            entries.Add(entry);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load values", e);
            }

            // An empty table yields an empty list, not null.
            return entries;
        }

        /// <summary>
        /// With pCheckStatus true the answer is only the first row's Active flag. Otherwise the
        /// first row is skipped and any later active row gives true. For example, rows with Active
        /// true then false return true when checking status and false otherwise.
        /// </summary>
        public static async Task<bool> AutomateCorrespondenceActive(bool pCheckStatus)
        {
            List<AutomateEntry> settings = await LoadAutomateEntries();
            if (settings != null && settings.Count > 0)
            {
                if (pCheckStatus)
                {
                    return settings[0].Active;
                }
                else
                {
                    for (int i = 1; i < settings.Count; i++)
                    {
                        if (settings[i].Active)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static async Task<bool> AutomateCorrespondences()
        {
            List<AutomateEntry> settings = await LoadAutomateEntries();
            // Only the first row's SendSMS flag is consulted, and a missing first row gives false.
            if (settings != null && settings.Count > 0 && settings[0].SendSMS)
                return true;          

            return false;
        }

        #endregion
    }
}
