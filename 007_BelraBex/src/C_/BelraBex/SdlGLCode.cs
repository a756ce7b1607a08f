/*
 * Reads and writes GL code rows in the SdlGLCodes table by building SQL text and running it
 * through an IDatabase handler. The two Load overloads both funnel into load, which turns one
 * chosen ID into a WHERE clause and hands it to loadall. loadall stages the matching rows in a
 * temp table, fills in extra columns, and maps the reader by column position onto SdlGLCodeModel
 * objects. The single-column getters each read one value for a GLCodeID and return a default when
 * no row comes back. SaveAll and SaveRevenueCentreCodes each replace part of the table inside a
 * transaction, using GetInsertString and new IDs from SdlSequence; the remaining methods run
 * checks that report missing or exported data.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

using BelraBex;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Logging;

using System;
using System.Data.SqlTypes;
using System.Collections.Generic;

using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;


namespace BelraBex
{
	// read the information for the GL Codes
	public class SdlGLCode
	{
		//*******************************
		public static async Task<SdlGLCodeModel> Load(int productID, int paymentID, int expenseID, int levyID)
		//*******************************
		{
			// Passing -1 as the GL code ID lets load use the first positive ID in the order
			// product, payment, expense, levy. For example, Load(0, 7, 3, 0) filters on
			// PaymentTypeID=7 only, and the expense ID 3 is ignored.
			return await load(-1,productID, paymentID, expenseID, levyID);
		}

		//*******************************
		public static async Task<SdlGLCodeModel> Load(int pGLCodeID)
		//*******************************
		{
			// Every other ID is -1, so only the GLCodeID filter can apply. A pGLCodeID of 0 or
			// below returns a blank, unsaved model without touching the database.
			return await load(pGLCodeID,-1, -1, -1, -1);
		}

		//*******************************
		private static async Task<SdlGLCodeModel> load(int pGLCodeID, int pProductID, int pPaymentID, int pExpenseID, int pLevyID)
		//*******************************
		{
			// This default is what comes back when every ID is non-positive, when no row matches,
			// or when loading fails.
			SdlGLCodeModel code = new SdlGLCodeModel();										// default
			// Without this guard the filter string would stay empty, and loadall would read the
			// whole table; load would then return its first row.
			if ((pGLCodeID <= 0) && (pProductID <= 0) && (pPaymentID <= 0) && (pExpenseID <= 0) && (pLevyID <= 0))							// invalid search string
				return code;
			
			string					SQLstr = string.Empty;
			try
			{
				// Only one filter is ever added, with precedence GLCodeID, ProductID,
				// PaymentTypeID, ExpenseTypeID, LevyID.
				if (pGLCodeID > 0) SQLstr += (" WHERE GLCodeID=" + pGLCodeID.ToString());
				else if (pProductID > 0) SQLstr += (" WHERE ProductID=" + pProductID.ToString());
				else if (pPaymentID > 0) SQLstr += (" WHERE PaymentTypeID=" + pPaymentID.ToString());
				else if (pExpenseID > 0) SQLstr += (" WHERE ExpenseTypeID=" + pExpenseID.ToString());
				else if (pLevyID > 0) SQLstr += (" WHERE LevyID=" + pLevyID.ToString());

				// loadall wraps its failures in a new exception, which the catch below logs, so
				// callers of load get the default model instead of an exception.
				List<SdlGLCodeModel> codes = await loadall(SQLstr);
				// If several rows match, for example two codes sharing a ProductID, only the first
				// row read is used; the query has no ORDER BY, so the database decides which row
				// that is.
				if (!codes.IsNullOrEmpty())
					code = codes[0];
				// Saved tells callers whether a stored row was found; it is false when the list is
				// empty and the default model is returned.
				code.Saved = (SdlCache.ListIsNullOrEmpty<SdlGLCodeModel>(codes) == false);
			}
			catch (Exception ex)
			{
				// The exception is logged and swallowed here, unlike most other methods in this
				// class, which rethrow.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
			}
			return code;
		}

		//*******************************
		public static async Task<List<SdlGLCodeModel>> loadall(string pWhere)
		//*******************************
		{
			// pWhere is appended verbatim after the FROM clause, so it must be empty or a complete
			// clause that starts with a space, such as " WHERE ProductID=5".
			List<SdlGLCodeModel> codes = new List<SdlGLCodeModel>();
			try
			{
				// The first statement copies the matching rows into #TempGLCodes. It adds
				// Pastel_InternalID, InternalGUID and RefundBankCtrl as typed NULL columns, so the
				// later statements in the same batch can fill them.
				string SQLquery = "SELECT  GLCodeID,GLAccount,GLAccountDescription,DefaultAccount,VenueID,ExpenseTypeID,ProductID," +
								"LevyID,PaymentTypeID,ReverseAccount,GenerateReversal,AccountingSystem,Created," +
								"(SELECT CAST(NULL AS INT)) AS Pastel_InternalID,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS InternalGUID,Purchase_ProductID,"+
                                "PosRevenueID,CategoryID,SubCategoryID,GLAccountType,GLAccountTypeID,Purchase_CategoryID,Purchase_SubCategoryID,RefundBankCtrlID,"+
                                "(SELECT CAST(NULL AS NVARCHAR(25))) AS RefundBankCtrl "+
                                "INTO #TempGLCodes FROM SdlGLCodes WITH (NOLOCK) " + pWhere + ";";

                // The SQL from SdlAccountingExports.GetMappingIDsSQLString runs against the temp
                // table first. The UPDATE then sets RefundBankCtrl to the name of the payment type
                // whose ID equals RefundBankCtrlID, comparing the two through
                // DatabaseHandler.DoCollateString. Rows with a NULL RefundBankCtrlID keep a NULL
                // name.
                SQLquery += (SdlAccountingExports.GetMappingIDsSQLString("#TempGLCodes") +
                             " UPDATE #TempGLCodes SET " +
                             " RefundBankCtrl=M.Name " + 
                             " FROM (SELECT T.RefundBankCtrlID,P.Name FROM #TempGLCodes T WITH (NOLOCK)" +
                                                " INNER JOIN SdlPaymentTypes P WITH (NOLOCK) ON "+DatabaseHandler.DoCollateString("T.RefundBankCtrlID", "P.PaymentTypeID")+
                                                            " WHERE T.RefundBankCtrlID IS NOT NULL) M" +
                             " WHERE #TempGLCodes.RefundBankCtrlID=M.RefundBankCtrlID;"); 
                // The final SELECT lists columns in exactly the order the reader loop reads them
                // by ordinal, and then drops the temp table. Adding or reordering a column here
                // needs matching index changes in the loop.
                SQLquery += (" SELECT  GLCodeID,GLAccount,GLAccountDescription,DefaultAccount,VenueID,ExpenseTypeID,ProductID,"+
                                    "LevyID,PaymentTypeID,ReverseAccount,GenerateReversal,AccountingSystem,Created,Pastel_InternalID,InternalGUID,"+
                                        "Purchase_ProductID,PosRevenueID,CategoryID,SubCategoryID,GLAccountType,"+
                                        "GLAccountTypeID,Purchase_CategoryID,Purchase_SubCategoryID,RefundBankCtrlID,RefundBankCtrl "+
                                        "FROM #TempGLCodes; DROP TABLE #TempGLCodes;");

				// The handler is disposed when this using block ends, which also covers the
				// exception path.
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							SdlGLCodeModel code = new SdlGLCodeModel();
							// GLCodeID and GLAccount are read without NULL checks, so these
							// columns are expected to hold values; any read error is wrapped by
							// the catch below.
							code.GLCodeID = SQLdta.GetInt32(0);
							code.GLAccount = SQLdta.GetString(1);
							// Nullable text columns become an empty string, and values that are
							// present are trimmed; the same pattern applies to columns 3, 9 and
							// 11.
							if (await SQLdta.IsDBNullAsync(2)) code.GLAccountDescription = "";
							else code.GLAccountDescription = SQLdta.GetString(2).Trim();
							if (await SQLdta.IsDBNullAsync(3)) code.DefaultAccount = "";
							else code.DefaultAccount = SQLdta.GetString(3).Trim();
							// Nullable ID columns go through DB.SQLGetId instead of GetInt32.
							code.VenueID = await DB.SQLGetId(SQLdta, 4);
							code.ExpenseTypeID = await DB.SQLGetId(SQLdta, 5);
							code.ProductID = await DB.SQLGetId(SQLdta, 6);
							code.LevyID = await DB.SQLGetId(SQLdta, 7);
							code.PaymentTypeID = await DB.SQLGetId(SQLdta, 8);
							if (await SQLdta.IsDBNullAsync(9)) code.ReverseAccount = "";
							else code.ReverseAccount = SQLdta.GetString(9).Trim();
							// GenerateReversal is read directly as a boolean, so the column is
							// expected to be non-NULL.
							code.GenerateReversal = SQLdta.GetBoolean(10);
							if (await SQLdta.IsDBNullAsync(11)) code.AccountingSystem = "";
							else code.AccountingSystem = SQLdta.GetString(11).Trim();
							// A NULL Created becomes SqlDateTime.MinValue, the smallest value a
							// SQL Server datetime holds, and not DateTime.MinValue.
							code.Created = await SQLdta.IsDBNullAsync(12) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(12);
							// Column 13 is the Pastel_InternalID column added to the temp table;
							// it is read as a long ID into GLPastelID.
							code.GLPastelID = await DB.SQLGetLongId(SQLdta, 13);
							// A NULL InternalGUID maps to Guid.Empty.
							code.InternalGUID = await SQLdta.IsDBNullAsync(14) ? Guid.Empty : SQLdta.GetGuid(14);

							code.Purchase_ProductID = await DB.SQLGetId(SQLdta, 15);
							code.PosRevenueID = await DB.SQLGetId(SQLdta, 16);
							code.CategoryID = await DB.SQLGetId(SQLdta, 17);
							code.SubCategoryID = await DB.SQLGetId(SQLdta, 18);
							// GLAccountType is trimmed after SQLGetString, whereas RefundBankCtrl
							// below is stored as returned.
							code.GLAccountType = (await DB.SQLGetString(SQLdta, 19)).Trim();
							code.GLAccountTypeID = await DB.SQLGetId(SQLdta, 20);
							code.Purchase_CategoryID = await DB.SQLGetId(SQLdta, 21);
							code.Purchase_SubCategoryID = await DB.SQLGetId(SQLdta, 22);

                            code.RefundBankCtrlID = await DB.SQLGetId(SQLdta, 23);
                            // This holds the payment type name filled in by the temp-table UPDATE,
                            // or whatever SQLGetString yields for NULL when there was no match.
                            code.RefundBankCtrl = await DB.SQLGetString(SQLdta, 24);

							codes.Add(code);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a column type mismatch, is wrapped with a generic
				// message; the cause is kept as the inner exception.
				throw new Exception("Could not load the GL Code", ex);
			}
			return codes;
		}

		//*******************************
		public static async Task<(bool dateOK, bool dayEndPosted, bool monthEndPosted, bool closePosted)> CheckAccountingExported()
		//*******************************
		{
			// Each flag is true when at least one row in its table has a non-NULL DateExported:
			// day-end uses SdSalesRecon, month-end uses SdlMonthEnds, and close uses
			// SdlAccountingExports.
			bool dayEndPosted = false;
			bool monthEndPosted = false;
			bool closePosted = false;
            try
            {
                // Each CASE yields 1 or 0, so the query returns exactly one row of three integers.
                string SQLquery = "SELECT "+
                                    "(CASE WHEN (EXISTS(SELECT (D.SalesReconID) FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL)) THEN (SELECT 1) ELSE (SELECT 0) END)," +
                                    "(CASE WHEN (EXISTS(SELECT (M.MonthEndID) FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL)) THEN (SELECT 1) ELSE (SELECT 0) END)," +
                                    "(CASE WHEN (EXISTS(SELECT (A.AccountingExportID) FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL)) THEN (SELECT 1) ELSE (SELECT 0) END);";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLquery);
					// This is the only query in the class that sets a command timeout; it passes
					// 0.
					DB.SetCommandTimeout(0);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
						    dayEndPosted = (await DB.SQLGetId(SQLdta, 0)) == 1;
                            monthEndPosted = (await DB.SQLGetId(SQLdta, 1)) == 1;
                            closePosted = (await DB.SQLGetId(SQLdta, 2)) == 1;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The error is logged and then rethrown unchanged, so callers still see the
				// failure.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
				throw;
			}
			// dateOK is true on every return that gets this far, because failures throw before
			// reaching this line.
			return (dateOK: true, dayEndPosted, monthEndPosted, closePosted);
		}

		//*******************************
        public static async Task<List<SdlGLCodeModel>> GetRevCentreGLCodes()
		//*******************************
		{
			// Builds one model for each product and revenue centre pairing; only ProductID,
			// RCProdName, PosRevenueID, RevCentreName and IsNonAccom are set.
			List<SdlGLCodeModel> codes = new List<SdlGLCodeModel>();
			try
			{
			    string SQLquery = "SELECT";
				SQLquery += " SdlProducts.ProductID";
                // This builds the display name; for example, product "Beer" in centre "Bar" gives
                // "Beer (RC Bar)".
                SQLquery += ",SdlProducts.Name + ' (RC ' + SdlPOSRevenueCentres.Name + ')'";
                SQLquery += ",SdlPOSRevenueCentres.PosRevenueID";
                SQLquery += ",SdlPOSRevenueCentres.Name";
				SQLquery += " FROM SdlProducts WITH (NOLOCK)";
				SQLquery += " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProductTypes.ProductTypeID = SdlProducts.ProductTypeID";
				// Product types are linked to terminals through SxCategoryStorageArea, matching
				// ProductTypeID to its CategoryID; each terminal's RevGroup then selects the
				// revenue centre.
				SQLquery += " INNER JOIN SxCategoryStorageArea WITH (NOLOCK) ON SdlProductTypes.ProductTypeID = SxCategoryStorageArea.CategoryID";
				SQLquery += " INNER JOIN SdPosTerminals WITH (NOLOCK) ON SdPosTerminals.PosTerminalID = SxCategoryStorageArea.TerminalID";
				SQLquery += " INNER JOIN SdlPOSRevenueCentres WITH (NOLOCK) ON SdPosTerminals.RevGroup = SdlPOSRevenueCentres.POSRevenueID";
                // The LEFT JOIN to non-cancelled transactions for the same product and centre lets
                // the WHERE clause keep a pairing either when everything is active and not
                // NeverSold, or when it has sales. There is no GROUP BY or DISTINCT, so a pairing
                // appears once per joined row.
                SQLquery += " LEFT JOIN SdTransactions T WITH (NOLOCK) ON T.ProductID = SdlProducts.ProductID AND T.Cancel_TransactionID IS NULL AND T.RevenueCentreID=SdlPOSRevenueCentres.POSRevenueID";
				SQLquery += " WHERE ((SdlProducts.IsActive = 1 AND SdlProductTypes.IsActive = 1 AND SdPosTerminals.IsActive = 1 AND SdlPOSRevenueCentres.IsActive = 1 AND SdlProducts.NeverSold = 0) OR (T.TransactionID IS NOT NULL))";

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							SdlGLCodeModel gLCode = new SdlGLCodeModel();
                            gLCode.ProductID = await DB.SQLGetId(SQLdta, 0);
							gLCode.RCProdName = await DB.SQLGetString(SQLdta, 1);
                            gLCode.PosRevenueID = await DB.SQLGetId(SQLdta, 2);
							gLCode.RevCentreName = await DB.SQLGetString(SQLdta, 3);

							// IsNonAccom is computed only for positive product IDs; otherwise it
							// keeps the model's default.
							if (gLCode.ProductID > 0) gLCode.IsNonAccom = SdhProduct.IsNonAccommodation(gLCode.ProductID);
							codes.Add(gLCode);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are wrapped, with the original exception kept as the inner exception.
				throw new Exception("Could not check value", ex);
			}
			return codes;
		}

		//*******************************
		public static async Task<bool> ValidateRevCentreMapping() 
		//*******************************
		{
            // This uses the same product and centre join and filter as GetRevCentreGLCodes, plus a
            // LEFT JOIN to GL codes by revenue centre. valid stays true only when no qualifying
            // product sits in a centre without a GL account.
            bool valid = true;
            try
            {
                string SQLquery = "SELECT";
                SQLquery += " SdlProducts.ProductID";
                SQLquery += " FROM SdlProducts WITH (NOLOCK)";
                SQLquery += " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProductTypes.ProductTypeID = SdlProducts.ProductTypeID";
                SQLquery += " INNER JOIN SxCategoryStorageArea WITH (NOLOCK) ON SdlProductTypes.ProductTypeID = SxCategoryStorageArea.CategoryID";
                SQLquery += " INNER JOIN SdPosTerminals WITH (NOLOCK) ON SdPosTerminals.PosTerminalID = SxCategoryStorageArea.TerminalID";
                SQLquery += " INNER JOIN SdlPOSRevenueCentres WITH (NOLOCK) ON SdPosTerminals.RevGroup = SdlPOSRevenueCentres.POSRevenueID";
                SQLquery += " LEFT JOIN SdTransactions T WITH (NOLOCK) ON T.ProductID = SdlProducts.ProductID AND T.Cancel_TransactionID IS NULL AND T.RevenueCentreID=SdlPOSRevenueCentres.POSRevenueID";
                SQLquery += " LEFT JOIN SdlGlCodes M WITH (NOLOCK) ON M.POSRevenueID=SdlPOSRevenueCentres.POSRevenueID";
                SQLquery += " WHERE ((SdlProducts.IsActive = 1 AND SdlProductTypes.IsActive = 1 AND SdPosTerminals.IsActive = 1 AND SdlPOSRevenueCentres.IsActive = 1 AND SdlProducts.NeverSold = 0) OR (T.TransactionID IS NOT NULL))";
                // M.GLAccount IS NULL matches both centres that have no GL code row and GL rows
                // whose account is NULL.
                SQLquery += " AND (M.GLAccount IS NULL)";
                // Grouping gives one row per product; only whether any row exists matters here.
                SQLquery += " GROUP BY SdlProducts.ProductID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLquery);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // A single row is enough to mark the mapping as invalid.
                        if (await SQLdta.ReadAsync())
                        {
                            valid = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                valid = false;
                throw new Exception("Could not check value", ex);
            }
            return valid;
		}

        //*******************************
        public static async Task<int> GetGLCodeID(int productID, int paymentID, int expenseID, int levyID)
        //*******************************
		{
			// Returns -1 when nothing matches. The precedence is the same as in load, but without
			// GLCodeID; when all four IDs are zero or below, no filter is added and the first row
			// the database returns is used.
			int codeID = -1;
			try
			{
				string SQLquery = "SELECT GLCodeID FROM SdlGLCodes WITH (NOLOCK) ";
			    if (productID > 0) SQLquery += (" WHERE ProductID=" + productID.ToString());
				else if (paymentID > 0) SQLquery += (" WHERE PaymentTypeID=" + paymentID.ToString());
				else if (expenseID > 0) SQLquery += (" WHERE ExpenseTypeID=" + expenseID.ToString());
				else if (levyID > 0) SQLquery += (" WHERE LevyID=" + levyID.ToString());

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						// Only the first row is read, so if several codes share the filtered ID,
						// one of them is returned without a defined order.
						if (await SQLdta.ReadAsync()) codeID = SQLdta.GetInt32(0);
					}
				}

			}
			catch (Exception ex)
			{
				throw new Exception("Could not check value", ex);
			}
			return codeID;
		}

        //*******************************
        public static async Task<string> GetGLAccount(int pGLCodeID)
        //*******************************
        {
            // Returns an empty string when no row has this GLCodeID; a stored account is trimmed.
            string account = "";
            try
            {
                string SQLquery = "SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE GLCodeID=" + pGLCodeID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLquery);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync()) 
                            account = SQLdta.GetString(0).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not check value", ex);
            }
            return account;
        }

        //*******************************
        public static async Task<string> GetGLAccountDescription(int pGLCodeID)
        //*******************************
        {
            // Both a missing row and a NULL description give an empty string.
            string desc = "";
            try
            {
                string SQLquery = "SELECT GLAccountDescription FROM SdlGLCodes WITH (NOLOCK) WHERE GLCodeID=" + pGLCodeID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLquery);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            if (await SQLdta.IsDBNullAsync(0)) desc = "";
                            else desc = SQLdta.GetString(0).Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not check value", ex);
            }
            return desc;
        }

		//*******************************
		public static async Task<string> GetDefaultAccount(int pCodeID)
		//*******************************
		{
			// The same read pattern as GetGLAccountDescription, applied to DefaultAccount.
			string account = "";
			try
			{
				string SQLquery = "SELECT DefaultAccount FROM SdlGLCodes WITH (NOLOCK) WHERE GLCodeID=" + pCodeID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
						    if (await SQLdta.IsDBNullAsync(0)) account = "";
						    else account = SQLdta.GetString(0).Trim();
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not check value", ex);
			}
			return account;
		}

		//*******************************
		public static async Task<string> GetReverseAccount(int pCodeID)
		//*******************************
		{
			// The same read pattern, applied to ReverseAccount: an empty string for no row or
			// NULL, otherwise the trimmed value.
			string reverseAcc = "";
			try
			{
				string SQLquery = "SELECT ReverseAccount FROM SdlGLCodes WITH (NOLOCK) WHERE GLCodeID=" + pCodeID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
						    if (await SQLdta.IsDBNullAsync(0)) reverseAcc = "";
						    else reverseAcc = SQLdta.GetString(0).Trim();
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not check value", ex);
			}
			return reverseAcc;
		}

		//*******************************
		public static async Task<int> GetGLPastelID(string pGLAccount)
		//*******************************
		{
			// Looks up the mapping in SdlPastelMappings by account text and returns -1 for no row
			// or a NULL value.
			int pastelID = -1;
			try
			{
				// A null account is treated as an empty string, and single quotes are doubled, so
				// A'B becomes 'A''B' in the SQL literal.
				string SQLquery = "SELECT Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE GLAccount='" + (pGLAccount ?? "").Replace("'", "''") + "'";

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync()) { pastelID = (await SQLdta.IsDBNullAsync(0) ? (-1) : SQLdta.GetInt32(0)); }
					}
				}
			}

			catch (Exception ex)
			{
				throw new Exception("Could not check value", ex);
			}
			return pastelID;
		}

		//*******************************
		public static async Task<DateTime> GetGLCreatedDate(int pGLCodeID)
		//*******************************
		{
			// DateTime.MinValue.Date is returned for no row or NULL; any stored time of day is
			// dropped through .Date.
			DateTime desc = DateTime.MinValue.Date;
			try
			{
				string SQLquery = "SELECT Created FROM SdlGLCodes WITH (NOLOCK) WHERE GLCodeID=" + pGLCodeID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
						    if (await SQLdta.IsDBNullAsync(0)) desc = DateTime.MinValue.Date;
						    else desc = SQLdta.GetDateTime(0).Date;
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not check value", ex);
			}
			return desc;
		}

		//*******************************
		public static async Task<bool> GetGenerateReversal(int pCodeID)
		//*******************************
		{
			// Returns false when no row has this ID.
			bool genReversal = false;
			try
			{
				string SQLquery = "SELECT GenerateReversal FROM SdlGLCodes WITH (NOLOCK) WHERE GLCodeID=" + pCodeID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync()) { genReversal = SQLdta.GetBoolean(0); }
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not check value", ex);
			}
			return genReversal;
		}

		//*******************************
		public static async Task<List<SdlGLCodeModel>> SaveAll(List<SdlGLCodeModel> pGLCodes)
		//*******************************
		{
            // Replaces GL codes in one transaction: it deletes first, then inserts every model
            // with a non-blank GLAccount.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
		        DbTransaction dbTran = null;
                try
                {
                    dbTran = await DB.BeginTransaction();

                    try
                    {
                        string SQLquery = "DELETE FROM SdlGLCodes";
                        // With MapRevCentres set, only rows without a revenue centre are deleted,
                        // so the rows written by SaveRevenueCentreCodes survive; otherwise the
                        // whole table is cleared.
                        if (SdlCache.ActiveVenue.MapRevCentres)  SQLquery += " WHERE (PosRevenueID IS NULL OR PosRevenueID=0)";

                        DB.CreateCommand(SQLquery, dbTran);
                        await DB.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Could not delete GLCodes", ex);
                    }

                    // A null or empty list still commits the delete, which leaves the affected
                    // rows removed.
                    if (pGLCodes != null && pGLCodes.Count > 0)
                    {
                        for (int i = 0; i < pGLCodes.Count; i++)
                        {
                            // Models with a null or whitespace-only account are skipped: they are
                            // not inserted, and their GLCodeID and Saved values are left as they
                            // were.
                            if (pGLCodes[i].GLAccount != null && pGLCodes[i].GLAccount.Trim() != "")
                            {
                                // Every saved model gets a new ID from SdlSequence and is changed
                                // in place, so IDs differ after each SaveAll.
                                pGLCodes[i].GLCodeID = await SdlSequence.GetNextValue("SdlGLCodes");
                                string SQLquery = GetInsertString(pGLCodes[i]);

                                try
                                {
                                    DB.CreateCommand(SQLquery, dbTran);
                                    // Saved is set from whether the INSERT reported any affected
                                    // rows.
                                    pGLCodes[i].Saved = await DB.ExecuteNonQuery() > 0;
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Could not save GLCodeID=" + pGLCodes[i].GLCodeID.ToString(), ex);
                                }
                            }
                        }
                    }

                    // The commit happens only after all inserts; any throw above jumps to the
                    // catch, which logs and rolls back the delete together with the inserts.
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ImportExportError, "", ex);
                    // A rollback is attempted only while the transaction still has a connection,
                    // and then the original exception is rethrown.
                    if (dbTran != null && dbTran.Connection != null) dbTran.Rollback();
                    throw;
                }
                finally
                {
                    if (dbTran != null) dbTran.Dispose();
                }
            }
			// Returns the same list instance, with new IDs and Saved flags set on the models that
			// were inserted.
			return pGLCodes;
		}

		//*******************************
		public static async Task SaveRevenueCentreCodes(List<AnalysisCategory> pCategories)
		//*******************************
		{
			// The handler is not in a using block; it is disposed in the finally block. A failure
			// in BeginTransaction occurs before the try, so it is not logged here.
			IDatabase DB = DatabaseHandler.GetDatabaseHandler();
			DbTransaction dbTran = await DB.BeginTransaction();

			try
			{
				try
				{
					// Removes only revenue-centre rows, which is the part SaveAll leaves in place
					// when MapRevCentres is set.
					string SQLquery = "DELETE FROM SdlGLCodes WHERE PosRevenueID IS NOT NULL";

					DB.CreateCommand(SQLquery, dbTran);
					await DB.ExecuteNonQuery();
				}
				catch (Exception ex) { throw new Exception("Could not delete GLCodes", ex); }

				// pCategories must not be null; a null list throws inside the try, so the
				// transaction is logged, rolled back and the exception rethrown.
				for (int i = 0; i < pCategories.Count; i++)
				{
					// Descriptions that are null, empty or whitespace only produce no row;
					// otherwise the Description is passed on as given.
					if (string.IsNullOrEmpty(pCategories[i].Description) == false)
					{
						if (string.IsNullOrEmpty(pCategories[i].Description.Trim()) == false)
						{
							// Only GLAccount, PosRevenueID and GLCodeID are set, so every other
							// column is written from the model's defaults.
							SdlGLCodeModel code = new SdlGLCodeModel();
							code.GLAccount = pCategories[i].Description;
							code.PosRevenueID = pCategories[i].PosRevenueID;
							code.GLCodeID = await SdlSequence.GetNextValue("SdlGLCodes");

							try
							{
								string SQLquery = GetInsertString(code);

								DB.CreateCommand(SQLquery, dbTran);
								await DB.ExecuteNonQuery();
							}
							catch (Exception ex) { throw new Exception("Could not save GLCodeID=" + code.GLCodeID.ToString(), ex); }
						}
					}
				}

				dbTran.Commit();
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ImportExportError, "", ex);
				if (dbTran != null && dbTran.Connection != null) dbTran.Rollback();
				throw;
			}
			finally
			{
				if (dbTran != null) dbTran.Dispose();
				// The handler is disposed only after the transaction, which relies on its
				// connection.
				if (DB != null) DB.Dispose();
			}
		}

		//*******************************
		public static string GetInsertString(SdlGLCodeModel pGLCode)
		//*******************************
		{
			// The column list and the VALUES list must stay in the same order. Created is not
			// listed, so its stored value does not come from the model.
			string SQLquery = "INSERT INTO SdlGLCodes (GLCodeID,GLAccount,GLAccountDescription,DefaultAccount,VenueID,ExpenseTypeID,ProductID," +
							  "LevyID,PaymentTypeID,ReverseAccount,GenerateReversal,AccountingSystem,Purchase_ProductID,PosRevenueID," +
							  "CategoryID,SubCategoryID,GLAccountType,GLAccountTypeID,Purchase_CategoryID,Purchase_SubCategoryID,RefundBankCtrlID) "+
							  "VALUES (" + DBUtils.SQLSetIdStr(pGLCode.GLCodeID) +
							  "," + DBUtils.SQLString(pGLCode.GLAccount, true) +
							  "," + DBUtils.SQLString(pGLCode.GLAccountDescription, true) +
							  "," + DBUtils.SQLString(pGLCode.DefaultAccount, true) +
							  "," + pGLCode.VenueID.ToString() +
							  "," + DBUtils.SQLSetIdStr(pGLCode.ExpenseTypeID) +
							  "," + DBUtils.SQLSetIdStr(pGLCode.ProductID) +
							  "," + DBUtils.SQLSetIdStr(pGLCode.LevyID) +
							  "," + DBUtils.SQLSetIdStr(pGLCode.PaymentTypeID) +
							  "," + ((pGLCode.ReverseAccount == null || pGLCode.ReverseAccount.Trim().Length == 0) ? "NULL" : ("'" + pGLCode.ReverseAccount.Trim().Replace("'", "''") + "'")) +
							  "," + DatabaseHandler.SQLBoolean(pGLCode.GenerateReversal) +
							  "," + DBUtils.SQLString(pGLCode.AccountingSystem, true) +
							  "," + DBUtils.SQLSetIdStr(pGLCode.Purchase_ProductID) +
							  "," + DBUtils.SQLSetIdStr(pGLCode.PosRevenueID) +
							  "," + DBUtils.SQLSetIdStr(pGLCode.CategoryID) +
							  "," + DBUtils.SQLSetIdStr(pGLCode.SubCategoryID) +
							  "," + DBUtils.SQLString(pGLCode.GLAccountType, true) +
							  "," + DBUtils.SQLSetIdStr(pGLCode.GLAccountTypeID) +
							  "," + DBUtils.SQLSetIdStr(pGLCode.Purchase_CategoryID) +
							  "," + DBUtils.SQLSetIdStr(pGLCode.Purchase_SubCategoryID) +
                              "," + DBUtils.SQLSetIdStr(pGLCode.RefundBankCtrlID) +
							  ")";
			// Only the statement text is returned; the callers run it inside their own
			// transaction.
			return SQLquery;
		}

		//*******************************
		public static async Task<bool> EmptyCodesExist()
		//*******************************
		{
			// count adds up every missing or incomplete mapping found, and any total above zero
			// means codes are missing.
			int count = 0;

			try
			{
				// The four subqueries count active payment types, active products that are not
				// NeverSold, active levies and active expense types that have no GL code row
				// pointing at them. They do not depend on the outer row, so DISTINCT collapses the
				// result to one row, or to no row at all when SdlGLCodes is empty.
				string SQLquery = "SELECT DISTINCT "+
										"(SELECT COUNT(*) AS Expr1 FROM SdlPaymentTypes WITH (NOLOCK) " +
											"WHERE (PaymentTypeID NOT IN (SELECT PaymentTypeID FROM SdlGLCodes AS SdlGLCodes_1 WITH (NOLOCK) " +
												"WHERE (PaymentTypeID = SdlPaymentTypes.PaymentTypeID))) AND (IsActive = " + DatabaseHandler.SQLBoolean(true) + ")) AS Expr1, " +
										"(SELECT COUNT(*) AS Expr1 FROM SdlProducts WITH (NOLOCK) WHERE NeverSold = " + DatabaseHandler.SQLBoolean(false) + " AND (ProductID NOT IN " +
											"(SELECT ProductID FROM SdlGLCodes AS SdlGLCodes_2 WITH (NOLOCK) WHERE (ProductID = SdlProducts.ProductID))) AND (IsActive = " + DatabaseHandler.SQLBoolean(true) + ")) AS Expr2, " +
										"(SELECT COUNT(*) AS Expr1 FROM SdlLevies WITH (NOLOCK) WHERE (LevyID NOT IN (SELECT LevyID FROM SdlGLCodes AS SdlGLCodes_3 WITH (NOLOCK) WHERE (LevyID = SdlLevies.LevyID))) AND (IsActive = " + DatabaseHandler.SQLBoolean(true) + ")) AS Expr3, " +
										"(SELECT COUNT(*) AS Expr1 FROM SdlExpenseTypes WITH (NOLOCK) WHERE (ExpenseTypeID NOT IN (SELECT ExpenseTypeID FROM SdlGLCodes AS SdlGLCodes_4 WITH (NOLOCK) WHERE (ExpenseTypeID = SdlExpenseTypes.ExpenseTypeID))) " +
											"AND (IsActive = " + DatabaseHandler.SQLBoolean(true) + ")) AS Expr4 " +
										"FROM SdlGLCodes WITH (NOLOCK)";

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
							// Unmapped payment types are left out of the total when the venue's
							// PastelExcludePayments flag is set.
							if (!SdlCache.ActiveVenue.PastelExcludePayments) count += SQLdta.GetInt32(0);
							count += SQLdta.GetInt32(1);
							count += SQLdta.GetInt32(2);
							count += SQLdta.GetInt32(3);
						}
					}

					// Also counts GL rows that lack either an account or a description.
					SQLquery = "SELECT COUNT(*) FROM SdlGLCodes WITH (NOLOCK) WHERE GLAccount IS NULL OR GLAccountDescription IS NULL";

					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync()) count += SQLdta.GetInt32(0);
					}

					SQLquery = "SELECT COUNT(*) FROM SdlGLCodes WITH (NOLOCK)";

					DB.CreateCommand(SQLquery);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
                        // When the table is empty, the first query returns no row and the second
                        // counts 0, so count is set to 1 to report missing codes.
                        if (await SQLdta.ReadAsync() && SQLdta.GetInt32(0) == 0) count = 1; // if GL codes table is empty, show codes dialog
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not check values", ex);
			}
			// For example, two unmapped products and nothing else give count=2, so the result is
			// true.
			return count > 0;
		}
    }
}
