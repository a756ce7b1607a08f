/*
 * Writes an accounting export for one closed export ID as a set of quoted comma-separated files:
 * debtor and supplier master rows, plus sale, receipt and supplier transaction rows. The caller
 * can then fetch the files as a zip. DoExport and DoExportSummary each open the writers with
 * createWriters and pull record lists from SdlAccountingExports section by section. They feed each
 * record through addCustomer or addTransaction, then close the writers and save the posting date
 * unless the export was already posted. addCustomer and addTransaction each fill one shared cursor
 * struct and pass it to writeCustomerFile or writeTransactionFile, which pick the file and column
 * layout from the active venue's AccountingSystem. Settings read from GarletorCache.ActiveVenue
 * decide which files exist, which sections run and how amounts and tax codes are written, so they
 * must not change while an export is open.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    /// <summary>
    /// One instance serves one export ID. The writers and both cursors are instance fields shared
    /// by every method, so calls on the same instance must not overlap or their rows would
    /// interleave.
    /// </summary>
    public class GarletorPastelSageExport
    {
        /// <summary>
        /// Used as both the from and the to ID in every SdlAccountingExports fetch. It is also the
        /// reference of the summary control receipts and the key for checking whether DateExported
        /// is already set.
        /// </summary>
        private int mExportID;
        /// <summary>
        /// Set only by the two-argument constructor and stays 0 with the other one. DoExportSummary
        /// uses it to pick its data source, the supplier query type and the posting-date type;
        /// DoExport never reads it.
        /// </summary>
        private int mAccountingType;
        /// <summary>
        /// Closing accounting date fetched in the constructor. It stamps the output file names and
        /// gives every transaction row its period. In DoExport it marks later-effective payments as
        /// deposits, and it dates the summary control receipts.
        /// </summary>
        private DateTime mExportDate;

        /// <summary>
        /// Opened by createWriters and closed by closeWriters under the same venue tests. The
        /// debtor writer opens only when AccountingSystem is not Pastel; the two supplier writers
        /// open only when PastelExludeSuppliersGRVs is false. A writer that is not opened stays
        /// null.
        /// </summary>
        private StreamWriter mCustomerSR;
        private StreamWriter mSupplierSR;
        /// <summary>
        /// Sale rows go to the charge writer and receipt rows to the payment writer. createWriters
        /// opens both unconditionally.
        /// </summary>
        private StreamWriter mChargeSR;
        private StreamWriter mPaymentSR;
        private StreamWriter mSupplierInvoiceSR;

        private SdlGLCode mGLCode = new SdlGLCode();
        private SdlContactModel mCustomer = new SdlContactModel(GarletorCache.ActiveVenue.VenueID);
        private SdlAccountModel mAccount = new SdlAccountModel();

        /// <summary>
        /// Supplies the export folder path and the zip bytes returned by DownloadZipFile. Its
        /// DeleteExportFiles is called in createWriters before any new writer exists.
        /// </summary>
        private PastelSageFileHandler mExportFileHandler = new PastelSageFileHandler();

        /// <summary>
        /// Buffer for one master row. addCustomer overwrites every field on each call, and
        /// writeCustomerFile writes all 54 fields in declaration order. A field added here must
        /// therefore be set and written in both places to keep the column count.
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
        /// Shared by addCustomer and writeCustomerFile; it only ever holds the row being written.
        /// </summary>
        private CustomerStruct mCustomerCursor;

        /// <summary>
        /// Selects the target file. addCustomer takes Debtor or Supplier for master rows.
        /// addTransaction takes Sale, Receipt or Supplier; no caller in this class passes Debtor to
        /// it.
        /// </summary>
        private enum TranType
        {
            Debtor,
            Sale,
            Receipt,
            Supplier
        }

        /// <summary>
        /// Buffer for one transaction row; which fields reach the file depends on the layout. The
        /// non-Pastel layout writes tInfo01 to tInfo18 in order. The Pastel layout writes a subset
        /// plus tInfo19 and tInfo20, and the Pastel supplier GRV line has a subset of its own.
        /// </summary>
        private struct TransactionStruct
        {
            public int tInfo01;
            public string tInfo02;
            public string tInfo03;
            public string tInfo04;
            public string tInfo05;
            public string tInfo06;
            public decimal tInfo07;
            public int tInfo08;
            public decimal tInfo09;
            public string tInfo10;
            public string tInfo11;
            public string tInfo12;
            public decimal tInfo13;
            public decimal tInfo14;
            public int tInfo15;
            public int tInfo16;
            public decimal tInfo17;
            public decimal tInfo18;
            public string tInfo19;
            public string tInfo20;
        }
        /// <summary>
        /// Reused for every addTransaction call, so a field a call does not assign keeps the
        /// previous row's value. For example, tInfo03 is set only for Sale, Receipt and Supplier.
        /// </summary>
        private TransactionStruct mTransactionCursor;

        /// <summary>
        /// Looks up the closing date with the CodeBEPastelSage type and blocks on the task through
        /// .Result. mAccountingType is left at 0, which only matters to DoExportSummary.
        /// </summary>
        public GarletorPastelSageExport(int pExportID)
        {
            mExportID = pExportID;
            mExportDate = SdlAccountingExports.GetClosedAccountingDate(pExportID, (int)ReportAccountingType.CodeBEPastelSage, false).Result;
            if (mCustomer == null) { mCustomer = new SdlContactModel(GarletorCache.ActiveVenue.VenueID); }
            if (mAccount == null) { mAccount = new SdlAccountModel(); }
            if (mGLCode == null) { mGLCode = new SdlGLCode(); }
        }

        /// <summary>
        /// Same closing-date lookup, but with the caller's accounting type. That type is also
        /// stored, and DoExportSummary branches on it.
        /// </summary>
        public GarletorPastelSageExport(int pExportID, int pAccountingType)
        {
            mExportID = pExportID;
            mAccountingType = pAccountingType;
            mExportDate = SdlAccountingExports.GetClosedAccountingDate(pExportID, pAccountingType, false).Result;
            if (mCustomer == null) { mCustomer = new SdlContactModel(GarletorCache.ActiveVenue.VenueID); }
            if (mAccount == null) { mAccount = new SdlAccountModel(); }
            if (mGLCode == null) { mGLCode = new SdlGLCode(); }
        }

        /// <summary>
        /// Builds each file name as export path + ddMMyyyy + kind + HHmmss + .csv from mExportDate,
        /// so all files of one run share both stamps. For example, day 5, month 3, hour 14, minute
        /// 7 and second 9 give 0503yyyySales140709.csv, with yyyy the four-digit year. Writers open
        /// in append mode, so an existing file with the same name is extended rather than replaced.
        /// </summary>
        private void createWriters()
        {
            string mDateStr;
            string mMonthTextStr;
            string mYearTextStr;
            string mTimeStr;
            string mMinuteTextStr;
            string mSecondTextStr;
            string mExportPath = mExportFileHandler.GetExportPath();

            // Creates the folder on first use so the StreamWriter constructors below do not fail
            // on a missing directory.
            if (!Directory.Exists(mExportPath)) { Directory.CreateDirectory(mExportPath); }

            //main accdate
            string mDateTextStr = alterDate(mExportDate.Day);
            mMonthTextStr = alterDate(mExportDate.Month);
            mYearTextStr = mExportDate.Year.ToString();
            mDateStr = mDateTextStr + mMonthTextStr + mYearTextStr;
            //main acctime
            string mHourTextStr = alterDate(mExportDate.Hour);
            mMinuteTextStr = alterDate(mExportDate.Minute);
            mSecondTextStr = alterDate(mExportDate.Second);
            mTimeStr = mHourTextStr + mMinuteTextStr + mSecondTextStr;

            // Called before any writer of this run is opened, so whatever it removes from the
            // export folder cannot include files this run creates.
            mExportFileHandler.DeleteExportFiles();
            // With AccountingSystems.Pastel no debtor file is created and mCustomerSR stays null;
            // closeWriters skips it by the same test.
            if (GarletorCache.ActiveVenue.AccountingSystem != (int)Infrastructure.Common.Enums.AccountingSystems.Pastel)
            {
                mCustomerSR = new StreamWriter(mExportPath + mDateStr.Trim() + "Debtors" + mTimeStr.Trim() + ".csv", true);
            }
			mChargeSR = new StreamWriter(mExportPath + mDateStr.Trim() + "Sales" + mTimeStr.Trim() + ".csv", true);
            mPaymentSR = new StreamWriter(mExportPath + mDateStr.Trim() + "Receipts" + mTimeStr.Trim() + ".csv", true);
            // Supplier master and supplier invoice files exist only when the venue does not
            // exclude suppliers and GRVs. Every supplier section in both export methods is guarded
            // by the same flag.
            if (!GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs)
            {
                mSupplierSR = new StreamWriter(mExportPath + mDateStr.Trim() + "Suppliers" + mTimeStr.Trim() + ".csv", true);
                mSupplierInvoiceSR = new StreamWriter(mExportPath + mDateStr.Trim() + "SupplierInvoices" + mTimeStr.Trim() + ".csv", true);
            }
		}

        /// <summary>
        /// Closes exactly the writers createWriters opened by repeating its two venue tests.
        /// Closing flushes buffered rows to disk, so the files are incomplete until this runs.
        /// </summary>
        private void closeWriters()
        {
            if (GarletorCache.ActiveVenue.AccountingSystem != (int)Infrastructure.Common.Enums.AccountingSystems.Pastel)
            {
                mCustomerSR.Close();
            }
            mChargeSR.Close();
            mPaymentSR.Close();
            if (!GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs)
            {
                mSupplierSR.Close();
                mSupplierInvoiceSR.Close();
            }
        }

        /// <summary>
        /// Detailed export in which every record becomes its own row. Sections run in order:
        /// debtors, tax invoices, retained credits, credit notes, payments, expense allocations,
        /// then supplier masters, supplier invoices and supplier credit notes. A section whose
        /// fetch returns success false is skipped and the run continues. Returns true once all
        /// sections ran; any exception is logged as a warning and rethrown wrapped in a new
        /// Exception.
        /// </summary>
        public async Task<bool> DoExport()
        {
            try
            {
                // True when this export already has a DateExported. The files are still written in
                // that case, but SavePostingDate is not called again at the end.
                bool rePost = await DBUtils.Exists("GarletorAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + mExportID);
                createWriters();

                bool success = false;
                string error = "";
                List<JObject> jobjs = new List<JObject>();
                List<JObject> jobjs2;

                (success, jobjs, error) = await SdlAccountingExports.Debtors(false, jobjs, mExportID, mExportID);
                if (success)
                {
                    foreach (JObject jobj in jobjs)
                    {
                        addCustomer(TranType.Debtor, jobj["AccountNumber"].ToString(), jobj["Name"].ToString(),
                            jobj["PostalAddress01"].ToString(), jobj["PostalAddress02"].ToString(), jobj["PostalAddress03"].ToString(),
                            jobj["PostalAddress04"].ToString(), jobj["PostalAddress05"].ToString(), jobj["Telephone"].ToString(),
                            jobj["Fax"].ToString(), jobj["TaxReference"].ToString(), jobj["Mobile"].ToString(), jobj["Email"].ToString(), true);
                    }
                }

                jobjs = new List<JObject>();
                (success, jobjs, error) = await SdlAccountingExports.TaxInvoices(false, false, mExportID, mExportID, -1, true);
                if (success)
                {
                    foreach (JObject jobj in jobjs)
                    {
                        // A ResID above 0 prefixes the description, e.g. ResID 1234 and
                        // description Dinner give "1234 - Dinner". An AccID above 0 selects the
                        // header AccountNumber; otherwise the venue's PastelGuestControlAccount is
                        // the account.
                        int resid = (Convert.ToInt32(jobj["ResID"]));
                        int accid = (Convert.ToInt32(jobj["AccID"]));

                        foreach (JToken jt in jobj["Lines"])
                        {
                            // The tax percentage is passed as a double so addTransaction can
                            // compare it with the tax rule. pIsAccom taken from the line routes
                            // accommodation charges to the accommodation tax codes.
                            addTransaction(Convert.ToBoolean(jt["IsCharge"]) ? TranType.Sale : TranType.Receipt, Convert.ToDateTime(jobj["DueDate"]),
                                accid > 0 ? jobj["AccountNumber"].ToString() : GarletorCache.ActiveVenue.PastelGuestControlAccount,
                                jobj["InvoiceID"].ToString(), (resid > 0 ? resid + " - " : "") + jt["Description"]?.ToString(), Convert.ToDecimal(jt["Total"]),
                                Convert.ToInt32(jt["TaxID"]), Convert.ToDouble(jt["TaxPercentageNonDivided"]), Convert.ToDecimal(jt["Tax"]),
                                jt["Code"].ToString(), Convert.ToBoolean(jt["pIsAccom"]), false, Utils.JsonExtensions.GetValue<string>(jt["RevCentre"]));
                        }
                    }
                }

                jobjs = new List<JObject>();
                // Retained credits are skipped entirely when the venue excludes payments. Each one
                // becomes a Sale row built from ReportTotal and ReportTax.
                if (!GarletorCache.ActiveVenue.PastelExcludePayments)
                {
                    (success, jobjs, error) = await SdlAccountingExports.RetainedCredits(false, jobjs, mExportID, mExportID, -1);
                    if (success)
                    {
                        foreach (JObject jobj in jobjs)
                        {
                            int resid = (Convert.ToInt32(jobj["ResID"]));
                            int accid = (Convert.ToInt32(jobj["AccID"]));
                            // Retained credits always pass pIsAccom and pIsWriteOff as false, so
                            // only the rule-reference or primary tax code can apply when their tax
                            // ID is positive.
                            addTransaction(TranType.Sale, Convert.ToDateTime(jobj["Date"]), accid > 0 ? jobj["AccountNumber"].ToString() : GarletorCache.ActiveVenue.PastelGuestControlAccount,
                                jobj["InvoiceID"].ToString(), (resid > 0 ? resid + " - " : "") + jobj["Description"]?.ToString(), Convert.ToDecimal(jobj["ReportTotal"]),
                                Convert.ToInt32(jobj["TaxID"]), Convert.ToDouble(jobj["TaxPercentageNonDivided"]), Convert.ToDecimal(jobj["ReportTax"]),
                                jobj["GLCode"].ToString(), false, false, Utils.JsonExtensions.GetValue<string>(jobj["RevCentre"]));
                        }
                    }
                }

                jobjs = new List<JObject>();
                jobjs2 = new List<JObject>();
                (success, jobjs, jobjs2, error) = await SdlAccountingExports.CreditNotes(false, jobjs, jobjs2, false, mExportID, mExportID, -1, true);
                if (success)
                {
                    foreach (JObject jobj in jobjs)
                    {
                        int resid = (Convert.ToInt32(jobj["ResID"]));
                        int accid = (Convert.ToInt32(jobj["AccID"]));
                        foreach (JToken jt in jobj["Lines"])
                        {
                            addTransaction(Convert.ToBoolean(jt["IsCharge"]) ? TranType.Sale : TranType.Receipt,
                                Convert.ToDateTime(jobj["DueDate"]),
                                accid > 0 ? jobj["AccountNumber"].ToString() : GarletorCache.ActiveVenue.PastelGuestControlAccount,
                                jobj["InvoiceID"].ToString(),
                                (resid > 0 ? resid + " - " : "") + jt["Description"]?.ToString(),
                                Convert.ToDecimal(jt["Total"]) * -1,
                                Convert.ToInt32(jt["TaxID"]),
                                Convert.ToDouble(jt["TaxPercentageNonDivided"]),
                                Convert.ToDecimal(jt["Tax"]) * -1,
                                jt["Code"].ToString(), Convert.ToBoolean(jt["pIsAccom"]), false, Utils.JsonExtensions.GetValue<string>(jobj["RevCentre"]));
                        }
                    }

                    // Each jobjs2 entry is written as a negated Receipt with no tax. pVatID -1
                    // makes addTransaction keep the zero-rated tax code.
                    foreach (JObject jc in jobjs2)
                    {
                        int resid = (Convert.ToInt32(jc["ResID"]));
                        int accid = (Convert.ToInt32(jc["AccID"]));
                        addTransaction(TranType.Receipt,
                            Convert.ToDateTime(jc["Date"]),
                            accid > 0 ? jc["AccountNumber"].ToString() : GarletorCache.ActiveVenue.PastelGuestControlAccount,
                            jc["InvoiceID"].ToString(),
                            (resid > 0 ? resid + " - " : "") + jc["GLDesc"]?.ToString(),
                            Convert.ToDecimal(jc["Total"]) * -1,
                            -1,
                            0, 0,
                            jc["GLCode"].ToString(), false, false, Utils.JsonExtensions.GetValue<string>(jc["RevCentre"]));
                    }
                }

                jobjs = new List<JObject>();
                (success, jobjs, error) = await SdlAccountingExports.Payments(false, jobjs, mExportID, mExportID, -1, true);
                if (success)
                {
                    foreach (JObject jobj in jobjs)
                    {
                        int resid = (Convert.ToInt32(jobj["ResID"]));
                        int accid = (Convert.ToInt32(jobj["AccID"]));
                        string mGLCode = jobj["GLCode"].ToString();
                        string mGLDesc = jobj["GLDesc"].ToString();
                        string mDebtor = accid > 0 ? jobj["AccountNumber"].ToString() : GarletorCache.ActiveVenue.PastelGuestControlAccount;
                        // A payment effective after the closing date is treated as a deposit. The
                        // deposit description replaces GLDesc when set, and the deposit code
                        // replaces the account when set. When the deposit code is the account,
                        // addTransaction gives the row type G instead of D.
                        if (Convert.ToDateTime(jobj["DateEffective"]) > mExportDate)
                        {
                            mGLDesc = String.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelGLDepositDescription) ? mGLDesc : GarletorCache.ActiveVenue.PastelGLDepositDescription;
                            if (!String.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelGLDepositCode))
                            {
                                mDebtor = GarletorCache.ActiveVenue.PastelGLDepositCode;
                            }
                        }
                        // The payment's GLCode becomes the row's GL account, and the tax ID -1
                        // keeps the zero-rated code.
                        addTransaction(TranType.Receipt, Convert.ToDateTime(jobj["Date"]), mDebtor, 
                            resid > 0 ? resid.ToString() : "", mGLDesc, Convert.ToDecimal(jobj["Total"]) * -1,
                            -1, 0, 0, mGLCode, false, false);
                    }
                }

                jobjs = new List<JObject>();
                (success, jobjs, error) = await SdlAccountingExports.ExpenseAllocations(false, jobjs, mExportID, mExportID, -1);
				if (success)
				{
					foreach (JObject jc in jobjs)
					{
						int resid = (Convert.ToInt32(jc["ResID"]));
                        int accid = (Convert.ToInt32(jc["AccID"]));
                        addTransaction(TranType.Sale, Convert.ToDateTime(jc["Date"]), accid > 0 ? jc["AccountNumber"].ToString() : GarletorCache.ActiveVenue.PastelGuestControlAccount,
                            resid > 0 ? resid.ToString() : "", jc["GLDesc"].ToString(),
							Convert.ToDecimal(jc["Total"]), Convert.ToInt32(jc["TaxID"]), Convert.ToDouble(jc["TaxPercentageNonDivided"]) ,Convert.ToDecimal(jc["Tax"]),
							jc["GLCode"].ToString(), false, false);
					}
				}

				// Uses the same venue test as createWriters, so these supplier sections only run
				// when the supplier writers were opened.
				if (!GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs)
                {
                    jobjs = new List<JObject>();
                    (success, jobjs, error) = await SdlAccountingExports.Suppliers(false, jobjs, mExportID, mExportID, ReportAccountingType.CodeBEPastelSage);
                    if (success)
                    {
                        foreach (JObject jobj in jobjs)
                        {
                            addCustomer(TranType.Supplier, jobj["AccountNumber"].ToString(), jobj["Name"].ToString(),
                                jobj["PostalAddress01"].ToString(), jobj["PostalAddress02"].ToString(), jobj["PostalAddress03"].ToString(),
                                jobj["PostalAddress04"].ToString(), jobj["PostalAddress05"].ToString(), jobj["Telephone"].ToString(),
                                jobj["Fax"].ToString(), jobj["TaxReference"].ToString(), jobj["Mobile"].ToString(), jobj["Email"].ToString(), true);
                        }
                    }

                    jobjs = new List<JObject>();
                    (success, jobjs, error) = await SdlAccountingExports.SupplierInvoices(false, jobjs, mExportID, mExportID, -1);
                    if(success)
                    {
                        foreach (JObject jobj in jobjs)
                        {
                            foreach (JToken jt in jobj["Lines"])
                            {
                                // The supplier name, not an account number, fills the account
                                // column, upper-cased and cut to 6 characters.
                                addTransaction(TranType.Supplier, Convert.ToDateTime(jobj["Date"]), jobj["SupplierName"].ToString(),
                                    jobj["OrderNumber"].ToString(), jt["Description"].ToString(), Convert.ToDecimal(jt["Total"]),
                                    GarletorCache.ActiveVenue.PastelSupplierTaxID, Convert.ToDouble(jt["TaxPercentageNonDivided"]), Convert.ToDecimal(jt["Tax"]),
                                    jt["Code"].ToString(), false, true);
                            }
                        }
                    }

                    jobjs = new List<JObject>();
                    (success, jobjs, error) = await SdlAccountingExports.SupplierCreditNotes(false, jobjs, mExportID, mExportID, -1);
                    if(success)
                    {
                        foreach (JObject jobj in jobjs)
                        {
                            foreach (JToken jt in jobj["Lines"])
                            {
                                addTransaction(TranType.Supplier, 
                                    Convert.ToDateTime(jobj["Date"]),
                                    jobj["SupplierName"].ToString(),
                                    jobj["OrderNumber"].ToString(), 
                                    jt["Description"].ToString(), 
                                    Convert.ToDecimal(jt["Total"]),
                                    GarletorCache.ActiveVenue.PastelSupplierTaxID, 
                                    Convert.ToDouble(jt["TaxPercentageNonDivided"]), 
                                    Convert.ToDecimal(jt["Tax"]),
                                    jt["Code"].ToString(), false, true);
                            }
                        }
                    }
                }

                // Writers are closed before the posting date is saved, so the date is recorded
                // only after every row has been flushed.
                closeWriters();
				// Only a first posting saves the date; a re-post leaves the stored DateExported as
				// it is.
				if(!rePost)
				{
					await SdlAccountingExports.SavePostingDate(mExportID, ReportAccountingType.CodeBEPastelSage);
				}
			}
            catch (Exception ex)
            {
                // The caught exception becomes the InnerException of the rethrown one, so its
                // details stay available to the caller.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Warning, "", ex);
                throw new Exception("Could not export details!", ex);
            }
            return true;
		}

        /// <summary>
        /// Summary export that posts totals built by DoSummaryTotals and mapped through GetMapping,
        /// rather than one row per document. It returns false without opening files when the
        /// venue's PostSummaryTotals is off. It also returns false, after closing the writers, when
        /// the mappings are missing or tax typing fails. Other exceptions are logged and rethrown
        /// wrapped, and success returns true.
        /// </summary>
        public async Task<bool> DoExportSummary()
        {
            if (!GarletorCache.ActiveVenue.PostSummaryTotals)
            {
                return false;
            }
            string error = "";
            try
            {
                bool rePost = await DBUtils.Exists("GarletorAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + mExportID);
                createWriters();

                bool success = false;
                List<JObject> jobjs = new List<JObject>();

                AccountingExportStruct data = new AccountingExportStruct();
                // The data source depends on mAccountingType. CodeBEPastelSage reads the export
                // data, and the two month-end types in the switch read month-end summary data. Any
                // other value keeps the newly constructed struct.
                if (mAccountingType == (int)ReportAccountingType.CodeBEPastelSage)
                {
                    (data, _) = await SdlAccountingExports.GetAccountingExportData(mExportID);
                }
                switch (mAccountingType)
                {
                    case (int)ReportAccountingType.CodeBEReSeal: data = await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.CodeBEReSeal, mExportID); break;
                    case (int)ReportAccountingType.CodeBEZohoBooks: data = await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.CodeBEZohoBooks, mExportID); break;
                }
                // The post data takes its export date from the fetched balances' CloseDate rather
                // than mExportDate. DoSummaryTotals turns the data into the line items that the
                // *New fetches below read.
                var postData = new AccountingPostData() { ExportID = mExportID, ExportDate = data.Balances.CloseDate, ReportAccountingType = (ReportAccountingType)mAccountingType };
                postData.LineItems = SdlAccountingExports.DoSummaryTotals(data, (ReportAccountingType)mAccountingType, mExportID);

                List<SdlAccountingExports.PastelMapping> mappings;
                (mappings, error) = await SdlAccountingExports.GetMapping("");
                if (mappings == null || mappings.Count<=0)
                {
                    if(String.IsNullOrEmpty(error))
                    {
                        error = "Error loading mapping codes";
                    }
                    closeWriters();
                    return false;
                }

				try {
					// For AccountingSystems.Pastel, SetTaxTypeID returns a new postData with tax
					// types applied. A false result is turned into an exception so the catch below
					// logs it, closes the writers and returns false.
					if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
					{
						JArray mFailedTaxGLMappings = new JArray();
						bool mPassed;
						(mPassed, postData, mFailedTaxGLMappings, error) = await SdlAccountingExports.SetTaxTypeID(postData, true, mFailedTaxGLMappings, error);
						if (!mPassed)
						{
							throw new Exception("Could not save taxes" + (String.IsNullOrEmpty(error) ? "" : "\n" + error));
						}
					}
				} catch (Exception ex) {
					error = ex.Message;
					CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Warning, "", ex);
					closeWriters();
					return false;
				}

				jobjs = new List<JObject>();
                (success, jobjs, error) = await SdlAccountingExports.Debtors(false, jobjs, mExportID, mExportID);
                if (success && !GarletorCache.ListIsNullOrEmpty(jobjs))
                {
                    foreach (JObject jobj in jobjs)
                    {
                        addCustomer(TranType.Debtor, jobj["AccountNumber"].ToString(), jobj["Name"].ToString(),
                            jobj["PostalAddress01"].ToString(), jobj["PostalAddress02"].ToString(), jobj["PostalAddress03"].ToString(),
                            jobj["PostalAddress04"].ToString(), jobj["PostalAddress05"].ToString(), jobj["Telephone"].ToString(),
                            jobj["Fax"].ToString(), jobj["TaxReference"].ToString(), jobj["Mobile"].ToString(), jobj["Email"].ToString(), true);
                    }
                }

                jobjs = new List<JObject>();
                var objClass1 = new JObject();
                (success, objClass1, error) = await SdlAccountingExports.TaxInvoicesNew(postData, mappings, objClass1, false);
                if (success && !objClass1.IsNullOrEmpty() && !objClass1["Lines"].IsNullOrEmpty())
                {
                    foreach (JToken jt in objClass1["Lines"])
                    {
                        // Summary lines also pass TaxTypeCode, which becomes tInfo19 and is
                        // written as the tax-account column of the Pastel layout.
                        addTransaction(Convert.ToBoolean(jt["IsCharge"]) ? TranType.Sale : TranType.Receipt, Convert.ToDateTime(objClass1["DueDate"]),
                            objClass1["Debtor"].ToString(), objClass1["InvoiceID"].ToString(), jt["Description"].ToString(), Convert.ToDecimal(jt["Total"]),
                            Convert.ToInt32(jt["TaxID"]), Convert.ToDouble(jt["TaxPercentageNonDivided"]), Convert.ToDecimal(jt["Tax"]),
                            jt["Code"].ToString(), Convert.ToBoolean(jt["pIsAccom"]), false, Utils.JsonExtensions.GetValue<string>(jt["RevCentre"]), Utils.JsonExtensions.GetValue<string>(jt["TaxTypeCode"]));
                    }
                }

                jobjs = new List<JObject>();
                var jobjs2 = new List<JObject>();
                (success, jobjs, error) = await SdlAccountingExports.CreditNotesNew(postData, mappings, jobjs, false);
                if (success && !GarletorCache.ListIsNullOrEmpty(jobjs))
                {
                    foreach (JObject jobj in jobjs)
                    {
                        if (!jobj.IsNullOrEmpty() && !jobj["Lines"].IsNullOrEmpty())
                        {
							// Starts from the combined invoice's current totals and writes them
							// back after each note, so the reductions accumulate across all notes.
							var mUnpaidTotal = (objClass1 != null ? Convert.ToDecimal(objClass1["Total"]) : 0);
							var mUnpaidTotalTax = (objClass1 != null ? Convert.ToDecimal(objClass1["TotalTax"]) : 0);
							foreach (JToken jt in jobj["Lines"])
                            {
                                addTransaction(Convert.ToBoolean(jt["IsCharge"]) ? TranType.Sale : TranType.Receipt,
                                    Convert.ToDateTime(jobj["DueDate"]),
                                    jobj["Debtor"].ToString(),
                                    jobj["Reference"].ToString(),
                                    jt["Description"].ToString(),
                                    Convert.ToDecimal(jt["Total"]) * -1,
                                    Convert.ToInt32(jt["TaxID"]),
                                    Convert.ToDouble(jt["TaxPercentageNonDivided"]),
                                    Convert.ToDecimal(jt["Tax"]) * -1,
                                    jt["Code"].ToString(), Convert.ToBoolean(jt["pIsAccom"]), false, Utils.JsonExtensions.GetValue<string>(jt["RevCentre"]), Utils.JsonExtensions.GetValue<string>(jt["TaxTypeCode"]));

								if(GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel && Convert.ToBoolean(jt["IsCharge"]))
								{
									mUnpaidTotal += (Convert.ToDecimal(jt["Total"]) *-1);
									mUnpaidTotalTax += (Convert.ToDecimal(jt["Tax"]) * -1);
								}
                            }

							if(GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel && objClass1 != null)
							{
								objClass1["Total"] = mUnpaidTotal;
								objClass1["TotalTax"] = mUnpaidTotalTax;
							}
						}
                    }
                }

				// For AccountingSystems.Pastel, one Sale row posts the remaining combined total to
				// the debtor control account. Its description and GL account both equal
				// PastelDebtorControlAccount, which makes addTransaction apply the control-line
				// Y/N rule.
				if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel && objClass1 != null)
				{
					string mClassTaxTypeCode = "";
					int mClassTaxID = -1;
					Double mClassTaxPercentage = 0.0;
					// Tax is attached only when TotalTax is non-zero. In that case the line uses
					// the default tax ID and its percentage, plus a tax type code of the form
					// "name - percentage" when the tax has a name. Otherwise the line keeps tax ID
					// -1 and stays zero-rated.
					if (Convert.ToDecimal(objClass1["TotalTax"]) != 0)
					{
						mClassTaxID = SdhTaxes.GetDefaultTaxID();
						var tax = SdhTaxes.GetTaxInfo(mClassTaxID);
						if (!String.IsNullOrEmpty(tax.mName))
						{
							mClassTaxTypeCode = tax.mName + " - " + tax.mPercentage;
						}
						mClassTaxPercentage = tax.mPercentage;
					}
					// The control line is dated by the combined invoice's DueDate and referenced
					// by its InvoiceID.
					addTransaction(TranType.Sale, Convert.ToDateTime(objClass1["DueDate"]),
						   objClass1["Debtor"].ToString(), objClass1["InvoiceID"].ToString(), GarletorCache.ActiveVenue.PastelDebtorControlAccount, Convert.ToDecimal(objClass1["Total"]),
						   mClassTaxID, mClassTaxPercentage, Convert.ToDecimal(objClass1["TotalTax"]),
						   GarletorCache.ActiveVenue.PastelDebtorControlAccount, false, false, "", mClassTaxTypeCode);
				}

                jobjs = new List<JObject>();
                (success, jobjs, error) = await SdlAccountingExports.PaymentsNew(postData, mappings, jobjs, false);
                if (success && !GarletorCache.ListIsNullOrEmpty(jobjs))
                {
                    decimal mTotal = 0;
                    decimal mDepositTotal = 0;
                    foreach (JObject jobj in jobjs)
                    {
                        string mGLCode = jobj["GLCode"].ToString();
                        string mGLDesc = jobj["GLDesc"].ToString();
                        string mDebtor = jobj["Debtor"].ToString();
                        decimal mTempTotal = Convert.ToDecimal(jobj["Total"]);
                        if (!(jobj["PaymentTypeID"] != null && (int)jobj["PaymentTypeID"] == 31))
                        {
                            mTempTotal *= -1;
                        }
                        // Deposits take the deposit description and code as in DoExport and add to
                        // mDepositTotal; all other payments add to mTotal.
                        if (Convert.ToBoolean(jobj["IsDeposit"]))
                        {
                            mGLDesc = String.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelGLDepositDescription) ? mGLDesc : GarletorCache.ActiveVenue.PastelGLDepositDescription;
                            if (!String.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelGLDepositCode))
                            {
                                mDebtor = GarletorCache.ActiveVenue.PastelGLDepositCode;
                            }
                            mDepositTotal += mTempTotal;
                        }
                        else
                        {
                            mTotal += mTempTotal;
                        }
                        // Summary payments are referenced by InvoiceID, whereas DoExport
                        // references payments by ResID.
                        addTransaction(TranType.Receipt, Convert.ToDateTime(jobj["Date"]), mDebtor, jobj["InvoiceID"].ToString(), mGLDesc, mTempTotal,
                            -1, 0, 0, mGLCode, false, false);
                    }

                    // For AccountingSystems.Pastel, the running totals are posted as balancing
                    // receipts dated mExportDate, with the export ID as reference. Example:
                    // payments of 500 and 200, neither a deposit nor type 31, are written as -500
                    // and -200, and the control line gets -700.
                    if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
                    {
                        if (mTotal != 0)
                        {
                            addTransaction(TranType.Receipt, mExportDate, 
                                GarletorCache.ActiveVenue.PastelDebtorControlAccount, mExportID.ToString(), 
                                GarletorCache.ActiveVenue.PastelDebtorControlAccount, mTotal,
                            -1, 0, 0, GarletorCache.ActiveVenue.PastelDebtorControlAccount, false, false);
                        }
                        // When the deposit code is set, this line uses it as account, description
                        // and GL account. addTransaction then gives the line row type G and
                        // applies the control-line Y/N rule.
                        if (mDepositTotal != 0)
                        {
                            addTransaction(TranType.Receipt, mExportDate, 
                                GarletorCache.ActiveVenue.PastelGLDepositCode, mExportID.ToString(), 
                                GarletorCache.ActiveVenue.PastelGLDepositCode, mDepositTotal,
                            -1, 0, 0, GarletorCache.ActiveVenue.PastelGLDepositCode, false, false);
                        }
                    }
                }

                // Supplier masters here use mAccountingType. Invoice and credit note lines take
                // their own TaxID and GLAccount and pass pIsWriteOff false, so the bad-debt code
                // does not apply.
                if (!GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs)
                {
                    jobjs = new List<JObject>();
                    (success, jobjs, error) = await SdlAccountingExports.Suppliers(false, jobjs, mExportID, mExportID, (ReportAccountingType)mAccountingType);
                    if (success && !GarletorCache.ListIsNullOrEmpty(jobjs))
                    {
                        foreach (JObject jobj in jobjs)
                        {
                            addCustomer(TranType.Supplier, jobj["AccountNumber"].ToString(), jobj["Name"].ToString(),
                                jobj["PostalAddress01"].ToString(), jobj["PostalAddress02"].ToString(), jobj["PostalAddress03"].ToString(),
                                jobj["PostalAddress04"].ToString(), jobj["PostalAddress05"].ToString(), jobj["Telephone"].ToString(),
                                jobj["Fax"].ToString(), jobj["TaxReference"].ToString(), jobj["Mobile"].ToString(), jobj["Email"].ToString(), true);
                        }
                    }

                    jobjs = new List<JObject>();
                    (success, jobjs, error) = await SdlAccountingExports.SupplierInvoicesNew(postData, mappings, data, jobjs, false);
                    if (success && !GarletorCache.ListIsNullOrEmpty(jobjs))
                    {
                        foreach (JObject jobj in jobjs)
                        {
                            if (!jobj.IsNullOrEmpty() && !jobj["Lines"].IsNullOrEmpty())
                            {
                                foreach (JToken jt in jobj["Lines"])
                                {
                                    addTransaction(TranType.Supplier, Convert.ToDateTime(jobj["Date"]), jobj["SupplierName"].ToString(),
                                        jobj["OrderNumber"].ToString(), jt["Description"].ToString(), Convert.ToDecimal(jt["Total"]),
                                        Convert.ToInt32(jt["TaxID"]), Convert.ToDouble(jt["TaxPercentageNonDivided"]), Convert.ToDecimal(jt["Tax"]),
                                        jt["GLAccount"].ToString(), false, false, Utils.JsonExtensions.GetValue<string>(jt["TaxTypeCode"]));
                                }
                            }
                        }
                    }

                    jobjs = new List<JObject>();
                    (success, jobjs, error) = await SdlAccountingExports.SupplierCreditNotesNew(postData, mappings, data, jobjs, false);
                    if (success && !GarletorCache.ListIsNullOrEmpty(jobjs))
                    {
                        foreach (JObject jobj in jobjs)
                        {
                            if (!jobj.IsNullOrEmpty() && !jobj["Lines"].IsNullOrEmpty())
                            {
                                foreach (JToken jt in jobj["Lines"])
                                {
                                    addTransaction(TranType.Supplier, 
                                        Convert.ToDateTime(jobj["Date"]),
                                        jobj["SupplierName"].ToString(),
                                        jobj["OrderNumber"].ToString(), 
                                        jt["Description"].ToString(), 
                                        Convert.ToDecimal(jt["Total"]),
                                        Convert.ToInt32(jt["TaxID"]), 
                                        Convert.ToDouble(jt["TaxPercentageNonDivided"]), 
                                        Convert.ToDecimal(jt["Tax"]),
                                        jt["GLAccount"].ToString(), false, false, Utils.JsonExtensions.GetValue<string>(jt["TaxTypeCode"]));
                                }
                            }
                        }
                    }
                }

                // The posting date is saved under mAccountingType, the type this instance was
                // built with.
                closeWriters();
                if(!rePost)
                {
                    await SdlAccountingExports.SavePostingDate(mExportID, (ReportAccountingType)mAccountingType);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Warning, "", ex);
                throw new Exception("Could not export details!", ex);
            }
            return true;
        }

        /// <summary>
        /// Fills every field of the customer cursor from the record and fixed defaults, trimming
        /// text to column widths with getSubstring, then writes it to the debtor or supplier file
        /// according to pTranType. The account code is upper-cased and cut to 6 characters, e.g. "
        /// ab1234567" becomes "AB1234". Every text argument is trimmed, so none of them may be
        /// null.
        /// </summary>
        private void addCustomer(TranType pTranType, string mFolio, string mCustDetails, string mAddress1, string mAddress2,
                                 string mAddress3, string mAddress4, string mAddress5, string mTelNo, string mFaxNo, string mVatno,
                                 string mCelno, string mEmail, bool pIsCompany)
        {
            mCustomerCursor.tInfo01 = getSubstring(mFolio.ToUpper(), 6);
            // Commas in the name become spaces; no other field is changed this way.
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
            // The venue category is converted to text and cut to 2 characters.
            mCustomerCursor.tInfo17 = getSubstring(GarletorCache.ActiveVenue.PastelCategory.ToString(), 2);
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
            // N for a company and Y otherwise; every caller in this class passes true.
            mCustomerCursor.tInfo38 = pIsCompany ? "N" : "Y";
            mCustomerCursor.tInfo39 = "";
            mCustomerCursor.tInfo40 = "";
            mCustomerCursor.tInfo41 = "";
            mCustomerCursor.tInfo42 = "";

            // Debtor rows go to mCustomerSR and Supplier rows to mSupplierSR. Any other TranType
            // fills the cursor without writing.
            if (pTranType == TranType.Debtor)
            {
                writeCustomerFile(mCustomerSR);
            }
            else if (pTranType == TranType.Supplier)
            {
                writeCustomerFile(mSupplierSR);
            }
        }

        /// <summary>
        /// Maps a month to a period counted from the month after YearEnd. With YearEnd 2, March
        /// gives 1, January gives 11 and February gives 12; with YearEnd 12 the period equals the
        /// month. For YearEnd between 1 and 12 the result stays between 1 and 12.
        /// </summary>
        private int getPeriod(DateTime pEffDate)
        {
            int mPeriod;
            if (pEffDate.Month <= GarletorCache.ActiveVenue.YearEnd)
            {
                mPeriod = pEffDate.Month + 12 - GarletorCache.ActiveVenue.YearEnd;
            }
            else
            {
                mPeriod = pEffDate.Month - GarletorCache.ActiveVenue.YearEnd;
            }
            return mPeriod;
        }

        /// <summary>
        /// Turns one ledger entry into the transaction cursor and writes it: Sale rows to the
        /// charge file, Receipt rows to the payment file, Supplier rows to the supplier invoice
        /// file. pAmount includes tax and pVatAmount is the tax part, and supplier amounts and tax
        /// are negated on output. pDebtor, pInvResID, pDescription and pGLAccount are trimmed and
        /// cut to width, so none of them may be null.
        /// </summary>
        private void addTransaction(TranType pTranType, DateTime pDate, string pDebtor, string pInvResID, string pDescription, decimal pAmount, 
                                    int pVatID, double pVatPerc, decimal pVatAmount, string pGLAccount, bool pIsAccom, bool pIsWriteOff, string pRevCentre = "",
                                    string pTaxAccount = "")
        {
            // The period comes from mExportDate, not pDate, so every row of one run shares it.
            mTransactionCursor.tInfo01 = getPeriod(mExportDate);
            // Row date in dd/MM/yyyy form, with the day and month padded to two digits.
            mTransactionCursor.tInfo02 = alterDate(pDate.Day) + "/" + alterDate(pDate.Month) + "/" + pDate.Year.ToString();
            if (pTranType == TranType.Sale)
            {
                mTransactionCursor.tInfo03 = "D";
            }
            else if (pTranType == TranType.Receipt)
            {
                // A receipt is type G only when its account equals the venue's non-empty
                // PastelGLDepositCode; every other receipt and every sale is D, and suppliers are
                // C.
                mTransactionCursor.tInfo03 = (String.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelGLDepositCode) || pDebtor != GarletorCache.ActiveVenue.PastelGLDepositCode) ? "D" : "G";
            }
            else if (pTranType == TranType.Supplier)
            {
                mTransactionCursor.tInfo03 = "C";
            }
            // Holds pAmount less pVatAmount, e.g. 115 and 15 give 100; only the Pastel amount
            // column uses it.
            var mIncTotal = pAmount - pVatAmount;
            // For AccountingSystems.ReSeal the deposit account keeps 7 characters; every other
            // account code is cut to 6 after upper-casing.
            if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.ReSeal && !String.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelGLDepositCode) &&
                pDebtor == GarletorCache.ActiveVenue.PastelGLDepositCode)
            {
                mTransactionCursor.tInfo04 = getSubstring(pDebtor.ToUpper(), 7);
            }
            else
            {
                mTransactionCursor.tInfo04 = getSubstring(pDebtor.ToUpper(), 6);
            }
            
            mTransactionCursor.tInfo05 = getSubstring(pInvResID, 8);
            mTransactionCursor.tInfo06 = getSubstring(pDescription, 36);
			// Pastel rows carry the amount without tax, other systems the amount with tax.
			// Supplier rows are negated, so a supplier line of 115 with 15 tax becomes -100 in the
			// Pastel layout or -115 otherwise.
			if(GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
			{
				mTransactionCursor.tInfo07 = (pTranType == TranType.Supplier) ? (-1 * mIncTotal) : mIncTotal;
			} else {
				mTransactionCursor.tInfo07 = (pTranType == TranType.Supplier) ? (-1 * pAmount) : pAmount;
			}
            // Without a positive tax ID the zero-rated code stays. Otherwise: accommodation lines
            // get the standard accommodation code, or the long-stay code when the passed
            // percentage equals the rule percentage or is 8.4. Write-offs get the bad-debt code. A
            // line whose percentage equals the rule percentage and whose rule reference is above 0
            // gets that reference, and anything else gets the primary code.
            int mTaxCode = GarletorCache.ActiveVenue.ZeroRatedTaxCode;
            if(pVatID > 0)
            {
                var tax = SdhTaxes.GetTaxInfo(pVatID);
                if (pIsAccom)
                {
                    mTaxCode = GarletorCache.ActiveVenue.StandardAccommodationTaxCode;
                    if(tax.mRulePercentage == pVatPerc || pVatPerc == 8.4)
                    {
                        mTaxCode = GarletorCache.ActiveVenue.LongStayTaxCode;
                    }
                }
                else if (pIsWriteOff)
                {
                    mTaxCode = GarletorCache.ActiveVenue.BadDebtTaxCode;
                }
                else if (tax.mRulePercentage == pVatPerc && tax.mRuleRefNumber > 0)
                {
                    mTaxCode = tax.mRuleRefNumber;
                }
                else
                {
                    mTaxCode = GarletorCache.ActiveVenue.PrimaryTaxCode;
                }
            }
            mTransactionCursor.tInfo08 = mTaxCode;
			// The tax amount follows the same supplier negation as the amount.
			mTransactionCursor.tInfo09 = (pTranType == TranType.Supplier) ? (-1 * pVatAmount) : pVatAmount;
            mTransactionCursor.tInfo10 = "";
            // Revenue centre and tax account are written as passed, with no trimming or length
            // limit.
            mTransactionCursor.tInfo11 = pRevCentre;
            mTransactionCursor.tInfo12 = getSubstring(pGLAccount, 7);
            // Fixed values that only the non-Pastel layout writes.
            mTransactionCursor.tInfo13 = 1;
            mTransactionCursor.tInfo14 = 1;
            mTransactionCursor.tInfo15 = 0;
            mTransactionCursor.tInfo16 = 0;
            mTransactionCursor.tInfo17 = 0;
			// Holds the tax-inclusive amount, negated for suppliers, on every system.
			if (pTranType == TranType.Supplier)
			{
				mTransactionCursor.tInfo18 = (-1 * pAmount);
			}
			else
			{
				mTransactionCursor.tInfo18 = pAmount;
			}
            mTransactionCursor.tInfo19 = pTaxAccount;
			// Rows whose GL account and description both equal the debtor control account, or both
			// equal the deposit code, get Y for a positive sale or receipt amount; all other rows
			// get N for a positive amount. Supplier rows use the opposite sign test. Example: a
			// sale of 100 is N, the control sale line of 100 is Y, and a supplier line of 100 is
			// Y.
			if ((pGLAccount == GarletorCache.ActiveVenue.PastelDebtorControlAccount && pDescription == GarletorCache.ActiveVenue.PastelDebtorControlAccount) 
                || (pGLAccount == GarletorCache.ActiveVenue.PastelGLDepositCode && pDescription == GarletorCache.ActiveVenue.PastelGLDepositCode))
			{
				mTransactionCursor.tInfo20 = (pTranType == TranType.Supplier) ? ((pAmount < 0) ? "Y" : "N") : ((pAmount > 0) ? "Y" : "N");
			}
			else
			{
				mTransactionCursor.tInfo20 = (pTranType == TranType.Supplier) ? ((pAmount < 0) ? "N" : "Y") : ((pAmount > 0) ? "N" : "Y");
			}


			if (pTranType == TranType.Sale)
			{
				writeTransactionFile(mChargeSR);
			}
			else if (pTranType == TranType.Receipt)
			{
				writeTransactionFile(mPaymentSR);
			}
			else if (pTranType == TranType.Supplier)
			{
                // Pastel supplier rows use their own GRV layout: GRV, account, description, date,
                // 1, reference, GL account, 1, the amount less tax without supplier negation, an
                // empty field, then the tax code.
                if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
                {
                    mSupplierInvoiceSR.WriteLine("\"GRV" + stringQuotes() + mTransactionCursor.tInfo04 + stringQuotes() + mTransactionCursor.tInfo06 +
                    stringQuotes() + mTransactionCursor.tInfo02 + stringQuotes() + "1" + stringQuotes() + mTransactionCursor.tInfo05 + stringQuotes() +
                    mTransactionCursor.tInfo12 + stringQuotes() + "1" + stringQuotes() + (pAmount - pVatAmount) + stringQuotes() + stringQuotes() +
                    mTransactionCursor.tInfo08 + "\"");
                }
                else
                {
                    writeTransactionFile(mSupplierInvoiceSR);
                }
			}
        }

        /// <summary>
        /// Writes one line holding all 54 cursor fields, each wrapped in double quotes and
        /// separated by commas. stringNA turns a null address, telephone, fax or tInfo06 into an
        /// empty string.
        /// </summary>
        private void writeCustomerFile(StreamWriter sr)
        {
            sr.WriteLine("\"" + mCustomerCursor.tInfo01 + stringQuotes() + mCustomerCursor.tInfo02 + stringQuotes() + stringNA(mCustomerCursor.tInfo031) + stringQuotes() +
            stringNA(mCustomerCursor.tInfo032) + stringQuotes() + stringNA(mCustomerCursor.tInfo033) + stringQuotes() + stringNA(mCustomerCursor.tInfo034) + stringQuotes() +
            stringNA(mCustomerCursor.tInfo035) + stringQuotes() + stringNA(mCustomerCursor.tInfo04) + stringQuotes() + stringNA(mCustomerCursor.tInfo05) + stringQuotes() +
            stringNA(mCustomerCursor.tInfo06) + stringQuotes() + mCustomerCursor.tInfo07 + stringQuotes() + mCustomerCursor.tInfo08 + stringQuotes() +
            mCustomerCursor.tInfo09 + stringQuotes() + mCustomerCursor.tInfo10 + stringQuotes() + mCustomerCursor.tInfo111 + stringQuotes() + mCustomerCursor.tInfo112 + stringQuotes() +
            mCustomerCursor.tInfo113 + stringQuotes() + mCustomerCursor.tInfo114 + stringQuotes() + mCustomerCursor.tInfo115 + stringQuotes() + mCustomerCursor.tInfo12 + stringQuotes() +
            mCustomerCursor.tInfo13 + stringQuotes() + mCustomerCursor.tInfo14 + stringQuotes() + mCustomerCursor.tInfo15 + stringQuotes() + mCustomerCursor.tInfo16 + stringQuotes() +
            mCustomerCursor.tInfo17 + stringQuotes() + mCustomerCursor.tInfo18 + stringQuotes() + mCustomerCursor.tInfo19 + stringQuotes() + mCustomerCursor.tInfo20 + stringQuotes() +
            mCustomerCursor.tInfo211 + stringQuotes() + mCustomerCursor.tInfo212 + stringQuotes() + mCustomerCursor.tInfo213 + stringQuotes() + mCustomerCursor.tInfo214 + stringQuotes() +
            mCustomerCursor.tInfo215 + stringQuotes() + mCustomerCursor.tInfo22 + stringQuotes() + mCustomerCursor.tInfo23 + stringQuotes() + mCustomerCursor.tInfo24 + stringQuotes() +
            mCustomerCursor.tInfo25 + stringQuotes() + mCustomerCursor.tInfo26 + stringQuotes() + mCustomerCursor.tInfo27 + stringQuotes() + mCustomerCursor.tInfo28 + stringQuotes() +
            mCustomerCursor.tInfo29 + stringQuotes() + mCustomerCursor.tInfo30 + stringQuotes() + mCustomerCursor.tInfo31 + stringQuotes() + mCustomerCursor.tInfo32 + stringQuotes() +
            mCustomerCursor.tInfo33 + stringQuotes() + mCustomerCursor.tInfo34 + stringQuotes() + mCustomerCursor.tInfo35 + stringQuotes() + mCustomerCursor.tInfo36 + stringQuotes() +
            mCustomerCursor.tInfo37 + stringQuotes() + mCustomerCursor.tInfo38 + stringQuotes() + mCustomerCursor.tInfo39 + stringQuotes() + mCustomerCursor.tInfo40 + stringQuotes() +
            mCustomerCursor.tInfo41 + stringQuotes() + mCustomerCursor.tInfo42 + "\"");
        }

        /// <summary>
        /// Pastel layout: date, description, reference, amount, a taxable flag that is N only when
        /// the tax code equals the zero-rated code, tax code, tax account, tax amount, revenue
        /// centre, GL account, the Y/N control flag, and a trailing empty field. Other systems get
        /// tInfo01 through tInfo18 in order, so tInfo19 and tInfo20 are not written.
        /// </summary>
        private void writeTransactionFile(StreamWriter sr)
        {
            if(GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
            {
                sr.WriteLine("\"" + mTransactionCursor.tInfo02 + stringQuotes() + mTransactionCursor.tInfo06 + stringQuotes() + mTransactionCursor.tInfo05 + stringQuotes() +
                mTransactionCursor.tInfo07 + stringQuotes() + (mTransactionCursor.tInfo08 == GarletorCache.ActiveVenue.ZeroRatedTaxCode ? "N" : "Y") + stringQuotes() +
                mTransactionCursor.tInfo08 + stringQuotes() + mTransactionCursor.tInfo19 + stringQuotes() + mTransactionCursor.tInfo09 + stringQuotes() + mTransactionCursor.tInfo11 +
                stringQuotes() + mTransactionCursor.tInfo12 + stringQuotes() + mTransactionCursor.tInfo20 + stringQuotes() + "\"");
            }
            else
            {
                sr.WriteLine("\"" + mTransactionCursor.tInfo01 + stringQuotes() + mTransactionCursor.tInfo02 + stringQuotes() + mTransactionCursor.tInfo03 + stringQuotes() +
                mTransactionCursor.tInfo04 + stringQuotes() + mTransactionCursor.tInfo05 + stringQuotes() + mTransactionCursor.tInfo06 + stringQuotes() + mTransactionCursor.tInfo07 +
                stringQuotes() + mTransactionCursor.tInfo08 + stringQuotes() + mTransactionCursor.tInfo09 + stringQuotes() + mTransactionCursor.tInfo10 + stringQuotes() +
                mTransactionCursor.tInfo11 + stringQuotes() + mTransactionCursor.tInfo12 + stringQuotes() + mTransactionCursor.tInfo13 + stringQuotes() + mTransactionCursor.tInfo14 +
                stringQuotes() + mTransactionCursor.tInfo15 + stringQuotes() + mTransactionCursor.tInfo16 + stringQuotes() + mTransactionCursor.tInfo17 + stringQuotes() + mTransactionCursor.tInfo18 + "\"");
            }
        }

        #region Utils
        /// <summary>
        /// Trims, then keeps at most lenght characters: "  ABCDEFGH " with 6 gives "ABCDEF", and "
        /// AB " gives "AB". A null tStr throws at the first Trim.
        /// </summary>
        private string getSubstring(string tStr, int lenght)
        {
            string mField;

            if (tStr.Trim().Length > lenght)
            {
                mField = tStr.Trim().Substring(0, lenght);
            }
            else
            {
                mField = tStr.Trim();
            }

            return mField.Trim();
        }

        /// <summary>
        /// Maps null to an empty string; any other value passes through unchanged.
        /// </summary>
        private string stringNA(string pString)
        {
            return String.IsNullOrEmpty(pString) ? "" : pString;
        }

        /// <summary>
        /// Closing quote, comma, opening quote, placed between fields, so each written row starts
        /// with one quote and ends with one.
        /// </summary>
        private string stringQuotes()
        {
            return "\",\"";
        }

        /// <summary>
        /// Left-pads values below 10 with a zero: 7 gives 07, 12 gives 12.
        /// </summary>
        private string alterDate(int pDte)
        {
            return pDte < 10 ? "0" + pDte : pDte.ToString();
        }
        #endregion

        /// <summary>
        /// Returns the export as zip bytes named AccountingPastelExport.zip. Call it only after
        /// DoExport or DoExportSummary has closed the writers, so the files are complete.
        /// </summary>
        public byte[] DownloadZipFile()
        {
            return mExportFileHandler.GetExportAsZipFileBytes("AccountingPastelExport.zip");
        }
    }
}
