using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Utility;

namespace Lordalia.Api.Services.Builders
{
    public class ApiInterfacesWebServiceBuilder
    {
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;

        public ApiInterfacesWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// <para>Name: LoadApiInterfaceDetails</para>
        /// <para>Returns: SdlInterfacesModel</para>
        /// <para>Purpose: Get the various API settings etc for a Tel Hub.
        /// Contains things like Interface ID & Adaptor ID's, plus user credentials as needed.</para> 
        /// </summary>
        public async Task<SdlInterfacesModel> LoadApiInterfaceDetails(int pVenueID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlInterfacesModel>($"LoadApiInterfaceDetails?pVenueID={pVenueID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetTelSetupFormInfo</para>
        /// <para>Returns: TelSetupFormInfo</para>
        /// <para>Purpose: Get various tel setup data</para> 
        /// </summary>
        public async Task<TelSetupFormInfo> GetTelSetupFormInfo(int pVenueID)
        {
            try
            {
                return await _restClient.WebApiCall<TelSetupFormInfo>("GetTelSetupFormInfo?pVenueID=" + pVenueID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: SaveApiInterfaceDetails</para>
        /// <para>Returns: SdlInterfacesModel</para>
        /// <para>Purpose: Update the Various API settings etc for a Tel Hub
        /// Contains things like Interface ID & Adaptor ID's, plus user credentials as needed.</para> 
        /// </summary>
        public async Task<SdlInterfacesModel> SaveApiInterfaceDetails(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlInterfacesModel>($"SaveApiInterfaceDetails?pActiveUserID={pActiveUserID}", pInterfaceSettings, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: LoadPOSRestaurants</para>
        /// <para>Returns: List POSRestaurants</para>
        /// <para>Purpose: Get the POS restaurants. These are used via external POS interface to Tablet.</para> 
        /// </summary>
        public async Task<List<POSRestaurant>> LoadPOSRestaurants()
        {
            try
            {
                return await _restClient.WebApiCall<List<POSRestaurant>>($"LoadPOSRestaurants", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetESDCategories</para>
        /// <para>Returns: List ESDCategory</para>
        /// <para>Purpose: Get the ESD Categories for a venue.
        /// These used to map line-items between ESD and lordalia Products.</para> 
        /// </summary>
        /// <returns></returns>
        public async Task<List<ESDCategory>> GetESDCategories()
        {
            try
            {
                return await _restClient.WebApiCall<List<ESDCategory>>($"GetESDCategories", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: SaveESDCategory</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Add an ESD Category to the Venue Link table</para> 
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SaveESDCategory(List<ESDCategory> pCategories)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveESDCategory", pCategories, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: DeleteESDCategory</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Delete an ESD Category from the Venue Link table</para> 
        /// </summary>
        public async Task<bool> DeleteESDCategory(int pProdTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"DeleteESDCategory?pProdTypeID={pProdTypeID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: SendHotelService</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Send restaurant transactions to ESD</para> 
        /// </summary>
        public async Task<bool> SendHotelService(List<SdhTransactionModel> pTransList)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SendHotelService", pTransList, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: CheckInESD</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Check reservation into ESD Hotel</para> 
        /// </summary>
        public async Task<bool> CheckInESD(List<StructuredReservationModel> pRes)
        {
            try
            {
                List<SdhReservationModel> reservations = _mapper.Map<List<StructuredReservationModel>, List<SdhReservationModel>>(pRes);

                return await _restClient.WebApiCall<bool>($"CheckInESD", reservations, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: CheckOutESD</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Check reservation out of ESD Hotel</para> 
        /// </summary>
        public async Task<bool> CheckOutESD(List<StructuredReservationModel> pRes)
        {
            try
            {
                List<SdhReservationModel> reservations = _mapper.Map<List<StructuredReservationModel>, List<SdhReservationModel>>(pRes);

                return await _restClient.WebApiCall<bool>($"CheckOutESD", reservations, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: AddCategoryToLinkTable</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Add an ESD Category to the link table</para> 
        /// </summary>
        public async Task<bool> AddCategoryToLinkTable(ESDCategory pCategory)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"AddCategoryToLinkTable", pCategory, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: LoadUnpostedESDReservations</para>
        /// <para>Returns: List UnpostedReservationsModel</para>
        /// <para>Purpose: Load up reservations that haven't been exported to ESD</para> 
        /// </summary>
        public async Task<List<UnpostedReservationsModel>> LoadUnpostedESDReservations()
        {
            try
            {
                return await _restClient.WebApiCall<List<UnpostedReservationsModel>>($"LoadUnpostedESDReservations", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: MarkReservationExportCompleted</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Mark a reservation as export complete</para> 
        /// </summary>
        public async Task<bool> MarkReservationExportCompleted(int pResID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"MarkReservationExportCompleted?pResID={pResID}", null, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: AddPOSRestaurants</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Add a POS restaurant</para> 
        /// </summary>
        public async Task<bool> AddPOSRestaurants(string pTabletPOSName, string pTabletPOSCode, string pTabletPOSAuth)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"AddPOSRestaurants?pTabletPOSName={pTabletPOSName}&pTabletPOSCode={pTabletPOSCode}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: DeletePOSRestaurants</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Delete a POS restaurant</para> 
        /// </summary>
        public async Task<bool> DeletePOSRestaurants(POSRestaurant pRestaurant)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"DeletePOSRestaurants", pRestaurant, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: SavePOSRestaurants</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Save POS restaurants</para> 
        /// </summary>
        public async Task<bool> SavePOSRestaurants(List<POSRestaurant> pRestaurants)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SavePOSRestaurants", pRestaurants, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: SaveCRSVenueSettings</para>
        /// <para>Returns: SdlInterfacesModel</para>
        /// <para>Purpose: Save CRS Venue Settings</para> 
        /// </summary>
        public async Task<SdlInterfacesModel> SaveCRSVenueSettings(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlInterfacesModel>($"SaveCRSVenueSettings?pActiveUserID={pActiveUserID}", pInterfaceSettings, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: SaveGOSEmailDocumentSettings</para>
        /// <para>Returns: bool</para>
        /// <para>Purpose: Save GOS Email Document Settings</para> 
        /// </summary>
        public async Task<bool> SaveGOSEmailDocumentSettings(updateGOSModel pGOSSetup, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveGOSEmailDocumentSettings?pActiveUserID={pActiveUserID}", pGOSSetup, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: CheckESDStatus</para>
        /// <para>Returns: ESDMessageResponseStruct</para>
        /// <para>Purpose: Check ESD Crendentials</para> 
        /// </summary>
        public async Task<ESDMessageResponseStruct> CheckESDStatus(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ESDMessageResponseStruct>($"CheckESDStatus?pActiveUserID={pActiveUserID}", pInterfaceSettings, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: InitialiseESD</para>
        /// <para>Returns: ESDMessageResponseStruct</para>
        /// <para>Purpose: Initialise communications to ESD</para> 
        /// </summary>
        public async Task<ESDMessageResponseStruct> InitialiseESD(DateTime pStartDate, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ESDMessageResponseStruct>($"InitialiseESD?pStartDate={pStartDate.ToString("yyyy-MM-dd HH:mm:ss")}&pActiveUserID={pActiveUserID}", null, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: RetrieveBDCGuestReviews</para>
        /// <para>Returns: ResponseStruct</para>
        /// <para>Purpose: Import Booking.com Guest reviews</para> 
        /// </summary>
        public async Task<ResponseStruct> RetrieveBDCGuestReviews()
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>($"RetrieveBDCGuestReviews", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetKeyCardInterfaceCurrentIP</para>
        /// <para>Returns: String</para>
        /// <para>Purpose: Get Key Card Interface Current IP address</para> 
        /// </summary>
        public async Task<string> GetKeyCardInterfaceCurrentIP()
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetKeyCardInterfaceCurrentIP", Method.Get); 
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: UpdateCRSActive</para>
        /// <para>Params: int pVenueID, bool pIsActive</para>
        /// <para>Returns: Boolean</para>
        /// <para>Purpose: Update the last active date on the CB_Venues table.
        /// Done as a call from ProcEXEs, as sometimes needed here inc from Manual Reconnect button click</para> 
        /// </summary>
        public async Task<bool> UpdateCRSActive(int pVenueID, bool pIsActive)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"UpdateCRSActive?pVenueID={pVenueID}&pIsActive={pIsActive}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetSerialPortNames</para>
        /// <para>Returns: String Array</para>
        /// <para>Purpose: Pass back serial port list</para> 
        /// </summary>
        public async Task<string[]> GetSerialPortNames()
        {
             try
            {
                return await _restClient.WebApiCall<string[]>($"GetSerialPortNames", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Supplier Invoice Import Methods

        /// <summary>
        /// <para>Name: LoadGRVImportMappings</para>
        /// <para>Returns: List GRVImportMappingCodeModel</para>
        /// <para>Purpose: Load mappings used when importing Supplier Invoices from inc email imports</para> 
        /// </summary>
        public async Task<List<GRVImportMappingCodeModel>> LoadGRVImportMappings(int pVendorID)
        {
            try
            {
                return await _restClient.WebApiCall<List<GRVImportMappingCodeModel>>($"LoadGRVImportMappings?pVendorID={pVendorID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: SaveGRVImportMappings</para>
        /// <para>Returns: List GRVImportMappingCodeModel</para>
        /// <para>Purpose: Save mappings used when importing Supplier Invoices from and email imports</para> 
        /// </summary>
        public async Task<List<GRVImportMappingCodeModel>> SaveGRVImportMappings(List<GRVImportMappingCodeModel> pGRVImportMappings)
        {
            try
            {
                return await _restClient.WebApiCall<List<GRVImportMappingCodeModel>>($"SaveGRVImportMappings", pGRVImportMappings, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetSupplierInvLayouts</para>
        /// <para>Returns: List of Vendor layouts from Docmatic</para>
        /// <para>Purpose: To pass list of Vendor LayoutID</para> 
        /// </summary>
        public async Task<List<ComboStruct>> GetSupplierInvLayouts()
        {
            try
            {
                var retVal = new List<ComboStruct>();
#if DEBUG
                string strUrl = "https://scanning-dev.invoices.example/v1" + "/invoices/vendors";
                string akey = "<SCANNING_API_KEY_DEV>";
#else
                string strUrl = "https://scanning.invoices.example/v1" + "/invoices/vendors";
                string akey = "<SCANNING_API_KEY>";
#endif
                HttpClient client = new HttpClient { DefaultRequestHeaders = {
                        {"ApiKey", akey },
                    }
                };

                HttpResponseMessage response = await client.GetAsync(strUrl);

                if (response.IsSuccessStatusCode)
                {
                    string retContent = await response.Content.ReadAsStringAsync();

                    retContent = retContent.Replace("\"name\"", "\"text\"");

                    JObject jsResult = JObject.Parse(retContent);

                    var tstLayouts = jsResult["data"];

                    retVal = JsonConvert.DeserializeObject<List<Infrastructure.Common.Structs.ComboStruct>>(tstLayouts.ToString());

                    var nullLayout = new Infrastructure.Common.Structs.ComboStruct { ID = -1, Text = "< None >" };

                    retVal.Insert(0, nullLayout);
                }
                return retVal;
            }
            catch (Exception exp)
            {
                LoggerService.WriteLog(0, LordaliaLogType.Docmatic, $"GetSupplierInvLayouts Is not working correctly", exp);
                return null;
            }
        }

        /// <summary>
        /// <para>Name: GetSupplierInvoiceResult</para>
        /// <para>Returns: GRV supplier Invoice data</para>
        /// <para>Purpose: Get the results of GRV Supplier Invoice</para> 
        /// </summary>
        public async Task<GRVImportModel.GRVInvoiceResultData> GetSupplierInvoiceResult(string pJobID, int pCounter = 0)
        {
            GRVImportModel.GRVInvoiceResultData retVal = new GRVImportModel.GRVInvoiceResultData { Message = "Could not get Supplier Invoice result" };
            try
            {
#if DEBUG
                string strUrl = "https://scanning-dev.invoices.example/v1" + "/invoices/jobs/results/" + pJobID;
                string akey = "<SCANNING_API_KEY_DEV>";
#else
                string strUrl = "https://scanning.invoices.example/v1" + "/invoices/jobs/results/" + pJobID;
                string akey = "<SCANNING_API_KEY>";
#endif
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("ApiKey", akey); 
                    HttpResponseMessage response = client.GetAsync(strUrl).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string retContent = await response.Content.ReadAsStringAsync();

                        JObject jsResult = JObject.Parse(retContent);

                        if (response.IsSuccessStatusCode)
                        {
                            if (jsResult["data"] != null && jsResult["data"].HasValues && jsResult["data"]["processingComplete"] != null)
                            {
                                if ((bool)jsResult["data"]["processingComplete"])
                                {
                                    if (((string)jsResult["data"]["status"]).ToString() == "ERROR")
                                    {
                                        return retVal;
                                    }

                                    string jsonString = ((JObject)jsResult).ToString();

                                    retVal = JsonConvert.DeserializeObject<GRVImportModel.GRVInvoiceResultData>(jsonString, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                                    retVal.Result = response.IsSuccessStatusCode;
                                }
                                else
                                {
                                    if (pCounter > 18)
                                    {
                                        retVal.Message = "Supplier Invoice still being processed, please re-try";
                                        return retVal;
                                    }

                                    await Task.Delay(5000);
                                    return await GetSupplierInvoiceResult(pJobID, pCounter + 1); //Call again, increment counter
                                }
                            }
                            else
                            {
                                return retVal;
                            }
                        }
                        else
                        {
                            return retVal;
                        }
                    }
                    else
                    {

                        return retVal;

                    }
                }
                return retVal;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: UploadSupplierInvoice</para>
        /// <para>Returns: result of uploaded document</para>
        /// <para>Purpose: To upload a supplier invoice document for processing</para> 
        /// </summary>
        public async Task<GRVUploadResultData> UploadSupplierInvoice(int pVendorID, int pVenueID, IFormFile pFile)
        {
            GRVUploadResultData retVal = new GRVUploadResultData { Message = "Could not upload Supplier Invoice" };
            try
            {
                var fileBytes = new byte[pFile.Length];

                using (var stream = pFile.OpenReadStream())
                {
                    stream.Read(fileBytes, 0, (int)pFile.Length);
                }
#if DEBUG
                string strUrl = "https://scanning-dev.invoices.example/v1" + "/invoices/jobs/submit";
                string akey = "<SCANNING_API_KEY_DEV>";
#else
                string strUrl = "https://scanning.invoices.example/v1" + "/invoices/jobs/submit";
                string akey = "<SCANNING_API_KEY>";
#endif
                var Content = new MultipartFormDataContent{
                        { new ByteArrayContent(fileBytes), "file", pFile.FileName },
                        { new StringContent(pVendorID.ToString()), "vendorId" },
                        { new StringContent(pVenueID.ToString()), "venueID" },
                };

                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, strUrl);
                request.Headers.Add("ApiKey", akey);
                request.Content = Content;
                var response = await client.SendAsync(request);

                JObject jsResult = JObject.Parse(await response.Content.ReadAsStringAsync());

                retVal.Result = response.IsSuccessStatusCode;

                if (jsResult["message"] != null)
                {
                    retVal.Message = jsResult["message"].ToString();
                }

                if (jsResult["data"] != null && jsResult["data"].HasValues && jsResult["data"]["jobId"] != null)
                {
                    retVal.JobId = jsResult["data"]["jobId"].ToString();
                }
                return retVal;
            }
            catch (Exception exp)
            {
                LoggerService.WriteLog(0, LordaliaLogType.Docmatic, "Error uploading invoice to Docmatic ", exp);
                if (exp.Message.ToLower().Contains("no such host"))
                {
                    retVal.Message = "No response from Docmatic.";
                }
                else
                {
                    retVal.Message = "System error attempting to upload document.";
                }
                return retVal;
            }
        }

        #endregion

        /// <summary>
        /// <para>Name: GetESDMeasurementUnits</para>
        /// <para>Returns: KeyValuePair</para>
        /// <para>Purpose: Get ESD Measuremnet units</para> 
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetESDMeasurementUnits()
        {
            try
            {
                return await _restClient.WebApiCall<List<KeyValuePair<string, string>>>("GetESDMeasurementUnits", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetESDPackaging</para>
        /// <para>Returns: KeyValuePair</para>
        /// <para>Purpose: Get ESD Packaging units</para> 
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetESDPackaging()
        {
            try
            {
                return await _restClient.WebApiCall<List<KeyValuePair<string, string>>>("GetESDPackaging", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetESDCodes</para>
        /// <para>Returns: ESDCodesStruct</para>
        /// <para>Purpose: Get ESD Codes</para> 
        /// </summary>
        public async Task<ESDCodesStruct> GetESDCodes()
        {
            try
            {
                return await _restClient.WebApiCall<ESDCodesStruct>("GetESDCodes", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: UpdateImportItems</para>
        /// <para>Returns: ESDMessageResponseStruct</para>
        /// <para>Purpose: Update Import Items</para> 
        /// </summary>
        public async Task<ESDMessageResponseStruct> UpdateImportItems(List<ESDPurchaseItemStruct> pItems, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ESDMessageResponseStruct>($"UpdateImportItems" + $"?pActiveUserID={pActiveUserID}", pItems, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: UpdateESDStock</para>
        /// <para>Returns: ESDMessageResponseStruct</para>
        /// <para>Purpose: Update ESD Stock levels</para> 
        /// </summary>
        public async Task<ESDMessageResponseStruct> UpdateESDStock(string pOrderNumber, string pStockType, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ESDMessageResponseStruct>($"UpdateESDStock" + $"?pOrderNumber={pOrderNumber}&pStockType={pStockType}&pActiveUserID={pActiveUserID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: UpdateAllESDStock</para>
        /// <para>Returns: ESDMessageResponseStruct</para>
        /// <para>Purpose: Update all ESD before stock takes (from web service)</para> 
        /// </summary>
        public async Task<ESDMessageResponseStruct> UpdateAllESDStock(List<int> pVenueIDs)
        {
            try
            {
                return await _restClient.WebApiCall<ESDMessageResponseStruct>($"UpdateAllESDStock", pVenueIDs, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: UpdateESDStockVariance</para>
        /// <para>Returns: ESDMessageResponseStruct</para>
        /// <para>Purpose: Update ESD Stock variance</para> 
        /// </summary>
        public async Task<ESDMessageResponseStruct> UpdateESDStockVariance(int pProductID, decimal pVariance, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ESDMessageResponseStruct>($"UpdateESDStockVariance" + $"?pProductID={pProductID}&pVariance={pVariance}&pActiveUserID={pActiveUserID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: SaveESDProductItem</para>
        /// <para>Returns: ESDMessageResponseStruct</para>
        /// <para>Purpose: Save ESD Product</para> 
        /// </summary>
        public async Task<ESDMessageResponseStruct> SaveESDProductItem(SdhProductModel pProduct, int pActiveUserID, bool pCreateInESD)
        {
            try
            {
                return await _restClient.WebApiCall<ESDMessageResponseStruct>($"SaveESDProductItem?pActiveUserID={pActiveUserID}&pCreateInESD={pCreateInESD}", pProduct, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// <para>Name: SaveESDExpenseItem</para>
        /// <para>Returns: ESDMessageResponseStruct</para>
        /// <para>Purpose: Save ESD Expense</para> 
        /// </summary>
        public async Task<ESDMessageResponseStruct> SaveESDExpenseItem(SdlExpenseTypeModel pExpenseType, int pActiveUserID, bool pCreateInESD)
        {
            try
            {
                return await _restClient.WebApiCall<ESDMessageResponseStruct>($"SaveESDExpenseItem?pActiveUserID={pActiveUserID}&pCreateInESD={pCreateInESD}", pExpenseType, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// <para>Name: SaveESDLevyItem</para>
        /// <para>Returns: ESDMessageResponseStruct</para>
        /// <para>Purpose: Save ESD Levy</para> 
        /// </summary>
        public async Task<ESDMessageResponseStruct> SaveESDLevyItem(LevyInfo pLevy, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ESDMessageResponseStruct>($"SaveESDLevyItem?pActiveUserID={pActiveUserID}", pLevy, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetESDOriginCountries</para>
        /// <para>Returns: KeyValuePair</para>
        /// <para>Purpose: Get ESD Origin Countries</para> 
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetESDOriginCountries()
        {
            try
            {
                return await _restClient.WebApiCall<List<KeyValuePair<string, string>>>("GetESDOriginCountries", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: SetReservationKeyCardCreatedTrue</para>
        /// <para>Returns: Nothing: but sets the key card created on reservation to true</para>
        /// <para>Purpose: To record that a key card as been created on this reservation</para> 
        /// </summary>
        public async Task SetReservationKeyCardCreatedTrue(int pReservationID)
        {
            try
            {
                await _restClient.WebApiCall($"SetReservationKeyCardCreatedTrue?pReservationID={pReservationID}", Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: DeactivateAllDevicesExceptProvider</para>
        /// <para>Returns: boolean</para>
        /// <para>Purpose: To deactivate all other devices for the venue except the one passed in</para> 
        /// </summary>
        public async Task<bool> DeactivateAllDevicesExceptProvider(int pProvider)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"DeactivateAllDevicesExceptProvider?pProvider={pProvider}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetEfrisCurrencies</para>
        /// <para>Returns: KeyValuePair</para>
        /// <para>Purpose: Get Efris Currencies</para> 
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetEfrisCurrencies()
        {
            try
            {
                return await _restClient.WebApiCall<List<KeyValuePair<string, string>>>("GetCurrencies", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetESDBranches</para>
        /// <para>Returns: KeyValuePair</para>
        /// <para>Purpose: Get ESD Branches</para> 
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetESDBranches()
        {
            try
            {
                return await _restClient.WebApiCall<List<KeyValuePair<string, string>>>("GetESDBranches", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetESDItems</para>
        /// <para>Returns: List ESDItemStruct</para>
        /// <para>Purpose: Get ESD Items</para> 
        /// </summary>
        public async Task<List<ESDItemStruct>> GetESDItems()
        {
            try
            {
                return await _restClient.WebApiCall<List<ESDItemStruct>>("GetESDItems", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetESDPurchases</para>
        /// <para>Returns: List ESDPurchaseStruct</para>
        /// <para>Purpose: Get ESD Purchases</para> 
        /// </summary>
        public async Task<List<ESDPurchaseStruct>> GetESDPurchases(int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ESDPurchaseStruct>>("GetESDPurchases?pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetESDImports</para>
        /// <para>Returns: List ESDPurchaseItemStruct</para>
        /// <para>Purpose: Get ESD Imports</para> 
        /// </summary>
        public async Task<List<ESDPurchaseItemStruct>> GetESDImports(int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ESDPurchaseItemStruct>>("GetESDImports?pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Name: GetESDItemCodes</para>
        /// <para>Returns: List ESDCodesClassStruct</para>
        /// <para>Purpose: Get ESD Item Codes</para> 
        /// </summary>
        public async Task<List<ESDCodesClassStruct>> GetESDItemCodes()
        {
            try
            {
                return await _restClient.WebApiCall<List<ESDCodesClassStruct>>("GetESDItemCodes", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
