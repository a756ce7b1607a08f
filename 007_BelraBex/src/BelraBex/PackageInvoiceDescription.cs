/*
 * Stores and reads the invoice description rows of a rate name in SxPackageInvoiceDescriptions.
 * SaveAll runs every insert, update and delete for a batch on one database handler inside one
 * transaction. It commits only after the whole loop succeeds and rolls back if any statement
 * throws. It reuses DeleteByID by passing in its own handler and transaction. The other methods
 * open their own handler and dispose it in a finally block, and every method logs a caught
 * exception before rethrowing it.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
	public static class PackageInvoiceDescription
	{
		/// <summary>
		/// Longer descriptions are cut to their first 2000 characters before writing, so a
		/// 2500-character text is stored as characters 0 to 1999.
		/// </summary>
		private const int mMaxDescriptionLength = 2000;

		/// <summary>
		/// Saves multiple PackageInvoiceDescriptions.
		/// </summary>
		public static async Task<List<PackageInvoiceDescriptionModel>> SaveAll(int pRateNameID,
			List<PackageInvoiceDescriptionModel> pItems)
		{
			if (pItems == null || pItems.Count == 0)
			{
				// The input comes back unchanged and no connection is opened, so null returns null
				// and an empty list returns the same empty list.
				return pItems;
			}

			IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
			DbTransaction dbTran = await DB.BeginTransaction();

			try
			{
				// Deleted items are only taken out of pItems after the commit, because removing
				// them inside the foreach would break the enumeration.
				List<PackageInvoiceDescriptionModel> toRemove = new List<PackageInvoiceDescriptionModel>();

				foreach (PackageInvoiceDescriptionModel item in pItems)
				{
					// Null entries are skipped and stay in the returned list.
					if (item == null)
					{
						continue;
					}

					// Clean up the description
					string description = item.InvoiceDescription ?? string.Empty;
					if (description.Length > mMaxDescriptionLength)
					{
						description = description.Substring(0, mMaxDescriptionLength);
					}

					// A positive ID means an existing row, which is updated or deleted; zero or a
					// negative ID means a new row to insert.
					if (item.PackageInvoiceDescID > 0)
					{
						// After the null-coalescing above, a null or empty description means the
						// existing row is deleted instead of updated.
						if (!string.IsNullOrEmpty(description))
						{
							string query = @"UPDATE SxPackageInvoiceDescriptions WITH (ROWLOCK) 
SET InvoiceDescription = @InvoiceDescription 
WHERE PackageInvoiceDescID = @PackageInvoiceDescID";
							DB.CreateCommand(query, dbTran);
							DB.AddParameter("@InvoiceDescription", DbType.String, description, ParameterDirection.Input);
							DB.AddParameter("@PackageInvoiceDescID", DbType.Int32, item.PackageInvoiceDescID,
								ParameterDirection.Input);
							// Saved is true only when at least one row matched the ID.
							item.Saved = await DB.ExecuteNonQuery() > 0;
						}
						else
						{
							// Delete the record if description is empty
							await DeleteByID(item.PackageInvoiceDescID, DB, dbTran);
							// The delete above gets DB and dbTran, so it joins the same
							// transaction and DeleteByID leaves the shared handler open.
							toRemove.Add(item);
						}
					}
					else
					{
						// The OUTPUT clause returns the generated key as the single scalar result,
						// which is written back into the item.
						string query = @"INSERT INTO SxPackageInvoiceDescriptions WITH (ROWLOCK) 
(RateNameID, ProductID, ProductTypeID, InvoiceDescription) 
OUTPUT inserted.PackageInvoiceDescID 
VALUES (@RateNameID, @ProductID, @ProductTypeID, @InvoiceDescription)";
						DB.CreateCommand(query, dbTran);
						DB.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
						DB.AddParameter("@ProductID", DbType.Int32, DBUtils.SQLSetIdParm(item.ProductID), ParameterDirection.Input);
						DB.AddParameter("@ProductTypeID", DbType.Int32, DBUtils.SQLSetIdParm(item.ProductTypeID), ParameterDirection.Input);
						DB.AddParameter("@InvoiceDescription", DbType.String, description, ParameterDirection.Input);

						// Storing the new key means a later SaveAll with the same item updates the
						// row instead of inserting it again.
						int newId = (int) await DB.ExecuteScalar();
						item.Saved = newId > 0;
						item.PackageInvoiceDescID = newId;
					}
				}

				dbTran?.Commit();
				// The caller's list is changed in place, and that same instance is returned.
				toRemove.ForEach(item => pItems.Remove(item));
				return pItems;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionCaught, "", ex);
				// Rollback is only tried while the transaction still has a connection, and the
				// bare throw keeps the original stack trace.
				if (dbTran?.Connection != null)
				{
					dbTran.Rollback();
				}

				throw;
			}
			finally
			{
				dbTran?.Dispose();
				DB?.Dispose();
			}
		}

		/// <summary>
		/// Loads invoice descriptions by RateNameID.
		/// </summary>
		public static async Task<List<PackageInvoiceDescriptionModel>> LoadByRateNameID(int pRateNameID)
		{
			List<PackageInvoiceDescriptionModel> results = new List<PackageInvoiceDescriptionModel>();
			// Non-positive IDs give an empty list without a query.
			if (pRateNameID <= 0)
			{
				return results;
			}

			IDatabase DB = DatabaseHandler.GetDatabaseHandler("");

			try
			{
				string query = @"SELECT PackageInvoiceDescID, RateNameID, ProductID, ProductTypeID, InvoiceDescription 
FROM SxPackageInvoiceDescriptions 
WHERE RateNameID = @RateNameID";
				DB.CreateCommand(query);
				DB.AddParameter("@RateNameID", DbType.Int32, DBUtils.SQLSetIdParm(pRateNameID),
					ParameterDirection.Input);

				using (DbDataReader SQLdta = await DB.ExecuteReader(true))
				{
					while (await SQLdta.ReadAsync())
					{
						// Each enum value cast to int picks the column to read, so the enum has to
						// match the order of the SELECT list.
						results.Add(new PackageInvoiceDescriptionModel
						{
							PackageInvoiceDescID = await DB.SQLGetId(SQLdta, (int) packageInvoiceDescriptions.PackageInvoiceDescID),
							RateNameID = await DB.SQLGetId(SQLdta, (int) packageInvoiceDescriptions.RateNameID),
							ProductID = await DB.SQLGetId(SQLdta, (int) packageInvoiceDescriptions.ProductID),
							ProductTypeID = await DB.SQLGetId(SQLdta, (int) packageInvoiceDescriptions.ProductTypeID),
							InvoiceDescription = await DB.SQLGetString(SQLdta, (int) packageInvoiceDescriptions.InvoiceDescription)
						});
					}
				}

				return results;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionCaught, "", ex);
				throw;
			}
			finally
			{
				DB?.Dispose();
			}
		}

		/// <summary>
		/// Deletes by PackageInvoiceDescID.
		/// </summary>
		public static async Task DeleteByID(int pPackageInvoiceDescID, IDatabase DB = null,
			DbTransaction pDBTran = null)
		{
			if (pPackageInvoiceDescID <= 0)
			{
				return;
			}

			// disposeDB records whether this method created the handler. A handler passed in
			// belongs to the caller and stays open.
			bool disposeDB = DB == null;
			if (disposeDB)
			{
				DB = DatabaseHandler.GetDatabaseHandler("");
			}

			try
			{
				string query =
					"DELETE FROM SxPackageInvoiceDescriptions WITH (ROWLOCK) WHERE PackageInvoiceDescID = @PackageInvoiceDescID";
				// pDBTran is null when this is called on its own, so the delete then runs outside
				// any transaction.
				DB.CreateCommand(query, pDBTran);
				DB.AddParameter("@PackageInvoiceDescID", DbType.Int32, pPackageInvoiceDescID, ParameterDirection.Input);
				await DB.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionCaught, "", ex);
				throw;
			}
			finally
			{
				if (disposeDB)
				{
					DB?.Dispose();
				}
			}
		}

		/// <summary>
		/// Deletes all PackageInvoiceDescriptions by RateNameID and either ProductID or ProductTypeID.
		/// </summary>
		public static async Task Delete(int pRateNameID, int pProductTypeID, int pProductID)
		{
			// The && binds tighter than the ||. The method returns when both product IDs are
			// non-positive or the rate name ID is non-positive. For example, (5, 0, 0) deletes
			// nothing, while (5, 3, 7) goes on.
			if (pProductID <= 0 && pProductTypeID <= 0 || pRateNameID <= 0)
			{
				return;
			}

			IDatabase DB = DatabaseHandler.GetDatabaseHandler("");

			try
			{
				string query = "DELETE FROM SxPackageInvoiceDescriptions WITH (ROWLOCK) WHERE RateNameID = @RateNameID";
				// ProductID wins when both are positive. With ProductTypeID 3 and ProductID 7,
				// only rows with ProductID 7 are removed, whatever their type.
				if (pProductID > 0)
				{
					query += " AND ProductID = @ProductID";
				}
				else if (pProductTypeID > 0)
				{
					query += " AND ProductTypeID = @ProductTypeID";
				}

				DB.CreateCommand(query);
				DB.AddParameter("@RateNameID", DbType.Int32, DBUtils.SQLSetIdParm(pRateNameID), ParameterDirection.Input);
				// These branches mirror the query branches, so each placeholder in the query gets
				// exactly one parameter.
				if (pProductID > 0)
				{
					DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
				}
				else if (pProductTypeID > 0)
				{
					DB.AddParameter("@ProductTypeID", DbType.Int32, pProductTypeID, ParameterDirection.Input);
				}

				await DB.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionCaught, "", ex);
				// Unlike the other methods, this one wraps the error in a new Exception and keeps
				// the original as the inner exception.
				throw new Exception("Could not delete PackageInvoiceDescription", ex);
			}
			finally
			{
				DB?.Dispose();
			}
		}
	}
}
