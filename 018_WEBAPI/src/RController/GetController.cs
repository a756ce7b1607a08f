/*
 * Exposes point-of-sale, user, backup, sync, delivery and table operations as HTTP GET endpoints.
 * Most actions take their query-string parameters, forward them to a method on another type and
 * return that result unchanged. State lives in the called types, not in the controller.
 * Asynchronous actions await the call, and two actions hand back the callee's task directly. The
 * backup and restore actions wrap out-parameter results into a MessagesResponseStruct, and the
 * replication count builds its own query arguments.
 */
using BelraBex;
using System.Collections.Generic;
using System.Threading.Tasks;
using WEBAPI.Attributes;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using BelraBex.Point_Of_Sale.Controllers;
using static BelraBex.Point_Of_Sale.Controllers.Sync_Controllers.SyncDown;
using Microsoft.AspNetCore.Http;
using Infrastructure.Common.Utilities;

namespace WEBAPI.Controllers
{
	// [Route("LordaliaServer/WEB")] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
	// [ApiController] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
	// [ReloadCache] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
	public partial class GetController : Controller
	{
		//=== User ================================================================================================================

		[HttpGet("LogOut")]
		public async Task<bool> LogOut(int pCurrentUserID, int pAppType)
		{
			// The integer from the query is cast straight to ShAppTypes. C# enum casts do not
			// check the value, so a number with no named member, such as 99, reaches LogOut as
			// that raw value rather than being rejected here.
			return await GarletorUserLogin.LogOut(pCurrentUserID, (Infrastructure.Common.Enums.ShAppTypes)pAppType);
		}

		//=== Backups ==============================================================================================================

		[HttpGet("RestoreDatabase")]
		public MessagesResponseStruct RestoreDatabase(string pFile, bool pFromInternet)
		{
			// Messages must be initialised before Result. The out variable res is declared and
			// filled by DataBaseRestore inside the Messages initializer, so Result can only read
			// it afterwards; putting Result first would not compile. The list holds exactly one
			// entry, the string DataBaseRestore returns.
			return new MessagesResponseStruct
				{
				Messages = new List<string>(1) { DBBackups.DataBaseRestore(pFile, out var res, pFromInternet) },
				Result = res
			};
		}

		/// <summary>
		/// The string from GetWebBackups for the venue is returned as is, so its format is whatever
		/// that call produces; nothing is parsed or wrapped here.
		/// </summary>
		[HttpGet("GetWebBackups")]
		public string GetWebBackups(int pVenueID)
		{
			return DBBackups.GetWebBackups(pVenueID);
		}

		/// <summary>
		/// pFilename is taken from the query string and forwarded as given, and the bool result
		/// goes back to the caller unchanged.
		/// </summary>
		[HttpGet("DownloadBackupFile")]
		public bool DownloadBackupFile(string pFilename)
		{
			return DBBackups.DownloadBackupFile(pFilename);
		}

		//===  Product  ============================================================================================================

		[HttpGet("GetProductTellExt")]
		public string GetProductTellExt(int pProdID)
		{
			// The product id is passed through and the string result is returned without change.
			return SdhProduct.GetProductTellExt(pProdID);
		}

		//=== Sync ============================================================================================================

		[HttpGet("GetUnprocessedAndErrorScripts")]
		public MessagesResponseStruct GetUnprocessedAndErrorScripts()
		{
			// The whole response struct comes from GetUnprocessedAndErrorScripts, so its Messages
			// and Result are exactly that method's.
			return SdlVenueInfo.GetUnprocessedAndErrorScripts();
		}

		//=== Database backup & Restore

		[HttpGet("DataBaseBackUp2")]
		public MessagesResponseStruct DataBaseBackUp2(int pVenueID, bool pIsSymDSClient)
		{
			// Result is the value DataBaseBackup returns. That call also fills err and exc through
			// out parameters and receives Methods.GetCurrentDate() as its date argument, read once
			// per request at this point.
			var ret = new MessagesResponseStruct
			{
				Messages = new List<string>(),
				Result = DBBackups.DataBaseBackup(pVenueID, pIsSymDSClient, out var err, out var exc,Methods.GetCurrentDate())
			};
			// The out strings are appended after the struct is built, so Messages always ends with
			// exactly two entries in fixed order: index 0 is err and index 1 is exc. A caller
			// reading them by position relies on this order.
			ret.Messages.Add(err);
			ret.Messages.Add(exc);
			return ret;
		}

		/// <summary>
		/// The filter is a SQL LIKE pattern in which % matches any run of characters and _ matches
		/// any one character, so a name such as sym_node matches. The view name and the WHERE
		/// clause go to CountRows as separate strings, and the awaited int is returned.
		/// </summary>
		[HttpGet("GetReplicationSYMTableRows")]
		public async Task<int> GetReplicationSYMTableRows()
		{
			return await DBUtils.CountRows("INFORMATION_SCHEMA.TABLES", "WHERE TABLE_NAME like 'sym_%'");
		}

		//=== POS =============================================================================================================


		[HttpGet("GetPOSProduct")]
			public async Task<Infrastructure.Common.Structs.POSProductModel> GetPOSProduct(int pProductID)
			{
			// The product id is bound from the query string, and the model from
			// ProductsController.GetPOSProduct is awaited and returned unchanged.
			return await ProductsController.GetPOSProduct(pProductID);
			}

		[HttpGet("GetProductIDFromPOSTransaction")]
			public async Task<int> GetProductIDFromPOSTransaction(int pTranID)
			{
			// A transaction id is mapped to a product id by TransactionsController, and the int
			// comes back as is.
			return await TransactionsController.GetProductIDFromPOSTransaction(pTranID);
			}

		[HttpGet("GetPOSRecipeProductIDs")]
			public async Task<List<int>> GetPOSRecipeProductIDs(int pRecipeID, System.DateTime pForDate)
			{
			// pForDate is bound from the query string as a DateTime, so the caller must send text
			// the model binder can parse, such as an ISO 8601 value, before it is forwarded with
			// the recipe id.
			return await ProductsController.GetPOSRecipeProductIDs(pRecipeID, pForDate);
			}

		[HttpGet("GetPOSProductDescriptionByName")]
			public string GetPOSProductDescriptionByName(string pRoomName)
			{
			// The value of pRoomName is passed as the name to look up, and the string is returned
			// synchronously.
			return ProductsController.GetPOSProductDescriptionByName(pRoomName);
			}

		[HttpGet("UpdatePOSFloatAmount")]
			public async Task<bool> UpdatePOSFloatAmount(decimal pFloatAmount, int pUserID)
			{
			// pFloatAmount binds as a decimal from the query. This action returns nothing but the
			// awaited bool, so that bool is the caller's only sign of the outcome.
			return await CashupController.UpdatePOSFloatAmount(pFloatAmount, pUserID);
			}

		[HttpGet("GetSyncDownData")]

		public Task<Infrastructure.Common.Structs.SyncDownModel> GetSyncDownData()
		{
			// The action is not async and returns FetchStandaloneData's task without awaiting it.
			// ASP.NET Core awaits that task before serialising the SyncDownModel, so no extra
			// state machine is built here.
			return SyncDownHosted.FetchStandaloneData();
		}

		[HttpGet("AnyOutstandingPOSCashups")]
		public async Task<bool> AnyOutstandingPOSCashups(int pUserID = -1)
		{
			return await CashupController.AnyOutstandingPOSCashups(pUserID);
		}

		[HttpGet("UserHasCashupForDifferentRevenue")]
		public async Task<bool> UserHasCashupForDifferentRevenue(int pRevenueID, int pUserID)
		{
			// The revenue and user ids are forwarded in that order, and the awaited bool is
			// returned unchanged.
			return await CashupController.UserHasCashupForDifferentRevenue(pRevenueID, pUserID);
		}

		[HttpGet("GetPOSCountries")]
		public List<Infrastructure.Common.Models.SdlCountryModel> GetPOSCountries()
		{
			// The country list is returned synchronously, exactly as CountriesController builds
			// it.
			return CountriesController.GetPOSCountries();
		}

		[HttpGet("GetPOSLookupTitles")]
		public List<Infrastructure.Common.Models.SdlLookupElement> GetPOSLookupTitles()
		{
			return TitlesController.GetPOSLookupTitles();
		}

		[HttpGet("GetPOSStorageAreas")]
		public List<Infrastructure.Common.Models.StorageAreaModel> GetPOSStorageAreas()
		{
			return StorageAreasController.GetPOSStorageAreas();
		}

		[HttpGet("GetPOSProductType")]
		public Infrastructure.Common.Models.SdhProductTypeModel GetPOSProductType(int pTypeID)
		{
			return ProductsController.GetPOSProductType(pTypeID);
		}

		/// <summary>
		/// Despite the route name, the value is a RemotePOSProductTypeStruct from
		/// SalesProductType.GetPOSSalesProductType, not an int, and the action takes no parameters.
		/// </summary>
		[HttpGet("GetPOSProductTypeID")]
		public async Task<Infrastructure.Common.Structs.RemotePOSProductTypeStruct> GetPOSProductTypeID()
		{
			return await SalesProductType.GetPOSSalesProductType();
		}

		[HttpGet("GetEmployeeID")]
		public async Task<int> GetEmployeeID(string pWaiterName)
		{
			return await SdlUser.GetEmployeeID(pWaiterName);
		}

		[HttpGet("CheckReceiptExists")]
		public async Task<bool> CheckReceiptExists(string pReceipt)
		{
			// This action and CheckDailyReceiptExists take the same receipt string but call two
			// different SdhTransaction methods; this controller never combines their answers.
			return await SdhTransaction.CheckReceiptExists(pReceipt);
		}

		[HttpGet("CheckDailyReceiptExists")]
		public async Task<bool> CheckDailyReceiptExists(string pReceipt)
		{
			return await SdhTransaction.CheckDailyReceiptExists(pReceipt);
		}

		[HttpGet("GetPOSAccountName")]
		public async Task<string> GetPOSAccountName(int pAccountID)
		{
			return await AccountsController.GetPOSAccountName(pAccountID);
		}

		[HttpGet("HasCreditNote")]
		public async Task<bool> HasCreditNote(int pPosTabID)
		{
			return await TablesController.HasCreditNote(pPosTabID);
		}

		[HttpGet("GetPOSContactNameSurname")]
		public async Task<string> GetPOSContactNameSurname(int pContactID)
		{
			return await ContactsController.GetPOSContactNameSurname(pContactID);
		}

		[HttpGet("GetPOSRateName")]
		public string GetPOSRateName(int pRateNameID)
		{
			return RatesController.GetPOSRateName(pRateNameID);
		}

		[HttpGet("LoadPOSTransaction1")]
		public async Task<Infrastructure.Common.Models.SdhTransactionModel> LoadPOSTransaction1(int pTransactionID)
		{
			return await TransactionsController.LoadPOSTransaction1(pTransactionID);
		}

		[HttpGet("GetPOSAccountNumber")]
		public async Task<string> GetPOSAccountNumber(int pAccountID)
		{
			return await AccountsController.GetPOSAccountNumber(pAccountID);
		}

		[HttpGet("GetVenueSupplierAccountsString")]
		public async Task<string> GetVenueSupplierAccountsString(bool pDoBalance)
		{
			// pDoBalance is forwarded unchanged, and the awaited string is returned as is.
			return await GarletorAccount.GetVenueSupplierAccountsString(pDoBalance);
		}

		[HttpGet("GetPosPerUnitPrice")]
		public async Task<decimal> GetPosPerUnitPrice(int pRateNameID, int pProductID, System.DateTime pEffectiveDate, decimal pRepeatPrice)
		{
			// The route is GetPosPerUnitPrice, but the call goes to
			// RatesController.GetPerUnitPrice. The rate, product, effective date and repeat price
			// are passed in that order, and the decimal result is returned.
			return await RatesController.GetPerUnitPrice(pRateNameID, pProductID, pEffectiveDate, pRepeatPrice);
		}

		[HttpGet("GetPOSCategories")]
		public async Task<List<Infrastructure.Common.Structs.POSCategoryModel>> GetPOSCategories(int pTerminalID)
		{
			// The route says POS categories, but the call is CategoriesController.GetCategories,
			// filtered only by the terminal id.
			return await CategoriesController.GetCategories(pTerminalID);
		}

		[HttpGet("GetPOSSubCategories")]
		public async Task<List<Infrastructure.Common.Models.SalesSubCategoryModel>> GetPOSSubCategories(int pTerminalID, int pCategoryID)
		{
			return await SubCategoriesController.GetSubCategories(pTerminalID, pCategoryID);
		}

		[HttpGet("GetPOSProducts")]
		public async Task<List<Infrastructure.Common.Structs.POSProductModel>> GetPOSProducts(int pTerminalID, int pRateNameID, bool pIncludeSubCategories)
		{
			// The terminal id, rate name id and the flag for including subcategories are forwarded
			// in that order, and the product list is returned.
			return await ProductsController.GetProducts(pTerminalID, pRateNameID, pIncludeSubCategories);
		}

		[HttpGet("GetPOSReasons")]
		public async Task<List<Infrastructure.Common.Structs.POSReasonModel>> GetPOSReasons()
		{
			return await ReasonsController.GetReasons();
		}

		[HttpGet("GetPOSVenueInfo")]
		public Infrastructure.Common.Models.SdlVenueInfoModel GetPOSVenueInfo()
		{
			return VenueController.GetPOSVenueInfo();
		}


		[HttpGet("GetTerminals")]
		public List<Infrastructure.Common.Models.SdhTerminalModel> GetTerminals()
		{
			return TerminalsController.GetTerminals();
		}


		[HttpGet("GetPOSRates")]
		public async Task<List<Infrastructure.Common.Models.SdhRateNameModel>> GetPOSRates()
		{
			return await RatesController.LoadAll();
		}

		[HttpGet("GetPOSPaymentDevices")]
		public List<Infrastructure.Common.Models.SdlPaymentDevicesModel> GetPOSPaymentDevices()
		{
			return PaymentDevicesController.GetActivePaymentDevices();
		}

		[HttpGet("GetPOSUsers")]
		public List<Infrastructure.Common.Models.SdlUserModel> GetPOSUsers(bool pActiveOnly)
		{
			return UsersController.LoadAll(pActiveOnly);
		}

		[HttpGet("IsESDConnected")]
		public bool IsESDConnected()
		{
			// A synchronous call whose bool is returned directly, with no parameters from the
			// request.
			return InspurESDInterface.IsESDConnected();
		}

		[HttpGet("UserPOSAppSecurityExist")]
		public async Task<bool> UserPOSAppSecurityExist(int pActiveUserID,
														int pAppSecurityID)
		{
			// Both ids are forwarded in the order user then security id, and the awaited bool
			// answers whether that pairing exists.
			return await AppSecuritiesController.UserPOSAppSecurityExist(pActiveUserID, pAppSecurityID);
		}

		[HttpGet("UserOpenTableExists")]
		public async Task<bool> UserOpenTableExists(int pUserID)
	  {
			return await TablesController.UserOpenTableExists(pUserID);
		}

		#region TablesController

		[HttpGet("GetPOSTables")]		
		public async Task<List<Infrastructure.Common.Models.SdhPosTabModel>> GetPOSTables(int pActiveUserID, Infrastructure.Common.Enums.PosTableType pType)
		{
			// pType binds to the PosTableType enum. ASP.NET Core model binding accepts either a
			// member name or its number in the query string.
			return await TablesController.LoadAll(pActiveUserID,pType);
		}

		[HttpGet("LoadOpenTablesForAllUsers")]
		public async Task<List<Infrastructure.Common.Models.SdhPosTabModel>> LoadOpenTablesForAllUsers()
		{
			return await TablesController.LoadOpenTablesForAllUsers();
		}

		[HttpGet("UpdateTableName")]
		public async Task<bool> UpdateTableName(string pTableName,
												int pPOSTabID,
												int pActiveUserID)
		{
			// The arguments are passed in the order name, tab id, user id, matching the callee's
			// parameter list.
			return await TablesController.UpdateTableName(pTableName, pPOSTabID, pActiveUserID);
		}

		[HttpGet("TableNameExists")]
		public async Task<bool> TableNameExists(string pTableName,
												bool pPermitDuplicates, 
												int pActiveUserID)
		{
			// pPermitDuplicates is passed through as given, so any rule about duplicate names is
			// decided by TableNameExists, not here.
			return await TablesController.TableNameExists(pTableName, pPermitDuplicates, pActiveUserID);
		}

		[HttpGet("GetTabBalanceFromDatabase")]
		public async Task<decimal> GetTabBalanceFromDatabase(int pPosTabID)
		{
			return await TablesController.GetTabBalanceFromDatabase(pPosTabID);
		}

		[HttpGet("MayReinstateTable")]
		public async Task<bool> MayReinstateTable(int pPosTabID)
		{
			return await TablesController.MayReinstateTable(pPosTabID);
		}

		[HttpGet("ReinstateClosedTable")]
		public async Task<Infrastructure.Common.Structs.POSResponseStruct> ReinstateClosedTable(int pPosTabID, int pActiveUserID)
		{
			// The POSResponseStruct from ReinstateClosedTable is returned unchanged;
			// MayReinstateTable is a separate endpoint and is not called first by this action.
			return await TablesController.ReinstateClosedTable(pPosTabID, pActiveUserID);
		}

		#endregion TablesController

		[HttpGet("GetDailyTransactionsTotal")]
		public async Task<decimal> GetDailyTransactionsTotal(int pAccountID)
		{
			return await AccountsController.GetDailyTransactionsTotal(pAccountID);
		}

		#region TransactionsController

		[HttpGet("GetPosUnprocessedTransactions")]
		public async Task<List<Infrastructure.Common.Models.SdhTransactionModel>> GetPosUnprocessedTransactions(bool pOnlyUnProcessed, int pPosTabID)
		{
			return await TransactionsController.GetPosUnprocessedTransactions(pOnlyUnProcessed, pPosTabID);
		}

		[HttpGet("AllPOSTransactionsAllocated")]
		public async Task<bool> AllPOSTransactionsAllocated(int pPosTabID)
		{
			return await TransactionsController.AllPOSTransactionsAllocated(pPosTabID);
		}
		
		[HttpGet("AllocateTransDirectlyToRoom")]
		public async Task<bool> AllocateTransDirectlyToRoom(int pResID, int pPosTabID, int pActiveUserID)
		{
			return await TransactionsController.AllocateTransDirectlyToRoom(pResID, pPosTabID, pActiveUserID);
		}

		[HttpGet("TransferPOSTransDirectlyToRoom")]
		public Task<bool> TransferPOSTransDirectlyToRoom(int pPosTabID, int pActiveUserID, string pLordaliaAPI)
		{
			// Like GetSyncDownData, this action returns the callee's task unawaited. The
			// pLordaliaAPI string is forwarded as the third argument.
			return TransactionsController.TransferPOSTransDirectlyToRoom(pPosTabID, pActiveUserID,  pLordaliaAPI);
		}

		#endregion TransactionsController

		#region ReservationsController

		[HttpGet("LoadPOSPostReservations")]
		public async Task<List<Infrastructure.Common.Structs.ReserTagInfo>> LoadPOSPostReservations(int pFilterResID)
		{
			return await ReservationsController.LoadPOSPostReservations(pFilterResID);
		}

		[HttpGet("CheckIfReservationProductsExist")]
		public async Task<bool> CheckIfReservationProductsExist(int pResID, int pAccountID, int pContactID)
		{
			return await ReservationsController.CheckIfReservationProductsExist(pResID, pAccountID, pContactID);
		}
		
		#endregion ReservationsController

		#region PaymentController

		[HttpGet("GetAccountCreditLimit")]
		public async Task<bool> GetAccountCreditLimit(int pAccountID, decimal pTotal)
		{
			// The result is a bool computed from the account id and the total, not a limit amount,
			// and it is returned unchanged.
			return await AccountsController.GetAccountCreditLimit(pAccountID, pTotal);
		}

		[HttpGet("GetTipUsersAccounts")]
		public List<Infrastructure.Common.Structs.POSTipUserAccountsModel> GetTipUsersAccounts()
		{
			return TipUsersAccountsController.GetTipUsersAccounts();
		}

		[HttpGet("EditPosPaymentTransaction")]
		public async Task<bool> EditPosPaymentTransaction(int pTranID, int pPaymentTypeID, int pPosTabID, int pActiveUserID)
		{
			// The transaction, payment type, tab and user ids are forwarded in that order.
			return await TransactionsController.EditPosPaymentTransaction(pTranID, pPaymentTypeID, pPosTabID, pActiveUserID);
		}

		[HttpGet("UpdateNonProductPOSPrinted")]
		public async Task<bool> UpdateNonProductPOSPrinted(int pPosTabID)
		{
			return await TransactionsController.UpdateNonProductPOSPrinted(pPosTabID);
		}
		#endregion PaymentController

		#region TablesController



		[HttpGet("GetPOSTable")]
		public async Task<Infrastructure.Common.Models.SdhPosTabModel> GetPOSTable(int pPosTabID)
		{
			return await TablesController.Load(pPosTabID);
		}
		
		[HttpGet("GetIsPOSTableClosed")]
		public async Task<bool> GetIsPOSTableClosed(int pPosTabID)
		{
			return await TablesController.IsTableClosed(pPosTabID);
		}

		[HttpGet("GetPOSTableTransactions")]
		public async Task<List<Infrastructure.Common.Structs.POSTransactionDisplay>> GetPOSTableTransactions(int pPosTabID, bool pClosedTable, string pSeparatorText)
		{
			// This action and GetTableTransactionsBalance take the same three parameters: this one
			// returns the transaction rows and the other a decimal balance. pSeparatorText is
			// passed to both.
			return await TransactionsController.GetTransactions(pPosTabID, pClosedTable, pSeparatorText);
		}

		[HttpGet("GetTableTransactionsBalance")]
		public async Task<decimal> GetTableTransactionsBalance(int pPosTabID, bool pClosedTable, string pSeparatorText)
		{
			return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.GetTableTransactionsBalance(pPosTabID, pClosedTable, pSeparatorText);
		}

		[HttpGet("IsPOSDouble")]
		public async Task<bool> IsPOSDouble(int pTranID)
		{
			return await TransactionsController.IsPOSDouble(pTranID);
		}

		[HttpGet("ChangePOSTableCovers")]
		public async Task<bool> ChangePOSTableCovers(int pPosTabID, int pCovers, int pActiveUserID)
		{
			return await TablesController.ChangeCovers(pPosTabID, pCovers, pActiveUserID);
		}

		[HttpGet("CheckPOSTableHeldByUserID")]
		public async Task<string> CheckPOSTableHeldByUserID(int pPosTabID, int pActiveUserID, string pTerminalNo)
		{
			// The string returned by CheckHeldByUserID goes back as is. pTerminalNo is a string
			// parameter, not a number.
			return await TablesController.CheckHeldByUserID(pPosTabID, pActiveUserID, pTerminalNo);
		}

		[HttpGet("GetPOSTableCloseStatus")]
		public async Task<TableCloseStatusStruct> GetPOSTableCloseStatus(int pPosTabID, int pActiveUserID, string pTerminalNo)
		{
			// The TableCloseStatusStruct comes from TablesController.GetTableCloseStatus for the
			// same tab, user and terminal inputs as CheckPOSTableHeldByUserID.
			return await TablesController.GetTableCloseStatus(pPosTabID, pActiveUserID, pTerminalNo);
		}


		[HttpGet("ChangePOSTableHeldByUserID")]
		public bool ChangePOSTableHeldByUserID(int pPosTabID, bool pTakeHold, int pActiveUserID,
			int pSupervisorID = -1)
		{
			// A synchronous action. pSupervisorID defaults to -1 when omitted, and pTakeHold is
			// forwarded as given with the other ids.
			return TablesController.ChangeHeldByUserID(pPosTabID, pTakeHold, pActiveUserID, pSupervisorID);
		}

		[HttpGet("GetPredefinedTables")]
		public List<Infrastructure.Common.Models.PredefinedTableModel> GetPredefinedTables()
		{
			return PreDefinedTablesController.GetPredefinedTables();
		}
		#endregion TablesController

		#region DeliveryController

		[HttpGet("GetDelivery")]
		public async Task<Infrastructure.Common.Models.PosDeliveryModel> GetDelivery(int pPosTabID)
		{
			// The delivery for a tab id is awaited and returned as the model DeliveryController
			// produces.
			return await DeliveryController.GetDelivery(pPosTabID);
		}
		
		[HttpGet("GetPOSDeliveryContact")]
		public async Task<Infrastructure.Common.Models.DeliveryContact> GetPOSDeliveryContact(int pContactID)
		{
			return await DeliveryController.GetDeliveryContact(pContactID);
		}

		#endregion DeliveryController

		#region TablesController

		[HttpGet("GetCombineTableList")]
		public async Task<List<Infrastructure.Common.Structs.CombineTableListStruct>> GetCombineTableList(int pPosTabID, int pUserID)
		{
			// The list of tables that may be combined is fetched per tab and user, and the structs
			// are returned unchanged.
			return await TablesController.GetCombineTableList(pPosTabID, pUserID);
		}

		[HttpGet("CombineTables")]
		public async Task<bool> CombineTables(int pOldTabID, int pNewTabID, string pTableName,
			int pActiveUserID, int pSupervisorUserID)
		{
			// The old and new tab ids, the name and both user ids are forwarded in that order, so
			// callers must keep old before new.
			return await TablesController.CombineTables(pOldTabID, pNewTabID, pTableName, pActiveUserID, pSupervisorUserID);
		}

		#endregion TablesController

		#region DeliveryController

		[HttpGet("GetDeliveriesForContact")]
		public async Task<List<Infrastructure.Common.Models.PosDeliveryModel>> GetDeliveriesForContact(int pContactID, int pCount)
		{
			// pCount is passed with the contact id to GetDeliveriesForContact, and the resulting
			// list is returned unchanged.
			return await DeliveryController.GetDeliveriesForContact(pContactID, pCount);
		}

		#endregion DeliveryController

	}
}
