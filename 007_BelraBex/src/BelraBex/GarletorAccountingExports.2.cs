/*
 * Saves tax mappings for the two Pastel accounting systems and builds the supplier records sent
 * during an export. Venue-level tax items (purchases, accommodation, long-stay, expenses) are
 * written onto the cached GarletorCache.ActiveVenue and persisted through saveVenueDetail. All
 * other taxes become rows in GarletorPastelMappings through addLink and removeTaxLink. Suppliers
 * reads accounts tied to goods-received headers in the export scope into JObjects; when posting to
 * a non-HO system it sends each one to Supplier/Save through getWebResponse and records the
 * returned ID as a mapping. miscSupplier builds one placeholder "Misc" supplier, and its returned
 * ID is stored on the venue, so all three methods need ActiveVenue loaded first.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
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
        /// <summary>
        /// Returns (success, message), where the message is empty on every path except an addLink
        /// failure. Any system other than PastelPartnerHO or PastelPartnerAPI returns (false, "")
        /// before the list is read. HO mappings are keyed by InternalCode, API mappings by
        /// InternalID.
        /// </summary>
        public static async Task<(bool, string)> SaveTaxMappings(List<TaxMapping> pTaxMapping,int pAccountingSystem)
        {
            string message = string.Empty;

            if (pAccountingSystem != (int)AccountingSystem.PastelPartnerHO && pAccountingSystem != (int)AccountingSystem.PastelPartnerAPI)
                return (false,message);

            // Checks run in a fixed order and the first match ends the item: purchases,
            // non-long-stay accommodation, expenses, long-stay accommodation, then a per-tax link.
            // For example, an item with both IsPurchases and IsExpenses set only updates the
            // purchases tax item.
            for (int i = 0;i<pTaxMapping.Count;i++)
            {
                if(pTaxMapping[i].IsPurchases)
                {
                    if (pAccountingSystem == (int)AccountingSystem.PastelPartnerHO)
                    {
                        // Skips when the venue already holds this same non-empty code, which
                        // avoids a needless save. An empty stored code is always overwritten, even
                        // by an empty one.
                        if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode) && GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode == pTaxMapping[i].InternalCode)
                            continue;
                        GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode = pTaxMapping[i].InternalCode;
                    }
                    else if (pAccountingSystem == (int)AccountingSystem.PastelPartnerAPI)
                    {
                        // The API form of the same check: a stored ID of 0 counts as unset, so it
                        // is always replaced and saved.
                        if (GarletorCache.ActiveVenue.PastelPurchasesTaxItemID != 0 && GarletorCache.ActiveVenue.PastelPurchasesTaxItemID == pTaxMapping[i].InternalID)
                            continue;
                        GarletorCache.ActiveVenue.PastelPurchasesTaxItemID = pTaxMapping[i].InternalID;
                    }

                    // Saves the whole cached venue after each single change, so a list that
                    // touches three venue-level items causes three saves.
                    await saveVenueDetail();
                    continue;
                }
               
                if (pTaxMapping[i].IsAccommodation)
                {
                    // Long-stay accommodation skips this block and is handled in the else branch
                    // below, but only when IsExpenses is false.
                    if(!pTaxMapping[i].IsLongStay)
                    {
                        if (pAccountingSystem == (int)AccountingSystem.PastelPartnerHO)
                        {
                            if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelAccommodationTaxItemCode) && GarletorCache.ActiveVenue.PastelAccommodationTaxItemCode == pTaxMapping[i].InternalCode)
                                continue;
                            GarletorCache.ActiveVenue.PastelAccommodationTaxItemCode = pTaxMapping[i].InternalCode;
                        }
                        else if (pAccountingSystem == (int)AccountingSystem.PastelPartnerAPI)
                        {
                            if (GarletorCache.ActiveVenue.PastelAccommodationTaxItemID != 0 && GarletorCache.ActiveVenue.PastelAccommodationTaxItemID == pTaxMapping[i].InternalID)
                                continue;
                            GarletorCache.ActiveVenue.PastelAccommodationTaxItemID = pTaxMapping[i].InternalID;
                        }

                        await saveVenueDetail();
                        continue;
                    }
                }

                // The save here has no continue after it; the iteration still ends because
                // everything that follows sits in the else branch.
                if(pTaxMapping[i].IsExpenses)
                {
                    if (pAccountingSystem == (int)AccountingSystem.PastelPartnerHO)
                    {
                        if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelExpensesTaxItemCode) && GarletorCache.ActiveVenue.PastelExpensesTaxItemCode == pTaxMapping[i].InternalCode)
                            continue;
                        GarletorCache.ActiveVenue.PastelExpensesTaxItemCode = pTaxMapping[i].InternalCode;
                    }
                    else if (pAccountingSystem == (int)AccountingSystem.PastelPartnerAPI)
                    {
                        if (GarletorCache.ActiveVenue.PastelExpensesTaxItemID != 0 && GarletorCache.ActiveVenue.PastelExpensesTaxItemID == pTaxMapping[i].InternalID)
                            continue;
                        GarletorCache.ActiveVenue.PastelExpensesTaxItemID = pTaxMapping[i].InternalID;
                    }

                    await saveVenueDetail();
                }
                else
                {
                    if (pTaxMapping[i].IsAccommodation)
                    {
                        if (pTaxMapping[i].IsLongStay)
                        {
                            if (pAccountingSystem == (int)AccountingSystem.PastelPartnerHO)
                            {
                                if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelLongStayTaxItemCode) && GarletorCache.ActiveVenue.PastelLongStayTaxItemCode == pTaxMapping[i].InternalCode)
                                    continue;
                                GarletorCache.ActiveVenue.PastelLongStayTaxItemCode = pTaxMapping[i].InternalCode;
                            }
                            else if (pAccountingSystem == (int)AccountingSystem.PastelPartnerAPI)
                            {
                                if (GarletorCache.ActiveVenue.PastelLongStayTaxItemID != 0 && GarletorCache.ActiveVenue.PastelLongStayTaxItemID == pTaxMapping[i].InternalID)
                                    continue;
                                GarletorCache.ActiveVenue.PastelLongStayTaxItemID = pTaxMapping[i].InternalID;
                            }
                            await saveVenueDetail();
                            continue;
                        }
                    }
                   
                    // Items that are none of the venue-level kinds are mapped one tax at a time in
                    // GarletorPastelMappings, keyed by TaxID with IsTax set.
                    AddLinkStruct s = initStruct();
                    s.TaxID = pTaxMapping[i].TaxID;
                    s.IsTax = true;

                    switch ((AccountingSystem)pAccountingSystem)
                    {
                        case AccountingSystem.PastelPartnerAPI:
                            // A zero InternalID means the tax is unmapped, so any existing row for
                            // this TaxID is removed and no link is added.
                            if (pTaxMapping[i].InternalID != 0)
                            {
                                s.UpdateFieldName = "Pastel_InternalID";
                                s.Pastel_InternalID = pTaxMapping[i].InternalID;
                            }
                            else
                            {
                                if (await DBUtils.Exists("GarletorPastelMappings", " WHERE TaxID=" + pTaxMapping[i].TaxID.ToString()))
                                    await removeTaxLink(pTaxMapping[i].TaxID);
                                continue;
                            }
                            break;
                        case AccountingSystem.PastelPartnerHO:
                            // The HO equivalent: an empty InternalCode clears any existing mapping
                            // row for the tax instead of writing one.
                            if (!string.IsNullOrEmpty(pTaxMapping[i].InternalCode))
                            {
                                s.UpdateFieldName = "InternalCode";
                                s.InternalCode = pTaxMapping[i].InternalCode;
                            }
                            else
                            {
                                if (await DBUtils.Exists("GarletorPastelMappings", " WHERE TaxID=" + pTaxMapping[i].TaxID.ToString()))
                                    await removeTaxLink(pTaxMapping[i].TaxID);
                                continue;
                            }
                            break;
                        default:
                            continue;
                    }

                    // The first failed addLink aborts the loop, and mappings saved for earlier
                    // items stay saved.
                    if (!await addLink(s))
                        return (false, "Could not map Taxes object");
                }
            }
            
            return (true, message);
        }

        /// <summary>
        /// Returns (success, suppliers, message). For DateRange, pStartExportID and pExportID bound
        /// the headers through getIDString; for SalesRecon and MonthEnd only pExportID is matched.
        /// The caller's pObjList comes back unchanged only when the venue excludes suppliers;
        /// otherwise a new list replaces it.
        /// </summary>
        public static async Task<(bool, List<JObject>, string)> Suppliers(bool pDoPost, List<JObject> pObjList, int pStartExportID, int pExportID,ReportAccountingType pReportAccountingType = ReportAccountingType.DateRange )
        {
            // The shared static flag is set before any early return.
            mIsPost = pDoPost;
            string message = "";

            // An early exit still reports success and hands back the caller's list as given.
            if (GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs)
            {
                return (true, pObjList, message);
            }

            JObject objClass = new JObject();
            pObjList = new List<JObject>();
            string strQuery = "";

            try
            {
                string tableContacts = GarletorCache.GetSharedTableName("SdContacts");
                string tableAccounts = GarletorCache.GetSharedTableName("SdAccounts");

                // The column order here must match the ordinals 0 to 16 read below, so adding or
                // reordering a column means changing both. The mapping join only matches rows that
                // already hold a supplier Pastel ID. Because the WHERE clause tests GH.SupplierID,
                // accounts with no goods-received header drop out: their NULL fails the
                // comparison.
                strQuery = $"SELECT A.AccountID,A.Name,A.VATRegNo,A.Email,A.AddrWebURL,A.TelNumberCell,A.TelNumberWork,A.FaxNumberWork,A.AddressPostalAddress,A.AddressPostalCity,A.AddressPostalCode,A.AddressPostalProv,A.AddressPostalCntryID,A.AccountNumber,(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')),AM.Pastel_Supplier_InternalID,AM.InternalGuid" +
                    $" FROM {tableAccounts} A WITH (NOLOCK)\r\n" +
                    "\t\t\t\t\t\t\tLEFT JOIN GarletorGoodsReceivedHeader GH WITH (NOLOCK) ON GH.SupplierID=A.AccountID\r\n" +
                    $"\t\t\t\t\t\t\tLEFT JOIN {tableContacts} C WITH (NOLOCK) ON C.ContactID=A.ContactID\r\n" +
                    "\t\t\t\t\t\t\tLEFT JOIN GarletorPastelMappings AM WITH (NOLOCK) ON AM.Pastel_Supplier_InternalID IS NOT NULL AND AM.AccountID=A.AccountID\r\n" +
                    $"\t\t\t\t\t\tWHERE GH.SupplierID <> {GarletorCache.ActiveVenue.AccountID}";
                // Any other report type adds no scope filter, so every goods-received header for a
                // supplier other than the venue qualifies.
                switch(pReportAccountingType)
                {
                    case ReportAccountingType.DateRange:
                        strQuery += " AND " + getIDString("GH", pStartExportID, pExportID); ;
                        break;
                    case ReportAccountingType.SalesRecon:
                        strQuery += " AND GH.SalesReconID = " + pExportID.ToString(); ;
                        break;
                    case ReportAccountingType.MonthEnd:
                        strQuery += " AND GH.MonthEndID = " + pExportID.ToString(); ;
                        break;
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strQuery);

                    DB.SetCommandTimeout(0);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // ID is the stored Pastel supplier ID when it is positive, and 0
                            // otherwise; a missing mapping row also gives 0. Postal lines are cut
                            // to 99 characters, and the country ID is turned into its name.
                            objClass = new JObject
                            {
                                ["AccountID"] = await DB.SQLGetId(SQLdta, 0), //Int
                                ["Name"] = await DB.SQLGetString(SQLdta, 1),                   //string
                                ["TaxReference"] = await DB.SQLGetString(SQLdta, 2),           //string
                                ["Email"] = Utils.VerifyEmail(await DB.SQLGetString(SQLdta, 3)), //string
                                ["WebAddress"] = await DB.SQLGetString(SQLdta, 4),             //string
                                ["Mobile"] = await DB.SQLGetString(SQLdta, 5),                 //string
                                ["Telephone"] = await DB.SQLGetString(SQLdta, 6),              //string
                                ["Fax"] = await DB.SQLGetString(SQLdta, 7),                    //string
                                ["PostalAddress01"] = await DB.SQLGetStringMax(SQLdta, 8, 99), //string (Max len is 99)
                                ["PostalAddress02"] = await DB.SQLGetStringMax(SQLdta, 9, 99), //string (Max len is 99)
                                ["PostalAddress03"] = await DB.SQLGetStringMax(SQLdta, 10, 99),//string (Max len is 99)
                                ["PostalAddress04"] = await DB.SQLGetStringMax(SQLdta, 11, 99),//string (Max len is 99)
                                ["PostalAddress05"] = SdlCountry.GetCountryString(await DB.SQLGetId(SQLdta, 12)), //string
                                ["AccountNumber"] = await DB.SQLGetString(SQLdta, 13),         //string
                                ["ContactName"] = await DB.SQLGetString(SQLdta, 14),           //string
                                ["ID"] = await DB.SQLGetLongId(SQLdta, 15) is long PastelReference && PastelReference > 0 ? PastelReference : 0, //PastelPartnerAPI stuff
                                ["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 16)
                            };

                            // The unspecified-country placeholder is sent as a blank line instead.
                            if (objClass["PostalAddress05"].ToString().Trim() == "<Unspecified>")
                                objClass["PostalAddress05"] = string.Empty;

                            // When an account number exists it replaces the display name; for
                            // example, Name "Fresh Produce" with AccountNumber "FP01" is exported
                            // as Name "FP01".
                            if (!String.IsNullOrEmpty(objClass["AccountNumber"].ToString()))
                                objClass["Name"] = objClass["AccountNumber"];

                            objClass["Active"] = true;
                            objClass["AutoAllocateToOldestInvoice"] = false;
                            // Tests the value returned by VerifyEmail, not the raw column, so it
                            // is the cleaned email that decides between physical and e-mail
                            // communication.
                            if (string.IsNullOrEmpty(objClass["Email"].ToString()))
                            {
                                objClass["CommunicationMethod"] = (int)Ecm_suppliers_CommunicationMethod.PHysical;
                            }
                            else
                            {
                                objClass["CommunicationMethod"] = (int)Ecm_suppliers_CommunicationMethod.E_mail;
                            }

                            // A second guard against the venue's own account: the SQL compares
                            // GH.SupplierID, while this line compares the row's own AccountID.
                            if ((int)objClass["AccountID"] != GarletorCache.ActiveVenue.AccountID)
                                pObjList.Add(objClass);
                        }
                    }
                }
            
                // In HO mode the method only builds the list; posting to the web service happens
                // for other systems only.
                if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystem.PastelPartnerHO)
                {
                    // codes starts as null and is passed through each getWebResponse call, which
                    // returns it again. A response is added to it only when the list is non-null
                    // and its ID is not already present.
                    List<JObject> codes = null;
                    foreach (JObject dt in pObjList)
                    {
                        string outXML = "";
                        (bool success, outXML, codes) = await getWebResponse("Supplier/Save", dt, outXML, pExportID, codes, true);
                        if (!success)
                            return (false, pObjList, outXML);

                        objClass = JObject.Parse(outXML);

                        if (codes != null)
                        {
                            if (!codes.Any(C => (long)C["ID"] == (long)objClass["ID"]))
                                codes.Add(objClass);
                        }

                        // The local supplier takes the ID assigned by the server, so the returned
                        // list carries the server IDs.
                        if((long)dt["ID"] != (long)objClass["ID"])
                            dt["ID"] = (long)objClass["ID"];

                        // Links the AccountID to the server ID in Pastel_Supplier_InternalID, the
                        // column the query above reads back on the next export.
                        AddLinkStruct a = initStruct();
                        a.Pastel_InternalID = (long)objClass["ID"];
                        a.UpdateFieldName = "Pastel_Supplier_InternalID";
                        a.AccountID = (int)dt["AccountID"];

                        if (!await addLink(a))
                            return (false, pObjList, "Could not map object");
                    }
                }
            }
            catch (Exception ex)
            {
                // Returns the suppliers gathered so far together with the exception message, after
                // writing the full exception to the log.
                message = ex.Message;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                return (false, pObjList, message);
            }

            return (true, pObjList, message);
        }

        /// <summary>
        /// Builds a fixed placeholder supplier named "Misc" and, when posting to a non-HO system,
        /// saves it through the web service. Returns (success, supplier object, message).
        /// </summary>
        private static async Task<(bool, JObject,string)> miscSupplier(bool pDoPost, int pExportID)
        {
            string message = string.Empty;
            JObject objClass = new JObject();
            
            try
            {
                // Uses -1 as the AccountID and blank contact and address fields, because no
                // account row backs this supplier.
                objClass["AccountID"] = -1;
                objClass["TaxReference"] = "";
                objClass["Email"] = "";
                objClass["WebAddress"] = "";
                objClass["Mobile"] = "";
                objClass["Telephone"] = "";
                objClass["Fax"] = "";
                objClass["PostalAddress01"] = "";
                objClass["PostalAddress02"] = "";
                objClass["PostalAddress03"] = "";
                objClass["PostalAddress04"] = "";
                objClass["PostalAddress05"] = "";
                objClass["AccountNumber"] = "Misc";
                objClass["Name"] = objClass["AccountNumber"];
                objClass["ContactName"] = "Misc";
                // Reuses the payout supplier ID stored on the venue when it is positive, and sends
                // 0 otherwise.
                objClass["ID"] =GarletorCache.ActiveVenue.PastelPayoutSuppAccountID >0 ?GarletorCache.ActiveVenue.PastelPayoutSuppAccountID : 0;
                objClass["Active"] = true;
                objClass["AutoAllocateToOldestInvoice"] = false;

                // Email is set to empty just above, so this branch always picks PHysical.
                if (string.IsNullOrEmpty(objClass["Email"].ToString()))
                {
                    objClass["CommunicationMethod"] = (int)Ecm_suppliers_CommunicationMethod.PHysical;
                }
                else
                {
                    objClass["CommunicationMethod"] = (int)Ecm_suppliers_CommunicationMethod.E_mail;
                }

                if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystem.PastelPartnerHO)
                {
                    string outXML = "";
                    bool success;
                    (success, outXML) = await getWebResponse("Supplier/Save", objClass, outXML, pExportID,true);

                    if (!success)
                        return (false, objClass,outXML);

                    objClass = JObject.Parse(outXML);

                   // Stores the server-assigned ID on the venue and persists it, so the next call
                   // sends that ID instead of 0.
                   GarletorCache.ActiveVenue.PastelPayoutSuppAccountID = (long)objClass["ID"];
                   await saveVenueDetail();
                }
            }
            catch (Exception ex)
            {
                // message is never assigned in this method, so a failure returns an empty message
                // and the details appear only in the log.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                return (false, objClass, message);
            }

            return (true, objClass,message);
        }
    }
}
