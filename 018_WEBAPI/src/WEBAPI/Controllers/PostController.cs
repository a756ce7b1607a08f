/*
 * Exposes HTTP POST endpoints under the LordaliaServer/WEB route, built as the route prefix plus
 * each action's name. Most actions pass their request body and query values straight to static
 * handlers in BelraBex or TorteBex and return the result unchanged. A few do their own work first.
 * The check-in actions decode a base64 photo and save it as an image, so the check-in record can
 * point at that image's ID. The charge and price actions create a new SdhTransactionGenerate for
 * the given terminal on every request, so no generator state is kept between calls. Conference
 * charging runs one charge per linked reservation and joins the results into one list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Web;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// using Infrastructure.Common.Converters; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
// using Infrastructure.Common.XMLFiles; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Security; (no such namespace: nothing of it is used)
// using Storage.Application.SdhAppInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlAccountingExportsInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlCacheInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdhProductInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdhReservationInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdhTransactionInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlImageInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlContactInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlHardwarePrintersInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdhTasksInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlSettingsInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlContactNotesInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlLanguageInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlCheckPrintoutInfo; (no such namespace: nothing of it is used)
// using Storage.Application.TorteBexDocumentsInfo; (no such namespace: nothing of it is used)
// using Storage.Domain.SdlVenueInfoEntity; (no such namespace: nothing of it is used)
// using Storage.Application.SdlActivityLogInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdhRunningProcessInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdhReportInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdhAccountInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdhReservationCheckInInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlIncExpTransQueryInfo; (no such namespace: nothing of it is used)
// using Storage.Application.SdlResetTransactionInfo; (no such namespace: nothing of it is used)
// using Storage.Infrastructure.Security; (no such namespace: nothing of it is used)
using DatabaseHandlers.DatabaseInterface;

namespace WEBAPI.Controllers
{
    [Route("LordaliaServer/WEB")]
    [ApiController]
    [Attributes.ReloadCache]
    public partial class PostController : Controller
    {
        /// <summary>
        /// Passes the body transaction and every query value through in the same order. The
        /// account, reservation, product and payment IDs arrive as separate query values, not
        /// inside the transaction body.
        /// </summary>
        [HttpPost("SaveNewTransaction")]
        public async Task<SdhTransactionModel> SaveNewTransaction([FromBody] SdhTransactionModel pTran, [FromQuery] int pAccountID, [FromQuery] int pResID,
        [FromQuery] int pProductID, [FromQuery] int pPaymentID, [FromQuery] bool pIsCashSale, [FromQuery] int pActiveUserID)
        {
            // The handler's returned model is sent back to the caller, so any values the save
            // fills in reach the client.
            return await BelraBex.SdhTransaction.SaveNewTransaction(pTran, pAccountID, pResID, pProductID, pPaymentID, pIsCashSale, pActiveUserID);
        }

        /// <summary>
        /// Takes a banking transaction model from a different namespace than the other transaction
        /// endpoints. It returns only the boolean result from the handler.
        /// </summary>
        [HttpPost("SaveInternetCCTransaction")]
        public async Task<bool> SaveInternetCCTransaction([FromBody] Infrastructure.Common.SHD.Models.BankingTransaction pTran)
        {
            return await BelraBex.SdhTransaction.SaveInternetCCTransaction(pTran);
        }

        /// <summary>
        /// Saves one attachment from the body and reports the handler's boolean result.
        /// </summary>
        [HttpPost("SaveAttachmentWeb")]
        public async Task<bool> SaveAttachmentWeb([FromBody] SdlAttachmentModel pAttachment)
        {
            return await BelraBex.SdlAttachment.SaveAttachment(pAttachment);
        }

        /// <summary>
        /// The reservation ID and the two flags come from the query string, and the contact IDs
        /// come from the body. All four go to the handler that builds the guest details document.
        /// </summary>
        [HttpPost("AttachCheckInDocument")]
        public async Task<bool> AttachCheckInDocument([FromQuery] int pReservationID, [FromBody] List<int> pContactIDS, [FromQuery] bool pIsPreCheckIn,
        [FromQuery] bool pIsEGuest)
        {
            return await BelraBex.SdhReservationCheckIn.GenerateGuestDetailsDocument(pReservationID, pContactIDS, pIsPreCheckIn, pIsEGuest);
        }

        /// <summary>
        /// Saves a check-in sent as an e-guest registration form. An optional base64 photo is
        /// stored first, then the check-in is saved pointing at that photo.
        /// </summary>
        [HttpPost("SaveEGuestRegForm")]
        public async Task<bool> SaveEGuestRegForm([FromBody] SdhReservationCheckInModel pEGuestData)
        {
            // -1 is the photo value for "no photo". It stays -1 when PhotoString is null or empty,
            // when decoding fails, or when the image save throws.
            pEGuestData.Photo = -1;

            if (!string.IsNullOrEmpty(pEGuestData.PhotoString))
            {
                try
                {
                    // Convert.FromBase64String throws a FormatException on text that is not valid
                    // base64. The catch below logs that and the check-in is still saved, just
                    // without a photo.
                    byte[] BitArray = Convert.FromBase64String(pEGuestData.PhotoString);
                    if (BitArray != null)
                    {
                        SdlImageModel mImage = new SdlImageModel();
                        mImage.Image = BitArray;
                        // Save returns a model, and the ImageID is read from that returned model.
                        // That ID becomes the check-in's Photo reference.
                        mImage = await BelraBex.SdlImage.Save(mImage);
                        pEGuestData.Photo = mImage.ImageID;
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged against the active venue from the cache and is not
                    // thrown again. A bad photo therefore never stops the registration.
                    Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.CESLog, "Error saving photo for Reservation, Check In App! ", ex);
                }
            }

            // The two flags are in the same positions that ReservationCheckIn fills with
            // pPreCheckIn and a constant false. Here the first is false and the second is true.
            int mCheckInID = await BelraBex.SdhReservationCheckIn.Save(pEGuestData, false, true);
            // Turns the check-in ID into a yes or no answer. An ID of 57 gives true, while 0 or -1
            // gives false.
            return mCheckInID > 0;
        }

        /// <summary>
        /// Uses the same photo steps as SaveEGuestRegForm, but the pre-check-in flag comes from the
        /// query. It returns the raw check-in ID instead of a boolean, so the caller can tell which
        /// record was created.
        /// </summary>
        [HttpPost("ReservationCheckIn")]
        public async Task<int> ReservationCheckIn([FromBody] SdhReservationCheckInModel pResCheckIn, [FromQuery] bool pPreCheckIn)
        {
            // Resets any Photo value the client sent, so only a photo decoded and saved here can
            // end up linked.
            pResCheckIn.Photo = -1;

            if (!string.IsNullOrEmpty(pResCheckIn.PhotoString))
            {
                try
                {
                    // Invalid base64 throws here and goes to the catch, which logs it. The
                    // check-in save below still runs.
                    byte[] BitArray = Convert.FromBase64String(pResCheckIn.PhotoString);
                    if (BitArray != null)
                    {
                        SdlImageModel mImage = new SdlImageModel();
                        mImage.Image = BitArray;
                        // The image is saved before the check-in because the check-in stores the
                        // image's ID.
                        mImage = await BelraBex.SdlImage.Save(mImage);
                        pResCheckIn.Photo = mImage.ImageID;
                    }
                }
                catch (Exception ex)
                {
                    // Uses the same log message and log type as the e-guest path, so entries from
                    // the two endpoints look alike in the log.
                    Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.CESLog, "Error saving photo for Reservation, Check In App! ", ex);
                }
            }

            // Passes the caller's pre-check-in flag and false in the e-guest position.
            int mCheckInID = await BelraBex.SdhReservationCheckIn.Save(pResCheckIn, pPreCheckIn, false);
            // A non-positive value means the handler did not produce a check-in record.
            return mCheckInID;
        }

        [HttpPost("ReservationCheckOut")]
        public async Task<bool> ReservationCheckOut([FromBody] SdhReservationCheckOutModel pCheckOutDetails)
        {
            // Only the Saved flag of the handler's returned model goes back to the caller. Any
            // other fields it sets are dropped.
            var mRes = await BelraBex.SdhReservationCheckOut.Save(pCheckOutDetails);
            return mRes.Saved;
        }

        [HttpPost("SaveDeviceInfo")]
        public async Task<DeviceExecuteInfo> SaveDeviceInfo([FromBody] DeviceInfo pDeviceInfo)
        {
            // Returns the handler's DeviceExecuteInfo exactly as it comes back.
            return await BelraBex.Devices.Save(pDeviceInfo);
        }

        /// <summary>
        /// Saves a quote or waitlist entry. An activity entry is written only when a new one was
        /// created and the save succeeded.
        /// </summary>
        [HttpPost("SaveQuote")]
        public async Task<SdhQuoteModel> SaveQuote([FromBody] SdhQuoteModel pQuote, [FromQuery] int pActiveUserID)
        {
            // Decided from the incoming QuoteID, before pQuote is replaced by the saved model. Any
            // ID of 0 or less counts as new.
            bool AddActivityLog = pQuote.QuoteID <= 0;

            // The saved model replaces the parameter. Later checks read Saved, IsWaitlist and
            // QuoteID from what the handler returned.
            pQuote = await BelraBex.SdhQuote.Save(pQuote);
            if (pQuote.Saved)
            {
                if (AddActivityLog)
                {
                    // Uses the saved ID in the message. A new waitlist entry saved as 42 logs
                    // "User created waitlist # 42" under the SDH category, with -1 in the third
                    // argument.
                    await BelraBex.SdlActivityLog.AddActivity("User created " + (pQuote.IsWaitlist ? "waitlist" : "quote") + " # " + pQuote.QuoteID.ToString(), ActivityCategory.SDH, -1, pActiveUserID);
                }
            }

            return pQuote;
        }

        [HttpPost("CountReservationsOnProduct")]
        public async Task<Dictionary<int, int>> CountReservationsOnProduct([FromBody] List<int> pProductIDs, [FromQuery] DateTime pDateArrival, [FromQuery] DateTime pDateDeparture)
        {
            // Counts reservations for each product between the arrival and departure dates. The
            // dictionary shape comes from the handler.
            return await BelraBex.SdlVenueInfo.CountReservationsOnProduct(pProductIDs, pDateArrival, pDateDeparture);
        }

        [HttpPost("ChargeReservationForInvoice")]
        public async Task<List<SdhTransactionModel>> ChargeReservationForInvoice([FromQuery]string pActiveTerminalID, [FromBody]SdhReservationModel pRes, [FromQuery]int pBillingAccountID, [FromQuery] int pActiveUserID, [FromQuery] DateTime pOriginalDateArrival)
        {
            // The generator is tied to the terminal ID given in the query, and a fresh one is used
            // for each request.
            BelraBex.SdhTransactionGenerate transactionGenerate = new BelraBex.SdhTransactionGenerate(pActiveTerminalID);
            // Only the account ID is sent, so the billing account is wrapped in a new BillAccount
            // with just AccountID set. The last argument is fixed to true for every invoice
            // charge.
            return await transactionGenerate.ChargeReservationForInvoice(pRes, new BillAccount { AccountID = pBillingAccountID }, pActiveUserID, pOriginalDateArrival, true);
        }

        [HttpPost("UpdateUsersCalendarProperties")]
        public async Task<bool> UpdateUsersCalendarProperties([FromBody] CalendarProperties pCalendarSettings)
        {
            // Saves the calendar settings from the body and returns the handler's result.
            return await BelraBex.CalendarClass.SaveUsersCalendarProperties(pCalendarSettings);
        }

        [HttpPost("ProcessDeductDepositReservationCancelation")]
        public async Task<bool> ProcessDeductDepositReservationCancelation([FromBody] SdhReservationModel pReservation, [FromQuery] string pReason, [FromQuery]bool pProcessGuestPayment, [FromQuery]bool pReverseAll, [FromQuery]int pActiveUserID)
        {
            // The reason, the guest-payment flag and the reverse-all flag come from the query.
            // They are passed with the reservation body to the deposit cancellation handler.
            return await BelraBex.SdhReservation.ProcessDeductDepositCancelation(pReservation, pReason, pProcessGuestPayment, pReverseAll, pActiveUserID);
        }

        [HttpPost("MoveReservation")]
        public ResponseStruct MoveReservation([FromBody]MoveReservationStruct pMoveResDetails, [FromQuery]int pActiveUserID)
        {
            // Runs synchronously, unlike most actions here, and returns the handler's
            // ResponseStruct directly.
            return BelraBex.SdhReservation.MoveReservationTo(pMoveResDetails, pActiveUserID);
        }

        [HttpPost("AddRecentFolio")]
        public async Task<bool> AddRecentFolio([FromQuery]int pReservationID, [FromQuery]int pUserID,
        [FromQuery]ShAppTypes pCurrentApp, [FromQuery]bool pIsConference)
        {
            // Records the reservation as a recent folio for the user. It also passes the current
            // app type and the conference flag.
            return await BelraBex.SdlUser.AddRecentFolio(pReservationID, pUserID, pCurrentApp, pIsConference);
        }

        [HttpPost("SaveReservation")]
        public async Task<ResponseStruct> SaveReservation([FromBody] SdhReservationModel pRes, [FromQuery] int pActiveUserID,
        [FromQuery] bool pDoChecks, [FromQuery] bool pDoAutomatedEntries)
        {
            // Loads the stored copy of the reservation into OriginalClass before saving.
            // SaveWithChecks then gets both the stored and the edited version, so this load has to
            // come first.
            pRes.OriginalClass = await BelraBex.SdhReservation.Load(pRes.ReservationID);
            // pDoChecks and pDoAutomatedEntries are passed to SaveWithChecks, which decides what
            // each one turns on.
            return await BelraBex.SdhReservation.SaveWithChecks(pRes, pActiveUserID, pDoChecks, pDoAutomatedEntries);
        }

        [HttpPost("ReservationDoAllChecks")]
        public async Task<ResponseStruct> ReservationDoAllChecks([FromBody] SdhReservationModel pRes)
        {
            // Runs the reservation checks without saving and returns their ResponseStruct.
            return await BelraBex.SdhReservation.DoAllChecks(pRes);
        }

        [HttpPost("CheckEnforcedFields")]
        public ResponseStruct CheckEnforcedFields([FromBody] SdhReservationModel pRes)
        {
            // A synchronous check of the reservation's enforced fields. Nothing is saved.
            return BelraBex.SdhReservation.CheckEnforcedFields(pRes);
        }

        [HttpPost("UpdateAccountingData")]
        public async Task<string> UpdateAccountingData([FromBody] JObject pAccountingData)
        {
            // The handler returns a success flag and a message as a tuple, and both are taken
            // apart here.
            var (Success, Message) = await BelraBex.SdlAccountingExports.UpdateAccountingData(pAccountingData);
            // The handler's message is logged under the offline accounting log type whether or not
            // the update succeeded.
            Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.OfflineAccounting, $"message{Message}");
            // On success the caller gets a fixed confirmation string. On failure the caller gets
            // the handler's message.
            return Success ? "SuccessFully Updated" : Message;
        }

        [HttpPost("GetPerPersonPrice")]
        public async Task<List<SdhTransactionModel>> GetPerPersonPrice([FromBody]PriceParamsStruct pParams)
        {
            // The terminal ID comes from inside the price parameters, not from a query value.
            BelraBex.SdhTransactionGenerate tranGenerate = new BelraBex.SdhTransactionGenerate(pParams.ActiveTerminalID);
            // The call fills the generator's mChargeTransactions list instead of returning prices.
            // It passes the adult and three child counts, so the charge can depend on how many
            // people there are.
            await tranGenerate.GetPerPersonPrice(
                pParams.RateNameID,
                pParams.ProductID,
                pParams.EffectiveDate,
                pParams.Adults,
                pParams.Child1,
                pParams.Child2,
                pParams.Child3,
                pParams.ReservationID,
                pParams.CustomRateID,
                pParams.IsFromCasualSaleWizard,
                pParams.CategoryID,
                pParams.IsMainCategory);
            // Read only after the awaited call above has finished, so the list holds what that
            // call produced.
            return tranGenerate.mChargeTransactions;
        }

        [HttpPost("GetPerUnitPrice")]
        public async Task<List<SdhTransactionModel>> GetPerUnitPrice([FromBody]PriceParamsStruct pParams)
        {
            BelraBex.SdhTransactionGenerate tranGenerate = new BelraBex.SdhTransactionGenerate(pParams.ActiveTerminalID);
            // Works like GetPerPersonPrice but without the occupant counts, so the price does not
            // depend on how many people there are.
            await tranGenerate.GetPerUnitPrice(
                pParams.RateNameID,
                pParams.ProductID,
                pParams.EffectiveDate,
                pParams.ReservationID,
                pParams.CustomRateID,
                pParams.IsFromCasualSaleWizard,
                pParams.CategoryID,
                pParams.IsMainCategory);
            // Returns the same generator list that the call above filled.
            return tranGenerate.mChargeTransactions;
        }

        [HttpPost("ChargeProduct")]
        public async Task<List<SdhTransactionModel>> ChargeProduct([FromBody] ChargeInfo pChargeInfo, [FromQuery] string pActiveTerminalID)
        {
            // A fresh generator for the given terminal builds the charge transactions for this one
            // product.
            BelraBex.SdhTransactionGenerate tranGenerate = new BelraBex.SdhTransactionGenerate(pActiveTerminalID);
            return await tranGenerate.ChargeProduct(pChargeInfo);
        }

        [HttpPost("SaveChargeProductTransactions")]
        public async Task<ResponseStruct> SaveChargeProductTransactions([FromBody] List<ChargeProductTransStruct> pChargeItems, [FromQuery]int pAccountID, [FromQuery] int pContactID, [FromQuery] string pTerminalNo, [FromQuery] bool pRepeatCharges, [FromQuery]int pActiveUserID)
        {
            // Note that pActiveUserID is passed before pRepeatCharges here, which is a different
            // order from this action's own parameters.
            return await BelraBex.SdhTransaction.ChargeProducts(pChargeItems, pAccountID, pContactID, pTerminalNo, pActiveUserID, pRepeatCharges);
        }

        /// <summary>
        /// Charges either one reservation, or every reservation linked to a conference when
        /// ConfResID is positive and ChargeConference is set.
        /// </summary>
        [HttpPost("ChargeReservation")]
        public async Task<List<SdhTransactionModel>> ChargeReservation([FromQuery]string pActiveTerminalID, [FromQuery]int pActiveUserID, [FromQuery]bool pCheckTranExist, [FromQuery] bool pNoLongStay, [FromBody] ChargeInfo pChargeInfo)
        {
            BelraBex.SdhTransactionGenerate tranGenerate = new BelraBex.SdhTransactionGenerate(pActiveTerminalID);
            if (pChargeInfo.ConfResID > 0 && pChargeInfo.ChargeConference) {
                List<SdhTransactionModel> transGen = new List<SdhTransactionModel>();
                List<SdhReservationModel> confReses = new List<SdhReservationModel>();
                // The second argument is fixed to true. The charges below are built from the
                // reservations this call returns.
                confReses = await BelraBex.SdhReservation.GetConfResers(pChargeInfo.ConfResID, true);
                foreach (SdhReservationModel confRes in confReses)
                {
                    // Before each charge, the product, rate, occupant counts, dates, original
                    // reservation ID and rates are copied from the current conference reservation.
                    // Each charge call therefore sees that reservation's values.
                    ChargeInfo conChargeIn = pChargeInfo;
                    conChargeIn.ProductID = confRes.ProductID;
                    conChargeIn.RateNameID = confRes.RateNameID;
                    // Adults on the reservation is cast to int before it is assigned.
                    conChargeIn.Adults = (int)confRes.Adults;
                    conChargeIn.Child1 = confRes.Child1;
                    conChargeIn.Child2 = confRes.Child2;
                    conChargeIn.Child3 = confRes.Child3;
                    conChargeIn.DateArrival = confRes.DateArrival;
                    conChargeIn.DateDeparture = confRes.DateDeparture;
                    conChargeIn.Original_ReservationID = confRes.ReservationID;
                    conChargeIn.ReservationRates = confRes.ReservationRates;
                    // IsConfRoom is only looked up when a product is set. It is not assigned when
                    // ProductID is 0 or less.
                    if (conChargeIn.ProductID > 0)
                    {
                        conChargeIn.IsConfRoom = BelraBex.SdhProduct.IsConference(conChargeIn.ProductID);
                    }
                    // One shared generator builds all the charges, and each reservation's
                    // transactions are added to a single list in the order of the reservations.
                    transGen.AddRange(await tranGenerate.ChargeReservation(conChargeIn, pActiveUserID, pCheckTranExist, pNoLongStay));
                }
                // With no linked reservations the loop never runs, and an empty list is returned.
                return transGen;
            }
            else
            {
                // Used when ConfResID is 0 or less or ChargeConference is false. The body's
                // ChargeInfo is charged as it is.
                return await tranGenerate.ChargeReservation(pChargeInfo, pActiveUserID, pCheckTranExist, pNoLongStay);
            }
        }

        [HttpPost("GetCostPricesForProductInStorageArea")]
        public Dictionary<int, ProductCostPrices> GetCostPricesForProductInStorageArea([FromBody] List<int> pProducts, [FromQuery] int pStorageAreaID)
        {
            // Runs synchronously. For each requested product ID it returns the cost prices in the
            // given storage area.
            return BelraBex.GoodsOnHand.GetCostPricesForProducts(pProducts, pStorageAreaID);
        }

        [HttpPost("SaveStockTransferInfoList")]
        public async Task<string> SaveStockTransferInfoList([FromBody] List<StockTransferInfo> pTransferInfo, [FromQuery] int pToStorageAreaID, [FromQuery] DateTime pEffectiveDate, [FromQuery] int pActiveUserID)
        {
            // Returns the handler's string result as is. The caller has to read it to know how the
            // transfer went.
            return await BelraBex.GoodsOnHand.SaveStockTransferInfoList(pTransferInfo, pToStorageAreaID, pEffectiveDate, pActiveUserID);
        }

        [HttpPost("SaveGoodsOnHandOnGRVConvert")]
        public async Task<bool> SaveGoodsOnHandOnGRVConvert([FromBody] List<GoodsOnHandModel> pData, [FromQuery] string pOrderNumber, [FromQuery] int pActiveUserID)
        {
            // An empty list returns false and does not call the handler. A non-empty list returns
            // true once the handler call has finished.
            if (pData.Count > 0)
            {
                pData = await BelraBex.GoodsOnHand.SaveGoodsOnHandOnGRVConvert(pData, pOrderNumber, pActiveUserID);
                return true;
            }
            return false;
        }

        [HttpPost("SaveGoodsOnHand")]
        public async Task<List<GoodsOnHandModel>> SaveGoodsOnHand([FromBody] List<GoodsOnHandModel> pGoodsOnHand, [FromQuery] int pOldNumUnits, [FromQuery] int pActiveUserID)
        {
            // Note that pOldNumUnits is passed first, ahead of the list, which differs from this
            // action's own parameter order.
            return await BelraBex.GoodsOnHand.Save(pOldNumUnits, pGoodsOnHand, pActiveUserID);
        }

        [HttpPost("SaveGoodsReturnedDetails")]
        public async Task<int> SaveGoodsReturnedDetails([FromBody] List<GoodsReturnDetailsStruct> pDetails, [FromQuery] int pActiveUserID)
        {
            // Returns the integer result of saving the goods-returned details.
            return await BelraBex.GoodsReceived.GoodsReturnedDetails.Save(pDetails, pActiveUserID);
        }

        [HttpPost("SaveGoodsReceivedOnHand")]
        public async Task<ResponseStruct> SaveGoodsReceivedOnHand([FromBody] GoodsReceivedOnHandData pGoodsReceivedData)
        {
            // Passes the goods-received data object from the body to its handler and returns the
            // ResponseStruct.
            return await BelraBex.GoodsReceivedHandler.SaveGoodsReceivedOnHand(pGoodsReceivedData);
        }

        [HttpPost("GetGRVProductUnitsInAllStorageAreas")]
        public async Task<List<UnitsInStorageAreaStruct>> GetGRVProductUnitsInAllStorageAreas(int pProductID, string pOrderNumber, object pMatchUnitPrice)
        {
              // A null price stays null so the handler gets no price to match on. Any other value
              // goes through Convert.ToDecimal, which throws if it cannot be converted.
              decimal? pUnitPrice =  pMatchUnitPrice == null ? (decimal?)null : (decimal?)Convert.ToDecimal(pMatchUnitPrice);
              
            // The product ID, order number and optional unit price are passed to the product
            // handler.
            return await BelraBex.SdhProduct.GetGRVProductUnitsInAllStorageAreas(pProductID, pOrderNumber, pUnitPrice);
        }

        [HttpPost("SavePurchaseOrderData")]
        public async Task<ResponseStruct> SavePurchaseOrderData([FromBody] PurchaseOrderData pPurchaseOrderData)
        {
            // Hands the purchase order data from the body to the purchase order handler.
            return await BelraBex.PurchaseOrderHandler.SavePurchaseOrderData(pPurchaseOrderData);
        }

        [HttpPost("UpdateRecipesRateTable")]
        public async Task<List<RecipeCostingsResult>> UpdateRecipesRateTable([FromBody] List<RecipeCostingsStruct> pRecipes)
        {
            // Returns one costing result list for the given recipes, built by the handler.
            return await BelraBex.Recipes.UpdateRecipesRateTable(pRecipes);
        }

        [HttpPost("SaveRecipe")]
        public async Task<bool> SaveRecipe([FromBody] RecipeStruct pRecipe)
        {
            // The true argument is fixed for every call from this endpoint.
            return await BelraBex.Recipes.SaveRecipe(pRecipe, true);
        }

        [HttpPost("SaveWEBRecipe")]
        public async Task<bool> SaveWEBRecipe([FromQuery]int pRecipeID, [FromQuery]decimal pRecipeCostPrice, [FromBody]List<RecipeProductDetails> pRecipeProducts)
        {
            // Takes the recipe ID and cost price from the query and the list of ingredient
            // products from the body.
            return await BelraBex.Recipes.SaveWEBRecipe(pRecipeID, pRecipeCostPrice, pRecipeProducts);
        }

        [HttpPost("SavePreDefinedTables")]
        public async Task<PredefinedTableModel> SavePreDefinedTables([FromBody] PredefinedTableModel pPreDefinedTable)
        {
            // The saved predefined table model comes back from the handler and is returned.
            return await BelraBex.PredefinedTable.Save(pPreDefinedTable);
        }

        [HttpPost("SaveCashDenomination")]
        public async Task<SdlCashDenominationsModel> SaveCashDenomination([FromBody] SdlCashDenominationsModel pCashDenomination, [FromQuery] int pActiveUserID)
        {
            // Saves the cash denomination and records the active user with it.
            return await BelraBex.GarletorCashDenominations.Save(pCashDenomination, pActiveUserID);

        }

        [HttpPost("SaveProductVolume")]
        public async Task<SdlProductVolumeModel> SaveProductVolume([FromBody] SdlProductVolumeModel pProductVolume)
        {
            // Returns the handler's saved product volume model.
            return await BelraBex.SdlProductVolume.Save(pProductVolume);

        }

        [HttpPost("SaveProductWeight")]
        public async Task<SdlProductWeightModel> SaveProductWeight([FromBody] SdlProductWeightModel pProductWeight)
        {
            // Returns the handler's saved product weight model.
            return await BelraBex.SdlProductWeight.Save(pProductWeight);
        }

        [HttpPost("GetRecipeCostingsData")]
        public async Task<List<RecipeCostingsStruct>> GetRecipeCostingsData([FromBody] List<RecipeStruct> pRecipes)
        {
            // Builds costing data for the recipes in the body. This does not change any stored
            // data here.
            return await BelraBex.Recipes.GetRecipeCostingsData(pRecipes);
        }

        [HttpPost("GetProductCurrentCostPrice")]
        public async Task<decimal> GetProductCurrentCostPrice([FromBody] SdhProductModel pProduct, [FromQuery] decimal pQty, [FromQuery] int pStorageArea)
        {
            // Works out the current cost price for the given quantity of the product in one
            // storage area.
            return await BelraBex.SdhProduct.GetProductCurrentCostPrice(pProduct, pQty, pStorageArea);
        }

        [HttpPost("GetTransactions")]
        public async Task<List<SdhTransactionModel>> GetTransactions([FromBody] List<int> pTranIDs)
        {
            // Loads the transactions for the IDs in the body.
            return await BelraBex.SdhTransaction.GetTransactions(pTranIDs);
        }

        [HttpPost("TransferTransactions")]
        public async Task<bool> TransferTransactions([FromBody] List<int> pTranIDs, [FromQuery] int pResID, [FromQuery] int pActiveUserID)
        {
            // Transfers run one after another, each awaited before the next starts. If one throws,
            // the ones after it are not attempted, but the ones already done stay transferred.
            foreach (int pID in pTranIDs)
            {
                await BelraBex.SdhTransaction.TransferTrans(pID, pResID, pActiveUserID);
            }
            // Returns true whenever no exception was thrown, including for an empty ID list.
            return true;
        }

        [HttpPost("UpdateEmailedHTMLDocFields")]
        public async Task<bool> UpdateEmailedHTMLDocFields([FromQuery]int pContactID, [FromQuery]int pReservationID, [FromQuery]HTMLDocType pHTMLDocType,
        [FromQuery]UpdateDocsFieldsEnums pDocUpdateField, [FromQuery]int pActiveUserID, [FromBody]BelraBex.SdhHTMLDoc pHTMLDoc)
        {
            // All the document selectors come from the query, and the document object comes from
            // the body.
            return await BelraBex.SdhHTMLDoc.UpdateEmailedHTMLDocFields(pContactID, pReservationID, pHTMLDocType, pDocUpdateField, pActiveUserID, pHTMLDoc);
        }

        [HttpPost("AddReservatonCorrespondenceLog")]
        public async Task<bool> AddReservatonCorrespondenceLog([FromBody] ReservationsCorrespondenceLogModel pLog)
        {
            // Method arrives as a number in the log model and is cast to CorrespondenceMethod. The
            // handler returns nothing, so the endpoint reports true once it has finished.
            await BelraBex.ReservationsCorrespondenceLog.AddCorrospondenceLog(pLog.ReservationID, pLog.UserID, pLog.DocumentName, (CorrespondenceMethod)pLog.Method, pLog.EmailBody, pLog.SentToEmail);
            return true;
        }

        [HttpPost("PostImportedFile")]
        public async Task<bool> PostImportedFile([FromBody] PostedFile pFile, [FromQuery]ImportedDocTypes pImportDocID, [FromQuery]int pActiveUserID)
        {
            // File imports go to TorteBex. The import document type chooses how the posted file is
            // handled.
            return await TorteBex.Database_Imports.ImportDatabaseActivities.PostImportedFile(pFile, pImportDocID, pActiveUserID);
        }

        [HttpPost("ImportProducts")]
        public async Task<ImportedProductsStruct> ImportProducts([FromBody] PostedFile pFile, [FromQuery]ImportedDocTypes pImportDocID, [FromQuery]int pActiveUserID)
        {
            // Same input as PostImportedFile, but returns a summary of the imported products.
            return await TorteBex.Database_Imports.ImportDatabaseActivities.ImportProducts(pFile, pImportDocID, pActiveUserID);
        }

        [HttpPost("SaveContactPhotographImage")]
        public async Task<int> SaveContactPhotographImage([FromBody] VenueImageSaveStruct pSavedImage)
        {
            // Saves a contact photo sent as base64 and returns the new image ID, or -1 if the save
            // did not succeed.
            SdlImageModel mImgModel = new SdlImageModel();
            // There is no try/catch here, unlike the check-in actions. Invalid base64 text makes
            // the whole request fail instead of falling back to -1.
            byte[] BitArray = Convert.FromBase64String(pSavedImage.FileData);
            mImgModel.Image = BitArray;
            BitArray = null;

            mImgModel = await BelraBex.SdlImage.Save(mImgModel);
            // The ID is only returned when the saved model reports Saved. Otherwise the caller
            // gets -1, the same "no image" value the check-in actions use.
            if (mImgModel.Saved)
            {
                return mImgModel.ImageID;
            }
            return -1;
        }

        [HttpPost("SaveImage")]
        public async Task SaveImage([FromBody] SdlImageModel pImage)
        {
            // Saves the image model as sent. The result is not returned, so the caller gets an
            // empty response.
            await BelraBex.SdlImage.Save(pImage);
        }

        [HttpPost("MergeAccountInfo")]
        public async Task<bool> MergeAccountInfo([FromBody] List<int> pAccountIDs, [FromQuery] int pMainAccount, [FromQuery] int pActiveUserID)
        {
            // Merges the listed accounts using pMainAccount as the main account, and returns the
            // handler's boolean result.
            return await BelraBex.GarletorAccount.MergeAccountInfo(pAccountIDs, pMainAccount, pActiveUserID);
        }

    }
}
