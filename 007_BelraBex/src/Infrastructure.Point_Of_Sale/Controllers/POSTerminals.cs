/*
 * Lists and updates point-of-sale terminals. GetTerminals filters the terminals held in SdlCache,
 * and GetDataAsync wraps that filter in a thread-pool task for asynchronous callers.
 * SaveTerminalInfo writes one terminal's settings to SdPosTerminals with a single UPDATE. When a
 * row changed, it reloads every terminal into SdlCache.Terminals so later reads see the new
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class TerminalsController
    {
        public async Task<List<SdhTerminalModel>> GetDataAsync()
        {
            try
            {
                return await Task.Run(() => new List<SdhTerminalModel>(GetTerminals()));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Application_Error, "Could not get terminal data async: ", ex);
                throw new Exception("Could not get terminal data async", ex);
            }
        }

        public static List<SdhTerminalModel> GetTerminals()
        {
            // Keeps active terminals whose upper-cased name is not TERMINAL 1, TERMINAL 2 or
            // POSADMIN, so the name match ignores letter case, and sorts the rest by name.
            return SdlCache.Terminals
                .Where(T => T.IsActive && T.TermName.ToUpper() != "TERMINAL 1" && T.TermName.ToUpper() != "TERMINAL 2" && T.TermName.ToUpper() != "POSADMIN")
                .OrderBy(a => a.TermName).ToList();
        }

        public static async Task<bool> SaveTerminalInfo(SdhTerminalModel pTerminal)
        {
            try
            {
                string lCmd = null;
                // Joins the selected table type IDs into a comma list: IDs 3 and 5 give "3,5," and
                // the trailing comma is then removed, leaving "3,5". With a null or empty
                // selection, lCmd stays null.
                if (pTerminal.TableTypeSelectionIDs != null && pTerminal.TableTypeSelectionIDs.Count > 0)
                {
                    foreach (var sel in pTerminal.TableTypeSelectionIDs)
                    {
                        lCmd += sel + ",";
                    }
					if (!String.IsNullOrEmpty (lCmd))
						lCmd = lCmd.Remove (lCmd.Length - 1);
                    
                }
                // Every listed column is rewritten, so fields the caller left at their defaults
                // overwrite the stored values; the row is chosen by PosTerminalID alone.
                var updateStr = "UPDATE SdPosTerminals SET " +
						" ChequeReplacementID=" + DBUtils.SQLSetIdStr(pTerminal.ChequeReplacementID) +
                        ",ExcludeResSystem=" + DatabaseHandler.SQLBoolean(pTerminal.ExcludeResSystem) +
                        ",IgnorePrintWarnings=" + DatabaseHandler.SQLBoolean(pTerminal.IgnorePrintWarnings) +
                        ",TableQuickClose=" + DatabaseHandler.SQLBoolean(pTerminal.TableQuickClose) +
                        ",ShowGratuityInvoice=" + DatabaseHandler.SQLBoolean(pTerminal.ShowGratuityInvoice) +
                        ",ShowGratuityProForma=" + DatabaseHandler.SQLBoolean(pTerminal.ShowGratuityProForma) +
                        ",ShowSignatureProForma=" + DatabaseHandler.SQLBoolean(pTerminal.ShowSignatureProForma) +
                        ",ShowSignatureInvoice=" + DatabaseHandler.SQLBoolean(pTerminal.ShowSignatureInvoice) +
						",FooterInvoice=" + DBUtils.SQLString(pTerminal.FooterInvoice, true) +
                        ",FooterProForma=" + DBUtils.SQLString(pTerminal.FooterProForma, true) +
                        ",PrintRaw=" + DatabaseHandler.SQLBoolean(pTerminal.PrintRaw) +
                        ",VenueID=" + DBUtils.SQLSetIdStr(pTerminal.VenueID) +
                        ",TableTypeSelectionIDs=" + DBUtils.SQLString(lCmd, true) +
                        ",PosZapperSiteID=" + DBUtils.SQLSetIdStr(pTerminal.PosZapperSiteID) +
                        " WHERE PosTerminalID=" + pTerminal.PosTerminalID;
                var isUpdate = false;

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(updateStr);
                    // Success means at least one row was affected; an unknown PosTerminalID
                    // updates nothing and the method falls through to return false.
                    isUpdate = (await DB.ExecuteNonQuery() > 0);
                }
                if (isUpdate)
                {
                    // The cache is refreshed only after a successful update, from a full reload of
                    // all terminals.
                    SdlCache.Terminals = await SdhTerminal.LoadAll();
                    return true;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Application_Error, "Could not save posterminal info: ", ex);
                throw new Exception("Could not save posterminal info", ex);
            }
            return false;
        }
    }
}
