/*
 * Uploads goods or expense types to the ESD interface as a GoodsUpload request. Items without a
 * measure unit or category code are skipped. An item whose code already appears in pGoods is sent
 * as a modification, and any other item is sent as an addition. Missing codes and names are filled
 * in from the item and saved back before sending. The JSON array of items is Base64-encoded and
 * passed to doRequest, and its out message decides the result.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Net.Http;
using System.Text;
using Utils;

namespace BelraBex
{
    public partial class EfrisESDInterface
    {
        // LORDALIA-49867 GoodsUpload
        public static bool PostGoods(dynamic pGoodServices, JArray pGoods, bool pIsExpense, out string pMessage)
        {
            // Cleared first so that every early return and the final check begin with no message.
            pMessage = string.Empty;

            try
            {
                // These flags go in the request next to the encoded content.
                JObject dataDescription = new JObject
                {
                    { "codeType", 0 },
                    { "encryptCode", 1 },
                    { "zipCode", 0 }
                };

                JArray goodsToUpload = new JArray();

                // pGoodServices is dynamic, so the member lookups below are resolved at run time,
                // and each item must expose the properties used here.
                for (int i = 0; i < pGoodServices.Count; i++)
                {
                    // LORDALIA-49867, notes: skip anything without a valid ESD measure unit or service code
                    if (string.IsNullOrEmpty(pGoodServices[i].ESDMeasureUnit))
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.EFRiS, "EFRIS PostGoods: Skipping item with no ESD measure unit - " + pGoodServices[i].Name);
                        continue;
                    }

                    if (string.IsNullOrEmpty(pGoodServices[i].ESDCategoryCode))
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.EFRiS, "EFRIS PostGoods: Skipping item with no ESD category code - " + pGoodServices[i].Name);
                        continue;
                    }

                    // LORDALIA-49870: An ESD code that already exists is modified rather than added again.
                    bool addItem = true;
                    // The existing-code check runs before a missing code is generated. An item
                    // that arrives with no code therefore always stays an addition ("101").
                    if (!string.IsNullOrEmpty(pGoodServices[i].ESDGoodsCode) && !pGoods.IsNullOrEmpty())
                    {
                        foreach (JObject existingItem in pGoods)
                        {
                            if (existingItem["goodsCode"].ToString() == pGoodServices[i].ESDGoodsCode)
                            {
                                addItem = false;
                                break;
                            }
                        }
                    }

                    // LORDALIA-49882: If it doesn't have one, use the item's ID. Must be consistent so it gets updated if it already exists in AdminRosy
                    bool createESDgoodsCode = false;
                    // Expense types use ExpenseTypeID and products use ProductID. For example, a
                    // product with ProductID 42 and no code gets "42". Taking the code from the ID
                    // keeps it the same on each upload.
                    if (string.IsNullOrEmpty(pGoodServices[i].ESDGoodsCode))
                    {
                        if (pIsExpense)
                            pGoodServices[i].ESDGoodsCode = pGoodServices[i].ExpenseTypeID.ToString();
                        else
                            pGoodServices[i].ESDGoodsCode = pGoodServices[i].ProductID.ToString();

                        createESDgoodsCode = true;
                    }

                    // A missing name also sets the save flag, so a filled-in name is saved even
                    // when the code already existed.
                    if (string.IsNullOrEmpty(pGoodServices[i].ESDName))
                    {
                        pGoodServices[i].ESDName = pGoodServices[i].Name;
                        createESDgoodsCode = true;
                    }

                    // The generated code and name are saved before the request is built. Each save
                    // is awaited with Wait(), so this method blocks on it, and a failed save ends
                    // up in the catch.
                    if(createESDgoodsCode)
                    {
                        if (pIsExpense)
                        {
                            SdlExpenseType.Save((SdlExpenseTypeModel)pGoodServices[i], -1).Wait();
                        }
                        else
                        {
                            SdhProduct.Save((SdhProductModel)pGoodServices[i], null, null).Wait();
                        }
                    }

                    // Only the name, category, code and measure unit change per item. The other
                    // fields are fixed values.
                    JObject productDetails = new JObject
                    {
                        { "operationType", (addItem ? "101" : "102") },
                        { "goodsName", pGoodServices[i].ESDName },
                        { "commodityCategoryId", pGoodServices[i].ESDCategoryCode },
                        { "goodsCode", pGoodServices[i].ESDGoodsCode },
                        { "measureUnit", pGoodServices[i].ESDMeasureUnit },
                        // LORDALIA-49924
                        { "unitPrice", 1 },
                        { "haveExciseTax", "102" },
                        { "stockPrewarning", "0"}, // Stock alert
                        // The following are all the same for GoodsUpload, but could be set LoveRosy side for InputItemQuerier where they would be different
                        { "havePieceUnit", "102"},
                        { "pieceMeasureUnit", ""},
                        { "pieceUnitPrice", ""},
                        { "packageScaledValue", ""},
                        { "pieceScaledValue", ""},
                        { "exciseDutyCode", ""},
                        { "haveOtherUnit", "102"},
                        { "currency", SdlCache.Interfaces.ESDCurrency}
                    };
                    // Only items that passed both skip checks reach this line.
                    goodsToUpload.Add(productDetails);
                }

                // When every item was skipped, nothing is sent and the caller gets an explanatory
                // message.
                if (goodsToUpload.IsNullOrEmpty())
                {
                    pMessage = "Posting failed:\r\nNo items found with both Measurement Unit and Service Code specified.";
                    return false;
                }

                // The plain JSON text is kept and also passed to doRequest, alongside the encoded
                // copy.
                string sRequest = goodsToUpload.ConvertJsonToString();
                
                // encode
                JObject request = new JObject
                {
                    { "content", Convert.ToBase64String(Encoding.UTF8.GetBytes(sRequest)) },
                    { "dataDescription", dataDescription }
                };

                // The result of doRequest is not checked. Success is judged only from the message
                // it writes to pMessage.
                doRequest(request, SdlCache.ActiveVenue, SdlCache.Interfaces, getUserName(SdlCache.ActiveVenue.InterfaceUserID), InterfaceCode.GoodsUpload, sRequest, out pMessage);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the saves or doRequest, is logged and reported
                // as failure.
                CustomLogger.CreateLog(-1, LordaliaLogType.EFRiS, ex);
                return false;
            }

            // True only when doRequest left no message.
            return string.IsNullOrEmpty(pMessage);
        }
    }
}
