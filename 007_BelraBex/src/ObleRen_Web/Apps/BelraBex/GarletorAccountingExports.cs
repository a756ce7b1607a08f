/*
 * Keeps a mappings table that links local records (taxes, accounts, reservations, transactions, GL
 * accounts, orders, revenue centres and similar) to IDs, GUIDs or codes on the accounting side,
 * and reconciles outgoing JSON records with what the remote service already holds. addLink builds
 * one T-SQL batch: guard checks that stop early with 1 when the mapping already exists, sometimes
 * deletes of stale rows, then the insert text from getInsertMappingSTR and a final row count.
 * exludeUploaded returns a NOT EXISTS fragment that export queries append, and it depends on the
 * shared mIsPost and mRePost flags. getSageID asks getAllCodes for the remote list, fetched page
 * by page over HTTP with credentials from getCredentials, and returns that list so callers can
 * pass it back in and skip refetching. Failures are logged through CustomLogger and reported as
 * false, or, in getSageID, as the unchanged ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Logging;

using Infrastructure.Common.Structs;

using System.IO;

using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

using System.Net.Http;

using Ionic.Zip;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region mapping

        /// <summary>
        /// Builds a filter that keeps already-mapped rows out of an export. Example: ("InvoiceID",
        /// "Inv.InvoiceID") gives " AND NOT EXISTS(SELECT ... FROM GarletorPastelMappings WITH
        /// (NOLOCK) WHERE GarletorPastelMappings.InvoiceID=Inv.InvoiceID)". Both arguments are
        /// pasted into the SQL unquoted, so they must be column names or SQL expressions.
        /// </summary>
        private static string exludeUploaded(string pFieldName, string pCompareField, string pField2Name = "", string pCompareField2 = "")
        {
            // When not posting, nothing is filtered and the caller's query is left unchanged.
            if (!mIsPost)
                return "";
            // A re-post must include rows that were already uploaded, so no exclusion is added.
            if (mRePost)
                return "";
            var results = "";
            // The selected column differs by accounting system, but NOT EXISTS only tests whether
            // a row exists, so both forms filter the same rows.
            if (GarletorCache.ActiveVenue.AccountingSystem == 2)
                results = " AND NOT EXISTS(SELECT GarletorPastelMappings.InternalGUID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings." + pFieldName + "=" + pCompareField;
            else
                results = " AND NOT EXISTS(SELECT GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings." + pFieldName + "=" + pCompareField;

            // The second condition is added only when both name and value are given. A value of
            // "NULL" (trimmed, any case) switches to IS, because "= NULL" never matches in SQL.
            // Example: ("CloseID", "NULL") adds " AND GarletorPastelMappings.CloseID IS NULL".
            if (!String.IsNullOrEmpty(pField2Name) && !String.IsNullOrEmpty(pCompareField2))
                results += " AND GarletorPastelMappings." + pField2Name + (pCompareField2.Trim().ToUpper() == "NULL" ? " IS " : "=") + pCompareField2;

            // Closes the parenthesis opened by NOT EXISTS.
            return results + ")";
        }

        /// <summary>
        /// Returns a link description with every ID set to -1 and every string empty, which addLink
        /// reads as "not set". Callers should start from this and not from a default struct:
        /// default ints of 0 would pass the "!= -1" tests in addLink and pick the wrong branch.
        /// </summary>
        private static AddLinkStruct initStruct()
        {
            return new AddLinkStruct()
            {
                IsTax = false,
                UpdateFieldName = "",
                Pastel_InternalID = -1,
                TaxID = -1,
                InvoiceID = -1,
                AccountID = -1,
                ContactID = -1,
                ReservationID = -1,
                TransactionID = -1,
                GLAccount = "",
                OrderNumber = "",
                Link_TransactionID = -1,
                InternalGuid = Guid.Empty,
                Post_InvoiceID = -1,
                InternalCode = "",
                CloseID = -1,
                IsDeposit = false,
                ExpenseTypeID = -1,
                LevyID = -1,
                PaymentTypeID = -1,
                ProductID = -1,
                Purchase_ProductID = -1,
                Purchase_CategoryID = -1,
                Purchase_SubCategoryID = -1,
                GRV_CreditNoteID = -1,
                CategoryID = -1,
                SubCategoryID = -1,
                PosRevenueID = -1
            };
        }

        /// <summary>
        /// Records one mapping and returns true if it exists afterwards. The key is chosen in this
        /// order: Pastel_InternalID &gt;= 0, then a non-empty InternalGuid, then a non-empty
        /// InternalCode. If none is set, it returns false without touching the database. With a
        /// numeric key, the first set field in the branch order below decides which duplicate check
        /// is used. If no branch applies, no guard is added and the insert runs on its own.
        /// </summary>
        private static async Task<bool> addLink(AddLinkStruct pAddLinkStruct)
        {
            bool saved = false;
            try
            {
                var sql = String.Empty;

                var where = String.Empty;

                if (pAddLinkStruct.Pastel_InternalID >= 0)
                {
                    // A tax keeps a single mapping. Rows for the tax that point to a different ID
                    // are removed before the existence check. Example: TaxID 5 mapped to 10, now
                    // linking to 12, so the first IF deletes the TaxID 5 rows, the second finds
                    // nothing, and the insert adds 12.
                    if (pAddLinkStruct.TaxID != -1)
                    {
                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " <> " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND TaxID = " + pAddLinkStruct.TaxID.ToString();
                        sql = String.Format("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) {0})) DELETE FROM GarletorPastelMappings WHERE TaxID = {1};", where, pAddLinkStruct.TaxID);

                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND TaxID = " + pAddLinkStruct.TaxID.ToString();
                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";
                    }
                    else if (pAddLinkStruct.InvoiceID != -1)
                    {
                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND TaxID = " + pAddLinkStruct.TaxID.ToString();
                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";
                    }
                    else if (pAddLinkStruct.AccountID != -1)
                    {
                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND AccountID = " + pAddLinkStruct.AccountID.ToString();
                        // The same account already mapped to the same ID ends the batch with 1,
                        // which addLink reports as success.
                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";
                    }
                    else if (pAddLinkStruct.ReservationID != -1 && pAddLinkStruct.ContactID != -1)
                    {
                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND ReservationID = " + pAddLinkStruct.ReservationID.ToString() + " AND ContactID = " + pAddLinkStruct.ContactID.ToString();
                        // This branch needs both reservation and contact. If only one of them is
                        // set, the later branches are tried instead.
                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";
                    }
                    else if (pAddLinkStruct.TransactionID != -1)
                    {
                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND TransactionID = " + pAddLinkStruct.TransactionID.ToString();
                        // CloseID narrows the match only when positive, so without one an existing
                        // row for any close counts as a duplicate.
                        if (pAddLinkStruct.CloseID > 0)
                            where += " AND CloseID = " + pAddLinkStruct.CloseID.ToString();

                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";
                    }
                    else if (pAddLinkStruct.PosRevenueID != -1)
                    {
                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND PosRevenueID = " + pAddLinkStruct.PosRevenueID.ToString();
                        // An identical revenue-centre mapping returns 1 at once.
                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";

                        where = " WHERE PosRevenueID=" + pAddLinkStruct.PosRevenueID.ToString();
                        // Otherwise every older mapping of this revenue centre is deleted before
                        // the insert. If that delete affects no rows, the batch returns 0 and
                        // stops before the insert, so addLink returns false.
                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN DELETE FROM GarletorPastelMappings " + where + "; IF ((SELECT @@ROWCOUNT) <= 0) BEGIN SELECT 0; RETURN; END; END;";
                    }
                    else if (pAddLinkStruct.GLAccount != "")
                    {
                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND GLAccount = " + DBUtils.SQLString(pAddLinkStruct.GLAccount, true);

                        // Without a revenue centre the match requires PosRevenueID IS NULL, so a
                        // plain GL mapping is never treated as a duplicate of one tied to a
                        // centre.
                        if (pAddLinkStruct.PosRevenueID > 0)
                            where += " AND PosRevenueID=" + pAddLinkStruct.PosRevenueID.ToString();
                        else
                            where += " AND PosRevenueID IS NULL";
                        // Each optional ID below narrows the duplicate check only when it is
                        // positive. Unset (-1) or zero values are left out, so they match rows
                        // with any value in that column.
                        if (pAddLinkStruct.CategoryID > 0)
                            where += " AND CategoryID=" + pAddLinkStruct.CategoryID.ToString();
                        if (pAddLinkStruct.SubCategoryID > 0)
                            where += " AND SubCategoryID=" + pAddLinkStruct.SubCategoryID.ToString();
                        if (pAddLinkStruct.ProductID > 0)
                            where += " AND ProductID=" + pAddLinkStruct.ProductID.ToString();
                        if (pAddLinkStruct.Purchase_ProductID > 0)
                            where += " AND Purchase_ProductID=" + pAddLinkStruct.Purchase_ProductID.ToString();
                        if (pAddLinkStruct.Purchase_CategoryID > 0)
                            where += " AND Purchase_CategoryID=" + pAddLinkStruct.Purchase_CategoryID.ToString();
                        if (pAddLinkStruct.Purchase_SubCategoryID > 0)
                            where += " AND Purchase_SubCategoryID=" + pAddLinkStruct.Purchase_SubCategoryID.ToString();
                        if (pAddLinkStruct.LevyID > 0)
                            where += " AND LevyID=" + pAddLinkStruct.LevyID.ToString();
                        if (pAddLinkStruct.PaymentTypeID > 0)
                            where += " AND PaymentTypeID=" + pAddLinkStruct.PaymentTypeID.ToString();
                        if (pAddLinkStruct.ExpenseTypeID > 0)
                            where += " AND ExpenseTypeID=" + pAddLinkStruct.ExpenseTypeID.ToString();

                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";
                    }
                    else if (pAddLinkStruct.OrderNumber != "")
                    {
                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND OrderNumber = " + DBUtils.SQLString(pAddLinkStruct.OrderNumber, true);
                        // The credit note narrows the order-number match only when positive.
                        if (pAddLinkStruct.GRV_CreditNoteID > 0)
                            where += " AND GRV_CreditNoteID=" + pAddLinkStruct.GRV_CreditNoteID.ToString();
                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";
                    }
                    else if (pAddLinkStruct.Link_TransactionID != -1)
                    {
                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND Link_TransactionID = " + pAddLinkStruct.Link_TransactionID.ToString();
                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";
                    }
                    else if (pAddLinkStruct.Post_InvoiceID != -1)
                    {
                        where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND Post_InvoiceID = " + pAddLinkStruct.Post_InvoiceID.ToString();
                        sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";
                    }
                }
                else if (!GarletorCache.GuidIsNullOrEmpty(pAddLinkStruct.InternalGuid))
                {
                    where = " WHERE " + pAddLinkStruct.UpdateFieldName + " = '" + pAddLinkStruct.InternalGuid.ToString() + "'";

                    // GUID keys use the same optional filters as the GL branch, plus
                    // TransactionID, so a mapping is a duplicate only when every set dimension
                    // agrees.
                    if (pAddLinkStruct.PosRevenueID > 0)
                        where += " AND PosRevenueID=" + pAddLinkStruct.PosRevenueID.ToString();
                    else
                        where += " AND PosRevenueID IS NULL";
                    if (pAddLinkStruct.CategoryID > 0)
                        where += " AND CategoryID=" + pAddLinkStruct.CategoryID.ToString();
                    if (pAddLinkStruct.SubCategoryID > 0)
                        where += " AND SubCategoryID=" + pAddLinkStruct.SubCategoryID.ToString();
                    if (pAddLinkStruct.ProductID > 0)
                        where += " AND ProductID=" + pAddLinkStruct.ProductID.ToString();
                    if (pAddLinkStruct.Purchase_ProductID > 0)
                        where += " AND Purchase_ProductID=" + pAddLinkStruct.Purchase_ProductID.ToString();
                    if (pAddLinkStruct.Purchase_CategoryID > 0)
                        where += " AND Purchase_CategoryID=" + pAddLinkStruct.Purchase_CategoryID.ToString();
                    if (pAddLinkStruct.Purchase_SubCategoryID > 0)
                        where += " AND Purchase_SubCategoryID=" + pAddLinkStruct.Purchase_SubCategoryID.ToString();
                    if (pAddLinkStruct.LevyID > 0)
                        where += " AND LevyID=" + pAddLinkStruct.LevyID.ToString();
                    if (pAddLinkStruct.PaymentTypeID > 0)
                        where += " AND PaymentTypeID=" + pAddLinkStruct.PaymentTypeID.ToString();
                    if (pAddLinkStruct.ExpenseTypeID > 0)
                        where += " AND ExpenseTypeID=" + pAddLinkStruct.ExpenseTypeID.ToString();
                    if (pAddLinkStruct.TransactionID > 0)
                        where += " AND TransactionID=" + pAddLinkStruct.TransactionID.ToString();

                    sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";
                }
                else if (!String.IsNullOrEmpty(pAddLinkStruct.InternalCode))
                {
                    where = " WHERE TAXID=" + pAddLinkStruct.TaxID.ToString() + " AND " + pAddLinkStruct.UpdateFieldName + " = '" + pAddLinkStruct.InternalCode.Replace("'", "''") + "'";
                    // A code key is unique per tax. Example: TaxID 3 already mapped to the same
                    // code returns 1. If TaxID 3 is mapped to another code, the next statement
                    // deletes those rows and the new code is inserted.
                    sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN SELECT 1; RETURN; END;";

                    where = "WHERE TAXID=" + pAddLinkStruct.TaxID.ToString();
                    // If the delete affects no rows, the batch returns 0 and stops before the
                    // insert.
                    sql += "IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + where + ")) BEGIN DELETE FROM GarletorPastelMappings " + where + "; IF ((SELECT @@ROWCOUNT) <= 0) BEGIN SELECT 0; RETURN; END; END;";
                }
                else return false;

                // The guards must run before the insert in the same batch: their RETURN statements
                // are what stop a duplicate insert.
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    try
                    {
                        // The insert comes after the guards, so it is reached only when no guard
                        // returned.
                        sql += " " + getInsertMappingSTR(pAddLinkStruct);
                        // When no guard fires, this count is the first result set the reader sees.
                        // It is 1 for the single inserted row.
                        sql += " SELECT @@ROWCOUNT;";
                        // The command runs outside any transaction, unlike doInsertPastelMappings.
                        DB.CreateCommand(sql, null);
                        // The insert text refers to @IsDeposit and @IsAllocated, so both must be
                        // bound here. New mappings always start unallocated.
                        DB.AddParameter("@IsDeposit", DbType.Boolean, pAddLinkStruct.IsDeposit, ParameterDirection.Input);
                        DB.AddParameter("@IsAllocated", DbType.Boolean, false, ParameterDirection.Input);
                        DB.SetCommandTimeout(0);
                        // Only the first value of the first result set is read: 1 from a guard or
                        // from the row count means success, and 0 means nothing was stored.
                        using (var SQLdta = await DB.ExecuteReader(true))
                            if (await SQLdta.ReadAsync()) return (await DB.SQLGetId(SQLdta, 0)) > 0;
                    }
                    catch (Exception) { throw; }
                }
            }
            catch (Exception ex)
            {
                // Database and SQL errors are logged and turned into false, so callers only see
                // whether the link was stored.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.PortugeseInvoiceExport, "", ex);
                return false;
            }

            // Reached only when the batch returned no row.
            return saved;
        }

        /// <summary>
        /// Inserts a mapping with no duplicate checks or deletes, using the caller's connection and
        /// transaction. The caller owns commit and rollback. Returns true when the insert affected
        /// at least one row.
        /// </summary>
        private static async Task<bool> doInsertPastelMappings(AddLinkStruct pAddLinkStruct, IDatabase DB, DbTransaction pTrans)
        {
            // The shared insert text needs @IsDeposit and @IsAllocated, bound below exactly as in
            // addLink.
            var sql = getInsertMappingSTR(pAddLinkStruct);
            DB.CreateCommand(sql, pTrans);
            DB.AddParameter("@IsDeposit", DbType.Boolean, pAddLinkStruct.IsDeposit, ParameterDirection.Input);
            DB.AddParameter("@IsAllocated", DbType.Boolean, false, ParameterDirection.Input);
            DB.SetCommandTimeout(0);
            return await DB.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Produces the INSERT statement for one mapping, drawing MappingID from the
        /// Seq_GarletorPastelMappings sequence. The value for the key column named by
        /// UpdateFieldName follows the same order as addLink: numeric ID, then quoted GUID, then
        /// quoted code with single quotes doubled. Example: code O'Hare becomes 'O''Hare'.
        /// </summary>
        private static string getInsertMappingSTR(AddLinkStruct pAddLinkStruct)
        {
            var sql = String.Empty;
            var invoiceID = String.Empty;
            if (pAddLinkStruct.Pastel_InternalID >= 0)
                invoiceID = DBUtils.SQLSetIDLongStr(pAddLinkStruct.Pastel_InternalID);
            else if (!GarletorCache.GuidIsNullOrEmpty(pAddLinkStruct.InternalGuid))
                invoiceID = "'" + pAddLinkStruct.InternalGuid.ToString() + "'";
            else if (!String.IsNullOrEmpty(pAddLinkStruct.InternalCode))
                invoiceID = "'" + pAddLinkStruct.InternalCode.Replace("'", "''") + "'";

            // The column list and the VALUES list must stay in the same order. A new field has to
            // be added at the same position in both. With IsTax set, TaxID is written as a plain
            // number instead of going through SQLSetIdStr like the other IDs.
            return "DECLARE @MappingID INT = NEXT VALUE FOR [Seq_GarletorPastelMappings]; " +
                "INSERT INTO GarletorPastelMappings " +
                "(MappingID," + pAddLinkStruct.UpdateFieldName + ",TaxID,InvoiceID,AccountID,ContactID,ReservationID,TransactionID,GLAccount,OrderNumber,Link_TransactionID,Post_InvoiceID,CloseID,IsDeposit,IsAllocated,ProductID,Purchase_ProductID,LevyID,ExpenseTypeID,PaymentTypeID,PosRevenueID,CategoryID,SubCategoryID,Purchase_CategoryID,Purchase_SubCategoryID,GRV_CreditNoteID) " +
                "VALUES (@MappingID," + invoiceID + "," +
                        (pAddLinkStruct.IsTax ? pAddLinkStruct.TaxID.ToString() : DBUtils.SQLSetIdStr(pAddLinkStruct.TaxID)) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.InvoiceID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.AccountID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.ContactID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.ReservationID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.TransactionID) + "," +
                        DBUtils.SQLString(pAddLinkStruct.GLAccount, true) + "," +
                        DBUtils.SQLString(pAddLinkStruct.OrderNumber, true) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.Link_TransactionID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.Post_InvoiceID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.CloseID) + ",@IsDeposit,@IsAllocated," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.ProductID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.Purchase_ProductID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.LevyID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.ExpenseTypeID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.PaymentTypeID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.PosRevenueID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.CategoryID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.SubCategoryID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.Purchase_CategoryID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.Purchase_SubCategoryID) + "," +
                        DBUtils.SQLSetIdStr(pAddLinkStruct.GRV_CreditNoteID) +
                        ");";
        }

        /// <summary>
        /// Deletes every mapping that points to the given accounting-side ID. pIsSupplier selects
        /// the supplier ID column instead of the main one. Returns true only if at least one row
        /// was removed; errors are logged and give false.
        /// </summary>
        private static async Task<bool> removeLink(long pPastel_InternalID, bool pIsSupplier)
        {
            var results = false;
            var sql = "";
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    sql = "DELETE FROM GarletorPastelMappings WHERE ";
                    // Suppliers keep their remote ID in a separate column, so the wrong flag would
                    // leave the stale row in place.
                    if (pIsSupplier)
                        sql += "Pastel_Supplier_InternalID = " + pPastel_InternalID.ToString();
                    else
                        sql += "Pastel_InternalID = " + pPastel_InternalID.ToString();

                    DB.CreateCommand(sql, null);
                    DB.SetCommandTimeout(0);
                    results = (await DB.ExecuteNonQuery() > 0);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.PortugeseInvoiceExport, "", ex);
                return false;
            }

            return results;
        }

        /// <summary>
        /// Deletes all mappings of one tax and returns true if any row was removed. Errors are
        /// logged and return false.
        /// </summary>
        private static async Task<bool> removeTaxLink(int pTaxID)
        {
            var results = false;
            var sql = "";
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    sql = "DELETE FROM GarletorPastelMappings WHERE TaxID = " + pTaxID.ToString();

                    DB.CreateCommand(sql, null);
                    DB.SetCommandTimeout(0);
                    results = (await DB.ExecuteNonQuery() > 0);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.PortugeseInvoiceExport, "", ex);
                return false;
            }

            return results;
        }

        /// <summary>
        /// Deletes all mappings of one revenue centre and returns true if any row was removed.
        /// Errors are logged and return false.
        /// </summary>
        private static async Task<bool> removeRevCentreLink(int pPosRevenueID)
        {
            var results = false;
            var sql = "";
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    sql = "DELETE FROM GarletorPastelMappings WHERE PosRevenueID = " + pPosRevenueID.ToString();

                    DB.CreateCommand(sql, null);
                    DB.SetCommandTimeout(0);
                    results = (await DB.ExecuteNonQuery() > 0);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.PortugeseInvoiceExport, "", ex);
                return false;
            }

            return results;
        }
        #endregion

        /// <summary>
        /// Only accounting system 1 gets credentials; every other system gets two empty strings. A
        /// venue's own user name replaces the class-wide defaults, and the venue password comes
        /// with it even when that password is empty.
        /// </summary>
        private static void getCredentials(out string pUserName, out string pPassword)
        {
            pUserName = "";
            pPassword = "";
            if (GarletorCache.ActiveVenue.AccountingSystem == 1)
            {
                pUserName = mSageLiveUserName;
                pPassword = mSagePassword;
                if (!String.IsNullOrEmpty(GarletorCache.ActiveVenue.SageUserName))
                {
                    pUserName = GarletorCache.ActiveVenue.SageUserName;
                    pPassword = GarletorCache.ActiveVenue.SagePassword;
                }
            }

        }

        /// <summary>
        /// Returns the remote ID to use for pData, plus the remote code list so callers can reuse
        /// it. Example: pData has ID 0 and Name "Bar", and the list holds {ID 42, Name "Bar"}, so
        /// this returns (42, list) and pData["ID"] becomes 42. If pCheckDuplicate is false, or any
        /// exception occurs, the current ID is returned unchanged. pData is changed in place.
        /// </summary>
        private static async Task<ValueTuple<long, List<JObject>>> getSageID(JObject pData, string pRequestUrl, bool pCheckDuplicate, List<JObject> pCodes)
        {
            try
            {
                if (pCheckDuplicate)
                {
                    // Reconciliation runs for unsaved records (ID <= 0) and, whatever the ID, for
                    // the listed endpoints, whose existing IDs are also checked against the remote
                    // list.
                    if (Convert.ToInt64(pData["ID"]) <= 0 ||
                        pRequestUrl.StartsWith("Account/") ||
                        pRequestUrl.StartsWith("BankAccount/") ||
                        pRequestUrl.StartsWith("TaxType/") ||
                        pRequestUrl.StartsWith("CustomerCategory/") ||
                        pRequestUrl.StartsWith("Supplier/"))
                    {
                        // Negative IDs are reset to 0, except for tax types, which keep their
                        // negative value but still go through the name lookup below.
                        if (Convert.ToInt64(pData["ID"]) < 0 && !pRequestUrl.StartsWith("TaxType/"))
                            pData["ID"] = 0;

                        // The list is fetched only once. The caller gets it back in the result and
                        // can pass it in on later calls.
                        if (pCodes == null)
                            pCodes = getAllCodes(pRequestUrl);

                        // An empty remote list leaves the ID as it is.
                        if (pCodes.Count > 0)
                        {
                            // A positive ID that the remote service no longer has is stale: its
                            // local mapping is deleted and the ID cleared, so the record can be
                            // matched again by name.
                            if (Convert.ToInt64(pData["ID"]) > 0 && pCodes.FirstOrDefault(o => o["ID"] != null && Convert.ToInt64(o["ID"]) == Convert.ToInt64(pData["ID"])) == null)
                            {
                                await removeLink(Convert.ToInt64(pData["ID"]), pRequestUrl.StartsWith("Supplier/"));
                                pData["ID"] = 0;
                            }
                            // Unsaved or just-cleared records try to adopt an existing remote
                            // record rather than create a duplicate.
                            if (Convert.ToInt64(pData["ID"]) <= 0)
                            {
                                JObject code = null;
                                // Customer categories are matched on Description and everything
                                // else on Name, using exact, case-sensitive string comparison.
                                if (pRequestUrl.Contains("CustomerCategory"))
                                    code = pCodes.FirstOrDefault(o => o["Description"] != null && o["Description"].ToString() == pData["Description"].ToString());
                                else
                                    code = pCodes.FirstOrDefault(o => o["Name"] != null && o["Name"].ToString() == pData["Name"].ToString());
                                // When no remote record matches, the ID stays 0 or negative, which
                                // the caller reads as a new record.
                                if (code != null)
                                    pData["ID"] = code["ID"];
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.PortugeseInvoiceExport, "", ex);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.PortugeseInvoiceExport, "", ex);
            }

            // Runs after the catch blocks too, so a failed lookup still returns whatever ID pData
            // holds at that point.
            return new ValueTuple<long, List<JObject>>(Convert.ToInt64(pData["ID"]), pCodes);
        }

        /// <summary>
        /// Downloads every record of one remote list by paging. "Save" in the path is replaced with
        /// "Get". Example: "Account/Save" requests "Account/Get?$skip=0...", then $skip=100,
        /// $skip=200, and so on. Paging stops at the first page reporting ReturnedResults 0, or
        /// when a response, stream or body is missing. Web errors are not caught here; getSageID
        /// catches them.
        /// </summary>
        private static List<JObject> getAllCodes(string pRequestUrl)
        {
            var results = new List<JObject>();
            var pageNo = 0;

            // ServicePointManager is process-wide, so this sets TLS 1.2 for every later
            // HttpWebRequest in the process, not just these calls.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var userName = "";
            var password = "";
            // For accounting systems other than 1 both values stay empty, so the header below
            // still goes out with only the ":" separator encoded.
            getCredentials(out userName, out password);

            while (true)
            {
                // The page number goes up before the request is sent, so the next loop asks for
                // the next block of 100 whatever happens to this one.
                HttpWebRequest HttpWReq2 = (HttpWebRequest)WebRequest.Create(getURL() + pRequestUrl.Replace("Save", "Get") + "?$skip=" + (100 * pageNo).ToString() + "&apikey=" + getAPIKey() + "&companyid=" + GarletorCache.ActiveVenue.PastelCompanyID);
                pageNo += 1;

                // Basic authentication: "user:password" is encoded as UTF-8 and then as Base64.
                HttpWReq2.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
                HttpWReq2.KeepAlive = false;
                HttpWReq2.Timeout = 100000;
                HttpWReq2.Method = "GET";
                // Only accounting system 1 waits on the shared rate limiter before each page
                // request.
                if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                    RateLimiter.WaitUntilLimit();
                using (var respGET2 = HttpWReq2.GetResponse())
                {
                    if (respGET2 != null)
                    {
                        using (var streamGET2 = respGET2.GetResponseStream())
                        {
                            if (streamGET2 != null)
                            {
                                var reader2 = new StreamReader(streamGET2);
                                var content = reader2.ReadToEnd();
                                if (!String.IsNullOrEmpty(content))
                                {
                                    var o = JObject.Parse(content);
                                    // A page with zero results marks the end of the list. The cast
                                    // assumes ReturnedResults is present and numeric.
                                    if ((int)o["ReturnedResults"] == 0) break;
                                    // Only JSON objects under Results are kept. Pages are appended
                                    // in order, so earlier pages come first.
                                    results.AddRange(o["Results"].Children<JObject>());
                                    // Goes on to the next page. Only the checks inside the loop
                                    // end it.
                                    continue;
                                }
                            }
                        }
                    }
                    // Reached when the response, stream or body is missing or empty. The records
                    // gathered so far are returned.
                    break;
                }
            }

            return results;
        }
    }
}
