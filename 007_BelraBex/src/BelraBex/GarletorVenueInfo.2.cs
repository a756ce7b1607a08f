/*
 * Saves a venue settings model to the SdVenues table as one hand-built SQL statement. A new venue
 * gets an INSERT, and an existing one gets an UPDATE keyed by the model's VenueID; the statement
 * runs inside a transaction together with several follow-up writes. Most values are written
 * straight into the SQL text through small rendering helpers, while the dates and the currency
 * values are bound as named parameters after the text is complete. When the main statement affects
 * exactly one row, the method copies the time zone to a static field, saves the conference-invoice
 * setup on the same transaction, may clear product mappings and may relink payment-type
 * currencies. Shared contact texts and the linked account's name and number are then updated, the
 * transaction commits, and the saved model becomes GarletorCache.ActiveVenue. A failure during
 * execution is logged, rolled back and rethrown wrapped in a new exception.
 */
using System;
using System.Data;
using System.Data.Common;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using static BelraBex.DBUtils;

namespace BelraBex
{
    public partial class SdlVenueInfo
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes pModel into SdVenues and returns the same model, with Saved set from whether the
        /// main statement changed exactly one row. When isNew is true, venueID becomes the row key
        /// and must be positive. When isNew is false, venueID is never read and the row is chosen
        /// by pModel.VenueID instead. The caller's model is changed in place: Saved, possibly
        /// ManageRESGratuities, and VenueID on insert. On success it also replaces
        /// GarletorCache.ActiveVenue, so the rest of the program sees the new settings through the
        /// cache once this returns.
        /// </summary>
        private static async System.Threading.Tasks.Task<SdlVenueInfoModel> doSave(SdlVenueInfoModel pModel, int venueID, bool isNew)
        {
            // Cleared first so that the early return for a bad new ID, and any run where the main
            // statement does not report exactly one affected row, both hand back a model marked
            // unsaved. The flag is set again only from the row count of the main statement. A
            // failure in a later follow-up step therefore shows up as the thrown exception, not
            // through this flag.
            pModel.Saved = false;
            
            // After this point at least one of the two gratuity flags is on: when a caller clears
            // both, reservations take over. Example: POS false and RES false becomes RES true. POS
            // true with RES false is left alone, and so is RES true with either POS value. Of the
            // two statements built below, only the UPDATE names ManagePOSGratuities and
            // ManageRESGratuities. On a new venue the adjusted flag therefore lives only in the
            // model and, after commit, in the cache until the venue is next saved as existing.
            if (!pModel.ManageRESGratuities && !pModel.ManagePOSGratuities)
            {
                // Sets the flag on the caller's own model, so the caller sees the adjusted value
                // after the call returns, even when the save later fails or returns early.
                pModel.ManageRESGratuities = true;
            }


            // Holds the main statement first and is reused for each follow-up statement later.
            // Every reuse assigns a complete new text before CreateCommand is called, so no
            // fragment of an earlier statement carries into the next one.
            string SQLstr;

            // The branches build two differently shaped statements. The INSERT pairs a column list
            // with a positional VALUES list, while the UPDATE names each column beside its value
            // in a SET list. Both contain the same six placeholders: @CurrencySymbol,
            // @LastBackupDate, @RenovationFrom, @RenovationTo, @CurrencyNumber and
            // @ForeignCurrencyID. These are bound once after the branch for whichever statement
            // was built, so a placeholder added to one branch needs a matching AddParameter call
            // below.
            if (isNew)
            {
                // A new venue takes its key from the caller. Zero or a negative ID stops here with
                // Saved false: nothing is sent to the database, no transaction is opened and the
                // cache is untouched. The gratuity adjustment above has already been applied to
                // the model by this point.
                if (venueID <= 0) return pModel;
                
                // The key is copied onto the model before any SQL is built because the VALUES list
                // reads pModel.VenueID rather than the argument. The same property also appears in
                // the error message thrown on failure and in the model that becomes the cached
                // active venue.
                pModel.VenueID = venueID;
                
                // The INSERT column list is built in three appends: this one, the optional skin
                // column, and the next large append, which also opens VALUES. The values follow in
                // several more appends further down. Values are paired with columns purely by
                // position. A column added or removed here must therefore get a value at exactly
                // the same position, otherwise every later value lands in the wrong column or the
                // counts differ and the database rejects the statement.
                SQLstr = "INSERT INTO SdVenues (VenueID" +
                    ",AccountID" +
                    ",TimeArrive" +
                    ",TimeDepart" +
                    ",DepositPercentage" +
                    ",DepositDays" +
                    ",RoundAccAmnts" +
                    ",ExpiryValue" +
                    ",MayRun" +
                    ",CurrencySymbol" +
                    ",NumberOfRooms" +
                    ",NumberOfSites" +
                    ",NumberOfWorkstations" +
                    ",SupportType" +
                    ",Version" +
                    ",IsRental" +
                    ",AmountAcquired" +
                    ",SupportRemarks" +
                    ",AllocationDays" +
                    ",ForceDeposit" +
                    ",ForceDepositPayment" +
                    ",CommAutomate" +
                    ",CommOnInvoice" +
                    ",CommOnAccomOnly" +
                    ",TomsaPercentage" +
                    ",TomsaDisplay" +
                    ",YearEnd" +
                    ",PastelCatagory";
                
                // ReserSkin is listed only for the V3 skin. Its value is added under the same test
                // straight after the PastelCategory value, so the two conditionals must stay
                // paired and at matching positions: after PastelCatagory in the names and after
                // its value in VALUES. For any other skin both the name and the value are left
                // out, and the database fills the column as it does any column an INSERT omits.
                if (pModel.SkinType == SkinTypes.SkinV3)
                {
                    // The name starts with its own comma, like every name after VenueID, so the
                    // list stays valid whether or not this optional entry is present.
                    SQLstr = SQLstr + ",ReserSkin";
                }
                // Column names here do not always match the model properties that feed them.
                // UserLabel and UserField1Label to UserField3Label take ReservationText1 to
                // ReservationText4. RateNameID takes DefaultRateNameID, Reservation_RateNameID
                // takes DefaultReservationRateNameID and WebDescription takes TermsAndConditions.
                // SuppOpt1 takes HasSupport1, Int_UserID takes InterfaceUserID and
                // CheckOutWithoutInvoice takes AllowCheckOutWithoutInvoice. A few names carry a
                // trailing space inside the literal; SQL reads that as ordinary whitespace before
                // the next comma.
                SQLstr = SQLstr + ",ExportPath" +
                    ",Child1Text" +
                    ",Child2Text" +
                    ",Child3Text" +
                    ",UserLabel" +
                    ",UserField1Label" +
                    ",UserField2Label" +
                    ",UserField3Label" +
                    ",ContactText1" +
                    ",ContactText2" +
                    ",LinesToSkip" +
                    ",PrintStdHeader" +
                    ",AutomateTransactions" +
                    ",RateIncludeTomsa" +
                    ",Logo_ImageID" +
                    ",Brochure_ImageID" +
                    ",Map_ImageID" +
                    ",Watermark_ImageID" +
                    ",PromptReason" +
                    ",CancelResWithPayments" +
                    ",AllowTransEditAny" +
                    ",AllowTransReverseAny" +
                    ",AllowInvoiceCancel" +
                    ",UseProductTypeRate" +
                    ",PromptCashup" +
                    ",ProtectReports" +
                    ",InvoiceExclLevyFromPackage" +
                    ",InvoiceSummariseAcc" +
                    ",InvoiceShowRateNameAcc" +
                    ",RateNameID" +
                    ",Reservation_RateNameID" +
                    ",PastelDebtorControlAccount" +
                    ",PastelGuestControlAccount" +
                    ",WebService" +
                    ",WebPortNo" +
                    ",WebCheckIPDelay" +
                    ",WebPingHostDelay" +
                    ",WebCGUIDno" +
                    ",WebVGUIDno" +
                    ",WebDescription" +
                    ",TimeDayEnd" +
                    ",ShowUserTasks" +
                    ",IsLite" +
                    ",BOSinRES" +
                    ",ResetReserColor" +
                    ",ConfDepositPercentage" +
                    ",ConfDepositDays" +
                    ",ConfPaymentPercentage" +
                    ",ConfPaymentDays" +
                    ",SrvPortNo" +
                    ",Latitude" +
                    ",Longitude" +
                    ",InvoiceShowRateNameNonAcc" +
                    ",IsTrail" +
                    ",BOSinCMS" +
                    ",SuppOpt1" +
                    ",Int_UserID" +
                    ",TentativeText" +
                    ",ResResponsibleText" +
                    ",ForceRateAsk" +
                    ",ActiveOutsInPOS" +
                    ",PrintNotePad" +
                    ",UseDebtors" +
                    ",WlistAsQuotes" +
                    ",DepositDateType" +
                    ",DepositAccType" +
                    ",DepositLessComm" +
                    ",VenueSupport" +
                    ",UseOLDDocs" +
                    ",UseHTMLInvoices" +
                    ",CancellationPolicy" +
                    ",InvoiceMessage" +
                    ",ProFormaMessage" +
                    ",DepositMessage" +
                    ",WaitlistMessage" +
                    ",QuotationMessage" +
                    ",InvoiceHeader" +
                    ",ProFormaHeader" +
                    ",DepositHeader" +
                    ",WaitlistHeader" +
                    ",QuotationHeader" +
                    ",InvoiceBanking" +
                    ",ProFormaBanking" +
                    ",DepositBanking" +
                    ",WaitlistBanking" +
                    ",QuotationBanking" +
                    ",InvoiceCancel" +
                    ",ProFormaCancel" +
                    ",DepositCancel" +
                    ",WaitlistCancel" +
                    ",QuotationCancel" +
                    ",CheckOutWithoutInvoice" +
                    ",AllowSMSWebservice" +
                    ",InvoiceSummariseNonAcc" +
                    ",InvoiceDisplayAcc" +
                    ",WordTemplate" +
                    ",EnforceContactText1" +
                    ",EnforceContactText2" +
                    ",EnforceBussinessSource" +
                    ",EnforceCarReg1" +
                    ",EnforceEmail" +
                    ",EnforceFax" +
                    ",EnforceFname" +
                    ",EnforceLname" +
                    ",EnforceMobile" +
                    ",EnforceNationality" +
                    ",EnforceReason" +
                    ",EnforceReservationText1" +
                    ",EnforceReservationText2" +
                    ",EnforceReservationText3" +
                    ",EnforceReservationText4" +
                    ",EnforceType" +
                    ",EnforceVoucherNumber" +
                    ",EnforceTelNo" +
                    ",InvoiceDisplayNonAcc" +
                    ",InvoiceDescAcc" +
                    ",InvoiceDescNonAcc" +
                    ",MaxGuests" +
                    ",Location" +
                    ",VenueType" +
                    ",SinglesFrom" +
                    ",DormsFrom" +
                    ",SharingFrom" +
                    ",ChildPolicy" +
                    ",StarGrading" +
                    ",WebDescriptionShort" +
                    ",Attractions" +
                    ",EventsActivities" +
                    ",FacilitiesProvided" +
                    ",LanguagesSpoken" +
                    ",Directions" +
                    ",WebCancellationPolicy" +
                    ",DistFromAirport" +
                    ",AirportName" +
                    ",ExtWebsites" +
                    ",Main_ImageID" +
                    ",Small_ImageID" +
                    ",Rooms_ImageID" +
                    ",Facilities_ImageID" +
                    ",PrimaryTaxCode" +
                    ",LongStayTaxCode" +
                    ",GDCCharacter" +
                    ",InvoiceSummarisePackages" +
                    ",InvoiceDisplayPayExp" +
                    ",InvoiceSummarisePayExp" +
                    ",RecordInternetPayments" +
                    ",AllowCheckOutWithoutPayments" +
                    ",CMSTimeArrive" +
                    ",CMSTimeDepart" +
                    ",InvoiceDetailedConfAccDesc" +
                    ",CMSStartMonday" +
                    ",InvoiceFormat" +
                    ",ForceTaxSelection" +
                    ",ShowSubTotals" +
                    ",ShowCustomHeader" +
                    ",AutomateTransactionsAtDayEnd" +
                    ",GenerateAllDays" +
                    ",DepositAccomOnly" +
                    ",ConfDepositAccomConfOnly" +
                    ",InvoiceSummarisePackagesByDay" +
                    ",GenAccommFromRates" +
                    ",ContactDatabaseServer" +
                    ",ContactDatabaseName" +
                    ",AddressWorkAddress" +
                    ",AddressWorkCity" +
                    ",AddressWorkProv" +
                    ",AddressWorkCode" +
                    ",AddressWorkCntryID" +
                    ",AddressPostalAddress" +
                    ",AddressPostalCity" +
                    ",AddressPostalProv" +
                    ",AddressPostalCode" +
                    ",AddressPostalCntryID" +
                    ",CompanyRegNo" +
                    ",VATRegNo" +
                    ",TelBusiness" +
                    ",TelAfterHours" +
                    ",TelFax" +
                    ",EmailManager" +
                    ",WebSite" +
                    ",CCardTypeID" +
                    ",CCardNumber" +
                    ",CCardHolderName" +
                    ",CCardCVVCode" +
                    ",CCardExpMonth" +
                    ",CCardExpYear" +
                    ",BankAccountTypeID" +
                    ",BankName" +
                    ",BankBranchName" +
                    ",BankBranchCode" +
                    ",BankAccountHolder" +
                    ",BankAccountNumber" +
                    ",BankSwiftCode" +
                    ",AccountNumber" +
                    ",CompanyName" +
                    ",MerchantNumber" +
                    ",EnforceOnlineModeOfTravel" +
                    ",EnforceOnlineBusinessSource" +
                    ",DefaultCountryID" +
                    ",DefaultTitleID" +
                    ",ProtectInvoices" +
                    ",ForceCashupsBeforeDayEnd" +
                    ",DayEndPaymentsByCaptureDate" +
                    ",ShowSummary" +
                    ",LevyHeading" +
                    ",SurveyActive" +
                    ",SurveyManualControl" +
                    ",EnforceOnCheckIn" +
                    ",DrawStockFromMainStorage" +
                    ",BackupSetting" +
                    ",LastBackupDate" +
                    ",EnforceProvinceState" +
                    ",InvSummarisePackagesByReservation" +
                    ",InvoiceSummarisePOSTrans" +
                    ",BirthdayMessage" +
                    ",BirthdayEmailSubject" +
                    ",AnniversaryMessage" +
                    ",AnniversaryEmailSubject" +
                    ",SmallRemarks" +
                    ",ConvertCustomDocsPDF" +
                    ",Name" +
                    ",ManageByInvoiceControl" +
                    ",ZeroRatedTaxCode" +
                    ",StandardAccommodationTaxCode" +
                    ",BadDebtTaxCode" +
                    ",AccountingSystemType" +
                    ",PastelGLSupplierCode" +
                    ",PastelGLSupplierDescription" +
                    ",PastelGLDepositCode" +
                    ",PastelGLDepositDescription" +
                    ",PastelSupplierTaxID" +
                    ",PastelCompanyID" +
                    ",AutomatedEmailMessage" +
                    ",PastelExludeSuppliersGRVs" +
                    ",PostSummary" +
                    ",PayNowID" +
                    ",DisallowUpgrade" +
                    ",SageUserName" +
                    ",SagePassword" +
                    ",PastelExcludePayments" +
                    ",PermitInHouseCheckedOutOnly" +
                    ",IndemnityText" +
                    ",CMSAutomateAccomChg" +
                    ",CMSAutomateConfChg" +
                    ",RequestBackup" +
                    ",ActivateForeignCurrency" +
                    ",AlternativeCurrencyName" +
                    ",FixCommission" +
                    ",InvoicePackage" +
                    ",ProFormaPackage" +
                    ",DepositPackage" +
                    ",WaitlistPackage" +
                    ",QuotationPackage" +
                    ",ReplicateOptionsMaster" +
                    ",ReplicateOptionsSlave1" +
                    ",ReplicateOptionsSlave2" +
                    ",CancellationPolicyConference" +
                    ",AdminFirstName" +
                    ",AdminLastName" +
                    ",WebCancellationPolicy2" +
                    ",PetsPolicy" +
                    ",ChildPolicy2" +
                    ",GuestIdentification" +
                    ",InformArrivalTime" +
                    ",Renovation" +
                    ",PayBeforeStay" +
                    ",SecurityDeposit" +
                    ",SecurityDepositAmount" +
                    ",AirportCode" +
                    ",TransportPrice" +
                    ",JourneyTime" +
                    ",TransportArranged" +
                    ",TransportType" +
                    ",TattooRestriction" +
                    ",RenovationFrom" +
                    ",RenovationTo" +
                    ",HasRestaurant" +
                    ",BreakfastPrice" +
                    ",ReportServers" +
                    ",Conference_RateNameID" +
                    ",DefaultCMSCalenderView" +
                    ",EnforceOnlineMobileNo" +
                    ",EnforceOnlineTelNo " +
                    ",EnforceOnlineAddress " +
                    ",EnforceOnlineNationality " +
                    ",ShowOnlineModeOfTravel" +
                    ",ShowOnlineBusinessSource" +
                    ",ShowOnlineMobileNo" +
                    ",ShowOnlineTelNo " +
                    ",ShowOnlineAddress " +
                    ",ShowOnlineNationality " +
                    ",Scale_EAN_Code" +
                    ",ProformaFormat" +
                    ",QuotationFormat" +
                    ",WaitlistFormat" +
                    ",DepositFormat" +
                    ",WordInvoiceTemplate" +
                    ",WordProformaTemplate" +
                    ",WordDepositTemplate" +
                    ",WordQuotationTemplate" +
                    ",WordWaitlistTemplate" +
                    ",CalendarDisplay" +
                    ",ServerNo" +
                    ",SingleGroupContact" +
                    ",PastelExpensesCode" +
                    ",PermitActiveOutDayEnd" +
                    ",ForceDayEndDays" +
                    ",PastelExpensesDescription" +
                    ",PastelCOSCode" +
                    ",PastelCOSDescription" +
                    ",POSRemoteResPostCasualSales" +
                    ",PersonalInfoAuthText" +
                    ",MarketingAuthText" +
                    ",InvoiceSummarisePackagesByPax" +
                    ",AutoCancelReservations" +
                    ",BreakfastEndTime" +
                    ",LunchEndTime" +
                    ",DinnerStartTime" +
                    ",DinnerEndTime " +
                    ",PostSummaryTotals" +
                    ",PastelDebtorControlGuid" +
                    ",PastelCashSaleGuid" +
                    ",PastelSupplierItemGuid" +
                    ",PastelCreateItemGuid" +
                    ",BookingComVenueName" +
                    ",SecurityDepositCollectMethod" +
                    ",SecurityDepositCollectWhen" +
                    ",SecurityDepositCollectNumDays" +
                    ",SecurityDepositReturnMethod" +
                    ",SecurityDepositReturnWhen" +
                    ",EnforceOnlineIDPassport" +
                    ",ShowOnlineIDPassport" +
                    ",PastelPayoutSuppAccountID" +
                    ",ShowRatePDF" +
                    ",PayGateCompanyID" +
                    ",PayGatePassword" +
                    ",ZapperMerchantID" +
                    ",ZapperIP" +
                    ",ZapperPort" +
                    ",ZapperToken" +
                    ",ZapperKey" +
                    ",ZapperCurrencyID" +
                    ",ZapperSiteID" +
                    ",AllocateSupervisorPaymentsToWaiter" +
                    ",ReviewTotalScore" +
                    ",ReviewCleanScore" +
                    ",ReviewLocationScore" +
                    ",ReviewComfortScore" +
                    ",ReviewValueScore" +
                    ",EmployeeDoNotify" +
                    ",EmployeeNotifyID" +
                    ",AutoSendAccomConfirmation" +
                    ",AutoSendConfConfirmation" +
                    ",AutoInvoiceBanking" +
                    ",AutoInvoicePackage" +
                    ",AutoInvoiceCancel" +
                    ",BookingcomMessage" +
                    ",ConfirmGuestDocumentID" +
                    ",ConfirmCompanyDocumentID" +
                    ",ConfirmGroupGuestDocumentID" +
                    ",ConfirmGroupCompanyDocumentID" +
                    ",DoAutoSendDocs" +
                    ",OnlineReservationText " +
                    ",ManualReservationText " +
                    ",SaveCancelAsNoShow" +
                    ",CheckInEmailSubject " +
                    ",CheckInEmailSMSBody " +
                    ",CurrencyNumber" +
                    ",ForeignCurrencyID" +
                    ",PreOrderProductsOnCheckInApp" +
                    ",PreCheckInMessage " +
                    ",EnforcePhotoMessage " +
                    ",EnforceImageMessage " +
                    ",PhotoButtonText " +
                    ",AttachPhotoButtonText " +
                    ",AccountingCompanyName" +
                    ",EmployeeGroupDoNotify" +
                    ",EmployeeNotifyGroupID" +
                    ",SetIntCatTaxed" +
                    ",CasualInvoiceBanking" +
                    ",CasualInvoicePackage" +
                    ",CasualInvoiceCancel" +
                    ",CasualProformaBanking" +
                    ",CasualProformaPackage" +
                    ",CasualProformaCancel" +
                    ",DebtorInvoiceBanking" +
                    ",DebtorInvoicePackage" +
                    ",DebtorInvoiceCancel" +
                    ",DebtorProformaBanking" +
                    ",DebtorProformaPackage" +
                    ",DebtorProformaCancel" +
                    ",DisplayUnitsLeft" +
                    ",TelMobile" +
                    ",AutoInvPostedDebtorsFromPOS";
                
                // Finishes the column list, opens VALUES and writes the first run of values. Text
                // columns here become quoted literals with outer spaces removed and each single
                // quote doubled, which is how SQL puts a quote inside a literal: a support type of
                // " Owner's " becomes 'Owner''s'. Trim is called directly, so TimeArrive,
                // TimeDepart, ExpiryValue, SupportType, Version and SupportRemarks must not be
                // null. DepositDays receives DepositDue, and MayRun receives the class-level
                // VenueApps value cast to int rather than anything on the model.
                SQLstr = SQLstr + ",PastelDeliveryCode" +
                    ",PastelDeliveryDescription" +
                    ",PastelSupDiscCode" +
                    ",PastelSupDiscDescription" +
                    ",PostPaymentsSummary" +
                    ",SupplierPrefix" +
                    ",PastelRCDepositCode" +
                    ",PastelRCDepositDescription" +
                    ",CompanyStatementBanking" +
                    ",CompanyStatementCancel" +
                    ",GuestStatementBanking" +
                    ",GuestStatementCancel" +
                    ",AccountingAnalysisTypeID" +
                    ",AccAnalysisTypeDescription" +
                    ",MapByCategory" +
                    ",MapBySubCategory" +
                    ",MapRevCentres" +
                    ",EnforceIDNo" +
                    ",EnforcePassportNo" +
                    ",EGuestEmailSubject" +
                    ",PastelCreateItemCode" +
                    ",PastelCreateItemDescription" +
                    ",ProcessVirtualCards" +
                    ",ProcessCreditCards" +
                    ",TimeZoneID" +
                    ",ConfInvoiceBanking" +
                    ",ConfInvoicePackage" +
                    ",ConfInvoiceCancel" +
                    ",ConfProformaBanking" +
                    ",ConfProformaPackage" +
                    ",ConfProformaCancel" +
                    ",ConfWaitlistBanking" +
                    ",ConfWaitlistPackage" +
                    ",ConfWaitlistCancel" +
                    ",ConfQuotationBanking" +
                    ",ConfQuotationPackage" +
                    ",ConfQuotationCancel" +
                    ",ConfDebtorInvoiceBanking" +
                    ",ConfDebtorInvoicePackage" +
                    ",ConfDebtorInvoiceCancel" +
                    ",ConfDebtorProformaBanking" +
                    ",ConfDebtorProformaPackage" +
                    ",ConfDebtorProformaCancel" +
                    ",ConfCompanyStatementBanking" +
                    ",ConfCompanyStatementCancel" +
                    ",ConfGuestStatementBanking" +
                    ",ConfGuestStatementCancel" +
                    ",ConfDepositBanking" +
                    ",ConfDepositPackage" +
                    ",ConfDepositCancel" +
                    ",EnforceInHouseTablePosting" +
                    ",IsHybridDB" +
                    ",CreditNoteBanking" +
                    ",ConfCreditNoteBanking" +
                    ",CreditNotePackage" +
                    ",ConfCreditNotePackage" +
                    ",CreditNoteCancel" +
                    ",ConfCreditNoteCancel" +
                    ",ProfilesHeaderText" +
                    ",PreOrderProductsHeaderText" +
                    ",InvoicePrefix" +
                    ",ViewBrochureText" +
                    ",ShowReviewSidebar" +
                    ",ShowVenueContactLocation" +
                    ",GroupPreCheckInEmailAndSmsBody" +
                    ",GroupPreCheckInHTMLDocID" +
                    ",GroupPreCheckInEmailSubject" +
                    ",PostRefundsToRefundCtrl" +
                    ",PostPaymentReversals" +
                    ",EnforceCurrencyRestriction" +
                    ") VALUES (" + SQLSetIdStr(pModel.VenueID) +
                    "," + SQLSetIdStr(pModel.AccountID) +
                    ",'" + pModel.TimeArrive.Trim().Replace("'", "''") +
                    "','" + pModel.TimeDepart.Trim().Replace("'", "''") +
                    "'," + pModel.DepositPercentage +
                    "," + pModel.DepositDue +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.RoundAccAmnts) +
                    ",'" + pModel.ExpiryValue.Trim().Replace("'", "''") +
                    "'," + (int)VenueApps +
                    ",@CurrencySymbol" +
                    "," + pModel.NumberOfRooms +
                    "," + pModel.NumberOfSites +
                    "," + pModel.NumberOfWorkstations +
                    ",'" + pModel.SupportType.Trim().Replace("'", "''") +
                    "','" + pModel.Version.Trim().Replace("'", "''") +
                    "'," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsRental) +
                    "," + pModel.AmountAcquired +
                    ",'" + pModel.SupportRemarks.Trim().Replace("'", "''") +
                    "'," + pModel.AllocationDays +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ForceDeposit) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ForceDepositPayment) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CommAutomate) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CommOnInvoice) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CommOnAccomOnly) +
                    "," + pModel.TomsaPercentage +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.TomsaDisplay) +
                    "," + pModel.YearEnd +
                    "," + pModel.PastelCategory;
                
                // This is the value half of the optional ReserSkin column. V3 venues are inserted
                // with the literal 1 in that position. Every other skin omits both the name and
                // the value, so everything after it still lines up.
                if (pModel.SkinType == SkinTypes.SkinV3)
                {
                    // The literal 1 is the only value this method writes to ReserSkin, in this
                    // branch and in the UPDATE; no model property feeds the column.
                    SQLstr += ",1";
                }
                
                // Second value run, from ExportPath to MaxGuests. The three child texts use the
                // trim-and-double-quote form and so must be non-null. The other texts go through
                // DBUtils.SQLString or the awaited Tables.SQLString, which is also given the table
                // and column name for each value. C# evaluates this + chain left to right, and
                // each await completes before the next operand is evaluated, so the helper calls
                // run one after another in column order.
                SQLstr +=
                    ",'" + pModel.ExportPath.Trim().Replace("'", "''") +
                    "','" + pModel.Child1Text.Trim().Replace("'", "''") +
                    "','" + pModel.Child2Text.Trim().Replace("'", "''") +
                    "','" + pModel.Child3Text.Trim().Replace("'", "''") +
                    "'," + DBUtils.SQLString(pModel.ReservationText1, false) +
                    "," + DBUtils.SQLString(pModel.ReservationText2, false) +
                    "," + DBUtils.SQLString(pModel.ReservationText3, false) +
                    "," + DBUtils.SQLString(pModel.ReservationText4, false) +
                    "," + DBUtils.SQLString(pModel.ContactText1, false) +
                    "," + DBUtils.SQLString(pModel.ContactText2, false) +
                    "," + pModel.LinesToSkip +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PrintStdHeader) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutomateTransactionsBool) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.RateIncludeTomsa) +
                    "," + SQLSetIdStr(pModel.LogoImageID) +
                    "," + SQLSetIdStr(pModel.BrochureImageID) +
                    "," + SQLSetIdStr(pModel.MapImageID) +
                    "," + SQLSetIdStr(pModel.WatermarkImageID) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PromptReason) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CancelReservationWithPayments) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowTransEditAny) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowTransReverseAny) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowInvoiceCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.UseProductTypeRate) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PromptCashup) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProtectReports) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceExclLevyFromPackage) +
                    "," + pModel.InvoiceSummariseAcc +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceShowRateNameAcc) +
                    "," + SQLSetIdStr(pModel.DefaultRateNameID) +
                    "," + SQLSetIdStr(pModel.DefaultReservationRateNameID) +
                    "," + DBUtils.SQLString(pModel.PastelDebtorControlAccount, true) +
                    "," + DBUtils.SQLString(pModel.PastelGuestControlAccount, true) +
                    "," + DBUtils.SQLString(pModel.WebService, true) +
                    "," + SQLSetIdStr(pModel.WebPortNo) +
                    "," + SQLSetIdStr(pModel.WebCheckIPDelay) +
                    "," + SQLSetIdStr(pModel.WebPingHostDelay) +
                    ",'" + pModel.WebHolderGUID +
                    "','" + pModel.WebVenueGUID +
                    "'," + DBUtils.SQLString(pModel.TermsAndConditions, true) +
                    "," + DBUtils.SQLString(pModel.TimeDayEnd, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowUserTasks) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsLite) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.BOSinRES) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ResetReserColor) +
                    "," + pModel.ConfDepositPercentage +
                    "," + pModel.ConfDepositDue +
                    "," + pModel.ConfPaymentPercentage +
                    "," + pModel.ConfPaymentDue +
                    "," + pModel.SrvPortNo +
                    "," + pModel.Latitude +
                    "," + pModel.Longitude +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceShowRateNameNonAcc) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsTrail) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.BOSinCMS) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.HasSupport1) +
                    "," + SQLSetIdStr(pModel.InterfaceUserID) +
                    "," + DBUtils.SQLString(pModel.TentativeText, true) +
                    "," + DBUtils.SQLString(pModel.ResResponsibleText, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ForceRateAsk) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ActiveOutsInPOS) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PrintNotePad) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.UseDebtors) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.WlistAsQuotes) +
                    "," + pModel.DepositDateType +
                    "," + pModel.DepositAccType +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DepositLessComm) +
                    "," + DBUtils.SQLString(pModel.VenueSupport, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.UseOLDDocs) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.UseHTMLInvoices) +
                    "," + await Tables.SQLString("SdVenues", "CancellationPolicy", pModel.CancellationPolicy, true) +
                    "," + await Tables.SQLString("SdVenues", "InvoiceMessage", pModel.InvoiceMessage, true) +
                    "," + await Tables.SQLString("SdVenues", "ProFormaMessage", pModel.ProFormaMessage, true) +
                    "," + await Tables.SQLString("SdVenues", "DepositMessage", pModel.DepositMessage, true) +
                    "," + await Tables.SQLString("SdVenues", "WaitlistMessage", pModel.WaitlistMessage, true) +
                    "," + await Tables.SQLString("SdVenues", "QuotationMessage", pModel.QuotationMessage, true) +
                    "," + await Tables.SQLString("SdVenues", "InvoiceHeader", pModel.InvoiceHeader, true) +
                    "," + await Tables.SQLString("SdVenues", "ProFormaHeader", pModel.ProFormaHeader, true) +
                    "," + await Tables.SQLString("SdVenues", "DepositHeader", pModel.DepositHeader, true) +
                    "," + await Tables.SQLString("SdVenues", "WaitlistHeader", pModel.WaitlistHeader, true) +
                    "," + await Tables.SQLString("SdVenues", "QuotationHeader", pModel.QuotationHeader, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProFormaBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DepositBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.WaitlistBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.QuotationBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProFormaCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DepositCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.WaitlistCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.QuotationCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowCheckOutWithoutInvoice) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowSMSWebservice) +
                    "," + pModel.InvoiceSummariseNonAcc +
                    "," + pModel.InvoiceDisplayAcc +
                    "," + SQLSetIdStr(pModel.WordTemplate) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceContactText1) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceContactText2) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceBussinessSource) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceCarReg1) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceEmail) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceFax) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceFname) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceLname) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceMobile) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceNationality) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceReason) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceReservationText1) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceReservationText2) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceReservationText3) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceReservationText4) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceType) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceVoucherNumber) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceTelNo) +
                    "," + pModel.InvoiceDisplayNonAcc +
                    "," + DBUtils.SQLString(pModel.InvoiceDescAcc, false) +
                    "," + DBUtils.SQLString(pModel.InvoiceDescNonAcc, false) +
                    "," + SQLSetIdStr(pModel.MaxGuests);

                // The Location collection is stored as one comma-joined text column. This local is
                // reused further down for FacilitiesProvided and ExtWebsites, and each reuse
                // begins by resetting it to empty so that no earlier list leaks into the next
                // column.
                var Location = "";

                // Appends every entry followed by a comma, in the order the collection yields
                // them. A foreach over a null collection throws, so the model must supply at least
                // an empty Location list. Entries are neither escaped nor checked for commas. An
                // entry that itself contains a comma therefore cannot be told apart from two
                // entries in the stored text.
                foreach (var Lsing in pModel.Location)
                {
                    // Each entry contributes its string form. A null entry adds nothing except its
                    // comma: entries "A" and null give "A,," here and "A," after the trim below.
                    Location += Lsing + ",";
                }

                // Removes the single trailing comma the loop leaves. Worked example: entries
                // "Coast" and "Bay" build "Coast,Bay," and end as "Coast,Bay". An empty collection
                // leaves the text empty, and the length test then skips Substring, which would
                // otherwise be asked for a length of -1 and throw.
                if (Location.Length >= 1)
                {
                    // Substring(0, Length - 1) keeps every character but the last, and the loop
                    // guarantees that character is a comma whenever the text is non-empty.
                    Location = Location.Substring(0, Location.Length - 1);
                }
                // The quote doubling is applied once to the whole joined text, so a quote in any
                // entry is escaped: entries "Dune's End" and "Bay" are written as 'Dune''s
                // End,Bay'. An empty list is written as the empty literal ''. StarGrading goes
                // through SQLSetIdStr like the ID columns. SinglesFrom, DormsFrom and SharingFrom
                // are appended as bare numbers. VenueType, ChildPolicy and the three descriptive
                // texts use the awaited helper with their column names.
                SQLstr = SQLstr + ",'" + Location.Replace("'", "''") +
                    "'," + await Tables.SQLString("SdVenues", "VenueType", pModel.VenueType, true) +
                    "," + pModel.SinglesFrom +
                    "," + pModel.DormsFrom +
                    "," + pModel.SharingFrom +
                    "," + await Tables.SQLString("SdVenues", "ChildPolicy", pModel.ChildPolicy, true) +
                    "," + SQLSetIdStr(pModel.StarGrading) +
                    "," + await Tables.SQLString("SdVenues", "WebDescriptionShort", pModel.WebDescriptionShort, true) +
                    "," + await Tables.SQLString("SdVenues", "Attractions", pModel.Attractions, true) +
                    "," + await Tables.SQLString("SdVenues", "EventsActivities", pModel.EventsActivities, true);

                #region
                // Resetting here keeps the Location entries just written from being carried into
                // the start of the facilities text.
                Location = "";

                // Same join as for Location: every facility followed by a comma, in collection
                // order. A null FacilitiesProvided throws here, while the statement is still only
                // being built.
                foreach (var Lsing in pModel.FacilitiesProvided)
                {
                    // Each facility's string form is used as is, with no trimming, so spaces at
                    // either end of an entry are stored with it.
                    Location += Lsing + ",";
                }

                // The guard leaves an empty facilities list as an empty string, which is then
                // written as ''.
                if (Location.Length >= 1)
                {
                    // Keeps all but the final character: "Pool,Spa," (9 characters) becomes its
                    // first 8, "Pool,Spa".
                    Location = Location.Substring(0, Location.Length - 1);
                }
                #endregion
                // Writes the joined facilities text at the FacilitiesProvided position, then five
                // text columns through the awaited helper. The column list has them in the order
                // LanguagesSpoken, Directions, WebCancellationPolicy, DistFromAirport,
                // AirportName, which is the order these values must keep.
                SQLstr = SQLstr 
                    + ",'" + Location.Replace("'", "''") + 
                    "'," + await Tables.SQLString("SdVenues", "LanguagesSpoken", pModel.LanguagesSpoken, true) +
                    "," + await Tables.SQLString("SdVenues", "Directions", pModel.Directions, true) +
                    "," + await Tables.SQLString("SdVenues", "WebCancellationPolicy", pModel.WebCancellationPolicy, true) +
                    "," + await Tables.SQLString("SdVenues", "DistFromAirport", pModel.DistFromAirport, true) +
                    "," + await Tables.SQLString("SdVenues", "AirportName", pModel.AirportName, true);

                // Third and last use of the buffer, this time for ExtWebsites; it is cleared so
                // that the facilities text does not prefix the websites.
                Location = "";

                // Collects each website entry with a trailing comma. A null ExtWebsites throws
                // before anything reaches the database, because the SQL is only executed after the
                // whole text is built.
                foreach (var Lsing in pModel.ExtWebsites)
                {
                    // A single entry "x" builds "x," here and is stored as "x" once the last comma
                    // is dropped.
                    Location += Lsing + ",";
                }

                if (Location.Length >= 1)
                {
                    Location = Location.Substring(0, Location.Length - 1);
                }
                // Largest value run, from ExtWebsites to AutoInvPostedDebtorsFromPOS.
                // AllowCheckOutWithoutPayments takes AllowCheckOutWithBalance, and
                // InvoiceDetailedConfAccDesc takes InvoiceDetailedAccConfDesc. SmallRemarks takes
                // SmallRemarksBox, AccountingSystemType takes AccountingSystem and
                // AlternativeCurrencyName takes ForeignCurrencyName. POSRemoteResPostCasualSales
                // reads POSRemoteRes.PostCasualSales, so POSRemoteRes must be set. BackupSetting
                // is the VenueBackupSetting enum cast to int. Long IDs use SQLSetIDLongStr.
                // LastBackupDate, RenovationFrom, RenovationTo, CurrencyNumber and
                // ForeignCurrencyID are placeholders filled by parameters later.
                SQLstr = SQLstr +
                    ",'" + Location.Replace("'", "''") +
                    "'," + SQLSetIdStr(pModel.MainImageID) +
                    "," + SQLSetIdStr(pModel.SmallImageID) +
                    "," + SQLSetIdStr(pModel.RoomsImageID) +
                    "," + SQLSetIdStr(pModel.FacilitiesImageID) +
                    "," + pModel.PrimaryTaxCode +
                    "," + pModel.LongStayTaxCode +
                    "," + await Tables.SQLString("SdVenues", "GDCCharacter", pModel.GDCCharacter, false) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceSummarisePackages) +
                    "," + pModel.InvoiceDisplayPayExp +
                    "," + pModel.InvoiceSummarisePayExp +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.RecordInternetPayments) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowCheckOutWithBalance) +
                    ",'" + pModel.CMSTimeArrive.Trim().Replace("'", "''") +
                    "','" + pModel.CMSTimeDepart.Trim().Replace("'", "''") +
                    "'," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceDetailedAccConfDesc) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CMSStartMonday) +
                    "," + SQLSetIdStr(pModel.InvoiceFormat) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ForceTaxSelection) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowSubTotals) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowCustomHeader) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutomateTransactionsAtDayEnd) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GenerateAllDays) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DepositAccomOnly) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDepositAccomConfOnly) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceSummarisePackagesByDay) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GenAccommFromRates) +
                    "," + await Tables.SQLString("SdVenues", "ContactDatabaseServer", pModel.ContactDatabaseServer, true) +
                    "," + await Tables.SQLString("SdVenues", "ContactDatabaseName", pModel.ContactDatabaseName, true) +
                    "," + await Tables.SQLString("SdVenues", "AddressWorkAddress", pModel.AddressWorkAddress, true) +
                    "," + await Tables.SQLString("SdVenues", "AddressWorkCity", pModel.AddressWorkCity, true) +
                    "," + await Tables.SQLString("SdVenues", "AddressWorkProv", pModel.AddressWorkProv, true) +
                    "," + await Tables.SQLString("SdVenues", "AddressWorkCode", pModel.AddressWorkCode, true) +
                    "," + SQLSetIdStr(pModel.AddressWorkCntryID) +
                    "," + await Tables.SQLString("SdVenues", "AddressPostalAddress", pModel.AddressPostalAddress, true) +
                    "," + await Tables.SQLString("SdVenues", "AddressPostalCity", pModel.AddressPostalCity, true) +
                    "," + await Tables.SQLString("SdVenues", "AddressPostalProv", pModel.AddressPostalProv, true) +
                    "," + await Tables.SQLString("SdVenues", "AddressPostalCode", pModel.AddressPostalCode, true) +
                    "," + SQLSetIdStr(pModel.AddressPostalCntryID) +
                    "," + await Tables.SQLString("SdVenues", "CompanyRegNo", pModel.CompanyRegNo, true) +
                    "," + await Tables.SQLString("SdVenues", "VATRegNo", pModel.VATRegNo, true) +
                    "," + await Tables.SQLString("SdVenues", "TelBusiness", pModel.TelBusiness, true) +
                    "," + await Tables.SQLString("SdVenues", "TelAfterHours", pModel.TelAfterHours, true) +
                    "," + await Tables.SQLString("SdVenues", "TelFax", pModel.TelFax, true) +
                    "," + await Tables.SQLString("SdVenues", "EmailManager", pModel.EmailManager, true) +
                    "," + await Tables.SQLString("SdVenues", "WebSite", pModel.WebSite, true) +
                    "," + SQLSetIdStr(pModel.CCardTypeID) +
                    "," + await Tables.SQLString("SdVenues", "CCardNumber", pModel.CCardNumber, true) +
                    "," + await Tables.SQLString("SdVenues", "CCardHolderName", pModel.CCardHolderName, true) +
                    "," + await Tables.SQLString("SdVenues", "CCardCVVCode", pModel.CCardCVVCode, true) +
                    "," + SQLSetIdStr(pModel.CCardExpMonth) +
                    "," + SQLSetIdStr(pModel.CCardExpYear) +
                    "," + SQLSetIdStr(pModel.BankAccountTypeID) +
                    "," + await Tables.SQLString("SdVenues", "BankName", pModel.BankName, true) +
                    "," + await Tables.SQLString("SdVenues", "BankBranchName", pModel.BankBranchName, true) +
                    "," + await Tables.SQLString("SdVenues", "BankBranchCode", pModel.BankBranchCode, true) +
                    "," + await Tables.SQLString("SdVenues", "BankAccountHolder", pModel.BankAccountHolder, true) +
                    "," + await Tables.SQLString("SdVenues", "BankAccountNumber", pModel.BankAccountNumber, true) +
                    "," + await Tables.SQLString("SdVenues", "BankSwiftCode", pModel.BankSwiftCode, true) +
                    "," + await Tables.SQLString("SdVenues", "AccountNumber", pModel.AccountNumber, true) +
                    "," + await Tables.SQLString("SdVenues", "CompanyName", pModel.CompanyName, true) +
                    "," + await Tables.SQLString("SdVenues", "MerchantNumber", pModel.MerchantNumber, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineModeOfTravel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineBusinessSource) +
                    "," + SQLSetIdStr(pModel.DefaultCountryID) +
                    "," + SQLSetIdStr(pModel.DefaultTitleID) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProtectInvoices) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ForceCashupsBeforeDayEnd) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DayEndPaymentsByCaptureDate) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowSummary) +
                    "," + await Tables.SQLString("SdVenues", "LevyHeading", pModel.LevyHeading, false) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SurveyActive) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SurveyManualControl) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnCheckIn) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DrawStockFromMainStorage) +
                    "," + SQLSetIdStr((int)pModel.VenueBackupSetting) +
                    ",@LastBackupDate" +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceProvinceState) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceSummarisePackagesByReservation) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceSummarisePOSTrans) +
                    "," + await Tables.SQLString("SdVenues", "BirthdayMessage", pModel.BirthdayMessage, true) +
                    "," + await Tables.SQLString("SdVenues", "BirthdayEmailSubject", pModel.BirthdayEmailSubject, true) +
                    "," + await Tables.SQLString("SdVenues", "AnniversaryMessage", pModel.AnniversaryMessage, true) +
                    "," + await Tables.SQLString("SdVenues", "AnniversaryEmailSubject", pModel.AnniversaryEmailSubject, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SmallRemarksBox) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConvertCustomDocsPDF) +
                    "," + await Tables.SQLString("SdVenues", "Name", pModel.Name, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ManageByInvoiceControl) +
                    "," + pModel.ZeroRatedTaxCode +
                    "," + pModel.StandardAccommodationTaxCode +
                    "," + pModel.BadDebtTaxCode +
                    "," + SQLSetIdStr(pModel.AccountingSystem) +
                    "," + DBUtils.SQLString(pModel.PastelGLSupplierCode, true) +
                    "," + DBUtils.SQLString(pModel.PastelGLSupplierDescription, true) +
                    "," + DBUtils.SQLString(pModel.PastelGLDepositCode, true) +
                    "," + DBUtils.SQLString(pModel.PastelGLDepositDescription, true) +
                    "," + SQLSetIdStr(pModel.PastelSupplierTaxID) +
                    "," + SQLSetIDLongStr(pModel.PastelCompanyID) +
                    "," + await Tables.SQLString("SdVenues", "AutomatedEmailMessage", pModel.AutomatedEmailMessage, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PastelExludeSuppliersGRVs) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PostSummary) +
                    "," + SQLSetIdStr(pModel.PayNowID) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DisallowUpgrade) +
                    "," + await Tables.SQLString("SdVenues", "SageUserName", pModel.SageUserName, true) +
                    "," + await Tables.SQLString("SdVenues", "SagePassword", pModel.SagePassword, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PastelExcludePayments) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PermitInHouseCheckedOutOnly) +
                    "," + DBUtils.SQLString(pModel.IndemnityText, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CMSAutomateAccomChg) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CMSAutomateConfChg) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.RequestBackup) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ActivateForeignCurrency) +
                    "," + DBUtils.SQLString(pModel.ForeignCurrencyName, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.FixCommission) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoicePackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProFormaPackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DepositPackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.WaitlistPackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.QuotationPackage) +
                    "," + pModel.ReplicateOptionsMaster +
                    "," + pModel.ReplicateOptionsSlave1 +
                    "," + pModel.ReplicateOptionsSlave2 +
                    "," + await Tables.SQLString("SdVenues", "CancellationPolicyConference", pModel.CancellationPolicyConference, true) +
                    "," + await Tables.SQLString("SdVenues", "AdminFirstName", pModel.AdminFirstName, true) +
                    "," + await Tables.SQLString("SdVenues", "AdminLastName", pModel.AdminLastName, true) +
                    "," + await Tables.SQLString("SdVenues", "WebCancellationPolicy2", pModel.WebCancellationPolicy2, true) +
                    "," + await Tables.SQLString("SdVenues", "PetsPolicy", pModel.PetsPolicy, true) +
                    "," + await Tables.SQLString("SdVenues", "ChildPolicy2", pModel.ChildPolicy2, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GuestIdentification) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InformArrivalTime) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.Renovation) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PayBeforeStay) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SecurityDeposit) +
                    "," + pModel.SecurityDepositAmount +
                    "," + await Tables.SQLString("SdVenues", "AirportCode", pModel.AirportCode, true) +
                    "," + pModel.TransportPrice +
                    "," + await Tables.SQLString("SdVenues", "JourneyTime", pModel.JourneyTime, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.TransportArranged) +
                    "," + await Tables.SQLString("SdVenues", "TransportType", pModel.TransportType, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.TattooRestriction) +
                    ",@RenovationFrom" +
                    ",@RenovationTo" +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.HasRestaurant) +
                    "," + pModel.BreakfastPrice +
                    "," + await Tables.SQLString("SdVenues", "ReportServers", pModel.ReportServers, true) +
                    "," + SQLSetIdStr(pModel.DefaultConferenceRateNameID) +
                    "," + SQLSetIdStr(pModel.DefaultCMSCalenderView) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineMobileNo) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineTelNo) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineAddress) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineNationality) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineModeOfTravel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineBusinessSource) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineMobileNo) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineTelNo) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineAddress) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineNationality) +
                    "," + SQLSetIdStr(pModel.ScaleEANCode) +
                    "," + SQLSetIdStr(pModel.ProformaFormat) +
                    "," + SQLSetIdStr(pModel.QuotationFormat) +
                    "," + SQLSetIdStr(pModel.WaitlistFormat) +
                    "," + SQLSetIdStr(pModel.DepositFormat) +
                    "," + SQLSetIdStr(pModel.WordInvoiceTemplate) +
                    "," + SQLSetIdStr(pModel.WordProformaTemplate) +
                    "," + SQLSetIdStr(pModel.WordDepositTemplate) +
                    "," + SQLSetIdStr(pModel.WordQuotationTemplate) +
                    "," + SQLSetIdStr(pModel.WordWaitlistTemplate) +
                    "," + DBUtils.SQLString(pModel.CalendarDisplay, true) +
                    "," + SQLSetIdStr(pModel.ServerNo) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SingleGroupContact) +
                    "," + DBUtils.SQLString(pModel.PastelExpensesCode, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PermitActiveOutDayEnd) +
                    "," + SQLSetIdStr(pModel.ForceDayEndDays) +
                    "," + DBUtils.SQLString(pModel.PastelExpensesDescription, true) +
                    "," + DBUtils.SQLString(pModel.PastelCOSCode, true) +
                    "," + DBUtils.SQLString(pModel.PastelCOSDescription, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.POSRemoteRes.PostCasualSales) +
                    "," + DBUtils.SQLString(pModel.PersonalInfoAuthText, true) +
                    "," + DBUtils.SQLString(pModel.MarketingAuthText, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceSummarisePackagesByPax) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoCancelReservations) +
                    "," + DBUtils.SQLString(pModel.BreakfastEndTime, false) +
                    "," + DBUtils.SQLString(pModel.LunchEndTime, false) +
                    "," + DBUtils.SQLString(pModel.DinnerStartTime, false) +
                    "," + DBUtils.SQLString(pModel.DinnerEndTime, false) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PostSummaryTotals) +
                    ",'" + pModel.PastelDebtorControlGuid +
                    "','" + pModel.PastelCashSaleGuid +
                    "','" + pModel.PastelSupplierItemGuid +
                    "','" + pModel.PastelCreateItemGuid +
                    "'," + DBUtils.SQLString(pModel.BookingComVenueName, true) +
                    "," + DBUtils.SQLString(pModel.SecurityDepositCollectMethod, true) +
                    "," + DBUtils.SQLString(pModel.SecurityDepositCollectWhen, true) +
                    "," + SQLSetIdStr(pModel.SecurityDepositCollectNumDays) +
                    "," + DBUtils.SQLString(pModel.SecurityDepositReturnMethod, true) +
                    "," + DBUtils.SQLString(pModel.SecurityDepositReturnWhen, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineIDPassport) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineIDPassport) +
                    "," + SQLSetIDLongStr(pModel.PastelPayoutSuppAccountID) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowRatePDF) +
                    "," + (pModel.PayGateCompanyID > 0 ? pModel.PayGateCompanyID.ToString() : "NULL") +
                    "," + DBUtils.SQLString(pModel.PayGatePassword, true) +
                    "," + SQLSetIDLongStr(pModel.ZapperMerchantID) +
                    "," + DBUtils.SQLString(pModel.ZapperIP, true) +
                    "," + SQLSetIdStr(pModel.ZapperPort) +
                    ",'" + pModel.ZapperToken +
                    "','" + pModel.ZapperKey +
                    "'," + SQLSetIdStr(pModel.ZapperCurrencyID) +
                    "," + SQLSetIDLongStr(pModel.ZapperSiteID) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllocateSupervisorPaymentsToWaiter) +
                    "," + pModel.ReviewTotalScore +
                    "," + pModel.ReviewCleanScore +
                    "," + pModel.ReviewLocationScore +
                    "," + pModel.ReviewComfortScore +
                    "," + pModel.ReviewValueScore +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EmployeeDoNotify) +
                    "," + SQLSetIdStr(pModel.EmployeeNotifyID) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoSendAccomConfirmation) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoSendConfConfirmation) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoInvoiceBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoInvoicePackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoInvoiceCancel) +
                    "," + DBUtils.SQLString(pModel.BookingcomMessage, true) +
                    "," + SQLSetIdStr(pModel.ConfirmGuestDocumentID) +
                    "," + SQLSetIdStr(pModel.ConfirmCompanyDocumentID) +
                    "," + SQLSetIdStr(pModel.ConfirmGroupGuestDocumentID) +
                    "," + SQLSetIdStr(pModel.ConfirmGroupCompanyDocumentID) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DoAutoSendDocs) +
                    "," + DBUtils.SQLString(pModel.OnlineReservationText, true) +
                    "," + DBUtils.SQLString(pModel.ManualReservationText, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SaveCancelAsNoShow) +
                    "," + DBUtils.SQLString(pModel.CheckInEmailSubject, true) +
                    "," + DBUtils.SQLString(pModel.CheckInEmailSMSBody, true) +
                    ",@CurrencyNumber" +
                    ",@ForeignCurrencyID" +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PreOrderProductsOnCheckInApp) +
                    "," + DBUtils.SQLString(pModel.PreCheckInMessage, true) +
                    "," + DBUtils.SQLString(pModel.EnforcePhotoMessage, true) +
                    "," + DBUtils.SQLString(pModel.EnforceImageMessage, true) +
                    "," + DBUtils.SQLString(pModel.PhotoButtonText, true) +
                    "," + DBUtils.SQLString(pModel.AttachPhotoButtonText, true) +
                    "," + DBUtils.SQLString(pModel.AccountingCompanyName, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EmployeeGroupDoNotify) +
                    "," + SQLSetIdStr(pModel.EmployeeNotifyGroupID) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SetIntCatTaxed) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualInvoiceBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualInvoicePackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualInvoiceCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualProformaBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualProformaPackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualProformaCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorInvoiceBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorInvoicePackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorInvoiceCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorProformaBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorProformaPackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorProformaCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DisplayUnitsLeft) +
                    "," + await Tables.SQLString("SdVenues", "TelMobile", pModel.TelMobile, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoInvPostedDebtorsFromPOS);

                // Final value run, which also closes VALUES with the parenthesis at its end. The
                // number of values appended from the VALUES opening onward must equal the number
                // of names in the column list. The last name, EnforceCurrencyRestriction, pairs
                // with the last value here. InvoicePrefix, GroupPreCheckInEmailAndSmsBody and
                // GroupPreCheckInEmailSubject are trimmed before the helper sees them, so these
                // three must be non-null. TimeZoneID, ProfilesHeaderText,
                // PreOrderProductsHeaderText and ViewBrochureText pass false as the helper's last
                // argument, unlike most text columns here.
                SQLstr = SQLstr + "," + await Tables.SQLString("SdVenues", "PastelDeliveryCode", pModel.PastelDeliveryCode, true) +
                    "," + await Tables.SQLString("SdVenues", "PastelDeliveryDescription", pModel.PastelDeliveryDescription, true) +
                    "," + await Tables.SQLString("SdVenues", "PastelSupDiscCode", pModel.PastelSupDiscCode, true) +
                    "," + await Tables.SQLString("SdVenues", "PastelSupDiscDescription", pModel.PastelSupDiscDescription, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PostPaymentsSummary) +
                    "," + await Tables.SQLString("SdVenues", "SupplierPrefix", pModel.SupplierPrefix, true) +
                    "," + await Tables.SQLString("SdVenues", "PastelRCDepositCode", pModel.PastelRCDepositCode, true) +
                    "," + await Tables.SQLString("SdVenues", "PastelRCDepositDescription", pModel.PastelRCDepositDescription, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CompanyStatementBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CompanyStatementCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GuestStatementBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GuestStatementCancel) +
                    "," + await Tables.SQLString("SdVenues", "AccountingAnalysisTypeID", pModel.AccountingAnalysisTypeID, true) +
                    "," + await Tables.SQLString("SdVenues", "AccAnalysisTypeDescription", pModel.AccAnalysisTypeDescription, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.MapByCategory) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.MapBySubCategory) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.MapRevCentres) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceIDNo) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforcePassportNo) +
                    "," + DBUtils.SQLString(pModel.EGuestEmailSubject, true) +
                    "," + await Tables.SQLString("SdVenues", "PastelCreateItemCode", pModel.PastelCreateItemCode, true) +
                    "," + await Tables.SQLString("SdVenues", "PastelCreateItemDescription", pModel.PastelCreateItemDescription, true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProcessVirtualCards) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProcessCreditCards) +
                    "," + await Tables.SQLString("SdVenues", "TimeZoneID", pModel.TimeZoneID, false) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfInvoiceBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfInvoicePackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfInvoiceCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfProformaBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfProformaPackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfProformaCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfWaitlistBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfWaitlistPackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfWaitlistCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfQuotationBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfQuotationPackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfQuotationCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorInvoiceBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorInvoicePackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorInvoiceCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorProformaBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorProformaPackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorProformaCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfCompanyStatementBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfCompanyStatementCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfGuestStatementBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfGuestStatementCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDepositBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDepositPackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDepositCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceInHouseTablePosting) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsHybridDB) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CreditNoteBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfCreditNoteBanking) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CreditNotePackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfCreditNotePackage) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CreditNoteCancel) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfCreditNoteCancel) +
                    "," + await Tables.SQLString("SdVenues", "ProfilesHeaderText", pModel.ProfilesHeaderText, false) +
                    "," + await Tables.SQLString("SdVenues", "PreOrderProductsHeaderText", pModel.PreOrderProductsHeaderText, false) +
                    "," + await Tables.SQLString("SdVenues", "InvoicePrefix", pModel.InvoicePrefix.Trim(), true) +
                    "," + await Tables.SQLString("SdVenues", "ViewBrochureText", pModel.ViewBrochureText, false) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowReviewSidebar) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowVenueContactLocation) +
                    "," + await Tables.SQLString("SdVenues", "GroupPreCheckInEmailAndSmsBody", pModel.GroupPreCheckInEmailAndSmsBody.Trim(), true) +
                    "," + SQLSetIdStr(pModel.GroupPreCheckInHTMLDocID) +
                    "," + await Tables.SQLString("SdVenues", "GroupPreCheckInEmailSubject", pModel.GroupPreCheckInEmailSubject.Trim(), true) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PostRefundsToRefundCtrl) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PostPaymentReversals) +
                    "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceCurrencyRestriction) +
                    ")";
            }
            else
            {
                // The UPDATE names each column, so assignments can appear in any order. Every
                // piece after the first must still begin with a comma, and the WHERE clause must
                // stay last. The row written is the one whose VenueID equals pModel.VenueID; the
                // venueID argument plays no part in this branch. VenueID and ExpiryValue are not
                // in this SET list, so an update leaves both as stored. MayRun again takes the
                // class-level VenueApps value.
                SQLstr = "UPDATE SdVenues SET AccountID=" + SQLSetIdStr(pModel.AccountID) +
                    ",TimeArrive='" + pModel.TimeArrive.Trim().Replace("'", "''") +
                    "',TimeDepart='" + pModel.TimeDepart.Trim().Replace("'", "''") +
                    "',DepositPercentage=" + pModel.DepositPercentage +
                    ",DepositDays=" + pModel.DepositDue +
                    ",RoundAccAmnts=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.RoundAccAmnts) +
                    ",MayRun=" + (int)VenueApps +
                    ",CurrencySymbol=@CurrencySymbol" +
                    ",NumberOfRooms = " + pModel.NumberOfRooms +
                    ",NumberOfSites = " + pModel.NumberOfSites +
                    ",NumberOfWorkstations=" + pModel.NumberOfWorkstations +
                    ",SupportType = '" + pModel.SupportType.Trim().Replace("'", "''") +
                    "',Version = '" + pModel.Version.Trim().Replace("'", "''") +
                    "',IsRental = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsRental) +
                    ",AmountAcquired = " + pModel.AmountAcquired +
                    ",SupportRemarks = '" + pModel.SupportRemarks.Trim().Replace("'", "''") +
                    "',AllocationDays = " + pModel.AllocationDays +
                    ",ForceDeposit = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ForceDeposit) +
                    ",ForceDepositPayment=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ForceDepositPayment) +
                    ",CommAutomate=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CommAutomate) +
                    ",CommOnInvoice=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CommOnInvoice) +
                    ",CommOnAccomOnly=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CommOnAccomOnly) +
                    ",TomsaPercentage = " + pModel.TomsaPercentage +
                    ",TomsaDisplay = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.TomsaDisplay) +
                    ",YearEnd = " + pModel.YearEnd +
                    ",PastelCatagory = " + pModel.PastelCategory;

                    // For V3 the update sets ReserSkin to 1. For other skins the column is not
                    // mentioned and keeps whatever is stored, so this method never clears it when
                    // a venue moves off V3.
                    if (pModel.SkinType == SkinTypes.SkinV3)
                    {
                        // The string ",ReserSkin = " joined to the int 1 renders as ",ReserSkin =
                        // 1".
                        SQLstr += ",ReserSkin = " + 1;
                    }

                    // From here on, many pieces are written as the char ',' followed by a string
                    // literal. The left side of each + is already a string, so C# concatenates
                    // rather than adding character codes; when editing, keep a string on one side
                    // of every +. This block also carries the five package flags, InvoicePackage
                    // to QuotationPackage, which the INSERT places much later, beside
                    // FixCommission. Order matters only in the INSERT.
                    SQLstr +=
                    ",ExportPath = '" + pModel.ExportPath.Trim().Replace("'", "''") +
                    "',Child1Text = '" + pModel.Child1Text.Trim().Replace("'", "''") +
                    "',Child2Text = '" + pModel.Child2Text.Trim().Replace("'", "''") +
                    "',Child3Text = '" + pModel.Child3Text.Trim().Replace("'", "''") +
                    "',UserLabel = " + DBUtils.SQLString(pModel.ReservationText1, false) +
                    ',' + "UserField1Label = " + DBUtils.SQLString(pModel.ReservationText2, false) +
                    ',' + "UserField2Label = " + DBUtils.SQLString(pModel.ReservationText3, false) +
                    ',' + "UserField3Label = " + DBUtils.SQLString(pModel.ReservationText4, false) +
                    ',' + "ContactText1 = " + DBUtils.SQLString(pModel.ContactText1, false) +
                    ',' + "ContactText2 = " + DBUtils.SQLString(pModel.ContactText2, false) +
                    ',' + "LinesToSkip = " + pModel.LinesToSkip +
                    ',' + "PrintStdHeader = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PrintStdHeader) +
                    ',' + "AutomateTransactions=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutomateTransactionsBool) +
                    ',' + "RateIncludeTomsa=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.RateIncludeTomsa) +
                    ',' + "Logo_ImageID=" + SQLSetIdStr(pModel.LogoImageID) +
                    ',' + "Brochure_ImageID=" + SQLSetIdStr(pModel.BrochureImageID) +
                    ',' + "Map_ImageID=" + SQLSetIdStr(pModel.MapImageID) +
                    ',' + "Watermark_ImageID=" + SQLSetIdStr(pModel.WatermarkImageID) +
                    ',' + "PromptReason=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PromptReason) +
                    ',' + "CancelResWithPayments=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CancelReservationWithPayments) +
                    ',' + "AllowTransEditAny=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowTransEditAny) +
                    ',' + "AllowTransReverseAny=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowTransReverseAny) +
                    ',' + "AllowInvoiceCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowInvoiceCancel) +
                    ',' + "UseProductTypeRate=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.UseProductTypeRate) +
                    ',' + "PromptCashup=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PromptCashup) +
                    ',' + "ProtectReports=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProtectReports) +
                    ',' + "InvoiceExclLevyFromPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceExclLevyFromPackage) +
                    ',' + "InvoiceSummariseAcc=" + pModel.InvoiceSummariseAcc +
                    ',' + "InvoiceShowRateNameAcc=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceShowRateNameAcc) +
                    ',' + "RateNameID=" + SQLSetIdStr(pModel.DefaultRateNameID) +
                    ',' + "Reservation_RateNameID=" + SQLSetIdStr(pModel.DefaultReservationRateNameID) +
                    ',' + "PastelDebtorControlAccount=" + DBUtils.SQLString(pModel.PastelDebtorControlAccount, true) +
                    ',' + "PastelGuestControlAccount=" + DBUtils.SQLString(pModel.PastelGuestControlAccount, true) +
                    ',' + "WebService=" + DBUtils.SQLString(pModel.WebService, true) +
                    ',' + "WebPortNo=" + SQLSetIdStr(pModel.WebPortNo) +
                    ',' + "WebCheckIPDelay=" + SQLSetIdStr(pModel.WebCheckIPDelay) +
                    ',' + "WebPingHostDelay=" + SQLSetIdStr(pModel.WebPingHostDelay) +
                    ",WebCGUIDno='" + pModel.WebHolderGUID +
                    "',WebVGUIDno='" + pModel.WebVenueGUID +
                    "',WebDescription=" + DBUtils.SQLString(pModel.TermsAndConditions, true) +
                    ',' + "TimeDayEnd=" + DBUtils.SQLString(pModel.TimeDayEnd, true) +
                    ',' + "ShowUserTasks=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowUserTasks) +
                    ',' + "IsLite=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsLite) +
                    ',' + "BOSinRES=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.BOSinRES) +
                    ',' + "ResetReserColor=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ResetReserColor) +
                    ',' + "ConfDepositPercentage=" + pModel.ConfDepositPercentage +
                    ',' + "ConfDepositDays=" + pModel.ConfDepositDue +
                    ',' + "ConfPaymentPercentage=" + pModel.ConfPaymentPercentage +
                    ',' + "ConfPaymentDays=" + pModel.ConfPaymentDue +
                    ',' + "SrvPortNo=" + pModel.SrvPortNo +
                    ',' + "Latitude=" + pModel.Latitude +
                    ',' + "Longitude=" + pModel.Longitude +
                    ',' + "InvoiceShowRateNameNonAcc=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceShowRateNameNonAcc) +
                    ',' + "IsTrail=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsTrail) +
                    ',' + "BOSinCMS=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.BOSinCMS) +
                    ',' + "SuppOpt1=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.HasSupport1) +
                    ',' + "Int_UserID=" + SQLSetIdStr(pModel.InterfaceUserID) +
                    ',' + "TentativeText=" + DBUtils.SQLString(pModel.TentativeText, true) +
                    ',' + "ResResponsibleText=" + DBUtils.SQLString(pModel.ResResponsibleText, true) +
                    ',' + "ForceRateAsk=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ForceRateAsk) +
                    ',' + "ActiveOutsInPOS=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ActiveOutsInPOS) +
                    ',' + "PrintNotePad=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PrintNotePad) +
                    ',' + "UseDebtors=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.UseDebtors) +
                    ',' + "WlistAsQuotes=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.WlistAsQuotes) +
                    ',' + "DepositDateType=" + pModel.DepositDateType +
                    ',' + "DepositAccType=" + pModel.DepositAccType +
                    ',' + "DepositLessComm=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DepositLessComm) +
                    ',' + "VenueSupport=" + DBUtils.SQLString(pModel.VenueSupport, true) +
                    ',' + "UseOLDDocs=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.UseOLDDocs) +
                    ',' + "UseHTMLInvoices=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.UseHTMLInvoices) +
                    ',' + "CancellationPolicy=" + await Tables.SQLString("SdVenues", "CancellationPolicy", pModel.CancellationPolicy, true) +
                    ',' + "InvoiceMessage=" + await Tables.SQLString("SdVenues", "InvoiceMessage", pModel.InvoiceMessage, true) +
                    ',' + "ProFormaMessage=" + await Tables.SQLString("SdVenues", "ProFormaMessage", pModel.ProFormaMessage, true) +
                    ',' + "DepositMessage=" + await Tables.SQLString("SdVenues", "DepositMessage", pModel.DepositMessage, true) +
                    ',' + "WaitlistMessage=" + await Tables.SQLString("SdVenues", "WaitlistMessage", pModel.WaitlistMessage, true) +
                    ',' + "QuotationMessage=" + await Tables.SQLString("SdVenues", "QuotationMessage", pModel.QuotationMessage, true) +
                    ',' + "InvoiceHeader=" + await Tables.SQLString("SdVenues", "InvoiceHeader", pModel.InvoiceHeader, true) +
                    ',' + "ProFormaHeader=" + await Tables.SQLString("SdVenues", "ProFormaHeader", pModel.ProFormaHeader, true) +
                    ',' + "DepositHeader=" + await Tables.SQLString("SdVenues", "DepositHeader", pModel.DepositHeader, true) +
                    ',' + "WaitlistHeader=" + await Tables.SQLString("SdVenues", "WaitlistHeader", pModel.WaitlistHeader, true) +
                    ',' + "QuotationHeader=" + await Tables.SQLString("SdVenues", "QuotationHeader", pModel.QuotationHeader, true) +
                    ',' + "InvoiceBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceBanking) +
                    ',' + "ProFormaBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProFormaBanking) +
                    ',' + "DepositBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DepositBanking) +
                    ',' + "WaitlistBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.WaitlistBanking) +
                    ',' + "QuotationBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.QuotationBanking) +
                    ',' + "InvoiceCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceCancel) +
                    ',' + "ProFormaCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProFormaCancel) +
                    ',' + "DepositCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DepositCancel) +
                    ',' + "WaitlistCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.WaitlistCancel) +
                    ',' + "QuotationCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.QuotationCancel) +
                    ',' + "CheckOutWithoutInvoice=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowCheckOutWithoutInvoice) +
                    ',' + "AllowSMSWebservice=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowSMSWebservice) +
                    ',' + "InvoiceSummariseNonAcc=" + pModel.InvoiceSummariseNonAcc +
                    ',' + "InvoiceDisplayAcc=" + pModel.InvoiceDisplayAcc +
                    ',' + "WordTemplate=" + SQLSetIdStr(pModel.WordTemplate) +
                    ',' + "EnforceContactText1=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceContactText1) +
                    ',' + "EnforceContactText2=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceContactText2) +
                    ',' + "EnforceBussinessSource=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceBussinessSource) +
                    ',' + "EnforceCarReg1=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceCarReg1) +
                    ',' + "EnforceEmail=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceEmail) +
                    ',' + "EnforceFax=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceFax) +
                    ',' + "EnforceFname=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceFname) +
                    ',' + "EnforceLname=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceLname) +
                    ',' + "EnforceMobile=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceMobile) +
                    ',' + "EnforceNationality=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceNationality) +
                    ',' + "EnforceReason=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceReason) +
                    ',' + "EnforceReservationText1=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceReservationText1) +
                    ',' + "EnforceReservationText2=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceReservationText2) +
                    ',' + "EnforceReservationText3=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceReservationText3) +
                    ',' + "EnforceReservationText4=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceReservationText4) +
                    ',' + "EnforceType=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceType) +
                    ',' + "EnforceVoucherNumber=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceVoucherNumber) +
                    ",EnforceTelNo=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceTelNo) +
                    ',' + "InvoiceDisplayNonAcc=" + pModel.InvoiceDisplayNonAcc +
                    ',' + "InvoiceDescAcc=" + DBUtils.SQLString(pModel.InvoiceDescAcc, false) +
                    ',' + "InvoiceDescNonAcc=" + DBUtils.SQLString(pModel.InvoiceDescNonAcc, false) +
                    ',' + "MaxGuests=" + SQLSetIdStr(pModel.MaxGuests) +
                    ',' + "InvoicePackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoicePackage) +
                    ',' + "ProFormaPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProFormaPackage) +
                    ',' + "DepositPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DepositPackage) +
                    ',' + "WaitlistPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.WaitlistPackage) +
                    ',' + "QuotationPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.QuotationPackage);
                // Builds the same comma-joined Location text for the update. Here the column name
                // travels with its value (Location='...'), so this piece could sit anywhere in the
                // SET list as long as its leading comma stays.
                var Location = "";

                // Each entry gets a trailing comma. A null Location list throws here, before any
                // connection or transaction exists.
                foreach (var Lsing in pModel.Location)
                {
                    Location += Lsing + ",";
                }

                // An empty list skips the trim and is stored as an empty string, not NULL, since
                // the value is always written inside quotes.
                if (Location.Length >= 1)
                {
                    // With one entry "North", the buffer "North," (6 characters) is cut to its
                    // first 5, "North".
                    Location = Location.Substring(0, Location.Length - 1);
                }
            // Writes Location with its quotes doubled, then the listing fields through
            // EventsActivities. SinglesFrom, DormsFrom and SharingFrom are appended as bare
            // numbers, so each must render as a valid SQL numeric literal. The texts go through
            // the awaited helper with the SdVenues table and their own column names.
            SQLstr = SQLstr + ",Location='" + Location.Replace("'", "''") +
                    "',VenueType=" + await Tables.SQLString("SdVenues", "VenueType", pModel.VenueType, true) +
                    ",SinglesFrom=" + pModel.SinglesFrom +
                    ",DormsFrom=" + pModel.DormsFrom +
                    ",SharingFrom=" + pModel.SharingFrom +
                    ",ChildPolicy=" + await Tables.SQLString("SdVenues", "ChildPolicy", pModel.ChildPolicy, true) +
                    ",StarGrading=" + SQLSetIdStr(pModel.StarGrading) +
                    ",WebDescriptionShort=" + await Tables.SQLString("SdVenues", "WebDescriptionShort", pModel.WebDescriptionShort, true) +
                    ",Attractions=" + await Tables.SQLString("SdVenues", "Attractions", pModel.Attractions, true) +
                    ",EventsActivities=" + await Tables.SQLString("SdVenues", "EventsActivities", pModel.EventsActivities, true);

                #region
                // Cleared so that the facilities text starts empty instead of continuing the
                // Location text just written.
                Location = "";

                // Same join and trailing-comma trim as for Location: "Pool" and "Spa" become
                // "Pool,Spa".
                foreach (var Lsing in pModel.FacilitiesProvided)
                {
                    // Entries keep the order the collection yields them; nothing here sorts them
                    // or removes duplicates.
                    Location += Lsing + ",";
                }

                if (Location.Length >= 1)
                {
                    Location = Location.Substring(0, Location.Length - 1);
                }
                #endregion
                // Assigns FacilitiesProvided and five text columns by name. Many columns appear
                // only in this UPDATE and not in the INSERT, among them GOAText, GOSMsgCellNo,
                // eGuestText, AutoLogoutTime, ManagePOSGratuities, ManageRESGratuities, the Theme
                // columns and EnforceMFA. A newly inserted venue keeps the database's values for
                // those columns until it is first saved through this branch.
                SQLstr = SQLstr
                    + ",FacilitiesProvided='" + Location.Replace("'", "''") +
                    "',LanguagesSpoken=" + await Tables.SQLString("SdVenues", "LanguagesSpoken", pModel.LanguagesSpoken, true) +
                    ",Directions=" + await Tables.SQLString("SdVenues", "Directions", pModel.Directions, true) +
                    ",WebCancellationPolicy=" + await Tables.SQLString("SdVenues", "WebCancellationPolicy", pModel.WebCancellationPolicy, true) +
                    ",DistFromAirport=" + await Tables.SQLString("SdVenues", "DistFromAirport", pModel.DistFromAirport, true) +
                    ",AirportName=" + await Tables.SQLString("SdVenues", "AirportName", pModel.AirportName, true);

                // Cleared again, this time for ExtWebsites.
                Location = "";

                // Joins the websites the same way. Each entry must already be in the form to be
                // stored, since nothing here trims or validates it.
                foreach (var Lsing in pModel.ExtWebsites)
                {
                    // A website listed twice in the collection is stored twice.
                    Location += Lsing + ",";
                }

                if (Location.Length >= 1)
                {
                    Location = Location.Substring(0, Location.Length - 1);
                }
                // Rest of the SET list, up to the WHERE clause. Several values are derived inline.
                // PayGateCompanyID writes NULL unless positive: 0 gives NULL, 42 gives 42.
                // AutoLogoutTime writes 30 for zero or negative values: -5 gives 30, 15 gives 15.
                // A null ThemeBackgroundImageID becomes -1 before SQLSetIdStr. Texts using
                // ?.Replace, such as BookingcomMessage, become '' when null, because concatenating
                // a null string adds nothing. PreCheckInIntroductionText and
                // EGuestIntroductionText call ToString, so they must be set.
                SQLstr = SQLstr +
                    ",ExtWebsites='" + Location.Replace("'", "''") +
                    "',Main_ImageID=" + SQLSetIdStr(pModel.MainImageID) +
                    ",Small_ImageID=" + SQLSetIdStr(pModel.SmallImageID) +
                    ",Rooms_ImageID=" + SQLSetIdStr(pModel.RoomsImageID) +
                    ",Facilities_ImageID=" + SQLSetIdStr(pModel.FacilitiesImageID) +
                    ",PrimaryTaxCode=" + pModel.PrimaryTaxCode +
                    ",LongStayTaxCode=" + pModel.LongStayTaxCode +
                    ",GDCCharacter=" + await Tables.SQLString("SdVenues", "GDCCharacter", pModel.GDCCharacter, false) +
                    ",InvoiceSummarisePackages=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceSummarisePackages) +
                    ",InvoiceDisplayPayExp=" + pModel.InvoiceDisplayPayExp +
                    ",InvoiceSummarisePayExp=" + pModel.InvoiceSummarisePayExp +
                    ",RecordInternetPayments=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.RecordInternetPayments) +
                    ",AllowCheckOutWithoutPayments=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowCheckOutWithBalance) +
                    ",CMSTimeArrive='" + pModel.CMSTimeArrive.Trim().Replace("'", "''") +
                    "',CMSTimeDepart='" + pModel.CMSTimeDepart.Trim().Replace("'", "''") +
                    "',InvoiceDetailedConfAccDesc=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceDetailedAccConfDesc) +
                    ",CMSStartMonday=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CMSStartMonday) +
                    ",InvoiceFormat=" + SQLSetIdStr(pModel.InvoiceFormat) +
                    ",ForceTaxSelection=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ForceTaxSelection) +
                    ",ShowSubTotals=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowSubTotals) +
                    ",ShowCustomHeader=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowCustomHeader) +
                    ",AutomateTransactionsAtDayEnd=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutomateTransactionsAtDayEnd) +
                    ",GenerateAllDays=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GenerateAllDays) +
                    ",DepositAccomOnly=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DepositAccomOnly) +
                    ",ConfDepositAccomConfOnly=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDepositAccomConfOnly) +
                    ",InvoiceSummarisePackagesByDay=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceSummarisePackagesByDay) +
                    ",GenAccommFromRates=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GenAccommFromRates) +
                    ",ContactDatabaseServer=" + await Tables.SQLString("SdVenues", "ContactDatabaseServer", pModel.ContactDatabaseServer, true) +
                    ",ContactDatabaseName=" + await Tables.SQLString("SdVenues", "ContactDatabaseName", pModel.ContactDatabaseName, true) +
                    ",AddressWorkAddress=" + await Tables.SQLString("SdVenues", "AddressWorkAddress", pModel.AddressWorkAddress, true) +
                    ",AddressWorkCity=" + await Tables.SQLString("SdVenues", "AddressWorkCity", pModel.AddressWorkCity, true) +
                    ',' + "AddressWorkProv=" + await Tables.SQLString("SdVenues", "AddressWorkProv", pModel.AddressWorkProv, true) +
                    ',' + "AddressWorkCode=" + await Tables.SQLString("SdVenues", "AddressWorkCode", pModel.AddressWorkCode, true) +
                    ',' + "AddressWorkCntryID=" + SQLSetIdStr(pModel.AddressWorkCntryID) +
                    ',' + "AddressPostalAddress=" + await Tables.SQLString("SdVenues", "AddressPostalAddress", pModel.AddressPostalAddress, true) +
                    ',' + "AddressPostalCity=" + await Tables.SQLString("SdVenues", "AddressPostalCity", pModel.AddressPostalCity, true) +
                    ',' + "AddressPostalProv=" + await Tables.SQLString("SdVenues", "AddressPostalProv", pModel.AddressPostalProv, true) +
                    ',' + "AddressPostalCode=" + await Tables.SQLString("SdVenues", "AddressPostalCode", pModel.AddressPostalCode, true) +
                    ',' + "AddressPostalCntryID=" + SQLSetIdStr(pModel.AddressPostalCntryID) +
                    ',' + "CompanyRegNo=" + await Tables.SQLString("SdVenues", "CompanyRegNo", pModel.CompanyRegNo, true) +
                    ',' + "VATRegNo=" + await Tables.SQLString("SdVenues", "VATRegNo", pModel.VATRegNo, true) +
                    ',' + "TelBusiness=" + await Tables.SQLString("SdVenues", "TelBusiness", pModel.TelBusiness, true) +
                    ',' + "TelAfterHours=" + await Tables.SQLString("SdVenues", "TelAfterHours", pModel.TelAfterHours, true) +
                    ',' + "TelFax=" + await Tables.SQLString("SdVenues", "TelFax", pModel.TelFax, true) +
                    ',' + "EmailManager=" + await Tables.SQLString("SdVenues", "EmailManager", pModel.EmailManager, true) +
                    ',' + "WebSite=" + await Tables.SQLString("SdVenues", "WebSite", pModel.WebSite, true) +
                    ',' + "CCardTypeID=" + SQLSetIdStr(pModel.CCardTypeID) +
                    ',' + "CCardNumber=" + await Tables.SQLString("SdVenues", "CCardNumber", pModel.CCardNumber, true) +
                    ',' + "CCardHolderName=" + await Tables.SQLString("SdVenues", "CCardHolderName", pModel.CCardHolderName, true) +
                    ',' + "CCardCVVCode=" + await Tables.SQLString("SdVenues", "CCardCVVCode", pModel.CCardCVVCode, true) +
                    ',' + "CCardExpMonth=" + SQLSetIdStr(pModel.CCardExpMonth) +
                    ',' + "CCardExpYear=" + SQLSetIdStr(pModel.CCardExpYear) +
                    ',' + "BankAccountTypeID=" + SQLSetIdStr(pModel.BankAccountTypeID) +
                    ',' + "BankName=" + await Tables.SQLString("SdVenues", "BankName", pModel.BankName, true) +
                    ',' + "BankBranchName=" + await Tables.SQLString("SdVenues", "BankBranchName", pModel.BankBranchName, true) +
                    ',' + "BankBranchCode=" + await Tables.SQLString("SdVenues", "BankBranchCode", pModel.BankBranchCode, true) +
                    ',' + "BankAccountHolder=" + await Tables.SQLString("SdVenues", "BankAccountHolder", pModel.BankAccountHolder, true) +
                    ',' + "BankAccountNumber=" + await Tables.SQLString("SdVenues", "BankAccountNumber", pModel.BankAccountNumber, true) +
                    ',' + "BankSwiftCode=" + await Tables.SQLString("SdVenues", "BankSwiftCode", pModel.BankSwiftCode, true) +
                    ',' + "AccountNumber=" + await Tables.SQLString("SdVenues", "AccountNumber", pModel.AccountNumber, true) +
                    ',' + "CompanyName=" + await Tables.SQLString("SdVenues", "CompanyName", pModel.CompanyName, true) +
                    ',' + "MerchantNumber=" + await Tables.SQLString("SdVenues", "MerchantNumber", pModel.MerchantNumber, true) +
                    ',' + "EnforceOnlineModeOfTravel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineModeOfTravel) +
                    ',' + "EnforceOnlineBusinessSource=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineBusinessSource) +
                    ',' + "DefaultCountryID=" + SQLSetIdStr(pModel.DefaultCountryID) +
                    ',' + "DefaultTitleID=" + SQLSetIdStr(pModel.DefaultTitleID) +
                    ',' + "ProtectInvoices=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProtectInvoices) +
                    ',' + "ForceCashupsBeforeDayEnd=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ForceCashupsBeforeDayEnd) +
                    ',' + "DayEndPaymentsByCaptureDate=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DayEndPaymentsByCaptureDate) +
                    ',' + "ShowSummary=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowSummary) +
                    ',' + "LevyHeading=" + await Tables.SQLString("SdVenues", "LevyHeading", pModel.LevyHeading, false) +
                    ',' + "SurveyActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SurveyActive) +
                    ',' + "SurveyManualControl=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SurveyManualControl) +
                    ',' + "EnforceOnCheckIn=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnCheckIn) +
                    ',' + "DrawStockFromMainStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DrawStockFromMainStorage) +
                    ',' + "BackupSetting=" + SQLSetIdStr((int)pModel.VenueBackupSetting) +
                    ",LastBackupDate=@LastBackupDate" +
                    ',' + "EnforceProvinceState=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceProvinceState) +
                    ',' + "InvSummarisePackagesByReservation=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceSummarisePackagesByReservation) +
                    ',' + "InvoiceSummarisePOSTrans=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceSummarisePOSTrans) +
                    ',' + "BirthdayMessage=" + await Tables.SQLString("SdVenues", "BirthdayMessage", pModel.BirthdayMessage, true) +
                    ',' + "BirthdayEmailSubject=" + await Tables.SQLString("SdVenues", "BirthdayEmailSubject", pModel.BirthdayEmailSubject, true) +
                    ',' + "AnniversaryMessage=" + await Tables.SQLString("SdVenues", "AnniversaryMessage", pModel.AnniversaryMessage, true) +
                    ',' + "AnniversaryEmailSubject=" + await Tables.SQLString("SdVenues", "AnniversaryEmailSubject", pModel.AnniversaryEmailSubject, true) +
                    ',' + "SmallRemarks=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SmallRemarksBox) +
                    ',' + "ConvertCustomDocsPDF=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConvertCustomDocsPDF) +
                    ',' + "Name=" + await Tables.SQLString("SdVenues", "Name", pModel.Name, true) +
                    ',' + "ManageByInvoiceControl=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ManageByInvoiceControl) +
                    ',' + "ZeroRatedTaxCode=" + pModel.ZeroRatedTaxCode +
                    ',' + "StandardAccommodationTaxCode=" + pModel.StandardAccommodationTaxCode +
                    ',' + "BadDebtTaxCode=" + pModel.BadDebtTaxCode +
                    ',' + "AccountingSystemType=" + SQLSetIdStr(pModel.AccountingSystem) +
                    ',' + "PastelGLSupplierCode=" + DBUtils.SQLString(pModel.PastelGLSupplierCode, true) +
                    ',' + "PastelGLSupplierDescription=" + DBUtils.SQLString(pModel.PastelGLSupplierDescription, true) +
                    ',' + "PastelGLDepositCode=" + DBUtils.SQLString(pModel.PastelGLDepositCode, true) +
                    ',' + "PastelGLDepositDescription=" + DBUtils.SQLString(pModel.PastelGLDepositDescription, true) +
                    ',' + "PastelSupplierTaxID=" + SQLSetIdStr(pModel.PastelSupplierTaxID) +
                    ',' + "PastelCompanyID=" + SQLSetIDLongStr(pModel.PastelCompanyID) +
                    ',' + "AutomatedEmailMessage=" + await Tables.SQLString("SdVenues", "AutomatedEmailMessage", pModel.AutomatedEmailMessage, true) +
                    ',' + "PastelExludeSuppliersGRVs=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PastelExludeSuppliersGRVs) +
                    ',' + "PostSummary=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PostSummary) +
                    ',' + "PayNowID=" + SQLSetIdStr(pModel.PayNowID) +
                    ',' + "DisallowUpgrade=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DisallowUpgrade) +
                    ',' + "SageUserName=" + await Tables.SQLString("SdVenues", "SageUserName", pModel.SageUserName, true) +
                    ',' + "SagePassword=" + await Tables.SQLString("SdVenues", "SagePassword", pModel.SagePassword, true) +
                    ',' + "PastelExcludePayments=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PastelExcludePayments) +
                    ',' + "PermitInHouseCheckedOutOnly=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PermitInHouseCheckedOutOnly) +
                    ',' + "IndemnityText=" + DBUtils.SQLString(pModel.IndemnityText, true) +
                    ',' + "CMSAutomateAccomChg=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CMSAutomateAccomChg) +
                    ',' + "CMSAutomateConfChg=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CMSAutomateConfChg) +
                    ',' + "RequestBackup=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.RequestBackup) +
                    ',' + "ActivateForeignCurrency=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ActivateForeignCurrency) +
                    ',' + "AlternativeCurrencyName=" + DBUtils.SQLString(pModel.ForeignCurrencyName, true) +
                    ',' + "FixCommission=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.FixCommission) +
                    ',' + "GOAText=" + DBUtils.SQLString(pModel.GOAText, true) +
                    ',' + "GOSMsgCellNo=" + DBUtils.SQLString(pModel.GOSMsgCellNo, true) +
                    ',' + "eGuestText=" + DBUtils.SQLString(pModel.eGuestTextLordalia, true) +
                    ',' + "IgnoreDatesOnCheckInAppSearch=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IgnoreDatesOnCheckInAppSearch) +
                    ',' + "ReplicateOptionsMaster=" + pModel.ReplicateOptionsMaster +
                    ',' + "ReplicateOptionsSlave1=" + pModel.ReplicateOptionsSlave1 +
                    ',' + "ReplicateOptionsSlave2=" + pModel.ReplicateOptionsSlave2 +
                    ',' + "CancellationPolicyConference=" + await Tables.SQLString("SdVenues", "CancellationPolicyConference", pModel.CancellationPolicyConference, true) +
                    ',' + "AdminFirstName=" + await Tables.SQLString("SdVenues", "AdminFirstName", pModel.AdminFirstName, true) +
                    ',' + "AdminLastName=" + await Tables.SQLString("SdVenues", "AdminLastName", pModel.AdminLastName, true) +
                    ',' + "WebCancellationPolicy2=" + await Tables.SQLString("SdVenues", "WebCancellationPolicy2", pModel.WebCancellationPolicy2, true) +
                    ',' + "PetsPolicy=" + await Tables.SQLString("SdVenues", "PetsPolicy", pModel.PetsPolicy, true) +
                    ',' + "ChildPolicy2=" + await Tables.SQLString("SdVenues", "ChildPolicy2", pModel.ChildPolicy2, true) +
                    ',' + "GuestIdentification=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GuestIdentification) +
                    ',' + "InformArrivalTime=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InformArrivalTime) +
                    ',' + "Renovation=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.Renovation) +
                    ',' + "PayBeforeStay=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PayBeforeStay) +
                    ',' + "SecurityDeposit=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SecurityDeposit) +
                    ',' + "SecurityDepositAmount=" + pModel.SecurityDepositAmount +
                    ',' + "AirportCode=" + await Tables.SQLString("SdVenues", "AirportCode", pModel.AirportCode, true) +
                    ',' + "TransportPrice=" + pModel.TransportPrice +
                    ',' + "JourneyTime=" + await Tables.SQLString("SdVenues", "JourneyTime", pModel.JourneyTime, true) +
                    ',' + "TransportArranged=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.TransportArranged) +
                    ',' + "TransportType=" + await Tables.SQLString("SdVenues", "TransportType", pModel.TransportType, true) +
                    ',' + "TattooRestriction=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.TattooRestriction) +
                    ',' + "RenovationFrom=@RenovationFrom" +
                    ',' + "RenovationTo=@RenovationTo" +
                    ',' + "HasRestaurant=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.HasRestaurant) +
                    ',' + "BreakfastPrice=" + pModel.BreakfastPrice +
                    ',' + "ReportServers=" + DBUtils.SQLString(pModel.ReportServers, true) +
                    ',' + "Conference_RateNameID=" + SQLSetIdStr(pModel.DefaultConferenceRateNameID) +
                    ',' + "DefaultCMSCalenderView=" + SQLSetIdStr(pModel.DefaultCMSCalenderView) +
                    ',' + "EnforceOnlineMobileNo=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineMobileNo) +
                    ',' + "EnforceOnlineTelNo=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineTelNo) +
                    ',' + "EnforceOnlineAddress=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineAddress) +
                    ',' + "EnforceOnlineNationality=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineNationality) +
                    ',' + "ShowOnlineMobileNo=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineMobileNo) +
                    ',' + "ShowOnlineTelNo=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineTelNo) +
                    ',' + "ShowOnlineAddress=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineAddress) +
                    ',' + "ShowOnlineNationality=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineNationality) +
                    ',' + "Scale_EAN_Code=" + SQLSetIdStr(pModel.ScaleEANCode) +
                    ',' + "ProformaFormat=" + SQLSetIdStr(pModel.ProformaFormat) +
                    ',' + "QuotationFormat=" + SQLSetIdStr(pModel.QuotationFormat) +
                    ',' + "WaitlistFormat=" + SQLSetIdStr(pModel.WaitlistFormat) +
                    ',' + "DepositFormat=" + SQLSetIdStr(pModel.DepositFormat) +
                    ',' + "WordInvoiceTemplate=" + SQLSetIdStr(pModel.WordInvoiceTemplate) +
                    ',' + "WordProformaTemplate=" + SQLSetIdStr(pModel.WordProformaTemplate) +
                    ',' + "WordDepositTemplate=" + SQLSetIdStr(pModel.WordDepositTemplate) +
                    ',' + "WordQuotationTemplate=" + SQLSetIdStr(pModel.WordQuotationTemplate) +
                    ',' + "WordWaitlistTemplate=" + SQLSetIdStr(pModel.WordWaitlistTemplate) +
                    ',' + "CalendarDisplay=" + DBUtils.SQLString(pModel.CalendarDisplay, true) +
                    ',' + "ServerNo=" + SQLSetIdStr(pModel.ServerNo) +
                    ',' + "SingleGroupContact=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SingleGroupContact) +
                    ',' + "PastelExpensesCode=" + DBUtils.SQLString(pModel.PastelExpensesCode, true) +
                    ',' + "PermitActiveOutDayEnd=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PermitActiveOutDayEnd) +
                    ',' + "ForceDayEndDays=" + SQLSetIdStr(pModel.ForceDayEndDays) +
                    ',' + "PastelExpensesDescription=" + DBUtils.SQLString(pModel.PastelExpensesDescription, true) +
                    ',' + "PastelCOSCode=" + DBUtils.SQLString(pModel.PastelCOSCode, true) +
                    ',' + "PastelCOSDescription=" + DBUtils.SQLString(pModel.PastelCOSDescription, true) +
                    ',' + "RemotePOSHostedURL=" + DBUtils.SQLString(pModel.POSRemoteRes.RemotePOSHostedURL, true) +
                    ',' + "POSRemoteResPostCasualSales=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.POSRemoteRes.PostCasualSales) +
                    ',' + "PersonalInfoAuthText=" + DBUtils.SQLString(pModel.PersonalInfoAuthText, true) +
                    ',' + "MarketingAuthText=" + DBUtils.SQLString(pModel.MarketingAuthText, true) +
                    ',' + "InvoiceSummarisePackagesByPax=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceSummarisePackagesByPax) +
                    ',' + "AutoCancelReservations=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoCancelReservations) +
                    ',' + "BreakfastEndTime=" + DBUtils.SQLString(pModel.BreakfastEndTime, false) +
                    ',' + "LunchEndTime=" + DBUtils.SQLString(pModel.LunchEndTime, false) +
                    ',' + "DinnerStartTime=" + DBUtils.SQLString(pModel.DinnerStartTime, false) +
                    ',' + "DinnerEndTime=" + DBUtils.SQLString(pModel.DinnerEndTime, false) +
                    ',' + "PostSummaryTotals=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PostSummaryTotals) +
                    ',' + "PastelDebtorControlGuid='" + pModel.PastelDebtorControlGuid +
                    "',PastelCashSaleGuid = '" + pModel.PastelCashSaleGuid +
                    "',PastelSupplierItemGuid = '" + pModel.PastelSupplierItemGuid +
                    "',PastelCreateItemGuid = '" + pModel.PastelCreateItemGuid +
                    "'" + ',' + "BookingComVenueName=" + DBUtils.SQLString(pModel.BookingComVenueName, true) +
                    ',' + "SecurityDepositCollectMethod=" + DBUtils.SQLString(pModel.SecurityDepositCollectMethod, true) +
                    ',' + "SecurityDepositCollectWhen=" + DBUtils.SQLString(pModel.SecurityDepositCollectWhen, true) +
                    ',' + "SecurityDepositCollectNumDays=" + SQLSetIdStr(pModel.SecurityDepositCollectNumDays) +
                    ',' + "SecurityDepositReturnMethod=" + DBUtils.SQLString(pModel.SecurityDepositReturnMethod, true) +
                    ',' + "SecurityDepositReturnWhen=" + DBUtils.SQLString(pModel.SecurityDepositReturnWhen, true) +
                    ',' + "EnforceOnlineIDPassport=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceOnlineIDPassport) +
                    ',' + "ShowOnlineIDPassport=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineIDPassport) +
                    ',' + "PastelPayoutSuppAccountID=" + SQLSetIDLongStr(pModel.PastelPayoutSuppAccountID) +
                    ',' + "ShowRatePDF=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowRatePDF) +
                    ',' + "PayGateCompanyID=" + (pModel.PayGateCompanyID > 0 ? pModel.PayGateCompanyID.ToString() : "NULL") +
                    ',' + "PayGatePassword=" + DBUtils.SQLString(pModel.PayGatePassword, true) +
                    ',' + "SaveCancelAsNoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SaveCancelAsNoShow) +
                    ',' + "ZapperMerchantID=" + SQLSetIDLongStr(pModel.ZapperMerchantID) +
                    ',' + "ZapperIP=" + DBUtils.SQLString(pModel.ZapperIP, true) +
                    ',' + "ZapperPort=" + SQLSetIdStr(pModel.ZapperPort) +
                    ",ZapperToken='" + pModel.ZapperToken +
                    "',ZapperKey='" + pModel.ZapperKey +
                    "'" + ',' + "ZapperCurrencyID=" + SQLSetIdStr(pModel.ZapperCurrencyID) +
                    ',' + "ZapperSiteID=" + SQLSetIDLongStr(pModel.ZapperSiteID) +
                    ',' + "AllocateSupervisorPaymentsToWaiter=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllocateSupervisorPaymentsToWaiter) +
                    ',' + "ReviewTotalScore=" + pModel.ReviewTotalScore +
                    ',' + "ReviewCleanScore=" + pModel.ReviewCleanScore +
                    ',' + "ReviewLocationScore=" + pModel.ReviewLocationScore +
                    ',' + "ReviewComfortScore=" + pModel.ReviewComfortScore +
                    ',' + "ReviewValueScore=" + pModel.ReviewValueScore +
                    ',' + "EmployeeDoNotify=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EmployeeDoNotify) +
                    ',' + "EmployeeNotifyID=" + SQLSetIdStr(pModel.EmployeeNotifyID) +
                    ',' + "AutoSendAccomConfirmation=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoSendAccomConfirmation) +
                    ',' + "AutoSendConfConfirmation=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoSendConfConfirmation) +
                    ',' + "AutoInvoiceBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoInvoiceBanking) +
                    ',' + "AutoInvoicePackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoInvoicePackage) +
                    ',' + "AutoInvoiceCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoInvoiceCancel) +
                    ",BookingcomMessage='" + pModel.BookingcomMessage?.Replace("'", "''") +
                    "'" + ',' + "ConfirmGuestDocumentID =" + SQLSetIdStr(pModel.ConfirmGuestDocumentID) +
                    ',' + "ConfirmCompanyDocumentID =" + SQLSetIdStr(pModel.ConfirmCompanyDocumentID) +
                    ',' + "ConfirmGroupGuestDocumentID =" + SQLSetIdStr(pModel.ConfirmGroupGuestDocumentID) +
                    ',' + "ConfirmGroupCompanyDocumentID =" + SQLSetIdStr(pModel.ConfirmGroupCompanyDocumentID) +
                    ',' + "DoAutoSendDocs =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DoAutoSendDocs) +
                    ",OnlineReservationText ='" + pModel.OnlineReservationText?.Replace("'", "''") +
                    "',ManualReservationText ='" + pModel.ManualReservationText?.Replace("'", "''") +
                    "',ShowOnlineModeOfTravel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineModeOfTravel) +
                    ',' + "ShowOnlineBusinessSource=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowOnlineBusinessSource) +
                    ",CheckInEmailSubject ='" + pModel.CheckInEmailSubject?.Replace("'", "''") + 
                    "',CheckInEmailSMSBody ='" + pModel.CheckInEmailSMSBody?.Replace("'", "''") +
                    "'" + ',' + "CurrencyNumber=@CurrencyNumber" + 
                    ',' + "ForeignCurrencyID=@ForeignCurrencyID" +
                    ',' + "PreOrderProductsOnCheckInApp =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PreOrderProductsOnCheckInApp) +
                    ",PreCheckInMessage ='" + pModel.PreCheckInMessage?.Replace("'", "''") +
                    "',EnforcePhotoMessage ='" + pModel.EnforcePhotoMessage?.Replace("'", "''") +
                    "',EnforceImageMessage ='" + pModel.EnforceImageMessage?.Replace("'", "''") +
                    "',PhotoButtonText ='" + pModel.PhotoButtonText?.Replace("'", "''") +
                    "',AttachPhotoButtonText ='" + pModel.AttachPhotoButtonText?.Replace("'", "''") +
                    "'" + ',' + "AccountingCompanyName=" + DBUtils.SQLString(pModel.AccountingCompanyName, true) +
                    ',' + "EmployeeGroupDoNotify=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EmployeeGroupDoNotify) +
                    ',' + "EmployeeNotifyGroupID=" + SQLSetIdStr(pModel.EmployeeNotifyGroupID) +
                    ',' + "ShowAvailability=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowAvailability) +
                    ',' + "AllowPayLater=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AllowPayLater) +
                    ',' + "RemotePOSHostedVenueID=" + SQLSetIdStr(pModel.POSRemoteRes.RemotePOSHostedVenueID) +
                    ',' + "ManagePOSGratuities=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ManagePOSGratuities) +
                    ',' + "ManageRESGratuities=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ManageRESGratuities) +
                    ',' + "GoogleMapsPin=" + DBUtils.SQLString(pModel.GoogleMapsPin, true) +
                    ',' + "InvoiceStandardSummary=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceStandardSummary) +
                    ',' + "InvoiceArrivalDepartDateCheck=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceArrivalDepartDateCheck) +
                    ',' + "InvoiceRoomOption=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceRoomOption) +
                    ',' + "InvoicePerPerson=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoicePerPerson) +
                    ',' + "InvoicePerNight=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoicePerNight) +
                    ',' + "InvoiceGuestName=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.InvoiceGuestName) +
                    ",EGuestMessage ='" + pModel.EGuestMessage?.Replace("'", "''") +
                    "'" + ',' + "NightsBridgeBBID=" + DBUtils.SQLString(pModel.NightsBridgeBBID, true) +
                    ',' + "PreCheckInHTMLDocID=" + SQLSetIdStr(pModel.PreCheckInHTMLDocID) +
                    ',' + "CreateNoteOnGuestPreCheckIn=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CreateNoteOnGuestPreCheckIn) +
                    ',' + "CreateNoteOnEGuestFormComplete=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CreateNoteOnEGuestFormComplete) +
                    ',' + "CreateNoteOnManualPayment=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CreateNoteOnManualPayment) +
                    ',' + "AutomatedNotifyEmail1=" + DBUtils.SQLString(pModel.AutomatedNotifyEmail1, true) +
                    ',' + "AutomatedNotifyEmail2=" + DBUtils.SQLString(pModel.AutomatedNotifyEmail2, true) +
                    ',' + "SetIntCatTaxed=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SetIntCatTaxed) +
                    ',' + "CasualInvoiceBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualInvoiceBanking) +
                    ',' + "CasualInvoicePackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualInvoicePackage) +
                    ',' + "CasualInvoiceCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualInvoiceCancel) +
                    ',' + "CasualProformaBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualProformaBanking) +
                    ',' + "CasualProformaPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualProformaPackage) +
                    ',' + "CasualProformaCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CasualProformaCancel) +
                    ',' + "DebtorInvoiceBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorInvoiceBanking) +
                    ',' + "DebtorInvoicePackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorInvoicePackage) +
                    ',' + "DebtorInvoiceCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorInvoiceCancel) +
                    ',' + "DebtorProformaBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorProformaBanking) +
                    ',' + "DebtorProformaPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorProformaPackage) +
                    ',' + "DebtorProformaCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DebtorProformaCancel) +
                    ',' + "GoogleHotelPropertyName=" + DBUtils.SQLString(pModel.GoogleHotelPropertyName, true) +
                    ',' + "GoogleHotelActivated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GoogleHotelActivated) +
                    ',' + "GoogleHotelLinked=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GoogleHotelLinked) +
                    ',' + "DisplayUnitsLeft=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.DisplayUnitsLeft) +
                    ',' + "TelMobile=" + await Tables.SQLString("SdVenues", "TelMobile", pModel.TelMobile, true) +
                    ',' + "AutoInvPostedDebtorsFromPOS=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.AutoInvPostedDebtorsFromPOS) +
                    ',' + "PastelDeliveryCode=" + await Tables.SQLString("SdVenues", "PastelDeliveryCode", pModel.PastelDeliveryCode, true) +
                    ',' + "PastelDeliveryDescription=" + await Tables.SQLString("SdVenues", "PastelDeliveryDescription", pModel.PastelDeliveryDescription, true) +
                    ',' + "PastelSupDiscCode=" + await Tables.SQLString("SdVenues", "PastelSupDiscCode", pModel.PastelSupDiscCode, true) +
                    ',' + "PastelSupDiscDescription=" + await Tables.SQLString("SdVenues", "PastelSupDiscDescription", pModel.PastelSupDiscDescription, true) +
                    ',' + "AutoLogoutTime=" + (pModel.AutoLogoutTime <= 0 ? 30 : pModel.AutoLogoutTime) +
                    ',' + "PostPaymentsSummary=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PostPaymentsSummary) +
                    ',' + "SupplierPrefix=" + await Tables.SQLString("SdVenues", "SupplierPrefix", pModel.SupplierPrefix, true) +
                    ',' + "PastelRCDepositCode=" + await Tables.SQLString("SdVenues", "PastelRCDepositCode", pModel.PastelRCDepositCode, true) +
                    ',' + "PastelRCDepositDescription=" + await Tables.SQLString("SdVenues", "PastelRCDepositDescription", pModel.PastelRCDepositDescription, true) +
                    ',' + "CompanyStatementBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CompanyStatementBanking) +
                    ',' + "CompanyStatementCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CompanyStatementCancel) +
                    ',' + "GuestStatementBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GuestStatementBanking) +
                    ',' + "GuestStatementCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.GuestStatementCancel) +
                    ',' + "AccountingAnalysisTypeID=" + await Tables.SQLString("SdVenues", "AccountingAnalysisTypeID", pModel.AccountingAnalysisTypeID, true) +
                    ',' + "AccAnalysisTypeDescription=" + await Tables.SQLString("SdVenues", "AccAnalysisTypeDescription", pModel.AccAnalysisTypeDescription, true) +
                    ',' + "MapByCategory=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.MapByCategory) +
                    ',' + "MapBySubCategory=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.MapBySubCategory) +
                    ',' + "MapRevCentres=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.MapRevCentres) +
                    ',' + "SendGuestConfirmationSMS=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SendGuestConfirmationSMS) +
                    ',' + "SendVenueConfirmationSMS=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.SendVenueConfirmationSMS) +
                    ',' + "SMSConfNumbers=" + DBUtils.SQLString(pModel.SMSConfNumbers, true) +
                    ',' + "EnforceIDNo=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceIDNo) +
                    ',' + "EnforcePassportNo=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforcePassportNo) +
                    ',' + "BlockPos=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.BlockPos) +
                    ',' + "GoogleTagID=" + DBUtils.SQLString(pModel.GoogleTagID, true) +
                    ',' + "EnforceMFA=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceMFA) +
                    ',' + "EGuestEmailSubject=" + DBUtils.SQLString(pModel.EGuestEmailSubject, true) +
                    ',' + "PastelCreateItemCode=" + await Tables.SQLString("SdVenues", "PastelCreateItemCode", pModel.PastelCreateItemCode, true) +
                    ',' + "PastelCreateItemDescription=" + await Tables.SQLString("SdVenues", "PastelCreateItemDescription", pModel.PastelCreateItemDescription, true) +
                    ',' + "ProcessVirtualCards=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProcessVirtualCards) +
                    ',' + "ProcessCreditCards=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ProcessCreditCards) +
                    ',' + "TimeZoneID=" + await Tables.SQLString("SdVenues", "TimeZoneID", pModel.TimeZoneID, false) +
                    ',' + "ConfInvoiceBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfInvoiceBanking) +
                    ',' + "ConfInvoicePackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfInvoicePackage) +
                    ',' + "ConfInvoiceCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfInvoiceCancel) +
                    ',' + "ConfProformaBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfProformaBanking) +
                    ',' + "ConfProformaPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfProformaPackage) +
                    ',' + "ConfProformaCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfProformaCancel) +
                    ',' + "ConfWaitlistBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfWaitlistBanking) +
                    ',' + "ConfWaitlistPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfWaitlistPackage) +
                    ',' + "ConfWaitlistCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfWaitlistCancel) +
                    ',' + "ConfQuotationBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfQuotationBanking) +
                    ',' + "ConfQuotationPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfQuotationPackage) +
                    ',' + "ConfQuotationCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfQuotationCancel) +
                    ',' + "ConfDebtorInvoiceBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorInvoiceBanking) +
                    ',' + "ConfDebtorInvoicePackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorInvoicePackage) +
                    ',' + "ConfDebtorInvoiceCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorInvoiceCancel) +
                    ',' + "ConfDebtorProformaBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorProformaBanking) +
                    ',' + "ConfDebtorProformaPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorProformaPackage) +
                    ',' + "ConfDebtorProformaCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDebtorProformaCancel) +
                    ',' + "ConfCompanyStatementBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfCompanyStatementBanking) +
                    ',' + "ConfCompanyStatementCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfCompanyStatementCancel) +
                    ',' + "ConfGuestStatementBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfGuestStatementBanking) +
                    ',' + "ConfGuestStatementCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfGuestStatementCancel) +
                    ',' + "ConfDepositBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDepositBanking) +
                    ',' + "ConfDepositPackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDepositPackage) +
                    ',' + "ConfDepositCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfDepositCancel) +
                    ',' + "EnforceInHouseTablePosting=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceInHouseTablePosting) +
                    ',' + "IsHybridDB=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsHybridDB) +
                    ',' + "ThemeCSS=" + await Tables.SQLString("SdVenues", "ThemeCSS", pModel.ThemeCSS, false) +
                    ',' + "ThemeMetadata=" + await Tables.SQLString("SdVenues", "ThemeMetadata", pModel.ThemeMetadata, false) +
                    ',' + "ThemeBackground_ImageID=" + SQLSetIdStr(pModel.ThemeBackgroundImageID ?? -1) +
                    ',' + "PreCheckInIntroductionText=" + await Tables.SQLString("SdVenues", "PreCheckInIntroductionText", pModel.PreCheckInIntroductionText.ToString(), true) +
                    ',' + "EGuestIntroductionText=" + await Tables.SQLString("SdVenues", "EGuestIntroductionText", pModel.EGuestIntroductionText.ToString(), true) +
                    ',' + "CreditNoteBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CreditNoteBanking) +
                    ',' + "ConfCreditNoteBanking=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfCreditNoteBanking) +
                    ',' + "CreditNotePackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CreditNotePackage) +
                    ',' + "ConfCreditNotePackage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfCreditNotePackage) +
                    ',' + "CreditNoteCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.CreditNoteCancel) +
                    ',' + "ConfCreditNoteCancel=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConfCreditNoteCancel) +
                    ',' + "ProfilesHeaderText=" + await Tables.SQLString("SdVenues", "ProfilesHeaderText", pModel.ProfilesHeaderText, false) +
                    ',' + "PreOrderProductsHeaderText=" + await Tables.SQLString("SdVenues", "PreOrderProductsHeaderText", pModel.PreOrderProductsHeaderText, false) +
                    ',' + "InvoicePrefix=" + await Tables.SQLString("SdVenues", "InvoicePrefix", pModel.InvoicePrefix.Trim(), true) +
                    ',' + "ViewBrochureText=" + await Tables.SQLString("SdVenues", "ViewBrochureText", pModel.ViewBrochureText.Trim(), true) +
                    ',' + "ShowReviewSidebar=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowReviewSidebar) +
                    ',' + "ShowVenueContactLocation=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ShowVenueContactLocation) +
                    ',' + "GroupPreCheckInEmailAndSmsBody=" + await Tables.SQLString("SdVenues", "GroupPreCheckInEmailAndSmsBody", pModel.GroupPreCheckInEmailAndSmsBody.Trim(), true) +
                    ',' + "GroupPreCheckInHTMLDocID=" + SQLSetIdStr(pModel.GroupPreCheckInHTMLDocID) +
                    ',' + "GroupPreCheckInEmailSubject=" + await Tables.SQLString("SdVenues", "GroupPreCheckInEmailSubject", pModel.GroupPreCheckInEmailSubject.Trim(), true) +
                    ',' + "PostRefundsToRefundCtrl=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PostRefundsToRefundCtrl) +
                    ',' + "PostPaymentReversals=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.PostPaymentReversals) +
                    ',' + "EnforceCurrencyRestriction=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EnforceCurrencyRestriction) +
                    " WHERE VenueID=" + pModel.VenueID;
            }

            // Database work starts only here. An exception raised while the SQL was built above,
            // such as a null text reaching Trim, a null list in a foreach or a failing awaited
            // helper, has already left the method before this point. No transaction existed yet,
            // the catch below neither logs nor wraps it, and Saved stays false.
            var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");

            // Every statement issued below through this handler is bound to this one transaction.
            // The conference-invoice save and the currency relink are also handed DB and dbTran.
            // The commit at the end of the try covers everything issued on dbTran, and the catch
            // rolls back that same set.
            DbTransaction dbTran = await DB.BeginTransaction();

            // The try spans the main statement and every follow-up write; the finally disposes the
            // transaction and the handler whatever the outcome.
            try
            {
                // Binds the finished text to the transaction. The six parameters added next fill
                // the placeholders that both branches write.
                DB.CreateCommand(SQLstr, dbTran);
                // The backup date is bound as a DateTime parameter rather than spliced into the
                // text. .Date drops the time of day, so a backup recorded at 14:30 is stored as
                // midnight of the same day.
                DB.AddParameter("@LastBackupDate", DbType.DateTime, pModel.LastBackupDate.Date, ParameterDirection.Input);
                // The renovation window is stored as whole days: both ends are cut to midnight, so
                // a window ending at 18:00 is stored as ending at 00:00 of that day.
                DB.AddParameter("@RenovationFrom", DbType.DateTime, pModel.RenovationFrom.Date, ParameterDirection.Input);
                DB.AddParameter("@RenovationTo", DbType.DateTime, pModel.RenovationTo.Date, ParameterDirection.Input);
                // CurrencyNumber is used twice: bound directly here, and as the input to the
                // symbol lookup for the next parameter.
                DB.AddParameter("@CurrencyNumber", DbType.Int32, pModel.CurrencyNumber, ParameterDirection.Input);
                // The CurrencySymbol column receives whatever
                // GarletorCache.CurrencyCodes.GetSymbol returns for the model's CurrencyNumber.
                // Nothing on the model supplies the symbol, so in both branches the stored symbol
                // follows the chosen currency number.
                DB.AddParameter("@CurrencySymbol", DbType.Int32, GarletorCache.CurrencyCodes.GetSymbol(pModel.CurrencyNumber), ParameterDirection.Input);
                DB.AddParameter("@ForeignCurrencyID", DbType.Int32, pModel.ForeignCurrencyID, ParameterDirection.Input);
                // Saved is true only when the statement reports exactly one affected row. An
                // UPDATE whose VenueID matches no row reports 0 and leaves Saved false. The steps
                // in the next block are then skipped, while the contact and account updates after
                // it still run and the transaction still commits.
                pModel.Saved = await DB.ExecuteNonQuery() == 1;

                // Follow-up work that depends on the venue row having been written; none of it
                // runs when the row count was anything other than one.
                if (pModel.Saved)
                {
                    // Copies the new time zone into the static Methods.mTimeZoneID as soon as the
                    // row is written. This happens before the commit, so if a later step throws
                    // and the transaction rolls back, the static field still holds the new value.
                    Methods.mTimeZoneID = pModel.TimeZoneID;

                    // Saves the conference-invoice settings alongside the venue, passing isNew and
                    // the open DB and dbTran. Most fields are copied one to one from
                    // pModel.ConfInvoiceSetup, which therefore must not be null. The two package
                    // flags are derived instead: ConfSummarisePackages and AccomSummarisePackages
                    // are true when the matching SummariseBy value is zero or more. So -1 gives
                    // false, and 0 or 2 give true.
                    await ConfInvoiceSetupClass.Save(new Infrastructure.Common.Models.ConfInvoiceSetupClassModel
                    {
                        SetupID = pModel.ConfInvoiceSetup.SetupID,
                        ConfDetailedDesc = pModel.ConfInvoiceSetup.ConfDetailedDesc,
                        AccomDetailedDesc = pModel.ConfInvoiceSetup.AccomDetailedDesc,
                        SummarisePOSTrans = pModel.ConfInvoiceSetup.SummarisePOSTrans,

                        ConfPackagesSummariseBy = pModel.ConfInvoiceSetup.ConfPackagesSummariseBy,
                        ConfPackagesExclLevy = pModel.ConfInvoiceSetup.ConfPackagesExclLevy,

                        AccomPackagesSummariseBy = pModel.ConfInvoiceSetup.AccomPackagesSummariseBy,
                        AccomPackagesExclLevy = pModel.ConfInvoiceSetup.AccomPackagesExclLevy,

                        ConfSummariseBy = pModel.ConfInvoiceSetup.ConfSummariseBy,
                        ConfDisplayInvoiceLineAs = pModel.ConfInvoiceSetup.ConfDisplayInvoiceLineAs,
                        ConfShowRateNameIfPackage = pModel.ConfInvoiceSetup.ConfShowRateNameIfPackage,
                        ConfCustomDescription = pModel.ConfInvoiceSetup.ConfCustomDescription,

                        AccomSummariseBy = pModel.ConfInvoiceSetup.AccomSummariseBy,
                        AccomDisplayInvoiceLineAs = pModel.ConfInvoiceSetup.AccomDisplayInvoiceLineAs,
                        AccomShowRateNameIfPackage = pModel.ConfInvoiceSetup.AccomShowRateNameIfPackage,
                        AccomCustomDescription = pModel.ConfInvoiceSetup.AccomCustomDescription,

                        NonAccomSummariseBy = pModel.ConfInvoiceSetup.NonAccomSummariseBy,
                        NonAccomDisplayInvoiceLineAs = pModel.ConfInvoiceSetup.NonAccomDisplayInvoiceLineAs,
                        NonAccomShowRateNameIfPackage = pModel.ConfInvoiceSetup.NonAccomShowRateNameIfPackage,
                        NonAccomCustomDescription = pModel.ConfInvoiceSetup.NonAccomCustomDescription,

                        PayExpSummariseBy = pModel.ConfInvoiceSetup.PayExpSummariseBy,
                        PayExpDisplayInvoiceLineAs = pModel.ConfInvoiceSetup.PayExpDisplayInvoiceLineAs,

                        PDFShowSummary = pModel.ConfInvoiceSetup.PDFShowSummary,
                        PDFShowSubTotal = pModel.ConfInvoiceSetup.PDFShowSubTotal,
                        PDFShowCustomHeader = pModel.ConfInvoiceSetup.PDFShowCustomHeader,

                        ConfSummarisePackages = pModel.ConfInvoiceSetup.ConfPackagesSummariseBy >= 0,
                        AccomSummarisePackages = pModel.ConfInvoiceSetup.AccomPackagesSummariseBy >= 0,

                        ConfInvoicePerNight = pModel.ConfInvoiceSetup.ConfInvoicePerNight,
                        AccInvoicePerNight = pModel.ConfInvoiceSetup.AccInvoicePerNight,

                        ConfInvoicePerPerson = pModel.ConfInvoiceSetup.ConfInvoicePerPerson,
                        AccInvoicePerPerson = pModel.ConfInvoiceSetup.AccInvoicePerPerson,

                        ConfInvoiceGuestName = pModel.ConfInvoiceSetup.ConfInvoiceGuestName,
                        AccInvoiceGuestName = pModel.ConfInvoiceSetup.AccInvoiceGuestName,

                        ConfInvoiceShowRateNameAcc = pModel.ConfInvoiceSetup.ConfInvoiceShowRateNameAcc,
                        AccInvoiceShowRateNameAcc = pModel.ConfInvoiceSetup.AccInvoiceShowRateNameAcc,

                        ConfInvoiceArrivalDepartDateCheck = pModel.ConfInvoiceSetup.ConfInvoiceArrivalDepartDateCheck,
                        AccInvoiceArrivalDepartDateCheck = pModel.ConfInvoiceSetup.AccInvoiceArrivalDepartDateCheck
                    }, isNew, DB, dbTran);

                    #region "Remove Venue Costings"

                    // Runs only when an existing venue is updated, the cached settings had
                    // MapByCategory off, and the model turns it on. The test reads
                    // GarletorCache.ActiveVenue before it is replaced at the end of the try, so it
                    // still sees the settings as they were before this save. Turning the flag off,
                    // leaving it as it was, or creating a venue deletes nothing.
                    if (!isNew && !GarletorCache.ActiveVenue.MapByCategory && pModel.MapByCategory)
                    {
                        // Removes every mapping row tied to a product through ProductID or
                        // Purchase_ProductID; rows where both are null are kept. The statement has
                        // no venue condition, so it applies to every such row in
                        // GarletorPastelMappings.
                        SQLstr = @"DELETE FROM GarletorPastelMappings WHERE ((ProductID IS NOT NULL) OR (Purchase_ProductID IS NOT NULL))";
                        // The deletion goes through the same handler on the same transaction, so
                        // it commits or rolls back together with the venue row.
                        DB.CreateCommand(SQLstr, dbTran);
                        // The row count is ignored; deleting zero rows is not treated as an error.
                        await DB.ExecuteNonQuery();
                    }

                    #endregion

                    // Relinks payment types only when the currency number changes. The comparison
                    // uses the cached venue's number, which is still the value from before this
                    // save. Example: cached 1 and model 1 skips the call; cached 1 and model 2
                    // makes the call with old 1 and new 2.
                    if(pModel.CurrencyNumber != GarletorCache.ActiveVenue.CurrencyNumber)
                    {
                        // Old number first, new number second, with DB and dbTran passed so the
                        // relink is issued on this save's transaction.
                        await SdlPaymentType.UpdateLocalCurrenciesLinkedToPaymentTypes(GarletorCache.ActiveVenue.CurrencyNumber, pModel.CurrencyNumber, DB, dbTran);
                    }
                }

                #region "Contact Information"

                // This section runs whether or not the main statement reported a saved row. When
                // ShareContactDatabase returns true for the model's ContactDatabaseName, the two
                // contact texts are copied to the table whose name
                // GarletorCache.GetSharedTableName returns for SdVenues.
                if (ShareContactDatabase(pModel.ContactDatabaseName))
                {
                    // WHERE VenueID > 0 matches every row with a positive key, so every such venue
                    // in that table receives this model's ContactText1 and ContactText2, not just
                    // the venue being saved. No parameters are used; both texts are written into
                    // the SQL through DBUtils.SQLString.
                    SQLstr = "UPDATE " + GarletorCache.GetSharedTableName("SdVenues") + " SET ContactText1 = "
                        + DBUtils.SQLString(pModel.ContactText1, false)
                        + ",ContactText2 = " + DBUtils.SQLString(pModel.ContactText2, false) + " WHERE VenueID > 0";
                    DB.CreateCommand(SQLstr, dbTran);
                    // The row count is not checked; a table with no matching rows does not stop
                    // the save.
                    await DB.ExecuteNonQuery();
                }

                // Copies the venue's Name and AccountNumber onto its account row in the shared
                // SdAccounts table, chosen by pModel.AccountID. This runs on every save, new or
                // existing, and it runs even when the SdVenues write was not counted as saved.
                SQLstr = "UPDATE " + GarletorCache.GetSharedTableName("SdAccounts") + " SET Name = @Name," + "AccountNumber = @AccountNumber WHERE AccountID = " + pModel.AccountID;

                // Prepares the account update on the same handler and transaction; the two named
                // parameters it refers to are added next.
                DB.CreateCommand(SQLstr, dbTran);

                // Name is prepared by Tables.SQLStringParm with the SdAccounts table and column,
                // and AccountNumber by DBUtils.SQLStringPar. Both go in as string parameters
                // rather than spliced text. The two calls pass different boolean arguments: false
                // for the name and true for the account number.
                DB.AddParameter("@Name", DbType.String, await Tables.SQLStringParm("SdAccounts", "Name", pModel.Name, false), ParameterDirection.Input);

                DB.AddParameter("@AccountNumber", DbType.String, DBUtils.SQLStringPar(pModel.AccountNumber, true), ParameterDirection.Input);

                // The row count is ignored, so an AccountID with no matching account row does not
                // stop the commit.
                await DB.ExecuteNonQuery();

                #endregion

                // Commits everything issued on dbTran above in one step: the venue row, the
                // optional mapping deletion, the shared contact texts and the account row, plus
                // whatever the two helpers issued with the transaction they were given.
                dbTran?.Commit();

                // The saved model becomes the cached active venue only after the commit. The
                // MapByCategory and currency checks above compare against the previous cache
                // contents, which is why this assignment has to come after them.
                GarletorCache.ActiveVenue = pModel;
            }
            catch (Exception ex)
            {
                // Logs under the venue ID held in the cache, which is the previously active venue
                // and not necessarily pModel.VenueID. The entry uses the Debug type with the
                // exception attached.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Debug, "", ex, false);

                // Rolls back only when the transaction object exists and still reports a
                // connection; otherwise the rollback call is skipped.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }

                // Rethrows as a plain Exception whose message carries the model's VenueID and
                // whose InnerException is the original error, so callers see the same exception
                // type whatever failed inside the try.
                throw new Exception("Could not save Venue information for VenueID=" + pModel.VenueID, ex);
            }
            finally
            {
                // Disposes the transaction and then the handler on every path, success or failure.
                // The null-conditional calls keep a transaction or handler that was never created
                // from raising a second exception here.
                dbTran?.Dispose();
                DB?.Dispose();
            }
            
            // Reached only when the try completed without throwing. The returned model is the one
            // passed in, now carrying Saved from the main row count and, on insert, the new
            // VenueID.
            return pModel;
        }

        #pragma warning restore 1998
    }
}
