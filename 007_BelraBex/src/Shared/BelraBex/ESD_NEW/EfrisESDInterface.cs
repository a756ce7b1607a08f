/*
 * Connects invoices, goods-received orders and product data to the EFRIS ESD service through JSON
 * requests made with doRequest. Most requests Base64-encode a UTF-8 JSON payload into a "content"
 * field, next to a "dataDescription" block of codeType, encryptCode and zipCode flags. SignInvoice
 * logs in for a private key, signs the given invoice and, if that works, signs any unsigned
 * invoices and then any unsigned credit notes. Goods and commodity categories are read page by
 * page until a short page ends the data, and categories are cached in SdlCache. UpdateStock turns
 * received quantities and tax-inclusive prices into ESD units and stores a posted date so that a
 * posted order is not sent again.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using static BelraBex.GoodsReceived;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Serialization;
using Utils;
//using Infrastructure.HelperMethods;
using System.Diagnostics;
//using Infrastructure.AdminInterface;
using Infrastructure.Common.Enums;
//using Infrastructure.Common.Model;

#endregion

namespace BelraBex
{
    public partial class EfrisESDInterface
    {
        /// <summary>
        /// Named boolean values for a padding choice: OAEP is true and PKCS#1 is false.
        /// </summary>
        public const bool OAEP_PADDING = true;
        public const bool PKCS1_PADDING = false;

        /// <summary>
        /// Signs one invoice or credit note, then signs the older unsigned documents since
        /// SdlCache.Interfaces.ESDStartDate with the same private key. Both sweeps run only when
        /// the current document was signed, so a failed login or signing leaves the backlog for a
        /// later call.
        /// </summary>
        public static async Task SignInvoice(SdhInvoiceModel pInvoice, int pExpTransID, SdhTransactionModel pTran, SdlVenueInfoModel pActiveVenue, int pActiveUserID, string pReason)
        {
            // ESD - Not for Sales Order - Only Credit Notes & Invoices
            if (SdlCache.ListIsNullOrEmpty(pInvoice.Transactions))
            {
                // An invoice with no transactions is not signed, and the method returns before
                // logging in.
                return;
            }

            // ESD - For pay later transactions dont sign the invoice - They will be signed when the actual transaction is done.
            if (pTran != null)
            {
                // Any non-null transaction ends the call here, so only calls with pTran null go on
                // to log in.
                return;
            }

            var lPrivateKey = string.Empty;
            // logIn reports success through its return value and hands back the key through the
            // out parameter; a false result ends the call with nothing signed.
            var isLoggedIn = logIn(pActiveVenue, pActiveUserID, out lPrivateKey);
            if (!isLoggedIn)
            {
                return;
            }

            // ESD - Sign the invoice with the above private key
            var isSigend = await signInvoice(pInvoice, pExpTransID, pTran, pActiveVenue, pActiveUserID, lPrivateKey, pReason);
            // The backlog sweep depends on this result; the sweep's own results are not checked,
            // so one failing document does not stop the others.
            if (isSigend)
            {
                // ESD - sign all unsigned invoices
                var invoices = await SdhInvoice.getUnsignedESDInvoices(SdlCache.Interfaces.ESDStartDate);
                if (!SdlCache.ListIsNullOrEmpty(invoices))
                {
                    foreach (var inv in invoices)
                    {
                        // Backlog invoices are signed with pExpTransID -1 and no transaction.
                        await signInvoice(inv, -1, null, pActiveVenue, pActiveUserID, lPrivateKey, pReason);
                    }
                }

                //ESD - sign all unsigned credit notes
                invoices = await SdhInvoice.getUnsignedESDCredNotes(SdlCache.Interfaces.ESDStartDate);
                if (!SdlCache.ListIsNullOrEmpty(invoices))
                {
                    foreach (var inv in invoices)
                    {
                        await signInvoice(inv, 1, null, pActiveVenue, pActiveUserID, lPrivateKey, pReason);
                    }
                }
            }



        }

        #region ESD 

        /// <summary>
        /// Sends a key-and-signature request whose content is null and whose dataDescription has
        /// only codeType and zipCode, with no encryptCode. The user name comes from the venue's
        /// InterfaceUserID.
        /// </summary>
        public static string GetPrivateKey(SdlVenueInfoModel pActiveVenue)
        {
            var lContent = new JObject
            {
                ["codeType"] = 0,
                ["zipCode"] = 0
            };
            var lData = new JObject
            {
                ["content"] = null,
                ["dataDescription"] = lContent
            };

            doRequest(lData, pActiveVenue, SdlCache.Interfaces, getUserName(pActiveVenue.InterfaceUserID), InterfaceCode.GetKeyAndSignature, true);
            // The string returned here is always empty.
            return string.Empty;
        }

        /// <summary>
        /// Builds the user name sent with requests: the user's first and last name with every space
        /// removed, cut to at most 20 characters. For example, "Front Desk Operator Twelve" becomes
        /// "FrontDeskOperatorTwelve" (23 characters) and then "FrontDeskOperatorTwe". A null or
        /// empty name is returned unchanged.
        /// </summary>
        private static string getUserName(int pActiveUserID)
        {
            var userName = SdlUser.GetUserFirstLastName(pActiveUserID);
            if (!string.IsNullOrEmpty(userName))
            {
                userName = userName.Replace(" ", "");
                if (userName.Length > 20)
                {
                    userName = userName.Substring(0, 20);
                }
            }
            return userName;
        }

        /// <summary>
        /// Reads goods from ESD one page of 99 records at a time and adds every record to one
        /// array. When pGoodsCode is given, the query is narrowed to that code. On failure the
        /// array holds whatever pages came back before it.
        /// </summary>
        public static JArray GetGoods(SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings, out string pMessage, string pGoodsCode = "")
        {
            pMessage = string.Empty;
            var lGoods = new JArray();

            var lContent = new JObject
            {
                ["codeType"] = 0,
                ["encryptCode"] = 1,
                ["zipCode"] = 0
            };
            int lPageNo, lPageSize;

            lPageNo = 1;
            lPageSize = 99;
            var goLoop = true;
            var lUserName = getUserName(pActiveVenue.InterfaceUserID);

            // The loop repeats only when a page comes back completely full. For example, 198 goods
            // give pages of 99 and 99, then page 3 comes back empty and the loop stops. 250 goods
            // give 99, 99 and 52 records.
            while (goLoop)
            {
                goLoop = false;
                var lPayLoad = new JObject
                {
                    ["pageNo"] = lPageNo,
                    ["pageSize"] = lPageSize
                };
                // With no goods code, the key is left out of the payload instead of being sent
                // empty.
                if (!string.IsNullOrEmpty(pGoodsCode))
                {
                    lPayLoad["goodsCode"] = pGoodsCode;
                }
                var lJsonPayload = lPayLoad.ConvertJsonToString();
                var lData = new JObject
                {
                    ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(lJsonPayload)),
                    ["dataDescription"] = lContent
                };
                // doRequest rewrites pMessage on every page, so after the loop it holds the result
                // of the last request unless a returnMessage replaced it.
                var lJObject = doRequest(lData, pActiveVenue, pInterfaceSettings, lUserName, InterfaceCode.GoodsEnquiry, lJsonPayload, out pMessage);
                string lMessage;
                // A failed page also ends the loop, because goLoop was reset to false above and
                // only a full, successful page sets it again.
                if (checkSuccess(lJObject, out lMessage))
                {
                    var lResult = lJObject["records"].GetArray();
                    if (!lResult.IsNullOrEmpty())
                    {
                        foreach (JObject lCat in lResult)
                        {
                            lGoods.Add(lCat);
                        }
                    }

                    if (lResult.Count == lPageSize)
                    {
                        goLoop = true;
                        lPageNo++;
                    }
                }
                else if (!string.IsNullOrEmpty(lMessage))
                {
                    // The service's return message replaces the message from doRequest only when
                    // it is not empty.
                    pMessage = lMessage;
                }
            }

            return lGoods;
        }

        /// <summary>
        /// Convenience overload that drops the message.
        /// </summary>
        public static JArray GetCommodityCategories(SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings)
        { 
            string message;
            return GetCommodityCategories(pActiveVenue, pInterfaceSettings, out message);
        }

        /// <summary>
        /// Serves categories from SdlCache.ESDCommodityCategories and fetches them only when the
        /// cache is null or empty. An empty fetch result leaves the cache empty, so the next call
        /// asks the service again. On a cache hit, pMessage stays empty.
        /// </summary>
        public static JArray GetCommodityCategories(SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings, out string pMessage)
        {
            pMessage = string.Empty;
            if (SdlCache.ESDCommodityCategories.IsNullOrEmpty())
            {
                SdlCache.ESDCommodityCategories = GetCommodityCategories1(pActiveVenue, pInterfaceSettings, out pMessage);
            }

            return SdlCache.ESDCommodityCategories;
        }

        /// <summary>
        /// Same paging loop as GetGoods, but with pages of 100, no goods-code filter and the paged
        /// commodity-category interface code. The result is not cached here.
        /// </summary>
        public static JArray GetCommodityCategories1(SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings, out string pMessage)
        {
            pMessage = string.Empty;
            var lCommodityCategories = new JArray();

            var lContent = new JObject
            {
                ["codeType"] = 0,
                ["encryptCode"] = 1,
                ["zipCode"] = 0,
            };
            int lPageNo, lPageSize;

            lPageNo = 1;
            lPageSize = 100;
            var goLoop = true;
            var lUserName = getUserName(pActiveVenue.InterfaceUserID);

            while (goLoop)
            {
                goLoop = false;
                var lPayLoad = new JObject
                {
                    ["pageNo"] = lPageNo,
                    ["pageSize"] = lPageSize
                };
                var lJsonPayload = lPayLoad.ConvertJsonToString();
                var lData = new JObject
                {
                    ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(lJsonPayload)),
                    ["dataDescription"] = lContent
                };
                var lJObject = doRequest(lData, pActiveVenue, pInterfaceSettings, lUserName, InterfaceCode.QueryCommodityCatPag, lJsonPayload, out pMessage);
                string lMessage;
                if (checkSuccess(lJObject, out lMessage))
                {
                    var lResult = lJObject["records"].GetArray();
                    if (!lResult.IsNullOrEmpty())
                    {
                        foreach (JObject lCat in lResult)
                        {
                            lCommodityCategories.Add(lCat);
                        }
                    }

                    // A page of exactly 100 triggers one more request, so 300 categories take four
                    // requests, the last of which is empty.
                    if (lResult.Count == lPageSize)
                    {
                        goLoop = true;
                        lPageNo++;
                    }
                }
                else if (!string.IsNullOrEmpty(lMessage))
                {
                    pMessage = lMessage;
                }
            }

            return lCommodityCategories;
        }


        /// <summary>
        /// Fetches all commodity categories from EFRIS ESD API.
        /// Uses parallel page requests and does not cache the result.
        /// </summary>
        /// <param name="pActiveVenue">Active venue information</param>
        /// <param name="pInterfaceSettings">Interface settings for ESD</param>
        /// <param name="pMessage">Output message from the operation</param>
        /// <returns>All retrieved commodity categories</returns>
        public static JArray FetchAllCommodityCategories(SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings, out string pMessage)
        {
            // Initialize output parameter
            pMessage = string.Empty;
            
            try
            {
                // Blocks on the async fetch. Any fault surfaces here wrapped in an
                // AggregateException, so the caught message is the aggregate's message.
                var result = FetchAllCommodityCategoriesAsync(pActiveVenue, pInterfaceSettings).Result;
                
                // The async method always returns a null Value, so on success pMessage ends up
                // null rather than empty.
                pMessage = result.Value;
                return result.Key;
            }
            catch (Exception ex)
            {
                // Handle overall exceptions
                pMessage = "Error occurred: " + ex.Message;
                return new JArray(); // Return empty array on error
            }
        }
        
        /// <summary>
        /// Requests pages in batches of five that run at the same time, with pages 1 to 5 first,
        /// then 6 to 10, and so on. All pages of a batch are merged in page order, because
        /// Task.WhenAll keeps the order of the tasks.
        /// </summary>
        public static async Task<KeyValuePair<JArray, string>> FetchAllCommodityCategoriesAsync(SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings)
        {
            JArray allCategories = new JArray();
            
            // Base request parameters
            var lContent = new JObject
            {
                ["codeType"] = 0,
                ["encryptCode"] = 1, // 1 = base64 encode
                ["zipCode"] = 0,     // 0 = no compression
            };

            var userName = getUserName(pActiveVenue.InterfaceUserID);

            // Pagination settings
            int pageSize = 100;  // Maximum allowed by API
            int currentPage = 1;
            bool hasMore = true;
            
            while (hasMore)
            {
                // Create tasks for up to 5 parallel requests
                var tasks = new List<Task<JArray>>();
                
                // Each page number is copied into a local before the call, so every task gets its
                // own page number.
                for (int i = 0; i < 5; i++)
                {
                    int pageNum = currentPage + i;
                    tasks.Add(FetchCommodityCategoriesPageAsync(pageNum));
                }
                
                // Process this batch of results
                var results = await Task.WhenAll(tasks);
                
                // A short or empty page marks the end of the data, but the rest of the batch is
                // still read. For example, 430 categories give four full pages and a page of 30,
                // for 430 in all. Exactly 500 fill the first batch, so a second batch of five
                // empty pages is needed to stop.
                foreach (var result in results)
                {
                    if (result != null && result.Count > 0)
                    {
                        // JArray.Merge with default settings adds the page's items to the end of
                        // the array.
                        allCategories.Merge(result);
                        if (result.Count != pageSize) // Last page reached
                        {
                            hasMore = false; // Found the last page
                        }
                    }
                    else
                    {
                        hasMore = false; // No results, end of data
                    }
                }
                
                // Move to next batch of pages
                currentPage += 5;
            }
            
            // No error text is produced on this path; exceptions go to the caller.
            return new KeyValuePair<JArray, string>(allCategories, null);
        }
        
        /// <summary>
        /// Checks if the JSON response from EFRIS interface indicates a successful operation.
        /// </summary>
        private static bool checkSuccess(JObject pObject, out string pMessage)
        {
            pMessage = string.Empty;
            // A null response counts as failure with an empty message.
            if (pObject == null) return false;
            
            // A response with no returnStateInfo is treated as success.
            if (!pObject["returnStateInfo"].IsNullOrEmpty())
            {
                var lReturnCode = pObject["returnStateInfo"]["returnCode"].GetValue<string>();
                // Only the return code "00" means success. Any other code fails and passes on
                // returnMessage.
                if (lReturnCode != "00")
                {
                    pMessage = pObject["returnStateInfo"]["returnMessage"].GetValue<string>();
                    return false;
                }
            }
            
            return true;
        }

        // for ESD we need to convert the value for lordalia
        private static decimal getESDMeasurementConversion(int pMeasurementID, string pESDMeasurementUnit, bool pIsBulkProduct = false)
        {
            // Returns the divisor that turns a product's stored units into the chosen ESD unit:
            // the ESD quantity is the stored units divided by this value. Measurement types other
            // than 1 and 2 keep the factor at 1.
            var lConversion = decimal.One;
            // An ESD unit code that is null or not listed falls to the default case and throws, so
            // a volume or weight product needs a known unit code.
            if (pMeasurementID == 1)  //Volume
            {
                switch (pESDMeasurementUnit)
                {
                    case "CLT":
                        lConversion = new decimal(10);
                        break;
                    case "DLT":
                        lConversion = new decimal(100);
                        break;
                    // These three codes share one factor: 1000, which is 100 times the CLT factor.
                    // For example, 5000 stored units become 5 in ESD.
                    case "LTR":
                    case "102":
                    case "LPA":
                        lConversion = new decimal(1000);
                        break;
                    case "HLT":
                    case "HPA":
                        lConversion = new decimal(100000);
                        break;
                    case "MAL":
                        lConversion = new decimal(1000000000);
                        break;
                    default:
                        throw new Exception("Lordalia product measured in volume but selected ESD measurement type for product is not recognised as a volume measurement type.");
                }
            }
            else if (pMeasurementID == 2) //Weight
            {
                switch (pESDMeasurementUnit)
                {
                    case "MGM":
                        lConversion = decimal.One;
                        break;
                    case "CGM":
                        lConversion = new decimal(10);
                        break;
                    case "GRM":
                        lConversion = new decimal(1000);
                        break;
                    case "HGM":
                        lConversion = new decimal(100000);
                        break;
                    // Every code in this group uses the same factor as KGM, 1000 times the GRM
                    // factor.
                    case "KGM":
                    case "KSD":
                    case "KSH":
                    case "KUR":
                    case "KNI":
                    case "KNS":
                    case "KPH":
                    case "KPO":
                    case "KPP":
                        lConversion = new decimal(1000000);
                        break;
                    case "DTH":
                        lConversion = new decimal(100000000);
                        break;
                    default:
                        throw new Exception("Lordalia product measured in weight but selected ESD measurement type for product is not recognised as a weight measurement type.");
                }
                // For bulk products the weight factor is divided by 1,000,000, so KGM becomes 1
                // and GRM becomes 0.001. The factor is applied only to weight, not to volume.
                if (pIsBulkProduct)
                {
                    lConversion = lConversion / new decimal(1000000);
                }
            }
            return lConversion;
        }

        /// <summary>
        /// Posts a goods-received order to ESD as one stock-in request. It returns true when the
        /// order was already posted or the post was accepted. It returns false, with pMessage set
        /// or sometimes empty, when products lack ESD set-up, when there is nothing to post or when
        /// ESD reports an error.
        /// </summary>
        public static bool UpdateStock(string pOrderNumber, out string pMessage)
        {
            pMessage = string.Empty;

            // Blocks on the async header lookup. The stored ESD posted date is what lets the
            // method skip an order on later calls.
            var lGoodsReceivedOrder = GoodsReceivedHeader.GetGRVHeaderDetails(pOrderNumber).Result;
            var lDatePosted = lGoodsReceivedOrder.ESDDatePosted;
            // This GRV has been posted to ESD already, no need to resubmit
            if (lDatePosted > SqlDateTime.MinValue.Value)
            {
                // Any date later than the SQL minimum counts as posted, so the order is not sent
                // twice.
                return true; // Return success since it was already posted
            }
            var lGoodsReceivedOrderDetails = GoodsReceivedDetails.GetGoodsReceivedDetails(pOrderNumber).Result;

            var lContent = new JObject
            {
                ["codeType"] = 0,
                ["encryptCode"] = 1,
                ["zipCode"] = 0
            };
            var lStockInArray = new JArray();
            var lSkippedGoodsCodes = new List<string>();
            // Each line either adds one stock-in item, is skipped, is recorded as missing ESD
            // set-up, or throws when its product is not in the cache.
            for (var i = 0; i < lGoodsReceivedOrderDetails.Count; i++)
            {
                if (lGoodsReceivedOrderDetails[i].TotalUnits <= decimal.Zero)
                {
                    // Skip products with no units
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.EFRIS,
                        "EFRIS UpdateStock: Skipping detail with no units - ProductID: " + 
                        lGoodsReceivedOrderDetails[i].ProductID);
                    continue;
                }
                var lProduct = SdhProduct.GetProduct(lGoodsReceivedOrderDetails[i].ProductID);
                if (lProduct == null)
                {
                    throw new Exception("EFRIS UpdateStock: Product not found in cache - ProductID: " + lGoodsReceivedOrderDetails[i].ProductID);
                }
                if (lProduct.IsRecipe)
                {
                    // Skip recipe products - they can't be bought in
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.EFRIS,
                        "EFRIS UpdateStock: Skipping recipe product - " + lProduct.Name);
                    continue;
                }

                // Lines whose products have no goods code are gathered so that all of them can be
                // reported together.
                if (string.IsNullOrEmpty(lProduct.ESDGoodsCode))
                {
                    lSkippedGoodsCodes.Add(lProduct.Name);
                    continue;
                }

                var lGoodsCode = lProduct.ESDGoodsCode;
                var lESDMeasurementUnit = lProduct.ESDMeasureUnit;
                
                // Get conversion factor from product to ESD unit
                var lConversion = getESDMeasurementConversion(lProduct.MeasurementTypeID, lESDMeasurementUnit, lProduct.IsBulkProduct);
                
                // The stored units are divided by the conversion factor. For example, 2500 units
                // of a GRM product with factor 1000 give 2.5, which is sent as "2.50".
                var lESDQuantity = lGoodsReceivedOrderDetails[i].TotalUnits / lConversion;

                // Here price will come from the PO unit price and reverse the effect of conversion, e.g. if converted to g from kg, price should multiply by 1000 (i.e. if 1kg gram had cost 2$, gram should cost 2/1000 = 0.002$ in ESD )
                // Also reverses the sales quantity, e.g. if 2 units of a product are sold as 1 unit, the price should be multiplied by 2 to reflect the original unit price
                var lESDPrice = lGoodsReceivedOrderDetails[i].UnitPrice * (100 + (decimal)lGoodsReceivedOrderDetails[i].TaxPercentage)/ 100;
                // Example: unit price 10 with 18% tax gives 11.8. For a product that is not bulk,
                // with factor 1000 and SalesQuantity 1, this becomes 11800 per ESD unit, so 2.5 ×
                // 11800 equals 2500 × 11.8. With SalesQuantity 2 it would be 5900. A SalesQuantity
                // of zero or less counts as 1, and bulk products keep the tax-inclusive price.
                lESDPrice *= lProduct.IsBulkProduct ? decimal.One : lConversion / (lProduct.SalesQuantity > decimal.Zero ? lProduct.SalesQuantity : decimal.One);

                // The price is rounded to four decimals with midpoints away from zero, and
                // trailing zeros are dropped, so 0.00125 is sent as "0.0013".
                var lStockIn = new JObject
                {
                    ["commodityGoodsId"] = "",
                    ["goodsCode"] = lGoodsCode,
                    ["measureUnit"] = lESDMeasurementUnit,
                    ["quantity"] = lESDQuantity.ToString("0.00"),
                    ["unitPrice"] = Math.Round(lESDPrice, 4, MidpointRounding.AwayFromZero).ToString("0.####")
                };
                lStockInArray.Add(lStockIn);
            }
            // A single product without a goods code stops the whole post, and nothing is sent even
            // for the valid lines.
            if (!lSkippedGoodsCodes.IsNullOrEmpty())
            {
                pMessage = "The Following Products do not have the ESD details set up:\n" + string.Join("\n", lSkippedGoodsCodes);
                return false;
            }
            // This returns false with an empty pMessage, so callers cannot tell it apart from an
            // error by the message.
            if (lStockInArray.IsNullOrEmpty())
            {
                //The order was returned and has not been bought in yet, so no need to update the ESD system
                return false;
            }
            // Header fields come from the order's supplier (its VAT registration number and name)
            // and from its delivery date in yyyy-MM-dd form. The operation and stock-in type codes
            // are sent as fixed strings.
            var lStockInObject = new JObject
            {
                    ["goodsStockIn"] = new JObject
                    {
                        ["operationType"] = "101",
                        ["suppliertin"] = lGoodsReceivedOrder.Supplier.VATRegNumber,
                        ["supplierName"] = lGoodsReceivedOrder.Supplier.Name,
                        ["stockInDate"] = lGoodsReceivedOrder.DeliveryDate.ToString("yyyy-MM-dd"),
                        ["stockInType"] = "102"
                    },
                    ["goodsStockInItem"] = lStockInArray
            };
            var lPayload = lStockInObject.ConvertJsonToString();
            var data = new JObject
            {
                ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(lPayload)),
                ["dataDescription"] = lContent
            };
            // This doRequest overload takes the interface code before the user name and returns
            // the raw response body as a string.
            var lJObject = doRequest(data, SdlCache.ActiveVenue, SdlCache.Interfaces, InterfaceCode.GoodsStockMaintain,
                getUserName(SdlCache.ActiveVenue.InterfaceUserID), lPayload, out pMessage);
            // A transport or request error from doRequest is returned without the order being
            // marked as posted.
            if (!string.IsNullOrEmpty(pMessage))
            {
                return false; // Return failure if there was an error posting
            }
            // For a JSON body, the posted date is stored only when returnMessage reads "success"
            // in any letter case. A JSON body without a returnMessage stores nothing, yet the
            // method still returns true.
            if (!string.IsNullOrEmpty(lJObject) && lJObject.StartsWith("{"))
            {
                var lObject = JObject.Parse(lJObject);
                if (!lObject.IsNullOrEmpty() && !lObject["returnStateInfo"].IsNullOrEmpty() && !lObject["returnStateInfo"]["returnMessage"].IsNullOrEmpty())
                {
                    if (lObject["returnStateInfo"]["returnMessage"].ToString().ToLower() != "success")
                    {
                        pMessage = lObject["returnStateInfo"]["returnMessage"].ToString();
                        return false; // Return failure if the message is not "success"
                    }
                    else
                    {
                        // Storing the posted date here makes the check at the top skip this order
                        // from now on.
                        GoodsReceivedHeader.SetESDDatePosted(pOrderNumber, Methods.GetCurrentDate()).Wait();
                    }
                }
            }
            else // Assume success if the return body is not json
            {
                // An empty or non-JSON response also marks the order as posted.
                GoodsReceivedHeader.SetESDDatePosted(pOrderNumber, Methods.GetCurrentDate()).Wait();
            }
            // After a successful post pMessage is empty, so this returns true.
            return string.IsNullOrEmpty(pMessage);
        }

        #endregion
    }
}
