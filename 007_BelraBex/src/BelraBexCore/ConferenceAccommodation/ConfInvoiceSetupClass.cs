/*
 * Loads and saves the invoice layout settings held in table SdConfInvoiceSetup: summarise-by and
 * display codes, custom line descriptions and on/off flags for conference, accommodation,
 * non-accommodation, pay-expense and PDF output. Load runs a fixed SELECT and copies the first
 * returned row into a ConfInvoiceSetupClassModel by column position, so the SELECT column order
 * and the sequence of reads must stay in step. Save turns the same model back into SQL text,
 * either an UPDATE keyed on SetupID or an INSERT under a freshly issued id, and runs it on the
 * caller's connection and transaction. Load may open and dispose its own database handler, while
 * Save always uses the caller's. Both methods wrap any failure in an Exception whose message names
 * the table.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using PrintingService;
using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Holds no state; both methods are static and talk to the database only through the IDatabase
    /// handle they receive or create.
    /// </summary>
    public class ConfInvoiceSetupClass
    {
        /// <summary>
        /// Returns a new model on every call. If no row comes back, the model keeps whatever
        /// defaults its constructor sets. When DB is null the method creates, uses and disposes its
        /// own handler. When DB is given, the caller keeps ownership, and pDBTran lets the read
        /// join an open transaction.
        /// </summary>
        public static async Task<ConfInvoiceSetupClassModel> Load(IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Captured before DB is reassigned, so the finally block disposes only a handler this
            // method created itself and never one lent by the caller.
            bool doDispose = (DB == null);
            ConfInvoiceSetupClassModel model = new ConfInvoiceSetupClassModel();
            // The readers below fetch by ordinal, not by name, so this column order is a contract:
            // SetupID is column 0 and AccInvoiceArrivalDepartDateCheck is column 34, 35 columns in
            // all. A new column must be added here and read at the matching position. There is no
            // WHERE or ORDER BY, so if the table holds several rows, the one read is whichever the
            // server returns first. NOLOCK lets the read proceed without waiting on other writers'
            // locks.
            string strSql = "SELECT " +
                                " SetupID,ConfDetailedDesc " +
                                ",AccomDetailedDesc,SummarisePOSTrans,ConfPackagesSummariseBy,ConfPackagesExclLevy,AccomPackagesSummariseBy,AccomPackagesExclLevy,ConfSummariseBy,ConfDisplayInvoiceLineAs,ConfShowRateNameIfPackage,ConfCustomDescription,AccomSummariseBy,AccomDisplayInvoiceLineAs,AccomShowRateNameIfPackage,AccomCustomDescription,NonAccomSummariseBy,NonAccomDisplayInvoiceLineAs,NonAccomShowRateNameIfPackage,NonAccomCustomDescription,PayExpSummariseBy,PayExpDisplayInvoiceLineAs,PDFShowSummary,PDFShowSubTotal,PDFShowCustomHeader,ConfInvoicePerNight,AccInvoicePerNight,ConfInvoicePerPerson,AccInvoicePerPerson,ConfInvoiceGuestName,AccInvoiceGuestName,ConfInvoiceShowRateNameAcc,AccInvoiceShowRateNameAcc,ConfInvoiceArrivalDepartDateCheck,AccInvoiceArrivalDepartDateCheck" +
                            " FROM SdConfInvoiceSetup WITH (NOLOCK)";
            // Running column ordinal shared by every read below; each i++ hands out the current
            // index and then advances it by one.
            int i;
            try
            {
                if (doDispose)
                {
                    // This handler is owned by the method and released in the finally block below.
                    DB = DatabaseHandler.GetDatabaseHandler("");
                }
                // CreateCommand must come before ExecuteReader, which takes no SQL of its own and
                // runs the command prepared here on DB.
                DB.CreateCommand(strSql, pDBTran);
                // The using block closes the reader before the finally block disposes the handler,
                // so the reader never outlives its connection.
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    // A null reader or an empty table skips all reads, and the default model is
                    // returned rather than an error raised.
                    if (SQLdta != null && SQLdta.HasRows)
                    {
                        // Only one ReadAsync is made, so any further rows are ignored.
                        if (await SQLdta.ReadAsync())
                        {
                            // Reset to 0 so that the first read lines up with SetupID, the first
                            // column in the SELECT.
                            i = 0;
                            // The reader helper is picked per column: SQLGetId for the key and for
                            // the summarise-by and display-as codes, SQLGetBoolean for flags, and
                            // SQLGetString for custom descriptions. A mismatch with the column's
                            // stored type would surface as an error in the catch below.
                            model.SetupID = await DB.SQLGetId(SQLdta, i++);
                            model.ConfDetailedDesc = await DB.SQLGetBoolean(SQLdta, i++);
                            model.AccomDetailedDesc = await DB.SQLGetBoolean(SQLdta, i++);
                            model.SummarisePOSTrans = await DB.SQLGetBoolean(SQLdta, i++);
                            model.ConfPackagesSummariseBy = await DB.SQLGetId(SQLdta, i++);
                            model.ConfPackagesExclLevy = await DB.SQLGetBoolean(SQLdta, i++);
                            model.AccomPackagesSummariseBy = await DB.SQLGetId(SQLdta, i++);
                            model.AccomPackagesExclLevy = await DB.SQLGetBoolean(SQLdta, i++);
                            model.ConfSummariseBy = await DB.SQLGetId(SQLdta, i++);
                            model.ConfDisplayInvoiceLineAs = await DB.SQLGetId(SQLdta, i++);
                            model.ConfShowRateNameIfPackage = await DB.SQLGetBoolean(SQLdta, i++);
                            // Index 11 at this point, following the eleven columns before it in
                            // the SELECT.
                            model.ConfCustomDescription = await DB.SQLGetString(SQLdta, i++);
                            model.AccomSummariseBy = await DB.SQLGetId(SQLdta, i++);
                            model.AccomDisplayInvoiceLineAs = await DB.SQLGetId(SQLdta, i++);
                            model.AccomShowRateNameIfPackage = await DB.SQLGetBoolean(SQLdta, i++);
                            model.AccomCustomDescription = await DB.SQLGetString(SQLdta, i++);
                            model.NonAccomSummariseBy = await DB.SQLGetId(SQLdta, i++);
                            model.NonAccomDisplayInvoiceLineAs = await DB.SQLGetId(SQLdta, i++);
                            model.NonAccomShowRateNameIfPackage = await DB.SQLGetBoolean(SQLdta, i++);
                            model.NonAccomCustomDescription = await DB.SQLGetString(SQLdta, i++);
                            model.PayExpSummariseBy = await DB.SQLGetId(SQLdta, i++);
                            model.PayExpDisplayInvoiceLineAs = await DB.SQLGetId(SQLdta, i++);
                            model.PDFShowSummary = await DB.SQLGetBoolean(SQLdta, i++);
                            model.PDFShowSubTotal = await DB.SQLGetBoolean(SQLdta, i++);
                            model.PDFShowCustomHeader = await DB.SQLGetBoolean(SQLdta, i++);
                            model.ConfInvoicePerNight = await DB.SQLGetBoolean(SQLdta, i++);
                            model.AccInvoicePerNight = await DB.SQLGetBoolean(SQLdta, i++);
                            model.ConfInvoicePerPerson = await DB.SQLGetBoolean(SQLdta, i++);
                            model.AccInvoicePerPerson = await DB.SQLGetBoolean(SQLdta, i++);
                            model.ConfInvoiceGuestName = await DB.SQLGetBoolean(SQLdta, i++);
                            model.AccInvoiceGuestName = await DB.SQLGetBoolean(SQLdta, i++);
                            model.ConfInvoiceShowRateNameAcc = await DB.SQLGetBoolean(SQLdta, i++);
                            model.AccInvoiceShowRateNameAcc = await DB.SQLGetBoolean(SQLdta, i++);
                            model.ConfInvoiceArrivalDepartDateCheck = await DB.SQLGetBoolean(SQLdta, i++);
                            // Ordinal 34, the last column; i ends at 35 and is not used
                            // afterwards.
                            model.AccInvoiceArrivalDepartDateCheck = await DB.SQLGetBoolean(SQLdta, i++);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from creating the handler through reading, is rethrown with the
                // original kept as InnerException. The finally block still runs first.
                throw new Exception ("Could not Load SdConfInvoiceSetup", ex);
            }
            finally
            {
                if (doDispose)
                {
                    // The null-conditional guards the case where creating the handler failed and
                    // DB is still null, so disposal cannot raise a second error that would hide
                    // the wrapped one.
                    DB?.Dispose();
                }
            }
            // Reached only on success, with either the filled model or the untouched default one.
            return model;
        }
        /// <summary>
        /// Mutates and returns the same model instance. Saved reports whether the statement
        /// affected at least one row. On insert, SetupID and any empty descriptions are also
        /// rewritten. pDB is required and dereferenced without a null check.
        /// </summary>
        public static async Task<ConfInvoiceSetupClassModel> Save(ConfInvoiceSetupClassModel pModel, bool pInsert, IDatabase pDB, DbTransaction pTran)
        {
            // Cleared first so a stale true from an earlier save cannot survive a failed one.
            pModel.Saved = false;
            string strSql;
            // Examples: pInsert false and SetupID 5 gives an UPDATE ... WHERE SetupID=5. pInsert
            // false and SetupID 0 falls to the INSERT branch. pInsert true and SetupID 5 also
            // inserts, under a new id that replaces 5.
            if (!pInsert && pModel.SetupID > 0)
            {
                // Values are spliced into the SQL text: flags through DatabaseHandler.SQLBoolean,
                // descriptions through DBUtils.SQLString, and codes by plain string conversion.
                // SetupID appears only in the WHERE clause. If no row has that id, ExecuteNonQuery
                // affects nothing and Saved stays false without an exception.
                strSql = "UPDATE SdConfInvoiceSetup SET ConfDetailedDesc=" + DatabaseHandler.SQLBoolean(pModel.ConfDetailedDesc)
                    + " ,AccomDetailedDesc=" + DatabaseHandler.SQLBoolean(pModel.AccomDetailedDesc)
                    + " ,SummarisePOSTrans=" + DatabaseHandler.SQLBoolean(pModel.SummarisePOSTrans)
                    + " ,ConfPackagesSummariseBy=" + pModel.ConfPackagesSummariseBy
                    + " ,ConfPackagesExclLevy=" + DatabaseHandler.SQLBoolean(pModel.ConfPackagesExclLevy)
                    + " ,AccomPackagesSummariseBy=" + pModel.AccomPackagesSummariseBy
                    + " ,AccomPackagesExclLevy=" + DatabaseHandler.SQLBoolean(pModel.AccomPackagesExclLevy)
                    + " ,ConfSummariseBy=" + pModel.ConfSummariseBy
                    + " ,ConfDisplayInvoiceLineAs=" + pModel.ConfDisplayInvoiceLineAs
                    + " ,ConfShowRateNameIfPackage=" + DatabaseHandler.SQLBoolean(pModel.ConfShowRateNameIfPackage)
                    + " ,ConfCustomDescription=" + DBUtils.SQLString(pModel.ConfCustomDescription, false)
                    + " ,AccomSummariseBy=" + pModel.AccomSummariseBy
                    + " ,AccomDisplayInvoiceLineAs=" + pModel.AccomDisplayInvoiceLineAs
                    + " ,AccomShowRateNameIfPackage=" + DatabaseHandler.SQLBoolean(pModel.AccomShowRateNameIfPackage)
                    + " ,AccomCustomDescription=" + DBUtils.SQLString(pModel.AccomCustomDescription, false)
                    + " ,NonAccomSummariseBy=" + pModel.NonAccomSummariseBy
                    + " ,NonAccomDisplayInvoiceLineAs=" + pModel.NonAccomDisplayInvoiceLineAs
                    + " ,NonAccomShowRateNameIfPackage=" + DatabaseHandler.SQLBoolean(pModel.NonAccomShowRateNameIfPackage)
                    + " ,NonAccomCustomDescription=" + DBUtils.SQLString(pModel.NonAccomCustomDescription, false)
                    + " ,PayExpSummariseBy=" + pModel.PayExpSummariseBy
                    + " ,PayExpDisplayInvoiceLineAs=" + pModel.PayExpDisplayInvoiceLineAs
                    + " ,PDFShowSummary=" + DatabaseHandler.SQLBoolean(pModel.PDFShowSummary)
                    + " ,PDFShowSubTotal=" + DatabaseHandler.SQLBoolean(pModel.PDFShowSubTotal)
                    + " ,PDFShowCustomHeader=" + DatabaseHandler.SQLBoolean(pModel.PDFShowCustomHeader)
                    + " ,ConfInvoicePerNight=" + DatabaseHandler.SQLBoolean(pModel.ConfInvoicePerNight)
                    + " ,AccInvoicePerNight=" + DatabaseHandler.SQLBoolean(pModel.AccInvoicePerNight)
                    + " ,ConfInvoicePerPerson=" + DatabaseHandler.SQLBoolean(pModel.ConfInvoicePerPerson)
                    + " ,AccInvoicePerPerson=" + DatabaseHandler.SQLBoolean(pModel.AccInvoicePerPerson)
                    + " ,ConfInvoiceGuestName=" + DatabaseHandler.SQLBoolean(pModel.ConfInvoiceGuestName)
                    + " ,AccInvoiceGuestName=" + DatabaseHandler.SQLBoolean(pModel.AccInvoiceGuestName)
                    + " ,ConfInvoiceShowRateNameAcc=" + DatabaseHandler.SQLBoolean(pModel.ConfInvoiceShowRateNameAcc)
                    + " ,AccInvoiceShowRateNameAcc=" + DatabaseHandler.SQLBoolean(pModel.AccInvoiceShowRateNameAcc)
                    + " ,ConfInvoiceArrivalDepartDateCheck=" + DatabaseHandler.SQLBoolean(pModel.ConfInvoiceArrivalDepartDateCheck)
                    + " ,AccInvoiceArrivalDepartDateCheck=" + DatabaseHandler.SQLBoolean(pModel.AccInvoiceArrivalDepartDateCheck)
                    + " WHERE SetupID=" + pModel.SetupID;
            }
            else
            {
                // The new key comes from SdlSequence for this table name and always overwrites any
                // SetupID the model carried.
                pModel.SetupID = await SdlSequence.GetNextValue("SdConfInvoiceSetup");
                // Empty or null descriptions get fixed defaults, and only on insert. The UPDATE
                // branch writes the descriptions exactly as the model holds them.
                if (string.IsNullOrEmpty(pModel.ConfCustomDescription))
                {
                    pModel.ConfCustomDescription = "Conference";
                }
                if (string.IsNullOrEmpty(pModel.AccomCustomDescription))
                {
                    pModel.AccomCustomDescription = "Accommodation";
                }
                if (string.IsNullOrEmpty(pModel.NonAccomCustomDescription))
                {
                    pModel.NonAccomCustomDescription = "Extras";
                }
                // The column list and the VALUES list must keep the same order and count, 35 each.
                // The value list starts with SetupID, so it has no leading comma.
                strSql = "INSERT INTO "
                                           + " SdConfInvoiceSetup ( "
                                        + " SetupID "
                                        + " ,ConfDetailedDesc "
                                        + " ,AccomDetailedDesc "
                                        + " ,SummarisePOSTrans "
                                        + " ,ConfPackagesSummariseBy "
                                        + " ,ConfPackagesExclLevy "
                                        + " ,AccomPackagesSummariseBy "
                                        + " ,AccomPackagesExclLevy "
                                        + " ,ConfSummariseBy "
                                        + " ,ConfDisplayInvoiceLineAs "
                                        + " ,ConfShowRateNameIfPackage "
                                        + " ,ConfCustomDescription "
                                        + " ,AccomSummariseBy "
                                        + " ,AccomDisplayInvoiceLineAs "
                                        + " ,AccomShowRateNameIfPackage "
                                        + " ,AccomCustomDescription "
                                        + " ,NonAccomSummariseBy "
                                        + " ,NonAccomDisplayInvoiceLineAs "
                                        + " ,NonAccomShowRateNameIfPackage "
                                        + " ,NonAccomCustomDescription "
                                        + " ,PayExpSummariseBy "
                                        + " ,PayExpDisplayInvoiceLineAs "
                                        + " ,PDFShowSummary "
                                        + " ,PDFShowSubTotal "
                                        + " ,PDFShowCustomHeader"
                                        + " ,ConfInvoicePerNight"
                                        + " ,AccInvoicePerNight"
                                        + " ,ConfInvoicePerPerson"
                                        + " ,AccInvoicePerPerson"
                                        + " ,ConfInvoiceGuestName"
                                        + " ,AccInvoiceGuestName"
                                        + " ,ConfInvoiceShowRateNameAcc"
                                        + " ,AccInvoiceShowRateNameAcc"
                                        + " ,ConfInvoiceArrivalDepartDateCheck"
                                        + " ,AccInvoiceArrivalDepartDateCheck"
                                        + ") VALUES ("
                                        + "" + pModel.SetupID //  SetupID
                                        + "," + DatabaseHandler.SQLBoolean(pModel.ConfDetailedDesc)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.AccomDetailedDesc)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.SummarisePOSTrans)
                                        + "," + pModel.ConfPackagesSummariseBy
                                        + "," + DatabaseHandler.SQLBoolean(pModel.ConfPackagesExclLevy)
                                        + "," + pModel.AccomPackagesSummariseBy
                                        + "," + DatabaseHandler.SQLBoolean(pModel.AccomPackagesExclLevy)
                                        + "," + pModel.ConfSummariseBy
                                        + "," + pModel.ConfDisplayInvoiceLineAs
                                        + "," + DatabaseHandler.SQLBoolean(pModel.ConfShowRateNameIfPackage)
                                        + "," + DBUtils.SQLString(pModel.ConfCustomDescription, false)
                                        + "," + pModel.AccomSummariseBy
                                        + "," + pModel.AccomDisplayInvoiceLineAs
                                        + "," + DatabaseHandler.SQLBoolean(pModel.AccomShowRateNameIfPackage)
                                        + "," + DBUtils.SQLString(pModel.AccomCustomDescription, false)
                                        + "," + pModel.NonAccomSummariseBy
                                        + "," + pModel.NonAccomDisplayInvoiceLineAs
                                        + "," + DatabaseHandler.SQLBoolean(pModel.NonAccomShowRateNameIfPackage)
                                        + "," + DBUtils.SQLString(pModel.NonAccomCustomDescription, false)
                                        + "," + pModel.PayExpSummariseBy
                                        + "," + pModel.PayExpDisplayInvoiceLineAs
                                        + "," + DatabaseHandler.SQLBoolean(pModel.PDFShowSummary)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.PDFShowSubTotal)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.PDFShowCustomHeader)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.ConfInvoicePerNight)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.AccInvoicePerNight)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.ConfInvoicePerPerson)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.AccInvoicePerPerson)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.ConfInvoiceGuestName)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.AccInvoiceGuestName)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.ConfInvoiceShowRateNameAcc)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.AccInvoiceShowRateNameAcc)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.ConfInvoiceArrivalDepartDateCheck)
                                        + "," + DatabaseHandler.SQLBoolean(pModel.AccInvoiceArrivalDepartDateCheck)
                                        + ")";
            }
            // The SQL string is built before the try, so only database work is wrapped. A null pDB
            // fails here and is reported as a save failure.
            try
            {
                pDB.CreateCommand(strSql, pTran);
                // ExecuteNonQuery runs the command that CreateCommand just set up. A row count
                // above zero marks the model as saved.
                pModel.Saved = await pDB.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                // Keeps the original database error as InnerException while giving callers one
                // message for every save failure.
                throw new Exception("Could not save SdConfInvoiceSetup", ex);
            }
            // Returns the caller's own instance, not a copy, so the changed SetupID and defaulted
            // descriptions are already visible through any reference the caller holds.
            return pModel;
        }
    }
}
