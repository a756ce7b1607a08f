/*
 * Builds the detailed room income spreadsheet report. It picks the active accommodation and
 * conference products whose type was selected, loads their overlapping reservations and
 * per-reservation transaction sums in two bulk queries, and writes one block per product followed
 * by grand totals. All writing goes through the shared mExcelView and a row/column cursor (mRow,
 * mCol) that each print method reads and advances, so blocks must be written in order.
 * RoomIncomeIncludingResReport must run first, because it sets the dates, creates the sheet and
 * resets the cursor before AccomIncomePerProduct fills it. The two static helpers at the end build
 * and run a single summed query with the same transaction filter.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteBex.Revenue
{
	public class RoomIncomeIncludingRes
	{
		// Private Members
		private ClosedXML mExcelView;
		/// <summary>
		/// mCol and mRow are the write cursor shared by every print method; each method writes at
		/// the current position and leaves mRow on the next free row.
		/// </summary>
		private int mCol;
		private int mRow;

		/// <summary>
		/// Grand income total: reset at the start of AccomIncomePerProduct and increased once per
		/// product by printAccomIncomePerProduct.
		/// </summary>
		private decimal mTotalAccomIncomeAmount;
		private DateTime mStartDate;
		private DateTime mEndDate;
		private int mPeriod = -1; //no. of days from the start date to the end date, inclusive
		private string mDateArrayString;
		/// <summary>
		/// Filled by getDates; it stays null when the period is negative, and then no reservations
		/// are loaded and no product rows are printed.
		/// </summary>
		private DateTime[] mDateArray;
		/// <summary>
		/// mNoOfRes and mTotalPax are added to per product and feed the totals rows; they start at
		/// zero with the instance and are only ever added to.
		/// </summary>
		private int mNoOfRes = 0;
		private int mTotalPax = 0;

		/// <summary>
		/// Entry point. It stores the period, sets up the description text, creates a fresh sheet
		/// with the cursor at 1,1, fills it, then converts the finished sheet into the returned
		/// report model.
		/// </summary>
		public async Task<Infrastructure.Common.Models.ReportModel> RoomIncomeIncludingResReport(DateTime pStartDate, DateTime pEndDate, List<Infrastructure.Common.Structs.TypeStruct> pProductTypes)
		{
			mStartDate = pStartDate;
			mEndDate = pEndDate;
			List<string> mlstDescription = new List<string>();
			string mstrHeader = "Room Income - Detailed";

			mlstDescription.Add("This report generates a list of all accommodation income only, grouped together per rooms between and inclusive of the user specified time period.");
			mlstDescription.Add("The report gives an indication of arrival & departure dates of each reservation as well as the pax and income for each one.");
			mlstDescription.Add("Totals per room are included.");
			mlstDescription.Add("Items are ordered according to the reservations arrival dates. User is given the option of only displaying the needed product types.");
            
			mExcelView = new ClosedXML("Room Income - Detailed");
			mCol = 1;
			mRow = 1;

			// Awaited so that every row is written before the sheet is converted below.
			await this.AccomIncomePerProduct(pProductTypes);

			//Helper method to convert ClosedXml to ModelReport
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, mstrHeader, mlstDescription, pStartDate, pEndDate);
		}

		private async Task AccomIncomePerProduct(List<Infrastructure.Common.Structs.TypeStruct> pProductTypes)
		{
			mTotalAccomIncomeAmount = 0.0m;

			List<SdhProductModel> mlstEligibleProducts = new List<SdhProductModel>();
			// Products come from the cached list, not from a query, so the filter runs in memory.
			foreach (SdhProductModel Prod in BelraBex.SdlCache.Products)
			{
				if (Prod.IsActive)
				{
					if (BelraBex.SdhProduct.IsAccommodation(Prod.ProductID) || BelraBex.SdhProduct.IsConference(Prod.ProductID))
					{ //Select Acommodation Products
						//select the needed product type only
						if (pProductTypes.Find(PT => PT.TypeID == Prod.ProductTypeID).TypeID > 0)
						{
							mlstEligibleProducts.Add(Prod);
						}
					}
				}
			}

			//fetch the reservations
			getDates(mStartDate, mEndDate);

			// Empty defaults let the print loop run even when nothing is loaded; each product then
			// finds no reservations and prints nothing.
			Dictionary<int, List<ReservationInfoStruct>> reservationsByProduct = new Dictionary<int, List<ReservationInfoStruct>>();
			Dictionary<int, Dictionary<int, decimal>> amountsByProduct = new Dictionary<int, Dictionary<int,decimal>>();

			if (mDateArray != null && mlstEligibleProducts.Count > 0)
			{
				var productIDs = new List<int>();
				foreach (var product in mlstEligibleProducts)
				{
					productIDs.Add(product.ProductID);
				}
				// The numeric IDs are joined into text such as "12,15,40" and placed directly into
				// the SQL IN lists of both queries.
				string productIDList = String.Join(",", productIDs);

				// One query each for all products, instead of one per product; the print step then
				// looks results up by ProductID.
				reservationsByProduct = await this.loadReservationsByProduct(productIDList, mStartDate, mEndDate, true);
				amountsByProduct = await this.loadAccomAmountsByReservation(productIDList, mStartDate, mEndDate);
			}

			//Print the declared eligible products
			foreach (SdhProductModel p in mlstEligibleProducts)
			{
				this.printAccomIncomePerProduct(p, reservationsByProduct, amountsByProduct);
			}

			// Leaves a blank row between the last product block and the totals.
			mRow++;
			mCol = 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);

			// Labels span merged columns 1–2 and values go in column 3, unlike the per-product
			// subtotal, which puts its value in column 5.
			mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
			mExcelView.setCellValue(mRow, mCol, "Totals :");
			mRow++;
			mCol = 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
			mExcelView.setCellValue(mRow, mCol, "No. of Reservations ");
			mCol = mCol + 2;
			mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setCellFormat(mRow, mCol, "0");
			mExcelView.setCellValue(mRow, mCol, mNoOfRes);

			mRow++;
			mCol = 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);

			mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
			mExcelView.setCellValue(mRow, mCol, "Total Pax");
			mCol = mCol + 2;
			mExcelView.setCellFormat(mRow, mCol, "0");
			mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setCellValue(mRow, mCol, mTotalPax);

			mRow++;
			mCol = 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);

			mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
			mExcelView.setCellValue(mRow, mCol, "Total Income");
			mCol = mCol + 2;
			mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
			// The currency format comes from the view so it matches the Income column set in
			// printAccomIncomeHeader.
			mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, mCol, mTotalAccomIncomeAmount);

		}

		/// <summary>
		/// Returns reservations grouped by ProductID. Each list keeps the query's ORDER BY, so rows
		/// print by arrival, then departure, then ReservationID. Status 5 and other venues are
		/// excluded.
		/// </summary>
		async Task<Dictionary<int, List<ReservationInfoStruct>>> loadReservationsByProduct(string pProductIDList, DateTime pStartDate, DateTime pEndDate, bool pIsActive)
		{
			var result = new Dictionary<int, List<ReservationInfoStruct>>();

			string mstrSQL = "SELECT SdReservations.ReservationID,SdReservations.DateArrival,SdReservations.DateDepart," +
				"( SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 +SdReservations.Child3)," +
				"SdReservations.ProductID FROM SdReservations  WITH (NOLOCK) WHERE " +
				" SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) +
				" AND SdReservations.ReservationStatusID <> " + 5.ToString() +
				" AND SdReservations.VenueID= " + BelraBex.SdlCache.ActiveVenue.VenueID.ToString() +
				" AND SdReservations.ProductID IN (" + pProductIDList + ")";
			// Overlap test. For a period of 1–3 of a month, a stay departing on the 1st is
			// excluded unless it also arrives on the 1st (the same-day branch); a stay arriving on
			// the 3rd is included because arrival <= end.
			mstrSQL = mstrSQL +
				" AND ((DateDepart > @DateArrival AND DateArrival <= @DateDepart " +
				") OR (DateDepart  = @DateArrival AND DateArrival = @DateArrival )) " +
				"ORDER BY SdReservations.ProductID, SdReservations.DateArrival, SdReservations.DateDepart, SdReservations.ReservationID ";

			var starParam = new Infrastructure.Common.Structs.DBParam();
			var endParam = new Infrastructure.Common.Structs.DBParam();
			var dbParams = new List<Infrastructure.Common.Structs.DBParam>();

			//// Start date
			starParam.Name = "@DateArrival";
			starParam.DBType = System.Data.DbType.DateTime;
			// Date strips the time, so both bounds are midnight values.
			starParam.Value = pStartDate.Date;
			dbParams.Add(starParam);

			//// End date
			endParam.Name = "@DateDepart";
			endParam.DBType = System.Data.DbType.DateTime;
			endParam.Value = pEndDate.Date;
			dbParams.Add(endParam);

            // Execute Get SQL.
            var data = await HelperClass.GetDataSet2(mstrSQL, dbParams);
            var mDSReservationData =  HelperClass.GetDataSetTable(data);

			foreach (System.Data.DataRow row in mDSReservationData.Rows)
			{
				var info = new ReservationInfoStruct();
				info.ReservationID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
				info.DateArrival = BelraBex.DBUtils.SQLObjectGetDateTime(row[1]);
				info.DateDepart = BelraBex.DBUtils.SQLObjectGetDateTime(row[2]);
				// The selected fourth column is adults plus the three child columns, stored as a
				// short to match Pax.
				info.Pax = Convert.ToInt16(row[3]);

				int productID = Convert.ToInt32(row[4]);
				
				List<ReservationInfoStruct> productReservations;
				// The list for a product is created on its first row and reused for the following
				// rows.
				if (!result.TryGetValue(productID, out productReservations))
				{
					productReservations = new List<ReservationInfoStruct>();
					result[productID] = productReservations;
				}
				productReservations.Add(info);
			}
			return result;
		}

		/// <summary>
		/// Returns ProductID → (ReservationID → summed Amount), limited to the given products and
		/// to transactions whose DateEffective lies between the two midnight bounds.
		/// </summary>
		async Task<Dictionary<int, Dictionary<int, decimal>>> loadAccomAmountsByReservation(
			string pProductIDList, DateTime pStartDate, DateTime pEndDate)
		{
			var result = new Dictionary<int, Dictionary<int, decimal>>();

			// Counts only uncancelled transactions linked to a reservation and a product above 1,
			// whose product type's ProductTypeType is not 1, in the active venue, and whose
			// reservation status is not 5.
			string mstrSQL = "SELECT SdTransactions.ProductID, SdTransactions.TransferedFrom_ReservationID, SUM(Amount) FROM SdTransactions  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID " +
				" INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID WHERE" +
				" SdlProductTypes.ProductTypeType <> " + 1.ToString() +
				" AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND" +
				" SdTransactions.Cancel_TransactionID IS NULL AND" +
				" SdTransactions.VenueID=" + BelraBex.SdlCache.ActiveVenue.VenueID.ToString() +
				" AND SdReservations.ReservationStatusID <> " + 5.ToString() +
				" AND SdTransactions.ProductID IN (" + pProductIDList + ")" +
				" AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate" +
				" GROUP BY SdTransactions.ProductID, SdTransactions.TransferedFrom_ReservationID";

            // Set Period Start and End dates.
            var starParam = new Infrastructure.Common.Structs.DBParam();
            var endParam = new Infrastructure.Common.Structs.DBParam();
            var dbParams = new List<Infrastructure.Common.Structs.DBParam>();

            //// Start date
            starParam.Name = "@StartDate";
            starParam.DBType = System.Data.DbType.DateTime;
            starParam.Value = pStartDate.Date;
            dbParams.Add(starParam);

            //// End date
            endParam.Name = "@EndDate";
            endParam.DBType = System.Data.DbType.DateTime;
            endParam.Value = pEndDate.Date;
            dbParams.Add(endParam);

            // Execute Get SQL.
            var data = await HelperClass.GetDataSet2(mstrSQL, dbParams);
            var mDSFinancialRevenueData = HelperClass.GetDataSetTable(data);

			foreach (System.Data.DataRow row in mDSFinancialRevenueData.Rows)
			{
				int productID = Convert.ToInt32(row[0]);
				
				Dictionary<int, decimal> productReservations;
				if (!result.TryGetValue(productID, out productReservations))
				{
					productReservations = new Dictionary<int, decimal>();
					result[productID] = productReservations;
				}
				int reservationID = Convert.ToInt32(row[1]);
				// GROUP BY yields one row per product/reservation pair, so this assignment never
				// replaces an earlier sum.
				productReservations[reservationID] = BelraBex.DBUtils.SQLObjectGetDecimal(row[2]);
			}
			return result;
		}

		//Print income from hotel products and reporting accomodation only
		decimal printAccomIncomePerProduct(SdhProductModel pProduct,
		Dictionary<int, List<ReservationInfoStruct>> pReservationsByProduct,
		Dictionary<int, Dictionary<int, decimal>> pAmountsByProduct)
		{
			// Per-product tallies, added to the class totals only after all of this product's rows
			// are written.
			decimal mdecIncome = 0.0m;
			int noOfRes = 0, totalPax = 0;
			bool blnIsPrinted = false;
			bool isPrintAccomIncHeader = false;

			//print the details if there are records returned
			if (mDateArray != null)
			{
				mCol = 1;
				try
				{
					List<ReservationInfoStruct> productReservations;
					Dictionary<int, decimal> dict;
					// dict stays null when the product has no qualifying transactions; amounts
					// then default to 0 below.
					pAmountsByProduct.TryGetValue(pProduct.ProductID, out dict);
					// A product without reservations gets an empty list, so the loop is skipped
					// and neither header nor subtotal is printed.
					if (!pReservationsByProduct.TryGetValue(pProduct.ProductID, out productReservations))
					{
						productReservations = new List<ReservationInfoStruct>();
					}

					foreach (ReservationInfoStruct ref_RIS in productReservations)
					{
						// The header is printed lazily, on the first reservation, so products with
						// no reservations leave no trace on the sheet.
						if (!isPrintAccomIncHeader)
						{
							printAccomIncomeHeader(pProduct.Name, pProduct.Description);
							isPrintAccomIncHeader = true;
							blnIsPrinted = true;
							mCol = 1;
						}

						decimal amount = 0.0m;
						if (dict != null)
						{
							// TryGetValue leaves amount at 0 when the reservation has no
							// transactions in the period.
							dict.TryGetValue(ref_RIS.ReservationID, out amount);
						}

						// Columns are 1 Folio, 2 Arrival, 3 Departure, 4 Pax and 5 Income,
						// matching the header; the post-increment on mRow in the last call moves
						// to the next line.
						mExcelView.setCellValue(mRow, mCol++, ref_RIS.ReservationID);
						mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
						// Dates are written as ToString() text after setting the dd/MM/yyyy format
						// on the cell.
						mExcelView.setCellValue(mRow, mCol++, ref_RIS.DateArrival.ToString());
						mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
						mExcelView.setCellValue(mRow, mCol++, ref_RIS.DateDepart.ToString());
						mExcelView.setCellValue(mRow, mCol++, ref_RIS.Pax);
						mExcelView.setCellValue(mRow++, mCol, amount);

						mCol = 1;

						noOfRes += 1;
						totalPax += ref_RIS.Pax;
						mdecIncome = mdecIncome + amount;
					}

					// Subtotal row in the Income column, then mRow advances twice to leave a blank
					// row before the next product.
					if (blnIsPrinted)
					{
						mCol = 1;
						mExcelView.setRowFontBold(mRow);
						mExcelView.setCellValue(mRow, mCol, "Total Amount");
						mCol = 5;
						mExcelView.setCellValue(mRow, mCol, mdecIncome);

						mRow++;
						mRow++;
					}

					// Added even when zero, so products that printed nothing do not change the
					// totals.
					mNoOfRes += noOfRes;
					mTotalAccomIncomeAmount = mTotalAccomIncomeAmount + mdecIncome;
					mTotalPax += totalPax;

				}
				catch (Exception ex)
				{
					// Rethrows with the same message and keeps the original exception as the inner
					// exception.
					throw new Exception(ex.Message, ex);
				}
			}

			return mdecIncome;
		}

		/// <summary>
		/// One reservation row as read by loadReservationsByProduct.
		/// </summary>
		private struct ReservationInfoStruct
		{
			public int ReservationID;
			public DateTime DateArrival;
			public DateTime DateDepart;
			public short Pax;
		} //UDT reservation

		/// <summary>
		/// Builds the list of dates in the inclusive period and a quoted, comma-separated text of
		/// them; it also overwrites mStartDate and mEndDate with its arguments.
		/// </summary>
		private void getDates(DateTime pStartDate, DateTime pEndDate)
		{
			mDateArrayString = "";
			mStartDate = pStartDate;
			mEndDate = pEndDate;
			// Inclusive day count: end minus the day before start. For the 1st to the 3rd of a
			// month, start minus one is the last day of the previous month, giving 3.
			mPeriod = mEndDate.Date.Subtract(mStartDate.AddDays(-1).Date).Days; ;
			if (mPeriod >= 0)
			{
				// mPeriod is 0 only when end is the day before start; a one-element array holding
				// the start date is built then.
				if (mPeriod == 0)
				{
					mDateArray = new DateTime[1];
					mDateArray[0] = (DateTime)mStartDate.Date;
					mDateArrayString = mStartDate.ToString("dd/MM/yyyy");
				}
				else
				{
					// For mPeriod days the array holds start, start+1, … start+mPeriod−1, i.e.
					// through the end date.
					mDateArray = new DateTime[mPeriod];
					for (int intDateCntr = 0; intDateCntr < mPeriod; intDateCntr++)
					{
						DateTime dblDate = mStartDate.AddDays(intDateCntr).Date;
						mDateArray[intDateCntr] = dblDate;
						// Each date is quoted and followed by a comma, using the culture's short
						// date format.
						mDateArrayString = mDateArrayString + "'" + mDateArray[intDateCntr].ToShortDateString() + "',";
					}
				}
			}
			// Drops the trailing comma; an empty string is left unchanged.
			if (mDateArrayString.Length > 1)
				mDateArrayString = mDateArrayString.Remove(mDateArrayString.Length - 1, 1); // Remove ending comma
		}

		/// <summary>
		/// Writes a product's two header rows, the room name and description, then the column
		/// titles. It also sets width, font size, format and alignment for the whole of columns
		/// 1–5, so later blocks reuse these settings.
		/// </summary>
		private void printAccomIncomeHeader(string pProductName, string pProductDescription)
		{
			mCol = 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setColWidth(mCol, 12);
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Room : " + pProductName);

			mCol++;
			mExcelView.setCellValue(mRow, mCol, pProductDescription);

			mRow++;

			mCol = 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setColFontSize(mCol, 13);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			// Column 1 holds the numeric Folio (ReservationID), hence the "0" format.
			mExcelView.setColFormat(mCol, "0");
			mExcelView.setCellValue(mRow, mCol, "Folio");


			mCol++;
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColWidth(mCol, 18);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Arrival");


			mCol++;
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColWidth(mCol, 16);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Departure");

			mCol++;
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColFormat(mCol, "0");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
			mExcelView.setCellValue(mRow, mCol, "Pax");

			mCol++;
			mExcelView.setColWidth(mCol, 16);
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setCellValue(mRow, mCol, "Income");

			// Leaves mCol at 6 and mRow at the first data row; the caller resets mCol to 1 before
			// writing.
			mCol++;
			mRow++;
		}
		//get sum for accommodation amounts
		public static async Task<decimal> getAccomAmountSum(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
		{
			// Result starts at 0 and is the sum of the first column over all returned rows; the
			// SUM query normally returns a single row.
			decimal amount = 0.0m;
			string mstrSQL = getAccomAmountSumSQLStr(pStartDate, pEndDate, pWhereStr, pEffectiveDate);

            try
            {

                var starParam = new Infrastructure.Common.Structs.DBParam();
                var endParam = new Infrastructure.Common.Structs.DBParam();
                var dbParams = new List<Infrastructure.Common.Structs.DBParam>();

                //// Start date
                starParam.Name = "@StartDate";
                starParam.DBType = System.Data.DbType.DateTime;
                starParam.Value = pStartDate.Date;
                dbParams.Add(starParam);

                //// End date
                endParam.Name = "@EndDate";
                endParam.DBType = System.Data.DbType.DateTime;
                endParam.Value = pEndDate.Date;
                dbParams.Add(endParam);

                // Execute Get SQL.
                var data = await HelperClass.GetDataSet2(mstrSQL, dbParams);
                var mDSFinancialRevenueData = HelperClass.GetDataSetTable(data);

                foreach (System.Data.DataRow row in mDSFinancialRevenueData.Rows)
                {
                    amount = amount + BelraBex.DBUtils.SQLObjectGetDecimal(row[0]);
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message, keeping the original as the inner exception.
                throw new Exception(ex.Message, ex);
            }

            return amount;
		}

		/// <summary>
		/// pWhereStr is appended after a space and before the date condition, so it must be a
		/// complete fragment such as one starting with AND, or empty.
		/// </summary>
		public static string getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
		{
			string mstrSQL = "SELECT SUM(Amount) FROM SdTransactions  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID " +
				" INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID WHERE" +
				" SdlProductTypes.ProductTypeType <> " + 1.ToString() +
				" AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND" +
				" SdTransactions.Cancel_TransactionID IS NULL AND" +
				" SdTransactions.VenueID=" + BelraBex.SdlCache.ActiveVenue.VenueID.ToString() +
				" AND SdReservations.ReservationStatusID <> " + 5.ToString() +
				" " + pWhereStr;

			// The date bounds are added last, as @StartDate and @EndDate, which getAccomAmountSum
			// binds to midnight values.
			mstrSQL = mstrSQL + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";

            return mstrSQL;
		}
	}
}
