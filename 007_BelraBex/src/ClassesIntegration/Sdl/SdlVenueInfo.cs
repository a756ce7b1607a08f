/*
 * Loads and saves venue settings in the database: the check-in or eGuest field configuration, the
 * venue's foreign currency, the eGuest and GOA texts, and the venue ID. Each database method gets
 * its own handler from DatabaseHandler.GetDatabaseHandler, builds and runs one command, and
 * disposes the handler in a using block. Most failures are logged against SdlCache.ActiveVenue and
 * rethrown wrapped. VenueSaveForeignCurrency checks the venue's current alternate currency and
 * then SdlCache.Currencies, and calls insertNewCurrency only when neither matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using CurrencyCodes;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
	public partial class SdlVenueInfo
	{
		public static async Task<List<CheckInAppFieldsData>> GetCheckInAppFieldsData(bool pIsEGuest = false)
		{
			List<CheckInAppFieldsData> fieldDataList = new List<CheckInAppFieldsData>();
			try
			{
				// The flag picks which table to read. Rows come back sorted by DisplayOrder, so
				// the list is already in display order.
				string query = $@"SELECT CheckInFieldID, Visible, Enforced, Description, DisplayOrder, DisplayText FROM {(pIsEGuest ? "SlEGuestFields" : "SlCheckInFields")} WITH (NOLOCK) ORDER BY DisplayOrder";

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(query);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							// Columns are read by position, so these ordinals must match the
							// SELECT column order. Only DisplayText is null-checked, and a NULL
							// becomes an empty string.
							fieldDataList.Add(new CheckInAppFieldsData()
							{
								CheckInFieldID = await DB.SQLGetId(SQLdta, 0),
								Visible = SQLdta.GetBoolean(1),
								Enforced = SQLdta.GetBoolean(2),
								Description = SQLdta.GetString(3),
								DisplayOrder = await DB.SQLGetId(SQLdta, 4),
								DisplayText = await SQLdta.IsDBNullAsync(5) ? "" : SQLdta.GetString(5)
							});
						}
					}
				}
				return fieldDataList;
			}
			catch (Exception ex)
			{
				// The error is logged, then rethrown with the original exception kept as the inner
				// exception.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ProgramError, "", ex);
				throw new Exception("Could not load CheckIn App Fields Data", ex);
			}
		}

		public static async Task SaveCheckInAppFieldsData(List<CheckInAppFieldsData> fieldsData, bool pIsEGuest)
		{
			string sqlQuery = "";
			try
			{
				string tableName = (pIsEGuest ? "SleGuestFields" : "SlCheckInFields");

				// All updates go into a single batch, one UPDATE per field. The loop index names
				// each DisplayText parameter, so two fields use @DisplayText0 and @DisplayText1.
				for (int i = 0; i < fieldsData.Count; i++)
				{
					sqlQuery += ($@"UPDATE {tableName} SET Visible={DatabaseHandler.SQLBoolean(fieldsData[i].Visible)}, Enforced={DatabaseHandler.SQLBoolean(fieldsData[i].Enforced)}, DisplayText=@DisplayText{i} WHERE CheckInFieldID={fieldsData[i].CheckInFieldID.ToString()} ");
				}

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(sqlQuery);
					// Parameters are added in the same index order as the statements above. A null
					// DisplayText is sent as an empty string.
					for (int i = 0; i < fieldsData.Count; i++)
						DB.AddParameter("@DisplayText" + i.ToString(), DbType.String, (object)fieldsData[i].DisplayText ?? "", ParameterDirection.Input);
					await DB.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ProgramError, "", ex);
				throw new Exception("Could not save CheckIn App Fields Data", ex);
			}
		}

		public static async Task<int> VenueSaveForeignCurrency(bool pActivateForeignCurrency, int pForeignCurrencyCodeNumber)
		{
			// Returns -1 when the currency is not activated or the code number is not positive.
			// insertNewCurrency also returns -1 when its save fails.
			if (!pActivateForeignCurrency || pForeignCurrencyCodeNumber <= 0)
				return -1;
			SdhCurrencyModel CurrentForeignCurrency = SdhCurrency.GetVenueAltCurrency();
			// If there is no alternate currency, the null-conditional makes this comparison false.
			if (pForeignCurrencyCodeNumber == CurrentForeignCurrency?.CurrencyNumber)
				return CurrentForeignCurrency.CurrencyID;

			// Any cached currency with the same code number is reused instead of inserting a
			// duplicate.
			foreach (SdhCurrencyModel currency in SdlCache.Currencies)
			{
				if (currency.CurrencyNumber == pForeignCurrencyCodeNumber)
					return currency.CurrencyID;
			}

			if (CurrentForeignCurrency == null)
				return await insertNewCurrency(pForeignCurrencyCodeNumber);

			// The existing alternate currency is deleted before the new one is inserted.
			await SdhCurrency.Delete(CurrentForeignCurrency, -1);
			return await insertNewCurrency(pForeignCurrencyCodeNumber);
		}

		private static async Task<int> insertNewCurrency(int pCurrencyCodeNumber)
		{
			// Name and symbol come from the cached code table, and the exchange rate starts at
			// 1.00. The ID passed to Save is -1, and the saved ID is returned only when Saved is
			// true.
			CurrencyCode code = SdlCache.CurrencyCodes.Get(pCurrencyCodeNumber);
			SdhCurrencyModel foreignCurrency = new SdhCurrencyModel()
			{
				CurrencyID = -1,
				CurrencyNumber = pCurrencyCodeNumber,
				Name = code.Name,
				Symbol = code.Symbol,
				ExchangeRate = (decimal)1.00
			};
			foreignCurrency = await SdhCurrency.Save(foreignCurrency, -1);
			return foreignCurrency.Saved ? foreignCurrency.CurrencyID : -1;
		}

        public static async Task<bool> SaveEGuestTextLordalia(int pVenueID, string pText)
		{
			try
			{
                // The text goes through DBUtils.SQLString and is embedded in the SQL. The method
                // returns true when at least one row was updated.
                string sqlQuery = "UPDATE SdVenues SET eGuestText=" + DBUtils.SQLString(pText, true) + " WHERE VenueID=" + pVenueID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                   DB.CreateCommand(sqlQuery);
                   return (await DB.ExecuteNonQuery() > 0);
                }			   
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ProgramError, "", ex);
				throw new Exception("Could not save eGuestText", ex);
			}
		}
		
		public static async Task<bool> SaveVenueGOAText(VenueGOATextStruct pVenueGOAText)
		{
			try
			{
				// The update targets the cached active venue, not a parameter, and binds the text
				// as @VenueGOAText.
				string sqlQuery = @"UPDATE SdVenues SET GOAText=@VenueGOAText WHERE VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
				   DB.CreateCommand(sqlQuery);
					DB.AddParameter("@VenueGOAText", DbType.String, pVenueGOAText.VenueGOAText, ParameterDirection.Input);
				   return (await DB.ExecuteNonQuery() > 0);
				}			   
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ProgramError, "", ex);
				throw new Exception("Could not save GOAText", ex);
			}
		}


        public static async Task<int> GetVenueID()
        {
            try
            {
                //This Call is here as we need this without venue ID being set
                string sqlQuery = @"SELECT TOP 1 VenueID FROM " + SdlCache.GetSharedTableName("SdVenues") + @" WITH (NOLOCK) WHERE VenueID > 0";

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlQuery);

                    using(DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if(await SQLdta.ReadAsync())
                                return await DB.SQLGetId(SQLdta, 0);
                    }
                }
                return -1;
            }
            catch(Exception ex)
            {
                // Nothing is logged here. The original exception's text goes into the message,
                // with no inner exception.
                throw new Exception("Error in SdlVenueInfo.GetVenueID: " + ex);
            }  
        }

	}
}
