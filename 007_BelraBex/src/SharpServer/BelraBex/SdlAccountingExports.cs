/*
 * Posts one export batch to an external accounting system through a web API and reports success or
 * failure with a message. PostToSage first saves tax types in a database transaction. It then runs
 * the debtor and supplier exports and starts the remaining fetches as concurrent tasks. Their
 * results are posted one by one in a fixed order, and the posting date is recorded last. The
 * static flags mIsPost and mRePost hold the run state and are cleared on every exit. Debtors
 * creates the guest and deposit control customers, caches the returned IDs on the active venue and
 * persists them, and getIDString builds SQL filters over export ID ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Common;
using System.Data;
using System.Web;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Twilio;
//using Google.Authenticator;
using QRCoder;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    // Exports data directly into Pastel/Sage
    public partial class SdlAccountingExports
    {

        #region "export details"

        // main export function (facade)
        public static async Task<(bool Success, string Message)> PostToSage(int pExportID)
        {

            // Starts as null so the null-conditional Commit, Rollback and Dispose calls are
            // skipped if BeginTransaction throws before assigning it.
            DbTransaction trans = null;
            var message = string.Empty;
            var venue = SdlCache.ActiveVenueFromDB;

            // write taxes
            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                try
                {
                    trans = await DB.BeginTransaction();

                    // needs to be posted before creating all other accounting items
                    var result = await setTaxTypeID(pExportID, DB, trans, true, message);
                    // Item1 is the success flag; on failure Item2 carries the error text, which
                    // replaces message before the throw sends control to the rollback in the
                    // catch.
                    if (!result.Item1)
                    {
                        message = result.Item2;
                        throw new Exception("Could not save taxes"); // because of transactions
                    }

                    // Commit is reached only when the tax save succeeded, so no other export step
                    // runs against partly saved taxes.
                    trans?.Commit();
                }
                catch (Exception ex)
                {
                    // This failure path resets both run flags itself and returns, because the
                    // try/finally further down that normally resets them has not been entered yet.
                    trans?.Rollback();
                    message = ex.Message;
                    mRePost = false;
                    mIsPost = false;
                    Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Pastel, "", ex, false);
                    return (Success: false, Message: message);
                }
                finally
                {
                    trans?.Dispose();
                }
            }
            // Every fetch task that gets started is collected here so the finally block can still
            // await it after an early return or exception, keeping task failures observed and
            // logged.
            var startedTasks = new List<Task>();
            // Remembers the exception the catch block already logged. When awaiting a failed task
            // throws, the same exception object comes back again when awaitStartedExportTasks
            // awaits that task, and it is then not logged twice.
            Exception loggedException = null;
            try
            {

                message = "";
                mIsPost = true;
                // A repost is an export ID above 1 whose SdlAccountingExports row already has
                // DateExported set. On a repost only debtors, tax invoices and retained credits
                // are posted, and the posting date is not saved again.
                mRePost = pExportID > 1 && await DBUtils.Exists("SdlAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + pExportID.ToString());

                // debtors
                var objList = new List<JObject>();
                bool Success;

                (Success, objList, message) = await Debtors(true, objList, pExportID, pExportID);
                if (!Success)
                {
                    return (Success: false, Message: message);
                }
                // Suppliers run only on a first export with an ID above 1, and only when the venue
                // does not exclude suppliers/GRVs.
                if (!mRePost && pExportID > 1 && !SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                {
                    // suppliers
                    (Success, objList, message) = await Suppliers(true, objList, pExportID, pExportID, ReportAccountingType.SageDesktop);
                    if (!Success)
                    {
                        return (Success: false, Message: message);
                    }
                }

                // Started without awaiting so tax invoices are fetched while the other fetches are
                // set up; the result is awaited only just before it is posted.
                var taxInvoicesTask = TaxInvoices(true, false, pExportID, pExportID);
                // Retained credits need to be acccounted for before payments
                Task<(bool Success, List<JObject> ObjList, string Message)> retainedCreditsTask = null;
                if (!SdlCache.ActiveVenue.PastelExcludePayments)
                {
                    // Retained credits are fetched even on a repost, but only when payments are
                    // not excluded for the venue.
                    retainedCreditsTask = RetainedCredits(true, new List<JObject>(),
                        pExportID, pExportID);
                }
                Task<AccountingTaskStruct> paymentsTask = null;
                Task<AccountingTaskStruct> supplierInvoicesTask = null;
                Task<AccountingTaskStruct> supplierCreditNotesTask = null;
                Task<AccountingTaskStruct> creditNotesTask = null;
                Task<AccountingTaskStruct> paymentAllocationsTask = null;
                Task<AccountingTaskStruct> expenseAllocationsTask = null;

                // All remaining fetches belong to first exports only; the supplier, credit note
                // and allocation fetches additionally need an export ID above 1.
                if (!mRePost)
                {
                    if (!SdlCache.ActiveVenue.PastelExcludePayments)
                    {
                        // Each Task.Run lambda builds its own list, so fetches running at the same
                        // time never share a list. The tuple is wrapped in AccountingTaskStruct so
                        // all tasks share one result type.
                        paymentsTask = Task.Run(async () =>
                        {
                            List<JObject> localObjList = new List<JObject>();
                            var (LocalSuccess, LocalObjList, LocalMessage) = await Payments(true, localObjList, pExportID, pExportID);
                            return new AccountingTaskStruct { Success = LocalSuccess, ObjList = LocalObjList, Message = LocalMessage };
                        });
                    }
                    if (pExportID > 1)
                    {
                        // When GRVs are excluded, this task and the supplier credit note task stay
                        // null and both the post steps and the task list skip them.
                        if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                        {
                            supplierInvoicesTask = Task.Run(async () =>
                            {
                                List<JObject> localObjList = new List<JObject>();
                                var results = await SupplierInvoices(true, localObjList, pExportID, pExportID);
                                return new AccountingTaskStruct { Success = results.Item1, ObjList = results.Item2, Message = results.Item3 };
                            });
                        }

                        if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                        {
                            supplierCreditNotesTask = Task.Run(async () =>
                            {
                                List<JObject> localObjList = new List<JObject>();
                                var (LocalSuccess, LocalObjList, LocalMessage) = await SupplierCreditNotes(true,
                                    localObjList, pExportID, pExportID);
                                return new AccountingTaskStruct { Success = LocalSuccess, ObjList = LocalObjList, Message = LocalMessage };
                            });
                        }

                        // Credit notes produce two lists. ObjList and PayObjList are both handed
                        // to PostCreditNotes later.
                        creditNotesTask = Task.Run(async () =>
                        {
                            List<JObject> localPayObjList = new List<JObject>();
                            List<JObject> localObjList = new List<JObject>();
                            var results = await CreditNotes(true, localObjList, localPayObjList, false, pExportID, pExportID);
                            return new AccountingTaskStruct { Success = results.Item1, ObjList = results.Item2, PayObjList = results.Item3, Message = results.Item4 };
                        });
                        if (!SdlCache.ActiveVenue.PastelExcludePayments)
                        {
                            paymentAllocationsTask = Task.Run(async () =>
                            {
                                List<JObject> localObjList = new List<JObject>();
                                var (LocalSuccess, LocalObjList, LocalMessage) = await PaymentAllocations(true, localObjList, pExportID, pExportID);
                                return new AccountingTaskStruct { Success = LocalSuccess, ObjList = LocalObjList, Message = LocalMessage };
                            });
                        }
                        // Expense allocations have no venue exclusion flag, so this task always
                        // starts on a first export with an ID above 1.
                        expenseAllocationsTask = Task.Run(async () =>
                        {
                            List<JObject> localObjList = new List<JObject>();
                            var (LocalSuccess, LocalObjList, LocalMessage) = await ExpenseAllocations(true, localObjList, pExportID, pExportID);
                            return new AccountingTaskStruct { Success = LocalSuccess, ObjList = LocalObjList, Message = LocalMessage };
                        });
                    }
                }

                // Null entries for tasks that were skipped by venue flags or by a repost are
                // dropped before the list is used for cleanup.
                startedTasks.AddRange(new Task[] { taxInvoicesTask, retainedCreditsTask, paymentsTask, supplierInvoicesTask, supplierCreditNotesTask, creditNotesTask, paymentAllocationsTask, expenseAllocationsTask }.Where(t => t != null));

                // Fetches overlap, but posting is strictly sequential in the order below. Each
                // task's result is awaited just before its post, and the first failure returns, so
                // later steps are not posted.
                var taxInvoiceResults = await taxInvoicesTask;
                if (!taxInvoiceResults.Item1)
                {
                    // Positional tuple: Item1 is success, Item2 the fetched objects and Item3 the
                    // message.
                    return (false, taxInvoiceResults.Item3);
                }
                (Success, message) = await PostTaxInvoices(taxInvoiceResults.Item2, pExportID);
                if (!Success)
                {
                    return (Success: false, Message: message);
                }

                // Post Retained Credits BEFORE Payments
                if (!SdlCache.ActiveVenue.PastelExcludePayments && retainedCreditsTask != null)
                {
                    // Awaited only here, after tax invoices are posted, so the order between posts
                    // holds whatever order the fetches finished in.
                    var retainedCreditsResults = await retainedCreditsTask;
                    if (!retainedCreditsResults.Success)
                    {
                        message = retainedCreditsResults.Message;
                        return (Success: false, Message: message);
                    }
                    (Success, message) = await PostRetainedCredits(retainedCreditsResults.ObjList, pExportID, pExportID);
                    if (!Success)
                    {
                        return (Success: false, Message: message);
                    }
                }

                if (!mRePost)
                {
                    // The null check matters together with the flag: paymentsTask is null whenever
                    // it was not started above.
                    if (!SdlCache.ActiveVenue.PastelExcludePayments && paymentsTask != null)
                    {
                        var results = await paymentsTask;
                        if (!results.Success)
                        {
                            message = results.Message;
                            return (Success: false, Message: message);
                        }
                        (Success, message) = await PostPayments(results.ObjList, pExportID, pExportID);
                        if (!Success)
                        {
                            return (Success: false, Message: message);
                        }
                    }
                    // Same export ID gate as when the tasks were started; at ID 1 none of these
                    // tasks exist.
                    if (pExportID > 1)
                    {
                        if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs && supplierInvoicesTask != null)
                        {
                            var results = await supplierInvoicesTask;
                            if (!results.Success)
                            {
                                message = results.Message;
                                return (Success: false, Message: message);
                            }
                            (Success, message) = await PostSupplierInvoices(results.ObjList, pExportID, pExportID);
                            if (!Success)
                            {
                                return (Success: false, Message: message);
                            }
                        }
                        if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs && supplierCreditNotesTask != null)
                        {
                            var results = await supplierCreditNotesTask;
                            if (!results.Success)
                            {
                                message = results.Message;
                                return (Success: false, Message: message);
                            }
                            (Success, message) = await PostSupplierCreditNotes(results.ObjList, pExportID, pExportID);
                            if (!Success)
                            {
                                return (Success: false, Message: message);
                            }
                        }

                        // Only non-null on a first export with an ID above 1, because this fetch
                        // has no venue exclusion flag.
                        if (creditNotesTask != null)
                        {
                            var results = await creditNotesTask;
                            if (!results.Success)
                            {
                                message = results.Message;
                                return (Success: false, Message: message);
                            }
                            (Success, message) = await PostCreditNotes(results.ObjList, results.PayObjList, false, pExportID, pExportID);
                            if (!Success)
                            {
                                return (Success: false, Message: message);
                            }
                        }

                        // Payment allocations follow credit notes and payments in this sequence.
                        if (!SdlCache.ActiveVenue.PastelExcludePayments && paymentAllocationsTask != null)
                        {
                            var results = await paymentAllocationsTask;
                            if (!results.Success)
                            {
                                message = results.Message;
                                return (Success: false, Message: message);
                            }
                            (Success, message) = await PostPaymentAllocations(results.ObjList, pExportID, pExportID);
                            if (!Success)
                            {
                                return (Success: false, Message: message);
                            }
                        }
                        if (expenseAllocationsTask != null)
                        {
                            // Expense allocations are the last post before the posting date is
                            // saved.
                            var results = await expenseAllocationsTask;
                            if (!results.Success)
                            {
                                message = results.Message;
                                return (Success: false, Message: message);
                            }
                            (Success, message) = await PostExpenseAllocations(results.ObjList, pExportID, pExportID);
                            if (!Success)
                            {
                                return (Success: false, Message: message);
                            }
                        }
                    }


                    // sales only export updates the date exported even if only payments exported.
                    await SavePostingDate(pExportID, ReportAccountingType.SageDesktop);
                }

            }
            catch (Exception ex)
            {
                // Stored so the finally block can tell this already logged exception apart from
                // other task failures.
                loggedException = ex;
                message = ex.Message;
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Pastel, "", ex, false);
                return (Success: false, Message: message);
            }
            finally
            {
                // Runs on every return inside the try, including success, and waits for any task
                // that was not awaited because an earlier step failed. It never throws, so the
                // flag reset below always runs.
                await awaitStartedExportTasks(startedTasks, pExportID, loggedException);
                mRePost = false;
                mIsPost = false;
            }
            // Reached only when every enabled step succeeded; message then holds the text from the
            // last post call.
            return (Success: true, Message: message);


        }

        /// <summary>
        /// Awaits each task in list order and catches its exception, so one failed fetch does not
        /// stop the rest from being awaited. Tasks that already finished return at once; failures
        /// are logged with the export ID unless they are the same exception object as
        /// pAlreadyLoggedException.
        /// </summary>
        private static async Task awaitStartedExportTasks(List<Task> pTasks, int pExportID, Exception pAlreadyLoggedException)
        {
            foreach (Task task in pTasks)
            {
                try
                {
                    await task;
                }
                catch (Exception ex)
                {
                    if (ex != pAlreadyLoggedException)
                    {
                        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Pastel, "Accounting export fetch task failed for ExportID " + pExportID.ToString(), ex, false);
                    }
                }
            }
        }


        /// <summary>
        /// Overload with no table prefix, for queries over a single table.
        /// </summary>
        private static string getIDString(int pStartExportID, int pExportID)
        {
            return getIDString("", pStartExportID, pExportID);
        }

        /// <summary>
        /// Null or empty pTable means no prefix; otherwise the table name and a dot go before each
        /// column. Example: ("d", 5, 5) gives "d.Pastel_ExportID=5", and ("", 3, 7) gives
        /// "Pastel_ExportID &gt;= 3 AND Pastel_ExportID &lt;= 7".
        /// </summary>
        private static string getIDString(string pTable, int pStartExportID, int pExportID)
        {
            if (String.IsNullOrEmpty(pTable))
            {
                pTable = "";
            }
            else
            {
                pTable += ".";
            }
            // Equal bounds use a plain equality. Otherwise the range is inclusive at both ends and
            // the two bounds are not checked against each other.
            if (pStartExportID == pExportID)
            {
                return pTable + "Pastel_ExportID=" + pExportID.ToString();
            }
            else
            {
                return pTable + "Pastel_ExportID >= " + pStartExportID.ToString() + " AND " + pTable + "Pastel_ExportID <= " + pExportID.ToString();
            }
        }
        #endregion

        #region "debtors"

        // export debtors and associated categories
        // this includes loading the cash sale (guest control) customer
        public static async Task<(bool Success, List<JObject> ObjList, string Message)> 
            Debtors(int pExportID, List<JObject> pObjList)
        {


            string strWebResponse = string.Empty;
            string pMessage = string.Empty;
            JObject jsonInput = new JObject();
            // The list passed in is replaced by a new one, so its contents are ignored and callers
            // must use the returned ObjList.
            pObjList = new List<JObject>();
            // The guest category is created only while its cached ID is zero or less, and never
            // when AccountingSystem is ReportAccountingSystem.SagePicking. Once saved, its
            // positive ID makes later exports skip this block.
            if (SdlCache.ActiveVenue.PastelCustomerCatGuest <= 0 && SdlCache.ActiveVenue.AccountingSystem != (int)ReportAccountingSystem.SagePicking)
            {

                // get rid of internalguid - uuid support is buggy
                strWebResponse = "";
                jsonInput = new JObject();
                // Sends the current non-positive cached ID together with the fixed description.
                jsonInput["ID"] = SdlCache.ActiveVenue.PastelCustomerCatGuest;
                jsonInput["Description"] = "Guest";

                // save customer category
                var category = await getWebResponse("CustomerCategory/Save", jsonInput, strWebResponse, pExportID, true);
                strWebResponse = category.Item2;
                if (!category.Item1)
                {
                    return (Success: false, ObjList: pObjList, Message: strWebResponse);
                }
                jsonInput = JObject.Parse(strWebResponse);
                // The ID returned by the API is cached on the venue and persisted at once, so it
                // survives even if a later step in this method fails.
                SdlCache.ActiveVenue.PastelCustomerCatGuest = (long)jsonInput["ID"];
                await saveVenueDetail();
            }

            //Now create debtors account already... 
            jsonInput = new JObject();
            // The three control flags decide which venue field receives the saved ID after
            // Customer/Save. -1 for AccountID, ReservationID and ContactID means the record
            // belongs to no account or reservation.
            jsonInput["CashSale"] = false;
            jsonInput["GuestControl"] = true;
            jsonInput["DepositControl"] = false;
            jsonInput["AccountID"] = -1;
            jsonInput["ReservationID"] = -1;
            jsonInput["ContactID"] = -1;
            jsonInput["ContactName"] = SdlCache.ActiveVenue.PastelDebtorControlAccount;
            jsonInput["Category"] = new JObject(new JProperty("ID", SdlCache.ActiveVenue.PastelCustomerCatGuest));
            // Reuses the cached customer ID when positive and sends 0 otherwise. A first run
            // therefore sends 0 and stores the returned ID further down.
            jsonInput["ID"] = SdlCache.ActiveVenue.PastelGuestControlID > 0 ? SdlCache.ActiveVenue.PastelGuestControlID : 0;
            // Only the guest control record sends an InternalGuid; the deposit record below sets
            // none.
            jsonInput["InternalGuid"] = SdlCache.ActiveVenue.PastelDebtorControlGuid;
            jsonInput["Active"] = true;
            jsonInput["EnableCustomerZone"] = false;
            jsonInput["AutoAllocateToOldestInvoice"] = false;
            jsonInput["CommunicationMethod"] = 1; // communication method is required?
            jsonInput["Name"] = SdlCache.ActiveVenue.PastelDebtorControlAccount;
            jsonInput["AccountNumber"] = "";
            jsonInput["TaxReference"] = "";
            jsonInput["Email"] = "";
            jsonInput["Mobile"] = "";
            jsonInput["Telephone"] = "";
            jsonInput["Fax"] = "";
            jsonInput["PostalAddress01"] = "";
            jsonInput["PostalAddress02"] = "";
            jsonInput["PostalAddress03"] = "";
            jsonInput["PostalAddress04"] = "";
            jsonInput["PostalAddress05"] = "";
            // Only queued here; the customer is saved in the loop below together with any deposit
            // record.
            pObjList.Add(jsonInput);
            // end control account...

            if (SdlCache.ActiveVenue.AccountingSystem == (int)ReportAccountingSystem.SageDesktop)
            {
                // Same create-once rule as the guest category: the deposit category is saved only
                // while PastelCatDeposit is zero or less, and the returned ID is persisted.
                if (SdlCache.ActiveVenue.PastelCatDeposit <= 0)
                {
                    // get rid of internalguid - uuid support is buggy
                    strWebResponse = "";
                    jsonInput = new JObject();
                    jsonInput["ID"] = SdlCache.ActiveVenue.PastelCatDeposit;
                    jsonInput["Description"] = "Deposit";
                    var result = await getWebResponse("CustomerCategory/Save", jsonInput, strWebResponse, pExportID, true);
                    strWebResponse = result.Item2;
                    if (!result.Item1)
                    {
                        pMessage = strWebResponse;
                        return (Success: false, ObjList: pObjList, Message: strWebResponse);
                    }
                    jsonInput = JObject.Parse(strWebResponse);
                    SdlCache.ActiveVenue.PastelCatDeposit = (long)jsonInput["ID"];
                    await saveVenueDetail();
                } 

                //Now create debtors account already... 
                jsonInput = new JObject();
                jsonInput["CashSale"] = false;
                jsonInput["GuestControl"] = false;
                jsonInput["DepositControl"] = true;
                jsonInput["AccountID"] = -1;
                jsonInput["ReservationID"] = -1;
                jsonInput["ContactID"] = -1;
                jsonInput["ContactName"] = SdlCache.ActiveVenue.PastelGLDepositCode;
                jsonInput["Category"] = new JObject(new JProperty("ID", SdlCache.ActiveVenue.PastelCustomerCatGuest));
                jsonInput["ID"] = SdlCache.ActiveVenue.PastelDepositID > 0 ? SdlCache.ActiveVenue.PastelDepositID : 0;
                jsonInput["Active"] = true;
                jsonInput["EnableCustomerZone"] = false;
                jsonInput["AutoAllocateToOldestInvoice"] = false;
                jsonInput["CommunicationMethod"] = 1; // communication method is required?
                jsonInput["Name"] = SdlCache.ActiveVenue.PastelGLDepositCode;
                jsonInput["AccountNumber"] = "";
                jsonInput["TaxReference"] = "";
                jsonInput["Email"] = "";
                jsonInput["Mobile"] = "";
                jsonInput["Telephone"] = "";
                jsonInput["Fax"] = "";
                jsonInput["PostalAddress01"] = "";
                jsonInput["PostalAddress02"] = "";
                jsonInput["PostalAddress03"] = "";
                jsonInput["PostalAddress04"] = "";
                jsonInput["PostalAddress05"] = "";
                pObjList.Add(jsonInput);
                // end control account...
            }
            // For ReportAccountingSystem.SagePicking nothing is saved, and the built objects come
            // back unposted with success.
            if (SdlCache.ActiveVenue.AccountingSystem != (int)ReportAccountingSystem.SagePicking)
            {
                // Saves in list order: the guest control record first, then the deposit record
                // when one was added. The first failed save stops the loop and returns the error
                // text.
                foreach (var obj in pObjList)
                {
                    strWebResponse = "";

                    var result = await getWebResponse("Customer/Save", obj, strWebResponse, pExportID, true);
                    strWebResponse = result.Item2;
                    if (!result.Item1)
                    {
                        pMessage = strWebResponse;
                        return (Success: false, ObjList: pObjList, Message: strWebResponse);
                    }
                    jsonInput = JObject.Parse(strWebResponse);
                    // Flags are tested in priority order: guest control, then deposit control,
                    // then cash sale. Each stores the returned ID on its own venue field and
                    // persists the venue.
                    if ((bool)obj["GuestControl"])
                    {
                        SdlCache.ActiveVenue.PastelGuestControlID = (long)jsonInput["ID"];
                        await saveVenueDetail();
                    }
                    else if ((bool)obj["DepositControl"])
                    {
                        SdlCache.ActiveVenue.PastelDepositID = (long)jsonInput["ID"];
                        await saveVenueDetail();
                    }
                    else if ((bool)obj["CashSale"])
                    {
                        SdlCache.ActiveVenue.PastelCashSaleID = (long)jsonInput["ID"];
                        await saveVenueDetail();
                    }
                    else
                    {
                        // For a record that is not a control account, a positive AccountID links
                        // the returned ID to that account. Otherwise a positive ReservationID
                        // links it to that reservation and contact. A record with neither gets no
                        // link.
                        if ((int)obj["AccountID"] > 0)
                        {
                            // The link struct names Pastel_InternalID as the field to update. A
                            // false from addLink ends the export with a mapping error.
                            var updObj = initStruct();
                            updObj.UpdateFieldName = "Pastel_InternalID";
                            updObj.Pastel_InternalID = (long)jsonInput["ID"];
                            updObj.AccountID = (int)obj["AccountID"];
                            if (!await addLink(updObj))
                            {
                                pMessage = "Could not map object";
                                return (Success: false, ObjList: pObjList, Message: pMessage);
                            }
                        }
                        else if ((int)obj["ReservationID"] > 0)
                        {
                            var updObj = initStruct();
                            updObj.UpdateFieldName = "Pastel_InternalID";
                            updObj.Pastel_InternalID = (long)jsonInput["ID"];
                            updObj.ContactID = (int)obj["ContactID"];
                            updObj.ReservationID = (int)obj["ReservationID"];
                            if (!await addLink(updObj))
                            {
                                pMessage = "Could not map object";
                                return (Success: false, ObjList: pObjList, Message: pMessage);
                            }
                        }
                    }
                }
            }
            // pMessage is still empty on success, so callers receive an empty message together
            // with the list of saved control records.
            return (Success: true, ObjList: pObjList, Message: pMessage);
        }

        #endregion
    }
}
