/*
 * Builds a one-day housekeeping spreadsheet and converts it into a ReportModel. The entry method
 * fetches the responsible users of products with reservations spanning the day and writes their
 * names across the first row. For each enabled flag it then writes a labelled section for
 * stay-overs, arrivals or departures, and finally lists unbooked accommodation products. Each
 * reservation section hands its own WHERE fragment to printHouseKeepingSum, which fetches matching
 * products through getHouseKeepingDetails and lays them out one column per user. The workbook and
 * the row and column cursor are instance fields shared by these methods, so each section sets mCol
 * and mRow before calling the printer and continues from the row it returns.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
namespace TorteBex.FrontDesk
{
	public class HouseKeepingSummarised
	{
		/// <summary>
		/// One result row from getHouseKeepingDetails: the product's name and description, plus the
		/// responsible user id that decides which column it lands in.
		/// </summary>
		public struct ProductDetailsStruct
		{
			public int mRespUserID;

			public string mProdName;

			public string mProdDesc;
		}

		private ClosedXML mExcelView;

		/// <summary>
		/// mCol and mRow form a cursor shared with printHouseKeepingSum, which moves and resets it
		/// while writing.
		/// </summary>
		private int mCol;

		private int mRow;

		public async Task<ReportModel> HouseKeepingSummarisedReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
		{
			string whereStr = "";
			string orderByString = "";
			int lastRow = 0;
			int productID = 0;
			// The array is sized to the cached user count and filled in name order, so unused
			// trailing entries stay 0; the > 0 checks here and in printHouseKeepingSum skip them.
			int[] respUsers = await getDistinctRespUsers(" AND GarletorProducts.Responsible_UserID IS NOT NULL ", pStartDate);
			List<int> availableProductsCounter = null;
			List<string> description = new List<string>();
			string header = "Housekeeping Summarised";
			description.Add("Housekeeping Summarised");
			description.Add("This is a combined list of the arrivals, departures, stayovers and available products based on a user name.");
			description.Add("The report is based on reservation statuses.");
			mExcelView = new ClosedXML("Housekeeping Summarised");
			mRow = (mCol = 1);
			mExcelView.setColWidth(1, 20.0);
			mExcelView.setRowFontBold(mRow);
			if (respUsers != null)
			{
				int userCount;
				for (userCount = 0; userCount < respUsers.Length; userCount++)
				{
					if (respUsers[userCount] <= 0)
					{
						continue;
					}
					// Only ids found in the user cache get a header cell, one column each, in the
					// order of the query result.
					foreach (SdlUserModel element in GarletorCache.Users)
					{
						if (respUsers[userCount] != element.UserID)
						{
							continue;
						}
						mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
						mExcelView.setColFontSize(mCol, 8);
						mExcelView.setColWidth(mCol, 20.0);
						mExcelView.setCellValue(mRow, mCol, SdlUser.UserDisplayName(element.UserID));
						mCol++;
					}
				}
			}
			if (pRoomingList)
			{
				mCol = 1;
				mExcelView.setRowFontBold(mRow);
				mExcelView.setCellValue(mRow, 1, "Stay Overs");
				mRow++;
				// Both parameters carry the start date, so a stay-over departs after that day and
				// arrives before it, or on it as well when statuses are checked.
				whereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival" + (pCheckResStatus ? "<=" : "<") + "@Date2";
				if (pCheckResStatus)
				{
					whereStr = whereStr + " AND SdReservations.ReservationStatusID=" + 2;
				}
				orderByString = " Order By GarletorProducts.DispSequence";
				lastRow = await printHouseKeepingSum(mRow, respUsers, whereStr, orderByString, pStartDate);
				// The next section starts below the deepest row reached by any user column in this
				// one.
				mRow = lastRow;
				mRow++;
			}
			if (pArrivals)
			{
				mCol = 1;
				// Advancing before the label leaves a blank row between sections.
				mRow++;
				mExcelView.setRowFontBold(mRow);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setColFontSize(mCol, 8);
				mExcelView.setCellValue(mRow, 1, "Arrivals");
				mRow++;
				whereStr = " AND SdReservations.DateArrival=@Date1";
				if (pCheckResStatus)
				{
					// With status checking, arrivals keep only reservations whose status id is
					// below 2, while stay-overs and departures require exactly 2.
					whereStr = whereStr + " AND SdReservations.ReservationStatusID<" + 2;
				}
				orderByString = " Order By GarletorProducts.DispSequence";
				lastRow = await printHouseKeepingSum(mRow, respUsers, whereStr, orderByString, pStartDate);
				mRow = lastRow;
				mRow++;
			}
			if (pDepartures)
			{
				mCol = 1;
				mRow++;
				mExcelView.setRowFontBold(mRow);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setColFontSize(mCol, 8);
				mExcelView.setCellValue(mRow, 1, "Departures");
				mRow++;
				whereStr = " AND SdReservations.DateDepart=@Date2";
				if (pCheckResStatus)
				{
					whereStr = whereStr + " AND SdReservations.ReservationStatusID=" + 2;
				}
				orderByString = " Order By GarletorProducts.DispSequence";
				lastRow = await printHouseKeepingSum(mRow, respUsers, whereStr, orderByString, pStartDate);
				mRow = lastRow;
				mRow++;
				// The second step leaves a blank row, because the Available Products label is
				// written at the current row without advancing first.
				mRow++;
			}
			if (pAvailableProducts)
			{
				mCol = 1;
				mExcelView.setRowFontBold(mRow);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setColFontSize(mCol, 8);
				mExcelView.setCellValue(mRow, 1, "Available Products");
				mRow++;
				// Counts reservations per product for the single night from the start date to the
				// next day; the list is matched by index to GarletorCache.Products.
				availableProductsCounter = (await SdlVenueInfo.CountReservationsOnAllProducts(pStartDate, pStartDate.AddDays(1.0), "", "", -1));
				if (availableProductsCounter != null)
				{
					for (int productNumber = 0; productNumber < availableProductsCounter.Count; productNumber++)
					{
						// This skips any count that has no product at the same index in the cache.
						if (productNumber >= GarletorCache.Products.Count)
						{
							continue;
						}
						productID = GarletorCache.Products[productNumber].ProductID;
						// Only active accommodation products with zero reservations that night are
						// listed, one per row in column 1.
						if (availableProductsCounter[productNumber] != 0 || !SdhProduct.IsAccommodation(productID) || !GarletorCache.Products[productNumber].IsActive)
						{
							continue;
						}
						mCol = 1;
						mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
						mExcelView.setColFontSize(mCol, 8);
						mExcelView.setCellValue(mRow++, mCol, GarletorCache.Products[productNumber].Name + " - " + GarletorCache.Products[productNumber].Description);
					}
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
		}

		/// <summary>
		/// Sizes the array by counting active products under active Accommodation and
		/// AccommodationShared product types, then fills it in query order; any slots the query
		/// does not reach keep default values with user id 0.
		/// </summary>
		private async Task<ProductDetailsStruct[]> getHouseKeepingDetails(DateTime pDate1, DateTime pDate2, string pWhereStr, string pOrderByStr)
		{
			ProductDetailsStruct product = default(ProductDetailsStruct);
			int productTypes = 0;
			int currentProduct = 0;
			foreach (SdhProductTypeModel item in GarletorCache.ProductTypes.Where(delegate(SdhProductTypeModel pIsActive)
			{
				if (pIsActive.IsActive)
				{
					return (pIsActive.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Accommodation || pIsActive.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.AccommodationShared) ? true : false;
				}
				return false;
			}))
			{
				foreach (SdhProductModel item2 in GarletorCache.Products.Where((SdhProductModel pIsActive) => pIsActive.IsActive && pIsActive.ProductTypeID == item.ProductTypeID))
				{
					productTypes++;
				}
			}
			ProductDetailsStruct[] ProductDetailsArray = new ProductDetailsStruct[productTypes];
			// Keeps active reservations at the active venue and drops status 5 and no-shows before
			// appending the caller's filter and ordering; because the WHERE tests SdReservations
			// columns, products without a matching reservation drop out despite the outer join.
			string sql = "SELECT GarletorProducts.Name,GarletorProducts.Description,GarletorProducts.Responsible_UserID " + " FROM GarletorProducts WITH (NOLOCK) " + " LEFT OUTER JOIN SdReservations WITH (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID" + " WHERE  GarletorProducts.IsActive= " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID + " AND SdReservations.ReservationStatusID<>" + 5 + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + pWhereStr + pOrderByStr;
			List<DBParam> parameters = new List<DBParam>();
			DBParam param = default(DBParam);
			param.Name = "@Date1";
			param.DBType = DbType.DateTime;
			// .Date passes midnight of each day, so the callers' equality tests compare against
			// the day's start.
			param.Value = pDate1.Date;
			parameters.Add(param);
			param = default(DBParam);
			param.Name = "@Date2";
			param.DBType = DbType.DateTime;
			param.Value = pDate2.Date;
			parameters.Add(param);
			foreach (DataRow r in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters)).Rows)
			{
				product.mProdName = DBUtils.SQLObjectGetString(r[0]).Trim();
				product.mProdDesc = DBUtils.SQLObjectGetString(r[1]).Trim();
				product.mRespUserID = DBUtils.SQLObjectGetId(r[2]);
				ProductDetailsArray[currentProduct++] = product;
			}
			return ProductDetailsArray;
		}

		/// <summary>
		/// Returns the distinct responsible user ids of active products with an active reservation
		/// at the active venue that arrives on or before pStartDate and departs on or after it,
		/// ordered by last name followed by first name.
		/// </summary>
		private async Task<int[]> getDistinctRespUsers(string pWhereStr, DateTime pStartDate)
		{
			int item = 0;
			int[] Users = new int[GarletorCache.Users.Count];
			string sql = "SELECT DISTINCT GarletorProducts.Responsible_UserID, (SELECT (SdUsers.Lastname + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = GarletorProducts.Responsible_UserID) AS UserName" + " FROM GarletorProducts WITH (NOLOCK) " + " LEFT OUTER JOIN SdReservations WITH (NOLOCK) ON SdReservations.ProductId = GarletorProducts.ProductID" + " WHERE  GarletorProducts.IsActive= " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID + " AND SdReservations.DateArrival <= @Date1 AND SdReservations.DateDepart >= @Date2" + pWhereStr + " ORDER BY UserName";
			List<DBParam> parameters = new List<DBParam>();
			DBParam param = default(DBParam);
			param.Name = "@Date1";
			param.DBType = DbType.DateTime;
			// Unlike getHouseKeepingDetails, the time part of pStartDate is passed unchanged here.
			param.Value = pStartDate;
			parameters.Add(param);
			param = default(DBParam);
			param.Name = "@Date2";
			param.DBType = DbType.DateTime;
			param.Value = pStartDate;
			parameters.Add(param);
			foreach (DataRow r in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters)).Rows)
			{
				Users[item++] = DBUtils.SQLObjectGetId(r[0]);
			}
			return Users;
		}

		/// <summary>
		/// Writes one column per responsible user, starting at mCol and listing that user's
		/// products down from pStartRow, then adds one extra column for products whose user id came
		/// back as -1. It returns the deepest row written. Example: with users [7, 3] and a start
		/// row of 3, user 7's two products fill rows 3 and 4 of column 1 and user 3's one product
		/// fills row 3 of column 2, so the method returns 4.
		/// </summary>
		private async Task<int> printHouseKeepingSum(int pStartRow, int[] pRespUsers, string pWhereStr, string pOrderByStr, DateTime pStartDate)
		{
			// The caller has just set mRow to pStartRow, so a section with no products returns its
			// start row.
			int highestRow = mRow;
			int respUserID = 0;
			ProductDetailsStruct[] ProductDetailsArray = null;
			ProductDetailsArray = (await getHouseKeepingDetails(pStartDate, pStartDate, pWhereStr, pOrderByStr));
			if (pRespUsers != null)
			{
				respUserID = 0;
				while (respUserID < pRespUsers.Length)
				{
					if (pRespUsers[respUserID] > 0)
					{
						foreach (ProductDetailsStruct t in ProductDetailsArray)
						{
							if (pRespUsers[respUserID] == t.mRespUserID)
							{
								mExcelView.setCellValue(mRow, mCol, t.mProdName + " - " + t.mProdDesc);
								if (highestRow < mRow)
								{
									highestRow = mRow;
								}
								mRow++;
							}
						}
						mCol++;
						// Each user's column begins again at the section's first row.
						mRow = pStartRow;
					}
					respUserID++;
				}
				// Unfilled array slots carry user id 0, so they match neither this test nor any
				// user id above 0.
				foreach (ProductDetailsStruct t2 in ProductDetailsArray)
				{
					if (t2.mRespUserID == -1)
					{
						mExcelView.setCellValue(mRow, mCol, t2.mProdName + " - " + t2.mProdDesc);
						if (highestRow < mRow)
						{
							highestRow = mRow;
						}
						mRow++;
					}
				}
				mCol++;
				mRow = pStartRow;
			}
			return highestRow;
		}
	}
}
