/*
 * Builds the tax-type records that the venue's accounting export needs and reads saved tax types
 * back. Taxes runs only for accounting systems 1, 2 and 3. It assembles fixed items (legacy,
 * zero-tax, purchases, expenses, accommodation and long-stay) plus one item per active database
 * tax and one more per tax with an active rule, and appends them all to the caller's array. When
 * posting is on and the system is not 2, it posts each item to "TaxType/Save" and stores the
 * returned IDs in the venue cache or the mapping table. GetTaxes lists the saved tax types for
 * system 1 as TaxMapping values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Utils;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region Taxes
        /// <summary>
        /// Returns a tuple of success, the caller's array with the new items appended, and the
        /// message with any distinct server errors added on new lines; the array is changed in
        /// place as well as returned.
        /// </summary>
        private static async Task<(bool success, JArray dict, string message)> Taxes(JArray pObjList, string pMessage, bool pDoPost = true)
        {
            // Any accounting system other than 1, 2 or 3 is treated as a success with nothing
            // added, so callers can run this step unconditionally.
            if (SdlCache.ActiveVenue.AccountingSystem != 1 && SdlCache.ActiveVenue.AccountingSystem != 2 && SdlCache.ActiveVenue.AccountingSystem != 3)
            {
                return (true, pObjList, pMessage);
            }

            pDoPost = false; // always false

            // allSaved starts true and is cleared only by a failed post, a failed link or an
            // exception.
            bool allSaved = true;
            JObject objClass = new JObject();
            List<JObject> objList = new List<JObject>();
            long taxItemID;
            string query = "";

            try
            {
                // Systems 1 and 3 get three legacy items keyed by the negative TaxIDs -1, -2 and
                // -3, with rates given as fractions (0.14 means 14%); their IDs and internal codes
                // come from earlier stored mappings.
                if (SdlCache.ActiveVenue.AccountingSystem != 2)
                {
                    objClass = new JObject();
                    objClass["ID"] = await getSageTaxID(-1);
                    objClass["TaxID"] = -1;
                    objClass["Name"] = "Old Standard Accommodation";
                    objClass["IsDefault"] = false;
                    objClass["IsManualTax"] = false;
                    objClass["Percentage"] = 0.14;
                    objClass["ZeroTaxItem"] = false;
                    objClass["PurchasesTaxItem"] = false;
                    objClass["AccommodationTaxItem"] = false;
                    objClass["ExpensesTaxItem"] = false;
                    objClass["LongStayTaxItem"] = false;
                    objClass["InternalCode"] = await getInternalCode(-1, "TaxID");
                    objList.Add(objClass);

                    objClass = new JObject();
                    objClass["ID"] = await getSageTaxID(-2);
                    objClass["TaxID"] = -2;
                    objClass["Name"] = "Old VAT";
                    objClass["IsDefault"] = false;
                    objClass["IsManualTax"] = false;
                    objClass["Percentage"] = 0.14;
                    objClass["ZeroTaxItem"] = false;
                    objClass["PurchasesTaxItem"] = false;
                    objClass["AccommodationTaxItem"] = false;
                    objClass["ExpensesTaxItem"] = false;
                    objClass["LongStayTaxItem"] = false;
                    objClass["InternalCode"] = await getInternalCode(-2, "TaxID");
                    objList.Add(objClass);

                    objClass = new JObject();
                    objClass["ID"] = await getSageTaxID(-3);
                    objClass["TaxID"] = -3;
                    objClass["Name"] = "Old VAT - Long Stay";
                    objClass["IsDefault"] = false;
                    objClass["IsManualTax"] = false;
                    objClass["Percentage"] = 0.084;
                    objClass["ZeroTaxItem"] = false;
                    objClass["PurchasesTaxItem"] = false;
                    objClass["AccommodationTaxItem"] = false;
                    objClass["ExpensesTaxItem"] = false;
                    objClass["LongStayTaxItem"] = false;
                    objClass["InternalCode"] = await getInternalCode(-3, "TaxID");
                    objList.Add(objClass);
                }
                // Only system 2 gets a zero-rate item; its InternalCode is the literal "NONE"
                // instead of a stored code.
                if (SdlCache.ActiveVenue.AccountingSystem == 2)
                {
                    objClass = new JObject();
                    objClass["Name"] = "Zero Tax";
                    objClass["Percentage"] = 0.0;
                    objClass["IsDefault"] = false;
                    objClass["IsManualTax"] = false;
                    objClass["ZeroTaxItem"] = true;
                    objClass["PurchasesTaxItem"] = false;
                    objClass["AccommodationTaxItem"] = false;
                    objClass["ExpensesTaxItem"] = false;
                    objClass["LongStayTaxItem"] = false;
                    // Any stored ID that is zero or negative is sent as 0, and the same rule
                    // applies to every ID below.
                    objClass["ID"] = SdlCache.ActiveVenue.PastelZeroTaxItemID > 0 ? SdlCache.ActiveVenue.PastelZeroTaxItemID : 0;
                    objClass["InternalCode"] = "NONE";
                    objList.Add(objClass);
                }

                // Setup tax items for Purcahses and Expenses
                int defaultTaxID = SdhTaxes.GetDefaultTaxID();

                // The venue's default tax supplies the rate for the purchases, expenses,
                // accommodation and long-stay items, so all four share one percentage.
                TaxInfo defaultTaxInfo = SdhTaxes.GetTaxInfo(defaultTaxID);
                double defaultPercentage = defaultTaxInfo.mPercentage;
                double rulePercentage = defaultTaxInfo.mRulePercentage;
                // A missing or non-positive default rate falls back to 15, so these four items
                // never carry a zero rate. For example, 15 produces Percentage 0.15 and the name
                // "Purchases Tax - 15".
                if (defaultPercentage <= 0)
                {
                    defaultPercentage = 15; // Default to 15% for Purchases and Expenses
                }

                objClass = new JObject();
                objClass["Name"] = "Purchases Tax - " + defaultPercentage.ToString();
                objClass["Percentage"] = defaultPercentage / 100.0;
                objClass["IsDefault"] = false;
                objClass["IsManualTax"] = false;
                objClass["ZeroTaxItem"] = false;
                objClass["PurchasesTaxItem"] = true;
                objClass["AccommodationTaxItem"] = false;
                objClass["ExpensesTaxItem"] = false;
                objClass["LongStayTaxItem"] = false;
                objClass["ID"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemID > 0 ? SdlCache.ActiveVenue.PastelPurchasesTaxItemID : 0;
                // An empty stored code is sent as an empty string, never as null, so the JSON
                // always has an InternalCode value.
                objClass["InternalCode"] = !String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelPurchasesTaxItemCode) ? SdlCache.ActiveVenue.PastelPurchasesTaxItemCode : "";
                objList.Add(objClass);

                objClass = new JObject();
                objClass["Name"] = "Expenses Tax - " + defaultPercentage.ToString();
                objClass["Percentage"] = defaultPercentage / 100.0;
                objClass["IsDefault"] = false;
                objClass["IsManualTax"] = false;
                objClass["ZeroTaxItem"] = false;
                objClass["PurchasesTaxItem"] = false;
                objClass["AccommodationTaxItem"] = false;
                objClass["ExpensesTaxItem"] = true;
                objClass["LongStayTaxItem"] = false;
                objClass["ID"] = SdlCache.ActiveVenue.PastelExpensesTaxItemID > 0 ? SdlCache.ActiveVenue.PastelExpensesTaxItemID : 0;
                objClass["InternalCode"] = !String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelExpensesTaxItemCode) ? SdlCache.ActiveVenue.PastelExpensesTaxItemCode : "";
                objList.Add(objClass);

                // Unlike the purchases and expenses items, the accommodation and long-stay items
                // carry the default TaxID.
                objClass = new JObject();
                objClass["TaxID"] = defaultTaxID;
                objClass["Percentage"] = defaultPercentage / 100.0;
                objClass["Name"] = "Standard Accommodation - " + defaultPercentage.ToString();
                objClass["IsDefault"] = false;
                objClass["IsManualTax"] = false;
                objClass["ZeroTaxItem"] = false;
                objClass["PurchasesTaxItem"] = false;
                objClass["AccommodationTaxItem"] = true;
                objClass["ExpensesTaxItem"] = false;
                objClass["LongStayTaxItem"] = false;
                objClass["ID"] = SdlCache.ActiveVenue.PastelAccommodationTaxItemID > 0 ? SdlCache.ActiveVenue.PastelAccommodationTaxItemID : 0;
                objClass["InternalCode"] = !String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelAccommodationTaxItemCode) ? SdlCache.ActiveVenue.PastelAccommodationTaxItemCode : "";
                objList.Add(objClass);

                objClass = new JObject();
                objClass["TaxID"] = defaultTaxID;
                objClass["Percentage"] = defaultPercentage / 100.0;
                objClass["Name"] = "Standard Long Stay - " + defaultPercentage.ToString();
                objClass["IsDefault"] = false;
                objClass["IsManualTax"] = false;
                objClass["ZeroTaxItem"] = false;
                objClass["PurchasesTaxItem"] = false;
                objClass["AccommodationTaxItem"] = false;
                objClass["ExpensesTaxItem"] = false;
                objClass["LongStayTaxItem"] = true;
                objClass["ID"] = SdlCache.ActiveVenue.PastelLongStayTaxItemID > 0 ? SdlCache.ActiveVenue.PastelLongStayTaxItemID : 0;
                objClass["InternalCode"] = !String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelLongStayTaxItemCode) ? SdlCache.ActiveVenue.PastelLongStayTaxItemCode : "";
                objList.Add(objClass);

                // Reader columns are 0 TaxID, 1 Percentage, 2 Name, 3 mapped ID for TaxID, 4
                // RuleActive, 5 RulePercentage, 6 mapped ID for -TaxID, 7 code for TaxID and 8
                // code for -TaxID. Long-stay mappings are stored under the negated TaxID, so tax 4
                // uses mapping row -4.
                query = "SELECT TaxID,Percentage,Name,";
                query += "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=SdlTaxes.TaxID),RuleActive,RulePercentage,";
                query += "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=(SdlTaxes.TaxID * -1)),";
                query += "(SELECT TOP 1 SdlPastelMappings.InternalCode FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=SdlTaxes.TaxID),";
                query += "(SELECT TOP 1 SdlPastelMappings.InternalCode FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=(SdlTaxes.TaxID * -1))";
                query += " FROM SdlTaxes WITH (NOLOCK) WHERE (IsActive=" + DatabaseHandler.SQLBoolean(true);
                if (SdlCache.ActiveVenue.AccountingSystem == 2)
                {
                    // For system 2 the filter also keeps inactive taxes that appear as Tax1 on at
                    // least one transaction with a SalesReconID, MonthEndID or Pastel_ExportID
                    // set.
                    query += " OR ((IsActive=" + DatabaseHandler.SQLBoolean(false) + ") AND ((SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) WHERE Tax1_TaxID=SdlTaxes.TaxID AND (SalesReconID IS NOT NULL OR MonthEndID IS NOT NULL OR Pastel_ExportID IS NOT NULL)) > 0))"; // Used taxes must stay
                }
                query += ")";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query, null);
                    DB.SetCommandTimeout(0);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            objClass = new JObject();

                            // Each database tax becomes one item with all role flags false, so
                            // after a successful post it follows the mapping-table path, not the
                            // venue-cache path.
                            objClass["TaxID"] = await DB.SQLGetId(SQLdta, 0);
                            double perc = SQLdta.GetDouble(1);
                            // The stored percentage is a whole number: 15 becomes 0.15 in the item
                            // and "VAT - 15" in the name.
                            objClass["Percentage"] = perc / 100.0;
                            objClass["Name"] = await DB.SQLGetString(SQLdta, 2) + " - " + perc.ToString();
                            objClass["IsDefault"] = false;
                            objClass["IsManualTax"] = false;
                            objClass["ZeroTaxItem"] = false;
                            objClass["PurchasesTaxItem"] = false;
                            objClass["AccommodationTaxItem"] = false;
                            objClass["ExpensesTaxItem"] = false;
                            objClass["LongStayTaxItem"] = false;
                            taxItemID = await DB.SQLGetLongId(SQLdta, 3);
                            objClass["ID"] = taxItemID > 0 ? taxItemID : 0;
                            // A null or empty code in column 7 becomes an empty string.
                            objClass["InternalCode"] = String.IsNullOrEmpty(await DB.SQLGetString(SQLdta, 7)) ? "" : await DB.SQLGetString(SQLdta, 7);

                            objList.Add(objClass);

                            // Long stay tax items
                            if (SQLdta.GetBoolean(4) == true)
                            {
                                // A tax with an active rule also gets a second item with the
                                // negated TaxID and the rule rate. For example, TaxID 4 with
                                // RulePercentage 7.5 gives TaxID -4, Percentage 0.075 and the name
                                // suffix "Long Stay - 7.5".
                                objClass = new JObject();

                                objClass["TaxID"] = (await DB.SQLGetId(SQLdta, 0)) * -1;
                                rulePercentage = SQLdta.GetDouble(5);
                                objClass["Percentage"] = rulePercentage / 100.0;
                                objClass["Name"] = await DB.SQLGetString(SQLdta, 2) + " - Long Stay - " + rulePercentage.ToString();
                                objClass["IsDefault"] = false;
                                objClass["IsManualTax"] = false;
                                objClass["ZeroTaxItem"] = false;
                                objClass["PurchasesTaxItem"] = false;
                                objClass["AccommodationTaxItem"] = false;
                                objClass["ExpensesTaxItem"] = false;
                                // LongStayTaxItem stays false here, so these items are linked
                                // through the mapping table under their negative TaxID and do not
                                // overwrite the venue's single long-stay ID.
                                objClass["LongStayTaxItem"] = false;
                                taxItemID = (await DB.SQLGetLongId(SQLdta, 6));
                                objClass["ID"] = taxItemID > 0 ? taxItemID : 0;
                                objClass["InternalCode"] = String.IsNullOrEmpty(await DB.SQLGetString(SQLdta, 8)) ? "" : await DB.SQLGetString(SQLdta, 8);

                                objList.Add(objClass);
                            }
                        }
                    }
                }

                // Items are appended only after the query finishes, so an exception during the
                // build leaves pObjList unchanged. The order is legacy, zero-tax, purchases,
                // expenses, accommodation, long-stay, then each database tax followed by its rule
                // item.
                foreach (var objData in objList)
                {
                    pObjList.Add(objData);
                }

                // Posting is skipped when pDoPost is false or for system 2; in that case the items
                // are only returned and allSaved stays true.
                if (!pDoPost || SdlCache.ActiveVenue.AccountingSystem == 2)
                {
                    allSaved = true;
                }
                else
                {
                    // codes starts null and is threaded through each getWebResponse call, taking
                    // whatever list the previous call returned.
                    List<JObject> codes = null;
                    foreach (var objData in objList)
                    {
                        string theResponse = "";
                        (bool, string, List<JObject>) res = await getWebResponse("TaxType/Save", objData, theResponse, 0, codes, true);
                        // getWebResponse returns success, the response text and the updated code
                        // list, in that order.
                        bool result = res.Item1;
                        theResponse = res.Item2;
                        codes = res.Item3;

                        if (result == false)
                        {
                            allSaved = false;
                            // A server message is added only if the text is not already in
                            // pMessage, so repeated errors appear once.
                            if (!pMessage.Contains(theResponse))
                            {
                                pMessage += ((String.IsNullOrEmpty(pMessage) ? "" : "\n") + theResponse);
                            }
                        }
                        else
                        {
                            // On success the response body is parsed as the saved tax type, and
                            // its ID is what gets stored below.
                            objClass = Newtonsoft.Json.Linq.JObject.Parse(theResponse);

                            if (codes != null)
                            {
                                // The saved type is added to codes only when no entry already has
                                // the same ID.
                                if (!codes.Any(C => (long)C["ID"] == (long)objClass["ID"]))
                                {
                                    codes.Add(objClass);
                                }
                            }

                            // The role flags are checked in a fixed order and the first true flag
                            // wins; each match overwrites one cached venue ID and saves the venue
                            // details straight away.
                            if ((bool)objData["ZeroTaxItem"])
                            {
                                SdlCache.ActiveVenue.PastelZeroTaxItemID = (long)objClass["ID"];
                                await saveVenueDetail();
                            }
                            else if ((bool)objData["AccommodationTaxItem"])
                            {
                                SdlCache.ActiveVenue.PastelAccommodationTaxItemID = (long)objClass["ID"];
                                await saveVenueDetail();
                            }
                            else if ((bool)objData["PurchasesTaxItem"])
                            {
                                SdlCache.ActiveVenue.PastelPurchasesTaxItemID = (long)objClass["ID"];
                                await saveVenueDetail();
                            }
                            else if ((bool)objData["ExpensesTaxItem"])
                            {
                                SdlCache.ActiveVenue.PastelExpensesTaxItemID = (long)objClass["ID"];
                                await saveVenueDetail();
                            }
                            else if ((bool)objData["LongStayTaxItem"])
                            {
                                SdlCache.ActiveVenue.PastelLongStayTaxItemID = (long)objClass["ID"];
                                await saveVenueDetail();
                            }
                            else
                            {
                                // Items with no role flag are recorded as a tax link that writes
                                // the returned ID into Pastel_InternalID for the item's TaxID,
                                // which may be negative for long-stay rows.
                                AddLinkStruct link = initStruct();
                                link.IsTax = true;
                                link.UpdateFieldName = "Pastel_InternalID";
                                link.Pastel_InternalID = (long)objClass["ID"];
                                link.TaxID = (int)objData["TaxID"];

                                // A failed link marks the whole run as not saved, but the loop
                                // goes on with the remaining items.
                                if (!(await addLink(link)))
                                {
                                    allSaved = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the run reported as failed, but pMessage is not
                // changed.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.METROD, "", ex);
                allSaved = false;
            }

            // The three legacy tax IDs are re-read after every run, whatever the outcome,
            // including for system 2, which builds no legacy items.
            mOldAccTaxTypeID = await getSageTaxID(-1);
            mOldTaxTypeID = await getSageTaxID(-2);
            mOldLongTaxTypeID = await getSageTaxID(-3);

            return (allSaved, pObjList, pMessage);
        }
        #endregion

        #region GetTaxes
        /// <summary>
        /// Returns the saved tax types with percentages as whole numbers; any other accounting
        /// system than 1 gets an empty list.
        /// </summary>
        public static List<TaxMapping> GetTaxes(ref string pMessage)
        {
            List<TaxMapping> taxes = new List<TaxMapping>();

            if (SdlCache.ActiveVenue.AccountingSystem != 1)
            {
                return taxes;
            }

            try
            {
                // getAllCodes is called with the same endpoint name used for saving, and each
                // entry is read as a JObject.
                var taxTypes = getAllCodes("TaxType/Save");

                foreach (JObject taxType in taxTypes)
                {
                    // Entries with a negative ID are skipped, so only IDs of zero or more become
                    // mappings.
                    if (JsonExtensions.GetValue<int>(taxType["ID"]) >= 0)
                    {
                        TaxMapping tax = new TaxMapping();
                        tax.InternalID = JsonExtensions.GetValue<int>(taxType["ID"]);
                        tax.Name = JsonExtensions.GetValue<string>(taxType["Name"]);
                        // The fraction is scaled back to a percentage and rounded to two places,
                        // half away from zero, so 0.14 becomes 14 despite the floating-point
                        // result 14.000000000000002.
                        tax.Percentage = Math.Round(JsonExtensions.GetValue<double>(taxType["Percentage"]) * 100, 2, MidpointRounding.AwayFromZero);

                        taxes.Add(tax);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure pMessage holds the exception text and the entries read before the
                // failure are still returned.
                pMessage = ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.METROD, "", ex);
            }

            return taxes;
        }
        #endregion
    }
}
