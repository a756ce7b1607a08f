/*
 * Checks that products and expense types map to commodity categories fetched from the tax service.
 * It also queries a taxpayer by TIN, reads measurement units and currencies from the system
 * dictionary, decodes base64, gzipped or AES-encrypted content, and logs in to get a signature.
 * Every request goes through doRequest with a JSON body made of a 'content' field and a
 * 'dataDescription' block of codeType, encryptCode and zipCode flags. Requests use the active
 * venue and interfaces held by GarletorCache. Validation loads any missing lists and the category
 * list in parallel. It then walks both lists and collects one message line per failing item, so
 * the caller gets a single text report and a boolean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Newtonsoft.Json.Linq;

using Utils;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
//using Constants;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using System.Data.Common;

namespace BelraBex
{
    public partial class EfrisESDInterface
    {
        /// <summary>
        /// Returns true only when no item produced a message. pProducts and pExpenseTypes are ref
        /// so that lists loaded here, because the caller passed null or empty, are handed back.
        /// ESDIsService is also written onto each product that reaches the category check.
        /// pCheckAllFields adds the goods code, measure unit and ESD name checks. Each item stops
        /// at its first failure, so it adds at most one line.
        /// </summary>
        private static bool validateProductMapping(ref List<SdhProductModel> pProducts, ref List<SdlExpenseTypeModel> pExpenseTypes, bool pCheckAllFields, out String pMessage)
        {
            pMessage = "";

            #region Load Details
            // A load starts only for a list the caller did not supply, while the category list is
            // fetched every time, so up to three requests run at once before any waiting.
            Task<List<SdhProductModel>> LoadProducts_Task = null;
            if (GarletorCache.ListIsNullOrEmpty(pProducts))
            {
                LoadProducts_Task = Task.Run(() =>
                {
                    return SdhProduct.LoadAllESDProducts();
                });
            }
            Task<List<SdlExpenseTypeModel>> LoadExpenseTypes_Task = null;
            if (GarletorCache.ListIsNullOrEmpty(pExpenseTypes))
            {
                LoadExpenseTypes_Task = Task.Run(() =>
                {
                    return SdlExpenseType.LoadAllForESD();
                });
            }
            Task<JArray> GetCommodityCategories_Task = Task.Run(() =>
            {
                // The category fetch takes the cached active venue and interfaces, not anything
                // passed to this method.
                return GetCommodityCategories(GarletorCache.ActiveVenue, GarletorCache.Interfaces);
            });

            //Wait until all tasks complete
            if (GarletorCache.ListIsNullOrEmpty(pProducts))
            {
                // The same empty test that decided whether to start the task decides whether to
                // wait, so the task variable is set whenever it is awaited; the loaded list then
                // replaces the caller's reference.
                LoadProducts_Task.Wait();
                pProducts = LoadProducts_Task.Result;
            }
            if (GarletorCache.ListIsNullOrEmpty(pExpenseTypes))
            {
                LoadExpenseTypes_Task.Wait();
                pExpenseTypes = LoadExpenseTypes_Task.Result;
            }
            GetCommodityCategories_Task.Wait();
            // Lookups below read commodityCategoryCode and serviceMark from the entries of this
            // array.
            JArray CommodityCategories = GetCommodityCategories_Task.Result;

            #endregion

            #region Products
            for (int i = 0; i < pProducts.Count; i++)
            {
                // A product that is never sold, not a stock item and not purchasable is skipped
                // entirely; having any one of those three flags the other way sends it through all
                // checks.
                if (pProducts[i].NeverSold && !pProducts[i].IsStockItem && !pProducts[i].CanBePurchased)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(pProducts[i].ESDCategoryCode))
                {
                    // A newline goes in only between entries, so two failures read 'A - reason\nB
                    // - reason' with no leading or trailing newline.
                    if (!String.IsNullOrEmpty(pMessage))
                    {
                        pMessage += "\n";
                    }
                    pMessage += pProducts[i].Name + " - Category code not set";
                    continue;
                }
                string CategoryCode = pProducts[i].ESDCategoryCode;
                // Takes the first category whose commodityCategoryCode, in string form, equals the
                // product's code, or null if none does; the test that follows also re-reads the
                // code with GetValue and rejects a mismatch.
                JToken CommodityCategory = CommodityCategories.FirstOrDefault(C => C["commodityCategoryCode"].ToString() == CategoryCode);
                if ((CommodityCategory == null) || (CommodityCategory["commodityCategoryCode"].GetValue<string>() != CategoryCode))
                {
                    if (!String.IsNullOrEmpty(pMessage))
                    {
                        pMessage += "\n";
                    }
                    pMessage += pProducts[i].Name + " - Category code (" + CategoryCode + ") not found";
                    continue;
                }

                // A serviceMark of "101" marks the product as a service. The flag is stored before
                // the type checks, so it stays set on the product even when a later check rejects
                // it.
                pProducts[i].ESDIsService = (CommodityCategory["serviceMark"].GetValue<string>() == "101");
                // A Normal product in a service category is rejected if it can be purchased, is
                // never sold, or is a stock item, and all three give the same message. For
                // example, a stocked Normal product whose category has serviceMark "101" fails. A
                // Normal product in a non-service category passes this stage.
                if (pProducts[i].ProductTypeType == ProductTypeTypes.Normal)
                {
                    if (pProducts[i].ESDIsService)
                    {
                        if (pProducts[i].CanBePurchased)
                        {
                            if (!String.IsNullOrEmpty(pMessage))
                            {
                                pMessage += "\n";
                            }
                            pMessage += pProducts[i].Name + " - Category code is for service";
                            continue;
                        }
                        if (pProducts[i].NeverSold)
                        {
                            if (!String.IsNullOrEmpty(pMessage))
                            {
                                pMessage += "\n";
                            }
                            pMessage += pProducts[i].Name + " - Category code is for service";
                            continue;
                        }
                        if (pProducts[i].IsStockItem)
                        {
                            if (!String.IsNullOrEmpty(pMessage))
                            {
                                pMessage += "\n";
                            }
                            pMessage += pProducts[i].Name + " - Category code is for service";
                            continue;
                        }
                    }
                }
                else
                {
                    // For other product types the serviceMark is not consulted here; rejection
                    // depends only on the purchasable, never-sold and stock flags.
                    if (!pProducts[i].CanBePurchased && pProducts[i].NeverSold && !pProducts[i].IsStockItem)
                    {
                        if (!String.IsNullOrEmpty(pMessage))
                        {
                            pMessage += "\n";
                        }
                        pMessage += pProducts[i].Name + " - Category code not for service";
                        continue;
                    }
                }

                //Only neccessary for single products
                if (pCheckAllFields)
                {
                    // The else-if chain reports only the first missing field, tested in the order
                    // goods code, measure unit, ESD name.
                    if (string.IsNullOrEmpty(pProducts[i].ESDGoodsCode))
                    {
                        if (!String.IsNullOrEmpty(pMessage))
                        {
                            pMessage += "\n";
                        }
                        pMessage += pProducts[i].Name + " - service code not set";
                        continue;
                    }
                    else if (string.IsNullOrEmpty(pProducts[i].ESDMeasureUnit))
                    {
                        if (!String.IsNullOrEmpty(pMessage))
                        {
                            pMessage += "\n";
                        }
                        pMessage += pProducts[i].Name + " - ESD Measurement unit not set";
                        continue;
                    }
                    else if (string.IsNullOrEmpty(pProducts[i].ESDName))
                    {
                        if (!String.IsNullOrEmpty(pMessage))
                        {
                            pMessage += "\n";
                        }
                        pMessage += pProducts[i].Name + " - ESD Name not set";
                        continue;
                    }
                }
            }
            #endregion
            #region ExpenseTypes
            // Expense types have no skip rule, so every entry is checked, and its category must
            // carry serviceMark "101".
            for (int i = 0; i < pExpenseTypes.Count; i++)
            {
                if (string.IsNullOrEmpty(pExpenseTypes[i].ESDCategoryCode))
                {
                    if (!String.IsNullOrEmpty(pMessage))
                    {
                        pMessage += "\n";
                    }
                    pMessage += pExpenseTypes[i].Name + " - Category code not set";
                    continue;
                }
                string CategoryCode = pExpenseTypes[i].ESDCategoryCode;
                JToken CommodityCategory = CommodityCategories.FirstOrDefault(C => C["commodityCategoryCode"].ToString() == CategoryCode);
                if ((CommodityCategory == null) || (CommodityCategory["commodityCategoryCode"].GetValue<string>() != CategoryCode))
                {
                    if (!String.IsNullOrEmpty(pMessage))
                    {
                        pMessage += "\n";
                    }
                    pMessage += pExpenseTypes[i].Name + " - Category code (" + CategoryCode + ") not found";
                    continue;
                }

                // Unlike products, nothing is stored on the expense type; a category without
                // serviceMark "101" is simply rejected.
                if (CommodityCategory["serviceMark"].GetValue<string>() != "101")
                {
                    if (!String.IsNullOrEmpty(pMessage))
                    {
                        pMessage += "\n";
                    }
                    pMessage += pExpenseTypes[i].Name + " - Category code not for service";
                    continue;
                }

                //Only neccessary for single products
                if (pCheckAllFields)
                {
                    // Same first-failure rule as for products, but in the order ESD name, measure
                    // unit, goods code.
                    if (string.IsNullOrEmpty(pExpenseTypes[i].ESDName))
                    {
                        if (!String.IsNullOrEmpty(pMessage))
                        {
                            pMessage += "\n";
                        }
                        pMessage += pExpenseTypes[i].Name + " - ESD Name not set";
                        continue;
                    }
                    else if (string.IsNullOrEmpty(pExpenseTypes[i].ESDMeasureUnit))
                    {
                        if (!String.IsNullOrEmpty(pMessage))
                        {
                            pMessage += "\n";
                        }
                        pMessage += pExpenseTypes[i].Name + " - ESD Measurement unit not set";
                        continue;
                    }
                    else if (string.IsNullOrEmpty(pExpenseTypes[i].ESDGoodsCode))
                    {
                        if (!String.IsNullOrEmpty(pMessage))
                        {
                            pMessage += "\n";
                        }
                        pMessage += pExpenseTypes[i].Name + " - service code not set";
                        continue;
                    }
                }
            }
            #endregion


            if (!String.IsNullOrEmpty(pMessage))
            {
                // The header is added only when at least one item failed, so a passing run leaves
                // pMessage empty and the method returns true.
                pMessage = "The following Products/ExpenseTypes could not be validated:\n" + pMessage;
            }
            return String.IsNullOrEmpty(pMessage);
        }

        /// <summary>
        /// Sends a QueryTaxInfoByTIN request for the active venue's interface user and turns the
        /// reply into a contact for the active venue. The contact is returned even when the reply
        /// is null or has no taxpayer; its buyer fields then keep whatever the constructor set.
        /// </summary>
        public static SdlContactModel ValidateTaxPayer(String pTIN)
        {
            JObject DataDescription = new JObject()
            {
                { "codeType", 0 },
                { "encryptCode", 1 },
                { "zipCode", 0 },
            };
            JObject Data = new JObject()
            {
                { "tin", pTIN },
            };
            string DataString = JsonExtensions.ConvertJsonToString(Data);
            JObject Content = new JObject();
            // The TIN JSON goes as base64 of its UTF-8 bytes, while the plain JSON string is also
            // passed to doRequest alongside the request object.
            Content["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(DataString));
            Content["dataDescription"] = DataDescription;

            SdlVenueInfoModel pActiveVenue = GarletorCache.ActiveVenue;
            string AuthReport;
            JObject pData = doRequest(Content, pActiveVenue, GarletorCache.Interfaces, getUserName(pActiveVenue.InterfaceUserID), EfrisESDInterface.InterfaceCode.QueryTaxInfoByTIN, DataString, out AuthReport);

            SdlContactModel Contact = new SdlContactModel(GarletorCache.ActiveVenue.VenueID);
            // The reply must be non-null and carry a non-empty taxpayer token before legalName,
            // address and taxpayerType are read from it.
            if ((pData != null) && (!pData["taxpayer"].IsNullOrEmpty()))
            {
                Contact.BuyerRegName = pData["taxpayer"]["legalName"].GetValue<string>();
                Contact.BuyerAddress = pData["taxpayer"]["address"].GetValue<string>();
                string taxpayerType = pData["taxpayer"]["taxpayerType"].GetValue<string>();
                // Taxpayer type "201" sets BuyerType 1 and "202" sets BuyerType 0; any other value
                // leaves BuyerType unchanged.
                if (taxpayerType == "201")
                {
                    Contact.BuyerType = 1;
                }
                else if (taxpayerType == "202")
                {
                    Contact.BuyerType = 0;
                }
            }
            return Contact;
        }

        /// <summary>
        /// Builds key/value pairs from the dictionary's rateUnit array, keyed by each entry's name
        /// with its value as the pair's value. Entries where either is empty are dropped, and an
        /// empty list comes back when GetArray yields null or an empty array.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetMeasurementUnits(SdlVenueInfoModel pActiveVenue)
        {
            List<KeyValuePair<string, string>> rtn = new List<KeyValuePair<string, string>>();

            JArray arr = getSystemDictionary(pActiveVenue)["rateUnit"].GetArray();
            if (!arr.IsNullOrEmpty())
            {
                foreach (JObject currency in arr)
                {
                    string Code = currency["name"].GetValue<string>();
                    string Name = currency["value"].GetValue<string>();
                    if (!String.IsNullOrEmpty(Code) && !String.IsNullOrEmpty(Name))
                    {
                        rtn.Add(new KeyValuePair<string, string>(Code, Name));
                    }
                }
            }
            return rtn;
        }

        /// <summary>
        /// Same shape as GetMeasurementUnits, reading the currencyType array instead.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetCurrencies(SdlVenueInfoModel pActiveVenue)
        {
            List<KeyValuePair<string, string>> rtn = new List<KeyValuePair<string, string>>();

            JArray arr = getSystemDictionary(pActiveVenue)["currencyType"].GetArray();
            if (!arr.IsNullOrEmpty())
            {
                foreach (JObject currency in arr)
                {
                    string Code = currency["name"].GetValue<string>();
                    string Name = currency["value"].GetValue<string>();
                    if (!String.IsNullOrEmpty(Code) && !String.IsNullOrEmpty(Name))
                    {
                        rtn.Add(new KeyValuePair<string, string>(Code, Name));
                    }
                }
            }
            return rtn;
        }

        /// <summary>
        /// Sends a SysDictUpdate request with null content and returns the parsed reply. A null
        /// reply becomes an empty JObject, so callers can index into it directly and a missing key
        /// yields null.
        /// </summary>
        public static JObject getSystemDictionary(SdlVenueInfoModel pActiveVenue)
        {
            JObject DataDescription = new JObject()
            {
                { "codeType", 0 },
                { "encryptCode", 1 },
                { "zipCode", 0 },
            };
            string AuthReport;
            JObject Result = doRequest(new JObject()
            {
                {"content",null },
                { "dataDescription", DataDescription },
            }, pActiveVenue, GarletorCache.Interfaces, getUserName(pActiveVenue.InterfaceUserID), EfrisESDInterface.InterfaceCode.SysDictUpdate, 
            out AuthReport);

            if (Result != null)
            {
                return Result;
            }
            return new JObject();
        }

        #region SignalR
        /// <summary>
        /// Undoes the transport encoding in order: base64 to bytes, gzip inflate only when
        /// pDecompress is set, then UTF-8 text. Text that is not valid base64 makes
        /// Convert.FromBase64String throw FormatException.
        /// </summary>
        private static string decryptContent(string pContent, bool pDecompress)
        {
            byte[] bytes = Convert.FromBase64String(pContent);
            if (pDecompress)
            {
                bytes = Decompress(bytes);
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Inflates the whole gzip buffer in memory by copying the decompressing stream into a
        /// growable MemoryStream and returning its contents.
        /// </summary>
        private static byte[] Decompress(byte[] data)
        {
            using (var compressedStream = new MemoryStream(data))
            using (var zipStream = new System.IO.Compression.GZipStream(compressedStream,
            System.IO.Compression.CompressionMode.Decompress))
            using (var resultStream = new MemoryStream())
            {
                zipStream.CopyTo(resultStream);
                return resultStream.ToArray();
            }
        }

        private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {

            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an Aes object
            // with the specified key and IV.
            using (System.Security.Cryptography.Aes aesAlg = System.Security.Cryptography.Aes.Create())
            {
                // Aes.Create uses CBC mode with PKCS7 padding by default. The key must be 16, 24
                // or 32 bytes and the IV 16 bytes, or these assignments throw. A wrong key usually
                // shows up as a CryptographicException while reading.
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decryptor to perform the stream transform.
                System.Security.Cryptography.ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(cipherText))
                {
                    using (System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                    {
                        // StreamReader picks up a byte order mark if present and otherwise decodes
                        // the plaintext as UTF-8.
                        using (System.IO.StreamReader srDecrypt = new System.IO.StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }
        #endregion
        #region Ding
        /// <summary>
        /// Uses the doRequest overload that returns the raw response text and passes true as its
        /// last argument, then looks for data.signature in that text. Returns true exactly when a
        /// non-empty signature was found; pSignature is empty otherwise.
        /// </summary>
        private static bool logIn(SdlVenueInfoModel pActiveVenue, int pActiveUserID, out string pSignature)
        {
            pSignature = string.Empty;
            // Unlike the other requests here, this data description has no encryptCode entry.
            JObject DataDescription = new JObject()
            {
                { "codeType", 0 },
                { "zipCode", 0 },
            };
            string AuthReport = doRequest(new JObject()
            {
                {"content",null },
                { "dataDescription", DataDescription },
            }, pActiveVenue, GarletorCache.Interfaces, getUserName(pActiveUserID), EfrisESDInterface.InterfaceCode.LogIn, true);

            // Parsing happens only when the text starts with '{', so an empty or plain-text
            // response yields no signature instead of a parse exception.
            if (!string.IsNullOrEmpty(AuthReport) && AuthReport.StartsWith("{"))
            {
                JObject Response = JObject.Parse(AuthReport);
                if (!Response["data"].IsNullOrEmpty() && !Response["data"]["signature"].IsNullOrEmpty())
                {
                    pSignature = Response["data"]["signature"].ToString();
                }
            }

            return (!string.IsNullOrEmpty(pSignature));
        }
        #endregion
    }
}
