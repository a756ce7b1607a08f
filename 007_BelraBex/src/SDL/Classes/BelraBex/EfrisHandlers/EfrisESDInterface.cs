/*
 * Validates a product, expense type or levy against EFRIS rules and then uploads it as one goods
 * entry. SaveItem first checks the required ESD fields. It then works out whether the commodity
 * category is a service, either from GetCommodityCategories or from two fixed codes when either
 * machine check returns true, and applies rules for each item type. Next it asks GetGoods whether
 * the goods code already exists remotely, which chooses the operation type. It fills in a missing
 * goods code or name from the local record, rejects codes held by another local record, and saves.
 * Finally it Base64-encodes the JSON payload for doRequest, whose message decides the result.
 */
using System;
using System.Linq;



namespace BelraBex
{
    using global::Utils;

    public partial class EfrisESDInterface
    {
        /// <summary>
        /// Returns true only when every check passes and doRequest leaves pMessage empty. Any
        /// failed check sets pMessage and returns false, and exceptions are logged and return
        /// false. pGoodService is dynamic, so its members are resolved at runtime and must match
        /// the SdhProductModel, SdlExpenseTypeModel or LevyInfo cast used below for the given
        /// pType.
        /// </summary>
        public static bool SaveItem(dynamic pGoodService, Infrastructure.Common.Enums.EfrisItemType pType, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                // Only levies must already carry an ESD name; the other types fall back to Name
                // further down.
                if (pType == Infrastructure.Common.Enums.EfrisItemType.Levy && string.IsNullOrWhiteSpace(pGoodService.ESDName))
                {
                    pMessage = "ESD Name not set.";
                    return false;
                }

                // Sent alongside the content as its description; the content itself is Base64 of
                // the plain JSON text.
                var vDataDescription = new Newtonsoft.Json.Linq.JObject
                {
                    ["codeType"] = 0,
                    ["encryptCode"] = 1,
                    ["zipCode"] = 0
                };

                var vGoodsDetails = new Newtonsoft.Json.Linq.JArray();

                if (string.IsNullOrEmpty(pGoodService.ESDMeasureUnit))
                {
                    pMessage = "ESD Measure Unit not set";
                    return false;
                }

                // Stays true for expenses and levies, since only the product branch overwrites it;
                // unitPrice later reads it together with pType.
                var vAccommodation = true;

                if (string.IsNullOrEmpty(pGoodService.ESDCategoryCode))
                {
                    pMessage = "ESD Commodity Category not set";
                    return false;
                }

                var vCategoryCode = (string)pGoodService.ESDCategoryCode;

                // When either machine check returns true, no remote lookup is made. Only these two
                // hardcoded category codes set ESDIsService, and any other code leaves its current
                // value unchanged.
                if (Infrastructure.Common.Utilities.Methods.IsLordaliaTestingPC() || Infrastructure.Common.Utilities.Methods.IsLordaliaDevelopmentPC())
                {
                    if (vCategoryCode == "50202306")
                        pGoodService.ESDIsService = false;
                    else if (vCategoryCode == "90101501")
                        pGoodService.ESDIsService = true;
                }
                else
                {
                    // GetCommodityCategories reports failure through pMessage, so a non-empty
                    // message after the call aborts the save.
                    var vCategories = GetCommodityCategories(SdlCache.ActiveVenue, SdlCache.Interfaces, out pMessage);

                    if (!string.IsNullOrEmpty(pMessage))
                        return false;

                    var vCategory = vCategories.FirstOrDefault(C => C["commodityCategoryCode"].ToString() == vCategoryCode);

                    // The second test re-reads the matched entry's code as a string value before
                    // trusting the match.
                    if (vCategory == null || vCategory["commodityCategoryCode"].GetValue<string>() != vCategoryCode)
                    {
                        pMessage = "Could not find Commodity Category " + vCategoryCode + " in EFRIS";
                        return false;
                    }

                    // A serviceMark of "101" sets ESDIsService; any other value clears it.
                    pGoodService.ESDIsService = vCategory["serviceMark"].GetValue<string>() == "101";
                }


                // Expense types are accepted only when their category is a service.
                if (pType == Infrastructure.Common.Enums.EfrisItemType.Expense)
                {
                    if (!pGoodService.ESDIsService)
                    {
                        pMessage = "Commodity Category Code " + vCategoryCode + " is not set as a service in EFRIS";
                        return false;
                    }
                }
                else if (pType == Infrastructure.Common.Enums.EfrisItemType.Product)
                {
                    var vProduct = (Infrastructure.Common.Models.SdhProductModel)pGoodService;
                    // vAccommodation takes the result of IsTypeNonAccommodation for the product's
                    // type ID.
                    vAccommodation = SdhProductType.IsTypeNonAccommodation(vProduct.ProductTypeID);

                    // Example: with vAccommodation false and ESDIsService false the product is
                    // rejected. With vAccommodation false and ESDIsService true, none of the
                    // checks below run.
                    if (!vProduct.ESDIsService && !vAccommodation)
                    {
                        pMessage = "Commodity Category Code " + vCategoryCode + " is not set as a service in EFRIS.";
                        return false;
                    }
                    else if (vAccommodation)
                    {
                        // A service category is refused if the product can be purchased, is never
                        // sold, or is stock-controlled.
                        if (vProduct.ESDIsService)
                        {
                            if (vProduct.CanBePurchased)
                            {
                                pMessage = "Commodity Category Code " + vCategoryCode + " is set as a service in EFRIS while can be purchased is set.";
                                return false;
                            }
                            if (vProduct.NeverSold)
                            {
                                pMessage = "Commodity Category Code " + vCategoryCode + " is set as a service in EFRIS while can be sold is not set.";
                                return false;
                            }
                            if (vProduct.IsStockItem)
                            {
                                pMessage = "Commodity Category Code " + vCategoryCode + " is set as a service in EFRIS while Stock control is set.";
                                return false;
                            }
                        }
                        else
                        {
                            // A non-service product must be at least one of purchasable, sellable
                            // or stock-controlled.
                            if (!vProduct.CanBePurchased && vProduct.NeverSold && !vProduct.IsStockItem)
                            {
                                pMessage = "Commodity Category Code " + vCategoryCode + " is not set as a service in EFRIS\nand product is not set as can be sold or can be purchased or Stock Control.";
                                return false;
                            }
                        }

                        // A never-sold product gets price 1 written to its record, which later
                        // becomes unitPrice "1.00".
                        if (vProduct.NeverSold)
                            pGoodService.Price = 1;
                    }
                }



                // Chooses operationType: "101" when no remote good with this code is found, "102"
                // when one is.
                var vUploadGoodsCode = true;

                if (!string.IsNullOrEmpty(pGoodService.ESDGoodsCode))
                {
                    // The loop below still compares goodsCode exactly before treating the code as
                    // already uploaded.
                    Newtonsoft.Json.Linq.JArray vGood = GetGoods(SdlCache.ActiveVenue, SdlCache.Interfaces, out pMessage, pGoodService.ESDGoodsCode);

                    if (!string.IsNullOrEmpty(pMessage))
                        return false;

                    if (!ExtensionMethods.IsNullOrEmpty(vGood))
                    {
                        foreach (Newtonsoft.Json.Linq.JObject vGoodGood in vGood)
                        {
                            if (vGoodGood["goodsCode"].ToString() == pGoodService.ESDGoodsCode)
                            {
                                vUploadGoodsCode = false;
                                break;
                            }
                        }
                    }
                }



                var vSave = false;

                // Without a code, the record's own ID becomes the goods code. vUploadGoodsCode
                // stays true, so the item is sent with "101".
                if (string.IsNullOrEmpty(pGoodService.ESDGoodsCode))
                {
                    if (pType == Infrastructure.Common.Enums.EfrisItemType.Product)
                        pGoodService.ESDGoodsCode = pGoodService.ProductID.ToString();
                    else if (pType == Infrastructure.Common.Enums.EfrisItemType.Expense)
                        pGoodService.ESDGoodsCode = pGoodService.ExpenseTypeID.ToString();
                    else if (pType == Infrastructure.Common.Enums.EfrisItemType.Levy)
                        pGoodService.ESDGoodsCode = pGoodService.mLevyID.ToString();

                    vSave = true;
                }

                // In practice this fallback applies only to products and expenses, because levies
                // without ESDName were rejected at the start.
                if (string.IsNullOrEmpty(pGoodService.ESDName))
                {
                    pGoodService.ESDName = pGoodService.Name;
                    vSave = true;
                }




                // Rejects a goods code already held by a different local record of the same type,
                // comparing IDs so the record does not match itself. Example: product 12 with code
                // "7" is refused if product 30 also has code "7".
                if (!string.IsNullOrEmpty(pGoodService.ESDGoodsCode))
                {
                    string vName = "";
                    if (pType == Infrastructure.Common.Enums.EfrisItemType.Expense)
                        vName = SdlCache.ExpenseTypes.FirstOrDefault(ex => ex.ESDGoodsCode == pGoodService.ESDGoodsCode && ex.ExpenseTypeID != pGoodService.ExpenseTypeID)?.Name ?? "";
                    else if (pType == Infrastructure.Common.Enums.EfrisItemType.Product)
                        vName = SdlCache.Products.FirstOrDefault(pr => pr.ESDGoodsCode == pGoodService.ESDGoodsCode && pr.ProductID != pGoodService.ProductID)?.Name ?? "";
                    else if (pType == Infrastructure.Common.Enums.EfrisItemType.Levy && !SdlCache.ListIsNullOrEmpty(SdlCache.Levies))

                    {
                        var vLevy = SdlCache.Levies.FirstOrDefault(lv => lv.ESDGoodsCode == pGoodService.ESDGoodsCode && lv.mLevyID != pGoodService.mLevyID);
                        vName = vLevy.mName ?? "";
                    }

                    if (!string.IsNullOrEmpty(vName))
                    {
                        pMessage += string.Format("Goods Code '{0}' already exists on '{1}'", pGoodService.ESDGoodsCode, vName);
                        return false;
                    }
                }




                // Persists only when a code or name was filled in above, before the upload, so the
                // local record holds the values that are sent. Each .Wait() blocks until that
                // async save completes.
                if (vSave)
                {
                    if (pType == Infrastructure.Common.Enums.EfrisItemType.Product)
                        SdhProduct.Save((Infrastructure.Common.Models.SdhProductModel)pGoodService, null, null).Wait();
                    else if (pType == Infrastructure.Common.Enums.EfrisItemType.Expense)
                        SdlExpenseType.Save((Infrastructure.Common.Models.SdlExpenseTypeModel)pGoodService, -1).Wait();
                    else if (pType == Infrastructure.Common.Enums.EfrisItemType.Levy)
                        SdhLevies.Save((Infrastructure.Common.Structs.LevyInfo)pGoodService).Wait();
                }




                // unitPrice is the price rounded to two decimals away from zero, sent as text,
                // only for products with vAccommodation true. For example 12.125 becomes "12.13".
                // Every other case sends the number 1. Currency comes from the cached interface
                // settings, and the fixed "102" and empty fields are the same for every item.
                var vData = new Newtonsoft.Json.Linq.JObject
                {
                    ["operationType"] = vUploadGoodsCode ? "101" : "102",
                    ["goodsName"] = pGoodService.ESDName,
                    ["commodityCategoryId"] = pGoodService.ESDCategoryCode,
                    ["goodsCode"] = pGoodService.ESDGoodsCode,
                    ["measureUnit"] = pGoodService.ESDMeasureUnit,

                    ["unitPrice"] = vAccommodation && pType == Infrastructure.Common.Enums.EfrisItemType.Product ? Math.Round(pGoodService.Price, 2, MidpointRounding.AwayFromZero).ToString("0.00") : 1,

                    ["haveExciseTax"] = "102",
                    ["stockPrewarning"] = "0",
                    ["havePieceUnit"] = "102",
                    ["pieceMeasureUnit"] = "",
                    ["pieceUnitPrice"] = "",
                    ["packageScaledValue"] = "",
                    ["pieceScaledValue"] = "",
                    ["exciseDutyCode"] = "",
                    ["haveOtherUnit"] = "102",
                    ["currency"] = SdlCache.Interfaces.ESDCurrency
                };

                // The upload sends an array holding just this one entry.
                vGoodsDetails.Add(vData);

                // This string is both encoded into content and passed to doRequest as a separate
                // argument.
                var vGoodPayload = vGoodsDetails.ConvertJsonToString();

                // doRequest's outcome is seen only through pMessage, which it overwrites and which
                // decides the final return value.
                doRequest
                (

                    new Newtonsoft.Json.Linq.JObject
                    {
                        ["content"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(vGoodPayload)),
                        ["dataDescription"] = vDataDescription
                    },

                    SdlCache.ActiveVenue,
                    SdlCache.Interfaces,
                    getUserName(SdlCache.ActiveVenue.InterfaceUserID),
                    InterfaceCode.GoodsUpload,

                    vGoodPayload,

                    out pMessage
                );


            }
            catch (Exception vEx)
            {
                // pMessage keeps whatever it held when the exception occurred, so a caller may get
                // false with an empty message.
                Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.Error, vEx, category: Infrastructure.Common.Enums.LordaliaLogCategory.Communication);
                return false;
            }


            // An empty message from doRequest, or from the last step reached, means success.
            return string.IsNullOrEmpty(pMessage);
        }
    }
}
