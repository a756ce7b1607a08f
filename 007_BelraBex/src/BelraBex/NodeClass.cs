/*
 * Builds the charge menu tree for a terminal and an optional room: category nodes from the cached
 * sales product types, each holding its subcategory nodes and then the products filed directly
 * under it, with each subcategory node holding its own products. LoadChargeNodes chooses the
 * categories and their storage area, and passes the room and the stock-licence flag to three
 * loaders. Each loader filters SdlCache.Products against a sales product list it fetches. For
 * minibar categories, mayShow decides whether a product appears and reports a balance that drives
 * red or orange highlighting. checkNode fixes image indexes on every node before it is added.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public class NodeClass
    {
        /// <summary>
        /// Returns an empty list when no sales product types are cached. Any exception while
        /// loading or building is rethrown wrapped with the message below, so callers get either
        /// the whole list or an exception, never a partial list.
        /// </summary>
        public static async Task<List<Infrastructure.Common.Structs.Node>> LoadChargeNodes(int pRoomID, int ActiveTerminalID)
        {
            List<Infrastructure.Common.Structs.Node> nodes = new List<Node>();

            try
            {
                if (SdlCache.SalesProductTypes.Count > 0)
                {
                    //Check the device's licence to see if it has stock
                    bool stockEnabled = await Devices.MayExecuteApp(2048);

                    // The terminal's category storage printer list decides which ordinary
                    // categories appear and which storage area their products draw from.
                    SdhTerminalModel pos = await SdhTerminal.Load(ActiveTerminalID);

                    SdhProductModel room = null;

                    // A room is looked up only for a positive ID. A cached entry with a
                    // non-positive ProductID counts as not found, so room stays null when the room
                    // is missing.
                    if (pRoomID > 0)
                    {
                        room = SdlCache.Products.FirstOrDefault(P => P.ProductID == pRoomID);
                        if (room != null && room.ProductID <= 0)
                            room = null;
                    }


                    foreach (SalesProductTypeModel PT in SdlCache.SalesProductTypes)
                    {
                        // Inactive types and type ID 2 are never shown. Minibar types appear only
                        // when a room ID was passed and the room's MiniBarCategoryID equals the
                        // type's ID.
                        if (PT.IsActive && PT.SalesProductTypeID != 2)
                        {
                            if (pRoomID > 0 || !PT.IsMiniBar)
                            {
                                if (!PT.IsMiniBar || room.MiniBarCategoryID == PT.SalesProductTypeID)  // If the room has a minibar, then use it
                                {

                                    // Stays -1 for minibar types and for type ID 1. Every other
                                    // type must find a positive storage area below or be skipped.
                                    int storageAreaId = -1;

                                    if (!PT.IsMiniBar && PT.SalesProductTypeID != 2 &&
                                        PT.SalesProductTypeID != 1)
                                    {
                                        //is it being printed if not then skip it.
                                        if (pos.CategoryStoragePrinterList == null || pos.CategoryStoragePrinterList.Count <= 0)
                                            continue;

                                        // When several entries match the category, the loop keeps
                                        // the last one's StorageAreaID. A category with no
                                        // matching entry, or only non-positive areas, is left out
                                        // of the tree.
                                        var categoryStoragePrinter = pos.CategoryStoragePrinterList.Where(p => p.CategoryID == PT.SalesProductTypeID);

                                        foreach (var item in categoryStoragePrinter)
                                            storageAreaId = item.StorageAreaID;

                                        //There is a record with category id in storage area of current pos.
                                        if (storageAreaId <= 0)
                                            continue;
                                    }

                                    Infrastructure.Common.Structs.Node categoryNode = new Infrastructure.Common.Structs.Node
                                    {
                                        Label = PT.Name,
                                        Data = new NodeInfo
                                        {
                                            ProductTypeID = PT.SalesProductTypeID,
                                            Name = PT.Name,
                                            Description = PT.Description,
                                            StorageAreaID = storageAreaId
                                        }
                                    };

                                    // Subcategory nodes come first in Children and the category's
                                    // own product nodes are appended after them, so this order
                                    // fixes the display order.
                                    categoryNode.Children = (await loadChargeSubcategoryNodes(categoryNode, PT, stockEnabled, room));

                                    categoryNode.Children.AddRange(await loadChargeCategoryProductNodes(categoryNode, PT, stockEnabled, room));

                                    nodes.Add(checkNode(categoryNode));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Calendar Rooms", ex);
            }

            return nodes;
        }

        /// <summary>
        /// Builds product nodes for products filed directly under the category. It uses the same
        /// active, small-product and never-sold filters as the subcategory loader, plus a
        /// restriction for type ID 1.
        /// </summary>
        private static async Task<List<Infrastructure.Common.Structs.Node>> loadChargeCategoryProductNodes(Infrastructure.Common.Structs.Node pCategoryNode, SalesProductTypeModel pProductType, bool pStockEnabled, SdhProductModel pRoom)
        {
            List<Infrastructure.Common.Structs.Node> productNodes = new List<Node>();

            List<SdhProductModel> products = new List<SdhProductModel>();
            // Load the Products
            var salesProducts = await SdhProduct.GetSalesProducts(pCategoryNode.Data.ProductTypeID, -1, false);

            // Matching is by ProductID only and keeps the cache's order. A sales product missing
            // from SdlCache.Products is dropped, and node order follows the cache, not the sales
            // list.
            products = SdlCache.Products.Where(p => salesProducts.Any(sp=>sp.ProductID == p.ProductID)).ToList();

            if (products.Count > 0)
            {
                foreach(SdhProductModel product in products)
                {
                    if (product.IsActive)  // Only active products
                    {
                        if (!product.IsSmallProduct || product.MasterProductID > 0)  // Must *not* be a Small Product or MasterProductID must have a value
                        {
                            if (!product.NeverSold) // Not NeverSold products
                            {
                                // For type ID 1 only the product with ID 3 is listed. All other
                                // types list every product that passes the earlier filters.
                                if (pProductType.SalesProductTypeID != 1 || product.ProductID == 3)
                                {
                                    // balance stays 0 unless mayShow runs, which happens only for
                                    // minibar types. Non-minibar products are shown without any
                                    // stock check.
                                    decimal balance = 0.0M;
                                    if (!pProductType.IsMiniBar || mayShow(product, pCategoryNode.Data.StorageAreaID, out balance, pStockEnabled))
                                    {
                                        //Productto add
                                        Infrastructure.Common.Structs.Node prodNode = new Node();

                                        prodNode.Label = product.Name + " - " + product.Description;
                                        prodNode.Data.ProductID = product.ProductID;
                                        prodNode.Data.SubCategoryID = pCategoryNode.Data.SubCategoryID;
                                        prodNode.Data.ProductTypeID = pCategoryNode.Data.ProductTypeID;
                                        prodNode.Data.IsMiniBarProduct = pProductType.IsMiniBar;
                                        prodNode.Data.IsMiniBarProduct = pProductType.IsMiniBar;
                                        // Minibar products use their own minibar storage area, and
                                        // others inherit the category's. The room's minibar area
                                        // then overrides this when the room's MiniBarCategoryID is
                                        // this type and the area is positive.
                                        prodNode.Data.StorageAreaID = pProductType.IsMiniBar ? product.MiniBarStorageAreaID : pCategoryNode.Data.StorageAreaID;
                                        if (pRoom != null && pRoom.MiniBarCategoryID > 0 && pProductType.SalesProductTypeID == pRoom.MiniBarCategoryID && pRoom.MiniBarStorageAreaID > 0)
                                        {
                                            // Poke in the Room's MiniBar Storage Area
                                            prodNode.Data.StorageAreaID = pRoom.MiniBarStorageAreaID;
                                        }
                                        prodNode.Data.IsStockItem = false;
                                        prodNode.Data.ReOrderLevel = product.ReOrderLevel;
                                        prodNode.Data.Name = product.Name;
                                        prodNode.Data.Description = product.Description;
                                        prodNode.Data.ImageIndex = product.ImageIndex;

                                        if (pProductType.IsMiniBar)
                                        {

                                            if (product.IsRecipe)
                                            {
                                                // Recipes get an "(R)" marker on a new line. They
                                                // are highlighted red when mayShow reported no
                                                // usable balance.
                                                prodNode.Data.Name += "\n(R)";
                                                prodNode.Data.Description = prodNode.Data.Description ?? "";
                                                if (balance <= 0)
                                                {
                                                    prodNode.Data.ForeColor = System.Drawing.Color.White;
                                                    prodNode.Data.BackColor = System.Drawing.Color.Red;
                                                }
                                            }
                                            else if (product.IsStockItem)
                                            {
                                                prodNode.Data.IsStockItem = true;
                                                // Stock items turn red when the balance cannot cover
                                                // one sale, and orange at or below the reorder
                                                // level. With SalesQuantity 1 and ReOrderLevel 5, a
                                                // balance of 0.5 is red, 3 is orange and 6 is not
                                                // highlighted.
                                                if (balance < product.SalesQuantity)
                                                {
                                                    prodNode.Data.ForeColor = System.Drawing.Color.White;
                                                    prodNode.Data.BackColor = System.Drawing.Color.Red;
                                                }
                                                else if (balance <= product.ReOrderLevel)
                                                {
                                                    prodNode.Data.ForeColor = System.Drawing.Color.Black;
                                                    prodNode.Data.BackColor = System.Drawing.Color.Orange;
                                                }
                                            }
                                            else if (product.IsSmallProduct)
                                            {
                                                // Small products are only checked against one sale's
                                                // quantity here. They are never flagged as stock
                                                // items or shown orange in this branch.
                                                if (balance < product.SalesQuantity)
                                                {
                                                    prodNode.Data.ForeColor = System.Drawing.Color.White;
                                                    prodNode.Data.BackColor = System.Drawing.Color.Red;
                                                }
                                            }
                                        }

                                        // Does not have any children
                                        prodNode.Children = null;

                                        productNodes.Add(checkNode(prodNode));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return productNodes;
        }


        /// <summary>
        /// Builds one node per active subcategory of the category, copying the category's type and
        /// storage area. Each subcategory's products become its children, and pRoom and
        /// pStockEnabled are only passed on.
        /// </summary>
        private static async Task<List<Infrastructure.Common.Structs.Node>> loadChargeSubcategoryNodes(Infrastructure.Common.Structs.Node pCategoryNode, SalesProductTypeModel pProductType, bool pStockEnabled, SdhProductModel pRoom)
        {
            List<Infrastructure.Common.Structs.Node> subCategoryNodes = new List<Node>();

            List<SalesSubCategoryModel> subCategories = new List<SalesSubCategoryModel>();
            subCategories =  await SalesSubCategory.GetPOSSalesSubCategories(pCategoryNode.Data.ProductTypeID);
            

            if (subCategories.Count > 0)
            {
                foreach (SalesSubCategoryModel subCategory in subCategories)
                {
                    if (subCategory.IsActive)  // Only show Active subcategories
                    {
                        Infrastructure.Common.Structs.Node subCategoryNode = new Infrastructure.Common.Structs.Node
                        {
                            Label = subCategory.Name,
                            Data = new NodeInfo()
                        };
                        subCategoryNode.Data.ProductID = pCategoryNode.Data.ProductID;
                        subCategoryNode.Data.SubCategoryID = subCategory.SalesSubCategoryID;
                        subCategoryNode.Data.ProductTypeID = pCategoryNode.Data.ProductTypeID;
                        // The subcategory's products later hand this storage area to mayShow, so
                        // they share the area chosen for the category.
                        subCategoryNode.Data.StorageAreaID = pCategoryNode.Data.StorageAreaID;
                        subCategoryNode.Data.Name = subCategory.Name;
                        subCategoryNode.Data.Description = subCategory.Description;
                        subCategoryNode.Data.ImageIndex = 371;

                        // Subcategory nodes hold only product nodes; there is no deeper nesting.
                        subCategoryNode.Children = (await loadChargeSubCategoryProductNodes(pCategoryNode, subCategoryNode, pProductType, pStockEnabled, pRoom));

                        subCategoryNodes.Add(checkNode(subCategoryNode));
                    }
                }
            }

            return subCategoryNodes;
        }

        /// <summary>
        /// Mirrors the category product loader for one subcategory, but without the type ID 1
        /// restriction and with a different highlight order.
        /// </summary>
        private static async Task<List<Infrastructure.Common.Structs.Node>> loadChargeSubCategoryProductNodes(Infrastructure.Common.Structs.Node pCategoryNode, Infrastructure.Common.Structs.Node pSubCategoryNode, SalesProductTypeModel pProductType, bool pStockEnabled, SdhProductModel pRoom)
        {
            List<Infrastructure.Common.Structs.Node> productNodes = new List<Node>();

            List<SdhProductModel> products = new List<SdhProductModel>();
            // Load the Products
            var salesProducts = await SdhProduct.GetSalesProducts(pCategoryNode.Data.ProductTypeID, pSubCategoryNode.Data.SubCategoryID, true);

            products = SdlCache.Products.Where(p => salesProducts.Any(sp => sp.ProductID == p.ProductID)).ToList();

            if (products.Count > 0)
            {
                foreach(SdhProductModel product in products)
                {
                    if (product.IsActive)  // Only show Active Products
                    {
                        if (!product.IsSmallProduct || product.MasterProductID > 0)  // Must *not* be a Small Product or MasterProductID must have a value
                        {
                            if (!product.NeverSold) // Not NeverSold products
                            {
                                decimal balance = 0.0M;
                                if (!pProductType.IsMiniBar || mayShow(product, pSubCategoryNode.Data.StorageAreaID, out balance, pStockEnabled))
                                {
                                    //Product to add
                                    Infrastructure.Common.Structs.Node productNode = new Node();
                                    productNode.Label = product.Name + " - " + product.Description;
                                    productNode.Data = new NodeInfo();
                                    productNode.Data.ProductID = product.ProductID;
                                    productNode.Data.SubCategoryID = pSubCategoryNode.Data.SubCategoryID;
                                    productNode.Data.ProductTypeID = pSubCategoryNode.Data.ProductTypeID;
                                    productNode.Data.IsMiniBarProduct = pProductType.IsMiniBar;
                                    productNode.Data.StorageAreaID = pProductType.IsMiniBar ? product.MiniBarStorageAreaID : pCategoryNode.Data.StorageAreaID;
                                    // The category node's ProductTypeID holds the type's
                                    // SalesProductTypeID, so this matches the override test in the
                                    // category loader.
                                    if (pRoom != null && pRoom.MiniBarCategoryID > 0 && pCategoryNode.Data.ProductTypeID == pRoom.MiniBarCategoryID && pRoom.MiniBarStorageAreaID > 0)
                                    {
                                        // Poke in the Room's MiniBar Storage Area
                                        productNode.Data.StorageAreaID = pRoom.MiniBarStorageAreaID;
                                    }
                                    productNode.Data.IsStockItem = false;
                                    productNode.Data.ReOrderLevel = product.ReOrderLevel;
                                    productNode.Data.Name = product.Name;
                                    productNode.Data.Description = product.Description;
                                    productNode.Data.ImageIndex = product.ImageIndex;

                                    if (pProductType.IsMiniBar)
                                    {

                                        if (product.IsRecipe)
                                        {
                                            productNode.Data.Name += "\n(R)";
                                            productNode.Data.Description = productNode.Data.Description ?? "";
                                            if (balance <= 0)
                                            {
                                                productNode.Data.ForeColor = System.Drawing.Color.White;
                                                productNode.Data.BackColor = System.Drawing.Color.Red;
                                            }
                                        }
                                        else if (product.IsSmallProduct && balance < product.SalesQuantity)
                                        {
                                            productNode.Data.ForeColor = System.Drawing.Color.White;
                                            productNode.Data.BackColor = System.Drawing.Color.Red;
                                        }
                                        else if (product.IsStockItem)
                                        {
                                            productNode.Data.IsStockItem = true;
                                            if (balance < product.SalesQuantity)
                                            {
                                                productNode.Data.ForeColor = System.Drawing.Color.White;
                                                productNode.Data.BackColor = System.Drawing.Color.Red;
                                            }
                                            else if (balance <= product.ReOrderLevel)
                                            {
                                                productNode.Data.ForeColor = System.Drawing.Color.Black;
                                                productNode.Data.BackColor = System.Drawing.Color.Orange;
                                            }
                                        }
                                    }

                                    // Does not have any children
                                    productNode.Children = null;

                                    productNodes.Add(checkNode(productNode));
                                }
                            }
                        }
                    }
                }
            }

            return productNodes;
        }

        /// <summary>
        /// Verifies the full node
        /// </summary>
        /// <param name="pNode"></param>
        /// <returns></returns>
        private static Infrastructure.Common.Structs.Node checkNode(Node pNode)
        {
            pNode.Data = checkNodeInfo(pNode.Data);
            return pNode;
        }

        /// <summary>
        /// Corrects some bad values in the nodeInfo object
        /// </summary>
        /// <param name="pNodeInfo"></param>
        /// <returns></returns>
        private static NodeInfo checkNodeInfo(NodeInfo pNodeInfo)
        {
            // Index 0 becomes 994 and index 2 becomes 394. Any other value, including the
            // subcategory's fixed index, passes through unchanged.
            if (pNodeInfo.ImageIndex == 0)
                pNodeInfo.ImageIndex = 994;  // redflag

            if (pNodeInfo.ImageIndex == 2)
                pNodeInfo.ImageIndex = 394;  // green

            return pNodeInfo;
        }

        /// <summary>
        /// Is the product visible
        /// </summary>
        /// <param name="pProduct"></param>
        /// <returns></returns>
        private static bool mayShow(SdhProductModel pProduct, int pStorageAreaID, out decimal pAvail, bool pStockEnabled)
        {
            pAvail = 0.0M;

            // Without the stock licence every product is shown with a balance of 0.
            if (!pStockEnabled)
                return true;

            if (pStorageAreaID <= 0)  // Should not happen
                return true;

            if (pProduct.NeverSold) // If is a never sold item, can either be a component of a recipe, or was due to updating previously released sites
                return false;

            // Products sold only in smaller units are hidden from the list.
            if (pProduct.OnlySoldSmallerUnits)
                return false;

            if (pProduct.IsRecipe)  // Recipe - check all the recipe items
            {
                // Recipes are always shown; the loop only decides pAvail, using total balances
                // rather than storage-area ones. A small-unit ingredient is measured by its
                // master's balance and gives 0 when that cannot cover one sale. Any ingredient at
                // exactly 0 also stops at 0. Otherwise pAvail is the last ingredient's balance:
                // ingredients at 4 and 7 give 7, while 4 and 0 give 0.
                var recipeProducts = Recipes.GetRecipeProductIDs(pProduct.ProductID, Infrastructure.Common.Utilities.Methods.GetCurrentDate()).Result;

                for (int i = 0; i < recipeProducts.Count; i++)
                {
                    var rpm = SdlCache.Products.FirstOrDefault(P => P.ProductID == recipeProducts[i]);
                    if (rpm.ProductID <= 0) rpm = null;

                    if (rpm.IsSmallProduct)
                    {
                        pAvail = SdhProduct.GetCurrentBalance(rpm.MasterProductID).Result;
                        if (pAvail < rpm.SalesQuantity) // Not enough
                        {
                            pAvail = 0;
                            return true;
                        }
                    }
                    else
                    {
                        pAvail = SdhProduct.GetCurrentBalance(recipeProducts[i]).Result;
                    }

                    if (pAvail == 0)
                        return true;
                }

                return true;
            }

            // The master is read from the cache, and a cached entry with a non-positive ID counts
            // as no master.
            var MasterProduct = SdlCache.Products.FirstOrDefault(P => P.ProductID == pProduct.MasterProductID);  // Use Cache where possible
            if (MasterProduct != null && MasterProduct.ProductID <= 0) MasterProduct = null;


            // If our MasterProduct has Smallest Unit pointing to somewhere else, use that instead
            if (pProduct.MasterProductID > 0 && MasterProduct != null && MasterProduct.SmallUnitsProductID != pProduct.ProductID)
            {
                // A product whose master names a different small-units product is hidden, so only
                // the master's own small unit appears.
                return false;
            }

            if (pProduct.IsStockItem)
            {
                // Stock items read their own balance in the storage area, and small products with
                // a master read the master's balance there. Other products keep 0 and are still
                // shown.
                pAvail = SdhProduct.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID).Result;
            }
            else if (pProduct.IsSmallProduct && pProduct.MasterProductID > 0)
            {
                pAvail = SdhProduct.GetCurrentBalanceInStorageArea(pProduct.MasterProductID, pStorageAreaID).Result;
            }

            return true;
        }

    }
}
