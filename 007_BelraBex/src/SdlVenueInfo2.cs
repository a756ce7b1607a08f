/*
 * Reads and writes venue-level settings for the active venue, mostly in the SdVenues table and the
 * in-memory SdlCache. Read methods copy fields from cached models into flat structs. Write methods
 * build an UPDATE statement, run it on a fresh IDatabase handler, then replace or patch
 * SdlCache.ActiveVenue, or reload SdlCache.Interfaces, so later reads see the change. The support
 * and suspension checks refresh the model's VenueSupport string and then parse a two-digit code at
 * its start. A default reservation rate is only written after doDefaultReservationRateChecks
 * accepts it, and most failures are logged under the cached venue's ID and rethrown wrapped.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Drawing;

using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;

using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;


using Infrastructure.Common.Utilities;
using CurrencyCodes;
using Infrastructure.Common.OnlinePortal;

using Wrapper;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Logging;

namespace BelraBex 
{
    public partial class SdlVenueInfo 
	{
		/// <summary>
		/// Builds the flat ActiveVenueInfoStruct from the cached SdlCache.ActiveVenueFromDB model.
		/// pVenueID only fills VenueID; every other field comes from that model, from
		/// SdlCache.Interfaces, from two awaited app-permission checks, or from
		/// ShareContactDatabase.
		/// </summary>
		public static async Task<ActiveVenueInfoStruct> GetActiveVenueInfoFromDB(int pVenueID)
		{
			// The cache must hold a model here, because each copy below dereferences venueInfo
			// without a null check.
			SdlVenueInfoModel venueInfo = SdlCache.ActiveVenueFromDB;

			ActiveVenueInfoStruct vResult = new ActiveVenueInfoStruct();

			vResult.VenueID = pVenueID;
			vResult.AccountID = venueInfo.AccountID;
			vResult.Name = venueInfo.Name;
			vResult.Child1Text = venueInfo.Child1Text;
			vResult.Child2Text = venueInfo.Child2Text;
			vResult.Child3Text = venueInfo.Child3Text;
			vResult.ContactText1 = venueInfo.ContactText1;
			vResult.ContactText2 = venueInfo.ContactText2;
			vResult.ReservationText1 = venueInfo.ReservationText1;
			vResult.ReservationText2 = venueInfo.ReservationText2;
			vResult.ReservationText3 = venueInfo.ReservationText3;
			vResult.ReservationText4 = venueInfo.ReservationText4;
			vResult.DefaultTitleID = venueInfo.DefaultTitleID;
			vResult.CMSStartMonday = venueInfo.CMSStartMonday;
			vResult.CMSTimeArrive = venueInfo.CMSTimeArrive;
			vResult.CMSTimeDepart = venueInfo.CMSTimeDepart;
			vResult.TimeArrive = venueInfo.TimeArrive;
			vResult.TimeDepart = venueInfo.TimeDepart;
			vResult.CurrencySymbol = venueInfo.CurrencySymbol;
			vResult.CurrencyNumber = venueInfo.CurrencyNumber;
			vResult.ActivateForeignCurrency = venueInfo.ActivateForeignCurrency;
			vResult.ForeignCurrencyID = venueInfo.ForeignCurrencyID;
			vResult.TentativeText = venueInfo.TentativeText;
			vResult.DefaultRateNameID = venueInfo.DefaultRateNameID;
			vResult.DefaultReservationRateNameID = venueInfo.DefaultReservationRateNameID;
			// The names differ on the two sides: the struct's
			// DefaultConferenceReservationRateNameID is fed from the model's
			// DefaultConferenceRateNameID, the value SetDefaultReservationRate changes when
			// pIsConference is true.
			vResult.DefaultConferenceReservationRateNameID = venueInfo.DefaultConferenceRateNameID;
			vResult.ContactDatabaseName = venueInfo.ContactDatabaseName;
			vResult.PromptReason = venueInfo.PromptReason;
			vResult.SurveyActive = venueInfo.SurveyActive;
			vResult.SurveyManualControl = venueInfo.SurveyManualControl;
			vResult.ConfDepositPercentage = venueInfo.ConfDepositPercentage;
			vResult.DepositPercentage = venueInfo.DepositPercentage;
			vResult.AccountingSystem = venueInfo.AccountingSystem;
			vResult.AccountingCompanyName = venueInfo.AccountingCompanyName;
			vResult.ManageByInvoiceControl = venueInfo.ManageByInvoiceControl;
			vResult.BOSinCMS = venueInfo.BOSinCMS;
			vResult.ServerNo = venueInfo.ServerNo;
			// ESDActive comes from the cached interface settings, not from the venue row, as do
			// KeyCardProvider, ThirdPartyServer, PreventNonZeroCutCard and CRSActive further down.
			vResult.ESDActive = SdlCache.Interfaces.ESDActive;
			vResult.VenueType = venueInfo.VenueType;
			vResult.AllowInvoiceCancel = venueInfo.AllowInvoiceCancel;
			vResult.AllowTransReverseAny = venueInfo.AllowTransReverseAny;
			vResult.AllowTransEditAny = venueInfo.AllowTransEditAny;
			vResult.CommAutomate = venueInfo.CommAutomate;
			vResult.ActiveOutsInPOS = venueInfo.ActiveOutsInPOS;
			vResult.AutoInvPostedDebtorsFromPOS = venueInfo.AutoInvPostedDebtorsFromPOS;
			vResult.SingleGroupContact = venueInfo.SingleGroupContact;
			vResult.PayNowID = venueInfo.PayNowID;
			vResult.IDPrefix = venueInfo.IDPrefix;
			vResult.ReplicateOptionsMaster = venueInfo.ReplicateOptionsMaster;
			vResult.ReplicateOptionsSlave1 = venueInfo.ReplicateOptionsSlave1;
			vResult.ReplicateOptionsSlave2 = venueInfo.ReplicateOptionsSlave2;
			vResult.DefaultCMSCalenderView = venueInfo.DefaultCMSCalenderView;
			vResult.CalendarDisplay = venueInfo.CalendarDisplay;
			vResult.ForceDayEndDays = venueInfo.ForceDayEndDays;
			vResult.ForceCashupsBeforeDayEnd = venueInfo.ForceCashupsBeforeDayEnd;
			vResult.PermitInHouseCheckedOutOnly = venueInfo.PermitInHouseCheckedOutOnly;
			vResult.PermitActiveOutDayEnd = venueInfo.PermitActiveOutDayEnd;
			vResult.AutomateTrans = venueInfo.AutomateTrans;
			vResult.AllowSMSWebservice = venueInfo.AllowSMSWebservice;
			// These two flags come from Devices.MayExecuteApp, called with the app type cast to
			// int, and not from the venue model. Each call is awaited in turn.
			vResult.AllowGOAWebservice = await Devices.MayExecuteApp((int)ShAppTypes.GOA);
			vResult.AllowEGuest = await Devices.MayExecuteApp((int)ShAppTypes.eGuest);
			// Derived from the contact database name rather than copied from a stored flag.
			vResult.ShareContactDatabase = ShareContactDatabase(venueInfo.ContactDatabaseName);
			vResult.InterfaceUserID = venueInfo.InterfaceUserID;
			vResult.POSRemoteRes = venueInfo.POSRemoteRes;
			vResult.VATRegNo = venueInfo.VATRegNo;
			vResult.AutoCancelReservations = venueInfo.AutoCancelReservations;
			vResult.CancelReservationWithPayments = venueInfo.CancelReservationWithPayments;
			vResult.ForceDepositPayment = venueInfo.ForceDepositPayment;
			vResult.EnforceBussinessSource = venueInfo.EnforceBussinessSource;
			vResult.PayGateCompanyID = venueInfo.PayGateCompanyID;
			vResult.PayGatePassword = venueInfo.PayGatePassword;
			vResult.SaveCancelAsNoShow = venueInfo.SaveCancelAsNoShow;
			vResult.ForceTaxSelection = venueInfo.ForceTaxSelection;
			vResult.AllocateSupervisorPaymentsToWaiter = venueInfo.AllocateSupervisorPaymentsToWaiter;
			vResult.DefaultCountryID = venueInfo.DefaultCountryID;
			vResult.EmployeeDoNotify = venueInfo.EmployeeDoNotify;
			vResult.EmployeeNotifyID = venueInfo.EmployeeNotifyID;
			vResult.EmployeeGroupDoNotify = venueInfo.EmployeeGroupDoNotify;
			vResult.EmployeeNotifyGroupID = venueInfo.EmployeeNotifyGroupID;
			vResult.PromptCashup = venueInfo.PromptCashup;
			vResult.KeyCardProvider = SdlCache.Interfaces.KeyCardProvider;
			vResult.ThirdPartyServer = SdlCache.Interfaces.ThirdPartyServer;
			vResult.PreventNonZeroCutCard = SdlCache.Interfaces.PreventNonZeroCutCard;
			vResult.BirthdayMessage = venueInfo.BirthdayMessage;
			vResult.BirthdayEmailSubject = venueInfo.BirthdayEmailSubject;
			vResult.AnniversaryMessage = venueInfo.AnniversaryMessage;
			vResult.AnniversaryEmailSubject = venueInfo.AnniversaryEmailSubject;
			vResult.EnforceReason = venueInfo.EnforceReason;
			vResult.EnforceReservationText1 = venueInfo.EnforceReservationText1;
			vResult.EnforceReservationText2 = venueInfo.EnforceReservationText2;
			vResult.EnforceReservationText3 = venueInfo.EnforceReservationText3;
			vResult.EnforceReservationText4 = venueInfo.EnforceReservationText4;
			vResult.PastelDebtorControlAccount = venueInfo.PastelDebtorControlAccount;
			vResult.PostSummaryTotals = venueInfo.PostSummaryTotals;
			// Mirrors SdlCache.Interfaces.CRSSync, which UpdateCRSActive writes and then reloads.
			vResult.CRSActive = SdlCache.Interfaces.CRSSync;
			vResult.CheckInEmailSubject = venueInfo.CheckInEmailSubject;
			vResult.CheckInEmailSMSBody = venueInfo.CheckInEmailSMSBody;
			vResult.PreOrderProductsOnCheckInApp = venueInfo.PreOrderProductsOnCheckInApp;
			vResult.PreCheckInMessage = venueInfo.PreCheckInMessage;
			vResult.EnforcePhotoMessage = venueInfo.EnforcePhotoMessage;
			vResult.EnforceImageMessage = venueInfo.EnforceImageMessage;
			vResult.PhotoButtonText = venueInfo.PhotoButtonText;
			vResult.AttachPhotoButtonText = venueInfo.AttachPhotoButtonText;
			vResult.WebSite = venueInfo.WebSite;
			vResult.AutomatedEmailMessage = venueInfo.AutomatedEmailMessage;
			vResult.ManagePOSGratuities = venueInfo.ManagePOSGratuities;
			vResult.ManageRESGratuities = venueInfo.ManageRESGratuities;
			vResult.EGuestMessage = venueInfo.EGuestMessage;
			vResult.PreCheckInHTMLDocID = venueInfo.PreCheckInHTMLDocID;
			vResult.EmailManager = venueInfo.EmailManager;
			vResult.AutomatedNotifyEmail1 = venueInfo.AutomatedNotifyEmail1;
			vResult.AutomatedNotifyEmail2 = venueInfo.AutomatedNotifyEmail2;
			vResult.SetIntCatTaxed = venueInfo.SetIntCatTaxed;
			vResult.PastelDeliveryCode = venueInfo.PastelDeliveryCode;
			vResult.PastelDeliveryDescription = venueInfo.PastelDeliveryDescription;
			vResult.PastelDeliveryID = venueInfo.PastelDeliveryID;
			vResult.PastelDeliveryGuid = venueInfo.PastelDeliveryGuid;
			vResult.PastelSupDiscCode = venueInfo.PastelSupDiscCode;
			vResult.PastelSupDiscDescription = venueInfo.PastelSupDiscDescription;
			vResult.PastelSupDiscID = venueInfo.PastelSupDiscID;
			vResult.PastelSupDiscGuid = venueInfo.PastelSupDiscGuid;
			vResult.PastelDepositID = venueInfo.PastelDepositID;
			vResult.PastelRCDepositID = venueInfo.PastelRCDepositID;
			vResult.PastelRCDepositCode = venueInfo.PastelRCDepositCode;
			vResult.PastelRCDepositDescription = venueInfo.PastelRCDepositDescription;
			vResult.AccountingAnalysisTypeID = venueInfo.AccountingAnalysisTypeID;
			vResult.AccAnalysisTypeDescription = venueInfo.AccAnalysisTypeDescription;
			vResult.MapByCategory = venueInfo.MapByCategory;
			vResult.MapBySubCategory = venueInfo.MapBySubCategory;
			vResult.MapRevCentres = venueInfo.MapRevCentres;
			vResult.PastelDepositGuid = venueInfo.PastelDepositGuid;
			vResult.AutoLogoutTime = venueInfo.AutoLogoutTime;
			vResult.PostPaymentsSummary = venueInfo.PostPaymentsSummary;
			vResult.SupplierPrefix = venueInfo.SupplierPrefix;
			vResult.SendGuestConfirmationSMS = venueInfo.SendGuestConfirmationSMS;
			vResult.SendVenueConfirmationSMS = venueInfo.SendVenueConfirmationSMS;
			vResult.SMSConfNumbers = venueInfo.SMSConfNumbers;
			vResult.PastelPurchasesTaxItemCode = venueInfo.PastelPurchasesTaxItemCode;
			vResult.PastelPurchasesTaxItemID = venueInfo.PastelPurchasesTaxItemID;
			vResult.PastelLongStayTaxItemCode = venueInfo.PastelLongStayTaxItemCode;
			vResult.PastelLongStayTaxItemID = venueInfo.PastelLongStayTaxItemID;
			vResult.PastelExpensesTaxItemCode = venueInfo.PastelExpensesTaxItemCode;
			vResult.PastelExpensesTaxItemID = venueInfo.PastelExpensesTaxItemID;
			vResult.EnforceIDNo = venueInfo.EnforceIDNo;
			vResult.EnforcePassportNo = venueInfo.EnforcePassportNo;
			vResult.EnforceMFA = venueInfo.EnforceMFA;
			vResult.EGuestEmailSubject = venueInfo.EGuestEmailSubject;
			vResult.PastelCreateItemCode = venueInfo.PastelCreateItemCode;
			vResult.PastelCreateItemDescription = venueInfo.PastelCreateItemDescription;
			vResult.ProcessVirtualCards = venueInfo.ProcessVirtualCards;
			vResult.ProcessCreditCards = venueInfo.ProcessCreditCards;
			vResult.TimeZoneID = venueInfo.TimeZoneID;
			vResult.DocumentViewerEditor = venueInfo.DocumentViewerEditor;
			vResult.ThemeCSS = venueInfo.ThemeCSS;
			vResult.ThemeMetadata = venueInfo.ThemeMetadata;
			vResult.ThemeBackgroundImageID = venueInfo.ThemeBackgroundImageID;
			vResult.LogoImageID = venueInfo.LogoImageID;
			vResult.CreateNoteOnGuestPreCheckIn = venueInfo.CreateNoteOnGuestPreCheckIn;
			vResult.CreateNoteOnEGuestFormComplete = venueInfo.CreateNoteOnEGuestFormComplete;
			vResult.CreateNoteOnManualPayment = venueInfo.CreateNoteOnManualPayment;
			vResult.PreCheckInIntroductionText = venueInfo.PreCheckInIntroductionText;
			vResult.EGuestIntroductionText = venueInfo.EGuestIntroductionText;
			vResult.ProfilesHeaderText = venueInfo.ProfilesHeaderText;
			vResult.PreOrderProductsHeaderText = venueInfo.PreOrderProductsHeaderText;
			vResult.ViewBrochureText = venueInfo.ViewBrochureText;
			vResult.ShowReviewSidebar = venueInfo.ShowReviewSidebar;
			vResult.ShowVenueContactLocation = venueInfo.ShowVenueContactLocation;
			vResult.GroupPreCheckInEmailAndSmsBody = venueInfo.GroupPreCheckInEmailAndSmsBody;
			vResult.GroupPreCheckInHTMLDocID = venueInfo.GroupPreCheckInHTMLDocID;
			vResult.GroupPreCheckInEmailSubject = venueInfo.GroupPreCheckInEmailSubject;
			vResult.EnforceCurrencyRestriction = venueInfo.EnforceCurrencyRestriction;

			return vResult;
		}

		/// <summary>
		/// Copies the deposit-related settings of SdlCache.ActiveVenue into a VenueDepositDetails.
		/// An ID below 1, such as 0 or -5, returns the type's default value at once, and the cache
		/// is not touched. Otherwise the ID is used only in the error message.
		/// </summary>
		public static VenueDepositDetails GetVenueDepositDetails(int pVenueID)
		{
			VenueDepositDetails vResult = default;
			if(pVenueID < 1)
			{
				return vResult;
			}

			try
			{
				SdlVenueInfoModel venueInfo = SdlCache.ActiveVenue;

				vResult = new VenueDepositDetails();

				vResult.DepositPercentage = venueInfo.DepositPercentage;
				vResult.DepositDue = venueInfo.DepositDue;
				vResult.ForceDeposit = venueInfo.ForceDeposit;
				vResult.ForceDepositPayment = venueInfo.ForceDepositPayment;
				vResult.ConfDepositPercentage = venueInfo.ConfDepositPercentage;
				vResult.DepositDateType = venueInfo.DepositDateType;
				vResult.DepositAccType = venueInfo.DepositAccType;
				vResult.DepositLessComm = venueInfo.DepositLessComm;
				vResult.DepositMessage = venueInfo.DepositMessage;
				vResult.DepositHeader = venueInfo.DepositHeader;
				vResult.DepositBanking = venueInfo.DepositBanking;
				vResult.DepositCancel = venueInfo.DepositCancel;
				vResult.DepositAccomOnly = venueInfo.DepositAccomOnly;
				vResult.ConfDepositAccomConfOnly = venueInfo.ConfDepositAccomConfOnly;
				vResult.ConfDepositDue = venueInfo.ConfDepositDue;
				vResult.DepositPackage = venueInfo.DepositPackage;
				// The deposit code and description are read from the model's PastelGL... fields.
				vResult.PastelDepositCode = venueInfo.PastelGLDepositCode;
				vResult.PastelDepositDescription = venueInfo.PastelGLDepositDescription;
				vResult.SecurityDeposit = venueInfo.SecurityDeposit;
				vResult.SecurityDepositAmount = venueInfo.SecurityDepositAmount;
				vResult.DepositFormat = venueInfo.DepositFormat;
				vResult.WordDepositTemplate = venueInfo.WordDepositTemplate;
				vResult.SecurityDepositCollectMethod = venueInfo.SecurityDepositCollectMethod;
				vResult.SecurityDepositCollectWhen = venueInfo.SecurityDepositCollectWhen;
				vResult.SecurityDepositCollectNumDays = venueInfo.SecurityDepositCollectNumDays;
				vResult.SecurityDepositReturnMethod = venueInfo.SecurityDepositReturnMethod;
				vResult.SecurityDepositReturnWhen = venueInfo.SecurityDepositReturnWhen;
			}
			catch(Exception ex)
			{
				// Logs under the cached venue's ID, then rethrows with pVenueID in the message and
				// the original exception as the inner one.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseException, "", ex);
				throw new Exception("Could not load deposit details for VenueID=" + pVenueID, ex);
			}
			return vResult;
		}


		/// <summary>
		/// Saves or removes one venue image and returns the ID to keep. Four outcomes are possible.
		/// A change with base64 data loads the record for ImageID, overwrites it and returns the
		/// saved ID. A change without data deletes an existing image (ImageID &gt; 0) and returns
		/// -1. A change without data and with no existing image returns -1. When ImageChanged is
		/// false it returns -1 and touches nothing, so callers must not read -1 as a deletion.
		/// </summary>
		public static async Task<int> SaveWebVenueImages(VenueImageSaveStruct pSavedImage) {
			// Save Image While Updating	
			int imageID = -1;
			if (pSavedImage.ImageChanged)
			{
				if (!string.IsNullOrEmpty(pSavedImage.FileData))
				{
					SdlImageModel imageModel = await SdlImage.Load(pSavedImage.ImageID);
					// Convert.FromBase64String throws FormatException if FileData is not valid
					// base64, and then nothing is saved.
					imageModel.Image = Convert.FromBase64String(pSavedImage.FileData);
					// ImageID, WebGUID and the flags are set from the request after loading, so
					// the saved record carries the caller's values.
					imageModel.ImageID = pSavedImage.ImageID;
					imageModel.WebGUID = pSavedImage.WebGUIDno;
					imageModel.IsGalleryImage = pSavedImage.IsGalleryImage;
					imageModel.BDCTagID = pSavedImage.BDCTagID;
					imageModel.IsMain = pSavedImage.IsMain;

					imageID = (await SdlImage.Save(imageModel)).ImageID;
				}
				else
				{
					if (pSavedImage.ImageID > 0)
					{ 
						await SdlImage.Delete(pSavedImage.ImageID);
						imageID = -1;
					}
				}
			}
			return imageID;
		}

		/// <summary>
		/// Passes true as the third argument of doSave and returns the model it produces.
		/// </summary>
		public static async Task<SdlVenueInfoModel> Create(SdlVenueInfoModel pModel, int pVenueID)
		{
			return await doSave(pModel, pVenueID, true);
		}

		/// <summary>
		/// Returns false when the support code parsed by getVenueSupport is not zero, and puts a
		/// fixed notice in front of any message text. For example, VenueSupport "01 Account
		/// overdue" gives code 1, so the result is false and pMessage is the notice, a blank line,
		/// then "Account overdue".
		/// </summary>
		public static bool CheckSupportAgreement(SdlVenueInfoModel pModel, out string pMessage)
		{
			bool vResult = true;

			pMessage = "";
			string Message;

			if (!getVenueSupport(pModel, out Message))
			{
				if (Message.Length > 0)
					Message = "Functionality unavailable, Please contact the Lordalia support office for more details.\n\n" + Message;
				else
					Message = "Functionality unavailable, Please contact the Lordalia support office for more details.";

				vResult = false;
			}

			// Any message text is passed on even when support is fine: "00 Renewal due" returns
			// true with pMessage "Renewal due".
			if (Message.Length > 0)
			{ 
				pMessage = Message;
			}
			return vResult;
		}

		/// <summary>
		/// Refreshes pModel.VenueSupport by blocking on UpdateVenueSupport, then parses it. The
		/// layout is a two-digit code at positions 0–1, one separator character, and free text from
		/// position 3. An empty string counts as supported. Because Task.Wait is used, a failure in
		/// the refresh surfaces as an AggregateException.
		/// </summary>
		private static bool getVenueSupport(SdlVenueInfoModel pModel, out string message)
		{
			UpdateVenueSupport(pModel).Wait();

			message = "";
			// The trimmed value is written back into the model, so the caller's model is changed.
			pModel.VenueSupport = pModel.VenueSupport.Trim();
			if (pModel.VenueSupport.Length > 0)
			{
				if (pModel.VenueSupport.Length > 3)
				{
					message = pModel.VenueSupport.Substring(3, pModel.VenueSupport.Length - 3);
				}

				// Only code 0 means supported. Non-numeric leading characters make Convert.ToInt32
				// throw FormatException, and a one-character string makes Substring throw. Neither
				// case is caught here, unlike in IsVenueSuspended.
				return Convert.ToInt32(pModel.VenueSupport.Substring(0, 2)) == 0;
			}
			return true;
		}

		/// <summary>
		/// Uses the same refresh and layout as getVenueSupport, but returns true only for code 2,
		/// for example "02 Suspended". An empty string, or any other code, returns false with
		/// whatever text follows position 3 in message.
		/// </summary>
		public static bool IsVenueSuspended(SdlVenueInfoModel pModel, out string message)
		{
			UpdateVenueSupport(pModel).Wait();

			message = "";
			pModel.VenueSupport = pModel.VenueSupport.Trim();
			if (pModel.VenueSupport.Length > 0)
			{
				if (pModel.VenueSupport.Length > 3)
				{
					message = pModel.VenueSupport.Substring(3, pModel.VenueSupport.Length - 3);
				}

				// A code that cannot be parsed, whether too short or not numeric, is swallowed and
				// treated as not suspended.
				try
				{
					int supportNo = Convert.ToInt32(pModel.VenueSupport.Substring(0, 2));
					return supportNo == 2;
				}
				catch
				{

				}
			}
			return false;
		}

		/// <summary>
		/// Stores only the date part of pForexDate for pModel's venue. A value at 14:30 is saved as
		/// midnight of the same day. Nothing happens when no venue is cached, and on success the
		/// cached venue is replaced by pModel.
		/// </summary>
		public static async Task SetForexDate(SdlVenueInfoModel pModel, DateTime pForexDate)
		{
			if (SdlCache.ActiveVenue != null)
			{
				try
				{
					using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
					{
						// The venue ID is put into the SQL text directly, while the date goes in
						// as a typed DateTime parameter.
						string sql = "UPDATE SdVenues SET ForexDate=@ForexDate WHERE VenueID=" + pModel.VenueID;
						DB.CreateCommand(sql, null);
						DB.AddParameter("@ForexDate", DbType.DateTime, pForexDate.Date, ParameterDirection.Input);
						await DB.ExecuteNonQuery();

						// The cache is swapped inside the using block, so it only happens after
						// ExecuteNonQuery returns without throwing.
						SdlCache.ActiveVenue = pModel;
					}
				}
				catch (Exception ex)
				{
					CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseException, "", ex);
					throw new Exception("Could not change the Forex Date", ex);
				}
			}
		}

		/// <summary>
		/// Writes every online-portal setting in pData to the active venue's row in one UPDATE.
		/// Values are rendered into the SQL text by the DBUtils and DatabaseHandler helpers. The
		/// row is chosen by SdlCache.ActiveVenue.VenueID, not by anything in pData, and
		/// KenticoOptionsJson is set to NULL on every save.
		/// </summary>
		public static async Task<bool> SetOnlinePortalSettings(OnlinePortalGeneralSettigns pData)
		{
            try
            {
				string sql =
					   "UPDATE SdVenues SET " +
					   "  EnforceReservationText1=" + DBUtils.SQLString(pData.Enforce1Description, false) +
					   ", EnforceReservationText2=" + DBUtils.SQLString(pData.Enforce2Description, false) +
					   ", EnforceReservationText3=" + DBUtils.SQLString(pData.Enforce3Description, false) +
					   ", EnforceReservationText4=" + DBUtils.SQLString(pData.Enforce4Description, false) +
					   ", EnforceReason=" + DBUtils.SQLIntNullStr(pData.EnforceReason) +
					   ", EnforceIDNo=" + DatabaseHandler.SQLBoolean(pData.EnforceIDNo) +
					   ", EnforcePassportNo=" + DatabaseHandler.SQLBoolean(pData.EnforcePassportNo) +
					   ", EnforceMFA=" + DatabaseHandler.SQLBoolean(pData.EnforceMFA) +
					   ", BirthdayEmailSubject = " + DBUtils.SQLString(pData.BirthdayEmailSubject, false) +
					   ", BirthdayMessage = " + DBUtils.SQLString(pData.BirthdayMessage, false) +
					   ", AnniversaryEmailSubject = " + DBUtils.SQLString(pData.AnniversaryEmailSubject, false) +
					   ", AnniversaryMessage = " + DBUtils.SQLString(pData.AnniversaryMessage, false) +

					   ", EnforcePhotoMessage=" + DBUtils.SQLString(pData.EnforcePhotoMessage, false) +
					   ", EnforceImageMessage=" + DBUtils.SQLString(pData.EnforceImageMessage, false) +
					   ", CheckInEmailSubject=" + DBUtils.SQLString(pData.CheckInEmailSubject, false) +
					   ", CheckInEmailSMSBody=" + DBUtils.SQLString(pData.CheckInEmailSMSBody, false) +
					   ", PreCheckInMessage=" + DBUtils.SQLString(pData.PreCheckInMessage, false) +
					   ", PhotoButtonText=" + DBUtils.SQLString(pData.PhotoButtonText, false) +
					   ", AttachPhotoButtonText=" + DBUtils.SQLString(pData.AttachPhotoButtonText, false) +
					   ", GroupPreCheckInEmailAndSmsBody=" + DBUtils.SQLString(pData.GroupPreCheckInEmailAndSmsBody, false) +
					   ", GroupPreCheckInEmailSubject=" + DBUtils.SQLString(pData.GroupPreCheckInEmailSubject, false) +
					   ", GroupPreCheckInHTMLDocID=" + DBUtils.SQLIntStr(pData.GroupPreCheckInHTMLDocID) +
					   ", WebSite =" + DBUtils.SQLString(pData.WebSite, false) +
					   ", EnforceBussinessSource=" + DatabaseHandler.SQLBoolean(pData.EnforceBussinessSource) +
					   ", AutomatedEmailMessage =" + DBUtils.SQLString(pData.AutomatedEmailMessage, false) +
					   ", EGuestMessage =" + DBUtils.SQLString(pData.EGuestMessage, false) +
					   ", EGuestEmailSubject=" + DBUtils.SQLString(pData.EGuestEmailSubject, false) +
					   ", PreCheckInHTMLDocID=" + DBUtils.SQLIntStr(pData.PreCheckInHTMLDocID) +
					   ", EnforceCurrencyRestriction=" + DatabaseHandler.SQLBoolean(pData.EnforceCurrencyRestriction) +
					   ", EnforceMobileNumber=" + DatabaseHandler.SQLBoolean(pData.EnforceMobileNumber) +
					   ", PreCheckInEmailOption=" + DatabaseHandler.SQLBoolean(pData.PreCheckInIsEmail) +
					   ", PreCheckInSmsOption=" + DatabaseHandler.SQLBoolean(pData.PreCheckInIsSms) +
					   ", EnforceGuestInformationOption=" + DatabaseHandler.SQLBoolean(pData.EnforceGuestInformation) +
					   ", PreCheckInDefaultCountryID=" + DBUtils.SQLIntNullStr(pData.PreCheckInCountryIsoCode2) +
					   ", ShowProfilesDepartmentField = " + DatabaseHandler.SQLBoolean(pData.ShowProfilesDepartmentField) +
					   ", PreCheckInFormDefaultCompletedCarbonCopyEmails=" + DBUtils.SQLString(pData.PreCheckInFormCompletedCc, false) +
					   ", EGuestFormDefaultCompletedCarbonCopyEmails=" + DBUtils.SQLString(pData.EGuestFormCompletedCc, false) +
					   ", GroupPreCheckInDefaultCompletedCarbonCopyEmails=" + DBUtils.SQLString(pData.GroupPreCheckInFormCompletedCc, false) +
					   ", UseKentico=" + DatabaseHandler.SQLBoolean(pData.UseKentico) +
					   ", KenticoOptionsJson=" + DBUtils.SQLNull() +
					   ", PhotoRequired=" + DatabaseHandler.SQLBoolean(pData.PhotoRequired) +

					   " WHERE VenueID = " + SdlCache.ActiveVenue.VenueID;

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(sql, null);

					// Counts as success only if at least one row changed. If no row matches the
					// cached venue ID, the method returns false and the cache is not patched.
					bool isSuccess = (await DB.ExecuteNonQuery() > 0);

					if (isSuccess)
					{
						// Patches the cached venue field by field from pData instead of replacing
						// it, so cached fields outside these settings keep their values.
						SdlCache.ActiveVenue.UpdateValues(pData);

						// no transaction: ExecuteNonQuery has committed the update (IDatabase has no Commit)
						// await DB.Commit();
					}

					return isSuccess;
				}
			}
			catch (LordaliaMappingException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// The cache can be null here, because building the WHERE clause dereferences
				// SdlCache.ActiveVenue, so the log falls back to -1 in that case.
				int venueID;
				if (SdlCache.ActiveVenue != null)
				{
					venueID = SdlCache.ActiveVenue.VenueID;
				}
				else
				{
					venueID = -1;
				}

				CustomLogger.CreateLog(venueID, LordaliaLogType.DatabaseException, "", ex);
				throw new Exception("Could not change the online portal settings", ex);
			}
		}

		/// <summary>
		/// Returns the stored forex date of the active venue with its time removed. It falls back
		/// to today's date when no venue is cached, no row is found or the column is NULL. A caller
		/// may pass its own DB and transaction so the read joins that work; only a handler created
		/// here is disposed.
		/// </summary>
		public static async Task<DateTime> GetForexDate(IDatabase DB = null, DbTransaction pDBTran = null)
		{
			DateTime vForexDate = Methods.GetCurrentDate().Date;

			if (SdlCache.ActiveVenue != null)
			{
				// Records whether this method owns the handler, so the finally block never
				// disposes a connection that belongs to the caller.
				bool doDispose = (DB == null);

				try
				{
					if (doDispose)
					{
						DB = DatabaseHandler.GetDatabaseHandler("");
					}

					string sql = "SELECT ForexDate FROM SdVenues WITH (NOLOCK) WHERE VenueID=" + SdlCache.ActiveVenue.VenueID;

					DB.CreateCommand(sql, pDBTran);
					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{ 
						if (await SQLdta.ReadAsync())
						{
							var isNull = await SQLdta.IsDBNullAsync(0);
							// Keeps the fallback date when the column is NULL, because GetDateTime
							// would throw on a NULL value.
							vForexDate = isNull ? vForexDate : SQLdta.GetDateTime(0);
						}
					}
				}
				catch (Exception ex)
				{
					CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseException, "", ex);
					throw new Exception("Could not load the Forex Date", ex);
				}
				finally
				{
					if (doDispose)
					{
						DB?.Dispose();
					}
				}
			}
			return vForexDate.Date;
		}

		/// <summary>
		/// Flips the SHDVerified bit with the SQL bitwise NOT, so 0 becomes 1 and 1 becomes 0, and
		/// records pVerifiedBy. Calling it twice therefore restores the earlier state. It returns
		/// true whenever the statement runs, whether or not a row matched, and throws a wrapped
		/// exception otherwise.
		/// </summary>
		public static async Task<bool> SHDVerify(int pVenueID, string pVerifiedBy)
		{

			try
			{

				string sql = "UPDATE SdVenues SET SHDVerified = ~SHDVerified, SHDVerifiedBy = " + DBUtils.SQLString(pVerifiedBy, false) + " WHERE VenueID=" + pVenueID;
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(sql, null);
					await DB.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseException, "", ex);
				throw new Exception("Could not set client as verified", ex);
			}
			return true;
		}

		/// <summary>
		/// Outside a hosted setup every venue counts as verified and no query runs. Otherwise it
		/// reads the flag, and a missing row gives false.
		/// </summary>
		public static async Task<bool> IsSHDVerified(int pVenueID)
		{
			if (!Methods.IsHosted())
			{
				return true;
			}

			try
			{
				string sql = "SELECT SHDVerified FROM SdVenues WITH (NOLOCK) WHERE VenueID=" + pVenueID;

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{ 
					DB.CreateCommand(sql, null);
					using (DbDataReader SQLdta = await DB.ExecuteReader(true)) {
						if (await SQLdta.ReadAsync())
						{
							return await DB.SQLGetBoolean(SQLdta, 0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseException, "", ex);
				throw new Exception("Could not load verified status", ex);
			}
			return false;
		}

		/// <summary>
		/// Writes pModel.DefaultRateNameID to the RateNameID column through SQLSetIdStr, then
		/// replaces the cached venue with pModel. Unlike SetDefaultReservationRate, the value is
		/// not checked first.
		/// </summary>
		public static async Task SetDefaultRate(SdlVenueInfoModel pModel)
		{
			try
			{
				string sql = "UPDATE SdVenues SET RateNameID=" + DBUtils.SQLSetIdStr(pModel.DefaultRateNameID) + " WHERE VenueID=" + pModel.VenueID;
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(sql, null);
					await DB.ExecuteNonQuery();
				}

				SdlCache.ActiveVenue = pModel;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseException, "", ex);
				throw new Exception("Could not change the default rate", ex);
			}
		}

		/// <summary>
		/// Runs doDefaultReservationRateChecks first and returns its response unchanged on
		/// rejection, with nothing written. Otherwise it sets the conference or accommodation
		/// default on pModel and writes it to Conference_RateNameID or Reservation_RateNameID.
		/// Result is true when a row changed, and the response's ID is the rate name ID.
		/// </summary>
		public static async Task<ResponseStruct> SetDefaultReservationRate(SdlVenueInfoModel pModel, int pRateNameID, bool pIsConference)
		{
			bool updated = false;

			ResponseStruct vResponse = await doDefaultReservationRateChecks(pRateNameID, pIsConference);

			if (!vResponse.Result)
			{
				return vResponse;
			}

			try
			{
				// pModel is changed before the UPDATE runs, so if the statement throws, the
				// caller's model already holds the new ID while the cache keeps the old one.
				if (pIsConference)
				{
					pModel.DefaultConferenceRateNameID = pRateNameID;
				}
				else
				{
					pModel.DefaultReservationRateNameID = pRateNameID;
				}


				string sql = "UPDATE SdVenues SET";
				if (pIsConference)
				{
					sql += " Conference_RateNameID=" + DBUtils.SQLSetIdStr(pModel.DefaultConferenceRateNameID);
				}
				else
				{
					sql += " Reservation_RateNameID=" + DBUtils.SQLSetIdStr(pModel.DefaultReservationRateNameID);
				}
				sql += " WHERE VenueID=" + pModel.VenueID;

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{ 
					DB.CreateCommand(sql, null);

					updated = (await DB.ExecuteNonQuery() > 0);
				}


				// The cache takes pModel once the statement has run without throwing.
				SdlCache.ActiveVenue = pModel;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseException, "", ex);
				throw new Exception("Could not change the " + (pIsConference ? "Conference" : "Accommodation") + " default rate", ex);
			}

			return new ResponseStruct { ID = pRateNameID, Result = updated, CaptionText = string.Empty, MessageText = string.Empty };
		}

		/// <summary>
		/// Validates a candidate default rate in order and stops at the first failure, returning
		/// Result false with a caption and message for the user. The checks are: an active venue
		/// exists; a conference rate differs from the reservation default; a matching month rate is
		/// active; this month's rate values exist; product types are cached; the first relevant
		/// product type has a rate value.
		/// </summary>
		public static async Task<ResponseStruct> doDefaultReservationRateChecks(int pRateNameID, bool pIsConference)
		{
			bool save = true;
			ResponseStruct vResponse = new ResponseStruct { ID = pRateNameID, Result = true, CaptionText = string.Empty, MessageText = string.Empty };

			// Without a cached venue the rejection has empty caption and message texts.
			if (SdlCache.ActiveVenue == null)
			{
				vResponse.Result = false;
				vResponse.CaptionText = "";
				vResponse.MessageText = "";
				return vResponse;
			}

			// Only the conference direction is compared: the check rejects a conference default
			// equal to the current reservation default, but not the reverse case.
			if (pIsConference && SdlCache.ActiveVenue.DefaultReservationRateNameID == pRateNameID)
			{
				vResponse.Result = false;
				vResponse.CaptionText = "Package";
				vResponse.MessageText = "\"Conference Default Rate\" cannot be the same as \"Reservation Default Rate\" !";
				return vResponse;
			}

			// Looks for a month rate with this ID among the cached rate names. If it exists but is
			// inactive, the rate is rejected. If it is active, or no month rate with this ID
			// exists, checking goes on.
			if (SdlCache.RateNames != null)
			{
				foreach (SdhRateNameModel j in SdlCache.RateNames)
				{
					if (j.IsMonthRate && j.RateNameID == pRateNameID)
					{
						if (j.IsActive)
						{
							break;
						}
						else
						{
							vResponse.Result = false;
							vResponse.CaptionText = "Rate";
							vResponse.MessageText = "Please activate the rate first.";
							return vResponse;
						}
					}
				}
			}

			// Loads the rate values for the current month and year only, so a rate that has values
			// only in other months fails the next check.
			SdhMonthRatesModel vRates = await SdhMonthRates.Load(pRateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);

			#region Validate rates

			if (vRates.mRateVals == null || vRates.mRateVals.Count <= 0)
			{
				vResponse.Result = false;
				vResponse.CaptionText = "Default Rate";
				vResponse.MessageText = "Please select a valid rate from the rate table." + "\n\n" + "Please correct and re-select.";
				return vResponse;
			}

            if (SdlCache.ProductTypes == null || SdlCache.ProductTypes.Count <= 0)
            {
				vResponse.Result = false;
				vResponse.CaptionText = "Default Rate";
				vResponse.MessageText = "Please select a valid rate from the rate table." + "\n\n" + "Please correct and re-select.";
				return vResponse;
            }

			// Looks only at active product types of the requested kind, conference or
			// accommodation. Both outcomes break out of the loop, so only the first such type
			// decides. Example: types A then B, with rates covering only B, rejects because A is
			// missing; rates covering only A pass, and B is never checked. With no qualifying
			// types, save stays true and the rate passes.
			foreach (SdhProductTypeModel j in SdlCache.ProductTypes)
			{
				if (j.IsActive && (pIsConference ? j.IsConference : j.IsAccommodation))
				{
					bool found = false;
					for (int J = 0; J < vRates.mRateVals.Count; J++)
					{
						if (vRates.mRateVals[J].mProductTypeID == j.ProductTypeID)
						{
							found = true;
							save = true;
							break;
						}
					}

					if (!found)
					{
						save = false;
						break;
					}
					if (save)
					{
						break;
					}
				}
			}

			#endregion

			// save is false only when the first qualifying product type had no rate value.
			if (!save)
			{
				vResponse.Result = false;
				vResponse.CaptionText = "Default Rate";
				vResponse.MessageText = "Please select a valid rate from the rate table." + "\n\n" + "Please correct and re-select.";
				return vResponse;
			}

			return vResponse;
		}

		/// <summary>
		/// Writes the CRSSync flag for pVenueID to the SdlInterfaces table, then reloads the whole
		/// SdlCache.Interfaces so that CRSActive and the other interface-driven values pick up the
		/// change.
		/// </summary>
		public static async Task UpdateCRSActive(int pVenueID, bool pIsActive)
		{
			try
			{
				string sql = "UPDATE SdlInterfaces SET CRSSync=" + DatabaseHandler.SQLBoolean(pIsActive) + " WHERE VenueID=" + pVenueID;
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(sql, null);
					await DB.ExecuteNonQuery();
				}
				SdlCache.Interfaces = await SdlInterfaces.Load();
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseException, "", ex);
				throw new Exception("Could not change the CRS setting", ex);
			}
		}

	}
}
