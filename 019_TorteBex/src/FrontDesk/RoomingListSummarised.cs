/*
 * Builds a one-day rooming list as an Excel sheet and converts it into a report model. The public
 * entry point sets the date, creates the sheet and resets the row and column cursors. HouseKeeping
 * then loads the meal categories, writes the header row and fills one data row per reservation.
 * The header writer and the row writer share mCol and mRow and must run in that order, because the
 * header leaves the cursor on row 2, column 1. One list drives the meal category columns, so
 * header and data cells stay aligned, and a separate query maps each category to the reservation
 * ids that have food charged in it.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.SHD.Structs;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using DatabaseHandlers;
using Wrapper;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// All sheet and cursor state lives in fields, so each call to RoomingListSummarisedReport
    /// overwrites what an earlier call left behind.
    /// </summary>
    public class RoomingListSummarised
    {
        // ============================ PRIVATE DATA

        private ClosedXML mExcelView;
        /// <summary>
        /// Column and row cursors: every cell goes to (mRow, mCol), and each writer reads and
        /// advances them.
        /// </summary>
        private int mCol, mRow;
        /// <summary>
        /// Both are set to the requested day; the queries take their date from the parameter passed
        /// down from mStartDate.
        /// </summary>
        private DateTime mStartDate, mEndDate;

        // ============================ ROOMING LIST SUMMARISED REPORT

        public async Task<ReportModel> RoomingListSummarisedReport(DateTime pStartDate, List<TypeStruct> pProductTypes)
        {
            // Start and end are the same day, and the converter also receives pStartDate twice, so
            // the report covers a single date.
            mStartDate = pStartDate;
            mEndDate = pStartDate;

            List<string> description = new List<string>();
            string header = "Rooming List Summarised";
            description.Add("This report lists all the arrivals, departures, stay overs where the bookings date falls on the specified starting date. Meal Plans per reservation are displayed on this report.");

            mExcelView = new ClosedXML(header);
            mCol = 1;
            mRow = 1;
            // Awaited before converting, because the converter reads the finished sheet.
            await HouseKeeping(true, pProductTypes);

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }

        // ============================ HOUSE KEEPING

        private async Task HouseKeeping(bool showRemarks, List<TypeStruct> pProductTypes)
        {
            string whereStr = "";
            string orderByStr = ""; 
            
            int totalAdults = 0;
            int totalChildren = 0;
            string activity = "";

            List<TypeStruct> mealCategories = new List<TypeStruct>();
            // Categories are read in MealCategoryID order, and that order fixes both the header
            // columns and the per-row meal cells; a missing or empty table yields no meal columns.
            DataTable dtMealCategories = HelperClass.GetDataSetTable(await HelperClass.GetDataSet("SELECT MealCategoryID,Description FROM GarletorMealCategory WITH (NOLOCK) ORDER BY MealCategoryID", ""));
            if (dtMealCategories != null && dtMealCategories.Rows.Count > 0) {
                foreach (DataRow dr in dtMealCategories.Rows) {
                    mealCategories.Add(new TypeStruct() {
                                            TypeID   = DBUtils.SQLObjectGetId(dr[0]),
                                            TypeName = DBUtils.SQLObjectGetString(dr[1])
                    });
                }
            }
             
            // The header must come first: it writes row 1 and leaves mRow at 2 and mCol at 1 for
            // the data rows.
            printHouseCustomSummarisedHeader(mealCategories);
            // The two totals are passed by reference and reset to zero inside the call; whereStr
            // and orderByStr are still empty at this point.
            HouseListSumarised(mStartDate, true, whereStr, orderByStr, showRemarks, ref totalAdults, ref totalChildren, activity, mealCategories, pProductTypes);
            whereStr += getSelectedParametersString("SdReservations", pProductTypes);
             

        }

        // ============================ FORMAT HOUSE EXCEL HEADER

        private void printHouseCustomSummarisedHeader(List<TypeStruct> pMealCategories) {
            // -----------Titles-----------------//
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            // Column order here must match the order in which HouseListSumarised writes each data
            // row's cells.
            mExcelView.setColWidth(mCol, 10);   
            mExcelView.setColFontSize(mCol, 8); // CODE
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Room Code"); mCol++;

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8); // FOLIO
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Folio"); mCol++;

            mExcelView.setColWidth(mCol, 15);  
            mExcelView.setColFontSize(mCol, 8); // RESERVATION STATUS
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Reservation Status"); mCol++;
                                                                       
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8); // GUEST
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Guest"); mCol++;

            // A, S and D are two-character marker columns that receive an X per row.
            mExcelView.setColWidth(mCol,  2);       
            mExcelView.setColFontSize(mCol, 8); // ARRIVAL
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "A"); mCol++;

            mExcelView.setColWidth(mCol, 2);
            mExcelView.setColFontSize(mCol, 8); // STAY OVER
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "S"); mCol++;

            mExcelView.setColWidth(mCol, 2);  
            mExcelView.setColFontSize(mCol, 8); // DEPARTURE
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "D"); mCol++;

            mExcelView.setRowWrapText(mRow);

            mExcelView.setColWidth(mCol, 10);    
            mExcelView.setColFontSize(mCol, 8); // ARRIVAL DATE
            // The row writer also writes dates as dd/MM/yyyy text.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Arival Date"); mCol++;

            mExcelView.setColWidth(mCol, 13);   
            mExcelView.setColFontSize(mCol, 8); // DEPARTURE DATE
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Departure Date"); mCol++;

            mExcelView.setColWidth(mCol, 6);      
            mExcelView.setColFontSize(mCol, 8); // NIGHTS
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Nights"); mCol++;

            mExcelView.setColWidth(mCol, 6);    
            mExcelView.setColFontSize(mCol, 8); // ADULTS
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Adults"); mCol++;

            // A child column is created even when the venue has no label for it; a zero width
            // hides it, so the Child1 to Child3 data cells keep their positions.
            if (GarletorCache.ActiveVenue.Child1Text == "") {
                mExcelView.setColWidth(mCol, 0);  // CHILD1
                mExcelView.setCellFormatText(mRow, mCol);
                mExcelView.setColFontSize(mCol, 8); // CHILD1
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Child1Text); mCol++;
            } else {
                mExcelView.setColWidth(mCol, 6);  // CHILD1
                mExcelView.setCellFormatText(mRow, mCol);
                mExcelView.setColFontSize(mCol, 8); // CHILD1
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Child1Text); mCol++;
            }

            if (GarletorCache.ActiveVenue.Child2Text == "") {
                mExcelView.setColWidth(mCol, 0);       // CHILD2
                mExcelView.setCellFormatText(mRow, mCol);
                mExcelView.setColFontSize(mCol, 8); // CHILD2
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Child2Text); mCol++;
            } else {
                mExcelView.setColWidth(mCol, 6);       // CHILD2
                mExcelView.setCellFormatText(mRow, mCol);
                mExcelView.setColFontSize(mCol, 8); // CHILD2
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Child2Text); mCol++;
            }

            if (GarletorCache.ActiveVenue.Child3Text == "") {
                mExcelView.setColWidth(mCol, 0);   // CHILD3
                mExcelView.setCellFormatText(mRow, mCol);
                mExcelView.setColFontSize(mCol, 8); // CHILD3
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Child3Text); mCol++;
            } else {
                mExcelView.setColWidth(mCol, 6);   // CHILD3
                mExcelView.setCellFormatText(mRow, mCol);
                mExcelView.setColFontSize(mCol, 8); // CHILD3
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Child3Text); mCol++;
            }

            // One column per meal category, in the same order the row writer loops over them.
            foreach (TypeStruct category in pMealCategories)
            {
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, category.TypeName); mCol++;
            }            

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8); // RESERVATION TEXT
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The last header is the venue's ReservationText1, while the row writer fills this
            // column with the market category name returned as ReservationText3.
            mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ReservationText1); mCol++;
            
            // Leaves the cursor at the start of the first data row.
            mRow++; mCol = 1;
        }

        // ============================ ROOMING LIST MAIN FUNCTION

        private void HouseListSumarised(DateTime pDate, bool pIsActive, string pWhereStr, string pOrderByStr, bool showRemarks, ref int totalAdults, ref int totalChildren, string activity, List<TypeStruct> pMealCategories, List<TypeStruct> pProductTypes) {
            // Builds an AND clause on alias R that lists the selected accommodation or conference
            // product ids; it is appended at the end of the query.
            string productTypeStr = getSelectedParametersString("R", pProductTypes);
            
            totalAdults      = 0;
            totalChildren    = 0;

            #region Where Str
            // Keeps active, non-no-show reservations of the active venue whose status is not 5 and
            // whose stay covers the date: arrival on or before it and departure on or after it, so
            // the departure day itself is included.
            string whereStr = " WHERE  R.IsActive= " + DatabaseHandler.SQLBoolean(pIsActive) + " AND R.NoShow= " + DatabaseHandler.SQLBoolean(false) + " AND R.VenueID= " + GarletorCache.ActiveVenue.VenueID + " AND R.ReservationStatusID<>" + 5 + " AND R.DateArrival <= @Date AND R.DateDepart >= @Date";
            #endregion

            // Columns are read by index below, so their order matters: 0 is the room code, 14 the
            // market category name and 15 Group_ReservationID. A, S and D are X when the date
            // equals arrival, lies strictly between arrival and departure, or equals departure;
            // for example, arrival on the 10th and departure on the 13th, with the date on the
            // 13th, gives D only and Nights 3. Although P is left joined, the P conditions in the
            // WHERE clause drop rows that have no matching product.
            string sqlCommand = @"SELECT P.Name AS RoomCode,R.ReservationID,R.ReservationStatusID AS ReservationStatus,(SELECT SdContacts.Firstname + ' ' + SdContacts.Lastname FROM SdContacts WITH (NOLOCK) WHERE SdContacts.ContactID = R.ContactID) AS GuestName,(CASE WHEN R.DateArrival = @Date THEN 'X' ELSE '' END) AS IsArrival,(CASE WHEN R.DateArrival < @Date AND R.DateDepart > @Date THEN 'X' ELSE '' END) AS IsStayover,(CASE WHEN R.DateDepart = @Date THEN 'X' ELSE '' END) AS IsDeparture,R.DateArrival,R.DateDepart,DATEDIFF(DAY, R.DateArrival, R.DateDepart) As Nights,R.Adults,R.Child1,R.Child2,R.Child3,(SELECT TOP 1 Name FROM GarletorMarketCategories WITH (NOLOCK) WHERE GarletorMarketCategories.MarketCategoryID = R.MarketCategoryID AND R.MarketCategoryID IS NOT NULL ) AS ReservationText3, R.Group_ReservationID " +
                                 " FROM SdReservations R WITH (NOLOCK) " +
                                 " LEFT JOIN GarletorProducts P WITH (NOLOCK) ON R.ProductID = P.ProductID" +
                                 " AND P.ProductTypeID IN (SELECT ProductTypeID FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType= " + (int)ProductTypeTypes.Accommodation + 
                                                  " OR PT.ProductTypeType= " + (int)ProductTypeTypes.Conference + ") " +
                                  whereStr +
                                 " AND P.ProductID >= 1000 AND P.ProductTypeID >= 1000 " + productTypeStr;
                                                                   
            List<DBParam> sqlParamList  = new List<DBParam>();
            DBParam       sqlParam      = new DBParam();
            // The same @Date parameter list serves both this query and the meal-category query,
            // since both embed whereStr.
            sqlParam.Name               = "@Date";
            sqlParam.DBType             = System.Data.DbType.DateTime;
            // pDate.Date strips the time of day before it is compared with the arrival and
            // departure dates.
            sqlParam.Value              = pDate.Date;
            sqlParamList.Add(sqlParam);

            // Maps each meal category id to the reservation ids that have food charged in that
            // category; .Result waits for it synchronously.
            Dictionary<int, List<int>> dict = getMealCategoriesOnReservations(whereStr, sqlParamList).Result;

            DataSet ds = HelperClass.GetDataSet(sqlCommand, sqlParamList).Result;
            DataTable dt = HelperClass.GetDataSetTable(ds);
            // Resets the column cursor, which the meal-category query also changes.
            mCol = 1;

            if (dt.Rows != null) {
                // Each reservation becomes one row, and its values are written in header order.
                foreach (System.Data.DataRow dr in dt.Rows) {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[0]));                    // ROOM CODE
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[1]));                        // FOLIO
                    mExcelView.setCellValue(mRow, mCol++, SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(dr[2])).Description);     // RESERVATION STATUS
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]));                    // GUEST  
                    // Colour and centring are applied to the target cell and column before mCol
                    // advances on the value write.
                    mExcelView.setCellFontColor(mRow, mCol, Color.Green); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[4]));                    // ARRIVAL
                    mExcelView.setCellFontColor(mRow, mCol, Color.Blue); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[5]));                    // STAY OVER
                    mExcelView.setCellFontColor(mRow, mCol, Color.Red); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[6]));                    // DEPARTURE  
                    // Dates are written as text formatted dd/MM/yyyy.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[7]).ToString("dd/MM/yyyy"));       // ARRIVAL DATE
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[8]).ToString("dd/MM/yyyy"));       // DEPARTURE DATE
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[9]));                        // NIGHTS
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(dr[10]));                             // ADULTS  
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(dr[11]));                             // CHILD1
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(dr[12]));                             // CHILD2  
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    // Child3 count; after it, mCol points at the first meal column.
                    mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(dr[13]));

                    foreach (TypeStruct category in pMealCategories)
                    {
                        // The dictionary has a key for every GarletorMealCategory row, which is
                        // the same table the category list is read from, so each TypeID is looked
                        // up directly.
                        List<int> reservations = dict[category.TypeID];

                        mExcelView.setCellFontColor(mRow, mCol, Color.Orange); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                        // A meal cell gets X when the reservation's own id or its group
                        // reservation id is in that category's list; otherwise the cell stays
                        // empty but the column still advances.
                        if (reservations.Contains(DBUtils.SQLObjectGetId(dr[1])) || reservations.Contains(DBUtils.SQLObjectGetId(dr[15])))
                        {
                            mExcelView.setCellValue(mRow, mCol++, "X");
                        } else {
                            mCol++;
                        }
                    }

                    // The last column gets the market category name, or empty text when none
                    // matched.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[14]).ToString());   

                    // The next reservation goes on the next row, starting at column 1.
                    mRow++; mCol = 1;                                              
                }
            }

        }

        // ============================ PRODUCT TYPE CONSTRAINTS STRING METHOD

        private string getSelectedParametersString(string pTableAlias, List<TypeStruct> pProductTypes) {
            // Builds an OR list of product ids for products that are active, are accommodation or
            // conference, and have a type among the selected types.
            string productTypeStr = "";

            // A non-blank alias gets a dot, so "R" gives "R.ProductID"; a blank alias leaves the
            // column unqualified.
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias += ".";
            }

            // ------------- PRODUCT TYPES

            if (pProductTypes.Count > 0) {
                // Scans the cached product list; an empty selection skips the scan entirely.
                foreach (SdhProductModel Prod in GarletorCache.Products)
                {
                    // A product qualifies only when the selected type found for its ProductTypeID
                    // has a TypeID above zero.
                    if (Prod.IsActive &&
                        (SdhProduct.IsAccommodation(Prod.ProductID) || SdhProduct.IsConference(Prod.ProductID)) &&
                        (pProductTypes.Find(PT => PT.TypeID == Prod.ProductTypeID).TypeID > 0))
                    {
                        // Each match adds a term that ends in " OR ".
                        productTypeStr = productTypeStr + pTableAlias + "ProductID = " + Prod.ProductID.ToString() + " OR ";
                    }
                }
            }

            if (!string.IsNullOrEmpty(productTypeStr.Trim())) {
                // Drops the trailing four-character " OR " and wraps the terms: with products 1001
                // and 1002 and alias R, the result is " AND (R.ProductID = 1001 OR R.ProductID =
                // 1002)".
                productTypeStr = productTypeStr.Substring(0, productTypeStr.Length - 4);
                productTypeStr = " AND (" + productTypeStr + ")";
            } else {
                // With no qualifying product, the clause requires the product id to be null
                // instead of matching a listed product.
                productTypeStr = " AND " + pTableAlias + "ProductID IS NULL";
            }

            return productTypeStr;
        }

        /// <summary>
        /// For each meal category, returns the distinct reservation ids among the filtered
        /// reservations that have a transaction on a food product of that category.
        /// </summary>
        private async Task<Dictionary<int, List<int>>> getMealCategoriesOnReservations(string pWhereStr, List<DBParam> pParamList)
        {
            Dictionary<int, List<int>> dict = new Dictionary<int, List<int>>();

            // FOR XML PATH('') joins the ids into one string such as "12,15,". The reservation
            // filter is the caller's whereStr, so pParamList must supply @Date.
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet("SELECT MealCategoryID,(SELECT DISTINCT CAST(T.ReservationID AS nvarchar) +',' as [text()] FROM SdTransactions T WITH (NOLOCK) WHERE GarletorMealCategory.MealCategoryID IN ((SELECT GarletorProducts.MealCategoryID FROM GarletorProducts WITH (NOLOCK) WHERE T.ProductID = GarletorProducts.ProductID AND GarletorProducts.ProductID >= 1000 AND GarletorProducts.ProductTypeID >= 1000 AND GarletorProducts.MealCategoryID IS NOT NULL AND GarletorProducts.ProductTypeID IN (SELECT ProductTypeID FROM GarletorProductTypes PT WHERE PT.ProductTypeType= " + ((int)ProductTypeTypes.Food).ToString() + ")))  AND T.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) " + pWhereStr + ") FOR XML PATH('')) FROM GarletorMealCategory", pParamList));

            // Resets the shared column cursor; the caller sets it back to 1 before writing rows.
            mCol = 1;
            if (dt != null && dt.Rows != null)
            {
                int mealCategoryId = -1;
                foreach (DataRow dr in dt.Rows)
                {
                    mealCategoryId = DBUtils.SQLObjectGetId(dr[0]);
                    List<int> reservations = new List<int>();
                    string resArrStr = DBUtils.SQLObjectGetString(dr[1]);
                    // A category with no matching transactions returns a null or empty string and
                    // keeps an empty list.
                    if (!string.IsNullOrEmpty(resArrStr))
                    {
                        // Removes the trailing comma before splitting, so "12,15," becomes "12,15"
                        // and then [12, 15].
                        resArrStr = resArrStr.Substring(0, resArrStr.Length - 1);
                        reservations = resArrStr.Split(',').Select(int.Parse).ToList();
                    }

                    // Each category row adds one key, so every category appears, even one with no
                    // reservations.
                    dict.Add(mealCategoryId, reservations);
                }
            }

            return dict;
        }
    }
}
