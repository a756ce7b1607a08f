-- Lordalia venue database schema (SQL Server).
-- Tables and columns are those named by the code's SQL; IDs come from the Seq_<table> sequences (SdlSequence.GetNextValue) unless the table is IDENTITY.
-- Order: sequences, tables, functions, procedures.
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO

/* ===================== SEQUENCES ===================== */
CREATE SEQUENCE [dbo].[Seq_Devices] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorAutomatedCorrespondenceSent] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorAutomatedReports] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorAutomateEntries] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorCashDenominations] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorConferenceMenuItems] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorConferenceSetups] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorDisplaySequenceCategory] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorDisplaySequenceProduct] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorDisplaySequenceSubCategory] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorMealCategory] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorPastelMappings] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorPOSComments] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorPOSRestaurant] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorProductStatuses] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorPurchaseOrderHeader] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorReferals] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorStockLoss] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorStorageAreas] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorSubCategories] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GRVImportMappings] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GuestOnlineComments] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_LinkedRateRule] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_OnlineOrderProducts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_OnlineOrders] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_PaymentDevices] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_Pre-Defined Tables] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdAccounts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdActivities] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdAllocationAvail] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdAllocations] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdAvailability] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdCashups] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdClosingStockList] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdClosingStockOnHandData] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdConfInvoiceSetup] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdContacts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdCustomProductRates] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdCustomRates] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdFileAttachments] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdHTMLDocs] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdImages] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdInvoices] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlAgentRates] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlAttractions] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlBankAccountTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlBudgets] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlCashDenominations] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlCCardTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlCompanySources] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlConferenceMenuItems] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlConferenceSetups] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlConferenceSetupTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlConferenceTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlContactText1s] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlContactText2s] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlCurrencies] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlDiscountReasons] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlEmployeeGroups] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlEthnicities] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlExpenseTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlGLCodes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlGoodsOnHand] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlGoodsReceivedDetail] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlGoodsReceivedHeader] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlGoodsReturnedDetail] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlHousekeepingLocations] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlIssuedStock] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlIssueReasons] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlLanguages] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlLevies] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlMarketCategories] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlMealCategory] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlMonthEnds] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPaymentTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPayoutReasons] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPOSComments] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPOSRevenueCentres] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPOSVoidReasons] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlProducts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlProductStatuses] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlProductTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlProductVolumes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlProductWeights] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlProfileClasses] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlProfileInstances] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPurchaseOrderDetail] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPurchaseOrderHeader] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlRateNames] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlRecipeProductsQty] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReferals] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlRelationshipTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReligions] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReportFavorites] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlRequests] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReservationReasons] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReservationStatuses] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReservationText3s] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReservationTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlRestaurants] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlSalesProductTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlSalesSubCategories] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlSpecialities] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlStockSchedule] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlStockTake] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlStockTransfer] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlStockWarnings] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlStorageAreas] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlTaxes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlTitles] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlVisitReasons] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdMonthRates] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdNotes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdPosDeliveries] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdPosSetup] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdPosTabs] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdPosTerminals] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdQuoteProducts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdQuotes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdQuoteTransactions] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdReceipts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdReservationCorrespondenceLog] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdReservations] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdSurveys] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdTelSetup] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdTimeAndAttendance] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdTransactions] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdTreeNodes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdUsers] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SlDevicePaymentInfo] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SlInvoiceLayout] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SlipQueue] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SlStatus] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SlTaskTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SsLoggedInUsers] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SsOpenRates] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SsOpenRecipes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SsOpenReservations] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SXCashUps] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxCategoryStorageArea] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxConferenceSetup] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxContactProfileInstance] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxDashboardItems] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxEmployeeGroups] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxInvoiceTransaction] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxLevyTax] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxModifierRules] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxProductTypeTax] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxRateNameLevy] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxReservationBillAccounts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxReservationContacts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxReservationRates] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxReservationTax] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxSalesCategoryProducts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxTransactionRecipeProducts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxUserAppSecurity] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlAutoCancelReservations] AS int START WITH 1 INCREMENT BY 1;
GO

/* ===================== TABLES ===================== */
CREATE TABLE [dbo].[SdTransactions] (
    [AccountID] int NULL,
    [Activitar_BasketToken] nvarchar(max) NULL,
    [Activitar_BookingToken] nvarchar(max) NULL,
    [Activitar_IntegratorReference] nvarchar(255) NULL,
    [Adults] smallint NULL DEFAULT 0,
    [Amount] decimal(18,4) NULL DEFAULT 0,
    [AmountInclLevies] decimal(18,4) NULL DEFAULT 0,
    [BankDate] datetime NULL,
    [Barcode] nvarchar(255) NULL,
    [BPayRefund_TransactionID] int NULL,
    [Cancel_TransactionID] int NULL,
    [Cancellation_TransactionID] int NULL,
    [CancellationAmount] decimal(18,4) NULL DEFAULT 0,
    [CashChangeAmount] decimal(18,4) NULL DEFAULT 0,
    [CashUpNumber] int NULL,
    [Category] int NULL DEFAULT 0,
    [CategoryID] int NULL,
    [Change_TransactionID] int NULL,
    [Change_UserID] int NULL,
    [ChangeReason] nvarchar(max) NULL,
    [ChargedByUserID] int NULL,
    [Child1] smallint NULL DEFAULT 0,
    [Child2] smallint NULL DEFAULT 0,
    [Child3] smallint NULL DEFAULT 0,
    [Comm_TransactionID] int NULL,
    [Comments] nvarchar(max) NULL,
    [CommissionPaid] bit NULL DEFAULT 0,
    [Conf_ReservationID] int NULL,
    [ConsumedIndicator] bit NULL DEFAULT 0,
    [ContactID] int NULL,
    [CostPrice] decimal(18,4) NULL DEFAULT 0,
    [CreditCardReference] nvarchar(255) NULL,
    [CreditNote_InvoiceID] int NULL,
    [CreditNote_Reason] nvarchar(max) NULL,
    [CreditNoteID] int NULL,
    [CreditNotePaid] bit NULL DEFAULT 0,
    [CRS_DateCreated] datetime NULL,
    [CRS_TransactionID] int NULL,
    [CRSChargeNo] int NULL DEFAULT 0,
    [CRSPaymentNo] int NULL DEFAULT 0,
    [DateCashedUp] datetime NULL,
    [DateChanged] datetime NULL,
    [DateCreated] datetime NULL,
    [DateEffective] datetime NULL,
    [Debtors_DayEnd] int NULL DEFAULT 0,
    [ESDExported] bit NULL DEFAULT 0,
    [ESDInvoiceCode] nvarchar(255) NULL,
    [ESDInvoiceDate] nvarchar(255) NULL,
    [ESDInvoiceNumber] nvarchar(255) NULL,
    [ESDVerificationCode] nvarchar(255) NULL,
    [ExcludeMonthEnds] bit NULL DEFAULT 0,
    [ExpenseTypeID] int NULL,
    [ExportDate] datetime NULL,
    [FiscalCode] nvarchar(255) NULL,
    [ForexAmount] decimal(18,4) NULL DEFAULT 0,
    [ForexCurrencyID] int NULL,
    [ForexExchangeRate] decimal(18,4) NULL DEFAULT 0,
    [ForexSymbol] nvarchar(255) NULL,
    [HasBeenPlated] bit NULL DEFAULT 0,
    [IgnoreRateRule] bit NULL DEFAULT 0,
    [InDayEnd] int NULL DEFAULT 0,
    [InHouse_DayEnd] int NULL DEFAULT 0,
    [InvoiceID] int NULL,
    [InvRecp] nvarchar(255) NULL,
    [IsCashSale] bit NULL DEFAULT 0,
    [IsIncome] bit NULL DEFAULT 0,
    [IsLongStay] bit NULL DEFAULT 0,
    [IsOpenBalance] bit NULL DEFAULT 0,
    [IsPOSDouble] bit NULL DEFAULT 0,
    [IsPOSPrinted] bit NULL DEFAULT 0,
    [IsPostedToNightsBridge] bit NULL DEFAULT 0,
    [IsPostedToSocket] bit NULL DEFAULT 0,
    [IsPrePaid] bit NULL DEFAULT 0,
    [IsStockProcessed] bit NULL DEFAULT 0,
    [IssueDate] datetime NULL,
    [IsTransferred] bit NULL DEFAULT 0,
    [LastRefunded] datetime NULL,
    [LevyID] int NULL,
    [LevySource_TransactionID] int NULL,
    [LightSpeedPaymentID] nvarchar(255) NULL,
    [LightSpeedSaleLineID] nvarchar(255) NULL,
    [MainCategoryID] int NULL,
    [MainSubCategoryID] int NULL,
    [MainTerminalRevenueCentreID] int NULL,
    [MealCategoryTimeID] int NULL,
    [Modifier_TransactionID] int NULL,
    [ModifierExpenseTranID] int NULL,
    [ModifierRuleID] int NULL,
    [MonthEndID] int NULL,
    [MustRefund] bit NULL DEFAULT 0,
    [Original_AccountID] int NULL,
    [Originator_UserID] int NULL,
    [Override_UserID] int NULL,
    [OwnerCommissionPerc] real NULL DEFAULT 0,
    [Package_RateNameID] int NULL,
    [PackageGroupID] int NULL,
    [Pastel_ExportID] int NULL,
    [PaymentTypeID] int NULL,
    [PayoutReason] nvarchar(max) NULL,
    [POSComment] nvarchar(max) NULL,
    [PosRateRuleApplied] bit NULL DEFAULT 0,
    [PosRateRuleID] int NULL,
    [POSRateRuleLinkID] int NULL,
    [POSRateRuleTransactionID] int NULL,
    [POSReceipt] nvarchar(255) NULL,
    [POSRevenueID] int NULL,
    [PosRuleCategoryID] int NULL,
    [PosSyncedDate] datetime NULL,
    [PosTabID] int NULL,
    [POSTerminalIDs] nvarchar(max) NULL,
    [ProcessMessage] nvarchar(max) NULL,
    [ProductID] int NULL,
    [ProductTypeType] tinyint NULL DEFAULT 0,
    [PromotionalValue] decimal(18,4) NULL DEFAULT 0,
    [qty] int NULL DEFAULT 0,
    [Quantity] smallint NULL DEFAULT 0,
    [RateNameID] int NULL,
    [RateType] tinyint NULL DEFAULT 0,
    [RecipeCredit_TransactionID] int NULL,
    [RecipeExclusions] nvarchar(255) NULL,
    [Refund_Comment] nvarchar(max) NULL,
    [Refund_Date] datetime NULL,
    [Refund_TransactionID] int NULL,
    [Refund_UserID] int NULL,
    [RefundAmount] decimal(18,4) NULL DEFAULT 0,
    [Refunded] bit NULL DEFAULT 0,
    [RefundMethod] int NULL DEFAULT 0,
    [ReplaceValue2] nvarchar(255) NULL,
    [ReservationID] int NULL,
    [ReservationStatusID] int NULL,
    [ReservationTypeID] int NULL,
    [RetainedCreditSource_TransactionID] int NULL,
    [ReturnedDate] datetime NULL,
    [ReturnedReason] nvarchar(max) NULL,
    [ReturnedType] tinyint NULL DEFAULT 0,
    [RevenueCentreID] int NULL,
    [Reversed_CashUpNumber] int NULL,
    [Reversed_MonthEndID] int NULL,
    [Reversed_SalesReconID] int NULL,
    [Room_ProductID] int NULL,
    [SalesDepartmentID] int NULL,
    [SalesReconID] int NULL,
    [StandalonePosTabID] int NULL,
    [StockExcluded] bit NULL DEFAULT 0,
    [StockUpdated] bit NULL DEFAULT 0,
    [StorageAreaID] int NULL,
    [SubCategoryID] int NULL,
    [Tax] decimal(18,4) NULL DEFAULT 0,
    [Tax1] decimal(18,4) NULL DEFAULT 0,
    [Tax10] decimal(18,4) NULL DEFAULT 0,
    [Tax1_TaxID] int NULL,
    [Tax1Perc] float NULL DEFAULT 0,
    [Tax2] decimal(18,4) NULL DEFAULT 0,
    [Tax2Perc] decimal(18,4) NULL DEFAULT 0,
    [Tax3] decimal(18,4) NULL DEFAULT 0,
    [Tax3Perc] decimal(18,4) NULL DEFAULT 0,
    [Tax4] decimal(18,4) NULL DEFAULT 0,
    [Tax4Perc] decimal(18,4) NULL DEFAULT 0,
    [Tax5] decimal(18,4) NULL DEFAULT 0,
    [Tax5Perc] decimal(18,4) NULL DEFAULT 0,
    [Tax6] decimal(18,4) NULL DEFAULT 0,
    [Tax7] decimal(18,4) NULL DEFAULT 0,
    [Tax8] decimal(18,4) NULL DEFAULT 0,
    [Tax9] decimal(18,4) NULL DEFAULT 0,
    [TaxLabel] nvarchar(255) NULL,
    [TaxTypeID] int NULL,
    [TerminalID] nvarchar(255) NULL,
    [Tip_AccountID] int NULL,
    [Tip_TransactionID] int NULL,
    [Tip_UserID] int NULL,
    [TipPaid] bit NULL DEFAULT 0,
    [TipPaid_TransactionID] int NULL,
    [Tomsa_TransactionID] int NULL,
    [TransactionID] int NOT NULL,
    [TransferedFrom_ReservationID] int NULL,
    [Type] int NULL DEFAULT 0,
    [TypeDesc] nvarchar(max) NULL,
    [UnitPrice] decimal(18,4) NULL DEFAULT 0,
    [UserID] int NULL,
    [VenueID] int NULL,
    [WriteOff_InvoiceID] int NULL,
    [ZapperID] nvarchar(255) NULL,
    [TransactionDate] datetime NULL,
    [Date] datetime NULL,
    [SalesTime] nvarchar(255) NULL,
    [TransactionTypeID] int NULL,
    [CustomerID] int NULL,
    [VAT] decimal(18,4) NULL DEFAULT 0,
    [Nett] decimal(18,4) NULL DEFAULT 0,
    [Field1] nvarchar(255) NULL,
    [Field2] nvarchar(255) NULL,
    [Field3] nvarchar(255) NULL,
    [Field4] nvarchar(255) NULL,
    [LinkReference] nvarchar(255) NULL,
    [IsKitchenMemo] bit NULL DEFAULT 0,
    [TableNumber] nvarchar(255) NULL,
    [Reversed_TransactionID] int NULL,
    CONSTRAINT [PK_SdTransactions] PRIMARY KEY ([TransactionID])
);
GO
CREATE TABLE [dbo].[SdReservations] (
    [AcceptPrice] bit NULL DEFAULT 0,
    [AccomodationTotal] decimal(18,4) NULL DEFAULT 0,
    [Account_ContactID] int NULL,
    [Adults] smallint NULL DEFAULT 0,
    [Agent2_AccountID] int NULL,
    [Agent_AccountID] int NULL,
    [AgentAsked] bit NULL DEFAULT 0,
    [Attention] nvarchar(255) NULL,
    [AutoCancelDate] datetime NULL,
    [AutomateGroupCharges] bit NULL DEFAULT 0,
    [BalanceCompany] decimal(18,4) NULL DEFAULT 0,
    [BalanceGuest] decimal(18,4) NULL DEFAULT 0,
    [Cancel_UserID] int NULL,
    [CancelDate] datetime NULL,
    [CancelReason] nvarchar(max) NULL,
    [CardType] nvarchar(255) NULL,
    [CCReported] bit NULL DEFAULT 0,
    [CCSeriesCode] nvarchar(255) NULL,
    [ChannelID] int NULL,
    [ChargeMaster] bit NULL DEFAULT 0,
    [Child1] smallint NULL DEFAULT 0,
    [Child2] smallint NULL DEFAULT 0,
    [Child3] smallint NULL DEFAULT 0,
    [ColBackB] tinyint NULL DEFAULT 0,
    [ColBackG] tinyint NULL DEFAULT 0,
    [ColBackR] tinyint NULL DEFAULT 0,
    [ColForeB] tinyint NULL DEFAULT 0,
    [ColForeG] tinyint NULL DEFAULT 0,
    [ColForeR] tinyint NULL DEFAULT 0,
    [CommissionRecalc] bit NULL DEFAULT 0,
    [CommRecalc] bit NULL DEFAULT 0,
    [CompanyID] int NULL,
    [CompanySource] nvarchar(255) NULL,
    [Conf_ReservationID] int NULL,
    [ConfDepositAmount] decimal(18,4) NULL DEFAULT 0,
    [ConfDepositDate] datetime NULL,
    [ConfDepositPercentage] real NULL DEFAULT 0,
    [ConferenceTypeID] int NULL,
    [ConfPaymentAmount] decimal(18,4) NULL DEFAULT 0,
    [ConfPaymentdate] datetime NULL,
    [ConfPaymentPercentage] real NULL DEFAULT 0,
    [ContactID] int NULL,
    [CorrespondenceSentTotal] int NULL DEFAULT 0,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedByPMS] bit NULL DEFAULT 0,
    [CreatedVersion] nvarchar(255) NULL,
    [CRS_GroupID] int NULL,
    [CRS_MustCancell] bit NULL DEFAULT 0,
    [CRSFolio] int NULL DEFAULT 0,
    [CurrencyDateTime] datetime NULL,
    [CurrencyNumber] int NULL DEFAULT 0,
    [CurrencyRate] decimal(18,4) NULL DEFAULT 0,
    [CustomDeposit] bit NULL DEFAULT 0,
    [CustomRateID] int NULL,
    [DateArrival] datetime NULL,
    [DateChanged] datetime NULL,
    [DateCreated] datetime NULL,
    [DateDepart] datetime NULL,
    [DateDeparture] datetime NULL,
    [DateValue] datetime NULL,
    [DepositAccType] int NULL DEFAULT 0,
    [DepositAmount] decimal(18,4) NULL DEFAULT 0,
    [DepositDate] datetime NULL,
    [DepositDateType] int NULL DEFAULT 0,
    [DepositLessComm] bit NULL DEFAULT 0,
    [DepositNoDays] int NULL DEFAULT 0,
    [DepositPercentage] real NULL DEFAULT 0,
    [DepositRecalc] bit NULL DEFAULT 0,
    [DisableADdates] bit NULL DEFAULT 0,
    [DisableCancelRooms] bit NULL DEFAULT 0,
    [DisableMovingRooms] bit NULL DEFAULT 0,
    [DisableRemoveFromGroup] bit NULL DEFAULT 0,
    [DisableSplitRooms] bit NULL DEFAULT 0,
    [EndTime] nvarchar(255) NULL,
    [ESDError] nvarchar(max) NULL,
    [EsdPostingStage] nvarchar(255) NULL,
    [ETA] nvarchar(255) NULL,
    [ETD] nvarchar(255) NULL,
    [ExcludeCommission] bit NULL DEFAULT 0,
    [ExcludeForeignPricePDF] bit NULL DEFAULT 0,
    [ExcludeLocalPricePDF] bit NULL DEFAULT 0,
    [ForceLongStayRule] bit NULL DEFAULT 0,
    [FromOwnWebsite] bit NULL DEFAULT 0,
    [FromVenueID] int NULL,
    [Group_ReservationID] int NULL,
    [GroupName] nvarchar(255) NULL,
    [GuestPays] bit NULL DEFAULT 0,
    [HasVirtualCardPayment] bit NULL DEFAULT 0,
    [HoldExpire] datetime NULL,
    [IgnoreAuto] bit NULL DEFAULT 0,
    [IntChecked] bit NULL DEFAULT 0,
    [InternationalGroundHandler] nvarchar(255) NULL,
    [IntTourOperatorID] int NULL,
    [Is24Hours] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [IsAutoCancel] bit NULL DEFAULT 0,
    [IsConference] bit NULL DEFAULT 0,
    [IsConfRoom] bit NULL DEFAULT 0,
    [IsConverted] bit NULL DEFAULT 0,
    [IsTentative] bit NULL DEFAULT 0,
    [KeyCardCreated] bit NULL DEFAULT 0,
    [LocalGroundHandler] nvarchar(255) NULL,
    [MarketCategoryID] int NULL,
    [NoChargeChild1] bit NULL DEFAULT 0,
    [NoChargeChild2] bit NULL DEFAULT 0,
    [NoChargeChild3] bit NULL DEFAULT 0,
    [NoChargeExtraAdult] bit NULL DEFAULT 0,
    [NoChargeSharingAdult] bit NULL DEFAULT 0,
    [NoChargeSingleAdult] bit NULL DEFAULT 0,
    [NoChargeUnitPrice] bit NULL DEFAULT 0,
    [NoMove] bit NULL DEFAULT 0,
    [NoShow] bit NULL DEFAULT 0,
    [OnlineCommissionAmount] decimal(18,4) NULL DEFAULT 0,
    [OnlineCommissionDeducted] bit NULL DEFAULT 0,
    [OnlineCommissionPerc] real NULL DEFAULT 0,
    [OnlineDepositTotal] decimal(18,4) NULL DEFAULT 0,
    [Other_AccountID] int NULL,
    [Payment_ContactID] int NULL,
    [POSBlock] bit NULL DEFAULT 0,
    [PricePerdayChild1] decimal(18,4) NULL DEFAULT 0,
    [PricePerdayChild2] decimal(18,4) NULL DEFAULT 0,
    [PricePerdayChild3] decimal(18,4) NULL DEFAULT 0,
    [PricePerdayExtraAdult] decimal(18,4) NULL DEFAULT 0,
    [PricePerDaySharing] decimal(18,4) NULL DEFAULT 0,
    [PricePerdaySingle] decimal(18,4) NULL DEFAULT 0,
    [PricePerdayUnit] decimal(18,4) NULL DEFAULT 0,
    [ProductID] int NULL,
    [RateNameID] int NULL,
    [RateTotal] decimal(18,4) NULL DEFAULT 0,
    [ReferalID] int NULL,
    [Remarks] nvarchar(max) NULL,
    [ReservationID] int NOT NULL,
    [ReservationReasonID] int NULL,
    [ReservationStatusID] int NULL,
    [ReservationText3ID] int NULL,
    [ReservationTypeID] int NULL,
    [Responsible_UserID] int NULL,
    [Restored_ReservationID] int NULL,
    [Room_ProductID] int NULL,
    [SdReservationsProductID] int NULL,
    [SdReservationsReservationTypeID] int NULL,
    [SpecialColor] bit NULL DEFAULT 0,
    [Split_ReservationID] int NULL,
    [StartTime] nvarchar(255) NULL,
    [SurveyManualControl] bit NULL DEFAULT 0,
    [SurveyUploaded] bit NULL DEFAULT 0,
    [TalvaNorCheckOutUpdated] nvarchar(255) NULL,
    [TalvaNorInHouseUpdated] bit NULL DEFAULT 0,
    [TempStorage] bit NULL DEFAULT 0,
    [TransferedFrom_ReservationID] int NULL,
    [UserField1] nvarchar(255) NULL,
    [UserField2] nvarchar(255) NULL,
    [UserField3] nvarchar(255) NULL,
    [UserID] int NULL,
    [VATRegNo] nvarchar(255) NULL,
    [VCCCardNumber] nvarchar(255) NULL,
    [VCCChargedAmount] decimal(18,4) NULL DEFAULT 0,
    [VCCChargeEndDate] datetime NULL,
    [VCCChargeStartDate] datetime NULL,
    [VCCDoNotRetry] bit NULL DEFAULT 0,
    [VCCExpireDate] nvarchar(255) NULL,
    [VCCMaxAmount] decimal(18,4) NULL DEFAULT 0,
    [VCCSeriesCode] nvarchar(255) NULL,
    [VenueID] int NULL,
    [VFMSBookingNumber] nvarchar(255) NULL,
    [VFMSReceiptNumber] nvarchar(255) NULL,
    [VirtualCC] bit NULL DEFAULT 0,
    [Voucher] nvarchar(255) NULL,
    [WebGroupGUIDno] uniqueidentifier NULL,
    [WebGUIDno] uniqueidentifier NULL,
    [WebResNumber] nvarchar(255) NULL,
    [WebUpdated] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SdReservations] PRIMARY KEY ([ReservationID])
);
GO
CREATE TABLE [dbo].[SdContacts] (
    [AccountID] int NULL,
    [ActiveCampaignID] int NULL,
    [AddressHomeAddress] nvarchar(max) NULL,
    [AddressHomeCity] nvarchar(max) NULL,
    [AddressHomeCntryID] int NULL,
    [AddressHomeCode] nvarchar(max) NULL,
    [AddressHomeProv] nvarchar(max) NULL,
    [AddressPostalAddress] nvarchar(max) NULL,
    [AddressPostalCity] nvarchar(max) NULL,
    [AddressPostalCntryID] int NULL,
    [AddressPostalCode] nvarchar(max) NULL,
    [AddressPostalProv] nvarchar(max) NULL,
    [AddressWorkAddress] nvarchar(max) NULL,
    [AddressWorkCity] nvarchar(max) NULL,
    [AddressWorkCntryID] int NULL,
    [AddressWorkCode] nvarchar(max) NULL,
    [AddressWorkProv] nvarchar(max) NULL,
    [AnniversaryDate] datetime NULL,
    [BankAccountHolder] nvarchar(255) NULL,
    [BankAccountNumber] nvarchar(255) NULL,
    [BankAccountTypeID] int NULL,
    [BankBranchCode] nvarchar(255) NULL,
    [BankBranchName] nvarchar(255) NULL,
    [BankID] int NULL,
    [BankName] nvarchar(255) NULL,
    [BankSwiftCode] nvarchar(255) NULL,
    [Birthdate] datetime NULL,
    [BlockFromPOS] bit NULL DEFAULT 0,
    [BuyerAddress] nvarchar(max) NULL,
    [BuyerCertificateNumber] nvarchar(255) NULL,
    [BuyerInvoiceType] int NULL DEFAULT 0,
    [BuyerLPONumber] nvarchar(255) NULL,
    [BuyerProjectName] nvarchar(255) NULL,
    [BuyerRegName] nvarchar(255) NULL,
    [BuyerTaxAccName] nvarchar(255) NULL,
    [BuyerTPIN] nvarchar(255) NULL,
    [BuyerTPINSource] int NULL DEFAULT 0,
    [BuyerType] int NULL DEFAULT 0,
    [CarRegistration1] nvarchar(255) NULL,
    [CarRegistration2] nvarchar(255) NULL,
    [CCardCVVCode] nvarchar(255) NULL,
    [CCardExpMonth] tinyint NULL DEFAULT 0,
    [CCardExpYear] smallint NULL DEFAULT 0,
    [CCardHolderName] nvarchar(255) NULL,
    [CCardID] int NULL,
    [CCardNumber] nvarchar(255) NULL,
    [CCardTypeID] int NULL,
    [ChannelEmailAddress] nvarchar(max) NULL,
    [Comment] nvarchar(max) NULL,
    [CompanyName] nvarchar(255) NULL,
    [ContactFlag] tinyint NULL DEFAULT 0,
    [ContactID] int NOT NULL,
    [ContactText1ID] int NULL,
    [ContactText2ID] int NULL,
    [ContactTypeID] int NULL,
    [CountryID] int NULL,
    [CRSContactID] int NULL,
    [DateCreated] datetime NULL,
    [eGuestSpecialReq1] nvarchar(255) NULL,
    [eGuestSpecialReq10] nvarchar(255) NULL,
    [eGuestSpecialReq2] nvarchar(255) NULL,
    [eGuestSpecialReq3] nvarchar(255) NULL,
    [eGuestSpecialReq4] nvarchar(255) NULL,
    [eGuestSpecialReq5] nvarchar(255) NULL,
    [eGuestSpecialReq6] nvarchar(255) NULL,
    [eGuestSpecialReq7] nvarchar(255) NULL,
    [eGuestSpecialReq8] nvarchar(255) NULL,
    [eGuestSpecialReq9] nvarchar(255) NULL,
    [EmailAddress] nvarchar(max) NULL,
    [ESDExported] bit NULL DEFAULT 0,
    [EthnicityID] int NULL,
    [FaxNumberHome] nvarchar(255) NULL,
    [FaxNumberWork] nvarchar(255) NULL,
    [FirstName] nvarchar(255) NULL,
    [GPSLatitude] float NULL DEFAULT 0,
    [GPSLongitude] float NULL DEFAULT 0,
    [Guest] nvarchar(255) NULL,
    [GuestConsent] bit NULL DEFAULT 0,
    [IDNo] nvarchar(255) NULL,
    [ImageID] int NULL,
    [IsActive] bit NULL DEFAULT 0,
    [IsCRSContact] bit NULL DEFAULT 0,
    [IsMale] bit NULL DEFAULT 0,
    [LanguageID] int NULL,
    [LastName] nvarchar(255) NULL,
    [MarketCategoryID] int NULL,
    [Nickname] nvarchar(255) NULL,
    [PassportNo] nvarchar(255) NULL,
    [PersonalAuth] bit NULL DEFAULT 0,
    [RedFlag] bit NULL DEFAULT 0,
    [RelationshipTypeID] int NULL,
    [ReligionID] int NULL,
    [ResidentialStatus] bit NULL DEFAULT 0,
    [Second_LanguageID] int NULL,
    [StatusComment] nvarchar(max) NULL,
    [StatusID] int NULL,
    [Tel_Number] int NULL DEFAULT 0,
    [TelNumberCell] nvarchar(255) NULL,
    [TelNumberHome] nvarchar(255) NULL,
    [TelNumberWork] nvarchar(255) NULL,
    [TitleID] int NULL,
    [VenueID] int NULL,
    [WebGUIDno] uniqueidentifier NULL,
    CONSTRAINT [PK_SdContacts] PRIMARY KEY ([ContactID])
);
GO
CREATE TABLE [dbo].[SdlProducts] (
    [AdminContactID] int NULL,
    [BarCode] nvarchar(255) NULL,
    [BookingIntervalID] int NULL,
    [CanBePurchased] bit NULL DEFAULT 0,
    [CanBeSoldAsDouble] bit NULL DEFAULT 0,
    [CanBeSoldAsPortion] bit NULL DEFAULT 0,
    [CanBeSoldSmallerUnits] bit NULL DEFAULT 0,
    [CategoryID2] int NULL,
    [CategoryID3] int NULL,
    [CategoryID4] int NULL,
    [CategoryID5] int NULL,
    [ColBackB] tinyint NULL DEFAULT 0,
    [ColBackG] tinyint NULL DEFAULT 0,
    [ColBackR] tinyint NULL DEFAULT 0,
    [ColForeB] tinyint NULL DEFAULT 0,
    [ColForeG] tinyint NULL DEFAULT 0,
    [ColForeR] tinyint NULL DEFAULT 0,
    [CostPerc] decimal(18,4) NULL DEFAULT 0,
    [CostPrice] decimal(18,4) NULL DEFAULT 0,
    [CostPriceDate] datetime NULL,
    [DateCreated] datetime NULL,
    [DeactivatedDate] datetime NULL,
    [Description] nvarchar(max) NULL,
    [DispSequence] int NULL DEFAULT 0,
    [EndTime] datetime NULL,
    [ESDCategoryCode] nvarchar(255) NULL,
    [ESDClassCode] nvarchar(255) NULL,
    [ESDExciseCategoryCode] nvarchar(255) NULL,
    [ESDGoodsCode] nvarchar(255) NULL,
    [ESDInsurance] bit NULL DEFAULT 0,
    [ESDIPLCategoryCode] nvarchar(255) NULL,
    [ESDIsService] bit NULL DEFAULT 0,
    [ESDMeasureUnit] nvarchar(255) NULL,
    [ESDName] nvarchar(255) NULL,
    [ESDOrigin] nvarchar(255) NULL,
    [ESDPackageUnit] nvarchar(255) NULL,
    [ESDTLCategoryCode] nvarchar(255) NULL,
    [ESDVATCategoryCode] nvarchar(255) NULL,
    [ExcludeFromSurveys] bit NULL DEFAULT 0,
    [Image1ID] int NULL,
    [Image2ID] int NULL,
    [Image3ID] int NULL,
    [Image4ID] int NULL,
    [ImageIndex] int NULL DEFAULT 0,
    [IntBlocked] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [IsBulkProduct] bit NULL DEFAULT 0,
    [IsCustomRatePackage] bit NULL DEFAULT 0,
    [IsDummy] bit NULL DEFAULT 0,
    [IsHidden] bit NULL DEFAULT 0,
    [IsPortioned] bit NULL DEFAULT 0,
    [IsRecipe] bit NULL DEFAULT 0,
    [IsRoom] bit NULL DEFAULT 0,
    [IsSmallProduct] bit NULL DEFAULT 0,
    [IsTaxable] bit NULL DEFAULT 0,
    [LocationID] int NULL,
    [MasterProductID] int NULL,
    [MaySwopForActivity] bit NULL DEFAULT 0,
    [MaySwopInPos] bit NULL DEFAULT 0,
    [MealCategoryID] int NULL,
    [MeasurementID] int NULL,
    [MeasurementTypeID] int NULL,
    [MiniBarCategoryID] int NULL,
    [MiniBarStorageAreaID] int NULL,
    [Name] nvarchar(255) NULL,
    [NeverIssued] bit NULL DEFAULT 0,
    [NeverSold] bit NULL DEFAULT 0,
    [NeverSoldAsPortion] bit NULL DEFAULT 0,
    [NeverSoldSmallerUnits] bit NULL DEFAULT 0,
    [NumUnitsInPackage] decimal(18,4) NULL DEFAULT 0,
    [OnlineOrdering] bit NULL DEFAULT 0,
    [OnlySoldAsPortion] bit NULL DEFAULT 0,
    [OnlySoldSmallerUnits] bit NULL DEFAULT 0,
    [OwnerAccountID] int NULL,
    [OwnerComissionOnAccomOnly] bit NULL DEFAULT 0,
    [OwnerCommissionAmount] decimal(18,4) NULL DEFAULT 0,
    [OwnerCommissionPerc] decimal(18,4) NULL DEFAULT 0,
    [OwnWebsiteProduct] bit NULL DEFAULT 0,
    [PackageName] nvarchar(255) NULL,
    [PackagesOnHand] int NULL DEFAULT 0,
    [PermitWithinRecipe] bit NULL DEFAULT 0,
    [PortionedProductID] int NULL,
    [Portions] nvarchar(255) NULL,
    [Postings] nvarchar(255) NULL,
    [Price] decimal(18,4) NULL DEFAULT 0,
    [ProductID] int NOT NULL,
    [ProductStatusID] int NULL,
    [ProductTypeID] int NULL,
    [ProfitMargin] decimal(18,4) NULL DEFAULT 0,
    [QuickCharge] bit NULL DEFAULT 0,
    [ReOrderLevel] int NULL DEFAULT 0,
    [ReOrderResponsible_UserID1] int NULL,
    [ReOrderResponsible_UserID2] int NULL,
    [Responsible_UserID] int NULL,
    [RRP] decimal(18,4) NULL DEFAULT 0,
    [SalesQuantity] decimal(18,4) NULL DEFAULT 0,
    [Scale_Price] decimal(18,4) NULL DEFAULT 0,
    [Scale_ProductID] int NULL,
    [ScaleFont1] int NULL DEFAULT 0,
    [ScaleFont2] int NULL DEFAULT 0,
    [SellingOptions] nvarchar(max) NULL,
    [SmallUnitProductID] int NULL,
    [SoldViaScale] bit NULL DEFAULT 0,
    [StartTime] datetime NULL,
    [StockItem] bit NULL DEFAULT 0,
    [StorageAreas] nvarchar(max) NULL,
    [SubCategoryID] int NULL,
    [SubCategoryID2] int NULL,
    [SubCategoryID3] int NULL,
    [SubCategoryID4] int NULL,
    [SubCategoryID5] int NULL,
    [TransferPackageOnly] bit NULL DEFAULT 0,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdlProducts] PRIMARY KEY ([ProductID])
);
GO
CREATE TABLE [dbo].[SdAccounts] (
    [AccountID] int NOT NULL,
    [AccountNumber] nvarchar(255) NULL,
    [AccountTypeID] int NULL,
    [AddressPostalAddress] nvarchar(max) NULL,
    [AddressPostalCity] nvarchar(max) NULL,
    [AddressPostalCntryID] int NULL,
    [AddressPostalCode] nvarchar(max) NULL,
    [AddressPostalProv] nvarchar(max) NULL,
    [AddressWorkAddress] nvarchar(max) NULL,
    [AddressWorkCity] nvarchar(max) NULL,
    [AddressWorkCntryID] int NULL,
    [AddressWorkCode] nvarchar(max) NULL,
    [AddressWorkProv] nvarchar(max) NULL,
    [AddrWebURL] nvarchar(255) NULL,
    [Agent_AccountID] int NULL,
    [AmountInML] nvarchar(255) NULL,
    [BankAccountHolder] nvarchar(255) NULL,
    [BankAccountNumber] nvarchar(255) NULL,
    [BankAccountTypeID] int NULL,
    [BankBranchCode] nvarchar(255) NULL,
    [BankBranchName] nvarchar(255) NULL,
    [BankID] int NULL,
    [BankName] nvarchar(255) NULL,
    [BankSwiftCode] nvarchar(255) NULL,
    [BlockPos] bit NULL DEFAULT 0,
    [BuyerAddress] nvarchar(max) NULL,
    [BuyerCertificateNumber] nvarchar(255) NULL,
    [BuyerInvoiceType] int NULL DEFAULT 0,
    [BuyerLPONumber] nvarchar(255) NULL,
    [BuyerProjectName] nvarchar(255) NULL,
    [BuyerRegName] nvarchar(255) NULL,
    [BuyerTaxAccName] nvarchar(255) NULL,
    [BuyerTPIN] nvarchar(255) NULL,
    [BuyerTPINSource] int NULL DEFAULT 0,
    [BuyerType] int NULL DEFAULT 0,
    [CCardCVVCode] nvarchar(255) NULL,
    [CCardExpMonth] tinyint NULL DEFAULT 0,
    [CCardExpYear] smallint NULL DEFAULT 0,
    [CCardHolderName] nvarchar(255) NULL,
    [CCardID] int NULL,
    [CCardNumber] nvarchar(255) NULL,
    [CCardTypeID] int NULL,
    [Comment] nvarchar(max) NULL,
    [CompanyName] nvarchar(255) NULL,
    [CompanyRegNo] nvarchar(255) NULL,
    [CompanySourceID] int NULL,
    [ContactID] int NULL,
    [CountryID] int NULL,
    [CreditLimit] decimal(18,4) NULL DEFAULT 0,
    [CurrencyNumber] int NULL DEFAULT 0,
    [DailyCreditLimit] decimal(18,4) NULL DEFAULT 0,
    [DepositRequired] real NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [Email] nvarchar(max) NULL,
    [ExcludeGratuities] bit NULL DEFAULT 0,
    [Fax_Number] int NULL DEFAULT 0,
    [FaxNumberWork] nvarchar(255) NULL,
    [FirstName] nvarchar(255) NULL,
    [GroupCode] nvarchar(255) NULL,
    [GroupID] int NULL,
    [HasCreditLimit] bit NULL DEFAULT 0,
    [HasDailyCreditLimit] bit NULL DEFAULT 0,
    [HasTaxRegNo] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [IsCreditor] bit NULL DEFAULT 0,
    [IsDebtor] bit NULL DEFAULT 0,
    [IsForeign] bit NULL DEFAULT 0,
    [LastName] nvarchar(255) NULL,
    [MerchantNumber] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [Other_AccountID] int NULL,
    [PosAccIsActive] bit NULL DEFAULT 0,
    [PosAccPercIncrement] decimal(18,4) NULL DEFAULT 0,
    [PosAccRateNameID] int NULL,
    [PosAccRoundOption] int NULL DEFAULT 0,
    [PosAccUseCostPrice] bit NULL DEFAULT 0,
    [ProductID] int NULL,
    [QTY] int NULL DEFAULT 0,
    [RateNameID] int NULL,
    [RealTime_RateNameID] int NULL,
    [RedFlag] bit NULL DEFAULT 0,
    [Responsible_UserID] int NULL,
    [SpecialAutoDisplay] bit NULL DEFAULT 0,
    [SpecialText] nvarchar(max) NULL,
    [StartTime] datetime NULL,
    [SupplierInvLayoutID] int NULL,
    [Taxed] bit NULL DEFAULT 0,
    [Tel_Number] int NULL DEFAULT 0,
    [TelNumberCell] nvarchar(255) NULL,
    [TelNumberWork] nvarchar(255) NULL,
    [URL] nvarchar(255) NULL,
    [VATRegNo] nvarchar(255) NULL,
    [VenueID] int NULL,
    [VenueReference] nvarchar(255) NULL,
    [WebGUIDno] uniqueidentifier NULL,
    CONSTRAINT [PK_SdAccounts] PRIMARY KEY ([AccountID])
);
GO
CREATE TABLE [dbo].[SxInvoiceTransaction] (
    [Amount] decimal(18,4) NULL DEFAULT 0,
    [DateCreated] datetime NULL,
    [DateEffective] datetime NULL,
    [ExpenseTypeID] int NULL,
    [InvoiceID] int NULL,
    [IsAllocated] bit NULL DEFAULT 0,
    [IsCancelled] bit NULL DEFAULT 0,
    [IsPayment] bit NULL DEFAULT 0,
    [LinkID] int NOT NULL,
    [Pastel_ExportID] int NULL,
    [TransactionID] int NULL,
    CONSTRAINT [PK_SxInvoiceTransaction] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[GarletorProducts] (
    [CanBeSoldSmallerUnits] bit NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [DispSequence] int NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [IsBulkProduct] bit NULL DEFAULT 0,
    [IsHidden] bit NULL DEFAULT 0,
    [IsRecipe] bit NULL DEFAULT 0,
    [IsSmallProduct] bit NULL DEFAULT 0,
    [IsTaxable] bit NULL DEFAULT 0,
    [LocationID] int NULL,
    [MasterProductID] int NULL,
    [MealCategoryID] int NULL,
    [MeasurementTypeID] int NULL,
    [Name] nvarchar(255) NULL,
    [NeverSold] bit NULL DEFAULT 0,
    [NeverSoldSmallerUnits] bit NULL DEFAULT 0,
    [OnlySoldSmallerUnits] bit NULL DEFAULT 0,
    [Postings] nvarchar(255) NULL,
    [ProductID] int NOT NULL,
    [ProductStatusID] int NULL,
    [ProductTypeID] int NULL,
    [Responsible_UserID] int NULL,
    [Room_ProductID] int NULL,
    [SalesQuantity] decimal(18,4) NULL DEFAULT 0,
    [SmallUnitProductID] int NULL,
    [StockItem] bit NULL DEFAULT 0,
    [SubCategoryID] int NULL,
    CONSTRAINT [PK_GarletorProducts] PRIMARY KEY ([ProductID])
);
GO
CREATE TABLE [dbo].[SdUsers] (
    [AcceptedTerms] bit NULL DEFAULT 0,
    [AuthApps] int NULL DEFAULT 0,
    [AutoLogOffTime] int NULL DEFAULT 0,
    [AutoLogout] bit NULL DEFAULT 0,
    [CellCountryCode] nvarchar(255) NULL,
    [CellNumber] nvarchar(255) NULL,
    [CommCalculateExclTaxes] bit NULL DEFAULT 0,
    [CommDeductCCPerc] float NULL DEFAULT 0,
    [CommInclConfExtras] bit NULL DEFAULT 0,
    [CommInclResExtras] bit NULL DEFAULT 0,
    [CommPercOnAccomSales] float NULL DEFAULT 0,
    [CommPercOnConfSales] float NULL DEFAULT 0,
    [CommPercOnPosSales] float NULL DEFAULT 0,
    [ESDExported] bit NULL DEFAULT 0,
    [FingerPrintImage1] varbinary(max) NULL,
    [FingerPrintImage2] varbinary(max) NULL,
    [FingerPrintImage3] varbinary(max) NULL,
    [Firstname] nvarchar(255) NULL,
    [FloatAmount] decimal(18,4) NULL DEFAULT 0,
    [FloatControl] bit NULL DEFAULT 0,
    [HTMLDocID] int NULL,
    [IsActive] bit NULL DEFAULT 0,
    [IsSuperUser] bit NULL DEFAULT 0,
    [Last_VenueID] int NULL,
    [LastLogin] datetime NULL,
    [Lastname] nvarchar(255) NULL,
    [MarketCategoryID] int NULL,
    [MaySwitchVenues] bit NULL DEFAULT 0,
    [MFA_GUID] nvarchar(255) NULL,
    [Password] varbinary(8000) NULL,
    [PerHourRate] decimal(18,4) NULL DEFAULT 0,
    [Pref3DView] bit NULL DEFAULT 0,
    [PrefCellSize] tinyint NULL DEFAULT 0,
    [PrefRoomDescSize] tinyint NULL DEFAULT 0,
    [PrefRoomsVisibleSimultaneously] int NULL DEFAULT 0,
    [PrefShowGroupName] bit NULL DEFAULT 0,
    [PrefShowName] bit NULL DEFAULT 0,
    [PrefShowSurname] bit NULL DEFAULT 0,
    [PrefTheme] int NULL DEFAULT 0,
    [PrefTreeView] nvarchar(255) NULL,
    [RecentCMSFolios] nvarchar(255) NULL,
    [RecentFolios] nvarchar(255) NULL,
    [RefreshSpeed] int NULL DEFAULT 0,
    [ReservationReasonID] int NULL,
    [ReservationText3ID] int NULL,
    [RibbonSettings] nvarchar(255) NULL,
    [RibbonSettingsCMS] nvarchar(255) NULL,
    [RibbonSettingsCSS] nvarchar(max) NULL,
    [ThemeSelection] int NULL DEFAULT 0,
    [TimeAndAttendance] bit NULL DEFAULT 0,
    [UserID] int NOT NULL,
    [Username] nvarchar(255) NULL,
    [WebHomePageID] int NULL,
    CONSTRAINT [PK_SdUsers] PRIMARY KEY ([UserID])
);
GO
CREATE TABLE [dbo].[SdlProductTypes] (
    [AlwaysVisible] bit NULL DEFAULT 0,
    [BlockPOS] bit NULL DEFAULT 0,
    [ChildPolicy] nvarchar(max) NULL,
    [CustomReportPath] nvarchar(255) NULL,
    [DateCreated] datetime NULL,
    [Description] nvarchar(max) NULL,
    [DisplayDateTime] datetime NULL,
    [eResRoomCode] nvarchar(255) NULL,
    [Grading] smallint NULL DEFAULT 0,
    [Image1ID] int NULL,
    [Image2ID] int NULL,
    [Image3ID] int NULL,
    [Image4ID] int NULL,
    [ImageIndex] int NULL DEFAULT 0,
    [In1RoomCode] nvarchar(255) NULL,
    [IntBlocked] bit NULL DEFAULT 0,
    [IntDesc] nvarchar(max) NULL,
    [Is24Hours] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [IsConferenceRoom] bit NULL DEFAULT 0,
    [IsGhostRoom] bit NULL DEFAULT 0,
    [IsMiniBar] bit NULL DEFAULT 0,
    [IsReturnedCategory] bit NULL DEFAULT 0,
    [MaxPax] smallint NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [OnlineOrderingDisplayIndex] int NULL DEFAULT 0,
    [PlateControl] bit NULL DEFAULT 0,
    [Printer] nvarchar(255) NULL,
    [ProductTypeID] int NOT NULL,
    [ProductTypeType] tinyint NULL DEFAULT 0,
    [RoomInfo] nvarchar(max) NULL,
    [SalesDepartments] nvarchar(255) NULL,
    [StorageAreas] nvarchar(max) NULL,
    [UseCustomReport] bit NULL DEFAULT 0,
    [VenueID] int NULL,
    [VideoLink] nvarchar(255) NULL,
    [WebGUIDno] uniqueidentifier NULL,
    CONSTRAINT [PK_SdlProductTypes] PRIMARY KEY ([ProductTypeID])
);
GO
CREATE TABLE [dbo].[SdInvoices] (
    [AccountID] int NULL,
    [BuyerAddress] nvarchar(max) NULL,
    [BuyerCertificateNumber] nvarchar(255) NULL,
    [BuyerInvoiceType] int NULL DEFAULT 0,
    [BuyerLPONumber] nvarchar(255) NULL,
    [BuyerProjectName] nvarchar(255) NULL,
    [BuyerRegName] nvarchar(255) NULL,
    [BuyerTaxAccName] nvarchar(255) NULL,
    [BuyerTPIN] nvarchar(255) NULL,
    [BuyerTPINSource] int NULL DEFAULT 0,
    [BuyerType] int NULL DEFAULT 0,
    [Cancel_UserID] int NULL,
    [CancelDate] datetime NULL,
    [CancelReason] nvarchar(max) NULL,
    [Comments] nvarchar(max) NULL,
    [Conf_ReservationID] int NULL,
    [ContactID] int NULL,
    [DateCreated] datetime NULL,
    [ESD_Printed] bit NULL DEFAULT 0,
    [ESDErrorMessage] nvarchar(max) NULL,
    [ESDHasNoLineItems] bit NULL DEFAULT 0,
    [ESDInvoiceCode] nvarchar(255) NULL,
    [ESDInvoiceDate] nvarchar(255) NULL,
    [ESDInvoiceID] nvarchar(255) NULL,
    [ESDInvoiceNumber] nvarchar(255) NULL,
    [ESDRequireAuthenticationCode] bit NULL DEFAULT 0,
    [ESDVerificationCode] nvarchar(255) NULL,
    [FiscalCode] nvarchar(255) NULL,
    [InvoiceID] int NOT NULL,
    [IsCancelled] bit NULL DEFAULT 0,
    [IsProforma] bit NULL DEFAULT 0,
    [IssueDate] datetime NULL,
    [MonthEndID] int NULL,
    [Pastel_ExportID] nvarchar(255) NULL,
    [PrintCount] int NULL DEFAULT 0,
    [ReservationID] int NULL,
    [SalesReconID] int NULL,
    [UseGroupPax] bit NULL DEFAULT 0,
    [UserID] int NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdInvoices] PRIMARY KEY ([InvoiceID])
);
GO
CREATE TABLE [dbo].[SdPosTabs] (
    [AccountID] int NULL,
    [BuyerAddress] nvarchar(max) NULL,
    [BuyerCertificateNumber] nvarchar(255) NULL,
    [BuyerInvoiceType] int NULL DEFAULT 0,
    [BuyerLPONumber] nvarchar(255) NULL,
    [BuyerProjectName] nvarchar(255) NULL,
    [BuyerRegName] nvarchar(255) NULL,
    [BuyerTaxAccName] nvarchar(255) NULL,
    [BuyerTPIN] nvarchar(255) NULL,
    [BuyerTPINSource] int NULL DEFAULT 0,
    [BuyerType] int NULL DEFAULT 0,
    [Closed] bit NULL DEFAULT 0,
    [Closed_Date] datetime NULL,
    [Closed_UserID] int NULL,
    [ClosedMealCategoryTimeID] int NULL,
    [CNOrigPosTabID] int NULL,
    [ContactID] int NULL,
    [Covers] int NULL DEFAULT 0,
    [CurrencyDateTime] datetime NULL,
    [CurrencyNumber] int NULL DEFAULT 0,
    [CurrencyRate] decimal(18,4) NULL DEFAULT 0,
    [DateCreated] datetime NULL,
    [DocketPrintCount] int NULL DEFAULT 0,
    [ExternalAccountID] int NULL,
    [ExternalResAccountID] int NULL,
    [ExternalResContactID] int NULL,
    [ExternalReservationID] int NULL,
    [HeldByUserID] int NULL,
    [IsDeleted] bit NULL DEFAULT 0,
    [IsLockedByPaymentProcess] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [OnlineOrderID] int NULL,
    [Open_POSTerminalID] nvarchar(255) NULL,
    [PosSyncedDate] datetime NULL,
    [POSTabID] int NOT NULL,
    [PostFailed] bit NULL DEFAULT 0,
    [RoomName] nvarchar(255) NULL,
    [SeparatorIndexes] nvarchar(255) NULL,
    [StandalonePosTabID] int NULL,
    [TableTypeID] int NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SdPosTabs] PRIMARY KEY ([POSTabID])
);
GO
CREATE TABLE [dbo].[SdlPaymentTypes] (
    [CurrencyNumber] int NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [DispSelection] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [IsCashPayment] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [PaymentTypeID] int NOT NULL,
    [PosSelectable] bit NULL DEFAULT 0,
    [ShowRefund] bit NULL DEFAULT 0,
    [SurchargePercentage] decimal(18,4) NULL DEFAULT 0,
    [SurchargeProductID] int NULL,
    CONSTRAINT [PK_SdlPaymentTypes] PRIMARY KEY ([PaymentTypeID])
);
GO
CREATE TABLE [dbo].[SxReservationContacts] (
    [Additional1] nvarchar(255) NULL,
    [Additional10] nvarchar(255) NULL,
    [Additional2] nvarchar(255) NULL,
    [Additional3] nvarchar(255) NULL,
    [Additional4] nvarchar(255) NULL,
    [Additional5] nvarchar(255) NULL,
    [Additional6] nvarchar(255) NULL,
    [Additional7] nvarchar(255) NULL,
    [Additional8] nvarchar(255) NULL,
    [Additional9] nvarchar(255) NULL,
    [ContactID] int NULL,
    [HaveAccount] bit NULL DEFAULT 0,
    [LinkID] int NOT NULL,
    [PreCheckIn] datetime NULL,
    [PreCheckInSent] datetime NULL,
    [ReservationID] int NULL,
    CONSTRAINT [PK_SxReservationContacts] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[SlCountries] (
    [Alpha2Code] nvarchar(255) NULL,
    [Alpha3Code] nvarchar(255) NULL,
    [CountryCode] int NULL DEFAULT 0,
    [CountryID] int NOT NULL,
    [HasDivisions] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [ProvinceDisplayName] nvarchar(255) NULL,
    CONSTRAINT [PK_SlCountries] PRIMARY KEY ([CountryID])
);
GO
CREATE TABLE [dbo].[SdSalesRecon] (
    [ClosingBalance] decimal(18,4) NULL DEFAULT 0,
    [CreatedDate] datetime NULL,
    [CreatedUserID] int NULL,
    [DateExported] datetime NULL,
    [DayEndTotal] decimal(18,4) NULL DEFAULT 0,
    [DebtorAmount] decimal(18,4) NULL DEFAULT 0,
    [DebtorLedger_Closing] decimal(18,4) NULL DEFAULT 0,
    [DebtorLedger_Opening] decimal(18,4) NULL DEFAULT 0,
    [DepositAmount] decimal(18,4) NULL DEFAULT 0,
    [DepositLedger_Closing] decimal(18,4) NULL DEFAULT 0,
    [DepStillToAllocate] decimal(18,4) NULL DEFAULT 0,
    [GuestAmount] decimal(18,4) NULL DEFAULT 0,
    [InHouseLedger_Closing] decimal(18,4) NULL DEFAULT 0,
    [MonthEndID] int NULL,
    [OpeningBalance] decimal(18,4) NULL DEFAULT 0,
    [SalesReconDate] datetime NULL,
    [SalesReconID] int NOT NULL,
    [TB_Closing] decimal(18,4) NULL DEFAULT 0,
    [TB_Deposit] decimal(18,4) NULL DEFAULT 0,
    [TB_NonRevenue] decimal(18,4) NULL DEFAULT 0,
    [TB_Opening] decimal(18,4) NULL DEFAULT 0,
    [TB_Revenue] decimal(18,4) NULL DEFAULT 0,
    [TotalExpenses] decimal(18,4) NULL DEFAULT 0,
    [TotalPayments] decimal(18,4) NULL DEFAULT 0,
    [TotalSales] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdSalesRecon] PRIMARY KEY ([SalesReconID])
);
GO
CREATE TABLE [dbo].[GarletorProductTypes] (
    [Is24Hours] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [IsConferenceRoom] bit NULL DEFAULT 0,
    [IsGhostRoom] bit NULL DEFAULT 0,
    [IsMiniBar] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [ProductTypeID] int NOT NULL,
    [ProductTypeType] tinyint NULL DEFAULT 0,
    CONSTRAINT [PK_GarletorProductTypes] PRIMARY KEY ([ProductTypeID])
);
GO
CREATE TABLE [dbo].[GarletorPastelMappings] (
    [AccountID] int NULL,
    [CategoryID] int NULL,
    [CloseID] int NULL,
    [ContactID] int NULL,
    [ExpenseTypeID] int NULL,
    [GLAccount] nvarchar(255) NULL,
    [GRV_CreditNoteID] int NULL,
    [InternalGuid] uniqueidentifier NULL,
    [InvoiceID] int NULL,
    [IsAllocated] bit NULL DEFAULT 0,
    [IsDeposit] bit NULL DEFAULT 0,
    [LevyID] int NULL,
    [Link_TransactionID] int NULL,
    [MappingID] int NOT NULL,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_InternalID] bigint NULL,
    [Pastel_Supplier_InternalGUID] nvarchar(255) NULL,
    [Pastel_Supplier_InternalID] bigint NULL,
    [PaymentTypeID] int NULL,
    [PosRevenueID] int NULL,
    [Post_InvoiceID] nvarchar(255) NULL,
    [ProductID] int NULL,
    [Purchase_CategoryID] int NULL,
    [Purchase_ProductID] int NULL,
    [Purchase_SubCategoryID] int NULL,
    [ReservationID] int NULL,
    [SubCategoryID] int NULL,
    [TaxID] int NULL,
    [TransactionID] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorPastelMappings] PRIMARY KEY ([MappingID])
);
GO
CREATE TABLE [dbo].[SdlReservationStatuses] (
    [Code] nvarchar(255) NULL,
    [ColFillB] tinyint NULL DEFAULT 0,
    [ColFillG] tinyint NULL DEFAULT 0,
    [ColFillR] tinyint NULL DEFAULT 0,
    [ColFontB] tinyint NULL DEFAULT 0,
    [ColFontG] tinyint NULL DEFAULT 0,
    [ColFontR] tinyint NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [ReservationStatusID] int NOT NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdlReservationStatuses] PRIMARY KEY ([ReservationStatusID])
);
GO
CREATE TABLE [dbo].[SdMonthRates] (
    [Adult1] nvarchar(255) NULL,
    [Adult2] nvarchar(255) NULL,
    [Adult3] nvarchar(255) NULL,
    [Adult4] nvarchar(255) NULL,
    [Adult5] nvarchar(255) NULL,
    [Adult6] nvarchar(255) NULL,
    [Adult7] nvarchar(255) NULL,
    [Adult8] nvarchar(255) NULL,
    [Adult9p] nvarchar(255) NULL,
    [Adultpp] nvarchar(255) NULL,
    [ChargeExtrasOn] int NULL DEFAULT 0,
    [Child1] nvarchar(255) NULL,
    [Child1pp] nvarchar(255) NULL,
    [Child2] nvarchar(255) NULL,
    [Child2pp] nvarchar(255) NULL,
    [Child3] nvarchar(255) NULL,
    [Child3pp] nvarchar(255) NULL,
    [InvoiceDescription] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [IsPackage] bit NULL DEFAULT 0,
    [MonthRateID] int NOT NULL,
    [MonthVal] tinyint NULL DEFAULT 0,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [Quantity] nvarchar(255) NULL,
    [RateID] int NULL,
    [RateNameID] int NULL,
    [RateType] tinyint NULL DEFAULT 0,
    [SalesCategoryID] int NULL,
    [SalesSubCategoryID] int NULL,
    [Unit] nvarchar(255) NULL,
    [VenueID] int NULL,
    [YearVal] smallint NULL DEFAULT 0,
    CONSTRAINT [PK_SdMonthRates] PRIMARY KEY ([MonthRateID])
);
GO
CREATE TABLE [dbo].[SdlGLCodes] (
    [AccountingSystem] nvarchar(255) NULL,
    [CategoryID] int NULL,
    [Created] datetime NULL,
    [DefaultAccount] nvarchar(255) NULL,
    [ExpenseTypeID] int NULL,
    [GenerateReversal] bit NULL DEFAULT 0,
    [GLAccount] nvarchar(255) NULL,
    [GLAccountDescription] nvarchar(max) NULL,
    [GLAccountType] nvarchar(255) NULL,
    [GLAccountTypeID] int NULL,
    [GLCodeID] int NOT NULL,
    [LevyID] int NULL,
    [PaymentTypeID] int NULL,
    [PosRevenueID] int NULL,
    [ProductID] int NULL,
    [Purchase_CategoryID] int NULL,
    [Purchase_ProductID] int NULL,
    [Purchase_SubCategoryID] int NULL,
    [RefundBankCtrlID] int NULL,
    [ReverseAccount] nvarchar(255) NULL,
    [SubCategoryID] int NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdlGLCodes] PRIMARY KEY ([GLCodeID])
);
GO
CREATE TABLE [dbo].[GarletorPaymentTypes] (
    [Description] nvarchar(max) NULL,
    [Name] nvarchar(255) NULL,
    [PaymentTypeID] int NOT NULL,
    [ShowRefund] bit NULL DEFAULT 0,
    CONSTRAINT [PK_GarletorPaymentTypes] PRIMARY KEY ([PaymentTypeID])
);
GO
CREATE TABLE [dbo].[SdVenues] (
    [AccAnalysisTypeDescription] nvarchar(max) NULL,
    [AccountID] int NULL,
    [AccountingAnalysisTypeID] nvarchar(255) NULL,
    [AccountingCompanyName] nvarchar(255) NULL,
    [AccountingSystemType] int NULL DEFAULT 0,
    [AccountNumber] nvarchar(255) NULL,
    [ActivateForeignCurrency] bit NULL DEFAULT 0,
    [ActivateMajesticInterface] nvarchar(255) NULL,
    [ActivateSurveyInterface] nvarchar(255) NULL,
    [ActiveOutsInPOS] bit NULL DEFAULT 0,
    [AddressPostalAddress] nvarchar(max) NULL,
    [AddressPostalCity] nvarchar(max) NULL,
    [AddressPostalCntryID] int NULL,
    [AddressPostalCode] nvarchar(max) NULL,
    [AddressPostalProv] nvarchar(max) NULL,
    [AddressWorkAddress] nvarchar(max) NULL,
    [AddressWorkCity] nvarchar(max) NULL,
    [AddressWorkCntryID] int NULL,
    [AddressWorkCode] nvarchar(max) NULL,
    [AddressWorkProv] nvarchar(max) NULL,
    [AdminFirstName] nvarchar(255) NULL,
    [AdminLastName] nvarchar(255) NULL,
    [AirportCode] nvarchar(255) NULL,
    [AirportName] nvarchar(255) NULL,
    [AllocateSupervisorPaymentsToWaiter] bit NULL DEFAULT 0,
    [AllocationDays] tinyint NULL DEFAULT 0,
    [AllowCheckOutWithoutPayments] bit NULL DEFAULT 0,
    [AllowCRSHistory] bit NULL DEFAULT 0,
    [AllowDuplicateKeyCards] bit NULL DEFAULT 0,
    [AllowInvoiceCancel] bit NULL DEFAULT 0,
    [AllowPayLater] bit NULL DEFAULT 0,
    [AllowSMSWebservice] bit NULL DEFAULT 0,
    [AllowTransEditAny] bit NULL DEFAULT 0,
    [AllowTransReverseAny] bit NULL DEFAULT 0,
    [AlternativeCurrencyName] nvarchar(255) NULL,
    [AmountAcquired] decimal(18,4) NULL DEFAULT 0,
    [AnniversaryEmailSubject] nvarchar(max) NULL,
    [AnniversaryMessage] nvarchar(max) NULL,
    [AttachPhotoButtonText] nvarchar(max) NULL,
    [Attractions] nvarchar(max) NULL,
    [AutoCancelReservations] bit NULL DEFAULT 0,
    [AutoInvoiceBanking] bit NULL DEFAULT 0,
    [AutoInvoiceCancel] bit NULL DEFAULT 0,
    [AutoInvoicePackage] bit NULL DEFAULT 0,
    [AutoInvPostedDebtorsFromPOS] bit NULL DEFAULT 0,
    [AutoLogoutTime] int NULL DEFAULT 0,
    [AutomatedEmailMessage] nvarchar(max) NULL,
    [AutomatedNotifyEmail1] nvarchar(max) NULL,
    [AutomatedNotifyEmail2] nvarchar(max) NULL,
    [AutomateTransactions] bit NULL DEFAULT 0,
    [AutomateTransactionsAtDayEnd] bit NULL DEFAULT 0,
    [AutoMoveTempBookings] bit NULL DEFAULT 0,
    [AutoSendAccomConfirmation] bit NULL DEFAULT 0,
    [AutoSendConfConfirmation] bit NULL DEFAULT 0,
    [BackupSetting] int NULL DEFAULT 0,
    [BadDebtTaxCode] int NULL DEFAULT 0,
    [BankAccountHolder] nvarchar(255) NULL,
    [BankAccountNumber] nvarchar(255) NULL,
    [BankAccountTypeID] int NULL,
    [BankBranchCode] nvarchar(255) NULL,
    [BankBranchName] nvarchar(255) NULL,
    [BankName] nvarchar(255) NULL,
    [BankSwiftCode] nvarchar(255) NULL,
    [BDCReviewUserID] int NULL,
    [BirthdayEmailSubject] nvarchar(max) NULL,
    [BirthdayMessage] nvarchar(max) NULL,
    [BlockPos] bit NULL DEFAULT 0,
    [BookingcomMessage] nvarchar(max) NULL,
    [BookingComVenueName] nvarchar(255) NULL,
    [BOSinCMS] bit NULL DEFAULT 0,
    [BOSinRES] bit NULL DEFAULT 0,
    [BreakfastEndTime] nvarchar(255) NULL,
    [BreakfastPrice] decimal(18,4) NULL DEFAULT 0,
    [Brochure_ImageID] int NULL,
    [CalendarDisplay] nvarchar(255) NULL,
    [CancellationPolicy] nvarchar(max) NULL,
    [CancellationPolicyConference] nvarchar(max) NULL,
    [CancelResWithPayments] bit NULL DEFAULT 0,
    [CasualInvoiceBanking] bit NULL DEFAULT 0,
    [CasualInvoiceCancel] bit NULL DEFAULT 0,
    [CasualInvoicePackage] bit NULL DEFAULT 0,
    [CasualProformaBanking] bit NULL DEFAULT 0,
    [CasualProformaCancel] bit NULL DEFAULT 0,
    [CasualProformaPackage] bit NULL DEFAULT 0,
    [CCardCVVCode] nvarchar(255) NULL,
    [CCardExpMonth] tinyint NULL DEFAULT 0,
    [CCardExpYear] smallint NULL DEFAULT 0,
    [CCardHolderName] nvarchar(255) NULL,
    [CCardNumber] nvarchar(255) NULL,
    [CCardTypeID] int NULL,
    [CheckInEmailSMSBody] nvarchar(max) NULL,
    [CheckInEmailSubject] nvarchar(max) NULL,
    [CheckOutWithoutInvoice] bit NULL DEFAULT 0,
    [Child1Text] nvarchar(max) NULL,
    [Child2Text] nvarchar(max) NULL,
    [Child3Text] nvarchar(max) NULL,
    [ChildPolicy] nvarchar(max) NULL,
    [ChildPolicy2] nvarchar(max) NULL,
    [CMSAutomateAccomChg] bit NULL DEFAULT 0,
    [CMSAutomateConfChg] bit NULL DEFAULT 0,
    [CMSStartMonday] bit NULL DEFAULT 0,
    [CMSTimeArrive] nvarchar(255) NULL,
    [CMSTimeDepart] nvarchar(255) NULL,
    [CommAutomate] bit NULL DEFAULT 0,
    [CommOnAccomOnly] bit NULL DEFAULT 0,
    [CommOnInvoice] bit NULL DEFAULT 0,
    [CompanyName] nvarchar(255) NULL,
    [CompanyRegNo] nvarchar(255) NULL,
    [CompanyStatementBanking] bit NULL DEFAULT 0,
    [CompanyStatementCancel] bit NULL DEFAULT 0,
    [ConfCompanyStatementBanking] bit NULL DEFAULT 0,
    [ConfCompanyStatementCancel] bit NULL DEFAULT 0,
    [ConfCreditNoteBanking] bit NULL DEFAULT 0,
    [ConfCreditNoteCancel] bit NULL DEFAULT 0,
    [ConfCreditNotePackage] bit NULL DEFAULT 0,
    [ConfDebtorInvoiceBanking] bit NULL DEFAULT 0,
    [ConfDebtorInvoiceCancel] bit NULL DEFAULT 0,
    [ConfDebtorInvoicePackage] bit NULL DEFAULT 0,
    [ConfDebtorProformaBanking] bit NULL DEFAULT 0,
    [ConfDebtorProformaCancel] bit NULL DEFAULT 0,
    [ConfDebtorProformaPackage] bit NULL DEFAULT 0,
    [ConfDepositAccomConfOnly] bit NULL DEFAULT 0,
    [ConfDepositBanking] bit NULL DEFAULT 0,
    [ConfDepositCancel] bit NULL DEFAULT 0,
    [ConfDepositDays] smallint NULL DEFAULT 0,
    [ConfDepositPackage] bit NULL DEFAULT 0,
    [ConfDepositPercentage] real NULL DEFAULT 0,
    [Conference_RateNameID] int NULL,
    [ConfGuestStatementBanking] bit NULL DEFAULT 0,
    [ConfGuestStatementCancel] bit NULL DEFAULT 0,
    [ConfInvoiceBanking] bit NULL DEFAULT 0,
    [ConfInvoiceCancel] bit NULL DEFAULT 0,
    [ConfInvoicePackage] bit NULL DEFAULT 0,
    [ConfirmCompanyDocumentID] int NULL,
    [ConfirmGroupCompanyDocumentID] int NULL,
    [ConfirmGroupGuestDocumentID] int NULL,
    [ConfirmGuestDocumentID] int NULL,
    [ConfPaymentDays] smallint NULL DEFAULT 0,
    [ConfPaymentPercentage] real NULL DEFAULT 0,
    [ConfProformaBanking] bit NULL DEFAULT 0,
    [ConfProformaCancel] bit NULL DEFAULT 0,
    [ConfProformaPackage] bit NULL DEFAULT 0,
    [ConfQuotationBanking] bit NULL DEFAULT 0,
    [ConfQuotationCancel] bit NULL DEFAULT 0,
    [ConfQuotationPackage] bit NULL DEFAULT 0,
    [ConfWaitlistBanking] bit NULL DEFAULT 0,
    [ConfWaitlistCancel] bit NULL DEFAULT 0,
    [ConfWaitlistPackage] bit NULL DEFAULT 0,
    [ContactDatabaseName] nvarchar(max) NULL,
    [ContactDatabaseServer] nvarchar(max) NULL,
    [ContactText1] nvarchar(max) NULL,
    [ContactText2] nvarchar(max) NULL,
    [ConvertCustomDocsPDF] bit NULL DEFAULT 0,
    [CreateNoteOnEGuestFormComplete] bit NULL DEFAULT 0,
    [CreateNoteOnGuestPreCheckIn] bit NULL DEFAULT 0,
    [CreateNoteOnManualPayment] bit NULL DEFAULT 0,
    [CreditNoteBanking] bit NULL DEFAULT 0,
    [CreditNoteCancel] bit NULL DEFAULT 0,
    [CreditNotePackage] bit NULL DEFAULT 0,
    [CRSActive] nvarchar(255) NULL,
    [CRSAddress] nvarchar(max) NULL,
    [CRSFullControl] nvarchar(255) NULL,
    [CRSTimerSpeed] int NULL DEFAULT 0,
    [CurrencyNumber] int NULL DEFAULT 0,
    [CurrencySymbol] int NULL DEFAULT 0,
    [DayEndPaymentsByCaptureDate] bit NULL DEFAULT 0,
    [DebtorInvoiceBanking] bit NULL DEFAULT 0,
    [DebtorInvoiceCancel] bit NULL DEFAULT 0,
    [DebtorInvoicePackage] bit NULL DEFAULT 0,
    [DebtorProformaBanking] bit NULL DEFAULT 0,
    [DebtorProformaCancel] bit NULL DEFAULT 0,
    [DebtorProformaPackage] bit NULL DEFAULT 0,
    [DefaultCMSCalenderView] int NULL DEFAULT 0,
    [DefaultCountryID] int NULL,
    [DefaultTitleID] int NULL,
    [DepositAccomOnly] bit NULL DEFAULT 0,
    [DepositAccType] int NULL DEFAULT 0,
    [DepositBanking] bit NULL DEFAULT 0,
    [DepositCancel] bit NULL DEFAULT 0,
    [DepositDateType] int NULL DEFAULT 0,
    [DepositDays] smallint NULL DEFAULT 0,
    [DepositFormat] int NULL DEFAULT 0,
    [DepositHeader] nvarchar(max) NULL,
    [DepositLessComm] bit NULL DEFAULT 0,
    [DepositMessage] nvarchar(max) NULL,
    [DepositPackage] bit NULL DEFAULT 0,
    [DepositPercentage] real NULL DEFAULT 0,
    [DinnerEndTime] nvarchar(255) NULL,
    [DinnerStartTime] nvarchar(255) NULL,
    [Directions] nvarchar(max) NULL,
    [DisallowUpgrade] bit NULL DEFAULT 0,
    [DisplayUnitsLeft] bit NULL DEFAULT 0,
    [DistFromAirport] nvarchar(255) NULL,
    [DoAutoSendDocs] bit NULL DEFAULT 0,
    [DocumentViewerEditor] bit NULL DEFAULT 0,
    [DormsFrom] decimal(18,4) NULL DEFAULT 0,
    [DrawStockFromMainStorage] bit NULL DEFAULT 0,
    [EGuestEmailSubject] nvarchar(max) NULL,
    [EGuestFormDefaultCompletedCarbonCopyEmails] nvarchar(max) NULL,
    [EGuestIntroductionText] nvarchar(max) NULL,
    [EGuestMessage] nvarchar(max) NULL,
    [eGuestSurvPDW] nvarchar(255) NULL,
    [eGuestSurvUID] nvarchar(255) NULL,
    [eGuestText] nvarchar(max) NULL,
    [EmailManager] nvarchar(max) NULL,
    [EmployeeDoNotify] bit NULL DEFAULT 0,
    [EmployeeGroupDoNotify] bit NULL DEFAULT 0,
    [EmployeeNotifyGroupID] int NULL,
    [EmployeeNotifyID] int NULL,
    [EnforceBussinessSource] bit NULL DEFAULT 0,
    [EnforceCarReg1] bit NULL DEFAULT 0,
    [EnforceContactText1] bit NULL DEFAULT 0,
    [EnforceContactText2] bit NULL DEFAULT 0,
    [EnforceCurrencyRestriction] bit NULL DEFAULT 0,
    [EnforceEmail] bit NULL DEFAULT 0,
    [EnforceFax] bit NULL DEFAULT 0,
    [EnforceFname] bit NULL DEFAULT 0,
    [EnforceGuestInformationOption] bit NULL DEFAULT 0,
    [EnforceIDNo] bit NULL DEFAULT 0,
    [EnforceImageMessage] nvarchar(max) NULL,
    [EnforceInHouseTablePosting] bit NULL DEFAULT 0,
    [EnforceLname] bit NULL DEFAULT 0,
    [EnforceMFA] bit NULL DEFAULT 0,
    [EnforceMobile] bit NULL DEFAULT 0,
    [EnforceMobileNumber] bit NULL DEFAULT 0,
    [EnforceNationality] bit NULL DEFAULT 0,
    [EnforceOnCheckIn] bit NULL DEFAULT 0,
    [EnforceOnlineAddress] bit NULL DEFAULT 0,
    [EnforceOnlineBusinessSource] bit NULL DEFAULT 0,
    [EnforceOnlineIDPassport] bit NULL DEFAULT 0,
    [EnforceOnlineMobileNo] bit NULL DEFAULT 0,
    [EnforceOnlineModeOfTravel] bit NULL DEFAULT 0,
    [EnforceOnlineNationality] bit NULL DEFAULT 0,
    [EnforceOnlineTelNo] bit NULL DEFAULT 0,
    [EnforcePassportNo] bit NULL DEFAULT 0,
    [EnforcePhotoMessage] nvarchar(max) NULL,
    [EnforceProvinceState] bit NULL DEFAULT 0,
    [EnforceReason] bit NULL DEFAULT 0,
    [EnforceReservationText1] bit NULL DEFAULT 0,
    [EnforceReservationText2] bit NULL DEFAULT 0,
    [EnforceReservationText3] bit NULL DEFAULT 0,
    [EnforceReservationText4] bit NULL DEFAULT 0,
    [EnforceTelNo] bit NULL DEFAULT 0,
    [EnforceType] bit NULL DEFAULT 0,
    [EnforceVoucherNumber] bit NULL DEFAULT 0,
    [EnvRegionID] int NULL,
    [EnvTypeID] int NULL,
    [ESDActive] bit NULL DEFAULT 0,
    [ESDDeviceID] int NULL,
    [ESDHostName] nvarchar(255) NULL,
    [ESDPort] int NULL DEFAULT 0,
    [ESDPosSerialNumber] nvarchar(255) NULL,
    [ESDPosVendor] nvarchar(255) NULL,
    [ESDStartDate] datetime NULL,
    [ESDTerminalID] nvarchar(255) NULL,
    [EstID] int NULL,
    [EventsActivities] nvarchar(max) NULL,
    [EverlyticAPIKey] nvarchar(max) NULL,
    [EverlyticUserName] nvarchar(255) NULL,
    [ExpiryValue] nvarchar(255) NULL,
    [ExportPath] nvarchar(255) NULL,
    [ExtWebsites] nvarchar(max) NULL,
    [Facilities_ImageID] int NULL,
    [FacilitiesProvided] nvarchar(max) NULL,
    [FixCommission] bit NULL DEFAULT 0,
    [Font] nvarchar(255) NULL,
    [ForceCashupsBeforeDayEnd] bit NULL DEFAULT 0,
    [ForceDayEndDays] int NULL DEFAULT 0,
    [ForceDeposit] bit NULL DEFAULT 0,
    [ForceDepositPayment] bit NULL DEFAULT 0,
    [ForceRateAsk] bit NULL DEFAULT 0,
    [ForceTaxSelection] bit NULL DEFAULT 0,
    [ForeignCurrencyID] int NULL,
    [ForexDate] datetime NULL,
    [GDCCharacter] nvarchar(255) NULL,
    [GenAccommFromRates] bit NULL DEFAULT 0,
    [GenerateAllDays] bit NULL DEFAULT 0,
    [GOAText] nvarchar(max) NULL,
    [GoogleHotelActivated] bit NULL DEFAULT 0,
    [GoogleHotelLinked] bit NULL DEFAULT 0,
    [GoogleHotelPropertyName] nvarchar(255) NULL,
    [GoogleMapsPin] nvarchar(255) NULL,
    [GoogleTagID] nvarchar(255) NULL,
    [GOSMsgCellNo] nvarchar(255) NULL,
    [GroupPreCheckInDefaultCompletedCarbonCopyEmails] nvarchar(max) NULL,
    [GroupPreCheckInEmailAndSmsBody] nvarchar(max) NULL,
    [GroupPreCheckInEmailSubject] nvarchar(max) NULL,
    [GroupPreCheckInHTMLDocID] int NULL,
    [GuestIdentification] bit NULL DEFAULT 0,
    [GuestStatementBanking] bit NULL DEFAULT 0,
    [GuestStatementCancel] bit NULL DEFAULT 0,
    [HasRestaurant] bit NULL DEFAULT 0,
    [IgnoreDatesOnCheckInAppSearch] bit NULL DEFAULT 0,
    [IndemnityText] nvarchar(max) NULL,
    [InformArrivalTime] bit NULL DEFAULT 0,
    [Int_UserID] int NULL,
    [InvoiceArrivalDepartDateCheck] bit NULL DEFAULT 0,
    [InvoiceBanking] bit NULL DEFAULT 0,
    [InvoiceCancel] bit NULL DEFAULT 0,
    [InvoiceDescAcc] nvarchar(255) NULL,
    [InvoiceDescNonAcc] nvarchar(255) NULL,
    [InvoiceDetailedConfAccDesc] bit NULL DEFAULT 0,
    [InvoiceDisplayAcc] int NULL DEFAULT 0,
    [InvoiceDisplayNonAcc] int NULL DEFAULT 0,
    [InvoiceDisplayPayExp] int NULL DEFAULT 0,
    [InvoiceExclLevyFromPackage] bit NULL DEFAULT 0,
    [InvoiceFormat] int NULL DEFAULT 0,
    [InvoiceGuestName] bit NULL DEFAULT 0,
    [InvoiceHeader] nvarchar(max) NULL,
    [InvoiceMessage] nvarchar(max) NULL,
    [InvoicePackage] bit NULL DEFAULT 0,
    [InvoicePerNight] bit NULL DEFAULT 0,
    [InvoicePerPerson] bit NULL DEFAULT 0,
    [InvoicePrefix] nvarchar(255) NULL,
    [InvoiceRoomOption] bit NULL DEFAULT 0,
    [InvoiceShowRateNameAcc] bit NULL DEFAULT 0,
    [InvoiceShowRateNameNonAcc] bit NULL DEFAULT 0,
    [InvoiceStandardSummary] bit NULL DEFAULT 0,
    [InvoiceSummariseAcc] int NULL DEFAULT 0,
    [InvoiceSummariseNonAcc] int NULL DEFAULT 0,
    [InvoiceSummarisePackages] bit NULL DEFAULT 0,
    [InvoiceSummarisePackagesByDay] bit NULL DEFAULT 0,
    [InvoiceSummarisePackagesByPax] bit NULL DEFAULT 0,
    [InvoiceSummarisePayExp] int NULL DEFAULT 0,
    [InvoiceSummarisePOSTrans] bit NULL DEFAULT 0,
    [InvSummarisePackagesByReservation] bit NULL DEFAULT 0,
    [IsHybridDB] bit NULL DEFAULT 0,
    [IsLite] bit NULL DEFAULT 0,
    [IsRental] bit NULL DEFAULT 0,
    [IsTrail] bit NULL DEFAULT 0,
    [JourneyTime] nvarchar(255) NULL,
    [KenticoOptionsJson] nvarchar(max) NULL,
    [KeyCardApplicationName] nvarchar(255) NULL,
    [KeyCardHostName] nvarchar(255) NULL,
    [KeyCardLicenseCode] nvarchar(255) NULL,
    [KeyCardPortNumber] int NULL DEFAULT 0,
    [KeyCardProvider] int NULL DEFAULT 0,
    [KeyCardUserGroup] nvarchar(255) NULL,
    [KeyCardUserType] int NULL DEFAULT 0,
    [LanguagesSpoken] nvarchar(255) NULL,
    [LastBackupDate] datetime NULL,
    [Latitude] float NULL DEFAULT 0,
    [LevyHeading] nvarchar(255) NULL,
    [LinesToSkip] tinyint NULL DEFAULT 0,
    [Location] nvarchar(255) NULL,
    [Logo_ImageID] int NULL,
    [Longitude] float NULL DEFAULT 0,
    [LongStayTaxCode] int NULL DEFAULT 0,
    [LunchEndTime] nvarchar(255) NULL,
    [Main_ImageID] int NULL,
    [ManageByInvoiceControl] bit NULL DEFAULT 0,
    [ManagePOSGratuities] bit NULL DEFAULT 0,
    [ManageRESGratuities] bit NULL DEFAULT 0,
    [ManualReservationText] nvarchar(max) NULL,
    [Map_ImageID] int NULL,
    [MapByCategory] bit NULL DEFAULT 0,
    [MapBySubCategory] bit NULL DEFAULT 0,
    [MapRevCentres] bit NULL DEFAULT 0,
    [MarketingAuthText] nvarchar(max) NULL,
    [MaxGuests] int NULL DEFAULT 0,
    [MayRun] bit NULL DEFAULT 0,
    [MerchantNumber] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [NightsBridgeBBID] nvarchar(255) NULL,
    [NonAccommodationTaxCode] nvarchar(255) NULL,
    [NumberOfRooms] int NULL DEFAULT 0,
    [NumberOfSites] int NULL DEFAULT 0,
    [NumberOfWorkstations] int NULL DEFAULT 0,
    [OnlineReservationText] nvarchar(max) NULL,
    [OPAgentMayConfirmFolio] bit NULL DEFAULT 0,
    [Pastel_Live] nvarchar(255) NULL,
    [PastelAccommodationTaxItemCode] nvarchar(255) NULL,
    [PastelAccommodationTaxItemID] bigint NULL,
    [PastelCashSaleGuid] uniqueidentifier NULL,
    [PastelCashSaleID] bigint NULL,
    [PastelCatagory] tinyint NULL DEFAULT 0,
    [PastelCatDeposit] bigint NULL,
    [PastelCompanyID] bigint NULL,
    [PastelCOSCode] nvarchar(255) NULL,
    [PastelCOSDescription] nvarchar(max) NULL,
    [PastelCreateItemCode] nvarchar(255) NULL,
    [PastelCreateItemDescription] nvarchar(max) NULL,
    [PastelCreateItemGuid] uniqueidentifier NULL,
    [PastelCreateItemID] bigint NULL,
    [PastelCustomerCatCash] bigint NULL,
    [PastelCustomerCatCompany] bigint NULL,
    [PastelCustomerCatGuest] bigint NULL,
    [PastelDebtorControlAccount] nvarchar(255) NULL,
    [PastelDebtorControlGuid] uniqueidentifier NULL,
    [PastelDeliveryCode] nvarchar(255) NULL,
    [PastelDeliveryDescription] nvarchar(max) NULL,
    [PastelDeliveryGuid] uniqueidentifier NULL,
    [PastelDeliveryID] bigint NULL,
    [PastelDepositGuid] uniqueidentifier NULL,
    [PastelDepositID] bigint NULL,
    [PastelExcludePayments] bit NULL DEFAULT 0,
    [PastelExludeSuppliersGRVs] bit NULL DEFAULT 0,
    [PastelExpensesCode] nvarchar(255) NULL,
    [PastelExpensesDescription] nvarchar(max) NULL,
    [PastelExpensesTaxItemCode] nvarchar(255) NULL,
    [PastelExpensesTaxItemID] bigint NULL,
    [PastelGLDepositCode] nvarchar(255) NULL,
    [PastelGLDepositDescription] nvarchar(max) NULL,
    [PastelGLSupplierCode] nvarchar(255) NULL,
    [PastelGLSupplierDescription] nvarchar(max) NULL,
    [PastelGuestControlAccount] nvarchar(255) NULL,
    [PastelGuestControlID] bigint NULL,
    [PastelLongStayTaxItemCode] nvarchar(255) NULL,
    [PastelLongStayTaxItemID] bigint NULL,
    [PastelPayoutSuppAccountID] bigint NULL,
    [PastelPurchasesTaxItemCode] nvarchar(255) NULL,
    [PastelPurchasesTaxItemID] bigint NULL,
    [PastelRCDepositCode] nvarchar(255) NULL,
    [PastelRCDepositDescription] nvarchar(max) NULL,
    [PastelRCDepositID] bigint NULL,
    [PastelSupDiscCode] nvarchar(255) NULL,
    [PastelSupDiscDescription] nvarchar(max) NULL,
    [PastelSupDiscGuid] uniqueidentifier NULL,
    [PastelSupDiscID] bigint NULL,
    [PastelSupplierItemGuid] uniqueidentifier NULL,
    [PastelSupplierItemID] bigint NULL,
    [PastelSupplierTaxID] int NULL,
    [PastelZeroTaxItemID] bigint NULL,
    [PayBeforeStay] bit NULL DEFAULT 0,
    [PayGateCompanyID] bigint NULL,
    [PayGatePassword] nvarchar(255) NULL,
    [PayNowID] int NULL,
    [PermitActiveOutDayEnd] bit NULL DEFAULT 0,
    [PermitInHouseCheckedOutOnly] bit NULL DEFAULT 0,
    [PersonalInfoAuthText] nvarchar(max) NULL,
    [PetsPolicy] nvarchar(max) NULL,
    [PhotoButtonText] nvarchar(max) NULL,
    [PhotoRequired] bit NULL DEFAULT 0,
    [POSRemoteResPostCasualSales] bit NULL DEFAULT 0,
    [PostPaymentReversals] bit NULL DEFAULT 0,
    [PostPaymentsSummary] bit NULL DEFAULT 0,
    [PostRefundsToRefundCtrl] bit NULL DEFAULT 0,
    [PostSummary] bit NULL DEFAULT 0,
    [PostSummaryTotals] bit NULL DEFAULT 0,
    [PreCheckInDefaultCountryID] int NULL,
    [PreCheckInEmailOption] bit NULL DEFAULT 0,
    [PreCheckInFormDefaultCompletedCarbonCopyEmails] nvarchar(max) NULL,
    [PreCheckInHTMLDocID] int NULL,
    [PreCheckInIntroductionText] nvarchar(max) NULL,
    [PreCheckInMessage] nvarchar(max) NULL,
    [PreCheckInSmsOption] bit NULL DEFAULT 0,
    [PreOrderProductsHeaderText] nvarchar(max) NULL,
    [PreOrderProductsOnCheckInApp] bit NULL DEFAULT 0,
    [PreventNonZeroCutCard] bit NULL DEFAULT 0,
    [PrimaryTaxCode] int NULL DEFAULT 0,
    [PrintNotePad] bit NULL DEFAULT 0,
    [PrintStdHeader] bit NULL DEFAULT 0,
    [ProcessCreditCards] bit NULL DEFAULT 0,
    [ProcessVirtualCards] bit NULL DEFAULT 0,
    [ProfilesHeaderText] nvarchar(max) NULL,
    [ProFormaBanking] bit NULL DEFAULT 0,
    [ProFormaCancel] bit NULL DEFAULT 0,
    [ProformaFormat] int NULL DEFAULT 0,
    [ProFormaHeader] nvarchar(max) NULL,
    [ProFormaMessage] nvarchar(max) NULL,
    [ProFormaPackage] bit NULL DEFAULT 0,
    [PromptCashup] bit NULL DEFAULT 0,
    [PromptReason] bit NULL DEFAULT 0,
    [ProtectInvoices] bit NULL DEFAULT 0,
    [ProtectReports] bit NULL DEFAULT 0,
    [QuotationBanking] bit NULL DEFAULT 0,
    [QuotationCancel] bit NULL DEFAULT 0,
    [QuotationFormat] int NULL DEFAULT 0,
    [QuotationHeader] nvarchar(max) NULL,
    [QuotationMessage] nvarchar(max) NULL,
    [QuotationPackage] bit NULL DEFAULT 0,
    [RateIncludeTomsa] bit NULL DEFAULT 0,
    [RateNameID] int NULL,
    [RecordInternetPayments] bit NULL DEFAULT 0,
    [RemotePOSHostedURL] nvarchar(255) NULL,
    [RemotePOSHostedVenueID] int NULL,
    [Renovation] bit NULL DEFAULT 0,
    [RenovationFrom] datetime NULL,
    [RenovationTo] datetime NULL,
    [ReplicateOptionsMaster] int NULL DEFAULT 0,
    [ReplicateOptionsSlave1] int NULL DEFAULT 0,
    [ReplicateOptionsSlave2] int NULL DEFAULT 0,
    [ReportServers] nvarchar(max) NULL,
    [RequestBackup] bit NULL DEFAULT 0,
    [ReserSkin] tinyint NULL DEFAULT 0,
    [Reservation_RateNameID] int NULL,
    [ResetReserColor] bit NULL DEFAULT 0,
    [ResResponsibleText] nvarchar(max) NULL,
    [ReviewCleanScore] real NULL DEFAULT 0,
    [ReviewComfortScore] real NULL DEFAULT 0,
    [ReviewLocationScore] real NULL DEFAULT 0,
    [ReviewTotalScore] real NULL DEFAULT 0,
    [ReviewValueScore] real NULL DEFAULT 0,
    [RevinatePassword] nvarchar(255) NULL,
    [RevinateUsername] nvarchar(255) NULL,
    [Rooms_ImageID] int NULL,
    [RoundAccAmnts] bit NULL DEFAULT 0,
    [SagePassword] nvarchar(255) NULL,
    [SageUserName] nvarchar(255) NULL,
    [SaveCancelAsNoShow] bit NULL DEFAULT 0,
    [Scale_EAN_Code] int NULL DEFAULT 0,
    [SecurityDeposit] bit NULL DEFAULT 0,
    [SecurityDepositAmount] decimal(18,4) NULL DEFAULT 0,
    [SecurityDepositCollectMethod] nvarchar(255) NULL,
    [SecurityDepositCollectNumDays] int NULL DEFAULT 0,
    [SecurityDepositCollectWhen] nvarchar(255) NULL,
    [SecurityDepositReturnMethod] nvarchar(255) NULL,
    [SecurityDepositReturnWhen] nvarchar(255) NULL,
    [SendGuestConfirmationSMS] bit NULL DEFAULT 0,
    [SendVenueConfirmationSMS] bit NULL DEFAULT 0,
    [ServerNo] int NULL DEFAULT 0,
    [SetIntCatTaxed] bit NULL DEFAULT 0,
    [SharingFrom] decimal(18,4) NULL DEFAULT 0,
    [SHDVerified] bit NULL DEFAULT 0,
    [SHDVerifiedBy] nvarchar(255) NULL,
    [ShowAvailability] bit NULL DEFAULT 0,
    [ShowCustomHeader] bit NULL DEFAULT 0,
    [ShowOnlineAddress] bit NULL DEFAULT 0,
    [ShowOnlineBusinessSource] bit NULL DEFAULT 0,
    [ShowOnlineIDPassport] bit NULL DEFAULT 0,
    [ShowOnlineMobileNo] bit NULL DEFAULT 0,
    [ShowOnlineModeOfTravel] bit NULL DEFAULT 0,
    [ShowOnlineNationality] bit NULL DEFAULT 0,
    [ShowOnlineTelNo] bit NULL DEFAULT 0,
    [ShowProfilesDepartmentField] bit NULL DEFAULT 0,
    [ShowRatePDF] bit NULL DEFAULT 0,
    [ShowReviewSidebar] bit NULL DEFAULT 0,
    [ShowSubTotals] bit NULL DEFAULT 0,
    [ShowSummary] bit NULL DEFAULT 0,
    [ShowUserTasks] bit NULL DEFAULT 0,
    [ShowVenueContactLocation] bit NULL DEFAULT 0,
    [SingleGroupContact] bit NULL DEFAULT 0,
    [SinglesFrom] decimal(18,4) NULL DEFAULT 0,
    [Small_ImageID] int NULL,
    [SmallRemarks] bit NULL DEFAULT 0,
    [SMSConfNumbers] nvarchar(max) NULL,
    [SrvPortNo] int NULL DEFAULT 0,
    [StandardAccommodationTaxCode] int NULL DEFAULT 0,
    [StarGrading] int NULL DEFAULT 0,
    [SupplierPrefix] nvarchar(255) NULL,
    [SuppOpt1] bit NULL DEFAULT 0,
    [SupportRemarks] nvarchar(max) NULL,
    [SupportType] nvarchar(255) NULL,
    [SurveyActive] bit NULL DEFAULT 0,
    [SurveyEmailAddress] nvarchar(max) NULL,
    [SurveyManualControl] bit NULL DEFAULT 0,
    [TattooRestriction] bit NULL DEFAULT 0,
    [TelAfterHours] nvarchar(255) NULL,
    [TelBusiness] nvarchar(255) NULL,
    [TelFax] nvarchar(255) NULL,
    [TelMobile] nvarchar(255) NULL,
    [TentativeText] nvarchar(max) NULL,
    [ThemeBackground_ImageID] int NULL,
    [ThemeCSS] nvarchar(max) NULL,
    [ThemeMetadata] nvarchar(max) NULL,
    [TimeArrive] nvarchar(255) NULL,
    [TimeDayEnd] nvarchar(255) NULL,
    [TimeDepart] nvarchar(255) NULL,
    [TimeZoneID] nvarchar(255) NULL,
    [TomsaDisplay] bit NULL DEFAULT 0,
    [TomsaPercentage] real NULL DEFAULT 0,
    [TransportArranged] bit NULL DEFAULT 0,
    [TransportPrice] decimal(18,4) NULL DEFAULT 0,
    [TransportType] nvarchar(255) NULL,
    [UseDebtors] bit NULL DEFAULT 0,
    [UseHTMLInvoices] bit NULL DEFAULT 0,
    [UseKentico] bit NULL DEFAULT 0,
    [UseOLDDocs] bit NULL DEFAULT 0,
    [UseProductTypeRate] bit NULL DEFAULT 0,
    [UserField1Label] nvarchar(255) NULL,
    [UserField2Label] nvarchar(255) NULL,
    [UserField3Label] nvarchar(255) NULL,
    [UserLabel] nvarchar(255) NULL,
    [VATRegNo] nvarchar(255) NULL,
    [VenueID] int NOT NULL,
    [VenueName] nvarchar(255) NULL,
    [VenueSupport] nvarchar(255) NULL,
    [VenueType] nvarchar(255) NULL,
    [Version] nvarchar(255) NULL,
    [ViewBrochureText] nvarchar(max) NULL,
    [WaitlistBanking] bit NULL DEFAULT 0,
    [WaitlistCancel] bit NULL DEFAULT 0,
    [WaitlistFormat] int NULL DEFAULT 0,
    [WaitlistHeader] nvarchar(max) NULL,
    [WaitlistMessage] nvarchar(max) NULL,
    [WaitlistPackage] bit NULL DEFAULT 0,
    [Watermark_ImageID] int NULL,
    [WebCancellationPolicy] nvarchar(max) NULL,
    [WebCancellationPolicy2] nvarchar(max) NULL,
    [WebCGUIDno] uniqueidentifier NULL,
    [WebCheckIPDelay] int NULL DEFAULT 0,
    [WebDescription] nvarchar(max) NULL,
    [WebDescriptionShort] nvarchar(max) NULL,
    [WebPingHostDelay] int NULL DEFAULT 0,
    [WebPortNo] int NULL DEFAULT 0,
    [WebService] nvarchar(255) NULL,
    [WebSite] nvarchar(255) NULL,
    [WebsiteBackgroundColorB] nvarchar(255) NULL,
    [WebsiteBackgroundColorG] nvarchar(255) NULL,
    [WebsiteBackgroundColorR] nvarchar(255) NULL,
    [WebsiteGridHeaderColorB] nvarchar(max) NULL,
    [WebsiteGridHeaderColorG] nvarchar(max) NULL,
    [WebsiteGridHeaderColorR] nvarchar(max) NULL,
    [WebsiteGridHeaderFontColorB] nvarchar(max) NULL,
    [WebsiteGridHeaderFontColorG] nvarchar(max) NULL,
    [WebsiteGridHeaderFontColorR] nvarchar(max) NULL,
    [WebsitePanelColorB] nvarchar(255) NULL,
    [WebsitePanelColorG] nvarchar(255) NULL,
    [WebsitePanelColorR] nvarchar(255) NULL,
    [WebsitePanelFontColorB] nvarchar(255) NULL,
    [WebsitePanelFontColorG] nvarchar(255) NULL,
    [WebsitePanelFontColorR] nvarchar(255) NULL,
    [WebsiteVenueNameColorB] nvarchar(255) NULL,
    [WebsiteVenueNameColorG] nvarchar(255) NULL,
    [WebsiteVenueNameColorR] nvarchar(255) NULL,
    [WebVGUIDno] uniqueidentifier NULL,
    [WlistAsQuotes] bit NULL DEFAULT 0,
    [WordDepositTemplate] int NULL DEFAULT 0,
    [WordInvoiceTemplate] int NULL DEFAULT 0,
    [WordProformaTemplate] int NULL DEFAULT 0,
    [WordQuotationTemplate] int NULL DEFAULT 0,
    [WordTemplate] int NULL DEFAULT 0,
    [WordWaitlistTemplate] int NULL DEFAULT 0,
    [YearEnd] tinyint NULL DEFAULT 0,
    [ZapperCurrencyID] int NULL,
    [ZapperIP] nvarchar(255) NULL,
    [ZapperKey] uniqueidentifier NULL,
    [ZapperMerchantID] bigint NULL,
    [ZapperPort] int NULL DEFAULT 0,
    [ZapperSiteID] bigint NULL,
    [ZapperToken] uniqueidentifier NULL,
    [ZeroRatedTaxCode] int NULL DEFAULT 0,
    CONSTRAINT [PK_SdVenues] PRIMARY KEY ([VenueID])
);
GO
CREATE TABLE [dbo].[SdlMarketCategories] (
    [IsActive] bit NULL DEFAULT 0,
    [MarketCategoryID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlMarketCategories] PRIMARY KEY ([MarketCategoryID])
);
GO
CREATE TABLE [dbo].[SdlGoodsReceivedHeader] (
    [CurrencyNumber] int NULL DEFAULT 0,
    [DateCreated] datetime NULL,
    [DateTimeReceived] datetime NULL,
    [DeliveryCost] decimal(18,4) NULL DEFAULT 0,
    [DeliveryCostInclTax] bit NULL DEFAULT 0,
    [DeliveryCostTaxAmount] decimal(18,4) NULL DEFAULT 0,
    [DiscountAmount] decimal(18,4) NULL DEFAULT 0,
    [DiscountIncTax] bit NULL DEFAULT 0,
    [ESDDatePosted] datetime NULL,
    [ForeignRate] decimal(18,4) NULL DEFAULT 0,
    [GoodsReceivedHeaderID] int NOT NULL,
    [InvoiceAmount] decimal(18,4) NULL DEFAULT 0,
    [InvoiceInclTax] decimal(18,4) NULL DEFAULT 0,
    [InvoiceNumber] nvarchar(255) NULL,
    [InvoiceTaxPerc] decimal(18,4) NULL DEFAULT 0,
    [InvTaxTotal] decimal(18,4) NULL DEFAULT 0,
    [MonthEndID] int NULL,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_ExportID] int NULL,
    [ReceivingUserID] int NULL,
    [SalesReconID] int NULL,
    [StorageAreaID] int NULL,
    [SupplierContactCellNo] nvarchar(255) NULL,
    [SupplierContactID] int NULL,
    [SupplierContactTelNo] nvarchar(255) NULL,
    [SupplierID] int NULL,
    [VenueAccountNumber] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlGoodsReceivedHeader] PRIMARY KEY ([GoodsReceivedHeaderID])
);
GO
CREATE TABLE [dbo].[SdlGoodsOnHand] (
    [BalanceAvail] decimal(18,4) NULL DEFAULT 0,
    [DateTimeReceived] datetime NULL,
    [GoodsID] int NOT NULL,
    [NumUnitsReceived] decimal(18,4) NULL DEFAULT 0,
    [NumUnitsTransferred] decimal(18,4) NULL DEFAULT 0,
    [OrderNumber] nvarchar(255) NULL,
    [ProductID] int NULL,
    [ReceivingUserID] int NULL,
    [StockTransferID] int NULL,
    [StorageAreaID] int NULL,
    [TaxPerc] float NULL DEFAULT 0,
    [TransferDateTime] datetime NULL,
    [TransferUserID] int NULL,
    [UnitPrice] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdlGoodsOnHand] PRIMARY KEY ([GoodsID])
);
GO
CREATE TABLE [dbo].[SdlMonthEnds] (
    [CloseBalance] decimal(18,4) NULL DEFAULT 0,
    [DateCreated] datetime NULL,
    [DateExported] datetime NULL,
    [DepStillToAllocate] decimal(18,4) NULL DEFAULT 0,
    [GLCloseBalance] decimal(18,4) NULL DEFAULT 0,
    [GLDateCreated] nvarchar(255) NULL,
    [GLOpenBalance] decimal(18,4) NULL DEFAULT 0,
    [MonthEndDate] datetime NULL,
    [MonthEndID] int NOT NULL,
    [OpenBalance] decimal(18,4) NULL DEFAULT 0,
    [SalesReconID] int NULL,
    [TB_Closing] decimal(18,4) NULL DEFAULT 0,
    [TB_Deposit] decimal(18,4) NULL DEFAULT 0,
    [TB_GuestLedgerClosingBalance] decimal(18,4) NULL DEFAULT 0,
    [TB_GuestLedgerOpeningBalance] decimal(18,4) NULL DEFAULT 0,
    [TB_HotelClosingBalance] decimal(18,4) NULL DEFAULT 0,
    [TB_HotelOpeningBalance] decimal(18,4) NULL DEFAULT 0,
    [TB_NonRevenue] decimal(18,4) NULL DEFAULT 0,
    [TB_Opening] decimal(18,4) NULL DEFAULT 0,
    [TB_Revenue] decimal(18,4) NULL DEFAULT 0,
    [UserID] int NULL,
    CONSTRAINT [PK_SdlMonthEnds] PRIMARY KEY ([MonthEndID])
);
GO
CREATE TABLE [dbo].[SdlGoodsReceivedDetail] (
    [CategoryID] int NULL,
    [Discount] decimal(18,4) NULL DEFAULT 0,
    [ESDDatePosted] datetime NULL,
    [ExpireDate] datetime NULL,
    [GoodsID] int NOT NULL,
    [GoodsOnHand] nvarchar(255) NULL,
    [IncludingTaxUnitPrice] decimal(18,4) NULL DEFAULT 0,
    [MeasurementID] int NULL,
    [NumUnitsReceived] decimal(18,4) NULL DEFAULT 0,
    [NumUnitsReturned] decimal(18,4) NULL DEFAULT 0,
    [OrderNumber] nvarchar(255) NULL,
    [ProductID] int NULL,
    [SubCategoryID] int NULL,
    [TaxPerc] float NULL DEFAULT 0,
    [TotUnitsReceived] decimal(18,4) NULL DEFAULT 0,
    [UnitPrice] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdlGoodsReceivedDetail] PRIMARY KEY ([GoodsID])
);
GO
CREATE TABLE [dbo].[SdlReservationTypes] (
    [Code] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [IsComplimentary] bit NULL DEFAULT 0,
    [ReservationTypeID] int NOT NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdlReservationTypes] PRIMARY KEY ([ReservationTypeID])
);
GO
CREATE TABLE [dbo].[SdlRateNames] (
    [ConfOnlyRate] bit NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [HasChanged] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [IsChargeMonthlyRate] bit NULL DEFAULT 0,
    [IsInternet] bit NULL DEFAULT 0,
    [IsMonthRate] bit NULL DEFAULT 0,
    [IsPackage] bit NULL DEFAULT 0,
    [IsPackageInclusive] bit NULL DEFAULT 0,
    [LinkedRateID] int NULL,
    [LinkedWithRuleID] int NULL,
    [Name] nvarchar(255) NULL,
    [PackageDetails] nvarchar(max) NULL,
    [ProductIDs] nvarchar(max) NULL,
    [ProductTypeIDs] nvarchar(max) NULL,
    [RateNameID] int NOT NULL,
    [VenueID] int NULL,
    [WebGUIDno] uniqueidentifier NULL,
    CONSTRAINT [PK_SdlRateNames] PRIMARY KEY ([RateNameID])
);
GO
CREATE TABLE [dbo].[SdlPastelMappings] (
    [ACCOUNTID] int NULL,
    [CategoryID] int NULL,
    [CloseID] int NULL,
    [ExpenseTypeID] int NULL,
    [GLAccount] nvarchar(255) NULL,
    [InternalCode] nvarchar(255) NULL,
    [InternalGUID] uniqueidentifier NULL,
    [InvoiceID] int NULL,
    [IsDeposit] bit NULL DEFAULT 0,
    [Link_TransactionID] int NULL,
    [MappingID] int NOT NULL,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_InternalID] bigint NULL,
    [PaymentTypeID] int NULL,
    [PosRevenueID] int NULL,
    [Post_InvoiceID] int NULL,
    [ProductID] int NULL,
    [Purchase_ProductID] int NULL,
    [SubCategoryID] int NULL,
    [taxID] int NULL,
    [TransactionID] int NULL,
    CONSTRAINT [PK_SdlPastelMappings] PRIMARY KEY ([MappingID])
);
GO
CREATE TABLE [dbo].[SdlReservationReasons] (
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [ReservationReasonID] int NOT NULL,
    CONSTRAINT [PK_SdlReservationReasons] PRIMARY KEY ([ReservationReasonID])
);
GO
CREATE TABLE [dbo].[SdlReferals] (
    [Name] nvarchar(255) NULL,
    [ReferalID] int NOT NULL,
    CONSTRAINT [PK_SdlReferals] PRIMARY KEY ([ReferalID])
);
GO
CREATE TABLE [dbo].[SdlTitles] (
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [TitleID] int NOT NULL,
    CONSTRAINT [PK_SdlTitles] PRIMARY KEY ([TitleID])
);
GO
CREATE TABLE [dbo].[GarletorGLCodes] (
    [CategoryID] int NULL,
    [ExpenseTypeID] int NULL,
    [GLAccount] nvarchar(255) NULL,
    [GLAccountDescription] nvarchar(max) NULL,
    [GLAccountType] nvarchar(255) NULL,
    [GLAccountTypeID] int NULL,
    [LevyID] int NULL,
    [PaymentTypeID] int NULL,
    [PosRevenueID] int NULL,
    [ProductID] int NULL,
    [Purchase_CategoryID] int NULL,
    [Purchase_ProductID] int NULL,
    [Purchase_SubCategoryID] int NULL,
    [RefundBankCtrlID] int NULL,
    [SubCategoryID] int NULL
);
GO
CREATE TABLE [dbo].[SdPOSTerminals] (
    [ChequeReplacementID] int NULL,
    [ExcludeResSystem] bit NULL DEFAULT 0,
    [FooterInvoice] nvarchar(max) NULL,
    [FooterProForma] nvarchar(max) NULL,
    [IgnorePrintWarnings] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [PosTerminalID] int NOT NULL,
    [PosZapperSiteID] int NULL,
    [Printer] nvarchar(255) NULL,
    [PrintRaw] bit NULL DEFAULT 0,
    [ProductTypes] nvarchar(255) NULL,
    [RevGroup] int NULL DEFAULT 0,
    [SalesDepartments] nvarchar(255) NULL,
    [ShowGratuityInvoice] bit NULL DEFAULT 0,
    [ShowGratuityProForma] bit NULL DEFAULT 0,
    [ShowSignatureInvoice] bit NULL DEFAULT 0,
    [ShowSignatureProForma] bit NULL DEFAULT 0,
    [TableQuickClose] bit NULL DEFAULT 0,
    [TableTypeSelectionIDs] nvarchar(max) NULL,
    [TerminalID] int NULL,
    [TerminalName] nvarchar(255) NULL,
    [TerminalNo] nvarchar(255) NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdPOSTerminals] PRIMARY KEY ([PosTerminalID])
);
GO
CREATE TABLE [dbo].[SdlAccountingExports] (
    [AccountingExportID] int NOT NULL,
    [CloseBalance] decimal(18,4) NULL DEFAULT 0,
    [DateClosed] datetime NULL,
    [DateCreated] datetime NULL,
    [DateExported] datetime NULL,
    [DepStillToAllocate] decimal(18,4) NULL DEFAULT 0,
    [Expenses] decimal(18,4) NULL DEFAULT 0,
    [MonthEndID] int NULL,
    [OpenBalance] decimal(18,4) NULL DEFAULT 0,
    [Payments] decimal(18,4) NULL DEFAULT 0,
    [Sales] decimal(18,4) NULL DEFAULT 0,
    [SalesReconID] int NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SdlAccountingExports] PRIMARY KEY ([AccountingExportID])
);
GO
CREATE TABLE [dbo].[SdlStockTake] (
    [BalanceAvailable] decimal(18,4) NULL DEFAULT 0,
    [BalanceAvailCost] decimal(18,4) NULL DEFAULT 0,
    [CostPrice] decimal(18,4) NULL DEFAULT 0,
    [ESDDatePosted] datetime NULL,
    [IsTransCreated] bit NULL DEFAULT 0,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [Reason] nvarchar(max) NULL,
    [ScheduledDateTime] datetime NULL,
    [ScheduleID] int NULL,
    [StockTakeDateTime] datetime NULL,
    [StockTakeID] int NOT NULL,
    [StorageAreaID] int NULL,
    [SubCategoryID] int NULL,
    [UnitsRecorded] decimal(18,4) NULL DEFAULT 0,
    [UserID] int NULL,
    [VarianceCost] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdlStockTake] PRIMARY KEY ([StockTakeID])
);
GO
CREATE TABLE [dbo].[SxSalesCategoryProducts] (
    [Description] nvarchar(max) NULL,
    [LinkID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    [ProductID] int NULL,
    [SalesProductTypeID] int NULL,
    [SalesSubCategoryID] int NULL,
    CONSTRAINT [PK_SxSalesCategoryProducts] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[GarletorExpenseTypes] (
    [Description] nvarchar(max) NULL,
    [ExpenseTypeID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorExpenseTypes] PRIMARY KEY ([ExpenseTypeID])
);
GO
CREATE TABLE [dbo].[SxProductTypeTax] (
    [LinkID] int NOT NULL,
    [ProductTypeID] int NULL,
    [TaxID] int NULL,
    [IsMainCategory] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SxProductTypeTax] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[SdlExpenseTypes] (
    [Description] nvarchar(max) NULL,
    [DisplayForStockVariance] bit NULL DEFAULT 0,
    [ESDCategoryCode] nvarchar(255) NULL,
    [ESDClassCode] nvarchar(255) NULL,
    [ESDExciseCategoryCode] nvarchar(255) NULL,
    [ESDGoodsCode] nvarchar(255) NULL,
    [ESDInsurance] bit NULL DEFAULT 0,
    [ESDIPLCategoryCode] nvarchar(255) NULL,
    [ESDIsService] bit NULL DEFAULT 0,
    [ESDMeasureUnit] nvarchar(255) NULL,
    [ESDName] nvarchar(255) NULL,
    [ESDOrigin] nvarchar(255) NULL,
    [ESDPackageUnit] nvarchar(255) NULL,
    [ESDTLCategoryCode] nvarchar(255) NULL,
    [ESDVATCategoryCode] nvarchar(255) NULL,
    [ExpenseTypeID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    [IsCredit] bit NULL DEFAULT 0,
    [IsTaxable] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [RepByEffDate] datetime NULL,
    [ShowRefund] bit NULL DEFAULT 0,
    [TaxID] int NULL,
    CONSTRAINT [PK_SdlExpenseTypes] PRIMARY KEY ([ExpenseTypeID])
);
GO
CREATE TABLE [dbo].[SdCustomRates] (
    [Adult1] decimal(18,4) NULL DEFAULT 0,
    [Adult2] decimal(18,4) NULL DEFAULT 0,
    [Adult3] decimal(18,4) NULL DEFAULT 0,
    [Adult4] decimal(18,4) NULL DEFAULT 0,
    [Adult5] decimal(18,4) NULL DEFAULT 0,
    [Adult6] decimal(18,4) NULL DEFAULT 0,
    [Adult7] decimal(18,4) NULL DEFAULT 0,
    [Adult8] decimal(18,4) NULL DEFAULT 0,
    [Adult9p] decimal(18,4) NULL DEFAULT 0,
    [Adultpp] decimal(18,4) NULL DEFAULT 0,
    [Child1] smallint NULL DEFAULT 0,
    [Child1pp] decimal(18,4) NULL DEFAULT 0,
    [Child2] smallint NULL DEFAULT 0,
    [Child2pp] decimal(18,4) NULL DEFAULT 0,
    [Child3] smallint NULL DEFAULT 0,
    [Child3pp] decimal(18,4) NULL DEFAULT 0,
    [CustomRateID] int NOT NULL,
    [IsPackage] bit NULL DEFAULT 0,
    [PackageName] nvarchar(255) NULL,
    [Quantity] int NULL DEFAULT 0,
    [RateType] tinyint NULL DEFAULT 0,
    [Unit] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdCustomRates] PRIMARY KEY ([CustomRateID])
);
GO
CREATE TABLE [dbo].[SdlTaxes] (
    [Description] nvarchar(max) NULL,
    [ESDTaxCategoryCode] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [Percentage] float NULL DEFAULT 0,
    [RefNumber] nvarchar(255) NULL,
    [RuleActive] bit NULL DEFAULT 0,
    [RuleDays] int NULL DEFAULT 0,
    [RuleInclPackages] bit NULL DEFAULT 0,
    [RulePercentage] float NULL DEFAULT 0,
    [RuleRefNumber] int NULL DEFAULT 0,
    [TaxID] int NOT NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdlTaxes] PRIMARY KEY ([TaxID])
);
GO
CREATE TABLE [dbo].[SxCategoryStorageArea] (
    [CategoryID] int NULL,
    [CombinedPrint] bit NULL DEFAULT 0,
    [LinkID] int NOT NULL,
    [Printer] nvarchar(255) NULL,
    [Printer2] nvarchar(255) NULL,
    [RevenueCentreID] int NULL,
    [StorageAreaID] int NULL,
    [SubCategoryID] int NULL,
    [TerminalID] int NULL,
    [UseRecipeStorageArea] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SxCategoryStorageArea] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[GarletorLevies] (
    [Description] nvarchar(max) NULL,
    [LevyID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorLevies] PRIMARY KEY ([LevyID])
);
GO
CREATE TABLE [dbo].[SdlLevies] (
    [AccomOnly] bit NULL DEFAULT 0,
    [Amount] decimal(18,4) NULL DEFAULT 0,
    [AmountType] tinyint NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [ESDCategoryCode] nvarchar(255) NULL,
    [ESDGoodsCode] nvarchar(255) NULL,
    [ESDMeasureUnit] nvarchar(255) NULL,
    [ESDName] nvarchar(255) NULL,
    [ESDTaxCategoryCode] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [LevyID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdlLevies] PRIMARY KEY ([LevyID])
);
GO
CREATE TABLE [dbo].[SdlPOSRevenueCentres] (
    [Accomodation] bit NULL DEFAULT 0,
    [Conference] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [POS] bit NULL DEFAULT 0,
    [PosRevenueID] int NOT NULL,
    CONSTRAINT [PK_SdlPOSRevenueCentres] PRIMARY KEY ([PosRevenueID])
);
GO
CREATE TABLE [dbo].[SdlReservationText3s] (
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [ReservationText3ID] int NOT NULL,
    CONSTRAINT [PK_SdlReservationText3s] PRIMARY KEY ([ReservationText3ID])
);
GO
CREATE TABLE [dbo].[SdlStockSchedule] (
    [DateStockUpdated] datetime NULL,
    [IsActive] bit NULL DEFAULT 0,
    [IsCompleted] bit NULL DEFAULT 0,
    [ScheduledDateTime] datetime NULL,
    [ScheduleID] int NOT NULL,
    [StockListCreatedDateTime] datetime NULL,
    [StockListUserID] int NULL,
    [StockTakenDateTime] datetime NULL,
    [StockTakenUserID] int NULL,
    [StorageAreaID] int NULL,
    CONSTRAINT [PK_SdlStockSchedule] PRIMARY KEY ([ScheduleID])
);
GO
CREATE TABLE [dbo].[SdQuotes] (
    [AccomArrivalDateTime] datetime NULL,
    [AccomDepartureDateTime] datetime NULL,
    [AccomIs24Hours] bit NULL DEFAULT 0,
    [AccomRemarks] nvarchar(max) NULL,
    [AgentAccountID] int NULL,
    [BookedByContactID] int NULL,
    [ConfArrivalDateTime] datetime NULL,
    [ConfCustomRateID] int NULL,
    [ConfDepartureDateTime] datetime NULL,
    [ConfRateNameID] int NULL,
    [ConfTypeID] int NULL,
    [ContactID] int NULL,
    [ConvertedByID] int NULL,
    [ConvertedDate] datetime NULL,
    [CurrencyDateTime] datetime NULL,
    [CurrencyNumber] int NULL DEFAULT 0,
    [CurrencyRate] decimal(18,4) NULL DEFAULT 0,
    [CustomRateID] int NULL,
    [DateArrival] datetime NULL,
    [DateCreated] datetime NULL,
    [DateDeparture] datetime NULL,
    [ExcludeForeignPricePDF] bit NULL DEFAULT 0,
    [ExcludeLocalPricePDF] bit NULL DEFAULT 0,
    [FolioNumber] int NULL DEFAULT 0,
    [GroupName] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [IsConverted] bit NULL DEFAULT 0,
    [IsWaitlist] bit NULL DEFAULT 0,
    [OtherAccID] int NULL,
    [PayByContactID] int NULL,
    [QuoteID] int NOT NULL,
    [RateNameID] int NULL,
    [ReferralID] int NULL,
    [Remarks] nvarchar(max) NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SdQuotes] PRIMARY KEY ([QuoteID])
);
GO
CREATE TABLE [dbo].[SdNotes] (
    [AccountID] int NULL,
    [BDCReviewID] nvarchar(255) NULL,
    [ContactID] int NULL,
    [CreatedByOnlinePortalAgentID] int NULL,
    [Description] nvarchar(max) NULL,
    [DueDate] datetime NULL,
    [EmployeeGroupID] int NULL,
    [FirstEmployeeCompletes] bit NULL DEFAULT 0,
    [MasterNoteID] int NULL,
    [NoteID] int NOT NULL,
    [OnlinePortalNoteID] int NULL,
    [QuoteID] int NULL,
    [Reminded] bit NULL DEFAULT 0,
    [ReservationID] int NULL,
    [UserCreatedID] int NULL,
    [UserID] int NULL,
    [WebResNumber] nvarchar(255) NULL,
    CONSTRAINT [PK_SdNotes] PRIMARY KEY ([NoteID])
);
GO
CREATE TABLE [dbo].[PaymentDevices] (
    [DeviceStatus] nvarchar(255) NULL,
    [DojoTerminalID] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [ModelID] int NULL,
    [Name] nvarchar(255) NULL,
    [PaymentDeviceID] int NOT NULL,
    [PFDeviceID] nvarchar(255) NULL,
    [PortNumber] int NULL DEFAULT 0,
    [Provider] int NULL DEFAULT 0,
    [TJPosID] nvarchar(255) NULL,
    [WCStationID] nvarchar(255) NULL,
    CONSTRAINT [PK_PaymentDevices] PRIMARY KEY ([PaymentDeviceID])
);
GO
CREATE TABLE [dbo].[GarletorMonthEnds] (
    [AccountingExportID] int NULL,
    [DateExported] datetime NULL,
    [MonthEndDate] datetime NULL,
    [MonthEndID] int NOT NULL,
    [SalesReconID] int NULL,
    CONSTRAINT [PK_GarletorMonthEnds] PRIMARY KEY ([MonthEndID])
);
GO
CREATE TABLE [dbo].[SXCashUps] (
    [CashUpNumber] int NULL DEFAULT 0,
    [ClosedToAccAmount] decimal(18,4) NULL DEFAULT 0,
    [ClosedToResAmount] decimal(18,4) NULL DEFAULT 0,
    [FloatReceived] decimal(18,4) NULL DEFAULT 0,
    [LinkID] int NOT NULL,
    [Total] decimal(18,4) NULL DEFAULT 0,
    [UserCashOnHand] decimal(18,4) NULL DEFAULT 0,
    [UserFloatAmount] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SXCashUps] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[SdlGoodsReturnedDetail] (
    [CreditNoteID] int NULL,
    [DateReturned] datetime NULL,
    [GoodsID] int NULL,
    [GoodsOnHand] nvarchar(255) NULL,
    [MeasurementID] int NULL,
    [MonthEndID] int NULL,
    [NumUnitsReturned] decimal(18,4) NULL DEFAULT 0,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_ExportID] int NULL,
    [ProductID] int NULL,
    [ReturnID] int NOT NULL,
    [ReturnReason] nvarchar(max) NULL,
    [SalesReconID] int NULL,
    [StorageAreaID] int NULL,
    [TaxPerc] float NULL DEFAULT 0,
    [TotUnitsReturned] nvarchar(255) NULL,
    [UnitPrice] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdlGoodsReturnedDetail] PRIMARY KEY ([ReturnID])
);
GO
CREATE TABLE [dbo].[GarletorSalesProductTypes] (
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [OnlineOrderingDisplayIndex] int NULL DEFAULT 0,
    [SalesProductTypeID] int NOT NULL,
    CONSTRAINT [PK_GarletorSalesProductTypes] PRIMARY KEY ([SalesProductTypeID])
);
GO
CREATE TABLE [dbo].[SxUserAppSecurity] (
    [AppSecuretyID] int NULL,
    [LinkID] int NOT NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SxUserAppSecurity] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[SdlRecipeProductsQty] (
    [AppliedDate] datetime NULL,
    [CostPrice] decimal(18,4) NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [LinkID] int NOT NULL,
    [ProductID] int NULL,
    [Quantity] decimal(18,4) NULL DEFAULT 0,
    [RecipeID] int NULL,
    CONSTRAINT [PK_SdlRecipeProductsQty] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[SdlSalesSubCategories] (
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [OnlineOrderingDisplayIndex] int NULL DEFAULT 0,
    [SalesProductTypeID] int NULL,
    [SalesSubCategoryID] int NOT NULL,
    CONSTRAINT [PK_SdlSalesSubCategories] PRIMARY KEY ([SalesSubCategoryID])
);
GO
CREATE TABLE [dbo].[SdlStorageAreas] (
    [AreaID] int NOT NULL,
    [IsActive] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlStorageAreas] PRIMARY KEY ([AreaID])
);
GO
CREATE TABLE [dbo].[GarletorMarketCategories] (
    [MarketCategoryID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorMarketCategories] PRIMARY KEY ([MarketCategoryID])
);
GO
CREATE TABLE [dbo].[GarletorReferals] (
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [ReferalID] int NOT NULL,
    CONSTRAINT [PK_GarletorReferals] PRIMARY KEY ([ReferalID])
);
GO
CREATE TABLE [dbo].[GarletorReservationReasons] (
    [Description] nvarchar(max) NULL,
    [ReservationReasonID] int NOT NULL,
    CONSTRAINT [PK_GarletorReservationReasons] PRIMARY KEY ([ReservationReasonID])
);
GO
CREATE TABLE [dbo].[GarletorReservationText3s] (
    [Name] nvarchar(255) NULL,
    [ReservationText3ID] int NOT NULL,
    CONSTRAINT [PK_GarletorReservationText3s] PRIMARY KEY ([ReservationText3ID])
);
GO
CREATE TABLE [dbo].[SdlAgentRates] (
    [AccountID] int NULL,
    [AgentRateID] int NOT NULL,
    [CommDeducted] bit NULL DEFAULT 0,
    [Commission] decimal(18,4) NULL DEFAULT 0,
    [IsDefaultRate] bit NULL DEFAULT 0,
    [RateNameID] int NULL,
    CONSTRAINT [PK_SdlAgentRates] PRIMARY KEY ([AgentRateID])
);
GO
CREATE TABLE [dbo].[SdlContactText1s] (
    [ContactText1ID] int NOT NULL,
    [ContactText2ID] int NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlContactText1s] PRIMARY KEY ([ContactText1ID])
);
GO
CREATE TABLE [dbo].[SdlProfileClasses] (
    [MultipleSelect] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [ProfileClassID] int NOT NULL,
    CONSTRAINT [PK_SdlProfileClasses] PRIMARY KEY ([ProfileClassID])
);
GO
CREATE TABLE [dbo].[SdlProfileInstances] (
    [Name] nvarchar(255) NULL,
    [ProfileClassID] int NULL,
    [ProfileInstanceID] int NOT NULL,
    CONSTRAINT [PK_SdlProfileInstances] PRIMARY KEY ([ProfileInstanceID])
);
GO
CREATE TABLE [dbo].[SdQuoteProducts] (
    [Adults] smallint NULL DEFAULT 0,
    [ArrivalDate] datetime NULL,
    [Child1] smallint NULL DEFAULT 0,
    [Child2] smallint NULL DEFAULT 0,
    [Child3] smallint NULL DEFAULT 0,
    [CustomRateNameID] int NULL,
    [DepartureDate] datetime NULL,
    [ProductID] int NULL,
    [QuoteID] int NULL,
    [QuoteProductID] int NOT NULL,
    [RateNameID] int NULL,
    [TaxID] int NULL,
    CONSTRAINT [PK_SdQuoteProducts] PRIMARY KEY ([QuoteProductID])
);
GO
CREATE TABLE [dbo].[SxRateNameLevy] (
    [LevyID] int NULL,
    [LevyRateType] int NULL DEFAULT 0,
    [LinkID] int NOT NULL,
    [RateNameID] int NULL,
    CONSTRAINT [PK_SxRateNameLevy] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[GarletorTitles] (
    [Name] nvarchar(255) NULL,
    [TitleID] int NOT NULL,
    CONSTRAINT [PK_GarletorTitles] PRIMARY KEY ([TitleID])
);
GO
CREATE TABLE [dbo].[SdAllocations] (
    [AccountID] int NULL,
    [AllocationDays] int NULL DEFAULT 0,
    [AllocationID] int NOT NULL,
    [FromDate] datetime NULL,
    [Locked] bit NULL DEFAULT 0,
    [ProductID] int NULL,
    [ToDate] datetime NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdAllocations] PRIMARY KEY ([AllocationID])
);
GO
CREATE TABLE [dbo].[SdlContactText2s] (
    [ContactText1ID] int NULL,
    [ContactText2ID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlContactText2s] PRIMARY KEY ([ContactText2ID])
);
GO
CREATE TABLE [dbo].[SdlInterfaces] (
    [AccommodationID] nvarchar(255) NULL,
    [AccommodationToken] nvarchar(max) NULL,
    [ActiveCampaignAccName] nvarchar(255) NULL,
    [ActiveCampaignActive] bit NULL DEFAULT 0,
    [ActiveCampaignAPIKey] nvarchar(max) NULL,
    [ActivityProvider] int NULL DEFAULT 0,
    [ActivityResellerID] nvarchar(255) NULL,
    [AllowDuplicateKeyCards] bit NULL DEFAULT 0,
    [AllowSMSWebService] bit NULL DEFAULT 0,
    [AllowWhatsAppWebService] bit NULL DEFAULT 0,
    [AuthToken] nvarchar(max) NULL,
    [AutoMoveTempBookings] bit NULL DEFAULT 0,
    [BDCReviewUserID] int NULL,
    [CardDeviceProvider] int NULL DEFAULT 0,
    [CRMAccessID] nvarchar(255) NULL,
    [CRMAccessKey] nvarchar(max) NULL,
    [CRMProvider] int NULL DEFAULT 0,
    [CRMRegion] int NULL DEFAULT 0,
    [CRMStreamName] nvarchar(255) NULL,
    [CRSAddress] nvarchar(max) NULL,
    [CRSSync] bit NULL DEFAULT 0,
    [CRSTimerSpeed] int NULL DEFAULT 0,
    [DayEndResetBalBusy] bit NULL DEFAULT 0,
    [DojoAPIKey] nvarchar(max) NULL,
    [DojoResellerID] nvarchar(255) NULL,
    [eGuestSurvActive] bit NULL DEFAULT 0,
    [eGuestSurvPDW] nvarchar(255) NULL,
    [eGuestSurvUID] int NULL,
    [ESDActive] bit NULL DEFAULT 0,
    [ESDCurrency] nvarchar(255) NULL,
    [ESDDeviceID] int NULL,
    [ESDGlobalConfigVersion] int NULL DEFAULT 0,
    [ESDHostName] nvarchar(255) NULL,
    [ESDInitialised] bit NULL DEFAULT 0,
    [ESDInitializationText] nvarchar(max) NULL,
    [ESDLicence] nvarchar(255) NULL,
    [ESDPassword] nvarchar(255) NULL,
    [ESDPort] int NULL DEFAULT 0,
    [ESDPortName] nvarchar(255) NULL,
    [ESDPosSerialNumber] nvarchar(255) NULL,
    [ESDPosVendor] nvarchar(255) NULL,
    [ESDRegID] nvarchar(255) NULL,
    [ESDStartDate] datetime NULL,
    [ESDSyncType] int NULL DEFAULT 0,
    [ESDTaxPayerConfigVersion] int NULL DEFAULT 0,
    [ESDTerminalConfigVersion] int NULL DEFAULT 0,
    [ESDTerminalID] nvarchar(255) NULL,
    [EstID] int NULL,
    [EverlyticActive] bit NULL DEFAULT 0,
    [EverlyticAPIKey] nvarchar(max) NULL,
    [EverlyticUserName] nvarchar(255) NULL,
    [GOSEmailDocument] bit NULL DEFAULT 0,
    [GOSHTMLDocID] int NULL,
    [GOSHTMLText] nvarchar(max) NULL,
    [GOSMsgCellNo] nvarchar(255) NULL,
    [GOSWhatsAppCellNo] nvarchar(255) NULL,
    [GRVImportProvider] int NULL DEFAULT 0,
    [GuestRevuActive] bit NULL DEFAULT 0,
    [GuestRevuManual] bit NULL DEFAULT 0,
    [KeyCardApplicationName] nvarchar(255) NULL,
    [KeyCardDeviceID] nvarchar(255) NULL,
    [KeyCardHostName] nvarchar(255) NULL,
    [KeyCardLicenseCode] nvarchar(255) NULL,
    [KeyCardPortNumber] int NULL DEFAULT 0,
    [KeyCardProvider] int NULL DEFAULT 0,
    [KeyCardTrackOnly] bit NULL DEFAULT 0,
    [KeyCardUserGroup] nvarchar(255) NULL,
    [KeyCardUserType] nvarchar(255) NULL,
    [MajesticActive] bit NULL DEFAULT 0,
    [PFBrandID] nvarchar(255) NULL,
    [PFStoreID] nvarchar(255) NULL,
    [PreventNonZeroCutCard] bit NULL DEFAULT 0,
    [RevinateActive] bit NULL DEFAULT 0,
    [RevinatePassword] nvarchar(255) NULL,
    [RevinateUsername] nvarchar(255) NULL,
    [SurveyEmailAddress] nvarchar(max) NULL,
    [TAC] nvarchar(255) NULL,
    [ThirdPartyServer] nvarchar(255) NULL,
    [TIN] nvarchar(255) NULL,
    [TJIPDNS] nvarchar(255) NULL,
    [TJPort] nvarchar(255) NULL,
    [TJStoreID] nvarchar(255) NULL,
    [TorqueActive] bit NULL DEFAULT 0,
    [VenueID] int NOT NULL,
    [WCHITKey] nvarchar(max) NULL,
    [WCHITUsername] nvarchar(255) NULL,
    [WhatsAppCustomText] nvarchar(max) NULL,
    [WhatsAppLogo] nvarchar(max) NULL,
    [WhatsAppTemplate] nvarchar(max) NULL,
    CONSTRAINT [PK_SdlInterfaces] PRIMARY KEY ([VenueID])
);
GO
CREATE TABLE [dbo].[SdPosDeliveries] (
    [ContactID] int NULL,
    [DateCreated] datetime NULL,
    [DeliveryID] int NOT NULL,
    [PosTabID] int NULL,
    [SpecialRequirements] nvarchar(255) NULL,
    CONSTRAINT [PK_SdPosDeliveries] PRIMARY KEY ([DeliveryID])
);
GO
CREATE TABLE [dbo].[SxModifierRules] (
    [IsActive] bit NULL DEFAULT 0,
    [LinkID] int NULL,
    [ModifierRuleID] int NOT NULL,
    [ProductID] int NULL,
    [ReplaceValueX] nvarchar(255) NULL,
    [ReplaceValueY] nvarchar(255) NULL,
    [ValueFrom] nvarchar(255) NULL,
    [ValueTo] nvarchar(255) NULL,
    [WeekDays] nvarchar(255) NULL,
    CONSTRAINT [PK_SxModifierRules] PRIMARY KEY ([ModifierRuleID])
);
GO
CREATE TABLE [dbo].[GarletorAccountingExports] (
    [AccountingExportID] int NOT NULL,
    [DateClosed] datetime NULL,
    [DateExported] datetime NULL,
    CONSTRAINT [PK_GarletorAccountingExports] PRIMARY KEY ([AccountingExportID])
);
GO
CREATE TABLE [dbo].[GarletorGoodsReceivedHeader] (
    [CurrencyNumber] int NULL DEFAULT 0,
    [DateCreated] datetime NULL,
    [DateTimeReceived] datetime NULL,
    [DeliveryCost] decimal(18,4) NULL DEFAULT 0,
    [DeliveryCostInclTax] bit NULL DEFAULT 0,
    [DiscountAmount] decimal(18,4) NULL DEFAULT 0,
    [DiscountIncTax] bit NULL DEFAULT 0,
    [ForeignRate] decimal(18,4) NULL DEFAULT 0,
    [InvoiceAmount] decimal(18,4) NULL DEFAULT 0,
    [InvoiceNumber] nvarchar(255) NULL,
    [InvoiceTaxPerc] decimal(18,4) NULL DEFAULT 0,
    [InvTaxTotal] decimal(18,4) NULL DEFAULT 0,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_ExportID] int NULL,
    [ReceivingUserID] int NULL,
    [StorageAreaID] int NULL,
    [SupplierContactCellNo] nvarchar(255) NULL,
    [SupplierContactID] int NULL,
    [SupplierContactTelNo] nvarchar(255) NULL,
    [SupplierID] int NULL,
    [VenueAccountNumber] nvarchar(255) NULL
);
GO
CREATE TABLE [dbo].[GarletorProductStatuses] (
    [Code] nvarchar(255) NULL,
    [ColBackB] tinyint NULL DEFAULT 0,
    [ColBackG] tinyint NULL DEFAULT 0,
    [ColBackR] tinyint NULL DEFAULT 0,
    [ColForeB] tinyint NULL DEFAULT 0,
    [ColForeG] tinyint NULL DEFAULT 0,
    [ColForeR] tinyint NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [OnCheckIn] bit NULL DEFAULT 0,
    [OnCheckOut] bit NULL DEFAULT 0,
    [ProductStatusID] int NOT NULL,
    [ResetDaily] bit NULL DEFAULT 0,
    CONSTRAINT [PK_GarletorProductStatuses] PRIMARY KEY ([ProductStatusID])
);
GO
CREATE TABLE [dbo].[OnlineOrderingSetup] (
    [BackGroundImageID] int NULL,
    [CardOnDelivery] bit NULL DEFAULT 0,
    [CashOnDelivery] bit NULL DEFAULT 0,
    [CollectionOrderMessage] nvarchar(max) NULL,
    [CustomerDetailsOption] bit NULL DEFAULT 0,
    [DeliveryFee] decimal(18,4) NULL DEFAULT 0,
    [DeliveryOrderMessage] nvarchar(max) NULL,
    [DisplayName] nvarchar(255) NULL,
    [DisplayTip] bit NULL DEFAULT 0,
    [EmailNotificationAddress] nvarchar(max) NULL,
    [GroupID] int NULL,
    [ImageID] int NULL,
    [MainScreenOption] bit NULL DEFAULT 0,
    [OnlineOrderingActive] bit NULL DEFAULT 0,
    [OnlineOrderingSetupID] int IDENTITY(1,1) NOT NULL,
    [OnlinePayment] bit NULL DEFAULT 0,
    [Other] bit NULL DEFAULT 0,
    [PaymentOnCollection] bit NULL DEFAULT 0,
    [RateNameID] int NULL,
    [ResponsibleEmpID] int NULL,
    [SMSNotificationDetailed] bit NULL DEFAULT 0,
    [SMSNotificationNumber] nvarchar(255) NULL,
    [SupportsCollection] bit NULL DEFAULT 0,
    [SupportsDelivery] bit NULL DEFAULT 0,
    [TerminalID] int NULL,
    [VenueClosedMessage] nvarchar(max) NULL,
    CONSTRAINT [PK_OnlineOrderingSetup] PRIMARY KEY ([OnlineOrderingSetupID])
);
GO
CREATE TABLE [dbo].[SdlIssuedStock] (
    [CostPrice] decimal(18,4) NULL DEFAULT 0,
    [DateIssued] datetime NULL,
    [IssueID] int NOT NULL,
    [Measurement] nvarchar(255) NULL,
    [ProductID] int NULL,
    [ProductName] nvarchar(255) NULL,
    [Quantity] decimal(18,4) NULL DEFAULT 0,
    [Reason] nvarchar(max) NULL,
    [ReceivingUserID] int NULL,
    [RecipeID] int NULL,
    [StorageAreaID] int NULL,
    [UserIDIssued] int NULL DEFAULT 0,
    CONSTRAINT [PK_SdlIssuedStock] PRIMARY KEY ([IssueID])
);
GO
CREATE TABLE [dbo].[SdlSalesProductTypes] (
    [BlockPOS] bit NULL DEFAULT 0,
    [DateCreated] datetime NULL,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [IsMiniBar] bit NULL DEFAULT 0,
    [IsReturnedCategory] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [OnlineOrderingDisplayIndex] int NULL DEFAULT 0,
    [PlateControl] bit NULL DEFAULT 0,
    [SalesProductTypeID] int NOT NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdlSalesProductTypes] PRIMARY KEY ([SalesProductTypeID])
);
GO
CREATE TABLE [dbo].[SdQuoteTransactions] (
    [AccountID] int NULL,
    [Amount] decimal(18,4) NULL DEFAULT 0,
    [Comments] nvarchar(max) NULL,
    [DateCreated] datetime NULL,
    [DateEffective] datetime NULL,
    [LevyID] int NULL,
    [LevySource_TransactionID] int NULL,
    [ProductID] int NULL,
    [QuoteID] int NULL,
    [QuoteTransactionID] int NOT NULL,
    [RateNameID] int NULL,
    [Reversed_SalesReconID] int NULL,
    [UserID] int NULL,
    [Activitar_BasketToken] nvarchar(max) NULL,
    [Activitar_BookingToken] nvarchar(max) NULL,
    [Activitar_IntegratorReference] nvarchar(255) NULL,
    [Adults] smallint NULL DEFAULT 0,
    [AmountInclLevies] decimal(18,4) NULL DEFAULT 0,
    [BPayRefund_TransactionID] int NULL,
    [BankDate] datetime NULL,
    [Barcode] nvarchar(255) NULL,
    [CRSChargeNo] int NULL DEFAULT 0,
    [CRSPaymentNo] int NULL DEFAULT 0,
    [CRS_DateCreated] datetime NULL,
    [CRS_TransactionID] int NULL,
    [Cancel_TransactionID] int NULL,
    [Cancellation_TransactionID] int NULL,
    [CashChangeAmount] decimal(18,4) NULL DEFAULT 0,
    [CategoryID] int NULL,
    [ChangeReason] nvarchar(max) NULL,
    [Change_TransactionID] int NULL,
    [Change_UserID] int NULL,
    [ChargedByUserID] int NULL,
    [Child1] smallint NULL DEFAULT 0,
    [Child2] smallint NULL DEFAULT 0,
    [Child3] smallint NULL DEFAULT 0,
    [Comm_TransactionID] int NULL,
    [CommissionPaid] bit NULL DEFAULT 0,
    [Conf_ReservationID] int NULL,
    [ConsumedIndicator] bit NULL DEFAULT 0,
    [ContactID] int NULL,
    [CostPrice] decimal(18,4) NULL DEFAULT 0,
    [CreditCardReference] nvarchar(255) NULL,
    [CreditNoteID] int NULL,
    [CreditNote_InvoiceID] int NULL,
    [CreditNote_Reason] nvarchar(max) NULL,
    [DateCashedUp] datetime NULL,
    [DateChanged] datetime NULL,
    [Debtors_DayEnd] int NULL DEFAULT 0,
    [ESDVerificationCode] nvarchar(255) NULL,
    [ExpenseTypeID] int NULL,
    [ExportDate] datetime NULL,
    [ForexAmount] decimal(18,4) NULL DEFAULT 0,
    [ForexCurrencyID] int NULL,
    [ForexExchangeRate] decimal(18,4) NULL DEFAULT 0,
    [ForexSymbol] nvarchar(255) NULL,
    [HasBeenPlated] bit NULL DEFAULT 0,
    [IgnoreRateRule] bit NULL DEFAULT 0,
    [InHouse_DayEnd] int NULL DEFAULT 0,
    [InvRecp] nvarchar(255) NULL,
    [IsCashSale] bit NULL DEFAULT 0,
    [IsIncome] bit NULL DEFAULT 0,
    [IsLongStay] bit NULL DEFAULT 0,
    [IsOpenBalance] bit NULL DEFAULT 0,
    [IsPOSDouble] bit NULL DEFAULT 0,
    [IsPOSPrinted] bit NULL DEFAULT 0,
    [IsPrePaid] bit NULL DEFAULT 0,
    [IsStockProcessed] bit NULL DEFAULT 0,
    [IsTransferred] bit NULL DEFAULT 0,
    [LightSpeedPaymentID] nvarchar(255) NULL,
    [LightSpeedSaleLineID] nvarchar(255) NULL,
    [MainCategoryID] int NULL,
    [MainSubCategoryID] int NULL,
    [MainTerminalRevenueCentreID] int NULL,
    [MealCategoryTimeID] int NULL,
    [ModifierExpenseTranID] int NULL,
    [ModifierRuleID] int NULL,
    [Modifier_TransactionID] int NULL,
    [Original_AccountID] int NULL,
    [Originator_UserID] int NULL,
    [POSComment] nvarchar(max) NULL,
    [POSRateRuleLinkID] int NULL,
    [POSRateRuleTransactionID] int NULL,
    [POSReceipt] nvarchar(255) NULL,
    [POSRevenueID] int NULL,
    [POSTerminalIDs] nvarchar(max) NULL,
    [PackageGroupID] int NULL,
    [Package_RateNameID] int NULL,
    [Pastel_ExportID] int NULL,
    [PaymentTypeID] int NULL,
    [PayoutReason] nvarchar(max) NULL,
    [PosRateRuleApplied] bit NULL DEFAULT 0,
    [PosRuleCategoryID] int NULL,
    [PosSyncedDate] datetime NULL,
    [PosTabID] int NULL,
    [ProcessMessage] nvarchar(max) NULL,
    [ProductTypeType] tinyint NULL DEFAULT 0,
    [PromotionalValue] decimal(18,4) NULL DEFAULT 0,
    [Quantity] smallint NULL DEFAULT 0,
    [RateType] tinyint NULL DEFAULT 0,
    [RecipeCredit_TransactionID] int NULL,
    [RecipeExclusions] nvarchar(255) NULL,
    [Refund_Comment] nvarchar(max) NULL,
    [Refund_Date] datetime NULL,
    [Refund_TransactionID] int NULL,
    [Refund_UserID] int NULL,
    [RetainedCreditSource_TransactionID] int NULL,
    [ReturnedDate] datetime NULL,
    [ReturnedReason] nvarchar(max) NULL,
    [ReturnedType] tinyint NULL DEFAULT 0,
    [RevenueCentreID] int NULL,
    [Room_ProductID] int NULL,
    [SalesDepartmentID] int NULL,
    [StandalonePosTabID] int NULL,
    [StockExcluded] bit NULL DEFAULT 0,
    [StockUpdated] bit NULL DEFAULT 0,
    [StorageAreaID] int NULL,
    [SubCategoryID] int NULL,
    [Tax1] decimal(18,4) NULL DEFAULT 0,
    [Tax1Perc] float NULL DEFAULT 0,
    [Tax1_TaxID] int NULL,
    [TaxLabel] nvarchar(255) NULL,
    [TerminalID] nvarchar(255) NULL,
    [TipPaid] bit NULL DEFAULT 0,
    [TipPaid_TransactionID] int NULL,
    [Tip_AccountID] int NULL,
    [Tip_TransactionID] int NULL,
    [Tip_UserID] int NULL,
    [Tomsa_TransactionID] int NULL,
    [TransferedFrom_ReservationID] int NULL,
    [UnitPrice] decimal(18,4) NULL DEFAULT 0,
    [VenueID] int NULL,
    [WriteOff_InvoiceID] int NULL,
    [ZapperID] nvarchar(255) NULL,
    CONSTRAINT [PK_SdQuoteTransactions] PRIMARY KEY ([QuoteTransactionID])
);
GO
CREATE TABLE [dbo].[SxReservationBillAccounts] (
    [AccountID] int NULL,
    [ContactID] int NULL,
    [LinkID] int NOT NULL,
    [ReservationID] int NULL,
    CONSTRAINT [PK_SxReservationBillAccounts] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[GarletorPurchaseOrderHeader] (
    [OrderNumber] nvarchar(255) NULL,
    [InternalOrderNumber] nvarchar(255) NULL,
    [CaptureDateTime] datetime NULL,
    [DeliveryDateTime] datetime NULL,
    [TaxPercent] decimal(18,4) NULL DEFAULT 0,
    [DiscountAmount] decimal(18,4) NULL DEFAULT 0,
    [DiscountInclTax] bit NULL DEFAULT 0,
    [DeliveryCost] decimal(18,4) NULL DEFAULT 0,
    [DeliveryCostInclTax] bit NULL DEFAULT 0,
    [VenueAccountName] nvarchar(255) NULL,
    [SupplierID] int NULL,
    [SupplierContactID] int NULL,
    [SupplierContacTelNo] nvarchar(255) NULL,
    [SupplierContacCellNo] nvarchar(255) NULL,
    [UserID] int NULL,
    [CompletedIndicator] int NULL DEFAULT 0,
    [TotalAmount] decimal(18,4) NULL DEFAULT 0,
    [TotalTax] decimal(18,4) NULL DEFAULT 0,
    [StorageAreaID] int NULL,
    [PurchaseOrderID] int NOT NULL,
    [TotalOrderAmount] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_GarletorPurchaseOrderHeader] PRIMARY KEY ([PurchaseOrderID])
);
GO
CREATE TABLE [dbo].[OnlineOrderingProducts] (
    [HasModifier] bit NULL DEFAULT 0,
    [ImageID] int NULL,
    [IsActive] bit NULL DEFAULT 0,
    [OnlineOrderingProductID] int IDENTITY(1,1) NOT NULL,
    [Price] decimal(18,4) NULL DEFAULT 0,
    [ProductDescription] nvarchar(max) NULL,
    [ProductID] int NULL,
    [ProductName] nvarchar(255) NULL,
    [SalesProductTypeID] int NULL,
    [SalesSubCategoryID] int NULL,
    [SelectOnlyOneModifier] bit NULL DEFAULT 0,
    CONSTRAINT [PK_OnlineOrderingProducts] PRIMARY KEY ([OnlineOrderingProductID])
);
GO
CREATE TABLE [dbo].[SdActivities] (
    [ActionDate] datetime NULL,
    [ActivityID] int NOT NULL,
    [AgentID] int NULL,
    [Category] int NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [PosSyncedDate] datetime NULL,
    [Tag] int NULL DEFAULT 0,
    [UserID] int NULL,
    CONSTRAINT [PK_SdActivities] PRIMARY KEY ([ActivityID])
);
GO
CREATE TABLE [dbo].[SdFileAttachments] (
    [AccountID] int NULL,
    [AttachmentID] int NOT NULL,
    [ContactID] int NULL,
    [Data] nvarchar(max) NULL,
    [DataLength] int NULL DEFAULT 0,
    [DateCreated] datetime NULL,
    [FileName] nvarchar(255) NULL,
    [PosTabID] int NULL,
    [ReservationID] int NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SdFileAttachments] PRIMARY KEY ([AttachmentID])
);
GO
CREATE TABLE [dbo].[SdHTMLDocs] (
    [AppliesToAccType] int NULL DEFAULT 0,
    [AppliesToProductTypeIDs] nvarchar(max) NULL,
    [AppType] int NULL DEFAULT 0,
    [AttachPDF] bit NULL DEFAULT 0,
    [AutomateDepositInvoice] bit NULL DEFAULT 0,
    [BundleIDs] nvarchar(max) NULL,
    [CompanyStatement] bit NULL DEFAULT 0,
    [ConfCompanyStatement] bit NULL DEFAULT 0,
    [ConfCreditNote] bit NULL DEFAULT 0,
    [ConfDeposit] bit NULL DEFAULT 0,
    [ConfFunctionSheet] bit NULL DEFAULT 0,
    [ConfGuestStatement] bit NULL DEFAULT 0,
    [ConfInvoice] bit NULL DEFAULT 0,
    [ConfInvoiceDebtors] bit NULL DEFAULT 0,
    [ConfPaymentReceipt] bit NULL DEFAULT 0,
    [ConfProforma] bit NULL DEFAULT 0,
    [ConfProformaDebtors] bit NULL DEFAULT 0,
    [ConfQuote] bit NULL DEFAULT 0,
    [ConfWaitlist] bit NULL DEFAULT 0,
    [CreditNote] bit NULL DEFAULT 0,
    [CreditNoteGRV] bit NULL DEFAULT 0,
    [Deposit] bit NULL DEFAULT 0,
    [DisplayHTMLInBody] bit NULL DEFAULT 0,
    [GuestStatement] bit NULL DEFAULT 0,
    [HTMLDocID] int NOT NULL,
    [HTMLText] nvarchar(max) NULL,
    [Invoice] bit NULL DEFAULT 0,
    [InvoiceCasual] bit NULL DEFAULT 0,
    [InvoiceDebtors] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [IsBundle] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [PaymentReceipt] bit NULL DEFAULT 0,
    [Proforma] bit NULL DEFAULT 0,
    [ProformaDebtors] bit NULL DEFAULT 0,
    [PurchaseOrder] bit NULL DEFAULT 0,
    [Quote] bit NULL DEFAULT 0,
    [Subject] nvarchar(255) NULL,
    [Waitlist] bit NULL DEFAULT 0,
    [WebOnly] bit NULL DEFAULT 0,
    [WhatsAppUrl] nvarchar(max) NULL,
    CONSTRAINT [PK_SdHTMLDocs] PRIMARY KEY ([HTMLDocID])
);
GO
CREATE TABLE [dbo].[SdCustomDocsData] (
    [AccountID] int NULL,
    [ContactID] int NULL,
    [CustomDocGUIDno] uniqueidentifier NOT NULL,
    [Data] nvarchar(max) NULL,
    [DateCreated] datetime NULL,
    [HTMLDocID] int NULL,
    [InvoiceID] int NULL,
    [ReservationID] int NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SdCustomDocsData] PRIMARY KEY ([CustomDocGUIDno])
);
GO
CREATE TABLE [dbo].[SdlEmployeeGroups] (
    [EmployeeGroupID] int NOT NULL,
    [GroupName] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [RespUserID] int NULL,
    CONSTRAINT [PK_SdlEmployeeGroups] PRIMARY KEY ([EmployeeGroupID])
);
GO
CREATE TABLE [dbo].[SdlPurchaseOrderDetail] (
    [CancelledEmployeeID] int NULL,
    [DateTimeCancelled] datetime NULL,
    [DateTimeRecieved] datetime NULL,
    [EmployeeID] int NULL,
    [ExcludeVat] bit NULL DEFAULT 0,
    [GoodsID] int NOT NULL,
    [IsCancelled] bit NULL DEFAULT 0,
    [MeasurementID] int NULL,
    [OrderNumber] nvarchar(255) NULL,
    [PriceIncl] decimal(18,4) NULL DEFAULT 0,
    [ProductID] int NULL,
    [Remarks] nvarchar(max) NULL,
    [UnitsOrdered] decimal(18,4) NULL DEFAULT 0,
    [UnitsReceived] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdlPurchaseOrderDetail] PRIMARY KEY ([GoodsID])
);
GO
CREATE TABLE [dbo].[SsOpenRecipes] (
    [OpenRecipeID] int NOT NULL,
    [RecipeID] int NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SsOpenRecipes] PRIMARY KEY ([OpenRecipeID])
);
GO
CREATE TABLE [dbo].[SxContactProfileInstance] (
    [ContactID] int NULL,
    [LinkID] int NOT NULL,
    [ProfileInstanceID] int NULL,
    CONSTRAINT [PK_SxContactProfileInstance] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[SxEmployeeGroups] (
    [EmployeeGroupID] int NOT NULL,
    [LinkID] int NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SxEmployeeGroups] PRIMARY KEY ([EmployeeGroupID])
);
GO
CREATE TABLE [dbo].[GarletorAccountTypes] (
    [AccountTypeID] int NOT NULL,
    [DataFlag] int NULL DEFAULT 0,
    [DisplayFlag] int NULL DEFAULT 0,
    [InternalAccount] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorAccountTypes] PRIMARY KEY ([AccountTypeID])
);
GO
CREATE TABLE [dbo].[SdClosingStockList] (
    [CloseDate] datetime NULL,
    [ClosingStockListID] int NOT NULL,
    [CreatedUserID] int NULL,
    [SalesReconID] int NULL,
    CONSTRAINT [PK_SdClosingStockList] PRIMARY KEY ([ClosingStockListID])
);
GO
CREATE TABLE [dbo].[SdPosTransactions] (
    [AccountID] int NULL,
    [Cost] decimal(18,4) NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [EffDate] datetime NULL,
    [IsPosted] bit NULL DEFAULT 0,
    [PosName] nvarchar(255) NULL,
    [PosTransactionID] int NOT NULL,
    [Reference] nvarchar(255) NULL,
    [ReservationID] int NULL,
    [TaxAmount] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdPosTransactions] PRIMARY KEY ([PosTransactionID])
);
GO
CREATE TABLE [dbo].[SdSurveys] (
    [BDCReviewID] nvarchar(255) NULL,
    [CleanScore] decimal(18,4) NULL DEFAULT 0,
    [ComfortScore] decimal(18,4) NULL DEFAULT 0,
    [CompletedDate] datetime NULL,
    [ContactID] int NULL,
    [DateReplied] datetime NULL,
    [FacilitiesScore] decimal(18,4) NULL DEFAULT 0,
    [HotelCode] nvarchar(255) NULL,
    [Link] nvarchar(255) NULL,
    [LocationScore] decimal(18,4) NULL DEFAULT 0,
    [Negative] nvarchar(255) NULL,
    [Positive] nvarchar(255) NULL,
    [RepliedUserID] int NULL,
    [Reply] nvarchar(255) NULL,
    [ReservationID] int NULL,
    [Result1] int NULL DEFAULT 0,
    [Result2] int NULL DEFAULT 0,
    [Result3] int NULL DEFAULT 0,
    [Reviewer] nvarchar(255) NULL,
    [ReviewerIsGenius] bit NULL DEFAULT 0,
    [ReviewHeader] nvarchar(max) NULL,
    [ReviewScore] decimal(18,4) NULL DEFAULT 0,
    [ServiceScore] decimal(18,4) NULL DEFAULT 0,
    [Source] nvarchar(255) NULL,
    [StaffScore] decimal(18,4) NULL DEFAULT 0,
    [SurveyID] int NOT NULL,
    [ValueScore] decimal(18,4) NULL DEFAULT 0,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdSurveys] PRIMARY KEY ([SurveyID])
);
GO
CREATE TABLE [dbo].[SdTelTransactions] (
    [AccountID] int NULL,
    [Cost] decimal(18,4) NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [EffDate] datetime NULL,
    [Extention] int NULL DEFAULT 0,
    [IsPosted] bit NULL DEFAULT 0,
    [PosName] nvarchar(255) NULL,
    [ReservationID] int NULL,
    [TaxAmount] decimal(18,4) NULL DEFAULT 0,
    [TelTransactionID] int NOT NULL,
    CONSTRAINT [PK_SdTelTransactions] PRIMARY KEY ([TelTransactionID])
);
GO
CREATE TABLE [dbo].[SlipQueue] (
    [AccountName] nvarchar(255) NULL,
    [CashupID] int NULL,
    [CashupIDs] nvarchar(max) NULL,
    [CMCashupDate] datetime NULL,
    [CMEndDate] datetime NULL,
    [CMIsSummaryCashup] bit NULL DEFAULT 0,
    [CMRevenueCentreIDs] nvarchar(max) NULL,
    [CMStartDate] datetime NULL,
    [CMSummaryUserIDs] nvarchar(max) NULL,
    [DateQueued] datetime NULL,
    [FailureReason] nvarchar(max) NULL,
    [InvoiceFooter] nvarchar(max) NULL,
    [InvoiceID] int NULL,
    [IsCashDrawer] bit NULL DEFAULT 0,
    [IsStandalone] bit NULL DEFAULT 0,
    [IsVoid] bit NULL DEFAULT 0,
    [OrderItems] nvarchar(255) NULL,
    [PosTabID] int NULL,
    [POSTerminalID] int NULL,
    [PrintRaw] bit NULL DEFAULT 0,
    [ProductsPerPrinterList] nvarchar(255) NULL,
    [QueueID] int NOT NULL,
    [ReservationID] int NULL,
    [RoomName] nvarchar(255) NULL,
    [ShowDeletedTables] bit NULL DEFAULT 0,
    [SlipType] int NULL DEFAULT 0,
    [SupervisorID] int NULL,
    [TransactionIDs] nvarchar(max) NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SlipQueue] PRIMARY KEY ([QueueID])
);
GO
CREATE TABLE [dbo].[SsOpenReservations] (
    [Group_ReservationID] int NULL,
    [OpenReservationID] int NOT NULL,
    [ReservationID] int NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SsOpenReservations] PRIMARY KEY ([OpenReservationID])
);
GO
CREATE TABLE [dbo].[SxLevyTax] (
    [LinkID] int NOT NULL,
    [LevyID] int NULL,
    [TaxID] int NULL,
    CONSTRAINT [PK_SxLevyTax] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[SxReservationRates] (
    [Adults] smallint NULL DEFAULT 0,
    [Child1] smallint NULL DEFAULT 0,
    [Child2] smallint NULL DEFAULT 0,
    [Child3] smallint NULL DEFAULT 0,
    [CustomRateID] int NULL,
    [Date] datetime NULL,
    [LinkID] int NOT NULL,
    [QuoteProductID] int NULL,
    [RateName] nvarchar(255) NULL,
    [RateNameID] int NULL,
    [ReservationID] int NULL,
    CONSTRAINT [PK_SxReservationRates] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[SxTransactionRecipeProducts] (
    [LinkID] int NOT NULL,
    [TransactionID] int NULL,
    [RecipeID] int NULL,
    [ProductID] int NULL,
    [CostPrice] decimal(18,4) NULL DEFAULT 0,
    [SellingPrice] decimal(18,4) NULL DEFAULT 0,
    [QuantitySold] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SxTransactionRecipeProducts] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[GarletorGoodsReceivedDetail] (
    [Discount] decimal(18,4) NULL DEFAULT 0,
    [GoodsID] int NULL,
    [GoodsOnHand] nvarchar(255) NULL,
    [NumUnitsReceived] decimal(18,4) NULL DEFAULT 0,
    [NumUnitsReturned] decimal(18,4) NULL DEFAULT 0,
    [OrderNumber] nvarchar(255) NULL,
    [ProductID] int NULL,
    [TaxPerc] float NULL DEFAULT 0,
    [UnitPrice] decimal(18,4) NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[GarletorSalesSubCategories] (
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [SalesProductTypeID] int NULL,
    [SalesSubCategoryID] int NOT NULL,
    CONSTRAINT [PK_GarletorSalesSubCategories] PRIMARY KEY ([SalesSubCategoryID])
);
GO
CREATE TABLE [dbo].[SdCashupPayments] (
    [Amount] decimal(18,4) NULL DEFAULT 0,
    [CashUpID] int NULL,
    [CashUpPaymentID] int NOT NULL,
    [PaymentTypeID] int NULL,
    CONSTRAINT [PK_SdCashupPayments] PRIMARY KEY ([CashUpPaymentID])
);
GO
CREATE TABLE [dbo].[SdImages] (
    [BDCTagID] int NULL,
    [FileData] varbinary(max) NULL,
    [FileSize] int NULL DEFAULT 0,
    [ImageID] int NOT NULL,
    [IsGalleryImage] bit NULL DEFAULT 0,
    [IsMain] bit NULL DEFAULT 0,
    [WebGUIDno] uniqueidentifier NULL,
    CONSTRAINT [PK_SdImages] PRIMARY KEY ([ImageID])
);
GO
CREATE TABLE [dbo].[SdlAccountTypes] (
    [AccountTypeID] int NOT NULL,
    CONSTRAINT [PK_SdlAccountTypes] PRIMARY KEY ([AccountTypeID])
);
GO
CREATE TABLE [dbo].[SdlLanguages] (
    [IsActive] bit NULL DEFAULT 0,
    [LanguageID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlLanguages] PRIMARY KEY ([LanguageID])
);
GO
CREATE TABLE [dbo].[SdlStockLoss] (
    [DateCreated] datetime NULL,
    [PosTabID] int NULL,
    [ProductID] int NULL,
    [Quantity] int NULL DEFAULT 0,
    [Reason] nvarchar(max) NULL,
    [StockLossID] int NOT NULL,
    [StorageAreaID] int NULL,
    [TransactionID] int NULL,
    CONSTRAINT [PK_SdlStockLoss] PRIMARY KEY ([StockLossID])
);
GO
CREATE TABLE [dbo].[SdPosSetup] (
    [AccountCol] nvarchar(255) NULL,
    [AccountLen] nvarchar(255) NULL,
    [DateCol] int NULL DEFAULT 0,
    [DateLen] int NULL DEFAULT 0,
    [Delimiter] nvarchar(255) NULL,
    [Directory] nvarchar(255) NULL,
    [ExcCol] nvarchar(255) NULL,
    [ExcLen] nvarchar(255) NULL,
    [Port] nvarchar(255) NULL,
    [PosFileType] int NULL DEFAULT 0,
    [PosSetupID] int NOT NULL,
    [ProductID] int NULL,
    [RecCol] nvarchar(255) NULL,
    [RecLen] nvarchar(255) NULL,
    [RoomCol] nvarchar(255) NULL,
    [RoomLen] nvarchar(255) NULL,
    [SplitCol] nvarchar(255) NULL,
    [SplitLen] nvarchar(255) NULL,
    [TabletPOSAuth] nvarchar(255) NULL,
    [TabletPOSCode] nvarchar(255) NULL,
    [TabletPOSKey] nvarchar(max) NULL,
    [TermCol] nvarchar(255) NULL,
    [TermLen] nvarchar(255) NULL,
    [TipCol] nvarchar(255) NULL,
    [TipLen] nvarchar(255) NULL,
    [VatCol] nvarchar(255) NULL,
    [VatLen] nvarchar(255) NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdPosSetup] PRIMARY KEY ([PosSetupID])
);
GO
CREATE TABLE [dbo].[SsOpenRates] (
    [OpenRateID] int NOT NULL,
    [RateNameID] int NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SsOpenRates] PRIMARY KEY ([OpenRateID])
);
GO
CREATE TABLE [dbo].[SxConsCashup] (
    [CashUpNumber] int NULL DEFAULT 0,
    [ConsCashUpNumber] int NULL DEFAULT 0,
    [DateCashedUp] datetime NULL
);
GO
CREATE TABLE [dbo].[Devices] (
    [AppType] int NULL DEFAULT 0,
    [MacAddress] nvarchar(max) NULL,
    [PrimaryID] int NOT NULL,
    CONSTRAINT [PK_Devices] PRIMARY KEY ([PrimaryID])
);
GO
CREATE TABLE [dbo].[GarletorDisplaySequenceProduct] (
    [CategoryID] int NULL,
    [DisplayIndex] int NULL DEFAULT 0,
    [DisplaySequenceProductID] int NOT NULL,
    [ProductID] int NULL,
    [SubCategoryID] int NULL,
    [TerminalID] int NULL,
    CONSTRAINT [PK_GarletorDisplaySequenceProduct] PRIMARY KEY ([DisplaySequenceProductID])
);
GO
CREATE TABLE [dbo].[GarletorGoodsOnHand] (
    [BalanceAvail] decimal(18,4) NULL DEFAULT 0,
    [DateTimeReceived] datetime NULL,
    [ProductID] int NULL,
    [StorageAreaID] int NULL,
    [UnitPrice] decimal(18,4) NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[GarletorMealCategory] (
    [ChargeOnArrival] bit NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [MealCategoryID] int NOT NULL,
    CONSTRAINT [PK_GarletorMealCategory] PRIMARY KEY ([MealCategoryID])
);
GO
CREATE TABLE [dbo].[GarletorPOSRevenueCentres] (
    [Name] nvarchar(255) NULL,
    [POSRevenueID] int NOT NULL,
    CONSTRAINT [PK_GarletorPOSRevenueCentres] PRIMARY KEY ([POSRevenueID])
);
GO
CREATE TABLE [dbo].[GarletorSubCategories] (
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [OnlineOrderingDisplayIndex] int NULL DEFAULT 0,
    [ProductTypeID] int NULL,
    [SubCategoryID] int NOT NULL,
    CONSTRAINT [PK_GarletorSubCategories] PRIMARY KEY ([SubCategoryID])
);
GO
CREATE TABLE [dbo].[GRVImportMappings] (
    [ESDDeviceID] int NULL,
    [GRVImportMappingID] int NOT NULL,
    [InvoiceNo] nvarchar(255) NULL,
    [ItemSequence] int NULL DEFAULT 0,
    [ProductID] int NULL,
    [QTYPack] int NULL DEFAULT 0,
    [VendorID] int NULL,
    [VendorProduct] nvarchar(255) NULL,
    CONSTRAINT [PK_GRVImportMappings] PRIMARY KEY ([GRVImportMappingID])
);
GO
CREATE TABLE [dbo].[OnlineOrders] (
    [AddressBuilding] nvarchar(max) NULL,
    [AddressCity] nvarchar(max) NULL,
    [AddressCode] nvarchar(max) NULL,
    [AddressCountry] int NULL DEFAULT 0,
    [AddressProvince] nvarchar(max) NULL,
    [AddressStreet] nvarchar(max) NULL,
    [AddressStreetNumber] nvarchar(max) NULL,
    [AddressSuburb] nvarchar(max) NULL,
    [CellNumber] nvarchar(255) NULL,
    [ContactID] int NULL,
    [DateCreated] datetime NULL,
    [Delivery] bit NULL DEFAULT 0,
    [DeliveryFee] decimal(18,4) NULL DEFAULT 0,
    [EmailAddress] nvarchar(max) NULL,
    [FirstName] nvarchar(255) NULL,
    [LastName] nvarchar(255) NULL,
    [OrderID] int NOT NULL,
    [PaymentOption] nvarchar(255) NULL,
    [SpecialInstruction] nvarchar(max) NULL,
    [TipAmount] decimal(18,4) NULL DEFAULT 0,
    [Total] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_OnlineOrders] PRIMARY KEY ([OrderID])
);
GO
CREATE TABLE [dbo].[SdClosingStockOnHandData] (
    [AverageCostPriceExcl] decimal(18,4) NULL DEFAULT 0,
    [ClosingStockDataID] int NOT NULL,
    [ClosingStockListID] int NULL,
    [GrossProfitExcl] decimal(18,4) NULL DEFAULT 0,
    [GrossProfitPerc] decimal(18,4) NULL DEFAULT 0,
    [GrossProfitPercSmallerUnit] decimal(18,4) NULL DEFAULT 0,
    [GrossProfitSmallerUnitExcl] decimal(18,4) NULL DEFAULT 0,
    [LastCostPriceExcl] decimal(18,4) NULL DEFAULT 0,
    [MasterUnits] decimal(18,4) NULL DEFAULT 0,
    [ProductID] int NULL,
    [SellingPriceExcl] decimal(18,4) NULL DEFAULT 0,
    [SmallerUnits] decimal(18,4) NULL DEFAULT 0,
    [StorageAreaID] int NULL,
    [TotalCostPriceExcl] decimal(18,4) NULL DEFAULT 0,
    [TotalMasterAndSmallerUnits] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdClosingStockOnHandData] PRIMARY KEY ([ClosingStockDataID])
);
GO
CREATE TABLE [dbo].[SdlBankAccountTypes] (
    [BankAccountTypeID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlBankAccountTypes] PRIMARY KEY ([BankAccountTypeID])
);
GO
CREATE TABLE [dbo].[SdlCCardTypes] (
    [CCardTypeID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlCCardTypes] PRIMARY KEY ([CCardTypeID])
);
GO
CREATE TABLE [dbo].[SdlCities] (
    [CityID] int NOT NULL,
    [CountryID] int NULL,
    [Name] nvarchar(255) NULL,
    [ProvinceID] int NULL,
    CONSTRAINT [PK_SdlCities] PRIMARY KEY ([CityID])
);
GO
CREATE TABLE [dbo].[SdlEthnicities] (
    [EthnicityID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlEthnicities] PRIMARY KEY ([EthnicityID])
);
GO
CREATE TABLE [dbo].[SdlModifierRules] (
    [ModifierRuleID] int NOT NULL,
    [RuleDescription] nvarchar(max) NULL,
    CONSTRAINT [PK_SdlModifierRules] PRIMARY KEY ([ModifierRuleID])
);
GO
CREATE TABLE [dbo].[SdlProductVolumes] (
    [AmountInML] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [VolumeID] int NOT NULL,
    CONSTRAINT [PK_SdlProductVolumes] PRIMARY KEY ([VolumeID])
);
GO
CREATE TABLE [dbo].[SdlProductWeights] (
    [AmountInMG] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [WeightID] int NOT NULL,
    CONSTRAINT [PK_SdlProductWeights] PRIMARY KEY ([WeightID])
);
GO
CREATE TABLE [dbo].[SdlPurchaseOrderHeader] (
    [OrderNumber] nvarchar(255) NULL,
    [InternalOrderNumber] nvarchar(255) NULL,
    [CaptureDateTime] datetime NULL,
    [DeliveryDateTime] datetime NULL,
    [TaxPercent] decimal(18,4) NULL DEFAULT 0,
    [DiscountAmount] decimal(18,4) NULL DEFAULT 0,
    [DiscountInclTax] bit NULL DEFAULT 0,
    [DeliveryCost] decimal(18,4) NULL DEFAULT 0,
    [DeliveryCostInclTax] bit NULL DEFAULT 0,
    [VenueAccountName] nvarchar(255) NULL,
    [SupplierID] int NULL,
    [SupplierContactID] int NULL,
    [SupplierContacTelNo] nvarchar(255) NULL,
    [SupplierContacCellNo] nvarchar(255) NULL,
    [UserID] int NULL,
    [CompletedIndicator] int NULL DEFAULT 0,
    [TotalAmount] decimal(18,4) NULL DEFAULT 0,
    [TotalTax] decimal(18,4) NULL DEFAULT 0,
    [StorageAreaID] int NULL,
    [PurchaseOrderID] int NOT NULL,
    [TotalOrderAmount] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdlPurchaseOrderHeader] PRIMARY KEY ([PurchaseOrderID])
);
GO
CREATE TABLE [dbo].[SdlRelationshipTypes] (
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [RelationshipTypeID] int NOT NULL,
    CONSTRAINT [PK_SdlRelationshipTypes] PRIMARY KEY ([RelationshipTypeID])
);
GO
CREATE TABLE [dbo].[SdlReligions] (
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [ReligionID] int NOT NULL,
    CONSTRAINT [PK_SdlReligions] PRIMARY KEY ([ReligionID])
);
GO
CREATE TABLE [dbo].[SdlStockTransfer] (
    [DateCreated] datetime NULL,
    [FromStorageAreaID] int NULL,
    [ProductID] int NULL,
    [StockTransferID] int NOT NULL,
    [ToStorageAreaID] int NULL,
    [TransferDate] datetime NULL,
    [Units] decimal(18,4) NULL DEFAULT 0,
    [UserID] int NULL,
    CONSTRAINT [PK_SdlStockTransfer] PRIMARY KEY ([StockTransferID])
);
GO
CREATE TABLE [dbo].[SdReceipts] (
    [Comments] nvarchar(max) NULL,
    [DateCreated] datetime NULL,
    [ReceiptID] int NOT NULL,
    [TransactionID] int NULL,
    [UserID] int NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdReceipts] PRIMARY KEY ([ReceiptID])
);
GO
CREATE TABLE [dbo].[SlStatus] (
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [StatusID] int NOT NULL,
    CONSTRAINT [PK_SlStatus] PRIMARY KEY ([StatusID])
);
GO
CREATE TABLE [dbo].[SsScripts] (
    [ErrorMessage] nvarchar(max) NULL,
    [ExecDate] datetime NULL,
    [Executed] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [ReplicationOnly] bit NULL DEFAULT 0,
    [Script] nvarchar(max) NULL,
    [ScriptID] int NOT NULL,
    CONSTRAINT [PK_SsScripts] PRIMARY KEY ([ScriptID])
);
GO
CREATE TABLE [dbo].[SxConferenceSetup] (
    [CateringMenuItemID] nvarchar(255) NULL,
    [Conf_ReservationID] int NULL,
    [ConferenceSetupID] int NOT NULL,
    [ConferenceSetupTypeID] int NULL,
    [Description] nvarchar(max) NULL,
    [LinkID] int NULL,
    [ProductID] int NULL,
    [QTY] int NULL DEFAULT 0,
    [ReservationID] int NULL,
    [RunningOrderConferenceSetupID] nvarchar(255) NULL,
    [RunningOrderMenuItemID] nvarchar(255) NULL,
    [StartTime] nvarchar(255) NULL,
    CONSTRAINT [PK_SxConferenceSetup] PRIMARY KEY ([ConferenceSetupID])
);
GO
CREATE TABLE [dbo].[SXESDCategories] (
    [CategoryDescription] nvarchar(max) NULL,
    [CategoryName] nvarchar(255) NULL,
    [CategoryType] int NULL DEFAULT 0,
    [ProductTypeID] int NULL
);
GO
CREATE TABLE [dbo].[SxPackageInvoiceDescriptions] (
    [InvoiceDescription] nvarchar(max) NULL,
    [PackageInvoiceDescID] int NOT NULL,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [RateNameID] int NULL,
    CONSTRAINT [PK_SxPackageInvoiceDescriptions] PRIMARY KEY ([PackageInvoiceDescID])
);
GO
CREATE TABLE [dbo].[GarletorCashDenominations] (
    [CashDenominationID] int NOT NULL,
    [CashDenominationType] int NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [Value] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_GarletorCashDenominations] PRIMARY KEY ([CashDenominationID])
);
GO
CREATE TABLE [dbo].[GarletorConferenceSetups] (
    [ConferenceSetupID] int NOT NULL,
    [ConferenceSetupTypeID] int NULL,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [QTY] int NULL DEFAULT 0,
    [StartTime] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorConferenceSetups] PRIMARY KEY ([ConferenceSetupID])
);
GO
CREATE TABLE [dbo].[GarletorConferenceTypes] (
    [ConferenceTypeID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorConferenceTypes] PRIMARY KEY ([ConferenceTypeID])
);
GO
CREATE TABLE [dbo].[GarletorDisplaySequenceCategory] (
    [CategoryID] int NULL,
    [DisplayIndex] int NULL DEFAULT 0,
    [DisplaySequenceCategoryID] int NOT NULL,
    [TerminalID] int NULL,
    CONSTRAINT [PK_GarletorDisplaySequenceCategory] PRIMARY KEY ([DisplaySequenceCategoryID])
);
GO
CREATE TABLE [dbo].[GarletorGoodsReturnedDetail] (
    [CreditNoteID] int NULL,
    [DateReturned] datetime NULL,
    [NumUnitsReturned] decimal(18,4) NULL DEFAULT 0,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_ExportID] int NULL,
    [ProductID] int NULL,
    [StorageAreaID] int NULL,
    [TaxPerc] float NULL DEFAULT 0,
    [UnitPrice] decimal(18,4) NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[GarletorIssuedStock] (
    [CostPrice] decimal(18,4) NULL DEFAULT 0,
    [DateIssued] datetime NULL,
    [Measurement] nvarchar(255) NULL,
    [ProductID] int NULL,
    [ProductName] nvarchar(255) NULL,
    [Quantity] int NULL DEFAULT 0,
    [Reason] nvarchar(max) NULL,
    [ReceivingUserID] int NULL,
    [RecipeID] int NULL,
    [StorageAreaID] int NULL,
    [UserIDIssued] int NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[GarletorPOSRestaurant] (
    [LightSpeedBusinessLocationID] nvarchar(255) NULL,
    [LightSpeedJWT] nvarchar(max) NULL,
    [POSRestaurantID] int NOT NULL,
    [TabletPOSAuth] nvarchar(255) NULL,
    [TabletPOSCode] nvarchar(255) NULL,
    [TabletPOSKey] nvarchar(max) NULL,
    [TabletPOSName] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorPOSRestaurant] PRIMARY KEY ([POSRestaurantID])
);
GO
CREATE TABLE [dbo].[OnlineOrderProducts] (
    [Modifiers] nvarchar(255) NULL,
    [OnlineOrderProductID] int NOT NULL,
    [OrderID] int NULL,
    [Price] decimal(18,4) NULL DEFAULT 0,
    [ProductID] int NULL,
    [Quantity] int NULL DEFAULT 0,
    [SpecialInstruction] nvarchar(max) NULL,
    CONSTRAINT [PK_OnlineOrderProducts] PRIMARY KEY ([OnlineOrderProductID])
);
GO
CREATE TABLE [dbo].[Pre-Defined Tables] (
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [TableID] int NOT NULL,
    CONSTRAINT [PK_Pre_Defined_Tables] PRIMARY KEY ([TableID])
);
GO
CREATE TABLE [dbo].[SdAvailability] (
    [AvailabilityID] int NOT NULL,
    [ReservationID] int NULL,
    CONSTRAINT [PK_SdAvailability] PRIMARY KEY ([AvailabilityID])
);
GO
CREATE TABLE [dbo].[SdlBudgets] (
    [Amount] decimal(18,4) NULL DEFAULT 0,
    [BudgetID] int NOT NULL,
    [MonthVal] int NULL DEFAULT 0,
    [TypeID] int NULL,
    [YearVal] smallint NULL DEFAULT 0,
    CONSTRAINT [PK_SdlBudgets] PRIMARY KEY ([BudgetID])
);
GO
CREATE TABLE [dbo].[SdlDisplaySequenceSubCategory] (
    [CategoryID] int NULL,
    [DisplayIndex] int NULL DEFAULT 0,
    [DisplaySequenceSubCategoryID] int NOT NULL,
    [SubCategoryID] int NULL,
    [TerminalID] int NULL,
    CONSTRAINT [PK_SdlDisplaySequenceSubCategory] PRIMARY KEY ([DisplaySequenceSubCategoryID])
);
GO
CREATE TABLE [dbo].[SdlProductStatuses] (
    [Code] nvarchar(255) NULL,
    [ProductStatusID] int NOT NULL,
    CONSTRAINT [PK_SdlProductStatuses] PRIMARY KEY ([ProductStatusID])
);
GO
CREATE TABLE [dbo].[SdlProvinces] (
    [CountryID] int NULL,
    [Name] nvarchar(255) NULL,
    [ProvinceID] int NOT NULL,
    CONSTRAINT [PK_SdlProvinces] PRIMARY KEY ([ProvinceID])
);
GO
CREATE TABLE [dbo].[SdlReportFavorites] (
    [Name] nvarchar(255) NULL,
    [ReportFavoriteID] int NOT NULL,
    [Reports] nvarchar(255) NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SdlReportFavorites] PRIMARY KEY ([ReportFavoriteID])
);
GO
CREATE TABLE [dbo].[SdTelSetup] (
    [BlockedRoomPath] nvarchar(255) NULL,
    [CostCol] int NULL DEFAULT 0,
    [CostLen] int NULL DEFAULT 0,
    [DateCol] int NULL DEFAULT 0,
    [DateLen] int NULL DEFAULT 0,
    [Delimiter] nvarchar(255) NULL,
    [DialType] nvarchar(255) NULL,
    [DurationCol] int NULL DEFAULT 0,
    [DurationLen] int NULL DEFAULT 0,
    [EnableRoomBlocking] bit NULL DEFAULT 0,
    [ExtentionCol] int NULL DEFAULT 0,
    [ExtentionLen] int NULL DEFAULT 0,
    [FileName] nvarchar(255) NULL,
    [NumberCol] int NULL DEFAULT 0,
    [NumberLen] int NULL DEFAULT 0,
    [PosFileType] int NULL DEFAULT 0,
    [ProductID] int NULL,
    [TellePhoneType] int NULL DEFAULT 0,
    [TelSetupID] int NOT NULL,
    [TypeCol] int NULL DEFAULT 0,
    [TypeLen] int NULL DEFAULT 0,
    [UnUsedExts] nvarchar(255) NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdTelSetup] PRIMARY KEY ([TelSetupID])
);
GO
CREATE TABLE [dbo].[SdTimeAndAttendance] (
    [ChangedClockInUserID] int NULL,
    [ChangedClockOutUserID] int NULL,
    [ClockinChangedDate] datetime NULL,
    [ClockoutChangedDate] datetime NULL,
    [ClockOutUserID] int NULL,
    [DateTimeClockin] datetime NULL,
    [DateTimeClockout] datetime NULL,
    [OriginalClockInDate] datetime NULL,
    [OriginalClockOutDate] datetime NULL,
    [Rate] decimal(18,4) NULL DEFAULT 0,
    [TimeAndAttendanceID] int NOT NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SdTimeAndAttendance] PRIMARY KEY ([TimeAndAttendanceID])
);
GO
CREATE TABLE [dbo].[SlDevicePaymentInfo] (
    [AccountID] int NULL,
    [AccountType] nvarchar(255) NULL,
    [AID] nvarchar(255) NULL,
    [AmtA] nvarchar(255) NULL,
    [AmtT] nvarchar(255) NULL,
    [APL] nvarchar(255) NULL,
    [AuthProfile] nvarchar(255) NULL,
    [CardEntryType] nvarchar(255) NULL,
    [CardHolder] nvarchar(255) NULL,
    [CardName] nvarchar(255) NULL,
    [CardNumber] nvarchar(255) NULL,
    [CardPin] nvarchar(255) NULL,
    [CreatedDate] datetime NULL,
    [Cryptogram] nvarchar(255) NULL,
    [CryptogramType] nvarchar(255) NULL,
    [CVMResults] nvarchar(255) NULL,
    [Data] nvarchar(max) NULL,
    [DojoJsonData] nvarchar(max) NULL,
    [DojoTerminalID] nvarchar(255) NULL,
    [ExtendedPaymentMonths] nvarchar(255) NULL,
    [IAD] nvarchar(255) NULL,
    [MerchantID] nvarchar(255) NULL,
    [PaymentInfoID] int NOT NULL,
    [PFDeviceID] nvarchar(255) NULL,
    [PINStatement] nvarchar(255) NULL,
    [PosTabID] int NULL,
    [POSTerminalID] int NULL,
    [Provider] int NULL DEFAULT 0,
    [Receipt] nvarchar(255) NULL,
    [ReservationID] int NULL,
    [ResponseCode] nvarchar(max) NULL,
    [ResponseText] nvarchar(max) NULL,
    [RRN] nvarchar(255) NULL,
    [SDTZ] nvarchar(255) NULL,
    [SEQ] nvarchar(255) NULL,
    [SettlementDate] nvarchar(255) NULL,
    [STAN] nvarchar(255) NULL,
    [StationID] nvarchar(255) NULL,
    [Successful] bit NULL DEFAULT 0,
    [TDTZ] nvarchar(255) NULL,
    [TerminalID] nvarchar(255) NULL,
    [TJPosID] nvarchar(255) NULL,
    [TR] nvarchar(255) NULL,
    [TransactionAmount] int NULL DEFAULT 0,
    [TransactionDate] nvarchar(255) NULL,
    [TransactionReference] nvarchar(255) NULL,
    [TransactionType] int NULL DEFAULT 0,
    [TSI] nvarchar(255) NULL,
    [TVR] nvarchar(255) NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SlDevicePaymentInfo] PRIMARY KEY ([PaymentInfoID])
);
GO
CREATE TABLE [dbo].[SxPOSRateRules] (
    [IsActive] bit NULL DEFAULT 0,
    [LinkID] int NULL,
    [POSRateRuleID] int NOT NULL,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [RateID] int NULL,
    [ReplaceValue1] nvarchar(255) NULL,
    [ReplaceValue2] nvarchar(255) NULL,
    [ReplaceValue3] decimal(18,4) NULL DEFAULT 0,
    [ReplaceValue4] decimal(18,4) NULL DEFAULT 0,
    [SubCategoryID] int NULL,
    [TerminalNo] nvarchar(255) NULL,
    [ValueFrom] nvarchar(255) NULL,
    [ValueTo] nvarchar(255) NULL,
    [WeekDays] nvarchar(255) NULL,
    CONSTRAINT [PK_SxPOSRateRules] PRIMARY KEY ([POSRateRuleID])
);
GO
CREATE TABLE [dbo].[SxReservationTax] (
    [LinkID] int NOT NULL,
    [ReservationID] int NULL,
    [TaxID] int NULL,
    CONSTRAINT [PK_SxReservationTax] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[sym_outgoing_batch] (
    [error_flag] smallint NULL DEFAULT 0,
    [node_id] nvarchar(255) NULL,
    [status] nvarchar(255) NULL,
    [batch_id] bigint NOT NULL,
    CONSTRAINT [PK_sym_outgoing_batch] PRIMARY KEY ([batch_id])
);
GO
CREATE TABLE [dbo].[AutomatedReportsSent] (
    [AutomatedReportID] int NULL,
    [DateSent] datetime NULL,
    [ReportName] nvarchar(255) NULL
);
GO
CREATE TABLE [dbo].[GarletorAgentRates] (
    [AccountID] int NULL,
    [AgentRateID] int NOT NULL,
    [Commission] decimal(18,4) NULL DEFAULT 0,
    [IsDefaultRate] bit NULL DEFAULT 0,
    [IsDefaultRealTimeRate] bit NULL DEFAULT 0,
    [RateNameID] int NULL,
    CONSTRAINT [PK_GarletorAgentRates] PRIMARY KEY ([AgentRateID])
);
GO
CREATE TABLE [dbo].[GarletorAutomatedReports] (
    [AutomatedReportID] int NOT NULL,
    [AutomatedReportType] int NULL DEFAULT 0,
    [ReportID] int NULL,
    [ReportName] nvarchar(255) NULL,
    [Frequency] int NULL DEFAULT 0,
    [Weekdays] nvarchar(255) NULL,
    [Time] nvarchar(255) NULL,
    [StartDays] int NULL DEFAULT 0,
    [EndDays] int NULL DEFAULT 0,
    [StartBefore] bit NULL DEFAULT 0,
    [EndBefore] bit NULL DEFAULT 0,
    [Email] nvarchar(max) NULL,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [ReportOption1] bit NULL DEFAULT 0,
    [ReportOption2] bit NULL DEFAULT 0,
    [ReportOption3] bit NULL DEFAULT 0,
    [ReportOption4] bit NULL DEFAULT 0,
    [ReportOption5] bit NULL DEFAULT 0,
    [ReportOption6] bit NULL DEFAULT 0,
    [ReportOptionsJson] nvarchar(max) NULL,
    [Interval] int NULL DEFAULT 0,
    [DateCreated] datetime NULL DEFAULT GETDATE(),
    CONSTRAINT [PK_GarletorAutomatedReports] PRIMARY KEY ([AutomatedReportID])
);
GO
CREATE TABLE [dbo].[GarletorAutomateEntries] (
    [Active] bit NULL DEFAULT 0,
    [AutomateEntryID] int NOT NULL,
    [DOCID] int NULL,
    [DOCName] nvarchar(255) NULL,
    [RuleValue] int NULL DEFAULT 0,
    [SendDOC] bit NULL DEFAULT 0,
    [SendSMS] bit NULL DEFAULT 0,
    [SMSText] nvarchar(max) NULL,
    CONSTRAINT [PK_GarletorAutomateEntries] PRIMARY KEY ([AutomateEntryID])
);
GO
CREATE TABLE [dbo].[GarletorConferenceMenuItems] (
    [ConferenceMenuItemID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorConferenceMenuItems] PRIMARY KEY ([ConferenceMenuItemID])
);
GO
CREATE TABLE [dbo].[GarletorHousekeepingLocations] (
    [LocationID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorHousekeepingLocations] PRIMARY KEY ([LocationID])
);
GO
CREATE TABLE [dbo].[GarletorPOSComments] (
    [GroupID] int NULL,
    [IsActive] bit NULL DEFAULT 0,
    [OnlineModifierDescription] nvarchar(max) NULL,
    [POSComment] nvarchar(max) NULL,
    [POSCommentID] int NOT NULL,
    [Price] decimal(18,4) NULL DEFAULT 0,
    [ProductID] int NULL,
    [Quantity] int NULL DEFAULT 0,
    CONSTRAINT [PK_GarletorPOSComments] PRIMARY KEY ([POSCommentID])
);
GO
CREATE TABLE [dbo].[GarletorRateNames] (
    [Name] nvarchar(255) NULL,
    [RateNameID] int NOT NULL,
    CONSTRAINT [PK_GarletorRateNames] PRIMARY KEY ([RateNameID])
);
GO
CREATE TABLE [dbo].[GarletorReservationStatuses] (
    [Description] nvarchar(max) NULL,
    [ReservationStatusID] int NOT NULL,
    CONSTRAINT [PK_GarletorReservationStatuses] PRIMARY KEY ([ReservationStatusID])
);
GO
CREATE TABLE [dbo].[GarletorReservationTypes] (
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [IsComplimentary] bit NULL DEFAULT 0,
    [ReservationTypeID] int NOT NULL,
    CONSTRAINT [PK_GarletorReservationTypes] PRIMARY KEY ([ReservationTypeID])
);
GO
CREATE TABLE [dbo].[GarletorStorageAreas] (
    [AreaID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [Products] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorStorageAreas] PRIMARY KEY ([AreaID])
);
GO
CREATE TABLE [dbo].[LinkedRateRule] (
    [FixedAmount] decimal(18,4) NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [Percentage] decimal(18,4) NULL DEFAULT 0,
    [RoundOption] int NULL DEFAULT 0,
    [RuleID] int NOT NULL,
    CONSTRAINT [PK_LinkedRateRule] PRIMARY KEY ([RuleID])
);
GO
CREATE TABLE [dbo].[OnlineOrderingOperatingHours] (
    [FriClosed] bit NULL DEFAULT 0,
    [FriFromTime] nvarchar(255) NULL,
    [FriToTime] nvarchar(255) NULL,
    [MonClosed] bit NULL DEFAULT 0,
    [MonFromTime] nvarchar(255) NULL,
    [MonToTime] nvarchar(255) NULL,
    [SatClosed] bit NULL DEFAULT 0,
    [SatFromTime] nvarchar(255) NULL,
    [SatToTime] nvarchar(255) NULL,
    [SunClosed] bit NULL DEFAULT 0,
    [SunFromTime] nvarchar(255) NULL,
    [SunToTime] nvarchar(255) NULL,
    [ThurClosed] bit NULL DEFAULT 0,
    [ThurFromTime] nvarchar(255) NULL,
    [ThurToTime] nvarchar(255) NULL,
    [TueClosed] bit NULL DEFAULT 0,
    [TueFromTime] nvarchar(255) NULL,
    [TueToTime] nvarchar(255) NULL,
    [WedClosed] bit NULL DEFAULT 0,
    [WedFromTime] nvarchar(255) NULL,
    [WedToTime] nvarchar(255) NULL
);
GO
CREATE TABLE [dbo].[OnlineOrderingSupportedAreas] (
    [Cities] nvarchar(255) NULL,
    [Countries] nvarchar(255) NULL,
    [Provinces] nvarchar(255) NULL,
    [Suburbs] nvarchar(255) NULL
);
GO
CREATE TABLE [dbo].[ReservationDocuments] (
    [AutoCancelWarningDateSent] datetime NULL,
    [AutoCancelWarningSent] bit NULL DEFAULT 0,
    [ConfirmationDateSent] datetime NULL,
    [ConfirmationSent] bit NULL DEFAULT 0,
    [DepositInvoiceDateSent] datetime NULL,
    [DepositInvoiceSent] bit NULL DEFAULT 0,
    [eGuestDateRecieved] datetime NULL,
    [eGuestDateSent] datetime NULL,
    [eGuestRecieved] bit NULL DEFAULT 0,
    [eGuestSent] bit NULL DEFAULT 0,
    [ReservationDocumentsID] int IDENTITY(1,1) NOT NULL,
    [ReservationID] int NULL,
    CONSTRAINT [PK_ReservationDocuments] PRIMARY KEY ([ReservationDocumentsID])
);
GO
CREATE TABLE [dbo].[SdAllocationAvail] (
    [AllocationID] int NULL,
    [AvailabilityID] int NOT NULL,
    CONSTRAINT [PK_SdAllocationAvail] PRIMARY KEY ([AvailabilityID])
);
GO
CREATE TABLE [dbo].[SdCheckInProducts] (
    [ChargeDaily] bit NULL DEFAULT 0,
    [PricePerUnit] decimal(18,4) NULL DEFAULT 0,
    [ProductDescription] nvarchar(max) NULL,
    [ProductID] int NULL,
    [ProductName] nvarchar(255) NULL,
    [Qty] int NULL DEFAULT 0,
    [SalesCategoryID] int NULL,
    [SalesSubCategoryID] int NULL
);
GO
CREATE TABLE [dbo].[SdClosingStock] (
    [ProductID] int NULL
);
GO
CREATE TABLE [dbo].[SdCustomProductRates] (
    [ChildrenAmount] decimal(18,4) NULL DEFAULT 0,
    [CustomProductRateID] int NOT NULL,
    [CustomRateID] int NULL,
    [ProductID] int NULL,
    [Selected] bit NULL DEFAULT 0,
    [Unit] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdCustomProductRates] PRIMARY KEY ([CustomProductRateID])
);
GO
CREATE TABLE [dbo].[SdEGuestProducts] (
    [ChargeDaily] bit NULL DEFAULT 0,
    [PricePerUnit] decimal(18,4) NULL DEFAULT 0,
    [ProductDescription] nvarchar(max) NULL,
    [ProductID] int NULL,
    [ProductName] nvarchar(255) NULL,
    [Qty] int NULL DEFAULT 0,
    [SalesCategoryID] int NULL,
    [SalesSubCategoryID] int NULL
);
GO
CREATE TABLE [dbo].[SdlAutomatedCorrespondence] (
    [AutomatedType] int NULL DEFAULT 0,
    [AutomateID] int IDENTITY(1,1) NOT NULL,
    [AutoSendFor] int NULL DEFAULT 0,
    [Choice1] int NULL DEFAULT 0,
    [Choice2] int NULL DEFAULT 0,
    [Choice3] int NULL DEFAULT 0,
    [Choice4] int NULL DEFAULT 0,
    [Choice5] int NULL DEFAULT 0,
    [Choice6] int NULL DEFAULT 0,
    [Days] int NULL DEFAULT 0,
    [EntryDisplayText] nvarchar(max) NULL,
    [ExludeCompaniesIDs] nvarchar(max) NULL,
    [ExpenseTypeIDs] nvarchar(max) NULL,
    [HTMLDocID] int NULL,
    [IsDeposit] bit NULL DEFAULT 0,
    [OptionID] int NULL,
    [PaymentTypeIDs] nvarchar(max) NULL,
    [ProductIDs] nvarchar(max) NULL,
    [RateNameIDs] nvarchar(max) NULL,
    [RefundTypeIDs] nvarchar(max) NULL,
    [ReservationStatus1IDs] nvarchar(max) NULL,
    [ReservationStatus2IDs] nvarchar(max) NULL,
    [SendEmail] bit NULL DEFAULT 0,
    [SendSMS] bit NULL DEFAULT 0,
    [SendTo] int NULL DEFAULT 0,
    [SendWhatsApp] bit NULL DEFAULT 0,
    [SMSMessage] nvarchar(max) NULL,
    [Type] int NULL DEFAULT 0,
    CONSTRAINT [PK_SdlAutomatedCorrespondence] PRIMARY KEY ([AutomateID])
);
GO
CREATE TABLE [dbo].[SdlConferenceTypes] (
    [ConferenceTypeID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdlConferenceTypes] PRIMARY KEY ([ConferenceTypeID])
);
GO
CREATE TABLE [dbo].[SdlCurrencies] (
    [CurrencyID] int NOT NULL,
    [CurrencyNumber] int NULL DEFAULT 0,
    [ExchangeRate] decimal(18,4) NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [Symbol] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlCurrencies] PRIMARY KEY ([CurrencyID])
);
GO
CREATE TABLE [dbo].[SdlDiscountReasons] (
    [DiscountReason] nvarchar(max) NULL,
    [DiscountReasonID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SdlDiscountReasons] PRIMARY KEY ([DiscountReasonID])
);
GO
CREATE TABLE [dbo].[SdlIssueReasons] (
    [IsActive] bit NULL DEFAULT 0,
    [Reason] nvarchar(max) NULL,
    [ReasonID] int NOT NULL,
    CONSTRAINT [PK_SdlIssueReasons] PRIMARY KEY ([ReasonID])
);
GO
CREATE TABLE [dbo].[SdlPayoutReasons] (
    [IsActive] bit NULL DEFAULT 0,
    [PayoutID] int NOT NULL,
    [Reason] nvarchar(max) NULL,
    CONSTRAINT [PK_SdlPayoutReasons] PRIMARY KEY ([PayoutID])
);
GO
CREATE TABLE [dbo].[SdlPOSVoidReasons] (
    [POSVoidReason] nvarchar(max) NULL,
    [POSVoidReasonID] int NOT NULL,
    CONSTRAINT [PK_SdlPOSVoidReasons] PRIMARY KEY ([POSVoidReasonID])
);
GO
CREATE TABLE [dbo].[SdlSubCategories] (
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [SubCategoryID] int NOT NULL,
    CONSTRAINT [PK_SdlSubCategories] PRIMARY KEY ([SubCategoryID])
);
GO
CREATE TABLE [dbo].[SdReservationCorrespondenceLog] (
    [DocumentName] nvarchar(255) NULL,
    [EmailBody] nvarchar(max) NULL,
    [LogEntryID] int NOT NULL,
    [Method] int NULL DEFAULT 0,
    [ReservationID] int NULL,
    [SentDate] datetime NULL,
    [SentToEmail] nvarchar(max) NULL,
    [UserID] int NULL,
    [UserName] nvarchar(255) NULL,
    CONSTRAINT [PK_SdReservationCorrespondenceLog] PRIMARY KEY ([LogEntryID])
);
GO
CREATE TABLE [dbo].[SlInvoiceLayout] (
    [InvoiceLayoutID] int NULL,
    [ProductID] int NULL,
    [ProductTypeID] int NULL
);
GO
CREATE TABLE [dbo].[SsLoggedInUsers] (
    [AppType] int NULL DEFAULT 0,
    [LoggedInUserID] int NOT NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SsLoggedInUsers] PRIMARY KEY ([LoggedInUserID])
);
GO
CREATE TABLE [dbo].[SxDashboardItems] (
    [DashboardItemID] int NOT NULL,
    [DisplayIndex] int NULL DEFAULT 0,
    [LinkID] int NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SxDashboardItems] PRIMARY KEY ([DashboardItemID])
);
GO
CREATE TABLE [dbo].[DashboardItems] (
    [DashboardItemID] int NOT NULL,
    [ItemDescription] nvarchar(max) NULL,
    [ItemName] nvarchar(255) NULL,
    CONSTRAINT [PK_DashboardItems] PRIMARY KEY ([DashboardItemID])
);
GO
CREATE TABLE [dbo].[GarletorAutomatedCorrespondenceSent] (
    [AutomateID] int NULL,
    [DateCreated] datetime NULL,
    [LinkID] int NOT NULL,
    [ReservationID] int NULL,
    CONSTRAINT [PK_GarletorAutomatedCorrespondenceSent] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[GarletorConferenceSetupTypes] (
    [ConferenceSetupTypeID] int NOT NULL,
    [DisplaySequence] int NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorConferenceSetupTypes] PRIMARY KEY ([ConferenceSetupTypeID])
);
GO
CREATE TABLE [dbo].[GarletorDisplaySequenceSubCategory] (
    [CategoryID] int NULL,
    [DisplayIndex] int NULL DEFAULT 0,
    [DisplaySequenceSubCategoryID] int NOT NULL,
    [SubCategoryID] int NULL,
    [TerminalID] int NULL,
    CONSTRAINT [PK_GarletorDisplaySequenceSubCategory] PRIMARY KEY ([DisplaySequenceSubCategoryID])
);
GO
CREATE TABLE [dbo].[GarletorInterfaces] (
    [CRSSync] bit NULL DEFAULT 0,
    [TJIPDNS] nvarchar(255) NULL,
    [TJPort] nvarchar(255) NULL,
    [TJStoreID] nvarchar(255) NULL,
    [VenueID] int NULL
);
GO
CREATE TABLE [dbo].[GarletorRecipeProductsQty] (
    [AppliedDate] datetime NULL,
    [LinkID] int NOT NULL,
    [ProductID] int NULL,
    [Quantity] int NULL DEFAULT 0,
    [RecipeID] int NULL,
    CONSTRAINT [PK_GarletorRecipeProductsQty] PRIMARY KEY ([LinkID])
);
GO
CREATE TABLE [dbo].[GarletorStockLoss] (
    [DateCreated] datetime NULL,
    [PosTabID] int NULL,
    [ProductID] int NULL,
    [Quantity] decimal(18,4) NULL DEFAULT 0,
    [Reason] nvarchar(max) NULL,
    [SalesDepartmentID] int NULL,
    [StockLossID] int NOT NULL,
    [StorageAreaID] int NULL,
    [TransactionID] int NULL,
    CONSTRAINT [PK_GarletorStockLoss] PRIMARY KEY ([StockLossID])
);
GO
CREATE TABLE [dbo].[GarletorStockTransfer] (
    [FromStorageAreaID] int NULL,
    [ProductID] int NULL,
    [ToStorageAreaID] int NULL,
    [TransferDate] datetime NULL,
    [Units] decimal(18,4) NULL DEFAULT 0,
    [UserID] int NULL
);
GO
CREATE TABLE [dbo].[GarletorTaxes] (
    [Percentage] decimal(18,4) NULL DEFAULT 0,
    [TaxID] int NOT NULL,
    CONSTRAINT [PK_GarletorTaxes] PRIMARY KEY ([TaxID])
);
GO
CREATE TABLE [dbo].[GuestOnlineComments] (
    [CommentID] int NOT NULL,
    [Comments] nvarchar(max) NULL,
    [ContactID] int NULL,
    [DateCreated] datetime NULL,
    [IsActive] bit NULL DEFAULT 0,
    [ReservationID] int NULL,
    CONSTRAINT [PK_GuestOnlineComments] PRIMARY KEY ([CommentID])
);
GO
CREATE TABLE [dbo].[SdGuestOnlineAccounts] (
    [ContactID] int NOT NULL,
    [GOSLastOpened] datetime NULL,
    [GOSSent] datetime NULL,
    [IsActive] bit NULL DEFAULT 0,
    [ReservationID] int NOT NULL,
    [SentUserID] int NULL,
    CONSTRAINT [PK_SdGuestOnlineAccounts] PRIMARY KEY ([ReservationID], [ContactID])
);
GO
CREATE TABLE [dbo].[SdCompanyResponsible] (
    [Active] bit NULL DEFAULT 0,
    [ReservationID] int NULL,
    [ResponsibleContactID] int NULL
);
GO
CREATE TABLE [dbo].[SdConfInvoiceSetup] (
    [AccInvoiceArrivalDepartDateCheck] bit NULL DEFAULT 0,
    [AccInvoiceGuestName] bit NULL DEFAULT 0,
    [AccInvoicePerNight] bit NULL DEFAULT 0,
    [AccInvoicePerPerson] bit NULL DEFAULT 0,
    [AccInvoiceShowRateNameAcc] bit NULL DEFAULT 0,
    [AccomCustomDescription] nvarchar(max) NULL,
    [AccomDetailedDesc] bit NULL DEFAULT 0,
    [AccomDisplayInvoiceLineAs] nvarchar(255) NULL,
    [AccomPackagesExclLevy] bit NULL DEFAULT 0,
    [AccomPackagesSummariseBy] nvarchar(255) NULL,
    [AccomShowRateNameIfPackage] bit NULL DEFAULT 0,
    [AccomSummariseBy] nvarchar(255) NULL,
    [ConfCustomDescription] nvarchar(max) NULL,
    [ConfDetailedDesc] bit NULL DEFAULT 0,
    [ConfDisplayInvoiceLineAs] nvarchar(255) NULL,
    [ConfInvoiceArrivalDepartDateCheck] bit NULL DEFAULT 0,
    [ConfInvoiceGuestName] bit NULL DEFAULT 0,
    [ConfInvoicePerNight] bit NULL DEFAULT 0,
    [ConfInvoicePerPerson] bit NULL DEFAULT 0,
    [ConfInvoiceShowRateNameAcc] bit NULL DEFAULT 0,
    [ConfPackagesExclLevy] bit NULL DEFAULT 0,
    [ConfPackagesSummariseBy] nvarchar(255) NULL,
    [ConfShowRateNameIfPackage] bit NULL DEFAULT 0,
    [ConfSummariseBy] nvarchar(255) NULL,
    [NonAccomCustomDescription] nvarchar(max) NULL,
    [NonAccomDisplayInvoiceLineAs] nvarchar(255) NULL,
    [NonAccomShowRateNameIfPackage] bit NULL DEFAULT 0,
    [NonAccomSummariseBy] nvarchar(255) NULL,
    [PayExpDisplayInvoiceLineAs] nvarchar(255) NULL,
    [PayExpSummariseBy] nvarchar(255) NULL,
    [PDFShowCustomHeader] bit NULL DEFAULT 0,
    [PDFShowSubTotal] decimal(18,4) NULL DEFAULT 0,
    [PDFShowSummary] bit NULL DEFAULT 0,
    [SetupID] int NOT NULL,
    [SummarisePOSTrans] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SdConfInvoiceSetup] PRIMARY KEY ([SetupID])
);
GO
CREATE TABLE [dbo].[SdCreditNotes] (
    [Comments] nvarchar(max) NULL,
    [CreditNoteID] int NOT NULL,
    [DateCreated] datetime NULL,
    [InvoiceID] int NULL,
    [UserID] int NULL,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdCreditNotes] PRIMARY KEY ([CreditNoteID])
);
GO
CREATE TABLE [dbo].[SdlAttractions] (
    [AttractionID] int NOT NULL,
    [Distance] decimal(18,4) NULL DEFAULT 0,
    [DistanceUnit] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [Type] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlAttractions] PRIMARY KEY ([AttractionID])
);
GO
CREATE TABLE [dbo].[SdlCashDenominations] (
    [CashDenominationID] int NOT NULL,
    [CashDenominationType] int NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 0,
    [Value] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_SdlCashDenominations] PRIMARY KEY ([CashDenominationID])
);
GO
CREATE TABLE [dbo].[SdlDisplaySequenceCategory] (
    [CategoryID] int NULL,
    [DisplayIndex] int NULL DEFAULT 0,
    [DisplaySequenceCategoryID] int NOT NULL,
    [TerminalID] int NULL,
    CONSTRAINT [PK_SdlDisplaySequenceCategory] PRIMARY KEY ([DisplaySequenceCategoryID])
);
GO
CREATE TABLE [dbo].[SdlDisplaySequenceProduct] (
    [CategoryID] int NULL,
    [DisplayIndex] int NULL DEFAULT 0,
    [DisplaySequenceProductID] int NOT NULL,
    [ProductID] int NULL,
    [SubCategoryID] int NULL,
    [TerminalID] int NULL,
    CONSTRAINT [PK_SdlDisplaySequenceProduct] PRIMARY KEY ([DisplaySequenceProductID])
);
GO
CREATE TABLE [dbo].[SdlHousekeepingLocations] (
    [IsActive] bit NULL DEFAULT 0,
    [LocationID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlHousekeepingLocations] PRIMARY KEY ([LocationID])
);
GO
CREATE TABLE [dbo].[SdlPOSComments] (
    [GroupID] int NULL,
    [IsActive] bit NULL DEFAULT 0,
    [OnlineModifierDescription] nvarchar(max) NULL,
    [POSComment] nvarchar(max) NULL,
    [POSCommentID] int NOT NULL,
    [Price] decimal(18,4) NULL DEFAULT 0,
    [ProductID] int NULL,
    [Quantity] int NULL DEFAULT 0,
    CONSTRAINT [PK_SdlPOSComments] PRIMARY KEY ([POSCommentID])
);
GO
CREATE TABLE [dbo].[SdlRestaurants] (
    [CuisinesProvided] nvarchar(255) NULL,
    [FriHoursFrom] nvarchar(255) NULL,
    [FriHoursTo] nvarchar(255) NULL,
    [MonHoursFrom] nvarchar(255) NULL,
    [MonHoursTo] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [OffersBreakfast] bit NULL DEFAULT 0,
    [OffersDinner] bit NULL DEFAULT 0,
    [RestaurantID] int NOT NULL,
    [SatHoursFrom] nvarchar(255) NULL,
    [SatHoursTo] nvarchar(255) NULL,
    [SunHoursFrom] nvarchar(255) NULL,
    [SunHoursTo] nvarchar(255) NULL,
    [ThurHoursFrom] nvarchar(255) NULL,
    [ThurHoursTo] nvarchar(255) NULL,
    [TueHoursFrom] nvarchar(255) NULL,
    [TueHoursTo] nvarchar(255) NULL,
    [WedHoursFrom] nvarchar(255) NULL,
    [WedHoursTo] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlRestaurants] PRIMARY KEY ([RestaurantID])
);
GO
CREATE TABLE [dbo].[SdlVenueSecurity] (
    [SigningKey] nvarchar(max) NULL,
    [UpdatedDate] datetime NULL,
    [VenueID] int NOT NULL,
    CONSTRAINT [PK_SdlVenueSecurity] PRIMARY KEY ([VenueID])
);
GO
CREATE TABLE [dbo].[SdProducts] (
    [ProductID] int NOT NULL,
    [ProductName] nvarchar(255) NULL,
    CONSTRAINT [PK_SdProducts] PRIMARY KEY ([ProductID])
);
GO
CREATE TABLE [dbo].[SdRefCompanies] (
    [CompanyID] int NOT NULL,
    [CompanyName] nvarchar(255) NULL,
    [Tel_Number] int NULL DEFAULT 0,
    CONSTRAINT [PK_SdRefCompanies] PRIMARY KEY ([CompanyID])
);
GO
CREATE TABLE [dbo].[SdReferal] (
    [ReferalID] int NOT NULL,
    CONSTRAINT [PK_SdReferal] PRIMARY KEY ([ReferalID])
);
GO
CREATE TABLE [dbo].[SdTreeNodes] (
    [AppsNotAllowed] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [ImageIndex] int NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [Package_RateNameID] int NULL,
    [ParentNode] nvarchar(255) NULL,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [Sequence] int NULL DEFAULT 0,
    [TreeNodeID] int NOT NULL,
    [TreeNumber] int NULL DEFAULT 0,
    [VenueID] int NULL,
    CONSTRAINT [PK_SdTreeNodes] PRIMARY KEY ([TreeNodeID])
);
GO
CREATE TABLE [dbo].[SdVenueUserRights] (
    [UserID] int NULL,
    [VenueID] int NULL
);
GO
CREATE TABLE [dbo].[SlCheckInFields] (
    [CheckInFieldID] int NOT NULL,
    [Description] nvarchar(max) NULL,
    [DisplayOrder] int NULL DEFAULT 0,
    [DisplayText] nvarchar(max) NULL,
    [Enforced] bit NULL DEFAULT 0,
    [Visible] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SlCheckInFields] PRIMARY KEY ([CheckInFieldID])
);
GO
CREATE TABLE [dbo].[SleGuestFields] (
    [CheckInFieldID] int NULL,
    [Description] nvarchar(max) NULL,
    [DisplayOrder] int NULL DEFAULT 0,
    [DisplayText] nvarchar(max) NULL,
    [Enforced] bit NULL DEFAULT 0,
    [Visible] bit NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[AccountsBase] (
    [AccountID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    [AccountTypeID] int NULL,
    CONSTRAINT [PK_AccountsBase] PRIMARY KEY ([AccountID])
);
GO
CREATE TABLE [dbo].[ContactsBase] (
    [ContactID] int NOT NULL,
    [StandardClientInfo] nvarchar(max) NULL,
    [Field1] nvarchar(255) NULL,
    [Field2] nvarchar(255) NULL,
    CONSTRAINT [PK_ContactsBase] PRIMARY KEY ([ContactID])
);
GO
CREATE TABLE [dbo].[GarletorCompanySources] (
    [CompanySourceID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorCompanySources] PRIMARY KEY ([CompanySourceID])
);
GO
CREATE TABLE [dbo].[GarletorContactTypes] (
    [ContactTypeID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorContactTypes] PRIMARY KEY ([ContactTypeID])
);
GO
CREATE TABLE [dbo].[GarletorDiscountReasons] (
    [DiscountReason] nvarchar(max) NULL,
    [DiscountReasonID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    CONSTRAINT [PK_GarletorDiscountReasons] PRIMARY KEY ([DiscountReasonID])
);
GO
CREATE TABLE [dbo].[GarletorFeePolicies] (
    [ActiveFrom] datetime NULL,
    [ActiveTo] datetime NULL,
    [ChannelPropertyID] int NULL,
    [FeePolicyID] int NOT NULL,
    [isActive] bit NULL DEFAULT 0,
    [IsPriorityPoints] bit NULL DEFAULT 0,
    [MinimumAmount] decimal(18,4) NULL DEFAULT 0,
    [PerOrderFees] decimal(18,4) NULL DEFAULT 0,
    [PerTicketFees] decimal(18,4) NULL DEFAULT 0,
    CONSTRAINT [PK_GarletorFeePolicies] PRIMARY KEY ([FeePolicyID])
);
GO
CREATE TABLE [dbo].[GarletorPOSVoidReasons] (
    [IsActive] bit NULL DEFAULT 0,
    [POSVoidReason] nvarchar(max) NULL,
    [POSVoidReasonID] int NOT NULL,
    CONSTRAINT [PK_GarletorPOSVoidReasons] PRIMARY KEY ([POSVoidReasonID])
);
GO
CREATE TABLE [dbo].[GarletorPurchaseOrderDetail] (
    [CancelledEmployeeID] int NULL,
    [OrderNumber] nvarchar(255) NULL
);
GO
CREATE TABLE [dbo].[GarletorStockSchedule] (
    [DateStockUpdated] datetime NULL,
    [ScheduleID] int NOT NULL,
    [StockListCreatedDateTime] datetime NULL,
    [StockTakenDateTime] datetime NULL,
    CONSTRAINT [PK_GarletorStockSchedule] PRIMARY KEY ([ScheduleID])
);
GO
CREATE TABLE [dbo].[GarletorStockTake] (
    [BalanceAvailable] decimal(18,4) NULL DEFAULT 0,
    [BalanceAvailCost] decimal(18,4) NULL DEFAULT 0,
    [CostPrice] decimal(18,4) NULL DEFAULT 0,
    [IsTransCreated] bit NULL DEFAULT 0,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [Reason] nvarchar(max) NULL,
    [ScheduleID] int NULL,
    [StockTakeDateTime] datetime NULL,
    [StorageAreaID] int NULL,
    [SubCategoryID] int NULL,
    [UnitsRecorded] decimal(18,4) NULL DEFAULT 0,
    [VarianceCost] decimal(18,4) NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[GarletorTransactionTypes] (
    [TransactionTypeID] int NOT NULL,
    [TransactionTypeName] nvarchar(255) NULL,
    CONSTRAINT [PK_GarletorTransactionTypes] PRIMARY KEY ([TransactionTypeID])
);
GO
CREATE TABLE [dbo].[Reservations] (
    [ReservationID] int NOT NULL,
    [ReservationNumber] nvarchar(255) NULL,
    CONSTRAINT [PK_Reservations] PRIMARY KEY ([ReservationID])
);
GO
CREATE TABLE [dbo].[SdCashups] (
    [CashupDate] datetime NULL,
    [CashupID] int NOT NULL,
    [UserID] int NULL,
    CONSTRAINT [PK_SdCashups] PRIMARY KEY ([CashupID])
);
GO
CREATE TABLE [dbo].[SdConferenceTypes] (
    [ConferenceTypeID] int NOT NULL,
    [ConfTypeName] nvarchar(255) NULL,
    CONSTRAINT [PK_SdConferenceTypes] PRIMARY KEY ([ConferenceTypeID])
);
GO
CREATE TABLE [dbo].[SdIntRates] (
    [IntRateID] int NOT NULL,
    CONSTRAINT [PK_SdIntRates] PRIMARY KEY ([IntRateID])
);
GO
CREATE TABLE [dbo].[SdlAutomatedCorrespondenceSent] (
    [AutomateID] int NULL,
    [ReservationID] int NULL
);
GO
CREATE TABLE [dbo].[SdlChangedRooms] (
    [DateChanged] datetime NULL,
    [NewProductID] int NULL,
    [OldProductID] int NULL,
    [ReservationID] int NULL
);
GO
CREATE TABLE [dbo].[SdlCompanySources] (
    [CompanySourceID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlCompanySources] PRIMARY KEY ([CompanySourceID])
);
GO
CREATE TABLE [dbo].[SdlConferenceMenuItems] (
    [ConferenceMenuItemID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlConferenceMenuItems] PRIMARY KEY ([ConferenceMenuItemID])
);
GO
CREATE TABLE [dbo].[SdlConferenceSetups] (
    [ConferenceSetupID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SdlConferenceSetups] PRIMARY KEY ([ConferenceSetupID])
);
GO
CREATE TABLE [dbo].[SdlContactTypes] (
    [ContactTypeID] int NOT NULL,
    [DataFlag] int NULL DEFAULT 0,
    [DisplayFlag] int NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SdlContactTypes] PRIMARY KEY ([ContactTypeID])
);
GO
CREATE TABLE [dbo].[SdlRevenue] (
    [ConfirmedAmount1] nvarchar(255) NULL,
    [ConfirmedAmount10] nvarchar(255) NULL,
    [ConfirmedAmount11] nvarchar(255) NULL,
    [ConfirmedAmount12] nvarchar(255) NULL,
    [ConfirmedAmount2] nvarchar(255) NULL,
    [ConfirmedAmount3] nvarchar(255) NULL,
    [ConfirmedAmount4] nvarchar(255) NULL,
    [ConfirmedAmount5] nvarchar(255) NULL,
    [ConfirmedAmount6] nvarchar(255) NULL,
    [ConfirmedAmount7] nvarchar(255) NULL,
    [ConfirmedAmount8] nvarchar(255) NULL,
    [ConfirmedAmount9] nvarchar(255) NULL,
    [ProvisionalAmount1] nvarchar(255) NULL,
    [ProvisionalAmount10] nvarchar(255) NULL,
    [ProvisionalAmount11] nvarchar(255) NULL,
    [ProvisionalAmount12] nvarchar(255) NULL,
    [ProvisionalAmount2] nvarchar(255) NULL,
    [ProvisionalAmount3] nvarchar(255) NULL,
    [ProvisionalAmount4] nvarchar(255) NULL,
    [ProvisionalAmount5] nvarchar(255) NULL,
    [ProvisionalAmount6] nvarchar(255) NULL,
    [ProvisionalAmount7] nvarchar(255) NULL,
    [ProvisionalAmount8] nvarchar(255) NULL,
    [ProvisionalAmount9] nvarchar(255) NULL,
    [RevenueDate] datetime NULL,
    [RevenueID] int NOT NULL,
    CONSTRAINT [PK_SdlRevenue] PRIMARY KEY ([RevenueID])
);
GO
CREATE TABLE [dbo].[SdlStockWarnings] (
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [StockWarningID] int NOT NULL,
    [WarningMessage] nvarchar(max) NULL,
    CONSTRAINT [PK_SdlStockWarnings] PRIMARY KEY ([StockWarningID])
);
GO
CREATE TABLE [dbo].[SdMealPeriods] (
    [MealPeriodID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    [StartTime] nvarchar(255) NULL,
    [EndTime] nvarchar(255) NULL,
    CONSTRAINT [PK_SdMealPeriods] PRIMARY KEY ([MealPeriodID])
);
GO
CREATE TABLE [dbo].[SdRateNames] (
    [ParentRateNameID] int NULL,
    [RateNameID] int NOT NULL,
    CONSTRAINT [PK_SdRateNames] PRIMARY KEY ([RateNameID])
);
GO
CREATE TABLE [dbo].[SdReservationTypes] (
    [ReservationTypeID] int NOT NULL,
    [ReservationTypeName] nvarchar(255) NULL,
    CONSTRAINT [PK_SdReservationTypes] PRIMARY KEY ([ReservationTypeID])
);
GO
CREATE TABLE [dbo].[SlCampaignStatuses] (
    [CampaignStatusID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SlCampaignStatuses] PRIMARY KEY ([CampaignStatusID])
);
GO
CREATE TABLE [dbo].[SlDependantTypes] (
    [DependantTypeID] int NOT NULL,
    [IsActive] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_SlDependantTypes] PRIMARY KEY ([DependantTypeID])
);
GO
CREATE TABLE [dbo].[SlTaskStatuses] (
    [IsActive] bit NULL DEFAULT 0,
    [TaskStatusID] int NOT NULL,
    CONSTRAINT [PK_SlTaskStatuses] PRIMARY KEY ([TaskStatusID])
);
GO
CREATE TABLE [dbo].[SlTaskTypes] (
    [IsActive] bit NULL DEFAULT 0,
    [TaskTypeID] int NOT NULL,
    CONSTRAINT [PK_SlTaskTypes] PRIMARY KEY ([TaskTypeID])
);
GO
CREATE TABLE [dbo].[SsSequences] (
    [NextValue] int NULL DEFAULT 0,
    [TableName] nvarchar(255) NOT NULL,
    CONSTRAINT [PK_SsSequences] PRIMARY KEY ([TableName])
);
GO
CREATE TABLE [dbo].[SxConferences] (
    [Cancel_UserID] int NULL,
    [CancelDate] datetime NULL,
    [CancelReason] nvarchar(max) NULL,
    [CompanyID] int NULL,
    [ConferenceTypeID] int NULL,
    [ContactID] int NULL,
    [DateArrival] datetime NULL,
    [DateDepart] datetime NULL,
    [GroupName] nvarchar(255) NULL,
    [NoPersons] nvarchar(255) NULL,
    [Other_AccountID] int NULL,
    [ProductID] int NULL,
    [ReferalID] int NULL,
    [ReservationID] int NULL,
    [VenueID] int NULL
);
GO
CREATE TABLE [dbo].[SdlMealCategory] (
    [MealCategoryID] int NOT NULL,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SdlMealCategory] PRIMARY KEY ([MealCategoryID])
);
GO
CREATE TABLE [dbo].[SdlSpecialities] (
    [SpecialityID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SdlSpecialities] PRIMARY KEY ([SpecialityID])
);
GO
CREATE TABLE [dbo].[SdlRequests] (
    [RequestID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SdlRequests] PRIMARY KEY ([RequestID])
);
GO
CREATE TABLE [dbo].[SdlVisitReasons] (
    [VisitReasonID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SdlVisitReasons] PRIMARY KEY ([VisitReasonID])
);
GO
CREATE TABLE [dbo].[SdlConferenceSetupTypes] (
    [ConferenceSetupTypeID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 0,
    CONSTRAINT [PK_SdlConferenceSetupTypes] PRIMARY KEY ([ConferenceSetupTypeID])
);
GO
CREATE TABLE [dbo].[SdlAutoCancelReservations] (
    [AutoCancelID] int NOT NULL,
    [ByCreatedDate] bit NULL DEFAULT 1,
    [WarningDays] int NULL DEFAULT 0,
    [WarningSMS] bit NULL DEFAULT 0,
    [WarningSubject] nvarchar(255) NULL,
    [WarningMessage] nvarchar(max) NULL,
    [WarningEmail] bit NULL DEFAULT 1,
    [CancelDays] int NULL DEFAULT 0,
    [CancelSMS] bit NULL DEFAULT 0,
    [CancelSubject] nvarchar(255) NULL,
    [CancelMessage] nvarchar(max) NULL,
    [CancelEmail] bit NULL DEFAULT 1,
    CONSTRAINT [PK_SdlAutoCancelReservations] PRIMARY KEY ([AutoCancelID])
);
GO

/* ===================== FUNCTIONS AND PROCEDURES ===================== */
/* ===================== FUNCTIONS ===================== */

-- Item number @Position (1-based) of the @Delimiter-separated list @String, as a one-column table.
-- Used as CAST((SELECT * FROM dbo.fnSplitString(Adultpp, ',', DAY(@Date))) AS MONEY): the per-day price of a month rate.
CREATE FUNCTION [dbo].[fnSplitString] (@String nvarchar(max), @Delimiter nchar(1), @Position int)
RETURNS @Output TABLE ([splitdata] nvarchar(max))
AS
BEGIN
    DECLARE @Start int = 1;
    DECLARE @End int;
    DECLARE @Index int = 1;
    IF @String IS NULL RETURN;
    WHILE @Start <= LEN(@String) + 1
    BEGIN
        SET @End = CHARINDEX(@Delimiter, @String, @Start);
        IF @End = 0 SET @End = LEN(@String) + 1;
        IF @Index = @Position
        BEGIN
            INSERT INTO @Output ([splitdata]) VALUES (LTRIM(RTRIM(SUBSTRING(@String, @Start, @End - @Start))));
            RETURN;
        END
        SET @Index = @Index + 1;
        SET @Start = @End + 1;
    END
    RETURN;
END
GO

-- 1 when the time @Time ('HH:mm[:ss]') falls in the period [@StartTime, @EndTime); periods may run past midnight.
CREATE FUNCTION [dbo].[fnTimeInPeriod] (@Time nvarchar(30), @StartTime nvarchar(30), @EndTime nvarchar(30))
RETURNS bit
AS
BEGIN
    DECLARE @Result bit = 0;
    IF @Time IS NULL OR @StartTime IS NULL OR @EndTime IS NULL RETURN 0;
    IF @StartTime <= @EndTime
    BEGIN
        IF @Time >= @StartTime AND @Time < @EndTime SET @Result = 1;
    END
    ELSE
    BEGIN
        IF @Time >= @StartTime OR @Time < @EndTime SET @Result = 1;
    END
    RETURN @Result;
END
GO

-- Stock balance as stored in the database (ml, mg or smallest sales units) converted to units of the product,
-- as GoodsOnHand.GetDbBalanceAsUnits does in C#.
CREATE FUNCTION [dbo].[GetStockBalanceAsUnits] (@ProductID int, @DbBalance decimal(18,4))
RETURNS decimal(18,4)
AS
BEGIN
    DECLARE @IsBulk bit, @MeasurementTypeID int, @SalesQuantity decimal(18,4), @IsSmall bit;
    DECLARE @Result decimal(18,4) = ISNULL(@DbBalance, 0);
    SELECT @IsBulk = ISNULL(IsBulkProduct, 0), @MeasurementTypeID = ISNULL(MeasurementTypeID, 0),
           @SalesQuantity = ISNULL(SalesQuantity, 0), @IsSmall = ISNULL(IsSmallProduct, 0)
    FROM SdlProducts WHERE ProductID = @ProductID;
    IF @IsBulk = 1
    BEGIN
        IF @MeasurementTypeID = 1 SET @Result = @Result / 1000;
        ELSE IF @MeasurementTypeID = 2 SET @Result = @Result / 1000000;
    END
    ELSE IF @SalesQuantity > 0 AND @IsSmall = 0
        SET @Result = @Result / @SalesQuantity;
    RETURN @Result;
END
GO

/* ===================== PROCEDURES ===================== */

-- Ledger transactions of a day-end (sales recon) for one ledger (LedgerType: 0 Deposit, 1 InHouse, 2 AR),
-- one row per transaction and section (LedgerSection: 0 Closing, 1 DepApplied, 2 DepReceived, 3 Sales, 4 Expenses,
-- 5 TransARCR, 6 TransARDR, 7 Payments, 8 Refunds), and the section totals and closing balance as OUTPUT parameters.
-- Ledger of a transaction: AR when invoiced (InvoiceID) or posted to debtors (Debtors_DayEnd);
-- Deposit when it is a payment on a reservation made before the guest arrived; otherwise InHouse.
CREATE PROCEDURE [dbo].[GetLedgerTransactions]
    @SalesReconID int,
    @PrevSalesReconID int,
    @LedgerType int,
    @DoVerify bit,
    @DoOnlyClosingBal bit,
    @ClosingBal decimal(18,2) OUTPUT,
    @TransferredtoARDR decimal(18,2) OUTPUT,
    @TransferredtoARCR decimal(18,2) OUTPUT,
    @Sales decimal(18,2) OUTPUT,
    @Expenses decimal(18,2) OUTPUT,
    @DepositsReceived decimal(18,2) OUTPUT,
    @DepositsApplied decimal(18,2) OUTPUT,
    @Payments decimal(18,2) OUTPUT,
    @Refunds decimal(18,2) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ReconDate datetime = (SELECT SalesReconDate FROM SdSalesRecon WHERE SalesReconID = @SalesReconID);
    DECLARE @PrevReconDate datetime = (SELECT SalesReconDate FROM SdSalesRecon WHERE SalesReconID = @PrevSalesReconID);
    IF @ReconDate IS NULL SET @ReconDate = GETDATE();
    IF @PrevReconDate IS NULL SET @PrevReconDate = '17530101';

    CREATE TABLE #L (
        Section int, TransactionID int, ReservationID int, PaymentTypeID int, ExpenseTypeID int, ReconID int, FromSalesReconID int,
        DateEffective datetime, Amount decimal(18,2), Comments nvarchar(255), Reversed_ReconID int, IsRefund bit, PayTypeDescription nvarchar(255),
        ToSalesReconID int, Refund_TransactionID int, Cancellation_TransactionID int, LedgerTypeID int, OrigTranResID int, Refunded decimal(18,2),
        ProductID int, AccountID int, ContactID int, LevyID int, LevySource_TransactionID int, DateCreated datetime, RefundedAmount decimal(18,2),
        RefundedNowAmount decimal(18,2), OrigTranEffectiveDate datetime, OrigTranAmount decimal(18,2), BankDate datetime);

    -- every transaction posted up to this day-end, with its ledger
    CREATE TABLE #T (TransactionID int, LedgerTypeID int, IsPayment bit, IsRefund bit, Amount decimal(18,2), SalesReconID int, Reversed_SalesReconID int, DateArrival datetime);
    INSERT INTO #T (TransactionID, LedgerTypeID, IsPayment, IsRefund, Amount, SalesReconID, Reversed_SalesReconID, DateArrival)
    SELECT T.TransactionID,
           CASE WHEN T.InvoiceID IS NOT NULL OR ISNULL(T.Debtors_DayEnd, 0) > 0 THEN 2
                WHEN T.PaymentTypeID IS NOT NULL AND T.ReservationID IS NOT NULL AND R.DateArrival > @ReconDate THEN 0
                ELSE 1 END,
           CASE WHEN T.PaymentTypeID IS NOT NULL THEN 1 ELSE 0 END,
           CASE WHEN T.Refund_TransactionID IS NOT NULL THEN 1 ELSE 0 END,
           ISNULL(T.Amount, 0), T.SalesReconID, T.Reversed_SalesReconID, R.DateArrival
    FROM SdTransactions T
    LEFT JOIN SdReservations R ON R.ReservationID = T.ReservationID
    WHERE T.SalesReconID IS NOT NULL AND T.SalesReconID <= @SalesReconID;

    SET @ClosingBal = ISNULL((SELECT SUM(Amount) FROM #T WHERE LedgerTypeID = @LedgerType
                               AND (Reversed_SalesReconID IS NULL OR Reversed_SalesReconID > @SalesReconID)), 0);

    IF ISNULL(@DoOnlyClosingBal, 0) = 0
    BEGIN
        INSERT INTO #L
        SELECT CASE
                 WHEN X.LedgerTypeID = 0 THEN 2
                 WHEN @LedgerType = 0 AND X.LedgerTypeID <> 0 THEN 1
                 WHEN @LedgerType = 2 AND X.LedgerTypeID = 2 AND T.InvoiceID IS NOT NULL AND T.PaymentTypeID IS NULL AND ISNULL(T.Amount, 0) >= 0 THEN 6
                 WHEN @LedgerType = 2 AND X.LedgerTypeID = 2 AND T.InvoiceID IS NOT NULL AND T.PaymentTypeID IS NULL THEN 5
                 WHEN T.PaymentTypeID IS NOT NULL AND T.Refund_TransactionID IS NOT NULL THEN 8
                 WHEN T.PaymentTypeID IS NOT NULL THEN 7
                 WHEN T.ExpenseTypeID IS NOT NULL THEN 4
                 ELSE 3 END,
               T.TransactionID, T.ReservationID, T.PaymentTypeID, T.ExpenseTypeID, T.SalesReconID, @PrevSalesReconID,
               T.DateEffective,
               CASE WHEN T.Reversed_SalesReconID = @SalesReconID THEN -ISNULL(T.Amount, 0) ELSE ISNULL(T.Amount, 0) END,
               LEFT(CAST(T.Comments AS nvarchar(max)), 255), T.Reversed_SalesReconID, X.IsRefund, PT.Name,
               @SalesReconID, T.Refund_TransactionID, T.Cancellation_TransactionID, X.LedgerTypeID, O.ReservationID,
               CASE WHEN T.Refunded = 1 THEN ISNULL(T.RefundAmount, 0) ELSE 0 END,
               T.ProductID, T.AccountID, T.ContactID, T.LevyID, T.LevySource_TransactionID, T.DateCreated,
               ISNULL(T.RefundAmount, 0),
               CASE WHEN T.LastRefunded > @PrevReconDate AND T.LastRefunded <= @ReconDate THEN ISNULL(T.RefundAmount, 0) ELSE 0 END,
               O.DateEffective, O.Amount, T.BankDate
        FROM #T X
        INNER JOIN SdTransactions T ON T.TransactionID = X.TransactionID
        LEFT JOIN SdTransactions O ON O.TransactionID = T.Refund_TransactionID
        LEFT JOIN SdlPaymentTypes PT ON PT.PaymentTypeID = T.PaymentTypeID
        WHERE (X.SalesReconID = @SalesReconID OR X.Reversed_SalesReconID = @SalesReconID)
          AND (X.LedgerTypeID = @LedgerType
               OR (@LedgerType = 0 AND X.IsPayment = 1 AND X.DateArrival > @PrevReconDate AND X.DateArrival <= @ReconDate AND X.LedgerTypeID = 1));
        -- deposits applied: deposits received on earlier day-ends whose guests arrived during this day-end
        IF @LedgerType = 0
            INSERT INTO #L
            SELECT 1, T.TransactionID, T.ReservationID, T.PaymentTypeID, T.ExpenseTypeID, T.SalesReconID, @PrevSalesReconID, T.DateEffective,
                   -ISNULL(T.Amount, 0), LEFT(CAST(T.Comments AS nvarchar(max)), 255), T.Reversed_SalesReconID, 0, PT.Name, @SalesReconID,
                   T.Refund_TransactionID, T.Cancellation_TransactionID, 0, T.ReservationID, 0, T.ProductID, T.AccountID, T.ContactID, T.LevyID,
                   T.LevySource_TransactionID, T.DateCreated, ISNULL(T.RefundAmount, 0), 0, T.DateEffective, T.Amount, T.BankDate
            FROM SdTransactions T
            INNER JOIN SdReservations R ON R.ReservationID = T.ReservationID
            LEFT JOIN SdlPaymentTypes PT ON PT.PaymentTypeID = T.PaymentTypeID
            WHERE T.PaymentTypeID IS NOT NULL AND T.SalesReconID < @SalesReconID
              AND T.Reversed_SalesReconID IS NULL AND T.InvoiceID IS NULL
              AND R.DateArrival > @PrevReconDate AND R.DateArrival <= @ReconDate;
    END

    SET @Sales = ISNULL((SELECT SUM(Amount) FROM #L WHERE Section = 3), 0);
    SET @Expenses = ISNULL((SELECT SUM(Amount) FROM #L WHERE Section = 4), 0);
    SET @TransferredtoARCR = ISNULL((SELECT SUM(Amount) FROM #L WHERE Section = 5), 0);
    SET @TransferredtoARDR = ISNULL((SELECT SUM(Amount) FROM #L WHERE Section = 6), 0);
    SET @Payments = ISNULL((SELECT SUM(Amount) FROM #L WHERE Section = 7), 0);
    SET @Refunds = ISNULL((SELECT SUM(Amount) FROM #L WHERE Section = 8), 0);
    SET @DepositsReceived = ISNULL((SELECT SUM(Amount) FROM #L WHERE Section = 2), 0);
    SET @DepositsApplied = ISNULL((SELECT SUM(Amount) FROM #L WHERE Section = 1), 0);

    SELECT Section, TransactionID, ReservationID, PaymentTypeID, ExpenseTypeID, ReconID, FromSalesReconID, DateEffective, Amount, Comments,
           Reversed_ReconID, IsRefund, PayTypeDescription, ToSalesReconID, Refund_TransactionID, Cancellation_TransactionID, LedgerTypeID,
           OrigTranResID, Refunded, ProductID, AccountID, ContactID, LevyID, LevySource_TransactionID, DateCreated, RefundedAmount,
           RefundedNowAmount, OrigTranEffectiveDate, OrigTranAmount, BankDate
    FROM #L
    ORDER BY TransactionID, Section;

    DROP TABLE #L;
    DROP TABLE #T;
END
GO

-- Transactions of the day-ends @StartSalesReconID..@SalesReconID (or reversed in them) with their GL mapping, for the
-- accounting summary / export (columns as GarletorMonthEnds reads them, 0..45; 43..45: the refunded transaction was a
-- deposit (a reservation payment dated after the day-end it was closed in), the change date, the refunded transaction's
-- accounting-system GUID from its SdlPastelMappings row).
CREATE PROCEDURE [dbo].[GetAccountingSummaryTransactions]
    @StartSalesReconID int,
    @SalesReconID int,
    @LedgerID int,
    @ReportType int,
    @PrevSalesReconDate datetime,
    @SalesReconDate datetime
AS
BEGIN
    SET NOCOUNT ON;
    SELECT T.TransactionID, T.ReservationID, T.PaymentTypeID, T.ExpenseTypeID, T.SalesReconID, T.Debtors_DayEnd,
           T.DateEffective, T.Amount, T.Comments, T.Reversed_SalesReconID,
           CASE WHEN T.Refund_TransactionID IS NOT NULL THEN 1 ELSE 0 END AS IsRefund,
           PT.Name AS PaymentTypeName,
           T.InHouse_DayEnd, T.Refund_TransactionID, T.Cancellation_TransactionID,
           O.Debtors_DayEnd AS OrigTranDebtorsDayEnd, O.SalesReconID AS OrigTranReconID, T.Refunded,
           T.ProductID, T.AccountID, T.ContactID, T.LevyID, T.LevySource_TransactionID, T.DateCreated,
           T.RefundAmount AS RefundedAmount,
           CASE WHEN T.LastRefunded > @PrevSalesReconDate AND T.LastRefunded <= @SalesReconDate THEN T.RefundAmount ELSE 0 END AS RefundedNowAmount,
           O.DateEffective AS OrigTranEffectiveDate, O.Amount AS OrigTranAmount,
           G.GLAccount AS GLCode, G.GLAccountDescription AS GLDescription,
           CASE WHEN T.AccountID IS NOT NULL THEN A.Name ELSE LTRIM(ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '')) END AS Name,
           T.CreditNoteID, T.CreditNotePaid, T.ReturnedDate,
           T.Tax1 AS TaxAmount, T.Tax1Perc AS TaxPercentage, T.Tax1_TaxID AS TaxID, T.BankDate, T.InvoiceID, T.POSRevenueID,
           T.MonthEndID, O.Reversed_SalesReconID AS OrigTranReverseReconID, OS.SalesReconDate AS OrigTranCloseDate,
           CAST(CASE WHEN O.ReservationID IS NOT NULL AND O.PaymentTypeID IS NOT NULL
                      AND O.DateEffective > ISNULL(OS.SalesReconDate, @PrevSalesReconDate) THEN 1 ELSE 0 END AS bit) AS OrigTranIsDeposit,
           T.DateChanged,
           (SELECT TOP 1 PM.InternalGUID FROM SdlPastelMappings PM WHERE PM.TransactionID = O.TransactionID ORDER BY PM.MappingID) AS OrigTranGUID
    FROM SdTransactions T
    LEFT JOIN SdTransactions O ON O.TransactionID = T.Refund_TransactionID
    LEFT JOIN SdSalesRecon OS ON OS.SalesReconID = O.SalesReconID
    LEFT JOIN SdlPaymentTypes PT ON PT.PaymentTypeID = T.PaymentTypeID
    LEFT JOIN SdAccounts A ON A.AccountID = T.AccountID
    LEFT JOIN SdContacts C ON C.ContactID = T.ContactID
    OUTER APPLY (SELECT TOP 1 GL.GLAccount, GL.GLAccountDescription FROM SdlGLCodes GL
                 WHERE (T.PaymentTypeID IS NOT NULL AND GL.PaymentTypeID = T.PaymentTypeID)
                    OR (T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NOT NULL AND GL.ExpenseTypeID = T.ExpenseTypeID)
                    OR (T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.LevyID IS NOT NULL AND GL.LevyID = T.LevyID)
                    OR (T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.LevyID IS NULL AND (GL.ProductID = T.ProductID OR GL.CategoryID = T.CategoryID))
                 ORDER BY CASE WHEN GL.ProductID = T.ProductID THEN 0 ELSE 1 END) G
    WHERE ((T.SalesReconID BETWEEN @StartSalesReconID AND @SalesReconID)
           OR (T.Reversed_SalesReconID BETWEEN @StartSalesReconID AND @SalesReconID))
      AND (ISNULL(@LedgerID, 0) = 0
           OR (@LedgerID = 2 AND (T.InvoiceID IS NOT NULL OR ISNULL(T.Debtors_DayEnd, 0) > 0))
           OR (@LedgerID = 1 AND T.InvoiceID IS NULL AND ISNULL(T.Debtors_DayEnd, 0) = 0))
    ORDER BY T.SalesReconID, T.TransactionID;
END
GO

-- Recomputes the ledger closing balances stored on the day-ends from @SalesReconID on (-2: all day-ends).
-- With @DoReset the opening balance of the first day-end is set to @OpeningBalance / @DebtorLedgerOpening first.
CREATE PROCEDURE [dbo].[UpdateReconBalances]
    @DoReset bit,
    @SalesReconID int,
    @DebtorLedgerOpening decimal(18,4),
    @OpeningBalance decimal(18,4)
AS
BEGIN
    DECLARE @FirstID int = CASE WHEN @SalesReconID IS NULL OR @SalesReconID < 0 THEN (SELECT MIN(SalesReconID) FROM SdSalesRecon) ELSE @SalesReconID END;
    DECLARE @ID int = @FirstID;
    DECLARE @Open decimal(18,4), @DebtOpen decimal(18,4), @Move decimal(18,4), @DebtMove decimal(18,4), @Date datetime;
    IF @FirstID IS NULL RETURN;
    IF @DoReset = 1
        UPDATE SdSalesRecon SET OpeningBalance = @OpeningBalance, DebtorLedger_Opening = @DebtorLedgerOpening WHERE SalesReconID = @FirstID;
    WHILE @ID IS NOT NULL
    BEGIN
        SELECT @Open = ISNULL(OpeningBalance, 0), @DebtOpen = ISNULL(DebtorLedger_Opening, 0), @Date = SalesReconDate FROM SdSalesRecon WHERE SalesReconID = @ID;
        SET @Move = ISNULL((SELECT SUM(CASE WHEN Reversed_SalesReconID = @ID THEN -ISNULL(Amount, 0) ELSE ISNULL(Amount, 0) END)
                            FROM SdTransactions WHERE (SalesReconID = @ID OR Reversed_SalesReconID = @ID)
                              AND InvoiceID IS NULL AND ISNULL(Debtors_DayEnd, 0) = 0), 0);
        SET @DebtMove = ISNULL((SELECT SUM(CASE WHEN Reversed_SalesReconID = @ID THEN -ISNULL(Amount, 0) ELSE ISNULL(Amount, 0) END)
                            FROM SdTransactions WHERE (SalesReconID = @ID OR Reversed_SalesReconID = @ID)
                              AND (InvoiceID IS NOT NULL OR ISNULL(Debtors_DayEnd, 0) > 0)), 0);
        UPDATE SdSalesRecon
           SET ClosingBalance = @Open + @Move,
               DebtorLedger_Closing = @DebtOpen + @DebtMove,
               DepositLedger_Closing = ISNULL((SELECT SUM(ISNULL(T.Amount, 0)) FROM SdTransactions T INNER JOIN SdReservations R ON R.ReservationID = T.ReservationID
                                               WHERE T.PaymentTypeID IS NOT NULL AND T.SalesReconID <= @ID AND T.Reversed_SalesReconID IS NULL
                                                 AND T.InvoiceID IS NULL AND R.DateArrival > @Date), 0),
               InHouseLedger_Closing = @Open + @Move
         WHERE SalesReconID = @ID;
        SET @ID = (SELECT MIN(SalesReconID) FROM SdSalesRecon WHERE SalesReconID > @ID);
        IF @ID IS NOT NULL
            UPDATE SdSalesRecon SET OpeningBalance = @Open + @Move, DebtorLedger_Opening = @DebtOpen + @DebtMove WHERE SalesReconID = @ID;
    END
END
GO

-- Recomputes the stock on hand (SdlGoodsOnHand batches) of a product in a storage area: the total of all batches is
-- kept and laid over the batches first-in-first-out, i.e. the newest receipts hold the remaining stock; adjustment rows
-- (no units received) are settled to 0. Returns the rows updated.
CREATE PROCEDURE [dbo].[RecalcStockOnHand]
    @ProductID int,
    @StorageAreaID int
AS
BEGIN
    DECLARE @Total decimal(18,4) = ISNULL((SELECT SUM(ISNULL(BalanceAvail, 0)) FROM SdlGoodsOnHand WHERE ProductID = @ProductID AND StorageAreaID = @StorageAreaID), 0);
    DECLARE @Remaining decimal(18,4) = @Total;
    DECLARE @GoodsID int, @Units decimal(18,4), @Give decimal(18,4), @NewestID int;
    CREATE TABLE #B (GoodsID int, Units decimal(18,4), NewBal decimal(18,4), Done bit);
    INSERT INTO #B (GoodsID, Units, NewBal, Done)
    SELECT GoodsID, ISNULL(NumUnitsReceived, 0) + ISNULL(NumUnitsTransferred, 0), 0, 0
    FROM SdlGoodsOnHand WHERE ProductID = @ProductID AND StorageAreaID = @StorageAreaID;
    SET @NewestID = (SELECT TOP 1 G.GoodsID FROM SdlGoodsOnHand G INNER JOIN #B B ON B.GoodsID = G.GoodsID
                     WHERE B.Units > 0 ORDER BY G.DateTimeReceived DESC, G.GoodsID DESC);
    IF @NewestID IS NULL
        SET @NewestID = (SELECT TOP 1 GoodsID FROM SdlGoodsOnHand WHERE ProductID = @ProductID AND StorageAreaID = @StorageAreaID ORDER BY DateTimeReceived DESC, GoodsID DESC);
    WHILE @Remaining > 0
    BEGIN
        SET @GoodsID = NULL;
        SELECT TOP 1 @GoodsID = B.GoodsID, @Units = B.Units FROM #B B INNER JOIN SdlGoodsOnHand G ON G.GoodsID = B.GoodsID
        WHERE B.Done = 0 AND B.Units > 0 ORDER BY G.DateTimeReceived DESC, G.GoodsID DESC;
        IF @GoodsID IS NULL BREAK;
        SET @Give = CASE WHEN @Units < @Remaining THEN @Units ELSE @Remaining END;
        UPDATE #B SET NewBal = @Give, Done = 1 WHERE GoodsID = @GoodsID;
        SET @Remaining = @Remaining - @Give;
    END
    -- more stock than received (or a negative balance): it stays on the newest batch
    IF @Remaining <> 0 AND @NewestID IS NOT NULL
        UPDATE #B SET NewBal = NewBal + @Remaining WHERE GoodsID = @NewestID;
    UPDATE G SET BalanceAvail = B.NewBal
    FROM SdlGoodsOnHand G INNER JOIN #B B ON B.GoodsID = G.GoodsID;
    DROP TABLE #B;
END
GO

-- Changes a tax rate from @Date: updates the tax (and its long-stay rule percentage) and re-taxes the transactions
-- effective from @Date that carry this tax. Returns 'Success', or 'No Tax' when the tax does not exist.
CREATE PROCEDURE [dbo].[ChangeVat]
    @Date datetime,
    @TaxID int,
    @TaxPerc float,
    @LongTaxPerc float,
    @ReturnValue nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM SdlTaxes WHERE TaxID = @TaxID)
    BEGIN
        SELECT 'No Tax' AS ReturnValue;
        RETURN;
    END
    UPDATE SdlTaxes SET Percentage = @TaxPerc, RulePercentage = CASE WHEN RuleActive = 1 THEN @LongTaxPerc ELSE RulePercentage END WHERE TaxID = @TaxID;
    UPDATE SdTransactions
       SET Tax1Perc = CASE WHEN IsLongStay = 1 THEN @LongTaxPerc ELSE @TaxPerc END,
           Tax1 = ROUND(ISNULL(Amount, 0) - ISNULL(Amount, 0) / (1 + (CASE WHEN IsLongStay = 1 THEN @LongTaxPerc ELSE @TaxPerc END) / 100.0), 2)
     WHERE Tax1_TaxID = @TaxID AND DateEffective >= @Date AND SalesReconID IS NULL;
    SELECT 'Success' AS ReturnValue;
END
GO

-- Cancellation fees (transactions on cancelled reservations) from @StartDate that are not on an invoice.
CREATE PROCEDURE [dbo].[UnInvoicedCancellationFees]
    @StartDate datetime
AS
BEGIN
    SET NOCOUNT ON;
    SELECT T.TransactionID, T.ReservationID, ISNULL(T.AccountID, R.Agent_AccountID) AS AccountID, ISNULL(T.ContactID, R.ContactID) AS ContactID, T.DateEffective
    FROM SdTransactions T
    INNER JOIN SdReservations R ON R.ReservationID = T.ReservationID
    WHERE R.CancelDate IS NOT NULL AND T.PaymentTypeID IS NULL AND T.InvoiceID IS NULL AND T.Reversed_SalesReconID IS NULL
      AND T.DateEffective >= @StartDate
      AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WHERE X.TransactionID = T.TransactionID AND ISNULL(X.IsCancelled, 0) = 0)
    ORDER BY T.ReservationID, T.DateEffective;
END
GO

-- All cancellation fees not yet on an invoice.
CREATE PROCEDURE [dbo].[UnInvoicedCanFees]
AS
BEGIN
    SET NOCOUNT ON;
    SELECT T.TransactionID, T.ReservationID, ISNULL(T.AccountID, R.Agent_AccountID) AS AccountID, ISNULL(T.ContactID, R.ContactID) AS ContactID, R.DateArrival
    FROM SdTransactions T
    INNER JOIN SdReservations R ON R.ReservationID = T.ReservationID
    WHERE R.CancelDate IS NOT NULL AND T.PaymentTypeID IS NULL AND T.InvoiceID IS NULL AND T.Reversed_SalesReconID IS NULL
      AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WHERE X.TransactionID = T.TransactionID AND ISNULL(X.IsCancelled, 0) = 0)
    ORDER BY T.ReservationID, T.DateEffective;
END
GO

-- POS sales (on a POS tab, no reservation) between @StartDate and @EndDate that are not on an invoice.
CREATE PROCEDURE [dbo].[UnInvoicedPOSTrans]
    @StartDate datetime,
    @EndDate datetime
AS
BEGIN
    SET NOCOUNT ON;
    SELECT T.TransactionID, T.PosTabID, CAST(T.POSReceipt AS nvarchar(255)) AS POSReceipt, T.DateEffective
    FROM SdTransactions T
    WHERE T.PosTabID IS NOT NULL AND T.ReservationID IS NULL AND T.InvoiceID IS NULL AND T.Reversed_SalesReconID IS NULL
      AND T.DateEffective >= @StartDate AND T.DateEffective < DATEADD(day, 1, @EndDate)
      AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WHERE X.TransactionID = T.TransactionID AND ISNULL(X.IsCancelled, 0) = 0)
    ORDER BY T.PosTabID, T.DateEffective;
END
GO

-- Charges of departed (checked-out) reservations up to @InvoiceDate that are not on an invoice.
CREATE PROCEDURE [dbo].[UnInvoicedTrans]
    @InvoiceDate datetime
AS
BEGIN
    SET NOCOUNT ON;
    SELECT T.TransactionID, T.ReservationID, ISNULL(T.AccountID, R.Agent_AccountID) AS AccountID, ISNULL(T.ContactID, R.ContactID) AS ContactID, T.DateEffective
    FROM SdTransactions T
    INNER JOIN SdReservations R ON R.ReservationID = T.ReservationID
    WHERE R.CancelDate IS NULL AND R.DateDepart <= @InvoiceDate AND T.InvoiceID IS NULL AND T.Reversed_SalesReconID IS NULL
      AND T.PaymentTypeID IS NULL AND T.DateEffective < DATEADD(day, 1, @InvoiceDate)
      AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WHERE X.TransactionID = T.TransactionID AND ISNULL(X.IsCancelled, 0) = 0)
    ORDER BY T.ReservationID, T.DateEffective;
END
GO

-- 1 when lookup data the cache holds (products, product types, rate names) changed after @LastChecked.
CREATE PROCEDURE [dbo].[MustReloadCache]
    @LastChecked datetime
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM SdlProducts WHERE DateCreated > @LastChecked OR DeactivatedDate > @LastChecked OR CostPriceDate > @LastChecked)
       OR EXISTS (SELECT 1 FROM SdlProductTypes WHERE DateCreated > @LastChecked OR DisplayDateTime > @LastChecked)
       OR EXISTS (SELECT 1 FROM SdlRateNames WHERE HasChanged = 1)
        SELECT CAST(1 AS bit) AS MustReload;
    ELSE
        SELECT CAST(0 AS bit) AS MustReload;
END
GO

-- Makes the online-ordering product list match the products sold on the terminal's categories, priced from the rate.
CREATE PROCEDURE [dbo].[SetOnlineOrderingProducts]
    @TerminalID int,
    @RateNameID int
AS
BEGIN
    UPDATE OnlineOrderingSetup SET TerminalID = @TerminalID, RateNameID = @RateNameID;
    UPDATE O SET IsActive = 0
    FROM OnlineOrderingProducts O
    WHERE NOT EXISTS (SELECT 1 FROM SdlProducts P WHERE P.ProductID = O.ProductID AND P.IsActive = 1 AND ISNULL(P.OnlineOrdering, 0) = 1);
    INSERT INTO OnlineOrderingProducts (ProductID, ProductName, ProductDescription, Price, SalesProductTypeID, SalesSubCategoryID, HasModifier, SelectOnlyOneModifier, IsActive, ImageID)
    SELECT P.ProductID, P.Name, P.Description, ISNULL(P.Price, 0), SC.SalesProductTypeID, SC.SalesSubCategoryID, 0, 0, 1, P.Image1ID
    FROM SdlProducts P
    OUTER APPLY (SELECT TOP 1 S.SalesProductTypeID, S.SalesSubCategoryID FROM SxSalesCategoryProducts S WHERE S.ProductID = P.ProductID) SC
    WHERE P.IsActive = 1 AND ISNULL(P.OnlineOrdering, 0) = 1
      AND NOT EXISTS (SELECT 1 FROM OnlineOrderingProducts O WHERE O.ProductID = P.ProductID);
    UPDATE O SET IsActive = 1, ProductName = P.Name, Price = ISNULL(P.Price, O.Price)
    FROM OnlineOrderingProducts O INNER JOIN SdlProducts P ON P.ProductID = O.ProductID
    WHERE P.IsActive = 1 AND ISNULL(P.OnlineOrdering, 0) = 1;
END
GO

-- Next internal purchase-order number: one more than the highest numeric InternalOrderNumber, as text.
CREATE PROCEDURE [dbo].[GenerateNewInternalOrderNumber]
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Max int = ISNULL((SELECT MAX(CAST(InternalOrderNumber AS int)) FROM SdlPurchaseOrderHeader
                               WHERE ISNUMERIC(InternalOrderNumber) = 1 AND LEN(InternalOrderNumber) < 10), 0);
    SELECT CAST(@Max + 1 AS nvarchar(20)) AS InternalOrderNumber;
END
GO

-- Rate data check: month rates of deleted rate names are removed, month rates follow the rate name's active flag,
-- and the rate names are marked as processed. Returns the rows changed.
CREATE PROCEDURE [dbo].[FixRates]
AS
BEGIN
    DELETE FROM SdMonthRates WHERE RateNameID IS NOT NULL AND NOT EXISTS (SELECT 1 FROM SdlRateNames RN WHERE RN.RateNameID = SdMonthRates.RateNameID);
    UPDATE MR SET IsActive = RN.IsActive
    FROM SdMonthRates MR INNER JOIN SdlRateNames RN ON RN.RateNameID = MR.RateNameID
    WHERE ISNULL(MR.IsActive, 0) <> ISNULL(RN.IsActive, 0);
    UPDATE SdlRateNames SET HasChanged = 0 WHERE HasChanged = 1;
END
GO

-- Removes inactive products that nothing refers to (transactions, reservations, stock). Returns the rows deleted.
CREATE PROCEDURE [dbo].[DeleteProducts]
AS
BEGIN
    DELETE FROM SdlProducts
    WHERE ISNULL(IsActive, 0) = 0
      AND NOT EXISTS (SELECT 1 FROM SdTransactions T WHERE T.ProductID = SdlProducts.ProductID)
      AND NOT EXISTS (SELECT 1 FROM SdReservations R WHERE R.ProductID = SdlProducts.ProductID)
      AND NOT EXISTS (SELECT 1 FROM SdlGoodsOnHand G WHERE G.ProductID = SdlProducts.ProductID);
END
GO

-- Clears the SymmetricDS replication backlog.
CREATE PROCEDURE [dbo].[DeleteReplication]
AS
BEGIN
    DELETE FROM sym_outgoing_batch;
END
GO

-- Links contacts to the accounts that name them as their contact.
CREATE PROCEDURE [dbo].[LinkContacts]
AS
BEGIN
    UPDATE C SET AccountID = A.AccountID
    FROM SdContacts C INNER JOIN SdAccounts A ON A.ContactID = C.ContactID
    WHERE C.AccountID IS NULL;
END
GO

-- The schema has no foreign-key constraints; there is nothing to drop before a script run.
CREATE PROCEDURE [dbo].[MetaDropConstraints]
AS
BEGIN
    SET NOCOUNT ON;
    RETURN 0;
END
GO

-- Rooms occupied per night from @StartDate to @EndDate for one product (@ProdID) or all products of a type
-- (@ProdTypeID): column 0 = rooms booked now; with @Avail, column 1 = of those, booked on or before @CompareDate,
-- column 2 = booked on or before @CompareDate but cancelled since. @ExcludeBlocked leaves out blocked/out-of-service
-- bookings (reservation type code 'B' / status code 'B').
CREATE PROCEDURE [dbo].[AvailProductsReport]
    @StartDate datetime,
    @EndDate datetime,
    @Avail bit = 0,
    @ExcludeBlocked bit = 0,
    @CompareDate datetime = NULL,
    @ProdTypeID int = NULL,
    @ProdID int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @D datetime = CAST(CONVERT(char(8), @StartDate, 112) AS datetime);
    CREATE TABLE #Days (Night datetime, Booked int, BookedThen int, CancelledSince int);
    WHILE @D <= @EndDate
    BEGIN
        INSERT INTO #Days (Night, Booked, BookedThen, CancelledSince)
        SELECT @D,
               ISNULL(SUM(CASE WHEN R.CancelDate IS NULL AND ISNULL(R.IsActive, 1) = 1 THEN 1 ELSE 0 END), 0),
               ISNULL(SUM(CASE WHEN R.CancelDate IS NULL AND ISNULL(R.IsActive, 1) = 1 AND R.DateCreated <= ISNULL(@CompareDate, R.DateCreated) THEN 1 ELSE 0 END), 0),
               ISNULL(SUM(CASE WHEN R.CancelDate IS NOT NULL AND R.DateCreated <= ISNULL(@CompareDate, R.DateCreated) AND R.CancelDate > ISNULL(@CompareDate, R.CancelDate) THEN 1 ELSE 0 END), 0)
        FROM SdReservations R
        INNER JOIN SdlProducts P ON P.ProductID = R.ProductID
        LEFT JOIN SdlReservationTypes RT ON RT.ReservationTypeID = R.ReservationTypeID
        LEFT JOIN SdlReservationStatuses RS ON RS.ReservationStatusID = R.ReservationStatusID
        WHERE R.DateArrival < DATEADD(day, 1, @D) AND R.DateDepart > @D
          AND ((@ProdID IS NOT NULL AND @ProdID > 0 AND R.ProductID = @ProdID) OR ((@ProdID IS NULL OR @ProdID <= 0) AND P.ProductTypeID = @ProdTypeID))
          AND (ISNULL(@ExcludeBlocked, 0) = 0 OR (ISNULL(RT.Code, '') <> 'B' AND ISNULL(RS.Code, '') <> 'B'));
        SET @D = DATEADD(day, 1, @D);
    END
    IF ISNULL(@Avail, 0) = 1
        SELECT Booked, BookedThen, CancelledSince FROM #Days ORDER BY Night;
    ELSE
        SELECT Booked FROM #Days ORDER BY Night;
    DROP TABLE #Days;
END
GO

-- As AvailProductsReport for all rooms of the product type @ProdTypeID.
CREATE PROCEDURE [dbo].[AvailProductTypesReport]
    @StartDate datetime,
    @EndDate datetime,
    @Avail bit = 0,
    @ExcludeBlocked bit = 0,
    @CompareDate datetime = NULL,
    @ProdTypeID int = NULL,
    @ProdID int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    EXEC [dbo].[AvailProductsReport] @StartDate, @EndDate, @Avail, @ExcludeBlocked, @CompareDate, @ProdTypeID, NULL;
END
GO

-- Revenue of a day-end, month-to-date and year-to-date per GL code / revenue category, with and without tax.
CREATE PROCEDURE [dbo].[DailyRevenue]
    @IncludeTax bit = 1,
    @PreviousDayEndID int = NULL,
    @SelectedDayEndID int = NULL,
    @SelectedDayEndDate datetime = NULL,
    @PreviousDayEndDate datetime = NULL,
    @StartDate datetime = NULL,
    @GlCode nvarchar(255) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    -- With @StartDate only: the first day-end of the period (month/year to date) before the selected one.
    IF @SelectedDayEndID IS NULL AND @StartDate IS NOT NULL
    BEGIN
        SELECT ISNULL(MAX(SalesReconID), 0) AS PreviousDayEndID FROM SdSalesRecon WHERE SalesReconDate < @StartDate;
        RETURN;
    END
    SELECT PT.ProductTypeID, PT.Name AS ProductType, ISNULL(G.GLAccount, '') AS GLCode, ISNULL(G.GLAccountDescription, '') AS GLDescription,
           SUM(CASE WHEN ISNULL(@IncludeTax, 1) = 1 THEN ISNULL(T.Amount, 0) ELSE ISNULL(T.Amount, 0) - ISNULL(T.Tax1, 0) END) AS Revenue,
           SUM(ISNULL(T.Tax1, 0)) AS Tax,
           SUM(ISNULL(T.Quantity, 0)) AS Quantity
    FROM SdTransactions T
    INNER JOIN SdlProducts P ON P.ProductID = T.ProductID
    INNER JOIN SdlProductTypes PT ON PT.ProductTypeID = P.ProductTypeID
    LEFT JOIN SdlGLCodes G ON G.ProductID = T.ProductID
    WHERE T.PaymentTypeID IS NULL AND T.Reversed_SalesReconID IS NULL
      AND T.SalesReconID > ISNULL(@PreviousDayEndID, 0) AND T.SalesReconID <= ISNULL(@SelectedDayEndID, 2147483647)
      AND (@GlCode IS NULL OR @GlCode = '' OR G.GLAccount = @GlCode)
    GROUP BY PT.ProductTypeID, PT.Name, G.GLAccount, G.GLAccountDescription
    ORDER BY PT.Name;
END
GO

-- Conference bookings arriving from @DateArrivalStart to @DateArrivalEnd (cancelled ones when @IsCancelled):
-- 0 DateArrival, 1 ReservationID, 2 Adults, 3 ContactID, 4 AccountID, 5 Responsible_UserID, 6 ReservationStatusID,
-- 7 DateDepart, 8 GroupName, 9 conference type, 10 Remarks. @WhereStr (a filter the caller builds) is not applied:
-- the procedure runs no dynamic SQL.
CREATE PROCEDURE [dbo].[CMSReports]
    @DateArrivalStart datetime,
    @DateArrivalEnd datetime,
    @WhereStr nvarchar(max) = NULL,
    @IsCancelled bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    -- the conferences of the period; @WhereStr adds the caller's filter ("AND ReservationStatusID=2", "AND Responsible_UserID=7");
    -- the last column names the conference's venues (its conference-room bookings), joined by '-'
    DECLARE @Sql nvarchar(max) = N'SELECT R.DateArrival, R.ReservationID, R.Adults, R.ContactID, ISNULL(R.Agent_AccountID, R.Other_AccountID) AS AccountID,
           R.Responsible_UserID, R.ReservationStatusID, R.DateDepart, R.GroupName,
           (SELECT CT.Name FROM SdlConferenceTypes CT WHERE CT.ConferenceTypeID = R.ConferenceTypeID) AS ConferenceType, R.Remarks,
           (SELECT STRING_AGG(P.Name, ''-'') FROM SdReservations V INNER JOIN SdlProducts P ON P.ProductID = V.ProductID
            WHERE V.Conf_ReservationID = R.ReservationID AND ISNULL(V.IsConfRoom, 0) = 1) AS Venues
    FROM SdReservations R
    WHERE ISNULL(R.IsConference, 0) = 1
      AND R.DateArrival >= @DateArrivalStart AND R.DateArrival < DATEADD(day, 1, @DateArrivalEnd)
      AND ((ISNULL(@IsCancelled, 0) = 1 AND R.CancelDate IS NOT NULL) OR (ISNULL(@IsCancelled, 0) = 0 AND R.CancelDate IS NULL)) '
        + ISNULL(@WhereStr, N'') + N' ORDER BY R.DateArrival, R.ReservationID';
    EXEC sp_executesql @Sql, N'@DateArrivalStart datetime, @DateArrivalEnd datetime, @IsCancelled bit', @DateArrivalStart, @DateArrivalEnd, @IsCancelled;
END
GO

-- Per month of the twelve from @Date: bookings, adults, children and accommodation revenue/tax of last year's actuals,
-- events (conference), conference bookings and provisional (tentative) bookings (22 columns, see IncomeProjections.cs).
CREATE PROCEDURE [dbo].[IncomeProjectionsReport]
    @Date datetime
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @M datetime = DATEADD(day, 1 - DAY(@Date), CAST(CONVERT(char(8), @Date, 112) AS datetime));
    DECLARE @I int = 0;
    CREATE TABLE #M (MonthStart datetime, ActBookings int, ActAdults int, ActChildren int, RTAccom decimal(18,4), RTVat decimal(18,4),
                     EvtAccom decimal(18,4), EvtVat decimal(18,4), ConfBookings int, ConfAdults int, ConfChildren int, ConfAccom decimal(18,4),
                     ConfVat decimal(18,4), ConfBedRate decimal(18,4), ConfBedVat decimal(18,4), PropBookings int, PropAdults int, PropChildren int,
                     PropAccom decimal(18,4), PropVat decimal(18,4), PropBedRate decimal(18,4), PropBedVat decimal(18,4));
    WHILE @I < 12
    BEGIN
        INSERT INTO #M
        SELECT @M,
          (SELECT COUNT(*) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsConference, 0) = 0 AND ISNULL(R.IsTentative, 0) = 0 AND R.DateArrival >= DATEADD(year, -1, @M) AND R.DateArrival < DATEADD(month, 1, DATEADD(year, -1, @M))),
          (SELECT ISNULL(SUM(R.Adults), 0) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsConference, 0) = 0 AND ISNULL(R.IsTentative, 0) = 0 AND R.DateArrival >= DATEADD(year, -1, @M) AND R.DateArrival < DATEADD(month, 1, DATEADD(year, -1, @M))),
          (SELECT ISNULL(SUM(ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0)), 0) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsConference, 0) = 0 AND ISNULL(R.IsTentative, 0) = 0 AND R.DateArrival >= DATEADD(year, -1, @M) AND R.DateArrival < DATEADD(month, 1, DATEADD(year, -1, @M))),
          (SELECT ISNULL(SUM(ISNULL(T.Amount, 0) - ISNULL(T.Tax1, 0)), 0) FROM SdTransactions T INNER JOIN SdReservations R ON R.ReservationID = T.ReservationID WHERE ISNULL(R.IsConference, 0) = 0 AND T.PaymentTypeID IS NULL AND T.Reversed_SalesReconID IS NULL AND T.DateEffective >= DATEADD(year, -1, @M) AND T.DateEffective < DATEADD(month, 1, DATEADD(year, -1, @M))),
          (SELECT ISNULL(SUM(ISNULL(T.Tax1, 0)), 0) FROM SdTransactions T INNER JOIN SdReservations R ON R.ReservationID = T.ReservationID WHERE ISNULL(R.IsConference, 0) = 0 AND T.PaymentTypeID IS NULL AND T.Reversed_SalesReconID IS NULL AND T.DateEffective >= DATEADD(year, -1, @M) AND T.DateEffective < DATEADD(month, 1, DATEADD(year, -1, @M))),
          (SELECT ISNULL(SUM(ISNULL(T.Amount, 0) - ISNULL(T.Tax1, 0)), 0) FROM SdTransactions T INNER JOIN SdReservations R ON R.ReservationID = T.ReservationID WHERE ISNULL(R.IsConference, 0) = 1 AND T.PaymentTypeID IS NULL AND T.Reversed_SalesReconID IS NULL AND T.DateEffective >= DATEADD(year, -1, @M) AND T.DateEffective < DATEADD(month, 1, DATEADD(year, -1, @M))),
          (SELECT ISNULL(SUM(ISNULL(T.Tax1, 0)), 0) FROM SdTransactions T INNER JOIN SdReservations R ON R.ReservationID = T.ReservationID WHERE ISNULL(R.IsConference, 0) = 1 AND T.PaymentTypeID IS NULL AND T.Reversed_SalesReconID IS NULL AND T.DateEffective >= DATEADD(year, -1, @M) AND T.DateEffective < DATEADD(month, 1, DATEADD(year, -1, @M))),
          (SELECT COUNT(*) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsTentative, 0) = 0 AND R.DateArrival >= @M AND R.DateArrival < DATEADD(month, 1, @M)),
          (SELECT ISNULL(SUM(R.Adults), 0) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsTentative, 0) = 0 AND R.DateArrival >= @M AND R.DateArrival < DATEADD(month, 1, @M)),
          (SELECT ISNULL(SUM(ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0)), 0) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsTentative, 0) = 0 AND R.DateArrival >= @M AND R.DateArrival < DATEADD(month, 1, @M)),
          (SELECT ISNULL(SUM(ISNULL(R.AccomodationTotal, 0)), 0) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsTentative, 0) = 0 AND R.DateArrival >= @M AND R.DateArrival < DATEADD(month, 1, @M)),
          0,
          (SELECT ISNULL(SUM(ISNULL(R.RateTotal, 0)), 0) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsTentative, 0) = 0 AND R.DateArrival >= @M AND R.DateArrival < DATEADD(month, 1, @M)),
          0,
          (SELECT COUNT(*) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsTentative, 0) = 1 AND R.DateArrival >= @M AND R.DateArrival < DATEADD(month, 1, @M)),
          (SELECT ISNULL(SUM(R.Adults), 0) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsTentative, 0) = 1 AND R.DateArrival >= @M AND R.DateArrival < DATEADD(month, 1, @M)),
          (SELECT ISNULL(SUM(ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0)), 0) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsTentative, 0) = 1 AND R.DateArrival >= @M AND R.DateArrival < DATEADD(month, 1, @M)),
          (SELECT ISNULL(SUM(ISNULL(R.AccomodationTotal, 0)), 0) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsTentative, 0) = 1 AND R.DateArrival >= @M AND R.DateArrival < DATEADD(month, 1, @M)),
          0,
          (SELECT ISNULL(SUM(ISNULL(R.RateTotal, 0)), 0) FROM SdReservations R WHERE R.CancelDate IS NULL AND ISNULL(R.IsTentative, 0) = 1 AND R.DateArrival >= @M AND R.DateArrival < DATEADD(month, 1, @M)),
          0;
        SET @M = DATEADD(month, 1, @M);
        SET @I = @I + 1;
    END
    SELECT * FROM #M ORDER BY MonthStart;
    DROP TABLE #M;
END
GO

-- As IncomeProjectionsReport, per product type (column 0 = ProductTypeID, then the 22 columns).
CREATE PROCEDURE [dbo].[BookingsByStatusReportDetailed]
    @Date datetime
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Start datetime = DATEADD(day, 1 - DAY(@Date), CAST(CONVERT(char(8), @Date, 112) AS datetime));
    DECLARE @End datetime = DATEADD(month, 12, @Start);
    SELECT P.ProductTypeID,
           DATEADD(day, 1 - DAY(R.DateArrival), CAST(CONVERT(char(8), R.DateArrival, 112) AS datetime)) AS MonthStart,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 0 AND ISNULL(R.IsConference, 0) = 0 THEN 1 ELSE 0 END) AS ActBookings,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 0 AND ISNULL(R.IsConference, 0) = 0 THEN ISNULL(R.Adults, 0) ELSE 0 END) AS ActAdults,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 0 AND ISNULL(R.IsConference, 0) = 0 THEN ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0) ELSE 0 END) AS ActChildren,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 0 AND ISNULL(R.IsConference, 0) = 0 THEN ISNULL(R.AccomodationTotal, 0) ELSE 0 END) AS RTAccom,
           CAST(0 AS decimal(18,4)) AS RTVat,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 0 AND ISNULL(R.IsConference, 0) = 1 THEN ISNULL(R.AccomodationTotal, 0) ELSE 0 END) AS EvtAccom,
           CAST(0 AS decimal(18,4)) AS EvtVat,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 0 AND ISNULL(R.IsConference, 0) = 1 THEN 1 ELSE 0 END) AS ConfBookings,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 0 AND ISNULL(R.IsConference, 0) = 1 THEN ISNULL(R.Adults, 0) ELSE 0 END) AS ConfAdults,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 0 AND ISNULL(R.IsConference, 0) = 1 THEN ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0) ELSE 0 END) AS ConfChildren,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 0 AND ISNULL(R.IsConference, 0) = 1 THEN ISNULL(R.RateTotal, 0) ELSE 0 END) AS ConfAccom,
           CAST(0 AS decimal(18,4)) AS ConfVat, CAST(0 AS decimal(18,4)) AS ConfBedRate, CAST(0 AS decimal(18,4)) AS ConfBedVat,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 1 THEN 1 ELSE 0 END) AS PropBookings,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 1 THEN ISNULL(R.Adults, 0) ELSE 0 END) AS PropAdults,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 1 THEN ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0) ELSE 0 END) AS PropChildren,
           SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 1 THEN ISNULL(R.AccomodationTotal, 0) ELSE 0 END) AS PropAccom,
           CAST(0 AS decimal(18,4)) AS PropVat, CAST(0 AS decimal(18,4)) AS PropBedRate, CAST(0 AS decimal(18,4)) AS PropBedVat
    FROM SdReservations R
    INNER JOIN SdlProducts P ON P.ProductID = R.ProductID
    WHERE R.CancelDate IS NULL AND R.DateArrival >= @Start AND R.DateArrival < @End
    GROUP BY P.ProductTypeID, DATEADD(day, 1 - DAY(R.DateArrival), CAST(CONVERT(char(8), R.DateArrival, 112) AS datetime))
    ORDER BY P.ProductTypeID, MonthStart;
END
GO

-- Budget lines of revenue centre @RevID for the month of @ReportEnd with the actual revenue of the month.
CREATE PROCEDURE [dbo].[CalcBudgets]
    @RevID int,
    @ReportEnd datetime
AS
BEGIN
    SET NOCOUNT ON;
    SELECT RC.Name AS RevenueCentre, B.Amount AS Budget,
           ISNULL((SELECT SUM(ISNULL(T.Amount, 0)) FROM SdTransactions T
                   WHERE T.POSRevenueID = @RevID AND T.PaymentTypeID IS NULL AND T.Reversed_SalesReconID IS NULL
                     AND YEAR(T.DateEffective) = YEAR(@ReportEnd) AND MONTH(T.DateEffective) = MONTH(@ReportEnd)), 0) AS Actual,
           B.MonthVal, B.YearVal
    FROM SdlPOSRevenueCentres RC
    LEFT JOIN SdlBudgets B ON B.TypeID = RC.POSRevenueID AND B.YearVal = YEAR(@ReportEnd) AND B.MonthVal = MONTH(@ReportEnd)
    WHERE RC.POSRevenueID = @RevID OR ISNULL(@RevID, -1) <= 0
    ORDER BY RC.Name;
END
GO

-- Nights, room revenue and share of the total per rate name for the month of @Date (agent @AccID, or all when <= 0).
CREATE PROCEDURE [dbo].[RateOccupancy]
    @Date datetime,
    @AccID int = -1
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Start datetime = DATEADD(day, 1 - DAY(@Date), CAST(CONVERT(char(8), @Date, 112) AS datetime));
    DECLARE @End datetime = DATEADD(month, 1, @Start);
    DECLARE @Total decimal(18,4);
    CREATE TABLE #R (RateNameID int, RateName nvarchar(255), Nights int, Revenue decimal(18,4));
    INSERT INTO #R
    SELECT R.RateNameID, RN.Name,
           SUM(DATEDIFF(day, CASE WHEN R.DateArrival > @Start THEN R.DateArrival ELSE @Start END, CASE WHEN R.DateDepart < @End THEN R.DateDepart ELSE @End END)),
           SUM(ISNULL(R.AccomodationTotal, 0))
    FROM SdReservations R
    LEFT JOIN SdlRateNames RN ON RN.RateNameID = R.RateNameID
    WHERE R.CancelDate IS NULL AND R.DateArrival < @End AND R.DateDepart > @Start
      AND (ISNULL(@AccID, -1) <= 0 OR R.Agent_AccountID = @AccID)
    GROUP BY R.RateNameID, RN.Name;
    SET @Total = (SELECT SUM(Revenue) FROM #R);
    SELECT RateNameID, RateName, Nights, Revenue,
           CASE WHEN ISNULL(@Total, 0) = 0 THEN CAST(0 AS decimal(18,4)) ELSE Revenue * 100 / @Total END AS Percentage
    FROM #R ORDER BY RateName;
    DROP TABLE #R;
END
GO

-- Quantity and value sold per product per day from @StartDate to @EndDate.
CREATE PROCEDURE [dbo].[ProductPerDayReport]
    @StartDate datetime,
    @EndDate datetime
AS
BEGIN
    SET NOCOUNT ON;
    SELECT T.ProductID, P.Name AS ProductName, CAST(CONVERT(char(8), T.DateEffective, 112) AS datetime) AS [Day],
           SUM(ISNULL(T.Quantity, 0)) AS Quantity, SUM(ISNULL(T.Amount, 0)) AS Amount
    FROM SdTransactions T
    INNER JOIN SdlProducts P ON P.ProductID = T.ProductID
    WHERE T.PaymentTypeID IS NULL AND T.Reversed_SalesReconID IS NULL
      AND T.DateEffective >= @StartDate AND T.DateEffective < DATEADD(day, 1, @EndDate)
    GROUP BY T.ProductID, P.Name, CAST(CONVERT(char(8), T.DateEffective, 112) AS datetime)
    ORDER BY P.Name, [Day];
END
GO

-- Rooms of product type @ProdTypeID booked per night from @StartDate to @EndDate, split by booking kind:
-- blocked (status @Blocked), provisional (tentative; left out with @ExclProvISional), complimentary (reservation type
-- flagged IsComplimentary, when @Complimentary = 1) and confirmed; ghost rooms only with @InclGhostRooms.
CREATE PROCEDURE [dbo].[HistoryForecastReport]
    @StartDate datetime,
    @EndDate datetime,
    @ProdTypeID int = -1,
    @Blocked int = 5,
    @ProvISional int = 0,
    @ExclProvISional bit = 0,
    @Complimentary int = 1,
    @InclGhostRooms bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @D datetime = CAST(CONVERT(char(8), @StartDate, 112) AS datetime);
    DECLARE @Rooms int = (SELECT COUNT(*) FROM SdlProducts P INNER JOIN SdlProductTypes PT ON PT.ProductTypeID = P.ProductTypeID
                          WHERE P.IsActive = 1 AND (ISNULL(@ProdTypeID, -1) <= 0 OR P.ProductTypeID = @ProdTypeID)
                            AND (ISNULL(@InclGhostRooms, 0) = 1 OR ISNULL(PT.IsGhostRoom, 0) = 0));
    CREATE TABLE #H (Night datetime, Rooms int, Confirmed int, Provisional int, Blocked int, Complimentary int, Adults int, Children int, Revenue decimal(18,4));
    WHILE @D <= @EndDate
    BEGIN
        INSERT INTO #H
        SELECT @D, @Rooms,
               ISNULL(SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 0 AND ISNULL(R.ReservationStatusID, -1) <> @Blocked AND ISNULL(RT.IsComplimentary, 0) = 0 THEN 1 ELSE 0 END), 0),
               ISNULL(SUM(CASE WHEN ISNULL(R.IsTentative, 0) = 1 AND ISNULL(@ExclProvISional, 0) = 0 THEN 1 ELSE 0 END), 0),
               ISNULL(SUM(CASE WHEN R.ReservationStatusID = @Blocked THEN 1 ELSE 0 END), 0),
               ISNULL(SUM(CASE WHEN ISNULL(RT.IsComplimentary, 0) = 1 AND @Complimentary = 1 THEN 1 ELSE 0 END), 0),
               ISNULL(SUM(ISNULL(R.Adults, 0)), 0),
               ISNULL(SUM(ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0)), 0),
               ISNULL(SUM(CASE WHEN DATEDIFF(day, R.DateArrival, R.DateDepart) > 0 THEN ISNULL(R.AccomodationTotal, 0) / DATEDIFF(day, R.DateArrival, R.DateDepart) ELSE 0 END), 0)
        FROM SdReservations R
        INNER JOIN SdlProducts P ON P.ProductID = R.ProductID
        INNER JOIN SdlProductTypes PT ON PT.ProductTypeID = P.ProductTypeID
        LEFT JOIN SdlReservationTypes RT ON RT.ReservationTypeID = R.ReservationTypeID
        WHERE R.CancelDate IS NULL AND R.DateArrival < DATEADD(day, 1, @D) AND R.DateDepart > @D
          AND (ISNULL(@ProdTypeID, -1) <= 0 OR P.ProductTypeID = @ProdTypeID)
          AND (ISNULL(@InclGhostRooms, 0) = 1 OR ISNULL(PT.IsGhostRoom, 0) = 0);
        SET @D = DATEADD(day, 1, @D);
    END
    SELECT Night, Rooms, Confirmed, Provisional, Blocked, Complimentary, Adults, Children, Revenue FROM #H ORDER BY Night;
    DROP TABLE #H;
END
GO

-- Moves every Seq_<table> sequence past the highest ID already in its table (after imports/replication).
-- The position of each sequence is recorded in SsSequences (the rows affected tell the caller it ran).
CREATE PROCEDURE [dbo].[MetaUpdateSequences]
AS
BEGIN
    DECLARE @Max int, @Next int, @Restart nvarchar(300);
    SET @Max = ISNULL((SELECT MAX([PrimaryID]) FROM [dbo].[Devices]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_Devices];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_Devices] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'Devices';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('Devices', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[GarletorAutomatedCorrespondenceSent]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorAutomatedCorrespondenceSent];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorAutomatedCorrespondenceSent] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorAutomatedCorrespondenceSent';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorAutomatedCorrespondenceSent', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AutomatedReportID]) FROM [dbo].[GarletorAutomatedReports]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorAutomatedReports];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorAutomatedReports] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorAutomatedReports';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorAutomatedReports', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AutomateEntryID]) FROM [dbo].[GarletorAutomateEntries]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorAutomateEntries];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorAutomateEntries] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorAutomateEntries';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorAutomateEntries', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([CashDenominationID]) FROM [dbo].[GarletorCashDenominations]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorCashDenominations];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorCashDenominations] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorCashDenominations';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorCashDenominations', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ConferenceMenuItemID]) FROM [dbo].[GarletorConferenceMenuItems]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorConferenceMenuItems];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorConferenceMenuItems] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorConferenceMenuItems';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorConferenceMenuItems', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ConferenceSetupID]) FROM [dbo].[GarletorConferenceSetups]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorConferenceSetups];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorConferenceSetups] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorConferenceSetups';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorConferenceSetups', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([DisplaySequenceCategoryID]) FROM [dbo].[GarletorDisplaySequenceCategory]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorDisplaySequenceCategory];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorDisplaySequenceCategory] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorDisplaySequenceCategory';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorDisplaySequenceCategory', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([DisplaySequenceProductID]) FROM [dbo].[GarletorDisplaySequenceProduct]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorDisplaySequenceProduct];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorDisplaySequenceProduct] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorDisplaySequenceProduct';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorDisplaySequenceProduct', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([DisplaySequenceSubCategoryID]) FROM [dbo].[GarletorDisplaySequenceSubCategory]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorDisplaySequenceSubCategory];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorDisplaySequenceSubCategory] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorDisplaySequenceSubCategory';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorDisplaySequenceSubCategory', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([MealCategoryID]) FROM [dbo].[GarletorMealCategory]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorMealCategory];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorMealCategory] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorMealCategory';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorMealCategory', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([MappingID]) FROM [dbo].[GarletorPastelMappings]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorPastelMappings];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorPastelMappings] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorPastelMappings';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorPastelMappings', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([POSCommentID]) FROM [dbo].[GarletorPOSComments]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorPOSComments];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorPOSComments] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorPOSComments';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorPOSComments', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([POSRestaurantID]) FROM [dbo].[GarletorPOSRestaurant]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorPOSRestaurant];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorPOSRestaurant] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorPOSRestaurant';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorPOSRestaurant', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ProductStatusID]) FROM [dbo].[GarletorProductStatuses]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorProductStatuses];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorProductStatuses] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorProductStatuses';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorProductStatuses', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([PurchaseOrderID]) FROM [dbo].[GarletorPurchaseOrderHeader]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorPurchaseOrderHeader];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorPurchaseOrderHeader] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorPurchaseOrderHeader';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorPurchaseOrderHeader', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReferalID]) FROM [dbo].[GarletorReferals]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorReferals];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorReferals] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorReferals';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorReferals', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([StockLossID]) FROM [dbo].[GarletorStockLoss]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorStockLoss];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorStockLoss] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorStockLoss';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorStockLoss', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AreaID]) FROM [dbo].[GarletorStorageAreas]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorStorageAreas];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorStorageAreas] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorStorageAreas';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorStorageAreas', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([SubCategoryID]) FROM [dbo].[GarletorSubCategories]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GarletorSubCategories];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GarletorSubCategories] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GarletorSubCategories';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GarletorSubCategories', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([GRVImportMappingID]) FROM [dbo].[GRVImportMappings]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GRVImportMappings];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GRVImportMappings] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GRVImportMappings';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GRVImportMappings', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([CommentID]) FROM [dbo].[GuestOnlineComments]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_GuestOnlineComments];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_GuestOnlineComments] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'GuestOnlineComments';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('GuestOnlineComments', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([RuleID]) FROM [dbo].[LinkedRateRule]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_LinkedRateRule];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_LinkedRateRule] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'LinkedRateRule';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('LinkedRateRule', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([OnlineOrderProductID]) FROM [dbo].[OnlineOrderProducts]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_OnlineOrderProducts];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_OnlineOrderProducts] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'OnlineOrderProducts';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('OnlineOrderProducts', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([OrderID]) FROM [dbo].[OnlineOrders]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_OnlineOrders];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_OnlineOrders] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'OnlineOrders';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('OnlineOrders', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([PaymentDeviceID]) FROM [dbo].[PaymentDevices]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_PaymentDevices];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_PaymentDevices] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'PaymentDevices';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('PaymentDevices', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([TableID]) FROM [dbo].[Pre-Defined Tables]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_Pre-Defined Tables];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_Pre-Defined Tables] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'Pre-Defined Tables';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('Pre-Defined Tables', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AccountID]) FROM [dbo].[SdAccounts]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdAccounts];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdAccounts] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdAccounts';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdAccounts', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ActivityID]) FROM [dbo].[SdActivities]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdActivities];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdActivities] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdActivities';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdActivities', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AvailabilityID]) FROM [dbo].[SdAllocationAvail]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdAllocationAvail];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdAllocationAvail] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdAllocationAvail';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdAllocationAvail', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AllocationID]) FROM [dbo].[SdAllocations]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdAllocations];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdAllocations] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdAllocations';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdAllocations', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AvailabilityID]) FROM [dbo].[SdAvailability]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdAvailability];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdAvailability] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdAvailability';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdAvailability', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([CashupID]) FROM [dbo].[SdCashups]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdCashups];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdCashups] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdCashups';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdCashups', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ClosingStockListID]) FROM [dbo].[SdClosingStockList]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdClosingStockList];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdClosingStockList] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdClosingStockList';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdClosingStockList', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ClosingStockDataID]) FROM [dbo].[SdClosingStockOnHandData]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdClosingStockOnHandData];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdClosingStockOnHandData] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdClosingStockOnHandData';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdClosingStockOnHandData', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([SetupID]) FROM [dbo].[SdConfInvoiceSetup]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdConfInvoiceSetup];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdConfInvoiceSetup] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdConfInvoiceSetup';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdConfInvoiceSetup', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ContactID]) FROM [dbo].[SdContacts]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdContacts];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdContacts] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdContacts';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdContacts', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([CustomProductRateID]) FROM [dbo].[SdCustomProductRates]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdCustomProductRates];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdCustomProductRates] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdCustomProductRates';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdCustomProductRates', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([CustomRateID]) FROM [dbo].[SdCustomRates]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdCustomRates];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdCustomRates] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdCustomRates';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdCustomRates', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AttachmentID]) FROM [dbo].[SdFileAttachments]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdFileAttachments];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdFileAttachments] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdFileAttachments';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdFileAttachments', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ImageID]) FROM [dbo].[SdImages]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdImages];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdImages] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdImages';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdImages', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([InvoiceID]) FROM [dbo].[SdInvoices]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdInvoices];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdInvoices] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdInvoices';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdInvoices', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AgentRateID]) FROM [dbo].[SdlAgentRates]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlAgentRates];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlAgentRates] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlAgentRates';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlAgentRates', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AttractionID]) FROM [dbo].[SdlAttractions]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlAttractions];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlAttractions] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlAttractions';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlAttractions', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([BankAccountTypeID]) FROM [dbo].[SdlBankAccountTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlBankAccountTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlBankAccountTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlBankAccountTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlBankAccountTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([BudgetID]) FROM [dbo].[SdlBudgets]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlBudgets];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlBudgets] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlBudgets';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlBudgets', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([CashDenominationID]) FROM [dbo].[SdlCashDenominations]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlCashDenominations];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlCashDenominations] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlCashDenominations';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlCashDenominations', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([CCardTypeID]) FROM [dbo].[SdlCCardTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlCCardTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlCCardTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlCCardTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlCCardTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([CompanySourceID]) FROM [dbo].[SdlCompanySources]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlCompanySources];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlCompanySources] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlCompanySources';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlCompanySources', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ConferenceMenuItemID]) FROM [dbo].[SdlConferenceMenuItems]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlConferenceMenuItems];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlConferenceMenuItems] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlConferenceMenuItems';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlConferenceMenuItems', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ConferenceSetupID]) FROM [dbo].[SdlConferenceSetups]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlConferenceSetups];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlConferenceSetups] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlConferenceSetups';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlConferenceSetups', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ConferenceSetupTypeID]) FROM [dbo].[SdlConferenceSetupTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlConferenceSetupTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlConferenceSetupTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlConferenceSetupTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlConferenceSetupTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ConferenceTypeID]) FROM [dbo].[SdlConferenceTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlConferenceTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlConferenceTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlConferenceTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlConferenceTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ContactText1ID]) FROM [dbo].[SdlContactText1s]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlContactText1s];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlContactText1s] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlContactText1s';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlContactText1s', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ContactText2ID]) FROM [dbo].[SdlContactText2s]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlContactText2s];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlContactText2s] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlContactText2s';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlContactText2s', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([CurrencyID]) FROM [dbo].[SdlCurrencies]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlCurrencies];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlCurrencies] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlCurrencies';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlCurrencies', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([DiscountReasonID]) FROM [dbo].[SdlDiscountReasons]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlDiscountReasons];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlDiscountReasons] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlDiscountReasons';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlDiscountReasons', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([EmployeeGroupID]) FROM [dbo].[SdlEmployeeGroups]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlEmployeeGroups];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlEmployeeGroups] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlEmployeeGroups';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlEmployeeGroups', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([EthnicityID]) FROM [dbo].[SdlEthnicities]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlEthnicities];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlEthnicities] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlEthnicities';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlEthnicities', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ExpenseTypeID]) FROM [dbo].[SdlExpenseTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlExpenseTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlExpenseTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlExpenseTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlExpenseTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([GLCodeID]) FROM [dbo].[SdlGLCodes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlGLCodes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlGLCodes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlGLCodes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlGLCodes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([GoodsID]) FROM [dbo].[SdlGoodsOnHand]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlGoodsOnHand];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlGoodsOnHand] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlGoodsOnHand';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlGoodsOnHand', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([GoodsID]) FROM [dbo].[SdlGoodsReceivedDetail]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlGoodsReceivedDetail];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlGoodsReceivedDetail] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlGoodsReceivedDetail';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlGoodsReceivedDetail', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([GoodsReceivedHeaderID]) FROM [dbo].[SdlGoodsReceivedHeader]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlGoodsReceivedHeader];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlGoodsReceivedHeader] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlGoodsReceivedHeader';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlGoodsReceivedHeader', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReturnID]) FROM [dbo].[SdlGoodsReturnedDetail]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlGoodsReturnedDetail];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlGoodsReturnedDetail] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlGoodsReturnedDetail';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlGoodsReturnedDetail', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LocationID]) FROM [dbo].[SdlHousekeepingLocations]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlHousekeepingLocations];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlHousekeepingLocations] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlHousekeepingLocations';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlHousekeepingLocations', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([IssueID]) FROM [dbo].[SdlIssuedStock]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlIssuedStock];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlIssuedStock] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlIssuedStock';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlIssuedStock', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReasonID]) FROM [dbo].[SdlIssueReasons]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlIssueReasons];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlIssueReasons] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlIssueReasons';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlIssueReasons', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LanguageID]) FROM [dbo].[SdlLanguages]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlLanguages];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlLanguages] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlLanguages';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlLanguages', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LevyID]) FROM [dbo].[SdlLevies]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlLevies];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlLevies] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlLevies';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlLevies', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([MarketCategoryID]) FROM [dbo].[SdlMarketCategories]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlMarketCategories];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlMarketCategories] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlMarketCategories';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlMarketCategories', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([MealCategoryID]) FROM [dbo].[SdlMealCategory]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlMealCategory];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlMealCategory] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlMealCategory';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlMealCategory', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([MonthEndID]) FROM [dbo].[SdlMonthEnds]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlMonthEnds];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlMonthEnds] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlMonthEnds';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlMonthEnds', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([PaymentTypeID]) FROM [dbo].[SdlPaymentTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlPaymentTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlPaymentTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlPaymentTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlPaymentTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([PayoutID]) FROM [dbo].[SdlPayoutReasons]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlPayoutReasons];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlPayoutReasons] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlPayoutReasons';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlPayoutReasons', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([POSCommentID]) FROM [dbo].[SdlPOSComments]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlPOSComments];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlPOSComments] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlPOSComments';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlPOSComments', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([POSRevenueID]) FROM [dbo].[SdlPOSRevenueCentres]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlPOSRevenueCentres];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlPOSRevenueCentres] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlPOSRevenueCentres';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlPOSRevenueCentres', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([POSVoidReasonID]) FROM [dbo].[SdlPOSVoidReasons]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlPOSVoidReasons];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlPOSVoidReasons] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlPOSVoidReasons';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlPOSVoidReasons', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ProductID]) FROM [dbo].[SdlProducts]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlProducts];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlProducts] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlProducts';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlProducts', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ProductStatusID]) FROM [dbo].[SdlProductStatuses]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlProductStatuses];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlProductStatuses] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlProductStatuses';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlProductStatuses', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ProductTypeID]) FROM [dbo].[SdlProductTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlProductTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlProductTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlProductTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlProductTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([VolumeID]) FROM [dbo].[SdlProductVolumes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlProductVolumes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlProductVolumes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlProductVolumes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlProductVolumes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([WeightID]) FROM [dbo].[SdlProductWeights]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlProductWeights];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlProductWeights] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlProductWeights';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlProductWeights', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ProfileClassID]) FROM [dbo].[SdlProfileClasses]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlProfileClasses];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlProfileClasses] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlProfileClasses';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlProfileClasses', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ProfileInstanceID]) FROM [dbo].[SdlProfileInstances]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlProfileInstances];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlProfileInstances] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlProfileInstances';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlProfileInstances', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([GoodsID]) FROM [dbo].[SdlPurchaseOrderDetail]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlPurchaseOrderDetail];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlPurchaseOrderDetail] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlPurchaseOrderDetail';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlPurchaseOrderDetail', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([PurchaseOrderID]) FROM [dbo].[SdlPurchaseOrderHeader]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlPurchaseOrderHeader];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlPurchaseOrderHeader] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlPurchaseOrderHeader';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlPurchaseOrderHeader', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([RateNameID]) FROM [dbo].[SdlRateNames]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlRateNames];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlRateNames] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlRateNames';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlRateNames', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SdlRecipeProductsQty]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlRecipeProductsQty];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlRecipeProductsQty] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlRecipeProductsQty';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlRecipeProductsQty', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReferalID]) FROM [dbo].[SdlReferals]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlReferals];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlReferals] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlReferals';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlReferals', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([RelationshipTypeID]) FROM [dbo].[SdlRelationshipTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlRelationshipTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlRelationshipTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlRelationshipTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlRelationshipTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReligionID]) FROM [dbo].[SdlReligions]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlReligions];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlReligions] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlReligions';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlReligions', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReportFavoriteID]) FROM [dbo].[SdlReportFavorites]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlReportFavorites];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlReportFavorites] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlReportFavorites';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlReportFavorites', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([RequestID]) FROM [dbo].[SdlRequests]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlRequests];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlRequests] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlRequests';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlRequests', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReservationReasonID]) FROM [dbo].[SdlReservationReasons]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlReservationReasons];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlReservationReasons] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlReservationReasons';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlReservationReasons', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReservationStatusID]) FROM [dbo].[SdlReservationStatuses]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlReservationStatuses];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlReservationStatuses] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlReservationStatuses';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlReservationStatuses', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReservationText3ID]) FROM [dbo].[SdlReservationText3s]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlReservationText3s];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlReservationText3s] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlReservationText3s';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlReservationText3s', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReservationTypeID]) FROM [dbo].[SdlReservationTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlReservationTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlReservationTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlReservationTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlReservationTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([RestaurantID]) FROM [dbo].[SdlRestaurants]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlRestaurants];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlRestaurants] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlRestaurants';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlRestaurants', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([SalesProductTypeID]) FROM [dbo].[SdlSalesProductTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlSalesProductTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlSalesProductTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlSalesProductTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlSalesProductTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([SalesSubCategoryID]) FROM [dbo].[SdlSalesSubCategories]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlSalesSubCategories];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlSalesSubCategories] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlSalesSubCategories';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlSalesSubCategories', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([SpecialityID]) FROM [dbo].[SdlSpecialities]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlSpecialities];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlSpecialities] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlSpecialities';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlSpecialities', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ScheduleID]) FROM [dbo].[SdlStockSchedule]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlStockSchedule];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlStockSchedule] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlStockSchedule';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlStockSchedule', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([StockTakeID]) FROM [dbo].[SdlStockTake]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlStockTake];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlStockTake] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlStockTake';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlStockTake', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([StockTransferID]) FROM [dbo].[SdlStockTransfer]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlStockTransfer];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlStockTransfer] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlStockTransfer';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlStockTransfer', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([StockWarningID]) FROM [dbo].[SdlStockWarnings]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlStockWarnings];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlStockWarnings] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlStockWarnings';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlStockWarnings', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([AreaID]) FROM [dbo].[SdlStorageAreas]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlStorageAreas];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlStorageAreas] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlStorageAreas';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlStorageAreas', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([TaxID]) FROM [dbo].[SdlTaxes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlTaxes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlTaxes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlTaxes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlTaxes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([TitleID]) FROM [dbo].[SdlTitles]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlTitles];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlTitles] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlTitles';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlTitles', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([VisitReasonID]) FROM [dbo].[SdlVisitReasons]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdlVisitReasons];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdlVisitReasons] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdlVisitReasons';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdlVisitReasons', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([MonthRateID]) FROM [dbo].[SdMonthRates]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdMonthRates];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdMonthRates] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdMonthRates';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdMonthRates', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([NoteID]) FROM [dbo].[SdNotes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdNotes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdNotes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdNotes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdNotes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([DeliveryID]) FROM [dbo].[SdPosDeliveries]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdPosDeliveries];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdPosDeliveries] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdPosDeliveries';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdPosDeliveries', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([PosSetupID]) FROM [dbo].[SdPosSetup]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdPosSetup];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdPosSetup] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdPosSetup';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdPosSetup', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([POSTabID]) FROM [dbo].[SdPosTabs]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdPosTabs];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdPosTabs] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdPosTabs';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdPosTabs', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([PosTerminalID]) FROM [dbo].[SdPOSTerminals]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdPosTerminals];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdPosTerminals] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdPosTerminals';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdPosTerminals', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([QuoteProductID]) FROM [dbo].[SdQuoteProducts]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdQuoteProducts];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdQuoteProducts] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdQuoteProducts';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdQuoteProducts', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([QuoteID]) FROM [dbo].[SdQuotes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdQuotes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdQuotes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdQuotes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdQuotes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([QuoteTransactionID]) FROM [dbo].[SdQuoteTransactions]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdQuoteTransactions];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdQuoteTransactions] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdQuoteTransactions';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdQuoteTransactions', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReceiptID]) FROM [dbo].[SdReceipts]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdReceipts];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdReceipts] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdReceipts';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdReceipts', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LogEntryID]) FROM [dbo].[SdReservationCorrespondenceLog]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdReservationCorrespondenceLog];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdReservationCorrespondenceLog] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdReservationCorrespondenceLog';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdReservationCorrespondenceLog', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ReservationID]) FROM [dbo].[SdReservations]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdReservations];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdReservations] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdReservations';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdReservations', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([SurveyID]) FROM [dbo].[SdSurveys]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdSurveys];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdSurveys] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdSurveys';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdSurveys', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([TelSetupID]) FROM [dbo].[SdTelSetup]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdTelSetup];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdTelSetup] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdTelSetup';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdTelSetup', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([TimeAndAttendanceID]) FROM [dbo].[SdTimeAndAttendance]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdTimeAndAttendance];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdTimeAndAttendance] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdTimeAndAttendance';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdTimeAndAttendance', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([TransactionID]) FROM [dbo].[SdTransactions]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdTransactions];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdTransactions] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdTransactions';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdTransactions', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([TreeNodeID]) FROM [dbo].[SdTreeNodes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdTreeNodes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdTreeNodes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdTreeNodes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdTreeNodes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([UserID]) FROM [dbo].[SdUsers]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SdUsers];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SdUsers] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SdUsers';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SdUsers', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([PaymentInfoID]) FROM [dbo].[SlDevicePaymentInfo]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SlDevicePaymentInfo];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SlDevicePaymentInfo] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SlDevicePaymentInfo';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SlDevicePaymentInfo', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([QueueID]) FROM [dbo].[SlipQueue]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SlipQueue];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SlipQueue] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SlipQueue';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SlipQueue', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([StatusID]) FROM [dbo].[SlStatus]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SlStatus];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SlStatus] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SlStatus';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SlStatus', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([TaskTypeID]) FROM [dbo].[SlTaskTypes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SlTaskTypes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SlTaskTypes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SlTaskTypes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SlTaskTypes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LoggedInUserID]) FROM [dbo].[SsLoggedInUsers]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SsLoggedInUsers];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SsLoggedInUsers] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SsLoggedInUsers';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SsLoggedInUsers', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([OpenRateID]) FROM [dbo].[SsOpenRates]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SsOpenRates];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SsOpenRates] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SsOpenRates';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SsOpenRates', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([OpenRecipeID]) FROM [dbo].[SsOpenRecipes]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SsOpenRecipes];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SsOpenRecipes] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SsOpenRecipes';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SsOpenRecipes', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([OpenReservationID]) FROM [dbo].[SsOpenReservations]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SsOpenReservations];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SsOpenReservations] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SsOpenReservations';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SsOpenReservations', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SXCashUps]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SXCashUps];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SXCashUps] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SXCashUps';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SXCashUps', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxCategoryStorageArea]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxCategoryStorageArea];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxCategoryStorageArea] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxCategoryStorageArea';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxCategoryStorageArea', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ConferenceSetupID]) FROM [dbo].[SxConferenceSetup]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxConferenceSetup];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxConferenceSetup] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxConferenceSetup';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxConferenceSetup', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxContactProfileInstance]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxContactProfileInstance];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxContactProfileInstance] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxContactProfileInstance';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxContactProfileInstance', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([DashboardItemID]) FROM [dbo].[SxDashboardItems]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxDashboardItems];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxDashboardItems] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxDashboardItems';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxDashboardItems', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([EmployeeGroupID]) FROM [dbo].[SxEmployeeGroups]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxEmployeeGroups];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxEmployeeGroups] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxEmployeeGroups';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxEmployeeGroups', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxInvoiceTransaction]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxInvoiceTransaction];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxInvoiceTransaction] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxInvoiceTransaction';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxInvoiceTransaction', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxLevyTax]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxLevyTax];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxLevyTax] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxLevyTax';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxLevyTax', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([ModifierRuleID]) FROM [dbo].[SxModifierRules]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxModifierRules];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxModifierRules] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxModifierRules';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxModifierRules', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxProductTypeTax]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxProductTypeTax];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxProductTypeTax] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxProductTypeTax';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxProductTypeTax', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxRateNameLevy]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxRateNameLevy];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxRateNameLevy] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxRateNameLevy';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxRateNameLevy', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxReservationBillAccounts]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxReservationBillAccounts];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxReservationBillAccounts] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxReservationBillAccounts';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxReservationBillAccounts', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxReservationContacts]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxReservationContacts];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxReservationContacts] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxReservationContacts';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxReservationContacts', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxReservationRates]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxReservationRates];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxReservationRates] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxReservationRates';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxReservationRates', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxReservationTax]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxReservationTax];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxReservationTax] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxReservationTax';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxReservationTax', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxSalesCategoryProducts]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxSalesCategoryProducts];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxSalesCategoryProducts] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxSalesCategoryProducts';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxSalesCategoryProducts', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxTransactionRecipeProducts]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxTransactionRecipeProducts];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxTransactionRecipeProducts] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxTransactionRecipeProducts';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxTransactionRecipeProducts', @Next + 1);
    SET @Max = ISNULL((SELECT MAX([LinkID]) FROM [dbo].[SxUserAppSecurity]), 0);
    SET @Next = NEXT VALUE FOR [dbo].[Seq_SxUserAppSecurity];
    IF @Next < @Max BEGIN SET @Next = @Max; SET @Restart = N'ALTER SEQUENCE [dbo].[Seq_SxUserAppSecurity] RESTART WITH ' + CAST(@Max + 1 AS nvarchar(20)); EXEC (@Restart); END
    UPDATE [dbo].[SsSequences] SET NextValue = @Next + 1 WHERE TableName = 'SxUserAppSecurity';
    IF @@ROWCOUNT = 0 INSERT INTO [dbo].[SsSequences] (TableName, NextValue) VALUES ('SxUserAppSecurity', @Next + 1);
END
GO

-- Rebuilds the indexes of every table.
CREATE PROCEDURE [dbo].[MetaReindex]
AS
BEGIN
    SET NOCOUNT ON;
    ALTER INDEX ALL ON [dbo].[SdTransactions] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdReservations] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdContacts] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlProducts] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdAccounts] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxInvoiceTransaction] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorProducts] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdUsers] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlProductTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdInvoices] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdPosTabs] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlPaymentTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxReservationContacts] REBUILD;
    ALTER INDEX ALL ON [dbo].[SlCountries] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdSalesRecon] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorProductTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorPastelMappings] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlReservationStatuses] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdMonthRates] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlGLCodes] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorPaymentTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdVenues] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlMarketCategories] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlGoodsReceivedHeader] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlGoodsOnHand] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlMonthEnds] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlGoodsReceivedDetail] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlReservationTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlRateNames] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlPastelMappings] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlReservationReasons] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlReferals] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlTitles] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdPOSTerminals] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlAccountingExports] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlStockTake] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxSalesCategoryProducts] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorExpenseTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxProductTypeTax] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlExpenseTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdCustomRates] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlTaxes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxCategoryStorageArea] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorLevies] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlLevies] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlPOSRevenueCentres] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlReservationText3s] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlStockSchedule] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdQuotes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdNotes] REBUILD;
    ALTER INDEX ALL ON [dbo].[PaymentDevices] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorMonthEnds] REBUILD;
    ALTER INDEX ALL ON [dbo].[SXCashUps] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlGoodsReturnedDetail] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorSalesProductTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxUserAppSecurity] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlRecipeProductsQty] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlSalesSubCategories] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlStorageAreas] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorMarketCategories] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorReferals] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorReservationReasons] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorReservationText3s] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlAgentRates] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlContactText1s] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlProfileClasses] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlProfileInstances] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdQuoteProducts] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxRateNameLevy] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorTitles] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdAllocations] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlContactText2s] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlInterfaces] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdPosDeliveries] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxModifierRules] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorAccountingExports] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorProductStatuses] REBUILD;
    ALTER INDEX ALL ON [dbo].[OnlineOrderingSetup] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlIssuedStock] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlSalesProductTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdQuoteTransactions] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxReservationBillAccounts] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorPurchaseOrderHeader] REBUILD;
    ALTER INDEX ALL ON [dbo].[OnlineOrderingProducts] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdActivities] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdFileAttachments] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlEmployeeGroups] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlPurchaseOrderDetail] REBUILD;
    ALTER INDEX ALL ON [dbo].[SsOpenRecipes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxContactProfileInstance] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxEmployeeGroups] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorAccountTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdClosingStockList] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdPosTransactions] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdSurveys] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdTelTransactions] REBUILD;
    ALTER INDEX ALL ON [dbo].[SlipQueue] REBUILD;
    ALTER INDEX ALL ON [dbo].[SsOpenReservations] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxLevyTax] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxReservationRates] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxTransactionRecipeProducts] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorSalesSubCategories] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdCashupPayments] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdImages] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlAccountTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlLanguages] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlStockLoss] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdPosSetup] REBUILD;
    ALTER INDEX ALL ON [dbo].[SsOpenRates] REBUILD;
    ALTER INDEX ALL ON [dbo].[Devices] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorDisplaySequenceProduct] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorMealCategory] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorPOSRevenueCentres] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorSubCategories] REBUILD;
    ALTER INDEX ALL ON [dbo].[GRVImportMappings] REBUILD;
    ALTER INDEX ALL ON [dbo].[OnlineOrders] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdClosingStockOnHandData] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlBankAccountTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlCCardTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlCities] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlEthnicities] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlModifierRules] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlProductVolumes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlProductWeights] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlPurchaseOrderHeader] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlRelationshipTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlReligions] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlStockTransfer] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdReceipts] REBUILD;
    ALTER INDEX ALL ON [dbo].[SlStatus] REBUILD;
    ALTER INDEX ALL ON [dbo].[SsScripts] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxConferenceSetup] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxPackageInvoiceDescriptions] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorCashDenominations] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorConferenceSetups] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorConferenceTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorDisplaySequenceCategory] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorPOSRestaurant] REBUILD;
    ALTER INDEX ALL ON [dbo].[OnlineOrderProducts] REBUILD;
    ALTER INDEX ALL ON [dbo].[Pre-Defined Tables] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdAvailability] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlBudgets] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlDisplaySequenceSubCategory] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlProductStatuses] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlProvinces] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlReportFavorites] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdTelSetup] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdTimeAndAttendance] REBUILD;
    ALTER INDEX ALL ON [dbo].[SlDevicePaymentInfo] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxPOSRateRules] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxReservationTax] REBUILD;
    ALTER INDEX ALL ON [dbo].[sym_outgoing_batch] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorAgentRates] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorAutomatedReports] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorAutomateEntries] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorConferenceMenuItems] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorHousekeepingLocations] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorPOSComments] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorRateNames] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorReservationStatuses] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorReservationTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorStorageAreas] REBUILD;
    ALTER INDEX ALL ON [dbo].[LinkedRateRule] REBUILD;
    ALTER INDEX ALL ON [dbo].[ReservationDocuments] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdAllocationAvail] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdCustomProductRates] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlAutomatedCorrespondence] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlConferenceTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlCurrencies] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlDiscountReasons] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlIssueReasons] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlPayoutReasons] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlPOSVoidReasons] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlSubCategories] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdReservationCorrespondenceLog] REBUILD;
    ALTER INDEX ALL ON [dbo].[SsLoggedInUsers] REBUILD;
    ALTER INDEX ALL ON [dbo].[SxDashboardItems] REBUILD;
    ALTER INDEX ALL ON [dbo].[DashboardItems] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorAutomatedCorrespondenceSent] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorConferenceSetupTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorDisplaySequenceSubCategory] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorRecipeProductsQty] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorStockLoss] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorTaxes] REBUILD;
    ALTER INDEX ALL ON [dbo].[GuestOnlineComments] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdConfInvoiceSetup] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdCreditNotes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlAttractions] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlCashDenominations] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlDisplaySequenceCategory] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlDisplaySequenceProduct] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlHousekeepingLocations] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlPOSComments] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlRestaurants] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlVenueSecurity] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdProducts] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdRefCompanies] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdReferal] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdTreeNodes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SlCheckInFields] REBUILD;
    ALTER INDEX ALL ON [dbo].[AccountsBase] REBUILD;
    ALTER INDEX ALL ON [dbo].[ContactsBase] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorCompanySources] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorContactTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorDiscountReasons] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorFeePolicies] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorPOSVoidReasons] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorStockSchedule] REBUILD;
    ALTER INDEX ALL ON [dbo].[GarletorTransactionTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[Reservations] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdCashups] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdConferenceTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdIntRates] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlCompanySources] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlConferenceMenuItems] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlConferenceSetups] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlContactTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlRevenue] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlStockWarnings] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdMealPeriods] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdRateNames] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdReservationTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SlCampaignStatuses] REBUILD;
    ALTER INDEX ALL ON [dbo].[SlDependantTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SlTaskStatuses] REBUILD;
    ALTER INDEX ALL ON [dbo].[SlTaskTypes] REBUILD;
    ALTER INDEX ALL ON [dbo].[SsSequences] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlMealCategory] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlSpecialities] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlRequests] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlVisitReasons] REBUILD;
    ALTER INDEX ALL ON [dbo].[SdlConferenceSetupTypes] REBUILD;
END
GO
