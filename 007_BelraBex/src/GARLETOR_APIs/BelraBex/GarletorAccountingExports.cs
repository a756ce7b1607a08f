/*
 * Works out which tax type in the active venue's accounting system each accounting line item
 * belongs to. It also declares private structs that the partial class uses for link, balance and
 * task data. The public Taxes overload can first refresh the tax list through another Taxes
 * overload. It then walks the line items against that list and builds a new list carrying each
 * item's matched tax type ID, code and tax ID. When nothing matches, it falls back to getSageTaxID
 * and getInternalCode, and the matching rules depend on
 * GarletorCache.ActiveVenue.AccountingSystem.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Logging;
using System.Data.SqlTypes;
using Infrastructure.Common.Constants;
using DatabaseHandlers;
using Wrapper;
using CurrencyCodes;
using AutoMapper;
using Twilio;
using QRCoder;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;
//using Google.Authenticator;
using System.Data.SqlClient;
using Ionic.Zlib;

namespace BelraBex {
    /// <summary>
    /// GarletorAccountingExports
    /// <para>Performs accounting data collection, conversion and posting to the various accounting systems</para>
    /// </summary>
    public partial class SdlAccountingExports {

        /* Inner Structs */
        #region Inner Structs

        private struct AddLinkStruct {
            public bool IsTax;
            public bool IsDeposit;

            public string UpdateFieldName;

            public long Pastel_InternalID;

            public int TaxID, InvoiceID;
            public int AccountID, ContactID, ReservationID, TransactionID;
            public string GLAccount, OrderNumber;
            public int GRV_CreditNoteID, Link_TransactionID;
            public Guid? InternalGuid;

            public int Post_InvoiceID;
            public int CloseID;

            public string InternalCode;
            public int ProductID, CategoryID, SubCategoryID;
            public int Purchase_ProductID, Purchase_CategoryID, Purchase_SubCategoryID;
            public int LevyID;
            public int ExpenseTypeID;
            public int PaymentTypeID;
            public int PosRevenueID;
        }
        private struct BalanceStruct {
            public List<AccountingTransStruct> Transactions;

            public string GLCode;
            public KeyValuePair<int, double> Tax;
            public bool IsExpenseType;
            public bool IsDeposit;
            public bool ExcludeOthers;
            public ReportAccountingType AccountingType;
            public int ReconID;
            public DateTime CloseDate;
            public bool PaymentsMade;
            public bool Invoiced;
            public bool AllTaxes;
            public bool IsLevies;
            public bool IsCreditNotes;
            public bool IsReturns;
            public int PosRevenueID;
            //Sun Account Related
            public bool IsPayment;
            public bool IsAccom;
            public bool IsCancellationFee;
        }

        /// <summary>
        /// Carries a success flag and message together with two lists of JSON objects, one of them
        /// kept apart for payment objects.
        /// </summary>
        private struct AccountingTaskStruct {
            public bool Success;
            public string Message;
            public List<JObject> ObjList;
            public List<JObject> PayObjList;
        }
        #endregion

        #region Sage One UI

        /// <summary>
        /// Returns a success flag, the line data, the possibly refreshed tax list and a message.
        /// Success is false only when the refresh fails; otherwise it compares the line-item count
        /// before and after the new list replaces the old one.
        /// </summary>
        public static async Task<(bool, AccountingPostData, JArray, string)> Taxes(bool pUpdateTaxes, JArray pObjList, string pMessage, bool pDoPost, AccountingPostData pData) {
            // When the refresh fails, pData is returned untouched, with the list and message from
            // the refresh.
            if (pUpdateTaxes) {
                var data = await SdlAccountingExports.Taxes(pObjList, pMessage, pDoPost);
                var success = data.Item1;
                pObjList = data.Item2;
                pMessage = data.Item3;
                if (success == false) {
                    return (false, pData, pObjList, pMessage);
                }
            }

            var tempLineItems = new List<AccountingLineItem>();
            foreach (AccountingLineItem L in pData.LineItems) {
                AccountingLineItem T = L;
                bool found = false;
                // Under Sage300WebAPI, a line with a TaxID of zero or less skips matching entirely
                // and gets tax type 0 with code "NONE"; every other line goes through the list.
                if (GarletorCache.ActiveVenue.AccountingSystem != ExportMModule.Sage300WebAPI.GetHashCode() || L.TaxID > 0) {
                    foreach (JToken O in pObjList) {
                        // Sage300WebAPI and SagePastelXABORA require both the tax ID and the
                        // percentage to match, while the other systems match on percentage alone.
                        if (GarletorCache.ActiveVenue.AccountingSystem == ExportMModule.Sage300WebAPI.GetHashCode() || GarletorCache.ActiveVenue.AccountingSystem == ExportMModule.SagePastelXABORA.GetHashCode()) {
                            //clean if it is reverse then revert to -
                            int tempTaxID = Convert.ToInt32(O["TaxID"]);
                            // The list stores percentages as fractions, so they are scaled to
                            // compare with TaxPerc: 0.15 becomes 15.
                            double tempPercent = Convert.ToDouble(O["Percentage"]) * 100;
                            if (tempTaxID > 0) {
                                TaxInfo currentTax = SdhTaxes.GetTaxInfo(tempTaxID);
                                // An entry whose percentage equals the tax's rule percentage from
                                // SdhTaxes gets its ID negated. For example, TaxID 4 with a 15
                                // rule percentage and a 15 entry becomes -4, and that sign steers
                                // the checks below.
                                if (currentTax.mRulePercentage == tempPercent) {
                                    tempTaxID *= -1;
                                }

                            }
                            // The sign is ignored when comparing IDs, so entry 4 or -4 matches a
                            // line whose TaxID is 4 or -4. The percentage must be exactly equal.
                            if ((tempTaxID != L.TaxID && tempTaxID * -1 != L.TaxID) || tempPercent != L.TaxPerc) {
                                continue;
                            }
                            if (GarletorCache.ActiveVenue.AccountingSystem == ExportMModule.Sage300WebAPI.GetHashCode()) {
                                if (tempTaxID > 0) {
                                    // With a positive ID, the entry must carry the expenses tax
                                    // code exactly when the line has an expense type, and the
                                    // accommodation code exactly when the line IsAccom. Entries
                                    // with the purchases or long-stay code are never taken.
                                    if ((L.ExpenseTypeID > 0) != (O["InternalCode"].ToString() == GarletorCache.ActiveVenue.PastelExpensesTaxItemCode) || L.IsAccom != (O["InternalCode"].ToString() == GarletorCache.ActiveVenue.PastelAccommodationTaxItemCode) || O["InternalCode"].ToString() == GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode || O["InternalCode"].ToString() == GarletorCache.ActiveVenue.PastelLongStayTaxItemCode) {
                                        continue;
                                    }
                                } else {
                                    if (tempTaxID < 0) {
                                        // With a negated ID, the entry must carry the long-stay
                                        // code exactly when the line IsAccom.
                                        if (L.IsAccom != (O["InternalCode"].ToString() == GarletorCache.ActiveVenue.PastelLongStayTaxItemCode)) {
                                            continue;
                                        }
                                    }
                                }
                            } else if (GarletorCache.ActiveVenue.AccountingSystem == ExportMModule.SagePastelXABORA.GetHashCode()) {
                                if (tempTaxID > 0) {
                                    // These are the same rules as for Sage300WebAPI, but they
                                    // compare the entry's numeric ID against the venue's tax item
                                    // IDs instead of codes.
                                    if ((L.ExpenseTypeID > 0) != ((Convert.ToInt64(O["ID"])) == GarletorCache.ActiveVenue.PastelExpensesTaxItemID) || L.IsAccom != ((Convert.ToInt64(O["ID"])) == GarletorCache.ActiveVenue.PastelAccommodationTaxItemID) || (Convert.ToInt64(O["ID"])) == GarletorCache.ActiveVenue.PastelPurchasesTaxItemID || (Convert.ToInt64(O["ID"])) == GarletorCache.ActiveVenue.PastelLongStayTaxItemID) {
                                        continue;
                                    }
                                } else {
                                    if (tempTaxID < 0) {
                                        if (L.IsAccom != ((Convert.ToInt64(O["ID"])) == GarletorCache.ActiveVenue.PastelLongStayTaxItemID)) {
                                            continue;
                                        }
                                    }
                                }
                            }

                            // The line keeps the possibly negated ID, so the sign chosen above is
                            // carried into the result.
                            T.TaxID = tempTaxID;
                            T.TaxTypeID = Convert.ToInt64(O["ID"]);
                            T.TaxTypeCode = O["InternalCode"].ToString();

                            found = true;
                            break;
                        } else {
                            // The first entry with an equal percentage wins. For SagePastelWorX,
                            // the entry's Name replaces InternalCode as the code.
                            if (Convert.ToDouble(O["Percentage"]) * 100 == L.TaxPerc) {
                                T.TaxTypeID = Convert.ToInt64(O["ID"]);
                                T.TaxTypeCode = O["InternalCode"].ToString();
                                T.TaxID = Convert.ToInt32(O["TaxID"]);
                                if (GarletorCache.ActiveVenue.AccountingSystem == ExportMModule.SagePastelWorX.GetHashCode()) {
                                    T.TaxTypeCode = O["Name"].ToString();
                                }
                                found = true;
                                break;
                            }
                        }
                    }
                } else {
                    T.TaxTypeID = 0;
                    T.TaxTypeCode = "NONE";
                    found = true;
                }
                if (found == false) {
                    // No entry matched, so the tax type ID and code are looked up directly from
                    // the line's own TaxID.
                    T.TaxTypeID = await SdlAccountingExports.getSageTaxID(L.TaxID);

                    T.TaxTypeCode = await SdlAccountingExports.getInternalCode(L.TaxID, @"TaxID");
                    T.TaxID = L.TaxID;
                    if (GarletorCache.ActiveVenue.AccountingSystem == ExportMModule.SagePastelWorX.GetHashCode()) {
                        TaxInfo currentTax = SdhTaxes.GetTaxInfo(L.TaxID);
                        if (!string.IsNullOrEmpty(currentTax.mName)) {
                            // For SagePastelWorX, the code becomes the tax name plus the
                            // percentage: a tax named X at TaxPerc 15 gives "X - 15". An empty
                            // name keeps the looked-up code.
                            T.TaxTypeCode = currentTax.mName + " - " + L.TaxPerc.ToString();
                        }
                    }
                    // A zero percentage forces "NONE" over whatever code the lookups returned.
                    if (T.TaxPerc == 0) {
                        T.TaxTypeCode = "NONE";
                    }
                }
                tempLineItems.Add(T);
            }

            // The count is read before the replacement, because pData.LineItems points at the new
            // list afterwards.
            int sourceTaxCTotal = pData.LineItems.Count;
            pData.LineItems = tempLineItems;
            return (sourceTaxCTotal == pData.LineItems.Count, pData, pObjList, pMessage);
        }

        /// <summary>
        /// Forwards to the overload that also takes an order number list, passing null, and returns
        /// only its success flag and response text.
        /// </summary>
        private static async Task<(bool, string)> getWebResponse(string pRequestUrl, JObject pOriginalData, string pResponse, int pExportID, bool pCheckDuplicate = true) {
            List<JObject> orderNumberList = null;
            var data = await SdlAccountingExports.getWebResponse(pRequestUrl, pOriginalData, pResponse, pExportID, orderNumberList, pCheckDuplicate);
            var success = data.Item1;
            pResponse = data.Item2;
            return (success, pResponse);
        }
        #endregion Sage One UI

    }
}
