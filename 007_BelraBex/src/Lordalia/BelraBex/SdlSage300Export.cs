/*
 * Writes comma-separated export files for an accounting package from one closed accounting export:
 * debtor and supplier master rows, plus sale, receipt and supplier transaction rows. A constructor
 * first resolves the export date. DoExport (detailed records) or DoExportSummary (summary totals
 * with balancing control rows) then opens the writers through createWriters and pulls lists of
 * JSON records from SdlAccountingExports. Each record goes through addCustomer or addTransaction,
 * which fill a shared cursor struct and write one quoted line to the stream chosen by TranType.
 * The writers are then closed and the posting date is saved, and DownloadZipFile returns the
 * finished files as zip bytes.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common;
using Logging;
using Newtonsoft.Json;
using Infrastructure.Common.Models;


namespace BelraBex
{
	public class SdlSage300Export
	{
		/// <summary>
		/// Export record this instance works on; it is used in every repost check and in every data
		/// query, and it is written into column two of each transaction row.
		/// </summary>
		private int mExportID;
		/// <summary>
		/// Set only by the two-argument constructor; with the one-argument constructor it keeps its
		/// default of 0, and DoExportSummary casts that value to Enums.ReportAccountingType.
		/// </summary>
		private int mAccountingType;
		/// <summary>
		/// Closed accounting date of the export. It names the output files, it is the cutoff that
		/// marks a payment as a deposit in DoExport, and it dates the balancing control rows in
		/// DoExportSummary.
		/// </summary>
		private DateTime mExportDate;

		/// <summary>
		/// One writer per output file. They are opened by createWriters and closed by closeWriters,
		/// so addCustomer and addTransaction may only run between those two calls.
		/// </summary>
		private System.IO.StreamWriter mCustomerSR;
        /// <summary>
        /// This writer and mSupplierInvoiceSR are created only when PastelExludeSuppliersGRVs is
        /// false, and both export methods check the same flag before writing supplier rows.
        /// </summary>
        private System.IO.StreamWriter mSupplierSR;
		private System.IO.StreamWriter mChargeSR;
		private System.IO.StreamWriter mPaymentSR;
        private System.IO.StreamWriter mSupplierInvoiceSR;

		/// <summary>
		/// Chooses the target stream. addCustomer handles Debtor and Supplier, and addTransaction
		/// handles Sale, Receipt and Supplier; a Supplier transaction also has its amount sign
		/// flipped.
		/// </summary>
		private enum TranType
		{
            Debtor=0,
            Sale=1,
            Receipt=2,
            Supplier=3
		};
		
		
		/// <summary>
		/// One row of the debtors or suppliers file. writeCustomerFile emits every field in
		/// declaration order, so the column order of the file follows the order of these fields.
		/// </summary>
		private struct CustomerStruct
		{
			public string tInfo01;
			public string tInfo02;
			public string tInfo031;
			public string tInfo032;
			public string tInfo033;
			public string tInfo034;
			public string tInfo035;
			public string tInfo04;
			public string tInfo05;
			public string tInfo06;
			public string tInfo07;
			public string tInfo08;
			public string tInfo09;
			public string tInfo10;
			public string tInfo111;
			public string tInfo112;
			public string tInfo113;
			public string tInfo114;
			public string tInfo115;
			public string tInfo12;
			public string tInfo13;
			public string tInfo14;
			public string tInfo15;
			public string tInfo16;
			public string tInfo17;
			public string tInfo18;
			public string tInfo19;
			public string tInfo20;
			public string tInfo211;
			public string tInfo212;
			public string tInfo213;
			public string tInfo214;
			public string tInfo215;
			public string tInfo22;
			public string tInfo23;
			public string tInfo24;
			public string tInfo25;
			public string tInfo26;
			public string tInfo27;
			public string tInfo28;
			public string tInfo29;
			public string tInfo30;
			public string tInfo31;
			public string tInfo32;
			public string tInfo33;
			public string tInfo34;
			public string tInfo35;
			public string tInfo36;
			public string tInfo37;
			public string tInfo38;
			public string tInfo39;
			public string tInfo40;
			public string tInfo41;
			public string tInfo42;
		}
		
		/// <summary>
		/// Shared buffer that is reused for every customer row. addCustomer reassigns every field
		/// before each write, so nothing carries over from the previous row.
		/// </summary>
		private CustomerStruct mCustomerCursor;
		
		/// <summary>
		/// One row of a transaction file. addTransaction assigns only some of these fields; the
		/// rest are never set, so tInfo01 always writes 0 and the unassigned strings write as empty
		/// text.
		/// </summary>
		private struct TransactionStruct
		{
			public int tInfo01;
			public string tInfo02;
			public string tInfo03;
			public string tInfo04;
			public int tInfo05;
			public string tInfo06;
			public string tInfo07;
			public decimal tInfo08;
			public decimal tInfo09;
			public string tInfo10;
			public decimal tInfo11;
			public string tInfo12;
			public string tInfo13;
			public string tInfo14;
			public string tInfo15;
			public int tInfo16;
			public int tInfo17;
			public string tInfo18;
			public string tInfo19;
			public string tInfo20;
			public string tInfo21;
			public string tInfo22;
			public string tInfo23;
			public string tInfo24;
			public string tInfo25;
			public int tInfo26;
			public int tInfo27;
			public string tInfo28;
			public int tInfo29;
		}
		
		/// <summary>
		/// Shared buffer for transaction rows, overwritten field by field in addTransaction before
		/// each write.
		/// </summary>
		private TransactionStruct mTransactionCursor;

		private SdlGLCode mGLCode = new SdlGLCode();
		/// <summary>
		/// The initializer reads SdlCache.ActiveVenue.VenueID when the object is built, so an
		/// active venue must be loaded before either constructor runs.
		/// </summary>
		private SdlContactModel mCustomer = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
		private SdlAccountModel mAccount = new SdlAccountModel();
		/// <summary>
		/// Supplies the export folder, deletes earlier files, and zips the output for
		/// DownloadZipFile.
		/// </summary>
		private PastelSageFileHandler mExportFileHandler = new PastelSageFileHandler();
        
		

		/// <summary>
		/// Always uses the Daily accounting type to look up the closed date, and blocks on that
		/// task through .Result; mAccountingType stays 0.
		/// </summary>
		public SdlSage300Export(int pExportID)
		{
			mExportID = pExportID;
			mExportDate = SdlAccountingExports.GetClosedAccountingDate(pExportID, (int)Enums.ReportAccountingType.Daily).Result;
			if (mCustomer == null) {
				mCustomer = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
			}
			if (mAccount == null) {
				mAccount = new SdlAccountModel();
			}
			if (mGLCode == null) {
				mGLCode = new SdlGLCode();
			}
		}

		/// <summary>
		/// Stores the accounting type for DoExportSummary and resolves the closed date for that
		/// type, blocking on the task through .Result.
		/// </summary>
		public SdlSage300Export(int pExportID, int pAccountingType)
		{
			mExportID = pExportID;
			mAccountingType = pAccountingType;
			mExportDate = SdlAccountingExports.GetClosedAccountingDate(pExportID, pAccountingType).Result;
			if (mCustomer == null) {
				mCustomer = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
			}
			if (mAccount == null) {
				mAccount = new SdlAccountModel();
			}
			if (mGLCode == null) {
				mGLCode = new SdlGLCode();
			}
		}

		/// <summary>
		/// Builds file names as day, month and year digits, then the kind of file, then hour,
		/// minute and second digits, then ".csv". For example, day 5, month 3 and time 14:07:09
		/// give "0503" plus the year, then "Debtors", then "140709.csv".
		/// </summary>
		private void createWriters()
		{
			string dat;
			string mnt;
			string mYr;
			string hor;
			string mSec;
			string mDec;
			
			string mDay;
			
			// The path is concatenated directly with the file name below, so any separator must
			// already be part of the returned path.
			string path = mExportFileHandler.GetExportPath();
			
			if (!System.IO.Directory.Exists(path)) {
				System.IO.Directory.CreateDirectory (path);
			}
			
			// alterDate pads each part to two digits; the year is left as it is.
			mDay = alterDate(mExportDate.Day);

			mnt = alterDate(mExportDate.Month);

			mYr = mExportDate.Year.ToString();
			dat = mDay + mnt + mYr;
			
			hor = alterDate(mExportDate.Hour);
			mSec = alterDate(mExportDate.Minute);
			mDec = alterDate(mExportDate.Second);
			
			// mDay is reused here to hold the time part, so it no longer holds the day from this
			// point on.
			mDay = hor + mSec + mDec;

			// Runs before any writer is opened, so whatever it removes cannot include the files
			// this run creates.
			mExportFileHandler.DeleteExportFiles();

			// Append mode is set, so if a file with the same name already exists, the new lines
			// are added after its content.
			mCustomerSR = new System.IO.StreamWriter(path + dat.Trim() + "Debtors" + mDay.Trim() + ".csv", true);
			mChargeSR = new System.IO.StreamWriter(path + dat.Trim() + "Sales" + mDay.Trim() + ".csv", true);
			mPaymentSR = new System.IO.StreamWriter(path + dat.Trim() + "Receipts" + mDay.Trim() + ".csv", true);
			
			// When suppliers are excluded, both supplier writers stay null.
			if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)  {
				mSupplierSR = new System.IO.StreamWriter(path + dat.Trim() + "Suppliers" + mDay.Trim() + ".csv", true);
				mSupplierInvoiceSR = new System.IO.StreamWriter(path + dat.Trim() + "SupplierInvoices" + mDay.Trim() + ".csv", true);
			}
		}
		
		/// <summary>
		/// Close flushes buffered lines to disk; the files are complete only after this call. The
		/// supplier writers are closed under the same flag that opened them.
		/// </summary>
		private void closeWriters()
		{
			mCustomerSR.Close();
			mChargeSR.Close();
			mPaymentSR.Close();
			if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs) {
				mSupplierSR.Close();
				mSupplierInvoiceSR.Close();
			}
		}

		/// <summary>
		/// Detailed export. Rows are written in this order: debtors, tax invoice lines, retained
		/// credits, credit note lines and their payments, payments, expense allocations, and then
		/// suppliers and supplier invoices. It returns true on success; any exception is logged and
		/// rethrown wrapped, so false is never returned.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> DoExport()
		{
			try {
				// Checked before anything is written: true when this export already has a
				// DateExported, and in that case the posting date is not saved again.
				bool rePost = await DBUtils.Exists("SdlAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + mExportID);
				
				createWriters();
				
				List<Newtonsoft.Json.Linq.JObject> lst = new List<Newtonsoft.Json.Linq.JObject>();
				
				(bool result, List<Newtonsoft.Json.Linq.JObject> debtors, string error) = 
					await SdlAccountingExports.Debtors(false, lst, mExportID, mExportID);
				// When result is false the debtor section is skipped and the export carries on
				// with the next section.
				if (result) {
					foreach (Newtonsoft.Json.Linq.JObject debtor in debtors) {
						addCustomer(TranType.Debtor, debtor["AccountNumber"].ToString(), debtor["Name"].ToString(), debtor["PostalAddress01"].ToString(),
						debtor["PostalAddress02"].ToString(), debtor["PostalAddress03"].ToString(), debtor["PostalAddress04"].ToString(),
						debtor["PostalAddress05"].ToString(), debtor["Telephone"].ToString(), debtor["Fax"].ToString(), debtor["TaxReference"].ToString(),
						debtor["Mobile"].ToString(), debtor["Email"].ToString(), true);
					}
				}
	
				lst = new List<Newtonsoft.Json.Linq.JObject>();
				List<Newtonsoft.Json.Linq.JObject> invoices;
				(result, invoices, _) = 
					 await SdlAccountingExports.TaxInvoices(false, false, mExportID, mExportID, -1, true);
				if (result)
				{
					// Each invoice line becomes one row. The resid and accid values from the
					// invoice header apply to all of its lines.
					foreach (Newtonsoft.Json.Linq.JObject invoice in invoices) {
						int resid = Convert.ToInt32(invoice["ResID"]);
						int accid = Convert.ToInt32(invoice["AccID"]);
	
						foreach (var line in invoice["Lines"]) {
							// A line with IsCharge true goes to the sales file, otherwise it goes
							// to the receipts file. An accid of 0 or less sends the venue's guest
							// control account instead of the invoice account. For example, resid
							// 42, description "Room" and InvoiceID 1001 produce a reference column
							// of "1001-42 - Room".
							addTransaction(
								Convert.ToBoolean(line["IsCharge"]) ? TranType.Sale : TranType.Receipt,
								Convert.ToDateTime(invoice["DueDate"]),
								accid > 0 ? invoice["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount,
								invoice["InvoiceID"].ToString(),
								(resid > 0 ? resid.ToString() + " - " : "") + line["Description"]?.ToString(),
								Convert.ToDecimal(line["Total"]),
								Convert.ToInt32(line["TaxID"]),
								Convert.ToDouble(line["TaxPercentageNonDivided"]),
								Convert.ToDecimal(line["Tax"]),
								line["Code"].ToString(),
								Convert.ToBoolean(line["pIsAccom"]),
								false,
								Utils.JsonExtensions.GetValue<string>(line["RevCentre"]),
                                ""
							);
						}
					}
				}
				// Retained credits are written as sales and are skipped entirely when
				// PastelExcludePayments is set.
				lst = new List<Newtonsoft.Json.Linq.JObject>();
				if (!SdlCache.ActiveVenue.PastelExcludePayments) {
					List<Newtonsoft.Json.Linq.JObject> retainedCredits;
					(result, retainedCredits, _) = await SdlAccountingExports.RetainedCredits(false, lst, mExportID, mExportID, -1);
					if (result) {
						foreach (Newtonsoft.Json.Linq.JObject retainedCredit in retainedCredits) {
							int resid = Convert.ToInt32(retainedCredit["ResID"]);
							int accid = Convert.ToInt32(retainedCredit["AccID"]);
	
							addTransaction(
								TranType.Sale,
								Convert.ToDateTime(retainedCredit["Date"]),
								accid > 0 ? retainedCredit["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount,
								retainedCredit["InvoiceID"].ToString(),
								(resid > 0 ? resid.ToString() + " - " : "") + retainedCredit["Description"]?.ToString(),
								Convert.ToDecimal(retainedCredit["ReportTotal"]),
								Convert.ToInt32(retainedCredit["TaxID"]),
								Convert.ToDouble(retainedCredit["TaxPercentageNonDivided"]),
								Convert.ToDecimal(retainedCredit["ReportTax"]),
								retainedCredit["GLCode"].ToString(),
								false,
								false,
								Utils.JsonExtensions.GetValue<string>(retainedCredit["RevCentre"]),
                                ""
							);
						}
					}
				}
					
				lst = new List<Newtonsoft.Json.Linq.JObject>();
				var creditNotes = new List<Newtonsoft.Json.Linq.JObject>();
				List<Newtonsoft.Json.Linq.JObject> credits;
				List<Newtonsoft.Json.Linq.JObject> payments;
				(result, credits, payments, _) = await SdlAccountingExports.CreditNotes(false, lst, creditNotes, false, mExportID, mExportID, -1, true);
				// Credit note lines have both total and tax negated, so a credit line total of 200
				// is written as -200. Unlike tax invoices, the revenue centre comes from the
				// credit header and not from the line.
				if (result)	{
					foreach (Newtonsoft.Json.Linq.JObject credit in credits) {
						int resid = Convert.ToInt32(credit["ResID"]);
						int accid = Convert.ToInt32(credit["AccID"]);
	
						foreach (var line in credit["Lines"]) {
							addTransaction(
								Convert.ToBoolean(line["IsCharge"]) ? TranType.Sale : TranType.Receipt,
								Convert.ToDateTime(credit["DueDate"]),
								accid > 0 ? credit["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount,
								credit["InvoiceID"].ToString(),
								(resid > 0 ? resid.ToString() + " - " : "") + line["Description"]?.ToString(),
								Convert.ToDecimal(line["Total"]) * (-1),
								Convert.ToInt32(line["TaxID"]),
								Convert.ToDouble(line["TaxPercentageNonDivided"]),
								Convert.ToDecimal(line["Tax"]) * (-1),
								line["Code"].ToString(),
								Convert.ToBoolean(line["pIsAccom"]),
								false,
								Utils.JsonExtensions.GetValue<string>(credit["RevCentre"]),
                                ""
							);
						}
					}

					// Payments returned with the credit notes become receipt rows with a negated
					// total, tax ID -1, a 0 percentage and no tax amount.
					foreach (Newtonsoft.Json.Linq.JObject payment in payments) {
						int resid = Convert.ToInt32(payment["ResID"]);
						int accid = Convert.ToInt32(payment["AccID"]);

						addTransaction(
							TranType.Receipt,
							Convert.ToDateTime(payment["Date"]),
							accid > 0 ? payment["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount,
							payment["InvoiceID"].ToString(),
							(resid > 0 ? resid.ToString() + " - " : "") + payment["GLDesc"]?.ToString(),
							Convert.ToDecimal(payment["Total"]) * (-1),
							-1,
							0.0,
							0,
							payment["GLCode"].ToString(),
							false,
							false,
							Utils.JsonExtensions.GetValue<string>(payment["RevCentre"]),
                            ""
						);
					}
				}
	
				lst = new List<Newtonsoft.Json.Linq.JObject>();
				List<Newtonsoft.Json.Linq.JObject> pays;
				(result, pays, _) = 
                     await SdlAccountingExports.Payments(false, lst, mExportID, mExportID, -1, true);
				if (result)
				{
					foreach (Newtonsoft.Json.Linq.JObject payment in pays) {
						int resid = Convert.ToInt32(payment["ResID"]);
						int accid = Convert.ToInt32(payment["AccID"]);

						string glCode = payment["GLCode"].ToString();
						string glDesc = payment["GLDesc"].ToString();
						string debtor = accid > 0 ? payment["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount;

						// A payment that takes effect after the export date counts as a deposit.
						// Its description is replaced by PastelGLDepositDescription and its
						// account by PastelGLDepositCode, each only when that setting is
						// non-empty.
						if (Convert.ToDateTime(payment["DateEffective"]) > mExportDate) {
							glDesc = string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositDescription) ? glDesc : SdlCache.ActiveVenue.PastelGLDepositDescription;
							if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositCode)) {
								debtor = SdlCache.ActiveVenue.PastelGLDepositCode;
							}
						}

						// Only the reservation number is used as the reference, so resid 0 with
						// glDesc "Cash" writes a reference column of "-Cash".
						addTransaction(
							TranType.Receipt,
							Convert.ToDateTime(payment["Date"]),
							debtor,
							resid > 0 ? resid.ToString() : "",
							glDesc,
							Convert.ToDecimal(payment["Total"]) * (-1),
							-1,
							0.0,
							0,
							glCode,
							false,
							false
						);
					}
				}
				lst = new List<Newtonsoft.Json.Linq.JObject>();
				List<Newtonsoft.Json.Linq.JObject> expAllocs;
				(result, expAllocs, _) = 
					 await SdlAccountingExports.ExpenseAllocations(false, lst, mExportID, mExportID, -1);
				if (result)
				{
					// Expense allocations are written as sales with their amounts and tax as
					// received.
					foreach (Newtonsoft.Json.Linq.JObject alloc in expAllocs) {
						int resid = Convert.ToInt32(alloc["ResID"]);
						int accid = Convert.ToInt32(alloc["AccID"]);
	
						addTransaction(
							TranType.Sale,
							Convert.ToDateTime(alloc["Date"]),
							accid > 0 ? alloc["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount,
							resid > 0 ? resid.ToString() : "",
							alloc["GLDesc"].ToString(),
							Convert.ToDecimal(alloc["Total"]),
							Convert.ToInt32(alloc["TaxID"]),
							Convert.ToDouble(alloc["TaxPercentageNonDivided"]),
							Convert.ToDecimal(alloc["Tax"]),
							alloc["GLCode"].ToString(),
							false,
							false
						);
					}
				}
					
				// Supplier master rows and supplier invoice lines are exported only when suppliers
				// are not excluded; this matches the writers that createWriters opened.
				if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs) {
					lst = new List<Newtonsoft.Json.Linq.JObject>();
					List<Newtonsoft.Json.Linq.JObject> suppliers;
					(result, suppliers, _) = 
						 await SdlAccountingExports.Suppliers(false, lst, mExportID, mExportID, Enums.ReportAccountingType.Daily);
					if (result)	{
						foreach (Newtonsoft.Json.Linq.JObject supplier in suppliers) {
							addCustomer(TranType.Supplier, supplier["AccountNumber"].ToString(), supplier["Name"].ToString(), supplier["PostalAddress01"].ToString(),
							supplier["PostalAddress02"].ToString(), supplier["PostalAddress03"].ToString(), supplier["PostalAddress04"].ToString(),
							supplier["PostalAddress05"].ToString(), supplier["Telephone"].ToString(), supplier["Fax"].ToString(), supplier["TaxReference"].ToString(),
							supplier["Mobile"].ToString(), supplier["Email"].ToString(), true);
						}
					}
					
					lst = new List<Newtonsoft.Json.Linq.JObject>();
					List<Newtonsoft.Json.Linq.JObject> grvs;
					(result, grvs, _) = 
						 await SdlAccountingExports.SupplierInvoices(false, lst, mExportID, mExportID, -1, false);
					if (result)
					{
						foreach (Newtonsoft.Json.Linq.JObject grv in grvs) {
							foreach (var line in grv["Lines"]) {
								// The tax ID is the venue's PastelSupplierTaxID rather than the
								// line's own. TranType.Supplier makes addTransaction flip the
								// sign, so a line total of 250 is written as -250.
								addTransaction(
									TranType.Supplier,
									Convert.ToDateTime(grv["Date"]),
									grv["SupplierName"].ToString(),
									grv["OrderNumber"].ToString(),
									line["Description"].ToString(),
									Convert.ToDecimal(line["Total"]),
									SdlCache.ActiveVenue.PastelSupplierTaxID,
									Convert.ToDouble(line["TaxPercentageNonDivided"]),
									Convert.ToDecimal(line["Tax"]),
									line["Code"].ToString(),
									false,
									true
								);
							}
						}
					}
					
				}

				// Closing comes before SavePostingDate, so a failure while writing leaves the
				// posting date unsaved.
				closeWriters();
	
				// A repost keeps the original posting date; only a first export stores one, and it
				// is always saved as Daily.
				if (!rePost) {
					await SdlAccountingExports.SavePostingDate(mExportID, Enums.ReportAccountingType.Daily);
				}
			} catch (Exception exp) {
				// The error is logged with the venue and then rethrown with the original exception
				// as its inner exception, so callers only see the wrapper message.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
									   Enums.LordaliaLogType.PastelExportError,
									   "",
									   exp);
				Exception ex = new Exception("Could not export details!", exp);
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// Summary export. It returns false without creating files when PostSummaryTotals is off,
		/// or when no mapping codes load. Otherwise it writes debtors, tax invoice and credit note
		/// lines with a debtor control row, payments with balancing rows, and supplier sections,
		/// then returns true. Exceptions are logged and rethrown wrapped.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> DoExportSummary()
		{
			if (!SdlCache.ActiveVenue.PostSummaryTotals) {
                return false;
			}
			
			string strError = "";
			try {
				bool rePost=false;
				// Each accounting type checks its own table and ID column for an existing
				// DateExported. A type not listed leaves rePost false, so the posting date will be
				// saved.
				switch ((Enums.ReportAccountingType)mAccountingType) 
				{
					case Enums.ReportAccountingType.Daily:
						rePost = DBUtils.Exists("SdlAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + mExportID.ToString()).Result;
						break;
					case Enums.ReportAccountingType.Monthly:
						rePost = DBUtils.Exists("SdlMonthEnds", "WHERE DateExported IS NOT NULL AND MonthEndID=" + mExportID.ToString()).Result;
						break;
					case Enums.ReportAccountingType.Weekly:
						rePost = DBUtils.Exists("SdSalesRecon", "WHERE DateExported IS NOT NULL AND SalesReconID=" + mExportID.ToString()).Result;
						break;
						
				}
				
				// The mapping codes are loaded before createWriters, so a missing mapping leaves
				// no files open.
				var (mappings, error) = await SdlAccountingExports.GetMapping("");
				strError = error;

				if (mappings == null || mappings.Count <= 0) {
					if(string.IsNullOrEmpty(strError)) {
						strError = "Error loading mapping codes";
					}
					return false;
				}

				createWriters();
				
				Infrastructure.Common.Structs.AccountingExportStruct data = new Infrastructure.Common.Structs.AccountingExportStruct();
				// Daily data comes from GetAccountingExportData; Monthly and Weekly come from
				// GarletorMonthEnds. Any other type keeps the default struct.
				if (mAccountingType == (int)Enums.ReportAccountingType.Daily) {
					var tmp = await SdlAccountingExports.GetAccountingExportData(mExportID);
					data = tmp.Item1;
				}
				switch ((Enums.ReportAccountingType)mAccountingType) 
				{
					case Enums.ReportAccountingType.Monthly:
						data = await GarletorMonthEnds.GetAcountingSummaryData(Enums.ReportAccountingType.Monthly, mExportID);
						break;
					case Enums.ReportAccountingType.Weekly:
						data = await GarletorMonthEnds.GetAcountingSummaryData(Enums.ReportAccountingType.Weekly, mExportID);
						break;
						
				}
				
                // Here the export date is the close date from the loaded balances, not
                // mExportDate.
                var accPostData = new Infrastructure.Common.Structs.AccountingPostData()
				{
					ExportID = mExportID,
					ExportDate = data.Balances.CloseDate,
					ReportAccountingType = (Enums.ReportAccountingType)mAccountingType
				};
				accPostData.LineItems = SdlAccountingExports.DoSummaryTotals(data, (Enums.ReportAccountingType)mAccountingType, mExportID);
	
				//
				// Debtors
				//
				List<Newtonsoft.Json.Linq.JObject> lst = new List<Newtonsoft.Json.Linq.JObject>();
				(bool result, var debtors) = (true, new List<Newtonsoft.Json.Linq.JObject>());

				// Each section below overwrites result and strError, so only the outcome of the
				// latest call remains in them.
				var tmpResult = await SdlAccountingExports.Debtors(false, lst, mExportID, mExportID);
				result = tmpResult.Item1;
				debtors = tmpResult.Item2;
				strError = tmpResult.Item3;
				if (result && !SdlCache.ListIsNullOrEmpty(debtors)) {
					foreach (Newtonsoft.Json.Linq.JObject debtor in debtors) {
						addCustomer(TranType.Debtor, debtor["AccountNumber"].ToString(), debtor["Name"].ToString(), debtor["PostalAddress01"].ToString(),
						           debtor["PostalAddress02"].ToString(), debtor["PostalAddress03"].ToString(), debtor["PostalAddress04"].ToString(),
						           debtor["PostalAddress05"].ToString(), debtor["Telephone"].ToString(), debtor["Fax"].ToString(), debtor["TaxReference"].ToString(),
						           debtor["Mobile"].ToString(), debtor["Email"].ToString(), true);
					}
				}
	
				//
				// Debtor Transactions
				//
				// Tax Invoices
				lst = new List<Newtonsoft.Json.Linq.JObject>();

				// The summary tax invoice arrives as a single object holding all its lines. That
				// object is reused below as the running total for the debtor control row.
				var objClass1 = new Newtonsoft.Json.Linq.JObject();
				var tmpResult2 = 
					await SdlAccountingExports.TaxInvoicesNew(accPostData, mappings, objClass1, false);
                
				result = tmpResult2.Item1;
				objClass1 = tmpResult2.Item2;
				strError = tmpResult2.Item3;
				
				if (result && !objClass1.IsNullOrEmpty() && !objClass1["Lines"].IsNullOrEmpty()) {
						foreach (var line in objClass1["Lines"]) {
							// The signs here are the reverse of DoExport: invoice line totals and
							// taxes are negated, so a line total of 300 is written as -300.
							addTransaction(
								Convert.ToBoolean(line["IsCharge"]) ? TranType.Sale : TranType.Receipt,
								Convert.ToDateTime(objClass1["DueDate"]),
								objClass1["Debtor"].ToString(),
								objClass1["InvoiceID"].ToString(),
                                line["Description"].ToString(),
								Convert.ToDecimal(line["Total"]) * (-1),
								Convert.ToInt32(line["TaxID"]),
								Convert.ToDouble(line["TaxPercentageNonDivided"]),
								Convert.ToDecimal(line["Tax"]) * (-1),
								line["Code"].ToString(),
								Convert.ToBoolean(line["pIsAccom"]),
								false,
								Utils.JsonExtensions.GetValue<string>(line["RevCentre"]),
                                Utils.JsonExtensions.GetValue <string>(line["TaxTypeCode"])
							);
						}
				}
                
				// Credit Notes
				lst = new List<Newtonsoft.Json.Linq.JObject>();
				var creditNotes = new List<Newtonsoft.Json.Linq.JObject>();
				var credits = new List<Newtonsoft.Json.Linq.JObject>();
				var tmpResult3 = 
					await SdlAccountingExports.CreditNotesNew(accPostData, mappings, lst, false);
                
				result = tmpResult3.Item1;
				credits = tmpResult3.Item2;
				strError = tmpResult3.Item3;
                
				if (result && !SdlCache.ListIsNullOrEmpty(credits)) {
					foreach (Newtonsoft.Json.Linq.JObject credit in credits) {
						if (!credit.IsNullOrEmpty() && !credit["Lines"].IsNullOrEmpty()) {
							// The running totals start from the current invoice object totals, and
							// they are stored back into it after each credit. Repeated credits
							// therefore build on each other.
							decimal tot = objClass1 != null ? Convert.ToDecimal(objClass1["Total"]) : 0;
							decimal totTax = objClass1 != null ? Convert.ToDecimal(objClass1["TotalTax"]) : 0;
							
							foreach (var line in credit["Lines"]) {
								addTransaction(
									Convert.ToBoolean(line["IsCharge"]) ? TranType.Sale : TranType.Receipt,
									Convert.ToDateTime(credit["DueDate"]),
									credit["Debtor"].ToString(),
									credit["Reference"].ToString(),
								    line["Description"].ToString(),
									Convert.ToDecimal(line["Total"]),
									Convert.ToInt32(line["TaxID"]),
									Convert.ToDouble(line["TaxPercentageNonDivided"]),
									Convert.ToDecimal(line["Tax"]),
									line["Code"].ToString(),
									Convert.ToBoolean(line["pIsAccom"]),
									false,
									Utils.JsonExtensions.GetValue<string>(line["RevCentre"]),
                                    Utils.JsonExtensions.GetValue<string>(line["TaxTypeCode"])
								);
								
								// Only charge lines reduce the totals. For example, an invoice
								// Total of 1000 with credit charge lines of 200 and 50 leaves a
								// Total of 750.
								if (Convert.ToBoolean(line["IsCharge"])) {
									tot += Convert.ToDecimal(line["Total"]) * (-1);
									totTax += Convert.ToDecimal(line["Tax"]) * (-1);
								}
							}
							if (objClass1 != null) {
								objClass1["Total"] = tot;
								objClass1["TotalTax"] = totTax;
							}
						}
					}
				}

				// Writes one sales row to the debtor control account carrying the invoice total
				// after credits, with that account used as both the description and the GL code.
				if (objClass1 != null) {
				    string taxDesc = "";
					int taxID = -1;
				    double taxPerc = 0;
					// The default tax is looked up only when tax is non-zero. taxDesc becomes the
					// name, then " - ", then the percentage, for example "VAT - 15", and it stays
					// empty when the tax has no name.
					if (Convert.ToDecimal(objClass1["TotalTax"]) != 0) {
						taxID = SdhTaxes.GetDefaultTaxID();
						Infrastructure.Common.Structs.TaxInfo taxInfo = SdhTaxes.GetTaxInfo(taxID);
						if (!string.IsNullOrEmpty(taxInfo.mName)) {
							taxDesc = taxInfo.mName + " - " + taxInfo.mPercentage.ToString();
						}
						taxPerc = taxInfo.mPercentage;
					}
					
					addTransaction(
						TranType.Sale,
						Convert.ToDateTime(objClass1["DueDate"]),
						objClass1["Debtor"].ToString(),
						objClass1["InvoiceID"].ToString(),
						SdlCache.ActiveVenue.PastelDebtorControlAccount,
						Convert.ToDecimal(objClass1["Total"]),
						taxID,
						taxPerc,
						Convert.ToDecimal(objClass1["TotalTax"]),
						SdlCache.ActiveVenue.PastelDebtorControlAccount, // we will also use main control account for tax 
						false,
						false,
                        "",
                        taxDesc
					);
				}
				
				// Payments
				lst = new List<Newtonsoft.Json.Linq.JObject>();
				var pays = new List<Newtonsoft.Json.Linq.JObject>();
				var tmpResult4 = await SdlAccountingExports.PaymentsNew(accPostData, mappings, lst, false);
                
				result = tmpResult4.Item1;
				pays = tmpResult4.Item2;
				strError = tmpResult4.Item3;
                
				if (result && !SdlCache.ListIsNullOrEmpty(pays))
				{
					// Deposits and ordinary payments are summed separately, so each group can get
					// its own balancing row.
					decimal depTotals = 0;
					decimal paysTot = 0;

					foreach (Newtonsoft.Json.Linq.JObject pay in pays) {
						string glCode = pay["GLCode"].ToString();
						string glDesc = pay["GLDesc"].ToString();
						string debtor = pay["Debtor"].ToString();
						decimal amt = Convert.ToDecimal(pay["Total"]);
						// The amount is negated unless PaymentTypeID is present and equals 31. A
						// Total of 100 of another type gives amt -100, which is written below as
						// 100 and added to paysTot as -100.
						if ((pay["PaymentTypeID"] == null) || ((int)pay["PaymentTypeID"] != 31)) {
							amt *= -Decimal.One;
						}
						// Deposit rows take the deposit description and account when those
						// settings are non-empty, and they add to depTotals instead of paysTot.
						if (Convert.ToBoolean(pay["IsDeposit"])) {
							glDesc = string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositDescription) ? glDesc : SdlCache.ActiveVenue.PastelGLDepositDescription;
							if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositCode)) {
								debtor = SdlCache.ActiveVenue.PastelGLDepositCode;
							}
							depTotals += amt;
						} else {
							paysTot += amt;
						}


						// The row amount is the opposite of what was added to the group total, so
						// each group's rows and its balancing row sum to zero.
						addTransaction(
							TranType.Receipt,
							Convert.ToDateTime(pay["Date"]),
							debtor,
							pay["InvoiceID"].ToString(),
							glDesc,
							amt * (-1),
							-1,
							0.0,
							0,
							glCode,
							false,
							false
						);
					}
					// The balancing receipt row on the debtor control account is dated at the
					// export date and referenced by the export ID; it is skipped when the sum is
					// zero.
					if (paysTot != 0) {
						 addTransaction(
							TranType.Receipt,
							mExportDate,
							SdlCache.ActiveVenue.PastelDebtorControlAccount,
							mExportID.ToString(),
							SdlCache.ActiveVenue.PastelDebtorControlAccount,
							paysTot,
							-1,
							0.0,
							0,
							SdlCache.ActiveVenue.PastelDebtorControlAccount,
							false,
							false
						);
					}
					// The deposit balancing row uses PastelGLDepositCode as account, description
					// and GL code.
					if (depTotals != 0) {
						 addTransaction(
							TranType.Receipt,
							mExportDate,
							SdlCache.ActiveVenue.PastelGLDepositCode,
							mExportID.ToString(),
							SdlCache.ActiveVenue.PastelGLDepositCode,
							depTotals,
							-1,
							0.0,
							0,
							SdlCache.ActiveVenue.PastelGLDepositCode,
							false,
							false
						);
					}
				}

				//
				// Suppliers
				//
				if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs) {
					// Suppliers
					lst = new List<Newtonsoft.Json.Linq.JObject>();
					// The supplier master rows use this instance's accounting type, not the fixed
					// Daily used by DoExport.
					List<Newtonsoft.Json.Linq.JObject> suppliers;
					(result, suppliers, strError) = 
						 await SdlAccountingExports.Suppliers(false, lst, mExportID, mExportID, 
						                                    (Enums.ReportAccountingType)mAccountingType);
					if (result && !SdlCache.ListIsNullOrEmpty(suppliers))
					{
						foreach (Newtonsoft.Json.Linq.JObject supplier in suppliers) {
							addCustomer(TranType.Supplier, supplier["AccountNumber"].ToString(), supplier["Name"].ToString(), supplier["PostalAddress01"].ToString(),
							   supplier["PostalAddress02"].ToString(), supplier["PostalAddress03"].ToString(), supplier["PostalAddress04"].ToString(),
							   supplier["PostalAddress05"].ToString(), supplier["Telephone"].ToString(), supplier["Fax"].ToString(), supplier["TaxReference"].ToString(),
							   supplier["Mobile"].ToString(), supplier["Email"].ToString(), true);
						}
					}
					
					// Supplier Invoices
					lst = new List<Newtonsoft.Json.Linq.JObject>();
					List<Newtonsoft.Json.Linq.JObject> grvs;
					(result, grvs, strError) = 
						await SdlAccountingExports.SupplierInvoicesNew(accPostData, mappings, data, lst, false);
					// Unlike DoExport, the GL code comes from each line's GLAccount and the tax ID
					// from the line itself. The supplier sign flip still applies in
					// addTransaction.
					if (result && !SdlCache.ListIsNullOrEmpty(grvs)) {
						foreach (Newtonsoft.Json.Linq.JObject grv in grvs) {
							if (!grv.IsNullOrEmpty() && !grv["Lines"].IsNullOrEmpty()) {
								foreach (var line in grv["Lines"]) {
									addTransaction(
										TranType.Supplier,
										Convert.ToDateTime(grv["Date"]),
										grv["SupplierName"].ToString(),
										grv["OrderNumber"].ToString(),
										line["Description"].ToString(),
										Convert.ToDecimal(line["Total"]),
										Convert.ToInt32(line["TaxID"]),
										Convert.ToDouble(line["TaxPercentageNonDivided"]),
										Convert.ToDecimal(line["Tax"]),
										line["GLAccount"].ToString(),
										false,
										false,
										Utils.JsonExtensions.GetValue<string>(line["TaxTypeCode"])
									);
								}
							}
						}
					}
					
					// Supplier Credit Notes
					lst = new List<Newtonsoft.Json.Linq.JObject>();
					List<Newtonsoft.Json.Linq.JObject> creds;
					(result, creds, strError) = 
						await SdlAccountingExports.SupplierCreditNotesNew(accPostData, mappings, data, lst, false);
					// Supplier credit notes are read the same way as supplier invoices and also go
					// to the supplier invoices file. Any sign difference must already be present
					// in the returned line totals.
					if (result && !SdlCache.ListIsNullOrEmpty(creds)) {
						foreach (Newtonsoft.Json.Linq.JObject cred in creds) {
							if (!cred.IsNullOrEmpty() && !cred["Lines"].IsNullOrEmpty()) {
								foreach (var line in cred["Lines"]) {
									addTransaction(
										TranType.Supplier,
										Convert.ToDateTime(cred["Date"]),
										cred["SupplierName"].ToString(),
										cred["OrderNumber"].ToString(),
										line["Description"].ToString(),
										Convert.ToDecimal(line["Total"]),
										Convert.ToInt32(line["TaxID"]),
										Convert.ToDouble(line["TaxPercentageNonDivided"]),
										Convert.ToDecimal(line["Tax"]),
										line["GLAccount"].ToString(),
										false,
										false,
										Utils.JsonExtensions.GetValue<string>(line["TaxTypeCode"])
									);
								}
							}
						}
					}
				}

				// Closing comes before the posting date is saved, so the date is recorded only
				// after every file has been written.
				closeWriters();
	
				if (!rePost) {
					await SdlAccountingExports.SavePostingDate(mExportID, (Enums.ReportAccountingType)mAccountingType);
				}
			} catch (Exception exp) {
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
									   Enums.LordaliaLogType.PastelExportError,
									   "",
									   exp);
				Exception ex = new Exception("Could not export details!", exp);
				throw ex;
			}
			return true;
		}
		/// <summary>
		/// Fills every customer column and writes the row to the debtors or suppliers file. Sale or
		/// Receipt match neither branch, so nothing is written for them. Every call in this class
		/// passes true for pIsCompany.
		/// </summary>
		private void addCustomer(TranType pTranType, string mFolio, string mCustDetails, string mAddress1, string mAddress2, string mAddress3, string mAddress4, string mAddress5, string mTelNo, string mFaxNo, string mVatno, string mCelno, string mEmail, bool pIsCompany)
		{
			// The account code is upper-cased, trimmed and cut to 6 characters, so "  abc12345 "
			// becomes "ABC123".
			mCustomerCursor.tInfo01 = getSubstring(mFolio.ToUpper(), 6);
			// Commas in the name become spaces before it is cut to 40 characters.
			mCustomerCursor.tInfo02 = getSubstring(mCustDetails.Replace(",", " "), 40);
			mCustomerCursor.tInfo031 = getSubstring(mAddress1, 30);
			mCustomerCursor.tInfo032 = getSubstring(mAddress2, 30);
			mCustomerCursor.tInfo033 = getSubstring(mAddress3, 30);
			mCustomerCursor.tInfo034 = getSubstring(mAddress4, 30);
			mCustomerCursor.tInfo035 = getSubstring(mAddress5, 30);
			mCustomerCursor.tInfo04 = getSubstring(mTelNo, 16);
			mCustomerCursor.tInfo05 = getSubstring(mFaxNo, 16);
			mCustomerCursor.tInfo06 = "";
			mCustomerCursor.tInfo07 = "0";
			mCustomerCursor.tInfo08 = "00";
			mCustomerCursor.tInfo09 = "1";
			mCustomerCursor.tInfo10 = "";
			mCustomerCursor.tInfo111 = "";
			mCustomerCursor.tInfo112 = "";
			mCustomerCursor.tInfo113 = "";
			mCustomerCursor.tInfo114 = "";
			mCustomerCursor.tInfo115 = "";
			mCustomerCursor.tInfo12 = "N";
			mCustomerCursor.tInfo13 = "0";
			mCustomerCursor.tInfo14 = "Y";
			mCustomerCursor.tInfo15 = "1";
			mCustomerCursor.tInfo16 = "Y";
			// Only the first two characters of the venue's category are kept.
			mCustomerCursor.tInfo17 = getSubstring(SdlCache.ActiveVenue.PastelCategory.ToString(), 2);
			mCustomerCursor.tInfo18 = "00";
			mCustomerCursor.tInfo19 = "30";
			mCustomerCursor.tInfo20 = "999000";
			mCustomerCursor.tInfo211 = "";
			mCustomerCursor.tInfo212 = "";
			mCustomerCursor.tInfo213 = "";
			mCustomerCursor.tInfo214 = "";
			mCustomerCursor.tInfo215 = "";
			mCustomerCursor.tInfo22 = getSubstring(mVatno, 20);
			mCustomerCursor.tInfo23 = "N";
			mCustomerCursor.tInfo24 = getSubstring(mCelno, 16);
			mCustomerCursor.tInfo25 = getSubstring(mEmail, 52);
			mCustomerCursor.tInfo26 = "3";
			mCustomerCursor.tInfo27 = "1";
			mCustomerCursor.tInfo28 = "";
			mCustomerCursor.tInfo29 = "";
			mCustomerCursor.tInfo30 = "";
			mCustomerCursor.tInfo31 = "0";
			mCustomerCursor.tInfo32 = "N";
			mCustomerCursor.tInfo33 = "N";
			mCustomerCursor.tInfo34 = "";
			mCustomerCursor.tInfo35 = "";
			mCustomerCursor.tInfo36 = "";
			mCustomerCursor.tInfo37 = "";
			// A company writes "N" here and anything else writes "Y"; with the shown calls this is
			// always "N".
			mCustomerCursor.tInfo38 = pIsCompany ? "N" : "Y";
			mCustomerCursor.tInfo39 = "";
			mCustomerCursor.tInfo40 = "";
			mCustomerCursor.tInfo41 = "";
			mCustomerCursor.tInfo42 = ""; 

			if (pTranType == TranType.Debtor) {
				writeCustomerFile(mCustomerSR);
			} else if (pTranType == TranType.Supplier) {
				writeCustomerFile(mSupplierSR);
			}
		}

		/// <summary>
		/// Maps a calendar month to a period counted from the month after YearEnd. With YearEnd 2,
		/// March gives 1, January gives 1 + 12 - 2 = 11 and February gives 12.
		/// </summary>
		private int getPeriod(DateTime pEffDate)
		{
			int iPeriod;

			if (pEffDate.Month <= SdlCache.ActiveVenue.YearEnd) {
				iPeriod = pEffDate.Month + 12 - SdlCache.ActiveVenue.YearEnd;
			} else {
				iPeriod = pEffDate.Month - SdlCache.ActiveVenue.YearEnd;
			}
			return iPeriod;
		}

		/// <summary>
		/// Fills the transaction cursor and writes one row to the file that matches the type;
		/// Debtor matches no branch and writes nothing. Callers choose signs, and a Supplier amount
		/// is negated here once more.
		/// </summary>
		private void addTransaction(TranType pTranType, DateTime pDate, string pDebtor, string pInvResID, string pDescription, decimal pAmount, int pVatID, double pVatPerc, decimal pVatAmount, string pGLAccount, bool pIsAccom, bool pIsWriteOff,
            string pRevCentre = "", string pTaxAccount = "")
		{
			// The currency code is looked up again on every call; when none is found, both
			// currency columns are empty.
			var code = new CurrencyCodes.CurrencyCodes();
			var currCode = code.GetCurrencyCode(SdlCache.ActiveVenue.CurrencyNumber);

			mTransactionCursor.tInfo02 = mExportID.ToString();
			// The reference column joins the given reference and the description with "-", so an
			// empty reference gives a leading hyphen.
			mTransactionCursor.tInfo03 = pInvResID + "-" + pDescription;
			mTransactionCursor.tInfo05 = 0;
			mTransactionCursor.tInfo06 = pGLAccount;
			// The amount fills both tInfo08 and tInfo11, negated for suppliers. tInfo09 is always
			// 0.00M, which keeps its two decimal places when written.
			mTransactionCursor.tInfo08 = pTranType == TranType.Supplier ? Decimal.MinusOne * pAmount : pAmount;
			mTransactionCursor.tInfo09 = 0.00M;
			mTransactionCursor.tInfo11 = pTranType == TranType.Supplier ? Decimal.MinusOne * pAmount : pAmount;
			mTransactionCursor.tInfo12 = currCode != null ? currCode.Code : "";
			mTransactionCursor.tInfo14 = currCode != null ? currCode.Code : "";
			// Dates are written as dd/MM/yyyy, padded through alterDate, for example 07/03
			// followed by the year; the same value fills tInfo22.
			mTransactionCursor.tInfo15 = alterDate(pDate.Day) + "/" + alterDate(pDate.Month) + "/" + pDate.Year.ToString();
			mTransactionCursor.tInfo16 = 1;
			mTransactionCursor.tInfo17 = 0;
			mTransactionCursor.tInfo20 = pDescription;
			mTransactionCursor.tInfo22 = alterDate(pDate.Day) + "/" + alterDate(pDate.Month) + "/" + pDate.Year.ToString();
			mTransactionCursor.tInfo26 = 0;
			mTransactionCursor.tInfo27 = 0;
			mTransactionCursor.tInfo29 = 0;

			// Sales go to the sales file, receipts to the receipts file, and supplier rows to the
			// supplier invoices file.
			if (pTranType == TranType.Sale) {
				writeTransactionFile(mChargeSR);
			} else if (pTranType == TranType.Receipt) {
				writeTransactionFile(mPaymentSR);
			} else if (pTranType == TranType.Supplier) {
				writeTransactionFile(mSupplierInvoiceSR);
			}

		}

		/// <summary>
		/// Writes one line in which each field is wrapped in double quotes and separated by commas,
		/// for example "A","B". Quote characters inside values are not escaped.
		/// </summary>
		private void writeCustomerFile(System.IO.StreamWriter sr)
		{
			sr.WriteLine("\"" + mCustomerCursor.tInfo01 + stringQuotes() + 
			        mCustomerCursor.tInfo02 + stringQuotes() + 
			        stringNA(mCustomerCursor.tInfo031) + stringQuotes() + 
			        stringNA(mCustomerCursor.tInfo032) + stringQuotes() + 
			        stringNA(mCustomerCursor.tInfo033) + stringQuotes() + 
			        stringNA(mCustomerCursor.tInfo034) + stringQuotes() + 
			        stringNA(mCustomerCursor.tInfo035) + stringQuotes() + 
			        stringNA(mCustomerCursor.tInfo04) + stringQuotes() + 
			        stringNA(mCustomerCursor.tInfo05) + stringQuotes() + 
			        stringNA(mCustomerCursor.tInfo06) + stringQuotes() + 
			        mCustomerCursor.tInfo07 + stringQuotes() + 
			        mCustomerCursor.tInfo08 + stringQuotes() +
			        mCustomerCursor.tInfo09 + stringQuotes() +
			        mCustomerCursor.tInfo10 + stringQuotes() + 
			        mCustomerCursor.tInfo111 + stringQuotes() +
			        mCustomerCursor.tInfo112 + stringQuotes() +
			        mCustomerCursor.tInfo113 + stringQuotes() +
			        mCustomerCursor.tInfo114 + stringQuotes() +
			        mCustomerCursor.tInfo115 + stringQuotes() +
			        mCustomerCursor.tInfo12 + stringQuotes() +
			        mCustomerCursor.tInfo13 + stringQuotes() +
			        mCustomerCursor.tInfo14 + stringQuotes() +
			        mCustomerCursor.tInfo15 + stringQuotes() +
			        mCustomerCursor.tInfo16 + stringQuotes() +
			        mCustomerCursor.tInfo17 + stringQuotes() +
			        mCustomerCursor.tInfo18 + stringQuotes() +
			        mCustomerCursor.tInfo19 + stringQuotes() +
			        mCustomerCursor.tInfo20 + stringQuotes() +
			        mCustomerCursor.tInfo211 + stringQuotes() +
			        mCustomerCursor.tInfo212 + stringQuotes() +
			        mCustomerCursor.tInfo213 + stringQuotes() +
			        mCustomerCursor.tInfo214 + stringQuotes() +
			        mCustomerCursor.tInfo215 + stringQuotes() +
			        mCustomerCursor.tInfo22 + stringQuotes() +
			        mCustomerCursor.tInfo23 + stringQuotes() +
			        mCustomerCursor.tInfo24 + stringQuotes() +
			        mCustomerCursor.tInfo25 + stringQuotes() +
			        mCustomerCursor.tInfo26 + stringQuotes() +
			        mCustomerCursor.tInfo27 + stringQuotes() +
			        mCustomerCursor.tInfo28 + stringQuotes() +
			        mCustomerCursor.tInfo29 + stringQuotes() +
			        mCustomerCursor.tInfo30 + stringQuotes() +
			        mCustomerCursor.tInfo31 + stringQuotes() +
			        mCustomerCursor.tInfo32 + stringQuotes() +
			        mCustomerCursor.tInfo33 + stringQuotes() +
			        mCustomerCursor.tInfo34 + stringQuotes() +
			        mCustomerCursor.tInfo35 + stringQuotes() +
			        mCustomerCursor.tInfo36 + stringQuotes() +
			        mCustomerCursor.tInfo37 + stringQuotes() +
			        mCustomerCursor.tInfo38 + stringQuotes() +
			        mCustomerCursor.tInfo39 + stringQuotes() +
			        mCustomerCursor.tInfo40 + stringQuotes() +
			        mCustomerCursor.tInfo41 + stringQuotes() +
			        mCustomerCursor.tInfo42 + "\"");
		}

		/// <summary>
		/// Numbers are written with ToString(), so the decimal separator follows the current
		/// culture. Columns that are never assigned are written as empty strings or 0.
		/// </summary>
		private void writeTransactionFile(System.IO.StreamWriter sr)
		{
			sr.WriteLine("\"" + mTransactionCursor.tInfo01.ToString() + stringQuotes() + 
				mTransactionCursor.tInfo02 + stringQuotes() +
				mTransactionCursor.tInfo03 + stringQuotes() +
				mTransactionCursor.tInfo04 + stringQuotes() +
				mTransactionCursor.tInfo05.ToString() + stringQuotes() +
				mTransactionCursor.tInfo06 + stringQuotes() +
				mTransactionCursor.tInfo07 + stringQuotes() +
				mTransactionCursor.tInfo08.ToString() + stringQuotes() +
				mTransactionCursor.tInfo09.ToString() + stringQuotes() +
				mTransactionCursor.tInfo10 + stringQuotes() +
				mTransactionCursor.tInfo11.ToString() + stringQuotes() +
				mTransactionCursor.tInfo12 + stringQuotes() +
				mTransactionCursor.tInfo13 + stringQuotes() +
				mTransactionCursor.tInfo14 + stringQuotes() +
				mTransactionCursor.tInfo15 + stringQuotes() +
				mTransactionCursor.tInfo16.ToString() + stringQuotes() +
				mTransactionCursor.tInfo17.ToString() + stringQuotes() +
				mTransactionCursor.tInfo18 + stringQuotes() +
				mTransactionCursor.tInfo19 + stringQuotes() +
				mTransactionCursor.tInfo20 + stringQuotes() +
				mTransactionCursor.tInfo21 + stringQuotes() +
				mTransactionCursor.tInfo22 + stringQuotes() +
				mTransactionCursor.tInfo23 + stringQuotes() +
				mTransactionCursor.tInfo24 + stringQuotes() +
				mTransactionCursor.tInfo25 + stringQuotes() +
				mTransactionCursor.tInfo26.ToString() + stringQuotes() +
				mTransactionCursor.tInfo27.ToString() + stringQuotes() +
				mTransactionCursor.tInfo28 + stringQuotes() +
				mTransactionCursor.tInfo29.ToString() + "\"");	
		}

		/// <summary>
		/// Trims the value and keeps at most lenght characters from the left; a null input throws
		/// on Trim.
		/// </summary>
		private string getSubstring(string tStr, int lenght)
		{
			string tempStr;

			if (tStr.Trim().Length > lenght) {
				tempStr = tStr.Trim().Substring(0, lenght);
			} else {
				tempStr = tStr.Trim();
			}
			return tempStr.Trim();
		}

		/// <summary>
		/// Turns null into an empty string and leaves any other value unchanged.
		/// </summary>
		private string stringNA(string pString)
		{
			if (string.IsNullOrEmpty(pString)){
				return "";
			} else {
				return pString;
			}
		}

		/// <summary>
		/// Closes one quoted field and opens the next one.
		/// </summary>
		private string stringQuotes()
		{
			return "\",\"";
		}
		
		/// <summary>
		/// Pads values below 10 with one leading zero, so 7 becomes "07" and 12 stays "12".
		/// </summary>
		private string alterDate(int pDte)
		{
			string tempStr;
			
			if (pDte < 10){
				tempStr = "0" + pDte.ToString();
			} else {
				tempStr = pDte.ToString();
			}
			return tempStr;
		}

		/// <summary>
		/// Meant to be called after an export method has closed the writers, so that the zipped
		/// files are complete.
		/// </summary>
		public byte[] DownloadZipFile()
		{
			return mExportFileHandler.GetExportAsZipFileBytes("AccountingPastelExport.zip");
		}

	}
}
