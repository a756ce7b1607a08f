/*
 * Builds a monthly income-by-room spreadsheet and returns it as a report model. One SQL batch
 * copies the month's non-cancelled transactions that were transferred from active, non-conference
 * room reservations into #FirstTable. It then groups them per room, contact, account, item and
 * reservation, adding per-room night and bed-night totals. Rows arrive ordered by room: a change
 * of room ID closes the previous room with a bold total, then writes a header and an occupancy
 * block. In hourly mode that block comes from a second query in countNon24HoursReservations, which
 * reuses the same date parameters.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Each call recreates the worksheet and resets the row and column cursor held in the fields
    /// below, so all writes within one call share that state.
    /// </summary>
    public class IncomeAnalByRoom
    {
        /// <summary>
        /// Worksheet wrapper that every cell write goes through; it is handed to the converter at
        /// the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor, reset to 1 for each data row and advanced as cells are filled.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Row cursor; it only moves forward, so headers, stats, detail lines and totals stack in
        /// the order they are written.
        /// </summary>
        private int mRow;
        private DateTime mStartDate;
        /// <summary>
        /// Filters: pComplimentary false excludes reservation type 1, pGhostHouse false keeps only
        /// non-ghost product types, pHourly false keeps only 24-hour accommodation types, and
        /// pTaxInclusive false subtracts Tax1 from amounts.
        /// </summary>
        public async Task<ReportModel> IncomeAnalByRoomReport(DateTime pStartDate, Boolean pComplimentary, Boolean pGhostHouse, Boolean pHourly, Boolean pTaxInclusive)
        {
            this.mStartDate = pStartDate;

            List<string> description = new List<string>();
            List<string> subHeader = new List<string>();
            

            subHeader.Add("Generated for " + pStartDate.ToString("MM/yyyy"));
            const string HEADER = "Income Analysis by Room";
            description.Add("This report produces an analysis per room for a user specified month.");
            description.Add("Occupancy statistics such as number of beds available per room, number of beds booked per room and occupancy percentage per room is analysed.");
            description.Add("Income and expenses occurred for each room is shown in detail for selected month");
            description.Add("Items in the report are order by the room (product) ID number and then by the contact ID number.");

            this.mExcelView = new ClosedXML("Income Analysis by Room");

            this.mCol = 1;
            this.mRow = 1;
            // Three 20-wide columns are set up; column 3 holds amounts, so it is right-aligned and
            // currency-formatted.
            this.mExcelView.setColWidth(this.mCol++, 20); // Room
            this.mExcelView.setColWidth(this.mCol++, 20); // Product
            this.mExcelView.setColWidth(this.mCol, 20); // Contact
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol++, this.mExcelView.getCurrencyFormat()); // Amount

            // Room_ProductID is the room of the reservation the charge was transferred from, not
            // the charged product. Tax1 is copied only when tax is excluded, because only that
            // branch of the sum needs it.
            string query = "select (select R.ProductID from SdReservations R WITH (NOLOCK) where R.ReservationID=TransferedFrom_ReservationID) as Room_ProductID," +
                                " ContactID," +
                                " AccountID," +
                                " ProductID," +
                                " LevyID," +
                                " ExpenseTypeID," +
                                " PaymentTypeID," +
                                " Amount" + (!pTaxInclusive ? ",Tax1" : "") +
                                ",ReservationID" +
                            "	Into #FirstTable from SdTransactions WITH (NOLOCK)" +
                                " where" +
                                    " Cancel_TransactionID is null" +
                                    " and YEAR(DateEffective)=YEAR(@Date)" +
                                    " and MONTH(DateEffective)=MONTH(@Date)" +
                                    " and TransferedFrom_ReservationID is not null" +
                                    " and (select R.ProductID from SdReservations R WITH (NOLOCK) where R.ReservationID=TransferedFrom_ReservationID) is not null" +
                                    " and (select R.IsConfRoom from SdReservations R WITH (NOLOCK) where R.ReservationID=TransferedFrom_ReservationID)=" + DatabaseHandler.SQLBoolean(false) +
                                    " and (select R.IsConference from SdReservations R WITH (NOLOCK) where R.ReservationID=TransferedFrom_ReservationID)=" + DatabaseHandler.SQLBoolean(false) +
                                    " and (select R.IsActive from SdReservations R WITH (NOLOCK) where R.ReservationID=TransferedFrom_ReservationID)=" + DatabaseHandler.SQLBoolean(true);

            // Complimentary filtering is applied here for the transactions and again in the RN/BN
            // subqueries, so the stays match the charges.
            if (!pComplimentary)
            {
                query += " and (select R.ReservationTypeID from SdReservations R WITH (NOLOCK) where R.ReservationTypeID <>" + 1 + " and R.ReservationID=TransferedFrom_ReservationID)=" + DatabaseHandler.SQLBoolean(false);
            }

            if (!pGhostHouse)
            {
                query += " and (SdTransactions.ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.IsGhostRoom = " + DatabaseHandler.SQLBoolean(pGhostHouse) + ")))";
            }
            // With pGhostHouse true, non-24-hour ghost-room types are also allowed. Without it,
            // only 24-hour accommodation types pass.
            if (!pHourly)
            {
                if (pGhostHouse)
                {
                    query += " and (SdTransactions.ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE (GarletorProductTypes.Is24Hours = " + DatabaseHandler.SQLBoolean(true) + " OR (GarletorProductTypes.IsGhostRoom = " + DatabaseHandler.SQLBoolean(true) + " AND GarletorProductTypes.Is24Hours = " + DatabaseHandler.SQLBoolean(false) + ")) AND ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation + ")))";
                }
                else
                    query += " and (SdTransactions.ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.Is24Hours = " + DatabaseHandler.SQLBoolean(true) + " AND ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation + ")))";
            }

            // The reading loop depends on this column order: 0 room ID, 1 room, 2 product, 3 levy,
            // 4 expense, 5 payment, 6 contact, 7 account, 8 amount, 9 RN, 10 BN, 11
            // Is24HourBooking. A product whose name and description match the room's is shown as
            // Accommodation.
            query += "	select Room_ProductID," +
                                    " (select name + ' - ' + description from GarletorProducts WITH (NOLOCK) where ProductID=Room_ProductID) as Room," +
                                    " (select case when (name + ' - ' + description = (select name + ' - ' + description from GarletorProducts WITH (NOLOCK) where ProductID=Room_ProductID)) then 'Accommodation' else Name end from GarletorProducts WITH (NOLOCK) where ProductID=#FirstTable.ProductID) as Product," +
                                    " (select name from GarletorLevies WITH (NOLOCK) where LevyID=#FirstTable.LevyID) as Levy," +
                                    " (select Name from GarletorExpenseTypes WITH (NOLOCK) where ExpenseTypeID=#FirstTable.ExpenseTypeID) as Expense," +
                                    " (select name from GarletorPaymentTypes WITH (NOLOCK) where PaymentTypeID=#FirstTable.PaymentTypeID) as Payment," +
                                    " (select ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '') from " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) where ContactID=#FirstTable.ContactID) as Contact," +
                                    " (select name from " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) where AccountID=#FirstTable.AccountID) as Account";
            if (pTaxInclusive)
                query += ",sum(Amount) as Amount";
            else
                query += ",(sum(Amount)- sum(Tax1)) as Amount";

            // RN counts nights per room clipped to the month, from reservations overlapping it
            // that are active and not no-shows. For example, arriving on the 30th of a 31-day
            // month and departing on the 2nd gives DATEDIFF to @Date3 = 2 nights. BN multiplies
            // the same nights by Adults + Child1 + Child2 + Child3.
            query += ",(select SUM(case when DateArrival<@Date then DATEDIFF(dd, @Date, DateDepart) else case when DateDepart>@Date3 then DATEDIFF(dd, DateArrival, @Date3) else DATEDIFF(dd, DateArrival, DateDepart) end end) from SdReservations WITH (NOLOCK) where DateDepart>@Date and DateArrival<=@Date2 and IsActive=" + DatabaseHandler.SQLBoolean(true) + " and NoShow=" + DatabaseHandler.SQLBoolean(false) + " and ProductID=Room_ProductID " + (!pComplimentary ? " AND ReservationTypeID <>" + 1 : "") + " ) AS RN" +
                         ",(select SUM(case when DateArrival<@Date then ((Adults + Child1 + Child2 + Child3) * DATEDIFF(dd, @Date, DateDepart)) else case when DateDepart>@Date3 then ((Adults + Child1 + Child2 + Child3) * DATEDIFF(dd, DateArrival, @Date3)) else ((Adults + Child1 + Child2 + Child3) * DATEDIFF(dd, DateArrival, DateDepart)) end end) from SdReservations WITH (NOLOCK) where DateDepart>@Date and DateArrival<=@Date2 and IsActive=" + DatabaseHandler.SQLBoolean(true) + " and NoShow=" + DatabaseHandler.SQLBoolean(false) + " and ProductID=Room_ProductID " + (!pComplimentary ? " AND ReservationTypeID <>" + 1 : "") + ") AS BN";

            // Read from the first row of each room to choose between the hourly and nightly
            // statistics.
            query += ",(select R.Is24Hours FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID = #FirstTable.ReservationID) as Is24HourBooking";

            // ReservationID is in the grouping, so one contact can give several lines per room.
            // The ordering by Room_ProductID is what makes the change-of-room detection below
            // work.
            query += " from #FirstTable group by Room_ProductID, ContactID, AccountID, ProductID, LevyID, ExpenseTypeID, PaymentTypeID, ReservationID order by Room_ProductID, ContactID, AccountID DROP TABLE #FirstTable";
            try
            {
                Decimal roomTotal = 0;
                // -1 marks that no room has been seen yet; the lastID > 0 checks rely on real room
                // IDs being positive.
                int lastID = -1;
                int rnID = -1;
                List<DBParam> parms = new List<DBParam>();

                DBParam dbParam = new DBParam();
                dbParam.Name = "@Date";
                dbParam.DBType = DbType.DateTime;
                // @Date is the given date itself. The month filter uses only its year and month,
                // while the night windows start exactly at it.
                dbParam.Value = mStartDate.Date;
                parms.Add(dbParam);

                dbParam = new DBParam();
                dbParam.Name = "@Date2";
                dbParam.DBType = DbType.DateTime;
                // Last day of the month at midnight: one month on, one second back, then the time
                // is dropped. Used as the latest arrival that still counts.
                dbParam.Value = mStartDate.Date.AddMonths(1).AddSeconds(-1).Date;
                parms.Add(dbParam);

                dbParam = new DBParam();
                dbParam.Name = "@Date3";
                dbParam.DBType = DbType.DateTime;
                // Midnight starting the next month, the exclusive end of the night window and of
                // the hourly query.
                dbParam.Value = mStartDate.Date.AddMonths(1).AddSeconds(-1).Date.AddDays(1).Date;
                parms.Add(dbParam);

                DataTable dataSetTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, parms));
                foreach (DataRow dataRow in dataSetTable.Rows)
                {
                    this.mCol = 1;
                    rnID = DBUtils.SQLObjectGetId(dataRow[0]);
                    // A new room ID starts a new block, written once per room.
                    if (lastID != rnID)
                    {
                        // Skipped for the first room, since no total is pending yet.
                        if (lastID > 0)
                        {
                            this.mExcelView.setRowFontBold(this.mRow);
                            this.mExcelView.setCellValue(this.mRow, 2, "Total");
                            this.mExcelView.setCellValue(this.mRow++, 3, roomTotal);
                        }

                        // Leaves a blank row between room blocks.
                        this.mRow++;
                        roomTotal = 0;
                        lastID = rnID;

                        this.mExcelView.setRowFontBold(this.mRow);
                        this.mExcelView.setCellValue(this.mRow, 1, DBUtils.SQLObjectGetString(dataRow[1]));
                        this.mExcelView.setCellValue(this.mRow, 2, "Guest/Company");
                        this.mExcelView.setCellValue(this.mRow++, 3, "Amount");

                        // Only the first row's flag decides the block type, even if later rows of
                        // the room differ.
                        bool Is24HourReservation = DBUtils.SQLGetObjectBoolean(dataRow[11]);
                        if (pHourly && !Is24HourReservation)
                        {
                            // Capacity is max pax times days in the month; for example, max pax 2
                            // over 30 days gives 60, and booked bed-nights are subtracted from it.
                            int totalBeds = (SdhProductType.GetMaxPax(SdhProduct.GetProductTypeID(rnID)) * DateTime.DaysInMonth(mStartDate.Year, mStartDate.Month));
                            // The code treats -1 from SQLObjectGetId as no value and counts it as
                            // zero.
                            int bookedBeds = DBUtils.SQLObjectGetId(dataRow[10]) == -1 ? 0 : Convert.ToInt32(dataRow[10]);
                            // Runs one extra query per room in hourly mode, awaited inside the
                            // loop.
                            decimal nonFull24HoursReservationHours = await countNon24HoursReservations(parms, rnID);
                            mExcelView.setCellValue(mRow++, 1, (totalBeds - bookedBeds) + " Rooms Available to Sell");
                            mExcelView.setCellValue(mRow++, 1, nonFull24HoursReservationHours + " Hour(s) Reservation(s)");
                        }
                        else
                        {
                            int maxBeds = (SdhProductType.GetMaxPax(SdhProduct.GetProductTypeID(rnID)) * DateTime.DaysInMonth(mStartDate.Year, mStartDate.Month));
                            int nights = DBUtils.SQLObjectGetId(dataRow[9]) == -1 ? 0 : Convert.ToInt32(dataRow[9]);
                            int bookedBeds = DBUtils.SQLObjectGetId(dataRow[10]) == -1 ? 0 : Convert.ToInt32(dataRow[10]);
                            // Percentage truncated to two decimals. For example, 45 booked of 60
                            // gives 0.75, then 7500, then 75.00. A capacity of zero or less
                            // divides by 1 instead.
                            decimal Occupancy = Math.Truncate(((decimal)bookedBeds / ((maxBeds <= 0 ? 1 : maxBeds))) * 10000) / 100;
                            this.mExcelView.setCellValue(this.mRow++, 1, maxBeds + " Beds Available to Sell");
                            this.mExcelView.setCellValue(this.mRow++, 1, bookedBeds + " Beds Booked");
                            this.mExcelView.setCellValue(this.mRow++, 1, Occupancy.ToString("0.00") + " % Occupancy");
                            this.mExcelView.setCellValue(this.mRow++, 1, nights + " Nights Booked");
                        }
                    }
                    // Column 1 gets the first non-empty of product, levy, expense or payment. If
                    // all are empty, nothing is written and the contact shifts into column 1.
                    if (DBUtils.SQLObjectGetString(dataRow[2]) != "")
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(dataRow[2]));
                    else if (DBUtils.SQLObjectGetString(dataRow[3]) != "")
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(dataRow[3]));
                    else if (DBUtils.SQLObjectGetString(dataRow[4]) != "")
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(dataRow[4]));
                    else if (DBUtils.SQLObjectGetString(dataRow[5]) != "")
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(dataRow[5]));
                    // Column 2 shows the contact name, or the account name when the contact is
                    // empty.
                    if (DBUtils.SQLObjectGetString(dataRow[6]) != "")
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(dataRow[6]));
                    else
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(dataRow[7]));
                    // The amount feeds both the running room total and the next free column,
                    // normally column 3.
                    roomTotal += DBUtils.SQLObjectGetDecimal(dataRow[8]);
                    this.mExcelView.setCellValue(this.mRow++, this.mCol++, DBUtils.SQLObjectGetDecimal(dataRow[8]));
                }
                // The last room's total is written here, because no further room change triggers
                // it.
                if (lastID > 0)
                {
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 2, "Total");
                    this.mExcelView.setCellValue(this.mRow++, 3, roomTotal);
                }
                // The same start date is passed as both report dates.
                return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, HEADER, subHeader, description, pStartDate, pStartDate, true);
            }
            catch (Exception ex)
            {
                // Any failure while querying or writing is rethrown with the original exception as
                // inner exception.
                throw new Exception("Could not load the details", ex);
            }
        }

        private async Task<decimal> countNon24HoursReservations(List<DBParam> parms, int productID)
        {
            decimal totalHours = 0;

            DataTable dataSetTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("select datediff(minute, StartTime, EndTime) FROM SdReservations WITH (NOLOCK) WHERE Is24Hours = " + DatabaseHandler.SQLBoolean(false) + " AND ProductID = " + productID + " AND DateArrival>= @Date AND DateDepart <= @Date3 AND IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND IsConference = " + DatabaseHandler.SQLBoolean(false) + " AND IsConfRoom = " + DatabaseHandler.SQLBoolean(false) + " AND(ProductID IN(SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE ProductTypeID IN(SELECT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE IsConferenceRoom = " + DatabaseHandler.SQLBoolean(false) + ")))", parms));
            foreach (DataRow dataRow in dataSetTable.Rows)
                totalHours += DBUtils.SQLObjectGetId(dataRow[0]);

            return totalHours / 60;
        }
    }
}
