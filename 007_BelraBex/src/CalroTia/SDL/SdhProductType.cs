/*
 * Saves product types to the SdlProductTypes table and answers lookups against the product-type
 * lists held in SdlCache. Save builds one INSERT or UPDATE statement and runs it in a transaction.
 * For a new row it also adds a tree node, and for an inactive row it removes the type from all
 * rates. It then reloads SdlCache.ProductTypes through LoadAll, so every later lookup sees the
 * change. SaveWebProductType reads the cached copy before calling Save so that
 * doProductTypeActivityLogs can compare the old and new values. The getters scan the cached list
 * one row at a time, the IsType checks use SdlCache.ProductTypesDict, and all of them need the
 * cache loaded first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using BelraBex;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using Infrastructure.Common.Utilities;


namespace BelraBex
{
    /// <summary>
    /// Holds static methods only; all state lives in the database and in SdlCache, which Save,
    /// ChangeMainCategoryIsActive and LoadAll replace as a whole.
    /// </summary>
    public class SdhProductType
    {

        /// <summary>
        /// Takes the cached version before saving so it can log what changed afterwards. The
        /// snapshot is only a true "before" copy when the caller's model is a separate object from
        /// the cached one. For a new type (ID -1) GetProductType returns null, so nothing is
        /// logged. Logging runs only when Save reports that exactly one row was written.
        /// </summary>
        public static async Task<SdhProductTypeModel> SaveWebProductType(SdhProductTypeModel pModel,int pActiveUserID)
        {
            SdhProductTypeModel origProductType = GetProductType(pModel.ProductTypeID);
            // Save may assign a new ProductTypeID and always resets Saved, so the returned model
            // replaces the one passed in.
            pModel = await Save(pModel);
            if (pModel.Saved)
            {
                await doProductTypeActivityLogs(pModel, origProductType, pActiveUserID);    

                return pModel;
            }

            return pModel;
        }

        /// <summary>
        /// Writes activity entries only for an existing type, one found in the cache with a
        /// positive ID. A rename is logged under a category chosen from the original type's
        /// ProductTypeType. Activation and deactivation are always logged under
        /// ActivityCategory.RoomTypes, whatever the type is. The -1 passed to every AddActivity
        /// call is kept as it stands.
        /// </summary>
        static async Task doProductTypeActivityLogs(SdhProductTypeModel pModel, SdhProductTypeModel pOrigProductType, int pActiveUserID)
        { 
            // PRODUCT TYPE ACTIVITY LOGS
            if (pOrigProductType != null && pOrigProductType.ProductTypeID > 0)
            {
                // This is an ordinal, case-sensitive comparison, so renaming "Suite" to "suite" is
                // logged as a rename.
                if (pOrigProductType.Name != pModel.Name)
                {
                    // Both wordings are built up front and the switch picks one; conference types
                    // reuse the room-type wording under their own activity category.
                    string descStringCategory = "User changed category name from '" + pOrigProductType.Name + "' to '" + pModel.Name + "'";
                    string descStringRoomType = "User changed Room Type name from '" + pOrigProductType.Name + "' to '" + pModel.Name + "'";

                    // A ProductTypeType value outside these three cases matches no branch, so a
                    // rename of such a type writes no log.
                    switch (pOrigProductType.ProductTypeType)
                    {
                        case ProductTypeTypes.Accommodation:
                            await SdlActivityLog.AddActivity(descStringRoomType, ActivityCategory.RoomTypes
                                , -1, pActiveUserID);
                            break;
                        case ProductTypeTypes.NonAccommodation:
                            await SdlActivityLog.AddActivity(descStringCategory, ActivityCategory.ProductCategories
                                , -1, pActiveUserID);
                            break;
                        case ProductTypeTypes.Conference:
                            await SdlActivityLog.AddActivity(descStringRoomType, ActivityCategory.ConferenceRoomTypes
                                , -1, pActiveUserID);
                            break;
                    }

                }
                // Only a real change of the flag is logged. Activation quotes the new name and
                // deactivation quotes the original name, so a rename made in the same save shows
                // in each message the way the user last saw it.
                if (pModel.IsActive && !pOrigProductType.IsActive)
                {
                    await SdlActivityLog.AddActivity("User activated category '" + pModel.Name + "'", ActivityCategory.RoomTypes
                        , -1, pActiveUserID);
                }
                else if (pOrigProductType.IsActive && !pModel.IsActive)
                {
                    await SdlActivityLog.AddActivity("User deactivated category '" + pOrigProductType.Name + "'", ActivityCategory.RoomTypes
                        , -1, pActiveUserID);
                }
            }
        }
        /// <summary>
        /// Writes one row and returns the same model with Saved set. ProductTypeID -1 selects the
        /// INSERT path and any other value selects the UPDATE path. VenueID -1 returns at once with
        /// Saved false, before the database or the cache is touched. SalesDepartments and
        /// StorageAreas must be non-null lists, because foreach over null throws.
        /// </summary>
        public static async Task<SdhProductTypeModel> Save(SdhProductTypeModel pModel)
        {
            // Saved is cleared first so a caller never sees a true flag left over from an earlier
            // save of the same model.
            pModel.Saved = false;

            if (pModel.VenueID == -1)
            {
                pModel.Saved = false;
                return pModel;
            }

            // Joins the department IDs into a comma list, for example [3, 7, 12] gives "3,7,12,"
            // and then "3,7,12" after the trim. An empty list stays "", which LoadAll reads back
            // as an empty list.
            string salesDeps = "";
            foreach (int dep in pModel.SalesDepartments)
            {
                salesDeps += dep.ToString() + ",";
            }
            // The shortest non-empty result is two characters, such as "5,", so every non-empty
            // list has its trailing comma removed.
            if (salesDeps.Length > 1)
            {
                salesDeps = salesDeps.Substring(0, salesDeps.Length - 1);
            }

            // Storage area IDs use the same comma format as sales departments, and LoadAll splits
            // them back the same way.
            string storageAreas = "";
            foreach (int id in pModel.StorageAreas)
            {
                storageAreas += id.ToString() + ",";
            }
            if (storageAreas.Length > 1)
            {
                storageAreas = storageAreas.Substring(0, storageAreas.Length - 1);
            }

            bool isNew = false;
            string SQLstr;

            // An ID of -1 means the type has no row yet.
            if (pModel.ProductTypeID == -1)
            {
                // The ID comes from the named sequence before the INSERT runs, and it is written
                // onto the caller's model. If the insert then throws, the model keeps that ID, and
                // saving the same model again takes the UPDATE path.
                pModel.ProductTypeID = await SdlSequence.GetNextValue("SdlProductTypes");
                // Only the date part is sent later as @DateCreated, so the time of day is dropped
                // in the database.
                pModel.DateCreated = Methods.GetCurrentDate();
                isNew = true;

                // A new type with no positive ImageIndex is stored with index 2; existing types
                // keep whatever index they carry.
                if (pModel.ImageIndex <= 0)
                {
                    pModel.ImageIndex = 2;
                }

                string sID = DBUtils.SQLSetIdStr(pModel.ProductTypeID);
                string svID = DBUtils.SQLSetIdStr(pModel.VenueID);
                string tType = ((int)pModel.ProductTypeType).ToString();
                string s24Hrs = DatabaseHandler.SQLBoolean(pModel.Is24Hours);
                string sActive = DatabaseHandler.SQLBoolean(pModel.IsActive);
                string sIntBlocked = DatabaseHandler.SQLBoolean(pModel.IsInternetBlocked);
                // Text fields go through Tables.SQLString with the table and column name. The Name
                // call passes an extra false that the other calls do not.
                string sPrint = await Tables.SQLString("SdlProductTypes", "Printer", pModel.Printer);
                string sName = await Tables.SQLString("SdlProductTypes", "Name", pModel.Name, false);
                string sDesc = await Tables.SQLString("SdlProductTypes", "Description", pModel.Description);
                string sIntDesc = await Tables.SQLString("SdlProductTypes", "IntDesc", pModel.InternetDescription);
                string sImageIndex = pModel.ImageIndex.ToString();
                string sBlockPOS = DatabaseHandler.SQLBoolean(pModel.BlockPOS);
                // The GUID is written between single quotes in the statement text, here and in the
                // UPDATE.
                string sWebGUID = pModel.WebGUID.ToString();
                string sMaxPax = pModel.MaxPax.ToString();
                string sGrading = pModel.Grading.ToString();
                string sERes = await Tables.SQLString("SdlProductTypes", "eResRoomCode", pModel.eResRoomCode);
                string sIn1Room = await Tables.SQLString("SdlProductTypes", "In1RoomCode", pModel.In1RoomCode);
                string sUseCustom = DatabaseHandler.SQLBoolean(pModel.UseCustomReport);
                string sCustomReport = await Tables.SQLString("SdlProductTypes", "CustomReportPath", pModel.CustomReportPath);

                // Columns and values are matched by position, so any new column must be added at
                // the same place in both lists. DateCreated and DisplayDateTime are bound as
                // parameters, while OnlineOrderingDisplayIndex is concatenated as a bare integer.
                SQLstr = "INSERT INTO SdlProductTypes "
                            + " ( ProductTypeID,VenueID,ProductTypeType,Is24Hours,IsActive,IntBlocked,Printer,Name,Description,IntDesc,ImageIndex,BlockPOS,WebGUIDno,MaxPax,Grading,eResRoomCode,In1RoomCode,DateCreated,UseCustomReport,CustomReportPath"
                            + " ,Image1ID , Image2ID, Image3ID, Image4ID, VideoLink,AlwaysVisible,DisplayDateTime,SalesDepartments,StorageAreas,IsMiniBar,ChildPolicy ,PlateControl,OnlineOrderingDisplayIndex"
                            +",IsGhostRoom,IsConferenceRoom,IsReturnedCategory,RoomInfo) VALUES ("
                            + sID + "," + svID + "," + tType + "," + s24Hrs + "," + sActive + "," + sIntBlocked + "," + sPrint + "," + sName + "," + sDesc + "," + sIntDesc + "," + sImageIndex + "," + sBlockPOS + ",'" + sWebGUID + "'," + sMaxPax + "," + sGrading + "," + sERes + "," + sIn1Room + ",@DateCreated," + sUseCustom + "," + sCustomReport
                            + "," + DBUtils.SQLSetIdStr(pModel.Image1ID) + "," + DBUtils.SQLSetIdStr(pModel.Image2ID) + "," + DBUtils.SQLSetIdStr(pModel.Image3ID) + "," + DBUtils.SQLSetIdStr(pModel.Image4ID) + "," + DBUtils.SQLString(pModel.VideoLink) + "," + DatabaseHandler.SQLBoolean(pModel.AlwaysVisible) + ",@DisplayDateTime," + DBUtils.SQLString(salesDeps) + "," + DBUtils.SQLString(storageAreas) + "," + DatabaseHandler.SQLBoolean(pModel.IsMiniBar) + "," + DBUtils.SQLString(pModel.ChildPolicy) + "," + DatabaseHandler.SQLBoolean(pModel.PlateControl) + "," + pModel.OnlineOrderingDisplayIndex+ "," + DatabaseHandler.SQLBoolean(pModel.IsGhostRoom) + "," + DatabaseHandler.SQLBoolean(pModel.IsConferenceRoom) + "," + DatabaseHandler.SQLBoolean(pModel.IsReturnedCategory) + "," + DBUtils.SQLString(pModel.RoomInfo) +  ")";
            }
            else
            {
                // The UPDATE writes the same fields as the INSERT except ProductTypeID and
                // DateCreated, so the original creation date is kept. Unlike the INSERT, it also
                // trims VideoLink.
                string svID = DBUtils.SQLSetIdStr(pModel.VenueID);
                string tType = ((int)pModel.ProductTypeType).ToString();
                string s24Hrs = DatabaseHandler.SQLBoolean(pModel.Is24Hours);
                string sActive = DatabaseHandler.SQLBoolean(pModel.IsActive);
                string sIntBlocked = DatabaseHandler.SQLBoolean(pModel.IsInternetBlocked);
                string sPrint = await Tables.SQLString("SdlProductTypes", "Printer", pModel.Printer);
                string sName = await Tables.SQLString("SdlProductTypes", "Name", pModel.Name, false);
                string sDesc = await Tables.SQLString("SdlProductTypes", "Description", pModel.Description);
                string sIntDesc = await Tables.SQLString("SdlProductTypes", "IntDesc", pModel.InternetDescription);
                string sImageIndex = pModel.ImageIndex.ToString();
                string sBlockPOS = DatabaseHandler.SQLBoolean(pModel.BlockPOS);
                string sWebGUID = pModel.WebGUID.ToString();
                string sMaxPax = pModel.MaxPax.ToString();
                string sGrading = pModel.Grading.ToString();
                string sERes = await Tables.SQLString("SdlProductTypes", "eResRoomCode", pModel.eResRoomCode);
                string sIn1Room = await Tables.SQLString("SdlProductTypes", "In1RoomCode", pModel.In1RoomCode);
                string sUseCustom = DatabaseHandler.SQLBoolean(pModel.UseCustomReport);
                string sCustomReport = await Tables.SQLString("SdlProductTypes", "CustomReportPath", pModel.CustomReportPath);

                // The WHERE clause matches on ProductTypeID. If no row has that ID, no row is
                // changed and Saved ends up false.
                SQLstr = "UPDATE SdlProductTypes SET "
                            + " VenueID=" + svID
                            + ",ProductTypeType=" + tType
                            + ",Is24Hours=" + s24Hrs
                            + ",IsActive=" + sActive
                            + ",IntBlocked=" + sIntBlocked
                            + ",Printer=" + sPrint
                            + ",Name=" + sName
                            + ",Description=" + sDesc
                            + ",IntDesc=" + sIntDesc
                            + ",ImageIndex=" + sImageIndex
                            + ",BlockPOS=" + sBlockPOS
                            + ",WebGUIDno='" + sWebGUID + "'"
                            + ",MaxPax=" + sMaxPax
                            + ",Grading=" + sGrading
                            + ",eResRoomCode=" + sERes
                            + ",In1RoomCode=" + sIn1Room
                            + ",UseCustomReport=" + sUseCustom
                            + ",CustomReportPath=" + sCustomReport
                            + ",Image1ID=" + DBUtils.SQLSetIdStr(pModel.Image1ID)
                            + ",Image2ID=" + DBUtils.SQLSetIdStr(pModel.Image2ID)
                            + ",Image3ID=" + DBUtils.SQLSetIdStr(pModel.Image3ID)
                            + ",Image4ID=" + DBUtils.SQLSetIdStr(pModel.Image4ID)
                            + ",VideoLink=" + DBUtils.SQLString(pModel.VideoLink.ToString().Trim())
                            + ",AlwaysVisible=" + DatabaseHandler.SQLBoolean(pModel.AlwaysVisible)
                            + ",DisplayDateTime=@DisplayDateTime"
                            + ",SalesDepartments="+DBUtils.SQLString(salesDeps)
                            + ",StorageAreas=" + DBUtils.SQLString(storageAreas)
                            + ",IsMiniBar=" + DatabaseHandler.SQLBoolean(pModel.IsMiniBar)
                            + ",ChildPolicy=" + DBUtils.SQLString(pModel.ChildPolicy)
                            + ",PlateControl=" + DatabaseHandler.SQLBoolean(pModel.PlateControl)
                            + ",OnlineOrderingDisplayIndex=" + pModel.OnlineOrderingDisplayIndex 
                            + ",IsGhostRoom=" + DatabaseHandler.SQLBoolean(pModel.IsGhostRoom)
                            +",IsConferenceRoom="+DatabaseHandler.SQLBoolean(pModel.IsConferenceRoom)
                            +",IsReturnedCategory=" +DatabaseHandler.SQLBoolean(pModel.IsReturnedCategory)
                            + ",RoomInfo=" +DBUtils.SQLString(pModel.RoomInfo)
                            +" WHERE ProductTypeID="
                                + pModel.ProductTypeID;
            }

            using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // One transaction covers the row write, the new tree node and the rate removal, so
                // they commit or roll back together.
                DbTransaction dbTran = await DB.BeginTransaction();
                try 
                {
                    DB.CreateCommand(SQLstr, dbTran);
                    // Only the INSERT text contains @DateCreated, so the parameter is added only
                    // on that path. @DisplayDateTime appears in both statements.
                    if (isNew)
                    {
                        DB.AddParameter("@DateCreated", DbType.DateTime, pModel.DateCreated.Date, ParameterDirection.Input);
                    }
                    DB.AddParameter("@DisplayDateTime", DbType.DateTime, pModel.DisplayDateTime, ParameterDirection.Input);
                    // Saved is true only when exactly one row is affected; any other count leaves
                    // it false, and the follow-up steps are skipped.
                    pModel.Saved = (await DB.ExecuteNonQuery() == 1);

                    if (pModel.Saved)
                    {
                        if (isNew)
                        {
                            // A new type gets a tree node for its venue inside the same
                            // transaction by passing DB and dbTran through, so a failure there
                            // rolls back the insert as well.
                            await SdlTreeNode.appendNew(new SdlTreeNodeModel(pModel.VenueID), 0, pModel.VenueID, pModel.ProductTypeID, -1, -1, pModel.Name, pModel.Description, DB, dbTran);
                        }
                        //if deactivating then remove from all rates
                        if (!pModel.IsActive)
                        {
                            // This runs on every save of an inactive type, not only when the flag
                            // changes from active to inactive.
                            await SdhMonthRates.RemoveProductTypeFromAllRates(pModel.ProductTypeID, DB, dbTran);
                        }
                    }
                    // The commit also runs when Saved is false; in that case nothing else was
                    // written in the transaction.
                    dbTran.Commit();
                }
                catch (Exception Ex)
                {
                    // Rollback is attempted only while the transaction still has a connection. The
                    // error is then rethrown wrapped, with the ProductTypeID in the message and
                    // the original as the inner exception.
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }
                    throw new Exception("Could not save ProductTypeID=" + pModel.ProductTypeID, Ex);
                }
                finally
                {
                    dbTran?.Dispose();
                }
            }

            // The cache is reloaded after every save that reaches the database, including one that
            // changed no row. It is not reloaded after an exception or after the early VenueID -1
            // return.
            SdlCache.ProductTypes = await LoadAll();

            return pModel;
        }

        /// <summary>
        /// Returns the ID of the cached type whose Name matches exactly. Otherwise it creates a
        /// type with that name as both name and description, in the active venue, and gives it the
        /// default tax. It returns -1 when the cache is not loaded or when the save reports no row
        /// written.
        /// </summary>
        public static async Task<int> CreateProductTypeID(string pName)
        {
            int typeID = -1; // Category Not Found
            if (null == SdlCache.ProductTypes)
            {
                return typeID;
            }

            foreach (var pt in SdlCache.ProductTypes)
            {
                // The match is case-sensitive and covers every cached type, whatever its venue or
                // active state, so an inactive type with the same name is returned instead of
                // creating a new one.
                if (pt.Name == pName)
                {
                    return pt.ProductTypeID;
                }
            }

            // Only Name, Description and VenueID are set here; Save picks INSERT or UPDATE from
            // the ProductTypeID the new model starts with.
            SdhProductTypeModel productType = new SdhProductTypeModel()
            {
                Name = pName,
                Description = pName,
                VenueID = SdlCache.ActiveVenue.VenueID
            };
            productType = await SdhProductType.Save(productType);

            if (productType.Saved == true)
            {
                List<int> TaxIDs = new List<int>();
                // The default tax is attached only after a successful save, because PutTaxes needs
                // the new ProductTypeID.
                TaxIDs.Add(SdhTaxes.GetDefaultTaxID());
                await SdhTaxes.PutTaxes(productType.ProductTypeID, true, TaxIDs);
                typeID = productType.ProductTypeID;
            }

            return typeID;
        }

        /// <summary>
        /// Returns "" when the cache is missing, the ID is not positive or no cached type has that
        /// ID.
        /// </summary>
        public static string GetDescription(int prodTypeID)
        {
            if (null != SdlCache.ProductTypes && prodTypeID > 0)
            {
                foreach (var prodType in SdlCache.ProductTypes)
                {
                    if (prodTypeID == prodType.ProductTypeID)
                    {
                        return prodType.Description;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Falls back to 2, the same default LoadAll uses for a null MaxPax. There is no null check
        /// on the cache, so it must be loaded before this is called with a positive ID.
        /// </summary>
        public static int GetMaxPax(int prodTypeID)
        {
            if (prodTypeID > 0)
            {
                foreach (var prodType in SdlCache.ProductTypes)
                {
                    if (prodTypeID == prodType.ProductTypeID)
                    {
                        return prodType.MaxPax;
                    }
                }
            }

            return 2;
        }

        /// <summary>
        /// Produces one entry per cached type, across all venues and whether active or not; a
        /// missing cache gives an empty list.
        /// </summary>
        public static List<RoomTypeMaxPax> GetMaxPaxPerProductType()
        {
            List<RoomTypeMaxPax> maxPaxPerRoomeType = new List<RoomTypeMaxPax>();
            if (null != SdlCache.ProductTypes)
            {
                foreach (var prodType in SdlCache.ProductTypes)
                {
                    maxPaxPerRoomeType.Add(new RoomTypeMaxPax()
                    {
                         RoomTypeID = prodType.ProductTypeID,
                         MaxPax = prodType.MaxPax
                    });
                }
            }
            return maxPaxPerRoomeType;
        }

        /// <summary>
        /// Same lookup as GetDescription but returns the name; an unknown ID gives "".
        /// </summary>
        public static string GetName(int prodTypeID)
        {
            if (null != SdlCache.ProductTypes && prodTypeID > 0)
            {
                foreach (var prodType in SdlCache.ProductTypes)
                {
                    if (prodTypeID == prodType.ProductTypeID)
                    {
                        return prodType.Name;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Builds one line per distinct product type in order of first appearance, each as "count x
        /// name". For example, reservations whose products map to types A, B, A give "2 x A", a
        /// newline, then "1 x B". A type with no cached name still gets a line with an empty name.
        /// Each new type rescans the whole list, so the work grows with the square of the
        /// reservation count.
        /// </summary>
        public static string GetGroupProductTypes(List<SdhReservationModel> pResers)
        {
            int productTypeCount = 0;
            int productTypeID = -1;
            string prodTypeName = "";
            List<int> doneProductTypeIDs = new List<int>();

            if (pResers != null && pResers.Count > 0)
            {
                foreach (var res in pResers)
                {
                    productTypeID = SdhProduct.GetProductTypeID(res.ProductID);
                    if (!doneProductTypeIDs.Contains(productTypeID))
                    {
                        productTypeCount = 0;
                        doneProductTypeIDs.Add(productTypeID);
                        foreach (var reservation in pResers)
                        {
                            if (productTypeID == SdhProduct.GetProductTypeID(reservation.ProductID))
                            {
                                productTypeCount += 1;
                            }
                        }
                        // Every line is prefixed with "\n", which keeps the join simple; the
                        // leading one is stripped after the loop.
                        prodTypeName += "\n" + productTypeCount.ToString() + " x " + GetName(productTypeID);
                    }
                }
                // Only reached when at least one reservation was processed, so the string holds at
                // least the leading newline and Substring(1) cannot fail.
                prodTypeName = prodTypeName.Substring(1);
            }

            return prodTypeName;
        }
        /// <summary>
        /// Returns the cached printer for the type, or "" when the type is unknown or the ID is not
        /// positive.
        /// </summary>
        public static string GetPrinter(int prodTypeID)
        {
            if (null != SdlCache.ProductTypes && prodTypeID > 0)
            {
                foreach (var prodType in SdlCache.ProductTypes)
                {
                    if (prodTypeID == prodType.ProductTypeID)
                    {
                        return prodType.Printer;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the cached instance itself, not a copy, so changes made to it by a caller show
        /// in every later lookup until the next reload. An unknown or non-positive ID gives null.
        /// </summary>
        public static SdhProductTypeModel GetProductType(int prodTypeID)
        {
            if (null != SdlCache.ProductTypes && prodTypeID > 0)
            {
                foreach (var prodType in SdlCache.ProductTypes)
                {
                    if (prodTypeID == prodType.ProductTypeID)
                    {
                        return prodType;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Starts from SdlCache.DefaultReportsPath, switches to the type's CustomReportPath when
        /// UseCustomReport is set and the path is not empty, then always appends "Custom\". For
        /// example, a custom path "Reports\" gives "Reports\Custom\", and a product whose type
        /// cannot be resolved gives the default path plus "Custom\".
        /// </summary>
        public static string GetReportPath(int prodID)
        {
            int prodTypeID = SdhProduct.GetProductTypeID(prodID);
            string reportPath = SdlCache.DefaultReportsPath; // start with the default path

            if (null != SdlCache.ProductTypes && prodTypeID > 0) 
            {
                foreach (SdhProductTypeModel type in SdlCache.ProductTypes)
                {//find if prodtypeid uses custom report
                    if (prodTypeID == type.ProductTypeID)
                    {
                        if (type.UseCustomReport == true)
                        {
                            // if empty use default folder
                            reportPath = string.IsNullOrEmpty(type.CustomReportPath) ? SdlCache.DefaultReportsPath : type.CustomReportPath;
                        }
                        // Type IDs are matched one at a time, so the loop stops at the first match
                        // even when no custom report is used.
                        break;
                    }
                }
            }

            reportPath += "Custom\\";
            return reportPath;
        }

        /// <summary>
        /// Flips IsActive on one row, in SdlProductTypes when pIsCategory is true and in
        /// SdlSubCategories otherwise. It returns true only when exactly one row changed. Unlike
        /// Save, it writes no activity log and does not remove the type from rates.
        /// </summary>
        public static async Task<bool> ChangeMainCategoryIsActive(bool pIsCategory, int pCategoryID, bool pIsActive)
        {
            string SQLstr = "";
            bool saved = false;
            if (pIsCategory)
            {
                SQLstr = "UPDATE SdlProductTypes SET IsActive = " + DatabaseHandler.SQLBoolean(pIsActive) 
                    + " WHERE ProductTypeID = " + pCategoryID;
            }
            else
            {
                SQLstr = "UPDATE SdlSubCategories SET IsActive = "+ DatabaseHandler.SQLBoolean(pIsActive) 
                    + " WHERE SubCategoryID = " + pCategoryID;
            }
            try
            {
                // This runs without a transaction: the single UPDATE either applies or throws.
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    int RowsChanged = await DB.ExecuteNonQuery();
                    saved = (RowsChanged == 1);
                }
                // Both caches are reloaded whichever table was changed, and also when no row
                // matched.
                SdlCache.ProductTypes = await LoadAll();
                SdlCache.SubCategories = await SubCategory.LoadAll();
                
            }
            catch (Exception Ex)
            {
                // Any failure, including one during the cache reload, is rethrown with the
                // direction and ID in the message and the original as the inner exception.
                throw new Exception("Could not" + (pIsActive ? " reactivate category " : " deactivate category ") + pCategoryID, Ex);
            }
            return saved;
        }

        /// <summary>
        /// Reads every product type of every venue into new model objects, ordered by venue, ID and
        /// name, with a NOLOCK read. Each GetX call uses the column's position in the SELECT list,
        /// so columns must only be added at the end or all later ordinals renumbered. ChildPolicy
        /// is written by Save but is not selected here, so cached models do not carry the stored
        /// value.
        /// </summary>
        public static async Task<List<SdhProductTypeModel>> LoadAll()
        {
            List<SdhProductTypeModel> ProductTypeList = new List<SdhProductTypeModel>();

            string SQLstr;
            using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                try
                {
                    SQLstr = "SELECT " 
                        + " ProductTypeID,VenueID,Is24Hours,IsActive,ProductTypeType,Printer,Name,Description,ImageIndex,DateCreated,IntBlocked,IntDesc,BlockPOS,WebGUIDno,MaxPax,Grading,eResRoomCode,In1RoomCode,UseCustomReport,CustomReportPath,Image1ID,Image2ID,Image3ID,Image4ID,VideoLink,AlwaysVisible,DisplayDateTime,SalesDepartments,StorageAreas,IsMiniBar,PlateControl,OnlineOrderingDisplayIndex" 
                        + ",IsGhostRoom,IsConferenceRoom,IsReturnedCategory,RoomInfo" 
                        + " FROM " 
                        + " SdlProductTypes WITH (NOLOCK)" 
                        + " ORDER BY " 
                        + " VenueID,ProductTypeID,Name";

                    DB.CreateCommand(SQLstr);
                    // The current date is read once, so every row with a null DisplayDateTime gets
                    // the same 06:00 of today.
                    DateTime currentDateTime = Methods.GetCurrentDate();
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdhProductTypeModel pt = new SdhProductTypeModel();

                            pt.ProductTypeID = SQLdta.GetInt32(0);
                            pt.VenueID = await DB.SQLGetId(SQLdta, 1);
                            pt.Is24Hours = SQLdta.GetBoolean(2);
                            pt.IsActive = SQLdta.GetBoolean(3);
                            // ProductTypeType is stored as a byte and cast straight to the enum,
                            // so any stored number becomes an enum value even without a matching
                            // name.
                            byte b = SQLdta.GetByte(4);
                            pt.ProductTypeType = (ProductTypeTypes)(b);
                            pt.Printer = await SQLdta.IsDBNullAsync(5) ? "" : SQLdta.GetString(5).Trim();
                            // Name is read without a null check, unlike most text columns, so a
                            // null Name makes the load throw.
                            pt.Name = SQLdta.GetString(6).Trim();
                            pt.Description = await SQLdta.IsDBNullAsync(7) ? "" : SQLdta.GetString(7).Trim();
                            pt.ImageIndex = SQLdta.GetInt32(8);
                            pt.DateCreated = SQLdta.GetDateTime(9);
                            pt.IsInternetBlocked = SQLdta.GetBoolean(10);
                            pt.InternetDescription = await SQLdta.IsDBNullAsync(11) ? "" : SQLdta.GetString(11).Trim();
                            pt.BlockPOS = SQLdta.GetBoolean(12);
                            pt.WebGUID = await SQLdta.IsDBNullAsync(13) ? Guid.Empty : SQLdta.GetGuid(13);
                            // MaxPax and Grading are read as Int16; a null gives 2 and 0.
                            pt.MaxPax = await SQLdta.IsDBNullAsync(14) ? 2 : SQLdta.GetInt16(14);
                            pt.Grading = await SQLdta.IsDBNullAsync(15) ? 0 : SQLdta.GetInt16(15);
                            pt.eResRoomCode = await SQLdta.IsDBNullAsync(16) ? "" : SQLdta.GetString(16).Trim();
                            pt.In1RoomCode = await SQLdta.IsDBNullAsync(17) ? "" : SQLdta.GetString(17).Trim();
                            pt.UseCustomReport = SQLdta.GetBoolean(18);
                            pt.CustomReportPath = await SQLdta.IsDBNullAsync(19) ? "" : SQLdta.GetString(19).Trim();
                            pt.Image1ID = await DB.SQLGetId(SQLdta, 20);
                            pt.Image2ID = await DB.SQLGetId(SQLdta, 21);
                            pt.Image3ID = await DB.SQLGetId(SQLdta, 22);
                            pt.Image4ID = await DB.SQLGetId(SQLdta, 23);
                            pt.VideoLink = await SQLdta.IsDBNullAsync(24) ? "" : SQLdta.GetString(24);
                            pt.AlwaysVisible = (await SQLdta.IsDBNullAsync(25)) ? false : SQLdta.GetBoolean(25);
                            pt.DisplayDateTime = (await SQLdta.IsDBNullAsync(26)) ? new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, 6, 0, 0) : SQLdta.GetDateTime(26);
                            // Splits "3,7,12" into 3, 7 and 12. Empty pieces are skipped, so ""
                            // and a trailing comma give no entries. A piece that is not a number
                            // makes Convert.ToInt32 throw, which fails the whole load.
                            string[] salesDeps = (await DB.SQLGetString(SQLdta, 27)).Split(',');
                            List<int> salesDepartments = new List<int>();
                            if (salesDeps != null)
                            {
                                foreach (string dep in salesDeps)
                                {
                                    if (!string.IsNullOrEmpty(dep))
                                    {
                                        salesDepartments.Add(Convert.ToInt32(dep));
                                    }
                                }
                            }
                            pt.SalesDepartments = salesDepartments;
                            string[] storageAreaIDs = (await DB.SQLGetString(SQLdta, 28)).Split(',');
                            List<int> storageAreas = new List<int>();
                            if (storageAreaIDs != null)
                            {
                                foreach (string id in storageAreaIDs)
                                {
                                    if (!string.IsNullOrEmpty(id))
                                    {
                                        storageAreas.Add(Convert.ToInt32(id));
                                    }
                                }
                            }
                            pt.StorageAreas = storageAreas;
                            pt.IsMiniBar = (await SQLdta.IsDBNullAsync(29)) ? false : SQLdta.GetBoolean(29);
                            pt.PlateControl = (await SQLdta.IsDBNullAsync(30)) ? false : SQLdta.GetBoolean(30);
                            // OnlineOrderingDisplayIndex is read without a null check, so the
                            // column must hold a value on every row.
                            pt.OnlineOrderingDisplayIndex = SQLdta.GetInt32(31);
                            pt.IsGhostRoom = (await SQLdta.IsDBNullAsync(32)) ? false : SQLdta.GetBoolean(32);
                            pt.IsConferenceRoom = (await SQLdta.IsDBNullAsync(33)) ? false : SQLdta.GetBoolean(33);
                            pt.IsReturnedCategory = (await SQLdta.IsDBNullAsync(34)) ? false : SQLdta.GetBoolean(34);
                            pt.RoomInfo = (await SQLdta.IsDBNullAsync(35)) ? "" : SQLdta.GetString(35).Trim();
                            ProductTypeList.Add(pt);
                        }
                    
                    }
                   
                }
                catch (Exception Ex)
                {
                    // Any read or conversion error aborts the whole load, and the cache keeps its
                    // previous list because the assignment in the caller never happens.
                    throw new Exception("Could not load all the Product Types", Ex);
                }
            }

            return ProductTypeList;
        }

        /// <summary>
        /// Lists active types for selection. With pAccomOnly it keeps accommodation types that are
        /// not conference types; without it, it keeps any type that is accommodation or conference.
        /// A positive pLinkedRateID narrows the result to that rate's ProductTypeIDs, and an empty
        /// ID list there means no narrowing. The rate must exist in SdlCache.RateNames, or the
        /// property access on the FirstOrDefault result throws.
        /// </summary>
        public static List<ProductTypeInfo> GetProductTypesInfo(bool pAccomOnly, int pLinkedRateID)
        {
            List<ProductTypeInfo> productTypeInfo = new List<ProductTypeInfo>();
            List<int> relevantProdTypes = new List<int>();
            if (pLinkedRateID > 0)
            {
                relevantProdTypes = SdlCache.RateNames.FirstOrDefault(rn => rn.RateNameID == pLinkedRateID).ProductTypeIDs;
            }
            
            foreach(var productType in SdlCache.ProductTypes)
            {
                if (productType.IsActive)
                {
                    if (pAccomOnly ? productType.IsAccommodation && !productType.IsConference : productType.IsAccommodation || productType.IsConference)
                    {
                        if (relevantProdTypes.Count == 0 || relevantProdTypes.Contains(productType.ProductTypeID))
                        {
                            productTypeInfo.Add(new ProductTypeInfo()
                            {
                                ProductTypeID = productType.ProductTypeID,
                                Name = productType.Name,
                                Description = productType.Description,
                                IsConference = productType.IsConference
                            });
                        }
                    } 
                }
            }

            return productTypeInfo;
        }
        /// <summary>
        /// Returns the cached instances themselves in a new list. pAccomOnly here tests
        /// ProductTypeType == Accommodation, not the IsAccommodation and IsConference properties
        /// used by GetProductTypesInfo, and inactive types are kept unless pExcludeInActive is set.
        /// </summary>
        public static List<SdhProductTypeModel> GetProductTypes(bool pAccomOnly = false, bool pExcludeInActive = false)
        {
            List<SdhProductTypeModel> productTypes = new List<SdhProductTypeModel>();
            foreach (var productType in SdlCache.ProductTypes)
            {
                if (pAccomOnly ? (productType.ProductTypeType == ProductTypeTypes.Accommodation) : true)
                {
                    if (pExcludeInActive ? productType.IsActive : true)
                    {
                        productTypes.Add(productType);
                    }
                }
            }
                return productTypes;
        }
        /// <summary>
        /// Builds measurement options from the cached volumes or weights, skipping inactive
        /// entries. With pIsBulk it returns at most one item, the first active entry named exactly
        /// "Unspecified", and the break leaves the foreach as soon as it is added. Without pIsBulk
        /// it returns every active entry except "Unspecified". Any other MeasurementTypes value
        /// gives an empty list.
        /// </summary>
        public static List<Measurements> LoadMeasurements(MeasurementTypes pMeasurementType, bool pIsBulk)
        {
            List<Measurements> measurements = new List<Measurements>();
            switch (pMeasurementType)
            {
                case MeasurementTypes.Volume:
                    foreach (var volume in SdlCache.ProductVolumes)
                    {
                        Measurements measurement = new Measurements();
                        if (volume.IsActive)
                        {
                            if (pIsBulk)
                            {
                                if (volume.Name == "Unspecified")
                                {
                                    measurement.Name = volume.Name;
                                    measurement.ID = volume.VolumeID;
                                    measurement.IsActive = volume.IsActive;
                                    measurement.Amount = volume.AmountInML;
                                    measurements.Add(measurement);
                                    // This break leaves the foreach, not the switch; the switch's
                                    // own break follows the loop.
                                    break;
                                }
                                else
                                {
                                    continue;
                                }           
                            }
                            if (volume.Name != "Unspecified")
                            {
                                measurement.Name = volume.Name;
                                measurement.ID = volume.VolumeID;
                                measurement.IsActive = volume.IsActive;
                                measurement.Amount = volume.AmountInML;
                                measurements.Add(measurement);
                            }
                        }
                    }
                    break;
                // The weight branch mirrors the volume branch, reading WeightID and AmountInMG
                // instead.
                case MeasurementTypes.Weight:
                    foreach (var weight in SdlCache.ProductWeights)
                    {
                        Measurements measurement = new Measurements();
                        if (weight.IsActive)
                        {
                            if (pIsBulk)
                            {
                                if(weight.Name == "Unspecified")
                                {
                                    measurement.Name = weight.Name;
                                    measurement.ID = weight.WeightID;
                                    measurement.IsActive = weight.IsActive;
                                    measurement.Amount = weight.AmountInMG;
                                    measurements.Add(measurement);
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            if(weight.Name != "Unspecified")
                            {
                                measurement.Name = weight.Name;
                                measurement.ID = weight.WeightID;
                                measurement.IsActive = weight.IsActive;
                                measurement.Amount = weight.AmountInMG;
                                measurements.Add(measurement);
                            }
                        }
                    }
                    break;
            }

            return measurements;
        }
        /// <summary>
        /// Fills five combo lists, each starting with a "&lt; None &gt;" entry with IDs of -1.
        /// Every active subcategory goes into the first list whose ID matches its ProductTypeID,
        /// checked in the order main, 2, 3, 4, 5. For example, if pCategoryID2 equals
        /// pProductTypeID, the matching subcategories appear only in the main list and subCats2
        /// holds just "&lt; None &gt;".
        /// </summary>
        public static ProductCategories GetAllMainAndSubCategories(int pProductTypeID, int pCategoryID2
            , int pCategoryID3, int pCategoryID4, int pCategoryID5)
        {
            ProductCategories pCategories = new ProductCategories();
            List<CategoriesComboStructs> mainCats = new List<CategoriesComboStructs>();
            List<CategoriesComboStructs> subCats2 = new List<CategoriesComboStructs>();
            List<CategoriesComboStructs> subCats3 = new List<CategoriesComboStructs>();
            List<CategoriesComboStructs> subCats4 = new List<CategoriesComboStructs>();
            List<CategoriesComboStructs> subCats5 = new List<CategoriesComboStructs>();
            CategoriesComboStructs productType = new CategoriesComboStructs();
            productType.Text = "< None >";
            productType.CategoryID = -1;
            productType.ProductTypeID = -1;
            productType.IsActive = true;
            mainCats.Add(productType);
            subCats2.Add(productType);
            subCats3.Add(productType);
            subCats4.Add(productType);
            subCats5.Add(productType);
            // A fresh struct is created on each pass so each list entry has its own values;
            // inactive subcategories are skipped entirely.
            foreach (var subCat in SdlCache.SubCategories)
            {
                productType = new CategoriesComboStructs();
                if (subCat.IsActive)
                {
                    if (subCat.ProductTypeID == pProductTypeID)
                    {
                        productType.CategoryID = subCat.SubCategoryID;
                        productType.ProductTypeID = subCat.ProductTypeID;
                        productType.Text = subCat.Name;
                        productType.IsActive = subCat.IsActive;
                        mainCats.Add(productType);
                    }
                    else if (subCat.ProductTypeID == pCategoryID2)
                    {
                        productType.CategoryID = subCat.SubCategoryID;
                        productType.ProductTypeID = subCat.ProductTypeID;
                        productType.Text = subCat.Name;
                        productType.IsActive = subCat.IsActive;
                        subCats2.Add(productType);
                    }
                    else if (subCat.ProductTypeID == pCategoryID3)
                    {
                        productType.CategoryID = subCat.SubCategoryID;
                        productType.ProductTypeID = subCat.ProductTypeID;
                        productType.Text = subCat.Name;
                        productType.IsActive = subCat.IsActive;
                        subCats3.Add(productType);
                    }
                    else if (subCat.ProductTypeID == pCategoryID4)
                    {
                        productType.CategoryID = subCat.SubCategoryID;
                        productType.ProductTypeID = subCat.ProductTypeID;
                        productType.Text = subCat.Name;
                        productType.IsActive = subCat.IsActive;
                        subCats4.Add(productType);
                    }
                    else if (subCat.ProductTypeID == pCategoryID5)
                    {
                        productType.CategoryID = subCat.SubCategoryID;
                        productType.ProductTypeID = subCat.ProductTypeID;
                        productType.Text = subCat.Name;
                        productType.IsActive = subCat.IsActive;
                        subCats5.Add(productType);
                    }
                }
            }
            pCategories.MainCategory = mainCats;
            pCategories.SubCategories2 = subCats2;
            pCategories.SubCategories3 = subCats3;
            pCategories.SubCategories4 = subCats4;
            pCategories.SubCategories5 = subCats5;
            return pCategories;
        }

        /// <summary>
        /// Returns non-accommodation types with IDs of 1000 or more, sorted by name.
        /// pIncludeInActive drops only the active check, not the type and ID filters. A positive
        /// pForStorageAreaID further keeps only categories that SdhTerminal links to that storage
        /// area.
        /// </summary>
        public static List<ComboStruct> GetCategories(int pForStorageAreaID, bool pIncludeInActive = false)
        {
            List<ComboStruct> prodType = new List<ComboStruct>();
            ComboStruct newProdType = new ComboStruct();
            foreach (var category in SdlCache.ProductTypes)
            {
                if (pIncludeInActive)
                {
                    if (category.ProductTypeType != ProductTypeTypes.NonAccommodation)
                    {
                        continue;
                    }
                    if (category.ProductTypeID < 1000)
                    {
                        continue;
                    }
                }
                else
                {
                    if (!category.IsActive || (category.ProductTypeType != ProductTypeTypes.NonAccommodation || category.ProductTypeID < 1000))
                    {
                        continue;
                    }
                }
                if (pForStorageAreaID > 0)
                {
                    if (!SdhTerminal.IsCategoryAndStorageLinkedToTerminal(category.ProductTypeID, pForStorageAreaID))
                    {
                        continue;
                    }
                }
                newProdType = new ComboStruct()
                {
                    Text = category.Name,
                    ID = category.ProductTypeID,
                    IsActive = category.IsActive
                };
                prodType.Add(newProdType);
            }
            // Sorting happens after filtering, so the storage-area check runs in cache order.
            prodType = prodType.OrderBy(i => i.Text).ToList();


            return prodType;
        }

        /// <summary>
        /// Walks active subcategories whose parent type is non-accommodation. With pLoadAll every
        /// such subcategory is returned. Otherwise a non-positive pCategoryID ends the loop at
        /// once, giving an empty list, and a positive one keeps only that parent's subcategories.
        /// </summary>
        public static List<ComboStruct> GetSubCategories(int pCategoryID, bool pLoadAll)
        {
            List<ComboStruct> cmbStructs = new List<ComboStruct>();
            ComboStruct newCmbStruct = new ComboStruct();

            foreach (var cat in SdlCache.SubCategories.Where(a=>a.IsActive && SdhProduct.GetProductTypesType(a.ProductTypeID) == ProductTypeTypes.NonAccommodation))
            {
                if (!pLoadAll)
                {
                    if (pCategoryID <= 0)
                    {
                        break;
                    }
                    if (pCategoryID != cat.ProductTypeID)
                    {
                        continue;
                    }
                }
                
                newCmbStruct = new ComboStruct()
                {
                    Text = cat.Name,
                    ID = cat.SubCategoryID
                };
                cmbStructs.Add(newCmbStruct);
            }

            return cmbStructs;
        }

        /// <summary>
        /// Unlike GetSubCategories, this reads SdlSalesSubCategories from the database, not the
        /// cache. A non-positive pCategoryID applies no category filter, and pLoadAll also keeps
        /// inactive rows.
        /// </summary>
        public static async Task<List<ComboStruct>> GetSalesSubCategories(int pCategoryID, bool pLoadAll)
        {
            var idStrs = new List<ComboStruct>();
            // The always-true IS NOT NULL condition gives the query a WHERE clause, so each
            // optional filter can be appended as " AND ...".
            string SQLStr = "SELECT  SalesSubCategoryID, Name, IsActive " 
                + " FROM SdlSalesSubCategories WITH (NOLOCK) " 
                + " WHERE SalesSubCategoryID IS NOT NULL ";
            
            if (pCategoryID > 0)
            {
                SQLStr += " AND  SalesProductTypeID =" + pCategoryID;
            }
            if (!pLoadAll)
            {
                SQLStr += " AND IsActive = " + DatabaseHandler.SQLBoolean(true);
            }

            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLStr);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {                    
                    while (await SQLdta.ReadAsync())
                    {
                        ComboStruct cs = new ComboStruct();

                        int n1 = await DB.SQLGetId(SQLdta, 0);
                        cs.ID = n1;
                        string s1 = await DB.SQLGetString(SQLdta, 1);
                        cs.Text = s1;
                        bool b1 = await DB.SQLGetBoolean(SQLdta, 2);
                        cs.IsActive = b1;
                        idStrs.Add(cs);
                    }
                }
            }

            return idStrs;
        }


        /// <summary>
        /// Same result as GetDescription but without the cache null check or the positive-ID guard,
        /// so it needs a loaded cache for any ID.
        /// </summary>
        public static string GetProductTypeDescription(int prodTypeID)
        {
            foreach (var prodType in SdlCache.ProductTypes)
            {
                if (prodTypeID == prodType.ProductTypeID)
                {
                    return prodType.Description;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns true when at least one active sales subcategory points at the given sales
        /// category. The query always yields one row of 1 or 0, read through SQLGetId; the final
        /// false covers a missing row.
        /// </summary>
        public static async Task<bool> DoesSalesCategoryHaveSubCategoriesLinked(int pSalesCategoryID)
        {
            using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT CASE WHEN EXISTS (SELECT 1 "
                    + "FROM SdlSalesSubCategories WITH (NOLOCK) WHERE SalesProductTypeID =  " + pSalesCategoryID
                    + " AND IsActive = " + DatabaseHandler.SQLBoolean(true) + ") THEN 1 ELSE 0 END AS Result;");
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return await DB.SQLGetId(SQLdta, 0) == 1;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A positive prodID wins and resolves the name through the product's type. prodTypeID is
        /// used only when prodID is not positive. If the product is found but its type is not
        /// cached, the break ends the search and "" is returned; "" is also returned when neither
        /// ID is positive.
        /// </summary>
        private static string GetProductTypeName(int prodID, int prodTypeID)
        {
            if (prodID > 0)
            {
                foreach (var prod in SdlCache.Products)
                {
                    if (prod.ProductID == prodID)
                    {
                        foreach (var prodType in SdlCache.ProductTypes)
                        {
                            if (prodType.ProductTypeID == prod.ProductTypeID)
                            {
                                return prodType.Name;
                            }
                        }

                        break;
                    }
                }
            }
            else if (prodTypeID > 0)
            {
                foreach (var prodType in SdlCache.ProductTypes)
                {
                    if (prodType.ProductTypeID == prodTypeID)
                    {
                        return prodType.Name;
                    }
                }
            }

            return "";
        }
        /// <summary>
        /// Passes -1 as the product ID so the type-ID branch is taken.
        /// </summary>
        public static string GetProductTypeNameFromProductTypeID(int prodTypeID)
        {
            return GetProductTypeName(-1, prodTypeID);
        }

        /// <summary>
        /// Passes -1 as the type ID; only the product ID is used.
        /// </summary>
        public static string GetProductTypeNameFromProductID(int prodID)
        {
            return GetProductTypeName(prodID, -1);
        }


        /// <summary>
        /// Uses the dictionary cache rather than scanning the list; an ID that is not a key gives
        /// false.
        /// </summary>
        public static bool IsTypeConference(int pProductTypeID)
        {
            SdhProductTypeModel type;
            bool found = SdlCache.ProductTypesDict.TryGetValue(pProductTypeID, out type);

            if (found)
            {
                return type.ProductTypeType == ProductTypeTypes.Conference;
            }

            return false;
        }

        /// <summary>
        /// Non-positive IDs return false before the dictionary is touched.
        /// </summary>
        public static bool IsTypeAccommodation(int prodTypeID)
        {
            SdhProductTypeModel foundProdType;
            if (prodTypeID <= 0)
            {
                return false;
            }
            bool found = SdlCache.ProductTypesDict.TryGetValue(prodTypeID, out foundProdType);

            if (found)
            {
                return foundProdType.ProductTypeType == ProductTypeTypes.Accommodation;
            }

            return false;
        }

        /// <summary>
        /// Same guard and lookup as IsTypeAccommodation, testing for NonAccommodation instead.
        /// </summary>
        public static bool IsTypeNonAccommodation(int pProductTypeID)
        {
            SdhProductTypeModel foundProdType;
            if (pProductTypeID <= 0)
            {
                return false;
            }
            var found = SdlCache.ProductTypesDict.TryGetValue(pProductTypeID, out foundProdType);

            if (found)
            {
                return foundProdType.ProductTypeType == ProductTypeTypes.NonAccommodation;
            }

            return false;
        }

        /// <summary>
        /// Unknown IDs give false; there is no separate guard for non-positive IDs here.
        /// </summary>
        public static bool IsTypeGhostRoom(int pProductTypeID)
        {
            SdhProductTypeModel foundProdType;
            var found = SdlCache.ProductTypesDict.TryGetValue(pProductTypeID, out foundProdType);

            if (found)
            {
                return foundProdType.IsGhostRoom;
            }
            return false;
        }

        /// <summary>
        /// Returns the cached Is24Hours flag, or false when the ID is not a key in the dictionary.
        /// </summary>
        public static bool IsType24Hours(int pProductTypeID)
        {
            SdhProductTypeModel foundProdType;
            var found = SdlCache.ProductTypesDict.TryGetValue(pProductTypeID, out foundProdType);

            if (found)
            {
                return foundProdType.Is24Hours;
            }
            return false;
        }
        /// <summary>
        /// Searches SdlCache.SalesProductTypes, a separate list from the product types, and returns
        /// "" for a non-positive or unknown ID.
        /// </summary>
        public static string GetSalesProductTypeDescription(int salesProdTypeID)
        {
            if (salesProdTypeID > 0)
            {
                foreach (var prodType in SdlCache.SalesProductTypes)
                {
                    if (salesProdTypeID == prodType.SalesProductTypeID)
                    {
                        return prodType.Description;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the cached sales product type instance, or null when the ID is not positive or
        /// not found.
        /// </summary>
        public static SalesProductTypeModel GetSalesProductType(int pTypeID)
        {
            if (pTypeID > 0)
            {
                foreach (var prodType in SdlCache.SalesProductTypes)
                {
                    if (pTypeID == prodType.SalesProductTypeID)
                    {
                        return prodType;
                    }
                }
            }

            return null;
        }
    }
}
