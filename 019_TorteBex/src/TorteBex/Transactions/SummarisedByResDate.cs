/*
 * Builds a turnover report for the active venue's active reservations whose arrival date falls
 * inside a date range, or whose departure date does when pDeparture is set. The public entry
 * stores the range, creates the ClosedXML view and hands control to doTurnOver. doTurnOver
 * collects the matching reservation IDs and finds which non-accommodation products, levies,
 * payment types and expense types appear on their transactions. It writes one heading column per
 * found ID, plus a total column per group. It then loads reservations, contacts and summed
 * transaction amounts in three bulk queries, builds one row per reservation through a reused
 * object array and a DataTable, copies the rows to the view and ends with a totals row. The start
 * and end dates are kept in fields and feed every query's parameters, so they must be set before
 * any load runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Enums;

#nullable enable

namespace TorteBex.Transactions
{
    /// <summary>
    /// The column and row cursors, the dates and the working table live in fields and are reset on
    /// each call, so concurrent calls on one instance would share them.
    /// </summary>
    public class SummarisedByResDate
	{
		/// <summary>
		/// These key types tag each summed amount. The same numbers are spliced into the CROSS
		/// APPLY in loadFolioAmounts and passed to getFolioAmount for lookups, so both sides depend
		/// on these values staying the same.
		/// </summary>
		private const int cKeyAccommodation = 0;
		private const int cKeyProduct = 1;
		private const int cKeyLevy = 2;
		private const int cKeyPaymentType = 3;
		private const int cKeyExpenseType = 4;

		/// <summary>
		/// This is the target sheet. It is created in SummarisedByResDateReport and is null until
		/// then.
		/// </summary>
		private ClosedXML? mExcelView;
		/// <summary>
		/// While headings are written this is a 1-based sheet column. While a data row is built it
		/// is reused as a 0-based index into mDataRow.
		/// </summary>
		private int mCol;
		/// <summary>
		/// This is the next sheet row to write. Row 1 holds the headings, data starts at row 2, and
		/// the totals row follows the last data row.
		/// </summary>
		private int mRow;
		/// <summary>
		/// These dates are read by getReservationParms, which sends only their date part as query
		/// parameters.
		/// </summary>
		private DateTime mStartDate;
		private DateTime mEndDate;
		/// <summary>
		/// This holds how many non-accommodation product IDs the last ProductID call of
		/// selectDistinctIDs found. It is reset to 0 before that call because the method sets it
		/// only when rows are returned.
		/// </summary>
		private int mNonAccomProductArraySize;

        /// <summary>
        /// The data set holds a single table named "DataTable". Its rows are built from mDataRow,
        /// which is sized to the full column count and overwritten for each reservation.
        /// </summary>
        private DataSet? mDataSet;
		private object[]? mDataRow;

        /// <summary>
        /// Sets pDeparture to test the departure date against the range instead of the arrival
        /// date. When no reservation matches, the returned model comes from a view with no rows
        /// written.
        /// </summary>
        public async Task<ReportModel> SummarisedByResDateReport(DateTime pStartDate, DateTime pEndDate, bool pDeparture)
		{
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            List<string> description = new List<string>();
			string header = "Summarised by Reservation Date";
			description.Add("This enables the establishment to view the turnover for all guests within the user defined period, either where the Arrival date or the departure date falls in between the user specified period.");
			description.Add("All other reservations and transactions will be ignored.");


			mExcelView = new ClosedXML("Turn Over by Reservation Date");
			mCol = 1;
			mRow = 1;

			// doTurnOver writes straight into mExcelView, so the conversion below must come after
			// it has finished.
			await doTurnOver(pStartDate, pEndDate, pDeparture);

			return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

		private async Task doTurnOver(DateTime pStartDate, DateTime pEndDate, bool pDeparture)
        {
            int i;
			int index = 0;
			int[]? tmp = null;

			int[]? LevyIDArray = null;
			int objSize = 0;
			decimal totalAmount = 0;

			decimal[] levyTotals;
			
            mNonAccomProductArraySize = 0;
			// The folio IDs are ReservationIDs kept as strings and ordered by departure date.
			// Report rows follow this order. A null result skips the whole body below and leaves
			// the sheet empty.
			string[]? folioArray = await getFoliosFromResTurnOver(pDeparture);
            int[]? NonAccomProductIDArray;
            int[]? PaymentIDArray;
            int[]? ExpenseIDArray;

            if (folioArray != null)         // data has been found
            {
                // For example, ["12","15"] becomes "12 ,15 ", which selectDistinctIDs splices into
                // SQL IN lists.
                string folioList = getFolioList(folioArray);
				// For ProductID the returned array has one slot per distinct product. Only the
				// first mNonAccomProductArraySize slots hold non-accommodation IDs, and the rest
				// stay 0.
				NonAccomProductIDArray = await selectDistinctIDs("ProductID", folioList);  

                if (mNonAccomProductArraySize > 0)
				{
                    // This compacts the array. For example, 5 distinct products of which 2 are
                    // accommodation give [31,40,52,0,0] with size 3, so tmp becomes [31,40,52].
                    // When the size is 0, tmp stays null, and the product columns and the Total
                    // Charges column are left out.
                    tmp = new int[mNonAccomProductArraySize];
					for (int j = 0; j < NonAccomProductIDArray.Length; j++)
					{
						if (NonAccomProductIDArray[j] > 0)
						{
							tmp[index] = NonAccomProductIDArray[j];
							index++;
						}
					}
				}
				NonAccomProductIDArray = tmp;
				LevyIDArray = await selectDistinctIDs("LevyID", folioList);
				PaymentIDArray = await selectDistinctIDs("PaymentTypeID", folioList);
				ExpenseIDArray = await selectDistinctIDs("ExpenseTypeID", folioList);

				// objSize counts the variable columns: each non-null group adds one column per ID
				// plus one total column. For example, 3 products, 2 levies, 4 payment types and no
				// expenses give 4 + 3 + 5 = 12.
				if (NonAccomProductIDArray != null)
				{
					objSize += NonAccomProductIDArray.Length + 1;
				}
				if (LevyIDArray != null)
				{
					objSize += LevyIDArray.Length + 1;
				}

				if (PaymentIDArray != null)
				{
					objSize += PaymentIDArray.Length + 1;
				}

				if (ExpenseIDArray != null)
				{
					objSize += ExpenseIDArray.Length + 1;
				}


				// The heading row always has 18 fixed columns: 1 Arrival to 12 Res Status, 13 to
				// 16 the guest counts, 17 Nights and 18 Acc. The totals row at the end depends on
				// these positions.
				mExcelView.addRowToColumnHeadersRange(mRow);
				// write the dew data struct as column headings
				// basic data headings first where no distinct key is needed
				// first put data type on columns
				mExcelView.setColFormat(mCol, "dd/MM/yyyy");
				mExcelView.setColWidth(mCol, 10);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Arrival");

				mExcelView.setColFormat(mCol, "dd/MM/yyyy");
				mExcelView.setColWidth(mCol, 10);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Departure");

				mExcelView.setColFormat(mCol, "@");
				mExcelView.setColWidth(mCol, 13);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Folio");				//folio

				mExcelView.setColFormat(mCol, "@");
				mExcelView.setColWidth(mCol, 8);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Product");				//product, text

				mExcelView.setColFormat(mCol, "@");
				mExcelView.setColWidth(mCol, 15);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Product Desc");

				mExcelView.setColFormat(mCol, "@");
				mExcelView.setColWidth(mCol, 25);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Guest");

				mExcelView.setColFormat(mCol, "@");
				mExcelView.setColWidth(mCol, 12);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Nationality");

				mExcelView.setColFormat(mCol, "@");
				mExcelView.setColWidth(mCol, 15);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Booked By");

				mExcelView.setColFormat(mCol, "@");
				mExcelView.setColWidth(mCol, 10);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Rate");

				mExcelView.setColFormat(mCol, "@");
				mExcelView.setColWidth(mCol, 14);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Reservation Type");

				mExcelView.setColFormat(mCol, "@");
				mExcelView.setColWidth(mCol, 12);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Bus. Source");

				mExcelView.setColFormat(mCol, "@");
				mExcelView.setColWidth(mCol, 15);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
				mExcelView.setCellValue(mRow, mCol++, "Res Status");

				mExcelView.setColFormat(mCol, "0");
				mExcelView.setColWidth(mCol, 6);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
				mExcelView.setCellValue(mRow, mCol++, "Adults");

				mExcelView.setColFormat(mCol, "0");
				mExcelView.setColWidth(mCol, 6);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
				mExcelView.setCellValue(mRow, mCol++, "Child1");

				mExcelView.setColFormat(mCol, "0");
				mExcelView.setColWidth(mCol, 6);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
				mExcelView.setCellValue(mRow, mCol++, "Child2");

				mExcelView.setColFormat(mCol, "0");
				mExcelView.setColWidth(mCol, 6);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
				mExcelView.setCellValue(mRow, mCol++, "Child3");

				mExcelView.setColFormat(mCol, "0");
				mExcelView.setColWidth(mCol, 6);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
				mExcelView.setCellValue(mRow, mCol++, "Nights");


				mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
				mExcelView.setColWidth(mCol, 10);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
				mExcelView.setCellValue(mRow, mCol++, "Acc");

				// The group order here (products, levies, payments, expenses) must match the order
				// in which the row loop writes values, because values are matched to headings only
				// by position.
				if (NonAccomProductIDArray != null)
				{
					for (i = 0; i < NonAccomProductIDArray.Length; i++)
					{
						mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
						mExcelView.setColWidth(mCol, 16);
						mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
						mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductName(NonAccomProductIDArray[i]));		// product
					}

					mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
					mExcelView.setColWidth(mCol, 12);
					mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
					mExcelView.setColFontBold(mCol);
					mExcelView.setCellValue(mRow, mCol++, "Total Charges");
				}

				if (LevyIDArray != null)
				{
					for (i = 0; i < LevyIDArray.Length; i++)
					{
						mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
						mExcelView.setColWidth(mCol, 12);
						mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
						// The levy name is taken from the cached levy whose mLevyID equals the
						// distinct ID.
						mExcelView.setCellValue(mRow, mCol++, SdlCache.Levies.Find(L => L.mLevyID == LevyIDArray[i]).mName);		// levy
					}

					mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
					mExcelView.setColWidth(mCol, 12);
					mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
					mExcelView.setColFontBold(mCol);
					mExcelView.setCellValue(mRow, mCol++, "Total Levies");
				}

				if (PaymentIDArray != null)
				{
					for (i = 0; i < PaymentIDArray.Length; i++)
					{
						mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
						mExcelView.setColWidth(mCol, 12);
						mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
						mExcelView.setCellValue(mRow, mCol++, SdlPaymentType.GetPaymentTypeName(PaymentIDArray[i]));		// payment type
					}

					mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
					mExcelView.setColWidth(mCol, 12);
					mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
					mExcelView.setColFontBold(mCol);
					mExcelView.setCellValue(mRow, mCol++, "Total Payments");
				}

				if (ExpenseIDArray != null)
				{
					for (i = 0; i < ExpenseIDArray.Length; i++)
					{
						mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
						mExcelView.setColWidth(mCol, 14);
						mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
						mExcelView.setCellValue(mRow, mCol++, SdlExpenseType.GetExpenseTypeName(ExpenseIDArray[i]));		// expense type
					}

					mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
					mExcelView.setColWidth(mCol, 12);
					mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
					mExcelView.setColFontBold(mCol);
					mExcelView.setCellValue(mRow, mCol++, "Total Expenses");
				}

				// Bold and size 8 are applied to the whole heading row after every heading cell
				// has been written.
				mExcelView.setRowFontBold(mRow);
				mExcelView.setRowFontSize(mRow, 8);
				mRow++;		// move down to next line

				//ok, headings are written, columns are set so now get the data
				//start by clearing the results table
				mCol = 1;

				mDataSet = new DataSet();
				mDataSet.Clear();
				mDataSet.Tables.Add("DataTable");

				// The table gets 18 fixed columns plus objSize. With the 12 variable columns from
				// the example above, that makes 30 columns, matching the headings.
				mDataRow = new object[objSize + 18];
				for (i = 0; i < mDataRow.Length; i++)
				{
					mDataSet.Tables["DataTable"].Columns.Add();
				} // set size of row to number of cols
				
				// All three loads use the same reservation filter as folioArray. Each is keyed for
				// direct lookup inside the loop instead of querying once per folio.
				Dictionary<int, DataRow> reservations = await loadReservations(pDeparture);
				Dictionary<int, (string, int)> contacts = await loadContacts(pDeparture);
				Dictionary<(int FolioID, int KeyType, int KeyID), decimal> folioAmounts = await loadFolioAmounts(pDeparture);
				// This country ID is used for nationality whenever a reservation's contact is
				// missing from contacts.
				int missingContactCountryID = new SdlContactModel(SdlCache.ActiveVenue.VenueID).CountryID;

                for (i = 0; i < folioArray.Length; i++)		// now iterate through the results of ids and convert to description then add to an object array
                {
                    // The group totals restart at zero for every folio.
                    decimal totalExpenses = 0;
				    decimal totalLevies = 0;
				    decimal totalPayments = 0;
				    decimal totalNonAccom = 0;
				    int folioID = Convert.ToInt32(folioArray[i]);
				    try
				    {
				        // The lookup yields zero or one reservation row. A folio with no row adds
				        // nothing to the table.
				        IEnumerable<DataRow> resDatas = reservations.TryGetValue(folioID, out DataRow? foundRow) ?  new List<DataRow> { foundRow } : new List<DataRow>();

					    foreach (DataRow resData in resDatas)
                        {
                            // mCol restarts at 0 because mDataRow is 0-based. Array index k ends
                            // up in sheet column k + 1.
                            mCol = 0;
                            // The indexes into resData follow the SELECT order in
                            // loadReservations: 12 DateArrival, 0 DateDepart, 1 ProductID, 2
                            // ContactID, 3 Other_AccountID, 4 RateNameID, 5 ReservationTypeID, 6
                            // ReferalID, 7 ReservationStatusID, and 8 to 11 the guest counts.
                            mDataRow[mCol] = DBUtils.SQLObjectGetDateTime(resData[12]).ToString();           // arrival
                            mCol++;

                            // get the array of data for this folio
                            mDataRow[mCol] = DBUtils.SQLObjectGetDateTime(resData[0]).ToString();           // dateDepart
                            mCol++;

                            mDataRow[mCol] = folioArray[i];             // transaction
                            mCol++;

                            mDataRow[mCol] = SdhProduct.GetProductName(DBUtils.SQLObjectGetId(resData[1]));             // product
                            mCol++;

                            mDataRow[mCol] = SdhProduct.GetProductDescription(DBUtils.SQLObjectGetId(resData[1]));      // product description
                            mCol++;

                            // A contact missing from the dictionary gives an empty guest name, and
                            // nationality falls back to missingContactCountryID.
                            bool contactFound = contacts.TryGetValue(DBUtils.SQLObjectGetId(resData[2]), out (string Name, int CountryID) contactRow);
                            mDataRow[mCol] = contactFound ? contactRow.Name : "";             // guest
                            mCol++;

                            mDataRow[mCol] = getNationality(contactFound ? contactRow.CountryID : missingContactCountryID);
                            mCol++;

                            // An Other_AccountID of -1 or below is shown as "Guest". Any other
                            // value fetches the account name with one awaited call per row.
                            if (DBUtils.SQLObjectGetId(resData[3]) <= -1)
                            {
                                mDataRow[mCol] = "Guest";           // booked by      
                                mCol++;
                            }
                            else
                            {
                                mDataRow[mCol] = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(resData[3]));           // booked by      
                                mCol++;
                            }

                            // A rate ID of 0 or below is shown as "Unspecified". Otherwise the
                            // cached rate names are scanned linearly for the matching ID.
                            if (DBUtils.SQLObjectGetId(resData[4]) <= 0)
                            {
                                mDataRow[mCol] = "Unspecified";    // rate
                                mCol++;
                            }
                            else
                            {
                                foreach (SdhRateNameModel r in SdlCache.RateNames)
                                {
                                    if (r.RateNameID == DBUtils.SQLObjectGetId(resData[4]))
                                    {
                                        mDataRow[mCol] = r.Name;           // rate name
                                        mCol++;
                                        break;
                                    }
                                }
                            }

                            // Reservation type treats -1 or below as unspecified, while rate and
                            // business source use 0 or below. A matched type shows its Code rather
                            // than a name.
                            if (DBUtils.SQLObjectGetId(resData[5]) <= -1)
                            {
                                mDataRow[mCol] = "Unspecified";    // reservation type
                                mCol++;
                            }
                            else
                            {
                                foreach (SdlReservationTypeModel r in SdlCache.ResTypes)
                                {
                                    if (r.ReservationTypeID == DBUtils.SQLObjectGetId(resData[5]))
                                    {
                                        mDataRow[mCol] = r.Code;             // res description
                                        mCol++;
                                        break;
                                    }
                                }
                            }

                            if (DBUtils.SQLObjectGetId(resData[6]) <= 0)
                            {
                                mDataRow[mCol] = "Unspecified";    // business source
                                mCol++;
                            }
                            else
                            {
                                foreach (SdlReferalModel r in SdlCache.Referals)
                                {
                                    if (r.ReferalID == DBUtils.SQLObjectGetId(resData[6]))
                                    {
                                        mDataRow[mCol] = r.Name;             // business source
                                        mCol++;
                                        break;
                                    }
                                }
                            }

                            // The status description comes from the lookup for
                            // ReservationStatusID.
                            SdlReservationStatusModel resStatus = SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(resData[7]));
                            mDataRow[mCol] = resStatus.Description;             // status description
                            mCol++;

                            mDataRow[mCol] = Convert.ToInt16(resData[8]);             // adults
                            mCol++;

                            mDataRow[mCol] = Convert.ToInt16(resData[9]);             // child 1
                            mCol++;

                            mDataRow[mCol] = Convert.ToInt16(resData[10]);            // child 2
                            mCol++;

                            mDataRow[mCol] = Convert.ToInt16(resData[11]);            // child 3
                            mCol++;

                            // nights
                            mDataRow[mCol] = ((DBUtils.SQLObjectGetDateTime(resData[0]).Date - DBUtils.SQLObjectGetDateTime(resData[12]).Date)).Days;
                            // Nights is the whole-day difference of the two date parts. For
                            // example, arrival on the 3rd at 14:00 and departure on the 7th at
                            // 10:00 give 4.
                            mCol++;

                            // The accommodation sum is stored under key (folio, 0, 0), and 0 is
                            // used when none exists. It is kept in totalAmount so it can be added
                            // into Total Charges.
                            mDataRow[mCol] = totalAmount = getFolioAmount(folioAmounts, folioID , cKeyAccommodation, 0);                      // accouommodation
                            mCol++;

                            // other product categories here
                            if (NonAccomProductIDArray != null)     // so add in the balance
                            {
                                // Each product amount goes in its heading's position and is added
                                // to totalNonAccom.
                                foreach (int productID in NonAccomProductIDArray)
                                {                           
                                    mDataRow[mCol] = getFolioAmount(folioAmounts, folioID, cKeyProduct, productID);
                                    totalNonAccom += Convert.ToDecimal(mDataRow[mCol]);
                                    mCol++;
                                }

                                // add accommodation and other charges as total charges
                                mDataRow[mCol] = totalAmount + totalNonAccom;             // add row total
                                mCol++;
                            }

                            if (LevyIDArray != null)             // is there any levies
                            {
                                foreach (int LevyID in LevyIDArray)
                                {                           
                                    mDataRow[mCol] = getFolioAmount(folioAmounts, folioID, cKeyLevy, LevyID);
                                    totalLevies += Convert.ToDecimal(mDataRow[mCol]);
                                    mCol++;
                                }

                                // add total of levies to total
                                mDataRow[mCol] = totalLevies;             // add row total
                                mCol++;
                            }

                            if (PaymentIDArray != null)     // so add in the balance
                            {
                                foreach (int paymentID in PaymentIDArray)
                                {                           
                                    mDataRow[mCol] = getFolioAmount(folioAmounts, folioID, cKeyPaymentType, paymentID);
                                    totalPayments += Convert.ToDecimal(mDataRow[mCol]);
                                    mCol++;
                                }

                                // add total of payments to total
                                mDataRow[mCol] = totalPayments;             // add row total
                                mCol++;
                            }

                            if (ExpenseIDArray != null)     // so add in the balance
                            {
                                foreach (int expenseID in ExpenseIDArray)
                                {
                                    mDataRow[mCol] = getFolioAmount(folioAmounts, folioID, cKeyExpenseType, expenseID);
                                    totalExpenses += Convert.ToDecimal(mDataRow[mCol]);
                                    mCol++;
                                }

                                // add total of expenses to total
                                mDataRow[mCol] = totalExpenses;             // add row total
                                mCol++;
                            }

                            mDataSet.Tables["DataTable"].NewRow();
                            // Rows.Add with an object array builds a new DataRow from the array's
                            // current values. Overwriting mDataRow for the next folio therefore
                            // leaves this row unchanged.
                            mDataSet.Tables["DataTable"].Rows.Add(mDataRow);
                        }

                    }
                    catch (Exception e)
                    {
                	    // The exception is rethrown with the same message, and the original is
                	    // kept as the inner exception.
                	    throw new Exception(e.Message, e);
                    }
                }

                // finihed now output as a single line - and format appropriately
                levyTotals = new decimal[mDataSet.Tables["DataTable"].Columns.Count];

				// firstly output all the data
				for (i = 0; i < mDataSet.Tables["DataTable"].Rows.Count; i++)
				{
					// DataTable column j - 1 is written to sheet column j.
					for (int j = 1; j <= mDataSet.Tables["DataTable"].Columns.Count; j++)
					{
						mExcelView.setCellValue(mRow, j, mDataSet.Tables["DataTable"].Rows[i].ItemArray[j - 1]);
						// Only columns 13 onward are summed: the guest counts, Nights and every
						// money column. Columns 1 to 12 hold dates and text.
						if ((j > 12) && (mDataSet.Tables["DataTable"].Rows[i].ItemArray[j - 1] != null))
						{
							levyTotals[j-1] += Convert.ToDecimal(mDataSet.Tables["DataTable"].Rows[i].ItemArray[j - 1]);
						}
					}
                    mExcelView.setRowFontSize(mRow, 8);
                    mRow++;
				}

                // The totals row goes directly under the last data row, and columns 1 to 12 stay
                // empty. For example, two folios with 2 and 3 adults give 5 under Adults.
                for (int j = 1; j <= mDataSet.Tables["DataTable"].Columns.Count; j++)
				{
					if (j > 12)
					{
						mExcelView.setCellValue(mRow, j, levyTotals[j-1]);
						// The currency format is applied again from column 18 (Acc) onward.
						// Columns 13 to 17 keep their "0" number format.
						if (j > 17)
						{
							mExcelView.setColFormat(j, mExcelView.getCurrencyFormat());
						}
					}
				}
                mExcelView.setRowFontSize(mRow, 8);
                mExcelView.setRowFontBold(mRow);
			}
		}

        /// <summary>
        /// Runs the shared reservation filter and returns the IDs as strings in departure-date
        /// order. It returns null when the query gives no table or no rows.
        /// </summary>
        private async Task<string[]?> getFoliosFromResTurnOver(bool departureDatesOnly)
        {
            string query = "SELECT ReservationID From SdReservations " + getReservationWhere(departureDatesOnly) + " ORDER BY DateDepart";
			DataTable? table = null;
			try
			{
				// getReservationParms supplies the @DateArrival and @DateDepart values that the
				// where clause refers to.
				table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, getReservationParms()));
			}
			catch (Exception e)
			{
				throw new Exception(e.Message, e);
			}

			if (table == null || table.Rows.Count == 0)
				return null;

			string[] folios = new string[table.Rows.Count];
			for (int i = 0; i < table.Rows.Count; i++)
			{
#pragma warning disable CS8604 // Possible null reference argument.
				folios[i] = Convert.ToString(DBUtils.SQLObjectGetId(table.Rows[i][0]));
#pragma warning restore CS8604 // Possible null reference argument.
			}
			return folios;
        }

        /// <summary>
        /// The separator is " ,", and a trailing space is added. Both are harmless inside an IN
        /// list.
        /// </summary>
        private static string getFolioList(string[] pFolios)
        {
            return string.Join(" ,", pFolios) + " ";
        }

        /// <summary>
        /// Returns the distinct positive values of pFieldName from the active venue's non-cancelled
        /// transactions on the given folios, or null when there are none. pFieldName and
        /// pFolioString are concatenated into the SQL text.
        /// </summary>
        private async Task<int[]?> selectDistinctIDs(string pFieldName, string pFolioString)
        {
            int j = 0;
            int[]? idArray = null;
            string selQry = "";


            // Transactions that were not transferred match on ReservationID. Transferred
            // transactions match on TransferedFrom_ReservationID, so they count toward the folio
            // they came from.
            selQry = "SELECT DISTINCT " + pFieldName +
              " FROM SdTransactions WITH (NOLOCK) " +
              "WHERE (ReservationID IN (" + pFolioString + ") AND TransferedFrom_ReservationID IS NULL OR TransferedFrom_ReservationID IN (" + pFolioString + ") AND TransferedFrom_ReservationID IS NOT NULL) AND Cancel_TransactionID IS NULL AND VenueID=" + SdlCache.ActiveVenue.VenueID +
              " AND " + pFieldName + " > 0 AND " + pFieldName + " IS NOT NULL";

			DataTable? table = null;
			try
			{
				table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(selQry, ""));
			}
			catch (Exception e)
			{
				throw new Exception(e.Message, e);
			}

			int count = table?.Rows.Count ?? 0;
			if (count > 0)
            {
                try
                {
                    idArray = new int[count];
                    foreach (DataRow row in table!.Rows)
                    {
						// For ProductID, accommodation products are skipped. j then falls short of
						// count, and the unused slots keep their default 0.
						if (pFieldName == "ProductID")
                        {
                            if (!SdhProduct.IsAccommodation(DBUtils.SQLObjectGetId(row[0])))
                            {
                                idArray[j] = DBUtils.SQLObjectGetId(row[0]);
                                j++;
                            }
                        }
                        else
                        {
                            idArray[j] = DBUtils.SQLObjectGetId(row[0]);
                            j++;
                        }
					}

					// The non-accommodation count is recorded only for the ProductID call, and
					// doTurnOver uses it to compact the array.
					if (pFieldName == "ProductID")
						mNonAccomProductArraySize = j;
				}
                catch (Exception e)
                {
                    throw new Exception(e.Message, e);
                }
            }

			return idArray;
        }

		/// <summary>
		/// Returns the table hint and WHERE clause together, so callers append it directly after
		/// the table name. Both bounds are inclusive, and only active reservations of the active
		/// venue pass.
		/// </summary>
		private string getReservationWhere(bool pDeparture)
		{
			return " WITH (NOLOCK) WHERE "
				+ (!pDeparture
					? " (DateArrival >= @DateArrival AND DateArrival <= @DateDepart) "
					: " (DateDepart >= @DateArrival AND DateDepart <= @DateDepart) ")
				+ " AND IsActive=" + DatabaseHandler.SQLBoolean(true)
				+ " AND VenueID=" + SdlCache.ActiveVenue.VenueID;
		}

		/// <summary>
		/// Both parameters carry only a date at midnight. For example, a range ending 10:30 on the
		/// 9th sends the 9th at 00:00 as the upper bound.
		/// </summary>
		private List<DBParam> getReservationParms()
		{
			return new List<DBParam>
			{
				new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = mStartDate.Date },
				new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = mEndDate.Date }
			};
		}

		/// <summary>
		/// Keyed by ReservationID (column 13); a repeated ID replaces the earlier row. Any failure
		/// is logged and then rethrown with the same message.
		/// </summary>
		private async Task<Dictionary<int, DataRow>> loadReservations(bool pDeparture)
        {
            Dictionary<int, DataRow> reservations = new Dictionary<int, DataRow>();

			try
			{
				// This SELECT's column order defines the resData indexes used in doTurnOver.
				// Reordering it shifts every index there.
				DataTable resTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT DateDepart, ProductID, ContactID, Other_AccountID, RateNameID, ReservationTypeID, ReferalID, ReservationStatusID, Adults, Child1, Child2, Child3, DateArrival, ReservationID FROM SdReservations" + getReservationWhere(pDeparture), getReservationParms()));
				foreach(DataRow r in resTable.Rows)
				{
					reservations[DBUtils.SQLObjectGetId(r[13])] = r;
				}
			}
			catch (Exception e)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.System, "Summarised by Reservation Date: could not load the reservations", e);
				throw new Exception("Summarised by Reservation Date: could not load the reservations", e);
			}

			return reservations;
		}

		/// <summary>
		/// Loads the contacts of the reservations that pass the filter, with a name of "First Last"
		/// where a null part becomes an empty string. Only the first row for each ContactID is
		/// kept.
		/// </summary>
		private async Task<Dictionary<int, (string Name, int CountryID)>> loadContacts(bool pDeparture)
		{
			Dictionary<int, (string Name, int CountryID)> contacts = new Dictionary<int, (string Name, int CountryID)>();

			try
			{
				DataTable contTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT ContactID, ISNULL(Firstname,'') + ' ' + ISNULL(LastName,''), CountryID FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID IN (SELECT ContactID FROM SdReservations" + getReservationWhere(pDeparture) + ")", getReservationParms()));
				foreach (DataRow r in contTable.Rows)
				{
					int contactID = DBUtils.SQLObjectGetId(r[0]);
					if (!contacts.ContainsKey(contactID))
					{
						contacts.Add(contactID, (DBUtils.SQLObjectGetString(r[1]), DBUtils.SQLObjectGetId(r[2])));
					}
				}
			}
			catch (Exception e)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.System, "Summarised by Reservation Date: could not load the contacts", e);
				throw new Exception("Summarised by Reservation Date: could not load the contacts", e);
			}

			return contacts;
		}

		/// <summary>
		/// Produces one summed amount per (folio, key type, key ID). Transferred transactions are
		/// grouped under the reservation they came from.
		/// </summary>
		private async Task<Dictionary<(int FolioID, int KeyType, int KeyID), decimal>> loadFolioAmounts(bool pDeparture)
        {
			Dictionary<(int FolioID, int KeyType, int KeyID), decimal> amounts = new Dictionary<(int FolioID, int KeyType, int KeyID), decimal>();

			try
			{
				string reservationWhere = "SELECT ReservationID FROM SdReservations" + getReservationWhere(pDeparture);
				// Subquery A lists products whose type has ProductTypeType 0. CROSS APPLY turns
				// each transaction into five (KeyType, KeyID) pairs. The accommodation pair gets
				// KeyID 0 only when the product is in A, and pairs with a null KeyID are dropped.
				// For example, two accommodation transactions of 200 and 300 give (folio,0,0) =
				// 500 and (folio,1,productID) = 500.
				DataTable resTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT ISNULL(T.TransferedFrom_ReservationID, T.ReservationID), K.KeyType, K.KeyID, SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) LEFT JOIN (SELECT DISTINCT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID WHERE SdlProductTypes.ProductTypeType = 0) A ON A.ProductID = T.ProductID CROSS APPLY (VALUES (" + cKeyAccommodation + ", CASE WHEN A.ProductID IS NOT NULL THEN 0 END), (" + cKeyProduct + ", T.ProductID), (" + cKeyLevy + ", T.LevyID), (" + cKeyPaymentType + ", T.PaymentTypeID), (" + cKeyExpenseType + ", T.ExpenseTypeID)) K(KeyType, KeyID) WHERE K.KeyID IS NOT NULL AND (T.ReservationID IN (" + reservationWhere + ") AND T.TransferedFrom_ReservationID IS NULL OR T.TransferedFrom_ReservationID IN (" + reservationWhere + ") AND T.TransferedFrom_ReservationID IS NOT NULL) AND T.Cancel_TransactionID IS NULL AND T.VenueID=" + SdlCache.ActiveVenue.VenueID + " GROUP BY ISNULL(T.TransferedFrom_ReservationID, T.ReservationID), K.KeyType, K.KeyID", getReservationParms()));
				foreach (DataRow r in resTable.Rows)
				{
					// GROUP BY makes each key unique, so this assignment never overwrites an
					// earlier amount.
					amounts[(DBUtils.SQLObjectGetId(r[0]), DBUtils.SQLObjectGetId(r[1]), DBUtils.SQLObjectGetId(r[2]))] = (decimal)r[3];
				}
			}
			catch (Exception e)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.System, "Summarised by Reservation Date: could not load the folio amounts", e);
				throw new Exception("Summarised by Reservation Date: could not load the folio amounts", e);
			}

			return amounts;
		}

		/// <summary>
		/// Looks up the cached country name first and falls back to a database lookup when the
		/// cache returns null or empty.
		/// </summary>
		private static string getNationality(int pCountryID)
		{
			string nationality = SdlCountry.getName(pCountryID);	// from cache
			if (!string.IsNullOrEmpty(nationality))
				return nationality;

			return SdlCountry.CountryGet(pCountryID.ToString()).Name;	// from database
		}

		/// <summary>
		/// A missing (folio, key type, key ID) combination returns 0, so a folio with no
		/// transactions for an ID shows 0 in that column.
		/// </summary>
		private static decimal getFolioAmount(Dictionary<(int FolioID, int KeyType, int KeyID), decimal> pAmounts, int pFolioID, int pKeyType, int pKeyID)
		{
			if (!pAmounts.TryGetValue((pFolioID, pKeyType, pKeyID), out decimal total))
				return 0;

			return total;
		}
	}
}
