/*
 * Builds dashboard figures from the database and the in-memory cache. One private method sends a
 * single batch of eight SELECT statements and turns its result tables into monthly occupancy and
 * revenue figures. GetManagementAlerts starts many alert lookups as parallel tasks, then waits on
 * each one to fill a ManagementAlerts object. Most lookups take a pDoCount flag: true returns a
 * boxed int count and false returns a list of detail rows, so callers must cast the object result
 * to match. Lookup failures are rethrown wrapped with a message; GetManagementAlerts instead logs
 * them and returns an empty alerts object.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.SHD;
using static Infrastructure.Common.SHD.Models;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace BelraBex
{
	public partial class Dashboard
	{
		/// <summary>
		/// Sends one multi-statement batch and reads the result tables back by position, so the
		/// order of the Append calls below decides what each case in the switch means. pGross
		/// chooses between the full Amount and Amount minus Tax1 in every revenue sum.
		/// </summary>
		private static async Task<RevenueMonthData> getRevenueMonthData(int pProductTypeID, bool pGross, DateTime mStartDate, DateTime mEndDate, bool isThirdMonth)
		{
			DataSet SQLDataSet = new DataSet();
			RevenueMonthData revenueData = new RevenueMonthData();
			try
			{
				// Shared reservation filter: active and not a no-show. A pProductTypeID of zero or
				// less means every product type, and the subquery filter is left out.
				string Where = " AND R.IsActive= " + DatabaseHandler.SQLBoolean(true) +
							   " AND R.NoShow= " + DatabaseHandler.SQLBoolean(false) +
							   (pProductTypeID <= 0 ? "" : " AND (SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = R.ProductID) = @ProductTypeID");

				// Limits the filter further to 24-hour reservations that are neither conference
				// nor temp-storage bookings.
				Where += " AND R.IsConference=" + DatabaseHandler.SQLBoolean(false) +
						" AND R.TempStorage=" + DatabaseHandler.SQLBoolean(false) +
						" AND R.Is24Hours=" + DatabaseHandler.SQLBoolean(true);

				// Overlap test: a stay counts if it arrives on or before the end and departs after
				// the start. A stay that departs exactly at @StartDate is excluded.
				string DateWhere = " AND R.DateArrival <= @EndDate" +
								   " AND R.DateDepart > @StartDate";

				StringBuilder StringBuild = new StringBuilder();

				// Table 0: count of active, non-hidden products whose type is an active, 24-hour
				// room type.
				StringBuild.Append("SELECT COUNT(*) FROM SdlProducts P WITH (NOLOCK)" +
					" WHERE P.IsActive=" + DatabaseHandler.SQLBoolean(true) +
					" AND P.ProductTypeID IN (SELECT PT.ProductTypeID FROM SdlProductTypes PT WITH (NOLOCK)" +
					" WHERE PT.ProductTypeType = " + (int)EProductTypeType.Room + " AND "+
					" PT.Is24Hours=" + DatabaseHandler.SQLBoolean(true) +
					" AND PT.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")" +
					" AND P.IsHidden=" + DatabaseHandler.SQLBoolean(false) + 
					(pProductTypeID <= 0 ? "" : " AND P.ProductTypeID = @ProductTypeID"));
				// The semicolons split the batch into separate statements, so Fill produces one
				// DataTable per SELECT.
				StringBuild.Append(";");
				StringBuild.AppendLine();
				// Table 1: arrival and departure of every matching reservation that is not out of
				// service.
				StringBuild.Append("SELECT R.DateArrival,R.DateDepart FROM SdReservations R WITH (NOLOCK) " +
					" WHERE R.ReservationStatusID <> " + (int)EReservationStatusType.OutOfService);
				StringBuild.Append(Where);
				StringBuild.Append(DateWhere);
				StringBuild.Append(";");
				StringBuild.AppendLine();
				// Table 2: the same filters, but only out-of-service reservations, which are later
				// taken off availability.
				StringBuild.Append("SELECT R.DateArrival,R.DateDepart FROM SdReservations R WITH (NOLOCK) " +
					" WHERE R.ReservationStatusID = " + (int)EReservationStatusType.OutOfService);
				StringBuild.Append(Where);
				StringBuild.Append(DateWhere);
				StringBuild.Append(";");
				StringBuild.AppendLine();
				// Table 3: room revenue. Every revenue table repeats this gross or net choice.
				if (pGross)
				{
					StringBuild.Append("SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE");
				}
				else
				{
					StringBuild.Append("SELECT SUM(T.Amount - T.Tax1) FROM SdTransactions T WITH (NOLOCK) WHERE");
				}
				// Both DateEffective bounds are inclusive. Transactions that have a
				// Cancel_TransactionID are excluded.
				StringBuild.Append(" (T.DateEffective >= @StartDate AND " +
					" T.DateEffective <= @EndDate)");
				StringBuild.Append(" AND T.Cancel_TransactionID IS NULL");
				// Revenue is limited to the chosen product type, or else to any product whose type
				// is a room type.
				if (pProductTypeID > 0)
				{
					StringBuild.Append(" AND (SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = T.ProductID) = @ProductTypeID");
				}
				else
				{
					StringBuild.Append(" AND (SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = T.ProductID) IN (SELECT PT.ProductTypeID FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType = " + (int)EProductTypeType.Room + ")");
				}
				StringBuild.Append(";");
				// Table 4: revenue for temp-storage product types. No product type filter applies
				// here.
				if (pGross)
				{
					StringBuild.Append("SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE");
				}
				else
				{
					StringBuild.Append("SELECT SUM(T.Amount - T.Tax1) FROM SdTransactions T WITH (NOLOCK) WHERE");
				}
				StringBuild.Append(" (T.DateEffective >= @StartDate AND " +
					" T.DateEffective <= @EndDate)");
				StringBuild.Append(" AND T.Cancel_TransactionID IS NULL");
				StringBuild.Append(" AND (SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = T.ProductID) " +
									" IN (SELECT PT.ProductTypeID FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType = " + (int)EProductTypeType.TempStorage + ")");
				StringBuild.Append(";");
				// Table 5: trade and general discount transactions together.
				if (pGross)
				{
					StringBuild.Append("SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE");
				}
				else
				{
					StringBuild.Append("SELECT SUM(T.Amount - T.Tax1) FROM SdTransactions T WITH (NOLOCK) WHERE");
				}
				StringBuild.Append(" (T.DateEffective >= @StartDate AND " +
					" T.DateEffective <= @EndDate)");
				StringBuild.Append(" AND T.Cancel_TransactionID IS NULL");
				StringBuild.Append(" AND T.ExpenseTypeID IS NOT NULL AND T.ExpenseTypeID IN (" + (int)EExpenseType.TradeDiscount + ","
													+ (int)EExpenseType.GeneralDiscount + ")");
				StringBuild.Append(";");
				// Table 6: trade discount transactions only.
				if (pGross)
				{
					StringBuild.Append("SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE");
				}
				else
				{
					StringBuild.Append("SELECT SUM(T.Amount - T.Tax1) FROM SdTransactions T WITH (NOLOCK) WHERE");
				}
				StringBuild.Append(" (T.DateEffective >= @StartDate AND " +
					" T.DateEffective <= @EndDate)");
				StringBuild.Append(" AND T.Cancel_TransactionID IS NULL");
				StringBuild.Append(" AND T.ExpenseTypeID IS NOT NULL AND T.ExpenseTypeID IN (" + (int)EExpenseType.TradeDiscount + ")");
				StringBuild.Append(";");
				// Table 7: general discount transactions only.
				if (pGross)
				{
					StringBuild.Append("SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE");
				}
				else
				{
					StringBuild.Append("SELECT SUM(T.Amount - T.Tax1) FROM SdTransactions T WITH (NOLOCK) WHERE");
				}
				StringBuild.Append(" (T.DateEffective >= @StartDate AND " +
					" T.DateEffective <= @EndDate)");
				StringBuild.Append(" AND T.Cancel_TransactionID IS NULL");
				StringBuild.Append(" AND T.ExpenseTypeID IS NOT NULL AND T.ExpenseTypeID IN (" + (int)EExpenseType.GeneralDiscount + ")");
				StringBuild.Append(";");

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(StringBuild.ToString());
					DB.AddParameter("@StartDate", DbType.DateTime, mStartDate, ParameterDirection.Input);
					DB.AddParameter("@EndDate", DbType.DateTime, mEndDate, ParameterDirection.Input);
					// @ProductTypeID is always bound. When pProductTypeID is zero or less, no
					// statement in the batch refers to it.
					DB.AddParameter("@ProductTypeID", DbType.Int32, pProductTypeID, ParameterDirection.Input);
					using (var SQLAdapter = await DB.CreateAdapter())
					{
						// Fill loads the result sets in statement order, so Tables[0] through
						// Tables[7] line up with the cases below.
						SQLAdapter.Fill(SQLDataSet);
					}
				}

				// The heading is the month name and four-digit year of the start date.
				revenueData.Headding = mStartDate.ToString("MMMM yyyy");

				decimal totalTradeDiscount = decimal.Zero;
				decimal totalGeneralDiscount = decimal.Zero;
				decimal totalDiscount = decimal.Zero;

				if (SQLDataSet != null && SQLDataSet.Tables != null && SQLDataSet.Tables.Count > 0)
				{
					for(int i=0; i< SQLDataSet.Tables.Count; i++)
					{
						foreach (DataRow SQLRow in SQLDataSet.Tables[i].Rows)
						{
							switch (i)
							{
								case 0:
									// A window within one calendar day counts as one day.
									// Otherwise the span is rounded to whole days: from midnight
									// to one second before midnight 30 days later is 30.99, giving
									// 31.
									int days = mStartDate.Date == mEndDate.Date ? 1 : Convert.ToInt32((mEndDate - mStartDate).TotalDays);

									int numberOfProduct = SQLRow[0] == null || SQLRow[0] == DBNull.Value ? 0 : Convert.ToInt32(SQLRow[0]);

									// Available room-nights: 20 rooms over 31 days gives 620.
									revenueData.Available = numberOfProduct * days;
									break;
								case 1:
								case 2:
									// A row is skipped only when both its dates are null.
									if ((SQLRow[0] != null && SQLRow[0] != DBNull.Value) ||
										 (SQLRow[1] != null && SQLRow[1] != DBNull.Value))
									{
										DateTime resStartDate = Convert.ToDateTime(SQLRow[0]);
										DateTime resEndDate = Convert.ToDateTime(SQLRow[1]);

										// Clips the stay to the window. The test compares dates
										// only, but the clipped value takes the window's full
										// DateTime.
										if (resStartDate.Date < mStartDate.Date)
										{
											resStartDate = mStartDate;
										}
										if (resEndDate.Date > mEndDate.Date)
										{
											resEndDate = mEndDate;
										}
										
										// A same-day stay counts as one night; other stays give
										// fractional days that are rounded when added. A stay that
										// arrives before the window and departs three days into it
										// is clipped to the window start, giving 3.
										double days2 = resEndDate.Date == resStartDate.Date ? 1 : (resEndDate - resStartDate).TotalDays;

										if (i == 1)
										{
											revenueData.Occupied += Convert.ToInt32(days2);
										}
										else
										{
											revenueData.OutOfService += Convert.ToInt32(days2);
										}
									}
									break;
								case 3:
									// SUM returns a single row, which is DBNull when no
									// transaction matches, and that counts as zero.
									revenueData.TotalAccomRevenue += (SQLRow[0] == null || SQLRow[0] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(SQLRow[0]));
									break;
								case 4:
									totalDiscount += (SQLRow[0] == null || SQLRow[0] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(SQLRow[0]));
									break;
								case 6:
									// Discounts are added as absolute values, so the totals are
									// positive whatever sign is stored.
									totalTradeDiscount += Math.Abs(SQLRow[0] == null || SQLRow[0] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(SQLRow[0]));
									break;
								case 7:
									totalGeneralDiscount += Math.Abs(SQLRow[0] == null || SQLRow[0] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(SQLRow[0]));
									break;
							}
						}
					}
					// Out-of-service nights come off availability before the ratios are taken: 620
					// - 20 = 600.
					revenueData.Available -= revenueData.OutOfService;
					// Revenue per available night, with 0 when nothing is available so there is no
					// division by zero: 30000 / 600 = 50.
					revenueData.RevenuePerAvailable = revenueData.Available > 0 ? 
														(revenueData.TotalAccomRevenue / revenueData.Available) : 
														0;
					// Average rate per occupied night: 30000 / 450 = 66.67.
					revenueData.AverageNightRate = revenueData.Occupied  > 0 ? 
													(revenueData.TotalAccomRevenue / revenueData.Occupied) : 
													0;
					// The decimal cast avoids integer division: 450 / 600 * 100 = 75, where
					// integer division would give 0.
					revenueData.OccupancyPercentage = revenueData.Available > 0 ? 
														((revenueData.Occupied / (decimal)revenueData.Available) * 100) : 
														0;

					// revenueData is new in this call, so these additions amount to assignments.
					revenueData.TradeDiscount += totalTradeDiscount;
					revenueData.GeneralDiscount += totalGeneralDiscount;
					revenueData.Revenue += revenueData.TotalAccomRevenue; 
				}
			}
			catch (Exception ex)
			{
				// Any failure, whether from SQL, conversion or the database handler, reaches the
				// caller with the original exception as InnerException.
				throw new Exception("BelraBex.Dashboard : Error in getRevenueMonthData(), could not get Data...", ex);
			}
			return revenueData;
		}

		/// <summary>
		/// Every lookup is started at once on the thread pool so they run concurrently; the method
		/// then blocks on each in turn. All tasks are already running, so the order of the Wait
		/// calls affects only the point at which a failure is seen. A faulted task makes Wait throw
		/// an AggregateException, which the outer catch turns into an all-default result.
		/// </summary>
		public static ManagementAlerts GetManagementAlerts(DateTime pStartDate, DateTime pEndDate)
		{
			pEndDate = pEndDate.ToEndOfDay();
			ManagementAlerts managementAlerts = new ManagementAlerts();

			try
			{
				// The backup lookup catches and logs its own errors and returns null. A backup
				// failure then shows as "ERROR" rather than discarding every other alert.
				var getBackupStatus = Task.Run(async () => {
							object latestBackupData = null;

							try
							{
								ClientBackupDetails backupData = await PMS2SHD.GetLatestBackupDataFromLordalia(SdlCache.ActiveVenue.VenueID);
								latestBackupData = backupData;
							}
							catch (Exception ex)
							{
								CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaBackup, "", ex);
							}
							return latestBackupData;
						});

				// In count mode the lookups return a boxed int, which Convert.ToInt32 unwraps.
				var getProductNoCostPrice = Task.Run(async () => {
							return Convert.ToInt32(await GetProductsNoCostPrice(true, pStartDate));
						});

				var getUnAllocatedPaymentsExpenses = Task.Run(async () => {
							return Convert.ToInt32(await GetUnAllocatedPaymentsExpenses(true, pStartDate));
						});

				var getUnprocessedProvisionalConfirmed = Task.Run(async () => {
							return Convert.ToInt32(await GetUnprocessedProvisionalConfirmed(true, pStartDate, pEndDate));
						});

				var getZeroAccomBalanceReservations = Task.Run(async () => {
							// The zero-balance figure is kept as a string, unlike the other
							// counts.
							return Convert.ToString(await GetZeroAccomBalanceReservations(true, pStartDate, pEndDate));
						});

				var getCloseDate = Task.Run(async () => {
						return await GetStockCloseDate();
					});

				var getDayEndDate = Task.Run(async () => {
						return await GetLastDayEndDate();
					});

				var getActiveOutReservations = Task.Run(async () => {
						return Convert.ToInt32(await GetActiveOutReservations(true, pStartDate, pEndDate));
					});

				var getOutOfDateNotes = Task.Run(async () => {
							return Convert.ToInt32(await GetOutOfDateNotes(true, pStartDate));
					});

				// GetSuperUsers and GetExpiryRates only read the cache and are synchronous;
				// Task.Run lets them run alongside the database lookups.
				var getSuperUsers = Task.Run(() => {
								return Convert.ToInt32(GetSuperUsers(true));
								});

				var getExpiryRates = Task.Run(() =>
					{
						return Convert.ToInt32(GetExpiryRates(true, pStartDate));
					});

				var getIncompleteStockTakes = Task.Run(async () =>
					{
						return Convert.ToInt32(await GetIncompleteStockTakes(true, pStartDate));
					});

				var getUninvoicedCheckedOut = Task.Run(async () =>
					{
						return Convert.ToInt32(await SdhReservation.GetUnInvoicedCheckedOutResers(true, pStartDate, true));
					});

				// Blocking here is only the first point where a fault can surface; the remaining
				// tasks keep running.
				getCloseDate.Wait();
				DateTime closeDate = getCloseDate.Result;
				// DateTime.MinValue means no stock close has been recorded, and it is shown as
				// "Never".
				managementAlerts.LastStockClose = closeDate == DateTime.MinValue ? "Never" : closeDate.ToString("dd MMM yyyy");

				getDayEndDate.Wait();
				DateTime dayEndDate = getDayEndDate.Result;
				managementAlerts.LastDayEnd = dayEndDate == DateTime.MinValue ? "Never" : dayEndDate.ToString("dd MMM yyyy");

				getActiveOutReservations.Wait();
				managementAlerts.ActiveOutReservations = getActiveOutReservations.Result;

				getOutOfDateNotes.Wait();
				managementAlerts.OutOfDateNotes = getOutOfDateNotes.Result;

				getSuperUsers.Wait();
				managementAlerts.SuperUserCount = getSuperUsers.Result;

				getExpiryRates.Wait();
				managementAlerts.ExpiringRates = getExpiryRates.Result;

				getIncompleteStockTakes.Wait();
				managementAlerts.IncompleteStockTakes = getIncompleteStockTakes.Result;

				getUninvoicedCheckedOut.Wait();
				managementAlerts.UnInvoicedCheckedOut = getUninvoicedCheckedOut.Result;

				getProductNoCostPrice.Wait();
				managementAlerts.ProductsNoCostPrice = getProductNoCostPrice.Result;

				getUnAllocatedPaymentsExpenses.Wait();
				managementAlerts.UnAllocatedPaymentsExpenses = getUnAllocatedPaymentsExpenses.Result;

				getUnprocessedProvisionalConfirmed.Wait();
				managementAlerts.UnprocessedConfirmedProvisional = getUnprocessedProvisionalConfirmed.Result;

				getZeroAccomBalanceReservations.Wait();
				managementAlerts.ZeroAccomBalanceReservations = getZeroAccomBalanceReservations.Result;

				getBackupStatus.Wait();
				// Null means the backup lookup threw or returned nothing.
				if(getBackupStatus.Result == null)
				{
					managementAlerts.LastBackupDate = "ERROR";
				}
				else
				{
					ClientBackupDetails backUpDetails = (ClientBackupDetails)getBackupStatus.Result;
					// A backup with no write time, that is MinValue, is shown as "Never".
					managementAlerts.LastBackupDate = backUpDetails.LastWriteTime == DateTime.MinValue ? "Never" : backUpDetails.LastWriteTime.ToString("dd MMM yyyy");
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaGeneral, "BelraBex.Dashboard : Error getting Management Alerts...", ex);
				// Replacing the object drops any fields already filled, so a failed run does not
				// return partial results.
				managementAlerts = new ManagementAlerts();
			}
			return managementAlerts;
		}


		/// <summary>
		/// TOP 1 with a descending sort gives the latest SalesReconDate. If SdSalesRecon is empty
		/// the loop never runs and DateTime.MinValue is returned, which GetManagementAlerts shows
		/// as "Never".
		/// </summary>
		private static async Task<DateTime> GetLastDayEndDate()
		{
			DateTime dayEndDate = DateTime.MinValue;
			try
			{
				string Select = "SELECT TOP 1 SalesReconDate FROM SdSalesRecon WITH (NOLOCK) ORDER BY SalesReconDate DESC";
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(Select);
					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							dayEndDate = await DB.SQLGetDateTime(SQLdta, 0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("BelraBex.Dashboard : Error getting Last DayEnd Date...", ex);
			}
			return dayEndDate;
		}

		/// <summary>
		/// Passes the last stock close date through from StockClose so it can run as one of the
		/// dashboard tasks.
		/// </summary>
		private static async Task<DateTime> GetStockCloseDate()
		{
			return await StockClose.GetLastStockCloseDate();
		}

		/// <summary>
		/// Asks the debtor verification query for payments and expenses only, starting at pDate and
		/// with DateTime.MinValue as the end. Count mode reads the first cell of the first row, and
		/// an empty table leaves the count at 0. List mode maps column 0 to folio, 1 to account, 2
		/// to type and 3 to amount.
		/// </summary>
		public static async Task<object> GetUnAllocatedPaymentsExpenses(bool pDoCount, DateTime pDate)
		{
			int count = 0;
			List<UnAllocatedPayExp> aUnAllocated = new List<UnAllocatedPayExp>();
			try
			{
				// pVerifyZeroValueAccom is false here, which sets this query apart from
				// GetZeroAccomBalanceReservations.
				TransactionsVerifyStruct verifyStruct = new TransactionsVerifyStruct()
				{
					pVerifyZeroValueAccom = false,
					pPayments = true,
					pExpenses = true,
					pStartDate = pDate,
					pEndDate = DateTime.MinValue
				};

				DataTable SQLdta = await SdhDebtor.GetVerificationTransactionsDataTable(pDoCount, verifyStruct);

				if(pDoCount)
				{
					if (SQLdta != null && SQLdta.Rows != null && SQLdta.Rows.Count > 0)
					{						   
						count = Convert.ToInt32(SQLdta.Rows[0][0]);
					}
				}
				else
				{
					foreach (DataRow Row in SQLdta.Rows)
					{
						UnAllocatedPayExp unAllocatedItem = new UnAllocatedPayExp();
						unAllocatedItem.Account = Convert.ToString(Row.ItemArray[1]);
						unAllocatedItem.Folio = Convert.ToInt32(Row.ItemArray[0]);
						unAllocatedItem.Type = Convert.ToString(Row.ItemArray[2]);
						unAllocatedItem.Amount = Convert.ToDecimal(Row.ItemArray[3]);
						aUnAllocated.Add(unAllocatedItem);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("BelraBex.Dashboard : Error getting Un-Allocated Payments/Expenses...", ex);
			}
			return pDoCount ? (object)count : aUnAllocated;

		}

		/// <summary>
		/// Count mode adds the counts for Confirmed and Provisional reservations in the range. List
		/// mode returns rows for the single status given by pReservationStatusID; the default -1,
		/// or any other value, returns an empty list.
		/// </summary>
		public static async Task<object> GetUnprocessedProvisionalConfirmed(bool pDoCount, DateTime pStartDate, DateTime pEndDate, int pReservationStatusID = -1)
		{
			List<UnprocessedConfirmedProvisional> unprocessedConfirmedProvisionals = new List<UnprocessedConfirmedProvisional>();
			int count = 0;
			try
			{
				if(pDoCount)
				{
					// The status is passed as an int, and -1 fills the argument that follows it.
					var resDebtors = await SdhDebtor.GetResDebtorsByResStatusDataTable(pDoCount, false, (int)EReservationStatusType.Confirmed, -1, pStartDate, pEndDate);

					if (resDebtors != null && resDebtors.Rows != null && resDebtors.Rows.Count > 0)
					{
						count += Convert.ToInt32(resDebtors.Rows[0][0]);
					}

					resDebtors = await SdhDebtor.GetResDebtorsByResStatusDataTable(pDoCount, false, (int)EReservationStatusType.Provisional, -1, pStartDate, pEndDate);

					if (resDebtors != null && resDebtors.Rows != null && resDebtors.Rows.Count > 0)
					{
						count += Convert.ToInt32(resDebtors.Rows[0][0]);
					}
				}
				else
				{
					if(pReservationStatusID == (int)EReservationStatusType.Confirmed)
					{
						var resDebtors = await SdhDebtor.GetResDebtorsByResStatusDataTable(pDoCount, false, (int)EReservationStatusType.Confirmed, -1, pStartDate, pEndDate);

						foreach (DataRow Row in resDebtors.Rows)
						{
							UnprocessedConfirmedProvisional item = new UnprocessedConfirmedProvisional();
							// Columns 0 to 5 are folio, guest name, room, arrival, departure and
							// amount. The Provisional branch below maps them the same way.
							item.Folio = Convert.ToInt32(Row.ItemArray[0]);
							item.GuestName = Convert.ToString(Row.ItemArray[1]);
							item.Room = Convert.ToString(Row.ItemArray[2]);
							item.ArrivalDate = Convert.ToDateTime(Row.ItemArray[3]);
							item.DepartureDate = Convert.ToDateTime(Row.ItemArray[4]);
							item.Amount = Convert.ToDecimal(Row.ItemArray[5]);
							unprocessedConfirmedProvisionals.Add(item);
						}
					}
					else if(pReservationStatusID == (int)EReservationStatusType.Provisional)
					{
						var resDebtors = await SdhDebtor.GetResDebtorsByResStatusDataTable(pDoCount, false, (int)EReservationStatusType.Provisional, -1, pStartDate, pEndDate);

						foreach (DataRow Row in resDebtors.Rows)
						{
							UnprocessedConfirmedProvisional item = new UnprocessedConfirmedProvisional();
							item.Folio = Convert.ToInt32(Row.ItemArray[0]);
							item.GuestName = Convert.ToString(Row.ItemArray[1]);
							item.Room = Convert.ToString(Row.ItemArray[2]);
							item.ArrivalDate = Convert.ToDateTime(Row.ItemArray[3]);
							item.DepartureDate = Convert.ToDateTime(Row.ItemArray[4]);
							item.Amount = Convert.ToDecimal(Row.ItemArray[5]);
							unprocessedConfirmedProvisionals.Add(item);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("BelraBex.Dashboard : Error getting Unprocessed Confirmed/Provisional...", ex);
			}
			return pDoCount ? (object)count : unprocessedConfirmedProvisionals;
		}

		/// <summary>
		/// Runs the verification query with only the zero-value accommodation check turned on.
		/// Unlike the other counters, count mode adds the first column of every returned row, not
		/// just the first row.
		/// </summary>
		public static async Task<object> GetZeroAccomBalanceReservations(bool pDoCount, DateTime pStartDate, DateTime pEndDate)
		{
			int count = 0;
			zeroAccomReservations zeroBalance = new zeroAccomReservations();
			List<zeroAccomReservations> zeroRes = new List<zeroAccomReservations>();
			try
			{
				// The struct's pStartDate gets the end argument and its pEndDate gets the start
				// argument, both cut to dates.
				TransactionsVerifyStruct verifyStruct = new TransactionsVerifyStruct()
				{
					pVerifyZeroValueAccom = true,
					pPayments = false,
					pExpenses = false,
					pStartDate = pEndDate.Date,
					pEndDate = pStartDate.Date
				};

				DataTable SQLdta = await SdhDebtor.GetVerificationTransactionsDataTable(pDoCount, verifyStruct);

				if (pDoCount)
				{
					if (SQLdta != null && SQLdta.Rows != null && SQLdta.Rows.Count > 0)
					{
						foreach(DataRow dr in SQLdta.Rows)
						{
							count += Convert.ToInt32(dr.ItemArray[0]);
						}
					}
				}
				else
				{
					foreach (DataRow Row in SQLdta.Rows)
					{
						// List mode reads columns 2, 3 and 4 as name, reservation count and total
						// due. TotalDue goes through Convert.ToInt32, which rounds any fraction to
						// a whole number.
						zeroBalance.Name = Convert.ToString(Row.ItemArray[2]);
						zeroBalance.Reservations = Convert.ToInt32(Row.ItemArray[3]);
						zeroBalance.TotalDue = Convert.ToInt32(Row.ItemArray[4]);
						zeroRes.Add(zeroBalance);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("BelraBex.Dashboard : Error getting Un-Allocated Payments/Expenses...", ex);
			}
			return pDoCount ? (object)count : zeroRes;
		}

		/// <summary>
		/// Fetches debtor rows for CheckedOut reservations in the range. Count mode reads the first
		/// cell of the first row; list mode maps columns 0 to 5 as folio, guest name, room,
		/// arrival, departure and amount.
		/// </summary>
		public static async Task<object> GetActiveOutReservations(bool pDoCount, DateTime pStartDate, DateTime pEndDate)
		{
			List<ActiveOutReservations> aRes = new List<ActiveOutReservations>();
			int count = 0;
			try
			{
				var getResvations = await SdhDebtor.GetResDebtorsByResStatusDataTable(pDoCount, false, (int)EReservationStatusType.CheckedOut, -1, pStartDate, pEndDate);

				if(pDoCount)
				{
					if (getResvations != null && getResvations.Rows != null && getResvations.Rows.Count > 0)
					{
						count += Convert.ToInt32(getResvations.Rows[0][0]);
					}
				}
				else
				{
					foreach (DataRow Row in getResvations.Rows)
					{
						ActiveOutReservations item = new ActiveOutReservations();
						item.Folio = Convert.ToInt32(Row.ItemArray[0]);
						item.GuestName = Convert.ToString(Row.ItemArray[1]);
						item.Room = Convert.ToString(Row.ItemArray[2]);
						item.ArrivalDate = Convert.ToDateTime(Row.ItemArray[3]);
						item.DepartureDate = Convert.ToDateTime(Row.ItemArray[4]);
						item.Amount = Convert.ToDecimal(Row.ItemArray[5]);
						aRes.Add(item);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("BelraBex.Dashboard : Error getting ActiveOut Reservations...", ex);
			}
			return pDoCount ? (object)count : aRes;
		}

		/// <summary>
		/// Count mode counts SdNotes rows not yet reminded whose due date falls on or before
		/// pStartDate, comparing dates only through CAST AS DATE. List mode returns whatever
		/// SdlNote.LoadAllOverdue gives for -1 and pStartDate.
		/// </summary>
		public static async Task<object> GetOutOfDateNotes(bool pDoCount, DateTime pStartDate)
		{
			try
			{
				// Both branches are cast to object so the conditional has a single type, and the
				// count comes back boxed.
				return pDoCount ? (object)await DBUtils.CountRows("SdNotes", pStartDate.Date, " WHERE Reminded = " + DatabaseHandler.SQLBoolean(false) + " AND CAST(DueDate AS DATE) <= CAST(@DueDate AS DATE)", "@DueDate") :
								  (object)await SdlNote.LoadAllOverdue(-1, pStartDate);
			}
			catch (Exception ex)
			{
				throw new Exception("BelraBex.Dashboard : Error getting Out Of Date Notes...", ex);
			}
		}

		/// <summary>
		/// Reads active super users from the cached user list. Count mode returns the number and
		/// list mode returns the users themselves.
		/// </summary>
		public static object GetSuperUsers(bool pDoCount)
		{
			try
			{
				return pDoCount ? (object)SdlCache.Users.Where(U => U.IsActive && U.IsSuperUser).ToList().Count :
								  (object)SdlCache.Users.Where(U => U.IsActive && U.IsSuperUser).ToList();
			}
			catch (Exception ex)
			{
				throw new Exception("BelraBex.Dashboard : Error getting Super Users...", ex);
			}
		}

		/// <summary>
		/// Selects cached rate names that are active, pass SdhRateName.IsRealRateName, and have a
		/// LastDate from pDate through one month later, both ends inclusive. From the 15th of a
		/// month the range runs to the 15th of the next month. AddMonths clamps to the month's end,
		/// so the 31st runs to the 30th of a 30-day month.
		/// </summary>
		public static object GetExpiryRates(bool pDoCount, DateTime pDate)
		{
			try
			{
				// The IsActive test runs after the first ToList, so IsRealRateName is called even
				// for inactive rates.
				return pDoCount ? (object)SdlCache.RateNames.Where(R => R.LastDate.Date <= pDate.Date.AddMonths(1).Date
													&& R.LastDate.Date >= pDate.Date
													&& SdhRateName.IsRealRateName(R.RateNameID)).ToList().Where(R => R.IsActive).Count() :
								   (object)SdlCache.RateNames.Where(R => R.LastDate.Date <= pDate.Date.AddMonths(1).Date
													&& R.LastDate.Date >= pDate.Date
													&& SdhRateName.IsRealRateName(R.RateNameID)).ToList().Where(R => R.IsActive).ToList();
			}
			catch (Exception ex)
			{
				// Errors from the cache or from IsRealRateName reach the caller wrapped, with the
				// original as InnerException.
				throw new Exception("BelraBex.Dashboard : Error getting Expiry Rates...", ex);
			}
		}
	}
}
