/*
 * Builds and edits the "do not summarise" list held in the cached invoice layout.
 * RefreshInvoiceSetupDoNotSummarise turns the layout's entries into display rows, and
 * AddProdOrCatInvoiceSetupDoNotSummarise lists the products or product types of one venue that may
 * be added. The add and remove methods store each SdhInvoiceLayout result back in
 * SdlCache.InvoiceLayout and call Save only when that result reports Saved. All members are static
 * and share SdlCache.InvoiceLayout, so the refresh shows whatever the add and remove methods last
 * stored there.
 */
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex
{
    public class InvoiceLayout
    {

        /// <summary>
        /// Each layout entry gives at most one row, and a positive product ID takes precedence over
        /// the product type ID. Entries with neither ID positive are skipped. Tag holds the chosen
        /// ID and Type holds "product" or "productType", which RemoveDoNotSummariseInvoice later
        /// checks. If the cached list is null, the result is an empty list rather than null.
        /// </summary>
        public static List<InvoiceSetupDoNotSummarizeModel> RefreshInvoiceSetupDoNotSummarise()
        {
            List<InvoiceSetupDoNotSummarizeModel> temp = new List<InvoiceSetupDoNotSummarizeModel>();

            if (SdlCache.InvoiceLayout.InvoiceLayouts != null)
            {
                foreach (InvoiceLayoutInfo item in SdlCache.InvoiceLayout.InvoiceLayouts)
                {
                    if (item.mProductID > 0)
                    {
                        temp.Add(new InvoiceSetupDoNotSummarizeModel()
                        {
                            Name = (SdhProduct.GetProductName(item.mProductID)),
                            Description = (SdhProduct.GetProductDescription(item.mProductID)),
                            Type = "product",
                            Tag = item.mProductID
                        });
                    }
                    else if (item.mProductTypeID > 0)
                    {
                        temp.Add(new InvoiceSetupDoNotSummarizeModel()
                        {
                            Name = (SdhProductType.GetName(item.mProductTypeID)),
                            Description = (SdhProductType.GetDescription(item.mProductTypeID)),
                            Type = "productType",
                            Tag = item.mProductTypeID
                        });
                    }
                }
            }
            return temp;
        }


        /// <summary>
        /// pProduct chooses between the cached products and the cached product types. Only active
        /// rows of pActiveVenueID whose ID is 1000 or more are returned. Products that SdhProduct
        /// reports as accommodation or conference are also left out. For example, an active product
        /// with ID 999 in this venue is never listed.
        /// </summary>
        public static List<AddDoNotSummariseProdOrCat> AddProdOrCatInvoiceSetupDoNotSummarise(bool pProduct, int pActiveVenueID)
        {
            List<AddDoNotSummariseProdOrCat> temp = new List<AddDoNotSummariseProdOrCat>();


            if (pProduct == true)
            {
                foreach (var prod in SdlCache.Products)
                {
                    if (prod.VenueID == pActiveVenueID && prod.IsActive && prod.ProductID >= 1000 && !SdhProduct.IsAccommodation(prod.ProductID) && !SdhProduct.IsConference(prod.ProductID))
                    {
                        temp.Add(new AddDoNotSummariseProdOrCat()
                        {
                            ID = prod.ProductID,
                            Name = prod.Name,
                            Description = prod.Description
                        });
                    }
                }
            }

            else
            {
                foreach (var prodType in SdlCache.ProductTypes)
                {
                    if (prodType.VenueID == pActiveVenueID && prodType.IsActive && prodType.ProductTypeID >= 1000)
                    {
                        temp.Add(new AddDoNotSummariseProdOrCat()
                        {
                            ID = prodType.ProductTypeID,
                            Name = prodType.Name,
                            Description = prodType.Description
                        });
                    }
                }
            }
            return temp;
        }

        /// <summary>
        /// The add call's result replaces the cached layout, and Save runs only if that result has
        /// Saved set. The value returned is the Saved flag of whatever ends up in the cache, so
        /// false means the add result or the save came back unsaved.
        /// </summary>
        public static async Task<bool> DoNotSummariseAddSave(bool pProduct, int pID)
        {

            if (pProduct == true)
            {
                SdlCache.InvoiceLayout = SdhInvoiceLayout.AddNewProductID(SdlCache.InvoiceLayout, pID);
            }
            else
            {
                SdlCache.InvoiceLayout = SdhInvoiceLayout.AddNewProductTypeID(SdlCache.InvoiceLayout, pID);
            }

            if (SdlCache.InvoiceLayout.Saved)
            {
                SdlCache.InvoiceLayout = await SdhInvoiceLayout.Save(SdlCache.InvoiceLayout);
            }

            return SdlCache.InvoiceLayout.Saved;
        }

        /// <summary>
        /// Every row in pList whose Tag equals pID is removed: by product ID when its Type is
        /// "product", by product type ID for any other Type. removed keeps only the Saved flag of
        /// the last match. The layout is saved once, after the loop. With no match, nothing changes
        /// and false is returned.
        /// </summary>
        public static async Task<bool> RemoveDoNotSummariseInvoice(int pID, string pType, List<InvoiceSetupDoNotSummarizeModel> pList)
        {
            bool removed = false;

            for (int i = 0; i < pList.Count; i++)
            {
                if (pID == pList[i].Tag)
                {
                    if (pList[i].Type == "product")
                    {
                        SdlCache.InvoiceLayout = SdhInvoiceLayout.RemoveProductID(SdlCache.InvoiceLayout, pList[i].Tag);
                    }
                    else
                    {
                        SdlCache.InvoiceLayout = SdhInvoiceLayout.RemoveProductTypeID(SdlCache.InvoiceLayout, pList[i].Tag);
                    }

                    removed = SdlCache.InvoiceLayout.Saved;
                }
            }

            if (removed)
            {
                SdlCache.InvoiceLayout = await SdhInvoiceLayout.Save(SdlCache.InvoiceLayout);
            }

            return removed;
        }
    }
}
