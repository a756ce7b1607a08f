/*
 * Gathers rate values for a month across several rate names, and reads one product's rate for a
 * single day from a monthly rate row. The list overload of GetAPIRate awaits the single-ID
 * overload once per rate name and concatenates the results. GetDayRateDetailsAsync queries
 * SdMonthRates, takes the given day's entry from each comma-separated price column, and resolves
 * the rate type from the product or its product type.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdhMonthRatesModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using static DatabaseHandlers.DatabaseHandler;
using Logging;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex
{
	public partial class SdhMonthRates
	{
		/// <summary>
		/// Failures are logged and turn into null, so callers must treat null as "no rates" or
		/// "error".
		/// </summary>
		public static async Task<List<APIRateValues>> GetAPIRate(int pMonth, int pYear, List<int> pRateNameIDs)
		{
			try
			{
				APIRateValues[] apiRateValueArray = null;

				if (!SdlCache.ListIsNullOrEmpty(pRateNameIDs))
				{
					// Counts the values gathered so far; it is also the offset where the next
					// batch is copied.
					int apiRateValueArrayLength = 0;

					for (int i = 0; i < pRateNameIDs.Count; i++)
					{
						if (i == 0)
						{
							apiRateValueArrayLength = 0;
						}

						APIRateValues[] tempAPIRateValueArray = await GetAPIRate(pMonth, pYear, pRateNameIDs[i]);

						if ( tempAPIRateValueArray != null && tempAPIRateValueArray.Length > 0 )
						{
							// Each non-empty batch goes into a new array of old plus new length,
							// with earlier IDs first. IDs [4, 9] returning 2 and 3 values give 5
							// values, ID 4's at indexes 0 and 1.
							APIRateValues[] tempUnion = new APIRateValues[apiRateValueArrayLength + tempAPIRateValueArray.Length];

							for (int z = 0; z < apiRateValueArrayLength; z++)
							{
								tempUnion[z] = apiRateValueArray[z];
							}

							for (int z = 0; z < tempAPIRateValueArray.Length; z++)
							{
								tempUnion[z + apiRateValueArrayLength] = tempAPIRateValueArray[z];
							}

							apiRateValueArray = tempUnion;
							apiRateValueArrayLength = apiRateValueArray.Length;
						}

					}
				}

				// Stays null when the ID list is null or empty or no ID returned values, so
				// callers get null rather than an empty list.
				return apiRateValueArray?.ToList();

			}
			catch (Exception ex)
			{
				// The error is logged under the active venue's ID.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.API, "", ex);
				return null;
			}
		}

		private static async Task<DayRateValues> GetDayRateDetailsAsync(int pProductID, DateTime pDate, int pRateNameID)
		{
			DayRateValues row = new DayRateValues();

			try
			{
				// For Safety, By Default set to SDH,
				// i.e just in case anything goes wrong
				row.RateType = 2;

				// Product Information
				bool isAccomm 	= !SdhProduct.IsNonAccommodation(pProductID);
				// The product type ID feeds the subquery for a rate type set at product-type
				// level.
				int productTypeID 	= SdhProduct.GetProductTypeID(pProductID);

				// Each price column is passed to dbo.fnSplitString with DAY(@Date) and cast to
				// MONEY. The subquery reads the product type's RateType for the same rate name,
				// month and year.
				string sql =
					" SELECT RateNameID " +
						   ",MonthRateID" +
						   ",ProductID" +
						   ",RateType" +

						   ",(SELECT RateType " +
							"FROM SdMonthRates WITH (NOLOCK) " +
							"WHERE RateNameID=@RateNameID " +
							"AND MonthVal=MONTH(@Date)" +
							"AND YearVal=YEAR(@Date) " +
							"AND ProductTypeID=@ProductTypeID " +
							"AND IsActive=" + SQLBoolean(true) + ") AS ProductTypeRateType" +

						   ",CAST((SELECT * FROM dbo.fnSplitString(Adultpp, ',', DAY(@Date)))AS MONEY) AS AdultppPrice" +
						   ",CAST((SELECT * FROM dbo.fnSplitString(Child1pp, ',', DAY(@Date)))AS MONEY) AS Child1ppPrice" +
						   ",CAST((SELECT * FROM dbo.fnSplitString(Child2pp, ',', DAY(@Date)))AS MONEY) AS Child2ppPrice" +
						   ",CAST((SELECT * FROM dbo.fnSplitString(Child3pp, ',', DAY(@Date)))AS MONEY) AS Child3ppPrice" +
						   ",CAST((SELECT * FROM dbo.fnSplitString(Unit, ',', DAY(@Date)))AS MONEY) AS UnitPrice" +

					"\tFROM SdMonthRates WITH (NOLOCK) " +
					"WHERE RateNameID = @RateNameID " +
					"AND MonthVal = MONTH(@Date) " +
					"AND YearVal = YEAR(@Date) " +
					"AND(ProductID = @ProductID) " +
					"AND IsActive = " + SQLBoolean(true);


				using (var db = DatabaseHandler.GetDatabaseHandler())
				{

					db.CreateCommand(sql);
					// Passing only the date part keeps MONTH, YEAR and DAY tied to the calendar
					// day.
					db.AddParameter("@Date", System.Data.DbType.DateTime, pDate.Date, System.Data.ParameterDirection.Input);
					db.AddParameter("@ProductID", System.Data.DbType.Int32, pProductID, System.Data.ParameterDirection.Input);
					db.AddParameter("@ProductTypeID", System.Data.DbType.Int32, productTypeID, System.Data.ParameterDirection.Input);
					db.AddParameter("@RateNameID", System.Data.DbType.Int32, pRateNameID, System.Data.ParameterDirection.Input);

					using (var reader = await db.ExecuteReader(true))
					{

						// Only the first matching row is read. With no match, the defaults are
						// returned and RateType stays 2.
						if (await reader.ReadAsync())
						{
							row.Date = pDate;
							row.RateType = 2;
							row.ProductTypeID = productTypeID;
							row.RateNameID = await db.SQLGetId(reader, 0);
							row.MonthRateID = await db.SQLGetId(reader, 1);
							row.ProductID = await db.SQLGetId(reader, 2);
							byte tProductRateType = !(await reader.IsDBNullAsync(3)) ? reader.GetByte(3) : (byte)0;
							byte tProductTypeRateType = !(await reader.IsDBNullAsync(4)) ? reader.GetByte(4) : (byte)0;
							// For accommodation, a nonzero product-type rate type wins, otherwise
							// the product's own is used, and null reads as 0. An accommodation
							// product with type value 3 and own value 1 gets 3, while a
							// non-accommodation product gets 1.
							row.RateType = (isAccomm && tProductTypeRateType > 0 ? tProductTypeRateType : tProductRateType);
							row.Adultpp = await db.SQLGetDecimal(reader, 5);
							row.Child1pp = await db.SQLGetDecimal(reader, 6);
							row.Child2pp = await db.SQLGetDecimal(reader, 7);
							row.Child3pp = await db.SQLGetDecimal(reader, 8);
							row.Unit = await db.SQLGetDecimal(reader, 9);
						}
					}
				}
			}

			catch (Exception e)
			{
				// Any failure is rethrown with the cause attached, unlike GetAPIRate, which
				// returns null.
				throw new Exception("Could not Get Day Rate Details", e);
			}

			return row;
		}

	}
}
