/*
 * Builds the customer records for an accounting export and, when asked, sends them to the remote
 * accounting service. When posting to a non-MYOB system, Debtors first creates any customer
 * categories that have no stored ID and saves the returned IDs on the active venue. It then
 * assembles JSON customer objects in a fixed order: a cash-sale entry, a deposit-control entry,
 * one entry per account in the export range, and then either one guest-control summary or one
 * entry per reservation contact. If posting, each object goes to Customer/Save in that order, and
 * each returned ID is written to the venue settings or to a mapping row through addLink.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// pStartExportID and pExportID go to getIDString to limit which invoices and transactions
        /// count as part of this export. pExportID is also passed to every getWebResponse call. The
        /// list in the returned tuple holds every object built, whether or not it was posted.
        /// </summary>
        public static async Task<(bool success, List<JObject> objList, string resultString)> Debtors(bool pDoPost, List<JObject> pObjList, int pStartExportID, int pExportID)
        {
            // Sets the static mode flag at the start of every call, so it is updated even when the
            // method returns early.
            mIsPost = pDoPost;
            var message = "";
            var resultString = "";
            JObject objClass = new JObject();
            // The list passed in is replaced at once, so its contents are never read and callers
            // get the built list only through the returned tuple.
            pObjList = new List<JObject>();
            // Returns failure with an empty list before any category, query or post work is done.
            if (GarletorCache.ActiveVenue.AccountingSystem == (int)GarletorEnums.ACCOUNTING_SYSTEM.SAGE50_ACCOUNTING_V2)
                return (false, pObjList, message); //not a pastel venue
            var strsql = "";
            try
            {
                string ContactsTableName = GarletorCache.GetSharedTableName("SdContacts");
                string AccountsTableName = GarletorCache.GetSharedTableName("SdAccounts");

                // Categories are created before any customer object is built because each object
                // copies a category ID into its Category field. Creating them first means newly
                // issued IDs are the ones embedded. When not posting, or for MYOB, the stored IDs
                // are used as they are, even if they are zero or negative.
                if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != (int)GarletorEnums.ACCOUNTING_SYSTEM.MYOB)
                {
                    (bool success, string resultString) res;
                    // A non-positive stored ID means the category has not been created yet. That
                    // ID is sent as is, and the ID in the response replaces it.
                    if (GarletorCache.ActiveVenue.PastelCustomerCatCash <= 0)
                    {
                        resultString = "";
                        objClass = new JObject();
                        objClass["ID"] = GarletorCache.ActiveVenue.PastelCustomerCatCash;
                        objClass["Description"] = "Cash Sale";
                        res = await getWebResponse("CustomerCategory/Save", objClass, resultString, pExportID, true);
                        resultString = res.resultString;
                        // Stops at the first failed category save and returns the service's
                        // response text. Categories saved before this point stay saved on the
                        // venue.
                        if (!res.success) return (false, pObjList, resultString);
                        objClass = JObject.Parse(resultString);
                        // Saves the venue straight after each new ID, so a later failure in this
                        // method does not lose IDs that were already issued.
                        GarletorCache.ActiveVenue.PastelCustomerCatCash = (long)objClass["ID"];
                        await saveVenueDetail();
                    }

                    if (GarletorCache.ActiveVenue.PastelCustomerCatGuest <= 0)
                    {
                        resultString = "";
                        objClass = new JObject();
                        objClass["ID"] = GarletorCache.ActiveVenue.PastelCustomerCatGuest;
                        objClass["Description"] = "Guest";
                        res = await getWebResponse("CustomerCategory/Save", objClass, resultString, pExportID, true);
                        resultString = res.resultString;
                        if (!res.success) return (false, pObjList, resultString);
                        objClass = JObject.Parse(resultString);
                        GarletorCache.ActiveVenue.PastelCustomerCatGuest = (long)objClass["ID"];
                        await saveVenueDetail();
                    }

                    // The deposit category is only needed for PASTEL_ACCOUNTING_V2, the only
                    // system for which deposit-control customers are built below.
                    if (GarletorCache.ActiveVenue.PastelCatDeposit <= 0 && (GarletorCache.ActiveVenue.AccountingSystem == (int)GarletorEnums.ACCOUNTING_SYSTEM.PASTEL_ACCOUNTING_V2))
                    {
                        resultString = "";
                        objClass = new JObject();
                        objClass["ID"] = GarletorCache.ActiveVenue.PastelCatDeposit;
                        objClass["Description"] = "Deposit";
                        res = await getWebResponse("CustomerCategory/Save", objClass, resultString, pExportID, true);
                        resultString = res.resultString;
                        if (!res.success) return (false, pObjList, resultString);
                        objClass = JObject.Parse(resultString);
                        GarletorCache.ActiveVenue.PastelCatDeposit = (long)objClass["ID"];
                        await saveVenueDetail();
                    }

                    if (GarletorCache.ActiveVenue.PastelCustomerCatCompany <= 0)
                    {
                        resultString = "";
                        objClass = new JObject();
                        objClass["ID"] = GarletorCache.ActiveVenue.PastelCustomerCatCompany;
                        objClass["Description"] = "Company";
                        res = await getWebResponse("CustomerCategory/Save", objClass, resultString, pExportID, true);
                        resultString = res.resultString;
                        if (!res.success) return (false, pObjList, resultString);
                        objClass = JObject.Parse(resultString);
                        GarletorCache.ActiveVenue.PastelCustomerCatCompany = (long)objClass["ID"];

                        await saveVenueDetail();
                    }
                }

                // The cash-sale customer is added when it has no remote ID yet. For MYOB it is
                // always added, so it is present on every MYOB run regardless of the stored ID.
                if (GarletorCache.ActiveVenue.PastelCashSaleID <= 0 || GarletorCache.ActiveVenue.AccountingSystem == (int)GarletorEnums.ACCOUNTING_SYSTEM.MYOB)
                {
                    objClass = new JObject();
                    objClass["CashSale"] = true;
                    objClass["DepositControl"] = false;
                    objClass["GuestControl"] = false;
                    objClass["AccountID"] = -1;
                    objClass["ReservationID"] = -1;
                    objClass["Active"] = true;
                    objClass["Name"] = "Cash Sales";
                    objClass["ID"] = GarletorCache.ActiveVenue.PastelCashSaleID;
                    objClass["InternalGuid"] = GarletorCache.ActiveVenue.PastelCashSaleGuid;
                    objClass["CommunicationMethod"] = 0;
                    objClass["EnableCustomerZone"] = false;
                    objClass["AutoAllocateToOldestInvoice"] = false;
                    objClass["AccountNumber"] = "";
                    objClass["TaxReference"] = "";
                    objClass["Email"] = "";
                    objClass["Mobile"] = "";
                    objClass["Telephone"] = "";
                    objClass["Fax"] = "";
                    objClass["PostalAddress01"] = "";
                    objClass["PostalAddress02"] = "";
                    objClass["PostalAddress03"] = "";
                    objClass["PostalAddress04"] = "";
                    objClass["PostalAddress05"] = "";
                    // For MYOB the category creation step is skipped, so this is whatever cash
                    // category ID is already stored on the venue.
                    objClass["Category"] = new JObject(new JProperty("ID", GarletorCache.ActiveVenue.PastelCustomerCatCash));
                    pObjList.Add(objClass);
                }

                // The deposit-control entry is added on every PASTEL_ACCOUNTING_V2 run, whether or
                // not it already has an ID. A stored ID above zero is sent so the existing record
                // is targeted, and otherwise 0 is sent.
                if (GarletorCache.ActiveVenue.AccountingSystem == (int)GarletorEnums.ACCOUNTING_SYSTEM.PASTEL_ACCOUNTING_V2)
                {
                    objClass = new JObject();
                    objClass["CashSale"] = false;
                    objClass["GuestControl"] = false;
                    objClass["DepositControl"] = true;
                    objClass["AccountID"] = -1;
                    objClass["ReservationID"] = -1;
                    objClass["ContactID"] = -1;
                    objClass["ContactName"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                    objClass["Category"] = new JObject(new JProperty("ID", GarletorCache.ActiveVenue.PastelCatDeposit));
                    objClass["ID"] = (GarletorCache.ActiveVenue.PastelDepositID > 0 ? GarletorCache.ActiveVenue.PastelDepositID : 0);
                    objClass["Active"] = true;
                    objClass["EnableCustomerZone"] = false;
                    objClass["AutoAllocateToOldestInvoice"] = false;
                    objClass["CommunicationMethod"] = 1;
                    objClass["Name"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                    objClass["AccountNumber"] = "";
                    objClass["TaxReference"] = "";
                    objClass["Email"] = "";
                    objClass["Mobile"] = "";
                    objClass["Telephone"] = "";
                    objClass["Fax"] = "";
                    objClass["PostalAddress01"] = "";
                    objClass["PostalAddress02"] = "";
                    objClass["PostalAddress03"] = "";
                    objClass["PostalAddress04"] = "";
                    objClass["PostalAddress05"] = "";
                    pObjList.Add(objClass);
                }

                // The handler is disposed at the end of this block, and both queries below reuse
                // it one after the other.
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string ContactTableName = GarletorCache.GetSharedTableName("SdContacts");
                    string AccountTableName = GarletorCache.GetSharedTableName("SdAccounts");
                    // Account 1 is always selected, together with every account referenced by an
                    // invoice or transaction in the export range. The contact name comes from the
                    // account's own ContactID when both names are present, because concatenation
                    // with a NULL part yields NULL. Otherwise it falls back to a contact whose
                    // AccountID points at the account. Because of the LEFT JOINs, an account with
                    // several such contacts or several mapping rows can appear in more than one
                    // row.
                    strsql =
                        "SELECT" +
                        " A.AccountID, A.Name, A.VATRegNo, A.Email, A.AddrWebURL, A.TelNumberCell, A.TelNumberWork, A.FaxNumberWork, A.AddressPostalAddress, A.AddressPostalCity, A.AddressPostalCode, A.AddressPostalProv, A.AddressPostalCntryID, A.AccountNumber, " +
                        "ISNULL(C1.FirstName + ' ' + C1.LastName, ISNULL(C2.FirstName + ' ' + C2.LastName, NULL)) AS ContactName, PM1.Pastel_InternalID, PM2.InternalGuid FROM " + AccountTableName + " A WITH (NOLOCK) " +
                        "LEFT JOIN " + ContactTableName + " C1 WITH (NOLOCK) ON A.ContactID = C1.ContactID " +
                        "LEFT JOIN " + ContactTableName + " C2 WITH (NOLOCK) ON A.AccountID = C2.AccountID " +
                        "LEFT JOIN GarletorPastelMappings PM1 WITH (NOLOCK) ON A.AccountID = PM1.AccountID AND PM1.Pastel_InternalID IS NOT NULL " +
                        "LEFT JOIN GarletorPastelMappings PM2 WITH (NOLOCK) ON A.AccountID = PM2.AccountID AND PM2.InternalGuid IS NOT NULL " +
                        "WHERE A.AccountID = 1 " +
                        "OR A.AccountID IN (SELECT AccountID FROM (SELECT AccountID FROM SdInvoices WITH (NOLOCK) WHERE " + getIDString(pStartExportID, pExportID) + " AND AccountID IS NOT NULL " +
                        " UNION " +
                        "SELECT AccountID FROM SdTransactions WITH (NOLOCK) WHERE " + getIDString(pStartExportID, pExportID) + " AND AccountID IS NOT NULL) AS " +
                        "UnionedAccounts);";

                    DB.CreateCommand(strsql);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                        while (await SQLdta.ReadAsync())
                        {
                            // Column indices below follow the SELECT order above, so reordering or
                            // adding columns in the query means updating every index.
                            objClass = new JObject();
                            objClass["CashSale"] = false;
                            objClass["DepositControl"] = false;
                            objClass["GuestControl"] = false;
                            objClass["ReservationID"] = -1;
                            // AccountID above zero is what sends this entry down the
                            // account-mapping branch when it is posted.
                            objClass["AccountID"] = await DB.SQLGetId(SQLdta, 0);
                            objClass["Name"] = await DB.SQLGetString(SQLdta, 1);
                            objClass["TaxReference"] = await DB.SQLGetString(SQLdta, 2);
                            objClass["Email"] = Utils.VerifyEmail(await DB.SQLGetString(SQLdta, 3));
                            objClass["WebAddress"] = await DB.SQLGetString(SQLdta, 4);
                            objClass["Mobile"] = await DB.SQLGetString(SQLdta, 5);
                            objClass["Telephone"] = await DB.SQLGetString(SQLdta, 6);
                            objClass["Fax"] = await DB.SQLGetString(SQLdta, 7);
                            objClass["PostalAddress01"] = await DB.SQLGetStringMax(SQLdta, 8, 99);
                            objClass["PostalAddress02"] = await DB.SQLGetStringMax(SQLdta, 9, 99);
                            objClass["PostalAddress03"] = await DB.SQLGetStringMax(SQLdta, 10, 99);
                            objClass["PostalAddress04"] = await DB.SQLGetStringMax(SQLdta, 11, 99);
                            // The country is stored as an ID and turned into text here, filling
                            // the last address line.
                            objClass["PostalAddress05"] = SdlCountry.GetCountryString(await DB.SQLGetId(SQLdta, 12));
                            objClass["AccountNumber"] = await DB.SQLGetString(SQLdta, 13);
                            objClass["ContactName"] = await DB.SQLGetString(SQLdta, 14);
                            objClass["Category"] = new JObject(new JProperty("ID", GarletorCache.ActiveVenue.PastelCustomerCatCompany));
                            // A missing or non-positive mapping ID becomes 0. This is the same
                            // non-positive convention the category code uses for records that have
                            // no remote ID yet.
                            var pastel_id = await DB.SQLGetLongId(SQLdta, 15);
                            objClass["ID"] = (pastel_id > 0 ? pastel_id : 0);
                            objClass["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 16);
                            objClass["Active"] = true;
                            objClass["EnableCustomerZone"] = false;
                            objClass["AutoAllocateToOldestInvoice"] = false;
                            // Tested on the value returned by Utils.VerifyEmail, not on the raw
                            // column. Example: a blank email gives method 1, and any non-empty
                            // result gives method 3.
                            if (string.IsNullOrEmpty(objClass["Email"].ToString()))
                                objClass["CommunicationMethod"] = 1;
                            else
                                objClass["CommunicationMethod"] = 3;

                            pObjList.Add(objClass);
                        }

                    // With summary posting, guests are represented by a single guest-control
                    // customer instead of one customer per reservation contact, and the
                    // reservation query is not run.
                    if (GarletorCache.ActiveVenue.PostSummary)
                    {
                        objClass = new JObject();
                        objClass["CashSale"] = false;
                        objClass["GuestControl"] = true;
                        objClass["DepositControl"] = false;
                        objClass["AccountID"] = -1;
                        objClass["ReservationID"] = -1;
                        objClass["ContactID"] = -1;
                        objClass["ContactName"] = GarletorCache.ActiveVenue.PastelGuestControlAccount;
                        objClass["Category"] = new JObject(new JProperty("ID", GarletorCache.ActiveVenue.PastelCustomerCatGuest));
                        objClass["ID"] = (GarletorCache.ActiveVenue.PastelGuestControlID > 0 ? GarletorCache.ActiveVenue.PastelGuestControlID : 0);
                        objClass["Active"] = true;
                        objClass["EnableCustomerZone"] = false;
                        objClass["AutoAllocateToOldestInvoice"] = false;
                        objClass["CommunicationMethod"] = 1;
                        objClass["Name"] = GarletorCache.ActiveVenue.PastelGuestControlAccount;
                        objClass["AccountNumber"] = "";
                        objClass["TaxReference"] = "";
                        objClass["Email"] = "";
                        objClass["Mobile"] = "";
                        objClass["Telephone"] = "";
                        objClass["Fax"] = "";
                        objClass["PostalAddress01"] = "";
                        objClass["PostalAddress02"] = "";
                        objClass["PostalAddress03"] = "";
                        objClass["PostalAddress04"] = "";
                        objClass["PostalAddress05"] = "";
                        pObjList.Add(objClass);
                        // When summary posting is on for this system, a second deposit-control
                        // entry is added here. It has the same ID and name as the earlier one but
                        // uses the guest category instead of the deposit category.
                        if (GarletorCache.ActiveVenue.AccountingSystem == (int)GarletorEnums.ACCOUNTING_SYSTEM.PASTEL_ACCOUNTING_V2)
                        {
                            objClass = new JObject();
                            objClass["CashSale"] = false;
                            objClass["GuestControl"] = false;
                            objClass["DepositControl"] = true;
                            objClass["AccountID"] = -1;
                            objClass["ReservationID"] = -1;
                            objClass["ContactID"] = -1;
                            objClass["ContactName"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                            objClass["Category"] = new JObject(new JProperty("ID", GarletorCache.ActiveVenue.PastelCustomerCatGuest));
                            objClass["ID"] = (GarletorCache.ActiveVenue.PastelDepositID > 0 ? GarletorCache.ActiveVenue.PastelDepositID : 0);
                            objClass["Active"] = true;
                            objClass["EnableCustomerZone"] = false;
                            objClass["AutoAllocateToOldestInvoice"] = false;
                            objClass["CommunicationMethod"] = 1;
                            objClass["Name"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                            objClass["AccountNumber"] = "";
                            objClass["TaxReference"] = "";
                            objClass["Email"] = "";
                            objClass["Mobile"] = "";
                            objClass["Telephone"] = "";
                            objClass["Fax"] = "";
                            objClass["PostalAddress01"] = "";
                            objClass["PostalAddress02"] = "";
                            objClass["PostalAddress03"] = "";
                            objClass["PostalAddress04"] = "";
                            objClass["PostalAddress05"] = "";
                            pObjList.Add(objClass);
                        }
                    }
                    else
                    {
                        // Selects each contact of every reservation whose invoices or transactions
                        // in the export range have no account. OUTER APPLY with TOP 1 takes a
                        // single row per contact ID from the shared contacts table. The mapping
                        // subquery is grouped by reservation and contact, with MAX collapsing it
                        // to one ID and one GUID, so each reservation contact gives at most one
                        // row.
                        strsql =
                            "SELECT " +
                            "  R.ReservationID, " +
                            "  CT.ContactID, " +
                            "  CT.EmailAddress, " +
                            "  CT.TelNumberCell, " +
                            "  CT.TelNumberHome, " +
                            "  CT.FaxNumberHome, " +
                            "  CT.AddressPostalAddress, " +
                            "  CT.AddressPostalCity, " +
                            "  CT.AddressPostalCode, " +
                            "  CT.AddressPostalProv, " +
                            "  CT.AddressPostalCntryID, " +
                            "  ISNULL(CT.FirstName, '') + ' ' + ISNULL(CT.LastName, '') AS FullName, " +
                            "  PM.Pastel_InternalID, " +
                            "  PM.InternalGuid " +
                            "FROM " +
                            "  SdReservations R WITH (NOLOCK) " +
                            "INNER JOIN SxReservationContacts C WITH (NOLOCK) ON R.ReservationID = C.ReservationID " +
                            "  OUTER APPLY(SELECT TOP 1 * FROM " + ContactsTableName + " CT WITH (NOLOCK) WHERE CT.ContactID = C.ContactID) CT " +
                            "  LEFT JOIN ( " +
                            "    SELECT " +
                            "      ReservationID, " +
                            "      ContactID, " +
                            "      MAX(Pastel_InternalID) AS Pastel_InternalID, " +
                            "      MAX(InternalGuid) AS InternalGuid " +
                            "    FROM " +
                            "      GarletorPastelMappings WITH (NOLOCK) " +
                            "    WHERE " +
                            "      Pastel_InternalID IS NOT NULL " +
                            "      OR InternalGuid IS NOT NULL " +
                            "    GROUP BY ReservationID, ContactID " +
                            "  ) PM ON R.ReservationID = PM.ReservationID AND C.ContactID = PM.ContactID " +
                            "WHERE " +
                            "  R.ReservationID IN ( " +
                            "    SELECT ReservationID " +
                            "    FROM (" +
                            "      SELECT ReservationID " +
                            "      FROM SdInvoices WITH (NOLOCK) " +
                            "      WHERE AccountID IS NULL AND " + getIDString(pStartExportID, pExportID) +
                            "      UNION " +
                            "      SELECT ReservationID " +
                            "      FROM SdTransactions WITH (NOLOCK) " +
                            "      WHERE AccountID IS NULL AND " + getIDString(pStartExportID, pExportID) +
                            "    ) AS UnionedReservations" +
                            "  );";

                        DB.CreateCommand(strsql);
                        DB.SetCommandTimeout(0);
                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                            while (await SQLdta.ReadAsync())
                            {
                                objClass = new JObject();
                                objClass["CashSale"] = false;
                                objClass["GuestControl"] = false;
                                objClass["DepositControl"] = false;
                                objClass["AccountID"] = -1;
                                // ReservationID above zero, with AccountID fixed at -1, routes
                                // this entry to the reservation-contact mapping branch when it is
                                // posted.
                                objClass["ReservationID"] = await DB.SQLGetId(SQLdta, 0);
                                objClass["ContactID"] = await DB.SQLGetId(SQLdta, 1);
                                objClass["Email"] = Utils.VerifyEmail(await DB.SQLGetString(SQLdta, 2));
                                objClass["Mobile"] = await DB.SQLGetString(SQLdta, 3);
                                objClass["Telephone"] = await DB.SQLGetString(SQLdta, 4);
                                objClass["Fax"] = await DB.SQLGetString(SQLdta, 5);
                                objClass["PostalAddress01"] = await DB.SQLGetStringMax(SQLdta, 6, 99);
                                objClass["PostalAddress02"] = await DB.SQLGetStringMax(SQLdta, 7, 99);
                                objClass["PostalAddress03"] = await DB.SQLGetStringMax(SQLdta, 8, 99);
                                objClass["PostalAddress04"] = await DB.SQLGetStringMax(SQLdta, 9, 99);
                                objClass["PostalAddress05"] = SdlCountry.GetCountryString(await DB.SQLGetId(SQLdta, 10));
                                objClass["ContactName"] = await DB.SQLGetString(SQLdta, 11);
                                objClass["Category"] = new JObject(new JProperty("ID", GarletorCache.ActiveVenue.PastelCustomerCatGuest));
                                var pastel_id = await DB.SQLGetLongId(SQLdta, 12);
                                objClass["ID"] = (pastel_id > 0 ? pastel_id : 0);
                                objClass["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 13);
                                objClass["Active"] = true;
                                objClass["EnableCustomerZone"] = false;
                                objClass["AutoAllocateToOldestInvoice"] = false;
                                if (string.IsNullOrEmpty(objClass["Email"].ToString()))
                                    objClass["CommunicationMethod"] = 1;
                                else
                                    objClass["CommunicationMethod"] = 3;

                                // Reservation and contact name joined by a slash, for example
                                // reservation 1520 and contact "Jo Smith" give "1520/Jo Smith".
                                // The query always adds a space between the names, so a contact
                                // with no names gives "1520/ ".
                                objClass["Name"] = objClass["ReservationID"] + "/" + objClass["ContactName"];
                                objClass["AccountNumber"] = "";
                                objClass["TaxReference"] = "";
                                pObjList.Add(objClass);
                            }
                    }
                }

                // Objects are posted in list order, so the cash-sale and deposit entries go first,
                // then accounts, then guest entries. A failure stops the loop, but venue IDs and
                // mappings already saved for earlier items are kept.
                if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != (int)GarletorEnums.ACCOUNTING_SYSTEM.MYOB)
                {
                    // Starts as null and is passed into each call and replaced with what the call
                    // returns. Each saved object is only added to it when the returned list exists
                    // and does not yet hold an object with the same ID.
                    List<JObject> codes = null;
                    foreach (var item in pObjList)
                    {
                        resultString = "";
                        (bool success, string resultString, List<JObject> codes) res =
                            await getWebResponse("Customer/Save", item, resultString, pExportID, codes, true);
                        resultString = res.resultString;
                        codes = res.codes;

                        if (!res.success) return (false, pObjList, resultString);
                        objClass = JObject.Parse(resultString);

                        // Compares IDs as long, so a response ID matching an entry already in the
                        // list is not added twice.
                        if (codes != null && !codes.Any(C => (long)C["ID"] == (long)objClass["ID"]))
                        {
                            codes.Add(objClass);
                        }

                        // The checks run in a fixed order: guest control, deposit control, cash
                        // sale, account, then reservation contact. Each built object sets at most
                        // one of the three flags. The three control entries store the returned ID
                        // on the venue and save it, while accounts and reservation contacts get a
                        // mapping row instead.
                        if ((bool)item["GuestControl"])
                        {
                            GarletorCache.ActiveVenue.PastelGuestControlID = (long)objClass["ID"];
                            await saveVenueDetail();
                        }
                        else if ((bool)item["DepositControl"])
                        {
                            GarletorCache.ActiveVenue.PastelDepositID = (long)objClass["ID"];
                            await saveVenueDetail();
                        }
                        else if ((bool)item["CashSale"])
                        {
                            GarletorCache.ActiveVenue.PastelCashSaleID = (long)objClass["ID"];
                            await saveVenueDetail();
                        }
                        else if ((int)item["AccountID"] > 0)
                        {
                            // The link names Pastel_InternalID as the field to set and carries the
                            // account ID as its key.
                            AddLinkStruct link = initStruct();
                            link.UpdateFieldName = "Pastel_InternalID";
                            link.Pastel_InternalID = (long)objClass["ID"];
                            link.AccountID = (int)item["AccountID"];
                            // A failed mapping ends the export with a fixed message instead of the
                            // service response.
                            if (!await addLink(link))
                            {
                                return (false, pObjList, "Could not map object");
                            }
                        }
                        else if ((int)item["ReservationID"] > 0)
                        {
                            // Reservation contacts are keyed by both contact and reservation,
                            // matching the grouping the reservation query uses to read these
                            // mappings back.
                            AddLinkStruct link = initStruct();
                            link.UpdateFieldName = "Pastel_InternalID";
                            link.Pastel_InternalID = (long)objClass["ID"];
                            link.ContactID = (int)item["ContactID"];
                            link.ReservationID = (int)item["ReservationID"];
                            if (!await addLink(link))
                            {
                                return (false, pObjList, "Could not map object");
                            }
                        }
                    }
                }

                var Venue = GarletorCache.ActiveVenueFromDB;
            }
            catch (Exception e)
            {
                // Logs the last service response first, when there is one, so the text behind a
                // failed parse or cast is kept alongside the exception.
                if (!string.IsNullOrEmpty(resultString))
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.PASTEL_DATA, resultString);
                }

                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.PASTEL_DATA, "", e);

                // Returns whatever list was built before the exception, with the message still
                // empty.
                return (false, pObjList, message);
            }

            // Success returns the full list. When pDoPost is false, nothing has been sent and only
            // the built objects are returned.
            return (true, pObjList, message);
        }
    }
}
