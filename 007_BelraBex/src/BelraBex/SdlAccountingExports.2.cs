/*
 * Builds the general-ledger account records a venue's accounting system needs and reads the
 * SdlPastelMappings rows that link local records to that system. ExpenseTypes assembles control
 * accounts, an opening-balance item, the postage-and-handling code and the other expense-type GL
 * codes. For Xero it hands the list back to the caller. For other systems it saves each record
 * through the "Account/Save" web call, then stores the returned IDs on the venue or as mapping
 * links. The helper lookups fetch a Pastel tax ID, a Xero internal code or GUID, and refund
 * mappings, and one resolves a tax type ID. Every method reads SdlCache.ActiveVenue for the system
 * type and stored IDs, and each database method logs exceptions through CustomLogger and returns
 * what it has gathered.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region ExpenseTypes
        /// <summary>
        /// Returns (all saved, records for the caller, accumulated messages). The incoming pObjList
        /// is replaced, so the caller's array is never appended to. The returned array is filled
        /// only on the Xero path; on every other path it comes back empty. pMessage is extended
        /// with each distinct save error.
        /// </summary>
        private static async Task<(bool, JArray, string)> ExpenseTypes(JArray pObjList, string pMessage)
        {
            // Set out JArray to fresh empty
            pObjList = new JArray();

            // Starts true and is cleared by any failed save, link or exception. The loop keeps
            // going after a failure so the remaining accounts are still attempted.
            bool allSaved = true;
            JObject objType;
            JObject objClass = new JObject();
            // Records are collected here first and only posted or copied out once every query has
            // finished, so the order of entries is the order of processing.
            List<JObject> objList = new List<JObject>();
            string strQry = "";
            try
            {
                // Any system other than Pastel gets a sales deposit control account built from the
                // venue's stored deposit code, description, GUID and ID.
                if (SdlCache.ActiveVenue.AccountingSystem != Infrastructure.Common.Enums.AccountingSystems.Pastel)
                {
                    // Xero Sales Deposit Control Account
                    objClass = new JObject();
                    objClass["Name"] = SdlCache.ActiveVenue.PastelGLDepositCode;
                    // The Xero code is the same token as the account name, with no truncation
                    // (unlike the expense accounts further down).
                    objClass["XeroCode"] = objClass["Name"];
                    objClass["Description"] = SdlCache.ActiveVenue.PastelGLDepositDescription;
                    objClass["Active"] = true;
                    objClass["OpeningBalanceItem"] = false;
                    objClass["DepositControlAccount"] = true;
                    objClass["RCDepositControlAccount"] = false;
                    objClass["InternalGuid"] = SdlCache.ActiveVenue.PastelDepositGuid;
                    objClass["ID"] = SdlCache.ActiveVenue.PastelDepositID;
                    // Category
                    objType = new JObject();
                    // The category depends on the system: Xero uses ID 3 "Current Liability",
                    // anything else that reached this block uses ID 1 "Sales".
                    if (SdlCache.ActiveVenue.AccountingSystem == Infrastructure.Common.Enums.AccountingSystems.Xero)
                    {
                        objType["ID"] = 3;
                        objType["Description"] = "Current Liability";
                    }
                    else
                    {
                        objType["ID"] = 1;
                        objType["Description"] = "Sales";
                    }
                    objClass["Category"] = objType;
                    objList.Add(objClass);
                }

                // Sales RC Deposit Control Account
                if (SdlCache.ActiveVenue.AccountingSystem == Infrastructure.Common.Enums.AccountingSystems.Pastel)
                {
                    // Only Pastel gets the RC deposit control account, so each run produces
                    // exactly one of the two control accounts.
                    objClass = new JObject();
                    objClass["Name"] = SdlCache.ActiveVenue.PastelRCDepositCode;
                    objClass["Description"] = SdlCache.ActiveVenue.PastelRCDepositDescription;
                    objClass["Active"] = true;
                    objClass["OpeningBalanceItem"] = false;
                    objClass["DepositControlAccount"] = false;
                    objClass["RCDepositControlAccount"] = true;
                    objClass["ID"] = SdlCache.ActiveVenue.PastelRCDepositID;
                    // Category
                    objType = new JObject();
                    // The category is fixed at ID 8 "Current Liabilities", which matches the
                    // non-Xero liability default used for discount/surcharge codes below.
                    objType["ID"] = 8;
                    objType["Description"] = "Current Liabilities";
                    objClass["Category"] = objType;
                    objList.Add(objClass);
                }

                // Account Creation Opening Balance Item
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Account Creation Opening Balance Item
                    objClass = new JObject();
                    // The opening-balance item is added for every system, with fallbacks when the
                    // venue fields are blank.
                    objClass["Name"] = "Opening Balance";
                    // If the venue has no create-item code, "Open Bal" is used as the Xero code.
                    objClass["XeroCode"] = !string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelCreateItemCode) ? SdlCache.ActiveVenue.PastelCreateItemCode : "Open Bal";
                    // If the venue has no create-item description, the description falls back to
                    // the name "Opening Balance".
                    objClass["Description"] = !string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelCreateItemDescription) ? SdlCache.ActiveVenue.PastelCreateItemDescription : objClass["Name"];
                    objClass["Active"] = true;
                    objClass["OpeningBalanceItem"] = true;
                    objClass["DepositControlAccount"] = false;
                    objClass["RCDepositControlAccount"] = false;
                    objType = new JObject();
                    // The category is always "Sales"; only the ID differs, 16 under Xero and 1
                    // otherwise.
                    if (SdlCache.ActiveVenue.AccountingSystem == Infrastructure.Common.Enums.AccountingSystems.Xero)
                    {
                        objType["ID"] = 16;
                        objType["Description"] = "Sales";
                    }
                    else
                    {
                        objType["ID"] = 1;
                        objType["Description"] = "Sales";
                    }
                    objClass["Category"] = objType;
                    // Zero and negative stored IDs are both sent as 0, for example -5 becomes 0.
                    objClass["ID"] = SdlCache.ActiveVenue.PastelCreateItemID > 0 ? SdlCache.ActiveVenue.PastelCreateItemID : 0;
                    // A null or empty stored GUID is sent as Guid.Empty.
                    objClass["InternalGuid"] = !SdlCache.GuidIsNullOrEmpty(SdlCache.ActiveVenue.PastelCreateItemGuid) ? SdlCache.ActiveVenue.PastelCreateItemGuid : Guid.Empty;
                    objList.Add(objClass);

                    // Get the linked expense account
                    strQry = "SELECT GLAccount,GLAccountDescription,(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE ((SdlGLCodes.ExpenseTypeID IS NOT NULL AND SdlPastelMappings.ExpenseTypeID=SdlGLCodes.ExpenseTypeID AND SdlPastelMappings.CloseID IS NULL AND ((SdlPastelMappings.PosRevenueID IS NULL AND SdlGLCodes.PosRevenueID IS NULL) OR SdlPastelMappings.PosRevenueID=SdlGLCodes.PosRevenueID)))),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE ((SdlGLCodes.ExpenseTypeID IS NOT NULL AND SdlPastelMappings.ExpenseTypeID=SdlGLCodes.ExpenseTypeID AND SdlPastelMappings.CloseID IS NULL AND ((SdlPastelMappings.PosRevenueID IS NULL AND SdlGLCodes.PosRevenueID IS NULL) OR SdlPastelMappings.PosRevenueID=SdlGLCodes.PosRevenueID)))),ExpenseTypeID,GLAccountType,GLAccountTypeID FROM SdlGLCodes WITH (NOLOCK) WHERE ExpenseTypeID IS NOT NULL AND ExpenseTypeID = " + ((int)Infrastructure.Common.Enums.ExpenseTypes.PostageAndHandling).ToString();
                    DB.CreateCommand(strQry, null);
                    DB.SetCommandTimeout(0);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first matching row is used; if there is none, no postage record
                        // is added.
                        if (await SQLdta.ReadAsync())
                        {
                            objClass = new JObject();
                            objClass["Name"] = await DB.SQLGetString(SQLdta, 0);
                            objClass["XeroCode"] = objClass["Name"];
                            objClass["Description"] = await DB.SQLGetString(SQLdta, 1);
                            objClass["Active"] = true;
                            objClass["OpeningBalanceItem"] = false;
                            objClass["DepositControlAccount"] = false;
                            objClass["RCDepositControlAccount"] = false;
                            // Category
                            objType = new JObject();
                            string strCategory = await DB.SQLGetString(SQLdta, 5);
                            int typeID = await DB.SQLGetId(SQLdta, 6);
                            // A missing type ID also discards the type text, so the ID and
                            // description are either both from the row or both defaults, never
                            // mixed.
                            if (typeID <= 0)
                            {
                                strCategory = "";
                            }
                            // The default is ID 2 "Cost of Sales". For example, type ID 0 with
                            // text "Expense" yields 2/"Cost of Sales", and type ID 9 with
                            // "Expense" stays 9/"Expense".
                            objType["ID"] = typeID > 0 ? typeID : 2;
                            objType["Description"] = !string.IsNullOrEmpty(strCategory) ? strCategory : "Cost of Sales";
                            objClass["Category"] = objType;
                            long accCodeID = await DB.SQLGetLongId(SQLdta, 2);
                            objClass["ID"] = accCodeID > 0 ? accCodeID : 0;
                            objClass["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 3);
                            objClass["ExpenseTypeID"] = await DB.SQLGetId(SQLdta, 4);
                            objList.Add(objClass);
                        }
                    }

                    // Create Expense Accounts
                    strQry = "SELECT GLAccount,GLAccountDescription,(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE ((SdlGLCodes.ExpenseTypeID IS NOT NULL AND SdlPastelMappings.ExpenseTypeID=SdlGLCodes.ExpenseTypeID AND SdlPastelMappings.CloseID IS NULL AND ((SdlPastelMappings.PosRevenueID IS NULL AND SdlGLCodes.PosRevenueID IS NULL) OR SdlPastelMappings.PosRevenueID=SdlGLCodes.PosRevenueID)))),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE ((SdlGLCodes.ExpenseTypeID IS NOT NULL AND SdlPastelMappings.ExpenseTypeID=SdlGLCodes.ExpenseTypeID AND SdlPastelMappings.CloseID IS NULL AND ((SdlPastelMappings.PosRevenueID IS NULL AND SdlGLCodes.PosRevenueID IS NULL) OR SdlPastelMappings.PosRevenueID=SdlGLCodes.PosRevenueID)))),SdlGLCodes.ExpenseTypeID,SdlGLCodes.PosRevenueID,SdlGLCodes.GLAccountType,SdlGLCodes.GLAccountTypeID FROM SdlGLCodes WITH (NOLOCK) WHERE ExpenseTypeID IS NOT NULL AND ExpenseTypeID <> " + ((int)Infrastructure.Common.Enums.ExpenseTypes.PostageAndHandling).ToString() + " AND ExpenseTypeID <> " + ((int)Infrastructure.Common.Enums.ExpenseTypes.ExternalGiftCard).ToString();
                    DB.CreateCommand(strQry, null);
                    DB.SetCommandTimeout(0);
                    // Get the category ID for liability/sales
                    int curLiabilityTypeID = SdlCache.ActiveVenue.AccountingSystem == Infrastructure.Common.Enums.AccountingSystems.Xero ? 3 : 8;
                    int salesTypeID = SdlCache.ActiveVenue.AccountingSystem == Infrastructure.Common.Enums.AccountingSystems.Xero ? 16 : 1;
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // One record is built per GL code row, and several rows may share the same
                        // GL account, which the save loop handles with the done list.
                        while (await SQLdta.ReadAsync())
                        {
                            objClass = new JObject();
                            string glAccountCode = await DB.SQLGetString(SQLdta, 0);
                            objClass["Name"] = glAccountCode;
                            objClass["Description"] = await DB.SQLGetString(SQLdta, 1);
                            // The Xero code keeps at most the first 10 characters, so
                            // "SALES-FOOD-BAR" (14 chars) becomes "SALES-FOOD"; shorter or empty
                            // codes pass through unchanged.
                            objClass["XeroCode"] = !string.IsNullOrEmpty(glAccountCode) && glAccountCode.Length > 10 ? glAccountCode.Substring(0, 10) : glAccountCode;
                            objClass["Active"] = true;
                            objClass["OpeningBalanceItem"] = false;
                            objClass["DepositControlAccount"] = false;
                            objClass["RCDepositControlAccount"] = false;
                            int expID = await DB.SQLGetId(SQLdta, 4);
                            // Vouchers, payments on account, payments-on-account awards and
                            // external gift cards are flagged to post as payments; a non-positive
                            // expense ID is never flagged.
                            bool postAsPayment = expID > 0 && (
                              expID == (int)Infrastructure.Common.Enums.ExpenseTypes.Voucher ||
                              expID == (int)Infrastructure.Common.Enums.ExpenseTypes.PaymentsOnAccount ||
                              expID == (int)Infrastructure.Common.Enums.ExpenseTypes.PaymentsOnAccountAward ||
                              expID == (int)Infrastructure.Common.Enums.ExpenseTypes.ExternalGiftCard);
                            // Category is either Sales or Liability
                            objType = new JObject();
                            string strCategory = await DB.SQLGetString(SQLdta, 6);
                            int typeID = await DB.SQLGetId(SQLdta, 7);
                            // As in the postage block, a missing type ID drops the type text so
                            // both category fields fall back together.
                            if (typeID <= 0)
                            {
                                strCategory = "";
                            }
                            // Discount/surcharge codes default to the liability category; every
                            // other expense type defaults to sales. For example, under Xero with
                            // no stored type a discount code gets 3/"Current Liabilities" and a
                            // voucher code gets 16/"Sales".
                            if (expID == (int)Infrastructure.Common.Enums.ExpenseTypes.DiscountSurcharge)
                            {
                                objType["ID"] = typeID > 0 ? typeID : curLiabilityTypeID;
                                objType["Description"] = !string.IsNullOrEmpty(strCategory) ? strCategory : "Current Liabilities";
                            }
                            else
                            {
                                objType["ID"] = typeID > 0 ? typeID : salesTypeID;
                                objType["Description"] = !string.IsNullOrEmpty(strCategory) ? strCategory : "Sales";
                            }
                            objClass["Category"] = objType;
                            long accCodeID = await DB.SQLGetLongId(SQLdta, 2);
                            objClass["PostAsPayment"] = postAsPayment;
                            // BankName repeats the full untruncated GL account name, not the
                            // 10-character Xero code.
                            objClass["BankName"] = objClass["Name"];
                            objClass["ID"] = accCodeID > 0 ? accCodeID : 0;
                            objClass["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 3);
                            objClass["ExpenseTypeID"] = expID;
                            objClass["IsRefund"] = false;
                            objClass["PosRevenueID"] = await DB.SQLGetId(SQLdta, 5);
                            objList.Add(objClass);
                        }
                    }

                    // Under Xero nothing is saved here: the records go back in pObjList for the
                    // caller to post, and the method reports success.
                    if (SdlCache.ActiveVenue.AccountingSystem == Infrastructure.Common.Enums.AccountingSystems.Xero)
                    {
                        // Just a sledgehammer apprach to setting Xero items in a valid order
                        foreach (JObject obj in objList)
                        {
                            pObjList.Add(obj);
                        }
                        allSaved = true;
                    }
                    else
                    {
                        // The done list holds the GL accounts saved during this run with their
                        // returned internal IDs, so a repeated GL code is linked rather than saved
                        // again. codes starts null and is threaded through each getWebResponse
                        // call, which may return a list of known account codes.
                        List<AddLinkStruct> done = new List<AddLinkStruct>();
                        List<JObject> codes = null;
                        // Need to sort out the objClass info
                        foreach (JObject obj in objList)
                        {
                            string returnMessage = "";
                            // First check if this GL code is already done
                            AddLinkStruct posted = done.Find(G => G.GLAccount == obj["Name"].ToString());
                            bool success = true;
                            if (string.IsNullOrEmpty(posted.GLAccount))
                            {
                                (success, returnMessage, codes) = await getWebResponse("Account/Save", obj, returnMessage, 0, codes, true);
                            }
                            if (!success)
                            {
                                allSaved = false;
                                // The same error text is appended only once, and messages are
                                // separated by newlines.
                                if (!pMessage.Contains(returnMessage))
                                {
                                    pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + returnMessage;
                                }
                                continue;
                            }
                            // A GL code already saved this run reuses its earlier internal ID. A
                            // mapping link is written for this expense type and revenue ID without
                            // a second web call.
                            if (!string.IsNullOrEmpty(posted.GLAccount))
                            {
                                // Have posted this code once already this run so just make a posting log link for it
                                AddLinkStruct tStat = initStruct();
                                tStat.UpdateFieldName = "Pastel_InternalID";
                                tStat.Pastel_InternalID = posted.Pastel_InternalID;
                                tStat.GLAccount = obj["Name"].ToString();
                                // A missing ExpenseTypeID or PosRevenueID key is recorded as -1.
                                tStat.ExpenseTypeID = obj["ExpenseTypeID"] != null ? (int)obj["ExpenseTypeID"] : -1;
                                tStat.PosRevenueID = obj["PosRevenueID"] != null ? (int)obj["PosRevenueID"] : -1;
                                if (!await addLink(tStat))
                                {
                                    allSaved = false;
                                    continue;
                                }
                                continue;
                            }

                            // Now we can parse the response
                            objClass = JObject.Parse(returnMessage);
                            // Add it to the list of done codes to avoid repeat checking
                            if (codes != null && !codes.Any(C => (long)C["ID"] == (long)objClass["ID"]))
                            {
                                codes.Add(objClass);
                            }
                            // The opening-balance item and both deposit control accounts store
                            // their new ID on the venue and persist it. They get no mapping row
                            // and are not added to done.
                            if ((bool)obj["OpeningBalanceItem"])
                            {
                                SdlCache.ActiveVenue.PastelCreateItemID = (long)objClass["ID"];
                                await saveVenueDetail();
                                continue;
                            }
                            if ((bool)obj["DepositControlAccount"])
                            {
                                SdlCache.ActiveVenue.PastelDepositID = (long)objClass["ID"];
                                await saveVenueDetail();
                                continue;
                            }
                            if ((bool)obj["RCDepositControlAccount"])
                            {
                                SdlCache.ActiveVenue.PastelRCDepositID = (long)objClass["ID"];
                                await saveVenueDetail();
                                continue;
                            }
                            // Post to SdlPastelMappings table
                            AddLinkStruct posted2 = initStruct();
                            posted2.UpdateFieldName = "Pastel_InternalID";
                            posted2.Pastel_InternalID = (long)objClass["ID"];
                            posted2.GLAccount = obj["Name"].ToString();
                            posted2.ExpenseTypeID = obj["ExpenseTypeID"] != null ? (int)obj["ExpenseTypeID"] : -1;
                            posted2.PosRevenueID = obj["PosRevenueID"] != null ? (int)obj["PosRevenueID"] : -1;
                            done.Add(posted2);
                            if (!await addLink(posted2))
                            {
                                allSaved = false;
                                continue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a bad save response, aborts the rest of the run. It is
                // logged and reported as not all saved, with whatever pObjList and pMessage hold
                // at that point.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex, false);
                allSaved = false;
            }
            return (allSaved, pObjList, pMessage);
        }
        #endregion  ExpenseTypes

        #region Utility
        /// <summary>
        /// Returns the Pastel internal ID mapped to a tax ID. It returns 0 for any other system,
        /// when no mapping row exists, or after a logged exception.
        /// </summary>
        private static async Task<long> getSageTaxID(int pTaxID)
        {
            long sageID = 0;
            string strQry = "";
            if (SdlCache.ActiveVenue.AccountingSystem != Infrastructure.Common.Enums.AccountingSystems.Pastel)
            {
                return sageID;
            }
            try
            {
                // Only the first returned row is read, so if several mappings share the tax ID,
                // whichever the database returns first wins.
                strQry = "SELECT SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=" + pTaxID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry, null);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            sageID = await DB.SQLGetLongId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex, false);
            }
            return sageID;
        }
        /// <summary>
        /// Returns the Xero internal code from the mapping row whose named column equals pTaxID,
        /// for example ("TaxID", 5) filters on SdlPastelMappings.TaxID=5. It returns "" for a blank
        /// column name, a non-Xero system, no row, or a logged exception.
        /// </summary>
        private static async Task<string> getInternalCode(int pTaxID, string pDBFieldName)
        {
            if (string.IsNullOrEmpty(pDBFieldName))
            {
                return "";
            }
            if (SdlCache.ActiveVenue.AccountingSystem != Infrastructure.Common.Enums.AccountingSystems.Xero)
            {
                return "";
            }
            string code = "";
            string strQry = "";
            try
            {
                // The column name is spliced directly into the SQL text, so pDBFieldName must be a
                // real SdlPastelMappings column or the query fails and is logged.
                strQry = "SELECT SdlPastelMappings.InternalCode FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings." + pDBFieldName + "=" + pTaxID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry, null);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            code = await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex, false);
            }
            return code;
        }
        /// <summary>
        /// Returns the Xero internal GUID from the mapping row whose named column equals pValue. In
        /// every shown path it returns Guid.Empty rather than null when there is nothing to return.
        /// </summary>
        private static async Task<Guid?> getInternalGuid(string pValue, string pDBFieldName)
        {
            if (string.IsNullOrEmpty(pDBFieldName))
            {
                return Guid.Empty;
            }
            if (SdlCache.ActiveVenue.AccountingSystem != Infrastructure.Common.Enums.AccountingSystems.Xero)
            {
                return Guid.Empty;
            }
            Guid? code = Guid.Empty;
            string strQry = "";
            try
            {
                // The value is quoted as a string literal with single quotes doubled, so "O'Neil"
                // becomes 'O''Neil'; a null value is searched as ''.
                strQry = "SELECT SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings." + pDBFieldName + "='" + (pValue ?? "").Replace("'", "''") + "'";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry, null);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // Fetch the InternalGuid 
                            Guid g = await DB.SQLGetGuid(SQLdta, 0);
                            code = g;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex, false);
            }
            return code;
        }
        /// <summary>
        /// For Xero venues that do not post refunds to a refund control account, returns one or
        /// more JSON entries per transaction describing the payment each refund reverses. Otherwise
        /// it returns an empty array. An entry with an empty InternalGUID and PaymentTypeID -1
        /// carries no usable mapping for its transaction.
        /// </summary>
        private static async Task<JArray> getRefundedPayments(List<Infrastructure.Common.Structs.AccountingTransStruct> pTransactions, int pCloseID)
        {
            JArray xeroIDs = new JArray();
            if (SdlCache.ActiveVenue.AccountingSystem != Infrastructure.Common.Enums.AccountingSystems.Xero)
            {
                return xeroIDs;
            }
            if (SdlCache.ActiveVenue.PostRefundsToRefundCtrl)
            {
                return xeroIDs;
            }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    for (int i = 0; i < pTransactions.Count; i++)
                    {
                        JObject item;
                        // Transactions that refund nothing (RefundID 0 or below) still get an
                        // entry, with an empty GUID, so every input transaction is represented.
                        if (pTransactions[i].RefundID <= 0)
                        {
                            item = new JObject();
                            item["InternalGUID"] = Guid.Empty;
                            item["IsDeposit"] = pTransactions[i].OrigTranIsDeposit;
                            item["Amount"] = pTransactions[i].Amount;
                            item["TransactionID"] = pTransactions[i].TransactionID;
                            item["RefundID"] = pTransactions[i].RefundID;
                            item["PaymentTypeID"] = -1;
                            xeroIDs.Add(item);
                            continue;
                        }
                        // RefundID is looked up as the mapped TransactionID of the original
                        // payment, joined to SdTransactions to get its payment type.
                        string strQry = "SELECT SdlPastelMappings.InternalGUID, SdlPastelMappings.IsDeposit, T.PaymentTypeID FROM SdlPastelMappings WITH (NOLOCK)  INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID=SdlPastelMappings.TransactionID WHERE SdlPastelMappings.TransactionID=" + pTransactions[i].RefundID.ToString();
                        // A reopened reconciliation (positive ID, or the special -2) restricts the
                        // match to that exact CloseID. Otherwise only mappings from closes earlier
                        // than pCloseID count, for example pCloseID 40 matches CloseID 39 but not
                        // 40.
                        if (pTransactions[i].OrigTranReconID > 0 || pTransactions[i].OrigTranReconID == -2)
                        {
                            // When reopened recons we are only interested in refunds for the reopened recon amount
                            strQry = strQry + " AND CloseID=" + pTransactions[i].OrigTranReconID.ToString();
                        }
                        else
                        {
                            strQry = strQry + " AND CloseID<" + pCloseID.ToString();
                        }
                        DB.CreateCommand(strQry, null);
                        using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (SQLdta.HasRows)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    bool origIsDeposit = pTransactions[i].OrigTranIsDeposit;
                                    bool thisIsDeposit = await DB.SQLGetBoolean(SQLdta, 1);
                                    // If the refund and the original mapping disagree on deposit
                                    // versus non-deposit, a GUID-less entry is emitted instead of
                                    // the mapped payment, keeping the refund's own deposit flag.
                                    if (origIsDeposit != thisIsDeposit)
                                    {
                                        // Transfer it from one to the other
                                        item = new JObject();
                                        item["InternalGUID"] = Guid.Empty;
                                        item["IsDeposit"] = pTransactions[i].OrigTranIsDeposit;
                                        item["Amount"] = pTransactions[i].Amount;
                                        item["TransactionID"] = pTransactions[i].TransactionID;
                                        item["RefundID"] = pTransactions[i].RefundID;
                                        item["PaymentTypeID"] = -1;
                                        xeroIDs.Add(item);
                                        continue;
                                    }
                                    item = new JObject();
                                    item["InternalGUID"] = await DB.SQLGetGuid(SQLdta, 0);
                                    item["IsDeposit"] = await DB.SQLGetBoolean(SQLdta, 1);
                                    item["Amount"] = pTransactions[i].Amount;
                                    item["TransactionID"] = pTransactions[i].TransactionID;
                                    item["RefundID"] = pTransactions[i].RefundID;
                                    item["PaymentTypeID"] = await DB.SQLGetId(SQLdta, 2);
                                    // Matched rows with a null or empty GUID are skipped, so a
                                    // mapping row without a GUID adds nothing.
                                    if (!SdlCache.GuidIsNullOrEmpty(await DB.SQLGetGuid(SQLdta, 0)))
                                    {
                                        xeroIDs.Add(item);
                                    }
                                }
                            }
                            else
                            {
                                // When no mapping row matches the filters, a single GUID-less
                                // entry is emitted for the transaction.
                                item = new JObject();
                                item["InternalGUID"] = Guid.Empty;
                                item["isDeposit"] = pTransactions[i].OrigTranIsDeposit;
                                item["Amount"] = pTransactions[i].Amount;
                                item["TransactionID"] = pTransactions[i].TransactionID;
                                item["RefundID"] = pTransactions[i].RefundID;
                                item["PaymentTypeID"] = -1;
                                xeroIDs.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop; the entries built so far are still returned.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex, false);
            }
            return xeroIDs;
        }
        /// <summary>
        /// Picks the tax type ID for a tax item and rate. It prefers the stored mOld* IDs for exact
        /// 14% and 8.4% rates. It falls back to the venue's zero-tax item when the ID or rate is
        /// not positive, and otherwise returns pTaxID unchanged.
        /// </summary>
        private static long getTaxTypeID(long pTaxID, double pTaxPerc)
        {
            // Rates are compared for exact equality, so 14.0 matches but 14.000001 does not.
            if (pTaxPerc == 14)
            {
                // The accommodation tax item uses mOldAccTaxTypeID only. If that is not set it
                // does not try mOldTaxTypeID and carries on to the later checks.
                if (pTaxID == SdlCache.ActiveVenue.PastelAccommodationTaxItemID)
                {
                    if (mOldAccTaxTypeID > 0)
                    {
                        return mOldAccTaxTypeID;
                    }
                }
                else if (mOldTaxTypeID > 0)
                {
                    return mOldTaxTypeID;
                }
            }
            // For example, (7, 8.4) returns mOldLongTaxTypeID when it is positive, and otherwise
            // falls through, finally returning 7.
            if (mOldLongTaxTypeID > 0 && pTaxPerc == 8.4)
            {
                return mOldLongTaxTypeID;
            }
            // Either a non-positive ID or a non-positive rate selects the zero-tax item, for
            // example (7, 0) and (0, 15) both return PastelZeroTaxItemID, while (7, 15) returns 7.
            if (!(pTaxID > 0 && pTaxPerc > 0))
            {
                return SdlCache.ActiveVenue.PastelZeroTaxItemID;
            }
            return pTaxID;
        }
        #endregion
    }
}
