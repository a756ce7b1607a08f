/*
 * Exposes HTTP GET endpoints that mostly pass their query-string arguments straight to static
 * helpers in BelraBex and the infrastructure layer and return the helper's result unchanged, so
 * most of the business logic lives in those helpers. A few endpoints do work of their own: they
 * clear a user's MFA identifier before saving, cancel a reservation's invoices, report the running
 * assembly's version, check an invoice's export column, validate a product against a rate, and
 * merge local and remote backup lists. Several lookups are served from SdlCache. No endpoint here
 * depends on another having been called first.
 */
using Google.Authenticator;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using BelraBex;
using System.Collections.Concurrent;
using System.Text;
// using static Infrastructure.Common.Constants.Minor; (the type stands nowhere and nothing of it is used here)
// using static Infrastructure.Common.Structs.ChannelManagement.MirrorParams; (the type stands nowhere and nothing of it is used here)

namespace WEBAPI.Controllers
{
    // [Route("LordaliaServer/WEB")] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    // [ApiController] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    // [Attributes.ReloadCache] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    public partial class GetController : Controller
    {
        #region MFA functions 

        /// <summary>
        /// Loads the user by ID, clears the MFA identifier on the model, then saves it. The caller
        /// receives the model returned by Save, not the one loaded here. The -1 is passed to Save
        /// as it stands.
        /// </summary>
        [HttpGet("RemoveMFA")]
        public async Task<SdlUserModel> RemoveMFA(int pUserID)
        {
            SdlUserModel result = SdlUser.GetUserFromUserID(pUserID);
            // Clearing this value is the only change made to the loaded user before it is saved.
            result.MFA_GUID = "";
            return await BelraBex.SdlUser.Save(result, -1);
        }

        #endregion

        #region SdhProduct

        /// <summary>
        /// Each product endpoint in this region is a synchronous pass-through to SdhProduct, and
        /// the returned string is sent back as the response.
        /// </summary>
        [HttpGet("GetProductName")]
        public string GetProductName(int pProductID)
        {
            return SdhProduct.GetProductName(pProductID);
        }

        [HttpGet("GetProductDescriptionByName")]
        public string GetProductDescriptionByName(string pRoomName)
        {
            return SdhProduct.GetProductDescriptionByName(pRoomName);
        }

        [HttpGet("GetProductDescription")]
        public string GetProductDescription(int pProductID)
        {
            return SdhProduct.GetProductDescription(pProductID);
        }
        #endregion

        #region SdhTaxes

        /// <summary>
        /// Forwards the tax ID to SdhTaxes and returns its day count without changing it.
        /// </summary>
        [HttpGet("GetRuleDays")]
        public int GetRuleDays(int pTaxID)
        {
            return SdhTaxes.GetRuleDays(pTaxID);
        }

        [HttpGet("GetProductTaxID")]
        public async Task<int> GetProductTaxID(int pProductID)
        {
            return await SdhTaxes.GetProductTaxID(pProductID);
        }


        #endregion

        #region SdhReservattion
        /// <summary>
        /// pUseOriginal is only forwarded; its meaning is decided inside
        /// SdhReservation.HasPackageExtras.
        /// </summary>
        [HttpGet("HasPackageExtras")]
        public async Task<bool> HasPackageExtras(int pResID, bool pUseOriginal)
        {
            return await SdhReservation.HasPackageExtras(pResID, pUseOriginal);
        }


        #endregion

        #region SdhRateName

        [HttpGet("LoadRateName")]
        public SdhRateNameModel LoadRateName(int pRateNameID)
        {
            return SdhRateName.LoadRateName(pRateNameID);
        }
        #endregion

        #region AllowCheckOut

        /// <summary>
        /// The ResponseStruct from AllowCheckOut is returned as built. The caller reads the result
        /// and message fields from it to decide whether checkout may go ahead.
        /// </summary>
        [HttpGet("GetAllowCheckOutMsg")]
        public async Task<ResponseStruct> GetAllowCheckOutMsg(int pResID, bool pEntireGroup, bool pIsConference)
        {
            return await AllowCheckOut.GetAllowCheckOutMsg(pResID, pEntireGroup, pIsConference);
        }

        /// <summary>
        /// This takes the same three flags as GetAllowCheckOutMsg and passes them to
        /// SdhReservation, so both endpoints cover the same set of reservations for a given call.
        /// </summary>
        [HttpGet("GetCheckOutBillingAccounts")]
        public async Task<List<BillingAccountDetails>> GetCheckOutBillingAccounts(int pResID, bool pEntireGroup, bool pIsConference)
        {
            return await SdhReservation.GetCheckOutBillingAccounts(pResID, pEntireGroup, pIsConference);
        }

        [HttpGet("CancelAllReservationInvoices")]
        public async Task<bool> CancelAllReservationInvoices(int pReservationID, int pActiveUserID)
        {
            // CancelResInvoices takes an invoice model as its first argument. This one is built
            // with only the active venue's ID from SdlCache.
            SdhInvoiceModel dummy = new(SdlCache.ActiveVenue.VenueID);
            await SdhInvoice.CancelResInvoices(dummy, pReservationID, pActiveUserID);
            // The endpoint returns true whenever CancelResInvoices completes. A failure reaches
            // the client as an exception, never as false.
            return true;
        }

        #endregion

        #region product status
        /// <summary>
        /// Returns the status list held by SdlCache instead of querying through a helper.
        /// </summary>
        [HttpGet("LoadAllProductStatuses")]
        public List<SdhProductStatusModel> LoadAllProductStatuses()
        {
            return SdlCache.ProductStatuses;
        }

        /// <summary>
        /// Passes the new and previous reservation status IDs in that order. Swapping them would
        /// change which transition DoProductStatus applies.
        /// </summary>
        [HttpGet("DoProductStatus")]
        public async Task<bool> DoProductStatus(int pProductID, int pResStatus, int pPrevResStatusID)
        {
            return await SdhProduct.DoProductStatus(pProductID, pResStatus, pPrevResStatusID);

        }
        #endregion

        [HttpGet("GetSocketPOSProductID")]
        public async Task<int> GetSocketPOSProductID(string pName)
        {
            return await SdhProduct.GetSocketPOSProductID(pName);
        }

        #region SdhReservations
        [HttpGet("GroupReservationsAllHavePax")]
        public async Task<bool> GroupReservationsAllHavePax(int pGroupReservationFolio)
        {
            return await SdhReservation.GroupReservationsAllHavePax(pGroupReservationFolio);
        }
        #endregion

        /// <summary>
        /// The route name differs from the helper name. The call loads deliveries for one contact,
        /// with pCount passed through to limit how many are loaded.
        /// </summary>
        [HttpGet("LoadPosDeliveries")]
        public async Task<List<PosDeliveryModel>> LoadPosDeliveries(int pContactID, int pCount)
        {
            return await PosDelivery.LoadContactDeliveries(pContactID, pCount);
        }

        [HttpGet("IsInvoiceExported")]
        public async Task<bool> IsInvoiceExported(int pInvoiceID)
        {
            // IDs of zero or below return false without a query. For example, pInvoiceID 0 gives
            // false, while 57 checks SdInvoices for row 57 with a non-null export ID.
            return (pInvoiceID > 0) ? await DBUtils.Exists("SdInvoices", $"WHERE InvoiceID = {pInvoiceID} AND Pastel_ExportID IS NOT NULL") : false;
        }

        #region GarletorAccount

        /// <summary>
        /// pLoadContacts defaults to false, so clients that omit it get the account without its
        /// contacts.
        /// </summary>
        [HttpGet("LoadAccount")]
        public async Task<SdlAccountModel> LoadAccount(int pAccountID, bool pLoadContacts = false)
        {
            return await GarletorAccount.Load(pAccountID, pLoadContacts);
        }

        /// <summary>
        /// Takes no input and does no lookup. It returns a freshly constructed default model.
        /// </summary>
        [HttpGet("LoadAccountType")]
        public SdlAccountTypeModel LoadAccountType()
        {
            return new SdlAccountTypeModel();
        }

        [HttpGet("CheckAccountExists")]
        public async Task<bool> CheckAccountExists(int pAccountID, string pAccountNumber)
        {
            return await GarletorAccount.CheckAccountExists(pAccountID, pAccountNumber);
        }

        /// <summary>
        /// Reads the version of the assembly this code runs in and copies its major, minor, build
        /// and revision numbers into a VersionStruct.
        /// </summary>
        [HttpGet("GetServerVersion")]
        public VersionStruct GetServerVersion()
        {
            VersionStruct ServerVersion = new();
            try
            {
                Version dummy = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                ServerVersion._Major = dummy.Major;
                ServerVersion._Minor = dummy.Minor;
                ServerVersion._Build = dummy.Build;
                ServerVersion._Revision = dummy.Revision;
                return ServerVersion;
            }
            catch (Exception e)
            {
                // Logs the failure against ID -1, then rethrows with the original stack, so the
                // client still sees the error.
                CustomLogger.CreateLog(-1, LordaliaLogType.ServerError, e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// This endpoint and AddAccountContact change an account's contact link through
        /// GarletorAccount and return its success flag.
        /// </summary>
        [HttpGet("RemoveAccountContact")]
        public async Task<bool> RemoveAccountContact(int pAccountID, int pContactID)
        {
            return await GarletorAccount.RemoveContact(pAccountID, pContactID);
        }

        [HttpGet("AddAccountContact")]
        public async Task<bool> AddAccountContact(int pAccountID, int pContactID)
        {
            return await GarletorAccount.AddContact(pAccountID, pContactID);
        }
        #endregion

        #region SdlInterFacess

        [HttpGet("LoadInterfaces")]
        public async Task<SdlInterfacesModel> LoadInterfaces()
        {
            return await BelraBex.SdlInterfaces.Load();
        }

        #endregion

        #region SdlVenueInfo

        /// <summary>
        /// The serial string is passed on as given, and the helper's bool result is returned.
        /// </summary>
        [HttpGet("UpdateSerial")]
        public async Task<bool> UpdateSerial(string pSerial)
        {
            return await SdlVenueInfo.UpdateSerial(pSerial);
        }

        #endregion

        #region Backups
        /// <summary>
        /// Runs a local folder scan and a remote lookup at the same time. Both add to one
        /// ConcurrentBag because the two tasks can write at once.
        /// </summary>
        [HttpGet("GetBackupsList")]
        public async Task<IEnumerable<BackupDetails>> GetBackupsList(int pVenueID)
        {
            ConcurrentBag<BackupDetails> backups = new();
            List<Task> tasks = new()
            {
                // Get backup files from current folder.
                Task.Run(() =>
                {
                    // When hosted, backups sit under the base directory. Otherwise they sit one
                    // level above it.
                    string currentFolder = (Methods.IsHosted()) ? AppDomain.CurrentDomain.BaseDirectory + "\\Database" : AppDomain.CurrentDomain.BaseDirectory + "..\\Database";
                    if (!Directory.Exists(currentFolder))
                        Directory.CreateDirectory(currentFolder);

                    // Creates the Database and Backup folders in turn if either is missing, so the
                    // scan below never runs against an absent folder.
                    currentFolder += "\\Backup";
                    if (!Directory.Exists(currentFolder))
                        Directory.CreateDirectory(currentFolder);
                    currentFolder += "\\";

                    var dir = new DirectoryInfo(currentFolder);
                    // A positive venue restricts the scan to that venue's files: 12 gives
                    // "lo12-*.zip". Zero or a negative ID lists every zip.
                    string mask = (pVenueID > 0) ? $"lo{pVenueID}-*.zip" : "*.zip";
                    // Each name is cut at its first ".zip", so "lo12-a.zip" becomes "lo12-a".
                    // Every entry found here is marked local only.
                    var curLocalBackups = dir.GetFiles(mask).Select(F => F.Name[..F.Name.IndexOf(".zip")]).ToList();
                    foreach (var b in curLocalBackups)
                    {
                        backups.Add(new BackupDetails
                        {
                            BackupName = b,
                            onCloud = false,
                            onLocal = true
                        });
                    }
                }),

                // Get backup filenames from the backup server.
                Task.Run(async () => {
                    // The empty catch means any network, read or parsing error drops only the
                    // remote results. Local entries still return.
                    try
                    {
                        string backFiles = "";
                        // The venue ID is appended as the only query parameter, even when it is
                        // zero or negative.
                        string url = "https://backups.example/VenueBackups/VenueBackups.aspx?LONumber=" + pVenueID;
                        using (var client = new HttpClient())
                        {
                            var response = await client.GetAsync(url);
                            // A non-success status leaves backFiles empty, so no cloud entries are
                            // added.
                            if (response.IsSuccessStatusCode)
                            {
                                using (var receiveStream = await response.Content.ReadAsStreamAsync())
                                {
                                    using (var readStream = new StreamReader(receiveStream, Encoding.UTF8))
                                    {
                                        char[] read = new char[512];

                                        // Read 512 char from the stream at a time.
                                        for (int count = await readStream.ReadAsync(read, 0, 512); count > 0; count = await readStream.ReadAsync(read, 0, 512))
                                        {
                                            backFiles += new string(read, 0, count);
                                        }
                                    }
                                }
                            }

                            // Extract backup file names from the content.
                            if (backFiles.Length > 0)
                            {
                                // The body is a pipe-separated list of file names. Each entry is
                                // cut at ".zip" and marked cloud only. If a segment has no ".zip",
                                // the slice throws into the empty catch, and entries already added
                                // are kept.
                                List<string> backupFiles = backFiles.Split('|').ToList();
                                if (backupFiles.Count > 0)
                                {
                                    foreach (var b in backupFiles)
                                    {
                                        backups.Add(new BackupDetails
                                        {
                                            BackupName = b[..b.IndexOf(".zip")],
                                            onCloud = true,
                                            onLocal = false
                                        });
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }) 
            };
            // Both sources must finish before sorting, because the bag is read only after this
            // await.
            await Task.WhenAll(tasks);

            List<BackupDetails> sortedBackups = new();
            // Sorts by name, descending. A backup present both locally and in the cloud appears as
            // two separate entries, one per source, next to each other.
            sortedBackups.AddRange(backups.OrderByDescending(B => B.BackupName).ToList());
            return [.. sortedBackups];
        }
        #endregion
        #region SdhMonthRates
        [HttpGet("CheckProdExistOnRate")]
        public ResponseStruct CheckProdExistOnRate(int pProductID, int pRateNameID, DateTime pArrivalDate)
        {
            // The response starts as a success with ID -1. Only a failed check below changes
            // Result.
            ResponseStruct response = new()
            {
                Result = true,
                MessageText = "",
                CaptionText = "",
                ID = -1
            };
            // On failure, the caption and message explain the rejected move. On success,
            // MessageText carries the rate name from the out parameter instead of a message.
            if (!SdhMonthRates.productExist(pProductID, pRateNameID, out string ratename, pArrivalDate))
            {
                response.CaptionText = "Move Booking";
                response.MessageText = "Rate not valid for this room. Please select a different room";
                response.Result = false;
                return response;
            }
            response.MessageText = ratename;
            return response;
        }



        #endregion

        #region ReservationsCorrespondenceLog
        [HttpGet("GetReservationCorrespondenceLogs")]
        public async Task<List<ReservationsCorrespondenceLogModel>> GetReservationCorrespondenceLogs(int pReservationID)
        {
            return await BelraBex.ReservationsCorrespondenceLog.GetCorrespondenceLogList(pReservationID);
        }
        #endregion
        #region Transfer Products

        /// <summary>
        /// There are two storage-area queries here, one for the web storage area and one for the
        /// general one. Both return the same display type, so clients can bind either list.
        /// </summary>
        [HttpGet("GetStockProductsInWebStorageArea")]
        public async Task<List<TransferProductTableDisplay>> GetStockProductsInWebStorageArea(int pStorageAreaID)
        {
            return await BelraBex.GoodsOnHand.GetStockProductsInWebStorageArea(pStorageAreaID);
        }

        [HttpGet("GetStockProductsInStorageArea")]
        public async Task<List<TransferProductTableDisplay>> GetStockProductsInStorageArea(int pStorageAreaID)
        {
            return await BelraBex.GoodsOnHand.GetStockProductsInStorageArea(pStorageAreaID);
        }

        #endregion
        #region GoodsGeceived

        [HttpGet("GetNewGRVProducts")]
        public async Task<List<GoodsTableDisplayDetails>> GetNewGRVProducts(double pTaxPercentage)
        {
            return await BelraBex.GoodsReceived.GoodsReceivedDetails.GetNewGRVProducts(pTaxPercentage);
        }

        /// <summary>
        /// The route keeps the helper's spelling, so clients must call it exactly as written.
        /// </summary>
        [HttpGet("IsDupplicateGRVRef")]
        public async Task<bool> IsDupplicateGRVRef(string pOrderNumber)
        {
            return await BelraBex.GoodsReceived.GoodsReceivedHeader.IsDupplicateGRVRef(pOrderNumber);
        }

        [HttpGet("GetGRVProductBalanceInAllStorageAreas")]
        public async Task<decimal> GetGRVProductBalanceInAllStorageAreas(int pProductID, string pOrderNumber)
        {
            return await BelraBex.SdhProduct.GetGRVProductBalanceInAllStorageAreas(pProductID, pOrderNumber);
        }

        [HttpGet("GetRemainingGRVAmmount")]
        public async Task<decimal> GetRemainingGRVAmmount(string pOrderNumber, int pProductID, int pStorageAreaID)
        {
            return await BelraBex.GoodsOnHand.GetRemainingGRVAmmount(pOrderNumber, pProductID, pStorageAreaID);
        }

        /// <summary>
        /// Totals arrive as doubles in the query string and are passed unchanged to
        /// UpdateOrderTotals for the given order number.
        /// </summary>
        [HttpGet("UpdateGRVOrderTotals")]
        public async Task<bool> UpdateGRVOrderTotals(string pOrderNumber, double pOrderTotal, double pOrderTaxTotal)
        {
            return await BelraBex.GoodsReceived.GoodsReceivedHeader.UpdateOrderTotals(pOrderNumber, pOrderTotal, pOrderTaxTotal);
        }

        [HttpGet("DeleteGRVHeader")]
        public async Task<bool> DeleteGRVHeader(string pOrderNumber)
        {
            return await BelraBex.GoodsReceived.GoodsReceivedHeader.DeleteGRVHeader(pOrderNumber);
        }

        /// <summary>
        /// pCopyGRV and pCreditNoteID are forwarded together. How they combine is decided in
        /// GoodsReceivedDetails.
        /// </summary>
        [HttpGet("GetGoodsReceiveTableDetails")]
        public async Task<List<GoodsTableDisplayDetails>> GetGoodsReceiveTableDetails(string pOrderNumber, bool pCopyGRV, int pCreditNoteID)
        {
            return await BelraBex.GoodsReceived.GoodsReceivedDetails.GetGoodsReceiveTableDetails(pOrderNumber, pCopyGRV, pCreditNoteID);
        }

        [HttpGet("StockIsClosedForDate")]
        public async Task<bool> StockIsClosedForDate(DateTime pDate)
        {
            return await BelraBex.StockClose.StockIsClosedForDate(pDate);
        }

        [HttpGet("IsInternalRefDupplicate")]
        public async Task<bool> IsInternalRefDupplicate(string pOrderNumber)
        {
            return await BelraBex.GarletorPurchaseOrderHeader.IsInternalRefDupplicate(pOrderNumber);
        }

        /// <summary>
        /// Moves a copied GRV from its old reference to the new order number. The arguments are old
        /// first, then new.
        /// </summary>
        [HttpGet("UpdateCopyGRVReference")]
        public async Task<bool> UpdateCopyGRVReference(string pOldOrderNumber, string pNewOrderNumber)
        {
            return await BelraBex.GoodsReceived.GoodsReceivedHeader.UpdateCopyGRVReference(pOldOrderNumber, pNewOrderNumber);
        }

        [HttpGet("GetGRVHeaderDetails")]
        public async Task<GoodsReceivedHeaderModel> GetGRVHeaderDetails(string pOrderNumber, bool pCopyGRV)
        {
            return await BelraBex.GoodsReceived.GoodsReceivedHeader.GetGRVHeaderDetails(pOrderNumber, pCopyGRV);
        }

        [HttpGet("GetGoodsReceivedList")]
        public async Task<List<GoodsReceivedListDetails>> GetGoodsReceivedList(int pSupplierID, DateTime pStartDate, DateTime pEndDate, bool pShowReturns)
        {
            return await BelraBex.GoodsReceived.GetGoodsReceivedList(pSupplierID, pStartDate, pEndDate, pShowReturns);
        }

        [HttpGet("GRVHasConsumed")]
        public async Task<bool> GRVHasConsumed(string pOrderNumber)
        {
            return await BelraBex.GoodsReceived.GoodsReceivedDetails.GRVHasConsumed(pOrderNumber);
        }

        /// <summary>
        /// The active user ID goes along with the delete, as it does with invoice cancellation
        /// above.
        /// </summary>
        [HttpGet("DeleteGoodsReceived")]
        public async Task<bool> DeleteGoodsReceived(string pOrderNumber, int pActiveUserID)
        {
            return await BelraBex.GoodsReceived.DeleteGoodsReceived(pOrderNumber, pActiveUserID);
        }
        #endregion

        #region PurchaseOrder
        [HttpGet("GetPOSupplierDetails")]
        public async Task<POSupplierDetails> GetPOSupplierDetails(string pOrderNumber)
        {
            return await BelraBex.GarletorPurchaseOrderHeader.GetPOSupplierDetails(pOrderNumber);
        }

        [HttpGet("GetOrderCaptureDate")]
        public async Task<DateTime> GetOrderCaptureDate(string pOrderNumber)
        {
            return await BelraBex.GarletorPurchaseOrderHeader.GetOrderCaptureDate(pOrderNumber);
        }

        #endregion

        #region SdhProduct

        [HttpGet("GetProductSubCategory")]
        public int GetProductSubCategory(int pProductID)
        {
            return SdhProduct.GetProductSubCategory(pProductID);
        }
        #endregion

        [HttpGet("GetExistingPurchaseOrderInfo")]
        public async Task<PurchaseOrderInfo> GetExistingPurchaseOrderInfo(string pOrderNo, bool pCopyOrder)
        {
            return await BelraBex.GarletorPurchaseOrderHeader.GetExistingPurchaseOrderInfo(pOrderNo, pCopyOrder);
        }

        [HttpGet("GetGRVPurchaseOrderInfo")]
        public async Task<PurchaseOrderInfo> GetGRVPurchaseOrderInfo(string pOrderNo)
        {
            return await BelraBex.GarletorPurchaseOrderHeader.GetGRVPurchaseOrderInfo(pOrderNo);
        }

        /// <summary>
        /// The new internal order number comes from the goods-received header helper, not from the
        /// purchase-order header.
        /// </summary>
        [HttpGet("GenerateNewInternalOrderNumber")]
        public async Task<string> GenerateNewInternalOrderNumber()
        {
            return await BelraBex.GoodsReceived.GoodsReceivedHeader.GenerateNewInternalOrderNumber();
        }

        /// <summary>
        /// Returns the helper's bool as it stands, even though the name suggests a count.
        /// </summary>
        [HttpGet("CountSupplierRef")]
        public async Task<bool> CountSupplierRef(string pCurrentPurchaseOrder)
        {
            return await BelraBex.GarletorPurchaseOrderHeader.CountSupplierRef(pCurrentPurchaseOrder);
        }

        [HttpGet("UpdatePurchaseOrderSupplierRef")]
        public async Task<bool> UpdatePurchaseOrderSupplierRef(string pOrderNumber, string pNewOrderNumber)
        {
            return await BelraBex.GarletorPurchaseOrderHeader.UpdateSupplierRef(pOrderNumber, pNewOrderNumber);
        }

        [HttpGet("GetExistingPurchaseOrderTableInfo")]
        public async Task<List<PurchaseOrderTableInfo>> GetExistingPurchaseOrderTableInfo(string pOrderNumber, bool pCopyOrder, decimal pTaxPerc)
        {
            return await BelraBex.PurchaseOrderDetails.GetExistingPurchaseOrderTableInfo(pOrderNumber, pCopyOrder, pTaxPerc);
        }

        [HttpGet("GetGRVPurchaseOrderTableInfo")]
        public async Task<List<PurchaseOrderTableInfo>> GetGRVPurchaseOrderTableInfo(string pOrderNumber)
        {
            return await BelraBex.PurchaseOrderDetails.GetGRVPurchaseOrderTableInfo(pOrderNumber);
        }

        [HttpGet("GetNewPOProducts")]
        public async Task<List<PurchaseOrderTableInfo>> GetNewPOProducts(double pTaxPercentage)
        {
            return await BelraBex.PurchaseOrderDetails.GetNewPOProducts(pTaxPercentage);
        }


        #region SdlProductVolume

        /// <summary>
        /// Both the volume and weight lists are returned from SdlCache without a helper call.
        /// </summary>
        [HttpGet("GetProductVolumes")]
        public List<SdlProductVolumeModel> GetProductVolumes()
        {
            return SdlCache.ProductVolumes;
        }
        #endregion

        #region SdlProductWeight

        [HttpGet("GetProductWeights")]
        public List<SdlProductWeightModel> GetProductWeights()
        {
            return SdlCache.ProductWeights;
        }

        #endregion
        #region Recipes

        /// <summary>
        /// All three filters are forwarded as they stand, with no trimming or null handling here.
        /// </summary>
        [HttpGet("GetRecipeProductsList")]
        public List<RecipeProdListStruct> GetRecipeProductsList(int pCategoryID, int pSubCategoryID, string pSearchStr)
        {
            return SdhProduct.GetRecipeProductsList(pCategoryID, pSubCategoryID, pSearchStr);
        }

        [HttpGet("GetAllRecipeProducts")]
        public async Task<List<RecipeProductDetails>> GetAllRecipeProducts(int pRecipeID)
        {
            return await BelraBex.Recipes.GetRecipeProducts(pRecipeID, Infrastructure.Common.Utilities.Methods.GetCurrentDate()); // all the products of the recipe (as they stand today)
        }

        /// <summary>
        /// Although the route says remove, the recipe is deactivated rather than deleted.
        /// </summary>
        [HttpGet("RemoveRecipeHeader")]
        public async Task<bool> RemoveRecipeHeader(int pRecipeID)
        {
            return await BelraBex.Recipes.DeactivateRecipe(pRecipeID);
        }

        [HttpGet("GetRecipeTreeView")]
        public async Task<List<RecipeNode>> GetRecipeTreeView(string pSearchStr)
        {
            return await BelraBex.RecipeNodes.GetRecipeTreeView(pSearchStr);
        }



        #endregion

        /// <summary>
        /// pCancelled is forwarded to decide whether the supplier's list covers cancelled purchase
        /// orders.
        /// </summary>
        [HttpGet("GetPurchaseOrderList")]
        public async Task<List<PurchaseOrdersStruct>> GetPurchaseOrderList(int pSupplierID, bool pCancelled)
        {
            return await BelraBex.GarletorPurchaseOrderHeader.GetPurchaseOrderList(pSupplierID, pCancelled);
        }
    }
}
