/*
 * Exposes a set of HTTP GET actions that forward each request to static data-layer classes (Sdh*,
 * Sdl*, Garletor*, the BelraBex types) or read from the in-memory SdlCache, and return the result
 * as the response body. Most actions await one call and hand back its value unchanged. A few do
 * more: they turn out-parameter results into a ResponseStruct, filter a cached list, or build a
 * new model object. Several actions depend on SdlCache.ActiveVenue and the cached lists being
 * filled before they run. ReloadProductTypes writes into SdlCache, so actions that read the cache
 * afterwards see the reloaded data.
 */
using System;
using System.Collections.Generic;
using DatabaseHandlers.DatabaseInterface;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using ChannelManagement;
using CurrencyCodes;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using Wrapper;
using System.Data.Common;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        #region -- BelraBex -------------------------------------------------------- BelraBex

        /// <summary>
        /// Passes the active user ID straight through. The boolean is whatever
        /// SdhTransaction.FixTransactions reports, and this action adds no check of its own.
        /// </summary>
        [HttpGet]
        [Route("FixTransactions")]
        public async Task<bool> FixTransactions(int pActiveUserID)
        {
            bool stNoErr = await SdhTransaction.FixTransactions(pActiveUserID);

            return stNoErr;
        }

        /// <summary>
        /// Both dates are forwarded unchanged, so any ordering or range rule for the start and end
        /// date is left to SdlBirthdays.
        /// </summary>
        [HttpGet]
        [Route("GetBirthdays")]
        public async Task<List<BirthdaysStruct>> GetBirthdays(DateTime pStartDate, DateTime pEndDate)
        {
            List<BirthdaysStruct> res = await SdlBirthdays.GetBirthdays(pStartDate, pEndDate);

            return res;
        }

        /// <summary>
        /// Same pass-through pattern as GetBirthdays, with the date range handed unchanged to
        /// SdlAnniversaries.
        /// </summary>
        [HttpGet]
        [Route("GetAnniversaries")]
        public async Task<List<AnniversariesStruct>> GetAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {
            List<AnniversariesStruct> res = await SdlAnniversaries.GetAnniversaries(pStartDate, pEndDate);

            return res;
        }

        /// <summary>
        /// The reservation ID goes directly to SdhReservation.CheckRefund, and its boolean comes
        /// back as the response.
        /// </summary>
        [HttpGet]
        [Route("CheckRefund")]
        public async Task<bool> CheckRefund(int pResID)
        {
            bool res = await SdhReservation.CheckRefund(pResID);

            return res;
        }

        /// <summary>
        /// The pFutureChecked flag is forwarded as is, and the list from the data layer is returned
        /// without any further filtering.
        /// </summary>
        [HttpGet]
        [Route("GetCancelledReservationStruct")]
        public async Task<List<CancelledReservations>> GetCancelledReservationStruct(bool pFutureChecked)
        {
            List<CancelledReservations> res = await SdhReservation.GetCancelledReservationStruct(pFutureChecked);

            return res;
        }

        /// <summary>
        /// Mirrors GetCancelledReservationStruct but asks for conferences; both actions call
        /// SdhReservation.
        /// </summary>
        [HttpGet]
        [Route("GetCancelledConferenceStruct")]
        public async Task<List<CancelledConference>> GetCancelledConferenceStruct(bool pFutureChecked)
        {
            List<CancelledConference> res = await SdhReservation.GetCancelledConferenceStruct(pFutureChecked);

            return res;
        }

        /// <summary>
        /// Returns true as soon as the awaited update finishes. UpdateRestoredID gives back no
        /// value that is read here, so any failure reaches the caller only as an exception, never
        /// as false.
        /// </summary>
        [HttpGet]
        [Route("UpdateRestoredID")]
        public async Task<bool> UpdateRestoredID(int pResID, int pRestoredID)
        {
            await SdhReservation.UpdateRestoredID(pResID, pRestoredID);

            return true;
        }

        /// <summary>
        /// All five values, including the start and end times passed as strings, reach SdlVenueInfo
        /// unchanged. The list of counts comes back as it is.
        /// </summary>
        [HttpGet]
        [Route("CountReservationsOnAllProducts")]
        public async Task<List<int>> CountReservationsOnAllProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID)
        {
            List<int> prods = await SdlVenueInfo.CountReservationsOnAllProducts(pDateArrival, pDateDeparture, pStartTime, pEndTime, pIgnoreResID);

            return prods;
        }

        /// <summary>
        /// The route and action name end in "1", but the data-layer method is
        /// CountReservationsOnProduct. Clients must use the route name.
        /// </summary>
        [HttpGet]
        [Route("CountReservationsOnProduct1")]
        public async Task<int> CountReservationsOnProduct1(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pProductID, int pIgnoreResID)
        {
            int res = await SdlVenueInfo.CountReservationsOnProduct(pDateArrival, pDateDeparture, pStartTime, pEndTime, pProductID, pIgnoreResID);

            return res;
        }

        /// <summary>
        /// Runs synchronously against SdlCache.ActiveVenue, so the active venue must already be
        /// cached when this is called.
        /// </summary>
        [HttpGet]
        [Route("CheckSupportAgreement")]
        public ResponseStruct CheckSupportAgreement()
        {
            // These starting values are always overwritten, because both branches below set Result
            // and MessageText.
            ResponseStruct res = new ResponseStruct { Result = false, MessageText = "" };
            string lMessage;
            // In both branches MessageText carries the message produced by the check. Clients can
            // tell success from failure only through Result.
            if (SdlVenueInfo.CheckSupportAgreement(SdlCache.ActiveVenue, out lMessage))
            {
                res.Result = true;
                res.MessageText = lMessage;
            }
            else
            {
                res.Result = false;
                res.MessageText = lMessage;
            }

            return res;
        }



        /// <summary>
        /// ToList makes a new list from the one returned. The three check-in, check-out and no-show
        /// actions all use this pattern.
        /// </summary>
        [HttpGet]
        [Route("LoadNoShowReservations")]
        public async Task<List<NoShowReservations>> LoadNoShowReservations(bool pByArrivalDate, bool pByBalance, DateTime pArrivalDate)
        {
            List<NoShowReservations> items = await SdhReservation.NoShowsReservations(pByArrivalDate, pByBalance, pArrivalDate);

            return items.ToList();
        }

        /// <summary>
        /// Arrival date and the pCheckAllGuests flag are forwarded unchanged to SdhReservation.
        /// </summary>
        [HttpGet]
        [Route("loadReadyForCheckInReservations")]
        public async Task<List<ReadyForCheckInReservations>> loadReadyForCheckInReservations(DateTime pArrivalDate, bool pCheckAllGuests)
        {
            List<ReadyForCheckInReservations> items = await SdhReservation.loadReadyForCheckInReservations(pArrivalDate, pCheckAllGuests);

            return items.ToList();
        }

        /// <summary>
        /// Departure date and the pZeroBalanceIsActive flag are forwarded unchanged to
        /// SdhReservation.
        /// </summary>
        [HttpGet]
        [Route("loadReadyForCheckOutReservations")]
        public async Task<List<ReadyForCheckOutReservations>> loadReadyForCheckOutReservations(DateTime pDepartureDate, bool pZeroBalanceIsActive)
        {
            List<ReadyForCheckOutReservations> items = await SdhReservation.loadReadyForCheckOutReservations(pDepartureDate, pZeroBalanceIsActive);

            return items.ToList();
        }

        /// <summary>
        /// The answer comes entirely from SdhProductStatus.MayDeactivate for the given status ID.
        /// </summary>
        [HttpGet]
        [Route("MayDeactivateProductStatus")]
        public async Task<bool> MayDeactivateProductStatus(int pProductStatusID)
        {
            bool res = await SdhProductStatus.MayDeactivate(pProductStatusID);

            return res;
        }

        /// <summary>
        /// Returns the cached list reference itself rather than a copy. The client receives
        /// whatever SdlCache holds at that moment.
        /// </summary>
        [HttpGet]
        [Route("LoadAllContactTypes")]
        public List<SdlContactTypeModel> LoadAllContactTypes()
        {
            return SdlCache.LuContactTypes;
        }

        /// <summary>
        /// The product ID and the date are passed to Recipes, and its list of models is returned
        /// directly.
        /// </summary>
        [HttpGet]
        [Route("LoadRecipeProductsContainingProduct")]
        public async Task<List<SdhProductModel>> LoadRecipeProductsContainingProduct(int pProductID, DateTime pForDate)
        {
            List<SdhProductModel> res = await Recipes.LoadRecipeProductsContainingProduct(pProductID, pForDate);

            return res;
        }

        /// <summary>
        /// Follows the same out-parameter pattern as CheckSupportAgreement. The message text is
        /// copied in both branches, and only Result differs.
        /// </summary>
        [HttpGet]
        [Route("RetrieveBDCGuestReviews")]
        public ResponseStruct RetrieveBDCGuestReviews()
        {
            ResponseStruct resp = new ResponseStruct();
            string pResultMessage;

            if (SdlContact.RetrieveBDCGuestReviews(out pResultMessage))
            {
                resp.Result = true;
                resp.MessageText = pResultMessage;
            }
            else
            {
                resp.Result = false;
                resp.MessageText = pResultMessage;
            }

            return resp;
        }

        /// <summary>
        /// Delegates completely to SdlSharedDatabase.SyncDatabaseInfo and returns its boolean.
        /// </summary>
        [HttpGet]
        [Route("SyncDatabaseInfo")]
        public async Task<bool> SyncDatabaseInfo()
        {
            bool pres = await SdlSharedDatabase.SyncDatabaseInfo();

            return pres;
        }

        /// <summary>
        /// Reads IsSymDSSlave from the cached active venue and the date from
        /// Methods.GetCurrentDate, then passes false as the last argument. The file path and batch
        /// path that come back through the out parameters are discarded, so only the boolean
        /// reaches the client.
        /// </summary>
        [HttpGet]
        [Route("DataBaseBackup")]
        public bool DataBaseBackup(int pVenueID)
        {
            string lFilePath, lBatPath;

            return DBBackups.DataBaseBackup(pVenueID, SdlCache.ActiveVenue.IsSymDSSlave, out lFilePath, out lBatPath,
                    Methods.GetCurrentDate(), false);
        }

        /// <summary>
        /// Both the type ID and the main-category flag go to SdhProduct, which decides the result.
        /// </summary>
        [HttpGet]
        [Route("CheckProductsOnProductType")]
        public async Task<bool> CheckProductsOnProductType(int pProductTypeID, bool pIsMainCategory)
        {
            bool res = await SdhProduct.CheckProductsOnProductType(pProductTypeID, pIsMainCategory);

            return res;
        }

        /// <summary>
        /// Same pattern as CheckProductsOnProductType, with the category, sub-category and flag
        /// forwarded together.
        /// </summary>
        [HttpGet]
        [Route("CheckProductsOnSubCategory")]
        public async Task<bool> CheckProductsOnSubCategory(int pCategoryID, int pSubCategoryID, bool pIsMainSubCategory)
        {
            bool res = await SdhProduct.CheckProductsOnSubCategory(pCategoryID, pSubCategoryID, pIsMainSubCategory);

            return res;
        }

        /// <summary>
        /// Asks the WebServerAPI for the answer through CommunicationWrapper instead of querying
        /// locally. The query string is built by concatenation: venue 3 and product 12 give
        /// "/Utility/IsRoomOnline?pVenueID=3&amp;pProductID=12".
        /// </summary>
        [HttpGet]
        [Route("IsRoomOnline")]
        public async Task<bool> IsRoomOnline(int pVenueID, int pProductID)
        {
            CommunicationWrapper wrapper = new CommunicationWrapper(APIs.WebServerAPI);

            bool isOnline = await wrapper.GetAsync<bool>("/Utility/IsRoomOnline?pVenueID=" + pVenueID + "&pProductID=" + pProductID);

            return isOnline;

        }

        /// <summary>
        /// The result is whatever BelraBex.Utils.IsConnectedToInternet reports on the server that
        /// hosts this API.
        /// </summary>
        [HttpGet]
        [Route("IsConnectedToInternet")]
        public bool IsConnectedToInternet()
        {
            return BelraBex.Utils.IsConnectedToInternet();

        }

        [HttpGet]
        [Route("GetLookupBankAccountTypes")]
        public List<SdlLookupElement> GetLookupBankAccountTypes(bool pActive)
        {
            return SdlCache.LuLookupBankAccountTypes.List.Where(AT => pActive && AT.IsActive).ToList();
        }

        /// <summary>
        /// Builds the list from the ZapperCurrency enum rather than from the database. Each member
        /// becomes a ComboStruct with the member name as Text and its integer value as ID. The
        /// order is the one Enum.GetValues returns, which is sorted by underlying value.
        /// </summary>
        [HttpGet]
        [Route("GetZapperCurrencies")]
        public List<ComboStruct> GetZapperCurrencies()
        {
            List<ComboStruct> currencies = new List<ComboStruct>();

            foreach (ZapperCurrency c in Enum.GetValues(typeof(ZapperCurrency)))
            {
                currencies.Add(new ComboStruct { Text = c.ToString(), ID = (int)c });
            }
            return currencies;
        }

        /// <summary>
        /// Returns the cached terminal list directly.
        /// </summary>
        [HttpGet]
        [Route("LoadAllTerminals")]
        public List<SdhTerminalModel> LoadAllTerminals()
        {
            return SdlCache.Terminals;
        }

        /// <summary>
        /// Wraps the synchronous terminal check into a ResponseStruct. CaptionText is always empty
        /// and ID is always -1, so only Result and MessageText carry information.
        /// </summary>
        [HttpGet]
        [Route("TerminalsHasRevenueCentre")]
        public ResponseStruct TerminalsHasRevenueCentre(ReportAccountingType pReportType, int pReconID)
        {
            bool lResult;
            ResponseStruct res = new ResponseStruct();
            string lMessage;

            lResult = SdhTerminal.TerminalsHasRevenueCentre(pReportType, pReconID, out lMessage);

            res.CaptionText = "";
            res.ID = -1;
            res.MessageText = lMessage;
            res.Result = lResult;

            return res;
        }

        /// <summary>
        /// Delegates to SdhTerminal and returns its list of printer names unchanged.
        /// </summary>
        [HttpGet]
        [Route("loadTerminalPrinters")]
        public List<string> loadTerminalPrinters()
        {
            return SdhTerminal.loadTerminalPrinters();
        }

        [HttpGet]
        [Route("LoadPOSRevenues")]
        public async Task<List<POSItem>> LoadPOSRevenues()
        {
            List<POSItem> items = await SdhPosTerminals.LoadPOSRevenues();
            return items;
        }

        /// <summary>
        /// Despite the name, this returns a boolean from SdhPosTerminals rather than a count.
        /// </summary>
        [HttpGet]
        [Route("CountTerminalsInDB")]
        public async Task<bool> CountTerminalsInDB(int pTerminalID)
        {
            bool res = await SdhPosTerminals.CountTerminalsInDB(pTerminalID);

            return res;

        }

        /// <summary>
        /// The ResponseStruct is built entirely by SdhPosTerminals, unlike
        /// TerminalsHasRevenueCentre, which assembles its response here.
        /// </summary>
        [HttpGet]
        [Route("CountTerminalsInfoInDB")]
        public async Task<ResponseStruct> CountTerminalsInfoInDB(int pPosTerminalID, string pTerminalName, string pTerminalNo)
        {
            ResponseStruct res = await SdhPosTerminals.CountTerminalsInfoInDB(pPosTerminalID, pTerminalName, pTerminalNo);

            return res;
        }

        [HttpGet]
        [Route("LoadAllStorageAreas")]
        public List<StorageAreaModel> LoadAllStorageAreas()
        {
            return SdlCache.StorageAreas;
        }

        [HttpGet]
        [Route("GetStorageAreaName")]
        public String GetStorageAreaName(int pStorageAreaID)
        {
            String res = StorageArea.GetStorageAreaName(pStorageAreaID);

            return res;
        }

        /// <summary>
        /// Loads the product types through SdhProductType with false, rather than reading
        /// SdlCache.ProductTypes.
        /// </summary>
        [HttpGet]
        [Route("GetProductTypes")]
        public List<SdhProductTypeModel> GetProductTypes()
        {
            return SdhProductType.GetProductTypes(false);
        }

        /// <summary>
        /// Goes through the SalesProductType loader with false. In contrast, GetSalesProductTypes
        /// and LoadAllSalesProductTypes both return the cached SdlCache.SalesProductTypes, so they
        /// reflect the cache as last filled.
        /// </summary>
        [HttpGet]
        [Route("GetAllSalesProductTypes")]
        public List<SalesProductTypeModel> GetAllSalesProductTypes()
        {
            return BelraBex.SalesProductType.GetSalesProductTypes(false);
        }

        [HttpGet]
        [Route("GetSalesProductTypes")]
        public List<SalesProductTypeModel> GetSalesProductTypes()
        {
            return SdlCache.SalesProductTypes;
        }

        [HttpGet]
        [Route("LoadAllSalesProductTypes")]
        public List<SalesProductTypeModel> LoadAllSalesProductTypes()
        {
            return SdlCache.SalesProductTypes;
        }

        [HttpGet]
        [Route("LoadAllConferenceTypes")]
        public List<SdlConferenceTypeModel> LoadAllConferenceTypes()
        {
            return SdlCache.ConferenceTypes;
        }

        [HttpGet]
        [Route("LoadConferenceSetup")]
        public async Task<SdhConferenceSetupModel> LoadConferenceSetup(int pConfSetupID)
        {
            SdhConferenceSetupModel res = await SdhConferenceSetup.Load(pConfSetupID);

            return res;
        }

        /// <summary>
        /// The optional pOrderByDisplaySeq defaults to false when the query string leaves it out.
        /// </summary>
        [HttpGet]
        [Route("GetConfSetupTypes")]
        public async Task<List<ConfSetupType>> GetConfSetupTypes(bool pOrderByDisplaySeq = false)
        {
            List<ConfSetupType> res = await SdhConferenceSetup.GetConfSetupTypes(pOrderByDisplaySeq);

            return res;
        }

        /// <summary>
        /// Builds the model from the cached active venue ID. Note the argument order: the product
        /// ID comes before the type ID, which reverses the order of this action's parameters.
        /// </summary>
        [HttpGet]
        [Route("LoadProduct1")]
        public SdhProductModel LoadProduct1(int pProductTypeID, int pProductID)
        {
            SdhProductModel res = new SdhProductModel(SdlCache.ActiveVenue.VenueID, pProductID, pProductTypeID);

            return res;
        }

        /// <summary>
        /// Returns a newly constructed model with no ID applied. LoadPaymentType, LoadMealCategory
        /// and LoadProductStatus follow the same pattern of returning a blank object.
        /// </summary>
        [HttpGet]
        [Route("LoadProductType")]
        public SdhProductTypeModel LoadProductType()
        {
            SdhProductTypeModel res = new SdhProductTypeModel();
            return res;
        }

        [HttpGet]
        [Route("GetProductType")]
        public SdhProductTypeModel GetProductType(int pTypeID)
        {
            return SdhProductType.GetProductType(pTypeID);
        }

        [HttpGet]
        [Route("GetSalesProductType")]
        public SalesProductTypeModel GetSalesProductType(int pTypeID)
        {
            return SdhProductType.GetSalesProductType(pTypeID);
        }

        /// <summary>
        /// pIsMain picks the class that performs the change, and pIsCategory is forwarded to
        /// whichever is chosen. The final false is the only difference from ReactivateCategory.
        /// </summary>
        [HttpGet]
        [Route("DeactivateCategory")]
        public async Task<bool> DeactivateCategory(bool pIsCategory, int pCategoryID, bool pIsMain)
        {
            if (pIsMain)
                return await SdhProductType.ChangeMainCategoryIsActive(pIsCategory, pCategoryID, false);
            else
                return await BelraBex.SalesProductType.ChangeSalesCategoryIsActive(pIsCategory, pCategoryID, false);
        }

        /// <summary>
        /// Identical routing to DeactivateCategory, except that it passes true as the new active
        /// state.
        /// </summary>
        [HttpGet]
        [Route("ReactivateCategory")]
        public async Task<bool> ReactivateCategory(bool pIsCategory, int pCategoryID, bool pIsMain)
        {
            if (pIsMain)
                return await SdhProductType.ChangeMainCategoryIsActive(pIsCategory, pCategoryID, true);
            else
                return await BelraBex.SalesProductType.ChangeSalesCategoryIsActive(pIsCategory, pCategoryID, true);
        }

        [HttpGet]
        [Route("ReloadProductTypes")]
        public async Task<bool> ReloadProductTypes()
        {
            // Replaces the cached product-type list with a freshly loaded one, so later cache
            // reads see the new data. The action returns true once the load completes, and a
            // failure surfaces only as an exception.
            SdlCache.ProductTypes = await SdhProductType.LoadAll();
            return true;
        }

        [HttpGet]
        [Route("ReloadProducts")]
        public async Task<bool> ReloadProducts()
        {
            // Unlike ReloadProductTypes, this returns the boolean reported by SdhProduct.Reload.
            bool res = await SdhProduct.Reload();
            return res;
        }

        [HttpGet]
        [Route("LoadPreDefinedTables")]
        public List<PredefinedTableModel> LoadPreDefinedTables()
        {
            return SdlCache.PredefinedTables;
        }

        [HttpGet]
        [Route("LoadCashDenominations")]
        public List<SdlCashDenominationsModel> LoadCashDenominations()
        {
            return SdlCache.CashDenominations;
        }

        [HttpGet]
        [Route("LoadCashDenomination")]
        public SdlCashDenominationsModel LoadCashDenomination(int pCashDenominationID)
        {
            return GarletorCashDenominations.Load(pCashDenominationID);
        }

        [HttpGet]
        [Route("LoadAllProducts")]
        public List<SdhProductModel> LoadAllProducts()
        {
            // Calls the loader with false and waits for its task synchronously through .Result,
            // while the surrounding actions await their calls.
            return SdhProduct.LoadAll(false).Result;
        }

        [HttpGet]
        [Route("LoadPOSProducts")]
        public List<SdhProductModel> LoadPOSProducts()
        {
            List<SdhProductModel> res = new List<SdhProductModel>();
            // Works on the cached product list, so the output depends on how SdlCache.Products was
            // last filled.
            List<SdhProductModel> lItems = SdlCache.Products;

            foreach (SdhProductModel prod in lItems)
            {
                // A product is kept only when it is neither accommodation nor conference. For
                // example, a cache of three products where one is accommodation and one is
                // conference returns one product, in its cached order.
                if (!SdhProduct.IsAccommodation(prod.ProductID) && !SdhProduct.IsConference(prod.ProductID))
                {
                    res.Add(prod);
                }
            }

            return res;
        }

        [HttpGet]
        [Route("LoadAllSalesProducts")]
        public async Task<List<SdhProductModel>> LoadAllSalesProducts(int pCategoryID, int pSubCategoryID)
        {
            // The category and sub-category are forwarded with a fixed true as the third argument.
            List<SdhProductModel> res = await SdhProduct.LoadAllSalesProducts(pCategoryID, pSubCategoryID, true);
            return res;
        }


        [HttpGet]
        [Route("LoadAllSubCategories")]
        public List<SubCategoryModel> LoadAllSubCategories()
        {
            return SdlCache.SubCategories;
        }

        [HttpGet]
        [Route("GetRevenueDetails")]
        public async Task<RevenueDetails> GetRevenueDetails(int pRevenueID)
        {
            RevenueDetails items = await SdhTransaction.GetRevenueDetails(pRevenueID);

            return items;
        }

        [HttpGet]
        [Route("GetLevyTaxIDs")]
        public async Task<List<int>> GetLevyTaxIDs(int pLevyID)
        {
            List<int> res = await SdhTaxes.GetLevyTaxIDs(pLevyID);

            return res;
        }

        [HttpGet]
        [Route("GetAllProductDisplaySequences")]
        public List<ProductDisplaySequence> GetAllProductDisplaySequences()
        {
            return SdhProduct.GetProductDisplaySequences();
        }


        [HttpGet]
        [Route("LoadPaymentType")]
        public SdlPaymentType LoadPaymentType()
        {
            SdlPaymentType res = new SdlPaymentType();

            return res;
        }

        [HttpGet]
        [Route("LoadMealCategory")]
        public GarletorMealCategory LoadMealCategory()
        {
            GarletorMealCategory res = new GarletorMealCategory();
            return res;
        }

        [HttpGet]
        [Route("LoadAllMealCategory")]
        public List<SdlMealCategoryModel> LoadAllMealCategory()
        {
            return SdlCache.MealCategories;
        }


        [HttpGet]
        [Route("LoadPaymentDevice")]
        public SdlPaymentDevicesModel LoadPaymentDevice(int pPaymentDeviceID)
        {
            // Takes the first cached device whose ID matches, so if IDs repeat, the earlier entry
            // wins. When nothing matches, a new empty model is returned instead of null, so the
            // client always gets an object.
            return SdlCache.PaymentDevices.FirstOrDefault(D => D.PaymentDeviceID == pPaymentDeviceID) ?? new SdlPaymentDevicesModel();
        }

        [HttpGet]
        [Route("LoadAllDatabaseTables")]
        public List<TableModel> LoadAllDatabaseTables()
        {
            return SdlCache.Tables;
        }

        [HttpGet]
        [Route("GetSharedTableName")]
        public string GetSharedTableName(string pTable)
        {
            return SdlCache.GetSharedTableName(pTable);
        }

        [HttpGet]
        [Route("LoadProductStatus")]
        public SdhProductStatus LoadProductStatus()
        {
            SdhProductStatus res = new SdhProductStatus();

            return res;
        }

        [HttpGet]
        [Route("SaveDataTableEntry")]
        public async Task<ResponseStruct> SaveDataTableEntry(TableType pTableType, int pSelectedOptionID, int pItemID, string pValueStr)
        {
            ResponseStruct res = await BelraBex.TableSetup.SaveDataTableEntry(pTableType, pSelectedOptionID, pItemID, pValueStr);

            return res;
        }

        [HttpGet]
        [Route("DoDataTablesDelete")]
        public async Task<ResponseStruct> DoDataTablesDelete(TableType pTableType, int pSelectedOptionID, int pRowItemID, int pActiveUserID, bool pIsActive)
        {
            ResponseStruct res = await BelraBex.TableSetup.DoDataTablesDelete(pTableType, pSelectedOptionID, pRowItemID, pActiveUserID, pIsActive);

            return res;
        }

        [HttpGet]
        [Route("DoDataTablesSetup")]
        public async Task<List<Infrastructure.Common.Structs.TableSetupStruct>> DoDataTablesSetup(TableType pTableType, int pSelectedOptionID, bool pIsActive, int pColumns, string pFirstNameText, string pLastNameText, int pSecondaryOptionID)
        {
            List<Infrastructure.Common.Structs.TableSetupStruct> _pCollection = await BelraBex.TableSetup.DoDataTablesSetup(pTableType, pSelectedOptionID, pIsActive, pColumns, pFirstNameText, pLastNameText, pSecondaryOptionID);

            return _pCollection;
        }

        [HttpGet]
        [Route("LoadDataTableRoomTypes")]
        public List<TypeStruct> LoadDataTableRoomTypes(typeType pType, bool pIncludeDesc, bool pExcludeAllConf)
        {
            List<TypeStruct> res = BelraBex.TableSetup.LoadDataTableRoomTypes(pType, pIncludeDesc, pExcludeAllConf);

            return res;
        }

        [HttpGet]
        [Route("LoadDataTableConferenceSetupTypes")]
        public async Task<List<TypeStruct>> LoadDataTableConferenceSetupTypes(bool pOrderByDisplaySeq = false)
        {
            List<TypeStruct> res = await BelraBex.TableSetup.LoadDataTableConferenceSetupTypes(pOrderByDisplaySeq);

            return res;
        }

        [HttpGet]
        [Route("LoadConferenceMenuItem")]
        public async Task<SdhConferenceMenuItemModel> LoadConferenceMenuItem(int pConfMenuItemID)
        {
            SdhConferenceMenuItemModel res = await SdhConferenceSetup.LoadMenuItem(pConfMenuItemID);

            return res;
        }


        [HttpGet]
        [Route("LoadAutomateEntries")]
        public async Task<List<AutomateEntry>> LoadAutomateEntries()
        {
            List<AutomateEntry> res = await BelraBex.AutomateCorrespondence.LoadAutomateEntries();

            return res;
        }

        [HttpGet]
        [Route("GetAllWebReservationTransactions")]
        public async Task<List<AllResersTransactionsStruct>> GetAllWebReservationTransactions()
        {
            List<AllResersTransactionsStruct> res = await SdhDebtor.GetAllWebReservationTransactions(true);

            return res;
        }

        #endregion
    }
}
