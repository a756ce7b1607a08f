/*
 * Builds a two-level tree: each recipe becomes a parent RecipeNode, and the products it uses
 * become its ProductNodeInfo children. GetRecipeTreeView loads the recipes and gathers their IDs.
 * It then fetches the products for all of them in one call, filters the recipes by name and groups
 * the products under each recipe by RecipeId. getRecipeNode copies the recipe into the
 * RecipeStruct carried as the node's data. getProductNodes formats each product's display text,
 * moving large quantities to a bigger unit and adding the unit count and cost. Each failure is
 * rethrown wrapped, with a message naming the step that failed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public class RecipeNodes
    {       
        /// <summary>
        /// Returns one node per recipe whose name contains pSearchStr, ignoring case. A null or
        /// empty search returns every loaded recipe, and the list is empty when none match.
        /// </summary>
        public static async Task<List<RecipeNode>> GetRecipeTreeView(string pSearchStr)
        {
            List<RecipeNode> Menus = new List<RecipeNode>();

            try
            {
                //Get Recipes
                List<WebRecipeStruct> webRecipes = Recipes.LoadAllWebRecipes(true, Methods.GetCurrentDate());
                // The IDs are collected so the products for all recipes come back in a single
                // query rather than one query per recipe.
                List<int> recipeIDs = new List<int>();
                webRecipes.ForEach(R => recipeIDs.Add(R.RecipeID));

                //Get Products related to recipe
                List<RecipeProductDetails> Products = await Recipes.GetRecipeProducts(-1, Methods.GetCurrentDate(), recipeIDs);

                #region Loop through recipes and add as parents and products as children
                foreach (WebRecipeStruct R in webRecipes)
                {
                    // Both strings are lowercased before Contains, so searching "SAUCE" matches
                    // "Tomato sauce".
                    if (String.IsNullOrEmpty(pSearchStr) || R.Name.ToLower().Contains(pSearchStr.ToLower()))
                    {
                        RecipeNode data = new RecipeNode();
                        // A null product result is treated as no products, so every node still
                        // gets a non-null product list.
                        List<RecipeProductDetails> RecipeProducts = (Products == null) ? new List<RecipeProductDetails>() : Products.FindAll(RP => RP.RecipeId == R.RecipeID);

                        //Setting Labels
                        data.Label = R.Name + " (Cost: " + R.CostPrice.ToString(SdlCache.ActiveVenue.CurrencySymbol + " 0.00") + ") " + ((R.CostPriceDate > System.Data.SqlTypes.SqlDateTime.MinValue) ? R.CostPriceDate.ToString("dd/MM/yyyy HH:mm") + "*" : "");
                        data.Data = getRecipeNode(R, RecipeProducts);

                        // Recipes with no products still get an empty Children list instead of
                        // null.
                        if (RecipeProducts.Count > 0)
                        {
                            data.Children = getProductNodes(RecipeProducts);
                        }
                        else
                        {
                            data.Children = new List<ProductNodeInfo>();
                        }
                        Menus.Add(data);
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Recipe Treeview Data", ex);
            }
            return Menus;
        }

        /// <summary>
        /// Populate RecipeStruct object with recipe info and products
        /// </summary>
        /// <param name="pRecipe"></param>
        /// <param name="pProducts"></param>
        /// <returns></returns>
        static RecipeStruct getRecipeNode(WebRecipeStruct pRecipe, List<RecipeProductDetails> pProducts)
        {
            try
            {
                RecipeStruct recipe = new RecipeStruct();
                
                recipe.RecipeID = pRecipe.RecipeID;
                recipe.Name = pRecipe.Name;
                recipe.CostPrice = pRecipe.CostPrice;
                recipe.Products = (pProducts == null) ? new List<RecipeProductDetails>() : pProducts;
                recipe.CostPriceDate = pRecipe.CostPriceDate;
                recipe.ProductTypeID = pRecipe.ProductTypeID;

                return recipe;
            }
            catch (Exception ex)
            {                
                throw new Exception("Could not get Recipe Node Data", ex);                
            }
        }

        /// <summary>
        /// Populate Product nodes object with product nodes
        /// </summary>
        /// <param name="pProducts"></param>
        /// <returns></returns>
        static List<ProductNodeInfo> getProductNodes(List<RecipeProductDetails> pProducts)
        {            
            // Builds one labelled node per product, in input order. Each product's details come
            // from its own SdhProduct.GetProduct lookup, and a failure on any product stops the
            // whole list.
            List<ProductNodeInfo> lstProducts = new List<ProductNodeInfo>();

            try
            {
                foreach (RecipeProductDetails R in pProducts)
                {
                    SdhProductModel Product = SdhProduct.GetProduct(R.ProductId);
                    decimal qty = R.Qty;
                    decimal convertedQty = qty;
                    string measureType = "";
                    // Volume and weight quantities of 1000 or more are shown in the next larger
                    // unit: a volume qty of 1500 becomes 1.5 litre, while a weight qty of 999
                    // stays 999 gram. Other measurement types keep the raw quantity with no unit
                    // name.
                    if (Product.MeasurementTypeID == (int)Infrastructure.Common.Enums.MeasurementTypes.Volume)
                    {
                        if (convertedQty < 1000)
                        {
                            measureType = "ml";
                        }
                        else if (convertedQty >= 1000)
                        {
                            convertedQty = qty / 1000;
                            measureType = "litre";
                        }
                    }
                    else if (Product.MeasurementTypeID == (int)Infrastructure.Common.Enums.MeasurementTypes.Weight)
                    {
                        if (convertedQty < 1000)
                        {
                            measureType = "gram";
                        }
                        else if (convertedQty >= 1000)
                        {
                            convertedQty = qty / 1000;
                            measureType = "kg";
                        }
                    }
                    // The text built so far ends with an open parenthesis that each switch branch
                    // closes, for example "Milk (1.5". The "0.##" format drops trailing zeros, so
                    // 2.00 shows as 2.
                    string nodeName = Product.Name + ((Product.IsRecipe == true) ? " (Recipe)" : "") + " (" + convertedQty.ToString("0.##");
                    Infrastructure.Common.Enums.MeasurementTypes measureID = (Infrastructure.Common.Enums.MeasurementTypes)Product.MeasurementTypeID;
                    try
                    {
                        var Label = "";
                        switch (measureID)
                        {
                            case Infrastructure.Common.Enums.MeasurementTypes.Volume:
                                // The number shown is R.Units, but whether it reads "Unit" or
                                // "Units" depends on qty divided by SalesQuantity: a qty of 1500
                                // with a SalesQuantity of 750 gives 2, so "Units". When
                                // SalesQuantity is zero or less, a fixed divisor is used instead,
                                // which avoids dividing by zero.
                                if (Product.SalesQuantity > decimal.Zero)
                                {
                                    nodeName += " " + measureType + " - " + R.Units.ToString("0.##") + ((qty / Product.SalesQuantity) > 1 ? " Units)" : " Unit)");
                                }
                                else
                                {
                                    nodeName += " " + measureType + " - " + R.Units.ToString("0.##") + ((qty / 1000) > 1 ? " Units)" : " Unit)");
                                }
                                break;
                            case Infrastructure.Common.Enums.MeasurementTypes.Weight:
                                if (Product.SalesQuantity > decimal.Zero)
                                {
                                    nodeName += " " + measureType + " - " + R.Units.ToString("0.##") + ((qty / Product.SalesQuantity) > 1 ? " Units)" : " Unit)");
                                }
                                else
                                {
                                    // The weight fallback divides by 1000000, where the volume
                                    // fallback divides by 1000.
                                    nodeName += " " + measureType + " - " + R.Units.ToString("0.##") + ((qty / 1000000) > 1 ? " Units)" : " Unit)");
                                }
                                break;
                            default:
                                // Other types show no measure name and no unit count, only the
                                // word chosen by whether qty is greater than 1.
                                nodeName += " - " + ((qty > 1) ? " Units)" : " Unit)"); 
                                break;
                        }
                        Label = " (Cost: " + R.CostPrice.ToString(SdlCache.ActiveVenue.CurrencySymbol + " 0.00") + ")";
                        nodeName += Label;

                        // Qty is stored unconverted, so a node labelled 1.5 litre still carries
                        // 1500. IsRecipe comes from the recipe line, not from the looked-up
                        // product used in the label.
                        lstProducts.Add(new ProductNodeInfo
                            {
                                Name = nodeName,
                                ProductID = R.ProductId,
                                CostPrice = R.CostPrice,
                                Qty = R.Qty,
                                Units = R.Units,
                                MeasurementTypeID = (int)measureID,
                                IsRecipe = R.IsRecipe
                            });
                    }
                    catch (Exception ex)
                    {
                        // Errors here are wrapped once in this catch and again by the outer one,
                        // so callers get two layers above the underlying exception.
                        throw new Exception("Could not load all recipes", ex);
                    }

                }
                return lstProducts;
            }
            catch (Exception ex)
            {                
                throw new Exception("Could not get Product Node Data", ex);                
            }
        }
    }
}
