/*
 * Sends invoices, customers, users, items, purchases and stock data to a tax signing service as
 * JSON and reads its replies. The OSCU methods mostly post to fixed endpoints and send cmcKey,
 * which InitTimsDeviceOSCU stores in ESDTerminalID. The VSCU methods build an http URL from
 * ESDHostName and ESDPort and drop cmcKey. Each request puts the active venue's VAT number in tin
 * and ESDPosVendor in bhfId, goes through WebRequests.DoWebRequest, and has resultCd checked
 * against EsdResultCode values. Invoice signing builds a header with tax totals plus one item line
 * per unit of quantity and stores the returned signature with SdhInvoice.UpdateESDConfirmation.
 * Pushed customers and users are flagged with MarkESDExported so later runs skip them, and most
 * failures are written to CustomLogger and reported through a bool and an out message.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers.Extensions;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utils;
using DateTime = System.DateTime;

namespace BelraBex
{
    public partial class TimsESDInterface
    {
        #region V1
        #region OSCU

        /// <summary>
        /// Posts tin, bhfId and the POS serial number to the device initialisation endpoint. When
        /// the reply has data.info, its cmcKey is stored in ESDTerminalID and the settings are
        /// saved. That stored key is what the later OSCU requests send as cmcKey, so they depend on
        /// this having run. The result is true only when pMessage ends up null or empty.
        /// </summary>
        public static bool InitTimsDeviceOSCU(SdlInterfacesModel pInterfaceSettings, out string pMessage, int pActiveUserID = -1)
        {
            // pMessage starts as a failure text and is replaced only when resultCd parses to 0. A
            // missing or non-zero resultCd, a reply that is not JSON, or an exception before that
            // point all leave this text, and the method returns false.
            pMessage = "Could not initiliase device";
            try
            {
                // Here tin comes from the cached active venue, not from pInterfaceSettings, while
                // bhfId and dvcSrlNo come from the settings passed in.
                JObject lData = new JObject { { "tin", SdlCache.ActiveVenue.VATRegNo }, { "bhfId", pInterfaceSettings.ESDPosVendor }, { "dvcSrlNo", pInterfaceSettings.ESDPosSerialNumber } };
                // JObject.Parse throws when the reply text is empty or not JSON. The catch below
                // logs that, and the method returns false with the initial message.
                JObject lDeviceInitializationParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/selectInitOsdcInfo",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lDeviceInitializationParsed.IsNullOrEmpty())
                {
                    if (!lDeviceInitializationParsed["resultCd"].IsNullOrEmpty())
                    {
                        // int.Parse accepts only a plain integer string, so a non-numeric resultCd
                        // throws into the catch. With resultCd 0, the server's resultMsg becomes
                        // pMessage, and the method then returns true only if that message is
                        // empty.
                        if (int.Parse(lDeviceInitializationParsed["resultCd"].ToString()) == 0)
                        {
                            pMessage = lDeviceInitializationParsed["resultMsg"].ToString();
                        }
                    }
                    // This block runs whatever resultCd was, so a reply with a non-zero code but a
                    // data.info object still updates and saves ESDTerminalID. If data is absent,
                    // indexing the null token throws a NullReferenceException, which the catch
                    // logs.
                    if (!lDeviceInitializationParsed["data"]["info"].IsNullOrEmpty())
                    {
                        pInterfaceSettings.ESDTerminalID = lDeviceInitializationParsed["data"]["info"]["cmcKey"].ToString();
                        // Wait blocks this synchronous method until the save finishes. A failed
                        // save surfaces as an AggregateException caught below, after ESDTerminalID
                        // has already been changed on the settings object in memory.
                        SdlInterfaces.Save(pInterfaceSettings, pActiveUserID, false).Wait();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged against the active venue and swallowed, so the caller
                // learns of them only through pMessage and the return value.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return string.IsNullOrEmpty(pMessage);
        }

        /// <summary>
        /// Instance method that sends the venue tin, bhfId, the stored cmcKey and ESDStartDate as
        /// lastReqDt to the code list endpoint with GET, then parses the reply as a JObject. Any
        /// request or parse failure is logged and swallowed, and nothing is returned.
        /// </summary>
        public void TimsCodeSearchOSCU(SdlInterfacesModel pInterfaceSettings)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "lastReqDt", pInterfaceSettings.ESDStartDate }
                };
                JObject lCodeSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/selectCodeList",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lCodeSearchParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        public void TimsCustomerSearchOSCU(SdlInterfacesModel pInterfaceSettings, SdlContactModel pContact)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "custmTin", pContact.BuyerTPIN }
                };

                JObject lCustomerSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = pInterfaceSettings.ESDHostName + "/selectCustomer",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lCustomerSearchParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Uses the same request body as the code search (tin, bhfId, cmcKey and ESDStartDate as
        /// lastReqDt) but sends it to the notice list endpoint. Failures are logged and swallowed.
        /// </summary>
        public void TimsNoticeSearchOSCU(SdlInterfacesModel pInterfaceSettings)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "lastReqDt", pInterfaceSettings.ESDStartDate }
                };
                JObject lNoticeSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/selectNoticeList",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lNoticeSearchParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Uses the same four-field search body, sent to the item class list endpoint. An exception
        /// from the request or from JObject.Parse is logged, and the method simply returns.
        /// </summary>
        public void TimsItemClassSearchOSCU(SdlInterfacesModel pInterfaceSettings)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "lastReqDt", pInterfaceSettings.ESDStartDate }
                };
                JObject lItemClassSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/selectItemClsList",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lItemClassSearchParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Builds an item body keyed by the venue tin, bhfId and the stored cmcKey and sends it
        /// with GET. Exceptions from building, sending or parsing are logged and swallowed.
        /// </summary>
        public void TimsItemSaveOSCU(SdlInterfacesModel pInterfaceSettings, List<SdhProductModel> pProducts)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "itemClsCd", pInterfaceSettings.ESDStartDate },
                    { "itemCd", pProducts.Count },
                    { "itemTyCd", pInterfaceSettings.ESDStartDate },
                    { "itemNm", pInterfaceSettings.ESDStartDate },
                    { "itemStdNm", pInterfaceSettings.ESDStartDate },
                    { "orgnNatCd", pInterfaceSettings.ESDStartDate },
                    { "pkgUnitCd", pInterfaceSettings.ESDStartDate },
                    { "qtyUnitCd", pInterfaceSettings.ESDStartDate },
                    { "taxTyCd", pInterfaceSettings.ESDStartDate },
                    { "btchNo", pInterfaceSettings.ESDStartDate },
                    { "bcd", pInterfaceSettings.ESDStartDate },
                    { "dftPrc", pInterfaceSettings.ESDStartDate },
                    { "grpPrcL1", pInterfaceSettings.ESDStartDate },
                    { "grpPrcL2", pInterfaceSettings.ESDStartDate },
                    { "grpPrcL3", pInterfaceSettings.ESDStartDate },
                    { "grpPrcL4", pInterfaceSettings.ESDStartDate },
                    { "grpPrcL5", pInterfaceSettings.ESDStartDate },
                    { "addInfo", pInterfaceSettings.ESDStartDate },
                    { "sftyQty", pInterfaceSettings.ESDStartDate },
                    { "isrcAplcbYn", pInterfaceSettings.ESDStartDate },
                    { "useYn", pInterfaceSettings.ESDStartDate },
                    { "regrId", pInterfaceSettings.ESDStartDate },
                    { "regrNm", pInterfaceSettings.ESDStartDate },
                    { "modrId", pInterfaceSettings.ESDStartDate },
                    { "modrNm", pInterfaceSettings.ESDStartDate }
                };
                JObject lItemSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/selectItemClsList",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lItemSaveParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Static search for items, using the same tin, bhfId, cmcKey and lastReqDt body as the
        /// other OSCU searches. Errors are logged against the active venue.
        /// </summary>
        public static void TimsItemSearchOSCU(SdlInterfacesModel pInterfaceSettings, List<SdhProductModel> pProducts)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "lastReqDt", pInterfaceSettings.ESDStartDate }
                };
                JObject lItemSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/selectItemList",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lItemSearchParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Static branch search that sends the shared four-field body to the branch list endpoint.
        /// A failed request or unparsable reply is logged rather than thrown.
        /// </summary>
        public static void TimsBranchSearchOSCU(SdlInterfacesModel pInterfaceSettings, List<SdhProductModel> pProducts)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "lastReqDt", pInterfaceSettings.ESDStartDate }
                };
                JObject lBranchSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/selectBhfList",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lBranchSearchParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }

        /// <summary>
        /// Registers the first contact in pContacts. An empty list makes pContacts[0] throw
        /// ArgumentOutOfRangeException, and a null list throws NullReferenceException; both are
        /// logged. custNm joins Firstname and Lastname directly, and useYn is Y or N from IsActive.
        /// </summary>
        public static void TimsCustomerSaveOSCU(SdlInterfacesModel pInterfaceSettings, List<SdlContactModel> pContacts)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "custNo", pContacts[0].BuyerLPONumber },
                    { "custTin", pContacts[0].BuyerTPIN },
                    { "custNm", pContacts[0].Firstname + pContacts[0].Lastname },
                    { "adrs", pContacts[0].AddressHomeAddress },
                    { "telNo", pContacts[0].TelNumberCell },
                    { "email", pContacts[0].EmailAddress },
                    { "faxNo", pContacts[0].FaxNumberHome },
                    { "useYn", pContacts[0].IsActive ? "Y" : "N" },
                    { "remark", pContacts[0].Comment },
                    { "regrId", pContacts[0].Comment },
                    { "regrNm", pContacts[0].Comment },
                    { "modrId", pContacts[0].Comment },
                    { "modrNm", pContacts[0].Comment }
                };
                JObject lCustomerSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/saveBhfCustomer",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lCustomerSaveParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Sends the first user in pUsers, with the venue's AddressWorkAddress as adrs, CellNumber
        /// as cntc and useYn from IsActive, while authCd, remark and the registrar and modifier
        /// fields are empty strings. An empty list throws on pUsers[0], and that is logged.
        /// </summary>
        public static void TimsUserSaveOSCU(SdlInterfacesModel pInterfaceSettings, List<SdlUserModel> pUsers)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "userId", pUsers[0].UserID },
                    { "userNm", pUsers[0].LoginName},
                    { "pwd", pUsers[0].LoginPassword },
                    { "adrs", SdlCache.ActiveVenue.AddressWorkAddress },
                    { "cntc", pUsers[0].CellNumber },
                    { "authCd", string.Empty },
                    { "remark", string.Empty },
                    { "useYn", pUsers[0].IsActive ? "Y" : "N" },
                    { "regrId", string.Empty },
                    { "regrNm", string.Empty },
                    { "modrId", string.Empty },
                    { "modrNm", string.Empty }
                };
                JObject lUserSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/saveBhfUser",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lUserSaveParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Indexes pUsers[0] like the user save, so it needs at least one element. The body's useYn
        /// is Y or N from that element's IsActive, and the registrar and modifier fields are empty
        /// strings.
        /// </summary>
        public static void TimsInsuranceSaveOSCU(SdlInterfacesModel pInterfaceSettings, List<SdlUserModel> pUsers)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "isrccCd", pUsers[0].UserID },
                    { "isrccNm", pUsers[0].LoginName},
                    { "isrcRt", pUsers[0].LoginPassword },
                    { "useYn", pUsers[0].IsActive ? "Y" : "N" },
                    { "regrId", string.Empty },
                    { "regrNm", string.Empty },
                    { "modrId", string.Empty },
                    { "modrNm", string.Empty }
                };
                JObject lInsuranceSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/saveBhfInsurance",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lInsuranceSaveParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Import item search with the shared tin, bhfId, cmcKey and lastReqDt body. Any failure is
        /// logged against the active venue.
        /// </summary>
        public static void TimsImportItemSearchOSCU(SdlInterfacesModel pInterfaceSettings, List<SdlUserModel> pUsers)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "lastReqDt", pInterfaceSettings.ESDStartDate }
                };
                JObject lImportItemSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/selectImportItemList",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lImportItemSearchParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Reads pUsers[0] for several fields, so an empty list throws before any request and is
        /// logged. The remaining fields are sent as empty strings.
        /// </summary>
        public static void TimsImportItemUpdateOSCU(SdlInterfacesModel pInterfaceSettings, List<SdlUserModel> pUsers)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "taskCd", pUsers[0].UserID },
                    { "dclDe", pUsers[0].LoginName},
                    { "itemSeq", pUsers[0].LoginPassword },
                    { "hsCd", pUsers[0].IsActive ? "Y" : "N" },
                    { "itemClCd", string.Empty },
                    { "itemCd", string.Empty },
                    { "imptItemsttsCd", string.Empty },
                    { "remark", string.Empty },
                    { "modrId", string.Empty },
                    { "modrNm", string.Empty }
                };
                JObject lImportItemUpdateParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/selectImportItemList",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lImportItemUpdateParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Entry point for OSCU signing. pExpTransID is passed on as the credit note id and pTran
        /// as the write-off transaction, so a positive pExpTransID or a non-null pTran signs the
        /// document as a credit note. The backlog below is retried only when the current document
        /// signs successfully, and the results of those retries are ignored. Nothing here catches
        /// exceptions, so a failure in any signing call stops the sweep and reaches the awaiting
        /// caller.
        /// </summary>
        public static async Task SignInvoiceOSCU(SdhInvoiceModel pInvoice, int pExpTransID, SdhTransactionModel pTran, SdlVenueInfoModel pActiveVenue, int pActiveUserID)
        {
            // An invoice whose Transactions list fails ListIsNullOrEmpty is skipped without
            // signing or retrying the backlog. This also keeps the Transactions[0] read in the
            // header from throwing for this document.
            if (pInvoice.Transactions.ListIsNullOrEmpty())
                return;

            if (await signInvoiceOSCU(pInvoice, pExpTransID, pTran, pActiveVenue, pActiveUserID))
            {
                // Invoices still unsigned since SdlCache.Interfaces.ESDStartDate are each signed
                // as plain invoices by passing -1 and no write-off. Each call is awaited before
                // the next starts, so documents go out one at a time in the order the query
                // returns them.
                List<SdhInvoiceModel> unsignedESDInvoices = await SdhInvoice.getUnsignedESDInvoices(SdlCache.Interfaces.ESDStartDate);
                if (!unsignedESDInvoices.ListIsNullOrEmpty())
                {
                    foreach (SdhInvoiceModel invoice in unsignedESDInvoices)
                        await signInvoiceOSCU(invoice, -1, null, pActiveVenue, pActiveUserID);
                }

                // Unsigned credit notes are resent with a credit note id of 1. Because 1 is
                // positive, rcptTyCd and salesSttsCd take their credit-note values, only
                // non-positive transactions become lines, and UpdateESDConfirmation is told the
                // document is a credit note.
                unsignedESDInvoices = await SdhInvoice.getUnsignedESDCredNotes(SdlCache.Interfaces.ESDStartDate);
                if (!unsignedESDInvoices.ListIsNullOrEmpty())
                {
                    foreach (SdhInvoiceModel invoice2 in unsignedESDInvoices)
                        await signInvoiceOSCU(invoice2, 1, null, pActiveVenue, pActiveUserID);
                }

                // Write-offs come back as transactions, not invoices. Each one's invoice is loaded
                // by WriteOff_InvoiceID and signed with the write-off passed as pWriteOffTran,
                // which replaces the invoice's item lines with a single line for the write-off
                // amount.
                List<SdhTransactionModel> unsignedESDWriteOffs = await SdhInvoice.getUnsignedESDWriteOffs(SdlCache.Interfaces.ESDStartDate);
                if (!unsignedESDWriteOffs.ListIsNullOrEmpty())
                {
                    foreach (SdhTransactionModel writeoff in unsignedESDWriteOffs)
                        await signInvoiceOSCU(await SdhInvoice.Load(writeoff.WriteOff_InvoiceID), -1, writeoff, pActiveVenue, pActiveUserID);
                }
            }
        }

        /// <summary>
        /// Builds the sale payload for one invoice, credit note or write-off and posts it. On a
        /// reply carrying resultCd, it stores the returned signature data through
        /// SdhInvoice.UpdateESDConfirmation and returns that call's result. It returns false for a
        /// positive write-off, a reply without a brace pair, and a reply without resultCd. If no
        /// item lines qualify, nothing is sent and the invoice is only marked ESDPrinted and saved.
        /// </summary>
        private static async Task<bool> signInvoiceOSCU(SdhInvoiceModel pInvoice, int pCreditNoteTransID, SdhTransactionModel pWriteOffTran, SdlVenueInfoModel pActiveVenue, int pActiveUserID)
        {
            // type only decides which transactions the per-line loop keeps. The header's rcptTyCd
            // and salesSttsCd look only at pCreditNoteTransID, so a write-off passed with -1 gets
            // the same header codes as an invoice.
            TransactionType type = pCreditNoteTransID <= 0 && pWriteOffTran == null ? TransactionType.Invoice : TransactionType.CreditNote;

            // When the machine check in Methods returns true, the whole invoice model is
            // serialized into a debug log before anything else happens.
            if (Methods.IsLordaliaPC())
                CustomLogger.CreateLog(-1, LordaliaLogType.DebugLog, "DEBUG LOG: pInvoice - " + SdlCache.ConvertJsonToString(pInvoice), null);

            // Supplies the registrar and modifier ids and names. No part of this method catches
            // exceptions, so a failed load, request or parse propagates to the awaiting caller.
            SdlUserModel activeUser = await SdlUser.Load(pActiveUserID);

            decimal invoiceAmount = 0;
            decimal IPLAmount = 0;
            decimal taxAmount = 0;

            // Sums Amount and Tax1 over every transaction regardless of sign, before any
            // filtering. For example, lines of 100 and -20 give invoiceAmount 80. These unfiltered
            // totals feed every amount in the header.
            for (int i = 0; i < pInvoice.Transactions.Count; i++)
            {
                invoiceAmount += pInvoice.Transactions[i].Amount;
                taxAmount += pInvoice.Transactions[i].Tax1;
            }
            JArray jSDlines = new JArray();

            // Each value is turned into a JValue when this initializer runs. Later changes to
            // taxAmount in the write-off branch and in the line loop therefore do not reach
            // taxAmtA or totTaxAmt. Only tax bucket A is filled, and B to E are zero. taxRtA is
            // the percentage of the first transaction's Tax1ID.
            JObject jSDetails = new JObject
            {
                { "tin", pActiveVenue.VATRegNo },
                { "bhfId", SdlCache.Interfaces.ESDPosVendor },
                { "cmcKey", SdlCache.Interfaces.ESDTerminalID },
                { "trdInvcNo", pInvoice.BuyerTPIN },
                { "invcNo", pInvoice.InvoiceID },
                { "orgInvcNo", pInvoice.InvoiceID },
                { "rcptTyCd", pCreditNoteTransID > 0 ? "R" : "S" },
                { "salesSttsCd", pCreditNoteTransID > 0 ? "05" : "02" },
                { "cfmDt", DateTime.Now.ToString("yyyyMMddhhmmss") },
                { "salesDt", pInvoice.IssueDate },
                { "totItemCnt", pInvoice.Transactions.Count },
                { "taxblAmtA", roundDecimal(invoiceAmount)},
                { "taxblAmtB", 0 },
                { "taxblAmtC", 0 },
                { "taxblAmtD", 0 },
                { "taxblAmtE", 0 },
                { "taxRtA", SdhTaxes.GetTaxInfo(pInvoice.Transactions[0].Tax1ID).mPercentage.ToString() },
                { "taxRtB", 0 },
                { "taxRtC", 0 },
                { "taxRtD", 0 },
                { "taxRtE", 0 },
                { "taxAmtA",roundDecimal( taxAmount) },
                { "taxAmtB", 0 },
                { "taxAmtC", 0 },
                { "taxAmtD", 0 },
                { "taxAmtE", 0 },
                { "totTaxblAmt", roundDecimal(invoiceAmount) },
                { "totTaxAmt", roundDecimal(taxAmount) },
                { "totAmt", roundDecimal(invoiceAmount) },
                { "prchrAcptcYn", "Y" },
                { "regrId", activeUser.UserID },
                { "regrNm", activeUser.Firstname + activeUser.Lastname },
                { "modrId", activeUser.UserID },
                { "modrNm", activeUser.Firstname + activeUser.Lastname }
            };

            // The receipts object is nested under the header, with its publication time taken from
            // the local clock when the payload is built.
            JObject jReceipts = new JObject
            {
                { "rcptPbctDt", DateTime.Now.ToString("yyyyMMddhhmmss") },
                { "prchrAcptcYn", "Y" }
            };

            jSDetails["receipts"] = jReceipts;

            // A write-off must have a zero or negative Amount; a positive one returns false before
            // any request is sent. Example: Amount -115 and Tax1 -15 give taxAmount -15 and exVat
            // -100, which is sent as one line with quantity 1 and unitNetto and sumAmount of -100.
            if (pWriteOffTran != null)
            {
                if (pWriteOffTran.Amount > 0)
                    return false;

                taxAmount = roundDecimal(pWriteOffTran.Tax1);
                decimal exVat = roundDecimal(pWriteOffTran.Amount - taxAmount);
                IPLAmount = exVat;

                JObject loopObject = new JObject
                {
                    { "Description", pWriteOffTran.Comments },
                    { "quantity", 1 },
                    { "unitNetto", exVat},
                    { "sumAmount", exVat},
                };
                jSDlines.Add(loopObject);
            }
            else
            {
                // For an ordinary invoice or credit note, each kept transaction is expanded into
                // item lines. Invoices drop negative amounts and credit notes drop positive ones;
                // zero amounts are kept in both cases.
                for (int i = 0; i < pInvoice.Transactions.Count; i++)
                {
                    if (pInvoice.Transactions[i].Amount < 0 && type != TransactionType.CreditNote)
                        continue;

                    if (pInvoice.Transactions[i].Amount > 0 && type == TransactionType.CreditNote)
                        continue;

                    decimal lItemTax = 0;

                    // A Quantity of zero or less is set to 1 on the transaction object itself.
                    // This changes the caller's model and keeps the per-unit division below from
                    // dividing by zero.
                    if (pInvoice.Transactions[i].Quantity <= 0)
                        pInvoice.Transactions[i].Quantity = 1;

                    // Price and tax are taken as absolute values, so a credit note line with
                    // negative amounts produces the same positive per-unit figures as a sale. The
                    // net effect of the next four lines is that lItemTax equals the absolute value
                    // of Tax1.
                    decimal unitPrice = pInvoice.Transactions[i].UnitPrice;
                    if (unitPrice < 0)
                        unitPrice *= -1;

                    if (pInvoice.Transactions[i].Tax1 != 0 && lItemTax == 0)
                        lItemTax = pInvoice.Transactions[i].Tax1;
                    if (lItemTax < 0)
                        lItemTax *= -1;

                    // Example: Tax1 10, Quantity 3 and UnitPrice 50 give perUnitTax 3.33 and
                    // lIPLAmount 46.67, each rounded to two places away from zero.
                    decimal perUnitTax = roundDecimal(lItemTax / pInvoice.Transactions[i].Quantity);
                    decimal lIPLAmount = roundDecimal(unitPrice - perUnitTax);

                    // One line object is emitted per pass, with q running from 0 while q is below
                    // Quantity. Quantity 3 yields three lines with itemSeq 0, 1 and 2, and itemSeq
                    // restarts at 0 for each transaction. Every one of these lines repeats the
                    // transaction's full qty, prc and Amount.
                    for (int q = 0; q < pInvoice.Transactions[i].Quantity; q++)
                    {
                        // The product is looked up again on every pass. If GetProduct returns
                        // null, the Name access below throws, and nothing in this method catches
                        // it.
                        var product = SdhProduct.GetProduct(pInvoice.Transactions[i].ProductID);

                        // Only transactions whose ExpenseTypeID equals ExpenseTypes.Discount count
                        // as discounts, and for those the whole signed Amount is used.
                        decimal lItemDiscount = (pInvoice.Transactions[i].ExpenseTypeID == (int)ExpenseTypes.Discount) ? pInvoice.Transactions[i].Amount : 0;

                        // taxAmount keeps growing from its unfiltered starting sum, so each line's
                        // totTaxAmt is a running figure. Starting from 10 with perUnitTax 3.33,
                        // the three lines in the example carry 13.33, 16.66 and 19.99.
                        IPLAmount += lIPLAmount;
                        taxAmount += perUnitTax;

                        JObject lineObject = new JObject
                        {
                            { "itemSeq", q },
                            { "itemCd", pInvoice.Transactions[i].ProductID},
                            { "itemNm", product.Name }
                        };
                        // pkgUnitCd falls back to an empty string when the product has no
                        // ESDMeasureUnit. qtyUnitCd takes ESDCategoryCode as it is.
                        lineObject["pkgUnitCd"] = product.ESDMeasureUnit ?? "";
                        lineObject["pkg"] = "";
                        lineObject["qtyUnitCd"] = product.ESDCategoryCode;
                        // qty and prc use the transaction's own Quantity and UnitPrice, not the
                        // absolute values computed above. A negative UnitPrice is therefore sent
                        // negative here.
                        lineObject["qty"] = pInvoice.Transactions[i].Quantity;
                        lineObject["prc"] = pInvoice.Transactions[i].UnitPrice;
                        lineObject["splyAmt"] = pInvoice.Transactions[i].Quantity;
                        // The discount is divided by the number of transactions on the invoice and
                        // kept only when the quotient is positive. A negative discount Amount
                        // gives dcRt 0, while dcAmt still carries the negative value.
                        lineObject["dcRt"] = lItemDiscount / pInvoice.Transactions.Count > 0 ? lItemDiscount / pInvoice.Transactions.Count : 0;
                        lineObject["dcAmt"] = lItemDiscount;
                        // Any TaxLabel other than the text of TaxLabels.B is sent as D.
                        lineObject["taxTyCd"] = pInvoice.Transactions[i].TaxLabel == TaxLabels.B.ToString() ? "B" : "D";
                        // taxblAmt and totAmt both carry the transaction's full Amount with its
                        // sign, not the per-unit values.
                        lineObject["taxblAmt"] = pInvoice.Transactions[i].Amount;
                        lineObject["totTaxAmt"] = taxAmount;
                        lineObject["totAmt"] = pInvoice.Transactions[i].Amount;
                        jSDlines.Add(lineObject);
                    }
                }
            }

            jSDetails["itemList"] = jSDlines;

            // When every transaction was filtered out, for example a credit note whose lines are
            // all positive, no request is made. The invoice is flagged ESDPrinted and saved, and
            // the method succeeds when SaveInvoice returns no message.
            if (jSDlines == null || jSDlines.Count <= 0)
            {
                pInvoice.ESDPrinted = true;
                SdhInvoice.SaveInvoice(pInvoice, pInvoice.UserID, out string saveMessage, false);
                return string.IsNullOrEmpty(saveMessage);
            }

            // This body is serialized with this class's own ConvertJsonToString, whereas the OSCU
            // helper requests use SdlCache.ConvertJsonToString.
            string webResult = WebRequests.DoWebRequest(new WebRequests.RequestStruct()
            {
                URL = "https://etims-api-sbx.kra.go.ke/etims-api/",
                Data = ConvertJsonToString(jSDetails),
                Method = "POST",
                ContentType = "application/json",
                LogType = LordaliaLogType.ESDInterface
            }, true);

            // The reply is cut down to the span from the first { to the last }, dropping any text
            // around the JSON. Example: xx{"a":1}yy gives indexStart 2 and indexEnd 8, and the two
            // Substring calls leave {"a":1}. A reply with no braces, or whose last } comes before
            // its first {, skips parsing and returns false.
            if (!string.IsNullOrEmpty(webResult) && webResult.IndexOf("{") >= 0 && webResult.LastIndexOf("}") > webResult.IndexOf("{"))
            {
                int indexStart = webResult.IndexOf("{");
                int indexEnd = webResult.LastIndexOf("}");

                webResult = webResult.Substring(indexStart);
                webResult = webResult.Substring(0, indexEnd - indexStart + 1);


                // JObject.Parse still throws if the trimmed text is not valid JSON, and that
                // exception reaches the caller.
                JObject jESDConfirmation = JObject.Parse(webResult);
                // Any resultCd, whatever its value, leads to UpdateESDConfirmation. That call
                // receives data.reptSign, data.intrlData and data.curRcptNo, a flag that is true
                // for a positive credit note id, and the write-off's TransactionID or -1. A reply
                // without a data object throws here instead.
                if (jESDConfirmation["resultCd"] != null)
                {
                    int transID = pWriteOffTran != null ? pWriteOffTran.TransactionID : -1;
                    return await SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, jESDConfirmation["data"]["reptSign"].ToString(), jESDConfirmation["data"]["intrlData"].ToString(), jESDConfirmation["data"]["curRcptNo"].ToString(), jESDConfirmation[""].ToString(), pCreditNoteTransID > 0, transID);
                }
            }
            return false;
        }

        /// <summary>
        /// Static search that sends tin, bhfId, cmcKey and ESDStartDate as lastReqDt. A failed
        /// request or unparsable reply is logged and swallowed.
        /// </summary>
        public static void TimsPurchaseSalesSearchOSCU(SdlInterfacesModel pInterfaceSettings, List<SdlUserModel> pUsers)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "lastReqDt", pInterfaceSettings.ESDStartDate }
                };
                JObject lPurchaseSalesSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/selectImportItemList",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "GET",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lPurchaseSalesSearchParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Posts a purchase body keyed by tin, bhfId and cmcKey, with itemList set to the string
        /// form of a new ItemList. Request and parse failures are logged and swallowed.
        /// </summary>
        public static void TimsPurchaseSalesSaveOSCU(SdlInterfacesModel pInterfaceSettings, List<SdlUserModel> pUsers)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "spplrTin", pInterfaceSettings.ESDStartDate },
                    { "invcNo", pInterfaceSettings.ESDStartDate },
                    { "orgInvcNo", pInterfaceSettings.ESDStartDate },
                    { "spplrBhfId", pInterfaceSettings.ESDStartDate },
                    { "spplrNm", pInterfaceSettings.ESDStartDate },
                    { "spplrInvcNo", pInterfaceSettings.ESDStartDate },
                    { "regTyCd", pInterfaceSettings.ESDStartDate },
                    { "pchsTyCd", pInterfaceSettings.ESDStartDate },
                    { "rcptTyCd", pInterfaceSettings.ESDStartDate },
                    { "pmtTyCd", pInterfaceSettings.ESDStartDate },
                    { "pchsSttsCd", pInterfaceSettings.ESDStartDate },
                    { "cfmDt", pInterfaceSettings.ESDStartDate },
                    { "pchsDt", pInterfaceSettings.ESDStartDate },
                    { "wrhsDt", pInterfaceSettings.ESDStartDate },
                    { "cnclReqDt", pInterfaceSettings.ESDStartDate },
                    { "cnclDt", pInterfaceSettings.ESDStartDate },
                    { "rfdDt", pInterfaceSettings.ESDStartDate },
                    { "totItemCnt", pInterfaceSettings.ESDStartDate },
                    { "taxblAmtA", pInterfaceSettings.ESDStartDate },
                    { "taxblAmtB", pInterfaceSettings.ESDStartDate },
                    { "taxblAmtC", pInterfaceSettings.ESDStartDate },
                    { "taxblAmtD", pInterfaceSettings.ESDStartDate },
                    { "taxblAmtE", pInterfaceSettings.ESDStartDate },
                    { "taxRtA", pInterfaceSettings.ESDStartDate },
                    { "taxRtB", pInterfaceSettings.ESDStartDate },
                    { "taxRtC", pInterfaceSettings.ESDStartDate },
                    { "taxRtD", pInterfaceSettings.ESDStartDate },
                    { "taxRtE", pInterfaceSettings.ESDStartDate },
                    { "taxAmtA", pInterfaceSettings.ESDStartDate },
                    { "taxAmtB", pInterfaceSettings.ESDStartDate },
                    { "taxAmtC", pInterfaceSettings.ESDStartDate },
                    { "taxAmtD", pInterfaceSettings.ESDStartDate },
                    { "taxAmtE", pInterfaceSettings.ESDStartDate },
                    { "totTaxblAmt", pInterfaceSettings.ESDStartDate },
                    { "totTaxAmt", pInterfaceSettings.ESDStartDate },
                    { "totAmt", pInterfaceSettings.ESDStartDate },
                    { "remark", pInterfaceSettings.ESDStartDate },
                    { "regrId", pInterfaceSettings.ESDStartDate },
                    { "regrNm", pInterfaceSettings.ESDStartDate },
                    { "modrId", pInterfaceSettings.ESDStartDate },
                    { "modrNm", pInterfaceSettings.ESDStartDate },
                    { "itemList", new ItemList().ToString() }
                };
                JObject lPurchaseSalesSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/insertTrnsPurchase",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lPurchaseSalesSaveParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }

        /// <summary>
        /// Sends the shared four-field search body with POST. Any exception is logged against the
        /// active venue.
        /// </summary>
        public static void TimsStockMoveSearchOSCU(SdlInterfacesModel pInterfaceSettings, List<SdlUserModel> pUsers)
        {
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "lastReqDt", pInterfaceSettings.ESDStartDate }
                };
                JObject lStockMoveSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/insertTrnsPurchase",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lStockMoveSearchParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }
        /// <summary>
        /// Posts a stock in/out body keyed by tin, bhfId and cmcKey, with itemList set to the
        /// string form of a new StockItemList. Failures are logged and the method returns normally.
        /// </summary>
        public static void TimsStockIOSaveOSCU(SdlInterfacesModel pInterfaceSettings, List<SdhProductModel> pProducts, List<GRVImportModel> gRVImports)
        {
            try
            {
                foreach (SdhProductModel product in pProducts)
                {
                }
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "sarNo", pInterfaceSettings.ESDStartDate },
                    { "orgSarNo", pInterfaceSettings.ESDStartDate },
                    { "regTyCd", pInterfaceSettings.ESDStartDate },
                    { "custTin", pInterfaceSettings.ESDStartDate },
                    { "custNm", pInterfaceSettings.ESDStartDate },
                    { "custBhfId", pInterfaceSettings.ESDStartDate },
                    { "sarTyCd", pInterfaceSettings.ESDStartDate },
                    { "ocrnDt", pInterfaceSettings.ESDStartDate },
                    { "totItemCnt", pInterfaceSettings.ESDStartDate },
                    { "totTaxblAmt", pInterfaceSettings.ESDStartDate },
                    { "totTaxAmt", pInterfaceSettings.ESDStartDate },
                    { "totAmt", pInterfaceSettings.ESDStartDate },
                    { "remark", pInterfaceSettings.ESDStartDate },
                    { "regrId", pInterfaceSettings.ESDStartDate },
                    { "regrNm", pInterfaceSettings.ESDStartDate },
                    { "modrId", pInterfaceSettings.ESDStartDate },
                    { "modrNm", pInterfaceSettings.ESDStartDate },
                    { "itemList", new StockItemList().ToString() }
                };
                JObject lStockIOSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "https://etims-api-sbx.kra.go.ke/insertTrnsPurchase",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lStockIOSaveParsed.IsNullOrEmpty())
                {

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
        }

        #endregion OSCU

        #region Generic Methods
        /// <summary>
        /// Rounds to two decimal places with midpoints moved away from zero rather than to the even
        /// digit. 2.345 becomes 2.35 and -2.345 becomes -2.35, where the default decimal.Round
        /// would give 2.34 and -2.34.
        /// </summary>
        private static decimal roundDecimal(decimal pAmount)
        {
            return decimal.Round(pAmount, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Serializes any value as compact JSON with NullValueHandling.Ignore. Both signing
        /// methods, TimsStockIOSaveVSCU and UpdateStockVSCU use it, while the other requests go
        /// through SdlCache.ConvertJsonToString.
        /// </summary>
        public static string ConvertJsonToString(object pValue)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
            };

            return JsonConvert.SerializeObject(pValue, settings);
        }

        /// <summary>
        /// Sets ESDExported to true for one row. The UPDATE is built from the given table name and
        /// id column name, with pID passed through SQLSetIdStr; for example, table SdUsers and
        /// column UserID give a WHERE on SdUsers.UserID. A database error is logged and rethrown
        /// wrapped in a new Exception, so callers that Wait on the task see an AggregateException.
        /// Otherwise the result is always true.
        /// </summary>
        public static async Task<bool> MarkESDExported(int pID, string pTableName, string pIdName)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string SQL = "UPDATE " + pTableName + " SET ESDExported=" + DatabaseHandler.SQLBoolean(true) + " WHERE " + pTableName + "." + pIdName + "=" + pID.SQLSetIdStr();
                    DB.CreateCommand(SQL);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw new Exception("Could not update ESDExported", ex);
            }
            return true;
        }
        #endregion Generic Methods
        #endregion V1

        #region V2
        #region VSCU
        /// <summary>
        /// Posts tin, bhfId and the serial number to the initializer on the configured host and
        /// port. Both EsdResultCode.SUCCESS and INITIALIZEDAFTER count as success and copy
        /// resultMsg into pMessage when it is present. Any other code, a missing resultCd, or an
        /// exception returns false with an empty message. Unlike the OSCU version, nothing is
        /// saved.
        /// </summary>
        public static bool InitTimsDeviceVSCU(SdlInterfacesModel pInterfaceSettings, out string pMessage, int pActiveUserID = -1)
        {
            pMessage = string.Empty;
            try
            {
                JObject lData = new JObject { { "tin", SdlCache.ActiveVenue.VATRegNo }, { "bhfId", pInterfaceSettings.ESDPosVendor }, { "dvcSrlNo", pInterfaceSettings.ESDPosSerialNumber } };
                // The URL is plain http on ESDHostName and ESDPort, a pattern every VSCU request
                // in this class follows.
                JObject lDeviceInitializationParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/initializer/selectInitInfo",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lDeviceInitializationParsed.IsNullOrEmpty())
                {
                    if (!lDeviceInitializationParsed["resultCd"].IsNullOrEmpty())
                    {
                        if (int.Parse(lDeviceInitializationParsed["resultCd"].ToString()) == (int)EsdResultCode.SUCCESS || int.Parse(lDeviceInitializationParsed["resultCd"].ToString()) == (int)EsdResultCode.INITIALIZEDAFTER)
                        {
                            if (!lDeviceInitializationParsed["resultMsg"].IsNullOrEmpty())
                            {
                                pMessage = lDeviceInitializationParsed["resultMsg"].ToString();
                            }
                            return int.Parse(lDeviceInitializationParsed["resultCd"].ToString()) == (int)EsdResultCode.SUCCESS || int.Parse(lDeviceInitializationParsed["resultCd"].ToString()) == (int)EsdResultCode.INITIALIZEDAFTER;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return false;
        }
        /// <summary>
        /// Fetches the code classes and acts on two of them, matched by cdClsNm. Taxation Type
        /// entries become TaxInfo records, saved through SdhTaxes.Save when no cached tax has the
        /// same name ignoring case. Country entries are returned as (cd, cdNm) pairs in pCountries.
        /// The method returns true when resultCd parses to EsdResultCode.SUCCESS.
        /// </summary>
        public static bool TimsCodeSearchVSCU(SdlInterfacesModel pInterfaceSettings, int pActiveUserID, out string pMessage, out List<KeyValuePair<string, string>> pCountries)
        {
            pMessage = string.Empty;
            // pCountries is created up front, so callers get an empty list rather than null when
            // the request or parsing fails.
            pCountries = new List<KeyValuePair<string, string>>();
            try
            {
                // lastReqDt is one year and one hour before now, written as 14 digits with a
                // 24-hour hour field.
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "lastReqDt", System.DateTime.Now.AddYears(-1).AddHours(-1).ToString("yyyyMMddHHmmss") }
                };
                JObject response = lData;
                // The reply is deserialized into ParentResponse rather than parsed as a JObject,
                // so the class and detail lists arrive typed. A non-JSON reply throws here, and
                // the method returns false.
                ParentResponse result = JsonConvert.DeserializeObject<ParentResponse>(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/code/selectCodes",
                    Data = SdlCache.ConvertJsonToString(response),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (result != null)
                {
                    if (result.Data != null)
                    {
                        // clsList is iterated without a null check, so a Data object lacking it
                        // throws, is logged, and the method returns false.
                        foreach (var item in result.Data.clsList)
                        {
                            if (item != null && item.cdClsNm == "Taxation Type")
                            {
                                foreach (var detail in item.dtlList)
                                {
                                    // userDfnCd1 is parsed as the percentage. A null or
                                    // non-numeric value throws and ends the whole scan, so later
                                    // taxes are not saved and pCountries keeps only the countries
                                    // gathered before that point.
                                    TaxInfo tax = new TaxInfo()
                                    {
                                        mDescription = detail.cdDesc,
                                        mIsActive = true,
                                        mName = detail.cdNm,
                                        mPercentage = double.Parse(detail.userDfnCd1),
                                        mESDTaxCategoryCode = detail.cd
                                    };

                                    // The duplicate test compares names only, so an existing tax
                                    // with a different percentage or category code is left
                                    // unchanged. Wait blocks until each save completes before the
                                    // next detail is read.
                                    if (SdlCache.Taxes.Any(tx => tx.mName.ToLower() == detail.cdNm.ToLower()) == false)
                                        SdhTaxes.Save(-1, tax, pActiveUserID).Wait();
                                }
                            }
                            else if (item != null && item.cdClsNm == "Country")
                            {
                                foreach (var detail in item.dtlList)
                                {
                                    if (detail != null)
                                    {
                                        // Key is the country code and Value is the name;
                                        // GetESDOriginCountries later sorts these pairs by name.
                                        KeyValuePair<string, string> country = new KeyValuePair<string, string>(detail.cd, detail.cdNm);
                                        pCountries.Add(country);
                                    }
                                }
                            }
                        }
                    }
                    // This is reached even when Data is null, so a reply with only resultCd and
                    // resultMsg still decides the result. A null resultMsg throws here and yields
                    // false.
                    pMessage = result.resultMsg.ToString();
                    return int.Parse(result.resultCd) == (int)EsdResultCode.SUCCESS;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return false;
        }
        /// <summary>
        /// Loads the contact by id, sends its BuyerTPIN as custmTin, and returns true when resultCd
        /// is SUCCESS, with resultMsg in pMessage. Both fields must be present, otherwise the
        /// method returns false.
        /// </summary>
        public static bool TimsCustomerSearchVSCU(SdlInterfacesModel pInterfaceSettings, int pContactID, out string pMessage)
        {
            pMessage = string.Empty;
            // The load runs before the try block and blocks on Result, so a failure there reaches
            // the caller as an exception rather than a logged false.
            SdlContactModel contact = SdlContact.Load(pContactID).Result;
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "custmTin", contact.BuyerTPIN }
                };
                JObject lCustomerSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/customers/selectCustomer",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lCustomerSearchParsed.IsNullOrEmpty())
                {
                    if (!lCustomerSearchParsed["resultCd"].IsNullOrEmpty() && !lCustomerSearchParsed["resultMsg"].IsNullOrEmpty())
                    {
                        pMessage = lCustomerSearchParsed["resultMsg"].ToString();
                        return int.Parse(lCustomerSearchParsed["resultCd"].ToString()) == (int)EsdResultCode.SUCCESS;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return false;
        }
        /// <summary>
        /// Asks for branches changed during the last year. The method reports resultMsg and returns
        /// true only on SUCCESS; it needs both resultCd and resultMsg in the reply, or it returns
        /// false.
        /// </summary>
        public static bool TimsBranchSearchVSCU(SdlInterfacesModel pInterfaceSettings, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "lastReqDt", System.DateTime.Now.AddYears(-1).ToString("yyyyMMddHHmmss") }
                };
                JObject lBranchSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/branches/selectBranches",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lBranchSearchParsed.IsNullOrEmpty())
                {
                    if (!lBranchSearchParsed["resultCd"].IsNullOrEmpty() && !lBranchSearchParsed["resultMsg"].IsNullOrEmpty())
                    {
                        pMessage = lBranchSearchParsed["resultMsg"].ToString();
                        return int.Parse(lBranchSearchParsed["resultCd"].ToString()) == (int)EsdResultCode.SUCCESS;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return false;
        }
        /// <summary>
        /// Asks for notices from the last day only, using the same 14-digit timestamp format.
        /// Success and message handling match the branch search.
        /// </summary>
        public static bool TimsNoticeSearchVSCU(SdlInterfacesModel pInterfaceSettings, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "lastReqDt", DateTime.Now.AddDays(-1).ToString("yyyyMMddHHmmss") }
                };
                JObject lNoticeSearchParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/notices/selectNotices",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lNoticeSearchParsed.IsNullOrEmpty())
                {
                    if (!lNoticeSearchParsed["resultCd"].IsNullOrEmpty() && !lNoticeSearchParsed["resultMsg"].IsNullOrEmpty())
                    {
                        pMessage = lNoticeSearchParsed["resultMsg"].ToString();
                        return int.Parse(lNoticeSearchParsed["resultCd"].ToString()) == (int)EsdResultCode.SUCCESS;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return false;
        }

        /// <summary>
        /// Pushes every contact with ESDExported false and IsActive true, one request each, naming
        /// the cached user with pActiveUserID as registrar and modifier. A contact is flagged
        /// through MarkESDExported only after a SUCCESS reply, so contacts that fail are picked up
        /// again by the same query on the next run. The first non-success reply stops the loop.
        /// </summary>
        public static bool TimsCustomerSaveVSCU(SdlInterfacesModel pInterfaceSettings, int pActiveUserID, out string pMessage)
        {
            pMessage = string.Empty;
            // FirstOrDefault yields null when the user is not in the cache, and building any
            // contact's body then throws inside that contact's try.
            SdlUserModel lActiveUser = SdlCache.Users.FirstOrDefault(user => user.UserID == pActiveUserID);
            // LoadAll blocks on Result outside the per-contact try, so a failing query escapes to
            // the caller.
            foreach (SdlContactModel lContact in SdlContact.LoadAll("Where ESDExported=" + DatabaseHandler.SQLBoolean(false) + "And IsActive=" + DatabaseHandler.SQLBoolean(true)).Result)
            {
                // Each contact has its own try, so a throw for one contact is logged and the loop
                // moves on to the next. That includes a bad reply or the AggregateException from a
                // failed MarkESDExported.
                try
                {
                    JObject lData = new JObject {
                        { "tin", SdlCache.ActiveVenue.VATRegNo },
                        { "bhfId", pInterfaceSettings.ESDPosVendor },
                        { "custNo", lContact.BuyerLPONumber },
                        { "custTin", lContact.BuyerTPIN },
                        { "custNm", lContact.Firstname + lContact.Lastname },
                        { "useYn", lContact.IsActive ? "Y" : "N" },
                        { "regrId", lActiveUser.UserID },
                        { "regrNm", lActiveUser.Firstname},
                        { "modrId", lActiveUser.UserID },
                        { "modrNm", lActiveUser.Firstname}
                    };
                    JObject lCustomerSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                    {
                        URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/branches/saveBrancheCustomers",
                        Data = SdlCache.ConvertJsonToString(lData),
                        Method = "POST",
                        ContentType = "application/json",
                        LogType = LordaliaLogType.ESDInterface
                    }, true));
                    if (!lCustomerSaveParsed.IsNullOrEmpty())
                    {
                        // resultCd is read without a presence check, so a reply lacking it throws
                        // and is handled by the catch below.
                        if (int.Parse(lCustomerSaveParsed["resultCd"].ToString()) != (int)EsdResultCode.SUCCESS)
                        {
                            // <, >, [ and ] become spaces, so a message such as <bad [tin]> is
                            // stored as " bad  tin  " before the loop stops.
                            pMessage = lCustomerSaveParsed["resultMsg"].ToString().Replace("<", " ").Replace(">", " ").Replace("[", " ").Replace("]", " ");
                            break;
                        }
                        else
                        {
                            // nameof gives the text ContactID, which together with SdContacts
                            // names the row to flag. Wait blocks until the update has run.
                            MarkESDExported(lContact.ContactID, "SdContacts", nameof(lContact.ContactID)).Wait();
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                }
            }
            return false;
        }
        /// <summary>
        /// Pushes cached users that are active and not yet exported, flagging each in SdUsers after
        /// a SUCCESS reply. It stops at the first non-success code or exception and returns false
        /// with a message. An empty list leaves noFailure true.
        /// </summary>
        public static bool TimsUserSaveVSCU(SdlInterfacesModel pInterfaceSettings, int pActiveUserID, out string pMessage)
        {
            pMessage = string.Empty;
            SdlUserModel lActiveUser = SdlCache.Users.FirstOrDefault(user => user.UserID == pActiveUserID);
            // The candidates are taken from SdlCache.Users, not from the database, so the list
            // reflects whatever the cache holds when the method starts.
            List<SdlUserModel> lUsers = SdlCache.Users.Where(user => user.IsActive && !user.ESDExported).ToList();
            bool noFailure = true;
            foreach (SdlUserModel lUser in lUsers)
            {
                try
                {
                    // adrs, authCd and remark are explicit nulls. The registrar and modifier come
                    // from the cached active user, which must exist or this initializer throws
                    // into the catch.
                    JObject lData = new JObject
                    {
                        { "tin", SdlCache.ActiveVenue.VATRegNo },
                        { "bhfId", pInterfaceSettings.ESDPosVendor },
                        { "userId", lUser.UserID },
                        { "userNm", lUser.LoginName},
                        { "pwd", lUser.LoginPassword },
                        { "adrs", null },
                        { "cntc", lUser.CellNumber },
                        { "authCd", null },
                        { "remark", null },
                        { "useYn", lUser.IsActive? "Y" : "N" },
                        { "regrNm", lActiveUser.Firstname },
                        { "regrId", lActiveUser.UserID },
                        { "modrId", lActiveUser.UserID },
                        { "modrNm", lActiveUser.Firstname }
                    };
                    JObject lUserSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                    {
                        URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/branches/saveBrancheUsers",
                        Data = SdlCache.ConvertJsonToString(lData),
                        Method = "POST",
                        ContentType = "application/json",
                        LogType = LordaliaLogType.ESDInterface
                    }, true));
                    if (!lUserSaveParsed.IsNullOrEmpty())
                    {
                        // A reply lacking resultCd or resultMsg neither flags the user nor counts
                        // as a failure, so that user stays unexported and noFailure stays true.
                        if (!lUserSaveParsed["resultCd"].IsNullOrEmpty() && !lUserSaveParsed["resultMsg"].IsNullOrEmpty())
                        {
                            if (int.Parse(lUserSaveParsed["resultCd"].ToString()) != (int)EsdResultCode.SUCCESS)
                            {
                                pMessage = lUserSaveParsed["resultMsg"].ToString();
                                noFailure = false; break;
                            }
                            else
                            {
                                // nameof gives the text UserID, used with SdUsers to pick the row.
                                // A failed update surfaces through Wait and is handled by the
                                // catch below as a failure.
                                MarkESDExported(lUser.UserID, "SdUsers", nameof(lUser.UserID)).Wait();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                    // The generic text replaces any server message, and the break stops any
                    // further users from being sent.
                    pMessage = "An error occurred while processing user requests.";
                    noFailure = false;
                    break;
                }
            }
            return noFailure;
        }
        /// <summary>
        /// Registers one product on the configured host and returns true when no error text was
        /// collected. An exception is only logged and leaves pMessage empty.
        /// </summary>
        public static bool TimsItemSaveVSCU(SdhProductModel pProduct, int pUserID, out string pMessage)
        {
            pMessage = string.Empty;
            // The user is loaded synchronously before the try, so a failure there reaches the
            // caller as an exception.
            SdlUserModel lActiveUser = SdlUser.Load(pUserID).Result;

            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", SdlCache.Interfaces.ESDPosVendor },
                    { "itemClsCd", pProduct.ProductID }
                };
                // itemCd joins ESDOrigin, a digit and ESDMeasureUnit. For origin AA and unit BB on
                // a product IsAccommodation rejects, it is AA2BB. The same 2 or 3 is sent as
                // itemTyCd.
                lData["itemCd"] = pProduct.ESDOrigin + (SdhProduct.IsAccommodation(pProduct.ProductID) ? "3" : "2") + pProduct.ESDMeasureUnit;
                lData["itemTyCd"] = SdhProduct.IsAccommodation(pProduct.ProductID) ? "3" : "2";
                lData["itemNm"] = (pProduct.Name ?? "");
                lData["itemStdNm"] = pProduct.Description;
                lData["orgnNatCd"] = pProduct.ESDOrigin;
                lData["pkgUnitCd"] = (pProduct.ESDPackageUnit ?? "");
                lData["qtyUnitCd"] = (pProduct.ESDMeasureUnit ?? "");
                lData["taxTyCd"] = pProduct.ESDVATCategoryCode;
                lData["btchNo"] = null;
                lData["bcd"] = pProduct.BarCode ?? null;
                // dftPrc is the absolute price as a double, so -12.5 and 12.5 both send 12.5; a
                // price of 0 takes the second branch and still gives 0.
                lData["dftPrc"] = pProduct.Price > 0 ? Convert.ToDouble(pProduct.Price) : Convert.ToDouble(pProduct.Price) * -1;
                lData["grpPrcL1"] = null;
                lData["grpPrcL2"] = null;
                lData["grpPrcL3"] = null;
                lData["grpPrcL4"] = null;
                lData["grpPrcL5"] = null;
                lData["addInfo"] = null;
                lData["sftyQty"] = null;
                lData["isrcAplcbYn"] = 0;
                lData["useYn"] = lActiveUser.IsActive ? "Y" : "N";
                lData["regrId"] = lActiveUser.UserID;
                lData["regrNm"] = lActiveUser.Firstname;
                lData["modrId"] = lActiveUser.UserID;
                lData["modrNm"] = lActiveUser.Firstname;


                JObject lItemSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "http://" + SdlCache.Interfaces.ESDHostName + ":" + SdlCache.Interfaces.ESDPort + "/items/saveItems",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lItemSaveParsed.IsNullOrEmpty())
                {
                    // Error text is appended only when resultCd and resultMsg are present,
                    // resultCd converts to an int other than 200, and resultMsg lacks the word
                    // Successful. The added line has <, >, [ and ] turned into spaces and ends
                    // with the product name. A resultCd that cannot convert to int throws into the
                    // catch.
                    if (!lItemSaveParsed["resultCd"].IsNullOrEmpty() && !lItemSaveParsed["resultMsg"].IsNullOrEmpty() && (int)lItemSaveParsed["resultCd"] != 200 && !lItemSaveParsed["resultMsg"].ToString().Contains("Successful"))
                    {
                        pMessage = pMessage + "\n" + lItemSaveParsed["resultMsg"].ToString().Replace("<", " ").Replace(">", " ").Replace("[", " ").Replace("]", " ") + " - " + pProduct.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return string.IsNullOrEmpty(pMessage);
        }
        /// <summary>
        /// Gathers the lookup lists used for ESD setup. Tax types come from cached taxes as
        /// (category code, description) pairs, alongside countries, measurement units and packaging
        /// units. pMessage is always empty.
        /// </summary>
        public static ESDCodesStruct GetCodes(string pString, int pActiveUserID, out string pMessage)
        {
            pMessage = string.Empty;

            List<KeyValuePair<string, string>> lVATRates = new List<KeyValuePair<string, string>>();
            // Taxes without an mESDTaxCategoryCode are left out, since each pair is keyed by that
            // code. This list is built before Nations triggers the code search, so taxes that
            // search saves appear here only if they were already cached.
            foreach (TaxInfo lRate in SdlCache.Taxes)
            {
                if (!string.IsNullOrEmpty(lRate.mESDTaxCategoryCode))
                    lVATRates.Add(new KeyValuePair<string, string>(lRate.mESDTaxCategoryCode.ToString(), lRate.mDescription.ToString()));
            }
            // Building Nations runs GetESDOriginCountries, which performs the code search request
            // and may save new taxes, so every call to GetCodes makes a network call.
            ESDCodesStruct lESDCodes = new ESDCodesStruct()
            {
                Nations = GetESDOriginCountries(pActiveUserID),
                MeasurementUnits = GetUnitCodes(),
                PackagingUnits = GetESDPackaging(),
                TaxTypes = lVATRates
            };

            return lESDCodes;
        }
        /// <summary>
        /// Fetches import items and maps each into an ESDPurchaseItemStruct for the caller; nothing
        /// is saved here. The method returns an empty list on any failure or when data or itemList
        /// is missing, and a partial list if mapping throws part way through.
        /// </summary>
        public static async Task<List<ESDPurchaseItemStruct>> TimsImportItemSaveVSCU(int pUserID)
        {
            SdlUserModel lActiveUser = await SdlUser.Load(pUserID);
            List<ESDPurchaseItemStruct> lResult = new List<ESDPurchaseItemStruct>();
            try
            {
                // lastReqDt is a fixed literal here, unlike the code, branch and notice searches,
                // which compute it from the clock.
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", SdlCache.Interfaces.ESDPosVendor },
                    { "lastReqDt", "20220622000000" }
                };
                ProductResponse lProductSaveParsed = JsonConvert.DeserializeObject<ProductResponse>(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "http://" + SdlCache.Interfaces.ESDHostName + ":" + SdlCache.Interfaces.ESDPort + "/imports/selectImportItems",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                // All three levels are null-checked, so a reply without items gives an empty list
                // rather than an exception.
                if (lProductSaveParsed != null && lProductSaveParsed.data != null && lProductSaveParsed.data.itemList != null)
                {
                    foreach (Product line in lProductSaveParsed.data.itemList)
                    {
                        // The currency number comes from SdhCurrency.GetCurrencyByCode on
                        // InvcFcurCd; if that returns null, the property read throws and the rest
                        // of the list is abandoned. DclDe keeps only its yyyyMMdd part, and the
                        // double weights and amount are cast to decimal.
                        ESDPurchaseItemStruct lSaleItem = new ESDPurchaseItemStruct()
                        {
                            AgentName = line.AgntNm,
                            BarCode = "",
                            CurrencyNumber = SdhCurrency.GetCurrencyByCode(line.InvcFcurCd).CurrencyNumber,
                            DeclarationDate = line.DclDe.ToString("yyyyMMdd"),
                            DeclarationNo = line.DclNo,
                            DiscountAmount = 0,
                            DiscountRate = 0,
                            ExciseTaxableAmount = (decimal)line.InvcFcurAmt,
                            ExciseTaxAmount = (decimal)line.InvcFcurAmt,
                            Qty = line.Qty,
                            HSCode = line.HsCd,
                            Package = line.Pkg,
                            PackageUnitCode = line.PkgUnitCd,
                            TotalWeight = (decimal)line.TotWt,
                            NetWeight = (decimal)line.NetWt
                        };
                        lResult.Add(lSaleItem);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return lResult;
        }
        /// <summary>
        /// Sends one update per active product that SdhProduct.IsNonAccommodation accepts. The
        /// first reply with both resultCd and resultMsg ends the method, which returns whether that
        /// reply was SUCCESS, so later products are not sent. An empty filtered list, replies
        /// lacking those fields, or an exception all return false.
        /// </summary>
        public static bool TimsImportItemUpdateVSCU(SdlInterfacesModel pInterfaceSettings, List<SdhProductModel> pProducts, int pUserID, out string pMessage)
        {
            pMessage = string.Empty;
            SdlUserModel lActiveUser = SdlUser.Load(pUserID).Result;
            try
            {
                // Sorting by ProductID fixes the send order, and with it which product's reply
                // decides the result.
                var activeProducts = pProducts.Where(prod => prod.IsActive && SdhProduct.IsNonAccommodation(prod.ProductID)).OrderBy(p => p.ProductID).ToList();

                foreach (var product in activeProducts)
                {
                    // dclDe is the product's DateCreated and itemSeq its ProductID. itemCd is
                    // built the same way as in TimsItemSaveVSCU, from ESDOrigin, a 2 or 3, and
                    // ESDMeasureUnit.
                    JObject lData = new JObject
                    {
                        { "tin", SdlCache.ActiveVenue.VATRegNo },
                        { "bhfId", pInterfaceSettings.ESDPosVendor },
                        { "taskCd", product.ESDCategoryCode },
                        { "dclDe", product.DateCreated },
                        { "itemSeq", product.ProductID },
                        { "hsCd", product.IsActive ? "Y" : "N" },
                        { "itemClCd", product.ESDName },
                        { "itemCd", product.ESDOrigin + (SdhProduct.IsAccommodation(product.ProductID) ? "3" : "2") + product.ESDMeasureUnit },
                        { "imptItemsttsCd", product.ESDGoodsCode },
                        { "modrId", lActiveUser.UserID },
                        { "modrNm", lActiveUser.Firstname }
                    };
                    JObject lImportItemUpdateParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                    {
                        URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/imports/updateImportItems",
                        Data = SdlCache.ConvertJsonToString(lData),
                        Method = "POST",
                        ContentType = "application/json",
                        LogType = LordaliaLogType.ESDInterface
                    }, true));
                    if (!lImportItemUpdateParsed.IsNullOrEmpty())
                    {
                        if (!lImportItemUpdateParsed["resultCd"].IsNullOrEmpty() && !lImportItemUpdateParsed["resultMsg"].IsNullOrEmpty())
                        {
                            pMessage = lImportItemUpdateParsed["resultMsg"].ToString();
                            return int.Parse(lImportItemUpdateParsed["resultCd"].ToString()) == (int)EsdResultCode.SUCCESS;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }

            return false;
        }
        /// <summary>
        /// VSCU counterpart of signInvoiceOSCU, with the same totals, sign filtering and per-unit
        /// line building. It posts to trnsSales/saveSales on the configured host and port with no
        /// cmcKey, and sends the customer, payment and cancellation fields as null. The active user
        /// comes from SdlUser.getUserFromUserID, and nothing here catches exceptions.
        /// </summary>
        public static async Task<bool> signInvoiceVSCU(SdhInvoiceModel pInvoice, SdlInterfacesModel pInterfaceSettings, int pCreditNoteTransID, SdhTransactionModel pWriteOffTran, int pUserID)
        {
            TransactionType type = pCreditNoteTransID <= 0 && pWriteOffTran == null ? TransactionType.Invoice : TransactionType.CreditNote;

            SdlUserModel activeUser = SdlUser.getUserFromUserID(pUserID);

            if (Methods.IsLordaliaPC())
                CustomLogger.CreateLog(-1, LordaliaLogType.DebugLog, "DEBUG LOG: pInvoice - " + SdlCache.ConvertJsonToString(pInvoice), null);

            decimal invoiceAmount = 0;
            decimal IPLAmount = 0;
            decimal taxAmount = 0;

            // As in the OSCU path, these are unfiltered sums over all transactions, and they are
            // fixed into the header when it is built.
            for (int i = 0; i < pInvoice.Transactions.Count; i++)
            {
                invoiceAmount += pInvoice.Transactions[i].Amount;
                taxAmount += pInvoice.Transactions[i].Tax1;
            }
            JArray jSDlines = new JArray();

            JObject jSDetails = new JObject
            {
                { "tin", SdlCache.ActiveVenue.VATRegNo },
                { "bhfId", SdlCache.Interfaces.ESDPosVendor },
                { "trdInvcNo", pInvoice.BuyerTPIN },
                { "invcNo", pInvoice.InvoiceID },
                { "orgInvcNo", pInvoice.InvoiceID },
                { "custTin", null },
                { "custNm", null },
                { "salesTyCd", "N" },
                { "rcptTyCd", pCreditNoteTransID > 0 ? "R" : "S" },
                { "pmtTyCd", null },
                { "salesSttsCd", pCreditNoteTransID > 0 ? "05" : "02" },
                { "cfmDt", DateTime.Now.ToString("yyyyMMddhhmmss") },
                { "salesDt", pInvoice.IssueDate },
                { "cnclReqDt", null },
                { "cnclDt", null },
                { "rfdDt", null },
                { "rfdRsnCd", null },
                { "totItemCnt", pInvoice.Transactions.Count },
                { "taxblAmtA", roundDecimal(invoiceAmount)},
                { "taxblAmtB", 0 },
                { "taxblAmtC", 0 },
                { "taxblAmtD", 0 },
                { "taxblAmtE", 0 },
                { "taxRtA", SdhTaxes.GetTaxInfo(pInvoice.Transactions[0].Tax1ID).mPercentage.ToString() },
                { "taxRtB", 0 },
                { "taxRtC", 0 },
                { "taxRtD", 0 },
                { "taxRtE", 0 },
                { "taxAmtA",roundDecimal( taxAmount) },
                { "taxAmtB", 0 },
                { "taxAmtC", 0 },
                { "taxAmtD", 0 },
                { "taxAmtE", 0 },
                { "totTaxblAmt", roundDecimal(invoiceAmount) },
                { "totTaxAmt", roundDecimal(taxAmount) },
                { "totAmt", roundDecimal(invoiceAmount) },
                { "prchrAcptcYn", "Y" },
                { "regrId", activeUser.UserID },
                { "regrNm", activeUser.Firstname },
                { "modrId", activeUser.UserID },
                { "modrNm", activeUser.Firstname }
            };

            JObject jReceipts = new JObject
            {
                { "rcptPbctDt", DateTime.Now.ToString("yyyyMMddhhmmss") },
                { "prchrAcptcYn", "Y" }
            };

            jSDetails["receipts"] = jReceipts;

            // A write-off must not be positive. Its rounded tax and ex-VAT amount form the only
            // line, so -115 with tax -15 is sent as -100.
            if (pWriteOffTran != null)
            {
                if (pWriteOffTran.Amount > 0)
                    return false;

                taxAmount = roundDecimal(pWriteOffTran.Tax1);
                decimal exVat = roundDecimal(pWriteOffTran.Amount - taxAmount);
                IPLAmount = exVat;

                JObject loopObject = new JObject
                {
                    { "Description", pWriteOffTran.Comments },
                    { "quantity", 1 },
                    { "unitNetto", exVat},
                    { "sumAmount", exVat},
                };
                jSDlines.Add(loopObject);
            }
            else
            {
                // The line loop matches the OSCU one: sign filtering by type, Quantity forced to
                // at least 1 on the model, absolute price and tax, per-unit tax rounded, and one
                // line per pass of q. Here each line also carries itemClsCd as null.
                for (int i = 0; i < pInvoice.Transactions.Count; i++)
                {
                    if (pInvoice.Transactions[i].Amount < 0 && type != TransactionType.CreditNote)
                        continue;

                    if (pInvoice.Transactions[i].Amount > 0 && type == TransactionType.CreditNote)
                        continue;

                    decimal lItemTax = 0;

                    if (pInvoice.Transactions[i].Quantity <= 0)
                        pInvoice.Transactions[i].Quantity = 1;

                    decimal unitPrice = pInvoice.Transactions[i].UnitPrice;
                    if (unitPrice < 0)
                        unitPrice *= -1;

                    if (pInvoice.Transactions[i].Tax1 != 0 && lItemTax == 0)
                        lItemTax = pInvoice.Transactions[i].Tax1;
                    if (lItemTax < 0)
                        lItemTax *= -1;

                    decimal perUnitTax = roundDecimal(lItemTax / pInvoice.Transactions[i].Quantity);
                    decimal lIPLAmount = roundDecimal(unitPrice - perUnitTax);

                    for (int q = 0; q < pInvoice.Transactions[i].Quantity; q++)
                    {
                        var product = SdhProduct.GetProduct(pInvoice.Transactions[i].ProductID);

                        decimal lItemDiscount = (pInvoice.Transactions[i].ExpenseTypeID == (int)ExpenseTypes.Discount) ? pInvoice.Transactions[i].Amount : 0;

                        IPLAmount += lIPLAmount;
                        taxAmount += perUnitTax;

                        JObject lineObject = new JObject
                        {
                            { "itemSeq", q },
                            { "itemClsCd", null },
                            { "itemCd", pInvoice.Transactions[i].ProductID},
                            { "itemNm", product.Name }
                        };
                        lineObject["pkgUnitCd"] = product.ESDMeasureUnit ?? "";
                        lineObject["pkg"] = "";
                        lineObject["qtyUnitCd"] = product.ESDCategoryCode;
                        lineObject["qty"] = pInvoice.Transactions[i].Quantity;
                        lineObject["prc"] = pInvoice.Transactions[i].UnitPrice;
                        lineObject["splyAmt"] = pInvoice.Transactions[i].Quantity;
                        // Here the guard is on the transaction count, not on the quotient, so a
                        // negative discount gives a negative dcRt. On a credit note with a
                        // discount Amount of -30 over 3 transactions, dcRt is -10 and dcAmt is
                        // -30.
                        lineObject["dcRt"] = (pInvoice.Transactions.Count > 0) ? lItemDiscount / pInvoice.Transactions.Count : 0;
                        lineObject["dcAmt"] = lItemDiscount;
                        lineObject["taxTyCd"] = pInvoice.Transactions[i].TaxLabel == TaxLabels.B.ToString() ? "B" : "D";
                        lineObject["taxblAmt"] = pInvoice.Transactions[i].Amount;
                        lineObject["totTaxAmt"] = taxAmount;
                        lineObject["totAmt"] = pInvoice.Transactions[i].Amount;
                        jSDlines.Add(lineObject);
                    }
                }
            }

            jSDetails["itemList"] = jSDlines;

            // With no qualifying lines, the invoice is marked ESDPrinted and saved instead of
            // sent, and success depends on SaveInvoice returning no message.
            if (jSDlines == null || jSDlines.Count <= 0)
            {
                pInvoice.ESDPrinted = true;
                SdhInvoice.SaveInvoice(pInvoice, pInvoice.UserID, out string saveMessage, false);
                return string.IsNullOrEmpty(saveMessage);
            }

            string webResult = WebRequests.DoWebRequest(new WebRequests.RequestStruct()
            {
                URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/trnsSales/saveSales",
                Data = ConvertJsonToString(jSDetails),
                Method = "POST",
                ContentType = "application/json",
                LogType = LordaliaLogType.ESDInterface
            }, true);

            // The reply is trimmed to the first { through the last } before parsing, exactly as in
            // the OSCU signing path.
            if (!string.IsNullOrEmpty(webResult) && webResult.IndexOf("{") >= 0 && webResult.LastIndexOf("}") > webResult.IndexOf("{"))
            {
                int indexStart = webResult.IndexOf("{");
                int indexEnd = webResult.LastIndexOf("}");

                webResult = webResult.Substring(indexStart);
                webResult = webResult.Substring(0, indexEnd - indexStart + 1);

                JObject jESDConfirmation = JObject.Parse(webResult);
                if (!jESDConfirmation.IsNullOrEmpty())
                {
                    // A reply with both resultCd and resultMsg returns whether resultCd is
                    // SUCCESS, without calling UpdateESDConfirmation. Only a reply lacking one of
                    // them goes on to read data.reptSign, data.intrlData and data.curRcptNo and
                    // store them, and that path throws if data is absent.
                    if (!jESDConfirmation["resultCd"].IsNullOrEmpty() && !jESDConfirmation["resultMsg"].IsNullOrEmpty())
                    {
                        return int.Parse(jESDConfirmation["resultCd"].ToString()) == (int)EsdResultCode.SUCCESS;
                    }
                    else
                    {
                        int transID = pWriteOffTran != null ? pWriteOffTran.TransactionID : -1;
                        return await SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, jESDConfirmation["data"]["reptSign"].ToString(), jESDConfirmation["data"]["intrlData"].ToString(), jESDConfirmation["data"]["curRcptNo"].ToString(), jESDConfirmation[""].ToString(), pCreditNoteTransID > 0, transID);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Fetches purchase sales and maps each sale and its items into ESDPurchaseStruct records.
        /// Exceptions are logged and the list built so far is returned, so a failure part way
        /// through gives a partial list.
        /// </summary>
        public static async Task<List<ESDPurchaseStruct>> TimsPurchaseSalesSearchVSCU(int pUserID)
        {
            SdlUserModel lActiveUser = await SdlUser.Load(pUserID);
            List<ESDPurchaseStruct> lResult = new List<ESDPurchaseStruct>();
            try
            {
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", SdlCache.Interfaces.ESDPosVendor },
                    { "lastReqDt", "20220622000000" }
                };
                ApiResponse lPurchaseSalesSearchParsed = JsonConvert.DeserializeObject<ApiResponse>(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = $"http://{SdlCache.Interfaces.ESDHostName}:{SdlCache.Interfaces.ESDPort}/trnsPurchase/selectTrnsPurchaseSales",
                    Data = SdlCache.ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                // The null-conditional chain treats a null reply, Data or SaleList alike, giving
                // an empty result.
                if (lPurchaseSalesSearchParsed?.Data?.SaleList != null)
                {
                    foreach (var prod in lPurchaseSalesSearchParsed.Data.SaleList)
                    {
                        // A sale whose ItemList is null makes Select throw ArgumentNullException,
                        // ending the loop at that sale. DeclarationDate is today's date from
                        // Methods.GetCurrentDate. The long casts truncate toward zero, so a DcAmt
                        // of 12.9 becomes 12, while IPLAmount, Price and TotalAmount keep their
                        // decimals.
                        var lItems = prod.ItemList.Select(saleItem => new ESDPurchaseItemStruct
                        {
                            AgentName = prod.SpplrNm,
                            BarCode = saleItem.Bcd,
                            DeclarationDate = Methods.GetCurrentDate().ToString("yyyyMMdd"),
                            IPLAmount = saleItem.TotAmt,
                            DiscountAmount = (long)saleItem.DcAmt,
                            DiscountRate = (long)saleItem.DcRt,
                            ExciseTaxableAmount = (long)saleItem.TaxblAmt,
                            ExciseTaxAmount = (long)saleItem.TaxAmt,
                            ItemCode = saleItem.ItemCd,
                            ItemSeq = saleItem.ItemSeq,
                            ItemName = saleItem.ItemNm,
                            PackageUnitCode = saleItem.PkgUnitCd,
                            Package = saleItem.Pkg,
                            QtyUnitCode = saleItem.QtyUnitCd,
                            Qty = (long)saleItem.Qty,
                            Price = saleItem.Prc,
                            SupplyAmount = (long)saleItem.SplyAmt,
                            ExciseTaxCatCode = saleItem.TaxTyCd,
                            TotalAmount = saleItem.TotAmt
                        }).ToList();

                        // StockReleaseDate uses Nullable ToString, which gives an empty string
                        // when StockRlsDt has no value. ConfirmedDate keeps only the yyyyMMdd part
                        // of CfmDt.
                        ESDPurchaseStruct lSaleLine = new ESDPurchaseStruct()
                        {
                            SupplierBranchID = prod.SpplrBhfId,
                            SupplierInvNo = prod.SpplrInvcNo,
                            SalesDate = prod.SalesDt,
                            ConfirmedDate = prod.CfmDt.ToString("yyyyMMdd"),
                            Items = lItems,
                            PaymentTypeCode = prod.PmtTyCd,
                            Remark = prod.Remark,
                            ReceiptTypeCode = prod.RcptTyCd,
                            StockReleaseDate = prod.StockRlsDt.ToString(),
                            SupplierName = prod.SpplrNm,
                            SupplierTPIN = prod.SpplrTin,
                            TotalAmount = prod.TotAmt,
                            TotalItemCount = prod.TotItemCnt,
                            TotalTaxableAmount = prod.TotTaxAmt,
                            TotalTaxAmount = prod.TotTaxAmt
                        };
                        lResult.Add(lSaleLine);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return lResult;
        }
        /// <summary>
        /// Posts a stock in/out body to stock/saveStockItems and returns true on a SUCCESS
        /// resultCd, with resultMsg in pMessage. Both fields must be present, and any exception is
        /// logged and returns false.
        /// </summary>
        public static bool TimsStockIOSaveVSCU(SdlInterfacesModel pInterfaceSettings, List<SdhProductModel> pProducts, List<GRVImportModel> gRVImports, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                foreach (SdhProductModel product in pProducts)
                {
                }
                JObject lData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", pInterfaceSettings.ESDPosVendor },
                    { "cmcKey", pInterfaceSettings.ESDTerminalID },
                    { "sarNo", pInterfaceSettings.ESDStartDate },
                    { "orgSarNo", pInterfaceSettings.ESDStartDate },
                    { "regTyCd", pInterfaceSettings.ESDStartDate },
                    { "custTin", pInterfaceSettings.ESDStartDate },
                    { "custNm", pInterfaceSettings.ESDStartDate },
                    { "custBhfId", pInterfaceSettings.ESDStartDate },
                    { "sarTyCd", pInterfaceSettings.ESDStartDate },
                    { "ocrnDt", pInterfaceSettings.ESDStartDate },
                    { "totItemCnt", pInterfaceSettings.ESDStartDate },
                    { "totTaxblAmt", pInterfaceSettings.ESDStartDate },
                    { "totTaxAmt", pInterfaceSettings.ESDStartDate },
                    { "totAmt", pInterfaceSettings.ESDStartDate },
                    { "remark", pInterfaceSettings.ESDStartDate },
                    { "regrId", pInterfaceSettings.ESDStartDate },
                    { "regrNm", pInterfaceSettings.ESDStartDate },
                    { "modrId", pInterfaceSettings.ESDStartDate },
                    { "modrNm", pInterfaceSettings.ESDStartDate },
                    { "itemList", new StockItemList().ToString() }
                };
                JObject lStockIOSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/stock/saveStockItems",
                    Data = ConvertJsonToString(lData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lStockIOSaveParsed.IsNullOrEmpty())
                {
                    if (!lStockIOSaveParsed["resultCd"].IsNullOrEmpty() && !lStockIOSaveParsed["resultMsg"].IsNullOrEmpty())
                    {
                        pMessage = lStockIOSaveParsed["resultMsg"].ToString();
                        return int.Parse(lStockIOSaveParsed["resultCd"].ToString()) == (int)EsdResultCode.SUCCESS;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return false;
        }
        /// <summary>
        /// Posts tin, bhfId and itemCd to stockMaster/saveStockMaster and returns true on SUCCESS,
        /// with resultMsg in pMessage. There is no try block, so a failed request or unparsable
        /// reply throws to the caller.
        /// </summary>
        public static bool UpdateStockVSCU(string pItemCode, decimal pQTY, string pModifierName, string pModifierID, out string pMessage)
        {
            pMessage = string.Empty;

            JObject lData = new JObject
            {
                { "tin", SdlCache.ActiveVenue.VATRegNo },
                { "bhfId", SdlCache.Interfaces.ESDPosVendor },
                { "itemCd", pItemCode },
            };

            JObject lStockMasterSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
            {
                URL = "http://" + SdlCache.Interfaces.ESDHostName + ":" + SdlCache.Interfaces.ESDPort + "/stockMaster/saveStockMaster",
                Data = ConvertJsonToString(lData),
                Method = "POST",
                ContentType = "application/json",
                LogType = LordaliaLogType.ESDInterface
            }, true));
            if (!lStockMasterSaveParsed.IsNullOrEmpty())
            {
                if (!lStockMasterSaveParsed["resultCd"].IsNullOrEmpty() && !lStockMasterSaveParsed["resultMsg"].IsNullOrEmpty())
                {
                    pMessage = lStockMasterSaveParsed["resultMsg"].ToString();
                    return int.Parse(lStockMasterSaveParsed["resultCd"].ToString()) == (int)EsdResultCode.SUCCESS;
                }
            }

            return false;
        }
        /// <summary>
        /// Reports a goods-received document as a purchase. It builds one item line per entry in
        /// pGoodsReceived.Details, then a header with totals, and posts both to
        /// trnsPurchase/savePurchases. It returns true on SUCCESS with resultMsg in pMessage; a
        /// missing field, another code or an exception gives false.
        /// </summary>
        public static bool TimsPurchaseSalesSaveVSCU(SdlInterfacesModel pInterfaceSettings, GoodsReceivedOnHandData pGoodsReceived, int pUserID, out string pMessage)
        {
            pMessage = string.Empty;
            SdlUserModel lActiveUser = SdlUser.Load(pUserID).Result;
            try
            {
                JObject lGRVParsed = new JObject();
                JArray lItemList = new JArray();

                decimal lTotalItemCount = 0;
                decimal lTotalTaxableAmount = 0;
                decimal lTotalAmount = 0;
                decimal lTotalTaxAmount = 0;
                // count numbers the lines from 0 in Details order and is sent as itemSeq.
                var count = 0;
                foreach (DetailsStruct lDetails in pGoodsReceived.Details)
                {
                    // These totals are cumulative, and the taxable increment multiplies UnitPrice
                    // by lTotalItemCount, the units counted so far including this line. Example:
                    // lines of (2 units, price 10, discount 0) then (3 units, price 5, discount 1)
                    // give counts 2 and 5 and taxable 20, then 20 + 25 - 1 = 44.
                    lTotalItemCount += lDetails.TotalUnits;
                    lTotalTaxableAmount += lDetails.UnitPrice * lTotalItemCount - lDetails.Discount;
                    var product = SdhProduct.GetProduct(lDetails.ProductID);
                    // TaxPercentage is used directly as a multiplier on the running taxable
                    // amount, so 0.16 on the 44 above gives 7.04 while 16 would give 704. A
                    // TaxPercentage of zero or less gives 0.
                    lTotalTaxAmount = lDetails.TaxPercentage > 0 ? lTotalTaxableAmount * decimal.Parse(lDetails.TaxPercentage.ToString()) : 0;
                    // Each line's taxblAmt, taxAmt and totAmt carry the running totals at that
                    // point, so the last line holds the document totals. taxTyCd is A when
                    // TaxPercentage is zero or less and E otherwise, and dcRt is Discount divided
                    // by TotalUnits.
                    lGRVParsed = new JObject
                    {
                        { "itemSeq", count },
                        { "itemCd", lDetails.ProductID },
                        { "itemClsCd", product.ESDCategoryCode },
                        { "itemNm", product.ESDName },
                        { "bcd",  null},
                        { "spplrItemClsCd",  null},
                        { "spplrItemCd",  null},
                        { "spplrItemNm",  null},
                        { "pkgUnitCd",  null},
                        { "pkg",  product.ESDMeasureUnit},
                        { "qtyUnitCd", product.ESDMeasureUnit},
                        { "qty", lDetails.UnitsReceived},
                        { "prc", lDetails.UnitPrice},
                        { "splyAmt", lDetails.UnitPrice},
                        { "dcRt", lDetails.Discount / lDetails.TotalUnits},
                        { "dcAmt", lDetails.Discount},
                        { "taxblAmt", lTotalTaxableAmount},
                        { "taxTyCd", lDetails.TaxPercentage <= 0 ? "A" : "E" },
                        { "taxAmt", lTotalTaxAmount},
                        { "totAmt", lTotalTaxableAmount + lTotalTaxAmount},
                        { "itemExprDt",  null},
                    };
                    lItemList.Add(lGRVParsed);
                    count++;
                }

                // The header reuses the final running taxable total, but its tax uses
                // Header.TaxPercentage as the multiplier, so it matches the last line only when
                // that detail has the same rate. totItemCnt is the summed TotalUnits, not the
                // number of lines.
                JObject lGoodsReceivedData = new JObject
                {
                    { "tin", SdlCache.ActiveVenue.VATRegNo },
                    { "bhfId", SdlCache.Interfaces.ESDPosVendor },
                    { "spplrTin",  null},
                    { "invcNo", pGoodsReceived.Header.InvoiceNumber},
                    { "orgInvcNo", pGoodsReceived.Header.InvoiceNumber},
                    { "spplrBhfId", pGoodsReceived.Header.Supplier.BuyerTPIN},
                    { "spplrNm", pGoodsReceived.Header.Supplier.Name},
                    { "spplrInvcNo",  null},
                    { "spplrSdcId",  null},
                    { "regTyCd", "M"},
                    { "pchsTyCd", "N"},
                    { "rcptTyCd", "P"},
                    { "pmtTyCd", "04"},
                    { "pchsSttsCd", "02"},
                    { "cfmDt",  null},
                    { "pchsDt", pGoodsReceived.Header.DeliveryDate},
                    { "wrhsDt",  null},
                    { "cnclReqDt",  null},
                    { "cnclDt",  null},
                    { "rfdDt",  null},
                    { "totItemCnt", lTotalItemCount},
                    { "taxblAmtA", lTotalTaxableAmount},
                    { "taxblAmtB", 0},
                    { "taxblAmtC", 0},
                    { "taxblAmtD", 0},
                    { "taxblAmtE", 0},
                    { "taxRtA", pGoodsReceived.Header.TaxPercentage},
                    { "taxRtB", 0},
                    { "taxRtC", 0},
                    { "taxRtD", 0},
                    { "taxRtE", 0},
                    { "taxAmtA",  lTotalTaxableAmount * decimal.Parse(pGoodsReceived.Header.TaxPercentage.ToString())},
                    { "taxAmtB", 0},
                    { "taxAmtC", 0},
                    { "taxAmtD", 0},
                    { "taxAmtE", 0},
                    { "totTaxblAmt", lTotalTaxableAmount},
                    { "totTaxAmt", lTotalTaxableAmount * decimal.Parse(pGoodsReceived.Header.TaxPercentage.ToString())},
                    { "totAmt", lTotalTaxableAmount + lTotalTaxableAmount * decimal.Parse(pGoodsReceived.Header.TaxPercentage.ToString())},
                    { "remark",  null},
                    { "regrId", lActiveUser.UserID},
                    { "regrNm", lActiveUser.Firstname},
                    { "modrId", lActiveUser.UserID},
                    { "modrNm", lActiveUser.Firstname},
                    { "itemList", lItemList}
                };
                // This body goes through SdlCache.ConvertJsonToString, unlike the VSCU stock
                // requests, which use this class's own serializer.
                JObject lPurchaseSalesSaveParsed = JObject.Parse(WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = "http://" + pInterfaceSettings.ESDHostName + ":" + pInterfaceSettings.ESDPort + "/trnsPurchase/savePurchases",
                    Data = SdlCache.ConvertJsonToString(lGoodsReceivedData),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESDInterface
                }, true));
                if (!lPurchaseSalesSaveParsed.IsNullOrEmpty())
                {
                    if (!lPurchaseSalesSaveParsed["resultCd"].IsNullOrEmpty() && !lPurchaseSalesSaveParsed["resultMsg"].IsNullOrEmpty())
                    {
                        pMessage = lPurchaseSalesSaveParsed["resultMsg"].ToString();
                        return int.Parse(lPurchaseSalesSaveParsed["resultCd"].ToString()) == (int)EsdResultCode.SUCCESS;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return false;
        }
        #endregion VSCU

        #region Generic Methods
        /// <summary>
        /// Returns a new list on each call, made of (display name, code) pairs; this is the reverse
        /// of GetESDPackaging's (code, description) order, so callers must read Key and Value
        /// accordingly. Names that differ only in case, such as Metre and metre or Pair and pair,
        /// are separate entries with different codes.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetUnitCodes()
        {
            List<KeyValuePair<string, string>> lUnitCodes = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("Pair", "4B"),
                new KeyValuePair<string, string>("Cap", "AV"),
                new KeyValuePair<string, string>("Barrel", "BA"),
                new KeyValuePair<string, string>("bundle", "BE"),
                new KeyValuePair<string, string>("bag", "BG"),
                new KeyValuePair<string, string>("block", "BL"),
                new KeyValuePair<string, string>("BLL Barrel", "BLL"),
                new KeyValuePair<string, string>("box", "BX"),
                new KeyValuePair<string, string>("Can", "CA"),
                new KeyValuePair<string, string>("Cell", "CEL"),
                new KeyValuePair<string, string>("centimetre", "CMT"),
                new KeyValuePair<string, string>("CARAT", "CR"),
                new KeyValuePair<string, string>("Drum", "DR"),
                new KeyValuePair<string, string>("Dozen", "DZ"),
                new KeyValuePair<string, string>("Gallon", "GLL"),
                new KeyValuePair<string, string>("Gram", "GRM"),
                new KeyValuePair<string, string>("Gross", "GRO"),
                new KeyValuePair<string, string>("Kilo-Gramme", "KG"),
                new KeyValuePair<string, string>("kilometre", "KTM"),
                new KeyValuePair<string, string>("kilowatt", "KWT"),
                new KeyValuePair<string, string>("Litre", "L"),
                new KeyValuePair<string, string>("pound", "LBR"),
                new KeyValuePair<string, string>("link", "LK"),
                new KeyValuePair<string, string>("Metre", "M"),
                new KeyValuePair<string, string>("Square Metre", "M2"),
                new KeyValuePair<string, string>("Cubic Metre", "M3"),
                new KeyValuePair<string, string>("milligram", "MGM"),
                new KeyValuePair<string, string>("metre", "MTR"),
                new KeyValuePair<string, string>("megawatt hour", "MWT"),
                new KeyValuePair<string, string>("Number", "NO"),
                new KeyValuePair<string, string>("part per thousand", "NX"),
                new KeyValuePair<string, string>("packet", "PA"),
                new KeyValuePair<string, string>("plate", "PG"),
                new KeyValuePair<string, string>("pair", "PR"),
                new KeyValuePair<string, string>("reel", "RL"),
                new KeyValuePair<string, string>("roll", "RO"),
                new KeyValuePair<string, string>("set", "SET"),
                new KeyValuePair<string, string>("sheet", "ST"),
                new KeyValuePair<string, string>("tonne (metric ton)", "TNE"),
                new KeyValuePair<string, string>("tube", "TU"),
                new KeyValuePair<string, string>("Pieces/item [Number]", "PC"),
                new KeyValuePair<string, string>("yard", "YRD")
            };
            return lUnitCodes;
        }
        /// <summary>
        /// Returns a new (code, description) list on each call. Two codes, BG and BZ, share the
        /// description Bag, so the description alone does not identify a code.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetESDPackaging()
        {
            List<KeyValuePair<string, string>> lPackaging = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("AM", "Ampoule"),
                new KeyValuePair<string, string>("BA", "Barrel"),
                new KeyValuePair<string, string>("AV", "Cap"),
                new KeyValuePair<string, string>("BC", "Bottlecrate"),
                new KeyValuePair<string, string>("BE", "Bundle"),
                new KeyValuePair<string, string>("BF", "Balloon, non-protected"),
                new KeyValuePair<string, string>("BG", "Bag"),
                new KeyValuePair<string, string>("BJ", "Bucket"),
                new KeyValuePair<string, string>("BK", "Basket"),
                new KeyValuePair<string, string>("BL", "Bale"),
                new KeyValuePair<string, string>("BQ", "Bottle, protected cylindrical"),
                new KeyValuePair<string, string>("BR", "Bar"),
                new KeyValuePair<string, string>("BV", "Bottle, bulbous"),
                new KeyValuePair<string, string>("BZ", "Bag"),
                new KeyValuePair<string, string>("CA", "Can"),
                new KeyValuePair<string, string>("CH", "Chest"),
                new KeyValuePair<string, string>("CJ", "Coffin"),
                new KeyValuePair<string, string>("CL", "Coil"),
                new KeyValuePair<string, string>("CR", "Wooden Box, Wooden Case"),
                new KeyValuePair<string, string>("CS", "Cassette"),
                new KeyValuePair<string, string>("CT", "Carton"),
                new KeyValuePair<string, string>("CTN", "Container"),
                new KeyValuePair<string, string>("CY", "Cylinder"),
                new KeyValuePair<string, string>("DR", "Drum"),
                new KeyValuePair<string, string>("GT", "Extra Countable Item"),
                new KeyValuePair<string, string>("HH", "Hand Baggage"),
                new KeyValuePair<string, string>("IZ", "Ingots"),
                new KeyValuePair<string, string>("JR", "Jar"),
                new KeyValuePair<string, string>("JU", "Jug"),
                new KeyValuePair<string, string>("JY", "Jerry CAN Cylindrical"),
                new KeyValuePair<string, string>("KZ", "Canester"),
                new KeyValuePair<string, string>("LZ", "Logs, in bundle/bunch/truss"),
                new KeyValuePair<string, string>("NT", "Net"),
                new KeyValuePair<string, string>("OU", "Non-Exterior Packaging Unit"),
                new KeyValuePair<string, string>("PD", "Poddon"),
                new KeyValuePair<string, string>("PG", "Plate"),
                new KeyValuePair<string, string>("PI", "Pipe"),
                new KeyValuePair<string, string>("PO", "Pilot"),
                new KeyValuePair<string, string>("PU", "Traypack"),
                new KeyValuePair<string, string>("RL", "Reel"),
                new KeyValuePair<string, string>("RO", "Roll"),
                new KeyValuePair<string, string>("RZ", "Rods, in bundle/bunch/truss"),
                new KeyValuePair<string, string>("SK", "Skeletoncase"),
                new KeyValuePair<string, string>("TY", "Tank, cylindrical"),
                new KeyValuePair<string, string>("VG", "Bulk, gas (at 1031 mbar, 15°C)"),
                new KeyValuePair<string, string>("VL", "Bulk, liquid (at normal temperature/pressure)"),
                new KeyValuePair<string, string>("VO", "Bulk, solid, large particles (nodules)"),
                new KeyValuePair<string, string>("VQ", "Bulk, gas (liquefied at abnormal temperature/pressure)"),
                new KeyValuePair<string, string>("VR", "Bulk, solid, granular particles (grains)"),
                new KeyValuePair<string, string>("VT", "Extra Bulk Item"),
                new KeyValuePair<string, string>("VY", "Bulk, fine particles (powder)"),
                new KeyValuePair<string, string>("ML", "Mills"),
                new KeyValuePair<string, string>("TN", "TAN")
            };

            return lPackaging;
        }
        /// <summary>
        /// Runs TimsCodeSearchVSCU to get the countries and returns them sorted by name. The
        /// search's bool result and message are discarded, so a failed request simply gives an
        /// empty or partial list. Because the search also saves unknown taxation types, calling
        /// this has that side effect too.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetESDOriginCountries(int pActiveUserID)
        {
            List<KeyValuePair<string, string>> lOriginCountries = new List<KeyValuePair<string, string>>();

            string lMessage = string.Empty;
            TimsCodeSearchVSCU(SdlCache.Interfaces, pActiveUserID, out lMessage, out lOriginCountries);

            // OrderBy sorts by Value, the country name, with the default culture-sensitive string
            // comparer, and keeps equal names in their original order.
            var sortedCountries = lOriginCountries.OrderBy(C => C.Value).ToList();

            return sortedCountries;
        }
        #endregion Generic Methods
        #endregion V2
    }
}
