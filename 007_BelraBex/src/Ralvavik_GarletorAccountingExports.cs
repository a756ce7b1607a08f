/*
 * Takes a JSON payload of accounting records, cuts it down to the inner object, and walks a fixed
 * sequence of named arrays (Debtors, TaxInvoices, Payments and so on), writing each record's
 * InternalGuid or InternalCode back against local IDs. Most records become an AddLinkStruct from
 * initStruct, filled with the matching local keys and passed to addLink. Records flagged as
 * special control items instead set a field on the shared GarletorCache.ActiveVenue and persist it
 * through saveVenueDetail. Sections run in source order, and the first failed link ends the call
 * with false while earlier links stay in place. When every section passes, deposit amounts go to
 * updateDepStillToAllocate per export, and SavePostingDate may run last.
 */
using Infrastructure.Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Utils;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns (true, empty string) only when every present section maps. Otherwise it returns
        /// (false, message), where the message names the section or is the exception message.
        /// Sections absent from the payload are skipped, so an empty object succeeds with no
        /// changes.
        /// </summary>
        public static async Task<(bool success, string message)> UpdateAccountingData(JObject pAccountingData)
        {
            // The incoming object is turned into text so the payload can be unwrapped by string
            // slicing before it is parsed again.
            string resultString = Newtonsoft.Json.JsonConvert.SerializeObject(pAccountingData);
            // A match at index 0 cannot happen because the serialized text starts with "{" or is
            // "null", so the test only separates found from not found (-1). When the key is not
            // found, the text is used unchanged.
            int accountInfoIndex = resultString.IndexOf("pAccountingData");
            if (accountInfoIndex > 0)
            {
                // Worked trace for a wrapped payload: {"pAccountingData":"{\"Debtors\":[]}"}
                // becomes pAccountingData":"{\"Debtors\":[]}"} here, then {\"Debtors\":[]}"} after
                // the next slice.
                resultString = resultString.Substring(accountInfoIndex);
                resultString = resultString.Substring(resultString.IndexOf("{"));
                // Dropping the text from the last "}" onward removes the wrapper's closing brace,
                // which leaves {\"Debtors\":[]}" with a trailing quote in the trace.
                resultString = resultString.Substring(0, resultString.LastIndexOf("}"));
                // Cutting just after the new last "}" discards that trailing quote of the wrapped
                // string value, giving {\"Debtors\":[]} in the trace.
                resultString = resultString.Substring(0, resultString.LastIndexOf("}") + 1);
                // Removing every backslash turns the escaped quotes back into plain ones, so the
                // trace ends as {"Debtors":[]}. A backslash inside any value is removed as well.
                resultString = resultString.Replace("\\", string.Empty);
            }
            // The normalized payload is logged on every call, before any processing, under the
            // provider-error log type.
            Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, resultString);

            // This parse sits outside the try block, so text that is not a JSON object throws to
            // the caller instead of returning a (false, message) tuple.
            pAccountingData = JsonConvert.DeserializeObject<JObject>(resultString);
            // Stays empty on success and is set only from a caught exception.
            string strErrorMessage = string.Empty;
            try
            {
                JArray jsonObjectArray;
                // Each section is optional and a missing key skips it. A present key must hold an
                // array, or the cast throws and the catch returns false.
                if (pAccountingData["Debtors"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["Debtors"];
                    // Elements are cast to JObject, so a Debtors entry that is not an object
                    // throws.
                    foreach (JObject jsonObject in jsonObjectArray)
                    {
                        // Debtors without InternalGuid are skipped silently. This section and
                        // TaxInvoices test only for a missing guid, not an empty one.
                        if (jsonObject["InternalGuid"] != null)
                        {
                            // The flags are tested in order, so GuestControl wins over CashSale.
                            // Both flags must be present on every debtor that carries a guid for
                            // the casts to succeed. Either flag writes one venue field and saves
                            // the venue rather than creating a link.
                            if ((bool)jsonObject["GuestControl"])
                            {
                                // The field changes in the shared cache first and is saved at
                                // once, so several flagged debtors cause several saves and the
                                // last one wins.
                                GarletorCache.ActiveVenue.PastelDebtorControlGuid = (Guid)jsonObject["InternalGuid"];
                                await saveVenueDetail();
                            }
                            else if ((bool)jsonObject["CashSale"])
                            {
                                GarletorCache.ActiveVenue.PastelCashSaleGuid = (Guid)jsonObject["InternalGuid"];
                                await saveVenueDetail();
                            }
                            else
                            {
                                // AccountID is tested before ReservationID, so a debtor with
                                // AccountID 5 and ReservationID 9 is linked by account only. A
                                // debtor with neither above zero is skipped with no error.
                                if ((int)jsonObject["AccountID"] > 0)
                                {
                                    AddLinkStruct linkStruct = initStruct();
                                    linkStruct.UpdateFieldName = "InternalGuid";
                                    linkStruct.AccountID = (int)jsonObject["AccountID"];
                                    linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];

                                    if (!await addLink(linkStruct))
                                    {
                                        // The offending record is logged before returning so the
                                        // failed mapping can be traced. Links already made for
                                        // earlier records stay.
                                        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                        return (false, "Could not map Debtors object");
                                    }
                                }
                                else if ((int)jsonObject["ReservationID"] > 0)
                                {
                                    // Reservation debtors carry ContactID as well, so that field
                                    // must exist whenever ReservationID is positive.
                                    AddLinkStruct linkStruct = initStruct();
                                    linkStruct.UpdateFieldName = "InternalGuid";
                                    linkStruct.ContactID = (int)jsonObject["ContactID"];
                                    linkStruct.ReservationID = (int)jsonObject["ReservationID"];
                                    linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];

                                    if (!await addLink(linkStruct))
                                    {
                                        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                        return (false, "Could not map Debtors object");
                                    }
                                }
                            }
                        }
                    }
                }

                if (pAccountingData["TaxInvoices"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["TaxInvoices"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        if (jsonObject["InternalGuid"] != null)
                        {
                            // Cancellation-fee invoices are linked per transaction instead of per
                            // invoice. TransactionIDs may arrive as an array or as text holding
                            // one, and both are read through their text form. A missing
                            // IsCancellationFee falls through to the invoice branch.
                            if (jsonObject["IsCancellationFee"] != null && (bool)jsonObject["IsCancellationFee"] && !jsonObject["TransactionIDs"].IsNullOrEmpty() && !string.IsNullOrEmpty(jsonObject["TransactionIDs"].ToString()))
                            {
                                // The parsed result must be an array of integers. For example,
                                // "[12,15]" makes two links, to transactions 12 and 15, that share
                                // the invoice's guid.
                                var transIDs = (JArray)ConvertStringToJson(jsonObject["TransactionIDs"].ToString());
                                for (int i = 0; i < transIDs.Count; i++)
                                {
                                    AddLinkStruct linkStruct = initStruct();
                                    linkStruct.UpdateFieldName = "InternalGuid";
                                    linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];
                                    linkStruct.TransactionID = (int)transIDs[i];
                                    // The first failed transaction ends the whole call, so later
                                    // transaction IDs on the same invoice are not attempted.
                                    if (!await addLink(linkStruct))
                                    {
                                        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                        return (false, "Could not map TaxInvoices object");
                                    }
                                }
                                transIDs = null;
                            }
                            else
                            {
                                // Ordinary invoices, and cancellation fees without transaction
                                // IDs, are linked by InvoiceID, which must be present.
                                AddLinkStruct linkStruct = initStruct();
                                linkStruct.UpdateFieldName = "InternalGuid";
                                linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];
                                linkStruct.Post_InvoiceID = (int)jsonObject["InvoiceID"];

                                if (!await addLink(linkStruct))
                                {
                                    Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                    return (false, "Could not map TaxInvoices object");
                                }
                            }
                        }
                    }
                }
                if (pAccountingData["Payments"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["Payments"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        // Payments take one of two routes. RefundedPayIDs, a list of objects that
                        // each name a transaction, takes precedence. Otherwise a plain
                        // TransactionIDs list is used with the payment's own guid.
                        JArray transIDs = null;
                        // RefundedPayIDs is read through its text form, like TransactionIDs, and
                        // must parse to an array of objects.
                        if (!jsonObject["RefundedPayIDs"].IsNullOrEmpty() && !string.IsNullOrEmpty(jsonObject["RefundedPayIDs"].ToString()))
                        {
                            transIDs = (JArray)ConvertStringToJson(jsonObject["RefundedPayIDs"].ToString());
                        }

                        if (!transIDs.IsNullOrEmpty())
                        {
                            // Unlike Debtors and TaxInvoices, a failed link here only clears this
                            // flag. Every transaction on the payment is attempted before the
                            // payment as a whole reports failure.
                            bool success = true;
                            for (int i = 0; i < transIDs.Count; i++)
                            {
                                // A refund entry with its own non-empty guid is linked with that
                                // guid. An entry without one falls back to the parent payment's
                                // guid, and an entry is skipped when neither has a guid.
                                if (transIDs[i]["InternalGuid"] != null &&
                                    !GarletorCache.GuidIsNullOrEmpty((Guid)transIDs[i]["InternalGuid"]))
                                {
                                    AddLinkStruct linkStruct2 = initStruct();
                                    linkStruct2.UpdateFieldName = "InternalGuid";
                                    linkStruct2.InternalGuid = (Guid)transIDs[i]["InternalGuid"];
                                    // Refund entries default to not being a deposit when IsDeposit
                                    // is absent, while the payment-level fallback below requires
                                    // IsDeposit to be present.
                                    linkStruct2.IsDeposit = transIDs[i]["IsDeposit"] != null && (bool)transIDs[i]["IsDeposit"];
                                    // CloseID and GLAccount always come from the parent payment,
                                    // so InvoiceID and GLCode must be on the payment even when the
                                    // refund entry supplies everything else.
                                    linkStruct2.CloseID = (int)jsonObject["InvoiceID"];
                                    linkStruct2.GLAccount = jsonObject["GLCode"].ToString();
                                    linkStruct2.PaymentTypeID = (int)transIDs[i]["PaymentTypeID"];
                                    // Refund-entry links are written with ExpenseTypeID -1. Only
                                    // the fallback branch copies the payment's ExpenseTypeID.
                                    linkStruct2.ExpenseTypeID = -1;
                                    linkStruct2.TransactionID = transIDs[i]["TransactionID"].GetValue<int>();

                                    if (!await addLink(linkStruct2))
                                    {
                                        success = false;
                                    }
                                }
                                else if (jsonObject["InternalGuid"] != null &&
                                         !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]))
                                {
                                    AddLinkStruct linkStruct = initStruct();
                                    linkStruct.UpdateFieldName = "InternalGuid";
                                    linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];
                                    // The fallback reads IsDeposit, PaymentTypeID and
                                    // ExpenseTypeID from the payment itself, so all three must be
                                    // present there.
                                    linkStruct.IsDeposit = (bool)jsonObject["IsDeposit"];
                                    linkStruct.CloseID = (int)jsonObject["InvoiceID"];
                                    linkStruct.GLAccount = jsonObject["GLCode"].ToString();
                                    linkStruct.PaymentTypeID = (int)jsonObject["PaymentTypeID"];
                                    linkStruct.ExpenseTypeID = (int) jsonObject["ExpenseTypeID"];
                                    // Even on the fallback path the transaction comes from the
                                    // refund entry, so every entry must carry TransactionID.
                                    linkStruct.TransactionID = transIDs[i]["TransactionID"].GetValue<int>();

                                    if (!await addLink(linkStruct))
                                    {
                                        success = false;
                                    }
                                }
                            }

                            // The payment's record is logged once after its loop, covering all of
                            // its failed transactions together.
                            if (!success)
                            {
                                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                return (false, "Could not map Payments object");
                            }
                        }
                        else if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]) && !jsonObject["TransactionIDs"].IsNullOrEmpty() && !string.IsNullOrEmpty(jsonObject["TransactionIDs"].ToString()))
                        {
                            // Reached only when there are no refund entries. Here TransactionIDs
                            // holds bare integers: for example, [31,32] gives two links, to
                            // transactions 31 and 32, each with the payment's guid, InvoiceID as
                            // CloseID and GLCode as GLAccount.
                            transIDs = (JArray)ConvertStringToJson(jsonObject["TransactionIDs"].ToString());
                            if (!transIDs.IsNullOrEmpty())
                            {
                                bool success = true;
                                for (int i = 0; i < transIDs.Count; i++)
                                {
                                    AddLinkStruct linkStruct = initStruct();
                                    linkStruct.UpdateFieldName = "InternalGuid";
                                    linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];
                                    // IsDeposit defaults to false when it is absent on this path.
                                    linkStruct.IsDeposit = jsonObject["IsDeposit"] != null && (bool)jsonObject["IsDeposit"];
                                    linkStruct.CloseID = (int)jsonObject["InvoiceID"];
                                    linkStruct.GLAccount = jsonObject["GLCode"].ToString();
                                    linkStruct.PaymentTypeID = (int)jsonObject["PaymentTypeID"];
                                    linkStruct.ExpenseTypeID = (int)jsonObject["ExpenseTypeID"];
                                    // Each element is cast straight to int, so this list must hold
                                    // numbers, not the objects used in RefundedPayIDs.
                                    linkStruct.TransactionID = (int)transIDs[i];

                                    if (!await addLink(linkStruct))
                                    {
                                        success = false;
                                    }
                                }

                                if (!success)
                                {
                                    Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                    return (false, "Could not map Payments object");
                                }
                            }
                        }
                        transIDs = null;
                    }
                }

                if (pAccountingData["RetainedCredits"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["RetainedCredits"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        // Retained credits need both a non-empty guid and a TransactionIDs list.
                        // Entries lacking either are skipped without error.
                        if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]) && !jsonObject["TransactionIDs"].IsNullOrEmpty() && !string.IsNullOrEmpty(jsonObject["TransactionIDs"].ToString()))
                        {
                            var transIDs = (JArray)ConvertStringToJson(jsonObject["TransactionIDs"].ToString());
                            if (!transIDs.IsNullOrEmpty())
                            {
                                bool success = true;
                                for (int i = 0; i < transIDs.Count; i++)
                                {
                                    AddLinkStruct linkStruct = initStruct();
                                    linkStruct.UpdateFieldName = "InternalGuid";
                                    linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];
                                    // Every retained credit is linked as a deposit. CloseID comes
                                    // from the payload's top-level ExportID rather than from the
                                    // entry, so ExportID must be present whenever this section has
                                    // entries to link.
                                    linkStruct.IsDeposit = true;
                                    linkStruct.CloseID = (int)pAccountingData["ExportID"];
                                    linkStruct.GLAccount = jsonObject["GLCode"].ToString();
                                    linkStruct.PaymentTypeID = (int)jsonObject["PaymentTypeID"];
                                    linkStruct.ExpenseTypeID = (int)jsonObject["ExpenseTypeID"];
                                    linkStruct.TransactionID = (int)transIDs[i];

                                    if (!await addLink(linkStruct))
                                    {
                                        success = false;
                                    }
                                }

                                if (!success)
                                {
                                    Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                    return (false, "Could not map RetainedCredits object");
                                }
                            }
                        }
                    }
                }


                if (pAccountingData["Suppliers"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["Suppliers"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        // Like Payments and RetainedCredits, this check skips an empty guid as
                        // well as a missing one.
                        if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]))
                        {
                            AddLinkStruct linkStruct = initStruct();
                            // Suppliers use AccountID like account debtors, but they send
                            // Pastel_Supplier_InternalGuid as the update field name instead of
                            // InternalGuid. AccountID must be present.
                            linkStruct.UpdateFieldName = "Pastel_Supplier_InternalGuid";
                            linkStruct.AccountID = (int)jsonObject["AccountID"];
                            linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];

                            if (!await addLink(linkStruct))
                            {
                                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                return (false, "Could not map Suppliers object");
                            }
                        }
                    }
                }

                if (pAccountingData["SupplierInvoices"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["SupplierInvoices"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]))
                        {
                            AddLinkStruct linkStruct = initStruct();
                            linkStruct.UpdateFieldName = "InternalGuid";
                            // Supplier invoices are matched by OrderNumber text rather than by a
                            // numeric ID, and OrderNumber must be present.
                            linkStruct.OrderNumber = jsonObject["OrderNumber"].ToString();
                            linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];

                            if (!await addLink(linkStruct))
                            {
                                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                return (false, "Could not map SupplierInvoices object");
                            }
                        }
                    }
                }
                if (pAccountingData["SupplierCreditNotes"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["SupplierCreditNotes"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]))
                        {
                            AddLinkStruct linkStruct = initStruct();
                            linkStruct.UpdateFieldName = "InternalGuid";
                            linkStruct.OrderNumber = jsonObject["OrderNumber"].ToString();
                            linkStruct.InternalGuid = (Guid) jsonObject["InternalGuid"];
                            // Credit notes add CreditNoteID to the order number, and both keys
                            // must be present.
                            linkStruct.GRV_CreditNoteID = (int)jsonObject["CreditNoteID"];

                            if (!await addLink(linkStruct))
                            {
                                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                return (false, "Could not map SupplierInvoices object");
                            }
                        }
                    }
                }
                if (pAccountingData["CreditNotes"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["CreditNotes"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        // Credit notes without TransactionID are skipped rather than failing.
                        if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]) && jsonObject["TransactionID"] != null)
                        {
                            AddLinkStruct linkStruct = initStruct();
                            linkStruct.UpdateFieldName = "InternalGuid";
                            linkStruct.TransactionID = (int)jsonObject["TransactionID"];
                            linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];

                            if (!await addLink(linkStruct))
                            {
                                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                return (false, "Could not map CreditNotes object");
                            }
                        }
                    }
                }

                if (pAccountingData["Taxes"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["Taxes"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        // Taxes are matched by InternalCode instead of a guid, and entries with a
                        // missing or empty code are skipped.
                        if (jsonObject["InternalCode"] != null &&
                            !string.IsNullOrEmpty(jsonObject["InternalCode"].ToString()))
                        {
                            // The four item flags are checked in order, and each flag reached must
                            // be present. The first true flag stores the code on the venue and
                            // saves it, and no link is made.
                            if ((bool)jsonObject["AccommodationTaxItem"])
                            {
                                GarletorCache.ActiveVenue.PastelAccommodationTaxItemCode =
                                    jsonObject["InternalCode"].ToString();
                                await saveVenueDetail();
                            }
                            else if ((bool)jsonObject["PurchasesTaxItem"])
                            {
                                GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode =
                                    jsonObject["InternalCode"].ToString();
                                await saveVenueDetail();
                            }
                            else if ((bool)jsonObject["ExpensesTaxItem"])
                            {
                                GarletorCache.ActiveVenue.PastelExpensesTaxItemCode =
                                    jsonObject["InternalCode"].ToString();
                                await saveVenueDetail();
                            }
                            else if ((bool)jsonObject["LongStayTaxItem"])
                            {
                                GarletorCache.ActiveVenue.PastelLongStayTaxItemCode =
                                    jsonObject["InternalCode"].ToString();
                                await saveVenueDetail();
                            }
                            else if (jsonObject["TaxID"] != null && jsonObject["Name"].ToString() != "Zero Tax")
                            {
                                // A tax with no true flag is linked only if it has a TaxID and is
                                // not named "Zero Tax", so Name must exist whenever TaxID does.
                                // Such taxes are marked IsTax and send InternalCode as the update
                                // field.
                                var linkStruct = initStruct();
                                linkStruct.TaxID = (int)jsonObject["TaxID"];
                                linkStruct.IsTax = true;
                                linkStruct.UpdateFieldName = "InternalCode";
                                linkStruct.InternalCode = jsonObject["InternalCode"].ToString();
                                if (!await addLink(linkStruct))
                                {
                                    Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,
                                        LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                    return (false, "Could not map Taxes object");
                                }
                            }
                        }
                    }
                }

                if (pAccountingData["AnalysisCategories"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["AnalysisCategories"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]))
                        {
                            var linkStruct = initStruct();
                            // The category's Description travels in GLAccount. PosRevenueID and
                            // Description are both required for any category with a guid.
                            linkStruct.PosRevenueID = (int)jsonObject["PosRevenueID"];
                            linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];
                            linkStruct.GLAccount = jsonObject["Description"].ToString();

                            linkStruct.UpdateFieldName = "InternalGuid";

                            if (!await addLink(linkStruct))
                            {
                                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,
                                    LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                return (false, "Could not map AnalysisCategories object");
                            }
                        }
                    }
                    // The analysis type settings are read only when the AnalysisCategories key
                    // exists, even if its array is empty.
                    if (pAccountingData["AnalysisTypeID"] != null)
                    {
                        var analysisTypeID = (string) pAccountingData["AnalysisTypeID"];
                        // The venue is saved only when a non-empty value differs from the cached
                        // one, so repeating the same payload causes no extra save.
                        if (!string.IsNullOrEmpty(analysisTypeID) &&
                            analysisTypeID != GarletorCache.ActiveVenue.AccountingAnalysisTypeID)
                        {
                            GarletorCache.ActiveVenue.AccountingAnalysisTypeID = analysisTypeID;
                            await saveVenueDetail();
                        }
                    }

                    if (pAccountingData["AnalysisType"] != null)
                    {
                        var analysisType = (string) pAccountingData["AnalysisType"];
                        if (!string.IsNullOrEmpty(analysisType) && analysisType != GarletorCache.ActiveVenue.AccAnalysisTypeDescription)
                        {
                            GarletorCache.ActiveVenue.AccAnalysisTypeDescription = analysisType;
                            await saveVenueDetail();
                        }
                    }
                }
                if (pAccountingData["Products"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["Products"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]))
                        {
                            // The three supplier flags are tested in order and must be present on
                            // each product with a guid. A true flag stores the guid on the venue
                            // and saves it instead of linking.
                            if ((bool)jsonObject["SupplierItem"])
                            {
                                GarletorCache.ActiveVenue.PastelSupplierItemGuid = (Guid)jsonObject["InternalGuid"];
                                await saveVenueDetail();
                            }
                            else if ((bool)jsonObject["SupplierDiscItem"])
                            {
                                GarletorCache.ActiveVenue.PastelSupDiscGuid = (Guid)jsonObject["InternalGuid"];
                                await saveVenueDetail();
                            }
                            else if ((bool)jsonObject["SupplierDelItem"])
                            {
                                GarletorCache.ActiveVenue.PastelDeliveryGuid = (Guid)jsonObject["InternalGuid"];
                                await saveVenueDetail();
                            }
                            else 
                            {
                                // Ordinary products carry Name and any of five optional local IDs,
                                // and each absent ID is sent as -1. For example, a product with
                                // only CategoryID 7 is linked with ProductID -1, CategoryID 7,
                                // SubCategoryID -1, LevyID -1 and PosRevenueID -1.
                                AddLinkStruct linkStruct = initStruct();
                                linkStruct.GLAccount = jsonObject["Name"].ToString();
                                linkStruct.UpdateFieldName = "InternalGuid";
                                linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];
                                linkStruct.ProductID = jsonObject["ProductID"] != null ? (int)jsonObject["ProductID"] : -1;
                                linkStruct.CategoryID = jsonObject["CategoryID"] != null ? (int)jsonObject["CategoryID"] : -1;
                                linkStruct.SubCategoryID = jsonObject["SubCategoryID"] != null ? (int)jsonObject["SubCategoryID"] : -1;
                                linkStruct.LevyID = jsonObject["LevyID"] != null ? (int)jsonObject["LevyID"] : -1;
                                linkStruct.PosRevenueID = jsonObject["PosRevenueID"] != null
                                    ? (int) jsonObject["PosRevenueID"]
                                    : -1;

                                if (!await addLink(linkStruct))
                                {
                                    Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                    return (false, "Could not map Products object");
                                }
                            }   
                        }
                    }
                }

                if (pAccountingData["ExpenseTypes"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["ExpenseTypes"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]))
                        {
                            // OpeningBalanceItem takes precedence over DepositControlAccount. Each
                            // stores the guid on the venue and saves it, and both flags must be
                            // present when the first is false.
                            if ((bool)jsonObject["OpeningBalanceItem"])
                            {
                                GarletorCache.ActiveVenue.PastelCreateItemGuid = (Guid)jsonObject["InternalGuid"];
                                await saveVenueDetail();
                            }
                            else if ((bool)jsonObject["DepositControlAccount"])
                            {
                                GarletorCache.ActiveVenue.PastelDepositGuid = (Guid)jsonObject["InternalGuid"];
                                await saveVenueDetail();
                            }
                            else
                            {
                                // Other expense types are linked by Name with ExpenseTypeID and
                                // PosRevenueID, each -1 when absent.
                                var linkStruct = initStruct();
                                linkStruct.GLAccount = jsonObject["Name"].ToString();
                                linkStruct.UpdateFieldName = "InternalGuid";
                                linkStruct.InternalGuid = (Guid) jsonObject["InternalGuid"];
                                linkStruct.ExpenseTypeID = jsonObject["ExpenseTypeID"] != null
                                    ? (int) jsonObject["ExpenseTypeID"]
                                    : -1;
                                linkStruct.PosRevenueID = jsonObject["PosRevenueID"] != null
                                    ? (int) jsonObject["PosRevenueID"]
                                    : -1;
                                if (!await addLink(linkStruct))
                                {
                                    Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,
                                        LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                    return (false, "Could not map ExpenseTypes object");
                                }
                            }
                        }
                    }
                }

                if (pAccountingData["PaymentTypes"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["PaymentTypes"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]))
                        {
                            // Payment types have no special flags, so every entry with a guid is
                            // linked, with PaymentTypeID and ExpenseTypeID defaulting to -1. Name
                            // is required.
                            var linkStruct = initStruct();
                            linkStruct.GLAccount = jsonObject["Name"].ToString();
                            linkStruct.UpdateFieldName = "InternalGuid";
                            linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];
                            linkStruct.PaymentTypeID = jsonObject["PaymentTypeID"] != null
                                ? (int) jsonObject["PaymentTypeID"]
                                : -1;
                            linkStruct.ExpenseTypeID = jsonObject["ExpenseTypeID"] != null
                                ? (int) jsonObject["ExpenseTypeID"]
                                : -1;
                            if (!await addLink(linkStruct))
                            {
                                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                return (false, "Could not map PaymentTypes object");
                            }
                        }
                    }
                }

                if (pAccountingData["Purchases"] != null)
                {
                    jsonObjectArray = (JArray)pAccountingData["Purchases"];
                    foreach (JToken jsonObject in jsonObjectArray)
                    {
                        if (jsonObject["InternalGuid"] != null && !GarletorCache.GuidIsNullOrEmpty((Guid)jsonObject["InternalGuid"]))
                        {
                            // These flags write the same venue fields as the Products section.
                            // Because Purchases runs later, a flagged purchase replaces a value
                            // just set from Products in the same payload.
                            if ((bool)jsonObject["SupplierItem"])
                            {
                                GarletorCache.ActiveVenue.PastelSupplierItemGuid = (Guid)jsonObject["InternalGuid"];
                                await saveVenueDetail();
                            }
                            else if ((bool)jsonObject["SupplierDiscItem"])
                            {
                                GarletorCache.ActiveVenue.PastelSupDiscGuid = (Guid)jsonObject["InternalGuid"];
                                await saveVenueDetail();
                            }
                            else if ((bool)jsonObject["SupplierDelItem"])
                            {
                                GarletorCache.ActiveVenue.PastelDeliveryGuid = (Guid)jsonObject["InternalGuid"];
                                await saveVenueDetail();
                            }
                            else
                            {
                                var linkStruct = initStruct();
                                linkStruct.GLAccount = jsonObject["Name"].ToString();
                                linkStruct.UpdateFieldName = "InternalGuid";
                                linkStruct.InternalGuid = (Guid)jsonObject["InternalGuid"];
                                // Purchase links use the Purchase_ product, category and
                                // subcategory fields, each -1 when absent.
                                linkStruct.Purchase_ProductID = jsonObject["Purchase_ProductID"] != null
                                    ? (int) jsonObject["Purchase_ProductID"]
                                    : -1;
                                linkStruct.Purchase_CategoryID = jsonObject["Purchase_CategoryID"] != null
                                    ? (int) jsonObject["Purchase_CategoryID"]
                                    : -1;
                                linkStruct.Purchase_SubCategoryID = jsonObject["Purchase_SubCategoryID"] != null
                                    ? (int) jsonObject["Purchase_SubCategoryID"]
                                    : -1;
                                if (!await addLink(linkStruct))
                                {
                                    Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                    return (false, "Could not map Purchases object");
                                }
                            }
                        }
                    }
                }


                // Only this section checks the token type, so a non-array value here is skipped
                // instead of throwing.
                if (pAccountingData["DepositsToAllocate"] != null &&
                    pAccountingData["DepositsToAllocate"].Type == JTokenType.Array)
                {
                    jsonObjectArray = (JArray) pAccountingData["DepositsToAllocate"];
                    foreach (var jsonObject in jsonObjectArray)
                    {
                        // Entries missing ExportID or DepStillToAllocate are skipped. Each other
                        // entry is passed to updateDepStillToAllocate with its own ExportID and
                        // its amount converted to decimal.
                        if (jsonObject["ExportID"] != null && jsonObject["DepStillToAllocate"] != null)
                        {
                            // AccountingType is read from the top level of the payload for every
                            // entry, so it must be present and numeric whenever an entry
                            // qualifies.
                            var success = await updateDepStillToAllocate((int)jsonObject["ExportID"],
                                Convert.ToDecimal(jsonObject["DepStillToAllocate"]),
                                (ReportAccountingType)(int)pAccountingData["AccountingType"]);
                            // A false result ends the call at the first failing entry, like the
                            // single-link sections above.
                            if (!success)
                            {
                                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountingProviderError, "obj - " + ConvertJsonToString(jsonObject));
                                return (false, "Could not map DepositsToAllocate object");
                            }
                        }
                    }
                }

                // Convert.ToBoolean returns false for a missing key, so SavePostingDate runs only
                // when SetExportDate is true. This step is reached only after every section above
                // has succeeded.
                if (Convert.ToBoolean(pAccountingData["SetExportDate"]))
                {
                    // ExportID and AccountingType must be present at the top level when
                    // SetExportDate is true.
                    await SavePostingDate((int) pAccountingData["ExportID"],
                        (ReportAccountingType) (int) pAccountingData["AccountingType"]);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a missing field or a failed cast in one record, ends
                // processing here. Links and venue saves made before it are kept.
                strErrorMessage = ex.Message;
                // Exceptions are logged under the general error type with an empty message and the
                // exception attached. Mapping failures, by contrast, log the record under the
                // provider-error type.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                return (false, strErrorMessage);
            }

            return (true, strErrorMessage);
        }
    }
}
