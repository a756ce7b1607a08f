/*
 * Reads and writes point-of-sale terminal records in SdPosTerminals, along with each terminal's
 * links from categories to storage areas and printers in SxCategoryStorageArea. Comma-separated id
 * columns become integer lists on load and are joined back into text on save. LoadAll and load
 * build terminal models row by row and then attach each terminal's category links, and each
 * category link pulls in its own subcategory rows. Save writes the terminal row, replaces all of
 * its category links in one transaction, and then reloads every terminal into SdlCache.Terminals.
 * The category-link checks near the end read that cached list, so they depend on it having been
 * filled.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public class SdhTerminal
    {
        /// <summary>
        /// Returns every terminal in the table, each with its category/storage/printer links
        /// attached. Any failure, including a non-numeric entry in the sales department or product
        /// type lists, is rethrown wrapped in a single "Could not load Terminals" exception.
        /// </summary>
        public static async Task<List<SdhTerminalModel>> LoadAll()
        {
            var terminals = new List<SdhTerminalModel>();
            try
            {
                // The column order here fixes the ordinal indexes used below, from 0 for
                // PosTerminalID to 21 for PosZapperSiteID. Adding or reordering a column means
                // renumbering every reader call in both this method and load.
                var sql = "SELECT PosTerminalID,VenueID,TerminalName,TerminalNo,RevGroup,SalesDepartments,IsActive,ProductTypes,Printer,ChequeReplacementID,ExcludeResSystem,IgnorePrintWarnings,TableQuickClose,ShowGratuityInvoice,ShowGratuityProForma,ShowSignatureInvoice,ShowSignatureProForma,FooterInvoice,FooterProForma,PrintRaw,TableTypeSelectionIDs,PosZapperSiteID FROM SdPosTerminals WITH (NOLOCK)";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
						{
							var term = new SdhTerminalModel();
							term.PosTerminalID = await DB.SQLGetId(SQLdta, 0);
							term.VenueID = await DB.SQLGetId(SQLdta, 1);
							term.TermName = await DB.SQLGetString(SQLdta, 2);
							// Only the terminal number is trimmed here. Lookups by number in
							// Load(string) and GetTerminalCategoryList compare against this
							// column.
							term.TermNo = (await DB.SQLGetString(SQLdta, 3)).Trim();
							term.RevGroup = await DB.SQLGetId(SQLdta, 4);
							term.IsActive = Convert.ToBoolean(SQLdta[6]);
							// The column holds ids such as "4,,9". Splitting gives "4", "" and
							// "9", and the empty pieces are skipped, so the result is [4, 9].
							// Convert.ToInt32 throws on any other non-numeric piece, which aborts
							// the whole load.
							string[] saldeps = (await DB.SQLGetString(SQLdta, 5)).Split(',');
							term.SalesDepartments = new List<int>();
							foreach (string sald in saldeps)
							{
								if (!String.IsNullOrEmpty(sald))
								{
									term.SalesDepartments.Add(Convert.ToInt32(sald));
								}
							}
							string[] prodTypes = (await DB.SQLGetString(SQLdta, 7)).Split(',');
							term.ProductTypes = new List<int>();
							foreach (string prodT in prodTypes)
							{
								if (!String.IsNullOrEmpty(prodT))
								{
									term.ProductTypes.Add(Convert.ToInt32(prodT));
								}
							}
							term.Printer = await DB.SQLGetString(SQLdta, 8);
							term.ChequeReplacementID = await DB.SQLGetId(SQLdta, 9);
							term.ExcludeResSystem = Convert.ToBoolean(SQLdta[10]);
							term.IgnorePrintWarnings = Convert.ToBoolean(SQLdta[11]);
							term.TableQuickClose = Convert.ToBoolean(SQLdta[12]);

                            // The four Show flags and PrintRaw default to true when the column is
                            // NULL, rather than false.
                            term.ShowGratuityInvoice = await SQLdta.IsDBNullAsync(13) ? true : SQLdta.GetBoolean(13);
                            term.ShowGratuityProForma = await SQLdta.IsDBNullAsync(14) ? true : SQLdta.GetBoolean(14);
							term.ShowSignatureInvoice = await SQLdta.IsDBNullAsync(15) ? true : SQLdta.GetBoolean(15);
							term.ShowSignatureProForma = await SQLdta.IsDBNullAsync(16) ? true : SQLdta.GetBoolean(16);
							term.FooterInvoice = await DB.SQLGetString(SQLdta, 17);
							term.FooterProForma = await DB.SQLGetString(SQLdta, 18);
							term.PrintRaw = await SQLdta.IsDBNullAsync(19) ? true : SQLdta.GetBoolean(19);
							// Unlike the two lists above, table type pieces go through TryParse,
							// so a bad entry is dropped instead of throwing. Save writes
							// "0,1,2,3,4,5," when the list is empty, and the trailing empty piece
							// is skipped here.
							string[] tableTypes = (await DB.SQLGetString(SQLdta, 20)).Split(',');
							term.TableTypeSelectionIDs = new List<int>();
							if (tableTypes != null)
							{
								foreach (string s in tableTypes)
								{
									int n;
									if (!String.IsNullOrEmpty(s) && Int32.TryParse(s, out n))
									{
										term.TableTypeSelectionIDs.Add(n);
									}
								}
							}
							term.PosZapperSiteID = await DB.SQLGetId(SQLdta, 21);
							terminals.Add(term);
						}
                    }
                }
                // Category links are fetched only after the terminal reader and its handler have
                // been disposed. Each lookup therefore opens its own handler instead of running
                // while the first result set is still open. The cost is one extra query per
                // terminal, plus one more per category for its subcategories.
                foreach (SdhTerminalModel t in terminals)
                {
                    var term = t;
                    term.CategoryStoragePrinterList = await getCategoryStoragePrinter(t.PosTerminalID);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Terminals", ex);
            }
            return terminals;
        }
        /// <summary>
        /// Loads the top-level category links for one terminal, meaning rows whose SubCategoryID is
        /// NULL. For each row it then queries that category's subcategory rows. It has no catch of
        /// its own, so errors reach the caller.
        /// </summary>
        static async Task<List<CategoryStoragePrinter>> getCategoryStoragePrinter(int pTerminalID)
        {
            var CSlist = new List<CategoryStoragePrinter>();
            CategoryStoragePrinter CS = new CategoryStoragePrinter();
            // The terminal id is formatted by DBUtils.SQLSetIdStr and appended straight into the
            // SQL text.
            string sql = "SELECT CategoryID, StorageAreaID, Printer, Printer2, CombinedPrint, UseRecipeStorageArea, RevenueCentreID FROM SxCategoryStorageArea WITH (NOLOCK)" + " WHERE TerminalID=" + DBUtils.SQLSetIdStr(pTerminalID) + " AND SubCategoryID IS NULL";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        CS.CategoryID = await DB.SQLGetId(SQLdta, 0);
                        CS.StorageAreaID = await DB.SQLGetId(SQLdta, 1);
                        CS.Printer = await DB.SQLGetString(SQLdta, 2);
                        CS.Printer2 = await DB.SQLGetString(SQLdta, 3);
                        CS.CombinedPrint = SQLdta.GetBoolean(4);
                        CS.UseRecipeStorageArea = SQLdta.GetBoolean(5);
                        CS.CategoryRevenueCentreID = await DB.SQLGetId(SQLdta, 6);
                        // This issues a further query for every category row, while the outer
                        // reader is still open.
                        CS.SubCategories = await getTerminalSubCategories(pTerminalID, CS.CategoryID);
                        CSlist.Add(CS);
                    }
                }
            }
            return CSlist;
        }
        /// <summary>
        /// Resolves a terminal number to its PosTerminalID and returns that terminal's category
        /// links. A null or empty number returns an empty list without touching the database. If no
        /// terminal matches, termId stays -1 and the list also stays empty.
        /// </summary>
        public static async Task<List<CategoryStoragePrinter>> GetTerminalCategoryList(string pPosTerminal)
        {
            var CSlist = new List<CategoryStoragePrinter>();
            if (string.IsNullOrEmpty(pPosTerminal))
            {
                return CSlist;
            }
            try
            {
                var termId = -1;
                string sql = "SELECT PosTerminalID FROM SdPosTerminals WITH (NOLOCK) WHERE TerminalNo = " + DBUtils.SQLString(pPosTerminal, false);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // Only the first matching row is read, so if several terminals share a
                        // number, the first one returned wins.
                        if (await SQLdta.ReadAsync())
                        {
                            termId = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
                if (termId > 0)
                {
                    CSlist = await getCategoryStoragePrinter(termId);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged against the currently active venue and then rethrown to
                // the caller.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SDG_Bug, "Could not get terminal categories for revenue center on a transaction", ex);
                throw ex;
            }
            return CSlist;
        }
        /// <summary>
        /// Returns the subcategory rows that share a terminal and category, each carrying its own
        /// revenue centre. Name is always blank here because the query selects no name column.
        /// </summary>
        static async Task<List<TerminalSubCategoryInfo>> getTerminalSubCategories(int pTerminalID, int pCategoryID)
        {
            var subCats = new List<TerminalSubCategoryInfo>();
            try
            {
                // Subcategory rows are the ones with a non-NULL SubCategoryID. Save writes them
                // with the parent category's storage area and printers, but only SubCategoryID and
                // RevenueCentreID are read back.
                string sql = "SELECT SubCategoryID, RevenueCentreID FROM SxCategoryStorageArea WITH (NOLOCK)" + " WHERE TerminalID=" + DBUtils.SQLSetIdStr(pTerminalID) + " AND CategoryID = " + DBUtils.SQLSetIdStr(pCategoryID) + " AND SubCategoryID IS NOT NULL";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var cat = new TerminalSubCategoryInfo();
                            cat.Name = "";
                            cat.SubCategoryID = await DB.SQLGetId(SQLdta, 0);
                            cat.RevenueCentreID = await DB.SQLGetId(SQLdta, 1);
                            subCats.Add(cat);
                            cat = new TerminalSubCategoryInfo();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SDG_Bug, "Could not getTerminalSubCategories", ex);
                throw ex;
            }
            return subCats;
        }
        /// <summary>
        /// Returns true when no terminal lacks a revenue centre. A terminal counts as lacking one
        /// when its RevGroup is zero or below and its number appears in
        /// SdTransactions.PosTerminalIDs. Otherwise it returns false, and pMessage lists the
        /// offending terminal names. The method runs synchronously and blocks on the async reader
        /// calls with .Result.
        /// </summary>
        public static bool TerminalsHasRevenueCentre(ReportAccountingType pReportType, int pReconID, out string pMessage, int pTerminalID = -1)
        {
            pMessage = string.Empty;
            string sql = "SELECT TerminalName FROM SdPosTerminals WITH (NOLOCK)";
            sql += " WHERE ((RevGroup <= 0) AND (TerminalNo IN (SELECT T.PosTerminalIDs FROM SdTransactions T WITH (NOLOCK) WHERE T.PosTerminalIDs IS NOT NULL";
            // The transaction filter applies only for a positive reconciliation id, or for -2 with
            // a Sage50 export. For example, Sage200Export with 15 appends " AND T.MonthEndID =
            // 15". Any other combination checks against all transactions.
            if (pReconID > 0 || (pReconID == -2 && pReportType == ReportAccountingType.Sage50Export))
            {
                switch (pReportType)
                {
                    case ReportAccountingType.Sage200Export:
                        sql += " AND T.MonthEndID = " + pReconID.ToString();
                        break;

                    case ReportAccountingType.Pastel10Export:
                        sql += " AND T.Pastel_ExportID = " + pReconID.ToString();
                        break;

                    case ReportAccountingType.Sage50Export:
                        sql += " AND T.SalesReconID = " + pReconID.ToString();
                        break;

                    // Report types not listed here add no filter, even when pReconID is positive.
                    default:
                        break;
                }
            }
            // These three parentheses close the inner subquery, the IN clause and the outer WHERE
            // group that were opened above, in that order.
            sql += ")))";
            // Only a positive terminal id narrows the result. The default of -1 checks every
            // terminal.
            if (pTerminalID > 0)
            {
                sql += " AND TerminalID=" + DBUtils.SQLSetIdStr(pTerminalID);
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                using (var SQLdta = DB.ExecuteReader().Result)
                {
                    while (SQLdta.Read())
                    {
                        // Each name is placed after a newline, so the message starts with a
                        // newline that separates it from the heading added below.
                        pMessage = pMessage + '\n' + DB.SQLGetString(SQLdta, 0).Result;
                    }
                }
            }
            if (!string.IsNullOrEmpty(pMessage))
            {
                pMessage = "Please specify a revenue centre for the following terminal(s) and then try again." + pMessage;
            }
            return string.IsNullOrEmpty(pMessage);
        }
        /// <summary>
        /// A non-positive id returns an empty model without querying the database. The caller
        /// cannot tell this apart from a missing row, except by the model's unset fields.
        /// </summary>
        public static async Task<SdhTerminalModel> Load(int pTerminalID)
        {
            if (pTerminalID <= 0)
            {
                return new SdhTerminalModel();
            }
            return await load(" WHERE PosTerminalID = " + DBUtils.SQLSetIdStr(pTerminalID));
        }
        /// <summary>
        /// A null or empty number returns an empty model without querying. Otherwise the number is
        /// quoted by DBUtils.SQLString and matched exactly against TerminalNo.
        /// </summary>
        public static async Task<SdhTerminalModel> Load(string pTerminalNo)
        {
            if (String.IsNullOrEmpty(pTerminalNo))
            {
                return new SdhTerminalModel();
            }
            return await load(" WHERE TerminalNo = " + DBUtils.SQLString(pTerminalNo, false));
        }
        /// <summary>
        /// Builds a single terminal from the first row matching the given WHERE clause, using the
        /// same column list and parsing rules as LoadAll. If no row matches, the model keeps its
        /// defaults. The category lookup below still runs with that model's unset PosTerminalID.
        /// </summary>
        static async Task<SdhTerminalModel> load(string pWhere)
        {
            var term = new SdhTerminalModel();
            string sql = "SELECT PosTerminalID,VenueID,TerminalName,TerminalNo,RevGroup,SalesDepartments,IsActive,ProductTypes,Printer,ChequeReplacementID,ExcludeResSystem,IgnorePrintWarnings,TableQuickClose,ShowGratuityInvoice,ShowGratuityProForma,ShowSignatureInvoice,ShowSignatureProForma,FooterInvoice,FooterProForma,PrintRaw,TableTypeSelectionIDs,PosZapperSiteID FROM SdPosTerminals WITH (NOLOCK)" + pWhere;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        term.PosTerminalID = await DB.SQLGetId(SQLdta, 0);
                        term.VenueID = await DB.SQLGetId(SQLdta, 1);
                        // Here the name is trimmed as well as the number, while LoadAll trims only
                        // the number.
                        term.TermName = (await DB.SQLGetString(SQLdta, 2)).Trim();
                        term.TermNo = (await DB.SQLGetString(SQLdta, 3)).Trim();
                        term.RevGroup = await DB.SQLGetId(SQLdta, 4);
                        term.IsActive = Convert.ToBoolean(SQLdta[6]);
                        term.Printer = await DB.SQLGetString(SQLdta, 8);
                        term.ChequeReplacementID = await DB.SQLGetId(SQLdta, 9);
                        term.ExcludeResSystem = Convert.ToBoolean(SQLdta[10]);
                        term.IgnorePrintWarnings = Convert.ToBoolean(SQLdta[11]);
                        term.TableQuickClose = Convert.ToBoolean(SQLdta[12]);
                        term.ShowGratuityInvoice = await SQLdta.IsDBNullAsync(13) ? true : SQLdta.GetBoolean(13);
                        term.ShowGratuityProForma = await SQLdta.IsDBNullAsync(14) ? true : SQLdta.GetBoolean(14);
                        term.ShowSignatureInvoice = await SQLdta.IsDBNullAsync(15) ? true : SQLdta.GetBoolean(15);
                        term.ShowSignatureProForma = await SQLdta.IsDBNullAsync(16) ? true : SQLdta.GetBoolean(16);
                        term.FooterInvoice = await DB.SQLGetString(SQLdta, 17);
                        term.FooterProForma = await DB.SQLGetString(SQLdta, 18);
                        term.PrintRaw = await SQLdta.IsDBNullAsync(19) ? true : SQLdta.GetBoolean(19);
                        string[] tableTypes = (await DB.SQLGetString(SQLdta, 20)).Split(',');
                        term.TableTypeSelectionIDs = new List<int>();
                        if (tableTypes != null)
                        {
                            foreach (string s in tableTypes)
                            {
                                int n;
                                if (!String.IsNullOrEmpty(s) && Int32.TryParse(s, out n))
                                {
                                    term.TableTypeSelectionIDs.Add(n);
                                }
                            }
                        }
                        string[] saldeps = (await DB.SQLGetString(SQLdta, 5)).Split(',');
                        term.SalesDepartments = new List<int>();
                        foreach (string sald in saldeps)
                        {
                            if (!String.IsNullOrEmpty(sald))
                            {
                                term.SalesDepartments.Add(Convert.ToInt32(sald));
                            }
                        }
                        string[] prodTypes = (await DB.SQLGetString(SQLdta, 7)).Split(',');
                        term.ProductTypes = new List<int>();
                        foreach (string prodT in prodTypes)
                        {
                            if (!String.IsNullOrEmpty(prodT))
                            {
                                term.ProductTypes.Add(Convert.ToInt32(prodT));
                            }
                        }
                        term.PosZapperSiteID = await DB.SQLGetId(SQLdta, 21);
                    }
                }
            }
            // Category links are loaded after the reader block has closed, just as in LoadAll.
            term.CategoryStoragePrinterList = await getCategoryStoragePrinter(term.PosTerminalID);
            return term;
        }
        /// <summary>
        /// Inserts a new terminal when PosTerminalID is zero or below, and updates the existing row
        /// otherwise. It then deletes all of that terminal's category links and rewrites them from
        /// the model. Errors are logged and rolled back, not rethrown, so callers must check Saved.
        /// Whatever the outcome, the terminal cache is reloaded before the model is returned.
        /// </summary>
        public static async Task<SdhTerminalModel> Save(SdhTerminalModel pModel)
        {
            pModel.Saved = false;
            string prodTypes = "";
            if (pModel.ProductTypes != null)
            {
                foreach (var prodTypeID in pModel.ProductTypes)
                {
                    // Builds a comma-joined list. For [3, 7] this gives "3,7," and the trailing
                    // comma is removed below, leaving "3,7". An empty list leaves an empty string.
                    prodTypes += prodTypeID.ToString() + ",";
                }
                // A single id such as 5 yields "5," with length 2, so the comma is still removed.
                // An empty string has length 0 and is left as is.
                if (prodTypes.Length > 1)
                {
                    prodTypes = prodTypes.Substring(0, prodTypes.Length - 1);
                }
            }
            string tableTypes = string.Empty;
            if (pModel.TableTypeSelectionIDs != null && pModel.TableTypeSelectionIDs.Count > 0)
            {
                foreach (int n in pModel.TableTypeSelectionIDs)
                {
                    tableTypes += n.ToString() + ",";
                }
                if (!String.IsNullOrEmpty(tableTypes))
                {
                    tableTypes = tableTypes.Remove(tableTypes.Length - 1);
                }
            }
            else
            {
                // With no table types selected, this fixed default is stored, complete with its
                // trailing comma. On load the comma produces an empty piece, which is skipped.
                tableTypes = "0,1,2,3,4,5,";
            }
            if (pModel.VenueID <= 0)
            {
                // A model without a venue is assigned to the currently active venue in SdlCache.
                pModel.VenueID = SdlCache.ActiveVenue.VenueID;
            }
            string SQLstr = "";
            if (pModel.PosTerminalID <= 0)
            {
                // New terminals take their id from SdlSequence, not from the database. The model
                // keeps that id even if the insert later fails.
                pModel.PosTerminalID = await SdlSequence.GetNextValue("SdPosTerminals");
                // The insert trims the name and number, writes PrintRaw as false whatever the
                // model holds, and does not include the SalesDepartments column.
                SQLstr = "INSERT INTO SdPosTerminals (PosTerminalID,VenueID,TerminalName,TerminalNo,RevGroup,IsActive,ProductTypes,Printer,ChequeReplacementID,ExcludeResSystem,IgnorePrintWarnings,TableQuickClose,ShowGratuityInvoice,ShowGratuityProForma,ShowSignatureInvoice,ShowSignatureProForma,FooterInvoice,FooterProForma,PrintRaw,TableTypeSelectionIDs,PosZapperSiteID) VALUES (" + DBUtils.SQLSetIdStr(pModel.PosTerminalID) + "," + DBUtils.SQLSetIdStr(pModel.VenueID) + "," + DBUtils.SQLString(pModel.TermName.Trim(), false) + "," + DBUtils.SQLString(pModel.TermNo.Trim(), false) + "," + DBUtils.SQLSetIdStr(pModel.RevGroup) + "," + DatabaseHandler.SQLBoolean(pModel.IsActive) + "," + DBUtils.SQLString(prodTypes, true) + "," + DBUtils.SQLString(pModel.Printer, true) + "," + DBUtils.SQLSetIdStr(pModel.ChequeReplacementID) + "," + DatabaseHandler.SQLBoolean(pModel.ExcludeResSystem) + "," + DatabaseHandler.SQLBoolean(pModel.IgnorePrintWarnings) + "," + DatabaseHandler.SQLBoolean(pModel.TableQuickClose) + "," + DatabaseHandler.SQLBoolean(pModel.ShowGratuityInvoice) + "," + DatabaseHandler.SQLBoolean(pModel.ShowGratuityProForma) + "," + DatabaseHandler.SQLBoolean(pModel.ShowSignatureInvoice) + "," + DatabaseHandler.SQLBoolean(pModel.ShowSignatureProForma) + "," + DBUtils.SQLString(pModel.FooterInvoice, true) + "," + DBUtils.SQLString(pModel.FooterProForma, true) + "," + DatabaseHandler.SQLBoolean(false) + "," + DBUtils.SQLString(tableTypes, true) + "," + DBUtils.SQLSetIdStr(pModel.PosZapperSiteID) + ")";
            }
            else
            {
                // The update also writes PrintRaw as false and leaves SalesDepartments unchanged.
                // Unlike the insert, it passes the name and number without trimming.
                SQLstr = "UPDATE SdPosTerminals SET VenueID=" + DBUtils.SQLSetIdStr(pModel.VenueID) + ",TerminalName=" + DBUtils.SQLString(pModel.TermName, false) + ",TerminalNo=" + DBUtils.SQLString(pModel.TermNo, false) + ",RevGroup=" + DBUtils.SQLSetIdStr(pModel.RevGroup) + ",IsActive=" + DatabaseHandler.SQLBoolean(pModel.IsActive) + ",ProductTypes=" + DBUtils.SQLString(prodTypes, true) + ",Printer=" + DBUtils.SQLString(pModel.Printer, true) + ",ChequeReplacementID=" + DBUtils.SQLSetIdStr(pModel.ChequeReplacementID) + ",ExcludeResSystem=" + DatabaseHandler.SQLBoolean(pModel.ExcludeResSystem) + ",IgnorePrintWarnings=" + DatabaseHandler.SQLBoolean(pModel.IgnorePrintWarnings) + ",TableQuickClose=" + DatabaseHandler.SQLBoolean(pModel.TableQuickClose) + ",ShowGratuityInvoice=" + DatabaseHandler.SQLBoolean(pModel.ShowGratuityInvoice) + ",ShowGratuityProForma=" + DatabaseHandler.SQLBoolean(pModel.ShowGratuityProForma) + ",ShowSignatureInvoice=" + DatabaseHandler.SQLBoolean(pModel.ShowSignatureInvoice) + ",ShowSignatureProForma=" + DatabaseHandler.SQLBoolean(pModel.ShowSignatureProForma) + ",FooterInvoice=" + DBUtils.SQLString(pModel.FooterInvoice, true) + ",FooterProForma=" + DBUtils.SQLString(pModel.FooterProForma, true) + ",PrintRaw=" + DatabaseHandler.SQLBoolean(false) + ",TableTypeSelectionIDs=" + DBUtils.SQLString(tableTypes, true) + ",PosZapperSiteID=" + DBUtils.SQLSetIdStr(pModel.PosZapperSiteID) + " WHERE PosTerminalID=" + pModel.PosTerminalID;
            }
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            // The terminal row, the delete of old links and every new link insert share this
            // transaction, so any failure rolls all of them back together.
            System.Data.Common.DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                DB.CreateCommand(SQLstr, dbTran);
                // Saved is reassigned after each later statement. Its final value reflects the
                // last statement that ran, unless an exception skips the rest.
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
                // Existing links, both top-level and subcategory rows, are removed before the
                // model's list is written. A null list therefore leaves the terminal with no links
                // at all.
                string delSQLstr = "DELETE FROM SxCategoryStorageArea WHERE TerminalID=" + DBUtils.SQLSetIdStr(pModel.PosTerminalID);
                DB.CreateCommand(delSQLstr, dbTran);
                await DB.ExecuteNonQuery();
                if (pModel.CategoryStoragePrinterList != null)
                {
                    for (int i = 0; i < pModel.CategoryStoragePrinterList.Count; i++)
                    {
                        // Top-level category rows are written with SubCategoryID -1, which is
                        // passed through DBUtils.SQLSetIdStr.
                        SQLstr = await categoryInsertString(pModel.PosTerminalID, pModel.CategoryStoragePrinterList[i].CategoryID, pModel.CategoryStoragePrinterList[i].StorageAreaID, pModel.CategoryStoragePrinterList[i].Printer, pModel.CategoryStoragePrinterList[i].Printer2, pModel.CategoryStoragePrinterList[i].CombinedPrint, pModel.CategoryStoragePrinterList[i].UseRecipeStorageArea, pModel.CategoryStoragePrinterList[i].CategoryRevenueCentreID, -1);
                        DB.CreateCommand(SQLstr, dbTran);
                        pModel.Saved = await DB.ExecuteNonQuery() > 0;
                    }
                    // Subcategory rows are written in a second pass. Each repeats its parent's
                    // storage area, printers and flags, but uses the subcategory's own revenue
                    // centre and id.
                    for (int i = 0; i < pModel.CategoryStoragePrinterList.Count; i++)
                    {
                        if (pModel.CategoryStoragePrinterList[i].SubCategories != null)
                        {
                            CategoryStoragePrinter cat = pModel.CategoryStoragePrinterList[i];
                            foreach (TerminalSubCategoryInfo sub in cat.SubCategories)
                            {
                                SQLstr = await categoryInsertString(pModel.PosTerminalID, pModel.CategoryStoragePrinterList[i].CategoryID, pModel.CategoryStoragePrinterList[i].StorageAreaID, pModel.CategoryStoragePrinterList[i].Printer, pModel.CategoryStoragePrinterList[i].Printer2, pModel.CategoryStoragePrinterList[i].CombinedPrint, pModel.CategoryStoragePrinterList[i].UseRecipeStorageArea, sub.RevenueCentreID, sub.SubCategoryID);
                                DB.CreateCommand(SQLstr, dbTran);
                                pModel.Saved = await DB.ExecuteNonQuery() > 0;
                            }
                        }
                    }
                }
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UserDefined, "", ex);
                // Rollback is attempted only while the transaction still has a connection.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            // The cache is rebuilt from the database even after a failed save, so it reflects what
            // was actually stored. An exception from LoadAll here does propagate to the caller.
            SdlCache.Terminals = await LoadAll();

            return pModel;
        }
        /// <summary>
        /// Returns the INSERT text for one link row. It fetches a new LinkID from SdlSequence on
        /// every call, so each row written by Save costs one sequence value.
        /// </summary>
        static async Task<string> categoryInsertString(int pPosTermID, int pCategoryID, int pStorageAreaID, string pPrinter1, string pPrinter2, bool pCombinedPrinter, bool pUseRecipe, int pRevenueCentreID, int pSubCategoryID)
        {
            var linkID = await SdlSequence.GetNextValue("SxCategoryStorageArea");
            return "INSERT INTO SxCategoryStorageArea (LinkID,TerminalID, CategoryID, StorageAreaID, Printer, Printer2, CombinedPrint, UseRecipeStorageArea, RevenueCentreID, SubCategoryID) VALUES (" + linkID.ToString() + "," + DBUtils.SQLSetIdStr(pPosTermID) + "," + DBUtils.SQLSetIdStr(pCategoryID) + "," + DBUtils.SQLSetIdStr(pStorageAreaID) + "," + DBUtils.SQLString(pPrinter1, true) + "," + DBUtils.SQLString(pPrinter2, true) + "," + DatabaseHandler.SQLBoolean(pCombinedPrinter) + "," + DatabaseHandler.SQLBoolean(pUseRecipe) + "," + DBUtils.SQLSetIdStr(pRevenueCentreID) + "," + DBUtils.SQLSetIdStr(pSubCategoryID) + ")";
        }

        /// <summary>
        /// Lists the names of the printers installed on this machine, in the order
        /// PrinterSettings.InstalledPrinters returns them. Any exception from the printer
        /// enumeration is swallowed and yields whatever names were collected before it, often an
        /// empty list.
        /// </summary>
        public static List<string> loadTerminalPrinters()
        {
            var printerNames = new List<string>();
            try
            {
                if ((PrinterSettings.InstalledPrinters != null) && (PrinterSettings.InstalledPrinters.Count > 0))
                {
                    for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
                    {
                        printerNames.Add(PrinterSettings.InstalledPrinters[i]);
                    }
                }
            }
            catch
            {
            }

            return printerNames;
        }

        /// <summary>
        /// Checks the cached terminals, not the database, for any link whose CategoryID equals the
        /// given product type id and whose storage area also matches. Each cached terminal must
        /// have a non-null CategoryStoragePrinterList.
        /// </summary>
        public static bool IsCategoryAndStorageLinkedToTerminal(int pProductTypeID, int pStorageAreaID)
        {
            return SdlCache.Terminals.Any(t1 => t1.CategoryStoragePrinterList.Any(t => (t.CategoryID == pProductTypeID) && (t.StorageAreaID == pStorageAreaID)));
        }

        /// <summary>
        /// Same check as above, but it succeeds when any one of the given product type ids matches
        /// a link on the given storage area.
        /// </summary>
        public static bool IsCategoryAndStorageLinkedToTerminal(List<int> pProductTypeIDs, int pStorageAreaID)
        {
            return SdlCache.Terminals.Any(t1 => t1.CategoryStoragePrinterList.Any(t => pProductTypeIDs.Contains(t.CategoryID) && (t.StorageAreaID == pStorageAreaID)));
        }

        /// <summary>
        /// Maps the Kitchen, Menu and Web app types to fixed terminal ids (1100, 1101 and 1099) and
        /// to the matching DefaultTerminalNo name. Any other app type gets an ActiveTerminalInfo
        /// with no values set here.
        /// </summary>
        public static ActiveTerminalInfo GetTerminalInfo(ShAppTypes pTerminal)
        {
            var info = new ActiveTerminalInfo();
            if (pTerminal == ShAppTypes.Kitchen)
            {
                info.POSTerminalID = 1100;
                info.TerminalNo = DefaultTerminalNo.KitchenMenu.ToString();
            }
            else if (pTerminal == ShAppTypes.Menu)
            {
                info.POSTerminalID = 1101;
                info.TerminalNo = DefaultTerminalNo.LocalMenu.ToString();
            }
            else if (pTerminal == ShAppTypes.Web)
            {
                info.POSTerminalID = 1099;
                info.TerminalNo = DefaultTerminalNo.Web.ToString();
            }

            return info;
        }
    }
}
