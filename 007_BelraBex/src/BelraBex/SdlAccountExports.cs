/*
 * Exports payment transactions and their invoice allocations to an external accounting web API,
 * then stores the IDs the API returns in the SdlPastelMappings table. PostPayments sends each
 * payment object to a supplier-payment or customer-receipt save endpoint and maps the returned ID
 * to the transaction's TransactionID. PaymentAllocations reads payment rows from the database that
 * belong to exported, mapped invoices and turns them into JObjects. PostPaymentAllocations posts
 * those objects to the allocation endpoint and maps each returned ID as a Link_TransactionID. The
 * allocation query reads both mappings back, so payments must be mapped before their allocations
 * are built. PaymentAllocations also sets the shared static field mIsPost from its argument.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
	public partial class SdlAccountingExports
	{
		/// <summary>
		/// Stops at the first failed request and returns the response text as the message. If an
		/// exception is thrown, it is logged and the result is (false, "").
		/// </summary>
		public async static Task<(bool, string)> PostPayments(List<JObject> pObjList, int pStartExportID, int pExportID, int pAccountID = -1)
		{
			string message = "";

			JObject lReturnObj = new JObject();

			try
			{
				foreach (JObject obj in pObjList)
				{
					string json = "";
					// The PostSupplierPayment flag picks the endpoint; when it is missing or
					// false, the object goes to CustomerReceipt/Save. The response body comes back
					// in retMessage.
					var (success, retMessage) = await getWebResponse(obj["PostSupplierPayment"] != null && Convert.ToBoolean(obj["PostSupplierPayment"]) ? "SupplierPayment/Save" : "CustomerReceipt/Save", obj, json, pExportID, false);
					json = retMessage;

					if (!success)
					{
						return (false, json);
					}

					// The response must be a JSON object with a numeric ID. If parsing fails or
					// the ID is missing, the exception is caught below.
					lReturnObj = JObject.Parse(json);

					//save Id
					AddLinkStruct struc = initStruct();
					struc.UpdateFieldName = "Pastel_InternalID";
					struc.Pastel_InternalID = (long)lReturnObj["ID"];
					// Keyed by TransactionID, this mapping is what PaymentAllocations later reads
					// back as SourceDocumentId (column 3).
					struc.TransactionID = (int)obj["TransactionID"];

					// A mapping failure returns early. Objects earlier in the list stay posted and
					// mapped.
					if (!(await addLink(struc)))
					{
						return (false, "Could not map object");
					}
				}
			}
			catch (Exception ex)
			{
				Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PastelAccountingExports, "", ex, false);
				return (false, message);
			}

			return (true, message);
		}

		/// <summary>
		/// The incoming list is replaced, so only rows read here are returned. After an exception,
		/// the rows read so far are still returned, with false.
		/// </summary>
		public async static Task<(bool, List<JObject>, string)> PaymentAllocations(bool pDoPost, List<JObject> pObjList, int pStartExportID, int pExportID, int pAccountID = -1)
		{
			string message = "";

			mIsPost = pDoPost;

			JObject objClass = new JObject();
			pObjList = new List<JObject>();

			string sql = "";
			try
			{
				string contactsTable = SdlCache.GetSharedTableName("SdContacts");
				string accountsTable = SdlCache.GetSharedTableName("SdAccounts");

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("")) // get the handler
				{
					// Columns are read by ordinal below. Column 11 is the account name when
					// AccountID is set, otherwise the contact's first and last name. Column 12 is
					// the GUID of an open (CloseID null) mapping for any payment type that shares
					// this payment type's GL account. Only payment rows in the export range whose
					// invoice is both exported and mapped are selected.
					sql = "SELECT SxInvoiceTransaction.TransactionID,SxInvoiceTransaction.InvoiceID,SxInvoiceTransaction.Amount," +

						  "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SxInvoiceTransaction.TransactionID)," +
						  "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID=SxInvoiceTransaction.invoiceid)," +
						  "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.Link_TransactionID=SxInvoiceTransaction.TransactionID)" +

						  ",SdTransactions.DateCreated,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.ReservationID,SdTransactions.Quantity," +

						  "ISNULL((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN " +
						  "(SELECT Name FROM " + accountsTable + " WITH (NOLOCK) WHERE " + accountsTable + ".AccountID=SdTransactions.AccountID) ELSE " +
						  "(SELECT CAST(NULL AS NVARCHAR)) END)," +
						  "(CASE WHEN (SdTransactions.ContactID IS NOT NULL) THEN " +
						  "(SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) FROM " + contactsTable + " WITH (NOLOCK) WHERE " + contactsTable + ".ContactID=SdTransactions.ContactID) ELSE " +
						  "(SELECT CAST(NULL AS NVARCHAR)) END)),"

						  + "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.PaymentTypeID IN (SELECT GC.PaymentTypeID FROM SdlGLCodes GC WITH (NOLOCK) WHERE GC.PaymentTypeID IS NOT NULL AND GC.GLAccount = (SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID)) AND SdlPastelMappings.CloseID IS NULL)," +
						  "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID=SxInvoiceTransaction.invoiceid)," +
						  "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.Link_TransactionID=SxInvoiceTransaction.TransactionID)," +
						  "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SxInvoiceTransaction.TransactionID),"

						  + "RevenueCentreID" +

						  " FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdTransactions WITH (NOLOCK) ON SdTransactions.TransactionID=SxInvoiceTransaction.TransactionID WHERE " +
						  getIDString("SxInvoiceTransaction", pStartExportID, pExportID) + " AND IsPayment=" + DatabaseHandler.SQLBoolean(true) + " " +
						  "AND SdTransactions.PaymentTypeID IS NOT NULL " +
						  "AND SdTransactions.Pastel_ExportID>0 " +
						  "AND SdTransactions.PaymentTypeID<>" + 31 +
						  " AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID>0) " +
						  "AND SxInvoiceTransaction.InvoiceID IN (SELECT SdlPastelMappings.InvoiceID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID=SxInvoiceTransaction.InvoiceID)";

					// Appends a further condition on Link_TransactionID against the transaction
					// ID, which is the column PostPaymentAllocations fills.
					sql += exludeUploaded("Link_TransactionID", "SxInvoiceTransaction.TransactionID");

					DB.CreateCommand(sql);
					DB.SetCommandTimeout(0);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							objClass = new JObject();

							objClass["TransactionID"] = await DB.SQLGetId(SQLdta, 0);
							objClass["InvoiceID"] = await DB.SQLGetId(SQLdta, 1);
							// The stored amount is negated, so -150.00 becomes a Total of 150.00.
							objClass["Total"] = (await DB.SQLGetDecimal(SQLdta, 2)) * -1;
							objClass["SourceDocumentId"] = await DB.SQLGetLongId(SQLdta, 3);
							objClass["AllocatedToDocumentId"] = await DB.SQLGetLongId(SQLdta, 4);
							objClass["Discount"] = 0;
							objClass["DateCreated"] = await DB.SQLGetDateTime(SQLdta, 6);
							objClass["DateEffective"] = await DB.SQLGetDateTime(SQLdta, 7);
							objClass["Comments"] = await DB.SQLGetString(SQLdta, 8);
							objClass["ResID"] = (await DB.SQLGetId(SQLdta, 9)).ToString();
							// Read directly as a 16-bit integer rather than through a DB helper. A
							// null or a column of a different type throws into the catch.
							objClass["Quantity"] = SQLdta.GetInt16(10);
							objClass["Debtor"] = await DB.SQLGetString(SQLdta, 11);
							objClass["BankAccountGuid"] = await DB.SQLGetGuid(SQLdta, 12);
							objClass["InvoiceGuid"] = await DB.SQLGetGuid(SQLdta, 13);
							objClass["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 14);
							objClass["SourceDocumentGuid"] = await DB.SQLGetGuid(SQLdta, 15);

							// Column 5 is the Pastel ID mapped via Link_TransactionID. Any value
							// not above zero is sent as 0.
							long ID = await DB.SQLGetLongId(SQLdta, 5);
							objClass["ID"] = ID > 0 ? ID : 0;
							objClass["PosRevenueID"] = await DB.SQLGetId(SQLdta, 16);

							pObjList.Add(objClass);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PastelAccountingExports, "", ex, false);
				return (false, pObjList, message);
			}
			return (true, pObjList, message);
		}

		/// <summary>
		/// Unlike PostPayments, a failed request is skipped and the loop goes on. Only a mapping
		/// failure or an exception stops it.
		/// </summary>
		public async static Task<(bool, string)> PostPaymentAllocations(List<JObject> pObjList, int pStartExportID, int pExportID)
		{
			string message = "";
			JObject lReturnObj = new JObject();

			try
			{
				foreach (JObject obj in pObjList)
				{
					string json = "";
					var (success, retMessage) = await getWebResponse("Allocation/Save", obj, json, pExportID, false);
					json = retMessage;

					if (success)
					{
						lReturnObj = JObject.Parse(json);

						//save Id
						AddLinkStruct struc = initStruct();
						struc.UpdateFieldName = "Pastel_InternalID";
						struc.Pastel_InternalID = (long)lReturnObj["ID"];
						// Stored as Link_TransactionID, the column that PaymentAllocations reads
						// back for the ID (column 5) and InternalGuid (column 14).
						struc.Link_TransactionID = (int)obj["TransactionID"];

						if (!(await addLink(struc)))
						{
							return (false, "Could not map object");
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PastelAccountingExports, "", ex, false);
				return (false, message);
			}

			return (true, message);
		}
	}
}
