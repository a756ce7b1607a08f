using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Sets the accounting package's tax type on the export's lines (as setTaxTypeID sets SdTransactions.TaxTypeID for
        /// the export): payments carry none, untaxed lines the zero tax item, accommodation the accommodation tax item,
        /// expenses the expenses tax item, the rest the tax mapping of their tax (SdlPastelMappings), else the zero item.
        /// The lines are changed in the list the post data holds.
        /// </summary>
        internal static async Task<(bool, string)> setTaxTypeID(int pExportID, AccountingPostData pData, string pMessage)
        {
            if (pData.LineItems == null || pData.LineItems.Count == 0)
                return (true, pMessage);
            try
            {
                Dictionary<int, (long ID, string Code)> mappings = new Dictionary<int, (long, string)>();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand("SELECT TaxID,Pastel_InternalID,InternalCode FROM SdlPastelMappings WITH (NOLOCK) WHERE TaxID IS NOT NULL AND CloseID IS NULL");
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int taxID = await DB.SQLGetId(SQLdta, 0);
                            if (!mappings.ContainsKey(taxID))
                                mappings[taxID] = (await DB.SQLGetLongId(SQLdta, 1), await DB.SQLGetString(SQLdta, 2));
                        }
                    }
                }

                for (int i = 0; i < pData.LineItems.Count; i++)
                {
                    AccountingLineItem line = pData.LineItems[i];
                    if (line.IsPayment || line.PaymentTypeID > 0)
                        line.TaxTypeID = 0;
                    else if (line.TaxPerc == 0)
                        line.TaxTypeID = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                    else if (line.IsAccom)
                        line.TaxTypeID = SdlCache.ActiveVenue.PastelAccommodationTaxItemID;
                    else if (line.ExpenseTypeID > 0)
                        line.TaxTypeID = SdlCache.ActiveVenue.PastelExpensesTaxItemID;
                    else if (mappings.TryGetValue(line.TaxID, out var mapping) && mapping.ID > 0)
                    {
                        line.TaxTypeID = mapping.ID;
                        line.TaxTypeCode = mapping.Code;
                    }
                    else
                        line.TaxTypeID = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                    pData.LineItems[i] = line;
                }
                return (true, pMessage);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PastelAccountingExports, "SdlAccountingExports.setTaxTypeID export " + pExportID, ex, false);
                return (false, ex.Message);
            }
        }
    }
}
