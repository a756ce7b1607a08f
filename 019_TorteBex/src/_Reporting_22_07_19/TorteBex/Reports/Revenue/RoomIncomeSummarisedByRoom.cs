/*
 * Builds a one-sheet spreadsheet report of accommodation and conference income per product (room)
 * for a date range, then turns it into a ReportModel. The entry point writes a header row and
 * picks active accommodation or conference products from the cached product list whose type the
 * caller selected. It then runs two queries: one for non-cancelled reservations overlapping the
 * period with their guest counts, one for summed transaction amounts per product and reservation.
 * Each product gets a row with its reservation count, pax and the income of those reservations,
 * followed by a totals row. mRow and mCol form a shared write cursor, so the header must be
 * printed first, then the product rows, then the totals; two static helpers separately sum
 * accommodation transaction amounts for a period under an extra caller-supplied filter.
 */
using System;
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Models;

using System.Threading.Tasks;
using BelraBex;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Data;

namespace TorteBex.Revenue
{
    public class RoomIncomeSummarisedByRoom
    {
        /// <summary>
        /// Sheet being built; the entry method creates a new one per run and every print step
        /// writes to it through the mRow/mCol cursor.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor: mCol is the current column and mRow the next row to write; each print step
        /// advances them, so the order of calls decides the sheet layout.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Running totals, added to as each product row is printed and written into the totals row
        /// at the end.
        /// </summary>
        private decimal mTotalAccomIncomeAmount;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Set by getDates: a comma-separated list of the period's days in quotes, and the days
        /// themselves.
        /// </summary>
        private String mDateArrayString;
        private DateTime[] mDateArray;
        private int mNoOfRes;
        private int mTotalPax;
        /// <summary>
        /// Number of days in the period, both ends included; stays -1 until getDates runs.
        /// </summary>
        private int mPeriod = -1;


        /// <summary>
        /// One row of the reservation query: the reservation ID and the sum of adults and the three
        /// child counts.
        /// </summary>
        private struct ReservationPaxStruct
        {
            public int ReservationID;
            public int Pax;
        }

        /// <summary>
        /// Sets up the sheet and cursor, fills it through AccomIncomePerProduct, then hands the
        /// finished sheet, title, sub-header and description lines to the converter.
        /// </summary>
        public async Task<ReportModel> RoomIncomeSummarisedByRoomReport(DateTime pStartDate, DateTime pEndDate, List<ProductTypeStruct> pProductTypes)
        {

            
            // The period is kept in fields because AccomIncomePerProduct and getDates read it from
            // there rather than as parameters.
            this.mStartDate = pStartDate;
            this.mEndDate = pEndDate;

            List<string> description = new List<string>();
            List<string> subHeaders = new List<string>();
            string header = "Room Income - Summarised";

            subHeaders.Add(String.Format("Generated for {0:dd/MM/yyyy} to {1:dd/MM/yyyy}", pStartDate, pEndDate));
            description.Add("This report generates a summary of all accommodation income only, grouped together per room  between and inclusive of the user specified time period.");
            description.Add("User is given the option of only displaying the needed product types.");
            description.Add("The report shows the total reservations in each room between the user specified dates as well as the total pax per room and income per room.");

            mExcelView = new ClosedXML("Room Income - Summarised");
            // Cursor starts at row 1, column 1, where the header row goes.
            mCol = 1;
            mRow = 1;

            // Must complete before conversion, since it writes every row of the sheet.
            await AccomIncomePerProduct(pProductTypes);


            return TorteBex.ReportConverter.Converter.ConvertFromExcel(this.mExcelView, header, subHeaders, description, pStartDate, pStartDate, true);

        }

        

        /// <summary>
        /// Writes the header, one row per qualifying product and the totals row. A product
        /// qualifies when it is active, is accommodation or conference, and has a type in
        /// pProductTypes; every qualifying product gets a row, showing zeros if no reservation
        /// matches it.
        /// </summary>
        private async Task AccomIncomePerProduct(List<ProductTypeStruct> pProductTypes)
        {
            // Zeroed before any product row adds to it.
            mTotalAccomIncomeAmount = 0;

            printAccomIncomeSumHeader();

            List<SdhProductModel> eligibleProducts = new List<SdhProductModel>();

            foreach(SdhProductModel Prod in BelraBex.SdlCache.Products)
            {
                if (Prod.IsActive)
                {
                    if(BelraBex.SdhProduct.IsAccommodation(Prod.ProductID)||BelraBex.SdhProduct.IsConference(Prod.ProductID))
                    {
                        // Find gives the first entry with the product's type; the product passes
                        // only if that entry's TypeID is above zero.
                        if (pProductTypes.Find(PT => PT.TypeID == Prod.ProductTypeID).TypeID > 0)
                        {
                            eligibleProducts.Add(Prod);                            
                        }
                    }
                }
            }

            // Leaves mDateArray untouched when the end date is more than a day before the start;
            // while it is null no data is loaded and no product rows are printed, only the totals
            // row.
            getDates(mStartDate, mEndDate);

            // Product ID → that product's reservations with pax; left empty when the queries are
            // skipped so the print loop still runs.
            Dictionary<int, List<ReservationPaxStruct>> reservationsByProduct = new Dictionary<int, List<ReservationPaxStruct>>();

            // Product ID → reservation ID → summed transaction amount.
            Dictionary<int, Dictionary<int, decimal>> accomIncome = new Dictionary<int, Dictionary<int, decimal>>();

            if (mDateArray != null && eligibleProducts.Count>0)
            {
                List<int> productIDs = new List<int>();

                foreach(SdhProductModel Prod in eligibleProducts)
                {
                    productIDs.Add(Prod.ProductID);
                }

                // IDs are joined like "12,15,31" and placed directly inside the IN lists of both
                // queries; the Count check above keeps the list from being empty.
                string productIDList = String.Join(",", productIDs);

                reservationsByProduct = await loadReservationsByProduct(productIDList, this.mStartDate,this.mEndDate,true);
                accomIncome = await loadAccomAmountsByReservation(productIDList, this.mStartDate, this.mEndDate);

            }

            // Rows follow the order of the cached product list after filtering.
            foreach (SdhProductModel p in eligibleProducts)
            {
                printAccomIncomePerProduct(p, reservationsByProduct, accomIncome);
            }
           

            // Totals row goes on the row after the last product, with reservations, pax and income
            // under their columns 3, 4 and 5; column 2 stays blank.
            mExcelView.setRowFontBold(mRow);
            mCol = 1;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            mCol = 3;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, mNoOfRes);
            mCol++;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, mTotalPax);
            mCol++;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, this.mTotalAccomIncomeAmount);
            mCol++;
        }


        /// <summary>
        /// Returns the non-cancelled reservations with the given IsActive flag for the listed
        /// products at the active venue whose stay overlaps the period, grouped by product ID, each
        /// with its guest count.
        /// </summary>
        private async Task<Dictionary<int, List<ReservationPaxStruct>>> loadReservationsByProduct(String pProductIDList, DateTime pStartDate, DateTime pEndDate,bool pIsActive)
        {

            Dictionary<int, List<ReservationPaxStruct>> result = new Dictionary<int, List<ReservationPaxStruct>>();


            // A stay overlaps when it departs after the start day and arrives no later than the
            // end day, or arrives and departs on the start day. For 10/01 to 12/01, a stay
            // arriving 08/01 and departing 10/01 is left out, one arriving 12/01 and departing
            // 14/01 is kept. Rows come in arrival then departure order, so each product's list
            // keeps that order.
            String strSql = "SELECT SdReservations.ReservationID,SdReservations.ProductID,( SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 +SdReservations.Child3) " +
                            "FROM SdReservations  WITH (NOLOCK) " +
                            "WHERE  SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.ReservationStatusID <> " + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString() + " AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID.ToString() +
                            " AND SdReservations.ProductID IN (" + pProductIDList + ") AND ((DateDepart > @DateArrival AND DateArrival <= @DateDepart ) OR (DateDepart  = @DateArrival AND DateArrival = @DateArrival )) " +
                            "ORDER BY SdReservations.DateArrival, SdReservations.DateDepart ";

            DBParam DbParam;

            List<DBParam> ParamsList = new List<DBParam>();

            // Only the date parts are bound, so any time of day on the inputs is dropped.
            DbParam = new DBParam();
            DbParam.Name = "@DateArrival";
            DbParam.DBType = System.Data.DbType.DateTime;
            DbParam.Value = pStartDate.Date;
            ParamsList.Add(DbParam);



            DbParam = new DBParam();
            DbParam.Name = "@DateDepart";
            DbParam.DBType = System.Data.DbType.DateTime;
            DbParam.Value = pEndDate.Date;
            ParamsList.Add(DbParam);

            DataSet DataSet = await HelperClass.GetDataSet2(strSql, ParamsList);
            DataTable DataTable = HelperClass.GetDataSetTable(DataSet);

            foreach (DataRow dr in DataTable.Rows)
            {
                ReservationPaxStruct reservationPax = new ReservationPaxStruct();
                reservationPax.ReservationID = DBUtils.SQLObjectGetId(dr[0]);
                // Convert.ToInt16 throws an OverflowException for a pax sum above 32767, which
                // aborts the report.
                reservationPax.Pax= Convert.ToInt16(dr[2]);
                

                int productId = Convert.ToInt32(dr[1]);

                List <ReservationPaxStruct> reservations;

                // The first reservation for a product creates its list; later ones append to it.
                if(!result.TryGetValue(productId, out reservations))
                {
                    reservations = new List<ReservationPaxStruct>();
                    result[productId] = reservations;
                }

                reservations.Add(reservationPax);


            }

            return result;
        }

        //BASE QUERY TO GET TRANSACTIONS
        private async Task<Dictionary<int, Dictionary<int, decimal>>> loadAccomAmountsByReservation(String pProductIDList, DateTime pStartDate, DateTime pEndDate)
        {
            // Maps product ID → reservation ID → summed amount.
            Dictionary<int,Dictionary<int,decimal>> result = new Dictionary<int,Dictionary<int,decimal>>();


            // Sums transactions not marked cancelled per product and the reservation they were
            // transferred from, limited to products whose type is not non-accommodation, the
            // active venue, non-cancelled reservations, the listed products and effective dates
            // from the start date through the end date. Product IDs of 1 or below are excluded.
            String strSql = "SELECT SdTransactions.ProductID, SdTransactions.TransferedFrom_ReservationID, SUM(Amount) FROM SdTransactions  WITH (NOLOCK) " + 
                "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID " + 
                " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
                " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
                " WHERE SdlProductTypes.ProductTypeType <> " + ((int)Infrastructure.Common.Enums.ProductTypeTypes.NonAccommodation).ToString() + 
                " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 " +
                "AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                " AND SdReservations.ReservationStatusID <> " + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString() +
                " AND SdTransactions.ProductID IN (" + pProductIDList + ") AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate " +
                "GROUP BY SdTransactions.ProductID, SdTransactions.TransferedFrom_ReservationID"; 

             

            DBParam DbParam;

            List<DBParam> ParamsList = new List<DBParam>();

            DbParam = new DBParam();
            DbParam.Name = "@StartDate";
            DbParam.DBType = System.Data.DbType.DateTime;
            DbParam.Value = pStartDate.Date;
            ParamsList.Add(DbParam);



            DbParam = new DBParam();
            DbParam.Name = "@EndDate";
            DbParam.DBType = System.Data.DbType.DateTime;
            DbParam.Value = pEndDate.Date;
            ParamsList.Add(DbParam);

            DataSet DataSet = await HelperClass.GetDataSet2(strSql, ParamsList);
            DataTable DataTable = HelperClass.GetDataSetTable(DataSet);

            foreach (DataRow dr in DataTable.Rows)
            {
                int productId = Convert.ToInt32(dr[0]);


                Dictionary<int, decimal> reservationAmounts;
                

                if(!result.TryGetValue(productId, out reservationAmounts))
                {
                    reservationAmounts = new Dictionary<int, decimal>();
                    result[productId] = reservationAmounts;
                }
                // Because the query groups by product and reservation, each pair arrives once and
                // this assignment never replaces an earlier amount.
                reservationAmounts[Convert.ToInt32(dr[1])] = DBUtils.SQLObjectGetDecimal(dr[2]);

            }
            return result;
    
    }

        /// <summary>
        /// Writes one product row from the loaded maps, adds its figures to the running totals and
        /// returns its income. Income counts only reservations present in the reservation map: a
        /// reservation with 500 in transactions during the period but a stay ending before the
        /// start adds nothing.
        /// </summary>
        private decimal printAccomIncomePerProduct(SdhProductModel pProduct, Dictionary<int, List<ReservationPaxStruct>> pReservationsByProduct, Dictionary<int, Dictionary<int, decimal>> pAmountsByProduct)
        {
            decimal AccomIncomeAmount = 0;
            int noRes = 0;
            int pax = 0;

            // While mDateArray is null, no row is written and nothing is added to the totals.
            if (this.mDateArray != null)
            {
                mCol = 1;

                try
                {
                    List<ReservationPaxStruct> reservations;
                    Dictionary<int, decimal> amounts;

                    // amounts stays null when the product has no transactions in the period, which
                    // the loop checks before each lookup.
                    pAmountsByProduct.TryGetValue(pProduct.ProductID, out amounts);
                    



                    if (pReservationsByProduct.TryGetValue(pProduct.ProductID, out reservations))
                    {
                        foreach (ReservationPaxStruct x in reservations)
                        {
                            decimal amount = 0;
                            if (amounts != null)
                            {
                                // A reservation without transactions keeps amount 0 but still
                                // counts toward reservations and pax.
                                amounts.TryGetValue(x.ReservationID, out amount);
                            }
                            noRes++;
                            pax += x.Pax;
                            AccomIncomeAmount += amount;
                        }
                    }
                    

                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, pProduct.Name);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, pProduct.Description);
                    mCol++;
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol, noRes);
                    mCol++;
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol, pax);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, AccomIncomeAmount);

                    // The next product goes on the following row, so the totals row lands just
                    // after the last product.
                    mRow++;

                    this.mNoOfRes += noRes;
                    this.mTotalAccomIncomeAmount = this.mTotalAccomIncomeAmount + AccomIncomeAmount;
                    this.mTotalPax = this.mTotalPax + pax;
                }

                catch (Exception ex)
                {
                    // Rethrows with the same message, keeping the original exception as the inner
                    // one.
                    throw new Exception(ex.Message, ex);
                }
            }

            return AccomIncomeAmount;
        }

        /// <summary>
        /// Works out the period length in days, both ends included, and fills mDateArray and
        /// mDateArrayString from it.
        /// </summary>
        private void getDates(DateTime pStartDate, DateTime pEndDate)
        {
            mDateArrayString = "";
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            // Subtracting a day from the start makes the count inclusive: 10/01 to 12/01 gives
            // 12/01 − 09/01 = 3 days, and equal dates give 1.
            mPeriod = (mEndDate.Date - mStartDate.AddDays(-1).Date).Days;

            if (mPeriod >= 0)
            {
                // Reached only when the end date is the day before the start; the array then holds
                // just the start date.
                if (mPeriod == 0)
                {
                    mDateArray = new DateTime[1];
                    mDateArray[0] = mStartDate.Date;
                    mDateArrayString = mStartDate.ToString("dd/MM/yyyy");
                }
                else
                {
                    // One entry per day from the start, e.g. 10/01, 11/01, 12/01 for 3 days; each
                    // is added to the string quoted, in the current culture's short date format,
                    // followed by a comma.
                    mDateArray = new DateTime[mPeriod];
                    for (int i = 0; i < mPeriod; i++)
                    {
                        mDateArray[i] = mStartDate.AddDays(i).Date;
                        mDateArrayString = mDateArrayString + "'" + mDateArray[i].ToShortDateString() + "',";
                    }
                }
            }

            // After the loop the last character is the trailing comma, which this removes.
            if (mDateArrayString.Length > 1)
            {
                mDateArrayString = mDateArrayString.Remove(mDateArrayString.Length - 1, 1);
            }
        }

        /// <summary>
        /// Binds the period's date parts to the query from getAccomAmountSumSQLStr and adds up the
        /// first column over all returned rows; any error is rethrown with the same message,
        /// wrapping the original.
        /// </summary>
        public static async Task<decimal> getAccomAmountSum(DateTime pStartDate, DateTime pEndDate, String pWhereStr, bool pEffectiveDate)
        {
            decimal amount = 0;
            string strSql = getAccomAmountSumSQLStr(pStartDate, pEndDate, pWhereStr, pEffectiveDate);

            try
            {
                DBParam DbParam;

                List<DBParam> ParamsList = new List<DBParam>();

                DbParam = new DBParam();
                DbParam.Name = "@StartDate";
                DbParam.DBType = System.Data.DbType.DateTime;
                DbParam.Value = pStartDate.Date;
                ParamsList.Add(DbParam);



                DbParam = new DBParam();
                DbParam.Name = "@EndDate";
                DbParam.DBType = System.Data.DbType.DateTime;
                DbParam.Value = pEndDate.Date;
                ParamsList.Add(DbParam);

                DataSet DataSet = await HelperClass.GetDataSet2(strSql, ParamsList);
                DataTable DataTable = HelperClass.GetDataSetTable(DataSet);

                foreach (DataRow dr in DataTable.Rows)
                {
                    amount += DBUtils.SQLObjectGetDecimal(dr[0]);
                }
            }

            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }

            return amount;
        }

        public static string getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            return "SELECT SUM(Amount) FROM SdTransactions  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID  INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID WHERE SdlProductTypes.ProductTypeType <> " + ((int)Infrastructure.Common.Enums.ProductTypeTypes.NonAccommodation).ToString() + " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ReservationStatusID <> " + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString() + " " + pWhereStr + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate" ;
        }

        /// <summary>
        /// Writes the header row at the current row and, for each of the five columns, sets width,
        /// 8-point font, number format and alignment for the whole column; ends with mRow on the
        /// row where the first product goes.
        /// </summary>
        private void printAccomIncomeSumHeader()
        {

            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFontSize(mCol, 8);
            // "@" formats the column as text, so names and descriptions are not read as numbers.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product Name");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product Description");
            mCol++;

            mExcelView.setColWidth(mCol, 9);
            mExcelView.setColFontSize(mCol, 8);
            // "0" shows the reservation count as a whole number.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Resers.");
            mCol++;

            mExcelView.setColWidth(mCol, 5);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Pax");
            mCol++;

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontSize(mCol, 8);
            // Income column uses the view's currency format, which the product and totals amounts
            // inherit.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Income");
            mCol++;
            mRow++;
        }
    }
}
