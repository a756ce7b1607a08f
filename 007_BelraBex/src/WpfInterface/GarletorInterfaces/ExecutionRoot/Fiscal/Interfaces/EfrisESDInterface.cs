/*
 * Matches the active venue's products and expense types to the ESD goods list and saves ESD name,
 * unit and category onto each. DoMapping checks the venue VAT number against the taxpayer
 * register, validates the current mapping, and fetches goods. It then copies products and expenses
 * into arrays for doMapping, which saves each item. When an ESD currency is configured, it reloads
 * the ESD items and posts them. Finally it re-runs validation with true.
 */
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class EfrisESDInterface
    {
        public static bool DoMapping(SdlInterfacesModel pInterfaceSettings, out string pMessage)
        {
            pMessage = "";

            //validate vat number against the ESD taxpayer register
            if (string.IsNullOrEmpty(GarletorCache.ActiveVenue.VATRegNo)) { pMessage = "Vat registration number not set"; return false; }
            // A register lookup returning no BuyerRegName means the TPIN is unknown, so mapping
            // stops here.
            if (string.IsNullOrEmpty(ValidateTaxPayer(GarletorCache.ActiveVenue.VATRegNo).BuyerRegName)) { pMessage = "Taxpayer with TPIN (" + GarletorCache.ActiveVenue.VATRegNo + ") not found"; return false; }

            List<SdhProductModel> Products = null;
            List<SdlExpenseTypeModel> Expenses = null;
            GarletorCache.ESDCommodityCategories = null;
            // Products and Expenses start null and are expected to be filled through the ref
            // arguments.
            if (!validateProductMapping(ref Products, ref Expenses, false, out pMessage)) return false;
            Newtonsoft.Json.Linq.JArray goodsArr = GetGoods(GarletorCache.ActiveVenue, pInterfaceSettings, out pMessage, "");
            // GetGoods reports failure only through a non-empty pMessage, not a null result.
            if (!string.IsNullOrEmpty(pMessage)) return false;

            // doMapping reads Length through dynamic binding, so it needs arrays; a List has only
            // Count and would fail at runtime.
            var prods = new SdhProductModel[Products.Count];
            Products.CopyTo(prods); //get a copy not a ref
            var expenses = new SdlExpenseTypeModel[Expenses.Count];
            Expenses.CopyTo(expenses); //get a copy not a ref

            // Wait blocks until every save finishes, so the reloads below read the updated rows.
            doMapping(prods, null, goodsArr, false).Wait();
            doMapping(expenses, null, goodsArr, true).Wait();

            if (string.IsNullOrEmpty(GarletorCache.Interfaces.ESDCurrency))
            {
                // Without a currency, nothing is posted; only the final validation runs.
                return validateProductMapping(ref Products, ref Expenses, true, out pMessage);
            }

            Products = SdhProduct.LoadAllESDProducts().Result;
            if (!PostGoods(Products, goodsArr, false, out pMessage)) return false;

            Expenses = SdlExpenseType.LoadAllForESD().Result;
            if (!PostGoods(Expenses, goodsArr, true, out pMessage)) return false;

            return validateProductMapping(ref Products, ref Expenses, true, out pMessage);
        }

        private static async Task doMapping(dynamic pProds, JArray pCategories, JArray pGoods, bool isExpense = false)
        {
            for (int i = 0; i < pProds.Length; i++)
            {
                if (!pGoods.IsNullOrEmpty())
                {
                    foreach (JObject o in pGoods)
                    {
                        // Only the first goods entry with a matching code is applied; items with
                        // no match are left unchanged and unsaved.
                        if (pProds[i].ESDGoodsCode == o["goodsCode"].ToString())
                        {
                            pProds[i].ESDName = o["goodsName"].ToString();
                            pProds[i].ESDMeasureUnit = o["measureUnit"].ToString();
                            pProds[i].ESDCategoryCode = o["commodityCategoryCode"].ToString();

                            if (isExpense)
                            {
                                await SdlExpenseType.Save((SdlExpenseTypeModel)pProds[i], -1);
                                break;
                            }

                            await SdhProduct.Save((SdhProductModel)pProds[i], null, null);

                            break;
                        }
                    }
                }
            }
        }
    }
}
