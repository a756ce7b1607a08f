/*
 * Saves one product model to the SdlProducts table and then brings the rest of the program into
 * line with it. Save normalises a few model fields and flattens the two ID lists into
 * comma-separated text. It builds either an INSERT or an UPDATE string, runs it inside a
 * transaction that it creates or borrows, and on a one-row result runs the follow-up steps on that
 * same connection and transaction. Afterwards it reloads the shared SdlCache product list and runs
 * accounting mapping with both the saved model and a snapshot of the old one.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Threading.Tasks;

using Infrastructure.Common.Models;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Infrastructure.Common.Utilities;
using DatabaseHandlers.Extensions;

namespace BelraBex
{
  public partial class SdhProduct
  {
    /// <summary>
    /// Returns the same pModel instance it was given, changed in place: Saved, and for inserts
    /// ProductID, DateCreated and QuickCharge. DB and pDBTran are optional. Whatever this method
    /// opens itself it also commits or rolls back and then disposes. Whatever the caller passes in
    /// is left for the caller to finish.
    /// </summary>
    public static async Task<SdhProductModel> Save(SdhProductModel pModel, IDatabase DB = null, DbTransaction pDBTran = null)
    {
      // Saved starts false so that every early return or failed write reports not saved. It
      // becomes true only at the row-count check further down.
      pModel.Saved = false;
      bool isNew = false;
      // Without a positive ProductTypeID nothing is written, the cache is not reloaded and the
      // model comes back with Saved false.
      if(pModel.ProductTypeID <= 0) return pModel;
      // Any scale product ID below the cached default is replaced by -1 before it is written to
      // Scale_ProductID.
      if(pModel.ScaleProductID < SdlCache.DefaultScaleProductID) pModel.ScaleProductID = -1;
      // Builds the StorageAreas column value. For example, areas [3,7,12] give "3,7,12," and then
      // "3,7,12" once the trailing comma is cut off. A null or empty list leaves "".
      string storageAreas = "";
      if(pModel.StorageAreas != null)
        foreach(int storeID in pModel.StorageAreas) storageAreas += $"{storeID},";
      // Trimming only happens when something was appended. Every ID adds at least two characters,
      // such as "5,", so the length is greater than 1 exactly when the list was non-empty.
      if(storageAreas.Length > 1) storageAreas = storageAreas.Substring(0, storageAreas.Length - 1);
      // SellingOptions is flattened the same way as StorageAreas, into comma-separated text with
      // no trailing comma.
      string sellingOptions = "";
      if(pModel.SellingOptions != null)
        foreach(int selID in pModel.SellingOptions) sellingOptions += $"{selID},";
      if(sellingOptions.Length > 1) sellingOptions = sellingOptions.Substring(0, sellingOptions.Length - 1);

      // These two flags record ownership. When no DB was passed, this method creates the handler
      // and disposes it in finally.
      bool disposeDB = DB == null;
      // A caller can pass a DB without a transaction. In that case a transaction is begun on the
      // caller's DB and committed here, but the DB itself is not disposed.
      bool disposeDBTran = pDBTran == null;
      string SQLstr;
      // Only a ProductID of exactly -1 means insert. Any other value, including 0 or other
      // negatives, takes the UPDATE path and is matched by ProductID.
      if(pModel.ProductID == -1)
      { // insert new
        // The new ID is taken from SdlSequence before any database handler or transaction exists
        // here, and no DB or transaction is passed to it.
        pModel.ProductID = await SdlSequence.GetNextValue("SdlProducts");
        // Only the date part of this value is bound later, when the @DateCreated parameter is
        // added.
        pModel.DateCreated = Methods.GetCurrentDate();
        // Every inserted product is written with QuickCharge true, whatever the caller set.
        // Updates write the model's value as it stands.
        pModel.QuickCharge = true;
        isNew = true;

        // The column list and the VALUES list must stay in the same order and have the same count.
        // The optional CostPriceDate column is added under the same condition in both lists and
        // again when its parameter is bound, so all three places have to change together.
        // DateCreated, CostPrice and CostPriceDate go in as parameters, and all other values are
        // inlined as text.
        SQLstr = "INSERT INTO SdlProducts (ProductID,ProductTypeID,VenueID,Name,IsActive,IsTaxable,IsHidden,IsDummy,IntBlocked,Description,Postings,DispSequence,"
                                        + "ColForeR,ColForeG,ColForeB,ColBackR,ColBackG,ColBackB,ImageIndex,ProductStatusID,DateCreated,CostPerc,IsCustomRatePackage,"
                                        + "Image1ID,Image2ID,Image3ID,Image4ID,ExcludeFromSurveys,SubCategoryID,StockItem,PackageName,NumUnitsInPackage,"
                                        + "TransferPackageOnly,ProfitMargin,ReOrderLevel,PackagesOnHand,NeverSold,ReOrderResponsible_UserID1,ReOrderResponsible_UserID2,"
                                        + "StorageAreas,SellingOptions,IsRecipe,CanBeSoldSmallerUnits,NeverSoldSmallerUnits,OnlySoldSmallerUnits,SmallUnitProductID,"
                                        + "MasterProductID,Responsible_UserID,MeasurementTypeID,SalesQuantity,IsSmallProduct,NeverIssued,OwnWebsiteProduct,"
                                        + "SubCategoryID2,SubCategoryID3,SubCategoryID4,SubCategoryID5,CategoryID2,CategoryID3,CategoryID4,CategoryID5,"
                                        + "MiniBarCategoryID,MiniBarStorageAreaID,Price,CanBePurchased,IsBulkProduct,MeasurementID,MealCategoryID,BarCode,CostPrice"
                                        + (pModel.CostPriceDate > SqlDateTime.MinValue.Value ? ",CostPriceDate" : "")
                                        + ",MaySwopInPos,StartTime,EndTime,BookingIntervalID,Scale_ProductID,Scale_Price,ScaleFont1,ScaleFont2"
                                        + ",CanBeSoldAsDouble,IsPortioned,Portions,CanBeSoldAsPortion,NeverSoldAsPortion,OnlySoldAsPortion,PortionedProductID"
                                        + ",PermitWithinRecipe,SoldViaScale,LocationID,OnlineOrdering,RRP,MaySwopForActivity,ESDGoodsCode,ESDIsService"
                                        + ",ESDCategoryCode,ESDMeasureUnit,ESDName,QuickCharge,ESDInsurance,ESDVATCategoryCode,ESDIPLCategoryCode,ESDTLCategoryCode,"
                                        + "ESDExciseCategoryCode,ESDClassCode,ESDOrigin,ESDPackageUnit)"
                             + $" VALUES ({pModel.ProductID.SQLSetIdStr()},{pModel.ProductTypeID.SQLSetIdStr()},{pModel.VenueID.SQLSetIdStr()}"
                                        + $",{await Tables.SQLString("SdlProducts", "Name", pModel.Name, false)}"
                                        + $",{pModel.IsActive.SQLBoolean()},{pModel.IsTaxable.SQLBoolean()},{pModel.IsHidden.SQLBoolean()}"
                                        + $",{pModel.IsDummy.SQLBoolean()},{pModel.InternetBlocked.SQLBoolean()}"
                                        + $",{await Tables.SQLString("SdlProducts", "Description", pModel.Description, true)}"
                                        + $",{await Tables.SQLString("SdlProducts", "Description", pModel.Postings, true)}"
                                        + $",{DBUtils.SQLSetIdParm(pModel.DisplaySequence)},{DBUtils.SQLSetIdParm((int)pModel.ForeColorR)}"
                                                                                  + $",{DBUtils.SQLSetIdParm((int)pModel.ForeColorG)},{DBUtils.SQLSetIdParm((int)pModel.ForeColorB)}"
                                                                                  + $",{DBUtils.SQLSetIdParm((int)pModel.BackColorR)},{DBUtils.SQLSetIdParm((int)pModel.BackColorG)}"
                                                                                  + $",{DBUtils.SQLSetIdParm((int)pModel.BackColorB)},{DBUtils.SQLSetIdParm(pModel.ImageIndex)}"
                                                                                  + $",{pModel.ProductStatusID.SQLSetIdStr()},@DateCreated,{pModel.CostPerc.ToString()}"
                                                                                  + $",{pModel.IsCustomRatePackage.SQLBoolean()},{pModel.Image1ID.SQLSetIdStr()}"
                                                                                  + $",{pModel.Image2ID.SQLSetIdStr()},{pModel.Image3ID.SQLSetIdStr()},{pModel.Image4ID.SQLSetIdStr()}"
                                                                                  + $",{pModel.ExcludeFromSurveys.SQLBoolean()},{pModel.SubCategoryID.SQLSetIdStr()}"
                                                                                  + $",{pModel.IsStockItem.SQLBoolean()},{pModel.PackageName.SQLString()}"
                                                                                  + $",{pModel.NumUnitsInPackage.SQLSetIdStr()},{pModel.TransferPackageOnly.SQLBoolean()}"
                                                                                  + $",{pModel.ProfitMargin.ToString()},{pModel.ReOrderLevel.SQLSetIdStr()}"
                                                                                  + $",{pModel.PackagesOnHand.SQLSetIdStr()},{pModel.NeverSold.SQLBoolean()}"
                                                                                  + $",{pModel.ResponsibleEmployee1ID.SQLSetIdStr()},{pModel.ResponsibleEmployee2ID.SQLSetIdStr()}"
                                                                                  + $",{storageAreas.SQLString()},{sellingOptions.SQLString()},{pModel.IsRecipe.SQLBoolean()}"
                                                                                  + $",{pModel.CanBeSoldSmallerUnits.SQLBoolean()},{pModel.NeverSoldSmallerUnits.SQLBoolean()}"
                                                                                  + $",{pModel.OnlySoldSmallerUnits.SQLBoolean()},{pModel.SmallUnitsProductID.SQLSetIdStr()}"
                                                                                  + $",{pModel.MasterProductID.SQLSetIdStr()},{pModel.Responsible_UserID.SQLSetIdStr()}"
                                                                                  + $",{pModel.MeasurementTypeID.SQLSetIdStr()},{pModel.SalesQuantity.ToString()}"
                                                                                  + $",{pModel.IsSmallProduct.SQLBoolean()},{pModel.NeverIssued.SQLBoolean()}"
                                                                                  + $",{pModel.OwnWebsiteProduct.SQLBoolean()}"
                                                                                  + $",{pModel.SubCategoryID2.SQLSetIdStr()},{pModel.SubCategoryID3.SQLSetIdStr()}"
                                                                                  + $",{pModel.SubCategoryID4.SQLSetIdStr()},{pModel.SubCategoryID5.SQLSetIdStr()}"
                                                                                  + $",{pModel.CategoryID2.SQLSetIdStr()},{pModel.CategoryID3.SQLSetIdStr()}"
                                                                                  + $",{pModel.CategoryID4.SQLSetIdStr()},{pModel.CategoryID5.SQLSetIdStr()}"
                                                                                  + $",{pModel.MiniBarCategoryID.SQLSetIdStr()},{pModel.MiniBarStorageAreaID.SQLSetIdStr()}"
                                                                                  + $",{pModel.Price.ToString()},{pModel.CanBePurchased.SQLBoolean()}"
                                                                                  + $",{pModel.IsBulkProduct.SQLBoolean()},{pModel.MeasurementID.SQLSetIdStr()}"
                                                                                  + $",{pModel.MealCategoryID.SQLSetIdStr()},{pModel.BarCode.SQLString()}"
                                                                                  + $",@CostPrice" + (pModel.CostPriceDate > SqlDateTime.MinValue.Value ? ",@CostPriceDate" : "")
                                                                                  + $",{pModel.MaySwopInPos.SQLBoolean()},{pModel.StartTime.SQLString()},{pModel.EndTime.SQLString()}"
                                                                                  + $",{pModel.BookingIntervalID.SQLSetIdStr()},{pModel.ScaleProductID.SQLSetIdStr()},{pModel.ScaleProductPrice.ToString()}"
                                                                                  + $",{pModel.ScaleFont1.SQLSetIdStr()},{pModel.ScaleFont2.SQLSetIdStr()},{pModel.CanBeSoldAsDouble.SQLBoolean()}"
                                                                                  + $",{pModel.IsPortioned.SQLBoolean()},{pModel.Portions.SQLSetIdStr()},{pModel.CanBeSoldAsPortions.SQLBoolean()}"
                                                                                  + $",{pModel.NeverSoldAsPortions.SQLBoolean()},{pModel.OnlySoldAsPortions.SQLBoolean()},{pModel.PortionedProductID.SQLSetIdStr()}"
                                                                                  + $",{pModel.PermitWithinRecipe.SQLBoolean()},{pModel.SoldViaScale.SQLBoolean()},{pModel.LocationID.SQLSetIdStr()}"
                                                                                  + $",{pModel.OnlineOrdering.SQLBoolean()},{pModel.RRP.ToString()},{pModel.MaySwopForActivity.SQLBoolean()}"
                                                                                  + $",{pModel.ESDGoodsCode.SQLString()},{pModel.ESDIsService.SQLBoolean()},{pModel.ESDCategoryCode.SQLString()}"
                                                                                  + $",{pModel.ESDMeasureUnit.SQLString()},{pModel.ESDName.SQLString()},{pModel.QuickCharge.SQLBoolean()}"
                                                                                  + $",{pModel.ESDInsurance.SQLBoolean()},{pModel.ESDVATCategoryCode.SQLString()},{pModel.ESDIPLCategoryCode.SQLString()}"
                                                                                  + $",{pModel.ESDTLCategoryCode.SQLString()},{pModel.ESDExciseCategoryCode.SQLString()},{pModel.ESDClassCode.SQLString()}"
                                                                                  + $",{pModel.ESDOrigin.SQLString()},{pModel.ESDPackageUnit.SQLString()} )";
      }
      else
      { // update
        // Updates every stored column except ProductID and DateCreated, for the row whose
        // ProductID matches. Portions is clamped here, so -3 is written as 0, while the INSERT
        // passes it through SQLSetIdStr unchanged.
        SQLstr = "UPDATE SdlProducts SET ProductTypeID=" + pModel.ProductTypeID.SQLSetIdStr()
                                     + ",VenueID=" + pModel.VenueID.SQLSetIdStr()
                                     + ",IsActive=" + pModel.IsActive.SQLBoolean()
                                     + ",IsTaxable=" + pModel.IsTaxable.SQLBoolean()
                                     + ",IntBlocked=" + pModel.InternetBlocked.SQLBoolean()
                                     + ",IsHidden=" + pModel.IsHidden.SQLBoolean()
                                     + ",IsDummy=" + pModel.IsDummy.SQLBoolean()
                                     + ",Name=" + pModel.Name.SQLString(false)
                                     + ",Description=" + pModel.Description.SQLString()
                                     + ",Postings=" + pModel.Postings.SQLString()
                                     + ",DispSequence=" + DBUtils.SQLSetIdParm(pModel.DisplaySequence)
                                     + ",ColForeR=" + DBUtils.SQLSetIdParm((int)pModel.ForeColorR)
                                     + ",ColForeG=" + DBUtils.SQLSetIdParm((int)pModel.ForeColorG)
                                     + ",ColForeB=" + DBUtils.SQLSetIdParm((int)pModel.ForeColorB)
                                     + ",ColBackR=" + DBUtils.SQLSetIdParm((int)pModel.BackColorR)
                                     + ",ColBackG=" + DBUtils.SQLSetIdParm((int)pModel.BackColorG)
                                     + ",ColBackB=" + DBUtils.SQLSetIdParm((int)pModel.BackColorB)
                                     + ",ImageIndex=" + DBUtils.SQLSetIdParm(pModel.ImageIndex)
                                     + ",ProductStatusID=" + pModel.ProductStatusID.SQLSetIdStr()
                                     + ",CostPerc=" + pModel.CostPerc.ToString()
                                     + ",IsCustomRatePackage=" + pModel.IsCustomRatePackage.SQLBoolean()
                                     + ",Image1ID=" + pModel.Image1ID.SQLSetIdStr()
                                     + ",Image2ID=" + pModel.Image2ID.SQLSetIdStr()
                                     + ",Image3ID=" + pModel.Image3ID.SQLSetIdStr()
                                     + ",Image4ID=" + pModel.Image4ID.SQLSetIdStr()
                                     + ",ExcludeFromSurveys=" + pModel.ExcludeFromSurveys.SQLBoolean()
                                     + ",SubCategoryID=" + pModel.SubCategoryID.SQLSetIdStr()
                                     + ",StockItem=" + pModel.IsStockItem.SQLBoolean()
                                     + ",PackageName=" + pModel.PackageName.SQLString()
                                     + ",NumUnitsInPackage=" + pModel.NumUnitsInPackage.SQLSetIdStr()
                                     + ",TransferPackageOnly=" + pModel.TransferPackageOnly.SQLBoolean()
                                     + ",ProfitMargin=" + pModel.ProfitMargin.ToString()
                                     + ",ReOrderLevel=" + pModel.ReOrderLevel.SQLSetIdStr()
                                     + ",PackagesOnHand=" + pModel.PackagesOnHand.SQLSetIdStr()
                                     + ",NeverSold=" + pModel.NeverSold.SQLBoolean()
                                     + ",ReOrderResponsible_UserID1=" + pModel.ResponsibleEmployee1ID.SQLSetIdStr()
                                     + ",ReOrderResponsible_UserID2=" + pModel.ResponsibleEmployee2ID.SQLSetIdStr()
                                     + ",StorageAreas=" + storageAreas.SQLString()
                                     + ",SellingOptions=" + sellingOptions.SQLString()
                                     + ",IsRecipe=" + pModel.IsRecipe.SQLBoolean()
                                     + ",CanBeSoldSmallerUnits=" + pModel.CanBeSoldSmallerUnits.SQLBoolean()
                                     + ",NeverSoldSmallerUnits=" + pModel.NeverSoldSmallerUnits.SQLBoolean()
                                     + ",OnlySoldSmallerUnits=" + pModel.OnlySoldSmallerUnits.SQLBoolean()
                                     + ",SmallUnitProductID=" + pModel.SmallUnitsProductID.SQLSetIdStr()
                                     + ",MasterProductID=" + pModel.MasterProductID.SQLSetIdStr()
                                     + ",Responsible_UserID=" + pModel.Responsible_UserID.SQLSetIdStr()
                                     + ",MeasurementTypeID=" + pModel.MeasurementTypeID.SQLSetIdStr()
                                     + ",SalesQuantity=" + pModel.SalesQuantity.ToString()
                                     + ",IsSmallProduct=" + pModel.IsSmallProduct.SQLBoolean()
                                     + ",NeverIssued=" + pModel.NeverIssued.SQLBoolean() + ",OwnWebsiteProduct=" + pModel.OwnWebsiteProduct.SQLBoolean()
                                     + ",SubCategoryID2=" + pModel.SubCategoryID2.SQLSetIdStr()
                                     + ",SubCategoryID3=" + pModel.SubCategoryID3.SQLSetIdStr()
                                     + ",SubCategoryID4=" + pModel.SubCategoryID4.SQLSetIdStr()
                                     + ",SubCategoryID5=" + pModel.SubCategoryID5.SQLSetIdStr()
                                     + ",CategoryID2=" + pModel.CategoryID2.SQLSetIdStr()
                                     + ",CategoryID3=" + pModel.CategoryID3.SQLSetIdStr()
                                     + ",CategoryID4=" + pModel.CategoryID4.SQLSetIdStr()
                                     + ",CategoryID5=" + pModel.CategoryID5.SQLSetIdStr()
                                     + ",MiniBarCategoryID=" + pModel.MiniBarCategoryID.SQLSetIdStr()
                                     + ",MiniBarStorageAreaID=" + pModel.MiniBarStorageAreaID.SQLSetIdStr()
                                     + ",Price=" + pModel.Price.ToString()
                                     + ",CanBePurchased=" + pModel.CanBePurchased.SQLBoolean()
                                     + ",IsBulkProduct=" + pModel.IsBulkProduct.SQLBoolean()
                                     + ",MeasurementID=" + pModel.MeasurementID.SQLSetIdStr()
                                     + ",MealCategoryID=" + pModel.MealCategoryID.SQLSetIdStr()
                                     + ",BarCode=" + pModel.BarCode.SQLString()
                                     + ",CostPrice=@CostPrice" + (pModel.CostPriceDate > SqlDateTime.MinValue.Value ? ",CostPriceDate=@CostPriceDate" : "")
                                     + ",MaySwopInPos=" + pModel.MaySwopInPos.SQLBoolean()
                                     + ",StartTime=" + pModel.StartTime.SQLString()
                                     + ",EndTime=" + pModel.EndTime.SQLString()
                                     + ",BookingIntervalID=" + pModel.BookingIntervalID.SQLSetIdStr()
                                     + ",Scale_ProductID=" + pModel.ScaleProductID.SQLSetIdStr()
                                     + ",Scale_Price=" + pModel.ScaleProductPrice.ToString()
                                     + ",ScaleFont1=" + pModel.ScaleFont1.SQLSetIdStr()
                                     + ",ScaleFont2=" + pModel.ScaleFont2.SQLSetIdStr()
                                     + ",CanBeSoldAsDouble=" + pModel.CanBeSoldAsDouble.SQLBoolean()
                                     + ",IsPortioned=" + pModel.IsPortioned.SQLBoolean()
                                     + ",Portions=" + (pModel.Portions <= 0 ? 0 : pModel.Portions).ToString()
                                     + ",CanBeSoldAsPortion=" + pModel.CanBeSoldAsPortions.SQLBoolean()
                                     + ",NeverSoldAsPortion=" + pModel.NeverSoldAsPortions.SQLBoolean()
                                     + ",OnlySoldAsPortion=" + pModel.OnlySoldAsPortions.SQLBoolean()
                                     + ",PortionedProductID=" + pModel.PortionedProductID.SQLSetIdStr()
                                     + ",PermitWithinRecipe=" + pModel.PermitWithinRecipe.SQLBoolean()
                                     + ",SoldViaScale=" + pModel.SoldViaScale.SQLBoolean()
                                     + ",LocationID=" + pModel.LocationID.SQLSetIdStr()
                                     + ",OnlineOrdering=" + pModel.OnlineOrdering.SQLBoolean()
                                     + ",RRP=" + pModel.RRP.ToString()
                                     + ",MaySwopForActivity=" + pModel.MaySwopForActivity.SQLBoolean()
                                     + ",ESDGoodsCode=" + pModel.ESDGoodsCode.SQLString()
                                     + ",ESDIsService=" + pModel.ESDIsService.SQLBoolean()
                                     + ",ESDCategoryCode=" + pModel.ESDCategoryCode.SQLString()
                                     + ",ESDMeasureUnit=" + pModel.ESDMeasureUnit.SQLString()
                                     + ",ESDName=" + pModel.ESDName.SQLString()
                                     + ",QuickCharge=" + pModel.QuickCharge.SQLBoolean()
                                     + ",ESDInsurance=" + pModel.ESDInsurance.SQLBoolean()
                                     + ",ESDVATCategoryCode=" + pModel.ESDVATCategoryCode.SQLString()
                                     + ",ESDIPLCategoryCode=" + pModel.ESDIPLCategoryCode.SQLString()
                                     + ",ESDTLCategoryCode=" + pModel.ESDTLCategoryCode.SQLString()
                                     + ",ESDExciseCategoryCode=" + pModel.ESDExciseCategoryCode.SQLString()
                                     + ",ESDClassCode=" + pModel.ESDClassCode.SQLString()
                                     + ",ESDOrigin=" + pModel.ESDOrigin.SQLString()
                                     + ",ESDPackageUnit=" + pModel.ESDPackageUnit.SQLString()
                             + $" WHERE ProductID={pModel.ProductID.SQLSetIdStr()}";
      }
      // Reads the old bulk flag from the cache before anything is written or reloaded. A new
      // product is not in the cache yet, so for it the flag stays false.
      bool productWasBulk = false;
      foreach(SdhProductModel p in SdlCache.Products)
        if(p.ProductID == pModel.ProductID)
        { // find old setting
          // The first cached product with a matching ID decides the value, and the loop stops
          // there.
          productWasBulk = p.IsBulkProduct;
          break;
        }
      // A handler is created only when the caller did not supply one, matching disposeDB.
      if(disposeDB) DB = DatabaseHandler.GetDatabaseHandler();
      // The transaction is begun on whichever handler is in use, the caller's or the one just
      // created.
      if(disposeDBTran) pDBTran = await DB.BeginTransaction();
      // oldProd stays null for inserts, for failed writes and for venues that do not map by
      // category. DoProductMapping then receives null as the old version.
      SdhProductModel oldProd = null;
      try
      {
        // The command is built on the transaction, so the INSERT or UPDATE and every follow-up
        // call below share one unit of work.
        DB.CreateCommand(SQLstr, pDBTran);
        // Only the INSERT string contains @DateCreated. The time of day is dropped, so 14:30 on a
        // given day is stored as that day at midnight.
        if(isNew) DB.AddParameter("@DateCreated", DbType.DateTime, pModel.DateCreated.Date, ParameterDirection.Input);
        // This uses the same test that added the CostPriceDate placeholder to the SQL, so the
        // parameter exists exactly when the statement refers to it.
        if(pModel.CostPriceDate > SqlDateTime.MinValue.Value) DB.AddParameter("@CostPriceDate", DbType.DateTime, pModel.CostPriceDate, ParameterDirection.Input);
        // Both the INSERT and the UPDATE always refer to @CostPrice, so it is bound
        // unconditionally.
        DB.AddParameter("@CostPrice", DbType.Decimal, pModel.CostPrice, ParameterDirection.Input);
        // The save counts as successful only when exactly one row is affected. An UPDATE whose
        // ProductID matches no row gives 0, which skips the follow-up steps. The transaction is
        // still committed in that case and the cache is still reloaded.
        pModel.Saved = await DB.ExecuteNonQuery() == 1;
        // Every step inside this block runs only after a confirmed one-row write and uses the same
        // DB and transaction.
        if(pModel.Saved)
        { // save sdl product
          // Runs after the product row is written, within the same transaction, for both inserts
          // and updates.
          await UpdateProductQuickCharge(pModel.ProductID, DB, pDBTran);
          // Only new products are appended to the tree, under their venue and product type, with
          // the saved name and description.
          if(isNew) // add to tree
            await SdlTreeNode.appendNew(new SdlTreeNodeModel(pModel.VenueID), 0, pModel.VenueID, pModel.ProductTypeID, pModel.ProductID, -1, pModel.Name, pModel.Description, DB, pDBTran);
          else
          { // find old version for mapping check
            // The cache has not been reloaded yet, so it still holds the values from before this
            // save. A snapshot is taken only when the active venue maps by category.
            SdhProductModel oProd = !SdlCache.ActiveVenue.MapByCategory ? null : SdlCache.Products.Find(P => P.ProductID == pModel.ProductID);
            // A clone is kept so the comparison in DoProductMapping works from the pre-save values
            // rather than from the cache list that is replaced at the end.
            if(oProd != null)
              oldProd = oProd.Clone();
          }

          // This is true only when the product switches from not bulk to bulk. For example, bulk
          // before and bulk now gives false. A new product saved as bulk gives true, because
          // productWasBulk defaults to false.
          bool newBulk = !productWasBulk && pModel.IsBulkProduct;
          // A product that is deactivated or newly made bulk is taken out of every month rate,
          // inside the same transaction.
          if(!pModel.IsActive || newBulk)
            await SdhMonthRates.RemoveProductFromAllRates(pModel.ProductID, DB, pDBTran);
          // Sales products are saved on every successful write, whether it was an insert or an
          // update.
          await SaveSalesProducts(pModel, DB, pDBTran);
        }
        // Commits only a transaction this method began. A caller's transaction stays open for the
        // caller to commit.
        if(disposeDBTran && pDBTran != null) pDBTran.Commit();
      }
      catch(Exception ex)
      {
        // Rolls back only an owned transaction whose connection is still set. A caller's
        // transaction is not rolled back here, so the caller must handle the rethrown exception.
        if(disposeDBTran && pDBTran?.Connection != null)
          pDBTran.Rollback();
        // The failure is rethrown with the product and product type IDs in the message and the
        // original exception kept as the inner exception. Because of this, the cache reload and
        // mapping below do not run after an exception.
        throw new Exception($"Could not save ProductID={pModel.ProductID} on ProductTypeID={pModel.ProductTypeID}", ex);
      }
      finally
      {
        // The transaction is disposed before the handler that owns its connection, and only when
        // this method created it.
        if(disposeDBTran) pDBTran?.Dispose();
        // A handler supplied by the caller is never disposed here.
        if(disposeDB) DB?.Dispose();
      }
      // The whole product list is rebuilt after the handler is released, with no DB or transaction
      // passed to LoadAll. This also happens when Saved is false.
      SdlCache.Products = await LoadAll();
      // Receives the saved model and the pre-save clone. The clone is null for inserts, for venues
      // without category mapping and for failed writes.
      await SdlAccountingExports.DoProductMapping(pModel, oldProd);
      // The caller should check Saved on the returned model. An early return, or an update that
      // matched no row, also comes back here with Saved false.
      return pModel;
    }
  }
}
