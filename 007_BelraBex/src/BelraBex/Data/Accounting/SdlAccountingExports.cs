/*
 * Builds the lists that the accounting export screens map to ledger codes: tax mappings and
 * revenue-centre mappings, both read from SQL, and account categories and analysis types, both
 * fetched from a web API. The two SQL readers treat accounting systems 0, 3 and 4 differently from
 * all others: for those three, every linked transaction counts, while for the rest only
 * transactions whose sales recon, month end or accounting export is still unexported keep an
 * inactive tax or revenue centre in the list. The two web fetches run only when the venue's
 * accounting system is 1. They read credentials, wait on the shared rate limiter, then parse the
 * "Results" array of the JSON reply.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils;

namespace BelraBex
{
	public partial class SdlAccountingExports
	{
		/// <summary>
		/// Returns the venue's taxes, long-stay variants and four fixed purchase, accommodation,
		/// long-stay and expense rows, with any mapped ledger code attached. No exception handling
		/// is done here, so database errors reach the caller.
		/// </summary>
		public static async Task<List<TaxMapping>> GetTaxMappings()
		{
			var taxes = new List<TaxMapping>();
			var mapping = new TaxMapping();
            (bool hotelDataLoaded, bool transStatsLoaded, bool boolAndStatesLoaded, bool revenueCentresLoaded) = await SdlGLCode.CheckAccountingExported();

			// The three filters differ only in the table alias they target (D, M, A). For systems
			// 0, 3 and 4 they are empty, so any linked transaction matches.
			string whereClause1 = (SdlCache.ActiveVenue.AccountingSystem == 3 || SdlCache.ActiveVenue.AccountingSystem == 4 || SdlCache.ActiveVenue.AccountingSystem == 0) ?
				"" : " AND D.DateExported IS NULL";
			string whereClause2 = (SdlCache.ActiveVenue.AccountingSystem == 3 || SdlCache.ActiveVenue.AccountingSystem == 4 || SdlCache.ActiveVenue.AccountingSystem == 0) ?
				"" : " AND M.DateExported IS NULL";
			string whereClause3 = (SdlCache.ActiveVenue.AccountingSystem == 3 || SdlCache.ActiveVenue.AccountingSystem == 4 || SdlCache.ActiveVenue.AccountingSystem == 0) ?
				"" : " AND A.DateExported IS NULL";

			string stWhereCheck = "(SdTransactions.SalesReconID IS NOT NULL" + whereClause1 + ")";
			string emWhereCheck = "(SdTransactions.MonthEndID IS NOT NULL" + whereClause2 + ")";
			string ieWhereCheck = "(SdTransactions.Pastel_ExportID IS NOT NULL" + whereClause3 + ")";

			string whereConString = "";
			string stbJoinConString = "";
			// Each source table is joined and tested only when the two flags that exclude it are
			// both false. The tests are OR-ed together, so a transaction linked to any included,
			// still-matching source is enough to keep an inactive tax.
			if (!boolAndStatesLoaded && !revenueCentresLoaded)
			{
				stbJoinConString = stbJoinConString + " FULL OUTER JOIN SdSalesRecon D WITH (NOLOCK) ON D.SalesReconID=SdTransactions.SalesReconID";
				whereConString = whereConString + "(" + stWhereCheck + ")";
			}
			if (!transStatsLoaded && !revenueCentresLoaded)
			{
				stbJoinConString = stbJoinConString + " FULL OUTER JOIN SdlMonthEnds M WITH (NOLOCK) ON M.MonthEndID=SdTransactions.MonthEndID";
				if (!string.IsNullOrEmpty(whereConString))
				{
					whereConString = whereConString + " OR ";
				}
				whereConString = whereConString + "(" + emWhereCheck + ")";
			}
			if (!transStatsLoaded && !boolAndStatesLoaded)
			{
				stbJoinConString = stbJoinConString + " FULL OUTER JOIN SdlAccountingExports A WITH (NOLOCK) ON A.AccountingExportID=SdTransactions.Pastel_ExportID";
				if (!string.IsNullOrEmpty(whereConString))
				{
					whereConString = whereConString + " OR ";
				}
				whereConString = whereConString + "(" + ieWhereCheck + ")";
			}

			// The batch runs in one command, so the temp table lives only for this connection. It
			// is created, filled, updated, read and then dropped.
			string utilsString = "CREATE TABLE #TempTaxes (TaxID INT, TaxPerc FLOAT, Name NVARCHAR(50), InternalCode NVARCHAR(50), Pastel_InternalID BIGINT, IsActive BIT, RuleActive BIT)";
			// Active taxes always go in. Inactive ones go in only if a matching transaction still
			// uses them as Tax1.
			utilsString = utilsString + "; INSERT INTO #TempTaxes (TaxID , TaxPerc, Name, IsActive, RuleActive) " +
				" SELECT TaxID,Percentage,Name,IsActive,RuleActive FROM SdlTaxes WITH (NOLOCK)" +
				" WHERE (IsActive=" + DatabaseHandler.SQLBoolean(true) + " OR ((IsActive=" + DatabaseHandler.SQLBoolean(false) + ")" +
				" AND (EXISTS(SELECT Tax1_TaxID FROM SdTransactions WITH (NOLOCK) " + stbJoinConString +
				" WHERE Tax1_TaxID=SdlTaxes.TaxID AND (" + whereConString + "))" +
				"))" +
				")";
			// Second row per tax for the long-stay rule rate. TaxID is stored negated so the
			// reader can tell the two rows apart, e.g. tax 3 becomes -3. Inactive rules stay only
			// if a long-stay transaction still uses the tax.
			utilsString = utilsString + "; INSERT INTO #TempTaxes (TaxID , TaxPerc, Name, IsActive, RuleActive) " +
				" SELECT (-1)*TaxID,RulePercentage,Name,IsActive,RuleActive FROM SdlTaxes WITH (NOLOCK)" +
				" WHERE (RuleActive=" + DatabaseHandler.SQLBoolean(true) + " OR ((RuleActive=" + DatabaseHandler.SQLBoolean(false) + ")" +
				" AND (EXISTS(SELECT TransactionID FROM SdTransactions WITH (NOLOCK) " + stbJoinConString +
				" WHERE SdTransactions.IsLongStay=" + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.Tax1_TaxID=SdlTaxes.TaxID AND (" + whereConString + "))" +
				")))";

			// Copies InternalCode and Pastel_InternalID from open mappings (CloseID IS NULL) that
			// have at least one of the two set. Only rows still lacking both values are filled.
			utilsString = utilsString + @"; UPDATE #TempTaxes SET " + 
				" InternalCode=M.InternalCode " +
				",Pastel_InternalID=M.Pastel_InternalID " +
				" FROM (SELECT T.TaxID,M.InternalCode,M.Pastel_InternalID FROM #TempTaxes T INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + 
				DatabaseHandler.DoCollateString("T.TaxID", "M.TaxID", false, false) + 
				" WHERE T.TaxID IS NOT NULL AND M.CloseID IS NULL AND T.InternalCode IS NULL AND T.Pastel_InternalID IS NULL" +
				" AND (M.InternalCode IS NOT NULL OR M.Pastel_InternalID IS NOT NULL)) M" +
				" WHERE #TempTaxes.TaxID=M.TaxID";

			utilsString = utilsString + "; SELECT TaxID,TaxPerc,Name,InternalCode,Pastel_InternalID,IsActive FROM #TempTaxes";
			utilsString = utilsString + "; DROP TABLE #TempTaxes;";
			// Timeout 0 is set because the EXISTS subqueries scan transactions.
			using (var DB = DatabaseHandler.GetDatabaseHandler(""))
			{
				DB.CreateCommand(utilsString);
				DB.SetCommandTimeout(0);
				using (var SQLdta = await DB.ExecuteReader(true))
				{
					while (await SQLdta.ReadAsync())
					{
						mapping = new TaxMapping();
						mapping.TaxID = await DB.SQLGetId(SQLdta, 0);
						mapping.Percentage = SQLdta.GetDouble(1);
						mapping.Name = await DB.SQLGetString(SQLdta, 2);
						// A negative id marks the long-stay row from the second insert. Its id is
						// kept negative in the result, e.g. "VAT" at 9 with id -3 becomes "VAT -
						// Long Stay - 9", IsLongStay true.
						if (mapping.TaxID < 0)
						{
							mapping.Name = mapping.Name + " - Long Stay";
							mapping.IsLongStay = true;
						}
						else
						{
							mapping.IsLongStay = false;
						}
						mapping.Name = mapping.Name + " - " + mapping.Percentage.ToString();
						string GLCode = await DB.SQLGetString(SQLdta, 3);
						// Null or empty codes become "". Account ids of zero or below become 0, so
						// callers never see a negative id.
						mapping.InternalCode = string.IsNullOrEmpty(GLCode) ? "" : GLCode;
						long accountId = await DB.SQLGetLongId(SQLdta, 4);
						mapping.InternalID = accountId > 0 ? accountId : 0;
						bool isActive = await DB.SQLGetBoolean(SQLdta, 5);
						mapping.IsActive = isActive;
						taxes.Add(mapping);
					}
				}
			}

			#region Accounting tax mappings

			#region Revenue (Tax1)

			// The four fixed rows below all use the default tax's id and are marked by
			// IsPurchases, IsAccommodation, IsExpenses or IsLongStay. Their codes come from the
			// active venue, not from SdlPastelMappings.
			int taxId = SdhTaxes.GetDefaultTaxID();
			var taxInfo = SdhTaxes.GetTaxInfo(taxId);
			var percentage = taxInfo.mPercentage;
			// Zero or negative percentages fall back to 15 for the standard rate and to 9 for the
			// rule rate. This only changes the row names and Percentage, not the stored tax.
			if (percentage <= 0)
			{
				percentage = 15;
			}
			var routePercntage = taxInfo.mRulePercentage;
			if (routePercntage <= 0)
			{
				routePercntage = 9;
			}
			var xyz = SdlCache.ActiveVenueFromDB;
			taxes.Add(new TaxMapping
			{
				TaxID = taxId,
				IsPurchases = true,
				Percentage = percentage,
				Name = "Purchases Tax - " + percentage.ToString(),
				InternalCode = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode,
				InternalID = SdlCache.ActiveVenue.PastelPurchasesTaxItemID,
				IsActive = true
			});
			taxes.Add(new TaxMapping
			{
				TaxID = taxId,
				IsAccommodation = true,
				Percentage = percentage,
				Name = "Accommodation Tax - " + percentage.ToString(),
				InternalCode = SdlCache.ActiveVenue.PastelAccommodationTaxItemCode,
				InternalID = SdlCache.ActiveVenue.PastelAccommodationTaxItemID,
				IsActive = true
			});

			// Accommodation long-stay row: it is the only fixed row that uses the rule percentage.
			taxes.Add(new TaxMapping
			{
				TaxID = taxId,
				IsAccommodation = true,
				IsLongStay = true,
				Percentage = routePercntage,
				Name = "Long Stay Tax - " + routePercntage.ToString(),
				InternalCode = SdlCache.ActiveVenue.PastelLongStayTaxItemCode,
				InternalID = SdlCache.ActiveVenue.PastelLongStayTaxItemID,
				IsActive = true
			});

			taxes.Add(new TaxMapping
			{
				TaxID = taxId,
				IsExpenses = true,
				Percentage = percentage,
				Name = "Expenses Tax - " + percentage.ToString(),
				InternalCode = SdlCache.ActiveVenue.PastelExpensesTaxItemCode,
				InternalID = SdlCache.ActiveVenue.PastelExpensesTaxItemID,
				IsActive = true
			});
			#endregion

			#endregion

			return taxes;
		}

		/// <summary>
		/// Returns the stored API key that every request URL below adds as its apikey query value.
		/// </summary>
		private static string getAPIKey()
		{
			return SdlAccountingExports.mApikey;
		}

		/// <summary>
		/// Returns the base URL to which each endpoint path such as "AccountCategory/Get" is
		/// appended.
		/// </summary>
		private static string getURL()
		{
			return SdlAccountingExports.mBaseUrl;
		}

		/// <summary>
		/// Fetches account categories for system 1 only, otherwise returns an empty list. Problems
		/// are reported through pMessage instead of being thrown.
		/// </summary>
		public static List<AccountingCategory> GetAccountCategories(ref string pMessage)
		{
			var categories = new List<AccountingCategory>();

			if (1 != SdlCache.ActiveVenue.AccountingSystem)
			{
				//Not Pastel Xtrade Only
				return categories;
			}

			try
			{
				string username, password;
				getCredentials(out username, out password);

				// Re-checks system 1 before waiting on the rate limiter. The guard above already
				// returns for other systems, so the wait always happens here.
				if (1 == SdlCache.ActiveVenue.AccountingSystem) RateLimiter.WaitUntilLimit();

				string json = WebRequests.DoWebRequest(new WebRequests.RequestStruct
				{
					Method = "GET",
					AuthorizeHeader = true,
					UserName = username,
					Password = password,
					URL = getURL() + "AccountCategory/Get?apikey=" + getAPIKey() + "&companyid=" +
					SdlCache.ActiveVenue.PastelCompanyID.ToString(),
					LogType = LordaliaLogType.SdlPastelExport
				}, true);

				if (!string.IsNullOrEmpty(json))
				{
					// A reply not starting with "{" is treated as an error text. It is appended to
					// pMessage on a new line unless pMessage already contains it, so repeated
					// calls do not duplicate the same error.
					if (!json.StartsWith("{"))
					{
						//Invlid Json data
						if (!pMessage.Contains(json))
						{
							pMessage = pMessage + (string.IsNullOrEmpty(pMessage) ? "" : "\n") + json;
						}
					}
					else
					{
						var o = JObject.Parse(json);
						foreach (var m in o["Results"].GetArray())
						{
							categories.Add(new AccountingCategory
							{
								Description = m["Description"].GetValue<string>(),
								ID = m["ID"].GetValue<int>()
							});
						}
						// A synthetic "Bank" category with ID -1 is added after the API results.
						// It is added only when the reply parsed as JSON.
						categories.Add(new AccountingCategory
						{
							Description = "Bank",
							ID = -1
						});
					}
				}
			}
			catch (Exception ex)
			{
				// Unlike the non-JSON path, an exception replaces pMessage instead of appending to
				// it. Categories added before the failure are still returned.
				pMessage = ex.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SdlPastelExport, "", ex);
			}

			return categories;
		}

		/// <summary>
		/// Wraps the analysis types in an AnalysisMappings. With any accounting system other than
		/// 1, AnalysisTypes is an empty list.
		/// </summary>
		public static AnalysisMappings GetAnalysisMappings()
		{
			var analysisMappings = new AnalysisMappings();
			analysisMappings.AnalysisTypes = GetAnalysisTypes();
			return analysisMappings;
		}

		/// <summary>
		/// Fetches analysis types and their nested categories for system 1. Unlike
		/// GetAccountCategories, a non-JSON reply is dropped silently and failures are only logged,
		/// so the caller can only detect an error from an empty or short list.
		/// </summary>
		public static List<AnalysisType> GetAnalysisTypes()
		{
			var list = new List<AnalysisType>();

			if (1 != SdlCache.ActiveVenue.AccountingSystem)
			{
				//Not Pastel Xtrade Only
				return list;
			}

			try
			{
				string username, password;
				getCredentials(out username, out password);

				if (1 == SdlCache.ActiveVenue.AccountingSystem) RateLimiter.WaitUntilLimit();

				string json = WebRequests.DoWebRequest(new WebRequests.RequestStruct
				{
					Method = "GET",
					AuthorizeHeader = true,
					UserName = username,
					Password = password,
					URL = getURL() + "AnalysisType/Get?apikey=" + getAPIKey() + "&companyid=" +
					SdlCache.ActiveVenue.PastelCompanyID.ToString(),
					LogType = LordaliaLogType.SdlPastelExport
				}, true);

				if (!string.IsNullOrEmpty(json) && json.StartsWith("{"))
				{
					var o = JObject.Parse(json);
					foreach (var m in o["Results"].GetArray())
					{
						var item = new AnalysisType
						{
							Description = m["Description"].GetValue<string>(),
							ID = m["ID"].GetValue<long>(),
							Active = m["Active"].GetValue<bool>(),
							AnalysisCategories = new List<AnalysisCategory>()
						};
						// Each type's "AnalysisCategories" array is read into a new list.
						// AnalysisTypeId is read as a string even though ID is read as a long.
						foreach (var n in m["AnalysisCategories"].GetArray())
						{
							item.AnalysisCategories.Add(new AnalysisCategory
							{
								AnalysisTypeID = n["AnalysisTypeId"].GetValue<string>(),
								Description = n["Description"].GetValue<string>(),
								ID = n["ID"].GetValue<long>()
							});
						}
						// A null description becomes "" so the caller gets a string. An exception
						// on a later item still returns the types added so far.
						if (item.Description == null)
						{
							item.Description = "";
						}

						list.Add(item);
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SdlPastelExport, "", ex);
			}
			return list;
		}

		/// <summary>
		/// Returns revenue centres with their GL account and accounting mapping ids. Errors are
		/// logged and the rows read so far are returned.
		/// </summary>
		public static async Task<List<RevCentreMappingModel>> LoadRevCentreMapping()
		{
			var mappings = new List<RevCentreMappingModel>();

			try
			{
				// Same rule as the tax filters: for systems 0, 3 and 4 every linked transaction
				// counts.
				bool storedTransfers = SdlCache.ActiveVenue.AccountingSystem == 3 || SdlCache.ActiveVenue.AccountingSystem == 4 || SdlCache.ActiveVenue.AccountingSystem == 0;

				#region Check for unexported events on sales recon, month ends and pastel syncs
				string stWhereClause = "(T.SalesReconID IS NOT NULL";
				string emWhereClause = "(T.MonthEndID IS NOT NULL";
				string ieWhereClause = "(T.Pastel_ExportID IS NOT NULL";

				string exportsJoinConString = "";
				string exportsWithString = "";
				if (!storedTransfers)
				{
					// Each CTE lists ids whose export already has a DateExported.
					exportsWithString = @"WITH SalesReconCheck AS (
											SELECT DISTINCT SalesReconID 
											FROM SdSalesRecon WITH (NOLOCK) 
											WHERE DateExported IS NOT NULL
										),
										MonthEndsCheck AS (
											SELECT DISTINCT MonthEndID 
											FROM SdlMonthEnds WITH (NOLOCK) 
											WHERE DateExported IS NOT NULL
										),
										AccountingExportsCheck AS (
											SELECT DISTINCT AccountingExportID 
											FROM SdlAccountingExports WITH (NOLOCK) 
											WHERE DateExported IS NOT NULL
										)";

					exportsJoinConString = @"LEFT JOIN MonthEndsCheck M WITH (NOLOCK) ON M.MonthEndID=T.MonthEndID
											 LEFT JOIN SalesReconCheck D WITH (NOLOCK) ON D.SalesReconID=T.SalesReconID
											 LEFT JOIN AccountingExportsCheck A WITH (NOLOCK) ON A.AccountingExportID=T.Pastel_ExportID";
					// A source matches when the transaction's own record is absent from its CTE,
					// i.e. not yet exported. The NOT EXISTS tests are not tied to the transaction:
					// they are true only while the other two CTEs are completely empty. For
					// example, once any month end is exported, no transaction matches through its
					// sales recon.
					stWhereClause = stWhereClause + " AND D.SalesReconID IS NULL " +
							" AND NOT EXISTS(SELECT A1.AccountingExportID FROM AccountingExportsCheck A1 WITH (NOLOCK))" +
							" AND NOT EXISTS(SELECT M1.MonthEndID FROM MonthEndsCheck M1 WITH (NOLOCK))";
					emWhereClause = emWhereClause + " AND M.MonthEndID IS NULL " +
							" AND NOT EXISTS(SELECT A1.AccountingExportID FROM AccountingExportsCheck A1 WITH (NOLOCK))" +
							" AND NOT EXISTS(SELECT D1.SalesReconID FROM SalesReconCheck D1 WITH (NOLOCK))";
					ieWhereClause = ieWhereClause + " AND A.AccountingExportID IS NULL " +
							" AND NOT EXISTS(SELECT M1.MonthEndID FROM MonthEndsCheck M1 WITH (NOLOCK))" +
							" AND NOT EXISTS(SELECT D1.SalesReconID FROM SalesReconCheck D1 WITH (NOLOCK))";
				}

				// Each clause is closed here so both branches produce a balanced parenthesis, e.g.
				// "(T.SalesReconID IS NOT NULL)" for stored transfers.
				stWhereClause = stWhereClause + ")";
				emWhereClause = emWhereClause + ")";
				ieWhereClause = ieWhereClause + ")";
				#endregion

				// Active centres are always listed. Inactive ones need a joined transaction that
				// passes one of the three clauses. The transaction join repeats centre rows, and
				// the GROUP BY collapses them back to one per distinct GL account and mapping
				// combination.
				string mappingQueryString = @"" + exportsWithString + @" 
							SELECT
							RC.PosRevenueID
							,RC.Name
							,G.GLAccount
							,PM.Pastel_InternalID
							,PM.InternalGUID
							,RC.IsActive
							 FROM SdlPOSRevenueCentres RC WITH (NOLOCK)
							 LEFT JOIN SdlGLCodes G WITH (NOLOCK) ON G.PosRevenueID=RC.PosRevenueID
							 LEFT JOIN SdlPastelMappings PM WITH (NOLOCK) ON PM.PosRevenueID=RC.PosRevenueID
							 LEFT JOIN SdTransactions T WITH (NOLOCK) ON T.RevenueCentreID=RC.PosRevenueID
							 " + exportsJoinConString + @"
							 WHERE ((RC.IsActive=" + DatabaseHandler.SQLBoolean(true) + @")
							 OR ((RC.IsActive=" + DatabaseHandler.SQLBoolean(false) + @") AND (T.RevenueCentreID IS NOT NULL) AND ((" + ieWhereClause + ") OR (" + stWhereClause + ") OR (" + emWhereClause + @"))
							))
							GROUP BY RC.PosRevenueID,RC.Name,G.GLAccount,PM.Pastel_InternalID,PM.InternalGUID,RC.IsActive";
				using (var DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(mappingQueryString);
					DB.SetCommandTimeout(0);
					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							var mapping = new RevCentreMappingModel();
							mapping.PosRevenueID = await DB.SQLGetId(SQLdta, 0);
							mapping.Name = await DB.SQLGetString(SQLdta, 1);
							mapping.GLAccount = await DB.SQLGetString(SQLdta, 2);
							mapping.AccountingID = await DB.SQLGetLongId(SQLdta, 3);
							// The GUID is stored as its string form.
							mapping.InternalGUID = (await DB.SQLGetGuid(SQLdta, 4)).ToString();
							mapping.IsActive = await DB.SQLGetBoolean(SQLdta, 5);
							mappings.Add(mapping);
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SdlPastelExport, "", ex);
			}

			return mappings;
		}
	}
}
