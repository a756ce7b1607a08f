/*
 * Builds the data for two accounting exports, analysis categories and accounts, from the
 * GarletorGlCodes and GarletorPastelMappings tables, and can post them to a web service through
 * getWebResponse. Each method reads database rows into JObjects and matches them against IDs
 * already known. It then posts them and records the remote IDs that come back through addLink, or
 * on venue fields saved by saveVenueDetail. Both methods take a message string and return a
 * (success, list, message) tuple. A failed post adds the service response to the message and
 * clears the success flag, and any exception is logged and reported as failure.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using BelraBex;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {

        /// <summary>
        /// Reads revenue-centre rows with their mapped remote IDs. Without pPost it only returns
        /// them. With pPost it matches them against the venue's analysis type, adds categories that
        /// exist only remotely, saves the whole type through AnalysisType/Save and links each
        /// returned category ID back to its revenue centre.
        /// </summary>
        private static async Task<(bool, JArray, string)> AnalysisCategories(JArray pObjList, string pMessage, bool pPost = false)
        {
            // The incoming array is replaced, so callers get the built list only through the
            // returned tuple.
            pObjList = new JArray();
            var objListAll = new JArray();

            var allSaved = true;

            JObject objClass = new JObject();


            try
            {
                // Rows without a GL code are dropped by the WHERE clause, so M columns are null
                // where no mapping exists yet. GROUP BY over every selected column removes
                // duplicate rows.
                var sql = "SELECT G.PosRevenueID,G.GLAccount,M.Pastel_InternalID,M.InternalGUID FROM GarletorGlCodes G WITH (NOLOCK) FULL OUTER JOIN GarletorPastelMappings M WITH (NOLOCK) ON M.PosRevenueID=G.PosRevenueID WHERE G.PosRevenueID IS NOT NULL GROUP BY G.PosRevenueID,G.GLAccount,M.Pastel_InternalID,M.InternalGUID";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    // A timeout of zero lets the query run without a time limit.
                    DB.SetCommandTimeout(0);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            objClass = new JObject();
                            objClass["PosRevenueID"] = await DB.SQLGetId(SQLdta, 0);
                            objClass["Description"] = await DB.SQLGetString(SQLdta, 1);

                            var tempID = await DB.SQLGetLongId(SQLdta, 2);
                            // Missing or non-positive mapped IDs become 0, which later marks a row
                            // as not yet linked to a remote category.
                            objClass["ID"] = tempID > 0 ? tempID : 0;

                            objClass["InternalGUID"] = (await DB.SQLGetGuid(SQLdta, 3)).ToString();

                            // Every row carries the venue's analysis type ID, which is also the ID
                            // of the type posted below.
                            objClass["AnalysisTypeID"] = GarletorCache.ActiveVenue.AccountingAnalysisTypeID;

                            objListAll.Add(objClass);
                        }
                    }
                }

                if (pPost)
                {
                    // Posting needs a mapped analysis type, so the method returns early with a
                    // message and the still-empty list.
                    if (string.IsNullOrEmpty(GarletorCache.ActiveVenue.AccountingAnalysisTypeID))
                    {
                        pMessage = "Revenue Centre Analysis type not mapped";
                        allSaved = false;
                        return (false, pObjList, pMessage);
                    }

                    // check that the anal cat and type exist, update fields
                    var AnalTypes = GetAnalysisTypes();
                    if (!GarletorCache.ListIsNullOrEmpty(AnalTypes))
                    {
                        // The venue setting is a string, so each type's ID is compared through
                        // ToString.
                        var AnalType = AnalTypes.Find(T => T.ID.ToString() == GarletorCache.ActiveVenue.AccountingAnalysisTypeID);

                        foreach (var obj in objListAll)
                        {

                            long pastelID = (long)obj["ID"];

                            // Unlinked rows take the ID of a remote category with the same
                            // description. For example, a row "Bar" with ID 0 becomes ID 12 if
                            // category "Bar" has ID 12, and stays 0 otherwise.
                            if (pastelID <= 0)
                            {
                                var match = AnalType.AnalysisCategories.Find(AC => AC.Description == obj["Description"].ToString());

                                if (match.ID > 0)
                                {
                                    obj["ID"] = match.ID;
                                }
                            }
                            else
                            {
                                // A linked row keeps its ID only if that ID still exists remotely.
                                var match = AnalType.AnalysisCategories.Find(AC => AC.ID == pastelID);

                                if (match.ID <= 0)
                                {

                                    // When the stored ID is gone, the row falls back to a
                                    // description match. If nothing matches, the ID becomes 0, so
                                    // a stale ID such as 15 is never posted.
                                    match = AnalType.AnalysisCategories.Find(AC => AC.Description == obj["Description"].ToString());
                                    obj["ID"] = match.ID <= 0 ? 0 : match.ID;
                                }
                            }
                        }

                        // new rev centres
                        for (int c = 0; c < AnalType.AnalysisCategories.Count; c++)
                        {
                            // A remote category counts as present when any local row shares its
                            // description or its ID.
                            bool exists = false;
                            foreach (var obj in objListAll)
                            {
                                if (AnalType.AnalysisCategories[c].Description == obj["Description"].ToString())
                                {
                                    exists = true;
                                    break;
                                }
                                else if (AnalType.AnalysisCategories[c].ID == (long)obj["ID"])
                                {
                                    exists = true;
                                    break;
                                }
                            }

                            if (!exists)
                            {
                                // Remote-only categories are kept in the post so they stay on the
                                // analysis type. PosRevenueID -1 marks that they have no local
                                // revenue centre.
                                objListAll.Add(new JObject() { ["Description"] = AnalType.AnalysisCategories[c].Description, ["AnalysisTypeID"] = GarletorCache.ActiveVenue.AccountingAnalysisTypeID, ["ID"] = AnalType.AnalysisCategories[c].ID, ["PosRevenueID"] = -1 });
                            }
                        }
                    }


                    foreach (var objclass in objListAll)
                    {
                        // Descriptions are unique in the posted list, and the first row with a
                        // given description wins. Later rows with the same text are left out of
                        // the post but still take part in linking below.
                        if (!pObjList.Any(obj1 => obj1["Description"].ToString() == objclass["Description"].ToString()))
                        {
                            pObjList.Add(objclass);
                        }
                    }

                    var response = "";
                    var result = false;
                    // The type is saved as a whole, active, with the venue's description and the
                    // deduplicated category list.
                    JObject objPost = new JObject() { ["ID"] = GarletorCache.ActiveVenue.AccountingAnalysisTypeID, ["Active"] = true, ["Description"] = GarletorCache.ActiveVenue.AccAnalysisTypeDescription, ["AnalysisCategories"] = pObjList };
                    (result, response) = await getWebResponse("AnalysisType/Save", objPost, response, 0, true);
                    if (result)
                    {
                        JObject Pastel = JObject.Parse(response);
                        // A response without an ID counts as a failed save even though the call
                        // itself succeeded.
                        if (Pastel["ID"].IsNullOrEmpty())
                        {
                            pMessage = "Could not map AnalysisType object";
                            allSaved = false;
                        }
                        else
                        {
                            if (!Pastel["AnalysisCategories"].IsNullOrEmpty())
                            {
                                foreach (JObject postedAC in Pastel["AnalysisCategories"].GetArray())
                                {
                                    // Only categories the service returned with an ID are linked.
                                    if (!postedAC["ID"].IsNullOrEmpty())
                                    {
                                        AddLinkStruct tempStruct = initStruct();
                                        tempStruct.UpdateFieldName = "Pastel_InternalID";
                                        // The category description goes in the GLAccount slot of
                                        // the link, and the remote ID is written to the
                                        // Pastel_InternalID field.
                                        tempStruct.GLAccount = postedAC["Description"].ToString();
                                        tempStruct.Pastel_InternalID = (long)postedAC["ID"];

                                        foreach (JObject obj in objListAll)
                                        {
                                            // Matching is by description, so each local row with
                                            // that text gets its own addLink call. Remote-only
                                            // rows pass their PosRevenueID of -1.
                                            if (obj["Description"].ToString() == postedAC["Description"].ToString())
                                            {
                                                tempStruct.PosRevenueID = (int)obj["PosRevenueID"];

                                                if (!await addLink(tempStruct))
                                                {
                                                    pMessage = "Could not map AnalysisCategory object";
                                                    allSaved = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        allSaved = false;
                        // The response is added to the message only if the message doesn't already
                        // contain it, with a newline separator after the first entry.
                        if (!pMessage.Contains(response))
                            pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + response;
                    }
                }
                else
                {
                    foreach (var obj in objListAll)
                    {
                        // Without pPost the rows are returned as read, with no matching or
                        // posting.
                        pObjList.Add(obj);
                    }
                }
            }
            catch (Exception E)
            {
                // Any exception, including casts of missing JSON values, is logged and turns the
                // result into failure. The list and message built so far are still returned.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUnidentifiedError, "", E, false, LordaliaLogCategory.UnHandledError);
                allSaved = false;
            }

            return (allSaved, pObjList, pMessage);
        }


        /// <summary>
        /// Builds account objects either for sales products and levies or, with pSupplierProducts,
        /// for purchase products plus the venue's delivery and supplier-discount items. Unless
        /// AccountingSystem is 2, each account is posted to Account/Save and its returned ID is
        /// linked locally or stored on the venue.
        /// </summary>
        private static async Task<(bool, JArray, string)> Products(JArray pObjList, string pMessage, bool pSupplierProducts = false)
        {
            pObjList = new JArray();
            var allSaved = true;

            JObject objType = new JObject();
            JObject objClass = new JObject();

            var objList = new List<JObject>();

            var sql = "";
            try
            {
                // has to be this sequence
                if (pSupplierProducts)
                {
                    // The delivery item comes first and is flagged SupplierDelItem, so its
                    // returned ID is stored on the venue rather than linked.
                    objClass = new JObject
                    {
                        ["Name"] = GarletorCache.ActiveVenue.PastelDeliveryCode,
                        ["Description"] = GarletorCache.ActiveVenue.PastelDeliveryDescription,
                        ["Active"] = true,
                        ["SupplierItem"] = false,
                        ["SupplierDiscItem"] = false,
                        ["SupplierDelItem"] = true,
                    };

                    objType = new JObject();
                    objType["ID"] = GarletorCache.ActiveVenue.AccountingSystem == 2 ? 7 : 4;// pastel sage difference
                    objType["Description"] = "Expenses";

                    objClass["Category"] = objType;

                    // Venue IDs that are zero or negative are sent as 0, and a missing GUID is
                    // sent as Guid.Empty.
                    objClass["ID"] = GarletorCache.ActiveVenue.PastelDeliveryID > 0 ? GarletorCache.ActiveVenue.PastelDeliveryID : 0;
                    objClass["InternalGuid"] = !GarletorCache.GuidIsNullOrEmpty(GarletorCache.ActiveVenue.PastelDeliveryGuid) ? GarletorCache.ActiveVenue.PastelDeliveryGuid : (Guid?)Guid.Empty;

                    objList.Add(objClass);

                    // The supplier-discount item always uses category ID 4, whatever the
                    // accounting system.
                    objClass = new JObject
                    {
                        ["Name"] = GarletorCache.ActiveVenue.PastelSupDiscCode,
                        ["Description"] = GarletorCache.ActiveVenue.PastelSupDiscDescription,
                        ["Active"] = true,
                        ["SupplierItem"] = false,
                        ["SupplierDiscItem"] = true,
                        ["SupplierDelItem"] = false
                    };

                    objType = new JObject();
                    objType["ID"] = 4;
                    objType["Description"] = "Expenses";

                    objClass["Category"] = objType;

                    objClass["ID"] = GarletorCache.ActiveVenue.PastelSupDiscID > 0 ? GarletorCache.ActiveVenue.PastelSupDiscID : 0;
                    objClass["InternalGuid"] = !GarletorCache.GuidIsNullOrEmpty(GarletorCache.ActiveVenue.PastelSupDiscGuid) ? GarletorCache.ActiveVenue.PastelSupDiscGuid : (Guid?)Guid.Empty;

                    objList.Add(objClass);
                }

                if (!pSupplierProducts)
                {
                    // Column order matters to the reader below: 0 account, 1 description, 2 first
                    // open mapping ID for the product or levy, 3 ProductID, 4 LevyID, 5 and 6
                    // null, 7 PosRevenueID, 8 type ID and 9 type name.
                    sql = "SELECT GLAccount,GLAccountDescription,(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE ( (G.ProductID IS NOT NULL AND GarletorPastelMappings.ProductID=G.ProductID AND GarletorPastelMappings.CloseID IS NULL) OR (GarletorPastelMappings.LevyID=G.LevyID AND GarletorPastelMappings.CloseID IS NULL))),G.ProductID,G.LevyID,NULL,NULL,G.PosRevenueID,G.GLAccountTypeID,G.GLAccountType FROM GarletorGLCodes G WITH (NOLOCK) WHERE ProductID IS NOT NULL OR LevyID IS NOT NULL GROUP BY GLAccount,GLAccountDescription,G.ProductID,G.LevyID,G.PosRevenueID,G.GLAccountTypeID,G.GLAccountType";
                }
                else
                {
                    // Columns are 0 account, 1 description, 2 first open mapping ID for the
                    // purchase product, 3 Purchase_ProductID, and 4 and 5 null.
                    sql = "SELECT GLAccount,GLAccountDescription,(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE ( ((GarletorGLCodes.Purchase_ProductID IS NOT NULL) AND (GarletorPastelMappings.Purchase_ProductID=GarletorGLCodes.Purchase_ProductID))) AND GarletorPastelMappings.CloseID IS NULL),Purchase_ProductID,NULL,NULL FROM GarletorGLCodes WITH (NOLOCK) WHERE Purchase_ProductID IS NOT NULL";
                }
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            objClass = new JObject();
                            objClass["Name"] = await DB.SQLGetString(SQLdta, 0);
                            objClass["Description"] = await DB.SQLGetString(SQLdta, 1);
                            objClass["Active"] = true;
                            objClass["SupplierItem"] = false;
                            objClass["SupplierDiscItem"] = false;
                            objClass["SupplierDelItem"] = false;

                            objType = new JObject();

                            if (pSupplierProducts)
                            {
                                // Purchase rows always get a "Cost of Sales" category, with ID 2
                                // when AccountingSystem is 1 and 5 otherwise.
                                var def = GarletorCache.ActiveVenue.AccountingSystem == 1 ? 2 : 5;
                                objType = new JObject();
                                objType["ID"] = def;
                                objType["Description"] = "Cost of Sales";
                                objClass["Category"] = objType;

                                objClass["Purchase_ProductID"] = await DB.SQLGetId(SQLdta, 3);
                                objClass["Purchase_CategoryID"] = await DB.SQLGetId(SQLdta, 4);
                                objClass["Purchase_SubCategoryID"] = await DB.SQLGetId(SQLdta, 5);
                            }
                            else
                            {
                                var def = GarletorCache.ActiveVenue.AccountingSystem == 1 ? 1 : 16;
                                // Sales rows use the row's own account type when present.
                                // Otherwise they use "Sales" with ID 1 when AccountingSystem is 1
                                // and 16 otherwise.
                                objType["ID"] = SQLdta.IsDBNull(8) ? def : await DB.SQLGetId(SQLdta, 8);
                                objType["Description"] = SQLdta.IsDBNull(9) ? "Sales" : await DB.SQLGetString(SQLdta, 9);
                                objClass["Category"] = objType;

                                objClass["ProductID"] = await DB.SQLGetId(SQLdta, 3);
                                objClass["LevyID"] = await DB.SQLGetId(SQLdta, 4);
                                objClass["CategoryID"] = await DB.SQLGetId(SQLdta, 5);
                                objClass["SubCategoryID"] = await DB.SQLGetId(SQLdta, 6);
                                objClass["PosRevenueID"] = await DB.SQLGetId(SQLdta, 7);
                            }

                            // Column 2 holds the mapped remote ID. Non-positive or missing values
                            // become 0.
                            var tempID = await DB.SQLGetLongId(SQLdta, 2);
                            objClass["ID"] = tempID > 0 ? tempID : 0;

                            objList.Add(objClass);
                        }
                    }
                }

                // When AccountingSystem is 2, nothing is posted and the objects are only returned.
                // This is the only path that fills pObjList.
                if (GarletorCache.ActiveVenue.AccountingSystem == 2)
                {
                    foreach (var obj in objList)
                    {
                        pObjList.Add(obj);
                    }
                    allSaved = true;
                }
                else
                {
                    // Holds the links made in this run, so later rows with the same account Name
                    // reuse the returned ID instead of posting the account again.
                    var done = new List<AddLinkStruct>();
                    List<JObject> codes = null;
                    foreach (var obj in objList)
                    {
                        var response = "";

                        // Rows are grouped by Name, which is the GL account, not by product.
                        // Several products on one account share one remote account.
                        var posted = done.Find(G => G.GLAccount == obj["Name"].ToString());

                        var res = true;
                        // Only the first row for an account is posted. The codes list comes back
                        // from each call and is passed into the next.
                        if (string.IsNullOrEmpty(posted.GLAccount))
                        {
                            (res, response, codes) = await getWebResponse("Account/Save", obj, response, 0, codes, true);
                        }

                        // A failed post clears the success flag and adds the response to the
                        // message once, but the loop goes on with the next row.
                        if (!res)
                        {
                            allSaved = false;
                            if (!pMessage.Contains(response))
                                pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + response;
                        }
                        else if (!string.IsNullOrEmpty(posted.GLAccount))
                        {
                            // For a repeated account, only a local link is made, using the ID
                            // recorded when the account was first posted.
                            var tempStruct = initStruct();
                            tempStruct.UpdateFieldName = "Pastel_InternalID";

                            tempStruct.Pastel_InternalID = posted.Pastel_InternalID;
                            tempStruct.GLAccount = obj["Name"].ToString();

                            // For the returned object we need to get the
                            // product, category, and subcategory IDs so that the update works.
                            // Purchase fields are IDs in the posted object.
                            tempStruct.ProductID = obj["ProductID"] != null ? (int)obj["ProductID"] : -1;
                            tempStruct.CategoryID = obj["CategoryID"] != null ? (int)obj["CategoryID"] : -1;
                            tempStruct.SubCategoryID = obj["SubCategoryID"] != null ? (int)obj["SubCategoryID"] : -1;
                            tempStruct.LevyID = obj["LevyID"] != null ? (int)obj["LevyID"] : -1;

                            tempStruct.Purchase_ProductID = obj["Purchase_ProductID"] != null ? (int)obj["Purchase_ProductID"] : -1;
                            tempStruct.Purchase_CategoryID = obj["Purchase_CategoryID"] != null ? (int)obj["Purchase_CategoryID"] : -1;
                            tempStruct.Purchase_SubCategoryID = obj["Purchase_SubCategoryID"] != null ? (int)obj["Purchase_SubCategoryID"] : -1;

                            tempStruct.PosRevenueID = obj["PosRevenueID"] != null ? (int)obj["PosRevenueID"] : -1;

                            if (!await addLink(tempStruct))
                            {
                                allSaved = false;
                            }
                        }
                        else
                        {
                            // A successful post returns the saved account, and its ID is added to
                            // codes unless an entry with that ID is already there.
                            objClass = JObject.Parse(response);
                            if (codes != null)
                            {
                                if (!codes.Any(C => (long)C["ID"] == (long)objClass["ID"]))
                                {
                                    codes.Add(objClass);
                                }
                            }

                            // Flagged items store the returned ID on the active venue and save the
                            // venue settings, instead of making a mapping link.
                            if ((bool)obj["SupplierItem"])
                            {
                                GarletorCache.ActiveVenue.PastelSupplierItemID = (long)objClass["ID"];
                                await saveVenueDetail();
                            }
                            else if ((bool)obj["SupplierDiscItem"])
                            {
                                GarletorCache.ActiveVenue.PastelSupDiscID = (long)objClass["ID"];
                                await saveVenueDetail();
                            }
                            else if ((bool)obj["SupplierDelItem"])
                            {
                                GarletorCache.ActiveVenue.PastelDeliveryID = (long)objClass["ID"];
                                await saveVenueDetail();
                            }
                            else
                            {
                                var tempStruct = initStruct();
                                tempStruct.UpdateFieldName = "Pastel_InternalID";

                                tempStruct.Pastel_InternalID = (long)objClass["ID"];
                                tempStruct.GLAccount = obj["Name"].ToString();

                                // For the returned object we need to get the
                                // product, category, and subcategory IDs so that the update works.
                                // Purchase fields are IDs in the posted object.
                                tempStruct.ProductID = obj["ProductID"] != null ? (int)obj["ProductID"] : -1;
                                tempStruct.CategoryID = obj["CategoryID"] != null ? (int)obj["CategoryID"] : -1;
                                tempStruct.SubCategoryID = obj["SubCategoryID"] != null ? (int)obj["SubCategoryID"] : -1;
                                tempStruct.LevyID = obj["LevyID"] != null ? (int)obj["LevyID"] : -1;

                                tempStruct.Purchase_ProductID = obj["Purchase_ProductID"] != null ? (int)obj["Purchase_ProductID"] : -1;
                                tempStruct.Purchase_CategoryID = obj["Purchase_CategoryID"] != null ? (int)obj["Purchase_CategoryID"] : -1;
                                tempStruct.Purchase_SubCategoryID = obj["Purchase_SubCategoryID"] != null ? (int)obj["Purchase_SubCategoryID"] : -1;

                                tempStruct.PosRevenueID = obj["PosRevenueID"] != null ? (int)obj["PosRevenueID"] : -1;

                                // The entry is recorded before addLink runs, so later rows with
                                // the same Name reuse this ID even if this link failed to save.
                                done.Add(tempStruct);

                                if (!await addLink(tempStruct))
                                {
                                    allSaved = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                // Exceptions, such as a response that isn't valid JSON or lacks an ID, are logged
                // and reported as failure.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUnidentifiedError, "", E, false, LordaliaLogCategory.UnHandledError);
                allSaved = false;
            }

            // On the posting path the list comes back empty, and the outcome is carried by the
            // flag and the message.
            return (allSaved, pObjList, pMessage);
        }

    }
}
