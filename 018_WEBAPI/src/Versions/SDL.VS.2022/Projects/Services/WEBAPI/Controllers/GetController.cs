// using ChannelManagement.FunctionHelpers; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Classes.Applications; (no such namespace: nothing of it is used)
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.Odbc;
using System.Linq;
using System.Threading.Tasks;
using WEBAPI.Attributes;
using Logging;
using System.Net.Sockets;
// using DatabaseHandlers.PM; (no such namespace: nothing of it is used)
using Infrastructure.Common.Enums;
// using Infrastructure.Common.Models.Sdh; (no such namespace: nothing of it is used)
using Infrastructure.Common.Structs;
// using WEBAPI.Functions; (no such namespace: nothing of it is used)
using ChannelManagement.Classes;
using ChannelManagement.OnlinePortal;
using DatabaseHandlers.DatabaseInterface;
// using Infrastructure.Common.Classes.Utils; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Managers; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Mapper.Hosting; (no such namespace: nothing of it is used)
using static Infrastructure.Common.Structs.ChannelManagement;
// using Npgsql; (no such namespace: nothing of it is used)
using System.Text.RegularExpressions;
using Infrastructure.Common.PMS2WEB;
// using AccountViewModel = Infrastructure.Common.Models.Sdh.AccountViewModel; (the type stands nowhere and this file does not use the alias)
// using IndividualAccount = Infrastructure.Common.Structs.IndividualAccount; (the type stands nowhere and this file does not use the alias)
// using OrganisationAccount = Infrastructure.Common.Structs.OrganisationAccount; (the type stands nowhere and this file does not use the alias)
// using SegmentType = Infrastructure.Common.Enums.SegmentType; (the type stands nowhere and this file does not use the alias)
using Infrastructure.Common.Models;
// using Infrastructure.Common.Models.Sd; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Sdh; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Structs.ExternalIntegration; (no such namespace: nothing of it is used)
// using Infrastructure.Common.ViewModels.Sdl; (no such namespace: nothing of it is used)
using Microsoft.Extensions.Configuration;
// using SdlMappers.DomainToApi; (no such namespace: nothing of it is used)
using TorteBex;
// using SDLViewModels; (no such namespace: nothing of it is used)
using BelraBex;
// using AccountTransactionView = Infrastructure.Common.Structs.AccountTransactionView; (the type stands nowhere and this file does not use the alias)
// using BusinessSessionFormInfoModel = Infrastructure.Common.Models.Sdh.BusinessSessionFormInfoModel; (the type stands nowhere and this file does not use the alias)
// using ChargeableNightsOrDaysStruct = Infrastructure.Common.Structs.ChargeableNightsOrDaysStruct; (the type stands nowhere and this file does not use the alias)
// using ConferenceBillingInstructionsView = Infrastructure.Common.Structs.ConferenceBillingInstructionsView; (the type stands nowhere and this file does not use the alias)
// using ConferenceBillingInstructionsViewEntry = Infrastructure.Common.Structs.ConferenceBillingInstructionsViewEntry; (the type stands nowhere and this file does not use the alias)
// using ConferenceInformationView = Infrastructure.Common.Structs.ConferenceInformationView; (the type stands nowhere and this file does not use the alias)
// using ConferenceResAccountModel = Infrastructure.Common.Models.Sdh.ConferenceResAccountModel; (the type stands nowhere and this file does not use the alias)
// using ConferenceReservationFormData = Infrastructure.Common.Structs.ConferenceReservationFormData; (the type stands nowhere and this file does not use the alias)
// using ConferenceReservationOverview = Infrastructure.Common.Structs.ConferenceReservationOverview; (the type stands nowhere and this file does not use the alias)
// using ConferenceReservationViewModel = Infrastructure.Common.Models.Sdh.ConferenceReservationViewModel; (the type stands nowhere and this file does not use the alias)
// using ConferenceReservationsOverview = Infrastructure.Common.Structs.ConferenceReservationsOverview; (the type stands nowhere and this file does not use the alias)
// using DateBlockBasic = Infrastructure.Common.Structs.DateBlockBasic; (the type stands nowhere and this file does not use the alias)
// using FlatSegmentViewModel = Infrastructure.Common.Models.Sdh.FlatSegmentViewModel; (the type stands nowhere and this file does not use the alias)
// using FunctionFormData = Infrastructure.Common.Structs.FunctionFormData; (the type stands nowhere and this file does not use the alias)
// using GenericReceiptViewInfo = Infrastructure.Common.Structs.GenericReceiptViewInfo; (the type stands nowhere and this file does not use the alias)
// using Group = WEBAPI.Models.Group; (the type stands nowhere and this file does not use the alias)
// using GroupUpdateRoomingListPost = Infrastructure.Common.Structs.GroupUpdateRoomingListPost; (the type stands nowhere and this file does not use the alias)
// using GuestDataForForms = Infrastructure.Common.Structs.GuestDataForForms; (the type stands nowhere and this file does not use the alias)
// using IndividualAccountSearchInfo = Infrastructure.Common.Structs.IndividualAccountSearchInfo; (the type stands nowhere and this file does not use the alias)
// using InvoicePostingForm = Infrastructure.Common.Structs.InvoicePostingForm; (the type stands nowhere and this file does not use the alias)
// using OrderModel = Infrastructure.Common.Models.Sdh.OrderModel; (the type stands nowhere and this file does not use the alias)
// using OrderViewModel = Infrastructure.Common.Structs.OrderViewModel; (the type stands nowhere and this file does not use the alias)
// using OrganisationAccountSearchInfo = Infrastructure.Common.Structs.OrganisationAccountSearchInfo; (the type stands nowhere and this file does not use the alias)
// using PaymentModel = Infrastructure.Common.Models.Sdh.PaymentModel; (the type stands nowhere and this file does not use the alias)
// using PosReasonCodes = Infrastructure.Common.Structs.PosReasonCodes; (the type stands nowhere and this file does not use the alias)
// using PosRefCurrency = Infrastructure.Common.Structs.PosRefCurrency; (the type stands nowhere and this file does not use the alias)
// using PosReservationList = Infrastructure.Common.Structs.PosReservationList; (the type stands nowhere and this file does not use the alias)
// using PosRoomTypes = Infrastructure.Common.Structs.PosRoomTypes; (the type stands nowhere and this file does not use the alias)
// using PosTraceRateCodes = Infrastructure.Common.Structs.PosTraceRateCodes; (the type stands nowhere and this file does not use the alias)
// using PosVenueMemos = Infrastructure.Common.Structs.PosVenueMemos; (the type stands nowhere and this file does not use the alias)
// using Product = Infrastructure.Common.Structs.Product; (the type stands nowhere and this file does not use the alias)
// using ProductPriceViewModel = Infrastructure.Common.Models.Sdh.ProductPriceViewModel; (the type stands nowhere and this file does not use the alias)
// using ReservationCalendarData = Infrastructure.Common.Models.Sdh.ReservationCalendarData; (the type stands nowhere and this file does not use the alias)
// using ReservationCardFormInfoModel = Infrastructure.Common.Models.Sdh.ReservationCardFormInfoModel; (the type stands nowhere and this file does not use the alias)
using ReservationTransFormData = Infrastructure.Common.Structs.ReservationTransFormData;
// using ReservationViewModel = Infrastructure.Common.Models.Sdh.ReservationViewModel; (the type stands nowhere and this file does not use the alias)
// using RoomBilling = WEBAPI.Models.RoomBilling; (the type stands nowhere and this file does not use the alias)
// using RoomTranView = Infrastructure.Common.Structs.RoomTranView; (the type stands nowhere and this file does not use the alias)
// using SdhAccountSearchFormSettings = Infrastructure.Common.Structs.SdhAccountSearchFormSettings; (the type stands nowhere and this file does not use the alias)
// using TransactionModel = Infrastructure.Common.Models.Sdh.TransactionModel; (the type stands nowhere and this file does not use the alias)
// using TransactionViewModel = Infrastructure.Common.Models.Sdh.TransactionViewModel; (the type stands nowhere and this file does not use the alias)
// using VenueBillingAccountMappingModel = Infrastructure.Common.Models.Sdh.VenueBillingAccountMappingModel; (the type stands nowhere and this file does not use the alias)
// using VenueDepartment = Infrastructure.Common.Structs.VenueDepartment; (the type stands nowhere and this file does not use the alias)
// using VenueInfo = Infrastructure.Common.Structs.VenueInfo; (the type stands nowhere and this file does not use the alias)
// using VenueMastersWithDetails = Infrastructure.Common.Structs.VenueMastersWithDetails; (the type stands nowhere and this file does not use the alias)
// using VenueProduct = Infrastructure.Common.Models.Sdh.VenueProduct; (the type stands nowhere and this file does not use the alias)
// using VenueProductType = Infrastructure.Common.Structs.VenueProductType; (the type stands nowhere and this file does not use the alias)
// using WebActivityLogModel = Infrastructure.Common.Models.Sdh.WebActivityLogModel; (the type stands nowhere and this file does not use the alias)
// using Currency = Infrastructure.Common.Structs.Currency; (the type stands nowhere and this file does not use the alias)
// using FlatTransaction = Infrastructure.Common.Structs.FlatTransaction; (the type stands nowhere and this file does not use the alias)
// using GuestDataMergeMasterGuestInformation = Infrastructure.Common.Structs.GuestDataMergeMasterGuestInformation; (the type stands nowhere and this file does not use the alias)
// using InvoiceLogListStruct = Infrastructure.Common.Structs.InvoiceLogListStruct; (the type stands nowhere and this file does not use the alias)
// using GroupReservationBooking = Infrastructure.Common.Structs.GroupReservationBooking; (the type stands nowhere and this file does not use the alias)
using LordaliaChannelLoadStruct = Infrastructure.Common.Structs.LordaliaChannelLoadStruct;
// using TransDisplayInfo = Infrastructure.Common.Structs.TransDisplayInfo; (the type stands nowhere and this file does not use the alias)
// using VenueChannelItem = Infrastructure.Common.Structs.VenueChannelItem; (the type stands nowhere and this file does not use the alias)
// using Venue = WEBAPI.Models.Venue; (the type stands nowhere and this file does not use the alias)
// using VenueInfoData = Infrastructure.Common.Structs.VenueInfoData; (the type stands nowhere and this file does not use the alias)
// using VenueTimeTable = Infrastructure.Common.Structs.VenueTimeTable; (the type stands nowhere and this file does not use the alias)
// using Channel = WEBAPI.Models.Channel; (the type stands nowhere and this file does not use the alias)
// using SearchFilter = Infrastructure.Common.PMS2WEB.Structs.SearchFilter; (the type stands nowhere and this file does not use the alias)
using ConferenceVenuesFormData = Infrastructure.Common.Structs.ConferenceVenuesFormData;
using PosRateNames = Infrastructure.Common.Structs.PosRateNames;
using VenueChannelInfo = Infrastructure.Common.Structs.VenueChannelInfo;
using OnlinePortalLocalAccount = Infrastructure.Common.Structs.OnlinePortalLocalAccount;
using CountInvoicesOnReservationDataStruct = Infrastructure.Common.Structs.CountInvoicesOnReservationDataStruct;
using RoomTypeDetails = Infrastructure.Common.Structs.ChannelManagement.RoomTypeDetails;
using RoomsSetup = Infrastructure.Common.Structs.ChannelManagement.RoomsSetup;
using BillAccount = Infrastructure.Common.Structs.BillAccount;
using sTransDispInfo = Infrastructure.Common.Structs.sTransDispInfo;
using BelraBex;
// using LordaliaFunctions; (no such namespace: nothing of it is used)
// using Infrastructure.Startup; (no such namespace: nothing of it is used)
// using SDLEncryption; (no such namespace: nothing of it is used)
// using Infrastructure.Common.GeneralFunctions; (no such namespace: nothing of it is used)
using DatabaseHandlers;

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        private sealed partial class ReservationTransFormLoader
        {
            internal void LoadApiSettings()
            {
                resFormData.ApiSettings = SdlCache.Interfaces;
            }

            internal async Task LoadInvoiceCounts()
            {
                CountInvoicesOnReservationDataStruct lInvoiceCounts = default;
                lInvoiceCounts.GuestInvoices = await SdhInvoice.CountGuestInvoicesOnReservation(pReservationID);
                lInvoiceCounts.AccInvoices = await SdhInvoice.CountAccountInvoicesOnReservation(pReservationID);
                resFormData.ResInvoicesCount = lInvoiceCounts;
            }

            internal void LoadDefaultForeignCurrency()
            {
                resFormData.DefaultForeignCurrency = SdlCache.Currencies.FirstOrDefault(C => C.CurrencyID == SdlCache.ActiveVenue.ForeignCurrencyID);
            }

            internal async Task LoadBillingAccounts()
            {
                List<BillAccount> lBillingAccounts = await SdhConferenceReservation.LoadBillingAccounts(resFormData.BackEndReservation);
                resFormData.BillingAccounts = lBillingAccounts;
            }

            internal async Task LoadTransactions()
            {
                var lFolioID = resFormData.BackEndReservation.GroupReservationFolio > 0
                    ? resFormData.BackEndReservation.GroupReservationFolio
                    : resFormData.BackEndReservation.ReservationID;
                var lTransactions = new List<SdhTransactionModel>();

                if (lFolioID > 0)
                {
                    var lIsGroup = resFormData.BackEndReservation.GroupReservationFolio > 0;
                    lTransactions = await SdhTransaction.GetResGroupTrans(lFolioID, lIsGroup, false, null, null) ?? new List<SdhTransactionModel>();

                    if (SdlCache.ActiveVenue.CommAutomate)
                    {
                        SdhReservationModel lReservation;
                        if (lFolioID == resFormData.BackEndReservation.ReservationID)
                            lReservation = resFormData.BackEndReservation;
                        else
                            lReservation = await SdhReservation.Load(lFolioID, null, null);

                        SdhCommission.CheckCommissionForReservation(ref lTransactions, lReservation, pActiveUserID, null, null);
                        if (lTransactions == null)
                            lTransactions = new List<SdhTransactionModel>();
                    }

                    resFormData.Transactions = lTransactions;
                }

                resFormData.TransDisplayInfo = new SdhTransactionLayout(TransactionViewConsts.Reservation, resFormData.BackEndReservation, lTransactions, HTMLDocType.Reservation, true, false, false).Transactions ?? new List<sTransDispInfo>();
                resFormData.ResBalances = SdhTransaction.CalcReservationBalances(pReservationID, false);
            }

            internal async Task LoadUserHolding()
            {
                resFormData.UserHoldingID = await SdlOpenReservations.GetUserID(resFormData.BackEndReservation.ReservationID, resFormData.BackEndReservation.GroupReservationFolio, pActiveUserID);
                if (resFormData.UserHoldingID > 0)
                {
                    resFormData.UserHoldingName = SdlUser.GetUserFirstLastName(resFormData.UserHoldingID);
                }
                else
                {
                    resFormData.IsHeld = await SdlOpenReservations.ReservationExist(resFormData.BackEndReservation, resFormData.UserHoldingID, false, pActiveUserID);
                }
            }
        }

        private sealed class ConferenceVenuesFormLoader
        {
            public List<SdhRateNameModel> rates;
            public SdlVenueInfoModel venue;
            public ConferenceVenuesFormData resFormData;
            public List<SdhProductModel> products;
            public List<SdhProductTypeModel> productTypes;

            internal async Task LoadVenueRates()
            {
                var lToday = DateTime.Now.Date;
                List<PosRateNames> lRates = await SdhRateName.GetRateNames(-1, -1, RateConsts.Active, true, true, ShAppTypes.Conference, lToday, lToday, true);

                var foundRate = rates.Find(rate => rate.RateNameID == venue.DefaultConferenceRateNameID);
                if (foundRate is not null && !lRates.Any(rate => rate.RateNameID == foundRate.RateNameID))
                {
                    lRates.Add(new PosRateNames { RateName = foundRate.Name, RateNameID = foundRate.RateNameID });
                }

                resFormData.VenueRates = lRates;
            }

            internal void LoadVenueProducts()
            {
                resFormData.VenueProducts = products.Where(P => P.IsActive && productTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.Venue && PT.ProductTypeID == P.ProductTypeID));
            }

            internal void LoadAccomProducts()
            {
                resFormData.AccomProducts = products.Where(P => P.IsActive && productTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.Accommodation && PT.ProductTypeID == P.ProductTypeID));
            }

            internal async Task LoadAccomRates()
            {
                var lToday = DateTime.Now.Date;
                List<PosRateNames> lRates = await SdhRateName.GetRateNames(-1, -1, RateConsts.Active, true, false, ShAppTypes.Conference, lToday, lToday, true);
                resFormData.AccomRates = lRates;
            }
        }

        private sealed class ChannelSetupLoader
        {
            public LordaliaChannelLoadStruct load;
            public int pVenueID;
            public int pChannelID;
            public int pChannelPropertyID;

            internal async Task<List<OnlinePortalLocalAccount>> LoadLocalAgentAccounts()
            {
                List<OnlinePortalLocalAccount> lAccounts = await GarletorAccount.OnlinePortalGetLocalAccounts(true);
                return load.AllOnlinePortalLocalAgentAccounts = lAccounts;
            }

            internal async Task<List<AgentVenueMapping>> LoadVenuesMappedAgentAccounts()
            {
                List<AgentVenueMapping> lMappings = await ChannelManagement.OnlinePortal.OnlinePortal.GetVenuesMappedAgentAccounts(pVenueID);
                return load.VenuesMappedAgentAccounts = lMappings;
            }

            internal SdlInterfacesModel LoadApiInterfaceDetails()
            {
                return load.ApiInterfaceDetails = SdlCache.Interfaces;
            }

            internal async Task<VenueChannelInfo> LoadVenueChannel()
            {
                var lVenueChannels = await ChannelManagement.VenueChannels.GetVenueChannels(pVenueID);
                return load.VenueChannel = WebVenueChannelInfo.Map(lVenueChannels).FirstOrDefault(C => C.Channel.ChannelID == pChannelID);
            }

            internal async Task<List<RoomTypeDetails>> LoadChannelRoomTypes()
            {
                List<RoomTypeDetails> lRoomTypes = await ChannelManagement.Channels.Lordalia.GetRoomTypes(pVenueID, pChannelID, true);
                return load.ChannelRoomTypes = lRoomTypes;
            }

            internal async Task LoadChannelRooms()
            {
                var lRooms = new ChannelManagement.Rooms(pVenueID, pChannelID, pChannelPropertyID, true);
                List<RoomsSetup> lChannelRooms = await lRooms.GetVenueChannelRooms();
                load.ChannelRooms = lChannelRooms;
            }
        }

        private static async Task<bool> ReverseTransaction(int pTranID, bool pReverseRefundInvoices, string pReason, int pActiveUserID, int pAccountID)
        {
            if (pTranID <= 0)
                return false;

            var lTransaction = await SdhTransaction.Load(pTranID, null, null);
            var lReversed = false;
            List<SdhTransactionModel> lRefundTransactions = null;

            if (lTransaction.PaymentTypeID <= 0 || SdhTransaction.CheckRefundedPaymentForCancel(lTransaction, out lRefundTransactions, pReverseRefundInvoices, pReason, pActiveUserID))
            {
                lReversed = await SdhTransaction.CancelTransaction(lTransaction, pReason, pActiveUserID, lRefundTransactions, -1, null, null);
            }

            if (pAccountID > 0 && lReversed)
            {
                var lDebtorName = await GarletorAccount.GetName(pAccountID, null, null);
                await SdlActivityLog.AddActivity("User reversed transaction for debtor: " + lDebtorName, ActivityCategory.Transaction, pTranID, pActiveUserID);
            }

            return lReversed;
        }
    }
}
