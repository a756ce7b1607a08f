/*
 * Reads and writes rows of the GRVImportMappings table, which tie a vendor's product text to a
 * ProductID and are keyed either by vendor or by the configured ESD device plus an invoice number.
 * Both loaders open a database handler, stream the reader and turn each row into a model, reading
 * columns by position in SELECT order. Any failure is logged and rethrown wrapped in a generic
 * exception. Saving runs in one transaction: earlier rows are deleted, then each item is inserted
 * under a new sequence ID, and each item's Saved flag records whether its insert wrote a row.
 */
using Infrastructure.Common.Models;
using Logging;
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;

namespace BelraBex
{
  public class GRVImportMapping
  {
    /// <summary>
    /// A vendor ID of zero or below returns an empty list without touching the database.
    /// </summary>
    public static async Task<List<GRVImportMappingCodeModel>> LoadGRVImportMappings(int pVendorID)
    {
      List<GRVImportMappingCodeModel> arrGRVImportMappingsCodes = new List<GRVImportMappingCodeModel>();
      if (pVendorID <= 0)
        return arrGRVImportMappingsCodes;
      try
      {
        // WITH (NOLOCK) is a SQL Server hint that reads without shared locks, so rows from
        // uncommitted transactions can appear.
        string sQuery = "SELECT VendorProduct, ProductID, QTYPack FROM GRVImportMappings WITH (NOLOCK) WHERE VendorID = " + pVendorID.ToString();
        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
        {
          DB.CreateCommand(sQuery);
          using (DbDataReader SQLdta = await DB.ExecuteReader(true))
          {
            while (await SQLdta.ReadAsync())
            {
              // VendorID comes from the argument rather than from the row, and ESDDeviceID and
              // InvoiceNo are left at their defaults.
              arrGRVImportMappingsCodes.Add(new GRVImportMappingCodeModel()
              {
                VendorID = pVendorID,
                VendorProduct = await DB.SQLGetString(SQLdta, 0),
                ProductID = await DB.SQLGetId(SQLdta, 1),
                QTYPack = await DB.SQLGetId(SQLdta, 2),
              });
            }
          }
        }
      }
      catch (Exception ex)
      {
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GRVImport, "", ex);
        // Callers see "Could not load mappings" with the original error kept as InnerException.
        throw new Exception("Could not load mappings", ex);
      }
      return arrGRVImportMappingsCodes;
    }

    /// <summary>
    /// Returns an empty list when the invoice number is null or empty or no ESD device ID above
    /// zero is configured in SdlCache. The third column here is ItemSequence rather than QTYPack.
    /// </summary>
    public static async Task<List<GRVImportMappingCodeModel>> LoadESDGRVImportMappings(string pInvoiceNo)
    {
      List<GRVImportMappingCodeModel> arrGRVImportMappingsCodes = new List<GRVImportMappingCodeModel>();
      if (String.IsNullOrEmpty(pInvoiceNo))
        return arrGRVImportMappingsCodes;
      if (SdlCache.Interfaces.ESDDeviceID <= 0)
        return arrGRVImportMappingsCodes;
      try
      {
        string sQuery = "SELECT VendorProduct, ProductID, ItemSequence FROM GRVImportMappings WITH (NOLOCK) WHERE " +
                        "ESDDeviceID = " + SdlCache.Interfaces.ESDDeviceID + " AND InvoiceNo=@InvoiceNo";
        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
        {
          DB.CreateCommand(sQuery);
          DB.AddParameter("@InvoiceNo", System.Data.DbType.String, pInvoiceNo, System.Data.ParameterDirection.Input);
          using (DbDataReader SQLdta = await DB.ExecuteReader(true))
          {
            while (await SQLdta.ReadAsync())
            {
              arrGRVImportMappingsCodes.Add(new GRVImportMappingCodeModel()
              {
                VendorProduct = await DB.SQLGetString(SQLdta, 0),
                ProductID = await DB.SQLGetId(SQLdta, 1),
                ItemSequence = await DB.SQLGetId(SQLdta, 2),
                InvoiceNo = pInvoiceNo,
              });
            }
          }
        }
      }
      catch (Exception ex)
      {
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GRVImport, "", ex);
        throw new Exception("Could not load mappings", ex);
      }
      return arrGRVImportMappingsCodes;
    }

    /// <summary>
    /// A null list is returned as null with no database work. An empty list fails at index 0 inside
    /// the try, so it is logged, rolled back and rethrown.
    /// </summary>
    public static async Task<List<GRVImportMappingCodeModel>> SaveGRVImportMappings(List<GRVImportMappingCodeModel> pGRVImportMappingCodes)
    {
      if (pGRVImportMappingCodes != null)
      {
        IDatabase DB = DatabaseHandler.GetDatabaseHandler();
        DbTransaction dbTran = await DB.BeginTransaction();
        String sQuery = "";

        try
        {
          // Only the first item decides ESD mode. In that mode one delete runs before the loop,
          // removing rows for that device and the first item's VendorProduct.
          if (pGRVImportMappingCodes[0].ESDDeviceID > 0)
          {
            // Delete Existing Mappings
            sQuery = "DELETE FROM GRVImportMappings WHERE ESDDeviceID = " + pGRVImportMappingCodes[0].ESDDeviceID + 
                     " AND VendorProduct = @VendorProduct";
            DB.CreateCommand(sQuery, dbTran);
            DB.AddParameter("@VendorProduct", System.Data.DbType.String, pGRVImportMappingCodes[0].VendorProduct ?? "", System.Data.ParameterDirection.Input);
            await DB.ExecuteNonQuery();
          }          

          for (int i = 0; i < pGRVImportMappingCodes.Count; i++)
          {
            // Reset first so an item whose insert fails or writes nothing stays false.
            pGRVImportMappingCodes[i].Saved = false;

            // Items without an ESD device each delete the rows for their own vendor and invoice
            // number before inserting.
            if (pGRVImportMappingCodes[i].ESDDeviceID <= 0)
            {
              // Delete Existing Mappings
              sQuery = "DELETE FROM GRVImportMappings WHERE VendorID = " + pGRVImportMappingCodes[i].VendorID + 
                       " AND InvoiceNo = @InvoiceNo";
              DB.CreateCommand(sQuery, dbTran);
              DB.AddParameter("@InvoiceNo", System.Data.DbType.String, pGRVImportMappingCodes[i].InvoiceNo ?? "", System.Data.ParameterDirection.Input);
              await DB.ExecuteNonQuery();
            }
            
            // Add New Mappings
            int iNextID = await SdlSequence.GetNextValue("GRVImportMappings");
            sQuery = "INSERT INTO GRVImportMappings (GRVImportMappingID,VendorID,VendorProduct,ProductID,QTYPack,ESDDeviceID,InvoiceNo,ItemSequence) SELECT " +
                     DBUtils.SQLSetIdStr(iNextID) + "," +
                     DBUtils.SQLSetIdStr(pGRVImportMappingCodes[i].VendorID >= 0 ? pGRVImportMappingCodes[i].VendorID: 0) + "," +
                     DBUtils.SQLString(pGRVImportMappingCodes[i].VendorProduct) + "," +
                     DBUtils.SQLSetIdStr(pGRVImportMappingCodes[i].ProductID) + "," +
                     DBUtils.SQLSetIdStr(pGRVImportMappingCodes[i].QTYPack) + "," + 
                     DBUtils.SQLSetIdStr(pGRVImportMappingCodes[i].ESDDeviceID) + "," + 
                     DBUtils.SQLString(pGRVImportMappingCodes[i].InvoiceNo) + "," + 
                     DBUtils.SQLSetIDLongStr(pGRVImportMappingCodes[i].ItemSequence);
            DB.CreateCommand(sQuery, dbTran);
            pGRVImportMappingCodes[i].Saved = await DB.ExecuteNonQuery() > 0;
          }

          // Commit runs only after every item has been inserted, so a failure partway through
          // rolls back all deletes and inserts.
          dbTran.Commit();
        }
        catch (Exception ex)
        {
          CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GRVImport, "", ex);
          // Rollback is skipped when the transaction no longer has a connection.
          if (dbTran != null && dbTran.Connection != null)
          {
            dbTran.Rollback();
          }
          throw new Exception("Could not save mappings", ex);
        }
        finally
        {
          // Runs on success and on failure, disposing the transaction before the handler that owns
          // its connection.
          if (dbTran != null)
            dbTran.Dispose();
          if (DB != null)
            DB.Dispose();
        }
      }           
      return pGRVImportMappingCodes;
    }



  }
}
