/*
 * Builds one venue's settings object from a single wide SELECT on SdVenues. Each column is read by
 * its position in the SELECT list, and many columns fall back to fixed defaults when they are
 * NULL. An ID below 1 returns a blank model without touching the database. Otherwise one DB
 * handler serves, in order, the main row, the invoice setup load and, when the contact database is
 * shared, a second query that can replace the contact labels. After the row it may also fill
 * IDPrefix from a config file on disk, and it writes the venue time zone into a static field. A
 * failure in the main block is logged and rethrown wrapped with the venue ID, while a failure of
 * the shared-contact query is only logged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json;


namespace BelraBex
{
    public partial class SdlVenueInfo
    {
        #region Load
        
        /// <summary>Asynchronously loads the specified venue details</summary>
        /// <param name="pVenueID">Venue identifier</param>
        /// <returns>Venue information object</returns>
        public static async Task<SdlVenueInfoModel> Load(int pVenueID)
        {
            // Setup venue info object
            SdlVenueInfoModel vVenueInfo = new SdlVenueInfoModel();

            // Sanity checks
            if ( pVenueID < 1 ) return vVenueInfo;

            // Set venue ID
            vVenueInfo.VenueID = pVenueID;

            // Setup command
            string SQLcmd = "SELECT AccountID,Name,TimeArrive,TimeDepart,DepositPercentage,DepositDays,RoundAccAmnts,ExpiryValue,MayRun," +
                "CurrencySymbol,NumberOfRooms,NumberOfSites,NumberOfWorkstations,SupportType,Version,IsRental,AmountAcquired,SupportRemarks," +
                "AllocationDays,ForceDeposit,ForceDepositPayment,TomsaPercentage,TomsaDisplay,YearEnd,ExportPath,Child1Text,Child2Text," +
                "Child3Text,UserLabel,LinesToSkip,PrintStdHeader,AutomateTransactions,RateIncludeTomsa,Logo_ImageID,Brochure_ImageID,Map_ImageID," +
                "Watermark_ImageID,PromptReason,SdVenues.RateNameID,WebService,WebPortNo,WebCheckIPDelay,WebPingHostDelay,WebCGUIDno,WebVGUIDno," +
                "WebDescription,CommAutomate,CommOnInvoice,CommOnAccomOnly,PromptCashup,ProtectReports,UserField1Label,UserField2Label,UserField3Label," +
                "InvoiceSummarisePackages,InvoiceExclLevyFromPackage,InvoiceShowRateNameAcc,TimeDayEnd,ShowUserTasks,IsLite,ResetReserColor,ConfDepositPercentage," +
                "ConfPaymentPercentage,ConfPaymentDays,BOSinRES,Latitude,Longitude,InvoiceShowRateNameNonAcc,IsTrail,BOSinCMS,SuppOpt1,ReserSkin,SrvPortNo,Int_UserID," +
                "TentativeText,ResResponsibleText,ForceRateAsk,ActiveOutsInPOS,PrintNotePad,UseDebtors,WlistAsQuotes,DepositDateType,DepositAccType," +
                "DepositLessComm,CancelResWithPayments,AllowTransEditAny,AllowTransReverseAny,AllowInvoiceCancel,UseProductTypeRate,InvoiceSummariseAcc," +
                "VenueSupport,PastelCatagory,ContactText1,ContactText2,UseOLDDocs,UseHTMLInvoices,CancellationPolicy,InvoiceMessage,ProFormaMessage,DepositMessage," +
                "WaitlistMessage,QuotationMessage,InvoiceHeader,ProFormaHeader,DepositHeader,WaitlistHeader,QuotationHeader,InvoiceBanking,ProFormaBanking,DepositBanking," +
                "WaitlistBanking,QuotationBanking,InvoiceCancel,ProFormaCancel,DepositCancel,WaitlistCancel,QuotationCancel,CheckOutWithoutInvoice,AllowSMSWebservice," +
                "InvoiceSummariseNonAcc,InvoiceDisplayAcc,WordTemplate,CRSTimerSpeed,CRSActive,SdVenues.Reservation_RateNameID,PastelDebtorControlAccount," +
                "PastelGuestControlAccount,EnforceContactText1,EnforceContactText2,EnforceBussinessSource,EnforceCarReg1,EnforceEmail,EnforceFax,EnforceFname,EnforceLname," +
                "EnforceMobile,EnforceNationality,EnforceReason,EnforceReservationText1,EnforceReservationText2,EnforceReservationText3,EnforceReservationText4,EnforceType," +
                "EnforceVoucherNumber,EnforceTelNo,InvoiceDisplayNonAcc,InvoiceDescAcc,InvoiceDescNonAcc,CRSAddress,MaxGuests,Location,VenueType,SinglesFrom,DormsFrom,SharingFrom," +
                "ChildPolicy,StarGrading,WebDescriptionShort,Attractions,EventsActivities,FacilitiesProvided,LanguagesSpoken,Directions,WebCancellationPolicy,DistFromAirport,AirportName," +
                "ExtWebsites,Main_ImageID,Small_ImageID,Rooms_ImageID,Facilities_ImageID,WebsiteBackgroundColorR,WebsiteBackgroundColorG,WebsiteBackgroundColorB,WebsiteVenueNameColorR," +
                "WebsiteVenueNameColorG,WebsiteVenueNameColorB,WebsitePanelColorR,WebsitePanelColorG,WebsitePanelColorB,WebsitePanelFontColorR,WebsitePanelFontColorG,WebsitePanelFontColorB," +
                "WebsiteGridHeaderColorR,WebsiteGridHeaderColorG,WebsiteGridHeaderColorB,WebsiteGridHeaderFontColorR,WebsiteGridHeaderFontColorG,WebsiteGridHeaderFontColorB,CRSFullControl," +
                "PrimaryTaxCode,LongStayTaxCode,GDCCharacter,InvoiceDisplayPayExp,InvoiceSummarisePayExp,RecordInternetPayments,AllowCheckOutWithoutPayments,CMSTimeArrive,CMSTimeDepart," +
                "InvoiceDetailedConfAccDesc,CMSStartMonday,InvoiceFormat,ForceTaxSelection,ShowSubTotals,ShowCustomHeader,KeyCardHostName,KeyCardPortNumber,KeyCardUserGroup,KeyCardUserType," +
                "KeyCardLicenseCode,KeyCardApplicationName,AutomateTransactionsAtDayEnd,GenerateAllDays,DepositAccomOnly,ConfDepositAccomConfOnly,ActivateSurveyInterface,AllowCRSHistory," +
                "InvoiceSummarisePackagesByDay,GenAccommFromRates,ActivateMajesticInterface,ContactDatabaseServer,ContactDatabaseName,AddressWorkAddress,AddressWorkCity,AddressWorkProv,AddressWorkCode," +
                "AddressWorkCntryID,AddressPostalAddress,AddressPostalCity,AddressPostalProv,AddressPostalCode,AddressPostalCntryID,CompanyRegNo,VATRegNo,TelBusiness,TelAfterHours,TelFax,EmailManager," +
                "WebSite,CCardTypeID,CCardNumber,CCardHolderName,CCardCVVCode,CCardExpMonth,CCardExpYear,BankAccountTypeID,BankName,BankBranchName,BankBranchCode,BankAccountHolder,BankAccountNumber," +
                "BankSwiftCode,BlockPos,AccountNumber,ConfDepositDays,CompanyName,MerchantNumber,Font,EnforceOnlineModeOfTravel,EnforceOnlineBusinessSource,DefaultCountryID,DefaultTitleID,ProtectInvoices," +
                "ForceCashupsBeforeDayEnd,DayEndPaymentsByCaptureDate,ShowSummary,LevyHeading,SurveyEmailAddress,SurveyActive,SurveyManualControl,EnforceOnCheckIn,DrawStockFromMainStorage,BackupSetting,LastBackupDate," +
                "EnforceProvinceState,InvSummarisePackagesByReservation,InvoiceSummarisePOSTrans,BirthdayMessage,BirthdayEmailSubject,AnniversaryMessage,AnniversaryEmailSubject,SmallRemarks,ConvertCustomDocsPDF,EstID,eGuestSurvUID," +
                "eGuestSurvPDW,ManageByInvoiceControl,NonAccommodationTaxCode,ZeroRatedTaxCode,StandardAccommodationTaxCode,BadDebtTaxCode,AccountingSystemType,Pastel_Live,PastelGLSupplierCode,PastelGLSupplierDescription,PastelSupplierItemID," +
                "PastelSupplierTaxID,PastelCashSaleID,PastelCompanyID,PastelCreateItemID,PastelCustomerCatCash,PastelCustomerCatGuest,PastelCustomerCatCompany,AutomatedEmailMessage,PastelExludeSuppliersGRVs,RevinateUsername,RevinatePassword," +
                "EverlyticAPIKey,EverlyticUserName,PostSummary,PayNowID,PastelGuestControlID,DisallowUpgrade,SageUserName,SagePassword,PastelAccommodationTaxItemID,PastelZeroTaxItemID," +
                "PastelExcludePayments,PermitInHouseCheckedOutOnly,KeyCardProvider,IndemnityText,CMSAutomateAccomChg,RequestBackup,ActivateForeignCurrency,AlternativeCurrencyName,FixCommission,GOAText,GOSMsgCellNo,eGuestText,InvoicePackage," +
                "ProFormaPackage,DepositPackage,WaitlistPackage,QuotationPackage,IgnoreDatesOnCheckInAppSearch,PastelGLDepositCode,PastelGLDepositDescription,ReplicateOptionsMaster,ReplicateOptionsSlave1," +
                "ReplicateOptionsSlave2,CancellationPolicyConference,AdminFirstName,AdminLastName,WebCancellationPolicy2,PetsPolicy,ChildPolicy2,GuestIdentification,InformArrivalTime,Renovation,PayBeforeStay," +
                "SecurityDeposit,SecurityDepositAmount,AirportCode,TransportPrice,JourneyTime,TransportArranged,TransportType,TattooRestriction,RenovationFrom,RenovationTo,HasRestaurant,BreakfastPrice,ReportServers,SdVenues.Conference_RateNameID,DefaultCMSCalenderView," +
                "EnforceOnlineMobileNo,EnforceOnlineTelNo,EnforceOnlineAddress ,EnforceOnlineNationality,ShowOnlineModeOfTravel,ShowOnlineBusinessSource,ShowOnlineMobileNo,ShowOnlineTelNo,ShowOnlineAddress ,ShowOnlineNationality,Scale_EAN_Code,ESDActive," +
                "ProformaFormat,QuotationFormat,WaitlistFormat,DepositFormat,WordInvoiceTemplate,WordProformaTemplate,WordDepositTemplate,WordQuotationTemplate,WordWaitlistTemplate,CalendarDisplay,ServerNo,SingleGroupContact,PastelExpensesCode,PermitActiveOutDayEnd," +
                "ForceDayEndDays,PastelExpensesDescription,PastelCOSCode,PastelCOSDescription,RemotePOSHostedURL,POSRemoteResPostCasualSales,PersonalInfoAuthText,MarketingAuthText,InvoiceSummarisePackagesByPax,AutoCancelReservations,BreakfastEndTime,LunchEndTime,DinnerStartTime,DinnerEndTime,PostSummaryTotals,PastelDebtorControlGuid,PastelCashSaleGuid,PastelAccommodationTaxItemCode,PastelSupplierItemGuid," +
                "PastelCreateItemGuid,BookingComVenueName,SecurityDepositCollectMethod,SecurityDepositCollectWhen,SecurityDepositCollectNumDays,SecurityDepositReturnMethod,SecurityDepositReturnWhen,EnforceOnlineIDPassport,ShowOnlineIDPassport,PastelPayoutSuppAccountID,AllowDuplicateKeyCards,ShowRatePDF,PayGateCompanyID,PayGatePassword,CMSAutomateConfChg," +
                "ZapperMerchantID,ZapperIP,ZapperPort,ZapperToken,ZapperKey,ZapperCurrencyID,ZapperSiteID,AutoMoveTempBookings,AllocateSupervisorPaymentsToWaiter,BDCReviewUserID,ReviewTotalScore,ReviewCleanScore," +
                "ReviewLocationScore,ReviewComfortScore,ReviewValueScore,PreventNonZeroCutCard,EmployeeDoNotify,EmployeeNotifyID,AutoSendAccomConfirmation,AutoSendConfConfirmation,AutoInvoiceBanking,AutoInvoicePackage,AutoInvoiceCancel,BookingcomMessage," +
                "ConfirmGuestDocumentID,ConfirmCompanyDocumentID,ConfirmGroupGuestDocumentID,ConfirmGroupCompanyDocumentID,DoAutoSendDocs,OnlineReservationText,ManualReservationText,SaveCancelAsNoShow,ESDDeviceID,ESDHostName,ESDPort," +
                "ESDPosSerialNumber,ESDPosVendor,ESDStartDate,ESDTerminalID,CheckInEmailSubject,CheckInEmailSMSBody,CurrencyNumber,ForeignCurrencyID,PreOrderProductsOnCheckInApp,PreCheckInMessage" +
                ",EnforcePhotoMessage,EnforceImageMessage,PhotoButtonText,AttachPhotoButtonText,AccountingCompanyName,EmployeeGroupDoNotify,EmployeeNotifyGroupID,ShowAvailability,AllowPayLater,RemotePOSHostedVenueID,ManagePOSGratuities,ManageRESGratuities,GoogleMapsPin,InvoiceStandardSummary,InvoiceArrivalDepartDateCheck,InvoiceRoomOption,InvoicePerPerson,InvoicePerNight,EGuestMessage,NightsBridgeBBID," +
                "PreCheckInHTMLDocID,AutomatedNotifyEmail1,AutomatedNotifyEmail2,SetIntCatTaxed,CasualInvoiceBanking,CasualInvoicePackage,CasualInvoiceCancel," +
                "CasualProformaBanking,CasualProformaPackage,CasualProformaCancel,DebtorInvoiceBanking,DebtorInvoicePackage,DebtorInvoiceCancel,DebtorProformaBanking," +
                "DebtorProformaPackage,DebtorProformaCancel,GoogleHotelPropertyName,GoogleHotelActivated,GoogleHotelLinked,DisplayUnitsLeft,TelMobile,AutoInvPostedDebtorsFromPOS," +
                "PastelDeliveryCode,PastelDeliveryDescription,PastelDeliveryID,PastelDeliveryGuid,PastelSupDiscCode,PastelSupDiscDescription,PastelSupDiscID,PastelSupDiscGuid,PastelDepositID,PastelDepositGuid,AutoLogoutTime," +
                "PostPaymentsSummary,SupplierPrefix,PastelCatDeposit,PastelRCDepositID,PastelRCDepositCode,PastelRCDepositDescription,CompanyStatementBanking,CompanyStatementCancel," +
                "GuestStatementBanking,GuestStatementCancel,AccountingAnalysisTypeID,AccAnalysisTypeDescription,MapByCategory,MapBySubCategory,MapRevCentres,SendGuestConfirmationSMS,SendVenueConfirmationSMS," +
                "SMSConfNumbers,PastelPurchasesTaxItemCode,EnforceIDNo,EnforcePassportNo,InvoiceGuestName,GoogleTagID,PastelPurchasesTaxItemID,PastelLongStayTaxItemCode,PastelLongStayTaxItemID,PastelExpensesTaxItemCode,PastelExpensesTaxItemID," +
                "EnforceMFA,EGuestEmailSubject,PastelCreateItemCode,PastelCreateItemDescription,ProcessVirtualCards,ProcessCreditCards,TimeZoneID,ConfInvoiceBanking,ConfInvoicePackage,ConfInvoiceCancel," +
                "ConfProformaBanking,ConfProformaPackage,ConfProformaCancel,ConfWaitlistBanking,ConfWaitlistPackage,ConfWaitlistCancel,ConfQuotationBanking,ConfQuotationPackage,ConfQuotationCancel,ConfDebtorInvoiceBanking," +
                "ConfDebtorInvoicePackage,ConfDebtorInvoiceCancel,ConfDebtorProformaBanking,ConfDebtorProformaPackage,ConfDebtorProformaCancel,ConfCompanyStatementBanking,ConfCompanyStatementCancel,ConfGuestStatementBanking,ConfGuestStatementCancel," +
                "ConfDepositBanking,ConfDepositPackage,ConfDepositCancel,EnforceInHouseTablePosting,IsHybridDB,DocumentViewerEditor,ThemeCSS,ThemeMetadata,ThemeBackground_ImageID,CreateNoteOnGuestPreCheckIn,CreateNoteOnEGuestFormComplete,CreateNoteOnManualPayment," +
                "PreCheckInIntroductionText,EGuestIntroductionText,CreditNoteBanking,ConfCreditNoteBanking,CreditNotePackage,ConfCreditNotePackage,CreditNoteCancel,ConfCreditNoteCancel," +
                "ProfilesHeaderText,PreOrderProductsHeaderText,InvoicePrefix,OPAgentMayConfirmFolio,ViewBrochureText ,ShowReviewSidebar ,ShowVenueContactLocation ,GroupPreCheckInEmailAndSmsBody,GroupPreCheckInHTMLDocID,GroupPreCheckInEmailSubject,PostRefundsToRefundCtrl,PostPaymentReversals,EnforceCurrencyRestriction" +
                " FROM SdVenues WITH (NOLOCK) WHERE SdVenues.VenueID=";
            // Holds the text of the second, shared-contact query; it is assigned and run only
            // inside the ShareContactDatabase branch further down. The main query text above ends
            // in "VenueID=", so the integer ID is appended straight onto it when the command is
            // created. The returned row carries every column in the order listed, and that order
            // fixes the ordinal used by each read below.
            string SQLcmd1;

            // Execute command and assign returned data
            try
            {
                // Use database provider factory to determine database type - check session record first
                using ( var DB = DatabaseHandler.GetDatabaseHandler() )
                {
                    // Execute command
                    DB.CreateCommand( SQLcmd + vVenueInfo.VenueID, null );
                    // This using has no braces, so its scope is only the following if statement.
                    // The reader is disposed as soon as the row has been copied, before the
                    // invoice setup load and the shared-contact query reuse the same DB handler.
                    // Inserting a statement between the using and the if would change what the
                    // using covers. If ReadAsync returns false (no row for this ID), nothing is
                    // assigned and Saved is not set, but the invoice setup, IDPrefix and contact
                    // steps still run on a model holding only VenueID.
                    using(var SQLdta = await DB.ExecuteReader( true ))

                    // Assign data?
                    if(await SQLdta.ReadAsync())
                    {
                        // Assign accounting details
                        vVenueInfo.AccountID = await DB.SQLGetId( SQLdta, 0 ); //AccountID
                        // Every number passed to the reader from here on is the zero-based
                        // position of the column in the SELECT list. Inserting a column anywhere
                        // but the end therefore shifts every later read. The trailing name
                        // comments record which column each ordinal is meant to be. Name is
                        // assigned only when non-null, so a NULL leaves the model's own initial
                        // value instead of an empty string.
                        if(!await SQLdta.IsDBNullAsync(1)) {vVenueInfo.Name = SQLdta.GetString(1);}  //Name
                        // TimeArrive and TimeDepart are kept as raw strings, not parsed times.
                        // NULL becomes "", so code using them has to treat an empty string as not
                        // configured.
                        vVenueInfo.TimeArrive = !await SQLdta.IsDBNullAsync(2) ? SQLdta.GetString(2) : ""; //TimeArrive
                        vVenueInfo.TimeDepart = !await SQLdta.IsDBNullAsync(3) ? SQLdta.GetString(3) : ""; //TimeDepart
                        // GetFloat does no type conversion, so this column must come back as a
                        // single-precision value. NULL falls back to 50.0. Example: a venue row
                        // with NULL in both DepositPercentage and DepositDays ends up with 50.0
                        // and -30 for the two deposit settings.
                        vVenueInfo.DepositPercentage = !await SQLdta.IsDBNullAsync( 4 ) ? SQLdta.GetFloat( 4 ) : 50.0f; //DepositPercentage
                        // DepositDays is read with GetInt16, so the column must be a smallint, and
                        // it lands in the DepositDue property. The NULL default is a negative day
                        // count, -30.
                        vVenueInfo.DepositDue = !await SQLdta.IsDBNullAsync( 5 ) ? SQLdta.GetInt16( 5 ) : -30; //DepositDays
                        // GetBoolean is called here, and on many lines below, with no NULL check.
                        // A NULL in any such column makes the reader throw, and the outer catch
                        // then fails the whole load rather than leaving that one field at a
                        // default.
                        vVenueInfo.RoundAccAmnts = SQLdta.GetBoolean( 6 ); //RoundAccAmnts
                        if(!await SQLdta.IsDBNullAsync(7)) {vVenueInfo.ExpiryValue = SQLdta.GetString(7);}  //ExpiryValue
                        // Ordinals 8 and 9 (MayRun and CurrencySymbol) are skipped; the currency
                        // symbol is derived later from CurrencyNumber instead. On NULL,
                        // NumberOfRooms defaults to 1, while NumberOfSites and
                        // NumberOfWorkstations default to 0.
                        vVenueInfo.NumberOfRooms = !await SQLdta.IsDBNullAsync( 10 ) ? SQLdta.GetInt32( 10 ) : 1; //NumberOfRooms
                        vVenueInfo.NumberOfSites = !await SQLdta.IsDBNullAsync( 11 ) ? SQLdta.GetInt32( 11 ) : 0; //NumberOfSites
                        vVenueInfo.NumberOfWorkstations = !await SQLdta.IsDBNullAsync( 12 ) ? SQLdta.GetInt32( 12 ) : 0; //NumberOfWorkstations
                        vVenueInfo.SupportType = !await SQLdta.IsDBNullAsync( 13 ) ? SQLdta.GetString( 13 ) : string.Empty; //SupportType
                        vVenueInfo.Version = !await SQLdta.IsDBNullAsync( 14 ) ? SQLdta.GetString( 14 ) : string.Empty; //Version
                        // The short-circuit && turns NULL into false without ever calling
                        // GetBoolean. The same pattern recurs for most of the flag columns at the
                        // higher ordinals.
                        vVenueInfo.IsRental = !await SQLdta.IsDBNullAsync( 15 ) && SQLdta.GetBoolean( 15 ); //IsRental
                        vVenueInfo.AmountAcquired = !await SQLdta.IsDBNullAsync( 16 ) ? SQLdta.GetDecimal( 16 ) : 0.0M; //AmountAcquired
                        vVenueInfo.SupportRemarks = !await SQLdta.IsDBNullAsync( 17 ) ? SQLdta.GetString( 17 ) : string.Empty; //SupportRemarks
                        // GetByte requires a tinyint column. AllocationDays, YearEnd and
                        // LinesToSkip are all read this way with no NULL guard.
                        vVenueInfo.AllocationDays = SQLdta.GetByte( 18 ); //AllocationDays
                        vVenueInfo.ForceDeposit = SQLdta.GetBoolean( 19 ); //ForceDeposit
                        vVenueInfo.ForceDepositPayment = SQLdta.GetBoolean( 20 ); //ForceDepositPayment
                        // TomsaPercentage uses GetFloat without the NULL fallback that
                        // DepositPercentage has, so this column must be non-null and
                        // single-precision.
                        vVenueInfo.TomsaPercentage = SQLdta.GetFloat( 21 ); //TomsaPercentage
                        vVenueInfo.TomsaDisplay = SQLdta.GetBoolean( 22 ); //TomsaDisplay
                        vVenueInfo.YearEnd = SQLdta.GetByte( 23 ); //YearEnd
                        vVenueInfo.ExportPath = !await SQLdta.IsDBNullAsync( 24 ) ? SQLdta.GetString( 24 ) : string.Empty; //ExportPath
                        // The three child labels are trimmed, so any padding stored with the text
                        // is removed before use. A NULL here throws inside GetString before Trim
                        // is reached.
                        vVenueInfo.Child1Text = SQLdta.GetString( 25 ).Trim(); //Child1Text
                        vVenueInfo.Child2Text = SQLdta.GetString( 26 ).Trim(); //Child2Text
                        vVenueInfo.Child3Text = SQLdta.GetString( 27 ).Trim(); //Child3Text
                        // The UserLabel column feeds ReservationText1, and UserField1Label to
                        // UserField3Label (ordinals 51 to 53) feed ReservationText2 to
                        // ReservationText4. Each one falls back to its own property name as
                        // display text when the column is NULL.
                        vVenueInfo.ReservationText1 = !await SQLdta.IsDBNullAsync( 28 ) ? SQLdta.GetString( 28 ) : "ReservationText1"; //UserLabel
                        vVenueInfo.LinesToSkip = SQLdta.GetByte( 29 ); //LinesToSkip
                        vVenueInfo.PrintStdHeader = SQLdta.GetBoolean( 30 ); //PrintStdHeader
                        // Only the raw flag is stored here. The combined AutomateTrans mode is
                        // computed from this flag and AutomateTransactionsAtDayEnd once the whole
                        // row has been read.
                        vVenueInfo.AutomateTransactionsBool = SQLdta.GetBoolean( 31 ); //AutomateTransactions
                        vVenueInfo.RateIncludeTomsa = SQLdta.GetBoolean( 32 ); //RateIncludeTomsa
                        // Image IDs, ports and similar integer IDs go through DB.SQLGetId rather
                        // than GetInt32. Their NULL result is therefore whatever that helper
                        // returns, not a default chosen on this line.
                        vVenueInfo.LogoImageID = await DB.SQLGetId( SQLdta, 33 ); //Logo_ImageID
                        vVenueInfo.BrochureImageID = await DB.SQLGetId( SQLdta, 34 ); //Brochure_ImageID
                        vVenueInfo.MapImageID = await DB.SQLGetId( SQLdta, 35 ); //Map_ImageID
                        vVenueInfo.WatermarkImageID = await DB.SQLGetId( SQLdta, 36 ); //Watermark_ImageID
                        vVenueInfo.PromptReason = SQLdta.GetBoolean( 37 ); //PromptReason
                        // Ordinal 38 is SdVenues.RateNameID. The table prefix in the SELECT only
                        // qualifies the column name in SQL and does not change its position.
                        vVenueInfo.DefaultRateNameID = await DB.SQLGetId( SQLdta, 38 ); //RateNameID
                        vVenueInfo.WebService = await SQLdta.IsDBNullAsync( 39 ) ? "" : SQLdta.GetString( 39 ); //WebService
                        vVenueInfo.WebPortNo = await DB.SQLGetId( SQLdta, 40 ); //WebPortNo
                        vVenueInfo.WebCheckIPDelay = await DB.SQLGetId( SQLdta, 41 ); //WebCheckIPDelay
                        vVenueInfo.WebPingHostDelay = await DB.SQLGetId( SQLdta, 42 ); //WebPingHostDelay
                        // Both web GUIDs become Guid.Empty on NULL, so an unset value is tested
                        // with a comparison against Guid.Empty, not a null check.
                        vVenueInfo.WebHolderGUID = await SQLdta.IsDBNullAsync( 43 ) ? Guid.Empty : SQLdta.GetGuid( 43 ); //WebCGUIDno
                        vVenueInfo.WebVenueGUID = await SQLdta.IsDBNullAsync( 44 ) ? Guid.Empty : SQLdta.GetGuid( 44 ); //WebVGUIDno
                        // TermsAndConditions is filled from the WebDescription column. Because the
                        // property and column names differ, trace this value by its ordinal, 45.
                        vVenueInfo.TermsAndConditions = await SQLdta.IsDBNullAsync( 45 ) ? "" : SQLdta.GetString( 45 ); //WebDescription
                        vVenueInfo.CommAutomate = SQLdta.GetBoolean( 46 ); //CommAutomate
                        vVenueInfo.CommOnInvoice = SQLdta.GetBoolean( 47 ); //CommOnInvoice
                        vVenueInfo.CommOnAccomOnly = SQLdta.GetBoolean( 48 ); //CommOnAccomOnly
                        vVenueInfo.PromptCashup = SQLdta.GetBoolean( 49 ); //PromptCashup
                        vVenueInfo.ProtectReports = SQLdta.GetBoolean( 50 ); //ProtectReports
                        vVenueInfo.ReservationText2 = !await SQLdta.IsDBNullAsync( 51 ) ? SQLdta.GetString( 51 ) : "ReservationText2"; //UserField1Label
                        vVenueInfo.ReservationText3 = !await SQLdta.IsDBNullAsync( 52 ) ? SQLdta.GetString( 52 ) : "ReservationText3"; //UserField2Label
                        vVenueInfo.ReservationText4 = !await SQLdta.IsDBNullAsync( 53 ) ? SQLdta.GetString( 53 ) : "ReservationText4"; //UserField3Label
                        vVenueInfo.InvoiceSummarisePackages = SQLdta.GetBoolean( 54 ); //InvoiceSummarisePackages
                        vVenueInfo.InvoiceExclLevyFromPackage = SQLdta.GetBoolean( 55 ); //InvoiceExclLevyFromPackage
                        vVenueInfo.InvoiceShowRateNameAcc = SQLdta.GetBoolean( 56 ); //InvoiceShowRateNameAcc
                        // TimeDayEnd stays a string, like the arrival and departure times. A NULL
                        // gives the text "8:00", which is not parsed or validated here.
                        vVenueInfo.TimeDayEnd = !await SQLdta.IsDBNullAsync( 57 ) ? SQLdta.GetString( 57 ) : "8:00"; //TimeDayEnd
                        vVenueInfo.ShowUserTasks = SQLdta.GetBoolean( 58 ); //ShowUserTasks
                        vVenueInfo.IsLite = SQLdta.GetBoolean( 59 ); //IsLite
                        vVenueInfo.ResetReserColor = SQLdta.GetBoolean( 60 ); //ResetReserColor
                        // ConfDepositPercentage, ConfPaymentPercentage and ConfPaymentDue have no
                        // NULL fallback, unlike the accommodation deposit fields at ordinals 4 and
                        // 5. A NULL in any of them aborts the load.
                        vVenueInfo.ConfDepositPercentage = SQLdta.GetFloat( 61 ); //ConfDepositPercentage
                        vVenueInfo.ConfPaymentPercentage = SQLdta.GetFloat( 62 ); //ConfPaymentPercentage
                        vVenueInfo.ConfPaymentDue = SQLdta.GetInt16( 63 ); //ConfPaymentDue
                        vVenueInfo.BOSinRES = SQLdta.GetBoolean( 64 ); //BOSinRES
                        // The coordinates are read as doubles and NULL yields 0. Callers therefore
                        // see a missing coordinate and a stored 0 as the same value.
                        vVenueInfo.Latitude = !await SQLdta.IsDBNullAsync( 65 ) ? SQLdta.GetDouble( 65 ) : 0; //Latitude
                        vVenueInfo.Longitude = !await SQLdta.IsDBNullAsync( 66 ) ? SQLdta.GetDouble( 66 ) : 0; //Longitude
                        vVenueInfo.InvoiceShowRateNameNonAcc = SQLdta.GetBoolean( 67 ); //InvoiceShowRateNameNonAcc
                        vVenueInfo.IsTrail = SQLdta.GetBoolean( 68 ); //IsTrail
                        vVenueInfo.BOSinCMS = SQLdta.GetBoolean( 69 ); //BOSinCMS
                        vVenueInfo.HasSupport1 = SQLdta.GetBoolean( 70 ); //SuppOpt1
                        // Only a stored byte of exactly 1 sets SkinTypes.LordaliaFit. Any other
                        // value, such as 0 or 2, leaves SkinType at the model's initial value. The
                        // GetByte call is unguarded, so the column must be non-null.
                        if(SQLdta.GetByte( 71 ) == 1) {vVenueInfo.SkinType = SkinTypes.LordaliaFit;} //ReserSkin
                        // SrvPortNo is read directly with GetInt32, whereas WebPortNo at ordinal
                        // 40 goes through SQLGetId.
                        vVenueInfo.SrvPortNo = SQLdta.GetInt32( 72 ); //SrvPortNo
                        vVenueInfo.InterfaceUserID = await DB.SQLGetId( SQLdta, 73 ); //Int_UserID
                        // Forces a positive interface user. A stored 0 or a negative ID becomes 1,
                        // and so does a non-positive result from SQLGetId for a NULL column.
                        if(vVenueInfo.InterfaceUserID <= 0) { vVenueInfo.InterfaceUserID = 1; }
                        vVenueInfo.TentativeText = !await SQLdta.IsDBNullAsync( 74 ) ? SQLdta.GetString( 74 ) : ""; //TentativeText
                        // The fallback text applies only to NULL. An empty string stored in the
                        // column is kept as empty and does not trigger "Responsible Employee".
                        vVenueInfo.ResResponsibleText = !await SQLdta.IsDBNullAsync( 75 ) ? SQLdta.GetString( 75 ) : "Responsible Employee"; //ResResponsibleText
                        vVenueInfo.ForceRateAsk = SQLdta.GetBoolean( 76 ); //ForceRateAsk
                        vVenueInfo.ActiveOutsInPOS = SQLdta.GetBoolean( 77 ); //ActiveOutsInPOS
                        vVenueInfo.PrintNotePad = SQLdta.GetBoolean( 78 ); //PrintNotePad
                        vVenueInfo.UseDebtors = SQLdta.GetBoolean( 79 ); //UseDebtors
                        vVenueInfo.WlistAsQuotes = SQLdta.GetBoolean( 80 ); //WlistAsQuotes
                        // DepositDateType and DepositAccType are copied as raw integers; their
                        // meanings are not interpreted here. Both reads need non-null int columns.
                        vVenueInfo.DepositDateType = SQLdta.GetInt32( 81 ); //DepositDateType
                        vVenueInfo.DepositAccType = SQLdta.GetInt32( 82 ); //DepositAccType
                        vVenueInfo.DepositLessComm = SQLdta.GetBoolean( 83 ); //DepositLessComm
                        vVenueInfo.CancelReservationWithPayments = SQLdta.GetBoolean( 84 ); //CancelResWithPayments
                        vVenueInfo.AllowTransEditAny = SQLdta.GetBoolean( 85 ); //AllowTransEditAny
                        vVenueInfo.AllowTransReverseAny = SQLdta.GetBoolean( 86 ); //AllowTransReverseAny
                        vVenueInfo.AllowInvoiceCancel = SQLdta.GetBoolean( 87 ); //AllowInvoiceCancel
                        // Ordinal 88 (UseProductTypeRate) is not read. The property is set to true
                        // whatever the column holds, and the reads continue at 89.
                        vVenueInfo.UseProductTypeRate = true;
                        // InvoiceSummariseAcc is an integer setting, not a flag, so it is read
                        // with GetInt32 and needs a non-null int column. The same applies to
                        // InvoiceSummariseNonAcc and InvoiceDisplayAcc at 119 and 120.
                        vVenueInfo.InvoiceSummariseAcc = SQLdta.GetInt32( 89 ); //InvoiceSummariseAcc
                        vVenueInfo.VenueSupport = !await SQLdta.IsDBNullAsync( 90 ) ? SQLdta.GetString( 90 ) : string.Empty; //VenueSupport
                        // The column is spelled PastelCatagory in SQL and lands in PastelCategory.
                        // The GetByte read requires a tinyint.
                        vVenueInfo.PastelCategory = SQLdta.GetByte( 91 ); //PastelCatagory
                        // The contact labels fall back to their own names on NULL. Both may be
                        // overwritten after the row is read when the contact database is shared.
                        vVenueInfo.ContactText1 = !await SQLdta.IsDBNullAsync( 92 ) ? SQLdta.GetString( 92 ) : "ContactText1"; //ContactText1
                        vVenueInfo.ContactText2 = !await SQLdta.IsDBNullAsync( 93 ) ? SQLdta.GetString( 93 ) : "ContactText2"; //ContactText2
                        vVenueInfo.UseOLDDocs = SQLdta.GetBoolean( 94 ); //UseOLDDocs
                        vVenueInfo.UseHTMLInvoices = SQLdta.GetBoolean( 95 ); //UseHTMLInvoices
                        // The document texts at ordinals 96 to 106 go through DB.SQLGetString, so
                        // their NULL handling is defined by that helper rather than by a fallback
                        // here.
                        vVenueInfo.CancellationPolicy = await DB.SQLGetString( SQLdta, 96 ); //CancellationPolicy
                        vVenueInfo.InvoiceMessage = await DB.SQLGetString( SQLdta, 97 ); //InvoiceMessage
                        vVenueInfo.ProFormaMessage = await DB.SQLGetString( SQLdta, 98 ); //ProFormaMessage
                        vVenueInfo.DepositMessage = await DB.SQLGetString( SQLdta, 99 ); //DepositMessage
                        vVenueInfo.WaitlistMessage = await DB.SQLGetString( SQLdta, 100 ); //WaitlistMessage
                        vVenueInfo.QuotationMessage = await DB.SQLGetString( SQLdta, 101 ); //QuotationMessage
                        vVenueInfo.InvoiceHeader = await DB.SQLGetString( SQLdta, 102 ); //InvoiceHeader
                        vVenueInfo.ProFormaHeader = await DB.SQLGetString( SQLdta, 103 ); //ProFormaHeader
                        vVenueInfo.DepositHeader = await DB.SQLGetString( SQLdta, 104 ); //DepositHeader
                        vVenueInfo.WaitlistHeader = await DB.SQLGetString( SQLdta, 105 ); //WaitlistHeader
                        vVenueInfo.QuotationHeader = await DB.SQLGetString( SQLdta, 106 ); //QuotationHeader
                        // The banking flags (107 to 111) and cancel flags (112 to 116) follow the
                        // same document order as the messages and headers before them: invoice,
                        // pro forma, deposit, waitlist, quotation. Keep all these groups aligned
                        // when a document type is added.
                        vVenueInfo.InvoiceBanking = SQLdta.GetBoolean( 107 ); //InvoiceBanking
                        vVenueInfo.ProFormaBanking = SQLdta.GetBoolean( 108 ); //ProFormaBanking
                        vVenueInfo.DepositBanking = SQLdta.GetBoolean( 109 ); //DepositBanking
                        vVenueInfo.WaitlistBanking = SQLdta.GetBoolean( 110 ); //WaitlistBanking
                        vVenueInfo.QuotationBanking = SQLdta.GetBoolean( 111 ); //QuotationBanking
                        vVenueInfo.InvoiceCancel = SQLdta.GetBoolean( 112 ); //InvoiceCancel
                        vVenueInfo.ProFormaCancel = SQLdta.GetBoolean( 113 ); //ProFormaCancel
                        vVenueInfo.DepositCancel = SQLdta.GetBoolean( 114 ); //DepositCancel
                        vVenueInfo.WaitlistCancel = SQLdta.GetBoolean( 115 ); //WaitlistCancel
                        vVenueInfo.QuotationCancel = SQLdta.GetBoolean( 116 ); //QuotationCancel
                        // The column CheckOutWithoutInvoice maps to the property
                        // AllowCheckOutWithoutInvoice.
                        vVenueInfo.AllowCheckOutWithoutInvoice = SQLdta.GetBoolean( 117 ); //CheckOutWithoutInvoice
                        vVenueInfo.AllowSMSWebservice = SQLdta.GetBoolean( 118 ); //AllowSMSWebservice
                        vVenueInfo.InvoiceSummariseNonAcc = SQLdta.GetInt32( 119 ); //InvoiceSummariseNonAcc
                        vVenueInfo.InvoiceDisplayAcc = SQLdta.GetInt32( 120 ); //InvoiceDisplayAcc
                        // After WordTemplate, ordinals 122 and 123 (CRSTimerSpeed and CRSActive)
                        // are skipped, so the next read jumps to 124.
                        vVenueInfo.WordTemplate = await DB.SQLGetId( SQLdta, 121 ); //WordTemplate
                        // Ordinal 124 is SdVenues.Reservation_RateNameID and becomes the default
                        // reservation rate. Ordinal 38 holds the general default rate and 363 the
                        // conference one.
                        vVenueInfo.DefaultReservationRateNameID = await DB.SQLGetId( SQLdta, 124 ); //RateNameID
                        vVenueInfo.PastelDebtorControlAccount = await DB.SQLGetString( SQLdta, 125 ); //PastelDebtorControlAccount
                        vVenueInfo.PastelGuestControlAccount = await DB.SQLGetString( SQLdta, 126 ); //PastelGuestControlAccount
                        vVenueInfo.EnforceContactText1 = SQLdta.GetBoolean( 127 ); //EnforceContactText1
                        vVenueInfo.EnforceContactText2 = SQLdta.GetBoolean( 128 ); //EnforceContactText2
                        vVenueInfo.EnforceBussinessSource = SQLdta.GetBoolean( 129 ); //EnforceBussinessSource
                        vVenueInfo.EnforceCarReg1 = SQLdta.GetBoolean( 130 ); //EnforceCarReg1
                        vVenueInfo.EnforceEmail = SQLdta.GetBoolean( 131 ); //EnforceEmail
                        vVenueInfo.EnforceFax = SQLdta.GetBoolean( 132 ); //EnforceFax
                        vVenueInfo.EnforceFname = SQLdta.GetBoolean( 133 ); //EnforceFname
                        vVenueInfo.EnforceLname = SQLdta.GetBoolean( 134 ); //EnforceLname
                        vVenueInfo.EnforceMobile = SQLdta.GetBoolean( 135 ); //EnforceMobile
                        vVenueInfo.EnforceNationality = SQLdta.GetBoolean( 136 ); //EnforceNationality
                        vVenueInfo.EnforceReason = SQLdta.GetBoolean( 137 ); //EnforceReason
                        vVenueInfo.EnforceReservationText1 = SQLdta.GetBoolean( 138 ); //EnforceReservationText1
                        vVenueInfo.EnforceReservationText2 = SQLdta.GetBoolean( 139 ); //EnforceReservationText2
                        vVenueInfo.EnforceReservationText3 = SQLdta.GetBoolean( 140 ); //EnforceReservationText3
                        vVenueInfo.EnforceReservationText4 = SQLdta.GetBoolean( 141 ); //EnforceReservationText4
                        vVenueInfo.EnforceType = SQLdta.GetBoolean( 142 ); //EnforceType
                        vVenueInfo.EnforceVoucherNumber = SQLdta.GetBoolean( 143 ); //EnforceVoucherNumber
                        vVenueInfo.EnforceTelNo = SQLdta.GetBoolean( 144 ); //EnforceTelNo
                        // InvoiceDisplayNonAcc is clamped on the next line, so it is never
                        // negative after this block. For example, a result of -1 from SQLGetId
                        // becomes 0.
                        vVenueInfo.InvoiceDisplayNonAcc = await DB.SQLGetId( SQLdta, 145 ); //InvoiceDisplayNonAcc
                        if (vVenueInfo.InvoiceDisplayNonAcc < 0) { vVenueInfo.InvoiceDisplayNonAcc = 0; }
                        // Neither invoice description column is NULL-checked before GetString, so
                        // both must hold a value.
                        vVenueInfo.InvoiceDescAcc = SQLdta.GetString( 146 ); //InvoiceDescAcc
                        vVenueInfo.InvoiceDescNonAcc = SQLdta.GetString( 147 ); //InvoiceDescNonAcc
                        // Ordinal 148 (CRSAddress) is skipped before MaxGuests.
                        vVenueInfo.MaxGuests = await DB.SQLGetId( SQLdta, 149 ); //MaxGuests
                        // wLocalities is reused as scratch text for the three comma-separated
                        // columns: Location, FacilitiesProvided and ExtWebsites.
                        string wLocalities = "";
                        wLocalities = await DB.SQLGetString( SQLdta, 150 );
                        // The comma-separated text is split and appended to the model's list, not
                        // assigned, so the new items go after anything the list already holds.
                        // Example: "Coast,Garden" adds two items, and an empty string adds one
                        // empty item because Split on "" returns a single empty element. No
                        // trimming is done, so "a, b" yields "a" and " b".
                        vVenueInfo.Location.AddRange( wLocalities.Split( ',' ) ); //Location
                        vVenueInfo.VenueType = await DB.SQLGetString( SQLdta, 151 ); //VenueType
                        vVenueInfo.SinglesFrom = await DB.SQLGetDecimal( SQLdta, 152 ); //SinglesFrom
                        vVenueInfo.DormsFrom = await DB.SQLGetDecimal( SQLdta, 153 ); //DormsFrom
                        vVenueInfo.SharingFrom = await DB.SQLGetDecimal( SQLdta, 154 ); //SharingFrom
                        vVenueInfo.ChildPolicy = await DB.SQLGetString( SQLdta, 155 ); //ChildPolicy
                        vVenueInfo.StarGrading = await DB.SQLGetId( SQLdta, 156 ); //StarGrading
                        vVenueInfo.WebDescriptionShort = await DB.SQLGetString( SQLdta, 157 ); //WebDescriptionShort
                        vVenueInfo.Attractions = await DB.SQLGetString( SQLdta, 158 ); //Attractions
                        vVenueInfo.EventsActivities = await DB.SQLGetString( SQLdta, 159 ); //EventsActivities
                        wLocalities = "";
                        wLocalities = await DB.SQLGetString( SQLdta, 160 );
                        // FacilitiesProvided follows the same split-and-append rule as Location,
                        // including the single empty entry for empty text.
                        vVenueInfo.FacilitiesProvided.AddRange( wLocalities.Split( ',' ) ); //FacilitiesProvided
                        vVenueInfo.LanguagesSpoken = await DB.SQLGetString( SQLdta, 161 ); //LanguagesSpoken
                        vVenueInfo.Directions = await DB.SQLGetString( SQLdta, 162 ); //Directions
                        vVenueInfo.WebCancellationPolicy = await DB.SQLGetString( SQLdta, 163 ); //WebCancellationPolicy
                        vVenueInfo.DistFromAirport = await DB.SQLGetString( SQLdta, 164 ); //DistFromAirport
                        vVenueInfo.AirportName = await DB.SQLGetString( SQLdta, 165 ); //AirportName
                        wLocalities = "";
                        wLocalities = await DB.SQLGetString( SQLdta, 166 );
                        // ExtWebsites uses the same split. A value with no commas becomes a single
                        // entry, and a URL that itself contains a comma would be cut in two.
                        vVenueInfo.ExtWebsites.AddRange( wLocalities.Split( ',' ) ); //ExtWebsites
                        vVenueInfo.MainImageID = await DB.SQLGetId( SQLdta, 167 ); //Main_ImageID
                        vVenueInfo.SmallImageID = await DB.SQLGetId( SQLdta, 168 ); //Small_ImageID
                        vVenueInfo.RoomsImageID = await DB.SQLGetId( SQLdta, 169 ); //Rooms_ImageID
                        vVenueInfo.FacilitiesImageID = await DB.SQLGetId( SQLdta, 170 ); //Facilities_ImageID
                        
                        // Ordinals 171 to 189 (the website colour components and CRSFullControl)
                        // are skipped, so the reads resume here at 190. A NULL primary tax code
                        // defaults to 1 and a NULL long-stay tax code to 7.
                        vVenueInfo.PrimaryTaxCode = !await SQLdta.IsDBNullAsync( 190 ) ? SQLdta.GetInt32( 190 ) : 1; //PrimaryTaxCode
                        vVenueInfo.LongStayTaxCode = !await SQLdta.IsDBNullAsync( 191 ) ? SQLdta.GetInt32( 191 ) : 7; //LongStayTaxCode

                        vVenueInfo.GDCCharacter = await DB.SQLGetString( SQLdta, 192 ); //GDCCharacter
                        // Normalises the character so it is never empty after load. A missing
                        // value, an empty string or the literal "?" all become "D"; any other
                        // text, including a lowercase "d", is kept as stored.
                        if(string.IsNullOrEmpty( vVenueInfo.GDCCharacter )) { vVenueInfo.GDCCharacter = "D"; }
                        else if(vVenueInfo.GDCCharacter == "?") { vVenueInfo.GDCCharacter = "D"; }

                        // The payment/expense display and summary settings are integers read
                        // without NULL checks.
                        vVenueInfo.InvoiceDisplayPayExp = SQLdta.GetInt32( 193 ); //InvoiceDisplayPayExp
                        vVenueInfo.InvoiceSummarisePayExp = SQLdta.GetInt32( 194 ); //InvoiceSummarisePayExp
                        vVenueInfo.RecordInternetPayments = SQLdta.GetBoolean( 195 ); //RecordInternetPayments
                        // The column AllowCheckOutWithoutPayments maps to the property
                        // AllowCheckOutWithBalance.
                        vVenueInfo.AllowCheckOutWithBalance = SQLdta.GetBoolean( 196 ); //AllowCheckOutWithoutPayments
                        // Unlike TimeArrive and TimeDepart, the CMS times are trimmed, so padding
                        // in the stored value does not reach callers. NULL becomes "".
                        vVenueInfo.CMSTimeArrive = !await SQLdta.IsDBNullAsync( 197 ) ? SQLdta.GetString( 197 ).Trim() : ""; //CMSTimeArrive
                        vVenueInfo.CMSTimeDepart = !await SQLdta.IsDBNullAsync( 198 ) ? SQLdta.GetString( 198 ).Trim() : ""; //CMSTimeDepart
                        vVenueInfo.InvoiceDetailedAccConfDesc = SQLdta.GetBoolean( 199 ); //InvoiceDetailedConfAccDesc
                        vVenueInfo.CMSStartMonday = SQLdta.GetBoolean( 200 ); //CMSStartMonday
                        // InvoiceFormat is the invoice counterpart of ProformaFormat,
                        // QuotationFormat, WaitlistFormat and DepositFormat, which are read at 377
                        // to 380.
                        vVenueInfo.InvoiceFormat = SQLdta.GetInt32( 201 ); //InvoiceFormat
                        vVenueInfo.ForceTaxSelection = SQLdta.GetBoolean( 202 ); //ForceTaxSelection
                        vVenueInfo.ShowSubTotals = SQLdta.GetBoolean( 203 ); //ShowSubTotals
                        vVenueInfo.ShowCustomHeader = SQLdta.GetBoolean( 204 ); //ShowCustomHeader

                        // Skip fields 205 - 210

                        vVenueInfo.AutomateTransactionsAtDayEnd = SQLdta.GetBoolean( 211 ); //AutomateTransactionsAtDayEnd
                        // The gap before AutomateTransactionsAtDayEnd covers the six KeyCard
                        // columns. AutomateTransactionsAtDayEnd is used together with
                        // AutomateTransactionsBool once the row is read.
                        vVenueInfo.GenerateAllDays = SQLdta.GetBoolean( 212 ); //GenerateAllDays
                        vVenueInfo.DepositAccomOnly = SQLdta.GetBoolean( 213 ); //DepositAccomOnly
                        vVenueInfo.ConfDepositAccomConfOnly = SQLdta.GetBoolean( 214 ); //ConfDepositAccomConfOnly

                        // Skip fields 215 - 216

                        vVenueInfo.InvoiceSummarisePackagesByDay = SQLdta.GetBoolean( 217 ); //InvoiceSummarisePackagesByDay
                        // The gap before InvoiceSummarisePackagesByDay is ActivateSurveyInterface
                        // and AllowCRSHistory. Ordinal 219 (ActivateMajesticInterface) is also
                        // skipped, so the next read is 220.
                        vVenueInfo.GenAccommFromRates = SQLdta.GetBoolean( 218 ); //GenAccommFromRates

                        // The contact database name read just below decides, after the row,
                        // whether ContactText1 and ContactText2 are replaced from the shared venue
                        // table.
                        vVenueInfo.ContactDatabaseServer = await DB.SQLGetString( SQLdta, 220 ); //ContactDatabaseServer
                        vVenueInfo.ContactDatabaseName = await DB.SQLGetString( SQLdta, 221 ); //ContactDatabaseName
                        vVenueInfo.AddressWorkAddress = await DB.SQLGetString( SQLdta, 222 ); //AddressWorkAddress
                        vVenueInfo.AddressWorkCity = await DB.SQLGetString( SQLdta, 223 ); //AddressWorkCity
                        vVenueInfo.AddressWorkProv = await DB.SQLGetString( SQLdta, 224 ); //AddressWorkProv
                        vVenueInfo.AddressWorkCode = await DB.SQLGetString( SQLdta, 225 ); //AddressWorkCode
                        // The work and postal country IDs go through SQLGetId, while the address
                        // text fields use SQLGetString.
                        vVenueInfo.AddressWorkCntryID = await DB.SQLGetId( SQLdta, 226 ); //AddressWorkCntryID
                        vVenueInfo.AddressPostalAddress = await DB.SQLGetString( SQLdta, 227 ); //AddressPostalAddress
                        vVenueInfo.AddressPostalCity = await DB.SQLGetString( SQLdta, 228 ); //AddressPostalCity
                        vVenueInfo.AddressPostalProv = await DB.SQLGetString( SQLdta, 229 ); //AddressPostalProv
                        vVenueInfo.AddressPostalCode = await DB.SQLGetString( SQLdta, 230 ); //AddressPostalCode
                        vVenueInfo.AddressPostalCntryID = await DB.SQLGetId( SQLdta, 231 ); //AddressPostalCntryID
                        vVenueInfo.CompanyRegNo = await DB.SQLGetString( SQLdta, 232 ); //CompanyRegNo
                        vVenueInfo.VATRegNo = await DB.SQLGetString( SQLdta, 233 ); //VATRegNo
                        vVenueInfo.TelBusiness = await DB.SQLGetString( SQLdta, 234 ); //TelBusiness
                        vVenueInfo.TelAfterHours = await DB.SQLGetString( SQLdta, 235 ); //TelAfterHours
                        vVenueInfo.TelFax = await DB.SQLGetString( SQLdta, 236 ); //TelFax
                        vVenueInfo.EmailManager = await DB.SQLGetString( SQLdta, 237 ); //EmailManager
                        vVenueInfo.WebSite = await DB.SQLGetString( SQLdta, 238 ); //WebSite
                        vVenueInfo.CCardTypeID = await DB.SQLGetId( SQLdta, 239 ); //CCardTypeID
                        // These fields are assigned only when non-null. A NULL leaves the model's
                        // initial value in place rather than writing an empty string or zero.
                        if(!await SQLdta.IsDBNullAsync( 240 )) {vVenueInfo.CCardNumber = SQLdta.GetString( 240 );} //CCardNumber
                        if(!await SQLdta.IsDBNullAsync( 241 )) {vVenueInfo.CCardHolderName = SQLdta.GetString( 241 );} //CCardHolderName
                        if(!await SQLdta.IsDBNullAsync( 242 )) {vVenueInfo.CCardCVVCode = SQLdta.GetString( 242 );} //CCardCVVCode
                        // The expiry month needs a tinyint and the year a smallint, because
                        // GetByte and GetInt16 do not convert other column types.
                        if(!await SQLdta.IsDBNullAsync( 243 )) {vVenueInfo.CCardExpMonth = SQLdta.GetByte( 243 );} //CCardExpMonth
                        if(!await SQLdta.IsDBNullAsync( 244 )) {vVenueInfo.CCardExpYear = SQLdta.GetInt16( 244 );} //CCardExpYear
                        // The bank detail strings at 246 to 251 all use SQLGetString and carry no
                        // trailing name comment; their order matches the SELECT list.
                        vVenueInfo.BankAccountTypeID = await DB.SQLGetId( SQLdta, 245 ); //BankAccountTypeID
                        vVenueInfo.BankName = await DB.SQLGetString( SQLdta, 246 );
                        vVenueInfo.BankBranchName = await DB.SQLGetString( SQLdta, 247 );
                        vVenueInfo.BankBranchCode = await DB.SQLGetString( SQLdta, 248 );
                        vVenueInfo.BankAccountHolder = await DB.SQLGetString( SQLdta, 249 );
                        vVenueInfo.BankAccountNumber = await DB.SQLGetString( SQLdta, 250 );
                        vVenueInfo.BankSwiftCode = await DB.SQLGetString( SQLdta, 251 );
                        // BlockPos treats NULL as false through the short-circuit.
                        vVenueInfo.BlockPos = !await SQLdta.IsDBNullAsync( 252 ) && SQLdta.GetBoolean( 252 ); //BlockPos
                        vVenueInfo.AccountNumber = await DB.SQLGetString( SQLdta, 253 ); //AccountNumber

                        // ConfDepositDays is read as a smallint into ConfDepositDue with no NULL
                        // default, unlike DepositDays at ordinal 5.
                        vVenueInfo.ConfDepositDue = SQLdta.GetInt16( 254 ); //ConfDepositDays
                        vVenueInfo.CompanyName = await DB.SQLGetString( SQLdta, 255 ); //CompanyName
                        vVenueInfo.MerchantNumber = await DB.SQLGetString( SQLdta, 256 ); //MerchantNumber

                        // Ordinal 257 (Font) is skipped after MerchantNumber.
                        vVenueInfo.EnforceOnlineModeOfTravel = SQLdta.GetBoolean( 258 ); //EnforceOnlineModeOfTravel
                        vVenueInfo.EnforceOnlineBusinessSource = SQLdta.GetBoolean( 259 ); //EnforceOnlineBusinessSource
                        vVenueInfo.DefaultCountryID = SQLdta.GetInt32( 260 ); //DefaultCountryID
                        vVenueInfo.DefaultTitleID = SQLdta.GetInt32( 261 ); //DefaultTitleID
                        vVenueInfo.ProtectInvoices = SQLdta.GetBoolean( 262 ); //ProtectInvoices
                        vVenueInfo.ForceCashupsBeforeDayEnd = SQLdta.GetBoolean( 263 ); //ForceCashupsBeforeDayEnd
                        vVenueInfo.DayEndPaymentsByCaptureDate = SQLdta.GetBoolean( 264 ); //DayEndPaymentsByCaptureDate
                        vVenueInfo.ShowSummary = SQLdta.GetBoolean( 265 ); //ShowSummary
                        // LevyHeading is the only SQLGetString call in this block that passes a
                        // third argument, "Levy". Ordinal 267 (SurveyEmailAddress) is skipped
                        // next.
                        vVenueInfo.LevyHeading = await DB.SQLGetString( SQLdta, 266, "Levy" ); //LevyHeading
                        vVenueInfo.SurveyActive = SQLdta.GetBoolean( 268 ); //SurveyActive
                        vVenueInfo.SurveyManualControl = SQLdta.GetBoolean( 269 ); //SurveyManualControl
                        vVenueInfo.EnforceOnCheckIn = SQLdta.GetBoolean( 270 ); //EnforceOnCheckIn
                        vVenueInfo.DrawStockFromMainStorage = SQLdta.GetBoolean( 271 ); //DrawStockFromMainStorage
                        // The integer from SQLGetId is cast straight to BackupSetting. C# accepts
                        // any int in an enum cast, so an unknown stored number yields an unnamed
                        // enum value rather than an error.
                        vVenueInfo.VenueBackupSetting = (BackupSetting)await DB.SQLGetId( SQLdta, 272 ); //BackupSetting
                        // LastBackupDate, like RenovationFrom and RenovationTo later, uses
                        // SQLGetDateTime, so its NULL result comes from that helper.
                        vVenueInfo.LastBackupDate = await DB.SQLGetDateTime( SQLdta, 273 ); //LastBackupDate
                        vVenueInfo.EnforceProvinceState = SQLdta.GetBoolean( 274 ); //EnforceProvinceState
                        vVenueInfo.InvoiceSummarisePackagesByReservation = SQLdta.GetBoolean( 275 ); //InvSummarisePackagesByReservation
                        vVenueInfo.InvoiceSummarisePOSTrans = SQLdta.GetBoolean( 276 ); //InvoiceSummarisePOSTrans
                        vVenueInfo.BirthdayMessage = await DB.SQLGetString( SQLdta, 277 ); //BirthdayMessage
                        vVenueInfo.BirthdayEmailSubject = await DB.SQLGetString( SQLdta, 278 ); //BirthdayEmailSubject
                        vVenueInfo.AnniversaryMessage = await DB.SQLGetString( SQLdta, 279 ); //AnniversaryMessage
                        vVenueInfo.AnniversaryEmailSubject = await DB.SQLGetString( SQLdta, 280 ); //AnniversaryEmailSubject
                        vVenueInfo.SmallRemarksBox = SQLdta.GetBoolean( 281 ); //SmallRemarks
                        vVenueInfo.ConvertCustomDocsPDF = SQLdta.GetBoolean( 282 ); //ConvertCustomDocsPDF
                        // Ordinals 283 to 285 (EstID and the two eGuestSurv columns) are skipped.
                        // NonAccommodationTaxCode at 287 is skipped as well before the tax codes.
                        vVenueInfo.ManageByInvoiceControl = SQLdta.GetBoolean( 286 ); //ManageByInvoiceControl
                        vVenueInfo.ZeroRatedTaxCode = !await SQLdta.IsDBNullAsync( 288 ) ? SQLdta.GetInt32( 288 ) : 0; //ZeroRatedTaxCode
                        // On NULL, the zero-rated tax code defaults to 0, the standard
                        // accommodation code to 8 and the bad debt code to 4. Each read needs an
                        // int column.
                        vVenueInfo.StandardAccommodationTaxCode = !await SQLdta.IsDBNullAsync( 289 ) ? SQLdta.GetInt32( 289 ) : 8; //StandardAccommodationTaxCode
                        vVenueInfo.BadDebtTaxCode = !await SQLdta.IsDBNullAsync( 290 ) ? SQLdta.GetInt32( 290 ) : 4; //BadDebtTaxCode
                        // AccountingSystemType lands in AccountingSystem. Ordinal 292
                        // (Pastel_Live) is skipped straight after it.
                        vVenueInfo.AccountingSystem = await DB.SQLGetId( SQLdta, 291 ); //AccountingSystemType
                        vVenueInfo.PastelGLSupplierCode = await DB.SQLGetString( SQLdta, 293 ); //PastelGLSupplierCode
                        vVenueInfo.PastelGLSupplierDescription = await DB.SQLGetString( SQLdta, 294 ); //PastelGLSupplierDescription
                        // The Pastel item, company and customer category IDs use SQLGetLongId.
                        // PastelSupplierTaxID at 296 is the exception and uses SQLGetId.
                        vVenueInfo.PastelSupplierItemID = await DB.SQLGetLongId( SQLdta, 295 ); //PastelSupplierItemID
                        vVenueInfo.PastelSupplierTaxID = await DB.SQLGetId( SQLdta, 296 ); //PastelSupplierTaxID
                        vVenueInfo.PastelCashSaleID = await DB.SQLGetLongId( SQLdta, 297 ); //PastelCashSaleID
                        vVenueInfo.PastelCompanyID = await DB.SQLGetLongId( SQLdta, 298 ); //PastelCompanyID
                        vVenueInfo.PastelCreateItemID = await DB.SQLGetLongId( SQLdta, 299 ); //PastelCreateItemID
                        vVenueInfo.PastelCustomerCatCash = await DB.SQLGetLongId( SQLdta, 300 ); //PastelCustomerCatCash
                        vVenueInfo.PastelCustomerCatGuest = await DB.SQLGetLongId( SQLdta, 301 ); //PastelCustomerCatGuest
                        vVenueInfo.PastelCustomerCatCompany = await DB.SQLGetLongId( SQLdta, 302 ); //PastelCustomerCatCompany
                        vVenueInfo.AutomatedEmailMessage = await DB.SQLGetString( SQLdta, 303 ); //AutomatedEmailMessage
                        vVenueInfo.PastelExludeSuppliersGRVs = SQLdta.GetBoolean( 304 ); //PastelExludeSuppliersGRVs
                        // Ordinals 305 to 308 (the Revinate and Everlytic columns) are skipped, so
                        // PostSummary comes from 309.
                        vVenueInfo.PostSummary = SQLdta.GetBoolean( 309 ); //PostSummary
                        vVenueInfo.PayNowID = await DB.SQLGetId( SQLdta, 310 ); //PayNowID
                        vVenueInfo.PastelGuestControlID = await DB.SQLGetLongId( SQLdta, 311 ); //PastelGuestControlID
                        vVenueInfo.DisallowUpgrade = SQLdta.GetBoolean( 312 ); //DisallowUpgrade
                        vVenueInfo.SageUserName = await DB.SQLGetString( SQLdta, 313 ); //SageUserName
                        vVenueInfo.SagePassword = await DB.SQLGetString( SQLdta, 314 ); //SagePassword
                        // GetInt64 requires a bigint column. NULL gives 0 for both tax item IDs.
                        vVenueInfo.PastelAccommodationTaxItemID = !await SQLdta.IsDBNullAsync( 315 ) ? SQLdta.GetInt64( 315 ) : 0; //PastelAccommodationTaxItemID
                        vVenueInfo.PastelZeroTaxItemID = !await SQLdta.IsDBNullAsync( 316 ) ? SQLdta.GetInt64( 316 ) : 0; //PastelZeroTaxItemID
                        vVenueInfo.PastelExcludePayments = SQLdta.GetBoolean( 317 ); //PastelExcludePayments
                        vVenueInfo.PermitInHouseCheckedOutOnly = SQLdta.GetBoolean( 318 ); //PermitInHouseCheckedOutOnly
                        // Ordinal 319 (KeyCardProvider) is skipped before IndemnityText.
                        vVenueInfo.IndemnityText = await DB.SQLGetString( SQLdta, 320 ); //IndemnityText
                        vVenueInfo.CMSAutomateAccomChg = SQLdta.GetBoolean( 321 ); //CMSAutomateAccomChg
                        vVenueInfo.RequestBackup = SQLdta.GetBoolean( 322 ); //RequestBackup
                        vVenueInfo.ActivateForeignCurrency = SQLdta.GetBoolean( 323 ); //ActivateForeignCurrency
                        // Ordinal 324 (AlternativeCurrencyName) is skipped before FixCommission.
                        vVenueInfo.FixCommission = SQLdta.GetBoolean( 325 ); //FixCommission
                        vVenueInfo.GOAText = await DB.SQLGetString( SQLdta, 326 ); //GOAText
                        vVenueInfo.GOSMsgCellNo = await DB.SQLGetString( SQLdta, 327 ); //GOSMsgCellNo
                        // The column eGuestText maps to the property eGuestTextLordalia.
                        vVenueInfo.eGuestTextLordalia = await DB.SQLGetString( SQLdta, 328 ); //eGuestText
                        // The package flags sit at 329 to 333 in the same document order as the
                        // banking and cancel groups.
                        vVenueInfo.InvoicePackage = SQLdta.GetBoolean( 329 ); //InvoicePackage
                        vVenueInfo.ProFormaPackage = SQLdta.GetBoolean( 330 ); //ProFormaPackage
                        vVenueInfo.DepositPackage = SQLdta.GetBoolean( 331 ); //DepositPackage
                        vVenueInfo.WaitlistPackage = SQLdta.GetBoolean( 332 ); //WaitlistPackage
                        vVenueInfo.QuotationPackage = SQLdta.GetBoolean( 333 ); //QuotationPackage
                        vVenueInfo.IgnoreDatesOnCheckInAppSearch = SQLdta.GetBoolean( 334 ); //IgnoreDatesOnCheckInAppSearch
                        vVenueInfo.PastelGLDepositCode = await DB.SQLGetString( SQLdta, 335 ); //PastelGLDepositCode
                        vVenueInfo.PastelGLDepositDescription = await DB.SQLGetString( SQLdta, 336 ); //PastelGLDepositDescription
                        // The three replication option integers default to 0 on NULL.
                        vVenueInfo.ReplicateOptionsMaster = !await SQLdta.IsDBNullAsync( 337 ) ? SQLdta.GetInt32( 337 ) : 0; //ReplicateOptionsMaster
                        vVenueInfo.ReplicateOptionsSlave1 = !await SQLdta.IsDBNullAsync( 338 ) ? SQLdta.GetInt32( 338 ) : 0; //ReplicateOptionsSlave1
                        vVenueInfo.ReplicateOptionsSlave2 = !await SQLdta.IsDBNullAsync( 339 ) ? SQLdta.GetInt32( 339 ) : 0; //ReplicateOptionsSlave2
                        vVenueInfo.CancellationPolicyConference = await DB.SQLGetString( SQLdta, 340 ); //CancellationPolicyConference
                        vVenueInfo.AdminFirstName = await DB.SQLGetString( SQLdta, 341 ); //AdminFirstName
                        vVenueInfo.AdminLastName = await DB.SQLGetString( SQLdta, 342 ); //AdminLastName
                        vVenueInfo.WebCancellationPolicy2 = await DB.SQLGetString( SQLdta, 343 ); //WebCancellationPolicy2
                        vVenueInfo.PetsPolicy = await DB.SQLGetString( SQLdta, 344 ); //PetsPolicy
                        vVenueInfo.ChildPolicy2 = await DB.SQLGetString( SQLdta, 345 ); //ChildPolicy2
                        vVenueInfo.GuestIdentification = SQLdta.GetBoolean( 346 ); //GuestIdentification
                        vVenueInfo.InformArrivalTime = SQLdta.GetBoolean( 347 ); //InformArrivalTime
                        vVenueInfo.Renovation = SQLdta.GetBoolean( 348 ); //Renovation
                        vVenueInfo.PayBeforeStay = SQLdta.GetBoolean( 349 ); //PayBeforeStay
                        vVenueInfo.SecurityDeposit = SQLdta.GetBoolean( 350 ); //SecurityDeposit
                        // Money-like values such as the security deposit, transport price and
                        // breakfast price go through SQLGetDecimal, like the rate-from values at
                        // 152 to 154.
                        vVenueInfo.SecurityDepositAmount = await DB.SQLGetDecimal( SQLdta, 351 ); //SecurityDepositAmount
                        vVenueInfo.AirportCode = await DB.SQLGetString( SQLdta, 352 ); //AirportCode
                        vVenueInfo.TransportPrice = await DB.SQLGetDecimal( SQLdta, 353 ); //TransportPrice
                        vVenueInfo.JourneyTime = await DB.SQLGetString( SQLdta, 354 ); //JourneyTime
                        vVenueInfo.TransportArranged = SQLdta.GetBoolean( 355 ); //TransportArranged
                        vVenueInfo.TransportType = await DB.SQLGetString( SQLdta, 356 ); //TransportType
                        vVenueInfo.TattooRestriction = SQLdta.GetBoolean( 357 ); //TattooRestriction
                        vVenueInfo.RenovationFrom = await DB.SQLGetDateTime( SQLdta, 358 ); //RenovationFrom
                        vVenueInfo.RenovationTo = await DB.SQLGetDateTime( SQLdta, 359 ); //RenovationTo
                        vVenueInfo.HasRestaurant = SQLdta.GetBoolean( 360 ); //HasRestaurant
                        vVenueInfo.BreakfastPrice = await DB.SQLGetDecimal( SQLdta, 361 ); //BreakfastPrice
                        vVenueInfo.ReportServers = await DB.SQLGetString( SQLdta, 362 ); //ReportServers
                        // Ordinal 363 is SdVenues.Conference_RateNameID, the third default rate
                        // alongside ordinals 38 and 124.
                        vVenueInfo.DefaultConferenceRateNameID = await DB.SQLGetId( SQLdta, 363 ); //ConferenceRateNameID
                        // A NULL calendar view defaults to 1.
                        vVenueInfo.DefaultCMSCalenderView = !await SQLdta.IsDBNullAsync( 364 ) ? SQLdta.GetInt32( 364 ) : 1;
                        vVenueInfo.EnforceOnlineMobileNo = SQLdta.GetBoolean( 365 ); //EnforceOnlineMobileNo
                        vVenueInfo.EnforceOnlineTelNo = SQLdta.GetBoolean( 366 ); //EnforceOnlineTelNo
                        vVenueInfo.EnforceOnlineAddress = SQLdta.GetBoolean( 367 ); //EnforceOnlineAddress 
                        vVenueInfo.EnforceOnlineNationality = SQLdta.GetBoolean( 368 ); //EnforceOnlineNationality
                        vVenueInfo.ShowOnlineModeOfTravel = SQLdta.GetBoolean( 369 ); //ShowOnlineModeOfTravel
                        vVenueInfo.ShowOnlineBusinessSource = SQLdta.GetBoolean( 370 ); //ShowOnlineBusinessSource
                        vVenueInfo.ShowOnlineMobileNo = SQLdta.GetBoolean( 371 ); //ShowOnlineMobileNo
                        vVenueInfo.ShowOnlineTelNo = SQLdta.GetBoolean( 372 ); //ShowOnlineTelNo
                        vVenueInfo.ShowOnlineAddress = SQLdta.GetBoolean( 373 ); //ShowOnlineAddress 
                        vVenueInfo.ShowOnlineNationality = SQLdta.GetBoolean( 374 ); //ShowOnlineNationality
                        // Ordinal 376 (ESDActive) is skipped, so the document format integers
                        // start at 377.
                        vVenueInfo.ScaleEANCode = await DB.SQLGetId( SQLdta, 375 ); //Scale_EAN_Code
                        vVenueInfo.ProformaFormat = SQLdta.GetInt32( 377 ); //ProformaFormat
                        vVenueInfo.QuotationFormat = SQLdta.GetInt32( 378 ); //QuotationFormat
                        vVenueInfo.WaitlistFormat = SQLdta.GetInt32( 379 ); //WaitlistFormat
                        vVenueInfo.DepositFormat = SQLdta.GetInt32( 380 ); //DepositFormat
                        vVenueInfo.WordInvoiceTemplate = await DB.SQLGetId( SQLdta, 381 ); //WordInvoiceTemplate
                        vVenueInfo.WordProformaTemplate = await DB.SQLGetId( SQLdta, 382 ); //WordProformaTemplate
                        vVenueInfo.WordDepositTemplate = await DB.SQLGetId( SQLdta, 383 ); //WordDepositTemplate
                        vVenueInfo.WordQuotationTemplate = await DB.SQLGetId( SQLdta, 384 ); //WordQuotationTemplate
                        vVenueInfo.WordWaitlistTemplate = await DB.SQLGetId( SQLdta, 385 ); //WordWaitlistTemplate
                        vVenueInfo.CalendarDisplay = await DB.SQLGetString( SQLdta, 386 ); //CalendarDisplay
                        vVenueInfo.ServerNo = await DB.SQLGetId( SQLdta, 387 ); //ServerNo
                        vVenueInfo.SingleGroupContact = SQLdta.GetBoolean( 388 ); //SingleGroupContact
                        vVenueInfo.PastelExpensesCode = await DB.SQLGetString( SQLdta, 389 ); //PastelExpensesCode
                        vVenueInfo.PermitActiveOutDayEnd = SQLdta.GetBoolean( 390 ); //PermitActiveOutDayEnd
                        vVenueInfo.ForceDayEndDays = await DB.SQLGetId( SQLdta, 391 ); //ForceDayEndDays
                        vVenueInfo.PastelExpensesDescription = await DB.SQLGetString( SQLdta, 392 ); //PastelExpensesDescription
                        vVenueInfo.PastelCOSCode = await DB.SQLGetString( SQLdta, 393 ); //PastelCOSCode
                        vVenueInfo.PastelCOSDescription = await DB.SQLGetString( SQLdta, 394 ); //PastelCOSDescription
                        // POSRemoteRes is built as one object from three columns. The hosted URL
                        // comes from 395 and the casual-sales flag from 396, while
                        // RemotePOSHostedVenueID is read out of sequence from ordinal 479, with
                        // NULL giving 0. This object may be replaced after the row is read when a
                        // NightsBridgeBBID is present.
                        vVenueInfo.POSRemoteRes = new POSRemoteRes { RemotePOSHostedURL = await DB.SQLGetString( SQLdta, 395 ), //RemotePOSHostedURL
                            PostCasualSales = SQLdta.GetBoolean( 396 ), //POSRemoteResPostCasualSales
                            RemotePOSHostedVenueID = !await SQLdta.IsDBNullAsync( 479 ) ? SQLdta.GetInt32( 479 ) : 0 }; //RemotePOSHostedVenueID
                        vVenueInfo.PersonalInfoAuthText = await DB.SQLGetString( SQLdta, 397 ); //PersonalInfoAuthText
                        vVenueInfo.MarketingAuthText = await DB.SQLGetString( SQLdta, 398 ); //MarketingAuthText
                        vVenueInfo.InvoiceSummarisePackagesByPax = SQLdta.GetBoolean( 399 ); //InvoiceSummarisePackagesByPax
                        // A NULL auto-cancel setting is read as false.
                        vVenueInfo.AutoCancelReservations = !await SQLdta.IsDBNullAsync( 400 ) && SQLdta.GetBoolean( 400 ); //AutoCancelReservations
                        // The meal boundaries are strings, with "HH:mm:ss" defaults: breakfast
                        // ends 10:00:00, lunch ends 17:59:59, and dinner runs from 18:00:00 to
                        // 23:59:59. With these defaults the lunch and dinner windows are one
                        // second apart.
                        vVenueInfo.BreakfastEndTime = !await SQLdta.IsDBNullAsync( 401 ) ? SQLdta.GetString( 401 ) : "10:00:00"; //BreakfastEndTime
                        vVenueInfo.LunchEndTime = !await SQLdta.IsDBNullAsync( 402 ) ? SQLdta.GetString( 402 ) : "17:59:59"; //LunchEndTime
                        vVenueInfo.DinnerStartTime = !await SQLdta.IsDBNullAsync( 403 ) ? SQLdta.GetString( 403 ) : "18:00:00"; //DinnerStartTime
                        vVenueInfo.DinnerEndTime = !await SQLdta.IsDBNullAsync( 404 ) ? SQLdta.GetString( 404 ) : "23:59:59"; //DinnerEndTime
                        vVenueInfo.PostSummaryTotals = SQLdta.GetBoolean( 405 ); //PostSummaryTotals
                        // The Pastel GUIDs default to Guid.Empty on NULL.
                        vVenueInfo.PastelDebtorControlGuid = !await SQLdta.IsDBNullAsync( 406 ) ? SQLdta.GetGuid( 406 ) : Guid.Empty; //PastelDebtorControlGuid
                        vVenueInfo.PastelCashSaleGuid = !await SQLdta.IsDBNullAsync( 407 ) ? SQLdta.GetGuid( 407 ) : Guid.Empty; //PastelCashSaleGuid
                        vVenueInfo.PastelAccommodationTaxItemCode = await DB.SQLGetString( SQLdta, 408 ); //PastelAccommodationTaxItemCode
                        vVenueInfo.PastelSupplierItemGuid = !await SQLdta.IsDBNullAsync( 409 ) ? SQLdta.GetGuid( 409 ) : Guid.Empty; //PastelSupplierItemGuid
                        vVenueInfo.PastelCreateItemGuid = !await SQLdta.IsDBNullAsync( 410 ) ? SQLdta.GetGuid( 410 ) : Guid.Empty; //PastelCreateItemGuid
                        vVenueInfo.BookingComVenueName = await DB.SQLGetString( SQLdta, 411 ); //BookingComVenueName
                        vVenueInfo.SecurityDepositCollectMethod = await DB.SQLGetString( SQLdta, 412 ); //SecurityDepositCollectMethod
                        vVenueInfo.SecurityDepositCollectWhen = await DB.SQLGetString( SQLdta, 413 ); //SecurityDepositCollectWhen
                        // The security deposit day count uses SQLGetId, while the collect and
                        // return method and timing fields are free text.
                        vVenueInfo.SecurityDepositCollectNumDays = await DB.SQLGetId( SQLdta, 414 ); //SecurityDepositCollectNumDays
                        vVenueInfo.SecurityDepositReturnMethod = await DB.SQLGetString( SQLdta, 415 ); //SecurityDepositReturnMethod
                        vVenueInfo.SecurityDepositReturnWhen = await DB.SQLGetString( SQLdta, 416 ); //SecurityDepositReturnWhen
                        vVenueInfo.EnforceOnlineIDPassport = SQLdta.GetBoolean( 417 ); //EnforceOnlineIDPassport
                        vVenueInfo.ShowOnlineIDPassport = SQLdta.GetBoolean( 418 ); //ShowOnlineIDPassport
                        // Ordinal 420 (AllowDuplicateKeyCards) is skipped next, as the bare
                        // comment below marks.
                        vVenueInfo.PastelPayoutSuppAccountID = await DB.SQLGetLongId( SQLdta, 419 ); //PastelPayoutSuppAccountID
                        //AllowDuplicateKeyCards
                        vVenueInfo.ShowRatePDF = SQLdta.GetBoolean( 421 ); //ShowRatePDF
                        // The PayGate company ID and the Zapper merchant and site IDs use
                        // SQLGetLongId. The Zapper port and currency use SQLGetId.
                        vVenueInfo.PayGateCompanyID = await DB.SQLGetLongId( SQLdta, 422 ); //PayGateCompanyID
                        vVenueInfo.PayGatePassword = await DB.SQLGetString( SQLdta, 423 ); //PayGatePassword
                        vVenueInfo.CMSAutomateConfChg = SQLdta.GetBoolean( 424 ); //CMSAutomateConfChg
                        vVenueInfo.ZapperMerchantID = await DB.SQLGetLongId( SQLdta, 425 ); //ZapperMerchantID
                        vVenueInfo.ZapperIP = await DB.SQLGetString( SQLdta, 426 ); //ZapperIP
                        vVenueInfo.ZapperPort = await DB.SQLGetId( SQLdta, 427 ); //ZapperPort
                        // The Zapper token and key are GUIDs that become Guid.Empty on NULL.
                        // Ordinals 432 and 434 are skipped around
                        // AllocateSupervisorPaymentsToWaiter.
                        vVenueInfo.ZapperToken = await SQLdta.IsDBNullAsync( 428 ) ? Guid.Empty : SQLdta.GetGuid( 428 ); //ZapperToken
                        vVenueInfo.ZapperKey = await SQLdta.IsDBNullAsync( 429 ) ? Guid.Empty : SQLdta.GetGuid( 429 ); //ZapperKey
                        vVenueInfo.ZapperCurrencyID = await DB.SQLGetId( SQLdta, 430 ); //ZapperCurrencyID
                        vVenueInfo.ZapperSiteID = await DB.SQLGetLongId( SQLdta, 431 ); //ZapperSiteID
                        //AutoMoveTempBookings
                        vVenueInfo.AllocateSupervisorPaymentsToWaiter = SQLdta.GetBoolean( 433 ); //AllocateSupervisorPaymentsToWaiter
                        //BDCReviewUserID

                        vVenueInfo.ReviewTotalScore = !await SQLdta.IsDBNullAsync( 435 ) ? (float) SQLdta.GetValue( 435 ) : 0.0f; //ReviewTotalScore
                        // The review scores use GetValue with a (float) cast. That cast is an
                        // unboxing conversion, so the column must surface as a CLR float (SQL
                        // real); a double or decimal would throw InvalidCastException. NULL gives
                        // 0.0. Ordinal 440 (PreventNonZeroCutCard) is skipped after the five
                        // scores.
                        vVenueInfo.ReviewCleanScore = !await SQLdta.IsDBNullAsync( 436 ) ? (float) SQLdta.GetValue( 436 ) : 0.0f; //ReviewCleanScore
                        vVenueInfo.ReviewLocationScore = !await SQLdta.IsDBNullAsync( 437 ) ? (float) SQLdta.GetValue( 437 ) : 0.0f; //ReviewLocationScore
                        vVenueInfo.ReviewComfortScore = !await SQLdta.IsDBNullAsync( 438 ) ? (float) SQLdta.GetValue( 438 ) : 0.0f; //ReviewComfortScore
                        vVenueInfo.ReviewValueScore = !await SQLdta.IsDBNullAsync( 439 ) ? (float) SQLdta.GetValue( 439 ) : 0.0f; //ReviewValueScore

                        // Skip field 440

                        vVenueInfo.EmployeeDoNotify = !await SQLdta.IsDBNullAsync( 441 ) && SQLdta.GetBoolean( 441 ); //EmployeeDoNotify
                        // NULL is mapped to -1 before SQLGetId is called. The same -1 default is
                        // used for the confirmation document IDs, the notify group ID and the HTML
                        // document IDs below.
                        vVenueInfo.EmployeeNotifyID = await SQLdta.IsDBNullAsync( 442 ) ? -1 : await DB.SQLGetId( SQLdta, 442 ); //EmployeeNotifyID

                        vVenueInfo.AutoSendAccomConfirmation = !await SQLdta.IsDBNullAsync( 443 ) && SQLdta.GetBoolean( 443 ); //AutoSendAccomConfirmation
                        vVenueInfo.AutoSendConfConfirmation = !await SQLdta.IsDBNullAsync( 444 ) && SQLdta.GetBoolean( 444 ); //AutoSendConfConfirmation
                        vVenueInfo.AutoInvoiceBanking = !await SQLdta.IsDBNullAsync( 445 ) && SQLdta.GetBoolean( 445 ); //AutoInvoiceBanking
                        vVenueInfo.AutoInvoicePackage = !await SQLdta.IsDBNullAsync( 446 ) && SQLdta.GetBoolean( 446 ); //AutoInvoicePackage
                        vVenueInfo.AutoInvoiceCancel = !await SQLdta.IsDBNullAsync( 447 ) && SQLdta.GetBoolean( 447 ); //AutoInvoiceCancel
                        // The text fields in this later group check NULL themselves and use ""
                        // before calling SQLGetString.
                        vVenueInfo.BookingcomMessage = await SQLdta.IsDBNullAsync( 448 ) ? "" : await DB.SQLGetString( SQLdta, 448 ); //BookingcomMessage

                        // Each of the four confirmation document IDs defaults to -1 on NULL.
                        vVenueInfo.ConfirmGuestDocumentID = await SQLdta.IsDBNullAsync( 449 ) ? -1 : await DB.SQLGetId( SQLdta, 449 ); //ConfirmGuestDocumentID
                        vVenueInfo.ConfirmCompanyDocumentID = await SQLdta.IsDBNullAsync( 450 ) ? -1 : await DB.SQLGetId( SQLdta, 450 ); //ConfirmCompanyDocumentID
                        vVenueInfo.ConfirmGroupGuestDocumentID = await SQLdta.IsDBNullAsync( 451 ) ? -1 : await DB.SQLGetId( SQLdta, 451 ); //ConfirmGroupGuestDocumentID
                        vVenueInfo.ConfirmGroupCompanyDocumentID = await SQLdta.IsDBNullAsync( 452 ) ? -1 : await DB.SQLGetId( SQLdta, 452 ); //ConfirmGroupCompanyDocumentID
                        vVenueInfo.DoAutoSendDocs = !await SQLdta.IsDBNullAsync( 453 ) && SQLdta.GetBoolean( 453 ); //DoAutoSendDocs
                        vVenueInfo.OnlineReservationText = await SQLdta.IsDBNullAsync( 454 ) ? "" : await DB.SQLGetString( SQLdta, 454 ); //OnlineReservationText
                        vVenueInfo.ManualReservationText = await SQLdta.IsDBNullAsync( 455 ) ? "" : await DB.SQLGetString( SQLdta, 455 ); //ManualReservationText
                        vVenueInfo.SaveCancelAsNoShow = !await SQLdta.IsDBNullAsync( 456 ) && SQLdta.GetBoolean( 456 ); //SaveCancelAsNoShow

                        // Skip fields 457 - 463

                        vVenueInfo.CheckInEmailSubject = await SQLdta.IsDBNullAsync( 464 ) ? "" : await DB.SQLGetString( SQLdta, 464 ); //CheckInEmailSubject
                        // The gap before the check-in texts covers the ESD device columns. Both
                        // the check-in subject and body default to "" on NULL.
                        vVenueInfo.CheckInEmailSMSBody = await SQLdta.IsDBNullAsync( 465 ) ? "" : await DB.SQLGetString( SQLdta, 465 ); //CheckInEmailSMSBody
                        // CurrencyNumber falls back to 710 on NULL. This numeric code, not the
                        // CurrencySymbol column at ordinal 9, is what the symbol is derived from
                        // on the next line.
                        vVenueInfo.CurrencyNumber = !await SQLdta.IsDBNullAsync( 466 ) ? SQLdta.GetInt32( 466 ) : 710; //ZAR equiv
                        // The symbol comes from the cached currency-code table, keyed by
                        // CurrencyNumber. If the cache has no entry for the number, the result is
                        // whatever GetSymbol returns.
                        vVenueInfo.CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol( vVenueInfo.CurrencyNumber ); //ZAR equiv
                        vVenueInfo.ForeignCurrencyID = await DB.SQLGetId( SQLdta, 467 ); //ForeignCurrencyID
                        // The foreign currency name is looked up only when the ID is positive. An
                        // ID of 0 or below gives an empty string without calling SdhCurrency.
                        vVenueInfo.ForeignCurrencyName = vVenueInfo.ForeignCurrencyID > 0 ? 
                            SdhCurrency.GetCurrencyName(vVenueInfo.ForeignCurrencyID) : string.Empty;
                        vVenueInfo.PreOrderProductsOnCheckInApp = !await SQLdta.IsDBNullAsync( 468 ) && SQLdta.GetBoolean( 468 ); //PreOrderProductsOnCheckInApp
                        vVenueInfo.PreCheckInMessage = await SQLdta.IsDBNullAsync( 469 ) ? "" : await DB.SQLGetString( SQLdta, 469 ); //PreCheckInMessage
                        vVenueInfo.EnforcePhotoMessage = await SQLdta.IsDBNullAsync( 470 ) ? "" : await DB.SQLGetString( SQLdta, 470 ); //EnforcePhotoMessage
                        vVenueInfo.EnforceImageMessage = await SQLdta.IsDBNullAsync( 471 ) ? "" : await DB.SQLGetString( SQLdta, 471 ); //EnforceImageMessage
                        vVenueInfo.PhotoButtonText = await SQLdta.IsDBNullAsync( 472 ) ? "" : await DB.SQLGetString( SQLdta, 472 ); //PhotoButtonText
                        vVenueInfo.AttachPhotoButtonText = await SQLdta.IsDBNullAsync( 473 ) ? "" : await DB.SQLGetString( SQLdta, 473 ); //AttachPhotoButtonText
                        vVenueInfo.AccountingCompanyName = await SQLdta.IsDBNullAsync( 474 ) ? "" : await DB.SQLGetString( SQLdta, 474 ); //AccountingCompanyName
                        vVenueInfo.EmployeeGroupDoNotify = !await SQLdta.IsDBNullAsync( 475 ) && SQLdta.GetBoolean( 475 ); //EmployeeGroupDoNotify
                        // The notify group ID defaults to -1 on NULL, like EmployeeNotifyID.
                        vVenueInfo.EmployeeNotifyGroupID = await SQLdta.IsDBNullAsync( 476 ) ? -1 : await DB.SQLGetId( SQLdta, 476 ); //EmployeeNotifyGroupID
                        // ShowAvailability and AllowPayLater are unguarded reads and must be
                        // non-null. Ordinal 479 was already read inside the POSRemoteRes
                        // initializer.
                        vVenueInfo.ShowAvailability = SQLdta.GetBoolean( 477 ); //ShowAvailability
                        vVenueInfo.AllowPayLater = SQLdta.GetBoolean( 478 ); //AllowPayLater
                        vVenueInfo.ManagePOSGratuities = !await SQLdta.IsDBNullAsync( 480 ) && SQLdta.GetBoolean( 480 ); //ManagePOSGratuities
                        vVenueInfo.ManageRESGratuities = !await SQLdta.IsDBNullAsync( 481 ) && SQLdta.GetBoolean( 481 ); //ManageRESGratuities
                        vVenueInfo.GoogleMapsPin = await SQLdta.IsDBNullAsync( 482 ) ? "" : await DB.SQLGetString( SQLdta, 482 ); //GoogleMapsPin
                        vVenueInfo.InvoiceStandardSummary = !await SQLdta.IsDBNullAsync( 483 ) && SQLdta.GetBoolean( 483 ); //InvoiceStandardSummary
                        vVenueInfo.InvoiceArrivalDepartDateCheck = !await SQLdta.IsDBNullAsync( 484 ) && SQLdta.GetBoolean( 484 ); //InvoiceArrivalDepartDateCheck
                        vVenueInfo.InvoiceRoomOption = !await SQLdta.IsDBNullAsync( 485 ) && SQLdta.GetBoolean( 485 ); //InvoiceRoomOption
                        vVenueInfo.InvoicePerPerson = !await SQLdta.IsDBNullAsync( 486 ) && SQLdta.GetBoolean( 486 ); //InvoicePerPerson
                        vVenueInfo.InvoicePerNight = !await SQLdta.IsDBNullAsync( 487 ) && SQLdta.GetBoolean( 487 ); //InvoicePerNight
                        vVenueInfo.EGuestMessage = await SQLdta.IsDBNullAsync( 488 ) ? "" : await DB.SQLGetString( SQLdta, 488 ); //EGuestMessage
                        vVenueInfo.NightsBridgeBBID = await SQLdta.IsDBNullAsync( 489 ) ? "" : await DB.SQLGetString( SQLdta, 489 ); //NightsBridgeBBID
                        vVenueInfo.PreCheckInHTMLDocID = await SQLdta.IsDBNullAsync( 490 ) ? -1 : await DB.SQLGetId( SQLdta, 490 ); //PreCheckInHTMLDocID
                        vVenueInfo.AutomatedNotifyEmail1 = await SQLdta.IsDBNullAsync( 491 ) ? "" : await DB.SQLGetString( SQLdta, 491 ); //AutomatedNotifyEmail1
                        vVenueInfo.AutomatedNotifyEmail2 = await SQLdta.IsDBNullAsync( 492 ) ? "" : await DB.SQLGetString( SQLdta, 492 ); //AutomatedNotifyEmail2
                        // This flips the NULL rule. With ||, a NULL makes SetIntCatTaxed true
                        // without reading the column, while the && lines around it make NULL
                        // false. Example: NULL gives true, 0 gives false and 1 gives true.
                        vVenueInfo.SetIntCatTaxed = await SQLdta.IsDBNullAsync( 493 ) || SQLdta.GetBoolean( 493 ); //SetIntCatTaxed
                        // The casual and debtor invoice and proforma flags at 494 to 505 default
                        // to false on NULL.
                        vVenueInfo.CasualInvoiceBanking = !await SQLdta.IsDBNullAsync( 494 ) && SQLdta.GetBoolean( 494 ); //CasualInvoiceBanking
                        vVenueInfo.CasualInvoicePackage = !await SQLdta.IsDBNullAsync( 495 ) && SQLdta.GetBoolean( 495 ); //CasualInvoicePackage
                        vVenueInfo.CasualInvoiceCancel = !await SQLdta.IsDBNullAsync( 496 ) && SQLdta.GetBoolean( 496 ); //CasualInvoiceCancel
                        vVenueInfo.CasualProformaBanking = !await SQLdta.IsDBNullAsync( 497 ) && SQLdta.GetBoolean( 497 ); //CasualProformaBanking
                        vVenueInfo.CasualProformaPackage = !await SQLdta.IsDBNullAsync( 498 ) && SQLdta.GetBoolean( 498 ); //CasualProformaPackage
                        vVenueInfo.CasualProformaCancel = !await SQLdta.IsDBNullAsync( 499 ) && SQLdta.GetBoolean( 499 ); //CasualProformaCancel
                        vVenueInfo.DebtorInvoiceBanking = !await SQLdta.IsDBNullAsync( 500 ) && SQLdta.GetBoolean( 500 ); //DebtorInvoiceBanking
                        vVenueInfo.DebtorInvoicePackage = !await SQLdta.IsDBNullAsync( 501 ) && SQLdta.GetBoolean( 501 ); //DebtorInvoicePackage
                        vVenueInfo.DebtorInvoiceCancel = !await SQLdta.IsDBNullAsync( 502 ) && SQLdta.GetBoolean( 502 ); //DebtorInvoiceCancel
                        vVenueInfo.DebtorProformaBanking = !await SQLdta.IsDBNullAsync( 503 ) && SQLdta.GetBoolean( 503 ); //DebtorProformaBanking
                        vVenueInfo.DebtorProformaPackage = !await SQLdta.IsDBNullAsync( 504 ) && SQLdta.GetBoolean( 504 ); //DebtorProformaPackage
                        vVenueInfo.DebtorProformaCancel = !await SQLdta.IsDBNullAsync( 505 ) && SQLdta.GetBoolean( 505 ); //DebtorProformaCancel
                        vVenueInfo.GoogleHotelPropertyName = await SQLdta.IsDBNullAsync( 506 ) ? "" : await DB.SQLGetString( SQLdta, 506 ); //GoogleHotelPropertyName
                        vVenueInfo.GoogleHotelActivated = !await SQLdta.IsDBNullAsync( 507 ) && SQLdta.GetBoolean( 507 ); //GoogleHotelActivated
                        vVenueInfo.GoogleHotelLinked = !await SQLdta.IsDBNullAsync( 508 ) && SQLdta.GetBoolean( 508 ); //GoogleHotelLinked
                        // DisplayUnitsLeft has no NULL guard.
                        vVenueInfo.DisplayUnitsLeft = SQLdta.GetBoolean( 509 ); //DisplayUnitsLeft
                        vVenueInfo.TelMobile = await DB.SQLGetString( SQLdta, 510 ); //TelMobile 
                        // AutoInvPostedDebtorsFromPOS, and the conference document flags from 558
                        // on, use DB.SQLGetBoolean instead of the reader's GetBoolean, so their
                        // NULL handling comes from that helper.
                        vVenueInfo.AutoInvPostedDebtorsFromPOS = await DB.SQLGetBoolean( SQLdta, 511 ); //AutoInvPostedDebtorsFromPOS
                        vVenueInfo.PastelDeliveryCode = await SQLdta.IsDBNullAsync( 512 ) ? "" : await DB.SQLGetString( SQLdta, 512 ); //PastelDeliveryCode
                        vVenueInfo.PastelDeliveryDescription = await SQLdta.IsDBNullAsync( 513 ) ? "" : await DB.SQLGetString( SQLdta, 513 ); //PastelDeliveryDescription
                        // The delivery, supplier discount and deposit IDs default to -1 on NULL,
                        // but PastelCatDeposit and PastelRCDepositID at 525 and 526 default to 0.
                        // A check for an unset value has to use the right default for each field.
                        vVenueInfo.PastelDeliveryID = await SQLdta.IsDBNullAsync( 514 ) ? -1 : await DB.SQLGetLongId( SQLdta, 514 ); //PastelDeliveryID
                        vVenueInfo.PastelDeliveryGuid = await SQLdta.IsDBNullAsync( 515 ) ? Guid.Empty : await DB.SQLGetGuid( SQLdta, 515 ); //PastelDeliveryGuid
                        vVenueInfo.PastelSupDiscCode = await SQLdta.IsDBNullAsync( 516 ) ? "" : await DB.SQLGetString( SQLdta, 516 ); //PastelSupDiscCode
                        vVenueInfo.PastelSupDiscDescription = await SQLdta.IsDBNullAsync( 517 ) ? "" : await DB.SQLGetString( SQLdta, 517 ); //PastelSupDiscDescription
                        vVenueInfo.PastelSupDiscID = await SQLdta.IsDBNullAsync( 518 ) ? -1 : await DB.SQLGetLongId( SQLdta, 518 ); //PastelSupDiscID
                        vVenueInfo.PastelSupDiscGuid = await SQLdta.IsDBNullAsync( 519 ) ? Guid.Empty : await DB.SQLGetGuid( SQLdta, 519 ); //PastelSupDiscGuid
                        vVenueInfo.PastelDepositID = await SQLdta.IsDBNullAsync( 520 ) ? -1 : await DB.SQLGetLongId( SQLdta, 520 ); //PastelDepositID
                        vVenueInfo.PastelDepositGuid = await SQLdta.IsDBNullAsync( 521 ) ? Guid.Empty : await DB.SQLGetGuid( SQLdta, 521 ); //PastelDepositGuid
                        // A NULL AutoLogoutTime gives 30.
                        vVenueInfo.AutoLogoutTime = await SQLdta.IsDBNullAsync( 522 ) ? 30 : await DB.SQLGetId( SQLdta, 522 ); //AutoLogoutTime
                        // PostPaymentsSummary also treats NULL as true, like SetIntCatTaxed.
                        vVenueInfo.PostPaymentsSummary = await SQLdta.IsDBNullAsync( 523 ) || SQLdta.GetBoolean( 523 ); //PostPaymentsSummary
                        vVenueInfo.SupplierPrefix = await SQLdta.IsDBNullAsync( 524 ) ? "" : await DB.SQLGetString( SQLdta, 524 ); //SupplierPrefix
                        vVenueInfo.PastelCatDeposit = await SQLdta.IsDBNullAsync( 525 ) ? 0 : await DB.SQLGetLongId( SQLdta, 525 ); //PastelCatDeposit
                        vVenueInfo.PastelRCDepositID = await SQLdta.IsDBNullAsync( 526 ) ? 0 : await DB.SQLGetLongId( SQLdta, 526 ); //PastelRCDepositID
                        vVenueInfo.PastelRCDepositCode = await SQLdta.IsDBNullAsync( 527 ) ? "" : await DB.SQLGetString( SQLdta, 527 ); //PastelRCDepositCode
                        vVenueInfo.PastelRCDepositDescription = await SQLdta.IsDBNullAsync( 528 ) ? "" : await DB.SQLGetString( SQLdta, 528 ); //PastelRCDepositDescription
                        // The company and guest statement banking and cancel flags at 529 to 532
                        // are unguarded.
                        vVenueInfo.CompanyStatementBanking = SQLdta.GetBoolean( 529 ); //CompanyStatementBanking
                        vVenueInfo.CompanyStatementCancel = SQLdta.GetBoolean( 530 ); //CompanyStatementCancel
                        vVenueInfo.GuestStatementBanking = SQLdta.GetBoolean( 531 ); //GuestStatmentBanking
                        vVenueInfo.GuestStatementCancel = SQLdta.GetBoolean( 532 ); //GuestStatmentCancel     
                        // AccountingAnalysisTypeID is held as a string, not an integer ID, and
                        // defaults to "" on NULL.
                        vVenueInfo.AccountingAnalysisTypeID = await SQLdta.IsDBNullAsync( 533 ) ? "" : await DB.SQLGetString( SQLdta, 533 ); //AccountingAnalysisTypeID
                        vVenueInfo.AccAnalysisTypeDescription = await SQLdta.IsDBNullAsync( 534 ) ? "" : await DB.SQLGetString( SQLdta, 534 ); //AccountingAnalysisTypeDescription
                        vVenueInfo.MapByCategory = SQLdta.GetBoolean( 535 ); //MapByCategory
                        vVenueInfo.MapBySubCategory = SQLdta.GetBoolean( 536 ); //MapBySubCategory
                        vVenueInfo.MapRevCentres = SQLdta.GetBoolean( 537 ); //MapRevCentres
                        vVenueInfo.SendGuestConfirmationSMS = SQLdta.GetBoolean( 538 ); //SendGuestConfirmationSMS
                        vVenueInfo.SendVenueConfirmationSMS = SQLdta.GetBoolean( 539 ); //SendVenueConfirmationSMS
                        // A NULL SMSConfNumbers falls back to ordinal 234, the same column that
                        // fills TelBusiness. Example: with this column NULL and a business number
                        // stored, both properties end up with that number. An empty string stored
                        // here is kept and does not fall back.
                        vVenueInfo.SMSConfNumbers = await SQLdta.IsDBNullAsync( 540 ) ? await DB.SQLGetString( SQLdta, 234 ) : await DB.SQLGetString( SQLdta, 540 ); //SMSConfNumbers
                        vVenueInfo.PastelPurchasesTaxItemCode = await SQLdta.IsDBNullAsync( 541 ) ? "" : await DB.SQLGetString( SQLdta, 541 ); //PastelPurchasesTaxItemCode
                        vVenueInfo.EnforceIDNo = SQLdta.GetBoolean( 542 ); //EnforceIDNo
                        vVenueInfo.EnforcePassportNo = SQLdta.GetBoolean( 543 ); //EnforcePassportNo
                        vVenueInfo.InvoiceGuestName = !await SQLdta.IsDBNullAsync( 544 ) && SQLdta.GetBoolean( 544 ); //InvoiceGuestName
                        vVenueInfo.GoogleTagID = await SQLdta.IsDBNullAsync( 545 ) ? "" : await DB.SQLGetString( SQLdta, 545 ); //GoogleTagID
                        vVenueInfo.PastelPurchasesTaxItemID = await SQLdta.IsDBNullAsync( 546 ) ? 0 : await DB.SQLGetLongId( SQLdta, 546 ); //PastelPurchasesTaxItemID
                        vVenueInfo.PastelLongStayTaxItemCode = await SQLdta.IsDBNullAsync( 547 ) ? "" : await DB.SQLGetString( SQLdta, 547 ); //PastelLongStayTaxItemCode
                        vVenueInfo.PastelLongStayTaxItemID = await SQLdta.IsDBNullAsync( 548 ) ? 0 : await DB.SQLGetLongId( SQLdta, 548 ); //PastelLongStayTaxItemID
                        vVenueInfo.PastelExpensesTaxItemCode = await SQLdta.IsDBNullAsync( 549 ) ? "" : await DB.SQLGetString( SQLdta, 549 ); //PastelExpensesTaxItemCode
                        vVenueInfo.PastelExpensesTaxItemID = await SQLdta.IsDBNullAsync( 550 ) ? 0 : await DB.SQLGetLongId( SQLdta, 550 ); //PastelExpensesTaxItemID
                        vVenueInfo.EnforceMFA = !await SQLdta.IsDBNullAsync( 551 ) && SQLdta.GetBoolean( 551 ); //EnforceMFA
                        // EGuestEmailSubject has no NULL pre-check, unlike the text fields around
                        // it.
                        vVenueInfo.EGuestEmailSubject = await DB.SQLGetString( SQLdta, 552 ); //EGuestEmailSubject
                        vVenueInfo.PastelCreateItemCode = await SQLdta.IsDBNullAsync( 553 ) ? "" : await DB.SQLGetString( SQLdta, 553 ); //PastelCreateItemCode
                        vVenueInfo.PastelCreateItemDescription = await SQLdta.IsDBNullAsync( 554 ) ? "" : await DB.SQLGetString( SQLdta, 554 ); //PastelCreateItemDescription
                        vVenueInfo.ProcessVirtualCards = SQLdta.GetBoolean( 555 ); //ProcessVirtualCards
                        vVenueInfo.ProcessCreditCards = SQLdta.GetBoolean( 556 ); //ProcessCreditCards
                        // TimeZoneID is copied as stored, with no parsing here.
                        vVenueInfo.TimeZoneID = await DB.SQLGetString( SQLdta, 557 ); //TimeZoneID
                        // Writes the venue's time zone into the static Methods.mTimeZoneID as a
                        // side effect. Every Load that reads a row overwrites it, so loading a
                        // second venue changes the value for anything that reads that field.
                        Methods.mTimeZoneID = vVenueInfo.TimeZoneID;
                        // The conference document flags from 558 to 582 come in Banking, Package
                        // and Cancel triples per document type. The statements have only Banking
                        // and Cancel.
                        vVenueInfo.ConfInvoiceBanking = await DB.SQLGetBoolean( SQLdta, 558 ); //ConfInvoiceBanking
                        vVenueInfo.ConfInvoicePackage = await DB.SQLGetBoolean( SQLdta, 559 ); //ConfInvoicePackage
                        vVenueInfo.ConfInvoiceCancel = await DB.SQLGetBoolean( SQLdta, 560 ); //ConfInvoiceCancel                        
                        vVenueInfo.ConfProformaBanking = await DB.SQLGetBoolean( SQLdta, 561 ); //ConfProformaBanking
                        vVenueInfo.ConfProformaPackage = await DB.SQLGetBoolean( SQLdta, 562 ); //ConfProformaPackage
                        vVenueInfo.ConfProformaCancel = await DB.SQLGetBoolean( SQLdta, 563 ); //ConfProformaCancel                        
                        vVenueInfo.ConfWaitlistBanking = await DB.SQLGetBoolean( SQLdta, 564 ); //ConfWaitlistBanking
                        vVenueInfo.ConfWaitlistPackage = await DB.SQLGetBoolean( SQLdta, 565 ); //ConfWaitlistPackage
                        vVenueInfo.ConfWaitlistCancel = await DB.SQLGetBoolean( SQLdta, 566 ); //ConfWaitlistCancel                        
                        vVenueInfo.ConfQuotationBanking = await DB.SQLGetBoolean( SQLdta, 567 ); //ConfQuotationBanking
                        vVenueInfo.ConfQuotationPackage = await DB.SQLGetBoolean( SQLdta, 568 ); //ConfQuotationPackage
                        vVenueInfo.ConfQuotationCancel = await DB.SQLGetBoolean( SQLdta, 569 ); //ConfQuotationCancel                        
                        vVenueInfo.ConfDebtorInvoiceBanking = await DB.SQLGetBoolean( SQLdta, 570 ); //ConfDebtorInvoiceBanking
                        vVenueInfo.ConfDebtorInvoicePackage = await DB.SQLGetBoolean( SQLdta, 571 ); //ConfDebtorInvoicePackage
                        vVenueInfo.ConfDebtorInvoiceCancel = await DB.SQLGetBoolean( SQLdta, 572 ); //ConfDebtorInvoiceCancel                        
                        vVenueInfo.ConfDebtorProformaBanking = await DB.SQLGetBoolean( SQLdta, 573 ); //ConfDebtorProformaBanking
                        vVenueInfo.ConfDebtorProformaPackage = await DB.SQLGetBoolean( SQLdta, 574 ); //ConfDebtorProformaPackage
                        vVenueInfo.ConfDebtorProformaCancel = await DB.SQLGetBoolean( SQLdta, 575 ); //ConfDebtorProformaCancel                        
                        vVenueInfo.ConfCompanyStatementBanking = await DB.SQLGetBoolean( SQLdta, 576 ); //ConfCompanyStatementBanking
                        vVenueInfo.ConfCompanyStatementCancel = await DB.SQLGetBoolean( SQLdta, 577 ); //ConfCompanyStatementCancel                        
                        vVenueInfo.ConfGuestStatementBanking = await DB.SQLGetBoolean( SQLdta, 578 ); //ConfGuestStatementBanking
                        vVenueInfo.ConfGuestStatementCancel = await DB.SQLGetBoolean( SQLdta, 579 ); //ConfGuestStatementCancel                        
                        vVenueInfo.ConfDepositBanking = await DB.SQLGetBoolean( SQLdta, 580 ); //ConfDepositBanking
                        vVenueInfo.ConfDepositPackage = await DB.SQLGetBoolean( SQLdta, 581 ); //ConfDepositPackage
                        vVenueInfo.ConfDepositCancel = await DB.SQLGetBoolean( SQLdta, 582 ); //ConfDepositCancel
                        vVenueInfo.EnforceInHouseTablePosting = await DB.SQLGetBoolean( SQLdta, 583 ); //EnforceInHouseTablePosting
                        // IsHybridDB and DocumentViewerEditor also go through SQLGetBoolean.
                        vVenueInfo.IsHybridDB = await DB.SQLGetBoolean( SQLdta, 584 ); //IsHybridDB
                        vVenueInfo.DocumentViewerEditor = await DB.SQLGetBoolean( SQLdta, 585 ); //DocumentViewerEditor
                        vVenueInfo.ThemeCSS = await DB.SQLGetString( SQLdta, 586 ); //ThemeCSS
                        vVenueInfo.ThemeMetadata = await DB.SQLGetString( SQLdta, 587 ); //ThemeMetadata
                        // The theme background image ID defaults to -1 on NULL.
                        vVenueInfo.ThemeBackgroundImageID = await SQLdta.IsDBNullAsync( 588 ) ? -1 : await DB.SQLGetId( SQLdta, 588 ); //Theme_Background_ImageID
                        // The note-creation flags and the credit note flags at 589 to 599 default
                        // to false on NULL. From 594 on, plain and conference variants alternate.
                        vVenueInfo.CreateNoteOnGuestPreCheckIn = !await SQLdta.IsDBNullAsync( 589 ) && SQLdta.GetBoolean(589); //CreateNoteOnGuestPreCheckIn
                        vVenueInfo.CreateNoteOnEGuestFormComplete = !await SQLdta.IsDBNullAsync( 590 ) && SQLdta.GetBoolean( 590 ); //CreateNoteOnEGuestFormComplete
                        vVenueInfo.CreateNoteOnManualPayment = !await SQLdta.IsDBNullAsync( 591 ) && SQLdta.GetBoolean( 591 ); //CreateNoteOnManualPayment
                        vVenueInfo.PreCheckInIntroductionText = await SQLdta.IsDBNullAsync( 592 ) ? "" : await DB.SQLGetString( SQLdta, 592 ); //PreCheckInIntroductionText
                        vVenueInfo.EGuestIntroductionText = await SQLdta.IsDBNullAsync( 593 ) ? "" : await DB.SQLGetString( SQLdta, 593 ); //EGuestIntroductionText
                        vVenueInfo.CreditNoteBanking = !await SQLdta.IsDBNullAsync( 594 ) && SQLdta.GetBoolean( 594 ); //CreditNoteBanking
                        vVenueInfo.ConfCreditNoteBanking = !await SQLdta.IsDBNullAsync( 595 ) && SQLdta.GetBoolean( 595 ); //ConfCreditNoteBanking
                        vVenueInfo.CreditNotePackage = !await SQLdta.IsDBNullAsync( 596 ) && SQLdta.GetBoolean( 596 ); //CreditNotePackage
                        vVenueInfo.ConfCreditNotePackage = !await SQLdta.IsDBNullAsync( 597 ) && SQLdta.GetBoolean( 597 ); //ConfCreditNotePackage
                        vVenueInfo.CreditNoteCancel = !await SQLdta.IsDBNullAsync( 598 ) && SQLdta.GetBoolean( 598 ); //CreditNoteCancel
                        vVenueInfo.ConfCreditNoteCancel = !await SQLdta.IsDBNullAsync( 599 ) && SQLdta.GetBoolean( 599 ); //ConfCreditNoteCancel
                        vVenueInfo.ProfilesHeaderText = await SQLdta.IsDBNullAsync( 600 ) ? "" : await DB.SQLGetString( SQLdta, 600 ); //ProfilesHeaderText
                        vVenueInfo.PreOrderProductsHeaderText = await SQLdta.IsDBNullAsync( 601 ) ? "" : await DB.SQLGetString( SQLdta, 601 ); //PreOrderProductsHeaderText

                        // InvoicePrefix defaults to an empty string on NULL.
                        vVenueInfo.InvoicePrefix = await SQLdta.IsDBNullAsync(602)? "" : await DB.SQLGetString(SQLdta, 602); //InvoicePrefix
                        vVenueInfo.OPAgentMayConfirmFolio = !await SQLdta.IsDBNullAsync( 603 ) && SQLdta.GetBoolean( 603 ); //OPAgentMayConfirmFolio
                        vVenueInfo.ViewBrochureText = await SQLdta.IsDBNullAsync( 604 ) ? "" : await DB.SQLGetString( SQLdta, 604 ); //ViewBrochureText
                        vVenueInfo.ShowReviewSidebar = !await SQLdta.IsDBNullAsync( 605 ) && SQLdta.GetBoolean( 605 ); //ShowReviewSidebar
                        vVenueInfo.ShowVenueContactLocation = !await SQLdta.IsDBNullAsync( 606 ) && SQLdta.GetBoolean( 606 ); //ShowVenueContactLocation
                        // These three reads check for NULL with the synchronous IsDBNull instead
                        // of IsDBNullAsync. The results are the same: "" or -1 on NULL.
                        vVenueInfo.GroupPreCheckInEmailAndSmsBody = SQLdta.IsDBNull( 607 ) ? "" : await DB.SQLGetString(SQLdta, 607); //GroupPreCheckInEmailAndSmsBody
                        vVenueInfo.GroupPreCheckInHTMLDocID = SQLdta.IsDBNull( 608 ) ? -1 : await DB.SQLGetId(SQLdta, 608); //GroupPreCheckInHTMLDocID
                        vVenueInfo.GroupPreCheckInEmailSubject = SQLdta.IsDBNull( 609 ) ? "" : await DB.SQLGetString(SQLdta, 609); //GroupPreCheckInEmailSubject
                        // The last three flags have no NULL guard. Ordinal 612 is the final
                        // column, so a new column should be appended after
                        // EnforceCurrencyRestriction in the SELECT and read at 613.
                        vVenueInfo.PostRefundsToRefundCtrl = SQLdta.GetBoolean( 610 ); //PostRefundsToRefundCtrl
                        vVenueInfo.PostPaymentReversals = SQLdta.GetBoolean( 611 ); //PostPaymentReversals
                        vVenueInfo.EnforceCurrencyRestriction = SQLdta.GetBoolean( 612 ); //EnforceCurrencyRestriction

                        // Saved is set only when a row was read and every read above succeeded.
                        // For a missing venue the model comes back with Saved at its initial
                        // value.
                        vVenueInfo.Saved = true;

                        // Derives the single automation mode from the two flags, with
                        // AutomateTransactions taking priority. Examples: AutomateTransactions
                        // true gives BackDate whatever AtDayEnd holds; false with AtDayEnd true
                        // gives DayEnd; both false gives Off.
                        if(vVenueInfo.AutomateTransactionsBool) { vVenueInfo.AutomateTrans = AutomateTransConsts.BackDate; }
                        else { vVenueInfo.AutomateTrans = vVenueInfo.AutomateTransactionsAtDayEnd ? 
                            AutomateTransConsts.DayEnd : AutomateTransConsts.Off; }
                    }

                    // Get invoice setup
                    vVenueInfo.ConfInvoiceSetup = await ConfInvoiceSetupClass.Load( DB, null );
                    
                    // Check Lordalia config file for IDPrefix
                    if(vVenueInfo.IDPrefix < 0)
                    {
                        // Default the value
                        vVenueInfo.IDPrefix = 0;

                        // Check for the IDPrefix value set in the Lordalia.config file
                        if(File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json"))
                        {
                            // This branch is reached only when IDPrefix was still negative, and
                            // IDPrefix is reset to 0 first so it stays 0 if neither file exists.
                            // The JSON file one directory above the base directory is checked
                            // first and wins over the XML config in the base directory.
                            var json = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json");
                            // Deserialises the whole JSON file into LordaliaConfig, but only
                            // IDPrefix is taken from it.
                            var lordaliaConfigData = JsonConvert.DeserializeObject<LordaliaConfig>(json);
                            // Convert.ToInt32 accepts whatever type IDPrefix has, and a null
                            // converts to 0. Text that is not a number throws FormatException,
                            // which reaches the outer catch and fails the whole load.
                            vVenueInfo.IDPrefix = Convert.ToInt32(lordaliaConfigData.IDPrefix);
                        }
                        else if(File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\Semper.config"))
                        {
                            // This is the XML fallback. Methods.LoadXMLConfig parses the file, and
                            // its IDPrefix is converted the same way as the JSON value.
                            LordaliaXMLConfig wSemconXML = Infrastructure.Common.Utilities.Methods.LoadXMLConfig();
                            vVenueInfo.IDPrefix = Convert.ToInt32( wSemconXML.IDPrefix );
                        }
                    }

                    // Check for contact database sharing text details
                    if(ShareContactDatabase( vVenueInfo.ContactDatabaseName ))
                    {
                        // This inner try stops a failure of the shared lookup from failing the
                        // load. The error is logged, and the venue's own ContactText values stay
                        // as read from the main row.
                        try
                        {
                            // Reads the contact labels from the shared SdVenues table named by
                            // SdlCache.GetSharedTableName. VenueID>0 can match several rows and
                            // there is no ORDER BY, so only the first row returned is used, and
                            // the database decides which row that is.
                            SQLcmd1 = "SELECT ContactText1, ContactText2 FROM " + SdlCache.GetSharedTableName( "SdVenues" ) + " WITH (NOLOCK) WHERE SdVenues.VenueID>0";
                            // Reuses the same DB handler for a new command. This works because the
                            // first reader was disposed when the braceless using ended.
                            DB.CreateCommand( SQLcmd1, null );
                            // This using does have braces, so the second reader stays open for the
                            // whole assignment block and is disposed before the NightsBridge
                            // check.
                            using(var SQLdta1 = await DB.ExecuteReader( true ))
                            {
                                // Assign data?
                                if(await SQLdta1.ReadAsync())
                                {
                                    // Fill Venue Info
                                    vVenueInfo.ContactText1 = !await SQLdta1.IsDBNullAsync( 0 ) ? SQLdta1.GetString( 0 ) : "ContactText1"; //ContactText1
                                    // The same NULL fallbacks as the first read apply. A NULL in
                                    // the shared table resets a label to its default name rather
                                    // than keeping the value from the venue's own row.
                                    vVenueInfo.ContactText2 = !await SQLdta1.IsDBNullAsync( 1 ) ? SQLdta1.GetString( 1 ) : "ContactText2"; //ContactText2
                                }
                            }
                        }
                        catch(Exception wEx)
                        {
                            // The log entry uses SdlCache.ActiveVenue.VenueID, the cached active
                            // venue, which need not be the pVenueID being loaded.
                            Logging.CustomLogger.CreateLog( SdlCache.ActiveVenue.VenueID, 
                                LordaliaLogType.SQLInit, "", wEx, false );
                        }
                    }

                    // When a NightsBridgeBBID is configured, the remote POS link is reset: the URL
                    // is emptied and the hosted venue ID set to -1. Only PostCasualSales is kept.
                    if (!String.IsNullOrEmpty(vVenueInfo.NightsBridgeBBID))
                    {
                        // The initializer reads PostCasualSales from the old object before the new
                        // object replaces it, so that flag carries over unchanged.
                        vVenueInfo.POSRemoteRes = new POSRemoteRes
                        {
                            RemotePOSHostedURL = "",
                            PostCasualSales = vVenueInfo.POSRemoteRes.PostCasualSales,
                            RemotePOSHostedVenueID = -1
                        }; 
                    }
                }
            }
            catch(Exception wEx)
            {
                // Catches every failure from the main block, including reads that throw on NULL or
                // on a type mismatch and errors while reading the config files. The log uses the
                // active venue's ID.
                Logging.CustomLogger.CreateLog( SdlCache.ActiveVenue.VenueID, 
                    LordaliaLogType.SQLInit, "", wEx, false );
                // Rethrows with the requested VenueID in the message and the original exception as
                // InnerException. A failed load therefore never hands a partly filled model back
                // to the caller.
                throw new Exception( "Could not load details for VenueID=" + vVenueInfo.VenueID, wEx );
            }

            // Return new venue info object
            return vVenueInfo;
        }
        #endregion
    }
}
