/*
 * Reads, saves, cancels and reports on invoices stored in SdInvoices. Each invoice is tied to its
 * transactions through SxInvoiceTransaction rows, which carry an amount and IsPayment, IsAllocated
 * and IsCancelled flags. Load, LoadByIDs and LoadAll map a fixed column list by ordinal, then
 * attach transactions and credit notes through getTransactions and getCreditNotes. SaveInvoice
 * validates the model, copies buyer tax details from the account or contact for several ESD
 * devices, clamps the issue date to the reservation, inserts or updates the row, writes link rows
 * through saveSXTableInfo and finally passes the invoice to PrintToESD for signing. Settings such
 * as the active venue, ESD device and tax list come from the shared SdlCache, and methods that
 * accept an optional IDatabase and DbTransaction dispose only a handler they opened themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Drawing;

using Newtonsoft.Json;
using Logging;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using BelraBex.ESD.Tanzania;
using BelraBex.ESD.Malawi;
using System.Threading.Tasks;

namespace BelraBex
{
	public partial class SdhInvoice
	{
		#region GetInvoice

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pInvID"></param>
		/// <returns></returns>
		public static async Task<SdhInvoiceModel> Load(int pInvID)
		{
			// The model is built for the active venue before any check. A non-positive ID, or an
			// ID that matches no row, therefore still gives back a fresh model and never null.
			SdhInvoiceModel invoice = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
			// Zero or negative IDs return without touching the database.
			if (pInvID <= 0)
			{
				return invoice;
			}
			try
			{
				// The order of this SELECT fixes the ordinals read below, with ESDInvoiceDate at
				// 27. Inserting or removing a column shifts every later index. TOP 1 limits the
				// read to a single row.
				string SQLstr = "SELECT TOP 1 InvoiceID,ReservationID,ContactID,AccountID,Conf_ReservationID," +
								"UserID,VenueID,Comments,IssueDate,DateCreated,IsCancelled,CancelDate," +
								"CancelReason,Cancel_UserID,UseGroupPax,ESD_Printed,ESDVerificationCode," +
								"ESDInvoiceCode,ESDInvoiceNumber,FiscalCode," +
								"BuyerLPONumber,BuyerTPIN,BuyerRegName,BuyerTaxAccName,BuyerAddress," +
								"PrintCount,BuyerType,ESDInvoiceDate,ESDInvoiceID,BuyerInvoiceType,BuyerProjectName," +
								"BuyerCertificateNumber,ESDErrorMessage,ESDRequireAuthenticationCode,ESDHasNoLineItems" +
								" FROM SdInvoices WITH (NOLOCK) WHERE InvoiceID=" + pInvID.ToString();
				// The handler is disposed when this block ends, so the transaction and credit note
				// loads that follow open their own connections.
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLstr);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
							// SQLGetId and SQLGetString are the handler's own typed readers. The
							// raw GetString calls are guarded with IsDBNullAsync because a plain
							// GetString on a NULL column throws.
							invoice.InvoiceID = await DB.SQLGetId(SQLdta, 0);
							invoice.ReservationID = await DB.SQLGetId(SQLdta, 1);
							invoice.ContactID = await DB.SQLGetId(SQLdta, 2);
							invoice.AccountID = await DB.SQLGetId(SQLdta, 3);
							invoice.ConfResID = await DB.SQLGetId(SQLdta, 4);
							invoice.UserID = await DB.SQLGetId(SQLdta, 5);
							invoice.VenueID = await DB.SQLGetId(SQLdta, 6);
							invoice.Comments = (await SQLdta.IsDBNullAsync(7)) ? "" : SQLdta.GetString(7).Trim();
							// IssueDate, DateCreated, IsCancelled, UseGroupPax and ESD_Printed are
							// read with no null check. A NULL in any of them makes the load fail,
							// and that failure reaches the caller as the wrapped exception below.
							invoice.IssueDate = SQLdta.GetDateTime(8);
							invoice.DateCreated = SQLdta.GetDateTime(9);
							invoice.IsCancelled = SQLdta.GetBoolean(10);
							// A NULL cancel date is replaced with the current date, so a loaded
							// model always has a CancelDate, even when it was never cancelled. Use
							// IsCancelled, not CancelDate, to tell whether an invoice was voided.
							invoice.CancelDate = (await SQLdta.IsDBNullAsync(11)) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(11);
							invoice.CancelReason = await DB.SQLGetString(SQLdta, 12);
							invoice.CancelByUserID = await DB.SQLGetId(SQLdta, 13);
							invoice.UseGroupPax = SQLdta.GetBoolean(14);
							invoice.ESDPrinted = SQLdta.GetBoolean(15);
							invoice.ESDVerificationCode = await DB.SQLGetString(SQLdta, 16);
							invoice.ESDInvoiceCode = await DB.SQLGetString(SQLdta, 17);
							invoice.ESDInvoiceNumber = await DB.SQLGetString(SQLdta, 18);
							invoice.FiscalCode = await DB.SQLGetString(SQLdta, 19);
							invoice.BuyerLPONumber = (await SQLdta.IsDBNullAsync(20)) ? "" : SQLdta.GetString(20);
							invoice.BuyerTPIN = (await SQLdta.IsDBNullAsync(21)) ? "" : SQLdta.GetString(21);
							invoice.BuyerRegName = (await SQLdta.IsDBNullAsync(22)) ? "" : SQLdta.GetString(22);
							invoice.BuyerTaxAccName = (await SQLdta.IsDBNullAsync(23)) ? "" : SQLdta.GetString(23);
							invoice.BuyerAddress = (await SQLdta.IsDBNullAsync(24)) ? "" : SQLdta.GetString(24);
							invoice.PrintCount = await DB.SQLGetId(SQLdta, 25);
							invoice.BuyerType = await DB.SQLGetId(SQLdta, 26);
							invoice.ESDInvoiceDate = await DB.SQLGetString(SQLdta, 27);
							invoice.ESDInvoiceID = await DB.SQLGetString(SQLdta, 28);
							// A NULL buyer invoice type becomes -1. The other nullable ESD fields
							// fall back to an empty string or false.
							invoice.BuyerInvoiceType = await SQLdta.IsDBNullAsync(29) ? -1 : await DB.SQLGetId(SQLdta, 29);
							invoice.BuyerProjectName = await SQLdta.IsDBNullAsync(30) ? string.Empty : await DB.SQLGetString(SQLdta, 30);
							invoice.BuyerCertificateNumber = await SQLdta.IsDBNullAsync(31) ? string.Empty : await DB.SQLGetString(SQLdta, 31);
							invoice.ESDErrorMessage = await SQLdta.IsDBNullAsync(32) ? string.Empty : await DB.SQLGetString(SQLdta, 32);
							invoice.ESDRequireAuthenticationCode = await SQLdta.IsDBNullAsync(33) ? false : await DB.SQLGetBoolean(SQLdta, 33);
							invoice.ESDHasNoLineItems = await SQLdta.IsDBNullAsync(34) ? false : await DB.SQLGetBoolean(SQLdta, 34);
						}
					}
				}
				// getTransactions returns false only for an InvoiceID of exactly 0. Credit notes
				// are therefore loaded for every other ID, and the ref parameter lets both helpers
				// replace the local model's lists.
				if (getTransactions(ref invoice, invoice.InvoiceID))
				{
					getCreditNotes(ref invoice, invoice.InvoiceID);
				}
			}
			catch (Exception ex)
			{
				// Every failure, including one from the transaction or credit note loaders, is
				// rethrown wrapped with this single message.
				throw new Exception("Could not load the invoices", ex);
			}
			return invoice;
		}

        /// <summary>
        /// Loads several invoices with one IN query. pLoadTransactions lets list screens skip the
        /// follow-up work, which otherwise runs one transaction query and one credit note query per
        /// invoice, one after another.
        /// </summary>
        public static async Task<List<SdhInvoiceModel>> LoadByIDs(List<int> pIDs, bool pLoadTransactions = true)
        {
            List<SdhInvoiceModel> invoiceList = new List<SdhInvoiceModel>();
            // pIDs must not be null. An empty list returns at once, which also keeps the IN clause
            // from being empty.
            if (pIDs.Count <= 0)
            {
                return invoiceList;
            }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // This column list has no ESDInvoiceDate, so from ESDInvoiceID onward every
                    // ordinal is one lower than in Load. Check each index against its own SELECT
                    // when editing. Rows come back in the database's order, not the order of pIDs,
                    // and IDs with no row are simply absent from the result.
                    string dbComm = @"SELECT InvoiceID,ReservationID,ContactID,AccountID,Conf_ReservationID,UserID,VenueID,Comments,IssueDate,DateCreated,IsCancelled,CancelDate,CancelReason,Cancel_UserID,UseGroupPax,ESD_Printed,ESDVerificationCode,ESDInvoiceCode,ESDInvoiceNumber,FiscalCode,BuyerLPONumber,BuyerTPIN,BuyerRegName,BuyerTaxAccName,BuyerAddress,PrintCount,BuyerType,ESDInvoiceID,BuyerInvoiceType,BuyerProjectName,BuyerCertificateNumber,ESDErrorMessage,ESDRequireAuthenticationCode,ESDHasNoLineItems FROM SdInvoices WITH (NOLOCK) WHERE InvoiceID IN (" + string.Join(",", pIDs) + @")";

                    DB.CreateCommand(dbComm);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Each row gets a new model. The constructor seeds VenueID from the
                            // active venue, and the initializer then overwrites it from column 6.
                            SdhInvoiceModel invoice = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID)
                            {
                                InvoiceID = await DB.SQLGetId(SQLdta, 0),
                                ReservationID = await DB.SQLGetId(SQLdta, 1),
                                ContactID = await DB.SQLGetId(SQLdta, 2),
                                AccountID = await DB.SQLGetId(SQLdta, 3),
                                ConfResID = await DB.SQLGetId(SQLdta, 4),
                                UserID = await DB.SQLGetId(SQLdta, 5),
                                VenueID = await DB.SQLGetId(SQLdta, 6),
                                Comments = (await SQLdta.IsDBNullAsync(7)) ? "" : SQLdta.GetString(7).Trim(),
                                IssueDate = SQLdta.GetDateTime(8),
                                DateCreated = SQLdta.GetDateTime(9),
                                IsCancelled = SQLdta.GetBoolean(10),
                                CancelDate = (await SQLdta.IsDBNullAsync(11)) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(11),
                                CancelReason = await DB.SQLGetString(SQLdta, 12),
                                CancelByUserID = await DB.SQLGetId(SQLdta, 13),
                                UseGroupPax = SQLdta.GetBoolean(14),
                                ESDPrinted = SQLdta.GetBoolean(15),
                                ESDVerificationCode = await DB.SQLGetString(SQLdta, 16),
                                ESDInvoiceCode = await DB.SQLGetString(SQLdta, 17),
                                ESDInvoiceNumber = await DB.SQLGetString(SQLdta, 18),
                                FiscalCode = await DB.SQLGetString(SQLdta, 19),
                                BuyerLPONumber = (await SQLdta.IsDBNullAsync(20)) ? "" : SQLdta.GetString(20),
                                BuyerTPIN = (await SQLdta.IsDBNullAsync(21)) ? "" : SQLdta.GetString(21),
                                BuyerRegName = (await SQLdta.IsDBNullAsync(22)) ? "" : SQLdta.GetString(22),
                                BuyerTaxAccName = (await SQLdta.IsDBNullAsync(23)) ? "" : SQLdta.GetString(23),
                                BuyerAddress = (await SQLdta.IsDBNullAsync(24)) ? "" : SQLdta.GetString(24),
                                PrintCount = await DB.SQLGetId(SQLdta, 25),
                                BuyerType = await DB.SQLGetId(SQLdta, 26),
                                ESDInvoiceID = await DB.SQLGetString(SQLdta, 27),
                                BuyerInvoiceType = await SQLdta.IsDBNullAsync(28) ? -1 : await DB.SQLGetId(SQLdta, 28),
                                BuyerProjectName = await SQLdta.IsDBNullAsync(29) ? string.Empty : await DB.SQLGetString(SQLdta, 29),
                                BuyerCertificateNumber = await SQLdta.IsDBNullAsync(30) ? string.Empty : await DB.SQLGetString(SQLdta, 30),
                                ESDErrorMessage = await SQLdta.IsDBNullAsync(31) ? string.Empty : await DB.SQLGetString(SQLdta, 31),
                                ESDRequireAuthenticationCode = await SQLdta.IsDBNullAsync(32) ? false : await DB.SQLGetBoolean(SQLdta, 32),
                                ESDHasNoLineItems = await SQLdta.IsDBNullAsync(33) ? false : await DB.SQLGetBoolean(SQLdta, 33)
                            };
                            // Invoices are collected first and the reader is closed before any
                            // follow-up queries run.
                            invoiceList.Add(invoice);
                        }
                    }
                }

                // The transaction and credit note pass runs only when asked for and only when at
                // least one invoice was found.
                if (pLoadTransactions && !SdlCache.ListIsNullOrEmpty(invoiceList))
                {
                    for (int i = 0; i < invoiceList.Count; i++)
                    {
                        // The list element is copied into a local so it can be passed by ref.
                        SdhInvoiceModel invoice = invoiceList[i];
                        if (getTransactions(ref invoice, invoiceList[i].InvoiceID))
                        {
                            getCreditNotes(ref invoice, invoiceList[i].InvoiceID);
                        }
                        // The possibly reassigned local is written back into the same slot.
                        invoiceList[i] = invoice;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the invoices", ex);
            }
            return invoiceList;
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pInvID"></param>
		/// <returns></returns>
		public static async Task<SdhInvoiceModel> LoadInvoice1(int pInvID)
		{
			// Returns LoadAll's first match, or a fresh model for a non-positive ID or when
			// nothing matches. LoadAll's column list has no PrintCount and no ESDInvoiceDate, so
			// those fields keep the model's defaults here, unlike in Load.
			SdhInvoiceModel model = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
			if (pInvID <= 0)
			{
				return model;
			}
			// The ID is formatted into the where text that LoadAll appends after FROM.
			List<SdhInvoiceModel> invoices = await LoadAll(" WHERE InvoiceID=" + pInvID.ToString());
			if (SdlCache.ListIsNullOrEmpty(invoices))
			{
				return model;
			}
			return invoices[0];
		}

		#endregion

		#region LoadAllInvoices

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pWhere"></param>
		/// <returns></returns>
		public static async Task<List<SdhInvoiceModel>> LoadAll(string pWhere, List<DBParam> pParms = null)
		{
			// pWhere is appended verbatim after the FROM clause. It must start with a space and
			// WHERE, or be empty to load every invoice. Values can be passed as DBParam entries
			// instead of being written into the text.
			List<SdhInvoiceModel> invoices = new List<SdhInvoiceModel>();
			try
			{
				// Ordinals differ from both Load and LoadByIDs: here BuyerType is 25 and
				// ESDInvoiceID 26, and PrintCount and ESDInvoiceDate are not selected.
				string dbComm = "SELECT InvoiceID,ReservationID,ContactID,AccountID,Conf_ReservationID," +
								"UserID,VenueID,Comments,IssueDate,DateCreated,IsCancelled,CancelDate," +
								"CancelReason,Cancel_UserID,UseGroupPax,ESD_Printed,ESDVerificationCode," +
								"ESDInvoiceCode,ESDInvoiceNumber,FiscalCode," +
								"BuyerLPONumber,BuyerTPIN,BuyerRegName,BuyerTaxAccName,BuyerAddress,BuyerType," +
								"ESDInvoiceID,BuyerInvoiceType,BuyerProjectName,BuyerCertificateNumber,ESDErrorMessage," +
								"ESDRequireAuthenticationCode,ESDHasNoLineItems " +
								"FROM SdInvoices WITH (NOLOCK) " + pWhere;
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(dbComm);

					// Parameters are attached after CreateCommand, the order used throughout this
					// class. A null or empty pParms adds none.
					if (!SdlCache.ListIsNullOrEmpty(pParms))
					{
						foreach (DBParam item in pParms)
						{
							DB.AddParameter(item.Name, item.DBType, item.Value);
						}
					}

					// The reader stays open while rows are mapped. The handler is released before
					// transactions are loaded.
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							// ESDInvoiceID is read raw with a null guard here, while Load and
							// LoadByIDs use SQLGetString for it.
							SdhInvoiceModel invoice = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID)
							{
								InvoiceID = await DB.SQLGetId(SQLdta, 0),
								ReservationID = await DB.SQLGetId(SQLdta, 1),
								ContactID = await DB.SQLGetId(SQLdta, 2),
								AccountID = await DB.SQLGetId(SQLdta, 3),
								ConfResID = await DB.SQLGetId(SQLdta, 4),
								UserID = await DB.SQLGetId(SQLdta, 5),
								VenueID = await DB.SQLGetId(SQLdta, 6),
								Comments = (await SQLdta.IsDBNullAsync(7)) ? "" : SQLdta.GetString(7).Trim(),
								IssueDate = SQLdta.GetDateTime(8),
								DateCreated = SQLdta.GetDateTime(9),
								IsCancelled = SQLdta.GetBoolean(10),
								CancelDate = (await SQLdta.IsDBNullAsync(11)) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(11),
								CancelReason = await DB.SQLGetString(SQLdta, 12),
								CancelByUserID = await DB.SQLGetId(SQLdta, 13),
								UseGroupPax = SQLdta.GetBoolean(14),
								ESDPrinted = SQLdta.GetBoolean(15),
								ESDVerificationCode = await DB.SQLGetString(SQLdta, 16),
								ESDInvoiceCode = await DB.SQLGetString(SQLdta, 17),
								ESDInvoiceNumber = await DB.SQLGetString(SQLdta, 18),
								FiscalCode = await DB.SQLGetString(SQLdta, 19),
								BuyerLPONumber = (await SQLdta.IsDBNullAsync(20)) ? "" : SQLdta.GetString(20),
								BuyerTPIN = (await SQLdta.IsDBNullAsync(21)) ? "" : SQLdta.GetString(21),
								BuyerRegName = (await SQLdta.IsDBNullAsync(22)) ? "" : SQLdta.GetString(22),
								BuyerTaxAccName = (await SQLdta.IsDBNullAsync(23)) ? "" : SQLdta.GetString(23),
								BuyerAddress = (await SQLdta.IsDBNullAsync(24)) ? "" : SQLdta.GetString(24),
								BuyerType = await DB.SQLGetId(SQLdta, 25),
								ESDInvoiceID = (await SQLdta.IsDBNullAsync(26)) ? "" : SQLdta.GetString(26),
								BuyerInvoiceType = await SQLdta.IsDBNullAsync(27) ? -1 : await DB.SQLGetId(SQLdta, 27),
								BuyerProjectName = await SQLdta.IsDBNullAsync(28) ? string.Empty : await DB.SQLGetString(SQLdta, 28),
								BuyerCertificateNumber = await SQLdta.IsDBNullAsync(29) ? string.Empty : await DB.SQLGetString(SQLdta, 29),
								ESDErrorMessage = await SQLdta.IsDBNullAsync(30) ? string.Empty : await DB.SQLGetString(SQLdta, 30),
								ESDRequireAuthenticationCode = await SQLdta.IsDBNullAsync(31) ? false : await DB.SQLGetBoolean(SQLdta, 31),
								ESDHasNoLineItems = await SQLdta.IsDBNullAsync(32) ? false : await DB.SQLGetBoolean(SQLdta, 32)
							};
							invoices.Add(invoice);
						}
					}
				}
				// Every returned invoice costs one transaction query and one credit note query, so
				// a broad pWhere multiplies database round trips.
				if (!SdlCache.ListIsNullOrEmpty(invoices))
				{
					// Models are copied out, passed by ref and written back so that reassignments
					// inside the helpers are kept.
					for (int x = 0; x < invoices.Count; x++)
					{
						SdhInvoiceModel T = invoices[x];
						if (getTransactions(ref T, invoices[x].InvoiceID))
						{
							getCreditNotes(ref T, invoices[x].InvoiceID);
						}
						invoices[x] = T;
					}
				}
			}
			catch (Exception ex)
			{
				// Errors from the main query and from the follow-up loads are rethrown under the
				// same message.
				throw new Exception("Could not load the invoices", ex);
			}
			return invoices;
		}

        #endregion

        #region SaveInvoice

        /// <summary>
        /// Convenience overload that uses the model's own IssueDate as the requested insert date.
        /// </summary>
        public static SdhInvoiceModel SaveInvoice(SdhInvoiceModel pModel, int pActiveUserID, out string pMessage, bool pIsCancelledRes = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return SaveInvoice(pModel, pActiveUserID, pModel.IssueDate, out pMessage, pIsCancelledRes, DB, pDBTran);
        }

        /// <summary>
        /// Returns the same model with Saved and pMessage set. A non-empty pMessage with Saved
        /// false means validation stopped the save before any write. Database errors are logged and
        /// rethrown. DB and pDBTran let the caller keep the insert, the link rows and the activity
        /// log in one transaction. pInvoiceHistoryFunction forces the issue date of a reservation
        /// invoice to its departure date.
        /// </summary>
        public static SdhInvoiceModel SaveInvoice(SdhInvoiceModel pModel, int pActiveUserID, DateTime pInsertDate, out string pMessage, bool pIsCancelledRes = false,
            IDatabase DB = null, DbTransaction pDBTran = null, bool pInvoiceHistoryFunction = false)
        {
            // Saved is reset first, so every early return below reports an unsaved model.
            pModel.Saved = false;
            pMessage = "";
            // A reservation invoice must have a contact or an account to bill. Invoices without a
            // reservation skip this check.
            if ((pModel.ReservationID > 0) && (pModel.ContactID <= 0) && (pModel.AccountID <= 0))
            {
                pMessage = "No account exist!";
                return pModel;
            }
            // The null check and the empty check must both stay ahead of the All test below. All
            // returns true for an empty list and would then give the payments-only message.
            if (null == pModel.Transactions)
            {
                pMessage = "No transactions exist!";
                return pModel;
            }
            if (pModel.Transactions.Count == 0)
            {
                pMessage = "No transactions exist!";
                return pModel;
            }

            // Rejects a set made only of non-refund payments. A single refund, charge or expense
            // anywhere in the list lets it through.
            if (pModel.Transactions.All(T => (T.PaymentTypeID > 0) && (!SdlPaymentType.IsRefund(T.PaymentTypeID))))
            {
                pMessage = "Payments (Receipts) may not be invoiced on their own. At least one sale or expense transaction must be present !";
                return pModel;
            }

            // These device checks run only for invoices not yet signed, so re-saving a printed
            // invoice does not call out to the device.
            if (!pModel.ESDPrinted)
            {
                // For TRA_VFD this branch covers an existing invoice, one with a positive
                // InvoiceID. New invoices get the same validation further down, after their buyer
                // details are filled. A zero gross total skips the check.
                if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.TRA_VFD)
                {
                    //Validate for ESD only if not a credit note
                    if ((pModel.InvoiceID > 0) && (BelraBex.ESD.Tanzania.TanzaniaESD.GetInvoiceGrossTotal(pModel) != decimal.Zero) &&
                        !BelraBex.ESD.Tanzania.TanzaniaESD.IsValidSetupAndInvoice(pModel, out pMessage))
                    {
                        return pModel;
                    }
                }
                if (SdlCache.Interfaces.ESDDeviceID == 2) //Inspur
                {
                    // The connection check is skipped only when the comment starts with "Sale : "
                    // and every transaction has a POS tab. Any other invoice needs the device
                    // connected before it can be saved.
                    if ((!pModel.Comments.StartsWith("Sale : ")) ||
                        (pModel.Transactions.Any(T => T.PosTabID <= 0)))
                    {
                        //Check ESD device connected
                        if (!InspurESDInterface.IsESDConnected())
                        {
                            pMessage = "ESD Device not connected !";
                            return pModel;
                        }
                    }
                }
            }

            #region Validation Code
            // A single credit note sale or write-off line blocks the whole invoice. Other expense
            // types pass this loop.
            foreach (SdhTransactionModel T in pModel.Transactions)
            {
                if (T.ExpenseTypeID > 0) // Expense cannot be invoiced
                {
                    if (T.ExpenseTypeID == 24) // Credit Note Sales
                    {
                        pMessage = "Credit Note Sales may not be invoiced !";
                        return pModel;
                    }
                    if (T.ExpenseTypeID == 14) //Write Off
                    {
                        pMessage = "Write off may not be invoiced.\n\nPlease allocate the write off to an invoice !";
                        return pModel;
                    }
                }
            }
            #endregion

            // The saving user replaces whatever user ID the model carried.
            pModel.UserID = pActiveUserID;
            // doDispose records whether this call owns the handler. It is taken before DB can be
            // assigned below, so finally disposes only a handler opened here.
            bool doDispose = (null == DB);
            try
            {
                // origInvID keeps the ID as it was on entry, because the insert branch overwrites
                // InvoiceID with a new sequence value. It later decides whether the creation log
                // and the link rows are written.
                int origInvID = pModel.InvoiceID;
                string dbComm = string.Empty;
                // A non-positive ID means insert. Any positive ID means update, without checking
                // that the row exists.
                if (pModel.InvoiceID <= 0)//Does not exist
                {
                    // Buyer tax details are copied only for new invoices on these six device
                    // types. A later edit of the account or contact therefore does not change an
                    // invoice that already exists.
                    if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.InspurIS100 ||
                        SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.EFRIS ||
                        SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.REVMAX_ZIMRA ||
                        SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.ZRA_VSDC ||
                        SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.MRA_EIS ||
                        SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.TRA_VFD)
                    {
                        string tempMigID = "";
                        // The account takes precedence, and the contact is used only when there is
                        // no account. tempMigID keeps a display name for the error messages below.
                        // A load that returns null or a non-positive ID leaves the model's buyer
                        // fields as they were.
                        if (pModel.AccountID > 0)
                        {
                            // The call blocks on .Result so that SaveInvoice stays synchronous. It
                            // is given the caller's handler and transaction, so the read runs
                            // inside that transaction.
                            SdlAccountModel tempAccModel = GarletorAccount.Load(pModel.AccountID, false, null, DB, pDBTran).Result;
                            if ((tempAccModel != null) && (tempAccModel.AccountID > 0))
                            {
                                tempMigID = tempAccModel.Name;
                                pModel.BuyerAddress = tempAccModel.BuyerAddress;
                                pModel.BuyerLPONumber = tempAccModel.BuyerLPONumber;
                                pModel.BuyerRegName = tempAccModel.BuyerRegName;
                                pModel.BuyerTaxAccName = tempAccModel.BuyerTaxAccName;
                                pModel.BuyerTPIN = tempAccModel.BuyerTPIN;
                                pModel.BuyerType = tempAccModel.BuyerType;
                                pModel.BuyerTPINSource = tempAccModel.BuyerTPINSource;
                                // Under MRA_EIS, an invoice already marked CreditAndDebitInvoice
                                // keeps its own invoice type, project name and certificate number.
                                // In every other case those three fields come from the account.
                                if ((SdlCache.Interfaces.ESDDeviceID != (int)ESDDevice.MRA_EIS) ||
                                    (pModel.BuyerInvoiceType != (int)MalawiInvoiceTypesWhenOnline.CreditAndDebitInvoice))
                                {
                                    pModel.BuyerInvoiceType = tempAccModel.BuyerInvoiceType;
                                    pModel.BuyerProjectName = tempAccModel.BuyerProjectName;
                                    pModel.BuyerCertificateNumber = tempAccModel.BuyerCertificateNumber;
                                }
                            }
                        }
                        else if (pModel.ContactID > 0)
                        {
                            // Same copy as for an account, using the contact's first and last name
                            // as the display name.
                            SdlContactModel tempContModel = SdlContact.Load(pModel.ContactID, DB, pDBTran).Result;
                            if ((tempContModel != null) && (tempContModel.ContactID > 0))
                            {
                                tempMigID = tempContModel.Firstname + " " + tempContModel.Lastname;
                                pModel.BuyerAddress = tempContModel.BuyerAddress;
                                pModel.BuyerLPONumber = tempContModel.BuyerLPONumber;
                                pModel.BuyerRegName = tempContModel.BuyerRegName;
                                pModel.BuyerTaxAccName = tempContModel.BuyerTaxAccName;
                                pModel.BuyerTPIN = tempContModel.BuyerTPIN;
                                pModel.BuyerType = tempContModel.BuyerType;
                                pModel.BuyerTPINSource = tempContModel.BuyerTPINSource;
                                if ((SdlCache.Interfaces.ESDDeviceID != (int)ESDDevice.MRA_EIS) ||
                                    (pModel.BuyerInvoiceType != (int)MalawiInvoiceTypesWhenOnline.CreditAndDebitInvoice))
                                {
                                    pModel.BuyerInvoiceType = tempContModel.BuyerInvoiceType;
                                    pModel.BuyerProjectName = tempContModel.BuyerProjectName;
                                    pModel.BuyerCertificateNumber = tempContModel.BuyerCertificateNumber;
                                }
                            }
                        }
                        // The checks below run only for ZRA_VSDC and return with a message at the
                        // first problem found.
                        if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.ZRA_VSDC)
                        {
                            // tempShowingCNButton is true when the comment contains "Sale : "
                            // anywhere. It decides which buyer types need a TPIN below.
                            bool tempShowingCNButton = pModel.Comments.Contains("Sale : ");
                            // A BuyerType of -1 or below means none is set. That is accepted only
                            // for invoices whose comment contains "Sale : ".
                            if (pModel.BuyerType > -1)
                            {
                                if (string.IsNullOrEmpty(pModel.BuyerLPONumber))
                                {
                                    //Check if any item in the section has order code of C2 to decide if we need an LPO Number
                                    foreach (SdhTransactionModel tran in pModel.Transactions)
                                    {
                                        // FirstOrDefault looks up the cached tax matching the
                                        // line's Tax1ID. Only a match with a positive ID and an
                                        // ESD category code of C2, compared in upper case, demands
                                        // an LPO number. The first such line ends the save.
                                        TaxInfo tempTaxInfo = SdlCache.Taxes.FirstOrDefault(tx => tx.mTaxID == tran.Tax1ID);
                                        if ((tempTaxInfo.mTaxID > 0) && (tempTaxInfo.mESDTaxCategoryCode.ToUpper() == "C2"))
                                        {
                                            //Cannot print as one item in the list is a C2
                                            pMessage = "The invoice cannot be created because there is no <b>LPO number</b> specified on the profile"
                                                + (string.IsNullOrEmpty(tempMigID) ? "" : " for <b>" + tempMigID + "</b>") + ".";
                                            return pModel;
                                        }
                                    }
                                }
                                // A TPIN made only of whitespace counts as missing. With no TPIN,
                                // a "Sale : " invoice is refused only for buyer type 1, and any
                                // other invoice is refused unless its buyer type is 2.
                                if (string.IsNullOrEmpty(pModel.BuyerTPIN) || (pModel.BuyerTPIN.Trim().Count() == 0))
                                {
                                    if (tempShowingCNButton && (pModel.BuyerType == 1)) //Local
                                    {
                                        //Cannot print as no TPIN != cash sales
                                        pMessage = "The invoice cannot be created because there is no TIN/TPIN number specified on the profile"
                                            + (string.IsNullOrEmpty(tempMigID) ? "" : " for " + tempMigID) +
                                            ". Please update the account with the neccessary ESD details, then try creating the invoice again.";
                                        return pModel;
                                    }
                                    else if ((!tempShowingCNButton) && (pModel.BuyerType != 2)) //Not Exempt
                                    {
                                        //Cannot print as no TPIN != local sales
                                        pMessage = "The invoice cannot be created because there is no <b>TIN/TPIN</b> number specified on the profile"
                                            + (string.IsNullOrEmpty(tempMigID) ? "" : " for <b>" + tempMigID + "</b>") +
                                            ". Please update the account with the neccessary ESD details, then try creating the invoice again.";
                                        return pModel;
                                    }
                                }
                            }
                            else if (!tempShowingCNButton)
                            {
                                //Cannot print as BuyerType is none
                                pMessage = "The invoice cannot be created because the required <b>Buyer Type</b> under <b>Buyer Details</b> has not been specified on the profile"
                                    + (string.IsNullOrEmpty(tempMigID) ? "" : " for <b>" + tempMigID + "</b>") + ".";
                                return pModel;
                            }
                            // Both checks receive the product or expense type ID of every
                            // transaction, non-positive ones included. An empty returned message
                            // means the product and expense setup is complete for the device.
                            string productESDMessage = SdhProduct.CheckProductsESDInfo(new List<int>(pModel.Transactions.Select(ids => ids.ProductID)));
                            //If we have a message, then we dont have the right info
                            if (!string.IsNullOrEmpty(productESDMessage))
                            {
                                pMessage = productESDMessage;
                                return pModel;
                            }
                            string expenseTypesESDMessage = SdlExpenseType.CheckExpenseTypesESDInfo(new List<int>(pModel.Transactions.Select(ids => ids.ExpenseTypeID)));
                            //If we have a message, then we dont have the right info
                            if (!string.IsNullOrEmpty(expenseTypesESDMessage))
                            {
                                pMessage = expenseTypesESDMessage;
                                return pModel;
                            }
                        }
                    }

                    // The issue date rules apply only to reservation invoices. Others keep
                    // pInsertDate unchanged.
                    if (pModel.ReservationID > 0)
                    {
                        // Departure is read with the caller's handler and transaction, blocking on
                        // .Result.
                        DateTime resDepartDate = SdhReservation.GetDepartureDate(pModel.ReservationID, DB, pDBTran).Result;

                        if (pInvoiceHistoryFunction)
                        {
                            // History mode takes the departure day with no further checks.
                            pInsertDate = resDepartDate.Date;
                        }
                        else
                        {
                            //Check Insert Date if is prior to dept date = Take as dept date.
                            if (pInsertDate.Date > resDepartDate.Date)
                            {
                                // Three clamps run in order. Example with today as day 5: a
                                // departure on day 10 and a request for day 12 give day 10 here
                                // and stay day 10 through the next clamp; the future-departure
                                // rule then sets day 10, or day 5 if the reservation is cancelled.
                                // With a departure on day 1 and a request for day 3, this clamp
                                // gives day 1 and the next lifts it to day 5.
                                pInsertDate = resDepartDate.Date;
                            }
                            //Check Insert Date if prior than system date = Take as system date.
                            if (pInsertDate.Date < Methods.GetCurrentDate().Date)
                            {
                                // Only the date part is kept, so the stored issue date falls at
                                // midnight.
                                pInsertDate = Methods.GetCurrentDate().Date;
                            }
                            //Check Insert Date if is future dept date = Take as dept date.
                            if (resDepartDate.Date > Methods.GetCurrentDate())
                            {
                                // The test above compares against the current date and time, so a
                                // departure dated today does not count as future. A future
                                // departure always replaces the requested date. The exception is a
                                // reservation that is cancelled, either flagged by the caller or
                                // read from the database, which is invoiced on today's date.
                                pInsertDate = resDepartDate.Date;
                                if (pIsCancelledRes || SdhReservation.IsCancelled(pModel.ReservationID, DB, pDBTran).Result)
                                {
                                    pInsertDate = Methods.GetCurrentDate().Date;
                                }
                            }
                        }
                    }

                    // IssueDate is set only for new invoices. DateCreated receives the full
                    // current timestamp.
                    pModel.IssueDate = pInsertDate;
                    pModel.DateCreated = Methods.GetCurrentDate();

                    #region Malawi

                    // When online, Invoices have to be performed with Line Items or it will cause a problem...
                    if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.MRA_EIS)
                    {
                        // ESDHasNoLineItems records whether MalawiESD found line items.
                        // ValidateForESD runs only when it did, and on failure its message becomes
                        // pMessage.
                        pModel.ESDHasNoLineItems = !MalawiESD.InvoiceHasLineItems(pModel);
                        if ((!pModel.ESDHasNoLineItems) && (!MalawiESD.ValidateForESD(pModel, out pMessage)))
                        {
                            return pModel;
                        }
                    }
                    #endregion
                    //Validate for ESD only if not a credit note
                    if ((SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.TRA_VFD) && (pModel.InvoiceID <= 0) &&
                        (BelraBex.ESD.Tanzania.TanzaniaESD.GetInvoiceGrossTotal(pModel) != decimal.Zero) &&
                        !BelraBex.ESD.Tanzania.TanzaniaESD.IsValidSetupAndInvoice(pModel, out pMessage))
                    {
                        // At this point InvoiceID is still non-positive, so this is the
                        // new-invoice counterpart of the TRA_VFD check made before the buyer
                        // details were copied.
                        return pModel;
                    }

                    // A new ID is drawn from the SdInvoices sequence only after every validation,
                    // so a refused invoice uses no number. The ID is set on the model before the
                    // INSERT runs, so if the insert fails the model keeps the new ID while Saved
                    // stays false.
                    pModel.InvoiceID = SdlSequence.GetNextValue("SdInvoices").Result;
                    // The three dates go in as @IssueDate, @DateCreated and @CancelDate, which are
                    // added after the branch. All other values are formatted into the text with
                    // the DBUtils helpers, and the column list must match the VALUES order
                    // exactly.
                    dbComm = "INSERT INTO SdInvoices (InvoiceID,ReservationID,ContactID,AccountID,Conf_ReservationID,UserID,VenueID,Comments,IssueDate," +
                            "DateCreated,IsCancelled,CancelDate,CancelReason,Cancel_UserID,UseGroupPax,ESD_Printed,ESDVerificationCode,ESDInvoiceCode,ESDInvoiceNumber," +
                            "FiscalCode,BuyerLPONumber,BuyerTPIN,BuyerRegName,BuyerTaxAccName,BuyerAddress,BuyerType,BuyerTPINSource,BuyerInvoiceType,BuyerProjectName," +
                            "BuyerCertificateNumber,ESDErrorMessage,ESDRequireAuthenticationCode,ESDHasNoLineItems)" +
                            " VALUES (" + DBUtils.SQLSetIdStr(pModel.InvoiceID) + "," +
                            DBUtils.SQLSetIdStr(pModel.ReservationID) + "," +
                            DBUtils.SQLSetIdStr(pModel.ContactID) + "," +
                            DBUtils.SQLSetIdStr(pModel.AccountID) + "," +
                            DBUtils.SQLSetIdStr(pModel.ConfResID) + "," +
                            DBUtils.SQLSetIdStr(pModel.UserID) + "," +
                            DBUtils.SQLSetIdStr(pModel.VenueID) + "," +
                            DBUtils.SQLString(pModel.Comments) + "," +
                            "@IssueDate,@DateCreated," +
                            DatabaseHandler.SQLBoolean(pModel.IsCancelled) + ",@CancelDate," +
                            DBUtils.SQLString(pModel.CancelReason) + "," +
                            DBUtils.SQLSetIdStr(pModel.CancelByUserID) + "," +
                            DatabaseHandler.SQLBoolean(pModel.UseGroupPax) + "," +
                            DatabaseHandler.SQLBoolean(pModel.ESDPrinted) + "," +
                            DBUtils.SQLString(pModel.ESDVerificationCode) + "," +
                            DBUtils.SQLString(pModel.ESDInvoiceCode) + "," +
                            DBUtils.SQLString(pModel.ESDInvoiceNumber) + "," +
                            DBUtils.SQLString(pModel.FiscalCode) + "," +
                            DBUtils.SQLString(pModel.BuyerLPONumber) + "," +
                            DBUtils.SQLString(pModel.BuyerTPIN) + "," +
                            DBUtils.SQLString(pModel.BuyerRegName) + "," +
                            DBUtils.SQLString(pModel.BuyerTaxAccName) + "," +
                            DBUtils.SQLString(pModel.BuyerAddress) + "," +
                            DBUtils.SQLSetIdStr(pModel.BuyerType) + "," +
                            DBUtils.SQLSetIdStr(pModel.BuyerTPINSource) + "," +
                            DBUtils.SQLSetIdStr(pModel.BuyerInvoiceType) + "," +
                            DBUtils.SQLString(pModel.BuyerProjectName) + "," +
                            DBUtils.SQLString(pModel.BuyerCertificateNumber) + "," +
                            DBUtils.SQLString(pModel.ESDErrorMessage) + "," +
                            DatabaseHandler.SQLBoolean(pModel.ESDRequireAuthenticationCode) + "," +
                            DatabaseHandler.SQLBoolean(pModel.ESDHasNoLineItems) + ")";
                }
                else//Update
                {
                    // The update writes every column from the model, including InvoiceID and
                    // DateCreated. Buyer fields are not refreshed from the account here, so they
                    // keep whatever the model holds.
                    dbComm = "UPDATE SdInvoices SET " +
                            "InvoiceID=" + DBUtils.SQLSetIdStr(pModel.InvoiceID) + "," +
                            "ReservationID=" + DBUtils.SQLSetIdStr(pModel.ReservationID) + "," +
                            "ContactID=" + DBUtils.SQLSetIdStr(pModel.ContactID) + "," +
                            "AccountID=" + DBUtils.SQLSetIdStr(pModel.AccountID) + "," +
                            "Conf_ReservationID=" + DBUtils.SQLSetIdStr(pModel.ConfResID) + "," +
                            "UserID=" + DBUtils.SQLSetIdStr(pModel.UserID) + "," +
                            "VenueID=" + DBUtils.SQLSetIdStr(pModel.VenueID) + "," +
                            "Comments=" + DBUtils.SQLString(pModel.Comments) + "," +
                            "IssueDate=@IssueDate," +
                            "DateCreated=@DateCreated," +
                            "IsCancelled=" + DatabaseHandler.SQLBoolean(pModel.IsCancelled) + "," +
                            "CancelDate=@CancelDate," +
                            "CancelReason=" + DBUtils.SQLString(pModel.CancelReason) + "," +
                            "Cancel_UserID=" + DBUtils.SQLSetIdStr(pModel.CancelByUserID) + "," +
                            "UseGroupPax=" + DatabaseHandler.SQLBoolean(pModel.UseGroupPax) + "," +
                            "ESD_Printed=" + DatabaseHandler.SQLBoolean(pModel.ESDPrinted) + "," +
                            "ESDVerificationCode=" + DBUtils.SQLString(pModel.ESDVerificationCode) + "," +
                            "ESDInvoiceCode=" + DBUtils.SQLString(pModel.ESDInvoiceCode) + "," +
                            "ESDInvoiceNumber=" + DBUtils.SQLString(pModel.ESDInvoiceNumber) + "," +
                            "FiscalCode=" + DBUtils.SQLString(pModel.FiscalCode) + "," +
                            "BuyerLPONumber=" + DBUtils.SQLString(pModel.BuyerLPONumber) + "," +
                            "BuyerTPIN=" + DBUtils.SQLString(pModel.BuyerTPIN) + "," +
                            "BuyerRegName=" + DBUtils.SQLString(pModel.BuyerRegName) + "," +
                            "BuyerTaxAccName=" + DBUtils.SQLString(pModel.BuyerTaxAccName) + "," +
                            "BuyerAddress=" + DBUtils.SQLString(pModel.BuyerAddress) + "," +
                            "BuyerType=" + DBUtils.SQLSetIdStr(pModel.BuyerType) + "," +
                            "BuyerTPINSource=" + DBUtils.SQLSetIdStr(pModel.BuyerTPINSource) + "," +
                            "BuyerInvoiceType=" + DBUtils.SQLSetIdStr(pModel.BuyerInvoiceType) + "," +
                            "BuyerProjectName=" + DBUtils.SQLString(pModel.BuyerProjectName) + "," +
                            "BuyerCertificateNumber=" + DBUtils.SQLString(pModel.BuyerCertificateNumber) + "," +
                            "ESDErrorMessage=" + DBUtils.SQLString(pModel.ESDErrorMessage) + "," +
                            "ESDRequireAuthenticationCode=" + DatabaseHandler.SQLBoolean(pModel.ESDRequireAuthenticationCode) + "," +
                            "ESDHasNoLineItems=" + DatabaseHandler.SQLBoolean(pModel.ESDHasNoLineItems) +
                            " WHERE InvoiceID=" + pModel.InvoiceID.ToString();
                }
                // The handler is opened only now, after all validation and text building, so an
                // early return never opens a connection.
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                DB.CreateCommand(dbComm, pDBTran);
                // All three date parameters are added for both statements, since the INSERT text
                // and the UPDATE text each use all three.
                DB.AddParameter("@IssueDate", DbType.DateTime, pModel.IssueDate, ParameterDirection.Input);
                DB.AddParameter("@DateCreated", DbType.DateTime, pModel.DateCreated, ParameterDirection.Input);
                DB.AddParameter("@CancelDate", DbType.DateTime, pModel.CancelDate, ParameterDirection.Input);
                // Saved is true when at least one row changed. An UPDATE whose ID matches no row
                // leaves Saved false with an empty message.
                pModel.Saved = (DB.ExecuteNonQuery().Result > 0);
                if (pModel.Saved)
                {
					// Creation is logged against the invoice and, for conference invoices, against
					// the conference reservation as well. Updates write no activity here.
					if (origInvID <= 0)
					{
						SdlActivityLog.AddActivity("User created invoice #" + pModel.InvoiceID.ToString(), ActivityCategory.Invoices, pModel.InvoiceID, pActiveUserID, DB, pDBTran).Wait();
						if (pModel.ConfResID > 0)
						{
							SdlActivityLog.AddActivity("User created invoice #" + pModel.InvoiceID.ToString(), ActivityCategory.Reservations, pModel.ConfResID, pActiveUserID, DB, pDBTran).Wait();
						}
                    }
					// Link rows are written only for newly inserted invoices. saveSXTableInfo also
					// trims pModel.Transactions to the lines it actually linked, so the ESD step
					// below sees only those lines.
					if (origInvID <= 0)
					{
						pModel = saveSXTableInfo(pModel, DB, pDBTran).Result;
					}
                    // Signing starts only after a successful save, when ESD is active, the device
                    // ID is not 6 and the invoice is not yet printed.
                    if (SdlCache.Interfaces.ESDActive)
                    {
                        if (SdlCache.Interfaces.ESDDeviceID != 6 /*Fiscal*/)
                        {
                            if (!pModel.ESDPrinted)
                            {
                                // Any exception from the print is swallowed, so a saved invoice is
                                // still returned with Saved true when signing fails.
                                try
                                {
                                    //Check here if should be running DoESD on a thread of your own or allow using main thread
                                    //IE, DateCS and inspur cannot wait for the thread if its a long printout
                                    if (RunPrintESDOnThread(DB))
                                    {
                                        // On the threaded path the print runs on a
                                        // below-normal-priority background thread with no handler
                                        // or transaction. It does not share the caller's handler,
                                        // which may be disposed or committed before the thread
                                        // runs. SaveInvoice does not wait for it.
                                        Thread t = new Thread(() =>
                                        {
                                            Thread.CurrentThread.IsBackground = true;
                                            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                                            pModel = PrintToESD(pModel, pActiveUserID, -1, null, "", null, null).Result;
                                        });
                                        t.Start();
                                    }
                                    else
                                    {
                                        // On the inline path the print uses the same handler and
                                        // transaction, and the signed model replaces pModel before
                                        // it is returned.
                                        pModel = PrintToESD(pModel, pActiveUserID, -1, null, "", DB, pDBTran).Result;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a database error pMessage is set, the exception is logged for the venue and
                // then rethrown wrapped. finally still disposes a handler opened here.
                pMessage = "There was an error saving the invoice.";
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "", ex);
                throw new Exception("Error saving invoices", ex);
            }
            finally
            {
                if (doDispose && (DB != null))
                {
                    DB.Dispose();
                }
            }
            return pModel;
        }

        /// <summary>
        /// Reads the stored verification code and renders it as a QR bitmap. Returns null when the
        /// invoice has no code or does not exist.
        /// </summary>
        public static async Task<Bitmap> GetESDQRCode(int pInvoiceID)
        {
            //get Data for ESD
            string invoiceQRCode = await GetESDVerificationCode(pInvoiceID);
            return GetQRCode(invoiceQRCode);
        }

        /// <summary>
        /// Reads a single column by invoice ID on a handler of its own.
        /// </summary>
        public static async Task<string> GetESDVerificationCode(int pInvoiceID)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT ESDVerificationCode FROM SdInvoices WITH (NOLOCK) WHERE InvoiceID=" + pInvoiceID.ToString());
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return await DB.SQLGetString(SQLdta, 0);
                    }
                }
            }
            // Reached when no invoice row matches.
            return string.Empty;
        }

        /// <summary>
        /// Renders pCodeString as a square QR code of pHeight pixels per side using ZXing's pixel
        /// writer, then copies the raw pixel buffer into a GDI+ bitmap. Null or empty input returns
        /// null instead of an image. The caller owns the returned Bitmap.
        /// </summary>
        public static Bitmap GetQRCode(string pCodeString, int pHeight = 200)
        {
            if (string.IsNullOrEmpty(pCodeString))
            {
                return null;
            }
            ZXing.BarcodeWriterPixelData barcodeWriter = new ZXing.BarcodeWriterPixelData();
            barcodeWriter.Format = ZXing.BarcodeFormat.QR_CODE;
            // The encoding width is set equal to the height, so the requested size is square.
            barcodeWriter.Options = new ZXing.Common.EncodingOptions()
            {
                Height = pHeight,
                Width = pHeight
            };
            ZXing.Common.BitMatrix tempMatrix = barcodeWriter.Encode(pCodeString);
            ZXing.Rendering.PixelData pixelData = barcodeWriter.Write(tempMatrix);
            // The bitmap uses 32-bit pixels to match ZXing's four-byte-per-pixel buffer, so the
            // straight copy below lines up. A 200-pixel image copies 200 × 200 × 4 = 160,000
            // bytes.
            Bitmap qrBitmap = new Bitmap(pixelData.Width, pixelData.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Imaging.BitmapData bitmapData = qrBitmap.LockBits(new Rectangle(0, 0, pixelData.Width, pixelData.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            // The whole buffer is written in one pass. This relies on the locked stride being
            // width × 4 with no row padding, which holds for 32-bit formats.
            System.Runtime.InteropServices.Marshal.Copy(pixelData.Pixels, 0, bitmapData.Scan0, pixelData.Pixels.Length);
            // UnlockBits must follow the copy before the bitmap is used or returned.
            qrBitmap.UnlockBits(bitmapData);
            return qrBitmap;
        }

        /// <summary>
        /// Overload that stores an empty ESD invoice date.
        /// </summary>
        public static async Task<bool> UpdateESDConfirmation(int pInvoiceID, string pESDVerificationCode, string pESDInvoiceCode, string pESDInvoiceNumber,
            string pFiscalCode, bool pIsCreditNote, int pWriteOffTranID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await UpdateESDConfirmation(pInvoiceID, pESDVerificationCode, pESDInvoiceCode, pESDInvoiceNumber, pFiscalCode, string.Empty, pIsCreditNote, pWriteOffTranID, DB, pDBTran);
        }

        /// <summary>
        /// Records a device's signing result in one of three places: on the credit note
        /// transactions of the invoice, on its write-off transactions, or on the invoice row
        /// itself. pWriteOffTranID only selects the write-off branch, and rows are matched by
        /// invoice ID. Returns false when no row matched or on an error, which is logged and not
        /// thrown.
        /// </summary>
        public static async Task<bool> UpdateESDConfirmation(int pInvoiceID, string pESDVerificationCode, string pESDInvoiceCode, string pESDInvoiceNumber,
            string pFiscalCode, string pESDInvoiceDate, bool pIsCreditNote, int pWriteOffTranID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = (DB == null);
            bool saved = false;
            try
            {
                string dbComm = string.Empty;
                if (pIsCreditNote)
                {
                    // A credit note's codes go on every transaction whose CreditNote_InvoiceID is
                    // this invoice, so the invoice row keeps its own signing codes.
                    dbComm = "UPDATE SdTransactions SET ESDVerificationCode=" + DBUtils.SQLString(pESDVerificationCode) + "," +
                        "ESDInvoiceCode=" + DBUtils.SQLString(pESDInvoiceCode) + "," +
                        "ESDInvoiceNumber=" + DBUtils.SQLString(pESDInvoiceNumber) + "," +
                        "FiscalCode=" + DBUtils.SQLString(pFiscalCode) + "," +
                        "ESDInvoiceDate=" + DBUtils.SQLString(pESDInvoiceDate) +
                        " WHERE CreditNote_InvoiceID=" + pInvoiceID.ToString();
                }
                else if (pWriteOffTranID > 0)
                {
                    // Write-off transactions receive only the verification code.
                    dbComm = "UPDATE SdTransactions SET ESDVerificationCode=" + DBUtils.SQLString(pESDVerificationCode) +
                        " WHERE WriteOff_InvoiceID=" + pInvoiceID.ToString();
                }
                else
                {
                    // Only this branch sets ESD_Printed, marking the invoice itself as signed.
                    dbComm = "UPDATE SdInvoices SET " +
                            "ESD_Printed=" + DatabaseHandler.SQLBoolean(true) + "," +
                            "ESDVerificationCode=" + DBUtils.SQLString(pESDVerificationCode) + "," +
                            "ESDInvoiceCode=" + DBUtils.SQLString(pESDInvoiceCode) + "," +
                            "ESDInvoiceNumber=" + DBUtils.SQLString(pESDInvoiceNumber) + "," +
                            // Efris stores the fiscal code as the ESD invoice ID
                            ((SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.EFRIS) ?
                                "ESDInvoiceID=" + DBUtils.SQLString(pFiscalCode) : "FiscalCode=" + DBUtils.SQLString(pFiscalCode)) + "," +
                            "ESDInvoiceDate=" + DBUtils.SQLString(pESDInvoiceDate) +
                            " WHERE InvoiceID=" + pInvoiceID.ToString();
                }
                // The handler is opened after the text is built, so a failure in building leaves
                // DB null, and the null-safe dispose below covers that case.
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                DB.CreateCommand(dbComm, pDBTran);
                // The result is true when at least one row was updated.
                int rowsAffected = await DB.ExecuteNonQuery();
                saved = rowsAffected > 0;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "", ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return saved;
        }

        /// <summary>
        /// Stores the device's error text and whether it asks for an authentication code. Like
        /// UpdateESDConfirmation, it logs failures and returns false instead of throwing.
        /// </summary>
        public static async Task<bool> UpdateESDErrorAndAuth(int pInvoiceID, string pESDErrorMessage, bool pESDRequireAuthenticationCode, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = (DB == null);
            bool saved = false;
            try
            {
                string dbComm = "UPDATE SdInvoices SET " +
                        "ESDErrorMessage=" + DBUtils.SQLString(pESDErrorMessage) + "," +
                        "ESDRequireAuthenticationCode=" + DatabaseHandler.SQLBoolean(pESDRequireAuthenticationCode) +
                        " WHERE InvoiceID=" + pInvoiceID.ToString();
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                DB.CreateCommand(dbComm, pDBTran);
                int rowsAffected = await DB.ExecuteNonQuery();
                saved = rowsAffected > 0;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "", ex);
            }
            finally
            {
                if (doDispose)
                {
                    // Only a handler opened here is disposed.
                    DB?.Dispose();
                }
            }
            return saved;
        }

        /// <summary>
        /// Update Invoice as ESD Printed only
        /// After an ESD has been done, this should be run thereafter
        /// </summary>
        /// <param name="pInvoiceID"></param>
        /// <param name="DB"></param>
        /// <param name="pDBTran"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateInvoiceEsdPrinted(int pInvoiceID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = (DB == null);
            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                // ESDInvoiceDate is stored as the current date's default ToString text, so its
                // format follows the culture of the machine running this code.
                string dbComm = "UPDATE SdInvoices SET " +
                        "ESD_Printed=" + DatabaseHandler.SQLBoolean(true) + "," +
                        "ESDInvoiceDate=" + DBUtils.SQLString(Methods.GetCurrentDate().ToString())
                        + " WHERE InvoiceID=" + pInvoiceID.ToString();

                DB.CreateCommand(dbComm, pDBTran);
                // True when the invoice row exists. Errors are logged and give false.
                return (await DB.ExecuteNonQuery() > 0);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, string.Empty, ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Update the Invoice with Revmax Data
        /// After Revmax ESD has been done, this should be run thereafter
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateRevmaxFields(Infrastructure.Common.Models.RevmaxInvoice.RevmaxSaveResponse pData)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Maps the response fields to columns: FiscalDay to ESDInvoiceDate, QRCode to
                    // ESDVerificationCode, ReceiptGlobalNo to ESDInvoiceNumber and
                    // VerificationCode to ESDInvoiceCode.
                    string dbComm = "UPDATE SdInvoices SET " +
                            "ESD_Printed = " + DatabaseHandler.SQLBoolean(true) + "," +
                            "ESDInvoiceDate = " + DBUtils.SQLString(pData.FiscalDay) + ", " +
                            "ESDVerificationCode = " + DBUtils.SQLString(pData.QRCode) + ", " +
                            "ESDInvoiceNumber = " + DBUtils.SQLString(pData.ReceiptGlobalNo.ToString()) + ", " +
                            "ESDInvoiceCode = " + DBUtils.SQLString(pData.VerificationCode) + " " +
                            "WHERE InvoiceID = " + pData.InvoiceID.ToString();

                    DB.CreateCommand(dbComm);
                    // When the statement runs, the result reflects whether a row changed. Only the
                    // error path falls through to the fixed true below.
                    return (await DB.ExecuteNonQuery() > 0);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "Could not update Revmax Invoice ESD details.", ex);
            }
            return true;//Still return true because if it doesnt save, its ok
        }

        #region ESD

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pESDStartDate"></param>
        /// <returns></returns>
        public static async Task<List<SdhInvoiceModel>> getUnsignedESDInvoices(DateTime pESDStartDate)
        {
            // Builds the single start-date parameter. This method passes the date through
            // DBUtils.SQLSetDateTimeParm, while the two methods below pass it unchanged.
            List<DBParam> parms = new List<DBParam>() {
                new DBParam() {
                            DBType = DbType.DateTime,
                            Name="@ESDStartDate",
                            Value = DBUtils.SQLSetDateTimeParm(pESDStartDate)
                    }
            };
            // Returns invoices issued on or after the start date that are not yet ESD printed.
            // LoadAll also loads their transactions and credit notes.
            return await LoadAll(" WHERE IssueDate>=@ESDStartDate AND ESD_Printed=" + DatabaseHandler.SQLBoolean(false), parms);
        }

        public static async Task<List<SdhInvoiceModel>> getUnsignedESDCredNotes(DateTime pESDStartDate)
        {
            List<DBParam> parms = new List<DBParam>() {
                new DBParam() {
                            DBType = DbType.DateTime,
                            Name="@ESDStartDate",
                            Value = pESDStartDate
                    }
            };
            // Selects invoices that are signed themselves (printed, with an invoice code and
            // number) and issued on or after the start date, but that have a credit note
            // transaction created since then with no verification code yet. The subquery keys on
            // CreditNote_InvoiceID.
            return await LoadAll(" WHERE InvoiceID IN (SELECT CreditNote_InvoiceID FROM SdTransactions WITH (NOLOCK) WHERE DateCreated>=@ESDStartDate AND (ESDVerificationCode IS NULL OR ESDVerificationCode = ''))" +
            " AND IssueDate>=@ESDStartDate AND ESD_Printed=" + DatabaseHandler.SQLBoolean(true) + " AND ESDInvoiceCode IS NOT NULL AND ESDInvoiceNumber IS NOT NULL", parms);
        }

        public static async Task<List<SdhTransactionModel>> getUnsignedESDWriteOffs(DateTime pESDStartDate)
        {
            List<DBParam> parms = new List<DBParam>() {
                new DBParam() {
                            DBType = DbType.DateTime,
                            Name="@ESDStartDate",
                            Value = pESDStartDate
                    }
            };
            // Returns transactions, not invoices: write-offs created on or after the start date
            // with no verification code, whose write-off invoice was issued since then and is
            // already signed.
            return await SdhTransaction.LoadTransactions(" WHERE DateCreated>=@ESDStartDate AND (ESDVerificationCode IS NULL OR ESDVerificationCode = '')" +
            " AND WriteOff_InvoiceID IS NOT NULL AND WriteOff_InvoiceID IN (SELECT InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE IssueDate>=@ESDStartDate AND ESD_Printed=" + DatabaseHandler.SQLBoolean(true) + " AND ESDInvoiceCode IS NOT NULL AND ESDInvoiceNumber IS NOT NULL)", parms);
        }
        #endregion

        #endregion SaveInvoice

        /// <summary>
        ///     Checks if an invoice exists and has been exported from the system for accounting
        /// </summary>
        /// <param name="pInvID"></param>
        /// <returns></returns>
        public static async Task<bool> GetInvoiceExported(int pInvID)
        {
            // True when the invoice exists and its export ID is NULL or non-zero. Only an export
            // ID of exactly 0, or a missing invoice, gives false.
            return await DBUtils.Exists("SdInvoices",
                    "WHERE InvoiceID = " + pInvID.ToString() +
                    " AND (Pastel_ExportID IS NULL OR (Pastel_ExportID IS NOT NULL AND Pastel_ExportID <> 0))");
        }

		/// <summary>
		///     Checks if a reservation has an invoice that is not cancelled
		/// </summary>
		/// <param name="pReservationID"></param>
		/// <returns></returns>
		public static async Task<bool> GetResOnInvoice(int pReservationID)
		{
            // True when the reservation has at least one invoice that is not cancelled.
            return await DBUtils.Exists("SdInvoices", " WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND ReservationID=" + pReservationID.ToString());
        }

        #region PrintESD

        /// <summary>
        /// In case we need to do the esd outside of the normal invoicing/saving process.
        /// </summary>
        /// <param name="pModel"></param>
        /// <returns></returns>
        public static async Task<SdhInvoiceModel> PrintToESD(SdhInvoiceModel pModel, int pActiveUserID, int pExpTransID = -1, SdhTransactionModel pTran = null,
                                    string pReason = "", IDatabase DB = null, DbTransaction pDBTran = null)
        {
            try
            {
                // Devices listed in the switch sign through their own interface and return the
                // model straight away. DateCSFP700 signs only plain invoices and skips when an
                // expense transaction ID or a transaction is supplied. Any other device ID, or
                // none, falls through to the fiscal text printout below.
                SdlVenueInfoModel activeVenue = SdlCache.ActiveVenue;
                //Check ESD Device type here
                if (SdlCache.Interfaces.ESDDeviceID > 0)
                {
                    switch (SdlCache.Interfaces.ESDDeviceID)
                    {
                        case (int)ESDDevice.InspurIS100:
                            // Each interface is given the whole model plus the optional expense
                            // transaction, and most also get the venue and user. The model is
                            // returned as the interface left it.
                            await InspurESDInterface.SignInvoice(pModel, pExpTransID, pTran, activeVenue);
                            return pModel;

                        case (int)ESDDevice.DateCSFP700:
                            //Currently datecs does not do credit notes
                            if ((pExpTransID <= 0) && (pTran == null))
                            {
                                DateCSESDInterface.SignInvoice(pModel);
                            }
                            return pModel;
                        case (int)ESDDevice.EFRIS:
                            await EfrisESDInterface.SignInvoice(pModel, pExpTransID, pTran, activeVenue, pActiveUserID, pReason);
                            return pModel;
                        case (int)ESDDevice.ZRA_VSDC:
                            await ZambiaESD.SignInvoice(pModel, pExpTransID, pTran, activeVenue, pActiveUserID, DB, pDBTran);
                            return pModel;
                        case (int)ESDDevice.TIMSVSCU:
                            // Unlike the other cases this one breaks instead of returning, so
                            // after signing, control continues into the fiscal text section below.
                            await TimsESDInterface.signInvoiceVSCU(pModel, SdlCache.Interfaces, pExpTransID, pTran, pActiveUserID);
                            break;
                        case (int)ESDDevice.REVMAX_ZIMRA:
                            //Revmax Sync Type 1 = Room Add/Cancel Only 0 = Entire Invoice
                            if ((SdlCache.Interfaces.ESDSyncType == 0) ||
                                //Only post POS Bills to Revmax if Revmax POS Sales is activated
                                (pModel.Transactions.All(T => T.PosTabID > 0)))
                            {
                                // Revmax signs when its sync type is 0, or when every transaction
                                // on the invoice has a POS tab. Otherwise the model is returned
                                // unsigned.
                                RevmaxInterface tempRevmax = new RevmaxInterface(pActiveUserID);
                                await tempRevmax.SignInvoice(pModel, pExpTransID, pTran, pReason);
                            }
                            return pModel;
                        case (int)ESDDevice.MRA_EIS:
                            await MalawiESD.SignInvoice(pModel, pExpTransID, DB, pDBTran);
                            return pModel;
                        case (int)ESDDevice.TRA_VFD:
                            await TanzaniaESD.SignInvoice(pModel, pExpTransID);
                            return pModel;

                    }
                }
                #region Fiscal
                //Datecs Fiscal Fixes 2.a- Add No. Vat to bills

                decimal totalInvChg = 0;
                decimal totalInv = 0;
                decimal totalInvTax = 0;
                decimal totalInvPay = 0;
                decimal totalInvChange = 0;
                decimal totalGratuity = 0;
                string line = string.Empty;
                // The fiscal printout is plain text 40 columns wide. Each header line is centred
                // by centerText and, except for the venue name, starts with a newline. A label
                // whose value after " : " is empty, such as "Fax : ", comes back empty and prints
                // nothing.
                string strText = centerText(activeVenue.Name, false);
                line = centerText("Reg# : " + activeVenue.CompanyRegNo, true);
                strText += line;
                // The tax label uses the name of the default tax, so the line reads as that tax
                // name followed by "# : " and the venue's VAT number.
                TaxInfo tempTax = SdhTaxes.GetTaxInfo(SdhTaxes.GetDefaultTaxID());
                line = centerText(tempTax.mName + "# : " + activeVenue.VATRegNo, true);
                strText += line;
                // A null phone or fax produces "Tel : " or "Fax : ", which centerText drops.
                // Either way, a missing value prints no line.
                if (activeVenue.TelBusiness != null)
                {
                    line = centerText("Tel : " + activeVenue.TelBusiness, true);
                    strText += line;
                }
                else
                {
                    line = centerText("Tel : ", true);
                    strText += line;
                }
                if (activeVenue.TelFax != null)
                {
                    line = centerText("Fax : " + activeVenue.TelFax, true);
                    strText += line;
                }
                else
                {
                    line = centerText("Fax : ", true);
                    strText += line;
                }
                line = centerText("Email : " + activeVenue.EmailManager, true);
                strText += line;
                line = centerText("Website : " + activeVenue.WebSite, true);
                strText += line;
                strText += "\nDate : " + Methods.GetCurrentDate().ToString("dddd dd MMMM yyyy HH:mm:ss");

                // pModel.Transactions is used by reference here, and is replaced below by the
                // sorted copy.
                List<SdhTransactionModel> trans = pModel.Transactions;
                int invID = pModel.InvoiceID;
                // When the model has no ID yet, the first transaction that already carries an
                // invoice ID supplies the number. When none does, the printout is headed
                // "Pro-Forma Invoice".
                if (invID <= 0)
                {
                    foreach (SdhTransactionModel T in trans)
                    {
                        if (T.InvoiceID > 0)
                        {
                            invID = T.InvoiceID;
                            break;
                        }
                    }
                }
                strText += "\n\n";
                if (invID > 0)
                {                    
                    //Datecs Fiscal Fixes 2.k- Invoice Format (Details to be centralised to top)
                    string tempPrefix = (string.IsNullOrEmpty(activeVenue.InvoicePrefix) ? "" : (activeVenue.InvoicePrefix));
                    strText += centerText(activeVenue.InvoiceHeader, false);
                    line = centerText("Invoice# : " + tempPrefix + invID.ToString(), true);
                    strText += line;
                }
                else
                {
                    strText += centerText("Pro-Forma Invoice", false);
                }
                DateTime closedDate = DateTime.MinValue;
                if (invID > 0)
                {
                    // Reads the POS tab of the first transaction, so trans must hold at least one
                    // line. SaveInvoice refuses an invoice with no transactions before it ever
                    // calls this method.
                    string SQLString = "SELECT Closed_UserID, Closed_Date FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID = " + trans[0].PosTabID.ToString();
                    DataTable dTable = SdlCache.GetDataTable(await SdlCache.GetDataSet(SQLString, DB, pDBTran));
                    if (dTable.Rows != null && (dTable.Rows.Count > 0) && (dTable.Rows[0] != null) &&
                        (!string.IsNullOrEmpty(dTable.Rows[0][0].ToString())))
                    {
                        Convert.ToInt32(dTable.Rows[0][0]);
                    }
                    if (dTable.Rows != null && (dTable.Rows.Count > 0) && (dTable.Rows[0] != null) &&
                        (!string.IsNullOrEmpty(dTable.Rows[0][1].ToString())))
                    {
                        DateTime.TryParse(dTable.Rows[0][1].ToString(), out closedDate);
                    }
                }
                // The column header widths add up to 40: 3 for QTY, 17 for the item, then 10 each
                // for unit price and total. The next line is a newline followed by 40 dashes.
                strText += "\n\nQTY";
                strText += " ITEM".PadRight(17, ' ');
                strText += " UNIT".PadLeft(10, ' ');
                strText += " TOTAL".PadLeft(10, ' ');
                strText += "\n".PadRight(41, '-');
                List<int> removedTrans = new List<int>();

                List<SdhTransactionModel> invTrans = new List<SdhTransactionModel>();

                // Change given on payments is summed first, so the Payments line can later be
                // shown net of it.
                foreach (SdhTransactionModel T in trans)
                {
                    if ((T.PaymentTypeID > 0) && (T.CashChangeAmount > 0))//credit account = payment type
                    {
                        totalInvChange += T.CashChangeAmount;
                    }
                }

                // SummariseLevyTrans fills levyTrans from the invoice's transactions. Those
                // summaries, not the raw levy lines, are what get printed.
                List<SdhTransactionModel> levyTrans = new List<SdhTransactionModel>();
                SdhPosTab.SummariseLevyTrans(trans, ref levyTrans);

                bool doneLevy = true;

                // Five passes set the print order: products other than product 2, plus packages;
                // then the levy summaries; then expenses; then product 2; then payments. A
                // transaction that matches none of these tests is left out of the printout.
                for (int o = 0; o < 5; o++)
                {
                    foreach (SdhTransactionModel TT in trans)
                    {
                        // Pass 1 adds the whole levy list while handling its first transaction and
                        // sets doneLevy false, which makes this check break out of the rest of
                        // that pass. With no transactions at all, pass 1 never runs and no levies
                        // are added.
                        if (!doneLevy && o == 1)
                        {
                            break;
                        }
                        switch (o)
                        {
                            case 0:
                                if ((TT.ProductID > 0 && TT.ProductID != 2) || TT.PackageID > 0)
                                {
                                    invTrans.Add(TT);
                                }
                                break;
                            case 1:
                                if (doneLevy)
                                {
                                    foreach (SdhTransactionModel T2 in levyTrans)
                                    {
                                        invTrans.Add(T2);
                                    }
                                    doneLevy = false;
                                }

                                break;
                            case 2:
                                if (TT.ExpenseTypeID > 0)
                                {
                                    invTrans.Add(TT);
                                }
                                break;
                            case 3:
                                if (TT.ProductID == 2)
                                {
                                    invTrans.Add(TT);
                                }
                                break;
                            case 4:
                                if (TT.PaymentTypeID > 0)
                                {
                                    invTrans.Add(TT);
                                }
                                break;
                        }
                    }
                }

                // From here on the printout works only with the ordered copy.
                trans = invTrans;
                // Lines with the same product, expense type, payment type or levy and the same
                // unit price are merged into one printed line. Each merged transaction's ID goes
                // into removedTrans so it is not printed again. Example: coffee lines of 2 ×
                // 15.00, 1 × 15.00 and 1 × 18.00 print as 3 at 15.00 totalling 45.00, plus 1 at
                // 18.00.
                foreach (SdhTransactionModel T in trans)
                {
                    if (!removedTrans.Contains(T.TransactionID))
                    {
                        int qty = 0;
                        decimal price = decimal.Zero;
                        decimal tax = decimal.Zero;
                        foreach (SdhTransactionModel T2 in trans)
                        {
                            if ((T2.ProductID > 0 && T.ProductID == T2.ProductID && T.UnitPrice == T2.UnitPrice) ||
                                (T2.ExpenseTypeID > 0 && T.ExpenseTypeID == T2.ExpenseTypeID && T.UnitPrice == T2.UnitPrice) ||
                                (T2.PaymentTypeID > 0 && T.PaymentTypeID == T2.PaymentTypeID && T.UnitPrice == T2.UnitPrice) ||
                                (T2.LevyID > 0 && T.LevyID == T2.LevyID && T.UnitPrice == T2.UnitPrice))
                            {
                                // Quantity, amount and tax are summed separately, so the printed
                                // total is the sum of the merged amounts, not quantity × unit
                                // price.
                                qty += T2.Quantity;
                                price += T2.Amount;
                                tax += T2.Tax1;
                                removedTrans.Add(T2.TransactionID);
                            }

                        }
                        // A quantity wider than three characters is cut to its first three digits,
                        // so 1250 prints as 125. Shorter quantities are padded to three.
                        if (qty.ToString().Trim().Length > 3)
                        {
                            strText += "\n" + (qty.ToString().Trim()).Substring(0, 3);
                        }
                        else
                        {
                            strText += "\n" + qty.ToString().Trim().PadRight(3, ' ');
                        }
                        strText += " ";
                        // Expense type 5 lines always print that expense type's name instead of
                        // their own comment, and this also changes the comment on the transaction
                        // object held in the list.
                        if (T.ExpenseTypeID == 5)
                        {
                            T.Comments = SdlExpenseType.GetExpenseTypeName(5);
                        }
                        string comments = T.Comments.Trim();
                        // Comments starting with * lose everything from the last opening bracket
                        // onward, so "*Room 12 (Smith)" prints as "*Room 12 ". The result is then
                        // cut or padded to 16 characters.
                        if (comments.StartsWith("*") && comments.Contains('('))
                        {
                            comments = comments.Substring(0, comments.LastIndexOf('('));
                        }
                        if (comments.Length > 16)
                        {
                            strText += comments.Substring(0, 16);
                        }
                        else
                        {
                            strText += comments.PadRight(16, ' ');
                        }
                        strText += " ";
                        // When pExpTransID is positive, the unit price, the line total and every
                        // total below except VAT are printed with their sign reversed.
                        strText += ((pExpTransID > 0 ? -T.UnitPrice : T.UnitPrice)).ToString("0.00").PadLeft(9, ' ');
                        strText += " ";
                        strText += ((pExpTransID > 0 ? -price : price)).ToString("0.00").PadLeft(9, ' ');

                        // Charges collect product, levy and package lines plus lines with no type
                        // at all. Payments and expenses stay out of this total.
                        if ((T.ProductID > 0) || (T.LevyID > 0) || (T.PackageID > 0))
                        {
                            totalInvChg += price;
                        }
                        else
                        {
                            if ((T.ProductID <= 0) && (T.LevyID <= 0) && (T.ExpenseTypeID <= 0) && (T.PaymentTypeID <= 0))
                            {
                                totalInvChg += price;
                            }
                        }

                        // Every printed line, whatever its kind, adds to the overall total and the
                        // tax total.
                        totalInv += price;
                        totalInvTax += tax;

                        // Payments total every payment line and every expense line other than
                        // expense type 26. Gratuity collects product 2 and expense type 26.
                        if ((T.PaymentTypeID > 0) || ((T.ExpenseTypeID > 0) && (T.ProductID != 2 && T.ExpenseTypeID != 26)))
                        {
                            totalInvPay += price;
                        }
                        if ((T.ProductID == 2) || (T.ExpenseTypeID == 26))
                        {
                            totalGratuity += price;
                        }

                    }
                }

                strText += "\nCharges" + string.Empty.PadRight(24) + ((pExpTransID > 0 ? -totalInvChg : totalInvChg)).ToString("0.00").PadLeft(9);
                strText += "\nVAT" + string.Empty.PadRight(28) + (totalInvTax).ToString("0.00").PadLeft(9);
                strText += "\nGratuity" + string.Empty.PadRight(23) + ((pExpTransID > 0 ? -totalGratuity : totalGratuity)).ToString("0.00").PadLeft(9);
                // Payments are shown net of change: 500.00 paid with 20.00 change prints as
                // 480.00. A Change line follows only when change is above zero.
                strText += "\nPayments" + string.Empty.PadRight(23) + ((pExpTransID > 0 ? -(totalInvPay - totalInvChange) : (totalInvPay - totalInvChange))).ToString("0.00").PadLeft(9);
                if (totalInvChange > decimal.Zero)
                {
                    strText += "\nChange" + string.Empty.PadRight(25) + ((pExpTransID > 0 ? -totalInvChange : totalInvChange)).ToString("0.00").PadLeft(9);
                }
                // The currency symbol is placed inside the numeric format string, so 1234.5 with
                // the symbol R prints as R1234.50. When foreign currency is enabled, the next line
                // repeats the total as converted by SdhCurrency.
                strText += "\nTotal (incl.)" + string.Empty.PadRight(18) + ((pExpTransID > 0 ? -totalInv : totalInv)).ToString(SdlCache.ActiveVenue.CurrencySymbol + "0.00").PadLeft(9);

                if (SdlCache.ActiveVenue.ActivateForeignCurrency)
                {
                    strText += "\nTotal (incl.)" + string.Empty.PadRight(18) + (SdhCurrency.GetAltCurr(pExpTransID > 0 ? -totalInv : totalInv)).PadLeft(9);
                }
                // doFiscalESD writes and sends the text and marks the invoice printed. The
                // activity message below is built from the model it returns.
                pModel = await doFiscalESD(pModel, strText);

                //Datecs Fiscal Fixes 2.j- Include invoice account/contact print off log details
                string message = "Invoice #" + pModel.InvoiceID.ToString();
                message += " (" + totalInv.ToString(SdlCache.ActiveVenue.CurrencySymbol + "0.00") + ")";
                // The message names the reservation when there is one, otherwise the cached
                // account's name when that account is found. Failing both, it names only the
                // invoice number and total.
                if (pModel.ReservationID > 0)
                {
                    message += ", for reservation #" + pModel.ReservationID.ToString() + ",";
                }
                else if ((pModel.AccountID > 0) && (SdlCache.Accounts != null) && (SdlCache.Accounts.Count > 0))
                {
                    foreach (AccountsStruct ac in SdlCache.Accounts)
                    {
                        if (ac.mAccountID == pModel.AccountID)
                        {
                            message += ", for account " + ac.mName + ",";
                            break;
                        }
                    }
                }
                message += " exported successfully";
                // The log entry uses the caller's handler and transaction when given.
                await SdlActivityLog.AddActivity(message, ActivityCategory.Invoices, pModel.InvoiceID, pActiveUserID, DB, pDBTran);

                #endregion
            }
            catch (Exception ex)
            {
                // Errors anywhere in signing or printing are logged, and the model is still
                // returned.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "", ex);
            }
            try
            {
                // Reached by devices that do not return inside the switch. When
                // RunPrintESDOnThread is true for this DB, the running thread is aborted here. Any
                // exception raised by that call is logged.
                if (RunPrintESDOnThread(DB))
                {
                    Thread.CurrentThread.Abort();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "", ex);
            }
            return pModel;
        }

        /// <summary>
        /// Checks if we need to run the ESD on a seperate thread and not 
        /// wait for it to finish in order to gt continue with the invoice save
        /// </summary>
        /// <param name="DB"></param>
        /// <returns></returns>
        public static bool RunPrintESDOnThread(IDatabase DB)
        {
            //Check ESD Device type here
            if (SdlCache.Interfaces.ESDDeviceID > 0)
            {
                // InspurIS100 and DateCSFP700 return true, so the save does not wait for them.
                // EFRIS, REVMAX_ZIMRA, ZRA_VSDC, MRA_EIS and TRA_VFD return false, so their
                // signing result is known before SaveInvoice returns. Any other device, or none,
                // uses a thread only when no DB handler was supplied.
                switch (SdlCache.Interfaces.ESDDeviceID)
                {
                    case (int)ESDDevice.InspurIS100://Dont wait
                    case (int)ESDDevice.DateCSFP700:
                        return true;
                    case (int)ESDDevice.EFRIS: //Wait  
                    case (int)ESDDevice.REVMAX_ZIMRA:
                    case (int)ESDDevice.ZRA_VSDC:
                    case (int)ESDDevice.MRA_EIS:
                    case (int)ESDDevice.TRA_VFD:
                        return false;
                }
            }
            return (DB == null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pStrText"></param>
        /// <returns></returns>
        private static async Task<SdhInvoiceModel> doFiscalESD(SdhInvoiceModel pModel, string pStrText)
        {
            // Files live in a Fiscal folder under the application base directory. The receipt text
            // is written to inv.txt there, and the program in that folder is started with the text
            // file and out.txt as arguments, using the folder as its working directory.
            string aFile = @AppDomain.CurrentDomain.BaseDirectory + @"\Fiscal\";
            string bFile = aFile + "inv.txt";

            string exeName = "txtcomlinekennew.exe";

            try
            {
                // The folder and its abc subfolder are created when absent.
                if (!Directory.Exists(aFile))
                    Directory.CreateDirectory(aFile);

                // If the program is missing, this throws. The catch below logs it, and the invoice
                // is returned without ESDPrinted being set.
                if (!File.Exists(aFile + exeName))
                    throw new Exception(aFile + exeName + " does not exist!");

                if (!Directory.Exists(aFile + "abc"))
                    Directory.CreateDirectory(aFile + "abc");
                // Any older inv.txt is deleted first so the program never reads a previous
                // receipt. The text is split on newlines and written one line at a time with the
                // platform line ending.
                if (File.Exists(bFile))
                    File.Delete(bFile);
                using (StreamWriter sw = new StreamWriter(bFile))
                {
                    foreach (string line in pStrText.Split(new char[] { '\n' }))
                    {
                        sw.WriteLine(line);
                    }
                }

                ProcessStartInfo Pinfo = new ProcessStartInfo(aFile + exeName);
                Pinfo.Arguments = bFile + " out.txt";
                Pinfo.WorkingDirectory = aFile;
                Pinfo.CreateNoWindow = true;
                Pinfo.UseShellExecute = false;
                // Close only releases the process handle and does not wait for the program to
                // exit. ESDPrinted is therefore set and saved as soon as the program has started.
                Process.Start(Pinfo).Close();

                pModel.ESDPrinted = true;
                // UpdateInvoice stores the printed flag together with the model's other editable
                // columns.
                await UpdateInvoice(pModel);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "", ex);
            }
            return pModel;
        }

        #endregion

        #region InvoiceExportChecks

        /// <summary>
        ///		Check if Invoice has been exported = Count
        /// </summary>
        /// <param name="pInvID"></param>
        /// <returns></returns>
        public static async Task<bool> GetInvoiceExportedCount(int pInvID)
        {
            // True when the invoice has any export ID at all, including 0, unlike
            // GetInvoiceExported.
            return await DBUtils.Exists("SdInvoices", "WHERE Pastel_ExportID IS NOT NULL AND InvoiceID=" + pInvID.ToString());
        }

        /// <summary>
        ///		Check if a write of happened prior and the amounts that was received
        /// </summary>
        /// <param name="pInvID"></param>
        /// <returns></returns>
        public static async Task<List<WriteOff>> GetPrevWriteOffAmountStruct(int pInvID)
        {
            List<WriteOff> prevWriteOffAmounts = new List<WriteOff>();
            // Only write-offs that have not been cancelled count.
            string dbComm = "SELECT Amount,Tax1Perc FROM SdTransactions WITH (NOLOCK) WHERE WriteOff_InvoiceID=" + pInvID.ToString() + " AND Cancel_TransactionID IS NULL";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(dbComm);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        bool found = false;
                        // The amount goes through SQLGetDecimal, while the tax percentage is read
                        // through DBUtils.SQLGetDouble on the raw column value.
                        decimal amt = Convert.ToDecimal(await DB.SQLGetDecimal(SQLdta, 0));
                        double tax = Convert.ToDouble(DBUtils.SQLGetDouble(SQLdta[1]));
                        // Once the list holds an entry, found is set for every later row and its
                        // amount is added to each entry. The list therefore ends with at most one
                        // entry: the sum of all amounts, carrying the tax percentage of the first
                        // row.
                        if ((prevWriteOffAmounts != null) && (prevWriteOffAmounts.Count > 0))
                        {
                            for (int z = 0; z < prevWriteOffAmounts.Count; z++)
                            {
                                found = true; //light exists
                                WriteOff tempWO = prevWriteOffAmounts[z];
                                tempWO.Amount += amt;
                                prevWriteOffAmounts[z] = tempWO;
                            }
                        }
                        if (!found)
                        {
                            WriteOff tempWO = new WriteOff();
                            tempWO.Amount = amt;
                            tempWO.TaxPerc = tax;
                            prevWriteOffAmounts.Add(tempWO);
                        }
                    }
                }
            }
            return prevWriteOffAmounts;
        }

        /// <summary>
        ///		Check if a write of happened prior and the amounts that was received
        /// </summary>
        /// <param name="pInvID"></param>
        /// <returns></returns>
        public static async Task<double> GetPrevWriteOffAmount(int pInvID)
        {
            try
            {
                // Sums the amounts of non-cancelled write-off transactions against the invoice.
                // Returns 0 when the query yields no row, and rethrows wrapped on error.
                string dbComm = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE WriteOff_InvoiceID=" + pInvID.ToString() + " AND Cancel_TransactionID IS NULL";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(dbComm);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return DBUtils.SQLGetDouble(SQLdta[0]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get invoice ID", ex);
            }
            return 0;
        }

        /// <summary>
        ///		Check if Payment has been allocation has been exported = Count
        /// </summary>
        /// <param name="pTransactionID"></param>
        /// <param name="pInvID"></param>
        /// <returns></returns>
        public static async Task<bool> GetPaymentAllocatedCount(int pTransactionID, int pInvID)
        {
            // True when this transaction's link to this invoice is active and allocated and has an
            // export ID set.
            return await DBUtils.Exists("SxInvoiceTransaction",
                "WHERE Pastel_ExportID IS NOT NULL AND TransactionID = " + pTransactionID.ToString() + " AND InvoiceID = " + pInvID.ToString() +
                " AND IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND IsAllocated = " + DatabaseHandler.SQLBoolean(true));
        }

        /// <summary>
        ///		Update the payments allocation to the correct invoice date for export
        /// </summary>
        /// <param name="pTransactionID"></param>
        /// <param name="pInvID"></param>
        /// <param name="pNewInvDate"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateInvoicePayment(int pTransactionID, int pInvID, DateTime pNewInvDate)
        {
            // Only allocation rows not yet exported are changed, so exported allocations keep
            // their original date. Returns true when at least one row was moved.
            string dbComm = "UPDATE SxInvoiceTransaction SET DateCreated =@Date WHERE Pastel_ExportID IS NULL AND TransactionID = " + pTransactionID.ToString() + " AND InvoiceID = " + pInvID.ToString() +
                " AND IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND IsAllocated = " + DatabaseHandler.SQLBoolean(true);

            List<DBParam> parms = new List<DBParam>() {
            new DBParam() {
                        Name = "@Date",
                        DBType =  DbType.DateTime,
                        Value = pNewInvDate
                }
            };

            // Parameters are attached after the command is created and its timeout set.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(dbComm);
                DB.SetCommandTimeout(0); // This can take a long time on a low spec machine
                foreach (DBParam item in parms)
                {
                    DB.AddParameter(item.Name, item.DBType, item.Value);
                }
                return (await DB.ExecuteNonQuery() > 0);
            }
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<ResponseStruct> InvoiceAllDebtors(int pActiveUserID)
        {
            // Starts as success. The first debtor that cannot be invoiced ends the run and turns
            // the response into a failure.
            ResponseStruct response = new ResponseStruct() { ID = -1, Result = true, MessageText = string.Empty, CaptionText = string.Empty };

            //Cannot continue if cannot get list
            List<DebtorAgeing> debtorsList = new List<DebtorAgeing>();
            // A null list from the ageing report skips the run and returns success.
            debtorsList = SdhDebtor.GetDebtorAgeingDebtors();

            if (debtorsList != null)
            {
                // Sorting by name gives a fixed alphabetical order, which the failure message
                // relies on when it tells the user where the run resumes.
                debtorsList.Sort(delegate (DebtorAgeing a, DebtorAgeing b) { return a.DebtorName.CompareTo(b.DebtorName); });
                foreach (DebtorAgeing item in debtorsList)
                {
                    // Only debtors with an account are invoiced. Contact-only debtors are skipped.
                    if (item.AccountID > 0)
                    {
                        // The debtor's transactions are loaded as at the current date.
                        SdhDebtorModel debtModel = await SdhDebtor.Load(item.AccountID, Methods.GetCurrentDate());
                        SdhInvoiceModel tempInvoice = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                        List<int> tranIDs = new List<int>();
                        if (debtModel.DebtorTransactions != null)
                        {
                            for (int i = 0; i < debtModel.DebtorTransactions.Count; i++)
                            {
                                DebtorTrans tempTran = debtModel.DebtorTransactions[i];
                                // Transactions with no invoice and no expense type are collected.
                                // The invoice header fields are set inside this loop, so a debtor
                                // with no such transaction keeps a bare model.
                                if (tempTran.mInvoiceID <= 0)
                                {
                                    if (tempTran.mExpenseTypeID <= 0)
                                    {
                                        tranIDs.Add(tempTran.mTransactionID);
                                        tempInvoice.AccountID = (int)item.AccountID;
                                        tempInvoice.ReservationID = -1;
                                        // A debtor without a contact gets -1, which the save
                                        // writes through SQLSetIdStr like the other IDs.
                                        tempInvoice.ContactID = (item.ContactID > 0 ? (int)item.ContactID : -1);
                                        tempInvoice.VenueID = SdlCache.ActiveVenue.VenueID;
                                        tempInvoice.Comments = item.DebtorName;
                                    }
                                }
                            }
                            if (tranIDs.Count > 0)
                            {
                                // AddTransactions reloads the IDs and drops any that already have
                                // an active link, so a transaction linked since the ageing list
                                // was built is not invoiced twice.
                                AddTransactions(ref tempInvoice, tranIDs);
                            }
                            if (tempInvoice.Transactions != null && tempInvoice.Transactions.Count > 0)
                            {
                                // The issue date is set to now only when at least one transaction
                                // was added.
                                tempInvoice.IssueDate = Methods.GetCurrentDate();
                            }
                            string message = string.Empty;
                            // SaveInvoice is called without a handler, so each debtor's invoice is
                            // saved on its own connection, and a later failure does not undo
                            // debtors already invoiced. The comment is the debtor name rather than
                            // "Sale : ", which matters for the device checks in SaveInvoice.
                            tempInvoice = SaveInvoice(tempInvoice, pActiveUserID, out message);
                            if (!string.IsNullOrEmpty(message))
                            {
                                // Any non-empty message, including a validation message, stops the
                                // run at this debtor.
                                response.Result = false;
                                response.MessageText = item.DebtorName.ToString() + " could not be invoiced due to the following reason(s):\n" + message +
                                    "\n Please correct the above issue(s) and retry the process. \n The system will resume invoicing from " + item.DebtorName.ToString() + " onward, continuing in alphabetical order.";
                                return response;
                            }
                            else
                            {
                                string msg = "User invoiced debtor: " + item.DebtorName.ToString();
                                // Success is logged against the new invoice without a handler, on
                                // a connection of its own.
                                await SdlActivityLog.AddActivity(msg, ActivityCategory.Invoices, tempInvoice.InvoiceID, pActiveUserID);
                            }
                        }
                    }
                }
            }
            return response;
        }

        #region UpdateInvoice

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pModel"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateInvoice(SdhInvoiceModel pModel)
        {
            try
            {
                if (pModel.InvoiceID > 0)
                {
                    // Writes only the reservation, contact, account, comment, issue and cancel
                    // fields, group pax, the ESD printed flag and the verification code. Buyer and
                    // other ESD fields are left as stored. A non-positive InvoiceID writes nothing
                    // and returns false.
                    string dbComm = "UPDATE SdInvoices SET " +
                            "ReservationID=" + DBUtils.SQLSetIdStr(pModel.ReservationID) + "," +
                            "ContactID=" + DBUtils.SQLSetIdStr(pModel.ContactID) + "," +
                            "AccountID=" + DBUtils.SQLSetIdStr(pModel.AccountID) + "," +
                            "Comments=" + DBUtils.SQLString(pModel.Comments) + "," +
                            "IssueDate=@IssueDate," +
                            "IsCancelled=" + DatabaseHandler.SQLBoolean(pModel.IsCancelled) + "," +
                            "CancelDate=@CancelDate," +
                            "CancelReason=" + DBUtils.SQLString(pModel.CancelReason) + "," +
                            "Cancel_UserID=" + DBUtils.SQLSetIdStr(pModel.CancelByUserID) + "," +
                            "UseGroupPax=" + DatabaseHandler.SQLBoolean(pModel.UseGroupPax) + "," +
                            "ESD_Printed=" + DatabaseHandler.SQLBoolean(pModel.ESDPrinted) + "," +
                            "ESDVerificationCode=" + DBUtils.SQLString(pModel.ESDVerificationCode) +
                            " WHERE InvoiceID=" + pModel.InvoiceID.ToString();
                    // The two dates go in as parameters on a handler of its own.
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(dbComm);
                        DB.AddParameter("@IssueDate", DbType.DateTime, pModel.IssueDate, ParameterDirection.Input);
                        DB.AddParameter("@CancelDate", DbType.DateTime, pModel.CancelDate, ParameterDirection.Input);
                        return (await DB.ExecuteNonQuery() > 0);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving invoices", ex);
            }
            return false;
        }

        #endregion UpdateInvoice

        #region ConfInvoiceTraInfo

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pInvID"></param>
        /// <returns></returns>
        private static bool getTransactions(ref SdhInvoiceModel pModel, int pInvID)
        {
            // Only an ID of exactly 0 is refused, with Transactions set to null. Negative IDs
            // reach the query and match nothing.
            if (pInvID == 0)
            {
                pModel.Transactions = null;
                return false;
            }
            try
            {
                // A transaction belongs to the invoice when it has a link row for this invoice
                // that is not an allocation, or when it comes from a POS tab, in which case
                // allocated links also count.
                string SQLString = " WHERE EXISTS ( SELECT 1 FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.InvoiceID = " + pInvID.ToString() +
                        " AND (SxInvoiceTransaction.IsAllocated =" + DatabaseHandler.SQLBoolean(false) + " OR SdTransactions.PosTabID IS NOT NULL))";

                // Lines come back grouped by reservation and account, with products, levies,
                // payments and expenses each in descending ID order, and effective date last.
                string filter = "ORDER BY SdTransactions.ReservationID,SdTransactions.AccountID,SdTransactions.ProductID DESC,SdTransactions.LevyID DESC," +
                                "SdTransactions.PaymentTypeID DESC,SdTransactions.ExpenseTypeID DESC,SdTransactions.DateEffective";

                // The load blocks on .Result, which keeps this helper synchronous for the ref
                // parameter.
                pModel.Transactions = SdhTransaction.LoadTransactions(SQLString, filter).Result;

                // A null or empty result becomes an empty list, so the method returns true for any
                // non-zero ID.
                if (null == pModel.Transactions || pModel.Transactions.Count <= 0)
                {
                    pModel.Transactions = new List<SdhTransactionModel>();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the invoice transactions", ex);
            }

            return (pModel.Transactions != null);
        }

        private static bool getCreditNotes(ref SdhInvoiceModel pModel, int pInvID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // An ID of 0 or an empty result leaves CreditNotes null rather than an empty list. The
            // return value reports whether any credit note was found.
            if (pInvID == 0)
            {
                pModel.CreditNotes = null;
                return false;
            }
            try
            {
                // Loaded with the optional handler and transaction, blocking on .Result.
                pModel.CreditNotes = SdhCreditNote.Load(pInvID, DB, pDBTran).Result;
                if (pModel.CreditNotes.Count <= 0)
                {
                    pModel.CreditNotes = null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the invoice credit notes", ex);
            }
            return (pModel.CreditNotes != null);
        }
        #endregion

        #region AddTransaction

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pTranID"></param>
        /// <returns></returns>
        public static bool AddTransaction(ref SdhInvoiceModel pModel, int pTranID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // A transaction already on an invoice is not added, and false is returned. Otherwise
            // it is loaded and appended, and the result is true.
            if (isOnInvoice(pTranID, DB, pDBTran).Result)
            {
                return false;
            }
            return AddTransaction(ref pModel, SdhTransaction.Load(pTranID, DB, pDBTran).Result);
        }

        /// <summary>
        /// Adds multiple Transactions
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pTranIDs"></param>
        /// <returns>If saved </returns>
        public static bool AddTransactions(ref SdhInvoiceModel pModel, List<int> pTranIDs)
        {
            // pTranIDs must hold at least one ID, since an empty list would produce an empty IN
            // clause. Transactions with any non-cancelled link to an invoice are left out, and IDs
            // that match nothing are silently dropped.
            List<SdhTransactionModel> TRANS = SdhTransaction.LoadTransactions("WHERE SdTransactions.TransactionID IN (" +
                string.Join(", ", pTranIDs.Select(x => x.ToString()).ToArray()) +
                ") AND TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")").Result;
            // The list overload appends whatever was loaded and returns true even when the load
            // returned nothing.
            return AddTransactions(ref pModel, TRANS);
        }

        /// <summary>
        /// Used before save to check the amounts in the list of transactions.
        /// </summary>
        /// <param name="pTranIDs"></param>
        /// <returns></returns>
        public static List<SdhTransactionModel> GetTransactionList(List<int> pTranIDs)
        {
            // Same filter as AddTransactions, returning the list without touching any model.
            return SdhTransaction.LoadTransactions("WHERE SdTransactions.TransactionID IN (" +
               string.Join(", ", pTranIDs.Select(x => x.ToString()).ToArray()) +
               ") AND TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")").Result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pTran"></param>
        /// <returns></returns>
        public static bool AddTransaction(ref SdhInvoiceModel pModel, SdhTransactionModel pTran)
        {
            // Wraps the single transaction in a list. A null transaction is appended as a null
            // element.
            return AddTransactions(ref pModel, new List<SdhTransactionModel>() { pTran });
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pTrans"></param>
        /// <returns></returns>
        public static bool AddTransactions(ref SdhInvoiceModel pModel, List<SdhTransactionModel> pTrans)
        {
            // Appends to the model's existing list in place rather than copying it, so any other
            // reference to that list sees the new lines. Duplicates are not checked. Returns true
            // in every case, including when nothing was added.
            List<SdhTransactionModel> tranList = new List<SdhTransactionModel>();
            if (pModel.Transactions == null)
            {
                tranList = new List<SdhTransactionModel>();
            }
            else
            {
                tranList = pModel.Transactions;
            }
            if (tranList == null)
            {
                tranList = new List<SdhTransactionModel>();
            }

            if ((pTrans != null) && (pTrans.Count > 0))
            {
                tranList.AddRange(pTrans);
            }
            // Assigning back makes a previously null list visible on the model.
            pModel.Transactions = tranList;
            return true;
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pTranID"></param>
		/// <returns></returns>
		private static async Task<bool> isOnInvoice(int pTranID, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			// Delegates to the list check with a single ID.
			return await isAnyOnInvoice(new List<int>() { pTranID }, DB, pDBTran);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pTranIDs"></param>
		/// <returns></returns>
		private static async Task<bool> isAnyOnInvoice(List<int> pTranIDs, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			// True when any of the IDs already sits on an invoice, as judged by SdhTransaction.
			return await SdhTransaction.IsAnyOnInvoice(pTranIDs, DB, pDBTran);
		}

        #endregion AddTransaction

        #region SaveSxTableInfo

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pModel"></param>
        /// <returns></returns>
        private static async Task<SdhInvoiceModel> saveSXTableInfo(SdhInvoiceModel pModel, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Writes one SxInvoiceTransaction link for each qualifying transaction of a newly
            // saved invoice, then replaces Transactions with the lines actually linked. A null
            // list returns the model unchanged.
            if (pModel.Transactions == null)
            {
                return pModel;
            }
            bool doDispose = (DB == null);
            try
            {
                // Conference status is looked up only for invoices with a reservation, and it
                // relaxes the contact check below.
                bool isConf = (pModel.ReservationID > 0);
                if (isConf)
                {
                    isConf = await SdhReservation.IsConferenceReservation(pModel.ReservationID, DB, pDBTran);
                }
                List<SdhTransactionModel> newTrans = new List<SdhTransactionModel>();
                foreach (SdhTransactionModel T in pModel.Transactions)
                {
                    // Every transaction must already be saved. An unsaved one throws before any
                    // more links are written, and the links already inserted stay in place unless
                    // the caller's transaction is rolled back.
                    if (T.TransactionID <= 0)
                    {
                        throw new Exception("Error updating Invoice Link : TransactionID was -1 for invoice ID " + pModel.InvoiceID.ToString());
                    }
                    // Credit note sales and write-offs never get a link row.
                    if ((T.ExpenseTypeID == 24) || (T.ExpenseTypeID == 14))
                    {
                        continue;
                    }
                    // Outside conference reservations, a line whose contact differs from the
                    // invoice's contact is skipped unless it is expense type 2. Conference
                    // invoices keep lines of any contact.
                    if (!isConf && !((T.ExpenseTypeID > 0) && (T.ExpenseTypeID == 2)))
                    {
                        if ((pModel.ContactID > 0) && (T.ContactID != pModel.ContactID))
                        {
                            continue;
                        }
                    }
                    // When the invoice has an account, a line booked to a different account is
                    // skipped.
                    if ((pModel.AccountID > 0) && (T.AccountID != pModel.AccountID) && (T.AccountID != pModel.AccountID))
                    {
                        continue;
                    }
                    // Each link takes its own ID from the SxInvoiceTransaction sequence before the
                    // insert.
                    int linkID = await SdlSequence.GetNextValue("SxInvoiceTransaction");
                    string dbComm = "INSERT INTO SxInvoiceTransaction (LinkID,InvoiceID,TransactionID,Amount,IsPayment,IsAllocated,IsCancelled,DateCreated) VALUES " +
                            "(@LinkID,@InvoiceID,@TransactionID,@Amount,@IsPayment,@IsAllocated,@IsCancelled,@DateCreated)";
                    if (doDispose)
                    {
                        DB = DatabaseHandler.GetDatabaseHandler();
                    }
                    DB.CreateCommand(dbComm, pDBTran);
                    DB.AddParameter("@LinkID", DbType.Int32, linkID, ParameterDirection.Input);
                    DB.AddParameter("@InvoiceID", DbType.Int32, pModel.InvoiceID, ParameterDirection.Input);
                    DB.AddParameter("@TransactionID", DbType.Int32, T.TransactionID, ParameterDirection.Input);
                    // The link records the transaction's full amount at the time of invoicing.
                    DB.AddParameter("@Amount", DbType.Decimal, T.Amount, ParameterDirection.Input);
                    // Payments and expenses are flagged as payments, and charges are not. New
                    // links are always unallocated and active.
                    if ((T.PaymentTypeID > 0) || (T.ExpenseTypeID > 0))
                    {
                        DB.AddParameter("@IsPayment", DbType.Boolean, true, ParameterDirection.Input);
                    }
                    else
                    {
                        DB.AddParameter("@IsPayment", DbType.Boolean, false, ParameterDirection.Input);
                    }
                    DB.AddParameter("@IsAllocated", DbType.Boolean, false, ParameterDirection.Input);
                    DB.AddParameter("@IsCancelled", DbType.Boolean, false, ParameterDirection.Input);
                    DB.AddParameter("@DateCreated", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    // Only a line whose insert affected exactly one row is kept in the returned
                    // list.
                    if (await DB.ExecuteNonQuery() == 1)
                    {
                        newTrans.Add(T);
                    }
                }
                // Lines skipped above drop out of the model, so callers after the save see only
                // linked transactions.
                pModel.Transactions = newTrans;
            }
            catch (Exception ex)
            {
                throw new Exception("Error updating Invoice Link" + pModel.InvoiceID.ToString(), ex);
            }
			finally
			{
				if (doDispose)
				{
					DB?.Dispose();
				}
			}
			return pModel;
        }

        #endregion SaveSxTableInfo

        #region GetInvAmt

        /// <summary>
		/// 
		/// </summary>
		/// <param name="pInvID"></param>
		/// <param name="pIsCreditNote"></param>
		/// <returns></returns>
        public static InvoiceAmount GetInvoiceAmountStruct(int pInvID, bool pIsCreditNote)
        {
            // Packs GetInvoiceAmount's total, tax and tax ID into one struct, rethrowing any error
            // wrapped.
            InvoiceAmount invAmt = new InvoiceAmount();
            try
            {
                decimal total, totalTax;
                int taxID;
                total = GetInvoiceAmount(pInvID, pIsCreditNote, out totalTax, out taxID);
                invAmt.Amount = total;
                invAmt.TaxAmount = totalTax;
                invAmt.TaxID = taxID;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Invoice Amount", ex);
            }
            return invAmt;
        }

        /// <summary>
		/// 
		/// </summary>
		/// <param name="pInvID"></param>
		/// <param name="pIsCreditNote"></param>
		/// <returns></returns>
        public static decimal GetInvoiceAmount(int pInvID, bool pIsCreditNote, out decimal pTaxAmount, out int pTaxID)
        {
            // pTaxID starts at -1 and is returned as -1 when the invoice has no active links.
            decimal total = decimal.Zero;
            pTaxAmount = decimal.Zero;
            pTaxID = -1;
            try
            {
                // For a credit note, the link amount is summed instead of the transaction amount.
                // Payments and the expense types CreditNote, WriteOff, 17, 18, 19 and 6 are
                // excluded, leaving charges and the remaining expenses. Only non-cancelled links
                // count.
                string dbComm = "SELECT " + (pIsCreditNote ? "SxInvoiceTransaction.Amount" : "SdTransactions.Amount") + ",SdTransactions.Tax1,SdTransactions.Tax1_TaxID FROM SdTransactions WITH (NOLOCK) " +
                        "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID " +
                        "WHERE SxInvoiceTransaction.InvoiceID=" + pInvID.ToString() + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false);
                if (pIsCreditNote)
                {
                    dbComm += " AND SdTransactions.PaymentTypeID IS NULL AND (SdTransactions.ExpenseTypeID IS NULL OR " +
                        "(SdTransactions.ExpenseTypeID<>" + ((int)ExpenseTypes.CreditNote).ToString() +
                        " AND SdTransactions.ExpenseTypeID<>" + ((int)ExpenseTypes.WriteOff).ToString() +
                        " AND SdTransactions.ExpenseTypeID<>17" +
                        " AND SdTransactions.ExpenseTypeID<>18" +
                        " AND SdTransactions.ExpenseTypeID<>19" +
                        " AND SdTransactions.ExpenseTypeID<>6))";
                }
                bool singleTaxRate = false;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(dbComm);
                    // The reader is taken synchronously through .Result, keeping this method
                    // synchronous for its out parameters.
                    using (DbDataReader SQLdta = DB.ExecuteReader().Result)
                    {
                        while (SQLdta.Read())
                        {
                            // GetDecimal has no null guard, so amount and Tax1 must be non-null in
                            // every matched row.
                            total += SQLdta.GetDecimal(0);
                            pTaxAmount += SQLdta.GetDecimal(1);
                            // When a row's tax ID differs from the previous row's, singleTaxRate
                            // is set, and the default tax ID replaces the last one at the end.
                            // Example: tax IDs 3, 3, 5 set the flag on the third row and return
                            // the default, while 3, 3, 3 return 3.
                            if ((pTaxID > 0) && (pTaxID != DB.SQLGetId(SQLdta, 2).Result))
                            {
                                singleTaxRate = true;
                            }
                            pTaxID = DB.SQLGetId(SQLdta, 2).Result;
                        }
                    }
                }
                if (singleTaxRate)
                {
                    pTaxID = SdhTaxes.GetDefaultTaxID();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Invoice Amount", ex);
            }
            return total;
        }

		#endregion GetInvAmt

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pResID"></param>
		/// <returns></returns>
		public static async Task<bool> IsReservationFullyInvoiced(int pResID, int pAccountID = -1, int pContactID = -1)
		{
			// Looks for any uncancelled transaction on the reservation, narrowed to the account or
			// else the contact when given, whose active link amounts do not add up to its own
			// amount. Finding none means fully invoiced.
			string where = string.Format(" WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID={0}", pResID);
			if (pAccountID > 0)
			{
				where += string.Format(" AND SdTransactions.AccountID={0}", pAccountID);
			}
			else if (pContactID > 0)
			{
				where += string.Format(" AND SdTransactions.ContactID={0}", pContactID);
			}
            where += " AND (ISNULL((SELECT SUM(X.Amount) FROM SXInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=SdTransactions.TransactionID AND X.IsCancelled="+DatabaseHandler.SQLBoolean(false)+"),0) <> SdTransactions.Amount)";
			// Example: a 100.00 charge linked for 60.00 compares 60.00 with 100.00 and makes the
			// result false, while one linked for 100.00 passes. An unlinked charge compares 0 with
			// its amount, so only a zero-amount line counts as invoiced without a link.
			return !(await DBUtils.Exists("SdTransactions", where));
		}

        public static async Task<bool> IsAllTransactionsInvoiced(int pResID, int pAccID, int pContactID)
        {
            // A non-positive reservation ID returns false without a query.
            if (pResID <= 0)
            {
                return false;
            }
            string SQLString = " WHERE SdTransactions.ReservationID=" + pResID.ToString() + " AND SdTransactions.Cancel_TransactionID IS NULL";
            if (pAccID > 0)
            {
                SQLString += " AND SdTransactions.AccountID=" + pAccID.ToString();
            }
            // Expense types 2 and 6 are ignored and never make the result false. Every other
            // uncancelled line on the reservation, narrowed to the account when given, must have
            // an active link.
            SQLString += " AND (ExpenseTypeID IS NULL OR (ExpenseTypeID IS NOT NULL AND (" +
                "(ExpenseTypeID<>2) AND (ExpenseTypeID<>6))))";

            SQLString += " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";

            // True when no qualifying transaction lacks an active link row.
            return !(await DBUtils.Exists("SdTransactions", SQLString));
        }

		/// <summary>
		/// Same test as IsAllTransactionsInvoiced, except that without an account ID the search is
		/// narrowed to the contact when one is given.
		/// </summary>
		public static async Task<bool> IsAllTransactionsInvoicedBundleInvoiceCheck(int pResID, int pAccID, int pContactID)
		{
			if (pResID <= 0)
			{
				return false;
			}
			string SQLString = " WHERE SdTransactions.ReservationID=" + pResID.ToString() + " AND SdTransactions.Cancel_TransactionID IS NULL";
			if (pAccID > 0)
			{
				SQLString += " AND SdTransactions.AccountID=" + pAccID.ToString();
			}
			else if (pContactID > 0)
			{
				SQLString += " AND SdTransactions.ContactID=" + pContactID.ToString();
			}
			SQLString += " AND (ExpenseTypeID IS NULL OR (ExpenseTypeID IS NOT NULL AND (" +
				"(ExpenseTypeID<>2) AND (ExpenseTypeID<>6))))";
			SQLString += " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";

			return !(await DBUtils.Exists("SdTransactions", SQLString));
		}

		public static async Task<bool> IsAllConfTransactionsInvoiced(int pConfResID)
        {
            if (pConfResID <= 0)
            {
                return false;
            }
            // Applies the same rule to every uncancelled transaction of the conference
            // reservation.
            string SQLString = " WHERE SdTransactions.Conf_ReservationID=" + pConfResID.ToString() + " AND SdTransactions.Cancel_TransactionID IS NULL";
            SQLString += " AND (ExpenseTypeID IS NULL OR (ExpenseTypeID IS NOT NULL AND (" +
                "(ExpenseTypeID<>2) AND (ExpenseTypeID<>6))))";

            SQLString += " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";

            return !(await DBUtils.Exists("SdTransactions", SQLString));
        }

        public static async Task<List<SdhTransactionModel>> ReAllocateTransactions(SdhInvoiceModel pInvoice, int pActiveUserID)
        {
            // Moves each invoice transaction onto the invoice's reservation, account and contact
            // through SdhTransaction updates, replacing the list entry with the returned model.
            // The three checks run in that order, each on the already-updated entry.
            if (pInvoice.Transactions != null)
            {
                for (int i = 0; i < pInvoice.Transactions.Count; i++)
                {
                    if (pInvoice.Transactions[i].ReservationID != pInvoice.ReservationID)
                    {
                        SdhTransactionModel tmpTran = pInvoice.Transactions[i];
                        int ConID;
                        // When the invoice has no contact, the reservation's contact is looked up
                        // and used.
                        if (pInvoice.ContactID <= 0)
                        {
                            ConID = await SdhReservation.GetContactID(pInvoice.ReservationID);
                        }
                        else
                        {
                            ConID = pInvoice.ContactID;
                        }
                        tmpTran = await SdhTransaction.UpdateReservationID(tmpTran, pInvoice.ReservationID, ConID, pActiveUserID);
                        pInvoice.Transactions[i] = tmpTran;
                    }
                    if (pInvoice.Transactions[i].AccountID != pInvoice.AccountID)
                    {
                        SdhTransactionModel tmpTran = pInvoice.Transactions[i];
                        // The account change is written with the active user through
                        // SdhTransaction.
                        tmpTran = await SdhTransaction.UpdateAccountID(tmpTran, pInvoice.AccountID, pActiveUserID);
                        pInvoice.Transactions[i] = tmpTran;
                    }
                    // A differing contact is also handled by UpdateReservationID, which is given
                    // the invoice's reservation together with the resolved contact.
                    if (pInvoice.Transactions[i].ContactID != pInvoice.ContactID)
                    {
                        SdhTransactionModel tmpTran = pInvoice.Transactions[i];
                        int ConID;
                        if (pInvoice.ContactID <= 0)
                        {
                            ConID = await SdhReservation.GetContactID(pInvoice.ReservationID);
                        }
                        else
                        {
                            ConID = pInvoice.ContactID;
                        }
                        tmpTran = await SdhTransaction.UpdateReservationID(tmpTran, pInvoice.ReservationID, ConID, pActiveUserID);
                        pInvoice.Transactions[i] = tmpTran;
                    }
                }
            }
            // The same list object held by the invoice is returned, now holding the updated
            // entries.
            return pInvoice.Transactions;
        }

		#region VoidInvoice
		/// <summary>
		/// 
		/// </summary>
		/// <param name="pModel"></param>
		/// <param name="invoiceID"></param>
		/// <param name="reason"></param>
		/// <returns></returns>
		public static bool VoidInvoice(ref SdhInvoiceModel pModel, int invoiceID, string reason, int pActiveUserID, bool pCancelPosTrans = true)
		{
			// cancelled reports whether any link rows were cancelled, not whether the invoice row
			// changed. An invoice row updated with no link rows still returns false.
			bool cancelled = false;
			try
			{
				// The cancel date is the current time, and the reason and user are written into
				// the row.
				string dbComm = "UPDATE SdInvoices SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + ",CancelDate=@CancelDate,CancelReason=" + DBUtils.SQLString(reason) + ",Cancel_UserID=" + DBUtils.SQLSetIdStr(pActiveUserID) + " WHERE InvoiceID=" + invoiceID.ToString();
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(dbComm);
					DB.AddParameter("@CancelDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
					// The link, transaction and write-off steps run only when the invoice row was
					// found and updated. They all use this one handler with no database
					// transaction, so a failure part way leaves earlier steps in place.
					if (DB.ExecuteNonQuery().Result > 0)
					{
						dbComm = "UPDATE SxInvoiceTransaction SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + " WHERE InvoiceID=" + invoiceID.ToString();
						DB.CreateCommand(dbComm);
						cancelled = DB.ExecuteNonQuery().Result > 0;
						// POS-style invoices, those with no reservation and no account, also
						// cancel every transaction on the model when pCancelPosTrans is set.
						// Reservation and account invoices keep their transactions.
						if (pCancelPosTrans && pModel.ReservationID <= 0 && pModel.AccountID <= 0 && pModel.Transactions != null)
						{
							for (int i = 0; i < pModel.Transactions.Count; i++)
							{
								SdhTransaction.CancelTransaction(pModel.Transactions[i], reason, pActiveUserID, true, DB).Wait();
							}
						}
						// Write-offs against the invoice are reversed last.
						reverseInvoiceWriteOffs(invoiceID, pActiveUserID, DB).Wait();
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not cancel Invoice", ex);
			}
			return cancelled;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pInvoiceID"></param>
        /// <returns></returns>
        private static async Task reverseInvoiceWriteOffs(int pInvoiceID, int pActiveUserID, IDatabase DB)
        {
            try
            {
                // Cancels each write-off transaction still active against the invoice. The IDs are
                // read, and each transaction loaded, on the same handler.
                string dbComm = "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE ExpenseTypeID = " + ((int)ExpenseTypes.WriteOff).ToString() + " AND Cancel_TransactionID IS NULL AND WriteOff_InvoiceID =" + pInvoiceID.ToString();
                DB.CreateCommand(dbComm);

                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        SdhTransactionModel Tran = await SdhTransaction.Load(await DB.SQLGetId(SQLdta, 0), DB);
                        if(Tran != null)
                        {
                            // Each reversal is recorded with the fixed reason "Cancel Invoice".
                            await SdhTransaction.CancelTransaction(Tran, "Cancel Invoice", pActiveUserID, -1, DB);
                        }
                    }
                    return;
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not reverse write offs on invoice", ex);
            }
        }
		#endregion VoidInvoice

		public static async Task<int> CommissionInvoiced(int pOtherAccID, int pRateNameID, int pReservationID)
        {
            // Returns -1 when commission is not deducted for this account and rate. Otherwise
            // returns the ID of an invoice on the reservation with an active link to an
            // uncancelled transaction of expense type 21, 2 or 6, or -1 when there is none.
            if (!await SdhAccountRates.GetCommDeducted(pOtherAccID, pRateNameID))
            {
                return -1;
            }
            try
            {
                string dbComm = "  SELECT top 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) " +
                        "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID " +
                        "WHERE SxInvoiceTransaction.TransactionID in (select TransactionID from SdTransactions where Cancel_TransactionID is null AND (ExpenseTypeID=21 OR ExpenseTypeID=2 OR ExpenseTypeID=6)) " +
                        "AND SxInvoiceTransaction.InvoiceID in (select InvoiceID from SdInvoices where ReservationID=" + pReservationID.ToString() + ") AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(dbComm);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not check Invoice", ex);
            }
            return -1;
        }

        /// <summary>
        /// Detaches an invoice and its transactions from the reservation so that it stays with the debtors
        /// </summary>
        /// <param name="invoiceID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<bool> MoveInvoice(int invoiceID, int pActiveUserID)
        {
            bool moved = false;
            // The handler and its database transaction are opened here, and both are disposed in
            // finally.
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                // Sets both reservation columns of the invoice through SQLSetIdStr(-1), then
                // clears ReservationID and TransferedFrom_ReservationID on every transaction with
                // an active link.
                string dbComm = "UPDATE SdInvoices SET ReservationID=" + DBUtils.SQLSetIdStr(-1) + ",Conf_ReservationID=" + DBUtils.SQLSetIdStr(-1) + " WHERE InvoiceID=" + invoiceID.ToString();
                DB.CreateCommand(dbComm, dbTran);
                if (await DB.ExecuteNonQuery() > 0)
                {
                    dbComm = "UPDATE SdTransactions SET ReservationID=NULL, TransferedFrom_ReservationID=NULL WHERE SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.InvoiceID=" + invoiceID.ToString() +
                        " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";
                    DB.CreateCommand(dbComm, dbTran);
                    int rowsAffected = await DB.ExecuteNonQuery();
                    moved = rowsAffected > 0;
                }
                // Both updates must change rows for the work to commit. An invoice with no active
                // links rolls back the first update as well and returns false.
                if (moved)
                {
                    await SdlActivityLog.AddActivity("User moved invoice to debtors", ActivityCategory.Invoices, invoiceID, pActiveUserID, DB, dbTran);
                    dbTran.Commit();
                }
                else
                {
                    dbTran.Rollback();
                }
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the transaction still has a connection.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Could not move Invoice", ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return moved;
        }

        public static async Task CancelResInvoices(SdhInvoiceModel pModel, int resID, int pActiveUserID)
        {
            // Overload with the fixed reason "Invoice Cancelled".
            await CancelResInvoices(pModel, resID, "Invoice Cancelled", pActiveUserID);
        }

        public static async Task CancelResInvoices(SdhInvoiceModel pModel, int resID, string pCancelReason, int pActiveUserID)
        {
            try
            {
                // Voids each active invoice on the reservation that passes
                // allowedToCancelResInvoice. The same pModel is passed to VoidInvoice for every
                // invoice, so its reservation, account and transactions, not those of the invoice
                // being voided, decide whether POS transactions are cancelled.
                string dbComm = "SELECT InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND ReservationID=" + resID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(dbComm);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int invoiceID = await DB.SQLGetId(SQLdta, 0);
                            if (await allowedToCancelResInvoice(invoiceID, resID, pActiveUserID))
                            {
                                VoidInvoice(ref pModel, invoiceID, pCancelReason, pActiveUserID, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not cancel Invoice", ex);
            }
        }

        public static async Task CancelTransactionInvoices(int pTransID, string pCancelReason, int pActiveUserID)
        {
            try
            {
                // Collects the IDs first and closes the reader before voiding, so each invoice is
                // loaded and checked with its own model.
                string dbComm = "SELECT InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND TransactionID=" + pTransID.ToString();
                List<int> invoices = new List<int>();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(dbComm);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            invoices.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
                for (int i = 0; i < invoices.Count; i++)
                {
                    // Load brings transactions and credit notes, so VoidInvoice can cancel the
                    // invoice's own POS transactions.
                    SdhInvoiceModel inv = await Load(invoices[i]);
                    if (await allowedToCancelInvoice(invoices[i], pActiveUserID, inv))
                    {
                        VoidInvoice(ref inv, invoices[i], pCancelReason, pActiveUserID, true);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not cancel Invoice", ex);
            }
        }

        /// <summary>
        /// Checks stop at the first refusal: user permission 810, no active ESD, the venue setting,
        /// a reservation status of 2 or below, an invoice not already cancelled, no active credit
        /// note, no allocation already on a month end (AllowCancel), and no export ID.
        /// </summary>
        private static async Task<bool> allowedToCancelResInvoice(int pInvoiceID, int pResID, int pActiveUserID)
        {
            if (!await SdhUserSecurity.UserMayExecute(pActiveUserID, 810))
            {
                return false;
            }
            if (SdlCache.Interfaces.ESDActive)
            {
                return false;
            }
            if (!SdlCache.ActiveVenue.AllowInvoiceCancel)
            {
                return false;
            }
            if (await SdhReservation.GetReservationStatusID(pResID) > 2)
            {
                return false;
            }
            // Load also fetches transactions and credit notes, though only IsCancelled and
            // InvoiceID are read here.
            SdhInvoiceModel inv = await Load(pInvoiceID);
            if (inv.IsCancelled)
            {
                return false;
            }
            if (await DBUtils.Exists("SdTransactions", "WHERE Cancel_TransactionID IS NULL AND CreditNote_InvoiceID = " + inv.InvoiceID.ToString()))
            {
                return false;
            }
            if (!await AllowCancel(inv.InvoiceID))
            {
                return false;
            }
            if (await DBUtils.Exists("SdInvoices", "WHERE Pastel_ExportID IS NOT NULL AND InvoiceID=" + inv.InvoiceID.ToString()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same checks as allowedToCancelResInvoice without the reservation status, using the
        /// invoice model the caller already loaded.
        /// </summary>
        private static async Task<bool> allowedToCancelInvoice(int pInvoiceID, int pActiveUserID, SdhInvoiceModel pInvoice)
        {
            if (!await SdhUserSecurity.UserMayExecute(pActiveUserID, 810))
            {
                return false;
            }
            if (SdlCache.Interfaces.ESDActive)
            {
                return false;
            }
            if (!SdlCache.ActiveVenue.AllowInvoiceCancel)
            {
                return false;
            }
            if (pInvoice.IsCancelled)
            {
                return false;
            }
            if (await DBUtils.Exists("SdTransactions", "WHERE Cancel_TransactionID IS NULL AND CreditNote_InvoiceID = " + pInvoice.InvoiceID.ToString()))
            {
                return false;
            }
            if (!await AllowCancel(pInvoice.InvoiceID))
            {
                return false;
            }
            if (await DBUtils.Exists("SdInvoices", "WHERE Pastel_ExportID IS NOT NULL AND InvoiceID=" + pInvoice.InvoiceID.ToString()))
            {
                return false;
            }
            return true;
        }

        #region GetInvoicesOnResAccount
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public static async Task<int> CountGuestInvoicesOnReservation(int pResID)
        {
            // Guest invoices are counted by ContactID being set.
            return await countInvoicesOnReservation(pResID, false);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public static async Task<int> CountAccountInvoicesOnReservation(int pResID)
        {
            // Account invoices are counted by AccountID being set.
            return await countInvoicesOnReservation(pResID, true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        private static async Task<int> countInvoicesOnReservation(int pResID, bool pOnAccount)
        {
            // Counts active invoices on the reservation that have an account, or that have a
            // contact. An invoice with both is counted by both public methods.
            string whereClause = string.Empty;
            if (pOnAccount)
            {
                whereClause = " WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND ReservationID=" + pResID.ToString() + " AND AccountID IS NOT NULL";
            }
            else
            {
                whereClause = " WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND ReservationID=" + pResID.ToString() + " AND ContactID IS NOT NULL";
            }
            return await DBUtils.CountRows("SdInvoices", whereClause);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public static async Task<int> GetInvoiceIDOnReservation(int pResID, bool pOnAccount)
        {
            try
            {
                // Returns the first active invoice on the reservation that has an account, or for
                // the guest case one without an account. Returns -1 when nothing matches. The
                // choice among several matches is left to the database.
                string dbComm = "SELECT InvoiceID FROM SdInvoices WITH (NOLOCK)";
                if (pOnAccount)
                {
                    dbComm += " WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND ReservationID=" + pResID.ToString() + " AND AccountID IS NOT NULL";
                }
                else
                {
                    dbComm += " WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND ReservationID=" + pResID.ToString() + " AND AccountID IS NULL";
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(dbComm);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get invoice ID", ex);
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pGroupReservationFolio"></param>
        /// <param name="pConfResID"></param>
        /// <returns></returns>
        public static async Task<bool> IsResTransInvoiced(int pReservationID, int pGroupReservationFolio, int pConfResID)
        {
            // Overload with no date window, so any invoiced transaction counts.
            return await IsResTransInvoiced(pReservationID, pGroupReservationFolio, pConfResID, DateTime.MinValue, DateTime.MinValue);
        }

        /// <summary>
        ///		Used for payment in a group reservation, so that only those transactions on the current stay are considered and not previously invoiced transactions
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pGroupReservationFolio"></param>
        /// <param name="pConfResID"></param>
        /// <param name="pDateArrival"></param>
        /// <param name="pDateDeparture"></param>
        /// <returns></returns>
        public static async Task<bool> IsResTransInvoiced(int pReservationID, int pGroupReservationFolio, int pConfResID, DateTime pDateArrival, DateTime pDateDeparture)
        {
            List<SdhTransactionModel> T;
            // Conference and ordinary reservations load the reservation's own transactions. Group
            // folios load the whole group's.
            if (pConfResID > 0)
            {
                T = await SdhTransaction.GetResGroupTrans(pReservationID, false, false);
            }
            else if (pGroupReservationFolio > 0)
            {
                T = await SdhTransaction.GetResGroupTrans(pGroupReservationFolio, true, false);
            }
            else
            {
                T = await SdhTransaction.GetResGroupTrans(pReservationID, false, false);
            }
            if (null != T)
            {
                for (int i = 0; i < T.Count; i++)
                {
                    // A line counts when it is on this reservation, or when it started on this
                    // reservation and is an accommodation product.
                    if (T[i].ReservationID == pReservationID || (!SdhProduct.IsNonAccommodation(T[i].ProductID) && T[i].OriginalReservationID == pReservationID))
                    {
                        // SdhTransaction.IsInvoiced runs once per candidate line. With both dates
                        // set, only lines effective from arrival up to, but not including,
                        // departure count. The first hit returns true.
                        if (SdhTransaction.IsInvoiced(T[i].TransactionID))
                        {
                            // Only transactions on the given dates
                            if (pDateArrival == DateTime.MinValue || pDateDeparture == DateTime.MinValue)
                            {
                                return true;
                            }
                            else if (pDateArrival <= T[i].DateEffective && pDateDeparture > T[i].DateEffective)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        #region credit notes
        public static async Task<ResponseStruct> CreateCreditNoteOnInvoice(int pInvID, string pReason, int pActiveUserID)
        {
            try
            {
                ResponseStruct response = new ResponseStruct() { ID = pInvID, Result = true, MessageText = string.Empty, CaptionText = string.Empty };

                // Load also fetches transactions and credit notes, though only header fields are
                // used.
                SdhInvoiceModel pInv = await Load(pInvID);
                SdhTransactionModel tAdd = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Expenses);
                decimal totalInv = decimal.Zero;

                decimal invTax;
                int taxID;
                // The credit note negates the invoice's credit-note-eligible amount and tax from
                // GetInvoiceAmount. For example, an invoice of 1,150.00 with 150.00 tax yields a
                // line of -1,150.00 with -150.00 tax, using the single or default tax ID it
                // returns.
                totalInv = GetInvoiceAmount(pInv.InvoiceID, true, out invTax, out taxID);
                tAdd.VenueID = pInv.VenueID;
                // Expense type 24 is the type SaveInvoice refuses to invoice. CreditNote_InvoiceID
                // ties the line to this invoice.
                tAdd.ExpenseTypeID = 24;
                tAdd.Comments = "Credit Note (" + pInv.InvoiceID.ToString() + ")";
                tAdd.CreditNote_Reason = pReason;
                tAdd.Amount = totalInv * -1;
                tAdd.Tax1 = invTax * -1;
                tAdd.Tax1ID = taxID;
                tAdd.UserID = pActiveUserID;
                tAdd.AccountID = pInv.AccountID;
                tAdd.DateEffective = tAdd.DateCreated = Methods.GetCurrentDate();
                tAdd.CreditNote_InvoiceID = pInv.InvoiceID;

                tAdd.ReservationID = pInv.ReservationID;
                // The contact and conference reservation are copied only for invoices with no
                // account.
                if (tAdd.AccountID <= 0)
                {
                    tAdd.ConfResID = pInv.ConfResID;
                    tAdd.ContactID = pInv.ContactID;
                }

                // The transaction is saved first, and its new TransactionID is then allocated
                // against the invoice for the full negative amount. If the allocation fails, the
                // saved credit note stays in place without a link.
                if (!SdhTransaction.SaveReservationTransaction(ref tAdd, pActiveUserID))
                {
                    response.MessageText = "Error generating the Credit Note !";
                    response.Result = false;
                    return response;
                }

                if (!await SdhAccReceivable.SavePaymentAllocation(tAdd.TransactionID, pInv.InvoiceID, tAdd.Amount, Methods.GetCurrentDate()))
                {
                    response.Result = false;
                    response.MessageText = "Could not allocate payment !";
                    return response;
                }
                else
                {
                    response.Result = true;
                    response.MessageText = "The Credit Note was successfully processed !";
                    response.CaptionText = "Success";
                    if (response.Result)//log activity if no error
                    {
                        await SdlActivityLog.AddActivity("User generated Write Off", ActivityCategory.Invoices, pInv.InvoiceID, pActiveUserID);
                    }
                    return response;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not generate Credit Note", ex);
            }
        }
        #endregion credit notes

        /// <summary>
        ///		Remove non exported allocation records from Invoice
        /// </summary>
        /// <param name="pInvoiceID"></param>
        /// <returns></returns>
        public static async Task<ResponseStruct> RemoveAllocationOnInvoice(int pInvoiceID)
        {
            try
            {
                // Refuses when any active allocation on the invoice has a positive export ID.
                // Otherwise cancels every allocated link except those of write-off and credit note
                // transactions.
                ResponseStruct response = new ResponseStruct() { ID = pInvoiceID, Result = true, MessageText = string.Empty, CaptionText = string.Empty };

                //Check if exported
                if (await DBUtils.Exists("SxInvoiceTransaction",
                                                        " WHERE InvoiceID=" + pInvoiceID.ToString() +
                                                        " AND IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                                                        " AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) +
                                                        " AND Pastel_ExportID > 0"))
                {
                    response.MessageText = "The allocations for these invoices have already been closed for export and cannot be removed";
                    response.Result = false;
                    return response;
                }

                // SELECT @@ROWCOUNT at the end of the batch returns the number of links changed as
                // a one-cell table, which decides between the two messages. Zero means nothing was
                // removed, and the result is false.
                string SQLString = "UPDATE SxInvoiceTransaction SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + " WHERE InvoiceID=" + pInvoiceID.ToString() + " AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) +
                    " AND TransactionID IN (SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE ExpenseTypeID IS NULL OR ExpenseTypeID NOT IN (" + ((int)ExpenseTypes.WriteOff).ToString() + "," + ((int)ExpenseTypes.CreditNote).ToString() + ")) SELECT @@ROWCOUNT";

                DataSet dSet = await SdlCache.GetDataSet(SQLString);
                DataTable dtTemp = SdlCache.GetDataTable(dSet);
                // Each level of the table is checked before the cell is converted, so an empty
                // dataset falls to the failure message.
                if ((dtTemp != null) && (dtTemp.Rows != null) && (dtTemp.Rows.Count > 0) && (dtTemp.Rows[0] != null) && (dtTemp.Rows[0].ItemArray != null) && (dtTemp.Rows[0].ItemArray.Length != 0) &&
                    (Convert.ToInt32(dtTemp.Rows[0].ItemArray[0]) > 0))
                {
                    response.MessageText = "All allocations have been removed from invoice #" + pInvoiceID.ToString() + ".";
                    response.Result = true;
                }
                else
                {
                    response.MessageText = "No allocations have been removed from invoice #" + pInvoiceID.ToString() + ".";
                    response.Result = false;
                    return response;
                }

                return response;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not generate Credit Note", ex);
            }
        }

        /// <summary>
		/// 
		/// </summary>
		/// <param name="pInvoice"></param>
		/// <param name="pCheckShowAllocations"></param>
		public static async Task<List<AllocInvoiceTransDetail>> LoadTransInvoicesView(SdhInvoiceModel pInvoice, bool pCheckShowAllocations)
        {
            List<AllocInvoiceTransDetail> invoicesTrans = new List<AllocInvoiceTransDetail>();
            try
            {
                // A model with no transaction list gives an empty view in both modes.
                if (null != pInvoice.Transactions)
                {
                    // With pCheckShowAllocations, rows come from the invoice's active allocations
                    // and use the allocation's amount and date. Otherwise they come from the
                    // model's transactions with their own amount and effective date. In the first
                    // mode each transaction is reloaded by ID.
                    if (pCheckShowAllocations)
                    {
                        List<AllocDetail> invoicesList = new List<AllocDetail>();
                        invoicesList = await getAllocations(pInvoice.InvoiceID);

                        for (int i = 0; i < invoicesList.Count; i++)
                        {
                            SdhTransactionModel tran = await SdhTransaction.Load(invoicesList[i].TransactionID);
                            AllocInvoiceTransDetail invTrans = new AllocInvoiceTransDetail();

                            // Dates are formatted as day, full month name and two-digit year.
                            invTrans.DateCreated = Convert.ToDateTime(invoicesList[i].DateCreated).ToString("dd MMMM yy");
                            invTrans.Description = tran.Comments;
                            invTrans.ReservationID = tran.ReservationID.ToString();
                            invTrans.TransactionID = tran.TransactionID;
                            // Lines without an account show "Guest". Account names are looked up
                            // with one call per line.
                            if (tran.AccountID > 0)
                            {
                                invTrans.accountID = await GarletorAccount.GetName(tran.AccountID);
                            }
                            else
                            {
                                invTrans.accountID = "Guest";
                            }
                            invTrans.Amount = invoicesList[i].Amount;
                            invTrans.InvoiceID = tran.InvoiceID;
                            // Exactly one of Payment, Expense or Charge is set. A payment type
                            // wins over an expense type, and lines with neither are charges.
                            if (tran.PaymentTypeID > 0)
                            {
                                invTrans.Payment = true;
                            }
                            else if (tran.ExpenseTypeID > 0)
                            {
                                invTrans.Expense = true;
                            }
                            else
                            {
                                invTrans.Charge = true;
                            }
                            invoicesTrans.Add(invTrans);
                        }
                    }
                    else
                    {
                        foreach (SdhTransactionModel tran in pInvoice.Transactions)
                        {
                            AllocInvoiceTransDetail invTrans = new AllocInvoiceTransDetail();

                            invTrans.DateCreated = Convert.ToDateTime(tran.DateEffective).ToString("dd MMMM yy");
                            invTrans.Description = tran.Comments;
                            invTrans.ReservationID = tran.ReservationID.ToString();
                            invTrans.TransactionID = tran.TransactionID;
                            if (tran.AccountID > 0)
                            {
                                invTrans.accountID = await GarletorAccount.GetName(tran.AccountID);
                            }
                            else
                            {
                                invTrans.accountID = "Guest";
                            }
                            invTrans.Amount = tran.Amount;
                            invTrans.InvoiceID = tran.InvoiceID;
                            if (tran.PaymentTypeID > 0)
                            {
                                invTrans.Payment = true;
                            }
                            else if (tran.ExpenseTypeID > 0)
                            {
                                invTrans.Expense = true;
                            }
                            else
                            {
                                invTrans.Charge = true;
                            }
                            invoicesTrans.Add(invTrans);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return invoicesTrans;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pinvoiceID"></param>
        /// <returns></returns>
        public static async Task<List<AllocDetail>> getAllocations(int pinvoiceID)
        {
            List<AllocDetail> allocDetailList = new List<AllocDetail>();
            try
            {
                // Returns active allocated links, with each linked transaction's comment and
                // expense type fetched by subqueries. A missing comment comes back as an empty
                // string.
                string SQLString = "SELECT TransactionID, Amount, DateCreated, (SELECT ISNULL(Comments,'') FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.TransactionID = SxInvoiceTransaction.TransactionID), (SELECT ExpenseTypeID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.TransactionID = SxInvoiceTransaction.TransactionID)" +
                        " FROM SxInvoiceTransaction WITH (NOLOCK) WHERE InvoiceID =" + pinvoiceID.ToString() + " AND IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND IsAllocated =" + DatabaseHandler.SQLBoolean(true);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLString);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            allocDetailList.Add(new AllocDetail()
                            {
                                TransactionID = await DB.SQLGetId(SQLdta, 0),
                                Amount = await DB.SQLGetDecimal(SQLdta, 1),
                                DateCreated = await DB.SQLGetDateTime(SQLdta, 2),
                                Description = await DB.SQLGetString(SQLdta, 3),
                                ExpenseTypeID = await DB.SQLGetId(SQLdta, 4)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not find Allocations", ex);
            }
            return allocDetailList;
        }

        public static async Task<ResponseStruct> InvoiceTransViewDateChange(UpdateInvoiceTransactionDate pData)
        {
            ResponseStruct response = new ResponseStruct { ID = pData.Invoice.TransactionID, Result = true, MessageText = string.Empty, CaptionText = string.Empty };
            try
            {
                List<AllocInvoiceTransDetail> transDetail = new List<AllocInvoiceTransDetail>();
                AllocInvoiceTransDetail selected = pData.Invoice;
                // The list holds only the one selected line. An exported allocation sets
                // pDateNotChanged, and any other gets an UPDATE appended to the batch.
                transDetail.Add(selected);
                bool pDateNotChanged = false;
                string SQLString = "";
                for (int i = 0; i < transDetail.Count; i++)
                {
                    selected = transDetail[i];
                    if (await DBUtils.Exists("SxInvoiceTransaction",
                                                "WHERE Pastel_ExportID IS NOT NULL"
                                                + " AND TransactionID = " + selected.TransactionID.ToString()
                                                + " AND InvoiceID = " + pData.Invoice.InvoiceID.ToString()
                                                + " AND IsCancelled = " + DatabaseHandler.SQLBoolean(false)
                                                + " AND IsAllocated = " + DatabaseHandler.SQLBoolean(true)))
                    {
                        pDateNotChanged = true;
                    }
                    else
                    {
                        SQLString += " UPDATE SxInvoiceTransaction SET DateCreated=@Date WHERE Pastel_ExportID IS NULL"
                            + " AND TransactionID = " + selected.TransactionID.ToString()
                            + " AND InvoiceID = " + pData.Invoice.InvoiceID.ToString()
                            + " AND IsCancelled = " + DatabaseHandler.SQLBoolean(false)
                            + " AND IsAllocated = " + DatabaseHandler.SQLBoolean(true);
                    }
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLString);
                    // Every statement appended to the batch shares the single @Date parameter.
                    DB.AddParameter("@Date", DbType.DateTime, pData.Date, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // An exported allocation returns false with a message. Otherwise the result is
                    // true.
                    if (pDateNotChanged)
                    {
                        pDateNotChanged = true;
                        response.Result = false;
                        response.MessageText = "One or more dates may not be altered. The invoice has already been exported to your accounting system.";
                        return response;
                    }
                    response.Result = true;
                    return response;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Transaction  date could not be changed", ex);
            }
        }

        public static async Task<ResponseStruct> RemoveAllocationViewInvoiceTrans(SdhInvoiceModel pInvoice, int pActiveUserID)
        {
            ResponseStruct response = new ResponseStruct() { ID = pInvoice.InvoiceID, Result = true, MessageText = string.Empty, CaptionText = string.Empty };

            // Any active allocation with a positive export ID blocks the whole removal before
            // anything changes.
            if (await DBUtils.Exists("SxInvoiceTransaction", " WHERE InvoiceID=" + pInvoice.InvoiceID.ToString() + " AND IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND Pastel_ExportID > 0"))
            {
                response.MessageText = "One or more dates may not be altered. The invoice has already been exported to your accounting system.";
                response.Result = false;
                return response;
            }

            List<AllocDetail> invoicesTrans = new List<AllocDetail>();
            AllocDetail selected;
            // Each allocation is paired with its reloaded transaction to pick up the current
            // comment and expense type, while keeping the allocation's own amount.
            List<AllocDetail> tempList = await getAllocations(pInvoice.InvoiceID);
            for (int i = 0; i < tempList.Count; i++)
            {
                selected = tempList[i];
                SdhTransactionModel tran = await SdhTransaction.Load(selected.TransactionID);
                invoicesTrans.Add(new AllocDetail()
                {
                    Description = tran.Comments,
                    TransactionID = tran.TransactionID,
                    ExpenseTypeID = tran.ExpenseTypeID,
                    Amount = selected.Amount
                });
            }
            // The per-line month-end test runs only if some month end has a GL date at all.
            bool Exists = await DBUtils.Exists("SdlMonthEnds", " WHERE GLDateCreated IS NOT NULL");
            List<string> logMessage = new List<string>();
            for (int i = 0; i < invoicesTrans.Count; i++)
            {
                selected = invoicesTrans[i];
                // Write-offs, credit notes and lines already on a month end are skipped and
                // reported. All other lines are reversed one by one, so a later refusal still
                // leaves earlier reversals in place.
                if (selected.ExpenseTypeID == (int)SdlCache.ExpenseTypeEnum.WriteOff)
                {
                    logMessage.Add(selected.Description + " is a write-off");
                    continue;
                }
                if (selected.ExpenseTypeID == (int)SdlCache.ExpenseTypeEnum.CreditNote)
                {
                    logMessage.Add(selected.Description + " is a credit note");
                    continue;
                }
                if (Exists)
                {
                    if (await DBUtils.Exists("SdTransactions", " WHERE MonthEndID IS NOT NULL AND TransactionID=" + selected.TransactionID.ToString()))
                    {
                        logMessage.Add(selected.Description + " has been recorded on your Month-end finalized figures");
                        continue;
                    }
                }

                // The first failed reversal stops the loop. Reservation balances are refreshed
                // after each success.
                if (!await ReversePaymentAllocation(selected.TransactionID, pActiveUserID, pInvoice.InvoiceID))
                {
                    response.MessageText = "Could not correct allocation";
                    response.Result = false;
                    return response;
                }
                else
                {
                    if (pInvoice.ReservationID > 0)
                    {
                        SdhTransaction.UpdateBalances(pInvoice.ReservationID);
                    }
                }
            }
            if ((logMessage != null) && (logMessage.Count > 0))
            {
                string logText = "";
                for (int i = 0; i < logMessage.Count; i++)
                {
                    if (i > 0)
                    {
                        logText += "\n";
                    }
                    logText += logMessage[i];
                    // The message lists at most 21 skipped lines: after the entry at index 20 it
                    // appends "..." and stops.
                    if (i >= 20)
                    {
                        logText += "\n...";
                        break;
                    }
                }
                logText += "\n\nand can not be reversed.";
                response.MessageText = logText;
                response.Result = false;
                return response;
            }
            response.MessageText = "Allocations have been removed from invoice #" + pInvoice.InvoiceID.ToString() + " .";
            response.Result = true;
            return response;
        }

        public static async Task<bool> AllowCancel(int pInvoiceID)
        {
            bool allow = true;
            try
            {
                // Refuses cancellation when any active allocated link's transaction has a positive
                // MonthEndID. A row whose value is not positive does not block. The loop stops at
                // the first hit.
                string SQLString = "SELECT (SELECT trans.MonthEndID FROM SdTransactions as trans WITH (NOLOCK) WHERE trans.TransactionID=sx.TransactionID) FROM SxInvoiceTransaction as sx WHERE sx.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND sx.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND sx.InvoiceID=" + pInvoiceID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLString);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            if (await DB.SQLGetId(SQLdta, 0) > 0)
                            {
                                allow = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not check allocation !", ex);
            }
            return allow;
        }

        public static async Task<bool> ReversePaymentAllocation(int pTransactionID, int pActiveUserID, int pInvoiceID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool okay = false;
            // A non-positive transaction ID returns false without touching the database.
            if (pTransactionID <= 0)
            {
                return okay;
            }

            bool doDispose = (null == DB);
            try
            {
                // Cancels every link of the transaction, or only its link to pInvoiceID when one
                // is given.
                string dbComm = "UPDATE SxInvoiceTransaction SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + " WHERE TransactionID=" + pTransactionID.ToString();
                if (pInvoiceID > 0)
                {
                    dbComm += " AND InvoiceID=" + pInvoiceID.ToString();
                }
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                DB.CreateCommand(dbComm, pDBTran);
                int rowsAffected = await DB.ExecuteNonQuery();
                okay = rowsAffected > 0;
                if (okay)
                {
                    // If links were cancelled and the transaction is itself a credit note, the
                    // credit note transaction is cancelled too, on the same handler and
                    // transaction.
                    if (await DBUtils.Exists("SdTransactions", "WHERE ExpenseTypeID = " + ((int)ExpenseTypes.CreditNote).ToString() + " AND TransactionID=" + pTransactionID.ToString(), null, DB, pDBTran))
                    {
                        await SdhTransaction.CancelTransaction(await SdhTransaction.Load(pTransactionID, DB, pDBTran), "Allocation Reversed", pActiveUserID, -1, DB, pDBTran);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not correct allocation", ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return okay;
        }
        /// <summary>
		/// 
		/// </summary>
		/// <param name="pDate"></param>
		/// <returns></returns>
		public static async Task<bool> IsValidInvoiceDate(DateTime pDate)
        {
            try
            {
                // A date is valid when no accounting export was closed after it. Errors are logged
                // and rethrown wrapped.
                return !(await DBUtils.Exists("SdlAccountingExports", pDate, "WHERE DateClosed > @Date", "@Date"));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "", ex);
                throw new Exception("Could not validate invoice date", ex);
            }
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pReservationID"></param>
		/// <param name="pConfResID"></param>
		/// <param name="pArrivalDate"></param>
		/// <param name="pDepartDate"></param>
		/// <returns></returns>
		public static async Task<bool> GetInvoiceBetweenDates(int pConfResID, int pReservationID, DateTime pArrivalDate, DateTime pDepartDate)
        {
            bool isBetweenDates = false;
            try
            {
                // Reads the issue dates of active invoices on either the conference reservation or
                // the ordinary reservation.
                string SQLString = "SELECT SdInvoices.IssueDate FROM SdInvoices WITH (NOLOCK) " +
                        "WHERE (SdInvoices.Conf_ReservationID=" + pConfResID.ToString() + " OR SdInvoices.ReservationID = " + pReservationID.ToString() + ") AND SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(false);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLString);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if ((SQLdta != null) && (SQLdta.HasRows))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                DateTime tmpDate = await DB.SQLGetDateTime(SQLdta, 0);

                                // Sets the result as soon as one issue date lies before arrival or
                                // after departure. Dates on the boundaries do not count.
                                if ((pArrivalDate > tmpDate) || (pDepartDate < tmpDate))
                                {
                                    isBetweenDates = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get invoices between dates", ex);
            }
            return isBetweenDates;
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pID"></param>
		/// <param name="pIsAccount"></param>
		/// <param name="pIsGroup"></param>
		/// <returns></returns>
		public static async Task<List<InvoiceViewStruct>> LoadInvoicesView(int pID, bool pIsAccount, bool pIsGroup, bool pShowCancel)
        {
            List<InvoiceViewStruct> invoices = new List<InvoiceViewStruct>();

            // whereCNote adds the amount of the first uncancelled credit note transaction on each
            // invoice as column 14. It is appended in the group and reservation queries.
            string whereCNote = ",(SELECT TOP 1 SdTransactions.Amount FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.CreditNote_InvoiceID = SdInvoices.InvoiceID AND Cancel_TransactionID IS NULL) AS CreditNoteAmount";
            string SQLString = "SELECT SdInvoices.InvoiceID,SdInvoices.ReservationID,"
                + "(SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM SdContacts WITH (NOLOCK) WHERE SdContacts.ContactID = SdInvoices.ContactID),"
                + "(SELECT Name FROM SdAccounts WITH (NOLOCK) WHERE SdAccounts.AccountID = SdInvoices.AccountID),"
                + "IssueDate,SdInvoices.Comments,"
                + "SdInvoices.UserID,SdInvoices.IsCancelled,SdInvoices.ESD_Printed,SdInvoices.ESDRequireAuthenticationCode,SdInvoices.ESDHasNoLineItems,SdInvoices.DateCreated";
            // There are three sources: a group's reservations, an account, or one reservation. The
            // group and account views sum the non-allocated link amounts, while the reservation
            // view sums the uncancelled transactions behind those links. All three add the
            // uncancelled write-off total.
            if (pIsGroup)
            {
                SQLString += ",SUM(SxInvoiceTransaction.Amount),(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE WriteOff_InvoiceID=SdInvoices.InvoiceID AND Cancel_TransactionID IS NULL)" + whereCNote +
                    " FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID " +
                    " INNER JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID " +
                    "WHERE SdReservations.Group_ReservationID=" + pID.ToString() + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false);
            }
            else if (pIsAccount)
            {
                SQLString += ",SUM(SxInvoiceTransaction.Amount),(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE WriteOff_InvoiceID=SdInvoices.InvoiceID AND Cancel_TransactionID IS NULL) FROM SdInvoices WITH (NOLOCK)" +
                    " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE AccountID=" + pID.ToString() + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false);
            }
            else//By ResID
            {
                SQLString += ",(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.TransactionID IN (SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE InvoiceID=SdInvoices.InvoiceID AND IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.Cancel_TransactionID IS NULL),(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE WriteOff_InvoiceID=SdInvoices.InvoiceID AND Cancel_TransactionID IS NULL)" + whereCNote +
                    " FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID " +
                    "WHERE SdInvoices.ReservationID=" + pID.ToString() + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false);
            }
            // Cancelled invoices are hidden unless pShowCancel is set.
            if (!pShowCancel)
            {
                SQLString += " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false);
            }
            // Grouping by every selected invoice column collapses the join to one row per invoice
            // for the SUM.
            SQLString += " GROUP BY SdInvoices.InvoiceID,SdInvoices.ReservationID,SdInvoices.ContactID,SdInvoices.AccountID," +
                "IssueDate,SdInvoices.Comments,SdInvoices.UserID,SdInvoices.IsCancelled,SdInvoices.ESD_Printed,SdInvoices.ESDRequireAuthenticationCode,SdInvoices.ESDHasNoLineItems,SdInvoices.DateCreated";

            decimal invBalance = 0;
            decimal invTotalAllocated = 0;

            //Get balances, faster to retrieve all balances at once
            List<InvoiceDetailsStruct> listInvoiceDetails = new List<InvoiceDetailsStruct>();

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLString);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if ((SQLdta != null) && (SQLdta.HasRows))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            InvoiceViewStruct inv = new InvoiceViewStruct();
                            int invID = await DB.SQLGetId(SQLdta, 0);
                            int resID = await DB.SQLGetId(SQLdta, 1);
                            string contName = await DB.SQLGetString(SQLdta, 2);
                            string accName = await DB.SQLGetString(SQLdta, 3);
                            inv.InvoiceID = invID;
                            inv.IssueDate = (await DB.SQLGetDateTime(SQLdta, 4)).ToString("dd MMMM yy");
                            inv.Comments = await DB.SQLGetString(SQLdta, 5);
                            // An account name takes priority over the contact name for InvoiceTo.
                            if (!string.IsNullOrEmpty(accName))
                            {
                                inv.InvoiceTo = accName;
                            }
                            else
                            {
                                inv.InvoiceTo = contName;
                            }
                            inv.IsCancelled = await DB.SQLGetBoolean(SQLdta, 7);
                            inv.ESDPrinted = await DB.SQLGetBoolean(SQLdta, 8);
                            inv.ESDRequireAuthenticationCode = await DB.SQLGetBoolean(SQLdta, 9);
                            inv.ESDHasNoLineItems = await DB.SQLGetBoolean(SQLdta, 10);
                            inv.DateCreated = await DB.SQLGetDateTime(SQLdta, 11);
                            inv.Amount = await DB.SQLGetDecimal(SQLdta, 12);
                            inv.WriteOff = await DB.SQLGetDecimal(SQLdta, 13);
                            inv.CreditNote = await DB.SQLGetDecimal(SQLdta, 14);

                            // The detail list is loaded for every row: by the row's reservation in
                            // the group view, by pID for a reservation, or with -1 for an account.
                            SdhDebtor.LoadInvoiceDetailsForGuestOrAcc(pIsAccount ? -1 : (pIsGroup ? resID : pID), -1, pIsAccount, ref listInvoiceDetails, false, pIsGroup);

                            foreach (InvoiceDetailsStruct item in listInvoiceDetails)
                            {
                                if (item.InvoiceID == invID)
                                {
								    // Payments count with their sign reversed, and expenses by
								    // absolute value. Example: Total 1,000 with Payments -600 and
								    // Expenses -50 gives 650 allocated and a balance of 350 plus
								    // any write-off. A negative Total of -200 with Expenses -200
								    // gives 200 allocated and a balance of 0.
								    invTotalAllocated = (item.Payments * -1m) + ((item.Expenses < decimal.Zero) ? item.Expenses * decimal.MinusOne : item.Expenses);
									invBalance = (item.Total < decimal.Zero) ? ((item.Total + invTotalAllocated) + inv.WriteOff) : ((item.Total - invTotalAllocated) + inv.WriteOff);
                                }
                            }
                            inv.Allocations = invTotalAllocated;
                            inv.Balance = invBalance;

                            invoices.Add(inv);
                        }
                    }
                }
            }

            return invoices;
        }
        #region Invoice Header Functions

        public static async Task<bool> MayCreditNoteInvoice(int pInvoiceID, int pActiveUserID)
        {
            if (pInvoiceID <= 0)
            {
                return false;
            }
            bool isCancelled = false;
            bool hasWriteOffs = false;
            bool hasCreditNote = false;
            bool notExportedOrIgnored = false;

            DataSet dSet = new DataSet();
            try
            {
                // Four result sets in one batch share the @InvoiceID parameter and are filled into
                // the DataSet in order: the cancelled flag, the write-off total, the count of
                // active credit notes, and a count that is 1 when the invoice is active and its
                // export ID is NULL or non-zero.
                string dBComm = "SELECT IsCancelled FROM SdInvoices WITH (NOLOCK) WHERE InvoiceID=@InvoiceID;";
                dBComm += "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE WriteOff_InvoiceID=@InvoiceID AND Cancel_TransactionID IS NULL;";
                dBComm += "SELECT COUNT(TransactionID) FROM SdTransactions WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND CreditNote_InvoiceID=@InvoiceID;";
                dBComm += "SELECT COUNT(InvoiceID) FROM SdInvoices WITH (NOLOCK) WHERE IsCancelled=0 AND InvoiceID=@InvoiceID AND (Pastel_ExportID IS NULL OR (Pastel_ExportID IS NOT NULL AND Pastel_ExportID <> 0));";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(dBComm);
                    DB.AddParameter("@InvoiceID", DbType.Int32, pInvoiceID, ParameterDirection.Input);
                    using (DbDataAdapter dAdapter = await DB.CreateAdapter())
                    {
                        dAdapter.Fill(dSet);
                    }
                }

                if ((null != dSet) && (null != dSet.Tables) && (dSet.Tables.Count > 0))
                {
                    DataRow dRow = dSet.Tables[0].Rows[0];
                    // A NULL cancelled flag defaults toward refusal, and a NULL export count
                    // defaults toward permission.
                    isCancelled = ((dRow[0] != null) && (dRow[0] != DBNull.Value)) ? Convert.ToBoolean(dRow[0]) : true;

                    dRow = dSet.Tables[1].Rows[0];
                    hasWriteOffs = ((dRow[0] != null) && (dRow[0] != DBNull.Value)) ? Convert.ToDecimal(dRow[0]) > 0 : false;

                    dRow = dSet.Tables[2].Rows[0];
                    hasCreditNote = ((dRow[0] != null) && (dRow[0] != DBNull.Value)) ? Convert.ToInt32(dRow[0]) > 0 : false;

                    dRow = dSet.Tables[3].Rows[0];
                    // Convert.ToBoolean turns any non-zero count into true.
                    notExportedOrIgnored = ((dRow[0] != null) && (dRow[0] != DBNull.Value)) ? Convert.ToBoolean(dRow[0]) : true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get invoices between dates", ex);
            }
            finally
            {
                if (null != dSet)
                {
                    dSet.Dispose();
                }
            }

            // A credit note needs permission 110, an active invoice, no positive write-off total,
            // no existing active credit note and the export test above. The permission check runs
            // only after the queries.
            return (await SdhUserSecurity.UserMayExecute(pActiveUserID, 110)) && !isCancelled && !hasWriteOffs && !hasCreditNote && notExportedOrIgnored;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pInvoiceID"></param>
        /// <param name="pResetCount"></param>
        /// <returns></returns>
        public static async Task<bool> UpdatePrintCount(int pInvoiceID, bool pResetCount = false)
        {
            try
            {
                if (pInvoiceID > 0)
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        // The increment happens in SQL, and pResetCount sets the count back to 0.
                        // A non-positive ID or an error gives false.
                        DB.CreateCommand("UPDATE SdInvoices SET PrintCount=" + (pResetCount ? "0" : "(PrintCount + 1)") + " WHERE InvoiceID=" + pInvoiceID.ToString());
                        return (await DB.ExecuteNonQuery() > 0);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "", ex);
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pInvoiceID"></param>
        /// <returns></returns>
        public static async Task<int> GetPrintCount(int pInvoiceID, bool pDoUpdate = true)
        {
            int count = 0;
            try
            {
                if (pInvoiceID > 0)
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        // Returns the count as read before the increment, so the first print of a
                        // fresh invoice sees 0 and, when pDoUpdate is set, leaves 1 stored.
                        DB.CreateCommand("SELECT PrintCount FROM SdInvoices WITH (NOLOCK) WHERE InvoiceID=" + pInvoiceID.ToString());
                        using (DbDataReader sqlData = await DB.ExecuteReader())
                        {
                            if (await sqlData.ReadAsync())
                            {
                                count = await DB.SQLGetId(sqlData, 0);
                            }
                        }
                    }
                    if (pDoUpdate)
                    {
                        await UpdatePrintCount(pInvoiceID, false);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "", ex);
            }
            return count;
        }

        #endregion Invoice Header Functions

        #region payments

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pData"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<ResponseStruct> AllocatePaymentToInvoices(AllocatePaymentToInvoiceStruct pData, int pActiveUserID, IDatabase DB = null, DbTransaction pDBTrans = null)
        {
            ResponseStruct response = new ResponseStruct() { ID = 0, Result = false, MessageText = "", CaptionText = "Allocate" };
            // Needs at least one invoice and a non-zero balance to allocate from.
            if ((pData.Invoices == null) || (pData.Invoices.Count <= 0))
            {
                response.Result = false;
                response.MessageText = "No Invoices to allocate to";
                return response;
            }

            if (SdlCache.IsZero(pData.Balance))
            {
                response.Result = false;
                response.MessageText = "You cannot allocate an amount that is more than what is available !";
                return response;
            }

            //Validate if all the same direction on the balance
            decimal totalInvoiceBalance = 0;

            // Invoices must carry the opposite sign to the payment balance. At the first invoice
            // with the same sign, the total is reset to zero and the loop stops, which makes the
            // checks below reject any positive amount.
            foreach (Invoice item in pData.Invoices)
            {
                if ((pData.Balance > 0 && item.Balance > 0))
                {
                    totalInvoiceBalance = 0;
                    response.MessageText = "Cannot allocate positive value to positive balanced invoice";
                    break;
                }
                if ((pData.Balance < 0 && item.Balance < 0))
                {
                    totalInvoiceBalance = 0;
                    response.MessageText = "Cannot allocate negative value to negative balanced invoice";
                    break;
                }
                totalInvoiceBalance += item.Balance;
            }

            decimal amount = 0;
            // Comparisons use absolute values. A payment balance of -500 against invoices of 200
            // and 300 gives 500 available and 500 invoiced, so up to 500 may be allocated.
            decimal AllocationLeft = Math.Abs(pData.Balance);
            totalInvoiceBalance = Math.Abs(totalInvoiceBalance);

            //If amount to allocate w more than what is avail
            if ((pData.AmountToAllocate > AllocationLeft) || (pData.AmountToAllocate > totalInvoiceBalance))
            {
                response.MessageText = "You cannot allocate an amount that is more than the balance of the invoice(s) selected";
                response.Result = false;
                return response;
            }

            if ((pData.Invoices.Count > 1) && ((pData.AmountToAllocate > AllocationLeft) || (pData.AmountToAllocate > totalInvoiceBalance)))
            {
                amount = 0;
                response.MessageText = "You cannot allocate an amount that is more than what is available !";
            }
            else
            {
                amount = pData.AmountToAllocate;
            }

            // A zero amount or a zero invoice total stops here with its own message.
            if ((totalInvoiceBalance == 0) || (amount == 0))
            {
                response.Result = false;
                if (amount == 0)
                {
                    response.MessageText = "Cannot allocate an amount of zero";
                }
                else if (totalInvoiceBalance == 0)
                {
                    response.MessageText = "Cannot allocate to a invoice balance of 0";
                }
                return response;
            }
            // The sign of every allocation follows the payment transaction: negative payments
            // write negative link amounts, and others write positive ones.
            bool negativeAmount = await SdhAccReceivable.IsNegativeAmount(pData.TransactionID, DB, pDBTrans);
            int invoiceCount = pData.Invoices.Count;
            decimal tempAmount = 0;
            decimal amountToAllocate;
            foreach (Invoice item in pData.Invoices)
            {
                amountToAllocate = 0;
                // With several invoices, each is allocated its whole absolute balance and
                // AmountToAllocate is not used. With one invoice, the requested amount is used.
                // Example: a negative payment against invoices of 200 and 300 writes links of -200
                // and -300.
                if (invoiceCount > 1)
                {
                    amountToAllocate = Math.Abs(item.Balance);
                }
                else
                {
                    amountToAllocate = Math.Abs(pData.AmountToAllocate);
                }

                if (negativeAmount)
                {
                    tempAmount = amountToAllocate < 0 ? amountToAllocate : amountToAllocate * -1;
                }
                else
                {
                    tempAmount = amountToAllocate < 0 ? amountToAllocate * -1 : amountToAllocate;
                }

                // Each successful allocation is logged, and reservation balances are refreshed
                // using the request's reservation or else the invoice's own. A failed allocation
                // is skipped without a message, and the response still reports success.
                if (await SdhAccReceivable.SavePaymentAllocation(pData.TransactionID, item.ID, tempAmount, pData.DateCreated, DB, pDBTrans))//tempAmount = payment alloc amt
                {
                    await SdlActivityLog.AddActivity("User allocated payment(s)", ActivityCategory.Invoices, item.ID, pActiveUserID, DB, pDBTrans);

                    if (pData.ReservationID > 0)
                    {
                        SdhTransaction.UpdateBalances(pData.ReservationID, DB, pDBTrans);
                    }
                    else
                    {
                        int resID = await GetInvoiceReservationID(item.ID, DB, pDBTrans);
                        if (resID > 0)
                        {
                            SdhTransaction.UpdateBalances(resID, DB, pDBTrans);
                        }
                    }
                }
            }

            response.Result = true;
            response.MessageText = $"Succesfully allocated the payment to {pData.Invoices.Count} invoices";
            return response;
        }

        #endregion payments

        #region GetResIDOnInvoice

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pInvoiceID"></param>
        /// <returns></returns>
        public static async Task<int> GetInvoiceReservationID(int pInvoiceID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = (null == DB);
            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                DB.CreateCommand("SELECT ReservationID FROM SdInvoices WITH (NOLOCK) WHERE InvoiceID=@InvoiceID", pDBTran);
                DB.AddParameter("@InvoiceID", DbType.Int32, pInvoiceID, ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return await DB.SQLGetId(SQLdta, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.COMMON, "", ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return -1;
        }
        #endregion GetResIDOnInvoice

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pCharWidth"></param>
        /// <param name="pText"></param>
        /// <returns></returns>
        private static string centerText(string pText, bool pNewLine, int pCharWidth = 40)
        {
            // Null or empty text returns an empty string.
            if (string.IsNullOrEmpty(pText))
            {
                return "";
            }

            // A label with nothing after its last " : " is dropped. "Tel : " has the separator at
            // index 3 and an empty remainder, so it returns an empty string even when a newline
            // was requested.
            int envarSepPos = pText.LastIndexOf(" : ");
            if (envarSepPos > 0 && string.IsNullOrEmpty(pText.Substring(envarSepPos + 3)))
            {
                return "";
            }

            // Half the spare width goes on each side. "Reg# : 123" is 10 characters long, leaving
            // 30, so 15 spaces go on the left and 15 on the right for 40. An 11-character text
            // leaves 29, gets 14 on each side and ends at 39. Text of 40 characters or more is
            // returned without padding or cutting.
            int size = pCharWidth - pText.Length;

            if (size > 0)
            {
                // if size is an odd number we are word wrapping everything to the right which results in the number ( .5 ) to be substracted from the size to center
                int pad = size / 2;
                pText = pText.PadLeft(pText.Length + (pad));
                pText = pText.PadRight(pText.Length + (pad));
            }
            return pNewLine ? "\n" + pText : pText;
        }

        public static async Task<LIRSInvoicePack> GetLIRSInvoices(DateTime pDateTime)
        {
            // Return null on minimum date time
            if (pDateTime < SqlDateTime.MinValue.Value)
            {
                return null;
            }

            LIRSInvoicePack result = new LIRSInvoicePack()
            {
                Invoices = new List<LIRSInvoiceModel>()
            };

            List<LIRSInvoiceModel> invoices = new List<LIRSInvoiceModel>();
            // One new GUID serves as the verification code for the whole batch. It is written to
            // every submitted invoice and returned with the pack, so VerifyLIRSInvoicesReceived
            // can later mark exactly that batch as printed.
            Guid invoiceVerificationCode = Guid.NewGuid();

            // The query returns one row per linked transaction of every active, unprinted invoice
            // issued before @Date, ordered by invoice and then transaction so that all rows of one
            // invoice are adjacent. The grouping loop below depends on that order.
            string SQLString = @"SELECT SDI.InvoiceID, SDI.ESD_Printed, SDI.DateCreated,  
										SDI.ContactID, (SDC.Firstname + ' ' + SDC.Lastname) AS 'Name', SDC.EmailAddress, SDC.TelNumberCell, (ISNULL(SDC.AddressHomeAddress, '') + ' ' + ISNULL(SDC.AddressHomeProv, '') + ' ' + ISNULL(SDC.AddressHomeCode, '')+ ' ' + ISNULL(SDC.AddressHomeCity, '')) AS 'Address',  
                                        SDI.AccountID, SDA.[Name], SDA.Email, SDA.TelNumberCell, (ISNULL(SDA.AddressWorkAddress, '') + ' ' + ISNULL(SDA.AddressWorkProv, '') + ' ' + ISNULL(SDA.AddressWorkCode, '')+ ' ' + ISNULL(SDA.AddressWorkCity, '')) AS 'Address',  
                                        SDI.IssueDate, SXIT.Amount, 
                                        SDT.TransactionID, SDP.ProductID, SDP.[Name], SDP.[Description], SDP.Price, SDT.ProductTypeType, SDT.Quantity, SDT.Amount, (ISNULL(SDT.Tax,0) + ISNULL(SDT.Tax1,0)+ ISNULL(SDT.Tax2,0)+ ISNULL(SDT.Tax3,0)+ ISNULL(SDT.Tax4,0)+ ISNULL(SDT.Tax5,0) + ISNULL(SDT.Tax6,0)+ ISNULL(SDT.Tax7,0)+ ISNULL(SDT.Tax8,0)+ ISNULL(SDT.Tax9,0)+ ISNULL(SDT.Tax10,0)) AS 'TotalTax',
                                        SDT.PaymentTypeID, SDT.ExpenseTypeID, SDET.[Description], SDPT.[Description],
                                        SDL.LevyID, SDL.[Name] AS 'Levy Name', SDL.[Description] AS 'Levy Description'
                                        FROM SdInvoices			SDI  WITH (NOLOCK)
                                        JOIN SxInvoiceTransaction	SXIT WITH (NOLOCK)	ON SDI.InvoiceID			= SXIT.InvoiceID
                                        FULL JOIN SdContacts		SDC	WITH (NOLOCK)	ON SDI.ContactID			= SDC.ContactID
                                        FULL JOIN SdAccounts		SDA WITH (NOLOCK)	ON SDI.AccountID			= SDA.AccountID
                                        FULL JOIN SdTransactions	SDT	WITH (NOLOCK)	ON SXIT.TransactionID		= SDT.TransactionID
                                        FULL JOIN SdlProducts		SDP WITH (NOLOCK)	ON SDT.ProductID			= SDP.ProductID
                                        FULL JOIN SdlExpenseTypes	SDET WITH (NOLOCK)	ON SDET.ExpenseTypeID		= SDT.ExpenseTypeID
                                        FULL JOIN SdlPaymentTypes	SDPT WITH (NOLOCK)	ON SDPT.PaymentTypeID		= SDT.PaymentTypeID
                                        FULL JOIN SdlLevies			SDL WITH (NOLOCK)	ON SDL.LevyID				= SDT.LevyID
                                        WHERE SDI.IssueDate < @Date AND SDI.IsCancelled = 0 AND SDI.ESD_Printed = 0
                                        ORDER BY SDI.InvoiceID, SDT.TransactionID;";

			IDatabase DB = DatabaseHandler.GetDatabaseHandler();

			try
            {
                DB.CreateCommand(SQLString);
                DB.AddParameter("@Date", DbType.DateTime, pDateTime, ParameterDirection.Input);
                using (DbDataAdapter SQLdta = await DB.CreateAdapter())
                {
                    DataTable dTbl = new DataTable();
                    LIRSInvoiceBuilder invoiceBuilder;

                    using (DataSet dSet = new DataSet())
                    {
                        SQLdta.Fill(dSet);
                        dTbl = dSet.Tables[0];
                    }

                    // The builder starts from the first row, so an empty result throws here. The
                    // exception is caught and logged, and the pack comes back with no invoices.
                    invoiceBuilder = new LIRSInvoiceBuilder(dTbl.Rows[0]);
                    List<int> invoicesSubmitted = new List<int>();

                    // Loop from first row to last row collecting info from identicle invoice ids
                    for (int i = 1; i < dTbl.Rows.Count; i++)
                    {
                        // Rows with the current builder's invoice ID are added to it. A new ID
                        // closes the previous invoice, keeping it only when IsValid, and starts a
                        // new builder from that row.
                        if (DBUtils.SQLObjectGetId(dTbl.Rows[i][(int)LIRSSQLBindings.InvoiceID]) == invoiceBuilder.InvoiceID())
                        {
                            invoiceBuilder.AddDataRow(dTbl.Rows[i]);
                        }
                        else
                        {
                            if (invoiceBuilder.IsValid())
                            {
                                invoices.Add(invoiceBuilder.GetLIRSInvoice());
                                invoicesSubmitted.Add(invoiceBuilder.InvoiceID());
                            }
                            invoiceBuilder = new LIRSInvoiceBuilder(dTbl.Rows[i]);
                        }
                    }

                    dTbl?.Dispose();
                    
                    // The last invoice is closed after the loop in the same way.
                    if (invoiceBuilder.IsValid())
                    {
                        invoices.Add(invoiceBuilder.GetLIRSInvoice());
                        invoicesSubmitted.Add(invoiceBuilder.InvoiceID());
                    }
                    else
					{
                        invoiceBuilder = new LIRSInvoiceBuilder();
                    }

                    if (invoicesSubmitted.Count > 0)
					{
                        // Only invoices that passed IsValid receive the code. The IDs are integers
                        // joined into the IN list.
                        string updateVerificationCodeSQL = @"UPDATE SDInvoices SET ESDVerificationCode = '" + invoiceVerificationCode.ToString() + "' WHERE InvoiceID IN (" + string.Join(",", invoicesSubmitted) + ");";
                        DB.CreateCommand(updateVerificationCodeSQL);
						int verificationCodeUpdateResult = await DB.ExecuteNonQuery();
						// An update that changes no rows is logged with the submitted IDs and the
						// code, and the pack is still returned with that code.
						if (verificationCodeUpdateResult <= 0)
						{
							// FAILURE STATE
							string failedUpdateLogMessage = "Invoices submitted to LIRS: (" + string.Join(",", invoicesSubmitted) + ") with Verification Code: " + invoiceVerificationCode.ToString() + ".";
							CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LIRS, failedUpdateLogMessage);
						}
					}
				}
            }
            catch(Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LIRS, "Error in GetLIRSInvoices", ex);
			}
			finally
			{
                DB?.Dispose();
            }
            result.VerificationCode = invoiceVerificationCode.ToString();
            result.Invoices = invoices;
            return result;
        }

        public static async Task<bool> VerifyLIRSInvoicesReceived(string pVerificationCode)
        { 
			// A blank code returns false without a query. Otherwise every invoice carrying the
			// code is marked ESD printed, and true means at least one was.
			if (string.IsNullOrWhiteSpace(pVerificationCode))
			{
                return false;
			}
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                try
                {
                    // Find invoice with verification code
                    string SQLString = @"UPDATE SDInvoices SET ESD_Printed = 1 WHERE ESDVerificationCode = @VerificationCode;";
                    DB.CreateCommand(SQLString);
                    DB.AddParameter("@VerificationCode", DbType.String, pVerificationCode, ParameterDirection.Input);
                    int updatedInvoices = await DB.ExecuteNonQuery();
                    return (updatedInvoices > 0);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LIRS, "Error in VerifyLIRSInvoicesReceived", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pContactID"></param>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public static async Task<List<int>> GetInvoiceIDs(int pResID, int pContactID, int pAccountID, bool pIsConf = false)
        {
            List<int> result = new List<int>();
            try
            {
                // Selects active invoices of the reservation, or of the conference reservation
                // when pIsConf is set.
                string SQLString = "SELECT InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false);
                if (pIsConf)
                {
                    SQLString += " AND Conf_ReservationID=" + pResID.ToString();
                }
                else
                {
                    SQLString += " AND ReservationID=" + pResID.ToString();
                }
                // An account ID of 0 or above filters by account, while -1 or below filters by
                // pContactID instead. Errors are logged, and the IDs read so far are returned.
                if (pAccountID > -1)
                {
                    SQLString += " AND AccountID=" + pAccountID.ToString();
                }
                else
                {
                    SQLString += " AND ContactID=" + pContactID.ToString();
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLString);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            result.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.INVOICES, "Error getting list of invoices ID's", ex);
            }
            return result;
        }
    }
}
