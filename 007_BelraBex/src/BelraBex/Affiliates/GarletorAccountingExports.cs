/*
 * Looks up identifiers that an external accounting system assigned to local records, reading them
 * from the GarletorPastelMappings table. The private lookups first check the cached active venue's
 * accounting system: Pastel venues get numeric IDs and PrieureApi venues get GUIDs, while any
 * other system gets the default value without a query. Each lookup opens its own database handler
 * and reads only the first row's first column. Exceptions are logged against the active venue
 * rather than thrown, so on failure or no match callers get the default of -1, Guid.Empty or an
 * empty string.
 */
using AutoMapper;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// A positive supplier ID is returned as it is. Otherwise, for example with pSupplierID 0
        /// and pAccountID 42, the supplier mapping column is looked up where AccountID is 42,
        /// giving -1 if none is found.
        /// </summary>
        private static async Task<long> getSupplierInternalID(long pSupplierID, int pAccountID)
        {
            if (pSupplierID > 0)
            {
                return pSupplierID;
            }
            else
            {
                return await getInternalID("AccountID", pAccountID.ToString(), true);
            }
        }

        /// <summary>
        /// pValue goes into the WHERE clause without quotes, so callers pass numeric text such as
        /// an ID. pField is the column name to compare.
        /// </summary>
        private static async Task<long> getInternalID(string pField, string pValue, bool pIsSupplier = false)
        {
            long internalID = -1;

            if (GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystem.Pastel)
            {
                return internalID;
            }

            try
            {
                // The supplier flag picks the column that is read, and only rows where that column
                // is not null can match.
                string field = pIsSupplier ? "Pastel_Supplier_InternalID" : "Pastel_InternalID";

                string SqlStmt = "" +
                    "SELECT TOP 1 " + 
                        "GarletorPastelMappings." + field + " " +
                    "FROM " +
                        "GarletorPastelMappings " +
                        "WITH (NOLOCK) " +
                    "WHERE " +
                        "GarletorPastelMappings." + pField + "=" + pValue + " AND " +
                        field + " IS NOT NULL";

                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SqlStmt, null);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            internalID = await DB.SQLGetLongId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // The error is swallowed after logging, so the caller gets -1 as if no mapping
                // existed.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex);
            }

            return internalID;
        }

        /// <summary>
        /// The GUID counterpart of getInternalID, used for PrieureApi venues. Unlike the numeric
        /// version, the value is quoted, with single quotes doubled and null treated as an empty
        /// string. The default is Guid.Empty, not null, even though the return type is nullable.
        /// </summary>
        private static async Task<Guid?> getInternalGUID(string pField, string pValue, bool pIsSupplier = false)
        {
            Guid? internalGUID = Guid.Empty;

            if (GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystem.PrieureApi)
            {
                return internalGUID;
            }

            try
            {
                string SqlStmt = "" +
                    "SELECT TOP 1 " +
                    "   GarletorPastelMappings.InternalGuid " +
                    "FROM " +
                    "   GarletorPastelMappings " +
                    "   WITH (NOLOCK) " +
                    "WHERE " +
                    "   GarletorPastelMappings." + pField + "='" + (pValue ?? string.Empty).Replace("'", "''") + "'";

                if (pIsSupplier)
                {
                    // For suppliers, a row only matches if its supplier GUID is set, but the
                    // column returned is still InternalGuid.
                    SqlStmt += " AND Pastel_Supplier_InternalGUID IS NOT NULL";
                }

                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SqlStmt, null);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            var guid = await DB.SQLGetGuid(SQLdta, 0);
                            internalGUID = guid;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex);
            }

            return internalGUID;
        }

        /// <summary>
        /// Finds a mapping GUID within one close where the pFieldName column equals any of the
        /// given transaction IDs. For example, [5, 9] with close 3 filters on "IN (5 , 9)" and
        /// "CloseID=3".
        /// </summary>
        private static async Task<Guid?> getInternalGUID(List<int> pTransactions, string pFieldName, int pCloseID)
        {
            Guid? internalGUID = Guid.Empty;

            if (GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystem.PrieureApi)
            {
                return internalGUID;
            }

            try
            {
                string strTransactions = string.Empty;

                // Puts the separator before every item except the first, so no trailing comma is
                // left.
                for (int t = 0; t < pTransactions.Count; t++)
                {
                    if (!string.IsNullOrEmpty(strTransactions))
                    {
                        strTransactions += " , ";
                    }

                    strTransactions += pTransactions[t].ToString();
                }

                // An empty list returns Guid.Empty before any query is sent, because "IN ()" is
                // not valid SQL.
                if (string.IsNullOrEmpty(strTransactions))
                {
                    return internalGUID;
                }

                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string SqlStmt =
                    "SELECT TOP 1 " +
                    "   GarletorPastelMappings.InternalGuid " +
                    "FROM " +
                    "   GarletorPastelMappings " +
                    "   WITH (NOLOCK) " +
                    "WHERE " +
                    "   GarletorPastelMappings." + pFieldName + " IN (" + strTransactions + ")" +
                    " AND CloseID=" + pCloseID.ToString();

                    DB.CreateCommand(SqlStmt, null);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            var guid = await DB.SQLGetGuid(SQLdta, 0);
                            internalGUID = guid;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex);
            }

            return internalGUID;
        }

        /// <summary>
        /// Returns an invoice's external reference as text, using the accounting system passed in
        /// rather than the cached venue's. Pastel matches on InvoiceID and PrieureApi on
        /// Post_InvoiceID. Any other system returns an empty string without a query.
        /// </summary>
        public static async Task<string> TaxInvoiceNumber(int pInvoiceID, int pAccountingSystem)
        {
            string taxNumber = string.Empty;

            try
            {
                string SqlStmt = "";

                switch (pAccountingSystem)
                {
                    case (int)AccountingSystem.Pastel:
                        SqlStmt = ""
                            + "SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) "
                            + "WHERE GarletorPastelMappings.InvoiceID = " + pInvoiceID.ToString();
                        break;
                    case (int)AccountingSystem.PrieureApi:
                        SqlStmt = ""
                            + "SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) "
                            + "WHERE GarletorPastelMappings.Post_InvoiceID = " + pInvoiceID.ToString();
                        break;
                    default:
                        return string.Empty;
                }

                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SqlStmt, null);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // The second switch reads the column in the type that matches the
                            // query chosen above.
                            switch (pAccountingSystem)
                            {
                                case (int)AccountingSystem.Pastel:
                                    var longId = await DB.SQLGetLongId(SQLdta, 0);
                                    // A non-positive ID becomes an empty string, so callers only
                                    // need to check for empty.
                                    taxNumber = longId > 0 ? longId.ToString() : string.Empty;
                                    break;
                                case (int)AccountingSystem.PrieureApi:
                                    var guid = await DB.SQLGetGuid(SQLdta, 0);
                                    // A null or empty GUID also becomes an empty string.
                                    taxNumber = !GarletorCache.GuidIsNullOrEmpty(guid) ? guid.ToString() : string.Empty;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // The log entry uses the cached venue's ID, and the result stays empty.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex);
            }

            return taxNumber;
        }
    }
}
